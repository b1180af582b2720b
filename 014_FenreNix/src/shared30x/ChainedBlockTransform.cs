/*
 * Implements the mode loops in the undoing direction: CBC and CFB here follow the decryption
 * pattern, and TransformFinalBlock strips padding instead of adding it. Each loop calls the
 * subclass's EncryptBlock once per block on the shared block buffer. feedback carries the chaining
 * value across TransformBlock calls and is set back to startIv after a final block, so the object
 * can take a new message. Each static helper makes one library call only for a set selector-check
 * XOR.
 */
using System;
using System.Security.Cryptography;
using System.Web;

namespace shared30x
{
    internal abstract partial class ChainedBlockTransform : CipherTransformBase
    {
        // The starting IV, put back in feedback after a final block so the next message starts the chain again.
        private byte[] startIv;

        protected ChainedBlockTransform(
            byte[] iv,
            int inputSize,
            int outputSize,
            CipherMode mode,
            PaddingMode padding)
            : base(iv, inputSize, outputSize, mode, padding)
        {
            // This is a separate clone, so the running chain in feedback never changes it; a null
            // IV leaves both null and skips the later reset.
            startIv = (feedback != null) ? (byte[])feedback.Clone() : null;
        }

        protected override
            void TransformEcb(byte[] input, int inputOffset, int count, byte[] output, int outputOffset)
        {
            // count must be whole blocks, because TransformBlock rounds down and
            // TransformFinalBlock rejects other lengths for ECB, so count reaches exactly zero.
            while (count > 0)
            {
                BufferCopy.w(input, inputOffset, block, 0, blockSize);
                inputOffset += blockSize;

                EncryptBlock();

                BufferCopy.w(block, 0, output, outputOffset, blockSize);
                outputOffset += blockSize;

                count -= blockSize;
            }
        }
        protected override
            void TransformCbc(byte[] input, int inputOffset, int count, byte[] output, int outputOffset)
        {
            while (count > 0)
            {
                BufferCopy.w(input, inputOffset, block, 0, blockSize);

                EncryptBlock();

                // Per index, feedback is read for the XOR before it takes the current input byte,
                // so each block is XORed with the previous ciphertext block (the IV first), and
                // feedback ends holding the last one.
                for (int index = 0; index < blockSize; index++)
                {
                    block[index] ^= feedback[index];
                    feedback[index] = input[inputOffset++];
                }

                BufferCopy.w(block, 0, output, outputOffset, blockSize);
                outputOffset += blockSize;

                count -= blockSize;
            }
        }

        protected override
            void TransformOfb(byte[] input, int inputOffset, int count, byte[] output, int outputOffset)
        {
            BufferCopy.w(feedback, 0, block, 0, blockSize);

            while (count > 0)
            {
                EncryptBlock();

                int length = ClampLength.Y(count, blockSize, 897, 908);
                for (int index = 0; index < length; ++index)
                {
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
                EncryptBlock();

                int length = ClampLength.Y(count, blockSize, 734, 723);
                for (int index = 0; index < length; ++index)
                {
                    byte value = (byte)(block[index] ^ input[inputOffset]);
                    // Writing the incoming byte back into the register, rather than the output,
                    // keeps the register on ciphertext, as CFB decryption needs.
                    block[index] = input[inputOffset++];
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

            if (cipherMode != CipherMode.CFB && cipherMode != CipherMode.OFB)
            {
                // CFB and OFB accept any length, but ECB and CBC need whole blocks, so 20 bytes
                // with a 16-byte block throws.
                if (count % blockSize != 0)
                {
                    throw new Exception(("Length must be a multiple of InputBlockSize."));
                }
            }

            byte[] result =
                (new byte[count]);

            TransformByMode(input, offset, count, result, 0);
            if (startIv != null) Array.Copy(startIv, 0, feedback, 0, startIv.Length);

            if (cipherMode != CipherMode.CFB && cipherMode != CipherMode.OFB)
            {
                int padCount = 0;
                switch (paddingMode)
                {
                case PaddingMode.PKCS7:
                    // The last byte is taken as the pad length, so a final 0x03 drops three bytes;
                    // an empty result gives 0.
                    padCount = result.Length > 0 ? result[result.Length - 1] : 0;
                    break;
                case PaddingMode.Zeros:
                    // Counts trailing zero bytes, so data that itself ends in zeros loses them
                    // too, and an all-zero result is trimmed to empty.
                    while (padCount < result.Length && result[result.Length - (1 + padCount)] == 0)
                    {
                        ++padCount;
                    }
                    break;
                }

                // This throws only when the pad length is longer than the result, such as a final
                // byte of 200 in 16 bytes; None, ANSIX923 and ISO10126 keep padCount 0.
                if (padCount > result.Length)
                {
                    throw new CryptographicException(("Invalid padding. This may be an indication that the key is incorrect."));
                }

                if (padCount > 0)
                {
                    byte[] trimmed =
                        new byte[result.Length - padCount];

                    BufferCopy.w(result, 0, trimmed, 0, trimmed.Length);

                    result = trimmed;
                }
            }

            return result;
        }

        internal static object CloneValue<T0>(T0 value, short check, short selector)
            where T0 : ICloneable
        {
            // Clones only when selector XOR check is 102; for any other pair it returns null.
            return (selector ^ check) == 102 ? value.Clone() : null;
        }

        internal static string ConcatStrings<T0, T1, T2>(
            T1 first,
            T2 second,
            T0 third,
            int check,
            short selector)
        {
            // Concatenates only for an XOR of 30; for any other pair it returns null.
            return (selector ^ check) == 30 ? string.Concat(first, second, third) : null;
        }

        internal static string GetFilePath<T0>(
            T0 request,
            int check,
            int selector) 
            where T0 : HttpWorkerRequest
        {
            // Gives the translated path only when check equals selector; otherwise null.
            return (check ^ selector) == 0 ? request.GetFilePathTranslated() : null;
        }
    }
}
