/*
 * Holds the write and read sides of an archive codec. On the write side, CompressionStream2 feeds
 * caller data in slices to a CompressionStream, optionally XOR-encrypts each produced chunk with a
 * ZipCipher and hands it to an IOutputSink. PpmdCompressor writes a two-byte parameter header and
 * encoded blocks through a BitBuffer, which packs bit fields low bit first into a growable byte
 * array. On the read side, StreamFooterBase pulls raw bytes from a base ArchiveStream into an
 * InflaterBase, keeps an optional CRC-32 of the output and can read footer bytes that follow the
 * compressed data. InflaterBase is a resumable deflate decoder whose state fields let it stop when
 * input runs dry and continue later; Deflate64Inflater and StreamingInflater change its tables,
 * window or block decoding, and DynamicHeaderReader decodes dynamic block headers.
 */
namespace App.Metadata
{
    /// <summary>
    /// Fields passed to WriteBits are packed low bit first into an int accumulator and spilled two
    /// bytes at a time into Bytes, and Read hands the spilled bytes out from readPos up to
    /// writePos.
    /// </summary>
    internal sealed class BitBuffer
    {
        protected internal byte[] Bytes;
        internal int readPos;
        internal int writePos;
        /// <summary>
        /// Holds bits not yet spilled; only the lowest bitCount bits are valid, and the next field
        /// is ORed in directly above them.
        /// </summary>
        internal int bitAccumulator;
        internal int bitCount;
        /// <summary>
        /// WriteBits grows Bytes once writePos passes this value; Grow keeps it 20 below the array
        /// length, so the two bytes a spill writes always fit.
        /// </summary>
        internal int flushThreshold;

        public BitBuffer()
        {
            this.Bytes = new byte[33068];
            this.flushThreshold = 33048;
        }

        public void Reset()
        {
            readPos = 0;
            this.writePos = 0;
            this.bitCount = 0;
        }

        /// <summary>
        /// Doubles the array and keeps every existing byte, e.g. 33068 becomes 66136 with a new
        /// threshold of 66116.
        /// </summary>
        public void Grow()
        {
            byte[] larger = new byte[this.Bytes.Length * 2];
            ArrayUtility.Copy(this.Bytes, 0, larger, 0, this.Bytes.Length);
            this.Bytes = larger;
            this.flushThreshold = this.Bytes.Length - 20;
        }

        /// <summary>
        /// Writes out the pending partial bits so the next field starts on a byte boundary: one
        /// byte for 1 to 8 pending bits, two for 9 to 15, e.g. 11 pending bits give the low 8 bits
        /// and then a byte holding the other 3.
        /// </summary>
        public void FlushBits()
        {
            if (this.writePos == this.Bytes.Length)
            {
                this.Grow();
            }

            if (this.bitCount > 0)
            {
                this.Bytes[this.writePos++] = (byte)this.bitAccumulator;
            }

            if (this.bitCount > 8)
            {
                this.Bytes[this.writePos++] = (byte)(this.bitAccumulator >> 8);
            }

            this.bitAccumulator = 0;
            this.bitCount = 0;
        }

        /// <summary>
        /// Appends the low count bits of value above the pending ones. value must have no bits set
        /// at or above count, since those would be ORed into positions later fields use. With count
        /// at most 16, the accumulator stays within 31 bits, because at most 15 bits are pending on
        /// entry. Example: 5 with count 3, then 0x1FFF with count 13, gives 0xFFFD with 16 bits
        /// pending, written as 0xFD then 0xFF.
        /// </summary>
        public void WriteBits(int value, int count)
        {
            this.bitAccumulator |= value << this.bitCount;
            this.bitCount += count;
            // Spills exactly 16 bits, low byte first, and keeps any bits beyond them in the
            // accumulator.
            if (this.bitCount >= 16)
            {
                if (this.writePos > this.flushThreshold)
                {
                    this.Grow();
                }

                this.Bytes[this.writePos++] = (byte)this.bitAccumulator;
                this.Bytes[this.writePos++] = (byte)(this.bitAccumulator >> 8);
                this.bitAccumulator >>= 16;
                this.bitCount -= 16;
            }
        }

        /// <summary>
        /// Counts only bytes already spilled; bits still in the accumulator do not make it false.
        /// </summary>
        public bool IsEmpty()
        {
            return this.writePos == 0;
        }

        public int Read(byte[] buffer, int offset, int count)
        {
            // Moves one whole pending byte out of the accumulator first so a reader gets it
            // without FlushBits; fewer than 8 leftover bits stay behind.
            if (this.bitCount >= 8)
            {
                this.Bytes[this.writePos++] = (byte)this.bitAccumulator;
                this.bitAccumulator >>= 8;
                this.bitCount -= 8;
            }

            count = System.Math.Min(count, this.writePos - readPos);
            ArrayUtility.Copy(this.Bytes, readPos, buffer, offset, count);
            readPos += count;
            // Once the reader has caught up, both positions go back to 0, so the array is reused
            // from the start instead of growing.
            if (readPos == this.writePos)
            {
                readPos = this.writePos = 0;
            }

            return count;
        }
    }

