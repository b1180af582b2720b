using System;

namespace FenreNix
{
    /// <summary>
    /// Decompresses data that has been compressed in the deflate format.
    /// </summary>
    internal class Inflater
    {
        protected internal const int CodeLiteral = 0;
        protected internal const int CodeLength1 = 1;
        protected internal const int CodeDistance2 = 2;
        protected internal const int CodeBits3 = 3;
        private const int StateDynamicHeader = 6;
        protected internal const int CodeBits7 = 7;
        private const int StateHuffman = 8;
        private const int ModeLiteral = 10;
        private const int ModeLengthBits = 11;
        private const int ModeDistance = 12;
        private const int ModeDistanceBits = 13;

        protected internal int State = 0;

        internal int Mode;

        internal int ExtraBits;

        internal int CopyLength;

        internal int CopyDistance;

        internal int StoredLength;

        protected internal BitInput Input;

        protected internal SlidingWindow Window;

        protected internal int TotalIn = 0;

        protected internal int TotalOut = 0;

        private MethodResolver.ChannelPair trees;

        internal BZip2Stream callback = null;

        internal BufferedTransform ToLongHandle = null;

        /// <summary>
        /// Each inflater holds its own tables, and its BuildTables call fills them.
        /// </summary>
        protected internal int[] LengthBase = new int[29];
        protected internal int[] LengthExtra = new int[29];
        protected internal int[] DistanceBase = new int[32];
        protected internal int[] DistanceExtra = new int[32];

        /// <summary>
        /// Fills the length and distance tables.
        /// </summary>
        protected internal virtual void BuildTables()
        {
            int[] lengthBase =
            {
                3, 4, 5, 6, 7, 8, 9, 10, 11, 13, 15, 17, 19, 23, 27, 31,
                35, 43, 51, 59, 67, 83, 99, 115, 131, 163, 195, 227, 258
            };
            int[] lengthExtra =
            {
                0, 0, 0, 0, 0, 0, 0, 0, 1, 1, 1, 1, 2, 2, 2, 2,
                3, 3, 3, 3, 4, 4, 4, 4, 5, 5, 5, 5, 0
            };
            int[] distanceBase =
            {
                1, 2, 3, 4, 5, 7, 9, 13, 17, 25, 33, 49, 65, 97, 129, 193,
                257, 385, 513, 769, 1025, 1537, 2049, 3073, 4097, 6145, 8193, 12289, 16385, 24577
            };
            int[] distanceExtra =
            {
                0, 0, 0, 0, 1, 1, 2, 2, 3, 3, 4, 4, 5, 5, 6, 6,
                7, 7, 8, 8, 9, 9, 10, 10, 11, 11, 12, 12, 13, 13
            };

            // The copies fill 29 and 30 entries; the two spare distance slots stay zero unless a
            // subclass fills them.
            Array.Copy(lengthBase, LengthBase, lengthBase.Length);
            Array.Copy(lengthExtra, LengthExtra, lengthExtra.Length);
            Array.Copy(distanceBase, DistanceBase, distanceBase.Length);
            Array.Copy(distanceExtra, DistanceExtra, distanceExtra.Length);
        }

        /// <summary>
        /// Creates a new inflater.
        /// </summary>

        public Inflater()
        {
            // Mode is left unset; DecodeBlock sets it to ModeLiteral before any Huffman decoding.
            this.ExtraBits = 0;
            CopyLength = 0;
            CopyDistance = 0;
            this.StoredLength = 0;

            trees.IsActive = false;

            BuildTables();

            TotalIn = 0;
            TotalOut = 0;

            Input = new BitInput();
            // A 32 KB window holds the farthest back-reference the standard tables allow, distance
            // 24577 plus 13 extra bits, up to 32768.
            Window = new SlidingWindow(32768);

            State = 0;
        }

        /// <summary>
        /// Returns true, if the inflater is finished and the output buffer is empty.
        /// </summary>

        public bool IsFinished()
        {
            // Finished needs both the final state and a drained window, so callers still receive
            // buffered output after the last block.
            return ((State == 7 && Window.PendingBytes() == 0));
        }

        /// <summary>
        /// Returns the number of unread uncompressed bytes in the output buffer.
        /// </summary>
        ///
        /// <returns>
        /// the number of unread uncompressed bytes in the output buffer.
        /// </returns>

        public int GetPendingOutput()
        {
            return Window.PendingBytes();
        }

        /// <summary>
        /// Returns true, if more input is needed.
        /// </summary>

        public bool NeedsInput()
        {
            return (Input.IsNeedingInput());
        }

