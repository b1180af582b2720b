/*
 * Passes through only a window of a feed's items. Exec reads the first and last indexes, resets
 * the counter, and calls the feed with this object as the callback; a last value of "end" means no
 * upper bound. FireItem receives each item in order and pushes the context's output when the
 * item's zero-based position lies between first and last inclusive. It counts every item either
 * way. Proxy settings applied from the inputs are restored in finally, even if the fetch throws.
 */
using EltaFen;
using nsoftware.Sys.Internal.Public;

namespace MelmeTro.FeedOps
{
    public class Range : FeedOp, RSBOperation, RSBCallback
    {
        /// <summary>
        /// Zero-based, inclusive bounds on item position. A last of -1 or long.MaxValue leaves the
        /// window open at the top.
        /// </summary>
        protected internal long first;
        protected internal long last;
        /// <summary>
        /// Position of the next item to arrive. It is incremented for every item, whether pushed or
        /// not.
        /// </summary>
        protected internal long pushedItems;

        public Range()
        {
        }

        public string Info()
        {
            string info = "<rsb:info desc='Gets a range of items from a feed.'><ns prefix='feed' name='http://www.melmetro.com/ns?BeldeVio/v2/'/><input name=user desc='The user requesting authentication.'/><input name=password desc='The password to use for authentication.'/><input name=auth desc='The authentication scheme to use.' values='BASIC,DIGEST,NTLM'/><input name=authtoken desc='The authentication token to use for authentication.'/><input name=http_headers desc='Other headers to be used with an HTTP request. Separate multiple headers with CRLF.'/><input name=proxy_user desc='The proxy user requesting authentication.'/><input name=proxy_password desc='The proxy password to use for authentication.'/><input name=proxy_server desc='The proxy server to use.'/><input name=proxy_port desc='The proxy port to use.'/><input name=proxy_auto desc='If the proxy settings should automatically be detected from the system.' values='TRUE,FALSE'/><input name=proxy_authscheme desc='The authscheme to be used to authenticate with the proxy.' values='BASIC,DIGEST,NTLM'/><input name=proxy_ssl desc='If SSL should be used while connecting to the proxy.' values='AUTO,ALWAYS,NEVER,TUNNEL'/><input name=proxy_type desc='The type of firewall or proxy.' values='HTTP,TUNNEL,SOCKS4,SOCKS5' defaul='HTTP'/><input name='nolocal' desc='Prevent access to local feeds, operations, and files.' def='false' values='true, false'/><input name=feed desc='The url of the input feed.' required='true'/><input name=first desc='The index of the first item returned (starting from 0).' required=true default='0'/><input name=last desc='The index of the last item returned (starting from 0).' required=true default='end'/><output name='*:*' desc='Attributes from the feeds specified.'/></rsb:info>";
            return info;
        }

        public void Exec(RSBContext ctx)
        {
            HttpProxySettings proxySettings = null;
            if (ValueConverter.d())
            {
                ValueConverter.db(ctx, null);
            }
            this.ctx = ctx;
            try
            {
                string[] feeds = new string[1];
                feeds[0] = ctx.GetInput("feed");
                // Here the local-access check runs before the credential and proxy inputs are
                // processed.
                if (S3FileService.S3Location.StringEquals<string, string>("true", ctx.GetInput("nolocal"), 217, 163))
                {
                    FeedOp.CheckLocalAccess(feeds);
                }
                FeedOp.ProcessFeedAuthParamInput(ctx);
                proxySettings = FeedOp.ProcessProxyParamInput(ctx);
                first = UriInfo.ReadAsLong<string>(ctx.GetInput("first"), 976, 'ϐ');
                string lastInput = ctx.GetInput("last");
                if (S3FileService.S3Location.StringEquals<string, string>(lastInput, "end", 633, 515))
                {
                    // "end" becomes long.MaxValue, so the pushedItems > last test can never hold.
                    last = long.MaxValue;
                }
                else
                {
                    last = UriInfo.ReadAsLong<string>(lastInput, 416, 'Ơ');
                }
                // Reset before each Call so positions count from 0 for this feed.
                pushedItems = 0L;
                ((OperationContext)ctx).Call(ctx.GetInput("feed"), ctx.CreateItem(), this);
            }
            finally
            {
                FeedOp.RestoreProxySettings(ctx, proxySettings);
            }
        }

        public void FireItem(RSBItem item)
        {
            // Example: with first=2 and last=4, positions 0 and 1 are skipped, positions 2, 3 and
            // 4 are pushed, and position 5 onward is skipped. Items after last still arrive and
            // are counted; nothing stops the feed early.
            bool outOfRange = pushedItems < first || last != -1L && pushedItems > last;
            if (!outOfRange)
            {
                // Only the context's output is pushed; the received item is not copied here.
                ctx.PushItem();
            }
            pushedItems++;
        }

        internal static int ReleaseCredentials<T0>(T0 handle, char seed, int salt) where T0 : SecHandle
        {
            // Returns whatever status SecurityBase.FreeCredentialsHandle reports for the handle.
            return SecurityBase.FreeCredentialsHandle(handle);
        }
    }
}
