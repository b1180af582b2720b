/*
 * Parses XML text one character at a time with a state machine, with allowances for HTML such as
 * SCRIPT content and the HTMLComments option. It reports text, whitespace, elements, attributes,
 * entity references, comments, processing instructions, CDATA and doctype declarations to an
 * optional ITransferWriter. ParseFile, ParseStream, WriteString and WriteChars all feed
 * AppendCharacter, which records the character, advances position and runs ProcessChar; the state
 * number, the last two characters and the text and name buffers are shared by every step through
 * options and a few fields. With strictMode on, names are resolved against a stack of namespace
 * scopes and the PrefixMap cache, and end tags must match open elements. With options.UseTls on,
 * elements become XmlNode2 nodes whose offsets point into ContentBuffer, so TrySelectNode,
 * FindNode and the GetCurrent methods can query the tree after parsing.
 */
namespace AS2Connector34y {
    /// <summary>
    /// Several inherited ComponentBase members serve as parser settings here: the Timeout bits hold
    /// the bad-prefix flags, Delimiter is the character before the previous one, State holds an
    /// entity replacement, Info is the default namespace declaration, Name holds extra name
    /// characters, IsOpen is HTMLComments, IsConnected is PreserveWhitespace, and IsBusy controls
    /// whether namespace declarations are also added to CurrentNodes.
    /// </summary>
    internal class XmlParser : ComponentBase {
        /// <summary>
        /// Collects the name of the reference being read after '&amp;', including a leading '#' for
        /// numeric references; it is cleared when the reference ends.
        /// </summary>
        private TextBuffer entityBuffer;
        /// <summary>
        /// When non-null, receives every input character, and it changes behaviour: text and
        /// single-quoted entities are kept verbatim, and comments are emitted at the closing '&gt;'
        /// instead of at "--".
        /// </summary>
        private TextBuffer captureBuffer;
        /// <summary>
        /// Copy of every character passed to AppendCharacter since the last reset, so node offsets
        /// taken from position index straight into it; null disables GetCurrentValue and
        /// GetCurrentText.
        /// </summary>
        protected internal TextBuffer ContentBuffer;
        /// <summary>
        /// Enables namespace resolution of element and attribute names, xmlns handling, the end-tag
        /// balance check and the extra "Invalid XML markup" errors.
        /// </summary>
        private bool strictMode;
        /// <summary>
        /// Stack of element names opened in strictMode; EndElement compares each end tag against
        /// its last entry.
        /// </summary>
        protected internal SegmentArrayList OpenElements;
        /// <summary>
        /// One slot per open element, pushed by BeginElement and popped by EndElement; a slot stays
        /// null until that element declares a namespace, and lookups run from the innermost slot
        /// outward.
        /// </summary>
        protected internal SegmentArrayList NamespaceScopes;
        /// <summary>
        /// Namespace declarations collected while IsBusy is set; it is handed to each new XmlNode2
        /// and swapped for the selected node's list by TrySelectNode.
        /// </summary>
        protected internal SegmentArrayList CurrentNodes;
        /// <summary>
        /// Cache of resolved names keyed by qualified name, and by a key that also includes the
        /// URI; ResetState does not clear it, so entries survive between documents.
        /// </summary>
        protected internal System.Collections.Hashtable PrefixMap;
        /// <summary>
        /// Attributes of the tag being read; StartElement passes the list to the new node and then
        /// starts a fresh list, and TrySelectNode replaces it with the selected node's list.
        /// </summary>
        protected internal SegmentArrayList Attributes;
        /// <summary>
        /// While parsing in DOM mode this is the innermost open node, and EndElement moves it up to
        /// its parent; after a balanced document it is the root.
        /// </summary>
        protected internal XmlNode2 DomRoot;
        /// <summary>
        /// Node chosen by TrySelectNode; relative paths and the GetCurrent accessors start from it.
        /// </summary>
        protected internal XmlNode2 CurrentNode;
        /// <summary>
        /// Set when a SCRIPT start tag is seen; inside, a '&lt;' followed by a name and then a
        /// character that does not open markup is kept as text.
        /// </summary>
        private bool inScript;
        /// <summary>
        /// Number of characters fed since the last reset, counting the character being processed.
        /// </summary>
        private int position;
        /// <summary>
        /// Offset in ContentBuffer of the '&lt;' that began the latest tag; it is stored in nodes
        /// so their markup can be sliced out later.
        /// </summary>
        private int tagStart;
        /// <summary>
        /// Receives every callback; it stays null unless the first constructor argument implements
        /// ITransferWriter, and then every On method does nothing.
        /// </summary>
        private ITransferWriter handler;
        /// <summary>
        /// When true, ThrowPending runs after each character and after each chunk ParseFile reads,
        /// so an error recorded during a callback stops parsing immediately.
        /// </summary>
        private bool checkPendingException;
        /// <summary>
        /// Lets IsNameStartChar accept ASCII digits, so names such as "1st" are read as tags
        /// instead of as text.
        /// </summary>
        private bool allowLeadingDigit;
        /// <summary>
        /// Parser state: Timeout is the state number, Separator the previous character, Primary the
        /// text or CDATA buffer, Secondary the name or value buffer, Host the element name and Path
        /// the attribute name. User holds the selected path and Context the default namespace
        /// declaration. Verbose is ResolveXPathOnSet, Retry the per-line flush, UseTls the DOM
        /// flag, Strict ErrorOnEmptyAttr, and Password the extra whitespace characters.
        /// </summary>
        private AesEncryptor.ConnectionOptions options;
        internal HeaderEntry ValueSink;
        internal HeaderEntry NodeSink;
        internal SchemaNode PendingBuffer;
        internal EdiContext HelperStream;
        internal ContentSource ContentProvider;
        internal SchemaNode SecondaryBuffer;

        /// <summary>
        /// Sets every field to a neutral value, then creates ContentBuffer and the working buffers,
        /// so content capture is on until EnableContentCapture(false) is called. InitializeBuffers
        /// must run after ContentBuffer exists, because ResetState clears it.
        /// </summary>
        public XmlParser(object a, object p) : base(p) {
            options.Context = new XmlNamespaceDeclaration("", "");
            options.Timeout = 0;
            options.Separator = '\0';
            Delimiter = '\0';
            options.Primary = null;
            entityBuffer = null;
            options.Secondary = null;
            State = null;
            captureBuffer = null;
            ContentBuffer = null;
            options.Host = null;
            options.Path = null;
            strictMode = false;
            options.UseTls = false;
            IsOpen = false;
            OpenElements = null;
            NamespaceScopes = null;
            CurrentNodes = null;
            PrefixMap = new System.Collections.Hashtable();
            IsBusy = true;
            options.User = "";
            options.Verbose = true;
            Attributes = null;
            DomRoot = null;
            CurrentNode = null;
            Info = null;
            Name = "";
            options.Password = "";
            // Value 3 sets bit 1 and bit 2, so IgnoreBadAttributePrefixes and
            // IgnoreBadElementPrefixes both start enabled and unknown prefixes are reported
            // instead of thrown.
            Timeout = 3;
            options.Retry = true;
            inScript = false;
            IsConnected = false;
            options.Strict = false;
            position = 0;
            tagStart = 0;
            handler = null;
            // Pending errors are checked after every character by default.
            checkPendingException = true;
            allowLeadingDigit = false;
            // Any other object is ignored, and the parser then runs without callbacks.
            if (a is ITransferWriter) {
                handler = (ITransferWriter)a;
            }
            ContentBuffer = new TextBuffer();
            InitializeBuffers();
        }

        /// <summary>
        /// Each recognized option name has a branch that either returns the current value as text
        /// through JoinStrings or stores a new value taken from the reader; a store falls through
        /// to return "". Names not listed here go to base.ApplyConfig.
        /// </summary>
        protected internal override string ApplyConfig(IOptionReader a) {
            if (a.e("IgnoreBadAttributePrefixes")) {
                if (a.M()) {
                    return RandomAccessFile.JoinStrings<object, object>("", IgnoreBadAttributePrefixes(), '$', 0);
                }
                SetIgnoreBadAttributePrefixes(a.D());
            } else if (a.e("IgnoreBadElementPrefixes")) {
                if (a.M()) {
                    return RandomAccessFile.JoinStrings<object, object>("", IgnoreBadElementPrefixes(), '˦', 706);
                }
                SetIgnoreBadElementPrefixes(a.D());
            } else if (a.e("CacheContent")) {
                if (a.M()) {
                    return RandomAccessFile.JoinStrings<object, object>("", HasContentBuffer(), '\u032F', 779);
                }
                EnableContentCapture(a.D());
            } else if (a.e("HTMLComments")) {
                if (a.M()) {
                    return RandomAccessFile.JoinStrings<object, object>("", IsOpen, 'ɱ', 597);
                }
                IsOpen = a.D();
            } else if (a.e("ResolveXPathOnSet")) {
                if (a.M()) {
                    return RandomAccessFile.JoinStrings<object, object>("", options.Verbose, 'H', 108);
                }
                options.Verbose = a.D();
            } else if (a.e("CustomNamespace")) {
                if (a.M()) {
                    return "";
                }
                // CustomNamespace can only be written; its value is a "prefix:uri" pair handed to
                // RegisterNamespace.
                RegisterNamespace(a.O());
            } else if (a.e("PreserveWhitespace")) {
                if (a.M()) {
                    return RandomAccessFile.JoinStrings<object, object>("", IsConnected, 'ə', 637);
                }
                IsConnected = a.D();
            } else if (a.e("ErrorOnEmptyAttr")) {
                if (a.M()) {
                    return RandomAccessFile.JoinStrings<object, object>("", options.Strict, '\\', 120);
                }
                options.Strict = a.D();
            } else if (a.e("HasXPath") && !a.M()) {
                // Reports whether the given path resolves in the built tree, without changing the
                // selection.
                return RandomAccessFile.JoinStrings<object, object>("", HasNode(a.O()), 'Ő', 372);
            } else if (a.e("CheckPendingException")) {
                if (a.M()) {
                    return RandomAccessFile.JoinStrings<object, object>("", checkPendingException, 'ʞ', 698);
                }
                checkPendingException = a.D();
            } else if (a.e("AllowLeadingDigit")) {
                if (a.M()) {
                    return RandomAccessFile.JoinStrings<object, object>("", allowLeadingDigit, 'ì', 200);
                }
                allowLeadingDigit = a.D();
            } else if (a.e("XContents") && a.M()) {
                // Returns the selected node's slice of the captured content.
                return GetCurrentText();
            } else {
                return base.ApplyConfig(a);
            }
            return "";
        }

