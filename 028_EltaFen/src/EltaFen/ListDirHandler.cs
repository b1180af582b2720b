/*
 * Routes a sequence of FeedData items either to a callback supplied by the caller or to a response
 * writer chosen from the requested output format, and can also collect them into a list. The first
 * call to WriteItem, Complete or HandleError does a one-time setup. Without a callback, that setup
 * builds the writer through CreateWriter, calls qD on it and sets HasMore so the setup is not
 * repeated. CreateWriter can record a format failure in the shared state instead of throwing.
 * Complete later reports that failure through the RSS writer that was put in its place, and then
 * calls qx on the writer. HandleError writes an error through the writer, or rethrows it when no
 * writer exists.
 */
using System;
using System.Collections;
using MelmeTro;
using MelmeTro.FileOps.ListDir;

namespace EltaFen
{

    internal sealed class ListDirHandler : FeedBase
    {
        /// <summary>
        /// When non-null, every item is fired to this callback and CreateWriter is never called, so
        /// no writer exists and HandleError rethrows every error it is given.
        /// </summary>
        private RSBCallback callback;

        /// <summary>
        /// Looked up from the "_opname" value of a popped output and kept between calls, so an
        /// output without that value reuses the last operation found rather than clearing it.
        /// </summary>
        private OperationInfo operation;

        /// <summary>
        /// Shared by all methods. HasMore marks that setup has run, EntryList holds the chosen
        /// writer, Error holds a format failure from CreateWriter, and Options holds the collected
        /// items.
        /// </summary>
        private ListingState state = new ListingState();

        /// <summary>
        /// Every state field starts cleared and only the callback comes from the caller. Passing
        /// null selects writer output, in which case the format in context.Options.E decides the
        /// writer on first use.
        /// </summary>
        public ListDirHandler(RSBCallback itemCallback)
        {
            callback = null;
            state.HasMore = false;
            state.Error = null;
            state.EntryList = null;
            state.Options = null;
            operation = null;
            callback = itemCallback;
        }

        /// <summary>
        /// Passing true starts a new empty collection and drops any earlier one. Passing false
        /// leaves the current collection untouched, so it stays null if collecting was never
        /// enabled and WriteItem then skips collecting.
        /// </summary>
        public void ResetItems(bool enable)
        {
            if (enable)
            {
                state.Options = new ObjectList();
            }
        }

        /// <summary>
        /// Returns null unless ResetItems(true) was called; otherwise it returns the live list that
        /// WriteItem keeps appending to.
        /// </summary>
        public ObjectList GetItems()
        {
            return state.Options;
        }

