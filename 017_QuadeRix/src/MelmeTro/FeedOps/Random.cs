/*
 * Returns the items of one feed in random order. Exec calls the input feed with this object as the
 * callback, and FireItem stores a copy of each item in itemBuffer. After the call, Exec empties
 * the buffer by picking a random index, pushing that item and removing it. The proxy settings from
 * GetProxySettings are restored in a finally block even when the fetch fails.
 */
using System;
using MelmeTro;
using QuadeRix;
using System.Web;

namespace MelmeTro.FeedOps
{
	public class Random : FeedRequestHelpers, RSBOperation, RSBCallback
	{
		/// <summary>
		/// Filled by FireItem during the feed call and emptied by Exec.
		/// </summary>
		internal InsertionSortList itemBuffer = new InsertionSortList();
		System.Random keyGenerator = new System.Random();

		/// <summary>
		/// Returns the operations metadata (description, input and output formats).
		/// </summary>
		/// <returns></returns>
		public string Info()
		{
			return "<rsb:info desc='Returns the items of a feed in a random order.'><ns prefix='feed' name='http://www.feedhub.example/ns?BeldeVio/v2/'/><input name=user desc='The user requesting authentication.'/><input name=password desc='The password to use for authentication.'/><input name=auth desc='The authentication scheme to use.' values='BASIC,DIGEST,NTLM'/><input name=authtoken desc='The authentication token to use for authentication.'/><input name=http_headers desc='Other headers to be used with an HTTP request. Separate multiple headers with CRLF.'/><input name=proxy_user desc='The proxy user requesting authentication.'/><input name=proxy_password desc='The proxy password to use for authentication.'/><input name=proxy_server desc='The proxy server to use.'/><input name=proxy_port desc='The proxy port to use.'/><input name=proxy_auto desc='If the proxy settings should automatically be detected from the system.' values='TRUE,FALSE'/><input name=proxy_authscheme desc='The authscheme to be used to authenticate with the proxy.' values='BASIC,DIGEST,NTLM'/><input name=proxy_ssl desc='If SSL should be used while connecting to the proxy.' values='AUTO,ALWAYS,NEVER,TUNNEL'/><input name=proxy_type desc='The type of firewall or proxy.' values='HTTP,TUNNEL,SOCKS4,SOCKS5' defaul='HTTP'/><input name='nolocal' desc='Prevent access to local feeds, operations, and files.' def='false' values='true, false'/><input name=feed desc='The url of the input feed.' required='true'/><output name='*:*' desc='Attributes from the feeds specified.'/></rsb:info>";
		}

		/// <summary>
		/// Returns the items of the input feed in a random order.
		/// </summary>
		/// <param name="ctx">an object representing the context of the operation call.</param>
		public void Exec(RSBContext ctx)
		{
			Context = ctx;
			if (RsbUtilities.IsDisabled())
			{
				RsbUtilities.ValidateGaeOptions(ctx, null);
			}
			object login = null;
			try
			{
				string[] urls = { null };

				ApplyFeedAuth(ctx);
				login = GetProxySettings(ctx);

				urls[0] = ctx.GetInput("feed");

				if ("true".Equals(ctx.GetInput("nolocal"), StringComparison.InvariantCultureIgnoreCase))
				{
					ValidateRemoteFeeds(urls);
				}

				//connect to input feed
				((OperationContext)ctx).Call(ctx.GetInput("feed"), ctx.CreateItem(), (RSBCallback)this);

				int total = itemBuffer.GetCount();
				for (int i = 0; i < total; i++)
				{
					// The bound shrinks as items are removed, so each remaining item is equally
					// likely. With 3 items the draws are Next(3), Next(2), then Next(1), which is
					// always 0.
					int j = keyGenerator.Next(itemBuffer.Count);
					object obj = (RSBItem)itemBuffer.GetItem(j);
					ctx.GetOutputItem().CopyFrom((RSBItem)obj);
					// Removed before the next draw, so no item is emitted twice.
					itemBuffer.Remove(obj);
					ctx.PushItem();
				}
			} finally {
				// The as-cast passes null when GetProxySettings did not return a RequestState or
				// was never reached.
				RestoreProxySettings(ctx, login as RequestState);
			}
		}

		public void FireItem(RSBItem item)
		{
			// A copy made on an item from this context is buffered, not the item passed to the
			// callback.
			object oitem = Context.CreateItem();
			((RSBItem)oitem).CopyFrom((RSBItem)item);
			itemBuffer.Add((RSBItem)oitem);
		}
		internal static void SetWinsAddress<T0>(T0 entry, int address, int key, int seed) where T0 : nsoftware.Sys.Internal.Public.RASENTRY { entry.ipaddrWins = QuadeRix.ProfileManager.ToRasIpAddr(address); }
	}
}
