/*
 * Decryption-side partner of IdentityKeyCipher. It derives j from the key with the same
 * Rc2Algorithm.e call and chooses the block step by mode.
 */
using System.Security.Cryptography;

namespace FenreNix
{
    internal sealed partial class ModeSwitchingCipher : DecryptionModeBase
    {
        internal ModeSwitchingCipher(byte[] key, byte[] iv, CipherMode mode, PaddingMode padding)
            : base(iv, 8, 8, mode, padding)
        {
            j = Rc2Algorithm.e(key);
            cr = true;
            cv = true;
        }

        protected override void DecryptBlock()
        {
            // With dc set to CFB or OFB, decryption calls Q, the routine IdentityKeyCipher
            // encrypts with. ECB, CBC and any other mode call D instead.
            bool usesDecryption = dc != CipherMode.CFB && dc != CipherMode.OFB;
            if (!usesDecryption)
            {
                Rc2Algorithm.Q(da, j);
            }
            else
            {
                Rc2Algorithm.D(da, j);
            }
        }
    }
}
