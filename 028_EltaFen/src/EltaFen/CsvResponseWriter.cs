/*
 * Renders feed records as CSV or TSV into the response stream. ConfigureResponse must run first,
 * because it picks the delimiter and download file name and may fix the column list. The first
 * WriteRecord builds a header from those columns, or from the first record's own columns. Each row
 * or error row is buffered in state.T and flushed at once to context.Source. A CRLF goes before
 * every row after the first, so the output has no trailing line break.
 */
using System;

namespace EltaFen {
    /// <summary>
    /// Implement the mime renderer for csv/tsv data
    /// </summary>
    internal sealed class CsvResponseWriter : EntryCollection, FeedBase {
        /// <summary>
        /// Content type for Excel-compatible output
        /// </summary>
        public const string ExcelContentType = "application/vnd.ms-excel";
        /// <summary>
        /// Content type for tab-separated output
        /// </summary>
        public const string TsvContentType = "text/tsv";
        /// <summary>
        /// A general delimiter
        /// </summary>
        private char delimiter;
        /// <summary>
        /// This is set by the ex_non_rss option. When it is true, columns whose StreamInfo.Source
        /// matches "rss" are left out of both the header and the rows.
        /// </summary>
        private bool excludeNonRss;
        /// <summary>
        /// Counts the rows and error rows written so far. Zero means the next write needs no
        /// leading line break.
        /// </summary>
        private int rowCount;
        /// <summary>
        /// Holds the candidate header columns. ConfigureResponse may set them from an option;
        /// otherwise they are taken from the first record.
        /// </summary>
        private ObjectList columns;
        /// <summary>
        /// This writer keeps pending output in T, the header line in q, the chosen columns in E and
        /// the row terminator in l.
        /// </summary>
        private NameValuePair.ParseState state;

