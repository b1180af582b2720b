/*
 * Handles each item delivered for one concatenated feed: it counts the item, drops it once past
 * the per-feed cap, and under the lock shared by all states stamps the channel title, description,
 * link and feed URL on the original context and pushes it.
 */
using MelmeTro;
using MelmeTro.FeedOps;

namespace EltaFen
{
  internal sealed class ConcatState : AsyncState
  {
    public object OurLock;
    public long MaxItems = -1;
    public int ItemCount = 0;

    public override void FireItem(RSBItem item)
    {
      ItemCount++;

      // With MaxItems 2 the third item makes ItemCount 3 and is dropped; -1 means no cap.
      if (MaxItems != -1 && ItemCount > MaxItems)
        return;

      lock (OurLock)
      {
        if (OriginalContext != ContextUsed)
          OriginalContext.GetOutputItem().CopyFrom(item);

        FeedData feed = ((OperationContext)ContextUsed).GetSession().HH() as FeedData;

        string title = feed.yC("rss:title", false) ?? "";
        string description = feed.yC("rss:description", false) ?? "";
        string link = feed.yC("rss:link", false) ?? "";

        OriginalContext.SetOutput("feed:title", title);
        OriginalContext.SetOutput("feed:description", description);
        OriginalContext.SetOutput("feed:link", link);
        OriginalContext.SetOutput("feed:source", Feed);
        OriginalContext.PushItem();
      }
    }
  }
}
