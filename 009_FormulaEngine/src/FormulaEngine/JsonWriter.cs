/*
 * Streams feed records as JSON. WriteStart sets an attachment file name and opens {"items":[,
 * WriteRecord appends one object per record with its sorted attributes, and WriteEnd closes the
 * array and the object. With the AddParen option the whole document is also wrapped in
 * parentheses. Every write goes through the shared output buffer, which Flush sends to the
 * response stream as UTF-8 and then empties, so records are streamed rather than held.
 */
namespace FormulaEngine {
    using System;
    using System.Resources;
    using MelmeTro;
    using System.Security.Cryptography;

    internal class JsonWriter : FeedWriterBase, IFeedHost {
        public static string JsonContentType = "application/json;charset=utf-8";
        /// <summary>
        /// Set in WriteStart from the ExNonRss option; while it is true, attributes whose parsed
        /// author is "rss" are left out.
        /// </summary>
        private bool excludeNonRss = false;
        /// <summary>
        /// Empty before the first record and ",\n" after it, so objects are comma-separated without
        /// a leading comma.
        /// </summary>
        private string separator = "";

        /// <summary>
        /// Pending text, emptied by every Flush; subclasses append to it too.
        /// </summary>
        protected internal TextBuilder output = new TextBuilder();

        private void WriteAttributes(AttributeItem item) {
            ObjectList3 names = item.ListAttributeNames(null, false);
            int i;

            String value, name;
            FeedItemState identifier;
            ObjectList3 values;

            int j;
            int written = 0;
            bool cond = names.CountItems() <= 0;
            if (!cond) {
                // Sorted so attributes are written in name order.
                names.Sort();
            }

            for (i = 0; i < names.CountItems(); i++) {
                value = "";
                name = (String) names.GetObject(i);

                identifier = RequestHelpers.ParseIdentifier(name);
                // Names that ParseIdentifier cannot parse are skipped; parsed names are skipped
                // only when excludeNonRss is set and the author is "rss".
                cond = ((identifier != null) && 
                     ((identifier.Author == null) || (!identifier.Author.Equals("rss") || !excludeNonRss)));
                if (!cond)
                    continue;

                values = item.FindValues(name, true);
                // Exactly one value gives a JSON string, while none or several give an array.
                // Example: values a and b give ["a","b"], and no values give [].
                cond = values.CountItems() == 1;
                if (cond) {
                    // single value
                    value = "\"" + EscapeJson((String) values.GetObject(0)) + "\"";
                } else {
                    value = "[";
                    for (j = 0; j < values.CountItems(); j++) {
                        cond = j == 0;
                        if (!cond) {
                            value += ",";
                        }
                        value += "\"";
                        value += EscapeJson((String) values.GetObject(j));
                        value += "\"";
                    }
                    value += "]";
                }

                // Commas go only between attributes actually written, so skipped names leave no
                // stray comma.
                cond = written == 0;
                if (!cond) {
                    this.output.Append(",");
                }

                this.output.Append("\"" + EscapeJson(name) + "\":" + value);
                written++;
            }
        }


        public virtual void WriteRecord(FeedContext context, AttributeItem item) {
            this.output.Append(this.separator + "{");
            this.WriteAttributes(item);
            this.output.Append("}");
            this.separator = ",\n";

            this.Flush(context);
        }

        public virtual void WriteEnd(FeedContext context) {
            // Must match the opening written in WriteStart: the ")" closes the parenthesis added
            // there.
            bool cond = !RequestHelpers.ContainsText(ConfigKeys.AddParen, context.OutputOptions);
            if (!cond) {
                this.output.Append("]})");
            }
            else {
                this.output.Append("]}");
            }

            this.Flush(context);
        }

        /// <summary>
        /// Writes and flushes the buffer when a response stream exists and empties it either way,
        /// so without a stream the text is dropped. Any failure becomes an RSBException that
        /// carries the original message.
        /// </summary>
        protected internal void Flush(FeedContext context) {
            try {
                byte[] data = TextConverter.StringToUtf8Bytes(this.output.Text());
                bool noStream = context.ResponseStream == null;
                if (!noStream) {
                    context.ResponseStream.Write(data);
                    context.ResponseStream.Flush();
                }
                this.output.Truncate(0);
            }
            catch (System.Exception ex) {
                throw new RSBException("rsb:json_repsonse", "Unable to write JSON to the response." + "The write failed because of the following error." + CodedException.GetExceptionMessage(ex));
            }
        }

        public virtual void WriteError(FeedContext context, RSBException error) {
            // Written as another element of the items array, after the same separator that records
            // use.
            this.output.Append(this.separator + "{");
            this.output.Append("\"" + EscapeJson("rsb:ecode") + "\":\"" + EscapeJson(error.GetCode()) + "\"," );
            this.output.Append("\"" + EscapeJson("rsb:emessage") + "\":\"" + EscapeJson(error.GetMessage()) + "\"");
            this.output.Append("}");
            this.Flush(context);
        }

        /// <summary>
        /// Null or empty text gives an empty string. Quote, backslash, slash, newline, carriage
        /// return, tab, backspace and form feed are escaped, and other characters are copied.
        /// Example: a"b/c becomes a\"b\/c.
        /// </summary>
        protected internal string EscapeJson(string text) {
            string result = "";
            int i;
            char c;

            if ((text == null) || (text.Length <= 0)) {
                return result;
            }

            for (i = 0; i < text.Length; i++)  {
                c = text[i];
                if (c == '"') {
                    result += "\\\""; // escape me with a backslash
                } else if (c == '\n') {
                    result += "\\n"; // newline
                } else if (c == '\r') {
                    result += "\\r"; // carriage return
                } else if (c == '\t') {
                    result += "\\t"; // tab
                } else if (c == (Char) 8) {
                    result += "\\b"; // backspace
                } else if (c == (Char) 12) {
                    result += "\\f"; // formfeed
                } else if (c == '/') {
                    result += "\\/"; // escape me with a backslash
                } else if (c == '\\') {
                    result += "\\\\"; // escape me with a backslash
                } else {
                    result += c;
                }
            } // for

            return result;
        }

        public virtual void WriteStart(FeedContext context) {
            bool cond = !RequestHelpers.ContainsText(ConfigKeys.ExNonRss, context.OutputOptions);
            if (!cond) {
                this.excludeNonRss = true;
            }

            // Default download name; when the popped item has "rss:title", "<title>.json" is used
            // instead.
            String fileName = "melmetro.json";

            AttributeItem item = context.PopItem();
            String title = item.GetValue("rss:title");
            bool found = ((title != null));
            if (found) {
                fileName = title + ".json";
            }

            found = ((context.GetItem(HttpHeadersItem.HttpHeadersLabel)) != null);

            if (found) {
                // The header is set only when the context has an HTTP headers item.
                context.GetItem(HttpHeadersItem.HttpHeadersLabel).SetAttr("Content-Disposition", "attachment; filename=" + fileName);
            }

            found = !RequestHelpers.ContainsText(ConfigKeys.AddParen, context.OutputOptions);
            if (!found) {
                this.output.Append("({\"items\":[");
            } else {
                this.output.Append("{\"items\":[");
            }
        }

        public JsonWriter() {
        }

    
}

	}
