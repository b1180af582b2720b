/*
 * Declares access to EcDomainParameters through Params.
 */
namespace SmtpOpsu
{
    internal interface IEcKeyData
    {
        EcDomainParameters Params();
    }
}
