/*
 * Streams query results as CSV or TSV rows. Each Apply or Fail call appends one line to an
 * OutputBuffer, and FlushBuffer writes it at once to the session's default scope when one exists.
 * The first item written fixes the column set and the header line, and every later item reuses
 * them. Finish picks the separator and download file name from the session settings and the
 * current input's title, and decides whether rss-linked attributes are dropped; WriteItem and
 * EscapeField read those fields, so values set there only affect rows written after it runs.
 */
using System;

namespace shared30l
{

    ////////////////////////////////////////////////////////////////////////////////
    //
    // Class : CsvResponseWriter
    //
    // CSV and TSV Output Listener
    //
    ////////////////////////////////////////////////////////////////////////////////

    internal sealed class CsvResponseWriter : IPhaseHandler, IApplier
    {
        public static string ExcelContentType = "application/vnd.ms-excel";
        public static string TsvContentType = "text/tsv";

        /// <summary>
        /// Field delimiter used by WriteItem and EscapeField; it is a comma until Finish switches
        /// it to a tab for any format that is not csv.
        /// </summary>
        private char separator = ',';
        private OutputBuffer buffer = new OutputBuffer();
        private bool excludeRss = false;
        private string header = "";
        private StringList columns = null;
        private string lineSeparator = "\r\n";
        /// <summary>
        /// Counts rows written, error rows included, and is used only to put a line break before
        /// every row but the first, so the output never ends with a trailing break.
        /// </summary>
        private int itemCount = 0;

        public void Apply(QuerySession session, ItemAttributes item)
        {
            if ((this.itemCount != 0))
            {
                this.buffer.Append(this.lineSeparator);
            }

            WriteItem(item);
            itemCount++;
            // Each row is flushed right after it is built, so nothing accumulates between calls.
            FlushBuffer(session);
        }

        public void Start(QuerySession session) 
        { 
        }

        public void Fail(QuerySession session, MelmeTro.RSBException error)
        {
            if ((this.itemCount != 0))
            {
                this.buffer.Append(this.lineSeparator);
            }
            // An error becomes a two-field row holding the prefixed code and message, each escaped
            // like a normal field.
            this.buffer.Append(EscapeField(("rsb:ecode:: " + MelmeTro.FeedOps.Sort.ReadErrorField(error, 125, 44))));
            this.buffer.Append(separator);
            this.buffer.Append(EscapeField(("rsb:emessage:: " + ServiceException.ExtractMessage(error, 458, 469))));
            itemCount++;
            FlushBuffer(session);
        }

        public void Finish(QuerySession session)
        {
            string format = session.settings.Format;

            // excludeRss is read only when WriteItem first builds the columns, so setting it here
            // changes output only if no item has been written yet.
            if (WebUtils.ContainsText(ConfigKeys.ExNonRss, session.settings))
            {
                this.excludeRss = true;
            }
    
            // Any format that does not match "csv" falls to the tab branch below.
            if ((StringChecks.AreEqual(format, "csv", 246, 149) == true))
            {
                string fileName = "melmetro.csv";
                
                ItemAttributes input = session.GetCurrentInput();
                string title= input.GetAttr("rss:title");
                // Without an rss:title the default name stays; with a title such as Sales the
                // download is named Sales.csv.
                if ((title != null))
                {
                    fileName = (title + ".csv");
                }
                
                // Content-Disposition is set only when the session carries a headers item.
                if ((session.GetItem(HttpHeaderAttributes.HttpHeadersName) != null))
                {
                    session.GetItem(HttpHeaderAttributes.HttpHeadersName).SetAttr("Content-Disposition", ("attachment; filename=" + fileName));
                }
                separator = ',';
            }
            else
            {
                string fileName = "melmetro.tsv";
                
                ItemAttributes input = session.GetCurrentInput();
                string title= input.GetAttr("rss:title");
                if ((title != null))
                {
                    fileName = (title + ".tsv");
                }
                
                if ((session.GetItem(HttpHeaderAttributes.HttpHeadersName) != null))
                {
                    session.GetItem(HttpHeaderAttributes.HttpHeadersName).SetAttr("Content-Disposition", ("attachment; filename=" + fileName));
                }
                separator = '\t';
            }
        }

