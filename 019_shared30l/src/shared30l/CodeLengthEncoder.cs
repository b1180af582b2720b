/*
 * Run-length encodes a Huffman tree's code lengths into the Deflate code-length alphabet. In that
 * alphabet 0 to 15 are plain lengths, 16 repeats the previous length, and 17 and 18 stand for runs
 * of zeros. The base lengths must already exist when BuildCodes runs, and BuildCodes must run
 * before CountSymbols and WriteTree, which read its arrays and CodeCount.
 */
namespace shared30l
{
	internal sealed class CodeLengthEncoder : HuffmanTree
	{
		internal byte[] EncodedCodes;

		internal int[] ExtraValues;

		internal int[] ExtraBitLengths;

		internal int CodeCount = 0;

		public CodeLengthEncoder(int symbolCount, int maxBitLength) : base(symbolCount, maxBitLength)
		{
			this.CodeCount = 0;
		}

		private int CountRun(int value, int start, int limit)
		{
			int num = 0;
			while (start < this.Lengths.Length && num < limit)
			{
				if (this.Lengths[start++] != value)
				{
					break;
				}
				num++;
			}
			int result = num;
			return result;
		}

		public new void BuildCodes()
		{
			int i = 0;
			this.EncodedCodes = new byte[this.Lengths.Length];
			this.ExtraValues = new int[this.Lengths.Length];
			this.ExtraBitLengths = new int[this.Lengths.Length];
			while (i < this.Lengths.Length)
			{
				if (this.Lengths[i] == 0)
				{
					int num = 1 + this.CountRun(0, i + 1, 137);
					// Zeros that run to the end are not encoded, because the header count from
					// GetCodeCount already stops at the last non-zero length. An all-zero tree
					// still gets a single 0.
					if (i + num == this.Lengths.Length)
					{
						if (this.CodeCount == 0)
						{
							this.EncodedCodes[this.CodeCount++] = 0;
						}
						break;
					}
					// Runs of 11 to 138 zeros use code 18 with 7 extra bits, and runs of 3 to 10
					// use code 17 with 3 extra bits. Shorter runs go out as single 0s.
					if (num >= 11)
					{
						this.ExtraBitLengths[this.CodeCount] = 7;
						this.ExtraValues[this.CodeCount] = num - 11;
						this.EncodedCodes[this.CodeCount++] = 18;
						i += num;
					}
					else
					{
						if (num >= 3)
						{
							this.ExtraBitLengths[this.CodeCount] = 3;
							this.ExtraValues[this.CodeCount] = num - 3;
							this.EncodedCodes[this.CodeCount++] = 17;
							i += num;
						}
						else
						{
							this.EncodedCodes[this.CodeCount++] = 0;
							i++;
						}
					}
				}
				else
				{
					int num = 1 + this.CountRun((int)this.Lengths[i], i + 1, 6);
					this.EncodedCodes[this.CodeCount++] = this.Lengths[i];
					i++;
					// For example, five lengths of 8 give num 5: code 8 is emitted once, then code
					// 16 with extra value 1, meaning repeat 4 times. The run limit of 7 keeps the
					// repeat count within 16's range of 3 to 6.
					if (num >= 4)
					{
						this.ExtraValues[this.CodeCount] = (byte)(num - 4);
						this.ExtraBitLengths[this.CodeCount] = 2;
						this.EncodedCodes[this.CodeCount++] = 16;
						i += num - 1;
					}
				}
			}
		}

		public void WriteTree(BitOutput output, HuffmanTree tree)
		{
			tree.SetWriter(output);
			for (int i = 0; i < this.CodeCount; i++)
			{
				tree.WriteSymbol((int)this.EncodedCodes[i]);
				if (this.EncodedCodes[i] > 15)
				{
					output.WriteBits(this.ExtraValues[i], (int)this.ExtraBitLengths[i]);
				}
			}
		}

		public void CountSymbols(HuffmanTree tree)
		{
			for (int i = 0; i < this.CodeCount; i++)
			{
				tree.SymbolCounts[(int)this.EncodedCodes[i]] += 1;
			}
		}
	}
}
