/*
 * IDEA block cipher on 8-byte blocks. ExpandKey builds the 52-word encryption schedule,
 * ComputeDecryptKey derives the decryption schedule from the same key, and ProcessBlock applies
 * either schedule to a block in place. Multiply and Inverse work modulo 65537 with 0 standing for
 * 65536, and words are read and written big-endian.
 */
namespace AS2Connector34y
{
	internal sealed class IdeaCipher : BlockTransform
	{
		private static ushort ReadWord(byte[] data, int offset)
		{
			ushort value = (ushort)((ushort)((int)data[offset] << 8) & 65280 | (int)data[offset + 1] & 255);
			return value;
		}

		private static void WriteWord(ushort value, byte[] data, int offset)
		{
			data[offset] = (byte)((int)value >> 8);
			data[offset + 1] = (byte)value;
		}

		/// <summary>
		/// Copies the first key.Length/2 words, then derives each later word so that every
		/// eight-word group is the previous 128 bits rotated left by 25; for example, i=8 gives
		/// s[1]&lt;&lt;9 | s[2]&gt;&gt;7. The key needs at least 16 bytes, or slot 7 would read a
		/// negative index.
		/// </summary>
		internal static void ExpandKey(byte[] key, ushort[] schedule)
		{
			int i = 0;
			for (; ; )
			{
				bool flag = i >= schedule.Length;
				if (flag)
				{
					break;
				}
				if (i < key.Length / 2)
				{
					schedule[i] = IdeaCipher.ReadWord(key, i * 2);
				}
				else
				{
					uint first = (uint)(schedule[((i + 1) % 8 == 0) ? (i - 15) : (i - 7)] & ushort.MaxValue);
					uint second = (uint)(schedule[((i + 2) % 8 >= 2) ? (i - 6) : (i - 14)] & ushort.MaxValue);
					schedule[i] = (ushort)((first << 9 | second >> 7) & 65535U);
				}
				i++;
			}
		}

		/// <summary>
		/// Fills schedule from the back, inverting multiplicative keys mod 65537 and negating
		/// additive keys mod 65536. Inner rounds store their additive pair swapped to match the
		/// middle-word swap in ProcessBlock. In all, 4 + 8*6 = 52 encryption words are consumed.
		/// </summary>
		internal static void ComputeDecryptKey(byte[] key, ushort[] schedule)
		{
			ushort[] encryptKeys = new ushort[52];
			IdeaCipher.ExpandKey(key, encryptKeys);
			int index = 0;
			schedule[48] = IdeaCipher.Inverse(encryptKeys[index++]);
			schedule[49] = (ushort)(65536 - (int)encryptKeys[index++]);
			schedule[50] = (ushort)(65536 - (int)encryptKeys[index++]);
			schedule[51] = IdeaCipher.Inverse(encryptKeys[index++]);
			int round = 42;
			for (; ; )
			{
				bool flag = round < 0;
				if (flag)
				{
					break;
				}
				schedule[round + 4] = encryptKeys[index++];
				schedule[round + 5] = encryptKeys[index++];
				schedule[round] = IdeaCipher.Inverse(encryptKeys[index++]);
				bool flag2 = round > 0;
				if (flag2)
				{
					schedule[round + 2] = (ushort)(65536 - (int)encryptKeys[index++]);
					schedule[round + 1] = (ushort)(65536 - (int)encryptKeys[index++]);
				}
				else
				{
					schedule[1] = (ushort)(65536 - (int)encryptKeys[index++]);
					schedule[2] = (ushort)(65536 - (int)encryptKeys[index++]);
				}
				schedule[round + 3] = IdeaCipher.Inverse(encryptKeys[index++]);
				round -= 6;
			}
		}

