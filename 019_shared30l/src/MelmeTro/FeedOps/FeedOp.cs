/*
 * Runs the SQL feed operation: each requested feed is fetched through the script context, its
 * items are loaded into an in-memory database table, and the "sql" input is run against those
 * tables, with each result row pushed as an output item. FeedOp holds the shared input
 * descriptions and the helpers that apply per-feed credentials, swap proxy settings around a fetch
 * and clone a context for worker threads. AsyncState carries one fetch. Sql.GetStates builds one
 * state per feed, names its table, and invokes the states inline or on the thread pool;
 * GetDatabase then turns the fetched items into tables before Exec runs the query.
 */
using System;
using System.Net.Sockets;
using System.Text;
using System.Threading;

using MelmeTro;

using shared30l;

namespace MelmeTro.FeedOps
{
    public class FeedOp
    {
        /// <summary>
        /// The input description fragments below are concatenated into the XML that operations
        /// return from Info; nothing in this file parses them.
        /// </summary>
        public static string NO_LOCAL = "<input name='nolocal' desc='Prevent access to local feeds, operations, and files.' def='false' values='true, false'/>";

        public static string HTTP_INFO = "<input name=user desc='The user requesting authentication.'/>"
                                       + "<input name=password desc='The password to use for authentication.'/>"
                                       + "<input name=auth desc='The authentication scheme to use.' values='BASIC,DIGEST,NTLM'/>"
                                       + "<input name=http_headers desc='Other headers to be used with an HTTP request. Separate multiple headers with CRLF.'/>";

        public static string PROXY_INFO = "<input name=proxy_user desc='The proxy user requesting authentication.'/>"
                                        + "<input name=proxy_password desc='The proxy password to use for authentication.'/>"
                                        + "<input name=proxy_server desc='The proxy server to use.'/>"
                                        + "<input name=proxy_port desc='The proxy port to use.'/>"
                                        + "<input name=proxy_auto desc='If the proxy settings should automatically be detected from the system.' values='TRUE,FALSE'/>"
                                        + "<input name=proxy_authscheme desc='The authscheme to be used to authenticate with the proxy.' values='BASIC,DIGEST,NTLM'/>"
                                        + "<input name=proxy_ssl desc='If SSL should be used while connecting to the proxy.' values='AUTO,ALWAYS,NEVER,TUNNEL'/>"
                                        + "<input name=proxy_type desc='The type of firewall or proxy.' values='HTTP,TUNNEL,SOCKS4,SOCKS5' defaul='HTTP'/>";

        /// <summary>
        /// These are the HTTP_INFO inputs with a trailing '#', pairing them with feed#;
        /// ProcessFeedAuthParamInput and GetStates read them with the same index as the feed.
        /// </summary>
        public static string HTTP_INFO_LIST = "<input name=user# desc='The user requesting authentication.'/>"
                                        + "<input name=password# desc='The password to use for authentication.'/>"
                                        + "<input name=auth# desc='The authentication scheme to use.' values='BASIC,DIGEST,NTLM'/>"
                                        + "<input name=http_headers# desc='Other headers to be used with an HTTP request. Separate multiple headers with CRLF.'/>";

        public static string PARALLEL_SWITCH = "<input name=parallel desc='If true, fetch feeds in parallel using multiple threads' values='true,false' default='false' req='false'/>";

        /// <summary>
        /// Context of the current call; Sql.Exec sets it before any helper that reads inputs
        /// through it.
        /// </summary>
        public RSBContext ctx = null;

        public static void CheckLocalAccess(string[] feeds)
        {
            for (int i = 0; i < feeds.Length; i++)
            {
                string feed = feeds[i];

                if (!feed.StartsWith("http://") && !feed.StartsWith("https://"))
                {
                    throw new RSBException("feed:access_to_local_feed_denied", "Access to operations is restricted. Only remote feeds over HTTP/S may be accessed.");
                }
            }
        }

