/*
 * Encryption transform that converts the key, starting at offset 0, into a 32-word array held in a
 * Placeholder's a field. For each block it applies KeyWordConverter.I to da with that array.
 */
using System.Security.Cryptography;

namespace FenreNix
{
    internal sealed partial class SingleKeyBlockCipher : EncryptionModeBase
    {
        internal SingleKeyBlockCipher(byte[] key, byte[] iv, CipherMode mode, PaddingMode padding)
            : base(iv, 8, 8, mode, padding)
        {
            E = new SymmetricTransformBase.Placeholder();
            E.a = new uint[32];
            KeyWordConverter.U(key, 0, E.a);
            cr = true;
            cv = true;
        }

        protected override void EncryptBlock()
        {
            KeyWordConverter.I(da, E.a);
        }
    }
}
