/*
 * Three feed combinators built on per-feed asynchronous states. Concat fetches each feed, in order
 * or on worker threads, and pushes every item onto the caller's output through one shared lock,
 * tagged with its feed's channel title, description, link and URL and capped per feed by maxitems.
 * Diff fetches a superset feed and a base feed and keys each item by its filter attribute values.
 * It records the keys from the superset, deletes the keys also found in the base, and outputs
 * whatever remains.
 */
using System;
using System.Collections;

using MelmeTro;

namespace MelmeTro.FeedOps
{
	public class Concat : FeedOp, RSBOperation
	{
		/// <summary>
		/// One lock per Concat instance, handed to every feed state so that concurrent FireItem
		/// calls write to the shared output context one at a time.
		/// </summary>
		private object itemLock;

		public Concat()
		{
			itemLock = new object();
		}

		public string Info() {
			return (@"<rsb:info desc='Concatenates the feeds specified.'><ns prefix='feed' name='http://ns.example/ns?BeldeVio/v2/'/><input name=user# desc='The user requesting authentication.'/><input name=password# desc='The password to use for authentication.'/><input name=auth# desc='The authentication scheme to use.' values='BASIC,DIGEST,NTLM'/><input name=http_headers# desc='Other headers to be used with an HTTP request. Separate multiple headers with CRLF.'/><input name=proxy_user desc='The proxy user requesting authentication.'/><input name=proxy_password desc='The proxy password to use for authentication.'/><input name=proxy_server desc='The proxy server to use.'/><input name=proxy_port desc='The proxy port to use.'/><input name=proxy_auto desc='If the proxy settings should automatically be detected from the system.' values='TRUE,FALSE'/><input name=proxy_authscheme desc='The authscheme to be used to authenticate with the proxy.' values='BASIC,DIGEST,NTLM'/><input name=proxy_ssl desc='If SSL should be used while connecting to the proxy.' values='AUTO,ALWAYS,NEVER,TUNNEL'/><input name=proxy_type desc='The type of firewall or proxy.' values='HTTP,TUNNEL,SOCKS4,SOCKS5' defaul='HTTP'/><input name='nolocal' desc='Prevent access to local feeds, operations, and files.' def='false' values='true, false'/><input name=feed# desc='The urls of the feeds to be concatenated.' required=true /><input name=maxitems# desc='The maximum number of items to picked from each feed, use -1 for all.' default='-1'/><input name=parallel desc='If true, fetch feeds in parallel using multiple threads' values='true,false' default='false' req='false'/><output name='feed:source' desc='The feed that the item belongs to.'/><output name='feed:title' desc='The title of the feed that the item belongs to. Note this is the channel title.'/><output name='feed:description' desc='The description of the feed that the item belongs to. Note this is the channel description.'/><output name='feed:link' desc='The link of the feed that the item belongs to. Note this is the channel link.'/><output name='*:*' desc='Attributes from the feeds specified.'/></rsb:info>");
		}

