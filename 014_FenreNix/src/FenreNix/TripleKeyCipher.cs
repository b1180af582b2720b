/*
 * Encryption transform that fills three 32-word arrays from the key at byte offsets 0, 8 and 16.
 * It passes all three, in that order, to XteaCipher.EncryptBlock for each block.
 */
using System.Security.Cryptography;

namespace FenreNix
{
    internal sealed partial class TripleKeyCipher : EncryptionModeBase
    {
        internal TripleKeyCipher(byte[] key, byte[] iv, CipherMode mode, PaddingMode padding)
            : base(iv, 8, 8, mode, padding)
        {
            de = new uint[32];
            this.a = new uint[32];
            v = new uint[32];
            KeyWordConverter.U(key, 0, de);
            KeyWordConverter.U(key, 8, this.a);
            // Only a 24-byte key supplies a distinct third part. Any other length, such as 16
            // bytes, makes v the same array as de, so the first and third parts coincide.
            if (key.Length == 24)
            {
                v = new uint[32];
                KeyWordConverter.U(key, 16, v);
            }
            else
            {
                v = de;
            }
            cr = true;
            cv = true;
        }

        protected override void EncryptBlock()
        {
            XteaCipher.EncryptBlock(da, de, this.a, v);
        }
    }
}
