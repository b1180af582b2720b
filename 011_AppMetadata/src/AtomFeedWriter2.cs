/*
 * Streams an Atom feed. The first call to WriteEntry, Finish or HandleError writes the XML
 * declaration and the opening feed element once, guarded by the started flag. Every call then
 * appends its XML to a text buffer and flushes it straight to the output. The namespaces map,
 * filled while the header is written, is handed to every FeedBuilder so entries reuse the prefixes
 * declared on the feed element. LoadOperation has to run before the first write for the
 * operation's info XML to reach the header, and Finish closes the feed element, so it comes last.
 */
namespace App.Metadata {
    internal sealed class AtomFeedWriter2: HandlerBase, IItemWriter {
        /// <summary>
        /// Holds only the text produced since the last flush; FlushOutput swaps in a fresh builder
        /// after each successful write.
        /// </summary>
        private TextBuilder builder = new TextBuilder ();
        private bool started = false;
        private RsbItem metaItem = null;
        public OutputStreamWrapper OutputStream = null;
        public bool Enabled = true;
        private XmlNamespaceDeclaration namespaceDecl = new XmlNamespaceDeclaration ();
        /// <summary>
        /// Maps a namespace prefix to its full xmlns declaration; a prefix already in this map is
        /// never declared again on the feed element.
        /// </summary>
        private DatePartMap namespaces = new DatePartMap ();
        /// <summary>
        /// Set by LoadOperation; when present, its info XML is written right after the opening feed
        /// tag.
        /// </summary>
        private OperationExporter operation = null;

        public static string AtomMediaType = "application/atom+xml";
        public static string GeneratorName = "MelmeTro - http://www.feedserver.example";

        public AtomFeedWriter2() {
        }

        /// <summary>
        /// The default Atom namespace and the rsb, dc and FeedBuilder prefixes are written first
        /// and registered in the map, so later declarations with the same prefix are skipped.
        /// </summary>
        private void WriteHeader(RequestContext context, RsbItem item) {
            this.started = true;
            this.builder.Append ("<?xml version=\"1.0\" encoding=\"UTF-8\"?>");
            this.builder.Append ("<feed xmlns=\"http://www.w3.org/2005/Atom\" ");
            this.builder.Append ("xmlns:rsb=\"" + EngineHost.NamespaceRoot + "\" ");
            this.builder.Append ("xmlns:dc=\"http://purl.org/dc/elements/1.1/\" ");
            this.namespaces.Put ("rsb", "xmlns:rsb=\"" + EngineHost.NamespaceRoot + "\"");
            this.builder.Append (FeedBuilder.XmlnsAttribute + " ");
            this.namespaces.Put ("x", FeedBuilder.XmlnsAttribute);
            this.namespaces.Put ("dc", "xmlns:dc=\"http://purl.org/dc/elements/1.1/\"");
            // With a null context no meta item can be fetched, so the header falls back to
            // whatever meta item is already held.
            bool hasMeta = context == null || this.metaItem != null;
            if (!hasMeta) {
                this.metaItem = context.TopMetaItem ();
            }
            if (this.metaItem != null) {
                this.metaItem.TrySetAttribute ("rss:generator", WebUtils.XmlEscape (RssContentType.Generator));
                DatePartMap declared = this.metaItem.GetNamespaces ();
                ObjectEnumerator prefixes = declared.CreateEnumerator ();
                // Every prefix the meta item declares goes onto the feed element unless the map
                // already has it; for example, a meta item declaring dc is skipped because dc was
                // registered above.
                while (prefixes.HasNext ()) {
                    string prefix = (string)prefixes.NextItem ();
                    string uri = (string)declared.Get (prefix);
                    this.namespaceDecl.BuildDeclaration (prefix, uri);
                    if (this.namespaces.Get (prefix) == null) {
                        this.namespaces.Put (prefix, this.namespaceDecl.Declaration);
                        this.builder.Append (" " + this.namespaceDecl.Declaration);
                    }
                }
                this.DeclareNamespaces (this.metaItem);
            }
            // Only the meta item and the first item written are scanned for prefixes; items
            // written later are rendered with the map as it stands after this.
            if (item != null) {
                this.DeclareNamespaces (item);
            }
            // The opening feed tag closes here, so every namespace declaration must be appended
            // before this line.
            this.builder.Append (">");
            if (this.operation != null) {
                this.builder.Append (this.operation.BuildInfoXml ());
            }
            // With a meta item, FeedBuilder in header mode renders the feed-level elements with
            // GenerateId off; without one, only a generator element carrying the protocol version
            // and GeneratorName is written.
            if (this.metaItem != null) {
                FeedBuilder feed = new FeedBuilder (this.namespaces, true, this.metaItem);
                feed.OutputRss = true;
                feed.GenerateId = false;
                this.builder.Append (feed.BuildOutputXml ());
            } else {
                this.builder.Append (string.Concat (new string[] {
                    "<generator uri=\"http://www.feedserver.example\" version=\"",
                    EngineHost.ProtocolVersion,
                    "\">",
                    WebUtils.XmlEscape (AtomFeedWriter2.GeneratorName),
                    "</generator>"
                }));
            }
        }