		public void Exec(RSBContext ctx)
		{
			long maxItems = -1;

			if (OpUtil.IsActive()) OpUtil.Prepare(ctx, null);

			int feedCount = ctx.GetInputCount("feed");
			ConcatFeedState[] states = new ConcatFeedState[feedCount];
			string[] sources = new string[feedCount];
			// init all the sources
            for (int i = 0; i < feedCount; i++)
			{
                // maxitems is read at the same index as feed, so the nth maxitems value limits the
                // nth feed; a missing or non-numeric value becomes -1, meaning no limit.
                object obj = ctx.GetInput("maxitems", i);
                if (obj is string)
                {
                    try
                    {
                        maxItems = long.Parse((string)obj);
                    }
                    catch (Exception ex)
                    {
                        maxItems = -1;
                    }
                }
                else
                {
                    maxItems = -1;
                }
                // Both contexts start as the caller's context; ConcatFeedState.FireItem copies the
                // item across only when ContextUsed is a different object.
                states[i] = new ConcatFeedState
                {
                    OriginalContext = ctx,
                    ContextUsed = ctx,
                    Feed = ctx.GetInput("feed", i),
                    MaxItems = maxItems,
                    SyncRoot = itemLock
                };
                sources[i] = ctx.GetInput("feed", i);
            } 

			// make sure theer are no local accesses in the feeds
			if(ctx.GetInput("nolocal")=="true") CheckLocalAccess(sources);
			
			// Unlike nolocal, parallel is compared ignoring case, so "TRUE" also enables threads.
			bool bParallel = "true".Equals(ctx.GetInput("parallel"), StringComparison.CurrentCultureIgnoreCase);
			// start the async feed ops
			for (int i=0; i<states.Length-1; i++)
			{
				// Every feed except the last is either queued to run asynchronously or run to
				// completion here, in order; the last one always runs on this thread below.
				if (bParallel)
				{
					AsyncFeedInvoke(states[i]);
				}
				else
				{
					states[i].Invoke();
				}
			}			         
            states[states.Length - 1].Invoke();
            // Exec does not continue until the last state's DoneEvent is signalled.
            states[states.Length - 1].DoneEvent.WaitOne();

            if (bParallel)
			{
				// and wait for them to finish
				WaitForAllFeedsInvoke(states);
				// check for exceptions
				for (int i=0; i<states.Length-1; i++)
				{
					// Earlier feeds are checked in order, and the first recorded exception is
					// rethrown as an RSBException carrying its full message.
					if (states[i].LastException != null)
					{
						throw new RSBException("feed:concat", FeedOp.GetExceptionFullMessage(states[i].LastException));
					}
				}
			}		
		}
	}

	internal sealed class ConcatFeedState : AsyncState
	{
		public object SyncRoot;
		public long MaxItems = -1;
		public int ItemCount = 0;

		public override void FireItem(RSBItem item)
		{
			// The counter rises before the limit test. With MaxItems 2, items 1 and 2 are pushed;
			// item 3 makes the count 3, which is greater than 2, so it and every later item are
			// skipped.
			ItemCount++;
			if (MaxItems != -1 && ItemCount > MaxItems) return;

			lock (SyncRoot)
			{
				// Reference comparison: when the feed ran in a separate context, its item is
				// copied into the caller's output item before the feed attributes are set.
				if ((object)OriginalContext != (object)ContextUsed)
				{
					OriginalContext.GetOutputItem().CopyFrom(item);
				}

				var channel = ((FeedContext)ContextUsed).GetFeed().GetChannel();
				// Missing channel values become empty strings, so every pushed item gets all three
				// channel attributes.
				string title = channel.GetValue("rss:title", false) == null ? "" : channel.GetValue("rss:title", false);
				string description = channel.GetValue("rss:description", false) == null ? "" : channel.GetValue("rss:description", false);
				string link = channel.GetValue("rss:link", false) == null ? "" : channel.GetValue("rss:link", false);
				OriginalContext.SetOutput("feed:title", title);
				OriginalContext.SetOutput("feed:description", description);
				OriginalContext.SetOutput("feed:link", link);
				OriginalContext.SetOutput("feed:source", Feed);
				// Pushing inside the lock keeps one item's attribute writes and push from
				// interleaving with another thread's.
				OriginalContext.PushItem();
			}
		}
	}
	
	/// <summary>
	/// Yields the items of feed whose filter key does not occur in base. Its fields hold per-run
	/// state, and Exec resets them at the start so the same instance can run again.
	/// </summary>
	public class Diff : FeedOp, RSBOperation
	{
		private string feed = "";
		private string baseFeed = "";
		private int numFeedItems = 0;
		/// <summary>
		/// True during the superset pass and false during the base pass; FireItem adds keys only
		/// when it is true and removes them only when it is false.
		/// </summary>
		internal bool generateBase = true;

