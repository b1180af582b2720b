/*
 * Wraps the Windows CryptoAPI message and key functions so managed byte arrays can be checked
 * against a detached signature, encrypted to a set of recipient certificates, decrypted with a
 * certificate store, or hashed and signed with a certificate's private key. CSystemCrypto holds
 * those wrappers, and NativeCrypto holds the DllImport declarations they call, with parallel entry
 * points in several native libraries. The wrappers that return buffers share one pattern. A first
 * native call with a null output pointer reports the size needed, a second call fills a buffer of
 * that size, and the result is trimmed to the final length that second call reports. Native
 * failures are raised as NSSystemException built from the last error. CertBlobHolder keeps an
 * empty blob, and ContextStructLayout computes field offsets for a fixed native record.
 */
using System;
using MelmeTro;
using nsoftware.Sys;
using nsoftware.Sys.Internal;
using nsoftware.Sys.Internal.Public;
using System.Security;
using System.Security.Cryptography;
using Microsoft.Win32;
using System.Runtime.InteropServices;
using System.Runtime.ExceptionServices;
using System.ComponentModel;

#nullable disable annotations
namespace nsoftware.Sys.Internal.Public {
  /// <summary>
  /// Static unsafe wrappers. Each one pins its managed arrays with fixed only for the span of the
  /// native calls that read them, so no pointer taken here may be kept after the method returns.
  /// </summary>
  [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
  internal sealed class CSystemCrypto {
    /// <summary>
    /// Verifies one detached signature over a single message buffer. The signed content is passed
    /// as a one-element array, which is why the count argument is 1. On success the native call
    /// writes the signer certificate into a local pointer only, which is freed here, so ppSignerCert
    /// is never updated for the caller.
    /// </summary>
    internal static unsafe bool CryptVerifyDetachedMessageSignature(ref CRYPT_VERIFY_MESSAGE_PARA pVerifyPara, uint dwSignerIndex, byte[] sig, byte[] msg, int cbMsg, IntPtr ppSignerCert) {
      // Starts from the caller's pointer value. The native call writes the signer certificate back
      // through the address of this local.
      CERT_CONTEXT* signerCert = (CERT_CONTEXT*)(void*)ppSignerCert;
      fixed (byte* lpb = sig) {
        fixed (byte* lpb2 = msg) {
          // The native API takes an array of message pointers, so the pinned message address goes
          // into a local whose address serves as a one-entry array. cbMsg is likewise passed by
          // address as the one-entry length array, so the length used is cbMsg, not msg.Length.
          byte* ptr = lpb2;
          // The count of 1 matches the single pointer in ptr. sig.Length gives the full size of
          // the detached signature blob.
          bool verified = SFTPConnector10U.NativeCrypto.CryptVerifyDetachedMessageSignature(ref pVerifyPara, dwSignerIndex, lpb, sig.Length, 1u, &ptr, &cbMsg, &signerCert);
          // The certificate is freed only when verification succeeded and a context came back. On
          // failure nothing is released here.
          if (verified && (IntPtr)(void*)signerCert != IntPtr.Zero) {
            SFTPConnector10U.NativeCrypto.CertFreeCertificateContext(signerCert);
          }
          return verified;
        }
      }
    }

    /// <summary>
    /// Encrypts blockToEncrypt for every certificate in recCerts and returns the encoded message.
    /// Ownership of each recipient context passes to this method: the finally block frees every
    /// non-null entry, so callers must not free them again. prov is dereferenced into the parameter
    /// block and released in finally, whether encryption succeeds or throws.
    /// </summary>
    internal static unsafe byte[] EncryptData(byte[] encryptingAlg, byte[] blockToEncrypt, IntPtr[] recCerts, int encryptingAlgorithmBitLen, SMIMECryptProv prov) {
      CRYPT_ALGORITHM_IDENTIFIER algorithm = default(CRYPT_ALGORITHM_IDENTIFIER);
      // Copies the handles into a typed pointer array so that it can be pinned and passed as the
      // recipient list.
      CERT_CONTEXT*[] array = new CERT_CONTEXT*[recCerts.Length];
      for (int i = 0; i < recCerts.Length; i++) {
        array[i] = (CERT_CONTEXT*)(void*)recCerts[i];
      }
      try {
        // All three arrays stay pinned through both native calls, because the parameter block and
        // the calls point into them.
        fixed (byte* pb = encryptingAlg) {
          fixed (byte* lpb = blockToEncrypt) {
            fixed (CERT_CONTEXT** lprgpRecipientCert = array) {
              SFTPConnector10U.AlgorithmInfo encryptParams = default(SFTPConnector10U.AlgorithmInfo);
              encryptParams.Size = sizeof(SFTPConnector10U.AlgorithmInfo);
              // The same encoding value that DecryptData puts in its own parameter block.
              encryptParams.Count = 65537;
              encryptParams.Handle = prov.Deref();
              algorithm.Parameters.cbData = 0;
              algorithm.Parameters.pbData = IntPtr.Zero;
              // The algorithm identifier points straight into the pinned encryptingAlg bytes. The
              // native side reads pszObjId as a zero-terminated string, so the array must end with
              // a zero byte.
              algorithm.pszObjId = pb;
              encryptParams.Algorithm = algorithm;
              // A non-zero bit length adds an auxiliary block whose first field is its own size
              // and whose second is the bit length, for example 128. With 0, no auxiliary pointer
              // is passed.
              if (encryptingAlgorithmBitLen != 0) {
                SFTPConnector10U.Dimensions algorithmAux = default(SFTPConnector10U.Dimensions);
                algorithmAux.Width = sizeof(SFTPConnector10U.Dimensions);
                algorithmAux.Height = encryptingAlgorithmBitLen;
                // Points at a stack local. It stays valid because only the native calls inside
                // this block read it.
                encryptParams.Parameters = (void*)(&algorithmAux);
              } else {
                encryptParams.Parameters = null;
              }
              encryptParams.Flags = 0;
              encryptParams.Reserved = 0;
              // The first call passes a null output buffer, so the native side writes only the
              // required size into bufferSize.
              int bufferSize = 0;
              if (!SFTPConnector10U.NativeCrypto.CryptEncryptMessage(&encryptParams, recCerts.Length, lprgpRecipientCert, lpb, blockToEncrypt.Length, null, &bufferSize)) {
                throw new NSSystemException(RtlLib.FormatLastError());
              }
              byte[] tmpbuf = new byte[bufferSize];
              fixed (byte* pbEncryptedBlob = tmpbuf) {
                // The second call fills tmpbuf and updates bufferSize to the bytes actually
                // written, which may be fewer than the first estimate.
                int ret = (SFTPConnector10U.NativeCrypto.CryptEncryptMessage(&encryptParams, recCerts.Length, lprgpRecipientCert, lpb, blockToEncrypt.Length, pbEncryptedBlob, &bufferSize) ? 1 : 0);
                if (ret == 0) {
                  throw new NSSystemException(RtlLib.FormatLastError());
                }
              }
              // Trims the result to that final size. For example, an estimate of 1200 with 1180
              // bytes written returns 1180 bytes.
              byte[] retbuf = new byte[bufferSize];
              Array.Copy(tmpbuf, 0, retbuf, 0, bufferSize);
              return retbuf;
            }
          }
        }
      } finally {
        prov.Release();
        // Frees each recipient context and nulls its slot. This also runs when a native call
        // threw, so the inputs are consumed on every path.
        for (int i = 0; i < array.Length; i++) {
          if ((IntPtr)(void*)array[i] != IntPtr.Zero) {
            SFTPConnector10U.NativeCrypto.CertFreeCertificateContext(array[i]);
            array[i] = null;
          }
        }
      }
    }

    /// <summary>
    /// Decrypts an encoded message using the certificates reachable from the single store handle
    /// certStorePtr and returns the plaintext. It follows the same size-query-then-fill pattern as
    /// EncryptData.
    /// </summary>
    internal static unsafe byte[] DecryptData(byte[] decodedMessage, IntPtr certStorePtr) {
      fixed (byte* pbEncryptedBlob = decodedMessage) {
        // The first field holds the block's own size, the second the encoding value, the third a
        // store count of 1 and the fourth a pointer to the store list.
        SFTPConnector10U.HandleTable decryptParams = default(SFTPConnector10U.HandleTable);
        decryptParams.Capacity = sizeof(SFTPConnector10U.HandleTable);
        decryptParams.Used = 65537;
        decryptParams.Size = 1;
        // Points at this method's own parameter, which serves as a one-entry store array. It stays
        // valid because the block is used only inside this method.
        decryptParams.Entries = (void**)(&certStorePtr);
        int bufferSize = 0;
        // A null output buffer asks only for the needed size. The final null means no exchange
        // certificate is returned.
        if (!SFTPConnector10U.NativeCrypto.CryptDecryptMessage(&decryptParams, pbEncryptedBlob, decodedMessage.Length, null, &bufferSize, null)) {
          // The failure text is built from the numeric last error and its formatted message.
          throw new NSSystemException(SFTPConnector10U.DsaPrivateKeySpec.Describe<object, object, object>(RtlLib.GetLastError(), ": ", RtlLib.FormatLastError(), '\u0015', 7));
        }
        byte[] tmpbuf = new byte[bufferSize];
        fixed (byte* outbuf = tmpbuf) {
          if (!SFTPConnector10U.NativeCrypto.CryptDecryptMessage(&decryptParams, pbEncryptedBlob, decodedMessage.Length, outbuf, &bufferSize, null)) {
            throw new NSSystemException(SFTPConnector10U.DsaPrivateKeySpec.Describe<object, object, object>(RtlLib.GetLastError(), ": ", RtlLib.FormatLastError(), '¹', 171));
          }
        }
        // bufferSize now holds the bytes actually written, so only that many are returned.
        byte[] retbuf = new byte[bufferSize];
        Array.Copy(tmpbuf, 0, retbuf, 0, bufferSize);
        return retbuf;
      }
    }

    /// <summary>
    /// Signs toSign with the private key of the certificate behind certHandle, with hashAlgorithm
    /// as the hash algorithm id. The steps run in order: acquire the key's provider, create a hash,
    /// feed it the data, query the signature size, sign, then post-process the signature bytes. Any
    /// step that fails throws NSSystemException, and the finally block destroys the hash and
    /// releases the provider when needed.
    /// </summary>
    internal static unsafe byte[] SignHash(byte[] toSign, IntPtr certHandle, int hashAlgorithm) {
      IntPtr hCryptProv = IntPtr.Zero;
      int dwKeySpec = 0;
      // Overwritten by the acquire call. It tells whether this method owns the provider handle and
      // must release it.
      bool fCallerFreeProv = true;
      IntPtr hHash = IntPtr.Zero;
      try {
        bool success = WinSSL.CryptAcquireCertificatePrivateKey(certHandle, 1, ref hCryptProv, ref dwKeySpec, ref fCallerFreeProv);
        if (!success) {
          throw new NSSystemException(SFTPConnector10U.DsaPrivateKeySpec.Describe<object, object, object>(RtlLib.GetLastError(), ": ", RtlLib.FormatLastError(), 'ʈ', 666));
        }
        // The hash object is created on the provider of the certificate's key, so the later
        // signing call uses that same key.
        success = SFTPConnector10U.NativeCrypto.CryptCreateHash(hCryptProv, hashAlgorithm, IntPtr.Zero, 0u, ref hHash);
        if (!success) {
          throw new NSSystemException(SFTPConnector10U.DsaPrivateKeySpec.Describe<object, object, object>(RtlLib.GetLastError(), ": ", RtlLib.FormatLastError(), '̶', 804));
        }
        fixed (byte* lpTmp = toSign) {
          success = SFTPConnector10U.NativeCrypto.CryptHashData(hHash, lpTmp, toSign.Length, 0u);
          if (!success) {
            throw new NSSystemException(SFTPConnector10U.DsaPrivateKeySpec.Describe<object, object, object>(RtlLib.GetLastError(), ": ", RtlLib.FormatLastError(), '̇', 789));
          }
        }
        int signatureLen = 0;
        // A null signature buffer asks only for the size. A reported size of 0 is treated as a
        // failure.
        success = SFTPConnector10U.NativeCrypto.CryptSignHash(hHash, dwKeySpec, IntPtr.Zero, 0u, null, ref signatureLen);
        if (!success) {
          throw new NSSystemException(SFTPConnector10U.DsaPrivateKeySpec.Describe<object, object, object>(RtlLib.GetLastError(), ": ", RtlLib.FormatLastError(), 'ă', 273));
        }
        if (signatureLen == 0) {
          throw new NSSystemException("Could not calculate signature size.");
        }
        byte[] signature = new byte[signatureLen];
        fixed (byte* lpSig = signature) {
          // signatureLen is passed by ref and is set to the bytes actually written. A result of 0
          // throws.
          success = SFTPConnector10U.NativeCrypto.CryptSignHash(hHash, dwKeySpec, IntPtr.Zero, 0u, lpSig, ref signatureLen);
          if (!success) {
            throw new NSSystemException(SFTPConnector10U.DsaPrivateKeySpec.Describe<object, object, object>(RtlLib.GetLastError(), ": ", RtlLib.FormatLastError(), 'ί', 957));
          }
          if (signatureLen == 0) {
            throw new NSSystemException("Could not sign data.");
          }
        }
        // When bit value 2 is set in the returned key spec, the signature is split into two equal
        // halves, each passed separately to BitBuffer.U. For example, a 40-byte signature gives
        // halves of 20 bytes at offsets 0 and 20. Any other key spec passes the whole array to
        // AesTransform.I.
        if ((dwKeySpec & 2) != 0) {
          int halfLen = signatureLen / 2;
          SFTPConnector10U.BitBuffer.U(signature, 0, halfLen, '˺', 752);
          SFTPConnector10U.BitBuffer.U(signature, halfLen, halfLen, 'ȹ', 563);
        } else {
          SFTPConnector10U.AesTransform.I(signature, 849, 838);
        }
        return signature;
      } finally {
        // The hash is destroyed before the provider is released. Either handle is skipped if it
        // was never obtained.
        if (hHash != IntPtr.Zero) {
          SFTPConnector10U.NativeCrypto.CryptDestroyHash(hHash);
        }
        // The provider is released only when the acquire call reported that the caller must free
        // it.
        if (hCryptProv != IntPtr.Zero && fCallerFreeProv) {
          WinSSL.CryptReleaseContext(hCryptProv, 0u);
        }
      }
    }
  }
}

namespace SFTPConnector10U {
  /// <summary>
  /// DllImport declarations for the security and crypto libraries. Several functions appear more
  /// than once, one import per library that exports them. The SSPI context calls have security.dll,
  /// secur32.dll and schannel.dll variants, and the key and provider calls have an advapi32.dll
  /// version plus a coredll.dll twin with the Ce suffix.
  /// </summary>
  internal sealed class NativeCrypto : SecurityBase {
    [DllImport("security.dll", EntryPoint = "DeleteSecurityContext")]
    internal static extern int DeleteSecurityContext(SecHandle hContext);

