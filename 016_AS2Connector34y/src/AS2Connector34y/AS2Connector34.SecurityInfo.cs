/*
 * Turns a byte count into a whole percentage of totalBytes; it returns -1 until a valid
 * computation happens, then keeps the last value whenever total or done is not positive.
 */
using nsoftware.Sys.Internal.Public;

namespace AS2Connector34y
{
internal sealed class ProgressTracker
{
  internal long totalBytes;

  private CSystemTime.IntHolder percent;

  internal int ComputePercent(long done)
  {
    int result;
    if (this.totalBytes > 0L && done > 0L)
      this.percent.Value = (int)(100L * done / this.totalBytes);
    result = this.percent.Value;
    return result;
  }

  public ProgressTracker()
    : base()
  {
    this.percent = new CSystemTime.IntHolder();
    this.totalBytes = (long)(0L);
    int i;
    i = -1;
    this.percent.Value = i;
  }

  internal sealed class MessageRecord
  {
    internal byte[] Data;

    internal byte[] Key;

    internal string Name;

    internal string Location;

    internal bool IsCompressed;

    internal Certificate Info;
  }
}
}