		public Diff()
		{
			nodeSets = new Hashtable();
			filterParams = new ArrayList();
		}

		public string Info() {
			return (@"<rsb:info desc='Gets the difference between two feeds, returning items that are present in feed but not in base.'><ns prefix='feed' name='http://ns.example/ns?BeldeVio/v2/'/><input name=proxy_user desc='The proxy user requesting authentication.'/><input name=proxy_password desc='The proxy password to use for authentication.'/><input name=proxy_server desc='The proxy server to use.'/><input name=proxy_port desc='The proxy port to use.'/><input name=proxy_auto desc='If the proxy settings should automatically be detected from the system.' values='TRUE,FALSE'/><input name=proxy_authscheme desc='The authscheme to be used to authenticate with the proxy.' values='BASIC,DIGEST,NTLM'/><input name=proxy_ssl desc='If SSL should be used while connecting to the proxy.' values='AUTO,ALWAYS,NEVER,TUNNEL'/><input name=proxy_type desc='The type of firewall or proxy.' values='HTTP,TUNNEL,SOCKS4,SOCKS5' defaul='HTTP'/><input name='nolocal' desc='Prevent access to local feeds, operations, and files.' def='false' values='true, false'/><input name=feed desc='The url of the feed that is the superset.' required=true/><input name=base desc='The url of the feed that is the subset.' required=true/><input name=feed:user desc='The user requesting authentication.'/><input name=feed:password desc='The password to use for authentication.'/><input name=feed:auth desc='The authentication scheme to use.' values='BASIC,DIGEST,NTLM'/><input name=base:user desc='The user requesting authentication.'/><input name=base:password desc='The password to use for authentication.'/><input name=base:auth desc='The authentication scheme to use.' values='BASIC,DIGEST,NTLM'/><input name=filter desc='A comma separated list of attributes used to determine commonality. for e.g. cust:name, cust:email' default='rss:guid' /><input name=parallel desc='If true, fetch feeds in parallel using multiple threads' values='true,false' default='false' req='false'/><output name='feed:source' desc='The source feed of the item.' /><output name='*:*' desc='Attributes from the feeds specified.'/></rsb:info>");
		}

