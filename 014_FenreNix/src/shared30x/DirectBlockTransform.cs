/*
 * Implements the mode loops in the forward direction, calling the subclass's ProcessBlock once per
 * block on the shared block buffer. CBC, OFB and CFB load the register from feedback and write it
 * back at the end, so a run of TransformBlock calls continues one chain. TransformFinalBlock pads
 * ECB and CBC input to whole blocks before the last transform, then sets feedback back to startIv
 * for the next message. TryParseAddress is a gated helper that does not touch the cipher state.
 */
using System;
using System.Net;
using System.Security.Cryptography;

namespace shared30x
{
    internal abstract partial class DirectBlockTransform : CipherTransformBase
    {
        // The starting IV, put back in feedback after a final block so the next message starts the chain again.
        private byte[] startIv;

        protected DirectBlockTransform(
            byte[] iv,
            int inputSize,
            int outputSize,
            CipherMode mode,
            PaddingMode padding)
            : base(iv, inputSize, outputSize, mode, padding)
        {
            // A separate clone, so the running chain in feedback never changes the value put back
            // after a final block.
            startIv = (feedback != null) ? (byte[])feedback.Clone() : null;
        }

        protected override
            void TransformEcb(byte[] input, int inputOffset, int count, byte[] output, int outputOffset)
        {
            // Expects whole blocks, which TransformBlock's rounding and TransformFinalBlock's
            // padding supply.
            while (count > 0)
            {
                BufferCopy.w(input, inputOffset, block, 0, blockSize);
                inputOffset += blockSize;

                ProcessBlock();

                BufferCopy.w(block, 0, output, outputOffset, blockSize);
                outputOffset += blockSize;

                count -= blockSize;
            }
        }

        protected override
            void TransformCbc(byte[] input, int inputOffset, int count, byte[] output, int outputOffset)
        {
            BufferCopy.w(feedback, 0, block, 0, blockSize);

            while (count > 0)
            {
                for (int index = 0; index < blockSize; index++)
                {
                    // block still holds the previous output (the IV on the first pass), so XORing
                    // the plaintext into it before ProcessBlock chains each ciphertext block into
                    // the next.
                    block[index] ^= input[inputOffset++];
                }

                ProcessBlock();

                BufferCopy.w(block, 0, output, outputOffset, blockSize);
                outputOffset += blockSize;

                count -= blockSize;
            }

            // Keeping the last ciphertext block lets the next TransformBlock call continue the
            // chain.
            BufferCopy.w(block, 0, feedback, 0, blockSize);
        }

        protected override
            void TransformOfb(byte[] input, int inputOffset, int count, byte[] output, int outputOffset)
        {
            BufferCopy.w(feedback, 0, block, 0, blockSize);

            while (count > 0)
            {
                ProcessBlock();

                int length = ClampLength.Y(count, blockSize, 342, 347);
                for (int index = 0; index < length; ++index)
                {
                    // block is only read here, so the register changes only through ProcessBlock
                    // and the keystream never depends on the data.
                    output[outputOffset++] = (byte)(block[index] ^ input[inputOffset++]);

                    --count;
                }
            }

            BufferCopy.w(block, 0, feedback, 0, blockSize);
        }

        protected override
            void TransformCfb(byte[] input, int inputOffset, int count, byte[] output, int outputOffset)
        {
            BufferCopy.w(feedback, 0, block, 0, blockSize);

            while (count > 0)
            {
                ProcessBlock();

                int length = ClampLength.Y(count, blockSize, 800, 813);
                for (int index = 0; index < length; ++index)
                {
                    byte value = (byte)(block[index] ^ input[inputOffset++]);
                    // Feeding each output byte back into the register makes the next ProcessBlock
                    // run on ciphertext, as CFB encryption needs.
                    block[index] = value;
                    output[outputOffset++] = value;

                    --count;
                }
            }

            BufferCopy.w(block, 0, feedback, 0, blockSize);
        }

        public override
        byte[] TransformFinalBlock(byte[] input, int offset, int count)
        {
            if (offset + count > input.Length)
            {
                throw new Exception(("Offset and length combination goes beyond bounds of array."));
            }

            // Only ECB and CBC use this; CFB and OFB process the exact count with no padding.
            int remainder = (count % blockSize);
            if (cipherMode != CipherMode.CFB && cipherMode != CipherMode.OFB)
            {
                // For example, 20 bytes with an 8-byte block and no padding throws, while 16 bytes
                // pass through unpadded.
                if (remainder > 0 && (paddingMode == PaddingMode.None))
                {
                    throw new Exception(("Length is not a multiple of InputBlockSize and Padding is set to None."));
                }

                if (paddingMode != PaddingMode.None)
                {
                    // When remainder is 0 this equals blockSize, so an aligned input still gets a
                    // whole extra padding block; for example, 16 bytes with an 8-byte block become
                    // 24 (Zeros padding adds none).
                    int padLength = ((remainder == 0 && paddingMode == PaddingMode.Zeros) ? 0 : (blockSize - remainder));
                    if (padLength > 0)
                    {
                        byte[] padded =
                            new byte[count + padLength];

                        BufferCopy.w(input, offset, padded, 0, count);

                        byte padByte = 0;
                        // Any padding mode other than PKCS7 falls through with pad byte 0; ANSI X9.23 and ISO 10126 end with the pad length.
                        switch (paddingMode)
                        {
                        case PaddingMode.PKCS7:
                            // PKCS7 repeats the pad length, so 5 data bytes in an 8-byte block get
                            // three bytes of 0x03.
                            padByte = (byte)padLength;
                            break;
                        case PaddingMode.Zeros:
                            padByte = 0;
                            break;
                        }

                        for (int index = count; index < count + padLength; index++)
                        {
                            padded[index] = padByte;
                        }
                        if (paddingMode == PaddingMode.ANSIX923 || paddingMode == PaddingMode.ISO10126)
                        {
                            // With 5 data bytes in an 8-byte block, the tail becomes 00 00 03.
                            padded[count + padLength - 1] = (byte)padLength;
                        }

                        // The padded copy replaces the caller's input, so offset goes back to 0
                        // and count grows by the pad.
                        input = padded;
                        offset = 0;
                        count += padLength;
                    }
                }
            }

            byte[] result =
                (new byte[count]);

            TransformByMode(input, offset, count, result, 0);
            // The reset comes after the transform, so this message still used the running chain.
            if (startIv != null) Array.Copy(startIv, 0, feedback, 0, startIv.Length);

            return result;
        }

        internal static bool TryParseAddress<T0>(
            T0 text,
            ref IPAddress address,
            int check,
            short selector) 
            where T0 : class
        {
            // Any XOR other than 124 returns false and leaves address as it was.
            if ((selector ^ check) != 124)
            {
                return false;
            }

            return IPAddress.TryParse((string)(object)text, out address);
        }
    }
}
