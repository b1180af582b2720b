/*
 * Provides a managed AES implementation on the standard SymmetricAlgorithm and ICryptoTransform
 * contracts. AesCipher fixes the legal sizes and defaults and hands out transforms, with
 * AesEncryptor serving as the encryptor. CipherTransformBase validates buffer bounds, routes each
 * call by cipher mode and holds the shared chaining state: the working Register, the Iv, and the
 * CTS holdback buffer. BlockCipherEngine implements ECB, CBC, OFB, OFB-8, CFB and ciphertext
 * stealing by repeatedly calling the subclass's ProcessRound, which encrypts Register in place.
 * Callers stream data through TransformBlock and finish with TransformFinalBlock, which pads or
 * steals and then restores the starting IV so the transform can be reused.
 */
using System;
using System.Runtime.InteropServices;
using System.Security.Cryptography;

namespace AS2Connector34y
{
    /// <summary>
    /// Base for the AES algorithm object; its Read and Write pairs pass this instance and fixed
    /// numeric arguments to helper classes, and it widens the accepted cipher modes to include CTS.
    /// </summary>
    internal abstract class AesAlgorithmBase : SymmetricAlgorithm
    {
        protected AesAlgorithmBase()
        {
        }

        public virtual int ReadBlockSize()
        {
            int size = PrimaryDataChannel.ReadCipherSize<SymmetricAlgorithm>(this, 60, 34);
            return size;
        }

        public virtual void WriteBlockSize(int size)
        {
            ProxyConfig.SetKeySize<SymmetricAlgorithm>(this, size, 218, '\u0081');
        }

        public virtual int ReadFeedbackSize()
        {
            int size = LicenseValidator.GetCipherBlockSize<SymmetricAlgorithm>(this, 36, 23);
            return size;
        }

        public virtual void WriteFeedbackSize(int size)
        {
            LocalFileWriter.A<SymmetricAlgorithm>(this, size, 1014, 1018);
        }

        public virtual int ReadKeySize()
        {
            int size = PrimaryDataChannel.ReadCipherSize<SymmetricAlgorithm>(this, 209, 206);
            return size;
        }

        public virtual void WriteKeySize(int size)
        {
            ExtensionBase.T<SymmetricAlgorithm>(this, size, 'Ǿ', 447);
        }

        /// <summary>
        /// The "as" cast yields null whenever the helper returns anything other than a byte array.
        /// </summary>
        public virtual byte[] ReadIVBytes()
        {
            object val = ObjectSource.o<SymmetricAlgorithm>(this, 961, 923);
            return val as byte[];
        }

        /// <summary>
        /// Goes through the inherited IV property, whose standard setter rejects arrays whose
        /// length differs from BlockSize / 8.
        /// </summary>
        public virtual void WriteIVBytes(byte[] iv)
        {
            IV = (byte[]) DeflateOutputStream.CloneValue<Array>((object) iv, '*', 8);
        }

        public virtual byte[] ReadKeyBytes()
        {
            object val = ByteSource.i<SymmetricAlgorithm>(this, 268, 336);
            return val as byte[];
        }

        /// <summary>
        /// The inherited Key setter checks the length against LegalKeySizes and updates
        /// KeySizeValue to match.
        /// </summary>
        public virtual void WriteKeyBytes(byte[] key)
        {
            Key = (byte[]) DeflateOutputStream.CloneValue<Array>((object) key, 'ʼ', 670);
        }

        public override CipherMode Mode
        {
            get
            {
                CipherMode mode = base.Mode;
                return mode;
            }
            set
            {
                // CTS and the range CBC through CFB are stored directly. Any other value is first
                // passed to the base setter, which in the standard SymmetricAlgorithm rejects
                // modes outside CBC to CFB before ModeValue is written.
                bool supported = value == CipherMode.CTS || (value >= CipherMode.CBC && value <= CipherMode.CFB);
                if (!supported)
                {
                    base.Mode = value;
                }
                ModeValue = value;
            }
        }
    }

