using System;
using System.Collections.Generic;
using MelmeTro;

namespace App.Metadata
{
    /// <summary>
    /// This class encapsulates the context data for a request.
    /// </summary>
    sealed internal class RequestContext
    {
        /// <summary>
        /// Name of the variable that holds the feed items.
        /// </summary>
        public static string FeedsKey = "_feeds";
        /// <summary>
        /// Name of the variable that holds incoming http headers.
        /// </summary>
        public static string HttpHeadersKey = "_httpheaders";
        /// <summary>
        /// Name of the variable that holds the incoming clients query
        /// parameters.
        /// </summary>
        public static string InputKey = "_input";
        /// <summary>
        /// Name of the variable that holds the meta information.
        /// </summary>
        public static string MetaKey = "_meta";
        /// <summary>
        /// Name of the variable that holds the output parameters.
        /// </summary>
        public static string OutputKey = "_output";
        /// <summary>
        /// Prefix of the names of internal variables.
        /// </summary>
        public static string Prefix = "_";
        /// <summary>
        /// Name of the variable that holds the profile of the provider.
        /// </summary>
        public static string ProfileKey = "_profile";
        /// <summary>
        /// Name of the variable that holds the connections of the provider.
        /// </summary>
        public static string ConnectionKey = "_connection";
        /// <summary>
        /// Name of the variable that holds the query for the feed.
        /// </summary>
        public static string QueryKey = "_query";
        /// <summary>
        /// Name of the variable that holds the update for the feed.
        /// </summary>
        public static string UpdateKey = "_update";
        /// <summary>
        /// Name of the variable that holds the where clause for the feed.
        /// </summary>
        public static string WhereKey = "_where";

        /// <summary>
        /// Stack of handlers.
        /// </summary>
        private FormulaStack handlerStack;
        /// <summary>
        /// Stack of input items.
        /// </summary>
        private FormulaStack inputStack;
        /// <summary>
        /// The named items of the request.
        /// </summary>
        internal DatePartMap items;
        /// <summary>
        /// Type resolver of the host.
        /// </summary>
        internal ITypeResolver feedHost;
        /// <summary>
        /// Stack of current items.
        /// </summary>
        private FormulaStack itemStack;
        /// <summary>
        /// Stack of output items.
        /// </summary>
        private FormulaStack outputStack;
        /// <summary>
        /// The host that created this context.
        /// </summary>
        private EngineHost host = null;
        /// <summary>
        /// Formatter Options for the specific formatters.
        /// </summary>
        internal DatePartMap formatterOptions = new DatePartMap();
        /// <summary>
        /// Pending work that is flushed on demand.
        /// </summary>
        internal Jp pending = null;
        /// <summary>
        /// Option Separator.
        /// </summary>
        internal string optionSeparator = "\n";
        /// <summary>
        /// Runtime Control Data structure.
        /// </summary>
        public FeedOptions outputOptions = new FeedOptions();
        /// <summary>
        /// Header records of the request.
        /// </summary>
        internal DatePartMap headerRecords = new DatePartMap();
        /// <summary>
        /// The current depth.
        /// </summary>
        internal int depth = 0;
        /// <summary>
        /// The formatters of the request.
        /// </summary>
        internal FormatterRegistry formatters;
        /// <summary>
        /// If this is a header.
        /// </summary>
        internal bool isHeader = false;
        /// <summary>
        /// If this is a no header mode.
        /// </summary>
        internal bool noHeader = false;
        /// <summary>
        /// Stack of keys.
        /// </summary>
        internal FormulaStack keyStack;
        /// <summary>
        /// The output stream where all response are sent
        /// </summary>
        public OutputStreamWrapper responseStream = null;
        /// <summary>
        /// The cache store of the host.
        /// </summary>
        public TimeUtil cacheStore = null;
        /// <summary>
        /// Additional request information.
        /// </summary>
        internal string extraInfo = "";
        /// <summary>
        /// The secondary output stream.
        /// </summary>
        internal OutputStreamWrapper altStream = null;
        /// <summary>
        /// The event manager of the host.
        /// </summary>
        internal EventManager storeLoader = null;
        /// <summary>
        /// Additional options.
        /// </summary>
        internal DatePartMap extraOptions = new DatePartMap();

