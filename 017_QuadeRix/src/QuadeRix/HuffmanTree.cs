/*
 * Builds length-limited canonical Huffman codes from symbol counts for the deflate writer and,
 * through a second constructor, decoding tables from code lengths for reading. On the encoding
 * side, callers fill Counts, call Build to get Lengths and bit-reversed Codes, then call SetOutput
 * before WriteSymbol. Build merges the two lightest nodes from a heap until one root remains and
 * has the root write the lengths. It then shortens any length over MaxBits, redistributing the
 * code space, and assigns canonical codes in symbol order. The decoding table is filled once in
 * its constructor and read only by w.
 */
using QuadeRix;
namespace QuadeRix {
    internal class HuffmanTree
    {
        /// <summary>
        /// Extra slots past MaxBits in overflowCounts, so lengths up to MaxBits + 99 can be
        /// recorded.
        /// </summary>
        private const int OverflowSlack = 100;
        public byte MaxBits;
        public short[] Counts;
        public short[] Codes;
        public byte[] Lengths;

        /// <summary>
        /// Bit reversal of each 4-bit value, e.g. 1 (0001) to 8 (1000); the static constructor
        /// builds the upper twelve entries by adding 2, 1 and 3 to the first four.
        /// </summary>
        private static byte[] BitReverseTable;

        private ConnectionEventSink.HandlerState output;

        static HuffmanTree() {
            BitReverseTable = null;
            BitReverseTable = new byte[16];
            BitReverseTable[0] = 0;
            BitReverseTable[1] = 8;
            BitReverseTable[2] = 4;
            BitReverseTable[3] = 12;
            for (var index = 0; index < 4; index++) {
                BitReverseTable[4 + index] = (byte) (BitReverseTable[index] + 2 & 15);
                BitReverseTable[8 + index] = (byte) (BitReverseTable[index] + 1 & 15);
                BitReverseTable[12 + index] = (byte) (BitReverseTable[index] + 3 & 15);
            }
        }

        /// <summary>
        /// Reverses a 16-bit value one nibble at a time, the low nibble moving to the top; value
        /// must be below 65536. For example, 0x8000 becomes 1.
        /// </summary>
        public static short ReverseBits(int value) {
            var reversed = (short) (BitReverseTable[value & 15] << 12 | BitReverseTable[value >> 4 & 15] << 8 | BitReverseTable[value >> 8 & 15] << 4 | BitReverseTable[value >> 12] & 15);
            return reversed;
        }

        public HuffmanTree (int symbolCount, int maxBits) {
            this.output = new ConnectionEventSink.HandlerState();
            MaxBits = 15;
            this.output.target = null;
            MaxBits = (byte) maxBits;
            Counts = new short[symbolCount];
            this.Codes = new short[symbolCount];
            Lengths = new byte[symbolCount];
            for (var index = 0; index < symbolCount; index++) {
                Counts[index] = 0;
                this.Codes[index] = 0;
                Lengths[index] = 0;
            }
        }

        /// <summary>
        /// A ProtocolException with code 132 anywhere in these steps leads to HandleSingleSymbol
        /// instead of new codes; any other code is rethrown.
        /// </summary>
        public void Build() {
            try {
                var root = BuildTree(Counts);
                (root as HuffmanNode).WriteCodes(Lengths, 0);
                var lengthCounts = LimitLengths(Lengths);
                AssignCodes(Lengths, (short[]) lengthCounts);
            } catch (ProtocolException error) {
                if (error.GetErrorCode() == 132) {
                    this.HandleSingleSymbol();
                } else {
                    throw error;
                }
            }
        }

        public void SetOutput(BitBuffer buffer) {
            output.target = buffer;
        }

        public void WriteSymbol(int symbol) {
            this.output.target.WriteBits(this.Codes[symbol], Lengths[symbol]);
        }

