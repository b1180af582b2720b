/*
 * Turns a CompressedDataPacket's source into a byte stream for a decoder. It keeps a 131072-byte
 * buffer, refills it through the packet's ReadFromSource once it is used up, and serves ReadByte
 * and ReadBlock from it, reporting -1 once a refill yields nothing.
 */
using System;
using System.IO;

namespace QuadeRix
{
  internal sealed class CompressedInputStream : StreamWrapper
  {
    protected internal int ReadPos;
    protected internal int Available;
    private CompressedDataPacket packet = null;
    protected internal byte[] Buffer = new byte[131072];

    internal CompressedInputStream(CompressedDataPacket packet)
      : base()
    {
      this.packet = packet;
    }

    public override int ReadByte()
    {
      if (ReadPos >= this.Available)
      {
        ToArray();
        if (this.Available == 0)
        {
          return -1;
        }
      }

      return Buffer[ReadPos++] & 255;
    }

    public override int Read(byte[] data)
    {
      return ReadBlock(data, 0, data.Length);
    }

    /// <summary>
    /// Copies byte by byte through ReadByte. It returns -1 only when not even the first byte
    /// exists; otherwise it returns the count read, which is short at end of data. An IOException
    /// after the first byte ends the loop and keeps what was copied. Null data throws
    /// NullReferenceException, and a bad range throws Exception.
    /// </summary>
    public override int ReadBlock(byte[] data, int offset, int length)
    {
      if (data == null)
      {
        throw new NullReferenceException();
      }

      if (!(offset >= 0 && length >= 0 && length <= data.Length - offset))
      {
        throw new Exception();
      }

      if (length == 0)
      {
        return 0;
      }

      int value = ReadByte();
      if (value == -1)
      {
        return -1;
      }

      data[offset] = (byte)value;
      int read = 1;
      try
      {
        while (read < length)
        {
          value = ReadByte();
          if (value == -1)
          {
            break;
          }

          data[offset + read] = (byte)value;
          read++;
        }
      }
      catch (IOException)
      {
      }

      return read;
    }

    /// <summary>
    /// Refills Buffer from position 0. A zero or negative result from ReadFromSource leaves
    /// Available at 0, which ReadByte reports as end. With no packet, it throws ConnectionException
    /// 105.
    /// </summary>
    protected internal void ToArray()
    {
      if (this.packet == null)
      {
        throw new ConnectionException(105, PgpUtil.PacketErrorText(105));
      }

      ReadPos = 0;
      this.Available = 0;
      int read = this.packet.ReadFromSource(Buffer, 131072);
      if (read > 0)
      {
        this.Available = read;
      }
    }
  }
}
