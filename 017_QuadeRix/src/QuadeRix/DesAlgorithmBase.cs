/*
 * Base for single-DES ciphers that fixes key, block and feedback sizes at 64 bits, with CBC mode
 * and no padding as the defaults. A key set through SetKeyBytes, including one made by
 * GenerateKey, is checked first. It is refused when its first eight bytes equal any row of either
 * static table, and the base class never sees it. The encryptor and decryptor factories pass the
 * mode and padding that are current when they are called.
 */
using System;
using System.Security.Cryptography;

namespace QuadeRix
{
	internal class DesAlgorithmBase : SymmetricCipherBase
	{
		protected const int BlockBytes = 8;
		private static byte[][] weakKeys;
		private static byte[][] semiWeakKeys;

		public DesAlgorithmBase()
		{
			DesAlgorithmBase keyOwner = this;
			System.Array sizes = new KeySizes[1];
			((object)sizes as KeySizes[])[0] = new KeySizes(64, 64, 0);
			keyOwner.LegalKeySizesValue = (KeySizes[])(object)sizes;
			DesAlgorithmBase blockOwner = this;
			sizes = new KeySizes[1];
			((KeySizes[])(object)sizes)[0] = new KeySizes(64, 64, 0);
			blockOwner.LegalBlockSizesValue = (object)sizes as KeySizes[];
			BlockSizeValue = 64;
			FeedbackSizeValue = 64;
			KeySizeValue = 64;
			ModeValue = CipherMode.CBC;
			PaddingValue = PaddingMode.None;
		}

		public override ICryptoTransform CreateDecryptor(byte[] key, byte[] iv)
		{
			IDisposable transform = new DesDecryptor(key, iv, ModeValue, PaddingValue);
			return (ICryptoTransform)transform;
		}

		public override ICryptoTransform CreateEncryptor(byte[] key, byte[] iv)
		{
			IDisposable transform = new DesEncryptor(key, iv, ModeValue, PaddingValue);
			return (object)transform as ICryptoTransform;
		}

		public override void GenerateKey()
		{
			// 64 / 8 gives 8 random bytes. They go through the overridden SetKeyBytes, so a random
			// key that lands on a table row throws instead of being stored.
			SetKeyBytes(CryptoHelper2.GenerateRandomBytes(KeySizeValue / 8));
		}

		public override void GenerateIV()
		{
			SetIVBytes(CryptoHelper2.GenerateRandomBytes(BlockSizeValue / 8));
		}

		public override void SetKeyBytes(byte[] key)
		{
			// Validation runs before base.SetKeyBytes, so a refused key leaves the stored key
			// unchanged.
			ValidateKey(key, 0);
			base.SetKeyBytes(key);
		}

		/// <summary>
		/// The weak table is checked before the semi-weak one, so a key found in both gets the
		/// weak-key message. The offset parameter is not used; both checks start at byte 0.
		/// </summary>
		protected static void ValidateKey(byte[] key, int offset)
		{
			bool accepted = !MatchesWeakKey(key, 0);
			if (!accepted)
			{
				throw new CryptographicException("Attempt to set key with weak key");
			}
			accepted = !MatchesSemiWeakKey(key, 0);
			if (!accepted)
			{
				throw new CryptographicException("Attempt to set key with semi weak key");
			}
		}

		public static bool IsSemiWeakKey(byte[] key)
		{
			bool result = MatchesSemiWeakKey(key, 0);
			return result;
		}

		public static bool MatchesSemiWeakKey(byte[] key, int offset)
		{
			// Compares each row byte by byte and moves to the next row at the first mismatch. A
			// full run of 8 equal bytes is a match. The key needs at least offset + 8 bytes
			// whenever a row's early bytes match, or indexing throws.
			for (int row = 0; row < semiWeakKeys.Length; row++)
			{
				int column = 0;
				while (column < 8 && semiWeakKeys[row][column] == key[column + offset])
				{
					column++;
				}
				if (column == 8)
				{
					return true;
				}
			}
			return false;
		}

		public static bool IsWeakKey(byte[] key)
		{
			bool result = MatchesWeakKey(key, 0);
			return result;
		}

		public static bool MatchesWeakKey(byte[] key, int offset)
		{
			// Same scan as MatchesSemiWeakKey, but over the four-row weak table.
			for (int row = 0; row < weakKeys.Length; row++)
			{
				int column = 0;
				while (column < 8 && weakKeys[row][column] == key[column + offset])
				{
					column++;
				}
				if (column == 8)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Both tables are built once when the class initializes. The first has four eight-byte
		/// rows and the second has twelve.
		/// </summary>
		static DesAlgorithmBase()
		{
			object table = new byte[4][];
			((byte[][])table)[0] = new byte[8] { 1, 1, 1, 1, 1, 1, 1, 1 };
			((byte[][])table)[1] = new byte[8] { 254, 254, 254, 254, 254, 254, 254, 254 };
			(table as byte[][])[2] = new byte[8] { 31, 31, 31, 31, 14, 14, 14, 14 };
			(table as byte[][])[3] = new byte[8] { 224, 224, 224, 224, 241, 241, 241, 241 };
			weakKeys = (byte[][])table;
			table = new byte[12][];
			((byte[][])table)[0] = new byte[8] { 1, 254, 1, 254, 1, 254, 1, 254 };
			((byte[][])table)[1] = new byte[8] { 254, 1, 254, 1, 254, 1, 254, 1 };
			(table as byte[][])[2] = new byte[8] { 31, 224, 31, 224, 14, 241, 14, 241 };
			(table as byte[][])[3] = new byte[8] { 224, 31, 224, 31, 241, 14, 241, 14 };
			(table as byte[][])[4] = new byte[8] { 1, 224, 1, 224, 1, 241, 1, 241 };
			(table as byte[][])[5] = new byte[8] { 224, 1, 224, 1, 241, 1, 241, 1 };
			((byte[][])table)[6] = new byte[8] { 31, 254, 31, 254, 14, 254, 14, 254 };
			(table as byte[][])[7] = new byte[8] { 254, 31, 254, 31, 254, 14, 254, 14 };
			(table as byte[][])[8] = new byte[8] { 1, 31, 1, 31, 1, 14, 1, 14 };
			((byte[][])table)[9] = new byte[8] { 31, 1, 31, 1, 14, 1, 14, 1 };
			(table as byte[][])[10] = new byte[8] { 224, 254, 224, 254, 241, 254, 241, 254 };
			(table as byte[][])[11] = new byte[8] { 254, 224, 254, 224, 254, 241, 254, 241 };
			semiWeakKeys = (byte[][])table;
		}
	}
}
