using System.Security.Cryptography;

namespace shared30b
{
    internal sealed class NarrowBlockEncryptor : BlockEncryptTransform
    {
        private uint[] expKey;

        internal NarrowBlockEncryptor(byte[] key, byte[] iv, CipherMode mode, PaddingMode padding) : base(iv, 8, 8, mode, padding)
        {
            expKey = new uint[32];
            NarrowBlockCore.B(key, 0, expKey);
            canReuse = canMultiBlock = true;
        }

        protected override void EncryptBlock()
        {
            NarrowBlockCore.I(feedbackBuffer, expKey);
        }
    }
}
