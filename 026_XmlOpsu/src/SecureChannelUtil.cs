/*
 * Encrypts data with a triple DES algorithm resolved by name through CryptoConfig, using PKCS7
 * padding. It also forwards credential acquisition arguments unchanged to CertLib.
 */
using System;
using System.Security.Cryptography;
using nsoftware.Sys.Internal.Public;
namespace XmlOpsu
{
	internal sealed class SecureChannelUtil
	{
		public static byte[] Encrypt3Des(byte[] data, byte[] key, byte[] iv)
		{
			ICryptoTransform iCryptoTransform = null;
			SymmetricAlgorithm symmetricAlgorithm = CryptoConfig.CreateSymmetricAlgorithm("3des");
			CryptoSettings.SetPadding(symmetricAlgorithm, PaddingMode.PKCS7, 427, 392);
			// The encryptor receives its own copy of the IV rather than the caller's array.
			byte[] array = new byte[iv.Length];
			Array.Copy(iv, 0, array, 0, iv.Length);
			iCryptoTransform = EncodableCrypto.CreateEncryptor(symmetricAlgorithm, key, array, 881, 856);
			// The output is a whole number of cipher blocks because of PKCS7 padding.
			byte[] result = iCryptoTransform.TransformFinalBlock(data, 0, data.Length);

			return result;
		}

		internal static SecHandle AcquireCredentials(int protocol, bool useMachineStore, bool noDefaultCredentials, bool manualValidation, int cipherStrength, string storeName, string subject, IntPtr certContext, SecHandle handle, int check1, int check2)
		{
			return CertLib.AcquireCredentials(protocol, useMachineStore, noDefaultCredentials, manualValidation, cipherStrength, storeName, subject, certContext, handle);
		}
	}
}
