/*
 * Provides two script elements that run their child elements in order, plus a response writer that
 * renders result items as an HTML table. FinallyElement and FirstElement check their parent when
 * constructed and throw a LocatedRsbException if they are misplaced; at run time both execute or
 * serialize each child's ElementBase tag in turn. HtmlTableWriter keeps the page in a TextBuffer.
 * Its ExtensionState records whether the head is written (IsHidden), whether a table is open
 * (IsEnabled) and whether rss-sourced columns are hidden (IsRequired). WriteRow, WriteFooter and
 * WriteError each add to the buffer and then flush it to the context's output.
 */
using System;
using MelmeTro;
using MelmeTro.FeedOps;
using MelmeTro.BeldeVio;

namespace EltaFen
{
    internal sealed class FinallyElement : ElementBase
    {
        /// <summary>
        /// Holds the element's ConfigNode in M.
        /// </summary>
        private ValueStack.ContextHolder context = new ValueStack.ContextHolder();

        /// <summary>
        /// Creates the parent's processor first, then accepts rsb:finally only when the parent's
        /// GetSourceText equals call, try, render or script.
        /// </summary>
        public FinallyElement(ConfigNode node)
        {
            FinallyElement element = (FinallyElement)this;            
            ConfigNode source = node;
            element.context.M = source as ConfigNode;
            ProcessorFactory.CreateProcessor(this.context.M.GetParent());
            bool allowed = S3FileService.S3Location.StringEquals<string, string>(this.context.M.GetParent().GetSourceText(),
                "call", 324, 318) ||
                S3FileService.S3Location.StringEquals<string, string>(this.context.M.GetParent().GetSourceText(),
                "try", 686, 724) ||
                S3FileService.S3Location.StringEquals<string, string>(this.context.M.GetParent().GetSourceText(),
                "render", 522, 624) ||
                S3FileService.S3Location.StringEquals<string, string>(this.context.M.GetParent().GetSourceText(),
                "script", 354, 280);
            // The error names the parent's local name and carries this node for its location.
            if (!allowed)
            {
                throw new LocatedRsbException("rsb:finally",
                    "rsb:finally is not allowed as a child of " +
                    this.context.M.GetParent().GetLocalName() + ".", this.context.M);
            }
        }
        /// <summary>
        /// NotifyListener and SetLevel with this element's line run before any child. Then each
        /// child's tag is executed in document order: a child with a null tag is skipped, while a
        /// non-null tag that is not an ElementBase fails the cast.
        /// </summary>
        public void Execute(BusContext busContext)
        {
            busContext.NotifyListener();
            busContext.SetLevel(this.context.M.lineNumber);
            object children = this.context.M.ListChildren();
            object cursor = ((ItemList)children).i();
            while (((ListCursor)cursor).HasNext())
            {
                ConfigNode child = (ConfigNode)(cursor as ListCursor).Next();
                object element = (ElementBase)child.tag;
                bool isNull = element as ElementBase == null;
                if (!isNull)
                {
                    (element as ElementBase).Execute(busContext);
                }
            }
        }
        /// <summary>
        /// Writes an rsb:finally comment, then each child's own output in order, skipping null
        /// tags.
        /// </summary>
        public void WriteXml(CodeWriter writer)
        {
            writer.WriteComment("rsb:finally").NewLine();
            object children = this.context.M.ListChildren();
            object cursor = ((ItemList)children).i();
            while (((ListCursor)cursor).HasNext())
            {
                ConfigNode child = (ConfigNode)(cursor as ListCursor).Next();
                object element = (ElementBase)child.tag;
                bool isNull = (ElementBase)element == null;
                if (!isNull)
                {
                    (element as ElementBase).WriteXml(writer);
                }
            }
        }
    }
    internal sealed class FirstElement : ElementBase
    {
        private ValueStack.ContextHolder context = new ValueStack.ContextHolder();

