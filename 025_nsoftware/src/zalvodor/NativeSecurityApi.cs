/*
 * Declares P/Invoke bindings to SSPI message and context functions, CryptoAPI key and hash
 * functions, and crypt32 certificate, store, chain and message functions, plus a few managed
 * wrappers. Several exports are bound more than once under distinct method names, either once per
 * library (security.dll, secur32.dll and schannel.dll; advapi32.dll and coredll.dll) or with a
 * different parameter type for the same entry point. Constants name the flag bits and codes handed
 * to these calls. The wrappers either turn native results into managed values or build a native
 * struct from managed data before the call.
 */
namespace zalvodor {
	using System;
	using System.Collections;
	using System.Security.Principal;
	using System.Runtime.InteropServices;
	using System.Runtime.CompilerServices;
	using System.Security;
	using System.Security.Cryptography;
	using nsoftware.Sys.Internal.Public;
	using static nsoftware.Sys.Internal.Public.WinSSL;
	
	internal sealed class NativeSecurityApi : SecurityBase
	{
		/// <summary>
		/// These are powers of two from 2 to 64, so the requirement flags can be combined with
		/// bitwise OR; for example, MutualAuthFlag | ConfidentialityFlag is 18.
		/// </summary>
		internal const int MutualAuthFlag = 2;
		
		internal const int ReplayDetectFlag = 4;
		
		internal const int SequenceDetectFlag = 8;
		
		internal const int ConfidentialityFlag = 16;
		
		internal const int UseSessionKeyFlag = 32;
		
		internal const int AllocateMemoryFlag = 64;
		
		internal const int DataRepresentationFlag = 4;
		
		internal const int ControlTokenOne = 1;
		
		internal const int ControlTokenTwo = 2;
		
		internal const int ControlTokenThree = 3;
		
		internal const uint CryptKeyLengthFlag = 4U;
		
		internal const uint VerifyContextFlag = 536870912U;
		
		internal const int ProtocolCodeEighty = 80;
		
		internal const int ProtocolCodeEightyOne = 81;
		
		internal const int ProtocolCodeEightyTwo = 82;
		
		internal const int ProtocolCodeEightyThree = 83;
		
		internal const int ProtocolCodeEightyFour = 84;
		
		internal const int ProtocolCodeEightyNine = 89;
		
		internal const int ProtocolCodeNinety = 90;
		
		/// <summary>
		/// The extern names differ only so that the same export from each of three libraries can be
		/// declared side by side; each returns an SSPI status code.
		/// </summary>
		[DllImport("security.dll", EntryPoint = "DeleteSecurityContext")]
		internal static extern int DeleteSecurityContext(SecHandle p0);
		
		[DllImport("secur32.dll", EntryPoint = "DeleteSecurityContext")]
		internal static extern int DeleteSecurityContextSecur32(SecHandle p0);
		
		[DllImport("schannel.dll", EntryPoint = "DeleteSecurityContext")]
		internal static extern int DeleteSecurityContextSchannel(SecHandle p0);
		
		/// <summary>
		/// Arguments follow the SSPI order: context handle, message buffer descriptor, sequence
		/// number, and a pointer that receives quality-of-protection flags.
		/// </summary>
		[DllImport("security.dll", EntryPoint = "DecryptMessage")]
		internal static extern unsafe int DecryptMessage(SecHandle p0, void* p1, uint p2, int* p3);
		
		[DllImport("secur32.dll", EntryPoint = "UnsealMessage")]
		internal static extern unsafe int UnsealMessage(SecHandle p0, void* p1, uint p2, int* p3);
		
		[DllImport("schannel.dll", EntryPoint = "UnsealMessage")]
		internal static extern unsafe int UnsealMessageSchannel(SecHandle p0, void* p1, uint p2, int* p3);
		
		/// <summary>
		/// Here the quality-of-protection flags come before the buffer descriptor, the reverse of
		/// the decrypt side, so arguments must not be carried over between the two.
		/// </summary>
		[DllImport("security.dll", EntryPoint = "EncryptMessage")]
		internal static extern unsafe int EncryptMessage(SecHandle p0, uint p1, void* p2, uint p3);
		
		[DllImport("secur32.dll", EntryPoint = "SealMessage")]
		internal static extern unsafe int SealMessage(SecHandle p0, uint p1, void* p2, uint p3);
		