        /// <summary>
        /// Each item passes through optional conversion, optional collection, and then goes to
        /// exactly one destination: the callback if present, else the writer if one exists. If
        /// neither exists, the item is only collected, when collecting is enabled.
        /// </summary>
        public void WriteItem(BusContext context, FeedData data)
        {
            // With a callback set, no writer is created and HasMore never becomes true, so this
            // block runs for every item, popping an output from the context and looking up the
            // operation each time.
            if (!state.HasMore)
            {
                if (callback == null)
                {
                    CreateWriter(context);
                }
                // The popped output is cast to FeedData to read "_opname". The result of
                // context.Options.k.X for that name is cast to OperationInfo, and its info element
                // is written into the same output.
                object output = context.PopOutput();
                string opName = ((FeedData)output).yC("_opname", false) as string;
                if (opName != null)
                {
                    operation = (OperationInfo)context.Options.k.X(opName);
                }
                if (operation != null)
                {
                    operation.WriteInfoElement(output as FeedData);
                }
                // qD is called once per handler. If no writer could be made because context.Source
                // was null, HasMore stays false and the next call retries CreateWriter.
                if (state.EntryList != null)
                {
                    state.HasMore = true;
                    state.EntryList.qD(context);
                }
            }
            FeedData converted = null;
            // When bnz is set, a converted FeedData is made by FeedData.i before data is changed
            // by qw("*"). The converted item is what gets collected and fired to the callback. The
            // writer branch at the end still receives data itself, after qw has run.
            if (context.Options.bnz)
            {
                converted = FeedData.i(data, false);
                data.qw("*");
            }
            // Collecting happens only after ResetItems(true). It runs before the item reaches the
            // callback or writer, so GetItems sees the item even if a later step throws.
            bool flag = state.Options != null;
            if (flag)
            {
                flag = (converted == null);
                if (flag)
                {
                    // Without conversion, the collected entry is a new FeedData filled from data
                    // by ye and wrapped in an RssBusItem. With conversion, the converted FeedData
                    // is added as is, without a wrapper.
                    FeedData copy = new FeedData();
                    copy.ye(data, false);
                    RssBusItem item = new RssBusItem(copy);
                    ArchiveStreamService.StorageUri.AddEntry<ArrayList, object>(state.Options, item, 503, 497);
                }
                else
                {
                    ArchiveStreamService.StorageUri.AddEntry<ArrayList, object>(state.Options, converted, 997, 995);
                }
            }
            // The callback takes precedence; when it is set, the writer branch is skipped entirely
            // even if collecting is enabled.
            bool flag2 = callback != null;
            if (flag2)
            {
                RSBItem feedItem = null;
                bool flag3 = converted == null;
                if (flag3)
                {
                    feedItem = new RssBusItem(data);
                }
                else
                {
                    feedItem = new RssBusItem(converted);
                }
                callback.FireItem(feedItem);
            }
            else
            {
                // A null writer here means no callback and no writer was built, for example
                // because context.Source was null; the item is then not written anywhere.
                bool flag4 = state.EntryList != null;
                if (flag4)
                {
                    state.EntryList.yD(context, data);
                }
            }
        }

        /// <summary>
        /// Finishes the output. Example: with format "foo" and no formatter of that name,
        /// CreateWriter stores an error and uses RSS. Items are still written through RSS as they
        /// arrive. Here HasMore is already true, so the error is written through yj, and qx is then
        /// called. With no items at all, the setup below runs first, so the same sequence still
        /// happens.
        /// </summary>
        public void Complete(BusContext context)
        {
            // Setup is repeated here so that a listing with zero items still gets a writer and its
            // qD call before finishing.
            if (!state.HasMore)
            {
                if (callback == null)
                {
                    CreateWriter(context);
                }
                if (state.EntryList != null)
                {
                    state.HasMore = true;
                    state.EntryList.qD(context);
                }
            }
            // A stored format error is only reported when a writer exists. Without one, the error
            // is neither thrown nor written.
            if (state.Error != null && state.EntryList != null)
            {
                HandleError(context, state.Error);
            }
            // qx is called last, after any error has been written, and only when a writer exists.
            if (state.EntryList != null)
            {
                state.EntryList.qx(context);
            }
        }

