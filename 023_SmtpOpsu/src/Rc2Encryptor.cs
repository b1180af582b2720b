/*
 * Encrypts a byte array with RC2 in a single call, and throws CryptographicException instead when
 * CodecBase.UseFipsCompliantApi is set.
 */
namespace SmtpOpsu
{
	using System;
	using System.Security.Cryptography;

	internal sealed class Rc2Encryptor
	{
		public static byte[] Encrypt(byte[] data, byte[] key, byte[] iv, int keySize)
		{
			IDisposable transform;
			if (CodecBase.UseFipsCompliantApi)
				throw new CryptographicException("Symmetric algorithm \"RC2\" is not supported in FIPS compliance mode.");
			else
				transform = null;

			SymmetricAlgorithm algorithm = new QuadeRix.Rc2Managed();
			algorithm.KeySize = keySize;
			algorithm.Padding = PaddingMode.PKCS7;
			transform = (IDisposable)algorithm.CreateEncryptor(key, iv);
			// The whole input goes through one TransformFinalBlock call, so PKCS7 padding is
			// applied once, at the end of data.
			byte[] result = ((ICryptoTransform)transform).TransformFinalBlock(data, 0, data.Length);

			return result;
		}

	}
}