    [DllImport("secur32.dll", EntryPoint = "DeleteSecurityContext")]
    internal static extern int DeleteSecurityContextSecur32(SecHandle hContext);

    [DllImport("schannel.dll", EntryPoint = "DeleteSecurityContext")]
    internal static extern int DeleteSecurityContextSchannel(SecHandle hContext);

    /// <summary>
    /// The security.dll set binds DecryptMessage and EncryptMessage. The secur32 and schannel
    /// variants bind UnsealMessage and SealMessage with the same parameter lists.
    /// </summary>
    [DllImport("security.dll", EntryPoint = "DecryptMessage")]
    internal unsafe static extern int DecryptMessage(SecHandle hContext, void* message, uint sequenceNumber, int* qualityOfProtection);

    [DllImport("secur32.dll", EntryPoint = "UnsealMessage")]
    internal unsafe static extern int UnsealMessageSecur32(SecHandle hContext, void* message, uint sequenceNumber, int* qualityOfProtection);

    [DllImport("schannel.dll", EntryPoint = "UnsealMessage")]
    internal unsafe static extern int UnsealMessageSchannel(SecHandle hContext, void* message, uint sequenceNumber, int* qualityOfProtection);

    [DllImport("security.dll", EntryPoint = "EncryptMessage")]
    internal unsafe static extern int EncryptMessage(SecHandle hContext, uint qualityOfProtection, void* message, uint sequenceNumber);

