using System;

namespace EltaFen
{
    /// <summary>
	/// Growable byte buffer with a cursor, used to build and parse binary packets.
	/// </summary>
    internal class PacketBuffer
    {
        /// <summary>
        /// The internal backing byte[] to hold data.
        /// </summary>
        protected internal byte[] Data = TextProcessorBase.EmptyBytes;

        /// <summary>
        /// Number of bytes of the backing array that hold data.
        /// </summary>
        protected internal int Length = 0;

        /// <summary>
        /// The object that reads and writes integers in the backing array.
        /// </summary>
        protected internal Int64Converter Codec = null;

        /// <summary>
        /// Position within the backing data.
        /// </summary>
        protected internal int Position = 0;

        /// <summary>
        /// Default constructor.  This will invoke the factory method.
        /// </summary>
        internal PacketBuffer()
        {
            // Virtual call from the constructor: a subclass override runs before the subclass's
            // own constructor body, so it must not rely on subclass fields.
            Codec = this.CreateCodec();
        }

        /// <summary>
        /// Specialized constructor that explicitly sets the internal buffer to
        /// the specified bits using the specified offset and length.
        /// </summary>
        /// <param name="buffer">The source byte array.</param>
        /// <param name="offset">The position to begin copying from.</param>
        /// <param name="count">The length to copy.</param>
        internal PacketBuffer(byte[] buffer, int offset, int count) : this()
        {
            this.Assign(buffer, offset, count);
        }

        /// <summary>
        /// Specialized constructor that explicitly sets the internal buffer to
        /// the specified bytes.
        /// </summary>
        /// <param name="buffer">The internal backing byte array to hold the information.</param>
        internal PacketBuffer(byte[] buffer) : this(buffer, 0, buffer.Length)
        {
        }

        /// <summary>
        /// Specialized constructor that sets the internal buffer to an empty
        /// buffer of the given capacity.
        /// </summary>
        /// <param name="capacity">Integer value for length of interior buffer.</param>
        internal PacketBuffer(int capacity) : this(new byte[capacity])
        {
            // The chained constructor makes the whole new array count as data, so Length is reset
            // here to leave an empty buffer with the given capacity.
            Length = 0;
        }

        /// <summary>
        /// The factory method that creates the integer converter.
        /// </summary>
        /// <returns>The converter object reference.</returns>
        protected internal virtual Int64Converter CreateCodec()
        {
            // The byte order of every multi-byte read and write in this class comes from this
            // converter.
            Int64Converter codec = new NativeInt64Codec();
            return codec;
        }

        /// <summary>
        /// Sets the entire backing buffer to that specified in total.
        /// </summary>
        /// <param name="buffer">Setter data.</param>
        public void SetData(byte[] buffer)
        {
            // Keeps a reference to the caller's array without copying it. The cursor is left where
            // it was.
            Data = buffer;
            // The whole array counts as data, so Length becomes buffer.Length.
            Length = buffer.Length;
        }

        /// <summary>
        /// Sets the backing buffer using a total byte string with following offset and length.
        /// </summary>
        /// <param name="buffer">Total byte string, from which we take an interior portion.</param>
        /// <param name="offset">The position to begin copying from.</param>
        /// <param name="count">The length to copy.</param>
        public void Assign(byte[] buffer, int offset, int count)
        {
            // When the range covers the whole array, that array is adopted directly. Any other
            // range is copied first.
            bool whole = ((offset == 0) && (count == buffer.Length));
            if (whole)
            {
                this.SetData(buffer);
            }
            else
            {
                this.SetData(CertificateCodec.CopyBytesRange(buffer, offset, count));
            }
        }

        /// <summary>
        /// Set the specified byte at the specified offset.
        /// </summary>
        /// <param name="offset">Absolute position at which to set byte.</param>
        /// <param name="value">Byte to set.</param>
        public void SetByteAt(int offset, byte value)
        {
            // Absolute write: it ignores the cursor, does not grow the array and leaves Length
            // unchanged.
            Data[offset] = value;
        }

        /// <summary>
        /// Gets the specified byte at the specified offset.
        /// </summary>
        /// <param name="offset">Absolute position at which to get byte.</param>
        /// <returns>The byte in question.</returns>
        public byte PeekByte(int offset)
        {
            // Absolute read that is bounded by the array size, not by Length.
            byte value = Data[offset];
            return value;
        }

