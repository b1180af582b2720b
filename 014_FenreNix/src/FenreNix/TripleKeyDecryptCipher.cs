using System.Security.Cryptography;

namespace FenreNix
{
    internal sealed partial class TripleKeyDecryptCipher : DecryptionModeBase
    {
        internal TripleKeyDecryptCipher(byte[] key, byte[] iv, CipherMode mode, PaddingMode padding)
            : base(iv, 8, 8, mode, padding)
        {
            E = new uint[32];
            I = new uint[32];
            Y = new uint[32];
            KeyWordConverter.U(key, 0, E);
            KeyWordConverter.U(key, 8, I);
            // A 24-byte key fills Y from offset 16. A 16-byte key makes Y alias E, just as
            // TripleKeyCipher does, so both sides end up with matching parts.
            if (key.Length == 24)
            {
                Y = new uint[32];
                KeyWordConverter.U(key, 16, Y);
            }
            else
            {
                Y = E;
            }
            cr = true;
            cv = true;
        }

        protected override void DecryptBlock()
        {
            bool usesDecryption = dc != CipherMode.CFB && dc != CipherMode.OFB;
            if (!usesDecryption)
            {
                XteaCipher.EncryptBlock(da, E, I, Y);
            }
            else
            {
                XteaCipher.DecryptBlock(da, E, I, Y);
            }
        }
    }
}
