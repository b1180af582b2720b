/*
 * Declares managed mirrors of Win32 structures and constants for platform invoke. They cover GUID,
 * FILETIME and LUID layouts, Remote Access Service dial options, states and notifications, and
 * CryptoAPI certificate, trust, blob, signing, verification and key-blob structures. There is no
 * logic here, so field order and field sizes are the whole contract with native code. Structs in
 * SFTPConnector10U embed CERT_TRUST_STATUS, CRYPT_BLOB, CRYPT_ALGORITHM_IDENTIFIER and
 * CERT_CONTEXT, so a change here also moves their layouts. EditorBrowsable(Never) only hides a
 * type from IntelliSense and does not change its access.
 */
using System.Runtime.InteropServices;
using MelmeTro;
using System;
using System.Windows.Forms;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Microsoft.Win32;

namespace nsoftware.Sys.Internal.Public
{
    using MelmeTro;
    using System;
    using System.ComponentModel;

    [EditorBrowsable(EditorBrowsableState.Never)]
    internal struct GUID
    {
        public int Data1;

        public short Data2;

        public short Data3;

        /// <summary>
        /// The 8 trailing GUID bytes are held inline as GUIDData rather than as an array, so the
        /// struct stays blittable at 4 + 2 + 2 + 8 = 16 bytes.
        /// </summary>
        public GUIDData Data8;
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    internal struct GUIDData
    {
        public byte head;

        public byte byte1;

        public byte byte2;

        public byte byte3;

        public byte byte4;

        public byte byte5;

        public byte byte6;

        public byte byte7;
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    internal struct MYFILETIME
    {
        /// <summary>
        /// Together with dwHighDateTime this forms one 64-bit FILETIME tick count, computed as
        /// ((ulong)dwHighDateTime &lt;&lt; 32) | dwLowDateTime. For example, a high part of 1 and a
        /// low part of 0 give 4294967296.
        /// </summary>
        public uint dwLowDateTime;

        public uint dwHighDateTime;
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    internal struct LUID
    {
        private int LowPart;

        private int HighPart;
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    internal struct MY_RASDIALDLG
    {
        /// <summary>
        /// Following the Win32 convention for dwSize fields, this must hold the struct's byte size
        /// before the struct is passed to native code.
        /// </summary>
        public int dwSize;

        public int hwndOwnder;

        public int dwFlags;

        public int xDlg;

        public int yDlg;

        public int dwSubEntry;

        public int dwError;

        public IntPtr reserved1;

        public IntPtr reserved2;
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    internal struct RASIPADDR
    {
        public byte a;

        public byte b;

        public byte c;

        public byte d;
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    internal enum EncryptionTypes : int
    {
        /// <summary>
        /// The values run 0 to 3 in sequence and are alternatives, not bit flags.
        /// </summary>
        ET_None = 0,
        ET_Require = 1,
        ET_RequireMax = 2,
        ET_Optional = 3
    }

    /// <summary>
    /// Holds two status words, error and info. It is embedded by value in ChainElementInfo,
    /// ChainSummary and CertChainNode.
    /// </summary>
    internal struct CERT_TRUST_STATUS
    {
        public int dwErrorStatus;

        public int dwInfoStatus;
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    internal enum EntryOptions : int
    {
        /// <summary>
        /// Each value is a distinct power of two and is meant to be OR-ed with others, so 2 | 4 = 6
        /// selects SpecificIpAddr and SpecificNameServers. The enum has no [Flags] attribute, so
        /// ToString on 6 prints "6".
        /// </summary>
        RASEO_UseCountryAndAreaCodes = 1,
        RASEO_SpecificIpAddr = 2,
        RASEO_SpecificNameServers = 4,
        RASEO_IpHeaderCompression = 8,
        RASEO_RemoteDefaultGateway = 16,
        RASEO_DisableLcpExtensions = 32,
        RASEO_TerminalBeforeDial = 64,
        RASEO_TerminalAfterDial = 128,
        RASEO_ModemLights = 256,
        RASEO_SwCompression = 512,
        RASEO_RequireEncryptedPw = 1024,
        RASEO_RequireMsEncryptedPw = 2048,
        RASEO_RequireDataEncryption = 4096,
        RASEO_NetworkLogon = 8192,
        RASEO_UseLogonCredentials = 16384,
        RASEO_PromoteAlternates = 32768,
        RASEO_SecureLocalFiles = 65536
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    internal enum EntryProtocols : int
    {
        RASNP_NetBEUI = 1,
        RASNP_Ipx = 2,
        RASNP_Ip = 4
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    internal enum EntryFramingProtocols : int
    {
        RASFP_Ppp = 1,
        RASFP_Slip = 2,
        RASFP_Ras = 4
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    internal enum EntryTypes : int
    {
        RASET_Phone = 1,
        RASET_Vpn = 2,
        RASET_Direct = 3,
        RASET_Internet = 4
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    internal enum NodeTypes : int
    {
        BROADCAST_NODETYPE = 1,
        PEER_TO_PEER_NODETYPE = 2,
        MIXED_NODETYPE = 4,
        HYBRID_NODETYPE = 8
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    internal enum RASCREDMASK : int
    {
        /// <summary>
        /// Mask bits that select credential fields, so UserName | Password gives 3.
        /// </summary>
        RASCM_UserName = 1,
        RASCM_Password = 2,
        RASCM_Domain = 4
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    internal enum RDEOptions : int
    {
        RDEOPT_UsePrefixSuffix = 1,
        RDEOPT_PausedStates = 2,
        RDEOPT_IgnoreModemSpeaker = 4,
        RDEOPT_SetModemSpeaker = 8,
        RDEOPT_IgnoreSoftwareCompression = 16,
        RDEOPT_SetSoftwareCompression = 32,
        RDEOPT_DisableConnectedUI = 64,
        RDEOPT_DisableReconnectUI = 128,
        RDEOPT_DisableReconnect = 256,
        RDEOPT_NoUser = 512,
        RDEOPT_PauseOnScript = 1024,
        RDEOPT_Router = 2048,
        RDEOPT_CustomDial = 4096,
        RDEOPT_UseCustomScripting = 8192
    }

    /// <summary>
    /// If an instance is handed to native code as a callback, a managed reference must be kept for
    /// as long as native code may call it, or the garbage collector can reclaim the delegate.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    internal delegate void RasDialFunc(int unMsg, int rasconnstate, int dwError);

    [EditorBrowsable(EditorBrowsableState.Never)]
    internal enum RASNOTIFICATION : int
    {
        RASCN_Connection = 1,
        RASCN_Disconnection = 2,
        RASCN_BandwidthAdded = 4,
        RASCN_BandwidthRemoved = 8,
        /// <summary>
        /// RASCN_All is 15, which is the OR of the four values above (1 | 2 | 4 | 8).
        /// </summary>
        RASCN_All = 15
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    internal enum RASCONNSTATE : int
    {
        RASCS_OpenPort = 0,
        RASCS_PortOpened = 1,
        RASCS_ConnectDevice = 2,
        RASCS_DeviceConnected = 3,
        RASCS_AllDevicesConnected = 4,
        RASCS_Authenticate = 5,
        RASCS_AuthNotify = 6,
        RASCS_AuthRetry = 7,
        RASCS_AuthCallback = 8,
        RASCS_AuthChangePassword = 9,
        RASCS_AuthProject = 10,
        RASCS_AuthLinkSpeed = 11,
        RASCS_AuthAck = 12,
        RASCS_ReAuthenticate = 13,
        RASCS_Authenticated = 14,
        RASCS_PrepareForCallback = 15,
        RASCS_WaitForModemReset = 16,
        RASCS_WaitForCallback = 17,
        RASCS_Projected = 18,
        RASCS_StartAuthentication = 19,
        RASCS_CallbackComplete = 20,
        RASCS_LogonNetwork = 21,
        RASCS_SubEntryConnected = 22,
        RASCS_SubEntryDisconnected = 23,
        /// <summary>
        /// After 23 the values jump: RASCS_Interactive through RASCS_PasswordExpired are 4096 to
        /// 4099, and Connected and Disconnected are 8192 and 8193.
        /// </summary>
        RASCS_Interactive = 4096,
        RASCS_RetryAuthentication = 4097,
        RASCS_CallbackSetByCaller = 4098,
        RASCS_PasswordExpired = 4099,
        RASCS_Connected = 8192,
        RASCS_Disconnected = 8193,
        /// <summary>
        /// RASCS_PAUSED equals RASCS_Interactive (4096) and RASCS_DONE equals RASCS_Connected
        /// (8192). Enum.ToString cannot tell those names apart, and a switch with case labels for
        /// both names of one value does not compile.
        /// </summary>
        RASCS_PAUSED = 4096,
        RASCS_DONE = 8192
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    internal struct CRYPT_BLOB
    {
        /// <summary>
        /// cbData gives how many bytes start at pbData. The struct carries only the pointer, so the
        /// bytes stay with whoever allocated them.
        /// </summary>
        public int cbData;

        public IntPtr pbData;
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    [StructLayout(LayoutKind.Sequential)]
    internal struct CRYPT_BIT_BLOB
    {
        /// int
        public int cbData;

        /// BYTE*
        public unsafe byte* pbData;

        /// <summary>
        /// Counts the unused bits in the last byte at pbData. With cbData 3 and cUnusedBits 4, the
        /// bit string holds 3 × 8 − 4 = 20 bits.
        /// </summary>
        public int cUnusedBits;
    }

    /// <summary>
    /// Both fields are embedded by value, so this struct's size is the sum of the two nested
    /// layouts plus alignment padding.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    internal struct CERT_PUBLIC_KEY_INFO
    {
        /// CRYPT_ALGORITHM_IDENTIFIER->_CRYPT_ALGORITHM_IDENTIFIER
        public CRYPT_ALGORITHM_IDENTIFIER Algorithm;

        /// CRYPT_BIT_BLOB
        public CRYPT_BIT_BLOB PublicKey;
    }


    /// <summary>
    /// The pointers refer to native memory, and copying the struct copies only the pointers, so a
    /// copy is valid only while the native context is. cbCertEncoded counts the bytes at
    /// pbCertEncoded, and pCertInfo points at the decoded fields.
    /// </summary>
    internal struct CERT_CONTEXT
    {
        public int dwCertEncodingType;

        /// BYTE*
        public unsafe byte* pbCertEncoded;

        /// DWORD->unsigned int
        public UInt32 cbCertEncoded;

        /// PCERT_INFO->_CERT_INFO*
        public unsafe CERT_INFO* pCertInfo;

        /// HCERTSTORE->void*
        public unsafe void* hCertStore;
    }

    /// CRYPT_ALGORITHM_IDENTIFIER->_CRYPT_ALGORITHM_IDENTIFIER
    [EditorBrowsable(EditorBrowsableState.Never)]
    [StructLayout(LayoutKind.Sequential)]
    internal struct CRYPT_ALGORITHM_IDENTIFIER
    {
        /// LPSTR->CHAR*
        public unsafe byte* pszObjId;

        /// CRYPT_OBJID_BLOB
        public CRYPT_BLOB Parameters;
    }

    /// CERT_INFO->_CERT_INFO
    [EditorBrowsable(EditorBrowsableState.Never)]
    [StructLayout(LayoutKind.Sequential)]
    internal struct CERT_INFO
    {
        /// DWORD->unsigned int
        public UInt32 dwVersion;

        /// CRYPT_INTEGER_BLOB
        public CRYPT_BLOB SerialNumber;

        /// CRYPT_ALGORITHM_IDENTIFIER
        public CRYPT_ALGORITHM_IDENTIFIER SignatureAlgorithm;

        /// CERT_NAME_BLOB
        public CRYPT_BLOB Issuer;

        /// FILETIME
        public MYFILETIME NotBefore;

        /// FILETIME
        public MYFILETIME NotAfter;

        /// CERT_NAME_BLOB
        public CRYPT_BLOB Subject;

        /// CERT_PUBLIC_KEY_INFO
        public CERT_PUBLIC_KEY_INFO SubjectPublicKeyInfo;

        /// CRYPT_BIT_BLOB
        public CRYPT_BIT_BLOB IssuerUniqueId;

        /// CRYPT_BIT_BLOB
        public CRYPT_BIT_BLOB SubjectUniqueId;

        /// DWORD->unsigned int
        public UInt32 cExtension;

        /// PCERT_EXTENSION->_CERT_EXTENSION*
        public unsafe CERT_EXTENSION* rgExtension;
    }

    /// CERT_EXTENSION->_CERT_EXTENSION
    [EditorBrowsable(EditorBrowsableState.Never)]
    [StructLayout(LayoutKind.Sequential)]
    internal struct CERT_EXTENSION
    {
        /// LPSTR->CHAR*
        public unsafe byte* pszObjId;

        /// BOOL->int
        public bool fCritical;

        /// <summary>
        /// Value.cbData gives the length of the extension's bytes. By default fCritical is
        /// marshalled as a 4-byte Win32 BOOL, which matches its BOOL-&gt;int note.
        /// </summary>
        public CRYPT_BLOB Value;
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    [StructLayout(LayoutKind.Sequential)]
    internal struct CERT_CHAIN_POLICY_STATUS
    {
        /// <summary>
        /// Set this to the struct's byte size, for example with Marshal.SizeOf, before native use.
        /// lChainIndex and lElementIndex locate the chain and the element that dwError refers to.
        /// </summary>
        public int cbSize;

        public uint dwError;

        public uint lChainIndex;

        public uint lElementIndex;

        public unsafe void* pvExtraPolicyStatus;
    }

    /// CERT_REQUEST_INFO->_CERT_REQUEST_INFO
    [EditorBrowsable(EditorBrowsableState.Never)]
    [StructLayout(LayoutKind.Sequential)]
    internal struct CERT_REQUEST_INFO
    {
        /// DWORD->unsigned int
        public int dwVersion;

        /// CERT_NAME_BLOB
        public CRYPT_BLOB Subject;

        /// CERT_PUBLIC_KEY_INFO
        public CERT_PUBLIC_KEY_INFO SubjectPublicKeyInfo;

        /// DWORD->unsigned int
        public int cAttribute;

        /// PCRYPT_ATTRIBUTE->_CRYPT_ATTRIBUTE*
        public unsafe void* rgAttribute;
    }

    /// CRYPT_VERIFY_MESSAGE_PARA->_CRYPT_VERIFY_MESSAGE_PARA
    [StructLayout(LayoutKind.Sequential)]
    internal struct CRYPT_VERIFY_MESSAGE_PARA
    {
        /// DWORD->unsigned int
        public int cbSize;

        /// DWORD->unsigned int
        public int dwMsgAndCertEncodingType;

        /// HCRYPTPROV_LEGACY->ULONG_PTR
        public IntPtr hCryptProv;

        /// PFN_CRYPT_GET_SIGNER_CERTIFICATE
        public SystemCrypto.CryptGetSignerCertificateCallbackDelegate pfnGetSignerCertificate;

        /// void*
        public IntPtr pvGetArg;
    }

    /// CRYPT_SIGN_MESSAGE_PARA->_CRYPT_SIGN_MESSAGE_PARA
    [StructLayout(LayoutKind.Sequential)]
    internal struct CRYPT_SIGN_MESSAGE_PARA
    {
        /// DWORD->unsigned int
        public int cbSize;

        /// DWORD->unsigned int
        public int dwMsgEncodingType;

        /// PCCERT_CONTEXT->_CERT_CONTEXT*
        public unsafe CERT_CONTEXT* pSigningCert;

        /// CRYPT_ALGORITHM_IDENTIFIER
        public CRYPT_ALGORITHM_IDENTIFIER HashAlgorithm;

        /// void*
        public unsafe void* pvHashAuxInfo;

        /// DWORD->unsigned int
        public int cMsgCert;

        /// PCCERT_CONTEXT*
        public unsafe CERT_CONTEXT** rgpMsgCert;

        /// DWORD->unsigned int
        public int cMsgCrl;

        /// void**
        public unsafe void** rgpMsgCrl;

        /// DWORD->unsigned int
        public int cAuthAttr;

        /// PCRYPT_ATTRIBUTE->_CRYPT_ATTRIBUTE*
        public unsafe void* rgAuthAttr;

        /// DWORD->unsigned int
        public int cUnauthAttr;

        /// PCRYPT_ATTRIBUTE->_CRYPT_ATTRIBUTE*
        public unsafe void* rgUnauthAttr;

        /// DWORD->unsigned int
        public int dwFlags;

        /// DWORD->unsigned int
        public int dwInnerContentType;
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    [StructLayout(LayoutKind.Sequential)]
    internal struct RSAPUBKEY
    {
        /// <summary>
        /// In a CryptoAPI public key blob this follows a BLOBHEADER. bitlen is the modulus length
        /// in bits, so 2048 means a 256-byte modulus, and pubexp is the public exponent, often
        /// 65537.
        /// </summary>
        public int magic;
        public int bitlen;
        public int pubexp;
    }

    /// <summary>
    /// Sequential layout packs this struct into 8 bytes with no padding: bType and bVersion take 1
    /// byte each, reserved takes 2 and aiKeyAlg takes 4.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    [StructLayout(LayoutKind.Sequential)]
    internal struct BLOBHEADER
    {
        internal byte bType;
        internal byte bVersion;
        internal short reserved;
        internal int aiKeyAlg;
    }
}
