/*
 * Streams an AtomPub service document. The first Start, Apply or Fail writes and flushes the
 * <service> opening, with an xml:base taken from the input's rss:link and a <workspace> titled
 * from the input's title attribute. Each Apply adds one <collection> for an item that has a title
 * attribute, and Start closes the workspace and the service. Finish sets the response Content-Type
 * and DataServiceVersion headers when the session has a headers item.
 */
namespace shared30l
{
    internal sealed class ServiceDocumentWriter : IPhaseHandler, IApplier
    {
        private const int NotImplementedCode = 501;
        /// <summary>
        /// Writes the header first when nothing has been written yet, so an empty result still
        /// yields a complete document.
        /// </summary>
        public void Start(QuerySession session)
        {
            if (!started)
            {
                WriteHeader(session);
            }
            buffer.Append(CryptoParameters.ConcatStrings(Indent, "</workspace>\r\n</service>\r\n", 962, 989));
            this.WriteOutput(session);
        }
        /// <summary>
        /// Makes sure the header is out, then appends the error code and message as rsb elements
        /// and flushes them; no closing tags are written here.
        /// </summary>
        public void Fail(QuerySession session, MelmeTro.RSBException error)
        {
            ItemAttributes input = null;
            string message = "";
            message = CryptoParameters.ConcatStrings(message, ServiceException.ExtractMessage(error, 564, 555), 917, 906);
            if (!started)
            {
                if (session != null && input == null)
                {
                    input = session.GetCurrentInput();
                }
                if (input != null)
                {
                    input.SetAttr("rss:title", CryptoParameters.ConcatStrings("Error code: ", ServiceException.ExtractMessage(error, 698, 677), 341, 330));
                    input.SetAttr("rss:description", CryptoParameters.ConcatStrings("Error : ", ServiceException.ExtractMessage(error, 912, 911), 166, 185));
                }
                this.WriteHeader(session);
                started = true;
            }
            buffer.Append("<rsb:ecode>" + WebUtils.HtmlEncode(MelmeTro.FeedOps.Sort.ReadErrorField(error, 325, 276)) + "</rsb:ecode>");
            buffer.Append("<rsb:emessage>" + WebUtils.HtmlEncode(message) + "</rsb:emessage>");
            this.WriteOutput(session);
        }
        public void Finish(QuerySession session)
        {
            if (session.GetItem(HttpHeaderAttributes.HttpHeadersName) != null)
            {
                session.GetItem(HttpHeaderAttributes.HttpHeadersName).SetAttr("Content-Type", "application/xml;charset=utf-8");
                session.GetItem(HttpHeaderAttributes.HttpHeadersName).SetAttr("DataServiceVersion", "1.0;");
            }
        }
        /// <summary>
        /// Finds the first attribute whose local name is "title" in any letter case, such as
        /// "atom:TITLE", and uses its value both as the collection href and as the collection
        /// title. Items without such an attribute add nothing, though the flush still runs.
        /// </summary>
        public void Apply(QuerySession session, ItemAttributes item)
        {
            if (!started)
            {
                this.WriteHeader(session);
            }
            bool hasTitle = false;
            string name = "";
            string key = "";
            if (item != null)
            {
                StringList names = item.ListAttrNames(null, false);
                for (int i = 0; i < names.Count(); i++)
                {
                    // The full name is kept as the lookup key, so a "title" attribute is looked
                    // up by its own name, with or without a prefix.
                    name = (string)names.ItemAt(i);
                    key = name;
                    int colon = AlternatePacket.FindCharIndex(name, ':', 767, 755);
                    if (colon != -1)
                    {
                        name = AttributeNameMatcher.Substring(name, colon + 1);
                    }
                    if (AttributeNameMatcher.EqualsIgnoreCase(name, "title"))
                    {
                        hasTitle = true;
                        break;
                    }
                }
                if (hasTitle)
                {
                    buffer.Append(CryptoParameters.ConcatStrings(Indent2, "<collection href=\"", 929, 958));
                    buffer.Append(WebUtils.HtmlEncode(item.GetAttr(key)));
                    buffer.Append("\">\r\n");
                    buffer.Append(CryptoParameters.ConcatStrings(Indent3, "<atom:title>", 900, 923));
                    buffer.Append(WebUtils.HtmlEncode(item.GetAttr(key)));
                    buffer.Append("</atom:title>\r\n");
                    buffer.Append(Indent2 + "</collection>\r\n");
                }
            }
            this.WriteOutput(session);
        }
        /// <summary>
        /// Writes the buffer to ResponseOutput, or to the session default scope when ResponseOutput
        /// is null, resets the buffer only after success, and wraps any failure in an RSBException.
        /// </summary>
        private void WriteOutput(QuerySession session)
        {
            try
            {
                byte[] data = null;
                ByteStream output = ResponseOutput;
                data = ArraySlicer.GetBytes(buffer.GetText());
                if (output == null && session.defaultScope != null)
                {
                    output = session.defaultScope;
                }
                if (output != null)
                {
                    output.WriteBytes(data);
                    output.Flush();
                }
                buffer = new OutputBuffer();
            }
            catch (System.Exception ex)
            {
                throw new MelmeTro.RSBException("rsb:atom_repsonse", CryptoParameters.ConcatStrings("Unable to write an ATOM feed to the response stream.The write failed because of the following error.", ServiceException.DescribeException(ex), 965, 986));
            }
        }
        /// <summary>
        /// The workspace title falls back to "Default" when the input has no title attribute, and
        /// the header is flushed at once.
        /// </summary>
        private void WriteHeader(QuerySession session)
        {
            started = true;
            buffer.Append("<?xml version=\"1.0\" encoding=\"utf-8\" standalone=\"yes\"?>\r\n");
            buffer.Append("<service xml:base=\"");
            ItemAttributes input = session.GetCurrentInput();
            string link = input.GetAttr("rss:link");
            string title = input.GetAttr("title");
            if (title == null)
            {
                title = "Default";
            }
            buffer.Append(WebUtils.HtmlEncode(link));
            buffer.Append("\" ");
            buffer.Append(RandomSource.JoinParts("xmlns:atom=\"", AtomNamespace, "\" ", 227, 150));
            buffer.Append(RandomSource.JoinParts("xmlns:app=\"", AppNamespace, "\" ", 337, 292));
            buffer.Append(RandomSource.JoinParts("xmlns=\"", AppNamespace, "\">\r\n", 301, 344));
            buffer.Append(CryptoParameters.ConcatStrings(Indent, "<workspace>\r\n", 437, 426));
            buffer.Append(Indent2 + "<atom:title>" + WebUtils.HtmlEncode(title) + "</atom:title>\r\n");
            this.WriteOutput(session);
        }
        /// <summary>
        /// Set by WriteHeader, so the header is written only once.
        /// </summary>
        private bool started = false;
        private OutputBuffer buffer = new OutputBuffer();
        public ByteStream ResponseOutput = null;
        public ServiceDocumentWriter()
        {
        }
        private static string AppNamespace = "http://www.w3.org/2007/app";
        private static string AtomNamespace = "http://www.w3.org/2005/Atom";
        private static string Indent = "  ";
        private static string Indent2 = CryptoParameters.ConcatStrings(Indent, Indent, 626, 621);
        private static string Indent3 = CryptoParameters.ConcatStrings(Indent2, Indent, 658, 653);
        private static string Indent4 = CryptoParameters.ConcatStrings(Indent3, Indent, 120, 103);
        private static string Indent5 = string.Concat(Indent4, Indent);
    }
}