    /// <summary>
    /// Drives a CompressionStream as a push-style writer. Every produced chunk goes through
    /// Encrypt, which encrypts it when a cipher is set and writes it to sink. Finish drains the
    /// compressor and writes its last output, and Close only commits the sink.
    /// </summary>
    internal class CompressionStream2
    {
        protected internal ZipCipher cipher = null;
        private byte[] buffer = null;
        protected internal CompressionStream compressor = null;
        protected internal IOutputSink sink = null;

        public CompressionStream2(IOutputSink sink, CompressionStream compressor)
        {
            this.sink = sink;
            // Holds one chunk of compressor output at a time. Each ProcessBuffer and
            // CompressWithHeader call writes into it from offset 0, so every chunk is passed to
            // Encrypt before the next one is produced.
            buffer = new byte[4096];
            this.compressor = compressor;
        }

        /// <summary>
        /// Changes the level only when the compressor is a DeflateCompressor; for any other
        /// compressor the call does nothing.
        /// </summary>
        public void WriteMarker(int level)
        {
            DeflateCompressor deflate = compressor as DeflateCompressor;
            if (deflate != null)
            {
                deflate.SetCompressionLevel(level);
            }
        }

        /// <summary>
        /// Pulls up to 4096 bytes of output and forwards them; the returned count lets callers tell
        /// a stall (0) from progress.
        /// </summary>
        private int CompressChunk()
        {
            int count = compressor.ProcessBuffer(buffer, 0, buffer.Length);
            this.Encrypt(buffer, count);
            return count;
        }

        public void Encrypt(byte[] data, int length)
        {
            if (this.cipher != null)
            {
                for (int i = 0; i < length; i++)
                {
                    // The key byte is taken before the keys advance, and the keys advance on the
                    // plaintext byte, so data[i] has to be read before it is overwritten.
                    byte encrypted = (byte)(data[i] ^ this.cipher.GetKeyByte());
                    this.cipher.UpdateKeys(data[i]);
                    data[i] = encrypted;
                }
            }

            if (length > 0)
            {
                sink.WriteBuffer(data, 0, length);
            }
        }

        /// <summary>
        /// Feeds input in slices of at most 1000 bytes and pumps the compressor until each slice is
        /// consumed, e.g. 2500 bytes go in as 1000, 1000 and 500.
        /// </summary>
        public virtual void Write(byte[] data, int offset, int count)
        {
            while (count > 0)
            {
                int chunk = count < 1000 ? count : 1000;
                compressor.SetInput(data, offset, chunk);
                while (!compressor.IsInputExhausted())
                {
                    // A pump that yields no output while input is still waiting stops the loop
                    // with an IOException instead of letting it spin.
                    if (this.CompressChunk() <= 0 && !compressor.IsInputExhausted())
                    {
                        throw new System.IO.IOException("Failed to deflate input.");
                    }
                }

                offset += chunk;
                count -= chunk;
            }
        }

        /// <summary>
        /// This loop ends only when IsFlushComplete returns true; unlike Finish, it has no stall
        /// check.
        /// </summary>
        public virtual void Flush()
        {
            compressor.MarkStarted();
            while (!compressor.IsFlushComplete())
            {
                this.CompressChunk();
            }

            sink.Reset();
        }

        /// <summary>
        /// A pump that yields nothing before IsReady turns true raises ArchiveException 199;
        /// afterwards whatever CompressWithHeader returns is written as the last chunk.
        /// </summary>
        public virtual void Finish()
        {
            compressor.MarkFinished();
            while (!compressor.IsReady())
            {
                if (this.CompressChunk() <= 0 && !compressor.IsReady())
                {
                    throw new ArchiveException(199, "Unable to deflate all input.");
                }
            }

            int count = compressor.CompressWithHeader(buffer, 0, buffer.Length);
            if (count > 0)
            {
                this.Encrypt(buffer, count);
            }

            sink.Reset();
        }

        public virtual void Close()
        {
            sink.Commit();
        }

        /// <summary>
        /// Writes the low 16 bits as two bytes through sink.SetLevel, low byte first; higher bits
        /// are ignored.
        /// </summary>
        protected internal void WriteUInt16(int value)
        {
            sink.SetLevel((byte)value);
            sink.SetLevel((byte)(value >> 8));
        }

        /// <summary>
        /// Little-endian 32-bit write: 0x12345678 goes out as 78 56 34 12. WriteUInt64 uses the
        /// same order, writing the low 32 bits first.
        /// </summary>
        protected internal void WriteUInt32(int value)
        {
            this.WriteUInt16(value);
            this.WriteUInt16(value >> 16);
        }

        protected internal void WriteUInt64(long value)
        {
            this.WriteUInt32((int)value);
            this.WriteUInt32((int)(value >> 32));
        }
    }

    /// <summary>
    /// Emits its output through the Codec bit buffer from the base class. ProcessBuffer moves
    /// through Phase values and copies encoded bytes to the caller with CompressInto.
    /// </summary>
    internal sealed class PpmdCompressor : CompressionStream
    {
        private PpmdModel model;
        private bool encoding = false;
        private int order = 16;
        private int memorySize = 64;

        public PpmdCompressor(int order, int memorySize)
        {
            this.order = order;
            this.memorySize = memorySize;
            // Phase 0 means the header has not been written yet.
            Codec = new BitBuffer();
            this.Phase = 0;
            TotalBytes = 0L;
            WorkBuffer = new byte[65535];
            StateFlag = 0;
            Mode = 0;
            this.ResetState();
        }