    /// <summary>
    /// Concrete AES algorithm object; it sets the legal sizes and defaults and builds the
    /// transforms for either direction.
    /// </summary>
    internal class AesCipher : AesAlgorithmBase
    {
        public AesCipher()
        {
            // A single range from 128 to 256 in steps of 64 allows 128-, 192- and 256-bit keys
            // only.
            LegalKeySizesValue = new KeySizes[1]
            {
                new KeySizes(128, 256, 64)
            };
            LegalBlockSizesValue = new KeySizes[1]
            {
                new KeySizes(128, 128, 0)
            };
            // The defaults are a 128-bit block and feedback size, a 256-bit key, CBC mode and no
            // padding, so callers must choose padding themselves or supply input whose length is a
            // multiple of 16.
            BlockSizeValue = 128;
            FeedbackSizeValue = 128;
            KeySizeValue = 256;
            ModeValue = CipherMode.CBC;
            PaddingValue = PaddingMode.None;
        }

        /// <summary>
        /// KeySize is in bits, so the default 256 asks BitMath.c for 32 bytes, and the Key setter
        /// then checks that length.
        /// </summary>
        public override void GenerateKey()
        {
            this.WriteKeyBytes(BitMath.c(KeySize / 8));
        }

        /// <summary>
        /// The IV is sized from the block size, 128 bits, so 16 bytes, matching one block.
        /// </summary>
        public override void GenerateIV()
        {
            WriteIVBytes(BitMath.c(BlockSizeValue / 8));
        }

        /// <summary>
        /// The result is built from rgbKey, rgbIV and the current Mode and Padding, not from the
        /// object's own Key and IV properties.
        /// </summary>
        public override ICryptoTransform CreateDecryptor(byte[] rgbKey, byte[] rgbIV)
        {
            object value = new RijndaelTransform(rgbKey, rgbIV, Mode, Padding);
            return value as ICryptoTransform;
        }

        /// <summary>
        /// The returned AesEncryptor captures Mode and Padding at this moment; changing them later
        /// does not affect it.
        /// </summary>
        public override ICryptoTransform CreateEncryptor(byte[] rgbKey, byte[] rgbIV)
        {
            object value = new AesEncryptor(rgbKey, rgbIV, Mode, Padding);
            return value as ICryptoTransform;
        }
    }

    /// <summary>
    /// Shared ICryptoTransform skeleton: it holds the per-transform state, checks bounds and
    /// chooses a mode handler for each call.
    /// </summary>
    internal abstract class CipherTransformBase : ICryptoTransform, IDisposable
    {
        protected bool ReuseAllowed;

        protected bool MultiBlockAllowed;

        protected int InputBlockLength;

        protected int OutputBlockLength;

        /// <summary>
        /// Working block, one InputBlockLength long, that ProcessRound transforms in place; the
        /// mode handlers load it with chaining data or input before each round.
        /// </summary>
        protected byte[] Register;

        /// <summary>
        /// Chaining value. The CBC, OFB, OFB-8 and CFB handlers start from it and write the final
        /// Register back, so consecutive TransformBlock calls continue one stream.
        /// </summary>
        protected byte[] Iv;

        protected CipherMode CipherModeValue;

        protected PaddingMode PaddingValue;

        /// <summary>
        /// When set, each call bypasses the mode logic and runs one raw round over exactly the
        /// bytes given.
        /// </summary>
        protected bool DirectMode;

        /// <summary>
        /// CTS holdback sized for two blocks; it keeps the tail that cannot be emitted until the
        /// final block is known.
        /// </summary>
        protected byte[] PendingBuffer;

        protected int PendingCount;

        /// <summary>
        /// Feedback width in bits for OFB. Zero or a full block (128 for a 16-byte block) selects
        /// whole-block OFB, 8 selects OFB-8, and any other value throws.
        /// </summary>
        protected int FeedbackBits;

        /// <summary>
        /// Holds only the released flag read and set by ReleaseState.
        /// </summary>
        private DateAdjuster.AdjustSettings state;

        public virtual bool CanReuseTransform
        {
            get
            {
                bool reusable = IsReusable();
                return reusable;
            }
        }

        public virtual bool CanTransformMultipleBlocks
        {
            get
            {
                bool multiBlock = IsMultiBlock();
                return multiBlock;
            }
        }

        public virtual int InputBlockSize
        {
            get
            {
                int size = GetInputBlockLength();
                return size;
            }
        }

        public virtual int OutputBlockSize
        {
            get
            {
                int size = GetOutputBlockLength();
                return size;
            }
        }

