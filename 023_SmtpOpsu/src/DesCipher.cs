/*
 * Sets up a cipher with 64-bit blocks and keys that defaults to CBC mode with no padding, and
 * hands out DesEncryptor and DesDecryptor transforms built with whatever mode and padding are
 * current when they are created. Every key, whether supplied or generated, passes through SetKey.
 * SetKey compares the key's first eight bytes with two static tables of eight-byte patterns and
 * throws CryptographicException on an exact match. The static constructor fills both tables before
 * any instance or static check can run.
 */
using System.Security.Cryptography;

using MelmeTro;

namespace SmtpOpsu
{
	internal class DesCipher : SymmetricCipherBase
	{
		/// <summary>
		/// Four eight-byte patterns, filled by the static constructor; a key is rejected only when
		/// all eight of its bytes equal one of them.
		/// </summary>
		private static byte[][] WeakKeys;
		/// <summary>
		/// Twelve eight-byte patterns, matched the same all-or-nothing way as WeakKeys.
		/// </summary>
		private static byte[][] SemiWeakKeys;
		public DesCipher()
		{
			base.LegalKeySizesValue = new KeySizes[]
			{
				new KeySizes(64, 64, 0)
			};
			base.LegalBlockSizesValue = new KeySizes[]
			{
				new KeySizes(64, 64, 0)
			};
			base.BlockSizeValue = 64;
			base.FeedbackSizeValue = 64;
			base.KeySizeValue = 64;
			base.ModeValue = CipherMode.CBC;
			base.PaddingValue = PaddingMode.None;
		}
		public override ICryptoTransform CreateDecryptor(byte[] key, byte[] iv)
		{
			ICryptoTransform s = new DesDecryptor(key, iv, base.ModeValue, base.PaddingValue);
			return s;
		}

		public override ICryptoTransform CreateEncryptor(byte[] key, byte[] iv)
		{
			ICryptoTransform s = new DesEncryptor(key, iv, base.ModeValue, base.PaddingValue);
			return s;
		}

		public override void GenerateKey()
		{
			// 64 / 8 = 8 random bytes; because they go through SetKey, a generated key that equals
			// a table entry throws instead of being regenerated.
			this.SetKey(ArrayZeroer.GetRandomBytes(base.KeySizeValue / 8));
		}

		public override void GenerateIV()
		{
			// IV length follows the block size, 64 / 8 = 8 bytes, matching the block.
			this.SetIV(ArrayZeroer.GetRandomBytes(base.BlockSizeValue / 8));
		}
		public override void SetKey(byte[] value)
		{
			// The check throws before base.SetKey runs, so a rejected key never reaches the base.
			DesCipher.ThrowIfWeakKey(value, 0);
			base.SetKey(value);
		}
		protected static void ThrowIfWeakKey(byte[] rgbKey, int ib)
		{
			// Both tables are compared with the key's first eight bytes; a key array shorter than
			// eight bytes throws IndexOutOfRangeException from the comparison instead.
			if (DesCipher.MatchesWeakKey(rgbKey, 0) || DesCipher.MatchesSemiWeakKey(rgbKey, 0))
			{
				throw new CryptographicException("Invalid key: too weak.");
			}
		}
		public static bool IsSemiWeakKey(byte[] rgbKey)
		{
			return DesCipher.MatchesSemiWeakKey(rgbKey, 0);
		}
		public static bool MatchesSemiWeakKey(byte[] rgbKey, int ib)
		{
			for (int i = 0; i < DesCipher.SemiWeakKeys.Length; i++)
			{
				int j;
				// j reaches 8 only when all eight bytes match; the first mismatch breaks out with
				// j below 8, and the next pattern is tried.
				for (j = 0; j < 8; j++)
				{
					// ib moves the start of the compared window, so rgbKey must hold at least ib +
					// 8 bytes.
					if (DesCipher.SemiWeakKeys[i][j] != rgbKey[j + ib])
					{
						break;
					}
				}

				if (j == 8)
				{
					return true;
				}
			}
			return false;
		}
		public static bool IsWeakKey(byte[] rgbKey)
		{
			return DesCipher.MatchesWeakKey(rgbKey, 0);
		}
		public static bool MatchesWeakKey(byte[] rgbKey, int ib)
		{
			for (int i = 0; i < DesCipher.WeakKeys.Length; i++)
			{
				int j;
				for (j = 0; j < 8; j++)
				{
					if (DesCipher.WeakKeys[i][j] != rgbKey[j + ib])
					{
						break;
					}
				}

				if (j == 8)
				{
					return true;
				}
			}
			return false;
		}
		/// <summary>
		/// Runs once before the class is first used, so the Matches methods always see filled
		/// tables.
		/// </summary>
		static DesCipher()
		{
			DesCipher.WeakKeys = new byte[][]
			{
				new byte[]
				{
					1,
					1,
					1,
					1,
					1,
					1,
					1,
					1
				},
				new byte[]
				{
					254,
					254,
					254,
					254,
					254,
					254,
					254,
					254
				},
				new byte[]
				{
					31,
					31,
					31,
					31,
					14,
					14,
					14,
					14
				},
				new byte[]
				{
					224,
					224,
					224,
					224,
					241,
					241,
					241,
					241
				}
			};
			DesCipher.SemiWeakKeys = new byte[][]
			{
				new byte[]
				{
					1,
					254,
					1,
					254,
					1,
					254,
					1,
					254
				},
				new byte[]
				{
					254,
					1,
					254,
					1,
					254,
					1,
					254,
					1
				},
				new byte[]
				{
					31,
					224,
					31,
					224,
					14,
					241,
					14,
					241
				},
				new byte[]
				{
					224,
					31,
					224,
					31,
					241,
					14,
					241,
					14
				},
				new byte[]
				{
					1,
					224,
					1,
					224,
					1,
					241,
					1,
					241
				},
				new byte[]
				{
					224,
					1,
					224,
					1,
					241,
					1,
					241,
					1
				},
				new byte[]
				{
					31,
					254,
					31,
					254,
					14,
					254,
					14,
					254
				},
				new byte[]
				{
					254,
					31,
					254,
					31,
					254,
					14,
					254,
					14
				},
				new byte[]
				{
					1,
					31,
					1,
					31,
					1,
					14,
					1,
					14
				},
				new byte[]
				{
					31,
					1,
					31,
					1,
					14,
					1,
					14,
					1
				},
				new byte[]
				{
					224,
					254,
					224,
					254,
					241,
					254,
					241,
					254
				},
				new byte[]
				{
					254,
					224,
					254,
					224,
					254,
					241,
					254,
					241
				}
			};
		}
	}
}
