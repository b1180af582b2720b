using System;
using System.Reflection;
using System.Security.Cryptography;
using System.Security.Policy;

namespace shared30b
{
    /// <summary>
    /// Base class for decrypting block cipher transforms.
    /// </summary>
    internal abstract class BlockDecryptTransform : CipherTransformBase
    {
        // The starting IV, put back in cbcVector after a final block so the next message starts the chain again.
        private byte[] startIv;

        protected BlockDecryptTransform(byte[] IV, int blockSizeBytes, int feedbackSizeBytes, CipherMode cipherMode, PaddingMode paddingMode) : base(IV, blockSizeBytes, feedbackSizeBytes, cipherMode, paddingMode) { startIv = (cbcVector != null) ? (byte[])cbcVector.Clone() : null; }

        protected abstract void DecryptBlock();

        protected override void TransformEcb(byte[] inputBuffer, int inputOffset, int count, byte[] outputBuffer, int outputOffset)
        {
            while (count > 0)
            {
                BufferHelpers.U(inputBuffer, inputOffset, feedbackBuffer, 0, InputBlockSize);
                inputOffset += InputBlockSize;

                DecryptBlock();

                BufferHelpers.U(feedbackBuffer, 0, outputBuffer, outputOffset, InputBlockSize);
                outputOffset += InputBlockSize;

                count -= InputBlockSize;
            }
        }

        protected override void TransformCbc(byte[] inputBuffer, int inputOffset, int count, byte[] outputBuffer, int outputOffset)
        {
            while (count > 0)
            {
                BufferHelpers.U(inputBuffer, inputOffset, feedbackBuffer, 0, InputBlockSize);

                DecryptBlock();

                for (int x = 0; x < InputBlockSize; x++)
                {
                    feedbackBuffer[x] ^= cbcVector[x];
                    cbcVector[x] = inputBuffer[inputOffset++];
                }

                BufferHelpers.U(feedbackBuffer, 0, outputBuffer, outputOffset, InputBlockSize);
                outputOffset += InputBlockSize;

                count -= InputBlockSize;
            }
        }

        protected override void TransformOfb(byte[] inputBuffer, int inputOffset, int count, byte[] outputBuffer, int outputOffset)
        {
            BufferHelpers.U(cbcVector, 0, feedbackBuffer, 0, InputBlockSize);

            while (count > 0)
            {
                DecryptBlock();

                int length = MiscHelpers.y(count, InputBlockSize, 593, 635);
                for (int x = 0; x < length; x++)
                {
                    outputBuffer[outputOffset++] = (byte)(feedbackBuffer[x] ^ inputBuffer[inputOffset++]);
                    count--;
                }
            }

            BufferHelpers.U(feedbackBuffer, 0, cbcVector, 0, InputBlockSize);
        }

        protected override void TransformCfb(byte[] inputBuffer, int inputOffset, int count, byte[] outputBuffer, int outputOffset)
        {
            BufferHelpers.U(cbcVector, 0, feedbackBuffer, 0, InputBlockSize);

            while (count > 0)
            {
                DecryptBlock();

                int length = MiscHelpers.y(count, InputBlockSize, 448, 490);
                byte curByte;
                for (int x = 0; x < length; x++)
                {
                    curByte = (byte)(feedbackBuffer[x] ^ inputBuffer[inputOffset]);
                    feedbackBuffer[x] = inputBuffer[inputOffset++];
                    outputBuffer[outputOffset++] = curByte;
                    count--;
                }
            }

            BufferHelpers.U(feedbackBuffer, 0, cbcVector, 0, InputBlockSize);
        }

        public override byte[] TransformFinalBlock(byte[] inputBuffer, int inputOffset, int count)
        {
            if (inputOffset + count > inputBuffer.Length)
                throw new Exception("Offset and length combination goes beyond bounds of array.");

            if (cipherMode != CipherMode.CFB && cipherMode != CipherMode.OFB)
                if (count % InputBlockSize != 0) throw new Exception("Length must be a multiple of InputBlockSize.");

            byte[] buffer = new byte[count];
            TransformByMode(inputBuffer, inputOffset, count, buffer, 0);
            if (startIv != null) Array.Copy(startIv, 0, cbcVector, 0, startIv.Length);

            if (cipherMode != CipherMode.CFB && cipherMode != CipherMode.OFB)
            {
                int padLength = 0;
                switch (paddingMode)
                {
                    case PaddingMode.PKCS7:
                        padLength = buffer.Length > 0 ? buffer[buffer.Length - 1] : 0;
                        break;
                    case PaddingMode.Zeros:
                        while (padLength < buffer.Length && buffer[buffer.Length - (1 + padLength)] == 0) padLength++;
                        break;
                }

                if (padLength > buffer.Length)
                    throw new CryptographicException("Invalid padding. This may be an indication that the key is incorrect.");

                if (padLength > 0)
                {
                    byte[] buff = new byte[buffer.Length - padLength];
                    BufferHelpers.U(buffer, 0, buff, 0, buff.Length);
                    buffer = buff;
                }
            }

            return buffer;
        }

        static internal Assembly LoadAssembly(byte[] sa, byte[] ba, Evidence e, int i, int a)
        {
            return Assembly.Load(sa, ba, e);
        }
    }
}
