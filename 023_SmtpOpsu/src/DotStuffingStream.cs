/*
 * A read-side stream that doubles every '.' found at the start of a line while copying bytes from
 * an inner stream. For example, ".x\n.y" comes out as "..x\n..y". Bytes taken from the inner
 * stream but not yet copied to the caller stay in the pending buffer until the next call. The
 * output can fill count before all pending input is used, because doubling adds bytes.
 */
using System.Threading;

namespace SmtpOpsu
{
  internal sealed class DotStuffingStream : StreamWrapper2
  {
    /// <summary>
    /// Starts true, so a dot in the very first byte is doubled too.
    /// </summary>
    private bool atLineStart = true;
    internal StreamWrapper2 InnerStream;
    private Rc4Unsupported.PacketBuffer pending;

    internal DotStuffingStream(StreamWrapper2 inner)
    {
      this.pending = new Rc4Unsupported.PacketBuffer();
      object obj1 = new byte[0];
      this.pending.data = obj1 as byte[];
      int num1 = 0;
      this.pending.offset = num1;
      int num2 = 0;
      this.pending.length = num2;

      this.InnerStream = inner;
    }

    public override int ReadByte()
    {
      byte[] single = new byte[1];
      int num1 = this.ReadRange(single, 0, 1) == -1 ? -1 : single[0] & (int) byte.MaxValue;
      return num1;
    }

    public override int ReadRange(byte[] buffer, int offset, int count)
    {
      // Refills only when fewer than count bytes are pending. Leftovers are moved to the front of
      // a new array of size count, and the inner stream fills the rest.
      if (count > this.pending.length)
      {
        byte[] previous = this.pending.data;
        this.pending.data = new byte[count];
        SystemUtil.CopyArray(previous, this.pending.offset, this.pending.data, 0, this.pending.length);
        int read = this.InnerStream.ReadRange(this.pending.data, this.pending.length, count - this.pending.length);
        // End of the inner stream returns -1 only when nothing is left over. Otherwise the
        // leftovers are still handed out.
        if (read == -1)
        {
          if (this.pending.length == 0)
            return -1;
        }
        else
        {
          this.pending.length += read;
        }
        this.pending.offset = 0;
      }

      int written = 0;
      int end = this.pending.offset + this.pending.length;
      while (written < count && this.pending.offset < end)
      {
        // Writes the extra dot without advancing offset. The clear flag then sends the same dot
        // through the else branch, even on a later call if count ran out here.
        if (this.pending.data[this.pending.offset] == (byte) 46 && this.atLineStart)
        {
          buffer[offset + written++] = (byte) 46;
          this.atLineStart = false;
        }
        else
        {
          // Only a LF byte marks the start of a new line.
          this.atLineStart = this.pending.data[this.pending.offset] == (byte) 10;
          buffer[offset + written++] = this.pending.data[this.pending.offset++];
        }
      }

      // Whatever was not consumed stays pending from the current offset.
      this.pending.length = end - this.pending.offset;
      return written;
    }

    public override void Flush()
    {
      this.InnerStream.Flush();
    }

    internal static SynchronizationContext CurrentSyncContext(int key1, char key2)
    {
      return SynchronizationContext.Current;
    }
  }
}