        /// <summary>
        /// Every field is first reset to a neutral value and then filled from the arguments, so the
        /// subclass starts with a zeroed Register and an empty holdback.
        /// </summary>
        protected CipherTransformBase(byte[] iv, int inputBlockLength, int outputBlockLength, CipherMode mode, PaddingMode padding)
        {
            state = new DateAdjuster.AdjustSettings();
            ReuseAllowed = false;
            MultiBlockAllowed = false;
            InputBlockLength = 0;
            OutputBlockLength = 0;
            Register = null;
            Iv = null;
            CipherModeValue = CipherMode.ECB;
            PaddingValue = PaddingMode.None;
            DirectMode = false;
            PendingBuffer = null;
            PendingCount = 0;
            FeedbackBits = 0;
            bool released = false;
            state.M = released;
            InputBlockLength = inputBlockLength;
            OutputBlockLength = outputBlockLength;
            CipherModeValue = mode;
            PaddingValue = padding;
            // A null IV is kept as null; the modes that read Iv need a non-null value before they
            // run.
            Iv = ((iv != null) ? ((byte[])DeflateOutputStream.CloneValue<Array>(iv, 'ǭ', 463)) : null);
            Register = new byte[InputBlockLength];
            // Twice the block length, because TransformCts never leaves more than two blocks
            // pending.
            PendingBuffer = new byte[InputBlockLength * 2];
            PendingCount = 0;
            FeedbackBits = 0;
        }

        public virtual bool IsReusable()
        {
            bool flag = ReuseAllowed;
            return flag;
        }

        public virtual bool IsMultiBlock()
        {
            bool flag = MultiBlockAllowed;
            return flag;
        }

        public virtual int GetInputBlockLength()
        {
            int length = InputBlockLength;
            return length;
        }

        public virtual int GetOutputBlockLength()
        {
            int length = OutputBlockLength;
            return length;
        }

        /// <summary>
        /// Sets the released flag on the first call and returns at once on any later call, whether
        /// it comes from Dispose or the finalizer.
        /// </summary>
        protected virtual void ReleaseState(bool disposing)
        {
            if (state.M)
            {
                return;
            }
            state.M = true;
        }

        ~CipherTransformBase()
        {
            ReleaseState(false);
        }

        public void Dispose()
        {
            ReleaseState(true);
        }

        /// <summary>
        /// Streaming entry point: it returns the number of bytes written, which can be less than
        /// count, or, in CTS mode, differ from it.
        /// </summary>
        public int TransformBlock(byte[] input, int inputOffset, int count, byte[] output, int outputOffset)
        {
            int result;
            // The output check reuses count, so the output buffer must have room for the full
            // request even when fewer bytes end up written.
            if (inputOffset + count > input.Length)
            {
                throw new Exception("Input offset and length combination goes beyond bounds of array.");
            }
            if (outputOffset + count > output.Length)
            {
                throw new Exception("Output offset and length combination goes beyond bounds of array.");
            }
            if (DirectMode)
            {
                ProcessDirect(input, inputOffset, count, output, outputOffset);
                result = count;
            }
            else
            {
                // Block modes drop any trailing partial block; for example, 40 bytes with a
                // 16-byte block become 32, and the last 8 are not consumed by this call. CFB and
                // OFB accept any length.
                if (CipherModeValue != CipherMode.CFB && CipherModeValue != CipherMode.OFB)
                {
                    count = count / InputBlockLength * InputBlockLength;
                }
                result = TransformData(input, inputOffset, count, output, outputOffset);
            }

            return result;
        }

        /// <summary>
        /// Dispatches on CipherModeValue and returns count, except for CTS, which reports how many
        /// bytes it actually emitted.
        /// </summary>
        public int TransformData(byte[] input, int inputOffset, int count, byte[] output, int outputOffset)
        {
            if (CipherModeValue == CipherMode.ECB)
            {
                ProcessEcb(input, inputOffset, count, output, outputOffset);
            }
            else if (CipherModeValue == CipherMode.CBC)
            {
                ProcessCbc(input, inputOffset, count, output, outputOffset);
            }
            else if (CipherModeValue == CipherMode.OFB)
            {
                if (FeedbackBits == 0 || FeedbackBits == InputBlockLength * 8)
                {
                    ProcessOfb(input, inputOffset, count, output, outputOffset);
                }
                else if (FeedbackBits == 8)
                {
                    ProcessOfb8(input, inputOffset, count, output, outputOffset);
                }
                else
                {
                    // The message combines FeedbackBits with the text through
                    // RandomAccessFile.JoinStrings.
                    throw new Exception(RandomAccessFile.JoinStrings<object, object>((object)FeedbackBits, "-bit OFB is not supported.", 'Ķ', 274));
                }
            }
            else if (CipherModeValue == CipherMode.CFB)
            {
                ProcessCfb(input, inputOffset, count, output, outputOffset);
            }
            else if (CipherModeValue == CipherMode.CTS)
            {
                return TransformCts(input, inputOffset, count, output, outputOffset);
            }

            return count;
        }

