/*
 * Compresses with LZ77 matching over a 65535-byte work buffer and passes single bytes and (length,
 * distance) pairs to a HuffmanEncoder. ProcessBuffer drives each call in order: it drains pending
 * data in Codec, moves input from InputBuffer into WorkBuffer, and runs CompressBlock while at
 * least 257 bytes lie ahead. In Phase 1 or 3 it also encodes the tail and closes the block.
 * StateFlag is the scan position in WorkBuffer and Mode is the end of valid data. hashHead and
 * hashPrev chain earlier positions by a three-byte hash, and FillWindow slides all of these when
 * the buffer fills.
 */
using System;

namespace App.Metadata
{
    internal sealed class DeflateCompressor : CompressionStream
    {
        /// <summary>
        /// A 14-bit hash space; Hash masks with 16383 to stay inside it.
        /// </summary>
        public static int HashSize = (1 << 14);
        internal HuffmanEncoder huffmanEncoder;
        /// <summary>
        /// Chain-length limits for levels 1 to 6, filled in by the constructor.
        /// </summary>
        private int[] chainLengths = new int[6];
        /// <summary>
        /// The longest match FindLongestMatch will extend: 258 in CompressBlock, and fewer near the
        /// end of data in FlushRemaining.
        /// </summary>
        internal int matchLimit;
        /// <summary>
        /// Clamps the level to 1..6 and takes maxChain from the table: level 0 gives 6, and level 9
        /// gives 1000.
        /// </summary>
        public void SetCompressionLevel(int level)
        {
            if (level < 1) level = 1;
            if (level > 6) level = 6;
            maxChain = this.chainLengths[level - 1];
        }
        /// <summary>
        /// hashHead holds the newest position for each hash; hashPrev holds, for each position, the
        /// previous position with the same hash. Both are shorts read back with &amp; 0xffff, so
        /// positions up to 65534 fit and 0xffff ends a chain.
        /// </summary>
        internal short[] hashHead;
        internal short[] hashPrev;
        /// <summary>
        /// Starting chain limit, equal to the level 4 entry.
        /// </summary>
        internal int maxChain = 80;
        /// <summary>
        /// bestDistance holds the matched position, not a distance; callers subtract it from
        /// StateFlag.
        /// </summary>
        internal int bestLength;
        internal int bestDistance;
        /// <summary>
        /// Sets up the level table, encoder, buffers and empty hash chains; ResetState then clears
        /// them again along with the base state.
        /// </summary>
        public DeflateCompressor()
        {
            chainLengths[0] = 6;
            chainLengths[1] = 20;
            chainLengths[2] = 45;
            chainLengths[3] = 80;
            chainLengths[4] = 200;
            chainLengths[5] = 1000;
            huffmanEncoder = new HuffmanEncoder();
            Codec = new BitBuffer();
            Phase = 0;
            TotalBytes = 0L;
            WorkBuffer = new byte[65535];
            StateFlag = 0;
            Mode = 0;
            hashHead = new short[HashSize];
            for (int i = 0; i < HashSize; i++)
                hashHead[i] = UnsetValue;
            hashPrev = new short[65535];
            for (int i = 0; i < 65535; i++)
                hashPrev[i] = UnsetValue;
            ResetState();
        }
        /// <summary>
        /// Starts from a clean slate: the base reset, cG on the encoder, and every hash slot set to
        /// UnsetValue so no search can reach old data.
        /// </summary>
        public override void ResetState()
        {
            base.ResetState();
            huffmanEncoder.cG();
            for (int i = 0; i < HashSize; i++)
                hashHead[i] = UnsetValue;
            for (int i = 0; i < 65535; i++)
                hashPrev[i] = UnsetValue;
        }
        private int Hash(int first, int second, int third)
        {
            // Example: bytes 1, 2, 3 give (64 ^ 16 ^ 3) & 16383 = 83.
            return ((((first << 6) ^ (second << 3)) ^ third) & 16383);
        }
        /// <summary>
        /// Rebases the chains after WorkBuffer moves left by amount. Heads older than amount are
        /// emptied and the others shift down. hashPrev entries move to their new index, and their
        /// links are adjusted the same way.
        /// </summary>
        private void SlideHashes(int amount)
        {
            for (int i = 0; i < HashSize; i++)
            {
                int head = hashHead[i] & 0xffff;
                if (head != 0xffff)
                {
                    if (head < amount)
                        hashHead[i] = UnsetValue;
                    else
                        hashHead[i] -= (short)amount;
                }
            }
            // Only positions below StateFlag have links, so the loop stops there.
            for (int i = amount; i < StateFlag; i++)
            {
                int previous = hashPrev[i] & 0xffff;
                if (previous != 0xffff && previous >= amount)
                    hashPrev[i - amount] = (short)(previous - amount);
                else
                    hashPrev[i - amount] = UnsetValue;
            }
        }
        /// <summary>
        /// Walks the chain for hashIndex from the newest candidate and compares it with the data at
        /// StateFlag + offset. The walk stops at chain end, at candidates more than 32768 bytes
        /// back, when the chain budget runs out, or on a match of matchLimit bytes. Only longer
        /// matches replace bestLength and bestDistance, so a caller's earlier best survives a
        /// fruitless search.
        /// </summary>
        private void FindLongestMatch(int hashIndex, int offset)
        {
            int chain = maxChain;
            int candidate = hashHead[hashIndex] & 0xffff;
            int current = StateFlag + offset;
            while (candidate != 0xffff && candidate >= current - 32768 && chain-- > 0)
            {
                // Testing the byte at bestLength first skips candidates that cannot beat the
                // current best.
                if (WorkBuffer[candidate + bestLength] == WorkBuffer[current + bestLength])
                {
                    int length;
                    for (length = 0; length < this.matchLimit && WorkBuffer[candidate + length] == WorkBuffer[current + length]; ++length)
                        ;
                    if (length > bestLength)
                    {
                        bestLength = length;
                        bestDistance = candidate;
                        if (length == this.matchLimit)
                            break;
                    }
                }
                // When the budget runs out here, the chain is cut at this candidate, so later
                // walks through it end there too.
                if (--chain == 0)
                {
                    hashPrev[candidate] = UnsetValue;
                    break;
                }
                candidate = hashPrev[candidate] & 0xffff;
            }
        }
        /// <summary>
        /// Makes position the newest entry of its hash chain and links it to the former head.
        /// </summary>
        private void InsertHash(int first, int second, int third, int position)
        {
            int index = ((first << 6) ^ (second << 3) ^ third) & 16383;
            short previous = hashHead[index];
            hashHead[index] = (short)position;
            hashPrev[position] = previous;
        }
        /// <summary>
        /// Runs the main loop with one step of lazy matching. After a match of three or more bytes
        /// at StateFlag, it also searches from StateFlag + 1. If that match is longer, the byte at
        /// StateFlag goes out alone and the later match is used. It returns true as soon as an
        /// encoder call returns true, and ProcessBuffer then closes the block.
        /// </summary>
        private bool CompressBlock(bool keepTail)
        {
            bool buffFull = false;
            // Keeps 259 bytes of lookahead so a 258-byte match and the hash at StateFlag + 3 stay
            // inside valid data; e.g. Mode 1000 gives limit 741.
            int limit = Mode - 257 - 2;
            this.matchLimit = 258;
            while (StateFlag < limit)
            {
                int hash = Hash(WorkBuffer[StateFlag], WorkBuffer[StateFlag + 1], WorkBuffer[StateFlag + 2]);
                bestLength = 0;
                if (hashHead[hash] != UnsetValue)
                {
                    this.FindLongestMatch(hash, 0);
                }
                // Only matches of three or more bytes are used.
                if (this.bestLength > 2)
                {
                    int previousLength = this.bestLength;
                    hash = Hash(WorkBuffer[(StateFlag + 1)], WorkBuffer[(StateFlag + 2)], WorkBuffer[(StateFlag + 3)]);
                    if (hashHead[hash] != UnsetValue)
                    {
                        this.FindLongestMatch(hash, 1);
                        // The later match wins: StateFlag advances by one, so the match below
                        // starts where it was found.
                        if (previousLength < this.bestLength)
                        {
                            this.InsertHash(WorkBuffer[StateFlag], WorkBuffer[(StateFlag + 1)], WorkBuffer[(StateFlag + 2)], StateFlag);
                            buffFull = huffmanEncoder.co(WorkBuffer[StateFlag++] & 0xff);
                            if (buffFull)
                                return true;
                        }
                    }
                    this.InsertHash(WorkBuffer[StateFlag], WorkBuffer[(StateFlag + 1)], WorkBuffer[(StateFlag + 2)], StateFlag);
                    buffFull = huffmanEncoder.NL(this.bestLength, StateFlag - this.bestDistance);
                    int matchEnd = StateFlag + this.bestLength;
                    StateFlag++;
                    if (buffFull)
                    {
                        // Even on an early stop, StateFlag skips the whole match, because those
                        // bytes are already passed to the encoder.
                        StateFlag = matchEnd;
                        return true;
                    }
                    // Every byte inside the match joins its chain, so later data can match against
                    // it.
                    for (; StateFlag < matchEnd; StateFlag++)
                    {
                        int index = (WorkBuffer[StateFlag] << 6 ^ WorkBuffer[(StateFlag + 1)] << 3 ^ WorkBuffer[(StateFlag + 2)]) & 16383;
                        int previous = hashHead[index];
                        hashHead[index] = (short)StateFlag;
                        hashPrev[StateFlag] = (short)previous;
                    }
                }
                else
                {
                    int index = (WorkBuffer[StateFlag] << 6 ^ WorkBuffer[(StateFlag + 1)] << 3 ^ WorkBuffer[(StateFlag + 2)]) & 16383;
                    int previous = hashHead[index];
                    hashHead[index] = (short)StateFlag;
                    hashPrev[StateFlag] = (short)previous;
                    buffFull = huffmanEncoder.co(WorkBuffer[StateFlag++] & 0xff);
                }
                if (buffFull)
                    return true;
            }
            // With keepTail the last bytes wait for a later call; otherwise FlushRemaining encodes
            // them and the block always counts as full.
            if (keepTail)
                buffFull = false;
            else
            {
                FlushRemaining();
                buffFull = true;
            }
            return buffFull;
        }
        /// <summary>
        /// Encodes everything from StateFlag to Mode. Positions with three or more bytes left still
        /// search for matches, with matchLimit cut to the bytes that remain. The last one or two
        /// bytes go out singly. It returns early when an encoder call returns true, leaving
        /// StateFlag where it stopped.
        /// </summary>
        private void FlushRemaining()
        {
            bool full = true;
            while (StateFlag < Mode - 2)
            {
                int hash = Hash(WorkBuffer[StateFlag], WorkBuffer[StateFlag + 1], WorkBuffer[StateFlag + 2]);
                bestLength = 0;
                if (hashHead[hash] != UnsetValue)
                {
                    // Example: 100 bytes left gives a limit of 100, so no comparison passes Mode.
                    this.matchLimit = ((Mode - StateFlag) < 258) ? (Mode - StateFlag) : 258;
                    this.FindLongestMatch(hash, 0);
                }
                this.InsertHash(WorkBuffer[StateFlag], WorkBuffer[(StateFlag + 1)], WorkBuffer[(StateFlag + 2)], StateFlag);
                if (this.bestLength >= 3)
                {
                    full = huffmanEncoder.NL(this.bestLength, StateFlag - this.bestDistance);
                    int matchEnd = StateFlag + this.bestLength;
                    StateFlag++;
                    for (; StateFlag < matchEnd; StateFlag++)
                    {
                        // Positions within two bytes of Mode lack a full three-byte key and are
                        // not hashed.
                        if (StateFlag < Mode - 2)
                            this.InsertHash(WorkBuffer[StateFlag], WorkBuffer[StateFlag + 1], WorkBuffer[StateFlag + 2], StateFlag);
                    }
                }
                else
                {
                    full = huffmanEncoder.co(WorkBuffer[StateFlag++] & 0xff);
                }
                if (full)
                    return;
            }
            while (StateFlag < Mode)
            {
                full = huffmanEncoder.co(WorkBuffer[StateFlag++] & 0xff);
                if (full)
                    return;
            }
        }
        /// <summary>
        /// Moves input into WorkBuffer. If the new data would reach 65535 bytes and more than 32768
        /// bytes lie behind StateFlag, the buffer first slides left so that exactly 32768 bytes of
        /// history remain, the farthest a match reaches. Example: StateFlag 40000 gives shift 7232,
        /// and StateFlag becomes 32768.
        /// </summary>
        private void FillWindow()
        {
            if (Mode + InputEnd - InputOffset >= 65535 && StateFlag > 32768)
            {
                int shift = StateFlag - 32768;
                ArrayUtility.k(WorkBuffer, shift, WorkBuffer, 0, Mode - shift);
                SlideHashes(shift);
                StateFlag -= shift;
                Mode -= shift;
            }
            // Takes only what fits, so some input can stay in InputBuffer for a later call.
            int count = System.Math.Min(65535 - Mode, InputEnd - InputOffset);
            ArrayUtility.k(InputBuffer, InputOffset, WorkBuffer, Mode, count);
            Mode += count;
            InputOffset += count;
        }
        /// <summary>
        /// Returns what CompressInto returns, or 0 when there is nothing to do. Encoded data still
        /// waiting in Codec always goes out before new input is taken.
        /// </summary>
        public override int ProcessBuffer(byte[] output, int offset, int length)
        {
            if (!Codec.IsEmpty())
            {
                return CompressInto(output, offset, length);
            }
            if (InputOffset < InputEnd)
            {
                FillWindow();
            }
            // Normal compression needs at least 257 bytes ahead of StateFlag; smaller remainders
            // wait for more input or a final phase.
            if (StateFlag + 257 <= Mode)
            {
                bool full = CompressBlock(true);
                if (full)
                {
                    huffmanEncoder.Nf(Codec, false);
                    huffmanEncoder.cG();
                    return CompressInto(output, offset, length);
                }
            }
            // In Phase 1 or 3 the remaining bytes are encoded too. If the encoder stopped early,
            // the block closes with false and the phase stays, so a later call continues. Once all
            // bytes are done, Nf gets true only in Phase 1, Codec.FlushBits runs only in Phase 1,
            // and the phase moves from 1 to 2 or from 3 to 0.
            if (Phase == 1 || Phase == 3)
            {
                CompressBlock(false);
                if (StateFlag != Mode)
                {
                    huffmanEncoder.Nf(Codec, false);
                    huffmanEncoder.cG();
                    return CompressInto(output, offset, length);
                }
                huffmanEncoder.Nf(Codec, (Phase == 1));
                huffmanEncoder.cG();
                if (Phase == 1)
                    Codec.FlushBits();
                Phase = (Phase == 1) ? 2 : 0;
                return CompressInto(output, offset, length);
            }
            // Phase 2 only drains remaining output.
            if (Phase == 2)
            {
                return CompressInto(output, offset, length);
            }
            return 0;
        }
    }
}
