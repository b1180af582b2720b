/*
 * Decodes a Deflate stream as a state machine that can stop at any point when input runs out or
 * the output window fills, then resume on the next call. SetInput hands compressed bytes to Input.
 * Inflate alternates between copying decoded bytes out of OutputWindow and calling DecodeBlock to
 * decode more. DecodeBlock moves State through the block header, stored-block and Huffman-block
 * states, and hands Huffman blocks to DecodeHuffman, which keeps its own sub-state in MatchState2.
 * DrainRemaining and ReadAvailable let the owning stream take back the input left over after the
 * last block, so it can read a trailer or push that input back.
 */
using System;

namespace ZipOpsc
{
    /// <summary>
    /// Decompresses data that has been compressed with the Deflate
    /// algorithm.
    /// </summary>
    internal class Inflater
    {
        /// <summary>
        /// Block-level position: 0 reads a block header, 1 to 3 handle a stored block, 6 reads a
        /// dynamic block header, 8 decodes Huffman data, and 7 means the final block has ended.
        /// </summary>
        protected internal int State;

        /// <summary>
        /// Position inside a Huffman block: 10 expects a literal or length code, 11 its extra
        /// value, 12 a distance code, and 13 the distance extra value followed by the copy.
        /// </summary>
        internal int MatchState2;

        /// <summary>
        /// Holds the extra-bit count for the current length and then, from state 12 on, for the
        /// current distance.
        /// </summary>
        internal int LengthExtra;

        internal int MatchLength;

        internal int MatchDistance;

        /// <summary>
        /// Bytes of the current stored block still to be copied; case 3 counts it down to zero.
        /// </summary>
        internal int StoredLength;

        protected internal ConstantTableI Input;

        protected internal OutWindow OutputWindow;

        /// <summary>
        /// Running totals of bytes given to SetInput and bytes handed out by Inflate.
        /// </summary>
        protected internal int InputBytes;

        protected internal int OutputBytes;

        private hM dynamicHeader;
        
        /// <summary>
        /// IsDirty holds the final-block flag from the last block header. Head decodes literal and
        /// length codes and Tail decodes distance codes for the current block.
        /// </summary>
        private ZipUtilities.EntryState blockState;
        
        internal qT Tables;
        
        /// <summary>
        /// Indexed by length code minus 257. LengthBase gives the smallest match length for each
        /// code, and LengthExtraBits gives how many extra bits are added to it.
        /// </summary>
        protected internal static int[] LengthBase = new int[29];
        
        protected internal static int[] LengthExtraBits = new int[29];
        
        /// <summary>
        /// Indexed by distance code. Only the first 30 entries of each table are filled.
        /// </summary>
        protected internal static int[] DistanceBase = new int[32];
        
        protected internal static int[] DistanceExtraBits = new int[32];

