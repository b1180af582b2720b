using System;
using System.Text;
using System.Net.Sockets;
using System.Windows.Forms;
namespace shared30l
{
	/// <summary>    
	/// This class manages a byte[] backed buffer (i.e. array of type byte) to store a binary serialized object.        
	/// This class allows for reading and writing primitive data.  By default it uses a big-endian byte order.
	/// </summary>
	internal class Packet
	{
		protected internal byte[] Buffer = CryptoProviderBase.emptyBytes;
		protected internal int DataLength = 0;
		protected internal Int64Codec Codec = null;
		protected internal int Position = 0;

		#region Constructors
		/// <summary>Creates a new, empty Packet.
		/// </summary>
		internal Packet()
		{
			// CreateCodec is virtual and called from the constructor, so a subclass override
			// decides the byte order before any data is set.
			Codec = CreateCodec();
		}

		/// <summary>
		/// Create and populate a new Packet with data.
		/// </summary>
		/// <param name="buffer">
		/// Data with which to initialize the buffer.
		/// </param>
		/// <param name="offset">
		/// Offset into 'buffer' at which to start.
		/// </param>
		/// <param name="length">
		/// Number of bytes to copy from 'buffer'.
		/// </param>
		/// <remarks>
		/// The entire buffer is considered valid, and is available for
		/// reading.
		/// </remarks>
		internal Packet(byte[] buffer, int offset, int length) : this()
		{
			SetSegment(buffer, offset, length);
		}
		/// <summary> 	
		/// Create and populate a new Packet with data.
		/// </summary>
		/// <param name ="buffer">
		///  Data with which to initialize the buffer.
		/// </param>
		internal Packet(byte[] buffer) : this(buffer, 0, buffer.Length)
		{
        }

        /// <summary>Creates a new, empty new Packet of a given size.</summary>
		/// <param name="size">
		/// Size of the internal buffer to create.
		/// </param>
		internal Packet(int size) : this(new byte[size])
		{				
			// SetBuffer counted the whole new array as data; resetting to zero turns it into empty
			// capacity that sequential writes fill from the start.
			DataLength = 0;
		}
		#endregion

		#region Protected members
		/// <summary>
		/// Return the codec used to store numbers.
		/// </summary>
		/// <returns>
		/// Always returns a big-endian codec.
		/// </returns>
		protected internal virtual Int64Codec CreateCodec()
		{
            Int64Codec codec = new BigEndianCodec();

			return codec;
		}
		#endregion

		#region Data replacement methods

		/// <summary>
		/// Replace the existing buffer with a copy of a portion of another.
		/// </summary>
		/// <param name="buffer">
		/// Data with which to initialize the buffer.
		/// </param>
		/// <param name="offset">
		/// Offset into 'buffer' at which to start.
		/// </param>
		/// <param name="length">
		/// Number of bytes to copy from 'buffer'.
		/// </param>
		/// <remarks>
		/// The buffer repesents all available data, and is considered
		/// valid.
		/// </remarks>
		public void SetSegment(byte[] buffer, int offset, int length)
		{
			// The array is used as is, without a copy, only when the whole of it is wanted; the
			// caller and this packet then share it.
			if ( offset != 0 || length != buffer.Length )
				SetBuffer(ByteConverter.Slice(buffer, offset, length));
			else
				SetBuffer(buffer);
		}


		/// <summary>
		/// Replace the existing buffer with another.
		/// </summary>
		/// <param name="buffer">
		/// Data with which to initialize the buffer.
		/// </param>
		/// <remarks>
		/// The buffer replaces the current one and all data, if any, it
		/// contains.  The new buffer repesents all available data, and
		/// is considered valid.
		/// </remarks>
		public void SetBuffer(byte[] buffer)
		{
			// Position is left unchanged, so reading or writing after a replacement continues from
			// the old offset.
			Buffer = buffer;
            DataLength = buffer.Length;
		}
		#endregion
		#region Index write routines
		/// <summary>Store 1 byte at index.
		/// </summary>
		/// <param name="index">
		/// Index, from 0 to (buffer.Length-1), at which to store the byte.
		/// </param>
		/// <param name="value">
		/// Value to store.
		/// </param>
		public void SetByte(int index, byte value)
		{
			Buffer[index] = value;
		}	

