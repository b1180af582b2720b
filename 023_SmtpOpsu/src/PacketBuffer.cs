using System;
namespace SmtpOpsu
{ 
	/// <summary>   Base class for Packets.   </summary>
	internal class PacketBuffer  
	{
		/// <summary>
		/// Starts as the shared empty array, so the first write always allocates through
		/// EnsureCapacity.
		/// </summary>
		protected internal byte[] Buffer = CodecBase.EmptyBytes;
		/// <summary>
		/// Count of valid bytes; Buffer may be longer than this after a PacketBuffer(int)
		/// construction.
		/// </summary>
		protected internal int Length = 0;
		/// <summary>
		/// Set by the base constructor through the virtual CreateCodec, so a subclass override runs
		/// before the subclass constructor body.
		/// </summary>
		protected internal ByteChannel Codec = null;

		/// <summary>
		/// Shared cursor for both reads and writes; writes append at Position, not at Length.
		/// </summary>
		protected internal int Position = 0;

		/// <summary>   Creates a new Packet.   </summary>

		internal PacketBuffer() 
		{
			Codec = CreateCodec();
		}

		internal PacketBuffer(byte[] b, int offset, int count) : this() 
		{
			// Runs after this(), so the codec already exists when the data is installed.
			SetSegment(b, offset, count);
		}

		internal PacketBuffer(byte[] b) : this(b, 0, b.Length) 
		{
		}

		/// <summary>   Creates a new Packet with the given initial length.   </summary>
		/// <param name="length">   The initial length of this Packet.   </param>
		internal PacketBuffer(int length) : this(new byte[length]) 
		{
			// The array keeps its allocated size as spare room, but no bytes count as written yet.
			this.Length = 0;
		}

		/// <summary>   This is the factory method to create a ByteChannel.   This is should only be called by the constructor.   </summary>
		/// <returns>   A ByteChannel instance.   </returns>
		protected internal virtual ByteChannel CreateCodec()
		{
			return new FileChannel() as ByteChannel;
		}

		/// <summary>   Copy the byte array for this packet.   </summary>
		/// <param name="b">   The new byte array to use.   </param>
		public void SetData(byte[] b) 
		{
			this.Buffer = b;
			this.Length = b.Length;
		}

		/// <summary>   Use a part of an existing byte array for this packet.   </summary>
		/// <param name="b">   The byte array to reuse.   </param>
		/// <param name="offset">   The offset into the packet.   </param>
		/// <param name="count">   The number of bytes to use.   </param>
		public void SetSegment(byte[] b, int offset, int count) 
		{

			// A whole-array segment is used in place without copying, so later writes through the
			// packet reach the caller's array.
			if (offset == 0 && b.Length == count) 
			{
				SetData(b);
			} 
			else 
			{
				SetData(CertificateCodec.SafeSlice(b, offset, count));
			}
		}

		/// <summary>   Retrieves a byte from a specified offset in the packet.   </summary>
		/// <param name="offset">   The offset to read the byte from.   </param>
		/// <returns>   The byte.   </returns>
		public byte GetByte(int offset) 
		{
			return Buffer[offset];
		}

		/// <summary>   Writes a short into the packet at a specified offset.   </summary>
		/// <param name="offset">   The offset to write the short into.   </param>
		/// <param name="value">   The short value to put in the packet.   </param>
		public void WriteInt16At(int offset, long value) 
		{
			Codec.Write(value, Buffer, offset, 2);
		}

		/// <summary>   Reads a short from a specified offset in the packet.   </summary>
		/// <param name="offset">   The offset to read the short from.   </param>
		/// <returns>   The short.   </returns>
		public int ReadInt16At(int offset) 
		{
			// The cast to short sign-extends, so 0xFFFF comes back as -1, not 65535.
			int result = (short)Codec.Read(Buffer, offset, 2);

			return (int)result;
		}

		/// <summary>   Writes an int into the packet at a specified offset.   </summary>
		/// <param name="offset">   The offset to write the int into.   </param>
		/// <param name="value">   The value to put in the packet.   </param>
		public void WriteInt32At(int offset, long value) 
		{
			Codec.Write(value, Buffer, offset, 4);
		}

		/// <summary>   Writes a medium into the packet at a specified offset.   </summary>
		/// <param name="offset">   The offset to write the medium into.   </param>
		/// <param name="value">   The medium value to put in the packet.   </param>
		public void WriteInt24At(int offset, int value)
		{
			Codec.Write(value, Buffer, offset, 3);
		}

