/*
 * Declares a key contract that exposes one BigNum through FirstPart.
 */
namespace SmtpOpsu
{
    internal interface AsymmetricKeyInfo
    {
        BigNum FirstPart();
    }
}
