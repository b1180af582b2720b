/*
 * Implements an operation that returns the items of one feed that have no match in a base feed.
 * Exec fetches both feeds into buffers, in parallel when requested, and then replays them through
 * FireItem in two passes. In the first pass every feed item is indexed under a key built from the
 * filter attributes. In the second pass any base item with the same key removes the matching
 * entry. Whatever remains in matchingItems is pushed with its source and count. Fields such as
 * itemCount, keepUnmatched and matchingItems carry state between the passes, so the order of the
 * passes matters.
 */
using System;

using MelmeTro;
using shared30l;

namespace MelmeTro.FeedOps
{
	public class Diff:FeedOp, RSBOperation
	{
		public string Info()
		{
			return "<rsb:info desc='Gets the difference between two feeds, returning items that are present in feed but not in base.'>" +
				Core.FEEDNS + PROXY_INFO + NO_LOCAL +
				"<input name=feed desc='The url of the feed that is the superset.' required=true/>" +
				"<input name=base desc='The url of the feed that is the subset.' required=true/>" +
				"<input name=feed:user desc='The user requesting authentication.'/>"+
				"<input name=feed:password desc='The password to use for authentication.'/>"+
				"<input name=feed:auth desc='The authentication scheme to use.' values='BASIC,DIGEST,NTLM'/>"+
				"<input name=base:user desc='The user requesting authentication.'/>"+
				"<input name=base:password desc='The password to use for authentication.'/>"+
				"<input name=base:auth desc='The authentication scheme to use.' values='BASIC,DIGEST,NTLM'/>"+
				"<input name=filter desc='A comma separated list of attributes used to determine commonality. for e.g. cust:name, cust:email' default='rss:guid' />" +
				PARALLEL_SWITCH +
				"<output name='feed:source' desc='The source feed of the item.' />" +
				"<output name='*:*' desc='Attributes from the feeds specified.'/></rsb:info>";
		}
		
		/// <summary>
		/// One surviving key: the first feed item seen with it and the feeds that supplied it.
		/// </summary>
		internal sealed class DiffGroup
		{
           	public RSBItem firstItem;
           	public FeedList sourceFeeds = new FeedList();
		}

		public void Exec(RSBContext ctx)
		{
			if(WebUtils.GetDefaultFlag())
				WebUtils.RejectUnsupportedInputs(ctx, null);

			string[] feedsToLookup = new string[2];

			bool async = "true".Equals(ctx.GetInput("parallel"));

			// The filter list is split on spaces and commas, so "cust:name, cust:email" gives two
			// attribute names.
			filters = WebUtils.SplitKeyValues(ctx.GetInput("filter"), " ,");

			AuthenticatedFeedState lookup = new AuthenticatedFeedState();

			lookup.ContextUsed = lookup.OriginalContext = ctx;

			// Each state reads its own credentials, using the feed: or base: input prefix.
			lookup.Feed = leftFeed = ctx.GetInput("feed");
			
			lookup.authPrefix = "feed:";

			AuthenticatedFeedState match = new AuthenticatedFeedState();

			match.ContextUsed = match.OriginalContext = ctx;

			match.Feed = rightFeed = ctx.GetInput("base");
			match.authPrefix = "base:";

			feedsToLookup[0] = leftFeed;
			feedsToLookup[1] = rightFeed;

			if ("true".Equals(ctx.GetInput("nolocal")))
			{
				CheckLocalAccess(feedsToLookup);
			}

			// The base feed is fetched in the background in parallel mode, while the main feed is
			// fetched here on the calling thread.
			if (async)
				StartAsync(match);
			else
				match.Invoke(); 

			lookup.Invoke();

			// If allowing async, we will catch the exception that is thrown
			if (async)
				match.DoneEvent.WaitOne();
			if ( async && match.LastException != null )
				throw new RSBException("feed:diff", ServiceException.DescribeException(match.LastException));

			// First pass: keepUnmatched is still true, so each new key from the main feed is added
			// to matchingItems.
			for(int i = 0 ; i < lookup.resultItems.Count ; i++)
			{
				RSBItem item = (RSBItem)lookup.resultItems[i];
				FireItem(item);
			}

			// Resetting the counter restarts numbering for the base pass; the "b" marker keeps
			// those keys distinct from the "f" keys.
			itemCount = 0;
			keepUnmatched = false;
			
			// Second pass: a base item whose key is already present removes that entry, and
			// unknown keys are ignored.
			for (int i=0;i<match.resultItems.Count;i++)
			{
				RSBItem item = (RSBItem)match.resultItems[i];
				FireItem(item);
			}
			
			AttributeEnumerator e = matchingItems.GetEnumerator();
			
			while(e.MoveNext())
			{
				ctx.GetOutputItem().ClearAttrs("*");
				DiffGroup state = (DiffGroup)matchingItems[(string)e.Current];
				// Within this class only leftFeed is ever added to sourceFeeds, so the count
				// equals the number of entries added.
				ctx.SetOutput("feed:count", "" + state.sourceFeeds.Count);
				for (int i=0;i<state.sourceFeeds.Count;i++)
				{
					ctx.SetOutput("feed:source", (string)state.sourceFeeds[i], i);
				}
				// The stored item's attributes are copied after the clear, joining feed:count and
				// feed:source on the output.
				ctx.GetOutputItem().CopyFrom(state.firstItem);
				ctx.PushItem();
			}
		}

		private AttributeMap matchingItems = new AttributeMap();
		private StringList filters = new StringList();
		
		private string leftFeed = "";
		private string rightFeed = "";
		private int itemCount = 0;

		internal bool keepUnmatched = true;

		
		/// <summary>
		/// Builds a key by joining each filter name with its values. With filter rss:guid and guid
		/// "x", the key is "rss:guid:x". An item with no value for a filter gets "f" or "b" plus
		/// its position, as in "rss:guid:f3" for the third feed item. Such an item therefore never
		/// matches another item and always survives the diff. A repeated key in the main feed keeps
		/// only the first item.
		/// </summary>
		public void FireItem(RSBItem item)
		{
			RSBItem rsbItem = item;
			
			string joinlist = "";
			
			itemCount++;
			
			for (int i=0; i<filters.Count; i++) 
			{
				string filter = (string)filters[i];
				joinlist = joinlist+filter+":";
				
				if(item.GetAttrCount(filter)==0)
					joinlist=joinlist+(keepUnmatched ? "f" : "b")+itemCount;
				
				
				for (int k=0; k<item.GetAttrCount(filter); k++) 
				{
					joinlist = joinlist+item.GetAttr(filter, k);
				}
			}
			
			// A null result from the map is treated as "key not yet seen".
			DiffGroup state = (DiffGroup)matchingItems[joinlist];
			
			if(state==null)
			{
				if(keepUnmatched)
				{
					state = new DiffGroup();
					state.firstItem = rsbItem;
					state.sourceFeeds.Add(leftFeed);
					matchingItems.Add(joinlist, state);
				}
			}
			else
			{
				if(!keepUnmatched)
				{
					matchingItems.Remove(joinlist);
				}
			}
		}
	}
}
