/*
 * Builds and parses packets in one growable byte array. A single cursor, position, is shared by
 * writes and reads, and length counts the valid bytes. Writers append raw bytes, big-endian
 * integers, fixed-width padded text and blocks prefixed by a 4-byte count, growing the array
 * through EnsureCapacity. Readers call EnsureReadable first and throw ConnectionException "Packet
 * too short." when position plus the request passes length. A buffer built with a header reserves
 * 4 leading bytes for WriteHeader, and SetBuffer leaves position untouched, so reading from the
 * start relies on position already being zero.
 */
using System;
using System.Security.Cryptography;

namespace QuadeRix
{
	
	internal sealed class PacketBuffer
	{
		
		/// <summary>
		/// Combines two bytes into an unsigned big-endian value in 0..65535; for example high 0x01
		/// and low 0x2C give 300.
		/// </summary>
		public static int ToInt16Big(byte high, byte low)
		{
			int value = (int)((high & 0xFF) << 8 | low & 0xFF);
			return value;
		}

		/// <summary>
		/// If creating the generator throws, the exception is discarded and Rng stays null.
		/// </summary>
		static PacketBuffer()
		{
			PacketBuffer.Rng = null;
			try
			{
				PacketBuffer.Rng = MelmeTro.api.profile_rsd.CreateRandomGenerator(111, '5');
			}
			catch (Exception)
			{
			}
		}
		
		/// <summary>
		/// With a header, 4 zero bytes are written first, so position and length both start at 4
		/// and the body follows them.
		/// </summary>
		internal PacketBuffer(bool withHeader)
		{
			bool flag = !withHeader;
			if (!flag)
			{
				this.WriteBytes(new byte[4]);
			}
			else
			{
				this.buffer = SessionBase.emptyBytes;
			}
		}
		
		internal void Reset()
		{
			this.position = 0;
			this.length = 0;
			this.buffer = SessionBase.emptyBytes;
		}

		public void SetBuffer(byte[] data)
		{
			this.buffer = data;
			this.length = data.Length;
		}
		
		/// <summary>
		/// Assumes the 4-byte header is present; a buffer built without one still reports 4 less
		/// than its length.
		/// </summary>
		public int PayloadLength()
		{
			int payload = this.length - 4;
			return payload;
		}
		
		/// <summary>
		/// When the array is exactly full, the internal array itself is returned, so the caller and
		/// this buffer share it. Otherwise the first length bytes are sliced out.
		/// </summary>
		public byte[] GetBytes()
		{
			byte[] bytes;
			bool flag = this.length == this.buffer.Length;
			if (flag)
			{
				bytes = this.buffer;
			}
			else
			{
				bytes = (byte[])EncodingHelper.SliceBytes(this.buffer, 0, this.length);
			}
			return bytes;
		}
		
		public byte[] Slice(int start, int count)
		{
			System.Array slice = EncodingHelper.SliceBytes(this.buffer, start, count);
			return (byte[])slice;
		}

		public int GetPosition()
		{
			int current = this.position;
			return current;
		}
		
		/// <summary>
		/// Byte 0 becomes 16 and bytes 1 to 3 hold buffer.Length (not length) as a 24-bit
		/// big-endian number; an array of 300 bytes gives 16, 0, 1, 44, and higher bits are
		/// dropped.
		/// </summary>
		public void WriteHeader()
		{
			byte[] header = new byte[]
			{
				16,
				(byte)((this.buffer.Length & 16711680) >> 16),
				(byte)((this.buffer.Length & 65280) >> 8),
				(byte)(this.buffer.Length & 255)
			};
			for (int i = 0; i < header.Length; i++)
			{
				this.buffer[i] = header[i];
			}
		}
		
		/// <summary>
		/// missing is how far length plus count overshoots the array. When length equals
		/// buffer.Length, as after every growth, the new array is exactly length + count long, e.g.
		/// length 4 and count 2 give 6. Only the first length bytes are copied over.
		/// </summary>
		protected internal void EnsureCapacity(int count)
		{
			int missing = this.length + count - this.buffer.Length;
			bool flag = missing <= 0;
			if (!flag)
			{
				byte[] grown = new byte[this.length + missing];
				UtilityHelpers.CopyArray(this.buffer, 0, grown, 0, this.length);
				this.buffer = grown;
			}
		}

		public void WriteBytes(byte[] data)
		{
			this.WriteRange(data, 0, data.Length);
		}

		/// <summary>
		/// Capacity is reckoned from length but the copy lands at position; both counters then
		/// advance by count.
		/// </summary>
		public void WriteRange(byte[] data, int offset, int count)
		{
			this.EnsureCapacity(count);
			UtilityHelpers.CopyArray(data, offset, this.buffer, this.position, count);
			this.position += count;
			this.length += count;
		}
		
