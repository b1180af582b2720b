using System.Security.Cryptography;

namespace QuadeRix
{
    /// <summary>
    /// CAST-128 decryptor (encryption algorithm 2 of the S3 and Glacier clients).
    /// </summary>
    internal sealed class Cipher2Decryptor : BlockEngineDecryptor
    {
        internal Cipher2Decryptor(byte[] key, byte[] iv, CipherMode mode, PaddingMode padding)
            : base(new Org.BouncyCastle.Crypto.Engines.Cast5Engine(), new Org.BouncyCastle.Crypto.Parameters.KeyParameter(key), iv, mode, padding)
        {
        }
    }
}
