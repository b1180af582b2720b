/*
 * Run-length encodes Lengths into the deflate code-length alphabet: EncodeLengths fills symbols,
 * extraBits and codeKinds, CountSymbols adds their frequencies to another encoder, and Write sends
 * each symbol through that encoder followed by its extra bits. EncodeLengths must run before the
 * other two.
 */
using SyleNia;

namespace SyleNia
{
	internal sealed class TreeEncoder : HuffmanEncoder
	{
		internal byte[] symbols;

		internal int[] extraBits;

		internal int[] codeKinds;

		internal int symbolCount = 0;

		public TreeEncoder(int b, int c) : base(b, c)
		{
			this.symbolCount = 0;
		}

		private int CountRun(int b, int c, int d)
		{
			int result = 0;
			// Counts entries equal to b from index c onward, at most d.
			while (c < this.Lengths.Length && result < d && (int)this.Lengths[c++] == b)
			{
				result++;
			}
			return result;
		}

		public void EncodeLengths()
		{
			int num = 0;
			this.symbols = new byte[this.Lengths.Length];
			this.extraBits = new int[this.Lengths.Length];
			this.codeKinds = new int[this.Lengths.Length];
			while (num < this.Lengths.Length)
			{
				int num3;
				if ((int)this.Lengths[num] == 0)
				{
					// Zero runs: 18 covers 11 to 138 with 7 extra bits, 17 covers 3 to 10 with 3,
					// and shorter runs go out as plain 0s; 20 zeros give 18 with extra 9.
					num3 = 1 + this.CountRun(0, num + 1, 137);
					// Trailing zeros are dropped; only an all-zero array still emits one 0.
					if (num + num3 == this.Lengths.Length)
					{
						if (this.symbolCount == 0)
						{
							this.symbols[this.symbolCount++] = 0;
						}
						break;
					}
					if (num3 >= 11)
					{
						this.codeKinds[this.symbolCount] = 7;
						this.extraBits[this.symbolCount] = num3 - 11;
						this.symbols[this.symbolCount++] = 18;
						num += num3;
					}
					else if (num3 >= 3)
					{
						this.codeKinds[this.symbolCount] = 3;
						this.extraBits[this.symbolCount] = num3 - 3;
						this.symbols[this.symbolCount++] = 17;
						num += num3;
					}
					else
					{
						this.symbols[this.symbolCount++] = 0;
						num++;
					}
				}
				else
				{
					num3 = 1 + this.CountRun((int)this.Lengths[num], num + 1, 6);
					this.symbols[this.symbolCount++] = this.Lengths[num];
					num++;
					// 16 repeats the previous length 3 to 6 times with 2 extra bits; a run of 5
					// equal lengths gives the length once, then 16 with extra 1 for four repeats.
					if (num3 >= 4)
					{
						this.extraBits[this.symbolCount] = (byte)(num3 - 4);
						this.codeKinds[this.symbolCount] = 2;
						this.symbols[this.symbolCount++] = 16;
						num += num3 - 1;
					}
				}
			}
		}

		public void Write(BitWriter b, HuffmanEncoder c)
		{
			c.SetSink(b);
			int i = 0;
			while (i < this.symbolCount)
			{
				c.WriteSymbol((int)this.symbols[i]);
				bool flag = (int)this.symbols[i] > 15;
				if (flag)
				{
					// codeKinds holds the extra-bit count for 16, 17 and 18.
					b.WriteBits(this.extraBits[i], this.codeKinds[i]);
				}
				i++;
			}
		}

		public void CountSymbols(HuffmanEncoder b)
		{
			int num = 0;
			while (num < this.symbolCount)
			{
				b.Frequencies[(int)this.symbols[num]]++;
				num++;
			}
		}

		static TreeEncoder()
		{
			AsnResolverElement.RegisterResolver();
		}
	}
}
