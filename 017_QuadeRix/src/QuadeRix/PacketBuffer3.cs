using System;

namespace QuadeRix
{
    /// <summary>
    /// Represents a packet.
    /// </summary>
    /// <invariant>this.Buffer != null</invariant>
    /// <invariant>this.Length >= 0</invariant>
    /// <invariant>this.Position >= 0</invariant>
    internal class PacketBuffer3
    {
        #region Protected internals

        /// <summary>
        /// Starts as a shared empty array, so a buffer built with the parameterless constructor
        /// allocates nothing until the first write grows it.
        /// </summary>
        protected internal byte[] Data = ProviderBase.EmptyBytes;

        protected internal int Length = 0;

        protected internal StreamAdapterBase Codec = null;

        protected internal int Position = 0;

        #endregion Protected internals

        #region Constructors

        internal PacketBuffer3()
        {
            // This virtual call runs before any derived constructor body, so an override must not
            // depend on fields set by a derived constructor.
            this.Codec = this.CreateCodec();
        }

        internal PacketBuffer3(byte[] buffer, int offset, int count) : this()
        {
            this.SetSegment(buffer, offset, count);
        }

        internal PacketBuffer3(byte[] buffer) : this(buffer, 0, buffer.Length)
        {
        }

        /// <summary>
        /// The array is preallocated capacity only. Length is reset to 0 so nothing counts as
        /// content until it is written.
        /// </summary>
        internal PacketBuffer3(int size) : this(new byte[size])
        {
            this.Length = 0;
        }

        #endregion Constructors

        #region Protected methods

        protected internal virtual StreamAdapterBase CreateCodec()
        {
            return new BlockAdapter() as StreamAdapterBase;
        }

        #endregion Protected methods

        #region Public methods and operators

        /// <postcondition>this.Buffer == value</postcondition>
        /// <postcondition>this.Length == value.Length</postcondition>
        public void SetBuffer(byte[] value)
        {
            this.Data = value;
            this.Length = value.Length;
        }

        /// <postcondition>this.Length == count</postcondition>
        public void SetSegment(byte[] buffer, int offset, int count)
        {
            // When the whole array is given, the caller's array itself becomes the buffer, and
            // later changes on either side show in the other. Any other range is copied into a new
            // array.
            if (offset == 0 && buffer.Length == count)
            {
                this.SetBuffer(buffer);
            }
            else
            {
                this.SetBuffer(DataCodec.SliceBytes(buffer, offset, count));
            }
        }

        public void PutByteAt(int pos, byte value)
        {
            this.Data[pos] = value;
        }

        public byte GetByteAt(int pos)
        {
            byte value = this.Data[pos];
            return value;
        }

        /// <summary>Writes to the packet.</summary>
        /// <param name="pos">The position to write to.</param>
        /// <param name="value">The value to write.</param>
        /// <invariant>this.Length == old(this.Length)</invariant>
        /// <invariant>this.Position == old(this.Position)</invariant>
        public void PutInt16At(int pos, long value)
        {
            this.Codec.WriteBlock(value, this.Data, pos, 2);
        }

        /// <summary>Reads from the packet.</summary>
        /// <param name="pos">The position to read from.</param>
        /// <invariant>this.Length == old(this.Length)</invariant>
        /// <invariant>this.Position == old(this.Position)</invariant>
        public int GetInt16At(int pos)
        {
            // The short cast sign-extends, so stored bytes whose 16-bit value is 0xFFFF come back
            // as -1, not 65535.
            int value = (short)this.Codec.ReadCount(this.Data, pos, 2);
            return value;
        }

        /// <summary>Writes to the packet.</summary>
        /// <param name="pos">The position to write to.</param>
        /// <param name="value">The value to write.</param>
        /// <invariant>this.Length == old(this.Length)</invariant>
        /// <invariant>this.Position == old(this.Position)</invariant>
        public void PutInt32At(int pos, long value)
        {
            this.Codec.WriteBlock(value, this.Data, pos, 4);
        }

