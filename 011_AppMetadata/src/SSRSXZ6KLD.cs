/*
 * Wraps a RequestContext so script code can read input attributes, set output attributes, push
 * output items to a writer, call other operations and read feeds. The file also defines a
 * statement that ends a pass by throwing, an option holder, the exception types, and a writer that
 * turns pushed items into CSV or TSV rows. OperationContext holds input, output and meta item
 * wrappers plus an item writer taken from the context; PushItem hands the output item to that
 * writer and then clears it, so each push yields one record. CsvResponseWriter needs Begin before
 * any Write, since Begin picks the separator; the first written item fixes the columns and header
 * for every later row, and each row is flushed to the response stream as it is written.
 */
namespace App.Metadata {
    using System;
    using MelmeTro;

    /// <summary>
    /// Each Call overload checks the operation name, replaces null items with fresh empty wrappers,
    /// requires every item to be an ItemWrapper and every output or meta item to be writable, then
    /// passes the unwrapped item data to RequestContext.ProcessRequest; any slot an overload does
    /// not take is passed as null.
    /// </summary>
    internal sealed class OperationContext : RSBContext {
        /// <summary>
        /// Takes the items on top of the context's output, input and item stacks without removing
        /// them; an absent item leaves its field null, so methods that use that field throw
        /// NullReferenceException. Output and meta wrappers are marked writable, the input wrapper
        /// is not.
        /// </summary>
        public OperationContext(RequestContext context) {
            requestContext = context;
            RsbItem item = context.PeekOutput();
            if (item != null) {
                outputItem = new ItemWrapper(item);
                outputItem.SetWritable(true);
            }

            item = context.PeekInput();
            if (item != null) {
                inputItem = new ItemWrapper(item);
            }

            item = context.PeekItem();
            if (item != null) {
                metaItem = new ItemWrapper(item);
                metaItem.SetWritable(true);
            }

            writer = context.PeekHandler();
        }

        /// <summary>
        /// Uses the given wrappers as they are apart from marking output and meta writable, so
        /// those two must be non-null or SetWritable throws NullReferenceException.
        /// </summary>
        public OperationContext(RequestContext context, ItemWrapper input, ItemWrapper output, ItemWrapper meta, IItemWriter itemWriter) {
            requestContext = context;
            outputItem = output;
            outputItem.SetWritable(true);
            inputItem = input;
            metaItem = meta;
            metaItem.SetWritable(true);
            writer = itemWriter;
        }

        public void Call(string operation) {
            if (operation == null) {
                throw new RSBException("rsb:call", "The operation name cannot be null.");
            }

            // No input, callback writer, output or meta is supplied; ProcessRequest gets null for
            // each of them.
            requestContext.ProcessRequest(operation, null, null, null, null);
        }

        public void Call(string operation, RSBItem input) {
            ItemWrapper inputWrapper = null;
            if (operation == null) {
                throw new RSBException("rsb:call", "The operation name cannot be null.");
            }

            // A null input is replaced by an empty item, so ProcessRequest gets the data of an
            // empty item rather than null.
            if (input == null) {
                input = new ItemWrapper(new RsbItem());
            }

            // Only ItemWrapper instances are accepted, since ProcessRequest takes the RsbItem
            // inside the wrapper; any other RSBItem implementation throws.
            if (input is ItemWrapper) {
                inputWrapper = (ItemWrapper)input;
            } else {
                throw new RSBException("rsb:call", "The input item used with the call is not a valid MelmeTro item.");
            }

            requestContext.ProcessRequest(operation, inputWrapper.GetItemData(), null, null, null);
        }

        public void Call(string operation, RSBItem input, RSBCallback callback) {
            ItemWrapper inputWrapper = null;
            CallbackItemWriter callbackWriter = null;
            if (operation == null) {
                throw new RSBException("rsb:call", "The operation name cannot be null.");
            }

            if (input == null) {
                input = new ItemWrapper(new RsbItem());
            }

            if (input is ItemWrapper) {
                inputWrapper = (ItemWrapper)input;
            } else {
                throw new RSBException("rsb:call", "The input item used with the call is not a valid MelmeTro item.");
            }

            // The callback is wrapped in a new CallbackItemWriter on every call and passed in the
            // item writer slot of ProcessRequest.
            callbackWriter = new CallbackItemWriter(callback);
            requestContext.ProcessRequest(operation, inputWrapper.GetItemData(), callbackWriter, null, null);
        }

