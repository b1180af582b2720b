/*
 * Fetches several feeds and merges their items, emitting one output item for each distinct key
 * built from the filter attributes. Each output item carries a repetition count and, for every
 * occurrence, the source URL and that feed's channel title, description and link. Exec builds one
 * FeedThread per feed input and runs them. Then, for each feed in turn, it loads the feed's
 * content into the shared cache and passes its items to AddItem, which reads the channel
 * attributes back from that cache. The fields hold the merge state that Exec and AddItem share.
 */
using System;
using MelmeTro.RSBQuery;
using System.Threading;
using System.Collections;
using System.Net.Sockets;

using MelmeTro;

namespace MelmeTro.FeedOps {
	public class Union : FeedOp, RSBOperation {
		public string Info() 
		{
			return @"<rsb:info desc='Gets the items from all the feeds avoiding repetitions, i.e. the union of the feeds specified.'><ns prefix='feed' name='http://www.melmetro.com/ns?BeldeVio/v2/'/><input name=user# desc='The user requesting authentication.'/><input name=password# desc='The password to use for authentication.'/><input name=auth# desc='The authentication scheme to use.' values='BASIC,DIGEST,NTLM'/><input name=http_headers# desc='Other headers to be used with an HTTP request. Separate multiple headers with CRLF.'/><input name=proxy_user desc='The proxy user requesting authentication.'/><input name=proxy_password desc='The proxy password to use for authentication.'/><input name=proxy_server desc='The proxy server to use.'/><input name=proxy_port desc='The proxy port to use.'/><input name=proxy_auto desc='If the proxy settings should automatically be detected from the system.' values='TRUE,FALSE'/><input name=proxy_authscheme desc='The authscheme to be used to authenticate with the proxy.' values='BASIC,DIGEST,NTLM'/><input name=proxy_ssl desc='If SSL should be used while connecting to the proxy.' values='AUTO,ALWAYS,NEVER,TUNNEL'/><input name=proxy_type desc='The type of firewall or proxy.' values='HTTP,TUNNEL,SOCKS4,SOCKS5' defaul='HTTP'/><input name='nolocal' desc='Prevent access to local feeds, operations, and files.' def='false' values='true, false'/><input name=feed# desc='The urls of the feeds to compare.' required=true/><input name=filter desc='List of attributes used to determine uniqueness. for e.g. cust:name, cust:email' default='rss:guid' /><input name=parallel desc='If true, fetch feeds in parallel using multiple threads' values='true,false' default='false' req='false'/><output name='feed:source#' desc='The source feeds of the item.' /><output name='feed:title' desc='The title of the feed that the item belongs to. Note this is the channel title.'/><output name='feed:description' desc='The description of the feed that the item belongs to. Note this is the channel description.'/><output name='feed:link' desc='The link of the feed that the item belongs to. Note this is the channel link.'/><output name='feed:count' desc='The number of repetitions of this item.' /><output name='*:*' desc='Attributes from the feeds specified.'/></rsb:info>";        
		}

		public void Exec(RSBContext ctx)
		{
			// Save ctx
			this.ctx=ctx;
			bool parallel;
			if(Config.IsLineItem)	{
				LineItem.Decrement(ctx, null);
			}
			
			// Only the case-insensitive value TRUE enables parallel mode. Empty or other values
			// mean sequential.
			parallel = (ctx.GetInput("parallel").ToUpper() == "TRUE");
			// The order of the filter attributes fixes the order of the parts in each key.
			filterAttrs = Utils.ParseList(ctx.GetInput("filter"), " ,");
			// Both arrays are sized by the number of feed inputs. Index i of the feed, user,
			// password and auth inputs belongs to the same feed.
			FeedThread[] feedThreads = new FeedThread[ctx.GetInputCount("feed")];
			string[] feeds = new string[ctx.GetInputCount("feed")];
			for ( int i = 0; i < feedThreads.Length; i++ )	{
				feedThreads[i] = new FeedThread();
				feedThreads[i].Feed = ctx.GetInput("feed",i);
				feedThreads[i].ContextUsed = feedThreads[i].OriginalContext = ctx;
				feedThreads[i].User = ctx.GetInput("user", i);
				feedThreads[i].Password = ctx.GetInput("password", i);
				feedThreads[i].Authentication = ctx.GetInput("auth", i);
				feeds[i] = ctx.GetInput("feed",i);
			}
			
			if(ctx.GetInput("nolocal").ToUpper() == "TRUE") CheckLocalAccess(feeds);
			
			// Starts at 1 because feed 0 is invoked afterwards. In parallel mode feeds 1 onward
			// only get proxy preparation here; in sequential mode each one is invoked in turn.
			for ( int i = 1; i < feedThreads.Length; i++ )	{
				if (parallel)	{
					PrepareFeedThreadForProxy(feedThreads[i]);
				}
				else	{
					feedThreads[i].Invoke();
				}
			}

			// Don't parallelize the first feed.
			feedThreads[0].Invoke();
			feedThreads[0].DoneEvent.WaitOne();
			if (parallel)	{
				RestoreProxySettings(feedThreads);
			}
			// Reset because AddItem builds keys from Count for items that lack a filter attribute.
			Count = 0;
			for(int i = 0;i < feedThreads.Length; i++)
			{
				FeedThread ft = feedThreads[i] as FeedThread;
				currentFeed = ft.Feed;
				// The feed's content is cached before its items are added, so that AddItem's
				// getAttrFromCache calls return this feed's channel values.
				NFRB.FeedQueue fq = ((NFRB.JobContext)ctx).getRsbContext().getSharedCache();
				fq.CacheFeed(ft.FeedContent,false);
				for(int j=0; j < ft.C.Count;j++)
				{
					RSBItem ri1 = (RSBItem)((FeedThread)ft).C[j];
					AddItem(ri1);
				}
			}
			// Output order follows Hashtable enumeration, not the order in which items arrived.
			IDictionaryEnumerator o = uniqueItems.GetEnumerator();
			while(o.MoveNext())
			{
				string key = (string)o.Key;
				Entry el = (Entry)uniqueItems[key];
				// Clearing the attributes first stops values from the previously pushed entry from
				// carrying over.
				ctx.GetOutputItem().ClearAttrs("*");
				// Counts every occurrence merged under the key, whether the occurrences come from
				// different feeds or from the same feed.
				ctx.SetOutput("feed:count",( "" + el.Sources.Count));
				
				for(int j = 0; j<el.Sources.Count; j++)
					ctx.SetOutput("feed:source",(string)el.Sources[j],j);

				for(int j = 0; j<el.Links.Count; j++)
					ctx.SetOutput("feed:link",(string)el.Links[j],j);
				
				for(int j = 0; j<el.Descriptions.Count; j++)
					ctx.SetOutput("feed:description",(string)el.Descriptions[j],j);

				for(int j = 0; j<el.Titles.Count; j++)
					ctx.SetOutput("feed:title",(string)el.Titles[j],j);

				ctx.GetOutputItem().CopyFrom( el.Item);
				ctx.PushItem();
			}
		}

