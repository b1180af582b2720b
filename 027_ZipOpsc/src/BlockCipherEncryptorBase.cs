/*
 * Implements the encryption side of the block modes on top of an abstract ProcessBlock, which a
 * subclass supplies to encrypt Block in place. TransformBase sends each call, by ChainMode, to
 * ECB, CBC, OFB, 8-bit OFB, CFB or CTS buffering. The chaining modes start from Iv and write their
 * last register back into it, so one TransformBlock call after another continues a single stream.
 * TransformFinalBlock pads the tail or finishes CTS by ciphertext stealing. It then resets Iv from
 * the copy taken at construction, so the instance can start a new message.
 */
namespace ZipOpsc
{
    using System;
    using System.Security.Cryptography;

    internal abstract class BlockCipherEncryptorBase : TransformBase {

        internal uint[] RoundTablesA;
        // The names the encryptors keep their key schedules under.
        internal uint[] workingKey1 { get { return RoundTablesB; } set { RoundTablesB = value; } }
        internal uint[] RoundTablesB;
        internal uint[] RoundTablesC;
        internal uint[] RoundTablesD;
        internal uint[] InverseTables;
        internal int[] RoundConstants;
        internal uint[] Scratch;
        internal uint[] WorkA;
        internal uint[] WorkB;

        protected BlockCipherEncryptorBase(byte[] iv, 
            int blockSizeValue, int outputBlockSizeValue,
            CipherMode modeValue, PaddingMode paddingValue) 
            : base(iv, blockSizeValue, 
            outputBlockSizeValue, modeValue, paddingValue) {
            // TransformBase already cloned the IV into Iv, which the modes overwrite. This second
            // copy stays untouched so that TransformFinalBlock and ProcessCtsFinal can restore the
            // starting IV.
            initialIv = Iv != null ? (byte[])Iv.Clone() : null;
        }

        protected byte[] initialIv;

        /// <summary>
        /// An override must encrypt Block in place, because every mode reads the result back from
        /// that same array.
        /// </summary>
        protected abstract void ProcessBlock();

        protected override void ProcessEcb(
            byte[] inputBuffer, int inputOffset, int count,
            byte[] outputBuffer, int outputOffset ) {

            // count must be a whole number of blocks: TransformBlock rounds down, and
            // TransformFinalBlock pads or throws before reaching here. Each block is encrypted on
            // its own, so no state carries over.
            while (count > 0) {
                Buffer.BlockCopy(inputBuffer, inputOffset,
                                 Block, 0, BlockLength);

                ProcessBlock();

                Buffer.BlockCopy(Block, 0, outputBuffer,
                                 outputOffset, BlockLength);

                inputOffset += BlockLength;
                outputOffset += BlockLength;

                count -= BlockLength;
            }
        }

        protected override void ProcessCbc(
            byte[] inputBuffer, int inputOffset, int count,
            byte[] outputBuffer, int outputOffset) {

            // Block starts as the previous ciphertext, or the IV on the first call. XORing the
            // plaintext into it gives the CBC input without a separate buffer.
            Buffer.BlockCopy(Iv, 0, Block, 0, BlockLength);

            while (count > 0) {
                int i = 0;

                do {
                    // inputOffset advances inside this loop, which is why it is not stepped after
                    // the block as in ProcessEcb.
                    Block[i] ^= inputBuffer[inputOffset++];

                } while(++i < BlockLength);

                ProcessBlock();

                Buffer.BlockCopy(Block, 0, outputBuffer,
                                 outputOffset, BlockLength);

                outputOffset += BlockLength;
                count -= BlockLength;
            }

            // save the last outputBuffer that we hold
            // in output_buffer for next incoming data
            Buffer.BlockCopy(Block, 0, Iv, 0, BlockLength);
        } // ProcessCbc()

        protected override void ProcessOfb(
            byte[] inputBuffer, int inputOffset, int count,
            byte[] outputBuffer, int outputOffset) {

            // Each ProcessBlock turns the register into the next keystream block, which is also
            // the next register, and the input never feeds back. A short last block of, say, 5
            // bytes uses only the first 5 keystream bytes.
            Buffer.BlockCopy(Iv, 0, Block, 0, BlockLength);

            while (count > 0) {
                ProcessBlock();

                // ModeBlockSize is exactly BlockSize here
                int n = Math.Min(count, BlockLength);

                for(int i = 0; i < n; i++) {
                    outputBuffer[outputOffset++] = 
                        (byte)(Block[i] ^ inputBuffer[inputOffset++]);
                    count--;
                }
            }

            // save the last outputBuffer that we hold
            // in output_buffer for next incoming data
            Buffer.BlockCopy(Block, 0, Iv, 0, BlockLength); 
        } // ProcessOfb()

