/*
 * Parses JSON text that arrives one character at a time, reports its structure and values to an
 * optional JsonWriter and, when enabled, builds a PathNode tree that can later be searched by
 * slash-separated paths. WriteString passes characters to Emit, which caches and counts them and
 * hands them to ProcessChar. ProcessChar moves through the states held in state.Index, gathers
 * token text in state.Entry, and calls StartContainer, FlushToken and EndElement, which go on to
 * PushName, PopName and the Emit* callbacks. Reset, run by the constructor, creates the token
 * buffer; SetBuildDom(true) must come before parsing for TrySelectPath to work. CharBuffer is the
 * growable character buffer behind tokens and the cache, NamedToken holds a labelled token with a
 * position, and ProgressStream turns bytes read from a wrapped stream into progress notifications.
 */
using System;
using System.Data.SqlTypes;
using System.Collections;
using System.Web;
using System.Windows.Forms;
using System.Xml;
using System.Xml.XPath;
using Microsoft.VisualBasic;
using MelmeTro;
using nsoftware.Sys;

namespace AS2Connector34y
{
    #region JsonParser
    /// <summary>
    /// state.Index holds the parser state: 0 before any input, 1 waiting for the top-level '{' or
    /// '[', 4 inside an object waiting for a property name or '}', 6 reading a property name, 10
    /// waiting for ':', 5 waiting for a value, 7, 8 and 9 reading a string, a number or a
    /// true/false/null constant, 11 after a value waiting for ',' or a closing bracket, and 13
    /// after the top-level container has closed.
    /// </summary>
    internal sealed class JsonParser : ExpectSession
    {
        /// <summary>
        /// Counts every character passed to Emit, including whitespace and a leading byte order
        /// mark. PathNode start and end markers are taken from it, so a marker is the 1-based index
        /// of the character being processed when the node was created or closed.
        /// </summary>
        private int position; // int
        /// <summary>
        /// Holds 2 for each open object and 3 for each open array, with the innermost on top. A
        /// closing bracket pops it and must match, and a depth of zero ends the document.
        /// </summary>
        private IntStack typeStack;
        /// <summary>
        /// Stays null unless SetBuildDom(true) was called before parsing; in DOM mode it is the
        /// node being filled, and TrySelectPath refuses to run while it is null.
        /// </summary>
        protected internal PathNode currentNode;
        /// <summary>
        /// Set by TrySelectPath; FindNode starts relative paths from it.
        /// </summary>
        protected internal PathNode selectedNode;
        /// <summary>
        /// When true, a PathNode tree is built and element names are not kept in state.Record.
        /// </summary>
        private bool buildDom; // bool
        /// <summary>
        /// Decides whether state.Path after a selection is the node's own path or the string the
        /// caller passed in.
        /// </summary>
        private bool useNodePath; // bool
        private string extraWhitespace; // string
        private char lastChar;
        /// <summary>
        /// Set when the first character after any byte order mark is '(', and cleared when a ')'
        /// arrives after the document has ended.
        /// </summary>
        private bool isJsonp; // bool
        /// <summary>
        /// Lets state 13 accept any character after the document instead of rejecting it.
        /// </summary>
        private bool allowTrailing; // bool
        /// <summary>
        /// When true, "{" and "[" markers are pushed into the name list alongside names, and
        /// PopName matches closing brackets against them.
        /// </summary>
        private bool trackBrackets; // bool
        /// <summary>
        /// Callback target. It stays null when the constructor's source object is not a JsonWriter,
        /// and then every Emit* method and OnError does nothing.
        /// </summary>
        private JsonWriter writer;
        /// <summary>
        /// Shared parser fields: Index is the state, Count the number of escape characters still to
        /// pass, Entry the token buffer, Cursor the raw-input cache, Record the list of open names,
        /// and IsActive switches unescaping.
        /// </summary>
        private PartnerConfigOperation2.PartnerState state;

        /// <summary>
        /// Passes DefaultProps to the base class, gives every field its starting value, then calls
        /// Reset.
        /// </summary>
        public JsonParser(object SourceObject, object DefaultProps)
            : base(DefaultProps)
        {
            this.position = 0;
            this.state.Index = 0;
            this.typeStack = new IntStack();
            this.state.Record = new SegmentArrayList();
            this.currentNode = null;
            this.selectedNode = null;
            this.state.Cursor = null;
            this.state.Entry = null;
            this.buildDom = false;
            this.useNodePath = true;
            this.extraWhitespace = "";
            this.state.Path = "";
            this.lastChar = '\x0';
            this.isJsonp = false;
            this.state.Count = 0;
            this.state.IsActive = false;
            this.allowTrailing = false;
            this.trackBrackets = false;
            this.Waiting = false;
            this.state.IsReady = false;
            this.state.Label = "";
            this.writer = null;
            // Only a JsonWriter is kept as callback target; any other source object leaves writer
            // null.
            if (!(SourceObject is JsonWriter))
            {
            }
            else
            {
                this.writer = (JsonWriter)SourceObject;
            }
            // Needed before any input: the lines above leave state.Entry null, and Reset creates
            // it, so Emit would fail without it.
            this.Reset();
        }

        /* Initializes this parser. */
        private void Reset()
        {
            this.lastChar = '\x0';  /* initialize the character entering from the last call */
            this.state.Count = 0;
            this.position = 0;  /* initialize the number of processed characters */
            this.state.Index = 0;
            this.isJsonp = false;
            // Only the depth is reset; the stack keeps its grown array.
            this.typeStack.Reset();
            XmlNode.ClearList<System.Collections.ArrayList>(this.state.Record, 476, 392);
            // A fresh 16-character cache is installed on each reset, so caching is on after a
            // reset until SetBufferEnabled(false), and text cached from an earlier parse is
            // dropped.
            this.state.Cursor = new CharBuffer();
            this.state.Entry = new CharBuffer();
            this.currentNode = null;
            this.selectedNode = null;
            // GetText later supplies this encoding name to EmitStringValue when values are turned
            // into bytes.
            this.SetText("utf-8"); /* Initialize character code */
        }

