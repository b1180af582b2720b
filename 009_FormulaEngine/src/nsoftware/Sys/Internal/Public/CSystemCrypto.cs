/*
 * Wraps CryptoAPI calls to verify a detached signature, encrypt data for recipient certificates,
 * decrypt an enveloped message against one certificate store, and sign data with a certificate's
 * private key. Managed arrays are pinned with fixed so native code reads and writes them in place.
 * Encryption and decryption call the native function twice: first with a null output to learn the
 * size, then with a buffer of that size. The result is then copied into an array cut to the final
 * reported length. Failures throw NSSystemException built from the thread's last error, except in
 * verification, which only returns false.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using FormulaEngine;


namespace nsoftware.Sys.Internal.Public
{
	[EditorBrowsable(EditorBrowsableState.Never)]
internal sealed class CSystemCrypto
{
	internal unsafe static bool CryptVerifyDetachedMessageSignature(ref CRYPT_VERIFY_MESSAGE_PARA pVerifyPara
																	, uint dwSignerIndex
																	, byte[] sig
																	, byte[] msg
																	, int cbMsg
																	, IntPtr ppSignerCert)
	{
		// The pointer passed in becomes the initial value of the signer slot whose address the
		// native call receives, and the native call may replace it with the signer certificate.
		CERT_CONTEXT* cert = (CERT_CONTEXT*)(void*)ppSignerCert;
		fixed(byte* sigBuffer = sig)
		{
			fixed(byte* msgBuffer = msg)
			{
				byte* msgArray = msgBuffer;
				// The message is passed as a one-element array of buffers (count 1), with its
				// length read through a pointer to cbMsg.
				bool verified = NativeSecurityMethods.CryptVerifyDetachedMessageSignature(ref pVerifyPara, dwSignerIndex, sigBuffer, sig.Length, 1, &msgArray, &cbMsg, &cert);
				// The signer certificate context returned by a successful check is freed here, so
				// it is never handed back to the caller.
				if(verified && (IntPtr)cert != IntPtr.Zero)
				{
					NativeSecurityMethods.CertFreeCertificateContext(cert);
				}
				return verified;
			}
		}
	}

	/// <summary>
	/// Takes ownership of the recipient certificate contexts and the provider: the finally block
	/// releases the provider and frees every non-null context, whether or not encryption succeeds.
	/// </summary>
	internal unsafe static byte[] EncryptData(byte[] encryptingAlg, byte[] blockToEncrypt, IntPtr[] recCerts, int encryptingAlgorithmBitLen, SMIMECryptProv prov)
	{
		EncryptParams ceei = new EncryptParams();
		CERT_CONTEXT*[] certs = new CERT_CONTEXT*[recCerts.Length];
		for(int i = 0; i < recCerts.Length; i++)
		{
			certs[i] = (CERT_CONTEXT*)(void*)recCerts[i];
		}

		try
		{
			fixed(byte* sigBuffer = encryptingAlg)
			{
				fixed(byte* msgBuffer = blockToEncrypt)
				{
					fixed(CERT_CONTEXT** encodeCerts = certs)
					{
						ceei.cbSize = sizeof(EncryptParams);
						// The same encoding value is used for the message and certificate encoding
						// in DecryptData.
						ceei.dwMsgEncodingType = 0x00010001;
						ceei.hCryptProv = prov.Deref();
						ceei.ContentEncryptionAlgorithm.Parameters.cbData = 0;
						ceei.ContentEncryptionAlgorithm.Parameters.pbData = IntPtr.Zero;
						// encryptingAlg holds the algorithm identifier bytes and is pinned so the
						// structure can point straight into it.
						ceei.ContentEncryptionAlgorithm.pszObjId = sigBuffer;
						// A bit length of 0 leaves no auxiliary key-length information, so the
						// algorithm's default key length applies.
						if(encryptingAlgorithmBitLen != 0)
						{
							KeyLengthParams parms = new KeyLengthParams();
							parms.cbSize = sizeof(KeyLengthParams);
							parms.dwKeyLength = encryptingAlgorithmBitLen;
							ceei.pvEncryptionAuxInfo = &parms;
						}
						else
						{
							ceei.pvEncryptionAuxInfo = null;
						}
						ceei.cRecipients = 0;
						ceei.rgpRecipients = 0;

						int encodedBufferSize = 0;
						bool success = NativeSecurityMethods.CryptEncryptMessage((void*)&ceei, recCerts.Length, encodeCerts, msgBuffer, blockToEncrypt.Length, null, &encodedBufferSize);
						if(!success)
							throw new NSSystemException(RtlLib.FormatLastError());
						byte[] encodedBuffer = new byte[encodedBufferSize];
						fixed(byte* encodedMsg = encodedBuffer)
						{
							success = NativeSecurityMethods.CryptEncryptMessage((void*)&ceei, recCerts.Length, encodeCerts, msgBuffer, blockToEncrypt.Length, encodedMsg, &encodedBufferSize);
							if(!success)
								throw new NSSystemException(RtlLib.FormatLastError());
						}
						// The second call may report fewer bytes than the first, so only the final
						// encodedBufferSize bytes are returned.
						byte[] encData = new byte[encodedBufferSize];
						Array.Copy(encodedBuffer, 0, encData, 0, encodedBufferSize);
						return encData;
					}
				}
			}
		}
		finally
		{
			prov.Release();
			for(int i = 0; i < certs.Length; i++)
			{
				if((IntPtr)certs[i] != IntPtr.Zero)
				{
					NativeSecurityMethods.CertFreeCertificateContext(certs[i]);
					certs[i] = null;
				}
			}
		}
	}

	internal unsafe static byte[] DecryptData(byte[] decodedMessage, IntPtr certStorePtr)
	{
		DecryptParams cdi = new DecryptParams();
		fixed(byte* msgBuffer = decodedMessage)
		{
			cdi.cbSize = sizeof(DecryptParams);
			cdi.dwMsgAndCertEncodingType = 0x00010001;
			cdi.cCertStore = 1;
			// The address of the local store handle serves as a one-element store array, matching
			// cCertStore = 1.
			void** storePtrPtr = (void**)&certStorePtr;
			cdi.rghCertStore = storePtrPtr;

			int contentSize = 0;
			bool success = NativeSecurityMethods.CryptDecryptMessage((void*)&cdi, msgBuffer, decodedMessage.Length, null, &contentSize, null);
			if(!success)
				throw new NSSystemException(RtlLib.GetLastError() + ": " + RtlLib.FormatLastError());
			byte[] plaintextBuffer = new byte[contentSize];

			fixed(byte* plaintextMsg = plaintextBuffer)
			{

				success = NativeSecurityMethods.CryptDecryptMessage((void*)&cdi, msgBuffer, decodedMessage.Length, plaintextMsg, &contentSize, null);
				if(!success)
					throw new NSSystemException(RtlLib.GetLastError() + ": " + RtlLib.FormatLastError());
				// The plaintext is trimmed to the size reported by the second call, which can be
				// smaller than the first estimate.
				byte[] plaintext = new byte[contentSize];
				Array.Copy(plaintextBuffer, 0, plaintext, 0, contentSize);
				return plaintext;
			}
		}
	}

	internal unsafe static byte[] SignHash(byte[] toSign, IntPtr certHandle, int hashAlgorithm)
	{
		// lpfCallerFreeProv starts true and is overwritten by the acquire call; the provider is
		// released in finally only when it ends up true.
		bool lpfCallerFreeProv = true;
		IntPtr hCryptProv = IntPtr.Zero;
		IntPtr hHash = IntPtr.Zero;
		try
		{
			int dwKeySpec = 0;
			bool success = WinSSL.CryptAcquireCertificatePrivateKey(certHandle, 1, ref hCryptProv, ref dwKeySpec, ref lpfCallerFreeProv);
			if(!success)
				throw new NSSystemException(RtlLib.GetLastError() + ": " + RtlLib.FormatLastError());

			success = NativeSecurityMethods.CryptCreateHash(hCryptProv, hashAlgorithm, IntPtr.Zero, 0, ref hHash);

			if(!success)
				throw new NSSystemException(RtlLib.GetLastError() + ": " + RtlLib.FormatLastError());

			fixed(byte* ptrToSign = toSign)
			{
				success = NativeSecurityMethods.CryptHashData(hHash, ptrToSign, toSign.Length, 0);

				if(!success)
					throw new NSSystemException(RtlLib.GetLastError() + ": " + RtlLib.FormatLastError());
				int pdwDataLen = 0;

				// Call CryptSignHash to obtain the length of the signature:
				success = NativeSecurityMethods.CryptSignHash(hHash, dwKeySpec, IntPtr.Zero, 0, null, ref pdwDataLen);

				if(!success)
					throw new NSSystemException(RtlLib.GetLastError() + ": " + RtlLib.FormatLastError());

				if(pdwDataLen == 0)
					throw new NSSystemException("Could not calculate signature size.");

				// Obtain the signature length and then allocate enough 
				// memory for the buffer.
				byte[] pbSignature = new byte[pdwDataLen];

				fixed(byte* sigPtr = pbSignature)
				{
					// Call CryptSignHash to create the signature. 
					success = NativeSecurityMethods.CryptSignHash(hHash, dwKeySpec, IntPtr.Zero, 0, sigPtr, ref pdwDataLen);

					if(!success)
						throw new NSSystemException(RtlLib.GetLastError() + ": " + RtlLib.FormatLastError());

					if(pdwDataLen == 0)
						throw new NSSystemException("Could not sign data.");
				}

				// When bit 2 of the key spec is set, the signature is treated as two equal halves,
				// each reversed in place; a 64-byte signature has bytes 0–31 and 32–63 reversed
				// separately.
				if((dwKeySpec & 2) != 0)
				{
					int halfLen = pdwDataLen / 2;
					Array.Reverse(pbSignature, 0, halfLen);
					Array.Reverse(pbSignature, halfLen, halfLen);
					return pbSignature;
				}
				else
				{
					// Otherwise the whole buffer is reversed, turning CryptoAPI's little-endian
					// output into big-endian order.
					Array.Reverse(pbSignature);
					return pbSignature;
				}
			}
		}
		finally
		{
			// The hash is destroyed before the provider is released, and each runs only if it was
			// actually obtained.
			if(hHash != IntPtr.Zero)
				NativeSecurityMethods.CryptDestroyHash(hHash);
			if(hCryptProv != IntPtr.Zero && lpfCallerFreeProv)
				WinSSL.CryptReleaseContext(hCryptProv, 0);
		}
	}

}
}
