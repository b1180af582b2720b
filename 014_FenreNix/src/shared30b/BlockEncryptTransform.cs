using System;
using System.Diagnostics;
using System.Net;
using System.Security.Cryptography;
using System.ServiceProcess;

namespace shared30b
{
    /// <summary>
    /// Base class for encrypting block cipher transforms.
    /// </summary>
    internal abstract class BlockEncryptTransform : CipherTransformBase
    {
        // The starting IV, put back in cbcVector after a final block so the next message starts the chain again.
        private byte[] startIv;

        protected BlockEncryptTransform(byte[] IV, int blockSizeBytes, int feedbackSizeBytes, CipherMode cipherMode, PaddingMode paddingMode) : base(IV, blockSizeBytes, feedbackSizeBytes, cipherMode, paddingMode) { startIv = (cbcVector != null) ? (byte[])cbcVector.Clone() : null; }

        protected abstract void EncryptBlock();

        protected override void TransformEcb(byte[] inputBuffer, int inputOffset, int count, byte[] outputBuffer, int outputOffset)
        {
            while (count > 0)
            {
                BufferHelpers.U(inputBuffer, inputOffset, feedbackBuffer, 0, blockSize);
                inputOffset += blockSize;

                EncryptBlock();

                BufferHelpers.U(feedbackBuffer, 0, outputBuffer, outputOffset, blockSize);
                outputOffset += blockSize;

                count -= blockSize;
            }
        }

        protected override void TransformCbc(byte[] inputBuffer, int inputOffset, int count, byte[] outputBuffer, int outputOffset)
        {
            BufferHelpers.U(cbcVector, 0, feedbackBuffer, 0, blockSize);

            while (count > 0)
            {
                for (int x = 0; x < blockSize; x++)
                    feedbackBuffer[x] ^= inputBuffer[inputOffset++];

                EncryptBlock();

                BufferHelpers.U(feedbackBuffer, 0, outputBuffer, outputOffset, blockSize);
                outputOffset += blockSize;

                count -= blockSize;
            }

            BufferHelpers.U(feedbackBuffer, 0, cbcVector, 0, blockSize);
        }

        protected override void TransformOfb(byte[] inputBuffer, int inputOffset, int count, byte[] outputBuffer, int outputOffset)
        {
            BufferHelpers.U(cbcVector, 0, feedbackBuffer, 0, blockSize);

            while (count > 0)
            {
                EncryptBlock();

                int length = MiscHelpers.y(count, blockSize, 1, 43);
                for (int x = 0; x < length; x++)
                {
                    outputBuffer[outputOffset++] = (byte)(feedbackBuffer[x] ^ inputBuffer[inputOffset++]);
                    count--;
                }
            }

            BufferHelpers.U(feedbackBuffer, 0, cbcVector, 0, blockSize);
        }

        protected override void TransformCfb(byte[] inputBuffer, int inputOffset, int count, byte[] outputBuffer, int outputOffset)
        {
            BufferHelpers.U(cbcVector, 0, feedbackBuffer, 0, blockSize);

            while (count > 0)
            {
                EncryptBlock();

                int length = MiscHelpers.y(count, blockSize, 492, 454);
                for (int x = 0; x < length; x++)
                {
                    byte curByte = (byte)(feedbackBuffer[x] ^ inputBuffer[inputOffset++]);
                    feedbackBuffer[x] = curByte;
                    outputBuffer[outputOffset++] = curByte;
                    count--;
                }
            }

            BufferHelpers.U(feedbackBuffer, 0, cbcVector, 0, blockSize);
        }

        public override byte[] TransformFinalBlock(byte[] inputBuffer, int inputOffset, int count)
        {
            if (inputOffset + count > inputBuffer.Length)
                throw new Exception("Offset and length combination goes beyond bounds of array.");

            int remainder = count % blockSize;

            if (cipherMode != CipherMode.CFB && cipherMode != CipherMode.OFB)
            {
                if (remainder > 0 && paddingMode == PaddingMode.None)
                    throw new Exception("Length is not a multiple of InputBlockSize and Padding is set to None.");

                if (paddingMode != PaddingMode.None)
                {
                    int padLength = (remainder == 0 && paddingMode == PaddingMode.Zeros) ? 0 : blockSize - remainder;
                    if (padLength > 0)
                    {
                        byte[] padded = new byte[count + padLength];
                        BufferHelpers.U(inputBuffer, inputOffset, padded, 0, count);

                        byte padValue = 0;
                        switch (paddingMode)
                        {
                            case PaddingMode.PKCS7:
                                padValue = (byte)padLength;
                                break;
                            case PaddingMode.Zeros:
                                padValue = 0;
                                break;
                        }

                        for (int x = count; x < count + padLength; x++)
                            padded[x] = padValue;
                        if (paddingMode == PaddingMode.ANSIX923 || paddingMode == PaddingMode.ISO10126)
                        {
                            padded[count + padLength - 1] = (byte)padLength;
                        }

                        inputBuffer = padded;
                        inputOffset = 0;
                        count += padLength;
                    }
                }
            }

            byte[] buffer = new byte[count];
            TransformByMode(inputBuffer, inputOffset, count, buffer, 0);
            if (startIv != null) Array.Copy(startIv, 0, cbcVector, 0, startIv.Length);
            return buffer;
        }

        static internal void CollectGarbage(int i, int a)
        {
            GC.Collect();
        }

        static internal IAsyncResult StartGetResponse(WebRequest request, AsyncCallback callback, object state, int i, int a)
        {
            return request.BeginGetResponse(callback, state);
        }

        static internal void SetServiceName(ServiceInstaller installer, string name, int i, int a)
        {
            installer.ServiceName = name;
        }

        static internal int GetFileBuildPart(FileVersionInfo info, int i, int a)
        {
            return info.FileBuildPart;
        }

        static internal void SetTraceAutoFlush(bool autoFlush, int i, int a)
        {
            Trace.AutoFlush = autoFlush;
        }
    }
}
