/*
 * IDEA decryption transform holding 52 subkeys. In CFB and OFB the cipher runs forward in both
 * directions, so the encryption schedule is used; other modes use the inverted schedule. Each
 * block is processed in place on WorkingBlock.
 */
using nsoftware.Sys.Internal.Public;
using System.Net.Sockets;
using System.Security.Cryptography;
using Microsoft.Win32;
using System.Windows.Forms;

namespace XmlOpsu {
    internal sealed class IdeaDecryptor : DecryptingTransform {
        /// <summary>
        /// 52 words: 8 rounds of 6 plus 4 for the output step.
        /// </summary>
        private ushort[] keySchedule = new ushort[52];

        internal IdeaDecryptor(byte[] key, byte[] iv, System.Security.Cryptography.CipherMode mode, System.Security.Cryptography.PaddingMode padding)
          : base(iv, 8, 8, mode, padding) {
            // Feedback modes decrypt by encrypting the feedback, so only CBC, ECB and similar
            // modes need the inverted key.
            if (this.Mode != System.Security.Cryptography.CipherMode.CFB && this.Mode != System.Security.Cryptography.CipherMode.OFB)
                IdeaCore.ComputeDecryptKey(key, this.keySchedule);
            else
                IdeaCore.ExpandEncryptKey(key, this.keySchedule);
            this.ReuseAllowed = true;
            this.MultiBlockAllowed = true;
        }

        protected override void ProcessBlock() {
            // Transforms the working block in place, using whichever schedule the constructor
            // built.
            IdeaCore.CipherBlock(this.WorkingBlock, this.keySchedule);
        }
    }
}
