/*
 * Encrypts or decrypts a byte buffer in place. The bytes are read as big-endian 32-bit words, each
 * word is mixed with both of its neighbours over a number of rounds that shrinks as the buffer
 * grows, and the words are written back. LoadKey must fill the four key words first. DecryptWords
 * reverses EncryptWords only with the same key and buffer length.
 */
namespace SFTPConnector10U
{
	internal sealed class BlockTeaCore : BlockTeaAlgorithm
	{
		private static uint ReadWord(byte[] p, int o)
		{
			// The high byte comes first, so bytes 01 02 03 04 give 0x01020304.
			uint result = (uint)p[o] << 24 & 4278190080U | (uint)p[o + 1] << 16 & 16711680U | (uint)p[o + 2] << 8 & 65280U | (uint)p[o + 3] & 255U;
			return result;
		}

		private static void WriteWord(uint x, byte[] p, int o)
		{
			p[o] = (byte)(x >> 24);
			p[o + 1] = (byte)(x >> 16);
			p[o + 2] = (byte)(x >> 8);
			p[o + 3] = (byte)x;
		}

		internal static void LoadKey(byte[] x, uint[] y)
		{
			for (int i = 0; i < 4; i++)
			{
				y[i] = BlockTeaCore.ReadWord(x, i * 4);
			}
		}

		internal static void EncryptWords(byte[] data, uint[] key)
		{
			int num = data.Length >> 2;
			// Rounds fall as words grow: 2 words give 52/2+6 = 32 rounds, 4 words give 19. An
			// empty buffer divides by zero here, and any trailing bytes past a multiple of 4 are
			// left untouched.
			int num2 = 52 / num + 6;
			uint num3 = 2654435769U;
			uint num4 = 0U;
			uint[] words = new uint[num];
			int i;
			for (i = 0; i < words.Length; i++)
			{
				words[i] = BlockTeaCore.ReadWord(data, i * 4);
			}
			uint num5 = 0U;
			uint num6 = words[num - 1];
			uint num7;
			while (num2 > 0)
			{
				num4 += num3;
				num7 = (num4 >> 2 & 3U);
				for (i = 0; i < num - 1; i++)
				{
					num5 = words[i + 1];
					words[i] += ((num6 >> 5) ^ (num5 << 2)) + ((num5 >> 3) ^ (num6 << 4)) ^ ((num4 ^ num5) + (key[(i & 3) ^ (long)((ulong)num7)] ^ num6));
					num6 = words[i];
				}
				num5 = words[0];
				// The last word wraps around and uses words[0] as its right neighbour; i is now
				// num-1, so the key index continues the same pattern.
				words[num - 1] += ((num6 >> 5) ^ (num5 << 2)) + ((num5 >> 3) ^ (num6 << 4)) ^ ((num4 ^ num5) + (key[(i & 3) ^ (long)((ulong)num7)] ^ num6));
				num6 = words[num - 1];
				num2--;
			}
			for (i = 0; i < num; i++)
			{
				BlockTeaCore.WriteWord(words[i], data, i * 4);
			}
		}

		internal static void DecryptWords(byte[] data, uint[] key)
		{
			int num = data.Length >> 2;
			int num2 = 52 / num + 6;
			uint num3 = 2654435769U;
			// The start value is the constant times the round count. Because the constant is odd,
			// subtracting it reaches zero only after exactly that many rounds.
			uint num4 = num3 * (uint)num2;
			uint[] words = new uint[num];
			int i;
			for (i = 0; i < words.Length; i++)
			{
				words[i] = BlockTeaCore.ReadWord(data, i * 4);
			}
			uint num6 = words[0];
			uint num7;
			uint num8;
			while (num4 != 0U)
			{
				num7 = (num4 >> 2 & 3U);
				for (i = num - 1; i > 0; i--)
				{
					num8 = words[i - 1];
					words[i] -= ((num8 >> 5) ^ (num6 << 2)) + ((num6 >> 3) ^ (num8 << 4)) ^ ((num4 ^ num6) + (key[(i & 3) ^ (long)((ulong)num7)] ^ num8));
					num6 = words[i];
				}
				num8 = words[num - 1];
				// After the backward loop i is 0, so words[0] uses key index 0^num7 and the last
				// word as its left neighbour.
				words[0] -= ((num8 >> 5) ^ (num6 << 2)) + ((num6 >> 3) ^ (num8 << 4)) ^ ((num4 ^ num6) + (key[(i & 3) ^ (long)((ulong)num7)] ^ num8));
				num6 = words[0];
				num4 -= num3;
			}
			for (i = 0; i < num; i++)
			{
				BlockTeaCore.WriteWord(words[i], data, i * 4);
			}
		}

		internal sealed class ParsedOption
		{
			internal ParsedOption()
			{
			}

			internal string Value;

			internal string Label;

			internal bool IsEnabled;
		}
	}
}
