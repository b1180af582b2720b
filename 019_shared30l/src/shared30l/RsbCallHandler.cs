/*
 * Runs a call element: it loads the script named by an operation, feeds each record it produces
 * through the element's body, and handles paging, saved feeds, output formatting and error
 * catching. The constructor turns the element's attributes into runtime expressions and rejects
 * bad combinations, and Dispatch moves catch, else, first, last and finally children out of the
 * body into fields. Process calls Initialize to reset per-call state, evaluate the operation and
 * push input, output and meta records. It then produces records in one of three ways: replaying a
 * diff file, replaying cached pages, or committing the script. Each record goes through Apply and
 * ProcessRecord. Process then runs the last or else node, stores any saved feed, and in its
 * finally block pops the scopes that were pushed and rethrows a pending error. RsbCatchHandler
 * matches an error against a code pattern and runs its own children with an error item in scope.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Web;

using MelmeTro;

namespace shared30l
{
    /// <summary>
    /// Handler for one call element, reused across runs; Initialize resets the per-run fields at
    /// the start of each Process so no state carries from the previous call.
    /// </summary>
    internal class RsbCallHandler : IProcessor, IDispatcher, IApplier
    {
        /// <summary>
        /// Page length used when a page is requested but pagesize is missing or evaluates to zero
        /// or less.
        /// </summary>
        protected internal const int DefaultPageSize = 10;
        /// <summary>
        /// Catch handlers appended by Dispatch in document order; DispatchError tries them in that
        /// same order.
        /// </summary>
        protected internal StringList CatchHandlers;
        protected internal FormatString Diff;
        protected internal FormatString Page;
        protected internal FormatString PageSize;
        /// <summary>
        /// Set by Apply on every invocation, including paged-out ones; Process uses it to choose
        /// between the last node and the else node.
        /// </summary>
        protected internal bool HasOutput;
        protected internal ItemAttributes InputRecord;
        protected internal FormatString Input;
        protected internal ItemAttributes MetaRecord;
        protected internal FormatString Meta;
        protected internal FormatString HttpMethod;
        protected internal XPathNode Element = null;
        protected internal ItemAttributes MetaOutput;
        protected internal ItemAttributes ItemOutput;
        protected internal ItemAttributes OutputRecord;
        protected internal FormatString Output;
        public FormatString Operation;
        protected internal FormatString HttpHeaders;
        protected internal FormatString Password;
        /// <summary>
        /// The four scope flags are set right after the matching push in Initialize, so the finally
        /// block in Process pops exactly what was pushed even if Initialize failed partway.
        /// </summary>
        protected internal bool ScopeActive;
        protected internal bool CacheScopeActive;
        protected internal bool TemplateScopeActive;
        protected internal bool RecordScopeActive;
        protected internal FormatString User;
        protected internal FormatString AuthToken;
        protected internal string MetaName = null;
        protected internal string OutputName = null;
        /// <summary>
        /// -1 means no auth, 0 basic, 1 digest, as set by the authtype attribute.
        /// </summary>
        protected internal int AuthType = -1;
        protected internal FinallyNode FinallyBlock = null;
        public string CacheName = null;
        /// <summary>
        /// Once true, Apply sends records to ProcessRecord instead of only saving them; Process
        /// sets it before its final Apply for the cache case.
        /// </summary>
        protected internal bool CacheWritten = false;
        protected internal IProcessor ElseNode = null;
        /// <summary>
        /// Makes the first node run once per Process, before the first processed record.
        /// </summary>
        protected internal bool FirstExecuted = false;
        protected internal string SavedFeedName = null;
        protected internal FirstNode FirstNode = null;
        protected internal MelmeTro.GalveMexFormatter FeedFormatter = null;
        protected internal FormatString Format = null;
        protected internal bool ItemsProcessed = false;
        /// <summary>
        /// Counts Apply calls from 1 in each run; ProcessRecord publishes it as _index and Apply
        /// compares it against the page window.
        /// </summary>
        protected internal int InvocationCount = 0;
        protected internal LastTag LastNode = null;
        protected internal int Depth = 1;
        /// <summary>
        /// Holds the evaluated operation under _op and the current record number under _index.
        /// </summary>
        protected internal ItemAttributes MagicAttributes = new ItemAttributes("rsb:call magicattrs");
        public string MetaAttributeName = "_meta";
        public IContentStore Script = null;
        protected internal string Label = null;
        public string OutputAttributeName = "_out";
        /// <summary>
        /// Paging is 1-based; PageCount is the requested page and PageLength the number of records
        /// per page.
        /// </summary>
        protected internal int PageCount = 1;
        protected internal int PageLength = -1;
        protected internal bool Paged = false;
        /// <summary>
        /// Error waiting to be rethrown; set by DispatchError when no catch handler handled the
        /// error, or when a handler threw.
        /// </summary>
        protected internal RSBException PendingError = null;
        protected internal ByteStream TemplateStreamWriter = null;
        /// <summary>
        /// Saved records for a named or paged feed: index 0 holds a snapshot of the input (meta),
        /// and every later index holds one output record.
        /// </summary>
        protected internal StringList SavedFeedItems = null;
        /// <summary>
        /// Cache key built in Initialize from the feed name, the operation and the current item's
        /// query string.
        /// </summary>
        protected internal string SavedFeedUrl = null;
        /// <summary>
        /// Session token from before this call; Process puts it back in its finally block.
        /// </summary>
        private string previousToken = null;
        /// <summary>
        /// Per-call connection settings added to the session in Initialize and removed again in
        /// Process's finally block.
        /// </summary>
        private NativeInteropHelpers registration = new NativeInteropHelpers();


        public RsbCallHandler() {}
        /// <summary>
        /// Parses attributes into runtime expressions; attribute names are matched through
        /// AttributeNameMatcher, and any name it does not recognise is an error.
        /// </summary>
        public RsbCallHandler(XPathNode node)
        {
            this.HasOutput = false;
            this.Element = node;
            this.Depth = this.Element.Depth;
            this.CatchHandlers = new StringList();

            // Meta has a default, so meta output is published under _meta even when the element
            // has no meta attribute.
            this.Meta = new FormatString("_meta", this.Element);
            AttributeEnumerator enumerator = node.Attributes.Iterate();
            while (enumerator.Advance())
            {
                PrefixedEntry attr = (PrefixedEntry)enumerator.GetCurrent();
                string name = attr.GetName();
                string value = attr.GetValue();
                // The op keyword is detected by a prefix test on a transformed form of the name,
                // unlike the other keywords.
                if (HmacHelper.StartsWithPrefix(EncodedSettingsSequence.TransformText(name, 81, 37), "op", 645, 648))
                    this.Operation = new FormatString(value, this.Element);
                else if (AttributeNameMatcher.Matches(name, "in") || AttributeNameMatcher.Matches(name, "input"))
                    this.Input = new FormatString(value, this.Element);
                else if (AttributeNameMatcher.Matches(name, "out") || AttributeNameMatcher.Matches(name, "output"))
                    this.Output = new FormatString(value, this.Element);
                else if (AttributeNameMatcher.Matches(name, "meta"))
                    this.Meta = new FormatString(value, this.Element);
                else if (AttributeNameMatcher.Matches(name, "return") || AttributeNameMatcher.Matches(name, "diff"))
                    this.Diff = new FormatString(value, this.Element);
                else if (AttributeNameMatcher.Matches(name, "format"))
                    this.Format = new FormatString(value, this.Element);
                else if (AttributeNameMatcher.Matches(name, "cache") || AttributeNameMatcher.Matches(name, "save")) {
                    // The cache or save value must parse as a feed name whose entry is neither
                    // IsRequired nor IsSelected; only its Title is kept.
                    RegistryEntry entry = WebUtils.ParseFeedName(value);
                    if (entry == null || entry.IsRequired || entry.IsSelected)
                        throw new RssScriptException("rsb:call", "Invalid attribute name in feed parameter of rsb:call. Name used :" + value, this.Element);
                    this.SavedFeedName = entry.Title;
                } else if (AttributeNameMatcher.Matches(name, "page"))
                    this.Page = new FormatString(value, this.Element);
                else if (AttributeNameMatcher.Matches(name, "user"))
                    this.User = new FormatString(value, this.Element);
                else if (AttributeNameMatcher.Matches(name, "authtoken"))
                    this.AuthToken = new FormatString(value, this.Element);
                else if (AttributeNameMatcher.Matches(name, "httpMethod"))
                    this.HttpMethod = new FormatString(value, this.Element);
                else if (AttributeNameMatcher.Matches(name, "password"))
                    this.Password = new FormatString(value, this.Element);
                else if (AttributeNameMatcher.Matches(name, "ignoreprefix")) {  }
                else if (AttributeNameMatcher.Matches(name, "http_headers"))
                    this.HttpHeaders = new FormatString(value, this.Element);
                else if (AttributeNameMatcher.Matches(name, "authtype")) {
                    // Value matching goes through the same matcher as names; any scheme other than
                    // basic or digest fails here.
                    if (AttributeNameMatcher.Matches(value, "basic"))
                        this.AuthType = 0;
                    else if (AttributeNameMatcher.Matches(value, "digest"))
                        this.AuthType = 1;
                    else
                        throw new RssScriptException("http:auth","Only 'basic' and 'digest' authentication schemes are supported in this version.", this.Element);
                }
                else if (AttributeNameMatcher.Matches(name, "pagesize"))
                    this.PageSize = new FormatString(value, this.Element);
                else if (AttributeNameMatcher.Matches(name, "item")) {
                    // Only in or out attributes seen earlier are checked; an in or out attribute
                    // that follows item replaces that side afterwards.
                    if (this.Input != null || this.Output != null)
                        throw new RssScriptException("rsb:call", "Either parameters in & out or parameter item can be specified, not both.", this.Element);

                    this.Input = new FormatString(value, this.Element);
                    this.Output = new FormatString(value, this.Element);
                }
                else {
                    // Any attribute not listed above stops construction, so a misspelt keyword
                    // fails when the script is parsed, not when it runs.
                    throw new RssScriptException("rsb:call", "Unknown keyword parameter " + name + ".", this.Element);
                }
            }

            // Script is still null at this point, so this check requires an op attribute.
            if (this.Script == null && this.Operation == null)
                throw new RssScriptException("rsb:call", "The parameter op must be specified.", this.Element);
            if (this.HttpMethod != null && this.Input == null)
                throw new RssScriptException("http:method", "Input item (parameter in) must be specified when HttpMethod parameter is used. ", this.Element);
            // User, password and authtype must be given all together or not at all; for example,
            // user plus password without authtype fails.
            if (!((this.User == null && this.Password == null && this.AuthType == -1) ||
                  (this.User != null && this.Password != null && this.AuthType != -1)))
                throw new RssScriptException("http:auth", "All the parameters 'user', 'password' and 'auth' are required for http authentication.", this.Element);
        }        
        
        /// <summary>
        /// Adds the current output record to the saved feed when a named feed or an unreplayed
        /// paged run is active and the cache has not been written yet.
        /// </summary>
        protected internal void SaveFeed(QuerySession session)
        {
            // This condition matches the one Initialize uses to create SavedFeedItems (a cache
            // name forces a feed name there), so the list exists whenever this block runs.
            if ((this.SavedFeedName != null || (this.Paged && !this.ItemsProcessed)) && !this.CacheWritten)
            {
                // The first save inserts the input snapshot at index 0, which gives the [meta,
                // rows...] layout that ProcessItems reads back.
                if (this.SavedFeedItems.Size() == 0) {
                    ItemAttributes meta = new ItemAttributes("rsb:call saved feed - meta");
                    meta.CopyFrom(session.PeekInput(), false);
                    this.SavedFeedItems.InsertAt(0, meta);
                }

                // A failure while appending is swallowed, so a record that cannot be saved does
                // not stop the call.
                try
                {
                    ItemAttributes saved = new ItemAttributes("rsb:call saved_feed");
                    saved.CopyFrom(session.PeekOutput(), false);
                    Asn1Object.AddOrIndexOf(this.SavedFeedItems, saved, 554, 550);
                }
                catch (Exception)
                { }
            }
        }
        public void Reattach(XPathNode node) {
            this.Element.AppendChild(node);
        }
      
        /// <summary>
        /// Writes the formatter's feed header to the template stream, if a format was requested and
        /// a stream exists.
        /// </summary>
        protected internal void StartFeed(QuerySession session)
        {
            if (this.FeedFormatter != null && this.TemplateStreamWriter != null)
            {
                ItemAttributes input = session.PeekInput();
                // The operation is exposed on the input only while FeedStart runs; the finally
                // block clears it again even if the write fails.
                input.SetValue("operation", MagicAttributes.GetFirstValue("_op", true));
                try
                {
                    string text = this.FeedFormatter.FeedStart(new RssItemWrapper(session.PeekInput()), null);
                    if (text != null && text != "")
                    {
                        this.TemplateStreamWriter.WriteBytes(ArraySlicer.ToBytes(text));
                    }
                }
                catch (System.IO.IOException ex)
                {
                    throw new MelmeTro.RSBException("rsb:call", "Could not write the formatted output as RSBTemplate response. The write failed becasue of the following error. " + ServiceException.DescribeException(ex));
                }
                finally
                {
                    input.SetValues("operation", (StringList)null);
                }
            }                        
        }
        /// <summary>
        /// Writes the formatter's closing text; Process calls it after all records are produced.
        /// </summary>
        protected internal void EndFeed()
        {
            if (this.FeedFormatter != null && this.TemplateStreamWriter != null)
            {                
                try
                {
                    string text = this.FeedFormatter.FeedEnd();
                    if (text != null && text != "")
                    {
                        this.TemplateStreamWriter.WriteBytes(ArraySlicer.ToBytes(text));
                    }
                }
                catch (System.IO.IOException)
                {
                    throw new MelmeTro.RSBException("rsb:call", "Unable to write feed formatter output to template stream.");
                }                
            }
        }
        /// <summary>
        /// The order matters: Initialize must push the scopes before any records are produced, and
        /// the finally block undoes them.
        /// </summary>
        public virtual void Process(QuerySession session)
        {
            try
            {
                this.Initialize(session);
                this.StartFeed(session);
                
                try {
                    // A diff replays records from a file and skips both the cache replay and the
                    // script commit.
                    if (this.Diff != null) {
                        this.ProcessEachItem(session);
                    } else {
                        if (this.Paged) {
                            // Paged runs first try to replay saved items from the HTTP cache;
                            // ProcessItems sets ItemsProcessed when it finds them.
                            this.ProcessItems(session);
                        }

                        // The script runs here only when no cached replay happened.
                        if (!this.ItemsProcessed) {
                            this.Script.Commit(session, false);
                        }
                    }
                } catch (BreakStatementException) {
                } catch (MelmeTro.RSBException ex) {
                    if (!(ex is BreakStatementException)) {
                        this.DispatchError(session, ex);
                    }
                }
                catch (Exception ex)
                {
                    string key = MagicAttributes.GetFirstValue("_op", true);
                    if (key == null)
                        key = "";
                    else
                        key += " ";

                    throw new RssScriptException("rsb:call", "Operation " + key + "failed with the error: " + ServiceException.DescribeException(ex), this.Element);
                }

                // Reached only when no wrapped exception was thrown, so the feed end is written
                // after every produced record.
                this.EndFeed();
                
                try
                {
                    // The last and else nodes are skipped when an error is pending; the last node
                    // runs if any Apply happened, the else node if none did.
                    if (this.PendingError == null)
                    {
                        if (this.HasOutput && this.LastNode != null)
                        {
                            this.LastNode.Process(session);
                        }

                        if (!this.HasOutput && this.ElseNode != null)
                        {
                            this.ElseNode.Process(session);
                        }
                    }
                }
                catch (RSBException ex)
                {
                    this.DispatchError(session, ex);
                }

                // A paged run that replayed from the cache is not stored again unless it also has
                // a named feed.
                if ((this.SavedFeedName != null || (this.Paged && !this.ItemsProcessed)) && this.PendingError == null)
                    this.StoreSavedFeed(session);

                // For a cache request, the cache URL is published under the cache name and one
                // final Apply with the output record runs the body once, now through ProcessRecord
                // because CacheWritten is true.
                if (this.CacheName != null)
                {
                    MagicAttributes.SetAttr(this.CacheName, this.SavedFeedUrl);
                    this.CacheWritten = true;
                    this.Apply(session, this.OutputRecord);
                }

            }
            finally
            {
                if (this.ScopeActive)
                    session.PopHandler();
                if (this.CacheScopeActive)
                    session.PopItem();
                if (this.RecordScopeActive)
                    session.PopOutput();
                // The uniquely named output and meta items exist only for this call and are
                // removed from the session items.
                if (this.OutputName != null)
                    session.GetItems().Remove(this.OutputName);
                if (this.MetaName != null)
                    session.GetItems().Remove(this.MetaName);
                if (this.TemplateScopeActive)
                    session.PopInput();

                //Restore user, password and auth type
                session.settings.Token = previousToken;
                // Takes this call's connection settings out of the session so they do not apply to
                // later calls.
                session.RemoveRegistration(registration);

                // Initialize registered the output record under the caller's output name; this
                // puts the caller's own item back under that name.
                if (this.Output != null && ItemOutput != null) {
                    string itemName = WebUtils.ToItemName(this.Output.EvaluateAtRuntime(session));
                    session.GetItems().Put(itemName, ItemOutput);
                }
                if (this.Meta != null && MetaOutput != null) {
                    string itemName = WebUtils.ToItemName(this.Meta.EvaluateAtRuntime(session));
                    session.GetItems().Put(itemName, MetaOutput);
                }

                // Thrown last, after every scope is unwound, so the caller sees the error with the
                // session restored.
                if (this.PendingError != null)
                    throw this.PendingError;
            }
        }
        /// <summary>
        /// Per-record entry point: it counts the invocation, then skips, saves or processes the
        /// record depending on paging and caching.
        /// </summary>
        public void Apply(QuerySession session, ItemAttributes record)
        {
            this.InvocationCount++;
            this.HasOutput = true;
            // Paging window example: page 2 with length 10 processes invocations 11 to 20;
            // invocations 1 to 10 and from 21 on are counted but skipped.
            if (this.Paged && (this.InvocationCount <= (this.PageCount - 1) * this.PageLength || this.InvocationCount > this.PageCount * this.PageLength))
            {
                //Skip processing
            }
            else
            {
                // A null record still counts and sets HasOutput before returning.
                if (record == null)
                    return;
                // While a cache is requested but not yet written, records are only collected for
                // the saved feed, and the body does not run for them.
                if (this.CacheName != null && !this.CacheWritten)
                {
                    this.SaveFeed(session);
                }
                else
                {
                    this.ProcessRecord(session, record);
                }
            } 
        }
        /// <summary>
        /// Runs the element body for one record, with the record pushed as both the current item
        /// and the current output.
        /// </summary>
        protected internal void ProcessRecord(QuerySession session, ItemAttributes record)
        {
            // _index is 1-based because Apply increments InvocationCount before calling here.
            this.MagicAttributes.SetAttr("_index", "" + this.InvocationCount);
            try
            {
                session.PushItem(record);
                session.PushOutput(record);
                // FirstExecuted is reset by Initialize, so the first node runs once per Process,
                // on the first processed record.
                if (this.FirstNode != null && !this.FirstExecuted)
                {
                    this.FirstNode.Process(session);
                    this.FirstExecuted = true;
                }

                // Dispatch has already removed catch, else, first, last and finally children from
                // the element, so this loop runs only the ordinary body.
                StringList children = this.Element.ToList();
                AttributeEnumerator enumerator = children.Iterate();
                while (enumerator.Advance())
                {
                    XPathNode child = (XPathNode)enumerator.GetCurrent();
                    IProcessor processor = (IProcessor)child.Tag;
                    if (processor != null)                    
                        processor.Process(session);
                }

                if (this.FeedFormatter != null && this.TemplateStreamWriter != null)
                {
                    this.WriteFormattedItem(record);
                }
                // Saving after the body runs lets the body's changes to the record reach the saved
                // feed.
                this.SaveFeed(session);
            }
            catch (BreakSignal) {}
            catch (MelmeTro.RSBException ex)
            {
                this.DispatchError(session, ex);
            }
            finally
            {
                try
                {
                    // The finally node runs after every record, whether the body succeeded, broke
                    // or raised an error that was dispatched.
                    if (this.FinallyBlock != null)
                    {
                        this.FinallyBlock.Process(session);
                    }
                }
                finally
                {
                    // The record is cleared and both pushes undone before any pending error is
                    // thrown, so the session stacks stay balanced.
                    record.ClearAttr("*");
                    session.PopItem();
                    session.PopOutput();
                    if (this.PendingError != null)
                    {
                        // Clearing PendingError before throwing keeps the same error from being
                        // rethrown again by Process's finally block.
                        RSBException error = this.PendingError;
                        this.PendingError = null;
                        throw error;
                    }
                }                
            }

        }
        /// <summary>
        /// Formats one record through the feed formatter and writes the text to the template
        /// stream; empty or null text writes nothing.
        /// </summary>
        protected internal void WriteFormattedItem(ItemAttributes record)
        {
            if (this.FeedFormatter != null && this.TemplateStreamWriter != null)
            {
                try
                {
                    string text = this.FeedFormatter.FormatItem(new RssItemWrapper(ItemAttributes.CopyOf(record, false)));
                    if (text != null && text != "")
                    {
                        this.TemplateStreamWriter.WriteBytes(ArraySlicer.ToBytes(text));
                    }
                }
                catch (System.IO.IOException ex)
                {
                    throw new MelmeTro.RSBException("rsb:call", "Could not write the formatted output as RSBTemplate response. The write failed becasue of the following error. " + ServiceException.DescribeException(ex));
                }
            }
        }
        /// <summary>
        /// Offers the error to each catch handler in order and stops at the first one that reports
        /// it as handled.
        /// </summary>
        protected internal void DispatchError(QuerySession session, RSBException error)
        {
            bool flag = false;
            try
            {
                for (int i = 0; i < this.CatchHandlers.Size(); i++)
                {
                    RsbCatchHandler handler = (RsbCatchHandler)this.CatchHandlers.ItemAt(i);
                    handler.SetError(error);
                    handler.Process(session);
                    // The assignment inside the condition keeps the result of the last handler
                    // that was asked.
                    if ((flag = handler.IsHandled()) != false)
                        break;
                }
            }
            catch (RSBException ex)
            {
                // If a handler throws, flag stays false for that handler, so the check below
                // replaces the thrown error with the original one.
                this.PendingError = ex;
            }

            // An unhandled error is stored rather than thrown; the code that called DispatchError
            // decides when to rethrow it.
            if (!flag)            
                this.PendingError = error;            
        }
        /// <summary>
        /// Prepares one run: it resets state, loads the script, applies connection settings and
        /// paging, and pushes input, output and meta scopes.
        /// </summary>
        protected internal void Initialize(QuerySession session)
        {
            session.InvokeErrorHandler();
            session.SetDepth(this.Depth);

            this.FirstExecuted = false;
            this.HasOutput = false;                        
            this.PendingError = null;
            this.ItemsProcessed = false;
            this.Paged = false;
            this.CacheWritten = false;
            this.Paged = false;
            this.InvocationCount = 0;
            this.RecordScopeActive = false;
            this.CacheScopeActive = false;
            this.TemplateScopeActive = false;
            this.ScopeActive = false;
            // The current token is kept before anything can fail, so the finally block in Process
            // can put it back after the call.
            previousToken = session.settings.Token;

            try
            {
                // The operation is evaluated again to build the error message when the script
                // cannot be loaded.
                string key = this.Operation.EvaluateAtRuntime(session);
                this.MagicAttributes.SetValue("_op", key);
                this.Script = WebUtils.CreateResource(session, Element.Context.ScriptRoot, key);
            }
            catch (MelmeTro.RSBException)
            {
                throw new RssScriptException("rsb:call", "Unable to load the operation " + this.Operation.EvaluateAtRuntime(session) + ".", this.Element);
            }

            // A cache request without a save name uses the feed name "feed", so the saved-feed
            // paths below are active.
            if (CacheName != null && SavedFeedName == null)
                SavedFeedName = "feed";

            // The evaluated user, password, auth token, HTTP method, auth type and headers are
            // copied onto the registration before it is added to the session.
            registration.SubjectName = this.Operation.EvaluateAtRuntime(session);

            if (this.User != null) registration.Password = this.User.EvaluateAtRuntime(session);
            if (this.Password != null) registration.StoreLocation = this.Password.EvaluateAtRuntime(session);
            if (this.AuthToken != null) {
                registration.FriendlyName = this.AuthToken.EvaluateAtRuntime(session);
                // The auth token also replaces the session token for the duration of the call;
                // Process restores previousToken.
                session.settings.Token = registration.FriendlyName;
            }
            if (this.HttpMethod != null) registration.Thumbprint = this.HttpMethod.EvaluateAtRuntime(session);
            if (this.AuthType != -1) registration.Handle = this.AuthType;
            if (this.HttpHeaders != null) registration.StoreName = this.HttpHeaders.EvaluateAtRuntime(session);
            session.AddRegistration(registration);

            // Example: page "3" with no pagesize gives PageCount 3 and PageLength 10, so Apply
            // processes invocations 21 to 30. A parseable page always turns paging on, even when
            // its value is zero or less.
            if (this.Page != null)
            {
                string pageText = this.Page.EvaluateAtRuntime(session);
                if (WebUtils.IsParseable(pageText))
                {
                    this.PageCount = WebUtils.TryParseInt(pageText);
                    if (this.PageCount > 0)
                    {
                        this.PageLength = DefaultPageSize;
                        if (this.PageSize != null)
                        {
                            string pageSizeText = this.PageSize.EvaluateAtRuntime(session);
                            int pageSize = WebUtils.TryParseInt(pageSizeText);
                            if (pageSize > 0)
                                this.PageLength = pageSize;
                        }
                    }
                    this.Paged = true;
                }
            }
            // When pagesize is present, page is recomputed: a missing page counts as "1" and an
            // unparseable one as 1. For example, pagesize "5" alone processes invocations 1 to 5.
            if (this.PageSize != null)
            {
                string pageText = (this.Page != null ? this.Page.EvaluateAtRuntime(session) : "1");
                if (WebUtils.IsParseable(pageText))
                {
                    this.PageCount = WebUtils.TryParseInt(pageText);
                }
                else
                    this.PageCount = 1;

                string pageSizeText = this.PageSize.EvaluateAtRuntime(session);
                int pageSize = WebUtils.TryParseInt(pageSizeText);
                if (pageSize > 0)
                    this.PageLength = pageSize;
                else
                    this.PageLength = DefaultPageSize;
                this.Paged = true;
            }

            if (this.Format != null)
            {                
                this.FeedFormatter = session.GetFeedFormatter(this.Format.EvaluateAtRuntime(session));                
            }
            
            // The handler is pushed onto the session, and ScopeActive records that so Process pops
            // it.
            session.PushHandler(this);
            this.ScopeActive = true;
            this.TemplateStreamWriter = session.GetScope();

            //Output parameters
            this.OutputName = session.CreateUniqueName(OutputAttributeName);
            this.OutputRecord = session.EnsureItem(OutputName);
            this.OutputRecord.ClearChildren();
            OutputRecord.RemoveChild(MagicAttributes);

            this.MetaName = session.CreateUniqueName(MetaAttributeName);
            this.MetaRecord = session.EnsureItem(MetaName);

            if (this.Input != null)
            {
                // The input expression is transformed and split into item names, and the
                // attributes of all those items are merged into one input record.
                StringList inputNames = WebUtils.SplitKeyValues(EncodedSettingsSequence.TransformText(this.Input.EvaluateAtRuntime(session), 222, 170), null);
                this.InputRecord = new ItemAttributes("rsb:call input_reference");

                // Items are copied from last to first, so items listed earlier are written after
                // the ones listed later.
                for (int i = inputNames.Size() - 1; i >= 0; i--)
                {
                    ItemAttributes inputItem = session.FindItem((string)(inputNames.ItemAt(i)));
                    // A missing input item stops the call, and the error message shows the whole
                    // input expression.
                    if (inputItem == null)
                        throw new RssScriptException("rsb:call", "Item " + this.Input.EvaluateAtRuntime(session) + " used as an input item does not exist.", Element);
                    
                    StringList attrNames = inputItem.ListAttrNames("*", true);
                    for (int j = 0; j < attrNames.Size(); j++)
                    {
                        string attrName = (string)attrNames.ItemAt(j);
                        StringList values = inputItem.GetValues(attrName, true);                        
                        this.InputRecord.SetValues(attrName, values);
                    }
                }
            }
            

            // While the call runs, the caller's output name points at the shared output record;
            // the original item is kept in ItemOutput and put back by Process.
            if (this.Output != null)
            {
                string itemName = WebUtils.ToItemName(this.Output.EvaluateAtRuntime(session));
                this.ItemOutput = session.EnsureItem(itemName);
                this.OutputRecord.RemoveChild(this.ItemOutput);
                session.GetItems().Put(itemName, this.OutputRecord);
            }

            // The meta name is handled the same way, with the original item kept in MetaOutput.
            if (this.Meta != null)
            {
                string itemName = WebUtils.ToItemName(this.Meta.EvaluateAtRuntime(session));
                this.MetaOutput = session.EnsureItem(itemName);
                this.MetaRecord.RemoveChild(this.MetaOutput);
                session.GetItems().Put(itemName, this.MetaRecord);
            }

            // The key is built from the feed name and the operation, for example "feed/list", plus
            // "?" or "&" and the current item's query string, then encoded under the local cache
            // scheme's mem/ path.
            if (SavedFeedName != null || this.Paged)
            {
                this.SavedFeedItems = new StringList();
                this.SavedFeedUrl = SavedFeedName + "/" + this.Operation.EvaluateAtRuntime(session);
                // This reads the caller's current item, because the input record is pushed only
                // further down.
                string query = WebUtils.BuildQueryString(session.PeekItem());
                if (!query.Equals(""))
                {
                    int index = this.SavedFeedUrl.IndexOf("?");
                    this.SavedFeedUrl += (index == -1 ? "?" : "&") + query;
                }
                this.SavedFeedUrl = RssRequestProcessor.LocalCacheScheme + "mem/" + WebUtils.EncodeToken(this.SavedFeedUrl);
            }

            // Each flag is set right after its push so the finally block in Process mirrors
            // exactly the pushes that happened.
            if (this.InputRecord != null)
            {
                session.PushItem(this.InputRecord);
                this.CacheScopeActive = true;
            }
            if (this.OutputRecord != null)
            {
                session.PushOutput(this.OutputRecord);
                this.RecordScopeActive = true;
            }
            if (this.MetaRecord != null)
            {
                session.PushInput(this.MetaRecord);
                this.TemplateScopeActive = true;
            }

            this.OutputRecord.RemoveChild(session.PeekItem());
        }
        /// <summary>
        /// Replays a paged feed from the ASP.NET cache, and does nothing outside an HTTP context.
        /// </summary>
        protected internal void ProcessItems(QuerySession session)
        {
            if (HttpContext.Current != null)
            {
                StringList savedItems = (StringList)HttpContext.Current.Cache[this.SavedFeedUrl];
                // More than one entry is needed: entry 0 is the meta snapshot, and at least one
                // saved row must follow it.
                if (savedItems != null && savedItems.Size() > 1)
                {
                    // Setting this before replaying prevents Script.Commit and a second store of
                    // the paged feed.
                    this.ItemsProcessed = true;
                    try
                    {
                        ItemAttributes meta = new ItemAttributes();
                        ItemAttributes firstItem = (ItemAttributes)savedItems.ItemAt(0);
                        meta.RemoveChild(firstItem);
                        session.PushInput(meta);

                        for (int i = 1; i < savedItems.Size(); i++)
                        {
                            ItemAttributes row = (ItemAttributes)savedItems.ItemAt(i);
                            // Each saved row is placed at child position 0 of the output record
                            // while it is dispatched, and removed again in the finally block so
                            // the next row starts from the same children.
                            this.OutputRecord.GetChildren().PutAt(row, 0);
                            try
                            {
                                session.DispatchItem(this.OutputRecord);
                            }
                            finally
                            {
                                this.OutputRecord.GetChildren().DeleteAt(0);
                            }
                        }
                    }
                    finally
                    {
                        // Pops the meta pushed above even if a dispatched row throws.
                        session.PopInput();                        
                    }
                }
            }
        }        
        /// <summary>
        /// Produces records from a diff file through a feed cache set to load mode, instead of
        /// running the script.
        /// </summary>
        protected internal void ProcessEachItem(QuerySession session)
        {
            FeedCache ldQueryAndCommand = new FeedCache(WebUtils.SafeLookup(Element.Context.FilePath), this.Operation.EvaluateAtRuntime(session));
            ldQueryAndCommand.CacheMode = FeedCache.ModeNone;
            ldQueryAndCommand.State = FeedCache.ModeLoad;
            ldQueryAndCommand.DiffFile = WebUtils.ResolveFilePath(session, this.Diff.EvaluateAtRuntime(session));
            ldQueryAndCommand.SkipHeader = true;
            ldQueryAndCommand.WriteEntries(session);

            // Entry 0 is skipped, so the loop starts at 1.
            for (int i = 1; i < ldQueryAndCommand.EntryCount(); i++)
            {
                this.OutputRecord.CopyFrom(ldQueryAndCommand.GetEntry(i), false);
                session.DispatchItem(this.OutputRecord);
                // Attributes are cleared after each dispatch so values from one entry do not carry
                // into the next.
                this.OutputRecord.ClearAttr("*");
            }
        }
        /// <summary>
        /// Called for child tags; it moves the special children out of the element so the body
        /// loops and GetProcessName do not treat them as ordinary children. A repeated else, first
        /// or last replaces the earlier one.
        /// </summary>
        public void Dispatch(XPathNode node)
        {
            if (node.Tag is RsbCatchHandler)
            {
                Element.RemoveChild(node);
                this.CatchHandlers.Append(node.Tag);
            }
            else if (node.Tag is ElseStatement)
            {
                Element.RemoveChild(node);
                this.ElseNode = (ElseStatement)node.Tag;
            }
            else if (node.Tag is FirstNode)
            {
                Element.RemoveChild(node);
                this.FirstNode = (FirstNode)node.Tag;
            }
            else if (node.Tag is LastTag)
            {
                Element.RemoveChild(node);
                this.LastNode = (LastTag)node.Tag;
            }
            else if (node.Tag is FinallyNode)
            {
                // A second finally child is rejected; the first is kept as FinallyBlock.
                if (this.FinallyBlock == null)
                    this.FinallyBlock = (FinallyNode)node.Tag;
                else
                {
                    throw new RssScriptException("rsb:script", "rsb:finally can not be repeated within a rsb:script section.", this.Element);
                }
                Element.RemoveChild(node);
            }
        }
        /// <summary>
        /// Publishes the saved feed: its URL goes under the entry's Description in the feeds item,
        /// and its records go into the session's pending items keyed by that URL.
        /// </summary>
        protected internal void StoreSavedFeed(QuerySession session)
        {
            try
            {
                RegistryEntry entry = null;
                // A paged run with no feed name stores nothing here.
                if (this.SavedFeedName != null)
                {
                    entry = WebUtils.ParseFeedName(this.SavedFeedName);
                    ItemAttributes feeds = session.EnsureItem(QuerySession.FeedsKey);
                    feeds.SetAttr(entry.Description, this.SavedFeedUrl);
                    session.pendingItems.Put(SavedFeedUrl, this.SavedFeedItems);
                }
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Builds a textual signature of the call; for operation "list", body names "a" and "b" and
        /// an else named "c", it returns "call:list(ab)else(c)".
        /// </summary>
        public string GetProcessName()
        {
            string res = "call:";
            res += this.Operation.ToPlainText();
            res += "(";
            StringList children = Element.ToList();
            AttributeEnumerator enumerator = children.Iterate();
            while (enumerator.Advance())
            {
                XPathNode child = (XPathNode)enumerator.GetCurrent();
                IProcessor processor = (IProcessor)child.Tag;
                if (processor != null)
                {
                    res += processor.GetProcessName();
                }
            }
            res += ")";
            // Else, first and last parts are appended only when their own names are not empty.
            if (this.ElseNode != null && this.ElseNode.GetProcessName().Length > 0)
            {
                res += "else(" + this.ElseNode.GetProcessName() + ")";
            }
            if (this.FirstNode != null && this.FirstNode.GetProcessName().Length > 0)
            {
                res += "first(" + this.FirstNode.GetProcessName() + ")";
            }
            if (this.LastNode != null && this.LastNode.GetProcessName().Length > 0)
            {
                res += "last(" + this.LastNode.GetProcessName() + ")";
            }
            return res;
        }
    }
    /// <summary>
    /// Catch clause for call, try, render and script elements; the parent hands it an error through
    /// SetError and runs Process. If the error's code matches the handler's pattern, Process marks
    /// the error handled and runs its children with an error item pushed.
    /// </summary>
    internal sealed class RsbCatchHandler : IProcessor {
        private XPathNode node;
        private string errorItemName = null;
        private bool handled;
        /// <summary>
        /// Prefix for the unique name of the error item exposed to the catch body.
        /// </summary>
        private static string ErrorPrefix = "_error";
        private FormatString codeFormat;
        private string code;
        private ItemAttributes errorItem;
        private RSBException error;
        /// <summary>
        /// Checks the parent's base URI against the four allowed parents before reading attributes.
        /// </summary>
        public RsbCatchHandler(XPathNode node) { this.node = node;
            this.handled = false; TagParserFactory.CreateTag(this.node.GetParent());
            if (!this.node.GetParent().GetBaseUri().Equals("call") &&
                !this.node.GetParent().GetBaseUri().Equals("try") &&
                !this.node.GetParent().GetBaseUri().Equals("render") &&
                !this.node.GetParent().GetBaseUri().Equals("script")) {
                throw new RssScriptException("rsb:catch", "rsb:catch is not allowed as a child of " + this.node.GetParent().GetLocalName() + ".", this.node);
            }
            
            // The default code pattern "*" applies when there is no code attribute.
            this.codeFormat = new FormatString("*", this.node);
            AttributeEnumerator enumerator = this.node.Attributes.Iterate();
            while (enumerator.Advance())
            {
                PrefixedEntry attr = (PrefixedEntry)enumerator.GetCurrent();
                string name = attr.GetName();
                string value = attr.GetValue();

                // Attribute names here are compared with an exact, case-sensitive Equals, unlike
                // the call handler's matcher.
                if (name.Equals("code"))
                    this.codeFormat = new FormatString(value, this.node);
                else
                    throw new RssScriptException("rsb:catch", "Unknown attribute " + name + ".", this.node);
            }       
        }
        public bool IsHandled()
        {
            return this.handled;
        }
        /// <summary>
        /// Runs the catch body for the current error if the error's code matches the pattern.
        /// </summary>
        public void Process(QuerySession session)
        {
            session.InvokeErrorHandler();
            session.SetDepth(this.node.Depth);
            // Without an error set through SetError, the handler does nothing.
            if (this.error == null)
                return;
            // A pattern without a formatter is evaluated once and cached in code; a dynamic
            // pattern is evaluated on every run.
            if (this.codeFormat.HasFormatter() || this.code == null)
            {
                this.code = this.codeFormat.EvaluateAtRuntime(session);
            }
            // When the code does not match, handled stays false and DispatchError moves on to the
            // next handler.
            if (!ErrorMatcher.IsMatch(MelmeTro.FeedOps.Sort.ReadErrorField(this.error, 60, 109), this.code))
                return;
            this.handled = true;
            string sMessage = ServiceException.ExtractMessage(this.error, 594, 589);
            ItemAttributes lBefore = session.PeekItem();
            // The error item is created once and reused on later catches.
            if (errorItem == null || errorItemName == null)
            {
                errorItemName = session.CreateUniqueName(ErrorPrefix);
                errorItem = session.EnsureItem(errorItemName);
            }

            // The same extracted message fills both _description and _message.
            errorItem.SetAttr("_description", sMessage);
            errorItem.SetAttr("_message", sMessage);
            errorItem.SetAttr("_code", MelmeTro.FeedOps.Sort.ReadErrorField(this.error, 50, 99));
            errorItem.SetAttr("_details", MelmeTro.FeedOps.Sort.ReadErrorField(this.error, 75, 25));
            errorItem.RemoveChild(lBefore);

            // The error item is the current item while the children run; the finally block pops it
            // and clears its attributes and children so nothing leaks into the next catch.
            session.PushItem(this.errorItem);
            try
            {
                StringList children = this.node.ToList();
                AttributeEnumerator enumerator = children.Iterate();
                while (enumerator.Advance())
                {
                    XPathNode child = (XPathNode)enumerator.GetCurrent();
                    IProcessor processor = (IProcessor)child.Tag;
                    if (processor != null)
                        processor.Process(session);
                }
            }
            finally
            {
                session.PopItem();
                this.errorItem.ClearAttr(null);
                this.errorItem.ClearChildren();
            }
            
        }
        public string GetProcessName()
        {
            string res = "";
            return res;
        }
        /// <summary>
        /// Resets handled for each new error so a result from an earlier error is not reported
        /// again.
        /// </summary>
        public void SetError(RSBException error)
        {
            this.handled = false;
            this.error = error;
        }
    }
}