		public void Exec(RSBContext ctx)
		{			
			if (OpUtil.IsActive()) OpUtil.Prepare(ctx, null);

			string[] sources = new string[2];
			bool bParallel = "true".Equals(ctx.GetInput("parallel"), StringComparison.CurrentCultureIgnoreCase);
						
			filterParams.Clear();
			// Example: filter "cust:name, cust:email" splits on spaces and commas into cust:name
			// and cust:email, and the empty piece between the comma and the space is dropped.
			filterParams.AddRange(ctx.GetInput("filter").Split(new char [] {' ', ','}, StringSplitOptions.RemoveEmptyEntries));
			nodeSets.Clear();
			generateBase = true;
			numFeedItems = 0;

			//build input for operation on superset feed
			DiffFeedState asyncState = new DiffFeedState();			
			asyncState.OriginalContext = ctx;
			asyncState.ContextUsed = ctx;			
			feed = ctx.GetInput("feed");
			asyncState.Feed = feed;
			asyncState.Prefix = "feed:";			

			// get feed base
			DiffFeedState asyncStateBase = new DiffFeedState();			
			asyncStateBase.OriginalContext = ctx;
			asyncStateBase.ContextUsed = ctx;			
			baseFeed = ctx.GetInput("base");
			asyncStateBase.Feed = baseFeed;
			asyncStateBase.Prefix = "base:";

			sources[0] = feed;
			sources[1] = baseFeed;

			// make sure theer are no local accesses in the feeds
			if(ctx.GetInput("nolocal")=="true") CheckLocalAccess(sources);
			
			// start the async feed op
			if (bParallel)
			{
				// Only the base feed can run asynchronously; the superset feed is always fetched
				// on this thread.
				AsyncFeedInvoke(asyncStateBase);
			}
			else
			{
				asyncStateBase.Invoke();
			}
			asyncState.Invoke();

			// check for an exception from the base feed
			if (bParallel)
			{
				// The wait comes before the base pass reads asyncStateBase.Items.
				asyncStateBase.DoneEvent.WaitOne(); // wait till the base feed is done
				if (asyncStateBase.LastException != null)
				{
					throw new RSBException("feed:diff", FeedOp.GetExceptionFullMessage(asyncStateBase.LastException));
				}
			}
			
			// go through item of the feed this is superset
			for(int i = 0; i < asyncState.Items.Count; i++)
			{
				// Superset pass: each key enters nodeSets once, and a later superset item with the
				// same key leaves the first entry in place.
				RSBItem item = (RSBItem)asyncState.Items[i];
				FireItem(item);				
			}

			// go through item of the feed this is subset
			numFeedItems = 0;
			generateBase = false;
			for(int i = 0; i < asyncStateBase.Items.Count; i++)
			{
				RSBItem item = (RSBItem)asyncStateBase.Items[i];
				FireItem(item);				
			}

			// The keys left are those of superset items whose key never appeared in base;
			// Hashtable enumeration does not follow feed order.
			IEnumerator en = nodeSets.Keys.GetEnumerator();			
			while(en.MoveNext())
			{
				// Clears the previous item's attributes so each pushed item starts empty.
				ctx.GetOutputItem().ClearAttrs("*");
				string key = (string)en.Current;
				NodeSetTick tick = (NodeSetTick)nodeSets[key];
				// tick.List receives only the feed URL, added when the tick is created, so
				// feed:count is 1 and feed:source holds that URL.
				ctx.SetOutput("feed:count", "" + tick.List.Count);								
				for(int i =0; i < tick.List.Count; i++)
				{					
					ctx.SetOutput("feed:source", (string)tick.List[i], i);															
				}

				ctx.GetOutputItem().CopyFrom(tick.Item);
				ctx.PushItem();
			}
		}
		
		public void FireItem(RSBItem item)
		{					
			RSBItem tempItem = item;
			string key = "";

			numFeedItems++;

			// the combination of attributes from the item that are comparators
			for(int i = 0; i < filterParams.Count; i++)
			{				
				// Example: filter rss:guid with guid a1 gives key rss:guid:a1, and several values
				// of one attribute are joined with no separator. With no guid, the third superset
				// item gives rss:guid:f3.
				key += (string)filterParams[i] + ":";				
				if(item.GetAttrCount((string) filterParams[i]) != 0)
				{
					for(int j = 0; j < item.GetAttrCount((string) filterParams[i]); j++)
					{
						key += item.GetAttr((string) filterParams[i], j);
					}
				}
				else
				{
					// With no value for a filter, the pass marker and running count make the key
					// unique across both passes of items.
					key += (generateBase ? "f" : "b") + numFeedItems; // use tick to uniquely identify each node
				}
			}

			// find tick once for each unique item across the feeds
			NodeSetTick tick = (NodeSetTick)(NodeSetTick)nodeSets[key];						
			// An unknown key is recorded only during the superset pass; a base item with a new key
			// is ignored.
			if(tick == null)
			{				
				if(generateBase) // only do this for the superset feed
				{
					tick = new NodeSetTick();				
					tick.Item = tempItem;					
					tick.List.Add(feed);
					nodeSets[key] = tick;					
				}
			}
			else // the item already exists in the hash - so its a common item across the two feeds
			{						
				if(!generateBase) // only do this for the base feed
				{
					// A base item whose key matches a superset entry removes that entry, so the
					// entry is left out of the output.
					nodeSets.Remove(key);
				}
			}
		}

		internal sealed class NodeSetTick
		{
			public RSBItem Item;
			public ArrayList List = new ArrayList();
		}
	}
}
