using System;

namespace FormulaEngine
{
    /// <summary>
    /// The <see cref="MarkupParser"/> class extends <see cref="TimedSyncBase"/>
    /// to parse XML and loosely formed HTML one character at a time.
    /// Markup events are passed to an <see cref="IFeedHandler"/>, and a tree
    /// of <see cref="XmlNode"/> objects can be built while parsing.
    /// </summary>
    internal sealed class MarkupParser : TimedSyncBase
    {
        private static readonly bool EmptyElement = true;
        private static readonly bool OpenElement = false;
            
        // Holders
        private NamespaceDeclaration3 emptyNamespace = new NamespaceDeclaration3("","");
        private int state = 0;
        private char lastChar = '\0';
        private char previousChar = '\0';
        private TextBuilder contentBuffer = null;
        private TextBuilder entityName = null;
        private TextBuilder tokenBuffer = null;
        private TextBuilder entityValue = null;
        protected internal TextBuilder cacheBuffer = null;
        private String elementName = null;
        private String attributeName = null;
        private bool strictXml = false;
        private bool buildTree = false;
        private bool htmlComments = false;
        protected internal ObjectList3 elementStack = null;
        protected internal ObjectList3 namespaceScopes = null;
        protected internal ObjectList3 nodeNamespaces = null;
        protected internal ObjectTable nameTable = new ObjectTable();
        private bool recordNamespaces = true;
        private string xpath = "";
        private bool resolveXPathOnSet = true;
        protected internal ObjectList3 attributeList = null;
        protected internal XmlNode openNode = null;
        protected internal XmlNode currentNode = null;
        private NamespaceDeclaration3 defaultNamespace = null;
        private String extraNameChars = "";
        private String extraWhitespaceChars = "";
        private int prefixErrorFlags = 0;
        private bool flushOnNewLine = true;
        private bool inScript = false;
        internal int charPosition = 0;
        private int tagStartPosition = 0;
        private IFeedHandler handler = null;
        internal int lineNumber = 1;
        internal int pendingDepth = 0;
        internal int pendingCount = 0;
        internal string stringDataType = "string-data";
        internal string pendingText = "";
        private string elementPrefix = null;
        private static PatternMatcher2 attributePattern = new PatternMatcher2("(\\w*)=(\"|')?((?:(?<=')[^']*)|(?:(?<=\")[^\"]*)|[\\w]*)\\2?");

        /// <summary>
        /// This method constructs an event-based parser.
        /// </summary>
        /// <param name="feedHandler">The event handler (optional).</param>
        /// <param name="owner">The value passed on to the base class.</param>
        public MarkupParser(object feedHandler, object owner) : base(owner)
        {
            if (feedHandler is IFeedHandler) handler = (IFeedHandler) feedHandler;
            InitInstance();
        }

        /// <summary>
        /// Gets or sets a configuration property handled by this class.
        /// </summary>
        /// <param name="entry">The configuration entry.</param>
        /// <returns>The property value when only the key was given, otherwise an empty string.</returns>
        protected internal override String ApplyConfigProperty(ConfigEntry entry)
        {
            String s;

            // Each key maps onto the setter and getter pairs below. A key given without a value
            // returns the current setting as a string, and a key given with a value sets it and
            // returns an empty string.
            if (entry.MatchesKey("IgnoreBadAttributePrefixes"))
            {
                if (entry.IsKeyOnly())
                    return SyncBase.EmptyString + !GetCharset();
                else
                    SetUseMasterThread(!entry.GetBool());
            }
            else if (entry.MatchesKey("IgnoreBadElementPrefixes"))
            {
                if (entry.IsKeyOnly())
                    return SyncBase.EmptyString + !ThrowPendingException();
                else
                    SetSynchronizeEvents(entry.GetBool());
            }
            else if (entry.MatchesKey("CacheContent"))
            {
                if(entry.IsKeyOnly()) return SyncBase.EmptyString + SignalInterrupt();
                else SetUseCustomEventQueue(entry.GetBool());
            }
            else if (entry.MatchesKey("HTMLComments"))
            {
                if(entry.IsKeyOnly()) return SyncBase.EmptyString + htmlComments;
                else htmlComments = entry.GetBool();
            }
            else if (entry.MatchesKey("ResolveXPathOnSet"))
            {
                if(entry.IsKeyOnly()) return SyncBase.EmptyString + resolveXPathOnSet;
                else resolveXPathOnSet = entry.GetBool();
            } else return base.ApplyConfigProperty(entry);

            s = SyncBase.EmptyString;

            return s;
        }

        /// <summary>
        /// Sets the flag that makes an unknown attribute prefix raise an error
        /// instead of only being reported.
        /// </summary>
        /// <param name="value">Whether the flag is set.</param>
        public void SetUseMasterThread(bool value)
        {
            // Bit 1 (attribute prefixes) is set or cleared; the 0xffff mask also clears any bits
            // above 16.
            prefixErrorFlags = value ? prefixErrorFlags | 1 : prefixErrorFlags & (0xffff-1);
        }

        /// <summary>
        /// Gets the flag that makes an unknown attribute prefix raise an error.
        /// </summary>
        /// <returns>True if the flag is set.</returns>
        public bool GetCharset()
        {
            bool b = (prefixErrorFlags & 1) != 0; return b;
        }

        /// <summary>
        /// Set whether or not elements with undefined namespace prefixes
        /// are ignored; when false they cause a fatal parse error.
        /// </summary>
        /// <param name="ignoreBadPrefixes">Whether to ignore bad element prefixes.</param>
        public void SetSynchronizeEvents(bool ignoreBadPrefixes)
        {
            // Bit 2 (element prefixes) is cleared when bad prefixes are ignored and set when they
            // must raise an error.
            prefixErrorFlags = ignoreBadPrefixes ? prefixErrorFlags & (0xffff-2) : prefixErrorFlags | 2;
        }

        /// <summary>
        /// Gets the flag that makes an unknown element prefix raise an error.
        /// </summary>
        /// <returns>True if the flag is set.</returns>
        public bool ThrowPendingException()
        {
            bool b = (prefixErrorFlags & 2) != 0; return b;
        }

        /// <summary>
        /// Initialize the parser before parsing any of the input.
        /// </summary>
        private void InitInstance()
        {
            // Initialize the attribute holder stack and element string holder
            contentBuffer = new TextBuilder();
            entityName = new TextBuilder(16);
            tokenBuffer = new TextBuilder(16);
            entityValue = new TextBuilder(16);
            elementStack = new ObjectList3();
            namespaceScopes = new ObjectList3();
            attributeList = new ObjectList3();
            nodeNamespaces = new ObjectList3();

            // Initialize any other information
            InitVars();
        }

