/*
 * Builds and parses binary packets in one growable byte array. Writes append at a shared Offset
 * cursor, and reads consume from that same cursor, checked against Length. The integer byte layout
 * comes from the Codec object that CreateCodec returns, and ExtendedPacketBuffer overrides
 * CreateCodec to swap in a different accessor. Strings go out either as a 4-byte length followed
 * by the bytes, or as bytes ended by a zero. A few static helpers forward their arguments to
 * single framework calls.
 */
using MelmeTro;
using MelmeTro.SftpconnectorOps;
using System;
using System.Net;
using System.Web.Services;
using nsoftware.Sys;
using nsoftware.Async;
using nsoftware.Sys.Internal.Public;
using nsoftware.Async.SFtp;
using nsoftware.Sys.Spe;
using nsoftware.Sys.Spe.Internal;
using nsoftware.Sys.Spe.Public;
namespace SFTPConnector10U {
/// <summary>
/// Buffer can be longer than Length. Only the first Length bytes are content, and Offset marks
/// where the next write or read takes place.
/// </summary>
internal class PacketBuffer {
	protected internal byte[] Buffer = SftpConnectionBase.EmptyBytes;
	protected internal int Length = 0;
	protected internal FileStreamBase Codec = null;
	protected internal int Offset = 0;
	internal PacketBuffer() {
		Codec = CreateCodec();
	}
	internal PacketBuffer(byte[] data, int start, int count) : this() {
		SetSegment(data, start, count);
	}
	internal PacketBuffer(byte[] data) : this(data, 0, data.Length) {}
	/// <summary>
	/// The array is preallocated, but Length is reset to 0, so the buffer starts empty and fills
	/// from index 0 without reallocating until the capacity is passed.
	/// </summary>
	internal PacketBuffer(int capacity) : this(new byte[capacity]) {
		Length = 0;
	}
	/// <summary>
	/// The parameterless constructor calls this, so an override runs before any derived constructor
	/// body has executed.
	/// </summary>
	protected internal virtual FileStreamBase CreateCodec() {
		return new FileAccessor() as FileStreamBase;
	}
	public void SetBuffer(byte[] data) {
		Buffer = data;
		Length = data.Length;
	}
	/// <summary>
	/// When the range covers the whole array, the array is referenced as is; any narrower range
	/// goes through PemCodec.Slice first.
	/// </summary>
	public void SetSegment(byte[] data, int start, int count) {
		if (start == 0 && count == data.Length) {
			SetBuffer(data);
		}
		else {
			SetBuffer(PemCodec.Slice(data, start, count));
		}
	}
	public byte ReadByteAt(int index) {
		return Buffer[index];
	}
	/// <summary>
	/// These positional accessors take an explicit index and never move Offset, change Length or
	/// grow Buffer.
	/// </summary>
	public void WriteUInt16At(int index, long value) {
		Codec.Write(value, Buffer, index, 2);
	}
	public int ReadInt16At(int index) {
		// The short cast sign-extends, so the bytes FF FF come back as -1 rather than 65535.
		return (short)Codec.Read(Buffer, index, 2);
	}
	public void WriteUInt32At(int index, long value) {
		Codec.Write(value, Buffer, index, 4);
	}
	public void WriteUInt24At(int index, int value) {
		Codec.Write(value, Buffer, index, 3);
	}
	public int ReadUInt24At(int index) {
		return (int)Codec.Read(Buffer, index, 3);
	}
	public byte[] CopyRange(int start, int count) {
		return PemCodec.Slice(Buffer, start, count) as byte[];
	}
	public virtual int GetLength() {
		return Length;
	}
	public virtual void CopyTo(int start, int count, byte[] target, int targetStart) {
		// The bound passed here is the number of bytes left after start; the next line passes the
		// room left in target after targetStart.
		count = Util.GetMinimum(Length - start, count, 758, 'ʶ');
		count = Util.GetMinimum(target.Length - targetStart, count, 141, 'Í');
		NetworkHelpers.CopyArray(Buffer, start, target, targetStart, count);
	}
	public int GetOffset() {
		return Offset;
	}
	public void ResetOffset() {
		Offset = 0;
	}
	/// <summary>
	/// When Length fills the array, the live Buffer itself is returned, so changes made by the
	/// caller show up in this packet.
	/// </summary>
	public virtual byte[] ToArray() {
		if (Length == Buffer.Length) {
			return Buffer;
		}
		return PemCodec.Slice(Buffer, 0, Length) as byte[];
	}
	public byte[] GetRawBuffer() {
		return Buffer as byte[];
	}
	public byte[] CopyFrom(int start) {
		return PemCodec.Slice(Buffer, start, Length - start) as byte[];
	}
	/// <summary>
	/// The array grows to exactly Offset + count. For example, with Buffer.Length 10, Offset 8 and
	/// count 5, missing is 3 and the new array holds 13 bytes. Only the first Offset bytes are
	/// copied because the write that follows fills the rest.
	/// </summary>
	protected internal void EnsureCapacity(int count) {
		int missing = Offset + count - Buffer.Length;
		if (missing > 0) {
			var grown = new byte[Buffer.Length + missing];
			NetworkHelpers.CopyArray(Buffer, 0, grown as byte[], 0, Offset);
			Buffer = (byte[]) grown as byte[];
		}
	}
	public void WriteAll(byte[] data) {
		AppendRange(data, 0, data.Length);
	}
	public void AppendRange(byte[] data, int start, int count) {
		EnsureCapacity(count);
		NetworkHelpers.CopyArray(data, start, Buffer, Offset, count);
		Offset += count;
		Length += count;
	}
	/// <summary>
	/// The encoded text is cut at its first zero byte so that the single terminator appended after
	/// it is unambiguous; "ab" becomes 61 62 00.
	/// </summary>
	public void WriteCString(string text) {
		var bytes = PemCodec.EncodeUtf8(text);
		int count = 0;
		while (count < bytes.Length && (bytes as byte[])[count] != 0) {
			count++;
		}
		AppendRange(bytes as byte[], 0, count);
		AppendByteInt(0);
	}
	public void WriteBool(bool value) {
		AppendByte((byte)(value ? 1 : 0));
	}
	public void AppendByteInt(int value) {
		AppendByte((byte)value);
	}
	public void AppendByte(byte value) {
		EnsureCapacity(1);
		Buffer[Offset++] = value;
		Length++;
	}
	public void WriteUInt16(int value) {
		WriteNumber(value, 2);
	}
	public void WriteInt16(short value) {
		WriteNumber(value, 2);
	}
	public void WriteUInt24(int value) {
		WriteNumber(value, 3);
	}
	public void WriteUInt32(int value) {
		WriteNumber(value, 4);
	}
	public void WriteUInt32Value(long value) {
		WriteNumber(value, 4);
	}
	public void WriteUInt64(long value) {
		WriteNumber(value, 8);
	}
	/// <summary>
	/// Both Offset and Length advance by size, so reads and writes share one cursor.
	/// </summary>
	private void WriteNumber(long value, int size) {
		EnsureCapacity(size);
		Codec.Write(value, Buffer, Offset, size);
		Offset += size;
		Length += size;
	}
	public void WriteEncoded(string text, string encoding) {
		WriteBuffer(PemCodec.EncodeText(text, encoding));
	}
	public void WriteString(string text) {
		WriteBuffer(PemCodec.EncodeUtf8(text));
	}
	public virtual void WriteBuffer(byte[] data) {
		WriteStringBytes(data, 0, data.Length);
	}
	/// <summary>
	/// Room for the 4-byte prefix and the payload is reserved before either is written. For
	/// example, a 3-byte payload adds 7 bytes in total.
	/// </summary>
	public void WriteStringBytes(byte[] data, int start, int count) {
		EnsureCapacity(count + 4);
		WriteUInt32(count);
		AppendRange(data, start, count);
	}
	public void WriteZeros(int count) {
		EnsureCapacity(count);
		CryptoHelper.J(Buffer, Offset, count);
		Offset += count;
		Length += count;
	}
	/// <summary>
	/// Throws when fewer than count bytes lie between Offset and Length. Callers rely on this to
	/// leave Offset unchanged when a packet is short.
	/// </summary>
	protected internal void EnsureReadable(int count) {
		if (Offset + count > Length) {
			throw new SftpException2(0, "Packet too short.");
		}
	}
	/// <summary>
	/// Unlike ReadBytes, this does no EnsureReadable check. It returns the possibly reduced count
	/// it actually copied and advances Offset by that amount.
	/// </summary>
	public int ReadBytesInto(byte[] target, int start, int count) {
		count = Util.GetMinimum(Length - Offset, count, 799, '͟');
		NetworkHelpers.CopyArray(Buffer, Offset, target, start, count);
		Offset += count;
		return count;
	}
	public byte[] ReadBytes(int count) {
		EnsureReadable(count);
		var result = new byte[count];
		this.ReadBytesInto((byte[]) result as byte[], 0, count);
		return (byte[]) result as byte[];
	}
	/// <summary>
	/// The scan starts at Offset. The returned text excludes the zero, and Offset ends just past
	/// it.
	/// </summary>
	public string ReadCString() {
		int end = 0;
		for (end = Offset; end < Length && Buffer[end] != 0; end++) {}
		if (end >= Length) {
			throw new SftpException2(0, "Could not find null terminator for string.");
		}
		string text = (string)(PemCodec.DecodeWithDefaultEncoding(Buffer, Offset, end - Offset) as IComparable<string>);
		Offset = end + 1;
		return text;
	}
	public bool ReadBool() {
		return ReadByte() != 0;
	}
	public byte ReadByte() {
		EnsureReadable(1);
		return Buffer[Offset++];
	}
	/// <summary>
	/// Read a endian-translated long (unsigned) integer from the data buffer
	/// </summary>
	/// <param name="bytes">The number of bytes the long integer takes up</param>
	/// <returns>The long integer</returns>
	public long ReadUnsigned(int bytes) {
		// The bounds check comes first, so a short packet throws before Codec reads and before
		// Offset moves.
		EnsureReadable(bytes);
		long value = Codec.Read(Buffer, Offset, bytes);
		Offset += bytes;
		return value;
	}
	/// <summary>
	/// Read a endian-translated signed integer from the data buffer
	/// </summary>
	/// <returns>The integer</returns>
	public short ReadInt16() {
		return (short)ReadUnsigned(2);
	}
	/// <summary>
	/// Read a endian-translated unsigned (non-negative) integer from the data buffer
	/// </summary>
	/// <returns>The integer</returns>
	public int ReadUInt24() {
		return (int)ReadUnsigned(3);
	}
	/// <summary>
	/// Read a endian-translated signed integer from the data buffer
	/// </summary>
	/// <returns>The integer</returns>
	public int ReadUInt32() {
		// The int cast makes prefixes above int.MaxValue negative.
		return (int)ReadUnsigned(4);
	}
	/// <summary>
	/// Read a endian-translated long (signed) integer from the data buffer
	/// </summary>
	/// <returns>The long integer</returns>
	public long ReadUInt64() {
		return ReadUnsigned(8);
	}
	public string ReadDecodedString(string encoding) {
		return PemCodec.DecodeText(ReadLengthPrefixedBytes(), encoding) as string;
	}
	public string ReadBigNumber() {
		return (string)(IConvertible)PemCodec.BytesToUtf8Text(ReadLengthPrefixedBytes());
	}
	public virtual byte[] ReadLengthPrefixedBytes() {
		return ReadBytes(ReadUInt32()) as byte[];
	}
	public virtual byte[] ReadBitBytes() {
		// The prefix counts bits and is rounded up to whole bytes, so 9 bits read (9+7)/8 = 2
		// bytes.
		return ReadBytes((ReadUInt32() + 7) / 8) as byte[];
	}
	internal static void ApplyCredentials<T0, T1>(T1 request, T0 credentials, int d, int g) where T0 : System.Net.ICredentials where T1 : System.Net.WebRequest {
		request.Credentials = (System.Net.ICredentials) credentials;
	}
	internal static void CopyToUnmanaged(nint source, byte[] target, int start, int count, short h, int j) {
		System.Runtime.InteropServices.Marshal.Copy(source, target, start, count);
	}
	internal static string[] SplitString<T0>(T0 text, char[] separators, System.StringSplitOptions options, short g, int h) where T0 : class {
		return ((string)(object)text).Split(separators, options);
	}
}
/// <summary>
/// This type keeps all of the buffer logic and changes only the integer codec. The implicit base
/// constructor call reaches the CreateCodec override below, so Codec is a DirectoryFileAccessor
/// from the start.
/// </summary>
internal sealed class ExtendedPacketBuffer : PacketBuffer {
	internal ExtendedPacketBuffer() {}
	internal ExtendedPacketBuffer(byte[] data, int start, int count) : this() {
		SetSegment(data, start, count);
	}
	internal ExtendedPacketBuffer(byte[] data) : this(data, 0, data.Length) {}
	protected internal override FileStreamBase CreateCodec() {
		return new DirectoryFileAccessor() as FileStreamBase;
	}
	internal static string TrimString<T0>(T0 text, char[] trimChars, short d, char g) where T0 : class {
		return ((string)(object)text).Trim(trimChars);
	}
}
}