        /// <summary>Reads from the packet.</summary>
        /// <param name="pos">The position to read from.</param>
        /// <invariant>this.Length == old(this.Length)</invariant>
        /// <invariant>this.Position == old(this.Position)</invariant>
        public int GetInt32At(int pos)
        {
            int value = (int)this.Codec.ReadCount(this.Data, pos, 4);
            return value;
        }

        /// <summary>Writes to the packet.</summary>
        /// <param name="pos">The position to write to.</param>
        /// <param name="value">The value to write.</param>
        /// <invariant>this.Length == old(this.Length)</invariant>
        /// <invariant>this.Position == old(this.Position)</invariant>
        public void PutInt24At(int pos, int value)
        {
            this.Codec.WriteBlock(value, this.Data, pos, 3);
        }

        /// <summary>Reads from the packet.</summary>
        /// <param name="pos">The position to read from.</param>
        /// <invariant>this.Length == old(this.Length)</invariant>
        /// <invariant>this.Position == old(this.Position)</invariant>
        public int GetInt24At(int pos)
        {
            // There is no sign cast here, unlike the 16-bit read, so the result is whatever
            // ReadCount returns for 3 bytes.
            int value = (int)this.Codec.ReadCount(this.Data, pos, 3);
            return value;
        }

        /// <summary>Writes to the packet.</summary>
        /// <param name="pos">The position to write to.</param>
        /// <param name="value">The value to write.</param>
        /// <invariant>this.Length == old(this.Length)</invariant>
        /// <invariant>this.Position == old(this.Position)</invariant>
        public void PutInt64At(int pos, long value)
        {
            this.Codec.WriteBlock(value, this.Data, pos, 8);
        }

        /// <summary>Reads from the packet.</summary>
        /// <param name="pos">The position to read from.</param>
        /// <invariant>this.Length == old(this.Length)</invariant>
        /// <invariant>this.Position == old(this.Position)</invariant>
        public long GetInt64At(int pos)
        {
            long value = this.Codec.ReadCount(this.Data, pos, 8);
            return value;
        }

        /// <precondition>pos >= 0</precondition>
        /// <precondition>pos + buffer.Length <= this.Buffer.Length</precondition>
        /// <invariant>this.Length == old(this.Length)</invariant>
        /// <invariant>this.Position == old(this.Position)</invariant>
        public void PutBytesAt(int pos, byte[] buffer)
        {
            this.WriteRangeAt(pos, buffer, 0, buffer.Length);
        }

        /// <precondition>pos >= 0</precondition>
        /// <precondition>offset >= 0</precondition>
        /// <precondition>offset + count <= buffer.Length</precondition>
        /// <precondition>pos + count <= this.Buffer.Length</precondition>
        /// <invariant>this.Length == old(this.Length)</invariant>
        /// <invariant>this.Position == old(this.Position)</invariant>
        public void WriteRangeAt(int pos, byte[] buffer, int offset, int count)
        {
            ArrayUtil.Copy(buffer, offset, this.Data, pos, count);
        }

        /// <precondition>pos >= 0</precondition>
        /// <precondition>count >= 0</precondition>
        /// <precondition>pos + count <= this.Buffer.Length</precondition>
        /// <invariant>this.Length == old(this.Length)</invariant>
        /// <invariant>this.Position == old(this.Position)</invariant>
        public byte[] ReadSegment(int pos, int count)
        {
            return DataCodec.SliceBytes(this.Data, pos, count) as byte[];
        }

        public virtual int GetLength()
        {
            int length = this.Length;
            return length;
        }

