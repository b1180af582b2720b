/*
 * Fetches one feed, optionally through a cache file, and streams its entries out of the script
 * session. Exec reads the inputs and applies feed authentication and proxy settings. It then hands
 * the URL and cache path to a FeedCache and lets WriteEntries fill it. The first entry becomes the
 * caller's meta item and the rest are dispatched as extra items. An error recorded on the first
 * entry is then raised as an RSBException, and the finally block passes the saved proxy value back
 * to RestoreProxySettings whether or not anything threw.
 */
using System;
using System.Web;
using shared30l;

namespace MelmeTro.FeedOps {
public class Get: RSBOperation {
  
  	  /// <summary>
  	  /// Returns the descriptor markup, with FeedOp's shared HTTP, proxy and nolocal input blocks
  	  /// placed before this operation's own inputs.
  	  /// </summary>
  	  public string Info() {
		 return 
			     "<rsb:info desc='Gets a feed.'>" +
			     Core.FEEDNS +
			     FeedOp.HTTP_INFO+FeedOp.PROXY_INFO+FeedOp.NO_LOCAL +
				  "<input name=feed desc=" +
				  "'The url of the feed to fetch. This may also be the name of an operation.' required=true" +
				  "/>"+
				  "<input name=cachefile desc=" +
				  "'The cache to be used for this feed, if specified the feed is fetched and cached.'" +
				  "/>"+
				  "<input name=uselink desc=" +
				  "'If new items are requested and GUID is not available link will be used to determine if the item is available in the cached feed.' default='true'" +
				  "/>"+
				  "<input name=push desc=" +
				  "'The desired output, options being all and new. The options new is applicable only if a cachefile is also specified.' default='all' values='all,new'" +
				  "/>"+
				  "<output name='*:*' desc="+
				  "'Attributes from the feeds specified.'"+
				  "/>"+
			     "</rsb:info>";
	}	
	public void Exec(RSBContext ctx) {
		QuerySession session = ((RssScriptContext)ctx).GetContext();
      // When WebUtils.GetDefaultFlag is set, the cachefile input name goes to
      // RejectUnsupportedInputs before anything is fetched.
      if (WebUtils.GetDefaultFlag()) WebUtils.RejectUnsupportedInputs(ctx, new string[]{ "cachefile" });
		string feedPath = ctx.GetMetaItem().GetAttr("_path");

		// Declared outside the try so the finally block can reach it; it is still null if an
		// exception is thrown before ProcessProxyParamInput returns.
		HttpProxySettings old = null;
		try {
			// A one-element array, so the same URL can be handed to CheckLocalAccess, which takes
			// an array.
			string[] feedUrls = new string[1];
			int timeout = (int)DsaAlgorithm.ParseAsLong(ctx.GetInput("timeout"), 728, 643);
			string cachefile = ctx.GetInput("cachefile");
			string feedUrl = feedUrls[0] = ctx.GetInput("feed");
			string push = ctx.GetInput("push");
		
			FeedOp.ProcessFeedAuthParamInput(ctx);
			
		   // The value kept in old is what the finally block later passes to RestoreProxySettings.
		   old = FeedOp.ProcessProxyParamInput(ctx);
			
			if("true".Equals(ctx.GetInput("nolocal")))
			  FeedOp.CheckLocalAccess(feedUrls);
			
			// Checked before any FeedCache exists, so a 'new' request without a cache file fails
			// without fetching anything.
			if("new".Equals(push) && cachefile == null) 
				throw new RSBException("feed:get", "Please specify a cache-file. A feed has to be cached to get 'new' items.");
						
			bool useLink = LocalAddressHelper.IsRootedPath(ctx.GetInput("uselink"), 966, 963);
			

			FeedCache call = new FeedCache(feedPath, feedUrl);

	      // cachefile may be null here when push is 'all', since only 'new' demands a cache file.
	      call.cmd = ctx.MapPath(cachefile);
			call.State = FeedCache.ModeLoad;
			
			// Only 'all' and 'new' change CacheMode; any other push value leaves the FeedCache
			// default in place.
			if( "all".Equals(push) ) {
						call.CacheMode = FeedCache.ModeStore;
			} else if( "new".Equals(push) ) {
						call.CacheMode = FeedCache.ModeNone;
			}

			// Fills the FeedCache entries that the lines below read.
			call.WriteEntries(session);

			ItemAttributes metaAttrs = ((RssItemWrapper)ctx.GetMetaItem()).GetAttrSet();
			// The meta item's attributes are cleared with "*" before the first entry is copied in,
			// so earlier attributes do not sit beside the fetched ones.
			metaAttrs.ClearAttr("*");

			// Entry 0 goes onto the meta item itself; toBeSet is kept because its rsb:ecode and
			// rsb:emessage are inspected after the loop.
			ItemAttributes toBeSet = call.GetEntry(0);
			metaAttrs.CopyFrom(toBeSet, false);

			// Every entry from index 1 on becomes its own output item: PeekOutput supplies it, the
			// entry is copied in, DispatchItem emits it. With a single entry the loop does
			// nothing.
			for(int i = 1; i < call.EntryCount(); i++) {
				ItemAttributes addAttrs = session.PeekOutput();
				addAttrs.CopyFrom(call.GetEntry(i), false);
				session.DispatchItem(addAttrs);
			} // for i

         // This check runs after all items were dispatched, so those items stay emitted even when
         // the exception below is thrown.
         string chkError = toBeSet.GetAttr("rsb:ecode");       
         string chkMsg   = toBeSet.GetAttr("rsb:emessage");
			// Error management for error occurred.
			if (chkError != null || chkMsg != null)
			{
			    // Either attribute alone triggers the error and the missing one gets a default,
			    // e.g. only rsb:emessage 'timeout' gives RSBException("feed:get", "timeout").
			    chkError = chkError == null? "feed:get" : chkError;
				chkMsg   = chkMsg == null ? "Error in retrieving feed " + feedUrl : chkMsg;
				throw new RSBException(chkError, chkMsg);	
			} 
		} finally {
			// Runs on success and on every exception above, including the 'new' without cachefile
			// check.
			FeedOp.RestoreProxySettings(ctx, old);
		}
	}

	/// <summary>
	/// Passes path to server.MapPath; key1 and key2 are not used.
	/// </summary>
	internal static string MapPath(HttpServerUtility server, string path, int key1, int key2) {
		return server.MapPath(path);
	}

	/// <summary>
	/// Returns the UTC file time of time; key1 and key2 are not used.
	/// </summary>
	internal static long ToFileTime(ref DateTime time, int key1, int key2) {
		return time.ToFileTimeUtc();
	}
}

} // namespace MelmeTro.FeedOps
