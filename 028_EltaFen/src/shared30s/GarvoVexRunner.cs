/*
 * Implements symmetric block-cipher transforms behind the ICryptoTransform interface, alongside a
 * few static wrappers around small framework calls. SymmetricTransformBase holds the block size,
 * mode, padding, current IV and a single work block, checks buffer bounds and routes each call to
 * the handler for the configured mode. BlockCipherTransform chains blocks in the forward direction
 * and pads the final block, while FeedbackCipherTransform reverses that chaining and strips the
 * padding afterwards. Each concrete subclass fixes the block size, builds its key schedule in the
 * constructor and supplies TransformWorkBlock, which changes workBlock in place. Callers pass data
 * through TransformBlock and finish with TransformFinalBlock, which puts the starting IV back so
 * the next message starts fresh.
 */
using System.Net;
using System.Text;
using System.Web;
using System;
using System.Globalization;
using System.Security.Cryptography;
using System.Net.Sockets;

namespace shared30s
{
    /// <summary>
    /// Holds static lookup tables and small wrappers with no shared state besides those tables.
    /// </summary>
    internal sealed class RequestHelpers
    {
        internal static System.Collections.Generic.Dictionary<string, int> PrimaryCodes;
        internal static System.Collections.Generic.Dictionary<string, int> SecondaryCodes;
        internal static System.Collections.Generic.Dictionary<string, int> SymbolCodes;
        internal static System.Collections.Generic.Dictionary<string, int> IndexCodes;

        /// <summary>
        /// The value is cast to string, so a T0 that is not a string throws InvalidCastException,
        /// and a null string throws when ToLower is called.
        /// </summary>
        static internal string ToLowerCulture<T0, T1>(T0 value, T1 culture, char key, char seed) where T0 : class where T1 : CultureInfo
        {
            IConvertible lowered = ((string)(object)value).ToLower(culture);
            return (string)lowered;
        }

        /// <summary>
        /// Returns HttpContext.Current, which is null when no ASP.NET request is running on the
        /// calling thread.
        /// </summary>
        static internal HttpContext GetCurrentContext(char key, char seed)
        {
            object context = HttpContext.Current;
            return (HttpContext)context;
        }

        internal sealed class CipherState
        {
            internal bool IsReady;
            internal byte[] KeyBytes;

            internal CipherState()
            {
            }
        }
    }

    abstract internal partial class SymmetricTransformBase : ICryptoTransform, IDisposable
    {
        protected byte[] initialIv;

        /// <summary>
        /// inputSize becomes the block size used everywhere, and outputSize is only reported
        /// through OutputBlockSize. Only the ECB path never reads iv, so a null ivBytes suits only
        /// ECB.
        /// </summary>
        protected SymmetricTransformBase(byte[] ivBytes, int inputSize, int outputSize, CipherMode cipherMode, PaddingMode paddingMode)
        {
            canTransformMultipleBlocks = false;
            canReuseTransform = false;
            inputBlockSize = 0;
            feedbackSize = 0;
            workBlock = null;
            iv = null;
            mode = CipherMode.ECB;
            padding = PaddingMode.None;
            disposed = false;
            inputBlockSize = inputSize;
            feedbackSize = outputSize;
            mode = cipherMode;
            padding = paddingMode;
            iv = (ivBytes != null) ? (byte[])TypeCaster.s<Array>(ivBytes, 'ŗ', 'ź') : null;
            // A second copy keeps the starting IV so the chain can begin again after a final block.
            initialIv = (iv != null) ? (byte[])iv.Clone() : null;
            workBlock = new byte[inputBlockSize];
        }

        public virtual bool GetCanTransformMultipleBlocks()
        {
            return canTransformMultipleBlocks;
        }

        public virtual bool GetCanReuseTransform()
        {
            return canReuseTransform;
        }

        public virtual int GetInputBlockSize()
        {
            return inputBlockSize;
        }

        public virtual int GetOutputBlockSize()
        {
            return feedbackSize;
        }

        /// <summary>
        /// The four properties forward to the virtual Get methods, so a subclass can change what is
        /// reported by overriding either one.
        /// </summary>
        public virtual bool CanTransformMultipleBlocks
        {
            get
            {
                return GetCanTransformMultipleBlocks();
            }
        }

        public virtual bool CanReuseTransform
        {
            get
            {
                return GetCanReuseTransform();
            }
        }

