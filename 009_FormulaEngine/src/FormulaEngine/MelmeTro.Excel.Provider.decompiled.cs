using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.Common;
using System.Runtime.InteropServices;
using MelmeTro;
using nsoftware.Sys.Internal.Public;

namespace FormulaEngine
{
	internal interface ICertificateHandler
	{
		void HandleCertificate(FeedContext context);
	}
	internal interface IKeyExporter
	{
		void ExportKey(ObjectList3 keys);
	}
	internal interface FileFilter2
	{
		bool ValidateKey(FileEntry2 entry, string key);
	}
	/// <summary>
	/// The collector neither tracks nor moves what the pointer fields refer to, so that memory must
	/// stay valid for as long as the structure is read.
	/// </summary>
	internal struct NativeBufferInfo
	{
		public int Count;

		public unsafe sbyte* BytePointer;

		public unsafe char* CharPointer;

		public int Capacity;

		public int Offset;

		public CRYPT_BLOB Blob;
	}
	internal struct UserNameAttribute
	{
		public IntPtr Handle;
	}
	internal struct CertificateStoreInfo
	{
		public uint Flags;

		public uint Reserved;

		public unsafe CERT_CONTEXT** CertificateContexts;

		public unsafe void* Context;

		public uint Count;

		public unsafe void** ExtraData;

		public uint Options;

		public unsafe uint* Lengths;

		public int Index;

		public int Total;

		public int Limit;

		public uint Status;

		public uint Mask;

		public uint Version;
	}
	internal struct NamedValueList
	{
		public uint Count;

		public StringArrayInfo Values;
	}
	internal struct NativeStringSet
	{
		public unsafe char* Name;

		public int NameLength;

		public unsafe char* Value;

		public int ValueLength;

		public unsafe char* Description;

		public int DescriptionLength;

		public int Flags;
	}
	internal struct NativeWideInfo
	{
		public int Kind;

		public uint Size;

		public uint Options;

		public unsafe char* Text;
	}
	internal struct StringArrayInfo
	{
		public uint Count;

		public unsafe sbyte** Strings;
	}
	/// <summary>
	/// Each LPWStr field crosses as a pointer to a null-terminated UTF-16 string; a null string
	/// crosses as a null pointer.
	/// </summary>
	internal struct DomainControllerInfo
	{
		[MarshalAs(UnmanagedType.LPWStr)]
		public string Name;

		[MarshalAs(UnmanagedType.LPWStr)]
		public string Provider;

		public uint Flags;

		public Guid ProviderGuid;

		[MarshalAs(UnmanagedType.LPWStr)]
		public string Description;

		[MarshalAs(UnmanagedType.LPWStr)]
		public string Version;

		public uint Reserved;

		[MarshalAs(UnmanagedType.LPWStr)]
		public string Path;

		[MarshalAs(UnmanagedType.LPWStr)]
		public string Location;
	}
	/// <summary>
	/// Size = 512 makes Marshal.SizeOf, and any buffer allocated from it, 512 bytes even though the
	/// fields take under 60. The rest is padding after the last field.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Size = 512)]
	internal struct NativeStringBuffer
	{
		public unsafe char* Buffer;

		public unsafe char* BufferName;

		public uint Length;

		public uint MaxLength;

		public uint Flags;

		public unsafe void* Context;

		public uint Reserved;
	}
	internal struct NamedValueContainer
	{
		public int Count;

		public NamedValueList Entries;
	}
	internal struct CertificateChainInfo
	{
		public int Count;

		public CERT_TRUST_STATUS TrustStatus;

		public int Flags;

		public unsafe CertificateChainElement** Chains;
	}
	internal struct CertificateChainElement
	{
		public int Count;

		public CERT_TRUST_STATUS TrustStatus;

		public int Flags;

		public unsafe CertificateElement** Elements;

		public unsafe void* Context;
	}
	internal struct NameAttributes
	{
		public IntPtr First;

