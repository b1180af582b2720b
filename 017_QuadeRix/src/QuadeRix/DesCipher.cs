using System.Security.Cryptography;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Engines;

namespace QuadeRix
{
	/// <summary>
	/// DES (FIPS 46-3): the algorithm (on the engine of BouncyCastle.Cryptography), and the block function that DesEncryptor, DesDecryptor and
	/// TripleDesBlockCipher run over a key schedule of 32 words, two 24-bit halves of each round's
	/// 48-bit subkey.
	/// </summary>
	internal sealed class DesCipher : BlockEngineAlgorithm
	{
		private static readonly byte[] InitialPermutation = {
			58, 50, 42, 34, 26, 18, 10, 2, 60, 52, 44, 36, 28, 20, 12, 4,
			62, 54, 46, 38, 30, 22, 14, 6, 64, 56, 48, 40, 32, 24, 16, 8,
			57, 49, 41, 33, 25, 17, 9, 1, 59, 51, 43, 35, 27, 19, 11, 3,
			61, 53, 45, 37, 29, 21, 13, 5, 63, 55, 47, 39, 31, 23, 15, 7 };

		private static readonly byte[] FinalPermutation = new byte[64];

		private static readonly byte[] Expansion = {
			32, 1, 2, 3, 4, 5, 4, 5, 6, 7, 8, 9, 8, 9, 10, 11, 12, 13, 12, 13, 14, 15, 16, 17,
			16, 17, 18, 19, 20, 21, 20, 21, 22, 23, 24, 25, 24, 25, 26, 27, 28, 29, 28, 29, 30, 31, 32, 1 };

		private static readonly byte[] Permutation = {
			16, 7, 20, 21, 29, 12, 28, 17, 1, 15, 23, 26, 5, 18, 31, 10,
			2, 8, 24, 14, 32, 27, 3, 9, 19, 13, 30, 6, 22, 11, 4, 25 };

		private static readonly byte[] PermutedChoice1 = {
			57, 49, 41, 33, 25, 17, 9, 1, 58, 50, 42, 34, 26, 18,
			10, 2, 59, 51, 43, 35, 27, 19, 11, 3, 60, 52, 44, 36,
			63, 55, 47, 39, 31, 23, 15, 7, 62, 54, 46, 38, 30, 22,
			14, 6, 61, 53, 45, 37, 29, 21, 13, 5, 28, 20, 12, 4 };

		private static readonly byte[] PermutedChoice2 = {
			14, 17, 11, 24, 1, 5, 3, 28, 15, 6, 21, 10, 23, 19, 12, 4, 26, 8, 16, 7, 27, 20, 13, 2,
			41, 52, 31, 37, 47, 55, 30, 40, 51, 45, 33, 48, 44, 49, 39, 56, 34, 53, 46, 42, 50, 36, 29, 32 };

		private static readonly byte[] Shifts = { 1, 1, 2, 2, 2, 2, 2, 2, 1, 2, 2, 2, 2, 2, 2, 1 };

		private static readonly byte[][] SBoxes = {
			new byte[] { 14, 4, 13, 1, 2, 15, 11, 8, 3, 10, 6, 12, 5, 9, 0, 7, 0, 15, 7, 4, 14, 2, 13, 1, 10, 6, 12, 11, 9, 5, 3, 8,
				4, 1, 14, 8, 13, 6, 2, 11, 15, 12, 9, 7, 3, 10, 5, 0, 15, 12, 8, 2, 4, 9, 1, 7, 5, 11, 3, 14, 10, 0, 6, 13 },
			new byte[] { 15, 1, 8, 14, 6, 11, 3, 4, 9, 7, 2, 13, 12, 0, 5, 10, 3, 13, 4, 7, 15, 2, 8, 14, 12, 0, 1, 10, 6, 9, 11, 5,
				0, 14, 7, 11, 10, 4, 13, 1, 5, 8, 12, 6, 9, 3, 2, 15, 13, 8, 10, 1, 3, 15, 4, 2, 11, 6, 7, 12, 0, 5, 14, 9 },
			new byte[] { 10, 0, 9, 14, 6, 3, 15, 5, 1, 13, 12, 7, 11, 4, 2, 8, 13, 7, 0, 9, 3, 4, 6, 10, 2, 8, 5, 14, 12, 11, 15, 1,
				13, 6, 4, 9, 8, 15, 3, 0, 11, 1, 2, 12, 5, 10, 14, 7, 1, 10, 13, 0, 6, 9, 8, 7, 4, 15, 14, 3, 11, 5, 2, 12 },
			new byte[] { 7, 13, 14, 3, 0, 6, 9, 10, 1, 2, 8, 5, 11, 12, 4, 15, 13, 8, 11, 5, 6, 15, 0, 3, 4, 7, 2, 12, 1, 10, 14, 9,
				10, 6, 9, 0, 12, 11, 7, 13, 15, 1, 3, 14, 5, 2, 8, 4, 3, 15, 0, 6, 10, 1, 13, 8, 9, 4, 5, 11, 12, 7, 2, 14 },
			new byte[] { 2, 12, 4, 1, 7, 10, 11, 6, 8, 5, 3, 15, 13, 0, 14, 9, 14, 11, 2, 12, 4, 7, 13, 1, 5, 0, 15, 10, 3, 9, 8, 6,
				4, 2, 1, 11, 10, 13, 7, 8, 15, 9, 12, 5, 6, 3, 0, 14, 11, 8, 12, 7, 1, 14, 2, 13, 6, 15, 0, 9, 10, 4, 5, 3 },
			new byte[] { 12, 1, 10, 15, 9, 2, 6, 8, 0, 13, 3, 4, 14, 7, 5, 11, 10, 15, 4, 2, 7, 12, 9, 5, 6, 1, 13, 14, 0, 11, 3, 8,
				9, 14, 15, 5, 2, 8, 12, 3, 7, 0, 4, 10, 1, 13, 11, 6, 4, 3, 2, 12, 9, 5, 15, 10, 11, 14, 1, 7, 6, 0, 8, 13 },
			new byte[] { 4, 11, 2, 14, 15, 0, 8, 13, 3, 12, 9, 7, 5, 10, 6, 1, 13, 0, 11, 7, 4, 9, 1, 10, 14, 3, 5, 12, 2, 15, 8, 6,
				1, 4, 11, 13, 12, 3, 7, 14, 10, 15, 6, 8, 0, 5, 9, 2, 6, 11, 13, 8, 1, 4, 10, 7, 9, 5, 0, 15, 14, 2, 3, 12 },
			new byte[] { 13, 2, 8, 4, 6, 15, 11, 1, 10, 9, 3, 14, 5, 0, 12, 7, 1, 15, 13, 8, 10, 3, 7, 4, 12, 5, 6, 11, 0, 14, 9, 2,
				7, 11, 4, 1, 9, 12, 14, 2, 0, 6, 10, 13, 15, 3, 5, 8, 2, 1, 14, 7, 4, 10, 8, 13, 15, 12, 9, 0, 3, 5, 6, 11 } };

