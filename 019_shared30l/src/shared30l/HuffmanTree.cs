/*
 * Builds length-limited canonical Huffman codes from symbol frequencies and writes symbols to a
 * BitOutput. BuildCodes repeatedly merges the two least frequent nodes from a MinHeap and takes
 * each leaf's depth as its code length. Lengths are then capped at MaxBitLength by redistributing
 * the overflow, and codes are assigned in length order, bit-reversed for output that starts with
 * the least significant bit. A heap error with code 132 is handled by giving the single used
 * symbol length 1. SetWriter must be called before WriteSymbol.
 */
namespace shared30l
{
	internal class HuffmanTree
	{
		private const int OverflowLimit = 100;

		public short[] SymbolCounts;

		public short[] Codes;

		public byte[] Lengths;

		private static byte[] bitReverseTable;

		public byte MaxBitLength = 15;

		private BitOutput writer = null;

		/// <summary>
		/// Fills a 4-bit reversal table. For example, entry 4 (0100) is entry 0 plus 2, giving 2
		/// (0010), and entry 5 is 8 + 2, giving 10 (1010).
		/// </summary>
		static HuffmanTree()
		{
			HuffmanTree.bitReverseTable = null;
			HuffmanTree.bitReverseTable = new byte[16];
			HuffmanTree.bitReverseTable[0] = 0;
			HuffmanTree.bitReverseTable[1] = 8;
			HuffmanTree.bitReverseTable[2] = 4;
			HuffmanTree.bitReverseTable[3] = 12;
			int num = 0;
			while (num < 4)
			{
				HuffmanTree.bitReverseTable[4 + num] = (byte)(HuffmanTree.bitReverseTable[num] + 2 & 15);
				HuffmanTree.bitReverseTable[8 + num] = (byte)(HuffmanTree.bitReverseTable[num] + 1 & 15);
				HuffmanTree.bitReverseTable[12 + num] = (byte)(HuffmanTree.bitReverseTable[num] + 3 & 15);
				num++;
			}
		}

		/// <summary>
		/// Reverses 16 bits by reversing each nibble and swapping the nibble positions. For
		/// example, 0x8000 becomes 1, so a code that is left-aligned in 16 bits starts at bit 0.
		/// </summary>
		public static short ReverseBits(int value)
		{
			short result = (short)(HuffmanTree.bitReverseTable[value & 15] << 12 | HuffmanTree.bitReverseTable[value >> 4 & 15] << 8 | HuffmanTree.bitReverseTable[value >> 8 & 15] << 4 | (int)(HuffmanTree.bitReverseTable[value >> 12] & 15));
			return result;
		}

		public HuffmanTree(int symbolCount, int maxBitLength)
		{
			this.MaxBitLength = (byte)maxBitLength;
			this.SymbolCounts = new short[symbolCount];
			this.Codes = new short[symbolCount];
			this.Lengths = new byte[symbolCount];
			int num = 0;
			while (num < symbolCount)
			{
				this.SymbolCounts[num] = 0;
				this.Codes[num] = 0;
				this.Lengths[num] = 0;
				num++;
			}
		}

		public void BuildCodes()
		{
			try
			{
				HuffmanNode root = this.BuildHuffmanTree(this.SymbolCounts);
				root.AssignLengths(this.Lengths, 0);
				short[] array = this.CountLengths(this.Lengths);
				this.AssignCodes(this.Lengths, array);
			}
			catch (ServiceException ex)
			{
				if (ex.GetErrorCode() == 132)
				{
					this.AssignSingleLength();
				}
				else
				{
					throw ex;
				}
			}
		}

		public void SetWriter(BitOutput output)
		{
			this.writer = output;
		}

		public void WriteSymbol(int symbol)
		{
			this.writer.WriteBits((int)this.Codes[symbol], (int)this.Lengths[symbol]);
		}

		/// <summary>
		/// Returns the index of the last non-zero length plus one, and never less than 1.
		/// </summary>
		public int GetCodeCount()
		{
			int num = this.Lengths.Length - 1;
			while (this.Lengths[num] == 0 && num > 0)
			{
				num--;
			}
			int result = num + 1;
			return result;
		}

		private HuffmanNode BuildHuffmanTree(short[] counts)
		{
			MinHeap heap = new MinHeap(counts, counts.Length);
			while (heap.Count > 1)
			{
				HuffmanNode left = heap.ExtractMin();
				HuffmanNode right = heap.ExtractMin();
				heap.Insert(new HuffmanNode(left, right));
			}
			HuffmanNode result = heap.ExtractMin();
			return result;
		}

