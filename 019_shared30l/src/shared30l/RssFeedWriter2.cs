/*
 * Streams an Atom feed with rsb and dc extensions. The header is written on the first Apply, Start
 * or Fail. It holds the <feed> tag with fixed declarations plus declarations collected from the
 * input and the first item, followed by the operation XML and feed-level metadata rendered from
 * the input. Each Apply renders one item through FeedWriter with the shared namespaces map and
 * flushes it, and Start closes the feed.
 */
namespace shared30l
{
    internal sealed class RssFeedWriter2 : IPhaseHandler, IApplier
    {
        public const int ServerErrorCode = 501;
        /// <summary>
        /// Every prefix declared on the &lt;feed&gt; tag is recorded in namespaces, which keeps
        /// each prefix declared once and is passed to each FeedWriter. All declarations must be
        /// appended before the closing "&gt;" below, so the namespace scans of the input and the
        /// item run first. An RSBException during the input scan is ignored, and the header goes on
        /// with the declarations already made.
        /// </summary>
        private void WriteHeader(QuerySession session, ItemAttributes item)
        {
            headerWritten = true;
            buffer.Append("<?xml version=\"1.0\" encoding=\"UTF-8\"?>");
            buffer.Append("<feed xmlns=\"http://www.w3.org/2005/Atom\" ");
            buffer.Append(RandomSource.JoinParts("xmlns:rsb=\"", RssRequestProcessor.OpsNamespace, "\" ", 905, 1020));
            buffer.Append("xmlns:dc=\"http://purl.org/dc/elements/1.1/\" ");
            namespaces.Set("rsb", RandomSource.JoinParts("xmlns:rsb=\"", RssRequestProcessor.OpsNamespace, "\"", 546, 599));
            buffer.Append(CryptoParameters.ConcatStrings(FeedWriter.XNamespaceAttribute, " ", 87, 72));
            namespaces.Set("x", FeedWriter.XNamespaceAttribute);
            namespaces.Set("dc", "xmlns:dc=\"http://purl.org/dc/elements/1.1/\"");
            if (session != null && input == null)
            {
                input = session.GetCurrentInput();
            }
            if (input != null)
            {
                try
                {
                    // The generator name is stored on the input, so the feed metadata rendered
                    // from the input below carries it.
                    input.SetAttr("rss:generator", WebUtils.HtmlEncode(RssFeedWriter.GeneratorName));
                    AttributeMap inputNamespaces = input.GetNamespaces();
                    AttributeEnumerator prefixes = inputNamespaces.GetKeys();
                    while (prefixes.MoveNext())
                    {
                        string prefix = (string)prefixes.GetCurrent();
                        string uri = (string)inputNamespaces.Get(prefix);
                        declaration.CreateDeclaration(prefix, uri);
                        if (namespaces.Get(prefix) == null)
                        {
                            namespaces.Set(prefix, declaration.Declaration);
                            buffer.Append(CryptoParameters.ConcatStrings(" ", declaration.Declaration, 970, 981));
                        }
                    }
                    this.AddNamespaces(input);
                }
                catch (MelmeTro.RSBException)
                {
                }
            }
            if (item != null)
            {
                this.AddNamespaces(item);
            }
            buffer.Append(">");
            if (operation != null)
            {
                buffer.Append(operation.GetXml());
            }
            if (input != null)
            {
                // Feed-level elements are rendered from the input's own attributes, without
                // generated ids.
                FeedWriter writer = new FeedWriter(namespaces, true, input);
                writer.UseRss = true;
                writer.GenerateIds = false;
                buffer.Append(writer.Render());
            }
            else
            {
                // Without an input, the only feed-level element is a generator element.
                buffer.Append(string.Concat("<generator uri=\"http://www.vendor.example\" version=\"", RssRequestProcessor.Version, "\">", WebUtils.HtmlEncode(GeneratorName), "</generator>"));
            }
        }
        /// <summary>
        /// Declares a namespace for each prefixed attribute name whose prefix is neither "rss" nor
        /// already declared. The URI comes from the item when it knows one; otherwise the prefix is
        /// bound to RssRequestProcessor.AnonymousUser's value, so the prefix is still declared. An
        /// unprefixed name makes sure the x prefix is declared. For example, "geo:lat" with a known
        /// URI adds one xmlns:geo declaration, and a later "geo:long" adds nothing.
        /// </summary>
        private void AddNamespaces(ItemAttributes item)
        {
            StringList names = item.ListAttrNames(null, false);
            for (int i = 0; i < names.Count(); i++)
            {
                string name = (string)names.ItemAt(i);
                int colon = IndexFinder.IndexOf(name, ":", 558, 639);
                if (colon != -1)
                {
                    string prefix = AttributeNameMatcher.Substring(name, 0, colon);
                    if (!(StringChecks.AreEqual(prefix, "rss", 149, 246) || namespaces.Get(prefix) != null))
                    {
                        string uri = item.GetNamespaceUri(prefix);
                        if (uri != null)
                        {
                            declaration.CreateDeclaration(prefix, uri);
                            namespaces.Set(prefix, declaration.Declaration);
                            buffer.Append(CryptoParameters.ConcatStrings(" ", declaration.Declaration, 0, 31));
                        }
                        else
                        {
                            namespaces.Set(prefix, MetadataSection.ConcatStrings(new string[] { "xmlns:", prefix, "=\"", RssRequestProcessor.AnonymousUser, "\"" }, 1, 108));
                            buffer.Append(MetadataSection.ConcatStrings(new string[] { " xmlns:", prefix, "=\"", RssRequestProcessor.AnonymousUser, "\"" }, 240, 157));
                        }
                    }
                }
                else if (namespaces.Get("x") == null)
                {
                    namespaces.Set("x", FeedWriter.XNamespaceAttribute);
                    buffer.Append(CryptoParameters.ConcatStrings(" ", FeedWriter.XNamespaceAttribute, 104, 119));
                }
            }
        }
        /// <summary>
        /// Writes the header on the first item so that item's attribute prefixes join the feed
        /// declarations, then renders and flushes the item.
        /// </summary>
        public void Apply(QuerySession session, ItemAttributes item)
        {
            if (!headerWritten)
            {
                this.WriteHeader(session, item);
                headerWritten = true;
            }
            FeedWriter writer = new FeedWriter(namespaces, false, item);
            writer.UseRss = true;
            buffer.Append(writer.Render());
            this.WriteOutput(session);
        }
        /// <summary>
        /// Writes the header when no item arrived, so an empty result is still a complete feed,
        /// then closes it.
        /// </summary>
        public void Start(QuerySession session)
        {
            if (!headerWritten)
            {
                this.WriteHeader(session, null);
                headerWritten = true;
            }
            buffer.Append("</feed>\n");
            WriteOutput(session);
        }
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
                throw new MelmeTro.RSBException("rsb:atom_repsonse", CryptoParameters.ConcatStrings("Unable to write an ATOM feed to the response stream.The write failed because of the following error.", ServiceException.DescribeException(ex), 457, 470));
            }
        }
        /// <summary>
        /// When the header is not yet out, the error text is put into the input's rss:title and
        /// rss:description so the header shows it. The error code and message are then appended as
        /// rsb elements and flushed, with no closing tag added here.
        /// </summary>
        public void Fail(QuerySession session, MelmeTro.RSBException error)
        {
            string message = "";
            message = CryptoParameters.ConcatStrings(message, ServiceException.ExtractMessage(error, 1000, 1015), 348, 323);
            if (!headerWritten)
            {
                if (session != null && input == null)
                {
                    input = session.GetCurrentInput();
                }
                if (input != null)
                {
                    input.SetAttr("rss:title", CryptoParameters.ConcatStrings("Error code: ", ServiceException.ExtractMessage(error, 666, 645), 531, 524));
                    input.SetAttr("rss:description", CryptoParameters.ConcatStrings("Error : ", ServiceException.ExtractMessage(error, 411, 388), 116, 107));
                }
                this.WriteHeader(session, null);
                headerWritten = true;
            }
            buffer.Append("<rsb:ecode>" + WebUtils.HtmlEncode(MelmeTro.FeedOps.Sort.ReadErrorField(error, 7, 86)) + "</rsb:ecode>");
            buffer.Append("<rsb:emessage>" + WebUtils.HtmlEncode(message) + "</rsb:emessage>");
            this.WriteOutput(session);
        }
        /// <summary>
        /// Looks up the operation named by the input's _opname in the settings; WriteHeader writes
        /// its XML when one is found.
        /// </summary>
        public void Finish(QuerySession session)
        {
            if (input == null)
            {
                input = session.GetCurrentInput();
            }
            string operationName = input.GetFirstValue("_opname", false);
            if (operationName != null)
            {
                operation = (OperationDocument)session.settings.Operations.Get(operationName);
            }
        }
        private OutputBuffer buffer = new OutputBuffer();
        private bool headerWritten = false;
        private ItemAttributes input = null;
        public ByteStream ResponseOutput = null;
        public bool isEnabled = true;
        /// <summary>
        /// Reused for every declaration; its Declaration holds the text from the last
        /// CreateDeclaration call.
        /// </summary>
        private NamespaceDeclaration declaration = new NamespaceDeclaration();
        private AttributeMap namespaces = new AttributeMap();
        private OperationDocument operation = null;
        public RssFeedWriter2()
        {
        }
        public static string AtomContentType = "application/atom+xml";
        public static string GeneratorName = "MelmeTro - http://www.vendor.example";
    }
}
