/*
 * Implements the block-cipher chaining modes on top of TransformBase. Each mode copies data into
 * the shared Block buffer, calls the subclass's ProcessRounds to transform it in place, then
 * chains the result through Iv. Iv changes as data passes through and is reset from a copy taken
 * at construction when TransformFinalBlock finishes, so the next message starts from the same IV.
 * TransformFinalBlock chooses between pass-through, ciphertext stealing and the TransformData
 * path, and strips padding afterwards.
 */
using System;
using System.Security.Cryptography;

namespace ZipOpsc
{
    abstract class ModeTransformBase : TransformBase
    {
        #region Variables

        internal uint[] RoundKeys;
        /// <summary>
        /// Reads and writes the same array as RoundKeys.
        /// </summary>
        internal uint[] b { get { return RoundKeys; } set { RoundKeys = value; } }
        internal int RoundCount;
        internal uint[] InverseRoundKeys;
        internal int[] Permutation;
        internal int FeedbackOffset;
        internal uint[] KeyScratch;
        internal uint[] DecryptKeys;
        internal uint[] Workspace;

        #endregion

        /// <summary>
        /// Implementations must transform Block in place; every mode below reads the result back
        /// from Block.
        /// </summary>
        protected abstract void ProcessRounds();

        protected ModeTransformBase(byte[] iv, int blockSize, int feedbackSize, CipherMode mode, PaddingMode padding) : base(iv, blockSize, feedbackSize, mode, padding)
        {
            // Cloned so that the mode loops, which write into Iv, leave this reset copy unchanged.
            initialIv = Iv != null ? (byte[])Iv.Clone() : null;
        }

        protected byte[] initialIv;

        /// <summary>
        /// Expects length to be a multiple of BlockLength. TransformFinalBlock checks this for
        /// every mode except CFB and OFB.
        /// </summary>
        protected override void ProcessEcb(byte[] block, int offset, int length, byte[] result, int resultOffset)
        {
            while (length > 0)
            {
                Array.Copy(block, offset, Block, 0, BlockLength);
                offset = offset + BlockLength;
                ProcessRounds();

                Array.Copy(Block, 0, result, resultOffset, BlockLength);
                resultOffset = resultOffset + BlockLength;
                length = length - BlockLength;
            }
        }

        /// <summary>
        /// CBC in the decrypting direction: each block is deciphered, XORed with the previous
        /// ciphertext held in Iv, and then Iv takes the current ciphertext. Iv[i] is read before it
        /// is overwritten in the same pass.
        /// </summary>
        protected override void ProcessCbc(byte[] block, int offset, int length, byte[] result, int resultOffset)
        {
            while (length > 0)
            {
                Array.Copy(block, offset, Block, 0, BlockLength);
                ProcessRounds();

                for (int i = 0; i < BlockLength; i++)
                {
                    Block[i] ^= Iv[i];
                    Iv[i] = block[offset++];
                }
                Array.Copy(Block, 0, result, resultOffset, BlockLength);
                resultOffset = resultOffset + BlockLength;
                length = length - BlockLength;
            }
        }

        /// <summary>
        /// Block starts as Iv and is enciphered again on each pass without ever mixing with input,
        /// so it is the keystream. The number of bytes used per pass comes from BlockMath.U. The
        /// last keystream block is saved to Iv.
        /// </summary>
        protected override void ProcessOfb(byte[] block, int offset, int length, byte[] result, int resultOffset)
        {
            Array.Copy(Iv, 0, Block, 0, BlockLength);
            while (length > 0)
            {
                ProcessRounds();

                int localCnt = BlockMath.U(length, BlockLength, 'U', '\u001F');

                for (int i = 0; i < localCnt; i++)
                {
                    result[resultOffset++] = (byte)(Block[i] ^ block[offset++]);
                    length--;
                }
            }
            Array.Copy(Block, 0, Iv, 0, BlockLength);
        }

        /// <summary>
        /// Produces one byte per cipher call. The register is saved in tmp1 before enciphering,
        /// then shifted left one byte, with the new output byte filling the last position.
        /// </summary>
        protected override void ProcessOfb8Bit(byte[] block, int offset, int length, byte[] result, int resultOffset)
        {
            Array.Copy(Iv, 0, Block, 0, BlockLength);
            byte[] tmp1 = new byte[BlockLength];

            while (length > 0)
            {
                Array.Copy(Block, 0, tmp1, 0, BlockLength);
                ProcessRounds();
                result[resultOffset++] = (byte)(Block[0] ^ block[offset++]);
                length--;
                Block[BlockLength - 1] = Block[0];
                Array.Copy(tmp1, 1, Block, 0, BlockLength - 1);
            }
            // Save the iv for later
            Array.Copy(Block, 0, Iv, 0, BlockLength);
        }

        /// <summary>
        /// Each input byte, taken as ciphertext, is XORed with the keystream and also written back
        /// into Block, so the next pass enciphers ciphertext. This is CFB decryption.
        /// </summary>
        protected override void ProcessCfb(byte[] block, int offset, int length, byte[] result, int resultOffset)
        {
            Array.Copy(Iv, 0, Block, 0, BlockLength);
            while (length > 0)
            {
                ProcessRounds();
                int localCnt = BlockMath.U(length, BlockLength, 'Ƭ', 'Ǧ');

                for (int i = 0; i < localCnt; i++)
                {
                    byte value = (byte)(Block[i] ^ block[offset]);
                    Block[i] = block[offset++];
                    result[resultOffset++] = value;
                    length--;
                }
            }
            Array.Copy(Block, 0, Iv, 0, BlockLength);
        }

