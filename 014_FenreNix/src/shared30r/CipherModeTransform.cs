using System;
using System.Security.Cryptography;

namespace shared30r
{
    internal abstract class CipherModeTransform : SymmetricTransformBase
    {
        protected CipherModeTransform(byte[] iv, int inputBlockSize, int outputBlockSize, CipherMode mode, PaddingMode padding)
            : base(iv, inputBlockSize, outputBlockSize, mode, padding)
        {
            initialIv = iv != null ? (byte[])iv.Clone() : null;
        }

        protected byte[] initialIv;

        protected abstract void EncryptBlock();

        protected override void EncryptEcb(byte[] inputBuffer, int inputOffset, int inputCount, byte[] outputBuffer, int outputOffset)
        {
            while (inputCount > 0)
            {
                Buffer.BlockCopy(inputBuffer, inputOffset, blockBuffer, 0, inputBlockSize);
                inputOffset += inputBlockSize;
                EncryptBlock();
                Buffer.BlockCopy(blockBuffer, 0, outputBuffer, outputOffset, inputBlockSize);
                outputOffset += inputBlockSize;
                inputCount -= inputBlockSize;
            }
        }

        protected override void DecryptCbc(byte[] inputBuffer, int inputOffset, int inputCount, byte[] outputBuffer, int outputOffset)
        {
            Buffer.BlockCopy(chainBlock, 0, blockBuffer, 0, inputBlockSize);
            while (inputCount > 0)
            {
                for (int i = 0; i < inputBlockSize; i++)
                {
                    blockBuffer[i] ^= inputBuffer[inputOffset++];
                }
                EncryptBlock();
                Buffer.BlockCopy(blockBuffer, 0, outputBuffer, outputOffset, inputBlockSize);
                outputOffset += inputBlockSize;
                inputCount -= inputBlockSize;
            }
            Buffer.BlockCopy(blockBuffer, 0, chainBlock, 0, inputBlockSize);
        }

        protected override void EncryptOfb(byte[] inputBuffer, int inputOffset, int inputCount, byte[] outputBuffer, int outputOffset)
        {
            Buffer.BlockCopy(chainBlock, 0, blockBuffer, 0, inputBlockSize);
            while (inputCount > 0)
            {
                EncryptBlock();
                int count = Math.Min(inputCount, inputBlockSize);
                for (int i = 0; i < count; i++)
                {
                    outputBuffer[outputOffset++] = (byte)(blockBuffer[i] ^ inputBuffer[inputOffset++]);
                    inputCount--;
                }
            }
            Buffer.BlockCopy(blockBuffer, 0, chainBlock, 0, inputBlockSize);
        }

        protected override void EncryptCfb(byte[] inputBuffer, int inputOffset, int inputCount, byte[] outputBuffer, int outputOffset)
        {
            Buffer.BlockCopy(chainBlock, 0, blockBuffer, 0, inputBlockSize);
            while (inputCount > 0)
            {
                EncryptBlock();
                int count = Math.Min(inputCount, inputBlockSize);
                for (int i = 0; i < count; i++)
                {
                    byte value = (byte)(blockBuffer[i] ^ inputBuffer[inputOffset++]);
                    blockBuffer[i] = value;
                    outputBuffer[outputOffset++] = value;
                    inputCount--;
                }
            }
            Buffer.BlockCopy(blockBuffer, 0, chainBlock, 0, inputBlockSize);
        }

        public override byte[] TransformFinalBlock(byte[] inputBuffer, int inputOffset, int inputCount)
        {
            if (inputOffset + inputCount > inputBuffer.Length)
            {
                throw new Exception("Offset and length combination goes beyond bounds of array.");
            }
            int remainder = inputCount % inputBlockSize;
            if (mode != CipherMode.CFB && mode != CipherMode.OFB)
            {
                if (remainder > 0 && padding == PaddingMode.None)
                {
                    throw new Exception("Length is not a multiple of InputBlockSize and Padding is set to None.");
                }
                if (padding != PaddingMode.None)
                {
                    int padCount = (remainder == 0 && padding == PaddingMode.Zeros) ? 0 : inputBlockSize - remainder;
                    if (padCount > 0)
                    {
                        byte[] padded = new byte[inputCount + padCount];
                        Buffer.BlockCopy(inputBuffer, inputOffset, padded, 0, inputCount);
                        byte padValue = 0;
                        switch (padding)
                        {
                            case PaddingMode.PKCS7:
                                padValue = (byte)padCount;
                                break;
                            case PaddingMode.Zeros:
                                padValue = 0;
                                break;
                        }
                        for (int i = inputCount; i < inputCount + padCount; i++)
                        {
                            padded[i] = padValue;
                        }
                        if (padding == PaddingMode.ANSIX923 || padding == PaddingMode.ISO10126)
                        {
                            padded[inputCount + padCount - 1] = (byte)padCount;
                        }
                        inputBuffer = padded;
                        inputOffset = 0;
                        inputCount += padCount;
                    }
                }
            }
            byte[] result = new byte[inputCount];
            TransformBlockCore(inputBuffer, inputOffset, inputCount, result, 0);
            if (initialIv != null)
                Array.Copy(initialIv, 0, chainBlock, 0, initialIv.Length);
            return result;
        }
    }
}
