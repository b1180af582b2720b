/*
 * An incremental XML/HTML markup scanner. Text chunks are appended to a StringBuilder, and a
 * character-level state machine in Scan walks the new characters. It reports text, entities, tags,
 * attributes, comments, declarations, doctypes and bracketed sections to an optional
 * ReaderEventsBase handler. A token may be split across chunks, because every state can return
 * partway through and resume on the next AppendText or AppendChars call; between calls,
 * AppendToBuffer may drop the consumed prefix and rebase every index unless content caching is on.
 * Optional modes resolve namespace prefixes with balanced-tag checks and build a TreeNode tree,
 * which FindNode and TryMatchNode search by slash-separated path to select a node for the getters.
 * Settings are read and written by name through ApplyConfigProperty, and ResetContent flushes
 * pending text and resets parsing for a new document.
 */
using System;
using System.Text;
using System.Collections;
using System.Collections.Generic;

namespace HttpOpsl
{
    /// <summary>
    /// Parse progress is kept in index fields that all point into buffer: position and
    /// state.Remaining bracket the current name, value or declaration body, textStart and textEnd
    /// bracket the pending text run, and state.Start marks how much of buffer is already consumed.
    /// </summary>
    internal sealed class MarkupReader : ConfigurableBase
    {
        /// <summary>
        /// Used by CompleteDeclaration for name=value pairs. Group 1 is the name and group 2 an
        /// optional opening quote, which the trailing \2? must repeat. Group 3 is the value: it
        /// runs up to the matching quote when quoted, and covers only word characters when bare.
        /// </summary>
        private static RegexHelper attributePattern;
        /// <summary>
        /// Per-character class bits, indexed directly by a char. Bit 1 is tested when skipping or
        /// trimming whitespace, bit 2 when deciding whether a character after '&lt;' can start a
        /// tag name, and bit 4 while reading the rest of a tag, attribute or entity name. Instances
        /// read it through pendingBytes.
        /// </summary>
        public static byte[] CharClassTable;

        /// <summary>
        /// Tag name taken by BeginElement; StartElement and the self-closing path of EndElement
        /// report it.
        /// </summary>
        private string elementName;
        /// <summary>
        /// Holds the input. Every index field is an offset into it, shifted down by AppendToBuffer
        /// when caching is off.
        /// </summary>
        protected internal StringBuilder buffer;
        /// <summary>
        /// When set, Scan accepts a further '-' and some skippable characters after a comment's
        /// closing "--", instead of requiring '&gt;' at once.
        /// </summary>
        private bool htmlComments;
        /// <summary>
        /// Names of elements opened in namespace mode (state.IsQuoted). EndElement requires the
        /// closing name to equal the last entry, else it throws error 201.
        /// </summary>
        protected internal BracketList openTags;
        /// <summary>
        /// Namespace declarations recorded while state.IsFirst is set. TryMatchNode repoints it to
        /// a list owned by the selected node.
        /// </summary>
        protected internal BracketList namespaceDecls;
        /// <summary>
        /// Path of the node last selected by TryMatchNode, returned by GetPendingText; ResetContent
        /// clears it.
        /// </summary>
        private string currentXPath;
        /// <summary>
        /// Attributes of the tag being read. StartElement hands this list to a new TreeNode and
        /// then replaces it. TryMatchNode repoints it to the selected node's list, so GetAttribute
        /// then reads that node.
        /// </summary>
        protected internal BracketList attributes;
        /// <summary>
        /// Innermost open node while the tree is built. EndElement moves it back to the parent at
        /// each close, so once every element has closed it is the outermost node, where absolute
        /// paths in FindNode start.
        /// </summary>
        protected internal TreeNode currentNode;
        /// <summary>
        /// Node chosen by TryMatchNode. Relative paths and the node getters work from it, and the
        /// getters return "" while it is null.
        /// </summary>
        protected internal TreeNode parentNode;
        /// <summary>
        /// Set by a SCRIPT start tag and cleared by the matching end tag; while it is set, other
        /// start tags are scanned as text.
        /// </summary>
        private bool inScript;
        /// <summary>
        /// Index of the next character Scan reads; Scan stops when it reaches the target passed to
        /// Advance.
        /// </summary>
        private int cursor;
        /// <summary>
        /// textStart..textEnd is the run of text waiting to be reported by FlushText.
        /// </summary>
        private int textStart;
        private int textEnd;
        /// <summary>
        /// Index of the first character after '&amp;' in the entity being read; length receives the
        /// index where its name ends.
        /// </summary>
        private int entityStart;
        /// <summary>
        /// Builds an attribute value that contains entities: the literal pieces and resolved
        /// entities are appended in order, and GetTextValue adds the final piece.
        /// </summary>
        private TextBuilder2 valueBuilder;
        /// <summary>
        /// True once the current attribute value has been routed through valueBuilder;
        /// CompleteAttribute clears it.
        /// </summary>
        private bool hasEntityValue;
        /// <summary>
        /// Receiver of all Notify calls. It stays null when the constructor's eventSink is not a
        /// ReaderEventsBase, and every Notify method then does nothing.
        /// </summary>
        private ReaderEventsBase handler;
        private bool ignoreEntities;
        /// <summary>
        /// ResolveEntity decodes entities when this equals 1, even with tree building off.
        /// </summary>
        private int entityMode;
        /// <summary>
        /// Scanner state. Offset is the current state number in Scan, Start is how far buffer has
        /// been consumed, and Limit is the end of the last token. The boolean members hold the
        /// modes set through ApplyConfigProperty and the Set methods.
        /// </summary>
        private TextBuilder.ParseState state;

        /// <summary>
        /// Builds CharClassTable once. Bit 1 goes to space, tab, line feed, carriage return and
        /// form feed. The value 6 sets bits 2 and 4 on ':', '_', the ASCII letters and the listed
        /// Unicode ranges, so those can both start and continue a name. Bit 4 alone goes to '-',
        /// '.', the digits and the remaining listed ranges, which may continue a name but not start
        /// one.
        /// </summary>
        static MarkupReader()
        {
            attributePattern = new RegexHelper("(\\w*)=(\"|')?((?:(?<=')[^']*)|(?:(?<=\")[^\"]*)|[\\w]*)\\2?");
            CharClassTable = new byte[65536];
            CharClassTable[32] |= 1;
            CharClassTable[9] |= 1;
            CharClassTable[10] |= 1;
            CharClassTable[13] |= 1;
            CharClassTable[12] |= 1;
            CharClassTable[58] |= 6;
            CharClassTable[95] |= 6;
            for (int c = 65; c <= 90; c++) CharClassTable[c] |= 6;
            for (int c = 97; c <= 122; c++) CharClassTable[c] |= 6;
            for (int c = 192; c <= 214; c++) CharClassTable[c] |= 6;
            for (int c = 216; c <= 246; c++) CharClassTable[c] |= 6;
            for (int c = 248; c <= 767; c++) CharClassTable[c] |= 6;
            for (int c = 880; c <= 893; c++) CharClassTable[c] |= 6;
            for (int c = 895; c <= 8191; c++) CharClassTable[c] |= 6;
            for (int c = 8204; c <= 8205; c++) CharClassTable[c] |= 6;
            for (int c = 8304; c <= 8591; c++) CharClassTable[c] |= 6;
            for (int c = 11264; c <= 12271; c++) CharClassTable[c] |= 6;
            for (int c = 12289; c <= 55295; c++) CharClassTable[c] |= 6;
            for (int c = 63744; c <= 64975; c++) CharClassTable[c] |= 6;
            for (int c = 65008; c <= 65533; c++) CharClassTable[c] |= 6;
            CharClassTable[45] |= 4;
            CharClassTable[46] |= 4;
            CharClassTable[183] |= 4;
            for (int c = 48; c <= 57; c++) CharClassTable[c] |= 4;
            for (int c = 768; c <= 879; c++) CharClassTable[c] |= 4;
            for (int c = 8255; c <= 8256; c++) CharClassTable[c] |= 4;
        }