        /// <summary>
        /// Sets a 16-bit value at the specified offset.
        /// </summary>
        /// <param name="offset">Absolute position at which to set the value.</param>
        /// <param name="value">Value to set.</param>
        public void SetShortAt(int offset, long value)
        {
            // Absolute writes like this do not grow the buffer, so offset + 2 must already lie
            // within the backing array.
            Codec.WriteInt64(value, Data, offset, 2);
        }

        /// <summary>
        /// Gets a signed 16-bit value at the specified offset.
        /// </summary>
        /// <param name="offset">Absolute position at which to get the value.</param>
        public int GetShortAt(int offset)
        {
            // The cast to short sign-extends the two bytes. A stored 0xFFFF reads back as -1, not
            // 65535.
            int value = ((short)Codec.ReadInt64(Data, offset, 2));
            return value;
        }

        /// <summary>
        /// Sets a 32-bit value at the specified offset.
        /// </summary>
        /// <param name="offset">Absolute position at which to set the value.</param>
        /// <param name="value">Value to set.</param>
        public void SetInt32At(int offset, long value)
        {
            Codec.WriteInt64(value, Data, offset, 4);
        }

        /// <summary>
        /// Gets a 32-bit value at the specified offset.
        /// </summary>
        /// <param name="offset">Absolute position at which to get the value.</param>
        /// <returns>The value.</returns>
        public int GetInt32At(int offset)
        {
            // The cast to int keeps only the low 32 bits of what the codec returns.
            int value = ((int)Codec.ReadInt64(Data, offset, 4));
            return value;
        }

        /// <summary>
        /// Sets a 24-bit value at the specified offset.
        /// </summary>
        /// <param name="offset">Absolute position at which to set the value.</param>
        /// <param name="value">Value to set.</param>
        public void SetInt24At(int offset, int value)
        {
            Codec.WriteInt64(value, Data, offset, 3);
        }

        /// <summary>
        /// Gets a 24-bit value at the specified offset.
        /// </summary>
        /// <param name="offset">Absolute position at which to get the value.</param>
        /// <returns>The value.</returns>
        public int GetInt24At(int offset)
        {
            // The cast to int does not sign-extend from bit 23. The result is whatever the codec's
            // 3-byte read yields.
            int value = ((int)Codec.ReadInt64(Data, offset, 3));
            return value;
        }

        /// <summary>
        /// Sets a 64-bit value at the specified offset.
        /// </summary>
        /// <param name="offset">Absolute position at which to set the value.</param>
        /// <param name="value">Value to set.</param>
        public void SetInt64At(int offset, long value)
        {
            Codec.WriteInt64(value, Data, offset, 8);
        }

        /// <summary>
        /// Gets a 64-bit value at the specified offset.
        /// </summary>
        /// <param name="offset">Absolute position at which to get the value.</param>
        /// <returns>The value.</returns>
        public long GetInt64At(int offset)
        {
            long value = Codec.ReadInt64(Data, offset, 8);
            return value;
        }

        /// <summary>
        /// Copies the specified array of bytes into the buffer at the specified offset.
        /// </summary>
        /// <param name="offset">Absolute position at which to copy.</param>
        /// <param name="source">Bytes to copy.</param>
        public void SetBytesAt(int offset, byte[] source)
        {
            this.SetBytesRangeAt(offset, source, 0, source.Length);
        }

        /// <summary>
        /// Copies part of the specified array of bytes into the buffer at the specified offset.
        /// </summary>
        /// <param name="offset">Absolute position at which to copy.</param>
        /// <param name="source">Bytes to copy.</param>
        /// <param name="sourceOffset">Offset in the source.</param>
        /// <param name="count">Number of bytes to copy.</param>
        public void SetBytesRangeAt(int offset, byte[] source, int sourceOffset, int count)
        {
            // Copies into the existing array without growing it and without changing Position or
            // Length.
            ArrayCopier.w(source, sourceOffset, Data, offset, count);
        }

        /// <summary>
        /// Returns the specified byte subset as an array at the specified offset.
        /// </summary>
        /// <param name="offset">Absolute position at which to start.</param>
        /// <param name="count">Number of bytes to return.</param>
        /// <returns>The copied bytes.</returns>
        public byte[] GetBytesAt(int offset, int count)
        {
            // Returns a new array even when the range spans the whole buffer.
            byte[] bytes = CertificateCodec.CopyBytesRange(Data, offset, count);
            return bytes;
        }

        /// <summary>
        /// Get the current length of data in the backing object.
        /// </summary>
        /// <returns>Integer length of data.</returns>
        public virtual int GetLength()
        {
            int length = Length;
            return length;
        }