        /// <summary>
        /// The constructor. 
        /// </summary>
        /// <param name="cnxt">The host that creates the context.</param>
        /// <param name="formatter">The final encoder.</param>
        /// <param name="os">The output stream for the request.</param>
        /// <param name="secondaryStream">The secondary output stream.</param>
        public RequestContext(EngineHost cnxt, IItemWriter formatter, OutputStreamWrapper os, OutputStreamWrapper secondaryStream)
        {
            // The host's cache store, type resolver and event manager are taken first because
            // CreateEngine at the end needs the type resolver.
            host = cnxt;
            cacheStore = cnxt.GetCacheStore();
            feedHost = cnxt.GetHost();
            storeLoader = cnxt.GetStoreContext();

            formatters = new FormatterRegistry();

            SetStream(secondaryStream);

            responseStream = os;
            items = new DatePartMap();
            inputStack = new FormulaStack();
            outputStack = new FormulaStack();
            itemStack = new FormulaStack();
            handlerStack = new FormulaStack();
            keyStack = new FormulaStack();
            // A null key is pushed so that the key stack is never empty; ProcessRequest peeks it
            // and receives null when no key has been pushed.
            keyStack.uk(null);

            // The input item is created before the output item because the output item holds the
            // input as a child.
            RsbItem currInput = GetOrAddItem(InputKey);

            // Writing the input under its key again after GetOrAddItem has already stored it
            // leaves the same entry in place.
            GetItemTable().ue(InputKey, currInput);

            RsbItem defOutput = GetOrAddItem(MetaKey);

            RsbItem outputItem = GetOrAddItem(OutputKey);
            outputItem.AddChild(currInput);
            GetItemTable().ue(OutputKey, outputItem);

            // The output item is the base of both the input and output stacks, and the meta item
            // is the base of the item stack; ProcessRequest pushes above these and pops back down
            // to them.
            PushInput(outputItem);
            PushOutput(outputItem);
            PushItem(defOutput);
            // The formatter given to the constructor is the bottom handler, the one that
            // TopHandler and RunTopHandler reach through index 0.
            handlerStack.uk(formatter);

            RsbItem variables = new RequestItemProxy(this);
            // The proxy is stored under the bare prefix, so the name "_" resolves to the context's
            // own variables.
            GetItemTable().ue(Prefix, variables);

            AppContext.Nu();

            LogProvider logProvider = new LogProvider(this);
            GetItemTable().ue(LogProvider.ProviderName, logProvider);

            AboutItem aboutItem = new AboutItem(this);
            GetItemTable().ue(AboutItem.AboutTempName, aboutItem);

            ContextProvider contextProvider = new ContextProvider(this);
            GetItemTable().ue(ContextProvider.ProviderName, contextProvider);

            ProfileProvider profileProvider = new ProfileProvider(this);
            GetItemTable().ue(ProfileProvider.ProviderName, profileProvider);

            ScriptProvider scriptProvider = new ScriptProvider(this);
            GetItemTable().ue(ScriptProvider.ProviderName, scriptProvider);

            // The engine is set up last, after every provider is registered, and it replaces any
            // engine already in the output options.
            CreateEngine();
        }

        /// <summary>
        /// This method puts a header record into the environment.
        /// </summary>
        /// <param name="query">The record to place in the environment.</param>
        public void AddHeaderRecord(CacheOptions query)
        {
            // Records are keyed by kind with the query string removed, so two kinds that differ
            // only in their query string share one slot and the later record replaces the earlier
            // one.
            headerRecords.ue(WebUtils.StripQueryString(query.Kind), query);
        }

        /// <summary>
        /// This method removes a header record from the environment.
        /// </summary>
        /// <param name="query">The record to remove from the environment.</param>
        public void RemoveHeader(CacheOptions query)
        {
            // The lookup uses the same stripped key as AddHeaderRecord; the removal happens only
            // if a record was found.
            CacheOptions querym = (CacheOptions)headerRecords.uk(WebUtils.StripQueryString(query.Kind));

            if (querym != null)
                headerRecords.ua(WebUtils.StripQueryString(query.Kind));
        }