        /// <summary>
        /// Starts with caching on (state.IsDone), both unknown-prefix flags set (state.Depth 3 sets
        /// bits 1 and 2), line-feed flushing on (isOpen), pending-error checks after each append on
        /// (base.isCompleted), and the shared character table. Initialize then creates the lists
        /// and calls ResetState.
        /// </summary>
        public MarkupReader(object eventSink, object owner) : base(owner)
        {
            state = new TextBuilder.ParseState();
            // The shared table is used until SetLeadingDigits asks EnsureOwnCharTable for a
            // private copy.
            pendingBytes = CharClassTable;
            state.Offset = 0;
            state.Comparer = null;
            elementName = null;
            state.Label = null;
            buffer = null;
            state.IsQuoted = false;
            state.IsEscaped = false;
            state.IsDone = true;
            htmlComments = false;
            openTags = null;
            namespaceDecls = null;
            state.IsFirst = true;
            currentXPath = "";
            state.IsOpen = true;
            attributes = null;
            currentNode = null;
            parentNode = null;
            state.Depth = 3;
            isOpen = true;
            inScript = false;
            isClosed = false;
            state.HasValue = false;
            cursor = 0;
            valueBuilder = new TextBuilder2();
            hasEntityValue = false;
            handler = null;
            base.isCompleted = true;
            state.IsActive = false;
            ignoreEntities = false;
            state.IsValid = true;
            isRunning = false;
            isEchoEnabled = false;
            entityMode = 0;
            state.Message = "";
            state.Frames = new Stack<NodeContext>();
            // Any other sink type is ignored, which leaves handler null.
            if (eventSink is ReaderEventsBase) handler = (ReaderEventsBase)eventSink;
            Initialize();
        }

        /// <summary>
        /// Drops the lists, scopes, tree and buffer before the base release; afterwards these
        /// fields are null.
        /// </summary>
        public override void ReleaseResources(bool disposing)
        {
            openTags = null;
            state.Source = null;
            attributes = null;
            namespaceDecls = null;
            state.Comparer = null;
            currentNode = null;
            parentNode = null;
            buffer = null;
            base.ReleaseResources(disposing);
        }

        /// <summary>
        /// Handles one named setting. In each branch the current value comes back as text when
        /// req.R() is true; otherwise the setting is changed from req.k(), and "" is returned at
        /// the end. Name-to-field pairs: CacheContent is state.IsDone, ResolveXPathOnSet is
        /// state.IsOpen, PreserveWhitespace is isClosed, ErrorOnEmptyAttr is state.HasValue, and
        /// CheckPendingException is base.isCompleted. Unmatched names go to the base class.
        /// </summary>
        protected internal override string ApplyConfigProperty(ParameterSet req)
        {
            if (req.l("IgnoreBadAttributePrefixes")) { if (req.R()) return "" + GetAttributePrefixFlag(); SetAttributePrefixFlag(req.k()); }
            else if (req.l("IgnoreBadElementPrefixes")) { if (req.R()) return "" + GetElementPrefixFlag(); SetElementPrefixFlag(req.k()); }
            else if (req.l("CacheContent")) { if (req.R()) return "" + ThrowPendingErrors(); SetCacheContent(req.k()); }
            else if (req.l("HTMLComments")) { if (req.R()) return "" + htmlComments; htmlComments = req.k(); }
            else if (req.l("ResolveXPathOnSet")) { if (req.R()) return "" + state.IsOpen; state.IsOpen = req.k(); }
            else if (req.l("CustomNamespace")) { if (req.R()) return ""; AddNamespace(req.l()); }
            else if (req.l("PreserveWhitespace")) { if (req.R()) return "" + isClosed; isClosed = req.k(); }
            else if (req.l("ErrorOnEmptyAttr")) { if (req.R()) return "" + state.HasValue; state.HasValue = req.k(); }
            else
            {
                // HasXPath only answers when req.R() is false. When req.R() is true, no later test
                // matches the name, so the request reaches the base class.
                if (req.l("HasXPath") && !req.R()) { return "" + HasNodeNamed(req.l()); }
                if (req.l("CheckPendingException")) { if (req.R()) return "" + base.isCompleted; base.isCompleted = req.k(); }
                else if (req.l("AllowLeadingDigit")) { if (req.R()) return "" + AllowsLeadingDigit(); SetLeadingDigits(req.k()); }
                else
                {
                    // XContents and RawText are read-only, so a set request reaches the base
                    // class. XContents needs a selected node and caching on; RawText returns
                    // buffer from state.Start to state.Limit.
                    if (req.l("XContents") && req.R()) { return GetNodeValue(); }
                    if (req.l("RawText") && req.R()) { return TakeCapturedText(); }
                    return base.ApplyConfigProperty(req);
                }
            }
            return "";
        }

        public void AddNamespace(string str) //set the namespace mapping
        {
            // Splits the text at the first colon, so "p:urn:x" maps p to "urn:x"; text without a
            // colon is ignored.
            int i = str.IndexOf(":"); if (i <= -1) return;
            string prefix = str.Substring(0, i);
            string formcontent = str.Substring(i + 1, str.Length - i - 1);
            XmlNamespace ns = new XmlNamespace(formcontent, prefix);
            if (state.IsFirst) namespaceDecls.Add(ns);
            // While elements are open, the mapping is not added to a scope. Instead, every open
            // frame with this prefix whose BasePath is still empty gets the URI, and
            // ResolveElementName reuses that frame at the end tag. With no open frames, the
            // mapping goes into the current scope.
            if (state.Frames.Count > 0)
            {
                foreach (NodeContext block in state.Frames)
                {
                    if (block.Prefix == prefix && block.BasePath == "")
                        block.BasePath = formcontent;
                }
            }
            else state.Source.AddEntry(ns);
        }
        /// <summary>
        /// Bit 1 of state.Depth. When set, an unknown attribute prefix calls OnError with 203 and
        /// resolves to "" instead of throwing.
        /// </summary>
        public void SetAttributePrefixFlag(bool skip) { state.Depth = (skip) ? (state.Depth | 0x01) : (state.Depth & (~0x01)); }
        public bool GetAttributePrefixFlag() { return ((state.Depth & 1) != 0); }

        /// <summary>
        /// Bit 2 of state.Depth: the same switch for element prefixes, with code 202.
        /// </summary>
        public void SetElementPrefixFlag(bool skip) { state.Depth = (skip) ? (state.Depth | 0x02) : (state.Depth & (~0x02)); }
        public bool GetElementPrefixFlag() { return ((state.Depth & 2) != 0); }

        /// <summary>
        /// Raw markup of the last token: buffer from state.Start to state.Limit.
        /// </summary>
        public string TakeCapturedText() { return (this.buffer.ToString(state.Start, state.Limit - state.Start)); }
        public string GetMarkedText() { return (this.buffer.ToString(textStart, textEnd - textStart)); }
        /// <summary>
        /// Slice position..state.Remaining: the current name or declaration body.
        /// </summary>
        public string GetNameText() { return (this.buffer.ToString(position, state.Remaining - position)); }
        /// <summary>
        /// Value of the attribute being completed. It is the plain slice position..state.Remaining,
        /// or, after an entity, valueBuilder plus that final slice. For a="x&amp;amp;y" with
        /// decoding on, valueBuilder holds "x&amp;" when the closing quote arrives and the slice
        /// adds "y"; without decoding the result is "x&amp;amp;y". An empty or reversed slice gives
        /// "".
        /// </summary>
        public string GetTextValue()
        {
            string str;
            if (hasEntityValue)
            {
                if (position < state.Remaining) valueBuilder.Append(this.buffer.ToString(position, state.Remaining - position));
                str = valueBuilder.ToText();
            }
            else str = (state.Remaining <= position) ? "" : this.buffer.ToString(position, state.Remaining - position);
            return str;
        }
        public string SliceBuffer(int start, int end) { return this.buffer.ToString(start, end - start); }

        /// <summary>
        /// Called once from the constructor. ResetState clears these lists and scopes, so they must
        /// exist first.
        /// </summary>
        private void Initialize()
        {
            openTags = new BracketList();
            state.Source = new NamespaceScopes();
            attributes = new BracketList();
            namespaceDecls = new BracketList();
            ResetState();
        }

        /// <summary>
        /// Returns all indices to zero and empties the lists and scopes for a new document, with a
        /// fresh buffer and comparer and "utf-8" as the encoding name. Mode flags set through
        /// ApplyConfigProperty are left as they are.
        /// </summary>
        private void ResetState()
        {
            state.Offset = 0;
            inScript = false;
            elementName = "";
            state.Label = "";
            cursor = 0;
            state.Capacity = 0;
            state.Start = 0;
            state.Limit = 0;
            textStart = 0;
            textEnd = 0;
            position = 0;
            state.Remaining = 0;
            entityStart = 0;
            length = 0;
            openTags.Clear();
            state.Source.ClearAll();
            currentNode = null;
            parentNode = null;
            attributes.Clear();
            namespaceDecls.Clear();
            state.Comparer = new OrdinalComparer();
            this.buffer = new StringBuilder();
            SetEncodingName("utf-8");
        }

        /// <summary>
        /// Linear search for the first attribute with this name in attributes, which is the
        /// selected node's list after TryMatchNode. A missing name throws 107 when ErrorOnEmptyAttr
        /// (state.HasValue) is on, and otherwise yields "".
        /// </summary>
        internal string GetAttributeValue(string name)
        {
            for (int i = 0; i < attributes.GetCount(); i++)
            {
                QueryParameter attr = (QueryParameter)attributes.ElementAt(i);
                if (attr.GetName() == name)
                {
                    return attr.GetValue();
                }
            }
            if (state.HasValue)
            {
                throw new HttpOpsException(107, "Attribute does not exist.");
            }
            else
                return "";
        }
        public string GetAttribute(string name)
        {
            return GetAttributeValue(name);
        }

