/*
 * Static facade classes that forward certificate, SSPI security-context, authentication, IP
 * helper, service lookup and dial-up networking calls to helper classes such as
 * CertificateNativeMethods, SspiNative, SessionBase2, NetworkApi and ServiceLookup, plus an
 * exception type that carries a native error code. Most methods pass their arguments through
 * unchanged and return the helper's result, so what happens on null handles or failing calls is
 * decided by those helpers. The SystemNTLM overloads fill in default values and all end in one
 * SessionBase2 call. The Ras class has no per-call logic: its static constructor picks one set of
 * implementations for the platform and stores them in shared static delegate fields that callers
 * invoke.
 */
using System;
using SFTPConnector10U;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Security;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Security.Authentication;
using System.Security.Cryptography;
using System.Collections;

namespace nsoftware.Sys.Internal.Public
{
/// <summary>	
/// Provides access to information about native exceptions in native code
/// during p/invoke (i.e. 'unmanaged->managed transition').
/// 
/// The information can be used to translate native error codes, usually meaningless to .NET developers,
/// into native exceptions which are easier to comprehend.
/// </summary>
[EditorBrowsable(EditorBrowsableState.Never)]
internal sealed class CSystemException : Exception
{
    /// <summary>
    /// Holds the code passed to the int constructor. It stays 0 when the parameterless constructor
    /// is used, so GetCode cannot tell that case apart from a real code of 0.
    /// </summary>
    private int errorCode = 0;
    /// <summary>
    /// The message comes from WinNativeMethods.GetErrorMessage for the same code that is stored, so
    /// Message and GetCode describe one failure.
    /// </summary>
    public CSystemException(int errorCode) : base(WinNativeMethods.GetErrorMessage(errorCode))
    {
        this.errorCode = errorCode;
    }
    /// <summary>
    /// Takes its message from WinNativeMethods.GetSystemErrorMessage with no code argument and
    /// leaves errorCode at 0.
    /// </summary>
    public CSystemException() : base(WinNativeMethods.GetSystemErrorMessage())
    {
    }
    public int GetCode()
    {
        return errorCode;
    }
    /// <summary>
    /// Returns the DateTime's tick count, in 100-nanosecond intervals since DateTime.MinValue. b
    /// and c are not read, and a is passed by ref but is not changed.
    /// </summary>
    internal static long ComputeTicks(ref System.DateTime a, short b, short c)
    {
        return a.Ticks;
    }
    /// <summary>
    /// Converts a to network (big-endian) byte order with IPAddress.HostToNetworkOrder, and b and c
    /// are ignored. On a little-endian host 0x0102 becomes 0x0201. On a big-endian host the value
    /// comes back unchanged.
    /// </summary>
    internal static short EncodeNetworkShort(short a, short b, short c)
    {
        return IPAddress.HostToNetworkOrder(a);
    }
}

/// <summary>
/// Stateless pass-through to CertificateNativeMethods in which each method forwards its arguments
/// and returns the helper's result. The IntPtr arguments are native pointers that the caller
/// obtains elsewhere or from the chain methods below.
/// </summary>
[EditorBrowsable(EditorBrowsableState.Never)]
internal sealed class CertMgrLib
{
    /// <summary>
    /// Static field, so every caller in the process shares the same array reference.
    /// </summary>
    internal static byte[] CertBuffer;
    public static void SetCertInfoSignatureAlg(byte[] szOID, ref CERT_INFO certInfo)
    {
        CertificateNativeMethods.SetSignatureAlgorithm(szOID, ref certInfo);
    }
    public static void CryptExportPublicKeyInfo(int cbPKInfo, IntPtr hCryptProv, int dwKeyType, ref CERT_PUBLIC_KEY_INFO certPubKeyInfo)
    {
        CertificateNativeMethods.ExportPublicKeyInfo(cbPKInfo, hCryptProv, dwKeyType, ref certPubKeyInfo);
    }
    /// <summary>
    /// The two overloads differ only by provType. This shorter one calls the helper's overload
    /// without a provider type.
    /// </summary>
    public static void CertSetCertificateContextProperty(string container,string CSP, uint flags, int keyType, IntPtr pcc)
    {
        CertificateNativeMethods.SetKeyProvInfo(container,CSP,flags,keyType, pcc);
    }
    public static void CertSetCertificateContextProperty(string container,string CSP, uint flags, int keyType, uint provType, IntPtr pcc)
    {
        CertificateNativeMethods.SetKeyProvInfo(container,CSP,flags,keyType,provType, pcc);
    }
    /// <summary>
    /// dwCertLen is passed by ref, so the helper can change it. Callers should read it after the
    /// call rather than reuse the value they passed in. certBuf is passed as an array reference, so
    /// the helper works on the caller's bytes.
    /// </summary>
    public static void CryptSignAndEncodeCertificate(IntPtr provider, int keyType, CERT_INFO certInfo, CRYPT_ALGORITHM_IDENTIFIER sigAlg, byte[] certBuf, ref int dwCertLen)
    {
        CertificateNativeMethods.SignAndEncodeCertificate(provider, keyType, certInfo, sigAlg, certBuf, ref dwCertLen);
    }