        /// <summary>
        /// Decodes Huffman-coded symbols while at least 258 bytes of the
        /// output window are free.
        /// </summary>

        private bool DecodeHuffman()
        {
            int symbol;
            int free = Window.FreeSpace();
            // 258 is the longest match, so one more symbol or copy always fits while this much
            // space is free.
            while (free >= 258)
            {
                switch (Mode)
                {
                    case ModeLiteral:
                        // Masking with -256 keeps the loop on literals 0..255; end of block,
                        // length codes and -1 for too few bits all leave it.
                        while (((symbol = trees.Reader.ReadSymbol(Input)) & -256) == 0)
                        {
                            Window.WriteLiteral(symbol);
                            if (--free < 258)
                            {
                                return true;
                            }
                        }
                        // Out of input mid-symbol; Mode stays ModeLiteral so the next call retries
                        // the same symbol.
                        if (symbol == -1)
                        {
                            return false;
                        }
                        if (symbol == 256)
                        {
                            State = 0;
                            return true;
                        }
                        // Length symbols start at 257, so symbol 265 maps to index 8: base 11 with
                        // 1 extra bit, giving 11 or 12.
                        CopyLength = LengthBase[symbol - 257];
                        ExtraBits = LengthExtra[symbol - 257];
                        Mode = ModeLengthBits;
                        goto case ModeLengthBits;
                    case ModeLengthBits:
                        if (ExtraBits > 0)
                        {
                            // A negative result means the bits are not yet available; Mode is
                            // saved first so decoding resumes here without re-reading the symbol.
                            int lengthBits = Input.PeekBits(ExtraBits);
                            if (lengthBits < 0)
                            {
                                return false;
                            }
                            CopyLength += lengthBits;
                            Input.DropBits(ExtraBits);
                        }
                        Mode = ModeDistance;
                        goto case ModeDistance;
                    case ModeDistance:
                        symbol = trees.Writer.ReadSymbol(Input);
                        if (symbol == -1)
                        {
                            return false;
                        }
                        CopyDistance = DistanceBase[symbol];
                        ExtraBits = DistanceExtra[symbol];
                        Mode = ModeDistanceBits;
                        goto case ModeDistanceBits;
                    case ModeDistanceBits:
                        // The copy is deferred until it fits; CopyLength and Mode are kept so the
                        // next call continues with this match.
                        if (CopyLength > free)
                        {
                            return true;
                        }
                        if (ExtraBits > 0)
                        {
                            int distanceBits = Input.PeekBits(ExtraBits);
                            if (distanceBits < 0)
                            {
                                return false;
                            }
                            CopyDistance += distanceBits;
                            Input.DropBits(ExtraBits);
                        }

                        // Distance symbol 4 gives base 5 plus 1 extra bit, so a copy reaches back
                        // 5 or 6 bytes.
                        Window.RepeatMatch(CopyLength, CopyDistance);
                        free -= CopyLength;
                        Mode = ModeLiteral;
                        break;
                }
            }
            return true;
        }

        /// <summary>
        /// Decodes a block.
        /// </summary>
        ///
        /// <exception cref="CodecException">
        /// if deflated stream is invalid.
        /// </exception>
        protected internal virtual bool DecodeBlock()
        {
            try
            {
                switch (State)
                {
                    case 7:
                        return false;
                    case 0:
                        // IsActive records the final-block bit of the block just finished; when it
                        // is set, no further header is read.
                        if (trees.IsActive)
                        {
                            State = 7;
                            return false;
                        }
                        int header = Input.GetBits(3);
                        // Fewer bits than a header holds: wait for more input.
                        if (header < 0)
                        {
                            return false;
                        }
                        trees.IsActive = (header & 0x1) == 1;
                        int blockType = header >> 1;
                        switch (blockType)
                        {
                            case 0:
                                // A stored block starts on a byte boundary, so the remaining
                                // header bits are dropped.
                                Input.SkipToByteBoundary();
                                State = 1;
                                break;
                            case 1:
                                trees.Reader = HuffmanTree.GetFixedLiterals();
                                trees.Writer = HuffmanTree.GetFixedDistances();
                                Mode = ModeLiteral;
                                State = 8;
                                break;
                            case 2:
                                State = 6;
                                trees.Primary = new DynamicTree();

                                break;
                            default:
                                throw new CodecException(101, "Unknown block type.");
                        }
                        return true;
                    case 1:
                        this.StoredLength = Input.GetBits(16);
                        if (this.StoredLength < 0)
                        {
                            return false;
                        }
                        State = 2;
                        goto case 2;
                    case 2:
                        int complement = Input.GetBits(16);
                        if (complement < 0)
                        {
                            return false;
                        }
                        // The second length word must be the ones' complement of the first, so 5
                        // must be followed by 0xFFFA.
                        if (complement != (this.StoredLength ^ 0xffff))
                        {
                            throw new CodecException(101, "Bad length.");
                        }
                        State = 3;
                        goto case 3;
                    case 3:
                        int copied = Window.CopyStored(Input, this.StoredLength);
                        this.StoredLength -= copied;
                        if (this.StoredLength == 0)
                        {
                            State = 0;
                            return true;
                        }
                        // Returns true while more input is available, so the caller keeps copying
                        // the stored bytes.
                        return (!Input.IsNeedingInput());
                    case 6:
                        trees.Primary.y(Input);
                        trees.Reader = trees.Primary.g();
                        trees.Writer = trees.Primary.A();

                        State = 8;
                        Mode = ModeLiteral;
                        goto case 8;
                    case 8:
                        return (DecodeHuffman());
                    default:
                        throw new CodecException(199, "End of case statement!");
                }
            }
            catch (CodecException ex)
            {
                // Code 130 is treated as needing more input rather than as an error: the call
                // returns false and the state is kept.
                if (ex.GetCode() == 130)
                {
                    return false;
                }
                throw;
            }
            catch (Exception)
            {
                // Any other failure, such as an index outside the tables from a corrupt symbol, is
                // reported as a decoding error.
                throw new CodecException(101, "Error decoding compressed data.");
            }
        }

