/*
 * Encrypts by passing each buffered 64-byte block to a ChaCha20Core that is keyed once in the
 * constructor.
 */
using System.Security.Cryptography;

namespace SmtpOpsu
{
    internal sealed class CbcEncryptor : EncryptTransformBase
    {
        /// <summary>
        /// Holds the key, the IV and the start position from the constructor, and receives every
        /// block in ProcessBlock.
        /// </summary>
        private ChaCha20Core PaddingSource;

        internal CbcEncryptor(byte[] array, byte[] array2, CipherMode num, PaddingMode padding, long num3) : base(array2, 64, 64, num, padding)
        {
            this.PaddingSource = new ChaCha20Core();
            this.PaddingSource.SetKeyAndNonce(array, array2, num3);
            this.Started = true;
            this.Reusable = true;
            this.MultipleBlocks = true;
        }

        protected override void ProcessBlock()
        {
            this.PaddingSource.EncryptBytes(InputBuffer);
        }
    }
}
