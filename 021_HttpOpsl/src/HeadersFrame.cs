/*
 * Turns a header list into an HPACK-coded HTTP/2 HEADERS frame and back. ToBytes lays out an
 * optional pad-length byte, the optional priority fields, the header block from EncodeHeaders, and
 * then the padding. Parse reverses this and hands the block, minus its padding, to DecodeHeaders.
 * EncodeHeaders and DecodeHeaders share the HPACK integer coder (EncodeInteger/DecodeInteger) and
 * change the table passed in by inserting entries at index 62, so both sides must process fields
 * in the same order to stay in step. IsConnectionHeader is a standalone check against the
 * connection-specific header names.
 */
using System.Collections;

namespace HttpOpsl
{
  internal sealed class HeadersFrame : Http2Frame
  {
    /// <summary>
    /// Names that IsConnectionHeader matches case-insensitively.
    /// </summary>
    private static string[] ConnectionHeaders = new string[]
    {
      "connection",
      "keep-alive",
      "proxy-connection",
      "te",
      "transfer-encoding",
      "upgrade"
    };

    /// <summary>
    /// When enabled, EncodeHeaders Huffman-codes names and values; otherwise they are written as
    /// raw string bytes. The constructor enables it.
    /// </summary>
    private KeyDerivation.FlagHolder useHuffman = new KeyDerivation.FlagHolder();

    public void SetOptionFlag(bool enabled)
    {
      this.useHuffman.Enabled = enabled;
    }

    public BracketList GetHeaderList()
    {
      return this.Headers as BracketList;
    }

    /// <summary>
    /// Flag bit 0x1 is END_STREAM.
    /// </summary>
    public bool IsEndStream()
    {
      return ((int)this.GetFrameType() & 1) == 1;
    }

    public bool IsEndHeaders()
    {
      // Flag bit 0x4 is END_HEADERS: the header block ends in this frame.
      return ((int)this.GetFrameType() & 4) == 4;
    }

    /// <summary>
    /// Tests flag bit 0x20, the HTTP/2 PRIORITY flag. ToBytes and Parse use it to decide whether
    /// the 32-bit Attempts and one-byte Dependency fields are present.
    /// </summary>
    public new bool GetLength()
    {
      return ((int)this.GetFrameType() & 32) == 32;
    }

    public void SetEndStream()
    {
      this.SetFrameType(this.GetFrameType() | 1);
    }

    public void SetEndHeaders()
    {
      this.SetFrameType(this.GetFrameType() | 4);
    }

    /// <summary>
    /// ToBytes and Parse both reach through Writer to the stream's Headers and GetConnection(), so
    /// the stream passed here must be usable for both. Priority 0 means no padding.
    /// </summary>
    public HeadersFrame(Http2Stream stream)
    {
      this.useHuffman.Enabled = true;
      this.Priority = 0;
      this.Dependency = 0;
      this.Attempts = 0;
      this.Headers = new BracketList();
      this.Writer = null;
      this.Writer = stream;
    }

    /// <summary>
    /// Returns true on the first case-insensitive match and false for any name not in
    /// ConnectionHeaders.
    /// </summary>
    public static bool IsConnectionHeader(string name)
    {
      for (int index = 0; index < HeadersFrame.ConnectionHeaders.Length; ++index)
      {
        if (CertificateCodec.EqualsIgnoreCase(name, HeadersFrame.ConnectionHeaders[index]))
          return true;
      }
      return false;
    }