        /// <summary>
        /// Emits whole CBC blocks only while more than two blocks' worth of data, pending plus new,
        /// would remain, so at most two blocks stay held back for FinalizeCts.
        /// </summary>
        protected int TransformCts(byte[] input, int inputOffset, int count, byte[] output, int outputOffset)
        {
            int processed = 0;
            // Example with a 16-byte block, nothing pending and count 40: 40 > 32 gives processed
            // 16, then 24 > 32 fails, so one block is encrypted and 24 bytes stay pending.
            while (PendingCount + count - processed > 2 * InputBlockLength)
            {
                processed += InputBlockLength;
            }

            // Pending bytes come first in the combined buffer, so encryption order matches input
            // order across calls.
            if (processed > 0)
            {
                byte[] combined = new byte[PendingCount + count];
                Array.Copy((Array)PendingBuffer, 0, (Array)combined, 0, PendingCount);
                Array.Copy((Array)input, inputOffset, (Array)combined, PendingCount, count);
                ProcessCbc(combined, 0, processed, output, outputOffset);
                // The leftover is at most two blocks, so it always fits in PendingBuffer.
                PendingCount = combined.Length - processed;
                Array.Copy((Array)combined, processed, (Array)PendingBuffer, 0, PendingCount);
            }
            else
            {
                // Nothing can be emitted yet, so the input is only appended; pending plus count is
                // at most two blocks here, within the buffer's size.
                Array.Copy((Array)input, inputOffset, (Array)PendingBuffer, PendingCount, count);
                PendingCount += count;
            }

            return processed;
        }

        protected abstract void ProcessEcb(byte[] input, int inputOffset, int count, byte[] output, int outputOffset);

        protected abstract void ProcessCbc(byte[] input, int inputOffset, int count, byte[] output, int outputOffset);

        protected abstract void ProcessOfb(byte[] input, int inputOffset, int count, byte[] output, int outputOffset);

        protected abstract void ProcessOfb8(byte[] input, int inputOffset, int count, byte[] output, int outputOffset);

        protected abstract void ProcessCfb(byte[] input, int inputOffset, int count, byte[] output, int outputOffset);

        protected abstract void ProcessDirect(byte[] input, int inputOffset, int count, byte[] output, int outputOffset);

        public abstract byte[] TransformFinalBlock(byte[] input, int inputOffset, int count);

        protected abstract byte[] FinalizeCts(byte[] input, int inputOffset, int count);
    }

    /// <summary>
    /// Implements the chaining modes, ciphertext stealing and padding on top of a single abstract
    /// ProcessRound that encrypts Register in place.
    /// </summary>
    internal abstract class BlockCipherEngine : CipherTransformBase
    {
        /// <summary>
        /// Round count used by the subclass's ProcessRound; AesEncryptor sets it from the key
        /// expansion.
        /// </summary>
        internal int Rounds;

        internal uint[] EncryptKeys;

        internal uint[] DecryptKeys;

        internal byte[] Sbox;

        internal int IsInitialized;

        internal ushort[] TableData;

        internal uint[] InverseTable;

        internal uint[] RoundConstants;

        internal uint[] KeyTable;

        /// <summary>
        /// Separate copy of the constructor IV, used to restore Iv after every TransformFinalBlock
        /// so each message starts from the same IV.
        /// </summary>
        private byte[] initialIv;

        protected BlockCipherEngine(byte[] iv, int inputBlockLength, int outputBlockLength, CipherMode mode, PaddingMode padding)
            : base(iv, inputBlockLength, outputBlockLength, mode, padding)
        {
            // Array.Clone gives a new array, so later changes to the caller's IV or to Iv do not
            // reach this copy.
            initialIv = (iv != null) ? (byte[])iv.Clone() : null;
        }

