using System.Security.Cryptography;

namespace QuadeRix
{
    /// <summary>
    /// DES decryptor (encryption algorithm 3 of the S3 and Glacier clients).
    /// </summary>
    internal sealed class Cipher3Decryptor : BlockEngineDecryptor
    {
        internal Cipher3Decryptor(byte[] key, byte[] iv, CipherMode mode, PaddingMode padding)
            : base(new Org.BouncyCastle.Crypto.Engines.DesEngine(), new Org.BouncyCastle.Crypto.Parameters.KeyParameter(key), iv, mode, padding)
        {
        }
    }
}
