/*
 * Works on 8-byte blocks as two big-endian 32-bit halves and mixes them in place with a four-word
 * key over a given number of rounds. DecryptBlock reverses EncryptBlock only when both use the
 * same key and round count.
 */
using System.Security.Cryptography;

namespace ZipOpsc
{
	internal sealed class TeaCore : BlockCoreBase
	{
		private static uint ReadBigEndian(byte[] buffer, int offset)
		{
			// Example: the bytes 01 02 03 04 give 0x01020304.
			uint value = (uint)buffer[offset] << 24 & 0xFF000000u | (uint)buffer[offset + 1] << 16 & 0xFF0000u | (uint)buffer[offset + 2] << 8 & 0xFF00u | buffer[offset + 3] & 0xFFu;
			return value;
		}

		private static void WriteBigEndian(uint value, byte[] buffer, int offset)
		{
			buffer[offset] = (byte)(value >> 24);
			buffer[offset + 1] = (byte)(value >> 16);
			buffer[offset + 2] = (byte)(value >> 8);
			buffer[offset + 3] = (byte)value;
		}

		internal static void LoadKey(byte[] key, uint[] schedule)
		{
			// A key shorter than 16 bytes throws IndexOutOfRangeException, and any bytes after the
			// first 16 are ignored.
			for (int i = 0; i < 4; i++)
			{
				schedule[i] = ReadBigEndian(key, i * 4);
			}
		}

		internal static void EncryptBlock(byte[] block, uint[] key, int rounds)
		{
			uint delta = 2654435769u;
			uint sum = 0u;
			uint left = ReadBigEndian(block, 0);
			uint right = ReadBigEndian(block, 4);
			for (int i = 0; i < rounds; i++)
			{
				sum += delta;
				// Addition binds tighter than XOR, so this computes ((right << 4) + key[0]) XOR
				// (right + sum) XOR ((right >> 5) + key[1]) and depends on uint wraparound.
				left += (right << 4) + key[0] ^ right + sum ^ (right >> 5) + key[1];
				right += (left << 4) + key[2] ^ left + sum ^ (left >> 5) + key[3];
			}
			WriteBigEndian(left, block, 0);
			WriteBigEndian(right, block, 4);
		}

		internal static void DecryptBlock(byte[] block, uint[] key, int rounds)
		{
			uint delta = 2654435769u;
			// Starts sum at the value encryption reaches after adding delta once per round; the
			// literal used for 32 rounds equals delta times 32 wrapped to 32 bits.
			uint sum = (uint)((rounds != 32) ? ((int)delta * rounds) : -957401312);
			uint left = ReadBigEndian(block, 0);
			uint right = ReadBigEndian(block, 4);
			for (int i = 0; i < rounds; i++)
			{
				right -= (left << 4) + key[2] ^ left + sum ^ (left >> 5) + key[3];
				left -= (right << 4) + key[0] ^ right + sum ^ (right >> 5) + key[1];
				sum -= delta;
			}
			WriteBigEndian(left, block, 0);
			WriteBigEndian(right, block, 4);
		}

		public TeaCore()
		{
		}

		internal sealed class BlockBuffers
		{
			internal byte[] inputBlock;
			internal byte[] outputBlock;
			internal CipherContext context;

			internal BlockBuffers()
			{
			}
		}
	}
}
