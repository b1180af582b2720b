/*
 * Accepts a file only when its name ends in ".queued"; the entry argument is not consulted.
 */
namespace SmtpOpsu
{
  internal sealed class QueuedMessageFilter : FilterBase
  {
    public bool HasQueuedFile(FileEntry entry, string name)
    {
      bool fK = name.EndsWith(".queued");
      return fK;
    }

    internal sealed class RetryState
    {
      internal int attempts;
    }
  }
}