        /// <summary>
        /// Phase 0 writes the header, allocates the model and falls straight into phase 3 in the
        /// same call. Phase 3 encodes a block and moves to phase 2 when EncodeBlock returns 1.
        /// Phase 1 encodes one block and moves to phase 2. Any other phase returns 0. Every
        /// exception inside, including the 153 allocation error, reaches the caller as
        /// ArchiveException 101.
        /// </summary>
        public override int ProcessBuffer(byte[] buffer, int offset, int count)
        {
            int header;
            PpmdModel.RangeEncoder encoder;
            int written;
            try
            {
                if (this.Phase == 0)
                {
                    // Puts order - 1 in the low 4 bits and memorySize - 1 from bit 4 up, since
                    // shift binds tighter than |. With order 16 and memorySize 64 this is 15 |
                    // 1008 = 1023, written as 0xFF and then 0x03. An order above 16 would overlap
                    // the memory field.
                    header = 65535 & (order - 1 | this.memorySize - 1 << 4);
                    Codec.WriteBits(header & 255, 8);
                    Codec.WriteBits(header >> 8 & 255, 8);
                    model = new PpmdModel(order, this.memorySize);
                    if (!model.Allocate(0L))
                    {
                        throw new ArchiveException(153, "Memory allocation for PPMd failed!");
                    }

                    this.Phase = 3;
                }

                if (this.Phase == 3)
                {
                    this.encoding = true;
                    encoder = new PpmdModel.RangeEncoder(this);
                    int result = model.EncodeBlock(encoder, Codec);
                    written = this.CompressInto(buffer, offset, count);
                    if (result == 1)
                    {
                        this.Phase = 2;
                    }

                    return written;
                }

                if (this.Phase == 1)
                {
                    // The header is written here only when no phase-3 encoding has run, which is
                    // what the encoding flag records.
                    if (!this.encoding)
                    {
                        header = 65535 & (order - 1 | this.memorySize - 1 << 4);
                        Codec.WriteBits(header & 255, 8);
                        Codec.WriteBits(header >> 8 & 255, 8);
                    }

                    if (model == null)
                    {
                        model = new PpmdModel(order, this.memorySize);
                        if (!model.Allocate(0L))
                        {
                            throw new ArchiveException(153, "Memory allocation for PPMd failed!");
                        }
                    }

                    // Unlike the encoder in phase 3, this one is built without the compressor, and
                    // the phase becomes 2 whatever EncodeBlock returns.
                    encoder = new PpmdModel.RangeEncoder();
                    model.EncodeBlock(encoder, Codec);
                    written = this.CompressInto(buffer, offset, count);
                    this.Phase = 2;
                    this.encoding = false;
                    return written;
                }
            }
            catch (System.Exception)
            {
                throw new ArchiveException(101, "Error encoding data.");
            }

            return 0;
        }
    }

    /// <summary>
    /// Inflates data read from baseStream, keeps a CRC-32 of the output when asked, and lets
    /// subclasses read the bytes after the compressed data through ReadFooter and OnEndOfData.
    /// </summary>
    internal class StreamFooterBase : ArchiveStream, EntryStream
    {
        protected internal bool closed;
        protected internal InflaterBase inflater;
        protected internal byte[] inputBuffer;
        protected internal int bytesLastRead;
        protected internal ArchiveStream baseStream;
        /// <summary>
        /// Counts raw bytes taken from baseStream, including footer bytes, not inflated output.
        /// </summary>
        protected internal long totalRead = 0L;
        protected internal IChecksumProvider checksum = null;
        /// <summary>
        /// A value of 0 skips the CRC check in Close, even when checksum is set.
        /// </summary>
        internal int expectedCrc = 0;
        private byte[] singleByte = new byte[1];
        protected internal bool leaveBaseOpen = false;

        public StreamFooterBase(ArchiveStream source, InflaterBase inflater, int bufferSize, int crc, bool verifyChecksum)
        {
            baseStream = source;
            this.inflater = inflater;
            bytesLastRead = 0;
            inputBuffer = new byte[bufferSize];
            if (verifyChecksum)
            {
                checksum = new Crc32();
                this.expectedCrc = crc;
            }

            this.closed = false;
        }

        /// <summary>
        /// Reports 1 while the inflater is unfinished and 0 afterwards; it is not a byte count.
        /// </summary>
        public override int Available()
        {
            if (this.closed)
            {
                throw new System.IO.IOException("Input stream was already closed.");
            }

            return inflater.IsFinished() ? 0 : 1;
        }

        /// <summary>
        /// The CRC is checked first, so a mismatch throws ArchiveException 127 and leaves the
        /// stream marked open.
        /// </summary>
        public override void Close()
        {
            if (!this.closed)
            {
                if (this.expectedCrc != 0 && checksum != null)
                {
                    // Casting through uint makes a negative stored CRC compare as its unsigned
                    // value, e.g. -1 as 4294967295, against the long from GetChecksum.
                    if ((long)(uint)this.expectedCrc != checksum.GetChecksum())
                    {
                        throw new ArchiveException(127, "The CRC checksum is incorrect.");
                    }
                }

                if (inflater.IsFinished())
                {
                    this.OnEndOfData();
                }

                // Despite its name, the flag asks for the base stream to be closed with this one.
                if (leaveBaseOpen)
                {
                    baseStream.Close();
                }

                this.closed = true;
            }
        }

