/*
 * Collects one block of LZ77 output as literals and length/distance pairs, counting symbol
 * frequencies as they arrive, and writes the block in DEFLATE dynamic-Huffman form. AddLiteral and
 * AddMatch fill parallel arrays and report when the 16384-entry buffer is full. WriteBlock then
 * builds the literal/length, distance and code-length trees, writes the header and symbols to an
 * OutputBuffer. Reset must follow before the next block, because the trees keep their frequencies
 * and run-length symbols.
 */
namespace QuadeRix
{
    internal sealed class BlockWriter
    {
        internal sealed class BlockHeader
        {
            internal long Start;
            internal long End;
            internal bool IsFinal;
            internal bool IsStored;
            internal BlockHeader()
            {
            }
        }

        public const int BlockSize = 16384;
        internal CodeTree LitLenTree;
        internal CodeTree DistTree;
        internal CodeBuilder CodeLenTree;
        /// <summary>
        /// Holds the literal byte, or the match length minus 3 when the same slot of distances is
        /// nonzero; a distance of zero marks a literal.
        /// </summary>
        internal byte[] literals;
        internal short[] distances;
        internal int SymbolCount;

        /// <summary>
        /// The order in which WriteBlock sends the code-length tree's 3-bit lengths; trailing zero
        /// entries in this order are left out, but never fewer than four entries are sent.
        /// </summary>
        internal byte[] CodeLengthOrder = new byte[]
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
        public BlockWriter()
        {
            this.LitLenTree = new CodeTree(286, 15);
            this.DistTree = new CodeTree(30, 15);
            this.CodeLenTree = new CodeBuilder(19, 7);
            this.literals = new byte[BlockWriter.BlockSize];
            this.distances = new short[BlockWriter.BlockSize];
            this.SymbolCount = 0;
        }

        /// <summary>
        /// New trees are needed because frequencies only ever grow and BuildRunLengths appends from
        /// each tree's current SymbolCount.
        /// </summary>
        public void Reset()
        {
            this.LitLenTree = new CodeTree(286, 15);
            this.DistTree = new CodeTree(30, 15);
            this.CodeLenTree = new CodeBuilder(19, 7);
            for (int num = 0; num < BlockWriter.BlockSize; num++)
            {
                this.literals[num] = 0;
                this.distances[num] = 0;
            }

            this.SymbolCount = 0;
        }

        /// <summary>
        /// Maps a match length already reduced by 3 (0..255) to a literal/length symbol; each
        /// halving above 7 moves four codes up. Example: 20 (length 23) halves to 10 and then 5,
        /// giving 257 + 8 + 5 = 270. The value 255 is the single length 258 and gets 285.
        /// </summary>
        private int LengthCode(int length)
        {
            if (length == 255)
            {
                return 285;
            }

            int num = 257;
            while (length >= 8)
            {
                num += 4;
                length >>= 1;
            }

            int result = num + length;
            return result;
        }

        /// <summary>
        /// Maps a distance of 1..32768 to one of the 30 distance symbols by narrowing distance-1 in
        /// steps of 8, 4, 2 and 1 bits; each step adds twice the bits it drops. Example: 100
        /// becomes 99, then 6 after the 4-bit shift (+8), then 3 after the 1-bit shift (+2), giving
        /// code 13.
        /// </summary>
        private int DistanceCode(int distance)
        {
            distance--;
            int num = 0;
            if (distance > 511)
            {
                num += 16;
                distance >>= 8;
            }

            if (distance > 31)
            {
                num += 8;
                distance >>= 4;
            }

            if (distance > 7)
            {
                num += 4;
                distance >>= 2;
            }

            if (distance > 3)
            {
                num += 2;
                distance >>= 1;
            }

            int result = num + distance;
            return result;
        }

        /// <summary>
        /// Returns true once BlockSize symbols are held; the caller must then write and reset
        /// before adding more, or the next call indexes past the arrays.
        /// </summary>
        public bool AddLiteral(int b)
        {
            this.literals[this.SymbolCount] = (byte)b;
            this.distances[this.SymbolCount] = 0;
            this.SymbolCount++;
            this.LitLenTree.Frequencies[b]++;
            bool result = this.SymbolCount == BlockWriter.BlockSize;
            return result;
        }

