/*
 * Builds a decoding table from per-symbol code lengths and decodes symbols from a BitInput. The
 * first 512 entries are indexed by the next 9 input bits, and codes of 10 to 15 bits go through
 * sub-tables stored after them. An entry packs symbol << 4 | length. A sub-table pointer instead
 * packs the negated start index << 4 | its longest length, which makes it negative.
 */
namespace App.Metadata
{
    internal sealed class HuffmanTable
    {
        private short[] table;

        /// <summary>
        /// Lengths 0-143 get 8 bits, 144-255 get 9, 256-279 get 7 and 280-287 get 8. A rejection
        /// with cu() value 101 yields null.
        /// </summary>
        internal static HuffmanTable CreateFixedLiteralTree()
        {
            int i;
            try
            {
                byte[] lengths = new byte[288];
                for (i = 0; i < 144; i++)
                    lengths[i] = 8;
                for (; i < 256; i++)
                    lengths[i] = 9;
                for (; i < 280; i++)
                    lengths[i] = 7;
                for (; i < 288; i++)
                    lengths[i] = 8;
                return new HuffmanTable(lengths);
            }
            catch (ArchiveException ex)
            {
                if (ex.cu() == 101) return null;
                throw ex;
            }
        }
        /// <summary>
        /// All 32 distance symbols get 5 bits.
        /// </summary>
        internal static HuffmanTable CreateFixedDistanceTree()
        {
            try
            {
                byte[] lengths = new byte[32];
                for (int i = 0; i < 32; i++)
                    lengths[i] = 5;
                return new HuffmanTable(lengths);
            }
            catch (ArchiveException ex)
            {
                if (ex.cu() == 101)
                    return null;
                throw ex;
            }
        }
        internal HuffmanTable(byte[] lengths)
        {
            Build(lengths);
        }
        /// <summary>
        /// Counts codes per length, assigns canonical first codes and sizes the table, then fills
        /// it.
        /// </summary>
        private void Build(byte[] lengths)
        {
            int[] counts = new int[16];
            for (int i = 0; i < 16; i++)
                counts[i] = 0;
            int[] nextCode = new int[16];
            for (int i = 0; i < 16; i++)
                nextCode[i] = 0;
            for (int i = 0; i < lengths.Length; i++)
            {
                if (lengths[i] > 0)
                    counts[lengths[i]]++;
            }
            int code = 0;
            int size = 512;
            // Codes are kept left-aligned in 16 bits: each code of length n adds 1 << (16 - n), so
            // a complete set ends at 65536. Example: two codes of length 1 add 32768 each.
            for (int bits = 1; bits <= 15; ++bits)
            {
                nextCode[bits] = code;
                code += counts[bits] << (16 - bits);
                // For lengths 10 and up, each 9-bit prefix the codes touch needs a sub-table of 1
                // << (bits - 9) entries; mask 130944 keeps bits 7 to 16, and the shift adds
                // exactly that count.
                if (bits >= 10)
                {
                    int start = nextCode[bits] & 130944;
                    int end = code & 130944;
                    size += (end - start) >> (16 - bits);
                }
            }
            // Totals that are not a multiple of 32768, or that exceed 65536, are rejected with
            // 101.
            if ((code & 32767) != 0 || code > 65536)
                throw new ArchiveException(101, "Code lengths don't add up ");
            this.table = new short[size];
            int treePointer = 512;
            // Space is handed out from the longest length down. A prefix shared by two lengths
            // falls in the longer length's range, so its sub-table is sized for the longer codes.
            for (int bits = 15; bits >= 10; --bits)
            {
                int end = code & 130944;
                code -= counts[bits] << (16 - bits);
                int start = code & 130944;
                for (int i = start; i < end; i += 1 << 7)
                {
                    this.table[ukp.cN(i)] = (short)((-treePointer << 4) | bits);
                    treePointer += 1 << (bits - 9);
                }
            }
            for (int symbol = 0; symbol < lengths.Length; symbol++)
            {
                int bits = lengths[symbol];
                if (bits != 0)
                {
                    code = nextCode[bits];
                    int reversed = ukp.cN(code);
                    // A short code fills every first-level slot that shares its low bits, stepping
                    // by 1 << bits; a 7-bit code fills 4 of the 512 slots.
                    if (bits <= 9)
                    {
                        do
                        {
                            this.table[reversed] = (short)((symbol << 4) | bits);
                            reversed += 1 << bits;
                        } while (reversed < 512);
                    }
                    else
                    {
                        // A long code finds its sub-table through the pointer entry at its low 9
                        // bits and fills each slot there that matches its remaining bits.
                        int subTree = this.table[reversed & 511];
                        int treeLength = 1 << (subTree & 15);
                        subTree = -(subTree >> 4);
                        do
                        {
                            this.table[subTree | (reversed >> 9)] = (short)((symbol << 4) | bits);
                            reversed += 1 << bits;
                        } while (reversed < treeLength);
                    }
                    // Next code of this length in canonical order.
                    nextCode[bits] = code + (1 << (16 - bits));
                }
            }
        }
        /// <summary>
        /// Returns the next symbol, or -1 when too few bits are available, in which case nothing is
        /// consumed.
        /// </summary>
        public int DecodeSymbol(BitInput input)
        {
            int lookahead = input.PeekBits(9);
            if (lookahead >= 0)
            {
                int entry = this.table[lookahead];
                if (entry >= 0)
                {
                    input.DropBits(entry & 15);
                    return entry >> 4;
                }
                int subTree = -(entry >> 4);
                int treeBits = entry & 15;
                // The sub-table index comes from the input bits above the first 9.
                lookahead = input.PeekBits(treeBits);
                if (lookahead >= 0)
                {
                    entry = this.table[subTree | (lookahead >> 9)];
                    input.DropBits(entry & 15);
                    return entry >> 4;
                }
                // Near the end of input the lookup uses whatever bits exist, and it succeeds only
                // if the code found is no longer than those bits.
                int available = input.BitCount();
                lookahead = input.PeekBits(available);
                entry = this.table[subTree | (lookahead >> 9)];
                if ((entry & 15) > available)
                    return -1;
                input.DropBits(entry & 15);
                return entry >> 4;
            }
            else
            {
                int available = input.BitCount();
                lookahead = input.PeekBits(available);
                int entry = this.table[lookahead];
                if (entry >= 0 && (entry & 15) <= available)
                {
                    input.DropBits(entry & 15);
                    return entry >> 4;
                }
                return -1;
            }
        }
    }
}