        public void AppendLiteral(string text)
        {
            AppendText(text);
        }

        public void Flush() { ResetContent(); }
        public bool ContainsNode(string xpath) { return HasNodeNamed(xpath); }

        /// <summary>
        /// CacheContent: while state.IsDone is true, AppendText appends without trimming, so the
        /// whole document stays in buffer for GetNodeValue and GetNodeInnerText. ThrowPendingErrors
        /// here only reads this flag.
        /// </summary>
        public void SetCacheContent(bool v) { state.IsDone = v; }
        public bool ThrowPendingErrors() { return state.IsDone; }

        /// <summary>
        /// Uses the selected node's list once TryMatchNode has picked one; otherwise uses the
        /// current attributes list.
        /// </summary>
        public BracketList GetCurrentList()
        {
            return ((parentNode != null) ? parentNode.namespaces : attributes);
        }
        internal void AddAttribute(string name, string ns, string prefix, string value)
        {
            attributes.Add(new QueryParameter(name, ns, prefix, value));
        }
        /// <summary>
        /// Returns the selected node's children, or a new empty list when nothing is selected.
        /// </summary>
        public BracketList CreateChildList()
        {
            return ((parentNode != null) ? parentNode.GetChildren() : new BracketList());
        }
        /// <summary>
        /// Returns whatever list namespaceDecls currently holds, which is the selected node's list
        /// after TryMatchNode.
        /// </summary>
        public BracketList IsWindowsPlatform()
        {
            return namespaceDecls;
        }
        public bool AllowsLeadingDigit()
        {
            return state.IsActive;
        }
        /// <summary>
        /// Enabling adds bit 2 to '0'..'9' in a private copy of the table, so tag names may then
        /// start with a digit; the shared static table is not changed.
        /// </summary>
        public void SetLeadingDigits(bool val)
        {
            if (val)
            {
                EnsureOwnCharTable();
                for (int i = 48; i < 58; i++) pendingBytes[i] |= 2;
            }

            state.IsActive = val;
        }

        /// <summary>
        /// isOpen makes Scan report text at every line feed, using FlushText mode 3.
        /// </summary>
        public void SetPreserveNewlines(bool val)
        {
            isOpen = val;
        }

        /// <summary>
        /// Turning this on also turns on state.IsQuoted and caching. Turning it off turns caching
        /// off and leaves state.IsQuoted as it was.
        /// </summary>
        public void SetRawTextMode(bool enabled)
        {
            state.IsEscaped = enabled;
            if (enabled) { state.IsQuoted = true; state.IsDone = true; }
            else { state.IsDone = false; }
        }
        /// <summary>
        /// state.IsQuoted drives prefix resolution, namespace scopes and tag balance checks in
        /// BeginElement, StartElement and EndElement, and the 204 errors in Scan states 6 and 18.
        /// </summary>
        public void SetStrictMode(bool v) { state.IsQuoted = v; }
        /// <summary>
        /// Feeds one chunk. Clearing state.Token drops FindNode's cached result; the text is
        /// appended directly, or through AppendToBuffer when caching is off; then Scan runs over
        /// exactly the new characters.
        /// </summary>
        public void AppendText(string XContent)
        {
            state.Token = "";
            if (state.IsDone) buffer.Append(XContent);
            else AppendToBuffer(XContent);
            int PacketLength = XContent.Length;
            Advance(cursor + PacketLength);
        }

        /// <summary>
        /// Same as AppendText for part of an array. A null array or negative offset is ignored, and
        /// count is cut to what the array holds: offset 8 and count 5 on a 10-element array appends
        /// 2 characters.
        /// </summary>
        public void AppendChars(char[] array, int offset, int count)
        {
            if (array == null || offset < 0) return;
            state.Token = "";
            if (offset + count > array.Length) count = array.Length - offset;
            if (state.IsDone) buffer.Append(new string(array, offset, count));
            else AppendToBuffer(new string(array, offset, count));
            state.Token = "";
            Advance(cursor + count);
        }

        public void ResetContent()
        {
            // If no text is marked and Scan sits in state 0, 8 or 14, everything from textStart to
            // cursor becomes pending text. So input "<a>hi" with no closing tag still reports "hi"
            // on flush. Afterwards the indices, lists, selection path, FindNode cache and recorded
            // exception are cleared.
            if (!(textStart < textEnd || (state.Offset != 8 && state.Offset != 0 && state.Offset != 14))) textEnd = cursor;
            FlushText(0);
            ResetState();
            currentXPath = "";
            state.Token = "";
            state.Owner = null; RecordException(null);
        }

        /// <summary>
        /// Both need a selected node and caching on. One reads buffer over the node's Depth2..all
        /// range, the other over Position..Level.
        /// </summary>
        public string GetNodeInnerText() { return (parentNode != null && state.IsDone) ? GetSubstring(parentNode.Depth2, parentNode.all) : ""; }
        public string GetNodeValue() { return (parentNode != null && state.IsDone) ? GetSubstring(parentNode.Position, parentNode.Level) : ""; }
        public string GetSubstring(int start, int end) { return this.buffer.ToString(start, end - start); }

        public string GetNodeName()
        {
            return (parentNode == null) ? "" : parentNode.GetLocalName();
        }

        public string GetNodeAttributes()
        {
            return (parentNode == null) ? "" : parentNode.GetNamespace();
        }

        /// <summary>
        /// Local name of the selected node's parent, or "" when there is no parent.
        /// </summary>
        public string GetNodeTag()
        {
            return (parentNode == null || (parentNode.GetParent() == null)) ? "" : parentNode.GetParent().GetLocalName();
        }

        public string GetNodeCapture()
        {
            return (parentNode == null) ? "" : parentNode.GetBaseUri();
        }

        public string GetNodeTypeName()
        {
            // Text gathered into the node during tree building: text runs, resolved entities and
            // CDATA content are appended to it.
            return (parentNode == null) ? "" : parentNode.text.ToString();
        }

        public string GetPendingText() { return currentXPath; }

        // returns true if the XPath is currently found in the DOM
        public bool HasNodeNamed(string str)
        {
            // Null, "" and "." paths, and a reader with no tree, answer false without searching.
            if (str == null || str == "" || str == ".") return false;
            if (currentNode == null) return false;
            return (FindNode(str) != null);
        }

        /// <summary>
        /// Resolves a slash-separated path. A leading '/' starts at currentNode; otherwise the
        /// search starts at the selected node, if there is one. Repeating the same absolute path
        /// returns the cached state.Owner, and appends and ResetContent clear state.Token, which
        /// ends that cache. The result, null when nothing matches, is stored in state.Owner.
        /// </summary>
        public TreeNode FindNode(string str)
        {
            TreeNode baseNode;
            if ((str == state.Token) && state.Token.StartsWith("/")) return state.Owner;
            state.Token = str;
            bool absolute = false;
            if (str.StartsWith("/")) { absolute = true; str = CertificateCodec.SubstringFrom(str, 1); }
            baseNode = (absolute || null == parentNode) ? currentNode : parentNode;
            StringTokenizer path = new StringTokenizer(str, "/");
            if (path.HasMoreTokens() && baseNode != null) baseNode = baseNode.SelectNode(path, absolute);
            return (state.Owner = baseNode);
        }

        /// <summary>
        /// Like TryMatchNode, but a failed match throws 207; null, "" and "." are ignored.
        /// </summary>
        public void ValidateXPath(string str)
        {
            if (str != null && str != "" && str != ".")
                if (!TryMatchNode(str)) throw new HttpOpsException(207, "Invalid XPath.");
        }

        /// <summary>
        /// Selects the matched node, so later attribute, namespace and node getters read from it.
        /// currentXPath gets the node's full path when ResolveXPathOnSet (state.IsOpen) is on, and
        /// otherwise the path as given. A non-empty path with no tree throws 210; no match returns
        /// false and keeps the previous selection.
        /// </summary>
        public bool TryMatchNode(string str)
        {
            if (str != null && str != "" && str != ".")
            {
                if (currentNode == null)
                    throw new HttpOpsException(210, "DOM tree unavailable (set BuildDOM to true and reparse).");

                TreeNode node = FindNode(str);
                if (node != null)
                {
                    parentNode = node;
                    attributes = parentNode.namespaces;
                    namespaceDecls = parentNode.attributes;
                    if (state.IsOpen) str = node.GetFullPath();
                    currentXPath = str;
                }
                return (node != null);
            }
            return false;
        }

