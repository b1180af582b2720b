/*
 * Holds a byte array with one cursor shared by the sequential writers and readers, while the
 * indexed Get and Set methods use absolute positions and leave the cursor alone. Multi-byte
 * integers go through the codec that CreateCodec returns at construction, so a subclass picks the
 * integer encoding by overriding it. Writers grow Data when needed and advance both Cursor and
 * Length; readers advance only Cursor and throw SslChainException when fewer bytes remain than
 * asked. Since both directions share Cursor, a buffer filled by the writers needs ResetCursor
 * before it is read back.
 */
namespace SyleNia
{
	internal class PacketBuffer
	{
		/// <summary>
		/// Data can be longer than Length, as after the size constructor; bytes past Length are
		/// spare capacity.
		/// </summary>
		protected internal byte[] Data = SessionBase.EmptyBytes;
		protected internal int Length = 0;
		protected internal ByteCodec Codec = null;
		/// <summary>
		/// Next position for both sequential writes and reads.
		/// </summary>
		protected internal int Cursor = 0;

		internal PacketBuffer()
		{
			// CreateCodec is virtual and runs here before any subclass constructor body, so the
			// override's codec is the one every constructor leaves in place.
			Codec = CreateCodec();
		}
		internal PacketBuffer(byte[] data, int offset, int count) : this() {
			SetSegment(data, offset, count);
		}
		internal PacketBuffer(byte[] data) : this(data, 0, data.Length) {
		}
		internal PacketBuffer(int size) : this(new byte[size]) {
			// Length is reset so the zeroed array counts as room for writes, not as readable
			// content.
			Length = 0;
		}

		protected internal virtual ByteCodec CreateCodec()
		{
			object codec;
			codec = new SocketCodec();
			return codec as ByteCodec;
		}

		public void SetData(byte[] data) {
			Data = data;
			Length = data.Length;
		}

		public void SetSegment(byte[] data, int offset, int count)
		{
			bool copy;
			// Only an offset of 0 with count equal to the array length stores the caller's array
			// itself, so later SetByte calls change that array; any other range goes through
			// ByteArrayHelper.y first.
			copy = (offset != 0 || (!(count == data.Length)));
			if (copy) {
				SetData(ByteArrayHelper.y(data, offset, count));
			} else {
				SetData(data);
			}
		}

		public void SetByte(int index, byte value) {
			Data[index] = value;
		}

		public byte GetByte(int index) {
			byte ret;
			ret = Data[index];
			return ret;
		}
		public void SetInt16(int index, long value) {
			Codec.Write(value, Data, index, 2);
		}

		public int GetInt16(int index) {
			int ret;
			// The cast keeps the low 16 bits and sign-extends them, so a codec result of 65535
			// becomes -1.
			ret = (short) Codec.Read(Data, index, 2);
			return ret;
		}
		public void SetInt32(int index, long value) {
			Codec.Write(value, Data, index, 4);
		}

		public int GetInt32(int index) {
			int ret;
			ret = (int) Codec.Read(Data, index, 4);
			return ret;
		}
		public void SetInt24(int index, int value) {
			Codec.Write(value, Data, index, 3);
		}

		public int GetInt24(int index)
		{
			int ret;
			ret = (int)Codec.Read(Data, index, 3);
			return ret;
		}

		public void SetInt64(int index, long value) {
			Codec.Write(value, Data, index, 8);
		}

		public long GetInt64(int index) {
			long ret;
			ret = Codec.Read(Data, index, 8);
			return ret;
		}

		public void SetBytes(int index, byte[] source)
		{
			SetBytes(index, source, 0, source.Length);
		}

		public void SetBytes(int index, byte[] source, int offset, int count) {
			ArrayUtil.p(source, offset, Data, index, count);
		}
		public byte[] GetRange(int index, int count)
		{
			object range;
			range = ByteArrayHelper.y(Data, index, count);
			return range as byte[];
		}
		public virtual int GetLength() {
			int ret;
			ret = Length;
			return ret;
		}

