using System.Security.Cryptography;

namespace QuadeRix
{
	internal sealed class RandomMaskHelper : LongKeyCipher
	{
		public RandomMaskHelper()
		{
		}

		internal static void XorWithRandom(byte[] rgbPwdHashCombined, Rc4RandomGenerator randomPadding)
		{
			// XOR the data with the same number of bytes from the generator.
			byte[] randomBytes = new byte[rgbPwdHashCombined.Length];
			randomPadding.GetBytes(randomBytes);

			for(int i = 0; i < rgbPwdHashCombined.Length; i++) 
			{
				rgbPwdHashCombined[i] ^= randomBytes[i];
			}
		}

		/// <summary>
		/// Masks the data in place with bytes from the generator.
		/// </summary>
		/// <param name="pwdHashCombined"></param>
		/// <param name="randomPadding"></param>
		internal static void ApplyRandomMask(byte[] pwdHashCombined, Rc4RandomGenerator randomPadding)
		{
			XorWithRandom(pwdHashCombined, randomPadding);
		}

		/// <summary>Sets the key (WriteKey).</summary>
		public void u(byte[] key) { WriteKey(key); }
	}
}
