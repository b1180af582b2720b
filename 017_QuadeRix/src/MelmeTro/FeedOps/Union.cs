using System;
using System.Collections.Generic;
using MelmeTro;
using MelmeTro.BeldeVio;
using System.Net.Sockets;
using System.Web.Mail;
using System.Data;
using QuadeRix;

namespace MelmeTro.FeedOps
{
	/// <summary>
	/// Gets the union of N feeds.
	/// </summary>
	/// <overview>This operation returns the union of N feeds, i.e. the items
	/// from all the feeds without repetitions. The attributes used to determine if
	/// two items are equivalent can be set with the filter property. Like
	/// the other Feed operations, this operation works by aggregating items,
	/// not channel properties. Each distinct item is output once, together with
	/// the number of times that it appears in the feeds, its source feeds and
	/// the channel title, link and description of each occurrence.</overview>
	public class Union : FeedRequestHelpers, RSBOperation
	{
		/// <summary>Reverses a range of an array in place; the last two arguments are not used.</summary>
		internal static void y<T0>(T0 array, int index, int length, int key1, int key2) where T0 : class
		{
			System.Array.Reverse((System.Array)(object)array, index, length);
		}

		/// <summary>Fills a buffer with random bytes; the last two arguments are not used.</summary>
		internal static void K<T0>(T0 random, byte[] buffer, int key1, int key2) where T0 : System.Security.Cryptography.RandomNumberGenerator
		{
			random.GetBytes(buffer);
		}

		public string Info()
		{
			return "<rsb:info desc='Gets the items from all the feeds avoiding repetitions, i.e. the union of the feeds specified.'>" +
				"<ns prefix='feed' name='http://www.melmetro.com/ns?BeldeVio/v2/'/>"+
				"<input name=user# desc='The user requesting authentication.'/>"+
				"<input name=password# desc='The password to use for authentication.'/>"+
				"<input name=auth# desc='The authentication scheme to use.' values='BASIC,DIGEST,NTLM'/>"+
				"<input name=http_headers# desc='Other headers to be used with an HTTP request. " +
				"Separate multiple headers with CRLF.'/>"+
				"<input name=proxy_user desc='The proxy user requesting authentication.'/>"+
				"<input name=proxy_password desc='The proxy password to use for authentication.'/>"+
				"<input name=proxy_server desc='The proxy server to use.'/>"+
				"<input name=proxy_port desc='The proxy port to use.'/>"+
				"<input name=proxy_auto desc='If the proxy settings should automatically be detected from the system.' values='TRUE,FALSE'/>"+
				"<input name=proxy_authscheme desc='The authscheme to be used to authenticate with the proxy.' values='BASIC,DIGEST,NTLM'/>"+
				"<input name=proxy_ssl desc='If SSL should be used while connecting to the proxy.' values='AUTO,ALWAYS,NEVER,TUNNEL'/>"+
				"<input name=proxy_type desc='The type of firewall or proxy.' values='HTTP,TUNNEL,SOCKS4,SOCKS5' defaul='HTTP'/>"+
				"<input name='nolocal' desc='Prevent access to local feeds, operations, and files.' def='false' values='true, false'/>" +				
				"<input name=feed# desc='The urls of the feeds to compare.' required=true/>"+
				"<input name=filter desc='List of attributes used to determine uniqueness. for e.g. cust:name, cust:email' default='rss:guid' />" +
				"<input name=parallel desc='If true, fetch feeds in parallel using multiple threads' values='true,false' default='false' req='false'/>"+
				"<output name='feed:source#' desc='The source feeds of the item.' />" +
				"<output name='feed:title' desc='The title of the feed that the item belongs to. Note this is the channel title.'/>"+
				"<output name='feed:description' desc='The description of the feed that the item belongs to. Note this is the channel description.'/>"+
				"<output name='feed:link' desc='The link of the feed that the item belongs to. Note this is the channel link.'/>"+
				"<output name='feed:count' desc='The number of repetitions of this item.' />"+
				"<output name='*:*' desc='Attributes from the feeds specified.'/>"+
				"</rsb:info>";
		}
		ObjectTable items = new ObjectTable();
		UntypedList filter = new UntypedList();