        /// <summary>
        /// Reports resolved entity text as ordinary text, then marks everything up to textEnd as
        /// consumed so the entity is not reported again.
        /// </summary>
        private void EmitEntityText(string text)
        {
            if (text.Length < 1) return;
            NotifyText(text);
            if (state.IsEscaped && currentNode != null)
                currentNode.text = currentNode.text + text;
            state.Start = state.Limit; textStart = textEnd;
        }

        /// <summary>
        /// Reports the pending run textStart..textEnd. Mode 0 sends it as text and mode 1 through
        /// NotifyEntity. Mode 2 sends it as text with its trailing whitespace split off to
        /// NotifyEntity, unless PreserveWhitespace is on. Mode 3, used at line feeds, sends the
        /// text without trailing whitespace and leaves that whitespace pending. Text reports in
        /// modes 0, 2 and 3 also append to the current node's text during tree building.
        /// </summary>
        private void FlushText(int mode)
        {
            if (textStart >= textEnd)
            {
                // With nothing pending, textStart normally moves to cursor. In state 8 without
                // PreserveWhitespace it stays put: the character just read sits at cursor - 1 and
                // belongs to the coming text, so moving to cursor would drop it.
                if (isClosed || state.Offset != 8) textStart = cursor; return;
            }
            switch (mode)
            {
                case 0:
                    {
                        string text = GetMarkedText();
                        NotifyText(text);
                        if (state.IsEscaped && currentNode != null)
                            currentNode.text = currentNode.text + text;
                        break;
                    }
                case 1:
                    NotifyEntity(GetMarkedText());
                    break;
                case 2:
                    {
                        int end = textEnd;
                        // For "ab  " before '<', "ab" goes to NotifyText and "  " to NotifyEntity.
                        if (!isClosed) while (end > textStart && ((pendingBytes[buffer[end - 1]] & 1) != 0)) { end--; }
                        if (end > textStart)
                        {
                            string text = buffer.ToString(textStart, end - textStart);
                            NotifyText(text);
                            if (state.IsEscaped && currentNode != null)
                                currentNode.text = currentNode.text + text;
                        }
                        if (end < textEnd)
                        {
                            NotifyEntity(buffer.ToString(end, textEnd - end));
                        }
                        break;
                    }
                case 3:
                    {
                        int end = textEnd;
                        // For "ab \n", "ab" is reported and textStart stays on the space, so " \n"
                        // begins the next report.
                        while (end > textStart && ((pendingBytes[buffer[end - 1]] & 1) != 0)) { end--; }
                        if (end > textStart)
                        {
                            string text = buffer.ToString(textStart, end - textStart);
                            NotifyText(text);
                            state.Start = state.Limit;
                            if (state.IsEscaped && currentNode != null)
                                currentNode.text = currentNode.text + text;
                        }
                        textStart = end;
                        return;
                    }
            }
            // Modes 0 to 2 consume the whole run; mode 3 has already returned.
            state.Start = state.Limit;
            textStart = textEnd;
        }

        /// <summary>
        /// Decodes the name in source[start..end): the five predefined names, "#x" followed by hex
        /// digits, or "#" followed by decimal digits, each cast to a char. Anything else, including
        /// a number that fails to parse, appends nothing, and ResolveEntity treats that as an
        /// unknown entity.
        /// </summary>
        private void DecodeEntity(StringBuilder source, int start, int end, TextBuilder2 result)
        {
            int autoSize = end - start;
            if (autoSize == 2 && source[start] == 'l' && source[start + 1] == 't') { result.Append('<'); }
            else if (autoSize == 2 && source[start] == 'g' && source[start + 1] == 't') { result.Append('>'); }
            else if (autoSize == 3 && source[start] == 'a' && source[start + 1] == 'm' && source[start + 2] == 'p') { result.Append('&'); }
            else if (autoSize == 4 && source[start] == 'a' && source[start + 1] == 'p' && source[start + 2] == 'o' && source[start + 3] == 's') { result.Append('\''); }
            else if (autoSize == 4 && source[start] == 'q' && source[start + 1] == 'u' && source[start + 2] == 'o' && source[start + 3] == 't') { result.Append('\"'); }
            else if (autoSize > 0 && source[start] == '#')
            {
                try
                {
                    if (source[start + 1] == 'x')
                        result.Append((char)CertificateCodec.ParseHexLong(source.ToString(start + 2, end - (start + 2))));
                    else
                        result.Append((char)Int32.Parse(source.ToString(start + 1, end - (start + 1))));
                } catch (Exception) {}
            }
        }

        /// <summary>
        /// Builds the replacement for the entity whose name spans entityStart..length and ended at
        /// terminator. Decoding happens only in tree mode or with entityMode 1. Otherwise, or for
        /// unknown names, the entity is rebuilt as written: "&amp;nbsp;" stays "&amp;nbsp;", and
        /// "&amp;x" ended by a space becomes "&amp;x", with the space scanned again. Unless
        /// isRunning is set, the handler may then replace the value through NotifyProcess.
        /// </summary>
        private string ResolveEntity(char terminator)
        {
            TextBuilder2 result = new TextBuilder2(16);
            if (state.IsEscaped || entityMode == 1) DecodeEntity(buffer, entityStart, length, result);
            if (result.GetLength() == 0)
            {
                string name = SliceBuffer(entityStart, length);
                result.Append('&');
                result.Append(name);
                if (terminator == ';') result.Append(terminator);
            }
            if (!isRunning) { string name = SliceBuffer(entityStart, length); NotifyProcess(name, result); }
            return result.ToText();
        }

        /// <summary>
        /// elementName comes from state.Comparer.p over position..state.Remaining, and position
        /// moves past it for the attributes. In namespace mode, a new scope is opened and the name
        /// is recorded for the balance check in EndElement.
        /// </summary>
        private void BeginElement()
        {
            elementName = state.Comparer.p(buffer, position, state.Remaining);
            position = cursor;
            state.Label = "";
            if (state.IsQuoted) { state.Source.PushScope(); openTags.AddItem(elementName); }
        }

        private void ReadAttributeName()
        {
            // Same for an attribute name, which is stored in state.Label.
            state.Label = state.Comparer.p(buffer, position, state.Remaining);
            position = cursor;
        }

        private void CompleteAttribute()
        {
            // In namespace mode, an xmlns or xmlns:p attribute declares a namespace in the current
            // scope instead of becoming an attribute; plain xmlns uses the prefix "". Attributes
            // already collected for this tag whose GetVersionTag() equals the declared prefix are
            // passed the URI through SetDomain.
            if (state.IsQuoted && state.Label.StartsWith("xmlns")) //is namespace
            {
                string curprefix = "";
                int indexofspace = state.Label.IndexOf(":");
                if (indexofspace > 0)
                    curprefix = state.Label.Substring(indexofspace + 1);
                string attrval = GetNameText();
                XmlNamespace ns = new XmlNamespace(attrval, curprefix);
                if (state.IsFirst) namespaceDecls.Add(ns);
                state.Source.AddEntry(ns);
                for (int i = 0; i < attributes.GetCount(); i++)
                {
                    QueryParameter attr = (QueryParameter)attributes.GetItem(i);
                    if (attr != null)
                        if (curprefix == attr.GetVersionTag())
                            attr.SetDomain(attrval);
                }
                NotifyNamespace(curprefix, attrval);
            }
            else if (isEchoEnabled) NotifyDeclaration(state.Label, GetTextValue());
            else
            {
                // A prefix lookup error is caught here, so the attribute is still added, built
                // from NodeContext(state.Label).
                NodeContext context;
                try {
                    context = ParseAttributeName(state.Label);
                } catch (HttpOpsException) { context = new NodeContext(state.Label); }
                AddAttribute(context.Namespace, context.BasePath, context.Prefix, GetTextValue());
            }
            // Resets for the next attribute: position moves to cursor, and the entity flag clears
            // so valueBuilder is not reused.
            state.Label = "";
            position = cursor;
            hasEntityValue = false;
        }

        private void CloseEmptyElement()
        {
            // A self-closing tag is reported as a start with empty true, followed by an end, both
            // using elementName.
            StartElement(true); EndElement(true);
        }