        /// <summary>
        /// Runs ProcessRounds once over input of any length, resizing Block when the length
        /// differs.
        /// </summary>
        protected override void ProcessSingleBlock(byte[] block, int offset, int length, byte[] result, int resultOffset)
        {
            if (Block == null || Block.Length != length)
                Block = new byte[length];
            Array.Copy(block, offset, Block, 0, length);
            ProcessRounds();
            Array.Copy(Block, 0, result, resultOffset, length);
        }

        /// <summary>
        /// Relies on ProcessCts leaving Buffered tail bytes in Feedback. With a 16-byte block and
        /// Buffered 20, Iv temporarily becomes the last 4 bytes plus 12 zeros, and cTemp's first 4
        /// bytes are the final plaintext. lastBlock, made of those 4 bytes and cTemp[4..15],
        /// decrypts under the original Iv to the second-to-last plaintext block. The output is
        /// number + 20 bytes.
        /// </summary>
        protected override byte[] ProcessCtsFinal(byte[] block, int offset, int length)
        {
            byte[] temp = new byte[length];
            int number = ProcessCts(block, offset, length, temp, 0);
            // take care if the message is less than BlockSize + 1
            if (Buffered <= BlockLength)
                throw new Exception("CTS require the cipher text to be longer than one block.");
            byte[] localTemp = new byte[BlockLength];
            Array.Copy(Iv, 0, localTemp, 0, BlockLength);
            Array.Copy(Feedback, BlockLength, Iv, 0, Buffered - BlockLength);
            int lim = (Buffered - BlockLength);
            for (int i = lim; i < BlockLength; i++)
            {
                Iv[i] = 0;
            }

            byte[] cTemp = new byte[BlockLength];
            ProcessCbc(Feedback, 0, BlockLength, cTemp, 0);
            // Restores the saved Iv, because the ProcessCbc call just above replaced it with the
            // first Feedback block.
            Array.Copy(localTemp, 0, Iv, 0, BlockLength);

            byte[] lastBlock = new byte[BlockLength];
            Array.Copy(Feedback, BlockLength, lastBlock, 0, Buffered - BlockLength);
            Array.Copy(cTemp, Buffered - BlockLength, lastBlock, Buffered - BlockLength, 2 * BlockLength - Buffered);
            byte[] plainBlock = new byte[BlockLength];
            ProcessCbc(lastBlock, 0, BlockLength, plainBlock, 0);

            byte[] d1 = new byte[number + Buffered];
            Array.Copy(temp, 0, d1, 0, number);
            Array.Copy(plainBlock, 0, d1, number, plainBlock.Length);
            Array.Copy(cTemp, 0, d1, number + plainBlock.Length, Buffered - BlockLength);
            return d1;
        }

        public override byte[] TransformFinalBlock(byte[] inputBuffer, int inputOffset, int inputCount)
        {
            // Validate the parameters.
            if (inputOffset + inputCount > inputBuffer.Length)
                throw new Exception("Offset and length combination goes beyond bounds of array.");

            byte[] fin;
            // Pass-through ignores the mode and transforms the whole input in a single
            // ProcessRounds call.
            if (Passthrough)
            {
                byte[] returnBuffer = new byte[inputCount];
                ProcessSingleBlock(inputBuffer, inputOffset, inputCount, returnBuffer, 0);
                fin = returnBuffer;
                return fin; // Transform finished - return the values
            }
            else
            {
                if (ChainMode == CipherMode.CTS)
                {
                    return ProcessCtsFinal(inputBuffer, inputOffset, inputCount);
                }

                // CFB and OFB accept any length; the other modes need whole blocks.
                if ((ChainMode != CipherMode.CFB) && (ChainMode != CipherMode.OFB))
                    if ((inputCount % BlockLength) != 0)
                        throw new Exception("Length must be a multiple of InputBlockSize.");

                // Do the deBlock and remove any trailing bytes
                byte[] outputBuffer = new byte[inputCount];
                TransformData(inputBuffer, inputOffset, inputCount, outputBuffer, 0);
                // Resets Iv so the next message on this instance starts from the construction IV.
                if (initialIv != null)
                    Array.Copy(initialIv, 0, Iv, 0, initialIv.Length);
                if ((ChainMode != CipherMode.CFB) && (ChainMode != CipherMode.OFB))
                {
                    int padCnt = 0;
                    switch (Padding)
                    {
                        case PaddingMode.PKCS7:
                        case PaddingMode.ANSIX923:
                        case PaddingMode.ISO10126:
                            // These modes keep the pad length in the last byte: output ending in
                            // 04 04 04 04 loses 4 bytes.
                            padCnt = outputBuffer.Length > 0 ? outputBuffer[outputBuffer.Length - 1] : 0;
                            break;
                        case PaddingMode.Zeros:
                            // Counts trailing zero bytes; an output that is entirely zeros is
                            // trimmed to empty.
                            while ((outputBuffer.Length > padCnt) && (outputBuffer[outputBuffer.Length - (1 + padCnt)] == 0)) { padCnt++; }
                            break;
                    }
                    // A pad count larger than the output can only come from a wrong key or damaged
                    // data. A count of 0, as with PaddingMode.None, leaves the output untouched.
                    if (padCnt > outputBuffer.Length)
                        throw new CryptographicException("Invalid padding. This may be an indication that the key is incorrect.");
                    if (padCnt > 0)
                    {
                        byte[] trimmed = new byte[outputBuffer.Length - padCnt];
                        Array.Copy(outputBuffer, 0, trimmed, 0, trimmed.Length);
                        outputBuffer = trimmed;
                    }
                }
                fin = outputBuffer;
                return fin; // Transform finished - return the values
            }
        }

        internal sealed class StateHolder
        {
            internal CipherState State;

            internal StateHolder()
            {
            }
        }

    }
}