        /// <summary>
        /// Appends the whole buffer to the input data.
        /// </summary>
        ///
        /// <param name="buffer">
        /// new input.
        /// </param>
        public void SetInput(byte[] buffer)
        {
            AppendInput(buffer, 0, buffer.Length);
        }

        /// <summary>
        /// Appends input data for decompression.
        /// </summary>
        ///
        /// <param name="buffer">
        /// new input.
        /// </param>
        ///
        /// <param name="offset">
        /// the offset into the input buffer
        /// </param>
        ///
        /// <param name="length">
        /// the length of the input buffer
        /// </param>
        public void AppendInput(byte[] buffer, int offset, int length)
        {
            Input.SetInput(buffer, offset, length);

            // TotalIn counts every byte appended, whether or not it has been decoded.
            TotalIn += length;
        }

        /// <summary>
        /// Inflates the compressed stream to the output buffer until the
        /// buffer is full or no more data can be decoded.
        /// </summary>
        ///
        /// <param name="buffer">
        /// The buffer for the inflated data
        /// </param>
        ///
        /// <param name="offset">
        /// The offset within the buffer
        /// </param>
        ///
        /// <param name="length">
        /// The max number of bytes to write
        /// </param>
        ///
        /// <returns>
        /// the total number of bytes inflated
        /// </returns>
        ///
        /// <exception cref="CodecException">
        /// if length is not positive or the deflated stream is invalid.
        /// </exception>
        public int Inflate(byte[] buffer, int offset, int length)
        {
            // A zero or negative length throws instead of returning 0.
            if (length <= 0)
            {
                throw new CodecException(199, "Can't inflate <= 0 bytes of input!");
            }

            int total = 0;
            int count;
            do
            {
                // Pending window output is drained before any more is decoded, so bytes come out
                // in stream order.
                count = Window.ReadOut(buffer, offset, length);
                offset += count;
                total += count;
                TotalOut += count;
                length -= count;

                if (length == 0)
                {
                    return total;
                }

            } while (DecodeBlock() || Window.PendingBytes() > 0);

            return total;
        }

        /// <summary>
        /// Returns the number of bytes still to be read on the input stream.
        /// </summary>

        public int GetAvailableInput()
        {
            return Input.AvailableBytes();
        }

        public byte[] GetRemainingBytes()
        {
            var bytes = new byte[Input.AvailableBytes()];
            Input.SkipToByteBoundary();
            Input.CopyBytes(bytes, 0, bytes.Length);
            return bytes;
        }

        public byte[] GetOutput(int count)
        {
            // The request is capped at the bytes available, so an oversized count returns a
            // shorter array.
            if (count > GetAvailableInput())
                count = GetAvailableInput();
            var bytes = new byte[count];
            Input.SkipToByteBoundary();
            Input.CopyBytes(bytes, 0, bytes.Length);

            return bytes;
        }

        /// <summary>
        /// Called when the compressed stream reaches the end.
        /// </summary>
        public virtual void ThrowEndedEarly()
        {
            throw new CodecException(150, "Deflated stream ends early.");
        }
    }
}
