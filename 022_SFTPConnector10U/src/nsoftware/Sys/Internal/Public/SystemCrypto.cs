/*
 * Provides a static, sealed wrapper whose methods each pass their arguments unchanged to the
 * static method of the same name on CSystemCrypto and return that call's result. The wrapper holds
 * no state and requires no order of calls. The attribute keeps the class out of editor completion
 * lists.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using nsoftware.Sys.Internal.Public;

namespace nsoftware.Sys.Internal.Public
{
	[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
	internal sealed class SystemCrypto
	{
		/// <summary>
		/// Delegate type for a callback that takes three native pointers and a 32-bit encoding
		/// type, and returns a native pointer.
		/// </summary>
		public delegate IntPtr CryptGetSignerCertificateCallbackDelegate(IntPtr pvGetArg, UInt32 dwCertEncodingType, IntPtr pSignerId,
																		 IntPtr hMsgCertStore);
		/// <summary>
		/// Because cbMsg is passed by ref, any length CSystemCrypto writes back reaches the
		/// caller's variable.
		/// </summary>
		public static bool CryptVerifyMessageSignature(ref CRYPT_VERIFY_MESSAGE_PARA VerifyPara, uint dwSignerIndex,
													  byte[] message, ref int cbMsg, IntPtr ppSignerCert)
		{
			bool boolTemp;
			boolTemp = CSystemCrypto.CryptVerifyMessageSignature(ref VerifyPara, dwSignerIndex, message, ref cbMsg, ppSignerCert);
			return boolTemp;
		}

		/// <summary>
		/// This overload takes a separate buffer, msgbuf, and passes cbMsg by value, so no length
		/// flows back to the caller.
		/// </summary>
		public static bool CryptVerifyMessageSignature(ref CRYPT_VERIFY_MESSAGE_PARA VerifyPara, uint dwSignerIndex,
													  byte[] message, byte[] msgbuf, int cbMsg, IntPtr ppSignerCert)
		{
			bool boolTemp;
			boolTemp = CSystemCrypto.CryptVerifyMessageSignature(ref VerifyPara, dwSignerIndex, message, msgbuf, cbMsg, ppSignerCert);
			return boolTemp;
		}

		public static bool CryptVerifyDetachedMessageSignature(ref CRYPT_VERIFY_MESSAGE_PARA pVerifyPara, uint dwSignerIndex,
															   byte[] sig, byte[] msg, int cbMsg, IntPtr ppSignerCert)
		{
			bool boolTemp;
			boolTemp = CSystemCrypto.CryptVerifyDetachedMessageSignature(ref pVerifyPara, dwSignerIndex, sig, msg, cbMsg, ppSignerCert);
			return boolTemp;
		}

		public static byte[] EncryptData(byte[] encryptingAlg, byte[] blockToEncrypt, IntPtr[] recCerts, 
										 int encryptingAlgorithmBitLen, SMIMECryptProv prov)
		{
			byte[] byteTemp = CSystemCrypto.EncryptData(encryptingAlg, blockToEncrypt, recCerts, encryptingAlgorithmBitLen, prov);
			return byteTemp;
		}

		/// <summary>
		/// ignoredPrecomputedHash is handed on exactly as given, and this wrapper neither reads nor
		/// checks it.
		/// </summary>
		public static byte[] SignMessageCore(byte[] blockToSign, byte[] ignoredPrecomputedHash, IntPtr certHandle, 
											 bool includeCert, byte[] hashAlgorithm, bool detachedSignature)
		{
			byte[] byteTemp = CSystemCrypto.SignMessageCore(blockToSign, ignoredPrecomputedHash, certHandle, includeCert, 
															hashAlgorithm, detachedSignature);
			return byteTemp;
		}

		public static byte[] DecryptData(byte[] decodedMessage, IntPtr certStorePtr)
		{
			byte[] byteTemp = CSystemCrypto.DecryptData(decodedMessage, certStorePtr);
			return byteTemp;
		}

		/// <summary>
		/// The hash algorithm is an int here, unlike the byte[] form that SignMessageCore takes.
		/// </summary>
		public static byte[] SignHash(byte[] toSign, IntPtr certHandle, int hashAlgorithm)
		{
			byte[] byteTemp = CSystemCrypto.SignHash(toSign, certHandle, hashAlgorithm);
			return byteTemp;
		}
	}
}
