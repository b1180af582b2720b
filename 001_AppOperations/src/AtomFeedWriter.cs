/*
 * Writes an Atom XML feed to the response in pieces, keeping the text in an in-memory builder and
 * sending it out after each step. The first call to WriteEntry, WriteFooter or WriteError writes
 * the XML declaration and the opening feed element, including every namespace declaration it
 * needs. The declarations map records each prefix already declared on the root. The same map is
 * handed to every FeedRewriter, so later output can use those prefixes. LoadOperation has to run
 * before the header is written for operation info to appear, because WriteHeader only reads the
 * operation field.
 */
using System;

namespace App.Operations {
    internal sealed class AtomFeedWriter : FeedWriterBase, IFeedWriter {
        public static string ContentType = "application/atom+xml";

        public static string Generator = "MelmeTro - http://www.melmetro.com";

        /// <summary>
        /// Holds text not yet sent; FlushOutput converts it to bytes, writes it, and replaces it
        /// with a fresh builder.
        /// </summary>
        private OutputBuilder buffer = new OutputBuilder();

        /// <summary>
        /// Guards the one-time root element; every public writer method checks it before writing
        /// anything else.
        /// </summary>
        private bool headerWritten = false;

        /// <summary>
        /// The feed-level element, fetched from the context by whichever of WriteHeader, WriteError
        /// or LoadOperation runs first.
        /// </summary>
        private InfoElement feed = null;

        /// <summary>
        /// When null, FlushOutput falls back to the context's stream.
        /// </summary>
        public StreamAdapter outputStream = null;

        public bool isBuffered = true;

        private NamespaceDeclaration namespaceDeclaration = new NamespaceDeclaration();

        /// <summary>
        /// Maps a prefix to its full xmlns declaration text; a prefix found here counts as already
        /// declared on the root and is not written again.
        /// </summary>
        private ValueCollector declarations = new ValueCollector();

        private OperationService operation = null;


        // Constructor.
        public AtomFeedWriter() {
        }


        /// <summary>
        /// Namespace declarations are attributes, so all of them must be written before the "&gt;"
        /// that closes the start tag. After that come the operation info, then either the
        /// feed-level content or a fixed generator element.
        /// </summary>
        private void WriteHeader(RequestContext context, InfoElement item) {
            this.headerWritten = true;
            buffer.sj("<?xml version=\"1.0\" encoding=\"UTF-8\"?>");
            buffer.sj("<feed xmlns=\"" + "http://www.w3.org/2005/Atom" + "\" ");
            buffer.sj("xmlns:rsb=\"" + global::Constants.j + "\" ");
            buffer.sj("xmlns:dc=\"" + "http://purl.org/dc/elements/1.1/" + "\" ");
            // The rsb, x and dc prefixes are recorded right after being written, so the attribute
            // loop and DeclareNamespaces skip them.
            declarations.sQ("rsb", "xmlns:" + "rsb" + "=\"" + global::Constants.j + "\"");
            buffer.sj(FeedRewriter.xmlnsDeclaration + " ");
            declarations.sQ("x", FeedRewriter.xmlnsDeclaration);
            declarations.sQ("dc", "xmlns:dc=\"" + "http://purl.org/dc/elements/1.1/" + "\"");
            if (context != null && feed == null) {
                feed = context.sz();
            }
            // add the headers
            if (feed != null) {
                // Set on the feed before its content is rendered further down, so the generator
                // appears in that output.
                feed.sM("rss:generator", WebHelpers.XmlEncode(RssMediaType.g));
                ValueCollector attributes = feed.sB();
                ObjectEnumerator keys = attributes.sz();
                while (keys.HasNext()) {
                    string key = (string)keys.Next();
                    string value = (string)attributes.sj(key);

                    // X fills namespaceDeclaration.s with the declaration text for this key and
                    // value; it is written only when the prefix is new.
                    namespaceDeclaration.X(key, value); // In case it is a wellknown
                    if (declarations.sj(key) == null) {
                        declarations.sQ(key, namespaceDeclaration.s);

                        buffer.sj(" " + namespaceDeclaration.s);
                    }
                }
                DeclareNamespaces(feed);
            }
            // add any extension properties
            if (item != null) {
                // Only the item passed in is scanned, and that is the first entry or null;
                // prefixes used only by later entries are not added to the root.
                DeclareNamespaces(item); 
            }
            buffer.sj(">"); // Close the feed tag.
            if (operation != null) {
                buffer.sj(operation.BuildInfoXml());
            }
            if (feed != null) {
                // The rewriter receives the shared declarations map, so it works with the prefixes
                // already on the root.
                FeedRewriter rewriter = new FeedRewriter(this.declarations, true, feed);
                rewriter.isRssSource = true;
                rewriter.generateIds = false;

                buffer.sj(rewriter.BuildOutput());
            } else {
                // Without a feed element, a fixed generator element carrying a version constant is
                // written instead.
                buffer.sj("<generator uri=\"http://www.melmetro.com\" version=\"" + global::Constants.t + "\">"
                          + WebHelpers.XmlEncode(AtomFeedWriter.Generator) + "</generator>");
            }
        }

