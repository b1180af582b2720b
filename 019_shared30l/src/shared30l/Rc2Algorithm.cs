/*
 * Sets up an RC2 symmetric algorithm with 8- to 128-bit keys in 8-bit steps, a fixed 64-bit block,
 * a 64-bit default key, CBC mode and no padding. Encryptors and decryptors receive the given key
 * and IV with the mode and padding current when they are created.
 */
using System.Security.Cryptography;

namespace shared30l {
	internal class Rc2Algorithm : SymmetricAlgorithmBase {
		public Rc2Algorithm() {
			LegalKeySizesValue = new KeySizes[] {new KeySizes(8, 128, 8)};
			LegalBlockSizesValue = new KeySizes[] {new KeySizes(64, 64, 0)};
			this.BlockSizeValue = 64;
			this.FeedbackSizeValue = 64;
			this.KeySizeValue = 64;
			this.ModeValue = CipherMode.CBC;
			this.PaddingValue = PaddingMode.None;
		}
		
		/// <summary>
		/// Generated key and IV lengths follow KeySizeValue and BlockSizeValue in bytes, 8 each by
		/// default.
		/// </summary>
		public override void GenerateKey() {
			this.K(BufferFiller.j(KeySizeValue/8));
		}
		public override void GenerateIV() {
			this.x(BufferFiller.j(BlockSizeValue/8));
		}
		public override ICryptoTransform CreateDecryptor(byte[] rgbKey, byte[] rgbIV) {
			return new Block64CipherD(rgbKey, rgbIV, ModeValue, PaddingValue);
		}
		public override ICryptoTransform CreateEncryptor(byte[] rgbKey, byte[] rgbIV) {
			return new Block64CipherC(rgbKey, rgbIV, ModeValue, PaddingValue);
		}
	}
}
