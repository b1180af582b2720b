/*
 * Passes through only the items of a feed whose zero-based position lies between first and last,
 * both inclusive. Exec parses the bounds, resets the counter and calls the feed with this object
 * as the callback. FireItem counts every item it receives and pushes only those inside the range.
 * Example: first=2 and last=4 push the third, fourth and fifth items.
 */
using System;
using MelmeTro;
using QuadeRix;
using System.Web;

namespace MelmeTro.FeedOps
{
    /// <summary>
    /// This operation takes in a range (e.g. 10-20) and returns the items in that range from the given feed.
    /// </summary>
    public class Range : FeedRequestHelpers, RSBOperation, RSBCallback
	{
		/// <summary>
		/// Zero-based, inclusive bounds set by Exec from the first and last inputs.
		/// </summary>
		protected internal long StartIndex;
		protected internal long EndIndex;
		/// <summary>
		/// Position of the next item FireItem receives; must be reset before each feed call.
		/// </summary>
		protected internal long CurrentIndex;

		/// <summary>
		/// Returns the operations metadata (description, input and output formats).
		/// </summary>
		/// <returns></returns>
		public string Info()
		{
			return "<rsb:info desc='Gets a range of items from a feed.'><ns prefix='feed' name='http://www.feedhub.example/ns?BeldeVio/v2/'/><input name=user desc='The user requesting authentication.'/><input name=password desc='The password to use for authentication.'/><input name=auth desc='The authentication scheme to use.' values='BASIC,DIGEST,NTLM'/><input name=authtoken desc='The authentication token to use for authentication.'/><input name=http_headers desc='Other headers to be used with an HTTP request. Separate multiple headers with CRLF.'/><input name=proxy_user desc='The proxy user requesting authentication.'/><input name=proxy_password desc='The proxy password to use for authentication.'/><input name=proxy_server desc='The proxy server to use.'/><input name=proxy_port desc='The proxy port to use.'/><input name=proxy_auto desc='If the proxy settings should automatically be detected from the system.' values='TRUE,FALSE'/><input name=proxy_authscheme desc='The authscheme to be used to authenticate with the proxy.' values='BASIC,DIGEST,NTLM'/><input name=proxy_ssl desc='If SSL should be used while connecting to the proxy.' values='AUTO,ALWAYS,NEVER,TUNNEL'/><input name=proxy_type desc='The type of firewall or proxy.' values='HTTP,TUNNEL,SOCKS4,SOCKS5' defaul='HTTP'/><input name='nolocal' desc='Prevent access to local feeds, operations, and files.' def='false' values='true, false'/><input name=feed desc='The url of the input feed.' required='true'/><input name=first desc='The index of the first item returned (starting from 0).' required=true default='0'/><input name=last desc='The index of the last item returned (starting from 0).' required=true default='end'/><output name='*:*' desc='Attributes from the feeds specified.'/></rsb:info>";
		}

		public void Exec(RSBContext ctx)
		{
			object login = null;

			if (RsbUtilities.IsDisabled())
			{
				RsbUtilities.ValidateGaeOptions(ctx, null);
			}
			Context = ctx;
			try
			{
				string[] urls = { null };

				urls[0] = ctx.GetInput("feed");
				if ("true".Equals(ctx.GetInput("nolocal"), StringComparison.InvariantCultureIgnoreCase))
				{
					ValidateRemoteFeeds(urls);
				}

				ApplyFeedAuth(ctx);
				login = GetProxySettings(ctx);

				// Parsed before the feed is called, since FireItem reads it for every item.
				StartIndex = MelmeTro.help.mft.pg_x12intro_rst.ParseAsLong(ctx.GetInput("first"), '\u018B', 419);
				object olast = ctx.GetInput("last");
				if ("end".Equals((string)olast, StringComparison.InvariantCultureIgnoreCase))
				{
					// "end" means no upper bound, so every item from StartIndex onward passes.
					EndIndex = Int64.MaxValue;
				}
				else
				{
					EndIndex = MelmeTro.help.mft.pg_x12intro_rst.ParseAsLong((string)olast, '\u032F', 775);
				}

				// Reset so counting starts at the feed's first item.
				CurrentIndex = 0;

				//connect to input feed
				((OperationContext)ctx).Call(ctx.GetInput("feed"), ctx.CreateItem(), (RSBCallback)this);
			}
			finally
			{
				RestoreProxySettings(ctx, login as RequestState);
			}
		}

		public void FireItem(RSBItem item)
		{
			// Both bounds are inclusive; an item exactly at EndIndex is still pushed.
			if (CurrentIndex >= StartIndex && (EndIndex == -1 || CurrentIndex <= EndIndex))
			{
				Context.PushItem();
			}
			// Incremented for every item, pushed or not, so positions count from the start of the
			// feed.
			CurrentIndex++;
		}

		internal static int ResolveErrorCode(int key1, int key2)
		{
			return System.Runtime.InteropServices.Marshal.GetLastWin32Error();
		}
	}
}