        /// <summary>
        /// A negative read count means the base stream has ended. It goes to OnUnexpectedEnd, which
        /// throws code 150 in InflaterBase and marks the end in StreamingInflater.
        /// </summary>
        protected internal int FillInputBuffer()
        {
            bytesLastRead = baseStream.Read(inputBuffer, 0, inputBuffer.Length);
            totalRead += bytesLastRead;
            if (bytesLastRead < 0)
            {
                inflater.OnUnexpectedEnd();
            }
            else
            {
                inflater.SetInput(inputBuffer, 0, bytesLastRead);
            }

            return bytesLastRead;
        }

        public override int ReadByte()
        {
            int read = this.Read(singleByte, 0, 1);
            return read > 0 ? singleByte[0] & 255 : -1;
        }

        /// <summary>
        /// For a positive count, returns at least 1 byte or -1 once the inflater is finished, and
        /// never 0.
        /// </summary>
        public override int Read(byte[] buffer, int offset, int count)
        {
            if (this.closed)
            {
                throw new System.IO.IOException("Input stream was already closed.");
            }

            if (!(offset >= 0 && !(offset + count > buffer.Length)))
            {
                throw new System.Exception("Array index out of bounds.");
            }

            while (true)
            {
                int read = inflater.Inflate(buffer, offset, count);
                if (checksum != null)
                {
                    checksum.Append(buffer, offset, read);
                }

                if (read > 0)
                {
                    return read;
                }

                if (inflater.IsFinished())
                {
                    return -1;
                }

                // Input is refilled only when the bit input is at its end; a stall with input
                // still buffered throws ArchiveException 199 instead.
                if (!inflater.HasBufferedInput())
                {
                    throw new ArchiveException(199, "Internal error.");
                }

                this.FillInputBuffer();
            }
        }

        /// <summary>
        /// Example: skipping 2500 bytes with 1800 left reads 1000 and then 800; Read then returns
        /// -1, and the result is 1800. A count of 0 reaches Inflate as 0 and throws
        /// ArchiveException 199.
        /// </summary>
        public override long Skip(long count)
        {
            byte[] buffer = new byte[1000];
            long requested = count;
            int read;
            while ((read = this.Read(buffer, 0, (int)(count > 1000L ? 1000L : count))) > 0)
            {
                count -= read;
                if (count == 0L)
                {
                    return requested;
                }
            }

            return requested - count;
        }

        public long GetTotalRead()
        {
            return totalRead;
        }

        /// <summary>
        /// data[offset] becomes the least significant byte: bytes 0x01 0x02 give 0x0201 = 513. With
        /// more than 4 bytes, the highest ones are shifted out of the int.
        /// </summary>
        protected internal int ReadBigEndian(byte[] data, int offset, int length)
        {
            int value = 0;
            for (int i = length - 1; i >= 0; i--)
            {
                value = (value << 8) + (data[offset + i] & 255);
            }

            return value;
        }

        protected internal virtual void OnEndOfData()
        {
        }

        /// <summary>
        /// Returns exactly length bytes: first what the bit input still holds after aligning to a
        /// byte, then the rest read one at a time from baseStream. Example: a 16-byte footer with
        /// 10 bytes buffered takes 10 from the inflater and 6 from the base stream; a short or
        /// failing read throws code 127.
        /// </summary>
        protected internal byte[] ReadFooter(int length)
        {
            byte[] footer = new byte[length];
            byte[] buffered = inflater.ReadAlignedBytes(length);
            ArrayUtility.Copy(buffered, 0, footer, 0, buffered.Length);
            if (buffered.Length < length)
            {
                try
                {
                    for (int i = buffered.Length; i < length; i++)
                    {
                        int value = baseStream.ReadByte();
                        totalRead++;
                        if (value == -1)
                        {
                            throw new ArchiveException(127, "The footer is truncated or absent.");
                        }

                        footer[i] = (byte)value;
                    }
                }
                catch (System.IO.IOException)
                {
                    throw new ArchiveException(127, "The footer is truncated or absent.");
                }
            }

            return footer;
        }
    }

    /// <summary>
    /// Resumable deflate decoder. state holds the block phase (0 header, 1 and 2 stored length and
    /// its complement, 3 stored copy, 6 dynamic header, 8 Huffman data, 7 done), and subState holds
    /// the step inside Huffman data. Decoding can therefore stop whenever BitInput runs dry and
    /// continue after SetInput; decoded bytes collect in window until Inflate copies them out.
    /// </summary>
    internal class InflaterBase
    {
        protected internal int state;
        internal int subState;
        protected internal BitInput bits;
        protected internal SlidingWindow window;
        protected internal int inputCount;
        protected internal int outputCount;
        private DynamicHeaderReader headerReader;
        private HuffmanTable literalTree;
        private HuffmanTable distanceTree;

