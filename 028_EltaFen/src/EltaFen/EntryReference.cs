/*
 * Builds and uses table-driven decoders for canonical Huffman codes given as per-symbol code
 * lengths, as in DEFLATE. BuildTable assigns codes in canonical order and indexes them through
 * HuffmanTree.ReverseBits, to match BitReader's least-significant-first bit order. A 512-entry
 * primary table is indexed by the next 9 bits, and codes of 10 to 15 bits resolve through
 * subtables placed after it. Each entry packs symbol << 4 | length; a negative primary entry holds
 * a subtable offset and width instead. DecodeSymbol peeks bits, looks them up and drops only the
 * matched code's bits.
 */
namespace EltaFen
{
	internal sealed class EntryReference
	{
		/// <summary>
		/// Builds the fixed literal/length code: 8 bits for symbols 0–143, 9 bits for 144–255, 7
		/// bits for 256–279 and 8 bits for 280–287. Returns null if the lengths are rejected.
		/// </summary>
		internal static EntryReference CreateFixedLiterals()
		{
			EntryReference table;
			try
			{
				byte[] codeLengths = new byte[288];
				int i;
				for (i = 0; i < 144; i++)
				{
					codeLengths[i] = 8;
				}
				for (i = 144; i < 256; i++)
				{
					codeLengths[i] = 9;
				}
				for (i = 256; i < 280; i++)
				{
					codeLengths[i] = 7;
				}
				for (i = 280; i < 288; i++)
				{
					codeLengths[i] = 8;
				}
				table = new EntryReference(codeLengths);
			}
			catch (ArchiveException ex) when (ex.E() == 101)
			{
				table = null;
			}
			return table;
		}

		/// <summary>
		/// Builds the fixed distance code: 32 symbols of 5 bits each.
		/// </summary>
		internal static EntryReference CreateFixedDistances()
		{
			EntryReference table;
			try
			{
				byte[] codeLengths = new byte[32];
				for (int i = 0; i < 32; i++)
				{
					codeLengths[i] = 5;
				}
				table = new EntryReference(codeLengths);
			}
			catch (ArchiveException ex) when (ex.E() == 101)
			{
				table = null;
			}
			return table;
		}

		internal EntryReference(byte[] codeLengths)
		{
			this.BuildTable(codeLengths);
		}

		private void BuildTable(byte[] codeLengths)
		{
			int[] blCount = new int[16];
			int i;
			for (i = 0; i < 16; i++)
			{
				blCount[i] = 0;
			}
			int[] nextCode = new int[16];
			for (i = 0; i < 16; i++)
			{
				nextCode[i] = 0;
			}
			for (i = 0; i < codeLengths.Length; i++)
			{
				bool used = codeLengths[i] > 0;
				if (used)
				{
					blCount[(int)codeLengths[i]]++;
				}
			}
			// Codes are computed left-aligned in 16 bits, so each code of a given length takes
			// 2^(16-length) of the 65536 space. For the fixed literal code, 24 seven-bit codes
			// reach 12288, 152 eight-bit codes reach 51200 and 112 nine-bit codes reach exactly
			// 65536.
			int code = 0;
			i = 512;
			for (int bits = 1; bits <= MaxCodeBits; bits++)
			{
				nextCode[bits] = code;
				code += blCount[bits] << 16 - bits;
				bool isLong = bits >= 10;
				if (isLong)
				{
					// 130944 keeps the 9-bit prefix plus the carry bit. Each prefix spanned by
					// codes of this length reserves 2^(bits-9) entries on top of the 512 primary
					// slots.
					int start = nextCode[bits] & 130944;
					int end = code & 130944;
					i += end - start >> 16 - bits;
				}
			}
			// A complete code ends exactly at 65536; leftover low bits or an overflow mean the
			// lengths are inconsistent. The totals 0 and 32768 also pass this test.
			bool invalid = (code & 32767) != 0 || code > 65536;
			if (invalid)
			{
				throw new ArchiveException(101, "Code lengths don't add up ");
			}
			this.tree = new short[i];
			int treePtr = 512;
			int length;
			// Walks lengths 15 down to 10 and gives each 9-bit prefix used by long codes a
			// subtable at treePtr of 2^(length-9) entries. The offset is stored negated, together
			// with the width, in the primary slot.
			for (length = MaxCodeBits; length >= 10; length--)
			{
				int end = code & 130944;
				code -= blCount[length] << 16 - length;
				int start = code & 130944;
				for (i = start; i < end; i += 128)
				{
					this.tree[HuffmanTree.ReverseBits(i)] = (short)(-treePtr << 4 | length);
					treePtr += 1 << length - 9;
				}
			}
			for (i = 0; i < codeLengths.Length; i++)
			{
				length = (int)codeLengths[i];
				bool used = length > 0;
				if (used)
				{
					int symbolCode = nextCode[length];
					int reversed = HuffmanTree.ReverseBits(symbolCode);
					bool isShort = length <= 9;
					if (isShort)
					{
						// Short codes repeat every 2^length slots so any following bits still hit
						// the symbol; a 7-bit code fills 4 of the 512 slots.
						do
						{
							this.tree[reversed] = (short)(i << 4 | length);
							reversed += 1 << length;
						}
						while (reversed < 512);
					}
					else
					{
						// A long code finds its subtable through the primary slot of its low 9
						// reversed bits, then repeats within the subtable in the same way.
						int subTree = (int)this.tree[reversed & 511];
						int subTreeLength = 1 << (subTree & MaxCodeBits);
						subTree = -(subTree >> 4);
						do
						{
							this.tree[subTree | reversed >> 9] = (short)(i << 4 | length);
							reversed += 1 << length;
						}
						while (reversed < subTreeLength);
					}
					// Advances to the next canonical code of this length in the left-aligned
					// space.
					nextCode[length] = symbolCode + (1 << 16 - length);
				}
			}
		}