		internal static void ProcessBlock(byte[] block, ushort[] keys)
		{
			ushort x1 = IdeaCipher.ReadWord(block, 0);
			ushort x2 = IdeaCipher.ReadWord(block, 2);
			ushort x3 = IdeaCipher.ReadWord(block, 4);
			ushort x4 = IdeaCipher.ReadWord(block, 6);
			int keyIndex = 0;
			int rounds = 8;
			for (; ;)
			{
				bool flag = rounds <= 0;
				if (flag)
				{
					break;
				}
				x1 = IdeaCipher.Multiply(x1, keys[keyIndex++]);
				x2 = (ushort)((int)x2 + (int)keys[keyIndex++] & 65535);
				x3 = (ushort)((int)x3 + (int)keys[keyIndex++] & 65535);
				x4 = IdeaCipher.Multiply(x4, keys[keyIndex++]);
				ushort t1 = (ushort)((int)x1 ^ (int)x3);
				t1 = IdeaCipher.Multiply(t1, keys[keyIndex++]);
				ushort t2 = (ushort)((int)t1 + ((int)x2 ^ (int)x4) & 65535);
				t2 = IdeaCipher.Multiply(t2, keys[keyIndex++]);
				t1 = (ushort)((int)t2 + (int)t1 & 65535);
				x1 ^= t2;
				x4 ^= t1;
				t1 ^= x2;
				// The middle words trade places for the next round; the output step undoes this by
				// writing x3 before x2.
				x2 = (ushort)((int)x3 ^ (int)t2);
				x3 = t1;
				rounds--;
			}
			x1 = IdeaCipher.Multiply(x1, keys[keyIndex++]);
			IdeaCipher.WriteWord(x1, block, 0);
			IdeaCipher.WriteWord((ushort)((int)x3 + (int)keys[keyIndex++] & 65535), block, 2);
			IdeaCipher.WriteWord((ushort)((int)x2 + (int)keys[keyIndex++] & 65535), block, 4);
			x4 = IdeaCipher.Multiply(x4, keys[keyIndex]);
			IdeaCipher.WriteWord(x4, block, 6);
		}

		/// <summary>
		/// Rebuilds the product as (x-1)(y-1)+(x-1)+(y-1)+1, where 0-1 wraps so that 0 counts as
		/// 65536, then reduces it as low minus high because 65536 ≡ -1. For example, Multiply(2,3)
		/// gives low 6, high 0, result 6.
		/// </summary>
		private static ushort Multiply(ushort x, ushort y)
		{
			x = (ushort)((int)(x & 65535) - 1 & 65535);
			ushort second = (ushort)((int)(y & 65535) - 1 & 65535);
			uint product = (uint)((x & 65535u) * (uint)(second & 65535) + (uint)(x & 65535) + (uint)(second & 65535) + 1U);
			x = (ushort)(product & 65535u);
			second = (ushort)(product >> 16 & 65535u);
			// low == high happens only when both inputs were 0: 65536*65536 wraps the uint to 0,
			// and the +1 gives 1, the correct value.
			x = (ushort)((int)(x & 65535) - (int)(second & 65535) + (((int)(x & 65535) > (int)(second & 65535)) ? 0 : 1) & 65535);
			ushort result = x;
			return result;
		}

		/// <summary>
		/// Extended Euclid against 65537; inputs 0 and 1 come back unchanged. For Inverse(2): the
		/// quotient is 32768, current becomes -32768, and adding 65537 gives 32769, since 2*32769 =
		/// 65538 ≡ 1.
		/// </summary>
		private static ushort Inverse(ushort value)
		{
			int dividend = 65537;
			int divisor = value & 65535;
			int previous = 0;
			int current = 1;
			bool flag = divisor <= 1;
			ushort result;
			if (flag)
			{
				result = value;
			}
			else
			{
				for (; ; )
				{
					int remainder = dividend % divisor;
					int quotient = dividend / divisor;
					bool flag2 = remainder == 0;
					if (flag2)
					{
						break;
					}
					dividend = divisor;
					divisor = remainder;
					int saved = current;
					current = previous - quotient * current;
					previous = saved;
				}
				bool flag3 = current < 0;
				if (flag3)
				{
					current += 65537;
				}
				result = (ushort)(current & 65535);
			}
			return result;
		}
	}
}
