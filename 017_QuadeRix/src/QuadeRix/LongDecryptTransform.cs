using System.Security.Cryptography;

namespace QuadeRix
{
    /// <summary>
    /// RC4 decryptor (LongKeyCipher; encryption algorithm 6 of the S3 and Glacier clients). RC4
    /// is a stream cipher, so the data passes through the key stream whole and the IV and mode
    /// are not used.
    /// </summary>
    internal sealed class LongDecryptTransform : DecryptionModeTransform
    {
        private readonly Org.BouncyCastle.Crypto.Engines.RC4Engine engine = new Org.BouncyCastle.Crypto.Engines.RC4Engine();

        internal LongDecryptTransform(byte[] key, byte[] iv, CipherMode mode, PaddingMode padding)
            : base(iv, 8, 8, mode, padding)
        {
            engine.Init(false, new Org.BouncyCastle.Crypto.Parameters.KeyParameter(key));
            bypassEngine = true;
            multiBlock = true;
        }

        protected override void DecryptBlock()
        {
            engine.ProcessBytes(workBlock, 0, workBlock.Length, workBlock, 0);
        }
    }
}