        /// <summary>
        /// Copies data of the backing object into an external array.
        /// </summary>
        /// <param name="offset">The location in the backing object from which to commence.</param>
        /// <param name="count">Length of data to copy.</param>
        /// <param name="target">External array to contain copy.</param>
        /// <param name="targetOffset">Offset in external array to contain copy.</param>
        public virtual void CopyRangeTo(int offset, int count, byte[] target, int targetOffset)
        {
            // Clamps count to the data left after offset, then to the room left in target, so
            // neither array is overrun by the count itself.
            count = ItemFilter.SmallerOf(Length - offset, count, '\u001B', 'E');
            count = ItemFilter.SmallerOf((target.Length - targetOffset), count, '\u00B7', '\u00E9');
            ArrayCopier.w(Data, offset, target, targetOffset, count);
        }

        /// <summary>
        /// Get the position of the cursor within the backing object.
        /// </summary>
        /// <returns>Integer position.</returns>
        public int GetPosition()
        {
            int position = Position;
            return position;
        }

        /// <summary>
        /// Resets the cursor to the first position.
        /// </summary>
        public void ResetPosition()
        {
            Position = 0;
        }

        /// <summary>
        /// Return the data of the current object as an array trimmed to its length.
        /// </summary>
        public virtual byte[] ToArray()
        {
            byte[] bytes;
            // When Length fills the backing array exactly, the array itself is returned without a
            // copy, so later writes to it change the buffer.
            bool exact = (Length == Data.Length);
            if (exact) {
                bytes = Data;
            } else {
                // Otherwise a copy of the first Length bytes is returned, and capacity past Length
                // is dropped.
                bytes = CertificateCodec.CopyBytesRange(Data, 0, Length);
            }
            return bytes;
        }

        /// <summary>
        /// Return the byte array backing the current object.
        /// </summary>
        public byte[] GetRawBuffer()
        {
            // Returns the live backing array. Its size can exceed Length, and it is replaced
            // whenever the buffer grows.
            byte[] bytes = Data;
            return bytes;
        }

        /// <summary>
        /// Return a copy of the data from the specified offset up to the data length.
        /// </summary>
        /// <param name="offset">Specifies the start within the internal backing buffer.</param>
        public byte[] ReadBytesFrom(int offset)
        {
            // Copies from offset up to Length. An offset equal to Length gives an empty array.
            byte[] bytes = CertificateCodec.CopyBytesRange(Data, offset, (Length - offset));
            return bytes;
        }

        /// <summary>
        /// Grow the interior buffer so that the specified number of bytes fit after the cursor.
        /// </summary>
        /// <param name="count">The number of bytes that must fit.</param>
        protected internal void EnsureCapacity(int count)
        {
            // Measured from the cursor rather than from Length, so the check assumes writes happen
            // at Position.
            int missing = ((Position + count) - Data.Length);
            bool grow = (missing > 0);
            if (grow) {
                // Grows to exactly the size needed, with no spare room, so a run of single-byte
                // writes reallocates once per byte.
                byte[] larger = new byte[(Data.Length + missing)];
                // Only the bytes before the cursor are carried over into the larger array.
                ArrayCopier.w(Data, 0, larger, 0, Position);
                Data = larger;
            }
        }

        /// <summary>
        /// Given an array of bytes, append it to the back of the current object.
        /// </summary>
        /// <param name="source">The array of bytes to be appended and read from.</param>
        public void AppendBytes(byte[] source)
        {
            this.AppendRange(source, 0, source.Length);
        }

        /// <summary>
        /// Given an array of bytes, append it to the back of the current object.
        /// </summary>
        /// <param name="source">The array of bytes to be appended and read from.</param>
        /// <param name="offset">The position in the source to begin reading.</param>
        /// <param name="count">The length of the data being read.</param>
        public void AppendRange(byte[] source, int offset, int count)
        {
            // Capacity is ensured before the copy, so Data may already be a new array by the time
            // the bytes are written.
            this.EnsureCapacity(count);
            ArrayCopier.w(source, offset, Data, Position, count);
            // The cursor and Length advance together, so appending assumes the cursor sits at the
            // end of the data.
            Position += count;
            Length += count;
        }

