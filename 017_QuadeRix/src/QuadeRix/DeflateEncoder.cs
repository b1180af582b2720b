/*
 * Compresses input into DEFLATE blocks using hash-chained LZ77 with one-step lazy matching.
 * CompressChunk first drains pending output. Otherwise it moves input into inputBuffer through
 * FillWindow and parses from stateFlag (the scan position) toward headerWritten (the end of
 * buffered data). Each full or flushed block goes from blockWriter to outputBuffer. HashHead and
 * PrevChain hold inputBuffer positions and are rebased whenever FillWindow lowers them. The state
 * field decides whether lookahead is kept or the data is ended in a block.
 */
namespace QuadeRix
{
    internal sealed class DeflateEncoder : CompressionStreamBase
    {
        /// <summary>
        /// Also sizes HashHead, matching the 14-bit mask used in Hash.
        /// </summary>
        public static int WindowSize = 16384;
        internal BlockWriter blockWriter;
        internal int MaxMatchLength;
        internal short[] HashHead;
        internal short[] PrevChain;
        internal int BestLength;
        internal int BestMatchPos;
        /// <summary>
        /// Chain search limits for levels 1..6, picked by SetLevel; MaxChainLength starts at 80,
        /// the level-4 value.
        /// </summary>
        private int[] chainLengths = new int[]
        {
            6,
            20,
            45,
            80,
            200,
            CompressorBase.ChunkLimit
        };
        internal int MaxChainLength = 80;

        /// <summary>
        /// Level is clamped to 1..6 before indexing, so 0 behaves as 1 and 9 as 6.
        /// </summary>
        public void SetLevel(int level)
        {
            if (level < 1)
            {
                level = 1;
            }

            if (level > 6)
            {
                level = 6;
            }

            this.MaxChainLength = this.chainLengths[level - 1];
        }

        /// <summary>
        /// Hashes three bytes into 14 bits; bytes 1, 2, 3 give 64 ^ 16 ^ 3 = 83.
        /// </summary>
        private int Hash(int first, int second, int third)
        {
            int result = (first << 6 ^ second << 3 ^ third) & 16383;
            return result;
        }

        /// <summary>
        /// Pushes position onto the front of its chain, with PrevChain linking it to the old head.
        /// Positions are stored as shorts and read back masked with 65535, so -1 marks the end of a
        /// chain.
        /// </summary>
        private void InsertHash(int first, int second, int third, int position)
        {
            int num = (first << 6 ^ second << 3 ^ third) & 16383;
            short num2 = this.HashHead[num];
            this.HashHead[num] = (short)position;
            this.PrevChain[position] = num2;
        }

        /// <summary>
        /// Rebases both tables after positions are lowered by shift. Heads pointing before shift
        /// are cleared and the others are reduced. PrevChain entries for positions up to stateFlag
        /// move to their new index under the same rule. This runs before stateFlag is lowered, so
        /// the loop still covers the old positions.
        /// </summary>
        private void SlideHashTables(int shift)
        {
            for (int i = 0; i < WindowSize; i++)
            {
                int head = this.HashHead[i] & 65535;
                if (head != 65535)
                {
                    if (head < shift)
                    {
                        this.HashHead[i] = -1;
                    }
                    else
                    {
                        this.HashHead[i] -= (short)shift;
                    }
                }
            }

            for (int i = shift; i < this.stateFlag; i++)
            {
                int previous = this.PrevChain[i] & 65535;
                if (previous != 65535 && previous >= shift)
                {
                    this.PrevChain[i - shift] = (short)(previous - shift);
                }
                else
                {
                    this.PrevChain[i - shift] = -1;
                }
            }
        }

