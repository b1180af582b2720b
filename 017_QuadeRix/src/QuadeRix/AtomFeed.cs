/*
 * Holds the state of one Atom feed client: the parsed document, its entry list, namespace
 * declarations, the selected entry, the raw bytes and the request settings. Most of this state
 * lives in a shared context object used by all the partial files. Its parts are Left for namespace
 * declarations, Right for the feed document, Operands for the selected entry, Text for raw extra
 * headers, Source for the content type and Count for the MaxEntries limit. Load resets that state
 * and both parsers, and GetBytes renders only when the document or an entry is marked changed.
 */
using System;
using System.Collections;

namespace QuadeRix
{
    /// <summary>
    /// Holds an Atom feed document with its entries and namespace declarations,
    /// and exchanges it with a server.
    /// </summary>
    internal partial class AtomFeed : ISoapClientEngine
    {
        /// <summary>
        /// This code is attached to the invalid-property errors raised by ResolveProperty and
        /// SetProperty.
        /// </summary>
        public const int ErrorCode = 501;

        /// <summary>
        /// Compared against the prefixes of feed children to pick out entries, and used to
        /// recognise a lone entry root.
        /// </summary>
        private const string EntryElement = "entry";
        private const string AtomNamespace = "http://www.w3.org/2005/Atom";

        /// <summary>
        /// These leading bytes are stripped by ParseBytes before decoding, when present.
        /// </summary>
        private static byte[] ByteOrderMark = new byte[] { 239, 187, 191 };
        private static string XmlnsPrefix = "xmlns";

        private EntryList entries;
        /// <summary>
        /// Holds the raw feed bytes: the last parsed or received body, or the last rendering.
        /// GetBytes returns them while nothing is marked changed.
        /// </summary>
        private byte[] data;

        /// <summary>
        /// The parser used to read responses.
        /// </summary>
        protected internal XmlParser reader;
        /// <summary>
        /// The parser used to read the result of a post.
        /// </summary>
        protected internal XmlParser writer;

        private string filePath;
        private string slug;
        private IColumnWriter listener;
        private GreaterThanOperator.ExpressionContext context;

        /// <summary>
        /// Initializes a new instance of the <see cref="AtomFeed"/> class.
        /// </summary>
        public AtomFeed(object owner, object config)
            : base(owner, config)
        {
            context = new GreaterThanOperator.ExpressionContext();
            context.Left = new ElementList();
            context.Right = new AtomFeed2();
            entries = null;
            context.Operands = new AtomEntry2();
            data = SessionBase.emptyBytes;
            reader = null;
            writer = null;
            filePath = "";
            slug = "";
            context.Text = "";
            context.Source = "";
            context.Count = -1;
            listener = null;

            // Event forwarding is active only when the owner implements IColumnWriter; otherwise
            // listener stays null and events are ignored.
            if (owner is IColumnWriter)
            {
                listener = (IColumnWriter)owner;
            }
            SetStartOffset(0L);
            // The parsers are created before Load because Load resets them. A ConnectionException
            // from this first Load is swallowed, so construction still succeeds.
            reader = new XmlParser(this, config);
            writer = new XmlParser(this, config);

            timeoutWaiter.TryParseInt("UTF-8");
            try
            {
                Load();
            }
            catch (ConnectionException)
            {
            }
        }

        /// <summary>
        /// Releases the parsers and the resources of the base class.
        /// </summary>
        /// <param name="disposing">true to release both managed and unmanaged resources; false to release only unmanaged resources.</param>
        public override void DisposeManaged(bool disposing)
        {
            if (reader != null)
            {
                reader.Dispose();
            }

            if (reader != null)
            {
                writer.Dispose();
            }

            // The base class is released after the parsers.
            base.DisposeManaged(disposing);
        }

        public void Load()
        {
            // reinitialize members.
            context.Right = new AtomFeed2();
            // The new entry list is bound to the new document's feed node, so later Add and Remove
            // calls change that document.
            entries = new EntryList(context.Right.GetFeed());
            context.Operands = new AtomEntry2();
            data = SessionBase.emptyBytes;
            // context.Left is emptied so declarations from an earlier document are not rendered
            // again.
            ListClearer.j<ArrayList>(context.Left, 'Ϟ', '\u038D');

            // Init the parsers.
            reader.ResetParser();
            reader.SetBuildDom(true);
            writer.ResetParser();
            writer.SetBuildDom(true);
            reader.SetDefaultNamespace(AtomNamespace);
            writer.SetDefaultNamespace(AtomNamespace);
        }

        /// <summary>
        /// Sets the feed in raw form.
        /// </summary>
        public void SetBytes(byte[] bytes)
        {
            ParseBytes(EncodingHelper.CopyBytes(bytes));
        }

        /// <summary>
        /// Gets the feed in raw form, rendering it first when it has changed.
        /// </summary>
        public byte[] GetBytes()
        {
            // A rendering failure does not throw; data is replaced by the encoded error
            // description, which is then returned in place of the feed.
            if (HasChanges())
            {
                try
                {
                    Render();
                }
                catch (ConnectionException ex)
                {
                    data = timeoutWaiter.EncodeString(ex.Describe());
                }
            }

            return data;
        }

