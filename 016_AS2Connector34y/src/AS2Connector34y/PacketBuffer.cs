using System;

namespace AS2Connector34y
{
    /// <summary>
    /// Growable byte buffer with one shared cursor for reading and writing. Limit is the content
    /// length and may be less than Buffer.Length, so bytes past Limit are not content.
    /// </summary>
    internal class PacketBuffer
	{
		protected internal byte[] Buffer = ComponentBase.EmptyBytes;
		protected internal int Limit = 0;
		protected internal DataChannelBase Codec = null;
		protected internal int Cursor = 0;

		/// <summary>
		/// Creates a new instance of PacketBuffer
		/// </summary>
		internal PacketBuffer()
		{
			// The codec is chosen by the virtual CreateCodec, so a subclass picks the byte order
			// and width handling used by every Put, Get, Write and Read of numbers.
			Codec = CreateCodec();
		}

		/// <summary>
		/// Creates a new instance wrapping the given range of bytes
		/// </summary>
		internal PacketBuffer(byte[] data, int offset, int length):this()
		{
			SetSegment(data, offset, length);
		}

		/// <summary>
		/// Creates a new instance wrapping the given bytes
		/// </summary>
		internal PacketBuffer(byte[] data) : this(data, 0, data.Length)
		{
		}

		/// <summary>
		/// Creates a new, empty instance with the given capacity
		/// </summary>
		internal PacketBuffer(int capacity) : this(new byte[capacity])
		{
            // no content yet
            Limit = 0;
		}

		protected internal virtual DataChannelBase CreateCodec()
		{
			object codec = new PrimaryDataChannel();
			return (DataChannelBase)codec;
		}

		/// <summary>
		/// Uses the given array as the contents of this packet without copying it.
		/// </summary>
		public void SetBuffer(byte[] data)
		{
			Buffer = data;
			Limit = data.Length;
		}

		/// <summary>
		/// Uses the given range as the contents, copying only when it is not the whole array.
		/// </summary>
		public void SetSegment(byte[] data, int offset, int length)
		{
			// Only an offset of zero covering the whole array is kept by reference; any other
			// range is copied, so later writes to the caller's array show through only in the
			// whole-array case.
			bool isPartial = offset != 0 || !(length == data.Length);

			if (!isPartial)
			{
				SetBuffer(data);
			}
			else
			{
				SetBuffer(CertificateCodec.SliceBytes(data, offset, length));
			}
		}

		/// <summary>
		/// Returns a byte located at index pos. The buffer is not modified.
		/// </summary>
		public byte GetByteAt(int position)
		{
			byte value = Buffer[position];
			return value;
		}

		/// <summary>
		/// Writes a 2 byte number at the given position.
		/// </summary>
		public void PutUInt16At(int position, long value)
		{
			Codec.WriteChunk(value, Buffer, position, 2);
		}

		/// <summary>
		/// Returns a 2 byte number located at pos. The buffer is not modified.
		/// </summary>
		public int GetInt16At(int position)
		{
			// The cast to short sign-extends, so bytes read back as 0xFFFF give -1, not 65535.
			int value = (short) Codec.ReadChunk(Buffer, position, 2);
			return value;
		}

		/// <summary>
		/// Writes a 4 byte number at the given position.
		/// </summary>
		public void PutInt32At(int position, long value)
		{
			Codec.WriteChunk(value, Buffer, position, 4);
		}

		public void PutInt24At(int position, int value)
		{
			Codec.WriteChunk(value, Buffer, position, 3);
		}

		/// <summary>
		/// Returns a 3 byte number located at pos. The buffer is not modified.
		/// </summary>
		public int GetInt24At(int position)
		{
			int value = (int) Codec.ReadChunk(Buffer, position, 3);
			return value;
		}

		/// <summary>
		/// Returns a copy of the given range of the buffer.
		/// </summary>
		public byte[] GetRange(int offset, int length)
		{
			return CertificateCodec.SliceBytes(Buffer, offset, length);
		}

		/// <summary>
		/// Returns the length of the contents.
		/// </summary>
		public virtual int GetLimit()
		{
			int limit = Limit;
			return limit;
		}

		/// <summary>
		/// copys bytes from the packet buffer to the external buffer.
		/// </summary>
		public virtual void CopyRangeTo(int offset, int count, byte[] target, int targetOffset)
		{
			// Clamps count to the bytes left before Limit and to the room left in target, so a
			// larger request copies fewer bytes instead of running past either end.
			count = MelmeTro.As2connectorOps.CheckLicense.MinOf(Limit - offset, count, 'ȇ', 563);
			count = MelmeTro.As2connectorOps.CheckLicense.MinOf(target.Length - targetOffset, count, 'Ȣ', 534);

			TimeUtilities.CopyArray(Buffer, offset, target, targetOffset, count);
		}

		/// <summary>
		/// Gets the current read/write position.
		/// </summary>
		public int GetCursor()
		{
			int cursor = Cursor;
			return cursor;
		}

