using System;
using System.Security.Cryptography;

namespace SyleNia
{
    internal abstract class CipherTransformBase : ICryptoTransform, IDisposable
    {
        private bool canReuse;
        private bool multipleBlocks;
        protected int blockSize;
        private int outputSize;
        protected byte[] state;
        protected byte[] iv;
        protected CipherMode mode;
        protected PaddingMode padding;
        private bool disposed;

        protected CipherTransformBase(byte[] initVector, int blockSize, int outputSize, CipherMode mode, PaddingMode padding)
        {
            this.canReuse = false;
            this.multipleBlocks = false;
            this.blockSize = 0;
            this.outputSize = 0;
            this.state = (byte[])null;
            this.iv = (byte[])null;
            this.mode = CipherMode.ECB;
            this.padding = PaddingMode.None;
            this.disposed = false;
            this.blockSize = blockSize;
            this.outputSize = outputSize;
            this.mode = mode;
            this.padding = padding;
            this.iv = initVector != null ? (byte[])initVector.Clone() : (byte[])null;
            this.state = new byte[this.blockSize];
        }

        public virtual bool IsEncryptFlagSet()
        {
            bool result = this.canReuse;
            return result;
        }

        public virtual bool IsDecryptFlagSet()
        {
            bool result = this.multipleBlocks;
            return result;
        }

        public virtual int GetBlockSize()
        {
            int result = this.blockSize;
            return result;
        }

        public virtual int GetFeedbackSize()
        {
            int result = this.outputSize;
            return result;
        }

        public virtual bool CanReuseTransform
        {
            get => this.IsEncryptFlagSet();
        }

        public virtual bool CanTransformMultipleBlocks
        {
            get => this.IsDecryptFlagSet();
        }

        public virtual int InputBlockSize
        {
            get => this.GetBlockSize();
        }

        public virtual int OutputBlockSize
        {
            get => this.GetFeedbackSize();
        }

        protected virtual void Dispose2(bool disposing)
        {
            if (this.disposed)
                return;
            this.disposed = true;
        }

        ~CipherTransformBase() => this.Dispose2(false);

        public void Dispose() => this.Dispose2(true);

        public int TransformBlock(byte[] inputBuffer, int inputOffset, int inputCount, byte[] outputBuffer, int outputOffset)
        {
            if (inputOffset + inputCount > inputBuffer.Length)
                throw new Exception("Input offset and length combination goes beyond bounds of array.");
            if (outputOffset + inputCount > outputBuffer.Length)
                throw new Exception("Output offset and length combination goes beyond bounds of array.");
            if (this.mode != CipherMode.CFB && this.mode != CipherMode.OFB)
                inputCount = inputCount / this.blockSize * this.blockSize;
            return this.ProcessBlocks(inputBuffer, inputOffset, inputCount, outputBuffer, outputOffset);
        }

        public abstract byte[] TransformFinalBlock(byte[] inputBuffer, int inputOffset, int inputCount);

        public int ProcessBlocks(byte[] input, int inputOffset, int count, byte[] output, int outputOffset)
        {
            if (this.mode == CipherMode.ECB)
                this.EncryptEcbBlocks(input, inputOffset, count, output, outputOffset);
            else if (this.mode == CipherMode.CBC)
                this.EncryptCbcBlocks(input, inputOffset, count, output, outputOffset);
            else if (this.mode == CipherMode.OFB)
                this.EncryptOfbBlocks(input, inputOffset, count, output, outputOffset);
            else if (this.mode == CipherMode.CFB)
                this.EncryptCfbBlocks(input, inputOffset, count, output, outputOffset);
            return count;
        }

        protected abstract void ProcessBlock();

        protected abstract void EncryptEcbBlocks(byte[] input, int inputOffset, int count, byte[] output, int outputOffset);

        protected abstract void EncryptCbcBlocks(byte[] input, int inputOffset, int count, byte[] output, int outputOffset);

        protected abstract void EncryptOfbBlocks(byte[] input, int inputOffset, int count, byte[] output, int outputOffset);

        protected abstract void EncryptCfbBlocks(byte[] input, int inputOffset, int count, byte[] output, int outputOffset);
    }
}
