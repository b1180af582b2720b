/*
 * Decrypts 8-byte blocks using an index set computed once from the key in the constructor, and
 * applies it to the Register contents for each block.
 */
using System.Security.Cryptography;
using MelmeTro; 

namespace AS2Connector34y
{
    internal sealed class LegacyDecryptor : BlockCipherTransform
    {
        internal LegacyDecryptor(byte[] key, byte[] iv, CipherMode mode, PaddingMode padding) : base(iv, 8, 8, mode, padding)
        {
            if (this.CipherModeValue != CipherMode.CFB && this.CipherModeValue != CipherMode.OFB)
            {
                this.Indexes = LegacyKeyOps.F(key);
            }
            else
            {
                this.Indexes = LegacyKeyOps.F(key);
            }
            this.ReuseAllowed = true;
            this.MultiBlockAllowed = true;
        }

        protected override void ProcessBlock()
        {
            // CFB and OFB use the same block routine as LegacyEncryptor, because those modes only
            // ever apply the cipher in the forward direction. All other modes use a different
            // routine.
            if (this.CipherModeValue != CipherMode.CFB && this.CipherModeValue != CipherMode.OFB)
            {
                LegacyKeyOps.y(this.Register, this.Indexes);
            }
            else
            {
                LegacyKeyOps.O(this.Register, this.Indexes);
            }
        }
    }
}
