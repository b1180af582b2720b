/*
 * Declares Windows native entry points for security contexts, CryptoAPI keys and hashes, and
 * certificate stores and messages, plus a few managed wrappers around them. Many functions are
 * declared more than once, once per library, with matching signatures, so a caller can use
 * whichever library is present. GetOidName and SetContextPropertyFromChars each wrap one crypt32
 * call. GetOidName turns a failed OID lookup into an empty string, and SetContextPropertyFromChars
 * pins a char array for the length of one property call. CertSubjectBlob owns a pinned byte array
 * and a CRYPT_BLOB that points at it, and fills them in the two-call CertStrToName pattern: ask
 * for the size, allocate and pin, then encode.
 */
using System;
using System.Runtime.InteropServices;
using nsoftware.Sys.Internal.Public;

namespace FormulaEngine {
	/// <summary>
	/// All members declared here are static, so the instance constructor sets nothing.
	/// </summary>
	internal sealed class NativeSecurityMethods : SecurityBase {
		/// <summary>
		/// The three declarations differ only in library and managed name. An import is bound when
		/// it is first called, not when this class loads, so a library that is absent only causes
		/// DllNotFoundException if its declaration is actually called.
		/// </summary>
		[DllImport("security.dll", EntryPoint="DeleteSecurityContext")]
		internal static extern int DeleteSecurityContext(SecHandle context);
		[DllImport("secur32.dll", EntryPoint="DeleteSecurityContext")]
		internal static extern int DeleteSecurityContextSecur32(SecHandle context);
		[DllImport("schannel.dll", EntryPoint="DeleteSecurityContext")]
		internal static extern int DeleteSecurityContextSchannel(SecHandle context);
		/// <summary>
		/// The decrypt entry is DecryptMessage in security.dll but UnsealMessage in secur32.dll and
		/// schannel.dll, with the same arguments. The message is an untyped pointer that the caller
		/// must keep fixed for the whole call, and the quality-of-protection result is written
		/// through the int pointer.
		/// </summary>
		[DllImport("security.dll", EntryPoint="DecryptMessage")]
		internal static unsafe extern int DecryptMessage(SecHandle context, void* message, uint sequenceNumber, int* qualityOfProtection);
		[DllImport("secur32.dll", EntryPoint="UnsealMessage")]
		internal static unsafe extern int UnsealMessage(SecHandle context, void* message, uint sequenceNumber, int* qualityOfProtection);
		[DllImport("schannel.dll", EntryPoint="UnsealMessage")]
		internal static unsafe extern int UnsealMessageSchannel(SecHandle context, void* message, uint sequenceNumber, int* qualityOfProtection);
		/// <summary>
		/// Encryption follows the same split, EncryptMessage versus SealMessage. Here quality of
		/// protection is an input value placed before the message, not an output pointer.
		/// </summary>
		[DllImport("security.dll", EntryPoint="EncryptMessage")]
		internal static unsafe extern int EncryptMessage(SecHandle context, uint qualityOfProtection, void* message, uint sequenceNumber);
		[DllImport("secur32.dll", EntryPoint="SealMessage")]
		internal static unsafe extern int SealMessage(SecHandle context, uint qualityOfProtection, void* message, uint sequenceNumber);
		[DllImport("schannel.dll", EntryPoint="SealMessage")]
		internal static unsafe extern int SealMessageSchannel(SecHandle context, uint qualityOfProtection, void* message, uint sequenceNumber);
		/// <summary>
		/// The buffer descriptor is passed by ref, so the native side gets the address of the
		/// caller's SecBufferDesc for the call.
		/// </summary>
		[DllImport("security.dll", EntryPoint="ApplyControlToken")]
		internal static extern int ApplyControlToken(SecHandle context, ref SecBufferDesc input);
		[DllImport("secur32.dll", EntryPoint="ApplyControlToken")]
		internal static extern int ApplyControlTokenSecur32(SecHandle context, ref SecBufferDesc input);
		[DllImport("schannel.dll", EntryPoint="ApplyControlToken")]
		internal static extern int ApplyControlTokenSchannel(SecHandle context, ref SecBufferDesc input);
		/// <summary>
		/// Each CryptoAPI function from here to CryptImportKey comes in an advapi32.dll form and a
		/// coredll.dll form with identical signatures. CharSet.Auto marshals strings as Unicode on
		/// NT-based systems and ANSI elsewhere, and lets the runtime try the A or W suffixed export
		/// when the plain name is not exported.
		/// </summary>
		[DllImport("advapi32.dll", EntryPoint="CryptAcquireContext", CharSet=CharSet.Auto)]
		internal static extern bool CryptAcquireContext(ref IntPtr provider, string container, string providerName, uint providerType, uint flags);
		[DllImport("coredll.dll", EntryPoint="CryptAcquireContext", CharSet=CharSet.Auto)]
		internal static extern bool CryptAcquireContextCoreDll(ref IntPtr provider, string container, string providerName, uint providerType, uint flags);
		[DllImport("advapi32.dll", EntryPoint="CryptReleaseContext", CharSet=CharSet.Auto)]
		internal static extern bool CryptReleaseContext(IntPtr provider, uint flags);
		[DllImport("coredll.dll", EntryPoint="CryptReleaseContext", CharSet=CharSet.Auto)]
		internal static extern bool CryptReleaseContextCoreDll(IntPtr provider, uint flags);
		[DllImport("advapi32.dll", EntryPoint="CryptGenKey")]
		internal static extern bool CryptGenKey(IntPtr provider, int algorithmId, uint flags, ref IntPtr key);
		[DllImport("coredll.dll", EntryPoint="CryptGenKey")]
		internal static extern bool CryptGenKeyCoreDll(IntPtr provider, int algorithmId, uint flags, ref IntPtr key);
		[DllImport("advapi32.dll", EntryPoint="CryptDestroyKey")]
		internal static extern bool CryptDestroyKey(IntPtr key);
		[DllImport("coredll.dll", EntryPoint="CryptDestroyKey")]
		internal static extern bool CryptDestroyKeyCoreDll(IntPtr key);
		/// <summary>
		/// These getters use the CryptoAPI size protocol: pass a null array to learn the needed
		/// length in dataLength, then call again with an array of that size. dataLength is updated
		/// through ref on each call.
		/// </summary>
		[DllImport("advapi32.dll", EntryPoint="CryptGetProvParam")]
		internal static extern bool CryptGetProvParam(IntPtr provider, uint parameter, byte[] data, ref int dataLength, uint flags);
		[DllImport("coredll.dll", EntryPoint="CryptGetProvParam")]
		internal static extern bool CryptGetProvParamCoreDll(IntPtr provider, uint parameter, byte[] data, ref int dataLength, uint flags);
		[DllImport("advapi32.dll", EntryPoint="CryptGetKeyParam")]
		internal static extern bool CryptGetKeyParam(IntPtr key, uint parameter, byte[] data, ref int dataLength, uint flags);
		[DllImport("coredll.dll", EntryPoint="CryptGetKeyParam")]
		internal static extern bool CryptGetKeyParamCoreDll(IntPtr key, uint parameter, byte[] data, ref int dataLength, uint flags);
		[DllImport("advapi32.dll", EntryPoint="CryptGetUserKey")]
		internal static extern bool CryptGetUserKey(IntPtr provider, int keySpec, ref IntPtr key);
		[DllImport("coredll.dll", EntryPoint="CryptGetUserKey")]
		internal static extern bool CryptGetUserKeyCoreDll(IntPtr provider, int keySpec, ref IntPtr key);
		[DllImport("advapi32.dll", EntryPoint="CryptExportKey")]
		internal static extern bool CryptExportKey(IntPtr key, IntPtr exportKey, int blobType, int flags, byte[] data, ref int dataLength);
		[DllImport("coredll.dll", EntryPoint="CryptExportKey")]
		internal static extern bool CryptExportKeyCoreDll(IntPtr key, IntPtr exportKey, int blobType, int flags, byte[] data, ref int dataLength);
		/// <summary>
		/// The new key handle comes back through the ref key argument and is later released with
		/// CryptDestroyKey.
		/// </summary>
		[DllImport("advapi32.dll", EntryPoint="CryptImportKey")]
		internal static extern bool CryptImportKey(IntPtr provider, byte[] data, int dataLength, IntPtr publicKey, uint flags, ref IntPtr key);
		[DllImport("coredll.dll", EntryPoint="CryptImportKey")]
		internal static extern bool CryptImportKeyCoreDll(IntPtr provider, byte[] data, int dataLength, IntPtr publicKey, uint flags, ref IntPtr key);
		/// <summary>
		/// Certificate functions bind only to crypt32.dll. A context returned by
		/// CertDuplicateCertificateContext holds its own reference, which is released with
		/// CertFreeCertificateContext.
		/// </summary>
		[DllImport("crypt32.dll", EntryPoint="CertDuplicateCertificateContext")]
		internal static unsafe extern CERT_CONTEXT* CertDuplicateCertificateContext(CERT_CONTEXT* certContext);
		[DllImport("crypt32.dll", EntryPoint="CertFreeCertificateContext")]
		internal static unsafe extern int CertFreeCertificateContext(CERT_CONTEXT* certContext);
		/// <summary>
		/// SetLastError is set only here and on CertAddCertificateContextToStore, so
		/// Marshal.GetLastWin32Error reports a code only after one of these two calls.
		/// </summary>
		[DllImport("crypt32.dll", EntryPoint="CertCloseStore", SetLastError=true)]
		internal static extern bool CertCloseStore(IntPtr store, int flags);
		[DllImport("crypt32.dll", EntryPoint="CertNameToStr", CharSet=CharSet.Auto)]
		internal static unsafe extern int CertNameToStr(int encodingType, ref CRYPT_BLOB name, uint stringType, char* buffer, int bufferLength);
		/// <summary>
		/// Passing the previous result as previousContext continues a search, and the native
		/// function releases that previous context itself.
		/// </summary>
		[DllImport("crypt32.dll", EntryPoint="CertFindCertificateInStore")]
		internal static unsafe extern CERT_CONTEXT* CertFindCertificateInStore(IntPtr store, int encodingType, int findFlags, int findType, IntPtr findParameter, CERT_CONTEXT* previousContext);
		/// <summary>
		/// CertSubjectBlob.EncodeSubject calls this twice. The first call passes IntPtr.Zero as
		/// encoded to learn the size, and the second passes a pinned buffer of that size.
		/// </summary>
		[DllImport("crypt32.dll", EntryPoint="CertStrToName", CharSet=CharSet.Auto)]
		internal static extern bool CertStrToName(int encodingType, string name, int stringType, IntPtr reserved, IntPtr encoded, ref int encodedLength, IntPtr error);
		[DllImport("crypt32.dll", EntryPoint="CertOpenStore", CharSet=CharSet.Auto)]
		internal static extern IntPtr CertOpenStore(int storeProvider, int encodingType, IntPtr cryptProvider, int flags, string parameter);
		[DllImport("crypt32.dll", EntryPoint="PFXImportCertStore", CharSet=CharSet.Auto)]
		internal static unsafe extern IntPtr PFXImportCertStore(CRYPT_BLOB* pfx, string password, uint flags);
		[DllImport("crypt32.dll", EntryPoint="PFXExportCertStoreEx", CharSet=CharSet.Auto)]
		internal static unsafe extern bool PFXExportCertStoreEx(IntPtr store, void* pfx, string password, void* reserved, uint flags);
		[DllImport("crypt32.dll", EntryPoint="CertVerifyCertificateChainPolicy")]
		internal static unsafe extern bool CertVerifyCertificateChainPolicy(void* policyOid, void* chainContext, void* policyParameter, void* policyStatus);
		/// <summary>
		/// One export is declared twice, taking a raw IntPtr or a typed CERT_CONTEXT pointer, so
		/// code holding either form can call it without a cast.
		/// </summary>
		[DllImport("crypt32.dll", EntryPoint="CertDeleteCertificateFromStore")]
		internal static extern bool CertDeleteCertificateFromStore(IntPtr certContext);
		[DllImport("crypt32.dll", EntryPoint="CertDeleteCertificateFromStore")]
		internal static unsafe extern bool CertDeleteCertificateFromStoreByContext(CERT_CONTEXT* certContext);
		/// <summary>
		/// The chain comes back through the ref pointer. CertFreeCertificateChain is declared with
		/// an IntPtr, so that pointer needs a cast before it is freed.
		/// </summary>
		[DllImport("crypt32.dll", EntryPoint="CertGetCertificateChain")]
		internal static unsafe extern int CertGetCertificateChain(IntPtr chainEngine, CERT_CONTEXT* certContext, IntPtr time, void* additionalStore, void* chainParameter, int flags, IntPtr reserved, ref CertChainHandle* chainContext);
		[DllImport("crypt32.dll", EntryPoint="CertFreeCertificateChain")]
		internal static extern void CertFreeCertificateChain(IntPtr chainContext);
		[DllImport("crypt32.dll", EntryPoint="CertEnumSystemStore")]
		internal static extern bool CertEnumSystemStore(int flags, IntPtr storeLocation, IntPtr argument, WinSSL.StoreEnumCallbackDelegate callback);
		[DllImport("crypt32.dll", EntryPoint="CertGetPublicKeyLength")]
		internal static extern int CertGetPublicKeyLength(int encodingType, IntPtr publicKey);
		[DllImport("crypt32.dll", EntryPoint="CertCreateCertificateContext")]
		internal static extern IntPtr CertCreateCertificateContext(int encodingType, byte[] encoded, int encodedLength);
		/// <summary>
		/// One export has two managed signatures. The IntPtr form suits size queries and raw
		/// buffers, and the CertPropertyBuffer form reads straight into that struct.
		/// </summary>
		[DllImport("crypt32.dll", EntryPoint="CertGetCertificateContextProperty")]
		internal static unsafe extern bool CertGetCertificateContextProperty(CERT_CONTEXT* certContext, int propertyId, IntPtr data, ref int dataLength);
		[DllImport("crypt32.dll", EntryPoint="CertGetCertificateContextProperty")]
		internal static unsafe extern bool CertGetCertificateContextPropertyBuffer(CERT_CONTEXT* certContext, int propertyId, CertPropertyBuffer* data, ref int dataLength);
		[DllImport("crypt32.dll", EntryPoint="CryptAcquireCertificatePrivateKey")]
		internal static unsafe extern bool CryptAcquireCertificatePrivateKey(CERT_CONTEXT* certContext, int flags, void* reserved, ref IntPtr provider, ref int keySpec, ref bool callerFreeProvider);
		[DllImport("crypt32.dll", EntryPoint="CryptExportPublicKeyInfo")]
		internal static unsafe extern bool CryptExportPublicKeyInfo(IntPtr provider, int keySpec, int encodingType, CERT_PUBLIC_KEY_INFO* publicKeyInfo, ref int infoLength);
		/// <summary>
		/// The message functions take raw pointers for data and lengths. Each int* length is
		/// in-out: it holds the buffer size on entry and the bytes written on return.
		/// </summary>
		[DllImport("crypt32.dll", EntryPoint="CryptEncryptMessage")]
		internal static unsafe extern bool CryptEncryptMessage(void* encryptParameter, int recipientCount, CERT_CONTEXT** recipients, byte* toBeEncrypted, int toBeEncryptedLength, byte* encrypted, int* encryptedLength);
		[DllImport("crypt32.dll", EntryPoint="CryptDecryptMessage")]
		internal static unsafe extern bool CryptDecryptMessage(void* decryptParameter, byte* encrypted, int encryptedLength, byte* decrypted, int* decryptedLength, int** exchangeCertificate);
		[DllImport("crypt32.dll", EntryPoint="CryptSignMessage")]
		internal static unsafe extern bool CryptSignMessage(void* signParameter, bool detachedSignature, int toBeSignedCount, byte** toBeSigned, int* toBeSignedLengths, byte* signed, int* signedLength);
		[DllImport("crypt32.dll", EntryPoint="CryptSignAndEncodeCertificate")]
		internal static unsafe extern bool CryptSignAndEncodeCertificate(IntPtr provider, int keySpec, int encodingType, int structType, void* structInfo, CRYPT_ALGORITHM_IDENTIFIER* signatureAlgorithm, IntPtr reserved, byte* encoded, ref int encodedLength);
		[DllImport("crypt32.dll", EntryPoint="CryptDecodeObject")]
		internal static extern bool CryptDecodeObject(int encodingType, int structType, byte[] encoded, int encodedLength, int flags, byte[] structInfo, ref int structInfoLength);
		/// <summary>
		/// The returned OidInfo points into memory held by crypt32. GetOidName reads it in place
		/// and never frees it.
		/// </summary>
		[DllImport("crypt32.dll", EntryPoint="CryptFindOIDInfo")]
		internal static unsafe extern OidInfo* CryptFindOIDInfo(uint keyType, byte[] key, int groupId);
		[DllImport("crypt32.dll", EntryPoint="CertAddEncodedCertificateToStore")]
		internal static unsafe extern bool CertAddEncodedCertificateToStore(IntPtr store, int encodingType, byte* encoded, int encodedLength, int addDisposition, ref CERT_CONTEXT* certContext);
		[DllImport("crypt32.dll", EntryPoint="CertAddCertificateContextToStore", SetLastError=true)]
		internal static unsafe extern bool CertAddCertificateContextToStore(IntPtr store, CERT_CONTEXT* certContext, int addDisposition, CERT_CONTEXT** storeContext);
		[DllImport("crypt32.dll", EntryPoint="CryptVerifyMessageSignature")]
		internal static unsafe extern bool CryptVerifyMessageSignature(ref CRYPT_VERIFY_MESSAGE_PARA verifyParameter, uint signerIndex, void* signed, int signedLength, byte* decoded, int* decodedLength, CERT_CONTEXT** signerCertificate);
		[DllImport("crypt32.dll", EntryPoint="CryptVerifyDetachedMessageSignature")]
		internal static unsafe extern bool CryptVerifyDetachedMessageSignature(ref CRYPT_VERIFY_MESSAGE_PARA verifyParameter, uint signerIndex, byte* detachedSignature, int signatureLength, uint toBeSignedCount, byte** toBeSigned, int* toBeSignedLengths, CERT_CONTEXT** signerCertificate);
		[DllImport("crypt32.dll", EntryPoint="CertSetCertificateContextProperty")]
		internal static unsafe extern bool CertSetCertificateContextProperty(CERT_CONTEXT* certContext, int propertyId, int flags, void* data);
		/// <summary>
		/// Hash functions bind only to advapi32.dll, with no coredll.dll form.
		/// </summary>
		[DllImport("advapi32.dll", EntryPoint="CryptCreateHash")]
		internal static extern bool CryptCreateHash(IntPtr provider, int algorithmId, IntPtr key, uint flags, ref IntPtr hash);
		[DllImport("advapi32.dll", EntryPoint="CryptHashData")]
		internal static unsafe extern bool CryptHashData(IntPtr hash, byte* data, int dataLength, uint flags);
		[DllImport("advapi32.dll", EntryPoint="CryptSignHash")]
		internal static unsafe extern bool CryptSignHash(IntPtr hash, int keySpec, IntPtr description, uint flags, byte* signature, ref int signatureLength);
		[DllImport("advapi32.dll", EntryPoint="CryptDestroyHash")]
		internal static extern bool CryptDestroyHash(IntPtr hash);
		/// <summary>
		/// Looks the key up with CryptFindOIDInfo and builds the result from the dle member of the
		/// returned struct. A null pointer gives an empty string, so a missing OID and one with an
		/// empty name look the same to the caller.
		/// </summary>
		internal static unsafe string GetOidName(uint keyType, byte[] key, int groupId) {
			OidInfo* info = CryptFindOIDInfo(keyType, key, groupId);
			bool notFound = info == null;
			string name;
			if (!notFound) {
				name = new string((*info).dle);
			} else {
				name = "";
			}
			return name;
		}
		/// <summary>
		/// Fills a stack CertPropertyBuffer with M null, w 1, and the given providerType and
		/// keySpec, then sets property 2 with flags 0. U points into containerName only while the
		/// fixed block pins it, so the native call must stay inside the block, or U could point at
		/// a moved array. certContext is reinterpreted as a CERT_CONTEXT pointer, so it must be a
		/// live context.
		/// </summary>
		internal static unsafe bool SetContextPropertyFromChars(IntPtr certContext, uint providerType, uint keySpec, char[] containerName) {
			CertPropertyBuffer buffer = default(CertPropertyBuffer);
			buffer.M = null;
			buffer.dkr = providerType;
			buffer.w = 1u;
			buffer.dks = keySpec;
			bool result;
			fixed (char* chars = containerName) {
				buffer.U = chars;
				result = CertSetCertificateContextProperty((CERT_CONTEXT*)certContext.ToPointer(), 2, 0, (void*)(&buffer));
			}
			return result;
		}
		public NativeSecurityMethods() {
		}
	}
	/// <summary>
	/// Owns buffer, the pinned GCHandle on it, and blob, whose pbData points into the pinned array.
	/// The three change together through PinBuffer; otherwise pbData could point at an array the
	/// collector may move or reclaim.
	/// </summary>
	internal sealed class CertSubjectBlob {
		private CRYPT_BLOB blob;
		private byte[] buffer;
		private GCHandle handle;
		/// <summary>
		/// Starts with an empty, unpinned array, so GetBlob yields a zero pointer and zero length
		/// until AllocateBuffer or EncodeSubject runs.
		/// </summary>
		internal CertSubjectBlob() {
			this.buffer = new byte[0];
			this.blob = default(CRYPT_BLOB);
			this.blob.pbData = IntPtr.Zero;
			this.blob.cbData = 0;
		}
		/// <summary>
		/// pbData takes the address of the array, which stays pinned until the array is
		/// replaced or this object is finalized.
		/// </summary>
		internal unsafe void AllocateBuffer(int size) {
			this.buffer = new byte[size];
			this.PinBuffer();
			this.blob.cbData = size;
		}
		/// <summary>
		/// Releases any earlier pin before pinning the current array, so at most one pin is held
		/// and the old array can be collected. It updates pbData but not cbData; each caller sets
		/// the length itself.
		/// </summary>
		private void PinBuffer() {
			if (this.handle.IsAllocated) {
				this.handle.Free();
			}
			this.handle = GCHandle.Alloc(this.buffer, GCHandleType.Pinned);
			this.blob.pbData = this.handle.AddrOfPinnedObject();
		}
		/// <summary>
		/// Frees the pin when the object is collected, since this is the only place the last pin is
		/// released.
		/// </summary>
		~CertSubjectBlob() {
			if (this.handle.IsAllocated) {
				this.handle.Free();
			}
		}
		/// <summary>
		/// Returns a copy of the blob struct carrying the same pbData address. That address stays
		/// valid only while this object is alive and its buffer has not been replaced by a later
		/// AllocateBuffer or EncodeSubject.
		/// </summary>
		internal CRYPT_BLOB GetBlob() {
			CRYPT_BLOB result = this.blob;
			return result;
		}
		/// <summary>
		/// Encodes subject in two passes. The first CertStrToName call has no output buffer and
		/// only writes the needed size into blob.cbData. The array is then allocated at that size
		/// and pinned, and the second call writes the encoding and sets cbData to the bytes used.
		/// Either failure zeroes cbData and throws NSSystemException.
		/// </summary>
		internal unsafe void EncodeSubject(string subject) {
			// Clearing pbData first means that if the sizing call fails, GetBlob returns a null
			// pointer and zero length, not the previous buffer.
			this.blob.pbData = IntPtr.Zero;
			this.blob.cbData = 0;
			bool flag = NativeSecurityMethods.CertStrToName(65537, subject, 3, IntPtr.Zero, IntPtr.Zero, ref this.blob.cbData, IntPtr.Zero);
			if (!flag) {
				this.blob.cbData = 0;
				throw new NSSystemException("Can't encode certificate subject.");
			}
			this.buffer = new byte[this.blob.cbData];
			this.PinBuffer();
			flag = NativeSecurityMethods.CertStrToName(65537, subject, 3, IntPtr.Zero, this.blob.pbData, ref this.blob.cbData, IntPtr.Zero);
			if (!flag) {
				this.blob.cbData = 0;
				throw new NSSystemException("Can't encode certificate subject.");
			}
		}
	}
}
