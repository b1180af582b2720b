namespace QuadeRix
{
	/// <summary>
	/// The header of a dynamic Huffman block of a deflate stream (RFC 1951, 3.2.7), as the inflater
	/// (DecoderBase in CompressionStreams.cs) keeps it between calls: H reads it from the inflater's bit
	/// input, b and q build the literal/length and distance codes it describes. H throws error 130
	/// (more input needed) while the input holds too few bits, and goes on where it stopped when
	/// called again.
	/// </summary>
	internal sealed class DynamicBlock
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

		public void H(CertificateSettings input)
		{
			switch (step)
			{
				case 0:
					literalCount = input.D(5) + 257;
					step = 1;
					goto case 1;
				case 1:
					distanceCount = input.D(5) + 1;
					step = 2;
					goto case 2;
				case 2:
					lengthCodeCount = input.D(4) + 4;
					lengthCodes = new byte[19];
					index = 0;
					step = 3;
					goto case 3;
				case 3:
					while (index < lengthCodeCount)
					{
						lengthCodes[LengthOrder[index]] = (byte)input.D(3);
						index++;
					}
					lengthTree = new HuffmanTree(lengthCodes);
					lengths = new byte[literalCount + distanceCount];
					index = 0;
					step = 4;
					goto case 4;
				case 4:
					while (index < lengths.Length)
					{
						if (repeatSymbol < 0)
						{
							int symbol = lengthTree.w(input);
							if (symbol < 0) throw new ProtocolException(130, "Needs input.");
							if (symbol < 16)
							{
								lengths[index++] = (byte)symbol;
								continue;
							}
							if (symbol == 16 && index == 0) throw new ProtocolException(101, "Repeat with no previous length.");
							repeatSymbol = symbol;
						}
						int count = input.D(repeatSymbol == 16 ? 2 : repeatSymbol == 17 ? 3 : 7) + (repeatSymbol == 18 ? 11 : 3);
						if (index + count > lengths.Length) throw new ProtocolException(101, "Too many code lengths.");
						byte value = repeatSymbol == 16 ? lengths[index - 1] : (byte)0;
						while (count-- > 0) lengths[index++] = value;
						repeatSymbol = -1;
					}
					step = 5;
					break;
			}
		}

		public HuffmanTree b()
		{
			byte[] literals = new byte[literalCount];
			System.Array.Copy(lengths, 0, literals, 0, literalCount);
			return new HuffmanTree(literals);
		}

		public HuffmanTree q()
		{
			byte[] distances = new byte[distanceCount];
			System.Array.Copy(lengths, literalCount, distances, 0, distanceCount);
			return new HuffmanTree(distances);
		}
	}
}