    public static CRYPT_ALGORITHM_IDENTIFIER GetSignatureAlgorithm(IntPtr pcc)
    {
        return  CertificateNativeMethods.GetSignatureAlgorithm(pcc);
    }
    public static CRYPT_BLOB GetIssuerBlob(IntPtr pcc)
    {
        return  CertificateNativeMethods.GetIssuerBlob(pcc);
    }
    /// <summary>
    /// Shares its name with the certificate overload but routes to SignAndEncodeRequest. The
    /// compiler picks this overload when a CERT_REQUEST_INFO is passed. An OID byte array takes the
    /// place of the algorithm identifier struct.
    /// </summary>
    public static void CryptSignAndEncodeCertificate(IntPtr provider, int keyType, byte[] szOID, CERT_REQUEST_INFO CertReqInfo, byte[] certBuf, ref int cbCSR)
    {
        CertificateNativeMethods.SignAndEncodeRequest(provider, keyType, szOID,CertReqInfo,certBuf,ref cbCSR);
    }
    public static Byte[] GetPFXExportCertStore(int pubKeyLen, IntPtr hCertStore,CRYPT_BLOB blob, string password, uint flags)
    {
        return CertificateNativeMethods.ExportPfx(pubKeyLen, hCertStore, blob, password,flags);
    }
    public static CERT_REQUEST_INFO SetCSR(byte[] toBeSigned)
    {
        return CertificateNativeMethods.CreateRequestInfo(toBeSigned);
    }
    /// <summary>
    /// Passes flags 0. Use the two-argument overload to pass other flags.
    /// </summary>
    public static IntPtr GetChainContext(IntPtr pcc)
    {
         return  CertificateNativeMethods.GetChainContext(pcc,0);
    }
    public static IntPtr GetChainContext(IntPtr pcc,  int flags)
    {
         return  CertificateNativeMethods.GetChainContext(pcc, flags);
    }
    /// <summary>
    /// Pointers flow one way: GetChainContext gives the value taken here and by GetChainCount and
    /// GetTrustStatus. This method and GetNextChain yield chain pointers for GetChainElem and
    /// GetChainElemCount. Those element pointers feed GetNextChainElem and GetCertContext.
    /// </summary>
    public static IntPtr GetChain(IntPtr pChainContext)
    {
         return CertificateNativeMethods.GetFirstChain(pChainContext);
    }
    public static int GetChainCount(IntPtr pChainContext)
    {
         return CertificateNativeMethods.GetChainCount(pChainContext);
    }
    public static IntPtr GetNextChain(IntPtr chain)
    {
         return CertificateNativeMethods.GetNextChain(chain);
    }
    public static IntPtr GetChainElem(IntPtr pChain)
    {
         return CertificateNativeMethods.GetFirstChainElement(pChain);
    }
    public static int GetChainElemCount(IntPtr pChain)
    {
         return CertificateNativeMethods.GetChainElementCount(pChain);
    }
    public static IntPtr GetCertContext(IntPtr pElem)
    {
         return CertificateNativeMethods.GetCertContext(pElem);
    }
    public static IntPtr GetNextChainElem(IntPtr elem)
    {
         return CertificateNativeMethods.GetNextChainElement(elem);
    }
    /// <summary>
    /// Reads trust status from the chain context pointer, not from a single chain or element.
    /// </summary>
    public static CERT_TRUST_STATUS GetTrustStatus(IntPtr pChainContext)
    {
         return CertificateNativeMethods.GetTrustStatus(pChainContext);
    }
    public static IntPtr GetCertInfo(IntPtr cert)
    {
         return CertificateNativeMethods.GetCertInfo(cert);
    }
}
/// <summary>
/// Static wrapper over SspiNative for handshake tokens, alerts, encryption, decryption and context
/// queries. It keeps no state, so the SecHandle values and the input-buffer indexes live with the
/// caller and must be passed back on each call.
/// </summary>
[EditorBrowsable(EditorBrowsableState.Never)]
internal sealed class SSLSockFilter
{
    /// <summary>
    /// Returns SspiNative's int status. OutBuffers and SecurityContext are by ref, so the helper
    /// may update both.
    /// </summary>
    public static int ApplyControlToken(ref SecBuffer OutBuffers, ref SecHandle SecurityContext)
    {
        return SspiNative.ApplyControlCode(ref OutBuffers, ref SecurityContext);
    }
    /// <summary>
    /// credentials and SecurityContext are passed by value here, unlike in ApplyControlToken, so
    /// this call cannot replace the caller's handle references. Only OutBuffers can come back
    /// changed.
    /// </summary>
    public static int BuildAlertMessage(ref SecBuffer OutBuffers, SecHandle credentials, SecHandle SecurityContext, uint dwSSPIFlags, bool serverSide, bool isFatal, uint alertNumber)
    {
        return SspiNative.SendAlert(ref OutBuffers, credentials, SecurityContext, dwSSPIFlags, serverSide, isFatal, alertNumber);
    }

