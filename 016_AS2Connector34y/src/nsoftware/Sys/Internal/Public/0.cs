/*
 * Wraps Windows CryptoAPI calls for PKCS #7 message encryption, decryption, detached-signature
 * checks and raw hash signing. CSystemCrypto pins managed byte arrays, passes raw pointers to the
 * native functions declared in NativeSecurity, and copies the results back into managed arrays.
 * Encryption, decryption and signing all use the same two-pass pattern: ask the native function
 * for an output size, call again with a buffer of that size, then trim to the size the second call
 * reports. Native handles and certificate contexts obtained along the way are released in finally
 * blocks, so they are freed on both success and failure. BlobHolder and CertStructLayout supply an
 * empty blob and a packed byte layout for a native structure.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;

using nsoftware.Sys.Internal.Public;
using AS2Connector34y;
namespace nsoftware.Sys.Internal.Public
{
		/// <summary>
		/// Static helpers that connect managed byte arrays and certificate handles to the crypt32
		/// and advapi32 message, hash and signing functions; the nested CryptoContext only carries
		/// references and has no behavior.
		/// </summary>
		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)] internal sealed class CSystemCrypto
		{
		/// <summary>
		/// Checks a detached signature over one content buffer: sig is the signature blob, and only
		/// the first cbMsg bytes of msg count as signed content, so cbMsg may be smaller than
		/// msg.Length but must not exceed it. dwSignerIndex chooses which signer is checked, and
		/// the native result is returned as is.
		/// </summary>
		internal static unsafe bool CryptVerifyDetachedMessageSignature(ref CRYPT_VERIFY_MESSAGE_PARA pVerifyPara, uint dwSignerIndex, byte[] sig, byte[] msg, int cbMsg, IntPtr ppSignerCert)
		{
			// This pointer only seeds a local; the native call writes the signer certificate into
			// this local, not back through ppSignerCert.
			CERT_CONTEXT* pSignerCert = (CERT_CONTEXT*)ppSignerCert.ToPointer();
			fixed (byte* pSig = sig, pMsg = msg)
			{
				// The pinned address is copied into p so that &p can be passed as the one-element
				// array of content pointers the native call expects.
				byte* p = pMsg;
				bool verified = NativeSecurity.CryptVerifyDetachedMessageSignature(ref pVerifyPara, dwSignerIndex, pSig, sig.Length, 1, &p, &cbMsg, &pSignerCert);
				// On success the returned signer certificate context is freed at once, so the
				// caller learns only whether the signature verified.
				if (verified && (IntPtr)pSignerCert != IntPtr.Zero)
				{
					NativeSecurity.CertFreeCertificateContext(pSignerCert);
				}
				return verified;
			}
		}

		/// <summary>
		/// Encrypts a block of data for the given recipient certificates.
		/// </summary>
		/// <returns>The encrypted message.</returns>
		/// <param name="encryptingAlg">OID of the content encryption algorithm.</param>
		/// <param name="blockToEncrypt">Data to encrypt.</param>
		/// <param name="recCerts">Recipient certificates used to encrypt the message.</param>
		/// <param name="encryptingAlgorithmBitLen">Key length passed to the algorithm, or 0 for none.</param>
		/// <param name="prov">Provider used for the encryption.</param>
		internal static unsafe byte[] EncryptData(byte[] encryptingAlg, byte[] blockToEncrypt, IntPtr[] recCerts, int encryptingAlgorithmBitLen, SMIMECryptProv prov)
		{
			// Parameters stay empty, so only the OID pointer identifies the algorithm;
			// encryptingAlg is used as a C string, so it must end with a zero byte.
			CRYPT_ALGORITHM_IDENTIFIER algWithin = new CRYPT_ALGORITHM_IDENTIFIER();
			 
			// Recipient handles are turned into typed pointers in a managed array, so the array
			// can be pinned and passed as CERT_CONTEXT**. The finally block frees each of these
			// contexts, so this method takes over the handles in recCerts.
			CERT_CONTEXT*[] recCerts2 = new CERT_CONTEXT*[recCerts.Length];
			for (int i = 0; i < recCerts.Length; i++)
				recCerts2[i] = (CERT_CONTEXT*)recCerts[i].ToPointer();
			
			try
			{
				fixed (byte* pEncryptingAlg = encryptingAlg, pBlockToEncrypt = blockToEncrypt)
				{
					fixed (CERT_CONTEXT** pRecCerts = recCerts2)
					{

						// Every field the native call reads is set below before the first
						// CryptEncryptMessage call, and the same struct is reused unchanged for
						// the second call, so both passes agree on the output size.
						EncryptMessageParams encParams = new EncryptMessageParams();
						encParams.H = sizeof(EncryptMessageParams);
						//X509_ASN_ENCODING | PKCS_7_ASN_ENCODING
						encParams.b = 0x00000001 | 0x00010000;

						//Used to store CSP values from Cert
						encParams.C = prov.Deref();


						//ContentEncryptionAlgorithm
						algWithin.Parameters.cbData = 0;
						algWithin.Parameters.pbData = new IntPtr(0);
						algWithin.pszObjId = pEncryptingAlg;
						encParams.N = algWithin;

						//Encryption Algo key length is specifically used for RC2 40 and RC2 128 (RC2 64 is a default algo). Otherwise not used.
						if (encryptingAlgorithmBitLen != 0)
						{
							//Setup ptr to a structure in an unsafe block
							RecipientParams cbcparam = new RecipientParams();
							cbcparam.x = sizeof(RecipientParams);
							cbcparam.J = encryptingAlgorithmBitLen;
							// A nonzero bit length, such as 40 or 128, reaches the native call
							// through this pointer; with 0 the pointer stays null and the default
							// described above applies.
							encParams.F = &cbcparam;
						}
						else
						{
							encParams.F = null;
						}

						encParams.K = 0x00000000;
						encParams.e = 0;

						int cbEncodedBlob = 0;
						// First pass: a null output pointer asks only for the required size, which
						// comes back in cbEncodedBlob.
						if (!NativeSecurity.CryptEncryptMessage(&encParams, recCerts.Length, pRecCerts, pBlockToEncrypt, blockToEncrypt.Length, null, &cbEncodedBlob))
						{
							// Errors on the encrypt path carry only the formatted error text,
							// while DecryptData and SignHash prefix the numeric error code.
							throw new NSSystemException(RtlLib.FormatLastError());
						}
						byte[] encryptedData = new byte[cbEncodedBlob];

						fixed (byte* pEncryptedData = encryptedData)
						{
							// Second pass writes the message and may report fewer bytes than the
							// first pass did.
							if (!NativeSecurity.CryptEncryptMessage(&encParams, recCerts.Length, pRecCerts, pBlockToEncrypt,
							                                 blockToEncrypt.Length, pEncryptedData, &cbEncodedBlob)) {
								throw new NSSystemException(RtlLib.FormatLastError());
							}
						}

						// Trims to the final size: if the first pass reports 1,100 bytes and the
						// second writes 1,076, the returned array holds exactly 1,076 bytes.
						byte[] encryptedBlock = new byte[cbEncodedBlob];

						Array.Copy(encryptedData, 0, encryptedBlock, 0, cbEncodedBlob);

						return encryptedBlock;
					}

				}
			}
			finally
			{
				// Runs on success and on failure, after both native calls are done with the
				// provider value taken from prov.Deref().
				prov.Release();

				// Null entries are skipped, and each freed slot is set to null so this loop never
				// frees the same context twice.
				for (int i = 0; i < recCerts2.Length; i++)
				{
					if ((IntPtr)recCerts2[i] != IntPtr.Zero)
					{
						NativeSecurity.CertFreeCertificateContext(recCerts2[i]);
						recCerts2[i] = null;
					}
				}
			}

		}

		/// <summary>
		/// Decrypts an encoded enveloped message using keys reachable from the certificate store
		/// whose handle is certStorePtr. The store is not closed here, so its owner stays
		/// responsible for it. The result is trimmed to the size reported by the second pass.
		/// </summary>
		internal static unsafe byte[] DecryptData(byte[] decodedMessage, IntPtr certStorePtr)
		{
			fixed (byte* decodedMessagePtr = decodedMessage)
			{
				// Built once and reused for both passes, so the size learned in the first pass
				// fits the second.
				DecryptParams decParams = new DecryptParams();
				decParams.j = sizeof(DecryptParams);
				//X509_ASN_ENCODING | PKCS_7_ASN_ENCODING
				decParams.C = 0x00000001 | 0x00010000;
				decParams.A = 1;
				// The address of the method's own copy of certStorePtr is stored in p; it stays
				// valid because both native calls run inside this method.
				decParams.p = (void**)&certStorePtr;


				int decryptedBlobSize = 0;
				// First pass with a null output pointer asks only for the decrypted size; the
				// final null requests no exchange certificate back.
				if (!NativeSecurity.CryptDecryptMessage(&decParams, decodedMessagePtr, decodedMessage.Length, null, &decryptedBlobSize, null))
				{
					// The message reads as the numeric error code, a colon and the formatted error
					// text.
					throw new NSSystemException(RtlLib.GetLastError() + ": " + RtlLib.FormatLastError());
				}
				byte[] decryptedBlob = new byte[decryptedBlobSize];
				fixed (byte* decryptedBlobPtr = decryptedBlob)
				{
					if (!NativeSecurity.CryptDecryptMessage(&decParams, decodedMessagePtr, decodedMessage.Length, decryptedBlobPtr, &decryptedBlobSize, null))
					{
						throw new NSSystemException((RtlLib.GetLastError() + ": " + RtlLib.FormatLastError()));
					}
				}
				// Trims as EncryptData does: a first-pass size of 520 with a second-pass size of
				// 512 yields a 512-byte result.
				byte[] decryptedData = new byte[decryptedBlobSize];
				Array.Copy(decryptedBlob, 0, decryptedData, 0, decryptedBlobSize);
				return decryptedData;
			}
		}

		/// <summary>
		/// Hashes toSign with the algorithm id hashAlgorithm, signs that hash with the private key
		/// of the certificate behind certHandle, and returns the signature in reversed byte order.
		/// Every native failure becomes an NSSystemException. The hash, and the key provider when
		/// this method owns it, are released in the finally block.
		/// </summary>
		internal static unsafe byte[] SignHash(byte[] toSign, IntPtr certHandle, int hashAlgorithm)
		{

			// Starts true but is overwritten by the private-key call, which reports whether this
			// method must release the provider it returns.
			bool fFreeKey = true;
			// Both handles start at zero so the finally block can tell which ones were obtained
			// when an earlier step throws.
			IntPtr user = IntPtr.Zero;
			IntPtr hash = IntPtr.Zero;

			/* Cleanup block */
			try
			{


				// cbSize receives the key specification of the certificate's private key. It is
				// passed as the key spec to both CryptSignHash calls and decides how the signature
				// is reversed below.
				int cbSize = 0;
				if (!WinSSL.CryptAcquireCertificatePrivateKey(certHandle, 0x00000001, ref user, ref cbSize, ref fFreeKey))
				{
					throw new NSSystemException(RtlLib.GetLastError() + ": " + RtlLib.FormatLastError());
				}

				//Now create the hash object

				if (!NativeSecurity.CryptCreateHash(user, hashAlgorithm, IntPtr.Zero, 0, ref hash))
				{
					throw new NSSystemException(RtlLib.GetLastError() + ": " + RtlLib.FormatLastError());
				}

				//Now add the data to be signed to the hash
				fixed (byte* pToSign = toSign)
				{
					// The whole toSign array is hashed in a single call.
					if (!NativeSecurity.CryptHashData(hash, pToSign, toSign.Length, 0))
					{
						throw new NSSystemException(RtlLib.GetLastError() + ": " + RtlLib.FormatLastError());
					}
				}

				//determine the signature size
				int sigSize=0 ;
				// First pass with a null buffer only reports the signature length, for example 256
				// bytes for a 2048-bit RSA key.
				if (!NativeSecurity.CryptSignHash(hash, cbSize, IntPtr.Zero, 0, null, ref sigSize))
				{
					throw new NSSystemException(RtlLib.GetLastError() + ": " + RtlLib.FormatLastError());
				}
				// A zero length would leave nothing to sign into, so it is rejected before the
				// buffer is allocated.
				if (sigSize == 0) {
					throw new NSSystemException("Could not calculate signature size.");
				}

				//allocate memory for storing the signatures
				byte[] sigPtr = new byte[sigSize];
				fixed (byte* pSigPtr = sigPtr)
				{
					// Second pass writes the signature and may lower sigSize; the zero check after
					// it catches an empty result.
					if (!NativeSecurity.CryptSignHash(hash, cbSize, IntPtr.Zero, 0, pSigPtr, ref sigSize))
					{
						throw new NSSystemException(RtlLib.GetLastError() + ": " + RtlLib.FormatLastError());
					}
					if (sigSize == 0) {
						throw new NSSystemException("Could not sign data.");
					}
				}
				//Reverse the byte order of the signature; for AT_SIGNATURE keys each half is reversed on its own
				if ((cbSize & 2) != 0)
				{
					// For example, a 40-byte signature gives a half of 20: bytes 0 to 19 and bytes
					// 20 to 39 are each reversed in place, and the two halves keep their order.
					int half = sigSize/2;
					Array.Reverse(sigPtr,0,half);
					Array.Reverse(sigPtr,half,half);
				}
				else {
					// Otherwise the whole signature is reversed end to end, turning CryptoAPI's
					// little-endian output into big-endian order; for example, bytes 01 02 03
					// become 03 02 01.
					Array.Reverse(sigPtr);
				}

				//return the hash signature
				return sigPtr;
			}
			finally
			{
				// The hash is destroyed before the provider is released because it was created
				// from that provider handle. The provider is released only when fFreeKey says this
				// method owns it.
				if (hash != IntPtr.Zero)
				{
					NativeSecurity.CryptDestroyHash(hash);
				}
				if (user != IntPtr.Zero && fFreeKey)
				{
					WinSSL.CryptReleaseContext(user, 0);
				}
			}
		}

		/// <summary>
		/// Reinterprets the handle as a raw pointer; selector and token have no effect on the
		/// result.
		/// </summary>
		internal static unsafe void* ToCertContextPointer(IntPtr handle, char selector, int token)
		{
			return (void*)handle;
		}

		/// <summary>
		/// Plain holder of one SegmentRegistry and four CertRef references, with no behavior of its
		/// own.
		/// </summary>
		internal sealed class CryptoContext
		{
			internal SegmentRegistry J;
			internal CertRef H;
			internal CertRef P;
			internal CertRef C;
			internal CertRef Q;
		}
		}
}
namespace AS2Connector34y
{
	/// <summary>
	/// P/Invoke declarations for SSPI, CryptoAPI and certificate-store functions, plus two small
	/// helpers. Several functions are declared more than once against different libraries
	/// (security.dll, secur32.dll, schannel.dll, advapi32.dll, coredll.dll), so callers pick the
	/// library by picking the method.
	/// </summary>
	internal sealed class NativeSecurity : nsoftware.Sys.Internal.Public.SecurityBase
	{
		/// <summary>
		/// The same DeleteSecurityContext export is bound from three libraries, each under its own
		/// method name.
		/// </summary>
		[System.Runtime.InteropServices.DllImport("security.dll", EntryPoint="DeleteSecurityContext")] internal static extern int DeleteSecurityContext(nsoftware.Sys.Internal.Public.SecHandle phContext);
		[System.Runtime.InteropServices.DllImport("secur32.dll", EntryPoint="DeleteSecurityContext")] internal static extern int DeleteSecurityContextSecur32(nsoftware.Sys.Internal.Public.SecHandle phContext);
		[System.Runtime.InteropServices.DllImport("schannel.dll", EntryPoint="DeleteSecurityContext")] internal static extern int DeleteSecurityContextSchannel(nsoftware.Sys.Internal.Public.SecHandle phContext);
		/// <summary>
		/// DecryptMessage and EncryptMessage in security.dll pair with the UnsealMessage and
		/// SealMessage exports, which take the same arguments. The encrypt side takes the
		/// quality-of-protection flag before the message pointer, while the decrypt side returns it
		/// through pfQOP.
		/// </summary>
		[System.Runtime.InteropServices.DllImport("security.dll", EntryPoint="DecryptMessage")] internal unsafe static extern int DecryptMessage(nsoftware.Sys.Internal.Public.SecHandle phContext, void* pMessage, uint messageSeqNo, int* pfQOP);
		[System.Runtime.InteropServices.DllImport("secur32.dll", EntryPoint="UnsealMessage")] internal unsafe static extern int UnsealMessage(nsoftware.Sys.Internal.Public.SecHandle phContext, void* pMessage, uint messageSeqNo, int* pfQOP);
		[System.Runtime.InteropServices.DllImport("schannel.dll", EntryPoint="UnsealMessage")] internal unsafe static extern int UnsealMessageSchannel(nsoftware.Sys.Internal.Public.SecHandle phContext, void* pMessage, uint messageSeqNo, int* pfQOP);
		[System.Runtime.InteropServices.DllImport("security.dll", EntryPoint="EncryptMessage")] internal unsafe static extern int EncryptMessage(nsoftware.Sys.Internal.Public.SecHandle phContext, uint fQOP, void* pMessage, uint messageSeqNo);
		[System.Runtime.InteropServices.DllImport("secur32.dll", EntryPoint="SealMessage")] internal unsafe static extern int SealMessage(nsoftware.Sys.Internal.Public.SecHandle phContext, uint fQOP, void* pMessage, uint messageSeqNo);
		[System.Runtime.InteropServices.DllImport("schannel.dll", EntryPoint="SealMessage")] internal unsafe static extern int SealMessageSchannel(nsoftware.Sys.Internal.Public.SecHandle phContext, uint fQOP, void* pMessage, uint messageSeqNo);
		[System.Runtime.InteropServices.DllImport("security.dll", EntryPoint="ApplyControlToken")] internal static extern int ApplyControlToken(nsoftware.Sys.Internal.Public.SecHandle phContext, ref nsoftware.Sys.Internal.Public.SecBufferDesc pInput);
		[System.Runtime.InteropServices.DllImport("secur32.dll", EntryPoint="ApplyControlToken")] internal static extern int ApplyControlTokenSecur32(nsoftware.Sys.Internal.Public.SecHandle phContext, ref nsoftware.Sys.Internal.Public.SecBufferDesc pInput);
		[System.Runtime.InteropServices.DllImport("schannel.dll", EntryPoint="ApplyControlToken")] internal static extern int ApplyControlTokenSchannel(nsoftware.Sys.Internal.Public.SecHandle phContext, ref nsoftware.Sys.Internal.Public.SecBufferDesc pInput);
		/// <summary>
		/// CharSet.Auto picks the wide-character export on Windows NT platforms, so container and
		/// provider are marshalled as Unicode strings.
		/// </summary>
		[System.Runtime.InteropServices.DllImport("advapi32.dll", EntryPoint="CryptAcquireContext", CharSet=System.Runtime.InteropServices.CharSet.Auto)] internal static extern bool CryptAcquireContext(ref System.IntPtr phProv, string container, string provider, uint provType, uint flags);
		[System.Runtime.InteropServices.DllImport("coredll.dll", EntryPoint="CryptAcquireContext", CharSet=System.Runtime.InteropServices.CharSet.Auto)] internal static extern bool CryptAcquireContextCoreDll(ref System.IntPtr phProv, string container, string provider, uint provType, uint flags);
		[System.Runtime.InteropServices.DllImport("advapi32.dll", EntryPoint="CryptReleaseContext", CharSet=System.Runtime.InteropServices.CharSet.Auto)] internal static extern bool CryptReleaseContext(System.IntPtr hProv, uint flags);
		[System.Runtime.InteropServices.DllImport("coredll.dll", EntryPoint="CryptReleaseContext", CharSet=System.Runtime.InteropServices.CharSet.Auto)] internal static extern bool CryptReleaseContextCoreDll(System.IntPtr hProv, uint flags);
		[System.Runtime.InteropServices.DllImport("advapi32.dll", EntryPoint="CryptGenKey")] internal static extern bool CryptGenKey(System.IntPtr hProv, int algId, uint flags, ref System.IntPtr phKey); 
		[System.Runtime.InteropServices.DllImport("coredll.dll", EntryPoint="CryptGenKey")] internal static extern bool CryptGenKeyCoreDll(System.IntPtr hProv, int algId, uint flags, ref System.IntPtr phKey);
		[System.Runtime.InteropServices.DllImport("advapi32.dll", EntryPoint="CryptDestroyKey")] internal static extern bool CryptDestroyKey(System.IntPtr hKey);
		[System.Runtime.InteropServices.DllImport("coredll.dll", EntryPoint="CryptDestroyKey")] internal static extern bool CryptDestroyKeyCoreDll(System.IntPtr hKey);
		/// <summary>
		/// Like the export and decode calls, these are used in two passes: a null data array with
		/// dataLen 0 returns the needed size, then a second call fills a buffer of that size.
		/// </summary>
		[System.Runtime.InteropServices.DllImport("advapi32.dll", EntryPoint="CryptGetProvParam")] internal static extern bool CryptGetProvParam(System.IntPtr hProv, uint param, byte[] data, ref int dataLen, uint flags);
		[System.Runtime.InteropServices.DllImport("coredll.dll", EntryPoint="CryptGetProvParam")] internal static extern bool CryptGetProvParamCoreDll(System.IntPtr hProv, uint param, byte[] data, ref int dataLen, uint flags);
		[System.Runtime.InteropServices.DllImport("advapi32.dll", EntryPoint="CryptGetKeyParam")] internal static extern bool CryptGetKeyParam(System.IntPtr hKey, uint param, byte[] data, ref int dataLen, uint flags);
		[System.Runtime.InteropServices.DllImport("coredll.dll", EntryPoint="CryptGetKeyParam")] internal static extern bool CryptGetKeyParamCoreDll(System.IntPtr hKey, uint param, byte[] data, ref int dataLen, uint flags);
		[System.Runtime.InteropServices.DllImport("advapi32.dll", EntryPoint="CryptGetUserKey")] internal static extern bool CryptGetUserKey(System.IntPtr hProv, int keySpec, ref System.IntPtr phUserKey); 
		[System.Runtime.InteropServices.DllImport("coredll.dll", EntryPoint="CryptGetUserKey")] internal static extern bool CryptGetUserKeyCoreDll(System.IntPtr hProv, int keySpec, ref System.IntPtr phUserKey); 
		[System.Runtime.InteropServices.DllImport("advapi32.dll", EntryPoint="CryptExportKey")] internal static extern bool CryptExportKey(System.IntPtr hKey, System.IntPtr hExpKey, int blobType, int flags, byte[] data, ref int dataLen);
		[System.Runtime.InteropServices.DllImport("coredll.dll", EntryPoint="CryptExportKey")] internal static extern bool CryptExportKeyCoreDll(System.IntPtr hKey, System.IntPtr hExpKey, int blobType, int flags, byte[] data, ref int dataLen);
		[System.Runtime.InteropServices.DllImport("advapi32.dll", EntryPoint="CryptImportKey")] internal static extern bool CryptImportKey(System.IntPtr hProv, byte[] data, int dataLen, System.IntPtr hPubKey, uint flags, ref System.IntPtr phKey);
		[System.Runtime.InteropServices.DllImport("coredll.dll", EntryPoint="CryptImportKey")] internal static extern bool CryptImportKeyCoreDll(System.IntPtr hProv, byte[] data, int dataLen, System.IntPtr hPubKey, uint flags, ref System.IntPtr phKey);
		/// <summary>
		/// Each duplicated context needs its own matching CertFreeCertificateContext call.
		/// </summary>
		[System.Runtime.InteropServices.DllImport("crypt32.dll", EntryPoint="CertDuplicateCertificateContext")] internal unsafe static extern nsoftware.Sys.Internal.Public.CERT_CONTEXT* CertDuplicateCertificateContext(nsoftware.Sys.Internal.Public.CERT_CONTEXT* pCertContext);
		[System.Runtime.InteropServices.DllImport("crypt32.dll", EntryPoint="CertFreeCertificateContext")] internal unsafe static extern int CertFreeCertificateContext(nsoftware.Sys.Internal.Public.CERT_CONTEXT* pCertContext);
		/// <summary>
		/// Only this declaration and CertAddCertificateContextToStore set SetLastError, so
		/// Marshal.GetLastWin32Error reflects a failure only after those two calls.
		/// </summary>
		[System.Runtime.InteropServices.DllImport("crypt32.dll", EntryPoint="CertCloseStore", SetLastError=true)] internal static extern bool CertCloseStore(System.IntPtr hCertStore, int flags); 
		[System.Runtime.InteropServices.DllImport("crypt32.dll", EntryPoint="CertNameToStr", CharSet=System.Runtime.InteropServices.CharSet.Auto)] internal unsafe static extern int CertNameToStr(int certEncodingType, ref nsoftware.Sys.Internal.Public.CRYPT_BLOB pName, uint strType, char* psz, int csz); 
		/// <summary>
		/// Passing the previous result as pPrevCertContext continues a search, and the native
		/// function frees that previous context.
		/// </summary>
		[System.Runtime.InteropServices.DllImport("crypt32.dll", EntryPoint="CertFindCertificateInStore")] internal unsafe static extern nsoftware.Sys.Internal.Public.CERT_CONTEXT* CertFindCertificateInStore(System.IntPtr hCertStore, int encodingType, int findFlags, int findType, System.IntPtr findPara, nsoftware.Sys.Internal.Public.CERT_CONTEXT* pPrevCertContext);
		[System.Runtime.InteropServices.DllImport("crypt32.dll", EntryPoint="CertStrToName", CharSet=System.Runtime.InteropServices.CharSet.Auto)] internal static extern bool CertStrToName(int encodingType, string x500, int strType, System.IntPtr reserved, System.IntPtr encoded, ref int encodedLen, System.IntPtr error); 
		[System.Runtime.InteropServices.DllImport("crypt32.dll", EntryPoint="CertOpenStore", CharSet=System.Runtime.InteropServices.CharSet.Auto)] internal static extern System.IntPtr CertOpenStore(int storeProvider, int encodingType, System.IntPtr hCryptProv, int flags, string para);
		[System.Runtime.InteropServices.DllImport("crypt32.dll", EntryPoint="PFXImportCertStore", CharSet=System.Runtime.InteropServices.CharSet.Auto)] internal unsafe static extern System.IntPtr PFXImportCertStore(nsoftware.Sys.Internal.Public.CRYPT_BLOB* pPFX, string password, uint flags); 
		[System.Runtime.InteropServices.DllImport("crypt32.dll", EntryPoint="PFXExportCertStoreEx", CharSet=System.Runtime.InteropServices.CharSet.Auto)] internal unsafe static extern bool PFXExportCertStoreEx(System.IntPtr hStore, void* pPFX, string password, void* reserved, uint flags);
		[System.Runtime.InteropServices.DllImport("crypt32.dll", EntryPoint="CertVerifyCertificateChainPolicy")] internal unsafe static extern bool CertVerifyCertificateChainPolicy(void* policyOid, void* chainContext, void* policyPara, void* policyStatus); 
		[System.Runtime.InteropServices.DllImport("crypt32.dll", EntryPoint="CertDeleteCertificateFromStore")] internal static extern bool CertDeleteCertificateFromStore(System.IntPtr pCertContext);
		/// <summary>
		/// Same export as the line above, taking a typed context pointer instead of an IntPtr.
		/// </summary>
		[System.Runtime.InteropServices.DllImport("crypt32.dll", EntryPoint="CertDeleteCertificateFromStore")] internal unsafe static extern bool CertDeleteCertificateFromStoreByContext(nsoftware.Sys.Internal.Public.CERT_CONTEXT* pCertContext);
		/// <summary>
		/// The chain written to ppChainContext must later be released with
		/// CertFreeCertificateChain, which is declared here as taking an IntPtr.
		/// </summary>
		[System.Runtime.InteropServices.DllImport("crypt32.dll", EntryPoint="CertGetCertificateChain")] internal unsafe static extern int CertGetCertificateChain(System.IntPtr hChainEngine, nsoftware.Sys.Internal.Public.CERT_CONTEXT* pCertContext, System.IntPtr pTime, void* hAdditionalStore, void* pChainPara, int flags, System.IntPtr reserved, ref ChainContext* ppChainContext); 
		[System.Runtime.InteropServices.DllImport("crypt32.dll", EntryPoint="CertFreeCertificateChain")] internal static extern void CertFreeCertificateChain(System.IntPtr pChainContext); 
		[System.Runtime.InteropServices.DllImport("crypt32.dll", EntryPoint="CertEnumSystemStore")] internal static extern bool CertEnumSystemStore(int flags, System.IntPtr systemStoreLocationPara, System.IntPtr arg, nsoftware.Sys.Internal.Public.WinSSL.StoreEnumCallbackDelegate callback); 
		[System.Runtime.InteropServices.DllImport("crypt32.dll", EntryPoint="CertGetPublicKeyLength")] internal static extern int CertGetPublicKeyLength(int encodingType, System.IntPtr pPublicKey); 
		[System.Runtime.InteropServices.DllImport("crypt32.dll", EntryPoint="CertCreateCertificateContext")] internal static extern System.IntPtr CertCreateCertificateContext(int encodingType, byte[] encoded, int encodedLen); 
		[System.Runtime.InteropServices.DllImport("crypt32.dll", EntryPoint="CertGetCertificateContextProperty")] internal unsafe static extern bool CertGetCertificateContextProperty(nsoftware.Sys.Internal.Public.CERT_CONTEXT* pCertContext, int propId, System.IntPtr data, ref int dataLen); 
		/// <summary>
		/// Same export as above, with the output typed as a NativeBuffer pointer instead of an
		/// IntPtr.
		/// </summary>
		[System.Runtime.InteropServices.DllImport("crypt32.dll", EntryPoint="CertGetCertificateContextProperty")] internal unsafe static extern bool CertGetCertificateContextPropertyBlob(nsoftware.Sys.Internal.Public.CERT_CONTEXT* pCertContext, int propId, NativeBuffer* data, ref int dataLen); 
		[System.Runtime.InteropServices.DllImport("crypt32.dll", EntryPoint="CryptAcquireCertificatePrivateKey")] internal unsafe static extern bool CryptAcquireCertificatePrivateKey(nsoftware.Sys.Internal.Public.CERT_CONTEXT* pCertContext, int flags, void* reserved, ref System.IntPtr phCryptProv, ref int keySpec, ref bool callerFreeProv); 
		[System.Runtime.InteropServices.DllImport("crypt32.dll", EntryPoint="CryptExportPublicKeyInfo")] internal unsafe static extern bool CryptExportPublicKeyInfo(System.IntPtr hCryptProv, int keySpec, int encodingType, nsoftware.Sys.Internal.Public.CERT_PUBLIC_KEY_INFO* pInfo, ref int infoLen); 
		/// <summary>
		/// These back the two-pass calls in CSystemCrypto: a null output pointer returns only the
		/// length through the int* argument.
		/// </summary>
		[System.Runtime.InteropServices.DllImport("crypt32.dll", EntryPoint="CryptEncryptMessage")] internal unsafe static extern bool CryptEncryptMessage(void* pEncryptPara, int recipientCount, nsoftware.Sys.Internal.Public.CERT_CONTEXT** recipients, byte* toBeEncrypted, int toBeEncryptedLen, byte* encryptedBlob, int* encryptedBlobLen); 
		[System.Runtime.InteropServices.DllImport("crypt32.dll", EntryPoint="CryptDecryptMessage")] internal unsafe static extern bool CryptDecryptMessage(void* pDecryptPara, byte* encryptedBlob, int encryptedBlobLen, byte* decrypted, int* decryptedLen, int** ppXchgCert); 
		[System.Runtime.InteropServices.DllImport("crypt32.dll", EntryPoint="CryptSignMessage")] internal unsafe static extern bool CryptSignMessage(void* pSignPara, bool detachedSignature, int toBeSignedCount, byte** toBeSigned, int* toBeSignedLen, byte* signedBlob, int* signedBlobLen); 
		[System.Runtime.InteropServices.DllImport("crypt32.dll", EntryPoint="CryptSignAndEncodeCertificate")] internal unsafe static extern bool CryptSignAndEncodeCertificate(System.IntPtr hCryptProv, int keySpec, int encodingType, int structType, void* structInfo, nsoftware.Sys.Internal.Public.CRYPT_ALGORITHM_IDENTIFIER* signatureAlgorithm, System.IntPtr reserved, byte* encoded, ref int encodedLen);
		[System.Runtime.InteropServices.DllImport("crypt32.dll", EntryPoint="CryptDecodeObject")] internal static extern bool CryptDecodeObject(int encodingType, int structType, byte[] encoded, int encodedLen, int flags, byte[] structInfo, ref int structInfoLen);
		[System.Runtime.InteropServices.DllImport("crypt32.dll", EntryPoint="CryptFindOIDInfo")] internal unsafe static extern OidInfo* CryptFindOIDInfo(uint keyType, byte[] key, int groupId);
		[System.Runtime.InteropServices.DllImport("crypt32.dll", EntryPoint="CertAddEncodedCertificateToStore")] internal unsafe static extern bool CertAddEncodedCertificateToStore(System.IntPtr hCertStore, int encodingType, byte* encoded, int encodedLen, int addDisposition, ref nsoftware.Sys.Internal.Public.CERT_CONTEXT* ppCertContext);
		[System.Runtime.InteropServices.DllImport("crypt32.dll", EntryPoint="CertAddCertificateContextToStore", SetLastError=true)] internal unsafe static extern bool CertAddCertificateContextToStore(System.IntPtr hCertStore, nsoftware.Sys.Internal.Public.CERT_CONTEXT* pCertContext, int addDisposition, nsoftware.Sys.Internal.Public.CERT_CONTEXT** ppStoreContext); 
		[System.Runtime.InteropServices.DllImport("crypt32.dll", EntryPoint="CryptVerifyMessageSignature")] internal unsafe static extern bool CryptVerifyMessageSignature(ref nsoftware.Sys.Internal.Public.CRYPT_VERIFY_MESSAGE_PARA pVerifyPara, uint signerIndex, void* signedBlob, int signedBlobLen, byte* decoded, int* decodedLen, nsoftware.Sys.Internal.Public.CERT_CONTEXT** ppSignerCert);
		/// <summary>
		/// toBeSignedCount, toBeSigned and toBeSignedLen describe parallel arrays of content
		/// pointers and lengths; CSystemCrypto passes a count of 1 with one-element arrays.
		/// </summary>
		[System.Runtime.InteropServices.DllImport("crypt32.dll", EntryPoint="CryptVerifyDetachedMessageSignature")] internal unsafe static extern bool CryptVerifyDetachedMessageSignature(ref nsoftware.Sys.Internal.Public.CRYPT_VERIFY_MESSAGE_PARA pVerifyPara, uint signerIndex, byte* detachedSignBlob, int detachedSignBlobLen, uint toBeSignedCount, byte** toBeSigned, int* toBeSignedLen, nsoftware.Sys.Internal.Public.CERT_CONTEXT** ppSignerCert);
		[System.Runtime.InteropServices.DllImport("crypt32.dll", EntryPoint="CertSetCertificateContextProperty")] internal unsafe static extern bool CertSetCertificateContextProperty(nsoftware.Sys.Internal.Public.CERT_CONTEXT* pCertContext, int propId, int flags, void* data);
		/// <summary>
		/// SignHash passes IntPtr.Zero as hKey, which requests an unkeyed hash.
		/// </summary>
		[System.Runtime.InteropServices.DllImport("advapi32.dll", EntryPoint="CryptCreateHash")] internal static extern bool CryptCreateHash(System.IntPtr hProv, int algId, System.IntPtr hKey, uint flags, ref System.IntPtr phHash);
		[System.Runtime.InteropServices.DllImport("advapi32.dll", EntryPoint="CryptHashData")] internal unsafe static extern bool CryptHashData(System.IntPtr hHash, byte* data, int dataLen, uint flags); 
		[System.Runtime.InteropServices.DllImport("advapi32.dll", EntryPoint="CryptSignHash")] internal unsafe static extern bool CryptSignHash(System.IntPtr hHash, int keySpec, System.IntPtr description, uint flags, byte* signature, ref int signatureLen); 
		[System.Runtime.InteropServices.DllImport("advapi32.dll", EntryPoint="CryptDestroyHash")] internal static extern bool CryptDestroyHash(System.IntPtr hHash); 
		/// <summary>
		/// Looks up OID information by key and group. Returns an empty string, never null, when no
		/// entry matches; otherwise builds a string from the entry's h field.
		/// </summary>
		internal static unsafe string GetOidName(uint keyType, byte[] key, int groupId)
		{
			OidInfo* info = CryptFindOIDInfo(keyType, key, groupId);
			return info!=null ? new string((*info).h) : "";
		}