        private void StartElement(bool empty)
        {
            // The length test skips the case-insensitive comparison for names that cannot be
            // SCRIPT.
            if (elementName.Length == 6 && CertificateCodec.EqualsIgnoreCase("SCRIPT", elementName))
                inScript = true;
            // In namespace mode, the name is resolved and a frame pushed; otherwise state.IsValid
            // decides whether the prefix is kept. In tree mode, a TreeNode is created under
            // currentNode, carrying this tag's attribute and namespace lists, the '<' index from
            // state.Capacity and the index after '>' from cursor. EndElement attaches it to its
            // parent later.
            if (state.IsEscaped || state.IsQuoted)
            {
                NodeContext context = (state.IsQuoted) ? ResolveElementName(elementName, true) : new NodeContext((state.IsValid) ? elementName : StripPrefix(elementName));
                NotifyStartElement(context.BasePath, context.Namespace, elementName, empty);
                if (state.IsEscaped)
                    currentNode = new TreeNode(currentNode, context, attributes, namespaceDecls, state.Capacity, cursor);
            }
            else NotifyStartElement("", (state.IsValid) ? elementName : StripPrefix(elementName), elementName, empty);
            state.Start = state.Limit;
            // The old list now stays with the new node, so the next tag gets a fresh one; in echo
            // mode, attribute values were sent to NotifyDeclaration instead of being collected.
            if (!isEchoEnabled)
                attributes = new BracketList();
        }

        /// <summary>
        /// Flushes the text before the end tag and reports the end. For a self-closing tag the name
        /// is elementName; otherwise it is position..state.Remaining, just after "&lt;/".
        /// </summary>
        private void EndElement(bool empty)
        {
            FlushText(0);
            string name = (empty) ? elementName : state.Comparer.p(buffer, position, state.Remaining);

            if (inScript && CertificateCodec.EqualsIgnoreCase(name, "SCRIPT")) inScript = false;
            if (state.IsEscaped || state.IsQuoted)
            {
                NodeContext context = (state.IsQuoted) ? ResolveElementName(name, false) : new NodeContext((state.IsValid) ? name : StripPrefix(name));
                NotifyEmptyElement(context.BasePath, context.Namespace, name, empty);
                // In tree mode, the node's all index becomes cursor and Level becomes the end
                // tag's '<' index (state.Capacity). For an empty element, Level equals Position so
                // that range is empty. The node is then attached to its parent, which becomes
                // currentNode.
                if (state.IsEscaped && currentNode != null)
                {
                    currentNode.all = cursor;
                    if (empty) currentNode.Level = currentNode.Position;
                    else currentNode.Level = state.Capacity;
                    // With PreserveWhitespace on and an empty label, content made only of
                    // whitespace is stored as the node's text.
                    if (isClosed && currentNode.GetLabel().Length == 0)
                    {
                        if (currentNode.Level > currentNode.Position)
                        {
                            bool onlyWhitespace = true;
                            for (int i = currentNode.Position; onlyWhitespace && i < currentNode.Level; i++)
                            {
                                if ((pendingBytes[buffer[i]] & 1) == 0) onlyWhitespace = false;
                            }
                            string content = GetSubstring(currentNode.Position, currentNode.Level);
                            if (onlyWhitespace) currentNode.SetText(content);
                        }
                    }
                    TreeNode parent = currentNode.GetParent() as TreeNode;
                    if (parent != null)
                    {
                        parent.AppendChild(currentNode);
                        currentNode = parent;
                    }
                }
                // Namespace mode requires the name to match the last open tag, else it throws
                // error 201. Each namespace of the closing scope is then reported through
                // NotifyClose before the scope is popped.
                if (state.IsQuoted)
                {
                    if (openTags.IsEmpty() || !object.Equals(name, openTags.PeekLast())) { throw new HttpOpsException(201, "Unbalanced element tag: " + name); }
                    openTags.RemoveAt(openTags.GetCount() - 1);
                    List<XmlNamespace> scope = state.Source.GetCurrentScope() as List<XmlNamespace>;
                    if (scope != null)
                    {
                        for (int i = 0; i < scope.Count; ++i)
                        {
                            NotifyClose(scope[i].GetUri());
                        }
                    }
                    state.Source.PopScope();
                }
            }
            else NotifyEmptyElement("", (state.IsValid) ? name : StripPrefix(name), name, empty);
            // The next text or name starts after the end tag.
            position = cursor; state.Start = state.Limit;
        }

        private void CompleteComment()
        {
            // The comment body, from after "<!--" to before the closing "--", goes to NotifyPI
            // after any pending text.
            FlushText(0); NotifyPI(GetNameText()); state.Start = state.Limit;
        }

        private void CompleteDeclaration()
        {
            // ct is the text between "<?" and "?>". After its first space, name=value pairs are
            // matched: encoding="utf-8" standalone=yes gives (encoding, utf-8) and (standalone,
            // yes), and the encoding value is kept in state.Message. In echo mode the pairs go to
            // NotifyDeclaration; otherwise they sit in attributes until NotifyXmlDecl has run, and
            // are then cleared.
            FlushText(0);
            string ct = (position < state.Remaining) ? SliceBuffer(position, state.Remaining) : "";
            int spaceat = ct.IndexOf(" ");
            if (spaceat > -1)
            {
                string paren = CertificateCodec.SubstringFrom(ct, spaceat + 1);
                MatchEnumerator matches = attributePattern.c(paren);
                if (matches.HasMatch())
                {
                    do
                    {
                        string pm1 = matches.GroupValue(1);
                        string pm2 = matches.GroupValue(3);
                        if (CertificateCodec.EqualsIgnoreCase(pm1, "encoding"))
                        {
                            state.Message = pm2;
                        }
                        if (isEchoEnabled) NotifyDeclaration(pm1, pm2);
                        else attributes.Add(new QueryParameter(pm1, "", "", pm2));
                    } while (matches.MoveNext());
                }
            }
            NotifyXmlDecl(ct);
            if (!isEchoEnabled) attributes.Clear();
            state.Start = state.Limit; position = cursor;
        }

        private void CompleteDocType()
        {
            // For "<!DOCTYPE html>", the reported text is "DOCTYPE html": the slice from after '!'
            // to before '>'.
            FlushText(0);
            NotifyDocument(GetNameText());
            state.Start = state.Limit;
        }

        private void CompleteCData()
        {
            // name is the keyword between "<![" and the second '[', and text is the section
            // content. CDATA content is also added to the node's text in tree mode. Afterwards,
            // new text and names start at cursor.
            string name = GetNameText();
            string text = "";
            if (textEnd > textStart) text = GetMarkedText();
            NotifyCData(ByteBuffer.DecodeOrTrim<string>(name, 904, 911), text);
            if (state.IsEscaped && name == "CDATA" && currentNode != null)
                currentNode.text = currentNode.text + text;
            state.Start = state.Limit;
            textStart = cursor; position = cursor;
        }

        /// <summary>
        /// Opening pushes the parsed name as a frame. Closing looks at the top frame: an empty
        /// stack throws 201. If the top frame's qualified name equals the end tag name, that frame
        /// is popped and reused, keeping any URI AddNamespace filled in later; otherwise the name
        /// is parsed again and the frame stays.
        /// </summary>
        private NodeContext ResolveElementName(string name, bool open)
        {
            NodeContext context;
            if (open)
            {
                context = ParseQualifiedName(name);
                state.Frames.Push(context);
            }
            else
            {
                try
                {
                    context = state.Frames.Peek();
                } catch (Exception) { throw new HttpOpsException(201, "Unbalanced element tag: " + name); }
                if (context.Uri != name)
                    context = ParseQualifiedName(name);
                else
                    state.Frames.Pop();
            }
            return context;
        }

        private NodeContext ParseQualifiedName(string name)
        {
            // Splits at the first colon when it is not the first character: "a:b" gives prefix "a"
            // and local name "b", while "b" and ":b" get prefix "". The prefix is looked up even
            // when it is "".
            int i = name.IndexOf(':');
            string localName, prefix;
            if (i > 0) { localName = CertificateCodec.SubstringFrom(name, i + 1); prefix = CertificateCodec.Substring(name, 0, i); }
            else { localName = name; prefix = ""; }

            string ns = this.LookupElementNamespace(prefix);

            return new NodeContext(prefix, localName, ns, name);
        }

        /// <summary>
        /// An unknown prefix throws 202 unless the element prefix flag is set; in that case OnError
        /// reports it and the namespace is "".
        /// </summary>
        private string LookupElementNamespace(string str) {
            object obj = state.Source.FindEntry(str);
            if (obj == null)
            {
                string message = "Unknown element prefix (can't find namespace).";
                if (!GetElementPrefixFlag()) {
                    throw new HttpOpsException(202, message);
                }
                OnError(202, message);
                return "";
            }
            return ((XmlNamespace)obj).GetUri();
        }

        /// <summary>
        /// Unprefixed attributes get no namespace. An unknown prefix throws 203 unless the
        /// attribute prefix flag is set; in that case OnError reports it and "" is used.
        /// </summary>
        private string LookupAttributeNamespace(string str) {
            if (str == null || str.Length == 0) return "";
            object obj = state.Source.FindEntry(str);
            if (obj == null)
            {
                string message = "Unknown attribute prefix (can't find namespace).";
                if (!GetAttributePrefixFlag()) {
                    throw new HttpOpsException(203, message);
                }
                OnError(203, message);
                return "";
            }
            return ((XmlNamespace)obj).GetUri();
        }