        /// <summary>
        /// Virtual so Deflate64Inflater can supply its own tables; since the base constructor calls
        /// it, the override is used there too.
        /// </summary>
        protected internal virtual void InitTables()
        {
            int[] lengthBase =
            {
                3, 4, 5, 6, 7, 8, 9, 10, 11, 13, 15, 17, 19, 23, 27, 31,
                35, 43, 51, 59, 67, 83, 99, 115, 131, 163, 195, 227, 258
            };
            int[] lengthExtraBits =
            {
                0, 0, 0, 0, 0, 0, 0, 0, 1, 1, 1, 1, 2, 2, 2, 2,
                3, 3, 3, 3, 4, 4, 4, 4, 5, 5, 5, 5, 0
            };
            int[] distanceBase =
            {
                1, 2, 3, 4, 5, 7, 9, 13, 17, 25, 33, 49, 65, 97, 129, 193,
                257, 385, 513, 769, 1025, 1537, 2049, 3073, 4097, 6145, 8193, 12289, 16385, 24577
            };
            int[] distanceExtraBits =
            {
                0, 0, 0, 0, 1, 1, 2, 2, 3, 3, 4, 4, 5, 5, 6, 6,
                7, 7, 8, 8, 9, 9, 10, 10, 11, 11, 12, 12, 13, 13
            };
            System.Array.Copy(lengthBase, LengthBase, lengthBase.Length);
            System.Array.Copy(lengthExtraBits, LengthExtraBits, lengthExtraBits.Length);
            System.Array.Copy(distanceBase, DistanceBase, distanceBase.Length);
            System.Array.Copy(distanceExtraBits, DistanceExtraBits, distanceExtraBits.Length);
        }

        /// <summary>
        /// The extra-bit count is kept in a field so a stalled read resumes at the same step.
        /// </summary>
        internal int pendingExtraBits = 0;
        internal int copyLength = 0;
        internal int copyDistance = 0;
        internal int storedLength = 0;
        /// <summary>
        /// Set from the final-block bit and checked at the next header, so decoding stops instead
        /// of reading another block.
        /// </summary>
        private bool lastBlock = false;
        public InflaterBase()
        {
            this.InitTables();
            inputCount = 0;
            outputCount = 0;
            bits = new BitInput();
            // The largest table distance is 24577 + 8191 = 32768, which this window covers.
            window = new SlidingWindow(32768);
            state = 0;
        }

        public bool IsFinished()
        {
            return state == 7 && window.GetPendingCount() == 0;
        }

        /// <summary>
        /// Read refills the input only when this returns true.
        /// </summary>
        public bool HasBufferedInput()
        {
            return bits.IsAtEnd();
        }

        /// <summary>
        /// Decodes symbols while at least 258 bytes, the longest match, are free. Returns false
        /// when bits run out mid-symbol, with subState marking where to resume, and true when it
        /// stops for space or at the end of the block.
        /// </summary>
        private bool DecodeHuffman()
        {
            int symbol;
            int extra;
            int free = window.GetFreeSpace();
            while (free >= 258)
            {
                if (subState == 10)
                {
                    // Symbols 0..255 have no bits above the low 8 and are literals; -1 means too
                    // few bits, 256 ends the block, and 257 and up are lengths.
                    while (((symbol = literalTree.DecodeSymbol(bits)) & -256) == 0)
                    {
                        window.WriteByte(symbol);
                        if ((free = free - 1) < 258)
                        {
                            return true;
                        }
                    }

                    if (symbol == -1)
                    {
                        return false;
                    }

                    if (symbol == 256)
                    {
                        state = 0;
                        return true;
                    }

                    // Example: symbol 265 gives index 8, base 11 with 1 extra bit, so a length of
                    // 11 or 12.
                    copyLength = LengthBase[symbol - 257];
                    pendingExtraBits = LengthExtraBits[symbol - 257];
                    subState = 11;
                }

                if (subState == 11)
                {
                    if (pendingExtraBits > 0)
                    {
                        // A negative result means too few bits are buffered; nothing is consumed,
                        // and this step runs again on the next call.
                        extra = bits.PeekBits(pendingExtraBits);
                        if (extra < 0)
                        {
                            return false;
                        }

                        copyLength += extra;
                        bits.DropBits(pendingExtraBits);
                    }

                    subState = 12;
                }

                if (subState == 12)
                {
                    symbol = distanceTree.DecodeSymbol(bits);
                    if (symbol == -1)
                    {
                        return false;
                    }

                    // Example: distance symbol 4 has base 5 with 1 extra bit, so a distance of 5
                    // or 6.
                    this.copyDistance = DistanceBase[symbol];
                    pendingExtraBits = DistanceExtraBits[symbol];
                    subState = 13;
                }

                if (subState == 13)
                {
                    // The match is copied only when it fits whole. Otherwise the call returns with
                    // subState 13 and the distance extra bits unread, and resumes once output has
                    // been drained.
                    if (copyLength > free)
                    {
                        return true;
                    }

                    if (pendingExtraBits > 0)
                    {
                        extra = bits.PeekBits(pendingExtraBits);
                        if (extra < 0)
                        {
                            return false;
                        }

                        this.copyDistance += extra;
                        bits.DropBits(pendingExtraBits);
                    }

                    window.CopyMatch(copyLength, this.copyDistance);
                    free -= copyLength;
                    subState = 10;
                }
            }

            return true;
        }