        /// <summary>
        /// Does nothing when a writer already exists or context.Source is null. With a null Source,
        /// EntryList stays null, items are not written anywhere, and HandleError rethrows.
        /// </summary>
        private void CreateWriter(BusContext context)
        {
            if (state.EntryList == null && context.Source != null)
            {
                // A null or empty format skips all matching. EntryList then stays null and the RSS
                // default below applies.
                string text = context.Options.E;
                if (text != null && !S3FileService.S3Location.StringEquals<string, string>(text, "", 51, 73))
                {
                    // Names are compared in this order and the first match wins. Several names
                    // (iqy, infoxml, info-j, raw_response_bytes, wsdl, googlegadgetinfo,
                    // phoneinfo, null) all get a plain ResponseWriter, and csv and tsv both get
                    // CsvResponseWriter.
                    if (S3FileService.S3Location.StringEquals<string, string>(text, "html", 426, 464))
                    {
                        state.EntryList = new HtmlTableWriter();
                    }
                    else
                    {
                        if (S3FileService.S3Location.StringEquals<string, string>(text, "json", 297, 339))
                        {
                            state.EntryList = new JsonResponseWriter();
                        }
                        else
                        {
                            if (S3FileService.S3Location.StringEquals<string, string>(text, "jsonp", 642, 760))
                            {
                                state.EntryList = new JsonpWriter();
                            }
                            else
                            {
                                if (S3FileService.S3Location.StringEquals<string, string>(text, "atom", 235, 145))
                                {
                                    state.EntryList = new AtomFeedWriter2();
                                }
                                else
                                {
                                    if (S3FileService.S3Location.StringEquals<string, string>(text, "rss", 371, 265))
                                    {
                                        state.EntryList = new RssResponseWriter();
                                    }
                                    else
                                    {
                                        if (S3FileService.S3Location.StringEquals<string, string>(text, "iqy", 160, 218))
                                        {
                                            state.EntryList = new ResponseWriter();
                                        }
                                        else
                                        {
                                            if (S3FileService.S3Location.StringEquals<string, string>(text, "infoxml", 883, 777))
                                            {
                                                state.EntryList = new ResponseWriter();
                                            }
                                            else
                                            {
                                                if (S3FileService.S3Location.StringEquals<string, string>(text, "info-j", 90, 32))
                                                {
                                                    state.EntryList = new ResponseWriter();
                                                }
                                                else
                                                {
                                                    if (S3FileService.S3Location.StringEquals<string, string>(text, "raw_response_bytes", 178, 200))
                                                    {
                                                        state.EntryList = new ResponseWriter();
                                                    }
                                                    else
                                                    {
                                                        if (S3FileService.S3Location.StringEquals<string, string>(text, "console", 778, 880))
                                                        {
                                                            state.EntryList = new ConsoleReporter();
                                                        }
                                                        else
                                                        {
                                                            if (S3FileService.S3Location.StringEquals<string, string>(text, "dsmetadata", 812, 854))
                                                            {
                                                                state.EntryList = new ODataMetadataWriter();
                                                            }
                                                            else
                                                            {
                                                                if (S3FileService.S3Location.StringEquals<string, string>(text, "wsdl", 1000, 914))
                                                                {
                                                                    state.EntryList = new ResponseWriter();
                                                                }
                                                                else
                                                                {
                                                                    if (S3FileService.S3Location.StringEquals<string, string>(text, "googlegadgetinfo", 414, 484))
                                                                    {
                                                                        state.EntryList = new ResponseWriter();
                                                                    }
                                                                    else
                                                                    {
                                                                        if (S3FileService.S3Location.StringEquals<string, string>(text, "csv", 224, 154) || S3FileService.S3Location.StringEquals<string, string>(text, "tsv", 962, 952))
                                                                        {
                                                                            state.EntryList = new CsvResponseWriter();
                                                                        }
                                                                        else
                                                                        {
                                                                            if (S3FileService.S3Location.StringEquals<string, string>(text, "soap", 623, 533))
                                                                            {
                                                                                state.EntryList = new SoapResponseWriter();
                                                                            }
                                                                            else
                                                                            {
                                                                                if (S3FileService.S3Location.StringEquals<string, string>(text, "odata", 810, 848))
                                                                                {
                                                                                    state.EntryList = new AtomFeedWriter();
                                                                                }
                                                                                else
                                                                                {
                                                                                    if (S3FileService.S3Location.StringEquals<string, string>(text, "odata_json", 365, 279))
                                                                                    {
                                                                                        state.EntryList = new JsonFeedWriter();
                                                                                    }
                                                                                    else
                                                                                    {
                                                                                        if (S3FileService.S3Location.StringEquals<string, string>(text, "dsdefault", 635, 513))
                                                                                        {
                                                                                            state.EntryList = new ServiceDocumentWriter();
                                                                                        }
                                                                                        else
                                                                                        {
                                                                                            if (S3FileService.S3Location.StringEquals<string, string>(text, "dsdefault_json", 347, 289))
                                                                                            {
                                                                                                state.EntryList = new JsonServiceDocumentWriter();
                                                                                            }
                                                                                            else
                                                                                            {
                                                                                                if (S3FileService.S3Location.StringEquals<string, string>(text, "odata_action", 60, 70))
                                                                                                {
                                                                                                    state.EntryList = new AtomFeedWriter3();
                                                                                                }
                                                                                                else
                                                                                                {
                                                                                                    if (S3FileService.S3Location.StringEquals<string, string>(text, "odata_action_json", 395, 497))
                                                                                                    {
                                                                                                        state.EntryList = new CollectionResponseWriter();
                                                                                                    }
                                                                                                    else
                                                                                                    {
                                                                                                        if (S3FileService.S3Location.StringEquals<string, string>(text, "phone", 996, 926))
                                                                                                        {
                                                                                                            state.EntryList = new HtmlPageWriter();
                                                                                                        }
                                                                                                        else
                                                                                                        {
                                                                                                            if (S3FileService.S3Location.StringEquals<string, string>(text, "phoneinfo", 318, 324) || S3FileService.S3Location.StringEquals<string, string>(text, "null", 1013, 911))
                                                                                                            {
                                                                                                                state.EntryList = new ResponseWriter();
                                                                                                            }
                                                                                                            else
                                                                                                            {
                                                                                                                if (S3FileService.S3Location.StringEquals<string, string>(text, "sharepoint", 947, 969))
                                                                                                                {
                                                                                                                    state.EntryList = new SchemaGenerator();
                                                                                                                }
                                                                                                                else
                                                                                                                {
                                                                                                                    if (S3FileService.S3Location.StringEquals<string, string>(text, "swagger", 328, 306))
                                                                                                                    {
                                                                                                                        state.EntryList = new SwaggerGenerator();
                                                                                                                    }
                                                                                                                    else
                                                                                                                    {
                                                                                                                        // A name not in the list is treated as a custom
                                                                                                                        // formatter name and resolved through
                                                                                                                        // context.GetFeedFormatter; a found formatter is
                                                                                                                        // wrapped in an XmlFeedWriter.
                                                                                                                        GalveMexFormatter galveMexFormatter = null;
                                                                                                                        // Any exception from the lookup is discarded, so a
                                                                                                                        // failing lookup takes the same path as one that
                                                                                                                        // returns null.
                                                                                                                        try
                                                                                                                        {
                                                                                                                            galveMexFormatter = context.GetFeedFormatter(text);
                                                                                                                        }
                                                                                                                        catch (Exception)
                                                                                                                        {
                                                                                                                        }
                                                                                                                        bool flag = galveMexFormatter != null;
                                                                                                                        if (flag)
                                                                                                                        {
                                                                                                                            state.EntryList = new XmlFeedWriter(galveMexFormatter);
                                                                                                                        }
                                                                                                                        else
                                                                                                                        {
                                                                                                                            // The failure is stored instead of thrown. EntryList
                                                                                                                            // stays null, so the default below puts an RSS
                                                                                                                            // writer in place and Complete later writes this
                                                                                                                            // error through it.
                                                                                                                            state.Error = new RSBException("format", "Feed formatter " + text + " could not be found. Using rss to report error.");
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
                // Covers both an empty format and an unknown one, so once context.Source is
                // non-null, a writer always exists when this method returns.
                bool flag2 = state.EntryList == null;
                if (flag2)
                {
                    state.EntryList = new RssResponseWriter();
                    // The format option is rewritten to "rss" so that later readers of
                    // context.Options.E see the format actually used, not the one requested.
                    context.Options.E = "rss";
                }
                // bh runs after every writer choice, the RSS fallback included, but only on the
                // path where Source was non-null and no writer existed on entry.
                ValueConverter.bh(context);
            }
        }

        /// <summary>
        /// Runs the same one-time setup as WriteItem, so an error raised before any item still gets
        /// a writer and its qD call before the error is written.
        /// </summary>
        public void HandleError(BusContext context, RSBException error)
        {
            if (!state.HasMore)
            {
                if (callback == null)
                {
                    CreateWriter(context);
                }
                if (state.EntryList != null)
                {
                    state.HasMore = true;
                    state.EntryList.qD(context);
                }
            }
            // With a callback, or with a null context.Source, there is no writer, so the error
            // goes back to the caller as an exception instead of into the output.
            if (state.EntryList != null)
            {
                state.EntryList.yj(context, error);
            }
            else
            {
                throw error;
            }
        }
    }
}
