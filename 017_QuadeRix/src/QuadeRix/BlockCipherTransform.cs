/*
 * Implements ICryptoTransform for a block cipher with a selectable mode and padding.
 * TransformBlock either hands its input to TransformPassThrough, or trims it to whole blocks and
 * dispatches on CipherMode to per-mode methods. Subclasses implement those methods around one
 * EncryptBlock or DecryptBlock call on workBlock. The modes update the cloned iv in place, so
 * consecutive calls continue one chain. CTS calls hold trailing bytes in pendingBuffer until the
 * final block. AesEncryptor supplies the AES block function.
 */
using System;
using System.Security.Cryptography;

namespace QuadeRix {
    internal abstract partial class BlockCipherTransform : ICryptoTransform
    {
        protected BlockCipherTransform(byte[] rgbIV, int iBlockSize, int iFeedbackSize, CipherMode m, PaddingMode p)
        {
            reusable = false;
            multiBlock = false;
            this.blockLength = 0;
            this.outputLength = 0;
            this.workBlock = null;
            this.iv = null;
            this.mode = CipherMode.ECB;
            padding = PaddingMode.None;
            bypassEngine = false;
            this.pendingBuffer = null;
            this.pendingCount = 0;
            this.feedbackSize = 0;
            this.disposed = false; 
            blockLength = iBlockSize;
            outputLength = iFeedbackSize;
            mode = m;
            padding = p;
            // The IV is cloned because the mode methods overwrite iv with chaining state, and this
            // leaves the caller's array untouched.
            this.iv = rgbIV != null ? (byte[]) rgbIV.Clone() : null;
            this.workBlock = new byte[blockLength];
            // Two blocks hold the bytes CTS keeps back, and ProcessWithPending never lets
            // pendingCount exceed 2 * blockLength.
            pendingBuffer = new byte[blockLength * 2];
            this.pendingCount = 0;
            this.feedbackSize = 0;
        }
        public virtual bool GetCanReuseTransform() { return reusable; }
        public virtual bool GetCanTransformMultipleBlocks() { return multiBlock; }
        public virtual int GetInputBlockSize() { return blockLength; }
        public virtual int GetOutputBlockSize() { return outputLength; }
        public void SetFeedbackSize(int bits) { feedbackSize = bits; }
        public virtual bool CanReuseTransform { get { return GetCanReuseTransform(); } }
        public virtual bool CanTransformMultipleBlocks { get { return GetCanTransformMultipleBlocks(); } }
        public virtual int InputBlockSize { get { return GetInputBlockSize(); } }
        public virtual int OutputBlockSize { get { return GetOutputBlockSize(); } }
        protected virtual void Dispose3(bool disposing) {
            if (!disposed)
                disposed = true;
            }
        ~BlockCipherTransform() {
            Dispose3(false);
            }
        public void Dispose() {
            Dispose3(true);
            }
        public int TransformBlock(byte[] inputBuffer, int inputOffset, int inputCount,
                                byte[] outputBuffer, int outputOffset)
        {
            if (inputOffset + inputCount > inputBuffer.Length)
                throw new Exception("Input offset and length combination goes beyond bounds of array.");
            if (outputOffset + inputCount > outputBuffer.Length)
                throw new Exception("Output offset and length combination goes beyond bounds of array.");

            int i;
            if (this.bypassEngine) {
                TransformPassThrough(inputBuffer, inputOffset, inputCount, outputBuffer, outputOffset);
                i = inputCount;
            }
            else {
                // Block modes consume only whole blocks. With 16-byte blocks, 37 input bytes
                // become 32, the other 5 are left unread, and 32 is returned so the caller knows
                // how much was used. CFB and OFB keep the full count because they can stop
                // mid-block.
                if (mode!=CipherMode.CFB && mode!=CipherMode.OFB)
                    inputCount = (inputCount / blockLength) * blockLength;
                i = ProcessByMode(inputBuffer, inputOffset, inputCount, outputBuffer, outputOffset);
            }
            return i;
        }
        public int ProcessByMode(byte[] inputBuffer, int inputOffset, int inputCount, 
                                byte[] outputBuffer, int outputOffset) {
            int i;
            if (this.mode == CipherMode.ECB) {
                TransformEcbBlocks(inputBuffer, inputOffset, inputCount, outputBuffer, outputOffset);
            }
            else if (this.mode == CipherMode.CBC) {
                TransformCbcBlocks(inputBuffer, inputOffset, inputCount, outputBuffer, outputOffset);
            }
            else if (this.mode == CipherMode.OFB) {
                // An OFB feedback size of 0 (unset) or 128 bits selects full-block feedback, 8
                // bits selects OFB8, and any other value throws. CFB ignores feedbackSize and
                // always feeds back a full block.
                if (feedbackSize == 0 || feedbackSize == blockLength*8)
                    TransformOfbBlocks(inputBuffer, inputOffset, inputCount, outputBuffer, outputOffset);
                else if (feedbackSize == 8)
                    TransformOfb8Blocks(inputBuffer, inputOffset, inputCount, outputBuffer, outputOffset);
                else {
                    throw new Exception(feedbackSize + "-bit OFB is not supported.");
                }
            }
            else if (this.mode == CipherMode.CFB)
                TransformCfbBlocks(inputBuffer, inputOffset, inputCount, outputBuffer, outputOffset);
            else if (this.mode == CipherMode.CTS) {
                    // CTS returns only the bytes actually written so far, which can be fewer than
                    // inputCount because the tail is held back.
                    i = ProcessWithPending(inputBuffer, inputOffset, inputCount, outputBuffer, outputOffset);
                    return i;
                }
            i = inputCount;
            return i;
        }
        protected int ProcessWithPending(byte[] dataIn, int offset, int lengt, byte[] dataOut, int outOffset) {
            int encLen = 0;
            // encLen grows by whole blocks until at most two blocks remain. With 16-byte blocks
            // and pendingCount 0, 40 input bytes give encLen 16 and keep 24; 48 bytes give encLen
            // 16 and keep 32. Once more than 32 bytes exist, between 17 and 32 are held.
            while(pendingCount + lengt - encLen > 2*blockLength) {
                encLen += blockLength;
            }
            if (encLen > 0)
            {
                byte[] dat = new byte[pendingCount + lengt];                    
                Array.Copy(pendingBuffer, 0, dat, 0, pendingCount);
                Array.Copy(dataIn, offset, dat, pendingCount, lengt);
                // The held and new bytes are joined into one buffer; CBC runs over its head, and
                // the rest becomes the new contents of pendingBuffer.
                TransformCbcBlocks(dat, 0, encLen, dataOut, outOffset);
                pendingCount = dat.Length - encLen;
                Array.Copy(dat, encLen, pendingBuffer, 0, pendingCount);
            }
            else
            {
                // With 32 or fewer bytes in total, nothing is output and the input is only
                // appended, which fits because pendingBuffer holds two blocks.
                Array.Copy(dataIn, offset, pendingBuffer, pendingCount, lengt);
                pendingCount += lengt;
            }
            return encLen;
        }
    }
    internal sealed partial class AesEncryptor : EncryptionModeTransform
    {
        internal AesEncryptor(byte[] key, byte[] iv, System.Security.Cryptography.CipherMode m, System.Security.Cryptography.PaddingMode p) : base(iv, 16, 16, m, p)
        {
            this.keyData.RoundKeys = new uint[64];
            rounds = 10;
            // ExpandKey fills RoundKeys and returns the round count, which replaces the default of
            // 10.
            rounds = RijndaelCore.ExpandKey(key, keyData.RoundKeys, new uint[64]);
            reusable = true;
            multiBlock = true;
        }
        protected override void EncryptBlock()
        {
            RijndaelCore.EncryptBlock(workBlock, keyData.RoundKeys, rounds);
        }
    }
}