		/// <summary>
		/// Writes the encoded bytes with no terminator or length prefix.
		/// </summary>
		public void WriteText(string value)
		{
			byte[] bytes = (byte[])EncodingHelper.EncodeDefault(value);
			this.EnsureCapacity(bytes.Length);
			this.WriteBytes(bytes);
		}

		/// <summary>
		/// Throws ConnectionException 202 naming fieldName when value is longer than size.
		/// Otherwise it appends one space at a time until the length equals size, so "AB" with size
		/// 5 is written followed by three spaces.
		/// </summary>
		public void WriteBoundedString(string value, int size, string fieldName)
		{
			bool flag = EncodeStream.GetStringLength<string>(value, 934, 913) <= size;
			if (!flag)
			{
				int code = 202;
				object[] parts = new object[4];
				parts[0] = fieldName;
				parts[1] = " is too long.  Must be no larger than ";
				parts[2] = size;
				parts[3] = " characters.";
				throw new ConnectionException(code, MelmeTro.includes.as2PortSettingsForm_rst.ConcatArgsAsString(parts, 780, '\u034F'));
			}
			while (EncodeStream.GetStringLength<string>(value, 320, 375) < size)
			{
				value = PathAndCryptoSupport.JoinPaths<string, string>(value, " ", 446, 409);
			}
			this.WriteText(value);
		}

		/// <summary>
		/// The text form of value must fit in size, else ConnectionException 202 is thrown. Shorter
		/// text gets leading "0" characters, so 42 with size 5 becomes "00042".
		/// </summary>
		public void WriteNumericText(long value, int size, string fieldName)
		{
			string text = (string)MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", value, 75, 70);
			bool flag = EncodeStream.GetStringLength<string>(text, 9, 62) <= size;
			if (!flag)
			{
				throw new ConnectionException(202, PathAndCryptoSupport.JoinPaths<string, string>(fieldName, " value is too large.", 437, 402));
			}
			while (text.Length < size)
			{
				text = PathAndCryptoSupport.JoinPaths<string, string>("0", text, 598, 625);
			}
			this.WriteText(text);
		}

		public void WriteBool(bool value)
		{
			this.WriteByte((byte)(value ? 1 : 0));
		}

		public void WriteByteValue(int value)
		{
			this.WriteByte((byte)value);
		}
		
		public void WriteByte(byte value)
		{
			this.EnsureCapacity(1);
			byte[] array = this.buffer;
			int index;
			this.position = (index = this.position) + 1;
			array[index] = value;
			this.length++;
		}

		public void WriteUInt16(int value)
		{
			this.WriteInteger((long)value, 2);
		}

		public void WriteInt16(short value)
		{
			this.WriteInteger((long)value, 2);
		}

		public void WriteInt32(int value)
		{
			this.WriteInteger((long)value, 4);
		}

		public void WriteInt64(long value)
		{
			this.WriteInteger(value, 8);
		}

		/// <summary>
		/// Shared by every integer width: grows for size bytes, stores value big-endian at position
		/// and advances both counters.
		/// </summary>
		private void WriteInteger(long value, int size)
		{
			this.EnsureCapacity(size);
			PacketBuffer.PutBigEndian(value, this.buffer, this.position, size);
			this.position += size;
			this.length += size;
		}
		
		/// <summary>
		/// Fills from the last byte backwards, taking the low 8 bits each step, so 0x1234 with size
		/// 2 gives 0x12, 0x34. Bits beyond size bytes are dropped, and the arithmetic shift makes
		/// -1 fill every byte with 0xFF.
		/// </summary>
		public static void PutBigEndian(long value, byte[] target, int offset, int size)
		{
			for (int index = offset + size - 1; index >= offset; index--)
			{
				target[index] = (byte)(value & 255L);
				value >>= 8;
			}
		}
		
		public void WriteTextField(string value)
		{
			this.WriteBlock((byte[])EncodingHelper.EncodeDefault(value));
		}
		
		public void WriteBlock(byte[] data)
		{
			this.WriteSizedBlock(data, 0, data.Length);
		}
		
		/// <summary>
		/// The layout is a 4-byte big-endian count followed by count bytes, the order ReadBlock
		/// reads back.
		/// </summary>
		public void WriteSizedBlock(byte[] data, int offset, int count)
		{
			this.EnsureCapacity(count + 4);
			this.WriteInt32(count);
			this.WriteRange(data, offset, count);
		}
		