        /// <summary>
        /// Moves the block state machine forward. Returns true when more can be decoded right away,
        /// and false when it needs input or is done. Any exception, including the unknown-type and
        /// bad-length errors, leaves as ArchiveException 101 with the generic message.
        /// </summary>
        protected internal virtual bool DecodeBlocks()
        {
            try
            {
                if (state == 7)
                {
                    return false;
                }

                if (state == 0)
                {
                    if (lastBlock)
                    {
                        state = 7;
                        return false;
                    }

                    int header = bits.ReadBits(3);
                    if (header == -1)
                    {
                        return false;
                    }

                    // The low bit flags the final block, and the next two bits give the type: 0
                    // stored, 1 fixed codes, 2 dynamic codes; 3 is rejected.
                    lastBlock = (header & 1) == 1;
                    switch (header >> 1)
                    {
                        case 0:
                            // Stored data starts on a byte boundary, so the rest of the current
                            // byte is dropped.
                            bits.AlignToByte();
                            state = 1;
                            break;
                        case 1:
                            literalTree = HuffmanTable.CreateFixedLiteralTree();
                            distanceTree = HuffmanTable.CreateFixedDistanceTree();
                            subState = 10;
                            state = 8;
                            break;
                        case 2:
                            state = 6;
                            headerReader = new DynamicHeaderReader();
                            break;
                        default:
                            throw new ArchiveException(101, "Unknown block type.");
                    }

                    return true;
                }

                if (state == 1)
                {
                    this.storedLength = bits.ReadBits(16);
                    if (this.storedLength == -1)
                    {
                        return false;
                    }

                    state = 2;
                }

                if (state == 2)
                {
                    int complement = bits.ReadBits(16);
                    if (complement == -1)
                    {
                        return false;
                    }

                    // Example: a length of 5 (0x0005) needs a complement of 0xFFFA.
                    if (complement != (this.storedLength ^ 65535))
                    {
                        throw new ArchiveException(101, "Bad length.");
                    }

                    state = 3;
                }

                if (state == 3)
                {
                    // Copies as many stored bytes as input and window space allow; the call keeps
                    // returning true only while input remains.
                    int copied = window.FillFrom(bits, this.storedLength);
                    this.storedLength -= copied;
                    if (this.storedLength == 0)
                    {
                        state = 0;
                        return true;
                    }

                    return !bits.IsAtEnd();
                }

                if (state == 6)
                {
                    if (!headerReader.ReadHeader(bits))
                    {
                        return false;
                    }

                    literalTree = headerReader.CreateLiteralTree();
                    distanceTree = headerReader.CreateDistanceTree();
                    state = 8;
                    subState = 10;
                }

                if (state == 8)
                {
                    return this.DecodeHuffman();
                }

                throw new ArchiveException(199, "End of case statement!");
            }
            catch (System.Exception)
            {
                throw new ArchiveException(101, "Error decoding compressed data.");
            }
        }

        public void SetInput(byte[] data, int offset, int count)
        {
            bits.SetInput(data, offset, count);
            inputCount += count;
        }

        /// <summary>
        /// Alternates between copying window output and decoding more, and returns the total
        /// copied; this is 0 when input is needed before anything can be produced.
        /// </summary>
        public int Inflate(byte[] buffer, int offset, int count)
        {
            if (count <= 0)
            {
                throw new ArchiveException(199, "Can't inflate <= 0 bytes of input!");
            }

            int total = 0;
            do
            {
                int copied = window.CopyOut(buffer, offset, count);
                offset += copied;
                total += copied;
                outputCount += copied;
                count -= copied;
                if (count == 0)
                {
                    return total;
                }
            }
            while (this.DecodeBlocks() || window.GetPendingCount() > 0);
            return total;
        }

        /// <summary>
        /// The value is a byte count from the bit input, which ReadAlignedBytes uses as its cap.
        /// </summary>
        public int GetAvailableBitCount()
        {
            return bits.BytesRemaining();
        }

        /// <summary>
        /// The result is shorter than length when fewer bytes are buffered; ReadFooter reads the
        /// rest from the base stream.
        /// </summary>
        public byte[] ReadAlignedBytes(int length)
        {
            if (length > this.GetAvailableBitCount())
            {
                length = this.GetAvailableBitCount();
            }

            byte[] data = new byte[length];
            bits.AlignToByte();
            bits.ReadBytes(data, 0, data.Length);
            return data;
        }

        public virtual void OnUnexpectedEnd()
        {
            throw new ArchiveException(150, "Deflated stream ends early.");
        }

        /// <summary>
        /// Each inflater holds its own tables, and its InitTables call fills them.
        /// </summary>
        protected internal int[] LengthBase = new int[29];
        protected internal int[] LengthExtraBits = new int[29];
        protected internal int[] DistanceBase = new int[32];
        protected internal int[] DistanceExtraBits = new int[32];
    }

    /// <summary>
    /// Uses a 64 KiB window, and tables where length symbol 285 takes 16 extra bits and distance
    /// symbols 30 and 31 reach 65536.
    /// </summary>
    internal sealed class Deflate64Inflater : InflaterBase
    {
        /// <summary>
        /// The base constructor has already run with the overriding InitTables; this repeats the
        /// setup and replaces the 32 KiB window with a 65536-byte one.
        /// </summary>
        public Deflate64Inflater()
        {
            this.InitTables();
            inputCount = 0;
            outputCount = 0;
            bits = new BitInput();
            window = new SlidingWindow(65536);
            state = 0;
        }

