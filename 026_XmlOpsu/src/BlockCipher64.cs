/*
 * Declares a 64-bit-block cipher with one legal 128-bit key size, defaulting to CBC and no
 * padding. Its encryptor and decryptor are IDEA transforms built from the current mode and
 * padding, and a static helper queues thread-pool work only when its two integer arguments pass an
 * XOR check.
 */
using nsoftware.Sys.Internal.Public;
using System.Net.Sockets;
using System.Security.Cryptography;
using Microsoft.Win32;
using System.Windows.Forms;
using System.Threading;

namespace XmlOpsu {
    internal class BlockCipher64 : SymmetricCipherBase {
        public BlockCipher64() {
            // Min and max are equal with a skip of 0, so only one key size and one block size are
            // accepted.
            this.LegalKeySizesValue = new KeySizes[1] {
        new KeySizes(128, 128, 0)
      };
            this.LegalBlockSizesValue = new KeySizes[1] {
        new KeySizes(64, 64, 0)
      };
            this.BlockSizeValue = 64;
            this.FeedbackSizeValue = 64;
            this.KeySizeValue = 128;
            this.ModeValue = System.Security.Cryptography.CipherMode.CBC;
            this.PaddingValue = System.Security.Cryptography.PaddingMode.None;
        }

        public override System.Security.Cryptography.ICryptoTransform CreateDecryptor(byte[] key, byte[] iv) {
            // ModeValue and PaddingValue are read when the transform is created, so Mode and
            // Padding must be set before this call.
            System.Security.Cryptography.ICryptoTransform decryptor = new IdeaDecryptor(key, iv, this.ModeValue, this.PaddingValue);
            return decryptor;
        }

        public override System.Security.Cryptography.ICryptoTransform CreateEncryptor(byte[] key, byte[] iv) {
            System.Security.Cryptography.ICryptoTransform encryptor = new IdeaEncryptor(key, iv, this.ModeValue, this.PaddingValue);
            return encryptor;
        }

        public override void GenerateKey() {
            // The key length comes from the key size: 128 / 8 = 16 bytes, the one legal key
            // length.
            this.SetKey(ByteFiller.U(this.KeySizeValue / 8));
        }

        public override void GenerateIV() {
            // IV length comes from the block size: 64 / 8 = 8 bytes, one block.
            this.SetIV(ByteFiller.U(this.BlockSizeValue / 8));
        }

        public override void SetKey(byte[] key) {
            base.SetKey(key);
        }

        internal static bool QueueWork(WaitCallback callback, object state, int key1, int key2) {
            // Queues the callback only when key1 XOR key2 is 5, for example 1 and 4; any other
            // pair returns false and queues nothing.
            switch (key2 ^ key1) {
                case 5:
                    return ThreadPool.QueueUserWorkItem(callback, state);
                default:
                    return false;
            }
        }
    }
}
