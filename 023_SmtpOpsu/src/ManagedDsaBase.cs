using System.Security.Cryptography;

namespace SmtpOpsu
{
    /// <summary>
    /// The DSA base ManagedDsa derives from: the state fields it reads and sets (the key size
    /// flag, the prime modulus, the private key, the key context, the decrypt-only flag and the
    /// signature format).
    /// </summary>
    internal abstract class ManagedDsaBase : DSA
    {
        internal int KeySizeFlag;

        internal BigNum Prime;

        internal BigNum PrivateKey;

        internal object keyContext;

        internal bool DecryptOnly;

        internal int SignatureFormat;
    }
}
