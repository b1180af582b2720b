namespace FenreNix
{
	/// <summary>
	/// A Huffman code of the inflaters, built from the code lengths of its symbols: ReadSymbol reads the
	/// next symbol (-1 while too few bits are there); GetFixedLiterals() and GetFixedDistances() give the fixed literal/length
	/// and distance codes of RFC 1951.
	/// </summary>
	internal sealed class HuffmanTree
	{
		private const int MaxBits = 15;

		private static readonly HuffmanTree FixedLiterals;

		private static readonly HuffmanTree FixedDistances;

		// Entries for codes of up to 9 bits hold symbol << 4 | length; longer codes point, as
		// -(subtable << 4) | length, to a subtable indexed by the bits after the first nine.
		private short[] tree;

		static HuffmanTree() {
			byte[] lengths = new byte[288];
			int i = 0;
			while (i < 144) lengths[i++] = 8;
			while (i < 256) lengths[i++] = 9;
			while (i < 280) lengths[i++] = 7;
			while (i < 288) lengths[i++] = 8;
			FixedLiterals = new HuffmanTree(lengths);
			lengths = new byte[32];
			for (i = 0; i < 32; i++) lengths[i] = 5;
			FixedDistances = new HuffmanTree(lengths);
		}

		public static HuffmanTree GetFixedLiterals() {
			return FixedLiterals;
		}

		public static HuffmanTree GetFixedDistances() {
			return FixedDistances;
		}

		public HuffmanTree(byte[] lengths) {
			int[] counts = new int[MaxBits + 1];
			int[] nextCode = new int[MaxBits + 1];
			foreach (byte bits in lengths) {
				if (bits > 0) counts[bits]++;
			}
			int code = 0;
			int size = 512;
			for (int bits = 1; bits <= MaxBits; bits++) {
				nextCode[bits] = code;
				code += counts[bits] << (16 - bits);
				if (bits >= 10) {
					size += ((code & 0x1ff80) - (nextCode[bits] & 0x1ff80)) >> (16 - bits);
				}
			}
			tree = new short[size];
			int pointer = 512;
			for (int bits = MaxBits; bits >= 10; bits--) {
				int last = code & 0x1ff80;
				code -= counts[bits] << (16 - bits);
				for (int i = code & 0x1ff80; i < last; i += 1 << 7) {
					tree[Reverse(i)] = (short) ((-pointer << 4) | bits);
					pointer += 1 << (bits - 9);
				}
			}
			for (int symbol = 0; symbol < lengths.Length; symbol++) {
				int bits = lengths[symbol];
				if (bits == 0) continue;
				code = nextCode[bits];
				int reversed = Reverse(code);
				if (bits <= 9) {
					do {
						tree[reversed] = (short) ((symbol << 4) | bits);
						reversed += 1 << bits;
					} while (reversed < 512);
				} else {
					int sub = tree[reversed & 511];
					int subLength = 1 << (sub & 15);
					sub = -(sub >> 4);
					do {
						tree[sub | (reversed >> 9)] = (short) ((symbol << 4) | bits);
						reversed += 1 << bits;
					} while (reversed < subLength);
				}
				nextCode[bits] = code + (1 << (16 - bits));
			}
		}

		private static int Reverse(int code) {
			int result = 0;
			for (int i = 0; i < 16; i++) {
				result = (result << 1) | (code & 1);
				code >>= 1;
			}
			return result;
		}

		public int ReadSymbol(BitInput input) {
			int look = input.PeekBits(9);
			int symbol;
			if (look >= 0) {
				symbol = tree[look];
				if (symbol >= 0) {
					input.DropBits(symbol & 15);
					return symbol >> 4;
				}
				int sub = -(symbol >> 4);
				int bits = symbol & 15;
				look = input.PeekBits(bits);
				if (look < 0) {
					bits = input.AvailableBits();
					look = input.PeekBits(bits);
				}
				symbol = tree[sub | (look >> 9)];
				if ((symbol & 15) > bits) return -1;
				input.DropBits(symbol & 15);
				return symbol >> 4;
			}
			int available = input.AvailableBits();
			look = input.PeekBits(available);
			symbol = tree[look];
			if (symbol < 0 || (symbol & 15) > available) return -1;
			input.DropBits(symbol & 15);
			return symbol >> 4;
		}
	}
}