		public IntPtr Second;
	}
	internal struct CertificateElement
	{
		public int Index;

		public unsafe CERT_CONTEXT* Certificate;

		public CERT_TRUST_STATUS TrustStatus;

		public IntPtr Handle;

		public unsafe StringArrayInfo* UsageList;

		public unsafe StringArrayInfo* UsageOids;

		public unsafe char* Name;
	}
	internal struct NativeRecord
	{
		public int Kind;

		public int Length;

		public unsafe void* Data;
	}
	internal struct EncryptParams
	{
		internal int Size;

		internal int Flags;

		internal IntPtr Parameters;

		internal CRYPT_ALGORITHM_IDENTIFIER Algorithm;

		internal unsafe void* Data;

		internal int Offset;

		internal int Length;
	}
	internal sealed class CodeMaps
	{
		internal static Dictionary<string, int> ErrorCodes;

		internal static Dictionary<string, int> StatusCodes;

		internal static Dictionary<string, int> OptionCodes;
	}
	internal interface IStreamWriter
	{
		void SetEnabled(bool enabled);

		void WriteBuffer(byte[] buffer, int offset, int count);

		void SetTimeout(int timeout);

		void Flush();

		void Reset();

		void SetName(string name);

		bool TryOpen(string name);

		void Close();

		bool IsOpen();
	}
	internal interface IStreamController
	{
		void SetPriority(int priority);

		void SetAsync(bool async);

		void SetHandler(ZipEntry entry);

		void Start();

		void SetVerbose(bool verbose);

		void ProcessBuffer(byte[] buffer, int offset, int count);

		void SetRetryCount(int count);

		void Pause();

		void Resume();

		void SetLabel(string label);

		void SetStreamLimit(long limit);
	}
	internal struct DecryptParams
	{
		internal int Count;

		internal int Size;

		internal int Flags;

		internal unsafe void** Items;
	}
	internal interface IBlockStream
	{
		void WriteBlock(byte[] buffer, int offset, int count);

		byte[] ReadAll();

		long GetPosition();
	}
	internal struct KeyLengthParams
	{
		internal int Start;

		internal int Length;
	}
	internal interface ICacheConnection
	{
		void StoreRecord(string table, TableSchemaBuilder schema, bool overwrite);

		void SetRecordFlag(string table, bool flag);

		void AddItem(string table, ResultSchema item);

		void UpdateItem(string table, ResultSchema item);

		void SetRecordCode(int code, string message);
	}
	internal interface ChecksumBase
	{
		void WriteChunk(byte[] buffer, int offset, int count);

		byte[] ReadChunk();

		long GetChunkSize();
	}
	internal interface ITextWriter
	{
		void WriteBytes(byte[] data);

		void WriteText(string text);

		void WriteIndexedText(int index, string text);

		void WriteKey(string key);

		void WriteData(string data);
	}
	internal interface IIndexedSink
	{
		void SetNamedIndex(int index, string name);

		void SetIndex(int index);
	}
	internal interface CacheBase
	{
		void WriteEntry(string message, int level);
	}
	internal interface IResourceResolver
	{
		void SaveEntry(string name, string path, string value);

		ResolvedReference LookupEntry(string name, int index);
	}
	internal interface IWritablePart
	{
		void SetVersion(string version);
	}
	internal interface AssemblyTypes
	{
		AssemblyTypes OpenChild(string name);

		ResolvedReference FindEntry(string name, int index);
	}
	internal interface ISessionNavigator : AssemblyTypes
	{
		ExecutionOptions GetSession();
	}
	internal interface IIdentifierSink
	{
		void SetLabel(int id, string label);

		void SetId(int id);
	}
	internal interface Logger
	{
		void Log(string message);
	}
	internal interface IMessageWriter
	{
		void WriteBytes(byte[] data);

		void WriteText(string text);

		void WriteField(string name, string value, string type, bool required);