        public void Call(string operation, RSBItem input, RSBCallback callback, RSBItem output) {
            ItemWrapper inputWrapper = null;
            ItemWrapper outputWrapper = null;
            if (operation == null) {
                throw new RSBException("rsb:call", "The operation name cannot be null.");
            }

            if (input == null) {
                input = new ItemWrapper(new RsbItem());
            }

            // A null output gets a fresh item marked writable, so it passes the writability check
            // below.
            if (output == null) {
                output = new ItemWrapper(new RsbItem());
                ((ItemWrapper)output).SetWritable(true);
            }

            if (input is ItemWrapper) {
                inputWrapper = (ItemWrapper)input;
            } else {
                throw new RSBException("rsb:call", "The input item used with the call is not a valid MelmeTro item.");
            }

            if (output is ItemWrapper) {
                outputWrapper = (ItemWrapper)output;
            } else {
                throw new RSBException("rsb:call", "The input item used with the call is not a valid MelmeTro item.");
            }

            // The output slot must hold a wrapper whose writable flag is set; CreateItem and the
            // null defaults above produce such wrappers, and any wrapper without the flag is
            // rejected.
            if (!outputWrapper.IsWritable()) {
                throw new RSBException("rsb:call", "Input item cannot be used as an output item for another operation.");
            }

            CallbackItemWriter callbackWriter = null;
            callbackWriter = new CallbackItemWriter(callback);
            requestContext.ProcessRequest(operation, inputWrapper.GetItemData(), callbackWriter, outputWrapper.GetItemData(), null);
        }

        /// <summary>
        /// Same checks as the four-argument overload, with the meta item defaulted and checked for
        /// writability exactly like the output item.
        /// </summary>
        public void Call(string operation, RSBItem input, RSBCallback callback, RSBItem output, RSBItem meta) {
            ItemWrapper inputWrapper = null;
            ItemWrapper outputWrapper = null;
            ItemWrapper metaWrapper = null;
            if (operation == null) {
                throw new RSBException("rsb:call", "The operation name cannot be null.");
            }

            if (input == null) {
                input = new ItemWrapper(new RsbItem());
            }

            if (output == null) {
                output = new ItemWrapper(new RsbItem());
                ((ItemWrapper)output).SetWritable(true);
            }

            if (meta == null) {
                meta = new ItemWrapper(new RsbItem());
                ((ItemWrapper)meta).SetWritable(true);
            }

            if (input is ItemWrapper) {
                inputWrapper = (ItemWrapper)input;
            } else {
                throw new RSBException("rsb:call", "The input item used with the call is not a valid MelmeTro item.");
            }

            if (output is ItemWrapper) {
                outputWrapper = (ItemWrapper)output;
            } else {
                throw new RSBException("rsb:call", "The input item used with the call is not a valid MelmeTro item.");
            }

            if (meta is ItemWrapper) {
                metaWrapper = (ItemWrapper)meta;
            } else {
                throw new RSBException("rsb:call", "The input item used with the call is not a valid MelmeTro item.");
            }

            if (!outputWrapper.IsWritable()) {
                throw new RSBException("rsb:call", "Input item cannot be used as an output item for another operation.");
            }

            if (!metaWrapper.IsWritable()) {
                throw new RSBException("rsb:call", "Input item cannot be used as an output item for another operation.");
            }

            CallbackItemWriter callbackWriter = null;
            callbackWriter = new CallbackItemWriter(callback);
            requestContext.ProcessRequest(operation, inputWrapper.GetItemData(), callbackWriter, outputWrapper.GetItemData(), metaWrapper.GetItemData());
        }

        /// <summary>
        /// PushItem calls this with "*" after every write.
        /// </summary>
        public void Clear(string name) {
            outputItem.ClearAttrs(name);
        }

        /// <summary>
        /// Returns a new empty item already marked writable, so it can be passed as the output or
        /// meta item of a Call overload.
        /// </summary>
        public RSBItem CreateItem() {
            RsbItem item = new RsbItem();
            ItemWrapper wrapper = new ItemWrapper(item);
            wrapper.SetWritable(true);
            RSBItem result = wrapper;
            return result;
        }

        public RequestContext GetContext() {
            RequestContext result = requestContext;
            return result;
        }

