/*
 * Builds an EC key directly from a curve name, a public point and a private value, then validates
 * it.
 */
namespace SmtpOpsu
{
    internal sealed class EcKeyFromComponents : EcKeyBase
    {
        public EcKeyFromComponents(string algorithm, EcPoint q, BigNum n, string passPhrase)
        {
            CurveParams = LookupCurve(algorithm);
            PrivateValue = n;
            PublicPoint = q;
            ValidateKey(passPhrase);
        }
    }
}