		/// <summary>   Reads a tri-byte int from a specified offset in the packet.   </summary>
		/// <param name="offset">   The offset to read the int from.   </param>
		/// <returns>   The int.   </returns>
		public int ReadInt24At(int offset) 
		{
			// No sign extension here: three bytes of 0xFF read back as whatever the codec returns
			// for them, unlike ReadInt16At.
			int result = (int)Codec.Read(Buffer, offset, 3);

			return (int)result;
		}

		/// <summary>   Retrieves a byte array from a specified offset in the packet.   </summary>
		/// <param name="offset">   The offset to start reading at.   </param>
		/// <param name="count">   The length to read.   </param>
		/// <returns>   The byte array.   </returns>
		public byte[] Slice(int offset, int count) 
		{
			byte[] result = CertificateCodec.SafeSlice(Buffer, offset, count);
			return (byte[])result;
		}

		/// <summary>   Returns this Packet's current length in bytes.   </summary>
		/// <returns>   The length of this Packet's data.   </returns>
		public virtual int GetSize() 
		{
			int result = (int)this.Length;
			return (int) result;
		}

		/// <summary>   Copy this Packet's data into a target array.   </summary>
		/// <param name="sourceOffset">   The offset into this Packet's data to begin at.   </param>
		/// <param name="length">   The number of bytes to copy.   </param>
		/// <param name="target">   The target array.   </param>
		/// <param name="destOffset">   The offset into the target array to begin at.   </param>
		public virtual void CopyTo(int sourceOffset, int length, byte[] target, int destOffset) {
			// Clamps the copy to the bytes left in this packet and then to the room left in the
			// target, so neither array is overrun.
			length = (int)ExtendedMailClient.ComputeMinimum(this.Length - sourceOffset, length, 243, 199);
			length = (int)ExtendedMailClient.ComputeMinimum(target.Length - destOffset, length, 827, 783);

			SystemUtil.CopyArray(Buffer, sourceOffset, target, destOffset, length);
		}

		/// <summary>   Returns the current position of the read pointer in this Packet.   </summary>
		/// <returns>   The position of the read pointer.   </returns>
		public int GetPosition() 
		{
			int result = (int) this.Position;
			return (int)result;
		}

		/// <summary>   Set the new position of the read pointer in this Packet.   </summary>
		/// <param name="pos">   The new position of the read pointer.   </param>
		public void SetPosition(int pos) 
		{
			this.Position = (int)pos;
		}

		/// <summary>   Clears this Packet's data, length and position.   </summary>
		public void Reset() 
		{
			this.Buffer = CodecBase.EmptyBytes;
			// Position and Length are both zeroed so the next write starts at offset zero in a
			// fresh array.
			this.Position = Length = 0;
		}

		/// <summary>   Clears this Packet's offset.   </summary>
		public void Rewind() {
			this.Position = (int)0;
		}

		/// <summary>   How many bytes remain between the position and the length?   </summary>
		/// <returns>   The delta.   </returns>
		public int GetRemaining() {
			int result = 0;

			result = (int)(this.GetSize() - this.GetPosition());

			return (int)(result);
		}

		/// <summary>   Returns a byte array representing the Packet's data.   </summary>
		/// <returns>   The resulting byte array.   </returns>
		public virtual byte[] ToArray() {
			byte[] result = null;

			// When the array is exactly full it is returned itself, not a copy; changes to the
			// result change the packet.
			if (Length == this.Buffer.Length) 
			{
				result = (byte[]) this.Buffer;
			} 
			else 
			{
				result = CertificateCodec.SafeSlice(this.Buffer, 0, Length);
			}

			return (byte[]) result;
		}

		/// <summary>   Returns the underlying byte array.   </summary>
		/// <returns>   The buffer.   </returns>
		public byte[] GetRawData() {
			byte[] result = (byte[]) this.Buffer;

			return (byte[]) result;
		}

		public byte[] CopyFrom(int offset)
		{
			// Takes everything from offset up to Length, ignoring Position.
			byte[] result = CertificateCodec.SafeSlice(Buffer, offset, Length - offset);
			return (byte[])result;
		}

		/// <summary>   Ensures room to put data, relocating data if necessary.   </summary>
		/// <param name="rooms">   Number of rooms needed.   </param>
		protected internal void EnsureCapacity(int rooms)
		{
			// Growth is measured from Position, not Length; for example with Position 10, rooms 6
			// and a 12-byte array, the new array is 16 bytes.
			int move = this.Position + rooms - Buffer.Length;
			if (move > 0) {
				byte[] newData = (byte[]) new byte[Buffer.Length + move];
				// Only bytes before Position are carried over; any bytes between Position and
				// Length are dropped.
				SystemUtil.CopyArray(Buffer, 0, newData, 0, (int)this.Position);
				this.Buffer = (byte[]) newData;
			}
		}

