/*
 * Shared base for connector components: it holds static byte and string constants, process-wide
 * security flags settled in the static constructor, and per-instance charset and error state. A
 * constructor needs a non-null sync object, and SetException and ThrowPending bracket their work
 * with calls on it, so an error recorded in one place can be rethrown later by ThrowPending.
 * ApplyConfig, reached through GetConfigValue, reads or assigns those flags and charset settings
 * by name. Dispose and the finalizer both lead into the overridable ReleaseResources.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace AS2Connector34y {
internal class ComponentBase : System.IDisposable {
protected static bool IsMono = false;
public static byte[] EmptyBytes = new byte[0];
public static char[] EmptyChars = new char[0];
public static byte[] CarriageReturnBytes = new byte[]{13};
public static byte[] LineFeedBytes = new byte[]{10};
public static byte[] CrLfBytes = new byte[]{13, 10};
public static byte[] DoubleCrLfBytes = new byte[]{13, 10, 13, 10};
public static string CrLf = "\r\n";
public static byte[] CrLfEncodedBytes = CertificateCodec.EncodeDefault(CrLf);
public static string Backslash = "\\";
/// <summary>
/// Static, so a change made through ApplyConfig on one instance affects every component in the
/// process.
/// </summary>
public static bool UsePlatformSecurityApi = true;
public static bool UseFipsCompliantApi = false;
public bool IsEnabled = false;
protected internal MimeHeaderCodec TextBuffer = new MimeHeaderCodec(false);

internal char Delimiter;
internal TextBuffer State = null;

internal bool IsOpen;
internal bool IsBusy;
internal XmlNamespaceDeclaration Info;
internal string Name;
internal int Timeout;
internal bool IsConnected;
internal SegmentArrayList Handler;
internal bool IsLoaded;
internal bool HasData;
internal string Host;
protected internal ConnectorException2 Error = null;
protected internal ConnectorException2 PendingError = null;
protected internal bool IsDisposed = false;
protected internal object SyncRoot = null;
internal string Path;
internal long Position;
internal bool IsClosed;
/// <summary>
/// Any exception from the first call is swallowed. When the "Mono.Runtime" type resolves, IsMono is
/// set and the platform security API is switched off before any instance exists.
/// </summary>
static ComponentBase() {
try {
nsoftware.Sys.Internal.Public.NetworkParameters.d<string>("", 540, 'Ȯ');
} catch (Exception e) {
}
if (EdiGroupNode2.ResolveType<string>("Mono.Runtime", 747, 688) != null) {
IsMono = true;
UsePlatformSecurityApi = false;
}
}
/// <summary>
/// The sync object is stored first; SetBufferSize then applies the charset mode chosen by
/// GetDoubleByteFlag.
/// </summary>
protected internal ComponentBase(object syncObject) {
SetSyncObject(syncObject);
SetBufferSize(GetDoubleByteFlag());
}
internal string Label = null;

/// <summary>
/// Exceptions are swallowed so that a failure during cleanup cannot escape the finalizer.
/// </summary>
~ComponentBase() {
try {
Dispose();
} catch {
}
}

/// <summary>
/// ReleaseResources gets true on the first call and false on later ones. IsDisposed is set in the
/// finally block, so it becomes true even if ReleaseResources throws.
/// </summary>
public void Dispose() {
try {
ReleaseResources(!IsDisposed);
} finally {
IsDisposed = true;
DsaReaderKey.DisposeLocked<object>(this, 281, 334);
}
}

public virtual void ReleaseResources(bool disposing) {
}
public void SetSyncObject(object syncObject) {
if (syncObject == null) {
throw new ConnectorException2(202, "Synchronization object cannot be null.");
}
SyncRoot = syncObject;
}
/// <summary>
/// For example, a default encoding with code page 932 yields 1 and any other code page yields 0,
/// and the constructor passes that value to SetBufferSize.
/// </summary>
protected internal virtual int GetDoubleByteFlag() {
int retVal;
if ((PartnerContext.GetCodePage<Encoding>(CertificateCodec.GetDefaultEncoding(), 482, 'ƨ') == 932)) {
retVal = 1;
} else {
retVal = 0;
}
return retVal;
}
public virtual void SetDebugMode(bool enabled) {
}

/// <summary>
/// The base class reports not ready; subclasses override this.
/// </summary>
public virtual bool IsReady() {
bool retVal = false;
return retVal;
}
public virtual void SetBufferSize(int charsetMode) {
TextBuffer.ApplyMode(charsetMode);
}
public virtual int GetBufferSize() {
int retVal = TextBuffer.GetMode();
return retVal;
}
public virtual void SetText(string charsetName) {
TextBuffer.SetCharsetParts(charsetName);
}
/// <summary>
/// Returns null when the charset value is not a string.
/// </summary>
public virtual string GetText() {
IEnumerable<char> retVal = TextBuffer.GetCharset();
return retVal as string;
}
/// <summary>
/// A null argument clears the stored error. Otherwise only the first error is kept until it is
/// cleared, and any other exception type is wrapped in ConnectorException2.
/// </summary>
public virtual void SetException(Exception error) {
object lockObject =SyncRoot;
DsaReaderKey.DisposeLocked<object>(lockObject, 463, 407);
try {
if (error == null) {
Error = null;
} else if (Error == null) {
Error = (error is ConnectorException2) ? ((ConnectorException2)error) : new ConnectorException2(error);
}
} finally { CipherUtilities.ReleaseMonitor<object>(lockObject, 'Ğ', 357);}
}
protected internal ConnectorException2 GetException() {
object o = Error;
return o as ConnectorException2;
}
/// <summary>
/// Error takes precedence, and each field is cleared as it is thrown. A call raises at most one
/// exception, so PendingError surfaces only on a call made once Error is empty.
/// </summary>
protected internal void ThrowPending() {
object lockObject =SyncRoot;
DsaReaderKey.DisposeLocked<object>(lockObject, 886, 814);
try {
if (Error != null) {
try {
throw Error;
} finally { Error =  null;}
}
if (PendingError != null) {
try {
throw PendingError;
} finally { PendingError =  null;}
}
} finally { CipherUtilities.ReleaseMonitor<object>(lockObject, '\u03A2', 985);}
}
/// <summary>
/// In each branch, when args.M() holds, the current value is returned as a string and nothing
/// changes. Otherwise the value is assigned and "" is returned. An unrecognised name throws with
/// code 202.
/// </summary>
protected internal virtual string ApplyConfig(IOptionReader args) {
if (args.e("UsePlatformSecurityAPI")) {
if (args.M())
return RandomAccessFile.JoinStrings<object, object>("", UsePlatformSecurityApi, '̅', 801);
UsePlatformSecurityApi = args.D();
} else if (args.e("UseManagedSecurityAPI")) {
if (args.M())
return RandomAccessFile.JoinStrings<object, object>("", !UsePlatformSecurityApi, 'Ɯ', 440);
UsePlatformSecurityApi = !args.D();
} else if (args.e("UseFIPSCompliantAPI")) {
if (args.M())
return RandomAccessFile.JoinStrings<object, object>("", UseFipsCompliantApi, 'ī', 271);
UseFipsCompliantApi = args.D();
CryptoProviderBase.V(UseFipsCompliantApi);
} else if (args.e("CryptoProvider")) {
if (args.M())
return CryptoProviderBase.e().T();
CryptoProviderBase.R(args.O());
} else if (args.e("charset") || args.e("encoding")) {
if (args.M())
return GetText();
SetText(args.e());
} else if (args.e("charsetmode")) {
if (args.M())
return RandomAccessFile.JoinStrings<object, object>("", GetBufferSize(), '̊', 814);
SetBufferSize(args.G());
} else {
throw new ConnectorException2(202, "Unknown config property name \"" + args.k() +
    "\".");
}
return "";
}

/// <summary>
/// Wraps the command in an IOptionReader and returns ApplyConfig's result.
/// </summary>
public string GetConfigValue(string command) {
object retVal = ApplyConfig((new IOptionReader(command)));
return (string)retVal;
}
/// <summary>
/// A null error is reported as status 0 with "OK".
/// </summary>
public void ReportError(ConnectorException2 error) {
if (error != null) {
OnError(error.GetCode(), error.GetDescription());
} else {
OnError(0, "OK");
}
}
public virtual void OnError(int status, string description) {
}
public int GetLength(string text) {
int retVal = HashDeriveBytes.GetStringLength<string>(text, 'Ϙ', 'ϋ');
return retVal;
}
public virtual int CompareOrdinal(string text, string compareTo) {
int retVal = OrdinalComparer.S<string, string>(text, compareTo, 343, 276);
return retVal;
}
public virtual int CompareInvariant(string text, string compareTo) {
int retVal = GetTaskCommand.TransformString<string>(text, 'Ǹ', 'ǁ').CompareTo(GetTaskCommand.TransformString<string>
    (compareTo, '͜', 'ͥ'));
return retVal;
}

/// <summary>
/// Each string is cut to the smaller of its own length and the given length, as computed by MinOf,
/// before the two prefixes are compared.
/// </summary>
public virtual int CompareSubstrings(string text, string compareTo, int length) {
int textLength = MelmeTro.As2connectorOps.CheckLicense.MinOf(HashDeriveBytes.GetStringLength<string>(text, '«', '¸'),
    length, 'ý', 201);
int compareLength = MelmeTro.As2connectorOps.CheckLicense.MinOf(HashDeriveBytes.GetStringLength<string>
    (compareTo, '\u0095', '\u0086'), length, 'û', 207);
int retVal = CertificateCodec.SliceString(text, 0, textLength).CompareTo(
    CertificateCodec.SliceString(compareTo, 0, compareLength));
return retVal;
}
}
}