    public static int Encrypt(Byte[] OutBuffer, int HeaderSize, int TrailerSize, int toSend, SecHandle SecurityContext)
    {
        return SspiNative.EncryptData(OutBuffer, HeaderSize, TrailerSize, toSend, SecurityContext);
    }
    /// <summary>
    /// dwSSPIOutFlags, tsExpiry, SecurityContext and OutBuffers are all by ref, so the caller's
    /// copies hold whatever the helper wrote once the call returns.
    /// </summary>
    public static int InitalizeSecurityContext(SecHandle credentials, string hostName, uint dwSSPIFlags, ref uint dwSSPIOutFlags, ref ulong tsExpiry, ref SecHandle SecurityContext, ref SecBuffer OutBuffers)
    {
        return SspiNative.InitializeContext(credentials, hostName, dwSSPIFlags, ref dwSSPIOutFlags, ref tsExpiry, ref SecurityContext, ref OutBuffers);
    }
    public static IntPtr GetPVBuffer(SecBuffer buff)
    {
        return SspiNative.GetBufferPointer(buff);
    }
    public static void FreeContextBuffer(SecBuffer buff)
    {
        SspiNative.FreeBuffer(buff);
    }
    /// <summary>
    /// Returns a managed byte array built by SspiNative.GetBufferBytes. Releasing the native buffer
    /// is a separate step through FreeContextBuffer.
    /// </summary>
    public static Byte[] GetBuffer(SecBuffer outBuffers)
    {
        return SspiNative.GetBufferBytes(outBuffers);
    }

    /// <summary>
    /// Takes InBufferFreeIndex and InBufferEncryptedIndex by value, so the helper cannot move the
    /// caller's indexes here. SaveExtra and LocateData, by contrast, take them by ref.
    /// </summary>
    public static int GetSecurityContext(Byte[] InBuffer, SecBuffer[] Buffers, uint dwSSPIFlags, SecHandle credentials, bool serverSide, int InBufferFreeIndex, int InBufferEncryptedIndex, ref SecBuffer OutBuffers, ref SecHandle SecurityContext, ref uint dwSSPIOutFlags, ref ulong tsExpiry)
    {
        return SspiNative.UpdateSecurityContext(InBuffer, Buffers, dwSSPIFlags,credentials,serverSide,InBufferFreeIndex,InBufferEncryptedIndex, ref OutBuffers, ref SecurityContext, ref dwSSPIOutFlags, ref tsExpiry);
    }
    /// <summary>
    /// InBufferFreeIndex is by ref, so after the call the caller's free index reflects what the
    /// helper did with the bytes described by Buffers.
    /// </summary>
    public static void SaveExtra(Byte[] InBuffer, SecBuffer[] Buffers, ref int InBufferFreeIndex)
    {
        SspiNative.SaveExtraData(InBuffer,Buffers,ref InBufferFreeIndex);
    }
    /// <summary>
    /// Three overloads share this name. C# picks one by the type of the ref argument: connection
    /// info, stream sizes, or an IntPtr for the remote certificate. Each routes to a different
    /// SspiNative method.
    /// </summary>
    public static int QueryContextAttributes(SecHandle SecurityContext, ref SecPkgContext_ConnectionInfo conInfo)
    {
        return SspiNative.QueryConnectionInfo(SecurityContext,ref conInfo);
    }
    public static int QueryContextAttributes(SecHandle SecurityContext, ref SecPkgContext_StreamSizes streamSizes)
    {
        return SspiNative.QueryStreamSizes(SecurityContext,ref streamSizes);
    }
    public static int QueryContextAttributes(SecHandle SecurityContext, ref System.IntPtr cert)
    {
        return SspiNative.QueryRemoteCertificate(SecurityContext,ref cert);
    }

