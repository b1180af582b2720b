using System.Security.Cryptography;

namespace QuadeRix
{
    /// <summary>
    /// RC4 encryptor (LongKeyCipher). RC4
    /// is a stream cipher, so the data passes through the key stream whole and the IV and mode
    /// are not used.
    /// </summary>
    internal sealed class LongEncryptTransform : EncryptionModeTransform
    {
        private readonly Org.BouncyCastle.Crypto.Engines.RC4Engine engine = new Org.BouncyCastle.Crypto.Engines.RC4Engine();

        internal LongEncryptTransform(byte[] key, byte[] iv, CipherMode mode, PaddingMode padding)
            : base(iv, 8, 8, mode, padding)
        {
            engine.Init(true, new Org.BouncyCastle.Crypto.Parameters.KeyParameter(key));
            bypassEngine = true;
            multiBlock = true;
        }

        protected override void EncryptBlock()
        {
            engine.ProcessBytes(workBlock, 0, workBlock.Length, workBlock, 0);
        }
    }
}