        /// <summary>
        /// Registers one credential object on the session for each feed index i. It is built from
        /// the i-th user, password, auth and http_headers inputs together with the i-th feed URL,
        /// so each feed can carry its own authentication.
        /// </summary>
        public static void ProcessFeedAuthParamInput(RSBContext ctx)
        {
            QuerySession rsb = ((RssScriptContext)ctx).GetContext();

            for (int i = 0; i < ctx.GetInputCount("feed"); i++)
            {
                string user = ctx.GetInput("user", i);
                string pwd = ctx.GetInput("password", i);
                string auth = ctx.GetInput("auth", i);
                string headers = ctx.GetInput("http_headers", i);
                NativeInteropHelpers cred = new NativeInteropHelpers();
                cred.Password = user;
                cred.StoreLocation = pwd;
                cred.SubjectName = ctx.GetInput("feed", i);
                cred.StoreName = headers;

                // The scheme is matched on the end of the lowercased value, so "BASIC" maps to
                // Handle 0, "Digest" to 1 and "NTLM" to 4; a null or unrecognised value leaves
                // Handle as the constructor set it.
                if (auth != null)
                {
                    if (auth.ToLower().EndsWith("basic")) cred.Handle = 0;
                    else if (auth.ToLower().EndsWith("digest")) cred.Handle = 1;
                    else if (auth.ToLower().EndsWith("ntlm")) cred.Handle = 4;
                }

                rsb.AddRegistration(cred);
            }
        }

        /// <summary>
        /// Applies the proxy_* inputs to the session's settings for one fetch and returns the
        /// values they replaced. When no proxy_server input is given it returns null and leaves the
        /// settings untouched. Callers pass the result to RestoreProxySettings once the fetch ends.
        /// </summary>
        public static HttpProxySettings ProcessProxyParamInput(RSBContext ctx)
        {
            QuerySession rsb = ((RssScriptContext)ctx).GetContext();

            HttpProxySettings oldSettings = new HttpProxySettings();

            if (ctx.GetInput("proxy_server") != null)
            {
                FeedEntry settings = rsb.GetSettings();
                oldSettings.server = settings.Published;
                oldSettings.user = settings.Contributor;
                oldSettings.password = settings.Generator;
                oldSettings.port = settings.Rights;
                oldSettings.type = settings.Updated;
                oldSettings.auto = settings.Icon;
                oldSettings.auth = settings.Logo;
                oldSettings.ssl = settings.Subtitle;

                // Once proxy_server is present, every field is overwritten with whatever GetInput
                // returns for its input, including inputs that were not supplied.
                settings.Published = ctx.GetInput("proxy_server");
                settings.Contributor = ctx.GetInput("proxy_user");
                settings.Generator = ctx.GetInput("proxy_password");
                settings.Rights = ctx.GetInput("proxy_port");
                settings.Updated = ctx.GetInput("proxy_type");
                settings.Icon = ctx.GetInput("proxy_auto");
                settings.Logo = ctx.GetInput("proxy_authscheme");
                settings.Subtitle = ctx.GetInput("proxy_ssl");

                return oldSettings;
            }

            return null;
        }

        /// <summary>
        /// Writes back the fields saved by ProcessProxyParamInput; a null snapshot means nothing
        /// was changed, so it returns immediately.
        /// </summary>
        public static void RestoreProxySettings(RSBContext ctx, HttpProxySettings oldSettings)
        {
            if (oldSettings == null) return;

            QuerySession rsb = ((RssScriptContext)ctx).GetContext();
            FeedEntry settings = rsb.GetSettings();
            settings.Published = oldSettings.server;
            settings.Contributor = oldSettings.user;
            settings.Generator = oldSettings.password;
            settings.Rights = oldSettings.port;
            settings.Icon = oldSettings.auto;
            settings.Logo = oldSettings.auth;
            settings.Subtitle = oldSettings.ssl;
            settings.Updated = oldSettings.type;
        }

        /// <summary>
        /// Queues the state on the thread pool; completion is signalled only through its DoneEvent,
        /// which WaitForAll waits on.
        /// </summary>
        internal static void StartAsync( AsyncState state )
        {            
            ThreadPool.QueueUserWorkItem(RunAsyncState, state);
        }

