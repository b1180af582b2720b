using System;

namespace ZipOpsc
{
	/// <summary>
	/// A canonical Huffman code of Deflate, built from the code length of each symbol; X decodes
	/// the next symbol from the input. l and Q give the fixed literal/length and distance codes.
	/// </summary>
	internal sealed class CipherContext
	{
		private const int MaxBits = 15;

		private int[] counts = new int[MaxBits + 1];

		private int[] symbols;

		private static CipherContext fixedLiterals;

		private static CipherContext fixedDistances;

		public CipherContext(byte[] codeLengths)
		{
			symbols = new int[codeLengths.Length];
			foreach (byte length in codeLengths)
			{
				counts[length]++;
			}
			counts[0] = 0;
			int[] offsets = new int[MaxBits + 2];
			for (int length = 1; length <= MaxBits; length++)
			{
				offsets[length + 1] = offsets[length] + counts[length];
			}
			for (int symbol = 0; symbol < codeLengths.Length; symbol++)
			{
				if (codeLengths[symbol] != 0)
				{
					symbols[offsets[codeLengths[symbol]]++] = symbol;
				}
			}
		}

		public static CipherContext l()
		{
			if (fixedLiterals == null)
			{
				byte[] lengths = new byte[288];
				for (int symbol = 0; symbol < 288; symbol++)
				{
					lengths[symbol] = (byte)(symbol < 144 ? 8 : symbol < 256 ? 9 : symbol < 280 ? 7 : 8);
				}
				fixedLiterals = new CipherContext(lengths);
			}
			return fixedLiterals;
		}

		public static CipherContext Q()
		{
			if (fixedDistances == null)
			{
				byte[] lengths = new byte[32];
				for (int symbol = 0; symbol < 32; symbol++)
				{
					lengths[symbol] = 5;
				}
				fixedDistances = new CipherContext(lengths);
			}
			return fixedDistances;
		}

		/// <summary>
		/// The next symbol, or -1 when the input does not yet hold a whole code; the bits are
		/// taken only when a symbol is found.
		/// </summary>
		public int X(ConstantTableI input)
		{
			int available = Math.Min(MaxBits, input.AvailableBits());
			int bits = available == 0 ? 0 : input.PeekBits(available);
			int code = 0;
			int first = 0;
			int index = 0;
			for (int length = 1; length <= available; length++)
			{
				code |= (bits >> (length - 1)) & 1;
				int count = counts[length];
				if (code - first < count)
				{
					input.SkipBits(length);
					return symbols[index + code - first];
				}
				index += count;
				first = (first + count) << 1;
				code <<= 1;
			}
			if (available == MaxBits)
			{
				throw new ZipException(101, "Invalid Huffman code.");
			}
			return -1;
		}
	}
}
