/*
 * Wraps the Windows CryptoAPI, certificate store and SSPI calls used to handle certificates and
 * keys. WinSSL holds the constants and the delegate fields for the native functions. Its static
 * constructor binds every delegate to a WinCE or a desktop entry point, and this happens before
 * the first static field or method of WinSSL is used. SMIMECryptProv works out a provider type
 * from a provider name, opens a handle through WinSSL.CryptAcquireContext, and keeps that handle
 * until Release returns it through CryptReleaseContext. CertLib and most WinSSL methods pass their
 * arguments unchanged to helper classes and return the result. NSSystemException is thrown when no
 * provider handle can be acquired.
 */
namespace nsoftware.Sys.Internal.Public {
using System;
using nsoftware.Sys;
using System.Collections;
using System.Security.Cryptography;
using System.ComponentModel;

/// <summary>
/// Exception thrown by SMIMECryptProv when a cryptographic provider context cannot be acquired, in
/// both the first attempt and the retry that creates a new key set.
/// </summary>
internal sealed class NSSystemException : System.Exception
 {

  /// <summary>
  /// Chains to the two-argument constructor with a null inner exception, so InnerException is null
  /// for message-only errors.
  /// </summary>
  public NSSystemException(string message):this(null, message) {

  }

  /// <summary>
  /// The inner exception is handed to System.Exception together with the message, so callers can
  /// still reach the native-side failure that caused it.
  /// </summary>
  public NSSystemException(System.Exception e, string message):base(message, e) {

    }

  /// <summary>
  /// Gets its text from a helper, which is given this exception as its first argument, and returns
  /// that text unchanged.
  /// </summary>
  public string GetMessage() {
	System.String LRVAR = AS2Connector34y.FeedItemCallback.GetExceptionMessage<System.Exception>(this, '˫', 669);
	return LRVAR;
}

  /// <summary>
  /// Turns the bytes into text with the Encoding.GetString of whatever Encoding subclass is passed
  /// in. The result depends entirely on that encoding, for example UTF8 versus ASCII for bytes
  /// above 0x7F.
  /// </summary>
  internal static string DecodeText<T0>(T0 encoding, byte[] data, short key1, char key2) where T0 : System.Text.Encoding {
	string text = encoding.GetString(data);
	return text;
  }

  internal static string GetUriUserInfo<T0>(T0 uri, int key1, int key2) where T0 : System.Uri {
	string userInfo = uri.UserInfo;
	return userInfo;
  }
}

 /// <summary>
 /// Holds at most one CryptoAPI provider handle in Prov. The constructor acquires it, Deref exposes
 /// it, and Release frees it. The handle is IntPtr.Zero when no provider name was given or after
 /// Release.
 /// </summary>
 internal sealed class SMIMECryptProv {

  // provider type constants
  private const uint NTE_BAD_KEYSET = 0x80090016;
  /// <summary>
  /// The PROV_* values are the dwProvType codes passed to CryptAcquireContext. GetProvType picks
  /// one of them from the provider name.
  /// </summary>
  private const int PROV_RSA_FULL = 1;
  private const int PROV_RSA_SIG = 2;
  private const int PROV_DSS = 3;
  private const int PROV_FORTEZZA = 4;
  private const int PROV_MS_EXCHANGE = 5;
  private const int PROV_SSL = 6;
  private const int PROV_RSA_SCHANNEL = 12;
  private const int PROV_DSS_DH = 13;
  private const int PROV_EC_ECDSA_SIG = 14;
  private const int PROV_EC_ECNRA_SIG = 15;
  private const int PROV_EC_ECDSA_FULL = 16;
  private const int PROV_EC_ECNRA_FULL = 17;
  private const int PROV_DH_SCHANNEL = 18;
  private const int PROV_SPYRUS_LYNKS = 20;
  private const int PROV_RNG = 21;
  private const int PROV_INTEL_SEC = 22;
  private const int PROV_REPLACE_OWF = 23;
  private const int PROV_RSA_AES = 24;

  /// <summary>
  /// Native provider handle. IntPtr.Zero means that nothing is held and that Release has nothing to
  /// free.
  /// </summary>
  private IntPtr Prov = IntPtr.Zero;

  /// <summary>
  /// Frees the handle at most once: it is reset to IntPtr.Zero right after CryptReleaseContext, so
  /// repeated calls, or calls on an instance that never acquired anything, do nothing.
  /// </summary>
  public void Release() {
	if ((Prov == IntPtr.Zero)) {
	} else {
      WinSSL.CryptReleaseContext(Prov, 0);
	  Prov = IntPtr.Zero;
	}
  }

  /// <summary>
  /// Returns the raw handle without transferring ownership. The caller must not use it after
  /// Release, because by then the native context is gone.
  /// </summary>
  public IntPtr Deref() {
	IntPtr LRVAR = Prov;
	return LRVAR;
}

  /// <summary>
  /// Acquires with no extra flags. This is the same as passing dwFlags = 0 to the main constructor.
  /// </summary>
  public SMIMECryptProv(string lpProvider):this(lpProvider, 0){

  }