        /// <summary>
        /// Handles the "CacheContent" option itself and passes any other option to the base class.
        /// When a.e("CacheContent") holds and a.M() is true, the current caching flag is returned
        /// as text; otherwise caching is switched by a.D() and an empty string is returned.
        /// </summary>
        protected internal override string ApplyConfig(IOptionReader a)
        {
            if (a.e("CacheContent"))
            {
                if (a.M())
                {
                    return RandomAccessFile.JoinStrings<object, object>("", (object)this.GetDoubleByteFlag(), 'ʶ', 658);
                }
                this.SetBufferEnabled(a.D());
            }
            else
            {
                return base.ApplyConfig(a);
            }
            return "";
        }

        /* Set whether to create a JSON DOM tree */
        public void SetBuildDom(bool a)
        {
            this.buildDom = a;
        }

        /* Set whether to cache the contents of the read data */
        public void SetBufferEnabled(bool a)
        {
            // Enabling allocates a new 65536-character cache, which still grows if needed, and
            // drops any earlier content. Disabling sets it to null, so Emit stops caching and
            // GetDoubleByteFlag reports false.
            this.state.Cursor = a ? new CharBuffer(65536) : null;
        }

        /* Set whether to unescape the string values */
        public void SetAbsoluteTimeout(bool a)
        {
            // IsActive is read by Unescape; while it is false, names and values pass through raw,
            // and string values keep their surrounding quotes.
            this.state.IsActive = a;
        }

        /* Set whether to allow characters after the end of the JSON data */
        public void SetTrailingAllowed(bool a)
        {
            this.allowTrailing = a;
        }

        /* Obtain whether the cache of received data is on */
        public bool GetDoubleByteFlag()
        {
            // True whenever a cache exists, which includes the state right after Reset.
            return this.state.Cursor != null;
        }

        /* Select the node of the specified path */
        public bool TrySelectPath(string a)
        {
            // A null, empty or "." path selects nothing: it returns false and changes neither the
            // selection nor state.Path.
            if (a == null || ConnectorBase.AreEqual<string, string>(a, "", 290, 'ě') || ConnectorBase.AreEqual<string, string>(a, ".", 375, 'Ŏ'))
            {
                return false;
            }
            if (this.currentNode == null)
            {
                // The tree exists only when buildDom was on during parsing, so error 10234 reports
                // a missing tree rather than a missing node.
                throw new ConnectorException2(10234, "DOM tree unavailable (set BuildDOM to true and reparse).");
            }
            PathNode node = this.FindNode(a); /* Get data from the specified node */
            // When no node is found, the previous selection and path stay in place and false is
            // returned.
            if (node != null)
            {
                this.selectedNode = node; /* Set the current node */
                if (this.useNodePath)
                {
                    this.state.Path = node.GetPath(); /* Obtain the path of the current node */
                }
                else
                {
                    this.state.Path = a;
                }
            }
            return node != null;
        }

        /* Specify the path of the node to get */
        public PathNode FindNode(string a)
        {
            // The path is split on "/" into a PathQuery, which Navigate then walks.
            PathQuery jsonInfo = new PathQuery(a, "/");
            /* An absolute path, or no selected node, searches from the root */
            bool fromRoot = FlaggedEnvelope.StartsWithText<string, string>(a, "/", 338, 'Ĭ') || this.selectedNode == null;
            PathNode current = fromRoot ? this.currentNode : this.selectedNode;
            // When jsonInfo.j() is false or there is no start node, the start node itself is
            // returned unchanged.
            if (jsonInfo.j() && current != null)
            {
                // The start-from-root flag and state.IsReady go to Navigate; a result that is not
                // a PathNode becomes null through the cast.
                current = current.Navigate(jsonInfo, fromRoot, this.state.IsReady) as PathNode;
            }
            return (current as PathNode);
        }

        /* Obtain the character data of the node */
        public string AttachCurrentThread()
        {
            // Without a selection, this returns state.Label while Waiting is set. EmitStringValue
            // fills Label only for the duration of a value callback, so a writer calling this from
            // inside that callback gets the value being reported; at other times it gets "".
            System.Collections.Generic.IEnumerable<char> nodeValue;
            if (this.selectedNode == null)
            {
                nodeValue = this.Waiting ? this.state.Label : "";
            }
            else
            {
                nodeValue = this.selectedNode.Builder.V();
            }
            return nodeValue as string;
        }

        /* Input the string of parsing object */
        public void WriteString(string a)
        {
            // All parser state lives in fields between calls, so a document may be passed in any
            // number of pieces, each of them character by character.
            int len = HashDeriveBytes.GetStringLength<string>(a, 'Ʊ', 'Ƣ');
            for (int i = 0; i < len; i++)
            {
                this.Emit(MelmeTro.As2connectorOps.CheckLicense.CharAt<string>(a, i, 'ϯ', 987));
            }
        }

        /* Input the character data of parsing object */
        protected internal void Emit(char a)
        {
            // The cache records each raw character before it is parsed, including whitespace and a
            // byte order mark.
            if (this.state.Cursor != null)
            {
                this.state.Cursor.Append(a);
            }
            /* Parse character */
            this.position = this.position + 1;
            // Incremented before parsing, so nodes created or closed by this character get its own
            // 1-based index as their marker.
            this.ProcessChar(a);
        }