        /// <summary>
        /// Each block is copied into Register, transformed and copied out; count is assumed to be a
        /// multiple of InputBlockLength, which TransformBlock and the padding step ensure.
        /// </summary>
        protected override void ProcessEcb(byte[] input, int inputOffset, int count, byte[] output, int outputOffset)
        {
            while (count > 0)
            {
                Array.Copy((Array)input, inputOffset, (Array)Register, 0, InputBlockLength);
                inputOffset += InputBlockLength;
                ProcessRound();
                Array.Copy((Array)Register, 0, (Array)output, outputOffset, InputBlockLength);
                outputOffset += InputBlockLength;
                count -= InputBlockLength;
            }
        }

        /// <summary>
        /// CBC encryption: each plaintext block is XORed into Register, which holds the previous
        /// ciphertext (at first the IV), and the result is encrypted.
        /// </summary>
        protected override void ProcessCbc(byte[] input, int inputOffset, int count, byte[] output, int outputOffset)
        {
            Array.Copy((Array)Iv, 0, (Array)Register, 0, InputBlockLength);
            while (count > 0)
            {
                int index = 0;
                while (index < InputBlockLength)
                {
                    Register[index] ^= input[inputOffset];
                    index = index + 1;
                    inputOffset = inputOffset + 1;
                }

                ProcessRound();
                Array.Copy((Array)Register, 0, (Array)output, outputOffset, InputBlockLength);
                outputOffset += InputBlockLength;
                count -= InputBlockLength;
            }

            // Saving the last ciphertext block as Iv lets the next call continue the chain;
            // FinalizeCts relies on this to link its two closing blocks.
            Array.Copy((Array)Register, 0, (Array)Iv, 0, InputBlockLength);
        }

        /// <summary>
        /// OFB: Register is encrypted repeatedly on its own, and each result is XORed with up to
        /// chunk input bytes; the input never feeds back into the register.
        /// </summary>
        protected override void ProcessOfb(byte[] input, int inputOffset, int count, byte[] output, int outputOffset)
        {
            Array.Copy((Array)Iv, 0, (Array)Register, 0, InputBlockLength);
            while (count > 0)
            {
                ProcessRound();
                // The chunk is computed by MinOf from the remaining count and the block length,
                // and the inner loop handles that many bytes of this keystream block.
                int chunk = MelmeTro.As2connectorOps.CheckLicense.MinOf(count, InputBlockLength, 'Á', 245);
                int index = 0;
                while (index < chunk)
                {
                    output[outputOffset++] = (byte)(Register[index] ^ input[inputOffset++]);
                    index = index + 1;
                    count += -1;
                }
            }

            Array.Copy((Array)Register, 0, (Array)Iv, 0, InputBlockLength);
        }

        /// <summary>
        /// OFB-8: one keystream byte per round, then the register shifts left by one byte and takes
        /// in that keystream byte.
        /// </summary>
        protected override void ProcessOfb8(byte[] input, int inputOffset, int count, byte[] output, int outputOffset)
        {
            Array.Copy((Array)Iv, 0, (Array)Register, 0, InputBlockLength);
            // Keeps the register as it was before the round, because the shift must use the
            // pre-encryption bytes.
            byte[] previous = new byte[InputBlockLength];
            while (count > 0)
            {
                Array.Copy((Array)Register, 0, (Array)previous, 0, InputBlockLength);
                ProcessRound();
                output[outputOffset++] = (byte)(Register[0] ^ input[inputOffset++]);
                count += -1;
                // The first encrypted byte goes into the last position, and the loop below fills
                // positions 0 to n-2 from previous[1..n-1]. With a 16-byte block the new register
                // is the old bytes 1 to 15 followed by the keystream byte.
                Register[InputBlockLength - 1] = Register[0];
                Array.Copy((Array)previous, 1, (Array)Register, 0, InputBlockLength - 1);
            }

            Array.Copy((Array)Register, 0, (Array)Iv, 0, InputBlockLength);
        }

        /// <summary>
        /// CFB encryption with full-block feedback: after each round the ciphertext bytes overwrite
        /// Register, so the next round encrypts the ciphertext.
        /// </summary>
        protected override void ProcessCfb(byte[] input, int inputOffset, int count, byte[] output, int outputOffset)
        {
            Array.Copy((Array)Iv, 0, (Array)Register, 0, InputBlockLength);
            while (count > 0)
            {
                ProcessRound();
                int chunk = MelmeTro.As2connectorOps.CheckLicense.MinOf(count, InputBlockLength, 'Ι', 941);

                int index = 0;
                while (index < chunk)
                {
                    // The same value is both output and feedback, which is what makes this the
                    // encrypting direction of CFB.
                    byte value = (byte)(Register[index] ^ input[inputOffset++]);
                    Register[index] = value;
                    output[outputOffset++] = value;
                    index = index + 1;
                    count += -1;
                }
            }

            // After a short final chunk, Register's tail still holds unused keystream bytes, and
            // those are what become the new Iv.
            Array.Copy((Array)Register, 0, (Array)Iv, 0, InputBlockLength);
        }

