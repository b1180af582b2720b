namespace FenreNix
{
	/// <summary>
	/// The header of a dynamic Huffman block (RFC 1951, 3.2.7): y reads it, g and A build the
	/// literal/length and distance codes it describes. y returns false while the input holds too
	/// few bits, and goes on where it stopped when called again.
	/// </summary>
	internal sealed class DynamicTree
	{
		private static readonly int[] LengthOrder = { 16, 17, 18, 0, 8, 7, 9, 6, 10, 5, 11, 4, 12, 3, 13, 2, 14, 1, 15 };

		private int step;
		private int literalCount;
		private int distanceCount;
		private int lengthCodeCount;
		private int index;
		private byte[] lengthCodes;
		private HuffmanTree lengthTree;
		private byte[] lengths;
		private int repeatSymbol = -1;

		public bool y(BitInput input) {
			while (true) {
				switch (step) {
					case 0:
						if ((literalCount = input.GetBits(5)) < 0) return false;
						literalCount += 257;
						step = 1;
						goto case 1;
					case 1:
						if ((distanceCount = input.GetBits(5)) < 0) return false;
						distanceCount += 1;
						step = 2;
						goto case 2;
					case 2:
						if ((lengthCodeCount = input.GetBits(4)) < 0) return false;
						lengthCodeCount += 4;
						lengthCodes = new byte[19];
						index = 0;
						step = 3;
						goto case 3;
					case 3:
						while (index < lengthCodeCount) {
							int bits = input.GetBits(3);
							if (bits < 0) return false;
							lengthCodes[LengthOrder[index++]] = (byte) bits;
						}
						lengthTree = new HuffmanTree(lengthCodes);
						lengths = new byte[literalCount + distanceCount];
						index = 0;
						step = 4;
						goto case 4;
					case 4:
						while (index < lengths.Length) {
							if (repeatSymbol < 0) {
								int symbol = lengthTree.ReadSymbol(input);
								if (symbol < 0) return false;
								if (symbol < 16) {
									lengths[index++] = (byte) symbol;
									continue;
								}
								if (symbol == 16 && index == 0) throw new CodecException(101, "Repeat with no previous length.");
								repeatSymbol = symbol;
							}
							int extra = repeatSymbol == 16 ? 2 : repeatSymbol == 17 ? 3 : 7;
							int count = input.GetBits(extra);
							if (count < 0) return false;
							count += repeatSymbol == 18 ? 11 : 3;
							if (index + count > lengths.Length) throw new CodecException(101, "Too many code lengths.");
							byte value = repeatSymbol == 16 ? lengths[index - 1] : (byte) 0;
							while (count-- > 0) lengths[index++] = value;
							repeatSymbol = -1;
						}
						step = 5;
						return true;
					default:
						return true;
				}
			}
		}

		public HuffmanTree g() {
			byte[] literals = new byte[literalCount];
			System.Array.Copy(lengths, 0, literals, 0, literalCount);
			return new HuffmanTree(literals);
		}

		public HuffmanTree A() {
			byte[] distances = new byte[distanceCount];
			System.Array.Copy(lengths, literalCount, distances, 0, distanceCount);
			return new HuffmanTree(distances);
		}
	}
}
