using System.Security.Cryptography;

namespace QuadeRix
{
    /// <summary>
    /// Decrypts with a BouncyCastle block engine. In CFB and OFB the engine runs in the encrypt
    /// direction, because those modes decrypt by encrypting the register.
    /// </summary>
    internal abstract class BlockEngineDecryptor : DecryptionModeTransform
    {
        private readonly Org.BouncyCastle.Crypto.IBlockCipher engine;

        protected BlockEngineDecryptor(Org.BouncyCastle.Crypto.IBlockCipher engine, Org.BouncyCastle.Crypto.ICipherParameters key, byte[] iv, CipherMode mode, PaddingMode padding)
            : base(iv, engine.GetBlockSize(), engine.GetBlockSize(), mode, padding)
        {
            this.engine = engine;
            engine.Init(mode == CipherMode.CFB || mode == CipherMode.OFB, key);
            reusable = true;
            multiBlock = true;
        }

        protected override void DecryptBlock()
        {
            engine.ProcessBlock(workBlock, 0, workBlock, 0);
        }
    }
}
