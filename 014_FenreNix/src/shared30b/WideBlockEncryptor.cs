using System.Security.Cryptography;

namespace shared30b
{
    internal sealed class WideBlockEncryptor : BlockEncryptTransform
    {
        private uint[] expKey;
        private int rounds = 10;

        internal WideBlockEncryptor(byte[] key, byte[] iv, CipherMode mode, PaddingMode padding) : base(iv, 16, 16, mode, padding)
        {
            expKey = new uint[64];
            rounds = WideBlockCore.B(key, expKey, new uint[64]);
            canReuse = canMultiBlock = true;
        }

        protected override void EncryptBlock()
        {
            WideBlockCore.I(feedbackBuffer, expKey, rounds);
        }

        static internal void SetKeySize(AsymmetricAlgorithm algorithm, int keySize, int i, int a)
        {
            algorithm.KeySize = keySize;
        }
    }
}