		/// <summary>   Puts data in this Packet.   </summary>
		/// <param name="data">   The data to put.   </param>
		public void WriteBytes(byte[] data)
		{
			WriteRange(data, 0, data.Length);
		}

		/// <summary>   Puts data in the Packet.   </summary>
		/// <param name="data">   The data to put.   </param>
		/// <param name="offset">   The offset to get data from.   </param>
		/// <param name="count">   The number of bytes to get.   </param>
		public void WriteRange(byte[] data, int offset, int count)
		{
			EnsureCapacity(count);
			SystemUtil.CopyArray(data, offset, this.Buffer, (int)this.Position, count);
			// Length grows by count even when Position was below Length, so overwriting mid-buffer
			// overstates Length.
			this.Position += count;
			this.Length += count;
		}

		/// <summary>   Puts string into the Packet, null-terminated.   </summary>
		/// <param name="inString">   The string to put.   </param>
		public void WriteString(string inString) 
		{
			byte[] strBytes = (byte[]) CertificateCodec.EncodeDefault(inString);

			int i = 0;

			// Stops at the first embedded zero byte, so only the text before it is written.
			for (i = 0; i < ((byte[])strBytes).Length && strBytes[i] != 0; i++);

			this.WriteRange(strBytes, 0, (int) i);

			this.WriteByteFromInt((int)0);
		}

		/// <summary>   Puts an unsigned byte into the Packet.   </summary>
		/// <param name="value">   The value to put.   </param>
		public void WriteByteFromInt(int value) 
		{
			this.WriteByte((byte) value);
		}

		/// <summary>   Puts a byte into the Packet.   </summary>
		/// <param name="value">   The value to put.   </param>
		public void WriteByte(byte value)
		{
			EnsureCapacity(1);
			this.Buffer[(int)this.Position] = (byte)value;
			this.Position++;
			this.Length++;
		}

		/// <summary>   Puts a short into the Packet.   </summary>
		/// <param name="value">   The value to put.   </param>
		public void WriteInt16Value(int value) 
		{
			this.WriteValue((long)value, (int)2);
		}

		/// <summary>   Puts a short into the Packet.   </summary>
		/// <param name="value">   The value to put.   </param>
		public void WriteShort(short value) 
		{
			this.WriteValue((long)value, (int)2);
		}

		/// <summary>   Puts a tri-byte int into the Packet.   </summary>
		/// <param name="value">   The value to put.   </param>
		public void WriteInt24(int value) 
		{
			this.WriteValue((long)value, (int)3);
		}

		/// <summary>   Puts an int into the Packet.   </summary>
		/// <param name="value">   The value to put.   </param>
		public void WriteInt32(int value) 
		{
			this.WriteValue((long)value, (int)4);
		}

		/// <summary>   Puts a long into the Packet as four bytes.   </summary>
		/// <param name="value">   The value to put.   </param>
		public void WriteUInt32(long value) 
		{
			// Values above the 4-byte range lose their high bytes in the codec write.
			this.WriteValue((long) value, (int)4);
		}


		/// <summary>   Puts a long into the Packet.   </summary>
		/// <param name="value">   The value to put.   </param>
		public void WriteInt64(long value) 
		{
			this.WriteValue((long)value, (int) 8);
		}

		/// <summary>   Puts a long into the Packet.   </summary>
		/// <param name="value">   The value to put.   </param>
		/// <param name="numBytes">   The number of bytes to put it into.   </param>
		private void WriteValue(long value, int numBytes) 
		{
			EnsureCapacity(numBytes);

			Codec.Write(value, Buffer, this.Position, numBytes);

			this.Position += numBytes;
			this.Length += numBytes;
		}

		/// <summary>   puts a length-prefixed binary stream into the packet</summary>
		/// <param name="data">   The data to put.</param>
		public virtual void WriteBuffer(byte[] data) 
		{
			WriteLengthPrefixed(data, 0, data.Length);
		}

		/// <summary>   Puts a length-prefixed blob of data in this Packet.   </summary>
		/// <param name="data">   The data to put.   </param>
		public void WriteLengthPrefixed(byte[] data, int offset, int count) 
		{
			// Reserves room for the 4-byte count and the data at once; the two writes that follow
			// then do not grow the array again.
			EnsureCapacity(count + 4);
			this.WriteInt32((int) count);
			this.WriteRange(data, (int) offset, (int) count);
		}

		/// <summary>   Puts a run of zero bytes into the packet.</summary>
		/// <param name="count">  The number of zero bytes.</param>
		public void WriteZeros(int count)
		{
			EnsureCapacity(count);
			ArrayZeroer.FillRandom(Buffer, this.Position, count);
			this.Position += count;
			this.Length += count;
		}