    /// <summary>
    /// Returns bool rather than an int status. The detailed result is written into PolicyStatus
    /// through the ref parameter.
    /// </summary>
    public static bool VerifyCertificateChainPolicy(string principal, IntPtr pChainContext, uint dwAuthType, int sslSecurityFlags, ref CERT_CHAIN_POLICY_STATUS PolicyStatus)
    {
        return SspiNative.VerifyChainPolicy(principal, pChainContext, dwAuthType, sslSecurityFlags, ref PolicyStatus);
    }
    public static int DecryptData(SecBuffer[] Buffers, SecHandle SecurityContext,byte[] InBuffer, int InBufferEncryptedIndex, int InBufferFreeIndex)
    {
        return SspiNative.DecryptData(Buffers, SecurityContext, InBuffer, InBufferEncryptedIndex, InBufferFreeIndex);
    }
    /// <summary>
    /// Both indexes are by ref, so after this call they give the caller's encrypted-data and free
    /// positions in InBuffer as the helper set them.
    /// </summary>
    public static void LocateData(byte[] InBuffer, SecBuffer[] Buffers, ref int InBufferEncryptedIndex, ref int InBufferFreeIndex)
    {
        SspiNative.LocateData(InBuffer, Buffers, ref InBufferEncryptedIndex, ref InBufferFreeIndex);
    }

