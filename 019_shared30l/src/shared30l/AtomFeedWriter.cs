/*
 * Writes an Atom response in the data services format to the session's output stream, in one of
 * two modes. In feed mode, WriteHeader emits the <feed> opening and the feed-level elements on the
 * first Apply or at Start. Each Apply then renders one item as an entry and flushes it at once,
 * and Start closes the feed. In single-entry mode, chosen in Finish from the format setting, the
 * first item is rendered into entryXml and held until Start, and a second item raises an error.
 * Finish must run before WriteHeader, because WriteHeader reads the input's updated value without
 * a null check.
 */
namespace shared30l
{
    internal sealed class AtomFeedWriter : IPhaseHandler, IApplier
    {
        private const int ServerErrorCode = 500;
        private const int BadRequestCode = 400;

        /// <summary>
        /// Sets headerWritten before any output, so a failure here is not retried by the next Apply
        /// or Start. Title and base URL are taken from the input's odata:title and odata:link only
        /// when a title is present; otherwise the empty defaults stay. On an RSBException the
        /// partial header is thrown away, headerFailed makes later Apply calls return early, and
        /// Fail writes an error document instead.
        /// </summary>
        private void WriteHeader(QuerySession session, ItemAttributes item)
        {
            headerWritten = true;
            try
            {
                if (input != null && input.GetAttr(TitleKey) != null)
                {
                    title = input.GetAttr(TitleKey);
                    baseUrl = input.GetAttr(LinkKey);
                    if (baseUrl == null)
                    {
                        baseUrl = "";
                    }
                    // When the link contains the marker text, the base URL is cut to end four
                    // characters past the start of the marker, and a slash is appended.
                    int index = IndexFinder.IndexOf(baseUrl, ".torratia", 962, 915);
                    if (index > -1)
                    {
                        baseUrl = CryptoParameters.ConcatStrings(AttributeNameMatcher.Substring(baseUrl, 0, index + 4), "/", 564, 555);
                    }
                }
                // Each declaration written into the <feed> tag is also stored in namespaces, which
                // is handed to every FeedWriter so entries can reuse the same prefixes.
                buffer.Append("<?xml version=\"1.0\" encoding=\"UTF-8\"?>\r\n");
                buffer.Append(RandomSource.JoinParts("<feed xmlns=\"", AtomNamespace, "\" ", 917, 992));
                buffer.Append(RandomSource.JoinParts("xml:base=\"", WebUtils.HtmlEncode(baseUrl), "\" ", 698, 719));
                buffer.Append(RandomSource.JoinParts("xmlns:m=\"", MetadataNamespace, "\" ", 341, 288));
                buffer.Append(RandomSource.JoinParts("xmlns:info=\"", RssRequestProcessor.OpsNamespace, "\" ", 912, 997));
                buffer.Append("xmlns:x=\"http://schemas.microsoft.com/ado/2007/08/dataservices\"");
                namespaces.Set("base", RandomSource.JoinParts("xmlns:base=\"", WebUtils.HtmlEncode(baseUrl), "\"", 166, 211));
                namespaces.Set("m", RandomSource.JoinParts("xmlns:m=\"", MetadataNamespace, "\"", 325, 304));
                namespaces.Set("info", RandomSource.JoinParts("xmlns:info=\"", RssRequestProcessor.OpsNamespace, "\"", 767, 650));
                namespaces.Set("x", "xmlns:x=\"http://schemas.microsoft.com/ado/2007/08/dataservices\"");
                buffer.Append(">\r\n");
                buffer.Append(CryptoParameters.ConcatStrings(Indent, "<title type=\"text\">", 929, 958));
                buffer.Append(WebUtils.HtmlEncode(title));
                buffer.Append("</title>\r\n");
                buffer.Append(MelmeTro.FileOps.Read.ConcatStrings(Indent, "<id>", WebUtils.HtmlEncode(baseUrl), "</id>\r\n", 146, 151));
                buffer.Append(CryptoParameters.ConcatStrings(Indent, "<updated>", 900, 923));
                // The feed's updated time is the input's atom:updated value when it has one, and
                // otherwise the current UTC time.
                if (input.GetFirstValue("atom:updated", true) == null)
                {
                    buffer.Append(WebUtils.UtcTimestamp());
                }
                else
                {
                    buffer.Append(WebUtils.HtmlEncode(input.GetFirstValue("atom:updated", true)));
                }
                buffer.Append("</updated>\r\n");
                // operation is set only by Finish, when the input names an operation that exists
                // in the settings.
                if (operation != null)
                {
                    buffer.Append(operation.GetXml());
                }
                // The self link uses the same base URL as the <id> element and the xml:base
                // attribute.
                buffer.Append(string.Concat(Indent, "<link rel=\"self\" title=\"", WebUtils.HtmlEncode(baseUrl), "\" href=\"", WebUtils.HtmlEncode(baseUrl), "\" />\r\n"));
            }
            catch (MelmeTro.RSBException ex)
            {
                // A fresh buffer drops the half-written header, so the error document written by
                // Fail starts from nothing.
                buffer = new OutputBuffer();
                headerFailed = true;
                this.Fail(session, ex);
            }
        }
        /// <summary>
        /// Builds the entry key as "(value)" from the first item attribute whose local name, the
        /// text after the first colon, matches the local name of the input's odata:key. Both names
        /// pass through the same TransformText call before they are compared. For example,
        /// odata:key "d:ID" and item attribute "x:ID" = "7" give "(7)". Throws when no attribute
        /// matches.
        /// </summary>
        private string BuildKey(ItemAttributes item)
        {
            string key = "(";
            StringList names = item.ListAttrNames(null, false);
            string keyName = input.GetAttr("odata:key");
            string keyLocalName;
            int colon = AlternatePacket.FindCharIndex(keyName, ':', 417, 429);
            if (colon > -1)
            {
                keyLocalName = AttributeNameMatcher.Substring(keyName, colon + 1);
            }
            else
            {
                keyLocalName = keyName;
            }
            bool found = false;
            for (int i = 0; i < names.Count(); i++)
            {
                string name = (string)names.GetAt(i);
                int separator = AlternatePacket.FindCharIndex(name, ':', 965, 969);
                string localName;
                if (separator > -1)
                {
                    localName = AttributeNameMatcher.Substring(name, separator + 1);
                }
                else
                {
                    localName = name;
                }
                if (StringChecks.AreEqual(EncodedSettingsSequence.TransformText(localName, 227, 151), EncodedSettingsSequence.TransformText(keyLocalName, 337, 293), 301, 334))
                {
                    // Only the first matching attribute is used; the break stops the search there.
                    key = CryptoParameters.ConcatStrings(key, item.GetAttr(name), 437, 426);
                    found = true;
                    break;
                }
            }
            if (!found)
            {
                throw new MelmeTro.RSBException("key_not:found", "The key for a data table should exist in every entry.");
            }
            key += ")";
            return key;
        }
        /// <summary>
        /// In feed mode, writes the header first if no item arrived, so an empty result is still a
        /// complete feed, then closes and flushes it. In single-entry mode, writes the cached entry
        /// only if one was rendered.
        /// </summary>
        public void Start(QuerySession session)
        {
            if (!(headerWritten || singleEntry))
            {
                this.WriteHeader(session, null);
            }
            if (!singleEntry)
            {
                buffer.Append("</feed>\r\n");
                WriteOutput(session);
            }
            else if (entryWritten)
            {
                buffer.Append(this.entryXml);
                WriteOutput(session);
            }
        }
        /// <summary>
        /// Sets status 500 when a key-based query matched more than one entry and 400 otherwise,
        /// logs the message, then writes an &lt;error&gt; document with the error code and message.
        /// Each stage swallows its own exceptions, so a failure while setting the status or logging
        /// does not stop the body from being written.
        /// </summary>
        public void Fail(QuerySession session, MelmeTro.RSBException error)
        {
            IFeedNode node = RequestContextFactory.CreateRequestContext();
            if (node != null)
            {
                try
                {
                    if (multipleEntries)
                    {
                        node.GetMetadata().SetStatus(500, ServiceException.ExtractMessage(error, 626, 621));
                    }
                    else
                    {
                        node.GetMetadata().SetStatus(400, ServiceException.ExtractMessage(error, 658, 653));
                    }
                    node.GetMetadata().Flush();
                }
                catch (System.Exception)
                {
                }
            }
            try
            {
                session.userContext.Log(CryptoParameters.ConcatStrings("LOG: ", ServiceException.ExtractMessage(error, 120, 103), 175, 176), error);
            }
            catch (System.Exception)
            {
            }
            try
            {
                buffer.Append("<?xml version=\"1.0\" encoding=\"UTF-8\"?>\r\n");
                buffer.Append(RandomSource.JoinParts("<error xmlns=\"", MetadataNamespace, "\">\r\n", 175, 218));
                buffer.Append(RandomSource.JoinParts("<code>", WebUtils.HtmlEncode(MelmeTro.FeedOps.Sort.ReadErrorField(error, 55, 102)), "</code>\r\n", 704, 693));
                buffer.Append("<message>" + WebUtils.HtmlEncode(ServiceException.ExtractMessage(error, 488, 503)) + "</message>\r\n");
                buffer.Append("</error>");
                this.WriteOutput(session);
                // Switching to single-entry mode keeps a later Start from appending </feed> to the
                // error document; with no entry cached, Start then writes nothing.
                singleEntry = true;
            }
            catch (System.Exception)
            {
            }
        }
        /// <summary>
        /// Sets the state that Apply and WriteHeader read. Single-entry mode is turned on when the
        /// format setting contains FormatAsEntry, the operation name comes from _opname, and the
        /// HTTP method comes from the attribute under the data URI prefix. input is taken from the
        /// session only if it is not already set.
        /// </summary>
        public void Finish(QuerySession session)
        {
            if (session.settings.Format != null && IndexFinder.IndexOf(session.settings.Format, ConfigKeys.FormatAsEntry, 404, 453) != -1)
            {
                singleEntry = true;
            }
            if (input == null)
            {
                input = session.GetCurrentInput();
            }
            this.operationName = input.GetFirstValue("_opname", false);
            httpMethod = input.GetAttr(CryptoParameters.ConcatStrings(ConfigKeys.DataUriPrefix, "httpmethod", 950, 937));
            if (this.operationName != null)
            {
                operation = (OperationDocument)session.settings.Operations.Get(this.operationName);
            }
        }
        /// <summary>
        /// In single-entry mode, keeps the first item as a standalone entry document whose id and
        /// edit link are the request link without its query string; for example, Orders(1)?a=b
        /// becomes Orders(1). The entry is written only in Start, so a second item can still turn
        /// the response into an error.
        /// </summary>
        public void Apply(QuerySession session, ItemAttributes item)
        {
            FeedWriter writer;
            if (!(headerWritten || singleEntry))
            {
                this.WriteHeader(session, item);
            }
            if (headerFailed)
            {
                return;
            }
            if (singleEntry)
            {
                if (!entryWritten)
                {
                    string link = session.GetCurrentInput().GetAttr(LinkKey);
                    int query = AlternatePacket.FindCharIndex(link, '?', 822, 826);
                    if (query > -1)
                    {
                        link = AttributeNameMatcher.Substring(link, 0, query);
                    }
                    writer = new FeedWriter(namespaces, false, item);
                    writer.UseRss = true;
                    writer.SkipContent = true;
                    writer.WriteDescription = false;
                    writer.IncludeExtraNamespaces = true;
                    item.SetAttr("atom:id", link);
                    item.SetAttr("atom:link@href", link);
                    item.SetAttr("atom:link@rel", "edit");
                    item.SetAttr("atom:link@title", this.operationName);
                    this.entryXml = "<?xml version=\"1.0\" encoding=\"utf-8\" standalone=\"yes\"?>";
                    this.entryXml = CryptoParameters.ConcatStrings(this.entryXml, writer.Render(), 341, 330);
                    entryWritten = true;
                }
                else
                {
                    // Marks the failure as a server error, so Fail sends status 500 rather than
                    // 400.
                    multipleEntries = true;
                    throw new MelmeTro.RSBException("rsb:dataservices", "Multiple entries found for key-based query.");
                }
            }
            else
            {
                // For a POST, the Location header points at the new entry and the status becomes
                // 201, but only when the session carries an HTTP headers item. For example, base
                // "svc/", title "Orders" and key "(7)" give "svc/Orders(7)".
                if (httpMethod != null && AttributeNameMatcher.EqualsIgnoreCase(httpMethod, "post"))
                {
                    if (session.GetItem(HttpHeaderAttributes.HttpHeadersName) != null)
                    {
                        session.GetItem(HttpHeaderAttributes.HttpHeadersName).SetAttr("Location", string.Concat(baseUrl, title, this.BuildKey(item)));
                        session.GetItem(ResponseContext.ResponseKey).SetAttr("statuscode", "201");
                    }
                }
                // BuildKey throws when the item lacks the key attribute, and that happens before
                // any of this entry's output is appended.
                item.SetAttr("atom:title", this.BuildKey(item));
                item.SetAttr("atom:id", RandomSource.JoinParts(baseUrl, title, this.BuildKey(item), 16, 101));
                item.SetAttr("atom:link@href", RandomSource.JoinParts(baseUrl, title, this.BuildKey(item), 168, 221));
                item.SetAttr("atom:link@rel", "edit");
                item.SetAttr("atom:link@title", title);
                writer = new FeedWriter(namespaces, false, item);
                writer.UseRss = true;
                writer.SkipContent = true;
                writer.WriteDescription = false;
                // In feed mode each entry is flushed as soon as it is rendered.
                buffer.Append(writer.Render());
                this.WriteOutput(session);
            }
        }
        /// <summary>
        /// Encodes the buffer and writes it to ResponseOutput, or to the session's default scope
        /// when ResponseOutput is null; with neither, the text is dropped. The buffer is reset only
        /// after a successful write, and any failure is rethrown as an RSBException with code
        /// rsb:ds_response.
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
                throw new MelmeTro.RSBException("rsb:ds_response", CryptoParameters.ConcatStrings("Unable to write an ATOM feed to the response stream.The write failed because of the following error.", ServiceException.DescribeException(ex), 886, 873));
            }
        }
        private OutputBuffer buffer = new OutputBuffer();
        /// <summary>
        /// Set on the first header attempt whether or not it succeeds; headerFailed records a
        /// failed attempt.
        /// </summary>
        private bool headerWritten = false;
        private bool entryWritten = false;
        /// <summary>
        /// Set when a key-based query returns more than one item; it makes Fail send status 500.
        /// </summary>
        private bool multipleEntries = false;
        private bool headerFailed = false;
        public ByteStream ResponseOutput = null;
        private AttributeMap namespaces = new AttributeMap();
        private ItemAttributes input = null;
        /// <summary>
        /// Holds the rendered single entry until Start writes it.
        /// </summary>
        private string entryXml = "";
        private string baseUrl = "";
        private string title = "";
        /// <summary>
        /// Set by Finish from the format setting, or by Fail after it has written an error
        /// document.
        /// </summary>
        private bool singleEntry = false;
        private OperationDocument operation = null;
        private string httpMethod = null;
        internal string operationName = "";
        public AtomFeedWriter()
        {
        }
        public static string AtomNamespace = "http://www.w3.org/2005/Atom";
        public static string DataServicesNamespace = "http://schemas.microsoft.com/ado/2007/08/dataservices";
        public static string MetadataNamespace = "http://schemas.microsoft.com/ado/2007/08/dataservices/metadata";
        private static string TitleKey = "odata:title";
        private static string LinkKey = "odata:link";
        /// <summary>
        /// Each further indent level adds one Indent to the level before it.
        /// </summary>
        private static string Indent = "  ";
        private static string Indent2 = CryptoParameters.ConcatStrings(Indent, Indent, 691, 684);
        private static string Indent3 = CryptoParameters.ConcatStrings(Indent2, Indent, 514, 541);
        private static string Indent4 = CryptoParameters.ConcatStrings(Indent3, Indent, 331, 340);
        private static string Indent5 = string.Concat(Indent4, Indent);
    }
}