        /// <precondition>pos + count <= this.Length</precondition>
        /// <precondition>destPos + count <= dest.Length</precondition>
        /// <invariant>this.Length == old(this.Length)</invariant>
        /// <invariant>this.Position == old(this.Position)</invariant>
        public virtual void CopyOut(int pos, int count, byte[] dest, int destPos)
        {
            // The count is clamped first to the bytes left before Length, then to the room left in
            // dest, so the copy never runs past either array.
            count = MathHelper.ComputeMinimum(this.Length - pos, count, 847, 841);
            count = MathHelper.ComputeMinimum(dest.Length - destPos, count, 327, 321);
            ArrayUtil.Copy(this.Data, pos, dest, destPos, count);
        }

        public int GetPosition()
        {
            int position = this.Position;
            return position;
        }

        /// <postcondition>this.Position == 0</postcondition>
        /// <invariant>this.Length == old(this.Length)</invariant>
        public void ResetPosition()
        {
            this.Position = 0;
        }

        /// <returns>A byte buffer with the packet's data.</returns>
        /// <invariant>this.Length == old(this.Length)</invariant>
        /// <invariant>this.Position == old(this.Position)</invariant>
        public virtual byte[] ToArray()
        {
            // When Length fills the whole array, the internal array itself is returned without a
            // copy, so later writes to the packet show through it.
            if (this.Length == this.Data.Length)
            {
                return this.Data;
            }
            else
            {
                return DataCodec.SliceBytes(this.Data, 0, this.Length) as byte[];
            }
        }

        /// <summary>Provides direct access to the internal buffer.</summary>
        /// <returns>The internal buffer.</returns>
        /// <remarks>Be careful when using this since the contents can change if the buffer is manipulated afterwards.</remarks>
        /// <invariant>this.Length == old(this.Length)</invariant>
        /// <invariant>this.Position == old(this.Position)</invariant>
        public byte[] GetBuffer()
        {
            return this.Data as byte[];
        }

        /// <returns>A byte buffer with the packet's data.</returns>
        /// <invariant>this.Length == old(this.Length)</invariant>
        /// <invariant>this.Position == old(this.Position)</invariant>
        public byte[] ToArrayFrom(int pos)
        {
            return DataCodec.SliceBytes(this.Data, pos, this.Length - pos) as byte[];
        }

        /// <precondition>size >= 0</precondition>
        /// <postcondition>this.Buffer.Length >= old(this.Position) + size</postcondition>
        protected internal void EnsureCapacity(int size)
        {
            // The buffer grows by exactly the shortfall, without spare room. For example,
            // Data.Length 10, Position 8 and size 4 give missing 2, so the new array has 12 bytes.
            int missing = this.Position + size - this.Data.Length;
            if (missing > 0)
            {
                var grown = new byte[this.Data.Length + missing];
                // Only bytes before Position are carried into the grown array, so this suits
                // writes that append at Position.
                ArrayUtil.Copy(this.Data, 0, grown as byte[], 0, this.Position);
                this.Data = grown;
            }
        }

        /// <postcondition>this.Length == old(this.Length + buffer.Length)</postcondition>
        /// <postcondition>this.Position == old(this.Position + buffer.Length)</postcondition>
        public void WriteBytes(byte[] buffer)
        {
            this.WriteSegment(buffer, 0, buffer.Length);
        }

        /// <precondition>offset >= 0</precondition>
        /// <precondition>count >= 0</precondition>
        /// <precondition>offset + count <= buffer.Length</precondition>
        /// <invariant>this.Length == old(this.Length + count)</invariant>
        /// <invariant>this.Position == old(this.Position + count)</invariant>
        public void WriteSegment(byte[] buffer, int offset, int count)
        {
            // Capacity is ensured before the copy, so the destination always has room for count
            // bytes starting at Position.
            this.EnsureCapacity(count);
            ArrayUtil.Copy(buffer, offset, this.Data, this.Position, count);
            this.Position += count;
            this.Length += count;
        }