        /* トークンの解釈 */
        private void ProcessChar(char a)
        {
            // Whitespace branches add the character to Entry and return early, which skips the
            // lastChar update at the end. Outside strings, lastChar therefore holds the last
            // non-whitespace character; for "{ }" it is still '{' when '}' arrives, so the object
            // is treated as empty.
            string strPath;
            int type;
            switch (this.state.Index)
            {
                case 0 /* Start */:
                    // 65279 is U+FEFF, the byte order mark; it is skipped and the state stays 0.
                    if (a == 65279)
                    { /* Identify BOM */
                        break;
                    }
                    this.state.Index = 1;
                    // JSONP form: for ({"a":1}), the '(' is consumed here, the object is parsed,
                    // and the final ')' is accepted in state 13.
                    if (a == '(')
                    { /* Identify JSONP */
                        this.isJsonp = true;
                    }
                    else
                    {
                        // Any other first character is processed again as the start of the
                        // document.
                        goto case 1;
                    }
                    break;
                case 1 /* Start processing */:
                    // Leading whitespace is buffered and handed to EmitContent once the first
                    // bracket arrives.
                    if (!this.IsWhitespace(a))
                    {
                        this.FlushToken(1);
                        switch (a)
                        {
                            case '{' /* Start value */:
                                this.StartContainer(true, 2);
                                break;
                            case '[' /* Start values */:
                                this.StartContainer(true, 3);
                                break;
                            default:
                                // Anything else at the top level, including a bare value such as
                                // 42, is rejected with 10232.
                                throw new ConnectorException2(10232, "Invalid JSON markup.");
                        }
                    }
                    else
                    {
                        this.AppendToken(a);
                        return;
                    }
                    break;
                case 4 /* JSON value */:
                    // Count is the escape counter for states 6 and 7; it starts at zero for the
                    // name that may follow.
                    this.state.Count = 0;
                    if (!this.IsWhitespace(a))
                    {
                        this.FlushToken(1);
                        // A '}' here comes right after '{' or ','. Setting state 11 and recursing
                        // lets that state pop the object type and move the DOM pointer; the code
                        // that follows then closes the enclosing element.
                        if (a == '}')
                        { /* Empty element */
                            this.state.Index = 11;
                            this.ProcessChar(a);
                            if (this.trackBrackets)
                            {
                                this.PopName("}");
                                if (this.buildDom)
                                {
                                    // For nested {"a":{}}, the inner '}' leaves currentNode on the
                                    // "a" member node, and this closes that member and appends it
                                    // to its parent.
                                    this.EndElement();
                                }
                                else
                                {
                                    /* Look at the previous element */
                                    strPath = (string)this.state.Record.GetAt(this.state.Record.CountItems() - 1);
                                    if (!ConnectorBase.AreEqual<string, string>(strPath, "[", 151, '®'))
                                    {
                                        this.PopName(strPath); /* Remove the index of an array element name */
                                    }
                                }
                            }
                            else
                            {
                                this.EndElement();
                            }
                        }
                        else if (a == '"')
                        { /* Start property */
                            // The opening quote of a name is not buffered, so Entry holds only the
                            // name's characters and escapes.
                            this.state.Index = 6;
                        }
                        else
                        {
                            throw new ConnectorException2(10232, "Invalid JSON markup.");
                        }
                    }
                    else
                    {
                        this.AppendToken(a);
                        return;
                    }
                    break;
                case 5 /* Start value */:
                    this.state.Count = 0;
                    if (!this.IsWhitespace(a))
                    {
                        this.FlushToken(1);
                        if (a == '"')
                        { /* Start a string value */
                            // For string values the opening quote is kept in Entry; Unescape later
                            // strips the outer pair.
                            this.AppendToken(a);
                            this.state.Index = 7;
                        }
                        else if (this.IsNumberChar(a))
                        { /* Start numeric characters */
                            // The first digit or sign is already in Entry when state 8 takes over.
                            this.AppendToken(a);
                            this.state.Index = 8;
                        }
                        else if (a == '{')
                        { /* Start empty JSON value */
                            this.StartContainer(true, 2);
                        }
                        else if (a == '[')
                        { /* Start empty JSON value */
                            this.StartContainer(true, 3);
                        }
                        else if (a == ']')
                        { /* No value */
                            // A ']' where a value was expected means an empty array; state 11 pops
                            // the 3 and discards the element prepared for the first item.
                            this.state.Index = 11;
                            this.ProcessChar(a);
                        }
                        else
                        {
                            // Any other character starts a constant, which state 9 checks against
                            // true, false and null.
                            this.AppendToken(a);
                            this.state.Index = 9;
                        }
                    }
                    else
                    {
                        this.AppendToken(a);
                        return;
                    }
                    break;
                case 10 /* Element name */:
                    if (!this.IsWhitespace(a))
                    {
                        this.FlushToken(1);
                        // Apart from whitespace, only ':' may follow a property name.
                        if (a == ':')
                        { /* Start the value */
                            this.state.Index = 5;
                        }
                        else
                        {
                            throw new ConnectorException2(10232, "Invalid JSON markup.");
                        }
                    }
                    else
                    {
                        this.AppendToken(a);
                        return;
                    }
                    break;
                case 11: /* After a value */
                    if (!this.IsWhitespace(a))
                    {
                        this.FlushToken(1);
                        switch (a)
                        {
                            case ',':
                                // A comma starts the next member or element of the container on
                                // top without pushing a new type: objects go to state 4 and arrays
                                // to state 5, and in DOM mode a new sibling node is created.
                                this.StartContainer(false, this.typeStack.Peek());
                                break;
                            case '}':
                                /* Invalid JSON structure */
                                type = this.typeStack.Pop();
                                if (type != 2)
                                {
                                    throw new ConnectorException2(10232, "Invalid JSON markup.");
                                }
                                // lastChar is '{' for an empty object, even with whitespace
                                // inside. No member was closed, so in DOM mode the placeholder
                                // member node from StartContainer is left by moving to its parent
                                // without being appended to the tree.
                                if (this.lastChar == '{') /* Empty element */
                                {
                                    if (this.buildDom)
                                    {
                                        this.currentNode = this.currentNode.GetParent();
                                    }
                                }
                                else
                                {
                                    if (this.trackBrackets)
                                    {
                                        this.PopName("}");
                                        if (this.buildDom)
                                        {
                                            this.EndElement();
                                        }
                                        else
                                        {
                                            /* Look at the previous element */
                                            strPath = (string)this.state.Record.GetAt(this.state.Record.CountItems() - 1);
                                            // "json" is the name StartContainer pushes for the
                                            // top-level container.
                                            if (ConnectorBase.AreEqual<string, string>(strPath, "json", 646, 'ʿ'))
                                            {
                                                this.PopName(strPath);
                                            }
                                            else if (!ConnectorBase.AreEqual<string, string>(strPath, "[", 479, 'Ǧ'))
                                            {
                                                this.PopName(strPath); /* Remove the index of an array element name */
                                            }
                                        }
                                    }
                                    else
                                    {
                                        this.EndElement();
                                    }
                                }
                                // Depth zero means the top-level container has closed; from here
                                // state 13 accepts only whitespace, a JSONP ')' or, if allowed,
                                // trailing text.
                                if (this.typeStack.GetCount() == 0)
                                {
                                    this.state.Index = 13;
                                }
                                break;
                            case ']':
                                type = this.typeStack.Pop();
                                if (type != 3)
                                {
                                    throw new ConnectorException2(10232, "Invalid JSON markup.");
                                }
                                // For "[]", the empty name pushed for the would-be first element
                                // is popped here, and in DOM mode its element node is discarded.
                                // EndElement below then closes the array's own element, for
                                // example the "json" root.
                                if (this.lastChar == '[')
                                { /* Empty element */
                                    if (!this.trackBrackets)
                                    {
                                        this.PopName("");
                                    }
                                    if (this.buildDom)
                                    {
                                        this.currentNode = this.currentNode.GetParent();
                                    }
                                }
                                if (this.trackBrackets)
                                {
                                    this.PopName("]");
                                    if (this.buildDom)
                                    {
                                        this.EndElement();
                                    }
                                    else
                                    {
                                        /* Look at the previous element */
                                        strPath = (string)this.state.Record.GetAt(this.state.Record.CountItems() - 1);
                                        if (!ConnectorBase.AreEqual<string, string>(strPath, "[", 682, 'ʓ'))
                                        {
                                            this.PopName(strPath); /* Remove the index of an array element name */
                                        }
                                    }
                                }
                                else
                                {
                                    this.EndElement();
                                }
                                /* Parsing last */
                                if (this.typeStack.GetCount() == 0)
                                {
                                    this.state.Index = 13;
                                }
                                break;
                            default:
                                throw new ConnectorException2(10232, "Invalid JSON markup.");
                        }
                    }
                    else
                    {
                        this.AppendToken(a);
                        return;
                    }
                    break;
                case 6 /* String property value */:
                    // Count tracks escapes: '\\' sets it to 1, the next character brings it to 0,
                    // and a 'u' sets it to 4 so the four hex digits pass as well. For the name
                    // a\"b, the escaped quote therefore does not end the name.
                    if (this.state.Count == 0)
                    {
                        if (a == '\\')
                        {
                            this.AppendToken(a);
                            this.state.Count = 1;
                        }
                        else if (a == '"')
                        {
                            if (this.currentNode != null)
                            {
                                // In DOM mode the node gets the unescaped name, while
                                // FlushToken(2) passes the raw buffered text to PushName and the
                                // callbacks.
                                this.currentNode.SetName(this.Unescape(SmimeMessageBuilder.ConvertToString<object>(this.state.Entry, 850, 874)));
                            }
                            this.FlushToken(2);
                            this.state.Index = 10;
                        }
                        else
                        {
                            this.AppendToken(a);
                        }
                    }
                    else
                    {
                        this.AppendToken(a);
                        this.state.Count--;
                        if (a == 'u')
                        {
                            this.state.Count = 4;
                        }
                    }
                    break;
                case 7 /* String value */:
                    // Every character, including the closing quote, goes into Entry, so the buffer
                    // holds the complete quoted literal.
                    this.AppendToken(a);
                    if (this.state.Count == 0)
                    {
                        if (a == '\\')
                        {
                            this.state.Count = 1;
                        }
                        else if (a == '"')
                        {
                            this.FlushToken(0);
                            // With bracket tracking and no tree, array elements have no name entry
                            // of their own, so PopName("") only reports the end of the element;
                            // otherwise EndElement closes the member or element node.
                            if (this.trackBrackets && !this.buildDom && ConnectorBase.AreEqual<string, string>((string)this.state.Record.GetAt(this.state.Record.CountItems() - 1), "[", 395, 'Ʋ'))
                            { /* Is in array */
                                /* Index added to name */
                                this.PopName("");
                            }
                            else
                            {
                                this.EndElement();
                            }
                            this.state.Index = 11;
                        }
                    }
                    else
                    {
                        this.state.Count--;
                        if (a == 'u')
                        {
                            this.state.Count = 4;
                        }
                    }
                    break;
                case 8 /* Numeric value */:
                    // The whitespace or delimiter that ends a number is not part of it. It is
                    // processed again in state 11, so both 1, and 1] work.
                    if (this.IsWhitespace(a) || this.IsDelimiter(a))
                    {
                        this.FlushToken(0);
                        if (this.trackBrackets && !this.buildDom && ConnectorBase.AreEqual<string, string>((string)this.state.Record.GetAt(this.state.Record.CountItems() - 1), "[", 473, 'Ǡ'))
                        { /* Is in array */
                            /* Index added to name */
                            this.PopName("");
                        }
                        else
                        {
                            this.EndElement();
                        }
                        this.state.Index = 11;
                        this.ProcessChar(a);
                    }
                    else if (this.IsNumberChar(a))
                    {
                        // Only membership in the number character set is checked here.
                        this.AppendToken(a);
                    }
                    else
                    {
                        throw new ConnectorException2(10232, "Invalid JSON markup.");
                    }
                    break;
                case 9 /* Constant value */:
                    if (this.IsWhitespace(a) || this.IsDelimiter(a))
                    {
                        string value = SmimeMessageBuilder.ConvertToString<object>(this.state.Entry, 834, 890);
                        // The comparison ignores case, so TRUE and Null are accepted.
                        if (!(CertificateCodec.EqualsIgnoreCase(value, "true") || CertificateCodec.EqualsIgnoreCase(value, "false") || CertificateCodec.EqualsIgnoreCase(value, "null")))
                        {
                            throw new ConnectorException2(10232, "Invalid JSON markup.");
                        }
                        this.FlushToken(0);
                        if (this.trackBrackets && !this.buildDom && ConnectorBase.AreEqual<string, string>((string)this.state.Record.GetAt(this.state.Record.CountItems() - 1), "[", 409, 'Ơ'))
                        { /* Is in array */
                            /* Index added to name */
                            this.PopName("");
                        }
                        else
                        {
                            this.EndElement();
                        }
                        this.state.Index = 11;
                        this.ProcessChar(a);
                    }
                    else if (this.state.Entry.GetLength() < 5) /* Continue the constant value */
                    {
                        this.AppendToken(a);
                    }
                    else
                    {
                        throw new ConnectorException2(10232, "Invalid JSON markup.");
                    }
                    break;
                case 13: /* Finish treatment */
                    // One ')' closes a JSONP wrapper. Once isJsonp is cleared, another ')' is
                    // treated like any other trailing character.
                    if (this.isJsonp && a == ')')
                    {
                        this.isJsonp = false;
                    }
                    else
                    {
                        if (!this.allowTrailing && !this.IsWhitespace(a))
                        {
                            throw new ConnectorException2(10232, "Invalid JSON markup.");
                        }
                    }
                    break;
            }
            // This is skipped by the early returns for whitespace, so lastChar holds the last
            // significant character.
            this.lastChar = a; /* Save parsing end token */
        }

