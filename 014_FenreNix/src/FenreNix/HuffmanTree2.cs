/*
 * Extends HuffmanTreeBase with the run-length step DEFLATE uses to send a tree's code lengths.
 * Tokenize turns Lengths into code-length symbols 0 to 18 with their extra bits, CountFrequencies
 * feeds those symbols into the code-length tree, and WriteTokens writes them with that tree's
 * codes once it is built. The three must run in this order on the same instance.
 */
using System.Collections;

namespace FenreNix {
    internal sealed class HuffmanTree2: HuffmanTreeBase
    {
        internal byte[] symbols;
        internal int[] extraValues;
        internal int[] extraTypes;
        /// <summary>
        /// Only the constructor zeroes tokenCount, so Tokenize expects a fresh tree;
        /// DeflateEncoder.Reset creates new trees.
        /// </summary>
        internal int tokenCount = 0;
        public HuffmanTree2(int size,int maxLength)
            : base(size,maxLength)
        {
            tokenCount = 0;
        }

        /// <summary>
        /// Counts how many entries from start on equal value, stopping at max, at a different value
        /// or at the end of Lengths.
        /// </summary>
        private int CountRun(int value,int start,int max) {
            int count = 0;
            while (count<max && start<Lengths.Length && Lengths[start++]==value) {
                count++;
            }
            return count;
        }


        public void Tokenize()
        {
            int index=0;
            symbols=new byte[Lengths.Length];
            extraValues=new int[Lengths.Length];
            extraTypes=new int[Lengths.Length];
            while (index<Lengths.Length) {
                if (Lengths[index]==0) {
                    // Zero runs reach at most 138 (1 plus up to 137): symbol 18 covers 11 to 138
                    // with 7 extra bits holding run-11, 17 covers 3 to 10 with 3 bits holding
                    // run-3, and shorter runs go out as single 0 symbols.
                    int run=1 + CountRun(0,index + 1,137);
                    // A zero run that reaches the end emits nothing, except one 0 when no token
                    // exists yet, so the token list is never empty.
                    if (index + run==Lengths.Length) {
                        if (tokenCount==0) {
                            symbols[tokenCount++]=0;
                        }
                        break;
                    }
                    if (run >= 11) {
                        extraTypes[tokenCount]=7;
                        extraValues[tokenCount]=run-11;
                        symbols[tokenCount++]=18;
                        index+=run;
                    } else if (run >= 3) {
                        extraTypes[tokenCount]=3;
                        extraValues[tokenCount]=run-3;
                        symbols[tokenCount++]=17;
                        index+=run;
                    } else {
                        symbols[tokenCount++]=0;
                        index++;
                    }
                } else {
                    // A nonzero length is sent once, then symbol 16 repeats it 3 to 6 times with 2
                    // extra bits holding repeats-3; seven 5s become 5 and 16 with extra 3, while
                    // runs of 2 or 3 are sent value by value.
                    int run=1 + CountRun(Lengths[index],index + 1,6);
                    symbols[tokenCount++]=Lengths[index];
                    index++;
                    if (run >= 4) {
                        extraValues[tokenCount]=((byte)(run-4));
                        extraTypes[tokenCount]=2;
                        symbols[tokenCount++]=16;
                        index+=run - 1;
                    }
                }
            }
        }


        public void WriteTokens(BitBuffer output,HuffmanTreeBase tree)
        {
            tree.SetOutput(output);
            for (int index=0; index<tokenCount; index++) {
                tree.WriteSymbol(symbols[index]);
                // Only symbols 16, 17 and 18 have extra bits; extraTypes holds their bit width of
                // 2, 3 or 7.
                if (symbols[index] > 15) {
                    output.WriteBits(extraValues[index],extraTypes[index]);
                }
            }
        }


        /// <summary>
        /// Counts every token, repeat codes included, into tree.Frequencies, so the code-length tree is
        /// built from exactly what WriteTokens will emit.
        /// </summary>
        public void CountFrequencies(HuffmanTreeBase tree)
        {
            for (int index=0; index<tokenCount; index++) {
                tree.Frequencies[symbols[index]]++;
            }
        }

        internal static void RemoveEntry<T0>(T0 list,int index,int check1,int check2) where T0:ArrayList
        {
            list.RemoveAt(index);
        }
    }
}
