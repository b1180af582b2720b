/*
 * Base for OpenPGP-style packets. It keeps the serialized body in body, and packetState.Limit
 * decides lazily which side is current: 1 means fields changed and ToByteArray must rebuild
 * through WriteBody, 2 means bytes were fed in and Parse must run ParseBody, and 0 means both
 * agree. Subclasses read fields with Read helpers, which advance ReadOffset and throw
 * ConnectionException 105 past the end, and write them with static Write helpers. Static methods
 * also encode and decode length headers, and Describe formats packets into the shared Builder.
 */
namespace QuadeRix
{
  internal class PgpPacket : EdiNodeBase
  {
    protected internal const int StateNone = 0;
    protected internal const int MaxSubpacketLength = 254;
    protected internal const int FiveOctetMarker = 255;

    private const int StateInit = 0;
    private const int StatePrebuild = 1;
    private const int StateBuild = 2;

    /// <summary>
    /// Shared text buffer: Describe resets and fills it, and subclass ToString methods append to it
    /// after calling the base.
    /// </summary>
    protected internal TextBuffer2 Builder;
    protected internal int ReadOffset;               /* read pointer */

    private bool newFormat;
    private TextBuffer2 body;
    /// <summary>
    /// Position holds the tag, Limit the encode/parse state, IsReady whether this is a subpacket,
    /// and IsOpen its critical flag.
    /// </summary>
    private ConnectBase.ConnectionState2 packetState;

    internal bool HasWritten;
    internal TextBuffer2 PendingData;
    internal int Length2;
    internal int Kind3;
    internal int Marker;
    internal TextBuffer2 Scratch;
    internal TextBuffer2 Staging;
    internal TextBuffer2 Sink;
    internal byte Mode;
    internal long Timestamp;
    internal int Limit2;
    internal ElementList Subpackets;
    internal int Reserved;
    internal byte Flag3;

    public PgpPacket()
      : base()
    {
      packetState = new ConnectBase.ConnectionState2();
      Builder = new TextBuffer2();
      body = new TextBuffer2();
      newFormat = true;
      packetState.Position = 0;
      body.Reset();
      packetState.Limit = 0;
      ReadOffset = 0;
      packetState.IsReady = false;
      packetState.IsOpen = false;
    }

    public void BeginTag(int tag)
    {
      packetState.Position = tag;
      packetState.Limit = 1;
    }

    /// <summary>
    /// Marks the packet as a subpacket, so Describe prints its critical flag and subpacket name.
    /// </summary>
    public void Configure(int tag, bool critical)
    {
      packetState.IsOpen = critical;
      packetState.IsReady = true;
      this.BeginTag(tag);
    }

    /// <summary>
    /// Rebuilds body through WriteBody only when a rebuild is pending, then marks it current.
    /// Otherwise it returns the stored bytes, even while a parse is pending.
    /// </summary>
    public byte[] ToByteArray()
    {
      if (this.IsEncoding())
      {
        body.Reset();
        this.WriteBody(body);
        this.GetFrameworkLabel();
      }

      return body.ToArray();
    }

    public int GetLength()
    {
      this.ToByteArray();
      return body.GetLength();
    }

    /// <summary>
    /// Replaces the body and defers parsing to the next Parse call.
    /// </summary>
    public void Feed(byte[] data, int length)
    {
      body.S(data, length);
      this.BeginDecode();
    }

    public bool IsNewFormat()
    {
      return newFormat;
    }

    public void SetNewFormat(bool value)
    {
      newFormat = value;
    }

    public int GetTag()
    {
      return packetState.Position;
    }

    public bool GetOsMajorVersion()
    {
      return packetState.IsReady;
    }

    public bool IsCritical()
    {
      return packetState.IsOpen;
    }

    public virtual bool IsPartial()
    {
      return false;
    }

    /// <summary>
    /// Clears body and the read position and marks the state current, so neither a rebuild nor a
    /// parse runs until the next Feed or BeginEncode.
    /// </summary>
    public void Reset()
    {
      body.Reset();
      this.GetFrameworkLabel();
      this.GetDotNetLabelText();
    }

    protected internal virtual void ParseBody()
    {
    }

    protected internal virtual void WriteBody(TextBuffer2 output)
    {
    }