		/// <summary>
		/// Return the 1-byte value stored at index.
		/// </summary>
		/// <param name="index">
		/// Location at which to retrieve the value.
		/// </param>
		public byte GetByteAt(int index)
		{
			byte result;
			result = Buffer[index];
			return result;			
		}
		/// <summary>Stores 2 bytes at index.</summary>
		public void PutInt16At(int index, long value)
		{							
			Codec.WriteInt64(value, Buffer, index, 2);			
		}

		/// <summary>
		/// returns 2 bytes stored at index.        
		/// </summary>
		/// <param name="index">
		/// Index Position
		/// </param>
		/// <returns>
		/// 2 byte integer stored at index
		/// </returns>
		public int GetInt16At(int index)
		{
			int result;			
			// The cast to short sign-extends the two bytes, so 0xFFFF comes back as -1 rather than
			// 65535.
			result = (short)Codec.ReadInt64(Buffer, index, 2);
			return result;
		}

		/// <summary>Stores 4 bytes at index.</summary>
		public void PutInt32At(int index, long value)
		{
			Codec.WriteInt64(value, Buffer, index, 4);
		}

		/// <summary>
		/// returns 4 bytes stored at index.
		/// </summary>
		/// <param name="index">
		/// Index Position
		/// </param>
		/// <returns>
		/// 4 byte integer stored at index
		/// </returns>
		public int GetInt32At(int index)
		{
			int result;			
            result = (int)Codec.ReadInt64(Buffer, index, 4);
            return result;
		}
		
		/// <summary>Stores 3 bytes at index.</summary>
		public void PutInt24At(int index, int value)
		{
			Codec.WriteInt64(value, Buffer, index, 3);
		}

		/// <summary>
		/// returns 3 bytes stored at index.
		/// </summary>
		/// <param name="index">
		/// Index Position
		/// </param>
		/// <returns>
		/// 3 byte integer stored at index
		/// </returns>
		public int GetInt24At(int index)
		{
			int result;			
			result = (int)Codec.ReadInt64(Buffer, index, 3);
			return result;
		}

		/// <summary>Stores 8 bytes at index.</summary>
		public void PutInt64At(int index, long value)
		{			
			Codec.WriteInt64(value, Buffer, index, 8);
		}

		/// <summary>
		/// returns 8 bytes at stored in index.
		/// </summary>
		/// <param name="index">
		/// Index Position
		/// </param>
		/// <returns>
		/// Long value stored at index
		/// </returns>
		public long GetInt64At(int index)
		{
			long result;			
			result = Codec.ReadInt64(Buffer, index, 8);
			return result;
		}		

		/// <summary>
		/// Stores the bytes of byteArray at index.
		/// </summary>
		/// <param name="index">
		/// Index position
		/// </param>
		/// <param name="byteArray">
		/// Byte array
		/// </param>
		public void PutArrayAt(int index, byte[] byteArray)
		{
			PutSegmentAt(index, byteArray, 0, byteArray.Length);
		}

		/// <summary>
		/// Stores the bytes from byteArray at index.
		/// </summary>
		/// <param name="index">
		/// Index position
		/// </param>
		/// <param name="byteArray">
		/// Byte array
		/// </param>
		/// <param name="offset">
		/// Offset 
		/// </param>
		/// <param name="length">
		/// Length
		/// </param>
		public void PutSegmentAt(int index, byte[] byteArray, int offset, int length)
		{
			ArrayCopier.Copy (byteArray, offset, Buffer, index, length);
		}

		/// <summary>
		/// Returns a byte array copied from the buffer
		/// </summary>
		/// <param name="index">
		/// Index
		/// </param>
		/// <param name="byteLength">
		/// Number of bytes to copy
		/// </param>
		/// <returns>
		/// Byte Array
		/// </returns>
		public byte [] GetBytesAt(int index, int byteLength)
		{
			byte [] result;			
			result = ByteConverter.Slice (Buffer, index, byteLength);
			return result;
		}
		#endregion
		#region Properties		
		/// <summary>
        /// Returns the logical size of this buffer
        /// </summary>
        /// <returns>
        /// Logical size of buffer
        /// </returns>
		public virtual int GetDataLength()
        {
            int length = (DataLength);            
            return length;
        }

