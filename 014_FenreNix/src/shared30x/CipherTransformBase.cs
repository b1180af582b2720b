/*
 * Holds the state shared by the block transforms (the block buffer, feedback copied from the IV,
 * block sizes, mode and padding) and exposes it through ICryptoTransform. TransformBlock checks
 * bounds, cuts ECB and CBC counts down to whole blocks and hands off to TransformByMode, which
 * picks the subclass's loop for the mode. Subclasses supply the loops, TransformFinalBlock and the
 * multiple-block and reuse flags.
 */
using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace shared30x
{
    internal abstract partial class CipherTransformBase : ICryptoTransform, IDisposable
    {
        protected CipherTransformBase(
            byte[] iv,
            int inputSize,
            int outputSize,
            CipherMode mode,
            PaddingMode padding)
        {
            // Every field gets a default before the arguments apply, so multipleBlocks and
            // reusable stay false unless a subclass sets them.
            disposeState = new ConfigHolder();
            multipleBlocks = false;
            reusable = false;
            blockSize = 0;
            outputLength = 0;
            block = null;
            feedback = null;
            cipherMode = CipherMode.ECB;
            paddingMode = PaddingMode.None;

            disposeState.c = false;
            blockSize = inputSize;
            outputLength = outputSize;
            cipherMode = mode;
            paddingMode = padding;
            // 514 XOR 612 is 102, which passes CloneValue's gate, so feedback is a private copy
            // that the caller's IV array cannot change.
            feedback = iv != null ? (byte[])ChainedBlockTransform.CloneValue<Array>(iv, 514, 612) : null;
            // block is sized to the input block size and shared by every mode loop.
            block = new byte[blockSize];
        }

        public virtual bool GetMultipleBlocks()
        {
            return multipleBlocks;
        }

        public virtual bool GetReusable()
        {
            return reusable;
        }

        public virtual int GetInputBlockSize()
        {
            return blockSize;
        }

        public virtual int GetOutputBlockSize()
        {
            return outputLength;
        }

        /// <summary>
        /// Each ICryptoTransform property reads through its virtual Get method, so overriding the
        /// method also changes the property.
        /// </summary>
        public virtual bool CanTransformMultipleBlocks
        {
            get
            {
                return GetMultipleBlocks();
            }
        }

        public virtual bool CanReuseTransform
        {
            get
            {
                return GetReusable();
            }
        }

        public virtual int InputBlockSize
        {
            get
            {
                return GetInputBlockSize();
            }
        }

        public virtual int OutputBlockSize
        {
            get
            {
                return GetOutputBlockSize();
            }
        }

        protected virtual void MarkDisposed(bool disposing)
        {
            // This only sets the disposed flag, so a second call or a finalizer run after Dispose
            // changes nothing.
            if (!disposeState.c)
            {
                disposeState.c = true;
            }
        }

        ~CipherTransformBase()
        {
            MarkDisposed(false);
        }

        public void Dispose()
        {
            MarkDisposed(true);
        }

        public int TransformBlock(byte[] inputBuffer, int inputOffset, int inputCount, byte[] outputBuffer, int outputOffset)
        {
            if (inputOffset + inputCount > inputBuffer.Length)
            {
                throw new Exception("Input offset and length combination goes beyond bounds of array.");
            }

            if (outputOffset + inputCount > outputBuffer.Length)
            {
                throw new Exception("Output offset and length combination goes beyond bounds of array.");
            }

            if (cipherMode != CipherMode.CFB && cipherMode != CipherMode.OFB)
            {
                // Integer division rounds down: 20 bytes with an 8-byte block gives 16, and the
                // returned count shows the last 4 were not consumed.
                inputCount = inputCount / blockSize * blockSize;
            }

            return TransformByMode(inputBuffer, inputOffset, inputCount, outputBuffer, outputOffset);
        }

        public int TransformByMode(byte[] input, int inputOffset, int count, byte[] output, int outputOffset)
        {
            // Any other mode runs no loop but still returns count, leaving output untouched.
            if (cipherMode == CipherMode.ECB)
            {
                TransformEcb(input, inputOffset, count, output, outputOffset);
            }
            else if (cipherMode == CipherMode.CBC)
            {
                TransformCbc(input, inputOffset, count, output, outputOffset);
            }
            else if (cipherMode == CipherMode.OFB)
            {
                TransformOfb(input, inputOffset, count, output, outputOffset);
            }
            else if (cipherMode == CipherMode.CFB)
            {
                TransformCfb(input, inputOffset, count, output, outputOffset);
            }

            return count;
        }

        internal static string GetKeyAlgorithm<T0>(T0 certificate, char selector, int check)
            where T0 : X509Certificate
        {
            // Gives the key algorithm only when check XOR selector is 99; otherwise null.
            return (check ^ selector) == 99 ? certificate.GetKeyAlgorithm() : null;
        }
    }
}