        /// <summary>
        /// One past the last symbol with a nonzero length, never less than 1; it gives HLIT and
        /// HDIST, leaving trailing unused symbols out.
        /// </summary>
        public int CountUsedSymbols() {
            var last = Lengths.Length - 1;
            while (Lengths[last] == 0 && last > 0) {
                last--;
            }
            var used = last + 1;
            return used;
        }

        /// <summary>
        /// Repeatedly replaces the two nodes ExtractMin returns with their parent until one node,
        /// the root, remains.
        /// </summary>
        private HuffmanNode BuildTree(short[] counts) {
            var heap = new HuffmanHeap(counts, counts.Length);
            while (heap.Count > 1) {
                var first = heap.ExtractMin();
                var second = heap.ExtractMin();
                heap.Insert(new HuffmanNode(first as HuffmanNode, second as HuffmanNode));
            }

            var root = heap.ExtractMin();
            return (HuffmanNode) root;
        }

        /// <summary>
        /// Lengthens symbols to pay back overflow. Searching down from MaxBits - 1 for a length in
        /// use, it moves one symbol from bits to bits + 1, which takes 1 &lt;&lt; (MaxBits - bits)
        /// off overflow, and continues one bit longer each step until overflow is used up or
        /// MaxBits is reached.
        /// </summary>
        private void RebalanceLengths(byte[] lengths, short[] lengthCounts, int overflow) {
            int bits;
            bits = MaxBits;
            while (true) {
                if (lengthCounts[bits = bits - 1] != 0) {
                    do {
                        lengthCounts[bits]--;
                        lengthCounts[bits + 1]++;
                        overflow -= 1 << (MaxBits - bits);
                        bits++;
                    } while (overflow > 0 && bits < MaxBits);

                    if (overflow <= 0) {
                        break;
                    }
                }
            }

            // An overshoot is given back by moving overflow / 2 symbols from MaxBits to MaxBits -
            // 1; for example, -2 moves one symbol.
            if (overflow < 0) {
                lengthCounts[(int) MaxBits] += (short) (overflow / 2);
                lengthCounts[MaxBits - 1] -= (short) (overflow / 2);
            }

            // With the per-length counts settled, lengths are reassigned in ExtractMin order from
            // a fresh heap, the first symbols out taking the longest length.
            try {
                var heap = new HuffmanHeap(Counts, Counts.Length);
                for (var length = (int) MaxBits; length >= 1; length--) {
                    for (var count = 0; count < lengthCounts[length]; count++) {
                        lengths[heap.ExtractMin().Symbol] = (byte) length;
                    }
                }
            } catch (ProtocolException error) {
                if (error.GetErrorCode() == 132) {
                    throw new ConnectionException(199, "Unexpected trivial heap.");
                }

                throw error;
            }
        }

        /// <summary>
        /// Walks from the longest recordable length down to MaxBits + 1, adding the symbols at each
        /// length plus half the carry from below. For MaxBits 15 with two symbols at 17 bits and
        /// one at 16, it adds 2 at 17, then 1 + 1 at 16, giving 4.
        /// </summary>
        private int CountOverflow(byte[] overflowCounts) {
            var overflow = 0;
            var carry = 0;
            for (var bits = MaxBits + OverflowSlack - 1;
                bits >= MaxBits + 1;
                bits--) {
                if (carry % 2 != 0) {
                    throw new ConnectionException(199, "Uneven overflow.");
                }

                carry /= 2;
                overflow += overflowCounts[bits] + carry;
                carry += overflowCounts[bits];
            }

            var result = overflow;
            return result;
        }

