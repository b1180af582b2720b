/*
 * Caches a script's output either in the ASP.NET in-memory cache under a key or in a file, and
 * replays the cached copy on later runs. The constructor checks the attributes of an element that
 * must sit under a script. Process takes the key path through TryServeFromMemory when a key is
 * set; otherwise it takes the file path, checking the file's age and the request's conditional
 * headers. On a fresh hit the content goes to the session and completed is set. On a miss the
 * current output scope may be wrapped in a TeeStream that FinishCache later commits, while item
 * lists are stored through WriteCache. Process must run before WriteCache and FinishCache, because
 * it sets the cacheKey, filePath and teeStream values they read.
 */
using System;
using MelmeTro;
using System.Web.Caching;

namespace shared30l
{
    internal sealed class CacheDirective : IProcessor
    {
        /// <summary>
        /// Selects how the file target is read and written: 0 uses FeedCache and FeedReader, and 1
        /// uses Un.s and Un.q with tableName.
        /// </summary>
        private const int FormatRss = 0;
        private const int FormatSqlite = 1;
        private XPathNode node;
        /// <summary>
        /// Set only when Process wraps the current scope on a miss in byte mode; FinishCache closes
        /// its cache side.
        /// </summary>
        private TeeStream teeStream = null;
        /// <summary>
        /// Stays "default" unless a priority attribute is given; ParsePriority maps "default" to
        /// Normal.
        /// </summary>
        private string priority = "default";
        /// <summary>
        /// -1 means no duration attribute was given, and the constructor rejects a file target
        /// without one. A value of zero or below stores memory entries with no expiration.
        /// </summary>
        internal long durationMinutes = -1L;
        /// <summary>
        /// Both expressions are evaluated on each run in Process: the file result is resolved to a
        /// path, and the key result becomes part of cacheKey.
        /// </summary>
        private FormatString fileExpression = null;
        private FormatString keyExpression = null;
        /// <summary>
        /// Resolved by Process from fileExpression and left null when caching by key; WriteCache
        /// uses this to pick between its file and memory branches.
        /// </summary>
        private string filePath = null;
        private string tableName = null;
        /// <summary>
        /// Built as WebUtils.GetSiteUrl(), an underscore and the evaluated key expression.
        /// </summary>
        private string cacheKey = null;
        /// <summary>
        /// Cleared by Process in some contexts. When true, the cache holds item lists (StringList)
        /// written by WriteCache; when false, it holds raw bytes written through a TeeStream.
        /// </summary>
        public bool allowWrite = true;
        /// <summary>
        /// Becomes true once cached content has been sent or a 304 has been decided; WriteCache
        /// then stores nothing, and IsComplete reports the value.
        /// </summary>
        private bool completed = false;
        private int format = 0;
        public CacheDirective(XPathNode element)
        {
            node = element;
            TagParserFactory.CreateTag(node.GetParent());
            int a;
            AttributeEnumerator b;
            PrefixedEntry o;
            string w, x;
            // The parent's local name must pass the StringChecks.p test against "script";
            // otherwise the element is rejected before any attribute is read.
            bool ab = StringChecks.p(node.GetParent().GetLocalName(), "script", 248, 155);
            if (!ab)
            {
                throw new RssScriptException("rsb:cache", "Only results of a script can be cached, rsb:cache cannot be a child of " + node.GetParent().GetLocalName() + ".", node);
            }
            a = 0;
            b = node.Attributes.nt();
            // Attributes are matched one at a time. A repeated attribute overwrites the earlier
            // value, and any unrecognised name throws.
            while (true)
            {
                ab = b.nl();
                if (!ab)
                {
                    break;
                }
                o = (PrefixedEntry)b.nU();
                w = o.GetName();
                x = o.GetValue();
                ab = !StringChecks.p(w, "duration", 276, 375);
                if (!ab)
                {
                    try
                    {
                        // A non-numeric duration is reported as a script error that quotes the bad
                        // value, instead of the parser's own exception.
                        durationMinutes = ODataQueryWriter.ParseInt(x, 371, 297);
                    }
                    catch (Exception)
                    {
                        throw new RssScriptException("rsb:cache", "Duration is specifed as number of minutes a feed may be cached before it is refreshed, '" + x + "' does not represent minutes.", node);
                    }
                }
                else
                {
                    ab = !StringChecks.p(w, "file", 131, 224);
                    if (!ab)
                    {
                        fileExpression = new FormatString(x, node);
                    }
                    else
                    {
                        ab = !StringChecks.p(w, "key", 173, 206);
                        if (!ab)
                        {
                            keyExpression = new FormatString(x, node);
                        }
                        else
                        {
                            ab = StringChecks.p(w, "priority", 28, 127);
                            if (ab)
                            {
                                // The value goes through TransformText before matching, and the
                                // transformed text is what gets stored, so ParsePriority later
                                // sees that form.
                                x = EncodedSettingsSequence.TransformText(x, 219, 175);
                                // Both spellings, notremoveable and notremovable, pass this check.
                                ab = StringChecks.p(x, "low", 1, 98) || StringChecks.p(x, "belownormal", 240, 147) || StringChecks.p(x, "normal", 480, 387) || StringChecks.p(x, "abovenormal", 347, 312) || StringChecks.p(x, "high", 998, 901) || StringChecks.p(x, "notremoveable", 735, 700) || StringChecks.p(x, "notremovable", 735, 700);
                                if (!ab)
                                {
                                    throw new RssScriptException("rsb:cache", "Cache priority must be one of the following: Low, BelowNormal, Normal, AboveNormal, High, NotRemovable.", node);
                                }
                                priority = x;
                            }
                            else
                            {
                                ab = !StringChecks.p(w, "format", 404, 503);
                                if (!ab)
                                {
                                    // Only rss (format 0) and sqlite (format 1) are accepted; any
                                    // other value throws.
                                    x = EncodedSettingsSequence.TransformText(x, 859, 815);
                                    ab = !StringChecks.p(x, "rss", 949, 982);
                                    if (!ab)
                                    {
                                        format = 0;
                                    }
                                    else
                                    {
                                        ab = !StringChecks.p(x, "sqlite", 1019, 920);
                                        if (!ab)
                                        {
                                            format = 1;
                                        }
                                        else
                                        {
                                            throw new RssScriptException("rsb:cache", "Format must be one of the following: Rss, Sqlite.", node);
                                        }
                                    }
                                }
                                else
                                {
                                    ab = !StringChecks.p(w, "table", 44, 79);
                                    if (!ab)
                                    {
                                        tableName = x;
                                    }
                                    else
                                    {
                                        throw new RssScriptException("rsb:cache", "Unknown attribute " + w + ".", node);
                                    }
                                }
                            }
                        }
                    }
                }
                a++;
            }
            // A file target without a duration is rejected, because the freshness window in
            // Process is computed from durationMinutes. A key target without a duration is
            // allowed.
            ab = durationMinutes != -1L || fileExpression == null;
            if (!ab)
            {
                throw new RssScriptException("rsb:cache", "The 'duration' (in minutes) and file must be specified to cache to file.", node);
            }
            // At least one of file and key is required. When both are set, Process uses only the
            // key.
            ab = fileExpression != null || keyExpression != null;
            if (!ab)
            {
                throw new RssScriptException("rsb:cache", "Either a file or a key must be specified to cache contents.", node);
            }
        }
        /// <summary>
        /// Stores the item list the script produced. Nothing is written if the content was already
        /// served from cache, or if Process set neither filePath nor cacheKey. A file target is
        /// written with Un.s for sqlite format and with FeedCache.CacheFeed otherwise. A key target
        /// goes into the ASP.NET cache. Any exception inside the try block is caught, so a caching
        /// failure does not reach the caller.
        /// </summary>
        public void WriteCache(QuerySession session, StringList items)
        {
            bool b = completed || filePath == null && this.cacheKey == null;
            if (!b)
            {
                try
                {
                    b = filePath == null;
                    if (!b)
                    {
                        b = !(format == 1);
                        if (!b)
                        {
                            Un.s(session, items, filePath, tableName);
                        }
                        else
                        {
                            FeedCache.CacheFeed(session, items, filePath);
                        }
                    }
                    else
                    {
                        b = durationMinutes <= 0L;
                        if (!b)
                        {
                            Cache x = WrappedEncoding.GetCache(MelmeTro.BeldeVio.Test.GetHttpContext(744, 730), 858, 803);
                            string aa = this.cacheKey;
                            StringList ab = items;
                            System.DateTime o = ClockHelper.K(303, 382);
                            // A positive duration gives an absolute expiration built by K.M from
                            // ClockHelper.K and a span of that many minutes. For example,
                            // durationMinutes 30 becomes TimeSpan(0, 30, 0), with the long value
                            // cast to int minutes.
                            TransformWriteStream.Y(x, aa, ab, (CacheDependency)null, (shared30l.K.M(ref o, new System.TimeSpan(0, (int)durationMinutes, 0), 739, 765)), Cache.NoSlidingExpiration, 961, 1002);
                        }
                        else
                        {
                            // With a duration of zero or below, the entry has neither absolute nor
                            // sliding expiration, and eviction depends only on the parsed
                            // priority.
                            WrappedEncoding.GetCache(MelmeTro.BeldeVio.Test.GetHttpContext(895, 845), 886, 783).Insert(this.cacheKey, (object)items, (CacheDependency)null, Cache.NoAbsoluteExpiration, Cache.NoSlidingExpiration, ParsePriority(priority), (CacheItemRemovedCallback)null);
                        }
                    }
                }
                catch (Exception)
                {
                }
            }
        }
        /// <summary>
        /// Looks up cacheKey in the ASP.NET cache of the current HttpContext and replays the entry
        /// on a hit. If there is no HttpContext it does nothing, and completed stays false.
        /// </summary>
        private void TryServeFromMemory(QuerySession session)
        {
            object a = null;
            StringList b;
            ItemAttributes o;
            int w;
            Exception x;
            byte[] aa;
            CacheWriteStream ab;
            TeeStream ad;
            bool ae = !(MelmeTro.BeldeVio.Test.GetHttpContext(387, 433) == null);
            if (!ae)
            {
            }
            else
            {
                // StringList.K reads cacheKey from the cache, and a null result counts as a miss.
                a = StringList.K(WrappedEncoding.GetCache(MelmeTro.BeldeVio.Test.GetHttpContext(338, 352), 3, 122), this.cacheKey, 496, 455);
                ae = a == null;
                if (!ae)
                {
                    // The expected stored type depends on allowWrite: true expects the StringList
                    // of ItemAttributes that WriteCache stores, and false expects the byte array
                    // that CacheWriteStream stores.
                    ae = !allowWrite;
                    if (!ae)
                    {
                        try
                        {
                            // A stored value of the wrong type makes this cast throw; the
                            // exception is caught below and completed stays false.
                            b = (StringList)a;
                            // An empty list counts as a miss: nothing is sent and completed stays
                            // false.
                            ae = b.nU() <= 0;
                            if (!ae)
                            {
                                o = (ItemAttributes)b.y(0);
                                // Element 0 is copied into the session's input item rather than
                                // dispatched. Each later element is dispatched through the output
                                // item, which is cleared first so attributes from the previous
                                // item do not carry over. For example, a list of 4 gives one input
                                // copy and 3 dispatches.
                                session.PeekInput().CopyFrom(o, false);
                                w = 1;
                                while (true)
                                {
                                    ae = w < b.nU();
                                    if (!ae)
                                    {
                                        break;
                                    }
                                    session.PeekOutput().ClearAttr("*");
                                    session.PeekOutput().CopyFrom((ItemAttributes)b.y(w), false);
                                    session.DispatchItem(session.PeekOutput());
                                    w++;
                                }
                                completed = true;
                                // session.settings.cdz is set together with completed on every
                                // path that serves cached content.
                                session.settings.cdz = true;
                            }
                        }
                        catch (Exception af)
                        {
                            x = af;
                        }
                    }
                    else
                    {
                        try
                        {
                            aa = (byte[])a;
                            // The cached bytes are written to the current scope in a single call.
                            session.GetCurrentScope().WriteBytes(aa);
                            completed = true;
                            session.settings.cdz = true;
                        }
                        catch (Exception ah)
                        {
                            x = ah;
                        }
                    }
                }
                else
                {
                    // On a miss in byte mode, the current scope is replaced by a TeeStream.
                    // Everything written afterwards reaches both the previous scope and a
                    // CacheWriteStream, which stores it under cacheKey once FinishCache closes it.
                    ae = allowWrite;
                    if (!ae)
                    {
                        try
                        {
                            ab = new CacheWriteStream(this.cacheKey, (int)durationMinutes, priority);
                            ad = new TeeStream(session.GetCurrentScope(), ab, session);
                            teeStream = ad;
                            session.SetCurrentScope(ad);
                        }
                        catch (Exception aj)
                        {
                            x = aj;
                            session.userContext.m("Could not open the cache file " + filePath + ".", x);
                        }
                    }
                }
            }
        }
        public void Process(QuerySession session)
        {
            string a = null;
            RSBFileService b;
            long o;
            bool w;
            long x;
            Exception aa;
            long ab;
            IndexFinder ad;
            bool ae;
            CacheWriteStream af;
            TeeStream ah;
            // allowWrite is cleared when the context's aqv passes the StringChecks.p test against
            // ".rst" and a current scope exists, which switches both cache paths to raw bytes.
            bool aj = node.Context.aqv == null || !StringChecks.p(node.Context.aqv, ".rst", 525, 617) || session.GetCurrentScope() == null;
            if (!aj)
            {
                allowWrite = false;
            }
            aj = keyExpression == null;
            if (!aj)
            {
                this.cacheKey = WebUtils.GetSiteUrl() + "_" + keyExpression.EvaluateAtRuntime(session);
                this.TryServeFromMemory(session);
            }
            else
            {
                a = fileExpression.EvaluateAtRuntime(session);
                // The file expression is evaluated on every run, so different sessions can resolve
                // to different cache files.
                filePath = WebUtils.ResolveFilePath(session, a);
                b = (RSBFileService)session.CreateFormatter(ConfigKeys.FileService);
                o = BufferCopier.nU();
                w = false;
                x = 0L;
                // A missing or unreadable file leaves w false, and the check below treats that as
                // stale.
                try
                {
                    x = b.GetLastModified(filePath);
                    w = true;
                }
                catch (Exception am)
                {
                    aa = am;
                }
                // End of the freshness window in milliseconds. For a file modified at time T with
                // durationMinutes 10, ab is T + 600000, and the file can be reused only while
                // BufferCopier.nU() is below that.
                ab = x + durationMinutes * 60L * 1000L;
                ad = new IndexFinder(node.Context.aqv);
                // The cached file is reused only when it exists, lies inside the window, and
                // IndexFinder.C() for the script context is earlier than the file's time. If any
                // condition fails, the miss branch runs instead.
                aj = !w || o >= ab || !(ad.C() < x);
                if (!aj)
                {
                    // IsModified may already have set a 304 status. In that case nothing is
                    // written, and the run is marked complete.
                    ae = this.IsModified(session, a, x, durationMinutes * 60L * 1000L, o);
                    aj = !ae;
                    if (!aj)
                    {
                        // Item mode reads through ServeFromTable for sqlite or ServeFeedFile
                        // otherwise; byte mode copies the file unchanged with ServeRawFile.
                        aj = !allowWrite;
                        if (!aj)
                        {
                            aj = !(format == 1);
                            if (!aj)
                            {
                                this.ServeFromTable(session);
                            }
                            else
                            {
                                ServeFeedFile(session, b);
                            }
                        }
                        else
                        {
                            ServeRawFile(session, b);
                        }
                    }
                    else
                    {
                        completed = true;
                        session.settings.cdz = true;
                    }
                }
                else
                {
                    // On a miss in byte mode, the output is teed into a CacheWriteStream bound to
                    // filePath. If opening fails, the error is logged and the scope is left
                    // unchanged.
                    aj = allowWrite;
                    if (!aj)
                    {
                        try
                        {
                            af = new CacheWriteStream(filePath, session);
                            ah = new TeeStream(session.GetCurrentScope(), af, session);
                            teeStream = ah;
                            session.SetCurrentScope(ah);
                        }
                        catch (Exception ap)
                        {
                            aa = ap;
                            session.userContext.m("Could not open the cache file " + filePath + ".", aa);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Reads the sqlite-format cache through Un.q. Any failure is swallowed and leaves
        /// completed false.
        /// </summary>
        private void ServeFromTable(QuerySession session)
        {
            try
            {
                Un.q(session, filePath, tableName);
                completed = true;
                session.settings.cdz = true;
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Copies the cached file to the current scope in 2048-byte chunks until Read returns -1.
        /// completed is set only after the last chunk, and the stream is closed in finally, with
        /// close errors ignored.
        /// </summary>
        private void ServeRawFile(QuerySession session, RSBFileService fileService)
        {
            ByteStream a = null;
            byte[] b;
            int o;
            bool aa;
            try
            {
                b = new byte[2048];
                a = (ByteStream)fileService.Open(filePath, "r", false);
                o = 0;
                while (true)
                {
                    aa = !((o = a.Read(b)) == -1);
                    if (!aa)
                    {
                        break;
                    }
                    session.GetCurrentScope().WriteBytesRange(b, 0, o);
                }
                completed = true;
                session.settings.cdz = true;
            }
            catch (Exception)
            {
            }
            finally
            {
                aa = a == null;
                if (!aa)
                {
                    try
                    {
                        a.Close();
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }
        /// <summary>
        /// Unlike ServeRawFile, this sends no bytes directly: FeedReader.ParseText receives
        /// ArraySlicer.G over the full buffer. A failure leaves completed false, and the stream is
        /// closed in finally.
        /// </summary>
        private void ServeFeedFile(QuerySession session, RSBFileService fileService)
        {
            ByteStream a = null;
            FeedReader b = new FeedReader(session);
            byte[] o;
            int w;
            bool ab;
            try
            {
                o = new byte[2048];
                a = (ByteStream)fileService.Open(filePath, "r", false);
                w = 0;
                System.IO.MemoryStream content = new System.IO.MemoryStream();
                while (true)
                {
                    ab = !((w = a.Read(o)) == -1);
                    if (!ab)
                    {
                        break;
                    }
                    // The chunks are collected in order and the whole file is parsed once.
                    content.Write(o, 0, w);
                }
                byte[] allBytes = content.ToArray();
                b.ParseText(ArraySlicer.G(allBytes, 0, allBytes.Length));
                completed = true;
                session.settings.cdz = true;
            }
            catch (Exception)
            {
            }
            finally
            {
                ab = a == null;
                if (!ab)
                {
                    try
                    {
                        a.Close();
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }
        /// <summary>
        /// Commits a pending tee by closing only its cache side, which makes CacheWriteStream.Close
        /// store the buffered bytes. If the script ended with an error, nothing is stored. The
        /// response side stays open either way, and write failures are logged rather than thrown.
        /// </summary>
        public void FinishCache(QuerySession session, Exception error)
        {
            try
            {
                bool b = teeStream == null || error != null;
                if (!b)
                {
                    teeStream.ToArray();
                }
            }
            catch (Exception a)
            {
                session.userContext.m("Could not write to the cache.", a);
            }
        }
        /// <summary>
        /// Returns true only when the text before the first '.' parses as a number greater than the
        /// minute count, which is BufferCopier.nU() divided by 60000. For example, with a count of
        /// 1000, "1005.x" gives true and "990.x" gives false. A value with no '.' or a non-numeric
        /// prefix gives false.
        /// </summary>
        public static bool IsStale(string value)
        {
            long a = BufferCopier.nU() / 60000L;
            int b = 0;
            long o;
            bool aa = (b = AlternatePacket.FindCharIndex(value, '.', 523, 519)) == -1;
            if (!aa)
            {
                try
                {
                    o = ODataQueryWriter.ParseInt(AttributeNameMatcher.o(value, 0, b), 471, 397);
                    aa = a >= o;
                    if (!aa)
                    {
                        return true;
                    }
                }
                catch (Exception)
                {
                }
            }
            return false;
        }
        /// <summary>
        /// Maps a priority name to CacheItemPriority: "default", "normal" and any unmatched text
        /// all give Normal. notremovable is matched with string.Equals, which is an exact ordinal
        /// comparison.
        /// </summary>
        public static CacheItemPriority ParsePriority(string value)
        {
            CacheItemPriority a;
            bool b = !StringChecks.p(value, "abovenormal", 213, 182);
            if (!b)
            {
                a = CacheItemPriority.AboveNormal;
            }
            else
            {
                b = !StringChecks.p(value, "belownormal", 562, 593);
                if (!b)
                {
                    a = CacheItemPriority.BelowNormal;
                }
                else
                {
                    b = !StringChecks.p(value, "default", 916, 1015);
                    if (!b)
                    {
                        a = CacheItemPriority.Normal;
                    }
                    else
                    {
                        b = !StringChecks.p(value, "high", 133, 230);
                        if (!b)
                        {
                            a = CacheItemPriority.High;
                        }
                        else
                        {
                            b = !StringChecks.p(value, "low", 955, 984);
                            if (!b)
                            {
                                a = CacheItemPriority.Low;
                            }
                            else
                            {
                                b = !StringChecks.p(value, "normal", 1005, 910);
                                if (!b)
                                {
                                    a = CacheItemPriority.Normal;
                                }
                                else
                                {
                                    b = !value.Equals("notremovable");
                                    if (!b)
                                    {
                                        a = CacheItemPriority.NotRemovable;
                                    }
                                    else
                                    {
                                        a = CacheItemPriority.Normal;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return a;
        }
        /// <summary>
        /// Handles a conditional GET. It returns false after setting 304 Not Modified when the
        /// client's copy is current. It returns true otherwise, including when there is no
        /// HttpContext.
        /// </summary>
        private bool IsModified(QuerySession session, string file, long lastModified, long maxAge, long now)
        {
            bool a = true;
            string b;
            DateTime o, w;
            string x;
            long aa, ab;
            string[] ad;
            string ae;
            bool ah = MelmeTro.BeldeVio.Test.GetHttpContext(226, 208) == null;
            if (!ah)
            {
                b = WebUtils.ComputeEtag(session, file);
                // Last-Modified and Etag are added to the response before the request headers are
                // examined.
                System.DateTime aj = new DateTime(ll.r(lastModified));
                o = PackageReader.ToUtcTime(ref aj, 595, 571);
                DefaultHandler.K(WebRequestContext.ResponseOf(MelmeTro.BeldeVio.Test.GetHttpContext(493, 479), 313, 265), "Last-Modified", ExtendedChoice.FormatDate(ref o, "R", 602, 556), 40, 105);
                DefaultHandler.K(WebRequestContext.ResponseOf(MelmeTro.BeldeVio.Test.GetHttpContext(939, 921), 414, 430), "Etag", b, 954, 1019);
                w = new DateTime(0L);
                x = MelmeTro.FeedOps.Filter.GetValue(SocketForwarder.SelectRequestValues(MelmeTro.BeldeVio.VerifyScript.GetHttpRequest(MelmeTro.BeldeVio.Test.GetHttpContext(560, 514), 809, 776), 299, 287), "If-Modified-Since", 640, 699);
                ah = x == null;
                if (!ah)
                {
                    try
                    {
                        w = ValueHelpers.ParseExactDate(x, "R", null, 805, 798);
                    }
                    catch
                    {
                        // An If-Modified-Since value that cannot be parsed returns true
                        // immediately, skipping the If-None-Match check.
                        return a;
                    }
                }
                // Both times are cut to whole seconds, because the "R" (RFC 1123) format has no
                // fractions. For example, a file time of 10:00:00.700 and a header of 10:00:00
                // give equal seconds and a 304. A missing header leaves w at tick 0, which
                // compares as older.
                aa = o.Ticks / 10000000L;
                ab = w.Ticks / 10000000L;
                ah = ab < aa;
                if (!ah)
                {
                    TryElement.SetStatusCode(WebRequestContext.ResponseOf(MelmeTro.BeldeVio.Test.GetHttpContext(724, 742), 372, 324), 304, 393, 428);
                    PatternFilter.SetStatusDescription(WebRequestContext.ResponseOf(MelmeTro.BeldeVio.Test.GetHttpContext(74, 120), 759, 711), "Not Modified", 399, 440);
                    a = false;
                }
                // Each If-None-Match value is compared whole against the computed Etag, and any
                // exact match also gives 304, even when the date check did not.
                ad = MelmeTro.BeldeVio.Test.GetHttpContext(580, 630).Request.Headers.GetValues("If-None-Match");
                ah = ad == null;
                if (!ah)
                {
                    string[] al = ad;
                    int am = 0;
                    while (true)
                    {
                        ah = am < al.Length;
                        if (!ah)
                        {
                            break;
                        }
                        ae = al[am];
                        ah = !(b == ae);
                        if (!ah)
                        {
                            System.Web.HttpContext.Current.Response.StatusCode = 304;
                            System.Web.HttpContext.Current.Response.StatusDescription = "Not Modified";
                            a = false;
                        }
                        am++;
                    }
                }
            }
            return a;
        }
        public string GetProcessName()
        {
            string a = "";
            return a;
        }
        public bool IsComplete()
        {
            bool a = completed;
            return a;
        }
    }
}
