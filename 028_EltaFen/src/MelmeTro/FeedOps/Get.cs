/*
 * Fetches one feed through a FeedCache and splits the result. The first cached item carries
 * feed-level attributes and replaces the operation's meta item. Each later item is handed to the
 * session's responder. The push input chooses between the cache's append and none modes, and 'new'
 * is refused without a cache file. Proxy settings taken from the inputs are restored in a finally
 * block whatever happens, and an error code or message stored on the first item is raised only
 * after all the other items have been emitted.
 */
using System;

using EltaFen;
namespace MelmeTro.FeedOps
{
/// <summary> Retrieve a feed and cache it, associating it with the passed in sourceURL</summary>	
	public class Get : RSBOperation
	{
		
		public string Info()
		{
			return @"<rsb:info desc='Gets a feed.'><ns prefix='feed' name='http://www.feedops.example/ns?BeldeVio/v2/'/><input name=user desc='The user requesting authentication.'/><input name=password desc='The password to use for authentication.'/><input name=auth desc='The authentication scheme to use.' values='BASIC,DIGEST,NTLM'/><input name=authtoken desc='The authentication token to use for authentication.'/><input name=http_headers desc='Other headers to be used with an HTTP request. Separate multiple headers with CRLF.'/><input name=proxy_user desc='The proxy user requesting authentication.'/><input name=proxy_password desc='The proxy password to use for authentication.'/><input name=proxy_server desc='The proxy server to use.'/><input name=proxy_port desc='The proxy port to use.'/><input name=proxy_auto desc='If the proxy settings should automatically be detected from the system.' values='TRUE,FALSE'/><input name=proxy_authscheme desc='The authscheme to be used to authenticate with the proxy.' values='BASIC,DIGEST,NTLM'/><input name=proxy_ssl desc='If SSL should be used while connecting to the proxy.' values='AUTO,ALWAYS,NEVER,TUNNEL'/><input name=proxy_type desc='The type of firewall or proxy.' values='HTTP,TUNNEL,SOCKS4,SOCKS5' defaul='HTTP'/><input name='nolocal' desc='Prevent access to local feeds, operations, and files.' def='false' values='true, false'/><input name=feed desc='The url of the feed to fetch. This may also be the name of an operation.' required=true/><input name=cachefile desc='The cache to be used for this feed, if specified the feed is fetched and cached.'/><input name=uselink desc='If new items are requested and GUID is not available link will be used to determine if the item is available in the cached feed.' default='true'/><input name=push desc='The desired output, options being all and new. The options new is applicable only if a cachefile is also specified.' default='all' values='all,new'/><output name='*:*' desc='Attributes from the feeds specified.'/></rsb:info>";
		}
		
		// Execute - Fetch the specified feed. The feed name may either be a URL or a relative-path to a file.
		public void Exec(RSBContext ctx)
		{
			// The session context supplies PopScope and NotifyResponder, which emit the item rows
			// below. The cast throws if ctx is not an OperationContext.
			BusContext ctx2 = ((OperationContext)ctx).GetSession();
            if(ValueConverter.isLite())
            {
                ValueConverter.lazyLoad(ctx,new String[]{"cachefile"});
            }
            // Declared outside the try so the finally block can hand it back; it stays null if a
            // step before ProcessProxyParamInput throws.
            HttpProxySettings proxySettings=null;
			try
			{
				// CheckLocalAccess takes an array, so the feed URL is kept in a one-element array
				// as well as in feedURL.
				string[] feeds = new string[]{null};
				string path = ctx.GetMetaItem().GetAttr("_path");
				int timeout = Convert.ToInt32(ctx.GetInput("timeout"));
				string cacheFile = ctx.GetInput("cachefile");
				string feedURL = feeds[0] = ctx.GetInput("feed");
				string push = ctx.GetInput("push");
				FeedOp.ProcessFeedAuthParamInput(ctx);
				proxySettings = FeedOp.ProcessProxyParamInput(ctx);
				if ("true".Equals(ctx.GetInput("nolocal")))
				{
					FeedOp.CheckLocalAccess(feeds);
				}
				// Checked before any fetch, so a bad combination fails without touching the
				// network or cache.
				if ("new".Equals(push) && cacheFile == null)
				{
					throw new RSBException("feed:get", "Please specify a cache-file. A feed has to be cached to get 'new' items.");
				}
				bool useLink = Convert.ToBoolean(ctx.GetInput("uselink"));
				FeedCache feedCache = new FeedCache(path, feedURL);
				// The cache file name is resolved through MapPath before FeedCache uses it.
				feedCache.cacheFileName = ctx.MapPath(cacheFile);
				feedCache.cacheMode = FeedCache.ModeFileBased;
				// 'all' appends to the cache and 'new' uses ModeNone; any other push value leaves
				// feedMode at whatever FeedCache starts with.
				if ("all".Equals(push))
				{
					feedCache.feedMode = FeedCache.ModeAppend;
				}
				else if ("new".Equals(push))
				{
					feedCache.feedMode = FeedCache.ModeNone;
				}

				// Merge fills the cache's item list that is read below; item 0 is treated as
				// feed-level information and the rest as entries.
				feedCache.Merge(ctx2);
				// Move the feedCache attributes in to the metaitem
				RSBItem metaItem = ctx.GetMetaItem();
				FeedData metaitemAttrs = ((MelmeTroItem)metaItem).GetItem();
				// The meta item's attributes matching '*' are cleared first, so values left from
				// earlier steps do not mix with the feed info.
				metaitemAttrs.clear("*");
				FeedData feedinfoitem = feedCache.GetItemAt(0);
				metaitemAttrs.CopyFrom(feedinfoitem, false);
				// Starts at 1 because index 0 went to the meta item. Example: a cache holding 6
				// items produces 5 responder notifications.
				for (int count=1; count < feedCache.GetCount(); count++)
				{
					FeedData feedusageitem = ctx2.PopScope();
					feedusageitem.CopyFrom(feedCache.GetItemAt(count),false);
					ctx2.NotifyResponder(feedusageitem);
				}
				string ecode = feedinfoitem.GetAttrValue("rsb:ecode");
				string emesg = feedinfoitem.GetAttrValue("rsb:emessage");
				// Any error is thrown only after the loop has already emitted every item. A
				// missing code defaults to feed:get, and a missing message defaults to one naming
				// the feed URL.
				if (!(null == ecode && null == emesg))
				{
					if (null == ecode)
					{
						ecode = "feed:get";
					}
					if (null == emesg)
					{
						emesg = "Error in retrieving feed " + feedURL;
					}
					throw new RSBException(ecode, emesg);
				}
			}
			finally
			{
				// Runs on success and on every exception, including the push/cachefile check
				// above.
				FeedOp.RestoreProxySettings(ctx, proxySettings);
			}
		}
	}
}