        /// <summary>
        /// Initialize variables in the class so that the class is
        /// ready to be used.
        /// </summary>
        private void InitVars() 
        {
            state = 0;
            lastChar = ' ';
            previousChar = ' ';
            inScript = false;
            contentBuffer.Truncate(0);
            entityName.Truncate(0);
            tokenBuffer.Truncate(0);
            entityValue.Truncate(0);
            elementName = "";
            attributeName = "";
            charPosition= 0;
            tagStartPosition = 0;
            elementStack.Clear();
            namespaceScopes.Clear();
            openNode= null;
            currentNode = null;
            attributeList.Clear();
            nodeNamespaces.Clear();
            // The default namespace starts as a shared empty declaration and is reset to it for
            // each new parse.
            defaultNamespace = emptyNamespace;
            if(cacheBuffer != null) {
                cacheBuffer.Truncate(0);
            }
            // Each reset restores utf-8 until a processing instruction names another encoding.
            SetCharset("utf-8");
        }

        /// <summary>
        /// Get number of attributes in current element.
        /// </summary>
        /// <returns>Number of attributes.</returns>
        internal int Interrupt()
        {
            int x = attributeList.CountItems(); return x;
        }

        /// <summary>
        /// Gets the name of an attribute of the current element.
        /// </summary>
        /// <param name="index">Index of the attribute.</param>
        /// <returns>The attribute's name.</returns>
        internal String GetAttributeName(int index)
        {
            XmlAttribute2 b = (XmlAttribute2)attributeList.GetObject(index);
            String s = b.GetLocalName();
            return s;
        }

        /// <summary>
        /// Gets the value of an attribute of the current element.
        /// </summary>
        /// <param name="index">Index of the attribute.</param>
        /// <returns>The attribute's value.</returns>
        internal String GetAttributeValue(int index)
        {
            XmlAttribute2 b = (XmlAttribute2)attributeList.GetObject(index);
            String s = b.GetValue();
            return s;
        }

        /// <summary>
        /// Parses the given text.
        /// </summary>
        /// <param name="text">The text to parse.</param>
        public void ApplyConfigText(string text) {
            ParseString(text);
        }

        /// <summary>
        /// Sets whether or not the parsed input is cached.
        /// </summary>
        /// <param name="cache">Whether to cache the input.</param>
        public void SetUseCustomEventQueue(bool cache)
        {
            // Caching starts a new 64K-capacity buffer, so turning it on again drops everything
            // cached before.
            cacheBuffer = cache ? new TextBuilder(65536) : null;
        }

        /// <summary>
        /// Gets whether or not <see cref="MarkupParser"/> is caching the entire
        /// stream while it is parsing.
        /// </summary>
        /// <returns>True if caching current stream.</returns>
        public bool SignalInterrupt()
        {
            bool x = cacheBuffer != null; return x;
        }
        
        /// <summary>
        /// Adds an attribute to the current element.
        /// </summary>
        /// <param name="attrname"></param>
        /// <param name="attrType"></param>
        /// <param name="namespc"></param>
        /// <param name="attrVal"></param>
        internal void AddAttribute(String attrname, String attrType, String namespc, String attrVal)
        {
            attributeList.Add(new XmlAttribute2(attrname, attrType, namespc, attrVal));
        }

        /// <summary>
        /// Get the number of namespace declarations of the current element.
        /// </summary>
        /// <returns>The number of namespace declarations.</returns>
        public int GetNamespaceDeclCount()
        {
            int x = nodeNamespaces.CountItems(); return x;
        }

        /// <summary>
        /// Sets whether a node tree is built while parsing; enabling it
        /// also turns on strict XML handling.
        /// </summary>
        /// <param name="value">True to build the tree.</param>
        public void SetBuildTree(bool value)
        {
            buildTree = value;
            if(value) {
                // Building a tree requires strict mode, since node nesting depends on the
                // balanced-tag check and namespace resolution it adds. Turning the tree off leaves
                // strict mode on.
                strictXml = true;
            }
        }

        /// <summary>
        /// Gets the number of characters parsed.
        /// </summary>
        /// <returns>The character position.</returns>
        public int GetCharPosition()
        {
            int x = charPosition; return x;
        }

        /// <summary>
        /// Parses each character of the given text.
        /// </summary>
        /// <param name="text">The text to parse.</param>
        public void ParseString(string text)
        {
            int i, len = text.Length;
            for (i = 0; i < len; i++)
            {
                ParseChar(text[i]);
            }

        }

        /// <summary>
        /// Resets all of the parser's cached buffers and parser state.  Also
        /// resets all member variables to their initial values.
        /// </summary>
        public void IsGuiAvailable()
        {
            // Pending text is sent before the reset so it is not lost silently.
            FlushContent(0);
            InitVars();
            xpath = "";
            SetRecordFilePath(null);
        }

        /// <summary>
        /// Gets the name of the current node.
        /// </summary>
        /// <returns>The name, or an empty string.</returns>
        public string GetCurrentNodeValue()
        {
            if(currentNode == null)
                return "";
            return currentNode.GetName();
        }

        /// <summary>
        /// Gets the text content of the current node.
        /// </summary>
        /// <returns>The text, or an empty string.</returns>
        public string GetCurrentNodeContent()
        {
            if(currentNode == null)
                return "";
            return currentNode.textBuffer.Text();
        }

        public XmlNode ResolveXPathNode(string path) {
            bool hasLeadingSlash = false;
            XmlNode foundDOM;
            StringTokenizer pathTokens;
            XmlNode tempDOM;
            // A leading '/' starts the search at the open node, which is the root once parsing has
            // finished; otherwise it starts at the current node, falling back to the open node
            // when there is none.
            if(path.StartsWith("/")) {
                hasLeadingSlash = true;
                path = TextHelper.Tail(path, 1);
            }

            foundDOM = null;
            if(hasLeadingSlash ||  currentNode == null) {
                foundDOM = openNode;
            } else {
                foundDOM = currentNode;
            }
            pathTokens = new StringTokenizer(path, "/");
            // An empty path after the '/' is removed returns the start node itself.
            if(pathTokens.HasMoreTokens() && foundDOM != null) {
                foundDOM = foundDOM.SelectNode(pathTokens, hasLeadingSlash);
            }
            tempDOM = foundDOM;
            return tempDOM;
        }
        
        /// <summary>
        /// Selects the node at the given path and fails if it is not found.
        /// </summary>
        /// <param name="path">An XPath pointer.</param>
        public void ValidateXPath(string path)
        {
            bool found = SelectXPath(path);
            if(!found) {
                throw new CodedException(207, "Invalid XPath.");
            }
        }