		/// <summary>
		/// Bytes come from the shared Rng into a temporary array, which is then copied at position.
		/// </summary>
		public void WriteRandomBytes(int count)
		{
			this.EnsureCapacity(count);
			byte[] randomBytes = new byte[count];
			PpmdEncodeStream.FillNonZeroRandom<RandomNumberGenerator>(PacketBuffer.Rng, randomBytes, 18, 67);
			UtilityHelpers.CopyArray(randomBytes, 0, this.buffer, this.position, count);
			this.position += count;
			this.length += count;
		}
		
		protected internal void EnsureReadable(int count)
		{
			bool flag = this.position + count <= this.length;
			if (!flag)
			{
				throw new ConnectionException(0, "Packet too short.");
			}
		}
		
		public byte[] ReadBytes(int count)
		{
			this.EnsureReadable(count);
			byte[] array = new byte[count];
			this.ReadInto(array, 0, count);
			byte[] result = array;
			return result;
		}

		/// <summary>
		/// Unlike ReadBytes, this never checks readability: count is clamped to the bytes left
		/// before length, and the number actually copied is returned.
		/// </summary>
		public int ReadInto(byte[] target, int offset, int count)
		{
			count = MathHelper.ComputeMinimum(this.length - this.position, count, 197, 195);
			UtilityHelpers.CopyArray(this.buffer, this.position, target, offset, count);
			this.position += count;
			int result = count;
			return result;
		}

		/// <summary>
		/// Scans from position for a zero byte and throws if none comes before length. The bytes
		/// before the zero are decoded, and position is left on the zero byte itself, not past it.
		/// </summary>
		public string ReadString()
		{
			int index = 0;
			for (index = this.position; index < this.length && this.buffer[index] != 0; index++)
			{
			}
			bool flag = index >= this.length;
			if (flag)
			{
				string message = "Could not find null terminator for string.";
				throw new ConnectionException(0, message);
			}
			string value = EncodingHelper.DecodeRangeText(this.buffer, this.position, index - this.position);
			this.position = index;
			return value;
		}
		
		public bool ReadBool()
		{
			bool flag = this.ReadByte() == 0;
			bool result = !flag;
			return result;
		}
		
		public byte ReadByte()
		{
			this.EnsureReadable(1);
			byte[] array = this.buffer;
			int index;
			this.position = (index = this.position) + 1;
			byte result = array[index];
			return result;
		}
		
		/// <summary>
		/// Reads at an absolute index, ignoring position and length, and does not move the cursor.
		/// </summary>
		public byte PeekByte(int index)
		{
			byte result = this.buffer[index];
			return result;
		}

		/// <summary>
		/// ReadInt16 and ReadInt32 cast this result down to their width.
		/// </summary>
		private long ReadInteger(int size)
		{
			this.EnsureReadable(size);
			long value = EncodingHelper.ReadBigEndianRange(this.buffer, this.position, size);
			this.position += size;
			long result = value;
			return result;
		}
		
		public short ReadInt16()
		{
			short result = (short)this.ReadInteger(2);
			return result;
		}

		public int ReadInt32()
		{
			int result = (int)this.ReadInteger(4);
			return result;
		}

		public long ReadInt64()
		{
			long result = this.ReadInteger(8);
			return result;
		}
		
		public byte[] ReadBlock()
		{
			return this.ReadBytes(this.ReadInt32());
		}
		
		public string ReadText()
		{
			return EncodingHelper.DecodeBytesToText(this.ReadBlock());
		}
		
		/// <summary>
		/// Decodes the whole buffer array, regardless of position and length.
		/// </summary>
		public string ReadRemainingText()
		{
			return EncodingHelper.DecodePlatformText(this.buffer);
		}

		/// <summary>
		/// Removes bytes start..end-1 before position by shifting the bytes from end up to position
		/// down to start, then pulls position back; length is left as is. Out-of-range arguments
		/// change nothing. Example: start 2, end 5, position 10 moves bytes 5..9 to 2..6 and leaves
		/// position at 7.
		/// </summary>
		internal PacketBuffer RemoveRange(int start, int end)
		{
			bool flag = 0 <= start && start < end && end <= this.position;
			if (flag)
			{
				UtilityHelpers.CopyArray(this.buffer, end, this.buffer, start, this.position - end);
				this.position -= end - start;
			}
			return this;
		}

		protected internal const int HeaderLength = 4;

		protected internal static RandomNumberGenerator Rng = null;

		/// <summary>
		/// May be longer than the valid data; length marks the end of written or received bytes,
		/// and position is the next byte to read or write.
		/// </summary>
		protected internal byte[] buffer = SessionBase.emptyBytes;

		protected internal int length = 0;

		protected internal int position = 0;
	}
}
