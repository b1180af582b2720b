/*
 * Declares the shared contracts and native data layouts for the connector code: interfaces for a
 * socket stream, event and report callbacks, certificate stores, key material and checksums, plus
 * sequential-layout structs and enums whose field and member names follow Windows certificate,
 * message-crypto and RAS definitions. None of these types holds logic. Implementers supply the
 * behaviour, and callers fill the structs and pass them by pointer to native functions. The crypto
 * structs form a tree: a ChainContext points to SimpleChain entries, each SimpleChain points to
 * ChainElement entries, and each element reaches a CERT_CONTEXT whose pCertInfo holds the parsed
 * certificate fields. Every count field must match the length of the array its paired pointer
 * addresses, because readers index up to that count.
 */
using Microsoft.VisualBasic;
using Microsoft.Win32;
using nsoftware.Sys.Internal.Public;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Cryptography.X509Certificates;
using System.Runtime.CompilerServices;
using System.Resources;
namespace AS2Connector34y
{
    /// <summary>
    /// Exposes a socket connection's settings and state as explicit get and set methods instead of
    /// properties, together with send methods and callbacks for receive, close and failure.
    /// Keep-alive has one getter but two setters, ApplyKeepAlive and SetKeepAlive. IsWriteQueued
    /// and IsFlushPending have no setter, so this interface can only read those states and never
    /// change them.
    /// </summary>
    internal interface ISocketStream
    {
        /// <summary>
        /// The socket comes back as object, so a caller must cast it to the concrete socket type
        /// before using its members.
        /// </summary>
        object GetSocket();
        void ReplaceSocket(object value);
        string GetLocalHost();
        void SetLocalHost(string value);
        int GetLocalPort();
        void SetLocalPort(int value);
        string GetRemoteHost();
        void SetRemoteHost(string value);
        int GetRemotePort();
        void SetRemotePort(int value);
        bool IsWriteQueued();
        bool IsDisconnecting();
        void SetDisconnecting(bool value);
        bool GetDontRoute();
        void SetDontRoute(bool value);
        /// <summary>
        /// The read deadline is typed long, while the idle timeout and keep-alive timings are int.
        /// The deadline can therefore hold values wider than 32 bits, but the interface does not
        /// fix the unit for any of them.
        /// </summary>
        long GetReadDeadline();
        void SetReadDeadline(long value);
        bool IsReadEnabled();
        void SetReadEnabled(bool value);
        bool IsDrainPending();
        void SetDrainPending(bool value);
        bool GetNoDelay();
        void SetNoDelay(bool value);
        bool IsFlushPending();
        void SetReceiveFlag(bool value);
        int GetPacketSize();
        void SetPacketSize(int value);
        bool GetOptionFlag();
        void SetOptionFlag(bool value);
        bool GetLingerEnabled();
        void SetLinger(bool value);
        int GetLingerTime();
        void SetLingerTime(int value);
        bool GetOutOfBandInline();
        void SetOutOfBandInline(bool value);
        bool GetDebug();
        void SetDebug(bool value);
        bool GetKeepAlive();
        void ApplyKeepAlive(bool value);
        int GetKeepAliveTime();
        void SetKeepAliveTime(int value);
        int GetKeepAliveInterval();
        void SetKeepAliveInterval(int value);
        int GetRecvBufferHint();
        void SetRecvBufferHint(int value);
        int GetSendBufferHint();
        void SetSendBufferHint(int value);
        byte[] GetDefaultBuffer();
        void SetDefaultBuffer(byte[] value);
        int GetIdleTimeout();
        void SetIdleTimeout(int value);
        bool IsClosePending();
        void SetClosePending(bool value);
        void SetKeepAlive(bool value);
        bool IsHalfClosed();
        void SetHalfClosed(bool value);
        bool IsAcceptFlag();
        void SetAcceptFlag(bool value);
        bool IsDataReady();
        void SetDataReady(bool value);
        void ProcessReceive();
        void SetReceiveEnabled(bool value);
        void Disconnect(bool value, bool optional);
        void SendUrgentData(byte[] buffer);
        /// <summary>
        /// Takes a window of the buffer. With offset 4 and length 10, the window covers indices 4
        /// through 13, so offset plus length must not exceed buffer.Length.
        /// </summary>
        void SendData(byte[] buffer, int offset, int length);
        void SendSegment(byte[] buffer, int offset, int length, int last);
        int GetLastResult();
        void SendBytes(byte[] buffer);
        void FinishHandlerShutdown();
        void AttachHandler(IStreamHandler handler);
        IStreamHandler GetHandler();
        void OnResume();
        /// <summary>
        /// Disconnect errors, general failures and close errors arrive through separate entry
        /// points, but all three carry the same ConnectorException2 type.
        /// </summary>
        void OnDisconnectError(ConnectorException2 error);
        void OnFailure(ConnectorException2 error);
        void ProcessPayload(byte[] data, bool optional);
        void OnCloseError(ConnectorException2 error);
        void OnClosed();
        /// <summary>
        /// One entry point carries several kinds of user data, and the userdatatype code is the
        /// only thing that tells them apart.
        /// </summary>
        void ProcessData(int userdatatype, byte[] userdata);
    }
    /// <summary>
    /// Gives an output target one method per kind of token, so the caller chooses among WriteName,
    /// WriteString, WriteRaw and WriteBytes for each token. Failures are reported through OnError
    /// as a numeric code plus text.
    /// </summary>
    public interface JsonWriter
    {
        void WriteBytes(byte[] data);
        void WriteString(string value);
        void OnError(int errorcode, string description);
        void WriteName(string name);
        void WriteRaw(string text);
    }
    public interface CertificateAdapter
    {
        /// <summary>
        /// Returning an array lets an implementation report any number of names, including none
        /// through an empty array.
        /// </summary>
        string[] GetNames();
        bool GetCharsetName();
    }
    /// <summary>
    /// A callback set through which connector work reports results as field and value strings.
    /// CheckPending and MarkReady take a bool array, and because arrays are references, a flag the
    /// implementation writes into an element is visible to the caller after the call returns.
    /// </summary>
    public interface IConnector
    {
        void ReportSuccess(string field, string value);
        void ReportFailure(string field, string value);
        void CheckPending(string field, string value, bool[] _success);
        void NotifyStart(int errorcode, string description);
        void Log(string type, string msg, string source);
        void Archive(string field, string value);
        void MarkReady(byte[] contentbytes, string filename, string xpath, string direction, bool[] success);
        void Reset(string text);
    }
    public interface IConfigOwner
    {
        void ReportProgress(int errorcode, string description);
        void ReportMessage(string field, string value);
        /// <summary>
        /// Each call delivers one part name with a whole string array, so a report of several
        /// entries arrives in one call rather than one call per entry.
        /// </summary>
        void ReportFiles(string part, string[] arrayreport);
        void NotifyChanged(string field, string value);
    }
    public interface IItemEvents
    {
        void OnItemRemoved(int errorcode);
        void OnItemAdded(int TFCBytesLeft, string errorDescription);
        void OnItemData(int certEncoded, string KeyEncoded, byte[] certificate);
    }
    public interface IStatusEvents
    {
        void OnError(int errorcode, string description);
        void OnStatus(int status);
    }
    /// <summary>
    /// All three notifications lead with the same int backupId, which is the one value they share
    /// for relating their events to each other.
    /// </summary>
    public interface DigestInfo
    {
        void NotifySerial(int backupId, string Serial);
        void NotifyCertificate(int backupId, string serial, byte[] CertEncoded);
        void NotifyRemoved(int backupId);
    }
    /// <summary>
    /// Write takes a window of contentbytes given by position and length. Begin, Flush, Close and
    /// IsDone give callers explicit steps around the writes, but the interface itself does not
    /// enforce any order among them.
    /// </summary>
    internal interface IEntryWriter
    {
        void SetFlag(bool paramvalue);
        void Write(byte[] contentbytes, int position, int length);
        void SetMode(int paramvalue);
        void Begin();
        void Close();
        void SetName(string paramvalue);
        bool ContainsEntry(string entryname);
        void Flush();
        bool IsDone();
    }
    public interface CipherContext
    {
        void SetValue(int msgcolumnvalue, string data);
        void SetHeader(byte[] headerdata);
        void AddEntry(int msgcolumnvalue, string md5, int fileSize, string url, string Status, string file, int CID);
    }
    public interface IAdapter
    {
        void ReportProgress(int errorcode, string ErrorText);
        void ReportRetry(int errorcode, string description);
        void ClearRetries(int indicator);
        void NotifyStart(int errorcode, string description);
        void NotifyEnd(string part, string content);
        void Initialize(string type, string id, string from, string to, string cc, bool isMDN);
        /// <summary>
        /// Matches IConnector.MarkReady exactly, including the bool array whose elements the
        /// implementation can set for the caller to read back.
        /// </summary>
        void MarkReady(byte[] contentbytes, string filename, string xpath, string direction, bool[] success);
        void Reset(string text);
        void Cancel(int executionresult);
        /// <summary>
        /// bytes_remaining is a long while TFCBytesLeft is an int, so only the first can carry
        /// counts above int.MaxValue (2147483647).
        /// </summary>
        void Schedule(int errcode, long bytes_remaining, int TFCBytesLeft, byte[] buff);
    }
    /// <summary>
    /// Each certificate callback passes the encoded certificate bytes together with the store type,
    /// store name and password the certificate came from. A handler therefore gets the store's
    /// identity alongside every certificate.
    /// </summary>
    public interface ICertSink
    {
        void FireCertChain(byte[] cert, string storeType, string storeName, string storePassword, int depth, int errorStatus);
        void FireCertList(byte[] cert, string storeType, string storeName, string storePassword, bool needPrivateKey);
        void FireError(int errorCode, string message);
        void FireKeyList(string param1, int param2, string param3, int param4);
        void FireStoreList(string text);
    }
    public interface IMailboxEvents
    {
        void OnMove(string prefix, string name, int msgcolumnvalue, string movetofolder);
        void OnWrite(string prefix, string name, string data);
        void OnEnd();
        void OnCopy(string prefix, string name, int msgcolumnvalue, string copytofolder);
        void OnError(int errorcode, string description);
        void OnFolderError(string prefix, string error);
        void OnRename(string oldprefix, string oldname, string prefix, string name);
        void OnOperation(string operationtype, string paramname, string value);
        void OnEntryField(string mailboxfolder, string maildir_entry, string field);
        void OnFolder(string prefix);
        void OnMessage(string prefix, string name, string data, string messageid);
        void OnMessageInfo(int msgcolumnvalue, string fromcolumn, int totalsize, string subject, string messageid, string data, string tocolumn, int msgdate);
    }
    /// <summary>
    /// A single-method sink. Its window rule is the same as SendData: offset 0 with length
    /// buffer.Length passes the whole buffer.
    /// </summary>
    public interface DataSink
    {
        void Write(byte[] buffer, int offset, int length);
    }
    /// <summary>
    /// ImportCertificate and AddCertificateWithKey take identical parameter lists. GetHandle and
    /// SetHandle exchange a raw IntPtr, so the native handle can be passed to interop code and
    /// installed again later.
    /// </summary>
    internal interface ICertificateStore
    {
        void ImportCertificate(string name, int type, int flags, Certificate certificate, ConnectionSettings settings, SegmentArrayList items, string password, int option, string info);
        void ExportChain(CertificateExportSettings settings);
        void SetPassphrase(string passphrase);
        ConnectionSettings GetCertificateByData(string storeName, byte[] data);
        ConnectionSettings GetCertificate(string storeName, string subject);
        void RenameCertificate(string name, string newName);
        Certificate[] FindCertificates(string filter);
        IntPtr GetHandle();
        int GetKeyType();
        string ExportPrivateKey(string name, string password);
        bool HasPrivateKey(string name);
        string GetContainerName(string name);
        AsymmetricKey GetPrivateKey(string name, string password);
        string ExportPublicKey(string name, byte[] data);
        IPublicKey FindKey(string name, byte[] data);
        void CreateKeyPair(string name, string provider, string algorithm, int keyLength);
        void ImportKey(byte[] data, string name, string password, int flags);
        void AddCertificateWithKey(string name, int type, int flags, Certificate certificate, ConnectionSettings settings, SegmentArrayList items, string password, int option, string info);
        void Load(int type, byte[] data, string password);
        void Reset();
        void SetHandle(IntPtr handle);
        string EncryptData(byte[] data, long size, int flags, string name);
    }
    internal interface LogContext
    {
        string GetLogFile();
        string GetLogNameTemplate();
        void SetAltLogFileName(string fileName);
        bool AppendHeaderField(TextBuffer buffer, string name);
    }
    internal interface ICertificateOptions
    {
        void SetName(string value);
        string GetName();
        void SetMode(int value);
        int GetMode();
        void SetFlags(int value);
        int GetFlags();
        void SetLevel(int value);
        int GetLevel();
        void SetEnabled(bool value);
        bool IsEnabled();
        bool GetPrimaryFlag();
        bool GetSecondaryFlag();
        void SetCertificate(Certificate certificate);
        Certificate GetCertificate();
    }
    /// <summary>
    /// Extends ContextBase, so any implementer must also supply OnError, LogWithSource and
    /// LogMessage in addition to NoOpNotifyFull.
    /// </summary>
    public interface IRuleContext : ContextBase
    {
        void NoOpNotifyFull(string RuleName, string SenderAlias, bool isDecryption, bool IsVerification, bool ReceiptStatus);
    }
    public interface ContextBase
    {
        void OnError(int ExitCode, string Details);
        void LogWithSource(string AlertType, string AlertInfo, string AlertReceiver);
        void LogMessage(string Text, string Name);
    }
    public interface Certificate2
    {
        void Log(string logType, int logLevel, string logMessage);
        void NotifyReason(string reason);
        void NotifyError(int errorCode, string errorMessage);
        void NotifyLevel(int level);
        void NotifyTransfer(int direction, long bytesTransferred, int percentDone);
        void NotifyCode(int errorCode);
        void NotifyFailure(int errorCode, string ErrorDescription);
    }
    /// <summary>
    /// Data is fed in as a window of a buffer, and the result can be read back either as a byte
    /// array or as a long.
    /// </summary>
    internal interface IChecksum
    {
        void Update(byte[] buffer, int offset, int length);
        byte[] GetBytes();
        long GetValue();
    }
    public interface Cleanable
    {
        void SendAll();
    }
    /// <summary>
    /// The processing methods split by client type: the first three processing methods take a
    /// ProtocolClient, ProcessReceivePlan adds the partner configuration, and the last three take a
    /// MailboxClient.
    /// </summary>
    internal interface ConnectorBase2
    {
        void AppendLog(string text);
        void WriteInsituLog();
        void ProcessPayloadParts(ProtocolClient client, string value);
        void ProcessReport(ProtocolClient client, string value);
        void ProcessUploadPlan(ProtocolClient client, string value);
        void ProcessReceivePlan(ProtocolClient client, As2PartnerConfig partner, string additionalInformation);
        void ApplyLogOptions(MailboxClient client, string value);
        void ProcessAfterParseReport(MailboxClient client, string value);
        void ProcessSendResult(MailboxClient client, string value, string additionalInformation);
    }
    /// <summary>
    /// Declares getters only, so through this interface the values are read-only and cannot be
    /// changed.
    /// </summary>
    public interface IInsituHandler
    {
        string GetDataDirectory();
        bool IsOriginator();
        string GetAs2To();
        string GetAs2From();
        string GetProtocol();
        string GetPayloadPath();
        string GetInputName();
        bool IsAsyncMdn();
        bool IsReliable();
    }
    /// <summary>
    /// Combines IPublicKey, IEncodableKey and IKey. An RSA public key therefore supplies its
    /// modulus through IKey.Modulus, its public exponent here, and its encoded bytes through
    /// GetEncoded.
    /// </summary>
    internal interface IRsaPublicKey : IPublicKey, IEncodableKey, IKey
    {
        IntegerEncoder PublicExponent();
    }
    internal interface IEncodableKey
    {
        byte[] GetEncoded();
    }
    /// <summary>
    /// In DSA the public value relates to the domain values and the private value by y = g^x mod p.
    /// For example, with p = 23, g = 4 and x = 3, y = 64 mod 23 = 18.
    /// </summary>
    internal interface IDsaPublicKey : IDsaKey, IPublicKey, IEncodableKey
    {
        IntegerEncoder PublicValue();
    }
    /// <summary>
    /// Carries the DSA domain values. In DSA, q must divide p − 1 and g must have order q. With p =
    /// 23 and q = 11, 11 divides 22, and g = 4 qualifies because 4^11 mod 23 = 1.
    /// </summary>
    internal interface BlockBuffer
    {
        IntegerEncoder PrimeP();
        IntegerEncoder PrimeQ();
        IntegerEncoder Generator();
    }
    internal interface IKey
    {
        IntegerEncoder Modulus();
    }
    internal interface IDsaKey
    {
        /// <summary>
        /// Public and private DSA keys both reach p, q and g through this same returned type.
        /// </summary>
        BlockBuffer Parameters();
    }
    /// <summary>
    /// In RSA's CRT form, dP = d mod (p−1), dQ = d mod (q−1) and the coefficient is q⁻¹ mod p. For
    /// example, with p = 61, q = 53 and d = 2753: dP = 53, dQ = 49, and the coefficient is 38,
    /// since 53·38 = 2014 ≡ 1 mod 61.
    /// </summary>
    internal interface IRsaCrtPrivateKey : IRsaPrivateKey, AsymmetricKey, IEncodableKey, IKey
    {
        IntegerEncoder PrivateExponent();
        IntegerEncoder PrimeP();
        IntegerEncoder PrimeQ();
        IntegerEncoder CrtExponentP();
        IntegerEncoder CrtExponentQ();
        IntegerEncoder CrtCoefficient();
    }
    /// <summary>
    /// A private key also exposes the public exponent, and IKey supplies the modulus, so the public
    /// half can be rebuilt from the private key alone.
    /// </summary>
    internal interface IRsaPrivateKey : AsymmetricKey, IEncodableKey, IKey
    {
        IntegerEncoder PublicExponent();
    }
    /// <summary>
    /// The DSA private value x lies strictly between 0 and q. In the example above, x = 3 is valid
    /// for q = 11.
    /// </summary>
    internal interface IDsaPrivateKey : IDsaKey, AsymmetricKey, IEncodableKey
    {
        IntegerEncoder PrivateValue();
    }
    /// <summary>
    /// Sequential layout keeps the fields in declared order so the struct can be passed by pointer
    /// to native code. pvExtraPolicyPara is untyped, so any extra parameter block can be attached,
    /// and the memory it points to must stay pinned or unmanaged while native code reads it.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct ChainPolicyParams
    {
        /// <summary>
        /// cbSize follows the Win32 convention of holding the struct's own byte size, set with
        /// sizeof or Marshal.SizeOf before the call.
        /// </summary>
        public int cbSize;
        public int dwFlags;
        public unsafe void* pvExtraPolicyPara;
    }
    [StructLayout(LayoutKind.Sequential)]
    internal struct SslPolicyParams
    {
        public int cbSize;
        public uint dwAuthType;
        public uint fdwChecks;
        /// <summary>
        /// char is two bytes in C#, matching a native wide character. The server name is read as a
        /// null-terminated UTF-16 string.
        /// </summary>
        public unsafe char* pwszServerName;
    }
    [StructLayout(LayoutKind.Sequential)]
    internal struct UsageList
    {
        /// <summary>
        /// cUsageIdentifier counts the entries in rgpszUsageIdentifier, an array of pointers to
        /// one-byte-character strings. For example, two identifiers need a count of 2 and an array
        /// holding two pointers.
        /// </summary>
        public uint cUsageIdentifier;
        public unsafe sbyte** rgpszUsageIdentifier;
    }
    [StructLayout(LayoutKind.Sequential)]
    internal struct ChainElement
    {
        public int cbSize;
        public unsafe CERT_CONTEXT* pCertContext;
        public CERT_TRUST_STATUS TrustStatus;
        public IntPtr pRevocationInfo;
        public unsafe UsageList* pIssuanceUsage;
        public unsafe UsageList* pApplicationUsage;
        public unsafe char* pwszExtendedErrorInfo;
    }
    [StructLayout(LayoutKind.Sequential)]
    internal struct SimpleChain
    {
        public int cbSize;
        public CERT_TRUST_STATUS TrustStatus;
        /// <summary>
        /// cElement counts the pointers in rgpElement, so valid indices run from 0 to cElement − 1.
        /// </summary>
        public int cElement;
        public unsafe ChainElement** rgpElement;
        public unsafe void* pTrustListInfo;
    }
    [StructLayout(LayoutKind.Sequential)]
    internal struct UsageMatch
    {
        public uint dwType;
        public UsageList Usage;
    }
    [StructLayout(LayoutKind.Sequential)]
    internal struct OidInfo
    {
        public int cbSize;
        /// <summary>
        /// pszOID uses sbyte* for one-byte characters, while pwszName uses char* for two-byte
        /// characters. The two strings must be read with different decoders.
        /// </summary>
        public unsafe sbyte* pszOID;
        public unsafe char* pwszName;
        public int dwGroupId;
        public int dwValue;
        public CRYPT_BLOB ExtraInfo;
    }
    [StructLayout(LayoutKind.Sequential)]
    internal struct ChainParams
    {
        public int cbSize;
        public UsageMatch RequestedUsage;
    }
    [StructLayout(LayoutKind.Sequential)]
    internal struct SchannelCredentials
    {
        /// <summary>
        /// Three count-and-pointer pairs must agree: cCreds with paCred, cMappers with aphMappers,
        /// and cSupportedAlgs with palgSupportedAlgs. For example, a single credential means cCreds
        /// = 1 and paCred pointing at an array of one CERT_CONTEXT pointer.
        /// </summary>
        public uint dwVersion;
        public uint cCreds;
        public unsafe CERT_CONTEXT** paCred;
        public unsafe void* hRootStore;
        public uint cMappers;
        public unsafe void** aphMappers;
        public uint cSupportedAlgs;
        public unsafe uint* palgSupportedAlgs;
        public int grbitEnabledProtocols;
        public int dwMinimumCipherStrength;
        public int dwMaximumCipherStrength;
        public uint dwSessionLifespan;
        public uint dwFlags;
        public uint dwCredFormat;
    }
    [StructLayout(LayoutKind.Sequential)]
    internal struct ChainContext
    {
        /// <summary>
        /// To reach a certificate, walk rgpChain[i] (with i &lt; cChain), then that chain's
        /// rgpElement[j] (with j &lt; cElement), then its pCertContext. For example,
        /// rgpChain[0]-&gt;rgpElement[0]-&gt;pCertContext is the first element of the first chain.
        /// </summary>
        public int cbSize;
        public CERT_TRUST_STATUS TrustStatus;
        public int cChain;
        public unsafe SimpleChain** rgpChain;
    }
    [StructLayout(LayoutKind.Sequential)]
    internal struct DecryptParams
    {
        internal int cbSize;
        internal int dwMsgAndCertEncodingType;
        /// <summary>
        /// cCertStore must equal the number of store handles in the array rghCertStore points to.
        /// </summary>
        internal int cCertStore;
        internal unsafe void** rghCertStore;
    }
    [StructLayout(LayoutKind.Sequential)]
    internal struct RecipientParams
    {
        internal int Size;
        internal int Index;
    }
    [StructLayout(LayoutKind.Sequential)]
    internal struct EncryptMessageParams
    {
        internal int cbSize;
        internal int dwMsgEncodingType;
        internal IntPtr hCryptProv;
        /// <summary>
        /// The algorithm identifier is embedded by value, so its OID pointer and parameter blob sit
        /// inline in this struct rather than behind another pointer.
        /// </summary>
        internal CRYPT_ALGORITHM_IDENTIFIER ContentEncryptionAlgorithm;
        internal unsafe void* pvEncryptionAuxInfo;
        internal int dwFlags;
        internal int dwInnerContentType;
    }
}
namespace nsoftware.Sys.Internal.Public
{
    /// <summary>
    /// Structs in C# default to sequential layout, so these declarations keep their field order
    /// without an attribute. This one packs to 8 bytes: 1 + 1 + 2, then aiKeyAlg at offset 4, with
    /// no padding.
    /// </summary>
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
    internal struct BLOBHEADER
    {
        internal byte bType;
        internal byte bVersion;
        internal short reserved;
        internal int aiKeyAlg;
    }
    /// <summary>
    /// Both fields are bit masks. Test a flag with (dwErrorStatus &amp; flag) != 0; a value of zero
    /// means no bit is set.
    /// </summary>
    internal struct CERT_TRUST_STATUS
    {
        public int dwErrorStatus;
        public int dwInfoStatus;
    }
    internal struct CRYPT_VERIFY_MESSAGE_PARA
    {
        public int cbSize;
        public int dwMsgAndCertEncodingType;
        public nint hCryptProv;
        /// <summary>
        /// A delegate in a struct is marshaled as a function pointer. The delegate object must stay
        /// referenced for as long as native code may call it, or the garbage collector can reclaim
        /// it.
        /// </summary>
        public SystemCrypto.CryptGetSignerCertificateCallbackDelegate pfnGetSignerCertificate;
        public nint pvGetArg;
    }
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
    internal struct CERT_CHAIN_POLICY_STATUS
    {
        public int cbSize;
        public uint dwError;
        /// <summary>
        /// When dwError is nonzero, the two indices pick a chain in ChainContext.rgpChain and an
        /// element within that chain's rgpElement.
        /// </summary>
        public uint lChainIndex;
        public uint lElementIndex;
        public unsafe void* pvExtraPolicyStatus;
    }
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
    internal struct CRYPT_ALGORITHM_IDENTIFIER
    {
        /// <summary>
        /// pszObjId points to a null-terminated one-byte-character OID string, and Parameters holds
        /// the algorithm's encoded parameters as a blob.
        /// </summary>
        public unsafe byte* pszObjId;
        public CRYPT_BLOB Parameters;
    }
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
    internal struct CERT_INFO
    {
        public uint dwVersion;
        public CRYPT_BLOB SerialNumber;
        public CRYPT_ALGORITHM_IDENTIFIER SignatureAlgorithm;
        public CRYPT_BLOB Issuer;
        public MYFILETIME NotBefore;
        public MYFILETIME NotAfter;
        public CRYPT_BLOB Subject;
        public CERT_PUBLIC_KEY_INFO SubjectPublicKeyInfo;
        public CRYPT_BIT_BLOB IssuerUniqueId;
        public CRYPT_BIT_BLOB SubjectUniqueId;
        /// <summary>
        /// cExtension counts the CERT_EXTENSION entries that rgExtension points to.
        /// </summary>
        public uint cExtension;
        public unsafe CERT_EXTENSION* rgExtension;
    }
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
    internal struct CRYPT_BLOB
    {
        /// <summary>
        /// cbData gives the number of bytes at pbData. Because the count is an int, a blob cannot
        /// describe more than int.MaxValue bytes.
        /// </summary>
        public int cbData;
        public nint pbData;
    }
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
    internal struct CERT_PUBLIC_KEY_INFO
    {
        public CRYPT_ALGORITHM_IDENTIFIER Algorithm;
        public CRYPT_BIT_BLOB PublicKey;
    }
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
    internal struct CRYPT_BIT_BLOB
    {
        public int cbData;
        public unsafe byte* pbData;
        /// <summary>
        /// cUnusedBits counts the unused bits in the last byte. For example, cbData = 3 with
        /// cUnusedBits = 4 holds 24 − 4 = 20 significant bits.
        /// </summary>
        public int cUnusedBits;
    }
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
    internal struct CERT_EXTENSION
    {
        public unsafe byte* pszObjId;
        public bool fCritical;
        public CRYPT_BLOB Value;
    }
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
    internal struct MYFILETIME
    {
        /// <summary>
        /// The two halves form one 64-bit value as ((ulong)dwHighDateTime &lt;&lt; 32) |
        /// dwLowDateTime. For example, high = 1 and low = 0 gives 4294967296.
        /// </summary>
        public uint dwLowDateTime;
        public uint dwHighDateTime;
    }
    internal struct CRYPT_SIGN_MESSAGE_PARA
    {
        public int cbSize;
        public int dwMsgEncodingType;
        public unsafe CERT_CONTEXT* pSigningCert;
        public CRYPT_ALGORITHM_IDENTIFIER HashAlgorithm;
        public unsafe void* pvHashAuxInfo;
        /// <summary>
        /// Each count is paired with the array after it: cMsgCert with rgpMsgCert, cMsgCrl with
        /// rgpMsgCrl, cAuthAttr with rgAuthAttr, and cUnauthAttr with rgUnauthAttr.
        /// </summary>
        public int cMsgCert;
        public unsafe CERT_CONTEXT** rgpMsgCert;
        public int cMsgCrl;
        public unsafe void** rgpMsgCrl;
        public int cAuthAttr;
        public unsafe void* rgAuthAttr;
        public int cUnauthAttr;
        public unsafe void* rgUnauthAttr;
        public int dwFlags;
        public int dwInnerContentType;
    }
    internal struct CERT_CONTEXT
    {
        public int dwCertEncodingType;
        /// <summary>
        /// pbCertEncoded and cbCertEncoded hold the encoded certificate bytes, and pCertInfo is a
        /// parsed view of the same certificate. cbCertEncoded is a uint, so it must be cast before
        /// use as an int array length.
        /// </summary>
        public unsafe byte* pbCertEncoded;
        public uint cbCertEncoded;
        public unsafe CERT_INFO* pCertInfo;
        public unsafe void* hCertStore;
    }
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
    internal struct CERT_REQUEST_INFO
    {
        public int dwVersion;
        public CRYPT_BLOB Subject;
        public CERT_PUBLIC_KEY_INFO SubjectPublicKeyInfo;
        /// <summary>
        /// cAttribute counts the entries behind the untyped rgAttribute pointer.
        /// </summary>
        public int cAttribute;
        public unsafe void* rgAttribute;
    }
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
    internal struct GUID
    {
        public int Data1;
        public short Data2;
        public short Data3;
        public GUIDData Data8;
    }
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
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
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
    internal enum NodeTypes
    {
        BROADCAST_NODETYPE = 1,
        PEER_TO_PEER_NODETYPE = 2,
        MIXED_NODETYPE = 4,
        HYBRID_NODETYPE = 8
    }
    /// <summary>
    /// Only ET_None has an explicit value, so the rest continue at 1, 2 and 3. These are plain
    /// values rather than bits, so compare them with equality.
    /// </summary>
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
    internal enum EncryptionTypes
    {
        ET_None = 0,
        ET_Require,
        ET_RequireMax,
        ET_Optional
    }
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
    internal enum EntryFramingProtocols
    {
        RASFP_Ppp = 1,
        RASFP_Slip = 2,
        RASFP_Ras = 4
    }
    /// <summary>
    /// Each option is a distinct power of two from 1 up to 65536, so options combine with OR. For
    /// example, RASEO_SpecificIpAddr | RASEO_SpecificNameServers = 6.
    /// </summary>
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
    internal enum EntryOptions
    {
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
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
    internal enum EntryProtocols
    {
        /// <summary>
        /// Bit values combine with OR, so RASNP_NetBEUI | RASNP_Ip = 5.
        /// </summary>
        RASNP_NetBEUI = 1,
        RASNP_Ipx = 2,
        RASNP_Ip = 4
    }
    /// <summary>
    /// These are sequential numbers, not bits. RASET_Phone | RASET_Vpn gives 3, which equals
    /// RASET_Direct, so they must never be combined.
    /// </summary>
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
    internal enum EntryTypes
    {
        RASET_Phone = 1,
        RASET_Vpn = 2,
        RASET_Direct = 3,
        RASET_Internet = 4
    }
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
    internal struct LUID
    {
        private int LowPart;
        private int HighPart;
    }
    /// <summary>
    /// The two nint fields make the size depend on the process. Seven ints take 28 bytes, which
    /// gives 36 bytes in total in a 32-bit process, and 28 padded to 32 plus 16 gives 48 bytes in a
    /// 64-bit process.
    /// </summary>
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
    internal struct MY_RASDIALDLG
    {
        public int dwSize;
        public int hwndOwnder;
        public int dwFlags;
        public int xDlg;
        public int yDlg;
        public int dwSubEntry;
        public int dwError;
        public nint reserved1;
        public nint reserved2;
    }
    /// <summary>
    /// rasconnstate carries a RASCONNSTATE value. Like any delegate handed to native code, an
    /// instance must stay referenced while native code may still call it.
    /// </summary>
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
    internal delegate void RasDialFunc(int unMsg, int rasconnstate, int dwError);
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
    internal enum RASCONNSTATE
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
        RASCS_Interactive = 4096,
        RASCS_RetryAuthentication = 4097,
        RASCS_CallbackSetByCaller = 4098,
        RASCS_PasswordExpired = 4099,
        RASCS_Connected = 8192,
        RASCS_Disconnected = 8193,
        /// <summary>
        /// RASCS_PAUSED shares 4096 with RASCS_Interactive, and RASCS_DONE shares 8192 with
        /// RASCS_Connected, so comparing values cannot tell these names apart. Range tests work
        /// instead: states 4096 to 4099 are at least PAUSED but below DONE, while 8192 and 8193 are
        /// at least DONE.
        /// </summary>
        RASCS_PAUSED = 4096,
        RASCS_DONE = 8192
    }
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
    internal enum RASCREDMASK
    {
        /// <summary>
        /// Masks combine with OR, so requesting user name, password and domain together gives 1 | 2
        /// | 4 = 7.
        /// </summary>
        RASCM_UserName = 1,
        RASCM_Password = 2,
        RASCM_Domain = 4
    }
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
    internal struct RASIPADDR
    {
        public byte a;
        public byte b;
        public byte c;
        public byte d;
    }
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
    internal struct RSAPUBKEY
    {
        /// <summary>
        /// Three ints make 12 bytes. bitlen gives the modulus size in bits, so 2048 means a
        /// 256-byte modulus, and pubexp holds the exponent, such as 65537.
        /// </summary>
        public int magic;
        public int bitlen;
        public int pubexp;
    }
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
    internal enum RASNOTIFICATION
    {
        RASCN_Connection = 1,
        RASCN_Disconnection = 2,
        RASCN_BandwidthAdded = 4,
        RASCN_BandwidthRemoved = 8,
        /// <summary>
        /// RASCN_All equals 1 | 2 | 4 | 8 = 15, so it selects every other notification at once.
        /// </summary>
        RASCN_All = 15
    }
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
    internal enum RDEOptions
    {
        /// <summary>
        /// Each option is its own power of two from 1 to 8192, so options combine with OR. For
        /// example, RDEOPT_PausedStates | RDEOPT_NoUser = 514.
        /// </summary>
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
}
