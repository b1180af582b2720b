using System.Security.Cryptography;

namespace ZipOpsc {
    /// <summary>
    /// Decrypting transform with an 8-byte block and 8-byte feedback size, passed to the base with
    /// the IV, mode and padding.
    /// </summary>
    internal sealed class ZipDecryptTransform : ModeTransformBase {
        private byte[] keyBytes;

        private int keyLength;

        private HmacSha1.WordBuffer wordBuffer;

        internal ZipDecryptTransform(byte[] key, byte[] iv, System.Security.Cryptography.CipherMode cipherMode, System.Security.Cryptography.PaddingMode paddingMode) :
            base(iv, 8, 8, cipherMode, paddingMode) {
            this.wordBuffer = new HmacSha1.WordBuffer();
            object buffer = new uint[16];
            this.wordBuffer.words = buffer as uint[];
            this.keyBytes = new byte[16];
            this.keyLength = 16;
            // The 16-byte size set just above is replaced by the length ExpandKey returns, so it
            // only stands if ExpandKey returns it.
            this.keyLength = BlockCipher2.ExpandKey(key, this.wordBuffer.words, this.keyBytes);
            base.N = true;
            base.ca = true;
        }

        protected override void ProcessRounds() {
            // CFB and OFB build their keystream with the forward cipher even when decrypting, so
            // only the other modes run the inverse.
            bool flag = base.cf != System.Security.Cryptography.CipherMode.CFB && base.cf != System.Security.Cryptography.CipherMode.OFB;
            if (!flag) {
                BlockCipher2.EncryptBlock(base.cd, this.wordBuffer.words, this.keyBytes, this.keyLength);
                return;
            }

            BlockCipher2.DecryptBlock(base.cd, this.wordBuffer.words, this.keyBytes, this.keyLength);
        }
    }
}
