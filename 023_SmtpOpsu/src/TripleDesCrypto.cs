/*
 * Decrypts a buffer in one call with a 3DES algorithm set to PKCS7 padding, the given key and a
 * separate array sized to the IV; GetKeyLength passes a handle to CertLib.GetPublicKeyLength.
 */
using System;
using System.Security.Cryptography;
using nsoftware.Sys.Internal.Public;

namespace SmtpOpsu
{
	internal sealed class TripleDesCrypto
	{
		public static byte[] Decrypt(byte[] data, byte[] key, byte[] iv)
		{
			object transform = null;
			object algorithm = ArrayZeroer.CreateAlgorithm("3des");
			HtmlMailBuilder.ConfigureSymmetricAlgorithm<SymmetricAlgorithm>(algorithm as SymmetricAlgorithm, PaddingMode.PKCS7, 757, 'ˑ');
			Array ivCopy = new byte[iv.Length];
			ElGamalParameters.b<Array, Array>(iv, 0, (byte[])ivCopy, 0, iv.Length, 1006, 'Ώ');
			transform = CloneableHashtable.CreateTransform<SymmetricAlgorithm>(algorithm as SymmetricAlgorithm, key, (object)ivCopy as byte[], 173, 148);
			// TransformFinalBlock processes all of data and strips the padding, so a wrong key or
			// IV usually throws CryptographicException here.
			object output = (transform as ICryptoTransform).TransformFinalBlock(data, 0, data.Length);
			return (byte[])output;
		}

		public TripleDesCrypto()
		{
		}

		internal static int GetKeyLength(IntPtr handle, short key, char salt)
		{
			return CertLib.GetPublicKeyLength(handle);
		}
	}
}