  /// <summary>
  /// The provider name may carry a ":type" suffix. GetProvType takes it by ref, removes the suffix
  /// and returns the type. For example, "Some CSP:24" becomes the name "Some CSP" with type 24, and
  /// that stripped name is what CryptAcquireContext receives.
  /// </summary>
  public SMIMECryptProv(string lpProvider, uint dwFlags) {

	uint type = GetProvType(ref lpProvider);
	// A null container name asks CryptoAPI for the default key container of the provider.
	string nothing = null;
	// Prov is still IntPtr.Zero from its field initializer at this point, so this call frees
	// nothing in a new instance.
	Release();
	// A null name, or one for which the length helper returns 0, skips acquisition entirely. The
	// object is then still built, but Deref returns IntPtr.Zero.
	if (((lpProvider == null)) || ((AS2Connector34y.HashDeriveBytes.GetStringLength<System.String>(lpProvider, 'Ɯ', 'Ə') == 0))) {
	} else {
	  if (!(WinSSL.CryptAcquireContext(ref Prov, nothing, lpProvider, type, dwFlags))) {
		// NTE_BAD_KEYSET is stored as uint 0x80090016, which is above int.MaxValue. The unchecked
		// cast turns it into the negative int that GetLastError reports, so the comparison can
		// match.
		if ((RtlLib.GetLastError() == unchecked((int)NTE_BAD_KEYSET))) {
		  // The key container does not exist yet, so the call is retried with CRYPT_NEWKEYSET OR'd
		  // into the caller's flags to create it. Any failure here throws.
		  if (!(WinSSL.CryptAcquireContext(ref Prov, nothing, lpProvider, type, WinSSL.CRYPT_NEWKEYSET | dwFlags))) {
			throw new NSSystemException("Could not acquire CSP.");
		  } else {
		  }
		} else {
		  // Any failure other than a missing key set is not retried and throws at once, which
		  // leaves Prov at IntPtr.Zero.
		  throw new NSSystemException("Could not acquire CSP.");
		}
	  } else {
	  }
	}
  }