        /// <summary>
        /// Write the specified string as a null-terminated string to the backing object.
        /// </summary>
        /// <param name="text">String to write.</param>
        public void AppendCString(string text)
        {
            byte[] bytes = CertificateCodec.EncodeDefaultBytes(text);
            int count = 0;
            // Counts bytes up to the first zero byte, so encoded text is cut at an embedded NUL.
            while (count < bytes.Length && bytes[count] != 0)
            {
                count++;
            }
            this.AppendRange(bytes, 0, count);
            // A single 0 byte is written as the terminator, in place of any embedded NUL.
            this.WriteByteValue(0);
        }

        /// <summary>
        /// Put the specified boolean to the backing object.
        /// </summary>
        /// <param name="value">Boolean to write.</param>
        public void WriteBool(bool value)
        {
            // True is written as 1 and false as 0. ReadBool treats any non-zero byte as true.
            this.WriteByte((byte)(value ? 1 : 0));
        }

        /// <summary>
        /// Put the specified byte to the backing object.
        /// </summary>
        /// <param name="value">A byte to be pushed to the backing store.</param>
        public void WriteByteValue(int value)
        {
            // Only the low 8 bits are kept. For example, 0x1FF is written as 0xFF.
            this.WriteByte((byte)value);
        }

        /// <summary>
        /// Put the specified byte to the backing object.
        /// </summary>
        /// <param name="value">A byte to be pushed to the backing store.</param>
        public void WriteByte(byte value)
        {
            this.EnsureCapacity(1);
            byte[] buffer = Data;
            int index;
            // Claims the slot at the current cursor, then advances the cursor past it.
            Position = ((index = Position) + 1);
            buffer[index] = value;
            Length++;
        }

        /// <summary>
        /// Put a 16-bit value to the backing object.
        /// </summary>
        /// <param name="value">The 16-bit value to push to the backing store.</param>
        public void WriteIntAsShort(int value)
        {
            this.WriteNumber(value, 2);
        }

        /// <summary>
        /// Put a 16-bit value to the backing object.
        /// </summary>
        /// <param name="value">The 16-bit value to push to the backing store.</param>
        public void WriteShort(short value)
        {
            this.WriteNumber(value, 2);
        }

        /// <summary>
        /// Put a 16-bit value to the backing object.
        /// </summary>
        /// <param name="value">The 16-bit value to push to the backing store.</param>
        public void WriteLongAsShort(long value)
        {
            // Values outside 16 bits are truncated by the codec's 2-byte write.
            this.WriteNumber(value, 2);
        }

        /// <summary>
        /// Put a 24-bit value to the backing object.
        /// </summary>
        /// <param name="value">The 24-bit value to push to the backing store.</param>
        public void WriteInt24(int value)
        {
            this.WriteNumber(value, 3);
        }

        /// <summary>
        /// Put a 32-bit value to the backing object.
        /// </summary>
        /// <param name="value">The 32-bit value to push to the backing store.</param>
        public void WriteInt32(int value)
        {
            this.WriteNumber(value, 4);
        }

        /// <summary>
        /// Put a 32-bit value to the backing object.
        /// </summary>
        /// <param name="value">The 32-bit value to push to the backing store.</param>
        public void WriteLongAsInt32(long value)
        {
            this.WriteNumber(value, 4);
        }

        /// <summary>
        /// Put a 64-bit value to the backing object.
        /// </summary>
        /// <param name="value">The 64-bit value to push to the backing store.</param>
        public void WriteInt64(long value)
        {
            this.WriteNumber(value, 8);
        }

        /// <summary>
        /// Push an integral value of particular byte size to the internal backing store.
        /// </summary>
        /// <param name="value">Integral value to write.</param>
        /// <param name="size">Byte size in which to write.</param>
        private void WriteNumber(long value, int size)
        {
            this.EnsureCapacity(size);
            // The codec writes the low size bytes of value at the cursor, in its own byte order.
            Codec.WriteInt64(value, Data, Position, size);
            Position += size;
            Length += size;
        }

        /// <summary>
        /// Write part of the given string as a length-prefixed block.
        /// </summary>
        /// <param name="text">String from which a part is written.</param>
        /// <param name="offset">Specifies the offset in said wider string.</param>
        /// <param name="count">Specifies the length to read in said wider string.</param>
        public void WriteStringRange(string text, int offset, int count)
        {
            // The substring is taken before encoding, so offset and count are in characters, while
            // the prefix written is the encoded byte count.
            this.WriteBlock(CertificateCodec.EncodeDefaultBytes(ByteConverter.SubstringRange(text, offset, count)));
        }

