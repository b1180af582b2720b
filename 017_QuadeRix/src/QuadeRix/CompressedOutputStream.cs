/*
 * Gathers an encoder's output in a 131072-byte buffer. The buffer goes to the owning packet's Feed
 * whenever it is full and on every Flush or Close, so the packet can frame the bytes for its sink.
 */
using System;

namespace QuadeRix
{
  internal sealed class CompressedOutputStream : StreamWrapper
  {
    protected internal byte[] Buffer;
    protected internal int Count;
    private ContextAdapter.ContextHolder owner;

    internal CompressedOutputStream(CompressedDataPacket packet)
      : base()
    {
      owner = new ContextAdapter.ContextHolder();
      Buffer = new byte[131072];
      owner.holder = packet;
    }

    /// <summary>
    /// Drains only when the buffer is already full and another byte arrives, so a full buffer waits
    /// for the next byte or a Flush.
    /// </summary>
    public override void Write(int value)
    {
      if (Count >= 131072)
      {
        Drain();
      }

      Buffer[Count++] = (byte)(value & 255);
    }

    public override void Write(byte[] data)
    {
      WriteBlock(data, 0, data.Length);
    }

    /// <summary>
    /// After the range check, writes byte by byte so drains also happen in the middle of large
    /// blocks.
    /// </summary>
    public override void WriteBlock(byte[] data, int offset, int length)
    {
      if (data == null)
      {
        throw new NullReferenceException();
      }

      if (!(offset >= 0 && offset <= data.Length && length >= 0 && offset + length <= data.Length && offset + length >= 0))
      {
        throw new Exception();
      }

      for (int index = 0; index < length; index++)
      {
        this.Write((int)data[offset + index]);
      }
    }

    public override void Write(string value)
    {
      this.Write(EncodingHelper.EncodeDefault(value));
    }

    /// <summary>
    /// Long and char values keep only their low 8 bits through Write(int); for example, 0x141 is
    /// stored as 0x41.
    /// </summary>
    public override void Write(long value)
    {
      this.Write((int)value);
    }

    public override void Write(char value)
    {
      this.Write((int)value);
    }

    public override void Close()
    {
      Drain();
    }

    public override void Flush()
    {
      Drain();
    }

    /// <summary>
    /// Hands Count bytes to the packet and empties the buffer. With no packet, it throws
    /// ConnectionException 106.
    /// </summary>
    protected internal void Drain()
    {
      if (owner.holder == null)
      {
        throw new ConnectionException(106, PgpUtil.PacketErrorText(106));
      }

      owner.holder.Feed(Buffer, Count);
      Count = 0;
    }
  }
}
