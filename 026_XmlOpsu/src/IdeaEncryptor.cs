/*
 * IDEA encryption transform that expands the key into 52 forward subkeys and ciphers each working
 * block in place. It also has a gated stream-flush helper that acts only when key1 XOR key2 is 40.
 */
using nsoftware.Sys.Internal.Public;
using System.Net.Sockets;
using System.IO;
using System.Security.Cryptography;
using Microsoft.Win32;
using System.Windows.Forms;

namespace XmlOpsu {
    internal sealed class IdeaEncryptor : EncryptingTransform {
        private ushort[] keySchedule = new ushort[52];

        internal IdeaEncryptor(byte[] key, byte[] iv, System.Security.Cryptography.CipherMode mode, System.Security.Cryptography.PaddingMode padding)
          : base(iv, 8, 8, mode, padding) {
            // The forward schedule is used in every mode; only decryption chooses between two
            // schedules.
            IdeaCore.ExpandEncryptKey(key, this.keySchedule);
            this.ReuseAllowed = true;
            this.MultiBlockAllowed = true;
        }

        protected override void ProcessBlock() {
            // Encrypts the 8-byte working block in place.
            IdeaCore.CipherBlock(this.WorkingBlock, this.keySchedule);
        }

        internal static void FlushStream(Stream stream, int key1, int key2) {
            // Flushes only when key1 XOR key2 is 40, for example 8 and 32; any other pair does
            // nothing.
            switch (key2 ^ key1) {
                case 40:
                    stream.Flush();
                    break;
            }
        }
    }
}
