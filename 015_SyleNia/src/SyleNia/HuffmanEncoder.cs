/*
 * Builds a length-limited Huffman code from Frequencies: WriteBlock merges the two lightest
 * MinHeap nodes until one tree remains, reads each leaf's depth into Lengths, brings depths above
 * MaxBits back within it through LimitLengths and RebalanceLengths, then AssignCodes stores
 * canonical codes bit-reversed in Codes. WriteSymbol needs SetSink to have been called. Fewer than
 * two used symbols is not an error: MinHeap throws code 132 and the one used symbol, if any, gets
 * length 1.
 */
using SyleNia;

namespace SyleNia
{
	internal class HuffmanEncoder
	{
		/// <summary>
		/// Depths up to MaxBits + 99 can be tallied, since LimitLengths indexes its overflow array
		/// by depth.
		/// </summary>
		private const int OverflowLevels = 100;

		public byte MaxBits;

		public short[] Frequencies;

		public short[] Codes;

		public byte[] Lengths;

		private static byte[] reversedNibbles;

		private TreeLink sink;

		static HuffmanEncoder()
		{
			AsnResolverElement.RegisterResolver();
			// Reversals of 4-bit values; entries 4 to 15 come from 0 to 3 by adding the reversed
			// high bits, e.g. 5 (0101) maps to 8 + 2 = 10 (1010).
			HuffmanEncoder.reversedNibbles = new byte[16];
			HuffmanEncoder.reversedNibbles[0] = 0;
			HuffmanEncoder.reversedNibbles[1] = 8;
			HuffmanEncoder.reversedNibbles[2] = 4;
			HuffmanEncoder.reversedNibbles[3] = 12;
			for (int b = 0; b < 4; b++)
			{
				HuffmanEncoder.reversedNibbles[4 + b] = (byte)(HuffmanEncoder.reversedNibbles[b] + 2 & 15);
				HuffmanEncoder.reversedNibbles[8 + b] = (byte)(HuffmanEncoder.reversedNibbles[b] + 1 & 15);
				HuffmanEncoder.reversedNibbles[12 + b] = (byte)(HuffmanEncoder.reversedNibbles[b] + 3 & 15);
			}
		}

		public static short ReverseBits(int b)
		{
			// Reverses all 16 bits nibble by nibble; 0x8000 becomes 1.
			short result = (short)((int)HuffmanEncoder.reversedNibbles[b & 15] << 12 | (int)HuffmanEncoder.reversedNibbles[b >> 4 & 15] << 8 | (int)HuffmanEncoder.reversedNibbles[b >> 8 & 15] << 4 | (int)HuffmanEncoder.reversedNibbles[b >> 12] & 15);
			return result;
		}

		public HuffmanEncoder(int b, int c)
		{
			this.sink = new TreeLink();
			this.MaxBits = 15;
			this.sink.j = null;
			this.MaxBits = (byte)c;
			this.Frequencies = new short[b];
			this.Codes = new short[b];
			this.Lengths = new byte[b];
			for (int d = 0; d < b; d++)
			{
				this.Frequencies[d] = 0;
				this.Codes[d] = 0;
				this.Lengths[d] = 0;
			}
		}

		public void WriteBlock()
		{
			try
			{
				HuffmanNode root = this.BuildTree(this.Frequencies);
				root.WriteCodes(this.Lengths, 0);
				short[] counts = this.LimitLengths(this.Lengths);
				this.AssignCodes(this.Lengths, counts);
			}
			catch (SslChainException ex)
			{
				if (ex.GetCode() != 132)
				{
					throw;
				}
				this.AssignSingleCode();
			}
		}

		public void SetSink(BitWriter b)
		{
			this.sink.j = b;
		}

		public void WriteSymbol(int b)
		{
			this.sink.j.WriteBits(this.Codes[b], this.Lengths[b]);
		}

		public int CountCodes()
		{
			// Index of the last nonzero length plus one, at least 1; lengths 3, 0, 2, 0, 0 give 3.
			int num = this.Lengths.Length - 1;
			while (this.Lengths[num] == 0 && num > 0)
			{
				num--;
			}
			return num + 1;
		}

		private HuffmanNode BuildTree(short[] b)
		{
			MinHeap heap = new MinHeap(b, b.Length);
			while (heap.Count > 1)
			{
				HuffmanNode first = heap.Extract();
				HuffmanNode second = heap.Extract();
				heap.Insert(new HuffmanNode(first, second));
			}
			return heap.Extract();
		}