        public virtual int InputBlockSize
        {
            get
            {
                return GetInputBlockSize();
            }
        }

        public virtual int OutputBlockSize
        {
            get
            {
                return GetOutputBlockSize();
            }
        }

        /// <summary>
        /// Only flips the disposed flag, and it does so once; both the finalizer and Dispose come
        /// through here, so later calls change nothing.
        /// </summary>
        protected virtual void ReleaseResources(bool disposing)
        {
            if (!disposed)
            {
                disposed = (0 == 0);
            }
        }

        ~SymmetricTransformBase()
        {
            ReleaseResources(false);
        }

        public void Dispose()
        {
            ReleaseResources(0 == 0);
        }

        /// <summary>
        /// Neither bounds check looks at the sign of the offsets; a bad combination throws a plain
        /// Exception before any byte is written.
        /// </summary>
        public int TransformBlock(byte[] inputBuffer, int inputOffset, int inputCount, byte[] outputBuffer, int outputOffset)
        {
            int processed;

            if (!(((inputOffset + inputCount) <= inputBuffer.Length)))
            {
                throw new Exception("Input offset and length combination goes beyond bounds of array.");
            }

            if (!((outputOffset + inputCount) <= outputBuffer.Length))
            {
                throw new Exception("Output offset and length combination goes beyond bounds of array.");
            }

            // Stream-like modes may take any length, but ECB and CBC only handle whole blocks.
            if (!((mode == CipherMode.CFB) || (mode == CipherMode.OFB)))
            {
                // Rounds down to a multiple of the block size, e.g. 40 bytes with 16-byte blocks
                // gives 32; the last 8 bytes are left for a later call and are not counted in the
                // returned value.
                inputCount = (inputCount / inputBlockSize) * inputBlockSize;
            }

            processed = ProcessBlocks(inputBuffer, inputOffset, inputCount, outputBuffer, outputOffset);

            return processed;
        }

        /// <summary>
        /// Sends the call to the handler for the mode and returns count as given, whichever branch
        /// ran.
        /// </summary>
        public int ProcessBlocks(byte[] input, int inputOffset, int count, byte[] output, int outputOffset)
        {
            int processed;

            if (mode == CipherMode.ECB)
            {
                ProcessEcb(input, inputOffset, count, output, outputOffset);
            }
            else
            {
                if (mode == System.Security.Cryptography.CipherMode.CBC)
                {
                    ProcessCbc(input, inputOffset, count, output, outputOffset);
                }
                else
                {
                    if (mode == System.Security.Cryptography.CipherMode.OFB)
                    {
                        ProcessOfb(input, inputOffset, count, output, outputOffset);
                    }
                    else
                    {
                        if (mode == System.Security.Cryptography.CipherMode.CFB)
                        {
                            ProcessCfb(input, inputOffset, count, output, outputOffset);
                        }
                    }
                }
            }

            processed = count;

            return processed;
        }

        /// <summary>
        /// ToShortDateString formats with the current thread culture, so the text depends on where
        /// the code runs; the ref date is read but never changed.
        /// </summary>
        internal static string FormatShortDate(ref DateTime date, char key, short seed)
        {
            System.Collections.IEnumerable text = date.ToShortDateString();
            return (text as string);
        }
    }

    abstract internal partial class BlockCipherTransform : SymmetricTransformBase
    {
        protected BlockCipherTransform(byte[] ivBytes, int inputSize, int outputSize, CipherMode cipherMode, PaddingMode paddingMode)
            : base(ivBytes, inputSize, outputSize, cipherMode, paddingMode)
        {
        }

        /// <summary>
        /// Each pass handles one block, moving input and output offsets and reducing count by
        /// inputBlockSize, so count must already be a whole number of blocks.
        /// </summary>
        protected override void ProcessEcb(byte[] input, int inputOffset, int count, byte[] output, int outputOffset)
        {
            for (; count > 0; )
            {
                ArrayCopyHelper.r(input, inputOffset, workBlock, 0, inputBlockSize);
                inputOffset += inputBlockSize;

                TransformWorkBlock();

                ArrayCopyHelper.r(workBlock, 0, output, outputOffset, inputBlockSize);
                outputOffset += inputBlockSize;
                count -= inputBlockSize;
            }
        }