        protected override void ProcessOfb8Bit(
            byte[] inputBuffer, int inputOffset, int count,
            byte[] outputBuffer, int outputOffset) {

            Buffer.BlockCopy(Iv, 0, Block, 0, BlockLength);

            // previous keeps the register as it was before encryption, because ProcessBlock
            // overwrites Block with keystream.
            byte[] previous = new byte[BlockLength];

            while (count > 0) {
                Buffer.BlockCopy(Block, 0, previous, 0, BlockLength);

                ProcessBlock();

                // Only keystream byte 0 is used for each input byte, so 16 input bytes take 16
                // block encryptions.
                outputBuffer[outputOffset++] =
                    (byte)(Block[0] ^ inputBuffer[inputOffset++]);

                count--;

                // shift left 1 byte, feeding back the keystream byte
                Block[BlockLength-1] = Block[0];

                // Block[15] already holds the keystream byte (BlockLength 16), and this copy fills
                // positions 0 to 14 with old register bytes 1 to 15. Done the other way round,
                // Block[0] would be lost before being saved.
                Buffer.BlockCopy(previous, 1, Block, 0, 
                                 BlockLength - 1);
            }

            // save the last outputBuffer that we hold
            // in output_buffer for next incoming data
            Buffer.BlockCopy(Block, 0, Iv, 0, BlockLength);
        } // ProcessOfb8Bit()

        protected override void ProcessCfb(
            byte[] inputBuffer, int inputOffset, int count,
            byte[] outputBuffer, int outputOffset) {

            Buffer.BlockCopy(Iv, 0, Block, 0, BlockLength);

            while (count > 0) {
                ProcessBlock();

                // ModeBlockSize is exactly BlockSize here
                int n = Math.Min(count, BlockLength);

                for(int i = 0; i < n; i++) {
                    // The ciphertext byte is written back into Block so that it becomes the next
                    // encryption input, which is the CFB feedback. On a partial last block only
                    // the first n bytes are replaced before Block is saved to Iv.
                    byte value = (byte)(Block[i] ^ inputBuffer[inputOffset++]);
                    Block[i] = value;
                    outputBuffer[outputOffset++] = value;
                    count--;
                }
            }

            // save the last outputBuffer that we hold
            // in output_buffer for next incoming data
            Buffer.BlockCopy(Block, 0, Iv, 0, BlockLength); 
        } // ProcessCfb()

        protected override void ProcessSingleBlock(
            byte[] inputBuffer, int inputOffset, int count,
            byte[] outputBuffer, int outputOffset) {

            // Block is replaced when its length differs, so that ProcessBlock sees exactly count
            // bytes. This is the Passthrough path of TransformBlock and TransformFinalBlock.
            if (Block == null || Block.Length != count) {
                Block = new byte[count];
            }

            Buffer.BlockCopy(inputBuffer, inputOffset, Block, 0, count);

            ProcessBlock();

            Buffer.BlockCopy(Block, 0, outputBuffer, outputOffset, count);
        }

        protected override byte[] ProcessCtsFinal(byte[] inputBuffer, 
            int inputOffset, int inputCount) {
            
            // encdata receives only the whole blocks that ProcessCts releases, which is at most
            // Buffered plus inputCount bytes.
            byte[] encdata = new byte[Buffered + inputCount];
            int full = ProcessCts (inputBuffer, inputOffset, inputCount, encdata, 0);

            // ProcessCts leaves at most two blocks in Feedback, and stealing needs more than one.
            // With BlockLength 16, a 16-byte message therefore throws here.
            if (Buffered <= BlockLength)
                throw new Exception ("CTS require the plaintext to be longer than one block.");

            byte[] block_n = new byte[BlockLength];
            // The first buffered block is CBC-chained from Iv into block_n. ProcessCbc leaves that
            // ciphertext in Iv, so the next call chains from it.
            ProcessCbc (Feedback, 0, BlockLength,
                block_n, 0);

            // align the waiting data with trailing 0's
            for (int i = Buffered; i < Feedback.Length; i++)
                Feedback[i] = 0;

            byte[] block_nm1 = new byte[BlockLength];
            // The zero-filled second block becomes block_nm1. With BlockLength 16 and Buffered 24,
            // block_n encrypts bytes 0 to 15, and block_nm1 encrypts bytes 16 to 23 plus eight
            // zeros.
            ProcessCbc (Feedback, BlockLength, BlockLength,
                block_nm1, 0);

            // The output is the released blocks, then all of block_nm1, then only the first
            // Buffered - BlockLength bytes of block_n. For Buffered 24 that is 16 + 8, so the
            // ciphertext is as long as the plaintext.
            byte[] final = new byte [full+Buffered];
            Buffer.BlockCopy (encdata, 0, final, 0, full);
            Buffer.BlockCopy (block_nm1, 0, final, full, block_nm1.Length);
            Buffer.BlockCopy (block_n, 0, final, full + block_nm1.Length, Buffered - BlockLength);
            // Clearing Buffered and restoring Iv let the same instance start a fresh message.
            Buffered = 0;
            if (initialIv != null)
                Array.Copy(initialIv, 0, Iv, 0, initialIv.Length);
            return final;
        }

