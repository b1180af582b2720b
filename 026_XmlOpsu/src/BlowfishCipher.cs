/*
 * SymmetricCipherBase front end for Blowfish. It sets the legal sizes and defaults, and hands the
 * key, IV and current mode and padding to new BlowfishEncryptor or BlowfishDecryptor transforms.
 */
using System.Security.Cryptography;
using System.Text;

namespace XmlOpsu {
	internal class BlowfishCipher : SymmetricCipherBase
	{
		public BlowfishCipher()
		{
			BlowfishCipher keyCipher = this;
			System.Security.Cryptography.KeySizes[] keySize = new System.Security.Cryptography.KeySizes[1];
			// Keys may be 1 to 448 bits in 1-bit steps. The block is fixed at 64 bits, matching
			// the 8-byte block BlowfishCore works on.
			keySize[0] = new System.Security.Cryptography.KeySizes(1, 448, 1);
			keyCipher.LegalKeySizesValue = keySize;
			BlowfishCipher blockCipher = this;
			System.Security.Cryptography.KeySizes[] keySizes = new System.Security.Cryptography.KeySizes[1];
			keySizes[0] = new System.Security.Cryptography.KeySizes(64, 64, 0);
			blockCipher.LegalBlockSizesValue = keySizes;
			BlockSizeValue = 64;
			FeedbackSizeValue = 64;
			KeySizeValue = 128;
			ModeValue = System.Security.Cryptography.CipherMode.CBC;
			PaddingValue = System.Security.Cryptography.PaddingMode.None;
		}

		public override ICryptoTransform CreateDecryptor(byte[] rgbKey, byte[] rgbIV)
		{
			ICryptoTransform decryptor = new BlowfishDecryptor(rgbKey, rgbIV, ModeValue, PaddingValue);
			return decryptor;
		}

		public override ICryptoTransform CreateEncryptor(byte[] rgbKey, byte[] rgbIV)
		{
			ICryptoTransform encryptor = new BlowfishEncryptor(rgbKey, rgbIV, ModeValue, PaddingValue);
			return encryptor;
		}

		public override void GenerateKey()
		{
			SetKey(ByteFiller.U(KeySizeValue / 8));
		}

		public override void GenerateIV()
		{
			// The IV is sized from the block size: 8 bytes by default, matching the block.
			SetIV(ByteFiller.U(BlockSizeValue / 8));
		}

		/// <summary>
		/// Unlike KeyCheckedCipher.SetKey, no weak-key test runs; the key goes straight to the base
		/// class.
		/// </summary>
		public override void SetKey(byte[] rgbKey)
		{
			base.SetKey(rgbKey);
		}

		/// <summary>
		/// Returns encoding.WebName only when key2 XOR key1 is 48.
		/// </summary>
		internal static string GetEncodingWebName(Encoding encoding, int key1, int key2)
		{
			switch (key2 ^ key1)
			{
				case 48:
				{
					return encoding.WebName;
				}
				default:
				{
					while (true)
					{
					}
				}
			}
		}
	}
}
