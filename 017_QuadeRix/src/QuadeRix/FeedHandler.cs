/*
 * Routes feed items produced while a script runs either to a callback supplied by the caller or to
 * a response writer chosen from the context's format string, and can also keep a copy of each item
 * in a list. When there is no callback, the first call to AddItem, Finish or WriteError creates
 * the writer and starts it once through ReadExNonRssFlag, after recording the operation named by
 * the top item's "_opname" attribute. A format with no built-in writer is looked up as a feed
 * formatter. If that lookup fails, rss is used and the error is held until Finish writes it just
 * before WriteEnd closes the output. In callback mode no writer exists, so WriteError rethrows
 * instead of writing.
 */
using System;
using System.Collections;
using MelmeTro;
using MelmeTro.help.mft.pg_apiintromft_rst;
using QuadeRix;

namespace QuadeRix
{
    internal sealed class FeedHandler : IItemReporter
    {
        /// <summary>
        /// Item sink chosen by the caller. When it is non-null, AddItem hands items to it and
        /// CreateWriter is never called, so no response writer is ever built.
        /// </summary>
        private MelmeTro.RSBCallback callback;
        /// <summary>
        /// Becomes true only after a writer exists and ReadExNonRssFlag has been called on it. In
        /// callback mode it stays false, so the start block in AddItem runs again on every call.
        /// </summary>
        private bool started;
        /// <summary>
        /// Set only by CreateWriter when the feed formatter lookup fails. Finish later writes it
        /// through the rss fallback writer.
        /// </summary>
        private MelmeTro.RSBException pendingError;
        /// <summary>
        /// Stays null until CreateItemList(true) is called. While it is null, AddItem collects
        /// nothing.
        /// </summary>
        private UntypedList items;
        /// <summary>
        /// Holds the active writer and the resolved operation; both start out null and are filled
        /// in lazily.
        /// </summary>
        private FeedWriterState writers;
        public FeedHandler(MelmeTro.RSBCallback callback)
        {
            // The state object is created first because the following lines assign its members.
            this.writers = new FeedWriterState();
            this.callback = null;
            this.started = false;
            this.pendingError = null;
            this.writers.Writer = null;
            this.items = null;
            this.writers.Operation = null;
            this.callback = callback;
        }