    [DllImport("secur32.dll", EntryPoint = "SealMessage")]
    internal unsafe static extern int SealMessageSecur32(SecHandle hContext, uint qualityOfProtection, void* message, uint sequenceNumber);

    [DllImport("schannel.dll", EntryPoint = "SealMessage")]
    internal unsafe static extern int SealMessageSchannel(SecHandle hContext, uint qualityOfProtection, void* message, uint sequenceNumber);

    [DllImport("security.dll", EntryPoint = "ApplyControlToken")]
    internal static extern int ApplyControlToken(SecHandle hContext, ref SecBufferDesc input);

    [DllImport("secur32.dll", EntryPoint = "ApplyControlToken")]
    internal static extern int ApplyControlTokenSecur32(SecHandle hContext, ref SecBufferDesc input);

    [DllImport("schannel.dll", EntryPoint = "ApplyControlToken")]
    internal static extern int ApplyControlTokenSchannel(SecHandle hContext, ref SecBufferDesc input);

    /// <summary>
    /// CharSet.Auto lets the runtime choose the ANSI or Unicode export for the string parameters.
    /// </summary>
    [DllImport("advapi32.dll", EntryPoint = "CryptAcquireContext", CharSet = CharSet.Auto)]
    internal static extern bool CryptAcquireContext(ref IntPtr hProv, string container, string provider, uint providerType, uint flags);