        /// <summary>
        /// Sets the XPath to use as the current node of the parsed tree.
        /// </summary>
        /// <param name="path">An XPath pointer.</param>
        /// <returns>true if the xpath was found, false otherwise.</returns>
        public bool SelectXPath(String path)
        {
            bool b;
            // Empty, null and "." paths select nothing and return false, without checking whether
            // a tree exists.
            if(path == null || path.Equals("") || path.Equals(".")) {
                b = false;
            } else {
                if(openNode == null) {
                    throw new CodedException(210, "DOM tree unavailable (set BuildDOM to true and reparse).");
                }
                XmlNode tempDOM;
                tempDOM = ResolveXPathNode(path);
                if(tempDOM != null) {
                    currentNode = tempDOM;
                    // Selecting a node makes the attribute and namespace getters report that
                    // node's lists, since they share the same fields as the parser.
                    attributeList = currentNode.attributes;
                    nodeNamespaces = currentNode.namespaces;
                    if(resolveXPathOnSet) {
                        // With the resolve-on-set option on, the stored path is the node's own
                        // canonical path instead of the text given.
                        path = tempDOM.GetPath();
                    }
                    xpath = path;
                }

                b = tempDOM == null ? false : true;
            }
            return b;
        }

        /// <summary>
        /// Sets the prefix that tag names must start with to be treated as markup.
        /// </summary>
        /// <param name="prefix">The prefix, or null for any tag.</param>
        public void SetElementPrefixFilter(String prefix)
        {
            elementPrefix = prefix;
        }

        /// <summary>
        /// Check whether or not the specified character is whitespace.
        /// </summary>
        /// <param name="ch">The character to check.</param>
        /// <returns></returns>
        private bool IsWhitespace(char ch) {
            bool y = (ch == ' ' || ch == '\t' 
                      || ch == '\n' || ch == '\r' || ch == '\f' || extraWhitespaceChars.IndexOf(ch) != -1);
            return y;
        }

        /// <summary>
        /// Check whether or not the specified character is
        /// a valid identifier character.
        /// </summary>
        /// <param name="c"></param>
        /// <returns></returns>
        private bool IsNameChar(char c) {
            bool x = ((c >= 'A' && c <= 'Z') || (c >= 'a' && c <= 'z') 
                      || (c >= '0' && c <= '9') || 
                      ((c == '.') || (c == '-') || (c == '_') || (c == ':')) || extraNameChars.IndexOf(c) != -1);
            return x;
        }

