/*
 * Wraps the Windows CryptoAPI message functions that S/MIME uses: it verifies attached and
 * detached signatures, encrypts a block to recipient certificates, decrypts with a certificate
 * store, and signs a raw hash or a whole message. The encrypt, decrypt and sign methods call each
 * native function twice: the first call passes a null output buffer to learn the size, and the
 * second fills an array of that size. Each failure becomes an NSSystemException built from the
 * thread's last Win32 error. A few thin string helpers, a byte holder and a system date setter sit
 * alongside.
 */
using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.ComponentModel;

namespace nsoftware.Sys.Internal.Public
{
	[EditorBrowsable((EditorBrowsableState)EditorBrowsableState.Never)]
	internal sealed class CSystemCrypto
	{
		/// <summary>
		/// Checks one detached content block against sig. When the API returns a signer certificate
		/// context, it is freed here, so the caller gets only the boolean result.
		/// </summary>
		internal unsafe static bool CryptVerifyDetachedMessageSignature(ref CRYPT_VERIFY_MESSAGE_PARA pVerifyPara, uint dwSignerIndex, byte[] sig, byte[] msg, int cbMsg, IntPtr ppSignerCert)
		{
			CERT_CONTEXT* signerCert = (CERT_CONTEXT*)(void*)KEYBLOB.r(ppSignerCert, 445, 'ƕ');
			fixed (byte* sigPtr = sig)
			{
				fixed (byte* msgPtr = msg)
				{
					// The API takes an array of content pointers plus their lengths, so this local
					// stands in as a one-element array, with &cbMsg as the matching length.
					byte* msgData = msgPtr;
					bool verified = zalvodor.NativeSecurityApi.CryptVerifyDetachedMessageSignature(ref pVerifyPara, dwSignerIndex, sigPtr, sig.Length, 1, &msgData, &cbMsg, &signerCert);
					if (verified && (IntPtr)(void*)signerCert != IntPtr.Zero)
					{
						zalvodor.NativeSecurityApi.CertFreeCertificateContext(signerCert);
					}
					return verified;
				}
			}
		}
		/// <summary>
		/// Builds the encryption parameters and a pinned array of recipient certificate contexts,
		/// then returns the enveloped message. The finally block releases prov to match the Deref
		/// call below and frees every recipient context that is still set, whether or not
		/// encryption succeeded.
		/// </summary>
		internal unsafe static byte[] EncryptData(byte[] encryptingAlg, byte[] blockToEncrypt, IntPtr[] recCerts, int encryptingAlgorithmBitLen, SMIMECryptProv prov)
		{
			zalvodor.EncryptParams dataToEncrypt = default(zalvodor.EncryptParams);
			zalvodor.RecipientInfo RC2CbcParam = default(zalvodor.RecipientInfo);
			CRYPT_ALGORITHM_IDENTIFIER algID = default(CRYPT_ALGORITHM_IDENTIFIER);
			CERT_CONTEXT*[] rgpRecipientCerts = new CERT_CONTEXT*[recCerts.Length];
			for (int i = 0; i < recCerts.Length; i++)
			{
				rgpRecipientCerts[i] = (CERT_CONTEXT*)(void*)KEYBLOB.r(recCerts[i], 510, 'ǖ');
			}
			try
			{
				fixed (byte* encAlgStrPtr = encryptingAlg)
				{
					fixed (byte* blockToEncryptPtr = blockToEncrypt)
					{
						fixed (CERT_CONTEXT** recCertListPtr = rgpRecipientCerts)
						{
							dataToEncrypt.x = sizeof(zalvodor.EncryptParams);
							dataToEncrypt.M = 65537;
							dataToEncrypt.N = prov.Deref();
							algID.Parameters.cbData = 0;
							algID.Parameters.pbData = IntPtr.Zero;
							algID.pszObjId = encAlgStrPtr;
							dataToEncrypt.d = algID;
							// A non-zero bit length is passed through a stack struct that carries
							// its own size and that length; 0 attaches nothing. Pointing at the
							// stack local works because both native calls finish before the method
							// returns.
							if (encryptingAlgorithmBitLen != 0)
							{
								RC2CbcParam.P = sizeof(zalvodor.RecipientInfo);
								RC2CbcParam.H = encryptingAlgorithmBitLen;
								dataToEncrypt.es = (void*)& RC2CbcParam;
							}
							else
							{
								dataToEncrypt.es = null;
							}
							dataToEncrypt.I = 0;
							dataToEncrypt.V = 0;
							// First pass: with a null output buffer the API only writes the
							// required size into dataBlobLength.
							int dataBlobLength = 0;
							if (!zalvodor.NativeSecurityApi.CryptEncryptMessage(& dataToEncrypt, recCerts.Length, recCertListPtr, blockToEncryptPtr, blockToEncrypt.Length, null, & dataBlobLength))
							{
								throw new NSSystemException(RtlLib.FormatLastError());
							}
							byte[] dataBlob = new byte[dataBlobLength];
							fixed (byte *p2 = dataBlob)
							{
								if (!zalvodor.NativeSecurityApi.CryptEncryptMessage(& dataToEncrypt, recCerts.Length, recCertListPtr, blockToEncryptPtr, blockToEncrypt.Length, p2, & dataBlobLength))
								{
									throw new NSSystemException(RtlLib.FormatLastError());
								}
							}
							// The second call may report fewer bytes than the first estimate, so
							// the result is cut to that length (for example, 1200 estimated and
							// 1180 written returns 1180 bytes).
							byte[] ret = new byte[dataBlobLength];
							Array.Copy(dataBlob, 0, ret, 0, dataBlobLength);
							return ret;
						}
					}
				}
			}
			finally
			{
				prov.Release();
				for (int i = 0; i < rgpRecipientCerts.Length; i++)
				{
					if (rgpRecipientCerts[i] != null)
					{
						zalvodor.NativeSecurityApi.CertFreeCertificateContext(rgpRecipientCerts[i]);
						rgpRecipientCerts[i] = null;
					}
				}
			}
		}
		/// <summary>
		/// Decrypts an enveloped message using the private keys reachable through the given
		/// certificate store, using the same two-pass size pattern as EncryptData.
		/// </summary>
		internal unsafe static byte[] DecryptData(byte[] decodedMessage, IntPtr certStorePtr)
		{
			fixed (byte* decodedDataPtr = decodedMessage)
			{
				zalvodor.DecryptParams pDecryptPara = default(zalvodor.DecryptParams);
				pDecryptPara.B = sizeof(zalvodor.DecryptParams);
				pDecryptPara.Q = 65537;
				pDecryptPara.w = 1;
				// The address of the certStorePtr parameter is stored, so the native call sees a
				// one-element list of store handles; that stack slot stays valid for both calls.
				pDecryptPara.r = (void**)& certStorePtr;
				int cbData;
				if (!zalvodor.NativeSecurityApi.CryptDecryptMessage(&pDecryptPara, decodedDataPtr, decodedMessage.Length, null, &cbData, null))
				{
					// The exception text is the numeric last error, a colon, and its formatted
					// description.
					throw new NSSystemException(RtlLib.GetLastError().ToString() + ": " + RtlLib.FormatLastError());
				}
				byte[] decryptedData = new byte[cbData];
				fixed (byte *p = decryptedData)
				{
					if (!zalvodor.NativeSecurityApi.CryptDecryptMessage(&pDecryptPara, decodedDataPtr, decodedMessage.Length, p, &cbData, null))
					{
						throw new NSSystemException(RtlLib.GetLastError().ToString() + ": " + RtlLib.FormatLastError());
					}
				}
				byte[] ret = new byte[cbData];
				Array.Copy(decryptedData, 0, ret, 0, cbData);
				return ret;
			}
		}
		/// <summary>
		/// Acquires the certificate's private key provider, hashes toSign with the hashAlgorithm
		/// id, signs the hash with the returned key spec, and post-processes the signature bytes.
		/// </summary>
		internal unsafe static byte[] SignHash(byte[] toSign, IntPtr certHandle, int hashAlgorithm)
		{
			// The acquire call sets this to tell whether the provider handle must be released by
			// this code; the finally block honours it.
			bool fCallerFree = true;
			IntPtr hCryptProv = IntPtr.Zero;
			IntPtr signHash = IntPtr.Zero;
			try
			{
				int pdwKeySpec = 0;
				if (!WinSSL.CryptAcquireCertificatePrivateKey(certHandle, 1, ref hCryptProv, ref pdwKeySpec, ref fCallerFree))
				{
					throw new NSSystemException(RtlLib.GetLastError().ToString() + ": " + RtlLib.FormatLastError());
				}
				if (!zalvodor.NativeSecurityApi.CryptCreateHash(hCryptProv, hashAlgorithm, IntPtr.Zero, 0, ref signHash))
				{
					throw new NSSystemException(RtlLib.GetLastError().ToString() + ": " + RtlLib.FormatLastError());
				}
				fixed (byte *p = toSign)
				{
					if (!zalvodor.NativeSecurityApi.CryptHashData(signHash, p, toSign.Length, 0))
					{
						throw new NSSystemException(RtlLib.GetLastError().ToString() + ": " + RtlLib.FormatLastError());
					}
				}
				int signSize = 0;
				if (!zalvodor.NativeSecurityApi.CryptSignHash(signHash, pdwKeySpec, IntPtr.Zero, 0, null, ref signSize))
				{
					throw new NSSystemException(RtlLib.GetLastError().ToString() + ": " + RtlLib.FormatLastError());
				}
				// A zero size would produce an empty signature, so it is treated as an error
				// before allocating.
				if (signSize == 0) throw new NSSystemException("Could not calculate signature size.");
				byte[] signBytes = new byte[signSize];
				fixed (byte* p2 = signBytes)
				{
					if (!zalvodor.NativeSecurityApi.CryptSignHash(signHash, pdwKeySpec, IntPtr.Zero, 0, p2, ref signSize))
					{
						throw new NSSystemException(RtlLib.GetLastError().ToString() + ": " + RtlLib.FormatLastError());
					}
					if (signSize == 0) throw new NSSystemException("Could not sign data.");
				}
				// When bit 2 of the key spec is set, the signature is handled as two equal halves
				// (a 40-byte result gives halves at offsets 0 and 20, each 20 bytes long);
				// otherwise the whole buffer is passed in a single call.
				if ((pdwKeySpec & 2) != 0)
				{
					var signatureLength = signSize / 2;
					KEYBLOB.a<Array>(signBytes, 0, signatureLength, 311, 'ź');
					KEYBLOB.a<Array>(signBytes, signatureLength, signatureLength, 79, '\u0002');
				}
				else
				{
					zalvodor.NativeSecurityApi.f<Array>(signBytes, 'œ', 261);
				}
				return signBytes;
			}
			finally
			{
				if (SystemNTLM.CompareHandles(signHash, IntPtr.Zero, 'ã', 157))
				{
					zalvodor.NativeSecurityApi.CryptDestroyHash(signHash);
				}
				// The provider is released only if one was obtained and the acquire call said the
				// caller owns it.
				if (hCryptProv != IntPtr.Zero && fCallerFree)
				{
					WinSSL.CryptReleaseContext(hCryptProv, 0);
				}
			}
		}
		/// <summary>
		/// Verifies the signed message; cbMsg receives the length of its content.
		/// </summary>
		internal unsafe static bool CryptVerifyMessageSignature(ref CRYPT_VERIFY_MESSAGE_PARA VerifyPara, uint dwSignerIndex, byte[] message, ref int cbMsg, IntPtr ppSignerCert)
		{
			CERT_CONTEXT* signerCert = (CERT_CONTEXT*)(void*)ppSignerCert;
			fixed (byte* messagePtr = message)
			{
				// A ref parameter cannot have its address taken directly, so the length goes
				// through a local and is copied back. The null content buffer makes this overload
				// report the content length without copying content.
				int length = cbMsg;
				bool verified = zalvodor.NativeSecurityApi.CryptVerifyMessageSignature(ref VerifyPara, dwSignerIndex, messagePtr, message.Length, null, &length, &signerCert);
				cbMsg = length;
				return verified;
			}
		}