        public DeflateEncoder()
        {
            this.blockWriter = new BlockWriter();
            this.outputBuffer = new OutputBuffer();
            this.state = 0;
            this.totalBytesRead = 0L;
            this.inputBuffer = new byte[65535];
            this.stateFlag = 0;
            this.headerWritten = 0;
            this.HashHead = new short[WindowSize];
            for (int num = 0; num < WindowSize; num++)
            {
                this.HashHead[num] = -1;
            }

            this.PrevChain = new short[65535];
            for (int num = 0; num < 65535; num++)
            {
                this.PrevChain[num] = -1;
            }

            this.Reset();
        }

        public override void Reset()
        {
            base.Reset();
            this.blockWriter.Reset();
            for (int num = 0; num < WindowSize; num++)
            {
                this.HashHead[num] = -1;
            }

            for (int num = 0; num < 65535; num++)
            {
                this.PrevChain[num] = -1;
            }
        }

        /// <summary>
        /// Walks the hash chain for position stateFlag + offset, keeping BestLength and
        /// BestMatchPos across calls. Callers zero BestLength first. The offset-1 call in
        /// CompressLazy starts from the first match's length, so only a strictly longer match
        /// replaces it. The walk ends at candidates more than 32768 back or when the MaxChainLength
        /// budget runs out.
        /// </summary>
        private void FindLongestMatch(int hash, int offset)
        {
            int chain = this.MaxChainLength;
            int candidate = this.HashHead[hash] & 65535;
            int current = this.stateFlag + offset;
            while (candidate != 65535 && candidate >= current - 32768 && chain-- > 0)
            {
                // A candidate that differs at index BestLength cannot beat the current best, so
                // the full comparison is skipped.
                if (this.inputBuffer[candidate + this.BestLength] == this.inputBuffer[current + this.BestLength])
                {
                    int length = 0;
                    while (length < this.MaxMatchLength && this.inputBuffer[candidate + length] == this.inputBuffer[current + length])
                    {
                        length++;
                    }

                    if (length > this.BestLength)
                    {
                        this.BestLength = length;
                        this.BestMatchPos = candidate;
                        if (length == this.MaxMatchLength)
                        {
                            return;
                        }
                    }
                }

                // When the budget runs out, the candidate's link is cut, which also shortens this
                // chain for later searches.
                if (--chain == 0)
                {
                    this.PrevChain[candidate] = -1;
                    return;
                }

                candidate = this.PrevChain[candidate] & 65535;
            }
        }

