/*
 * Replays a saved feed whose URL is a base URL followed by a cache key, so SetCacheKey has to run
 * before LoadCachedFeed if the key is to be used. A URL containing the memory saved-feed prefix
 * takes its items from context.Registry.X. A URL with the disk prefix takes them from a FeedCache
 * that is rooted at the current path and uses the rest of the URL as the file name. Any other URL
 * throws rsb:saved_feed. Item 0 goes to the popped output item through ye. Each later item is
 * copied through qw and ye into the popped scope item, and NotifyResponder is called for it.
 */
using System;
using System.IO;

using MelmeTro;
using EltaFen;

namespace EltaFen
{
	internal sealed class CachedFeedSource : LoaderBase
	{
		private string cacheKey;

		private string feedUrl;

		private Utf8StringValue.ContentHolder baseUrlHolder;

		public CachedFeedSource(string baseUrl)
		{
			this.baseUrlHolder = new Utf8StringValue.ContentHolder();
			this.cacheKey = "";
			this.baseUrlHolder.Content = "";
			this.baseUrlHolder.Content = baseUrl;
		}

		public void SetCacheKey(string key)
		{
			this.cacheKey = key;
		}

		public void LoadCachedFeed(BusContext context, bool option)
		{
			this.feedUrl = EventDispatcher.JoinPair<string, string>(this.baseUrlHolder.Content, this.cacheKey, 609, 549);
			FeedBase source = null;
			object items = null;
			object fileName = "";
			int mode = 0;
			// A result other than -1 means the memory prefix appears somewhere in the URL, not
			// necessarily at its start.
			bool flag = ConnectionOptions.IndexOfText<string, string>(this.feedUrl, "rsbcache://local/mem/", 335, 326) != -1;
			if (flag)
			{
				items = (ObjectList)context.Registry.X(this.feedUrl);
			}
			else
			{
				flag = (ConnectionOptions.IndexOfText<string, string>(this.feedUrl, "rsbcache://local/disk/", 972, 965) == -1);
				if (flag)
				{
					throw new RSBException("rsb:saved_feed", AttributeEncoder.JoinText<string, string, string>("The URL specified '", this.feedUrl, "', is not a valid RSSBus saved feed URL.", 'Ϩ', 958));
				}
				// This takes the text after the first prefix-length characters. For the disk
				// prefix followed by "news.xml", the file name is "news.xml".
				fileName = ByteConverter.SubstringFrom(this.feedUrl, ConnectionBase.MeasureLength<string>("rsbcache://local/disk/", 983, 'σ'));
				mode = FeedCache.ModeFileBased;
				source = new FeedCache((string)context.PathStack.m(), ValueConverter.GD(fileName as string));
				(source as FeedCache).cacheMode = mode;
				(source as FeedCache).feedMode = FeedCache.ModeRewrite;
				(source as FeedCache).Merge(context);
				items = (source as FeedCache).GetItems() as ObjectList;
			}
			// A null list throws rsb:saved_feed, while an empty list produces no output at all.
			flag = (items as ObjectList != null);
			if (flag)
			{
				flag = ((items as ObjectList).t() > 0);
				if (flag)
				{
					object output = context.PopOutput();
					object scope = context.PopScope();
					(output as FeedData).ye((items as ObjectList).G(0) as FeedData, true);
					// The loop starts at 1 because item 0 has already gone to the output item.
					for (int i = 1; i < (items as ObjectList).t(); i++)
					{
						object entry = (items as ObjectList).G(i) as FeedData;
						(scope as FeedData).qw("*");
						(scope as FeedData).ye(entry as FeedData, true);
						context.NotifyResponder(scope as FeedData);
					}
				}
			}
			else
			{
				throw new RSBException("rsb:saved_feed", "The feed '" + this.feedUrl + "' is not one of the saved feeds.");
			}
		}

		/// <summary>
		/// Always throws, because there is no operation info for cached calls.
		/// </summary>
		public OperationInfo GetCallInfo(BusContext context)
		{
			throw new RSBException("info_not_available", "Info is not available for cached calls.");
		}

		internal static void DebugLog<T0>(T0 value, short key1, short key2) where T0 : class
		{
			Console.WriteLine((string)(object)value);
		}

		internal static void FlushWriter<T0>(T0 writer, char key1, int key2) where T0 : TextWriter
		{
			writer.Flush();
		}
	}
}