        private void WriteItem(ItemAttributes item)
        {
            // The first item decides the columns: its attribute names, ordered through SortList
            // and filtered by registry lookup. Attributes that appear only in later items are
            // never written.
            if ((this.columns == null))
            {
                this.columns = new StringList();
                StringList names = item.ListAttrNames(null, false);

                if ((names.Count() > 0))
                {
                    MelmeTro.FeedOps.Random.SortList(names, 280, 305);
                }

                bool first = true;
                for (int i= 0; (i < names.Count()); i++)
                {
                    string name= ((string)(names.Get(i)));
                    RegistryEntry entry = WebUtils.LookupEntry(name);
                    // Names with no registry entry are skipped, and so are rss-linked ones when
                    // excludeRss is set.
                    if (((entry == null) 
                                || ((entry.Link != null) 
                                && (StringChecks.AreEqual(entry.Link, "rss", 743, 644) && excludeRss))))
                    {
                        continue;
                    }

                    // The first flag, not the loop index, decides the separator, so skipped names
                    // leave no empty header fields.
                    if ((first == false))
                    {
                        this.header = ODataQueryWriter.ConcatValues(this.header, separator, 433, 425);
                    }
                    else 
                    {
                        first = false;
                    }
                    // columns keeps the attribute names, while the header shows each entry's
                    // escaped Title.
                    Asn1Object.AddOrIndexOf(this.columns, name, 185, 181);
                    this.header = CryptoParameters.ConcatStrings(this.header, EscapeField(entry.Title), 550, 569);
                }

                this.buffer.Append(this.header);
                this.buffer.Append(this.lineSeparator);
            }

            // Every row has one field per column, in header order; a null value list yields an
            // empty field through JoinValues.
            for (int i= 0; (i < this.columns.Count()); i++)
            {
                if ((i != 0))
                {
                    this.buffer.Append(separator);
                }

                string column= ((string)(this.columns.Get(i)));
                this.buffer.Append(this.EscapeField(this.JoinValues(item.GetValues(column, true))));
            }
        }
        
        private string EscapeField(string value)
        {
            string result = "";
            
            bool hasSeparator = false;
            bool hasQuote = false;
    
            if ((AlternatePacket.FindCharIndex(value, separator, 335, 323) != -1))
            {
                hasSeparator = true;
            }
            
            if ((AlternatePacket.FindCharIndex(value, '"', 798, 786) != -1))
            {
                hasQuote = true;
            }
    
            // A field is quoted only when it holds the separator or a quote; for example a,"b"
            // with a comma separator becomes "a,""b""".
            if ((hasSeparator 
                        || (hasQuote == true)))
            {
                result = CryptoParameters.ConcatStrings(result, ("\"" + ""), 108, 115);
            }
    
            for (int i= 0; (i < value.Length); i++)
            {
                char current = Asn1Object.GetCharAt(value, i, 927, 915);
                if ((current == '"'))
                {
                    result = CryptoParameters.ConcatStrings(result, ("\"\"" + ""), 987, 964);
                }
                else if ((current == '\r'))
                {
                    // Carriage returns and line feeds are dropped, not quoted, so each record
                    // stays on one line.
                    continue;
                }
                else if ((current == '\n'))
                {
                    continue;
                }
                else 
                {
                    result = ODataQueryWriter.ConcatValues(result, current, 127, 103);
                }
            }
    
            if ((hasSeparator 
                        || hasQuote))
            {
                result = (result + "\"");
            }
            
            return result;
        }

        private void FlushBuffer(QuerySession session)
        {
            try
            {
                byte[] data = ArraySlicer.ToBytes(this.buffer.GetText());
                // With no default scope the text is written nowhere, but the buffer is still reset
                // below.
                if ((session.defaultScope != null))
                {
                    session.defaultScope.Write(data);
                    session.defaultScope.Flush();
                }

                // This reset follows a successful write; if Write or Flush throws, it is skipped
                // and the unsent text stays in the buffer.
                this.buffer = new OutputBuffer();
            }
            catch (Exception ex)
            {
                // Any failure is rethrown as an RSBException carrying the original exception's
                // description.
                throw new MelmeTro.RSBException("rsb:console_repsonse", CryptoParameters.ConcatStrings("Unable to write csv/tsv to the response.The write failed because of the following error.", ServiceException.DescribeException(ex), 985, 966));
            }
        }

        private string JoinValues(StringList values)
        {
            string result = "";
            if ((values != null))
            {
                // A single value is returned as is, and several are joined with single spaces, so
                // [a, b, c] gives "a b c"; a null list gives an empty string.
                if ((values.Count() == 1))
                {
                    result = ((string)(values.Get(0)));
                }
                else
                {
                    for (int i= 0; (i < values.Count()); i++)
                    {
                        if ((i != 0))
                        {
                            result = CryptoParameters.ConcatStrings(result, " ", 928, 959);
                        }
                        result = CryptoParameters.ConcatStrings(result, ((string)(values.Get(i))), 938, 949);
                    }
                }
            }

            return result;
        }
    }
}
