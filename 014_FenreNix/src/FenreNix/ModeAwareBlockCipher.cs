/*
 * Decryption-side transform that expands the key from offset 0 into the 32-word array w with
 * KeyWordConverter.U. For each block it picks one of two KeyWordConverter routines by cipher mode.
 */
using System.Security.Cryptography;

namespace FenreNix
{
    internal sealed partial class ModeAwareBlockCipher : DecryptionModeBase
    {
        internal ModeAwareBlockCipher(byte[] key, byte[] iv, CipherMode mode, PaddingMode padding)
            : base(iv, 8, 8, mode, padding)
        {
            w = new uint[32];
            KeyWordConverter.U(key, 0, w);
            cr = true;
            cv = true;
        }

        protected override void DecryptBlock()
        {
            // Under CFB and OFB, decrypting still calls I, the routine SingleKeyBlockCipher
            // encrypts with. Every other mode, for example ECB or CBC, goes to the inverse routine
            // f.
            bool usesDecryption = dc != CipherMode.CFB && dc != CipherMode.OFB;
            if (!usesDecryption)
            {
                KeyWordConverter.I(da, w);
            }
            else
            {
                KeyWordConverter.f(da, w);
            }
        }
    }
}