        protected override void ProcessCbc(byte[] input, int inputOffset, int count, byte[] output, int outputOffset)
        {
            // workBlock starts as the IV and afterwards always holds the last transformed block,
            // so each new plaintext block is XORed with the previous output before it is
            // transformed.
            ArrayCopyHelper.r(iv, 0, workBlock, 0, inputBlockSize);

            for (; count > 0; )
            {
                for (int index = 0; index < inputBlockSize; index++)
                {
                    workBlock[index] ^= input[inputOffset++];
                }

                TransformWorkBlock();

                ArrayCopyHelper.r(workBlock, 0, output, outputOffset, inputBlockSize);
                outputOffset += inputBlockSize;
                count -= inputBlockSize;
            }

            // Saving the last output block back into iv lets a following TransformBlock call
            // continue the same chain.
            ArrayCopyHelper.r(workBlock, 0, iv, 0, inputBlockSize);
        }

        protected override void ProcessOfb(byte[] input, int inputOffset, int count, byte[] output, int outputOffset)
        {
            ArrayCopyHelper.r(iv, 0, workBlock, 0, inputBlockSize);

            for (; count > 0; )
            {
                TransformWorkBlock();

                // The inner loop runs chunk times and consumes that many input bytes for each
                // keystream block; count goes down inside that loop.
                int chunk = BlockMath.d(count, inputBlockSize, 51, '\u001B');
                int index = 0;

                for (; index < chunk; index++, count--)
                {
                    // workBlock is left untouched here, so the next TransformWorkBlock call works
                    // on the previous keystream block, which is the OFB feedback.
                    output[outputOffset++] = (byte)(workBlock[index] ^ input[inputOffset++]);
                }
            }

            ArrayCopyHelper.r(workBlock, 0, iv, 0, inputBlockSize);
        }

        protected override void ProcessCfb(byte[] input, int inputOffset, int count, byte[] output, int outputOffset)
        {
            ArrayCopyHelper.r(iv, 0, workBlock, 0, inputBlockSize);

            for (; count > 0; )
            {
                TransformWorkBlock();

                int chunk = BlockMath.d(count, inputBlockSize, 509, 'Ǖ');
                int index = 0;

                for (; index < chunk; index++, count--)
                {
                    byte value;
                    // The output byte is written back into workBlock, so the next keystream block
                    // comes from the data just produced, which is CFB feedback in this direction.
                    output[outputOffset++] = value = (byte)(workBlock[index] ^ input[inputOffset++]);
                    workBlock[index] = value;
                }
            }

            ArrayCopyHelper.r(workBlock, 0, iv, 0, inputBlockSize);
        }

        public override byte[] TransformFinalBlock(byte[] input, int offset, int count)
        {
            if (!(((offset + count) <= input.Length)))
            {
                throw new Exception("Offset and length combination goes beyond bounds of array.");
            }

            // Example: 20 bytes with 16-byte blocks gives remainder 4.
            int remainder = count % inputBlockSize;
            if (!((mode == CipherMode.CFB) || (mode == CipherMode.OFB)))
            {
                // With no padding, a partial block in ECB or CBC cannot be processed, so the call
                // fails here.
                if (remainder > 0 && padding == PaddingMode.None)
                {
                    throw new Exception("Length is not a multiple of InputBlockSize and Padding is set to None.");
                }

                if (padding != PaddingMode.None)
                {
                    // When remainder is 0, padLength is a full block (16 - 0 = 16), so PKCS7
                    // always adds a block; with Zeros nothing is appended.
                    int padLength = (remainder == 0 && padding == PaddingMode.Zeros) ? 0 : inputBlockSize - remainder;

                    if (padLength > 0)
                    {
                        // For count 20 and padLength 12 this builds a 32-byte buffer with the
                        // original bytes at the front.
                        Array padded = new byte[(count + padLength)];
                        ArrayCopyHelper.r(input, offset, padded, 0, count);

                        byte padValue = 0;
                        switch (padding)
                        {
                            case PaddingMode.PKCS7:
                                padValue = (byte)padLength;
                                break;
                            case PaddingMode.Zeros:
                                padValue = 0;
                                break;
                        }

                        // PKCS7 fills every pad byte with the pad length, e.g. twelve bytes of 12;
                        // every other mode fills them with zero.
                        for (int index = count; index < (count + padLength); index++)
                        {
                            (padded as byte[])[index] = padValue;
                        }
                        // ANSIX923 and ISO10126 keep the zero fill and set only the last byte to
                        // the pad length, e.g. bytes 20 to 30 are 0 and byte 31 is 12.
                        if (padding == PaddingMode.ANSIX923 || padding == PaddingMode.ISO10126)
                        {
                            (padded as byte[])[count + padLength - 1] = (byte)padLength;
                        }

                        input = (byte[])padded;
                        offset = 0;
                        count += padLength;
                    }
                }
            }

            Object result = new byte[count];
            ProcessBlocks(input, offset, count, (byte[])result, 0);
            // Array.Copy writes into the existing iv array, so the work block and the next call
            // both start again from the constructor's IV.
            if (initialIv != null)
            {
                Array.Copy(initialIv, iv, initialIv.Length);
            }

            return result as byte[];
        }