        /// <summary>
        /// Register is reallocated to the call's length whenever that length changes, so
        /// ProcessRound sees exactly count bytes.
        /// </summary>
        protected override void ProcessDirect(byte[] input, int inputOffset, int count, byte[] output, int outputOffset)
        {
            if (Register == null || Register.Length != count)
            {
                Register = new byte[count];
            }

            Array.Copy((Array)input, inputOffset, (Array)Register, 0, count);
            ProcessRound();
            Array.Copy((Array)Register, 0, (Array)output, outputOffset, count);
        }

        /// <summary>
        /// Closes a CTS message: it flushes pending data down to between one and two blocks, then
        /// encrypts the last two blocks with their order swapped and the final ciphertext
        /// truncated.
        /// </summary>
        protected override byte[] FinalizeCts(byte[] input, int inputOffset, int count)
        {
            // Sized from PendingCount and count before TransformCts changes PendingCount, so it
            // can hold every block the flush emits.
            byte[] head = new byte[PendingCount + count];
            int headLength = TransformCts(input, inputOffset, count, head, 0);
            // Anything up to one full block, including exactly 16 bytes, is rejected because
            // stealing needs at least one byte beyond a block.
            if (PendingCount <= InputBlockLength)
            {
                throw new Exception("CTS require the plaintext to be longer than one block.");
            }

            byte[] lastFull = new byte[InputBlockLength];
            // Encrypts the second-to-last block, chaining from Iv, and its CBC call leaves that
            // ciphertext in Iv for the next call.
            ProcessCbc(PendingBuffer, 0, InputBlockLength, lastFull, 0);
            int i = PendingCount;
            // The final partial block is zero-filled up to the full two-block buffer before it is
            // encrypted.
            while (i < PendingBuffer.Length)
            {
                PendingBuffer[i] = 0;
                i = i + 1;
            }

            byte[] lastPartial = new byte[InputBlockLength];
            // Example with 24 bytes pending: the full first block gives lastFull, and the 8 real
            // bytes plus 8 zeros, chained on lastFull, give lastPartial.
            ProcessCbc(PendingBuffer, InputBlockLength, InputBlockLength, lastPartial, 0);
            // The output matches the input length: head, the whole lastPartial, then only the
            // first PendingCount - 16 bytes of lastFull (8 of them in the example), for 24 in all.
            byte[] result = new byte[headLength + PendingCount];
            Array.Copy((Array)head, 0, (Array)result, 0, headLength);
            Array.Copy((Array)lastPartial, 0, (Array)result, headLength, lastPartial.Length);
            Array.Copy((Array)lastFull, 0, (Array)result, headLength + lastPartial.Length, PendingCount - InputBlockLength);
            return result;
        }

