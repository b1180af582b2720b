using System.Security.Cryptography;
using System.Windows.Forms;

namespace shared30b
{
    internal sealed class NarrowBlockDecryptor : BlockDecryptTransform
    {
        private uint[] expKey;

        internal NarrowBlockDecryptor(byte[] key, byte[] iv, CipherMode mode, PaddingMode padding) : base(iv, 8, 8, mode, padding)
        {
            expKey = new uint[32];
            NarrowBlockCore.B(key, 0, expKey);
            canReuse = canMultiBlock = true;
        }

        protected override void DecryptBlock()
        {
            if (cipherMode == CipherMode.CFB || cipherMode == CipherMode.OFB)
            {
                NarrowBlockCore.I(feedbackBuffer, expKey);
            }
            else
            {
                NarrowBlockCore.K(feedbackBuffer, expKey);
            }
        }

        static internal Control.ControlCollection GetControlCollection(Control co, int i, int a)
        {
            return co.Controls;
        }
    }
}
