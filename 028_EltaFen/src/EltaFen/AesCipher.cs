/*
 * Defines an AES-shaped SymmetricAlgorithm with 128-bit blocks, keys of 128, 192 or 256 bits
 * (default 256), CBC mode and no padding. Key and IV generation pass byte counts to KeyUtility.m.
 * Encryption and decryption are built by two separate transform classes from the given key, IV,
 * mode and padding.
 */
using System;
using System.Security.Cryptography;

namespace EltaFen {
	internal class AesCipher : SymmetricCipherBase {
		public AesCipher() {
			this.LegalKeySizesValue = new KeySizes[] { new KeySizes(128, 256, 64) };
			this.LegalBlockSizesValue = new KeySizes[] { new KeySizes(128, 128, 0) };

			this.BlockSizeValue = 128;
			this.FeedbackSizeValue = 128;
			this.KeySizeValue = 256;

			this.ModeValue = System.Security.Cryptography.CipherMode.CBC;
			this.PaddingValue = System.Security.Cryptography.PaddingMode.None;
		}

		public override void GenerateKey() {
			// The byte count is the key size over 8, which is 32 for the default 256 bits.
			this.WriteKey(KeyUtility.m(this.KeySizeValue / 8));
		}

		public override void GenerateIV() {
			// The IV length comes from the block size, 128/8 = 16 bytes.
			this.WriteIV(KeyUtility.m(this.BlockSizeValue / 8));
		}

		public override ICryptoTransform CreateDecryptor(byte[] bytes, byte[] bytes2) {
			return (ICryptoTransform)new AesFeedbackTransform(bytes, bytes2, this.ModeValue, this.PaddingValue);
		}

		public override ICryptoTransform CreateEncryptor(byte[] bytes, byte[] bytes2) {
			return (ICryptoTransform)new AesBlockTransform(bytes, bytes2, this.ModeValue, this.PaddingValue);
		}
		internal sealed class NameValuePair {
			internal String Text;
			internal String Name;
		}
	}
}
