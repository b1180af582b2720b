/*
 * Collects byte ranges into a growable buffer and hands back a copy trimmed to what was written.
 * The write position is kept in the i field of a DotUnstuffStream.ReadState, not in this class.
 * Append grows the buffer before copying, and ToArray copies out only the written bytes.
 */
#pragma warning disable 1591

namespace AS2Connector34y
{
  public class ByteWriter
  {
    private byte[] buffer;
    private DotUnstuffStream.ReadState state;

    public ByteWriter()
    {
      this.state = new DotUnstuffStream.ReadState();
      this.state.N = "utf-8";
      this.buffer = new byte[256];
      this.state.v = -1;
    }

    private void EnsureCapacity(int a)
    {
      int length = this.state.i + a;
      if (this.buffer.Length >= length)
        return;
      // Grows to the needed length plus a quarter: 256 bytes full plus a 10-byte append needs 266,
      // so it allocates 266 + 66 = 332.
      byte[] numArray = new byte[length + length / 4];
      ArrayCopier.CopyArray(this.buffer, 0, numArray, 0, this.state.i);
      this.buffer = numArray;
    }

    public ByteWriter Append(byte[] a, int b, int d)
    {
      if (a != null)
      {
        // d is taken as an exclusive end index, so b=2, d=6 copies 4 bytes.
        int num = d - b;
        this.EnsureCapacity(num);
        ArrayCopier.CopyArray(a, b, this.buffer, this.state.i, num);
        this.state.i += num;
      }
      return this;
    }

    public byte[] ToArray()
    {
      byte[] numArray = new byte[this.state.i];
      ArrayCopier.CopyArray(this.buffer, 0, numArray, 0, this.state.i);
      return numArray;
    }

    public static byte[] EmptyBytes = new byte[0];
  }
}
