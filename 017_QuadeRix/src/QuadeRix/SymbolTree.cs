/*
 * Adds to a Huffman tree the run-length form of its code lengths used in a deflate dynamic header.
 * RunLengthEncode turns Lengths into code-length symbols 0..18 with extra bits, CountFrequencies
 * tallies those symbols into the code-length tree, and WriteTo writes them with that tree's codes.
 * These calls come after Build and in that order, with the code-length tree built between
 * CountFrequencies and WriteTo.
 */
using QuadeRix;
namespace QuadeRix {
    internal sealed class SymbolTree : HuffmanTree
    {
        internal byte[] Symbols;
        internal int[] Extra;
        internal int[] ExtraBits;

        internal int Count = 0;

        public SymbolTree (int symbolCount, int maxBits) : base(symbolCount, maxBits) {
            Count = 0;
        }

        /// <summary>
        /// Counts how many lengths from start equal value, stopping at maxRun or the end of
        /// Lengths.
        /// </summary>
        private int CountRun(int value, int start, int maxRun) {
            var run = 0;
            while (start < base.Lengths.Length && run < maxRun && base.Lengths[start++] == value) {
                run++;
            }

            var result = run;
            return result;
        }

        /// <summary>
        /// Count is not cleared here, so each tree instance is encoded once; a new tree starts from
        /// 0.
        /// </summary>
        public void RunLengthEncode() {
            var index = 0;
            Symbols = new byte[base.Lengths.Length];
            this.Extra = new int[base.Lengths.Length];
            ExtraBits = new int[base.Lengths.Length];
            while (index < base.Lengths.Length) {
                if (base.Lengths[index] == 0) {
                    // Zero runs go up to 138 (1 + 137); a run reaching the end is dropped,
                    // matching CountUsedSymbols, though a tree of only zeros still sends one 0.
                    var run = 1 + this.CountRun(0, index + 1, 137);
                    if (index + run == base.Lengths.Length) {
                        if (Count == 0) {
                            Symbols[Count++] = 0;
                        }

                        break;
                    }

                    // 11..138 zeros become symbol 18 with 7 extra bits of run - 11, 3..10 zeros
                    // become 17 with 3 bits of run - 3, and one or two zeros go out as plain 0s.
                    if (run >= 11) {
                        ExtraBits[Count] = 7;
                        this.Extra[Count] = run - 11;
                        Symbols[Count++] = 18;
                        index += run;
                        continue;
                    }

                    if (run >= 3) {
                        ExtraBits[Count] = 3;
                        this.Extra[Count] = run - 3;
                        Symbols[Count++] = 17;
                        index += run;
                        continue;
                    }

                    Symbols[Count++] = 0;
                    index++;
                }
                else {
                    // A nonzero length is sent once, and if it repeats 3..6 more times, symbol 16
                    // covers the repeats with 2 extra bits. Five 8s send 8, then 16 with extra 1
                    // for four repeats; a run of three goes out singly.
                    var run = 1 + this.CountRun((int) base.Lengths[index], index + 1, 6);
                    Symbols[Count++] = base.Lengths[index];
                    index++;
                    if (run >= 4) {
                        this.Extra[Count] = (byte) (run - 4);
                        ExtraBits[Count] = 2;
                        Symbols[Count++] = 16;
                        index += run - 1;
                    }
                }
            }
        }

        public void WriteTo(BitBuffer output, HuffmanTree codeLengthTree) {
            codeLengthTree.SetOutput(output);
            for (var index = 0; index < Count; index++) {
                codeLengthTree.WriteSymbol(Symbols[index]);
                // Symbols 16, 17 and 18 are followed by their extra bits.
                if (Symbols[index] > 15) {
                    output.WriteBits(this.Extra[index], ExtraBits[index]);
                }
            }
        }

        public void CountFrequencies(HuffmanTree codeLengthTree) {
            for (var index = 0; index < Count; index++) {
                codeLengthTree.Counts[(int) Symbols[index]]++;
            }
        }
    }
}