    /// <summary>
    /// Parses only when Feed left a parse pending, always starting at offset 0. It then marks the
    /// state current, so later calls do nothing.
    /// </summary>
    protected internal void Parse()
    {
      if (IsDecoding())
      {
        this.GetDotNetLabelText();
        this.ParseBody();
        this.GetFrameworkLabel();
      }
    }

    protected internal void BeginEncode()
    {
      body.Reset();
      packetState.Limit = 1;
    }

    protected internal void BeginDecode()
    {
      packetState.Limit = 2;
    }

    protected internal void GetFrameworkLabel()
    {
      packetState.Limit = 0;
    }

    protected internal bool IsEncoding()
    {
      return packetState.Limit == 1;
    }

    protected internal bool IsDecoding()
    {
      return packetState.Limit == 2;
    }

    protected internal int GetOffset()
    {
      return ReadOffset;
    }

    protected internal void GetDotNetLabelText()
    {
      ReadOffset = 0;
    }

    protected internal bool HasMore()
    {
      return ReadOffset < body.GetLength();
    }

    /// <summary>
    /// Reads a 1- to 4-byte value at ReadOffset: one byte directly, larger sizes through
    /// PgpUtil.Crc24 over those bytes. A size outside 1..4, or too few remaining bytes, throws code
    /// 105.
    /// </summary>
    protected internal int ReadLength(int size)
    {
      if (size < 1 || size > 4)
      {
        throw new ConnectionException(105, PgpUtil.PacketErrorText(105));
      }

      EnsureAvailable(size);
      int value = size == 1 ? body.ToArray()[ReadOffset] & 255 : PgpUtil.Crc24(body.ToArray(), ReadOffset, size);
      ReadOffset += size;
      return value;
    }

    /// <summary>
    /// Counterpart of ReadLength: one byte keeps value &amp; 255, and larger sizes go through
    /// PgpUtil.AddTimeBytes. A size outside 1..4 throws code 106.
    /// </summary>
    protected internal static void WriteLength(TextBuffer2 output, int value, int size)
    {
      if (size < 1 || size > 4)
      {
        throw new ConnectionException(106, PgpUtil.PacketErrorText(106));
      }

      if (size == 1)
      {
        output.@do((byte)(value & 255));
      }
      else
      {
        PgpUtil.AddTimeBytes(output, (long)value, size);
      }
    }

    protected internal long ReadTimestamp()
    {
      EnsureAvailable(4);
      long seconds = PgpUtil.Crc24(body.ToArray(), ReadOffset, 4);
      ReadOffset += 4;
      return seconds * 1000L;
    }

    /// <summary>
    /// Truncates to whole seconds, so 1500 ms is written as 1 and reads back as 1000 ms.
    /// </summary>
    protected internal static void WriteTimestamp(TextBuffer2 output, long milliseconds)
    {
      WriteLength(output, (int)(milliseconds / 1000L), 4);
    }

    protected internal void WriteNew(TextBuffer2 output)
    {
      this.WriteHeader(output, true);
    }

    /// <summary>
    /// Reads a 2-byte bit count and rounds it up to bytes, so 9 bits give (9 + 7) / 8 = 2 bytes. It
    /// then copies those bytes to output and moves past them. With trimLeadingZeros, leading zero
    /// bytes are left out of the copy but still consumed.
    /// </summary>
    protected internal void WriteHeader(TextBuffer2 output, bool trimLeadingZeros)
    {
      EnsureAvailable(2);
      int length = (this.ReadLength(2) + 7) / 8;
      EnsureAvailable(length);
      TextBuffer2 value = new TextBuffer2();
      value.S(body.GetBytesFrom(ReadOffset), length);
      while (trimLeadingZeros && value.GetLength() > 0 && value.ToArray()[0] == 0)
      {
        value.bg(1);
      }

      output.F(value.ToArray(), value.GetLength());
      ReadOffset += length;
    }