        /// <summary>
        /// Splits the argument at the index returned for ":" into a prefix and a URI; "p:urn:x"
        /// gives prefix "p" and URI "urn:x". A negative index returns without registering anything.
        /// </summary>
        public void RegisterNamespace(string a) {
            int index = StringIndexer.b<string, string>(a, ":", 234, 205);
            if (index <= -1) {
                return;
            }
            string prefix = CertificateCodec.SliceString(a, 0, index);
            string uri = CertificateCodec.SkipChars(a, index + 1);
            XmlNamespaceDeclaration declaration = new XmlNamespaceDeclaration(uri, prefix);
            // While IsBusy is set, the declaration is also passed along with CurrentNodes, as
            // EndAttribute does.
            if (IsBusy) {
                nsoftware.Sys.Internal.Public.AdapterInfo.w<object, System.Collections.ArrayList>(CurrentNodes, declaration, 944, 963);
            }
            // Once names have been cached, cached names that use this prefix and have no URI yet
            // receive it, instead of a scope entry being added.
            if (NetworkHelper.GetCount(PrefixMap) > 0) {
                System.Collections.IEnumerator keys = (System.Collections.IEnumerator)NetworkHelper.GetKeyEnumerator(PrefixMap);
                while (keys.MoveNext()) {
                    ResourceAddress address = (ResourceAddress)NetworkHelper.GetItem(PrefixMap, (string)keys.Current);
                    // Only entries whose prefix matches and whose BasePath is still empty are
                    // updated, so names already bound to a URI keep it.
                    if (ConnectorBase.AreEqual<string, string>(address.Namespace, prefix, 262, 'Ŀ') && ConnectorBase.AreEqual<string, string>(address.BasePath, "", 433, 'ƈ')) {
                        address.BasePath = uri;
                    }
                }
            } else {
                // With no cache yet, the declaration goes into the innermost scope, and a scope
                // slot is created first when the stack is empty.
                if (NamespaceScopes.CountItems() == 0) {
                    nsoftware.Sys.Internal.Public.AdapterInfo.w<object, System.Collections.ArrayList>(NamespaceScopes, null, 911, 1020);
                }
                int last = NamespaceScopes.CountItems() - 1;
                SegmentArrayList scope = (SegmentArrayList)NamespaceScopes.Get(last);
                if (scope == null) {
                    scope = new SegmentArrayList();
                    NamespaceScopes.SetItemAt(scope, last);
                }
                scope.Add(declaration);
            }
        }

        /// <summary>
        /// Bit 1 of Timeout holds this flag; Timeout &amp; -2 clears only that bit, so 3 becomes 2.
        /// </summary>
        public void SetIgnoreBadAttributePrefixes(bool a) {
            Timeout = a ? Timeout | 1 : Timeout & -2;
        }

        public bool IgnoreBadAttributePrefixes() {
            return (Timeout & 1) != 0;
        }

        /// <summary>
        /// Bit 2 of Timeout; -3 masks it off while keeping bit 1, so 3 becomes 1.
        /// </summary>
        public void SetIgnoreBadElementPrefixes(bool a) {
            Timeout = a ? Timeout | 2 : Timeout & -3;
        }

        public bool IgnoreBadElementPrefixes() {
            return (Timeout & 2) != 0;
        }

        /// <summary>
        /// True only while captureBuffer is non-null; ProcessChar checks it to keep entities
        /// verbatim and to delay comment emission.
        /// </summary>
        public bool HasCaptureBuffer() {
            return captureBuffer != null;
        }

        /// <summary>
        /// Allocates the working buffers and lists once; ResetState then clears them in place for
        /// each document.
        /// </summary>
        private void InitializeBuffers() {
            options.Primary = new TextBuffer();
            entityBuffer = new TextBuffer(16);
            options.Secondary = new TextBuffer(16);
            State = new TextBuffer(16);
            OpenElements = new SegmentArrayList();
            NamespaceScopes = new SegmentArrayList();
            Attributes = new SegmentArrayList();
            CurrentNodes = new SegmentArrayList();
            ResetState();
        }

        /// <summary>
        /// Returns the parser to the text state for a new document. Separator and Delimiter are set
        /// to a space so the look-back checks for '&lt;', '/', '?', ']' and '-' find no markup
        /// character at the start. The PrefixMap cache and the option flags are kept.
        /// </summary>
        private void ResetState() {
            options.Timeout = 0;
            options.Separator = ' ';
            Delimiter = ' ';
            inScript = false;
            // EnsureCapacity(0) is how buffers are emptied throughout this class;
            // EnsureCapacity(n) with a smaller n drops trailing characters.
            options.Primary.EnsureCapacity(0);
            entityBuffer.EnsureCapacity(0);
            options.Secondary.EnsureCapacity(0);
            State.EnsureCapacity(0);
            options.Host = "";
            options.Path = "";
            position = 0;
            tagStart = 0;
            // The lists are cleared rather than replaced, so references held by callers see them
            // empty.
            XmlNode.ClearList<System.Collections.ArrayList>(OpenElements, 556, 632);
            XmlNode.ClearList<System.Collections.ArrayList>(NamespaceScopes, 9, 93);
            DomRoot = null;
            CurrentNode = null;
            XmlNode.ClearList<System.Collections.ArrayList>(Attributes, 857, 781);
            XmlNode.ClearList<System.Collections.ArrayList>(CurrentNodes, 847, 795);
            // Only the default declaration from options.Context is in effect; no scopes are open.
            Info = options.Context;
            if (ContentBuffer != null) {
                ContentBuffer.EnsureCapacity(0);
            }
            if (captureBuffer != null) {
                captureBuffer.EnsureCapacity(0);
            }
            ((ComponentBase)this).SetText("utf-8");
        }

        /// <summary>
        /// Searches Attributes in order and returns the GetDnName of the first entry whose GetName
        /// matches. A duplicate name therefore yields the first value.
        /// </summary>
        internal string GetAttributeValue(string a) {
            for (int i = 0; i < Attributes.CountItems(); i++) {
                HeaderParameter2 attribute = (HeaderParameter2)Attributes.GetAt(i);
                if (ConnectorBase.AreEqual<string, string>(attribute.GetName(), a, 987, 'Ϣ')) {
                    return attribute.GetDnName();
                }
            }
            // With ErrorOnEmptyAttr set, a missing attribute raises error 107 instead of returning
            // "".
            if (options.Strict) {
                throw new ConnectorException2(107, "Attribute does not exist.");
            }
            return "";
        }

        public string GetAttributeText(string a) {
            return GetAttributeValue(a);
        }

        public void Write(string a) {
            WriteString(a);
        }

        /// <summary>
        /// Decodes the stream with the encoding named by GetText() and passes 4096-character chunks
        /// to WriteChars. Unlike ParseFile it does not close the reader, check pending errors after
        /// each chunk or select the root afterwards.
        /// </summary>
        public void ParseStream(EdiStream a) {
            try {
                System.IO.TextReader reader = new System.IO.StreamReader(a, MessageDecryptor.c<string>(GetText(), 'Â', 140));
                char[] buffer = new char[4096];
                int count;
                while ((count = ElementCursor.ReadChars<System.IO.TextReader>(reader, buffer, 0, buffer.Length, 682, 655)) > 0) {
                    WriteChars(buffer, 0, count);
                }
            } catch (System.IO.IOException e) {
                // IO failures become ConnectorException2 code 305 with the original exception
                // kept.
                throw new ConnectorException2(e, 305, ConnectorException2.GetMessage(e));
            }
        }

