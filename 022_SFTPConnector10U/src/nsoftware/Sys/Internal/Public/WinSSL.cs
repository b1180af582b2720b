/*
 * Gives the rest of the library access to Windows certificate stores, CryptoAPI key functions,
 * Schannel message calls, and a few system calls for errors, local memory, timing, time conversion
 * and socket QoS. It does this through static wrapper classes whose methods pass their arguments
 * on to native helper classes, casting IntPtr handles to typed pointers where the helper needs
 * them. WinSSL also holds the numeric flags that callers pass, plus delegate fields that its
 * static constructor fills once according to the OS platform, so callers never have to check the
 * platform themselves. The wrappers add no checks and keep no state of their own, so failures and
 * zero handles go straight through to the helpers.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Security;
using System.Runtime.InteropServices;

namespace nsoftware.Sys.Internal.Public
{
	/// <summary>
	/// Static-only holder of CryptoAPI/Schannel flag values, per-platform function delegates and
	/// pass-through certificate store calls.
	/// </summary>
	[
	EditorBrowsable(EditorBrowsableState.Never)
	]
	internal sealed class WinSSL
	{
		/// <summary>
		/// Each ASC_REQ value is a single bit, so requests are combined with OR; for example
		/// ASC_REQ_CONFIDENTIALITY | ASC_REQ_STREAM gives 0x00010010.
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
		/// Key specs used for pdwKeySpec and dwKeySpec: one value selects the exchange key pair and
		/// the other the signature key pair of a container.
		/// </summary>
		public const int AT_KEYEXCHANGE = 0x1;
		public const int AT_SIGNATURE = 0x2;
		/// <summary>
		/// A find type is built as (compare value &lt;&lt; CERT_COMPARE_SHIFT) | CERT_INFO field
		/// flag; for example CERT_COMPARE_NAME 2 &lt;&lt; 16 | CERT_INFO_SUBJECT_FLAG 7 gives
		/// 0x00020007.
		/// </summary>
		public const int CERT_COMPARE_SHIFT = 16;
		public const int CERT_COMPARE_ANY = 0;
		public const int CERT_COMPARE_NAME = 2;
		public const int CERT_COMPARE_NAME_STR_A = 7;
		public const int CERT_COMPARE_NAME_STR_W = 8;
		/* dwFindType */
		public const int CERT_FIND_ANY = 0x00000000;
		/// <summary>
		/// Each find type here follows that rule: 7 &lt;&lt; 16 | 7 gives 0x00070007 for the ANSI
		/// string match, and 8 &lt;&lt; 16 | 7 gives 0x00080007 for the wide string match.
		/// </summary>
		public const int CERT_FIND_SUBJECT_NAME = 0x00020007;
		public const int CERT_FIND_SUBJECT_STR_A = 0x00070007;
		public const int CERT_FIND_SUBJECT_STR_W = 0x00080007;
		// CERT_INFO Types
		public const int CERT_INFO_SUBJECT_FLAG = 7;
		/* Storage Information Types */
		public const int CERT_KEY_PROV_INFO_PROP_ID = 2;
		/// <summary>
		/// Property ids for CertGetCertificateContextProperty's dwPropId.
		/// </summary>
		public const int CERT_KEY_SPEC_PROP_ID = 6;
		public const int CERT_FRIENDLY_NAME_PROP_ID = 11;
		// CertAddCertificateContextToStore() Disposition Values
		public const int CERT_STORE_ADD_NEW = 1;
		/// <summary>
		/// Consecutive values 1 to 7, passed as dwAddDisposition; they choose what happens when a
		/// matching certificate is already in the store.
		/// </summary>
		public const int CERT_STORE_ADD_USE_EXISTING = 2;
		public const int CERT_STORE_ADD_REPLACE_EXISTING = 3;
		public const int CERT_STORE_ADD_ALWAYS = 4;
		public const int CERT_STORE_ADD_REPLACE_EXISTING_INHERIT_PROPERTIES = 5;
		public const int CERT_STORE_ADD_NEWER = 6;
		public const int CERT_STORE_ADD_NEWER_INHERIT_PROPERTIES = 7;
		/* Store Provider Types */
		public const int CERT_STORE_PROV_MSG = 1;
		/// <summary>
		/// Passed as the int lpszStoreProvider of CertOpenStore; the native call accepts these
		/// small numbers in place of a provider name string.
		/// </summary>
		public const int CERT_STORE_PROV_MEMORY = 2;
		public const int CERT_STORE_PROV_FILE = 3;
		public const int CERT_STORE_PROV_REG = 4;
		/* Certificate Versions */
        public const int CERT_V1 = 0;
        /// <summary>
        /// Stored version numbers are one less than the name, so a stored value of 2 means a V3
        /// certificate.
        /// </summary>
        public const int CERT_V2 = 1;
        public const int CERT_V3 = 2;
		/* CryptAcquireCertificatePrivateKey() flags */
		public const int CRYPT_ACQUIRE_CACHE_FLAG = 0x00000001;
		/// <summary>
		/// Bit flags for CryptAcquireCertificatePrivateKey's dwFlags; they can be ORed together.
		/// </summary>
		public const int CRYPT_ACQUIRE_USE_PROV_INFO_FLAG = 0x00000002;
		public const int CRYPT_ACQUIRE_COMPARE_KEY_FLAG = 0x00000004;
		/* Encoding/Decoding flags */
		public const int CRYPT_ENCODE_DECODE_NONE = 0;
		/* certificate decoding information */
		public const int X509_CERT = 0x1;
		/// <summary>
		/// Small ids that CryptDecodeObject takes as lpszStructType in place of a structure name
		/// string.
		/// </summary>
		public const int X509_CERT_TO_BE_SIGNED = 0x2;
		public const int X509_CERT_CRL_TO_BE_SIGNED = 0x3;
		public const int X509_CERT_REQUEST_TO_BE_SIGNED = 0x4;
		public const int X509_EXTENSIONS = 0x5;
		public const int X509_NAME_VALUE = 0x6;
		public const int X509_NAME = 0x7;
		public const int X509_PUBLIC_KEY_INFO = 0x8;
		/// <summary>
		/// Key flags for the dwFlags argument of key generation and import.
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
		/// Declared uint because CRYPT_VERIFYCONTEXT sets the top four bits (0xF0000000), which is
		/// more than int.MaxValue; they match the uint dwFlags of CryptAcquireContextDelegate.
		/// </summary>
		public const uint CRYPT_VERIFYCONTEXT = 0xF0000000;
		public const uint CRYPT_NEWKEYSET = 0x00000008;
		public const uint CRYPT_DELETEKEYSET = 0x00000010;
		public const uint CRYPT_MACHINE_KEYSET = 0x00000020;
		public const uint CRYPT_SILENT = 0x00000040;
		// Flags for InitializeSecurityContext calls:
		public const int ISC_REQ_REPLAY_DETECT = 0x00000004;
		public const int ISC_REQ_SEQUENCE_DETECT = 0x00000008;
		public const int ISC_REQ_CONFIDENTIALITY = 0x00000010;
		public const int ISC_REQ_ALLOCATE_MEMORY = 0x00000100;
		public const int ISC_RET_EXTENDED_ERROR = 0x00004000;
		public const int ISC_REQ_STREAM = 0x00008000;
		/* Schannel Control Tokens */
		public const int SCHANNEL_RENEGOTIATE = 0;
		public const int SCHANNEL_SHUTDOWN = 1;
		public const int SCHANNEL_ALERT = 2;
		/* Alert Message Levels */
		public const uint TLS1_ALERT_WARNING = 1;
		public const uint TLS1_ALERT_FATAL = 2;
		public const int X509_ASN_ENCODING = 0x00000001;
        public const int PKCS_7_ASN_ENCODING = 0x00010000;
		/// <summary>
		/// Combines both encodings: 0x00000001 | 0x00010000 = 0x00010001, for calls whose
		/// dwCertEncodingType accepts certificate and PKCS #7 message encodings together.
		/// </summary>
		public const int MY_ENCODING = X509_ASN_ENCODING | PKCS_7_ASN_ENCODING;
		// Certificate hash algorithm ids/OIDS
		public const int CALG_MD2 = 32769;
		public const int CALG_MD4 = 32770;
		public const int CALG_MD5 = 32771;
		public const int CALG_SHA = 32772;
		/// <summary>
		/// Has the same value, 32772, as CALG_SHA, so both names select the same algorithm, and a
		/// switch cannot use both as case labels.
		/// </summary>
		public const int CALG_SHA1 = 32772;
		public const int CALG_MAC = 32773;
	
		/// <summary>
		/// These are null until the static constructor runs; the runtime runs it before any static
		/// member of WinSSL is first used, so callers through WinSSL see them already assigned.
		/// </summary>
		public static DeleteSecurityContextDelegate DeleteSecurityContext = null;
		public static DecryptMessageDelegate DecryptMessage = null;
		public static EncryptMessageDelegate EncryptMessage = null;
		public static ApplyControlTokenDelegate ApplyControlToken = null;
		public static CryptAcquireContextDelegate CryptAcquireContext = null;
		public static CryptReleaseContextDelegate CryptReleaseContext = null;
		public static CryptGenKeyDelegate CryptGenKey = null;
		public static CryptDestroyKeyDelegate CryptDestroyKey = null;
		public static CryptGetProvParamDelegate CryptGetProvParam = null;
		public static CryptGetKeyParamDelegate CryptGetKeyParam = null;
		public static CryptGetUserKeyDelegate CryptGetUserKey = null;
		public static CryptExportKeyDelegate CryptExportKey = null;
		public static CryptImportKeyDelegate CryptImportKey = null;
		/// <summary>
		/// Runs two independent switches on the same platform value. The first picks one of three
		/// Schannel message variants and the second picks one of two CryptoAPI variants; on
		/// Win32Windows, for example, callers get the 9x message functions and the _Ex key
		/// functions.
		/// </summary>
		static unsafe WinSSL()
		{
			switch (System.Environment.OSVersion.Platform)
			{
				case PlatformID.WinCE :
					DeleteSecurityContext = new DeleteSecurityContextDelegate(SFTPConnector10U.NativeCrypto.DeleteSecurityContextCE);
					DecryptMessage = new DecryptMessageDelegate(SFTPConnector10U.NativeCrypto.DecryptMessageCE);
					EncryptMessage = new EncryptMessageDelegate(SFTPConnector10U.NativeCrypto.EncryptMessageCE);
					ApplyControlToken = new ApplyControlTokenDelegate(SFTPConnector10U.NativeCrypto.ApplyControlTokenCE);
					break;
				case PlatformID.Win32NT :
				// Because default shares this branch, any platform other than WinCE or
				// Win32Windows, such as Unix, gets the NT entry points; C# matches by value, so it
				// does not matter that this label comes before the Win32Windows case.
				default:
					DeleteSecurityContext = new DeleteSecurityContextDelegate(SFTPConnector10U.NativeCrypto.DeleteSecurityContextNT);
					DecryptMessage = new DecryptMessageDelegate(SFTPConnector10U.NativeCrypto.DecryptMessageNT);
					EncryptMessage = new EncryptMessageDelegate(SFTPConnector10U.NativeCrypto.EncryptMessageNT);
					ApplyControlToken = new ApplyControlTokenDelegate(SFTPConnector10U.NativeCrypto.ApplyControlTokenNT);
					break;
				case PlatformID.Win32Windows :
					DeleteSecurityContext = new DeleteSecurityContextDelegate(SFTPConnector10U.NativeCrypto.DeleteSecurityContext9x);
					DecryptMessage = new DecryptMessageDelegate(SFTPConnector10U.NativeCrypto.DecryptMessage9x);
					EncryptMessage = new EncryptMessageDelegate(SFTPConnector10U.NativeCrypto.EncryptMessage9x);
					ApplyControlToken = new ApplyControlTokenDelegate(SFTPConnector10U.NativeCrypto.ApplyControlToken9x);
					break;
			}
			switch (System.Environment.OSVersion.Platform)
			{
				case PlatformID.WinCE:
					// All the calls are available in Windows CE 5.0 and later, but the old 
					// extensions methods (with _Ex suffixes) were removed.
					CryptAcquireContext = new CryptAcquireContextDelegate(SFTPConnector10U.NativeCrypto.CryptAcquireContext);
					CryptReleaseContext = new CryptReleaseContextDelegate(SFTPConnector10U.NativeCrypto.CryptReleaseContext);
					CryptGenKey = new CryptGenKeyDelegate(SFTPConnector10U.NativeCrypto.CryptGenKey);
					CryptDestroyKey = new CryptDestroyKeyDelegate(SFTPConnector10U.NativeCrypto.CryptDestroyKey);
					CryptGetProvParam = new CryptGetProvParamDelegate(SFTPConnector10U.NativeCrypto.CryptGetProvParam);
					CryptGetKeyParam = new CryptGetKeyParamDelegate(SFTPConnector10U.NativeCrypto.CryptGetKeyParam);
					CryptGetUserKey = new CryptGetUserKeyDelegate(SFTPConnector10U.NativeCrypto.CryptGetUserKey);
					CryptExportKey = new CryptExportKeyDelegate(SFTPConnector10U.NativeCrypto.CryptExportKey);
					CryptImportKey = new CryptImportKeyDelegate(SFTPConnector10U.NativeCrypto.CryptImportKey);
					break;
				default:	// Desktop and other platforms
					CryptAcquireContext = new CryptAcquireContextDelegate(SFTPConnector10U.NativeCrypto.CryptAcquireContext_Ex);
					CryptReleaseContext = new CryptReleaseContextDelegate(SFTPConnector10U.NativeCrypto.CryptReleaseContext_Ex);
					CryptGenKey = new CryptGenKeyDelegate(SFTPConnector10U.NativeCrypto.CryptGenKey_Ex);
					CryptDestroyKey = new CryptDestroyKeyDelegate(SFTPConnector10U.NativeCrypto.CryptDestroyKey_Ex);
					CryptGetProvParam = new CryptGetProvParamDelegate(SFTPConnector10U.NativeCrypto.CryptGetProvParam_Ex);
					CryptGetKeyParam = new CryptGetKeyParamDelegate(SFTPConnector10U.NativeCrypto.CryptGetKeyParam_Ex);
					CryptGetUserKey = new CryptGetUserKeyDelegate(SFTPConnector10U.NativeCrypto.CryptGetUserKey_Ex);
					CryptExportKey = new CryptExportKeyDelegate(SFTPConnector10U.NativeCrypto.CryptExportKey_Ex);
					CryptImportKey = new CryptImportKeyDelegate(SFTPConnector10U.NativeCrypto.CryptImportKey_Ex);
					break;
			}
		}
		#region Methods

		public static bool CertCloseStore(IntPtr hCertStore, int dwFlags)
		{
			return SFTPConnector10U.NativeCrypto.CertCloseStore(hCertStore, dwFlags);
		}

		/// <summary>
		/// The byte count is passed separately from the array, so it has to match the number of
		/// encoded bytes in pbCertEncoded.
		/// </summary>
		public static IntPtr CertCreateCertificateContext(int dwCertEncodingType, byte[] pbCertEncoded,  int cbCertEncoded)
		{
			return SFTPConnector10U.NativeCrypto.CertCreateCertificateContext(dwCertEncodingType, pbCertEncoded, cbCertEncoded);
		}
		/// <summary>
		/// pcbStructInfo is in/out: it gives the size of pvStructInfo and receives the size
		/// actually needed, which allows the usual first call that only asks for the size.
		/// </summary>
		public static bool CryptDecodeObject(int dwCertEncodingType, int lpszStructType, byte[] pbEncoded,  int cbEncoded, int dwFlags, byte[] pvStructInfo, ref int pcbStructInfo)
		{
			return SFTPConnector10U.NativeCrypto.CryptDecodeObject(dwCertEncodingType, lpszStructType, pbEncoded, cbEncoded, dwFlags, pvStructInfo, ref pcbStructInfo);
		}

		public static unsafe bool CertAddCertificateContextToStore(IntPtr hCertStore, IntPtr pCertContext, int dwAddDisposition)
		{
            // The null last argument means no output context for the added certificate is
            // requested.
            return SFTPConnector10U.NativeCrypto.CertAddCertificateContextToStore(hCertStore, (CERT_CONTEXT*)pCertContext, dwAddDisposition, null);
		}

		public static bool CertDeleteCertificateFromStore(IntPtr CertContext)
		{
			return SFTPConnector10U.NativeCrypto.CertDeleteCertificateFromStore(CertContext);
		}

		public static unsafe IntPtr CertDuplicateCertificateContext(IntPtr certContext)
		{
			// Turns the returned typed pointer back into an IntPtr; in CryptoAPI each duplicated
			// context has to be released later with CertFreeCertificateContext.
			return ((IntPtr)(void*)SFTPConnector10U.NativeCrypto.CertDuplicateCertificateContext((CERT_CONTEXT*)certContext));
		}

		public static bool CertEnumSystemStore(
			int dwFlags,                  // flags indicating location/options: either CERT_SYSTEM_STORE_CURRENT_USER or CERT_SYSTEM_STORE_LOCAL_MACHINE
			IntPtr pvSystemStoreLocationPara,        // Can be NULL, indicates current user.
			IntPtr pvArg,                            // pvArg used to pass in pass and return arguments
			StoreEnumCallbackDelegate pfnEnum)       // Address of the function to be called with each of the system stores 
		{
			return SFTPConnector10U.NativeCrypto.CertEnumSystemStore(dwFlags, pvSystemStoreLocationPara, pvArg, pfnEnum);
		}

		public static unsafe IntPtr CertFindCertificateInStore(
			IntPtr hCertStore,  // IN           - handle to store of certificates to be searched (always doing a local search)
			int dwCertEncodingType,  // IN ignored
			int dwFindFlags,        // IN           - always zero, no impact
			int dwFindType,         // IN           - type of search (ie. how we are searching)
			IntPtr pvFindPara,       // IN           - pointer to data to be searched for
			IntPtr pPrevCertContext)  // IN           - at first call: IntPtr.Zero, then call returns pointer to returned value             
		{
			// To walk every match, pass IntPtr.Zero the first time and then each returned pointer
			// back in; a zero result ends the walk.
			return ((IntPtr)(void*)SFTPConnector10U.NativeCrypto.CertFindCertificateInStore(hCertStore, dwCertEncodingType, dwFindFlags, dwFindType, pvFindPara, (CERT_CONTEXT*)pPrevCertContext));
		}

		public static void CertFreeCertificateChain(IntPtr pChainContext)
		{
			SFTPConnector10U.NativeCrypto.CertFreeCertificateChain(pChainContext);
		}

		public static unsafe int CertFreeCertificateContext(IntPtr certContext)
		{
            // Returns the helper's int result as it is, not a bool.
            return SFTPConnector10U.NativeCrypto.CertFreeCertificateContext((CERT_CONTEXT*)certContext);
		}
	
		public static unsafe bool CertGetCertificateContextProperty(IntPtr pCertContext, int dwPropId, IntPtr pvData, ref int pcbData)
		{
            // pcbData is in/out; passing IntPtr.Zero for pvData is the usual way to ask only for
            // the required size before allocating.
            return SFTPConnector10U.NativeCrypto.CertGetCertificateContextProperty((CERT_CONTEXT*)pCertContext, dwPropId, pvData, ref pcbData);
		}

		public static IntPtr CertOpenStore(
			int lpszStoreProvider,   // Store provider type
			int dwEncodingType,      // Encoding Type and message types
			IntPtr hCryptProv,       // IntPtr.Zero means default provider
			int dwFlags,            // CERT_SYSTEM_STORE_CURRENT_USER, CERT_STORE_MANIFOLD_FLAG, etc.
			string pvPara)           // Can be NULL
		{
			return SFTPConnector10U.NativeCrypto.CertOpenStore(lpszStoreProvider, dwEncodingType, hCryptProv, dwFlags, pvPara);
		}

		public static bool CertSetCertificateContextProperty(IntPtr storeCertificate,					// Certificate on which to set private key 
															  uint provType,							// crypt prov type 
															  uint keyFlags,							// dwFlags
															  char[] wszContainer)						// provider name
		{
            return SFTPConnector10U.NativeCrypto.CertSetCertificateContextProperty(storeCertificate, provType, keyFlags, wszContainer);
		}

		public static unsafe bool CryptAcquireCertificatePrivateKey(
			IntPtr pCert,                    // certificate whose private key is acquired
			int dwFlags,                    // CRYPT_ACQUIRE_COMPARE_KEY_FLAG
			ref IntPtr hCryptProv,            // hCryptProv provider being used
			ref int pdwKeySpec,              // KEY_SPEC_KEYEXCHANGE, KEY_SPEC_SIGNATURE
			ref bool pfCallerFreeProv)        // true if releaseContext should be called      
		{
            // The null third argument fills the native reserved parameter.
            return SFTPConnector10U.NativeCrypto.CryptAcquireCertificatePrivateKey((CERT_CONTEXT*)pCert, dwFlags, null, ref hCryptProv, ref pdwKeySpec, ref pfCallerFreeProv);
		}

		public static string CryptFindOIDInfoReturnString(uint dwKeyType, byte[] pvKey, int dwGroupId)
		{
			// Returns just the name string from the OID lookup, not the native info structure.
			return SFTPConnector10U.NativeCrypto.GetOidName(dwKeyType, pvKey, dwGroupId);
		}

		public static unsafe bool PFXExportCertStore(IntPtr hCertStore, CRYPT_BLOB blob, string password, uint flags)
		{
            // The blob is taken by value, so its address points at this method's own copy, which
            // stays valid for the length of the call.
            return SFTPConnector10U.NativeCrypto.PFXExportCertStore(hCertStore, (void*)&blob, password, null, flags);
		}
        #endregion
		#region Delegate Types

		/// <summary>
		/// Delegate signatures mirror the native functions; static fields of these types are bound
		/// per platform in the static constructor.
		/// </summary>
		public delegate int ApplyControlTokenDelegate(
			SecHandle PCtxtHandle,  // context to apply the token to
			ref SecBufferDesc PSecBufferDesc);  // SCHANNEL_ALERT for instance

		public delegate bool CryptAcquireContextDelegate(
			ref IntPtr phProv,            // Handle to the hCertStore context that is returned.
			string pszContainer,     // Pointer to the Null-terminated character string that identifies the key container. NULL is allowed.
			string pszProvider,      // Pointer to a Null-terminated string that specifies the name of the CSP to be used. NULL is allowed.
			uint dwProvType,        // PROV_RSA_FULL, which is a general purpose string that works well in many scenarios. normally 1 if successful
			uint dwFlags);            // determines the key access mode and verifies the key container. SSL uses the values specified previously.

		public delegate bool CryptDestroyKeyDelegate(
			IntPtr phKey);        // Handle to the key to be freed

		public delegate bool CryptExportKeyDelegate(
			IntPtr hKey,          // handle to export key
			IntPtr hExpKey,       // handle to exporting key
			int dwBlobType,		// type of key blob to be exported 
			int dwFlags,			// valid flags = 0 for this export
			byte[] pbData,		// buffer to recieve key info
			ref int pdwDataLen);	// length of buff in bytes - updated to bytes written on return   

		public delegate bool CryptGenKeyDelegate(
			IntPtr hProv,         // Handle to the csp provider context
			int Algid,			// Algorithm identifier - We want to create a public/private key pair, but could use a symmetric alg
			uint dwFlags,         // Type of Key to generate
			ref IntPtr phKey);      // Handle of the resulting key pair, then exchange key

		public delegate bool CryptGetKeyParamDelegate(
			IntPtr hProv,
			uint dwParam,
			byte[] pbData,
			ref int dwDataLen,
			uint dwFlags);

		public delegate bool CryptGetProvParamDelegate(
			IntPtr hProv,
			uint dwParam,
			byte[] pbData,
			ref int dwDataLen,
			uint dwFlags);

		public delegate bool CryptGetUserKeyDelegate(
			IntPtr hProv,         // Handle to the provider context.
			int dwKeySpec,			// specification of the key to retrieve (signing or key exchange)
			ref IntPtr phUserKey);  // handle of the opened key

		public delegate bool CryptImportKeyDelegate(
			IntPtr hProv,         // Provider to use for the import
			byte[] pbData,	    // byte buffer containing key 
			int dwDataLen,     // length of the buffer in bytes
			IntPtr hPubKey,		// handle to an exchange or sig key within the csp used for decryption
			uint dwFlags,         // flags controlling key properties on import of key
			ref IntPtr phKey);      // new key retrieved

		public delegate bool CryptReleaseContextDelegate(
			IntPtr phProv,        // Handle to the hCertStore context to be released.
			uint dwFlags);            // Set to 0

		/// <summary>
		/// pMessage is a raw pointer to a buffer descriptor, so the descriptor and its buffers must
		/// stay fixed in memory until the call returns.
		/// </summary>
		public unsafe delegate int DecryptMessageDelegate(
			SecHandle phContext,  // Context to query
			void* pMessage,         // Buffers to use when encrypting/decrypting
			uint MessageSeqNo,  // Msg sequence number, used for stream ciphers.
			int* pfQOP);            // Quality of protection used or applied in flags

		public delegate int DeleteSecurityContextDelegate(
			SecHandle handle);        // IN/OUT - context to delete

		/// <summary>
		/// The argument order differs from DecryptMessageDelegate: here the QOP value comes second
		/// and the message pointer third, whereas decryption takes the message second and a QOP
		/// pointer last.
		/// </summary>
		public unsafe delegate int EncryptMessageDelegate(
			SecHandle phContext,  // IN  - Context to query
			uint pfQOP,			// IN  - Quality of protection to apply in flags
			void* pMessage,         // OUT - Buffers to use when encrypting/decrypting
			uint MessageSeqNo);	// IN  - Msg sequence number, used for stream ciphers.

		/// <summary>
		/// The native enumerator invokes this once per store, and a false return stops the
		/// enumeration; the delegate object has to stay referenced for the whole
		/// CertEnumSystemStore call.
		/// </summary>
		public delegate bool StoreEnumCallbackDelegate(
			IntPtr pvSystemStore,   // pointer to opened system store
			uint dwFlags,		    // dwflags
			IntPtr pStoreInfo,		// CERT_STORE_INFO - extra system store info
			IntPtr pvReserved,		// Reserved
			IntPtr pArg);			// pointer to sent in data

		#endregion
	}

	/// <summary>
	/// Certificate and credential helpers; every method passes its arguments on to a single
	/// certificate helper call.
	/// </summary>
	[
	EditorBrowsable(EditorBrowsableState.Never)
	]
	internal sealed class CertLib
	{
        internal sealed class CertMetadata
        {
            internal bool HasKey;
            internal long Timestamp;
            internal bool IsValid;
        }

		/// <summary>
		/// All TLS settings, the certificate handle and an existing credentials handle go to the
		/// helper in one call, and its handle is returned.
		/// </summary>
		public static SecHandle AcquireCredentials(int enabledProtocols, bool clientMode, bool authenticateClients, bool useDefaultCredentials, int cipherStrength, string enabledCipherSuites, 
			string provider, IntPtr certificate, SecHandle credentials)
		{
			return SFTPConnector10U.CertificateApi.AcquireCredentials(enabledProtocols, clientMode, authenticateClients, useDefaultCredentials, cipherStrength, enabledCipherSuites, provider, certificate, credentials);
		}


		public static void AddCertificateToStore(IntPtr hCertStore, IntPtr cert, int flags)
		{
			SFTPConnector10U.CertificateApi.AddCertificateToStore(hCertStore, cert, flags);
		}

		public static void AddEncodedCertToStore(IntPtr hCertStore, byte[] certBuff, int flags, ref IntPtr cert)
		{
			SFTPConnector10U.CertificateApi.AddEncodedCertToStore(hCertStore, certBuff, flags, ref cert);
		}

		public static void DeleteCertificatesFromStore(IntPtr hCertStore)
		{
			SFTPConnector10U.CertificateApi.DeleteCertificatesFromStore(hCertStore);
		}

		/// <summary>
		/// Equivalent to the four-argument overload with preferPrivateKey false.
		/// </summary>
		public static IntPtr FindCert(IntPtr hCertStore, string subject, byte[] encoded)
		{
			return SFTPConnector10U.CertificateApi.FindCert(hCertStore, subject, encoded, false);
		}

		public static IntPtr FindCert(IntPtr hCertStore, string subject, byte[] encoded, bool preferPrivateKey)
		{
			return SFTPConnector10U.CertificateApi.FindCert(hCertStore, subject, encoded, preferPrivateKey);
		}

		public static IntPtr FindCertIssuer(IntPtr hCertStore, string issuer, string serialNumber)
		{
			return SFTPConnector10U.CertificateApi.FindCertIssuer(hCertStore, issuer, serialNumber);
		}

		public static ArrayList GetChainSubjects(IntPtr storeCertificate)
		{
			return SFTPConnector10U.CertificateApi.GetChainSubjects(storeCertificate);
		}

		public static byte[] GetDEREncoded(IntPtr cert)
		{
			return SFTPConnector10U.CertificateApi.GetDEREncoded(cert);
		}

		public static string GetEffectiveDate(IntPtr cert)
		{
			return SFTPConnector10U.CertificateApi.GetEffectiveDate(cert);
		}

		public static string GetExpirationDate(IntPtr cert)
		{
			return SFTPConnector10U.CertificateApi.GetExpirationDate(cert);
		}

		public static int GetExtensionCount(IntPtr cert)
		{
			return SFTPConnector10U.CertificateApi.GetExtensionCount(cert);
		}

		public static string GetExtensionOid(IntPtr extension)
		{
			return SFTPConnector10U.CertificateApi.GetExtensionOid(extension);
		}

		public static byte[] GetExtensionValue(IntPtr extension)
		{
			return SFTPConnector10U.CertificateApi.GetExtensionValue(extension);
		}

		public static bool GetExtensionCritical(IntPtr extension)
		{
			return SFTPConnector10U.CertificateApi.GetExtensionCritical(extension);
		}

		public static string GetIssuer(IntPtr cert)
		{
			return SFTPConnector10U.CertificateApi.GetIssuer(cert);
		}

		/// <summary>
		/// Pass a cert and the previous extension pointer to step through extensions;
		/// GetExtensionCount gives how many there are to expect.
		/// </summary>
		public static IntPtr GetNextExtension(IntPtr cert, IntPtr extension)
		{
			return SFTPConnector10U.CertificateApi.GetNextExtension(cert, extension);
		}

		public static byte[] GetParamBuff(CERT_PUBLIC_KEY_INFO spki)
		{
			return SFTPConnector10U.CertificateApi.GetParamBuff(spki);
		}

		public static string GetPrivateKeyContainer(IntPtr storeCertificate)
		{
			return SFTPConnector10U.CertificateApi.GetPrivateKeyContainer(storeCertificate);
		}

		public static int GetPublicKeyLength(IntPtr cert)
		{
			return SFTPConnector10U.CertificateApi.GetPublicKeyLength(cert);
		}

		public static string GetPublicKeyAlgorithm(IntPtr cert)
		{
			return SFTPConnector10U.CertificateApi.GetPublicKeyAlgorithm(cert);
		}

		public static byte[] GetPublicKeyBlob(CERT_PUBLIC_KEY_INFO spki)
		{
			return SFTPConnector10U.CertificateApi.GetPublicKeyBlob(spki);
		}

		public static string GetSignatureAlgorithm(IntPtr cert)
		{
			return SFTPConnector10U.CertificateApi.GetSignatureAlgorithm(cert);
		}

		public static string GetSerialNumber(IntPtr cert)
		{
			return SFTPConnector10U.CertificateApi.GetSerialNumber(cert);
		}

		public static string GetSubject(IntPtr cert)
		{
			return SFTPConnector10U.CertificateApi.GetSubject(cert);
		}

		public static CERT_PUBLIC_KEY_INFO GetSubjectPublicKeyInfo(IntPtr cert)
		{
			return SFTPConnector10U.CertificateApi.GetSubjectPublicKeyInfo(cert);
		}

		public static string GetVersion(IntPtr cert)
		{
			return SFTPConnector10U.CertificateApi.GetVersion(cert);
		}

		/// <summary>
		/// The two overloads accept the PFX data either as a managed byte array or as an already
		/// prepared CRYPT_BLOB.
		/// </summary>
		public static IntPtr OpenPFXStore(byte[] pfxStore, string password)
		{
			return SFTPConnector10U.CertificateApi.OpenPFXStore(pfxStore, password);
		}

		public static IntPtr OpenPFXStore(CRYPT_BLOB pfxBlob, string password)
		{
			return SFTPConnector10U.CertificateApi.OpenPFXStore(pfxBlob, password);
		}

		public static string TransAlg(string lpszAlgOid)
		{
			return SFTPConnector10U.CertificateApi.TransAlg(lpszAlgOid);
		}

		public static string GetFriendlyName(IntPtr cert)
		{
			return SFTPConnector10U.CertificateApi.GetFriendlyName(cert);
		}
	}

	/// <summary>
	/// Wrappers over native system calls for errors, local memory, the performance counter and
	/// socket QoS.
	/// </summary>
	[
	EditorBrowsable(EditorBrowsableState.Never)
	]
	internal sealed class NSSystem
	{
		/// <summary>
		/// LayoutKind.Auto lets the runtime reorder fields, so this struct cannot be marshaled to
		/// native code by layout; it also holds a reference-type field.
		/// </summary>
		[StructLayout(LayoutKind.Auto)]
		internal struct ValidationState
		{
			internal bool IsEnabled;
			internal bool IsReady;
			internal bool IsComplete;
			internal SFTPConnector10U.IFileSink Info;
		}

		/// <summary>
		/// Memory obtained here is released through FreeHLocal.
		/// </summary>
		public static IntPtr AllocHLocal(int size)
		{
			return SFTPConnector10U.WinNativeMethods.AllocHLocal(size);
		}

		public static void ClearLastError()
		{
			SFTPConnector10U.WinNativeMethods.ClearLastError();
		}

		public static string FormatLastError()
		{
			return SFTPConnector10U.WinNativeMethods.GetSystemErrorMessage();
		}

		public static string FormatMessage(int messageId)
		{
			return SFTPConnector10U.WinNativeMethods.GetErrorMessage(messageId);
		}

		public static void FreeHLocal(ref IntPtr hMem)
		{
			// The handle is passed by ref, so the helper is able to write back to the caller's
			// variable.
			SFTPConnector10U.WinNativeMethods.FreeHLocal(ref hMem);
		}

		public static int GetLastError()
		{
			return SFTPConnector10U.WinNativeMethods.GetLastErrorCode();
		}

		public static byte[] PtrToByteArray(IntPtr ptr, int size)
		{
			return SFTPConnector10U.WinNativeMethods.CopyBytesFromPointer(ptr, size);
		}

		public static bool QueryPerformanceCounter(ref long lpPerformanceCount)
		{
			// Elapsed seconds are (end - start) / frequency; for example, 3,000,000 counts at a
			// frequency of 1,000,000 equals 3 seconds.
			return SFTPConnector10U.WinNativeMethods.TryQueryPerformanceCounter(ref lpPerformanceCount);
		}

		public static bool QueryPerformanceFrequency(ref long lpFrequency)
		{
			return SFTPConnector10U.WinNativeMethods.TryQueryPerformanceFrequency(ref lpFrequency);
		}

		public static bool QOSCloseHandle(IntPtr hQOSHandle)
		{
			return SFTPConnector10U.WinNativeMethods.CloseQosHandle(hQOSHandle);
		}

		/// <summary>
		/// Each of the three overloads adds one input to the previous one (endpoint, then DSCP
		/// value); the handle and the last flow id are passed by ref so the caller keeps that state
		/// between calls.
		/// </summary>
		public static void UpdateQOS(System.Net.Sockets.Socket oldSocket, System.Net.Sockets.Socket newSocket, ref IntPtr hQOSHandle, short QOSTrafficType, ref int QOSLastFlowId)
		{
			SFTPConnector10U.WinNativeMethods.SetQosParameters(oldSocket, newSocket, ref hQOSHandle, QOSTrafficType, ref QOSLastFlowId);
		}

		public static void UpdateQOS(System.Net.Sockets.Socket oldSocket, System.Net.Sockets.Socket newSocket, System.Net.EndPoint ep, ref IntPtr hQOSHandle, short QOSTrafficType, ref int QOSLastFlowId)
		{
			SFTPConnector10U.WinNativeMethods.SetQosParametersWithEndPoint(oldSocket, newSocket, ep, ref hQOSHandle, QOSTrafficType, ref QOSLastFlowId);
		}
	
		public static void UpdateQOS(System.Net.Sockets.Socket oldSocket, System.Net.Sockets.Socket newSocket, System.Net.EndPoint ep, ref IntPtr hQOSHandle, short QOSTrafficType, ref int QOSLastFlowId, int QOSDSCPValue)
		{
			SFTPConnector10U.WinNativeMethods.ApplySocketQos(oldSocket, newSocket, ep, ref hQOSHandle, QOSTrafficType, ref QOSLastFlowId, QOSDSCPValue);
		}
	}

	/// <summary>
	/// Error and time wrappers that go through a separate native time helper rather than the one
	/// NSSystem uses.
	/// </summary>
	[
	EditorBrowsable(EditorBrowsableState.Never)
	]
	internal sealed class RtlLib
	{
		public static string FormatLastError()
		{
			return SFTPConnector10U.WinTimeNativeMethods.GetLastErrorMessage();
		}

		public static int GetLastError()
		{
			return SFTPConnector10U.WinTimeNativeMethods.GetLastErrorCode();
		}

		public static bool GetSystemTime(ref SYSTEMTIME lpSystemTime)
		{
			return SFTPConnector10U.WinTimeNativeMethods.GetSystemTimeUtc(ref lpSystemTime);
		}

		/// <summary>
		/// A FILETIME counts 100-nanosecond intervals, so one second of SYSTEMTIME difference is
		/// 10,000,000 units.
		/// </summary>
		public static bool SystemTimeToFileTime(ref SYSTEMTIME lpSystemTime, ref MYFILETIME lpFileTime)
		{
			return SFTPConnector10U.WinTimeNativeMethods.ConvertSystemTimeToFileTime(ref lpSystemTime, ref lpFileTime);
		}
	}

	/// <summary>
	/// Thin instance wrapper that owns one blob holder and forwards each call to it.
	/// </summary>
	[
	EditorBrowsable(EditorBrowsableState.Never)
	]
	internal sealed class CAPIBlob
	{
		/// <summary>
		/// Set in the constructor, so the instance methods never see it null.
		/// </summary>
		private SFTPConnector10U.CertBlobHolder blob = null;


		public CAPIBlob()
		{
			blob = new SFTPConnector10U.CertBlobHolder();
		}

		public void Allocate(int size)
		{
			blob.Allocate(size);
		}

		public CRYPT_BLOB GetBlob()
		{
			return blob.GetBlob();
		}

		public void EncodeName(string name)
		{
			blob.EncodeName(name);
		}
	}
}
