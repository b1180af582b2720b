/*
 * Fetches one feed through a FeedCacheWriter and emits it as the operation's own record plus one
 * extra item per entry. Exec reads the request inputs, applies feed authentication and captures
 * proxy settings. It then runs the cache writer and copies its first result onto the current
 * record. The remaining results are sent out one by one, and error attributes on the first result
 * are then turned into an exception. The captured proxy settings are restored in a finally block
 * whatever the outcome.
 */
using System;
using MelmeTro;
using QuadeRix;

namespace MelmeTro.FeedOps
{
	public class Get : RSBOperation
	{

		public string Info()
		{
	 	  return "<rsb:info desc='Gets a feed.'><ns prefix='feed' name='http://www.melmetro.com/ns?BeldeVio/v2/'/><input name=user desc='The user requesting authentication.'/><input name=password desc='The password to use for authentication.'/><input name=auth desc='The authentication scheme to use.' values='BASIC,DIGEST,NTLM'/><input name=authtoken desc='The authentication token to use for authentication.'/><input name=http_headers desc='Other headers to be used with an HTTP request. Separate multiple headers with CRLF.'/><input name=proxy_user desc='The proxy user requesting authentication.'/><input name=proxy_password desc='The proxy password to use for authentication.'/><input name=proxy_server desc='The proxy server to use.'/><input name=proxy_port desc='The proxy port to use.'/><input name=proxy_auto desc='If the proxy settings should automatically be detected from the system.' values='TRUE,FALSE'/><input name=proxy_authscheme desc='The authscheme to be used to authenticate with the proxy.' values='BASIC,DIGEST,NTLM'/><input name=proxy_ssl desc='If SSL should be used while connecting to the proxy.' values='AUTO,ALWAYS,NEVER,TUNNEL'/><input name=proxy_type desc='The type of firewall or proxy.' values='HTTP,TUNNEL,SOCKS4,SOCKS5' defaul='HTTP'/><input name='nolocal' desc='Prevent access to local feeds, operations, and files.' def='false' values='true, false'/><input name=feed desc='The url of the feed to fetch. This may also be the name of an operation.' required=true/><input name=cachefile desc='The cache to be used for this feed, if specified the feed is fetched and cached.'/>" +
			"<input name=uselink desc='If new items are requested and GUID is not available link will be used to determine if the item is available in the cached feed.' default='true'/><input name=push desc='The desired output, options being all and new. The options new is applicable only if a cachefile is also specified.' default='all' values='all,new'/><output name='*:*' desc='Attributes from the feeds specified.'/></rsb:info>";
		}

		public void Exec(RSBContext ctx)
		{
		  ScriptContext m_item = (ScriptContext)((OperationContext)ctx).GetServerContext();
		  if (RsbUtilities.IsDisabled())
		  {
			// The cachefile option is named here, unlike in the search operations, which pass
			// null.
			RsbUtilities.ValidateGaeOptions(ctx, new String[] {"cachefile"});
		  }

		  // Declared outside the try so the finally block can reach it. If a failure happens
		  // before GetProxySettings returns, it is still null when passed to RestoreProxySettings.
		  RequestState f = null;
		  try
		  {
			// The feed URL goes in a one-element array because ValidateRemoteFeeds takes an array
			// of paths.
			String[] path = new String[1];
			String fpath = ctx.GetMetaItem().GetAttr("_path");
			int timeout = (int) MelmeTro.help.mft.pg_x12intro_rst.ParseAsLong<string>(ctx.GetInput("timeout"), 'χ', 1007);
			string cachefile = ctx.GetInput("cachefile");
			path[0] = ctx.GetInput("feed");
			String newOrAll = ctx.GetInput("push");

			FeedRequestHelpers.ApplyFeedAuth(ctx);
			f = FeedRequestHelpers.GetProxySettings(ctx);
			if ("true".Equals(ctx.GetInput("nolocal")))
			{
			  FeedRequestHelpers.ValidateRemoteFeeds(path);
			}

			// Asking for only new items makes sense only against a cached copy. Without a
			// cachefile the request fails here, before anything is fetched.
			if ("new".Equals(newOrAll) && cachefile == null)
			{
			  throw new RSBException("feed:get", "Please specify a cache-file. A feed has to be cached to get 'new' items.");
			}
			bool uselink = ReadOnlyItemException.ParseBool<string>(ctx.GetInput("uselink"), 501, 429);
			// The writer is built from the record's _path attribute and the feed URL. The cache
			// mode is then chosen from the push input. If push is neither "all" nor "new", the
			// mode is left at its default.
			FeedCacheWriter fp = new FeedCacheWriter(fpath, path[0]);
			fp.CacheFile = ctx.MapPath(cachefile);
			fp.CachePolicy = FeedCacheWriter.PolicyAlways;
			if ("all".Equals(newOrAll))
			{
			  fp.CacheMode = FeedCacheWriter.ModeNew;
			}
			else if ("new".Equals(newOrAll))
			{
			  fp.CacheMode = FeedCacheWriter.ModeNone;
			}
			fp.Process(m_item);

			ChannelInfo item;
			ChannelInfo output = ((ItemWrapper)ctx.GetMetaItem()).GetRecord();
			output.RemoveAttribute("*");

			// The writer's first result is the feed-level record. After the wildcard
			// RemoveAttribute clears the output record, it receives a copy of those attributes.
			ChannelInfo meta = fp.GetItemAt(0);
			output.CopyFrom(meta, false);
			// The loop starts at 1 because result 0 was used as the feed record. For each entry,
			// an extra item is taken from the script context, filled with that result, and passed
			// to NotifyService.
			for (int i = 1; i < fp.GetCount(); i++)
			{
			  item = m_item.PeekExtraItem();
			  item.CopyFrom(fp.GetItemAt(i), false);
			  m_item.NotifyService(item);
			}

			// Errors are reported through attributes on the feed record, not thrown by Process. So
			// the entries above have already been sent out when this check raises.
			Object ecode = meta.GetAttributeValue("rsb:ecode");
			String emessage = (String)meta.GetAttributeValue("rsb:emessage");
			if (ecode is string || emessage != null)
			{
			  // A missing code or message gets a default. For example, an emessage with no ecode
			  // becomes RSBException("feed:get", emessage). An ecode with no message gets "Error
			  // in retrieving feed " followed by the feed URL.
			  if (ecode == null)
			  {
				ecode = "feed:get";
			  }
			  if (emessage == null)
			  {
				emessage = "Error in retrieving feed " + (String)path[0];
			  }
			  throw new RSBException((String)ecode, emessage);
			}
		  }
		  finally
		  {
			// This runs on success and on every exception, including the ones thrown above.
			FeedRequestHelpers.RestoreProxySettings(ctx, f);
		  }
		}
	}
}