        /// <summary>
        /// Drops everything up to the first colon when at least one character precedes it: "a:b"
        /// gives "b".
        /// </summary>
        private string StripPrefix(string str)
        {
            int i = str.IndexOf(':');
            return (i > 0) ? CertificateCodec.SubstringFrom(str, i + 1) : str;
        }

        /// <summary>
        /// Used when caching is off. Before appending, the consumed prefix buffer[0..state.Start)
        /// is removed and every index is shifted down by that amount, clamped at zero. In text
        /// state 0 with pending text starting before state.Start, only the part before textStart is
        /// removed, so that text survives. Example: Start 10, cursor 15 and textStart 12 in another
        /// state give cursor 5 and textStart 2.
        /// </summary>
        private void AppendToBuffer(string text)
        {
            if (state.Offset == 0 && textStart < state.Start)
            {
                buffer.Remove(0, textStart);
                state.Start = textStart;
            }
            else if (state.Start > 0) { buffer.Remove(0, (state.Start < buffer.Length) ? state.Start : buffer.Length); }
            if (state.Start > 0)
            {
                position = (position < state.Start) ? 0 : position - state.Start;
                state.Remaining = (state.Remaining < state.Start) ? 0 : state.Remaining - state.Start;
                textStart = (textStart < state.Start) ? 0 : textStart - state.Start;
                textEnd = (textEnd < state.Start) ? 0 : textEnd - state.Start;
                state.Limit = (state.Limit < state.Start) ? 0 : state.Limit - state.Start;
                cursor = (cursor < state.Start) ? 0 : cursor - state.Start;
                entityStart = (entityStart < state.Start) ? 0 : entityStart - state.Start; length = (length < state.Start) ? 0 : length - state.Start;
                state.Start = 0;
            }
            buffer.Append(text);
        }

        /// <summary>
        /// The "xml" prefix maps to the fixed XML namespace URI without a lookup; every other
        /// prefix, including "", goes through LookupAttributeNamespace.
        /// </summary>
        private NodeContext ParseAttributeName(string str)
        {
            string localName = str;
            string ns = "";
            string prefix = "";
            int i = str.IndexOf(':');
            if (i > 0) {
                prefix = CertificateCodec.Substring(str, 0, i);
                if (prefix == "xml") ns = "http://www.w3.org/XML/1998/namespace";
                localName = CertificateCodec.SubstringFrom(str, i + 1);
            }
            if (prefix != "xml") ns = LookupAttributeNamespace(prefix);
            return new NodeContext(prefix, localName, ns, str);
        }

        /// <summary>
        /// After scanning, base.ThrowPendingErrors runs only when base.isCompleted
        /// (CheckPendingException) is set.
        /// </summary>
        private void Advance(int target)
        {
            Scan(target);
            if (base.isCompleted) base.ThrowPendingErrors();
        }