        /// <summary>
        /// Runs a FeedRequest for url under the string from requestContext.keyStack.Nq() and splits
        /// its result: the first returned item is copied into this context's meta item and the rest
        /// become the array. For example, four returned items give a meta copy of item 0 and an
        /// array of three; a null list or a single item returns an empty array and leaves the meta
        /// item untouched.
        /// </summary>
        public RSBItem[] GetFeed(string url, RSBItem input) {
            RSBItem[] result = new RSBItem[0];
            FeedRequest request = new FeedRequest((string)requestContext.keyStack.Nq(), url);
            request.k = FeedRequest.u;
            try {
                // request.ary records whether an input was given; a given input is pushed onto the
                // context's input stack for the request, and the finally block pops it again even
                // when the request throws.
                if (input != null) {
                    request.ary = true;
                    requestContext.PushInput(((ItemWrapper)input).GetItemData());
                } else {
                    request.ary = false;
                }

                request.uJ(requestContext);
                ObjectList items = request.ur();
                if (items != null && items.GetCount() > 1) {
                    // This needs a meta item; a context built without one throws
                    // NullReferenceException here.
                    metaItem.CopyFrom(new ItemWrapper((RsbItem)items.GetItem(0)));
                    result = new RSBItem[items.GetCount() - 1];
                    for (int i = 1; i < items.GetCount(); i++) {
                        result[i - 1] = new ItemWrapper((RsbItem)items.GetAt(i));
                    }
                }
            } finally {
                if (input != null) {
                    requestContext.PopInput();
                }
            }

            RSBItem[] feed = result;
            return feed;
        }

        public string GetInput(string name) {
            string result = inputItem.GetAttr(name);
            return result;
        }

        public string GetInput(string name, int index) {
            string result = inputItem.GetAttr(name, index);
            return result;
        }

        public int GetInputCount(string name) {
            int result = inputItem.GetAttrCount(name);
            return result;
        }

        public RSBItem GetInputItem() {
            RSBItem result = inputItem;
            return result;
        }

        public RSBItem GetMetaItem() {
            RSBItem result = metaItem;
            return result;
        }

        public RSBItem GetOutputItem() {
            RSBItem result = outputItem;
            return result;
        }

        /// <summary>
        /// A null path gives null; any other path is resolved against the request context by
        /// WebUtils.ResolvePath.
        /// </summary>
        public string MapPath(string path) {
            string result;
            if (path == null) {
                result = null;
            } else {
                result = WebUtils.ResolvePath(requestContext, path);
            }

            return result;
        }

        /// <summary>
        /// Writes the current output item, then clears all its attributes in the finally block, so
        /// the next record starts empty even when the write throws.
        /// </summary>
        public void PushItem() {
            try {
                RsbItem item = outputItem.GetItemData();
                // When the context's ajl output option is set, the writer receives a new RsbItem
                // assembled from the output item's name, search prefixes, attributes and children
                // instead of the output item itself.
                if (requestContext.outputOptions.ajl) {
                    RsbItem copy = new RsbItem(item.itemName);
                    copy.SetSearchPrefixes(item.GetPrefixes());
                    copy.SetAttributes(item.GetAttributes());
                    copy.ReplaceChildren(item.GetChildItems());
                    item = copy;
                }

                writer.Write(requestContext, item);
            } finally {
                Clear("*");
            }
        }

        /// <summary>
        /// Sets the two rss attributes on the output item and pushes it; the push then clears them
        /// along with everything else.
        /// </summary>
        public void PushItem(string title, string description) {
            outputItem.SetAttr("rss:title", title);
            outputItem.SetAttr("rss:description", description);
            PushItem();
        }

        public void SetOutput(string name, string value) {
            outputItem.SetAttr(name, value);
        }

        public void SetOutput(string name, string value, int index) {
            outputItem.SetAttr(name, value, index);
        }

        /// <summary>
        /// Asks the context to create a processor by name; the result is returned as a plain object
        /// for the caller to cast.
        /// </summary>
        public object GetService(string name) {
            object result = requestContext.CreateProcessor(name);
            return result;
        }

        private IItemWriter writer = null;
        private RequestContext requestContext = null;
        private ItemWrapper inputItem = null;
        private ItemWrapper metaItem = null;
        private ItemWrapper outputItem = null;
    }

    /// <summary>
    /// Script element whose constructor rejects the node when it has an attribute collection whose
    /// uG() is not zero.
    /// </summary>
    internal sealed class ContinueStatement : IRsbElement {
        public ContinueStatement(XmlNode node) {
            this.node = node;
            if (node.Attributes != null && node.Attributes.uG() != 0) {
                throw new ScriptException("rsb:continue", "rsb:continue should not have any attributes.",
                    this.node);
            }
        }

