/*
 * Provides block-cipher helpers and a stream codec. The helpers get an algorithm for "3des" with
 * PKCS7 padding and run whole buffers or chunked streams through it, optionally hashing the
 * plaintext. The codec uses its Mode to choose which compressor or decompressor wraps a stream for
 * one-shot Compress and Decompress calls. DeflaterBase and DeflateEncoder form a state-driven
 * encoder: SetInputRange queues input, Process drains it byte by byte into a ConfigLookup, and
 * produced bytes come back through WriteBytes to a listener. OutputBitBuffer packs bit fields, low
 * bit first, into a growable byte window that ReadOutput drains.
 */
using System;
using System.IO;
using System.Security.Cryptography;

namespace EltaFen
{
    /// <summary>
    /// Each method builds a fresh algorithm object and transform on every call, so nothing is
    /// shared between calls.
    /// </summary>
    internal sealed class TripleDesHelper
    {
        public static byte[] Decrypt(byte[] data, byte[] key, byte[] iv)
        {
            SymmetricAlgorithm algorithm = (SymmetricAlgorithm)KeyUtility.J("3des");
            algorithm.Padding = PaddingMode.PKCS7;
            // The IV is copied into a new array of the same length, and the copy, not the caller's
            // array, is what the transform receives.
            byte[] ivCopy = new byte[iv.Length];
            Array.Copy(iv, 0, ivCopy, 0, iv.Length);
            ICryptoTransform transform = algorithm.CreateEncryptor(key, ivCopy);
            // The whole buffer goes through one TransformFinalBlock call, padding included, so all
            // of the data must be in memory.
            return transform.TransformFinalBlock(data, 0, data.Length);
        }

        public static byte[] Encrypt(byte[] data, byte[] key, byte[] iv)
        {
            SymmetricAlgorithm algorithm = (SymmetricAlgorithm)KeyUtility.J("3des");
            algorithm.Padding = PaddingMode.PKCS7;
            byte[] ivCopy = new byte[iv.Length];
            Array.Copy(iv, 0, ivCopy, 0, iv.Length);
            ICryptoTransform transform = algorithm.CreateDecryptor(key, ivCopy);
            return transform.TransformFinalBlock(data, 0, data.Length);
        }

        /// <summary>
        /// Prefix bytes are treated as the first plaintext bytes: they are encrypted and hashed
        /// before anything read from input. Each non-null hash sees the same plaintext bytes the
        /// cipher gets, and null slots are skipped.
        /// </summary>
        public static void EncryptStreamWithHashes(byte[] prefix, StreamAdapter2 input, StreamAdapter2 output, byte[] key, byte[] iv, HashAlgorithm[] hashes)
        {
            SymmetricAlgorithm algorithm = (SymmetricAlgorithm)KeyUtility.J("3des");
            algorithm.Padding = PaddingMode.PKCS7;
            byte[] ivCopy = new byte[iv.Length];
            Array.Copy(iv, 0, ivCopy, 0, iv.Length);
            ICryptoTransform transform = algorithm.CreateEncryptor(key, ivCopy);
            // Buffers hold 1000 cipher blocks, which is 8000 bytes for an 8-byte block. Only a
            // full buffer reaches TransformBlock, so each call gets a whole number of blocks.
            byte[] inBuffer = new byte[transform.InputBlockSize * 1000];
            byte[] outBuffer = new byte[transform.OutputBlockSize * 1000];
            int count = 0;
            int written = 0;
            int read;
            int index;
            if (prefix.Length > 0)
            {
                // The prefix must fit in inBuffer, or Array.Copy throws.
                Array.Copy(prefix, inBuffer, prefix.Length);
                count = prefix.Length;
            }
            // Hashes are reset first so that state from earlier use does not enter this stream's
            // digests.
            for (index = 0; index < hashes.Length; index++)
            {
                if (hashes[index] != null)
                {
                    hashes[index].Initialize();
                }
            }
            // Reads append after the bytes already held, so short reads build up until the buffer
            // is full, and only then does the body below run.
            while ((read = input.Read(inBuffer, count, inBuffer.Length - count)) > 0)
            {
                count += read;
                if (count != inBuffer.Length)
                {
                    continue;
                }
                written = transform.TransformBlock(inBuffer, 0, count, outBuffer, 0);
                for (index = 0; index < hashes.Length; index++)
                {
                    if (hashes[index] != null)
                    {
                        // Passing inBuffer at offset 0 as the output leaves the data as it is, and
                        // the hash is taken over plaintext, not ciphertext.
                        hashes[index].TransformBlock(inBuffer, 0, count, inBuffer, 0);
                    }
                }
                output.WriteBytes(outBuffer, 0, written);
                // Resetting count makes the next read refill the buffer from the start.
                count = 0;
            }
            // The remainder, anywhere from 0 bytes up to one byte short of a full buffer, goes
            // through TransformFinalBlock, which adds PKCS7 padding. Even with count 0 (empty
            // input, or an exact multiple of the buffer) one padding block is still written.
            output.Write(transform.TransformFinalBlock(inBuffer, 0, count));
            for (index = 0; index < hashes.Length; index++)
            {
                if (hashes[index] != null)
                {
                    // Hashes are finalized after the cipher's last block has been written, over
                    // the same leftover bytes.
                    hashes[index].TransformFinalBlock(inBuffer, 0, count);
                }
            }
        }