		void WriteLine(string line);

		void WriteCodedText(int code, string text);

		void WriteList(string name, string[] values);

		void WriteTag(string tag);

		void WriteComment(string comment);

		void WriteHeader(string header);

		void WriteNamedText(string name, string text);

		void WriteOption(string name, string value, string type, bool required);

		void WriteAttribute(string name, string value);
	}
	internal interface IPartBase
	{
		string GetText();
	}
	internal interface Criteria
	{
		bool Matches(object value);
	}
	internal interface HttpContextInfo
	{
		string GetIdentity();

		HttpRequestReader GetConfig();

		IMutableStore GetMutableStore();

		IValueStore GetValues();

		string GetToken();

		bool IsReady();

		bool CanUse(string name);

		string ResolveName(string name);
	}
	internal interface HttpRequestReader
	{
		bool IsEnabled();

		bool IsKeySet(string key);

		string GetHost();

		string[] GetHosts();

		string GetValueFor(string key);

		string GetUser();

		string[] GetKeys();

		string GetRelatedValue(string key);

		string GetPassword();

		string GetDomain();

		string GetPath();

		string GetSetting(string name);

		string[] GetNames();

		int GetPort();

		string GetProtocol();

		string GetDatabase();

		string GetAlias();

		string GetVersion();

		StreamWrapper3 GetSettings();

		string GetNamedValue(string name);

		string[] GetTags();

		string[] GetValues(string name);

		string GetLabel(string name);

		string GetPrefix(string name);

		string[] GetPatterns();

		string[] GetExcludes();

		string GetScheme();

		string GetRealm();

		void SetRealm(string realm);
	}
	internal interface IValueStore
	{
		string[] GetValueNames();

		string GetSingleValue(string name);

		void SetValue(string name, string value);
	}
	internal interface IMutableStore
	{
		void SetPair(string name, string value);

		void SetEntry(string name, string value);

		void Clear();

		void SetIndexedText(int index, string text);

		bool IsEmpty();

		void SetIndex(int index);

		int Count();

		void RemoveEntry(string name);

		void AddEntry(string name);

		void Rename(string name);

		void SetFlag(bool flag);

		string GetLabel();
	}
	internal interface IFileService : RSBFileService
	{
		void CopyFile(string source, string destination, string options);

		void MoveFile(string source, string destination);

		void DeleteFile(string path, string options);

		FileEntry[] ListFiles(string path, string pattern, string options);

		bool FileExists(string path, string options);

		string ReadFileText(string path, string encoding);

		string GetFileName(string path);

		void WriteFile(string path, string content, string encoding);
	}
	public interface ResultSchema
	{
		List<RSBItem> GetItems();

		object GetItemAt(int index);

		DataTable GetTable();
	}
	internal interface IFileWriter
	{
		void WriteFileBytes(byte[] data);

		void WriteFileName(string name);

		void WriteFileEntry(string name, string value, string type, bool overwrite);

		void RemoveFileEntry(string name);

		void SetFileCode(int code, string message);

		void SetFileNames(string name, string[] names);

		void FlushFile(string name);

		void OpenFile(string name);

		void CloseFile(string name);

		void RenameFile(string oldName, string newName);

		void CopyFileEntry(string name, string value, string type, bool overwrite);

		void LinkFile(string source, string target);
	}
	internal interface IFeedHost
	{
		void Dispatch(FeedContext context, AttributeItem item);
	}
	internal interface ElementHandlerBase
	{
		void ApplyState(FeedContext context);

		string GetStateName();
	}
	internal interface OperationSpec
	{
		void Connect(string connectionString);

		void Initialize(FeedContext context, bool reset);

		OperationInfo BuildEntry(FeedContext context);
	}
	internal interface IConditional
	{
		void Process(XmlNode node);
	}
	internal interface FeedWriterBase : IFeedHost
	{
		void OnConnecting(FeedContext context);

