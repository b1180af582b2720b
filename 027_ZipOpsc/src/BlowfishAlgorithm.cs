/*
 * Sets Blowfish up as a symmetric algorithm with keys of 40 to 128 bits in 8-bit steps, a fixed
 * 64-bit block, and defaults of a 128-bit key, CBC mode and no padding. Encryptors and decryptors
 * get the key, the IV and the current mode and padding, while GenerateKey and GenerateIV store
 * random bytes through WriteKey and WriteIV.
 */
using System.Security.Cryptography;

namespace ZipOpsc
{
	internal class BlowfishAlgorithm : global::ZipOpsc.SymmetricAlgorithmBase
	{
		public BlowfishAlgorithm()
		{
			this.LegalKeySizesValue = new KeySizes[]
			{
				new KeySizes(40, 128, 8)
			};
			this.LegalBlockSizesValue = new KeySizes[]
			{
				new KeySizes(64, 64, 0)
			};
			this.BlockSizeValue = 64;
			this.FeedbackSizeValue = 64;
			this.KeySizeValue = 128;
			this.ModeValue = System.Security.Cryptography.CipherMode.CBC;
			this.PaddingValue = System.Security.Cryptography.PaddingMode.None;
		}

		public override ICryptoTransform CreateDecryptor(byte[] rgbKey, byte[] rgbIV)
		{
			ICryptoTransform result = new ZipDecryptTransform(rgbKey, rgbIV, this.ModeValue, this.PaddingValue);
			return result;
		}

		public override ICryptoTransform CreateEncryptor(byte[] rgbKey, byte[] rgbIV)
		{
			ICryptoTransform result = new ZipEncryptTransform(rgbKey, rgbIV, this.ModeValue, this.PaddingValue);
			return result;
		}

		public override void GenerateKey()
		{
			// With the default 128-bit key size this draws 128 / 8 = 16 random bytes.
			this.WriteKey(FenreNix.CryptoHelper.GetRandomBytes(this.KeySizeValue / 8));
		}

		public override void GenerateIV()
		{
			// The IV length comes from the block size: 64 / 8 gives 8 bytes, one block.
			this.WriteIV(FenreNix.CryptoHelper.GetRandomBytes(this.BlockSizeValue / 8));
		}

		public override void WriteKey(byte[] key)
		{
			base.WriteKey(key);
		}
	}
}
