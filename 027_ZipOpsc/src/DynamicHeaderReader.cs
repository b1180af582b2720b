using System;

namespace ZipOpsc
{
	/// <summary>
	/// Reads the header of a dynamic Deflate block: the counts, the code length code, then the
	/// code lengths of the literal/length and distance codes. TryRead returns false when the input runs
	/// out and goes on where it stopped on the next call; once it returns true, GetLiteralCode and GetDistanceCode give the
	/// two codes.
	/// </summary>
	internal sealed class DynamicHeaderReader
	{
		private static readonly int[] CodeLengthOrder = { 16, 17, 18, 0, 8, 7, 9, 6, 10, 5, 11, 4, 12, 3, 13, 2, 14, 1, 15 };

		private int state;
		private int literalCount;
		private int distanceCount;
		private int codeLengthCount;
		private byte[] codeLengthLengths = new byte[19];
		private CipherContext codeLengthCode;
		private byte[] lengths;
		private int index;
		private int repeatSymbol = -1;
		private CipherContext literals;
		private CipherContext distances;

		public bool TryRead(ConstantTableI input)
		{
			while (true)
			{
				switch (state)
				{
					case 0:
						int counts = input.GetBits(14);
						if (counts < 0)
						{
							return false;
						}
						literalCount = (counts & 31) + 257;
						distanceCount = ((counts >> 5) & 31) + 1;
						codeLengthCount = (counts >> 10) + 4;
						lengths = new byte[literalCount + distanceCount];
						state = 1;
						break;
					case 1:
						while (index < codeLengthCount)
						{
							int length = input.GetBits(3);
							if (length < 0)
							{
								return false;
							}
							codeLengthLengths[CodeLengthOrder[index++]] = (byte)length;
						}
						codeLengthCode = new CipherContext(codeLengthLengths);
						index = 0;
						state = 2;
						break;
					case 2:
						while (index < lengths.Length)
						{
							if (repeatSymbol < 0)
							{
								int symbol = codeLengthCode.X(input);
								if (symbol < 0)
								{
									return false;
								}
								if (symbol < 16)
								{
									lengths[index++] = (byte)symbol;
									continue;
								}
								repeatSymbol = symbol;
							}
							int extraBits = repeatSymbol == 16 ? 2 : repeatSymbol == 17 ? 3 : 7;
							int extra = input.GetBits(extraBits);
							if (extra < 0)
							{
								return false;
							}
							int repeat = extra + (repeatSymbol == 16 ? 3 : repeatSymbol == 17 ? 3 : 11);
							if (repeatSymbol == 16 && index == 0 || index + repeat > lengths.Length)
							{
								throw new ZipException(101, "Invalid dynamic block header.");
							}
							byte value = repeatSymbol == 16 ? lengths[index - 1] : (byte)0;
							while (repeat-- > 0)
							{
								lengths[index++] = value;
							}
							repeatSymbol = -1;
						}
						byte[] literalLengths = new byte[literalCount];
						byte[] distanceLengths = new byte[distanceCount];
						Array.Copy(lengths, 0, literalLengths, 0, literalCount);
						Array.Copy(lengths, literalCount, distanceLengths, 0, distanceCount);
						literals = new CipherContext(literalLengths);
						distances = new CipherContext(distanceLengths);
						state = 3;
						break;
					default:
						return true;
				}
			}
		}

		public CipherContext GetLiteralCode()
		{
			return literals;
		}

		public CipherContext GetDistanceCode()
		{
			return distances;
		}
	}
}