		void OnFailed(FeedContext context, RSBException error);

		void OnDisconnected(FeedContext context);
	}
	internal interface IExtendedArchiveWriter : IArchiveWriter
	{
		void WriteNames(int count, string[] names);
	}
	internal interface IBlockReader
	{
		void ReadBlock(byte[] buffer, int offset, int count);
	}
	internal interface IStreamLength
	{
		long GetLength();
	}
	internal interface IArchiveWriter
	{
		void WriteArchiveEntry(byte[] data, string name, long size, int mode);

		void SetEntryFlags(string[] names, bool[] flags);

		void WriteRange(string name, int start, int count, string label, bool[] flags);

		void SetMasks(int count, bool[] masks);

		void SetLimit(int limit);
	}
	internal interface IBlockChannel : IBlockReader
	{
		void AttachReader(IBlockReader reader);
	}
	/// <summary>
	/// Takes the ADO.NET row event arguments, so a handler sees the row, command and status of each
	/// update.
	/// </summary>
	internal delegate void RowUpdatedHandler(object sender, RowUpdatedEventArgs args);
	internal delegate void RowUpdatingHandler(object sender, RowUpdatingEventArgs args);
	internal interface SheetListener
	{
		void SetRange(int start, int end);

		void SetOffset(int offset);
	}
	internal struct ColumnDefinition2
	{
		public string Name;

		public string Caption;

		public string Expression;

		public int Ordinal;

		public Type DataType;

		public string DefaultValue;
	}
	internal abstract class SchemaReaderBase : DatabaseCache
	{
		/// <summary>
		/// Replaces any connection attached before; nothing is released here.
		/// </summary>
		protected internal void Attach(CacheConnection connection)
		{
			this.U = connection;
		}

		/// <summary>
		/// The base returns the reader's schema table unchanged and ignores query and parameters. A
		/// null from the reader therefore reaches the caller as is.
		/// </summary>
		internal virtual DataTable ReadSchemaTable(NameResolver query, IDataReader reader, ListWrapper<QueryParameter2> parameters)
		{
			DataTable schemaTable = reader.GetSchemaTable();
			return schemaTable;
		}
	}
}
namespace nsoftware.Sys.Internal.Public
{
	/// <summary>
	/// EditorBrowsable(Never) only hides the type from editor completion; it changes neither access
	/// nor marshalling.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	internal enum RASCONNSTATE
	{
		RASCS_OpenPort,

		RASCS_PortOpened,

		RASCS_ConnectDevice,

		RASCS_DeviceConnected,

		RASCS_AllDevicesConnected,

		RASCS_Authenticate,

		RASCS_AuthNotify,

		RASCS_AuthRetry,

		RASCS_AuthCallback,

		RASCS_AuthChangePassword,

		RASCS_AuthProject,

		RASCS_AuthLinkSpeed,

		RASCS_AuthAck,

		RASCS_ReAuthenticate,

		RASCS_Authenticated,

		RASCS_PrepareForCallback,

		RASCS_WaitForModemReset,

		RASCS_WaitForCallback,

		RASCS_Projected,

		RASCS_StartAuthentication,

		RASCS_CallbackComplete,

		RASCS_LogonNetwork,

		RASCS_SubEntryConnected,

		RASCS_SubEntryDisconnected,

		RASCS_Interactive = 4096,

		/// <summary>
		/// Takes 4097 by counting on from RASCS_Interactive. RASCS_PasswordExpired ends at 4099 and
		/// RASCS_Disconnected at 8193, so inserting a member shifts every later value.
		/// </summary>
		RASCS_RetryAuthentication,

		RASCS_CallbackSetByCaller,

		RASCS_PasswordExpired,

		RASCS_Connected = 8192,

		RASCS_Disconnected,

		/// <summary>
		/// RASCS_PAUSED repeats the value of RASCS_Interactive (4096) and RASCS_DONE that of
		/// RASCS_Connected (8192), so both mark where a range starts. 0 to 23 are steps in
		/// progress, 4096 to 4099 are paused states, and 8192 or 8193 end the dial.
		/// </summary>
		RASCS_PAUSED = 4096,

		RASCS_DONE = 8192
	}
	/// <summary>
	/// Bit flags marking which credential fields hold values; user name and password together give
	/// 3.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	internal enum RASCREDMASK
	{
		RASCM_UserName = 1,

		RASCM_Password = 2,

		RASCM_Domain = 4
	}
	[EditorBrowsable(EditorBrowsableState.Never)]
	internal struct RASIPADDR
	{
		public byte Octet1;