		/// <summary>
		/// Repeatedly finds a non-zero count below MaxBitLength and pushes leaves one level deeper,
		/// subtracting the code space each move frees, until the overflow is used up. Any negative
		/// remainder is then split between the two deepest counts.
		/// </summary>
		private void RedistributeOverflow(byte[] lengths, short[] lengthCounts, int overflow)
		{
			int num = (int)this.MaxBitLength;
			while (true)
			{
				if (lengthCounts[--num] != 0)
				{
					while (true)
					{
						lengthCounts[num]--;
						lengthCounts[num + 1]++;
						overflow -= 1 << (int)(this.MaxBitLength - num);
						num++;
						if (overflow <= 0 || num >= (int)this.MaxBitLength)
						{
							break;
						}
					}
					if (overflow <= 0)
					{
						break;
					}
				}
			}
			if (overflow < 0)
			{
				lengthCounts[(int)this.MaxBitLength] += (short)(overflow / 2);
				lengthCounts[(int)(this.MaxBitLength - 1)] -= (short)(overflow / 2);
			}
			// Reassigns lengths by pulling symbols from a fresh heap in rising frequency, starting
			// with the longest length, so the rarest symbols get the longest codes.
			try
			{
				MinHeap heap = new MinHeap(this.SymbolCounts, this.SymbolCounts.Length);
				num = (int)this.MaxBitLength;
				while (num >= 1)
				{
					for (int i = 0; i < (int)lengthCounts[num]; i++)
					{
						lengths[heap.ExtractMin().Symbol] = (byte)num;
					}
					num--;
				}
			}
			catch (ServiceException ex)
			{
				if (ex.GetErrorCode() == 132)
				{
					throw new ServiceException(199, "Unexpected trivial heap.");
				}
				throw ex;
			}
		}

		/// <summary>
		/// Walks from the deepest possible depth up to MaxBitLength + 1, halving each level's node
		/// count into the level above and summing leaves plus carried nodes. For example, with
		/// MaxBitLength 15, two leaves at depth 17 give 2, plus 1 carried node at depth 16, for a
		/// total of 3.
		/// </summary>
		private int ComputeOverflow(byte[] overflowCounts)
		{
			int num = 0;
			int num2 = 0;
			int num3 = (int)this.MaxBitLength + 100 - 1;
			while (num3 >= (int)this.MaxBitLength + 1)
			{
				if (num2 % 2 != 0)
				{
					throw new ServiceException(199, "Uneven overflow.");
				}
				num2 /= 2;
				num += (int)overflowCounts[num3] + num2;
				num2 += (int)overflowCounts[num3];
				num3--;
			}
			int result = num;
			return result;
		}

		/// <summary>
		/// Clamps any length above MaxBitLength, records how deep it was, and redistributes only
		/// when a length was actually clamped.
		/// </summary>
		private short[] CountLengths(byte[] lengths)
		{
			byte[] array = new byte[(int)this.MaxBitLength + 100];
			for (int i = 0; i < (int)this.MaxBitLength + 100; i++)
			{
				array[i] = 0;
			}
			bool flag = false;
			short[] array2 = new short[(int)(this.MaxBitLength + 1)];
			for (int i = 0; i <= (int)this.MaxBitLength; i++)
			{
				array2[i] = 0;
			}
			for (int i = 0; i < lengths.Length; i++)
			{
				if (lengths[i] > this.MaxBitLength)
				{
					array[(int)lengths[i]]++;
					lengths[i] = this.MaxBitLength;
					flag = true;
				}
				array2[(int)lengths[i]]++;
			}
			if (flag)
			{
				this.RedistributeOverflow(lengths, array2, this.ComputeOverflow(array));
			}
			short[] result = array2;
			return result;
		}

		/// <summary>
		/// Each length's first code is left-aligned in 16 bits. A complete prefix code must fill
		/// exactly 65536 slots; for example, two symbols of length 1 give 2 &lt;&lt; 15.
		/// </summary>
		private void AssignCodes(byte[] lengths, short[] lengthCounts)
		{
			int num = 0;
			// Unused symbols have length 0 and must not take up code space.
			lengthCounts[0] = 0;
			int[] array = new int[(int)(this.MaxBitLength + 1)];
			for (int i = 1; i <= (int)this.MaxBitLength; i++)
			{
				array[i] = num;
				num += (int)lengthCounts[i] << 16 - i;
			}
			if (num != 65536)
			{
				throw new ServiceException(199, "Codes do not add up");
			}
			for (int i = 0; i < lengths.Length; i++)
			{
				if (lengths[i] != 0)
				{
					this.Codes[i] = (short)HuffmanTree.ReverseBits(array[(int)lengths[i]]);
					array[(int)lengths[i]] += 1 << 16 - (int)lengths[i];
				}
			}
		}

		private void AssignSingleLength()
		{
			int num = 0;
			while (num < this.SymbolCounts.Length && this.SymbolCounts[num] == 0)
			{
				num++;
			}
			if (num != this.SymbolCounts.Length)
			{
				this.Lengths[num] = 1;
			}
		}
	}
}
