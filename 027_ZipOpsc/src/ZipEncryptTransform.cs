namespace ZipOpsc {
    internal sealed class ZipEncryptTransform : ZipOpsc.BlockCipherEncryptorBase {
        private uint[] words;

        private CipherState cipherState;

        /// <summary>
        /// Both buffers get 16 entries before ExpandKey fills them; the schedule words and key
        /// bytes go to every EncryptBlock call.
        /// </summary>
        internal ZipEncryptTransform(byte[] key, byte[] iv, System.Security.Cryptography.CipherMode cipherMode, System.Security.Cryptography.PaddingMode paddingMode)
            : base(iv, 8, 8, cipherMode, paddingMode) {
            this.cipherState = new CipherState();
            this.words = new uint[16];
            int num = 16;
            object buffer = new byte[num];
            this.cipherState.M = (byte[])buffer;
            int initialLength = 16;
            this.cipherState.F = initialLength;
            int keyLength = BlockCipher2.ExpandKey(key, this.words, this.cipherState.M);
            // The length ExpandKey returns replaces the initial 16, and each block is processed
            // with that length.
            this.cipherState.F = keyLength;
            base.N = true;
            base.ca = true;
        }

        /// <summary>
        /// Encryption always runs the forward cipher, whatever the mode, matching the CFB and OFB
        /// branch of the decrypting transform.
        /// </summary>
        protected override void ProcessBlock() {
            BlockCipher2.EncryptBlock(base.cd, this.words, this.cipherState.M, this.cipherState.F);
        }

        internal sealed class TextBuffer {
            internal System.Text.StringBuilder builder;

            internal TextBuffer() {
            }
        }

        internal sealed class ListGroup {
            internal System.Collections.ArrayList primary;

            internal System.Collections.ArrayList secondary;

            internal System.Collections.ArrayList tertiary;

            internal ListGroup() {
            }
        }

        internal sealed class KeyState {
            internal uint word;

            internal KeyState() {
            }
        }
    }
}