		[DllImport("schannel.dll", EntryPoint = "SealMessage")]
		internal static extern unsafe int SealMessageSchannel(SecHandle p0, uint p1, void* p2, uint p3);
		
		[DllImport("security.dll", EntryPoint = "ApplyControlToken")]
		internal static extern int ApplyControlToken(SecHandle p0, ref SecBufferDesc p1);
		
		[DllImport("secur32.dll", EntryPoint = "ApplyControlToken")]
		internal static extern int ApplyControlTokenSecur32(SecHandle p0, ref SecBufferDesc p1);
		
		[DllImport("schannel.dll", EntryPoint = "ApplyControlToken")]
		internal static extern int ApplyControlTokenSchannel(SecHandle p0, ref SecBufferDesc p1);
		
		/// <summary>
		/// CharSet.Auto binds the Unicode export on Unicode platforms, so container and provider
		/// strings marshal as UTF-16. The coredll.dll variants target Windows CE, where CryptoAPI
		/// lives in that library.
		/// </summary>
		[DllImport("advapi32.dll", EntryPoint = "CryptAcquireContext", CharSet = CharSet.Auto)]
		internal static extern bool CryptAcquireContext(ref IntPtr p0, string p1, string p2, uint p3, uint p4);
		
		[DllImport("coredll.dll", EntryPoint = "CryptAcquireContext", CharSet = CharSet.Auto)]
		internal static extern bool CryptAcquireContextCoredll(ref IntPtr p0, string p1, string p2, uint p3, uint p4);
		
		[DllImport("advapi32.dll", EntryPoint = "CryptReleaseContext", CharSet = CharSet.Auto)]
		internal static extern bool CryptReleaseContext(IntPtr p0, uint p1);
		
		[DllImport("coredll.dll", EntryPoint = "CryptReleaseContext", CharSet = CharSet.Auto)]
		internal static extern bool CryptReleaseContextCoredll(IntPtr p0, uint p1);
		
		/// <summary>
		/// A key handle written to the last argument is released with CryptDestroyKey.
		/// </summary>
		[DllImport("advapi32.dll", EntryPoint = "CryptGenKey")]
		internal static extern bool CryptGenKey(IntPtr p0, int p1, uint p2, ref IntPtr p3);
		
		[DllImport("coredll.dll", EntryPoint = "CryptGenKey")]
		internal static extern bool CryptGenKeyCoredll(IntPtr p0, int p1, uint p2, ref IntPtr p3);
		
		[DllImport("advapi32.dll", EntryPoint = "CryptDestroyKey")]
		internal static extern bool CryptDestroyKey(IntPtr p0);
		
		[DllImport("coredll.dll", EntryPoint = "CryptDestroyKey")]
		internal static extern bool CryptDestroyKeyCoredll(IntPtr p0);
		
		/// <summary>
		/// The ref length is in/out: a call with a null array reports the needed size, and a second
		/// call with an array of that size fills it.
		/// </summary>
		[DllImport("advapi32.dll", EntryPoint = "CryptGetProvParam")]
		internal static extern bool CryptGetProvParam(IntPtr p0, uint p1, byte[] p2, ref int p3, uint p4);
		
		[DllImport("coredll.dll", EntryPoint = "CryptGetProvParam")]
		internal static extern bool CryptGetProvParamCoredll(IntPtr p0, uint p1, byte[] p2, ref int p3, uint p4);
		
		[DllImport("advapi32.dll", EntryPoint = "CryptGetKeyParam")]
		internal static extern bool CryptGetKeyParam(IntPtr p0, uint p1, byte[] p2, ref int p3, uint p4);
		
		[DllImport("coredll.dll", EntryPoint = "CryptGetKeyParam")]
		internal static extern bool CryptGetKeyParamCoredll(IntPtr p0, uint p1, byte[] p2, ref int p3, uint p4);
		
		[DllImport("advapi32.dll", EntryPoint = "CryptGetUserKey")]
		internal static extern bool CryptGetUserKey(IntPtr p0, int p1, ref IntPtr p2);
		
		[DllImport("coredll.dll", EntryPoint = "CryptGetUserKey")]
		internal static extern bool CryptGetUserKeyCoredll(IntPtr p0, int p1, ref IntPtr p2);
		
