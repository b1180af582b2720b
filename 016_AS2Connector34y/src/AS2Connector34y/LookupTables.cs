#pragma warning disable
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace AS2Connector34y
{
	/// <summary>
	/// Groups two static lookup dictionaries with a nested box type and defines no methods of its
	/// own.
	/// </summary>
	internal sealed class LookupTables
	{
		/// <summary>
		/// No initializer is given, so this dictionary is null until something assigns it; being
		/// static, the one instance is then seen by all code in the process.
		/// </summary>
		internal static Dictionary<string, int> ForwardMap;

		/// <summary>
		/// Same lifetime as ForwardMap: null until assigned and shared by every caller once set.
		/// </summary>
		internal static Dictionary<string, int> ReverseMap;

		/// <summary>
		/// A reference wrapper for a long, so several holders can share and update one value
		/// through the same object; a plain long field or local would be copied on assignment
		/// instead.
		/// </summary>
		internal sealed class LongBox
		{
			internal long Value;

			internal LongBox() {
			}
		}
	}
	/// <summary>
	/// Two native-sized pointers side by side; with the default sequential layout the struct is 8
	/// bytes in a 32-bit process and 16 bytes in a 64-bit one.
	/// </summary>
	internal struct IntPtrPair
	{
		public IntPtr First;
		public IntPtr Second;
	}
	/// <summary>
	/// Field order defines the unmanaged layout when this struct is marshaled. It holds six
	/// strings, each passed as a pointer to a null-terminated UTF-16 string, two 32-bit unsigned
	/// values and an inline 16-byte Guid.
	/// </summary>
	internal struct NativeFileInfo
	{
		/// <summary>
		/// LPWStr makes the marshaler hand native code a UTF-16 copy of the string; a null string
		/// goes across as a null pointer.
		/// </summary>
		[MarshalAs(UnmanagedType.LPWStr)]
		public string DisplayName;
		[MarshalAs(UnmanagedType.LPWStr)]
		public string Description;
		public uint Flags;
		public Guid ClassId;
		[MarshalAs(UnmanagedType.LPWStr)]
		public string Manufacturer;
		[MarshalAs(UnmanagedType.LPWStr)]
		public string Version;
		public uint Size;
		[MarshalAs(UnmanagedType.LPWStr)]
		public string Author;
		[MarshalAs(UnmanagedType.LPWStr)]
		public string Category;
	}
	/// <summary>
	/// Holds one native handle by value; copying the struct copies the handle value, and nothing in
	/// the struct closes it.
	/// </summary>
	internal struct NativeHandleHolder
	{
		public IntPtr Handle;
	}
	/// <summary>
	/// Raw char pointers plus int counters describing a character buffer. The struct can only be
	/// used in an unsafe context. The pointers stay valid only while their target is unmanaged or
	/// pinned, because the garbage collector may move managed arrays.
	/// </summary>
	internal struct CharPointerBuffer
	{
		public unsafe char* BufferStart;
		public int BufferLength;
		public unsafe char* CursorPointer;
		public int Capacity;
		public unsafe char* LimitPointer;
		public int Remaining;
		public int Position;
	}

	/// <summary>
	/// Size = 512 makes the struct occupy 512 bytes for marshaling and for sizeof, more than its
	/// seven fields need; a new instance is all zeros, including that padding.
	/// </summary>
	[StructLayout (LayoutKind.Sequential, Size = 512)]
	internal struct NativeBuffer
	{
		/// <summary>
		/// Head and Tail have the same pinning requirement as the pointers in CharPointerBuffer;
		/// the struct does not record which memory they belong to.
		/// </summary>
		public unsafe char* Head;
		public unsafe char* Tail;
		public uint StateFlags;
		public uint Reserved;
		public uint Mode;
		/// <summary>
		/// An untyped pointer; what it points to is decided entirely by whoever fills it in.
		/// </summary>
		public unsafe void* Context;
		public uint Offset;
	}
	/// <summary>
	/// Extended by IExtendedSink and IMetadataSink, so an implementer of either must also provide
	/// both methods declared here.
	/// </summary>
	public interface IStreamSink
	{
		void WriteText(String text);
		void WriteFlaggedBytes(Byte[] data, String name, String type, String encoding, Boolean[] flags);
	}
	public interface IDataSink
	{
		void WriteBlock(Byte[] data, String name, String type, String encoding, Int32 offset, Int32 count);
		void WriteFlaggedBlock(Byte[] data, String name, String type, String encoding, Boolean flag);
		void WriteNamedRecord(String name, Int32 index, String value, Int32 length);
		void WriteIndexedText(Int32 index, String text);
		void WriteLabel(String label);
	}

	/// <summary>
	/// OnError(Int32, String) has the same signature here as in ITransferWriter and IRawWriter, so
	/// one public method on a class can satisfy all three interfaces.
	/// </summary>
	public interface IRecordWriter
	{
		void SetIndexedText(Int32 index, String text);
		void WriteTriple(String name, Int32 index, String value);
		void SetNumberedText(Int32 number, String text);
		void Flush(Int32 code);
		void OnError(Int32 code, String message);
		void WritePair(String name, String value);
		void WriteFlags(String name, Boolean[] flags);
		void WriteDetails(String first, String second, String third, String fourth, String fifth, Boolean flag);
		void WriteRow(String name, Int32 index, String value);
		void ClearRows(Int32 count);
		void AppendBlock(Int32 index, Int64 position, Int32 length, Byte[] data);
	}
	/// <summary>
	/// Internal and tied to the internal IBufferStream, so it can only be implemented inside this
	/// assembly.
	/// </summary>
	internal interface IStreamHandler
	{
		Boolean IsReady2();
		Int32 ReadChunk(Byte[] buffer, Int32 offset, Int32 count);
		void WriteChunk(Byte[] buffer, Int32 offset, Int32 count);
		void WriteFramedChunk(Byte[] buffer, Int32 offset, Int32 count, Int32 frame);
		Object GetState();
		Object GetContext();
		void SetBufferStream(IBufferStream stream);
		void SetName(String name);
		void SetLabel(String label);
		void SetEnabled(Boolean enabled);
		void SetHandler(Certificate certificate);
		void SetTag(Object tag);
		void SetLimit(Int32 limit);
		void SetFilter(ResponseCache cache);
		void SetVerbose(Boolean verbose);
		void SetCompressed(Boolean compressed);
		void SetSink(IStreamSink sink);
		void Reset();
		void SetStrict(Boolean strict);
	}
	public interface IByteWriter
	{
		void WriteSegment(Byte[] buffer, Int32 offset, Int32 count);
		void WriteFrame(Byte[] buffer, Int32 offset, Int32 count);
		void WriteTail(Byte[] buffer, Int32 offset, Int32 count);
		void WriteHeader(Byte[] buffer, Int32 offset, Int32 count);
		void WriteName(String name);
	}
	/// <summary>
	/// Returns an Int64, so it can report lengths beyond Int32.MaxValue even though the chunk
	/// methods in this file take Int32 offsets and counts.
	/// </summary>
	internal interface ILengthProvider
	{
		Int64 GetLength();
	}
	public interface IMessageSink
	{
		void SendBytes(Byte[] data);
		void SendText(String text);
		void SendHeader(String name, String value, String parameter, Boolean flag);
		void SendLine(String line);
		void SendNumbered(Int32 number, String text);
		void SendList(String name, String[] values);
		void SendKey(String key);
		void SendValue(String value);
		void SendMarker(String marker);
		void SendPair(String name, String value);
		void SendRecord(String name, String value, String parameter, Boolean flag);
		void SendEntry(String name, String value);
	}
	internal interface IPolicyChecker
	{
		Boolean
			IsAllowed(ManagedFile file, String name);
	}
	/// <summary>
	/// An implementer must supply the eight notification methods declared here plus the two
	/// inherited from IStreamSink.
	/// </summary>
	public interface IExtendedSink: IStreamSink
	{
		void NotifyIndexed(Int32 index, String text);
		void NotifyNumbered(Int32 number, String text);
		void NotifyCount(Int32 count);
		void NotifyLabel(Int32 index, String label);
		void NotifyPair(String name, String value);
		void NotifyDetails(String first, String second, String third, String fourth, String fifth, Boolean flag);
		void NotifyStatus(Int32 status);
		void NotifyBlock(Int32 index, Int64 position, Int32 length, Byte[] data);
	}
	public interface IAuditWriter
	{
		void AuditIndexed(Int32 index, String text);
		/// <summary>
		/// Same parameter list as IReportWriter.ReportRecord and IFormatWriter.WriteFormatted, so
		/// an adapter can pass the arguments through to either unchanged.
		/// </summary>
		void AuditRecord(Int32 code, String name, Int32 index, String first, String second, String third, String fourth, Int32 flags);
		void AuditPair(String name, String value);
		void AuditTriple(String first, String second, String third);
		void AuditNote(String first, String second, String third);
		void AuditQuad(String first, String second, String third, String fourth);
		void AuditMessage(String message);
		void AuditFlush();
		void AuditEvent(String source, String name, Int32 code, String message);
		void AuditAlert(String source, String name, Int32 code, String message);
		void AuditWarning(String first, String second, String third);
		void AuditTrace(String first, String second, String third, String fourth);
	}
	public interface IOptionSetter
	{
		void OptionIndexed(Int32 index, String value);
		void OptionPair(String name, String value);
		void OptionValue(String name, String value);
		void OptionList(String name, String[] values);
	}
	/// <summary>
	/// An implementer must supply the six metadata methods declared here plus the two inherited
	/// from IStreamSink.
	/// </summary>
	public interface IMetadataSink: IStreamSink
	{
		void MetadataRecord(String name, String value, Boolean[] flags);
		void MetadataIndexed(Int32 index, String value);
		void MetadataTriple(String first, String second, String third);
		void MetadataPair(String name, String value);
		void MetadataText(String name, String value);
		void MetadataLabel(String name, String value);
	}
	public interface IReportWriter
	{
		void ReportIndexed(Int32 index, String text);
		void ReportRecord(Int32 code, String name, Int32 index, String first, String second, String third, String fourth, Int32 flags);
		void ReportPair(String name, String value);
		void ReportTriple(String first, String second, String third);
		void ReportNote(String first, String second, String third);
		void ReportDetail(String first, String second, String third, String fourth);
		void ReportHeader(String header);
		void ReportFlush();
		void ReportIndexedTriple(String first, String second, Int32 index, String third);
		void ReportIndexedNote(String first, String second, Int32 index, String third);
		void ReportLine(String first, String second, String third);
		void ReportLineDetail(String first, String second, String third, String fourth);
	}
	public interface ITransferWriter
	{
		void TransferBytes(Byte[] data);
		void TransferText(String text);
		void TransferRecord(String name, String value, String parameter, Boolean flag);
		void TransferLabel(String label);
		void OnError(Int32 code, String message);
		void TransferList(String name, String[] values);
		void TransferName(String name);
		void TransferValue(String value);
		void TransferTag(String tag);
		void TransferPair(String name, String value);
		void TransferFlagged(String name, String value, String parameter, Boolean flag);
		void TransferKey(String key, String value);
	}
	internal interface ISegmentWriter
	{
		void AddSegment(EdiSegment segment);
		void RemoveSegment(EdiSegment segment);
		void ReplaceSegment(EdiSegment segment);
		void MergeSegment(EdiSegment segment);
		void SplitSegment(EdiSegment segment);
		void InsertSegment(EdiSegment segment);
		void NameSegment(String name);
		void ClearSegments();
		void ApplySegment(EdiSegment segment);
		void LabelSegment(String label);
		void ResetSegment(EdiSegment segment);
		void LinkSegment(EdifactSyntaxBase syntax, String name);
	}
	public interface IChunkReader
	{
		void ReadBlock(String name, Byte[] buffer, Int32 offset, Int32 count);
		Boolean HasMore();
	}
	internal interface IFormatWriter
	{
		void WriteFormatted(Int32 code, String name, Int32 index, String first, String second, String third, String fourth, Int32 flags);
	}
	public interface IRawWriter
	{
		void OnError(Int32 code, String message);
		void WriteDetailed(Int32 code, String name, Int32 index, String first, String second, String third, Int32 flags);
		void WriteRawBytes(Byte[] data);
	}
	/// <summary>
	/// Internal; IStreamHandler.SetBufferStream is the member in this file that hands a handler one
	/// of these.
	/// </summary>
	internal interface IBufferStream
	{
		Int32 ReadBytes(Byte[] buffer, Int32 offset, Int32 count);
		void WriteRegion(Byte[] buffer, Int32 offset, Int32 count, Int32 start, Int32 length);
		void WriteAll(Byte[] data);
		void SetRecord(ConnectorException2 error);
		void Finish();
		void SetBool(Boolean value);
		void Close();
	}
	public interface IFileSink
	{
		void WriteIndexedLine(Int32 index, String text);
		void WriteTriple2(String name, Int32 index, String value);
		void WriteBytesFlag(Byte[] data, Boolean flag);
		void WriteIndexedLabel(Int32 index, String label);
		void WriteNamedLine(Int32 index, String text);
		void CloseOutput();
	}
}
