using System.Security.Cryptography;

namespace shared30r
{
    internal sealed class KeyedBlockCipher : CipherModeTransform
    {
        private uint[] roundKeys = new uint[64];
        private int roundCount = 10;

        internal KeyedBlockCipher(byte[] key, byte[] iv, CipherMode mode, PaddingMode padding)
            : base(iv, 16, 16, mode, padding)
        {
            roundCount = BlockCipherCore.ExpandKey(key, roundKeys, new uint[64]);
            canReuse = true;
            canTransformMultipleBlocks = true;
        }

        protected override void EncryptBlock()
        {
            BlockCipherCore.Encrypt(blockBuffer, roundKeys, roundCount);
        }
    }
}
