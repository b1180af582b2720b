/*
 * Declares a contract that exposes three BigNum values: P, Q and G.
 */
namespace SmtpOpsu
{
    internal interface CertificateInfo
    {
        BigNum P();

        BigNum Q();

        BigNum G();
    }
}
