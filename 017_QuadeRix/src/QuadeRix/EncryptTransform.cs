using System.Security.Cryptography;

namespace QuadeRix
{
    /// <summary>
    /// RC2 encryptor (ShortKeyCipher); the effective key length is the key's length.
    /// </summary>
    internal sealed class EncryptTransform : BlockEngineEncryptor
    {
        internal EncryptTransform(byte[] key, byte[] iv, CipherMode mode, PaddingMode padding)
            : base(new Org.BouncyCastle.Crypto.Engines.RC2Engine(), new Org.BouncyCastle.Crypto.Parameters.RC2Parameters(key, key.Length * 8), iv, mode, padding)
        {
        }
    }
}