		/// <summary>
		/// Copies bytes from the buffer into another array, limited to the
		/// available data and the room in the destination.
		/// </summary>
		public virtual void CopyRangeTo(int sourceOffset, int length, byte[] destination, int destinationOffset)
		{
			// Limits the copy first by the data still available after sourceOffset, then by the
			// room left in the destination after destinationOffset, so neither array is overrun.
			length = CryptoParameters.GetMinimum(((DataLength - sourceOffset)), length, 944, 943);
			length = CryptoParameters.GetMinimum(((destination.Length - destinationOffset)), length, 960, 991);
			ArrayCopier.Copy (Buffer, sourceOffset, destination, destinationOffset, length);
		}
		#endregion
		#region Buffer Read methods
		
		/// <summary>
		/// Returns the data offset
		/// </summary>
		/// <returns>
		/// data offset
		/// </returns>
		public int GetPosition()
		{			
			int result = Position;			
			return result;						
		}

		/// <summary>
		/// Resets the reading offset to zero
		/// </summary>
		public void ResetPosition()
		{
			Position = 0;
		}

		/// <summary>
		/// Returns all available data as an array
		/// </summary>
		/// <returns>
		/// Buffer as an array
		/// </returns>
		public virtual byte[] ToArray()
		{
			byte [] result;
			// When the data fills the whole array, the array itself is returned rather than a
			// copy, and changes to it show up in this packet.
			if(DataLength == Buffer.Length)
			{
				result =Buffer;
			}
			else
			{
				result =ByteConverter.Slice(Buffer, 0, DataLength);
			}
			return result;			
		}		

		/// <summary>
		/// Returns the entire buffer as an array.
		/// </summary>
		/// <remarks>
		/// This may be larger than the available data.  It is not a copy
		/// of the buffer.
		/// </remarks>
		public byte[] GetBuffer()
		{
			byte[] result = Buffer;
			return result;
		}

		/// <summary>
		/// Returns a copy of the available data starting at index.
		/// </summary>
		public byte[] SliceFrom(int index)
		{
			// Copies from index up to DataLength, not to the end of the array.
			byte[] result = ByteConverter.Slice(Buffer, index, DataLength - index);
			return result;
		}
		#endregion
		#region Sequential write methods

		/// <summary>
		/// Grows the buffer so that count bytes can be written at the current position.
		/// </summary>
		protected internal void EnsureCapacity(int count)
		{
			// The number of bytes by which Position plus count runs past the end of the array;
			// zero or less means it already fits.
			int missing = Position + count - Buffer.Length;
			if (missing > 0)
			{
				// Grows by exactly the shortfall, with no extra headroom, so a run of small writes
				// reallocates on each one.
				byte[] grown = new byte[Buffer.Length + missing];
				// Only the bytes before Position are carried into the new array.
				ArrayCopier.Copy(Buffer, 0, grown, 0, Position);
				Buffer = grown;
			}
		}

		/// <summary>
		/// Writes all bytes of an array.
		/// </summary>
		public void WriteBytes(byte[] bytes)
		{
			WriteRange(bytes, 0, bytes.Length);
		}

		/// <summary>
		/// Writes a range of an array.
		/// </summary>
		public void WriteRange(byte[] bytes, int offset, int length)
		{
			EnsureCapacity(length);
			ArrayCopier.Copy(bytes, offset, Buffer, Position, length);
			// Position and DataLength advance together, so sequential writes always append the
			// data at the end.
			Position += length;
			DataLength += length;
		}

		/// <summary>
		/// Writes a string followed by a null terminator.
		/// </summary>
		public void WriteCString(string value)
		{
			byte[] bytes = ByteConverter.GetBytes(value);
			int length = 0;
			// Counts bytes up to the first zero byte; anything after an embedded zero is not
			// written, and that zero is copied as the terminator.
			while (length < bytes.Length && bytes[length] != 0)
			{
				length++;
			}
			WriteRange(bytes, 0, length < bytes.Length ? length + 1 : length);
			// The terminator is appended only when the encoded string had no zero byte of its own.
			if (length == bytes.Length)
			{
				WriteByteFromInt(0);
			}
		}