		/// <summary>
		/// This uses the same two-call size pattern: the last argument carries the buffer length in
		/// and the written length out.
		/// </summary>
		[DllImport("advapi32.dll", EntryPoint = "CryptExportKey")]
		internal static extern bool CryptExportKey(IntPtr p0, IntPtr p1, int p2, int p3, byte[] p4, ref int p5);
		
		[DllImport("coredll.dll", EntryPoint = "CryptExportKey")]
		internal static extern bool CryptExportKeyCoredll(IntPtr p0, IntPtr p1, int p2, int p3, byte[] p4, ref int p5);
		
		[DllImport("advapi32.dll", EntryPoint = "CryptImportKey")]
		internal static extern bool CryptImportKey(IntPtr p0, byte[] p1, int p2, IntPtr p3, uint p4, ref IntPtr p5);
		
		[DllImport("coredll.dll", EntryPoint = "CryptImportKey")]
		internal static extern bool CryptImportKeyCoredll(IntPtr p0, byte[] p1, int p2, IntPtr p3, uint p4, ref IntPtr p5);
		
		/// <summary>
		/// Each duplicated context raises a reference count and needs its own
		/// CertFreeCertificateContext call.
		/// </summary>
		[DllImport("crypt32.dll", EntryPoint = "CertDuplicateCertificateContext")]
		internal static extern unsafe CERT_CONTEXT* CertDuplicateCertificateContext(CERT_CONTEXT* p0);
		
		[DllImport("crypt32.dll", EntryPoint = "CertFreeCertificateContext")]
		internal static extern unsafe int CertFreeCertificateContext(CERT_CONTEXT* p0);
		
		/// <summary>
		/// SetLastError lets Marshal.GetLastWin32Error report why a false result occurred.
		/// </summary>
		[DllImport("crypt32.dll", EntryPoint = "CertCloseStore", SetLastError = true)]
		internal static extern bool CertCloseStore(IntPtr p0, int p1);
		
		/// <summary>
		/// With a null buffer it returns the needed size in characters, including the terminating
		/// null; otherwise it writes at most the given count of characters.
		/// </summary>
		[DllImport("crypt32.dll", EntryPoint = "CertNameToStr", CharSet = CharSet.Auto)]
		internal static extern unsafe int CertNameToStr(int p0, ref CRYPT_BLOB p1, uint p2, char* p3, int p4);
		
		/// <summary>
		/// The last argument is the previous match, which the function frees. A loop therefore
		/// feeds each result back in to reach the next match; null starts the search and a null
		/// return ends it.
		/// </summary>
		[DllImport("crypt32.dll", EntryPoint = "CertFindCertificateInStore")]
		internal static extern unsafe CERT_CONTEXT* CertFindCertificateInStore(IntPtr p0, int p1, int p2, int p3, IntPtr p4, CERT_CONTEXT* p5);
		
		/// <summary>
		/// Encodes the name string into the buffer at the fifth argument, with the ref length
		/// following the size-query convention.
		/// </summary>
		[DllImport("crypt32.dll", EntryPoint = "CertStrToName", CharSet = CharSet.Auto)]
		internal static extern bool CertStrToName(int p0, string p1, int p2, IntPtr p3, IntPtr p4, ref int p5, IntPtr p6);
		
		/// <summary>
		/// Both CertOpenSystemStore bindings use one export; the first parameter is typed IntPtr
		/// here and int in the ByType variant.
		/// </summary>
		[DllImport("crypt32.dll", EntryPoint = "CertOpenSystemStore", CharSet = CharSet.Auto)]
		internal static extern IntPtr CertOpenSystemStore(IntPtr p0, string p1);
		
		[DllImport("crypt32.dll", EntryPoint = "CertOpenStore", CharSet = CharSet.Auto)]
		internal static extern IntPtr CertOpenStore(int p0, int p1, IntPtr p2, int p3, string p4);
		
		[DllImport("crypt32.dll", EntryPoint = "CertOpenSystemStore", CharSet = CharSet.Auto)]
		internal static extern IntPtr CertOpenSystemStoreByType(int p0, string p1);
		