		public byte Octet2;

		public byte Octet3;

		public byte Octet4;
	}
	[EditorBrowsable(EditorBrowsableState.Never)]
	internal enum RASNOTIFICATION
	{
		RASCN_Connection = 1,

		RASCN_Disconnection,

		RASCN_BandwidthAdded = 4,

		RASCN_BandwidthRemoved = 8,

		/// <summary>
		/// 0xF is 1 | 2 | 4 | 8, so RASCN_All selects every notification above. RASCN_Disconnection
		/// takes 2 by counting on from 1.
		/// </summary>
		RASCN_All = 0xF
	}
	/// <summary>
	/// Bit flags: each member is a distinct power of two and they combine with |. For example,
	/// RDEOPT_PausedStates | RDEOPT_NoUser gives 0x202.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	internal enum RDEOptions
	{
		RDEOPT_UsePrefixSuffix = 1,

		RDEOPT_PausedStates = 2,

		RDEOPT_IgnoreModemSpeaker = 4,

		RDEOPT_SetModemSpeaker = 8,

		RDEOPT_IgnoreSoftwareCompression = 0x10,

		RDEOPT_SetSoftwareCompression = 0x20,

		RDEOPT_DisableConnectedUI = 0x40,

		RDEOPT_DisableReconnectUI = 0x80,

		RDEOPT_DisableReconnect = 0x100,

		RDEOPT_NoUser = 0x200,

		RDEOPT_PauseOnScript = 0x400,

		RDEOPT_Router = 0x800,

		RDEOPT_CustomDial = 0x1000,

		RDEOPT_UseCustomScripting = 0x2000
	}
	/// <summary>
	/// bitlen is the modulus size in bits, so 2048 means a 256-byte modulus. pubexp holds the
	/// public exponent as a plain integer, such as 65537.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	internal struct RSAPUBKEY
	{
		public int magic;

		public int bitlen;

		public int pubexp;
	}
	/// <summary>
	/// A delegate handed to native dialing code as a callback must stay referenced from managed
	/// code until the dial ends. Otherwise the collector can free it while native code still calls
	/// it.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	internal delegate void RasDialFunc(int unMsg, int rasconnstate, int dwError);
	/// <summary>
	/// dwSize must hold the size of this structure before it goes to native code. That is fifteen
	/// four-byte fields, so 60.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	internal struct RasStats
	{
		public int dwSize;

		public int dwBytesXmited;

		public int dwBytesRcved;

		public int dwFramesXmited;

		public int dwFramesRcved;

		public int dwCrcErr;

		public int dwTimeoutErr;

		public int dwAlignmentErr;

		public int dwHardwareOverrunErr;

		public int dwFramingErr;

		public int dwBufferOverrunErr;

		public int dwCompressionRatioIn;

		public int dwCompressionRatioOut;

		public int dwBps;

		public int dwConnectDuration;
	}
	/// <summary>
	/// The private fields satisfy modulus = prime1 * prime2, exponent1 = privateExponent mod
	/// (prime1 - 1), exponent2 = privateExponent mod (prime2 - 1), and coefficient = the inverse of
	/// prime2 mod prime1.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	internal struct RsaKey
	{
		public uint publicExponent;

		public byte[] modulus;

		public byte[] prime1;

		public byte[] prime2;

		public byte[] exponent1;

		public byte[] exponent2;

		public byte[] coefficient;

		public byte[] privateExponent;
	}
	[EditorBrowsable(EditorBrowsableState.Never)]
	internal struct SCHANNEL_ALERT_TOKEN
	{
		public uint dwTokenType;

