/*
 * Supplies Tea256Encryptor and Tea256Decryptor transforms for 16-byte blocks, passing each one the
 * caller's key and IV together with the current mode and padding. Random keys and IVs are sized
 * from the key size and block size fields.
 */
using System;
using System.Security.Cryptography;

namespace ZipOpsc
{
	internal class Tea256Algorithm : SymmetricAlgorithmBase
	{
		public Tea256Algorithm()
		{
			// Keys may be 128 to 256 bits in 8-bit steps; the default is 256 bits, so GenerateKey
			// produces 32 bytes.
			LegalKeySizesValue = new KeySizes[] { new KeySizes(128, 256, 8) };
			LegalBlockSizesValue = new KeySizes[] { new KeySizes(128, 128, 0) };
			BlockSizeValue = 128;
			FeedbackSizeValue = 128;
			KeySizeValue = 256;
			ModeValue = CipherMode.CBC;
			PaddingValue = PaddingMode.None;
		}

		public override ICryptoTransform CreateDecryptor(byte[] key, byte[] iv)
		{
			object transform = new Tea256Decryptor(key, iv, ModeValue, PaddingValue);
			return transform as ICryptoTransform;
		}

		public override ICryptoTransform CreateEncryptor(byte[] key, byte[] iv)
		{
			IDisposable transform = new Tea256Encryptor(key, iv, ModeValue, PaddingValue);
			return transform as ICryptoTransform;
		}

		public override void GenerateKey()
		{
			WriteKey(FenreNix.CryptoHelper.GetRandomBytes(KeySizeValue / 8));
		}

		public override void GenerateIV()
		{
			WriteIV(FenreNix.CryptoHelper.GetRandomBytes(BlockSizeValue / 8));
		}

		public override void WriteKey(byte[] key)
		{
			base.WriteKey(key);
		}
	}
}