        /// <summary>
        /// Thread-pool body. It replaces ContextUsed with a context over a child session from
        /// CloneContext before invoking the state, and stores any exception in LastException so it
        /// does not escape the pool thread. DoneEvent is always set, even after a failure, so
        /// waiters are released.
        /// </summary>
        internal static void RunAsyncState(Object stateInfo)
        {
            AsyncState state = (AsyncState)stateInfo;

            try
            {
                state.ContextUsed = CloneContext(state.OriginalContext, state);
                state.Invoke();
            }
            catch (Exception ex) 
            { 
                state.LastException = ex; 
            }
            finally 
            { 
                state.DoneEvent.Set(); 
            }

        }

        /// <summary>
        /// Blocks until the DoneEvent of every state is set. The array may hold only states whose
        /// events will be set, either through RunAsyncState or by the caller.
        /// </summary>
        internal static void WaitForAll( AsyncState[] states )
        {
            WaitHandle[] waitOns = new WaitHandle[states.Length];

            for (int i=0; i<waitOns.Length; i++)  waitOns[i] = states[i].DoneEvent;

            WaitHandle.WaitAll(waitOns);
        }

        /// <summary>
        /// Builds a new script context over a child of the given context's session, with the
        /// callback wrapped in an ItemCallbackHandler. Before returning, it copies the session's
        /// current peeked item into the item stored under QuerySession.InputKey.
        /// </summary>
        public static RSBContext CloneContext(RSBContext ctx, RSBCallback callback)
        {
            QuerySession rsb = ((RssScriptContext)ctx).GetContext();

            QuerySession newDB = rsb.CreateChild(new ItemCallbackHandler(callback), null, null);
            ItemAttributes input = rsb.EnsureItem(QuerySession.InputKey);

            input.CopyFrom(rsb.PeekItem(), true);
            
            RSBContext ctxNew = new RssScriptContext(newDB);
            return ctxNew;
        }
    }

    /// <summary>
    /// Operation that fetches the feed# inputs, stores each feed as a table and answers the sql
    /// input against those tables; per-call state is kept in ctx, cacheFileNames and deleteGlobalDB
    /// on the instance.
    /// </summary>
    public class Sql : FeedOp, RSBOperation
    {
        /// <summary>
        /// Result codes compared with Recordset.Step: READ_RECORD means a row is available and
        /// READ_ERROR means the step failed; any other code ends the read loop as finished.
        /// </summary>
        private const int READ_RECORD = 100;
        private const int READ_ERROR = 1;

        /// <summary>
        /// Returns the operation's self-description by concatenating its own inputs with the shared
        /// HTTP, proxy, local-access and parallel fragments.
        /// </summary>
        public string Info()
        {
            string result = string.Concat(new string[] {
                "<rsb:info desc='Gets one or more feeds and allows querying their data using SQL.'>",

                    Core.FEEDNS,

                    "<input name='sql' desc='The SQL query. Use double-quotes, square brackets, or grave accents to quote identifiers that contain special characters. e.g. \"rsb:name\", [rsb:name] or `rsb:name`.' required='true'/>"
                    + "<input name='feed#' desc='The urls of the feeds o which the SQL query should be executed.'/>"
                    + "<input name='feedalias#' desc='The table name to be given to a feed. If none is provided, the operation name or the domain name will be used.'/>"
                    + "<input name='database' desc='The name of the database in which the feeds should be stored. This parameter can be used to keep the feed results around for more than one call.'/>"
                    + "<input name='separator' desc='The separator to be used separate the values of multi-valued attributes.' default=','/>",

                    FeedOp.HTTP_INFO_LIST,
                    FeedOp.PROXY_INFO,
                    FeedOp.NO_LOCAL,
                    FeedOp.PARALLEL_SWITCH,

                    "<output name='*:*' desc='Attributes from the feeds specified.'/>"
                + "</rsb:info>"
            });

            return result;
        }
        #region RSBOperation Members