        /// <summary>
        /// This method evaluates a query in the context or a sub-context.
        /// </summary>
        /// <param name="nCtxtName">Name of the sub context to set this inside of.</param>
        /// <param name="context">The input item to push during execution.</param>
        public void ProcessRequest(string nCtxtName, RsbItem context, IItemWriter level, RsbItem where, RsbItem input)
        {
            // The handler is created from the key on top of the key stack before any push, so the
            // key in force when the call starts is the one used.
            OperationInvoker ex = WebUtils.CreateUrlHandler(this, (string)keyStack.Nq(), nCtxtName);

            try
            {
                // Each argument is pushed only when it is not null, and the finally block pops
                // under the same conditions, so the stacks have the same depth after the call even
                // when it throws.
                if (context != null)
                    PushInput(context);
                if (where != null)
                    PushOutput(where);
                if (input != null)
                    PushItem(input);
                if (level != null)
                    PushHandler(level);
                // The sub-context name becomes the title only when no title is set yet; the title
                // is not restored afterwards.
                if (outputOptions.Title == null)
                    outputOptions.Title = nCtxtName;

                ex.Z(this, true);
            }
            finally
            {
                if (context != null)
                    PopInput();
                if (where != null)
                    PopOutput();
                if (input != null)
                    PopItem();
                if (level != null)
                    PopHandler();
            }
        }

        /// <summary>
        /// This method creates a new item.
        /// </summary>
        /// <returns>returns the new item</returns>
        public RsbItem NewItem()
        {
            RsbItem ret = new RsbItem();
            return ret;
        }

        /// <summary>
        /// This method sets up the binding engine of the request.
        /// </summary>
        private void CreateEngine()
        {
            IBindingContext orgJson = new LibraryImportScope(feedHost);
            IBindingContext wrapped = new ImportBinder(orgJson, feedHost);
            outputOptions.Engine = wrapped;
        }

        /// <summary>
        /// This method removes the specified variable from the environment.
        /// </summary>
        /// <param name="name">The name of the variable to remove.</param>
        public void RemoveItem(string name)
        {
            try
            {
                string item = WebUtils.NormalizeItemName(name);

                // Names with the reserved prefix are never removed, which protects the built-in
                // items such as _input and _output.
                if (item[0] == Prefix[0])
                    return;

                RsbItem v = (RsbItem) GetItemTable().uk(item);

                if (v != null)
                {
                    GetItemTable().ua(item);

                    // The name is cleared on the removed item so it no longer shows up as bound to
                    // the table.
                    v.itemName = "";
                }
            }
            catch (RSBException)
            {
            }
        }

        /// <summary>
        /// Flushes the pending work, if any.
        /// </summary>
        public void FlushPending()
        {
            if (pending != null)
                pending.f(this);
        }

        /// <summary>
        /// This method gets the first handler on the stack.
        /// </summary>
        /// <returns>returns the first handler on the stack.</returns>
        public IItemWriter TopHandler()
        {
            // Index 0 is the bottom of the stack: the handler given to the constructor, or the
            // last one passed to InsertHandler.
            IItemWriter retv = (IItemWriter)handlerStack.ua(0);
            return retv;
        }

        /// <summary>
        /// This method gets the first item on the item stack.
        /// </summary>
        /// <returns>returns the first item on the item stack.</returns>
        public RsbItem TopMetaItem()
        {
            RsbItem retv = (RsbItem) itemStack.ua(0);
            return retv;
        }

        /// <summary>
        /// This method gets the environment so that an expression can perform
        /// actions on it.
        /// </summary>
        /// <returns>returns the current environment for you to set values in.</returns>
        public DatePartMap GetItemTable()
        {
            DatePartMap retv = items;
            return retv;
        }

        /// <summary>
        /// This method returns the feed formatter for the given name.
        /// </summary>
        /// <param name="node">The name of the formatter.</param>
        /// <returns>Returns the GalveMexFormatter for the given name.</returns>
        public GalveMexFormatter GetFeedFormatter(string node)
        {
            GalveMexFormatter DEBUG = formatters.uI(node, this);
            return DEBUG;
        }