    [DllImport("coredll.dll", EntryPoint = "CryptAcquireContext", CharSet = CharSet.Auto)]
    internal static extern bool CryptAcquireContextCe(ref IntPtr hProv, string container, string provider, uint providerType, uint flags);

    [DllImport("advapi32.dll", EntryPoint = "CryptReleaseContext", CharSet = CharSet.Auto)]
    internal static extern bool CryptReleaseContext(IntPtr hProv, uint flags);

    [DllImport("coredll.dll", EntryPoint = "CryptReleaseContext", CharSet = CharSet.Auto)]
    internal static extern bool CryptReleaseContextCe(IntPtr hProv, uint flags);

    [DllImport("advapi32.dll", EntryPoint = "CryptGenKey")]
    internal static extern bool CryptGenKey(IntPtr hProv, int algorithmId, uint flags, ref IntPtr hKey);

    [DllImport("coredll.dll", EntryPoint = "CryptGenKey")]
    internal static extern bool CryptGenKeyCe(IntPtr hProv, int algorithmId, uint flags, ref IntPtr hKey);

    [DllImport("advapi32.dll", EntryPoint = "CryptDestroyKey")]
    internal static extern bool CryptDestroyKey(IntPtr hKey);

    [DllImport("coredll.dll", EntryPoint = "CryptDestroyKey")]
    internal static extern bool CryptDestroyKeyCe(IntPtr hKey);

