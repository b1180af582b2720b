/*
 * Builds length-limited canonical Huffman codes from symbol frequencies and writes symbols with
 * them. Callers fill Frequencies, then call BuildCodes. BuildCodes makes a tree through
 * HuffmanHeap and takes each leaf's depth as its code length. It clamps depths above MaxCodeLength
 * and redistributes lengths through CountOverflow and LimitLengths, then assigns canonical codes
 * stored bit-reversed. SetSink must come before WriteSymbol, which writes a symbol's code to that
 * OutputBuffer. With fewer than two used symbols, the heap's error 132 switches to a one-symbol
 * code.
 */
using static MelmeTro.PortOps.SetMessageHeader;
namespace QuadeRix
{
    internal class CodeBuilder
    {
        private const int OverflowSlots = 100;
        private static byte[] reverseTable;
        public byte MaxCodeLength;
        public short[] Frequencies;
        public short[] Codes;
        public byte[] Lengths;
        private HeaderState sinkState;
        /// <summary>
        /// Fills reverseTable with the 4-bit reversal of each nibble. The first four entries are
        /// set directly, and each later one adds the reversed high bits. Example: entry 5 (0101) =
        /// entry 1 (8) + 2 = 10 (1010).
        /// </summary>
        static CodeBuilder()
        {
            CodeBuilder.reverseTable = null;
            CodeBuilder.reverseTable = new byte[16];
            CodeBuilder.reverseTable[0] = 0;
            CodeBuilder.reverseTable[1] = 8;
            CodeBuilder.reverseTable[2] = 4;
            CodeBuilder.reverseTable[3] = 12;
            for (int num = 0; num < 4; num++)
            {
                CodeBuilder.reverseTable[4 + num] = (byte)(CodeBuilder.reverseTable[num] + 2 & 15);
                CodeBuilder.reverseTable[8 + num] = (byte)(CodeBuilder.reverseTable[num] + 1 & 15);
                CodeBuilder.reverseTable[12 + num] = (byte)(CodeBuilder.reverseTable[num] + 3 & 15);
            }
        }

        /// <summary>
        /// Reverses all 16 bits by reversing each nibble through the table and swapping nibble
        /// positions, so value must be within 0..65535. A code left-aligned in 16 bits, such as
        /// 0x8000 for the 1-bit code 1, comes out as 1, putting its first bit at bit 0.
        /// </summary>
        public static short ReverseBits(int value)
        {
            short result = (short)(CodeBuilder.reverseTable[value & 15] << 12 | CodeBuilder.reverseTable[value >> 4 & 15] << 8 | CodeBuilder.reverseTable[value >> 8 & 15] << 4 | CodeBuilder.reverseTable[value >> 12] & 15);
            return result;
        }

        /// <summary>
        /// size is the alphabet size and maxLength the cap on code lengths: 15 for the
        /// literal/length and distance trees, 7 for the code-length tree in BlockWriter.
        /// </summary>
        public CodeBuilder(int size, int maxLength)
        {
            this.sinkState = new HeaderState();
            this.MaxCodeLength = 15;
            this.sinkState.Context = null;
            this.MaxCodeLength = (byte)maxLength;
            this.Frequencies = new short[size];
            this.Codes = new short[size];
            this.Lengths = new byte[size];
            for (int num = 0; num < size; num++)
            {
                this.Frequencies[num] = 0;
                this.Codes[num] = 0;
                this.Lengths[num] = 0;
            }
        }

        public void BuildCodes()
        {
            try
            {
                HuffmanNode root = this.BuildTree(this.Frequencies);
                root.WriteCodes(this.Lengths, 0);
                short[] counts = this.CountLengths(this.Lengths);
                this.AssignCodes(this.Lengths, counts);
            }
            catch (ProtocolException ex)
            {
                // Error 132 is the heap's signal that fewer than two symbols are used; any other
                // ProtocolException propagates.
                if (ex.GetErrorCode() == 132)
                {
                    this.HandleSingleSymbol();
                }
                else
                {
                    throw;
                }
            }
        }

        public void SetSink(OutputBuffer sink)
        {
            this.sinkState.Context = sink;
        }

        public void WriteSymbol(int symbol)
        {
            this.sinkState.Context.WriteBits((int)this.Codes[symbol], (int)this.Lengths[symbol]);
        }

        /// <summary>
        /// Returns one past the highest symbol with a nonzero length. The result is never less than
        /// 1, even when all lengths are zero. BlockWriter writes this value minus the format's
        /// minimum in the block header.
        /// </summary>
        public int GetUsedCount()
        {
            int num = this.Lengths.Length - 1;
            while (this.Lengths[num] == 0 && num > 0)
            {
                num--;
            }

            int result = num + 1;
            return result;
        }

        /// <summary>
        /// Repeatedly merges the two lightest nodes until one remains. The heap's capacity is
        /// enough, because each merge removes two nodes before adding one.
        /// </summary>
        private HuffmanNode BuildTree(short[] weights)
        {
            HuffmanHeap heap = new HuffmanHeap(weights, weights.Length);
            while (heap.Count > 1)
            {
                HuffmanNode left = heap.ExtractMin();
                HuffmanNode right = heap.ExtractMin();
                heap.Insert(new HuffmanNode(left, right));
            }

            return heap.ExtractMin();
        }