        /// <summary>
        /// Gets whether the feed or any of its entries has changed.
        /// </summary>
        private bool HasChanges()
        {
            // A change to the document is enough on its own; otherwise each entry's Stale flag is
            // checked until one is found set.
            if (context.Right.IsModified)
            {
                return true;
            }
            for (int i = 0; i < entries.GetCount(); i++)
            {
                if (((AtomEntry2)entries.GetAt(i)).Stale)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Marks the feed and all of its entries as changed or unchanged.
        /// </summary>
        private void SetModified(bool value)
        {
            context.Right.IsModified = value;
            for (int i = 0; i < entries.GetCount(); i++)
            {
                ((AtomEntry2)entries.GetAt(i)).Stale = value;
            }
        }

        public ElementList GetElementList()
        {
            return context.Left;
        }

        public int GetElementCount()
        {
            return context.Left.GetCount();
        }

        public AtomFeed2 GetDocument()
        {
            return context.Right;
        }

        public void SetDocument(AtomFeed2 document)
        {
            context.Right = document;
            // Marking the new document modified makes the next GetBytes render it instead of
            // returning the old bytes.
            context.Right.IsModified = true;
        }

        public void SetContentType(string contentType)
        {
            context.Source = contentType;
        }

        public string GetContentType()
        {
            return context.Source;
        }

        protected internal void SetOutput(string value)
        {
            Qd(value);
        }

        protected internal string ReadText()
        {
            return Uo() as string;
        }

        public ElementList GetEntryList()
        {
            return entries;
        }

        public int GetEntryCount()
        {
            return entries.GetCount();
        }

        public void SetRawText(string text)
        {
            // Trailing newlines are trimmed so that the Slug line added by ApplySlugHeader
            // directly follows this text.
            context.Text = EncodingHelper.TrimTrailingNewlines(text);
        }

        public string GetRawText()
        {
            return context.Text;
        }

        protected internal void WriteToken(string value)
        {
            SetExtraHeaders(value);
        }

        protected internal string ReadToken()
        {
            return GetExtraHeaders() as string;
        }

        public string GetSlug()
        {
            return slug;
        }

        public void SetSlug(string value)
        {
            slug = value;
        }

        public AtomEntry2 GetSelectedEntry()
        {
            return context.Operands;
        }

        public void SetSelectedEntry(AtomEntry2 entry)
        {
            context.Operands = entry;
        }

        public string GetFilePath()
        {
            return filePath;
        }

        public void SetFilePath(string path)
        {
            filePath = path;
        }

        protected internal override string ApplyConfigProperty(OptionSet option)
        {
            // Reading MaxEntries returns context.Count as text, and writing sets it. The default
            // of -1 makes the parse loops keep every entry. Other options go to the base class.
            if (option.Is("MaxEntries"))
            {
                if (option.IsValueRequest())
                {
                    return MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", (object)context.Count, 15, 2) as string;
                }
                context.Count = option.AsInt();
                return "";
            }
            return base.ApplyConfigProperty(option);
        }

        /// <summary>
        /// Adds a namespace declaration to the feed element.
        /// </summary>
        public void AddAttribute(string name, string value)
        {
            // The XmlAttribute constructor takes the value first and the name second. Adding a
            // declaration does not mark the feed modified, so it is rendered only when something
            // else triggers Render.
            SessionHandler.CollectState<ArrayList, object>(context.Left, new XmlAttribute(value, name), 932, 961);
        }

        // The request settings and results under the names BusConnection7 calls.
        private long transferredDataLimit = 65536;
        public string GetAccept() { return GetRequestAccept(); }
        public void SetAccept(string value) { SetRequestAccept(value); }
        public string GetAuthorization() { return GetRequestAuthorization(); }
        public int GetAuthScheme() { return GetRequestAuthScheme(); }
        public void SetAuthScheme(int value) { SetRequestAuthScheme(value); }
        public string GetIfModifiedSince() { return GetRequestIfModifiedSince(); }
        public void SetIfModifiedSince(string value) { SetRequestIfModifiedSince(value); }
        public ArrayList GetParsedHeaders() { return ResponseHeaderList; }
        public string GetPassword() { return GetRequestPassword(); }
        public void SetPassword(string value) { SetRequestPassword(value); }
        public string GetReferer() { return GetRequestReferer(); }
        public void SetReferer(string value) { SetRequestReferer(value); }
        public string GetUser() { return GetRequestUser(); }
        public void SetUser(string value) { SetRequestUser(value); }
        public ArrayList GetCookies() { return GetRequestCookies(); }
        public void AddCookie(string name, string value) { GetRequestCookies().Add(new Cookie(name, value)); }
        public byte[] GetTransferredData() { return GetReceivedBytes(); }
        public string GetTransferredHeaders() { return GetResponseHeaderText(); }
        public long GetTransferredDataLimit() { return transferredDataLimit; }
        /// <summary>
        /// The getter returns the stored long, while the base class receives the value cast to int.
        /// </summary>
        public void SetTransferredDataLimit(long value) { transferredDataLimit = value; SetResponseKeepLimit((int)value); }
        /// <summary>Puts the file, or the selected entry, to the url, as SaveAsFile does.</summary>
        public void PutResource(string url) { SaveAsFile(url); }
    }
}