    public override byte[] ToBytes()
    {
      PacketBuffer buffer = new PacketBuffer();
      // Priority serves as the pad length: a pad-length byte goes first, flag bit 0x8 (PADDED) is
      // set, and that many zero bytes are appended after the block.
      if (this.Priority > 0)
      {
        buffer.WriteIntAsByte(this.Priority);
        this.SetFrameType(this.GetFrameType() | 8);
      }
      if (this.GetLength())
      {
        buffer.WriteInt32(this.Attempts);
        buffer.WriteIntAsByte(this.Dependency);
      }
      // Encodes the stream's Headers, not this frame's Headers list. The connection's y() and u()
      // results fill the table and never-indexed parameters.
      buffer.WriteBytes(HeadersFrame.EncodeHeaders(this.useHuffman.Enabled, this.Writer.Headers, this.Writer.GetConnection().y(), this.Writer.GetConnection().u()));
      if (this.Priority > 0)
        buffer.WriteBytes(new byte[this.Priority]);
      // 1 is the HEADERS type code. It and the payload must be set before base.ToBytes runs.
      this.SetFlags(1);
      this.SetPayload(buffer.ToArray());
      return base.ToBytes();
    }

    public override void Parse(byte[] data)
    {
      base.Parse(data);
      PacketBuffer buffer = new PacketBuffer(this.GetPayload());
      // In a padded frame, the pad-length byte must be smaller than the frame length; otherwise
      // Parse throws PROTOCOL_ERROR with code 1.
      if ((this.GetFrameType() & 8) == 8)
      {
        this.Priority = buffer.ReadByte();
        if (this.Priority >= base.GetLength())
          throw new HttpOpsException(1, "PROTOCOL_ERROR: Received HeadersFrame has padLength greater than dataLength");
      }
      if (this.GetLength())
      {
        this.Attempts = buffer.ReadInt32();
        this.Dependency = buffer.ReadByte();
      }
      // The block is everything after the pad and priority fields. DecodeHeaders is told to stop
      // Priority bytes before its end, so the padding is never parsed; for example, a 40-byte
      // remainder with Priority 5 decodes 35 bytes.
      byte[] block = buffer.ReadRemaining();
      this.Headers = HeadersFrame.DecodeHeaders(block, 0, block.Length - this.Priority, this.Writer.GetConnection().o());
    }

    /// <summary>
    /// HPACK integer coding with an N-bit prefix. Values below 2^N-1 fit in the first byte.
    /// Otherwise the prefix is filled with 2^N-1, and the rest follows in 7-bit groups, least
    /// significant first, with bit 0x80 marking that more bytes follow. Example with N=5 and value
    /// 1337: the first byte is 31, the remainder 1306 gives 154 (26+128), then 10, so the result is
    /// [31,154,10]. Bits above the prefix are left zero for the caller to OR in flags.
    /// </summary>
    public static byte[] EncodeInteger(int value, int prefixBits)
    {
      KeySizeGuard output = new KeySizeGuard();
      int max = (1 << prefixBits) - 1;
      // A value equal to the maximum takes the long form and ends with a 0 byte; for example, 31
      // with N=5 gives [31,0].
      if (value < max)
      {
        output.k((byte) ((uint) value & (uint) byte.MaxValue));
      }
      else
      {
        output.k((byte) ((uint) max & (uint) byte.MaxValue));
        for (value -= max; value >= 128; value /= 128)
          output.k((byte) ((uint) (value % 128 + 128) & (uint) byte.MaxValue));
        output.k((byte) ((uint) value & (uint) byte.MaxValue));
      }
      return output.X() as byte[];
    }

    /// <summary>
    /// Reverses EncodeInteger. The first byte is masked to its prefix bits, which drops any flag
    /// bits above them. If the masked value equals 2^N-1, continuation bytes add their low 7 bits
    /// at shifts 0, 7, 14 and so on, until a byte has bit 0x80 clear. Example with N=5 and bytes
    /// [31,154,10]: 31 + 26 + 10×128 = 1337.
    /// </summary>
    public static int DecodeInteger(PacketBuffer buffer, int prefixBits)
    {
      int max = (1 << prefixBits) - 1;
      int value = ((int) buffer.ReadByte() & (int) byte.MaxValue) & max;
      if (value < max)
        return value;
      int shift = 0;
      int current;
      do
      {
        current = (int) buffer.ReadByte() & (int) byte.MaxValue;
        value += (current & 127) * (1 << shift);
        shift += 7;
      }
      while ((current & 128) == 128);
      return value;
    }