        /// <summary>
        /// Reshapes the length histogram after CountLengths has clamped long codes to
        /// MaxCodeLength. Starting below the maximum, it moves one code at a time one level deeper
        /// and subtracts 1 &lt;&lt; (MaxCodeLength - level) from overflow until overflow is used
        /// up. A negative remainder is settled by moving overflow/2 codes between the last two
        /// levels. Lengths are then reassigned by frequency.
        /// </summary>
        private void LimitLengths(byte[] lengths, short[] counts, int overflow)
        {
            int num = (int)this.MaxCodeLength;
            while (true)
            {
                num--;
                if (counts[num] != 0)
                {
                    do
                    {
                        counts[num]--;
                        counts[num + 1]++;
                        overflow -= 1 << (int)this.MaxCodeLength - num;
                        num++;
                    }
                    while (overflow > 0 && num < (int)this.MaxCodeLength);

                    if (overflow <= 0)
                    {
                        break;
                    }
                }
            }

            if (overflow < 0)
            {
                counts[(int)this.MaxCodeLength] += (short)(overflow / 2);
                counts[(int)this.MaxCodeLength - 1] -= (short)(overflow / 2);
            }

            // A fresh heap over Frequencies yields the rarest symbols first, so they take the
            // longest lengths left in counts.
            try
            {
                HuffmanHeap heap = new HuffmanHeap(this.Frequencies, this.Frequencies.Length);
                for (num = (int)this.MaxCodeLength; num >= 1; num--)
                {
                    for (int i = 0; i < (int)counts[num]; i++)
                    {
                        lengths[heap.ExtractMin().Symbol] = (byte)num;
                    }
                }
            }
            catch (ProtocolException ex)
            {
                // Here error 132 is raised again as 199 rather than falling back to the one-symbol
                // code.
                if (ex.GetErrorCode() == 132)
                {
                    throw new ProtocolException(199, "Unexpected trivial heap.");
                }

                throw;
            }
        }

        /// <summary>
        /// Walks the clamped levels from the deepest up. num2 carries the nodes from the level
        /// below, halved into their parents, plus the leaves clamped from this level. num sums the
        /// nodes found on every level beyond the maximum. An odd carry cannot come from a full
        /// binary tree and raises error 199. Example: two leaves at MaxCodeLength+1 give 2.
        /// </summary>
        private int CountOverflow(byte[] overflowCounts)
        {
            int num = 0;
            int num2 = 0;
            for (int num3 = (int)this.MaxCodeLength + OverflowSlots - 1; num3 >= (int)this.MaxCodeLength + 1; num3--)
            {
                if (num2 % 2 != 0)
                {
                    throw new ProtocolException(199, "Uneven overflow.");
                }

                num2 /= 2;
                num += (int)overflowCounts[num3] + num2;
                num2 += (int)overflowCounts[num3];
            }

            int result = num;
            return result;
        }

        /// <summary>
        /// Histograms the lengths, with unused symbols counted at index 0. Any length above
        /// MaxCodeLength is clamped in place and also counted by its original depth in array. That
        /// array has MaxCodeLength + OverflowSlots entries, so depths up to 114 fit when the
        /// maximum is 15.
        /// </summary>
        private short[] CountLengths(byte[] lengths)
        {
            byte[] array = new byte[(int)this.MaxCodeLength + OverflowSlots];
            for (int i = 0; i < (int)this.MaxCodeLength + OverflowSlots; i++)
            {
                array[i] = 0;
            }

            bool flag = false;
            short[] array2 = new short[(int)this.MaxCodeLength + 1];
            for (int i = 0; i <= (int)this.MaxCodeLength; i++)
            {
                array2[i] = 0;
            }

            for (int i = 0; i < lengths.Length; i++)
            {
                if ((int)lengths[i] > (int)this.MaxCodeLength)
                {
                    array[(int)lengths[i]]++;
                    lengths[i] = this.MaxCodeLength;
                    flag = true;
                }

                array2[(int)lengths[i]]++;
            }

            if (flag)
            {
                this.LimitLengths(lengths, array2, this.CountOverflow(array));
            }

            return array2;
        }

        /// <summary>
        /// Assigns canonical codes. array[i] is the next code of length i, left-aligned in 16 bits,
        /// and codes of one length go to symbols in ascending order. The total must reach exactly
        /// 65536, meaning the lengths form a complete prefix code. Example: lengths 1, 2, 2 give
        /// codes 0, 0x8000 and 0xC000 before reversal.
        /// </summary>
        private void AssignCodes(byte[] lengths, short[] counts)
        {
            int num = 0;
            counts[0] = 0;
            int[] array = new int[(int)this.MaxCodeLength + 1];
            for (int i = 1; i <= (int)this.MaxCodeLength; i++)
            {
                array[i] = num;
                num += (int)counts[i] << 16 - i;
            }

            if (num != 65536)
            {
                throw new ProtocolException(199, "Codes do not add up");
            }

            for (int i = 0; i < lengths.Length; i++)
            {
                // Symbols with length 0 get no code and leave no gap.
                if (lengths[i] != 0)
                {
                    this.Codes[i] = CodeBuilder.ReverseBits(array[(int)lengths[i]]);
                    array[(int)lengths[i]] += 1 << 16 - (int)lengths[i];
                }
            }
        }

        /// <summary>
        /// Gives the first used symbol length 1 and leaves its code as Codes holds it, which is 0
        /// on a fresh builder. With no used symbol, every length stays 0.
        /// </summary>
        private void HandleSingleSymbol()
        {
            int num = 0;
            while (num < this.Frequencies.Length && this.Frequencies[num] == 0)
            {
                num++;
            }

            if (num != this.Frequencies.Length)
            {
                this.Lengths[num] = 1;
            }
        }
    }
}