		/// <summary>
		/// Resets the write pointer so that we can overwrite what was already written.
		/// </summary>
		public void ResetCursor()
		{
			Cursor = 0;
		}

		/// <summary>
		/// Returns the contents as a byte array. When the buffer is full this is a direct
		/// reference to the internal array of bytes, do not modify.
		/// </summary>
		public virtual byte[] ToArray()
		{
			// Shares the internal array only when it holds exactly Limit bytes; otherwise the
			// caller gets a copy of the first Limit bytes.
			return Limit == Buffer.Length ? Buffer : CertificateCodec.SliceBytes(Buffer, 0, Limit);
		}

		public byte[] GetBuffer()
		{
			return Buffer;
		}

		/// <summary>
		/// Returns a copy of the contents from the given position on.
		/// </summary>
		public byte[] GetFrom(int offset)
		{
			return CertificateCodec.SliceBytes(Buffer, offset, Limit - offset);
		}

		/// <summary>
		/// Ensures that this object has enough memory allocated to guarantee
		/// the appended data.
		/// </summary>
		protected internal void EnsureCapacity(int count)
		{
			// Grows to exactly the size needed, with no spare room. For example, Cursor 10, count
			// 6 and a 12-byte buffer give missing 4 and a new 16-byte array. Only bytes before
			// Cursor are carried over.
			int missing = Cursor + count - Buffer.Length;

			if (missing > 0)
			{
				byte[] grown = new byte[Buffer.Length + missing];
				TimeUtilities.CopyArray(Buffer, 0, grown, 0, Cursor);
				Buffer = grown;
			}
		}

		/// <summary>
		/// Appends the given bytes to the end of the contents.
		/// </summary>
		public void WriteBytes(byte[] data)
		{
			WriteRange(data, 0, data.Length);
		}

		/// <summary>
		/// Appends the given number of bytes to the end of the contents.
		/// </summary>
		public void WriteRange(byte[] data, int offset, int count)
		{
			EnsureCapacity(count);
			TimeUtilities.CopyArray(data, offset, Buffer, Cursor, count);
			Cursor += count;
			// Limit grows only when the write ends past it, so writing after ResetCursor over
			// existing content does not raise Limit.
			Limit = Math.Max(Limit, Cursor);
		}

		public void WriteString(string value)
		{
			byte[] bytes = CertificateCodec.EncodeDefault(value);
			int length = 0;

			// The string is cut at the first zero byte, and a terminator is always added.
			while (length < bytes.Length && bytes[length] != 0)
			{
				length++;
			}

			WriteRange(bytes, 0, length);
			WriteByteInt(0);
		}
		/// <summary>
		/// Appends a 1 byte number to the end of this byte buffer.
		/// </summary>
		public void WriteByteInt(int value)
		{
			WriteByte((byte) value);
		}

		/// <summary>
		/// Appends a 1 byte number to the end of this byte buffer.
		/// </summary>
		public void WriteByte(byte value)
		{
			EnsureCapacity(1);
			Buffer[Cursor++] = value;
			Limit++;
		}

		/// <summary>
		/// Appends a 2 byte integer to the end of the contents of this packet.
		/// </summary>
		public void WriteUInt16(int value)
		{
			this.WriteNumber(value, 2);
		}

		/// <summary>
		/// Appends a 2 byte integer to the end of the contents of this packet.
		/// </summary>
		public void WriteInt16(short value)
		{
			this.WriteNumber(value, 2);
		}

		/// <summary>
		/// Appends a 3 byte integer to the end of the contents of this packet.
		/// </summary>
		public void WriteInt24(int value)
		{
			this.WriteNumber(value, 3);
		}

		/// <summary>
		/// Appends a 4 byte integer to the end of the contents of this packet.
		/// </summary>
		public void WriteInt32(int value)
		{
			this.WriteNumber(value, 4);
		}

		/// <summary>
		/// Appends a 4 byte long to the end of the contents of this packet.
		/// </summary>
		public void WriteUInt32(long value)
		{
			this.WriteNumber(value, 4);
		}

		/// <summary>
		/// Appends a 8 byte long to the end of the contents of this packet.
		/// </summary>
		public void WriteInt64(long value)
		{
			this.WriteNumber(value, 8);
		}

		/// <summary>
		/// Appends the given long to the end of the contents of this packet.
		/// </summary>
		private void WriteNumber(long value, int size)
		{
			EnsureCapacity(size);
			Codec.WriteChunk(value, Buffer, Cursor, size);
			Cursor += size;
			Limit += size;
		}

		/// <summary>
		/// Appends the given string to the end of the buffer contents.
		/// </summary>
		public void WriteBlockString(string value)
		{
			WriteBlock(CertificateCodec.EncodeDefault(value));
		}

		/// <summary>
		/// Appends the given bytes to the end of the contents. First
		/// we Write the length of the given data
		/// </summary>
		public virtual void WriteBlock(byte[] data)
		{
			WriteBlockRange(data, 0, data.Length);
		}