  /// <summary>
  /// Maps a provider name to a provider type. The name is modified in place when it has a ":type"
  /// suffix. Null or empty input gives PROV_RSA_FULL (1).
  /// </summary>
  public static UInt32 GetProvType(ref string provider) {
	int cmaPos;
	uint provType;
	// For multiple providers, the provider names will be stored as {provName}:{provType}
	if ((provider == null) || ((AS2Connector34y.HashDeriveBytes.GetStringLength<System.String>(provider, 'ɧ', 'ɴ') == 0))) {
	  return ((uint) PROV_RSA_FULL);
	} else {
	  cmaPos = AS2Connector34y.EdiElementNode2.IndexOfChar<System.String>(provider, ':', 915, 902);
	  // A colon at index 0 (no name before it) or a missing colon skips suffix parsing and goes
	  // straight to matching by name. For "Name:13", cmaPos is 4, the text after it gives 13, and
	  // the name becomes "Name".
	  if (!((cmaPos <= 0))) {
		try {
		  // The type is parsed before the name is cut. If either step throws, the catch leaves
		  // provider unchanged, colon included, and the name checks below run on it.
		  provType = AS2Connector34y.RsaPublicKeySpec.ParseUnsigned<System.String>(AS2Connector34y.SubstringHelper.GetSubstring<System.String>(provider, (cmaPos + 1), 614, 527), '9', 44);
		  provider = AS2Connector34y.PatternScanner.ExtractSubstring<System.String>(provider, (0), cmaPos, 623, 557);
		  return provType;
		}  catch (System.Exception) {
		}

	  } else {
	  }
	  // Names are compared with ignoreCase set to true. The two DSS and Diffie-Hellman providers,
	  // Base and Enhanced, both map to PROV_DSS_DH (13).
	  if ((AS2Connector34y.SspiNative.CompareText<System.String, System.String>(provider, "Microsoft Base DSS and Diffie-Hellman Cryptographic Provider", (true), 770, 812) == 0)) {
		return ((uint) PROV_DSS_DH);
	  } else {
        if ((AS2Connector34y.SspiNative.CompareText<System.String, System.String>(provider, "Microsoft Base DSS Cryptographic Provider", (true), 301, 259) == 0)) {
		  return ((uint) PROV_DSS);
		} else {
          if ((AS2Connector34y.SspiNative.CompareText<System.String, System.String>(provider, "Microsoft DH SChannel Cryptographic Provider", (true), 720, 766) == 0)) {
		    return ((uint) PROV_DH_SCHANNEL);
		  } else {
            if ((AS2Connector34y.SspiNative.CompareText<System.String, System.String>(provider, "Microsoft Enhanced DSS and Diffie-Hellman Cryptographic Provider", (true), 804, 778) == 0)) {
		      return ((uint) PROV_DSS_DH);
		    } else {
              if ((AS2Connector34y.SspiNative.CompareText<System.String, System.String>(provider, "Microsoft Enhanced RSA and AES Cryptographic Provider", (true), 102, 72) == 0)) {
		        return ((uint) PROV_RSA_AES);
		      } else {
                // Any name that matches none of the listed providers, including one that still
                // contains a colon after a failed parse, falls through to PROV_RSA_FULL (1).
                if ((String.Compare(provider, "Microsoft RSA SChannel Cryptographic Provider",(true))== 0)) {
				  return ((uint) PROV_RSA_SCHANNEL);
				} else {
				  return ((uint) PROV_RSA_FULL);
				}
		      }
		    }
		  }
		}
	  }
	}
  }
 }

/// <summary>
/// Static holder for the CryptoAPI, certificate and SSPI constants and for the native entry points.
/// The class is hidden from editor browsing.
/// </summary>
[global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
internal sealed class WinSSL {

  public WinSSL() {
  }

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

  // constants
  public const int AT_KEYEXCHANGE = 1;
  public const int AT_SIGNATURE = 2;
  public const int CERT_COMPARE_SHIFT = 16; //constants

  public const int CERT_COMPARE_ANY = 0;
  public const int CERT_COMPARE_NAME = 2;
  
  public const int CERT_COMPARE_NAME_STR_A = 7;
  public const int CERT_COMPARE_NAME_STR_W = 8;

  public const int CERT_FIND_ANY = 0;
  /// <summary>
  /// Find types combine a compare code, shifted left by CERT_COMPARE_SHIFT, with the info flag. For
  /// example, CERT_FIND_SUBJECT_NAME = (2 &lt;&lt; 16) | 7 = 131079, and the STR_A and STR_W
  /// variants are 458759 and 524295. Using CERT_INFO_SUBJECT_FLAG before its declaration is fine,
  /// because C# constants do not depend on their order.
  /// </summary>
  public const int CERT_FIND_SUBJECT_NAME = (CERT_COMPARE_NAME << CERT_COMPARE_SHIFT | CERT_INFO_SUBJECT_FLAG); //constants
  public const int CERT_FIND_SUBJECT_STR_A = (CERT_COMPARE_NAME_STR_A << CERT_COMPARE_SHIFT | CERT_INFO_SUBJECT_FLAG); //constants
  public const int CERT_FIND_SUBJECT_STR_W = (CERT_COMPARE_NAME_STR_W << CERT_COMPARE_SHIFT | CERT_INFO_SUBJECT_FLAG); //constants

  public const int CERT_INFO_SUBJECT_FLAG = 7;

  public const int CERT_KEY_PROV_INFO_PROP_ID = 2; //constants
  public const int CERT_KEY_SPEC_PROP_ID = 6; //constants
  public const int CERT_FRIENDLY_NAME_PROP_ID = 11;

  /// <summary>
  /// Disposition values for CertAddCertificateContextToStore. They control what happens when the
  /// store already holds a matching certificate.
  /// </summary>
  public const int CERT_STORE_ADD_NEW = 1; //constants
  public const int CERT_STORE_ADD_USE_EXISTING = 2;
  public const int CERT_STORE_ADD_REPLACE_EXISTING = 3;
  public const int CERT_STORE_ADD_ALWAYS = 4;
  public const int CERT_STORE_ADD_REPLACE_EXISTING_INHERIT_PROPERTIES = 5;
  public const int CERT_STORE_ADD_NEWER = 6;
  public const int CERT_STORE_ADD_NEWER_INHERIT_PROPERTIES = 7;

  public const int CERT_STORE_PROV_MSG = 1;
  public const int CERT_STORE_PROV_MEMORY = 2;
  public const int CERT_STORE_PROV_FILE = 3;
  public const int CERT_STORE_PROV_REG = 4;

  public const int CERT_V1 = 0; //constants
  public const int CERT_V2 = 1;
  public const int CERT_V3 = 2;

  //acquire flags
  public const int CRYPT_ACQUIRE_CACHE_FLAG = 0x00000001;
  public const int CRYPT_ACQUIRE_USE_PROV_INFO_FLAG = 0x00000002;
  public const int CRYPT_ACQUIRE_COMPARE_KEY_FLAG = 0x00000004;
  //encode/decode flags
  public const int CRYPT_ENCODE_DECODE_NONE = 0;
  //encode/decode versions
  public const int X509_CERT = 1;
  public const int X509_CERT_TO_BE_SIGNED = 2;
  public const int X509_CERT_CRL_TO_BE_SIGNED = 3;
  public const int X509_CERT_REQUEST_TO_BE_SIGNED = 4;
  public const int X509_EXTENSIONS = 5;
  public const int X509_NAME_VALUE = 6;
  public const int X509_NAME = 7;
  public const int X509_PUBLIC_KEY_INFO = 8;
  //provider flags //constants
  public const int CRYPT_EXPORTABLE = 1;
  public const int CRYPT_USER_PROTECTED = 2;
  public const int CRYPT_CREATE_SALT = 4;
  public const int CRYPT_UPDATE_KEY = 8;
  /// <summary>
  /// CRYPT_NO_SALT and CRYPT_RECIPIENT both equal 0x10, and CRYPT_PREGEN and CRYPT_INITIATOR both
  /// equal 0x40. A flag word alone cannot say which of the two names was meant.
  /// </summary>
  public const int CRYPT_NO_SALT = 0x10;
  public const int CRYPT_PREGEN = 0x40;
  public const int CRYPT_RECIPIENT = 0x10;
  public const int CRYPT_INITIATOR = 0x40;
  public const int CRYPT_ONLINE = 0x80;
  public const int CRYPT_SF = 0x100;
  public const int CRYPT_CREATE_IV = 0x200;
  public const int CRYPT_KEK = 0x400;
  public const int CRYPT_DATA_KEY = 0x800;
  public const int CRYPT_VOLATILE = 0x1000;
  public const int CRYPT_SGCKEY = 0x2000;
  /// <summary>
  /// These are uint because CRYPT_VERIFYCONTEXT (0xF0000000) does not fit in int. The
  /// SMIMECryptProv constructor ORs CRYPT_NEWKEYSET with the caller's uint flags.
  /// </summary>
  public const uint CRYPT_VERIFYCONTEXT = 0xF0000000;
  public const uint CRYPT_NEWKEYSET = 0x00000008;
  public const uint CRYPT_DELETEKEYSET = 0x00000010;
  public const uint CRYPT_MACHINE_KEYSET = 0x00000020;
  public const uint CRYPT_SILENT = 0x00000040;

  // ISC_REQ constants
  public const int ISC_REQ_REPLAY_DETECT = 0x00000004;
  public const int ISC_REQ_SEQUENCE_DETECT = 0x00000008;
  public const int ISC_REQ_CONFIDENTIALITY = 0x00000010;
  public const int ISC_REQ_ALLOCATE_MEMORY = 0x00000100;
  public const int ISC_RET_EXTENDED_ERROR = 0x00004000;
  public const int ISC_REQ_STREAM = 0x00008000;
  // alert flags
  public const int SCHANNEL_RENEGOTIATE = 0;
  public const int SCHANNEL_SHUTDOWN = 1;
  public const int SCHANNEL_ALERT = 2;

  public const uint TLS1_ALERT_WARNING = 1;
  public const uint TLS1_ALERT_FATAL = 2;

  public const int X509_ASN_ENCODING = 0x00000001;
  public const int PKCS_7_ASN_ENCODING = 0x00010000;
  /// <summary>
  /// Equal to PKCS_7_ASN_ENCODING | X509_ASN_ENCODING (0x00010000 | 0x00000001). It is the usual
  /// encoding argument when both message and certificate encodings are accepted.
  /// </summary>
  public const int MY_ENCODING = 0x00010001;//PKCS_7_ASN_ENCODING | X509_ASN_ENCODING;

  // MD2
  public const int CALG_MD2 = ((4 << 13) | 0x0001);
  // MD4
  public const int CALG_MD4 = ((4 << 13) | 0x0002);
  // MD5
  public const int CALG_MD5 = ((4 << 13) | 0x0003);
  // SHA
  public const int CALG_SHA = ((4 << 13) | 0x0004);
  /// <summary>
  /// Hash algorithm ids are class 4 &lt;&lt; 13 = 32768 plus a sub-id, so MD2 through MAC are 32769
  /// to 32773. CALG_SHA and CALG_SHA1 are the same value.
  /// </summary>
  public const int CALG_SHA1 = ((4 << 13) | 0x0004);
  // Message Authentication
  public const int CALG_MAC = ((4 << 13) | 0x0005);

  /// <summary>
  /// The SSPI delegate types let the static constructor point the same call sites at different
  /// native exports on different platforms.
  /// </summary>
  public unsafe delegate int DecryptMessageDelegate(SecHandle phContext, void* pMessage, uint MessageSeqNo, int* pfQOP);

  public delegate int DeleteSecurityContextDelegate(SecHandle handle);

  public unsafe delegate int EncryptMessageDelegate(SecHandle phContext, uint pfQOP, void* pMessage, uint MessageSeqNo);

  public delegate int ApplyControlTokenDelegate(SecHandle PCtxtHandle, ref SecBufferDesc PSecBufferDesc);

  /// <summary>
  /// The four SSPI delegates start as null here and are assigned in the static constructor. Static
  /// field initializers run before the constructor body, so this null does not overwrite the
  /// binding.
  /// </summary>
  public static DeleteSecurityContextDelegate DeleteSecurityContext = null;

  public static DecryptMessageDelegate DecryptMessage = null;

  public static EncryptMessageDelegate EncryptMessage = null;

  public static ApplyControlTokenDelegate ApplyControlToken = null;
    
  /// <summary>
  /// Two independent platform checks. The first chooses one of three SSPI function sets, and the
  /// second chooses between two CryptoAPI sets, so Win32Windows gets its own SSPI functions but the
  /// desktop CryptoAPI ones.
  /// </summary>
  static unsafe WinSSL() { //static initializer
    switch (AS2Connector34y.DotUnstuffStream.GetPlatform<System.OperatingSystem>(AS2Connector34y.CipherBase.GetOSVersion(454, 'ƚ'), 254, 'Ë')) {
		// WinCE is bound to the Secur32-suffixed exports and to the Seal/Unseal names for
		// encrypting and decrypting.
		case System.PlatformID.WinCE:
		  DeleteSecurityContext = AS2Connector34y.NativeSecurity.DeleteSecurityContextSecur32;
		  DecryptMessage = AS2Connector34y.NativeSecurity.UnsealMessage;
		  EncryptMessage = AS2Connector34y.NativeSecurity.SealMessage;
		  ApplyControlToken = AS2Connector34y.NativeSecurity.ApplyControlTokenSecur32;
		  break;
		// Win32Windows is bound to the Schannel-suffixed exports.
		case System.PlatformID.Win32Windows:
		  DeleteSecurityContext = AS2Connector34y.NativeSecurity.DeleteSecurityContextSchannel;
		  DecryptMessage = AS2Connector34y.NativeSecurity.UnsealMessageSchannel;
		  EncryptMessage = AS2Connector34y.NativeSecurity.SealMessageSchannel;
		  ApplyControlToken = AS2Connector34y.NativeSecurity.ApplyControlTokenSchannel;
		  break;
		case System.PlatformID.Win32NT:
		// Win32NT and any platform not listed use the plain export names.
		default:
		  DeleteSecurityContext = AS2Connector34y.NativeSecurity.DeleteSecurityContext;
		  DecryptMessage = AS2Connector34y.NativeSecurity.DecryptMessage;
		  EncryptMessage = AS2Connector34y.NativeSecurity.EncryptMessage;
		  ApplyControlToken = AS2Connector34y.NativeSecurity.ApplyControlToken;
		  break;
		}
	// Only WinCE uses the CoreDll-suffixed CryptoAPI exports. Every other platform gets the
	// default names.
	if ((AS2Connector34y.DotUnstuffStream.GetPlatform<System.OperatingSystem>(AS2Connector34y.CipherBase.GetOSVersion(552, 'ɴ'), 1000, 'ϝ') == System.PlatformID.WinCE)) {
	  CryptAcquireContext = AS2Connector34y.NativeSecurity.CryptAcquireContextCoreDll;
	  CryptReleaseContext = AS2Connector34y.NativeSecurity.CryptReleaseContextCoreDll;
	  CryptGenKey = AS2Connector34y.NativeSecurity.CryptGenKeyCoreDll;
	  CryptDestroyKey = AS2Connector34y.NativeSecurity.CryptDestroyKeyCoreDll;
	  CryptGetProvParam = AS2Connector34y.NativeSecurity.CryptGetProvParamCoreDll;
	  CryptGetKeyParam = AS2Connector34y.NativeSecurity.CryptGetKeyParamCoreDll;
	  CryptGetUserKey = AS2Connector34y.NativeSecurity.CryptGetUserKeyCoreDll;
	  CryptExportKey = AS2Connector34y.NativeSecurity.CryptExportKeyCoreDll;
	  CryptImportKey = AS2Connector34y.NativeSecurity.CryptImportKeyCoreDll;
	} else {
	  CryptAcquireContext = AS2Connector34y.NativeSecurity.CryptAcquireContext;
	  CryptReleaseContext = AS2Connector34y.NativeSecurity.CryptReleaseContext;
	  CryptGenKey = AS2Connector34y.NativeSecurity.CryptGenKey;
	  CryptDestroyKey = AS2Connector34y.NativeSecurity.CryptDestroyKey;
	  CryptGetProvParam = AS2Connector34y.NativeSecurity.CryptGetProvParam;
	  CryptGetKeyParam = AS2Connector34y.NativeSecurity.CryptGetKeyParam;
	  CryptGetUserKey = AS2Connector34y.NativeSecurity.CryptGetUserKey;
	  CryptExportKey = AS2Connector34y.NativeSecurity.CryptExportKey;
	  CryptImportKey = AS2Connector34y.NativeSecurity.CryptImportKey;
	}
  }

  /// <summary>
  /// CryptoAPI signatures stored as delegates, so the exports chosen in the static constructor can
  /// be called through one set of fields. They return false on failure, and the error code is then
  /// read through GetLastError.
  /// </summary>
  public delegate bool CryptAcquireContextDelegate(ref IntPtr phProv, string pszContainer, string pszProvider, uint dwProvType, uint dwFlags);

  public delegate bool CryptReleaseContextDelegate (IntPtr phProv, uint dwFlags);

  public delegate bool CryptGenKeyDelegate(IntPtr hProv, Int32 Algid, uint dwFlags, ref IntPtr phKey);

  public delegate bool CryptDestroyKeyDelegate(IntPtr phKey);

  public delegate bool CryptGetProvParamDelegate(IntPtr hProv, uint dwParam, byte[] pbData, ref int dwDataLen, uint dwFlags);

  public delegate bool CryptGetKeyParamDelegate(IntPtr hProv, uint dwParam, byte[] pbData, ref int dwDataLen, uint dwFlags);

  public delegate bool CryptGetUserKeyDelegate(IntPtr hProv, Int32 dwKeySpec, ref IntPtr phUserKey);

  public delegate bool CryptExportKeyDelegate(IntPtr hKey, IntPtr hExpKey, Int32 dwBlobType, Int32 dwFlags, byte[] pbData, ref int pdwDataLen);

  public delegate bool CryptImportKeyDelegate(IntPtr hProv, byte[] pbData, Int32 dwDataLen, IntPtr hPubKey, uint dwFlags, ref IntPtr phKey);

  /// <summary>
  /// Assigned only in the static constructor. SMIMECryptProv calls CryptAcquireContext and
  /// CryptReleaseContext through these fields.
  /// </summary>
  public static CryptAcquireContextDelegate CryptAcquireContext;

  public static CryptReleaseContextDelegate CryptReleaseContext;

  public static CryptGenKeyDelegate CryptGenKey;

  public static CryptDestroyKeyDelegate CryptDestroyKey;

  public static CryptGetProvParamDelegate CryptGetProvParam;

  public static CryptGetKeyParamDelegate CryptGetKeyParam;

  public static CryptGetUserKeyDelegate CryptGetUserKey;

  public static CryptExportKeyDelegate CryptExportKey;

  public static CryptImportKeyDelegate CryptImportKey;

  public static bool CertCloseStore(IntPtr hCertStore, int dwFlags) {
	bool LRVAR = AS2Connector34y.NativeSecurity.CertCloseStore(hCertStore, dwFlags);
	return LRVAR;
}

  public static IntPtr CertCreateCertificateContext(int dwCertEncodingType, byte[] pbCertEncoded, int cbCertEncoded) {
	IntPtr LRVAR = AS2Connector34y.NativeSecurity.CertCreateCertificateContext(dwCertEncodingType, pbCertEncoded, cbCertEncoded);
	return LRVAR;
}

  public static bool CryptDecodeObject(Int32 dwCertEncodingType, Int32 lpszStructType, byte[] pbEncoded, int cbEncoded, Int32 dwFlags, byte[] pvStructInfo, ref int pcbStructInfo) {
    bool LRVAR = AS2Connector34y.NativeSecurity.CryptDecodeObject(dwCertEncodingType, lpszStructType, pbEncoded, cbEncoded, dwFlags, pvStructInfo, ref pcbStructInfo);
	return LRVAR;
}

  /// <summary>
  /// The certificate handle is turned into a CERT_CONTEXT pointer, and null is passed for the
  /// output context, so no copy of the context that was added in the store is returned.
  /// </summary>
  public static unsafe bool CertAddCertificateContextToStore(IntPtr hCertStore, IntPtr pCertContext, Int32 dwAddDisposition) {
	bool LRVAR = AS2Connector34y.NativeSecurity.CertAddCertificateContextToStore(hCertStore, (CERT_CONTEXT*)CSystemCrypto.ToCertContextPointer(pCertContext, 'î', 195), dwAddDisposition, null);
	return LRVAR;
}

  public static bool CertDeleteCertificateFromStore(IntPtr CertContext) {
	bool LRVAR = AS2Connector34y.NativeSecurity.CertDeleteCertificateFromStore(CertContext);
	return LRVAR;
}

  /// <summary>
  /// The handle is converted to a CERT_CONTEXT pointer and back. The caller receives the handle
  /// returned by the native duplicate call.
  /// </summary>
  public static unsafe IntPtr CertDuplicateCertificateContext(IntPtr certContext) {
	IntPtr LRVAR = AS2Connector34y.PointerHelper.ToIntPtr((void*)AS2Connector34y.NativeSecurity.CertDuplicateCertificateContext((CERT_CONTEXT*)CSystemCrypto.ToCertContextPointer(certContext, 'ʙ', 692)), 660, 758);
	return LRVAR;
}

  public static bool CertEnumSystemStore(Int32 dwFlags, IntPtr pvSystemStoreLocationPara, IntPtr pvArg, StoreEnumCallbackDelegate pfnEnum) {
    bool LRVAR = AS2Connector34y.NativeSecurity.CertEnumSystemStore(dwFlags, pvSystemStoreLocationPara, pvArg, pfnEnum);
	return LRVAR;
}
  /// <summary>
  /// Callback signature that CertEnumSystemStore invokes for each store. Returning true continues
  /// the enumeration.
  /// </summary>
  public delegate bool StoreEnumCallbackDelegate(IntPtr pvSystemStore, uint dwFlags, IntPtr pStoreInfo, IntPtr pvReserved, IntPtr pArg);

  /// <summary>
  /// pPrevCertContext is the context returned by the previous call, and IntPtr.Zero starts a new
  /// search. Repeating the call with the last result walks through every match until IntPtr.Zero
  /// comes back.
  /// </summary>
  public static unsafe  IntPtr CertFindCertificateInStore(IntPtr hCertStore, int dwCertEncodingType, int dwFindFlags, int dwFindType, IntPtr pvFindPara, IntPtr pPrevCertContext) {
	IntPtr LRVAR = AS2Connector34y.PointerHelper.ToIntPtr((void*)AS2Connector34y.NativeSecurity.CertFindCertificateInStore(hCertStore, dwCertEncodingType, dwFindFlags, dwFindType, pvFindPara, (CERT_CONTEXT*)CSystemCrypto.ToCertContextPointer(pPrevCertContext, 'έ', 896)), 926, 1020);
	return LRVAR;
}

  public static void CertFreeCertificateChain(IntPtr pChainContext) {
	AS2Connector34y.NativeSecurity.CertFreeCertificateChain(pChainContext);
}

  public static unsafe int CertFreeCertificateContext(IntPtr certContext) {
	int LRVAR = AS2Connector34y.NativeSecurity.CertFreeCertificateContext((CERT_CONTEXT*)CSystemCrypto.ToCertContextPointer(certContext, 'ȏ', 546));
	return LRVAR;
}

  /// <summary>
  /// Pass IntPtr.Zero for pvData to get the required size in pcbData, then call again with a buffer
  /// of that size.
  /// </summary>
  public static unsafe bool CertGetCertificateContextProperty(IntPtr pCertContext, int dwPropId, IntPtr pvData, ref int pcbData) {
	bool LRVAR = AS2Connector34y.NativeSecurity.CertGetCertificateContextProperty((CERT_CONTEXT*)CSystemCrypto.ToCertContextPointer(pCertContext, 'Ż', 342), dwPropId, pvData, ref pcbData);
	return LRVAR;
}

  public static IntPtr CertOpenStore(int lpszStoreProvider, int dwEncodingType, IntPtr hCryptProv, int dwFlags, string pvPara) {
	IntPtr LRVAR = AS2Connector34y.NativeSecurity.CertOpenStore(lpszStoreProvider, dwEncodingType, hCryptProv, dwFlags, pvPara);
	return LRVAR;
}

  /// <summary>
  /// Passes the provider type, key flags and container characters to
  /// NativeSecurity.SetCertificateKeyProvInfo instead of a property id and a data pointer.
  /// </summary>
  public static bool CertSetCertificateContextProperty(IntPtr storeCertificate, uint provType, uint keyFlags, char[] wszContainer) {
	bool LRVAR = AS2Connector34y.NativeSecurity.SetCertificateKeyProvInfo(storeCertificate, provType, keyFlags, wszContainer);
	return LRVAR;
}

  /// <summary>
  /// Null is passed for the reserved parameter. pfCallerFreeProv reports whether the caller must
  /// release the returned hCryptProv.
  /// </summary>
  public static unsafe bool CryptAcquireCertificatePrivateKey(IntPtr pCert, int dwFlags, ref IntPtr hCryptProv, ref int pdwKeySpec, ref bool pfCallerFreeProv) {
	bool LRVAR = AS2Connector34y.NativeSecurity.CryptAcquireCertificatePrivateKey((CERT_CONTEXT*)CSystemCrypto.ToCertContextPointer(pCert, 'ʲ', 671), dwFlags, null, ref hCryptProv, ref pdwKeySpec, ref pfCallerFreeProv);
	return LRVAR;
}

  public static string CryptFindOIDInfoReturnString(uint dwKeyType, byte[] pvKey, Int32 dwGroupId) {
	string LRVAR = AS2Connector34y.NativeSecurity.GetOidName(dwKeyType, pvKey, dwGroupId);
	return LRVAR;
}

  /// <summary>
  /// Passes the address of the blob parameter together with the password, a null reserved pointer
  /// and the export flags.
  /// </summary>
  public static unsafe bool PFXExportCertStore(IntPtr hCertStore, CRYPT_BLOB blob, string password, uint flags) {
	bool LRVAR = AS2Connector34y.NativeSecurity.PFXExportCertStoreEx(hCertStore, (void*)(&blob), password, null, flags);
	return LRVAR;
}
}

/// <summary>
/// Facade over CertificateHelper. Each method forwards its arguments and returns the result
/// unchanged, with no checks of its own.
/// </summary>
[global::System.ComponentModel.EditorBrowsable(global::System.ComponentModel.EditorBrowsableState.Never)]
internal sealed class CertLib {
  /// <summary>
  /// Returns the SecHandle produced by CertificateHelper.AcquireCredentials for the given protocol,
  /// cipher and certificate settings. The credentials argument is passed through to that helper.
  /// </summary>
  public static SecHandle AcquireCredentials(int enabledProtocols, bool clientMode, bool authenticateClients, bool useDefaultCredentials, int cipherStrength,
    string enabledCipherSuites, string provider, IntPtr certificate, SecHandle credentials) {
	SecHandle LRVAR = AS2Connector34y.CertificateHelper.AcquireCredentials(enabledProtocols, clientMode, authenticateClients, useDefaultCredentials, cipherStrength, enabledCipherSuites, provider, certificate, credentials);
	return LRVAR;
}

  public static void AddCertificateToStore(IntPtr hCertStore, IntPtr cert, int flags) {
	AS2Connector34y.CertificateHelper.AddCertificate(hCertStore, cert, flags);
}

  public static void AddEncodedCertToStore(IntPtr hCertStore, byte[] certBuff, int flags, ref IntPtr cert) {
	AS2Connector34y.CertificateHelper.AddEncodedCertificate(hCertStore, certBuff, flags, ref cert);
}

  /// <summary>
  /// Passes only the store handle to CertificateHelper.AcquireProviderContexts and returns nothing.
  /// </summary>
  public static void DeleteCertificatesFromStore(IntPtr hCertStore) {
	AS2Connector34y.CertificateHelper.AcquireProviderContexts(hCertStore);
}

  /// <summary>
  /// Same search as the four-argument overload with preferPrivateKey set to false.
  /// </summary>
  public static IntPtr FindCert(IntPtr hCertStore, string subject, byte[] encoded) {
	IntPtr LRVAR = AS2Connector34y.CertificateHelper.FindCertificate(hCertStore, subject, encoded, (false));
	return LRVAR;
}

  /// <summary>
  /// Searches by subject or encoded bytes in the given store and returns the IntPtr from
  /// CertificateHelper.FindCertificate. preferPrivateKey is forwarded as given.
  /// </summary>
  public static IntPtr FindCert(IntPtr hCertStore, string subject, byte[] encoded, bool preferPrivateKey) {
	IntPtr LRVAR = AS2Connector34y.CertificateHelper.FindCertificate(hCertStore, subject, encoded, preferPrivateKey);
	return LRVAR;
}

  /// <summary>
  /// Looks up a certificate by the issuer and serial number strings through
  /// CertificateHelper.FindCertificateByIssuer.
  /// </summary>
  public static IntPtr FindCertIssuer(IntPtr hCertStore, String issuer, String serialNumber) {
	IntPtr LRVAR = AS2Connector34y.CertificateHelper.FindCertificateByIssuer(hCertStore, issuer, serialNumber);
	return LRVAR;
}

  public static ArrayList GetChainSubjects(IntPtr storeCertificate) {
	 System.Collections.ArrayList LRVAR = AS2Connector34y.CertificateHelper.GetChainSubjects(storeCertificate);
	return LRVAR;
}

  public static byte[] GetDEREncoded(IntPtr cert) {
	 byte[] LRVAR = AS2Connector34y.CertificateHelper.GetEncoded(cert);
	return LRVAR;
}

  public static string GetEffectiveDate(IntPtr cert) {
	string LRVAR = AS2Connector34y.CertificateHelper.GetEffectiveDate(cert);
	return LRVAR;
}

  public static string GetExpirationDate(IntPtr cert) {
	string LRVAR = AS2Connector34y.CertificateHelper.GetExpirationDate(cert);
	return LRVAR;
}

  public static int GetExtensionCount(IntPtr cert) {
	int LRVAR = AS2Connector34y.CertificateHelper.GetExtensionCount(cert);
	return LRVAR;
}

  public static String GetExtensionOid(IntPtr extension) {
	 System.String LRVAR = AS2Connector34y.CertificateHelper.GetExtensionOid(extension);
	return LRVAR;
}

  public static byte[] GetExtensionValue(IntPtr extension) {
	 byte[] LRVAR = AS2Connector34y.CertificateHelper.GetExtensionValue(extension);
	return LRVAR;
}

  public static bool GetExtensionCritical(IntPtr extension) {
	bool LRVAR = AS2Connector34y.CertificateHelper.IsExtensionCritical(extension);
	return LRVAR;
}

  public static string GetIssuer(IntPtr cert) {
	 System.String LRVAR = AS2Connector34y.CertificateHelper.GetIssuer(cert);
	return LRVAR;
}

  /// <summary>
  /// Passes the certificate and the current extension handle to CertificateHelper.GetNextExtension.
  /// Feeding each result back in steps through the extensions of the certificate.
  /// </summary>
  public static IntPtr GetNextExtension(IntPtr cert, IntPtr extension) {
	IntPtr LRVAR = AS2Connector34y.CertificateHelper.GetNextExtension(cert, extension);
	return LRVAR;
}

  /// <summary>
  /// Both key-info helpers take the CERT_PUBLIC_KEY_INFO struct itself, as returned by
  /// GetSubjectPublicKeyInfo, rather than a certificate handle.
  /// </summary>
  public static byte[] GetParamBuff(CERT_PUBLIC_KEY_INFO spki) {
	 byte[] LRVAR = AS2Connector34y.CertificateHelper.GetParamBuffer(spki);
	return LRVAR;
}

  public static string GetPrivateKeyContainer(IntPtr storeCertificate) {
	string LRVAR = AS2Connector34y.CertificateHelper.GetPrivateKeyContainer(storeCertificate);
	return LRVAR;
}

  public static int GetPublicKeyLength(IntPtr cert) {
	int LRVAR = AS2Connector34y.CertificateHelper.GetPublicKeyLength(cert);
	return LRVAR;
}

  public static string GetPublicKeyAlgorithm(IntPtr cert) {
	string LRVAR = AS2Connector34y.CertificateHelper.GetPublicKeyAlgorithm(cert);
	return LRVAR;
}

  public static byte[] GetPublicKeyBlob(CERT_PUBLIC_KEY_INFO spki) {
	 byte[] LRVAR = AS2Connector34y.CertificateHelper.GetPublicKeyBlob(spki);
	return LRVAR;
}

  public static string GetSignatureAlgorithm(IntPtr cert) {
	string LRVAR = AS2Connector34y.CertificateHelper.GetSignatureAlgorithm(cert);
	return LRVAR;
}

  public static string GetSerialNumber(IntPtr cert) {
	string LRVAR = AS2Connector34y.CertificateHelper.GetSerialNumber(cert);
	return LRVAR;
}

  public static string GetSubject(IntPtr cert) {
	 System.String LRVAR = AS2Connector34y.CertificateHelper.GetSubject(cert);
	return LRVAR;
}

  public static CERT_PUBLIC_KEY_INFO GetSubjectPublicKeyInfo(IntPtr cert) {
	 CERT_PUBLIC_KEY_INFO LRVAR = AS2Connector34y.CertificateHelper.GetSubjectPublicKeyInfo(cert);
	return LRVAR;
}

  public static String GetVersion(IntPtr cert) {
	 System.String LRVAR = AS2Connector34y.CertificateHelper.GetVersion(cert);
	return LRVAR;
}

  /// <summary>
  /// The byte-array overload goes to CertificateHelper.OpenPfxStore, and the CRYPT_BLOB overload
  /// goes to CertificateHelper.OpenCertStore.
  /// </summary>
  public static IntPtr OpenPFXStore(byte[] pfxStore, String password) {
	IntPtr LRVAR = AS2Connector34y.CertificateHelper.OpenPfxStore(pfxStore, password);
	return LRVAR;
}

  public static IntPtr OpenPFXStore(CRYPT_BLOB pfxBlob, String password) {
	IntPtr LRVAR = AS2Connector34y.CertificateHelper.OpenCertStore(pfxBlob, password);
	return LRVAR;
}

  /// <summary>
  /// Returns whatever CertificateHelper.OidToName gives for the algorithm OID string.
  /// </summary>
  public static string TransAlg(string lpszAlgOid) {
	string LRVAR = AS2Connector34y.CertificateHelper.OidToName(lpszAlgOid);
	return LRVAR;
}

  /// <summary>
  /// Returns the result of CertificateHelper.GetFriendlyName for the certificate handle.
  /// </summary>
  public static string GetFriendlyName(IntPtr cert) {
	 System.String LRVAR = AS2Connector34y.CertificateHelper.GetFriendlyName(cert);
	return LRVAR;
}
}
}