		/// <summary>
		/// Reads the PFX bytes through the blob pointer and decrypts them with the password string;
		/// a zero return means the import failed.
		/// </summary>
		[DllImport("crypt32.dll", EntryPoint = "PFXImportCertStore", CharSet = CharSet.Auto)]
		internal static extern unsafe IntPtr PfxImportCertStore(CRYPT_BLOB* p0, string p1, uint p2);
		
		[DllImport("crypt32.dll", EntryPoint = "PFXExportCertStoreEx", CharSet = CharSet.Auto)]
		internal static extern unsafe bool PfxExportCertStoreEx(IntPtr p0, void* p1, string p2, void* p3, uint p4);
		
		[DllImport("crypt32.dll", EntryPoint = "CertSaveStore")]
		internal static extern unsafe bool CertSaveStore(IntPtr p0, int p1, int p2, int p3, void* p4, int p5);
		
		/// <summary>
		/// A true return only means the check ran; the policy verdict is in the error field of the
		/// status structure passed last.
		/// </summary>
		[DllImport("crypt32.dll", EntryPoint = "CertVerifyCertificateChainPolicy")]
		internal static extern unsafe bool CertVerifyCertificateChainPolicy(void* p0, void* p1, void* p2, void* p3);
		
		/// <summary>
		/// Returns -1 when the time is before the validity period, 1 when it is after, and 0 when
		/// it falls inside; a null time pointer means the current time.
		/// </summary>
		[DllImport("crypt32.dll", EntryPoint = "CertVerifyTimeValidity")]
		internal static extern unsafe int CertVerifyTimeValidity(MYFILETIME* p0, CERT_INFO* p1);
		
		[DllImport("crypt32.dll", EntryPoint = "CertDeleteCertificateFromStore")]
		internal static extern bool CertDeleteCertificateFromStore(IntPtr p0);
		
		[DllImport("crypt32.dll", EntryPoint = "CertDeleteCertificateFromStore")]
		internal static extern unsafe bool CertDeleteCertificateFromStoreByContext(CERT_CONTEXT* p0);
		
		/// <summary>
		/// Returns a nonzero int on success. The chain it writes is released through
		/// CertFreeCertificateChain, whose IntPtr parameter takes that pointer cast.
		/// </summary>
		[DllImport("crypt32.dll", EntryPoint = "CertGetCertificateChain")]
		internal static extern unsafe int CertGetCertificateChain(IntPtr p0, CERT_CONTEXT* p1, IntPtr p2, void* p3, void* p4, int p5, IntPtr p6, ref ChainContextPointer* p7);
		
		[DllImport("crypt32.dll", EntryPoint = "CertFreeCertificateChain")]
		internal static extern void CertFreeCertificateChain(IntPtr p0);
		
		/// <summary>
		/// The callback delegate must stay referenced for the whole call so the collector does not
		/// reclaim it while native code calls back.
		/// </summary>
		[DllImport("crypt32.dll", EntryPoint = "CertEnumSystemStore")]
		internal static extern bool CertEnumSystemStore(int p0, IntPtr p1, IntPtr p2, StoreEnumCallbackDelegate p3);
		
		[DllImport("crypt32.dll", EntryPoint = "CertGetPublicKeyLength")]
		internal static extern int CertGetPublicKeyLength(int p0, IntPtr p1);
		
		[DllImport("crypt32.dll", EntryPoint = "CertGetIntendedKeyUsage")]
		internal static extern unsafe bool CertGetIntendedKeyUsage(int p0, CERT_INFO* p1, ref int p2, int p3);
		
		[DllImport("crypt32.dll", EntryPoint = "CertGetEnhancedKeyUsage")]
		internal static extern unsafe bool CertGetEnhancedKeyUsage(CERT_CONTEXT* p0, int p1, KeyUsageBuffer* p2, ref int p3);
		
		/// <summary>
		/// Returns a new context as an IntPtr, or zero on failure. It is freed with
		/// CertFreeCertificateContext after casting it to a context pointer.
		/// </summary>
		[DllImport("crypt32.dll", EntryPoint = "CertCreateCertificateContext")]
		internal static extern IntPtr CertCreateCertificateContext(int p0, byte[] p1, int p2);
		
		[DllImport("crypt32.dll", EntryPoint = "CertGetCertificateContextProperty")]
		internal static extern unsafe bool CertGetCertificateContextProperty(CERT_CONTEXT* p0, int p1, IntPtr p2, ref int p3);
		
