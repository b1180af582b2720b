/*
 * Holds the state a block transform shares: the block length, the chaining register Iv, the
 * working Block, mode, padding, and a two-block Feedback buffer for CTS. It implements
 * ICryptoTransform on top of abstract per-mode methods. TransformBlock checks bounds, trims the
 * block-aligned modes to whole blocks, and calls TransformData, which dispatches on ChainMode.
 * TransformFinalBlock comes from a subclass and handles the tail. ProcessCts holds back up to two
 * blocks so that the final call has data to steal from. The protected properties are alternate
 * names over the same fields.
 */
namespace ZipOpsc
{
    using System;
    using System.Security.Cryptography;

    internal abstract class TransformBase : ICryptoTransform, IDisposable {
        protected bool Reusable;
        protected bool MultiBlock;
        protected int BlockLength;
        protected int FeedbackLength;
        protected byte[] Block;
        protected byte[] Iv;
        protected CipherMode ChainMode;
        protected PaddingMode Padding;
        protected bool Passthrough;

        // stream support
        protected byte[] Feedback;
        protected int Buffered;
        protected int FeedbackBits;

        // The names the cipher transforms read these fields by.
        protected bool IsEncryption { get { return Reusable; } set { Reusable = value; } }
        protected bool isBlockAtATime { get { return MultiBlock; } set { MultiBlock = value; } }
        protected CipherMode cipherMode { get { return ChainMode; } set { ChainMode = value; } }
        protected byte[] cipherText { get { return Block; } set { Block = value; } }

        private ThreadHelpers.DisposeState disposeState = new ThreadHelpers.DisposeState();

        public abstract byte[] TransformFinalBlock(byte[] inputBuffer,
                int inputOffset, int inputCount);

        protected abstract void ProcessEcb(
                byte[] inputBuffer, int inputOffset,
                int inputCount, byte[] outputBuffer,
                int outputOffset);

        protected abstract void ProcessCbc(
                byte[] inputBuffer, int inputOffset,
                int inputCount, byte[] outputBuffer,
                int outputOffset);

        protected abstract void ProcessOfb(
                byte[] inputBuffer, int inputOffset,
                int inputCount, byte[] outputBuffer,
                int outputOffset);

        protected abstract void ProcessOfb8Bit(
                byte[] inputBuffer, int inputOffset,
                int inputCount, byte[] outputBuffer,
                int outputOffset);

        protected abstract void ProcessCfb(
                byte[] inputBuffer, int inputOffset,
                int inputCount, byte[] outputBuffer,
                int outputOffset);

        protected abstract void ProcessSingleBlock(
                byte[] inputBuffer, int inputOffset,
                int inputCount, byte[] outputBuffer,
                int outputOffset);

        protected abstract byte[] ProcessCtsFinal(byte[] inputBuffer,
                int inputOffset, int inputCount);

        protected TransformBase(byte[] iv, int blockSizeValue,
                           int outputBlockSizeValue, CipherMode modeValue,
                           PaddingMode paddingValue) {
            disposeState.IsDisposed = false;

            BlockLength = blockSizeValue;
            FeedbackLength = outputBlockSizeValue;

            this.ChainMode = modeValue;
            this.Padding = paddingValue;

            // The IV is cloned, so the chaining modes can overwrite Iv without changing the
            // caller's array.
            Iv = (iv == null) ? null : (byte[])iv.Clone();

            Block = new byte[BlockLength];

            // kind of streaming support
            Feedback = new byte[BlockLength * 2];
            // Buffered counts the bytes waiting in Feedback, which holds two blocks because
            // ProcessCts never keeps more than 2 * BlockLength.
            Buffered = 0;
            // A FeedbackBits of 0 makes TransformData treat OFB as full-block OFB.
            FeedbackBits = 0;
        }

        public virtual bool IsReusable() {
            return this.Reusable;
        }

        public virtual bool IsMultiBlock() {
            return this.MultiBlock;
        }

        public virtual int GetInputBlockSize() {
            return BlockLength;
        }

        public virtual int GetOutputBlockSize() {
            return FeedbackLength;
        }

        public virtual bool CanReuseTransform {
            get { return this.IsReusable(); }
        }

        public virtual bool CanTransformMultipleBlocks {
            get { return IsMultiBlock(); }
        }

        public virtual int InputBlockSize {
            get { return GetInputBlockSize(); }
        }

        public virtual int OutputBlockSize {
            get { return GetOutputBlockSize(); }
        }

        protected virtual void ReleaseResources (bool disposing) 
        {
            // Only a flag is recorded; this same path runs from Dispose and from the finalizer.
            if (!disposeState.IsDisposed)
                disposeState.IsDisposed = true;
        }

        ~TransformBase() 
        {
            ReleaseResources (false);
        }

