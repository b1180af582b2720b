using System;
using System.Security.Cryptography;

namespace shared30b
{
    /// <summary>
    /// Base class for block cipher transforms. Implements ICryptoTransform.
    /// </summary>
    internal abstract class CipherTransformBase : ICryptoTransform, IDisposable
    {
        protected bool canReuse;
        protected bool canMultiBlock;
        protected int blockSize;
        protected int feedbackSize;
        protected byte[] feedbackBuffer;
        protected byte[] cbcVector;
        protected CipherMode cipherMode = CipherMode.ECB;
        protected PaddingMode paddingMode = PaddingMode.None;
        private bool disposed;

        protected CipherTransformBase(byte[] IV, int blockSizeBytes, int feedbackSizeBytes, CipherMode cipherMode, PaddingMode paddingMode)
        {
            blockSize = blockSizeBytes;
            feedbackSize = feedbackSizeBytes;
            this.cipherMode = cipherMode;
            this.paddingMode = paddingMode;
            cbcVector = IV != null ? (byte[])MiscHelpers.O(IV, 593, 635) : null;
            feedbackBuffer = new byte[blockSize];
        }

        public virtual bool IsReusable()
        {
            return canReuse;
        }

        public virtual bool IsMultiBlock()
        {
            return canMultiBlock;
        }

        public virtual int GetInputBlockSize()
        {
            return blockSize;
        }

        public virtual int GetOutputBlockSize()
        {
            return feedbackSize;
        }

        public virtual bool Reusable
        {
            get { return IsReusable(); }
        }

        public virtual bool MultiBlock
        {
            get { return IsMultiBlock(); }
        }

        public virtual int InputBlockSize
        {
            get { return GetInputBlockSize(); }
        }

        public virtual int OutputBlockSize
        {
            get { return GetOutputBlockSize(); }
        }

        bool ICryptoTransform.CanReuseTransform
        {
            get { return Reusable; }
        }

        bool ICryptoTransform.CanTransformMultipleBlocks
        {
            get { return MultiBlock; }
        }

        protected virtual void Dispose2(bool disposing)
        {
            if (!disposed)
                disposed = true;
        }

        ~CipherTransformBase()
        {
            Dispose2(false);
        }

        public void Dispose()
        {
            Dispose2(true);
        }

        public int TransformBlock(byte[] inputBuffer, int inputOffset, int inputCount, byte[] outputBuffer, int outputOffset)
        {
            if (inputOffset + inputCount > inputBuffer.Length)
                throw new Exception("Input offset and length combination goes beyond bounds of array.");

            if (outputOffset + inputCount > outputBuffer.Length)
                throw new Exception("Output offset and length combination goes beyond bounds of array.");

            if (cipherMode != CipherMode.CFB && cipherMode != CipherMode.OFB)
                inputCount = inputCount / blockSize * blockSize;

            return TransformByMode(inputBuffer, inputOffset, inputCount, outputBuffer, outputOffset);
        }

        public int TransformByMode(byte[] inputBuffer, int inputOffset, int count, byte[] outputBuffer, int outputOffset)
        {
            if (cipherMode == CipherMode.ECB)
                TransformEcb(inputBuffer, inputOffset, count, outputBuffer, outputOffset);
            else if (cipherMode == CipherMode.CBC)
                TransformCbc(inputBuffer, inputOffset, count, outputBuffer, outputOffset);
            else if (cipherMode == CipherMode.OFB)
                TransformOfb(inputBuffer, inputOffset, count, outputBuffer, outputOffset);
            else if (cipherMode == CipherMode.CFB)
                TransformCfb(inputBuffer, inputOffset, count, outputBuffer, outputOffset);

            return count;
        }

        protected abstract void TransformEcb(byte[] inputBuffer, int inputOffset, int count, byte[] outputBuffer, int outputOffset);

        protected abstract void TransformCbc(byte[] inputBuffer, int inputOffset, int count, byte[] outputBuffer, int outputOffset);

        protected abstract void TransformOfb(byte[] inputBuffer, int inputOffset, int count, byte[] outputBuffer, int outputOffset);

        protected abstract void TransformCfb(byte[] inputBuffer, int inputOffset, int count, byte[] outputBuffer, int outputOffset);

        public abstract byte[] TransformFinalBlock(byte[] inputBuffer, int inputOffset, int inputCount);
    }
}
