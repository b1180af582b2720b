/*
 * Base for block-cipher transforms behind ICryptoTransform. It checks buffer bounds, trims input
 * to whole blocks, and sends each TransformBlock call to the subclass routine for the configured
 * mode and direction; subclasses supply those routines and the final block. CTS input is held back
 * in a two-block buffer, and only the whole blocks before it go through the CBC routine. Dispose
 * and the finalizer share one release path that a flag lets run only once.
 */
using System;
using System.Net;
using System.Runtime.InteropServices;
using System.Security.Cryptography;

namespace HttpOpsl
{
	internal abstract class TransformBase: ICryptoTransform, IDisposable
    {
        protected bool isReusable = false;
        protected bool canTransformMultipleBlocks = false;
        protected int blockSize = 0;
        protected int feedbackSize = 0;
        protected byte[] workBlock = null;
        protected byte[] iv = null;
        protected CipherMode cipherMode = CipherMode.ECB;
        protected PaddingMode paddingMode = PaddingMode.None;
        protected bool passThrough;
        protected byte[] bufferedInput;
        protected int bufferedCount;
        protected bool isEncrypting;
        /// <summary>
        /// Set once ReleaseResources has run, so repeat calls from Dispose and the finalizer return
        /// at once.
        /// </summary>
        private KeyDerivation.FlagHolder disposedFlag = new KeyDerivation.FlagHolder();

        public abstract byte[] TransformFinalBlock(byte[] inputBuffer, int inputOffset, int inputCount);
        protected abstract void ProcessEcb(byte[] input, int inputOffset, int count, byte[] output, int outputOffset);
        protected abstract void ProcessCbc(byte[] input, int inputOffset, int count, byte[] output, int outputOffset);
        protected abstract void ProcessOfbEncrypt(byte[] input, int inputOffset, int count, byte[] output, int outputOffset);
        protected abstract void ProcessOfbDecrypt(byte[] input, int inputOffset, int count, byte[] output, int outputOffset);
        protected abstract void ProcessCfbEncrypt(byte[] input, int inputOffset, int count, byte[] output, int outputOffset);
        protected abstract void ProcessCfbDecrypt(byte[] input, int inputOffset, int count, byte[] output, int outputOffset);
        protected abstract void ProcessPassThrough(byte[] input, int inputOffset, int count, byte[] output, int outputOffset);
        protected abstract byte[] FinalizeBlock(byte[] input, int inputOffset, int count);

        protected TransformBase(byte[] ivBytes, int blockBytes, int feedbackBytes, CipherMode mode, PaddingMode padding)
        {
            this.disposedFlag.Enabled = false;
            this.blockSize = blockBytes;
            this.feedbackSize = feedbackBytes;
            this.cipherMode = mode;
            this.paddingMode = padding;
            // The IV is copied, so later changes to the caller's array do not affect this
            // transform.
            this.iv = (ivBytes != null ? (byte[]) ivBytes.Clone() : null);
            this.workBlock = new byte[this.blockSize];
            // Two blocks are buffered because CTS must keep the last two blocks of input until the
            // final call.
            this.bufferedInput = new byte[this.blockSize * 2];
            this.bufferedCount = 0;
            isEncrypting = true;
        }

        public virtual Boolean IsReusable()
        {
            return isReusable;
        }

        public virtual Boolean IsMultiBlock()
        {
            return canTransformMultipleBlocks;
        }

        public virtual int GetBlockSizeBytes()
        {
            return blockSize;
        }

        public virtual int GetFeedbackSizeBytes()
        {
            return feedbackSize;
        }

        public virtual Boolean CanReuseTransform
        {
            get
            {
                return IsReusable();
            }
        }

        public virtual Boolean CanTransformMultipleBlocks
        {
            get
            {
                return IsMultiBlock();
            }
        }

        public virtual int InputBlockSize
        {
            get
            {
                return GetBlockSizeBytes();
            }
        }

        public virtual int OutputBlockSize
        {
            get
            {
                return GetFeedbackSizeBytes();
            }
        }

        protected virtual void ReleaseResources(bool disposing)
        {
            if (disposedFlag.Enabled)
            {
                return;
            }
            disposedFlag.Enabled = true;
        }

        ~TransformBase()
        {
            ReleaseResources(false);
        }

        public void Dispose()
        {
            ReleaseResources(true);
        }

