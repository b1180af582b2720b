/*
 * Configures a DES-style cipher with fixed 64-bit key and block sizes, CBC mode and no padding,
 * and rejects any key matching one of two fixed tables. Every key reaches the base class through
 * SetKey, which runs CheckWeakKey first. That covers both caller-supplied and generated keys. The
 * static constructor fills the tables once: four weak-key rows and twelve semi-weak-key rows,
 * eight bytes each.
 */
using SFTPConnector10U;
using MelmeTro.SftpconnectorOps;
using System.Security.Cryptography;

namespace SFTPConnector10U
{
	internal class DesWithWeakKeyCheck : SymmetricCipherBase
	{
		private static byte[][] weakKeys;

		private static byte[][] semiWeakKeys;

		public DesWithWeakKeyCheck()
		{
			KeySizes[] sizes = new KeySizes[1];
			sizes[0] = new KeySizes(64, 64, 0);
			LegalKeySizesValue = sizes;
			sizes = new KeySizes[1];
			sizes[0] = new KeySizes(64, 64, 0);
			LegalBlockSizesValue = sizes;
			BlockSizeValue = 64;
			FeedbackSizeValue = 64;
			KeySizeValue = 64;
			ModeValue = CipherMode.CBC;
			PaddingValue = PaddingMode.None;
		}

		/// <summary>
		/// Both transforms get ModeValue and PaddingValue as they stand at call time, not as they
		/// were at construction.
		/// </summary>
		public override ICryptoTransform CreateDecryptor(byte[] key, byte[] iv)
		{
			return new CharBuffer(key, iv, ModeValue, PaddingValue);
		}

		public override ICryptoTransform CreateEncryptor(byte[] key, byte[] iv)
		{
			return new CbcEncryptor(key, iv, ModeValue, PaddingValue);
		}

		public override void GenerateKey()
		{
			// KeySizeValue / 8 turns 64 bits into 8 bytes. The result of CryptoHelper.F passes
			// through SetKey, so it faces the same table check as a supplied key.
			SetKey(CryptoHelper.F(KeySizeValue / 8));
		}

		public override void GenerateIV()
		{
			// The IV length follows the block size: 64 bits gives 8 bytes.
			SetIv(CryptoHelper.F(BlockSizeValue / 8));
		}

		public override void SetKey(byte[] key)
		{
			// The check runs before base.SetKey, so a rejected key is never stored and the
			// previously held key stays in place.
			CheckWeakKey(key, 0);
			base.SetKey(key);
		}

		protected static void CheckWeakKey(byte[] key, int offset)
		{
			if (MatchesWeakKey(key, 0) || MatchesSemiWeakKey(key, 0))
			{
				throw new CryptographicException("Invalid key: too weak.");
			}
		}

		public static bool IsSemiWeakKey(byte[] key)
		{
			return MatchesSemiWeakKey(key, 0);
		}

		public static bool MatchesSemiWeakKey(byte[] key, int offset)
		{
			// Each row is compared byte by byte starting at offset. The inner loop stops at the
			// first mismatch, and j reaching 8 means all eight bytes matched. The key must hold
			// offset + 8 bytes wherever a row's prefix matches that far.
			for (int i = 0; i < semiWeakKeys.Length; i++)
			{
				int j;
				for (j = 0; j < 8 && semiWeakKeys[i][j] == key[j + offset]; j++)
				{
				}
				if (j == 8)
				{
					return true;
				}
			}
			return false;
		}

		public static bool IsWeakKey(byte[] key)
		{
			return MatchesWeakKey(key, 0);
		}

		public static bool MatchesWeakKey(byte[] key, int offset)
		{
			for (int i = 0; i < weakKeys.Length; i++)
			{
				int j;
				for (j = 0; j < 8 && weakKeys[i][j] == key[j + offset]; j++)
				{
				}
				if (j == 8)
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// This runs once, before the class is first used, so the Matches methods always see both
		/// tables filled.
		/// </summary>
		static DesWithWeakKeyCheck()
		{
			byte[][] array = new byte[4][];
			array[0] = new byte[8]
			{
				1,
				1,
				1,
				1,
				1,
				1,
				1,
				1
			};
			array[1] = new byte[8]
			{
				254,
				254,
				254,
				254,
				254,
				254,
				254,
				254
			};
			array[2] = new byte[8]
			{
				31,
				31,
				31,
				31,
				14,
				14,
				14,
				14
			};
			array[3] = new byte[8]
			{
				224,
				224,
				224,
				224,
				241,
				241,
				241,
				241
			};
			weakKeys = array;
			array = new byte[12][];
			array[0] = new byte[8]
			{
				1,
				254,
				1,
				254,
				1,
				254,
				1,
				254
			};
			array[1] = new byte[8]
			{
				254,
				1,
				254,
				1,
				254,
				1,
				254,
				1
			};
			array[2] = new byte[8]
			{
				31,
				224,
				31,
				224,
				14,
				241,
				14,
				241
			};
			array[3] = new byte[8]
			{
				224,
				31,
				224,
				31,
				241,
				14,
				241,
				14
			};
			array[4] = new byte[8]
			{
				1,
				224,
				1,
				224,
				1,
				241,
				1,
				241
			};
			array[5] = new byte[8]
			{
				224,
				1,
				224,
				1,
				241,
				1,
				241,
				1
			};
			array[6] = new byte[8]
			{
				31,
				254,
				31,
				254,
				14,
				254,
				14,
				254
			};
			array[7] = new byte[8]
			{
				254,
				31,
				254,
				31,
				254,
				14,
				254,
				14
			};
			array[8] = new byte[8]
			{
				1,
				31,
				1,
				31,
				1,
				14,
				1,
				14
			};
			array[9] = new byte[8]
			{
				31,
				1,
				31,
				1,
				14,
				1,
				14,
				1
			};
			array[10] = new byte[8]
			{
				224,
				254,
				224,
				254,
				241,
				254,
				241,
				254
			};
			array[11] = new byte[8]
			{
				254,
				224,
				254,
				224,
				254,
				241,
				254,
				241
			};
			semiWeakKeys = array;
		}
	}
}