        /// <summary>
        /// This method returns the formatter for the given name.
        /// </summary>
        /// <param name="node">The name of the formatter.</param>
        /// <returns>Returns the RSBFormatter for the given name.</returns>
        public RSBFormatter GetFormatter(string node)
        {
            RSBFormatter DEBUG = formatters.ut(node, this);
            return DEBUG;
        }

        /// <summary>
        /// This method gets a variable from the current context
        /// environment.
        /// </summary>
        /// <param name="name">The name of the variable.</param>
        /// <returns>Returns the environment variable.</returns>
        public RsbItem FindItem(string name)
        {
            RsbItem retv = TryFindItem(name);
            return retv;
        }

        /// <summary>
        /// This method gets a local context value. If the context value
        /// doesn't exist yet, it's created.
        /// </summary>
        /// <param name="name">The item to get from context.</param>
        /// <returns>The item that matches the name of the context value.</returns>
        public RsbItem CreateUserItem(string name)
        {
            string item = WebUtils.NormalizeItemName(name);
            RsbItem retv = (RsbItem) GetItemTable().uk(item);

            if (retv == null)
            {
                // Reserved names can be looked up here but never created; an existing reserved
                // item is still returned.
                if (item[0] == Prefix[0])
                    throw new RSBException("rsb:create_item", "Item names starting with the character '" + Prefix[0] + "' are reserved for internal items." +
                                                               "Such items cannot be created.");
                retv = new RsbItem();
                GetItemTable().ue(item, retv);
                retv.itemName = item;
            }

            return retv;
        }

        /// <summary>
        /// This method gets a local context value. If the context value
        /// doesn't exist yet, it's created.
        /// </summary>
        /// <param name="name">The item to get from context.</param>
        /// <returns>The item that matches the name of the context value.</returns>
        public RsbItem GetOrAddItem(string name)
        {
            // Unlike CreateUserItem, the name is neither normalized nor checked for the reserved
            // prefix, so internal items are created through this method.
            RsbItem retv = (RsbItem) GetItemTable().uk(name);
            if (retv == null)
            {
                retv = new RsbItem();
                GetItemTable().ue(name, retv);
                retv.itemName = name;
            }

            return retv;
        }

        /// <summary>
        /// This method returns the item formatter for the given name.
        /// </summary>
        /// <param name="node">The name of the formatter.</param>
        /// <returns>Returns the RSBItemFormatter for the given name.</returns>
        public RSBItemFormatter GetItemFormatter(string node)
        {
            RSBItemFormatter DEBUG = formatters.uM(node, this);
            return DEBUG;
        }

        /// <summary>
        /// This method gets a variable from the current context
        /// environment but without throwing a error.
        /// </summary>
        /// <param name="name">The name of the variable.</param>
        /// <returns>returns The variable not throwing the exception if avaible</returns>
        public RsbItem TryFindItem(string name)
        {
            try
            {
                string item = WebUtils.NormalizeItemName(name);
                // A name that cannot be normalized gives null instead of an error.
                return (RsbItem)GetItemTable().uk(item);
            }
            catch (RSBException)
            {
                return null;
            }
        }

        /// <summary>
        /// This method returns a variable from the environment. If the
        /// value doesn't exist then it is returned as null.
        /// </summary>
        /// <param name="name">The variable name to retrieve.</param>
        /// <returns>The context variable asked for if it exists or null.</returns>
        public RsbItem LookupItem(string name)
        {
            // The name is used as given, without normalization, so it has to be in the form the
            // table stores.
            RsbItem retv = (RsbItem)GetItemTable().uk(name);
            return retv;
        }

        /// <summary>
        /// This method returns the binding engine of the request.
        /// </summary>
        /// <returns>Returns the binding engine.</returns>
        public IBindingContext GetWriter()
        {
            IBindingContext xx = outputOptions.Engine;
            return xx;
        }

        /// <summary>
        /// This method returns an operation for the given verb.
        /// </summary>
        /// <param name="verb">The verb for which to get/create an operator for.</param>
        /// <returns>Returns the operator to execute when this verb is run.</returns>
        public RSBOperation GetOperation(string verb)
        {
            RSBOperation DEBUG = formatters.uS(verb, this);
            return DEBUG;
        }