        /// <summary>
        /// Flushes pending context output and sets the context depth to the node's offset, then
        /// throws BreakStatementException, so Execute never returns normally and control goes to
        /// the catch that handles that exception.
        /// </summary>
        public void Execute(RequestContext context) {
            context.FlushPending();
            context.SetDepth(node.Offset);
            throw new BreakStatementException(node);
        }

        public string GetDisplayName() {
            string result = "";
            return result;
        }

        private XmlNode node;
    }

    /// <summary>
    /// Every string field starts empty and the formatter starts as a new DatePartMap, so none is
    /// null unless a field is reassigned.
    /// </summary>
    internal sealed class ExportOptions {
        public string prefix = "";
        public string suffix = "";
        public string separator = "";
        public string header = "";
        public string footer = "";
        public string caption = "";
        public string template = "";
        public string label = "";
        public string description = "";
        public string notes = "";
        public string remarks = "";
        public string footnote = "";
        public DatePartMap formatter = new DatePartMap();
    }
}

namespace MelmeTro {
    using System;

    /// <summary>
    /// Carries a code and a details string next to the Exception message.
    /// </summary>
    public class RSBException : Exception {
        /// <summary>
        /// Details are built as code, " -- ", message; a null code adds nothing, so code "rsb:call"
        /// with message "X" gives "rsb:call -- X" and a null code gives " -- X".
        /// </summary>
        public RSBException(string code, string msg) : base(msg) {
            errorCode = code;
            errorDetails = (code == null ? "" : code) + " -- " + msg;
        }

        /// <summary>
        /// Details are kept exactly as given, with no code prefix.
        /// </summary>
        public RSBException(string code, string msg, string details) : base(msg) {
            errorCode = code;
            errorDetails = details;
        }

        public string GetMessage() {
            string result = this.Message;
            return result;
        }

        public string GetDetails() {
            string result = errorDetails;
            return result;
        }

        /// <summary>
        /// Replaces only the details; code and message are unchanged.
        /// </summary>
        public void SetDetails(string details) {
            errorDetails = details;
        }

        public string GetCode() {
            string result = errorCode;
            return result;
        }

        private string errorCode;
        private string errorDetails;
    }
}

namespace App.Metadata {
    using System;
    using MelmeTro;

    /// <summary>
    /// Adds the source node, file name and line of a script node to an RSBException.
    /// </summary>
    internal class ScriptException : RSBException {
        /// <summary>
        /// Details are non-empty only when the node, its document and the document's cpn are all
        /// present; the line is the node offset minus the document's cpl, so offset 57 with cpl 7
        /// gives a Line value of 50 after the file name from WebUtils.GetFileName.
        /// </summary>
        private static string BuildDetails(XmlNode node) {
            string details = "";
            if (node != null && node.Document != null && node.Document.cpn != null) {
                details = "\n File: " + WebUtils.GetFileName(node.Document.cpn) + "\n Line: " + (node.Offset - node.Document.cpl);
            }

            string result = details;
            return result;
        }

        /// <summary>
        /// sourceFile and lineNumber are set whenever the node and its document exist, a looser
        /// condition than BuildDetails checks; without a node they keep their defaults of empty and
        /// 0.
        /// </summary>
        internal ScriptException(string code, string message, XmlNode node) : base(code, message, BuildDetails(node)) {
            if (node != null && node.Document != null) {
                sourceFile = WebUtils.GetFileName(node.Document.cpn);
                lineNumber = node.Offset - node.Document.cpl;
            }

            sourceNode = node;
        }

        internal XmlNode sourceNode;
        internal string sourceFile = "";
        internal int lineNumber = 0;
    }

    internal sealed class BreakOutsideLoopException : ScriptException {
        public BreakOutsideLoopException(XmlNode node) : base("rsb:break", "rsb:break can only be used within a loop or call.", node) {}
    }

    /// <summary>
    /// Shares code and message with BreakOutsideLoopException, so catch clauses tell the two apart
    /// only by type.
    /// </summary>
    internal sealed class BreakStatementException : ScriptException {
        internal BreakStatementException(XmlNode node) : base("rsb:break", "rsb:break can only be used within a loop or call.", node) {}
    }

    /// <summary>
    /// Goes through the two-argument constructor, so the details read "rsb:item -- This item cannot
    /// be modified."
    /// </summary>
    internal sealed class ReadOnlyItemException : RSBException {
        internal ReadOnlyItemException() : base("rsb:item", "This item cannot be modified.") {}
    }