        /// <summary>
        /// Looks at every attribute name on the item. An unprefixed name needs the x declaration,
        /// and a prefixed one takes its URI from the item, or the anonymous namespace when the item
        /// has none. For example, geo:lat on an item with no URI for geo adds xmlns:geo bound to
        /// EngineHost.AnonymousNamespace. The rss prefix and prefixes already in the map are left
        /// alone.
        /// </summary>
        private void DeclareNamespaces(RsbItem item) {
            ObjectList names = item.GetMatchingNames ((string)null, false);
            int index = 0;
            while (index < names.GetCount ()) {
                string name = (string)names.GetAt (index);
                int colon = name.IndexOf (":");
                if (colon == -1) {
                    if (this.namespaces.Get ("x") == null) {
                        this.namespaces.Put ("x", FeedBuilder.XmlnsAttribute);
                        this.builder.Append (" " + FeedBuilder.XmlnsAttribute);
                    }
                } else {
                    string prefix = StringHelper.Substring (name, 0, colon);
                    bool known = prefix.Equals ("rss") || this.namespaces.Get (prefix) != null;
                    if (!known) {
                        string uri = item.GetNamespaceUri (prefix);
                        if (uri != null) {
                            this.namespaceDecl.BuildDeclaration (prefix, uri);
                            this.namespaces.Put (prefix, this.namespaceDecl.Declaration);
                            this.builder.Append (" " + this.namespaceDecl.Declaration);
                        } else {
                            this.namespaces.Put (prefix, "xmlns:" + prefix + "=\"" + EngineHost.AnonymousNamespace + "\"");
                            this.builder.Append (" " + string.Concat (new string[] {
                                "xmlns:",
                                prefix,
                                "=\"",
                                EngineHost.AnonymousNamespace,
                                "\""
                            }));
                        }
                    }
                }
                index++;
            }
        }

        /// <summary>
        /// Each entry is rendered by FeedBuilder in item mode with the shared namespace map and
        /// flushed at once, so nothing is held back between entries.
        /// </summary>
        public void WriteEntry(RequestContext context, RsbItem item) {
            bool alreadyStarted = this.started;
            if (!alreadyStarted) {
                this.WriteHeader (context, item);
                this.started = true;
            }
            FeedBuilder feed = new FeedBuilder (this.namespaces, false, item);
            feed.OutputRss = true;
            this.builder.Append (feed.BuildOutputXml ());
            this.FlushOutput (context);
        }

        /// <summary>
        /// The header is written first when no entry was, so an empty result still forms a complete
        /// feed element.
        /// </summary>
        public void Finish(RequestContext context) {
            bool alreadyStarted = this.started;
            if (!alreadyStarted) {
                this.WriteHeader (context, null);
                this.started = true;
            }
            this.builder.Append ("</feed>\n");
            this.FlushOutput (context);
        }

        /// <summary>
        /// Output goes to the OutputStream field when it is set and to the context's response
        /// stream otherwise; if both are null the text is dropped. Any failure is rethrown as an
        /// RSBException and leaves the buffer as it was. This includes a null context when
        /// OutputStream is null.
        /// </summary>
        private void FlushOutput(RequestContext context) {
            try {
                byte[] bytes = this.builder.ToBytes();
                OutputStreamWrapper stream = this.OutputStream;
                byte[] buffer = NameMatcher.EncodeOutput (bytes);
                bool keepStream = stream != null || context.responseStream == null;
                if (!keepStream) {
                    stream = context.responseStream;
                }
                if (stream != null) {
                    stream.Write(buffer);
                    stream.Flush ();
                }
                this.builder = new TextBuilder ();
            } catch (System.Exception ex) {
                string text = "Unable to write an ATOM feed to the response stream.The write failed because of the following error." + ExceptionFormatter.Format (ex);
                throw new MelmeTro.RSBException ("rsb:atom_repsonse", text);
            }
        }

        /// <summary>
        /// Before the header exists, the error text is copied into the meta item's rss:title and
        /// rss:description so the feed header itself reports the error. The code and message are
        /// then appended as escaped rsb:ecode and rsb:emessage elements and flushed, with the feed
        /// element left open.
        /// </summary>
        public void HandleError(RequestContext context, MelmeTro.RSBException error) {
            string message = "";
            message += error.GetMessage();
            bool alreadyStarted = this.started;
            if (!alreadyStarted) {
                bool hasMeta = context == null || this.metaItem != null;
                if (!hasMeta) {
                    this.metaItem = context.TopMetaItem ();
                }
                if (this.metaItem != null) {
                    this.metaItem.SetAttribute ("rss:title", "Error code: " + error.GetMessage ());
                    this.metaItem.SetAttribute ("rss:description", "Error : " + error.GetMessage ());
                }
                this.WriteHeader (context, null);
                this.started = true;
            }
            this.builder.Append ("<rsb:ecode>" + WebUtils.XmlEscape (error.GetCode ()) + "</rsb:ecode>");
            this.builder.Append ("<rsb:emessage>" + WebUtils.XmlEscape (message) + "</rsb:emessage>");
            this.FlushOutput (context);
        }

        /// <summary>
        /// Needs a non-null context. When a script block is on the stack, the operation comes from
        /// the top script. Otherwise it is looked up in the output options by the meta item's
        /// _opname value, and it stays null when that value is missing.
        /// </summary>
        public void LoadOperation(RequestContext context) {
            bool hasMeta = !(this.metaItem == null);
            if (!hasMeta) {
                this.metaItem = context.TopMetaItem ();
            }
            bool hasScript = context.outputOptions.Scripts.GetCount () > 0;
            if (!hasScript) {
                string opName = this.metaItem == null ? null : this.metaItem.GetFirstValue ("_opname", false);
                if (opName != null) {
                    this.operation = (OperationExporter)context.outputOptions.Operations.Get (opName);
                }
            } else {
                ScriptBlock script = (ScriptBlock)context.outputOptions.Scripts.Peek ();
                if (script != null) {
                    this.operation = script.GetInfo ();
                }
            }
        }
    }
}