        protected internal override void InitTables()
        {
            // Index 28 (symbol 285) has base 3 with 16 extra bits, giving lengths 3 to 65538.
            int[] lengthBase =
            {
                3, 4, 5, 6, 7, 8, 9, 10, 11, 13, 15, 17, 19, 23, 27, 31,
                35, 43, 51, 59, 67, 83, 99, 115, 131, 163, 195, 227, 3
            };
            int[] lengthExtraBits =
            {
                0, 0, 0, 0, 0, 0, 0, 0, 1, 1, 1, 1, 2, 2, 2, 2,
                3, 3, 3, 3, 4, 4, 4, 4, 5, 5, 5, 5, 16
            };
            // The last two codes start at 32769 and 49153 with 14 extra bits, so the largest
            // distance is 49153 + 16383 = 65536.
            int[] distanceBase =
            {
                1, 2, 3, 4, 5, 7, 9, 13, 17, 25, 33, 49, 65, 97, 129, 193,
                257, 385, 513, 769, 1025, 1537, 2049, 3073, 4097, 6145, 8193, 12289, 16385, 24577, 32769, 49153
            };
            int[] distanceExtraBits =
            {
                0, 0, 0, 0, 1, 1, 2, 2, 3, 3, 4, 4, 5, 5, 6, 6,
                7, 7, 8, 8, 9, 9, 10, 10, 11, 11, 12, 12, 13, 13, 14, 14
            };
            System.Array.Copy(lengthBase, LengthBase, lengthBase.Length);
            System.Array.Copy(lengthExtraBits, LengthExtraBits, lengthExtraBits.Length);
            System.Array.Copy(distanceBase, DistanceBase, distanceBase.Length);
            System.Array.Copy(distanceExtraBits, DistanceExtraBits, distanceExtraBits.Length);
        }
    }

    /// <summary>
    /// Instead of parsing deflate blocks, it pulls decoded bytes one at a time from a
    /// ChecksumStream over an InputReaderStream, and reuses the base window and Inflate.
    /// </summary>
    internal sealed class StreamingInflater : InflaterBase
    {
        private ChecksumStream decoder = null;
        private TolerantBlockStream source = null;
        private InputReaderStream inputReader = null;

        public StreamingInflater()
        {
        }

        protected internal override bool DecodeBlocks()
        {
            try
            {
                switch (state)
                {
                    case 0:
                        // Until at least one input byte is buffered, this returns false so that
                        // more input is fetched.
                        if (bits.BytesRemaining() < 1)
                        {
                            return false;
                        }

                        // source is captured here, so SetSource has to be called before the first
                        // decode.
                        inputReader = new InputReaderStream(bits, source);
                        this.decoder = new ChecksumStream(inputReader);
                        this.decoder.Initialize();
                        state = 1;
                        break;
                    case 1:
                        break;
                    // OnUnexpectedEnd sets state 14; returning true lets Inflate drain the window
                    // once more.
                    case 14:
                        state = 7;
                        return true;
                    case 7:
                        return false;
                    default:
                        throw new ArchiveException(199, "End of case statement!");
                }

                // Fills the window until it is full and then returns false; Inflate continues only
                // while output is pending.
                while (window.GetFreeSpace() > 0)
                {
                    int value = this.decoder.ReadByte();
                    if (value == -1)
                    {
                        state = 7;
                        return true;
                    }

                    window.WriteByte(value);
                }

                return false;
            }
            catch (ArchiveException ex)
            {
                // Code 130 returns false with the state unchanged, so the next call carries on
                // reading from the same decoder.
                if (ex.GetErrorCode() == 130)
                {
                    return false;
                }

                throw;
            }
            catch (System.Exception)
            {
                // Non-archive exceptions become code 104; other archive errors keep their code.
                throw new ArchiveException(104, "Error decoding compressed data.");
            }
        }

        public override void OnUnexpectedEnd()
        {
            state = 14;
        }

        public void SetSource(TolerantBlockStream source)
        {
            this.source = source;
        }
    }

    /// <summary>
    /// Reads the header of a dynamic block in steps: the counts, the code-length code lengths, then
    /// every literal and distance length. state, lengthIndex and decodeState record progress, so a
    /// call that runs out of bits returns false and the next call resumes.
    /// </summary>
    internal sealed class DynamicHeaderReader
    {
        private int literalCount;
        private int distanceCount;
        private byte[] literalLengths;
        private byte[] distanceLengths;
        private byte[] allLengths;
        private byte[] codeLengthLengths;
        private HuffmanTable codeLengthTree;
        internal int lengthIndex;
        internal int symbol;
        internal int state;
        internal int decodeState;
        internal int codeLengthCount;
        public int[] GetCodeLengthOrder()
        {
            int[] order =
            {
                16,
                17,
                18,
                0,
                8,
                7,
                9,
                6,
                10,
                5,
                11,
                4,
                12,
                3,
                13,
                2,
                14,
                1,
                15
            };
            return order;
        }

