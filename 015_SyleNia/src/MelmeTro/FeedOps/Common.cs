/*
 * Returns only the items that appear in every feed named by the repeated feed input. Exec applies
 * the authentication and proxy inputs, stores the feed URLs in the sources field, then runs
 * feedUnion with this object as its callback. FireItem is called once per merged item and reads
 * sources, so it depends on Exec having filled that field first.
 */
using System;

using MelmeTro;

namespace MelmeTro.FeedOps
{	
	public class Common : FeedOp, RSBOperation, RSBCallback 
	{
		public string Info() {
		return (@"<rsb:info desc='Gets the items that exist in all the feeds, or in other words the intersection of the feeds specified.'><ns prefix='feed' name='http://ns.example/ns?BeldeVio/v2/'/><input name=user# desc='The user requesting authentication.'/><input name=password# desc='The password to use for authentication.'/><input name=auth# desc='The authentication scheme to use.' values='BASIC,DIGEST,NTLM'/><input name=http_headers# desc='Other headers to be used with an HTTP request. Separate multiple headers with CRLF.'/><input name=proxy_user desc='The proxy user requesting authentication.'/><input name=proxy_password desc='The proxy password to use for authentication.'/><input name=proxy_server desc='The proxy server to use.'/><input name=proxy_port desc='The proxy port to use.'/><input name=proxy_auto desc='If the proxy settings should automatically be detected from the system.' values='TRUE,FALSE'/><input name=proxy_authscheme desc='The authscheme to be used to authenticate with the proxy.' values='BASIC,DIGEST,NTLM'/><input name=proxy_ssl desc='If SSL should be used while connecting to the proxy.' values='AUTO,ALWAYS,NEVER,TUNNEL'/><input name=proxy_type desc='The type of firewall or proxy.' values='HTTP,TUNNEL,SOCKS4,SOCKS5' defaul='HTTP'/><input name='nolocal' desc='Prevent access to local feeds, operations, and files.' def='false' values='true, false'/><input name=feed# desc='The urls of the feeds to compare.' required=true/><input name=filter desc='List of attributes used to determine commonality. for e.g. cust:name, cust:email' default='rss:guid' /><output name='feed:source#' desc='The source feeds of the item.' /><output name='feed:title' desc='The title of the feed that the item belongs to. Note this is the channel title.'/><output name='feed:description' desc='The description of the feed that the item belongs to. Note this is the channel description.'/><output name='feed:link' desc='The link of the feed that the item belongs to. Note this is the channel link.'/><output name='feed:count' desc='The number of repetitions of this item.' /><output name='*:*' desc='Attributes from the feeds specified.'/></rsb:info>");
		}		
		private string[] sources = null;
		public void Exec(RSBContext ctx)
		{
			if (OpUtil.IsActive()) OpUtil.Prepare(ctx, null);
			// Kept so that FireItem, which gets no context argument, can push the current output
			// item.
			this.ctx = ctx;
			HttpProxySettings savedProxySettings = null;

			try
			{
				// validate the authentication input to the feed
				ProcessFeedAuthParamInput(ctx);
				// The returned settings are the ones in force before the proxy inputs were
				// applied, and the finally block restores them even when the union call throws.
				savedProxySettings = ProcessProxyParamInput(ctx);

				sources = new string[ctx.GetInputCount("feed")];
				for(int i = 0; i < sources.Length; i++)
					sources[i] = ctx.GetInput("feed",i);

				// Only an exact, case-sensitive "true" runs the local-access check, and it runs
				// before any feed is fetched.
				if(ctx.GetInput("nolocal")=="true") CheckLocalAccess(sources);

				((FeedContext)ctx).Call("feedUnion", ctx.GetInputItem(), (RSBCallback)this);
			}
			finally
			{
				RestoreProxySettings(ctx, savedProxySettings);
			}
		}

		public void FireItem(RSBItem item)
		{			
			// go thru the sources - for e.g. feed:source=url1&feed:source=url2			
			for(int i = 0; i < sources.Length; i++)
			{
				// go thru each source the item exists in
				int j;
				// Scans the item's feed:source values for the current URL; a break leaves j below
				// the count.
				for(j = 0; j < item.GetAttrCount("feed:source"); j++)
				{
					if(item.GetAttr("feed:source", j).Equals(sources[i])) break;					
				}

				// Example: with sources url1 and url2 and an item carrying only feed:source=url1,
				// url1 is found, but for url2 j reaches the count of 1, so the item is dropped
				// without being pushed.
				if(j == item.GetAttrCount("feed:source")) return; // a feed did not exist, skip the item
			}
			
			// we are here if the item exists in all the sources
			ctx.PushItem();			
		}
	}
}
