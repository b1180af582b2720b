/*
 * Decrypting transform that applies the IDEA block function to the base class's dgg buffer in
 * place, using a key schedule chosen by the mode.
 */
using System.Security.Cryptography;

namespace FormulaEngine
{
    internal sealed class IdeaDecryptor : BlockDecryptTransform
    {
        private ushort[] keySchedule = new ushort[52];

        internal IdeaDecryptor(byte[] key, byte[] iv, System.Security.Cryptography.CipherMode mode, System.Security.Cryptography.PaddingMode padding)
            : base(iv, 8, 8, mode, padding)
        {
            // CFB and OFB run the block function forward even when decrypting, so they keep the
            // encryption schedule; every other mode gets the inverted schedule.
            if (dgi == System.Security.Cryptography.CipherMode.CFB || dgi == System.Security.Cryptography.CipherMode.OFB)
            {
                IdeaCipher.ExpandEncryptionKeys(key, this.keySchedule);
            }
            else
            {
                IdeaCipher.ComputeDecryptionKeys(key, this.keySchedule);
            }
            dgc = true;
            dgd = true;
        }

        protected override void TransformBlock()
        {
            IdeaCipher.CipherBlock(dgg, this.keySchedule);
        }
    }
}