        /// <summary>
        /// Reads the file in 10000-character chunks in the current encoding and feeds each
        /// character to AppendCharacter. When a tree was built, the root is selected once the file
        /// ends.
        /// </summary>
        public void ParseFile(string a) {
            System.IO.TextReader reader = null;
            try {
                try {
                    reader = NetworkHelper.CreateTextReader((EdiStream)(System.IO.Stream)new CharTable((System.IO.Stream)(EdiStream)new FileBackedStream(a)), GetText());
                    char[] buffer = new char[10000];
                    int count;
                    while ((count = ElementCursor.ReadChars<System.IO.TextReader>(reader, buffer, 0, buffer.Length, 246, 211)) > 0) {
                        for (int i = 0; i < count; i++) {
                            AppendCharacter(buffer[i]);
                        }
                        // Checks once more per chunk, in addition to the per-character check
                        // inside ProcessChar.
                        if (checkPendingException) {
                            ThrowPending();
                        }
                    }
                    // ValidateXPath("/") makes the root the current node and throws if it cannot
                    // be selected.
                    if (DomRoot != null) {
                        ValidateXPath("/");
                    }
                } catch (System.IO.IOException e) {
                    // Read failures surface as code 303 with the message prefixed.
                    throw new ConnectorException2(e, 303, ContextHelper.JoinStrings<string, string>("Could not parse XML file: ", ConnectorException2.GetMessage(e), 'Ô', '\u009D'));
                }
            } finally {
                // The reader is closed even after a parse error; a failure while closing is
                // ignored so the original exception is the one that propagates.
                if (reader != null) {
                    try {
                        MelmeTro.As2connectorOps.EdiPut.CloseReader<System.IO.TextReader>(reader, 'į', 'ŋ');
                    } catch (System.IO.IOException) {
                    }
                }
            }
        }

        /// <summary>
        /// Restart is only a route to GetException's reset, kept virtual so subclasses can add
        /// their own reset steps.
        /// </summary>
        public virtual void Restart() {
            GetException();
        }

        /// <summary>
        /// Hands the argument and this parser to As2MessageReader.LoadFile; the parser gains no
        /// state of its own here.
        /// </summary>
        public void SetText(string a) {
            As2MessageReader reader = new As2MessageReader();
            reader.LoadFile(this, a);
        }

        /// <summary>
        /// As SetText, but passes the stream to As2MessageReader.Read with false as the last
        /// argument.
        /// </summary>
        public void SetEncodingFromStream(EdiStream a) {
            As2MessageReader reader = new As2MessageReader();
            reader.Read(this, a, false);
        }

        /// <summary>
        /// Turning capture on allocates a new buffer, which holds only characters fed afterwards,
        /// while node offsets count from the last reset. Enabling it before parsing keeps the two
        /// in step.
        /// </summary>
        public void EnableContentCapture(bool a) {
            ContentBuffer = a ? new TextBuffer(65536) : null;
        }

        public bool HasContentBuffer() {
            return ContentBuffer != null;
        }

        /// <summary>
        /// Without a selection this is the list of the tag being read, or of the last tag parsed.
        /// </summary>
        public SegmentArrayList GetCurrentAttributes() {
            return CurrentNode != null ? CurrentNode.Children2 : Attributes;
        }

        internal void AddAttributeEntry(string a, string p, string u, string z) {
            nsoftware.Sys.Internal.Public.AdapterInfo.w<object, System.Collections.ArrayList>(Attributes, new HeaderParameter2(a, p, u, z), 458, 441);
        }

        /// <summary>
        /// Returns a new empty list when nothing is selected, so callers never receive null.
        /// </summary>
        public SegmentArrayList GetCurrentChildren() {
            if (CurrentNode == null) {
                return new SegmentArrayList();
            }
            return (SegmentArrayList)CurrentNode.GetCharsetName();
        }

        public SegmentArrayList GetCurrentNodes() {
            return CurrentNodes;
        }

        public int GetCurrentNodeCount() {
            return CurrentNodes.CountItems();
        }

        /// <summary>
        /// Controls whether each newline in text triggers FlushText(3), which emits the line's text
        /// and keeps its trailing whitespace pending.
        /// </summary>
        public void SetIgnoreBlankText(bool a) {
            options.Retry = a;
        }

        /// <summary>
        /// Building a tree needs resolved names, so turning DOM mode on also turns strictMode on;
        /// turning it off leaves strictMode as it was.
        /// </summary>
        public void SetDomMode(bool a) {
            options.UseTls = a;
            if (a) {
                strictMode = true;
            }
        }

        public void SetTreeBuilding(bool a) {
            strictMode = a;
        }

        /// <summary>
        /// Feeds the string through the same per-character path as a file, so it can be called
        /// repeatedly with pieces of one document.
        /// </summary>
        public void WriteString(string a) {
            int length = HashDeriveBytes.GetStringLength<string>(a, 'ϯ', 'ϼ');
            for (int i = 0; i < length; i++) {
                AppendCharacter(MelmeTro.As2connectorOps.CheckLicense.CharAt<string>(a, i, '`', 84));
            }
        }

        /// <summary>
        /// p is the start offset and u the count; a count running past the array is cut at its end.
        /// For a 10-element array, p = 8 and u = 5 process indexes 8 and 9.
        /// </summary>
        public void WriteChars(char[] a, int p, int u) {
            // A null array or a negative offset is ignored without an error; a zero or negative
            // count processes nothing.
            if (a == null || p < 0) {
                return;
            }
            if (p + u > a.Length) {
                u = a.Length - p;
            }
            for (int i = p; i < u + p; i++) {
                AppendCharacter(a[i]);
            }
        }

        /// <summary>
        /// Emits text still in the buffer, resets every per-document structure, clears the selected
        /// path and clears the stored exception.
        /// </summary>
        public virtual void GetException() {
            FlushText(0);
            ResetState();
            options.User = "";
            SetException(null);
        }

        /// <summary>
        /// Slices ContentBuffer between the node's Column and Level offsets; Level is the position
        /// recorded when the element ended.
        /// </summary>
        public string GetCurrentValue() {
            if (CurrentNode == null || ContentBuffer == null) {
                return "";
            }
            return GetContentSlice(CurrentNode.Column, CurrentNode.Level);
        }

        /// <summary>
        /// Slices between the node's Flags and Index offsets; EndElement sets Index to the start of
        /// the end tag, or to Flags for an empty element.
        /// </summary>
        public string GetCurrentText() {
            if (CurrentNode == null || ContentBuffer == null) {
                return "";
            }
            return GetContentSlice(CurrentNode.Flags, CurrentNode.Index);
        }

        /// <summary>
        /// Uses the same start and end offset convention as FlushText's SubstringRange(…, 0, end)
        /// calls.
        /// </summary>
        public string GetContentSlice(int a, int p) {
            return CertificateCodec.SubstringRange(ContentBuffer, a, p);
        }

        public string GetCurrentLocalName() {
            return CurrentNode == null ? "" : CurrentNode.GetKey();
        }

        public string GetCurrentNamespaceUri() {
            return CurrentNode == null ? "" : CurrentNode.GetNamespace();
        }

        public string GetParentName() {
            if (CurrentNode == null || CurrentNode.GetParent() == null) {
                return "";
            }
            return CurrentNode.GetParent().GetKey();
        }

        /// <summary>
        /// Returns 0 when nothing is selected.
        /// </summary>
        public int GetCurrentNodeType() {
            return CurrentNode == null ? 0 : CurrentNode.GetChildCount();
        }

        public string GetCurrentNodeValue() {
            return CurrentNode == null ? "" : CurrentNode.GetPrefix();
        }

        public string GetCurrentDataValue() {
            return CurrentNode == null ? "" : CurrentNode.Text.ToText();
        }

        /// <summary>
        /// Returns the path stored by the last successful TrySelectNode, or "" after a reset.
        /// </summary>
        public string GetCurrentName() {
            return options.User;
        }

        /// <summary>
        /// Null, "" and "." never match; with no tree it returns false rather than throwing, unlike
        /// TrySelectNode. The selection is not changed.
        /// </summary>
        public bool HasNode(string a) {
            if (a == null || ConnectorBase.AreEqual<string, string>(a, "", 275, 'Ī') || ConnectorBase.AreEqual<string, string>(a, ".", 886, '\u034F')) {
                return false;
            }
            if (DomRoot == null) {
                return false;
            }
            return FindNode(a) != null;
        }

        /// <summary>
        /// A leading '/' makes the path absolute from DomRoot; otherwise it starts at CurrentNode,
        /// or at DomRoot when nothing is selected. The node is walked only when query.j() is true
        /// and a start node exists; otherwise the start node itself is returned.
        /// </summary>
        public XmlNode2 FindNode(string a) {
            bool absolute = false;
            if (FlaggedEnvelope.StartsWithText<string, string>(a, "/", 96, '\u001E')) {
                absolute = true;
                a = CertificateCodec.SkipChars(a, 1);
            }
            XmlNode2 node = absolute || CurrentNode == null ? DomRoot : CurrentNode;
            PathQuery query = new PathQuery(a, "/");
            if (query.j() && node != null) {
                node = node.ResolvePath(query, absolute);
            }
            return node;
        }

        /// <summary>
        /// Null, "" and "." are accepted without changing anything; any other path must select a
        /// node or code 207 is thrown.
        /// </summary>
        public void ValidateXPath(string a) {
            if (a != null && !ConnectorBase.AreEqual<string, string>(a, "", 165, '\u009C') && !ConnectorBase.AreEqual<string, string>(a, ".", 45, '\u0014')) {
                if (!TrySelectNode(a)) {
                    throw new ConnectorException2(207, "Invalid XPath.");
                }
            }
        }