        /// <summary>
        /// Parses while at least 260 bytes remain ahead, enough for a 258-byte match found one
        /// position later. A match is dropped in favour of a literal when the next position has a
        /// strictly longer one. Returns true when the block fills, or after CompressRemaining runs
        /// when keepLookahead is false. False means the lookahead reserve was reached.
        /// </summary>
        private bool CompressLazy(bool keepLookahead)
        {
            bool blockFull = false;
            int limit = this.headerWritten - 257 - 2;
            this.MaxMatchLength = 258;
            while (this.stateFlag < limit)
            {
                int hash = this.Hash(this.inputBuffer[this.stateFlag], this.inputBuffer[this.stateFlag + 1], this.inputBuffer[this.stateFlag + 2]);
                this.BestLength = 0;
                if (this.HashHead[hash] != -1)
                {
                    this.FindLongestMatch(hash, 0);
                }

                if (this.BestLength > 2)
                {
                    int firstLength = this.BestLength;
                    hash = this.Hash(this.inputBuffer[this.stateFlag + 1], this.inputBuffer[this.stateFlag + 2], this.inputBuffer[this.stateFlag + 3]);
                    if (this.HashHead[hash] != -1)
                    {
                        this.FindLongestMatch(hash, 1);
                        // The literal is emitted and stateFlag advances, so BestLength and
                        // BestMatchPos now describe a match at the new stateFlag. Example: length
                        // 4 at 100 loses to length 6 at 101 from 50; byte 100 becomes a literal
                        // and the match has distance 51.
                        if (firstLength < this.BestLength)
                        {
                            this.InsertHash(this.inputBuffer[this.stateFlag], this.inputBuffer[this.stateFlag + 1], this.inputBuffer[this.stateFlag + 2], this.stateFlag);
                            blockFull = this.blockWriter.AddLiteral(this.inputBuffer[this.stateFlag++] & 255);
                            if (blockFull)
                            {
                                return true;
                            }
                        }
                    }

                    this.InsertHash(this.inputBuffer[this.stateFlag], this.inputBuffer[this.stateFlag + 1], this.inputBuffer[this.stateFlag + 2], this.stateFlag);
                    blockFull = this.blockWriter.AddMatch(this.BestLength, this.stateFlag - this.BestMatchPos);
                    int end = this.stateFlag + this.BestLength;
                    this.stateFlag++;
                    if (blockFull)
                    {
                        // On a full block the positions the match covers are skipped without being
                        // hashed.
                        this.stateFlag = end;
                        return true;
                    }

                    // Every other byte inside the match is hashed as InsertHash would, so later
                    // searches can start matches there.
                    while (this.stateFlag < end)
                    {
                        int position = (this.inputBuffer[this.stateFlag] << 6 ^ this.inputBuffer[this.stateFlag + 1] << 3 ^ this.inputBuffer[this.stateFlag + 2]) & 16383;
                        int previous = this.HashHead[position];
                        this.HashHead[position] = (short)this.stateFlag;
                        this.PrevChain[this.stateFlag] = (short)previous;
                        this.stateFlag++;
                    }
                }
                else
                {
                    // With no match of 3 or more bytes, the byte is hashed and sent as a literal.
                    int position = (this.inputBuffer[this.stateFlag] << 6 ^ this.inputBuffer[this.stateFlag + 1] << 3 ^ this.inputBuffer[this.stateFlag + 2]) & 16383;
                    int previous = this.HashHead[position];
                    this.HashHead[position] = (short)this.stateFlag;
                    this.PrevChain[this.stateFlag] = (short)previous;
                    blockFull = this.blockWriter.AddLiteral(this.inputBuffer[this.stateFlag++] & 255);
                }

                if (blockFull)
                {
                    return true;
                }
            }

            if (keepLookahead)
            {
                return false;
            }

            this.CompressRemaining();
            return true;
        }

        /// <summary>
        /// Parses the tail without the lazy step or the lookahead reserve. The match length is
        /// capped at the bytes left, and hashing stops where fewer than three bytes remain. It
        /// returns as soon as the block fills, leaving stateFlag short of headerWritten for
        /// CompressChunk to detect.
        /// </summary>
        private void CompressRemaining()
        {
            bool blockFull = true;
            while (this.stateFlag < this.headerWritten - 2)
            {
                int hash = this.Hash(this.inputBuffer[this.stateFlag], this.inputBuffer[this.stateFlag + 1], this.inputBuffer[this.stateFlag + 2]);
                this.BestLength = 0;
                if (this.HashHead[hash] != -1)
                {
                    // Example: with 100 bytes left, the longest match allowed is 100.
                    this.MaxMatchLength = ((this.headerWritten - this.stateFlag < 258) ? (this.headerWritten - this.stateFlag) : 258);
                    this.FindLongestMatch(hash, 0);
                }

                this.InsertHash(this.inputBuffer[this.stateFlag], this.inputBuffer[this.stateFlag + 1], this.inputBuffer[this.stateFlag + 2], this.stateFlag);
                if (this.BestLength >= 3)
                {
                    blockFull = this.blockWriter.AddMatch(this.BestLength, this.stateFlag - this.BestMatchPos);
                    int end = this.stateFlag + this.BestLength;
                    this.stateFlag++;
                    while (this.stateFlag < end)
                    {
                        if (this.stateFlag < this.headerWritten - 2)
                        {
                            this.InsertHash(this.inputBuffer[this.stateFlag], this.inputBuffer[this.stateFlag + 1], this.inputBuffer[this.stateFlag + 2], this.stateFlag);
                        }

                        this.stateFlag++;
                    }
                }
                else
                {
                    blockFull = this.blockWriter.AddLiteral(this.inputBuffer[this.stateFlag++] & 255);
                }

                if (blockFull)
                {
                    return;
                }
            }

            // Bytes too close to the end to start a 3-byte hash, and not covered by a match, go
            // out as literals.
            while (this.stateFlag < this.headerWritten)
            {
                blockFull = this.blockWriter.AddLiteral(this.inputBuffer[this.stateFlag++] & 255);
                if (blockFull)
                {
                    return;
                }
            }
        }

