/*
 * Extends EcPublicParams with a private exponent, two primes, two exponents and a coefficient, all
 * as BigNum values.
 */
namespace SmtpOpsu
{
    internal interface IRsaPrivateCrtParams : EcPublicParams, IPrivateKey, IEncodableKey, AsymmetricKeyInfo
    {
        BigNum PrivateExponent();

        BigNum Prime1();

        BigNum Prime2();

        BigNum Exponent1();

        BigNum Exponent2();

        BigNum Coefficient();
    }
}
