using System;
using System.Security.Cryptography;

namespace SyleNia
{
    internal abstract class CipherTransformWithBlocks : CipherTransformBase
    {
        protected CipherTransformWithBlocks(byte[] initVector, int blockSize, int outputSize, CipherMode mode, PaddingMode padding)
            : base(initVector, blockSize, outputSize, mode, padding)
        {
            initialIv = initVector != null ? (byte[])initVector.Clone() : null;
        }

        protected byte[] initialIv;

        protected override void EncryptEcbBlocks(byte[] input, int inputOffset, int count, byte[] output, int outputOffset)
        {
            while (count > 0)
            {
                Array.Copy(input, inputOffset, this.state, 0, this.blockSize);
                inputOffset += this.blockSize;
                this.ProcessBlock();
                Array.Copy(this.state, 0, output, outputOffset, this.blockSize);
                outputOffset += this.blockSize;
                count -= this.blockSize;
            }
        }

        protected override void EncryptCbcBlocks(byte[] input, int inputOffset, int count, byte[] output, int outputOffset)
        {
            Array.Copy(this.iv, 0, this.state, 0, this.blockSize);
            while (count > 0)
            {
                for (int index = 0; index < this.blockSize; ++index)
                    this.state[index] ^= input[inputOffset++];
                this.ProcessBlock();
                Array.Copy(this.state, 0, output, outputOffset, this.blockSize);
                outputOffset += this.blockSize;
                count -= this.blockSize;
            }
            Array.Copy(this.state, 0, this.iv, 0, this.blockSize);
        }

        protected override void EncryptOfbBlocks(byte[] input, int inputOffset, int count, byte[] output, int outputOffset)
        {
            Array.Copy(this.iv, 0, this.state, 0, this.blockSize);
            while (count > 0)
            {
                this.ProcessBlock();
                int num = Math.Min(count, this.blockSize);
                for (int index = 0; index < num; ++index)
                    output[outputOffset++] = (byte)((uint)this.state[index] ^ (uint)input[inputOffset++]);
                count -= num;
            }
            Array.Copy(this.state, 0, this.iv, 0, this.blockSize);
        }

        protected override void EncryptCfbBlocks(byte[] input, int inputOffset, int count, byte[] output, int outputOffset)
        {
            Array.Copy(this.iv, 0, this.state, 0, this.blockSize);
            while (count > 0)
            {
                this.ProcessBlock();
                int num = Math.Min(count, this.blockSize);
                for (int index = 0; index < num; ++index)
                {
                    byte value = (byte)((uint)this.state[index] ^ (uint)input[inputOffset++]);
                    this.state[index] = value;
                    output[outputOffset++] = value;
                }
                count -= num;
            }
            Array.Copy(this.state, 0, this.iv, 0, this.blockSize);
        }

        public override byte[] TransformFinalBlock(byte[] inputBuffer, int inputOffset, int inputCount)
        {
            if (inputOffset + inputCount > inputBuffer.Length)
                throw new Exception("Offset and length combination goes beyond bounds of array.");
            int remainder = inputCount % this.blockSize;
            if (this.mode != CipherMode.CFB && this.mode != CipherMode.OFB)
            {
                if (remainder > 0 && this.padding == PaddingMode.None)
                    throw new Exception("Length is not a multiple of InputBlockSize and Padding is set to None.");
                if (this.padding != PaddingMode.None)
                {
                    int padLength = (remainder == 0 && this.padding == PaddingMode.Zeros) ? 0 : this.blockSize - remainder;
                    if (padLength > 0)
                    {
                        byte[] paddedInput = new byte[inputCount + padLength];
                        Array.Copy(inputBuffer, inputOffset, paddedInput, 0, inputCount);
                        byte padByte = 0;
                        switch (this.padding)
                        {
                            case PaddingMode.PKCS7:
                                padByte = (byte)padLength;
                                break;
                            case PaddingMode.Zeros:
                                padByte = (byte)0;
                                break;
                        }
                        for (int index = inputCount; index < inputCount + padLength; ++index)
                            paddedInput[index] = padByte;
                        if (this.padding == PaddingMode.ANSIX923 || this.padding == PaddingMode.ISO10126)
                        {
                            paddedInput[inputCount + padLength - 1] = (byte)padLength;
                        }
                        inputBuffer = paddedInput;
                        inputOffset = 0;
                        inputCount += padLength;
                    }
                }
            }
            byte[] outputBytes = new byte[inputCount];
            this.ProcessBlocks(inputBuffer, inputOffset, inputCount, outputBytes, 0);
            if (initialIv != null)
                Array.Copy(initialIv, 0, this.iv, 0, initialIv.Length);
            return outputBytes;
        }
    }
}
