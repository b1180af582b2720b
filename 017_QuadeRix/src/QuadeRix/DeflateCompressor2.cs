/*
 * Buffers one deflate block of up to 16384 literals and matches, counting literal/length and
 * distance symbol frequencies as entries arrive, and writes the block as an RFC 1951
 * dynamic-Huffman block. A caller adds entries with AddLiteral and AddMatch until one returns
 * true, then calls WriteBlock, then calls Reset before the next block, because WriteBlock clears
 * neither Position nor the trees. WriteBlock builds both trees and run-length encodes their code
 * lengths through SymbolTree. It then builds the 19-symbol code-length tree from those run symbols
 * and writes the header, the tree descriptions and the buffered entries.
 */
using QuadeRix;
namespace QuadeRix {
    internal sealed class DeflateCompressor2
    {
        public const int BlockSize = 16384;
        internal SymbolTree LiteralTree;
        internal SymbolTree DistanceTree;
        internal HuffmanTree CodeLengthTree;
        /// <summary>
        /// Holds a literal byte or, for a match, the match length minus 3.
        /// </summary>
        internal byte[] Literals;
        /// <summary>
        /// 0 marks a literal; any other value is the match distance.
        /// </summary>
        internal short[] Distances;
        internal int Position;

        /// <summary>
        /// The RFC 1951 order in which code-length code lengths are sent, so rarely used ones fall
        /// at the end and can be dropped.
        /// </summary>
        internal byte[] LengthOrder = new byte[19];

        public DeflateCompressor2 () {
            LengthOrder[0] = 16;
            LengthOrder[1] = 17;
            LengthOrder[2] = 18;
            LengthOrder[3] = 0;
            LengthOrder[4] = 8;
            LengthOrder[5] = 7;
            LengthOrder[6] = 9;
            LengthOrder[7] = 6;
            LengthOrder[8] = 10;
            LengthOrder[9] = 5;
            LengthOrder[10] = 11;
            LengthOrder[11] = 4;
            LengthOrder[12] = 12;
            LengthOrder[13] = 3;
            LengthOrder[14] = 13;
            LengthOrder[15] = 2;
            LengthOrder[16] = 14;
            LengthOrder[17] = 1;
            LengthOrder[18] = 15;
            LiteralTree = new SymbolTree(286, 15);
            DistanceTree = new SymbolTree(30, 15);
            CodeLengthTree = new HuffmanTree(19, 7);
            Literals = new byte[16384];
            Distances = new short[16384];
            Position = 0;
        }

        /// <summary>
        /// New trees start with empty counts, lengths and run-length symbols; the buffers are
        /// zeroed and Position returns to 0.
        /// </summary>
        public void Reset() {
            LiteralTree = new SymbolTree(286, 15);
            DistanceTree = new SymbolTree(30, 15);
            CodeLengthTree = new HuffmanTree(19, 7);
            for (var index = 0; index < 16384; index++) {
                Literals[index] = 0;
                Distances[index] = 0;
            }

            Position = 0;
        }

        /// <summary>
        /// Maps a match length minus 3 (0..255) to its literal/length code; each halving while the
        /// value is 8 or more moves up one group of four codes. For example, 10 (length 13) halves
        /// once to 5 with base 261, giving 266; 0 gives 257, and 255 (length 258) gives 285.
        /// </summary>
        private int LengthCode(int length) {
            int code;
            if (length == 255) {
                code = 285;
            }
            else {
                int baseCode;
                for (baseCode = 257; length >= 8; length >>= 1) {
                    baseCode += 4;
                }

                code = baseCode + length;
            }

            return code;
        }

        /// <summary>
        /// Maps a distance of 1..32768 to its code by shifting distance - 1 right by 8, 4, 2 and 1
        /// bits in turn, each shift adding twice its size to the base. For example, 5 gives 4, then
        /// base 2 and value 2, so code 4; 600 gives 599, then 16 + (599 &gt;&gt; 8) = 18.
        /// </summary>
        private int DistanceCode(int distance) {
            distance--;
            var baseCode = 0;
            if (distance > 511) {
                baseCode += 16;
                distance >>= 8;
            }

            if (distance > 31) {
                baseCode += 8;
                distance >>= 4;
            }

            if (distance > 7) {
                baseCode += 4;
                distance >>= 2;
            }

            if (distance > 3) {
                baseCode += 2;
                distance >>= 1;
            }

            var code = baseCode + distance;
            return code;
        }

