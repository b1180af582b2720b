/*
 * Combines the DSA key info, private-key and encoding contracts, and adds a private BigNum value.
 */
namespace SmtpOpsu
{
    internal interface DsaKeyContainer : DsaKeyInfo, IPrivateKey, IEncodableKey
    {
        BigNum PrivateValue();
    }
}
