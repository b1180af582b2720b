/*
 * Declares key info whose domain parameters come back as a CertificateInfo.
 */
namespace SmtpOpsu
{
    internal interface DsaKeyInfo
    {
        CertificateInfo DomainParameters();
    }
}