        /// <summary>
        /// Write the given string in the named encoding as a length-prefixed block.
        /// </summary>
        /// <param name="text">Information string to be written as a length-prefixed string.</param>
        /// <param name="encodingName">Name of the encoding to use.</param>
        public void WriteEncodedString(string text, string encodingName)
        {
            // The length prefix is the byte count in the named encoding and can differ from the
            // character count.
            this.WriteBlock(CertificateCodec.EncodeWithEncodingName(text, encodingName));
        }

        /// <summary>
        /// Write the specified string as a length-prefixed string to the backing object.
        /// </summary>
        /// <param name="text">String to write.</param>
        public void WriteString(string text)
        {
            this.WriteBlock(CertificateCodec.EncodeDefaultBytes(text));
        }

        /// <summary>
        /// Write the given bytes as a length-prefixed block.
        /// </summary>
        /// <param name="bytes">Bytes to be written as a length-prefixed block.</param>
        public virtual void WriteBlock(byte[] bytes)
        {
            this.WriteLengthPrefixed(bytes, 0, bytes.Length);
        }

        /// <summary>
        /// Write the given bytes as a length-prefixed block.
        /// </summary>
        /// <param name="bytes">Bytes to be written as a length-prefixed block.</param>
        /// <param name="offset">Position in the specified byte[] to be written from.</param>
        /// <param name="count">Length in the specified byte[] to be written.</param>
        public void WriteLengthPrefixed(byte[] bytes, int offset, int count)
        {
            // Reserves room for the 4-byte prefix and the payload together, so the two writes
            // below cause at most one reallocation.
            this.EnsureCapacity((count + 4));
            // The prefix holds the payload length in bytes and does not include its own 4 bytes.
            this.WriteInt32(count);
            this.AppendRange(bytes, offset, count);
        }

        /// <summary>
        /// Fill the specified number of bytes at the cursor and advance past them.
        /// </summary>
        /// <param name="count">Number of bytes to fill.</param>
        public void WriteFill(int count)
        {
            this.EnsureCapacity(count);
            // The filled bytes still count toward Length, just like written data.
            KeyUtility.D(Data, Position, count);
            Position += count;
            Length += count;
        }

        /// <summary>
        /// Check whether the specified number of bytes is available between the cursor
        /// and the end of the data.
        /// </summary>
        /// <param name="count">Number of bytes needed.</param>
        protected internal void EnsureAvailable(int count)
        {
            // Bounded by Length, not by the array size, so capacity beyond the data never counts
            // as readable.
            bool available = ((Position + count) <= Length);
            if (!available) {
                throw new ArchiveException(0, "Packet too short.");
            }
        }

        /// <summary>
        /// Read up to the specified number of bytes at the cursor into an external array.
        /// </summary>
        /// <param name="target">Array receiving the bytes.</param>
        /// <param name="offset">Offset in the array at which to start.</param>
        /// <param name="count">Maximum number of bytes to read.</param>
        /// <returns>The number of bytes read.</returns>
        public int ReadInto(byte[] target, int offset, int count)
        {
            // Clamps count to the bytes between the cursor and Length, so a short read returns
            // fewer bytes instead of throwing.
            count = ItemFilter.SmallerOf((Length - Position), count, '\u03B3', '\u03ED');
            ArrayCopier.w(Data, Position, target, offset, count);
            Position += count;
            int read = count;
            return read;
        }

        /// <summary>
        /// Return the next given number of bytes as a byte array.
        /// </summary>
        /// <param name="count">The number of bytes to read.</param>
        public byte[] ReadBytes(int count)
        {
            // Unlike ReadInto, this fails with "Packet too short." when fewer than count bytes
            // remain, so the caller never gets a partly filled array.
            this.EnsureAvailable(count);
            byte[] bytes = new byte[count];
            this.ReadInto(bytes, 0, count);
            return bytes;
        }

        /// <summary>
        /// Get all bytes from the cursor to the end of the data.
        /// </summary>
        public byte[] ReadRemaining()
        {
            // Reads everything after the cursor. At the end of the data this is a zero-length read
            // and returns an empty array.
            byte[] bytes = this.ReadBytes((Length - Position));
            return bytes;
        }