		public void Exec( RSBContext ctx )
		{
			Context = ctx;
			if( RsbUtilities.IsDisabled() )
				RsbUtilities.ValidateGaeOptions( ctx, null );
			bool parallel = FileUtils.ParseBool( ctx.GetInput("parallel"), false );
			filter = RsbUtilities.SplitTokens( ctx.GetInput("filter"), " ," );
			AuthenticatedFeedRequest[] ops = new AuthenticatedFeedRequest[ ctx.GetInputCount("feed" ) ];
			string[] links = new string[ ctx.GetInputCount("feed" ) ];
			for( int i=0; i<ops.Length; i++ )
			{
				ops[i] = new AuthenticatedFeedRequest();
				ops[i].Url = ctx.GetInput( "feed", i );
				ops[i].SourceContext = ctx;
				ops[i].CallContext = ctx;
				ops[i].User = ctx.GetInput("user", i );
				ops[i].Password = ctx.GetInput("password", i );
				ops[i].AuthScheme = ctx.GetInput("auth",i);
				links[i] = ctx.GetInput( "feed", i );
			}
			//If nolocal was specified, throw an error if any links are local files.
			if("true".Equals( ctx.GetInput("nolocal") ) ){
				FeedRequestHelpers.ValidateRemoteFeeds( links );
			}
			// get feeds
			// if parallel, spawn one thread per feed
			for( int i=1; i < ops.Length; i++ )
			{
				if( parallel )
					FeedRequestHelpers.QueueFeedFetch(ops[i]);
				else
					ops[i].Run();
			}
			//Do the first feed in the main thread.
			ops[0].Run();
			// The first feed ran on this thread, so its completion is signalled here (Run does not),
			// and the remaining feeds are awaited only when they were queued in parallel.
			ops[0].Completed.Set();
			if( parallel )
				FeedRequestHelpers.WaitForFeeds( ops );
			nitems = 0;
			for( int i=0; i<ops.Length; i++ )
			{
				AuthenticatedFeedRequest request = ops[i];
				// Add reads this field to record the source, so it must be set before the feed's
				// items are added.
				channel = request.Url;
				ChannelInfo info = ((OperationContext) ctx).GetServerContext().PeekTopItem();
				// The channel must be loaded before its items are added, because Add reads the
				// channel's title, description and link from the shared channel info.
				info.CopyFrom( request.Session, false );
				for( int j=0; j<request.Items.GetCount(); j++ )
				{
					RSBItem current = (RSBItem) request.Items.GetItem(j);
					Add( current );
				}
			}
			//Output each distinct item once.
			ListCursor keys = items.KeyList();
			while( keys.HasNext() )
			{
				string key = (string) keys.Next();
				UnionInfo list = (UnionInfo) items.Get(key);
				// Clears attributes left over from the previous pushed item so that its indexed
				// feed values do not carry over into this one.
				ctx.GetOutputItem().ClearAttrs("*");
				// The count is the number of occurrences across all feeds, so one item repeated
				// within a single feed counts more than once.
				ctx.SetOutput( "feed:count", "" + list.sources.GetCount() );
				for( int i=0; i<list.sources.GetCount(); i++ )
				{
					ctx.SetOutput( "feed:source", (string) list.sources.GetItem(i), i );
				}
				for( int i=0; i<list.link.GetCount(); i++ )
				{
					ctx.SetOutput( "feed:link", (string) list.link.GetItem(i), i);
				}
				for( int i=0; i<list.description.GetCount(); i++ )
				{
					ctx.SetOutput( "feed:description", (string) list.description.GetItem(i), i);
				}
				for( int i=0; i<list.title.GetCount(); i++ )
				{
					ctx.SetOutput( "feed:title", (string) list.title.GetItem(i), i);
				}

				// Only the first occurrence's attributes are output; later duplicates add just
				// their source and channel details.
				ctx.GetOutputItem().CopyFrom( list.item );
				ctx.PushItem();
			}
		}
		string channel = "";
		int nitems = 0;
		/// <summary>
		/// Builds the dedup key by joining each filter attribute name with its values. With filter
		/// "rss:guid" and a guid of "abc", the key is "rss:guid:abc".
		/// </summary>
		string GetKey( RSBItem item ) 
		{
			string s = "";
			for( int i=0; i<filter.CountItems(); i++ )
			{
				string name = (string) filter.GetAt(i);
				s = s + name + ":";
				// An item missing a filter attribute gets the running item number across all feeds
				// instead, which keeps it apart from other such items. For example, the third item
				// of a first feed without a guid gives "rss:guid:3".
				if( item.GetAttrCount( name ) == 0 )
					s = s + nitems;
				for( int j=0; j<item.GetAttrCount( name ); j++ )
					s = s + item.GetAttr( name, j );
			}
			return s;
		}

		void Add( RSBItem item )
		{
			nitems++;
			string key = GetKey( item );
			UnionInfo ai = (UnionInfo) items.Get( key );
			// The first occurrence becomes the representative item. A null lookup result means the
			// key has not been seen yet.
			if( ai == null )
			{
				ai = new UnionInfo();
				ai.item = item;
			}
			ai.sources.Add( channel );
			ChannelInfo info = ((OperationContext) Context).GetServerContext().PeekTopItem();
 
			// Missing channel values are stored as empty strings so that title, description and
			// link stay aligned with the sources, one entry per occurrence.
			string ch_title = info.GetValue("rss:title", false) == null ? "" : info.GetValue("rss:title", false);
			string ch_description = info.GetValue("rss:description", false) == null ? "" : info.GetValue("rss:description", false);
			string ch_link = info.GetValue("rss:link", false) == null ? "" : info.GetValue("rss:link", false);
			ai.description.Add( ch_description);
			ai.link.Add( ch_link);
			ai.title.Add( ch_title );
			items.Set( key, ai );
		}

		/// <summary>
		/// Holds one distinct item with per-occurrence channel details. All four lists gain one
		/// entry on each Add.
		/// </summary>
		internal sealed class UnionInfo
		{
			public RSBItem item;
			public InsertionSortList sources = new InsertionSortList();
			public InsertionSortList title = new InsertionSortList();
			public InsertionSortList description = new InsertionSortList();
			public InsertionSortList link = new InsertionSortList();
		}
	}	
}