		public virtual void CopyTo(int index, int count, byte[] target, int targetIndex)
		{
			// Count is passed through MinOf twice, first with the bytes left between index and
			// Length, then with the room left in target after targetIndex.
			count = LocalAddressHelper.MinOf(Length - index, count, 836, 824);
			count = LocalAddressHelper.MinOf(target.Length - targetIndex, count, 343, 299);
			ArrayUtil.p(Data, index, target, targetIndex, count);
		}
		public int GetCursor() {
			int ret;
			ret = Cursor;
			return ret;
		}

		public void ResetCursor()
		{
			this.Cursor = 0;
		}

		public virtual byte[] ToArray()
		{
			byte[] ret;
			bool whole;
			// When Length equals Data.Length the live array is returned, so changes to the result
			// change the buffer.
			whole = (Length == Data.Length);
			if (whole) {
				ret = Data;
			} else {
				ret = ByteArrayHelper.y(Data, 0, Length);
			}
			return ret;
		}

		public byte[] GetBuffer()
		{
			byte[] ret;
			ret = Data;
			return ret;
		}

		public byte[] GetTail(int index)
		{
			object tail;
			tail = ByteArrayHelper.y(Data, index, Length - index);
			return (byte[])tail;
		}

		protected internal void EnsureCapacity(int count) {
			int extra;
			// With Data.Length 10, Cursor 8 and count 5, extra is 3 and Data becomes a 13-byte
			// array, exactly the size needed; with extra zero or less nothing changes.
			extra = Cursor + count - Data.Length;
			byte[] temp;
			if (extra > 0)
			{
				temp = new byte[Data.Length + extra];
				ArrayUtil.p(Data, 0, temp, 0, Cursor);
				Data = temp;
			}
		}

		public void WriteBytes(byte[] source) {
			this.AppendBytes(source, 0, source.Length);
		}

		public void AppendBytes(byte[] source, int offset, int count)
		{
			EnsureCapacity(count);
			ArrayUtil.p(source, offset, Data, Cursor, count);
			Cursor += count;
			Length += count;
		}

		public void WriteCString(string text)
		{
			int i = 0;
			byte[] encoded = ByteArrayHelper.xE(text);
			while (i < encoded.Length
				&& encoded[i] != 0) {
				++i;
			}
			// Bytes up to and including the first zero byte are appended and the rest dropped;
			// with encoded bytes 41 00 42, i stops at 1 and two bytes go in.
			AppendBytes(encoded, 0, i < encoded.Length ? i + 1 : i);
			// A terminator is appended only when no zero byte was found, because otherwise the
			// zero byte found was copied as the terminator.
			if (i == encoded.Length) {
				this.WriteByte(0);
			}
		}

		public void WriteBool(bool value) {
			this.AppendByte((byte)(value ? 1 : 0));
		}

		public void WriteByte(int value) {
			this.AppendByte((byte)value);
		}

		public void AppendByte(byte value) {
			EnsureCapacity(1);
			int index = Cursor;
			Cursor = index + 1;
			Data[index] = value;
			Length++;
		}

		public void WriteInt16(int value) {
			this.WriteInteger((long)value, 2);
		}

		public void WriteInt16(short value) {
			this.WriteInteger((long)value, 2);
		}

		public void WriteInt16(long value) {
			this.WriteInteger(value, 2);
		}

		public void WriteInt24(int value) {
			this.WriteInteger((long)value, 3);
		}

		public void WriteInt32(int value)
		{
			this.WriteInteger((long)value, 4);
		}

		public void WriteInt32(long value) {
			this.WriteInteger(value, 4);
		}

		public void WriteInt64(long value)
		{
			WriteInteger(value, 8);
		}

		private void WriteInteger(long value, int size) {
			// Capacity is ensured before Codec.Write because the codec writes straight into Data
			// at Cursor.
			EnsureCapacity(size);
			Codec.Write(value, Data, Cursor, size);
			Cursor += size;
			Length += size;
		}

		public void WriteStringSegment(string text, int start, int count) {
			this.WriteBlock(ByteArrayHelper.xE(TextCodec.Slice(text, start, count)));
		}

		public void WriteEncodedString(string text, string encoding) {
			this.WriteBlock(ByteArrayHelper.KM(text, encoding));
		}

		public void WriteString(string text) {
			this.WriteBlock(ByteArrayHelper.xE(text));
		}

		public virtual void WriteBlock(byte[] block) {
			WriteLengthPrefixed(block, 0, block.Length);
		}

