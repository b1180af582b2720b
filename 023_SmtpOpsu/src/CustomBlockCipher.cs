using System.Security.Cryptography;

namespace SmtpOpsu
{
	internal class CustomBlockCipher : SymmetricCipherBase
	{
		public CustomBlockCipher()
		{
			var keySizes = new System.Security.Cryptography.KeySizes[1];
			// Keys may be 8 to 128 bits in 8-bit steps, while blocks are always 64 bits and the
			// default key is 64 bits.
			keySizes[0] = new System.Security.Cryptography.KeySizes(8, 128, 8); 
			LegalKeySizesValue = keySizes;

			keySizes = new System.Security.Cryptography.KeySizes[1];
			keySizes[0] = new System.Security.Cryptography.KeySizes(64, 64, 0);
			LegalBlockSizesValue = keySizes;

			this.BlockSizeValue = 64;
			this.FeedbackSizeValue = 64;
			this.KeySizeValue = 64;

			this.ModeValue = System.Security.Cryptography.CipherMode.CBC;
			// No padding is applied, so callers must supply whole 8-byte blocks.
			this.PaddingValue = System.Security.Cryptography.PaddingMode.None; 
		}

		/// <summary>
		/// Generates a random key with a length appropriate for the algorithm.
		/// </summary>
		public override void GenerateKey()
		{ 
			// The random key length follows the current key size, which is 8 bytes by default.
			SetKey(ArrayZeroer.GetRandomBytes(KeySizeValue / 8));
		} 
 
		/// <summary> 
		/// Generates a random initialization vector.
		/// </summary>
		public override void GenerateIV() 
		{
			// The IV length comes from the block size of 64 bits, which is 8 bytes and matches
			// the block size.
			SetIV(ArrayZeroer.GetRandomBytes(BlockSizeValue / 8));
		} 
 
		/// <summary>
		/// Creates a symmetric decryptor object with the specified Key and initialization vector (IV). 
		/// </summary>
		/// <param name="rgbKey">The secret key to be used for the symmetric algorithm.</param>
		/// <param name="rgbIV">The IV to be used for the symmetric algorithm.</param>
		/// <returns>A decryptor for the cipher.</returns>
		public override System.Security.Cryptography.ICryptoTransform CreateDecryptor(byte[] rgbKey, byte[] rgbIV)
		{
			// Decryption and encryption are built from different transform classes, each given the
			// current mode and padding.
			var decryptor = new StateTransform(rgbKey, rgbIV, ModeValue, PaddingValue);
			return (System.Security.Cryptography.ICryptoTransform)decryptor;
		}

		/// <summary>
		/// Creates a symmetric encryptor object with the specified Key and initialization vector (IV).
		/// </summary>
		/// <param name="rgbKey">The secret key to be used for the symmetric algorithm.</param>
		/// <param name="rgbIV">The IV to be used for the symmetric algorithm.</param>
		/// <returns>An encryptor for the cipher.</returns>
		public override System.Security.Cryptography.ICryptoTransform CreateEncryptor(byte[] rgbKey, byte[] rgbIV)
		{
			var encryptor = new WordKeyTransform(rgbKey, rgbIV, ModeValue, PaddingValue);
			return encryptor;
		}
	}
}