    public static byte[] EncodeHeaders(bool huffman, BracketList headers, StaticTable table, string neverIndexed)
    {
      // If GetStringLength reports a positive length, neverIndexed is split on commas into names
      // whose fields are kept out of the table; otherwise no field counts as sensitive.
      string[] sensitiveNames = FileReadStream.GetStringLength<string>(neverIndexed, 915, '\u0382') > 0 ? CertificateCodec.SplitStringTrimmed(neverIndexed, ",", true) : new string[0];
      PacketBuffer buffer = new PacketBuffer();
      for (int headerIndex = 0; headerIndex < headers.GetCount(); ++headerIndex)
      {
        bool sensitive = false;
        // The name goes through NormalizeCase before it is compared, looked up and encoded.
        string name = NodeContext.NormalizeCase<string>(((HeaderField) headers.GetItem(headerIndex)).GetName(), 'Ȃ', 'ɬ');
        string value = ((HeaderField) headers.GetItem(headerIndex)).GetValue();
        for (int nameIndex = 0; nameIndex < sensitiveNames.Length; ++nameIndex)
        {
          if (CertificateCodec.EqualsIgnoreCase(name, sensitiveNames[nameIndex]))
          {
            sensitive = true;
            break;
          }
        }
        // A full name-and-value match is sent as one indexed field: the index with bit 0x80 set.
        // The table is not changed.
        int exactIndex = table.FindExactIndex(new HeaderField(name, value));
        if (exactIndex != -1)
        {
          byte[] src = HeadersFrame.EncodeInteger(exactIndex, 7);
          src[0] |= (byte) 128;
          buffer.WriteBytes(src);
        }
        else
        {
          // When only the name matches, its index goes in the prefix and the value follows as a
          // string literal.
          int tableIndex = table.FindNameIndex(name);
          if (tableIndex != -1)
          {
            byte[] prefix;
            if (sensitive)
            {
              // Sensitive fields use a 4-bit prefix with the top four bits cleared, the 0000
              // literal form that is not added to the table.
              prefix = HeadersFrame.EncodeInteger(tableIndex, 4);
              prefix[0] &= (byte) 15;
            }
            else
            {
              // Other fields use a 6-bit prefix with 0x40, the literal-with-incremental-indexing
              // form.
              prefix = HeadersFrame.EncodeInteger(tableIndex, 6);
              prefix[0] |= (byte) 64;
            }
            buffer.WriteBytes(prefix);
          }
          else
          {
            // With no name match, a zero-index byte (0x00 if sensitive, 0x40 otherwise) comes
            // first, and the name follows as a string literal.
            if (sensitive)
              buffer.WriteByte((byte) 0);
            else
              buffer.WriteByte((byte) 64);
            // Huffman strings carry their coded length with bit 0x80 set; raw strings keep that
            // bit clear. Values below follow the same rule.
            if (huffman)
            {
              byte[] bytes = HuffmanCodec.Encode(name);
              int length = bytes.Length;
              byte[] src = HeadersFrame.EncodeInteger(length, 7);
              src[0] |= (byte) 128;
              buffer.WriteBytes(src);
              buffer.WriteRange(bytes, 0, length);
            }
            else
            {
              buffer.WriteBytes(HeadersFrame.EncodeInteger(FileReadStream.GetStringLength<string>(name, 239, 'þ'), 7));
              buffer.WriteBytes(CertificateCodec.EncodeWithDefaultCharset(name));
            }
          }
          if (huffman)
          {
            byte[] bytes = HuffmanCodec.Encode(value);
            int length = bytes.Length;
            byte[] src = HeadersFrame.EncodeInteger(length, 7);
            src[0] |= (byte) 128;
            buffer.WriteBytes(src);
            buffer.WriteRange(bytes, 0, length);
          }
          else
          {
            buffer.WriteBytes(HeadersFrame.EncodeInteger(FileReadStream.GetStringLength<string>(value, 788, '̅'), 7));
            buffer.WriteBytes(CertificateCodec.EncodeWithDefaultCharset(value));
          }
          // Each literal that is not sensitive is inserted at 62, the first dynamic index after
          // HPACK's 61 static entries. This matches the insert DecodeHeaders makes for 0x40
          // fields.
          if (!sensitive)
            table.InsertEntry(62, name, value);
        }
      }
      return buffer.ToArray() as byte[];
    }