        /// <summary>
        /// Character state machine over buffer[cursor..target), with the state number in
        /// state.Offset. The states are: 0 text, 8 after a tag, 14 to 17 entities, 2 and 1 after
        /// '&lt;' and the tag name, 3 to 7 and 11 to 12 attributes, 13, 29 and 18 end tags, 21 for
        /// "&lt;?", 22 to 28 for the "&lt;!" forms, and 19, 20, 30 and 31 comments. Every loop
        /// checks cursor == target before reading on and returns with its state intact, so a token
        /// split across appends resumes in the next call. "cursor--" makes the current character be
        /// read again in the new state.
        /// </summary>
        private void Scan(int target)
        {
            while (cursor != target)
            {
                char ch = buffer[cursor];
                cursor++;
                switch (state.Offset)
                {
                    // Skips whitespace after '>'. Before a '<', the skipped run is always reported
                    // through NotifyEntity. Before other text it is reported the same way, unless
                    // PreserveWhitespace is on, in which case it stays part of that text.
                    case 8:
                        while ((pendingBytes[ch] & 1) != 0)
                        {
                            if (cursor == target) return;
                            ch = buffer[cursor++];
                        }
                        if (ch == '<' || !isClosed)
                        {
                            state.Limit = cursor - 1;
                            textEnd = cursor - 1;
                            position = cursor - 1;
                            FlushText(1);
                        }
                        state.Offset = 0;
                        // The character that ended the run is then handled as text.
                        goto case 0;
                    case 0:
                        while (true)
                        {
                            // textEnd stops before '&', so the text before the entity is reported
                            // when state 14 finishes it.
                            if (ch == '&' && !ignoreEntities)
                            {
                                textEnd = cursor - 1;
                                entityStart = cursor;
                                state.Offset = 14;
                                break;
                            }
                            // Text ends at '<'. position marks where the tag name starts, and
                            // FlushText(2) reports the text.
                            if (ch == '<')
                            {
                                state.Limit = cursor - 1;
                                textEnd = cursor - 1; position = cursor;
                                FlushText(2);
                                state.Offset = 2;
                                break;
                            }
                            // A line feed with isOpen reports the line so far through mode 3.
                            if (ch == '\n' && isOpen)
                            {
                                state.Limit = cursor;
                                textEnd = cursor;
                                FlushText(3);
                            }
                            if (cursor == target) return;
                            ch = buffer[cursor++];
                        }
                        break;
                    // Entity in text: name characters and '#' are read until any other character
                    // ends it. For "a&lt;b", "a" is reported, then "<" (or "&lt;" without
                    // decoding), and 'b' continues as text. A terminator other than ';' is read
                    // again in state 0.
                    case 14:
                        while (state.Offset == 14)
                        {
                            if ((pendingBytes[ch] & 4) == 0 && ch != '#')
                            {
                                state.Limit = cursor;
                                length = cursor - 1;
                                this.FlushText(0);
                                string entity = this.ResolveEntity(ch);
                                textEnd = (ch != ';') ? cursor - 1 : cursor;
                                EmitEntityText(entity);
                                state.Offset = 0;
                                if (ch != ';') { cursor--; }
                            }
                            else
                            {
                                if (cursor == target) return;
                                ch = buffer[cursor++];
                            }
                        }
                        break;
                    // Entity in an unquoted value; states 16 and 17 do the same for single and
                    // double quotes. The value part before '&' and the resolved entity go into
                    // valueBuilder, and position moves past ';' before returning to the value
                    // state.
                    case 15:
                        while (state.Offset == 15)
                        {
                            if ((pendingBytes[ch] & 4) == 0 && ch != '#')
                            {
                                state.Limit = cursor;
                                length = cursor - 1;
                                string entity = this.ResolveEntity(ch);
                                if (state.Remaining > position) valueBuilder.Append(SliceBuffer(position, state.Remaining));
                                valueBuilder.Append(entity);
                                state.Offset = 7;
                                if (ch != ';') { cursor--; break; }
                                position = cursor;
                            }
                            else
                            {
                                if (cursor == target) return;
                                ch = buffer[cursor++];
                            }
                        }
                        break;
                    case 16:
                        while (state.Offset == 16)
                        {
                            if ((pendingBytes[ch] & 4) == 0 && ch != '#')
                            {
                                state.Limit = cursor;
                                length = cursor - 1;
                                string entity = this.ResolveEntity(ch);
                                valueBuilder.Append(SliceBuffer(position, state.Remaining));
                                valueBuilder.Append(entity);
                                state.Offset = 11;
                                if (ch != ';') { cursor--; break; }
                                position = cursor;
                            }
                            else
                            {
                                if (cursor == target) return;
                                ch = buffer[cursor++];
                            }
                        }
                        break;
                    case 17:
                        while (state.Offset == 17)
                        {
                            if ((pendingBytes[ch] & 4) == 0 && ch != '#')
                            {
                                state.Limit = cursor;
                                length = cursor - 1;
                                string entity = this.ResolveEntity(ch);
                                valueBuilder.Append(SliceBuffer(position, state.Remaining));
                                valueBuilder.Append(entity);
                                state.Offset = 12;
                                if (ch != ';') { cursor--; break; }
                                position = cursor;
                            }
                            else
                            {
                                if (cursor == target) return;
                                ch = buffer[cursor++];
                            }
                        }
                        break;
                    // Body of "<?...?>", ended by "?>"; state.Remaining excludes the '?'.
                    case 21:
                        while (true)
                        {
                            if (ch == '>' && buffer[cursor - 2] == '?')
                            {
                                state.Limit = cursor;
                                state.Remaining = cursor - 2;
                                CompleteDeclaration();
                                state.Offset = 8;
                                break;
                            }
                            if (cursor == target) return;
                            ch = buffer[cursor++];
                        }
                        break;
                    // After "<!-", a second '-' starts a comment whose body begins at cursor;
                    // anything else goes to the declaration state 23.
                    case 19:
                        if (ch == '-')
                        {
                            position = cursor;
                            state.Offset = 20;
                            break;
                        }
                        state.Offset = 23;
                        break;
                    // Comment body; a '-' may begin the closing "--".
                    case 20:
                        while (true)
                        {
                            if (ch == '-')
                            {
                                state.Offset = 30;
                                break;
                            }
                            if (cursor == target) return;
                            ch = buffer[cursor++];
                        }
                        break;
                    // A second '-' ends the body, with state.Remaining excluding the "--". Any
                    // other character returns to the body, so a single '-' stays content.
                    case 30:
                        if (ch == '-')
                        {
                            state.Limit = cursor + 1;
                            state.Remaining = cursor - 2;
                            CompleteComment();
                            state.Offset = 31;
                            break;
                        }
                        state.Offset = 20;
                        break;
                    // After "--", only '>' is accepted; anything else throws 204. With
                    // HTMLComments on, another '-' re-enters state 19, and characters accepted by
                    // NameSequenceCodec.IsWhiteSpaceFlag are skipped.
                    case 31:
                        if (htmlComments)
                        {
                            if (ch == '-')
                            {
                                state.Offset = 19;
                                break;
                            }
                            if (NameSequenceCodec.IsWhiteSpaceFlag(ch, 216, 160))
                            {
                                break;
                            }
                        }
                        if (ch != '>')
                        {
                            throw new HttpOpsException(204, "Invalid XML: extra characters in comment declaration.");
                        }
                        // Text after the comment starts at cursor.
                        textStart = cursor;
                        state.Offset = 8;
                        break;
                    // After "<![", reads the keyword up to the next '['; state.Remaining marks its
                    // end and textStart the start of the content. Alternatively, "]>" ends the
                    // section early.
                    case 25:
                        while (true)
                        {
                            if (ch == '[')
                            {
                                state.Offset = 24;
                                textStart = cursor;
                                state.Remaining = cursor - 1;
                                break;
                            }
                            if (ch == '>' && buffer[cursor - 2] == ']')
                            {
                                state.Limit = cursor;
                                state.Remaining = cursor - 2;
                                CompleteCData();
                                state.Offset = 0;
                                break;
                            }
                            if (cursor == target) return;
                            ch = buffer[cursor++];
                        }
                        break;
                    // Section content up to "]]>"; textEnd stops before the two brackets.
                    case 24:
                        while (true)
                        {
                            if (ch == '>' && buffer[cursor - 2] == ']' && buffer[cursor - 3] == ']')
                            {
                                state.Limit = cursor;
                                textEnd = cursor - 3;
                                CompleteCData();
                                state.Offset = 0;
                                break;
                            }
                            if (cursor == target) return;
                            ch = buffer[cursor++];
                        }
                        break;
                    // First character after "<!": '[' starts a section, '-' a comment, and '>' an
                    // empty declaration that is skipped; anything else starts a declaration such
                    // as DOCTYPE.
                    case 22:
                        switch (ch)
                        {
                            case '[':
                                position = cursor;
                                state.Offset = 25;
                                break;
                            case '-':
                                state.Offset = 19;
                                break;
                            case '>':
                                textStart = cursor;
                                state.Offset = 8;
                                break;
                            default:
                                state.Offset = 23;
                                break;
                        }
                        break;
                    // Declaration body up to '>'. Quoted strings (states 26 and 27) and a
                    // bracketed part (state 28) are skipped, so a '>' inside them does not end it.
                    case 23:
                        while (state.Offset == 23)
                        {
                            switch (ch)
                            {
                                case '>':
                                    state.Limit = cursor;
                                    state.Remaining = cursor - 1;
                                    CompleteDocType();
                                    state.Offset = 8;
                                    break;
                                case '[':
                                    state.Offset = 28;
                                    break;
                                case '"':
                                    state.Offset = 27;
                                    break;
                                case '\'':
                                    state.Offset = 26;
                                    break;
                                default:
                                    if (cursor == target) return;
                                    ch = buffer[cursor++];
                                    break;
                            }
                        }
                        break;
                    // States 28, 26 and 27 return to state 23 on their closing character; the next
                    // character is then read in state 23.
                    case 28:
                        while (state.Offset == 28)
                        {
                            if (ch == ']') state.Offset = 23;
                            else
                            {
                                if (cursor == target) return;
                                ch = buffer[cursor++];
                            }
                        }
                        break;
                    case 26:
                        while (state.Offset == 26)
                        {
                            if (ch == '\'') state.Offset = 23;
                            else
                            {
                                if (cursor == target) return;
                                ch = buffer[cursor++];
                            }
                        }
                        break;
                    case 27:
                        while (state.Offset == 27)
                        {
                            if (ch == '"') state.Offset = 23;
                            else
                            {
                                if (cursor == target) return;
                                ch = buffer[cursor++];
                            }
                        }
                        break;
                    // First character after '<'; state.Capacity keeps the index of the '<'. A
                    // character that cannot start a name and is not '/', '?' or '!' means the '<'
                    // was literal. Text then restarts at the '<' and the character is read again
                    // as text, so "1 < 2" stays text.
                    case 2:
                        state.Capacity = cursor - 2;
                        if ((pendingBytes[ch] & 2) == 0 && ch != '/' && ch != '?' && ch != '!')
                        {
                            textStart = cursor - 2;
                            state.Offset = 0;
                            cursor--;
                            break;
                        }
                        state.Offset = 1;
                        goto case 1;
                    // Reads the tag name. '!' and '?' start the declaration forms after flushing
                    // text, and '/' right after '<' starts an end tag. While inScript, a start tag
                    // is sent back to text. Otherwise the element begins; a '>' right after the
                    // name completes the tag, and a '/' before that '>' makes it self-closing.
                    case 1:
                        while ((pendingBytes[ch] & 4) != 0)
                        {
                            if (cursor == target) return;
                            ch = buffer[cursor++];
                        }
                        state.Limit = cursor;
                        if (ch == '!')
                        {
                            position = cursor;
                            FlushText(0);
                            state.Offset = 22;
                            break;
                        }
                        if (ch == '?')
                        {
                            position = cursor;
                            FlushText(0);
                            state.Offset = 21;
                            break;
                        }
                        if (ch == '/' && buffer[cursor - 2] == '<')
                        {
                            state.Offset = 13;
                            position = cursor;
                            break;
                        }
                        if (inScript)
                        {
                            textStart--;
                            state.Offset = 0;
                            cursor--;
                            break;
                        }
                        state.Remaining = cursor - 1;
                        BeginElement();
                        if (ch == '>')
                        {
                            textStart = cursor;
                            if (buffer[cursor - 2] == '/')
                            {
                                CloseEmptyElement();
                            }
                            else
                                StartElement(false);
                            state.Offset = 8;
                        }
                        else
                            state.Offset = 3;
                        break;
                    // Between attributes, whitespace and '/' are skipped. '>' ends the tag,
                    // self-closing when the character before it is '/', so "<br/>" closes as empty
                    // here; any other character starts an attribute name.
                    case 3:
                        while ((pendingBytes[ch] & 1) != 0 || ch == '/')
                        {
                            textStart = cursor;
                            if (cursor == target) return;
                            ch = buffer[cursor++];
                        }
                        if (ch == '>')
                        {
                            state.Limit = cursor;
                            textStart = cursor;
                            if (buffer[cursor - 2] == '/')
                            {
                                CloseEmptyElement();
                            }
                            else
                                StartElement(false);
                            state.Offset = 8;
                        }
                        else
                        {
                            position = cursor - 1;
                            state.Offset = 4;
                        }
                        break;
                    // Attribute name up to whitespace, '=', '>' or '/'. After whitespace, state 5
                    // waits for a possible '='. A '>' or '/' completes the attribute with value
                    // "".
                    case 4:
                        while (true)
                        {
                            bool flag, flag2, flag3, flag4;
                            flag = (pendingBytes[ch] & 1) != 0;
                            flag2 = ch == '>';
                            flag3 = ch == '=';
                            flag4 = ch == '/';
                            if (flag || flag2 || flag3 || flag4)
                            {
                                state.Remaining = cursor - 1;
                                ReadAttributeName();
                                if (flag)
                                {
                                    state.Offset = 5;
                                    position = cursor;
                                }
                                else if (flag3)
                                {
                                    state.Offset = 6;
                                }
                                else
                                {
                                    state.Remaining = cursor - 1;
                                    CompleteAttribute();
                                    if (flag2)
                                    {
                                        textStart = cursor;
                                        if (buffer[cursor - 2] == '/')
                                        {
                                            CloseEmptyElement();
                                        }
                                        else
                                            StartElement(false);
                                        state.Offset = 8;
                                    }
                                    else
                                    {
                                        state.Offset = 5;
                                    }
                                }
                                break;
                            }
                            else
                            {
                                if (cursor == target) return;
                                ch = buffer[cursor++];
                            }
                        }
                        break;
                    // After a name and whitespace, '=' brings the value and '>' ends the tag. Any
                    // other character completes the previous attribute with no value and starts a
                    // new name there, so "<input a b=1>" yields a with "" and b with "1".
                    case 5:
                        while ((pendingBytes[ch] & 1) != 0)
                        {
                            if (cursor == target) return;
                            ch = buffer[cursor++];
                        }
                        position = cursor - 1;
                        switch (ch)
                        {
                            case '>':
                                state.Limit = cursor;
                                state.Remaining = cursor - 1;
                                CompleteAttribute();
                                if (buffer[cursor - 2] == '/')
                                {
                                    CloseEmptyElement();
                                }
                                else
                                    StartElement(false);
                                state.Offset = 8;
                                break;
                            case '=':
                                state.Offset = 6;
                                break;
                            default:
                                state.Remaining = cursor - 1;
                                CompleteAttribute();
                                position = cursor - 1;
                                state.Offset = 4;
                                break;
                        }
                        break;
                    // After '=', whitespace is skipped. A quote opens a quoted value that starts
                    // after it, and '&' opens an entity at the start of an unquoted value. '>'
                    // ends the tag with an empty value (error 204 in namespace mode), and any
                    // other character starts an unquoted value.
                    case 6:
                        while ((pendingBytes[ch] & 1) != 0)
                        {
                            if (cursor == target) return;
                            ch = buffer[cursor++];
                        }
                        switch (ch)
                        {
                            case '>':
                                if (state.IsQuoted) throw new HttpOpsException(204, "Invalid XML markup.");
                                state.Limit = cursor;
                                state.Remaining = cursor - 1;
                                CompleteAttribute();
                                if (buffer[cursor - 2] == '/')
                                {
                                    CloseEmptyElement();
                                }
                                else
                                    StartElement(false);
                                state.Offset = 8;
                                break;
                            case '\'':
                                state.Offset = 11;
                                position = cursor;
                                break;
                            case '"':
                                state.Offset = 12;
                                position = cursor;
                                break;
                            case '&':
                                state.Offset = 15;
                                entityStart = cursor;
                                hasEntityValue = true;
                                valueBuilder.TruncateTo(0);
                                break;
                            default:
                                position = cursor - 1;
                                state.Offset = 7;
                                break;
                        }
                        break;
                    // Unquoted value up to whitespace or '>'. In "a=b/>", the '/' before '>' is
                    // left out of the value and the tag becomes self-closing; whitespace returns
                    // to state 3.
                    case 7:
                        while (true)
                        {
                            bool flag = ch == '>';
                            if (ch == '&')
                            {
                                if (!hasEntityValue)
                                {
                                    hasEntityValue = true;
                                    valueBuilder.TruncateTo(0);
                                }
                                state.Remaining = cursor - 1;
                                state.Offset = 15;
                                entityStart = cursor;
                                break;
                            }
                            if ((pendingBytes[ch] & 1) != 0 || flag)
                            {
                                state.Remaining = cursor - 1;
                                bool flag2 = buffer[cursor - 2] == '/';
                                if (flag && flag2)
                                {
                                    state.Remaining = cursor - 2;
                                }
                                state.Limit = cursor;
                                CompleteAttribute();
                                if (flag)
                                {
                                    textStart = cursor;
                                    if (flag2)
                                    {
                                        CloseEmptyElement();
                                    }
                                    else
                                        StartElement(false);
                                    state.Offset = 8;
                                }
                                else
                                {
                                    state.Offset = 3;
                                }
                                break;
                            }
                            else
                            {
                                if (cursor == target) return;
                                ch = buffer[cursor++];
                            }
                        }
                        break;
                    // Single-quoted value; state 12 handles double quotes. Entities divert to
                    // states 16 and 17, and the closing quote completes the attribute with the
                    // text between the quotes.
                    case 11:
                        while (true)
                        {
                            if (ch == '&' && !ignoreEntities)
                            {
                                if (!hasEntityValue)
                                {
                                    hasEntityValue = true;
                                    valueBuilder.TruncateTo(0);
                                }
                                state.Remaining = cursor - 1;
                                entityStart = cursor;
                                state.Offset = 16;
                                break;
                            }
                            if (ch == '\'')
                            {
                                state.Remaining = cursor - 1;
                                CompleteAttribute();
                                state.Offset = 3;
                                break;
                            }
                            if (cursor == target) return;
                            ch = buffer[cursor++];
                        }
                        break;
                    case 12:
                        while (true)
                        {
                            if (ch == '&' && !ignoreEntities)
                            {
                                if (!hasEntityValue)
                                {
                                    hasEntityValue = true;
                                    valueBuilder.TruncateTo(0);
                                }
                                state.Remaining = cursor - 1;
                                entityStart = cursor;
                                state.Offset = 17;
                                break;
                            }
                            if (ch == '\"')
                            {
                                state.Remaining = cursor - 1;
                                CompleteAttribute();
                                state.Offset = 3;
                                break;
                            }
                            if (cursor == target) return;
                            ch = buffer[cursor++];
                        }
                        break;
                    // End tag name after "</". If the character after "</" cannot start a name,
                    // the markup is sent back to text. Otherwise the name characters are read, and
                    // state.Remaining marks the end of the name.
                    case 13:
                        if (buffer[cursor - 2] == '/' && (pendingBytes[ch] & 2) == 0)
                        {
                            textStart--;
                            state.Offset = 0;
                            cursor--;
                            break;
                        }
                        while ((pendingBytes[ch] & 4) != 0)
                        {
                            if (cursor == target) return;
                            ch = buffer[cursor++];
                        }
                        state.Offset = 29;
                        state.Remaining = cursor - 1;
                        goto case 29;
                    // Whitespace after the end tag name is skipped. The first other character
                    // closes the element, and anything but '>' leads to state 18, which skips
                    // ahead to '>'.
                    case 29:
                        if ((pendingBytes[ch] & 1) == 0)
                        {
                            state.Limit = cursor;
                            this.EndElement(false);
                            state.Offset = (ch != '>') ? 18 : 8;
                        }
                        break;
                    // Characters between an end tag name and '>' throw 204 in namespace mode;
                    // otherwise they are ignored until '>'.
                    case 18:
                        if (state.IsQuoted) throw new HttpOpsException(204, "Invalid XML markup.");
                        if (ch == '>') state.Offset = 0;
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// The first change to the character classes copies the shared table, so other readers keep
        /// the default classes.
        /// </summary>
        private void EnsureOwnCharTable()
        {
            if (pendingBytes == CharClassTable) { pendingBytes = new byte[CharClassTable.Length]; Buffer.BlockCopy(CharClassTable, 0, pendingBytes, 0, CharClassTable.Length); }
        }

        /// <summary>
        /// Each Notify method forwards to handler only when one was given.
        /// </summary>
        public void NotifyText(string text) { if (handler != null) handler.HO(text); }
        public void NotifyNamespace(string prefix, string uri) { if (handler != null) handler.E(prefix, uri); }
        public void NotifyClose(string uri) { if (handler != null) handler.Hn(uri); }
        public void NotifyEntity(string text) { if (handler != null) handler.HQ(text); }
        /// <summary>
        /// The handler receives the resolved entity in a one-element array and may replace it;
        /// whatever it leaves in values[0] becomes the builder's content.
        /// </summary>
        public void NotifyProcess(string str, TextBuilder2 value) { string[] values; if (handler != null) { values = new string[1] { value.ToText() }; handler.D(str, values); value.TruncateTo(0); value.Append(values[0]); } }
        public void NotifyStartElement(string ns, string localName, string qualifiedName, bool empty) { if (handler != null) handler.s(ns, localName, qualifiedName, empty); }
        public void NotifyEmptyElement(string ns, string localName, string qualifiedName, bool empty) { if (handler != null) handler.I(ns, localName, qualifiedName, empty); }
        public void NotifyDeclaration(string name, string value) { if (handler != null) { } }
        public void NotifyXmlDecl(string str) { if (handler != null) handler.HY(str); }
        public void NotifyPI(string str) { if (handler != null) handler.HU(str); }
        public void NotifyCData(string str, string text) { if (handler != null) handler.K(str, text); }
        public void NotifyDocument(string str) { if (handler != null) handler.HC(str); }
        /// <summary>
        /// Errors raised through OnError, such as the unknown-prefix codes 202 and 203, reach the
        /// handler as a code and a message.
        /// </summary>
        public override void OnError(int code, string message) { if (handler != null) handler.V(code, message); }
    }
}