        /// <summary>
        /// This method returns the secondary stream.
        /// </summary>
        /// <returns>Returns the secondary stream.</returns>
        public OutputStreamWrapper GetStream()
        {
            OutputStreamWrapper c = GetAltStream();
            return c;
        }

        /// <summary>
        /// This function returns a name for the given token with a new
        /// unique index number. It is used to allow a property to be
        /// called multiple times with the same name.
        /// </summary>
        /// <param name="what">The base name of the token.</param>
        /// <returns>The new name of the token to use.</returns>
        public string MakeUniqueName(string what)
        {
            string x = null;
            // A null or empty base name becomes "_default", so the first result is "_default1".
            if (what == null || what.Equals(""))
                what = "_default";

            int i = 1;

            lock (this)
            {
                // Numbering starts at 1 and stops at the first free name; with "x1" and "x2"
                // already taken, "x" gives "x3". The result is not reserved, so two callers can
                // get the same name until one of them stores it.
                do
                {
                    x = what + i;
                    ++i;
                } while (LookupItem(x) != null);
            }

            return x;
        }

        /// <summary>
        /// This method is used to create a clone of the current
        /// context class with the ability to override defaults.
        /// </summary>
        /// <param name="q">The handler of the clone</param>
        /// <param name="u">The output stream of the clone</param>
        /// <param name="N">The secondary stream of the clone</param>
        /// <returns>Returns a class with a cloned context.</returns>
        public RequestContext Clone(IItemWriter q, OutputStreamWrapper u, OutputStreamWrapper N)
        {
            // The clone gets a new, empty item table and new stacks; only the header records are
            // shared, as the same map object, so adding or removing a record in one context
            // affects the other.
            RequestContext cpy = new RequestContext(host, q, u, N);
            cpy.headerRecords = headerRecords;
            RequestContext ret = cpy;
            return ret;
        }

        /// <summary>
        /// This method returns the processor object for the given name.
        /// </summary>
        /// <param name="val">The name of the processor.</param>
        /// <returns>Returns the object with the given value or null.</returns>
        public object CreateProcessor(string val)
        {
            object retv = null;

            // A null or unknown name gives null instead of raising an error.
            if (val == null)
                retv = null;
            else if (val.Equals(ExportConstants.uv))
                retv = new FileServiceRouter(this);
            else if (val.Equals(ExportConstants.uY))
                retv = new ScriptLanguageService(this);
            else if (val.Equals(ExportConstants.ue))
                retv = new LogServiceAdapter(this);
            else if (val.Equals(ExportConstants.uS))
                retv = new EventDispatcher(this);
            else
                retv = null;

            return retv;
        }

        /// <summary>
        /// This method gets the last handler pushed.
        /// </summary>
        /// <returns>returns the last handler pushed.</returns>
        public IItemWriter PeekHandler()
        {
            IItemWriter retv = (IItemWriter)handlerStack.Nq();
            return retv;
        }

        /// <summary>
        /// This method gets the last input item pushed.
        /// </summary>
        /// <returns>returns the last input item pushed.</returns>
        public RsbItem PeekInput()
        {
            RsbItem retv = (RsbItem)inputStack.Nq();
            return retv;
        }

        /// <summary>
        /// This method gets the last item pushed.
        /// </summary>
        /// <returns>returns the last item pushed.</returns>
        public RsbItem PeekItem()
        {
            RsbItem retv = (RsbItem)itemStack.Nq();
            return retv;
        }

        /// <summary>
        /// This method gets the last output item pushed.
        /// </summary>
        /// <returns>Returns the last output item pushed.</returns>
        public RsbItem PeekOutput()
        {
            RsbItem retv = (RsbItem)outputStack.Nq();
            return retv;
        }

        /// <summary>
        /// This method removes the last handler pushed.
        /// </summary>
        /// <returns>returns the removed handler or null.</returns>
        public IItemWriter PopHandler()
        {
            IItemWriter retv;
            try
            {
                // Popping an empty stack gives null because every exception is caught; the same
                // holds for the other pop methods.
                retv = (IItemWriter)handlerStack.ux();
            }
            catch (Exception)
            {
                retv = null;
            }
            return retv;
        }