		/// <summary>
		/// Moves the stream by setting Position, so the stream must support seeking; selector and
		/// token are not used.
		/// </summary>
		internal static void SeekStream<T0>(T0 stream, long position, int selector, char token) where T0 : System.IO.Stream
		{
			stream.Position = position;
		}

		/// <summary>
		/// Plain holder of a SyntaxCharacters, a CertRef and a SegmentBuilder, with no behavior of
		/// its own.
		/// </summary>
		internal sealed class CryptoStreamSeeker
		{
			internal SyntaxCharacters D;
			internal CertRef S;
			internal SegmentBuilder T;
		}
		}
		}
namespace AS2Connector34y
{
	/// <summary>
	/// Starts with an empty buffer and a zero-length blob whose data pointer is null; GetBlob
	/// returns the blob field's current value.
	/// </summary>
	internal sealed class BlobHolder
	{
		private nsoftware.Sys.Internal.Public.CRYPT_BLOB blob;
		private BlobBuffer buffer;
		internal BlobHolder()
		{
			this.buffer = new BlobBuffer();
			// An empty array rather than null, so code reading the buffer's w field gets a length
			// of 0 instead of a null reference.
			this.buffer.w = new byte[0];
			this.blob = default(nsoftware.Sys.Internal.Public.CRYPT_BLOB);
			this.blob.pbData = System.IntPtr.Zero;
			this.blob.cbData = 0;
		}
		internal nsoftware.Sys.Internal.Public.CRYPT_BLOB GetBlob()
		{
			nsoftware.Sys.Internal.Public.CRYPT_BLOB r = this.blob;
			return r;
		}

