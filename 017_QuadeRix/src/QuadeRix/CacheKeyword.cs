/*
 * Caches the output of the enclosing script, either in a file (as an RSS feed or an SQLite table)
 * or in the ASP.NET memory cache under a computed key. The XPathNode constructor validates the
 * rsb:cache attributes, and the nine-argument constructor rebuilds the same settings from values
 * that BuildCacheKey hands to a CodeWriter. WriteTo checks whether the cached copy is fresh, then
 * either replays it and sets cached, or wraps the output stream in a CacheTeeStream so raw bytes
 * are copied while they are written. cacheKey and cacheFile are only set in WriteTo, so
 * StoreResult (for item lists) and CloseCacheWriter (for the tee'd copy) depend on WriteTo having
 * run first.
 */
namespace QuadeRix
{
    using System;
    using MelmeTro;

    using System.Web;
    using System.Web.Caching;

    internal sealed class CacheKeyword : ISyntaxVisitor
    {
        /// <summary>
        /// Values of format: FormatSqlite stores item lists through CacheSerializer using
        /// tableName, while FormatRss writes them with FeedCacheWriter and reads them back with
        /// FeedParser.
        /// </summary>
        private const int FormatRss = 0;
        private const int FormatSqlite = 1;

        /// <summary>
        /// Set only when output is being copied to a cache writer; CloseCacheWriter finishes it.
        /// </summary>
        private CacheTeeStream cacheStream;
        /// <summary>
        /// Minutes a cache entry stays valid, with -1 meaning not given; in the memory cache any
        /// value of zero or below stores the entry with no expiry time.
        /// </summary>
        internal long DurationMinutes;
        private FormatParser keyParser;
        private FormatParser updateParser;
        private string cacheKey;
        /// <summary>
        /// True when results arrive as item objects; WriteTo clears it for .rst and .aspx scripts
        /// that have an output stream, and from then on raw bytes are cached instead of items.
        /// </summary>
        public bool IsActive;
        private int format;
        private string scriptPath;

        /// <summary>
        /// Lower-case priority name, "default" when not given; ParsePriority maps it for the memory
        /// cache.
        /// </summary>
        private string priority;
        private FormatParser fileParser;
        private FormatParser dependencyParser;
        /// <summary>
        /// Full path resolved in WriteTo; a non-null value makes StoreResult write to a file rather
        /// than to the memory cache.
        /// </summary>
        private string cacheFile;
        private string tableName;
        /// <summary>
        /// Set when content was served from the cache or a 304 was sent, so StoreResult does not
        /// store the result again.
        /// </summary>
        private bool cached;
        private XPathNode node;