        /* Change the escaped characters */
        private string Unescape(string a)
        {
            // The text is returned unchanged when it is null or empty, or when unescaping is off.
            if (a == null || HashDeriveBytes.GetStringLength<string>(a, 'ʧ', 'ʴ') == 0 || !this.state.IsActive)
            {
                return a;
            }
            CharBuffer toStr = new CharBuffer();
            for (int i = 0; i < a.Length; i++)
            {
                char c = MelmeTro.As2connectorOps.CheckLicense.CharAt<string>(a, i, '˻', 719);
                // A backslash in the last position is not treated as an escape and is kept.
                if (c == '\\' && i < HashDeriveBytes.GetStringLength<string>(a, 'P', 'C') - 1)
                { /* Start the escape character is found */
                    i = i + 1;
                    c = MelmeTro.As2connectorOps.CheckLicense.CharAt<string>(a, i, 'Ǳ', 453);
                    switch (c)
                    {
                        case '"':
                        case '/':
                        case '\\':
                            toStr.Append(c);
                            break;
                        case 'b':
                            toStr.Append('\b');
                            break;
                        case 'f':
                            toStr.Append('\f');
                            break;
                        case 'n':
                            toStr.Append('\n');
                            break;
                        case 'r':
                            toStr.Append('\r');
                            break;
                        case 't':
                            toStr.Append('\t');
                            break;
                        case 'u': /* If the 4 characters are secured behind */
                            if (i < HashDeriveBytes.GetStringLength<string>(a, 'y', 'j') - 4)
                            { /* Translated into a 16-bit value,check the value */
                                byte[] buf = new byte[2];
                                buf[0] = (byte)(int.Parse(CertificateCodec.SliceString(a, i + 1, i + 3), System.Globalization.NumberStyles.HexNumber) & 0xff);
                                buf[1] = (byte)(int.Parse(CertificateCodec.SliceString(a, i + 3, i + 5), System.Globalization.NumberStyles.HexNumber) & 0xff);
                                toStr.Append((char)(((buf[0] & 0xff) << 8) | (buf[1] & 0xff)));
                                i += 4;
                            }
                            else
                            {
                                // When fewer than four characters follow, the backslash and 'u'
                                // are kept literally.
                                toStr.Append('\\');
                                toStr.Append(c);
                            }
                            break;
                        default:
                            // Unknown escapes such as \x keep their backslash.
                            toStr.Append('\\');
                            toStr.Append(c);
                            break;
                    }
                }
                else if (c != '"' || i != 0 && i != HashDeriveBytes.GetStringLength<string>(a, 'Ċ', 'ę') - 1)
                { /* No need to escape */
                    toStr.Append(c);
                }
            }
            return toStr.ToString();
        }