		public uint dwAlertType;

		public uint dwAlertNumber;
	}
	/// <summary>
	/// The offsets count bytes from the start of this structure, and each length gives how many
	/// bytes lie at its offset.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	internal struct SEC_CHANNEL_BINDINGS
	{
		public uint dwInitiatorAddrType;

		public uint cbInitiatorLength;

		public uint dwInitiatorOffset;

		public uint dwAcceptorAddrType;

		public uint cbAcceptorLength;

		public uint dwAcceptorOffset;

		public uint cbApplicationDataLength;

		public uint dwApplicationDataOffset;
	}
	/// <summary>
	/// wMonth runs from 1 to 12 and wDayOfWeek from 0 to 6, starting at Sunday.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	internal struct SYSTEMTIME
	{
		public short wYear;

		public short wMonth;

		public short wDayOfWeek;

		public short wDay;

		public short wHour;

		public short wMinute;

		public short wSecond;

		public short wMilliseconds;
	}
	/// <summary>
	/// cbBuffer is the byte count at pvBuffer; BufferType tells the security package what those
	/// bytes hold.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	internal struct SecBuffer
	{
		public int cbBuffer;

		public uint BufferType;

		public unsafe byte* pvBuffer;
	}
	/// <summary>
	/// cBuffers gives how many SecBuffer entries pBuffers points to.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	internal struct SecBufferDesc
	{
		public uint ulVersion;

		public uint cBuffers;

		public unsafe SecBuffer* pBuffers;
	}
	[EditorBrowsable(EditorBrowsableState.Never)]
	internal struct SecPkgContext_Bindings
	{
		public uint BindingsLength;

		public unsafe SEC_CHANNEL_BINDINGS* Bindings;
	}
	[EditorBrowsable(EditorBrowsableState.Never)]
	internal struct SecPkgContext_ConnectionInfo
	{
		public uint dwProtocol;

		public ushort aiCipher;

		public uint dwCipherStrength;

		public ushort aiHash;

		public uint dwHashStrength;

		public ushort aiExch;

		public uint dwExchStrength;
	}
	/// <summary>
	/// A message of n bytes, with n at most cbMaximumMessage, needs cbHeader + n + cbTrailer bytes
	/// once sealed. With a header of 5, a trailer of 36 and 100 bytes of data, that is 141.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	internal struct SecPkgContext_StreamSizes
	{
		public int cbHeader;

		public int cbTrailer;

		public int cbMaximumMessage;

		public int cBuffers;

		public int cbBlockSize;
	}
	/// <summary>
	/// Address holds the IPv4 address in network byte order and RoundTripTime is in milliseconds.
	/// DataSize bytes of echoed data sit at Data.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	internal struct icmp_echo_reply
	{
		public int Address;

		public int Status;

		public int RoundTripTime;

		public short DataSize;

		public short Reserved;

		public IntPtr Data;

		public ip_option_information Options;
	}
	/// <summary>
	/// OptionsSize is the byte count at OptionsData.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	internal struct ip_option_information
	{
		public byte Ttl;

		public byte Tos;

		public byte Flags;

		public byte OptionsSize;

		public IntPtr OptionsData;
	}
	/// <summary>
	/// The string fields carry no MarshalAs, so inside a structure they marshal as ANSI string
	/// pointers. port is in network byte order, so port 80 reads as 20480 on a little-endian
	/// machine.
	/// </summary>
	[EditorBrowsable(EditorBrowsableState.Never)]
	internal struct servent
	{
		public string name;

		public int aliases;

		public short port;

		public string protocol;
	}
}