    [DllImport("advapi32.dll", EntryPoint = "CryptGetProvParam")]
    internal static extern bool CryptGetProvParam(IntPtr hProv, uint param, byte[] data, ref int dataLength, uint flags);

    [DllImport("coredll.dll", EntryPoint = "CryptGetProvParam")]
    internal static extern bool CryptGetProvParamCe(IntPtr hProv, uint param, byte[] data, ref int dataLength, uint flags);

    [DllImport("advapi32.dll", EntryPoint = "CryptGetKeyParam")]
    internal static extern bool CryptGetKeyParam(IntPtr hKey, uint param, byte[] data, ref int dataLength, uint flags);

    [DllImport("coredll.dll", EntryPoint = "CryptGetKeyParam")]
    internal static extern bool CryptGetKeyParamCe(IntPtr hKey, uint param, byte[] data, ref int dataLength, uint flags);

    [DllImport("advapi32.dll", EntryPoint = "CryptGetUserKey")]
    internal static extern bool CryptGetUserKey(IntPtr hProv, int keySpec, ref IntPtr hUserKey);

    [DllImport("coredll.dll", EntryPoint = "CryptGetUserKey")]
    internal static extern bool CryptGetUserKeyCe(IntPtr hProv, int keySpec, ref IntPtr hUserKey);

    [DllImport("advapi32.dll", EntryPoint = "CryptExportKey")]
    internal static extern bool CryptExportKey(IntPtr hKey, IntPtr hExportKey, int blobType, int flags, byte[] data, ref int dataLength);

    [DllImport("coredll.dll", EntryPoint = "CryptExportKey")]
    internal static extern bool CryptExportKeyCe(IntPtr hKey, IntPtr hExportKey, int blobType, int flags, byte[] data, ref int dataLength);

    [DllImport("advapi32.dll", EntryPoint = "CryptImportKey")]
    internal static extern bool CryptImportKey(IntPtr hProv, byte[] data, int dataLength, IntPtr hPublicKey, uint flags, ref IntPtr hKey);

    [DllImport("coredll.dll", EntryPoint = "CryptImportKey")]
    internal static extern bool CryptImportKeyCe(IntPtr hProv, byte[] data, int dataLength, IntPtr hPublicKey, uint flags, ref IntPtr hKey);

    [DllImport("crypt32.dll", EntryPoint = "CertDuplicateCertificateContext")]
    internal unsafe static extern CERT_CONTEXT* CertDuplicateCertificateContext(CERT_CONTEXT* certContext);

    [DllImport("crypt32.dll", EntryPoint = "CertFreeCertificateContext")]
    internal unsafe static extern int CertFreeCertificateContext(CERT_CONTEXT* certContext);