        /* Register element */
        private void StartContainer(bool a, int b)
        {
            // a is true for a new container opened by '{' or '[', and false for the next item
            // after a comma; b is 2 for an object and 3 for an array.
            if (a)
            {
                this.typeStack.Push(b);
            }
            // The first container also creates the "json" root, so every path starts from that
            // name.
            if (a && this.typeStack.GetCount() == 1)
            {
                if (this.buildDom)
                {
                    this.currentNode = new PathNode(this.currentNode, "json", this.position);
                }
                this.PushName("json");
            }
            if (b == 2)
            { /* The object as the parent element */
                if (this.buildDom)
                {
                    // The member node is created without a name; state 6 sets the name once the
                    // property name is read.
                    this.currentNode = new PathNode(this.currentNode, this.position);
                }
                if (this.trackBrackets && a)
                {
                    this.PushName("{");
                }
                this.state.Index = 4;
            }
            else
            { /* As the parent element */
                if (this.buildDom)
                {
                    // Array element nodes are named "".
                    this.currentNode = new PathNode(this.currentNode, "", this.position);
                }
                if (this.trackBrackets)
                {
                    if (a)
                    {
                        this.PushName("[");
                    }
                }
                else
                {
                    // Without bracket tracking, each array element, including each one after a
                    // comma, gets an empty name, and PopName removes it when the element closes.
                    this.PushName("");
                }
                this.state.Index = 5;
            }
        }