		/// <summary>
		/// The key is each filter name plus ":" followed by all of that attribute's values joined
		/// together. For example, filter rss:guid and guid "abc" give "rss:guid:abc". When an item
		/// lacks the attribute, the running Count is appended instead, so the fifth item without a
		/// guid gets "rss:guid:5" and is keyed by arrival number rather than merged by value.
		/// </summary>
		private void AddItem(RSBItem a)
		{
			RSBItem ri = a;
			Count++;
			string key="";
			for(int i=0; i< filterAttrs.Count;i++)
			{
				key= key+(string)filterAttrs[i]+":";
				if(a.GetAttrCount((string)filterAttrs[i])== 0)
				{
					key = key + ""+Count;
				}
				for(int j=0; j<a.GetAttrCount((string)filterAttrs[i]);j++)
				{
					key = key+ a.GetAttr((string)filterAttrs[i],j);
				}
			}
			// The first item seen for a key is the one that is output. Later matches only add
			// their feed and channel data to the existing Entry.
			Entry el = (Entry)uniqueItems[key];
			if(el==null)
			{
				el = new Entry();
				el.Item =ri;
			}
			el.Sources.Add(currentFeed);
			object ob = ((NFRB.JobContext)(ctx)).getRsbContext().getSharedCache();
			// A missing channel attribute becomes an empty string, so Titles, Descriptions and
			// Links stay aligned index for index with Sources.
			string title = ((NFRB.FeedQueue)ob).getAttrFromCache("rss:title", (bool)false) == null ? "" : ((NFRB.FeedQueue)ob).getAttrFromCache("rss:title", (bool)false);
			string description = ((NFRB.FeedQueue)ob).getAttrFromCache("rss:description", (bool)false) == null ? "" : ((NFRB.FeedQueue)ob).getAttrFromCache("rss:description", (bool)false);
			string link = ((NFRB.FeedQueue)ob).getAttrFromCache("rss:link", (bool)false) == null ? "" : ((NFRB.FeedQueue)ob).getAttrFromCache("rss:link", (bool)false);
			el.Descriptions.Add(description);
			el.Links.Add(link);
			el.Titles.Add(title);
			uniqueItems[key]= el;
		}
		
		// for eliminating duplicates
		private Hashtable uniqueItems = new Hashtable();
		/// <summary>
		/// Replaced in each Exec by the parsed filter input.
		/// </summary>
		private ArrayList filterAttrs = new ArrayList();
		// to save feed for column feed
		private string currentFeed="";
		/// <summary>
		/// Running number of items passed to AddItem during the merge loop.
		/// </summary>
		private int Count = 0;

		/// <summary>
		/// Merged record for one key. Item is the first matching item, and each of the four lists
		/// gains one value per occurrence, so all four share the same length and indexing.
		/// </summary>
		internal sealed class Entry	{

			public RSBItem Item;
			public ArrayList Sources = new ArrayList();
			public ArrayList Titles = new ArrayList();
			public ArrayList Descriptions = new ArrayList();
			public ArrayList Links = new ArrayList();

			internal sealed class WorkerState	{
				internal string Name;
				internal string Value;
				internal int Index;
				internal int Number;
				internal Thread Thread;
			}
		}
	}
}