    /// <summary>
    /// SetLastError is set only here and on CertAddCertificateContextToStore, so the runtime
    /// captures the native last error only after these two imports.
    /// </summary>
    [DllImport("crypt32.dll", EntryPoint = "CertCloseStore", SetLastError = true)]
    internal static extern bool CertCloseStore(IntPtr hCertStore, int flags);

    [DllImport("crypt32.dll", EntryPoint = "CertNameToStr", CharSet = CharSet.Auto)]
    internal unsafe static extern int CertNameToStr(int encodingType, ref CRYPT_BLOB name, uint stringType, char* text, int textLength);

    [DllImport("crypt32.dll", EntryPoint = "CertFindCertificateInStore")]
    internal unsafe static extern CERT_CONTEXT* CertFindCertificateInStore(IntPtr hCertStore, int encodingType, int findFlags, int findType, IntPtr findPara, CERT_CONTEXT* previousContext);

    [DllImport("crypt32.dll", EntryPoint = "CertStrToName", CharSet = CharSet.Auto)]
    internal static extern bool CertStrToName(int encodingType, string name, int stringType, IntPtr reserved, IntPtr encoded, ref int encodedLength, IntPtr error);

    [DllImport("crypt32.dll", EntryPoint = "CertOpenStore", CharSet = CharSet.Auto)]
    internal static extern IntPtr CertOpenStore(int storeProvider, int encodingType, IntPtr hCryptProv, int flags, string para);

    [DllImport("crypt32.dll", EntryPoint = "PFXImportCertStore", CharSet = CharSet.Auto)]
    internal unsafe static extern IntPtr PFXImportCertStore(CRYPT_BLOB* pfx, string password, uint flags);

    [DllImport("crypt32.dll", EntryPoint = "PFXExportCertStoreEx", CharSet = CharSet.Auto)]
    internal unsafe static extern bool PFXExportCertStoreEx(IntPtr hStore, void* pfx, string password, void* reserved, uint flags);

    [DllImport("crypt32.dll", EntryPoint = "CertVerifyCertificateChainPolicy")]
    internal unsafe static extern bool CertVerifyCertificateChainPolicy(void* policyOid, void* chainContext, void* policyPara, void* policyStatus);

    /// <summary>
    /// Two overloads bind the same export, one taking a raw handle and one taking a typed context
    /// pointer.
    /// </summary>
    [DllImport("crypt32.dll", EntryPoint = "CertDeleteCertificateFromStore")]
    internal static extern bool CertDeleteCertificateFromStore(IntPtr certContext);

    [DllImport("crypt32.dll", EntryPoint = "CertDeleteCertificateFromStore")]
    internal unsafe static extern bool CertDeleteCertificateFromStore(CERT_CONTEXT* certContext);

    [DllImport("crypt32.dll", EntryPoint = "CertGetCertificateChain")]
    internal unsafe static extern int CertGetCertificateChain(IntPtr hChainEngine, CERT_CONTEXT* certContext, IntPtr time, void* additionalStore, void* chainPara, int flags, IntPtr reserved, ref ChainSummary* chainContext);

    [DllImport("crypt32.dll", EntryPoint = "CertFreeCertificateChain")]
    internal static extern void CertFreeCertificateChain(IntPtr chainContext);

    [DllImport("crypt32.dll", EntryPoint = "CertEnumSystemStore")]
    internal static extern bool CertEnumSystemStore(int flags, IntPtr storeLocationPara, IntPtr arg, WinSSL.StoreEnumCallbackDelegate callback);

    [DllImport("crypt32.dll", EntryPoint = "CertGetPublicKeyLength")]
    internal static extern int CertGetPublicKeyLength(int encodingType, IntPtr publicKey);

    [DllImport("crypt32.dll", EntryPoint = "CertCreateCertificateContext")]
    internal static extern IntPtr CertCreateCertificateContext(int encodingType, byte[] encoded, int encodedLength);

    /// <summary>
    /// Two overloads of the same export read the property into either an untyped buffer or a
    /// LargeBuffer.
    /// </summary>
    [DllImport("crypt32.dll", EntryPoint = "CertGetCertificateContextProperty")]
    internal unsafe static extern bool CertGetCertificateContextProperty(CERT_CONTEXT* certContext, int propertyId, IntPtr data, ref int dataLength);

    [DllImport("crypt32.dll", EntryPoint = "CertGetCertificateContextProperty")]
    internal unsafe static extern bool CertGetCertificateContextProperty(CERT_CONTEXT* certContext, int propertyId, LargeBuffer* data, ref int dataLength);

