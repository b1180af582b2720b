/*
 * Decrypts by passing each buffered 64-byte input block to a ChaCha20Core. The core is set up
 * once, in the constructor, with the key, the IV and the start position; the base class does the
 * buffering.
 */
using System.Security.Cryptography;

namespace SmtpOpsu
{
    internal sealed class CbcDecryptor : DecryptTransformBase
    {
    	internal static bool WaitForSignal<T0>(T0 a, int timeout, char c, int d) { return System.Threading.Monitor.Wait((object)a, timeout); }
    	internal static void AppendChar<T0>(T0 a, char value, int c, char d) where T0 : class { ((System.Text.StringBuilder)(object)a).Append(value); }
    	internal static void i<T0>(T0 a, char value, int c, char d) where T0 : class { ((System.Text.StringBuilder)(object)a).Append(value); }

        private ChaCha20Core core = new ChaCha20Core();

        /// <summary>
        /// The IV goes to the base, along with input and output block sizes of 64 bytes, matching
        /// the cipher's 512-bit block.
        /// </summary>
        internal CbcDecryptor(byte[] array, byte[] array2, CipherMode num, PaddingMode padding, long num3) : base(array2, 64, 64, num, padding)
        {
            this.core.SetKeyAndNonce(array, array2, num3);
            // These flags mark the transform as already started, reusable, and able to take
            // several blocks per call.
            this.Started = true;
            this.Reusable = true;
            this.MultipleBlocks = true;
        }

        protected override void ProcessBlock()
        {
            this.core.DecryptBytes(InputBuffer);
        }
    }
}