		/// <summary>
		/// Appends the given bytes to the end of the contents. First
		/// we Write the length of the given data
		/// </summary>
		public void WriteBlockRange(byte[] data, int offset, int count)
		{
			// Reserves room for the 4-byte length and the payload together, so WriteInt32 and
			// WriteRange below never grow the array twice.
			EnsureCapacity(count + 4);
			WriteInt32(count);
			WriteRange(data, offset, count);
		}

		/// <summary>
		/// Reserves the given number of bytes at the end of the contents.
		/// </summary>
		public void Reserve(int count)
		{
			EnsureCapacity(count);
			// Cursor and Limit move past the reserved bytes, so the caller fills them later with
			// the Put...At methods at the old cursor.
			BitMath.w(Buffer, Cursor, count);
			Cursor += count;
			Limit += count;
		}

		/// <summary>
		/// Throws if fewer than the specified number of bytes remain in this
		/// packet. Note, this does not advance the read pointer.
		/// </summary>
		protected internal void EnsureReadable(int count)
		{
			// Reads are bounded by Limit, not Buffer.Length, so spare capacity never counts as
			// readable data.
			bool enough = Cursor + count <= Limit;
            if (!enough)
            {
                throw new ConnectorException2(0, "Packet too short.");
            }
        }


    /// <summary>
    /// Reads up to the specified number of bytes into the given buffer.
    /// </summary>
    public int ReadBytes(byte[] target, int offset, int count)
		{
			// Unlike ReadByteArray, this does not throw when data runs short. It returns fewer
			// bytes, or 0 at the end.
			count = MelmeTro.As2connectorOps.CheckLicense.MinOf(Limit - Cursor, count, 'ë', 223);
			TimeUtilities.CopyArray(Buffer, Cursor, target, offset, count);
			Cursor += count;
			int read = count;
			return read;
		}

		/// <summary>
		/// Returns the byte array of the given length.
		/// </summary>
		public byte[] ReadByteArray(int count)
		{
			EnsureReadable(count);
			byte[] result = new byte[count];
            this.ReadBytes(result, 0, count);
            return result;
		}

		public string ReadString()
		{
			int end = 0;
			end = Cursor;
			// The scan stops at Limit when no zero byte is found. end then equals Limit, which
			// means no terminator was found, so an exception is thrown.
			while (end < Limit && Buffer[end] != 0)
			{
				end++;
			}

			if (end >= Limit)
			{
                throw new ConnectorException2(0, "Could not find null terminator for string.");
            }
			string text = CertificateCodec.DecodeDefault(Buffer, Cursor, end - Cursor);
			// Skips the terminator as well, so the next read starts after it.
			Cursor = end + 1;
			return text;
		}

		public byte ReadByte()
		{
			EnsureReadable(1);
			return Buffer[Cursor++];
		}

		/// <summary>
		/// Returns a number of the given size at the current read position.
		/// </summary>
		public long ReadInteger(int size)
		{
			EnsureReadable(size);
			long value = Codec.ReadChunk(Buffer, Cursor, size);
			Cursor += size;
			long result = value;
			return result;
		}

		/// <summary> Returns an 2 byte number at the current read position.
		/// </summary>
		public short ReadInt16()
		{
			short value = (short) ReadInteger(2);
			return value;
		}

		/// <summary>
		/// Returns an 3 byte number at the current read position.
		/// </summary>
		public int ReadInt24()
		{
			int value = (int) ReadInteger(3);
			return value;
		}

		/// <summary>
		/// Returns an 4 byte number at the current read position.
		/// </summary>
		public int ReadInt32()
		{
			int value = (int) ReadInteger(4);
			return value;
		}

		public string ReadLengthPrefixedString()
		{
			return CertificateCodec.BytesToString(ReadLengthPrefixedBytes());
		}

		public virtual byte[] ReadLengthPrefixedBytes()
		{
			// The 4-byte length is read first and decides the array size. A negative length makes
			// the new byte[] throw.
			byte[] bytes = this.ReadByteArray(ReadInt32());
			return bytes;
		}

		public virtual byte[] ReadBitBytes()
		{
			// The prefix is a bit count, rounded up to whole bytes. For example, 9 bits gives (9 +
			// 7) / 8 = 2 bytes, and 0 bits gives 0 bytes.
			byte[] bytes = this.ReadByteArray((ReadInt32() + 7) / 8);
			return bytes;
		}

        /// <summary>
        /// The char arguments are not used. userAgent must be a string or null, otherwise the cast
        /// throws InvalidCastException.
        /// </summary>
        internal static void ApplyUserAgent<T0, T1>(T1 request, T0 userAgent, char first, char second) where T0 : class where T1 : System.Net.HttpWebRequest
        {
            request.UserAgent = (string)(object)userAgent;
        }

        /// <summary>
        /// The span is passed by ref but only read, and the extra arguments are ignored.
        /// </summary>
        internal static double ToSeconds(ref TimeSpan span, short first, char second)
        {
            return span.TotalSeconds;
        }
    }
}
