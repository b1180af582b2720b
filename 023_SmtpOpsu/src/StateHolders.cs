/*
 * Declares mutable data holders and small static helpers. ConnectionState bundles ten public int
 * settings and ProtocolVersion sixteen public uint fields, and most other classes just group
 * freshly constructed instances of one of them, so each slot starts with zeroed fields rather than
 * null. Each static helper is a single expression that casts or reads its first argument and
 * forwards to one framework or native call. The helpers share no state and need no particular call
 * order.
 */
using System;
namespace SmtpOpsu
{
 /// <summary>
 /// UseSsl is stored as an int rather than a bool, and the parameterless constructor leaves every
 /// field at 0.
 /// </summary>
 sealed class ConnectionState{public int ReadTimeout,WriteTimeout,RetryCount,PortNumber,UseSsl,MaxLineLength,LocalBufferSize,RemoteBufferSize,IdleTimeout,KeepAliveInterval;
public ConnectionState(){}
/// <summary>
/// Arguments map to fields strictly by position, so swapping two int arguments still compiles and
/// silently misassigns values.
/// </summary>
public ConnectionState(int readTimeout,int writeTimeout,int retryCount,int portNumber,int useSsl,int maxLineLength,int localBufferSize,int remoteBufferSize,int idleTimeout,int keepAliveInterval){this.ReadTimeout=readTimeout;this.WriteTimeout=writeTimeout;RetryCount=retryCount;PortNumber=portNumber;this.UseSsl=useSsl;MaxLineLength=maxLineLength;LocalBufferSize=localBufferSize;RemoteBufferSize=remoteBufferSize;IdleTimeout=idleTimeout;KeepAliveInterval=keepAliveInterval;}}
 sealed class SessionTimer{public long StartTicks,ElapsedTicks,LastTicks,ResetTicks,ExpiryTicks,SentTicks,ReceivedTicks,IdleTicks,NowTicks,TotalTicks;
/// <summary>
/// Returns only the millisecond component, 0 to 999; t is passed by reference but not changed.
/// </summary>
internal static int GetMillisecondPart(ref System.DateTime t,int act,int bct){return t.Millisecond;}}
 sealed class CommandSet{public ConnectionState HeloCommand=new ConnectionState(),SendCommand=new ConnectionState(),ParseCommand=new ConnectionState();}
 sealed class MessageBuffer{public ConnectionState HeaderState=new ConnectionState(),BodyState=new ConnectionState(),FooterState=new ConnectionState(),TrailerState=new ConnectionState();
/// <summary>
/// The cast throws InvalidCastException for a non-string reference; the result is the tail from
/// start, so "abcd" with start 2 gives "cd", and a start past the length throws
/// ArgumentOutOfRangeException.
/// </summary>
internal static string SkipChars<T0>(T0 t,int start,int i,int num1)where T0:class{return((string)(object)t).Substring(start);}
/// <summary>
/// After construction Count is 0 and Items is null until assigned.
/// </summary>
internal sealed class ItemRegistry{internal int Count;
internal System.Collections.ArrayList Items;internal ItemRegistry(){}}}
 sealed class LockGuard{public ConnectionState LockState=new ConnectionState(),ContextState=new ConnectionState(),ReleaseState=new ConnectionState(),MonitorState=new ConnectionState();
/// <summary>
/// Acquires the monitor on t and never releases it, so the caller must later call Monitor.Exit on
/// the same object from the same thread.
/// </summary>
internal static void EnterLock<T0>(T0 t,int i,short num1){System.Threading.Monitor.Enter((object)t);}}
 sealed class SecurityContext{public ConnectionState CredentialState,TokenState,SessionState;
public SecurityContext(){CredentialState=new ConnectionState();TokenState=new ConnectionState();SessionState=new ConnectionState();}
/// <summary>
/// Keeps the three references as given, so they are shared with the caller and may be null, unlike
/// the parameterless constructor, which creates new instances.
/// </summary>
public SecurityContext(ConnectionState credentialState,ConnectionState tokenState,ConnectionState sessionState){CredentialState=credentialState;TokenState=tokenState;SessionState=sessionState;}
/// <summary>
/// Joins t, then i, then num1; string.Concat treats null as empty, so "a", null, "c" gives "ac".
/// </summary>
internal static string JoinStrings<T0,T1,T2>(T1 t,T2 i,T0 num1,short num2,char num3)
 where T0:class where T1:class where T2:class{return string.Concat((string)(object)t,(string)(object)i,(string)(object)num1);}
internal static bool IsDaylightTime<T0>(T0 zone,System.DateTime time,char num1,int num2)where T0:System.TimeZone{return zone.IsDaylightSavingTime(time);}
/// <summary>
/// Releases the credentials and context security handles together; both are passed by reference so
/// the callee can update them.
/// </summary>
internal static void ReleaseHandles(ref nsoftware.Sys.Internal.Public.SecHandle credentials,ref nsoftware.Sys.Internal.Public.SecHandle context,int num1,short num2){nsoftware.Sys.Internal.Public.SystemNTLM.FreeHandles(ref credentials,ref context);}
/// <summary>
/// Auto layout lets the runtime reorder fields, so this struct cannot be marshalled to native code.
/// </summary>
[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto)]
internal struct HandleBuffer{internal ushort[] Data;}}
 sealed class CipherSettings{public ConnectionState KeyState=new ConnectionState(),InputState=new ConnectionState(),PaddingState=new ConnectionState(),EngineState=new ConnectionState();
/// <summary>
/// Block size is reported in bits, for example 128 for AES.
/// </summary>
internal static int GetBlockSize<T0>(T0 t,char num1,int num2)
 where T0:System.Security.Cryptography.SymmetricAlgorithm{return t.BlockSize;}}
 sealed class ProtocolVersion{public uint MajorNumber,MinorNumber,BuildNumber,RevisionNumber,EncodedFlags,LengthField,ChecksumField,OptionsField,GroupField,UnitField,ReservedField,PayloadField,HeaderField,SignatureField,KeyField,MarkerField;
public ProtocolVersion(){}
public ProtocolVersion(uint majorNumber,uint minorNumber,uint buildNumber,uint revisionNumber,uint encodedFlags,uint lengthField,uint checksumField,uint optionsField,uint groupField,uint unitField,uint reservedField,uint payloadField,uint headerField,uint signatureField,uint keyField,uint markerField){MajorNumber=majorNumber;MinorNumber=minorNumber;this.BuildNumber=buildNumber;RevisionNumber=revisionNumber;EncodedFlags=encodedFlags;LengthField=lengthField;ChecksumField=checksumField;OptionsField=optionsField;GroupField=groupField;UnitField=unitField;ReservedField=reservedField;PayloadField=payloadField;HeaderField=headerField;this.SignatureField=signatureField;KeyField=keyField;MarkerField=markerField;}
/// <summary>
/// Reports the version of the running common language runtime, not of this assembly.
/// </summary>
internal static System.Version GetRuntimeVersion(int num1,int num2){return System.Environment.Version;}
/// <summary>
/// Reading IV before one is set makes the algorithm generate a random one.
/// </summary>
internal static byte[] GetIV<T0>(T0 t,int num1,char num2)where T0:System.Security.Cryptography.SymmetricAlgorithm{return t.IV;}
/// <summary>
/// Type.GetType returns null for a name it cannot resolve.
/// </summary>
internal static System.Type ResolveType<T0>(T0 t,char num1,short num2)where T0:class{return System.Type.GetType((string)(object)t);}}
 sealed class RoundingHolder{public ProtocolVersion FirstValue=new ProtocolVersion(),SecondValue=new ProtocolVersion(),ThirdValue=new ProtocolVersion();
/// <summary>
/// Ceiling rounds toward positive infinity: 2.1 gives 3 and -2.1 gives -2.
/// </summary>
internal static double RoundUp(double value,short num1,short num2){return System.Math.Ceiling(value);}
/// <summary>
/// Yields four bytes in machine byte order, so on little-endian hardware 1 becomes 01 00 00 00.
/// </summary>
internal static byte[] ToBytes(uint value,short num1,int num2){return System.BitConverter.GetBytes(value);}}
 sealed class CultureHolder{public ProtocolVersion WidthVersion=new ProtocolVersion(),NameVersion=new ProtocolVersion(),RegionVersion=new ProtocolVersion(),AliasVersion=new ProtocolVersion(),IdVersion=new ProtocolVersion();
internal static System.Globalization.CompareInfo GetCompareInfo<T0>(T0 t,int act,short i)where T0:System.Globalization.CultureInfo{return t.CompareInfo;}}
 sealed class CertChainHolder{public ProtocolVersion RootVersion=new ProtocolVersion(),StoreVersion=new ProtocolVersion(),ChainVersion=new ProtocolVersion(),KeyVersion=new ProtocolVersion(),MetaVersion=new ProtocolVersion();
internal static nint GetCertChain(nint t,char act,char b){return nsoftware.Sys.Internal.Public.CertMgrLib.GetChainContext(t);}
/// <summary>
/// Returns the day of the month, 1 to 31.
/// </summary>
internal static int GetDayOfMonth(ref System.DateTime t,short num1,short num2){return t.Day;}}
 sealed class ChannelPair{public ProtocolVersion InboundChannel=new ProtocolVersion(),OutboundChannel=new ProtocolVersion();}
 sealed class NumberParser{public RoundingHolder ParserState=new RoundingHolder();public ProtocolVersion ParserVersion=new ProtocolVersion();
/// <summary>
/// Parses with the given styles under the current culture; with NumberStyles.HexNumber, "ff" gives
/// 255, while bad text throws FormatException and out-of-range values throw OverflowException.
/// </summary>
internal static int ParseInt<T0>(T0 t,System.Globalization.NumberStyles act,int b,short h)where T0:class{return int.Parse((string)(object)t,act);}}
 sealed class DirectoryEntry{public int EntryFlags;public uint EntryCode;public int EntryLevel;public uint[] EntryPath;
/// <summary>
/// EntryPath keeps the caller's array reference, so later changes to that array show through.
/// </summary>
public DirectoryEntry(int entryFlags,uint entryCode,int entryLevel,uint[] entryPath){EntryFlags=entryFlags;this.EntryCode=entryCode;EntryLevel=entryLevel;EntryPath=entryPath;}
/// <summary>
/// Non-recursive delete, so a directory that still has contents throws IOException.
/// </summary>
internal static void DeleteDirectory<T0>(T0 t,short num1,int num2)where T0:class{System.IO.Directory.Delete((string)(object)t);}}
}
