/*
 * Encrypts DES data by expanding the key into a 32-word schedule once in the constructor and then
 * applying the forward block function to the base class's working block, whatever the mode.
 */
using System.Security.Cryptography;

namespace XmlOpsu
{
    internal sealed class DesEncryptor : EncryptingTransform
    {
        private uint[] keySchedule = new uint[32];
        internal DesEncryptor(byte[] key, byte[] iv, CipherMode mode, PaddingMode padding) : base(iv, 8, 8, mode, padding)
        {
            DesCore.ExpandKey(key, 0, this.keySchedule);
            this.ReuseAllowed = true;
            this.MultiBlockAllowed = true;
        }
        protected override void ProcessBlock()
        {
            DesCore.EncryptBlock(this.WorkingBlock, this.keySchedule);
        }
        /// <summary>
        /// Returns the enumerator's current element without moving the enumerator, so the caller
        /// must already have called MoveNext.
        /// </summary>
        internal static System.Security.Cryptography.X509Certificates.X509Extension GetCurrentExtension(System.Security.Cryptography.X509Certificates.X509ExtensionEnumerator enumerator, int check1, int check2)
        {
            return enumerator.Current;
        }
    }
}