        /// <summary>
        /// GetStates runs every fetch to completion before it returns, so the feeds are all fetched
        /// before the database is built and the query runs. Each result row becomes one output item
        /// whose attributes are the row's non-null cells.
        /// </summary>
        public void Exec(RSBContext ctx)
        {
            this.ctx = ctx;
            FeedList states = GetStates();

            Recordset.DatabaseHandle db = null;
            Recordset.RecordHandle rs = null;

            try
            {
                db = GetDatabase(states);

                rs = Database.Command(db, ctx.GetInput("sql"));

                int runResult;
                while ((runResult = Recordset.Step(rs)) == READ_RECORD)
                {
                    int cellCount = Recordset.Fields(rs);

                    for (int i = 0; i < cellCount; i++)
                    {
                        string val = Database.Cell(rs, i);

                        // Null cells produce no attribute. Column names pass through
                        // CleanAttributeName, so a column "item title" becomes the attribute
                        // "item_title".
                        if (val != null) ctx.SetOutput(CleanAttributeName(Recordset.Name(rs, i)), val);
                    }

                    ctx.PushItem();
                }

                // READ_ERROR here means the loop stopped on a failed step; the database's error
                // message becomes the exception text.
                if (runResult == READ_ERROR)
                {
                    throw new RSBException("feed:sql", Recordset.ErrorMessage(db));
                }

            }
            catch (RSBException rssEx)
            {
                // Any RSBException, including the one just thrown, is rethrown with the code
                // "feed:sql", keeping its description and original code.
                throw new RSBException("feed:sql", rssEx.Description, rssEx.Code);
            }
            finally
            {
                // Runs on success and failure alike. The in-memory database is deleted only when
                // GetDatabase created an unnamed one, so a named database survives in the session
                // bindings for later calls.
                Database.Close(db, rs);

                if (deleteGlobalDB) Database.DeleteDatabaseMemory(db);
            }
        }

        /// <summary>
        /// Replaces each run of characters other than letters, digits, '-', '_', ':' and '#' with
        /// one underscore. prev starts as '.', so a leading invalid character still yields '_': "
        /// a(b)" becomes "_a_b_". The final Replace turns a literal "x__y" into "x_y".
        /// </summary>
        private static string CleanAttributeName(string name)
        {
            if (name == null || name.Length <= 0) return name;

            StringBuilder sb = new StringBuilder();
            char prev = '.';
            for (int i = 0; i < name.Length; i++)
            {
                char ch = name[i];

                if (char.IsLetterOrDigit(ch) || ch.Equals('-') || ch.Equals('_') || ch.Equals(':') || ch.Equals('#'))
                {
                    prev = ch;
                    sb.Append(ch);
                }
                else if (prev != '_')
                {
                    sb.Append('_');
                    prev = '_';
                }
            }
            return sb.Replace("__", "_").ToString();
        }

        #endregion

        /// <summary>
        /// Opens or creates the database and fills one table per fetched feed. With a database
        /// input, the name is lowercased and the handle is kept in the session's bindings, so a
        /// later call with the same name reuses it. Without one, a fresh in-memory database is
        /// created and marked for deletion after Exec.
        /// </summary>
        private Recordset.DatabaseHandle GetDatabase(FeedList states)
        {
            string dbName = ctx.GetInput("database");
            string separator = ctx.GetInput("separator");

            // A missing or empty separator falls back to ","; it is passed to AddRecord for each
            // item.
            if (separator == null || separator.Length <= 0) separator = ",";

            Recordset.DatabaseHandle db = null;

            if (dbName != null && dbName.Length > 0)
            {
                dbName = dbName.ToLower();

                QuerySession rsb = ((RssScriptContext)ctx).GetContext();
                db = rsb.bindings.ContainsKey(dbName) ? (Recordset.DatabaseHandle)rsb.bindings[dbName] : Database.CreateDatabaseMemory(null);
                rsb.bindings[dbName] = db;
            }
            else
            {
                db = Database.CreateDatabaseMemory(null);
                deleteGlobalDB = true;
            }
            Database.BeginTransaction(db);

            for (int i = 0; i < states.Count; i++)
            {
                CertificateKeyAccess state = (CertificateKeyAccess)states[i];

                string table = state.Title;
                // An existing table with the same name is dropped first, so a reused database
                // holds only the latest fetch of each feed.
                if (Database.CheckTable(db, table))
                {
                    Database.DropTable(db, table);
                }

                // A feed that returned no items leaves no table under its name.
                if (state.Channel.Count <= 0)
                {
                    continue;
                }
                // Columns come from the first item only; every later item is written against these
                // same columns.
                StringList cols = Database.GetColNames(GetRSBItem((RSBItem)state.Channel[0]), false);

                Database.CreateTable(db, cols, table);

                Recordset.RecordHandle rec = null;
                try
                {
                    rec = Database.CreateRecords(db, table, cols);

                    // Each item is bound into the record with the separator, then the handle is
                    // stepped and reset once before the next item is bound.
                    for (int p = 0; p < state.Channel.Count; p++)
                    {
                        Database.AddRecord(rec, GetRSBItem((RSBItem)state.Channel[p]), cols, separator);
                        Recordset.Step(rec);
                        Recordset.Reset(rec);
                    }
                }
                finally
                {
                    // The record handle is closed even when adding a record throws.
                    Database.Close(db, rec);
                }
            }

            return db;
        }

