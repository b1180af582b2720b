/*
 * Decrypts DES data block by block. The constructor expands the key into a 32-word schedule, and
 * the block function chosen for the cipher mode then runs on the base class's working block.
 */
using System.Security.Cryptography;

namespace XmlOpsu
{
    internal sealed class DesDecryptor : DecryptingTransform
    {
        private uint[] keySchedule = new uint[32];
        internal DesDecryptor(byte[] key, byte[] iv, CipherMode mode, PaddingMode padding) : base(iv, 8, 8, mode, padding)
        {
            DesCore.ExpandKey(key, 0, this.keySchedule);
            this.ReuseAllowed = true;
            this.MultiBlockAllowed = true;
        }
        protected override void ProcessBlock()
        {
            // CFB and OFB produce their keystream by encrypting the feedback register, so
            // decryption in those modes runs the forward block function. Every other mode runs the
            // inverse.
            bool useEncryption = this.Mode == CipherMode.CFB || this.Mode == CipherMode.OFB;
            if (useEncryption)
            {
                DesCore.EncryptBlock(this.WorkingBlock, this.keySchedule);
            }
            else
            {
                DesCore.DecryptBlock(this.WorkingBlock, this.keySchedule);
            }
        }
    }
}
