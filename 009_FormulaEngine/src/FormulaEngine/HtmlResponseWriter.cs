/*
 * Writes feed entries to the response as an HTML table. WriteHead is emitted once, before the
 * first row, the first item fixes the columns, and each later item adds one row. Markup is
 * collected in a TextBuilder and written to context.ResponseStream as UTF-8 after each call, and
 * the buffer is then cleared. WriteFooter closes the table and the body. ApplyProfile must run
 * before the first WriteItem, because column filtering is decided on that first item.
 */
using System;
using System.Data;

using MelmeTro;

namespace FormulaEngine
{
    class HtmlResponseWriter : FeedWriterBase, IFeedHost
    {
        public static string ContentType = "text/html";
        /// <summary>
        /// headerRow and valueRow are filled by AppendCells and read back by WriteItem. rowCount is
        /// never reset, so the table and header are written only once.
        /// </summary>
        bool tableOpen = false;
        int columnCount = 0;
        bool excludeRss = false;
        bool headWritten = false;
        ObjectList3 columns = null;
        TextBuilder buffer = new TextBuilder();
        int rowCount = 0;
        string headerRow = "";
        string valueRow = "";

        public HtmlResponseWriter()
        {
        }
        /// <summary>
        /// On the first item, the columns are the item's attribute names, sorted, for which
        /// ParseIdentifier gives a state. Names with author "rss" are dropped when excludeRss is
        /// set. Later items reuse these columns, so attributes that appear only in later items get
        /// no column.
        /// </summary>
        void AppendCells(AttributeItem item)
        {
            ObjectList3 names;
            string name;
            FeedItemState state;
            string column;
            if (columns == null)
            {
                columns = new ObjectList3();
                names = item.ListAttributeNames(null, false);
                if (names.CountItems() > 0)
                {
                    names.Sort();
                }
                for (int index = 0; index < names.CountItems(); index++)
                {
                    name = (string)names.GetObject(index);
                    state = RequestHelpers.ParseIdentifier(name);
                    if (state != null && (state.Author == null || !state.Author.Equals("rss") || !this.excludeRss))
                    {
                        columns.Add(name);
                        // The header text is the parsed name's Link part, escaped for XML.
                        headerRow = headerRow + "<th>" + RequestHelpers.EscapeXmlText(state.Link) + "</th>";
                        valueRow = valueRow + "<td>" + this.FormatValues(item.FindValues(name, true)) + "</td>";
                        columnCount++;
                    }
                }
            }
            else
            {
                for (int index = 0; index < columns.CountItems(); index++)
                {
                    column = (string)columns.GetObject(index);
                    valueRow = valueRow + "<td>" + this.FormatValues(item.FindValues(column, true)) + "</td>";
                }
            }
        }
        /// <summary>
        /// A stylesheet link is used when the "_profile" item gives a non-null value for the empty
        /// attribute name. Otherwise, or when reading the profile throws, the built-in style block
        /// is written.
        /// </summary>
        void WriteHead(FeedContext context)
        {
            string stylesheet = null;
            buffer.Append("");
            buffer.Append("<head>\n<meta http-equiv=\"Content-Type\" content=\"text/html; charset=utf8\" />");
            bool useDefaultStyle = true;
            AttributeItem profile;
            if (context != null)
            {
                profile = context.LookupItem("_profile");
                if (profile != null)
                {
                    try
                    {
                        stylesheet = RequestHelpers.EscapeXmlText(profile.GetValue(""));
                        if (stylesheet != null)
                        {
                            useDefaultStyle = false;
                            buffer.Append("<link href=\"" + stylesheet + "\" rel=\"stylesheet\" type=\"text/css\"></link>");
                        }
                    }
                    catch (Exception) { }
                }
            }
            if (useDefaultStyle)
            {
                buffer.Append("<style>table, td, th { font-family:verdana, arial; font-size:.85em; padding: 3; border:1px solid gainsboro; border-collapse: collapse} </style>\n");
            }
            buffer.Append("</head>\n");
            buffer.Append("<body>\n");
        }
        /// <summary>
        /// Row strings are reset on every call so that each item produces exactly one value row.
        /// </summary>
        public void WriteItem(FeedContext context, AttributeItem item)
        {
            columnCount = 0;
            rowCount++;
            headerRow = "<tr>";
            valueRow = "<tr>";
            if (!this.headWritten)
            {
                this.WriteHead(context);
                this.headWritten = true;
            }
            this.AppendCells(item);
            headerRow += "</tr>\n";
            valueRow += "</tr>\n";
            // The opening table tag and the header row are written only for the first row.
            if (rowCount == 1)
            {
                if (tableOpen)
                {
                    buffer.Append("</table>");
                }
                buffer.Append("<table>");
                buffer.Append(headerRow);
                tableOpen = true;
            }
            buffer.Append(valueRow);
            this.WriteBuffer(context);
        }
        /// <summary>
        /// Writes the head first if nothing has been written yet, so an empty feed still produces a
        /// page with a head and a body.
        /// </summary>
        public void WriteFooter(FeedContext context)
        {
            if (!this.headWritten)
            {
                this.WriteHead(context);
                this.headWritten = true;
            }
            if (tableOpen)
            {
                buffer.Append("</table>");
            }
            tableOpen = false;
            buffer.Append("</body>\n");
            buffer.Append("");
            this.WriteBuffer(context);
        }
        /// <summary>
        /// The buffer is replaced even when ResponseStream is null, so the markup from that call is
        /// dropped. Any failure is rethrown as an RSBException.
        /// </summary>
        void WriteBuffer(FeedContext context)
        {
            try
            {
                byte[] bytes = TextConverter.StringToUtf8Bytes(buffer.Text());
                if (context.ResponseStream != null)
                {
                    context.ResponseStream.Write(bytes);
                    context.ResponseStream.Flush();
                }
                buffer = new TextBuilder();
            }
            catch (Exception writeError)
            {
                throw new RSBException("rsb:html_repsonse", "Unable to write HTML to the response." +
            "The write failed because of the following error." + CodedException.GetExceptionMessage(writeError));
            }
        }
        /// <summary>
        /// A single value is only escaped. With several values, commas inside each value become '/'
        /// and the values are joined with ','. For example, ["a,b", "c"] gives "a/b,c". A null list
        /// gives an empty cell.
        /// </summary>
        string FormatValues(ObjectList3 values)
        {
            string text = "";
            string result;
            if (values != null)
            {
                if (values.CountItems() == 1)
                {
                    text = RequestHelpers.EscapeXmlText((string)values.GetObject(0));
                }
                else
                {
                    for (int index = 0; index < values.CountItems(); index++)
                    {
                        if (index != 0)
                        {
                            text = text + ',';
                        }
                        string value = (string)values.GetObject(index);
                        char[] separators = new char[1];
                        separators[0] = ',';
                        text = text + RequestHelpers.EscapeXmlText(RequestHelpers.ReplaceCharsWith(value, separators, '/'));
                    }
                }
            }
            result = text;
            return result;
        }
        /// <summary>
        /// Opens a table if none is open, then writes a heading row and a row with the escaped
        /// error code and message.
        /// </summary>
        public void WriteError(FeedContext context, RSBException error)
        {
            string message = "";
            message += error.GetMessage();
            if (!this.headWritten)
            {
                this.WriteHead(context);
                this.headWritten = true;
            }
            if (!this.tableOpen)
            {
                buffer.Append("<table>\n");
                this.tableOpen = true;
            }
            buffer.Append("<tr><td>Error Code</td><td>Error Description</td></tr>\n");
            buffer.Append("<tr><td>" + RequestHelpers.EscapeXmlText(error.GetCode()) + "</td>");
            buffer.Append("<td>" + RequestHelpers.EscapeXmlText(message) + "</td></tr>");
            this.WriteBuffer(context);
        }
        /// <summary>
        /// Turns on the exclusion of rss-authored columns when OutputOptions contains the ExNonRss
        /// key.
        /// </summary>
        public void ApplyProfile(FeedContext context)
        {
            if (RequestHelpers.ContainsText(ConfigKeys.ExNonRss, context.OutputOptions))
            {
                this.excludeRss = true;
            }
        }
    }
}
