/*
 * Implements the rsb:call script keyword: it loads an operation named by the op attribute and runs
 * the keyword's body for each item passed to AddItem. A keyword is built either from the
 * attributes of an XPathNode or from plain strings and callbacks, and Compile emits code that
 * calls the second form with the same values. A run goes through WriteTo, Execute and Prepare,
 * then through AddItem and RunItem, which push the item and run the first, children and finally
 * parts and write formatter output. Prepare pushes service, input, output and meta scopes and sets
 * flags that Execute's finally uses to pop exactly those. Paging, feed collection under an
 * rsbcache URI, cached replay and catch handlers all hook into this same path.
 */
using System;
using System.Collections;
namespace QuadeRix
{
    #region Imports

    using MelmeTro;

    #endregion
    /// <summary>
    /// MelmeTro load operation.
    /// </summary>
    internal sealed class RSBCallKeyWord
        :
        ISyntaxVisitor,
        INodeVisitor,
        IItemReporter
    {
        #region Fields

        protected internal const int DefaultPageSize = 10;



        /// <summary>
        /// The separator attribute value and key
        /// </summary>
        private const string SeparatorKey = "_separator";



        /// <summary>
        /// Name generated in Prepare from MetaKey for MetaElement; null until then, and Execute's
        /// finally checks it to tell whether Prepare reached that step.
        /// </summary>
        protected internal string MetaName;

        /// <summary>
        /// Name generated in Prepare from OutKey for OutElement; like MetaName, non-null only once
        /// Prepare has generated it.
        /// </summary>
        protected internal String OutputName;

        /// <summary>
        /// Expression for the authtype attribute; Prepare maps basic to 0 and digest to 1 in the
        /// request header's MaxItems and rejects any other value.
        /// </summary>
        protected internal FormatParser AuthMode;

        /// <summary>
        /// CatchStatement objects taken from child nodes by AttachChild, kept in the order they
        /// were attached; ProcessException tries them in that order.
        /// </summary>
        protected internal UntypedList ExceptionHandlers;

        /// <summary>
        /// Runs after every item in RunItem, even when the item failed; AttachChild allows only
        /// one.
        /// </summary>
        protected internal FinallyElement FinallyNode;

        /// <summary>
        /// When true, RunChildren hands the current extra item to NotifyBaseService after running
        /// the child nodes; set by SetSaved or by the isSaved argument.
        /// </summary>
        private bool saved;

        /// <summary>
        /// When set, AddItem collects items into the feed instead of running the body. At the end
        /// Execute stores SavedFeedUri under this name in MagicAttrs and runs the body once over
        /// OutElement. Prepare also defaults FeedType to 'feed' when this is set.
        /// </summary>
        public String FeedKey;

        /// <summary>
        /// Set by Execute just before its final AddItem, so that call reaches RunItem and SaveFeed
        /// returns at once. Prepare does not reset it.
        /// </summary>
        protected internal bool FeedWritten;

        /// <summary>
        /// From the return or diff attribute; when set, Execute replays entries from the file it
        /// names through RunItemsList instead of calling Operation.ReadFile.
        /// </summary>
        protected internal FormatParser ReturnExpr;

        /// <summary>
        /// Runs after the operation when no item reached AddItem; the else callback in callState
        /// takes precedence over it.
        /// </summary>
        protected internal ISyntaxVisitor ElseNode;



        /// <summary>
        /// page attribute; it turns paging on only when its evaluated value parses as an integer.
        /// </summary>
        protected internal FormatParser PageExpr;



        /// <summary>
        /// pagesize attribute; on its own it also turns paging on, with page 1 unless a page value
        /// is given.
        /// </summary>
        protected internal FormatParser PageSizeExpr;



        /// <summary>
        /// Set by every AddItem call, including items that paging skips and null items; Execute
        /// uses it to choose between RunLast and RunElse.
        /// </summary>
        protected internal bool HasResponse;

        /// <summary>
        /// False until the first item runs; RunItem runs the first part and uses an empty separator
        /// only while this is false.
        /// </summary>
        protected internal bool SeparatorWritten;

        /// <summary>
        /// Name parsed from the cache or save attribute, or 'feed' when only FeedKey is set. When
        /// non-null, items are collected into SavedFeeds and published by SaveFeedMeta.
        /// </summary>
        protected internal String FeedType;

        /// <summary>
        /// Runs once, just before the children of the first item that reaches RunItem.
        /// </summary>
        protected internal FirstHandler FirstNode;



        /// <summary>
        /// Feed formatter chosen by the format attribute; output is written only when
        /// TemplateStream is also available.
        /// </summary>
        protected internal MelmeTro.GalveMexFormatter Formatter;

        protected internal FormatParser FormatExpr;

        /// <summary>
        /// True when ProcessCache found cached entries for SavedFeedUri and replayed them; Execute
        /// then skips Operation.ReadFile, and SaveFeed stops collecting unless FeedType is set.
        /// </summary>
        protected internal bool IsCachedRun;

        /// <summary>
        /// Merged copy of the attributes of every item named in the in attribute, pushed as the
        /// primary item for the run.
        /// </summary>
        protected internal ChannelInfo InputReference;

        protected internal FormatParser InExpr;

        /// <summary>
        /// One-based count of the items passed to AddItem in this run, including skipped ones;
        /// RunItem publishes it as _index.
        /// </summary>
        protected internal int ItemIndex;

        /// <summary>
        /// Runs after the operation when at least one item reached AddItem and no exception is
        /// pending.
        /// </summary>
        protected internal LastKeyword LastNode;



        /// <summary>
        /// Copied from the owner node's Position and set on the context by WriteTo before each run;
        /// the string constructor leaves it at 1.
        /// </summary>
        protected internal int Level;

        /// <summary>
        /// Keeps all magic attribute values.
        /// Such attributes are _index, _op etc.
        /// _index specifies the current row of the feed.
        /// </summary>
        protected internal ChannelInfo MagicAttrs;

        /// <summary>
        /// Base for the unique meta item name that Prepare generates.
        /// </summary>
        public String MetaKey;

        /// <summary>
        /// Fresh item created under MetaName for this run and pushed as an item scope.
        /// </summary>
        protected internal ChannelInfo MetaElement;

        /// <summary>
        /// Name under which the meta item is exposed; defaults to '_meta' when no meta attribute is
        /// given.
        /// </summary>
        protected internal FormatParser MetaExpr;

        /// <summary>
        /// httpMethod attribute, copied into the header's Description; the node constructor rejects
        /// it without the in attribute.
        /// </summary>
        protected internal FormatParser HttpMethodExpr;

        /// <summary>
        /// Script node this keyword belongs to; the string constructor never sets it, so it stays
        /// null there.
        /// </summary>
        protected internal XPathNode Owner;

        /// <summary>
        /// Item found under the meta name before the run; Execute's finally passes it back under
        /// that name.
        /// </summary>
        protected internal ChannelInfo MetaItem;

        /// <summary>
        /// Item found under the out name before the run; Execute's finally passes it back under
        /// that name, as with MetaItem.
        /// </summary>
        protected internal ChannelInfo OutItem;

        /// <summary>
        /// Per-run item under OutputName, pushed as the extra item and bound to the out name during
        /// the run; the cache and return replay paths reuse it for each entry.
        /// </summary>
        protected internal ChannelInfo OutElement;

        protected internal FormatParser OutExpr;

        /// <summary>
        /// Resource loaded by Prepare from the op value; Execute calls its ReadFile unless a return
        /// replay or a cached replay took its place.
        /// </summary>
        public ITransferHandler Operation;

        protected internal String ExtraName;

        /// <summary>
        /// Required expression. Prepare evaluates it for the _op attribute, the operation lookup,
        /// the header Link and the feed URI, and RunItemsList evaluates it again.
        /// </summary>
        public FormatParser OpExpr;



        /// <summary>
        /// http_headers attribute, copied into the header's Title.
        /// </summary>
        protected internal FormatParser HttpHeadersExpr;



        /// <summary>
        /// Base for the unique out item name that Prepare generates.
        /// </summary>
        public String OutKey;

        /// <summary>
        /// 'page' attribute integer value.
        /// </summary>
        protected internal int PageCount;

        /// <summary>
        /// pagesize attribute integer value.
        /// </summary>
        protected internal int PageSize;

        /// <summary>
        /// True when page parsed as an integer or pagesize was given; AddItem then skips items
        /// outside the current page.
        /// </summary>
        protected internal bool IsPaged;

        /// <summary>
        /// password attribute, copied into the header's Author; it must come together with user and
        /// authtype.
        /// </summary>
        protected internal FormatParser PasswordExpr;

        /// <summary>
        /// Exception left over after the catch handlers ran. RunItem rethrows it at the end of the
        /// item, and Execute rethrows it at the end of its finally, after all scopes are popped.
        /// </summary>
        protected internal MelmeTro.RSBException PendingException;

        /// <summary>
        /// These scope flags are reset at the start of Prepare and set right after each matching
        /// push. Execute's finally therefore pops only what was pushed, even when Prepare fails
        /// part way.
        /// </summary>
        protected internal bool HasOpened;

        protected internal bool HasInputScope;

        protected internal bool HasOutScope;

        protected internal bool HasOutputScope;

        /// <summary>
        /// Target for formatter output, taken from the context's config source in Prepare.
        /// </summary>
        protected internal InputStream TemplateStream;

        /// <summary>
        /// Feed being collected: entry 0 is a copy of the top item, and later entries are copies of
        /// the extra item at each save. Prepare creates it only when FeedType is set or paging is
        /// on.
        /// </summary>
        protected internal UntypedList SavedFeeds;

        /// <summary>
        /// rsbcache URI built in Prepare from the feed type, the op and the input query;
        /// ProcessCache looks it up and SaveFeedMeta publishes under it.
        /// </summary>
        protected internal String SavedFeedUri;

        /// <summary>
        /// user attribute, copied into the header's Category; it must come together with password
        /// and authtype.
        /// </summary>
        protected internal FormatParser UserExpr;

        /// <summary>
        /// authtoken attribute; Prepare copies its value into the header's Language and into
        /// context.Format.E for the run.
        /// </summary>
        protected internal FormatParser AuthTokenExpr;

        /// <summary>
        /// Value read in Prepare before authtoken can change it, and written back in Execute's
        /// finally.
        /// </summary>
        private string savedAuthToken;



        /// <summary>
        /// Source file of the script; RunItemsList reads its content for the FeedCacheWriter.
        /// </summary>
        private string fileBeingParsed;

        /// <summary>
        /// proxyPort attribute, passed through ParseIntOrZero into the header's RetryCount.
        /// </summary>
        private FormatParser ProxyPortExpr;



        /// <summary>
        /// proxyPassword attribute, copied into the header's Version; it is one of the three proxy
        /// credentials that must appear together.
        /// </summary>
        private FormatParser ProxyPasswordExpr;



        /// <summary>
        /// proxySSLType attribute; Prepare maps auto, always, never and tunnel to EndIndex 0 to 3.
        /// </summary>
        private FormatParser ProxySslTypeExpr;

        /// <summary>
        /// Delegate from the string constructor that replaces running the owner's child nodes; when
        /// it is set, RunChildren also skips the saved notification.
        /// </summary>
        private ItemCallback childrenCallback;

        #endregion

        /// <summary>
        /// Holds the request settings in Header plus several expressions and callbacks. Primary is
        /// the separator, Secondary the proxy host, Pivot the proxy user, Mask the proxy auth type,
        /// Label the raw ignoreprefix text and Tag the working directory. Cursor, Window, Frame and
        /// Buffer are the first, last, else and exception callbacks.
        /// </summary>
        private SecretSubkeyPacket.SubkeyFields callState;

        #region Constructors

        /// <summary>
        /// Reads the node's attributes into expressions and rejects unknown or inconsistent ones.
        /// Evaluation waits for Prepare, because values may contain formatters that resolve
        /// differently on each run.
        /// </summary>
        public RSBCallKeyWord(XPathNode node)
        {
            callState = new SecretSubkeyPacket.SubkeyFields();
            this.MetaName = null;
            this.OutputName = null;
            this.AuthMode = null;
            this.FinallyNode = null;
            this.saved = false;
            this.FeedKey = null;
            this.FeedWritten = false;
            this.ElseNode = null;
            this.SeparatorWritten = false;
            this.FeedType = null;
            this.FirstNode = null;
            this.Formatter = null;
            this.FormatExpr = null;
            IsCachedRun = false;
            this.ItemIndex = 0;
            this.LastNode = null;
            this.Level = 1;
            MagicAttrs = new ChannelInfo("rsb:call magicattrs");
            MetaKey = "_meta";
            Operation = null;
            ExtraName = null;
            OutKey = "_out";
            PageCount = 1;
            PageSize = -1;
            IsPaged = false;
            PendingException = null;
            TemplateStream = null;
            SavedFeeds = null;
            SavedFeedUri = null;
            savedAuthToken = null;
            this.callState.Header = new ServiceSettings();
            this.callState.Primary = null;
            this.callState.Tag = null;
            fileBeingParsed = null;
            this.callState.Secondary = null;
            ProxyPortExpr = null;
            this.callState.Pivot = null;
            ProxyPasswordExpr = null;
            this.callState.Mask = null;
            ProxySslTypeExpr = null;
            this.callState.Cursor = null;
            this.callState.Window = null;
            this.callState.Frame = null;
            childrenCallback = null;
            this.callState.Buffer = null;
            Owner = node;
            this.HasResponse = false;
            // Overrides the default level of 1 set above.
            Level = Owner.Position;
            // The working directory and the source file come from the owner's scope here; the
            // string constructor takes them as arguments instead.
            this.callState.Tag = Owner.scope.jjp;
            fileBeingParsed = Owner.scope.jjo;
            ExceptionHandlers = new UntypedList();
            // Default meta name, replaced if a meta attribute is present.
            MetaExpr = new FormatParser("_meta", Owner);

            for (var attrIterator = node.Namespaces.GetIterator(); attrIterator.HasNext();)
            {
                var entry = (ServerEntry)attrIterator.Next();
                object key = entry.GetKey();
                string value = (string)entry.GetExtra();
                // Attributes with empty values are ignored as if absent, so an empty op still
                // fails the required-op check below.
                if (RsbUtilities.IsNullOrEmpty(value))
                {
                    continue;
                }

                // Each recognised key creates a FormatParser bound to the owner. The first
                // matching branch wins, and a key that matches none is rejected at the end of the
                // chain.
                if (TextHelper2.Matches<string, string>(TransferEventsBase.EncodeValue<string>((string)key, '\u036B', 880), "op", 841, 881))
                {
                    OpExpr = new FormatParser(value, Owner);
                }
                else
                {
                    // in and input are synonyms; so are out and output, return and diff, and cache
                    // and save.
                    if (TextCodec.EqualsIgnoreCase(key as string, "in") || TextCodec.EqualsIgnoreCase(key as string, "input"))
                    {
                        InExpr = new FormatParser(value, Owner);
                    }
                    else
                    {
                        if (TextCodec.EqualsIgnoreCase(key as string, "out") || TextCodec.EqualsIgnoreCase(key as string, "output"))
                        {
                            OutExpr = new FormatParser(value, Owner);
                        }
                        else
                        {
                            if (TextCodec.EqualsIgnoreCase(key as string, "meta"))
                            {
                                MetaExpr = new FormatParser(value, Owner);
                            }
                            else
                            {
                                if (TextCodec.EqualsIgnoreCase(key as string, "return") || TextCodec.EqualsIgnoreCase(key as string, "diff"))
                                {
                                    ReturnExpr = new FormatParser(value, Owner);
                                }
                                else
                                {
                                    if (TextCodec.EqualsIgnoreCase(key as string, "format"))
                                    {
                                        FormatExpr = new FormatParser(value, Owner);
                                    }
                                    else
                                    {
                                        if (TextCodec.EqualsIgnoreCase(key as string, "cache") || TextCodec.EqualsIgnoreCase(key as string, "save"))
                                        {
                                            // cache and save take a plain name rather than an
                                            // expression. It must parse to a ColumnReader that is
                                            // not an attribute and not empty, and its Value
                                            // becomes FeedType.
                                            object parsed = RsbUtilities.ParseUri(value);
                                            if (!(parsed is ColumnReader && !(parsed as ColumnReader).IsAttribute && !(parsed as ColumnReader).IsEmpty))
                                            {
                                                throw new RsbScriptException("rsb:call", PathAndCryptoSupport.JoinPaths<string, string>("Invalid attribute name in feed parameter of rsb:call. Name used :", value, 850, 885), Owner);
                                            }

                                            FeedType = ((ColumnReader)parsed).Value;
                                        }
                                        else
                                        {
                                            if (TextCodec.EqualsIgnoreCase(key as string, "page"))
                                            {
                                                PageExpr = new FormatParser(value, Owner);
                                            }
                                            else
                                            {
                                                if (TextCodec.EqualsIgnoreCase(key as string, "ignoreprefix"))
                                                {
                                                    // ignoreprefix is stored as raw text; Prepare splits
                                                    // it on commas.
                                                    this.callState.Label = value;
                                                }
                                                else
                                                {
                                                    if (TextCodec.EqualsIgnoreCase(key as string, "user"))
                                                    {
                                                        UserExpr = new FormatParser(value, Owner);
                                                    }
                                                    else
                                                    {
                                                        if (TextCodec.EqualsIgnoreCase(key as string, "authtoken"))
                                                        {
                                                            AuthTokenExpr = new FormatParser(value, Owner);
                                                        }
                                                        else
                                                        {
                                                            if (TextCodec.EqualsIgnoreCase(key as string, "httpMethod"))
                                                            {
                                                                HttpMethodExpr = new FormatParser(value, Owner);
                                                            }
                                                            else
                                                            {
                                                                if (TextCodec.EqualsIgnoreCase(key as string, "password"))
                                                                {
                                                                    PasswordExpr = new FormatParser(value, Owner);
                                                                }
                                                                else
                                                                {
                                                                    if (TextHelper2.Matches<string, string>(key as string, "sep", 539, 547))
                                                                    {
                                                                        this.callState.Primary = new FormatParser(value, Owner);
                                                                    }
                                                                    else
                                                                    {
                                                                        if (TextCodec.EqualsIgnoreCase(key as string, "http_headers"))
                                                                        {
                                                                            HttpHeadersExpr = new FormatParser(value, Owner);
                                                                        }
                                                                        else
                                                                        {
                                                                            if (TextCodec.EqualsIgnoreCase(key as string, "authtype"))
                                                                            {
                                                                                AuthMode = new FormatParser(value, Owner);
                                                                                // Literal values are checked here. Values with
                                                                                // formatters can only be checked once Prepare has
                                                                                // evaluated them, and Prepare repeats the test then.
                                                                                if (!AuthMode.HasFormatters() && !TextCodec.EqualsIgnoreCase(value, "basic") && !TextCodec.EqualsIgnoreCase(value, "digest"))
                                                                                {
                                                                                    throw new RsbScriptException("http:auth", "Only 'basic' and 'digest' authentication schemes are supported in this version.", Owner);
                                                                                }
                                                                            }
                                                                            else
                                                                            {
                                                                                if (TextCodec.EqualsIgnoreCase(key as string, "pagesize"))
                                                                                {
                                                                                    PageSizeExpr = new FormatParser(value, Owner);
                                                                                }
                                                                                else
                                                                                {
                                                                                    if (TextCodec.EqualsIgnoreCase(key as string, "item"))
                                                                                    {
                                                                                        // item sets in and out to the same expression, so
                                                                                        // input and output name one item; it is rejected
                                                                                        // when an in or out key was already handled.
                                                                                        if (null != InExpr || null != OutExpr)
                                                                                        {
                                                                                            throw new RsbScriptException("rsb:call", "Either parameters in & out or parameter item can be specified, not both.", Owner);
                                                                                        }

                                                                                        InExpr = new FormatParser(value, Owner);
                                                                                        OutExpr = new FormatParser(value, Owner);
                                                                                    }
                                                                                    else
                                                                                    {
                                                                                        if (TextCodec.EqualsIgnoreCase(key as string, "proxyHost"))
                                                                                        {
                                                                                            this.callState.Secondary = new FormatParser(value, Owner);
                                                                                        }
                                                                                        else
                                                                                        {
                                                                                            if (TextCodec.EqualsIgnoreCase(key as string, "proxyPort"))
                                                                                            {
                                                                                                ProxyPortExpr = new FormatParser(value, Owner);
                                                                                            }
                                                                                            else
                                                                                            {
                                                                                                if (TextCodec.EqualsIgnoreCase(key as string, "proxyuser"))
                                                                                                {
                                                                                                    this.callState.Pivot = new FormatParser(value, Owner);
                                                                                                }
                                                                                                else
                                                                                                {
                                                                                                    if (TextCodec.EqualsIgnoreCase(key as string, "proxyPassword"))
                                                                                                    {
                                                                                                        ProxyPasswordExpr = new FormatParser(value, Owner);
                                                                                                    }
                                                                                                    else
                                                                                                    {
                                                                                                        if (TextCodec.EqualsIgnoreCase(key as string, "proxyAuthType"))
                                                                                                        {
                                                                                                            this.callState.Mask = new FormatParser(value, Owner);
                                                                                                            if (!this.callState.Mask.HasFormatters() && !TextCodec.EqualsIgnoreCase(value, "basic") && !TextCodec.EqualsIgnoreCase(value, "digest"))
                                                                                                            {
                                                                                                                throw new RsbScriptException("proxy:auth", "Only 'basic' and 'digest' authentication schemes are supported in this version.", Owner);
                                                                                                            }
                                                                                                        }
                                                                                                        else
                                                                                                        {
                                                                                                            if (TextCodec.EqualsIgnoreCase(key as string, "proxySSLType"))
                                                                                                            {
                                                                                                                ProxySslTypeExpr = new FormatParser(value, Owner);
                                                                                                                // The raw value goes through the same EncodeValue
                                                                                                                // step that Prepare applies to the evaluated value
                                                                                                                // before comparing.
                                                                                                                value = TransferEventsBase.EncodeValue<string>(value, '\u01D4', 463);
                                                                                                                if (!ProxySslTypeExpr.HasFormatters() && !TextHelper2.Matches<string, string>(value, "auto", 50, 10) && !TextHelper2.Matches<string, string>(value, "always", 293, 285) && !TextHelper2.Matches<string, string>(value, "never", 36, 28) && !TextHelper2.Matches<string, string>(value, "tunnel", 494, 470))
                                                                                                                {
                                                                                                                    throw new RsbScriptException("proxy:ssl", "Only 'automatic', 'always', 'never' and 'tunnel' proxy types are supported in this version.", Owner);
                                                                                                                }
                                                                                                            }
                                                                                                            else
                                                                                                            {
                                                                                                                // Any key outside the handled list stops
                                                                                                                // construction.
                                                                                                                throw new RsbScriptException("rsb:call", "Unknown keyword parameter " + (string)key + ".", Owner);
                                                                                                            }
                                                                                                        }
                                                                                                    }
                                                                                                }
                                                                                            }
                                                                                        }
                                                                                    }
                                                                                }
                                                                            }
                                                                        }
                                                                    }
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // Operation is still null at this point, so in effect this requires op.
            if (Operation == null && OpExpr == null)
            {
                throw new RsbScriptException("rsb:call", "The parameter op must be specified.", Owner);
            }

            // httpMethod is rejected unless in is also given.
            if (HttpMethodExpr != null && InExpr == null)
            {
                throw new RsbScriptException("http:method", "Input item (parameter in) must be specified when HttpMethod parameter is used. ", Owner);
            }

            // user, password and authtype must be given all together or not at all; for example,
            // user and password without authtype throw here.
            if ((UserExpr != null || PasswordExpr != null || AuthMode != null) && !(UserExpr != null && PasswordExpr != null && AuthMode != null))
            {
                throw new RsbScriptException("http:auth", "All the parameters 'user', 'password' and 'auth' are required for http authentication.", Owner);
            }

            // The proxy credentials follow the same all-or-none rule: proxyuser, proxyPassword and
            // proxyAuthType.
            if ((this.callState.Pivot != null || ProxyPasswordExpr != null || this.callState.Mask != null) && !(this.callState.Pivot != null && ProxyPasswordExpr != null && this.callState.Mask != null))
            {
                throw new RsbScriptException("proxy:auth", "All the parameters 'proxyuser', 'password' and 'proxyauth' are required for proxy authentication.", Owner);
            }
        }



        /// <summary>
        /// Stores the created feed to the cache.
        /// </summary>
        /// <param name="context"> an execution context</param>
        protected internal void SaveFeed(ScriptContext context)
        {
            ChannelInfo savedItem;
            // && binds tighter than ||, so this returns when the feed was already written, or when
            // there is no feed type and either paging is off or the items came from the cache.
            // With FeedType set, collection also happens on a cached run.
            if (FeedType == null && (!this.IsPaged || IsCachedRun) || this.FeedWritten)
            {
                return;
            }

            // The first call stores a copy of the top item as entry 0; ProcessCache later treats
            // entry 0 specially and replays entries from index 1.
            if (SavedFeeds.CountItems() == 0)
            {
                savedItem = new ChannelInfo("rsb:call saved feed - meta");
                savedItem.CopyFrom(context.PeekTopItem(), false);
                SavedFeeds.InsertValueAt(0, savedItem);
            }

            // Later entries copy the current extra item. Any exception in this step is swallowed,
            // so a failed copy or store does not stop the run.
            try
            {
                savedItem = new ChannelInfo("rsb:call saved_feed");
                savedItem.CopyFrom(context.PeekExtraItem(), false);
                SessionHandler.CollectState<System.Collections.ArrayList, object>(SavedFeeds, savedItem, 157, 248);
            }
            catch (System.Exception)
            {
            }
        }



        /// <summary>
        /// Controls the NotifyBaseService call in RunChildren.
        /// </summary>
        public void SetSaved(bool value)
        {
            saved = value;
        }



        public bool ReadSaved()
        {
            var value = saved;
            return value;
        }



        /// <summary>
        /// Appends the node to the owner without checking its kind, unlike AttachChild.
        /// </summary>
        public void AddChild(XPathNode node)
        {
            Owner.AppendChild(node);
        }



        /// <summary>
        /// Writes the formatter's feed header once per run, before any item. The top item carries
        /// an operation attribute with the _op value only for the FeedStart call, and the finally
        /// clears it even when writing fails. An IOException becomes an RSBException carrying the
        /// underlying message.
        /// </summary>
        protected internal void WriteFormattedStart(ScriptContext context)
        {
            ChannelInfo topItem;
            if (this.Formatter != null && TemplateStream != null)
            {
                topItem = context.PeekTopItem();
                topItem.AddAttribute("operation", MagicAttrs.ResolveAttribute("_op", true));
                try
                {
                    object text = this.Formatter.FeedStart(new ItemWrapper(context.PeekTopItem()), (string[])null);
                    if (!RsbUtilities.IsNullOrEmpty((string)text))
                    {
                        TemplateStream.uOW(DataCodec.EncodeDefault(text as string));
                    }
                }
                catch (System.IO.IOException ex)
                {
                    throw new MelmeTro.RSBException("rsb:call", PathAndCryptoSupport.JoinPaths<string, string>("Could not write the formatted output as RSBTemplate response. The write failed becasue of the following error. ", ProtocolException.GetMessage(ex), 939, 908));
                }
                finally
                {
                    topItem.SetAttributeValues("operation", (UntypedList)null);
                }
            }
        }



        /// <summary>
        /// Writes the formatter's closing text after the operation and before the last or else
        /// part; empty output writes nothing.
        /// </summary>
        protected internal void WriteFormattedEnd()
        {
            object text;
            if (this.Formatter == null || TemplateStream == null)
            {
                return;
            }

            try
            {
                text = this.Formatter.FeedEnd();
                if (!RsbUtilities.IsNullOrEmpty((string)text))
                {
                    TemplateStream.uOW(DataCodec.EncodeDefault(text as string));
                }
            }
            catch (System.IO.IOException)
            {
                throw new MelmeTro.RSBException("rsb:call", "Unable to write feed formatter output to template stream.");
            }
        }



        /// <summary>
        /// Calls Finish and SetLevel on the context before Execute, so the level matches the
        /// owner's Position for every run.
        /// </summary>
        public void WriteTo(ScriptContext context)
        {
            context.Finish();
            context.SetLevel(this.Level);
            RSBCallKeyWord.Execute(this, context);
        }



        /// <summary>
        /// Runs one call from start to end. Prepare sits inside the outer try but outside the inner
        /// catches, so its errors bypass the catch handlers yet still reach the finally.
        /// RSBExceptions from the item phase go to ProcessException, and any other exception ends
        /// the call, wrapped with the op name. Afterwards the formatter end is written, the last or
        /// else part runs, the feed is published, and the scopes Prepare opened are closed.
        /// </summary>
        public static void Execute(RSBCallKeyWord keyword, ScriptContext context)
        {
            object opName;
            try
            {
                keyword.Prepare(context);
                keyword.WriteFormattedStart(context);
                try
                {
                    // A return or diff value replays entries from a file instead of reading the
                    // operation.
                    if (keyword.ReturnExpr != null)
                    {
                        keyword.RunItemsList(context);
                    }
                    else
                    {
                        // On a paged run, a cached copy of the feed may replace the operation call
                        // entirely.
                        if (keyword.IsPaged)
                        {
                            keyword.ProcessCache(context);
                        }

                        if (!keyword.IsCachedRun)
                        {
                            keyword.Operation.ReadFile(context, false);
                        }
                    }
                }
                catch (BreakOutsideLoopException)
                {
                }
                catch (MelmeTro.RSBException ex)
                {
                    // A break outside any loop ends item processing quietly. Other script errors
                    // go to the catch handlers, which may leave a PendingException.
                    if (!(ex is BreakOutsideLoopException))
                    {
                        keyword.ProcessException(ex, context);
                    }
                }
                catch (System.Exception ex)
                {
                    // The op name is read back from MagicAttrs for the message; when it is absent,
                    // the text reads 'Operation failed with the error: ...'.
                    opName = keyword.MagicAttrs.ResolveAttribute("_op", true);
                    if ((string)opName == null)
                    {
                        opName = "";
                    }
                    else
                    {
                        opName = PathAndCryptoSupport.JoinPaths<string, string>((string)opName, " ", 126, 89);
                    }

                    throw new RsbScriptException("rsb:call", "Operation " + (string)opName + "failed with the error: " + ProtocolException.GetMessage(ex), keyword.Owner);
                }

                // Reached only when the item phase did not throw a non-RSB exception, since that
                // case leaves through the throw above.
                keyword.WriteFormattedEnd();
                try
                {
                    // HasResponse, set by any AddItem call, selects the last part; otherwise the
                    // else part runs. Both are skipped when an exception is already pending.
                    if (keyword.PendingException == null)
                    {
                        if (keyword.HasResponse)
                        {
                            keyword.RunLast(context);
                        }

                        if (!keyword.HasResponse)
                        {
                            keyword.RunElse(context);
                        }
                    }
                }
                catch (MelmeTro.RSBException ex)
                {
                    keyword.ProcessException(ex, context);
                }

                // The feed is published only after a run with no pending exception that collected
                // one: either a feed type is set, or paging is on and the items did not come from
                // the cache.
                if ((keyword.FeedType != null || (keyword.IsPaged && !keyword.IsCachedRun)) && keyword.PendingException == null)
                {
                    keyword.SaveFeedMeta(context);
                }

                // With a feed key, the body runs one last time over OutElement, with the feed URI
                // available under the key. FeedWritten makes this AddItem go to RunItem rather
                // than SaveFeed.
                if (null != keyword.FeedKey)
                {
                    keyword.MagicAttrs.AddAttribute(keyword.FeedKey, keyword.SavedFeedUri);
                    keyword.FeedWritten = true;
                    keyword.AddItem(context, keyword.OutElement);
                }
            }
            finally
            {
                // Each pop is guarded by the flag Prepare set right after the matching push.
                if (keyword.HasOpened)
                {
                    context.PopService();
                }

                if (keyword.HasInputScope)
                {
                    context.PopPrimaryItem();
                }

                if (keyword.HasOutputScope)
                {
                    context.PopExtraItem();
                }

                // OutputName and MetaName are non-null only once Prepare has generated them.
                if (null != keyword.OutputName)
                {
                    context.GetObjects().E(keyword.OutputName);
                }

                if (null != keyword.MetaName)
                {
                    context.GetObjects().E(keyword.MetaName);
                }

                if (keyword.HasOutScope)
                {
                    context.PopItem();
                }

                // Writes back the value read at the start of Prepare, including when authtoken
                // changed it.
                context.Format.E = keyword.savedAuthToken;
                // Link is cleared at the start of Prepare and set just before RegisterOperation,
                // so unregistering happens only when registration was reached.
                if (null != keyword.callState.Header.Link)
                {
                    context.UnregisterOperation(keyword.callState.Header);
                }

                // During the run, the out and meta names were passed with OutElement and
                // MetaElement. Here they are passed again with the items captured before the run.
                // The name expressions are evaluated afresh at this point.
                if (null != keyword.OutExpr && null != keyword.OutItem)
                {
                    var itemName = RsbUtilities.NormalizeItemName(keyword.OutExpr.EvaluateRequired(context));
                    context.GetObjects().b(itemName, keyword.OutItem);
                }

                if (null != keyword.MetaExpr && null != keyword.MetaItem)
                {
                    var itemName = RsbUtilities.NormalizeItemName(keyword.MetaExpr.EvaluateRequired(context));
                    context.GetObjects().b(itemName, keyword.MetaItem);
                }

                // Thrown last, so every scope above is already closed.
                if (null != keyword.PendingException)
                {
                    throw keyword.PendingException;
                }
            }
        }



        /// <summary>
        /// A callback from the string constructor takes precedence over a node attached from the
        /// script; RunLast and RunElse follow the same rule.
        /// </summary>
        protected internal void RunFirst(ScriptContext context)
        {
            if (this.callState.Cursor != null)
            {
                this.callState.Cursor(context);
            }
            else
            {
                if (this.FirstNode != null)
                {
                    this.FirstNode.WriteTo(context);
                }
            }
        }



        /// <summary>
        /// Called from Execute when HasResponse is true and no exception is pending.
        /// </summary>
        protected internal void RunLast(ScriptContext context)
        {
            if (this.callState.Window != null)
            {
                this.callState.Window(context);
            }
            else
            {
                if (this.LastNode != null)
                {
                    this.LastNode.WriteTo(context);
                }
            }
        }



        /// <summary>
        /// Called from Execute when no item reached AddItem and no exception is pending.
        /// </summary>
        protected internal void RunElse(ScriptContext context)
        {
            if (this.callState.Frame != null)
            {
                this.callState.Frame(context);
            }
            else
            {
                if (this.ElseNode != null)
                {
                    this.ElseNode.WriteTo(context);
                }
            }
        }



        /// <summary>
        /// Runs the body for the current item, either through the children callback or through each
        /// child node's visitor in order. Child nodes without a visitor are skipped, and nodes that
        /// AttachChild removed are no longer among the children.
        /// </summary>
        protected internal void RunChildren(ScriptContext context)
        {
            if (childrenCallback != null)
            {
                childrenCallback(context);
            }
            else
            {
                if (Owner != null)
                {
                    ISyntaxVisitor child;
                    UntypedList children = (UntypedList)Owner.CollectNodes();
                    for (var childIterator = children.GetIterator(); childIterator.HasNext();)
                    {
                        var childNode = (XPathNode)childIterator.Next();
                        child = (ISyntaxVisitor)childNode.pendingValue;
                        if (child != null)
                        {
                            child.WriteTo(context);
                        }
                    }
                }

                // Only on the node path: when saved is true, the current extra item goes to
                // NotifyBaseService after the children have run.
                if (this.saved)
                {
                    context.NotifyBaseService(context.PeekExtraItem());
                }
            }
        }



        /// <summary>
        /// The count and HasResponse change before any filtering, so skipped items still count
        /// toward paging and still select the last part over else. Example: with PageCount 2 and
        /// PageSize 10, items 11 to 20 pass; item 10 fails the first test (10 &lt;= 10) and item 21
        /// fails the second (21 &gt; 20).
        /// </summary>
        public void AddItem(ScriptContext context, ChannelInfo item)
        {
            this.ItemIndex++;
            this.HasResponse = true;
            if (this.IsPaged && (this.ItemIndex <= (PageCount - 1) * PageSize || this.ItemIndex > PageCount * PageSize))
            {
                return;
            }

            // A null item is counted but runs nothing.
            if (item == null)
            {
                return;
            }

            // Before the feed is written, items are only collected into SavedFeeds; the body runs
            // later, once, from Execute.
            if (null != this.FeedKey && !this.FeedWritten)
            {
                SaveFeed(context);
            }
            else
            {
                this.RunItem(context, item);
            }
        }



        /// <summary>
        /// Runs the body for one item. It publishes _index and _separator, pushes the item as both
        /// primary and extra item, and runs the first part only before the first item. It then runs
        /// the children, the formatter output and feed collection. A break ends just this item, and
        /// script errors go to the catch handlers.
        /// </summary>
        protected internal void RunItem(ScriptContext context, ChannelInfo item)
        {
            MagicAttrs.AddAttribute("_index", MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", (Object)(this.ItemIndex), 684, 673));
            string separator;
            try
            {
                // The default separator is a comma, and the sep attribute replaces it. The first
                // item always gets an empty separator, so three items see '', ',' and ','.
                separator = ",";
                if (null != this.callState.Primary)
                {
                    separator = this.callState.Primary.EvaluateRequired(context);
                }

                context.PushPrimaryItem(item);
                context.PushExtraItem(item);
                if (!this.SeparatorWritten)
                {
                    this.RunFirst(context);
                    separator = "";
                }

                this.SeparatorWritten = true;
                MagicAttrs.AddAttribute("_separator", separator);
                this.RunChildren(context);
                if (null != this.Formatter && TemplateStream != null)
                {
                    this.WriteItem(item);
                }

                this.SaveFeed(context);
            }
            catch (BreakException)
            {
            }
            catch (MelmeTro.RSBException ex)
            {
                this.ProcessException(ex, context);
            }
            finally
            {
                // The finally part runs even when the item failed. The nested finally makes sure
                // the attributes are cleared and both pushes undone even if the finally part
                // throws.
                try
                {
                    if (FinallyNode != null)
                    {
                        FinallyNode.WriteTo(context);
                    }
                }
                finally
                {
                    // Clears every attribute of the item, so values do not carry over if the same
                    // object is reported again.
                    item.RemoveAttribute("*");
                    context.PopPrimaryItem();
                    context.PopExtraItem();
                    // The field is cleared before the rethrow, so Execute's finally does not throw
                    // the same exception a second time.
                    if (PendingException != null)
                    {
                        var pending = PendingException;
                        PendingException = null;
                        throw pending;
                    }
                }
            }
        }



        /// <summary>
        /// Formats a copy made by ChannelInfo.Copy before RunItem clears the item's attributes.
        /// Empty output writes nothing, and an IOException becomes an RSBException with the
        /// underlying message.
        /// </summary>
        protected internal void WriteItem(ChannelInfo item)
        {
            object text;
            if (this.Formatter != null && TemplateStream != null)
            {
                try
                {
                    text = this.Formatter.FormatItem(new ItemWrapper(ChannelInfo.Copy(item, false)));
                    if (!RsbUtilities.IsNullOrEmpty((string)text))
                    {
                        TemplateStream.uOW(DataCodec.EncodeDefault(text as string));
                    }
                }
                catch (System.IO.IOException ex)
                {
                    throw new MelmeTro.RSBException("rsb:call", PathAndCryptoSupport.JoinPaths<string, string>("Could not write the formatted output as RSBTemplate response. The write failed becasue of the following error. ", ProtocolException.GetMessage(ex), 840, 879));
                }
            }
        }



        /// <summary>
        /// Gives the exception to the exception callback when there is one and returns the
        /// callback's result. Otherwise each catch handler, in order, receives the exception and
        /// runs, stopping at the first that reports it caught. If none reports it caught, it is
        /// left in PendingException for RunItem or Execute to rethrow. This path itself returns
        /// true.
        /// </summary>
        protected internal bool ProcessException(RSBException ex, ScriptContext context)
        {
            if (this.callState.Buffer != null)
            {
                return this.callState.Buffer(ex, context);
            }

            bool caught = false;
            try
            {
                for (int index = 0; index < ExceptionHandlers.CountItems(); index++)
                {
                    var handler = (CatchStatement)ExceptionHandlers.GetAt(index);
                    handler.SetException(ex);
                    handler.WriteTo(context);
                    if (caught = handler.HasCaught())
                    {
                        break;
                    }
                }
            }
            catch (MelmeTro.RSBException handlerException)
            {
                PendingException = handlerException;
            }

            if (!caught)
            {
                PendingException = ex;
            }

            return true;
        }



        /// <summary>
        /// Evaluates every expression for this run and opens the scopes the body sees. Per-run
        /// state is reset first, because the same object serves each run. The operation is loaded
        /// and the request header filled before RegisterOperation. Paging is settled before the
        /// feed URI is built, and the input, output and meta items are pushed last, each followed
        /// by its flag.
        /// </summary>
        protected internal void Prepare(ScriptContext context)
        {
            this.SeparatorWritten = false;
            this.HasResponse = false;
            this.PendingException = null;
            IsCachedRun = false;
            IsPaged = false;
            this.ItemIndex = 0;
            HasOutputScope = false;
            HasInputScope = false;
            HasOutScope = false;
            HasOpened = false;
            // The current auth token is remembered before an authtoken attribute overrides it, and
            // before the operation loads. Execute restores it in its finally block.
            this.savedAuthToken = context.Format.E;
            this.callState.Header.Link = null;
            // Only failures while loading the operation are rethrown with the op name; an error
            // from evaluating the op expression is not wrapped.
            IEquatable<string> opName = OpExpr.EvaluateRequired(context);
            try
            {
                MagicAttrs.AddAttribute("_op", opName as string);
                this.Operation = RsbUtilities.OpenResourceFromUrl(context, this.callState.Tag, opName as string);
            }
            catch (MelmeTro.RSBException ex)
            {
                throw new RsbScriptException("rsb:call", MelmeTro.RnifportOps.ReceiveFile.ConcatStrings<string, string, string, string>("Unable to load the operation ", (string)opName, ".", TarArchiveComponent.GetExceptionMessage<MelmeTro.RSBException>(ex, 920, 913), '\u02A8', 652), Owner);
            }

            // A feed key without a cache or save attribute collects into the default feed type
            // 'feed'.
            if (null != this.FeedKey && null == this.FeedType)
            {
                FeedType = "feed";
            }

            if (null != UserExpr)
            {
                this.callState.Header.Category = UserExpr.EvaluateRequired(context);
            }

            if (null != PasswordExpr)
            {
                this.callState.Header.Author = PasswordExpr.EvaluateRequired(context);
            }

            if (null != AuthTokenExpr)
            {
                this.callState.Header.Language = AuthTokenExpr.EvaluateRequired(context);
                context.Format.E = this.callState.Header.Language;
            }

            if (null != HttpMethodExpr)
            {
                this.callState.Header.Description = HttpMethodExpr.EvaluateRequired(context);
            }

            // Repeats the constructor's authtype check now that values with formatters are
            // evaluated: basic gives MaxItems 0, digest gives 1, and anything else throws.
            if (null != AuthMode)
            {
                var authType = AuthMode.EvaluateRequired(context);
                if (TextCodec.EqualsIgnoreCase(authType as string, "basic"))
                {
                    this.callState.Header.MaxItems = 0;
                }
                else
                {
                    if (TextCodec.EqualsIgnoreCase(authType as string, "digest"))
                    {
                        this.callState.Header.MaxItems = 1;
                    }
                    else
                    {
                        throw new RsbScriptException("http:auth", "Only 'basic' and 'digest' authentication schemes are supported in this version.", Owner);
                    }
                }
            }

            if (null != this.HttpHeadersExpr)
            {
                this.callState.Header.Title = this.HttpHeadersExpr.EvaluateRequired(context);
            }

            if (null != this.callState.Secondary)
            {
                this.callState.Header.Format = this.callState.Secondary.EvaluateRequired(context);
            }

            if (null != ProxyPortExpr)
            {
                this.callState.Header.RetryCount = RsbUtilities.ParseIntOrZero(ProxyPortExpr.EvaluateRequired(context));
            }

            if (null != this.callState.Pivot)
            {
                this.callState.Header.Namespace = this.callState.Pivot.EvaluateRequired(context);
            }

            if (null != ProxyPasswordExpr)
            {
                this.callState.Header.Version = ProxyPasswordExpr.EvaluateRequired(context);
            }

            // Same mapping as authtype, stored in StartIndex.
            if (null != this.callState.Mask)
            {
                var proxyAuthType = this.callState.Mask.EvaluateRequired(context);
                if (TextCodec.EqualsIgnoreCase(proxyAuthType as string, "basic"))
                {
                    this.callState.Header.StartIndex = 0;
                }
                else
                {
                    if (TextCodec.EqualsIgnoreCase(proxyAuthType as string, "digest"))
                    {
                        this.callState.Header.StartIndex = 1;
                    }
                    else
                    {
                        throw new RsbScriptException("proxy:auth", "Only 'basic' and 'digest' authentication schemes are supported in this version.", Owner);
                    }
                }
            }

            // proxySSLType maps auto, always, never and tunnel to EndIndex 0, 1, 2 and 3, after
            // the same EncodeValue step the constructor uses.
            if (null != ProxySslTypeExpr)
            {
                string sslType = ProxySslTypeExpr.EvaluateRequired(context);
                sslType = TransferEventsBase.EncodeValue<string>(sslType, '\u0225', 574);
                if (TextHelper2.Matches<string, string>(sslType, "auto", 130, 186))
                {
                    this.callState.Header.EndIndex = 0;
                }
                else if (TextHelper2.Matches<string, string>(sslType, "always", 801, 793))
                {
                    this.callState.Header.EndIndex = 1;
                }
                else if (TextHelper2.Matches<string, string>(sslType, "never", 183, 143))
                {
                    this.callState.Header.EndIndex = 2;
                }
                else if (TextHelper2.Matches<string, string>(sslType, "tunnel", 145, 169))
                {
                    this.callState.Header.EndIndex = 3;
                }
                else
                {
                    throw new RsbScriptException("proxy:ssl", "Only 'automatic', 'always', 'never' and 'tunnel' proxy types are supported in this version.", Owner);
                }
            }

            // op is evaluated again here for the header Link; Execute's finally undoes the
            // registration.
            this.callState.Header.Link = OpExpr.EvaluateRequired(context);
            context.RegisterOperation(this.callState.Header);
            // With page alone, a parsable value turns paging on even when it is zero or negative.
            // A positive value gets a page size of 10, or the pagesize value when that is
            // positive, and a non-numeric page leaves paging off. Example: page '3' with no
            // pagesize keeps items 21 to 30.
            if (null != PageExpr)
            {
                var pageValue = PageExpr.EvaluateRequired(context);
                if (RsbUtilities.IsParsableInt(pageValue as string))
                {
                    PageCount = RsbUtilities.ParseIntOrZero(pageValue as string);
                    if (PageCount > 0)
                    {
                        PageSize = 10;
                        if (null != PageSizeExpr)
                        {
                            var pageSizeValue = PageSizeExpr.EvaluateRequired(context);
                            var size = RsbUtilities.ParseIntOrZero((string)pageSizeValue);
                            if (size > 0)
                            {
                                PageSize = size;
                            }
                        }
                    }

                    IsPaged = true;
                }
            }

            // When pagesize is given, paging is turned on and PageCount and PageSize are
            // recomputed, overriding the block above. A missing or non-numeric page becomes 1, and
            // a size that is not positive becomes 10. Example: pagesize '25' alone gives page 1
            // with items 1 to 25.
            if (null != PageSizeExpr)
            {
                var pageValue = null != PageExpr ? PageExpr.EvaluateRequired(context) : "1";
                if (RsbUtilities.IsParsableInt(pageValue as string))
                {
                    PageCount = RsbUtilities.ParseIntOrZero((string)pageValue);
                }
                else
                {
                    PageCount = 1;
                }

                var pageSizeValue = PageSizeExpr.EvaluateRequired(context);
                var size = RsbUtilities.ParseIntOrZero((string)pageSizeValue);
                if (size > 0)
                {
                    PageSize = size;
                }
                else
                {
                    PageSize = 10;
                }

                IsPaged = true;
            }

            if (null != FormatExpr)
            {
                this.Formatter = context.GetFeedFormatter(FormatExpr.EvaluateRequired(context));
            }

            // From here on scopes are opened, and each flag is set right after its push so
            // Execute's finally can undo exactly these.
            context.PushService(this);
            HasOpened = true;
            TemplateStream = context.GetConfigSource();
            // A fresh name is generated from OutKey for each run, so OutElement is a new item
            // under that generated name.
            this.OutputName = context.GenerateUniqueName(this.OutKey);
            OutElement = context.GetOrCreateItem(OutputName);
            // ignoreprefix is split on commas and set on OutElement only when it yields at least
            // one token.
            if (null != this.callState.Label)
            {
                UntypedList prefixes = (UntypedList)RsbUtilities.SplitTokens(this.callState.Label, ",");
                if (prefixes.CountItems() > 0)
                {
                    OutElement.SetValues(prefixes);
                }
            }

            OutElement.SortChildren();
            OutElement.RemoveChild(MagicAttrs);
            this.MetaName = context.GenerateUniqueName(MetaKey);
            MetaElement = context.GetOrCreateItem(MetaName);
            // Input items are merged into InputReference. Names are walked from last to first, so
            // for an attribute present in several items, the first-listed item's values are set
            // last. A name that does not resolve to a ChannelInfo throws.
            if (null != InExpr)
            {
                var inputNames = (UntypedList)RsbUtilities.SplitTokens(TransferEventsBase.EncodeValue<string>(InExpr.EvaluateRequired(context), '\u02B9', 674), null);
                InputReference = new ChannelInfo("rsb:call input_reference");
                for (var nameIndex = inputNames.CountItems() - 1; nameIndex >= 0; nameIndex--)
                {
                    var inputItem = context.FindItem((string)inputNames.GetAt(nameIndex));
                    if (!(inputItem is ChannelInfo))
                    {
                        throw new RsbScriptException("rsb:call", TransferPump.ReplaceText<string, string, string>("Item ", InExpr.EvaluateRequired(context), " used as an input item does not exist.", '\u00E6', '\u00ED'), Owner);
                    }

                    var attrNames = (UntypedList)((ChannelInfo)inputItem).FindChildren("*", true);
                    for (var attrIndex = 0; attrIndex < attrNames.CountItems(); attrIndex++)
                    {
                        string attrName = (string)attrNames.GetAt(attrIndex);
                        var attrValues = ((ChannelInfo)inputItem).FindValues(attrName, true);
                        InputReference.SetAttributeValues(attrName, (UntypedList)attrValues);
                    }
                }
            }

            // The visible out name is bound to OutElement for the run, and the item previously
            // under that name is kept in OutItem for Execute's finally. The meta block below does
            // the same with MetaElement and MetaItem.
            if (null != OutExpr)
            {
                var outName = RsbUtilities.NormalizeItemName(OutExpr.EvaluateRequired(context));
                OutItem = context.GetOrCreateItem(outName);
                OutElement.RemoveChild(OutItem);
                context.GetObjects().b(outName, OutElement);
            }

            if (null != MetaExpr)
            {
                var metaName = RsbUtilities.NormalizeItemName(MetaExpr.EvaluateRequired(context));
                MetaItem = context.GetOrCreateItem(metaName);
                MetaElement.RemoveChild(MetaItem);
                context.GetObjects().b(metaName, MetaElement);
            }

            if (FeedType != null || IsPaged)
            {
                SavedFeeds = new UntypedList();
                SavedFeedUri = TransferPump.ReplaceText<string, string, string>(FeedType, "/", OpExpr.EvaluateRequired(context), '\u0198', '\u0193');
                var query = RsbUtilities.BuildQueryString(context.PeekPrimaryItem());
                if (!TextHelper2.Matches<string, string>(query, "", 164, 147))
                {
                    var questionMark = SocketSupport.IndexOfChar<string>(SavedFeedUri, '?', 185, 255);
                    SavedFeedUri = TransferPump.ReplaceText<string, string, string>(SavedFeedUri, questionMark == -1 ? "?" : "&", query, '\u0301', '\u034A');
                }

                SavedFeedUri = PathAndCryptoSupport.JoinPaths<string, string>("rsbcache://local/mem/", RsbUtilities.EncodeTextUtf8(SavedFeedUri), 739, 708);
            }

            if (null != InputReference)
            {
                context.PushPrimaryItem(InputReference);
                HasInputScope = true;
            }

            if (null != OutElement)
            {
                context.PushExtraItem(OutElement);
                HasOutputScope = true;
            }

            if (null != MetaElement)
            {
                context.PushItem(MetaElement);
                HasOutScope = true;
            }

            OutElement.RemoveChild(context.PeekPrimaryItem());
        }



        /// <summary>
        /// Replays a feed held in the System.Web cache for SavedFeedUri, and returns at once when
        /// GetCurrentContext yields null. The list must hold more than one entry. Entry 0 goes into
        /// a new ChannelInfo pushed for the replay, and entries 1 onward are each placed first
        /// among OutElement's children for one NotifyService call. Example: a list of meta, a and b
        /// gives two notifications. A hit sets IsCachedRun, so Execute skips the operation.
        /// </summary>
        protected internal void ProcessCache(ScriptContext context)
        {
            UntypedList cached;
            ChannelInfo metaItem;
            if (null == ContextProvider.GetCurrentContext('\u0168', '\u010C'))
            {
                return;
            }

            cached = (UntypedList)lJT.Q<System.Web.Caching.Cache, string>(PacketSink.t<System.Web.HttpContext>(ContextProvider.GetCurrentContext('\u010F', '\u016B'), '\u025C', '\u0267'), SavedFeedUri, 923, 907);
            if (null != cached && cached.CountItems() > 1)
            {
                IsCachedRun = true;
                try
                {
                    metaItem = new ChannelInfo();
                    metaItem.RemoveChild((ChannelInfo)cached.GetAt(0));
                    context.PushItem(metaItem);
                    for (int feedIndex = 1; feedIndex < cached.CountItems(); feedIndex++)
                    {
                        var feedItem = (ChannelInfo)cached.GetAt(feedIndex);
                        OutElement.GetChildren().InsertValue(feedItem, 0);
                        try
                        {
                            context.NotifyService(OutElement);
                        }
                        finally
                        {
                            // Removed in a finally, so OutElement's children return to their
                            // earlier state even when NotifyService throws.
                            OutElement.GetChildren().RemoveIndex(0);
                        }
                    }
                }
                finally
                {
                    context.PopItem();
                }
            }
        }



        /// <summary>
        /// Serves the return and diff path. A read-only FeedCacheWriter over the script source and
        /// the op processes the file resolved from the return value. Each entry from index 1 onward
        /// is copied into OutElement, passed to NotifyService, then cleared so the next entry
        /// starts empty; entry 0 is skipped.
        /// </summary>
        protected internal void RunItemsList(ScriptContext context)
        {
            FeedCacheWriter cacheWriter = new FeedCacheWriter(RsbUtilities.ReadContentOrNull(fileBeingParsed), OpExpr.EvaluateRequired(context));
            cacheWriter.CacheMode = FeedCacheWriter.ModeNone;
            cacheWriter.CachePolicy = FeedCacheWriter.PolicyAlways;
            cacheWriter.CacheFile = RsbUtilities.ResolveFullPath(context, ReturnExpr.EvaluateRequired(context));
            cacheWriter.IsReadOnly = true;
            cacheWriter.Process(context);
            for (var itemIndex = 1; itemIndex < cacheWriter.GetCount(); itemIndex++)
            {
                this.OutElement.CopyFrom(cacheWriter.GetItemAt(itemIndex), false);
                context.NotifyService(OutElement);
                OutElement.RemoveAttribute("*");
            }
        }



        /// <summary>
        /// Moves special child nodes out of the owner's children so RunChildren does not run them
        /// as body. Catch handlers are appended in order, and else, first and last each replace any
        /// earlier one. A second finally throws, and other nodes stay ordinary children.
        /// </summary>
        public void AttachChild(XPathNode node)
        {
            if (node.pendingValue is CatchStatement)
            {
                Owner.RemoveChild(node);
                ExceptionHandlers.Push(node.pendingValue);
            }
            else if (node.pendingValue is ElseElement)
            {
                Owner.RemoveChild(node);
                ElseNode = (ElseElement)node.pendingValue;
            }
            else if (node.pendingValue is FirstHandler)
            {
                Owner.RemoveChild(node);
                FirstNode = (FirstHandler)node.pendingValue;
            }
            else if (node.pendingValue is LastKeyword)
            {
                Owner.RemoveChild(node);
                LastNode = (LastKeyword)node.pendingValue;
            }
            else if (node.pendingValue is FinallyElement)
            {
                if (null == this.FinallyNode)
                {
                    this.FinallyNode = (FinallyElement)node.pendingValue;
                }
                else
                {
                    throw new RsbScriptException("rsb:script", "rsb:finally can not be repeated within a rsb:script section.", Owner);
                }

                Owner.RemoveChild(node);
            }
        }



        /// <summary>
        /// Publishes a collected feed. The _feeds item gets SavedFeedUri under the NamespaceUri of
        /// the parsed feed type, and SavedFeeds is passed to the context's outputs under that URI.
        /// When only paging is on and FeedType is null, nothing is published.
        /// </summary>
        protected internal void SaveFeedMeta(ScriptContext context)
        {
            object parsed, feeds;
            if (FeedType != null)
            {
                parsed = RsbUtilities.ParseUri(FeedType);
                feeds = context.GetOrCreateItem("_feeds");
                (feeds as ChannelInfo).TrySetAttribute(((ColumnReader)parsed).NamespaceUri, SavedFeedUri);
                context.outputs.b(SavedFeedUri, SavedFeeds);
            }
        }



        /// <summary>
        /// Builds the keyword from plain strings and delegates; this is the form that code emitted
        /// by Compile calls. Non-null strings become expressions with no owner node, and the
        /// callbacks replace the first, children, last, else and catch parts. None of the node
        /// constructor's attribute checks run here.
        /// </summary>
        public RSBCallKeyWord(string op, string input, string output, string meta, string returnValue, string format, string feed, string page, string ignorePrefix, string user, string authToken, string httpMethod, string password, string separator, string httpHeaders, string authType, string pageSize, string workingDirectory, string sourceFile, string proxyHost, string proxyPort, string proxyUser, string proxyPassword, string proxyAuthType, string proxySslType, bool isSaved, ItemCallback firstCallback, ItemCallback childrenHandler, ItemCallback lastCallback, ItemCallback elseCallback, ErrorCallback exceptionCallback)
        {
            callState = new SecretSubkeyPacket.SubkeyFields();
            this.MetaName = null;
            this.OutputName = null;
            this.AuthMode = null;
            this.FinallyNode = null;
            this.saved = false;
            this.FeedKey = null;
            this.FeedWritten = false;
            this.ElseNode = null;
            this.SeparatorWritten = false;
            this.FeedType = null;
            this.FirstNode = null;
            this.Formatter = null;
            this.FormatExpr = null;
            IsCachedRun = false;
            this.ItemIndex = 0;
            this.LastNode = null;
            this.Level = 1;
            MagicAttrs = new ChannelInfo("rsb:call magicattrs");
            MetaKey = "_meta";
            Operation = null;
            ExtraName = null;
            OutKey = "_out";
            PageCount = 1;
            PageSize = -1;
            IsPaged = false;
            PendingException = null;
            TemplateStream = null;
            SavedFeeds = null;
            SavedFeedUri = null;
            savedAuthToken = null;
            this.HasResponse = false;
            ExceptionHandlers = new UntypedList();
            // Owner is never set in this constructor, so this default, like the expressions below,
            // has no node.
            MetaExpr = new FormatParser("_meta", Owner);
            this.callState.Header = new ServiceSettings();
            this.callState.Primary = null;
            callState.Tag = null;
            fileBeingParsed = null;
            this.callState.Secondary = null;
            ProxyPortExpr = null;
            this.callState.Pivot = null;
            ProxyPasswordExpr = null;
            this.callState.Mask = null;
            ProxySslTypeExpr = null;
            this.callState.Cursor = null;
            this.callState.Window = null;
            this.callState.Frame = null;
            childrenCallback = null;
            this.callState.Buffer = null;
            this.callState.Cursor = firstCallback;
            childrenCallback = childrenHandler;
            this.callState.Window = lastCallback;
            this.callState.Frame = elseCallback;
            this.callState.Buffer = exceptionCallback;
            callState.Tag = workingDirectory;
            fileBeingParsed = sourceFile;
            // feed is used directly as the feed type, without the name parsing the node
            // constructor applies.
            FeedType = feed;
            saved = isSaved;
            if (op != null)
            {
                OpExpr = new FormatParser(op, (XPathNode)null);
            }

            if (input != null)
            {
                InExpr = new FormatParser(input, (XPathNode)null);
            }

            if (output != null)
            {
                OutExpr = new FormatParser(output, (XPathNode)null);
            }

            if (meta != null)
            {
                MetaExpr = new FormatParser(meta, (XPathNode)null);
            }

            if (returnValue != null)
            {
                ReturnExpr = new FormatParser(returnValue, (XPathNode)null);
            }

            if (format != null)
            {
                FormatExpr = new FormatParser(format, (XPathNode)null);
            }

            if (page != null)
            {
                PageExpr = new FormatParser(page, (XPathNode)null);
            }

            if (ignorePrefix != null)
            {
                this.callState.Label = ignorePrefix;
            }

            if (user != null)
            {
                UserExpr = new FormatParser(user, (XPathNode)null);
            }

            if (authToken != null)
            {
                AuthTokenExpr = new FormatParser(authToken, (XPathNode)null);
            }

            if (httpMethod != null)
            {
                HttpMethodExpr = new FormatParser(httpMethod, (XPathNode)null);
            }

            if (password != null)
            {
                PasswordExpr = new FormatParser(password, (XPathNode)null);
            }

            if (separator != null)
            {
                this.callState.Primary = new FormatParser(separator, (XPathNode)null);
            }

            if (httpHeaders != null)
            {
                HttpHeadersExpr = new FormatParser(httpHeaders, (XPathNode)null);
            }

            if (pageSize != null)
            {
                PageSizeExpr = new FormatParser(pageSize, (XPathNode)null);
            }

            if (authType != null)
            {
                AuthMode = new FormatParser(authType, (XPathNode)null);
            }

            if (proxyHost != null)
            {
                this.callState.Secondary = new FormatParser(proxyHost, (XPathNode)null);
            }

            if (proxyPort != null)
            {
                ProxyPortExpr = new FormatParser(proxyPort, (XPathNode)null);
            }

            if (proxyUser != null)
            {
                this.callState.Pivot = new FormatParser(proxyUser, (XPathNode)null);
            }

            if (proxyPassword != null)
            {
                ProxyPasswordExpr = new FormatParser(proxyPassword, (XPathNode)null);
            }

            if (proxyAuthType != null)
            {
                this.callState.Mask = new FormatParser(proxyAuthType, (XPathNode)null);
            }

            if (proxySslType != null)
            {
                ProxySslTypeExpr = new FormatParser(proxySslType, (XPathNode)null);
            }
        }



        /// <summary>
        /// Emits a call that recreates this keyword through the string constructor. The argument
        /// list follows that constructor's parameter order, with the working directory and source
        /// file written as calls rather than values, so the two must change together. Each of the
        /// first, children, last, else and catch parts becomes a generated method in that fixed
        /// order, or a null placeholder.
        /// </summary>
        public void Compile(CodeWriter writer)
        {
            UntypedList children;
            if (Owner != null)
            {
                writer.WriteFieldReference(Owner).NewLine();
            }

            writer.Write("RSBCallKeyWord.Exec(").q("RSBCallKeyWord", new object[] {OpExpr, InExpr, OutExpr, MetaExpr, ReturnExpr, FormatExpr, FeedType, PageExpr, this.callState.Label, UserExpr, AuthTokenExpr, HttpMethodExpr, PasswordExpr, this.callState.Primary, HttpHeadersExpr, AuthMode, PageSizeExpr, "getWorkingDirectory()", "getFileBeingParsed()", this.callState.Secondary, ProxyPortExpr, this.callState.Pivot, ProxyPasswordExpr, this.callState.Mask, ProxySslTypeExpr, saved});
            children = (UntypedList)Owner.CollectNodes();
            // True when at least one of the first, children, last or else parts, or a catch
            // handler, exists; otherwise five nulls stand in for the callbacks.
            if (!(FirstNode == null && children.CountItems() <= 0 && LastNode == null && this.ElseNode == null && !(ExceptionHandlers.CountItems() > 0)))
            {
                writer.X(1).Write("/*@*/) {/*@*/").NewLine().Indent();
                if (FirstNode != null)
                {
                    writer.Write("/*@*/protected void execFirst/*@*//*#, delegate#*/(RSBIntContext ").Write(writer.NextTempName()).Write(") throws RSBException {").NewLine().Indent();
                    FirstNode.Compile(writer);
                    writer.Outdent().Write("}").NewLine();
                    writer.D();
                }
                else
                {
                    writer.Write("/*#, null#*/");
                }

                if (children.CountItems() > 0)
                {
                    writer.Write("/*@*/protected void execChildren/*@*//*#, delegate#*/(RSBIntContext ").Write(writer.NextTempName()).Write(") throws RSBException {").NewLine().Indent();
                    for (var childIterator = children.GetIterator(); childIterator.HasNext();)
                    {
                        var childNode = (XPathNode)childIterator.Next();
                        var child = (ISyntaxVisitor)childNode.pendingValue;
                        if (child != null)
                        {
                            child.Compile(writer);
                        }
                    }

                    writer.Outdent().Write("}").NewLine();
                    writer.D();
                }
                else
                {
                    writer.Write("/*#, null#*/");
                }

                if (LastNode != null)
                {
                    writer.Write("/*@*/protected void execLast/*@*//*#, delegate#*/(RSBIntContext ").Write(writer.NextTempName()).Write(") throws RSBException {").NewLine().Indent();
                    LastNode.Compile(writer);
                    writer.Outdent().Write("}").NewLine();
                    writer.D();
                }
                else
                {
                    writer.Write("/*#, null#*/");
                }

                if (this.ElseNode != null)
                {
                    writer.Write("/*@*/protected void execElse/*@*//*#, delegate#*/(RSBIntContext ").Write(writer.NextTempName()).Write(") throws RSBException {").NewLine().Indent();
                    this.ElseNode.Compile(writer);
                    writer.Outdent().Write("}").NewLine();
                    writer.D();
                }
                else
                {
                    writer.Write("/*#, null#*/");
                }

                if (ExceptionHandlers.CountItems() > 0)
                {
                    // The generated exception method runs each compiled catch handler, then throws
                    // the exception when none caught it. The interpreted ProcessException leaves
                    // such an exception pending instead.
                    writer.Write("/*@*/protected boolean processException/*@*//*#, delegate#*/(RSBException exr, RSBIntContext ").Write(writer.NextTempName()).Write(") throws RSBException {").NewLine().Indent();
                    writer.Write("boolean caughtEx = false").EndStatement();
                    writer.Write("/*##if !OFFICE365#*/").NewLine();
                    for (var handlerIndex = 0; handlerIndex < ExceptionHandlers.CountItems(); handlerIndex++)
                    {
                        var handler = ExceptionHandlers.GetAt(handlerIndex);
                        ((CatchStatement)handler).Compile(writer);
                    }

                    writer.Write("/*##endif#*/").NewLine();
                    writer.Write("if(!caughtEx) throw exr").EndStatement();
                    writer.Write("return true").EndStatement();
                    writer.Outdent().Write("}").NewLine().NewLine();
                    writer.D();
                }
                else
                {
                    writer.Write("/*#, null#*/");
                }

                writer.Outdent().Write("/*@*/}/*@*//*#)#*/");
            }
            else
            {
                writer.X(1).Write("/*#, null, null, null, null, null#*/)");
            }

            writer.Write(", ").Write(writer.CurrentIndent()).Write(")").EndStatement();
        }
        #endregion
    }
}
