/*
 * Exposes Windows certificate, CryptoAPI and SSPI message functions to the rest of the library
 * through two static classes. WinSSL holds numeric constants for those calls and a set of delegate
 * fields that its static constructor binds once to platform-specific entry points in
 * NativeSecurityApi. It also has thin static wrappers that turn IntPtr handles into CERT_CONTEXT
 * pointers before forwarding. CertLib is a further forwarding layer: each of its methods passes
 * its arguments straight to CertificateHelpers, apart from two small IPAddress and DateTime
 * helpers. The type initializer runs before any delegate field can be read, so the platform choice
 * is made once per application domain and shared by every caller.
 */
using System;
using System.Collections;
using System.ComponentModel;
using zalvodor;
namespace nsoftware.Sys.Internal.Public
{
	/// <summary>
	/// Hides the class from editor member lists. Being internal, it is reachable only from this
	/// assembly anyway.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	internal class WinSSL
	{
		public const int X509_ASN_ENCODING = 1;
		public const int PKCS_7_ASN_ENCODING = 0x10000;
		/// <summary>
		/// Combined encoding: X509_ASN_ENCODING | PKCS_7_ASN_ENCODING, that is 0x1 | 0x10000 =
		/// 0x10001, for calls that accept both certificate and message encodings.
		/// </summary>
		public const int MY_ENCODING = 0x10001;
		public const int CALG_MD2 = 0x8001;
		public const int CALG_MD4 = 0x8002;
		public const int CALG_MD5 = 0x8003;
		/// <summary>
		/// CALG_SHA and CALG_SHA1 share the value 0x8004, so either name gives the same algorithm
		/// identifier.
		/// </summary>
		public const int CALG_SHA = 0x8004;
		public const int CALG_SHA1 = 0x8004;
		public const int CALG_MAC = 0x8005;
		/// <summary>
		/// Acceptance-side request flags. Each is a distinct single bit, so they combine with
		/// bitwise OR; for example, ASC_REQ_CONFIDENTIALITY | ASC_REQ_STREAM = 0x10 | 0x10000 =
		/// 0x10010.
		/// </summary>
		public const int ASC_REQ_DELEGATE = 0x00000001;
		public const int ASC_REQ_MUTUAL_AUTH = 0x00000002;
		public const int ASC_REQ_REPLAY_DETECT = 0x00000004;
		public const int ASC_REQ_SEQUENCE_DETECT = 0x00000008;
		public const int ASC_REQ_CONFIDENTIALITY = 0x00000010;
		public const int ASC_REQ_USE_SESSION_KEY = 0x00000020;
		public const int ASC_REQ_ALLOCATE_MEMORY = 0x00000100;
		public const int ASC_REQ_USE_DCE_STYLE = 0x00000200;
		public const int ASC_REQ_DATAGRAM = 0x00000400;
		public const int ASC_REQ_CONNECTION = 0x00000800;
		public const int ASC_REQ_EXTENDED_ERROR = 0x00008000;
		public const int ASC_REQ_STREAM = 0x00010000;
		public const int ASC_REQ_INTEGRITY = 0x00020000;
		/// <summary>
		/// These take the consecutive values 0, 1 and 2, so they are not bit flags and cannot be
		/// OR-ed together meaningfully.
		/// </summary>
		public const int SCHANNEL_RENEGOTIATE = 0;
		public const int SCHANNEL_SHUTDOWN = 1;
		public const int SCHANNEL_ALERT = 2;
		public const uint TLS1_ALERT_WARNING = 1;
		public const uint TLS1_ALERT_FATAL = 2;
		public const int AT_KEYEXCHANGE = 1;
		public const int AT_SIGNATURE = 2;
		/// <summary>
		/// Find-type values are built by shifting a compare code left by CERT_COMPARE_SHIFT (16
		/// bits) and OR-ing in an info flag.
		/// </summary>
		public const int CERT_COMPARE_SHIFT = 16;
		public const int CERT_COMPARE_ANY = 0;
		public const int CERT_COMPARE_NAME = 2;
		public const int CERT_COMPARE_NAME_STR_A = 7;
		public const int CERT_COMPARE_NAME_STR_W = 8;
		public const int CERT_FIND_ANY = 0;
		/// <summary>
		/// (2 &lt;&lt; 16) | 7 = 0x20007. CERT_INFO_SUBJECT_FLAG is declared a few lines below,
		/// which is allowed because C# resolves constants regardless of declaration order.
		/// </summary>
		public const int CERT_FIND_SUBJECT_NAME = (CERT_COMPARE_NAME << CERT_COMPARE_SHIFT) | CERT_INFO_SUBJECT_FLAG;
		/// <summary>
		/// (7 &lt;&lt; 16) | 7 = 0x70007. The _W variant below gives (8 &lt;&lt; 16) | 7 = 0x80007.
		/// </summary>
		public const int CERT_FIND_SUBJECT_STR_A = (CERT_COMPARE_NAME_STR_A << CERT_COMPARE_SHIFT) | CERT_INFO_SUBJECT_FLAG;
		public const int CERT_FIND_SUBJECT_STR_W = (CERT_COMPARE_NAME_STR_W << CERT_COMPARE_SHIFT) | CERT_INFO_SUBJECT_FLAG;
		public const int CERT_INFO_SUBJECT_FLAG = 7;
		public const int CERT_KEY_PROV_INFO_PROP_ID = 2;
		public const int CERT_KEY_SPEC_PROP_ID = 6;
		public const int CERT_FRIENDLY_NAME_PROP_ID = 11;
		/// <summary>
		/// Disposition codes for the dwAddDisposition argument of CertAddCertificateContextToStore.
		/// They run consecutively from 1 to 7 and are not flags.
		/// </summary>
		public const int CERT_STORE_ADD_NEW = 1;
		public const int CERT_STORE_ADD_USE_EXISTING = 2;
		public const int CERT_STORE_ADD_REPLACE_EXISTING = 3;
		public const int CERT_STORE_ADD_ALWAYS = 4;
		public const int CERT_STORE_ADD_REPLACE_EXISTING_INHERIT_PROPERTIES = 5;
		public const int CERT_STORE_ADD_NEWER = 6;
		public const int CERT_STORE_ADD_NEWER_INHERIT_PROPERTIES = 7;
		/// <summary>
		/// Provider codes for the integer lpszStoreProvider argument of CertOpenStore.
		/// </summary>
		public const int CERT_STORE_PROV_MSG = 1;
		public const int CERT_STORE_PROV_MEMORY = 2;
		public const int CERT_STORE_PROV_FILE = 3;
		public const int CERT_STORE_PROV_REG = 4;
		/// <summary>
		/// Version numbers are zero-based, so CERT_V3 is 2.
		/// </summary>
		public const int CERT_V1 = 0;
		public const int CERT_V2 = 1;
		public const int CERT_V3 = 2;
		public const int CRYPT_ACQUIRE_CACHE_FLAG = 0x00000001;
		public const int CRYPT_ACQUIRE_USE_PROV_INFO_FLAG = 2;
		public const int CRYPT_ACQUIRE_COMPARE_KEY_FLAG = 4;
		public const int CRYPT_ENCODE_DECODE_NONE = 0;
		/// <summary>
		/// Structure-type codes for the integer lpszStructType argument of CryptDecodeObject.
		/// </summary>
		public const int X509_CERT = 1;
		public const int X509_CERT_TO_BE_SIGNED = 2;
		public const int X509_CERT_CRL_TO_BE_SIGNED = 3;
		public const int X509_CERT_REQUEST_TO_BE_SIGNED = 4;
		public const int X509_EXTENSIONS = 5;
		public const int X509_NAME_VALUE = 6;
		public const int X509_NAME = 7;
		public const int X509_PUBLIC_KEY_INFO = 8;
		/// <summary>
		/// CRYPT_RECIPIENT and CRYPT_INITIATOR below reuse the bits of CRYPT_NO_SALT (0x10) and
		/// CRYPT_PREGEN (0x40), so a mask alone cannot tell those pairs apart.
		/// </summary>
		public const int CRYPT_EXPORTABLE = 0x00000001;
		public const int CRYPT_USER_PROTECTED = 0x00000002;
		public const int CRYPT_CREATE_SALT = 0x00000004;
		public const int CRYPT_UPDATE_KEY = 0x00000008;
		public const int CRYPT_NO_SALT = 0x00000010;
		public const int CRYPT_PREGEN = 0x00000040;
		public const int CRYPT_RECIPIENT = 0x00000010;
		public const int CRYPT_INITIATOR = 0x00000040;
		public const int CRYPT_ONLINE = 0x00000080;
		public const int CRYPT_SF = 0x00000100;
		public const int CRYPT_CREATE_IV = 0x00000200;
		public const int CRYPT_KEK = 0x00000400;
		public const int CRYPT_DATA_KEY = 0x00000800;
		public const int CRYPT_VOLATILE = 0x00001000;
		public const int CRYPT_SGCKEY = 0x00002000;
		/// <summary>
		/// Declared uint because 0xF0000000 exceeds int.MaxValue. These values fit the uint dwFlags
		/// parameter of CryptAcquireContextDelegate.
		/// </summary>
		public const uint CRYPT_VERIFYCONTEXT = 0xF0000000;
		public const uint CRYPT_NEWKEYSET = 0x00000008;
		public const uint CRYPT_DELETEKEYSET = 0x00000010;
		public const uint CRYPT_MACHINE_KEYSET = 0x00000020;
		public const uint CRYPT_SILENT = 0x00000040;
		/// <summary>
		/// Initiator-side flags written in decimal. Here 4, 8 and 16 equal the ASC replay, sequence
		/// and confidentiality bits, and 256 equals 0x100. ISC_REQ_STREAM is 32768 (0x8000), a
		/// different bit from ASC_REQ_STREAM (0x10000).
		/// </summary>
		public const int ISC_REQ_REPLAY_DETECT = 4;
		public const int ISC_REQ_SEQUENCE_DETECT = 8;
		public const int ISC_REQ_CONFIDENTIALITY = 16;
		public const int ISC_REQ_ALLOCATE_MEMORY = 256;
		public const int ISC_RET_EXTENDED_ERROR = 16384;
		public const int ISC_REQ_STREAM = 32768;
		/// <summary>
		/// Each delegate type fixes one call signature, so the static constructor can bind it to
		/// whichever platform variant of the native function applies.
		/// </summary>
		public delegate int ApplyControlTokenDelegate(SecHandle PCtxtHandle, ref SecBufferDesc PSecBufferDesc);
		public delegate bool CryptAcquireContextDelegate(ref IntPtr phProv, string pszContainer, string pszProvider, uint dwProvType, uint dwFlags);
		public delegate bool CryptDestroyKeyDelegate(IntPtr phKey);
		public delegate bool CryptExportKeyDelegate(IntPtr hKey, IntPtr hExpKey, int dwBlobType, int dwFlags, byte[] pbData, ref int pdwDataLen);
		public delegate bool CryptGenKeyDelegate(IntPtr hProv, int Algid, uint dwFlags, ref IntPtr phKey);
		public delegate bool CryptGetKeyParamDelegate(IntPtr hProv, uint dwParam, byte[] pbData, ref int dwDataLen, uint dwFlags);
		public delegate bool CryptGetProvParamDelegate(IntPtr hProv, uint dwParam, byte[] pbData, ref int dwDataLen, uint dwFlags);
		public delegate bool CryptGetUserKeyDelegate(IntPtr hProv, int dwKeySpec, ref IntPtr phUserKey);
		public delegate bool CryptImportKeyDelegate(IntPtr hProv, byte[] pbData, int dwDataLen, IntPtr hPubKey, uint dwFlags, ref IntPtr phKey);
		public delegate bool CryptReleaseContextDelegate(IntPtr phProv, uint dwFlags);
		/// <summary>
		/// Unsafe signature: the caller passes a raw pointer to the message descriptor and, for
		/// decryption, to the quality-of-protection output. Managed memory behind those pointers
		/// must stay fixed for the whole call.
		/// </summary>
		public unsafe delegate int DecryptMessageDelegate(SecHandle phContext, void* pMessage, uint MessageSeqNo, int* pfQOP);
		public delegate int DeleteSecurityContextDelegate(SecHandle handle);
		public unsafe delegate int EncryptMessageDelegate(SecHandle phContext, uint pfQOP, void* pMessage, uint MessageSeqNo);
		/// <summary>
		/// Callback signature taken by the CertEnumSystemStore wrapper below.
		/// </summary>
		public delegate bool StoreEnumCallbackDelegate(IntPtr pvSystemStore, uint dwFlags, IntPtr pStoreInfo, IntPtr pvReserved, IntPtr pArg);
		/// <summary>
		/// Set only by the static constructor within this class. Callers invoke these fields like
		/// methods.
		/// </summary>
		public static ApplyControlTokenDelegate ApplyControlToken;
		public static CryptAcquireContextDelegate CryptAcquireContext;
		public static CryptDestroyKeyDelegate CryptDestroyKey;
		public static CryptExportKeyDelegate CryptExportKey;
		public static CryptGenKeyDelegate CryptGenKey;
		public static CryptGetKeyParamDelegate CryptGetKeyParam;
		public static CryptGetProvParamDelegate CryptGetProvParam;
		public static CryptGetUserKeyDelegate CryptGetUserKey;
		public static CryptImportKeyDelegate CryptImportKey;
		public static CryptReleaseContextDelegate CryptReleaseContext;
		public static DecryptMessageDelegate DecryptMessage;
		public static DeleteSecurityContextDelegate DeleteSecurityContext;
		public static EncryptMessageDelegate EncryptMessage;
		/// <summary>
		/// Runs once, before any static member of WinSSL is used. It first clears every delegate
		/// field, then picks entry points in two independent switches on the platform. Both
		/// switches have a default branch, so every field is bound by the time it finishes.
		/// </summary>
		static unsafe WinSSL()
		{
			DeleteSecurityContext = null;
			DecryptMessage = null;
			EncryptMessage = null;
			ApplyControlToken = null;
			CryptAcquireContext = null;
			CryptReleaseContext = null;
			CryptGenKey = null;
			CryptDestroyKey = null;
			CryptGetProvParam = null;
			CryptGetKeyParam = null;
			CryptGetUserKey = null;
			CryptExportKey = null;
			CryptImportKey = null;
			// SSPI message functions: Win32Windows and WinCE each get their own NativeSecurityApi
			// variants, and every other platform, Win32NT included, takes the default branch.
			switch (Environment.OSVersion.Platform)
			{
				case PlatformID.Win32Windows:
				{
					DeleteSecurityContext = new DeleteSecurityContextDelegate(NativeSecurityApi.DeleteSecurityContextSchannel);
					DecryptMessage = new DecryptMessageDelegate(NativeSecurityApi.UnsealMessageSchannel);
					EncryptMessage = new EncryptMessageDelegate(NativeSecurityApi.SealMessageSchannel);
					ApplyControlToken = new ApplyControlTokenDelegate(NativeSecurityApi.ApplyControlTokenSchannel);
					break;
				}

				case PlatformID.WinCE:
				{
					DeleteSecurityContext = new DeleteSecurityContextDelegate(NativeSecurityApi.DeleteSecurityContextSecur32);
					DecryptMessage = new DecryptMessageDelegate(NativeSecurityApi.UnsealMessage);
					EncryptMessage = new EncryptMessageDelegate(NativeSecurityApi.SealMessage);
					ApplyControlToken = new ApplyControlTokenDelegate(NativeSecurityApi.ApplyControlTokenSecur32);
					break;
				}

				default:
				{
					DeleteSecurityContext = new DeleteSecurityContextDelegate(NativeSecurityApi.DeleteSecurityContext);
					DecryptMessage = new DecryptMessageDelegate(NativeSecurityApi.DecryptMessage);
					EncryptMessage = new EncryptMessageDelegate(NativeSecurityApi.EncryptMessage);
					ApplyControlToken = new ApplyControlTokenDelegate(NativeSecurityApi.ApplyControlToken);
					break;
				}
			}

			// CryptoAPI functions are chosen separately. Only WinCE gets the Coredll variants, so
			// Win32Windows falls to the default bindings here even though it had its own branch in
			// the switch above.
			switch (Environment.OSVersion.Platform)
			{
				case PlatformID.WinCE:
				{
					CryptAcquireContext = new CryptAcquireContextDelegate(NativeSecurityApi.CryptAcquireContextCoredll);
					CryptReleaseContext = new CryptReleaseContextDelegate(NativeSecurityApi.CryptReleaseContextCoredll);
					CryptGenKey = new CryptGenKeyDelegate(NativeSecurityApi.CryptGenKeyCoredll);
					CryptDestroyKey = new CryptDestroyKeyDelegate(NativeSecurityApi.CryptDestroyKeyCoredll);
					CryptGetProvParam = new CryptGetProvParamDelegate(NativeSecurityApi.CryptGetProvParamCoredll);
					CryptGetKeyParam = new CryptGetKeyParamDelegate(NativeSecurityApi.CryptGetKeyParamCoredll);
					CryptGetUserKey = new CryptGetUserKeyDelegate(NativeSecurityApi.CryptGetUserKeyCoredll);
					CryptExportKey = new CryptExportKeyDelegate(NativeSecurityApi.CryptExportKeyCoredll);
					CryptImportKey = new CryptImportKeyDelegate(NativeSecurityApi.CryptImportKeyCoredll);
					break;
				}

				default:
				{
					CryptAcquireContext = new CryptAcquireContextDelegate(NativeSecurityApi.CryptAcquireContext);
					CryptReleaseContext = new CryptReleaseContextDelegate(NativeSecurityApi.CryptReleaseContext);
					CryptGenKey = new CryptGenKeyDelegate(NativeSecurityApi.CryptGenKey);
					CryptDestroyKey = new CryptDestroyKeyDelegate(NativeSecurityApi.CryptDestroyKey);
					CryptGetProvParam = new CryptGetProvParamDelegate(NativeSecurityApi.CryptGetProvParam);
					CryptGetKeyParam = new CryptGetKeyParamDelegate(NativeSecurityApi.CryptGetKeyParam);
					CryptGetUserKey = new CryptGetUserKeyDelegate(NativeSecurityApi.CryptGetUserKey);
					CryptExportKey = new CryptExportKeyDelegate(NativeSecurityApi.CryptExportKey);
					CryptImportKey = new CryptImportKeyDelegate(NativeSecurityApi.CryptImportKey);
					break;
				}
			}
		}

		/// <summary>
		/// The wrappers from here on forward to NativeSecurityApi unchanged, except where a
		/// CERT_CONTEXT pointer or an extra constant argument is needed.
		/// </summary>
		public static bool CertCloseStore(IntPtr hCertStore, int dwFlags)
		{
			return NativeSecurityApi.CertCloseStore(hCertStore, dwFlags);
		}

		public static IntPtr CertCreateCertificateContext(int dwCertEncodingType, byte[] pbCertEncoded, int cbCertEncoded)
		{
			return NativeSecurityApi.CertCreateCertificateContext(dwCertEncodingType, pbCertEncoded, cbCertEncoded);
		}

		public static bool CryptDecodeObject(int dwCertEncodingType, int lpszStructType, byte[] pbEncoded, int cbEncoded, int dwFlags, byte[] pvStructInfo, ref int pcbStructInfo)
		{
			return NativeSecurityApi.CryptDecodeObject(dwCertEncodingType, lpszStructType, pbEncoded, cbEncoded, dwFlags, pvStructInfo, ref pcbStructInfo);
		}

		/// <summary>
		/// Converts the IntPtr to a CERT_CONTEXT pointer and passes null as the final native
		/// argument. Only the boolean result reaches the caller.
		/// </summary>
		public static unsafe bool CertAddCertificateContextToStore(IntPtr hCertStore, IntPtr pCertContext, int dwAddDisposition)
		{
			return NativeSecurityApi.CertAddCertificateContextToStore(hCertStore, ((CERT_CONTEXT*)pCertContext.ToPointer()), dwAddDisposition, null);
		}

		public static bool CertDeleteCertificateFromStore(IntPtr CertContext)
		{
			return NativeSecurityApi.CertDeleteCertificateFromStore(CertContext);
		}

		public static unsafe IntPtr CertDuplicateCertificateContext(IntPtr certContext)
		{
			// Casts in both directions: the IntPtr becomes a CERT_CONTEXT pointer for the native
			// call, and the returned pointer becomes an IntPtr again, so IntPtr.Zero maps to and
			// from a null pointer.
			return ((IntPtr)NativeSecurityApi.CertDuplicateCertificateContext(((CERT_CONTEXT*)certContext.ToPointer())));
		}

		public static bool CertEnumSystemStore(int dwFlags, IntPtr pvSystemStoreLocationPara, IntPtr pvArg, StoreEnumCallbackDelegate pfnEnum)
		{
			return NativeSecurityApi.CertEnumSystemStore(dwFlags, pvSystemStoreLocationPara, pvArg, pfnEnum);
		}

		public static unsafe IntPtr CertFindCertificateInStore(IntPtr hCertStore, int dwCertEncodingType, int dwFindFlags, int dwFindType, IntPtr pvFindPara, IntPtr pPrevCertContext)
		{
			// pPrevCertContext becomes a CERT_CONTEXT pointer and the result comes back as an
			// IntPtr. This lets a caller pass one result in as the previous context of the next
			// call.
			return ((IntPtr)NativeSecurityApi.CertFindCertificateInStore(hCertStore, dwCertEncodingType, dwFindFlags, dwFindType, pvFindPara, ((CERT_CONTEXT*)pPrevCertContext.ToPointer())));
		}

		public static void CertFreeCertificateChain(IntPtr pChainContext)
		{
			NativeSecurityApi.CertFreeCertificateChain(pChainContext);
		}

		public static unsafe int CertFreeCertificateContext(IntPtr certContext)
		{
			return NativeSecurityApi.CertFreeCertificateContext(((CERT_CONTEXT*)certContext.ToPointer()));
		}

		public static unsafe bool CertGetCertificateContextProperty(IntPtr pCertContext, int dwPropId, IntPtr pvData, ref int pcbData)
		{
			return NativeSecurityApi.CertGetCertificateContextProperty(((CERT_CONTEXT*)pCertContext.ToPointer()), dwPropId, pvData, ref pcbData);
		}

		/// <summary>
		/// lpszStoreProvider is an integer code such as CERT_STORE_PROV_MEMORY (2); the string
		/// argument is pvPara.
		/// </summary>
		public static IntPtr CertOpenStore(int lpszStoreProvider, int dwEncodingType, IntPtr hCryptProv, int dwFlags, string pvPara)
		{
			return NativeSecurityApi.CertOpenStore(lpszStoreProvider, dwEncodingType, hCryptProv, dwFlags, pvPara);
		}

		public static bool CertSetCertificateContextProperty(IntPtr storeCertificate, uint provType, uint keyFlags, char[] wszContainer)
		{
			return NativeSecurityApi.CertSetCertificateContextProperty(storeCertificate, provType, keyFlags, wszContainer);
		}

		public static unsafe bool CryptAcquireCertificatePrivateKey(IntPtr pCert, int dwFlags, ref IntPtr hCryptProv, ref int pdwKeySpec, ref bool pfCallerFreeProv)
		{
			// Passes null as the third native argument. hCryptProv, pdwKeySpec and
			// pfCallerFreeProv are passed by reference so the native call can set them.
			return NativeSecurityApi.CryptAcquireCertificatePrivateKey(((CERT_CONTEXT*)pCert.ToPointer()), dwFlags, null, ref hCryptProv, ref pdwKeySpec, ref pfCallerFreeProv);
		}

		public static string CryptFindOIDInfoReturnString(uint dwKeyType, byte[] pvKey, int dwGroupId)
		{
			return NativeSecurityApi.CryptFindOidInfoString(dwKeyType, pvKey, dwGroupId);
		}

		public static unsafe bool PFXExportCertStore(IntPtr hCertStore, CRYPT_BLOB blob, string password, uint flags)
		{
			// Takes the address of this method's own copy of blob, which stays valid only until
			// the call returns. The password and flags pass through unchanged, and the fourth
			// argument is null.
			return NativeSecurityApi.PfxExportCertStoreEx(hCertStore, ((void*)(&blob)), password, null, flags);
		}
	}