        /// <summary>
        /// Refills the shared static tables on every construction; each instance writes the same
        /// values.
        /// </summary>
        protected internal virtual void InitTables()
        {
            int d = 0;
            Inflater.LengthBase[d++] = 3;
            Inflater.LengthBase[d++] = 4;
            Inflater.LengthBase[d++] = 5;
            Inflater.LengthBase[d++] = 6;
            Inflater.LengthBase[d++] = 7;
            Inflater.LengthBase[d++] = 8;
            Inflater.LengthBase[d++] = 9;
            Inflater.LengthBase[d++] = 10;
            Inflater.LengthBase[d++] = 11;
            Inflater.LengthBase[d++] = 13;
            Inflater.LengthBase[d++] = 15;
            Inflater.LengthBase[d++] = 17;
            Inflater.LengthBase[d++] = 19;
            Inflater.LengthBase[d++] = 23;
            Inflater.LengthBase[d++] = 27;
            Inflater.LengthBase[d++] = 31;
            Inflater.LengthBase[d++] = 35;
            Inflater.LengthBase[d++] = 43;
            Inflater.LengthBase[d++] = 51;
            Inflater.LengthBase[d++] = 59;
            Inflater.LengthBase[d++] = 67;
            Inflater.LengthBase[d++] = 83;
            Inflater.LengthBase[d++] = 99;
            Inflater.LengthBase[d++] = 115;
            Inflater.LengthBase[d++] = 131;
            Inflater.LengthBase[d++] = 163;
            Inflater.LengthBase[d++] = 195;
            Inflater.LengthBase[d++] = 227;
            // Code 285 gives length 258 with no extra bits, the largest match length.
            // DecodeHuffman keeps at least 258 free bytes in the window for this reason.
            Inflater.LengthBase[d++] = 258;
            d = 0;
            Inflater.LengthExtraBits[d++] = 0;
            Inflater.LengthExtraBits[d++] = 0;
            Inflater.LengthExtraBits[d++] = 0;
            Inflater.LengthExtraBits[d++] = 0;
            Inflater.LengthExtraBits[d++] = 0;
            Inflater.LengthExtraBits[d++] = 0;
            Inflater.LengthExtraBits[d++] = 0;
            Inflater.LengthExtraBits[d++] = 0;
            Inflater.LengthExtraBits[d++] = 1;
            Inflater.LengthExtraBits[d++] = 1;
            Inflater.LengthExtraBits[d++] = 1;
            Inflater.LengthExtraBits[d++] = 1;
            Inflater.LengthExtraBits[d++] = 2;
            Inflater.LengthExtraBits[d++] = 2;
            Inflater.LengthExtraBits[d++] = 2;
            Inflater.LengthExtraBits[d++] = 2;
            Inflater.LengthExtraBits[d++] = 3;
            Inflater.LengthExtraBits[d++] = 3;
            Inflater.LengthExtraBits[d++] = 3;
            Inflater.LengthExtraBits[d++] = 3;
            Inflater.LengthExtraBits[d++] = 4;
            Inflater.LengthExtraBits[d++] = 4;
            Inflater.LengthExtraBits[d++] = 4;
            Inflater.LengthExtraBits[d++] = 4;
            Inflater.LengthExtraBits[d++] = 5;
            Inflater.LengthExtraBits[d++] = 5;
            Inflater.LengthExtraBits[d++] = 5;
            Inflater.LengthExtraBits[d++] = 5;
            Inflater.LengthExtraBits[d++] = 0;
            d = 0;
            Inflater.DistanceBase[d++] = 1;
            Inflater.DistanceBase[d++] = 2;
            Inflater.DistanceBase[d++] = 3;
            Inflater.DistanceBase[d++] = 4;
            Inflater.DistanceBase[d++] = 5;
            Inflater.DistanceBase[d++] = 7;
            Inflater.DistanceBase[d++] = 9;
            Inflater.DistanceBase[d++] = 13;
            Inflater.DistanceBase[d++] = 17;
            Inflater.DistanceBase[d++] = 25;
            Inflater.DistanceBase[d++] = 33;
            Inflater.DistanceBase[d++] = 49;
            Inflater.DistanceBase[d++] = 65;
            Inflater.DistanceBase[d++] = 97;
            Inflater.DistanceBase[d++] = 129;
            Inflater.DistanceBase[d++] = 193;
            Inflater.DistanceBase[d++] = 257;
            Inflater.DistanceBase[d++] = 385;
            Inflater.DistanceBase[d++] = 513;
            Inflater.DistanceBase[d++] = 769;
            Inflater.DistanceBase[d++] = 1025;
            Inflater.DistanceBase[d++] = 1537;
            Inflater.DistanceBase[d++] = 2049;
            Inflater.DistanceBase[d++] = 3073;
            Inflater.DistanceBase[d++] = 4097;
            Inflater.DistanceBase[d++] = 6145;
            Inflater.DistanceBase[d++] = 8193;
            Inflater.DistanceBase[d++] = 12289;
            Inflater.DistanceBase[d++] = 16385;
            // The largest base, 24577, plus the 13 extra bits from the last DistanceExtraBits
            // entry reaches 24577 + 8191 = 32768. That is the size of the window built in the
            // constructor.
            Inflater.DistanceBase[d++] = 24577;
            d = 0;
            Inflater.DistanceExtraBits[d++] = 0;
            Inflater.DistanceExtraBits[d++] = 0;
            Inflater.DistanceExtraBits[d++] = 0;
            Inflater.DistanceExtraBits[d++] = 0;
            Inflater.DistanceExtraBits[d++] = 1;
            Inflater.DistanceExtraBits[d++] = 1;
            Inflater.DistanceExtraBits[d++] = 2;
            Inflater.DistanceExtraBits[d++] = 2;
            Inflater.DistanceExtraBits[d++] = 3;
            Inflater.DistanceExtraBits[d++] = 3;
            Inflater.DistanceExtraBits[d++] = 4;
            Inflater.DistanceExtraBits[d++] = 4;
            Inflater.DistanceExtraBits[d++] = 5;
            Inflater.DistanceExtraBits[d++] = 5;
            Inflater.DistanceExtraBits[d++] = 6;
            Inflater.DistanceExtraBits[d++] = 6;
            Inflater.DistanceExtraBits[d++] = 7;
            Inflater.DistanceExtraBits[d++] = 7;
            Inflater.DistanceExtraBits[d++] = 8;
            Inflater.DistanceExtraBits[d++] = 8;
            Inflater.DistanceExtraBits[d++] = 9;
            Inflater.DistanceExtraBits[d++] = 9;
            Inflater.DistanceExtraBits[d++] = 10;
            Inflater.DistanceExtraBits[d++] = 10;
            Inflater.DistanceExtraBits[d++] = 11;
            Inflater.DistanceExtraBits[d++] = 11;
            Inflater.DistanceExtraBits[d++] = 12;
            Inflater.DistanceExtraBits[d++] = 12;
            Inflater.DistanceExtraBits[d++] = 13;
            Inflater.DistanceExtraBits[d++] = 13;
        }