        /* Register the element content */
        private void EndElement()
        {
            // Without a tree, currentNode is null and "" is passed. When brackets are not tracked,
            // PopName replaces it with the recorded name.
            this.CloseElement((this.currentNode == null) ? "" : this.currentNode.GetName());
        }

        /* Register the element content */
        private void CloseElement(string a)
        {
            // Nodes are appended to their parent only when closed, so the tree holds only finished
            // elements. The root has no parent and stays current.
            this.PopName(a);
            if (this.buildDom)
            {
                this.currentNode.Marker = this.position;
                if (this.currentNode.GetParent() != null)
                {
                    this.currentNode.GetParent().Append(this.currentNode);
                    this.currentNode = this.currentNode.GetParent();
                }
            }
        }

        /* Record character */
        private void AppendToken(char a)
        {
            this.state.Entry.Append(a);
        }

        /* Interpret the buffer */
        private void FlushToken(int a)
        {
            // 0 reports a value, 1 reports whitespace between tokens, and 2 pushes a property
            // name; in every case Entry is cleared afterwards.
            switch (a)
            {
                case 0:
                    // An empty buffer reports nothing, for example a number ended right away by a
                    // delimiter.
                    if (this.state.Entry.GetLength() > 0)
                    {
                        string valueBuf = this.Unescape(SmimeMessageBuilder.ConvertToString<object>(this.state.Entry, 745, 721));
                        this.EmitStringValue(valueBuf);
                        if (this.currentNode != null)
                        {
                            this.currentNode.Builder.lf(valueBuf);
                        }
                    }
                    break;
                case 1:
                    if (this.state.Entry.GetLength() > 0)
                    {
                        this.EmitContent(SmimeMessageBuilder.ConvertToString<object>(this.state.Entry, 29, 37));
                    }
                    break;
                case 2:
                    // The name is pushed even when empty, so the key "" still opens an element.
                    this.PushName(SmimeMessageBuilder.ConvertToString<object>(this.state.Entry, 799, 807));
                    break;
            }
            this.state.Entry.Clear();
        }

        /* Determine-specific character */
        private bool IsWhitespace(char a)
        {
            bool ret = (a == ' ' || a == '\t' || a == '\n' || a == '\r' || a == '\x0C' || EdiElementNode2.IndexOfChar<string>(this.extraWhitespace, a, 650, 671) != -1);
            return ret;
        }

        /* Determines whether a part of the number */
        private bool IsNumberChar(char a)
        {
            bool ret = ((a >= '0' && a <= '9') || a == '-' || a == '+' || a == '.' || a == 'e' || a == 'E');
            return ret;
        }

        /* Judging break */
        private bool IsDelimiter(char a)
        {
            // ':' is absent here because only property names are followed by a colon, and state 10
            // handles that.
            bool ret = (a == ',' || a == '}' || a == ']');
            return ret;
        }

        /* Register element */
        private void PushName(string a)
        {
            // In DOM mode the list is not used; names are only reported through EmitMarkup.
            if (!this.buildDom)
            {
                nsoftware.Sys.Internal.Public.AdapterInfo.w<object, System.Collections.ArrayList>(this.state.Record, a, 59, 72);
            }
            this.EmitMarkup(a);
        }

        /* Remove the last element name */
        private void PopName(string a)
        {
            string lastName;
            // Nothing is removed in DOM mode or when the list is empty, and then the argument is
            // reported as given.
            if (!this.buildDom && this.state.Record.CountItems() > 0)
            {
                if (this.trackBrackets)
                {
                    lastName = (string)this.state.Record.GetAt(this.state.Record.CountItems() - 1);
                    // Reading the condition, the last entry is removed when it equals the
                    // argument, when "]" closes "[", or when "}" meets anything other than "["; so
                    // "}" leaves a pending "[" in place.
                    bool keep = !ConnectorBase.AreEqual<string, string>(lastName, a, 900, 'ν')
                        && !(ConnectorBase.AreEqual<string, string>(a, "]", 852, '\u036D') && ConnectorBase.AreEqual<string, string>(lastName, "[", 491, 'ǒ'))
                        && (!ConnectorBase.AreEqual<string, string>(a, "}", 61, '\u0004') || !ConnectorBase.AreEqual<string, string>(lastName, "{", 153, '\u00A0') && ConnectorBase.AreEqual<string, string>(lastName, "[", 533, 'Ȭ'));
                    if (!keep)
                    {
                        this.state.Record.DeleteAt(this.state.Record.CountItems() - 1);
                    }
                }
                else
                {
                    // Without bracket tracking the argument is ignored: the last recorded name is
                    // removed and reported instead, so "" from EndElement becomes, for example,
                    // "a".
                    a = (string)this.state.Record.GetAt(this.state.Record.CountItems() - 1);
                    this.state.Record.DeleteAt(this.state.Record.CountItems() - 1);
                }
            }
            this.EmitText(a);
        }