        /// <summary>
        /// Returns the Key property of the given keyed hash algorithm.
        /// </summary>
        internal static byte[] GetKeyBytes<T0>(T0 algorithm, int key, int seed) where T0 : KeyedHashAlgorithm
        {
            object keyBytes = algorithm.Key;
            return (byte[])keyBytes;
        }

        /// <summary>
        /// The host argument is cast to string before name resolution, so a non-string T0 throws
        /// InvalidCastException.
        /// </summary>
        internal static IPHostEntry ResolveHost<T0>(T0 host, int key, int seed) where T0 : class
        {
            object entry = Dns.Resolve((string)(object)host);
            return (IPHostEntry)entry;
        }
    }

    internal sealed partial class UInt32KeyTransform : BlockCipherTransform
    {
        /// <summary>
        /// Works on 16-byte blocks with a 64-entry key schedule.
        /// </summary>
        internal UInt32KeyTransform(byte[] key, byte[] ivBytes, CipherMode cipherMode, PaddingMode paddingMode)
            : base(ivBytes, 16, 16, cipherMode, paddingMode)
        {
            keySchedule = new uint[64];
            roundCount = 10;

            // The value returned by CipherCore.A replaces the default of 10 rounds; the third
            // array is created only for this call and is not kept.
            roundCount = CipherCore.A(key, keySchedule, new uint[64]);

            // Both flags are set to true, so callers may pass several blocks at once and use the
            // object again after a final block.
            canTransformMultipleBlocks = (0 == 0);
            canReuseTransform = (0 == 0);
        }

        protected override void TransformWorkBlock()
        {
            // Every mode sends workBlock through the same CipherCore.u call with the stored
            // schedule and round count.
            CipherCore.u(workBlock, keySchedule, roundCount);
        }

        static internal void SetCredentials<T0, T1>(T0 request, T1 credentials, short key, int seed) where T0 : WebRequest where T1 : ICredentials
        {
            request.Credentials = credentials;
        }

        static internal void SetBlocking<T0>(T0 socket, bool blocking, char key, short seed) where T0 : Socket
        {
            socket.Blocking = blocking;
        }

        /// <summary>
        /// The value is cast to string and written to standard output with no newline.
        /// </summary>
        static internal void WriteValue<T0>(T0 value, short key, char seed) where T0 : class
        {
            System.Console.Write((string)(object)value);
        }

        internal sealed class PlaceholderState
        {
            internal PlaceholderState()
            {
            }
        }
    }

    abstract internal partial class FeedbackCipherTransform : SymmetricTransformBase
    {
        protected FeedbackCipherTransform(byte[] ivBytes, int inputSize, int outputSize, CipherMode cipherMode, PaddingMode paddingMode)
            : base(ivBytes, inputSize, outputSize, cipherMode, paddingMode)
        {
        }

        protected override void ProcessEcb(byte[] input, int inputOffset, int count, byte[] output, int outputOffset)
        {
            for (; count > 0; )
            {
                ArrayCopyHelper.r(input, inputOffset, workBlock, 0, inputBlockSize);
                inputOffset += inputBlockSize;

                TransformWorkBlock();

                ArrayCopyHelper.r(workBlock, 0, output, outputOffset, inputBlockSize);
                outputOffset += inputBlockSize;
                count -= inputBlockSize;
            }
        }