        /// <summary>
        /// Returns true once the buffer holds 16384 entries; the block must be written before the
        /// next add, which would index past the arrays.
        /// </summary>
        public bool AddLiteral(int literal) {
            Literals[Position] = (byte) literal;
            Distances[Position] = 0;
            Position++;
            LiteralTree.Counts[literal]++;
            var full = Position == 16384;
            return full;
        }

        public bool AddMatch(int length, int distance) {
            Literals[Position] = (byte) (length - 3);
            // A distance of 32768 wraps to a negative short here; WriteBlock masks it back with
            // 65535.
            Distances[Position] = (short) distance;
            Position++;
            LiteralTree.Counts[LengthCode(length - 3)]++;
            DistanceTree.Counts[DistanceCode(distance)]++;
            var full = Position == 16384;
            return full;
        }

        public void WriteBlock(BitBuffer output, bool isFinal) {
            // Counts the end-of-block symbol 256 once; it is written after the entries.
            LiteralTree.Counts[256]++;
            LiteralTree.Build();
            DistanceTree.Build();
            LiteralTree.RunLengthEncode();
            DistanceTree.RunLengthEncode();
            // The code-length tree is built from the run symbols of both trees, so RunLengthEncode
            // must come before these counts.
            LiteralTree.CountFrequencies(CodeLengthTree);
            DistanceTree.CountFrequencies(CodeLengthTree);
            CodeLengthTree.Build();
            // HCLEN is at least 4 and ends at the last nonzero length in LengthOrder; after the
            // first nonzero found from the top, index drops below the new count and the loop
            // stops.
            var codeLengthCount = 4;
            for (var index = 18;
                index > codeLengthCount;
                index--) {
                if (CodeLengthTree.Lengths[(int) LengthOrder[index]] != 0) {
                    codeLengthCount = index + 1;
                }
            }

            // Header: final flag, block type 2, then HLIT, HDIST and HCLEN, each as a count minus
            // its minimum.
            output.WriteBits(isFinal ? 1 : 0, 1);
            output.WriteBits(2, 2);
            output.WriteBits(LiteralTree.CountUsedSymbols() - 257, 5);
            output.WriteBits(DistanceTree.CountUsedSymbols() - 1, 5);
            output.WriteBits(codeLengthCount - 4, 4);
            for (var index = 0; index < codeLengthCount; index++) {
                output.WriteBits(CodeLengthTree.Lengths[(int) LengthOrder[index]], 3);
            }

            LiteralTree.WriteTo(output, CodeLengthTree);
            DistanceTree.WriteTo(output, CodeLengthTree);
            LiteralTree.SetOutput(output);
            DistanceTree.SetOutput(output);
            for (var index = 0; index < Position; index++) {
                if (Distances[index] == 0) {
                    LiteralTree.WriteSymbol(Literals[index] & 255);
                }
                else {
                    var length = Literals[index] & 255;
                    var distance = Distances[index] & 65535;
                    var lengthCode = LengthCode(length);
                    var distanceCode = DistanceCode(distance);
                    LiteralTree.WriteSymbol(lengthCode);
                    // Codes 261..284 carry (code - 261) / 4 extra length bits, so 266 carries 1
                    // bit; codes 257..260 and 285 carry none.
                    if (lengthCode >= 261 && lengthCode <= 284) {
                        var extraBits = (lengthCode - 261) / 4;
                        output.WriteBits(length & (1 << extraBits) - 1, extraBits);
                    }

                    DistanceTree.WriteSymbol(distanceCode);
                    // Codes 4 and up carry (code - 2) / 2 extra bits of distance - 1; for example,
                    // distance 6 has code 4 and sends a 1 bit.
                    if (distanceCode >= 4) {
                        var extraBits = (distanceCode - 2) / 2;
                        output.WriteBits(distance - 1 & (1 << extraBits) - 1, extraBits);
                    }
                }
            }

            LiteralTree.WriteSymbol(256);
        }

        internal sealed class ByteHolder
        {
            internal byte[] Data;

            internal ByteHolder () {}
        }
    }
}