        /// <summary>
        /// Moves the selection to the node at the path and swaps in that node's attribute and
        /// namespace lists, so later GetAttributeValue calls read the selected node. A failed
        /// lookup leaves the selection unchanged and returns false.
        /// </summary>
        public bool TrySelectNode(string a) {
            if (a == null || ConnectorBase.AreEqual<string, string>(a, "", 851, '\u036A') || ConnectorBase.AreEqual<string, string>(a, ".", 315, 'Ă')) {
                return false;
            }
            // Paths need a built tree, which exists only when DOM mode was on during parsing.
            if (DomRoot == null) {
                throw new ConnectorException2(210, "DOM tree unavailable (set BuildDOM to true and reparse).");
            }
            XmlNode2 node = FindNode(a);
            if (node != null) {
                CurrentNode = node;
                Attributes = CurrentNode.Children2;
                CurrentNodes = CurrentNode.Attributes;
                // With ResolveXPathOnSet, the stored name is the node's own path rather than the
                // path text given.
                if (options.Verbose) {
                    a = node.GetPath();
                }
                options.User = a;
            }
            return node != null;
        }

        /// <summary>
        /// The HasNode check stops ValidateXPath from throwing on a missing path. Any exception,
        /// including a strict-mode missing attribute, is caught and dropped, so the sink is left
        /// after u.A() with no value from u.L.
        /// </summary>
        public void SelectAttributeInto(string a, string p, HeaderEntry u) {
            try {
                u.A();
                if (HasNode(a)) {
                    ValidateXPath(a);
                    u.L(GetAttributeValue(p));
                }
            } catch (System.Exception) {
            }
        }

        /// <summary>
        /// Same pattern as SelectAttributeInto, but passes the selected node's Text buffer content
        /// to the sink.
        /// </summary>
        public void SelectTextInto(string a, HeaderEntry p) {
            try {
                p.A();
                if (HasNode(a)) {
                    ValidateXPath(a);
                    p.L(GetCurrentDataValue());
                }
            } catch (System.Exception) {
            }
        }

        /// <summary>
        /// Space, tab, LF, CR and form feed (12) count as whitespace, as does any character listed
        /// in options.Password.
        /// </summary>
        protected internal bool IsWhitespace(char a) {
            return a == ' ' || a == '\t' || a == '\n' || a == '\r' || a == 12 || EdiElementNode2.IndexOfChar<string>(options.Password, a, 97, 116) != -1;
        }

        /// <summary>
        /// Adds '-', '.', digits, the middle dot (183), combining marks 768–879 and 8255–8256 to
        /// the start characters, plus any character listed in Name.
        /// </summary>
        protected internal bool IsNameChar(char a) {
            return IsNameStartChar(a) || a == '-' || a == '.' || a >= '0' && a <= '9' || a == 183 || a >= 768 && a <= 879 || a >= 8255 && a <= 8256 || EdiElementNode2.IndexOfChar<string>(Name, a, 482, 503) != -1;
        }

        /// <summary>
        /// The ranges follow the XML name start characters that fit in a single UTF-16 unit; ':' is
        /// included, so prefixed names are read whole and split later.
        /// </summary>
        protected internal bool IsNameStartChar(char a) {
            if (a == ':' || a >= 'A' && a <= 'Z' || a == '_' || a >= 'a' && a <= 'z'
                || a >= 192 && a <= 214 || a >= 216 && a <= 246 || a >= 248 && a <= 767
                || a >= 880 && a <= 893 || a >= 895 && a <= 8191 || a >= 8204 && a <= 8205
                || a >= 8304 && a <= 8591 || a >= 11264 && a <= 12271 || a >= 12289 && a <= 55295
                || a >= 63744 && a <= 64975 || a >= 65008 && a <= 65533) {
                return true;
            }
            // Digits can start a name only when AllowLeadingDigit is on.
            return allowLeadingDigit && a >= '0' && a <= '9';
        }

        private void AppendToText(char a) {
            options.Primary.AppendChar(a);
        }

        private void AppendToText(string a) {
            options.Primary.AppendText(a);
        }

        /// <summary>
        /// Sends buffered text to the handler in one of four ways and then empties the buffer,
        /// except in mode 3. An empty buffer does nothing, so repeated calls are harmless.
        /// </summary>
        private void FlushText(int a) {
            if (options.Primary.Capacity() == 0) {
                return;
            }
            string text;
            int end;
            switch (a) {
            // Mode 0: everything is text, and in DOM mode it is also appended to the innermost
            // open node's Text.
            case 0:
                text = options.Primary.ToText();
                OnText(text);
                if (options.UseTls && DomRoot != null) {
                    DomRoot.Text.AppendText(text);
                }
                break;
            // Mode 1: everything is reported as whitespace; used when whitespace between tags
            // ends.
            case 1:
                OnWhitespace(options.Primary.ToText());
                break;
            // Mode 2, used before a '<': trailing whitespace is split off and reported separately
            // unless PreserveWhitespace is set.
            case 2:
                end = options.Primary.Capacity();
                // Scans back from the end until a non-whitespace character; "ab␠␠" (length 4)
                // gives end = 2, so "ab" is text and the two spaces are whitespace. All-whitespace
                // text gives end = 0 and no text event.
                while (end > 0) {
                    if (!IsWhitespace(CertificateCodec.CharAt(options.Primary, --end))) {
                        end++;
                        break;
                    }
                }
                // PreserveWhitespace makes the whole buffer text, so no whitespace event follows.
                if (IsConnected) {
                    end = options.Primary.Capacity();
                }
                if (end > 0) {
                    text = CertificateCodec.SubstringRange(options.Primary, 0, end);
                    OnText(text);
                    if (options.UseTls && DomRoot != null) {
                        DomRoot.Text.AppendText(text);
                    }
                }
                if (end < options.Primary.Capacity()) {
                    OnWhitespace(CertificateCodec.SubstringFrom(options.Primary, end));
                }
                break;
            // Mode 3, used per line: the text up to the trailing whitespace is emitted and that
            // whitespace stays buffered. "ab\n" emits "ab" and leaves "\n".
            case 3:
                end = options.Primary.Capacity();
                while (end > 0) {
                    if (!IsWhitespace(CertificateCodec.CharAt(options.Primary, --end))) {
                        end++;
                        break;
                    }
                }
                if (end > 0) {
                    text = CertificateCodec.SubstringRange(options.Primary, 0, end);
                    OnText(text);
                    if (options.UseTls && DomRoot != null) {
                        DomRoot.Text.AppendText(text);
                    }
                }
                // Returns early so the kept whitespace is not cleared by the reset below.
                options.Primary = new TextBuffer(CertificateCodec.SubstringFrom(options.Primary, end));
                return;
            }
            options.Primary.EnsureCapacity(0);
        }

        /// <summary>
        /// Builds the replacement for the reference in entityBuffer into State, lets the handler
        /// change it, and leaves it there for the caller to append. a is the character that ended
        /// the reference.
        /// </summary>
        private void ResolveEntity(char a) {
            // Text before the reference is emitted first, so the reference event arrives in
            // document order.
            FlushText(0);
            State.EnsureCapacity(0);
            string name = entityBuffer.ToText();
            // Only DOM mode expands references: the five predefined names and numeric forms, so
            // "&#65;" and "&#x41;" both give 'A'.
            if (options.UseTls) {
                if (ConnectorBase.AreEqual<string, string>(name, "lt", 774, '\u033F')) {
                    State.AppendText("<");
                } else if (ConnectorBase.AreEqual<string, string>(name, "gt", 907, 'β')) {
                    State.AppendText(">");
                } else if (ConnectorBase.AreEqual<string, string>(name, "amp", 513, 'ȸ')) {
                    State.AppendText("&");
                } else if (ConnectorBase.AreEqual<string, string>(name, "apos", 739, '˚')) {
                    State.AppendText("'");
                } else if (ConnectorBase.AreEqual<string, string>(name, "quot", 280, 'ġ')) {
                    State.AppendText("\"");
                } else if (FlaggedEnvelope.StartsWithText<string, string>(name, "#", 970, 'δ')) {
                    // A numeric reference that fails to parse leaves State empty, which keeps the
                    // reference as written.
                    try {
                        char value;
                        if (FlaggedEnvelope.StartsWithText<string, string>(name, "#x", 96, '\u001E')) {
                            value = (char)CertificateCodec.ParseHexLong(CertificateCodec.SkipChars(name, 2));
                        } else {
                            value = (char)SignedPartStream.ParseInteger<string>(CertificateCodec.SkipChars(name, 1), 775, '\u0360');
                        }
                        State.AppendChar(value);
                    } catch (System.Exception) {
                    }
                }
            }
            // Anything not expanded is rebuilt as written, "&name" plus ';' only when ';' ended
            // it; outside DOM mode "&amp;" stays "&amp;".
            if (State.Capacity() == 0) {
                State.AppendChar('&');
                State.AppendText(name);
                if (a == ';') {
                    State.AppendChar(a);
                }
            }
            // The handler may replace State's content, and the caller appends whatever State then
            // holds.
            OnEntityReference(name, State);
            entityBuffer.EnsureCapacity(0);
        }

        /// <summary>
        /// Called when the tag name ends: the name moves from Secondary to Host, a namespace scope
        /// is pushed before any xmlns attribute is read, and in strictMode the name is recorded for
        /// the balance check.
        /// </summary>
        private void BeginElement() {
            FlushText(0);
            options.Host = options.Secondary.ToText();
            options.Secondary.EnsureCapacity(0);
            options.Path = "";
            PushScope();
            if (strictMode) {
                OpenElements.AddItem(options.Host);
            }
        }