	/// <summary>
	/// Forwards certificate and credential operations to CertificateHelpers, renaming several of
	/// them on the way. Apart from the last two methods, none adds any logic of its own.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	internal class CertLib
	{
		/// <summary>
		/// Every argument, including the existing credentials handle, goes to
		/// CertificateHelpers.AcquireCredentials, and its SecHandle result is returned unchanged.
		/// </summary>
		public static SecHandle AcquireCredentials(int enabledProtocols, bool clientMode, bool authenticateClients, bool useDefaultCredentials, int cipherStrength, string enabledCipherSuites, string provider, IntPtr certificate, SecHandle credentials)
		{
			return CertificateHelpers.AcquireCredentials(enabledProtocols, clientMode, authenticateClients, useDefaultCredentials, cipherStrength, enabledCipherSuites, provider, certificate, credentials);
		}

		public static void AddCertificateToStore(IntPtr hCertStore, IntPtr cert, int flags)
		{
			CertificateHelpers.AddToStore(hCertStore, cert, flags);
		}

		public static void AddEncodedCertToStore(IntPtr hCertStore, byte[] certBuff, int flags, ref IntPtr cert)
		{
			CertificateHelpers.AddEncodedToStore(hCertStore, certBuff, flags, ref cert);
		}

		/// <summary>
		/// Despite the delete-style name, this forwards to CertificateHelpers.ReleaseCertificates.
		/// </summary>
		public static void DeleteCertificatesFromStore(IntPtr hCertStore)
		{
			CertificateHelpers.ReleaseCertificates(hCertStore);
		}

		/// <summary>
		/// The three-argument form fixes preferPrivateKey to false. Use the overload below to pass
		/// true.
		/// </summary>
		public static IntPtr FindCert(IntPtr hCertStore, string subject, byte[] encoded)
		{
			return CertificateHelpers.FindCertificate(hCertStore, subject, encoded, false);
		}

		public static IntPtr FindCert(IntPtr hCertStore, string subject, byte[] encoded, bool preferPrivateKey)
		{
			return CertificateHelpers.FindCertificate(hCertStore, subject, encoded, preferPrivateKey);
		}

		public static IntPtr FindCertIssuer(IntPtr hCertStore, string issuer, string serialNumber)
		{
			return CertificateHelpers.FindCertificateByIssuer(hCertStore, issuer, serialNumber);
		}

		public static ArrayList GetChainSubjects(IntPtr storeCertificate)
		{
			return CertificateHelpers.GetChainSubjects(storeCertificate);
		}

		public static byte[] GetDEREncoded(IntPtr cert)
		{
			return CertificateHelpers.GetDerEncoded(cert);
		}

		/// <summary>
		/// GetEffectiveDate and GetExpirationDate map to GetValidFrom and GetValidTo, and both
		/// return strings rather than DateTime values.
		/// </summary>
		public static string GetEffectiveDate(IntPtr cert)
		{
			return CertificateHelpers.GetValidFrom(cert);
		}

		public static string GetExpirationDate(IntPtr cert)
		{
			return CertificateHelpers.GetValidTo(cert);
		}

		public static int GetExtensionCount(IntPtr cert)
		{
			return CertificateHelpers.GetExtensionCount(cert);
		}

		public static string GetExtensionOid(IntPtr extension)
		{
			// GetExtensionOid, GetExtensionValue and GetExtensionCritical take an extension
			// IntPtr, not a certificate IntPtr.
			return CertificateHelpers.GetExtensionOid(extension);
		}

		public static byte[] GetExtensionValue(IntPtr extension)
		{
			return CertificateHelpers.GetExtensionValue(extension);
		}

		public static bool GetExtensionCritical(IntPtr extension)
		{
			return CertificateHelpers.IsExtensionCritical(extension);
		}

		public static string GetIssuer(IntPtr cert)
		{
			return CertificateHelpers.GetIssuer(cert);
		}

		public static IntPtr GetNextExtension(IntPtr cert, IntPtr extension)
		{
			// Takes both the certificate and an extension pointer and returns whatever extension
			// pointer CertificateHelpers.GetNextExtension yields.
			return CertificateHelpers.GetNextExtension(cert, extension);
		}

		public static byte[] GetParamBuff(CERT_PUBLIC_KEY_INFO spki)
		{
			return CertificateHelpers.GetParamBuffer(spki);
		}

		public static string GetPrivateKeyContainer(IntPtr storeCertificate)
		{
			return CertificateHelpers.GetPrivateKeyContainer(storeCertificate);
		}

		public static int GetPublicKeyLength(IntPtr cert)
		{
			return CertificateHelpers.GetPublicKeyLength(cert);
		}

		public static string GetPublicKeyAlgorithm(IntPtr cert)
		{
			return CertificateHelpers.GetPublicKeyAlgorithm(cert);
		}

		public static byte[] GetPublicKeyBlob(CERT_PUBLIC_KEY_INFO spki)
		{
			return CertificateHelpers.GetPublicKeyBlob(spki);
		}

		public static string GetSignatureAlgorithm(IntPtr cert)
		{
			return CertificateHelpers.GetSignatureAlgorithm(cert);
		}

		public static string GetSerialNumber(IntPtr cert)
		{
			return CertificateHelpers.GetSerialNumber(cert);
		}

		public static string GetSubject(IntPtr cert)
		{
			return CertificateHelpers.GetSubject(cert);
		}

		public static CERT_PUBLIC_KEY_INFO GetSubjectPublicKeyInfo(IntPtr cert)
		{
			return CertificateHelpers.GetSubjectPublicKeyInfo(cert);
		}

		public static string GetVersion(IntPtr cert)
		{
			return CertificateHelpers.GetVersion(cert);
		}

		/// <summary>
		/// The two OpenPFXStore overloads route to different helpers: a byte array goes to
		/// OpenPfxStore, while a CRYPT_BLOB goes to OpenCertificateStore.
		/// </summary>
		public static IntPtr OpenPFXStore(byte[] pfxStore, string password)
		{
			return CertificateHelpers.OpenPfxStore(pfxStore, password);
		}

		public static IntPtr OpenPFXStore(CRYPT_BLOB pfxBlob, string password)
		{
			return CertificateHelpers.OpenCertificateStore(pfxBlob, password);
		}

		/// <summary>
		/// Forwards to CertificateHelpers.MapOidToName, so the argument is an algorithm OID string
		/// and the result is the helper's name for it.
		/// </summary>
		public static string TransAlg(string lpszAlgOid)
		{
			return CertificateHelpers.MapOidToName(lpszAlgOid);
		}

		public static string GetFriendlyName(IntPtr cert)
		{
			return CertificateHelpers.GetFriendlyName(cert);
		}

		/// <summary>
		/// Returns the helper's success flag. cipherID is passed by reference so the helper can set
		/// it.
		/// </summary>
		public static bool TransCipherName(string cipherSuiteName, ref uint cipherID)
		{
			return CertificateHelpers.TryGetAlgorithmId(cipherSuiteName, ref cipherID);
		}

		internal static byte[] AddressToBytes<T0>(T0 address, int reserved1, char reserved2) where T0 : System.Net.IPAddress
		{
			return address.GetAddressBytes();
		}

		/// <summary>
		/// Returns date minus span as a new value, and date keeps its value even though it is
		/// passed by reference. For example, 10:00 minus a 30-minute span gives 9:30.
		/// DateTime.Subtract throws ArgumentOutOfRangeException if the result falls outside the
		/// DateTime range.
		/// </summary>
		internal static DateTime SubtractFromDate(ref DateTime date, TimeSpan span, char reserved1, int reserved2)
		{
			return date.Subtract(span);
		}
	}
}