        /// <summary>
        /// Ends a message: it processes the remaining input, then resets the chaining state
        /// whatever the mode.
        /// </summary>
        public override byte[] TransformFinalBlock(byte[] input, int inputOffset, int count)
        {
            if (inputOffset + count > input.Length)
            {
                throw new Exception("Offset and length combination goes beyond bounds of array.");
            }

            byte[] result;
            if (DirectMode)
            {
                byte[] array = new byte[count];
                ProcessDirect(input, inputOffset, count, array, 0);
                result = array;
            }
            else if (CipherModeValue == CipherMode.CTS)
            {
                result = FinalizeCts(input, inputOffset, count);
            }
            else
            {
                // Only used by the padding path below; CFB and OFB handle a trailing partial block
                // without padding.
                int remainder = count % InputBlockLength;
                if (CipherModeValue != CipherMode.CFB && CipherModeValue != CipherMode.OFB)
                {
                    if (remainder > 0 && PaddingValue == PaddingMode.None)
                    {
                        throw new Exception("Length is not a multiple of InputBlockSize and Padding is set to None.");
                    }

                    if (PaddingValue != PaddingMode.None)
                    {
                        // When remainder is 0 this is a full block, so block modes with padding
                        // always add 1 to 16 bytes (Zeros adds none then). Example: count 20 gives
                        // remainder 4 and padLength 12.
                        int padLength = (remainder == 0 && PaddingValue == PaddingMode.Zeros) ? 0 : InputBlockLength - remainder;
                        if (padLength > 0)
                        {
                            byte[] padded = new byte[count + padLength];
                            Array.Copy((Array)input, inputOffset, (Array)padded, 0, count);
                            byte padValue = 0;
                            switch (PaddingValue)
                            {
                                case PaddingMode.PKCS7:
                                case PaddingMode.ANSIX923:
                                case PaddingMode.ISO10126:
                                    padValue = (byte)padLength;
                                    break;
                                case PaddingMode.Zeros:
                                    padValue = 0;
                                    break;
                            }

                            // Bytes from BitMath.c are used only for ISO10126 filler positions,
                            // indexed by position modulo the block length.
                            byte[] randomBytes = BitMath.c(InputBlockLength);
                            int i = count;
                            while (i < count + padLength)
                            {
                                byte value = padValue;
                                // The last pad byte always carries padValue; only the earlier ones
                                // differ. Example with padLength 12: PKCS7 writes twelve 12s,
                                // ANSIX923 eleven zeros then 12, and ISO10126 eleven filler bytes
                                // then 12.
                                if (i < count + padLength - 1)
                                {
                                    if (PaddingValue == PaddingMode.ANSIX923)
                                    {
                                        value = 0;
                                    }

                                    if (PaddingValue == PaddingMode.ISO10126)
                                    {
                                        value = randomBytes[i % InputBlockLength];
                                    }
                                }

                                padded[i] = value;
                                i = i + 1;
                            }

                            // From here on the padded copy replaces the caller's buffer, so the
                            // caller's array is never written to.
                            input = padded;
                            inputOffset = 0;
                            count = count + padLength;
                        }
                    }
                }

                // The output has the padded length, a multiple of the block for block modes, or
                // exactly count for CFB and OFB.
                byte[] output = new byte[count];
                TransformData(input, inputOffset, count, output, 0);
                result = output;
            }

            // Restores the starting IV and empties the CTS holdback, so the next message starts
            // fresh; this is what allows ReuseAllowed to be true.
            Iv = (initialIv != null) ? (byte[])initialIv.Clone() : null;
            PendingCount = 0;
            return result;
        }

        protected abstract void ProcessRound();
    }

    /// <summary>
    /// Encryption transform with a 16-byte block; ProcessRound applies RijndaelCore.EncryptBlock
    /// with the expanded key to Register.
    /// </summary>
    internal sealed class AesEncryptor : BlockCipherEngine
    {
        /// <summary>
        /// Holds the expanded key words in its M array, filled once in the constructor and read on
        /// every round.
        /// </summary>
        private MelmeTro.As2connectorOps.AppLock.KeySchedule schedule;

        [StructLayout(LayoutKind.Auto)]
        internal struct ConnectionOptions
        {
            internal XmlNamespaceDeclaration Context;

            internal int Timeout;

            internal char Separator;

            internal TextBuffer Primary;

            internal TextBuffer Secondary;

            internal string Host;

            internal string Path;

            internal bool UseTls;

            internal string User;

            internal bool Verbose;

            internal string Password;

            internal bool Retry;

            internal bool Strict;
        }

        internal AesEncryptor(byte[] key, byte[] iv, CipherMode mode, PaddingMode padding)
            : base(iv, 16, 16, mode, padding)
        {
            schedule = new MelmeTro.As2connectorOps.AppLock.KeySchedule();
            // Sixty-four words are allocated before expansion, which leaves room for the largest
            // key schedule.
            schedule.M = new uint[64];
            Rounds = 10;
            // The value 10 set just before is replaced by whatever RijndaelCore.ExpandKey returns;
            // a second 64-word array is passed as its third argument and not kept.
            Rounds = RijndaelCore.ExpandKey(key, schedule.M, new uint[64]);
            ReuseAllowed = true;
            MultiBlockAllowed = true;
        }

        /// <summary>
        /// Every mode handler calls this once per block, or once per byte for OFB-8, and Register
        /// holds the result afterwards.
        /// </summary>
        protected override void ProcessRound()
        {
            RijndaelCore.EncryptBlock(Register, schedule.M, Rounds);
        }
    }
}
