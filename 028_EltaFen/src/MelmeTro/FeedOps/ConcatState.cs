using MelmeTro;

using System.Web;

using System.Threading;
using BeldeVioClass = MelmeTro.BeldeVio;

namespace MelmeTro.FeedOps
{
	/// <summary>
	/// Summary description for Concat.
	/// </summary>
	internal sealed class ConcatState: AsyncState
	{
		/// <summary>
		/// Maxcount of -1 means no limit. Otherwise only the first Maxcount items are pushed; later
		/// items are counted but dropped.
		/// </summary>
		public object Lock;
		public long Maxcount = -1;
		public int Itemcount = 0 ;


		public override void FireItem(RSBItem item) 
		{
			// Counted outside the lock, so concurrent feeds can race on Itemcount.
			Itemcount++;
			if (Maxcount == -1 || Itemcount <= Maxcount )
			{
				lock (Lock)
				{
					// We are not outputting to the output context.. so skip....
					if (OriginalContext != ContextUsed )
					{
						// copy the contents of the item to the output item..
						OriginalContext.GetOutputItem().CopyFrom(item);
					}

					string title1 = "";
					string description1 = "";
					string link1 = "";

					// Back track and get the data off the header of the feed.

					MetaItem meta = ((EngineContext)ContextUsed).GetCacheManager().GetMetaItem();


					// Missing header values become empty strings so every pushed item carries all
					// four feed outputs.
					if( meta.TM("rss:title", false) == null)
						title1 = "";
					else
						title1 = meta.TM("rss:title", false);

					if( meta.TM("rss:description", false) == null)
						description1 = "";
					else
						description1 = meta.TM("rss:description", false);

					if( meta.TM("rss:link", false) == null)
						link1 = "";
					else
						link1 = meta.TM("rss:link", false);

					// Send the new item to the out context..
					OriginalContext.SetOutput("feed:title", title1);
					OriginalContext.SetOutput("feed:description", description1);
					OriginalContext.SetOutput("feed:link", link1);
					// Tags each pushed item with the feed it came from.
					OriginalContext.SetOutput("feed:source", Feed);
					OriginalContext.PushItem();
			
				}
			}
		
		}
	}
}