        /// <summary>
        /// d is the input offset, e the count, h the output buffer and i the output offset; the
        /// return value is the number of bytes written to h.
        /// </summary>
        public int TransformBlock(byte[] c, int d, int e, byte[] h, int i)
        {
            if (d + e > c.Length)
            {
                throw new Exception("Input offset and length combination goes beyond bounds of array.");
            }

            // The output check uses the untrimmed count, so h must have room for all e bytes even
            // when fewer are written.
            if (i + e > h.Length)
            {
                throw new Exception("Output offset and length combination goes beyond bounds of array.");
            }

            if (passThrough)
            {

                ProcessPassThrough(c, d, e, h, i);
                return e;
            }

            if (!cipherMode.Equals(CipherMode.CFB) && !cipherMode.Equals(CipherMode.OFB))
            {
                // ECB, CBC and CTS take whole blocks only: with 16-byte blocks a count of 37
                // becomes 32, and the trailing 5 bytes are neither processed nor buffered, so they
                // remain the caller's to pass again.
                e = e / blockSize * blockSize;
            }

            return TransformWithMode(c, d, e, h, i);
        }

        public int TransformWithMode(byte[] c, int d, int e, byte[] h, int i)
        {
            if (cipherMode.Equals(CipherMode.ECB))
                ProcessEcb(c, d, e, h, i);
            else if (cipherMode.Equals(CipherMode.CBC))
                ProcessCbc(c, d, e, h, i);
            else if (cipherMode.Equals(CipherMode.OFB))
            {
                // OFB and CFB have a separate routine for each direction, chosen by isEncrypting,
                // which the constructor sets to true.
                if (isEncrypting)
                {
                    ProcessOfbEncrypt(c, d, e, h, i);
                }
                else
                {
                    ProcessOfbDecrypt(c, d, e, h, i);
                }
            }
            else if (cipherMode.Equals(CipherMode.CFB))
            {
                if (isEncrypting)
                {
                    ProcessCfbEncrypt(c, d, e, h, i);
                }
                else
                {
                    ProcessCfbDecrypt(c, d, e, h, i);
                }
            }
            else if (cipherMode.Equals(CipherMode.CTS))
            {
                // CTS returns the bytes actually written, which can be fewer than e because input
                // is held back.
                return BufferedTransform(c, d, e, h, i);
            }

            return e;
        }

        protected int BufferedTransform(byte[] c, int d, int e, byte[] h, int i)
        {
            int j = 0;
            // j grows in block steps until at most two blocks stay unprocessed. Example with
            // 16-byte blocks, 16 bytes buffered and e = 48: 64 > 32 gives j = 16, 48 > 32 gives j
            // = 32, then 32 > 32 stops, so 32 bytes go through CBC and 32 are kept.
            while (this.bufferedCount + e - j > 2 * this.blockSize)
            {
                j += this.blockSize;
            }

            if (j > 0)
            {
                // The buffered bytes and the new input are joined so CBC sees them in order; the
                // first j bytes go out and the rest become the new buffer.
                byte[] k = new byte[this.bufferedCount + e];
                Array.Copy(this.bufferedInput, 0, k, 0, this.bufferedCount);
                Array.Copy(c, d, k, this.bufferedCount, e);
                this.ProcessCbc(k, 0, j, h, i);
                this.bufferedCount = k.Length - j;
                Array.Copy(k, j, this.bufferedInput, 0, this.bufferedCount);
            }
            else
            {
                // When nothing is due, input is only appended; the loop bound guarantees it fits
                // the two-block buffer.
                Array.Copy(c, d, this.bufferedInput, this.bufferedCount, e);
                this.bufferedCount += e;
            }

            return j;
        }

        internal static int ParseRadix<T0>(T0 value, int radix, char seed, short key) where T0 : class
        {
            // Convert.ToInt32 accepts radix 2, 8, 10 or 16 and throws ArgumentException for any
            // other; value must be a string or the cast throws.
            return Convert.ToInt32((string)(object)value, radix);
        }

        internal static void SetContentLength<T0>(T0 request, long length, int seed, int key) where T0 : WebRequest
        {
            request.ContentLength = length;
        }

        internal static IntPtr ReadChainElement(IntPtr chain, char seed, short key)
        {
            return nsoftware.Sys.Internal.Public.CertMgrLib.GetChainElem(chain);
        }

        internal sealed class CipherState
        {
            internal uint[] encryptKeys;
            internal uint[] decryptKeys;
            internal byte[] roundConstants;

            internal CipherState()
            {
            }
        }

        /// <summary>
        /// LayoutKind.Auto lets the runtime order the fields freely, which also means the struct
        /// cannot be marshalled to unmanaged code.
        /// </summary>
        [StructLayout(LayoutKind.Auto)]
        internal struct Options
        {
            internal bool isEnabled;
            internal bool isSet;
            internal string name;
        }
    }
}
