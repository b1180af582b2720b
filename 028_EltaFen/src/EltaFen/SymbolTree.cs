/*
 * Extends HuffmanTree with run-length encoding of its own code lengths into DEFLATE's code-length
 * alphabet. After BuildTree, EncodeLengths fills symbols, extraBits and extraCodes.
 * CountCodeFrequencies then tallies these into the shared code-length tree, and once that tree is
 * built, WriteEncodedLengths emits them.
 */
namespace EltaFen
{
	internal sealed class SymbolTree : HuffmanTree
	{
		internal byte[] symbols;

		internal int[] extraBits;

		internal int[] extraCodes;

		/// <summary>
		/// EncodeLengths does not clear this count, so each instance encodes one block;
		/// DeflateBlockWriter.Reset supplies new trees.
		/// </summary>
		internal int symbolCount = 0;

		public SymbolTree(int size, int maxBits) : base(size, maxBits)
		{
			this.symbolCount = 0;
		}

		private int CountRun(int length, int start, int limit)
		{
			int count = 0;
			while (start < this.CodeLengths.Length && count < limit && (int)this.CodeLengths[start++] == length)
			{
				count++;
			}
			return count;
		}

		public void EncodeLengths()
		{
			int i = 0;
			this.symbols = new byte[this.CodeLengths.Length];
			this.extraBits = new int[this.CodeLengths.Length];
			this.extraCodes = new int[this.CodeLengths.Length];
			while (i < this.CodeLengths.Length)
			{
				bool flag = this.CodeLengths[i] == 0;
				if (flag)
				{
					// Zero runs use 18 for 11..138 zeros (7 extra bits), 17 for 3..10 zeros (3
					// extra bits), and a single 0 otherwise. Zeros that run to the end are not
					// sent, since CountCodeLengths cuts them from the header count. The exception
					// is when nothing has been emitted yet, in which case one 0 is sent.
					int run = 1 + this.CountRun(0, i + 1, 137);
					bool flag2 = i + run == this.CodeLengths.Length;
					if (flag2)
					{
						bool flag3 = this.symbolCount == 0;
						if (flag3)
						{
							this.symbols[this.symbolCount++] = 0;
						}
						break;
					}
					bool flag4 = run >= 11;
					if (flag4)
					{
						this.extraCodes[this.symbolCount] = 7;
						this.extraBits[this.symbolCount] = run - 11;
						this.symbols[this.symbolCount++] = 18;
						i += run;
					}
					else
					{
						bool flag5 = run >= 3;
						if (flag5)
						{
							this.extraCodes[this.symbolCount] = 3;
							this.extraBits[this.symbolCount] = run - 3;
							this.symbols[this.symbolCount++] = 17;
							i += run;
						}
						else
						{
							this.symbols[this.symbolCount++] = 0;
							i++;
						}
					}
				}
				else
				{
					// A nonzero length is sent once, and 16 then repeats it 3..6 times using 2
					// extra bits. Example: five 8s give an 8 followed by 16 with extra bits 1.
					int run2 = 1 + this.CountRun((int)this.CodeLengths[i], i + 1, 6);
					this.symbols[this.symbolCount++] = this.CodeLengths[i];
					i++;
					bool flag6 = run2 >= 4;
					if (flag6)
					{
						this.extraBits[this.symbolCount] = (byte)(run2 - 4);
						this.extraCodes[this.symbolCount] = 2;
						this.symbols[this.symbolCount++] = 16;
						i += run2 - 1;
					}
				}
			}
		}

		public void WriteEncodedLengths(OutputBitBuffer output, HuffmanTree lengthTree)
		{
			lengthTree.SetBitWriter(output);
			for (int i = 0; i < this.symbolCount; i++)
			{
				lengthTree.WriteSymbol((int)this.symbols[i]);
				bool flag = (int)this.symbols[i] > 15;
				if (flag)
				{
					// extraCodes holds the bit width of the extra field that follows symbols 16,
					// 17 and 18.
					output.PutBits(this.extraBits[i], this.extraCodes[i]);
				}
			}
		}

		public void CountCodeFrequencies(HuffmanTree lengthTree)
		{
			for (int i = 0; i < this.symbolCount; i++)
			{
				lengthTree.Frequencies[(int)this.symbols[i]]++;
			}
		}
	}
}
