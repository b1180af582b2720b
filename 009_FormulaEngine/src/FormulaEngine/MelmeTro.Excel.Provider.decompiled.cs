/*
 * Declares only data shapes and contracts, with no method bodies. These are structs whose fields
 * follow native memory layouts through raw pointers and marshalled strings, interfaces for
 * writers, readers, stores and file services, two delegates for data-adapter row events, and one
 * holder of static lookup tables. Since nothing here runs, rules such as who allocates and frees
 * the memory behind a pointer, or which call comes first, are kept by the code that uses these
 * types. Struct fields lie in memory in declaration order, so reordering or inserting one changes
 * what native code reads.
 */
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
	/// <summary>
	/// The ObjectList3 is passed in as an argument, so the implementer works against a list the
	/// caller supplies instead of returning a new one.
	/// </summary>
	internal interface IKeyExporter
	{
		void ExportKey(ObjectList3 keys);
	}
	internal struct NativeBufferInfo
	{
		public int Count;

		/// <summary>
		/// Pointer fields make the struct usable only in unsafe code. Copying the struct copies the
		/// address, not the memory, so every copy points at the same native bytes. The struct has
		/// no finalizer or Dispose, so it frees nothing.
		/// </summary>
		public unsafe sbyte* BytePointer;

		public unsafe char* CharPointer;

		public int Capacity;

		public int Offset;

		/// <summary>
		/// Blob is embedded by value, so its fields sit inside this struct's layout, after Offset.
		/// </summary>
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

		/// <summary>
		/// This is a pointer to an array of CERT_CONTEXT pointers. Nothing in the struct records
		/// that array's length, so code walking it must take the bound from elsewhere.
		/// </summary>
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
	/// <summary>
	/// Strings points to an array of sbyte pointers, each addressing a byte string. The struct does
	/// not check its own Count against that array.
	/// </summary>
	internal struct StringArrayInfo
	{
		public uint Count;

		public unsafe sbyte** Strings;
	}
	internal struct DomainControllerInfo
	{
		/// <summary>
		/// LPWStr makes the marshaller pass each string as a pointer to a null-terminated UTF-16
		/// string and turn it back into a managed string. Because of this the struct is not
		/// blittable and is converted rather than pinned when it crosses to native code.
		/// </summary>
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
	/// Size = 512 makes every instance 512 bytes even though its fields need far less. The bytes
	/// after Reserved are part of each instance and each copy.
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

		/// <summary>
		/// Chains gives three levels of indirection: an array of chain pointers, each chain's
		/// Elements array, then each element's Certificate pointer.
		/// </summary>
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
	/// <summary>
	/// Parameters is an IntPtr, which can be read without unsafe code. Data is a void* and needs an
	/// unsafe context, though both hold raw addresses.
	/// </summary>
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
	/// <summary>
	/// The class is sealed and has only static fields, so one set of tables is shared by all code
	/// that reads CodeMaps.
	/// </summary>
	internal sealed class CodeMaps
	{
		/// <summary>
		/// No initializer is given here, so each dictionary is null until something assigns it.
		/// Indexing one before that throws NullReferenceException.
		/// </summary>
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

		/// <summary>
		/// TryOpen reports its outcome as a bool, which callers need to check.
		/// </summary>
		bool TryOpen(string name);

		void Close();

		bool IsOpen();
	}
	internal struct DecryptParams
	{
		internal int Count;

		internal int Size;

		internal int Flags;

		internal unsafe void** Items;
	}
	/// <summary>
	/// IBlockStream and ChecksumBase have the same member shapes under different names. One class
	/// can implement both without member clashes.
	/// </summary>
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
		void LoadXml(string xml);
	}
	/// <summary>
	/// OpenChild returns the same interface type, so lookups can go down one level at a time, each
	/// level offering FindEntry again.
	/// </summary>
	internal interface AssemblyTypes
	{
		AssemblyTypes OpenChild(string name);

		ResolvedReference FindEntry(string name, int index);
	}
	/// <summary>
	/// ISessionNavigator adds GetSession, and any instance can be passed wherever AssemblyTypes is
	/// expected.
	/// </summary>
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
		string ToXml();
	}
	internal interface Criteria
	{
		bool Matches(object value);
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
	/// <summary>
	/// Implementers must also supply every member of RSBFileService, in addition to these.
	/// </summary>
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
	/// <summary>
	/// This is the only public type here, so RSBItem must be at least as accessible or the compiler
	/// rejects the GetItems signature. GetItemAt returns object, so callers must cast the result.
	/// </summary>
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
	/// <summary>
	/// IArchiveWriter is declared further down. Within a namespace, declaration order does not
	/// matter in C#.
	/// </summary>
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
	/// <summary>
	/// A channel takes another IBlockReader through AttachReader, and that reader may itself be a
	/// channel, since the interface inherits ReadBlock.
	/// </summary>
	internal interface IBlockChannel : IBlockReader
	{
		void AttachReader(IBlockReader reader);
	}
	/// <summary>
	/// The parameter types come from System.Data.Common row events. As separate delegate types,
	/// these do not convert implicitly to the framework's own handler delegates.
	/// </summary>
	internal delegate void RowUpdatedHandler(object sender, RowUpdatedEventArgs args);
	internal delegate void RowUpdatingHandler(object sender, RowUpdatingEventArgs args);
	internal interface SheetListener
	{
		void MarkChanged(int row, int column);

		void OnRowRead(int rowNumber);
	}
	/// <summary>
	/// The fields are managed references (strings and a Type) with no marshalling attributes.
	/// Copying the struct copies the references, and a default instance has all of them null and
	/// Ordinal zero.
	/// </summary>
	internal struct ColumnDefinition2
	{
		public string Name;

		public string Caption;

		public string Expression;

		public int Ordinal;

		public Type DataType;

		public string DefaultValue;
	}
}