    [DllImport("crypt32.dll", EntryPoint = "CryptAcquireCertificatePrivateKey")]
    internal unsafe static extern bool CryptAcquireCertificatePrivateKey(CERT_CONTEXT* certContext, int flags, void* reserved, ref IntPtr hCryptProv, ref int keySpec, ref bool callerFreeProv);

    [DllImport("crypt32.dll", EntryPoint = "CryptExportPublicKeyInfo")]
    internal unsafe static extern bool CryptExportPublicKeyInfo(IntPtr hCryptProv, int keySpec, int encodingType, CERT_PUBLIC_KEY_INFO* info, ref int infoLength);

    /// <summary>
    /// Passing null for encryptedBlob makes the call report only the needed length through
    /// encryptedBlobLength, and EncryptData relies on that for its first call.
    /// </summary>
    [DllImport("crypt32.dll", EntryPoint = "CryptEncryptMessage")]
    internal unsafe static extern bool CryptEncryptMessage(void* encryptPara, int recipientCount, CERT_CONTEXT** recipientCerts, byte* toBeEncrypted, int toBeEncryptedLength, byte* encryptedBlob, int* encryptedBlobLength);

    [DllImport("crypt32.dll", EntryPoint = "CryptDecryptMessage")]
    internal unsafe static extern bool CryptDecryptMessage(void* decryptPara, byte* encryptedBlob, int encryptedBlobLength, byte* decrypted, int* decryptedLength, int** exchangeCert);

    [DllImport("crypt32.dll", EntryPoint = "CryptSignMessage")]
    internal unsafe static extern bool CryptSignMessage(void* signPara, bool detachedSignature, int toBeSignedCount, byte** toBeSigned, int* toBeSignedLengths, byte* signedBlob, int* signedBlobLength);

    [DllImport("crypt32.dll", EntryPoint = "CryptSignAndEncodeCertificate")]
    internal unsafe static extern bool CryptSignAndEncodeCertificate(IntPtr hCryptProv, int keySpec, int encodingType, int structType, void* structInfo, CRYPT_ALGORITHM_IDENTIFIER* signatureAlgorithm, IntPtr reserved, byte* encoded, ref int encodedLength);

    [DllImport("crypt32.dll", EntryPoint = "CryptDecodeObject")]
    internal static extern bool CryptDecodeObject(int encodingType, int structType, byte[] encoded, int encodedLength, int flags, byte[] structInfo, ref int structInfoLength);

    [DllImport("crypt32.dll", EntryPoint = "CryptFindOIDInfo")]
    internal unsafe static extern StringBuffer* CryptFindOIDInfo(uint keyType, byte[] key, int groupId);

    [DllImport("crypt32.dll", EntryPoint = "CertAddEncodedCertificateToStore")]
    internal unsafe static extern bool CertAddEncodedCertificateToStore(IntPtr hCertStore, int encodingType, byte* certEncoded, int certEncodedLength, int addDisposition, ref CERT_CONTEXT* storeContext);

    [DllImport("crypt32.dll", EntryPoint = "CertAddCertificateContextToStore", SetLastError = true)]
    internal unsafe static extern bool CertAddCertificateContextToStore(IntPtr hCertStore, CERT_CONTEXT* certContext, int addDisposition, CERT_CONTEXT** storeContext);

    [DllImport("crypt32.dll", EntryPoint = "CryptVerifyMessageSignature")]
    internal unsafe static extern bool CryptVerifyMessageSignature(ref CRYPT_VERIFY_MESSAGE_PARA verifyPara, uint signerIndex, void* signedBlob, int signedBlobLength, byte* decoded, int* decodedLength, CERT_CONTEXT** signerCert);

    [DllImport("crypt32.dll", EntryPoint = "CryptVerifyDetachedMessageSignature")]
    internal unsafe static extern bool CryptVerifyDetachedMessageSignature(ref CRYPT_VERIFY_MESSAGE_PARA verifyPara, uint signerIndex, byte* detachedSignBlob, int detachedSignBlobLength, uint toBeSignedCount, byte** toBeSigned, int* toBeSignedLengths, CERT_CONTEXT** signerCert);

    [DllImport("crypt32.dll", EntryPoint = "CertSetCertificateContextProperty")]
    internal unsafe static extern bool CertSetCertificateContextProperty(CERT_CONTEXT* certContext, int propertyId, int flags, void* data);

