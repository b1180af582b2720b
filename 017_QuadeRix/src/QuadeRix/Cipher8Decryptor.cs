using System.Security.Cryptography;

namespace QuadeRix
{
    /// <summary>
    /// Triple DES decryptor (encryption algorithm 8 of the S3 and Glacier clients).
    /// </summary>
    internal sealed class Cipher8Decryptor : BlockEngineDecryptor
    {
        internal Cipher8Decryptor(byte[] key, byte[] iv, CipherMode mode, PaddingMode padding)
            : base(new Org.BouncyCastle.Crypto.Engines.DesEdeEngine(), new Org.BouncyCastle.Crypto.Parameters.KeyParameter(key), iv, mode, padding)
        {
        }
    }
}