        /// <summary>
        /// Uses the same chunking as the method above but with no prefix or hashes: full buffers go
        /// through TransformBlock and the remainder through TransformFinalBlock, which strips PKCS7
        /// padding.
        /// </summary>
        public static void DecryptStream(StreamAdapter2 input, StreamAdapter2 output, byte[] key, byte[] iv)
        {
            SymmetricAlgorithm algorithm = (SymmetricAlgorithm)KeyUtility.J("3des");
            algorithm.Padding = PaddingMode.PKCS7;
            byte[] ivCopy = new byte[iv.Length];
            Array.Copy(iv, 0, ivCopy, 0, iv.Length);
            ICryptoTransform transform = algorithm.CreateDecryptor(key, ivCopy);
            byte[] inBuffer = new byte[transform.InputBlockSize * 1000];
            int count = 0;
            int read;
            while ((read = input.Read(inBuffer, count, inBuffer.Length - count)) > 0)
            {
                count += read;
                byte[] outBuffer = new byte[transform.OutputBlockSize * 1000];
                if (count != inBuffer.Length)
                {
                    continue;
                }
                int written = transform.TransformBlock(inBuffer, 0, count, outBuffer, 0);
                output.WriteBytes(outBuffer, 0, written);
                count = 0;
            }
            output.Write(transform.TransformFinalBlock(inBuffer, 0, count));
        }

        /// <summary>
        /// Returns the transform's input block size for this key and IV, the unit the stream
        /// methods multiply by 1000.
        /// </summary>
        public static int GetBlockSize(byte[] key, byte[] iv)
        {
            SymmetricAlgorithm algorithm = (SymmetricAlgorithm)KeyUtility.J("3des");
            algorithm.Padding = PaddingMode.PKCS7;
            byte[] ivCopy = new byte[iv.Length];
            Array.Copy(iv, 0, ivCopy, 0, iv.Length);
            ICryptoTransform transform = algorithm.CreateEncryptor(key, ivCopy);
            return transform.InputBlockSize;
        }
    }

    /// <summary>
    /// Holds Mode, level and the skip-header flag; each CreateReadStream or CreateWriteStream call
    /// reads them at that moment, so set them before creating streams.
    /// </summary>
    internal sealed class StreamCodec : ExpectSession
    {
        /// <summary>
        /// Mode 0 selects DecompressionInputStream and EncodingOutputStream, 1 selects RawStream
        /// and ZlibStream, and 2 selects the Gzip streams; any other value leaves the decoder or
        /// encoder null.
        /// </summary>
        public static int ModeNone2 = 0;
        public static int ModeStore = 1;
        public static int ModeDeflate = 2;

        public int Mode;
        private bool skipHeader;
        private ExtendedCertificatesAndCertificates.Holder levelHolder;

        public StreamCodec(object owner, object context) : base(context)
        {
            // Level defaults to 4 and Mode to 0 until the setters change them.
            levelHolder = new ExtendedCertificatesAndCertificates.Holder();
            Mode = 0;
            int level = 4;
            levelHolder.Value = level;
            this.skipHeader = false;
        }

        public int GetLevel()
        {
            return levelHolder.Value;
        }

        public void SetLevel(int level)
        {
            levelHolder.Value = level;
        }

        public bool IsSkipHeader()
        {
            return this.skipHeader;
        }