    [DllImport("advapi32.dll", EntryPoint = "CryptCreateHash")]
    internal static extern bool CryptCreateHash(IntPtr hProv, int algorithmId, IntPtr hKey, uint flags, ref IntPtr hHash);

    [DllImport("advapi32.dll", EntryPoint = "CryptHashData")]
    internal unsafe static extern bool CryptHashData(IntPtr hHash, byte* data, int dataLength, uint flags);

    [DllImport("advapi32.dll", EntryPoint = "CryptSignHash")]
    internal unsafe static extern bool CryptSignHash(IntPtr hHash, int keySpec, IntPtr description, uint flags, byte* signature, ref int signatureLength);

    [DllImport("advapi32.dll", EntryPoint = "CryptDestroyHash")]
    internal static extern bool CryptDestroyHash(IntPtr hHash);

    /// <summary>
    /// Looks up OID information and returns its ANSI name, or an empty string when the lookup
    /// returns null.
    /// </summary>
    internal unsafe static string GetOidName(uint keyType, byte[] key, int groupId) {
      StringBuffer* ptr = CryptFindOIDInfo(keyType, key, groupId);
      return ((IntPtr)(void*)ptr != IntPtr.Zero) ? new string(ptr->AnsiChars) : "";
    }

    /// <summary>
    /// A plain mutable holder of five handle fields and an active flag, with no behaviour of its
    /// own.
    /// </summary>
    internal sealed class HandleBundle {
      internal BigNumber PrimaryHandle;

      internal BigNumber AcnHandle;

      internal BigNumber SecondaryHandle;

      internal BigNumber ContextHandle;

      internal BigNumber ReferenceHandle;

      internal bool IsActive;
    }
  }

  internal sealed class CertBlobHolder {
    /// <summary>
    /// Auto layout lets the runtime reorder these fields, so this struct cannot be marshaled to
    /// native code as a fixed layout.
    /// </summary>
    [StructLayout(LayoutKind.Auto)]
    internal struct SecurityHandlePair {
      internal Connection FirstHandle;

      internal Connection SecondHandle;

      internal int Length;
    }

    /// <summary>
    /// Starts as a zero-length blob with a null data pointer, and nothing in this class changes it
    /// afterwards.
    /// </summary>
    private CRYPT_BLOB blob;

    private BinaryPayload.PayloadBuffer payload;

    /// <summary>
    /// Sets up an empty payload array and an empty blob before any call to GetBlob.
    /// </summary>
    internal CertBlobHolder() {
      payload = new BinaryPayload.PayloadBuffer();
      payload.Data = new byte[0];
      blob = default(CRYPT_BLOB);
      blob.pbData = IntPtr.Zero;
      blob.cbData = 0;
    }

    /// <summary>
    /// CRYPT_BLOB is a struct, so callers get a copy and cannot change the held blob through it.
    /// </summary>
    internal CRYPT_BLOB GetBlob() {
      return blob;
    }
  }

  /// <summary>
  /// Describes a native record by byte offsets. Size hands TotalSize to StructBase through the
  /// override.
  /// </summary>
  [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
  internal sealed class ContextStructLayout : StructBase {
    /// <summary>
    /// Field offsets for a native struct, built up cumulatively. Each offset depends on the one
    /// before it, so the order of these static initialisers must not change. The two text fields
    /// are 257 and 129 characters, scaled by CHAR_WIDTH. For example, with 1-byte characters
    /// StatusOffset is 4 + 257 = 261, and TotalSize is 261 + 129 + 2 + 2 + PTR_SIZE.
    /// </summary>
    private static int VersionOffset;

    private static int HighVersionOffset = VersionOffset + 2;

    private static int DescriptionOffset = HighVersionOffset + 2;

    private static int StatusOffset = DescriptionOffset + CHAR_WIDTH * 257;

    /// <summary>
    /// With 2-byte characters and 8-byte pointers: StatusOffset is 4 + 514 = 518, MaxSocketsOffset
    /// is 518 + 258 = 776, MaxDatagramOffset is 778, VendorInfoOffset is 780 and TotalSize is 788.
    /// </summary>
    private static int MaxSocketsOffset = StatusOffset + CHAR_WIDTH * 129;

    private static int MaxDatagramOffset = MaxSocketsOffset + 2;

    private static int VendorInfoOffset = MaxDatagramOffset + 2;

    private static int TotalSize = VendorInfoOffset + PTR_SIZE;

    protected override int Size {
      get {
        return TotalSize;
      }
    }

    public ContextStructLayout() {
    }
  }
}