    /// <summary>
    /// Returns a[b] through the Hashtable indexer, which yields null for a missing key rather than
    /// throwing. c and d are not read.
    /// </summary>
    internal static object GetHashtableEntry<T0, T1>(T1 a, T0 b, short c, char d) where T1 : Hashtable
    {
        return a[b];
    }
    /// <summary>
    /// Holder for one FirewallSocketClient. Session starts null because the constructor assigns
    /// nothing.
    /// </summary>
    internal sealed class SessionState
    {
        internal FirewallSocketClient Session;
        internal SessionState()
        {
        }
    }
}
/// <summary>
/// Each GetAuthenticationToken overload ends in the same SessionBase2.GetAuthenticationToken call
/// and differs only in the defaults supplied for schannelContext, extendedProtection and flags.
/// </summary>
internal sealed class SystemNTLM
{
    public static void FreeHandles(ref SecHandle credentials, ref SecHandle securityContext)
    {
        SessionBase2.FreeHandles(ref credentials, ref securityContext);
    }
    public static byte[] GetAuthenticationToken(string auth, string remoteHost, string userName, string domainName, string password, byte[] inputAuthenticationToken, bool serverSide, ref SecHandle credentials, ref SecHandle securityContext)
    {
        // A null local is needed because the longer overload takes schannelContext by ref.
        // Anything the helper writes to it is dropped when this method returns.
        SecHandle schannelContext = null;
        // For example, calling this overload equals calling the twelve-argument one with
        // schannelContext null, extendedProtection false and flags 0, because the next overload
        // adds flags 0.
        byte[] b = GetAuthenticationToken(auth, remoteHost, userName, domainName, password, inputAuthenticationToken, serverSide, ref credentials, ref securityContext, ref schannelContext, false);
        return b;
    }
    public static byte[] GetAuthenticationToken(string auth, string remoteHost, string userName, string domainName, string password, byte[] inputAuthenticationToken, bool serverSide, ref SecHandle credentials, ref SecHandle securityContext, ref SecHandle schannelContext, bool extendedProtection)
    {
        return SessionBase2.GetAuthenticationToken(auth, remoteHost, userName, domainName, password, inputAuthenticationToken, serverSide, ref credentials, ref securityContext, ref schannelContext, extendedProtection, 0);
    }
    public static byte[] GetAuthenticationToken(string auth, string remoteHost, string userName, string domainName, string password, byte[] inputAuthenticationToken, bool serverSide, ref SecHandle credentials, ref SecHandle securityContext, ref SecHandle schannelContext, bool extendedProtection, int flags)
    {
        return SessionBase2.GetAuthenticationToken(auth, remoteHost, userName, domainName, password, inputAuthenticationToken, serverSide, ref credentials, ref securityContext, ref schannelContext, extendedProtection, flags);
    }
    /// <summary>
    /// signedOnly is by ref, so its value after the call may differ from the one passed in.
    /// </summary>
    public static byte[] DecryptMessage(SecHandle securityContext, byte[] toDecrypt, int seqNum, ref bool signedOnly)
    {
        return SessionBase2.DecryptMessage(securityContext, toDecrypt,seqNum, ref signedOnly);
    }
    /// <summary>
    /// signOnly is passed by value and, with seqNum, is handed straight to
    /// SessionBase2.EncryptMessage.
    /// </summary>
    public static byte[] EncryptMessage(SecHandle securityContext, bool signOnly, byte[] toEncrypt, int seqNum)
    {
        return SessionBase2.EncryptMessage(securityContext, signOnly, toEncrypt,seqNum);
    }
}
/// <summary>
/// Forwards to NetworkApi with arguments unchanged. GetAdapterInfo receives an IList that the
/// caller creates and the helper fills, so the caller owns the list.
/// </summary>
internal sealed class SystemIPHlpAPI
{
    public static void DHCPReleaseRenew(String adapterName, bool release)
    {
        NetworkApi.ReleaseOrRenewAdapter(adapterName, release);
    }
    public static void GetAdapterInfo(System.Collections.IList adapters, bool useOldApi)
    {
        NetworkApi.FillAdapterList(adapters, useOldApi);
    }
    public static String GetDnsServer()
    {
        return NetworkApi.GetPrimaryDnsServer();
    }
    public static String GetMacAddress(String ipAddress, String sourceAddress)
    {
        return NetworkApi.ResolveMacAddress(ipAddress, sourceAddress);
    }
    public static NetworkParameters GetNetworkParams()
    {
        return NetworkApi.GetNetworkParameters();
    }
}
/// <summary>
/// Service-database lookups forwarded to ServiceLookup. The servent values are returned exactly as
/// the helper produces them.
/// </summary>
internal sealed class Ws2_32
{
    public static String GetAliases(servent sv)
    {
        return ServiceLookup.ReadAliases(sv);
    }
    public static servent GetServiceByName(String name, String protocol)
    {
        return ServiceLookup.GetServiceByName(name, protocol);
    }
    public static servent GetServiceByPort(int port, String protocol)
    {
        return ServiceLookup.GetServiceByPort(port, protocol);
    }

    /// <summary>
    /// Returns the algorithm's FeedbackSize, in bits. b and c are not read.
    /// </summary>
    internal static int GetFeedbackValue<T0>(T0 a, char b, int c) where T0 : SymmetricAlgorithm
    {
        return a.FeedbackSize;
    }
}
/// <summary>
/// Dial-up networking entry points held as static delegate fields, chosen once per process by the
/// static constructor. Callers invoke the fields directly, for example Ras.RasHangUp(handle).
/// </summary>
[EditorBrowsable(EditorBrowsableState.Never)]
internal sealed class Ras
{
    /// <summary>
    /// Each field is assigned in the static constructor. RasDialDlg is set only in the default
    /// branch, so on WinCE it stays null and must be checked before it is invoked.
    /// </summary>
    public static RasDialDelegate RasDial;
    public static RasHangUpDelegate RasHangUp;
    public static RasGetErrorStringDelegate RasGetErrorString;
    public static RasEnumConnectionsDelegate RasEnumConnections;
    public static RasEnumDevicesDelegate RasEnumDevices;
    public static RasGetConnectStatusDelegate RasGetConnectStatus;
    public static RasConnectionNotificationDelegate RasConnectionNotification;
    public static RasGetCredentialsDelegate RasGetCredentials;
    public static RasGetAutodialAddressDelegate RasGetAutodialAddress;
    public static RasGetEntryDialParamsDelegate RasGetEntryDialParams;
    public static RasSetEntryDialParamsDelegate RasSetEntryDialParams;
    public static RasGetConnectionStatisticsDelegate RasGetConnectionStatistics;
    public static RasEnumEntriesDelegate RasEnumEntries;
    public static RasGetEntryPropertiesDelegate RasGetEntryProperties;
    public static RasSetEntryPropertiesDelegate RasSetEntryProperties;
    public static RasValidateEntryNameDelegate RasValidateEntryName;
    public static RasDeleteEntryDelegate RasDeleteEntry;
    public static RasDialDlgDelegate RasDialDlg;