		private void RebalanceLengths(byte[] b, short[] c, int d)
		{
			int a = this.MaxBits;
			while (true)
			{
				a--;
				if (c[a] != 0)
				{
					do
					{
						c[a]--;
						c[a + 1]++;
						// Each code pushed one level deeper frees 2^(MaxBits - a) units, repeated
						// until the overflow d is paid off.
						d -= 1 << (this.MaxBits - a);
						a++;
					}
					while (d > 0 && a < (int)this.MaxBits);
					if (d <= 0)
					{
						break;
					}
				}
			}
			bool flag = d >= 0;
			if (!flag)
			{
				c[(int)this.MaxBits] += (short)(d / 2);
				c[this.MaxBits - 1] -= (short)(d / 2);
			}
			try
			{
				MinHeap heap = new MinHeap(this.Frequencies, this.Frequencies.Length);
				// Counts go from longest to shortest while symbols come out lightest first, so
				// rarer symbols get longer codes.
				for (int i = (int)this.MaxBits; i >= 1; i--)
				{
					for (int j = 0; j < (int)c[i]; j++)
					{
						b[heap.Extract().Symbol] = (byte)i;
					}
				}
			}
			catch (SslChainException ex)
			{
				if (ex.GetCode() != 132)
				{
					throw;
				}
				throw new SslChainException(199, "Unexpected trivial heap.");
			}
		}

		private int CountOverflow(byte[] b)
		{
			int num = 0;
			int i = 0;
			int num2 = (int)this.MaxBits + OverflowLevels - 1;
			// From the deepest level up to MaxBits + 1, i carries the nodes below, halved into
			// parents at each level; an odd count throws. Two leaves at depth MaxBits + 1 give 2.
			while (num2 >= (int)this.MaxBits + 1)
			{
				bool flag = i % 2 != 0;
				if (flag)
				{
					throw new SslChainException(199, "Uneven overflow.");
				}
				i /= 2;
				num += (int)b[num2] + i;
				i += (int)b[num2];
				num2--;
			}
			int result = num;
			return result;
		}

		private short[] LimitLengths(byte[] b)
		{
			byte[] array = new byte[this.MaxBits + OverflowLevels];
			int i = 0;
			while (i < (int)(this.MaxBits + OverflowLevels))
			{
				array[i] = 0;
				i++;
			}
			bool flag = false;
			short[] counts = new short[this.MaxBits + 1];
			i = 0;
			while (i <= (int)this.MaxBits)
			{
				counts[i] = 0;
				i++;
			}
			i = 0;
			while (i < b.Length)
			{
				// A depth over MaxBits is tallied by depth and counted as MaxBits until
				// RebalanceLengths reassigns every length.
				bool flag2 = (int)b[i] > (int)this.MaxBits;
				if (flag2)
				{
					array[(int)b[i]]++;
					b[i] = this.MaxBits;
					flag = true;
				}
				counts[(int)b[i]]++;
				i++;
			}
			if (flag)
			{
				this.RebalanceLengths(b, counts, this.CountOverflow(array));
			}
			return counts;
		}

		private void AssignCodes(byte[] b, short[] c)
		{
			int num = 0;
			c[0] = 0;
			int[] next = new int[this.MaxBits + 1];
			int j;
			for (j = 1; j <= (int)this.MaxBits; j++)
			{
				// next[j] is the first code of length j, scaled to 16 bits; a complete code sums
				// to exactly 65536. Lengths 1, 2, 2 give next[1] = 0, next[2] = 32768 and a sum of
				// 65536.
				next[j] = num;
				num += (int)c[j] << 16 - j;
			}
			bool flag = num != 65536;
			if (flag)
			{
				throw new SslChainException(199, "Codes do not add up");
			}
			j = 0;
			while (j < b.Length)
			{
				bool flag2 = b[j] != 0;
				if (flag2)
				{
					// Reversing the 16-bit value puts the code's bits in the low bits, first bit
					// lowest; the lengths above give codes 0, 1 and 3.
					this.Codes[j] = HuffmanEncoder.ReverseBits(next[(int)b[j]]);
					next[(int)b[j]] += 1 << 16 - (int)b[j];
				}
				j++;
			}
		}

		private void AssignSingleCode()
		{
			int b = 0;
			while (b < this.Frequencies.Length && this.Frequencies[b] == 0)
			{
				b++;
			}
			bool flag = b != this.Frequencies.Length;
			if (flag)
			{
				this.Lengths[b] = 1;
			}
		}
	}
}
