/*
 * Describes a cipher with a fixed 64-bit block and a 128-bit key, defaulting to CBC mode with no
 * padding. Each transform it creates also receives a loop count and a variant flag, which XteaCore
 * uses.
 */
using System.Security.Cryptography;

namespace SFTPConnector10U
{
	internal class XteaAlgorithm : SymmetricCipherBase
	{
		public XteaAlgorithm()
		{
			this.padLength = 0;
			this.variant = 0;
			this.LegalKeySizesValue = new KeySizes[]
			{
				new KeySizes(128, 128, 0)
			};
			this.LegalBlockSizesValue = new KeySizes[]
			{
				new KeySizes(64, 64, 0)
			};
			// padLength is passed to the transforms as their round count, so 64 means 64 passes of
			// XteaCore's two-half loop.
			this.padLength = 64;
			this.BlockSizeValue = 64;
			this.FeedbackSizeValue = 64;
			this.KeySizeValue = 128;
			this.ModeValue = CipherMode.CBC;
			this.PaddingValue = PaddingMode.None;
		}

		public override void GenerateKey()
		{
			// 128 / 8 gives 16 bytes.
			this.SetKey(CryptoHelper.F(this.KeySizeValue / 8));
		}

		/// <summary>
		/// IV length is taken from the block size, 64 bits giving 8 bytes, one block.
		/// </summary>
		public override void GenerateIV()
		{
			this.SetIv(CryptoHelper.F(this.BlockSizeValue / 8));
		}

		public override ICryptoTransform CreateDecryptor(byte[] rgbKey, byte[] rgbIV)
		{
			ICryptoTransform result = new XteaDecryptor(rgbKey, rgbIV, this.ModeValue, this.PaddingValue, this.padLength, this.variant);
			return result;
		}

		public override ICryptoTransform CreateEncryptor(byte[] rgbKey, byte[] rgbIV)
		{
			ICryptoTransform result = new XteaEncryptor(rgbKey, rgbIV, this.ModeValue, this.PaddingValue, this.padLength, this.variant);
			return result;
		}

		/// <summary>
		/// A value of 0 selects XteaCore's first mixing formula, and any other value selects the
		/// second.
		/// </summary>
		private int variant = 0;
	}
}