        public bool AddMatch(int L, int D)
        {
            // Storing L-3 lets lengths 3..258 fit in a byte. A match distance is never zero, so
            // this slot stays distinct from a literal.
            this.literals[this.SymbolCount] = (byte)(L - 3);
            this.distances[this.SymbolCount] = (short)D;
            this.SymbolCount++;
            this.LitLenTree.Frequencies[this.LengthCode(L - 3)]++;
            this.DistTree.Frequencies[this.DistanceCode(D)]++;
            bool result = this.SymbolCount == BlockWriter.BlockSize;
            return result;
        }

        public void WriteBlock(OutputBuffer output, bool isFinal)
        {
            // The end-of-block symbol 256 is counted once here so that it gets a code; it is
            // written after all stored symbols.
            this.LitLenTree.Frequencies[256]++;
            this.LitLenTree.BuildCodes();
            this.DistTree.BuildCodes();
            this.LitLenTree.BuildRunLengths();
            this.DistTree.BuildRunLengths();
            // Both trees' run-length symbols feed one shared code-length tree, so its codes can be
            // built only after both CountCodes calls.
            this.LitLenTree.CountCodes(this.CodeLenTree);
            this.DistTree.CountCodes(this.CodeLenTree);
            this.CodeLenTree.BuildCodes();
            // num ends as the count of code-length entries to send: one past the last nonzero
            // entry in CodeLengthOrder, and at least 4, because the 4-bit field below stores
            // num-4.
            int num = 4;
            for (int num2 = 18; num2 >= num; num2--)
            {
                if (this.CodeLenTree.Lengths[(int)this.CodeLengthOrder[num2]] != 0)
                {
                    num = num2 + 1;
                }
            }

            // The header holds the final-block bit, block type 2, then the literal/length,
            // distance and code-length counts, each minus its minimum.
            output.WriteBits(isFinal ? 1 : 0, 1);
            output.WriteBits(2, 2);
            output.WriteBits(this.LitLenTree.GetUsedCount() - 257, 5);
            output.WriteBits(this.DistTree.GetUsedCount() - 1, 5);
            output.WriteBits(num - 4, 4);
            for (int num2 = 0; num2 < num; num2++)
            {
                output.WriteBits((int)this.CodeLenTree.Lengths[(int)this.CodeLengthOrder[num2]], 3);
            }

            this.LitLenTree.WriteTree(output, this.CodeLenTree);
            this.DistTree.WriteTree(output, this.CodeLenTree);
            this.LitLenTree.SetSink(output);
            this.DistTree.SetSink(output);
            for (int num2 = 0; num2 < this.SymbolCount; num2++)
            {
                if (this.distances[num2] == 0)
                {
                    this.LitLenTree.WriteSymbol((int)this.literals[num2] & 255);
                }
                else
                {
                    int num3 = (int)this.literals[num2] & 255;
                    int num4 = (int)this.distances[num2] & 65535;
                    int num5 = this.LengthCode(num3);
                    int num6 = this.DistanceCode(num4);
                    this.LitLenTree.WriteSymbol(num5);
                    // Symbols 261..284 carry (code-261)/4 extra bits with the low bits of the
                    // stored length; up to 264 that is 0 bits, and 285 has none. Example: stored
                    // 20 gives code 270, two extra bits with value 0.
                    if (num5 >= 261 && num5 <= 284)
                    {
                        int num7 = (num5 - 261) / 4;
                        output.WriteBits(num3 & (1 << num7) - 1, num7);
                    }

                    this.DistTree.WriteSymbol(num6);
                    // Distance symbols from 4 upward carry (code-2)/2 extra bits taken from
                    // distance-1. For 100 (code 13) that is 5 bits with value 99 & 31 = 3.
                    if (num6 >= 4)
                    {
                        int num8 = (num6 - 2) / 2;
                        output.WriteBits(num4 - 1 & (1 << num8) - 1, num8);
                    }
                }
            }

            this.LitLenTree.WriteSymbol(256);
        }

        internal static void SortList<T0>(T0 list, int key1, int key2) where T0 : System.Collections.ArrayList
        {
            list.Sort();
        }
    }
}
