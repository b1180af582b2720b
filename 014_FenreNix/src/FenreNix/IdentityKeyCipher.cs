/*
 * Builds an EncryptionModeBase transform whose per-block step runs Rc2Algorithm.Q on da with K.
 * The constructor derives K once from the key through Rc2Algorithm.e.
 */
using System.Security.Cryptography;

namespace FenreNix
{
    internal sealed partial class IdentityKeyCipher : EncryptionModeBase
    {
        internal IdentityKeyCipher(byte[] key, byte[] iv, CipherMode mode, PaddingMode padding)
            : base(iv, 8, 8, mode, padding)
        {
            K = Rc2Algorithm.e(key);
            cr = true;
            cv = true;
        }

        protected override void EncryptBlock()
        {
            Rc2Algorithm.Q(da, K);
        }
    }
}