		/// <summary>   Ensures that enough bytes remain to be read.   </summary>
		/// <param name="count">   The number of bytes needed.   </param>
		protected internal void EnsureAvailable(int count)
		{
			// Throws rather than returning partial data when fewer than count bytes lie between
			// Position and Length.
			if (!(this.Position + count <= this.Length)) 
			{
				throw new SmtpException(0, "Packet too short.");
			}
		}

		/// <summary>   Reads up to a given number of bytes from the Packet into a target array.   </summary>
		/// <param name="length">   The desired length.   </param>
		/// <returns>   The number of bytes read.   </returns>
		public int ReadInto(byte[] target, int targetIndex, int length)
		{
			// Silently returns fewer bytes than asked for when the packet runs short; ReadBytes
			// checks first so it always gets the full length.
			length = (int)ExtendedMailClient.ComputeMinimum(((int)this.Length) - this.Position, length, 200, 252);
			SystemUtil.CopyArray(Buffer, (int)this.Position, target, targetIndex, length);
			this.Position += length;
			int result = length;
			return result;
		}

		public byte[] ReadBytes(int length) 
		{
			this.EnsureAvailable(length);

			byte[] result = new byte[length];
			this.ReadInto(result, 0, length);

			return (byte[]) result;
		}

		/// <summary>   Returns a null-terminated string from the next chunk of data in the Packet.   </summary>
		/// <returns>   The string.   </returns>
		public string ReadString() 
		{
			int i = 0;
			// Scans from Position to the first zero byte or to Length, whichever comes first.
			for (i = Position; i < Length && Buffer[i] != 0; i++);
			// i reaches Length only when the terminator is missing, and then this throws.
			if (i >= Length) {
				object tmpObject;
				tmpObject = "Could not find null terminator for string.";
				throw new SmtpException((int)0, (string) tmpObject);
			}

			object tmpObject2;
			tmpObject2 = CertificateCodec.DecodeRangeDefault(Buffer, Position, i-Position);
			// Steps over the terminator so the next read begins after it.
			Position = i+1;  // SKIP the null bits
			return (string)tmpObject2;
		}

		/// <summary>   Returns an unsigned byte representing the next chunk of data in the Packet.   </summary>
		/// <returns>   The result.   </returns>
		public byte ReadByte() 
		{
			this.EnsureAvailable(1);
			byte result = (byte)this.Buffer[(int)this.Position++];
			return (byte) result;
		}

		public long ReadValue(int numBytes)
		{
			this.EnsureAvailable(numBytes);

			long result = (long)Codec.Read(Buffer, (int)this.Position, numBytes);
			this.Position += numBytes;
			return (long) result;
		}

		public short ReadInt16()
		{
			short result = (short)ReadValue(2);
			return result;
		}

		public int ReadInt24()
		{
			int result = (int)this.ReadValue((int) 3);
			return (int) result;
		}

		/// <summary>   Returns an int representing the next chunk of data in the Packet.   </summary>
		/// <returns>   The result.   </returns>
		public int ReadInt32() 
		{
			int result = (int)this.ReadValue((int) 4);
			return (int) result;
		}

		/// <summary>   Returns a long representing the next chunk of data in the Packet.   </summary>
		/// <returns>   The result.   </returns>
		public long ReadInt64() 
		{
			long result = (long)this.ReadValue((int) 8);
			return (long) result;
		}

		/// <summary>   Reads a length-prefixed string from the packet</summary>
		public string ReadLengthPrefixedString()
		{
			string result = (string)CertificateCodec.DecodeDefault(this.ReadLengthPrefixedBytes());
			return (string) result;
		}

		/// <summary>   Returns a byte array manifest of the next chunk of data in the Packet.   </summary>
		/// <returns>   The resulting byte array.   </returns>
		public virtual byte[] ReadLengthPrefixedBytes() 
		{
			// A negative prefix makes ReadBytes fail allocating its array; a prefix larger than
			// the remaining data throws from EnsureAvailable.
			byte[] result = (byte[])this.ReadBytes((int) this.ReadInt32());
			return (byte[]) result;
		}

		/// <summary>   Reads a bit field whose length in bits is given by a preceding int.</summary>
		public virtual byte[] ReadBitField() 
		{
			// The prefix counts bits and is rounded up to whole bytes, for example 9 bits gives (9
			// + 7) / 8 = 2 bytes.
			byte[] result = (byte[])this.ReadBytes((int)((int)((int)(this.ReadInt32() + (int)7) / 8)));
			return (byte[])result;
		}
	}
} 