        internal byte spare = 0;
        /// <summary>
        /// Shared by all instances and reassigned with the same order by each constructor;
        /// ReadHeader gives the i-th 3-bit value to symbol CodeLengthOrder[i], e.g. the first to 16
        /// and the fourth to 0.
        /// </summary>
        private static int[] CodeLengthOrder = new int[19];
        public DynamicHeaderReader()
        {
            CodeLengthOrder = this.GetCodeLengthOrder();
            this.state = 0;
        }

        /// <summary>
        /// 0..15 are lengths, 16 repeats the previous length 3 to 6 times, 17 writes 3 to 10 zeros,
        /// and 18 writes 11 to 138 zeros. decodeState 6 means a new symbol is needed, and 7 means
        /// the symbol is known but its repeat bits are still unread.
        /// </summary>
        internal bool DecodeLengths(BitInput input, byte[] lengths, HuffmanTable table)
        {
            while (lengthIndex < lengths.Length)
            {
                if (this.decodeState == 6)
                {
                    symbol = table.DecodeSymbol(input);
                    if (symbol == -1)
                    {
                        return false;
                    }

                    this.decodeState = 7;
                }

                int repeat;
                switch (symbol)
                {
                    case 16:
                        // At lengthIndex 0 the index -1 throws, which ReadHeader reports as
                        // ArchiveException 101, as it does for a repeat that runs past the end of
                        // lengths.
                        byte previous = lengths[lengthIndex - 1];
                        repeat = 3 + input.ReadBitsOrFail(2);
                        // 2 means ReadBitsOrFail gave -1; decodeState stays 7, so the same symbol
                        // is retried on the next call.
                        if (repeat == 2)
                        {
                            return false;
                        }

                        this.decodeState = 6;
                        for (int i = 0; i < repeat; i++)
                        {
                            lengths[lengthIndex++] = previous;
                        }

                        break;
                    case 17:
                        repeat = 3 + input.ReadBitsOrFail(3);
                        if (repeat == 2)
                        {
                            return false;
                        }

                        this.decodeState = 6;
                        for (int i = 0; i < repeat; i++)
                        {
                            lengths[lengthIndex++] = 0;
                        }

                        break;
                    case 18:
                        // Example: 7 extra bits of 127 give 11 + 127 = 138 zeros; a result of 10
                        // means the bits were missing.
                        repeat = 11 + input.ReadBitsOrFail(7);
                        if (repeat == 10)
                        {
                            return false;
                        }

                        this.decodeState = 6;
                        for (int i = 0; i < repeat; i++)
                        {
                            lengths[lengthIndex++] = 0;
                        }

                        break;
                    default:
                        lengths[lengthIndex++] = (byte)symbol;
                        this.decodeState = 6;
                        break;
                }
            }

            return true;
        }

        public bool ReadHeader(BitInput input)
        {
            int value;
            try
            {
                if (this.state == 0)
                {
                    value = input.ReadBits(5);
                    if (value == -1)
                    {
                        return false;
                    }

                    // 5 bits give 257 to 288 literal/length codes, and the next 5 give 1 to 32
                    // distance codes; both sets of lengths are decoded as one run into allLengths.
                    literalCount = value + 257;
                    this.state = 1;
                }

                if (this.state == 1)
                {
                    value = input.ReadBits(5);
                    if (value == -1)
                    {
                        return false;
                    }

                    this.distanceCount = value + 1;
                    this.state = 2;
                    this.allLengths = new byte[literalCount + this.distanceCount];
                }

                if (this.state == 2)
                {
                    value = input.ReadBits(4);
                    if (value == -1)
                    {
                        return false;
                    }

                    // 4 to 19 code-length lengths follow; the rest of the 19 stay 0.
                    codeLengthCount = value + 4;
                    this.codeLengthLengths = new byte[19];
                    lengthIndex = 0;
                    this.state = 3;
                }

                if (this.state == 3)
                {
                    while (lengthIndex < codeLengthCount)
                    {
                        value = input.ReadBitsOrFail(3);
                        if (value == -1)
                        {
                            return false;
                        }

                        this.codeLengthLengths[CodeLengthOrder[lengthIndex]] = (byte)value;
                        lengthIndex++;
                    }

                    codeLengthTree = new HuffmanTable(this.codeLengthLengths);
                    lengthIndex = 0;
                    this.state = 4;
                    this.decodeState = 6;
                }

                if (this.state == 4)
                {
                    if (!this.DecodeLengths(input, this.allLengths, codeLengthTree))
                    {
                        return false;
                    }

                    // The first literalCount lengths go to the literal tree and the rest to the
                    // distance tree.
                    literalLengths = new byte[literalCount];
                    distanceLengths = new byte[this.distanceCount];
                    ArrayUtility.Copy(this.allLengths, 0, literalLengths, 0, literalLengths.Length);
                    ArrayUtility.Copy(this.allLengths, literalLengths.Length, distanceLengths, 0, distanceLengths.Length);
                }
            }
            catch (System.Exception ex)
            {
                if (ex is ArchiveException)
                {
                    throw;
                }

                throw new ArchiveException(101, "Error in file header");
            }

            return true;
        }

        /// <summary>
        /// Meant for use after ReadHeader has returned true, once the lengths have been split.
        /// </summary>
        public HuffmanTable CreateLiteralTree()
        {
            return new HuffmanTable(literalLengths);
        }

        public HuffmanTable CreateDistanceTree()
        {
            return new HuffmanTable(distanceLengths);
        }
    }
}