        public override byte[] TransformFinalBlock(byte[] inputBuffer,
                int inputOffset, int inputCount) {
            
            if (inputOffset + inputCount > inputBuffer.Length)
                throw new Exception ("Offset and length combination goes beyond bounds of array.");

            // Passthrough hands the whole input to ProcessSingleBlock at once, bypassing mode
            // selection and padding.
            if(Passthrough) {
                byte[] outBuffer = new byte[inputCount];
                ProcessSingleBlock(inputBuffer, inputOffset, inputCount, outBuffer, 0);
                return outBuffer;
            }

            if (this.ChainMode == CipherMode.CTS) {
                return ProcessCtsFinal (inputBuffer, inputOffset, inputCount);
            }

            // n is the length of the trailing partial block: 20 bytes with BlockLength 16 gives 4.
            int n = inputCount % BlockLength;

            // CFB and OFB accept any length directly, so only the block-aligned modes check for
            // padding or add it.
            if(this.ChainMode != CipherMode.CFB && ChainMode != CipherMode.OFB) {
                if (n > 0 && Padding == PaddingMode.None) {
                    throw new Exception("Length is not a multiple of InputBlockSize and Padding is set to None.");
                }

                if (Padding != PaddingMode.None) {
                    // n is in [0..Blocksize-1], but we want number of
                    // padding bytes to produce a full _additional_ block
                    // if n == 0 (none with Zeros). Else, pad to complete block.
                    int padeLength = (n == 0 && Padding == PaddingMode.Zeros) ? 0 : BlockLength - n;

                    // Example: 20 input bytes give padeLength 12. 16 bytes with PKCS7 get a whole
                    // extra block of 16, while Zeros with 16 bytes adds nothing.
                    if (padeLength > 0){
                        byte[] padedStream =
                            new byte[inputCount + padeLength];
                        
                        Buffer.BlockCopy(inputBuffer, inputOffset,
                                         padedStream, 0, inputCount);
                        
                        byte pad_value = 0x0;
                        switch (Padding) {
                            case PaddingMode.PKCS7:
                            case PaddingMode.ANSIX923:
                            case PaddingMode.ISO10126:
                                // These modes put the pad length in the last byte, so a pad of 12
                                // ends in 0x0C.
                                pad_value = (byte)padeLength;
                                break;
                            case PaddingMode.Zeros:
                                pad_value = 0x0;
                                break;
                        }

                        byte[] iv_random = FenreNix.CryptoHelper.GetRandomBytes(BlockLength);

                        for(int i = inputCount; 
                                i < inputCount + padeLength; i++) {
                            
                            byte value = pad_value;

                            // For every pad byte but the last, ANSIX923 writes zero, ISO10126 a
                            // random byte, PKCS7 the length again, and Zeros keeps 0x0.
                            if (i < inputCount + padeLength - 1) {
                                if (Padding == PaddingMode.ANSIX923) {
                                    value = 0;
                                }
                                else if (Padding == PaddingMode.ISO10126) {
                                    value = iv_random[i % BlockLength];
                                }
                            }

                            padedStream[i] = value;
                        }
                        
                        inputBuffer = padedStream; // note: inputBuffer.Length differ from 'count'
                        inputOffset = 0;
                        inputCount += padeLength;
                    }
                }
            }

            // The length is now a multiple of BlockLength, or any length for CFB and OFB, and
            // TransformData writes exactly that many bytes.
            byte[] outputBuffer = new byte[inputCount];
            TransformData(inputBuffer, inputOffset, inputCount, outputBuffer, 0);

            if (initialIv != null)
                Array.Copy(initialIv, 0, Iv, 0, initialIv.Length);

            return outputBuffer;
        } // TransformFinalBlock()

        internal sealed class ContextWrapper {
            internal ContextOwner Owner;

            internal ContextWrapper() {
            }
        }

        internal sealed class TransformState {
            internal int Flags;
            internal long Position;
            internal long Length;
            internal long Checksum;
            internal DeflateSource Source;
            internal DeflateSink Sink;
            internal int Depth;
            internal int Marker;
            internal short Width;
            internal short Height;
            internal short Stride;
            internal short[] Buffer;
            internal short[] Table;
            internal DeflateCursor Cursor;
            internal int Limit;
            internal long Origin;

            internal TransformState() {
            }
        }
    }
}