    /// <summary>
    /// Runs once, before any static member is first used. All fields are first set to null, then
    /// the switch assigns either the CF or the NT set, so no field keeps a value from another
    /// platform's set.
    /// </summary>
    static Ras()
    {
        RasDial = null;
        RasHangUp = null;
        RasGetErrorString = null;
        RasEnumConnections = null;
        RasEnumDevices = null;
        RasGetConnectStatus = null;
        RasConnectionNotification = null;
        RasGetCredentials = null;
        RasGetAutodialAddress = null;
        RasGetEntryDialParams = null;
        RasSetEntryDialParams = null;
        RasGetConnectionStatistics = null;
        RasEnumEntries = null;
        RasGetEntryProperties = null;
        RasSetEntryProperties = null;
        RasValidateEntryName = null;
        RasDeleteEntry = null;
        RasDialDlg = null;

        // The platform comes from DirectoryHelper.GetPlatform applied to the operating system
        // value from TypeHelpers.GetOperatingSystem. Only PlatformID.WinCE selects the CF
        // implementations.
        switch (DirectoryHelper.GetPlatform<OperatingSystem>(TypeHelpers.GetOperatingSystem(769, 823), 'ʅ', 660))
        {
            // This branch assigns seventeen of the eighteen fields and leaves RasDialDlg null.
            case PlatformID.WinCE:
                RasDial = new RasDialDelegate(CRas.RasDialHelperCF);
                RasHangUp = new RasHangUpDelegate(CRas.RasHangUpCF);
                RasGetErrorString = new RasGetErrorStringDelegate(CRas.RasGetErrorStringCF);
                RasEnumConnections = new RasEnumConnectionsDelegate(CRas.RasEnumConnectionsCF);
                RasEnumDevices = new RasEnumDevicesDelegate(CRas.RasEnumDevicesCF);
                RasGetConnectStatus = new RasGetConnectStatusDelegate(CRas.RasGetConnectStatusCF);
                RasConnectionNotification = new RasConnectionNotificationDelegate(CRas.RasConnectionNotificationCF);
                RasGetCredentials = new RasGetCredentialsDelegate(CRas.RasGetCredentialsCF);
                RasGetAutodialAddress = new RasGetAutodialAddressDelegate(CRas.RasGetAutodialAddressCF);
                RasGetEntryDialParams = new RasGetEntryDialParamsDelegate(CRas.RasGetEntryDialParamsCF);
                RasSetEntryDialParams = new RasSetEntryDialParamsDelegate(CRas.RasSetEntryDialParamsCF);
                RasGetConnectionStatistics = new RasGetConnectionStatisticsDelegate(CRas.RasGetConnectionStatisticsCF);
                RasEnumEntries = new RasEnumEntriesDelegate(CRas.RasEnumEntriesCF);
                RasGetEntryProperties = new RasGetEntryPropertiesDelegate(CRas.RasGetEntryPropertiesCF);
                RasSetEntryProperties = new RasSetEntryPropertiesDelegate(CRas.RasSetEntryPropertiesCF);
                RasValidateEntryName = new RasValidateEntryNameDelegate(CRas.RasValidateEntryNameCF);
                RasDeleteEntry = new RasDeleteEntryDelegate(CRas.RasDeleteEntryCF);
                break;
            // Every PlatformID other than WinCE lands here and gets the NT implementations. This
            // is the only branch that assigns RasDialDlg.
            default:
                RasDial = new RasDialDelegate(CRas.RasDialHelperNT);
                RasHangUp = new RasHangUpDelegate(CRas.RasHangUpNT);
                RasGetErrorString = new RasGetErrorStringDelegate(CRas.RasGetErrorStringNT);
                RasEnumConnections = new RasEnumConnectionsDelegate(CRas.RasEnumConnectionsNT);
                RasEnumDevices = new RasEnumDevicesDelegate(CRas.RasEnumDevicesNT);
                RasGetConnectStatus = new RasGetConnectStatusDelegate(CRas.RasGetConnectStatusNT);
                RasConnectionNotification = new RasConnectionNotificationDelegate(CRas.RasConnectionNotificationNT);
                RasGetCredentials = new RasGetCredentialsDelegate(CRas.RasGetCredentialsNT);
                RasGetAutodialAddress = new RasGetAutodialAddressDelegate(CRas.RasGetAutodialAddressNT);
                RasGetEntryDialParams = new RasGetEntryDialParamsDelegate(CRas.RasGetEntryDialParamsNT);
                RasSetEntryDialParams = new RasSetEntryDialParamsDelegate(CRas.RasSetEntryDialParamsNT);
                RasGetConnectionStatistics = new RasGetConnectionStatisticsDelegate(CRas.RasGetConnectionStatisticsNT);
                RasEnumEntries = new RasEnumEntriesDelegate(CRas.RasEnumEntriesNT);
                RasGetEntryProperties = new RasGetEntryPropertiesDelegate(CRas.RasGetEntryPropertiesNT);
                RasSetEntryProperties = new RasSetEntryPropertiesDelegate(CRas.RasSetEntryPropertiesNT);
                RasValidateEntryName = new RasValidateEntryNameDelegate(CRas.RasValidateEntryNameNT);
                RasDeleteEntry = new RasDeleteEntryDelegate(CRas.RasDeleteEntryNT);
                RasDialDlg = new RasDialDlgDelegate(CRas.RasDialDlgNT);
                break;
        }
    }

