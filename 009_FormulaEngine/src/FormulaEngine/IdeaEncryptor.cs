/*
 * Encrypting transform that expands the key once into the 52-word encryption schedule and then
 * applies the IDEA block function to the base class's dgg buffer in place for each block.
 */
using System.Security.Cryptography;

namespace FormulaEngine
{
    internal sealed class IdeaEncryptor : BlockCipherBase
    {
        private ushort[] keySchedule = new ushort[52];

        internal IdeaEncryptor(byte[] key, byte[] iv, System.Security.Cryptography.CipherMode mode, System.Security.Cryptography.PaddingMode padding)
            : base(iv, 8, 8, mode, padding)
        {
            IdeaCipher.ExpandEncryptionKeys(key, this.keySchedule);
            dgc = true;
            dgd = true;
        }

        protected override void TransformBlock()
        {
            IdeaCipher.CipherBlock(dgg, this.keySchedule);
        }
    }
}