        public void SetSkipHeader(bool value)
        {
            this.skipHeader = value;
        }

        public int GetMode()
        {
            return Mode;
        }

        public void SetMode(int mode)
        {
            Mode = mode;
        }

        public void GetMasterThread()
        {
        }

        public void Close()
        {
        }

        public Stream CreateReadStream(Stream stream)
        {
            StreamAdapter2 adapter = new StreamAdapter2(stream);
            object decoder;
            object result;
            try
            {
                decoder = null;
                // In Deflate mode the header is read right away, so an IOException from a bad
                // header surfaces here as an ArchiveException.
                if (Mode == ModeDeflate)
                {
                    decoder = new GzipInputStream(adapter);
                    ((GzipInputStream)decoder).ReadHeader();
                }
                else if (Mode == ModeStore)
                {
                    decoder = new RawStream(adapter);
                }
                else if (Mode == ModeNone2)
                {
                    decoder = new DecompressionInputStream(adapter);
                }
                // Only a DecompressionInputStream decoder receives the skip-header flag, through
                // SetFinishing.
                if (decoder as DecompressionInputStream != null)
                {
                    (decoder as DecompressionInputStream).SetFinishing(this.skipHeader);
                }
                result = new ReadStreamWrapper(decoder as DecompressionInputStream);
            }
            catch (IOException ex)
            {
                throw new ArchiveException((Exception)ex);
            }
            return result as Stream;
        }

        public Stream CreateWriteStream(Stream stream)
        {
            StreamAdapter2 adapter = new StreamAdapter2(stream);
            object encoder = null;
            if (Mode == ModeDeflate)
            {
                encoder = new GzipOutputStream(adapter);
            }
            else if (Mode == ModeStore)
            {
                encoder = new ZlibStream(adapter);
            }
            else if (Mode == ModeNone2)
            {
                encoder = new EncodingOutputStream(adapter);
            }
            // Only an EncodingOutputStream gets the skip-header flag and then the current level,
            // passed to FlushSegment and WriteValue in that order before any caller data.
            if (encoder as EncodingOutputStream != null)
            {
                (encoder as EncodingOutputStream).FlushSegment(this.skipHeader);
                ((EncodingOutputStream)encoder).WriteValue(levelHolder.Value);
            }
            object result = new WriteStreamWrapper(encoder as EncodingOutputStream);
            return (Stream)result;
        }

        /// <summary>
        /// Writes all of data through a fresh write stream into memory and returns the collected
        /// bytes; the wrapper stream is closed before ToArray is read.
        /// </summary>
        public byte[] Compress(byte[] data)
        {
            byte[] result;
            try
            {
                MemoryStream output = new MemoryStream();
                Stream stream = CreateWriteStream(output);
                stream.Write(data, 0, data.Length);
                stream.Close();
                // With skipHeader set, the MemoryStream is left open; either way ToArray returns
                // its contents, even after Close.
                if (!this.skipHeader)
                {
                    output.Close();
                }
                result = output.ToArray();
            }
            catch (IOException ex)
            {
                throw new ArchiveException((Exception)ex);
            }
            return result;
        }

        public byte[] Decompress(byte[] data)
        {
            byte[] result;
            try
            {
                MemoryStream input = new MemoryStream(data);
                Stream stream = CreateReadStream(input);
                // Reads in 2000-byte chunks into a growable ByteBuffer3 until Read returns 0; only
                // positive counts are appended.
                byte[] buffer = new byte[2000];
                ByteBuffer3 output = new ByteBuffer3();
                int count;
                while ((count = stream.Read(buffer, 0, buffer.Length)) != 0)
                {
                    if (count > 0)
                    {
                        output.AppendRange(buffer, 0, count);
                    }
                }
                stream.Close();
                if (!this.skipHeader)
                {
                    input.Close();
                }
                result = output.ToArray();
            }
            catch (IOException ex)
            {
                throw new ArchiveException((Exception)ex);
            }
            return result;
        }
    }

    /// <summary>
    /// Shared encoder state: the pending input range, an OutputBitBuffer holding produced bytes, a
    /// State field, and TotalBytes.
    /// </summary>
    internal abstract class DeflaterBase
    {
        internal const int StateIdle = 0;
        internal const int StateFlushing = 1;
        internal const int StateWriting = 2;
        internal const int StateDone = 3;
        internal const int MaxStoredLength = 65535;
        internal const short EndOfStream = -1;
        internal const int LengthCodeCount = 257;
        public const int BlockCount = 1000;