        /// <summary>
        /// Passing true replaces any existing list with a new empty one, discarding items already
        /// collected. Passing false leaves the current list, or null, untouched.
        /// </summary>
        public void CreateItemList(bool create)
        {
            if (create)
            {
                this.items = new UntypedList();
            }
        }
        /// <summary>
        /// Returns null if CreateItemList(true) was never called.
        /// </summary>
        public UntypedList GetItemList()
        {
            return this.items;
        }
        /// <summary>
        /// Starts the output if needed, then sends one item to the optional list and to either the
        /// callback or the writer. The start block runs before any item is written, so the
        /// operation info and ReadExNonRssFlag always come ahead of the first item.
        /// </summary>
        public void AddItem(ScriptContext context, ChannelInfo item)
        {
            if (!this.started)
            {
                // A writer is only built when there is no callback. With a callback, Writer stays
                // null, so the steps that follow skip the writer.
                if (this.callback == null)
                {
                    this.CreateWriter(context);
                }
                // The operation name comes from the context's top item, not from the item being
                // added.
                ChannelInfo top = context.PeekTopItem() as ChannelInfo;
                string opName = top.ResolveAttribute("_opname", false);
                if (opName != null)
                {
                    // The name is resolved through the format's operation table and cast to
                    // OperationInfo. If no "_opname" attribute exists, Operation keeps whatever
                    // value it had before.
                    this.writers.Operation = (OperationInfo)context.Format.Operations.Get(opName);
                }
                if (!(this.writers.Operation == null))
                {
                    // The operation receives the top item, once per start attempt.
                    this.writers.Operation.WriteInfo(top);
                }
                if (!(this.writers.Writer == null))
                {
                    // The flag is set before ReadExNonRssFlag, so a writer that calls back into
                    // this handler during that call will not be started a second time.
                    this.started = true;
                    this.writers.Writer.ReadExNonRssFlag(context);
                }
            }
            ChannelInfo copy = null;
            // When Format.F is set, the list and the callback get a duplicate of the item, and the
            // "*" attribute is removed from the original that the writer receives.
            if (context.Format.F)
            {
                copy = ChannelInfo.Duplicate(item, false) as ChannelInfo;
                item.RemoveAttribute("*");
            }
            if (!(this.items == null))
            {
                // Without a duplicate, the list gets a separate ChannelInfo copied from the item
                // and wrapped in an ItemWrapper. Changes made to the item afterwards therefore do
                // not reach the collected entry.
                if (copy == null)
                {
                    ChannelInfo clone = new ChannelInfo();
                    clone.CopyFrom(item, false);
                    ItemWrapper wrapper = new ItemWrapper(clone);
                    SessionHandler.CollectState<System.Collections.ArrayList, object>(this.items, wrapper, 309, 336);
                }
                else
                {
                    // The duplicate is added to the list as it is, without an ItemWrapper, unlike
                    // the other branch.
                    SessionHandler.CollectState<System.Collections.ArrayList, object>(this.items, copy, 252, 153);
                }
            }
            // The callback and the writer are exclusive: a callback takes precedence, and the
            // writer is used only when there is no callback.
            if (!(this.callback == null))
            {
                ItemWrapper wrapper = null;
                if (copy == null)
                {
                    // The callback wraps the original item itself, not a copy, when Format.F is
                    // off.
                    wrapper = new ItemWrapper(item);
                }
                else
                {
                    wrapper = new ItemWrapper(copy);
                }
                this.callback.FireItem(wrapper);
            }
            else
            {
                if (!(this.writers.Writer == null))
                {
                    // The writer always gets the original item, which may have had its "*"
                    // attribute removed above.
                    this.writers.Writer.AddItem(context, item);
                }
            }
        }
        /// <summary>
        /// Ends the output. It repeats the start logic so that a writer is created and started even
        /// when no item was ever added. It then writes any deferred formatter error, and finally
        /// calls WriteEnd. In callback mode it does nothing.
        /// </summary>
        public void Finish(ScriptContext context)
        {
            if (!this.started)
            {
                if (this.callback == null)
                {
                    this.CreateWriter(context);
                }
                if (!(this.writers.Writer == null))
                {
                    this.started = true;
                    this.writers.Writer.ReadExNonRssFlag(context);
                }
            }
            // The pending error is written only when a writer exists. Since CreateWriter always
            // falls back to rss after recording the error, that condition holds whenever the error
            // was set.
            if (!(this.pendingError == null || this.writers.Writer == null))
            {
                // This goes through WriteError, which has a non-null writer here and so writes the
                // error instead of throwing it.
                WriteError(context, this.pendingError);
            }
            if (!(this.writers.Writer == null))
            {
                // WriteEnd is the last call made on the writer. A later AddItem would write after
                // the end.
                this.writers.Writer.WriteEnd(context);
            }
        }
        /// <summary>
        /// Picks a writer for the format string in context.Format.p, falling back to rss, and then
        /// sets the response content type. It runs only once, because a non-null Writer skips it,
        /// and only when context.configSource is non-null; otherwise Writer stays null.
        /// </summary>
        private void CreateWriter(ScriptContext context)
        {
            if (this.writers.Writer == null && context.configSource != null)
            {
                // A non-string or missing format yields null, which skips every branch below and
                // ends in the rss fallback.
                string format = context.Format.p as string;
                if (format != null && !TextHelper2.Matches<string, string>(format, "", 881, 838))
                {
                    // Each known format name maps to one writer class. Several names share the
                    // generic ResponseWriter: iqy, infoxml, infocon, info-j, raw_response_bytes,
                    // wsdl, googlegadgetinfo, phoneinfo and null.
                    if (TextHelper2.Matches<string, string>(format, "html", 324, 371))
                    {
                        this.writers.Writer = new HtmlResponseWriter();
                    }
                    else
                    {
                        if (TextHelper2.Matches<string, string>(format, "json", 827, 780))
                        {
                            this.writers.Writer = new JsonResponseWriter();
                        }
                        else
                        {
                            if (TextHelper2.Matches<string, string>(format, "jsonp", 903, 944))
                            {
                                this.writers.Writer = new JsonpResponseWriter();
                            }
                            else
                            {
                                if (TextHelper2.Matches<string, string>(format, "atom", 129, 182))
                                {
                                    this.writers.Writer = new AtomFeedWriter();
                                }
                                else
                                {
                                    if (TextHelper2.Matches<string, string>(format, "rss", 762, 717))
                                    {
                                        this.writers.Writer = (IProgressHandler)new RssFeedWriter();
                                    }
                                    else
                                    {
                                        if (TextHelper2.Matches<string, string>(format, "iqy", 439, 384))
                                        {
                                            this.writers.Writer = (IProgressHandler)new ResponseWriter();
                                        }
                                        else
                                        {
                                            // Both "infoxml" and "infocon" produce the same
                                            // ResponseWriter.
                                            if (TextHelper2.Matches<string, string>(format, "infoxml", 216, 239) || TextHelper2.Matches<string, string>(format, "infocon", 216, 239))
                                            {
                                                this.writers.Writer = (IProgressHandler)new ResponseWriter();
                                            }
                                            else
                                            {
                                                if (TextHelper2.Matches<string, string>(format, "info-j", 156, 171))
                                                {
                                                    this.writers.Writer = new ResponseWriter();
                                                }
                                                else
                                                {
                                                    if (TextHelper2.Matches<string, string>(format, "raw_response_bytes", 527, 568))
                                                    {
                                                        this.writers.Writer = new ResponseWriter();
                                                    }
                                                    else
                                                    {
                                                        if (TextHelper2.Matches<string, string>(format, "console", 707, 756))
                                                        {
                                                            this.writers.Writer = (IProgressHandler)new FeedRenderer();
                                                        }
                                                        else
                                                        {
                                                            if (TextHelper2.Matches<string, string>(format, "dsmetadata", 1019, 972))
                                                            {
                                                                this.writers.Writer = (IProgressHandler)new EdmxMetadataWriter();
                                                            }
                                                            else
                                                            {
                                                                if (TextHelper2.Matches<string, string>(format, "wsdl", 846, 889))
                                                                {
                                                                    this.writers.Writer = (IProgressHandler)new ResponseWriter();
                                                                }
                                                                else
                                                                {
                                                                    if (TextHelper2.Matches<string, string>(format, "googlegadgetinfo", 428, 411))
                                                                    {
                                                                        this.writers.Writer = (IProgressHandler)new ResponseWriter();
                                                                    }
                                                                    else
                                                                    {
                                                                        // "csv" and "tsv" share CsvWriter.
                                                                        if (TextHelper2.Matches<string, string>(format, "csv", 315, 268) || TextHelper2.Matches<string, string>(format, "tsv", 415, 424))
                                                                        {
                                                                            this.writers.Writer = (IProgressHandler)new CsvWriter();
                                                                        }
                                                                        else
                                                                        {
                                                                            if (TextHelper2.Matches<string, string>(format, "soap", 849, 870))
                                                                            {
                                                                                this.writers.Writer = new SoapResponseWriter();
                                                                            }
                                                                            else
                                                                            {
                                                                                if (TextHelper2.Matches<string, string>(format, "odata", 456, 511))
                                                                                {
                                                                                    this.writers.Writer = (IProgressHandler)new ODataFeedWriter();
                                                                                }
                                                                                else
                                                                                {
                                                                                    if (TextHelper2.Matches<string, string>(format, "odata_json", 631, 576))
                                                                                    {
                                                                                        this.writers.Writer = (IProgressHandler)new JsonFeedWriter();
                                                                                    }
                                                                                    else
                                                                                    {
                                                                                        if (TextHelper2.Matches<string, string>(format, "dsdefault", 111, 88))
                                                                                        {
                                                                                            this.writers.Writer = (IProgressHandler)new ServiceDocumentWriter();
                                                                                        }
                                                                                        else
                                                                                        {
                                                                                            if (TextHelper2.Matches<string, string>(format, "dsdefault_json", 380, 331))
                                                                                            {
                                                                                                this.writers.Writer = (IProgressHandler)new JsonServiceDocumentWriter();
                                                                                            }
                                                                                            else
                                                                                            {
                                                                                                if (TextHelper2.Matches<string, string>(format, "odata_action", 827, 780))
                                                                                                {
                                                                                                    this.writers.Writer = (IProgressHandler)new AtomResponseWriter();
                                                                                                }
                                                                                                else
                                                                                                {
                                                                                                    if (TextHelper2.Matches<string, string>(format, "odata_action_json", 61, 10))
                                                                                                    {
                                                                                                        this.writers.Writer = new CollectionWriter();
                                                                                                    }
                                                                                                    else
                                                                                                    {
                                                                                                        if (TextHelper2.Matches<string, string>(format, "phone", 9, 62))
                                                                                                        {
                                                                                                            this.writers.Writer = (IProgressHandler)new PhoneFeedWriter();
                                                                                                        }
                                                                                                        else
                                                                                                        {
                                                                                                            // "phoneinfo" and "null" share the generic
                                                                                                            // ResponseWriter, just like the other response-only
                                                                                                            // names.
                                                                                                            if (TextHelper2.Matches<string, string>(format, "phoneinfo", 222, 233) || TextHelper2.Matches<string, string>(format, "null", 475, 492))
                                                                                                            {
                                                                                                                this.writers.Writer = (IProgressHandler)new ResponseWriter();
                                                                                                            }
                                                                                                            else
                                                                                                            {
                                                                                                                if (TextHelper2.Matches<string, string>(format, "sharepoint", 138, 189))
                                                                                                                {
                                                                                                                    this.writers.Writer = (IProgressHandler)new SharePointSchemaWriter();
                                                                                                                }
                                                                                                                else
                                                                                                                {
                                                                                                                    if (TextHelper2.Matches<string, string>(format, "swagger", 532, 547))
                                                                                                                    {
                                                                                                                        this.writers.Writer = new SwaggerGenerator();
                                                                                                                    }
                                                                                                                    else
                                                                                                                    {
                                                                                                                        // Names not in the built-in list are treated as feed
                                                                                                                        // formatter names and looked up through the context.
                                                                                                                        object formatter = null;
                                                                                                                        try
                                                                                                                        {
                                                                                                                            // Any exception from the lookup is swallowed,
                                                                                                                            // leaving formatter null so the rss fallback and the
                                                                                                                            // deferred error handle the case.
                                                                                                                            formatter = context.GetFeedFormatter(format);
                                                                                                                        }
                                                                                                                        catch (System.Exception)
                                                                                                                        {
                                                                                                                        }
                                                                                                                        if (!((MelmeTro.GalveMexFormatter)formatter == null))
                                                                                                                        {
                                                                                                                            // A formatter that is found is wrapped in
                                                                                                                            // FeedFormatterWriter, so it is driven through the
                                                                                                                            // same writer interface as the built-in writers.
                                                                                                                            this.writers.Writer = (IProgressHandler)new FeedFormatterWriter((MelmeTro.GalveMexFormatter)formatter);
                                                                                                                        }
                                                                                                                        else
                                                                                                                        {
                                                                                                                            // The error is not thrown here. It is kept so that
                                                                                                                            // Finish can report it in the rss output, and the
                                                                                                                            // message names the unmatched format.
                                                                                                                            this.pendingError = new MelmeTro.RSBException("format", "Feed formatter " + format + " could not be found. Using rss to report error.");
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
                    }
                }

                // This is reached for a null format, for a format that matches none of the
                // branches above, and after a failed formatter lookup.
                if (this.writers.Writer == null)
                {
                    this.writers.Writer = (IProgressHandler)new RssFeedWriter();
                    // Format.p is rewritten to "rss" so that later code reading the format,
                    // including the content type call below, agrees with the writer actually
                    // chosen.
                    context.Format.p = "rss";
                }

                // This runs after the fallback rewrite, so the context it receives already holds
                // the final format value.
                RsbUtilities.SetContentTypeByFormat(context);
            }
        }
        /// <summary>
        /// Reports an error through the writer. It first starts the writer, creating it if there is
        /// no callback, in the same way as AddItem. When no writer exists, for example in callback
        /// mode or when configSource is null, the error is thrown to the caller instead.
        /// </summary>
        public void WriteError(ScriptContext context, MelmeTro.RSBException error)
        {
            if (!this.started)
            {
                if (this.callback == null)
                {
                    this.CreateWriter(context);
                }
                if (!(this.writers.Writer == null))
                {
                    this.started = true;
                    this.writers.Writer.ReadExNonRssFlag(context);
                }
            }
            if (!(this.writers.Writer == null))
            {
                this.writers.Writer.WriteError(context, error);
            }
            else
            {
                // The exception is rethrown unchanged, so callback users see the same error object
                // they would otherwise have seen written.
                throw error;
            }
        }
    }
}