		/// <summary>
		/// Writes a boolean as one byte.
		/// </summary>
		public void WriteBool(bool value)
		{
			WriteByte((byte)(value ? 1 : 0));
		}

		/// <summary>
		/// Writes the low byte of an integer.
		/// </summary>
		public void WriteByteFromInt(int value)
		{
			WriteByte((byte)value);
		}

		/// <summary>
		/// Writes one byte.
		/// </summary>
		public void WriteByte(byte value)
		{
			EnsureCapacity(1);
			Buffer[Position++] = value;
			DataLength++;
		}

		/// <summary>Writes 2 bytes.</summary>
		public void WriteInt16(int value)
		{
			WriteNumber(value, 2);
		}

		/// <summary>Writes 2 bytes.</summary>
		public void WriteShort(short value)
		{
			WriteNumber(value, 2);
		}

		/// <summary>Writes 2 bytes.</summary>
		public void WriteInt16Long(long value)
		{
			WriteNumber(value, 2);
		}

		/// <summary>Writes 3 bytes.</summary>
		public void WriteInt24(int value)
		{
			WriteNumber(value, 3);
		}

		/// <summary>Writes 4 bytes.</summary>
		public void WriteInt32(int value)
		{
			WriteNumber(value, 4);
		}

		/// <summary>Writes 4 bytes.</summary>
		public void WriteInt32Long(long value)
		{
			WriteNumber(value, 4);
		}

		/// <summary>Writes 8 bytes.</summary>
		public void WriteInt64(long value)
		{
			WriteNumber(value, 8);
		}

		private void WriteNumber(long value, int size)
		{
			EnsureCapacity(size);
			// Writes the low size bytes of value in the codec's byte order; higher bytes are
			// dropped.
			Codec.WriteInt64(value, Buffer, Position, size);
			Position += size;
			DataLength += size;
		}

		/// <summary>
		/// Writes part of a string as a length-prefixed block.
		/// </summary>
		public void WriteSubstring(string value, int start, int length)
		{
			WriteBlock(ByteConverter.GetBytes(StringSlicer.Substring(value, start, length)));
		}

		/// <summary>
		/// Writes a string in the given character set as a length-prefixed block.
		/// </summary>
		public void WriteStringPair(string value, string charset)
		{
			WriteBlock(ByteConverter.GetBytes(value, charset));
		}

		/// <summary>
		/// Writes a string as a length-prefixed block.
		/// </summary>
		public void WriteString(string value)
		{
			WriteBlock(ByteConverter.GetBytes(value));
		}

		/// <summary>
		/// Writes an array as a length-prefixed block.
		/// </summary>
		public virtual void WriteBlock(byte[] bytes)
		{
			WritePrefixedBlock(bytes, 0, bytes.Length);
		}

		/// <summary>
		/// Writes a 4-byte length followed by the bytes.
		/// </summary>
		public void WritePrefixedBlock(byte[] bytes, int offset, int length)
		{
			// Reserves room for the 4-byte prefix and the body together, so the two writes that
			// follow find the space already there.
			EnsureCapacity(length + 4);
			// The prefix holds the byte count of the body, not a character count, and uses the
			// packet's codec byte order.
			WriteInt32(length);
			WriteRange(bytes, offset, length);
		}

		/// <summary>
		/// Writes count filler bytes.
		/// </summary>
		public void Defaults(int count)
		{
			EnsureCapacity(count);
			// Position and DataLength then move past the filled bytes, as with any other write.
			BufferFiller.Fill(Buffer, Position, count);
			Position += count;
			DataLength += count;
		}
		#endregion
		#region Sequential read methods

		/// <summary>
		/// Throws when fewer than count bytes remain to be read.
		/// </summary>
		protected internal void EnsureAvailable(int count)
		{
			// Checked against DataLength, not the array length, so unused capacity can never be
			// read as data.
			if (Position + count > DataLength)
			{
				throw new ServiceException(0, "Packet too short.");
			}
		}

