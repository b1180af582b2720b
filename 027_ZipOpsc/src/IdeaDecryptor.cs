/*
 * Runs the IDEA block routine as an 8-byte block transform whose subkey schedule is fixed when it
 * is constructed; IdeaCipher.CipherBlock changes each block in place.
 */
namespace ZipOpsc {
    using System;
    using System.Security.Cryptography;

    internal sealed class IdeaDecryptor : AssemblyLoader {
        private Tea256Decryptor.UShortBuffer keySchedule;

        internal IdeaDecryptor(byte[] key, byte[] iv, CipherMode mode, PaddingMode padding)
            : base(iv,
            8,
            8,
            mode,
            padding) {
            keySchedule = new Tea256Decryptor.UShortBuffer();
            // The schedule holds six subkeys for each of the eight rounds plus four for the output
            // step.
            keySchedule.Values = new UInt16[52];
            bool feedbackMode;

            // CFB and OFB decrypt by running the cipher forward, so they take the encryption
            // schedule; all other modes take the inverted one.
            feedbackMode = ChainMode == CipherMode.CFB || ChainMode == CipherMode.OFB;

            if (feedbackMode) {
                IdeaCipher.ExpandEncryptionKey(key, keySchedule.Values);
            } else {
                IdeaCipher.ExpandDecryptionKey(key, keySchedule.Values);
            }

            this.Reusable = true;
            MultiBlock = true;
        }

        protected override void ProcessRounds() {
            IdeaCipher.CipherBlock(Block, keySchedule.Values);
        }

        internal sealed class ByteHolder {
            internal byte[] Bytes;

            internal ByteHolder() {
            }
        }
    }
}
