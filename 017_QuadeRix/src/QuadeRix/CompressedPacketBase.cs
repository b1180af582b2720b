/*
 * Streams a packet body both ways through the 131072-byte Buffer5. Writes fill Buffer5, Flush has
 * the subclass's FlushBuffer encode it, and the encoded bytes return through Feed. Feed writes the
 * tag header and frames data for the sink: new format uses 131072-byte partial chunks, old format
 * writes data unframed after an indeterminate header. FinishEncode writes the final chunk with a
 * definite length. Reads drain Buffer5, and FillBuffer refills it from ReadFromSource, which
 * counts down each chunk's length and reads the next partial-length header when one runs out.
 */
namespace QuadeRix
{
  internal abstract class CompressedPacketBase : PgpPacket, IByteCounter, IStreamControl
  {
    /// <summary>
    /// The downstream object that receives framed output; Flush, Feed and FinishEncode all need it
    /// set.
    /// </summary>
    private IStreamControl sinkStream;
    protected internal byte[] Buffer5;
    protected internal int ReadPos;
    protected internal int WritePos;
    /// <summary>
    /// Read state shared by the methods below. count is the number of bytes left in the current
    /// chunk (-1 for no limit), done says whether that chunk had a partial length, and source
    /// supplies the raw bytes.
    /// </summary>
    private IDocTranslator.CapturedCounters counters;
    internal int Quality;
    internal new TextBuffer2 Staging;
    internal long Seed;
    internal TextBuffer2 Pending;
    internal int Mark;
    internal TextBuffer2 Output;

    public abstract int GetCompressionId();

    protected internal abstract void FillBuffer();

    protected internal abstract void FlushBuffer();

    public CompressedPacketBase()
      : base()
    {
      counters = new IDocTranslator.CapturedCounters();
      Buffer5 = new byte[131072];
      PendingData = new TextBuffer2();
      counters.count = 0;
      counters.done = false;
      counters.source = null;
      // Leaving HasWritten true makes the first Feed write the tag header and body prefix before
      // any data.
      HasWritten = true;
      sinkStream = null;
      ReadPos = 0;
      WritePos = 0;
      PendingData.Reset();
    }

    public override bool IsPartial()
    {
      return true;
    }

    /// <summary>
    /// Any negative value becomes -1, which ReadFromSource treats as no length limit.
    /// </summary>
    public void SetRemaining(int remaining)
    {
      if (remaining < 0)
      {
        remaining = -1;
      }

      counters.count = remaining;
    }

    public void SetPartial(bool partial)
    {
      counters.done = partial;
    }

    public void SetSource(IByteCounter source)
    {
      counters.source = source;
    }

    public void SetSink(IStreamControl sink)
    {
      sinkStream = sink;
    }

    /// <summary>
    /// Hides PgpPacket.Parse and returns the remaining count instead of parsing.
    /// </summary>
    protected internal new int Parse()
    {
      return counters.count;
    }

    protected internal bool GetPartialFlag()
    {
      return counters.done;
    }

    protected internal new bool ToByteArray()
    {
      return counters.source != null;
    }

    protected internal bool HasSink()
    {
      return sinkStream != null;
    }

    protected internal new IByteCounter GetLength()
    {
      return counters.source;
    }

    public int GetZero()
    {
      return 1;
    }

    public int ReadByte()
    {
      if (ReadPos >= WritePos)
      {
        this.FillBuffer();
        if (WritePos == 0)
        {
          return -1;
        }
      }

      return Buffer5[ReadPos++] & 255;
    }

    /// <summary>
    /// Fills buffer from index 0 with up to count bytes, refilling Buffer5 as needed. It returns -1
    /// when nothing is available, otherwise the bytes copied. For count 10 with 4 unread bytes and
    /// then a 100-byte refill, it copies 1, then 3, then 6, and returns 10.
    /// </summary>
    public int ReadDecoded(byte[] buffer, int count)
    {
      int first = this.ReadByte();
      if (first == -1)
      {
        return first;
      }

      buffer[0] = (byte)first;
      int total = 1;
      count--;
      while (count > 0)
      {
        if (ReadPos >= WritePos)
        {
          this.FillBuffer();
          if (WritePos == 0)
          {
            return total;
          }
        }

        int chunk = count < WritePos - ReadPos ? count : WritePos - ReadPos;
        PgpUtil.Copy(Buffer5, ReadPos, buffer, total, chunk);
        count -= chunk;
        ReadPos += chunk;
        total += chunk;
      }

      return total;
    }

    public void ResetRead()
    {
      ReadPos = 0;
    }

    /// <summary>
    /// Copies in pieces and flushes only when the buffer is full before the next piece. For
    /// example, 200000 bytes into an empty buffer become 131072 bytes, a Flush, then 68928 bytes.
    /// </summary>
    public void WriteBytes(byte[] data, int count)
    {
      int offset = 0;
      while (count > 0)
      {
        if (WritePos >= 131072)
        {
          Flush();
        }

        int chunk = PgpUtil.Smaller(count, 131072 - WritePos);
        PgpUtil.Copy(data, offset, Buffer5, WritePos, chunk);
        WritePos += chunk;
        offset += chunk;
        count -= chunk;
      }
    }

    public void WriteByte(int value)
    {
      if (WritePos >= 131072)
      {
        Flush();
      }

      Buffer5[WritePos++] = (byte)(value & 255);
    }

    public void Flush()
    {
      this.FlushBuffer();
      sinkStream.Flush();
    }