		/// <summary>
		/// Concatenates the string forms of values in order, with null elements adding nothing;
		/// selector and token are not used.
		/// </summary>
		internal static string JoinStrings(object[] values, int selector, char token)
		{
			return string.Concat(values);
		}
		}
		}
namespace AS2Connector34y
{
	/// <summary>
	/// Computes byte offsets for a native structure: two 2-byte fields, a 257-character name, a
	/// 129-character name, two more 2-byte fields and a pointer, placed back to back with no
	/// padding added.
	/// </summary>
	[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
	internal sealed class CertStructLayout : nsoftware.Sys.Internal.Public.StructBase
	{
		/// <summary>
		/// Static initializers run in textual order, so each offset must be declared after the one
		/// it builds on; moving a line above its source would read 0 from a field not yet set.
		/// </summary>
		private static int FirstShortOffset = 0;
		private static int SecondShortOffset = FirstShortOffset + 2;
		private static int FirstNameOffset = SecondShortOffset + 2;
		/// <summary>
		/// The first name field holds 257 characters and the second 129, with CHAR_WIDTH bytes per
		/// character.
		/// </summary>
		private static int SecondNameOffset = FirstNameOffset + nsoftware.Sys.Internal.Public.StructBase.CHAR_WIDTH * 257;
		private static int ThirdShortOffset = SecondNameOffset + nsoftware.Sys.Internal.Public.StructBase.CHAR_WIDTH * 129;
		private static int FourthShortOffset = ThirdShortOffset + 2;
		private static int PointerOffset = FourthShortOffset + 2;
		/// <summary>
		/// With a CHAR_WIDTH of 2 and a PTR_SIZE of 8, the offsets run 0, 2, 4, 518, 776, 778 and
		/// 780, and the total is 788; with a CHAR_WIDTH of 1 and a PTR_SIZE of 4, the total is 398.
		/// </summary>
		private static int TotalSize = PointerOffset + nsoftware.Sys.Internal.Public.StructBase.PTR_SIZE;
		/// <summary>
		/// Reports TotalSize exactly; no alignment is added beyond the computed offsets.
		/// </summary>
		protected override int Size
		{get {int r = TotalSize;return r;}}
		}
	}
