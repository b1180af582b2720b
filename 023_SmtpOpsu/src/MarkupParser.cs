/*
 * Scans markup text incrementally and turns it into handler events, optionally also building a
 * tree of NavigationNode objects. AppendText and AppendChars add input to Buffer and call Scan,
 * whose ScanTo loop reads one character at a time and keeps its state code in state.Length, while
 * index fields such as tokenStart, textStart and segmentStart mark token, character-data and
 * markup ranges in Buffer. When a construct ends, helpers such as StartElement, EndAttribute or
 * CommentEnd read those ranges and forward the result through the Report methods to the
 * IMailBuilder given at construction. Strict mode also tracks open elements, namespace scopes and
 * element locations, and throws SmtpException on mismatches. Restart and CheckEndState flush
 * character data still pending when input ends.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace SmtpOpsu
{
    /// <summary>
    /// Instances share only the static CharFlags table; EnableLeadingDigits switches an instance to
    /// a private copy before changing it.
    /// </summary>
    internal sealed class MarkupParser : CodecBase
    {
        /// <summary>
        /// RE to read the name/value pairs of an xml declaration.
        /// </summary>
        private static RegexPattern regexNameValidate;

        /// <summary>
        /// A look up table that stores bit flags for each character: 1 whitespace, 2 name start, 4 name char.
        /// </summary>
        public static byte[] CharFlags;

        /// <summary>
        /// Interned name of the tag whose attributes are being read; StartElement, EmptyElement and
        /// EndElement(true) use it.
        /// </summary>
        private string elementName;
        /// <summary>
        /// Holds the input being scanned. Every index field below points into it, and
        /// AppendToBuffer shifts them all when it drops consumed text.
        /// </summary>
        protected internal StringBuilder Buffer;
        /// <summary>
        /// Set to true by SetFragmentMode(true); turns on namespace resolution, the OpenElements
        /// balance checks and the errors thrown for malformed markup.
        /// </summary>
        private bool strict;
        /// <summary>
        /// When set, elements become NavigationNode objects linked under currentNode, and entity
        /// references are decoded.
        /// </summary>
        private bool buildDom;
        /// <summary>
        /// When true, input is only appended to Buffer and never trimmed; when false,
        /// AppendToBuffer discards text that has already been scanned.
        /// </summary>
        private bool cacheContent;
        /// <summary>
        /// Names of open elements, filled only in strict mode and checked and popped by EndElement.
        /// </summary>
        protected internal ExtendedArrayList OpenElements;
        /// <summary>
        /// In strict mode one scope is pushed per element by BeginElementName and popped in
        /// EndElement; prefix lookups search it.
        /// </summary>
        private NamespaceScopes namespaceScopes;
        /// <summary>
        /// Namespaces recorded while state.IsDefinite is set; the list is handed to each
        /// NavigationNode that is created.
        /// </summary>
        protected internal ExtendedArrayList NamespaceBindings;
        private bool resolveXPathOnSet;
        protected internal ExtendedArrayList Attributes;
        /// <summary>
        /// Innermost open node when buildDom is set; after the last end tag it stays on the root,
        /// which has no parent.
        /// </summary>
        protected internal NavigationNode currentNode;
        protected internal NavigationNode pendingTextNode;
        /// <summary>
        /// Result of the last ResolveNode call, returned again for a repeated absolute path.
        /// </summary>
        private NavigationNode lastResolvedNode;
        private bool reportLineBreaks;
        /// <summary>
        /// Set by a SCRIPT start tag; while it is set, case 1 of ScanTo treats start tags as
        /// character data.
        /// </summary>
        private bool inScript;
        private bool errorOnEmptyAttr;
        /// <summary>
        /// Index of the next character ScanTo reads.
        /// </summary>
        private int position;
        /// <summary>
        /// segmentStart..segmentEnd is the raw markup of the last construct, which GetMarkupText
        /// returns; segmentStart also tells AppendToBuffer how much it may discard.
        /// </summary>
        private int segmentStart;
        private int segmentEnd;
        /// <summary>
        /// Start of the current name, value or section token; the token ends at base.I.
        /// </summary>
        private int tokenStart;
        /// <summary>
        /// Index just after '&amp;'; the entity name runs from here to state.Offset.
        /// </summary>
        private int entityStart;
        /// <summary>
        /// Index of the '&lt;' of the latest tag; it becomes a node boundary in the tree.
        /// </summary>
        private int tagStart;
        private bool allowLeadingDigit;
        /// <summary>
        /// When false, element names reach the handler without their prefix outside strict mode.
        /// </summary>
        private bool keepPrefixes;
        /// <summary>
        /// When set, ResolveEntity does not give the handler a chance to replace an entity's value.
        /// </summary>
        private bool suppressEntityEvents;
        /// <summary>
        /// A value of 1 makes ResolveEntity decode entities even without buildDom.
        /// </summary>
        private int entityMode;
        /// <summary>
        /// Locations of open elements in strict mode, pushed by LocateElement on a start tag and
        /// popped on the matching end tag; AddNamespace fills in their Directory while elements are
        /// open.
        /// </summary>
        private Stack<NodeLocation> locationStack;
        /// <summary>
        /// Shared scanner record. Length holds the ScanTo state code, Offset the end of the current
        /// entity name, HasValue whether an attribute value holds entity references, Buffer the
        /// value built so far, Tag the name intern pool, and Text the last resolved path. The flags
        /// IsConstructed, IsDefinite, IsIndefinite and IsValid switch individual behaviours.
        /// </summary>
        private TbsCertificate.CertificateFields state;
        /// <summary>
        /// Points at the shared CharFlags until CopyCharFlags gives this parser its own table.
        /// </summary>
        private byte[] charFlags;
        private IMailBuilder mailBuilder;
        private string currentName;
        private string sf;
        /// <summary>
        /// Encoding value taken from the last xml declaration by XmlDeclarationEnd.
        /// </summary>
        private string declaredEncoding;
        /// <summary>
        /// Start of pending character data; the data runs to base.j.
        /// </summary>
        private int textStart;
        /// <summary>
        /// Bit 1 makes unknown attribute prefixes non-fatal, bit 2 does the same for element
        /// prefixes; the default of 3 sets both.
        /// </summary>
        private int prefixFlags;
        /// <summary>
        /// When true, Scan raises the errors the base class recorded during each scan.
        /// </summary>
        private bool checkPendingException;

        /// <summary>
        /// Initializes the static look up table covering all char values.
        /// </summary>
        static MarkupParser()
        {
            regexNameValidate = new RegexPattern("(\\w*)=(\"|\')?((?:(?<=\')[^\']*)|(?:(?<=\")[^\"]*)|[\\w]*)\\2?");

            CharFlags = new byte[65536];
            // The space character and the control codes 9, 10, 12 and 13 get bit 1 (whitespace).
            CharFlags[' '] |= (byte)1;
            CharFlags[9] |= (byte)1;
            CharFlags[10] |= (byte)1;
            CharFlags[13] |= (byte)1;
            CharFlags[12] |= (byte)1;

            // Colon, underscore, A-Z, a-z and the listed code point ranges get both bit 2 and bit
            // 4; code points in the gaps between the ranges get neither bit.
            CharFlags[':'] |= (byte)6;
            CharFlags['_'] |= (byte)6;
            for (int index = 65; index <= 90; ++index)
                CharFlags[index] |= (byte)6;
            for (int index = 97; index <= 122; ++index)
                CharFlags[index] |= (byte)6;
            for (int index = 192; index <= 214; ++index)
                CharFlags[index] |= (byte)6;
            for (int index = 216; index <= 246; ++index)
                CharFlags[index] |= (byte)6;
            for (int index = 248; index <= 767; ++index)
                CharFlags[index] |= (byte)6;
            for (int index = 880; index <= 893; ++index)
                CharFlags[index] |= (byte)6;
            for (int index = 895; index <= 8191; ++index)
                CharFlags[index] |= (byte)6;
            for (int index = 8204; index <= 8205; ++index)
                CharFlags[index] |= (byte)6;
            for (int index = 8304; index <= 8591; ++index)
                CharFlags[index] |= (byte)6;
            for (int index = 11264; index <= 12271; ++index)
                CharFlags[index] |= (byte)6;
            for (int index = 12289; index <= 55295; ++index)
                CharFlags[index] |= (byte)6;
            for (int index = 63744; index <= 64975; ++index)
                CharFlags[index] |= (byte)6;
            for (int index = 65008; index <= 65533; ++index)
                CharFlags[index] |= (byte)6;

            // These codes only continue a name (bit 4): 45, 46, 183, the digits 48-57 and the
            // ranges 768-879 and 8255-8256. A name starting with one of them is rejected in state
            // 2, unless EnableLeadingDigits has added bit 2 to the digits.
            CharFlags[45] |= (byte)4;
            CharFlags[46] |= (byte)4;
            CharFlags[183] |= (byte)4;
            for (int index = 48; index <= 57; ++index)
                CharFlags[index] |= (byte)4;
            for (int index = 768; index <= 879; ++index)
                CharFlags[index] |= (byte)4;
            for (int index = 8255; index <= 8256; ++index)
                CharFlags[index] |= (byte)4;
        }

        /// <summary>
        /// Creates a xml Parser.
        /// </summary>
        /// <param name="handler">receives the events of the parser when it is an IMailBuilder.</param>
        /// <param name="owner">passed on to the base class.</param>
        public MarkupParser(object handler, object owner)
            : base(owner)
        {
            // state must exist before the assignments below, which set its members one by one.
            state = new TbsCertificate.CertificateFields();
            charFlags = CharFlags;
            state.Length = 0;
            state.Tag = null;
            elementName = null;
            currentName = null;
            Buffer = null;
            strict = false;
            buildDom = false;
            cacheContent = true;
            state.IsConstructed = false;
            OpenElements = null;
            NamespaceBindings = null;
            state.IsDefinite = true;
            sf = "";
            resolveXPathOnSet = true;
            Attributes = null;
            currentNode = null;
            pendingTextNode = null;
            prefixFlags = 3;
            reportLineBreaks = true;
            inScript = false;
            base.B = false;
            errorOnEmptyAttr = false;
            position = 0;
            state.Buffer = new TextBuilder();
            state.HasValue = false;
            mailBuilder = null;
            checkPendingException = true;
            allowLeadingDigit = false;
            state.IsIndefinite = false;
            keepPrefixes = true;
            suppressEntityEvents = false;
            state.IsValid = false;
            entityMode = 0;
            declaredEncoding = "";
            locationStack = new Stack<NodeLocation>();
            // A handler of any other type is ignored, and every Report method then does nothing.
            if (handler is IMailBuilder)
                mailBuilder = (IMailBuilder)handler;
            // Initialize comes last: it allocates the collections and calls ResetState, which
            // overwrites the position fields and the Buffer set above.
            Initialize();
        }

        /// <summary>
        /// Releases all ressources held by this parser.
        /// </summary>
        public override void DisposeResources(bool disposing)
        {
            // Buffer and the collections are null afterwards, so the parser must not be fed more
            // input.
            OpenElements = null;
            namespaceScopes = null;
            Attributes = null;
            NamespaceBindings = null;
            state.Tag = null;
            currentNode = null;
            pendingTextNode = null;
            Buffer = null;
            base.DisposeResources(disposing);
        }

        //-- Properties Implementations ------------------------------------------------
        protected internal override string ApplyConfig(ConfigSource filter)
        {
            // Each option follows one pattern. A bare filter (no value) returns the current
            // setting as text such as "True". A filter with a value applies it and returns an
            // empty string. Names not listed here go to the base class.
            string status;
            if (filter.NameEquals("IgnoreBadAttributePrefixes"))
            {
                if (!filter.IsBare())
                {
                    status = ""; SetIgnoreBadAttributePrefixes(filter.AsBool());
                }
                else
                {
                    // IsMonoRuntime reports bit 1 of prefixFlags, the bit that
                    // SetIgnoreBadAttributePrefixes sets.
                    status = "" + IsMonoRuntime();
                }
            }
            else if (filter.NameEquals("IgnoreBadElementPrefixes"))
            {
                if (!filter.IsBare())
                {
                    status = ""; SetIgnoreBadElementPrefixes(filter.AsBool());
                }
                else
                {
                    status = "" + IgnoreBadElementPrefixes();
                }
            }
            else if (filter.NameEquals("CacheContent"))
            {
                if (!filter.IsBare())
                {
                    status = ""; SetReportingText(filter.AsBool());
                }
                else
                {
                    status = "" + IsReportingText();
                }
            }
            else if (filter.NameEquals("HTMLComments"))
            {
                if (!filter.IsBare())
                {
                    // State 31 of ScanTo reads this flag to accept HTML-style comment endings.
                    status = ""; state.IsConstructed = filter.AsBool();
                }
                else
                {
                    status = "" + state.IsConstructed;
                }
            }
            else if (filter.NameEquals("ResolveXPathOnSet"))
            {
                if (!filter.IsBare())
                {
                    status = ""; resolveXPathOnSet = filter.AsBool();
                }
                else
                {
                    status = "" + resolveXPathOnSet;
                }
            }
            else if (filter.NameEquals("CustomNamespace"))
            {
                // CustomNamespace can only be written; a bare query returns an empty string.
                status = "";
                if (!filter.IsBare())
                {
                    AddNamespace(filter.GetValueText());
                }
            }
            else if (filter.NameEquals("PreserveWhitespace"))
            {
                if (!filter.IsBare())
                {
                    // FlushText and ScanTo use this flag to decide whether whitespace around tags
                    // is kept as character data.
                    status = ""; base.B = filter.AsBool();
                }
                else
                {
                    status = "" + base.B;
                }
            }
            else
            {
                if (filter.NameEquals("ErrorOnEmptyAttr"))
                {
                    if (!filter.IsBare())
                    {
                        status = "";
                        errorOnEmptyAttr = filter.AsBool();
                    }
                    else
                        status = "" + errorOnEmptyAttr;
                }
                else if (filter.NameEquals("HasXPath") && !filter.IsBare())
                {
                    // HasXPath needs a path as its value; a bare HasXPath falls through to the
                    // base class.
                    status = "" + HasNode(filter.GetValueText());
                }
                else if (filter.NameEquals("CheckPendingException"))
                {
                    if (!filter.IsBare())
                    {
                        status = "";
                        checkPendingException = filter.AsBool();
                    }
                    else
                        status = "" + checkPendingException;
                }

                else if (filter.NameEquals("AllowLeadingDigit"))
                {
                    if (!filter.IsBare())
                    {
                        status = "";
                        EnableLeadingDigits(filter.AsBool());
                    }
                    else
                        status = "" + IsLeadingDigitAllowed();
                }

                else if (filter.NameEquals("XContents") && filter.IsBare())
                {
                    // XContents and RawText are read-only; given a value, they go to the base
                    // class.
                    status = IsPlatformBypassed();
                }
                else if (filter.NameEquals("RawText") && filter.IsBare())
                {
                    status = GetMarkupText();
                }
                else
                {
                    status = base.ApplyConfig(filter);
                }
            }
            return status;
        }

        /// <summary>
        /// Declares a namespace given as "prefix:uri".
        /// </summary>
        public void AddNamespace(string name)
        {
            // Splits at the first colon, so "p:urn:x:y" gives prefix "p" and uri "urn:x:y"; a name
            // without a colon is ignored.
            int index = name.IndexOf(":");
            if (index > -1)
            {
                string prefix = name.Substring(0, index);
                string uri = name.Substring(index + 1);
                NamespaceNode qname = new NamespaceNode(uri, prefix);
                if (state.IsDefinite == true)
                {
                    NamespaceBindings.Add(qname);
                }
                // While elements are open, the namespace fills in their locations that use the
                // prefix and have no Directory yet. Only when no element is open is it added to
                // namespaceScopes.
                int count = locationStack.Count;
                if (count > 0)
                {
                    foreach (NodeLocation location in locationStack)
                    {
                        if (location.Uri == prefix && location.Directory == "")
                            location.Directory = uri;
                    }
                }
                else
                    namespaceScopes.AddNamespace(qname);
            }
        }

        /// <summary>
        /// Wether to ignore namespaces for prefixes on attributes that haven't been defined.
        /// </summary>
        public void SetIgnoreBadAttributePrefixes(bool status)
        {
            // From the default prefixFlags of 3, passing false gives 3 & ~1 = 2, and passing true
            // again gives 2 | 1 = 3; bit 2 is left alone.
            prefixFlags = (status ? (prefixFlags | 1) : (prefixFlags & ~1));
        }

        /// <summary>
        /// Whether this parser is ignoring namespaces for prefixes on attributes that haven't been defined.
        /// </summary>
        public bool IsMonoRuntime()
        {
            return ((prefixFlags & 1) != 0);
        }

        /// <summary>
        /// Wether to ignore namespaces for prefixes on elements that haven't been defined.
        /// </summary>
        public void SetIgnoreBadElementPrefixes(bool status)
        {
            prefixFlags = (status ? (prefixFlags | 2) : (prefixFlags & ~2));
        }

        /// <summary>
        /// Whether this parser is ignoring namespaces for prefixes on elements that haven't been defined.
        /// </summary>
        public bool IgnoreBadElementPrefixes()
        {
            return ((prefixFlags & 2) != 0);
        }

        /// <summary>
        /// Retrieves the raw markup of the current segment.
        /// </summary>
        public string GetMarkupText()
        {
            // The range is only meaningful while Buffer still holds it, which AppendToBuffer can
            // change when cacheContent is off.
            return Buffer.ToString(segmentStart, segmentEnd - segmentStart);
        }

        /// <summary>
        /// Retrieves the pending character data.
        /// </summary>
        public string GetSegmentText()
        {
            // FlushText advances textStart to base.j after each report, so this returns only text
            // that has not been reported yet.
            return Buffer.ToString(textStart, base.j - textStart);
        }

        /// <summary>
        /// Retrieves the text of the current token.
        /// </summary>
        public string GetTokenText()
        {
            // ScanTo sets tokenStart and base.I before it calls each helper that reads a token.
            return Buffer.ToString(tokenStart, base.I - tokenStart);
        }

        /// <summary>
        /// Retrieves the value of the current attribute, including resolved entity references.
        /// </summary>
        public string GetCharacterDataText()
        {
            string result;
            // When the value holds entities, state.Buffer has the value up to the last one and the
            // tail tokenStart..base.I is appended. For x="a&amp;b" with decoding on, "a" and "&"
            // are stored at ';', then "b" is added here, giving "a&b". Each call appends the tail
            // again, so EndAttribute calls it once per attribute.
            if (state.HasValue)
            {
                if (tokenStart < base.I)
                {
                    state.Buffer.Append(Buffer.ToString(tokenStart, base.I - tokenStart));
                }
                result = state.Buffer.ToString();
            }
            else
            {
                // A value without entities is read straight from Buffer; when base.I is not past
                // tokenStart, as for a missing value, the result is empty.
                result = base.I <= tokenStart ? "" : Buffer.ToString(tokenStart, base.I - tokenStart);
            }
            return result;
        }

        /// <summary>
        /// Returns a substring from the buffer that is being parsed.
        /// </summary>
        /// <param name="start">Starting character index for the substring.</param>
        /// <param name="end">Ending character index for the substring.</param>
        /// <returns>Substring from the parser data source.</returns>
        public string GetSubstring(int start, int end)
        {
            // end is exclusive; an end before start makes StringBuilder.ToString throw
            // ArgumentOutOfRangeException.
            return Buffer.ToString(start, end - start);
        }

        private void Initialize()
        {
            // Runs once, from the constructor; later resets go through ResetState, which clears
            // these collections instead of reallocating them.
            OpenElements = new ExtendedArrayList();
            namespaceScopes = new NamespaceScopes();
            Attributes = new ExtendedArrayList();
            NamespaceBindings = new ExtendedArrayList();
            ResetState();
        }

        private void ResetState()
        {
            // Puts the scanner back in state 0 at index 0 and replaces Buffer and the intern pool,
            // so earlier input and interned names are dropped.
            state.Length = 0;
            inScript = false;
            elementName = "";
            currentName = "";
            position = 0;
            tagStart = 0;
            segmentStart = 0;
            segmentEnd = 0;
            textStart = 0;
            base.j = 0;
            tokenStart = 0;
            base.I = 0;
            entityStart = 0;
            state.Offset = 0;
            OpenElements.Clear();
            namespaceScopes.Reset();
            currentNode = null;
            pendingTextNode = null;
            Attributes.Clear();
            NamespaceBindings.Clear();
            state.Tag = new StringInternPool();
            Buffer = new StringBuilder();
            SetStringValue("utf-8");
        }

        public void WriteText(string text)
        {
            // Behaves exactly like AppendText.
            AppendText(text);
        }

        public void ThrowPendingErrors()
        {
            // Flushes pending text and resets the parser, exactly like Restart.
            Restart();
        }

        public void SetReportingText(bool status)
        {
            cacheContent = status;
        }

        public bool IsReportingText()
        {
            return cacheContent;
        }

        internal void AddAttribute(string name, string namespaceUri, string prefix, string value)
        {
            Attributes.Add(new XmlAttribute(name, namespaceUri, prefix, value));
        }

        public bool IsLeadingDigitAllowed()
        {
            return allowLeadingDigit;
        }

        /// <summary>
        /// Whether element and attribute names may begin with a digit.
        /// </summary>
        public void EnableLeadingDigits(bool allow)
        {
            if (allow)
            {
                // Copies the table first, so the bit added to the digits 48-57 changes only this
                // parser's table and not the static CharFlags.
                CopyCharFlags();
                for (int index = 48; index < 58; index++)
                    charFlags[index] |= 2;
            }
            allowLeadingDigit = allow;
        }

        public void SetFragmentMode(bool status)
        {
            // Fragment mode needs strict parsing and the whole input kept in Buffer, because node
            // ranges read through GetRange index into it. Turning it off also stops caching, so
            // AppendToBuffer trims scanned input, while strict stays as it was.
            buildDom = status;
            if (status)
            {
                strict = true;
                cacheContent = true;
            }
            else
            {
                cacheContent = false;
            }
        }

        /// <summary>
        /// Adds text to the input and parses it.
        /// </summary>
        public void AppendText(string text)
        {
            // Clearing state.Text empties the path cache in ResolveNode, because new input can
            // change the tree.
            state.Text = "";
            if (cacheContent)
                Buffer.Append(text);
            else
                AppendToBuffer(text);
            // The end index is computed after the append: AppendToBuffer may have shifted position
            // left, and position + text.Length is still the new end of the buffer.
            Scan(position + text.Length);
        }

        /// <summary>
        /// Adds characters to the input and parses them.
        /// </summary>
        public void AppendChars(char[] chars, int start, int count)
        {
            // A null array or a negative start adds nothing.
            if (chars != null && start >= 0)
            {
                state.Text = "";
                // A count reaching past the array is clamped: with 10 chars, start 8 and count 5,
                // only 2 are read.
                if (start + count > chars.Length)
                    count = chars.Length - start;
                if (cacheContent)
                    Buffer.Append(new string(chars, start, count));
                else
                    AppendToBuffer(new string(chars, start, count));
                state.Text = "";
                Scan(position + count);
            }
        }

        /// <summary>
        /// Flushes the pending text and resets the parser.
        /// </summary>
        public void Restart()
        {
            // If no text is pending and the scanner is in plain text (0), after a tag (8) or
            // inside a text entity (14), base.j moves to position. Character data that no '<' has
            // closed is then flushed too: for "<a>tail" the final FlushText reports "tail".
            if (!(textStart < base.j || state.Length != 8 && state.Length != 0 && state.Length != 14))
                base.j = position;
            FlushText(0);
            // ResetState then drops Buffer, so nothing scanned survives a Restart.
            ResetState();
            sf = "";
            state.Text = "";
            lastResolvedNode = null;
            SetError(null);
        }

        internal void CheckEndState(bool requireDom)
        {
            // Performs the same end-of-input flush as Restart, but with mode 2, so trailing
            // whitespace is reported as a separate raw run; three checks follow.
            segmentEnd = position;
            if (!(textStart < base.j || state.Length != 8 && state.Length != 0 && state.Length != 14))
                base.j = position;
            FlushText(2);
            // Only strict mode tracks open elements: "<a><b></b>" leaves "a" open and throws 206.
            if (strict && OpenElements.GetSize() > 0)
                throw new SmtpException(206, "Document contains unbalanced elements.");
            // requireDom lets a caller demand a tree; 210 is thrown when fragment mode found no
            // element at all.
            if (buildDom && requireDom && currentNode == null)
                throw new SmtpException(210, "DOM tree unavailable: no XML markup was found in input text.");
            // Input ending inside a tag, comment, entity or declaration throws 205. State 14
            // passes the flush test above but still fails here, for example for text ending in
            // "&amp".
            if (state.Length != 0 && state.Length != 8)
                throw new SmtpException(205, "Invalid end state for parser.");
        }

        /// <summary>
        /// Retrieves the content of the pending node.
        /// </summary>
        /// <returns>the content or an empty string if none is available.</returns>
        public string IsPlatformBypassed()
        {
            // The content is available only when input is cached, because the node's
            // Depth..Generation range indexes Buffer.
            if (pendingTextNode != null && cacheContent)
                return GetRange(pendingTextNode.Depth, pendingTextNode.Generation);
            return "";
        }

        public string GetRange(int start, int end)
        {
            return Buffer.ToString(start, end - start);
        }

        /// <summary>
        /// Whether a node exists for the path.
        /// </summary>
        public bool HasNode(string path)
        {
            // A null or empty path, ".", or a parser without a tree answers false without
            // resolving anything.
            if (path == null || path == "" || path == "." || currentNode == null)
                return false;

            NavigationNode node = ResolveNode(path);

            if (node == null)
                return false;

            return true;
        }

        /// <summary>
        /// Retrieves the node in the document represented by the path.
        /// </summary>
        /// <param name="path">the path of the node you are trying to find.</param>
        /// <returns>The node if found, otherwise null is returned.</returns>
        public NavigationNode ResolveNode(string path)
        {
            // A repeated absolute path returns the cached node. state.Text is cleared on every
            // append, so the cache holds only between appends.
            if (path == state.Text && state.Text.StartsWith("/"))
                return lastResolvedNode;

            state.Text = path;
            bool hasPrefix = false;
            if (path.StartsWith(""))
            {
                hasPrefix = true;
                path = path.Substring(1);
            }
            NavigationNode node;
            if (!hasPrefix && pendingTextNode != null)
                node = pendingTextNode;
            else
                node = currentNode;
            PathExpression expression = new PathExpression(path, "/");
            if (expression.o() && node != null)
                node = node.Select(expression, hasPrefix);
            // The result is stored for the shortcut above, null results included.
            lastResolvedNode = node;
            return node;
        }

        private void AppendResolvedText(string text)
        {
            // Resolved entity text is reported like other character data and, when a tree is
            // built, appended to the current node.
            if (text.Length > 0)
            {
                ReportCharacters(text);
                if (buildDom && currentNode != null)
                    currentNode.Text = currentNode.Text + text;
                // textStart jumps to base.j, which case 14 sets past the entity, so the raw
                // reference is not reported again.
                segmentStart = segmentEnd;
                textStart = base.j;
            }
        }

        /// <summary>
        /// Reports the pending character data. Mode 1 reports it as a text run,
        /// mode 2 and 3 split off trailing whitespace.
        /// </summary>
        private void FlushText(int mode)
        {
            string text;
            int end;
            if (textStart < base.j)
            {
                switch (mode)
                {
                    // Mode 0 reports all pending text as characters and appends it to the open
                    // node.
                    case 0:
                        text = GetSegmentText();
                        ReportCharacters(text);
                        if (buildDom && currentNode != null)
                            currentNode.Text = currentNode.Text + text;
                        break;
                    // Mode 1 flushes the whitespace skipped after a tag; it is reported only as a
                    // raw run and is not added to the tree.
                    case 1:
                        ReportTextRun(GetSegmentText());
                        break;
                    // For "hi  " before '<', end backs up over the two spaces: "hi" is reported as
                    // characters and "  " as a raw run. With base.B set, nothing is stripped.
                    case 2:
                        end = base.j;
                        if (!base.B)
                        {
                            while (end > textStart && (charFlags[Buffer[end - 1]] & 1) != 0)
                                end--;
                        }
                        if (end > textStart)
                        {
                            text = Buffer.ToString(textStart, end - textStart);
                            ReportCharacters(text);
                            if (buildDom && currentNode != null)
                                currentNode.Text = currentNode.Text + text;
                        }
                        if (end < base.j)
                            ReportTextRun(Buffer.ToString(end, base.j - end));
                        break;
                    // Used at a line feed: for "ab \n" it reports "ab" and keeps " \n" pending,
                    // because textStart moves only to end and the return skips the update below.
                    case 3:
                        end = base.j;
                        while (end > textStart && (charFlags[Buffer[end - 1]] & 1) != 0)
                            end--;
                        if (end > textStart)
                        {
                            text = Buffer.ToString(textStart, end - textStart);
                            ReportCharacters(text);
                            segmentStart = segmentEnd;
                            if (buildDom && currentNode != null)
                                currentNode.Text += text;
                        }
                        textStart = end;
                        return;
                }
                // Both indices move past the reported text, so it is consumed.
                segmentStart = segmentEnd;
                textStart = base.j;
            }
            else if (base.B || state.Length != 8)
            {
                // With nothing pending, character data restarts at position, except after a tag
                // when whitespace is not preserved; ScanTo sets textStart itself in that case.
                textStart = position;
            }
        }

        /// <summary>
        /// Resolves a predefined entity or a character reference.
        /// </summary>
        private void DecodeEntity(StringBuilder source, int start, int end, TextBuilder value)
        {
            // start..end is the entity name without '&' and ';'. Only the five predefined names
            // and numeric references are decoded; anything else leaves value empty.
            int length = end - start;
            if (length == 2 && source[start] == 'l' && source[start + 1] == 't')
                value.Append('<');
            else if (length == 2 && source[start] == 'g' && source[start + 1] == 't')
                value.Append('>');
            else if (length == 3 && source[start] == 'a' && source[start + 1] == 'm' && source[start + 2] == 'p')
                value.Append('&');
            else if (length == 4 && source[start] == 'a' && source[start + 1] == 'p' && source[start + 2] == 'o' && source[start + 3] == 's')
                value.Append('\'');
            else if (length == 4 && source[start] == 'q' && source[start + 1] == 'u' && source[start + 2] == 'o' && source[start + 3] == 't')
                value.Append('"');
            else if (length > 0 && source[start] == '#')
            {
                // "#65" gives 'A', and "#x41" gives 'A' by hexadecimal parsing; only a lowercase x
                // selects hexadecimal. The number is cast to char, and a parse failure leaves
                // value empty, so the reference is kept as written.
                try
                {
                    if (source[start + 1] == 'x')
                        value.Append((char)CertificateCodec.ParseHexLong(source.ToString(start + 2, end - (start + 2))));
                    else
                        value.Append((char)int.Parse(source.ToString(start + 1, end - (start + 1))));
                }
                catch (Exception)
                {
                    // an invalid character reference stays unresolved
                }
            }
        }

        /// <summary>
        /// Resolves an entity reference with the predefined values,
        /// or keeps it as written.
        /// </summary>
        private string ResolveEntity(char ch)
        {
            // The result is the decoded text when decoding is on, otherwise the reference as
            // written: "&lt;" stays "&lt;", and "&lt" ended by a space stays "&lt" without a ';'.
            TextBuilder buf = new TextBuilder(16);

            if (buildDom || entityMode == 1)
            {
                DecodeEntity(Buffer, entityStart, state.Offset, buf);
            }
            if (buf.GetLength() == 0)
            {
                string refName = GetSubstring(entityStart, state.Offset);
                buf.Append('&');
                buf.Append(refName);
                if (ch == ';')
                {
                    buf.Append(ch);
                }
            }
            // The handler can replace the value before it is returned; suppressEntityEvents skips
            // that step.
            if (!suppressEntityEvents)
            {
                ReportEntityReference(GetSubstring(entityStart, state.Offset), buf);
            }
            return buf.ToString();
        }

        private void BeginElementName()
        {
            // Interns the name tokenStart..base.I; tokenStart then moves on for the attribute
            // scanning that follows.
            elementName = state.Tag.Intern(Buffer, tokenStart, base.I);
            tokenStart = position;
            currentName = "";
            // The scope is pushed here, before attributes are read, so namespace declarations on
            // this tag land in its own scope and EndElement pops them with it.
            if (strict)
            {
                namespaceScopes.PushScope();
                OpenElements.AddItem(elementName);
            }
        }

        private void EndAttributeName()
        {
            // Attribute names share the intern pool with element names.
            currentName = state.Tag.Intern(Buffer, tokenStart, base.I);
            tokenStart = position;
        }

        private void EndAttribute()
        {
            if (strict && currentName.StartsWith(""))
            {
                // The prefix is the text after the colon, so "xmlns:p" declares "p"; without a
                // colon it stays empty.
                string prefix = "";
                int index = currentName.IndexOf(":");
                if (index > 0)
                    prefix = currentName.Substring(index + 1);
                // The declared URI is the raw value text, without entity resolution.
                string uri = GetTokenText();
                NamespaceNode node = new NamespaceNode(uri, prefix);
                if (state.IsDefinite)
                    NamespaceBindings.Add(node);
                namespaceScopes.AddNamespace(node);
                // Attributes already collected on this tag whose qualified name matches the prefix
                // get the new URI.
                for (int attr = 0; attr < Attributes.GetSize(); attr++)
                {
                    XmlAttribute attribute = (XmlAttribute)Attributes.ItemAt(attr);
                    if (attribute != null && prefix == attribute.GetQualifiedName())
                        attribute.SetNamespaceUri(uri);
                }
                // CompareOrdinal passes the prefix and URI pair to the handler's OnDocType.
                CompareOrdinal(prefix, uri);
            }
            else if (state.IsValid)
            {
                NotifyDocType(currentName, GetCharacterDataText());
            }
            else
            {
                NodeLocation location;
                try
                {
                    // ResolveAttributePrefix throws for an unknown prefix unless bad attribute
                    // prefixes are ignored; the attribute is then kept under its full name,
                    // without a namespace.
                    location = CreateAttributeLocation(currentName);
                }
                catch (SmtpException)
                {
                    location = new NodeLocation(currentName);
                }
                AddAttribute(location.Name, location.Directory, location.Uri, GetCharacterDataText());
            }
            // Resetting tokenStart and HasValue gives the next attribute a clean start.
            currentName = "";
            tokenStart = position;
            state.HasValue = false;
        }

        private void EmptyElement()
        {
            // An empty element produces a start event and an end event, and EndElement reuses
            // elementName.
            StartElement(true);
            EndElement(true);
        }

        private void StartElement(bool isEmpty)
        {
            // A SCRIPT element, in any letter case, makes ScanTo treat the following start tags as
            // text until its end tag; the length check skips the comparison for other names.
            if (elementName.Length == 6 && CertificateCodec.EqualsIgnoreCase("SCRIPT", elementName))
                inScript = true;
            if (buildDom || strict)
            {
                NodeLocation location;
                // Strict mode resolves the prefix through the namespace scopes and may throw 202;
                // otherwise the prefix is only stripped when keepPrefixes is false.
                if (strict)
                    location = LocateElement(elementName, true);
                else
                    location = new NodeLocation(keepPrefixes ? elementName : StripPrefix(elementName));
                ReportStartElement(location.Directory, location.Name, elementName, isEmpty);
                // The new node becomes currentNode and records the span from tagStart to position;
                // EndElement later attaches it to its parent.
                if (buildDom)
                    currentNode = new NavigationNode(currentNode, location, Attributes, NamespaceBindings, tagStart, position);
            }
            else
            {
                ReportStartElement("", keepPrefixes ? elementName : StripPrefix(elementName), elementName, isEmpty);
            }
            segmentStart = segmentEnd;
            // A new list is started for the next tag instead of clearing this one, which was
            // handed to the node above.
            if (!state.IsValid)
                Attributes = new ExtendedArrayList();
        }

        private void EndElement(bool isEmpty)
        {
            // Text before the end tag is flushed first, so it belongs to the element being closed.
            FlushText(0);
            // A normal end tag's name is the token read in state 13.
            string name = isEmpty ? elementName : state.Tag.Intern(Buffer, tokenStart, base.I);
            // Only the SCRIPT end tag, in any letter case, ends script mode.
            if (inScript && CertificateCodec.EqualsIgnoreCase(name, "SCRIPT"))
                inScript = false;
            if (buildDom || strict)
            {
                NodeLocation location;
                if (strict)
                    location = LocateElement(name, false);
                else
                    location = new NodeLocation(keepPrefixes ? name : StripPrefix(name));
                ReportEndElement(location.Directory, location.Name, name, isEmpty);
                if (buildDom && currentNode != null)
                {
                    // Ordinal records where the end tag finishes. For an empty element Generation
                    // equals Depth, so its content range is empty; otherwise the range ends at the
                    // '<' of the end tag.
                    currentNode.Ordinal = position;
                    if (isEmpty)
                        currentNode.Generation = currentNode.Depth;
                    else
                        currentNode.Generation = tagStart;
                    // With whitespace preserved, a node without text whose content is only
                    // whitespace gets that whitespace as its text.
                    if (base.B && currentNode.GetText().Length == 0 && currentNode.Generation > currentNode.Depth)
                    {
                        bool allWhitespace = true;
                        for (int index = currentNode.Depth; allWhitespace && index < currentNode.Generation; index++)
                        {
                            if ((charFlags[Buffer[index]] & 1) == 0)
                                allWhitespace = false;
                        }
                        string content = GetRange(currentNode.Depth, currentNode.Generation);
                        if (allWhitespace)
                            currentNode.SetText(content);
                    }
                    // A node is attached to its parent only when it closes; the root has no parent
                    // and stays currentNode.
                    NavigationNode parent = currentNode.GetParent();
                    if (parent != null)
                    {
                        parent.AppendChild(currentNode);
                        currentNode = parent;
                    }
                }
                if (strict)
                {
                    // The end tag must match the innermost open element: "<a><b></a>" throws 201
                    // at </a>.
                    if (OpenElements.IsEmpty() || !object.Equals(name, OpenElements.GetLast()))
                        throw new SmtpException(201, "Unbalanced element tag: " + name);
                    OpenElements.RemoveAtIndex(OpenElements.GetSize() - 1);
                    // Each namespace declared on this element is reported through
                    // ReportAttributeValue before its scope is popped.
                    List<NamespaceNode> scope = namespaceScopes.GetCurrentScope() as List<NamespaceNode>;
                    if (scope != null)
                    {
                        for (int index = 0; index < scope.Count; index++)
                            ReportAttributeValue(scope[index].GetUri());
                    }
                    namespaceScopes.PopScope();
                }
            }
            else
            {
                // Without a tree or strict mode, no namespace URI is passed to the handler.
                ReportEndElement("", keepPrefixes ? name : StripPrefix(name), name, isEmpty);
            }
            tokenStart = position;
            segmentStart = segmentEnd;
        }

        private void CommentEnd()
        {
            // The comment text runs from after "<!--" to before "--", as state 30 set it.
            FlushText(0);
            ReportComment(GetTokenText());
            segmentStart = segmentEnd;
        }

        private void XmlDeclarationEnd()
        {
            FlushText(0);
            // For "<?xml version="1.0" encoding="utf-8"?>" the token is everything between "<?"
            // and "?>". The pairs are read from the text after the first space, so a declaration
            // without a space yields none.
            string declaration = tokenStart < base.I ? GetSubstring(tokenStart, base.I) : "";
            int index = declaration.IndexOf(" ");
            if (index > -1)
            {
                string pairs = declaration.Substring(index + 1);
                MatchEnumerator match = regexNameValidate.Match(pairs);
                if (match.HasMatch())
                {
                    do
                    {
                        string name = match.GetGroupValue(1);
                        string value = match.GetGroupValue(3);
                        // The encoding name is matched ignoring case, and its value is kept in
                        // declaredEncoding.
                        if (CertificateCodec.EqualsIgnoreCase(name, "encoding"))
                            declaredEncoding = value;
                        // Without IsValid, the pairs are held as attributes only while
                        // ReportXmlDecl runs and are cleared after it.
                        if (state.IsValid)
                            NotifyDocType(name, value);
                        else
                            Attributes.Add(new XmlAttribute(name, "", "", value));
                    } while (match.MoveNext());
                }
            }
            ReportXmlDecl(declaration);
            if (!state.IsValid)
                Attributes.Clear();
            segmentStart = segmentEnd;
            tokenStart = position;
        }

        private void DeclarationEnd()
        {
            // Used for "<!" declarations such as "<!DOCTYPE html>", whose token is "DOCTYPE html".
            FlushText(0);
            ReportCData(GetTokenText());
            segmentStart = segmentEnd;
        }

        private void SectionEnd()
        {
            // For "<![CDATA[x]]>", kind is "CDATA" (tokenStart..base.I, from state 25) and content
            // is "x" (textStart..base.j, from state 24); an empty section gives empty content.
            string kind = GetTokenText();
            string content = "";
            if (base.j > textStart)
                content = GetSegmentText();
            ReportProcessingInstruction(TextNormalizer.H<string>(kind, 275, 335), content);
            // Only CDATA content is added to the tree's text.
            if (buildDom && kind == "CDATA" && currentNode != null)
                currentNode.Text = currentNode.Text + content;
            segmentStart = segmentEnd;
            // Moving textStart past the section keeps its content from being reported again as
            // character data.
            textStart = position;
            tokenStart = position;
        }

        private NodeLocation LocateElement(string name, bool opening)
        {
            // A start tag pushes a new location. An end tag reuses the top location if its Source
            // matches the name; otherwise a fresh location is built without popping, and the
            // balance check in EndElement decides.
            NodeLocation location = null;
            if (opening)
            {
                location = CreateLocation(name);
                locationStack.Push(location);
            }
            else
            {
                try
                {
                    // Peek on an empty stack throws InvalidOperationException, which becomes error
                    // 201 for an end tag when nothing is open.
                    location = locationStack.Peek();
                }
                catch (Exception)
                {
                    throw new SmtpException(201, "Unbalanced element tag: " + name);
                }
                if (location.Source == name)
                    locationStack.Pop();
                else
                    location = CreateLocation(name);
            }
            return location;
        }

        private NodeLocation CreateLocation(string name)
        {
            // A colon at index 0 is not a prefix separator: ":a" keeps the whole name and an empty
            // prefix.
            int index = name.IndexOf(':');
            string localName;
            string prefix;
            if (index > 0)
            {
                localName = name.Substring(index + 1);
                prefix = name.Substring(0, index);
            }
            else
            {
                localName = name;
                prefix = "";
            }
            string uri = ResolveElementPrefix(prefix);
            return new NodeLocation(prefix, localName, uri, name);
        }

        private string ResolveElementPrefix(string prefix)
        {
            // Throws 202 unless bad element prefixes are ignored; when they are, the handler
            // receives the code through OnResult and the element gets an empty namespace.
            NamespaceNode node = namespaceScopes.FindNamespaceNode(prefix);
            if (node == null)
            {
                string message = "Unknown element prefix (can't find namespace).";
                if (!IgnoreBadElementPrefixes())
                    throw new SmtpException(202, message);
                OnResult(202, message);
                return "";
            }
            return node.GetUri();
        }

        private string ResolveAttributePrefix(string prefix)
        {
            // Unprefixed attributes get no namespace and need no lookup.
            if (prefix == null || prefix.Length == 0)
                return "";
            NamespaceNode node = namespaceScopes.FindNamespaceNode(prefix);
            if (node == null)
            {
                string message = "Unknown attribute prefix (can't find namespace).";
                if (!IsMonoRuntime())
                    throw new SmtpException(203, message);
                OnResult(203, message);
                return "";
            }
            return node.GetUri();
        }

        private string StripPrefix(string name)
        {
            // "p:a" gives "a"; a name starting with a colon is returned unchanged.
            int index = name.IndexOf(':');
            return index > 0 ? name.Substring(index + 1) : name;
        }

        /// <summary>
        /// Drops the consumed part of the buffer and appends new text.
        /// </summary>
        private void AppendToBuffer(string text)
        {
            // While plain text is pending from before segmentStart, only the part before textStart
            // is removed, so that text survives; segmentStart is then set to textStart, so the
            // shift below uses the removed length.
            if (state.Length == 0 && textStart < segmentStart)
            {
                Buffer.Remove(0, textStart);
                segmentStart = textStart;
            }
            else if (segmentStart > 0)
            {
                // Otherwise everything before segmentStart is removed, never more than the buffer
                // holds.
                Buffer.Remove(0, segmentStart < Buffer.Length ? segmentStart : Buffer.Length);
            }
            // Every index moves left by the removed length and is clamped at 0: with segmentStart
            // 10, tokenStart 12 becomes 2 and an index of 4 becomes 0.
            if (segmentStart > 0)
            {
                tokenStart = tokenStart < segmentStart ? 0 : tokenStart - segmentStart;
                base.I = base.I < segmentStart ? 0 : base.I - segmentStart;
                textStart = textStart < segmentStart ? 0 : textStart - segmentStart;
                base.j = base.j < segmentStart ? 0 : base.j - segmentStart;
                segmentEnd = segmentEnd < segmentStart ? 0 : segmentEnd - segmentStart;
                position = position < segmentStart ? 0 : position - segmentStart;
                entityStart = entityStart < segmentStart ? 0 : entityStart - segmentStart;
                state.Offset = state.Offset < segmentStart ? 0 : state.Offset - segmentStart;
                segmentStart = 0;
            }
            Buffer.Append(text);
        }

        private NodeLocation CreateAttributeLocation(string name)
        {
            string localName = name;
            string uri = "";
            string prefix = "";
            int index = name.IndexOf(':');
            if (index > 0)
            {
                prefix = name.Substring(0, index);
                // The xml prefix is bound to its fixed namespace without a lookup; every other
                // prefix goes through ResolveAttributePrefix.
                if (prefix == "xml")
                    uri = "http://www.w3.org/XML/1998/namespace";
                localName = name.Substring(index + 1);
            }
            if (prefix != "xml")
                uri = ResolveAttributePrefix(prefix);
            return new NodeLocation(prefix, localName, uri, name);
        }

        private void Scan(int end)
        {
            // Errors the base class recorded during the scan are raised after the whole chunk has
            // been scanned, unless CheckPendingException was turned off.
            ScanTo(end);
            if (checkPendingException)
                base.ThrowPendingErrors();
        }

        /// <summary>
        /// Runs the scanner state machine over the buffer up to the given index.
        /// </summary>
        private void ScanTo(int end)
        {
            // Runs until position reaches end, which must not exceed the length of Buffer. States
            // 8, 2 and 13 are handled first and may change state.Length, so the same character is
            // then processed by the switch in its new state.
            while (position != end)
            {
                char ch = Buffer[position++];

                if (state.Length == 8)
                {
                    // whitespace after a tag
                    if ((charFlags[ch] & 1) != 0)
                        continue;
                    // At the first non-whitespace character, the skipped run is flushed as a raw
                    // run (mode 1) when '<' follows or whitespace is not preserved. With
                    // PreserveWhitespace on and text following, the run stays pending and joins
                    // that text.
                    if (ch == '<' || !base.B)
                    {
                        segmentEnd = position - 1;
                        base.j = position - 1;
                        tokenStart = position - 1;
                        FlushText(1);
                    }
                    // The character then falls through to case 0.
                    state.Length = 0;
                }
                else if (state.Length == 2)
                {
                    // character after '<'
                    tagStart = position - 2;
                    // tagStart points at '<'. A '<' not followed by a name start, '/', '?' or '!'
                    // is plain text: textStart moves back to the '<' and the character is
                    // rescanned in state 0, so "a < b" stays text.
                    if ((charFlags[ch] & 2) == 0 && ch != '/' && ch != '?' && ch != '!')
                    {
                        textStart = position - 2;
                        state.Length = 0;
                        position--;
                        continue;
                    }
                    // A valid tag start continues in case 1 with the same character.
                    state.Length = 1;
                }
                else if (state.Length == 13)
                {
                    // end tag name
                    if (Buffer[position - 2] == '/' && (charFlags[ch] & 2) == 0)
                    {
                        // Right after "</", a non-name-start character steps textStart back and is
                        // rescanned in state 0, so the "</" is kept as character data.
                        textStart--;
                        state.Length = 0;
                        position--;
                        continue;
                    }
                    // Name characters extend the end tag name; the first other character ends it
                    // at base.I and is handled by case 29.
                    if ((charFlags[ch] & 4) != 0)
                        continue;
                    state.Length = 29;
                    base.I = position - 1;
                }

                // Because the block above only changes the state, one character can be examined
                // both there and in its new case within the same iteration.
                switch (state.Length)
                {
                    case 0:
                        // character data
                        if (ch == '&' && !state.IsIndefinite)
                        {
                            // Text stops before the '&', and the entity name begins after it; with
                            // state.IsIndefinite set, '&' is ordinary text.
                            base.j = position - 1;
                            entityStart = position;
                            state.Length = 14;
                        }
                        else if (ch == '<')
                        {
                            // A '<' closes the text run, which is flushed with its trailing
                            // whitespace split off.
                            segmentEnd = position - 1;
                            base.j = position - 1;
                            tokenStart = position;
                            FlushText(2);
                            state.Length = 2;
                        }
                        else if (ch == '\n' && reportLineBreaks)
                        {
                            // Each line feed flushes the text up to it and keeps trailing
                            // whitespace pending.
                            segmentEnd = position;
                            base.j = position;
                            FlushText(3);
                        }
                        break;

                    case 1:
                        // start tag name
                        if ((charFlags[ch] & 4) != 0)
                            break;
                        // The first non-name character after '<' decides what kind of markup
                        // follows.
                        segmentEnd = position;
                        if (ch == '!')
                        {
                            // '!' and '?' flush pending text and move to the declaration or
                            // processing-instruction states, with the token starting after the
                            // character.
                            tokenStart = position;
                            FlushText(0);
                            state.Length = 22;
                            break;
                        }
                        if (ch == '?')
                        {
                            tokenStart = position;
                            FlushText(0);
                            state.Length = 21;
                            break;
                        }
                        // A '/' directly after '<' starts an end tag; a '/' after a name goes to
                        // case 3 as a self-closing slash.
                        if (ch == '/' && Buffer[position - 2] == '<')
                        {
                            state.Length = 13;
                            tokenStart = position;
                            break;
                        }
                        // Inside SCRIPT, a start tag is not markup: the tag is given back to
                        // character data and the character rescanned.
                        if (inScript)
                        {
                            textStart--;
                            state.Length = 0;
                            position--;
                            break;
                        }
                        // The start tag name ends before this character.
                        base.I = position - 1;
                        BeginElementName();
                        if (ch == '>')
                        {
                            textStart = position;
                            if (Buffer[position - 2] == '/')
                                EmptyElement();
                            else
                                StartElement(false);
                            state.Length = 8;
                        }
                        else
                            state.Length = 3;
                        break;

                    case 3:
                        // between attributes
                        if ((charFlags[ch] & 1) != 0 || ch == '/')
                        {
                            // Whitespace and '/' are skipped between attributes, and textStart
                            // follows them so text after the tag starts right after it.
                            textStart = position;
                            break;
                        }
                        // For "<br/>" the '/' was skipped here as whitespace, so the character
                        // before '>' is '/' and the element is empty.
                        if (ch == '>')
                        {
                            segmentEnd = position;
                            textStart = position;
                            if (Buffer[position - 2] == '/')
                                EmptyElement();
                            else
                                StartElement(false);
                            state.Length = 8;
                        }
                        else
                        {
                            // Any other character begins an attribute name.
                            tokenStart = position - 1;
                            state.Length = 4;
                        }
                        break;

                    case 4:
                    {
                        // attribute name
                        bool isSpace = (charFlags[ch] & 1) != 0;
                        bool isClose = ch == '>';
                        bool isEquals = ch == '=';
                        bool isSlash = ch == '/';
                        // Only whitespace, '>', '=' or '/' ends an attribute name.
                        if (!isSpace && !isClose && !isEquals && !isSlash)
                            break;
                        base.I = position - 1;
                        EndAttributeName();
                        if (isSpace)
                        {
                            // After whitespace the attribute may still get a value, so case 5
                            // decides.
                            state.Length = 5;
                            tokenStart = position;
                        }
                        else if (isEquals)
                        {
                            state.Length = 6;
                        }
                        else
                        {
                            base.I = position - 1;
                            // A '>' or '/' right after a name ends a valueless attribute; its
                            // value is empty because tokenStart is already past base.I.
                            EndAttribute();
                            if (isClose)
                            {
                                textStart = position;
                                if (Buffer[position - 2] == '/')
                                    EmptyElement();
                                else
                                    StartElement(false);
                                state.Length = 8;
                            }
                            else
                                state.Length = 3;
                        }
                        break;
                    }

                    case 5:
                        // after an attribute name
                        if ((charFlags[ch] & 1) != 0)
                            break;
                        tokenStart = position - 1;
                        switch (ch)
                        {
                            case '>':
                                segmentEnd = position;
                                base.I = position - 1;
                                EndAttribute();
                                if (Buffer[position - 2] == '/')
                                    EmptyElement();
                                else
                                    StartElement(false);
                                state.Length = 8;
                                break;
                            case '=':
                                state.Length = 6;
                                break;
                            default:
                                // Another name means the previous attribute had no value.
                                // tokenStart is set back to position - 1 after EndAttribute,
                                // because the current character is the first of the new name.
                                base.I = position - 1;
                                EndAttribute();
                                tokenStart = position - 1;
                                state.Length = 4;
                                break;
                        }
                        break;

                    case 6:
                        // after '='
                        if ((charFlags[ch] & 1) != 0)
                            break;
                        switch (ch)
                        {
                            case '>':
                                // A missing value before '>', as in "<a b=>", is an error in
                                // strict mode and an empty value otherwise.
                                if (strict)
                                    throw new SmtpException(204, "Invalid XML markup.");
                                segmentEnd = position;
                                base.I = position - 1;
                                EndAttribute();
                                if (Buffer[position - 2] == '/')
                                    EmptyElement();
                                else
                                    StartElement(false);
                                state.Length = 8;
                                break;
                            case '\'':
                                state.Length = 11;
                                tokenStart = position;
                                break;
                            case '"':
                                state.Length = 12;
                                tokenStart = position;
                                break;
                            // A value starting with an entity begins building in state.Buffer at
                            // once.
                            case '&':
                                state.Length = 15;
                                entityStart = position;
                                state.HasValue = true;
                                state.Buffer.ToString(0);
                                break;
                            default:
                                // Any other character starts an unquoted value.
                                tokenStart = position - 1;
                                state.Length = 7;
                                break;
                        }
                        break;

                    case 7:
                    {
                        // unquoted attribute value
                        bool isClose = ch == '>';
                        if (ch == '&')
                        {
                            // The first entity in a value switches to building it in state.Buffer;
                            // the text before the '&' is added when the entity ends.
                            if (!state.HasValue)
                            {
                                state.HasValue = true;
                                state.Buffer.ToString(0);
                            }
                            base.I = position - 1;
                            state.Length = 15;
                            entityStart = position;
                            break;
                        }
                        if ((charFlags[ch] & 1) == 0 && !isClose)
                            break;
                        base.I = position - 1;
                        // For "<a b=c/>" the value ends before the '/', so it is "c" and the
                        // element is empty.
                        bool selfClosing = Buffer[position - 2] == '/';
                        if (isClose && selfClosing)
                            base.I = position - 2;
                        segmentEnd = position;
                        EndAttribute();
                        if (isClose)
                        {
                            textStart = position;
                            if (selfClosing)
                                EmptyElement();
                            else
                                StartElement(false);
                            state.Length = 8;
                        }
                        else
                            state.Length = 3;
                        break;
                    }

                    case 11:
                        // single-quoted attribute value
                        if (ch == '&' && !state.IsIndefinite)
                        {
                            // Entities inside quotes are collected the same way as in unquoted
                            // values.
                            if (!state.HasValue)
                            {
                                state.HasValue = true;
                                state.Buffer.ToString(0);
                            }
                            base.I = position - 1;
                            entityStart = position;
                            state.Length = 16;
                        }
                        else if (ch == '\'')
                        {
                            // The closing quote ends the value, which is read from between the
                            // quotes.
                            base.I = position - 1;
                            EndAttribute();
                            state.Length = 3;
                        }
                        break;

                    case 12:
                        // double-quoted attribute value
                        if (ch == '&' && !state.IsIndefinite)
                        {
                            // Entities inside double quotes are collected the same way as in
                            // single quotes.
                            if (!state.HasValue)
                            {
                                state.HasValue = true;
                                state.Buffer.ToString(0);
                            }
                            base.I = position - 1;
                            entityStart = position;
                            state.Length = 17;
                        }
                        else if (ch == '"')
                        {
                            base.I = position - 1;
                            EndAttribute();
                            state.Length = 3;
                        }
                        break;

                    case 14:
                    {
                        // entity reference in character data
                        if ((charFlags[ch] & 4) != 0 || ch == '#')
                            break;
                        // The first character that is neither a name character nor '#' ends the
                        // entity name: for "a&lt;b", "a" is flushed, "lt" is resolved, and text
                        // resumes after the ';'.
                        segmentEnd = position;
                        state.Offset = position - 1;
                        FlushText(0);
                        string value = ResolveEntity(ch);
                        base.j = (ch != ';') ? position - 1 : position;
                        AppendResolvedText(value);
                        state.Length = 0;
                        // A terminator other than ';' belongs to the text and is rescanned in
                        // state 0.
                        if (ch != ';')
                            position--;
                        break;
                    }

                    case 15:
                    {
                        // entity reference in an unquoted attribute value
                        if ((charFlags[ch] & 4) != 0 || ch == '#')
                            break;
                        segmentEnd = position;
                        state.Offset = position - 1;
                        string value = ResolveEntity(ch);
                        // Text before the '&' is added only if there is any; when the value starts
                        // with '&', base.I stays before tokenStart.
                        if (base.I > tokenStart)
                            state.Buffer.Append(GetSubstring(tokenStart, base.I));
                        state.Buffer.Append(value);
                        state.Length = 7;
                        // A ';' ends the reference and the value continues after it; any other
                        // terminator is rescanned in the value state.
                        if (ch != ';')
                            position--;
                        else
                            tokenStart = position;
                        break;
                    }

                    case 16:
                    {
                        // entity reference in a single-quoted attribute value
                        if ((charFlags[ch] & 4) != 0 || ch == '#')
                            break;
                        segmentEnd = position;
                        state.Offset = position - 1;
                        string value = ResolveEntity(ch);
                        // The text between the quote or the previous entity and the '&' goes
                        // before the resolved value.
                        state.Buffer.Append(GetSubstring(tokenStart, base.I));
                        state.Buffer.Append(value);
                        state.Length = 11;
                        if (ch != ';')
                            position--;
                        else
                            tokenStart = position;
                        break;
                    }

                    case 17:
                    {
                        // entity reference in a double-quoted attribute value
                        if ((charFlags[ch] & 4) != 0 || ch == '#')
                            break;
                        segmentEnd = position;
                        state.Offset = position - 1;
                        string value = ResolveEntity(ch);
                        state.Buffer.Append(GetSubstring(tokenStart, base.I));
                        state.Buffer.Append(value);
                        state.Length = 12;
                        if (ch != ';')
                            position--;
                        else
                            tokenStart = position;
                        break;
                    }

                    case 21:
                        // xml declaration
                        if (ch == '>' && Buffer[position - 2] == '?')
                        {
                            // Every "<?...?>" ends here, and the token excludes the closing "?>".
                            segmentEnd = position;
                            base.I = position - 2;
                            XmlDeclarationEnd();
                            state.Length = 8;
                        }
                        break;

                    // After "<!-", a second '-' opens a comment whose text starts after it;
                    // anything else makes a declaration.
                    case 19:
                        if (ch == '-')
                        {
                            tokenStart = position;
                            state.Length = 20;
                        }
                        else
                            state.Length = 23;
                        break;

                    case 20:
                        // comment
                        if (ch == '-')
                            state.Length = 30;
                        break;

                    case 30:
                        // A single '-' inside a comment may only start its end; the next character
                        // decides.
                        if (ch == '-')
                        {
                            // On "--" the comment text ends before the dashes; segmentEnd already
                            // includes the '>' expected next.
                            segmentEnd = position + 1;
                            base.I = position - 2;
                            CommentEnd();
                            state.Length = 31;
                        }
                        else
                            state.Length = 20;
                        break;

                    case 31:
                        // after the end of a comment
                        if (state.IsConstructed)
                        {
                            // With HTMLComments on, another '-' or a character accepted by
                            // SmtpTcpConnection.IsWordBoundary does not raise an error.
                            if (ch == '-')
                            {
                                state.Length = 19;
                                break;
                            }
                            if (SmtpTcpConnection.IsWordBoundary(ch, 1016, 981))
                                break;
                        }
                        // Otherwise "--" must be followed by '>', so "<!-- a -- b -->" throws 204.
                        if (ch != '>')
                            throw new SmtpException(204, "Invalid XML: extra characters in comment declaration.");
                        textStart = position;
                        state.Length = 8;
                        break;

                    case 25:
                        // After "<![", the token up to '[' is the section kind, and the section
                        // content starts after it.
                        if (ch == '[')
                        {
                            state.Length = 24;
                            textStart = position;
                            base.I = position - 1;
                        }
                        else if (ch == '>' && Buffer[position - 2] == ']')
                        {
                            // A "]>" before any '[' ends a section without content.
                            segmentEnd = position;
                            base.I = position - 2;
                            SectionEnd();
                            state.Length = 0;
                        }
                        break;

                    case 24:
                        // section content
                        if (ch == '>' && Buffer[position - 2] == ']' && Buffer[position - 3] == ']')
                        {
                            // A section ends at "]]>", and its content stops before the "]]".
                            segmentEnd = position;
                            base.j = position - 3;
                            SectionEnd();
                            state.Length = 0;
                        }
                        break;

                    case 22:
                        // after "<!"
                        switch (ch)
                        {
                            case '[':
                                tokenStart = position;
                                state.Length = 25;
                                break;
                            case '-':
                                state.Length = 19;
                                break;
                            // An empty "<!>" is skipped without an event.
                            case '>':
                                textStart = position;
                                state.Length = 8;
                                break;
                            default:
                                state.Length = 23;
                                break;
                        }
                        break;

                    case 23:
                        // declaration
                        switch (ch)
                        {
                            // A '>' ends the declaration unless it sits inside brackets or quotes,
                            // which states 28, 27 and 26 skip up to their closing character.
                            case '>':
                                segmentEnd = position;
                                base.I = position - 1;
                                DeclarationEnd();
                                state.Length = 8;
                                break;
                            case '[':
                                state.Length = 28;
                                break;
                            case '"':
                                state.Length = 27;
                                break;
                            case '\'':
                                state.Length = 26;
                                break;
                        }
                        break;

                    case 28:
                        if (ch == ']')
                            state.Length = 23;
                        break;

                    case 26:
                        if (ch == '\'')
                            state.Length = 23;
                        break;

                    case 27:
                        if (ch == '"')
                            state.Length = 23;
                        break;

                    case 29:
                        // after the end tag name
                        if ((charFlags[ch] & 1) == 0)
                        {
                            // The end tag name is done. Whitespace before '>' is skipped, and
                            // anything else after the name sends the scanner to state 18.
                            segmentEnd = position;
                            EndElement(false);
                            state.Length = ch != '>' ? 18 : 8;
                        }
                        break;

                    case 18:
                        // Extra content in an end tag, as in "</a x>", throws in strict mode and
                        // is otherwise skipped up to the '>'.
                        if (strict)
                            throw new SmtpException(204, "Invalid XML markup.");
                        // After that '>' the scanner returns to plain text, not to state 8.
                        if (ch == '>')
                            state.Length = 0;
                        break;
                }
            }
        }

        private void CopyCharFlags()
        {
            // Copies only once; later calls keep changing the private table.
            if (charFlags == CharFlags)
            {
                charFlags = new byte[CharFlags.Length];
                SystemUtil.CopyArray(CharFlags, 0, charFlags, 0, CharFlags.Length);
            }
        }

        public void ReportCharacters(string text)
        {
            // Each Report method forwards one event to the handler and does nothing when the
            // constructor received no IMailBuilder.
            if (mailBuilder != null)
                mailBuilder.AppendEscapedText(text);
        }

        public void CompareOrdinal(string prefix, string uri)
        {
            if (mailBuilder != null)
                mailBuilder.OnDocType(prefix, uri);
        }

        public void ReportAttributeValue(string text)
        {
            if (mailBuilder != null)
                mailBuilder.OnXmlDeclaration(text);
        }

        public void ReportTextRun(string text)
        {
            if (mailBuilder != null)
                mailBuilder.AppendRawText(text);
        }

        public void ReportEntityReference(string name, TextBuilder text)
        {
            // The handler receives the entity name and the value so far in value[0]; whatever it
            // leaves there is appended into text, which ResolveEntity returns.
            if (mailBuilder != null)
            {
                string[] value = new string[1];
                value[0] = text.ToString();
                mailBuilder.DecodeEntity(name, value);
                text.ToString(0);
                text.Append(value[0]);
            }
        }

        public void ReportStartElement(string namespaceUri, string localName, string qualifiedName, bool isEmpty)
        {
            if (mailBuilder != null)
                mailBuilder.AddStartTag(namespaceUri, localName, qualifiedName, isEmpty);
        }

        public void ReportEndElement(string namespaceUri, string localName, string qualifiedName, bool isEmpty)
        {
            if (mailBuilder != null)
                mailBuilder.AddEndTag(namespaceUri, localName, qualifiedName, isEmpty);
        }

        public void NotifyDocType(string name, string value)
        {
        }

        public void ReportXmlDecl(string text)
        {
            if (mailBuilder != null)
                mailBuilder.AddProcessingInstruction(text);
        }

        public void ReportComment(string text)
        {
            if (mailBuilder != null)
                mailBuilder.AddComment(text);
        }

        public void ReportProcessingInstruction(string kind, string content)
        {
            if (mailBuilder != null)
                mailBuilder.AddConditionalComment(kind, content);
        }

        public void ReportCData(string text)
        {
            if (mailBuilder != null)
                mailBuilder.AddDeclaration(text);
        }

        public override void OnResult(int code, string message)
        {
            // The prefix resolvers call this with codes 202 and 203 when a bad prefix is ignored,
            // so the handler still learns of it.
            if (mailBuilder != null)
                mailBuilder.OnLine(code, message);
        }
    }
}