    /// <summary>
    /// Reads one HPACK string literal. The H bit is peeked before DecodeInteger consumes the byte,
    /// because the 7-bit prefix decode masks it off. The length bytes that follow are then either
    /// Huffman-decoded or passed to DecodeTrimmedNull.
    /// </summary>
    private static string ReadHeaderString(PacketBuffer buffer)
    {
      int first = (int) buffer.PeekByte(buffer.GetPosition());
      bool huffman = (first & 128) == 128;
      int length = HeadersFrame.DecodeInteger(buffer, 7);
      object text;
      if (huffman)
        text = HuffmanCodec.Decode(buffer.ReadBytesChecked(length));
      else
        text = CertificateCodec.DecodeTrimmedNull(buffer.ReadBytesChecked(length));
      return (string) text;
    }

    /// <summary>
    /// Walks the block one representation at a time, picks the form from the high bits of the
    /// peeked first byte, and appends each decoded field to the returned list.
    /// </summary>
    public static BracketList DecodeHeaders(byte[] data, int offset, int length, StaticTable table)
    {
      BracketList list = new BracketList();
      PacketBuffer buffer = new PacketBuffer(data);
      while ((long) ((int) buffer.GetPosition() + offset) < (long) length)
      {
        int index = 0;
        string name = "";
        string value = "";
        int first = (int) buffer.PeekByte(buffer.GetPosition());
        // 0x80 is an indexed field: both name and value come from the table entry.
        if ((first & 128) == 128)
        {
          index = HeadersFrame.DecodeInteger(buffer, 7);
          name = table.GetEntry(index).GetName();
          value = table.GetEntry(index).GetValue();
        }
        else if ((first & 64) == 64)
        {
          // 0x40 is a literal with incremental indexing. Nonzero low bits are a 6-bit name index.
          // A byte of exactly 0x40 means the name follows as a string, so that flag byte is
          // consumed with ReadByte first.
          if (first != 64)
          {
            index = HeadersFrame.DecodeInteger(buffer, 6);
            name = table.GetEntry(index).GetName();
          }
          else
          {
            buffer.ReadByte();
            name = HeadersFrame.ReadHeaderString(buffer);
          }
          value = HeadersFrame.ReadHeaderString(buffer);
          // Only this form adds to the table, which keeps the table in step with the encoder's
          // inserts.
          table.InsertEntry(62, name, value);
        }
        else if ((first & 32) == 32)
        {
          // 0x20 is a dynamic table size update: its value is read and discarded, and no field is
          // added.
          HeadersFrame.DecodeInteger(buffer, 5);
          continue;
        }
        else if ((first & 16) == 16)
        {
          // 0x10 is a literal that is never indexed. The name is handled the same way but with a
          // 4-bit prefix, and nothing is inserted.
          if (first != 16)
          {
            index = HeadersFrame.DecodeInteger(buffer, 4);
            name = table.GetEntry(index).GetName();
          }
          else
          {
            buffer.ReadByte();
            name = HeadersFrame.ReadHeaderString(buffer);
          }
          value = HeadersFrame.ReadHeaderString(buffer);
        }
        else if ((first & 15) == first)
        {
          // This branch is reached only when the top four bits are clear, which the checks above
          // guarantee, so it is the literal-without-indexing form. A zero byte means the name
          // follows as a literal.
          if (first != 0)
          {
            index = HeadersFrame.DecodeInteger(buffer, 4);
            name = table.GetEntry(index).GetName();
          }
          else
          {
            buffer.ReadByte();
            name = HeadersFrame.ReadHeaderString(buffer);
          }
          value = HeadersFrame.ReadHeaderString(buffer);
        }
        SequencePipeline.AddUnique<object, ArrayList>(list, new HeaderField(name, value), 711, 'ˤ');
      }
      return list;
    }
  }
}
