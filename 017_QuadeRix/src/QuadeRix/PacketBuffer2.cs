namespace QuadeRix;

/// <summary>
/// Holds one cursor, ReadPosition, that both the Append and Write methods and the Read methods
/// advance. ValidLength marks the end of meaningful data inside Data, which may be longer.
/// </summary>
internal class PacketBuffer2
{
    internal int UnusedIntA;
    internal int UnusedIntB;

    internal int Marker;

    protected internal byte[] Data = SessionBase.emptyBytes;

    protected internal int ValidLength;

    protected internal NumericParserBase Codec;

    protected internal int ReadPosition;

    /// <summary>
    /// CreateCodec is virtual and is called here, so a subclass override runs before that
    /// subclass's own constructor body.
    /// </summary>
    internal PacketBuffer2()
    {
        Codec = CreateCodec();
    }

    internal PacketBuffer2(byte[] data, int offset, int length): this()
    {
        Assign(data, offset, length);
    }

    internal PacketBuffer2(byte[] data): this(data, 0, data.Length)
    {
    }

    /// <summary>
    /// The array is allocated at full size, but ValidLength is reset to 0 so that the buffer starts
    /// empty for appending. For example, capacity 64 gives Data.Length 64 and GetLength() 0.
    /// </summary>
    internal PacketBuffer2(int capacity): this(new byte[capacity])
    {
        ValidLength = 0;
    }

    protected internal virtual NumericParserBase CreateCodec()
    {
        PrimaryCodec codec;
        codec = new PrimaryCodec();
        return codec;
    }

    public void SetData(byte[] data)
    {
        Data = data;
        ValidLength = data.Length;
    }

    /// <summary>
    /// When the whole array is given, it is kept by reference and later writes change the caller's
    /// array. Any sub-range is sliced into a new array instead.
    /// </summary>
    public void Assign(byte[] data, int offset, int length)
    {
        bool partial;
        partial = offset != 0 || length != data.Length;
        if (!partial)
        {
            SetData(data);
        }
        else
        {
            SetData(EncodingHelper.SliceBytes(data, offset, length));
        }
    }

    public void SetByte(int index, byte value)
    {
        Data[index] = value;
    }

    public byte GetByte(int index)
    {
        byte value;
        value = Data[index];
        return value;
    }

    /// <summary>
    /// The indexed At accessors ignore ReadPosition and ValidLength. The index must already lie
    /// within Data.
    /// </summary>
    public void WriteShortAt(int index, long value)
    {
        Codec.WriteBlock(value, Data, index, 2);
    }

    public int ReadShortAt(int index)
    {
        int value;
        // The cast to short sign-extends the 2-byte value, so 0xFFFF reads as -1 rather than
        // 65535.
        value = (short)Codec.ReadBlock(Data, index, 2);
        return value;
    }

    public void WriteIntAt(int index, long value)
    {
        Codec.WriteBlock(value, Data, index, 4);
    }

    public int ReadIntAt(int index)
    {
        int value;
        value = (int)Codec.ReadBlock(Data, index, 4);
        return value;
    }

    public void WriteInt24At(int index, int value)
    {
        Codec.WriteBlock(value, Data, index, 3);
    }

    public int ReadInt24At(int index)
    {
        int value;
        value = (int)Codec.ReadBlock(Data, index, 3);
        return value;
    }

    public void WriteLongAt(int index, long value)
    {
        Codec.WriteBlock(value, Data, index, 8);
    }

    public long ReadLongAt(int index)
    {
        long value;
        value = Codec.ReadBlock(Data, index, 8);
        return value;
    }

    public void WriteBytesAt(int index, byte[] bytes)
    {
        WriteBytesRangeAt(index, bytes, 0, bytes.Length);
    }

    public void WriteBytesRangeAt(int index, byte[] bytes, int offset, int count)
    {
        UtilityHelpers.CopyArray(bytes, offset, Data, index, count);
    }

    public byte[] CopyBytes(int index, int count)
    {
        byte[] result;
        result = EncodingHelper.SliceBytes(Data, index, count);
        return result;
    }

    public virtual int GetLength()
    {
        int length = ValidLength;
        return length;
    }

    /// <summary>
    /// The count is clamped to the bytes left both before ValidLength and in the target, so copying
    /// never overruns either array.
    /// </summary>
    public virtual void CopyOut(int index, int count, byte[] target, int targetOffset)
    {
        count = MathHelper.ComputeMinimum(ValidLength - index, count, 968, 974);
        count = MathHelper.ComputeMinimum(target.Length - targetOffset, count, 885, 883);
        UtilityHelpers.CopyArray(Data, index, target, targetOffset, count);
    }

