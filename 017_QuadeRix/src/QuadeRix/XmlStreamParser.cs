/*
 * Turns XML or loosely formed HTML into events one character at a time. Every input path
 * (FeedText, Feed, ParseStream, ParseString) ends in AppendChar, which records the character in
 * the optional capture buffers, advances the position and line count, and hands it to the
 * ProcessChar state machine. The machine keeps its state number in scan.Offset and collects text,
 * names and values in the scan builders. At each boundary it calls a handler that forwards to the
 * IFolderWriter reader. With the tree switch on, OpenElement and CloseElement nest XPathNode
 * objects, so that after parsing TrySelectPath can make one node current for the getters;
 * namespace declarations live in a stack of scopes opened by each start tag and closed by each end
 * tag, with resolved names cached in prefixTable.
 */
using System;
using System.Collections;
namespace QuadeRix
{
    internal sealed class XmlStreamParser : ProviderBase
    {
        /// <summary>
        /// Number of characters ParseString reads per chunk; ParseStream uses its own
        /// 4096-character buffer instead.
        /// </summary>
        public const int ChunkSize = 10000;

        /// <summary>
        /// Error codes passed to ProtocolException; each throw site below shows which condition
        /// uses which code, for example 210 for a missing tree and 206 for elements left open.
        /// </summary>
        public const int ERR_PROPS_XPATH_INVALID = 201;

        public const int ERR_PROPS_XPATH_NODE_NOT_FOUND = 202;

        public const int ERR_PROPS_INDEX_OFFRANGE = 203;

        public const int ERR_PROPS_PARSESTATE_INVALID = 204;

        public const int ERR_PROPS_DOM_UNAVAILABLE = 205;

        public const int ERR_PROPS_UNBALANCED_ELEMENT = 206;

        public const int ERR_PROPS_INVALID_XPATH = 207;

        public const int ERR_PROPS_ATTRIB_MISSING = 208;

        public const int ERR_PROPS_PARSE_ERROR = 209;

        public const int ERR_PROPS_NAMESPACE_NOT_FOUND = 210;

        public const int ERR_PROPS_PARMS_INVALID = 107;

        public const int ERR_NEG1_NODE_NOT_FOUND = 10201;

        /// <summary>
        /// Named state numbers; ProcessChar switches on the numeric values of scan.Offset directly,
        /// so read each case there to see what a state does.
        /// </summary>
        private const int ESTATE_INITIAL = 0;

        private const int ESTATE_PROBEMARKUP = 1;

        private const int ESTATE_COMMENT = 2;

        private const int ESTATE_WASZERO = 3;

        private const int ESTATE_INTEXT = 0;

        private const int ESTATE_ENTITYREF = 1;

        private const int ESTATE_ENTITYHEX = 2;

        private const int ESTATE_ENTITYDEC = 3;

        private const int ESTATE_AFTERLT = 4;

        private const int ESTATE_ELEMENT = 5;

        private const int ESTATE_ATTRNAME = 6;

        private const int ESTATE_AFTERATTR = 7;

        private const int ESTATE_ATTRVALW = 8;

        private const int ESTATE_ATTRVALD = 9;

        private const int ESTATE_CLOSING = 10;

        private const int ESTATE_DEL = 11;

        private const int ESTATE_CDATA = 12;

        private const int ESTATE_CDATACHECK2 = 13;

        private const int ESTATE_XMLDECL1 = 29;

        private const int ESTATE_CDATACHECK1 = 14;

        private const int ESTATE_DOCTYPE = 15;

        private const int ESTATE_POSSIBLEEND = 16;

        private const int ESTATE_ENDSTRING = 17;

        private const int ESTATE_DOCTYPE2 = 18;

        private const int ESTATE_CDATAEND1 = 19;

        private const int ESTATE_COMMENTEND = 30;

        private const int ESTATE_COMMENTEND1 = 31;

        private const int ESTATE_COMMENTSTART2 = 21;

        private const int ESTATE_WEIRDCOMMENT1 = 22;

        private const int ESTATE_WEIRDCOMMENTEND = 24;

        private const int ESTATE_COMMENTSTART1 = 20;

        private const int ESTATE_DOCTYPEEND = 25;

        private const int ESTATE_DOCTYPE3 = 23;

        private const int ESTATE_DOCTYPE4 = 26;

        private const int ESTATE_DOCTYPE5 = 27;

        private const int ESTATE_DOCTYPE6 = 28;

        private const int QUOTE_NONE = 1;

        private const int QUOTE_DOUBLE = 2;

        /// <summary>
        /// The two characters processed before the current one, used to spot endings such as
        /// '/&gt;', '?&gt;', '&lt;/' and ']]&gt;'. ResetState sets both to spaces so none of these
        /// can match across a reset.
        /// </summary>
        private char prevc = '\0';
        private char prevprevc = '\0';

        /// <summary>
        /// Holds the name of the entity reference being read after '&amp;' (states 14 to 17);
        /// EndEntityReference empties it once the reference is resolved.
        /// </summary>
        private TextBuilder sb = null;

        /// <summary>
        /// When non-null (CacheContent), receives every character fed. GetOuterText, GetInnerText
        /// and GetCapturedRange index it with character positions, which line up only because
        /// ResetState zeroes position and empties this buffer together.
        /// </summary>
        protected internal TextBuilder captureBuffer = null;

        /// <summary>
        /// Enables the HTML comment rules in state 31: after '--' another '-' restarts comment
        /// reading, and characters SignerInfoParser.IsDelimiter accepts are skipped instead of
        /// raising an error.
        /// </summary>
        private bool htmlComments = false;

        /// <summary>
        /// Names of open start tags, pushed by StartElementTag and checked and removed by
        /// CloseElement only while validating; EndParse reports anything still here as unbalanced.
        /// </summary>
        protected internal UntypedList openElements = null;

        /// <summary>
        /// One entry per open start tag, pushed as null by PushNamespaceScope and turned into a
        /// list by AddNamespace when the tag declares a namespace; FindNamespace searches it from
        /// the innermost scope outward.
        /// </summary>
        protected internal UntypedList namespaceStack = null;

        /// <summary>
        /// Every namespace declaration seen while the collection flag (scan.IsUnique) is on;
        /// TrySelectPath replaces it with the selected node's Attributes list.
        /// </summary>
        protected internal UntypedList namespaceList = null;

        /// <summary>
        /// Cache of NodeData built for element and attribute names, keyed by the raw name and, when
        /// a namespace resolved, also by the raw name plus ':' plus the resolved value (see
        /// AddPrefix).
        /// </summary>
        protected internal ObjectTable prefixTable = null;

        /// <summary>
        /// The path last selected by TrySelectPath, or the node's own GetPath result when
        /// fixUpXPath is on.
        /// </summary>
        private string xpathExpression = "";

        private bool fixUpXPath = true;

        /// <summary>
        /// Attributes of the start tag being read; OpenElement hands this list to the new XPathNode
        /// and starts a fresh one, and TrySelectPath replaces it with the selected node's
        /// Namespaces list.
        /// </summary>
        protected internal UntypedList attributeList = null;

        /// <summary>
        /// While parsing with the tree on, the innermost open node: OpenElement makes each new node
        /// a child of it, and CloseElement attaches the node to its parent and steps back up, so
        /// after a balanced parse it holds the outermost element.
        /// </summary>
        protected internal XPathNode documentRoot = null;

        /// <summary>
        /// Node chosen by TrySelectPath; the getters below read from it and return empty values
        /// while it is null.
        /// </summary>
        protected internal XPathNode currentElement = null;

        /// <summary>
        /// Namespace used for unprefixed names; ResetState sets it to the shared resultCodeHolder
        /// and CloseElement looks it up again from the scopes still open.
        /// </summary>
        private NodeAttribute defaultNamespace = null;

        /// <summary>
        /// Extra characters IsNameChar accepts beyond the built-in XML name ranges;
        /// AddExtraNameChars only appends, and nothing in this class removes them.
        /// </summary>
        private string extraNameChars = "";

        /// <summary>
        /// When true, each newline in text triggers FlushText(3), so text reaches the reader line
        /// by line instead of all at once before the next tag.
        /// </summary>
        private bool flushOnNewLine = true;

        /// <summary>
        /// Set when a SCRIPT start tag opens (case-insensitive) and cleared by its end tag; while
        /// set, ProcessMarkupChar emits '&lt;name' sequences as text instead of starting elements.
        /// </summary>
        private bool hasSeenScript = false;

        /// <summary>
        /// Number of characters fed since the last reset. AppendChar increments it before
        /// processing, so while a character is handled, position minus one is that character's
        /// zero-based offset.
        /// </summary>
        internal int position = 0;

        /// <summary>
        /// Receiver of all parse events; each On and Notify method below does nothing while it is
        /// null.
        /// </summary>
        private IFolderWriter reader = null;

        /// <summary>
        /// When true, ProcessChar calls ThrowPendingErrors after every character and ParseString
        /// after every chunk.
        /// </summary>
        private bool wantCheckPendingException = true;

        /// <summary>
        /// Line counter starting at 1 and raised on each newline character; only the constructor
        /// sets it, so ResetState and Clear keep counting from where the previous input ended.
        /// </summary>
        internal int lineNumber = 1;

        internal int spareCountA = 0;

        internal int spareCountB = 0;

        internal string fallbackText = "string-data";

        internal string defaultPrefix = "";

        // Where the script text starts (line and position), set before it is fed, so that
        // script positions are reported from there.
        internal int scriptStartLine = 0;

        internal int scriptStartPosition = 0;

        // The members below under the names their callers use: the source name and folder,
        // the line offset, feeding text, the tree and validation switches, parsing a text, the
        // current element's name and value and a captured range.
        internal string jjo { get { return fallbackText; } }

        internal string SourcePath { get { return fallbackText; } }

        internal string jjp { get { return defaultPrefix; } }

        internal int LineOffset { get { return scriptStartLine; } }

        public void EW(string text) { FeedText(text); }

        public void Ej(bool enabled) { SetTreeEnabled(enabled); }

        public void Eq(bool enabled) { SetValidating(enabled); }

        public void SetValidate(bool enabled) { SetValidating(enabled); }

        public void ParseText(string text) { ParseFragment(text, true); }

        public string VL() { return GetCurrentName(); }

        public string VR() { return GetCurrentText(); }

        public string q(int start, int end) { return GetCapturedRange(start, end); }

        /// <summary>
        /// Scanner state. Offset is the state number, PrimarySource buffers text, SecondarySource
        /// buffers names, values and markup bodies, ResultSource holds an entity's expansion and
        /// Name the current attribute name. IsEnabled is preserve-whitespace, IsActive
        /// error-on-missing-attribute, IsUnique namespace-list collection, IsComplete the tree
        /// switch, IsValid validation, Text the extra whitespace characters and Label the tag-name
        /// filter.
        /// </summary>
        private MelmeTro.help.mft.pg_RSBfirst_rst.ScanState scan;