        /// <summary>
        /// Clamps every length over MaxBits to MaxBits, tallying how many came from each longer
        /// length, and returns the number of symbols at each length, with index 0 counting unused
        /// ones; RebalanceLengths runs only if something was clamped.
        /// </summary>
        private short[] LimitLengths(byte[] lengths) {
            var overflowCounts = new byte[MaxBits + OverflowSlack];
            for (var index = 0; index < MaxBits + OverflowSlack; index++) {
                overflowCounts[index] = 0;
            }

            var overflowed = false;
            var lengthCounts = new short[MaxBits + 1];
            for (var index = 0; index <= MaxBits; index++) {
                lengthCounts[index] = 0;
            }

            for (var index = 0; index < lengths.Length; index++) {
                if (lengths[index] > MaxBits) {
                    overflowCounts[(int) lengths[index]]++;
                    lengths[index] = MaxBits;
                    overflowed = true;
                }

                lengthCounts[(int) lengths[index]]++;
            }

            if (overflowed) {
                RebalanceLengths(lengths, lengthCounts, CountOverflow(overflowCounts));
            }

            var result = lengthCounts;
            return result;
        }

        /// <summary>
        /// Gives each length its first code, left-aligned in 16 bits, after all shorter codes; a
        /// complete code fills exactly 65536. For example, lengths 1, 2, 2 start at 0, 0x8000 and
        /// 0xC000, which reverse to 0, 1 and 3 for sending low bit first.
        /// </summary>
        private void AssignCodes(byte[] lengths, short[] lengthCounts) {
            var code = 0;
            // Unused symbols were counted at length 0 and take no code space.
            lengthCounts[0] = 0;
            var nextCodes = new int[MaxBits + 1];
            for (var bits = 1; bits <= MaxBits; bits++) {
                nextCodes[bits] = code;
                code += (int) (lengthCounts[bits] << (16 - bits));
            }

            if (code != 65536) {
                throw new ConnectionException(199, "Codes do not add up");
            }

            for (var symbol = 0; symbol < lengths.Length; symbol++) {
                if (lengths[symbol] != 0) {
                    this.Codes[symbol] = ReverseBits(nextCodes[(int) lengths[symbol]]);
                    nextCodes[(int) lengths[symbol]] += 1 << (16 - lengths[symbol]);
                }
            }
        }

        /// <summary>
        /// Gives length 1 to the first symbol with a nonzero count, or to symbol 0 when every count
        /// is zero; Codes are left as they are, zero on a new tree.
        /// </summary>
        private void HandleSingleSymbol() {
            var symbol = 0;
            while (symbol < Counts.Length && Counts[symbol] == 0) {
                symbol++;
            }

            if (symbol != Counts.Length) {
                Lengths[symbol] = 1;
            }
            else {
                Lengths[0] = 1;
            }
        }
    
        // The decoding side, for the inflater (DecoderBase in CompressionStreams.cs): a tree built from
        // the code lengths of its symbols; w reads the next symbol (-1 while too few bits are
        // there); b() and F() give the fixed literal/length and distance codes of RFC 1951.
        private static readonly HuffmanTree FixedLiterals = FixedTree(288);

        private static readonly HuffmanTree FixedDistances = FixedTree(32);

        // Entries for codes of up to 9 bits hold symbol << 4 | length; longer codes point, as
        // -(subtable << 4) | length, to a subtable indexed by the bits after the first nine.
        private short[] decodeTable;

        /// <summary>
        /// Fixed code lengths: 5 bits for each of 32 distance codes and, for 288 literal/length
        /// codes, 8 bits below 144, 9 below 256, 7 below 280 and 8 for the rest.
        /// </summary>
        private static HuffmanTree FixedTree(int count) {
            var lengths = new byte[count];
            for (var i = 0; i < count; i++) {
                lengths[i] = (byte) (count == 32 ? 5 : i < 144 ? 8 : i < 256 ? 9 : i < 280 ? 7 : 8);
            }
            return new HuffmanTree(lengths);
        }

        // Not ReverseBits: its table is filled by the static constructor, after the fixed trees.
        private static int Reverse16(int code) {
            // Reverses all 16 bits, so 1 becomes 0x8000.
            var result = 0;
            for (var i = 0; i < 16; i++) {
                result = (result << 1) | (code & 1);
                code >>= 1;
            }
            return result;
        }

        public static HuffmanTree b() {
            return FixedLiterals;
        }

        public static HuffmanTree F() {
            return FixedDistances;
        }