		/// <summary>
		/// Returns the next symbol, or -1 when the buffered bits cannot complete a code. Nothing is
		/// consumed in that case, so the caller can retry after adding input.
		/// </summary>
		public int DecodeSymbol(BitReader reader)
		{
			int lookahead = reader.PeekBits(9);
			bool available = lookahead >= 0;
			int result;
			if (available)
			{
				int symbol = (int)this.tree[lookahead];
				bool direct = symbol >= 0;
				if (direct)
				{
					reader.DropBits(symbol & MaxCodeBits);
					result = symbol >> 4;
				}
				else
				{
					int subTree = -(symbol >> 4);
					int bitLength = symbol & MaxCodeBits;
					// The second peek uses the subtable's width, and the bits above the first 9
					// select the entry.
					lookahead = reader.PeekBits(bitLength);
					bool subAvailable = lookahead >= 0;
					if (subAvailable)
					{
						symbol = (int)this.tree[subTree | lookahead >> 9];
						reader.DropBits(symbol & MaxCodeBits);
						result = symbol >> 4;
					}
					else
					{
						// Near the end of input, decodes with whatever bits remain, so missing
						// high bits read as zero, and accepts the result only if its code fits
						// within those bits.
						int bits = reader.GetBitCount();
						lookahead = reader.PeekBits(bits);
						symbol = (int)this.tree[subTree | lookahead >> 9];
						bool tooLong = (symbol & MaxCodeBits) > bits;
						if (tooLong)
						{
							result = -1;
						}
						else
						{
							reader.DropBits(symbol & MaxCodeBits);
							result = symbol >> 4;
						}
					}
				}
			}
			else
			{
				// Applies the same fallback to the primary table when fewer than 9 bits remain; a
				// subtable pointer is treated as a failure here.
				int bits = reader.GetBitCount();
				lookahead = reader.PeekBits(bits);
				lookahead = (int)this.tree[lookahead];
				bool invalid = lookahead < 0 || (lookahead & MaxCodeBits) > bits;
				if (invalid)
				{
					result = -1;
				}
				else
				{
					reader.DropBits(lookahead & MaxCodeBits);
					result = lookahead >> 4;
				}
			}
			return result;
		}

		public const int MaxCodeBits = 15;

		private short[] tree;

		internal sealed class TableEntry
		{
			internal TableEntry()
			{
			}

			internal ConfigNode Header;

			internal Formatter Codes;

			internal string Label;
		}
	}
}