        /// <summary>
        /// Sets each field to its default and takes areader as the event receiver only when it is
        /// an IFolderWriter. InitBuffers then allocates the builders and lists and runs ResetState,
        /// which sets the per-parse fields again. lastCountA starts at 3, so both prefix flags are
        /// on: unknown element and attribute prefixes go to ReportException and resolve to empty
        /// values instead of being thrown.
        /// </summary>
        public XmlStreamParser(object areader, object rootObject) : base(rootObject)
        {
            scan = new MelmeTro.help.mft.pg_RSBfirst_rst.ScanState();

            // Empty namespace object that ResetState installs as defaultNamespace on every reset.
            resultCodeHolder = new NodeAttribute("", "");
            scan.Offset = 0;
            prevc = '\0';
            prevprevc = '\0';
            scan.PrimarySource = null;
            sb = null;
            scan.SecondarySource = null;
            scan.ResultSource = null;
            connectionHolder = null;
            captureBuffer = null;
            lastMessage = null;
            scan.Name = null;
            scan.IsValid = false;
            scan.IsComplete = false;
            htmlComments = false;
            openElements = null;
            namespaceStack = null;
            namespaceList = null;
            prefixTable = new ObjectTable();
            scan.IsUnique = true;
            xpathExpression = "";
            fixUpXPath = true;
            attributeList = null;
            documentRoot = null;
            currentElement = null;
            defaultNamespace = null;
            extraNameChars = "";
            scan.Text = "";
            lastCountA = 3;
            flushOnNewLine = true;
            hasSeenScript = false;
            scan.IsEnabled = false;
            scan.IsActive = false;
            position = 0;
            lastCountB = 0;
            reader = null;
            wantCheckPendingException = true;
            lineNumber = 1;
            spareCountA = 0;
            spareCountB = 0;
            fallbackText = "string-data";
            defaultPrefix = "";
            scan.Label = null;

            if (areader is IFolderWriter)
            {
                reader = (IFolderWriter)areader;
            }
            InitBuffers();
        }

        /// <summary>
        /// Replaces the reader only when areader is an IFolderWriter; any other value, null
        /// included, leaves the current reader in place.
        /// </summary>
        public void SetReader(object areader)
        {
            if (areader is IFolderWriter)
            {
                reader = (IFolderWriter)areader;
            }
        }