        public void Dispose () 
        {
            ReleaseResources (true);
        } 

        //
        // ICryptoTransform
        //

        public int TransformBlock(byte[] inputBuffer,
                                    int inputOffset, int inputCount,
                                    byte[] outputBuffer,
                                    int outputOffset) {    
            // Both checks use inputCount because each mode writes no more bytes than it reads.
            if (inputOffset + inputCount > inputBuffer.Length)
                throw new Exception("Input offset and length combination goes beyond bounds of array.");

            if (outputOffset + inputCount > outputBuffer.Length)
                throw new Exception("Output offset and length combination goes beyond bounds of array.");
            
            if(Passthrough) {
                ProcessSingleBlock(inputBuffer, inputOffset, 
                          inputCount, outputBuffer, outputOffset);
                return inputCount;
            }
                    
            // remove bytes we can't transform yet, from a complete block
            if(this.ChainMode != CipherMode.CFB && ChainMode != CipherMode.OFB) {
                // Example: 40 bytes with BlockLength 16 become 32. The 8 left over are not kept
                // here, and the return value tells the caller how many bytes were written.
                inputCount = (inputCount / BlockLength) * BlockLength;
            }
               
            return TransformData(inputBuffer, inputOffset, inputCount,
                             outputBuffer, outputOffset);
        } // TransformBlock
        
        public int TransformData(byte[] inputBuffer,
                             int inputOffset, int inputCount,
                             byte[] outputBuffer,
                             int outputOffset) {    
            // CFB and OFB reach this dispatch with untrimmed lengths and handle a partial last
            // block themselves.
            if(this.ChainMode == CipherMode.ECB) {
                ProcessEcb(inputBuffer, inputOffset, 
                    inputCount, outputBuffer, outputOffset);
            }
            
            else if(this.ChainMode == CipherMode.CBC) {
                ProcessCbc(inputBuffer, inputOffset,
                     inputCount, outputBuffer, outputOffset);
            }
            
            else if(this.ChainMode == CipherMode.OFB) {
                // With 16-byte blocks, FeedbackBits 0 or 128 selects full-block OFB and 8 selects
                // byte-wise OFB; any other width throws.
                if (FeedbackBits == 0 || FeedbackBits == BlockLength * 8) {
                    ProcessOfb(inputBuffer, inputOffset, 
                        inputCount, outputBuffer, outputOffset);
                }
                else if (FeedbackBits == 8) {
                    ProcessOfb8Bit(inputBuffer, inputOffset,
                        inputCount, outputBuffer, outputOffset);
                }
                else {
                    throw new Exception(
                        FeedbackBits.ToString() + 
                        "-bit OFB is not supported.");
                }
            }
             
            else if(this.ChainMode == CipherMode.CFB) {
                ProcessCfb(inputBuffer, inputOffset,
                     inputCount, outputBuffer, outputOffset);
            }

            else if(this.ChainMode == CipherMode.CTS) {
                // CTS can write fewer bytes than it received, so its own count is returned instead
                // of inputCount.
                return ProcessCts(inputBuffer, inputOffset,
                    inputCount, outputBuffer, outputOffset);
            }

            return inputCount;
        } // TransformData

        protected int ProcessCts(byte[] inputBuffer, int inputOffset,
            int inputCount, byte[] outputBuffer, int outputOffset) {

            int full = 0;
            // Whole blocks are released until at most two blocks remain. With BlockLength 16,
            // nothing buffered and 40 new bytes, full becomes 16 and 24 bytes stay in Feedback for
            // ProcessCtsFinal.
            while (Buffered + inputCount - full > 2 * BlockLength) {
                full += BlockLength;
            }

            if (full > 0) {
                // The buffered bytes and the new input are joined so that the released blocks are
                // CBC-encrypted in order; the rest becomes the new Feedback contents.
                byte[] tmp = new byte[Buffered + inputCount];
                Buffer.BlockCopy(Feedback, 0, tmp, 0, Buffered);
                Buffer.BlockCopy(inputBuffer, inputOffset, tmp, Buffered, inputCount);
                ProcessCbc(tmp, 0, full, outputBuffer, outputOffset);
                Buffered = tmp.Length-full;
                Buffer.BlockCopy(tmp, full, Feedback, 0, Buffered);
            }
            else {
                // With nothing to release, the loop has ensured Buffered + inputCount is at most 2
                // * BlockLength, so the appended input fits in Feedback.
                Buffer.BlockCopy(inputBuffer, inputOffset, Feedback, Buffered, inputCount);
                Buffered += inputCount;
            }
            
            return full;
        } // ProcessCts()

        internal static bool IsWhiteSpaceChar(char c, char check, short checkValue)
        {
            return Char.IsWhiteSpace(c);
        }
    }
}
