/*
 * Combines DSA key info, key handle and encoding, and adds a public BigNum value.
 */
namespace SmtpOpsu
{
    internal interface DsaPublicKeyInfo : DsaKeyInfo, IKeyHandle, IEncodableKey
    {
        BigNum PublicValue();
    }
}
