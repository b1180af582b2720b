/*
 * Replays a previously saved feed as the current result. The feed is read from the context's
 * pending items or from a disk cache, depending on the URL.
 */
using System;

namespace FormulaEngine
{

	internal sealed class SavedFeedSource : OperationSpec
	{

		private string url;

		private string suffix = "";

		private string baseUrl = "";

		public SavedFeedSource(string baseUrl)
		{
			this.baseUrl = baseUrl;
		}

		public void SetSuffix(string suffix)
		{
			this.suffix = suffix;
		}

		public void Load(FeedContext context, bool cacheOnly)
		{
			this.url = this.baseUrl + this.suffix;
			CachedFeedWriter cachedFeedCache = null;
			ObjectList3 cachedResults = null;
			string key = "";
			int num = 0;
			// In-memory feeds are looked up by the full URL. Disk feeds use the URL-decoded text
			// after the scheme and 'disk/' as the cache name under the current root. Any other URL
			// is rejected.
			if (this.url.IndexOf(FeedProvider.LocalCacheScheme + "mem/") != -1)
			{
				cachedResults = (ObjectList3)context.PendingItems.Lookup(this.url);
			}
			else
			{
				if (this.url.IndexOf(FeedProvider.LocalCacheScheme + "disk/") != -1)
				{
					key = TextHelper.Tail(this.url, (FeedProvider.LocalCacheScheme + "disk/").Length);
					num = CachedFeedWriter.ModeLoadCache;
					cachedFeedCache = new CachedFeedWriter((string)context.rootStack.Peek(), RequestHelpers.DecodeComponent(key));
					cachedFeedCache.CacheMode = num;
					cachedFeedCache.UpdateMode = CachedFeedWriter.ModeReplace;
					cachedFeedCache.ProcessFeed(context);
					cachedResults = cachedFeedCache.GetItems();
				}
				else
				{
					throw new MelmeTro.RSBException("rsb:saved_feed", "The URL specified '" + this.url + "', is not a valid MelmeTro saved feed URL.");
				}
			}
			if (cachedResults != null)
			{
				// The first saved item is merged into the current item. Each further one replaces
				// the output item's attributes and is dispatched, so three saved items give one
				// merge and two dispatches.
				if (cachedResults.CountItems() > 0)
				{
					AttributeItem current = context.CurrentItem();
					AttributeItem output = context.CurrentOutput();
					current.CopyFrom((AttributeItem)cachedResults.GetItem(0), true);
					for (int i = 1; i < cachedResults.CountItems(); i++)
					{
						AttributeItem item = (AttributeItem)cachedResults.GetItem(i);
						output.ClearAttr("*");
						output.CopyFrom(item, true);
						context.DispatchToHandler(output);
					}
				}
				return;
			}
			// Reached when the lookup found no list, for example an unknown mem/ URL.
			throw new MelmeTro.RSBException("rsb:saved_feed", "The feed '" + this.url + "' is not one of the saved feeds.");
		}

		public OperationInfo Describe(FeedContext context)
		{
			throw new MelmeTro.RSBException("info_not_available", "Info is not available for cached calls.");
		}
	}
}