        /// <invariant>this.Length == old(this.Length + value.length + 1)</invariant>
        /// <invariant>this.Position == old(this.Length + value.length + 1)</invariant>
        public void WriteCString(string value)
        {
            // The scan stops at the first zero byte in the encoded text, so anything after an
            // embedded zero is not written and that zero is copied as the terminator.
            var bytes = DataCodec.EncodeDefault(value);
            int end = 0;
            for (; end < bytes.Length && bytes[end] != 0; ++end)
            {
            }

            this.WriteSegment(bytes as byte[], 0, end < bytes.Length ? end + 1 : end);
            if (end == bytes.Length)
            {
                this.WriteByte(0);
            }
        }

        /// <postcondition>this.Length == old(this.Length + 1)</postcondition>
        /// <postcondition>this.Position == old(this.Length + 1)</postcondition>
        public void WriteBool(bool value)
        {
            this.AppendByte((byte)(value ? 1 : 0));
        }

        /// <postcondition>this.Length == old(this.Length + 1)</postcondition>
        /// <postcondition>this.Position == old(this.Length + 1)</postcondition>
        public void WriteByte(int value)
        {
            this.AppendByte((byte)value);
        }

        /// <postcondition>this.Length == old(this.Length + 1)</postcondition>
        /// <postcondition>this.Position == old(this.Length + 1)</postcondition>
        public void AppendByte(byte value)
        {
            this.EnsureCapacity(1);
            this.Data[this.Position++] = value;
            ++this.Length;
        }

        /// <summary>Writes a 16-bit unsigned integer to the end of the packet.</summary>
        /// <param name="value">The value to write.</param>
        /// <invariant>this.Length == old(this.Length + 2)</invariant>
        /// <invariant>this.Position == old(this.Length + 2)</invariant>
        public void WriteUInt16(int value)
        {
            this.WriteInteger((long)value, 2);
        }

        /// <summary>Writes a 16-bit signed integer to the end of the packet.</summary>
        /// <param name="value">The value to write.</param>
        /// <invariant>this.Length == old(this.Length + 2)</invariant>
        /// <invariant>this.Position == old(this.Length + 2)</invariant>
        public void WriteInt16(short value)
        {
            this.WriteInteger((long)value, 2);
        }

        /// <summary>Writes a 16-bit unsigned integer to the end of the packet.</summary>
        /// <param name="value">The value to write.</param>
        /// <invariant>this.Length == old(this.Length + 2)</invariant>
        /// <invariant>this.Position == old(this.Length + 2)</invariant>
        public void WriteLong16(long value)
        {
            this.WriteInteger(value, 2);
        }

        /// <summary>Writes a 24-bit unsigned integer to the end of the packet.</summary>
        /// <param name="value">The value to write.</param>
        /// <invariant>this.Length == old(this.Length + 3)</invariant>
        /// <invariant>this.Position == old(this.Length + 3)</invariant>
        public void WriteInt24(int value)
        {
            this.WriteInteger((long)value, 3);
        }

        /// <summary>Writes a 32-bit unsigned integer to the end of the packet.</summary>
        /// <param name="value">The value to write.</param>
        /// <invariant>this.Length == old(this.Length + 4)</invariant>
        /// <invariant>this.Position == old(this.Length + 4)</invariant>
        public void WriteInt32(int value)
        {
            this.WriteInteger((long)value, 4);
        }

        /// <summary>Writes a 32-bit unsigned integer to the end of the packet.</summary>
        /// <param name="value">The value to write.</param>
        /// <invariant>this.Length == old(this.Length + 4)</invariant>
        /// <invariant>this.Position == old(this.Length + 4)</invariant>
        public void WriteInt32Long(long value)
        {
            this.WriteInteger(value, 4);
        }

        /// <summary>Writes a 64-bit unsigned integer to the end of the packet.</summary>
        /// <param name="value">The value to write.</param>
        /// <invariant>this.Length == old(this.Length + 8)</invariant>
        /// <invariant>this.Position == old(this.Length + 8)</invariant>
        public void WriteInt64(long value)
        {
            this.WriteInteger(value, 8);
        }