		/// <summary>
		/// Reads up to length bytes into an array.
		/// </summary>
		/// <returns>
		/// Number of bytes read
		/// </returns>
		public int ReadInto(byte[] destination, int offset, int length)
		{
			// Clamps the count to what remains, so this returns fewer bytes near the end instead
			// of throwing.
			length = CryptoParameters.GetMinimum(DataLength - Position, length, 72, 87);
			ArrayCopier.Copy(Buffer, Position, destination, offset, length);
			Position += length;
			int result = length;
			return result;
		}

		/// <summary>
		/// Reads count bytes.
		/// </summary>
		public byte[] ReadBytes(int count)
		{
			// Throws before allocating, so a short packet never yields a partly filled array.
			EnsureAvailable(count);
			byte[] result = new byte[count];
			ReadInto(result, 0, count);
			return result;
		}

		/// <summary>
		/// Reads all remaining bytes.
		/// </summary>
		public byte[] ReadRemaining()
		{
			// With nothing left this reads zero bytes and returns an empty array.
			byte[] result = ReadBytes(DataLength - Position);
			return result;
		}

		/// <summary>
		/// Reads a null-terminated string.
		/// </summary>
		public string ReadCString()
		{
			int end = Position;
			while (end < DataLength && Buffer[end] != 0)
			{
				end++;
			}
			if (end >= DataLength)
			{
				throw new ServiceException(0, "Could not find null terminator for string.");
			}
			string result = ByteConverter.GetString(Buffer, Position, end - Position);
			// Skips the terminator as well as the text.
			Position = end + 1;
			return result;
		}

		/// <summary>
		/// Reads one byte as a boolean.
		/// </summary>
		public bool ReadBool()
		{
			bool result = ReadByte() != 0;
			return result;
		}

		/// <summary>
		/// Reads one byte.
		/// </summary>
		public byte ReadByte()
		{
			EnsureAvailable(1);
			byte result = Buffer[Position++];
			return result;
		}

		/// <summary>
		/// Reads an integer of size bytes.
		/// </summary>
		public long ReadInteger(int size)
		{
			// Size is 1 to 8; Position moves only after the check and the read both succeed.
			EnsureAvailable(size);
			long result = Codec.ReadInt64(Buffer, Position, size);
			Position += size;
			return result;
		}

		/// <summary>Reads 2 bytes.</summary>
		public short ReadInt16()
		{
			// Same sign extension as GetInt16At: 0x8000 reads as -32768.
			short result = (short)ReadInteger(2);
			return result;
		}

		/// <summary>Reads 3 bytes.</summary>
		public int ReadInt24()
		{
			int result = (int)ReadInteger(3);
			return result;
		}

		/// <summary>Reads 4 bytes.</summary>
		public int ReadInt32()
		{
			int result = (int)ReadInteger(4);
			return result;
		}

		/// <summary>Reads 8 bytes.</summary>
		public long ReadInt64()
		{
			long result = ReadInteger(8);
			return result;
		}

		/// <summary>
		/// Reads a length-prefixed string in the given character set.
		/// </summary>
		public string ReadStringWithEncoding(string charset)
		{
			string result = ByteConverter.GetString(ReadBlock(), charset);
			return result;
		}

		/// <summary>
		/// Reads a length-prefixed string.
		/// </summary>
		public string ReadString()
		{
			string result = ByteConverter.GetString(ReadBlock());
			return result;
		}

		/// <summary>
		/// Reads a block prefixed by its 4-byte length.
		/// </summary>
		public virtual byte[] ReadBlock()
		{
			// The 4-byte length is read first and moves Position onto the body; if the body is
			// short, the length has already been consumed when the exception is thrown.
			byte[] result = ReadBytes(ReadInt32());
			return result;
		}

		/// <summary>
		/// Reads a bit string prefixed by its 4-byte length in bits.
		/// </summary>
		public virtual byte[] ReadBits()
		{
			// Converts a length in bits to whole bytes, rounding up: 0 bits reads 0 bytes, 8 bits
			// reads 1, 9 bits reads 2.
			byte[] result = ReadBytes((ReadInt32() + 7) / 8);
			return result;
		}
		#endregion
	}
}
