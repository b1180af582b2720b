namespace XmlOpsu
{
	/// <summary>An expandable byte buffer for holding packet data during
	/// transmission and reception.</summary>
	internal class PacketBuffer
	{
		/// <summary>
		/// Starts as the shared default array, so the first write copies into a fresh array sized
		/// by EnsureCapacity rather than writing into the default.
		/// </summary>
		protected internal byte[] Data = BufferDefaults.jr;

		/// <summary>
		/// Count of valid bytes; Data may be longer than this, so readers must bound by Length, not
		/// Data.Length.
		/// </summary>
		protected internal int Length = 0;

		protected internal ByteTransport Codec = null;

		/// <summary>
		/// One position serves both appending and reading, so switching from writing to reading
		/// needs ResetCursor first.
		/// </summary>
		protected internal int Cursor = 0;

		internal PacketBuffer()
		{
			// Calls a virtual method from the constructor, so an override runs before the subclass
			// constructor body has run.
			Codec = this.CreateCodec();
		}

		internal PacketBuffer(byte[] data, int offset, int count) : this()
		{
			this.LoadData(data, offset, count);
		}

		/// <summary>
		/// A null array throws here when Length is read, before any copy is made.
		/// </summary>
		internal PacketBuffer(byte[] data) : this(data, 0, data.Length)
		{
		}

		/// <summary>
		/// Allocates capacity bytes but marks none of them as valid, so the buffer starts empty
		/// with room to append.
		/// </summary>
		internal PacketBuffer(int capacity)
			: this(new byte[capacity])
		{
			Length = 0;
		}

		/// <summary>
		/// Creates the codec that reads and writes integers in the buffer.
		/// </summary>
		protected internal virtual ByteTransport CreateCodec()
		{
			ByteTransport codec = new FileTransport();
			return codec;
		}

		public void SetData(byte[] data)
		{
			// Adopts the array as-is, so the caller and this buffer share storage afterwards; the
			// cursor is left where it was.
			Data = data;
			Length = data.Length;
		}

		public void LoadData(byte[] data, int offset, int count)
		{
			// Only a whole array is adopted without copying; any offset or shorter count copies,
			// so later writes cannot touch the caller's array in that case.
			bool partial = offset != 0 || !(count == data.Length);
			if (!partial)
			{
				this.SetData(data);
			}
			else
			{
				this.SetData(ArrayHelper.l(data, offset, count));
			}
		}

		public byte PeekByte(int position)
		{
			byte value = Data[position];
			return value;
		}

		public void WriteInt16At(int position, long value)
		{
			Codec.Write(value, Data, position, 2);
		}

		public int ReadInt16At(int position)
		{
			// The cast to short sign-extends, so bytes decoding to 0xFFFF come back as -1.
			int value = (short)Codec.Read(Data, position, 2);
			return value;
		}

		public void WriteInt32At(int position, long value)
		{
			Codec.Write(value, Data, position, 4);
		}

		public void WriteInt24At(int position, int value)
		{
			Codec.Write(value, Data, position, 3);
		}

		public int ReadInt24At(int position)
		{
			int value = (int)Codec.Read(Data, position, 3);
			return value;
		}

		public byte[] CopySegment(int offset, int count)
		{
			byte[] segment = ArrayHelper.l(Data, offset, count);
			return segment;
		}

		public virtual int GetLength()
		{
			int length = Length;
			return length;
		}

		/// <summary>Copies this data into the specified byte array, starting
		/// at offset.</summary>
		/// <param name="offset">The byte offset in this data to start from.</param>
		/// <param name="count">The number of bytes to copy.</param>
		/// <param name="target">The buffer to copy the data to.</param>
		/// <param name="targetOffset">The byte offset in <tt>target</tt> to start copying into. </param>
		public virtual void CopyTo(int offset, int count, byte[] target, int targetOffset)
		{
			// Clamps the copy to the bytes left in this buffer and then to the room left in
			// target; with Length 10, offset 6 and count 8, four bytes are copied.
			count = XmlOpsu.HmacSha224.MinOf(Length - offset, count, 373, 339);
			count = XmlOpsu.HmacSha224.MinOf(target.Length - targetOffset, count, 923, 957);
			SystemHelpers2.CopyArray(Data, offset, target, targetOffset, count);
		}

		public int GetCursor()
		{
			int cursor = Cursor;
			return cursor;
		}

		public void ResetCursor()
		{
			Cursor = 0;
		}

		/// <summary>Returns the packet data in a perfectly fitted buffer.
		/// </summary>
		/// <remarks>Returns the packet buffer itself if it is already fitted,
		/// otherwise a new buffer holding the packet data.
		/// </remarks>
		public virtual byte[] ToArray()
		{
			byte[] result;
			// When Data is already exactly Length long, the internal array itself is returned and
			// changes to it show in this buffer.
			bool needsCopy = !(Length == Data.Length);
			if (!needsCopy)
			{
				result = Data;
			}
			else
			{
				result = ArrayHelper.l(Data, 0, Length);
			}
			return result;
		}

		public byte[] GetBuffer()
		{
			byte[] buffer = Data;
			return buffer;
		}

		public byte[] ToArrayFrom(int offset)
		{
			byte[] result = ArrayHelper.l(Data, offset, Length - offset);
			return result;
		}

		/// <summary>Ensures that the packet can hold at least min_bytes, growing
		/// the heap if necessary. 
		/// </summary>
		/// <param name="minBytes">The minimum number of bytes to hold.</param>
		protected internal void EnsureCapacity(int minBytes)
		{
			// Growth is measured from Cursor, not Length, so appending assumes Cursor sits at the
			// end of the data. With Data.Length 8, Cursor 6 and minBytes 5, shortfall is 3 and the
			// new array holds 11 bytes.
			int shortfall = Cursor + minBytes - Data.Length;
			byte[] grown;
			bool fits = shortfall <= 0;
			if (!fits)
			{
				// Grows by exactly the shortfall with no spare room, so each append past capacity
				// allocates and copies again.
				grown = new byte[Data.Length + shortfall];
				// Only bytes before Cursor are carried over into the grown array.
				SystemHelpers2.CopyArray(Data, 0, grown, 0, Cursor);
				Data = grown;
			}
		}

		/// <summary>Appends a new region onto the packet.</summary>
		/// <param name="bytes">The byte buffer to append</param>
		public void WriteArray(byte[] bytes)
		{
			this.WriteBytes(bytes, 0, bytes.Length);
		}

		/// <summary>Appends a new region onto the packet.</summary>
		/// <param name="bytes">The byte buffer to append</param>
		/// <param name="offset">The offset to append at</param>
		/// <param name="length">The number of bytes of to append</param>
		public void WriteBytes(byte[] bytes, int offset, int length)
		{
			this.EnsureCapacity(length);
			SystemHelpers2.CopyArray(bytes, offset, Data, Cursor, length);
			Cursor += length;
			Length += length;
		}

		/// <summary>Appends a NULL-terminated C string as a region </summary>
		/// <param name="s">The string to append, or NULL.</param>
		public void WriteNullTerminatedString(string s)
		{
			// Only bytes up to the first zero are written, so a string with an embedded zero is
			// cut there.
			byte[] bytes = ArrayHelper.hO(s);
			int count = 0;
			while (count < bytes.Length && bytes[count] != 0)
			{
				count++;
			}
			this.WriteBytes(bytes, 0, count);
			// A terminator is always written after the bytes kept.
			this.WriteByteFromInt(0);
		}

		/// <summary>Appends a byte onto the packet.</summary>
		/// <param name="b">The byte to append</param>
		public void WriteByteFromInt(int b)
		{
			this.WriteByte((byte)b);
		}

		public void WriteByte(byte b)
		{
			this.EnsureCapacity(1);
			byte[] buffer = Data;
			int position;
			// Stores at the old cursor and then advances it by one.
			Cursor = (position = Cursor) + 1;
			buffer[position] = b;
			Length++;
		}

		public void WriteUInt16(int i)
		{
			this.WriteInteger(i, 2);
		}

		/// <summary>Appends a 16 bit signed integer onto the packet.</summary>
		/// <param name="i">The integer to append</param>
		public void WriteInt16(short i)
		{
			this.WriteInteger(i, 2);
		}

		/// <summary>Appends a 24 bit signed integer onto the packet.</summary>
		/// <param name="i">The integer to append</param>
		public void WriteInt24(int i)
		{
			this.WriteInteger(i, 3);
		}

		/// <summary>Appends a 32 bit signed integer onto the packet.</summary>
		/// <param name="i">The integer to append</param>
		public void WriteInt32(int i)
		{
			this.WriteInteger(i, 4);
		}

		/// <summary>Appends a 32 bit unsigned integer onto the packet.</summary>
		/// <param name="i">The integer to append</param>
		public void WriteUInt32(long i)
		{
			this.WriteInteger(i, 4);
		}

		/// <summary>Appends a 64 bit integer onto the packet.</summary>
		/// <param name="i">The integer to append</param>
		public void WriteInt64(long i)
		{
			this.WriteInteger(i, 8);
		}

		/// <summary>Appends an unsigned integer that fits within n bytes onto
		/// the packet.
		/// </summary>
		/// <param name="i">The integer to append</param>
		/// <param name="size">The number of bytes to write</param>
		private void WriteInteger(long i, int size)
		{
			this.EnsureCapacity(size);
			Codec.Write(i, Data, Cursor, size);
			Cursor += size;
			Length += size;
		}

		public virtual void WriteBlob(byte[] bytes)
		{
			this.WriteBlobSegment(bytes, 0, bytes.Length);
		}

		/// <summary>Appends a region that is prefixed by its length.</summary>
		/// <remarks>
		/// Appends a region that is prefixed by its length.
		/// <p>
		/// The length will be transmitted as a 32 bit integer.
		/// </remarks>
		/// <param name="bytes">The byte buffer to append</param>
		/// <param name="offset">The offset to append at</param>
		/// <param name="length">The number of bytes of to append</param>
		public void WriteBlobSegment(byte[] bytes, int offset, int length)
		{
			// Reserves room for the 4-byte length prefix and the body together, so only one grow
			// is needed.
			this.EnsureCapacity(length + 4);
			// The prefix holds the segment length, not the length of the whole array.
			this.WriteInt32(length);
			this.WriteBytes(bytes, offset, length);
		}

		/// <summary>Appends <tt>size</tt> number of bytes of character zero to the 
		/// packet.</summary>
		/// <param name="size">The number of bytes to append</param>
		public void WriteZeros(int size)
		{
			this.EnsureCapacity(size);
			XmlOpsu.ByteFiller.P(Data, Cursor, size);
			Cursor += size;
			Length += size;
		}

		/// <summary>Marks off a region of bytes from the packet for reading.
		/// 	</summary>
		/// <remarks>
		/// Marks off a region of bytes from the packet for reading.
		/// <p>
		/// If the requested number of bytes cannot be read off the packet, an
		/// <tt>AsnDecodeException</tt> will be thrown.
		/// </remarks>
		/// <param name="count">The number of bytes to read</param>
		protected internal void EnsureAvailable(int count)
		{
			// Bounds are checked against Length, so bytes in Data past Length are never read.
			bool available = Cursor + count <= Length;
			if (!available)
			{
				throw new AsnDecodeException(0, "Packet too short.");
			}
		}

		/// <summary>Reads a copy of up to the next <tt>count</tt> bytes off the packet into
		/// the provided buffer.
		/// </summary>
		/// <param name="into">The buffer to read into</param>
		/// <param name="pos">The offset in <tt>into</tt> to copy to</param>
		/// <param name="count">The number of bytes to read</param>
		/// <returns>The number of bytes read.</returns>
		public int ReadInto(byte[] into, int pos, int count)
		{
			// Reads fewer bytes than asked when the packet runs short and does not throw; the
			// return value tells how many were read.
			count = XmlOpsu.HmacSha224.MinOf(Length - Cursor, count, 989, 1019);
			SystemHelpers2.CopyArray(Data, Cursor, into, pos, count);
			Cursor += count;
			int read = count;
			return read;
		}

		/// <summary>Reads a portion of bytes into a copy array off the packet.
		/// </summary>
		/// <remarks>
		/// Reads a portion of bytes into a copy array off the packet.
		/// <p>
		/// If the requested number of bytes cannot be read off the packet, an
		/// <tt>AsnDecodeException</tt> will be thrown.
		/// </remarks>
		/// <param name="count">The number of bytes to read</param>
		/// <exception cref="AsnDecodeException">If there are insufficient bytes left over on the packet</exception>
		public byte[] ReadBytes(int count)
		{
			this.EnsureAvailable(count);
			byte[] bytes = new byte[count];
			this.ReadInto(bytes, 0, count);
			byte[] result = bytes;
			return result;
		}

		/// <summary>Reads a NULL terminated C string off the packet.</summary>
		public string ReadNullTerminatedString()
		{
			int end = 0;
			end = Cursor;
			// The scan stops at Length.
			while (end < Length && this.Data[end] != 0)
			{
				end++;
			}
			string message, text, result;
			// end reaches Length only when no zero byte was found, and then this throws.
			bool found = end < Length;
			if (!found)
			{
				message = "Could not find null terminator for string.";
				throw new AsnDecodeException(0, message);
			}
			text = ArrayHelper.g(this.Data, Cursor, end - Cursor);
			// Skips past the terminator.
			Cursor = end + 1;
			result = text;
			return result;
		}

		/// <summary>Reads the next byte off the packet.</summary>
		/// <exception cref="AsnDecodeException">On failure.</exception>
		public byte ReadByte()
		{
			this.EnsureAvailable(1);
			byte[] buffer = this.Data;
			byte value;
			int position;
			Cursor = (position = Cursor) + 1;
			value = buffer[position];
			return value;
		}

		/// <param name="bytes">The number of bytes to read</param>
		/// <exception cref="AsnDecodeException">On failure.</exception>
		/// <returns>The next n-byte integer off the packet</returns>
		public long ReadValue(int bytes)
		{
			this.EnsureAvailable(bytes);
			long value = Codec.Read(this.Data, Cursor, bytes);
			Cursor += bytes;
			long result = value;
			return result;
		}

		/// <returns>The next 16 bit signed integer off the packet</returns>
		/// <exception cref="AsnDecodeException">On failure.</exception>
		public short ReadInt16()
		{
			// The cast keeps only the low 16 bits and sign-extends them.
			short value = (short)this.ReadValue(2);
			return value;
		}

		/// <returns>The next 24 bit signed integer off the packet</returns>
		/// <exception cref="AsnDecodeException">On failure.</exception>
		public int ReadInt24()
		{
			int value = (int)this.ReadValue(3);
			return value;
		}

		/// <returns>The next 32 bit signed integer off the packet</returns>
		/// <exception cref="AsnDecodeException">On failure.</exception>
		public int ReadInt32()
		{
			int value = (int)this.ReadValue(4);
			return value;
		}

		/// <returns>The next string off the packet</returns>
		/// <exception cref="AsnDecodeException">On failure.</exception>
		public string ReadString()
		{
			string value = ArrayHelper.hf(this.ReadBlob());
			return value;
		}

		/// <returns>The next region off the packet</returns>
		/// <exception cref="AsnDecodeException">On failure.</exception>
		public virtual byte[] ReadBlob()
		{
			// The 4-byte prefix is read first and sets how many bytes follow; a prefix larger than
			// what remains makes ReadBytes throw.
			byte[] value = this.ReadBytes(this.ReadInt32());
			return value;
		}

		/// <returns>The next bit array off the packet</returns>
		/// <exception cref="AsnDecodeException">On failure.</exception>
		public virtual byte[] ReadBitfield()
		{
			// The prefix counts bits, rounded up to whole bytes: 9 bits read 2 bytes, 0 bits read
			// none.
			byte[] value = this.ReadBytes((this.ReadInt32() + 7) / 8);
			return value;
		}

		internal static int GetHashSize(System.Security.Cryptography.HashAlgorithm algorithm, int key1, int key2)
		{
			return algorithm.HashSize;
		}

		internal static long ParseLong(string text, int key1, int key2)
		{
			return MelmeTro.DortaRo.GetAsLong(text);
		}
	}
}