		static DesCipher()
		{
			for (int i = 0; i < 64; i++)
			{
				FinalPermutation[InitialPermutation[i] - 1] = (byte)(i + 1);
			}
		}

		public DesCipher() : base(64, 64, new KeySizes(64, 64, 0))
		{
		}

		protected override IBlockCipher CreateEngine()
		{
			return new DesEngine();
		}

		/// <summary>The 16 round subkeys of the 8 key bytes at offset, two words each.</summary>
		internal static void CreateKeySchedule(byte[] key, int offset, uint[] schedule)
		{
			ulong halves = Permute(ReadBlock(key, offset), PermutedChoice1, 64);
			uint c = (uint)(halves >> 28) & 0xFFFFFFF, d = (uint)halves & 0xFFFFFFF;
			for (int round = 0; round < 16; round++)
			{
				c = ((c << Shifts[round]) | (c >> (28 - Shifts[round]))) & 0xFFFFFFF;
				d = ((d << Shifts[round]) | (d >> (28 - Shifts[round]))) & 0xFFFFFFF;
				ulong subkey = Permute(((ulong)c << 28) | d, PermutedChoice2, 56);
				schedule[round * 2] = (uint)(subkey >> 24);
				schedule[round * 2 + 1] = (uint)subkey & 0xFFFFFF;
			}
		}

		/// <summary>Encrypts the 8-byte block in place.</summary>
		internal static void EncryptBlock(byte[] block, uint[] schedule)
		{
			Crypt(block, schedule, false);
		}

		/// <summary>Decrypts the 8-byte block in place: the rounds in reverse order.</summary>
		internal static void DecryptBlock(byte[] block, uint[] schedule)
		{
			Crypt(block, schedule, true);
		}

		/// <summary>Encrypts the block held in two words, bytes packed low byte first (TripleDesBlockCipher's form).</summary>
		internal static void EncryptBlock(uint[] words, uint[] schedule)
		{
			CryptWords(words, schedule, false);
		}

		/// <summary>Decrypts the block held in two words, bytes packed low byte first.</summary>
		internal static void DecryptBlock(uint[] words, uint[] schedule)
		{
			CryptWords(words, schedule, true);
		}

		private static void CryptWords(uint[] words, uint[] schedule, bool decrypt)
		{
			byte[] block = new byte[8];
			for (int i = 0; i < 8; i++)
			{
				block[i] = (byte)(words[i / 4] >> (8 * (i % 4)));
			}
			Crypt(block, schedule, decrypt);
			words[0] = (uint)(block[0] | block[1] << 8 | block[2] << 16 | block[3] << 24);
			words[1] = (uint)(block[4] | block[5] << 8 | block[6] << 16 | block[7] << 24);
		}

		private static void Crypt(byte[] block, uint[] schedule, bool decrypt)
		{
			ulong value = Permute(ReadBlock(block, 0), InitialPermutation, 64);
			uint left = (uint)(value >> 32), right = (uint)value;
			for (int round = 0; round < 16; round++)
			{
				int index = decrypt ? 15 - round : round;
				ulong subkey = ((ulong)schedule[index * 2] << 24) | schedule[index * 2 + 1];
				uint next = left ^ Feistel(right, subkey);
				left = right;
				right = next;
			}
			value = Permute(((ulong)right << 32) | left, FinalPermutation, 64);
			for (int i = 0; i < 8; i++)
			{
				block[i] = (byte)(value >> (56 - i * 8));
			}
		}

		private static uint Feistel(uint half, ulong subkey)
		{
			ulong expanded = Permute(half, Expansion, 32) ^ subkey;
			uint substituted = 0;
			for (int box = 0; box < 8; box++)
			{
				int six = (int)(expanded >> (42 - box * 6)) & 63;
				substituted = (substituted << 4) | SBoxes[box][((six & 32) | ((six & 1) << 4)) | ((six >> 1) & 15)];
			}
			return (uint)Permute(substituted, Permutation, 32);
		}

		private static ulong Permute(ulong input, byte[] table, int inputBits)
		{
			ulong result = 0;
			foreach (byte position in table)
			{
				result = (result << 1) | ((input >> (inputBits - position)) & 1);
			}
			return result;
		}

		private static ulong ReadBlock(byte[] data, int offset)
		{
			ulong value = 0;
			for (int i = 0; i < 8; i++)
			{
				value = (value << 8) | data[offset + i];
			}
			return value;
		}
	}
}