    public int GetReadPosition()
    {
        int position;
        position = ReadPosition;
        return position;
    }

    public void ResetReadPosition()
    {
        ReadPosition = 0;
    }

    public int GetRemaining()
    {
        int remaining;
        remaining = GetLength() - GetReadPosition();
        return remaining;
    }

    /// <summary>
    /// Returns Data itself, not a copy, when it is exactly full. Otherwise it returns a trimmed
    /// copy of ValidLength bytes.
    /// </summary>
    public virtual byte[] ToArray()
    {
        byte[] result;
        bool trimmed;
        trimmed = ValidLength != Data.Length;
        if (!trimmed)
        {
            result = Data;
        }
        else
        {
            result = EncodingHelper.SliceBytes(Data, 0, ValidLength);
        }
        return result;
    }

    public byte[] GetRawBuffer()
    {
        byte[] result;
        result = Data;
        return result;
    }

    public byte[] SliceFrom(int index)
    {
        byte[] result;
        result = EncodingHelper.SliceBytes(Data, index, ValidLength - index);
        return result;
    }

    /// <summary>
    /// Grows Data by exactly the shortfall, with no extra headroom. For example, Data.Length 10,
    /// ReadPosition 8 and count 5 give a new length of 13. Only the bytes before ReadPosition are
    /// carried over into the new array.
    /// </summary>
    protected internal void EnsureCapacity(int count)
    {
        int missing;
        missing = ReadPosition + count - Data.Length;
        byte[] grown;
        bool fits;
        fits = missing <= 0;
        if (!fits)
        {
            grown = new byte[Data.Length + missing];
            UtilityHelpers.CopyArray(Data, 0, grown, 0, ReadPosition);
            Data = grown;
        }
    }

    public void AppendBytes(byte[] bytes)
    {
        AppendRange(bytes, 0, bytes.Length);
    }

    /// <summary>
    /// Writes at ReadPosition and extends ValidLength by the same count. Appending after a partial
    /// read therefore counts the appended bytes on top of the old length.
    /// </summary>
    public void AppendRange(byte[] bytes, int offset, int count)
    {
        EnsureCapacity(count);
        UtilityHelpers.CopyArray(bytes, offset, Data, ReadPosition, count);
        ReadPosition += count;
        ValidLength += count;
    }

    /// <summary>
    /// Encoding stops at the first zero byte. The terminator is always added.
    /// </summary>
    public void WriteNullTerminatedString(string text)
    {
        byte[] bytes;
        bytes = EncodingHelper.EncodeDefault(text);
        int count;
        count = 0;
        while (count < bytes.Length && bytes[count] != 0)
        {
            count++;
        }
        AppendRange(bytes, 0, count);
        WriteByte(0);
    }

    public void WriteBool(bool value)
    {
        PutByte((byte) (value ? 1 : 0));
    }

    public void WriteByte(int value)
    {
        PutByte((byte) value);
    }

    public void PutByte(byte value)
    {
        EnsureCapacity(1);
        byte[] buffer;
        buffer = Data;
        buffer[ReadPosition++] = value;
        ValidLength++;
    }

    public void WriteUInt16(int value)
    {
        WriteNumber(value, 2);
    }

    public void WriteInt16(short value)
    {
        WriteNumber(value, 2);
    }

    public void WriteLongAs2Bytes(long value)
    {
        WriteNumber(value, 2);
    }

    public void WriteInt24(int value)
    {
        WriteNumber(value, 3);
    }

    public void WriteInt32(int value)
    {
        WriteNumber(value, 4);
    }

    public void WriteUInt32(long value)
    {
        WriteNumber(value, 4);
    }

    public void WriteInt64(long value)
    {
        WriteNumber(value, 8);
    }

    /// <summary>
    /// Width is one of 2, 3, 4 or 8 bytes. The codec writes the low size bytes of value in its byte
    /// order.
    /// </summary>
    private void WriteNumber(long value, int size)
    {
        EnsureCapacity(size);
        Codec.WriteBlock(value, Data, ReadPosition, size);
        ReadPosition += size;
        ValidLength += size;
    }

    public void WriteStringSegment(string text, int start, int length)
    {
        WriteFrame(EncodingHelper.EncodeDefault(EncodingHelper.Substring(text, start, length)));
    }

    public void WriteEncodedString(string text, string charset)
    {
        WriteFrame(EncodingHelper.EncodeWithCharset(text, charset));
    }

    public void WriteString(string text)
    {
        WriteFrame(EncodingHelper.EncodeDefault(text));
    }

