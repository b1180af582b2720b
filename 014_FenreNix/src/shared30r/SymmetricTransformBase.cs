using System;
using System.Security.Cryptography;

namespace shared30r
{
    internal abstract class SymmetricTransformBase : ICryptoTransform, IDisposable
    {
        protected bool canReuse = false;
        protected bool canTransformMultipleBlocks = false;
        protected int inputBlockSize = 0;
        protected int outputBlockSize = 0;
        protected byte[] blockBuffer = null;
        protected byte[] chainBlock = null;
        protected CipherMode mode = CipherMode.ECB;
        protected PaddingMode padding = PaddingMode.None;
        protected bool disposed = false;

        protected SymmetricTransformBase(byte[] iv, int inputBlockSize, int outputBlockSize, CipherMode mode, PaddingMode padding)
        {
            this.inputBlockSize = inputBlockSize;
            this.outputBlockSize = outputBlockSize;
            this.mode = mode;
            this.padding = padding;
            chainBlock = iv != null ? (byte[])iv.Clone() : null;
            blockBuffer = new byte[this.inputBlockSize];
        }

        public virtual bool IsReusable()
        {
            return canReuse;
        }

        public virtual bool SupportsMultipleBlocks()
        {
            return canTransformMultipleBlocks;
        }

        public virtual int GetInputBlockSize()
        {
            return inputBlockSize;
        }

        public virtual int GetOutputBlockSize()
        {
            return outputBlockSize;
        }

        public virtual bool CanReuseTransform
        {
            get { return IsReusable(); }
        }

        public virtual bool CanTransformMultipleBlocks
        {
            get { return SupportsMultipleBlocks(); }
        }

        public virtual int InputBlockSize
        {
            get { return GetInputBlockSize(); }
        }

        public virtual int OutputBlockSize
        {
            get { return GetOutputBlockSize(); }
        }

        protected virtual void Dispose2(bool disposing)
        {
            if (!disposed)
            {
                disposed = true;
            }
        }

        ~SymmetricTransformBase()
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
            {
                throw new Exception("Input offset and length combination goes beyond bounds of array.");
            }
            if (outputOffset + inputCount > outputBuffer.Length)
            {
                throw new Exception("Output offset and length combination goes beyond bounds of array.");
            }
            if (mode != CipherMode.CFB && mode != CipherMode.OFB)
            {
                inputCount = inputCount / inputBlockSize * inputBlockSize;
            }
            return TransformBlockCore(inputBuffer, inputOffset, inputCount, outputBuffer, outputOffset);
        }

        public int TransformBlockCore(byte[] inputBuffer, int inputOffset, int inputCount, byte[] outputBuffer, int outputOffset)
        {
            if (mode == CipherMode.ECB)
            {
                EncryptEcb(inputBuffer, inputOffset, inputCount, outputBuffer, outputOffset);
            }
            else if (mode == CipherMode.CBC)
            {
                DecryptCbc(inputBuffer, inputOffset, inputCount, outputBuffer, outputOffset);
            }
            else if (mode == CipherMode.OFB)
            {
                EncryptOfb(inputBuffer, inputOffset, inputCount, outputBuffer, outputOffset);
            }
            else if (mode == CipherMode.CFB)
            {
                EncryptCfb(inputBuffer, inputOffset, inputCount, outputBuffer, outputOffset);
            }
            return inputCount;
        }

        public abstract byte[] TransformFinalBlock(byte[] inputBuffer, int inputOffset, int inputCount);

        protected abstract void EncryptEcb(byte[] inputBuffer, int inputOffset, int inputCount, byte[] outputBuffer, int outputOffset);

        protected abstract void DecryptCbc(byte[] inputBuffer, int inputOffset, int inputCount, byte[] outputBuffer, int outputOffset);

        protected abstract void EncryptOfb(byte[] inputBuffer, int inputOffset, int inputCount, byte[] outputBuffer, int outputOffset);

        protected abstract void EncryptCfb(byte[] inputBuffer, int inputOffset, int inputCount, byte[] outputBuffer, int outputOffset);
    }
}