        /// <summary>
        /// Each recognised property name gets one branch: when xtm.q() is true the current value is
        /// returned as a string, otherwise the value from xtm.F() or xtm.T() is stored and an empty
        /// string returned. HasXPath is only answered when xtm.q() is false, and any other name
        /// falls through to the base class.
        /// </summary>
        protected internal override string ParseConfigProperty(ConfigReader xtm)
        {
            string oexResult = "";

            if (xtm.q("IgnoreBadAttributePrefixes"))
            {
                if (xtm.q())
                {
                    return MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", GetFlagA(), 368, 381);
                }
                SetFlagA(xtm.F());
            }
            else
            {
                if (xtm.q("IgnoreBadElementPrefixes"))
                {
                    if (xtm.q())
                    {
                        return MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", GetFlagB(), 371, 382);
                    }
                    SetFlagB(xtm.F());
                }
                else
                {
                    // CacheContent reads through HasCapturedContent and sets through
                    // SetCaptureEnabled, which allocates with ProviderBase.MaxBufferSize capacity;
                    // turning it off discards captured text.
                    if (xtm.q("CacheContent"))
                    {
                        if (xtm.q())
                        {
                            return MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", this.HasCapturedContent(), 217, 212);
                        }
                        this.SetCaptureEnabled(xtm.F());
                    }
                    else
                    {
                        if (xtm.q("HTMLComments"))
                        {
                            if (xtm.q())
                            {
                                return MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", htmlComments, 417, 428);
                            }
                            htmlComments = xtm.F();
                        }
                        else
                        {
                            if (xtm.q("ResolveXPathOnSet"))
                            {
                                if (xtm.q())
                                {
                                    return MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", fixUpXPath, 148, 153);
                                }
                                fixUpXPath = xtm.F();
                            }
                            else
                            {
                                // CustomNamespace has no readable value; setting it adds a
                                // 'prefix:uri' declaration through AddNamespacePrefix.
                                if (xtm.q("CustomNamespace"))
                                {
                                    if (xtm.q())
                                    {
                                        return "";
                                    }
                                    AddNamespacePrefix(xtm.T());
                                }
                                else
                                {
                                    if (xtm.q("PreserveWhitespace"))
                                    {
                                        if (xtm.q())
                                        {
                                            return MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", scan.IsEnabled, 810, 807);
                                        }
                                        scan.IsEnabled = xtm.F();
                                    }
                                    else
                                    {
                                        if (xtm.q("ErrorOnEmptyAttr"))
                                        {
                                            if (xtm.q())
                                            {
                                                return MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", scan.IsActive, 199, 202);
                                            }
                                            scan.IsActive = xtm.F();
                                        }
                                        else
                                        {
                                            // HasXPath treats the value from xtm.T() as a path and
                                            // reports whether it selects a node, without changing
                                            // the current selection.
                                            if (xtm.q("HasXPath") && !xtm.q())
                                            {
                                                return MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", HasXPathMatch(xtm.T()), 155, 150);
                                            }
                                            if (xtm.q("CheckPendingException"))
                                            {
                                                if (xtm.q())
                                                {
                                                    // Unlike the other flags, this value is formatted
                                                    // with plain string concatenation.
                                                    return "" + wantCheckPendingException;
                                                }
                                                wantCheckPendingException = xtm.F();
                                            }
                                            else
                                            {
                                                oexResult = base.ParseConfigProperty(xtm);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return oexResult;
        }

        /// <summary>
        /// Reports whether the CacheContent buffer exists; the same test as HasCapturedContent.
        /// </summary>
        public bool HasCapture()
        {
            return captureBuffer != null;
        }

        /// <summary>
        /// Turning capture on keeps an existing buffer and its contents, and turning it off
        /// discards it; true with a buffer already present changes nothing.
        /// </summary>
        public void SetCapture(bool xtm)
        {
            if (xtm && captureBuffer == null)
            {
                captureBuffer = new TextBuilder();
            }
            else
            {
                if (!xtm)
                {
                    captureBuffer = null;
                }
            }
        }

        protected internal bool GetPreserveWhitespace()
        {
            return scan.IsEnabled;
        }

        protected internal void SetPreserveWhitespace(bool xtm)
        {
            scan.IsEnabled = xtm;
        }

        /// <summary>
        /// Takes a declaration as 'prefix:uri', split at the first colon, so 'p:urn:a' gives prefix
        /// 'p' and uri 'urn:a'; input without a colon is ignored.
        /// </summary>
        public void AddNamespacePrefix(string ns)
        {
            int colonIndex = ns.IndexOf(':');
            if (colonIndex > -1)
            {
                string prefix = ns.Substring(0, colonIndex);
                string uri = ns.Substring(colonIndex + 1);
                object item = new NodeAttribute(uri, prefix);
                if (scan.IsUnique)
                {
                    this.namespaceList.Add((NodeAttribute)item);
                }
                // Once names have been cached, the declaration is applied to cached entries: each
                // entry whose x field matches the prefix and whose K field matches the empty
                // string gets the uri as its K. Otherwise it goes into the innermost namespace
                // scope so later names resolve against it.
                if (NetworkHelpers.GetCount((System.Collections.IDictionary)prefixTable) > 0)
                {
                    System.Collections.IEnumerator enumerator = (System.Collections.IEnumerator)NetworkHelpers.GetDictionaryEnumerator(prefixTable);
                    while (enumerator.MoveNext())
                    {
                        string key = (string)enumerator.Current;
                        object value = (NodeData)NetworkHelpers.GetValue((System.Collections.IDictionary)prefixTable, (object)key);
                        if (TextHelper2.Matches<string, string>(((NodeData)value).x, prefix, 919, 928) && TextHelper2.Matches<string, string>(((NodeData)value).K, "", 897, 950))
                        {
                            (value as NodeData).K = uri;
                        }
                    }
                }
                else
                {
                    // With no scope open yet, one is opened here the same way PushNamespaceScope
                    // does, so declarations made before parsing have a scope to live in.
                    if (namespaceStack.CountItems() == 0)
                    {
                        SessionHandler.CollectState<System.Collections.ArrayList, object>(namespaceStack, null, 189, 216);
                    }
                    int last = namespaceStack.CountItems() - 1;
                    UntypedList curns = (UntypedList)namespaceStack.PeekAt(last);
                    // A scope entry stays null until its first declaration; the list is created on
                    // demand and stored back at the same index.
                    if (curns == null)
                    {
                        curns = new UntypedList();
                        namespaceStack.InsertItem(curns, last);
                    }
                    curns.Add((NodeAttribute)item);
                }
            }
        }

        /// <summary>
        /// Hides the base member with a different meaning: returns the ResolveXPathOnSet flag.
        /// </summary>
        public new bool GetSyncRoot()
        {
            return fixUpXPath;
        }

        public void SetResolveXPath(bool xtm)
        {
            fixUpXPath = xtm;
        }

        /// <summary>
        /// Renames the current default namespace object. Right after a reset this is the shared
        /// resultCodeHolder, so the change lasts across later resets.
        /// </summary>
        public void SetCustomNamespace(string xtm)
        {
            defaultNamespace.SetName(xtm);
        }

        /// <summary>
        /// Bit 1 of lastCountA is IgnoreBadAttributePrefixes. Clearing uses mask -2, so from the
        /// initial 3, SetFlagA(false) leaves 2 with bit 2 intact.
        /// </summary>
        public void SetFlagA(bool xtm)
        {
            lastCountA = (xtm ? (lastCountA | 1) : (lastCountA & -2));
        }

        public bool GetFlagA()
        {
            return (lastCountA & 1) != 0;
        }

        /// <summary>
        /// Bit 2 of lastCountA is IgnoreBadElementPrefixes; from the initial 3, SetFlagB(false)
        /// gives 3 &amp; -3 = 1.
        /// </summary>
        public void SetFlagB(bool xtm)
        {
            lastCountA = (xtm ? (lastCountA | 2) : (lastCountA & -3));
        }

        public bool GetFlagB()
        {
            return (lastCountA & 2) != 0;
        }

        /// <summary>
        /// Hides the base member with a different meaning: true while document capture
        /// (connectionHolder) is on. ProcessChar tests it to keep entity references literal and to
        /// delay comment events until the closing '&gt;'.
        /// </summary>
        public new bool GetStringSetting()
        {
            return connectionHolder != null;
        }

        /// <summary>
        /// Turning capture on always starts a new empty buffer, discarding any text captured so
        /// far.
        /// </summary>
        public void SetDocumentCapture(bool xtm)
        {
            connectionHolder = (xtm ? new TextBuilder() : null);
        }

        /// <summary>
        /// Returns everything captured since the last call and empties the buffer; requires
        /// document capture to be on. When called in text state (0 or 8) with '&lt;' as the last
        /// captured character, that '&lt;' is held back in the buffer. A reader asking from the
        /// OnText that a '&lt;' triggers thus gets 'ab' for 'ab&lt;', and the '&lt;' starts the
        /// next capture along with its tag.
        /// </summary>
        public string GetCapturedText()
        {
            string text = connectionHolder.ToString();

            int length = GetStringLength(text);
            connectionHolder.SetLength(0);
            if ((scan.Offset == 8 || scan.Offset == 0) && length >= 1 && text[length - 1] == '<')
            {
                text = text.Substring(0, length - 1);
                connectionHolder.Append('<');
            }
            return text;
        }

        /// <summary>
        /// Controls only whether namespace declarations are collected into namespaceList; the tree
        /// itself is switched by SetTreeEnabled.
        /// </summary>
        public void SetBuildDom(bool xtm)
        {
            scan.IsUnique = xtm;
        }

        /// <summary>
        /// Allocates the builders and lists, then resets the per-parse state through ResetState.
        /// </summary>
        private void InitBuffers()
        {
            scan.PrimarySource = new TextBuilder();
            sb = new TextBuilder(16);
            scan.SecondarySource = new TextBuilder(16);
            scan.ResultSource = new TextBuilder(16);
            openElements = new UntypedList();
            namespaceStack = new UntypedList();
            attributeList = new UntypedList();
            namespaceList = new UntypedList();
            ResetState();
        }

        /// <summary>
        /// Returns the machine to text state with empty buffers and scopes, drops the tree and the
        /// selection, and sets the encoding to utf-8. The tag filter, switches, flags, prefix cache
        /// and lineNumber are kept, as is the existence of the capture buffers, though their text
        /// is emptied.
        /// </summary>
        private void ResetState()
        {
            scan.Offset = 0;
            prevc = ' ';
            prevprevc = ' ';
            hasSeenScript = false;
            scan.PrimarySource.SetLength(0);
            sb.SetLength(0);
            scan.SecondarySource.SetLength(0);
            scan.ResultSource.SetLength(0);
            lastMessage = "";
            scan.Name = "";
            position = 0;
            lastCountB = 0;
            ListClearer.ClearList<System.Collections.ArrayList>(openElements, '\u031A', '\u0349');
            ListClearer.ClearList<System.Collections.ArrayList>(namespaceStack, '\u030B', '\u0358');
            documentRoot = null;
            currentElement = null;
            ListClearer.ClearList<System.Collections.ArrayList>(attributeList, '\u01E0', '\u01B3');
            ListClearer.ClearList<System.Collections.ArrayList>(namespaceList, 'A', '\u0012');
            defaultNamespace = resultCodeHolder;
            if (captureBuffer != null)
            {
                captureBuffer.SetLength(0);
            }
            if (connectionHolder != null)
            {
                connectionHolder.SetLength(0);
            }
            // An encoding attribute in a later XML declaration replaces this through
            // EndXmlDeclaration.
            SetStringSetting("utf-8");
        }

        internal int GetAttributeCount()
        {
            return attributeList.CountItems();
        }

        /// <summary>
        /// Hides the base member; here it returns GetKey of the attribute entry at index xtm.
        /// </summary>
        internal new string IntToString(int xtm)
        {
            object outerItem = (ServerEntry)attributeList.GetAt(xtm);
            return ((ServerEntry)outerItem).GetKey();
        }

        internal string GetAttributeName(int xtm)
        {
            object outerItem = (ServerEntry)attributeList.GetAt(xtm);
            return ((ServerEntry)(object)outerItem).GetExtra();
        }

        /// <summary>
        /// Linear search by GetKey over the current attribute list, returning the first match's
        /// GetExtra. When nothing matches, ErrorOnEmptyAttr (scan.IsActive) decides between
        /// throwing code 107 and returning an empty string.
        /// </summary>
        internal string GetAttributeByName(string xtm)
        {
            for (int i = 0; i < attributeList.CountItems(); i++)
            {
                object outerItem = (ServerEntry)attributeList.GetAt(i);
                if (TextHelper2.Matches<string, string>((outerItem as ServerEntry).GetKey(), xtm, 339, 356))
                {
                    return ((ServerEntry)outerItem).GetExtra();
                }
            }
            if (scan.IsActive)
            {
                throw new ProtocolException(ERR_PROPS_PARMS_INVALID, "Attribute does not exist.");
            }
            return "";
        }

        public string GetAttributeString(string xtm)
        {
            return GetAttributeByName(xtm);
        }

        public void CloseCurrent()
        {
            EndParse(true);
        }

        public void WriteRaw(string xtm)
        {
            FeedText(xtm);
        }

        /// <summary>
        /// Looks the name up on the selected node, falling back to the node being built
        /// (documentRoot) when nothing is selected, and returns an empty string when neither
        /// exists.
        /// </summary>
        public string GetElementText(string xtm)
        {
            if (currentElement != null)
            {
                return currentElement.FindAttributeValue(xtm);
            }
            if (documentRoot != null)
            {
                return documentRoot.FindAttributeValue(xtm);
            }
            return "";
        }

        /// <summary>
        /// Decodes the stream with the encoding the base class currently holds; the cast to
        /// ProviderBase reaches the base GetStringSetting that this class hides with a
        /// bool-returning one. Characters go through Feed in 4096-character blocks, and an
        /// IOException is rethrown as a ProtocolException.
        /// </summary>
        public void ParseStream(InputStream xtm)
        {
            try
            {
                System.IO.TextReader tr = new System.IO.StreamReader((System.IO.Stream)xtm, MelmeTro.FeedOps.Sql.GetTextEncoding<string>(((ProviderBase)this).GetStringSetting(), '\u022C', 619));
                char[] buf = new char[4096];
                int bytesRead;
                while ((bytesRead = tr.Read(buf, 0, buf.Length)) > 0)
                {
                    Feed(buf, 0, bytesRead);
                }
            }
            catch (System.IO.IOException exc)
            {
                throw new ProtocolException(exc, ProviderBase.ErrorAuthFailed, ProtocolException.GetMessage(exc));
            }
        }

        /// <summary>
        /// Opens xtm through FileReader and pushes every character through AppendChar, checking
        /// pending errors once per chunk when enabled. Afterwards, if a tree was built, the node
        /// '/' resolves to becomes current. EndParse is not called here, so balance and final state
        /// are not checked and text after the last markup stays buffered.
        /// </summary>
        public void ParseString(string xtm)
        {
            System.IO.TextReader tr = null;
            char[] buf = new char[ChunkSize];
            int bytesRead;
            try
            {
                tr = (System.IO.TextReader)NetworkHelpers.CreateReader(new FileReader(xtm));
                while ((bytesRead = tr.Read(buf, 0, buf.Length)) > 0)
                {
                    for (int i = 0; i < bytesRead; i++) AppendChar(buf[i]);
                    if (wantCheckPendingException)
                    {
                        ThrowPendingErrors();
                    }
                }
                if (documentRoot != null)
                {
                    ValidateXPath("/");
                }
            }
            catch (System.IO.IOException exc)
            {
                throw new ProtocolException(exc, ProviderBase.ErrorInvalidParameter, "Could not parse XML file: " + ProtocolException.GetMessage(exc));
            }
            finally
            {
                // Close failures are ignored so they do not replace an exception raised while
                // parsing.
                if (tr != null)
                {
                    try
                    {
                        tr.Close();
                    }
                    catch (System.IO.IOException)
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Same as Clear: pending text is sent as text, the parser reset, and the selected path and
        /// last error forgotten.
        /// </summary>
        public void EndDocument()
        {
            Clear();
        }

        public void BuildDocument(string xtm)
        {
            TreeFileReader thisParser = new TreeFileReader();
            thisParser.Load(this, xtm);
        }

        public bool HasElementPath(string xtm)
        {
            return HasXPathMatch(xtm);
        }

        /// <summary>
        /// Requires a tree from an earlier parse, meaning the tree switch on and a root node
        /// present; otherwise it throws code 210.
        /// </summary>
        public void BuildTree(string xtm)
        {
            if (!scan.IsComplete || documentRoot == null)
            {
                throw new ProtocolException(ERR_PROPS_NAMESPACE_NOT_FOUND, "BuildDOM must have been enabled when parsing the file");
            }
            TreeFileWriter thisXP = new TreeFileWriter();
            thisXP.Save(this, xtm);
        }

        /// <summary>
        /// Unlike SetCapture, this always replaces the buffer, so turning it on again drops what
        /// was captured.
        /// </summary>
        public void SetCaptureEnabled(bool xtm)
        {
            captureBuffer = (xtm ? new TextBuilder(ProviderBase.MaxBufferSize) : null);
        }

        public bool HasCapturedContent()
        {
            return captureBuffer != null;
        }

        /// <summary>
        /// Attributes of the selected node, or of the tag being read when nothing is selected;
        /// GetElementValue and GetElementName index this list and return GetKey and GetExtra
        /// respectively.
        /// </summary>
        public UntypedList GetCurrentAttributes()
        {
            return currentElement != null ? currentElement.Namespaces : this.attributeList;
        }

        public string GetElementValue(int xtm)
        {
            return ((ServerEntry)GetCurrentAttributes().PeekAt(xtm)).GetKey();
        }

        public string GetElementName(int xtm)
        {
            return ((ServerEntry)GetCurrentAttributes().PeekAt(xtm)).GetExtra();
        }

        internal void AddAttribute(string xtm, string anS, string whN, string xAr)
        {
            SessionHandler.CollectState<System.Collections.ArrayList, object>(attributeList, new ServerEntry(xtm, anS, whN, xAr), 467, 438);
        }

        /// <summary>
        /// Returns the selected node's child at xtm after CheckElementIndex confirms 0 &lt;= xtm
        /// &lt; child count, throwing code 202 otherwise; a node must be selected.
        /// </summary>
        public XPathNode GetElementAt(int xtm)
        {
            CheckElementIndex(xtm);
            NodeBase2 otm = currentElement.GetChildAt(xtm);
            return (XPathNode)otm;
        }

        internal void CheckElementIndex(int xtm)
        {
            if (xtm < 0 || xtm >= currentElement.GetCount())
            {
                throw new ProtocolException(ERR_PROPS_XPATH_NODE_NOT_FOUND, "Invalid ElementIndex.");
            }
        }

        /// <summary>
        /// Returns a new empty list when nothing is selected, so callers can iterate without a null
        /// check.
        /// </summary>
        public UntypedList GetElements()
        {
            return (currentElement == null) ? new UntypedList() : (UntypedList)currentElement.CollectNodes();
        }

        public int GetElementCount()
        {
            return (currentElement == null) ? 0 : currentElement.GetCount();
        }

        /// <summary>
        /// Index is checked against namespaceList, which after TrySelectPath is the selected node's
        /// list; out of range gives code 202.
        /// </summary>
        public NodeAttribute GetNamespaceAt(int xtm)
        {
            this.CheckNamespaceIndex(xtm);
            NodeBase2 s = (NodeAttribute)namespaceList.GetAt(xtm);
            return (object)s as NodeAttribute;
        }

        internal void CheckNamespaceIndex(int xtm)
        {
            if (xtm < 0 || xtm >= namespaceList.CountItems())
            {
                throw new ProtocolException(ERR_PROPS_XPATH_NODE_NOT_FOUND, "Invalid NamespaceIndex.");
            }
        }

        public UntypedList GetNamespaces()
        {
            return namespaceList;
        }

        public int GetNamespaceCount()
        {
            return namespaceList.CountItems();
        }

        public string GetExtraNameChars()
        {
            return extraNameChars;
        }

        public void AddExtraNameChars(string xtm)
        {
            if (xtm == null)
            {
                return;
            }
            extraNameChars += xtm;
        }

        public string GetExtraWhitespace()
        {
            return scan.Text;
        }

        /// <summary>
        /// Characters added here count as whitespace in IsWhitespace, which changes whitespace
        /// skipping inside tags and the trimming done by FlushText types 2 and 3.
        /// </summary>
        public void AddExtraWhitespace(string xtm)
        {
            if (xtm == null)
            {
                return;
            }
            scan.Text += xtm;
        }

        /// <summary>
        /// Raw bit field: bit 1 ignores unknown attribute prefixes and bit 2 unknown element
        /// prefixes; SetFlags replaces both at once.
        /// </summary>
        public int GetFlags()
        {
            return lastCountA;
        }

        public void SetFlags(int xtm)
        {
            lastCountA = xtm;
        }

        public bool GetFlushOnNewLine()
        {
            return flushOnNewLine;
        }

        public void SetFlushOnNewLine(bool xtm)
        {
            flushOnNewLine = xtm;
        }

        public bool IsTreeEnabled()
        {
            return scan.IsComplete;
        }

        /// <summary>
        /// Enabling the tree also turns validation on; disabling it leaves validation unchanged.
        /// </summary>
        public void SetTreeEnabled(bool xtm)
        {
            scan.IsComplete = xtm;
            if (xtm)
            {
                scan.IsValid = true;
            }
        }

        public bool IsValidating()
        {
            return scan.IsValid;
        }

        public void SetValidating(bool xtm)
        {
            scan.IsValid = xtm;
        }

        /// <summary>
        /// Returns position, the number of characters fed since the last reset.
        /// </summary>
        public int GetDepth()
        {
            return position;
        }

        public void ParseFragment(string xtm, bool chk)
        {
            ParseFragment(xtm, chk, true);
        }

        /// <summary>
        /// Parses a whole string in one call: with forceParse the parser is cleared first,
        /// otherwise the text continues the current state. The tree is switched on, the text fed,
        /// EndParse run with chk, and ValidateXPath("/") then makes the root current.
        /// </summary>
        public void ParseFragment(string xtm, bool chk, bool forceParse)
        {
            if (forceParse)
            {
                Clear();
            }
            SetTreeEnabled(true);
            FeedText(xtm);
            EndParse(chk);
            ValidateXPath("/");
        }

        public void FeedText(string xtm)
        {
            int len = xtm.Length;
            for (int i = 0; i < len; i++)
            {
                AppendChar(xtm[i]);
            }
        }

        /// <summary>
        /// Feeds from buffer[bufStart]; a null buffer or a negative start is ignored, and a length
        /// running past the end is cut, so start 8 and length 5 on a 10-character buffer feed
        /// indices 8 and 9. A negative length feeds nothing.
        /// </summary>
        public void Feed(char[] buffer, int bufStart, int bufLen)
        {
            if (buffer == null || bufStart < 0)
            {
                return;
            }
            if (bufStart + bufLen > buffer.Length)
            {
                bufLen = buffer.Length - bufStart;
            }
            for (int i = bufStart; i < bufLen + bufStart; i++)
            {
                AppendChar(buffer[i]);
            }
        }

        /// <summary>
        /// Sends pending text to the reader as plain text without resetting; nothing happens when
        /// flush is false.
        /// </summary>
        public void Flush(bool flush)
        {
            if (flush)
            {
                FlushText(0);
            }
        }

        public void FlushAndReset(bool flush)
        {
            if (flush)
            {
                FlushText(0);
            }
            ResetState();
        }

        /// <summary>
        /// Pending text is sent whole as text (FlushText(0)), not split into text and trailing
        /// whitespace as EndParse does.
        /// </summary>
        public void Clear()
        {
            FlushText(0);
            ResetState();

            xpathExpression = "";

            SetLastError(null);
        }

        /// <summary>
        /// Ends a parse: pending text is split into text and trailing whitespace, then three checks
        /// run in order. These are elements left open while validating (206), no root with the tree
        /// on and chk true (210), and a machine stopped inside markup, in any state but 0 or 8
        /// (205).
        /// </summary>
        internal void EndParse(bool chk)
        {
            FlushText(2);

            if (scan.IsValid)
            {
                if (openElements.CountItems() > 0)
                {
                    throw new ProtocolException(ERR_PROPS_UNBALANCED_ELEMENT, "Document contains unbalanced elements.");
                }
            }
            if (scan.IsComplete)
            {
                if (chk && documentRoot == null)
                {
                    throw new ProtocolException(ERR_PROPS_NAMESPACE_NOT_FOUND, "DOM tree unavailable: no XML markup was found in input text.");
                }
            }
            if (scan.Offset != 0 && (scan.Offset != 8))
            {
                throw new ProtocolException(ERR_PROPS_DOM_UNAVAILABLE, "Invalid end state for parser.");
            }
        }

        /// <summary>
        /// Source of the whole selected element, read from the capture buffer between the node's
        /// Line and Tag offsets; empty without a selection or without CacheContent.
        /// </summary>
        public string GetOuterText()
        {
            if (currentElement == null || captureBuffer == null)
            {
                return "";
            }
            return GetCapturedRange(currentElement.Line, currentElement.Tag);
        }

        /// <summary>
        /// Source between the node's Column and Marker offsets; CloseElement sets Marker to the
        /// offset of the end tag's '&lt;'.
        /// </summary>
        public string GetInnerText()
        {
            if (currentElement == null || captureBuffer == null)
            {
                return "";
            }
            return GetCapturedRange(currentElement.Column, currentElement.Marker);
        }

        public string GetCapturedRange(int xtm, int anS)
        {
            return DataCodec.SubstringBuilder(captureBuffer, xtm, anS);
        }

        public string GetElementNamespace()
        {
            if (currentElement == null)
            {
                return "";
            }
            return currentElement.GetNamespaceUri();
        }

        public string GetCurrentName()
        {
            if (currentElement == null)
            {
                return "";
            }
            return currentElement.GetName();
        }

        public string GetCurrentQualifiedName()
        {
            if (currentElement == null)
            {
                return "";
            }
            return currentElement.GetQualifiedName();
        }

        public string GetCurrentValue()
        {
            if (currentElement == null)
            {
                return "";
            }
            return currentElement.GetValue();
        }

        public string GetParentName()
        {
            return (currentElement == null || currentElement.GetParent() == null) ? "" : currentElement.GetParent().GetName();
        }

        public int GetDescendantCount()
        {
            return (currentElement == null) ? 0 : currentElement.GetDescendantCount();
        }

        public string GetCurrentPrefix()
        {
            return (currentElement == null) ? "" : currentElement.GetPrefix();
        }

        public string GetCurrentText()
        {
            return (currentElement == null) ? "" : currentElement.textBuffer.ToString();
        }

        public string GetXPath()
        {
            return xpathExpression;
        }

        /// <summary>
        /// Checks whether xtm selects a node without changing the selection; null, the inputs
        /// tested against "" and ".", and a missing tree all give false.
        /// </summary>
        public bool HasXPathMatch(string xtm)
        {
            if (xtm == null || TextHelper2.Matches<string, string>(xtm, "", 443, 396) || TextHelper2.Matches<string, string>(xtm, ".", 860, 875))
            {
                return false;
            }
            if (documentRoot == null)
            {
                return false;
            }
            return SelectElement(xtm) != null;
        }

        /// <summary>
        /// A path matched against "/" has its first character removed and is resolved from the tree
        /// root; any other path starts at the selected node, or at the root when nothing is
        /// selected. The rest is split on '/' for XPathNode.ResolvePath, and when no tokens remain
        /// the start node is returned unchanged.
        /// </summary>
        public XPathNode SelectElement(string xtm)
        {
            bool isAbs = false;
            if (TextHelper2.Matches<string, string>(xtm, "/", 964, 1020))
            {
                isAbs = true;
                xtm = xtm.Substring(1);
            }
            object currnode = null;
            if (isAbs || currentElement == null)
            {
                currnode = documentRoot;
            }
            else
            {
                currnode = currentElement;
            }
            object tokens = new StringTokenizer(xtm, "/");

            if (((StringTokenizer)tokens).HasMoreTokens() && currnode as XPathNode != null)
            {
                currnode = ((XPathNode)currnode).ResolvePath((StringTokenizer)tokens, isAbs);
            }
            return (XPathNode)currnode;
        }

        /// <summary>
        /// Like TrySelectPath but throws code 207 when the path selects nothing; null and the
        /// inputs tested against "" and "." return quietly.
        /// </summary>
        public void ValidateXPath(string xtm)
        {
            if (xtm == null || TextHelper2.Matches<string, string>(xtm, "", 742, 721) || TextHelper2.Matches<string, string>(xtm, ".", 741, 722))
            {
                return;
            }
            if (!TrySelectPath(xtm))
            {
                throw new ProtocolException(ERR_PROPS_INVALID_XPATH, "Invalid XPath.");
            }
        }

        /// <summary>
        /// Makes the node xtm selects current and switches attributeList and namespaceList to that
        /// node's Namespaces and Attributes lists, so the attribute and namespace getters then
        /// describe it. Without a tree it throws code 210. A path that selects nothing returns
        /// false and leaves the selection as it was. With ResolveXPathOnSet, the stored path is the
        /// node's GetPath result rather than xtm.
        /// </summary>
        public bool TrySelectPath(string xtm)
        {
            if (xtm == null || TextHelper2.Matches<string, string>(xtm, "", 987, 1004) || TextHelper2.Matches<string, string>(xtm, ".", 0, 55))
            {
                return false;
            }
            if (documentRoot == null)
            {
                throw new ProtocolException(ERR_PROPS_NAMESPACE_NOT_FOUND, "DOM tree unavailable (set BuildDOM to true and reparse).");
            }
            object newnode = SelectElement(xtm);
            if ((XPathNode)newnode != null)
            {
                currentElement = newnode as XPathNode;
                attributeList = currentElement.Namespaces;
                namespaceList = currentElement.Attributes;
                if (fixUpXPath)
                {
                    xtm = (newnode as XPathNode).GetPath();
                }
                this.xpathExpression = xtm;
            }
            return (XPathNode)newnode != null;
        }

        /// <summary>
        /// Sets the tag-name filter checked by MatchesFilter; null lets every name through.
        /// </summary>
        public void SetDocType(string xtm)
        {
            scan.Label = xtm;
        }

        /// <summary>
        /// Selects xtm and reads attribute ats from it. Any exception, including those from
        /// ValidateXPath and GetAttributeByName, becomes an empty string, as does a path with no
        /// match. A successful call leaves xtm selected.
        /// </summary>
        public string SelectText(string xtm, string ats)
        {
            try
            {
                if (HasXPathMatch(xtm))
                {
                    ValidateXPath(xtm);
                    return GetAttributeByName(ats);
                }
            }
            catch (Exception) { }
            return "";
        }

        /// <summary>
        /// Same pattern as SelectText, returning the selected node's collected text.
        /// </summary>
        public string SelectValue(string xtm)
        {
            try
            {
                if (HasXPathMatch(xtm))
                {
                    ValidateXPath(xtm);
                    return GetCurrentText();
                }
            }
            catch (Exception) { }
            return "";
        }

        /// <summary>
        /// Values for the self-closing argument of OpenElement and CloseElement.
        /// </summary>
        private static bool selfClosing = true;

        private static bool notSelfClosing = false;

        /// <summary>
        /// Reads name=value pairs from an XML declaration: group 1 is the name, group 2 an optional
        /// opening quote, and group 3 the value up to the matching quote, or a run of word
        /// characters when unquoted. For version="1.0" encoding='utf-8' it yields (version, 1.0)
        /// and (encoding, utf-8).
        /// </summary>
        private static PatternMatcher2 attributePattern = new PatternMatcher2("(\\w*)=(\"|')?((?:(?<=')[^']*)|(?:(?<=\")[^\"]*)|[\\w]*)\\2?");

        /// <summary>
        /// The five ASCII whitespace characters, plus anything added with AddExtraWhitespace.
        /// </summary>
        protected internal bool IsWhitespace(char a) {
            return (a == ' ' || a == '\t' || a == '\n' || a == '\r' || a == '\f' || scan.Text.IndexOf(a) != -1);
        }

        /// <summary>
        /// Name characters per the XML name rules (start characters, '-', '.', digits, middle dot
        /// and two combining ranges), plus extraNameChars.
        /// </summary>
        protected internal bool IsNameChar(char testChar) {
            return IsNameStartChar(testChar) || testChar == '-' || testChar == '.' || (testChar >= '0' && testChar <= '9') || testChar == '\u00b7' || (testChar >= '\u0300' && testChar <= '\u036f') || (testChar >= '\u203f' && testChar <= '\u2040') || extraNameChars.IndexOf(testChar) != -1;
        }

        /// <summary>
        /// XML name start characters: ':', ASCII letters, '_' and the listed Unicode blocks. Each
        /// branch only sets the flag, so the order of the tests does not matter.
        /// </summary>
        protected internal bool IsNameStartChar(char testChar)
        {
            bool oexVal = false;
            if (testChar == ':')
            {
                oexVal = true;
            }
            else
            {
                if (testChar >= 'A' && testChar <= 'Z')
                {
                    oexVal = true;
                }
                else
                {
                    if (testChar == '_')
                    {
                        oexVal = true;
                    }
                    else
                    {
                        if (testChar >= 'a' && testChar <= 'z')
                        {
                            oexVal = true;
                        }
                        else
                        {
                            if (testChar >= '\u00c0' && testChar <= '\u00d6')
                            {
                                oexVal = true;
                            }
                            else
                            {
                                if (testChar >= '\u00d8' && testChar <= '\u00f6')
                                {
                                    oexVal = true;
                                }
                                else
                                {
                                    if (testChar >= '\u00f8' && testChar <= '\u02ff')
                                    {
                                        oexVal = true;
                                    }
                                    else
                                    {
                                        if (testChar >= '\u0370' && testChar <= '\u037d')
                                        {
                                            oexVal = true;
                                        }
                                        else
                                        {
                                            if (testChar >= '\u037f' && testChar <= '\u1fff')
                                            {
                                                oexVal = true;
                                            }
                                            else
                                            {
                                                if (testChar >= '\u200c' && testChar <= '\u200d')
                                                {
                                                    oexVal = true;
                                                }
                                                else
                                                {
                                                    if (testChar >= '\u2070' && testChar <= '\u218f')
                                                    {
                                                        oexVal = true;
                                                    }
                                                    else
                                                    {
                                                        if (testChar >= '\u2c00' && testChar <= '\u2fef')
                                                        {
                                                            oexVal = true;
                                                        }
                                                        else
                                                        {
                                                            if (testChar >= '\u3001' && testChar <= '\ud7ff')
                                                            {
                                                                oexVal = true;
                                                            }
                                                            else
                                                            {
                                                                if (testChar >= '\uf900' && testChar <= '\ufdcf')
                                                                {
                                                                    oexVal = true;
                                                                }
                                                                else
                                                                {
                                                                    if (testChar >= '\ufdf0' && testChar <= '\ufffd')
                                                                    {
                                                                        oexVal = true;
                                                                    }
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return oexVal;
        }

        /// <summary>
        /// Without a filter every tag name passes. With one, names that TextHelper2.Matches does
        /// not accept against scan.Label are fed back as plain text by the callers.
        /// </summary>
        private bool MatchesFilter(TextBuilder s)
        {
            if (scan.Label != null && !TextHelper2.Matches<string, string>(s.ToString(), scan.Label, 636, 580))
            {
                return false;
            }
            return true;
        }

        private void AppendText(char c)
        {
            scan.PrimarySource.Append(c);
        }

        private void AppendText(string chunks)
        {
            scan.PrimarySource.Append(chunks);
        }

        /// <summary>
        /// Sends the buffered text to the reader in one of four ways. Type 0 sends it all as text
        /// and 1 all through OnCData. Type 2 sends the part before any trailing whitespace as text
        /// and the whitespace through OnCData, so "ab  " gives text "ab" and "  ". Type 3 sends the
        /// part before trailing whitespace as text and keeps the whitespace pending. Text parts are
        /// also appended to the open node's text when the tree is on.
        /// </summary>
        private void FlushText(int type)
        {
            // An empty buffer sends nothing, so no event fires for empty text.
            if (scan.PrimarySource.Length == 0)
            {
                return;
            }

            int oexType = type;
            switch (oexType)
            {
                case 0:
                    string oexData0 = scan.PrimarySource.ToString();
                    OnText(oexData0);
                    if (scan.IsComplete && documentRoot != null)
                    {
                        documentRoot.textBuffer.Append(oexData0);
                    }
                    break;
                case 1:
                    OnCData(scan.PrimarySource.ToString());
                    break;
                case 2:
                    int oexFoundLastText = scan.PrimarySource.Length;
                    while (oexFoundLastText > 0 && IsWhitespace(DataCodec.CharAtBuilder(scan.PrimarySource, oexFoundLastText - 1)))
                    {
                        oexFoundLastText--;
                    }
                    // Preserve-whitespace cancels the trim, so the whole buffer is text and no
                    // OnCData follows.
                    if (scan.IsEnabled)
                    {
                        oexFoundLastText = scan.PrimarySource.Length;
                    }
                    if (oexFoundLastText > 0)
                    {
                        string oexData2 = DataCodec.SubstringBuilder(scan.PrimarySource, 0, oexFoundLastText);
                        OnText(oexData2);
                        if (scan.IsComplete && documentRoot != null)
                        {
                            documentRoot.textBuffer.Append(oexData2);
                        }
                    }
                    if (oexFoundLastText < scan.PrimarySource.Length)
                    {
                        OnCData(DataCodec.SubstringFromBuilder(scan.PrimarySource, oexFoundLastText));
                    }
                    break;
                case 3:
                    int oexFoundLastText0 = scan.PrimarySource.Length;
                    while (oexFoundLastText0 > 0 && IsWhitespace(DataCodec.CharAtBuilder(scan.PrimarySource, oexFoundLastText0 - 1)))
                    {
                        oexFoundLastText0--;
                    }
                    if (oexFoundLastText0 > 0)
                    {
                        string oexData30 = DataCodec.SubstringBuilder(scan.PrimarySource, 0, oexFoundLastText0);
                        OnText(oexData30);
                        if (scan.IsComplete && documentRoot != null)
                        {
                            documentRoot.textBuffer.Append(oexData30);
                        }
                    }
                    // Type 3 keeps the trailing whitespace in a new builder and returns before the
                    // clear below, so "ab", a space and a newline send "ab" and leave the space
                    // and newline pending.
                    scan.PrimarySource = new TextBuilder(DataCodec.SubstringFromBuilder(scan.PrimarySource, oexFoundLastText0));
                    return;
                default:
                    break;
            }
            scan.PrimarySource.SetLength(0);
        }

        /// <summary>
        /// Resolves the entity named in sb, flushing pending text first so the entity arrives as
        /// its own event. Only with the tree on are the five predefined names and numeric
        /// references expanded. Otherwise, or when a number fails to parse, the expansion is
        /// '&amp;' plus the name, with ';' added only when c is ';'. The reader may replace the
        /// expansion in OnEntity, and callers copy ResultSource afterwards.
        /// </summary>
        private void EndEntityReference(char c)
        {
            FlushText(0);
            scan.ResultSource.SetLength(0);

            string oexEntityName = sb.ToString();
            if (scan.IsComplete)
            {
                if (TextHelper2.Matches<string, string>(oexEntityName, "lt", 444, 395))
                {
                    scan.ResultSource.Append("<");
                }
                else
                {
                    if (TextHelper2.Matches<string, string>(oexEntityName, "gt", 646, 689))
                    {
                        scan.ResultSource.Append(">");
                    }
                    else
                    {
                        if (TextHelper2.Matches<string, string>(oexEntityName, "amp", 755, 708))
                        {
                            scan.ResultSource.Append("&");
                        }
                        else
                        {
                            if (TextHelper2.Matches<string, string>(oexEntityName, "apos", 167, 144))
                            {
                                scan.ResultSource.Append("'");
                            }
                            else
                            {
                                if (TextHelper2.Matches<string, string>(oexEntityName, "quot", 503, 448))
                                {
                                    scan.ResultSource.Append("\"");
                                }
                                else
                                {
                                    // Numeric references: for '#x41' the hex part '41' gives 'A',
                                    // and for '#65' the decimal part gives the same character.
                                    if (TextHelper2.Matches<string, string>(oexEntityName, "#", 27, 35))
                                    {
                                        try
                                        {
                                            char a;
                                            if (TextHelper2.Matches<string, string>(oexEntityName, "#x", 110, 86))
                                            {
                                                a = (char)DataCodec.ParseHexLong(DataCodec.SubstringText(oexEntityName, 2));
                                            }
                                            else
                                            {
                                                a = (char)NumberParser.ParseIntValue<string>(DataCodec.SubstringText(oexEntityName, 1), 293, 372);
                                            }
                                            scan.ResultSource.Append(a);
                                        }
                                        catch (Exception)
                                        {
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            if (scan.ResultSource.Length == 0)
            {
                scan.ResultSource.Append('&');
                scan.ResultSource.Append(oexEntityName);
                if (c == ';')
                {
                    scan.ResultSource.Append(c);
                }
            }
            OnEntity(oexEntityName, scan.ResultSource);
            sb.SetLength(0);
        }

        /// <summary>
        /// Called when a tag name ends. Pending text is flushed and the name moves from
        /// SecondarySource to lastMessage, freeing the buffer for attributes. A namespace scope
        /// opens for this tag before its xmlns attributes are read, and validation also records the
        /// name for the balance check.
        /// </summary>
        private void StartElementTag()
        {
            FlushText(0);
            lastMessage = scan.SecondarySource.ToString();

            scan.SecondarySource.SetLength(0);
            scan.Name = "";

            PushNamespaceScope();
            if (scan.IsValid)
            {
                openElements.Push((object)lastMessage);
            }
        }

        /// <summary>
        /// Moves the attribute name into scan.Name and frees SecondarySource for the value.
        /// </summary>
        private void EndAttributeName()
        {
            scan.Name = scan.SecondarySource.ToString();

            scan.SecondarySource.SetLength(0);
        }

        /// <summary>
        /// With validation on, names TextHelper2.Matches accepts against 'xmlns' are declarations:
        /// the part after ':' is the prefix and the value the namespace, added to the current scope
        /// (and namespaceList when collected) and sent through OnStartElement. Other attributes get
        /// a normalized name, or an unresolved NodeData when resolution throws, and go into
        /// attributeList with their value. Both buffers are then cleared for the next attribute.
        /// </summary>
        private void EndAttribute()
        {
            if (scan.IsValid && TextHelper2.Matches<string, string>(scan.Name, "xmlns", 369, 329))
            {
                string nsPrefix = "";
                int prIndex = scan.Name.IndexOf(':');
                if (prIndex > 0)
                {
                    nsPrefix = scan.Name.Substring(prIndex + 1);
                }
                string attVal = scan.SecondarySource.ToString();
                NodeAttribute ns = new NodeAttribute(attVal, nsPrefix);
                if (TextHelper2.Matches<string, string>(nsPrefix, "xmlns", 840, 895))
                {
                    defaultNamespace = ns;
                }

                if (scan.IsUnique)
                {
                    SessionHandler.CollectState<System.Collections.ArrayList, object>(namespaceList, ns, 710, 675);
                }

                AddNamespace(ns);

                OnStartElement(nsPrefix, attVal);
            }
            else
            {
                object normAttr = null;
                try
                {
                    normAttr = NormalizeAttributeName(scan.Name);
                }
                catch (ProtocolException)
                {
                    normAttr = new NodeData(scan.Name);
                }
                AddAttribute(((NodeData)normAttr).A, ((NodeData)normAttr).K, ((NodeData)normAttr).x, scan.SecondarySource.ToString());
            }
            scan.Name = "";
            scan.SecondarySource.SetLength(0);
        }

        /// <summary>
        /// A self-closing tag opens and closes at once. OpenElement clears lastMessage, so the name
        /// is first copied into SecondarySource, where CloseElement reads it.
        /// </summary>
        private void CloseEmptyElement()
        {
            scan.SecondarySource.SetLength(0);
            scan.SecondarySource.Append(lastMessage);
            OpenElement(selfClosing);
            CloseElement(selfClosing);
        }

        /// <summary>
        /// Reports the start tag, with its name normalized only when validating, and marks SCRIPT
        /// content. With the tree on, it creates a node below the current one from the collected
        /// attribute and namespace lists, the offset of the tag's '&lt;' (lastCountB), the current
        /// position and the line. The attribute list now belongs to that node, so a new one is
        /// started.
        /// </summary>
        private void OpenElement(bool x)
        {
            object removedattrs = null;
            if (scan.IsValid)
            {
                removedattrs = NormalizeElementName(lastMessage);
            }
            else
            {
                removedattrs = new NodeData(lastMessage);
            }
            if (lastMessage.Length == 6 && TextCodec.EqualsIgnoreCase(lastMessage, "SCRIPT"))
            {
                hasSeenScript = true;
            }

            NotifyStartElement(((NodeData)removedattrs).K, ((NodeData)removedattrs).A, lastMessage, x);

            if (scan.IsComplete)
            {
                documentRoot = new XPathNode(documentRoot, (removedattrs as NodeData), attributeList, namespaceList, lastCountB, position, this, lineNumber);
            }
            attributeList = new UntypedList();
            lastMessage = "";
        }

        /// <summary>
        /// Ends the element whose name is in SecondarySource. Pending text is flushed and the end
        /// reported; with the tree on, Tag becomes the current position (for '&lt;/a&gt;' just past
        /// '&gt;') and Marker the offset of the end tag's '&lt;', then the node joins its parent,
        /// which becomes current. Validation requires the innermost open name (code 201 otherwise)
        /// and reports each namespace of the closing scope through OnAttribute before the scope is
        /// popped.
        /// </summary>
        private void CloseElement(bool x)
        {
            FlushText(0);

            string name = scan.SecondarySource.ToString();
            object lhiobj = null;
            if (scan.IsValid)
            {
                lhiobj = NormalizeElementName(name);
            }
            else
            {
                lhiobj = new NodeData(name);
            }

            if (hasSeenScript && TextCodec.EqualsIgnoreCase(name, "SCRIPT"))
            {
                hasSeenScript = false;
            }
            NotifyEndElement(((NodeData)lhiobj).K, ((NodeData)lhiobj).A, name, x);

            if (scan.IsComplete && documentRoot != null)
            {
                documentRoot.Tag = position;

                if (!x)
                {
                    documentRoot.Marker = lastCountB;
                }
                else
                {
                    // For a self-closing element, Marker is set to the end of its tag, so the
                    // inner range is empty.
                    documentRoot.Marker = documentRoot.Column;
                }

                if (documentRoot.GetParent() != null)
                {
                    documentRoot.GetParent().AppendChild(documentRoot);
                    documentRoot = documentRoot.GetParent();
                }
            }
            if (scan.IsValid)
            {
                if (openElements.IsEmpty() || !ConnectionFacade5.ValuesEqual<object, object>(name, openElements.Pop(), 131, 218))
                {
                    throw new ProtocolException(ERR_PROPS_XPATH_INVALID, "Unbalanced element tag: " + name);
                }
                openElements.TruncateAt(openElements.CountItems() - 1);

                object nss = (UntypedList)namespaceStack.PeekAt(namespaceStack.CountItems() - 1);

                if ((UntypedList)nss != null)
                {
                    int i = 0;
                    while (i < ((UntypedList)nss).CountItems())
                    {
                        object ns = (NodeAttribute)(nss as UntypedList).PeekAt(i);
                        OnAttribute(((NodeAttribute)ns).GetName());

                        i++;
                    }
                }
            }
            PopNamespaceScope();
            defaultNamespace = FindNamespace("");

            scan.SecondarySource.SetLength(0);
        }

        /// <summary>
        /// Sends the collected comment body; ProcessChar calls this at the second '-' when document
        /// capture is off and at '&gt;' when it is on.
        /// </summary>
        private void EndComment()
        {
            FlushText(0);
            OnComment(scan.SecondarySource.ToString());
            scan.SecondarySource.SetLength(0);
        }

        /// <summary>
        /// Handles '&lt;?...?&gt;', whose body without the trailing '?' is in SecondarySource.
        /// Pairs after the first space are parsed with attributePattern, and an encoding pair
        /// changes the encoding. The pairs sit in attributeList only while OnProcessingInstruction
        /// runs; a body without a space, such as 'xml', yields none.
        /// </summary>
        private void EndXmlDeclaration()
        {
            FlushText(0);
            string pi = scan.SecondarySource.ToString();

            int spcInd = pi.IndexOf(' ');
            if (spcInd > -1)
            {
                object attrTokenizer = attributePattern.Match(pi.Substring(spcInd + 1));
                if (((MatchReader)attrTokenizer).HasRows())
                {
                    do
                    {
                        string attributeName = (string)(object)(attrTokenizer as MatchReader).GetGroupValue(1);
                        string attributeVal = (string)(object)(attrTokenizer as MatchReader).GetGroupValue(3);
                        if (TextCodec.EqualsIgnoreCase(attributeName, "encoding"))
                        {
                            SetStringSetting(attributeVal);
                        }
                        SessionHandler.CollectState<System.Collections.ArrayList, object>(attributeList, new ServerEntry(attributeName, "", "", attributeVal), 194, 167);
                    }
                    while (((MatchReader)attrTokenizer).AdvanceMatch());
                }
            }
            OnProcessingInstruction(pi);
            ListClearer.ClearList<System.Collections.ArrayList>(attributeList, '\u016A', '\u0139');
            scan.SecondarySource.SetLength(0);
        }

        private void EndDoctype()
        {
            FlushText(0);
            OnDeclaration(scan.SecondarySource.ToString());
            scan.SecondarySource.SetLength(0);
        }

        /// <summary>
        /// Ends a '&lt;![keyword[body]]&gt;' section: the trimmed keyword and the body go to
        /// OnDocType. Only a keyword TextHelper2.Matches accepts against 'CDATA' adds the body to
        /// the open node's text. For '&lt;![CDATA[abc]]&gt;' the keyword is 'CDATA' and the body
        /// 'abc'.
        /// </summary>
        private void EndCData()
        {
            OnDocType(EnumParser.TrimText<string>(scan.SecondarySource.ToString(), 490, 480), scan.PrimarySource.ToString());

            if (scan.IsComplete && TextHelper2.Matches<string, string>(scan.SecondarySource.ToString(), "CDATA", 1007, 984) && documentRoot != null)
            {
                documentRoot.textBuffer.Append(scan.PrimarySource);
            }
            scan.SecondarySource.SetLength(0);
            scan.PrimarySource.SetLength(0);
        }

        private void EmitEmptyText()
        {
            OnCData("");
        }

        /// <summary>
        /// Reuses a prefixTable entry when one exists, re-resolving its x prefix in case the scopes
        /// changed, and builds a new entry through AddPrefix when Extensions.MatchesValue does not
        /// accept the cached K against the result. Without an entry the name is split at the first
        /// colon: 'a:b' gives prefix 'a' and local 'b', while 'b' or ':b' give an empty prefix.
        /// </summary>
        private NodeData NormalizeElementName(string tout)
        {
            object xer = LookupName(tout);
            if (xer != null)
            {
                string prefix = ResolveElementPrefix(((NodeData)xer).x);
                if (!Extensions.MatchesValue<string, string>(prefix, ((NodeData)xer).K, 386, 404))
                {
                    xer = AddPrefix(tout, ((NodeData)xer).x, ((NodeData)xer).A, prefix);
                }
            }
            else
            {
                int chp = tout.IndexOf(':');
                string localname = tout.Substring(chp + 1);
                string prefix = "";
                if (chp > 0)
                {
                    prefix = tout.Substring(0, chp);
                }
                string prefVal = ResolveElementPrefix(prefix);
                xer = AddPrefix(tout, prefix, localname, prefVal);
            }

            return (NodeData)xer;
        }

        /// <summary>
        /// Looks the prefix up in the open scopes; an unknown one raises code 202, which
        /// IgnoreBadElementPrefixes turns into a ReportException call and an empty result. Empty
        /// prefixes are looked up too, so an unprefixed element uses the nearest default
        /// declaration and, with none in scope, takes the unknown-prefix path.
        /// </summary>
        private string ResolveElementPrefix(string elemPrefix)
        {
            object ns = FindNamespace(elemPrefix);
            object oexValue;
            if ((NodeAttribute)ns == null)
            {
                object ex = new ProtocolException(ERR_PROPS_XPATH_NODE_NOT_FOUND,
                                          "Unknown element prefix (can't find " +
                                          "namespace).");
                if (!GetFlagB())
                {
                    throw (ProtocolException)ex;
                }
                else
                {
                    ReportException((ProtocolException)ex);
                    oexValue = "";
                }
            }
            else
            {
                oexValue = ((NodeAttribute)ns).GetName();
            }
            return (string)oexValue;
        }

        /// <summary>
        /// Attribute counterpart: a null or empty prefix resolves to an empty value without any
        /// lookup, and unknown prefixes raise code 203 unless IgnoreBadAttributePrefixes is set.
        /// </summary>
        private string ResolveAttributePrefix(string cnache)
        {
            object ns;
            object oexValue;
            if ((cnache == null) || cnache.Length == 0)
            {
                oexValue = "";
            }
            else
            {
                ns = FindNamespace(cnache);
                if ((NodeAttribute)ns == null)
                {
                    object ex = new ProtocolException(ERR_PROPS_INDEX_OFFRANGE,
                                              "Unknown attribute prefix " +
                                              "(can't find namespace).");
                    if (!GetFlagA())
                    {
                        throw (ProtocolException)ex;
                    }
                    else
                    {
                        ReportException((ProtocolException)ex);
                        oexValue = "";
                    }
                }
                else
                {
                    oexValue = ((NodeAttribute)ns).GetName();
                }
            }
            return (string)oexValue;
        }

        private NodeData LookupName(string saw)
        {
            object buf = (NodeData)NetworkHelpers.GetValue((System.Collections.IDictionary)prefixTable, (object)saw);
            return buf as NodeData;
        }

        /// <summary>
        /// Caches NodeData for a raw name. With a non-empty resolved value, the entry is stored
        /// under 'name:value' and also under the raw name, so LookupName finds the newest
        /// resolution; 'a:b' resolved to 'u1' is stored under 'a:b:u1' and 'a:b'. An existing entry
        /// is reused only if its K equals the resolved value.
        /// </summary>
        internal NodeData AddPrefix(string key, string fon, string qpk, string qN5)
        {
            string keyStr = key;
            if (qN5 != null && qN5.Length > 0)
            {
                keyStr = keyStr + ":" + qN5;
            }

            object @out = (NodeData)NetworkHelpers.GetValue((System.Collections.IDictionary)prefixTable, (object)keyStr);
            if (@out == null || !string.Equals(((NodeData)@out).K, qN5))
            {
                @out = new NodeData(fon, qpk, qN5, key);
                NetworkHelpers.SetValue((System.Collections.IDictionary)prefixTable, (object)keyStr, @out);
                if (qN5 != null && qN5.Length > 0)
                {
                    NetworkHelpers.SetValue((System.Collections.IDictionary)prefixTable, (object)key, @out);
                }
            }

            return @out as NodeData;
        }

        /// <summary>
        /// Closes the innermost scope; an empty stack is left alone.
        /// </summary>
        private void PopNamespaceScope()
        {
            if (namespaceStack.CountItems() > 0)
            {
                namespaceStack.TruncateAt(namespaceStack.CountItems() - 1);
            }
        }

        private void PushNamespaceScope()
        {
            SessionHandler.CollectState<System.Collections.ArrayList, object>(namespaceStack, null, 36, 65);
        }

        /// <summary>
        /// Adds a declaration to the innermost scope, creating its list on first use; at least one
        /// scope must be open.
        /// </summary>
        private void AddNamespace(NodeAttribute ns)
        {
            int lastidx = namespaceStack.CountItems() - 1;
            object curns = (UntypedList)namespaceStack.PeekAt(lastidx);
            if ((UntypedList)curns == null)
            {
                curns = new UntypedList();
                namespaceStack.InsertItem((UntypedList)curns, lastidx);
            }
            SessionHandler.CollectState<System.Collections.ArrayList, object>((curns as UntypedList), ns, 665, 764);
        }

        /// <summary>
        /// Searches scopes from innermost to outermost, and within a scope in declaration order,
        /// for an entry whose GetValue matches the prefix; a null prefix counts as empty. Returns
        /// null when no open scope declares it, and callers use GetName of the result as the
        /// resolved value.
        /// </summary>
        private NodeAttribute FindNamespace(string prefix)
        {
            if (prefix == null)
            {
                prefix = "";
            }
            int lastNode = namespaceStack.CountItems() - 1;
            while (lastNode >= 0)
            {
                object curns = (namespaceStack.PeekAt(lastNode) as UntypedList);
                if ((UntypedList)curns != null)
                {
                    for (int i = 0; i < (curns as UntypedList).CountItems(); i++)
                    {
                        object ns = (NodeAttribute)((curns as UntypedList).PeekAt(i));
                        if (TextHelper2.Matches<string, string>(prefix, ((NodeAttribute)ns).GetValue(), 126, 73))
                        {
                            return (NodeAttribute)ns;
                        }
                    }
                }
                lastNode--;
            }
            return null;
        }

        /// <summary>
        /// An entry whose x is the 'xml' prefix is handled like an uncached name. There, the 'xml'
        /// prefix maps to the fixed XML namespace string without a scope lookup, and unprefixed
        /// names resolve to an empty value.
        /// </summary>
        private NodeData NormalizeAttributeName(string iGj)
        {
            object cnache = LookupName(iGj);
            if ((NodeData)cnache != null && !TextHelper2.Matches<string, string>(((NodeData)cnache).x, "xml", 567, 512))
            {
                string pref = ResolveAttributePrefix(((NodeData)cnache).x);
                if (!Extensions.MatchesValue<string, string>(pref, ((NodeData)cnache).K, 4, 18))
                {
                    cnache = AddPrefix(iGj, ((NodeData)cnache).x, ((NodeData)cnache).A, pref);
                }
            }
            else
            {
                string localname = iGj;
                string normalizedname = "";
                string prefix = "";

                int chp = iGj.IndexOf(':');
                if (chp > 0)
                {
                    prefix = iGj.Substring(0, chp);
                    if (TextHelper2.Matches<string, string>(prefix, "xml", 567, 512))
                    {
                        normalizedname = "http://www.w3.org/XML/1998/namespace";
                    }
                    localname = iGj.Substring(chp + 1);
                }

                if (normalizedname.Length == 0)
                {
                    normalizedname = ResolveAttributePrefix(prefix);
                }
                cnache = AddPrefix(iGj, prefix, localname, normalizedname);
            }
            return (NodeData)cnache;
        }

        /// <summary>
        /// Single entry point for every character: both capture buffers get it first, a newline
        /// raises the line count, and position advances before ProcessChar, so handlers see
        /// position one past the current character.
        /// </summary>
        protected internal void AppendChar(char xtm)
        {
            if (captureBuffer != null)
            {
                captureBuffer.Append(xtm);
            }
            if (connectionHolder != null)
            {
                connectionHolder.Append(xtm);
            }
            if (xtm == '\n')
            {
                lineNumber++;
            }
            position++;
            ProcessChar(xtm);
        }

        /// <summary>
        /// States: 0 text, 8 just after markup, 2 after '&lt;', 1 tag name, 3 between attributes, 4
        /// attribute name, 5 after name and whitespace, 6 after '=', 7 unquoted value, 11 and 12
        /// quoted values. Then 13 end-tag name, 29 after it, 18 junk before '&gt;', 14 to 17 entity
        /// names, 21 '&lt;?', 22 '&lt;!', 19 '&lt;!-', 20 comment body, 30 and 31 after one and two
        /// '-', 23 declaration with 26 to 28 for quotes and brackets, 25 '&lt;![' keyword and 24
        /// its body.
        /// </summary>
        private void ProcessChar(char c)
        {
            switch (scan.Offset)
            {
                // Whitespace after markup is buffered. The first other character sends it through
                // OnCData, except that with preserve-whitespace on and a character other than '<'
                // it joins the following text.
                case 8:
                    if (IsWhitespace(c))
                    {
                        AppendText(c);
                        break;
                    }
                    if (c == '<' || !scan.IsEnabled)
                    {
                        FlushText(1);
                    }
                    scan.Offset = ESTATE_INTEXT;
                    ProcessTextChar(c);
                    break;
                case 0:
                    ProcessTextChar(c);
                    break;
                // Entity in text: with document capture off the reference is resolved and its
                // expansion added to the text, with capture on it is kept literally. An ending
                // character other than ';' is then processed again in text state, and the early
                // return keeps prevc from being set twice.
                case 14:
                    if (IsNameChar(c) || c == '#')
                    {
                        sb.Append(c);
                    }
                    else
                    {
                        if (!GetStringSetting())
                        {
                            EndEntityReference(c);
                            AppendText(scan.ResultSource.ToString());
                        }
                        else
                        {
                            AppendText('&');
                            AppendText(sb.ToString());
                            AppendText(c);
                            sb.SetLength(0);
                        }
                        scan.Offset = ESTATE_INTEXT;
                        if (c != ';')
                        {
                            ProcessChar(c);
                            return;
                        }
                    }
                    break;
                // Entity in an unquoted attribute value: always resolved and appended to the
                // value, then back to state 7.
                case 15:
                    if (IsNameChar(c) || c == '#')
                    {
                        sb.Append(c);
                    }
                    else
                    {
                        EndEntityReference(c);
                        scan.SecondarySource.Append(scan.ResultSource.ToString());
                        scan.Offset = 7;
                        if (c != ';')
                        {
                            ProcessChar(c);
                            return;
                        }
                    }
                    break;
                // Entity in a single-quoted value: resolved unless document capture is on, then
                // back to state 11.
                case 16:
                    if (IsNameChar(c) || c == '#')
                    {
                        sb.Append(c);
                    }
                    else
                    {
                        if (!GetStringSetting())
                        {
                            EndEntityReference(c);
                            scan.SecondarySource.Append(scan.ResultSource.ToString());
                        }
                        else
                        {
                            scan.SecondarySource.Append("&");
                            scan.SecondarySource.Append(sb.ToString());
                            scan.SecondarySource.Append(c);
                            sb.SetLength(0);
                        }
                        scan.Offset = 11;
                        if (c != ';')
                        {
                            ProcessChar(c);
                            return;
                        }
                    }
                    break;
                // Entity in a double-quoted value: always resolved, then back to state 12.
                case 17:
                    if (IsNameChar(c) || c == '#')
                    {
                        sb.Append(c);
                    }
                    else
                    {
                        EndEntityReference(c);
                        scan.SecondarySource.Append(scan.ResultSource.ToString());
                        scan.Offset = 12;
                        if (c != ';')
                        {
                            ProcessChar(c);
                            return;
                        }
                    }
                    break;
                // After '<?' everything up to '?>' is collected; the '?' already appended is
                // removed before EndXmlDeclaration.
                case 21:
                    if (c == '>' && prevc == '?')
                    {
                        if (scan.SecondarySource.Length > 0)
                        {
                            scan.SecondarySource.SetLength(scan.SecondarySource.Length - 1);
                        }
                        EndXmlDeclaration();
                        scan.Offset = 8;
                    }
                    else
                    {
                        scan.SecondarySource.Append(c);
                    }
                    break;
                // After '<!-' a second '-' starts the comment body with an empty buffer; anything
                // else makes this a declaration that keeps the '-' already collected.
                case 19:
                    if (c == '-')
                    {
                        scan.SecondarySource.SetLength(0);
                        scan.Offset = 20;
                    }
                    else
                    {
                        scan.Offset = 23;
                        scan.SecondarySource.Append(c);
                    }
                    break;
                // Comment body; a '-' is held back in state 30 until the next character shows
                // whether it ends the comment.
                case 20:
                    if (c == '-')
                    {
                        scan.Offset = 30;
                    }
                    else
                    {
                        scan.SecondarySource.Append(c);
                    }
                    break;
                // One '-' seen in a comment: a second ends the body; otherwise the held '-' is
                // written back along with this character, so 'a-b' survives intact.
                case 30:
                    if (c == '-')
                    {
                        if (!GetStringSetting())
                        {
                            EndComment();
                        }
                        scan.Offset = 31;
                    }
                    else
                    {
                        scan.SecondarySource.Append(prevc);
                        scan.SecondarySource.Append(c);
                        scan.Offset = 20;
                    }
                    break;
                // After '--' only '>' is allowed (code 204 otherwise), unless the HTML comment
                // rules skip or restart. With document capture on, the comment event waits until
                // here, so the captured text already includes '-->'.
                case 31:
                    if (htmlComments)
                    {
                        if (c == '-')
                        {
                            scan.Offset = 19;
                            break;
                        }
                        if (SignerInfoParser.IsDelimiter(c, 929, 972))
                        {
                            break;
                        }
                    }
                    if (c != '>')
                    {
                        throw new ProtocolException(ERR_PROPS_PARSESTATE_INVALID, "Invalid XML: extra characters in comment declaration.");
                    }
                    if (GetStringSetting())
                    {
                        EndComment();
                    }
                    scan.Offset = 8;
                    break;
                // After '<![': a second '[' starts the body, while ']>' ends a section with no
                // body.
                case 25:
                    if (c == '[')
                    {
                        scan.Offset = 24;
                    }
                    else
                    {
                        if (c == '>' && prevc == ']')
                        {
                            scan.SecondarySource.SetLength(scan.SecondarySource.Length - 1);
                            EndCData();
                            scan.Offset = 0;
                        }
                        else
                        {
                            scan.SecondarySource.Append(c);
                        }
                    }
                    break;
                // Section body, which starts empty because '!' flushed the text buffer. ']]>' ends
                // it, and the two ']' already in PrimarySource are cut before EndCData; text state
                // 0 follows, not 8.
                case 24:
                    if (c == '>' && prevc == ']' && prevprevc == ']')
                    {
                        scan.PrimarySource.SetLength(scan.PrimarySource.Length - 2);
                        EndCData();
                        scan.Offset = 0;
                    }
                    else
                    {
                        scan.PrimarySource.Append(c);
                    }
                    break;
                // After '<!': '[' leads to a section and '-' toward a comment, '>' ends an empty
                // declaration without any event, and anything else starts a declaration such as
                // DOCTYPE.
                case 22:
                    if (c == '[')
                    {
                        scan.Offset = 25;
                    }
                    else
                    {
                        if (c == '-')
                        {
                            scan.SecondarySource.Append(c);
                            scan.Offset = 19;
                        }
                        else
                        {
                            if (c == '>')
                            {
                                scan.Offset = 8;
                            }
                            else
                            {
                                scan.Offset = 23;
                                scan.SecondarySource.Append(c);
                            }
                        }
                    }
                    break;
                // Declaration body: '>' ends it unless inside quotes or brackets, which states 26
                // to 28 track until the matching quote or ']'. So '<!DOCTYPE a [<!ENTITY x "y">]>'
                // ends only at the final '>'. Every character, delimiters included, is kept.
                case 23:
                    if (c == '>')
                    {
                        scan.Offset = 8;
                        EndDoctype();
                        break;
                    }
                    if (c == '[')
                    {
                        scan.Offset = 28;
                    }
                    else
                    {
                        if (c == '"')
                        {
                            scan.Offset = 27;
                        }
                        else
                        {
                            if (c == '\'')
                            {
                                scan.Offset = 26;
                            }
                        }
                    }
                    scan.SecondarySource.Append(c);
                    break;
                case 28:
                    if (c == ']')
                    {
                        scan.Offset = 23;
                    }
                    scan.SecondarySource.Append(c);
                    break;
                case 26:
                    if (c == '\'')
                    {
                        scan.Offset = 23;
                    }
                    scan.SecondarySource.Append(c);
                    break;
                case 27:
                    if (c == '"')
                    {
                        scan.Offset = 23;
                    }
                    scan.SecondarySource.Append(c);
                    break;
                // After '<', lastCountB is set again to that '<' offset, now position minus 2. A
                // character that cannot begin markup turns the '<' into text, so 'a < b' stays
                // text.
                case 2:
                    lastCountB = position - 2;
                    if (!(IsNameStartChar(c) || c == '/' || c == '?' || c == '!'))
                    {
                        AppendText('<');
                        scan.Offset = 0;
                        ProcessChar(c);
                        return;
                    }
                    scan.Offset = ESTATE_PROBEMARKUP;
                    if (!ProcessMarkupChar(c))
                    {
                        return;
                    }
                    break;
                // In a tag name; a false result means the character was already re-run as text, so
                // the rest of this call is skipped.
                case 1:
                    if (!ProcessMarkupChar(c))
                    {
                        return;
                    }
                    break;
                // Between attributes: whitespace and '/' are skipped, '>' ends the tag
                // (self-closing when the previous character was '/'), and any other character
                // starts an attribute name.
                case 3:
                    if (IsWhitespace(c) || c == '/')
                    {
                        break;
                    }
                    if (c == '>')
                    {
                        if (prevc == '/')
                        {
                            CloseEmptyElement();
                        }
                        else
                        {
                            OpenElement(notSelfClosing);
                        }
                        scan.Offset = 8;
                    }
                    else
                    {
                        scan.SecondarySource.Append(c);
                        scan.Offset = 4;
                    }
                    break;
                // Attribute name: whitespace moves to state 5 and '=' expects a value, while '>'
                // or '/' end a value-less attribute, which gets an empty value. '/' returns to
                // state 3 so the following '>' sees prevc '/'.
                case 4:
                    if (IsWhitespace(c) || c == '>' || c == '=' || c == '/')
                    {
                        EndAttributeName();
                        if (IsWhitespace(c))
                        {
                            scan.Offset = 5;
                            break;
                        }
                        if (c != '=')
                        {
                            this.EndAttribute();
                        }
                        if (c == '>')
                        {
                            if (prevc == '/')
                            {
                                CloseEmptyElement();
                            }
                            else
                            {
                                OpenElement(notSelfClosing);
                            }
                            scan.Offset = 8;
                        }
                        else
                        {
                            scan.Offset = (c == '=') ? 6 : 3;
                        }
                    }
                    else
                    {
                        scan.SecondarySource.Append(c);
                    }
                    break;
                // After a name and whitespace, '=' still introduces a value; anything else ends
                // the value-less attribute, and a character other than '>' starts the next name.
                case 5:
                    if (IsWhitespace(c))
                    {
                        break;
                    }
                    switch (c)
                    {
                        case '>':
                            this.EndAttribute();
                            if (prevc == '/')
                            {
                                CloseEmptyElement();
                            }
                            else
                            {
                                OpenElement(notSelfClosing);
                            }
                            scan.Offset = 8;
                            break;
                        case '=':
                            scan.Offset = 6;
                            break;
                        default:
                            this.EndAttribute();
                            scan.SecondarySource.Append(c);
                            scan.Offset = 4;
                            break;
                    }
                    break;
                // After '=': quotes pick the quoted states, '&' an entity and anything else an
                // unquoted value. '>' here means a missing value: code 204 when validating,
                // otherwise the attribute is kept empty.
                case 6:
                    if (IsWhitespace(c))
                    {
                        break;
                    }
                    switch (c)
                    {
                        case '>':
                            if (scan.IsValid)
                                throw new ProtocolException(ERR_PROPS_PARSESTATE_INVALID,
                                       "Invalid XML markup.");
                            this.EndAttribute();
                            if (prevc == '/')
                            {
                                CloseEmptyElement();
                            }
                            else
                            {
                                OpenElement(notSelfClosing);
                            }
                            scan.Offset = 8;
                            break;
                        case '\'':
                            scan.Offset = 11;
                            break;
                        case '"':
                            scan.Offset = 12;
                            break;
                        case '&':
                            sb.SetLength(0);
                            scan.Offset = 15;
                            break;
                        default:
                            scan.SecondarySource.Append(c);
                            scan.Offset = 7;
                            break;
                    }
                    break;
                // An unquoted value ends at whitespace or '>'; for 'a=1/>' the trailing '/' is cut
                // from the value so the tag still closes as empty.
                case 7:
                    if (c == '&')
                    {
                        sb.SetLength(0);
                        scan.Offset = 15;
                    }
                    else
                    {
                        if (IsWhitespace(c) || c == '>')
                        {
                            if (c == '>' && prevc == '/')
                            {
                                scan.SecondarySource.SetLength(scan.SecondarySource.Length - 1);
                            }
                            this.EndAttribute();
                            if (c == '>')
                            {
                                if (prevc == '/')
                                {
                                    CloseEmptyElement();
                                }
                                else
                                {
                                    OpenElement(notSelfClosing);
                                }
                                scan.Offset = 8;
                            }
                            else
                            {
                                scan.Offset = 3;
                            }
                        }
                        else
                        {
                            scan.SecondarySource.Append(c);
                        }
                    }
                    break;
                // Quoted values run to the matching quote; the other quote character and '>' stay
                // part of the value.
                case 11:
                    switch (c)
                    {
                        case '&':
                            sb.SetLength(0);
                            scan.Offset = 16;
                            break;
                        case '\'':
                            this.EndAttribute();
                            scan.Offset = 3;
                            break;
                        default:
                            scan.SecondarySource.Append(c);
                            break;
                    }
                    break;
                case 12:
                    switch (c)
                    {
                        case '&':
                            sb.SetLength(0);
                            scan.Offset = 17;
                            break;
                        case '"':
                            this.EndAttribute();
                            scan.Offset = 3;
                            break;
                        default:
                            scan.SecondarySource.Append(c);
                            break;
                    }
                    break;
                // End-tag name: right after '</', a character that cannot start a name turns '</'
                // back into text. Otherwise name characters are collected, and the first other
                // character is re-run in state 29.
                case 13:
                    if (prevc == '/' && !IsNameStartChar(c))
                    {
                        AppendText("</");
                        scan.Offset = 0;
                        ProcessChar(c);
                    }
                    else
                    {
                        if (IsNameChar(c))
                        {
                            scan.SecondarySource.Append(c);
                        }
                        else
                        {
                            scan.Offset = 29;
                            ProcessChar(c);
                        }
                    }
                    break;
                // Whitespace after the name is skipped. A filtered-out name is replayed as the
                // text '</name'; otherwise the element closes, and any character other than '>'
                // leads to state 18.
                case 29:
                    if (!IsWhitespace(c))
                    {
                        if (!MatchesFilter(scan.SecondarySource))
                        {
                            AppendText("</");
                            AppendText(scan.SecondarySource.ToString());
                            scan.Offset = 0;
                            ProcessChar(c);
                            return;
                        }
                        CloseElement(notSelfClosing);
                        scan.Offset = (c != '>') ? 18 : 8;
                    }
                    break;
                // Characters between an end-tag name and '>' are an error when validating and are
                // skipped otherwise; '>' returns to text state 0.
                case 18:
                    if (scan.IsValid)
                    {
                        throw new ProtocolException(ERR_PROPS_PARSESTATE_INVALID, "Invalid XML markup.");
                    }
                    if (c == '>')
                    {
                        scan.Offset = 0;
                    }
                    break;
                default:
                    break;
            }

            // Updated after the state's work, so the handlers above see the character before c in
            // prevc.
            prevprevc = prevc;
            prevc = c;
            if (wantCheckPendingException)
            {
                ThrowPendingErrors();
            }
        }

        /// <summary>
        /// Text state: '&amp;' starts an entity name, while '&lt;' records its offset, flushes text
        /// split at trailing whitespace and starts markup. A newline may flush line by line.
        /// </summary>
        private void ProcessTextChar(char c)
        {
            switch (c)
            {
                case '&':
                    sb.SetLength(0);
                    scan.Offset = 14;
                    break;
                case '<':
                    lastCountB = position - 1;
                    FlushText(2);
                    scan.SecondarySource.SetLength(0);
                    scan.Offset = 2;
                    break;
                case '\n':
                    AppendText(c);
                    if (flushOnNewLine)
                    {
                        FlushText(3);
                    }
                    break;
                default:
                    AppendText(c);
                    break;
            }
        }

        /// <summary>
        /// Name characters extend the tag name; '!' and '?' flush text and start declarations or
        /// instructions, and '/' right after '&lt;' starts an end tag. Any other character ends the
        /// name: inside SCRIPT, or when the filter rejects it, '&lt;name' is replayed as text and
        /// false returned. Otherwise the tag starts, so '&lt;a/&gt;' reaches state 3 on '/' and
        /// closes as empty at '&gt;'.
        /// </summary>
        private bool ProcessMarkupChar(char c)
        {
            if (IsNameChar(c))
            {
                scan.SecondarySource.Append(c);
                return true;
            }
            if (c == '!')
            {
                scan.SecondarySource.SetLength(0);
                FlushText(0);
                scan.Offset = 22;
                return true;
            }
            if (c == '?')
            {
                scan.SecondarySource.SetLength(0);
                FlushText(0);
                scan.Offset = 21;
                return true;
            }
            if (c == '/' && prevc == '<')
            {
                scan.Offset = 13;
                return true;
            }
            if (hasSeenScript)
            {
                AppendText('<');
                AppendText(scan.SecondarySource.ToString());
                scan.Offset = 0;
                ProcessChar(c);
                return false;
            }
            if (!MatchesFilter(scan.SecondarySource))
            {
                AppendText('<');
                AppendText(scan.SecondarySource.ToString());
                scan.Offset = 0;
                ProcessChar(c);
                return false;
            }
            StartElementTag();
            if (c == '>')
            {
                if (prevc == '/')
                {
                    CloseEmptyElement();
                }
                else
                {
                    OpenElement(notSelfClosing);
                }
                scan.Offset = 8;
            }
            else
            {
                scan.Offset = 3;
            }
            return true;
        }

        /// <summary>
        /// Each handler below forwards to a reader method with a different name, for example OnText
        /// calls OnStartDocument; follow the calls, not the names, when matching events to reader
        /// methods.
        /// </summary>
        public void OnText(string eventString)
        {
            if (reader != null)
            {
                reader.OnStartDocument(eventString);
            }
        }

        public void OnStartElement(string szv, string @out)
        {
            if (reader != null)
            {
                reader.OnEndElement(szv, @out);
            }
        }

        public void OnAttribute(string text)
        {
            if (reader != null)
            {
                reader.OnComment(text);
            }
        }

        public void OnCData(string text)
        {
            if (reader != null)
            {
                reader.OnEntityReference(text);
            }
        }

        /// <summary>
        /// Passes the expansion in a one-element array so the reader can replace it; the builder is
        /// then reset to whatever element 0 holds, and callers read the result from there.
        /// </summary>
        public void OnEntity(string oC, TextBuilder esTextWithSpecialChars)
        {
            if (reader != null)
            {
                object txJva = new string[1];
                ((string[])txJva)[0] = esTextWithSpecialChars.ToString();
                object txJ = (string[])txJva;
                reader.OnAttributeList(oC, (string[])txJ);
                esTextWithSpecialChars.SetLength(0);
                esTextWithSpecialChars.Append(((object)txJ as string[])[0]);
            }
        }

        public void NotifyStartElement(string xty, string ss_, string ua, bool vBxzx)
        {
            if (reader != null)
            {
                reader.OnStartElement(xty, ss_, ua, vBxzx);
            }
        }

        public void NotifyEndElement(string xuC, string tiQy, string ue, bool fbM)
        {
            if (reader != null)
            {
                reader.ProcessEntry(xuC, tiQy, ue, fbM);
            }
        }

        public void OnProcessingInstruction(string text)
        {
            if (reader != null)
            {
                reader.OnXmlDeclaration(text);
            }
        }

        public void OnComment(string text)
        {
            if (reader != null)
            {
                reader.OnEndDocument(text);
            }
        }

        public void OnDocType(string atw, string cpJ7)
        {
            if (reader != null)
            {
                reader.OnCData(atw, cpJ7);
            }
        }

        public void OnDeclaration(string text)
        {
            if (reader != null)
            {
                reader.OnDoctype(text);
            }
        }

        /// <summary>
        /// Errors go to the reader's NotifyRecordUpdated and are dropped when no reader is set.
        /// </summary>
        public override void OnError(int uRj, string mbc)
        {
            if (reader != null)
            {
                reader.NotifyRecordUpdated(uRj, mbc);
            }
        }

        public void Reset()
        {
        }
    }
}
