namespace QuadeRix
{
	using System.Runtime.CompilerServices;
	using System.Security.Cryptography;

	using QuadeRix;

	/// <summary>
	/// A cipher with 64-bit blocks and keys of 1 to 448 bits. It defaults to a 128-bit key, CBC
	/// mode and no padding, so input must already be a multiple of 8 bytes.
	/// </summary>
	internal class CbcBlockCipher : CipherBase
	{
		public CbcBlockCipher()
		{
			this.LegalKeySizesValue = new KeySizes[]
			{
				new KeySizes(1, 448, 1)
			};
			this.LegalBlockSizesValue = new KeySizes[]
			{
				new KeySizes(64, 64, 0)
			};
			this.BlockSizeValue = 64;
			this.FeedbackSizeValue = 64;
			this.KeySizeValue = 128;
			this.ModeValue = CipherMode.CBC;
			this.PaddingValue = PaddingMode.None;
		}

		public override ICryptoTransform CreateDecryptor(byte[] a, byte[] b)
		{
			return new CipherDecryptor(a, b, this.ModeValue, this.PaddingValue);
		}

		public override ICryptoTransform CreateEncryptor(byte[] a, byte[] b)
		{
			return new CipherEncryptor(a, b, this.ModeValue, this.PaddingValue);
		}

		public override void GenerateKey()
		{
			this.WriteKey(CryptoHelper.GenerateRandomBytes(this.KeySizeValue / 8));
		}

		public override void GenerateIV()
		{
			// The IV length comes from BlockSizeValue, which is 64 bits here and so matches the
			// 8-byte block.
			this.WriteIV(CryptoHelper.GenerateRandomBytes(this.BlockSizeValue / 8));
		}

		public override void WriteKey(byte[] a)
		{
			base.WriteKey(a);
		}
	}
}