        /// <summary>
        /// Unwraps an item to its attribute set; a null item yields null.
        /// </summary>
        private static ItemAttributes GetRSBItem(RSBItem item)
        {
            return (item == null) ? null : ((RssItemWrapper)item).GetAttrSet();
        }

        /// <summary>
        /// Creates one state per feed input, with its credentials and alias, and checks nolocal
        /// against all feed URLs before any fetch starts. It then runs the fetches: states 1 to n-1
        /// are queued on the thread pool when parallel is true and invoked in turn otherwise, while
        /// state 0 always runs on the calling thread.
        /// </summary>
        private FeedList GetStates()
        {

            bool parallel = Util.ParseBoolean(ctx.GetInput("parallel"));

            int inCount = ctx.GetInputCount("feed");
            FeedList feeds = new FeedList();
            FeedList states = new FeedList();

            for (int i = 0; i < inCount; i++)
            {
                CertificateKeyAccess async = new CertificateKeyAccess();
                async.Feed = ctx.GetInput("feed", i);
                async.ContextUsed = async.OriginalContext = ctx;
                async.UserName = ctx.GetInput("user", i);
                async.Password = ctx.GetInput("password", i);
                async.AuthScheme = ctx.GetInput("auth", i);
                async.Title = ctx.GetInput("feedalias", i);

                // A missing or empty feedalias is replaced by a generated, de-duplicated name from
                // NormalizeTableName.
                if (async.Title == null || async.Title.Length <= 0) NormalizeTableName(async);

                states.Add(async);
                feeds.Add(async.Feed);
            }

            if (feeds.Count > 0 && Util.ParseBoolean(ctx.GetInput("nolocal")))
            {
                FeedOp.CheckLocalAccess((string[])feeds.ToArray(typeof(string)));
            }

            if (states.Count > 0)
            {
                for (int i = 1; i < states.Count; i++)
                {
                    if (parallel)
                    { FeedOp.StartAsync((CertificateKeyAccess)states[i]); }
                    else
                    { ((CertificateKeyAccess)states[i]).Invoke(); }
                }

                CertificateKeyAccess asyncState0 = (CertificateKeyAccess)states[0];

                asyncState0.Invoke();
                // State 0 never goes through RunAsyncState, so its event is set here; without
                // this, WaitForAll would never see it signalled.
                asyncState0.DoneEvent.Set();

                // Only parallel mode leaves fetches outstanding; in sequential mode every Invoke
                // has already returned.
                if (parallel)
                {
                    FeedOp.WaitForAll((CertificateKeyAccess[])states.ToArray(typeof(CertificateKeyAccess)));
                }
            }

            return states;
        }

