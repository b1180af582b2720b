/*
 * Encrypts each 8-byte Block in place with TripleTeaCore.EncryptTriple, using key arrays expanded
 * from the key's 8-byte segments at offset 0, offset 8 and, for 24-byte keys, offset 16.
 */
using System.Security.Cryptography;

namespace ZipOpsc
{
	internal sealed class TripleTeaEncryptor : BlockCipherEncryptorBase
	{
		private uint[] firstKey;

		private uint[] secondKey;

		internal TripleTeaEncryptor(byte[] key, byte[] iv, CipherMode mode, PaddingMode padding)
			: base(iv, 8, 8, mode, padding)
		{
			firstKey = new uint[32];
			secondKey = new uint[32];
			RoundTablesC = new uint[32];
			KeyExpander.ExpandKey(key, 0, firstKey);
			KeyExpander.ExpandKey(key, 8, secondKey);
			if (key.Length == 24)
			{
				RoundTablesC = new uint[32];
				KeyExpander.ExpandKey(key, 16, RoundTablesC);
			}
			else
			{
				// For a 16-byte key RoundTablesC refers to the firstKey array itself, which gives
				// a first, second, first key pattern.
				RoundTablesC = firstKey;
			}
			Reusable = true;
			MultiBlock = true;
		}

		protected override void ProcessBlock()
		{
			TripleTeaCore.EncryptTriple(Block, firstKey, secondKey, RoundTablesC);
		}

		internal static string ToUpperText<T0>(T0 text, int key1, int key2) where T0 : class
		{
			// Casts text to string and upper-cases it with the current culture; key1 and key2 are
			// ignored.
			return ((string)(object)text).ToUpper();
		}

		internal static string ConcatPair<T0, T1>(T0 first, T1 second, int key1, int key2) where T0 : class where T1 : class
		{
			return string.Concat(first, second);
		}
	}
}