        /// <summary>
        /// The attribute name moves to Path so Secondary can collect the value.
        /// </summary>
        private void EndAttributeName() {
            options.Path = options.Secondary.ToText();
            options.Secondary.EnsureCapacity(0);
        }

        /// <summary>
        /// Ends one attribute, with its value in Secondary (empty if none was given), and clears
        /// Path and Secondary for the next one.
        /// </summary>
        private void EndAttribute() {
            // In strictMode, "xmlns" gives a default declaration with prefix "", and "xmlns:p"
            // gives prefix "p".
            if (strictMode && FlaggedEnvelope.StartsWithText<string, string>(options.Path, "xmlns", 743, 'ʙ')) {
                string prefix = "";
                int index = StringIndexer.b<string, string>(options.Path, ":", 1023, 984);
                // index > 0 keeps a name such as ":x" from being split.
                if (index > 0) {
                    prefix = CertificateCodec.SkipChars(options.Path, index + 1);
                }
                string value = options.Secondary.ToText();
                XmlNamespaceDeclaration declaration = new XmlNamespaceDeclaration(value, prefix);
                if (ConnectorBase.AreEqual<string, string>(prefix, "xmlns", 67, 'z')) {
                    Info = declaration;
                }
                // The declaration goes into the innermost scope pushed by BeginElement, so it
                // applies to this element and its children.
                if (IsBusy) {
                    nsoftware.Sys.Internal.Public.AdapterInfo.w<object, System.Collections.ArrayList>(CurrentNodes, declaration, 109, 30);
                }
                AddNamespaceToScope(declaration);
                OnNamespaceDeclaration(prefix, value);
            } else {
                ResourceAddress address;
                // An unknown prefix that is not being ignored throws inside ResolveAttributeName;
                // the attribute is then kept with an unresolved address built from the raw name.
                try {
                    address = ResolveAttributeName(options.Path);
                } catch (ConnectorException2) {
                    address = new ResourceAddress(options.Path);
                }
                AddAttributeEntry(address.Prefix, address.BasePath, address.Namespace, options.Secondary.ToText());
            }
            options.Path = "";
            options.Secondary.EnsureCapacity(0);
        }

        /// <summary>
        /// Handles "&lt;a/&gt;" and "&lt;a b='c'/&gt;". StartElement clears Host, so the name is
        /// copied into Secondary first, where EndElement reads it. The start and end events both
        /// carry emptyTag.
        /// </summary>
        private void EmptyElement() {
            options.Secondary.EnsureCapacity(0);
            options.Secondary.AppendText(options.Host);
            StartElement(emptyTag);
            EndElement(emptyTag);
        }

        /// <summary>
        /// a is true for a self-closing tag. Names are resolved only in strictMode; otherwise the
        /// raw name is wrapped without namespace lookup.
        /// </summary>
        private void StartElement(bool a) {
            ResourceAddress address;
            if (strictMode) {
                address = ResolveElementName(options.Host);
            } else {
                address = new ResourceAddress(options.Host);
            }
            // The length check of 6 lets the case-insensitive comparison run only for names as
            // long as "SCRIPT".
            if (HashDeriveBytes.GetStringLength<string>(options.Host, 'Ū', 'Ź') == 6 && CertificateCodec.EqualsIgnoreCase(options.Host, "SCRIPT")) {
                inScript = true;
            }
            OnStartElement(address.BasePath, address.Prefix, options.Host, a);
            // The new node takes the current DomRoot as parent, the collected lists and the tag
            // offsets, and becomes DomRoot until its end tag.
            if (options.UseTls) {
                DomRoot = new XmlNode2(DomRoot, address, Attributes, CurrentNodes, tagStart, position);
            }
            // A fresh list is needed because the node keeps the old one.
            Attributes = new SegmentArrayList();
            options.Host = "";
        }

        /// <summary>
        /// a is true when called from EmptyElement; the element name is read from Secondary.
        /// </summary>
        private void EndElement(bool a) {
            FlushText(0);
            string name = options.Secondary.ToText();
            ResourceAddress address;
            if (strictMode) {
                address = ResolveElementName(name);
            } else {
                address = new ResourceAddress(name);
            }
            // Only the SCRIPT end tag leaves script mode; other end tags inside a script are
            // handled normally.
            if (inScript && CertificateCodec.EqualsIgnoreCase(name, "SCRIPT")) {
                inScript = false;
            }
            OnEndElement(address.BasePath, address.Prefix, name, a);
            // Records where the element ends and closes the node into its parent. A node without a
            // parent stays as DomRoot, which is how the root remains after parsing.
            if (options.UseTls && DomRoot != null) {
                DomRoot.Level = position;
                // An empty element has no content, so its content end equals its Flags offset;
                // otherwise it ends where the end tag starts.
                if (a) {
                    DomRoot.Index = DomRoot.Flags;
                } else {
                    DomRoot.Index = tagStart;
                }
                if (DomRoot.GetParent() != null) {
                    DomRoot.GetParent().AppendTo(DomRoot);
                    DomRoot = DomRoot.GetParent();
                }
            }
            if (strictMode) {
                // The end tag must match the most recently opened name exactly, including prefix
                // and case; "<a></b>" throws code 201.
                if (OpenElements.IsEmpty() || !TrustMessage.ObjectsEqual<object, object>(name, OpenElements.PeekLast(), '3', '{')) {
                    throw new ConnectorException2(201, ContextHelper.JoinStrings<string, string>("Unbalanced element tag: ", name, 'ȓ', 'ɚ'));
                }
                OpenElements.Truncate(OpenElements.CountItems() - 1);
                // The URIs declared on the closing element are reported through OnAttributeValue
                // before the scope is removed.
                SegmentArrayList scope = (SegmentArrayList)NamespaceScopes.Get(NamespaceScopes.CountItems() - 1);
                if (scope != null) {
                    for (int i = 0; i < scope.CountItems(); i++) {
                        XmlNamespaceDeclaration declaration = (XmlNamespaceDeclaration)scope.Get(i);
                        OnAttributeValue(declaration.GetValue());
                    }
                }
            }
            // After the scope is removed, Info becomes the default declaration of the enclosing
            // elements, or null if none is declared.
            PopScope();
            Info = FindNamespace("");
            options.Secondary.EnsureCapacity(0);
        }

        /// <summary>
        /// Sends the comment body collected between "&lt;!--" and "--".
        /// </summary>
        private void EmitComment() {
            FlushText(0);
            OnComment(options.Secondary.ToText());
            options.Secondary.EnsureCapacity(0);
        }

        /// <summary>
        /// The processing instruction text arrives without the "&lt;?" and "?&gt;" delimiters, for
        /// example "xml version='1.0' encoding='ISO-8859-1'". Text after the index found for " " is
        /// scanned for name=value pairs.
        /// </summary>
        private void EmitProcessingInstruction() {
            FlushText(0);
            string text = options.Secondary.ToText();
            int index = StringIndexer.b<string, string>(text, " ", 3, 36);
            if (index > -1) {
                string content = CertificateCodec.SkipChars(text, index + 1);
                // In attributePattern, group 1 is the name, group 2 the optional quote and group 3
                // the value: up to the matching quote when quoted, otherwise word characters.
                // version='1.0' gives "version" and "1.0".
                MatchReader matches = (MatchReader)attributePattern.s(content);
                if (matches.AtEnd()) {
                    do {
                        string name = matches.GetGroupValue(1);
                        string value = matches.GetGroupValue(3);
                        // An encoding pseudo-attribute switches the text encoding used for the
                        // rest of the parse and for encoding OnText output.
                        if (CertificateCodec.EqualsIgnoreCase(name, "encoding")) {
                            ((ComponentBase)this).SetText(value);
                        }
                        // The pairs are placed in Attributes only for the duration of
                        // OnProcessingInstruction, so a handler can read them with
                        // GetAttributeValue; they are cleared afterwards.
                        nsoftware.Sys.Internal.Public.AdapterInfo.w<object, System.Collections.ArrayList>(Attributes, new HeaderParameter2(name, "", "", value), 359, 276);
                    } while (matches.MoveNext());
                }
            }
            OnProcessingInstruction(text);
            XmlNode.ClearList<System.Collections.ArrayList>(Attributes, 308, 352);
            options.Secondary.EnsureCapacity(0);
        }

        /// <summary>
        /// Sends the declaration text after "&lt;!", including any internal subset and quoted
        /// literals.
        /// </summary>
        private void EmitDocType() {
            FlushText(0);
            OnDocType(options.Secondary.ToText());
            options.Secondary.EnsureCapacity(0);
        }

        /// <summary>
        /// Secondary holds the keyword between "&lt;![" and the next '[', such as "CDATA", and
        /// Primary holds the section body.
        /// </summary>
        private void EmitCData() {
            OnCData(EdiElementNode2.NormalizeDirectory<string>(options.Secondary.ToText(), 79, 90), options.Primary.ToText());
            // Only CDATA sections add their body to the open node's text in DOM mode.
            if (options.UseTls && ConnectorBase.AreEqual<string, string>(options.Secondary.ToText(), "CDATA", 414, 'Ƨ') && DomRoot != null) {
                DomRoot.Text.AppendBuffer(options.Primary);
            }
            options.Secondary.EnsureCapacity(0);
            options.Primary.EnsureCapacity(0);
        }

