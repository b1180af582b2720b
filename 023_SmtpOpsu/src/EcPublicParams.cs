/*
 * Combines private-key, encoding and AsymmetricKeyInfo, and adds a second BigNum part.
 */
namespace SmtpOpsu
{
    internal interface EcPublicParams : IPrivateKey, IEncodableKey, AsymmetricKeyInfo
    {
        BigNum SecondPart();
    }
}