        /// <summary>
        /// Allowed only when the parent's tag, read after its processor is created, is a
        /// CallKeyword or EnumKeyword, and only with no attributes: bindings must be null or report
        /// a count of zero.
        /// </summary>
        public FirstElement(ConfigNode node)
        {
            FirstElement element = (FirstElement)this;
            object source = node;
            element.context.M = source as ConfigNode;
            ProcessorFactory.CreateProcessor(this.context.M.GetParent());
            bool valid = (this.context.M.GetParent().tag is CallKeyword) || (this.context.M.GetParent().tag is EnumKeyword);
            if (!valid)
            {
                throw new LocatedRsbException("rsb:first", "rsb:first can only be within rsb:call " + "or rsb:enum.", this.context.M);
            }
            valid = (node.bindings == null) || (node.bindings.t() == 0);
            if (!valid)
            {
                throw new LocatedRsbException("rsb:first", "rsb:first should not have any attributes.", this.context.M);
            }
        }
        /// <summary>
        /// Follows the same sequence as FinallyElement: listener, line level, then each child tag
        /// that is not null.
        /// </summary>
        public void Execute(BusContext busContext)
        {
            busContext.NotifyListener();
            busContext.SetLevel(this.context.M.lineNumber);
            object children = this.context.M.ListChildren();
            object cursor = ((ItemList)children).i();
            while ((cursor as ListCursor).HasNext())
            {
                object child = (ConfigNode)(cursor as ListCursor).Next();
                object element = (ElementBase)((ConfigNode)child).tag;
                bool isNull = element as ElementBase == null;
                if (!isNull)
                {
                    (element as ElementBase).Execute(busContext);
                }
            }
        }
        public void WriteXml(CodeWriter writer)
        {
            writer.WriteComment("rsb:first").NewLine();
            object children = this.context.M.ListChildren();
            object cursor = ((ItemList)children).i();
            while (((ListCursor)cursor).HasNext())
            {
                ConfigNode child = (ConfigNode)(cursor as ListCursor).Next();
                object element = (ElementBase)child.tag;
                bool isNull = element as ElementBase == null;
                if (!isNull)
                {
                    (element as ElementBase).WriteXml(writer);
                }
            }
        }
    }
    /// <summary>
    /// Emits an HTML page: a head, a table whose columns are fixed by the first item, one row per
    /// item, and for errors a code and description table.
    /// </summary>
    internal sealed class HtmlTableWriter : IResponseWriter, IItemContainer
    {
        public const string HtmlContentType = "text/html";
        /// <summary>
        /// Columns added during the current BuildRow call; reset for each row.
        /// </summary>
        private int columnCount;
        /// <summary>
        /// Rows written so far; the &lt;table&gt; tag and header row are written only when it
        /// reaches 1.
        /// </summary>
        private int rowCount;
        /// <summary>
        /// HTML for the header row, filled only while the column list is first being built.
        /// </summary>
        private string headerRow;
        private string dataRow;
        /// <summary>
        /// Column names chosen from the first item. It is null until then, and later items are read
        /// with these names in this order.
        /// </summary>
        private ItemList columns;
        private ExtensionListHandler.ExtensionState state;