		[DllImport("crypt32.dll", EntryPoint = "CertGetCertificateContextProperty")]
		internal static extern unsafe bool CertGetCertificateContextPropertyBuffer(CERT_CONTEXT* p0, int p1, PropertyBuffer* p2, ref int p3);
		
		/// <summary>
		/// The final bool reports whether the caller owns the returned key handle and must release
		/// it; it marshals as a four-byte Win32 BOOL.
		/// </summary>
		[DllImport("crypt32.dll", EntryPoint = "CryptAcquireCertificatePrivateKey")]
		internal static extern unsafe bool CryptAcquireCertificatePrivateKey(CERT_CONTEXT* p0, int p1, void* p2, ref IntPtr p3, ref int p4, ref bool p5);
		
		[DllImport("crypt32.dll", EntryPoint = "CryptExportPublicKeyInfo")]
		internal static extern unsafe bool CryptExportPublicKeyInfo(IntPtr p0, int p1, int p2, CERT_PUBLIC_KEY_INFO* p3, ref int p4);
		
		/// <summary>
		/// Output goes to the buffer and length at the last two pointers; a null buffer returns the
		/// needed length first.
		/// </summary>
		[DllImport("crypt32.dll", EntryPoint = "CryptEncryptMessage")]
		internal static extern unsafe bool CryptEncryptMessage(void* p0, int p1, CERT_CONTEXT** p2, byte* p3, int p4, byte* p5, int* p6);
		
		[DllImport("crypt32.dll", EntryPoint = "CryptDecryptMessage")]
		internal static extern unsafe bool CryptDecryptMessage(void* p0, byte* p1, int p2, byte* p3, int* p4, int** p5);
		
		[DllImport("crypt32.dll", EntryPoint = "CryptSignMessage")]
		internal static extern unsafe bool CryptSignMessage(void* p0, bool p1, int p2, byte** p3, int* p4, byte* p5, int* p6);
		
		[DllImport("crypt32.dll", EntryPoint = "CryptSignAndEncodeCertificate")]
		internal static extern unsafe bool CryptSignAndEncodeCertificate(IntPtr p0, int p1, int p2, int p3, void* p4, CRYPT_ALGORITHM_IDENTIFIER* p5, IntPtr p6, byte* p7, ref int p8);
		
		[DllImport("crypt32.dll", EntryPoint = "CryptDecodeObject")]
		internal static extern bool CryptDecodeObject(int p0, int p1, byte[] p2, int p3, int p4, byte[] p5, ref int p6);
		
		/// <summary>
		/// The returned pointer refers to a table owned by crypt32 and must not be freed.
		/// </summary>
		[DllImport("crypt32.dll", EntryPoint = "CryptFindOIDInfo")]
		internal static extern unsafe OidInfo* CryptFindOidInfo(uint p0, byte[] p1, int p2);
		
		[DllImport("crypt32.dll", EntryPoint = "CertAddEncodedCertificateToStore")]
		internal static extern unsafe bool CertAddEncodedCertificateToStore(IntPtr p0, int p1, byte* p2, int p3, int p4, ref CERT_CONTEXT* p5);
		
		[DllImport("crypt32.dll", EntryPoint = "CertAddCertificateContextToStore", SetLastError = true)]
		internal static extern unsafe bool CertAddCertificateContextToStore(IntPtr p0, CERT_CONTEXT* p1, int p2, CERT_CONTEXT** p3);
		
		[DllImport("crypt32.dll", EntryPoint = "CryptVerifyMessageSignature")]
		internal static extern unsafe bool CryptVerifyMessageSignature(ref CRYPT_VERIFY_MESSAGE_PARA p0, uint p1, void* p2, int p3, byte* p4, int* p5, CERT_CONTEXT** p6);
		
		[DllImport("crypt32.dll", EntryPoint = "CryptVerifyDetachedMessageSignature")]
		internal static extern unsafe bool CryptVerifyDetachedMessageSignature(ref CRYPT_VERIFY_MESSAGE_PARA p0, uint p1, byte* p2, int p3, uint p4, byte** p5, int* p6, CERT_CONTEXT** p7);
		