    /// <summary>
    /// Copies code, message and details through the three-argument constructor, so the inner
    /// details are kept as they were rather than rebuilt with a code prefix.
    /// </summary>
    internal sealed class WrappedRsbException : RSBException {
        internal WrappedRsbException(RSBException inner) : base(inner.GetCode(), inner.GetMessage(), inner.GetDetails()) {}
    }

    internal sealed class CsvResponseWriter : HandlerBase, IItemWriter {
        /// <summary>
        /// Writes nothing, because Write and WriteError flush each row as soon as it is buffered.
        /// </summary>
        public void Finish(RequestContext context) {}

        /// <summary>
        /// A line break goes before every row but the first, so the last row has no trailing break;
        /// each row is flushed to the response at once.
        /// </summary>
        public void Write(RequestContext context, RsbItem item) {
            if (itemCount != 0) {
                buffer.uk(this.lineBreak);
            }

            WriteRow(item);
            itemCount++;
            FlushToResponse(context);
        }

        /// <summary>
        /// Must run before the first Write, since the separator it picks is used for the header and
        /// every row.
        /// </summary>
        public void Begin(RequestContext context) {
            string format = context.outputOptions.N;
            if (WebUtils.ContainsTabbedLine(ExportConstants.a, context.outputOptions)) {
                skipRssColumns = true;
            }

            string fileName = null;
            string title = null;
            // The file name is read from the option string starting nine characters past where
            // ExportConstants.k is found, up to the next tab when one lies beyond that point,
            // otherwise by StringHelper.uS from that point.
            if (WebUtils.ContainsTabbedLine(ExportConstants.k, context.outputOptions)) {
                string options = context.outputOptions.o;
                int start = options.IndexOf(ExportConstants.k) + 9;
                int end = options.IndexOf("\t", start);
                if (end > start) {
                    fileName = StringHelper.L(options, start, end);
                } else {
                    fileName = StringHelper.uS(options, start);
                }
            } else {
                // Without an explicit file name, the rss:title of the top meta item is used
                // instead.
                RsbItem meta = context.TopMetaItem();
                title = meta.GetAttribute("rss:title");
            }

            // Exactly "csv" selects commas and a .csv name; any other format selects tabs and
            // .tsv. An explicit file name is used unchanged with no extension added, a title gets
            // the extension appended, and otherwise melmetro.csv or melmetro.tsv is used, so title
            // Sales gives Sales.csv.
            if (format.Equals("csv")) {
                string attachmentName = "melmetro.csv";
                if (fileName != null) {
                    attachmentName = fileName;
                } else if (title != null) {
                    attachmentName = title + ".csv";
                }

                // The Content-Disposition header is set only when the context holds the temporary
                // HTTP headers item; otherwise the chosen name is not used.
                if (context.FindItem(HttpHeadersItem.HttpHeadersTempName) != null) {
                    context.FindItem(HttpHeadersItem.HttpHeadersTempName).SetAttribute("Content-Disposition", "attachment; filename=" + attachmentName);
                }

                separator = ',';
            } else {
                string attachmentName = "melmetro.tsv";
                if (fileName != null) {
                    attachmentName = fileName;
                } else if (title != null) {
                    attachmentName = title + ".tsv";
                }

                if (context.FindItem(HttpHeadersItem.HttpHeadersTempName) != null) {
                    context.FindItem(HttpHeadersItem.HttpHeadersTempName).SetAttribute("Content-Disposition", "attachment; filename=" + attachmentName);
                }

                separator = '\t';
            }
        }

        /// <summary>
        /// The first item written fixes columns and header for the whole response: its attribute
        /// names, sorted, minus those that parse to null and, when skipRssColumns is set, those
        /// whose parsed Guid is "rss". Later items are written against these columns only, so
        /// attributes they add are not output and missing ones give empty fields.
        /// </summary>
        private void WriteRow(RsbItem item) {
            if (columns == null) {
                columns = new ObjectList();
                ObjectList names = item.GetMatchingNames(null, false);
                if (names.GetCount() > 0) {
                    names.Sort();
                }

                bool first = true;
                for (int i = 0; i < names.GetCount(); i++) {
                    string name = (string)names.GetAt(i);
                    ParseState parsed = WebUtils.ParseQualifiedName(name);
                    if (parsed != null && (parsed.Guid == null || !parsed.Guid.Equals("rss") || !skipRssColumns)) {
                        if (first) {
                            first = false;
                        } else {
                            headerLine += separator;
                        }

                        columns.Add(name);
                        // The header shows each name's parsed ErrorMessage, while columns keeps
                        // the full name for the value lookup below.
                        headerLine += EscapeField(parsed.ErrorMessage);
                    }
                }

                buffer.uk(this.headerLine);
                buffer.uk(this.lineBreak);
            }

            for (int i = 0; i < columns.GetCount(); i++) {
                if (i != 0) {
                    buffer.uk(separator);
                }

                string column = (string)columns.GetAt(i);
                // Each cell joins all of the column's values with spaces and then escapes the
                // result.
                buffer.uk(EscapeField(JoinValues(item.GetValues(column, true))));
            }
        }

