/*
 * Receives the items of one concatenated feed and pushes each to the caller's context, along with
 * channel and source fields. The optional per-feed limit is applied before the lock is taken.
 */
using MelmeTro;
using MelmeTro.FeedOps;

namespace shared30l
{
	internal sealed class ConcatState : AsyncState
	{
		public object syncLock;
		public long maxItems = -1;
		public int itemCount = 0;

		public override void FireItem(RSBItem item)
		{
			// The counter counts every item, including dropped ones. With maxItems 2, the third
			// item reaches 3 and is skipped, and a value of 0 drops all items.
			itemCount++;

			if (maxItems != -1 && itemCount > maxItems)
				return;

			lock (syncLock)
			{
				// When both contexts are the same, the item is not copied here.
				if (OriginalContext != ContextUsed)
					OriginalContext.GetOutputItem().CopyFrom(item);

				// The channel fields come from the session's current input, and a missing value
				// becomes an empty string.
				ItemAttributes currentState = ((RssScriptContext)ContextUsed).GetContext().PeekInput();

				string title = (currentState.GetFirstValue("rss:title", false) == null) ? "" : currentState.GetFirstValue("rss:title", false);
				string desc = (currentState.GetFirstValue("rss:description", false) == null) ? "" : currentState.GetFirstValue("rss:description", false);
				string link = (currentState.GetFirstValue("rss:link", false) == null) ? "" : currentState.GetFirstValue("rss:link", false);

				OriginalContext.SetOutput("feed:title", title);
				OriginalContext.SetOutput("feed:description", desc);
				OriginalContext.SetOutput("feed:link", link);
				OriginalContext.SetOutput("feed:source", Feed);

				OriginalContext.PushItem();
			}
		}
	}
}