        private void NormalizeTableName(CertificateKeyAccess state)
        {
            string url = state.Feed;
            if (url == null || url.Equals(""))
            {
                throw new RSBException("rsb:url_check", "The URL was null or empty.");
            }

            int q = url.IndexOf("?");
            int h = url.IndexOf("#");
            // The cut point is '#' only when it comes before '?'; otherwise the position of '?' is
            // used, and -1 means no cut.
            int end = (h != -1 && h < q) ? h : q;
            string table = url.ToLower();

            if (end != -1)
            {
                table = table.Substring(0, end);
            }

            string name = null;

            if (table.StartsWith("http"))
            {
                // The host is read from the original URL, not from the lowercased copy.
                Uri uri = new Uri(url, UriKind.Absolute);

                string[] hostParts = uri.Host.Split(new char[] { '.' });
                if (hostParts.Length <= 0)
                {
                    name = uri.Host;
                }
                else if (hostParts.Length == 1)
                {
                    name = hostParts[0];
                }
                else if (hostParts.Length == 2)
                {
                    name = hostParts[0];
                }
                else
                {
                    name = hostParts[hostParts.Length - 2];
                }
            }
            else if ((table.EndsWith(".rsb") || table.EndsWith(".rst") || table.EndsWith(".rsd") || table.EndsWith(".torratia")))
            {
                // For a path such as "ops\news.rsd", the name is the part after the last '/' or
                // '\' minus its last four characters, giving "news".
                int si = Math.Max(table.LastIndexOf('\\'), table.LastIndexOf('/')) + 1;
                name = table.Substring(si, table.Length - 4 - si);
            }
            else
            {
                // Any other value is used as the whole lowercased string up to the cut point.
                name = table;
            }

            // On a clash, the first holder of the name gets "1" appended if it still carries the
            // bare name, and this state takes the first free numbered name from 2 up. Two feeds
            // named "example" become "example1" and "example2"; a third finds "example2" taken and
            // gets "example3".
            if( cacheFileNames.ContainsKey(name) )
            {
                CertificateKeyAccess state0 = (CertificateKeyAccess)cacheFileNames[name];

                if (name.Equals(state0.Title)) state0.Title = state0.Title + "1";

                int counter = 2;
                string fName;
                while (cacheFileNames.ContainsKey(fName = name + counter++))
                {
                }
                name = fName;
            }

            cacheFileNames.Add(name, state);

            state.Title = name;
        }

        /// <summary>
        /// Maps each generated table name to the state it was given to; it is used only for
        /// de-duplication.
        /// </summary>
        private AttributeMap cacheFileNames = new AttributeMap();
        /// <summary>
        /// Set by GetDatabase when it creates an unnamed database, which tells the finally block in
        /// Exec to delete it.
        /// </summary>
        private bool deleteGlobalDB = false;
    }

    /// <summary>
    /// One feed fetch: the feed URL, the context it runs in, its completion event and any exception
    /// caught on a worker thread. The state is itself the callback passed to the fetch, so items
    /// arrive through FireItem.
    /// </summary>
    public abstract class AsyncState : RSBCallback
    {
        public System.Exception LastException = null;
        public RSBContext OriginalContext = null;
        /// <summary>
        /// Starts as the caller's context; RunAsyncState replaces it with a cloned one before
        /// invoking on a worker thread.
        /// </summary>
        public RSBContext ContextUsed = null;
        public string Feed = null;

        public abstract void FireItem(RSBItem item);

        /// <summary>
        /// Registers per-feed credentials, applies any proxy inputs and calls the feed with this
        /// state as callback. The finally block restores the previous proxy settings even when the
        /// call throws.
        /// </summary>
        public virtual void Invoke()
        {
            FeedOp.ProcessFeedAuthParamInput(ContextUsed);

            HttpProxySettings proxySettings = FeedOp.ProcessProxyParamInput(ContextUsed);

            try
            {
                ContextUsed.Call(this.Feed, ContextUsed.CreateItem(),
                    this, ContextUsed.GetOutputItem(), ContextUsed.CreateItem());
            }
            finally
            {
                FeedOp.RestoreProxySettings(ContextUsed, proxySettings);
            }
        }
        #region State Management

        /// <summary>
        /// Manual-reset and initially unset. Once set it stays set, so WaitForAll also returns for
        /// states that finished before the wait began.
        /// </summary>
        public System.Threading.ManualResetEvent DoneEvent = new System.Threading.ManualResetEvent(false);

        #endregion
    }
}