        public CacheKeyword(XPathNode a)
        {
            cacheStream = null;
            priority = "default";
            DurationMinutes = -1L;
            fileParser = null;
            dependencyParser = null;
            keyParser = null;
            updateParser = null;
            cacheFile = null;
            tableName = null;
            cacheKey = null;
            IsActive = true;
            cached = false;
            format = FormatRss;
            scriptPath = null;

            node = a;
            scriptPath = node.scope.jjo;
            KeywordParser.CreateKeyword(node.GetParent());

            // The parent must be an rsb:script element; any other parent is rejected before the
            // attributes are read.
            if (!(node.GetParent().GetQualifiedName() == "script"))
            {
                throw new RsbScriptException("rsb:cache", "Only results of a script can be cached, rsb:cache cannot be a child of " + node.GetParent().GetName() + ".", node);
            }

            ListCursor cursor = (ListCursor)node.Namespaces.GetIterator();

            while (cursor.HasNext())
            {
                ServerEntry attribute = (ServerEntry)cursor.Next();
                string attrName = attribute.GetKey() as string;
                string attrValue = attribute.GetExtra() as string;

                if (attrName == "duration")
                {
                    try
                    {
                        // A value that is not a whole number makes the parse throw, which is
                        // reported as a duration error.
                        DurationMinutes = NumberParser.ParseIntValue<string>(attrValue, 0, 0);
                    }
                    catch (Exception)
                    {
                        throw new RsbScriptException("rsb:cache", "Duration is specifed as number of minutes a feed may be cached before it is refreshed, '" + attrValue + "' does not represent minutes.", node);
                    }
                }
                else if (attrName == "file")
                {
                    fileParser = new FormatParser(attrValue, node);
                }
                else if (attrName == "key")
                {
                    keyParser = new FormatParser(attrValue, node);
                }
                else if (attrName == "update")
                {
                    updateParser = new FormatParser(attrValue, node);
                }
                else if (attrName == "priority")
                {
                    // Lowered so matching ignores case; ParsePriority compares against these
                    // lower-case forms.
                    attrValue = attrValue.ToLower();

                    bool valid = attrValue == "low" || attrValue == "belownormal" || attrValue == "normal" || attrValue == "abovenormal" || attrValue == "high" || attrValue == "notremoveable" || attrValue == "notremovable";

                    if (!valid)
                    {
                        throw new RsbScriptException("rsb:cache", "Cache priority must be one of the following: Low, BelowNormal, Normal, AboveNormal, High, NotRemovable.", node);
                    }

                    priority = attrValue;
                }
                else if (attrName == "dependency")
                {
                    dependencyParser = new FormatParser(attrValue, node);
                }
                else if (attrName == "format")
                {
                    attrValue = attrValue.ToLower();

                    if (attrValue == "rss")
                    {
                        format = FormatRss;
                    }
                    else if (attrValue == "sqlite")
                    {
                        format = FormatSqlite;
                    }
                    else
                    {
                        throw new RsbScriptException("rsb:cache", "Format must be one of the following: Rss, Sqlite.", node);
                    }
                }
                else if (attrName == "table")
                {
                    tableName = attrValue;
                }
                else
                {
                    // Any attribute outside the eight names above stops construction.
                    throw new RsbScriptException("rsb:cache", "Unknown attribute " + attrName + ".", node);
                }
            }

            // Throws only when a file is given while neither duration nor dependency is; a key
            // alone needs neither.
            if (!(DurationMinutes != -1L || dependencyParser != null || fileParser == null))
            {
                throw new RsbScriptException("rsb:cache", "The 'duration' (in minutes) or dependency must be specified to use the file cache.", node);
            }

            // At least one storage target is required.
            if (!(fileParser != null || keyParser != null))
            {
                throw new RsbScriptException("rsb:cache", "Either a file or a key must be specified to cache contents.", node);
            }
        }

