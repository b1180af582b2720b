/*
 * Holds a compressed-data packet body as one algorithm byte followed by the compressed bytes. It
 * encodes or decodes data with the stream classes that byte selects: 1 for the Inflate family, 2
 * for Zlib and 3 for Bzip2. Whole-buffer work goes through the two Decompress overloads: the
 * byte[] one compresses input and stores it, and the TextBuffer2 one expands the stored bytes.
 * Streaming work goes through the base class, where FlushBuffer feeds Buffer5 into a lazily built
 * encoder over CompressedOutputStream and FillBuffer refills Buffer5 from a lazily built decoder
 * over CompressedInputStream. Accessors call PgpPacket.Parse first, so fields reflect a body that
 * was fed in.
 */
using System.IO;

namespace QuadeRix
{
  internal sealed class CompressedDataPacket : CompressedPacketBase
  {
    /// <summary>
    /// The compressed bytes that follow the algorithm byte. ParseBody and SetCompressed fill them,
    /// and WriteBody writes them out only when no sink is attached.
    /// </summary>
    private TextBuffer2 compressedData;
    /// <summary>
    /// Decoder built on the first FillBuffer call and reused by every later refill, so decoder
    /// state carries across buffers.
    /// </summary>
    internal StreamWrapper Reader2;
    /// <summary>
    /// Encoder built on the first FlushBuffer call; FinishCompression needs it to exist already.
    /// </summary>
    internal StreamWrapper Writer;
    private Rc4Unsupported.Rc4State algorithm;

    /// <summary>
    /// BeginTag(8) sets the tag and marks the body for rebuilding, so the first ToByteArray builds
    /// it from algorithm 1 and the stored data; the level starts at 4.
    /// </summary>
    public CompressedDataPacket()
      : base()
    {
      algorithm = new Rc4Unsupported.Rc4State();
      compressedData = new TextBuffer2();
      BeginTag(8);
      algorithm.Value = 1;
      Quality = 4;
      Reader2 = null;
      Writer = null;
    }

    /// <summary>
    /// Hides the base bool ToByteArray and returns the algorithm byte. The cast reaches
    /// PgpPacket.Parse because CompressedPacketBase hides Parse with a version that returns the
    /// remaining count.
    /// </summary>
    public new byte ToByteArray()
    {
      ((PgpPacket)this).Parse();
      return algorithm.Value;
    }

    /// <summary>
    /// Clears the body for rebuilding only when the value actually changes, so setting the same
    /// algorithm keeps an already built body.
    /// </summary>
    public void SetAlgorithm(byte value)
    {
      if (algorithm.Value != value)
      {
        algorithm.Value = value;
        BeginEncode();
      }
    }

    public new byte[] HasSink()
    {
      ((PgpPacket)this).Parse();
      return compressedData.ToArray();
    }

    public new int IsEncoding()
    {
      ((PgpPacket)this).Parse();
      return compressedData.GetLength();
    }

    /// <summary>
    /// Replaces the stored bytes and clears the body, so the next ToByteArray rebuilds it through
    /// WriteBody.
    /// </summary>
    public void SetCompressed(byte[] data, int length)
    {
      compressedData.S(data, length);
      BeginEncode();
    }

    public int GetLevel()
    {
      return Quality;
    }

    public void SetLevel(int level)
    {
      Quality = level;
    }

    public override int GetCompressionId()
    {
      return 1;
    }

    /// <summary>
    /// Expands the stored compressed bytes into output by algorithm. An
    /// unknown algorithm copies the bytes through unchanged.
    /// </summary>
    public void Decompress(TextBuffer2 output)
    {
      StreamWrapper input = new ByteArrayStream(HasSink());
      try
      {
        switch (ToByteArray())
        {
          case 1:
            input = new InflateStream(input);
            break;
          case 2:
            input = new ZlibInflateStream(input);
            break;
          case 3:
            input = new Bzip2InputStream(input, new Bzip2EntryInflater(), 4096, 0, false);
            break;
        }

        // Reads in 64 KiB chunks until ReadBlock returns zero or less, appending each chunk to
        // output. An IOException from any decoder becomes ConnectionException 132.
        byte[] chunk = new byte[65536];
        int read;
        while ((read = input.ReadBlock(chunk, 0, chunk.Length)) > 0)
        {
          output.F(chunk, read);
        }
      }
      catch (IOException e)
      {
        throw new ConnectionException(e, 132, "Decompress data failed.");
      }
    }

    /// <summary>
    /// Compresses the first length bytes of data with the encoder chosen by the algorithm byte and
    /// stores the result as the packet's compressed bytes. Algorithms 1 and 2 also pass Quality to
    /// ReserveSpace. Null data or a length of zero or less leaves the packet unchanged.
    /// </summary>
    public void Decompress(byte[] data, int length)
    {
      if (data == null || length <= 0)
      {
        return;
      }

      MemoryBufferStream memory = new MemoryBufferStream();
      StreamWrapper compressor = null;
      try
      {
        switch (ToByteArray())
        {
          case 1:
            compressor = new OutputStreamBase(memory);
            ((OutputStreamBase)compressor).ReserveSpace(Quality);
            break;
          case 2:
            compressor = new ZlibOutputStream(memory);
            ((ZlibOutputStream)compressor).ReserveSpace(Quality);
            break;
          case 3:
            compressor = new WrappedOutputStream(memory, 4096, null);
            break;
          // Any other algorithm stores the input as is, matching how Decompress(TextBuffer2)
          // passes unknown data through.
          default:
            SetCompressed(data, length);
            return;
        }

        compressor.WriteBlock(data, 0, length);
        // Flushes before ToArray2 so output still held by the encoder reaches memory.
        compressor.Flush();
        byte[] result = memory.ToArray2() as byte[];
        SetCompressed(result, result.Length);
      }
      catch (IOException e)
      {
        throw new ConnectionException(e, 133, "Decompress data failed.");
      }
    }