        /* Callback Register element content */
        public void EmitStringValue(string a)
        {
            if (this.writer != null)
            {
                // While Waiting, the value is not encoded: it sits in state.Label for the duration
                // of the writer call, and empty bytes are passed instead.
                if (this.Waiting)
                {
                    this.state.Label = a;
                    this.writer.s(ComponentBase.EmptyBytes);
                    this.state.Label = "";
                }
                else
                {
                    // Otherwise the value is encoded with the name from GetText, which Reset sets
                    // to "utf-8".
                    this.writer.s(CertificateCodec.EncodeWithEncoding(a, ((ComponentBase)this).GetText()));
                }
            }
        }

        /* Callback Remove the last element name */
        public void EmitText(string a)
        {
            if (this.writer != null)
            {
                this.writer.U(a);
            }
        }

        public override void OnError(int a, string b)
        {
            if (this.writer != null)
            {
                this.writer.H(a, b);
            }
        }

        public void EmitContent(string a)
        {
            // Receives the whitespace that FlushToken(1) buffered between tokens.
            if (this.writer != null)
            {
                this.writer.c(a);
            }
        }

        /* Callback Register element */
        public void EmitMarkup(string a)
        {
            if (this.writer != null)
            {
                this.writer.W(a);
            }
        }
    }
    #endregion
    #region IntStack
    /// <summary>
    /// Growable int stack behind the parser's type stack; the array starts at 16 entries and
    /// doubles.
    /// </summary>
    internal sealed class IntStack
    {
        private int capacity; // int  
        private int count; // int 
        private PrivateKeyEntry.IntHolder holder;

        public void Reset()
        {
            this.count = 0;
        }

        public void Push(int a)
        {
            this.holder.Values[this.count++] = a;
            // Growth happens after a push fills the array: the 16th push makes count 16 and
            // doubles capacity to 32, so the next push always has room.
            if (this.count == this.capacity)
            {
                this.capacity *= 2;
                Array temp = new int[this.capacity];
                TimeUtilities.CopyArray(this.holder.Values, 0, (int[])(temp), 0, this.count);
                this.holder.Values = temp as int[];
            }
        }

        public int Pop()
        {
            // Pop and Peek assume a non-empty stack; on an empty one the index is -1 and the
            // runtime throws IndexOutOfRangeException.
            return this.holder.Values[--this.count];
        }

        public int Peek()
        {
            return this.holder.Values[this.count - 1];
        }

        public int GetCount()
        {
            return this.count;
        }

        public IntStack()
        {
            Array initBuf = new int[16];
            this.holder.Values = initBuf as int[];
            this.capacity = 16;
            this.count = 0;
        }
    }
    #endregion
    #region CharBuffer
    /// <summary>
    /// Growable character buffer used for token text and the input cache; it keeps its array across
    /// Clear calls.
    /// </summary>
    internal sealed class CharBuffer
    {
        private char[] chars; // char バッファ
        private int length; // int バッファの文字数
        private nsoftware.Sys.Internal.Public.CSystemTime.IntHolder capacity;


        public CharBuffer()
            : this(16)
        {
        }

        public CharBuffer(int a)
        {
            this.capacity = new nsoftware.Sys.Internal.Public.CSystemTime.IntHolder();
            this.chars = null;
            this.length = 0;
            int nc = 0;
            capacity.Value = nc;
            this.chars = new char[a];
            int n = a;
            capacity.Value = n;
        }

        /* Allocating buffer */
        private void Grow()
        {
            capacity.Value *= 2;
            // Doubling past int.MaxValue wraps to a negative number, which is clamped to
            // 0x7FFFFFFF.
            if (capacity.Value < 0)
            {
                capacity.Value = 0x7FFFFFFF;
            }
            Array temp = new char[capacity.Value];
            TimeUtilities.CopyArray(chars, 0, (char[])(temp), 0, this.length);
            this.chars = temp as char[];
        }

        /* Appneding the character in the buffer */
        public void Append(char a)
        {
            // Growth happens after the append that fills the array, so the next append always has
            // a free slot.
            chars[this.length++] = a;
            if (this.length == capacity.Value)
            {
                Grow();
            }
        }

        /* Obain the number of characters in the buffer */
        public int GetLength()
        {
            return this.length;
        }

        /* Clear the buffer */
        public void Clear()
        {
            // Only the length is reset; the grown array is reused for the next token.
            this.length = 0;
        }

        /* Obtain the characters in the buffer as a string */
        override public string ToString()
        {
            // Copies just the first length characters into a new string; later appends do not
            // change it.
            System.IEquatable<string> ret = new string(chars, 0, this.length);
            return ret as string;
        }
    }
    #endregion
    #region NamedToken
    /// <summary>
    /// Holds a label, a token text in settings.f, a target in o, and a position.
    /// </summary>
    internal sealed class NamedToken : EdiNodeBase
    {
        private string label;
        private int number;
        private MelmeTro.As2connectorOps.AppLock.AppLockSettings settings;


