using System.Security.Cryptography;

namespace QuadeRix
{
    /// <summary>
    /// Encrypts with a BouncyCastle block engine, in every mode.
    /// </summary>
    internal abstract class BlockEngineEncryptor : EncryptionModeTransform
    {
        private readonly Org.BouncyCastle.Crypto.IBlockCipher engine;

        protected BlockEngineEncryptor(Org.BouncyCastle.Crypto.IBlockCipher engine, Org.BouncyCastle.Crypto.ICipherParameters key, byte[] iv, CipherMode mode, PaddingMode padding)
            : base(iv, engine.GetBlockSize(), engine.GetBlockSize(), mode, padding)
        {
            this.engine = engine;
            engine.Init(true, key);
            reusable = true;
            multiBlock = true;
        }

        protected override void EncryptBlock()
        {
            engine.ProcessBlock(workBlock, 0, workBlock, 0);
        }
    }
}