        /// <summary>
        /// Resolves an element's qualified name to a cached address. A cached name is re-resolved
        /// against the current scopes, and if its prefix now maps to another URI an entry for that
        /// URI is fetched or made.
        /// </summary>
        private ResourceAddress ResolveElementName(string a) {
            ResourceAddress address = LookupName(a);
            if (address != null) {
                string uri = ResolveElementNamespace(address.Namespace);
                if (PrivateKeyEntry.AreNotEqual<string, string>(uri, address.BasePath, 'ʭ', '˳')) {
                    address = AddPrefixEntry(a, address.Namespace, address.Prefix, uri);
                }
            } else {
                int index = EdiElementNode2.IndexOfChar<string>(a, ':', 787, 774);
                string localName = CertificateCodec.SkipChars(a, index + 1);
                string prefix = "";
                if (index > 0) {
                    prefix = CertificateCodec.SliceString(a, 0, index);
                }
                string uri = ResolveElementNamespace(prefix);
                address = AddPrefixEntry(a, prefix, localName, uri);
            }
            return address;
        }

        /// <summary>
        /// An unprefixed element uses the default declaration in scope; without one it is an
        /// unknown prefix like any other.
        /// </summary>
        private string ResolveElementNamespace(string a) {
            XmlNamespaceDeclaration declaration = FindNamespace(a);
            // With IgnoreBadElementPrefixes, error 202 is reported through ReportError and the
            // name gets an empty URI instead of ending the parse.
            if (declaration == null) {
                ConnectorException2 error = new ConnectorException2(202, "Unknown element prefix (can't find namespace).");
                if (!IgnoreBadElementPrefixes()) {
                    throw error;
                }
                ReportError(error);
                return "";
            }
            return declaration.GetValue();
        }

        /// <summary>
        /// Unprefixed attributes get no namespace, unlike elements, which take the default
        /// namespace.
        /// </summary>
        private string ResolveAttributeNamespace(string a) {
            if (a == null || HashDeriveBytes.GetStringLength<string>(a, 'İ', 'ģ') == 0) {
                return "";
            }
            // The "xml" prefix is bound to its fixed namespace without needing a declaration.
            if (a == "xml") {
                return "http://www.w3.org/XML/1998/namespace";
            }
            XmlNamespaceDeclaration declaration = FindNamespace(a);
            if (declaration == null) {
                ConnectorException2 error = new ConnectorException2(203, "Unknown attribute prefix (can't find namespace).");
                if (!IgnoreBadAttributePrefixes()) {
                    throw error;
                }
                ReportError(error);
                return "";
            }
            return declaration.GetValue();
        }

        private ResourceAddress LookupName(string a) {
            return (ResourceAddress)NetworkHelper.GetItem(PrefixMap, a);
        }

        /// <summary>
        /// a is the qualified name, p the prefix, u the local name and z the URI. An existing entry
        /// under the key is returned unchanged.
        /// </summary>
        internal ResourceAddress AddPrefixEntry(string a, string p, string u, string z) {
            string key = a;
            // A non-empty URI is joined into the key, so one qualified name can have a separate
            // entry for each URI it is bound to.
            if (z != null && HashDeriveBytes.GetStringLength<string>(z, 'Ž', 'Ů') > 0) {
                key = MatchReader.JoinOrReplace<string, string, string>(key, ":", z, 181, 245);
            }
            ResourceAddress address = (ResourceAddress)NetworkHelper.GetItem(PrefixMap, key);
            if (address == null) {
                address = new ResourceAddress(p, u, z, a);
                NetworkHelper.SetItem(PrefixMap, key, address);
                // The entry is also stored under the bare qualified name, so LookupName finds the
                // latest binding.
                if (z != null && HashDeriveBytes.GetStringLength<string>(z, '\u0383', 'ΐ') > 0) {
                    NetworkHelper.SetItem(PrefixMap, a, address);
                }
            }
            return address;
        }

        /// <summary>
        /// Popping with no scopes left does nothing, so an unmatched end tag outside strictMode
        /// cannot underflow.
        /// </summary>
        private void PopScope() {
            if (NamespaceScopes.CountItems() > 0) {
                NamespaceScopes.Truncate(NamespaceScopes.CountItems() - 1);
            }
        }

        /// <summary>
        /// Hands a null placeholder for the new element to NamespaceScopes through AdapterInfo.w;
        /// AddNamespaceToScope later replaces a null slot with a real list.
        /// </summary>
        private void PushScope() {
            nsoftware.Sys.Internal.Public.AdapterInfo.w<object, System.Collections.ArrayList>(NamespaceScopes, null, 763, 648);
        }

        /// <summary>
        /// The innermost slot is filled lazily, so elements without declarations cost no list.
        /// </summary>
        private void AddNamespaceToScope(XmlNamespaceDeclaration a) {
            int last = NamespaceScopes.CountItems() - 1;
            SegmentArrayList scope = (SegmentArrayList)NamespaceScopes.Get(last);
            if (scope == null) {
                scope = new SegmentArrayList();
                NamespaceScopes.SetItemAt(scope, last);
            }
            nsoftware.Sys.Internal.Public.AdapterInfo.w<object, System.Collections.ArrayList>(scope, a, 708, 695);
        }