        /// <summary>
        /// Quotes the value when it contains the separator or a double quote, doubles each quote,
        /// and drops carriage returns and line feeds so a record stays on one line. With a comma
        /// separator, x,y becomes "x,y", a"b becomes "a""b", and a line break inside text is just
        /// removed without quoting.
        /// </summary>
        private string EscapeField(string value) {
            string result = "";
            bool hasSeparator = false;
            bool hasQuote = false;
            if (value.IndexOf(separator) != -1) {
                hasSeparator = true;
            }

            if (value.IndexOf('"') != -1) {
                hasQuote = true;
            }

            if (hasSeparator || hasQuote) {
                result += "\"";
            }

            for (int i = 0; i < value.Length; i++) {
                char ch = value[i];
                if (ch == '"') {
                    result += "\"\"";
                } else if (ch == '\r') {
                    continue;
                } else if (ch == '\n') {
                    continue;
                } else {
                    result = String.Concat(result, ch);
                }
            }

            if (hasSeparator || hasQuote) {
                result += "\"";
            }

            string escaped = result;
            return escaped;
        }

        /// <summary>
        /// Encodes the buffered text and, when a response stream exists, writes it and calls ut on
        /// the stream; a new buffer follows, so each flush sends only text added since the last
        /// one. Any failure is rethrown as an RSBException whose message includes the formatted
        /// original exception.
        /// </summary>
        private void FlushToResponse(RequestContext context) {
            try {
                byte[] data = NameMatcher.ut(buffer.Nq());
                if (context.responseStream != null) {
                    context.responseStream.b(data);
                    context.responseStream.ut();
                }

                buffer = new TextBuilder();
            } catch (System.Exception ex) {
                throw new RSBException("rsb:console_repsonse", "Unable to write csv/tsv to the response." +
                    "The write failed because of the following error." + ExceptionFormatter.uL(ex));
            }
        }

        /// <summary>
        /// A null or empty list gives an empty string, one value is returned as is, and several are
        /// joined with single spaces, so [a, b, c] gives "a b c".
        /// </summary>
        private string JoinValues(ObjectList values) {
            string result = "";
            if (values != null) {
                if (values.GetCount() == 1) {
                    result = (string)values.GetAt(0);
                } else {
                    for (int i = 0; i < values.GetCount(); i++) {
                        if (i != 0) {
                            result += " ";
                        }

                        result += (string)values.GetAt(i);
                    }
                }
            }

            string joined = result;
            return joined;
        }

        /// <summary>
        /// An error is written as one more row of two escaped fields, code and message, and counts
        /// as a row, so a row written after it gets a line break in between.
        /// </summary>
        public void WriteError(RequestContext context, RSBException error) {
            if (itemCount != 0) {
                buffer.uk(this.lineBreak);
            }

            // The error row ignores the column layout, and when it is the first output no header
            // precedes it, since only WriteRow builds the header.
            buffer.uk(EscapeField("rsb:ecode:: " + error.GetCode()));
            buffer.uk(separator);
            buffer.uk(EscapeField("rsb:emessage:: " + error.GetMessage()));
            itemCount++;
            FlushToResponse(context);
        }

        /// <summary>
        /// Comma until Begin sets a tab for any format other than "csv".
        /// </summary>
        private char separator = ',';
        private TextBuilder buffer = new TextBuilder();
        private bool skipRssColumns = false;
        public static String ContentTypeExcel = "application/vnd.ms-excel";
        public static String ContentTypeTsv = "text/tsv";
        /// <summary>
        /// Built once by the first WriteRow and never rebuilt for later rows.
        /// </summary>
        private string headerLine = "";
        private ObjectList columns = null;
        private string lineBreak = "\r\n";
        /// <summary>
        /// Counts data and error rows; only whether it is nonzero is used, to put a line break
        /// before the next row.
        /// </summary>
        private int itemCount = 0;
    }
}