        /// <summary>
        /// Counts the codes of each length and the left-aligned first code per length, as
        /// AssignCodes does, then sizes decodeTable.
        /// </summary>
        public HuffmanTree(byte[] lengths) {
            var counts = new int[16];
            var nextCode = new int[16];
            foreach (var bits in lengths) {
                if (bits > 0) counts[bits]++;
            }
            var code = 0;
            var size = 512;
            for (var bits = 1; bits <= 15; bits++) {
                nextCode[bits] = code;
                code += counts[bits] << (16 - bits);
                // For lengths of 10 or more, each new 9-bit prefix (masked by 0x1ff80) in this
                // length's range reserves 1 << (bits - 9) subtable entries: 2 for 10 bits, 64 for
                // 15.
                if (bits >= 10) {
                    size += ((code & 0x1ff80) - (nextCode[bits] & 0x1ff80)) >> (16 - bits);
                }
            }
            decodeTable = new short[size];
            var pointer = 512;
            // Subtables are handed out from the longest length down, so each prefix holding a code
            // of 10 or more bits gets one, sized by its longest code. Each subtable also starts at
            // a multiple of its size, which lets sub | index below act as an addition.
            for (var bits = 15; bits >= 10; bits--) {
                var last = code & 0x1ff80;
                code -= counts[bits] << (16 - bits);
                for (var i = code & 0x1ff80; i < last; i += 1 << 7) {
                    decodeTable[Reverse16(i)] = (short) ((-pointer << 4) | bits);
                    pointer += 1 << (bits - 9);
                }
            }
            for (var symbol = 0; symbol < lengths.Length; symbol++) {
                int bits = lengths[symbol];
                if (bits == 0) continue;
                code = nextCode[bits];
                var reversed = Reverse16(code);
                // A code of up to 9 bits fills every main entry whose low bits match it, stepping
                // by 1 << bits; a 7-bit code fills 4 of the 512.
                if (bits <= 9) {
                    do {
                        decodeTable[reversed] = (short) ((symbol << 4) | bits);
                        reversed += 1 << bits;
                    } while (reversed < 512);
                } else {
                    int sub = decodeTable[reversed & 511];
                    var subLength = 1 << (sub & 15);
                    sub = -(sub >> 4);
                    do {
                        decodeTable[sub | (reversed >> 9)] = (short) ((symbol << 4) | bits);
                        reversed += 1 << bits;
                    } while (reversed < subLength);
                }
                // The next code of this length, one step of 1 << (16 - bits) up in left-aligned
                // form.
                nextCode[bits] = code + (1 << (16 - bits));
            }
        }

        /// <summary>
        /// Looks up q(9) in the main table; a nonnegative entry gives the symbol in its upper bits
        /// and the code length in its low four, which goes to U. A negative entry names a subtable
        /// and its bit count; those bits, or AvailableBits() bits when q gives a negative value,
        /// index the subtable. It returns -1 if the code found is longer than the bits used.
        /// </summary>
        public int w(CertificateSettings input) {
            var look = input.q(9);
            int symbol;
            if (look >= 0) {
                symbol = decodeTable[look];
                if (symbol >= 0) {
                    input.U(symbol & 15);
                    return symbol >> 4;
                }
                var sub = -(symbol >> 4);
                var bits = symbol & 15;
                look = input.q(bits);
                if (look < 0) {
                    bits = input.AvailableBits();
                    look = input.q(bits);
                }
                symbol = decodeTable[sub | (look >> 9)];
                if ((symbol & 15) > bits) return -1;
                input.U(symbol & 15);
                return symbol >> 4;
            }
            // When q(9) is negative, AvailableBits() bits index the main table directly; a
            // subtable pointer or a code longer than that count gives -1.
            var available = input.AvailableBits();
            look = input.q(available);
            symbol = decodeTable[look];
            if (symbol < 0 || (symbol & 15) > available) return -1;
            input.U(symbol & 15);
            return symbol >> 4;
        }
    }
}