        /// <summary>
        /// When buffered data plus pending input would reach 65535 bytes and more than 32768 bytes
        /// precede stateFlag, stateFlag, headerWritten and the hash tables are all lowered by shift
        /// = stateFlag - 32768. This leaves 32768 bytes of history, as far back as FindLongestMatch
        /// looks. Example: stateFlag 40000 gives shift 7232. Then num input bytes are taken,
        /// advancing headerWritten and inputPos together.
        /// </summary>
        private void FillWindow()
        {
            if (this.headerWritten + this.inputEnd - inputPos >= 65535 && this.stateFlag > 32768)
            {
                int shift = this.stateFlag - 32768;
                ArrayUtil.A(this.inputBuffer, shift, this.inputBuffer, 0, this.headerWritten - shift);
                this.SlideHashTables(shift);
                this.stateFlag -= shift;
                this.headerWritten -= shift;
            }

            int num = MathHelper.ComputeMinimum(65535 - this.headerWritten, this.inputEnd - inputPos, 388, 386);
            ArrayUtil.A(input, inputPos, this.inputBuffer, this.headerWritten, num);
            this.headerWritten += num;
            inputPos += num;
        }

        /// <summary>
        /// Returns the count of output bytes placed in buffer, draining earlier output before doing
        /// new work. In states 1 and 3 all buffered data is parsed. If a full block stops that
        /// early, the block goes out non-final and the next call continues. Otherwise the last
        /// block is final only in state 1, which also flushes partial bits and moves to state 2.
        /// State 3 returns to 0. State 2 only drains output, and any other state returns 0.
        /// </summary>
        public override int CompressChunk(byte[] buffer, int offset, int count)
        {
            int result;
            if (!this.outputBuffer.IsEmpty())
            {
                result = this.ReadOutput(buffer, offset, count);
            }
            else
            {
                if (inputPos < this.inputEnd)
                {
                    this.FillWindow();
                }

                if (this.stateFlag + 257 <= this.headerWritten)
                {
                    if (this.CompressLazy(true))
                    {
                        // A block that fills during normal parsing is always written as non-final.
                        this.blockWriter.WriteBlock(this.outputBuffer, false);
                        this.blockWriter.Reset();
                        result = this.ReadOutput(buffer, offset, count);
                        return result;
                    }
                }

                if (this.state == 1 || this.state == 3)
                {
                    this.CompressLazy(false);
                    if (this.stateFlag != this.headerWritten)
                    {
                        this.blockWriter.WriteBlock(this.outputBuffer, false);
                        this.blockWriter.Reset();
                        result = this.ReadOutput(buffer, offset, count);
                    }
                    else
                    {
                        this.blockWriter.WriteBlock(this.outputBuffer, this.state == 1);
                        this.blockWriter.Reset();
                        if (this.state == 1)
                        {
                            this.outputBuffer.FlushBits();
                        }

                        this.state = (this.state == 1) ? 2 : 0;
                        result = this.ReadOutput(buffer, offset, count);
                    }
                }
                else if (this.state == 2)
                {
                    result = this.ReadOutput(buffer, offset, count);
                }
                else
                {
                    result = 0;
                }
            }

            return result;
        }
    }
}
