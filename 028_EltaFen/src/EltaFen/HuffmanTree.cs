/*
 * Builds length-limited canonical Huffman codes from Frequencies and writes symbols through an
 * OutputBitBuffer. BuildTree repeatedly merges the two rarest nodes through NodeHeap and takes
 * each leaf's depth as its length. It then pulls lengths deeper than MaxBits back within the limit
 * and numbers the codes canonically, bit-reversed. SetBitWriter must precede WriteSymbol. Fewer
 * than two used symbols take a separate single-symbol path.
 */
namespace EltaFen
{
	internal class HuffmanTree
	{
		private const int ExtraLengthSlots = 100;

		public short[] Frequencies;

		public short[] Codes;

		public byte[] CodeLengths;

		public byte MaxBits = 15;

		/// <summary>
		/// The reversed value of each 4-bit number, extended from the first four entries: setting
		/// bit 2 adds 2, bit 3 adds 1, and both add 3. For example, 5 (0101) maps to 10 (1010).
		/// </summary>
		private static byte[] nibbleReverse;

		private OutputBitBuffer bitWriter = null;

		static HuffmanTree()
		{
			HuffmanTree.nibbleReverse = null;
			HuffmanTree.nibbleReverse = new byte[16];
			HuffmanTree.nibbleReverse[0] = 0;
			HuffmanTree.nibbleReverse[1] = 8;
			HuffmanTree.nibbleReverse[2] = 4;
			HuffmanTree.nibbleReverse[3] = 12;
			for (int i = 0; i < 4; i++)
			{
				HuffmanTree.nibbleReverse[4 + i] = (byte)(HuffmanTree.nibbleReverse[i] + 2 & 15);
				HuffmanTree.nibbleReverse[8 + i] = (byte)(HuffmanTree.nibbleReverse[i] + 1 & 15);
				HuffmanTree.nibbleReverse[12 + i] = (byte)(HuffmanTree.nibbleReverse[i] + 3 & 15);
			}
		}

		/// <summary>
		/// Reverses the low 16 bits; for example, 0x0001 becomes 0x8000. A code left-aligned in 16
		/// bits therefore ends up with its first bit in bit 0.
		/// </summary>
		public static short ReverseBits(int value)
		{
			short reversed = (short)((int)HuffmanTree.nibbleReverse[value & 15] << 12 | (int)HuffmanTree.nibbleReverse[value >> 4 & 15] << 8 | (int)HuffmanTree.nibbleReverse[value >> 8 & 15] << 4 | (int)(HuffmanTree.nibbleReverse[value >> 12] & 15));
			return reversed;
		}

		public HuffmanTree(int size, int maxBits)
		{
			this.MaxBits = (byte)maxBits;
			this.Frequencies = new short[size];
			this.Codes = new short[size];
			this.CodeLengths = new byte[size];
			for (int i = 0; i < size; i++)
			{
				this.Frequencies[i] = 0;
				this.Codes[i] = 0;
				this.CodeLengths[i] = 0;
			}
		}

		/// <summary>
		/// An ArchiveException whose E() is 132, the number NodeHeap uses when fewer than two
		/// symbols are in use, switches to HandleSingleSymbol; any other failure propagates.
		/// </summary>
		public void BuildTree()
		{
			try
			{
				HuffmanNode root = this.BuildHuffmanTree(this.Frequencies);
				root.AssignLengths(this.CodeLengths, 0);
				short[] lengthCounts = this.CountLengths(this.CodeLengths);
				this.AssignCodes(this.CodeLengths, lengthCounts);
			}
			catch (ArchiveException error)
			{
				bool flag = error.E() == 132;
				if (flag)
				{
					this.HandleSingleSymbol();
				}
				else
				{
					throw error;
				}
			}
		}

		public void SetBitWriter(OutputBitBuffer writer)
		{
			this.bitWriter = writer;
		}

		public void WriteSymbol(int symbol)
		{
			this.bitWriter.PutBits((int)this.Codes[symbol], (int)this.CodeLengths[symbol]);
		}

		/// <summary>
		/// Returns the index of the last nonzero length plus one, and never less than 1, even when
		/// all lengths are zero.
		/// </summary>
		public int CountCodeLengths()
		{
			int last = this.CodeLengths.Length - 1;
			while (last > 0 && this.CodeLengths[last] == 0)
			{
				last--;
			}
			return last + 1;
		}

		private HuffmanNode BuildHuffmanTree(short[] frequencies)
		{
			NodeHeap heap = new NodeHeap(frequencies, frequencies.Length);
			while (heap.HeapSize > 1)
			{
				HuffmanNode first = heap.ExtractMin();
				HuffmanNode second = heap.ExtractMin();
				heap.Insert(new HuffmanNode(first, second));
			}
			return heap.ExtractMin();
		}