    public virtual void WriteFrame(byte[] bytes)
    {
        WriteLengthPrefixed(bytes, 0, bytes.Length);
    }

    /// <summary>
    /// Reserves room for the 4-byte length and the payload together, so the prefix and the data
    /// land in one grown array.
    /// </summary>
    public void WriteLengthPrefixed(byte[] bytes, int offset, int count)
    {
        EnsureCapacity(4 + count);
        WriteInt32(count);
        AppendRange(bytes, offset, count);
    }

    public void WriteZeros(int count)
    {
        EnsureCapacity(count);
        CryptoHelper.FillRandomRange(Data, ReadPosition, count);
        ReadPosition += count;
        ValidLength += count;
    }

    /// <summary>
    /// Throws a ConnectionException instead of reading past ValidLength, which guards every typed
    /// read.
    /// </summary>
    protected internal void CheckAvailable(int count)
    {
        bool tooShort;
        tooShort = ReadPosition + count > ValidLength;
        if (tooShort)
        {
            throw new ConnectionException(0, "Packet too short.");
        }
    }

    /// <summary>
    /// Returns fewer bytes than asked when fewer remain before ValidLength, and throws nothing on a
    /// short read.
    /// </summary>
    public int ReadBytesInto(byte[] target, int offset, int count)
    {
        count = MathHelper.ComputeMinimum(ValidLength - ReadPosition, count, 213, 211);
        UtilityHelpers.CopyArray(Data, ReadPosition, target, offset, count);
        ReadPosition += count;
        int read;
        read = count;
        return read;
    }

    /// <summary>
    /// Checks first, so the result always has exactly count bytes.
    /// </summary>
    public byte[] ReadBytes(int count)
    {
        CheckAvailable(count);
        byte[] result;
        result = new byte[count];
        ReadBytesInto(result, 0, count);
        return result;
    }

    public byte[] ReadRemainingBytes()
    {
        byte[] result;
        result = ReadBytes(ValidLength - ReadPosition);
        return result;
    }

    /// <summary>
    /// Decodes the bytes up to the terminator and then moves past it. If no zero byte appears
    /// before ValidLength, it throws.
    /// </summary>
    public string ReadCString()
    {
        int end;
        end = ReadPosition;
        while (end < ValidLength && Data[end] != 0)
        {
            end++;
        }
        bool missing;
        missing = end >= ValidLength;
        if (missing)
        {
            throw new ConnectionException(0, "Could not find null terminator for string.");
        }
        string text;
        text = EncodingHelper.DecodeRangeText(Data, ReadPosition, end - ReadPosition);
        ReadPosition = end + 1;
        return text;
    }

    public bool ReadBool()
    {
        bool value;
        value = ReadByte() != 0;
        return value;
    }

    public byte ReadByte()
    {
        CheckAvailable(1);
        byte[] buffer;
        buffer = Data;
        byte value;
        value = buffer[ReadPosition++];
        return value;
    }

    /// <summary>
    /// The value is read as a long, and callers narrow it with casts that keep the sign of the top
    /// byte.
    /// </summary>
    public long ReadInteger(int size)
    {
        CheckAvailable(size);
        long value;
        value = Codec.ReadBlock(Data, ReadPosition, size);
        ReadPosition += size;
        return value;
    }

    public short ReadShort()
    {
        short value;
        value = (short)ReadInteger(2);
        return value;
    }

    public int ReadInt24()
    {
        int value;
        value = (int)ReadInteger(3);
        return value;
    }

    public int ReadInt32()
    {
        int value;
        value = (int)ReadInteger(4);
        return value;
    }

    public long ReadInt64()
    {
        long value;
        value = ReadInteger(8);
        return value;
    }

    public string ReadDecodedString(string charset)
    {
        string text;
        text = EncodingHelper.DecodeWithCharset(ReadFrame(), charset);
        return text;
    }

    public string ReadStringValue()
    {
        string text;
        text = EncodingHelper.DecodeBytesToText(ReadFrame());
        return text;
    }

    /// <summary>
    /// A 4-byte length prefix followed by that many bytes. A negative or oversized length fails in
    /// ReadBytes.
    /// </summary>
    public virtual byte[] ReadFrame()
    {
        byte[] result;
        result = ReadBytes(ReadInt32());
        return result;
    }

    /// <summary>
    /// The prefix counts bits, which are rounded up to whole bytes. For example, 9 bits read 2
    /// bytes and 0 bits read none.
    /// </summary>
    public virtual byte[] ReadBitField()
    {
        byte[] result;
        result = ReadBytes((ReadInt32() + 7) / 8);
        return result;
    }
}