    /// <summary>
    /// Signatures that type the static fields. ref parameters such as lpcb carry a size in and back
    /// out, and out parameters such as lpcConnections must be assigned by whichever implementation
    /// runs.
    /// </summary>
    public delegate int RasConnectionNotificationDelegate(IntPtr hrasconn, IntPtr hEvent, int dwFlags);
    public delegate int RasDeleteEntryDelegate(string lpszPhonebook, string lpszEntry);
    public delegate int RasDialDelegate(IntPtr lpRasDialExtensions, string lpszPhonebook, IntPtr lpRasDialParams, int dwNotifierType, Object lpvNotifier, ref IntPtr lphRasConn);
    public delegate int RasDialDlgDelegate(string lpszPhonebook, string lpszEntry, string lpszPhoneNumber, ref MY_RASDIALDLG lpInfo);
    public delegate int RasEnumConnectionsDelegate(IntPtr lprasconn, ref int lpcb, out int lpcConnections);
    public delegate int RasEnumDevicesDelegate(IntPtr lpRasDevInfo, ref int lpcb, out int lpcDevices);
    public delegate int RasEnumEntriesDelegate(string reserved, string lpszPhonebook, IntPtr lprasentryname, ref int lpcb, out int lpcEntries);
    public delegate int RasGetAutodialAddressDelegate(string lpszAddress, int lpdwReserved, IntPtr lpAutoDialEntries, ref int lpdwcbAutoDialEntries, out int lpdwcAutoDialEntries);
    public delegate int RasGetConnectStatusDelegate(IntPtr hrasconn, IntPtr lpRasConnStatus);
    public delegate int RasGetConnectionStatisticsDelegate(IntPtr hRasConn, ref RasStats lpStatistics);
    public delegate int RasGetCredentialsDelegate(string lpszPhonebook, string lpszEntry, IntPtr lpCredentials);
    public delegate int RasGetEntryDialParamsDelegate(string lpszPhonebook, IntPtr lprasdialparams, ref bool lpfPassword);
    public delegate int RasGetEntryPropertiesDelegate(string lpszPhonebook, string lpszEntry, IntPtr lpRasEntry, ref int lpdwEntryInfoSize, int lpbDeviceInfo, int lpdwDeviceInfoSize);
    /// <summary>
    /// The caller passes the char array together with cBufSize, and the implementation writes the
    /// error text into that array.
    /// </summary>
    public delegate int RasGetErrorStringDelegate(int uErrorValue, System.Char[] lpszErrorString, [In] int cBufSize);
    public delegate int RasHangUpDelegate(IntPtr hrasconn);
    public delegate int RasSetEntryDialParamsDelegate(string lpszPhoneBook, IntPtr lpRasDialParams, bool fRemovePassword);
    public delegate int RasSetEntryPropertiesDelegate(string lpszPhonebook, string lpszEntry, IntPtr lpRasEntry, int dwEntryInfoSize, IntPtr lpbDeviceInfo, int dwDeviceInfoSize);
    public delegate int RasValidateEntryNameDelegate(string lpszPhonebook, string lpszEntry);
}
}