        public Inflater()
        {
            this.blockState = new ZipUtilities.EntryState();
            this.LengthExtra = 0;
            this.MatchLength = 0;
            this.MatchDistance = 0;
            this.StoredLength = 0;
            // Clearing the final-block flag makes case 0 of DecodeBlock read a header rather than
            // stop at once.
            bool d = false;
            this.blockState.IsDirty = d;
            this.InitTables();
            this.InputBytes = 0;
            this.OutputBytes = 0;
            this.Input = new ConstantTableI();
            // A 32768-byte window covers the farthest distance a match can reach back.
            this.OutputWindow = new OutWindow(32768);
            this.State = 0;
        }

	    /// <summary>
	    /// Determines whether decompression is done: the last block has
	    /// been decoded and no decompressed data is left to be read.
	    /// </summary>
	    /// <returns>
	    /// Whether decompression is done.
	    /// </returns>
	    public bool IsFinished()
        {
            // Reaching State 7 is not enough, because decoded bytes may still wait in the window
            // for Inflate to hand out.
            bool d = this.State == 7 && this.OutputWindow.GetPendingCount() == 0;
            return d;
        }

	    /// <summary>
	    /// Determines whether or not more compressed input is needed.
	    /// </summary>
	    /// <returns>
	    /// Whether or not more compressed input is needed.
	    /// </returns>
	    public bool NeedsInput()
        {
            bool d = this.Input.P();
            return d;
        }