    /// <summary>
    /// Order matters here. Flush encodes what is left in Buffer5, and FinishCompression pushes the
    /// encoder's tail through Feed into PendingData. Only then is PendingData written behind a
    /// definite, non-partial length header. With close set, the sink is finished too.
    /// </summary>
    public void FinishEncode(bool close)
    {
      Flush();
      this.FinishCompression();
      if (PendingData.GetLength() > 0)
      {
        TextBuffer2 header = new TextBuffer2();
        PgpPacket.WriteLengthHeader(header, PendingData.GetLength(), false);
        sinkStream.WriteBytes(header.ToArray(), header.GetLength());
        sinkStream.WriteBytes(PendingData.ToArray(), PendingData.GetLength());
        PendingData.Reset();
      }

      if (close)
      {
        sinkStream.FinishEncode(close);
      }
    }

    /// <summary>
    /// Reads raw bytes from source, capped at the current chunk's remaining count unless that count
    /// is -1. It returns -1 when the cap is 0 or the source ends. With 100 bytes left and a request
    /// for 131072, it reads at most 100; if all 100 arrive, the count hits 0 and the next chunk
    /// header is read. Without a source, it throws code 105.
    /// </summary>
    protected internal int ReadFromSource(byte[] buffer, int count)
    {
      int read = -1;
      if (counters.source == null)
      {
        throw new ConnectionException(105, PgpUtil.PacketErrorText(105));
      }

      if (Parse() >= 0)
      {
        count = PgpUtil.Smaller(count, Parse());
      }

      if (count <= 0)
      {
        return read;
      }

      read = counters.source.ReadDecoded(buffer, count);
      if (read < 0)
      {
        return read;
      }

      if (Parse() >= 0)
      {
        SetRemaining(Parse() - read);
        if (Parse() == 0)
        {
          this.ReadNextChunkHeader();
        }
      }

      return read;
    }

    protected internal virtual void FinishCompression()
    {
    }

    /// <summary>
    /// The first call writes the tag byte and the PgpPacket body prefix. In the new format the
    /// prefix goes into PendingData, so it counts toward the first chunk's length.
    /// </summary>
    protected internal new void Feed(byte[] data, int count)
    {
      if (HasWritten)
      {
        TextBuffer2 header = new TextBuffer2();
        WriteTag(header);
        sinkStream.WriteBytes(header.ToArray(), header.GetLength());
        PendingData.Reset();
        if (IsNewFormat())
        {
          PendingData.F(base.ToByteArray(), base.GetLength());
        }
        else
        {
          sinkStream.WriteBytes(base.ToByteArray(), base.GetLength());
        }

        HasWritten = false;
      }

      if (IsNewFormat())
      {
        PendingData.F(data, count);
        // Sends chunks only while more than 131072 bytes wait, so a last piece always stays for
        // FinishEncode's definite length. For example, 300000 pending bytes send two 131072-byte
        // chunks and keep 37856.
        while (PendingData.GetLength() > 131072)
        {
          TextBuffer2 lengthHeader = new TextBuffer2();
          PgpPacket.WriteLengthHeader(lengthHeader, 131072, true);
          sinkStream.WriteBytes(lengthHeader.ToArray(), lengthHeader.GetLength());
          sinkStream.WriteBytes(PendingData.ToArray(), 131072);
          PendingData.bg(131072);
        }
      }
      else
      {
        sinkStream.WriteBytes(data, count);
      }
    }

    /// <summary>
    /// Acts only for a new-format partial chunk that has a source. It reads the first length byte,
    /// asks ReadLengthFrom how many more follow (0, 1 or 4), reads them, and stores the new count
    /// and partial flag. The byte 241 alone gives 131072 and stays partial. A missing byte throws
    /// code 105.
    /// </summary>
    private void ReadNextChunkHeader()
    {
      if (!(IsNewFormat() && GetPartialFlag() && ToByteArray()))
      {
        return;
      }

      byte[] header = new byte[5];
      int value = counters.source.ReadByte();
      if (value < 0)
      {
        throw new ConnectionException(105, PgpUtil.PacketErrorText(105));
      }

      header[0] = (byte)value;
      int extra = PgpPacket.ReadLengthFrom(header, IsNewFormat(), true);
      for (int index = 0; index < extra; index++)
      {
        value = counters.source.ReadByte();
        if (value < 0)
        {
          throw new ConnectionException(105, PgpUtil.PacketErrorText(105));
        }

        header[index + 1] = (byte)value;
      }

      SetRemaining(PgpPacket.ReadLengthFrom(header, IsNewFormat(), false));
      this.SetPartial(PgpPacket.IsPartialLength(header[0]));
    }

    /// <summary>
    /// New format builds 0x80 | 0x40 | (tag &amp; 63), so tag 8 gives 0xC8. Old format builds 0x80
    /// | (tag &amp; 15) &lt;&lt; 2 | 3, so tag 8 gives 0xA3; its low bits 3 are what ReadLengthFrom
    /// reads as an indeterminate length.
    /// </summary>
    private void WriteTag(TextBuffer2 output)
    {
      int tag = 128;
      if (IsNewFormat())
      {
        tag |= 64;
        tag |= GetTag() & 63;
        output.@do((byte)(tag & 255));
      }
      else
      {
        tag |= (GetTag() & 15) << 2;
        tag |= 3;
        output.@do((byte)(tag & 255));
      }
    }
  }
}