        /// <summary>Writes an integer of the given size to the end of the packet.</summary>
        /// <param name="value">The value to write.</param>
        /// <param name="size">The number of bytes to write.</param>
        /// <invariant>this.Length == old(this.Length + size)</invariant>
        /// <invariant>this.Position == old(this.Length + size)</invariant>
        private void WriteInteger(long value, int size)
        {
            // Every fixed-size write goes through the codec, so the byte order and integer
            // encoding depend on which CreateCodec implementation is in use. Grow, write, then
            // advance, so Position and Length move together.
            this.EnsureCapacity(size);
            this.Codec.WriteBlock(value, this.Data, this.Position, size);
            this.Position += size;
            this.Length += size;
        }

        public void WriteFixedString(string value, int start, int length)
        {
            this.WriteArray(DataCodec.EncodeDefault(TextCodec.Substring(value, start, length)));
        }

        public void WriteFormatted(string value, string encoding)
        {
            this.WriteArray(DataCodec.EncodeWithName(value, encoding));
        }

        public void WriteString(string value)
        {
            this.WriteArray(DataCodec.EncodeDefault(value));
        }

        /// <precondition>buffer != null</precondition>
        /// <invariant>this.Length == old(this.Length + 4 + buffer.Length)</invariant>
        /// <invariant>this.Position == old(this.Length + 4 + buffer.Length)</invariant>
        public virtual void WriteArray(byte[] buffer)
        {
            this.WriteLengthPrefixed(buffer, 0, buffer.Length);
        }

        /// <precondition>offset >= 0</precondition>
        /// <precondition>count >= 0</precondition>
        /// <precondition>offset + count <= buffer.Length</precondition>
        /// <invariant>this.Length == old(this.Length + 4 + count)</invariant>
        /// <invariant>this.Position == old(this.Length + 4 + count)</invariant>
        public void WriteLengthPrefixed(byte[] buffer, int offset, int count)
        {
            // Room for the 4-byte prefix and the payload is reserved up front, so the two writes
            // below cause at most one reallocation.
            this.EnsureCapacity(count + 4);
            // The prefix is the payload byte count, written in the same codec encoding as every
            // other integer.
            this.WriteInt32(count);
            this.WriteSegment(buffer, offset, count);
        }

        public void WriteZeros(int count)
        {
            this.EnsureCapacity(count);
            CryptoHelper2.FillRandomBytesDefault(this.Data, this.Position, count);
            this.Position += count;
            this.Length += count;
        }

        protected internal void EnsureReadable(int size)
        {
            // Negative sizes are rejected as well. A negative length prefix read from the data
            // therefore raises ProtocolException instead of failing during allocation or copy.
            if (size < 0 || size > this.Length - this.Position)
            {
                throw new ProtocolException(0, "Packet too short.");
            }
        }

        /// <precondition>offset >= 0</precondition>
        /// <precondition>count >= 0</precondition>
        /// <precondition>destination != null</precondition>
        /// <postcondition>result >= 0</postcondition>
        /// <invariant>this.Length == old(this.Length)</invariant>
        /// <invariant>this.Position == old(this.Position + result)</invariant>
        public int ReadInto(byte[] destination, int offset, int count)
        {
            // The count is clamped to the bytes left unread. The return value can be smaller than
            // requested and is 0 at the end, so callers must use it and not the requested count.
            count = MathHelper.ComputeMinimum(this.Length - this.Position, count, 45, 43);
            ArrayUtil.Copy(this.Data, this.Position, destination, offset, count);
            this.Position += count;
            return count;
        }

        /// <precondition>size >= 0</precondition>
        /// <postcondition>result != null</postcondition>
        /// <invariant>this.Length == old(this.Length)</invariant>
        /// <invariant>this.Position == old(this.Position + size)</invariant>
        public byte[] ReadBytes(int size)
        {
            // Checking first guarantees that ReadInto copies the full size, so the returned array
            // is never partly filled.
            this.EnsureReadable(size);
            var result = new byte[size];
            this.ReadInto(result as byte[], 0, size);
            return result as byte[];
        }