		/// <summary>
		/// Rebalances lengthCounts after CountLengths clamped over-long codes, then hands out
		/// lengths again from a fresh heap. The least frequent symbols come out first and take the
		/// longest lengths. A trivial heap here is rethrown as error 199.
		/// </summary>
		private void RedistributeOverflow(byte[] lengths, short[] lengthCounts, int overflow)
		{
			int bits = (int)this.MaxBits;
			do
			{
				while (lengthCounts[--bits] == 0)
				{
				}
				do
				{
					lengthCounts[bits]--;
					lengthCounts[bits + 1]++;
					overflow -= 1 << (int)this.MaxBits - bits;
					bits++;
				}
				while (overflow > 0 && bits < (int)this.MaxBits);
			}
			while (overflow > 0);
			bool flag = overflow >= 0;
			if (!flag)
			{
				lengthCounts[(int)this.MaxBits] += (short)(overflow / 2);
				lengthCounts[(int)this.MaxBits - 1] -= (short)(overflow / 2);
			}
			try
			{
				NodeHeap heap = new NodeHeap(this.Frequencies, this.Frequencies.Length);
				for (int i = (int)this.MaxBits; i >= 1; i--)
				{
					int j = 0;
					while (j < (int)lengthCounts[i])
					{
						lengths[heap.ExtractMin().LeafIndex] = (byte)i;
						j++;
					}
				}
			}
			catch (ArchiveException error)
			{
				bool flag2 = error.E() == 132;
				if (flag2)
				{
					throw new ArchiveException(199, "Unexpected trivial heap.");
				}
				throw error;
			}
		}

		/// <summary>
		/// Walks the overflow slots from deepest down to MaxBits+1, halving the carry at each level
		/// and throwing when it is odd. Returns the summed counts plus carries.
		/// </summary>
		private int CountOverflow(byte[] overflowCounts)
		{
			int total = 0;
			int carry = 0;
			int slot = (int)this.MaxBits + ExtraLengthSlots - 1;
			while (slot >= (int)this.MaxBits + 1)
			{
				bool flag = carry % 2 != 0;
				if (flag)
				{
					throw new ArchiveException(199, "Uneven overflow.");
				}
				carry /= 2;
				total += (int)overflowCounts[slot] + carry;
				carry += (int)overflowCounts[slot];
				slot--;
			}
			return total;
		}

		/// <summary>
		/// Counts codes per length. Any length above MaxBits is clamped to MaxBits, its original
		/// depth is recorded in overflowCounts, and RedistributeOverflow then repairs the counts.
		/// </summary>
		private short[] CountLengths(byte[] lengths)
		{
			byte[] overflowCounts = new byte[(int)this.MaxBits + ExtraLengthSlots];
			for (int i = 0; i < (int)this.MaxBits + ExtraLengthSlots; i++)
			{
				overflowCounts[i] = 0;
			}
			bool overflowed = false;
			short[] lengthCounts = new short[(int)this.MaxBits + 1];
			for (int j = 0; j <= (int)this.MaxBits; j++)
			{
				lengthCounts[j] = 0;
			}
			for (int k = 0; k < lengths.Length; k++)
			{
				bool flag2 = (int)lengths[k] > (int)this.MaxBits;
				if (flag2)
				{
					overflowCounts[(int)lengths[k]]++;
					lengths[k] = this.MaxBits;
					overflowed = true;
				}
				lengthCounts[(int)lengths[k]]++;
			}
			if (overflowed)
			{
				this.RedistributeOverflow(lengths, lengthCounts, this.CountOverflow(overflowCounts));
			}
			return lengthCounts;
		}

		/// <summary>
		/// Canonical numbering left-aligned in 16 bits: each length starts where the shorter ones
		/// ended, and a complete code must total exactly 65536. Example: lengths 1, 2, 2 give
		/// starts 0 and 32768, so the 1-bit code is 0 and the 2-bit codes are 32768 and 49152.
		/// </summary>
		private void AssignCodes(byte[] lengths, short[] lengthCounts)
		{
			int code = 0;
			lengthCounts[0] = 0;
			int[] nextCode = new int[(int)this.MaxBits + 1];
			for (int i = 1; i <= (int)this.MaxBits; i++)
			{
				nextCode[i] = code;
				code += (int)lengthCounts[i] << 16 - i;
			}
			bool flag = code != 65536;
			if (flag)
			{
				throw new ArchiveException(199, "Codes do not add up");
			}
			for (int j = 0; j < lengths.Length; j++)
			{
				bool flag2 = (int)lengths[j] != 0;
				if (flag2)
				{
					this.Codes[j] = HuffmanTree.ReverseBits(nextCode[(int)lengths[j]]);
					nextCode[(int)lengths[j]] += 1 << 16 - (int)lengths[j];
				}
			}
		}

		/// <summary>
		/// A single used symbol gets a 1-bit code, with Codes left at 0; with no used symbol, all
		/// lengths stay 0.
		/// </summary>
		private void HandleSingleSymbol()
		{
			int index = 0;
			while (index < this.Frequencies.Length && this.Frequencies[index] == 0)
			{
				index++;
			}
			bool flag = index != this.Frequencies.Length;
			if (flag)
			{
				this.CodeLengths[index] = 1;
			}
		}
	}
}
