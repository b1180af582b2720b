using System.Security.Cryptography;

namespace QuadeRix
{
    /// <summary>
    /// Twofish decryptor (encryption algorithm 9 of the S3 and Glacier clients).
    /// </summary>
    internal sealed class Cipher9Decryptor : BlockEngineDecryptor
    {
        internal Cipher9Decryptor(byte[] key, byte[] iv, CipherMode mode, PaddingMode padding)
            : base(new Org.BouncyCastle.Crypto.Engines.TwofishEngine(), new Org.BouncyCastle.Crypto.Parameters.KeyParameter(key), iv, mode, padding)
        {
        }
    }
}
