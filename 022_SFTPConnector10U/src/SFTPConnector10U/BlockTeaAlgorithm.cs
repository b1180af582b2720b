/*
 * Defines a cipher over whole 32-bit words with a 128-bit key and a 64-bit default block,
 * defaulting to CBC mode with no padding. The two factory methods pass the key, the IV and the
 * current mode and padding to the Block TEA transforms.
 */
using System.Security.Cryptography;

namespace SFTPConnector10U
{
	internal class BlockTeaAlgorithm : SymmetricCipherBase
	{
		public BlockTeaAlgorithm()
		{
			this.LegalKeySizesValue = new KeySizes[]
			{
				new KeySizes(128, 128, 0)
			};
			// Blocks grow in 32-bit steps, so every block is whole 4-byte words, which is how
			// BlockTeaCore reads its buffer.
			this.LegalBlockSizesValue = new KeySizes[]
			{
				new KeySizes(64, 2147483615, 32)
			};
			this.BlockSizeValue = 64;
			this.FeedbackSizeValue = 64;
			this.KeySizeValue = 128;
			this.ModeValue = CipherMode.CBC;
			this.PaddingValue = PaddingMode.None;
		}

		public override void GenerateKey()
		{
			// 128 bits / 8 gives 16, the byte count passed to CryptoHelper.F.
			this.SetKey(CryptoHelper.F(this.KeySizeValue / 8));
		}

		public override void GenerateIV()
		{
			this.SetIv(CryptoHelper.F(this.BlockSizeValue / 8));
		}

		public override ICryptoTransform CreateDecryptor(byte[] rgbKey, byte[] rgbIV)
		{
			ICryptoTransform result = new BlockTeaDecryptor(rgbKey, rgbIV, this.ModeValue, this.PaddingValue);
			return result;
		}

		public override ICryptoTransform CreateEncryptor(byte[] rgbKey, byte[] rgbIV)
		{
			ICryptoTransform result = new BlockTeaEncryptor(rgbKey, rgbIV, this.ModeValue, this.PaddingValue);
			return result;
		}
	}
}