        /// <summary>
        /// This method removes the last input item pushed.
        /// </summary>
        /// <returns>Returns the removed item or null.</returns>
        public RsbItem PopInput()
        {
            RsbItem retv;
            try
            {
                retv = (RsbItem)inputStack.ux();
            }
            catch (Exception)
            {
                retv = null;
            }
            return retv;
        }

        /// <summary>
        /// This method removes the last item pushed.
        /// </summary>
        /// <returns>Returns the removed item or null.</returns>
        public RsbItem PopItem()
        {
            RsbItem retv;
            try
            {
                retv = (RsbItem)itemStack.ux();
            }
            catch (Exception)
            {
                retv = null;
            }
            return retv;
        }

        /// <summary>
        /// This method removes the last output item pushed.
        /// </summary>
        /// <returns>Returns the removed item or null.</returns>
        public RsbItem PopOutput()
        {
            RsbItem retv;
            try
            {
                retv = (RsbItem)outputStack.ux();
            }
            catch (Exception)
            {
                retv = null;
            }
            return retv;
        }

        /// <summary>
        /// This method applies to the context the options that were
        /// passed in with the input.
        /// </summary>
        public void ApplyDirectives()
        {
            // Directives are read from the input item, while the user agent and HTTP method are
            // read from the item on top of the item stack.
            RsbItem iRun = GetOrAddItem(InputKey);
            RsbItem cOut = PeekItem();

            try
            {
                // A mobile user agent sets the default format first, so any format directive in
                // the query replaces it.
                if (WebUtils.IsMobileAgent(cOut.GetAttribute(ExportConstants.NW + "useragent")))
                {
                    outputOptions.Description = ExportConstants.NN;
                }
            }
            catch (RSBException)
            {
            }

            // Directives are applied in the order the names are listed; when two directives set
            // the same option the later one decides.
            ObjectList runs = iRun.FindNames("*");

            bool hasFormat = false;

            for (int i = 0; i < runs.GetCount(); i++)
            {
                try
                {
                    string origArg = (string)runs.GetAt(i);
                    // Only the first value of each name is used. A failure on one name skips only
                    // that name, because the catch is inside the loop.
                    string arg = (string)iRun.GetValues(origArg, true).GetAt(0);

                    if (origArg.StartsWith("@"))
                    {
                        // "@format=x" is turned into "@x", so "@format=json" acts like "@json".
                        hasFormat = false;
                        if (origArg.Equals("@format"))
                        {
                            hasFormat = true;
                            // hasFormat holds for this name only: a format value with no branch
                            // of its own is set as the format.
                            origArg = "@" + arg;
                        }

                        if (origArg.Equals("@html"))
                        {
                            outputOptions.Description = "html";
                        }
                        else if (origArg.Equals("@html-x"))
                        {
                            outputOptions.Description = "html";
                            WebUtils.AppendTabbedLine(ExportConstants.a, outputOptions);
                        }
                        else if (origArg.Equals("@info"))
                        {
                            outputOptions.Author = "info";
                        }
                        else if (origArg.Equals("@x-http-method"))
                        {
                            string fx = cOut.GetFirstValue(ExportConstants.NW + "httpmethod", false);
                            // The method override is applied only when no method is set or the
                            // current one is POST or GET.
                            if (fx == null || StringHelper.ut(fx, "post") || StringHelper.ut(fx, "get"))
                            {
                                cOut.ReplaceAttribute(ExportConstants.NW + "httpmethod", arg.ToLower());
                            }
                        }
                        else if (origArg.Equals("@odata"))
                        {
                            outputOptions.Description = ExportConstants.ub;
                        }
                        else if (origArg.Equals("@odataj"))
                        {
                            outputOptions.Description = ExportConstants.Nq;
                        }
                        else if (origArg.Equals("@infoxml"))
                        {
                            outputOptions.Description = "infoxml";
                            outputOptions.Author = "info";
                        }
                        else if (origArg.Equals("@json"))
                        {
                            outputOptions.Description = "json";
                        }
                        else if (origArg.Equals("@json-x"))
                        {
                            outputOptions.Description = "json";
                            WebUtils.AppendTabbedLine(ExportConstants.a, outputOptions);
                        }
                        else if (origArg.Equals("@jsonp") || origArg.Equals("@callback"))
                        {
                            outputOptions.Description = "jsonp";
                            // When the directive has no value, the callback name is taken from
                            // "callback", then from "jsonp", and last from "jsonpResponse".
                            if (WebUtils.IsNullOrEmpty(arg))
                            {
                                ObjectList cbx = iRun.GetValues("callback", true);

                                if (cbx != null)
                                {
                                    arg = (string)cbx.GetAt(0);
                                }
                            }

                            if (WebUtils.IsNullOrEmpty(arg))
                            {
                                ObjectList cbx = iRun.GetValues("jsonp", true);

                                if (cbx != null)
                                {
                                    arg = (string)cbx.GetAt(0);
                                }
                            }

                            if (WebUtils.IsNullOrEmpty(arg))
                            {
                                arg = "jsonpResponse";
                            }

                            outputOptions.Summary = arg;
                        }
                        else if (origArg.Equals("@rss"))
                        {
                            outputOptions.Description = "rss";
                        }
                        else if (origArg.Equals("@csv"))
                        {
                            outputOptions.Description = "csv";
                        }
                        else if (origArg.Equals("@console"))
                        {
                            outputOptions.Description = "console";
                        }
                        else if (origArg.Equals("@csv-x"))
                        {
                            outputOptions.Description = "csv";
                            WebUtils.AppendTabbedLine(ExportConstants.a, outputOptions);
                        }
                        else if (origArg.Equals("@tsv"))
                        {
                            outputOptions.Description = "tsv";
                        }
                        else if (origArg.Equals("@tsv-x"))
                        {
                            outputOptions.Description = "tsv";
                            WebUtils.AppendTabbedLine(ExportConstants.a, outputOptions);
                        }
                        else if (origArg.Equals("@ctable"))
                        {
                            outputOptions.IsSecure = true;
                        }
                        else if (origArg.Equals("@infocon"))
                        {
                            outputOptions.Author = "info";
                            outputOptions.Description = "infocon";
                        }
                        else if (origArg.Equals("@igoogle"))
                        {
                            // "@igoogle=info" asks for gadget info; any other value only sets the
                            // cached flag.
                            if (arg.Equals("info"))
                            {
                                outputOptions.Author = "info";
                                outputOptions.Description = "googlegadgetinfo";
                            }
                            else
                            {
                                outputOptions.IsCached = true;
                            }
                        }
                        else if (origArg.Equals("@xls"))
                        {
                            outputOptions.Description = "iqy";
                            outputOptions.Author = "info";
                        }
                        else if (origArg.Equals("@xls-x"))
                        {
                            outputOptions.Description = "iqy";
                            outputOptions.Author = "info";
                            WebUtils.AppendTabbedLine(ExportConstants.a, outputOptions);
                        }
                        else if (origArg.Equals("@atom"))
                        {
                            outputOptions.Description = "atom";
                        }
                        else if (origArg.Equals("@csize"))
                        {
                            outputOptions.Identifier = arg;
                        }
                        else if (origArg.Equals("@soap"))
                        {
                            outputOptions.Description = "soap";
                        }
                        else if (origArg.Equals("@fmtoptions"))
                        {
                            WebUtils.AppendTabbedLine(arg, outputOptions);
                        }
                        else if (origArg.Equals("@wsdl"))
                        {
                            outputOptions.Author = "info";
                            outputOptions.Description = "wsdl";
                        }
                        else if (origArg.StartsWith("@" + ExportConstants.ub))
                        {
                            outputOptions.Description = ExportConstants.ub;
                        }
                        else if (origArg.StartsWith("@" + ExportConstants.uZ))
                        {
                            outputOptions.Description = ExportConstants.uZ;
                        }
                        else if (origArg.Equals("@" + ExportConstants.NN))
                        {
                            outputOptions.Description = ExportConstants.NN;
                        }
                        else if (origArg.Equals("@" + ExportConstants.Nc))
                        {
                            outputOptions.Description = ExportConstants.Nc;
                            outputOptions.Author = "info";
                        }
                        else if (origArg.Equals("@" + JH.o))
                        {
                            outputOptions.Domain = arg;
                        }
                        else if (hasFormat && !origArg.StartsWith("@ns:") && !origArg.StartsWith("@xmlns:"))
                        {
                            outputOptions.Description = arg;
                        }
                        else if (origArg.StartsWith("@ns:"))
                        {
                            XmlNamespaceDeclaration jnsx = new XmlNamespaceDeclaration();

                            // "@ns:p" becomes "xmlns:p" before parsing, so "@ns:p" and "@xmlns:p"
                            // declare the same prefix.
                            jnsx.Parse("xml" + StringHelper.uS(origArg, 1) + "=" + arg);

                            if (jnsx.Prefix != null)
                            {
                                iRun.AddNamespace(jnsx.Prefix, jnsx.Uri);
                            }
                        }
                        else if (origArg.StartsWith("@xmlns:"))
                        {
                            XmlNamespaceDeclaration jnsx = new XmlNamespaceDeclaration();

                            jnsx.Parse(StringHelper.uS(origArg, 1) + "=" + arg);

                            if (jnsx.Prefix != null)
                            {
                                iRun.AddNamespace(jnsx.Prefix, jnsx.Uri);
                            }
                        }
                        else
                        {
                            // A directive that nothing matched has its values cleared, so it does
                            // not reach the provider as an ordinary input value.
                            iRun.SetValues(origArg, (ObjectList)null);
                        }
                    }
                }
                catch (RSBException)
                {
                }
            }
        }

