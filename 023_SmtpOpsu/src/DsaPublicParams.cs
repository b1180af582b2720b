/*
 * Combines the private-key, encoding and EC parameter contracts, and adds a private BigNum value.
 */
namespace SmtpOpsu
{
    internal interface DsaPublicParams : IPrivateKey, IEncodableKey, IEcKeyData
    {
        BigNum PrivateValue();
    }
}
