/*
 * Emits a feed's items in random order. Exec applies the auth and proxy inputs, optionally checks
 * local access, and then calls the feed with this object as the callback. Each FireItem stores a
 * copy of the received item in feeditems. After the call returns, Exec repeatedly draws an item at
 * a random index, copies it into the context's output item, passes it with the list to
 * StreamAdapter.P, and pushes the output. Proxy settings are restored in finally whether or not
 * the fetch succeeds.
 */
using System.Collections;
using EltaFen;
using SystemRandom = System.Random;

namespace MelmeTro.FeedOps
{
    public class Random : FeedOp, RSBOperation, RSBCallback
    {
        /// <summary>
        /// Filled only by FireItem during the Call in Exec. It is not cleared at the start of Exec.
        /// </summary>
        internal ItemList feeditems = new ItemList();
        /// <summary>
        /// One generator per operation instance, reused for every draw.
        /// </summary>
        private SystemRandom rand = new SystemRandom();

        public Random()
        {
        }

        public string Info()
        {
            string info = "<rsb:info desc='Returns the items of a feed in a random order.'><ns prefix='feed' name='http://www.melmetro.com/ns?BeldeVio/v2/'/><input name=user desc='The user requesting authentication.'/><input name=password desc='The password to use for authentication.'/><input name=auth desc='The authentication scheme to use.' values='BASIC,DIGEST,NTLM'/><input name=authtoken desc='The authentication token to use for authentication.'/><input name=http_headers desc='Other headers to be used with an HTTP request. Separate multiple headers with CRLF.'/><input name=proxy_user desc='The proxy user requesting authentication.'/><input name=proxy_password desc='The proxy password to use for authentication.'/><input name=proxy_server desc='The proxy server to use.'/><input name=proxy_port desc='The proxy port to use.'/><input name=proxy_auto desc='If the proxy settings should automatically be detected from the system.' values='TRUE,FALSE'/><input name=proxy_authscheme desc='The authscheme to be used to authenticate with the proxy.' values='BASIC,DIGEST,NTLM'/><input name=proxy_ssl desc='If SSL should be used while connecting to the proxy.' values='AUTO,ALWAYS,NEVER,TUNNEL'/><input name=proxy_type desc='The type of firewall or proxy.' values='HTTP,TUNNEL,SOCKS4,SOCKS5' defaul='HTTP'/><input name='nolocal' desc='Prevent access to local feeds, operations, and files.' def='false' values='true, false'/><input name=feed desc='The url of the input feed.' required='true'/><output name='*:*' desc='Attributes from the feeds specified.'/></rsb:info>";
            return info;
        }

        public void Exec(RSBContext ctx)
        {
            // ctx must be set before Call, since FireItem uses it to create the stored copies.
            this.ctx = ctx;
            if (ValueConverter.d())
            {
                ValueConverter.db(ctx, null);
            }
            // Stays null if ProcessProxyParamInput is not reached, and RestoreProxySettings in
            // finally receives that null.
            HttpProxySettings proxySettings = null;
            try
            {
                string[] feeds = new string[1];
                FeedOp.ProcessFeedAuthParamInput(ctx);
                proxySettings = FeedOp.ProcessProxyParamInput(ctx);
                feeds[0] = ctx.GetInput("feed");
                // The local-access check runs only when nolocal compares equal to "true". Any
                // other value, including an absent input, skips it.
                if (S3FileService.S3Location.StringEquals<string, string>("true", ctx.GetInput("nolocal"), 228, 158))
                {
                    FeedOp.CheckLocalAccess(feeds);
                }
                ((OperationContext)ctx).Call(ctx.GetInput("feed"), ctx.CreateItem(), this);
                // The number of passes is fixed from the list size before the loop, so the loop
                // runs once per collected item.
                int count = feeditems.t();
                for (int pushed = 0; pushed < count; pushed++)
                {
                    // The exclusive bound is the current list size, re-read every pass so the
                    // index always falls within the remaining items.
                    int index = AssemblyTypeDiscoverer.NextRandomValue<SystemRandom>(rand, AuthSafeEntry.CountItems<ArrayList>(feeditems, '͂', 845), 1005, 1017);
                    RSBItem selected = (RSBItem)feeditems.L(index);
                    ctx.GetOutputItem().CopyFrom(selected);
                    StreamAdapter.P<object, ArrayList>(feeditems, selected, 490, 421);
                    ctx.PushItem();
                }
            }
            finally
            {
                FeedOp.RestoreProxySettings(ctx, proxySettings);
            }
        }

        public void FireItem(RSBItem item)
        {
            // A copy is stored rather than the passed item itself, so later changes to the passed
            // object do not alter the stored entry.
            RSBItem copy = ctx.CreateItem();
            copy.CopyFrom(item);
            ArchiveStreamService.StorageUri.AddEntry<ArrayList, object>(feeditems, copy, 774, 768);
        }
    }
}