    /// <summary>
    /// Refills Buffer5 for the base ReadByte and ReadDecoded. Each call drops any unread bytes and
    /// reads up to 131072 decoded bytes. On end of data WritePos stays 0, which those callers
    /// report as end.
    /// </summary>
    protected internal override void FillBuffer()
    {
      try
      {
        if (Reader2 == null)
        {
          // The input stream pulls still-compressed bytes through this packet's ReadFromSource, so
          // the decoder reads the framed body chunk by chunk.
          CompressedInputStream input = new CompressedInputStream(this);
          switch (ToByteArray())
          {
            case 1:
              Reader2 = new InflateStream(input);
              break;
            case 2:
              Reader2 = new ZlibInflateStream(input);
              break;
            case 3:
              Reader2 = new Bzip2InputStream(input, new Bzip2EntryInflater(), 4096, 0, false);
              break;
            // Unlike the whole-buffer paths, streaming rejects an unknown algorithm, throwing code
            // 132.
            default:
              throw new ConnectionException(132, "Not supported compression algorithm.");
          }
        }

        ReadPos = 0;
        WritePos = 0;
        int read = Reader2.ReadBlock(base.Buffer5, 0, 131072);
        if (read > 0)
        {
          WritePos = read;
        }
      }
      catch (IOException e)
      {
        throw new ConnectionException(e, 132, "Decompress data failed.");
      }
    }

    /// <summary>
    /// Sends the WritePos bytes gathered in Buffer5 through the encoder, whose output travels
    /// through CompressedOutputStream into Feed and is framed for the sink. Resetting WritePos lets
    /// the buffer fill again.
    /// </summary>
    protected internal override void FlushBuffer()
    {
      try
      {
        if (Writer == null)
        {
          CompressedOutputStream output = new CompressedOutputStream(this);
          switch (ToByteArray())
          {
            case 1:
              Writer = new OutputStreamBase(output);
              ((OutputStreamBase)Writer).ReserveSpace(Quality);
              break;
            case 2:
              Writer = new ZlibOutputStream(output);
              ((ZlibOutputStream)Writer).ReserveSpace(Quality);
              break;
            case 3:
              Writer = new WrappedOutputStream(output, 4096, null);
              break;
            default:
              throw new ConnectionException(133, "Not supported compression algorithm.");
          }
        }

        Writer.WriteBlock(base.Buffer5, 0, WritePos);
        WritePos = 0;
      }
      catch (IOException e)
      {
        throw new ConnectionException(e, 133, "Decompress data failed.");
      }
    }

    /// <summary>
    /// Pushes the encoder's remaining output toward Feed. Writer must already exist, which
    /// FinishEncode ensures by calling Flush first.
    /// </summary>
    protected internal override void FinishCompression()
    {
      try
      {
        Writer.Flush();
      }
      catch (IOException e)
      {
        throw new ConnectionException(e, 133, "Decompress data failed.");
      }
    }

    /// <summary>
    /// With a sink attached, the body is only the algorithm byte and the compressed stream follows
    /// through Feed. Without a sink, the stored bytes are appended, and an empty store throws code
    /// 131.
    /// </summary>
    protected internal override void WriteBody(TextBuffer2 output)
    {
      PgpPacket.WriteLength(output, (int)algorithm.Value, 1);
      if (!base.HasSink())
      {
        if (compressedData.GetLength() <= 0)
        {
          throw new ConnectionException(131, PgpUtil.PacketErrorText(131));
        }

        output.F(compressedData.ToArray(), compressedData.GetLength());
      }
    }

    /// <summary>
    /// Reads the algorithm byte, then with length -1 takes the rest of the body as the compressed
    /// bytes, replacing earlier content.
    /// </summary>
    protected internal override void ParseBody()
    {
      algorithm.Value = (byte)this.ReadLength(1);
      compressedData.Reset();
      ReadInto(compressedData, -1);
    }

    /// <summary>
    /// base.ToString runs Describe, which resets the shared Builder and writes the header line; the
    /// lines below append to it.
    /// </summary>
    public override string ToString()
    {
      base.ToString();
      Builder.Append("\r\n\tCompression Algorithm: ");
      Builder.Append(PgpUtil.CompressionName(ToByteArray()));
      Builder.Append("\r\n\tCompressed Data: ");
      // A streaming packet (one with a source or a sink) shows no bytes. With a source it also
      // shows Parse(), which here is the base class's remaining byte count.
      if (base.ToByteArray() || base.HasSink())
      {
        Builder.Append("[Dynamic Data]");
        if (base.ToByteArray())
        {
          Builder.Append(", len = ");
          Builder.v(Parse());
        }
      }
      else
      {
        PgpUtil.AddBase64(HasSink(), IsEncoding(), Builder);
      }

      return Builder.GetText() as string;
    }
  }
}
