/*
 * Expands the key once into a 52-word IDEA encryption schedule and applies it in place to each
 * 8-byte block through IdeaCipher.CipherBlock. The IV, block sizes, chaining mode and padding go
 * to the base transform.
 */
namespace ZipOpsc {
    using System;
    using System.Runtime.InteropServices;
    using System.Security.Cryptography;

    internal sealed class IdeaEncryptor : BlockCipherEncryptorBase {
        private ObjectList.LookupTable keySchedule;

        internal IdeaEncryptor(byte[] key, byte[] iv, CipherMode mode, PaddingMode padding)
            : base(iv,
            8,
            8,
            mode,
            padding) {
            keySchedule.b = new UInt16[52];
            IdeaCipher.ExpandEncryptionKey(key, keySchedule.b);
            this.Reusable = true;
            MultiBlock = true;
        }

        protected override void ProcessBlock() {
            IdeaCipher.CipherBlock(Block, keySchedule.b);
        }

        [StructLayout(LayoutKind.Auto)]
        internal struct HashHolder {
            internal HashAlgorithm Algorithm;
        }
    }
}
