/*
 * Sets up AES parameters on a SymmetricAlgorithm and hands the key, IV, mode and padding to the
 * encrypt and decrypt transform classes. Each transform takes the mode and padding that are
 * current when it is created.
 */
using System.Security.Cryptography;

namespace SmtpOpsu
{
	internal class AesCipher : SymmetricCipherBase
	{
		public AesCipher()
		{
			KeySizes[] keySizes = new KeySizes[1];
			// Keys run from 128 to 256 bits in 64-bit steps, so 128, 192 or 256 bits are allowed.
			keySizes[0] = new KeySizes(128, 256, 64);
			this.LegalKeySizesValue = keySizes;
			KeySizes[] blockSizes = new KeySizes[1];
			blockSizes[0] = new KeySizes(128, 128, 0);
			this.LegalBlockSizesValue = blockSizes;
			BlockSizeValue = 128;
			FeedbackSizeValue = 128;
			KeySizeValue = 256;
			ModeValue = CipherMode.CBC;
			PaddingValue = PaddingMode.None;
		}

		public override void GenerateKey()
		{
			// 256 / 8 gives a 32-byte random key, which is stored through SetKey.
			SetKey(ArrayZeroer.CreateRandomBytes(KeySizeValue / 8));
		}

		public override void GenerateIV()
		{
			// The IV length follows the block size: 128 bits gives 16 bytes.
			SetIV(ArrayZeroer.CreateRandomBytes(BlockSizeValue / 8));
		}

		public override ICryptoTransform CreateDecryptor(byte[] rgbKey, byte[] rgbIV)
		{
			// ModeValue and PaddingValue are read now, so set Mode or Padding before creating a
			// transform.
			return new DecryptTransform(rgbKey, rgbIV, ModeValue, PaddingValue);
		}

		public override ICryptoTransform CreateEncryptor(byte[] rgbKey, byte[] rgbIV)
		{
			return new EncryptTransform(rgbKey, rgbIV, ModeValue, PaddingValue);
		}
	}
}