        public NamedToken() : this("", "", "", 0)
        {
        }

        public NamedToken(string name, string address, string target, int position)
        {
            this.settings = new MelmeTro.As2connectorOps.AppLock.AppLockSettings();
            this.label = "";
            object temp = "";
            settings.f = temp as string;
            this.o = "";
            this.number = 0;
            this.label = name;
            System.IComparable initValue = address;
            this.settings.f = initValue as string;
            this.o = target;
            this.number = position;
        }

        public string GetToken()
        {
            System.IEquatable<string> ret = this.settings.f;
            return ret as string;
        }

        public string GetTarget()
        {
            System.Collections.Generic.IEnumerable<char> ret = this.o;
            return ret as string;
        }

        public int GetPosition()
        {
            int ret = (number);
            return ret;
        }

        /// <summary>
        /// With a label the result is quoted and followed by the token in angle brackets; label Ops
        /// and token T1 give "Ops" &lt;T1&gt;. Without a label it is just the token.
        /// </summary>
        public string Describe()
        {
            System.IComparable<string> value;
            if (HashDeriveBytes.GetStringLength<string>(this.label, 'ϛ', 'ψ') > 0)
            {
                System.Array tmpData = new string[5];
                ((string[])(tmpData))[0] = "\"";
                ((string[])(tmpData))[1] = this.label;
                ((string[])(tmpData))[2] = "\" <";
                ((string[])(tmpData))[3] = this.settings.f;
                ((string[])(tmpData))[4] = ">";
                value = StringPacketBuffer.JoinStrings((string[])(tmpData), 'ϛ', 917);
            }
            else
            {
                value = this.settings.f;
            }
            return value as string;
        }

        /* Override the methods of the Object class */
        public override bool Equals(object obj)
        {
            EdiNodeBase a;
            bool ret;

            // Two tokens are equal when their token text and position match; the label and target
            // are ignored, and any non-NamedToken gives false.
            if (obj is NamedToken)
            {
                a = (NamedToken)obj;
                ret = ConnectorBase.AreEqual<string, string>(this.settings.f, ((NamedToken)(a)).GetToken(), 799, '\u0326') && (number == ((NamedToken)(a)).GetPosition());
            }
            else
            {
                ret = false;
            }
            return ret;
        }

        public override int GetHashCode()
        {
            // The hash code comes from the fields compared in Equals.
            int ret = (GetToken() == null ? 0 : GetToken().GetHashCode()) ^ number;
            return ret;
        }

        public override object Clone()
        {
            // MemberwiseClone copies fields shallowly, so reference-typed fields are shared with
            // the clone.
            object ret = MemberwiseClone();
            return ret;
        }
    }
    #endregion
    #region ProgressStream
    /// <summary>
    /// Wraps an EdiStream and maps the bytes read onto a progress range between a start and an end
    /// value. StartOffset counts bytes, EndOffset is the count at the last report, StreamPosition
    /// holds the total size, and ReadCount holds the start value.
    /// </summary>
    internal sealed class ProgressStream : EdiStream
    {
        private nsoftware.Sys.Internal.Public.CSystemTime.IntHolder endPercent;
        /* Process that wraps a normal reader. */

        internal ProgressStream(EdiStream inner, long total, int startValue, int endValue, MimeBuilder builder, object syncRoot)
        {
            this.endPercent = new nsoftware.Sys.Internal.Public.CSystemTime.IntHolder();
            this.StartOffset = 0;
            this.EndOffset = 0;
            this.RootLink = inner;
            this.StreamPosition = total;
            this.ReadCount = startValue;
            int n = endValue;
            this.endPercent.Value = n;
            this.State = builder;
            this.Tag = syncRoot;
            // Length is the number of bytes per progress step: a total of 1,000,000 with start 10
            // and end 60 gives 20000. When end does not exceed start, it falls back to 1000000.
            this.Length = endValue > startValue ? this.StreamPosition / (endValue - startValue) : 1000000;
        }

        private void ReportProgress(int a)
        {
            this.StartOffset += a;
            /* Execute progress report interval */
            if (this.StartOffset - this.EndOffset > this.Length)
            {
                // NotifyProgress and the EndOffset update run together under a lock on the object
                // the caller passed in.
                lock (this.Tag)
                {
                    if (this.StreamPosition != 0)
                    {
                        // Example: a total of 1,000,000, start 10, end 60 and 20001 bytes read
                        // give 10 + 20001*50/1000000 = 11 with integer division. A zero total
                        // skips the call but still moves EndOffset.
                        this.State.NotifyProgress(this.ReadCount + ((int)(this.StartOffset * (this.endPercent.Value - this.ReadCount) / this.StreamPosition)));
                    }
                    this.EndOffset = this.StartOffset;
                }
            }
        }

        public override int ReadByte()
        {
            int value = this.RootLink.ReadByte();
            // A single byte read counts as one, whatever value the inner stream returned.
            this.ReportProgress(1);
            return value;
        }

        public override int FillBuffer(byte[] buf)
        {
            int val = this.RootLink.FillBuffer(buf);
            this.ReportProgress(val);
            return val;
        }

        public override int ReadBytes(byte[] buf, int offset, int len)
        {
            int val = this.RootLink.ReadBytes(buf, offset, len);
            this.ReportProgress(val);
            return val;
        }

        public override long Seek(long resumepos)
        {
            long value = this.RootLink.Seek(resumepos);
            // The seek target is added to the byte count, so the skipped range counts toward
            // progress.
            StartOffset += resumepos;
            return value;
        }

        public override void Close()
        {
            // Closing only closes the inner stream; no final progress report is made.
            this.RootLink.Close();
        }
    }
    #endregion
}