        /// <summary>
        /// Returns false only when a code or extra value cannot be read yet, so the caller must
        /// supply more input. Returns true when the window is too full, the block has ended, or a
        /// literal has filled the window to its limit. The current step is kept in MatchState2, so
        /// the next call resumes there.
        /// </summary>
        private bool DecodeHuffman()
        {
            int d = this.OutputWindow.GetFreeSpace();
            // Each pass of the loop starts only with room for a full 258-byte match.
            while (d >= 258)
            {
                int d1;
                switch (this.MatchState2)
                {
                    case 10:
                        // Codes 0 to 255 are literal bytes and go straight into the window. The
                        // loop stops at the first code above 255 or at -1.
                        while ((((d1 = this.blockState.Head.X(this.Input)) & (~0xff)) == 0))
                        {
                            this.OutputWindow.PutByte(d1);
                            // d counts the free space left. Once it drops below 258, the method
                            // returns with MatchState2 still 10, so decoding continues with
                            // literals on the next call.
                            if (--d < 258)
                            {
                                return true;
                            }
                        }
                        if (d1 == -1)
                        {
                            return false;
                        }
                        else if (d1 == 256)
                        {
                            // Code 256 ends the block. State 0 sends the next DecodeBlock call
                            // back to reading a block header.
                            this.State = 0;
                            return true;
                        }
                        // Example: code 266 gives index 9, with base length 13 and 1 extra bit, so
                        // the match length is 13 or 14.
                        this.MatchLength = Inflater.LengthBase[d1 - 257];
                        this.LengthExtra = Inflater.LengthExtraBits[d1 - 257];
                        this.MatchState2 = 11;
                        goto case 11;
                    case 11:
                        if (this.LengthExtra > 0)
                        {
                            int d3 = this.Input.F(this.LengthExtra);
                            if (d3 < 0)
                            {
                                // MatchState2 was already set to 11, so the extra value is retried
                                // on the next call.
                                return false;
                            }
                            this.MatchLength += d3;
                            this.Input.v(this.LengthExtra);
                        }
                        this.MatchState2 = 12;
                        goto case 12;
                    case 12:
                        if ((d1 = this.blockState.Tail.X(this.Input)) == -1)
                        {
                            return false;
                        }
                        // Example: distance code 4 has base 5 and 1 extra bit, so the distance is
                        // 5 or 6.
                        this.MatchDistance = Inflater.DistanceBase[d1];
                        this.LengthExtra = Inflater.DistanceExtraBits[d1];
                        this.MatchState2 = 13;
                        goto case 13;
                    case 13:
                        // If the match does not fit in the free space, the method returns true and
                        // stays in state 13. The copy then happens after Inflate has emptied part
                        // of the window.
                        if (this.MatchLength > d)
                        {
                            return true;
                        }
                        if (this.LengthExtra > 0)
                        {
                            int d4 = this.Input.F(this.LengthExtra);
                            if (d4 < 0)
                            {
                                return false;
                            }
                            this.MatchDistance += d4;
                            this.Input.v(this.LengthExtra);
                        }
                        this.OutputWindow.CopyMatch(this.MatchLength, this.MatchDistance);
                        d -= this.MatchLength;
                        this.MatchState2 = 10;
                        break;
                }
            }
            return true;
        }

        protected internal virtual bool DecodeBlock()
        {
            try
            {
                switch (this.State)
                {
                    // The final block has been finished, so there is nothing more to decode.
                    case 7:
                        return false;
                    case 0:
                        // The previous block carried the final-block flag, so no further header is
                        // read.
                        if (this.blockState.IsDirty)
                        {
                            this.State = 7 /* DONE */;
                            return false;
                        }
                        int d = this.Input.k(3);
                        // A -1 here means the header is not yet available, and State stays 0 so
                        // the header is retried.
                        if (d == -1)
                        {
                            return false;
                        }
                        // The low bit is the final-block flag. The remaining value selects the
                        // block type: 0 for a stored block, 1 for built-in codes, 2 for codes
                        // described in the stream.
                        this.blockState.IsDirty = (d & (1)) == 1;
                        int d1 = d >> 1;
                        switch (d1)
                        {
                            case 0:
                                this.Input.B();
                                this.State = 1;
                                break;
                            case 1:
                                this.blockState.Head = CipherContext.l();
                                this.blockState.Tail = (CipherContext)CipherContext.Q();
                                this.MatchState2 = 10;
                                this.State = 8;
                                break;
                            case 2:
                                this.State = 6;
                                this.dynamicHeader = new hM();
                                break;
                            default:
                                throw new ZipException((short)101,
                                    "Unknown block type.");
                        }
                        return true;
                    case 1:
                        // The two 16-bit values read in cases 1 and 2 must be each other's
                        // complement. Example: a length of 5 must be followed by 65530.
                        this.StoredLength = this.Input.k(16);
                        if (this.StoredLength == -1)
                        {
                            return false;
                        }
                        this.State = 2;
                        goto case 2;
                    case 2:
                        int d2 = this.Input.k(16);
                        if (d2 == -1)
                        {
                            return false;
                        }
                        // A mismatch raises an error, but the catch below replaces it with the
                        // general decode error.
                        if (d2 != (this.StoredLength ^ 65535))
                        {
                            throw new ZipException((short)101, "Bad length.");
                        }
                        this.State = 3;
                        goto case 3;
                    case 3:
                        // Copies as many stored bytes as both the input and the window allow, and
                        // keeps the remainder in StoredLength for later calls.
                        int n = this.OutputWindow.ReadFrom(this.Input, this.StoredLength);
                        this.StoredLength -= n;
                        if (this.StoredLength == 0)
                        {
                            this.State = 0;
                            return true;
                        }
                        // Returns true while NeedsInput reports false, so Inflate keeps calling.
                        // Otherwise it returns false so the stream can fetch more input.
                        return !this.Input.P();
                    case 6:
                        // The dynamic header may need more input than is present. State stays 6
                        // until the header has been read in full.
                        if (!this.dynamicHeader.S(this.Input))
                        {
                            return false;
                        }
                        this.blockState.Head = (CipherContext)this.dynamicHeader.k();
                        this.blockState.Tail = (CipherContext)this.dynamicHeader.X();
                        this.State = 8;
                        this.MatchState2 = 10;
                        goto case 8;
                    case 8:
                        return this.DecodeHuffman();
                    default:
                        throw new ZipException((short)199, "End of case statement!");
                }
            }
            catch (Exception)
            {
                throw new ZipException((short)101,
                    "Error decoding compressed data.");
            }
        }

