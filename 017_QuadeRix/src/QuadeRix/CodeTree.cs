/*
 * Extends CodeBuilder with the run-length form of its code lengths that a dynamic-Huffman block
 * header needs. BuildRunLengths turns Lengths into code-length symbols with extra-bit values.
 * CountCodes adds those symbols to a second CodeBuilder's frequencies. Once that builder has its
 * codes, WriteTree writes the sequence through it. Symbols accumulate from SymbolCount, so each
 * instance is built once; BlockWriter replaces its trees on Reset.
 */
namespace QuadeRix
{
    internal sealed class CodeTree : CodeBuilder
    {
        internal byte[] Symbols;
        internal int[] ExtraValues;
        internal int[] ExtraBits;
        internal int SymbolCount = 0;
        public CodeTree(int size_1, int size_2) : base(size_1, size_2)
        {
            this.SymbolCount = 0;
        }

        /// <summary>
        /// Counts entries equal to value from start onward, stopping at the first mismatch, the
        /// array end or limit.
        /// </summary>
        private int CountRun(int value, int start, int limit)
        {
            int num = 0;
            while (start < this.Lengths.Length && num < limit && (int)this.Lengths[start++] == value)
            {
                num++;
            }

            int result = num;
            return result;
        }

        /// <summary>
        /// Symbol 18 codes 11..138 zeros with 7 extra bits, 17 codes 3..10 zeros with 3 bits, and
        /// 16 repeats the previous length 3..6 times with 2 bits. Shorter runs are sent entry by
        /// entry.
        /// </summary>
        public void BuildRunLengths()
        {
            int num = 0;
            this.Symbols = new byte[this.Lengths.Length];
            this.ExtraValues = new int[this.Lengths.Length];
            this.ExtraBits = new int[this.Lengths.Length];
            while (num < this.Lengths.Length)
            {
                if (this.Lengths[num] == 0)
                {
                    int num2 = 1 + this.CountRun(0, num + 1, 137);
                    // A zero run that reaches the end is dropped, matching GetUsedCount. When the
                    // whole array is zero, a single 0 is still emitted.
                    if (num + num2 == this.Lengths.Length)
                    {
                        if (this.SymbolCount == 0)
                        {
                            this.Symbols[this.SymbolCount++] = 0;
                        }

                        return;
                    }

                    // Example: 20 zeros give symbol 18 with value 9, and 5 zeros give 17 with
                    // value 2.
                    if (num2 >= 11)
                    {
                        this.ExtraBits[this.SymbolCount] = 7;
                        this.ExtraValues[this.SymbolCount] = num2 - 11;
                        this.Symbols[this.SymbolCount++] = 18;
                        num += num2;
                    }
                    else if (num2 >= 3)
                    {
                        this.ExtraBits[this.SymbolCount] = 3;
                        this.ExtraValues[this.SymbolCount] = num2 - 3;
                        this.Symbols[this.SymbolCount++] = 17;
                        num += num2;
                    }
                    else
                    {
                        this.Symbols[this.SymbolCount++] = 0;
                        num++;
                    }
                }
                else
                {
                    // The run includes the current entry, so num2 >= 4 means at least three
                    // repeats follow it. Example: length 8 seen 7 times gives 8, then 16 with
                    // value 3 covering the other six.
                    int num2 = 1 + this.CountRun((int)this.Lengths[num], num + 1, 6);
                    this.Symbols[this.SymbolCount++] = this.Lengths[num];
                    num++;
                    if (num2 >= 4)
                    {
                        this.ExtraValues[this.SymbolCount] = (byte)(num2 - 4);
                        this.ExtraBits[this.SymbolCount] = 2;
                        this.Symbols[this.SymbolCount++] = 16;
                        num += num2 - 1;
                    }
                }
            }
        }

        public void WriteTree(OutputBuffer output, CodeBuilder codeLengths)
        {
            codeLengths.SetSink(output);
            for (int num = 0; num < this.SymbolCount; num++)
            {
                codeLengths.WriteSymbol((int)this.Symbols[num]);
                if (this.Symbols[num] >= 16)
                {
                    output.WriteBits(this.ExtraValues[num], this.ExtraBits[num]);
                }
            }
        }

        /// <summary>
        /// Must run after BuildRunLengths and before codeLengths.BuildCodes.
        /// </summary>
        public void CountCodes(CodeBuilder codeLengths)
        {
            for (int num = 0; num < this.SymbolCount; num++)
            {
                codeLengths.Frequencies[(int)this.Symbols[num]]++;
            }
        }
    }
}
