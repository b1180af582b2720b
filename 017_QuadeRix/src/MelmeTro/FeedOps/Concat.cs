/*
 * Concatenates several feeds into one output stream. Exec builds one FeedFetcher per feed input,
 * each with its own item limit, and runs them one after another or queues all but the last on
 * worker threads. The last fetcher always runs on the calling thread. Each fetcher's FireItem
 * stamps the channel title, description, link and source URL onto the shared output and pushes it,
 * under a lock shared by all fetchers of the call. In parallel mode Exec waits for the queued
 * fetchers and turns the first recorded error into an RSBException.
 */
using System;
using MelmeTro;
using QuadeRix;

namespace MelmeTro.FeedOps
{
    public class Concat : FeedRequestHelpers, RSBOperation
    {
        /// <summary>
        /// Shared by every fetcher of one Exec call, so that filling and pushing the single output
        /// item never interleaves between threads.
        /// </summary>
        private object fireitem_lock = new object();

        public string Info()
        {
            return "<rsb:info desc='Concatenates the feeds specified.'>" +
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
                "<input name=feed# desc='The urls of the feeds to be concatenated.' required=true />" +
                "<input name=maxitems# desc='The maximum number of items to picked from each feed, use -1 for all.' default='-1'/>" +
                "<input name=parallel desc='If true, fetch feeds in parallel using multiple threads' values='true,false' default='false' req='false'/>" +
                "<output name='feed:source' desc='The feed that the item belongs to.'/>" +
                "<output name='feed:title' desc='The title of the feed that the item belongs to. Note this is the channel title.'/>" +
                "<output name='feed:description' desc='The description of the feed that the item belongs to. Note this is the channel description.'/>" +
                "<output name='feed:link' desc='The link of the feed that the item belongs to. Note this is the channel link.'/>" +
                "<output name='*:*' desc='Attributes from the feeds specified.'/>" +
                "</rsb:info>";
        }

        public void Exec(RSBContext context)
        {
            if (RsbUtilities.IsDisabled())
                RsbUtilities.ValidateGaeOptions(context, null);
            long maxitems = -1;
            var srcs = new FeedFetcher[context.GetInputCount("feed")];
            var aurls = new string[context.GetInputCount("feed")];
            for (int i = 0; i < srcs.Length; ++i) {
                // The limit is read per feed index and reset on every pass. A missing or
                // unparsable value such as abc means all items (-1) for that feed only, while 5
                // keeps five.
                var imaxitems = context.GetInput("maxitems", i);
                if (imaxitems == null)
                    maxitems = -1;
                else {
                    try {
                        maxitems = Int64.Parse(imaxitems);
                    }
                    catch (Exception) {
                        maxitems = -1;
                    }
                }
                
                srcs[i] = new FeedFetcher {
                    SourceContext = context,
                    CallContext = context,
                    Url = context.GetInput("feed", i),
                    MaxItems = maxitems,
                    FetchLock = fireitem_lock,
                };
                aurls[i] = context.GetInput("feed", i);
            }

            if (string.Equals("true", context.GetInput("nolocal"), StringComparison.OrdinalIgnoreCase))
            {
                ValidateRemoteFeeds(aurls);
            }

            bool _parallel = string.Equals("true", context.GetInput("parallel"), StringComparison.OrdinalIgnoreCase);

            // In sequential mode feeds run in input order, so their items appear grouped by feed;
            // in parallel mode items from different feeds may interleave.
            for (int i = 0; i < srcs.Length - 1; ++i) {
                var cb = srcs[i];
                if (_parallel) {
                    QueueFeedFetch(cb);
                    continue;
                }
                cb.Run();
            }

            srcs[srcs.Length - 1].Run();

            // The last fetcher ran inline rather than through the queue, so its Completed event is
            // set here before waiting on the whole array.
            srcs[srcs.Length - 1].Completed.Set();

            if (_parallel) {
                WaitForFeeds(srcs);
                // Only the queued fetchers are checked, in input order, and the first error found
                // ends the call.
                for (int i = 0; i < srcs.Length - 1; i ++) {
                    var src = srcs[i];
                    if (src.Error != null)
                        throw new RSBException("feed:concat", ProtocolException.GetMessage(src.Error));
                }
            }
        }
    }
}

namespace QuadeRix
{
    internal sealed class FeedFetcher : FeedRequest
    {
        public object FetchLock;
        public long MaxItems = -1;
        public int ItemsSeen = 0;

        /// <summary>
        /// Counts every item before checking the limit. With MaxItems 2, the first and second items
        /// are pushed and the third onward are dropped; MaxItems 0 drops all, and -1 disables the
        /// limit.
        /// </summary>
        public override void FireItem(RSBItem xo)
        {
            ItemsSeen++;
            if (MaxItems != -1 && ItemsSeen > MaxItems)
                return;
            lock (FetchLock) {
                // When both contexts are the same, as Concat sets them, no copy is made and the
                // output item is used as it stands.
                if (SourceContext != CallContext) {
                    SourceContext.GetOutputItem().CopyFrom(xo);
                }

                // The channel data comes from the item on top of the server context's stack; each
                // absent attribute becomes an empty string rather than null.
                var rsbitem = (ChannelInfo)((OperationContext)CallContext).GetServerContext().PeekTopItem();
                var rq = rsbitem.GetAttr("rss:title", false) == null ? "" : rsbitem.GetAttr("rss:title", false);
                var rs = rsbitem.GetAttr("rss:description", false) == null ? "" : rsbitem.GetAttr("rss:description", false);
                var rt = rsbitem.GetAttr("rss:link", false) == null ? "" : rsbitem.GetAttr("rss:link", false);
                SourceContext.SetOutput("feed:title", rq);
                SourceContext.SetOutput("feed:description", rs);
                SourceContext.SetOutput("feed:link", rt);
                SourceContext.SetOutput("feed:source", Url);
                SourceContext.PushItem();
            }
        }
    }
}