        public void SetInput(byte[] d, int g, int m)
        {
            // InputBytes grows by the count given, whether or not those bytes are ever decoded.
            this.Input.O(d, g, m);
            this.InputBytes += m;
        }

        public int Inflate(byte[] d, int g, int m)
        {
            // Input of zero or fewer bytes is rejected, so a caller cannot use an empty read to
            // poll the decoder.
            if (m <= 0)
            {
                throw new ZipException((short)199,
                    "Can't inflate <= 0 bytes of input!");
            }

            int n = 0;
            do
            {
                // Pending window bytes go out before any further decoding, so output keeps its
                // order across calls.
                int t = this.OutputWindow.ReadOut(d, g, m);
                g += t;
                n += t;
                this.OutputBytes += t;
                m -= t;
                // Returns as soon as the caller's buffer is full, leaving any further output in
                // the window.
                if (m == 0)
                {
                    return n;
                }
            }
            while (this.DecodeBlock() || this.OutputWindow.GetPendingCount() > 0);

            // Reached when DecodeBlock can make no progress and the window is empty. The result
            // may be 0, which InflaterStream.Read takes as a signal to check IsFinished and
            // NeedsInput.
            int w = n;
            return w;
        }

	    /// <summary>
	    /// The number of input bytes that have not yet been consumed by
	    /// the decompression algorithm.
	    /// </summary>
	    /// <returns>
	    /// The number of input bytes not yet consumed.
	    /// </returns>
	    public int GetAvailableBytes()
        {
            // Reports the same count that DrainRemaining and ReadAvailable use to size their
            // arrays.
            int d = this.Input.v();
            return d;
        }

	    /// <summary>
	    /// Removes the input that has not yet been consumed and returns it.
	    /// </summary>
	    /// <returns>
	    /// A <c>byte[]</c> containing the input which has been removed.
	    /// </returns>
	    public Byte[] DrainRemaining()
        {
            // GzipInputStream.Rewind pushes these bytes back into its buffered stream and then
            // replaces this decoder.
            int d = this.Input.v();
            byte[] g = new Byte[d];
            this.Input.B();
            this.Input.f(g, 0, g.Length);
            return g;
        }

	    /// <summary>
	    /// Takes at most d unconsumed bytes; fewer are returned when less is left.
	    /// InflaterStream.ReadFooter reads the rest of the footer from the underlying stream.
	    /// </summary>
	    public Byte[] ReadAvailable(int d)
        {
            if (d > this.GetAvailableBytes())
            {
                d = this.GetAvailableBytes();
            }

            byte[] g = new Byte[d];
            this.Input.B();
            this.Input.f(g, 0, g.Length);
            return g;
        }

        /// <summary>
        /// InflaterStream.FillInput calls this when the underlying stream reports a negative byte
        /// count.
        /// </summary>
        public virtual void OnEndedEarly()
        {
            throw new ZipException((short)150, "Deflated stream ends early.");
        }
    }
}