        /// <summary>
        /// Return the next null-terminated text portion of this message as a String.
        /// </summary>
        public string ReadCString()
        {
            int end = Position;
            // Scans from the cursor for a zero byte and stops at Length if none is found.
            while (end < Length && Data[end] != 0)
            {
                end++;
            }
            if (end >= Length) {
                throw new ArchiveException(0, "Could not find null terminator for string.");
            }
            // Decodes only the bytes between the cursor and the terminator.
            string text = CertificateCodec.DecodeDefaultRange(Data, Position, (end - Position));
            // Moves the cursor one past the terminator, so the zero byte itself is consumed and is
            // not part of the returned text.
            Position = (end + 1);
            return text;
        }

        /// <summary>
        /// Get the next byte as a boolean.
        /// </summary>
        public bool ReadBool()
        {
            bool value = (this.ReadByte() != 0);
            return value;
        }

        /// <summary>
        /// Get the next byte.
        /// </summary>
        public byte ReadByte()
        {
            this.EnsureAvailable(1);
            byte[] buffer = Data;
            byte value;
            int index;
            // The cursor is advanced past the byte before it is returned.
            Position = ((index = Position) + 1);
            value = buffer[index];
            return value;
        }

        /// <summary>
        /// Returns the next integer of the given byte size as a long.
        /// </summary>
        /// <param name="size">Number of bytes to read.</param>
        public long ReadInteger(int size)
        {
            this.EnsureAvailable(size);
            // The cursor advances only after EnsureAvailable has passed, so a failed read leaves
            // the position unchanged.
            long value = Codec.ReadInt64(Data, Position, size);
            Position += size;
            long result = value;
            return result;
        }

        /// <summary>
        /// Returns the next 16-bit value as a short.
        /// </summary>
        public short ReadInt16()
        {
            short value = ((short)this.ReadInteger(2));
            return value;
        }

        /// <summary>
        /// Returns the next 24-bit value as an integer.
        /// </summary>
        public int ReadInt24()
        {
            int value = ((int)this.ReadInteger(3));
            return value;
        }

        /// <summary>
        /// Returns the next 32-bit value as an integer.
        /// </summary>
        public int ReadInt32()
        {
            int value = ((int)this.ReadInteger(4));
            return value;
        }

        /// <summary>
        /// Returns the next 64-bit value as a long.
        /// </summary>
        public long ReadInt64()
        {
            long value = this.ReadInteger(8);
            return value;
        }

        /// <summary>
        /// Decode a length-prefixed string in the named encoding.
        /// </summary>
        /// <param name="encodingName">Encoding to use to convert string from stream bytes.</param>
        public string ReadStringEncoded(string encodingName)
        {
            string text = CertificateCodec.DecodeWithNamedEncoding(this.ReadLengthPrefixedBytes(), encodingName);
            return text;
        }

        /// <summary>
        /// Decode a length-prefixed String from the backing byte stream.
        /// </summary>
        public string ReadString()
        {
            string text = CertificateCodec.DecodeDefaultText(this.ReadLengthPrefixedBytes());
            return text;
        }

        /// <summary>
        /// Read a length-prefixed block of bytes from the backing byte stream.
        /// </summary>
        public virtual byte[] ReadLengthPrefixedBytes()
        {
            // The 4-byte prefix goes through the codec, so its byte order depends on CreateCodec.
            // A negative prefix reaches new byte[] as a negative size.
            byte[] bytes = this.ReadBytes(this.ReadInt32());
            return bytes;
        }

        /// <summary>
        /// Read a bitmap whose bit count is given by a preceding 32-bit value.
        /// </summary>
        public virtual byte[] ReadBitmap()
        {
            // The prefix counts bits, and the size is rounded up to whole bytes. For example, 13
            // bits need (13 + 7) / 8 = 2 bytes.
            byte[] bytes = this.ReadBytes(((this.ReadInt32() + 7) / 8));
            return bytes;
        }

        /// <summary>
        /// Trims all leading occurrences of the given characters from the input string.
        /// </summary>
        /// <param name="text">Input string to trim.</param>
        /// <param name="trimChars">Characters to remove from the start.</param>
        /// <param name="key">Call key.</param>
        /// <param name="check">Call key check.</param>
        /// <returns>The trimmed string, or null when the keys do not match.</returns>
        internal static string TrimLeadingChars<T0>(T0 text, char[] trimChars, int key, char check)
        where T0 : class
        {
            // Returns null unless check XOR key equals 120, so both must come from the same call
            // site. For example, key 100 and check 28 give 100 ^ 28 = 120 and pass.
            if ((check ^ key) != 120)
            {
                return null;
            }
            // The generic parameter is cast back to string here, so any other class type passed as
            // text fails at this cast.
            return ((string)(object)text).TrimStart(trimChars);
        }
    }
}