        /// <summary>
        /// Each block is transformed first, then XORed with iv, the previous input block. Within
        /// each byte step the old iv byte is used before it is replaced with the current input
        /// byte, and that order keeps the chain correct. Because iv is updated in place, the chain
        /// continues across calls.
        /// </summary>
        protected override void ProcessCbc(byte[] input, int inputOffset, int count, byte[] output, int outputOffset)
        {
            while (count > 0)
            {
                ArrayCopyHelper.r(input, inputOffset, workBlock, 0, inputBlockSize);

                TransformWorkBlock();

                for (int index = 0; index < inputBlockSize; index++)
                {
                    workBlock[index] ^= iv[index];
                    iv[index] = input[inputOffset++];
                }

                ArrayCopyHelper.r(workBlock, 0, output, outputOffset, inputBlockSize);
                outputOffset += inputBlockSize;
                count -= inputBlockSize;
            }
        }

        protected override void ProcessOfb(byte[] input, int inputOffset, int count, byte[] output, int outputOffset)
        {
            ArrayCopyHelper.r(iv, 0, workBlock, 0, inputBlockSize);

            for (; count > 0; )
            {
                TransformWorkBlock();

                // As in the forward OFB path, chunk sets how many bytes use this keystream block,
                // and count goes down once per chunk rather than per byte.
                int chunk = BlockMath.d(count, inputBlockSize, 130, 'ª');
                int index = 0;

                for (; index < chunk; index++, outputOffset++, inputOffset++)
                {
                    output[outputOffset] = (byte)(workBlock[index] ^ input[inputOffset]);
                }

                count -= chunk;
            }

            ArrayCopyHelper.r(workBlock, 0, iv, 0, inputBlockSize);
        }

        protected override void ProcessCfb(byte[] input, int inputOffset, int count, byte[] output, int outputOffset)
        {
            ArrayCopyHelper.r(iv, 0, workBlock, 0, inputBlockSize);

            while (count > 0)
            {
                TransformWorkBlock();

                int chunk = BlockMath.d(count, inputBlockSize, 636, 'ɔ');
                int index = 0;

                for (; index < chunk; index++, outputOffset++, inputOffset++)
                {
                    output[outputOffset] = (byte)(workBlock[index] ^ input[inputOffset]);
                    // Feedback comes from the input byte rather than the output, which reverses
                    // the forward CFB path where the output byte is fed back.
                    workBlock[index] = input[inputOffset];
                }

                count -= chunk;
            }
            ArrayCopyHelper.r(workBlock, 0, iv, 0, inputBlockSize);
        }

        public override byte[] TransformFinalBlock(byte[] input, int offset, int count)
        {
            if (!(((offset + count) <= input.Length)))
            {
                throw new Exception("Offset and length combination goes beyond bounds of array.");
            }

            if (!((mode == CipherMode.CFB) || (mode == CipherMode.OFB)))
            {
                // No padding is added in this direction, so ECB and CBC input must already be
                // whole blocks.
                if (!((count % inputBlockSize) == 0))
                {
                    throw new Exception("Length must be a multiple of InputBlockSize.");
                }
            }

            Object result = new byte[count];
            ProcessBlocks(input, offset, count, (byte[])result, 0);
            if (initialIv != null)
            {
                Array.Copy(initialIv, iv, initialIv.Length);
            }

            // Padding is removed only after the blocks are processed and only for block modes;
            // with PaddingMode.None padLength stays 0 and nothing is trimmed.
            if (!((mode == CipherMode.CFB) || (mode == CipherMode.OFB)))
            {
                int padLength = 0;
                switch (padding)
                {
                    case PaddingMode.PKCS7:
                    case PaddingMode.ANSIX923:
                    case PaddingMode.ISO10126:
                        // Only the last byte is read, e.g. a 32-byte result ending in 12 becomes
                        // 20 bytes; the other pad bytes are not checked.
                        padLength = (result as byte[]).Length > 0 ? (result as byte[])[(result as byte[]).Length - 1] : 0;
                        break;
                    case PaddingMode.Zeros:
                        // Counts trailing zero bytes from the end, e.g. a result ending in three
                        // zeros loses three bytes; a result made only of zeros becomes empty.
                        while (padLength < (result as byte[]).Length && ((byte[])result)[(result as byte[]).Length - (1 + padLength)] == 0)
                        {
                            padLength++;
                        }
                        break;
                }
                // A last byte larger than the result, such as 32 in a 16-byte result, means the
                // padding cannot be valid, so a CryptographicException is thrown.
                if (!((padLength) <= (result as byte[]).Length))
                {
                    throw new System.Security.Cryptography.CryptographicException("Invalid padding. This may be an indication that the key is incorrect.");
                }

                if (!(0 == padLength))
                {
                    Object trimmed = new byte[(result as byte[]).Length - padLength];
                    ArrayCopyHelper.r((result as byte[]), 0, (byte[])trimmed, 0, (trimmed as byte[]).Length);
                    result = (byte[])trimmed;
                }
            }
            Array final = result as byte[]; return final as byte[];
        }