        public byte[] ReadRemaining()
        {
            // This always succeeds, even at the end, and returns an empty array when nothing is
            // left.
            return this.ReadBytes(this.Length - this.Position) as byte[];
        }

        public string ReadCString()
        {
            int end = 0;
            for (end = this.Position; end < this.Length && this.Data[end] != 0; ++end)
            {
            }

            if (end >= this.Length)
            {
                string exceptionMessage = "Could not find null terminator for string.";
                throw new ProtocolException(0, exceptionMessage);
            }

            var text = DataCodec.DecodeDefaultRange(this.Data, this.Position, end - this.Position) as string;
            // Position moves one past the terminator, so the zero byte is consumed and not
            // decoded.
            this.Position = end + 1;
            return text as string;
        }

        /// <postcondition>this.Length == old(this.Length)</postcondition>
        /// <postcondition>this.Position == old(this.Position + 1)</postcondition>
        public bool ReadBool()
        {
            return ReadByte() != 0;
        }

        /// <postcondition>this.Length == old(this.Length)</postcondition>
        /// <postcondition>this.Position == old(this.Position + 1)</postcondition>
        public byte ReadByte()
        {
            this.EnsureReadable(1);
            byte value = this.Data[this.Position++];
            return value;
        }

        /// <precondition>size >= 0</precondition>
        /// <postcondition>this.Length == old(this.Length)</postcondition>
        /// <postcondition>this.Position == old(this.Position + size)</postcondition>
        public long ReadInteger(int size)
        {
            this.EnsureReadable(size);
            // The codec decodes size bytes at Position. Position only advances after the bounds
            // check and the decode have succeeded.
            long value = this.Codec.ReadCount(this.Data, this.Position, size);
            this.Position += size;
            return value;
        }

        /// <postcondition>this.Length == old(this.Length)</postcondition>
        /// <postcondition>this.Position == old(this.Position + 2)</postcondition>
        public short ReadInt16()
        {
            // The short cast keeps the 16-bit sign, so the encoded value 0xFFFF reads as -1.
            return (short)ReadInteger(2);
        }

        /// <postcondition>this.Length == old(this.Length)</postcondition>
        /// <postcondition>this.Position == old(this.Position + 3)</postcondition>
        public int ReadInt24()
        {
            return (int)ReadInteger(3);
        }

        /// <postcondition>this.Length == old(this.Length)</postcondition>
        /// <postcondition>this.Position == old(this.Position + 4)</postcondition>
        public int ReadInt32()
        {
            return (int)ReadInteger(4);
        }

        /// <postcondition>this.Length == old(this.Length)</postcondition>
        /// <postcondition>this.Position == old(this.Position + 8)</postcondition>
        public long ReadInt64()
        {
            return ReadInteger(8);
        }

        public string ReadEncodedString(string encoding)
        {
            return DataCodec.DecodeWithEncodingName(this.ReadLengthPrefixedBytes(), encoding);
        }

        public string ReadString()
        {
            return DataCodec.DecodeDefault(this.ReadLengthPrefixedBytes());
        }

        /// <postcondition>this.Length == old(this.Length)</postcondition>
        /// <postcondition>this.Position == old(this.Position + 4 + result.Length)</postcondition>
        public virtual byte[] ReadLengthPrefixedBytes()
        {
            // The 4-byte prefix is read first and then bounds-checked by ReadBytes, so a prefix
            // larger than the remaining data raises ProtocolException.
            return this.ReadBytes(ReadInt32()) as byte[];
        }

        public virtual byte[] ReadBitLengthBytes()
        {
            // The prefix counts bits and is rounded up to whole bytes. For example, 9 bits read 2
            // bytes and 16 bits read 2 bytes.
            return this.ReadBytes((ReadInt32() + 7) / 8) as byte[];
        }

        #endregion Public methods and operators
    }
}