        internal byte[] InputBuffer;
        internal int Phase;
        internal int Step;
        internal byte[] InputData;
        internal int InputPos;
        internal int InputEnd;
        internal long TotalBytes;
        internal OutputBitBuffer writer;
        internal int State;
        internal bool Finished;
        internal int Checksum;

        public abstract int Process(byte[] buffer, int offset, int length);

        /// <summary>
        /// Needs writer already assigned; DeflateEncoder creates it before calling Reset.
        /// </summary>
        public virtual void Reset()
        {
            State = StateIdle;
            TotalBytes = 0L;
            writer.Reset();
            Phase = 1;
            Step = 1;
        }

        public long GetTotalBytes()
        {
            return TotalBytes;
        }

        public bool IsInputEmpty()
        {
            // True when all queued input has been consumed and writer holds no unread bytes.
            return InputPos == InputEnd && writer.IsEmpty();
        }

        public bool IsStreaming()
        {
            return State == StateWriting && writer.IsEmpty();
        }

        public bool IsIdle()
        {
            return State == StateIdle && writer.IsEmpty();
        }

        public int ReadBytes(byte[] buffer, int offset, int length)
        {
            // TotalBytes grows by the number of bytes handed out here.
            int count = writer.ReadOutput(buffer, offset, length);
            TotalBytes += count;
            return count;
        }

        /// <summary>
        /// Starting from an empty bit buffer, PutBits(0,3) and FlushBits give one zero byte, and
        /// the two 16-bit fields give 00 00 and FF FF (65535 is the 16-bit ones' complement of 0).
        /// Up to length of these five bytes are then copied out.
        /// </summary>
        public int WriteHeader(byte[] buffer, int offset, int length)
        {
            writer.PutBits(0, 3);
            writer.FlushBits();
            writer.PutBits(0, 16);
            writer.PutBits(65535, 16);
            return writer.ReadOutput(buffer, offset, length);
        }

        public void SetInput(byte[] data)
        {
            SetInputRange(data, 0, data.Length);
        }

        public void SetInputRange(byte[] data, int offset, int length)
        {
            // Only a reference is stored, so the caller must not change data until Process has
            // consumed it.
            InputData = data;
            InputPos = offset;
            InputEnd = offset + length;
        }

        public void BeginFlush()
        {
            State = StateFlushing;
        }

        public void MarkFinished()
        {
            State = StateDone;
        }

        internal int ReadByte()
        {
            int value;
            if (InputPos < InputEnd)
            {
                // Masking with 255 yields 0–255, so -1 can mark the end of input without
                // ambiguity.
                value = InputData[InputPos++] & 255;
            }
            else
            {
                value = -1;
            }
            return value;
        }

        protected DeflaterBase()
        {
        }

        internal sealed class StateHolder
        {
            internal int Level;
            internal ValueHolder Sink;

            internal StateHolder()
            {
            }
        }
    }

    internal sealed class DeflateEncoder : DeflaterBase, IEncoder, IDataListener
    {
        private int level;
        private IDataListener listener;
        private RsbItemAttributes.AttributeSlot encoderSlot;

        public DeflateEncoder(int level)
        {
            // The initial 16 is replaced by the constructor argument a few lines later.
            this.level = 16;
            encoderSlot.Value = null;
            listener = null;
            this.level = level;
            State = StateIdle;
            writer = new OutputBitBuffer();
            // writer must exist before Reset, which clears it.
            Reset();
        }