		/// <summary>
		/// Verifies the signed message and writes its content into msgbuf, which holds cbMsg bytes.
		/// </summary>
		internal unsafe static bool CryptVerifyMessageSignature(ref CRYPT_VERIFY_MESSAGE_PARA VerifyPara, uint dwSignerIndex, byte[] message, byte[] msgbuf, int cbMsg, IntPtr ppSignerCert)
		{
			CERT_CONTEXT* signerCert = (CERT_CONTEXT*)(void*)ppSignerCert;
			fixed (byte* messagePtr = message)
			{
				fixed (byte* contentPtr = msgbuf)
				{
					// cbMsg is a value parameter, so the byte count the API writes back stays
					// inside this method.
					return zalvodor.NativeSecurityApi.CryptVerifyMessageSignature(ref VerifyPara, dwSignerIndex, messagePtr, message.Length, contentPtr, &cbMsg, &signerCert);
				}
			}
		}

		/// <summary>
		/// Signs blockToSign with the certificate's key under the hash algorithm (an object
		/// identifier); the certificate goes into the message when includeCert is set, and the
		/// content is left out of it for a detached signature.
		/// </summary>
		internal unsafe static byte[] SignMessageCore(byte[] blockToSign, byte[] ignoredPrecomputedHash, IntPtr certHandle, bool includeCert, byte[] hashAlgorithm, bool detachedSignature)
		{
			CERT_CONTEXT* signerCert = (CERT_CONTEXT*)(void*)certHandle;
			fixed (byte* hashOidPtr = hashAlgorithm)
			{
				fixed (byte* blockPtr = blockToSign)
				{
					CRYPT_SIGN_MESSAGE_PARA para = default(CRYPT_SIGN_MESSAGE_PARA);
					para.cbSize = sizeof(CRYPT_SIGN_MESSAGE_PARA);
					// 65537 is 0x00010001, the CryptoAPI X509 ASN and PKCS#7 ASN encoding flags
					// combined.
					para.dwMsgEncodingType = 65537;
					para.pSigningCert = signerCert;
					para.HashAlgorithm.pszObjId = hashOidPtr;
					if (includeCert)
					{
						para.cMsgCert = 1;
						// rgpMsgCert points at the local signerCert, forming a one-element
						// certificate array that stays valid while both sign calls run.
						para.rgpMsgCert = &signerCert;
					}
					// CryptSignMessage takes arrays of content pointers and lengths; these locals
					// make one-element arrays for the single block.
					byte* toBeSigned = blockPtr;
					int toBeSignedLength = blockToSign.Length;
					int signedLength = 0;
					if (!zalvodor.NativeSecurityApi.CryptSignMessage(&para, detachedSignature, 1, &toBeSigned, &toBeSignedLength, null, &signedLength))
					{
						throw new NSSystemException(RtlLib.GetLastError().ToString() + ": " + RtlLib.FormatLastError());
					}
					byte[] signedBytes = new byte[signedLength];
					fixed (byte* signedPtr = signedBytes)
					{
						if (!zalvodor.NativeSecurityApi.CryptSignMessage(&para, detachedSignature, 1, &toBeSigned, &toBeSignedLength, signedPtr, &signedLength))
						{
							throw new NSSystemException(RtlLib.GetLastError().ToString() + ": " + RtlLib.FormatLastError());
						}
					}
					// The second pass can report fewer bytes than the first size query, so the
					// array is shrunk to the bytes actually written.
					Array.Resize(ref signedBytes, signedLength);
					return signedBytes;
				}
			}
		}
		/// <summary>
		/// These helpers ignore their key arguments and forward to the plain string or exception
		/// member. Each (string)(object) cast throws InvalidCastException when the argument is not
		/// a string.
		/// </summary>
		internal static int ComputeLength<T0>(T0 text, int key1, short key2) where T0 : class
		{
			return ((string)(object)text).Length;
		}
		internal static string TrimText<T0>(T0 text, char[] trimChars, int key1, int key2) where T0 : class
		{
			return ((string)(object)text).Trim(trimChars);
		}
		internal static string ConcatStrings(object[] values, short key1, char key2)
		{
			return string.Concat(values);
		}
		internal static string FormatText<T0>(T0 format, object[] args, int key1, short key2) where T0 : class
		{
			return string.Format((string)(object)format, args);
		}
		internal static string ExceptionMessage<T0>(T0 exception, int key1, short key2) where T0 : Exception
		{
			return exception.Message;
		}
		internal static bool ContainsText<T0, T1>(T1 text, T0 value, int key1, int key2) where T0 : class where T1 : class
		{
			return ((string)(object)text).Contains((string)(object)value);
		}
		/// <summary>
		/// Plain holder for a byte array; Data stays null until a caller assigns it.
		/// </summary>
		internal sealed class DataBuffer
		{
			internal byte[] Data;
			internal DataBuffer()
			{
			}
		}
	}
	[EditorBrowsable((EditorBrowsableState)EditorBrowsableState.Never)]
	public sealed class CSystemTime
	{
		internal static int[] LookupTable;
		/// <summary>
		/// Passes the value to SSLSockFilter.SetTimeOfDay, then assigns DateAndTime.Today, which
		/// changes the system date to local's date and needs the right to change system time.
		/// </summary>
		public static void SetSystemTime(DateTime local)
		{
			SSLSockFilter.SetTimeOfDay(local, 624, 627);
			Microsoft.VisualBasic.DateAndTime.Today = local;
		}
	}
}