    /// <summary>
    /// Writes only the 2-byte bit length: 8 bits per byte, minus the leading zero bits before the
    /// first bit that PgpUtil.BitSet reports set. For {0x00, 0x05} that is 16 - 8 - 5 = 3.
    /// </summary>
    protected internal static void WriteMpi(TextBuffer2 output, byte[] value, int length)
    {
      if (value == null)
      {
        throw new ConnectionException(106, PgpUtil.PacketErrorText(106));
      }

      int bitLength = length * 8;
      int index = 0;
      int bit = -1;
      while (bit < 0 && index < length)
      {
        for (bit = 7; bit >= 0 && !PgpUtil.BitSet(value[index], bit); bit--)
        {
          bitLength--;
        }

        index++;
      }

      WriteLength(output, bitLength, 2);
    }

    /// <summary>
    /// Writes the same bit count as WriteMpi, then the bytes from the first one with a set bit
    /// onward. For {0x00, 0x05} it writes 3 and then the single byte 0x05.
    /// </summary>
    protected internal static void WriteMpiSigned(TextBuffer2 output, byte[] value, int length)
    {
      if (value == null)
      {
        throw new ConnectionException(106, PgpUtil.PacketErrorText(106));
      }

      int bitLength = length * 8;
      int index = 0;
      int bit = -1;
      while (bit < 0 && index < length)
      {
        for (bit = 7; bit >= 0 && !PgpUtil.BitSet(value[index], bit); bit--)
        {
          bitLength--;
        }

        index++;
      }

      WriteLength(output, bitLength, 2);
      index--;
      output.b(EncodingHelper.SliceBytes(value, index, length - index));
    }

    /// <summary>
    /// A negative length copies everything from ReadOffset to the end of body.
    /// </summary>
    protected internal void ReadInto(TextBuffer2 output, int length)
    {
      if (length < 0)
      {
        length = body.GetLength() - ReadOffset;
      }

      EnsureAvailable(length);
      output.F(body.GetBytesFrom(ReadOffset), length);
      ReadOffset += length;
    }

    protected internal void ReadRaw(TextBuffer2 output, int length)
    {
      if (length < 0)
      {
        length = body.GetLength() - ReadOffset;
      }

      EnsureAvailable(length);
      PgpUtil.AddBytes(output, body.ToArray(), ReadOffset, length);
      ReadOffset += length;
    }

    protected internal static void WriteString(TextBuffer2 output, string value)
    {
      PgpUtil.AddDecodedText(output, value);
    }

    protected internal void ReadEightBytes(TextBuffer2 output)
    {
      ReadInto(output, 8);
    }

    /// <summary>
    /// Accepts exactly 8 bytes; null or any other length throws code 106.
    /// </summary>
    protected internal static void WriteFixed8(TextBuffer2 output, byte[] value, int length)
    {
      if (value == null || length != 8)
      {
        throw new ConnectionException(106, PgpUtil.PacketErrorText(106));
      }

      output.F(value, length);
    }

    /// <summary>
    /// Needs at least 2 bytes, then moves ahead by the count value.y returns.
    /// </summary>
    protected internal void ReadFrom(ConnectionSettings15 value)
    {
      EnsureAvailable(2);
      ReadOffset += value.y(body.ToArray(), ReadOffset);
    }

    protected internal static void WriteTo(TextBuffer2 output, ConnectionSettings15 value)
    {
      if (value == null)
      {
        throw new ConnectionException(106, PgpUtil.PacketErrorText(106));
      }

      value.b(output);
    }

    /// <summary>
    /// Throws code 105 when fewer than length bytes remain. For example, with a 10-byte body at
    /// offset 8, a request for 4 fails.
    /// </summary>
    protected internal void EnsureAvailable(int length)
    {
      if (ReadOffset + length > body.GetLength())
      {
        throw new ConnectionException(105, PgpUtil.PacketErrorText(105));
      }
    }

    /// <summary>
    /// Writes one line per packet: verbose uses EdiHelpers.FormatAsString, otherwise Describe. A
    /// null list writes nothing.
    /// </summary>
    public static void WriteSubpackets(TextBuffer2 output, ElementList packets, bool verbose)
    {
      int index = 0;
      while (packets != null && index < packets.GetCount())
      {
        PgpPacket packet = (PgpPacket)packets.GetItem(index);
        output.Append(verbose ? EdiHelpers.FormatAsString<object>(packet, '\u0214', 594) : packet.Describe());
        output.Append("\r\n");
        index++;
      }
    }

    public static bool IsPartialLength(byte value)
    {
      int first = value & 255;
      return first > 223 && first < 255;
    }

