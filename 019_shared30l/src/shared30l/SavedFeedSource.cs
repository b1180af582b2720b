/*
 * Replays a saved feed as session items. Open records a path, and Commit joins it to the base URL
 * and resolves the result. A URL containing the local cache scheme followed by "mem/" is looked up
 * in session.pendingItems. One containing the scheme followed by "disk/" loads a FeedCache named
 * by the decoded remainder, and any other URL throws. Load always throws an RSBException.
 */
using MelmeTro;

namespace shared30l
{
    internal sealed class SavedFeedSource : IContentStore
    {
        private string url;
        private string path = "";
        private string baseUrl = "";
        public SavedFeedSource(string baseUrl)
        {
            this.baseUrl = baseUrl;
        }
        public void Open(string path)
        {
            this.path = path;
        }
        public void Commit(QuerySession session, bool flag)
        {
            url = CryptoParameters.ConcatStrings(this.baseUrl, this.path, 905, 918);
            FeedCache a = null;
            StringList b = null;
            string o = "";
            int w = 0;
            ItemAttributes x, aa;
            int ab;
            ItemAttributes ad;
            bool ae = IndexFinder.M(url, CryptoParameters.ConcatStrings(RssRequestProcessor.LocalCacheScheme, "mem/", 546, 573), 87, 6) == -1;
            if (!ae)
            {
                b = (StringList)session.pendingItems.nq((object)url);
            }
            else
            {
                ae = IndexFinder.M(url, CryptoParameters.ConcatStrings(RssRequestProcessor.LocalCacheScheme, "disk/", 970, 981), 558, 639) == -1;
                if (!ae)
                {
                    // The decoded text after the disk prefix names the feed. The FeedCache is
                    // built with session.keyStack.nB(), set to load and read mode, and filled by
                    // WriteEntries before GetEntries returns its list.
                    o = AttributeNameMatcher.rm(url, StringChecks.e(CryptoParameters.ConcatStrings(RssRequestProcessor.LocalCacheScheme, "disk/", 149, 138), 0, 99));
                    w = FeedCache.ModeLoad;
                    a = new FeedCache((string)session.keyStack.nB(), WebUtils.DecodeValue(o));
                    a.State = w;
                    a.CacheMode = FeedCache.ModeRead;
                    a.WriteEntries(session);
                    b = a.GetEntries();
                }
                else
                {
                    throw new RSBException("rsb:saved_feed", "The URL specified '" + url + "', is not a valid MelmeTro saved feed URL.");
                }
            }
            // A null list means the feed was not found, and Commit throws. An empty list produces
            // no items and no error.
            ae = b == null;
            if (!ae)
            {
                ae = b.nU() <= 0;
                if (!ae)
                {
                    x = session.PeekInput();
                    aa = session.PeekOutput();
                    // Entry 0 is copied into the input item. Each later entry is dispatched
                    // through the output item, which is cleared first so attributes do not carry
                    // over between entries.
                    x.CopyFrom((ItemAttributes)b.N(0), true);
                    ab = 1;
                    while (true)
                    {
                        ae = ab < b.nU();
                        if (!ae)
                        {
                            break;
                        }
                        ad = (ItemAttributes)b.N(ab);
                        aa.ClearAttr("*");
                        aa.CopyFrom(ad, true);
                        session.DispatchItem(aa);
                        ab++;
                    }
                }
            }
            else
            {
                throw new RSBException("rsb:saved_feed", "The feed '" + url + "' is not one of the saved feeds.");
            }
        }
        public OperationDocument Load(QuerySession session)
        {
            throw new RSBException("info_not_available", "Info is not available for cached calls.");
        }
    }
}