        /// <summary>
        /// This method pushes a handler.
        /// </summary>
        public void PushHandler(IItemWriter q)
        {
            handlerStack.uk(q);
        }

        /// <summary>
        /// This method pushes an input item.
        /// </summary>
        /// <param name="q">The input item.</param>
        public void PushInput(RsbItem q)
        {
            inputStack.uk(q);
        }

        /// <summary>
        /// This method passes an item to the last handler pushed.
        /// </summary>
        /// <param name="q">The item.</param>
        public void ProcessItem(RsbItem q)
        {
            IItemWriter formatter = PeekHandler();
            // The item goes to the handler pushed last; an empty stack is not checked for here.
            formatter.Process(this, q);
        }

        /// <summary>
        /// This method passes an item to the first handler on the stack.
        /// </summary>
        /// <param name="q">The item.</param>
        public void RunTopHandler(RsbItem q)
        {
            IItemWriter formatter = (IItemWriter)handlerStack.ua(0);
            formatter.Process(this, q);
        }

        /// <summary>
        /// This method pushes an item.
        /// </summary>
        /// <param name="q">The item.</param>
        public void PushItem(RsbItem q)
        {
            itemStack.uk(q);
        }

        /// <summary>
        /// This method pushes an output item.
        /// </summary>
        /// <param name="q">The output item.</param>
        public void PushOutput(RsbItem q)
        {
            outputStack.uk(q);
        }

        /// <summary>
        /// This method inserts a handler at the bottom of the stack.
        /// </summary>
        /// <param name="q">The handler.</param>
        public void InsertHandler(IItemWriter q)
        {
            // The handler is placed at index 0, so it becomes the one that TopHandler and
            // RunTopHandler return.
            handlerStack.ue(q, 0);
        }

        /// <summary>
        /// This method sets the depth to be used.
        /// </summary>
        /// <param name="q">The new depth.</param>
        public void SetDepth(int q)
        {
            depth = q;
        }

        /// <summary>
        /// This method sets the secondary stream.
        /// </summary>
        /// <param name="q">The new stream.</param>
        public void SetStream(OutputStreamWrapper q)
        {
            altStream = q;
        }

        /// <summary>
        /// This method returns the secondary stream.
        /// </summary>
        public OutputStreamWrapper GetAltStream()
        {
            OutputStreamWrapper retv = altStream;
            return retv;
        }

        /// <summary>
        /// This method gets the current set of options being used
        /// by context to get the output.
        /// </summary>
        /// <returns>returns the current set of options being used.</returns>
        public FeedOptions GetOutputOptions()
        {
            FeedOptions retv = outputOptions;
            return retv;
        }
    }
}