        /// <summary>
        /// For each name with a colon, the text before it is the prefix; for example "geo:lat"
        /// gives "geo". A new prefix uses the item's own URI when it has one, otherwise a constant
        /// URI. The "rss" prefix is never declared here. Names without a colon need the "x"
        /// declaration.
        /// </summary>
        private void DeclareNamespaces(InfoElement item) {
            ObjectList names = item.sa(null, false);
            int index;

            for (index = 0; index < names.ItemCount(); index ++) {
                string name = (string)names.GetAt(index);
                int colon = 0;
                if ((colon = name.IndexOf(":")) != -1) {
                    string key = StringHelper.M(name, 0, colon);
                    if (!key.Equals("rss") && (declarations.sj(key) == null)) {
                        string nsuri = item.ss(key);
                        if (nsuri != null) {
                            namespaceDeclaration.X(key, nsuri);
                            declarations.sQ(key, namespaceDeclaration.s);
                            buffer.sj(" " + namespaceDeclaration.s);
                        } else {
                            declarations.sQ(key, "xmlns:" + key + "=\"" + global::Constants.atf + "\"");
                            buffer.sj(" xmlns:" + key + "=\"" + global::Constants.atf + "\"");
                        }
                    }
                } else {
                    if (declarations.sj("x") == null) {
                        declarations.sQ("x", FeedRewriter.xmlnsDeclaration);
                        buffer.sj(" " + FeedRewriter.xmlnsDeclaration);
                    }
                }
            }
        }


        // Access to the Atom Feed XML
        public void WriteEntry(RequestContext context, InfoElement item) {
            // The first entry triggers the header and is passed to it, so its prefixes end up on
            // the root element.
            if (!this.headerWritten) {
                this.WriteHeader(context, item);
                this.headerWritten = true;
            }
            // Write the column.
            FeedRewriter rewriter = new FeedRewriter(this.declarations, false, item);
            rewriter.isRssSource = true;

            buffer.sj(rewriter.BuildOutput()); 

            // Each entry is flushed at once, so the feed reaches the stream one entry at a time.
            this.FlushOutput(context); // And output the contents of this feed.
        }


        /// <summary>
        /// Writes the header first if nothing was written yet, so an empty result is still a
        /// complete feed element.
        /// </summary>
        public void WriteFooter(RequestContext context) {
            if (!this.headerWritten) {
                this.WriteHeader(context, null);
                this.headerWritten = true;
            }
            buffer.sj("</feed>\n");
            this.FlushOutput(context);
        }

        /// <summary>
        /// Any failure while writing is rethrown as an RSBException with the rsb:atom_repsonse
        /// code. When neither stream is set, the buffer is still reset and its text is not written.
        /// </summary>
        private void FlushOutput(RequestContext context) {
            try {
                byte[] buf = null;
                StreamAdapter outS = this.outputStream;
                buf = ByteConverter.su(this.buffer.ng());
                if ((outS == null) && (context.asy != null)) {
                    outS = context.asy;
                }
                if (outS != null) {
                    outS.Write(buf);
                    outS.Flush();
                }
                this.buffer = new OutputBuilder();
            } catch (System.Exception e) {
                throw new MelmeTro.RSBException("rsb:atom_repsonse", "Unable to write an ATOM feed to the response stream." +
                                              "The write failed because of the following error." +
                                              ExceptionFormatter.sM(e));
            }
        }

        /// <summary>
        /// If nothing has been written yet, the error text becomes the feed's title and description
        /// before the header is built. The ecode and emessage elements are then appended, either
        /// directly after the header or after entries already sent. No closing tag is written here.
        /// </summary>
        public void WriteError(RequestContext context, MelmeTro.RSBException error) {
            string message = "";
            message = message + error.GetMessage();
            if (!this.headerWritten) {
                bool sendStatus = false;
                ResponseContext response = HostRegistry.ns();
                if (response != null && sendStatus) {
                    try {
                        response.n().n(501, message);
                    } catch (System.Exception) {
                    }
                }
                if (context != null && this.feed == null) {
                    this.feed = context.sz();
                }
                if (this.feed != null) {
                    this.feed.so("rss:title", "Error code: " + error.GetMessage());
                    this.feed.so("rss:description", "Error : " + error.GetMessage());
                }
                this.WriteHeader(context, null);
                this.headerWritten = true;
            }

            buffer.sj("<rsb:ecode>" + WebHelpers.XmlEncode(error.GetCode()) + "</rsb:ecode>");
            buffer.sj("<rsb:emessage>" + WebHelpers.XmlEncode(message) + "</rsb:emessage>");
            this.FlushOutput(context);
        }

        /// <summary>
        /// Uses the first script node on the context when there is one. Otherwise it looks the
        /// operation up by the feed's "_opname" value. The context must not be null, because it is
        /// used without a check.
        /// </summary>
        public void LoadOperation(RequestContext context) {
            if (this.feed == null) {
                this.feed = context.sz();
            }
            if (context.aso.ahc.sz() > 0) {
                ScriptNode node = (ScriptNode) context.aso.ahc.ng();
                if (node != null) {
                    this.operation = node.sB();
                }
            } else {
                string name = this.feed.sK("_opname", false);
                if (name != null) {
                    this.operation = (OperationService) context.aso.ahd.sj(name);
                }
            }
        }
    }
}