        /// <summary>
        /// int.Parse throws FormatException or OverflowException when the text does not fit the
        /// given styles or the int range.
        /// </summary>
        static internal int ParseInt<T0>(T0 text, NumberStyles styles, short key, short seed) where T0 : class
        {
            int value = int.Parse((string)(object)text, styles);
            return value;
        }

        /// <summary>
        /// Returns the UTF-16 big-endian encoding.
        /// </summary>
        static internal Encoding GetEncoding(short key, short seed)
        {
            object encoding = Encoding.BigEndianUnicode;
            return (Encoding)encoding;
        }
    }

    sealed internal partial class KeyedStateTransform : FeedbackCipherTransform
    {
        /// <summary>
        /// roundState.q holds the round count, starting at 10 and then replaced with the value
        /// CipherCore.A returns.
        /// </summary>
        internal KeyedStateTransform(byte[] key, byte[] ivBytes, CipherMode cipherMode, PaddingMode paddingMode)
            : base(ivBytes, 16, 16, cipherMode, paddingMode)
        {
            roundState = new CipherStates.RoundState(); encryptKeys = new uint[64];
            int rounds = 10;
            roundState.q = rounds;
            // ECB and CBC keep the schedule filled through CipherCore.A's third argument, while
            // CFB and OFB keep the one from its second argument; the other array is created only
            // for this call.
            bool decrypting = !((cipherMode == CipherMode.CFB) || (cipherMode == CipherMode.OFB));
            if (!decrypting)
            {
                KeyedStateTransform encryptor = this;
                int encryptRounds = CipherCore.A(key, encryptKeys, new uint[64]);
                encryptor.roundState.q = encryptRounds;
            }
            else
            {
                KeyedStateTransform decryptor = this;
                int decryptRounds = CipherCore.A(key, new uint[64], encryptKeys);
                decryptor.roundState.q = decryptRounds;
            }
            canTransformMultipleBlocks = (0 == 0);
            canReuseTransform = (0 == 0);
        }

        protected override void TransformWorkBlock()
        {
            // ECB and CBC use CipherCore.d with the kept schedule, while CFB and OFB use
            // CipherCore.u, the same call UInt32KeyTransform makes, since those modes only produce
            // keystream.
            if (!((mode == CipherMode.CFB) || (mode == CipherMode.OFB)))
            {
                CipherCore.d(workBlock, encryptKeys, roundState.q);
            }
            else
            {
                CipherCore.u(workBlock, encryptKeys, roundState.q);
            }
        }

        /// <summary>
        /// Passes the encoding type, certificate bytes and length through to
        /// CertCreateCertificateContext and returns the handle it gives back.
        /// </summary>
        static internal IntPtr CreateCertificateContext(int encodingType, byte[] certificateData, int length, char key, int seed)
        {
            IntPtr context = nsoftware.Sys.Internal.Public.WinSSL.CertCreateCertificateContext(encodingType, certificateData, length);
            return context;
        }
    }

    sealed internal partial class CompactKeyTransform : BlockCipherTransform
    {
        /// <summary>
        /// Works on 8-byte blocks, with a 32-entry roundKeys array filled by CipherKeyHelper.y from
        /// the key at offset 0.
        /// </summary>
        internal CompactKeyTransform(byte[] key, byte[] ivBytes, CipherMode cipherMode, PaddingMode paddingMode)
            : base(ivBytes, 8, 8, cipherMode, paddingMode)
        {
            this.roundKeys = new uint[32];
            CipherKeyHelper.y(key, 0, this.roundKeys);

            canTransformMultipleBlocks = (0 == 0);
            canReuseTransform = (0 == 0);
        }

        protected override void TransformWorkBlock()
        {
            // Each mode sends workBlock and the same roundKeys to CipherKeyHelper.D.
            CipherKeyHelper.D(workBlock, this.roundKeys);
        }
    }
}