        public void StoreResult(ScriptContext a, UntypedList b)
        {
            // Nothing is stored when the result was itself read from the cache, or when WriteTo
            // never chose a target.
            bool skip = cached || cacheFile == null && cacheKey == null;

            if (!skip)
            {
                try
                {
                    // WriteTo sets only one of cacheFile and cacheKey, so this branch follows the
                    // target chosen there.
                    if (cacheFile != null)
                    {
                        if (format == FormatSqlite)
                        {
                            CacheSerializer.SaveCache(a, b, cacheFile, tableName);
                        }
                        else
                        {
                            FeedCacheWriter.WriteFeedCache(a, b, cacheFile);
                        }
                    }
                    else
                    {
                        object dependency = null;

                        if (dependencyParser != null)
                        {
                            string dependencyList = dependencyParser.EvaluateRequired(a) as string;

                            dependency = CacheWriteStream.CreateDependency(dependencyList, a);
                        }

                        // A positive duration gives an absolute expiry, e.g. 15 gives now plus 15
                        // minutes, and this overload passes no priority; otherwise the entry has
                        // no time limit and is removed only through the dependency or the cache's
                        // own eviction, weighted by the parsed priority.
                        if (DurationMinutes > 0L)
                        {
                            HttpContext.Current.Cache.Insert(cacheKey, b, dependency as CacheDependency, DateTime.Now.Add(new TimeSpan(0, (int)DurationMinutes, 0)), Cache.NoSlidingExpiration);
                        }
                        else
                        {
                            HttpContext.Current.Cache.Insert(cacheKey, b, dependency as CacheDependency, Cache.NoAbsoluteExpiration, Cache.NoSlidingExpiration, ParsePriority(priority), null);
                        }
                    }
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Memory-cache counterpart of the file checks in WriteTo: a hit with IsActive replays the
        /// stored item list, a hit without it writes the stored bytes, and a miss without it starts
        /// copying output. A miss with IsActive does nothing here, and StoreResult stores the items
        /// later.
        /// </summary>
        private void ReadFromMemoryCache(ScriptContext a)
        {
            // There is no memory cache outside a request; returning leaves cached false, so the
            // script runs as usual.
            if (HttpContext.Current == null)
            {
                return;
            }

            object val = HttpContext.Current.Cache.Get(cacheKey);

            if (val != null)
            {
                if (IsActive)
                {
                    try
                    {
                        UntypedList items = (UntypedList)val;

                        // An empty stored list counts as a miss, so cached stays false and
                        // StoreResult stores the new result.
                        if (items.CountItems() > 0)
                        {
                            // The first stored item fills the top item; each later one is copied
                            // into the extra item, cleared with "*" first so attributes from the
                            // previous item do not carry over, and then reported.
                            a.PeekTopItem().CopyFrom((ChannelInfo)items.GetAt(0), false);

                            for (int index = 1; index < items.CountItems(); ++index)
                            {
                                a.PeekExtraItem().RemoveAttribute("*");
                                a.PeekExtraItem().CopyFrom((ChannelInfo)items.GetAt(index), false);
                                a.NotifyService(a.PeekExtraItem());
                            }

                            cached = true;
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
                else
                {
                    try
                    {
                        // For non-item output the cached value is the byte array captured earlier
                        // through the tee.
                        a.GetConfigField().WriteBuffer((byte[])val);
                        cached = true;
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            else if (!IsActive)
            {
                try
                {
                    string dependency = null;

                    if (dependencyParser != null)
                    {
                        dependency = dependencyParser.EvaluateRequired(a) as string;
                    }

                    // The writer gets the same key, the duration (still -1 when not given), the
                    // priority and the evaluated dependency list.
                    CacheWriteStream writer = new CacheWriteStream(cacheKey, (int)DurationMinutes, priority, dependency);
                    CacheTeeStream tee = new CacheTeeStream(a.GetConfigField(), writer, a);

                    cacheStream = tee;
                    a.SetConfigField(tee);
                }
                catch (Exception ex)
                {
                    a.request.Write("Could not open the cache file " + cacheFile + ".", ex);
                }
            }
        }

        /// <summary>
        /// Entry point at run time: sets IsActive from the script type, then takes the key path
        /// (memory cache) or the file path, where freshness is decided from file times.
        /// </summary>
        public void WriteTo(ScriptContext a)
        {
            string fileName = null;

            // E.g. a script "report.aspx" with an output stream clears IsActive; a null script
            // path or a missing output stream keeps it true.
            bool keepActive = scriptPath == null || !scriptPath.EndsWith(".rst") && !scriptPath.EndsWith(".aspx") || a.GetConfigField() == null;
            if (!keepActive)
            {
                IsActive = false;
            }

            if (keyParser != null)
            {
                // The key is the server base URL, "_" and the evaluated key; e.g. key "news" gives
                // that URL followed by "_news".
                cacheKey = RsbUtilities.GetServerBaseUrl() + "_" + (keyParser.EvaluateRequired(a) as string);
                ReadFromMemoryCache(a);
            }
            else
            {
                bool forceUpdate = false;

                // update="true", in any case, skips reading the cache file time, so hasCacheFile
                // stays false and the content is rebuilt.
                if (updateParser != null)
                {
                    string update = updateParser.EvaluateRequired(a) as string;

                    if (TextCodec.EqualsIgnoreCase(update, "true"))
                    {
                        forceUpdate = true;
                    }
                }

                fileName = fileParser.EvaluateRequired(a) as string;
                cacheFile = RsbUtilities.ResolveFullPath(a, fileName) as string;

                MelmeTro.RSBFileService fileService = (MelmeTro.RSBFileService)a.CreateService("file.service");
                long latestTime = 0L;
                long limitTime = 0L;
                bool hasCacheFile = false;
                long cacheModified = 0L;
                long dependencyModified = 0L;

                if (!forceUpdate)
                {
                    // A missing or unreadable cache file leaves hasCacheFile false, which counts
                    // as stale.
                    try
                    {
                        cacheModified = fileService.GetLastModified(cacheFile);
                        hasCacheFile = true;
                    }
                    catch (Exception)
                    {
                    }
                }

                // With dependencies the cache is fresh while the newest dependency time is below
                // the cache file time; duration is not used then.
                if (hasCacheFile && dependencyParser != null)
                {
                    string dependencies = dependencyParser.EvaluateRequired(a) as string;

                    if (dependencies == "")
                    {
                        throw new MelmeTro.RSBException("rsb:cache", "The dependency list should not be empty.");
                    }

                    dependencyModified = GetDependencyLastModified(dependencies, fileService);

                    latestTime = dependencyModified;
                    limitTime = cacheModified;
                }
                else
                {
                    // Without dependencies the limit is the cache time plus the duration in
                    // milliseconds, e.g. 10 minutes adds 600000, compared with the value from
                    // ArrayUtil.A().
                    latestTime = ArrayUtil.A();
                    limitTime = cacheModified + DurationMinutes * 60L * 1000L;
                }

                FileInfoWrapper script = new FileInfoWrapper(scriptPath);

                // The script file must also be older than the cache file, so editing the script
                // makes the cache stale.
                if (hasCacheFile && latestTime < limitTime && script.GetLastModified() < cacheModified)
                {
                    if (SendCacheHeaders(a, fileName, cacheModified))
                    {
                        if (IsActive)
                        {
                            if (format == FormatSqlite)
                            {
                                LoadSqliteCache(a);
                            }
                            else
                            {
                                ParseCachedFeed(a, fileService);
                            }
                        }
                        else
                        {
                            CopyCachedFile(a, fileService);
                        }
                    }
                    else
                    {
                        // SendCacheHeaders returned false, so a 304 was set; marking cached stops
                        // StoreResult, and nothing is replayed.
                        cached = true;
                    }
                }
                else if (!IsActive)
                {
                    try
                    {
                        CacheWriteStream writer = new CacheWriteStream(cacheFile, a);
                        CacheTeeStream tee = new CacheTeeStream(a.GetConfigField(), writer, a);

                        cacheStream = tee;
                        a.SetConfigField(tee);
                    }
                    catch (Exception ex)
                    {
                        a.request.Write("Could not open the cache file " + cacheFile + ".", ex);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the larger of c and the modification time of path a; directories are scanned
        /// only when d is true, and then only one level, since the call for each child passes false
        /// and a nested directory leaves the time unchanged. Any other file type returns c.
        /// </summary>
        private long GetLatestModified(string a, IFileService b, long c, bool d)
        {
            long latest = c;
            string fileType = b.GetFileType(a, "") as string;

            if (fileType == "file")
            {
                long modified = b.GetLastModified(a);

                if (modified > latest)
                {
                    latest = modified;
                }
            }
            else if (fileType == "dir" && d)
            {
                RequestInfo[] children = b.ListFiles(a, "*", "") as RequestInfo[];

                if (children != null)
                {
                    for (int childIdx = 0; childIdx < children.Length; ++childIdx)
                    {
                        RequestInfo childDir = children[childIdx];
                        long modified = GetLatestModified(childDir.Username, b, latest, false);

                        if (modified > latest)
                        {
                            latest = modified;
                        }
                    }
                }
            }

            return latest;
        }

        /// <summary>
        /// Splits the comma-separated list and returns the newest modification time across its
        /// entries, or 0 when it has none; the first entry that fails aborts with an RSBException
        /// naming it.
        /// </summary>
        private long GetDependencyLastModified(string a, MelmeTro.RSBFileService b)
        {
            long latest = 0L;
            UntypedList dependencies = RsbUtilities.SplitTokens(a, ",") as UntypedList;

            for (int child = 0; child < dependencies.CountItems(); ++child)
            {
                string dirOrFile = (string)dependencies.GetAt(child);

                try
                {
                    long dirOrFileLastModified = 0L;

                    // When the service also implements IFileService, directories are expanded one
                    // level; otherwise each entry's own time is used.
                    if ((object)b is IFileService)
                    {
                        dirOrFileLastModified = GetLatestModified(dirOrFile, (IFileService)(object)b, latest, true);
                    }
                    else
                    {
                        dirOrFileLastModified = b.GetLastModified(dirOrFile);
                    }

                    if (dirOrFileLastModified > latest)
                    {
                        latest = dirOrFileLastModified;
                    }
                }
                catch (Exception ex)
                {
                    throw new MelmeTro.RSBException("rsb:cache", "Could not check the last modified time for the dependency: " + dirOrFile + ". The error was " + ProtocolException.GetMessage(ex));
                }
            }

            return latest;
        }

        private void LoadSqliteCache(ScriptContext a)
        {
            try
            {
                CacheSerializer.LoadCache(a, cacheFile, tableName);
                // Any failure leaves cached false, so the script runs normally and its result is
                // stored again.
                cached = true;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Streams the cache file to the output in 2048-byte chunks until ReadBuffer returns -1;
        /// cached is set only after the whole file has been copied.
        /// </summary>
        private void CopyCachedFile(ScriptContext a, MelmeTro.RSBFileService b)
        {
            InputStream stream = null;

            try
            {
                byte[] buffer = new byte[2048];
                int read;

                stream = (InputStream)b.Open(cacheFile, "r", false);

                while ((read = stream.ReadBuffer(buffer)) != -1)
                {
                    a.GetConfigField().WriteFrom(buffer, 0, read);
                }

                cached = true;
            }
            catch (Exception)
            {
            }
            finally
            {
                if (stream != null)
                {
                    try
                    {
                        // Runs in finally whether or not the copy succeeded; errors here are
                        // ignored.
                        stream.Commit();
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Gathers the whole cache file, decodes it once, and hands the text to FeedParser in a
        /// single ProcessText call; cached is set only if that completes.
        /// </summary>
        private void ParseCachedFeed(ScriptContext a, MelmeTro.RSBFileService b)
        {
            InputStream stream = null;
            FeedParser parser = new FeedParser(a);

            try
            {
                byte[] buffer = new byte[2048];
                int read;

                stream = (InputStream)b.Open(cacheFile, "r", false);

                System.IO.MemoryStream content = new System.IO.MemoryStream();
                while ((read = stream.ReadBuffer(buffer)) != -1)
                {
                    content.Write(buffer, 0, read);
                }
                byte[] allBytes = content.ToArray();
                parser.ProcessText(DataCodec.DecodeDefaultRange(allBytes, 0, allBytes.Length));

                cached = true;
            }
            catch (Exception)
            {
            }
            finally
            {
                if (stream != null)
                {
                    try
                    {
                        stream.Commit();
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Maps a lower-case priority name to CacheItemPriority; "default" and any unmatched string
        /// give Normal.
        /// </summary>
        public static System.Web.Caching.CacheItemPriority ParsePriority(string a)
        {
            if (a == "abovenormal")
            {
                return System.Web.Caching.CacheItemPriority.AboveNormal;
            }
            if (a == "belownormal")
            {
                return System.Web.Caching.CacheItemPriority.BelowNormal;
            }
            if (a == "default")
            {
                return System.Web.Caching.CacheItemPriority.Normal;
            }
            if (a == "high")
            {
                return System.Web.Caching.CacheItemPriority.High;
            }
            if (a == "low")
            {
                return System.Web.Caching.CacheItemPriority.Low;
            }
            if (a == "normal")
            {
                return System.Web.Caching.CacheItemPriority.Normal;
            }
            if (a.Equals("notremovable"))
            {
                return System.Web.Caching.CacheItemPriority.NotRemovable;
            }

            return System.Web.Caching.CacheItemPriority.Normal;
        }

        /// <summary>
        /// Adds Last-Modified and Etag headers and returns false when the request's conditional
        /// headers allow a 304, in which case the status is already set; without an HttpContext it
        /// returns true and adds nothing.
        /// </summary>
        private bool SendCacheHeaders(ScriptContext a, string b, long c)
        {
            bool sendContent = true;

            if (HttpContext.Current != null)
            {
                // Built from the file name and the cache time, so the Etag changes whenever the
                // cache file is rewritten.
                string etag = RsbUtilities.ComputeEtag(a, b, "" + c) as string;
                DateTime modified = new DateTime(UnixTime.FromUnixMillis(c));
                DateTime lastModified = modified.ToUniversalTime();
                // Tick 0 stays in place when no header is sent, so the seconds comparison below
                // cannot give a 304.
                DateTime ifModifiedSince = new DateTime(0L);

                HttpContext.Current.Response.AddHeader("Last-Modified", lastModified.ToString("R"));
                HttpContext.Current.Response.AddHeader("Etag", etag);

                string header = HttpContext.Current.Request.Headers["If-Modified-Since"];

                if (header != null)
                {
                    try
                    {
                        ifModifiedSince = DateTime.ParseExact(header, "R", null);
                    }
                    catch
                    {
                        // An unparseable date sends the content; Last-Modified and Etag have
                        // already been added.
                        return sendContent;
                    }
                }

                // Compared in whole seconds because an HTTP date has no fractions, e.g. a cache
                // time of 10:00:05.800 and a header of 10:00:05 truncate to the same second and
                // give a 304.
                long lastSeconds = lastModified.Ticks / 10000000L;
                long sinceSeconds = ifModifiedSince.Ticks / 10000000L;

                if (sinceSeconds >= lastSeconds)
                {
                    HttpContext.Current.Response.StatusCode = 304;
                    HttpContext.Current.Response.StatusDescription = "Not Modified";
                    sendContent = false;
                }

                // Any matching If-None-Match value also gives a 304, even when the date check kept
                // the content.
                string[] etags = HttpContext.Current.Request.Headers.GetValues("If-None-Match");

                if (etags != null)
                {
                    foreach (string match in etags)
                    {
                        if (etag == match)
                        {
                            HttpContext.Current.Response.StatusCode = 304;
                            HttpContext.Current.Response.StatusDescription = "Not Modified";
                            sendContent = false;
                        }
                    }
                }
            }

            return sendContent;
        }

        public bool IsCached()
        {
            return cached;
        }

        /// <summary>
        /// Completes the copied cache only when a tee exists and b is null, so output of a run that
        /// ended with an exception is not committed; errors while closing are reported through
        /// request.Write.
        /// </summary>
        public void CloseCacheWriter(ScriptContext a, System.Exception b)
        {
            try
            {
                if (cacheStream != null && b == null)
                {
                    cacheStream.CloseCache();
                }
            }
            catch (Exception ex)
            {
                a.request.Write("Could not write to the cache.", ex);
            }
        }

        /// <summary>
        /// Rebuilds the settings from plain values without a node and without the attribute checks;
        /// parameters come in the order that BuildCacheKey puts into its argument array.
        /// </summary>
        public CacheKeyword(int a, string b, string c, string d, string e, int f, string g, string h, string i)
        {
            cacheStream = null;
            priority = "default";
            DurationMinutes = -1L;
            fileParser = null;
            dependencyParser = null;
            keyParser = null;
            updateParser = null;
            cacheFile = null;
            tableName = null;
            cacheKey = null;
            IsActive = true;
            cached = false;
            format = FormatRss;
            scriptPath = null;
            DurationMinutes = a;

            if (b != null)
            {
                fileParser = new FormatParser(b, (XPathNode)null);
            }

            if (c != null)
            {
                keyParser = new FormatParser(c, (XPathNode)null);
            }

            priority = d;

            if (e != null)
            {
                dependencyParser = new FormatParser(e, (XPathNode)null);
            }

            format = f;
            tableName = g;
            scriptPath = i;

            if (h != null)
            {
                updateParser = new FormatParser(h, (XPathNode)null);
            }
        }

        /// <summary>
        /// Writes a reference to the node when one exists, then passes the nine settings to the
        /// CodeWriter in the second constructor's parameter order and ends the statement.
        /// </summary>
        public string BuildCacheKey(CodeWriter a)
        {
            if (node != null)
            {
                a.WriteFieldReference(node).NewLine();
            }

            object[] args = new object[9];

            args[0] = DurationMinutes;
            args[1] = fileParser;
            args[2] = keyParser;
            args[3] = priority;
            args[4] = dependencyParser;
            args[5] = format;
            args[6] = tableName;
            args[7] = updateParser;
            // A literal expression string takes the place of the script path.
            args[8] = "getFileBeingParsed()";

            string result = a.b("RSBCacheKeyWord", args) as string;

            a.EndStatement();

            return result;
        }

        /// <summary>
        /// Always throws; this keyword is only compiled through the root keyword.
        /// </summary>
        public void Compile(CodeWriter a)
        {
            throw new MelmeTro.RSBException("rsb:compile", "RSBCacheKeyWord only should be compiled via RSBRootKeyWord.");
        }

        public string GetScriptPath()
        {
            return scriptPath;
        }

        public void SetScriptPath(string a)
        {
            scriptPath = a;
        }
        internal static void ApplyOptions<T0>(T0 extensions, int options, int key, int seed) where T0 : nsoftware.Sys.Internal.Public.StructBase { ((nsoftware.Sys.Internal.Public.RASDIALEXTENSIONS)(object)extensions).dwfOptions = options; }
    }
}
