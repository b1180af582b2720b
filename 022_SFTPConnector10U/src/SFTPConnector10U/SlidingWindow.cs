/*
 * Circular buffer whose size a must be a power of two, since every index wraps with the mask a -
 * 1. extent.Start holds the capacity and extent.End the number of bytes written but not yet copied
 * out. WriteByte, CopyMatch and ReadFrom add bytes at windowEnd, and CopyOut removes the oldest
 * ones.
 */
namespace SFTPConnector10U
{
  internal sealed class SlidingWindow
  {
    private int windowMask;
    private byte[] windowBuffer;
    private int windowEnd;
    private FtpConnectionSettings.LayoutPair extent;

    public SlidingWindow(int a)
    {
      int num1 = 0;
      this.extent.Start = num1;
      this.windowMask = 0;
      this.windowBuffer = (byte[]) null;
      int num2 = 0;
      this.extent.End = num2;
      this.windowEnd = 0;
      int num3 = a;
      this.extent.Start = num3;
      this.windowMask = a - 1;
      this.windowBuffer = new byte[a];
    }

    public void WriteByte(int a)
    {
      this.extent.End += 1;
      this.windowBuffer[this.windowEnd++] = (byte) a;
      this.windowEnd &= this.windowMask;
    }

    private void CopyWrapped(int a, int c, int d)
    {
      int num1 = 0;
      while (num1 < c)
      {
        this.windowBuffer[this.windowEnd++] = this.windowBuffer[a++];
        this.windowEnd &= this.windowMask;
        a &= this.windowMask;
        ++num1;
      }
    }

    /// <summary>
    /// Appends a bytes copied from c bytes back. When neither range wraps and a &lt;= c, a block
    /// copy is used. Longer copies overlap their own output, so they go byte by byte and repeats
    /// spread: distance 1 with length 5 repeats one byte five times.
    /// </summary>
    public void CopyMatch(int a, int c)
    {
      this.extent.End += a;
      int num1 = this.windowEnd - c & this.windowMask;
      int num2 = this.extent.Start - a;
      if (num1 <= num2 && this.windowEnd < num2)
      {
        if (a <= c)
        {
          NetworkHelpers.CopyArray(this.windowBuffer, num1, this.windowBuffer, this.windowEnd, a);
          this.windowEnd += a;
        }
        else
        {
          int num5 = 0;
          while (num5 < a)
          {
            this.windowBuffer[this.windowEnd++] = this.windowBuffer[num1 + num5];
            ++num5;
          }
        }
      }
      else
        this.CopyWrapped(num1, a, c);
    }

    /// <summary>
    /// Reads from a into the buffer, limited by free space and by a.H(). A read that crosses the
    /// buffer end is split in two, and the second part is read only if the first part was filled
    /// completely.
    /// </summary>
    public int ReadFrom(LS a, int c)
    {
      if (this.extent.Start - this.extent.End < c)
        c = this.extent.Start - this.extent.End;
      if (a.H() < c)
        c = a.H();
      int num1 = this.extent.Start - this.windowEnd;
      int num2;
      if (c <= num1)
      {
        num2 = a.s(this.windowBuffer, this.windowEnd, c);
      }
      else
      {
        num2 = a.s(this.windowBuffer, this.windowEnd, num1);
        if (num2 == num1)
          num2 += a.s(this.windowBuffer, 0, c - num1);
      }
      this.windowEnd = this.windowEnd + num2 & this.windowMask;
      this.extent.End += num2;
      int num3 = num2;
      return num3;
    }

    public int GetFreeSpace()
    {
      int num = this.extent.Start - this.extent.End;
      return num;
    }

    public int GetAvailable()
    {
      int num = this.extent.End;
      return num;
    }

    /// <summary>
    /// Copies up to d of the oldest pending bytes into a at offset c, in order. Example: with
    /// capacity 8, windowEnd 2, 5 pending and d 5, num1 is 2, so buffer bytes 5 to 7 are copied
    /// first, then bytes 0 to 1.
    /// </summary>
    public int CopyOut(byte[] a, int c, int d)
    {
      int num1 = this.windowEnd;
      if (d > this.extent.End)
        d = this.extent.End;
      else
        num1 = this.windowEnd - this.extent.End + d & this.windowMask;
      int num2 = d;
      int num3;
      if ((num3 = d - num1) > 0)
      {
        NetworkHelpers.CopyArray(this.windowBuffer, this.extent.Start - num3, a, c, num3);
        c += num3;
        d = num1;
      }
      NetworkHelpers.CopyArray(this.windowBuffer, num1 - d, a, c, d);
      this.extent.End -= num2;
      if (this.extent.End < 0)
        throw new SftpException2(199, "window not filled");
      int num4 = num2;
      return num4;
    }
  }
}