    /// <summary>
    /// With sizeOnly set, returns how many length bytes follow header[0]; otherwise returns the
    /// length itself. New format: 224..254 give 1 &lt;&lt; (first &amp; 31), so 241 gives 131072.
    /// 192..223 add a second byte as ((first - 192) &lt;&lt; 8) + second + 192, so 193 then 10
    /// gives 458. 255 reads four bytes, and lower values are the length. Old format: low bits 0, 1
    /// and 2 mean 1, 2 and 4 bytes, and 3 returns -1.
    /// </summary>
    public static int ReadLengthFrom(byte[] header, bool isNewFormat, bool sizeOnly)
    {
      int first = header[0] & 255;
      int result;
      if (isNewFormat)
      {
        if (IsPartialLength(header[0]))
        {
          result = sizeOnly ? 0 : 1 << (first & 31);
        }
        else if (first >= 192 && first <= 223)
        {
          result = sizeOnly ? 1 : (first - 192 << 8) + (header[1] & 255) + 192;
        }
        else if (first == 255)
        {
          result = sizeOnly ? 4 : PgpUtil.Crc24(header, 1, 4);
        }
        else
        {
          result = sizeOnly ? 0 : first;
        }
      }
      else
      {
        int lengthType = header[0] & 255 & 3;
        if (lengthType < 3)
        {
          lengthType += lengthType == 2 ? 2 : 1;
          result = sizeOnly ? lengthType : PgpUtil.Crc24(header, 1, lengthType);
        }
        else
        {
          result = -1;
        }
      }

      return result;
    }

    /// <summary>
    /// Inverse of ReadLengthFrom's new-format cases. A partial length of 131072 or more writes 241
    /// (1 &lt;&lt; 17), and anything above 8383 writes 255 and four bytes. Lengths 192..8383 take
    /// two bytes: 200 becomes 192, 8 and 8383 becomes 223, 255. Smaller lengths take one byte.
    /// </summary>
    public static void WriteLengthHeader(TextBuffer2 output, int length, bool partial)
    {
      if (partial && length >= 131072)
      {
        output.@do(241);
      }
      else if (length > 8383)
      {
        output.@do(255);
        PgpUtil.AddTimeBytes(output, (long)length, 4);
      }
      else if (length >= 192)
      {
        int value = length - 192;
        output.@do((byte)((value >> 8) + 192));
        output.@do((byte)(value & 255));
      }
      else
      {
        output.@do((byte)(length & 255));
      }
    }

    /// <summary>
    /// Skips a null or empty list; otherwise writes the label and one indented line per packet.
    /// </summary>
    protected internal static void WriteSubpacketList(string label, ElementList packets, TextBuffer2 output)
    {
      if (packets == null || packets.GetCount() <= 0)
      {
        return;
      }

      output.Append("\r\n\t");
      output.Append(label);
      output.Append(": ");
      for (int index = 0; index < packets.GetCount(); index++)
      {
        PgpPacket packet = (PgpPacket)packets.GetItem(index);
        output.Append("\r\n\t\t");
        output.Append(EdiHelpers.FormatAsString<object>(packet, '\u02F2', 692));
      }
    }

    /// <summary>
    /// Writes the tag or subpacket type, the critical flag for subpackets only, the type name and
    /// the body length into Builder. Calling ToByteArray first means any pending rebuild happens
    /// here.
    /// </summary>
    public string Describe()
    {
      TextBuffer2 data = new TextBuffer2();
      data.S(this.ToByteArray(), this.GetLength());
      Builder.Reset();
      Builder.Set(packetState.IsReady ? "subpacket type:\t" : "packet tag:\t");
      Builder.v(packetState.Position);
      Builder.Append(",\t");
      if (packetState.IsReady)
      {
        Builder.Append("critical:\t");
        Builder.Append(packetState.IsOpen ? "True" : "False");
        Builder.Append(",\t");
      }

      Builder.Append(packetState.IsReady ? PgpUtil.SubpacketName(packetState.Position) : PgpUtil.PacketTypeName(packetState.Position));
      Builder.Append(",\tlen: ");
      Builder.v(data.GetLength());
      return Builder.GetText() as string;
    }

    public override string ToString()
    {
      return this.Describe();
    }
  }
}
