/*
 * Computes the intersection of several feeds. Exec applies feed authentication and proxy settings,
 * records the requested feed URLs in a field, and hands the input item to the feedUnion operation
 * with this object as callback. The union calls back into FireItem for each merged item. FireItem
 * pushes an item only when its feed:source values name every requested feed. The feeds field is
 * the state the two share, so Exec must fill it before the union call, and the finally block
 * restores the proxy settings however the call ends.
 */
using System;
using MelmeTro;
using QuadeRix;

namespace MelmeTro.FeedOps
{
    public class Common : FeedRequestHelpers, RSBOperation, RSBCallback
    {
        internal sealed class ConnectionHolder {
            internal QuadeRix.SyncLock Connection;
        }
        /// <summary>
        /// Requested feed URLs in input order; null until Exec runs, and FireItem reads it on every
        /// callback.
        /// </summary>
        private string[] feeds = null;
        /// <summary>
        /// Returns the descriptor of inputs and outputs; Exec reads the repeatable feed input by
        /// index.
        /// </summary>
        public string Info()
        {
            return "<rsb:info desc='Gets the items that exist in all the feeds, " +
                "or in other words the intersection of the feeds specified.'>" +
                "<ns prefix='feed' name='http://www.melmetro.com/ns?BeldeVio/v2/'/>" +
                "<input name=user# desc='The user requesting authentication.'/>" +
                "<input name=password# desc='The password to use for authentication.'/>" +
                "<input name=auth# desc='The authentication scheme to use.' values='BASIC,DIGEST,NTLM'/>" +
                "<input name=http_headers# desc='Other headers to be used with an HTTP request. Separate multiple headers with CRLF.'/>" +
                "<input name=proxy_user desc='The proxy user requesting authentication.'/>" +
                "<input name=proxy_password desc='The proxy password to use for authentication.'/>" +
                "<input name=proxy_server desc='The proxy server to use.'/>" +
                "<input name=proxy_port desc='The proxy port to use.'/>" +
                "<input name=proxy_auto desc='If the proxy settings should automatically be detected from the system.' values='TRUE,FALSE'/>" +
                "<input name=proxy_authscheme desc='The authscheme to be used to authenticate with the proxy.' values='BASIC,DIGEST,NTLM'/>" +
                "<input name=proxy_ssl desc='If SSL should be used while connecting to the proxy.' values='AUTO,ALWAYS,NEVER,TUNNEL'/>" +
                "<input name=proxy_type desc='The type of firewall or proxy.' values='HTTP,TUNNEL,SOCKS4,SOCKS5' defaul='HTTP'/>" +
                "<input name='nolocal' desc='Prevent access to local feeds, operations, and files.' def='false' values='true, false'/>" +
                "<input name=feed# desc='The urls of the feeds to compare.' required=true/>" +
                "<input name=filter desc='List of attributes used to determine commonality. for e.g. cust:name, cust:email' default='rss:guid' />" +
                "<output name='feed:source#' desc='The source feeds of the item.' />" +
                "<output name='feed:title' desc='The title of the feed that the item belongs to. Note this is the channel title.'/>" +
                "<output name='feed:description' desc='The description of the feed that the item belongs to. Note this is the channel description.'/>" +
                "<output name='feed:link' desc='The link of the feed that the item belongs to. Note this is the channel link.'/>" +
                "<output name='feed:count' desc='The number of repetitions of this item.' />" +
                "<output name='*:*' desc='Attributes from the feeds specified.'/>" +
                "</rsb:info>";
        }

        public void Exec(RSBContext context)
        {
            if (RsbUtilities.IsDisabled())
                RsbUtilities.ValidateGaeOptions(context, null);

            Context = context;
            object myitemid = null;
            
            try
            {
                ApplyFeedAuth(context);
                // The returned state is kept so the finally block can hand it back; if it is not a
                // RequestState, the as cast passes null.
                myitemid = GetProxySettings(context);
                int feed_count = context.GetInputCount("feed");
                feeds = new string[feed_count];
                for (int i = 0; i < feeds.Length; i++)
                {
                    feeds[i] = context.GetInput("feed", i);
                }

                // Only the text true, in any letter case, turns on the remote-only check, so
                // values such as yes or 1 leave local feeds allowed.
                if (string.Equals("true", context.GetInput("nolocal"), StringComparison.OrdinalIgnoreCase)) {
                    ValidateRemoteFeeds(feeds);
                }
                ((OperationContext)context).Call("feedUnion", context.GetInputItem(), this);
            } finally {
                RestoreProxySettings(context, myitemid as RequestState);
            }
        }
        
        public void FireItem(RSBItem item)
        {
            // Each requested feed must appear among the item's feed:source values, and one absent
            // feed drops the item. For feeds A and B, sources [a, B] pass because matching ignores
            // case, while [A] alone fails at B.
            for (int i = 0; i < feeds.Length; ++i)
            {
                int x;
                for (x = 0; x < item.GetAttrCount("feed:source"); ++x)
                {
                    string match = item.GetAttr("feed:source", x);
                    if (string.Equals(match, feeds[i], StringComparison.OrdinalIgnoreCase))
                    {
                        break;
                    }                    
                }
                // x reaches the count only when the inner loop ran out without a match. With no
                // requested feeds the outer loop is skipped and every item is pushed.
                if (x == item.GetAttrCount("feed:source"))
                    return;
            }
            Context.PushItem();
        }
       
    }
}