        public override int Process(byte[] buffer, int offset, int length)
        {
            int result;
            try
            {
                // The first call in StateIdle creates a ConfigLookup sized by length (4096 when
                // length ≤ 0), switches to StateDone and falls through. StateDone passes each
                // queued byte to L until ReadByte returns -1. StateFlushing, set by BeginFlush,
                // calls W and moves to StateWriting. Every path returns 0.
                switch (State)
                {
                    case StateIdle:
                        State = StateDone;
                        encoderSlot.Value = new ConfigLookup((StreamAdapter2)null, this.level, (IDataListener)this, length > 0 ? length : 4096);
                        goto case StateDone;
                    case StateDone:
                        if (!IsInputEmpty())
                        {
                            while (true)
                            {
                                int value = ReadByte();
                                if (value == -1)
                                {
                                    break;
                                }
                                encoderSlot.Value.L(value);
                            }
                        }
                        result = 0;
                        break;
                    case StateFlushing:
                        if (encoderSlot.Value == null)
                        {
                            encoderSlot.Value = new ConfigLookup((StreamAdapter2)null, this.level, (IDataListener)this, length > 0 ? length : 4096);
                        }
                        encoderSlot.Value.W();
                        State = StateWriting;
                        result = 0;
                        break;
                    default:
                        result = 0;
                        break;
                }
            }
            catch (Exception)
            {
                // Any exception, including one from ConfigLookup, becomes ArchiveException code
                // 104 without the original exception attached.
                throw new ArchiveException(104, "Error encoding data.");
            }
            return result;
        }

        public void SetListener(IDataListener listener)
        {
            this.listener = listener;
        }

        /// <summary>
        /// Receives produced bytes: they go to the listener if one is set, and TotalBytes counts
        /// them either way.
        /// </summary>
        public void WriteBytes(byte[] buffer, int offset, int length)
        {
            if (listener != null)
            {
                listener.WriteBytes(buffer, offset, length);
            }
            TotalBytes += length;
        }
    }

    internal sealed class OutputBitBuffer
    {
        public const int WindowSize = 33068;

        protected internal byte[] Window;
        internal int ReadIndex;
        internal int WriteIndex;
        internal int BitBuffer;
        internal int BitCount;
        internal int WindowLimit;

        public OutputBitBuffer()
        {
            Window = new byte[33068];
            // WindowLimit stays 20 bytes below the window length, which gives PutBits room for its
            // two-byte writes after checking only against the limit.
            WindowLimit = 33048;
        }

        public void Reset()
        {
            ReadIndex = 0;
            WriteIndex = 0;
            BitCount = 0;
        }

        public void AlgorithmFactory()
        {
            // Doubles the window and keeps the bytes already written, so 33068 becomes 66136 with
            // a limit of 66116.
            byte[] grown = new byte[Window.Length * 2];
            Array.Copy(Window, 0, grown, 0, Window.Length);
            Window = grown;
            WindowLimit = Window.Length - 20;
        }

        public void FlushBits()
        {
            if (WriteIndex == Window.Length)
            {
                this.AlgorithmFactory();
            }
            // Writes one byte for 1–8 pending bits and two bytes for 9–15, so the output ends on a
            // byte boundary with the unused high bits set to zero.
            if (BitCount > 0)
            {
                Window[WriteIndex++] = (byte)BitBuffer;
            }
            if (BitCount > 8)
            {
                Window[WriteIndex++] = (byte)(BitBuffer >> 8);
            }
            BitBuffer = 0;
            BitCount = 0;
        }

        public void PutBits(int bits, int count)
        {
            // New bits go above those already pending, least significant first. Example:
            // PutBits(5,3) then PutBits(1,2) gives BitBuffer 13 with BitCount 5.
            BitBuffer |= bits << BitCount;
            BitCount += count;
            // Once 16 bits are pending, the low two bytes are written low byte first and shifted
            // out; count must keep the total within a 32-bit int.
            if (BitCount >= 16)
            {
                if (WriteIndex > WindowLimit)
                {
                    this.AlgorithmFactory();
                }
                Window[WriteIndex++] = (byte)BitBuffer;
                Window[WriteIndex++] = (byte)(BitBuffer >> 8);
                BitBuffer >>= 16;
                BitCount -= 16;
            }
        }

        public bool IsEmpty()
        {
            return WriteIndex == 0;
        }

        public int ReadOutput(byte[] buffer, int offset, int length)
        {
            // One full pending byte is moved into the window before copying, so at most 7 bits
            // stay behind in BitBuffer.
            if (BitCount >= 8)
            {
                Window[WriteIndex++] = (byte)BitBuffer;
                BitBuffer >>= 8;
                BitCount -= 8;
            }
            length = Math.Min(length, WriteIndex - ReadIndex);
            Array.Copy(Window, ReadIndex, buffer, offset, length);
            ReadIndex += length;
            // When everything written has been read, both indices return to 0, so the window is
            // reused from the start and IsEmpty reports true.
            if (ReadIndex == WriteIndex)
            {
                ReadIndex = WriteIndex = 0;
            }
            return length;
        }
    }
}