        /// <summary>
        /// Searches from the innermost scope outward and, within a scope, in declaration order; the
        /// first match wins, so inner declarations hide outer ones. A null prefix is treated as "".
        /// </summary>
        private XmlNamespaceDeclaration FindNamespace(string a) {
            a = a == null ? "" : a;
            for (int i = NamespaceScopes.CountItems() - 1; i >= 0; i--) {
                SegmentArrayList scope = (SegmentArrayList)NamespaceScopes.Get(i);
                if (scope != null) {
                    for (int j = 0; j < scope.CountItems(); j++) {
                        XmlNamespaceDeclaration declaration = (XmlNamespaceDeclaration)scope.Get(j);
                        if (ConnectorBase.AreEqual<string, string>(a, declaration.GetPrefixName(), 115, 'J')) {
                            return declaration;
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Same caching as ResolveElementName, but attribute prefixes resolve through
        /// ResolveAttributeNamespace.
        /// </summary>
        private ResourceAddress ResolveAttributeName(string a) {
            ResourceAddress address = LookupName(a);
            if (address != null) {
                string uri = ResolveAttributeNamespace(address.Namespace);
                if (PrivateKeyEntry.AreNotEqual<string, string>(uri, address.BasePath, 'ǌ', 'ƒ')) {
                    address = AddPrefixEntry(a, address.Namespace, address.Prefix, uri);
                }
            } else {
                string localName = a;
                string prefix = "";
                // index > 0 is required to split, so a name such as ":a" is kept whole with no
                // prefix.
                int index = EdiElementNode2.IndexOfChar<string>(a, ':', 625, 612);
                if (index > 0) {
                    prefix = CertificateCodec.SliceString(a, 0, index);
                    localName = CertificateCodec.SkipChars(a, index + 1);
                }
                string uri = ResolveAttributeNamespace(prefix);
                address = AddPrefixEntry(a, prefix, localName, uri);
            }
            return address;
        }

        /// <summary>
        /// Order matters: the character is stored and position advanced before ProcessChar, so
        /// offsets computed there, such as tagStart = position - 2, count the current character.
        /// </summary>
        protected internal virtual void AppendCharacter(char a) {
            if (ContentBuffer != null) {
                ContentBuffer.AppendChar(a);
            }
            if (captureBuffer != null) {
                captureBuffer.AppendChar(a);
            }
            position++;
            ProcessChar(a);
        }

        /// <summary>
        /// Runs one character through the state machine stored in options.Timeout, then records it
        /// as the previous character. Several branches set a new state and call ProcessChar again
        /// with the same character.
        /// </summary>
        private void ProcessChar(char a) {
            int state = options.Timeout;
            // State 8 follows a '>' and collects whitespace. At the first other character the
            // whitespace is flushed as whitespace, unless PreserveWhitespace keeps it for
            // following text, and that character falls through to state 0 in the same call.
            if (state == 8) {
                if (IsWhitespace(a)) {
                    AppendToText(a);
                } else {
                    if (a == '<' || !IsConnected) {
                        FlushText(1);
                    }
                    options.Timeout = 0;
                    state = 0;
                }
            }
            // State 0 is character data: '&' starts a reference (state 14), '<' starts markup
            // (state 2), and everything else is buffered text.
            if (state == 0) {
                switch (a) {
                case '&':
                    entityBuffer.EnsureCapacity(0);
                    options.Timeout = 14;
                    break;
                // Text before the tag is flushed with its trailing whitespace reported separately.
                case '<':
                    FlushText(2);
                    options.Secondary.EnsureCapacity(0);
                    options.Timeout = 2;
                    break;
                // With options.Retry set, each completed line is emitted, keeping its trailing
                // whitespace pending.
                case '\n':
                    AppendToText(a);
                    if (options.Retry) {
                        FlushText(3);
                    }
                    break;
                default:
                    AppendToText(a);
                    break;
                }
            } else if (state == 2 || state == 1) {
                if (state == 2) {
                    // If '<' was the first character (index 0), position is 2 here, so tagStart is
                    // 0.
                    tagStart = position - 2;
                    // A '<' not followed by a name, '/', '?' or '!' is text: "a < b" keeps "<" and
                    // reprocesses the space in state 0.
                    if (!IsNameStartChar(a) && a != '/' && a != '?' && a != '!') {
                        AppendToText('<');
                        options.Timeout = 0;
                        ProcessChar(a);
                        return;
                    }
                    options.Timeout = 1;
                }
                if (IsNameChar(a)) {
                    options.Secondary.AppendChar(a);
                } else if (a == '!') {
                    options.Secondary.EnsureCapacity(0);
                    FlushText(0);
                    options.Timeout = 22;
                } else if (a == '?') {
                    options.Secondary.EnsureCapacity(0);
                    FlushText(0);
                    options.Timeout = 21;
                } else if (a == '/' && options.Separator == '<') {
                    options.Timeout = 13;
                } else if (inScript) {
                    AppendToText('<');
                    AppendToText(options.Secondary.ToText());
                    options.Timeout = 0;
                    ProcessChar(a);
                    return;
                } else {
                    // Any other character ends the name: whitespace leads to attribute parsing
                    // (state 3) and '>' finishes the tag.
                    BeginElement();
                    if (a == '>') {
                        // For "<br/>" the '/' ended the name in state 1 and was passed over in
                        // state 3, so Separator is '/' when '>' arrives.
                        if (options.Separator == '/') {
                            EmptyElement();
                        } else {
                            StartElement(openTag);
                        }
                        options.Timeout = 8;
                    } else {
                        options.Timeout = 3;
                    }
                }
            } else {
                switch (state) {
                // States 14–17 read a reference in text, an unquoted value, a single-quoted value
                // and a double-quoted value, and return to states 0, 7, 11 and 12.
                case 14:
                    if (IsNameChar(a) || a == '#') {
                        entityBuffer.AppendChar(a);
                    } else {
                        if (!HasCaptureBuffer()) {
                            ResolveEntity(a);
                            AppendToText(State.ToText());
                            // When the replacement's last character is whitespace, the buffered
                            // text is flushed at once.
                            if (State.Capacity() > 0 && IsWhitespace(State.C(State.Capacity() - 1))) {
                                FlushText(0);
                            }
                        } else {
                            AppendToText('&');
                            AppendToText(entityBuffer.ToText());
                            AppendToText(a);
                            entityBuffer.EnsureCapacity(0);
                        }
                        options.Timeout = 0;
                        // A reference that ended with something other than ';' (for example "&amp
                        // " or "&amp<") must still process that character. Without re-running it,
                        // the '<' of a following tag would be lost.
                        if (a != ';') {
                            ProcessChar(a);
                            return;
                        }
                    }
                    break;
                case 15:
                    if (IsNameChar(a) || a == '#') {
                        entityBuffer.AppendChar(a);
                    } else {
                        ResolveEntity(a);
                        options.Secondary.AppendText(State.ToText());
                        options.Timeout = 7;
                        // The terminating character is reprocessed in the value state, so
                        // "a=&amp>" still finishes the tag.
                        if (a != ';') {
                            ProcessChar(a);
                            return;
                        }
                    }
                    break;
                case 16:
                    if (IsNameChar(a) || a == '#') {
                        entityBuffer.AppendChar(a);
                    } else {
                        // A capture buffer keeps the reference as written, including its
                        // terminator, in single-quoted values.
                        if (!HasCaptureBuffer()) {
                            ResolveEntity(a);
                            options.Secondary.AppendText(State.ToText());
                        } else {
                            options.Secondary.AppendText("&");
                            options.Secondary.AppendText(entityBuffer.ToText());
                            options.Secondary.AppendChar(a);
                            entityBuffer.EnsureCapacity(0);
                        }
                        options.Timeout = 11;
                        // For example a single quote ending "&amp'" is reprocessed in state 11,
                        // where it closes the value.
                        if (a != ';') {
                            ProcessChar(a);
                            return;
                        }
                    }
                    break;
                case 17:
                    if (IsNameChar(a) || a == '#') {
                        entityBuffer.AppendChar(a);
                    } else {
                        ResolveEntity(a);
                        options.Secondary.AppendText(State.ToText());
                        options.Timeout = 12;
                        if (a != ';') {
                            ProcessChar(a);
                            return;
                        }
                    }
                    break;
                // State 21 collects processing instruction text until "?>"; the '?' already
                // collected is dropped before emitting.
                case 21:
                    if (a == '>' && options.Separator == '?') {
                        if (options.Secondary.Capacity() > 0) {
                            options.Secondary.EnsureCapacity(options.Secondary.Capacity() - 1);
                        }
                        EmitProcessingInstruction();
                        options.Timeout = 8;
                    } else {
                        options.Secondary.AppendChar(a);
                    }
                    break;
                // State 19 follows "<!-": a second '-' starts a comment body (state 20); anything
                // else makes it a declaration (state 23).
                case 19:
                    if (a == '-') {
                        options.Secondary.EnsureCapacity(0);
                        options.Timeout = 20;
                    } else {
                        options.Timeout = 23;
                        options.Secondary.AppendChar(a);
                    }
                    break;
                // State 20 is the comment body; a '-' may start the closing "--".
                case 20:
                    if (a == '-') {
                        options.Timeout = 30;
                    } else {
                        options.Secondary.AppendChar(a);
                    }
                    break;
                // State 30 follows one '-' in a comment. A second '-' ends the body; otherwise the
                // held '-' (now Separator) and this character go back into the body, so "a-b"
                // stays intact.
                case 30:
                    if (a == '-') {
                        if (!HasCaptureBuffer()) {
                            EmitComment();
                        }
                        options.Timeout = 31;
                    } else {
                        options.Secondary.AppendChar(options.Separator);
                        options.Secondary.AppendChar(a);
                        options.Timeout = 20;
                    }
                    break;
                // State 31 follows "--" and accepts only '>', except that HTMLComments allows
                // another '-' and characters accepted by CharClassifier.d.
                case 31:
                    if (IsOpen) {
                        if (a == '-') {
                            options.Timeout = 19;
                            break;
                        }
                        if (CharClassifier.d(a, 148, 231)) {
                            break;
                        }
                    }
                    // "<!-- x -- y -->" fails here with code 204 unless HTMLComments tolerates it.
                    if (a != '>') {
                        throw new ConnectorException2(204, "Invalid XML: extra characters in comment declaration.");
                    }
                    if (HasCaptureBuffer()) {
                        EmitComment();
                    }
                    options.Timeout = 8;
                    break;
                // State 25 reads the keyword after "<![" until '[', then the body goes to state
                // 24; a "]>" here ends the section with an empty body.
                case 25:
                    if (a == '[') {
                        options.Timeout = 24;
                    } else if (a == '>' && options.Separator == ']') {
                        options.Secondary.EnsureCapacity(options.Secondary.Capacity() - 1);
                        EmitCData();
                        options.Timeout = 0;
                    } else {
                        options.Secondary.AppendChar(a);
                    }
                    break;
                // State 24 is the CDATA body, ending only at "]]>", tested with Separator and
                // Delimiter.
                case 24:
                    if (a == '>' && options.Separator == ']' && Delimiter == ']') {
                        // Both ']' were already buffered, so two characters are dropped: "a]]>"
                        // yields "a".
                        options.Primary.EnsureCapacity(options.Primary.Capacity() - 2);
                        EmitCData();
                        options.Timeout = 0;
                    } else {
                        options.Primary.AppendChar(a);
                    }
                    break;
                // State 22 follows "<!": '[' leads to CDATA, '-' to comments, '>' ends an empty
                // "<!>" silently, and anything else starts a declaration.
                case 22:
                    if (a == '[') {
                        options.Timeout = 25;
                    } else if (a == '-') {
                        options.Secondary.AppendChar(a);
                        options.Timeout = 19;
                    } else if (a == '>') {
                        options.Timeout = 8;
                    } else {
                        options.Timeout = 23;
                        options.Secondary.AppendChar(a);
                    }
                    break;
                // State 23 is a declaration such as DOCTYPE; '>' ends it only outside brackets and
                // quotes.
                case 23:
                    if (a == '>') {
                        options.Timeout = 8;
                        EmitDocType();
                    } else {
                        // Brackets and quotes get their own states so a '>' inside an internal
                        // subset or literal does not end the declaration.
                        if (a == '[') {
                            options.Timeout = 28;
                        } else if (a == '"') {
                            options.Timeout = 27;
                        } else if (a == '\'') {
                            options.Timeout = 26;
                        }
                        options.Secondary.AppendChar(a);
                    }
                    break;
                case 28:
                    if (a == ']') {
                        options.Timeout = 23;
                    }
                    options.Secondary.AppendChar(a);
                    break;
                case 26:
                    if (a == '\'') {
                        options.Timeout = 23;
                    }
                    options.Secondary.AppendChar(a);
                    break;
                case 27:
                    if (a == '"') {
                        options.Timeout = 23;
                    }
                    options.Secondary.AppendChar(a);
                    break;
                // State 3 sits between attributes; whitespace and '/' are skipped, and '>'
                // finishes the tag, self-closing when '/' came just before.
                case 3:
                    if (IsWhitespace(a) || a == '/') {
                        break;
                    }
                    if (a == '>') {
                        if (options.Separator == '/') {
                            EmptyElement();
                        } else {
                            StartElement(openTag);
                        }
                        options.Timeout = 8;
                    } else {
                        options.Secondary.AppendChar(a);
                        options.Timeout = 4;
                    }
                    break;
                // State 4 reads an attribute name: whitespace leads to state 5, '=' to a value,
                // and '/' or '>' end an attribute that has no value.
                case 4:
                    if (IsWhitespace(a) || a == '>' || a == '=' || a == '/') {
                        EndAttributeName();
                        if (IsWhitespace(a)) {
                            options.Timeout = 5;
                            break;
                        }
                        // Without '=', the attribute is recorded with an empty value.
                        if (a != '=') {
                            EndAttribute();
                        }
                        if (a == '>') {
                            if (options.Separator == '/') {
                                EmptyElement();
                            } else {
                                StartElement(openTag);
                            }
                            options.Timeout = 8;
                            break;
                        }
                        options.Timeout = a == '=' ? 6 : 3;
                    } else {
                        options.Secondary.AppendChar(a);
                    }
                    break;
                // State 5 follows whitespace after a name: '=' still assigns a value, and any
                // other character ends the previous attribute without a value.
                case 5:
                    if (IsWhitespace(a)) {
                        break;
                    }
                    switch (a) {
                    case '>':
                        EndAttribute();
                        if (options.Separator == '/') {
                            EmptyElement();
                        } else {
                            StartElement(openTag);
                        }
                        options.Timeout = 8;
                        break;
                    case '=':
                        options.Timeout = 6;
                        break;
                    case '/':
                        EndAttribute();
                        options.Timeout = 3;
                        break;
                    // The character starts the next attribute's name.
                    default:
                        EndAttribute();
                        options.Secondary.AppendChar(a);
                        options.Timeout = 4;
                        break;
                    }
                    break;
                // State 6 follows '=': a quote selects quoted parsing, '&' a reference, and
                // anything else starts an unquoted value.
                case 6:
                    if (IsWhitespace(a)) {
                        break;
                    }
                    switch (a) {
                    case '>':
                        // "a=>" is an error in strictMode; otherwise the attribute gets an empty
                        // value.
                        if (strictMode) {
                            throw new ConnectorException2(204, "Invalid XML markup.");
                        }
                        EndAttribute();
                        if (options.Separator == '/') {
                            EmptyElement();
                        } else {
                            StartElement(openTag);
                        }
                        options.Timeout = 8;
                        break;
                    case '\'':
                        options.Timeout = 11;
                        break;
                    case '"':
                        options.Timeout = 12;
                        break;
                    case '&':
                        entityBuffer.EnsureCapacity(0);
                        options.Timeout = 15;
                        break;
                    default:
                        options.Secondary.AppendChar(a);
                        options.Timeout = 7;
                        break;
                    }
                    break;
                // State 7 is an unquoted value, ended by whitespace or '>'.
                case 7:
                    if (a == '&') {
                        entityBuffer.EnsureCapacity(0);
                        options.Timeout = 15;
                    } else if (IsWhitespace(a) || a == '>') {
                        // In "<a b=c/>" the '/' was read into the value, so it is dropped before
                        // the attribute is stored and the tag becomes self-closing.
                        if (a == '>' && options.Separator == '/') {
                            options.Secondary.EnsureCapacity(options.Secondary.Capacity() - 1);
                        }
                        EndAttribute();
                        if (a == '>') {
                            if (options.Separator == '/') {
                                EmptyElement();
                            } else {
                                StartElement(openTag);
                            }
                            options.Timeout = 8;
                        } else {
                            options.Timeout = 3;
                        }
                    } else {
                        options.Secondary.AppendChar(a);
                    }
                    break;
                // States 11 and 12 are quoted values; only the matching quote ends them, so '>'
                // and the other quote are kept as value text.
                case 11:
                    switch (a) {
                    case '&':
                        entityBuffer.EnsureCapacity(0);
                        options.Timeout = 16;
                        break;
                    case '\'':
                        EndAttribute();
                        options.Timeout = 3;
                        break;
                    default:
                        options.Secondary.AppendChar(a);
                        break;
                    }
                    break;
                case 12:
                    switch (a) {
                    case '&':
                        entityBuffer.EnsureCapacity(0);
                        options.Timeout = 17;
                        break;
                    case '"':
                        EndAttribute();
                        options.Timeout = 3;
                        break;
                    default:
                        options.Secondary.AppendChar(a);
                        break;
                    }
                    break;
                // State 13 reads an end tag name; a name character ends at the first non-name
                // character, which is reprocessed in state 29.
                case 13:
                    // "</" followed by a character that cannot start a name is put back as text,
                    // for example "</ " in HTML-like input.
                    if (options.Separator == '/' && !IsNameStartChar(a)) {
                        AppendToText("</");
                        options.Timeout = 0;
                        ProcessChar(a);
                    } else if (IsNameChar(a)) {
                        options.Secondary.AppendChar(a);
                    } else {
                        options.Timeout = 29;
                        ProcessChar(a);
                    }
                    break;
                // State 29 skips whitespace after the end tag name; the next character closes the
                // element, and anything other than '>' leads to state 18.
                case 29:
                    if (!IsWhitespace(a)) {
                        EndElement(openTag);
                        options.Timeout = a != '>' ? 18 : 8;
                    }
                    break;
                // State 18 skips extra characters in an end tag up to '>' and returns to text;
                // strictMode rejects them.
                case 18:
                    if (strictMode) {
                        throw new ConnectorException2(204, "Invalid XML markup.");
                    }
                    if (a == '>') {
                        options.Timeout = 0;
                    }
                    break;
                }
            }
            // Keeps the last two characters for the two- and three-character checks such as "/>",
            // "?>", "--" and "]]>".
            Delimiter = options.Separator;
            options.Separator = a;
            if (checkPendingException) {
                ThrowPending();
            }
        }

        /// <summary>
        /// The text is encoded in the current document encoding before being handed to the handler
        /// as bytes.
        /// </summary>
        public virtual void OnText(string a) {
            if (handler != null) {
                handler.TransferBytes(CertificateCodec.EncodeWithEncoding(a, GetText()));
            }
        }

        /// <summary>
        /// Called for each xmlns attribute in strictMode with the prefix ("" for the default
        /// namespace) and the URI.
        /// </summary>
        public virtual void OnNamespaceDeclaration(string a, string p) {
            if (handler != null) {
                handler.TransferKey(a, p);
            }
        }

        /// <summary>
        /// Receives namespace URIs as their declaring element closes in strictMode.
        /// </summary>
        public virtual void OnAttributeValue(string a) {
            if (handler != null) {
                handler.TransferLabel(a);
            }
        }

        /// <summary>
        /// Receives whitespace runs split off by FlushText modes 1 and 2.
        /// </summary>
        public virtual void OnWhitespace(string a) {
            if (handler != null) {
                handler.TransferName(a);
            }
        }

        /// <summary>
        /// The handler gets the reference name and a one-element array holding the current
        /// replacement; whatever it leaves in the array replaces the buffer's content. Without a
        /// handler the buffer is left as it was.
        /// </summary>
        public virtual void OnEntityReference(string a, TextBuffer p) {
            if (handler != null) {
                string[] values = new string[1];
                values[0] = p.ToText();
                handler.TransferList(a, values);
                p.EnsureCapacity(0);
                p.AppendText(values[0]);
            }
        }

        /// <summary>
        /// a is the namespace URI, p the local name, u the name as written and z the self-closing
        /// flag.
        /// </summary>
        public virtual void OnStartElement(string a, string p, string u, bool z) {
            if (handler != null) {
                handler.TransferFlagged(a, p, u, z);
            }
        }

        /// <summary>
        /// Same arguments as OnStartElement, for the end of the element.
        /// </summary>
        public virtual void OnEndElement(string a, string p, string u, bool z) {
            if (handler != null) {
                handler.TransferRecord(a, p, u, z);
            }
        }

        /// <summary>
        /// Receives the instruction text without its "&lt;?" and "?&gt;" delimiters.
        /// </summary>
        public virtual void OnProcessingInstruction(string a) {
            if (handler != null) {
                handler.TransferTag(a);
            }
        }

        public virtual void OnComment(string a) {
            if (handler != null) {
                handler.TransferText(a);
            }
        }

        /// <summary>
        /// a is the keyword after "&lt;![" and p the section body.
        /// </summary>
        public virtual void OnCData(string a, string p) {
            if (handler != null) {
                handler.TransferPair(a, p);
            }
        }

        public virtual void OnDocType(string a) {
            if (handler != null) {
                handler.TransferValue(a);
            }
        }

        /// <summary>
        /// Error reports are forwarded to the handler when there is one, and otherwise dropped.
        /// </summary>
        public override void OnError(int a, string p) {
            if (handler != null) {
                handler.OnError(a, p);
            }
        }

        /// <summary>
        /// Passed as the flag to StartElement, EndElement and their callbacks for self-closing
        /// tags; openTag is passed for ordinary tags.
        /// </summary>
        private static bool emptyTag = true;

        private static bool openTag = false;

        /// <summary>
        /// Matches name=value pairs in processing instruction text; \2? closes the quote that group
        /// 2 opened, if any.
        /// </summary>
        private static AttributeMatcher attributePattern = new AttributeMatcher("(\\w*)=(\"|')?((?:(?<=')[^']*)|(?:(?<=\")[^\"]*)|[\\w]*)\\2?");
    }
}