		public void WriteLengthPrefixed(byte[] source, int offset, int count) {
			// Room for the 4-byte prefix and the payload is ensured at once, so the array grows at
			// most once for the whole frame.
			EnsureCapacity(count + 4);
			this.WriteInt32(count);
			this.AppendBytes(source, offset, count);
		}

		public void ReserveSpace(int count) {
			EnsureCapacity(count);
			BitMath.I(Data, Cursor, count);
			Cursor += count;
			Length += count;
		}

		protected internal void EnsureReadable(int count)
		{
			bool enough;
			// Checked against Length, not Data.Length, so spare capacity is never read; with
			// Cursor 6 and Length 8, asking for 4 bytes throws.
			enough = (Cursor + count <= Length);
			if (!enough) {
				throw new SslChainException(0, "Packet too short.");
			}
		}

		public int ReadInto(byte[] target, int offset, int count)
		{
			// Unlike ReadExact this does not call EnsureReadable; Cursor advances by the count
			// that comes back from MinOf, which is also returned.
			count = LocalAddressHelper.MinOf(this.Length - this.Cursor, count, 933, 985);
			ArrayUtil.p(this.Data, Cursor, target, offset, count);
			Cursor += count;
			return count;
		}

		public byte[] ReadExact(int count)
		{
			EnsureReadable(count);
			byte[] bytes = new byte[count];
			this.ReadInto(bytes, 0, count);
			return bytes;
		}

		public byte[] ReadRemaining() {
			object remaining;
			remaining = ReadExact(Length - Cursor);
			return remaining as byte[];
		}

		public string ReadCString()
		{
			int i;
			i = Cursor;
			while (true)
			{
				if (i >= Length || Data[i] == 0)
					break;
				i++;
			}
			// i reaches Length only when the terminator is missing, and then this throws.
			if (i >= Length) {
				throw new SslChainException(0, "Could not find null terminator for string.");
			}
			object text;
			text = ByteArrayHelper.G(Data, Cursor, i - Cursor);
			// Adding one skips the terminator, which is not part of the returned string.
			Cursor = i + 1;
			return text as string;
		}
		public bool ReadBool()
		{
			bool value;
			// Any nonzero byte reads as true.
			value = (this.ReadByte() != 0);
			return value;
		}

		public byte ReadByte()
		{
			byte ret;
			EnsureReadable(1);
			int index = Cursor;
			Cursor = index + 1;
			ret = Data[index];
			return ret;
		}

		public long ReadInteger(int size)
		{
			long ret;
			EnsureReadable(size);
			ret = Codec.Read(Data, Cursor, size);
			Cursor += size;
			return ret;
		}

		public short ReadInt16()
		{
			short ret;
			ret = (short) ReadInteger(2);
			return ret;
		}

		public int ReadInt24()
		{
			int ret;
			ret = (int)ReadInteger(3);
			return ret;
		}

		public int ReadInt32()
		{
			int ret;
			ret = (int) ReadInteger(4);
			return ret;
		}

		public long ReadInt64()
		{
			long ret;
			ret = ReadInteger(8);
			return ret;
		}

		public string ReadEncodedString(string encoding)
		{
			object text;
			text = ByteArrayHelper.Kj(this.ReadBlock(), encoding);
			return text as string;
		}

		public string ReadPlainString()
		{
			object text;
			text = ByteArrayHelper.xc(this.ReadBlock());
			return text as string;
		}

		public virtual byte[] ReadBlock()
		{
			object block;
			// Reads a 4-byte length through the codec, then exactly that many bytes, matching the
			// frame WriteBlock produces.
			block = ReadExact(ReadInt32());
			return block as byte[];
		}

		public virtual byte[] ReadBits()
		{
			object bits;
			// The prefix counts bits, rounded up to whole bytes: 9 bits read 2 bytes, 0 bits read
			// none.
			bits = ReadExact((ReadInt32() + 7) / 8);
			return (byte[]) bits;
		}

		static PacketBuffer()
		{
			AsnResolverElement.RegisterResolver();
		}

		internal sealed class StateHolder
		{
			internal FileStreamWrapper Handler;
			internal string Tag;

			internal StateHolder()
			{
			}
		}
	}
}