        /// <summary>
        /// Check whether the tag name matches the configured element prefix.
        /// </summary>
        /// <param name="tag"></param>
        /// <returns></returns>
        private bool MatchesElementPrefix(TextBuilder tag) {
            if(elementPrefix != null && !tag.Text().StartsWith(elementPrefix)) {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Add a character to the content buffer.
        /// </summary>
        /// <param name="c"></param>
        private void AppendContent(char c)
        {
            contentBuffer.Append(c);
        }

        /// <summary>
        /// Add a string to the content buffer.
        /// </summary>
        /// <param name="text"></param>
        private void AppendContent(String text)
        {
            contentBuffer.Append(text);
        }

        /// <summary>
        /// Send the content buffer to the handler in the way indicated.
        /// </summary>
        /// <param name="mode"></param>
        private void FlushContent(int mode)
        {
            String s;
            int i;

            // An empty buffer produces no event in any mode, so flushing more than once in a row
            // is harmless.
            if (contentBuffer.GetLength() == 0)
                return;
            switch (mode)
            {
                case 0:
                    s = contentBuffer.Text();
                    EmitText(s);
                    if (buildTree && openNode != null)
                    {
                        openNode.textBuffer.Append(s);
                    }
                    break;
                case 1:
                    EmitWhitespace(contentBuffer.Text());
                    break;
                case 2:
                    i = contentBuffer.GetLength();
                    // Modes 2 and 3 scan back over trailing whitespace. For example, "ab  " gives
                    // i = 2, so "ab" is sent as text and the two spaces are handled separately.
                    while (i > 0 && (IsWhitespace(TextConverter.ReadChar(contentBuffer, i - 1))))
                    {
                        --i;
                    }
                    if (i > 0)
                    {
                        s = TextConverter.ReadSubstring(contentBuffer, 0, i);
                        EmitText(s);
                        if (buildTree && openNode != null)
                        {
                            openNode.textBuffer.Append(s);
                        }
                    }
                    if (i < contentBuffer.GetLength()) {
                        EmitWhitespace(TextConverter.ReadToEnd(contentBuffer, i));
                    }
                    break;
                case 3:
                    i = contentBuffer.GetLength();
                    while (i > 0 && (IsWhitespace(TextConverter.ReadChar(contentBuffer, i - 1)))) {
                        --i;
                    }
                    if (i > 0) {
                        s = TextConverter.ReadSubstring(contentBuffer, 0, i);
                        EmitText(s);
                        if (buildTree && openNode != null)
                        {
                            openNode.textBuffer.Append(s);
                        }
                    }
                    // Mode 3 keeps the trailing whitespace as the start of the next content run
                    // instead of reporting it, so the buffer is replaced and not truncated.
                    contentBuffer = new TextBuilder(TextConverter.ReadToEnd(contentBuffer, i));
                    return;
            }
            contentBuffer.Truncate(0);
        }

        /// <summary>
        /// Resolve the entity reference just read.
        /// </summary>
        /// <param name="ch"></param>
        private void ResolveEntity(char ch)
        {
            FlushContent(0);
            entityValue.Truncate(0);
            String s = entityName.Text();
            // Predefined and numeric entities are resolved only while a tree is built. Otherwise
            // the reference is passed through as written, and the handler may replace it.
            if (buildTree)
            {
                if (s.Equals("lt"))
                {
                    entityValue.Append('<');
                }
                else if (s.Equals("gt"))
                {
                    entityValue.Append('>');
                }
                else if (s.Equals("amp"))
                {
                    entityValue.Append('&');
                }
                else if (s.Equals("apos"))
                {
                    entityValue.Append('\'');
                }
                else if (s.Equals("quot"))
                {
                    entityValue.Append('"');
                }
                else if (s.StartsWith("#"))
                {
                    try
                    {
                        // Numeric references are read as decimal only. "#x41" does not parse and
                        // the exception is swallowed, so the original text is kept.
                        char c = (char) int.Parse(TextHelper.Tail(s, 1));
                        entityValue.Append(c);
                    }
                    catch (System.Exception)
                    {
                    }
                }
            }
            // An unknown or unresolved name is rebuilt as '&' plus the name, with ';' only when
            // one actually ended it; for example, "&nbsp;" stays "&nbsp;".
            if (entityValue.GetLength() == 0)
            {
                // Restore original sequence when invalid
                entityValue.Append('&'); entityValue.Append(s);
                if (ch == ';')
                {
                    entityValue.Append(ch);
                }
            }
            // The handler receives the name and may rewrite the value in place; entityValue
            // therefore always holds the final text the caller appends.
            EmitAttributeValue(s, entityValue);
            entityName.Truncate(0);
        }

        /// <summary>
        /// Set the open tag (<tagname>) parsed.
        /// </summary>
        private void StartOpenTag()
        {
            FlushContent(0);
            elementName = tokenBuffer.Text();
            tokenBuffer.Truncate(0);
            attributeName = "";
            PushNamespaceScope();
            if(strictXml) {
                elementStack.AppendItem(elementName);
            }
        }

        /// <summary>
        /// Set the attribute name parsed.
        /// </summary>
        private void SetAttributeName() {
            attributeName = tokenBuffer.Text();
            tokenBuffer.Truncate(0);
        }

        /// <summary>
        /// Set the attribute just parsed.
        /// </summary>
        private void AddParsedAttribute()
        {
            // Only in strict mode are attributes beginning with "xmlns" taken as namespace
            // declarations. In loose mode they stay ordinary attributes.
            if(strictXml && attributeName.StartsWith("xmlns")) {
                // Got namespace definition
                String pref = "";
                int sep = attributeName.IndexOf(":");
                // For "xmlns:p" the prefix is "p"; a plain "xmlns" keeps the empty prefix, which
                // FindNamespace("") treats as the default namespace.
                if(sep > 0) {
                    pref = TextHelper.Tail(attributeName, sep + 1);
                }
                String val = tokenBuffer.Text();
                NamespaceDeclaration3 ns = new NamespaceDeclaration3(val, pref);
                // defaultNamespace is set here only when the prefix text is "xmlns", as in
                // "xmlns:xmlns".
                if(pref.Equals("xmlns")) {
                    defaultNamespace = ns;
                }
                if(recordNamespaces) {
                    nodeNamespaces.Add(ns);
                }
                // The declaration goes into the scope pushed by StartOpenTag for this element, so
                // it is visible to the element's own name and its attributes.
                AddNamespace(ns);
                CompareStrings(pref, val);
            } else {
                UrlPattern name = null;
                try {
                    name = ResolveAttributeName(attributeName);
                } catch (CodedException) {
                    if((prefixErrorFlags & 1) != 0) throw;
                    name = new UrlPattern(attributeName);
                }
                AddAttribute(name.Path, name.BaseUrl, name.Host, tokenBuffer.Text());
            }
            attributeName = "";
            tokenBuffer.Truncate(0);
        }

        /// <summary>
        /// Handle an element closed with '/>'.
        /// </summary>
        private void HandleEmptyElement()
        {
            tokenBuffer.Truncate(0);
            // The name is copied back into the token buffer because HandleEndElement reads the
            // element name from there.
            tokenBuffer.Append(elementName);
            HandleStartElement(EmptyElement);
            HandleEndElement(EmptyElement);
        }

        /// <summary>
        /// When we have all attribute information, tell the event handler the element
        /// has been started.
        /// </summary>
        private void HandleStartElement(bool isEmpty)
        {
            UrlPattern at = null;

            // Names are resolved against namespaces only in strict mode; loose HTML names are used
            // as written.
            if (strictXml) {at = ResolveElementName(elementName);}
            else {at = new UrlPattern(elementName);}
            if (TextHelper.EqualsIgnoreCase(elementName, "SCRIPT")) {inScript = true;}
            EmitStartElement(at.BaseUrl, at.Path, elementName, isEmpty);
            if(buildTree) {
                // The new node is linked to the current open node as its parent, takes ownership
                // of the gathered attribute and namespace lists, and becomes the open node.
                openNode = new XmlNode(openNode, at, attributeList, nodeNamespaces, tagStartPosition, charPosition, this, lineNumber);
            }
            // A fresh list is created, not cleared, because the previous list now belongs to the
            // node just built.
            attributeList = new ObjectList3();
            nodeNamespaces = new ObjectList3();
            elementName = "";
        }

        private void HandleEndElement(bool isEmpty)
        {
            FlushContent(0);
            String s = tokenBuffer.Text();
            UrlPattern at = null;
            if(strictXml) {
                at = ResolveElementName(s);
            } else {
                at = new UrlPattern(s);
            }
            if(inScript && TextHelper.EqualsIgnoreCase(s, "SCRIPT")) {
                inScript = false;
            }
            EmitEndElement(at.BaseUrl, at.Path, s, isEmpty);
            if(buildTree && openNode != null) {
                // The node records where it ends. For an empty element, reservedB copies
                // columnNumber; otherwise it is the position where the close tag starts.
                openNode.reservedA = charPosition;
                if(isEmpty) {
                    openNode.reservedB = openNode.columnNumber;
                } else {
                    openNode.reservedB = tagStartPosition;
                }
                // The root node has no parent; it is not appended anywhere and stays as openNode,
                // which is the tree's entry point.
                if(openNode.GetParent() != null) {
                    openNode.GetParent().AppendChild(openNode);
                    openNode = openNode.GetParent();
                }
            }
            if(strictXml) {
                // In strict mode each close tag must match the most recent open name exactly and
                // case-sensitively; any other close tag stops parsing with error 201.
                if(elementStack.IsEmpty() || !s.Equals(elementStack.PeekLast())) {
                    throw new CodedException(201, "Unbalanced element tag: " + s);
                }
                elementStack.SetCount(elementStack.CountItems() - 1);
                ObjectList3 al = (ObjectList3)namespaceScopes.GetItem(namespaceScopes.CountItems() - 1);
                if (al != null) {
                    int i = 0;
                    while (i < al.CountItems()) {
                        NamespaceDeclaration3 ns = (NamespaceDeclaration3)al.GetItem(i);
                        // Each namespace declared on the element being closed is reported to the
                        // handler as it goes out of scope.
                        EmitPiData(ns.GetUri()); i++;
                    }
                }
            }
            // The element's namespace scope is popped after the end event, so its prefixes still
            // resolve while that event is built.
            PopNamespaceScope();
            // After popping, the default namespace falls back to the nearest enclosing declaration
            // with an empty prefix, or null when there is none.
            defaultNamespace = FindNamespace("");
            tokenBuffer.Truncate(0);
        }

        /// <summary>
        /// Send the comment just parsed.
        /// </summary>
        private void HandleComment()
        {
            FlushContent(0);
            EmitCommentText(tokenBuffer.Text());
            tokenBuffer.Truncate(0);
        }

        /// <summary>
        /// Send the processing instruction just parsed, taking the
        /// encoding from its attributes.
        /// </summary>
        private void HandleProcessingInstruction()
        {
            FlushContent(0);
            String s1 = tokenBuffer.Text();
            int s1i = s1.IndexOf(" ");
            if(s1i > -1) {
                // Pseudo-attributes are read from the text after the first space, so "<?xml
                // version='1.0' encoding='utf-8'?>" changes the charset used for later text
                // events.
                String attrs = TextHelper.Tail(s1, s1i + 1);
                MatchEnumerator at = attributePattern.MatchAll(attrs);
                if(at.IsSuccess()) {
                    do {
                        String aname = at.GetGroupValue(1);
                        String atype = at.GetGroupValue(3);
                        if(TextHelper.EqualsIgnoreCase(aname, "encoding")) {
                            SetCharset(atype);
                        }
                        attributeList.Add(new XmlAttribute2(aname, "", "", atype));
                    } while(at.MoveNext());
                }
            }
            EmitEndTag(s1);
            // Pseudo-attributes exist only for the instruction's event and are cleared so they do
            // not attach to the next element.
            attributeList.Clear();
            tokenBuffer.Truncate(0);
        }

        /// <summary>
        /// Send the declaration just parsed.
        /// </summary>
        private void HandleDoctype()
        {
            FlushContent(0);
            EmitDoctype(tokenBuffer.Text());
            tokenBuffer.Truncate(0);
        }

        private void HandleCData()
        {
            EmitAttribute(tokenBuffer.Text().Trim(), contentBuffer.Text());
            // Only a section named exactly "CDATA" adds its content to the node text. Other
            // "<![...[" sections are reported but left out of the tree.
            if(buildTree && tokenBuffer.Text().Equals("CDATA") && openNode != null) {
                openNode.textBuffer.Append(contentBuffer);
            }
            tokenBuffer.Truncate(0);
            contentBuffer.Truncate(0);
        }

        /// <summary>
        /// Lookup an element prefix and return its name entry.
        /// </summary>
        /// <param name="qName">The prefixed element name (i.e. 'html:h1').</param>
        /// <returns>The name entry with the corresponding URI.</returns>
        private UrlPattern ResolveElementName(String qName)
        {
            UrlPattern at = LookupName(qName);
            if (at != null) {
                String val = ResolveElementPrefix(at.Host);
                // A cached entry is rebuilt when the prefix now maps to a different URI than when
                // the entry was cached. The check compares references, so two equal strings held
                // in different objects also trigger a lookup, which returns the existing entry.
                if (val != at.BaseUrl) {
                    at = GetOrAddName(qName, at.Host, at.Path, val);
                }
            } else {
                String s = qName;
                int pos = s.IndexOf(':');
                String itemHolder, attrHolder;
                // With no ':' the position is -1, so Tail(s, 0) keeps the whole name and the
                // prefix stays empty, which selects the default namespace.
                attrHolder = TextHelper.Tail(s, pos + 1);
                itemHolder = "";
                if (pos > 0) {
                    itemHolder = TextHelper.Slice(s, 0, pos);
                }
                String val = ResolveElementPrefix(itemHolder);
                at = GetOrAddName(qName, itemHolder, attrHolder, val);
            }
            return at;
        }

        /// <summary>
        /// Lookup an element prefix and return its namespace URI.
        /// </summary>
        /// <param name="prefix">The name prefix.</param>
        /// <returns>The namespace URI, or an empty string.</returns>
        private String ResolveElementPrefix(String prefix)
        {
            String s;
            NamespaceDeclaration3 ns = FindNamespace(prefix);
            if(ns == null && (prefix == null || prefix.Length == 0)) {
                ns = emptyNamespace;
            }
            if(ns == null) {
                CodedException fsge = new CodedException(202, "Unknown element prefix (can't find namespace).");
                // Flag bit 2 turns an unknown element prefix into a thrown error; otherwise it is
                // only reported and the URI is empty.
                if((prefixErrorFlags & 2) != 0) {
                    throw fsge;
                }
                ReportException(fsge);
                s = "";
            } else {
                s = ns.GetUri();
            }
            return s;
        }

        /// <summary>
        /// Lookup an attribute prefix and return its namespace URI.
        /// </summary>
        /// <param name="prefix">The name prefix.</param>
        /// <returns>The namespace URI, or an empty string.</returns>
        private String ResolveAttributePrefix(String prefix) {
            // Unprefixed attributes have no namespace. This differs from elements, which take the
            // default namespace.
            if(prefix == null || prefix.Length == 0) return "";
            NamespaceDeclaration3 ns = FindNamespace(prefix);
            String s;
            if(ns == null) {
                CodedException fsge = new CodedException(203, "Unknown attribute prefix (can't find namespace).");
                // Flag bit 1 turns an unknown attribute prefix into a thrown error; otherwise it
                // is only reported.
                if((prefixErrorFlags & 1) != 0) {
                    throw fsge;
                }
                ReportException(fsge);
                s = "";
            } else {
                s = ns.GetUri();
            }
            return s;
        }

        /// <summary>
        /// Lookup a name entry.
        /// </summary>
        /// <param name="qName">The prefixed element name (i.e. 'html:h1').</param>
        /// <returns>The name entry or null if none was found.</returns>
        private UrlPattern LookupName(String qName)
        {
            UrlPattern b = (UrlPattern)SystemUtil.GetDictionaryValue(nameTable, qName);
            return b;
        }

        /// <summary>
        /// Get the name entry for a name and namespace, adding it when missing.
        /// </summary>
        /// <param name="qName"></param>
        /// <param name="prefix"></param>
        /// <param name="localName"></param>
        /// <param name="uri"></param>
        /// <returns></returns>
        internal UrlPattern GetOrAddName(String qName, String prefix, String localName, String uri)
        {
            String n = qName;
            // Entries are keyed by the qualified name plus the URI, so one prefix bound to
            // different URIs in different scopes gets separate entries; the bare qualified name is
            // also pointed at the newest entry so LookupName finds it.
            if(uri != null && uri.Length > 0) {
                n = n + ":" + uri;
            }
            UrlPattern b = (UrlPattern)SystemUtil.GetDictionaryValue(nameTable, n);
            if(b == null) {
                b = new UrlPattern(prefix, localName, uri, qName);
                SystemUtil.SetDictionaryValue(nameTable, n, b);
                if(uri != null && uri.Length > 0) {
                    SystemUtil.SetDictionaryValue(nameTable, qName, b);
                }
            }
            return b;
        }

        /// <summary>
        /// Pop the top-most namespace holder off the stack.
        /// </summary>
        private void PopNamespaceScope()
        {
            if(namespaceScopes.CountItems() > 0) {
                namespaceScopes.SetCount(namespaceScopes.CountItems() - 1);
            }
        }

        /// <summary>
        /// Push a new namespace holder onto the stack.
        /// </summary>
        private void PushNamespaceScope()
        {
            // A null placeholder stands for a scope with no declarations; AddNamespace creates the
            // list only on first use.
            namespaceScopes.Add(null);
        }

        /// <summary>
        /// Push a namespace onto the namespace stack.
        /// </summary>
        /// <param name="ns"></param>
        private void AddNamespace(NamespaceDeclaration3 ns)
        {
            int pos = namespaceScopes.CountItems()-1;
            ObjectList3 al = (ObjectList3)namespaceScopes.GetItem(pos);
            if(al == null) {
                al = new ObjectList3();
                namespaceScopes.SetItem(al, pos);
            }
            al.Add(ns);
        }

        /// <summary>
        /// Find the top-most namespace with the given prefix.
        /// </summary>
        /// <param name="prefix">The prefix (without ':').</param>
        /// <returns>The namespace, or null.</returns>
        private NamespaceDeclaration3 FindNamespace(String prefix)
        {
            prefix = (prefix == null)?"":prefix;
            // The search runs from the innermost scope outwards, so a nearer declaration hides an
            // outer one with the same prefix.
            for(int i = namespaceScopes.CountItems() - 1; i >= 0; i--) {
                ObjectList3 al = (ObjectList3)namespaceScopes.GetItem(i);
                if(al != null) {
                    int jmax = al.CountItems();
                    for(int j = 0; j < jmax; j++) {
                        NamespaceDeclaration3 ns;
                        ns = (NamespaceDeclaration3)al.GetItem(j);
                        if(prefix.Equals(ns.GetPrefix())) {
                            return ns;
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Lookup an attribute name entry.
        /// </summary>
        /// <param name="qName">The attribute name (i.e. 'xsi:type').</param>
        /// <returns>The name entry.</returns>
        private UrlPattern ResolveAttributeName(String qName) {
            UrlPattern at = LookupName(qName);
            if (at != null && !"xml".Equals(at.Host)) {
                String val = ResolveAttributePrefix(at.Host);
                if (val != at.BaseUrl) {
                    at = GetOrAddName(qName, at.Host, at.Path, val);
                }
            } else {
                // No explicit entry for the attribute.
                // Create one.
                String s = qName;
                String itemHolder;
                itemHolder = "";
                int pos = qName.IndexOf(':');
                String val;
                if (pos > 0) {
                    itemHolder = TextHelper.Slice(qName, 0, pos);
                    // The "xml" prefix is bound by the XML specification and never needs to be
                    // declared.
                    if(itemHolder.Equals("xml")) {
                        val = "http://www.w3.org/XML/1998/namespace";
                    } else {
                        val = ResolveAttributePrefix(itemHolder);
                    }
                    s = TextHelper.Tail(qName, pos + 1);
                } else {
                    val = ResolveAttributePrefix(itemHolder);
                }
                at = GetOrAddName(qName, itemHolder, s, val);
            }
            return at;
        }

        /// <summary>
        /// Parse one character at a time.
        /// </summary>
        /// <param name="ch">The next character to parse.</param>
        protected internal void ParseChar(char ch)
        {
            // With caching on, every character is recorded before parsing, including characters
            // that are later put back into the text.
            if(cacheBuffer != null) {
                cacheBuffer.Append(ch);
            }
            // lineNumber counts '\n' only, so a lone '\r' does not start a new line; it begins at
            // 1.
            if(ch == '\n') {
                lineNumber++;
            }
            // charPosition is advanced before processing, so while a character is handled it holds
            // that character's one-based position.
            charPosition++;
            ProcessChar(ch);
        }

        /// <summary>
        /// Core state machine for parsing XML and loosely formed HTML.
        /// </summary>
        /// <param name="ch"></param>
        private void ProcessChar(char ch)
        {
            // State 8 collects whitespace that follows markup; the first non-whitespace character
            // sends that run to the handler as whitespace (mode 1) and drops back to content state
            // 0 before the character itself is handled.
            if(state == 8 && !IsWhitespace(ch)) {
                FlushContent(1);
                state = 0;
            }
            // State 2 is entered right after '<'. In strict XML a '<' not followed by a name
            // character, '/', '?' or '!' is treated as literal text: the '<' goes back into the
            // content buffer and the same character is reprocessed in state 0.
            if(state == 2) {
                if(strictXml && !(IsNameChar(ch) || ch == '/' || ch == '?' || ch == '!')) {
                    AppendContent('<');
                    state = 0;
                    ProcessChar(ch);
                    return;
                }
                // Any other character after '<' continues as a tag name in state 1, which the
                // switch below handles in this same call.
                state = 1;
            }
            switch(state) {
            case 8:	/* whitespace after markup */
                AppendContent(ch);
                break;
            case 0:	/* just got some data */
                switch (ch) {
                case '&':
                    entityName.Truncate(0);
                    state = 14;
                    break;
                case '<':
                    // charPosition has already been advanced for this '<', so subtracting one
                    // gives the zero-based offset of the '<' itself; for example, a '<' read as
                    // the fifth character yields 4.
                    tagStartPosition = charPosition -1;
                    // Mode 2 sends the text before the tag and reports its trailing whitespace
                    // separately, so whitespace before markup never lands in the text content.
                    FlushContent(2);
                    tokenBuffer.Truncate(0);
                    state = 2;
                    break;
                case '\n':
                    AppendContent(ch);
                    // Mode 3 flushes the text up to the newline but keeps the trailing whitespace,
                    // including the newline, in a fresh buffer, so it can still be reported as
                    // whitespace if markup follows.
                    if(flushOnNewLine) {
                        FlushContent(3);
                    }
                    break;
                default:
                    AppendContent(ch);
                    break;
                }
                break;
            case 14: /* in entity reference in content */
                // '#' is accepted so numeric references such as "&#65;" collect their digits in
                // the same name buffer.
                if(IsNameChar(ch) || (ch == '#')) {
                    entityName.Append(ch);
                } else {
                    // Any character that cannot extend the name ends the reference. A ';' is
                    // consumed as part of it, while any other terminator is reprocessed in state 0
                    // so that, for example, the '<' in "&amp<b>" still opens a tag.
                    ResolveEntity(ch);
                    AppendContent(entityValue.Text());
                    state = 0;
                    if(ch != ';') {
                        ProcessChar(ch);
                        return;
                    }
                }
                break;
            // States 15, 16 and 17 mirror state 14 for attribute values. They append the resolved
            // text to the value being built and return to the unquoted (7), single-quoted (11) or
            // double-quoted (12) value state.
            case 15:	/* in entity reference in unquoted attribute value */
                if(IsNameChar(ch) || (ch == '#')) {
                    entityName.Append(ch);
                } else {
                    ResolveEntity(ch);
                    tokenBuffer.Append(entityValue.Text());
                    state = 7;
                    if(ch != ';') {
                        ProcessChar(ch);
                        return;
                    }
                }
                break;
            case 16:	/* in entity reference in single-quoted attribute value */
                if(IsNameChar(ch) || (ch == '#')) {
                    entityName.Append(ch);
                } else {
                    ResolveEntity(ch);
                    tokenBuffer.Append(entityValue.Text());
                    state = 11;
                    if(ch != ';') {
                        ProcessChar(ch);
                        return;
                    }
                }
                break;
            case 17:	/* in entity reference in double-quoted attribute value */
                if(IsNameChar(ch) || (ch == '#')) {
                    entityName.Append(ch);
                } else {
                    ResolveEntity(ch);
                    tokenBuffer.Append(entityValue.Text());
                    state = 12;
                    if(ch != ';') {
                        ProcessChar(ch);
                        return;
                    }
                }
                break;
            case 21: /* in '<?...' */
                // A processing instruction ends only at "?>". The '?' was already appended, so one
                // character is cut from the buffer before it is handed on.
                if(ch == '>' && lastChar == '?') {
                    tokenBuffer.Truncate(tokenBuffer.GetLength()-1);
                    HandleProcessingInstruction();
                    state = 8;
                    break;
                }
                tokenBuffer.Append(ch);
                break;
            case 19: /* got '<!-' */
                // "<!--" opens a comment and clears the buffer. Any other character after "<!-"
                // turns this into a general declaration and keeps the text read so far.
                if(ch == '-') {
                    tokenBuffer.Truncate(0);
                    state = 20;
                    break;
                }
                state = 23;
                tokenBuffer.Append(ch);
                break;
            case 20: /* in '<!--...' */
                if(ch == '-') {
                    // A single '-' is held back in state 30 until the next character shows whether
                    // it starts the closing "--".
                    state = 30;
                    break;
                }
                tokenBuffer.Append(ch);
                break;
            case 30: /* got '<!--...-' */
                if(ch == '-') {
                    // The comment is emitted as soon as "--" is seen, before the closing '>' is
                    // checked, so the handler receives it even if state 31 then throws.
                    HandleComment();
                    state = 31;
                    break;
                }
                // A lone '-' is not the end marker, so the held '-' (lastChar) and the current
                // character are both restored to the comment text.
                tokenBuffer.Append(lastChar);
                tokenBuffer.Append(ch);
                state = 20;
                break;
            case 31: /* got '<!--...--' */
                // With HTML comments enabled, "-->" may be relaxed. Another '-' starts a new
                // comment right away, and whitespace before the '>' is skipped.
                if(htmlComments) {
                    if(ch == '-') {
                        state = 19;
                        break;
                    }
                    if(char.IsWhiteSpace(ch)) {
                        break;
                    }
                }
                // Outside those cases only '>' may follow "--", which enforces the XML rule
                // against "--" inside a comment.
                if(ch != '>') {
                    throw new CodedException(204, "Invalid XML: extra characters in comment declaration.");
                }
                state = 8;
                break;
            case 25: /* got '<![' */
                if(ch == '[') {
                    state = 24;
                    break;
                }
                // A "<![name ... ]>" section that is not opened by a second '[' ends at "]>"; the
                // ']' was appended, so it is cut before the section is emitted.
                if(ch == '>' && lastChar == ']') {
                    tokenBuffer.Truncate(tokenBuffer.GetLength()-1);
                    HandleCData();
                    state = 0;
                } else {
                    tokenBuffer.Append(ch);
                }
                break;
            case 24: /* in '<![CDATA[...' */
                // CDATA ends at "]]>". The two ']' characters were already added to the content
                // buffer, so two characters are cut; previousChar exists for this three-character
                // check.
                if(ch == '>' && lastChar == ']' && previousChar == ']') {
                    contentBuffer.Truncate(contentBuffer.GetLength()-2);
                    HandleCData();
                    state = 0;
                    break;
                }
                contentBuffer.Append(ch);
                break;
            case 22: /* got '<!' */
                if(ch == '[') {
                    state = 25;
                    break;
                }
                // The '-' is kept in the token in case this is not a comment after all; state 19
                // clears the token once a second '-' confirms "<!--".
                if(ch == '-') {
                    tokenBuffer.Append(ch);
                    state = 19;
                    break;
                }
                // An empty "<!>" is dropped without any event.
                if(ch == '>') {
                    state = 8;
                    break;
                }
                state = 23;
                tokenBuffer.Append(ch);
                break;
            case 23: /* in '<!...' declaration */
                if(ch == '>') {
                    state = 8;
                    HandleDoctype();
                    break;
                }
                // Brackets and quotes inside a declaration switch to states where a '>' does not
                // end it, so an internal subset or a quoted literal containing '>' stays whole.
                // All characters are kept either way.
                if(ch == '[') {
                    state = 28;
                } else if(ch == '"') {
                    state = 27;
                } else if(ch == '\'') {
                    state = 26;
                }
                tokenBuffer.Append(ch);
                break;
            case 28: /* in '[...' inside a declaration */
                if(ch == ']') {
                    state = 23;
                }
                tokenBuffer.Append(ch);
                break;
            case 26: /* in single-quoted text inside a declaration */
                if(ch == '\'') {
                    state = 23;
                }
                tokenBuffer.Append(ch);
                break;
            case 27: /* in double-quoted text inside a declaration */
                if(ch == '"') {
                    state = 23;
                }
                tokenBuffer.Append(ch);
                break;
            case 1:	/* got '<' and a tag name */
                if(IsNameChar(ch)) {
                    tokenBuffer.Append(ch);
                    break;
                }
                if(ch == '!') {
                    tokenBuffer.Truncate(0);
                    FlushContent(0);
                    state = 22;
                    break;
                }
                if(ch == '?') {
                    tokenBuffer.Truncate(0);
                    FlushContent(0);
                    state = 21;
                    break;
                }
                // A '/' right after '<' begins a close tag; a '/' after some name characters
                // instead falls through and closes the tag name as in "<br/>".
                if(ch == '/' && lastChar == '<') {
                    state = 13;
                    break;
                }
                // Inside a SCRIPT element, any tag other than a close tag is put back into the
                // text literally, so script code such as "a<b" is not parsed as markup.
                if(inScript) {
                    AppendContent('<');
                    AppendContent(tokenBuffer.Text());
                    state = 0;
                    ProcessChar(ch);
                    return;
                }
                // With an element prefix filter set, tags whose names lack the prefix are also put
                // back as text, and the character that ended the name is reprocessed as content.
                if(!MatchesElementPrefix(tokenBuffer)) {
                    AppendContent('<');
                    AppendContent(tokenBuffer.Text());
                    state = 0;
                    ProcessChar(ch);
                    return;
                }
                // StartOpenTag runs before the start element is emitted; it moves the name out of
                // the token buffer, pushes a namespace scope and, in strict mode, records the name
                // for matching the close tag.
                StartOpenTag();
                if(ch == '>') {
                    // lastChar is '/' for "<br/>", which is handled as a start immediately
                    // followed by an end of the same element.
                    if(lastChar == '/') {
                        HandleEmptyElement();
                    } else {
                        HandleStartElement(OpenElement);
                    }
                    state = 8;
                } else {
                    state = 3;
                }
                break;
            case  3: /* in a start tag, before an attribute */
                // '/' is skipped here so that a trailing "/>" is recognised by the '>' branch
                // through lastChar.
                if(IsWhitespace(ch) || (ch == '/')) {
                    break;
                }
                if(ch == '>') {
                    if(lastChar == '/') {
                        HandleEmptyElement();
                    } else {
                        HandleStartElement(OpenElement);
                    }
                    state = 8;
                    break;
                }
                tokenBuffer.Append(ch);
                state = 4;
                break;
            case  4: /* in an attribute name */
                if(IsWhitespace(ch) || ch == '>' || ch == '=' || ch == '/') {
                    SetAttributeName();
                    if(IsWhitespace(ch)) {
                        state = 5;
                        break;
                    }
                    // An attribute that has no '=' is stored at once with an empty value; after
                    // '=', the value states store it later.
                    if(ch != '=') {
                        AddParsedAttribute();
                    }

                    if(ch == '>') {
                        if(lastChar == '/') {
                            HandleEmptyElement();
                        } else {
                            HandleStartElement(OpenElement);
                        }
                        state = 8;
                        break;
                    }
                    // A '/' ends the name and waits in state 3, where the next character either
                    // starts a new attribute or closes the tag.
                    state = ch == '=' ? 6 : 3;
                } else {
                    tokenBuffer.Append(ch);
                }
                break;
            case  5: /* after an attribute name */
                if(IsWhitespace(ch)) {
                    break;
                }
                switch(ch) {
                case '>':
                    AddParsedAttribute();
                    if(lastChar == '/') {
                        HandleEmptyElement();
                    } else {
                        HandleStartElement(OpenElement);
                    }
                    state = 8;
                    break;
                case '=':
                    state = 6;
                    break;
                default:
                    // A new name after a name with no value stores the previous attribute with an
                    // empty value, then starts collecting the new name from this character.
                    AddParsedAttribute();
                    tokenBuffer.Append(ch);
                    state = 4;
                    break;
                }
                break;
            case  6: /* got '=' after an attribute name */
                if(IsWhitespace(ch)) {
                    break;
                }
                switch(ch) {
                case '>':
                    // In strict XML, '=' with no value before '>' is an error; in loose HTML the
                    // attribute is stored with an empty value.
                    if(strictXml) {
                        throw new CodedException(204, "Invalid XML markup.");
                    }
                    AddParsedAttribute();
                    if(lastChar == '/') {
                        HandleEmptyElement();
                    } else {
                        HandleStartElement(OpenElement);
                    }
                    state = 8;
                    break;
                case '\'':
                    state = 11;
                    break;
                case '"':
                    state = 12;
                    break;
                case '&':
                    entityName.Truncate(0);
                    state = 15;
                    break;
                default:
                    tokenBuffer.Append(ch);
                    state = 7;
                    break;
                }
                break;
            case  7: /* in an unquoted attribute value */
                if(ch == '&') {
                    entityName.Truncate(0);
                    state = 15;
                    break;
                }
                if(IsWhitespace(ch) || ch == '>') {
                    // In "<a href=x/>" the '/' was appended to the unquoted value, so it is
                    // removed before the value is stored and the element is treated as empty.
                    if(ch == '>' && lastChar == '/') {
                        tokenBuffer.Truncate(tokenBuffer.GetLength() - 1);
                    }
                    AddParsedAttribute();
                    if(ch == '>') {
                        if(lastChar == '/') {
                            HandleEmptyElement();
                        } else {
                            HandleStartElement(OpenElement);
                        }
                        state = 8;
                        break;
                    }
                    state = 3;
                } else {
                    tokenBuffer.Append(ch);
                }
                break;
            case 11: /* in a single-quoted attribute value */
                switch(ch) {
                case '&':
                    entityName.Truncate(0);
                    state = 16;
                    break;
                case '\'':
                    AddParsedAttribute();
                    // After a closing quote, state 3 expects whitespace, '/', '>' or the next
                    // attribute name.
                    state = 3;
                    break;
                default:
                    tokenBuffer.Append(ch);
                    break;
                }
                break;
            case 12: /* in a double-quoted attribute value */
                switch(ch) {
                case '&':
                    entityName.Truncate(0);
                    state = 17;
                    break;
                case '"':
                    AddParsedAttribute();
                    state = 3;
                    break;
                default:
                    tokenBuffer.Append(ch);
                    break;
                }
                break;
            case 13: /* in '</name' */
                if(IsNameChar(ch)) {
                    tokenBuffer.Append(ch);
                } else {
                    // The character that ends the name is reprocessed in state 29, so a '>' right
                    // after the name closes the tag.
                    state = 29;
                    ProcessChar(ch);
                }
                break;
            case 29: /* after the name of a close tag */
                if(!IsWhitespace(ch)) {
                    // A close tag that fails the prefix filter is written back to the text as "</"
                    // plus the name, matching how the open tag was treated.
                    if(!MatchesElementPrefix(tokenBuffer)) {
                        AppendContent("</");
                        AppendContent(tokenBuffer.Text());
                        state = 0;
                        ProcessChar(ch);
                        return;
                    }
                    HandleEndElement(OpenElement);
                    // Characters other than '>' after the name and its whitespace go to state 18;
                    // there they are errors in strict XML and otherwise skipped up to '>'.
                    state = ch != '>' ? 18 : 8;
                }
                break;
            case 18:	/* extra characters in a close tag */
                if(strictXml) {
                    throw new CodedException(204, "Invalid XML markup.");
                }
                if(ch == '>') {
                    // Unlike other tag ends, this returns to state 0, not 8, so the whitespace
                    // after such a tag is kept as text.
                    state = 0;
                }
                break;
            default:
                break;
            }
            // Both previous characters are updated after every handled character. Recursive calls
            // return early, so the outer call does not shift the history a second time.
            previousChar = lastChar;
            lastChar = ch;
            ((SyncBase)this).ThrowPendingException();
        }

        /// <summary>
        /// Send text content to the handler.
        /// </summary>
        /// <param name="text"></param>
        public void EmitText(String text)
        {
            if(handler != null) {
                // Text is converted to bytes using the current charset, which an encoding
                // pseudo-attribute in a processing instruction can change.
                handler.f(TextConverter.StringToBytesWithEncoding(text, ((SyncBase)this).GetCharset()));
            }
        }

        public void CompareStrings(String prefix, String uri)
        {
            if(handler != null) {
                handler.Q(prefix, uri);
            }

        }

        public void EmitPiData(string text)
        {
            if (handler != null)
            {
                handler.I(text);
            }

        }

        public void EmitWhitespace(string text)
        {
            if (handler != null)
            {
                handler.H(text);
            }

        }

        public void EmitAttributeValue(String entity, TextBuilder value) {
            if(handler != null) {
                // A one-element array lets the handler return a replacement value, which is copied
                // back into the caller's buffer.
                String[] valHolder = new String[1];
                valHolder[0] = value.Text();
                handler.g(entity, valHolder);

                // If returned value is valid
                // set the proper components.
                value.Truncate(0);
                value.Append(valHolder[0]);
            }
        }

        public void EmitStartElement(string uri, string localName, string qName, bool isEmpty) {
            if(handler != null) {
                handler.f(uri, localName, qName, isEmpty);
            }
        }

        public void EmitEndElement(String uri, String localName, String qName, bool isEmpty) {
            if(handler != null) {
                handler.M(uri, localName, qName, isEmpty);
            }
        }

        public void EmitEndTag(String text) {
            if(handler != null) {
                handler.g(text);
            }
        }

        public void EmitCommentText(String text) {
            if(handler != null) {
                handler.w(text);
            }
        }

        public void EmitAttribute(String name, String text) {
            if(handler != null) {
                handler.t(name, text);
            }
        }

        public void EmitDoctype(String text) {
            if(handler != null) {
                handler.e(text);
            }
        }

        public override void ReportStatus(int code, string message) {
            if(handler != null) {
                handler.e(code, message);
            }
        }
    };
};