		[DllImport("crypt32.dll", EntryPoint = "CertSetCertificateContextProperty")]
		internal static extern unsafe bool CertSetCertificateContextProperty(CERT_CONTEXT* p0, int p1, int p2, void* p3);
		
		/// <summary>
		/// Hash handles follow the order CryptCreateHash, then CryptHashData any number of times,
		/// then CryptSignHash, then CryptDestroyHash.
		/// </summary>
		[DllImport("advapi32.dll", EntryPoint = "CryptCreateHash")]
		internal static extern bool CryptCreateHash(IntPtr p0, int p1, IntPtr p2, uint p3, ref IntPtr p4);
		
		[DllImport("advapi32.dll", EntryPoint = "CryptHashData")]
		internal static extern unsafe bool CryptHashData(IntPtr p0, byte* p1, int p2, uint p3);
		
		/// <summary>
		/// A null output pointer returns the signature length in the ref argument, so a buffer can
		/// be sized before the real call.
		/// </summary>
		[DllImport("advapi32.dll", EntryPoint = "CryptSignHash")]
		internal static extern unsafe bool CryptSignHash(IntPtr p0, int p1, IntPtr p2, uint p3, byte* p4, ref int p5);
		
		[DllImport("advapi32.dll", EntryPoint = "CryptDestroyHash")]
		internal static extern bool CryptDestroyHash(IntPtr p0);
		
		public NativeSecurityApi()
		{
		}
		
		/// <summary>
		/// The display name of an object identifier or algorithm key, or null when none is known.
		/// </summary>
		internal static unsafe string CryptFindOidInfoString(uint keyType, byte[] key, int groupId)
		{
			// The name is copied out with PtrToStringUni because the pointer belongs to crypt32's
			// table; nothing is freed here.
			OidInfo* info = CryptFindOidInfo(keyType, key, groupId);
			return info == null ? null : Marshal.PtrToStringUni(info->pwszName);
		}
		
		/// <summary>
		/// Links the certificate to the private key in the named container of the default
		/// provider of the given type (the CERT_KEY_PROV_INFO_PROP_ID property).
		/// </summary>
		internal static unsafe bool CertSetCertificateContextProperty(IntPtr certificate, uint providerType, uint keyFlags, char[] container)
		{
			// Pinning keeps the array from moving while native code reads it, and the pointer is
			// valid only inside this block, so the property call stays here. The array needs a
			// trailing null char because the native side reads a null-terminated wide string.
			fixed (char* containerPointer = container)
			{
				PropertyBuffer keyInfo = default(PropertyBuffer);
				keyInfo.J = containerPointer;
				keyInfo.B = providerType;
				keyInfo.N = keyFlags;
				// AT_KEYEXCHANGE
				keyInfo.dwKeySpec = 1;
				// Property id 2 with flags 0. The IntPtr must hold a real certificate context
				// pointer because it is reinterpreted as CERT_CONTEXT*.
				return CertSetCertificateContextProperty((CERT_CONTEXT*)certificate, 2, 0, &keyInfo);
			}
		}
		
		/// <summary>
		/// Reverses the whole array in place (CryptoAPI numbers are little-endian).
		/// </summary>
		internal static void f<T0>(T0 array, char unused1, int unused2)
		{
			// For example, {1, 2, 3} becomes {3, 2, 1}; a non-array argument fails the cast with
			// InvalidCastException.
			Array.Reverse((Array) (object) array);
		}
		
		internal static IntPtr IntToIntPtr(int value, short unused1, char unused2)
		{
			// The conversion sign-extends in 64-bit processes, so -1 becomes a pointer with all
			// bits set.
			return (IntPtr) value;
		}
		
		internal static void StoreInArrayList<T0, T1>(T0 list, int index, T1 value, short unused1, int unused2) where T0:ArrayList
		{
			// The ArrayList indexer replaces an existing element and throws
			// ArgumentOutOfRangeException when the index is not below Count; it never appends.
			list[index] = value;
		}
		
		internal static string GetEnumName<T0, T1>(T1 enumType, T0 value, int unused1, char unused2) where T1:System.Type
		{
			// Returns null when no constant of the enum has the value, such as an undefined number
			// or a combination of flags.
			return System.Enum.GetName(enumType, value);
		}
	}
}