        public CsvResponseWriter()
        {
            state = new NameValuePair.ParseState();
            this.delimiter = ',';
            state.T = new TextBuffer();
            excludeNonRss = false;
            state.q = "";
            state.E = null;
            state.l = "\r\n";
            rowCount = 0;
        }
        /// <summary>
        /// On the first call, while state.E is null, builds the header and adds the terminator,
        /// then writes one row in state.E order. That column set stays fixed afterwards. When yw
        /// returns null for a column, the field is empty.
        /// </summary>
        private void AppendRecord(FeedData record)
        {
            if (state.E == null) {
                state.E = new ObjectList();

                if (columns == null) {
                    columns = record.yF(null, false);
                    if (columns.t() > 0) {
                        FeedRequest.SortList(columns, 248, '\u0094');
                    }
                }

                bool first = true;
                // Collect the columnns
                for (int index = 0; index < columns.t(); index++) {
                    string column = (string) columns.v(index);
                    object value = ValueConverter.bj(column);

                    // A column is skipped unless bj returns a StreamInfo. It is also skipped when
                    // excludeNonRss is set and that StreamInfo's Source equals "rss".
                    if (!(value is StreamInfo) ||
                        (((StreamInfo) value).Source != null &&
                        S3FileService.S3Location.StringEquals(((StreamInfo) value).Source, "rss", 64, 58) &&
                        this.excludeNonRss)) {
                        continue;
                    }

                    if (!first) {
                        state.q = state.q + this.delimiter;
                    }
                    else {
                        first = false;
                    }

                    state.E.Add(column);
                    // The header cell shows the StreamInfo's Text, while the raw column name is
                    // kept in state.E for value lookups.
                    state.q = state.q + this.EscapeValue(((StreamInfo) value).Text);
                }

                state.T.Append(state.q);
                state.T.Append(state.l);
            }

            for (int index = 0; index < state.E.t(); index++) {
                if (index != 0) {
                    state.T.Append(this.delimiter);
                }

                object column = (string) state.E.v(index);
                state.T.Append(this.EscapeValue(this.JoinValues(record.yw(column as string, true))));
            }
        }
        /// <summary>
        /// Handle a single value for csv/tsv
        /// </summary>
        /// <param name="value">The value</param>
        private string EscapeValue(string value)
        {
            // Quotes the value only when it contains the delimiter or a double quote, and doubles
            // each inner quote. CR and LF are dropped, never quoted. With ',', the text say "hi",
            // ok becomes "say ""hi"", ok".
            string result = "";
            bool hasDelimiter = false;
            bool hasQuote = false;

            if (value.IndexOf(this.delimiter) != -1) {
                hasDelimiter = true;
            }

            if (value.IndexOf('\"') != -1) {
                hasQuote = true;
            }

            if (hasDelimiter || hasQuote) {
                result = result + "\"";
            }

            for (int index = 0; index < value.Length; index++) {
                char current = value[index];

                if (current == '\"') {
                    result = result + "\"\"";
                }
                else if (current == '\r' || current == '\n') {
                    continue;
                }
                else {
                    result = result + current;
                }
            }

            if (hasDelimiter || hasQuote) {
                result = result + "\"";
            }

            return result;
        }
        /// <summary>
        /// Utility to handle a single row
        /// </summary>
        public void WriteRecord(BusContext context, FeedData record)
        {
            if (rowCount != 0) {
                state.T.Append(state.l);
            }

            AppendRecord(record);
            rowCount++;
            FlushResponse(context);
        }
        /// <summary>
        /// Nothing to do
        /// </summary>
        public void Finish(BusContext context)
        {
        }
        /// <summary>
        /// Utility to render response
        /// </summary>
        /// <param name="context" />
        private void FlushResponse(BusContext context)
        {
            try {
                Array bytes = CertificateCodec.EncodeAsciiBytes(state.T.ToString());

                if (context.Source != null) {
                    context.Source.Write((byte[]) bytes);
                    context.Source.Flush();
                }

                // The buffer is replaced even when context.Source is null, so that text is dropped
                // rather than kept.
                state.T = new TextBuffer();
            }
            catch (Exception error) {
                // Any failure in encoding, writing or flushing is rethrown as an RSBException
                // whose message includes ArchiveException.k(error).
                throw new MelmeTro.RSBException("rsb:console_repsonse", "Unable to write csv/tsv to the response." +
                    "The write failed because of the following error." + ArchiveException.k(error));
            }
        }
        /// <summary>
        /// To a string for multi-value columns
        /// </summary>
        /// <param name="values">The array list</param>
        private string JoinValues(ObjectList values)
        {
            // A null or empty list gives "". One value is returned as is, and several are joined
            // by single spaces, so [a, b] gives "a b".
            string result = "";

            if (values != null) {
                if (values.t() == 1) {
                    result = (string) values.v(0);
                }
                else {
                    for (int index = 0; index < values.t(); index++) {
                        if (index != 0) {
                            result = result + " ";
                        }

                        result = result + (string) values.v(index);
                    }
                }
            }

            return result;
        }
        /// <summary>
        /// Handle an error
        /// </summary>
        public void WriteError(BusContext context, MelmeTro.RSBException error)
        {
            // Writes one row of two escaped fields, the code and then the message. No header is
            // built here, so an error before any record leaves the output without a header line.
            if (rowCount != 0) {
                state.T.Append(state.l);
            }

            state.T.Append(this.EscapeValue("rsb:ecode:: " + MelmeTro.FeedOps.Union.A(error, 161, 225)));
            state.T.Append(this.delimiter);
            state.T.Append(this.EscapeValue("rsb:emessage:: " + ProxyChannel.GetErrorMessage(error, 480, 437)));
            rowCount++;
            FlushResponse(context);
        }
        /// <summary>
        /// Utiltity to Manage the response header
        /// </summary>
        /// <param name="context">The context</param>
        public void ConfigureResponse(BusContext context)
        {
            // Only an accept value matching "csv" gives comma output and a .csv name. Any other
            // value gives tabs and a .tsv name.
            object accept = context.Options.E;

            if (ValueConverter.X("ex_non_rss", context.Options)) {
                this.excludeNonRss = true;
            }

            object fileName = null;
            object title = null;

            if (ValueConverter.X("filename", context.Options)) {
                object options = context.Options.w;
                // Skips the eight letters of "filename" plus one separator. The value then runs to
                // the next tab, or to the end if no tab follows.
                int start = ((string) options).IndexOf("filename") + 9;
                int end = ((string) options).IndexOf('\t', start);

                if (end > start) {
                    fileName = ByteConverter.SubstringRange((string) options, start, end);
                }
                else {
                    fileName = ByteConverter.SubstringFrom((string) options, start);
                }
            }
            else {
                // Without that option, the base name comes from the "rss:title" of the item
                // returned by PeekItem.
                object item = context.PeekItem();
                title = ((FeedData) item).o("rss:title");
            }

            if (S3FileService.S3Location.StringEquals((string) accept, "csv", 889, 771)) {
                object name = (object) "export.csv";

                if (fileName != null) {
                    name = (string) fileName;
                }
                else if ((string) title != null) {
                    name = (string) title + ".csv";
                }

                // The header is set only when FindItem("") returns an object, and the name is
                // inserted as is.
                if (context.FindItem("") != null) {
                    context.FindItem("").yO("Content-Disposition", "attachment; filename=" + name);
                }

                this.delimiter = ',';
            }
            else {
                object name = "export.tsv";

                if (fileName != null) {
                    name = (string) fileName;
                }
                else if ((string) title != null) {
                    name = (string) title + ".tsv";
                }

                if (context.FindItem("") != null) {
                    context.FindItem("").yO("Content-Disposition", "attachment; filename=" + name);
                }

                this.delimiter = '\t';
            }

            // Check for a specific set of columns
            object columnNames = context.PopOutput().o("prov:columnnames");

            // The columnnames option is used only when LogSettings.EX accepts the provisioned
            // value. It is cut out the same way as filename.
            if (LogSettings.EX((string) columnNames) && ValueConverter.X("columnnames", context.Options)) {
                object options = context.Options.w;
                int start = ((string) options).IndexOf("columnnames") + "columnnames".Length + 1;
                int end = ((string) options).IndexOf('\t', start);

                if (end > start) {
                    columnNames = ByteConverter.SubstringRange((string) options, start, end);
                }
                else {
                    columnNames = ByteConverter.SubstringFrom((string) options, start);
                }
            }

            // Replaces columns with the lowercased names that wU returns for a comma separator.
            // Otherwise columns is left unchanged.
            if (!LogSettings.EX((string) columnNames)) {
                columns = new ObjectList();

                foreach (object column in LogSettings.wU((string) columnNames, true, ',')) {
                    columns.Add(((string) column).ToLower());
                }
            }
        }

        internal sealed class ResponseState {
            internal TextBuffer rows;
            internal TextBuffer headers;
            internal int count;

            internal ResponseState()
            {
            }
        }
    }
}