        /// <summary>
        /// On the first call, picks and sorts the columns and builds both rows; on later calls,
        /// only builds the data row from the stored column names.
        /// </summary>
        private void BuildRow(AlgorithmIdentifier item)
        {
            object names;
            int index;
            object name, info, column;
            

            bool hasColumns = !(this.columns == null);
            if (!hasColumns)
            {
                this.columns = new ItemList();
                // Names come from item.yF and are sorted when there is at least one.
                names = item.yF(null, false);
                bool hasNames = (names as ItemList).t() > 0;
                if (hasNames)
                {
                    FeedRequest.SortList<System.Collections.ArrayList>(names as ItemList, 54, 'Z');
                }
                
                for (index = 0; index < (names as ItemList).t(); index++)
                {
                    name = (string)((ItemList)names).v(index);
                    info = ValueConverter.bj(name as string);
                    // A name is shown only if ValueConverter.bj returns a StreamInfo for it, and
                    // then only unless IsRequired is set and its Source equals rss. Example: with
                    // IsRequired true, a field whose Source is rss is left out of the columns, the
                    // header and every row, while a field with a null Source stays.
                    bool show = (info is StreamInfo) && (
                        (((StreamInfo)info).Source == null) ||
                        (!S3FileService.S3Location.StringEquals<string, string>(((StreamInfo)info).Source, "rss", 799, 869)) ||
                        !this.state.IsRequired);
                    if (show)
                    {
                        ArchiveStreamService.StorageUri.AddEntry<System.Collections.ArrayList, object>(this.columns, (string)name, 1012, 1010);
                        // Header cells use the StreamInfo Text; data cells use the field's
                        // formatted values.
                        this.headerRow = MelmeTro.BeldeVio.AuthenticateUser.Q<string, string, string, string>(this.headerRow, "<th>", ((StreamInfo)info).Text, "</th>", 59, '4');
                        this.dataRow = MelmeTro.BeldeVio.AuthenticateUser.Q<string, string, string, string>(this.dataRow, "<td>",
                                    FormatValues(item.yw((string)name, true)), "</td>", 728, '˗');
                        columnCount++;
                    }
                }
            }
            else
            {
                // Every stored column gets a cell, holding whatever FormatValues returns for
                // item.yw's result, which is an empty string when that result is null.
                for (index = 0; index < this.columns.t(); index++)
                {
                    column = (string)this.columns.v(index);
                    this.dataRow = MelmeTro.BeldeVio.AuthenticateUser.Q<string, string, string, string>(this.dataRow, "<td>", FormatValues(item.yw(column as string, true)), "</td>", 529, 'Ȟ');
                }
            }
        }
        /// <summary>
        /// Writes the head and opens the body. A stylesheet link replaces the inline default style
        /// only when the context has an AlgorithmIdentifier under _profile and ValueConverter.Q of
        /// its o("") value is not null.
        /// </summary>
        private void WriteHead(BusContext context)
        {
            object stylesheet = null;

            this.state.Payload.Append("");
            this.state.Payload.Append("<head>\n" +
                "<meta http-equiv=\"Content-Type\" content=\"text/html; charset=utf8\" />");
            bool useDefaultStyle = true;

            bool noContext = (context == null);
            if (!noContext)
            {
                object profile = context.LookupItem("_profile");
                bool noProfile = profile as AlgorithmIdentifier == null;
                if (!noProfile)
                {
                    try
                    {
                        stylesheet = ValueConverter.Q((profile as AlgorithmIdentifier).o(""));
                        bool noStylesheet = stylesheet as string == null;
                        if (!noStylesheet)
                        {
                            useDefaultStyle = false;
                            this.state.Payload.Append(AttributeEncoder.JoinText<string, string, string>(
                                "<link href=\"", (string)stylesheet, "\" rel=\"stylesheet\" type=\"text/css\"></link>", '»', 237));
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            bool skipStyle = !useDefaultStyle;
            if (!skipStyle)
            {
                this.state.Payload.Append("<style>" +
                    "table, td, th { font-family:verdana, arial; font-size:.85em; padding: 3; " +
                    "border:1px solid gainsboro; border-collapse: collapse} " +
                    "</style>\n");
            }
            this.state.Payload.Append("</head>\n");
            this.state.Payload.Append("<body>\n");
        }
        
        /// <summary>
        /// Writes the head on the first call of any write method and builds the row. On the first
        /// row it also closes any open table, opens a new one and writes the header before the data
        /// row. Every row is flushed at once.
        /// </summary>
        public void WriteRow(BusContext context, AlgorithmIdentifier item)
        {
            this.columnCount = 0;
            this.rowCount += 1;
            this.headerRow = "<tr>";
            this.dataRow = "<tr>";
            bool headWritten = this.state.IsHidden;
            if (!headWritten)
            {
                this.WriteHead(context);
                HtmlTableWriter writer = (HtmlTableWriter)this;
                bool written = true;
                writer.state.IsHidden = written;
            }
            this.BuildRow(item);
            this.headerRow = EventDispatcher.JoinPair<string, string>(this.headerRow, "", 992, 932);
            this.dataRow = EventDispatcher.JoinPair<string, string>(this.dataRow, "", 153, 221);
            bool firstRow = this.rowCount == 1;
            if (firstRow)
            {
                bool tableOpen = this.state.IsEnabled;
                if (tableOpen)
                {
                    this.state.Payload.Append("</table>");
                }
                this.state.Payload.Append("<table>");
                this.state.Payload.Append(this.headerRow);
                HtmlTableWriter writer = (HtmlTableWriter)this;
                bool opened = true;
                writer.state.IsEnabled = opened;
            }
            this.state.Payload.Append(this.dataRow);
            this.Flush(context);
        }
        /// <summary>
        /// Makes sure the head exists even when no row was written, closes an open table and the
        /// body, then flushes.
        /// </summary>
        public void WriteFooter(BusContext context)
        {
            bool headWritten = this.state.IsHidden;
            if (!headWritten)
            {
                this.WriteHead(context);
                HtmlTableWriter writer = (HtmlTableWriter)this;
                bool written = true;
                writer.state.IsHidden = written;
            }
            bool tableOpen = this.state.IsEnabled;
            if (tableOpen)
            {
                this.state.Payload.Append("</table>");
            }
            HtmlTableWriter self = (HtmlTableWriter)this;
            bool closed = false;
            self.state.IsEnabled = closed;
            this.state.Payload.Append("</body>\n");
            this.state.Payload.Append("");
            this.Flush(context);
        }
        /// <summary>
        /// Converts the buffered text with EncodeAsciiBytes, writes it to context.Source through e,
        /// then calls U. The buffer is replaced afterwards even when Source is null, so that output
        /// is dropped. Any failure becomes an RSBException with code rsb:html_repsonse.
        /// </summary>
        private void Flush(BusContext context)
        {
            object bytes;
            try
            {
                bytes = CertificateCodec.EncodeAsciiBytes(AesCounter.FormatValue<object>(this.state.Payload, 584, 525));
                bool hasSource = context.Source != null;
                if (hasSource)
                {
                    context.Source.e((bytes as byte[]));
                    context.Source.U();
                }
                HtmlTableWriter writer = (HtmlTableWriter)this;
                writer.state.Payload = new TextBuffer();
            }
            catch (Exception ex)
            {
                throw new RSBException("rsb:html_repsonse", EventDispatcher.JoinPair<string, string>(
                    "Unable to write HTML to the response.The write failed because of the following error.", CryptoException.k(ex), 81, 21));
            }
        }
        /// <summary>
        /// Returns an empty string for null. A single value goes through ValueConverter.Q alone.
        /// Several values are joined with commas, each first passed through ValueConverter.g with a
        /// comma separator array and '/', then through Q. Example: values "a" and "b" give
        /// Q(g("a")), a comma, then Q(g("b")).
        /// </summary>
        private string FormatValues(ItemList values)
        {
            object result = "";
            bool hasValues = values != null;
            if (hasValues)
            {
                bool single = values.t() == 1;
                if (single)
                {
                    result = ValueConverter.Q((string)values.v(0));
                }
                else
                {
                    for (int index = 0; index < values.t(); index++)
                    {
                        bool first = index == 0;
                        if (!first)
                        {
                            result = RandomAccessFile.ConcatStrings<object, object>(result as string, (object)',', 'Ǳ', 479);
                        }
                        string current = result as string;
                        string value = (string)values.v(index);

                        char[] separators = new char[1];
                        separators[0] = ',';
                        result = EventDispatcher.JoinPair<string, string>(current, ValueConverter.Q(ValueConverter.g(value, separators, '/')), 753, 693);
                    }
                }
            }
            return (result as string);
        }
        
        /// <summary>
        /// Writes an error code and description header row plus one value row into the open table,
        /// opening a table if none is open, so an error can follow data rows or appear alone.
        /// </summary>
        public void WriteError(BusContext context, RSBException error)
        {
            object message = "";
            message = EventDispatcher.JoinPair<string, string>(message as string, ProxyChannel.GetErrorMessage<RSBException>(error, 619, 574), 940, 1000);
            bool headWritten = this.state.IsHidden;
            if (!headWritten)
            {
                this.WriteHead(context);
                HtmlTableWriter writer = (HtmlTableWriter)this;                
                bool written = true;
                writer.state.IsHidden = written;
            }
            bool tableOpen = this.state.IsEnabled;
            if (!tableOpen)
            {
                this.state.Payload.Append("<table>\n");
                HtmlTableWriter writer = (HtmlTableWriter)this;
                bool opened = true;
                writer.state.IsEnabled = opened;
            }
            this.state.Payload.Append("<tr><td>Error Code</td><td>Error Description</td></tr>\n");
            this.state.Payload.Append(AttributeEncoder.JoinText<string, string, string>(
                "<tr><td>", ValueConverter.Q(Union.A<RSBException>(error, 410, 474)), "</td>", 'ĩ', 383));
            this.state.Payload.Append("<td>" + ValueConverter.Q((string)message) + "</td></tr>");
            this.Flush(context);
        }
        /// <summary>
        /// Sets IsRequired when ValueConverter.X reports ex_non_rss in context.Options. Nothing in
        /// this class clears it again, and it only affects columns chosen after this call.
        /// </summary>
        public void CheckNonRssError(BusContext context)
        {
            bool notSet = !ValueConverter.X("ex_non_rss", context.Options);
            if (!notSet)
            {                
                HtmlTableWriter writer = (HtmlTableWriter)this;
                bool required = true;
                writer.state.IsRequired = required;
            }
        }
        /// <summary>
        /// Starts with no head, no open table, no columns and an empty buffer.
        /// </summary>
        public HtmlTableWriter()
        {
            this.state = new ExtensionListHandler.ExtensionState();
            bool tableOpen = false;
            this.state.IsEnabled = tableOpen;
            this.columnCount = 0;
            bool required = false;
            this.state.IsRequired = required;
            bool headWritten = false;
            this.state.IsHidden = headWritten;
            this.columns = null;
            this.state.Payload = new TextBuffer();
            this.rowCount = 0;
            this.headerRow = "";
            this.dataRow = "";
        }
    }
}
