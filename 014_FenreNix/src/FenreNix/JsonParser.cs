/*
 * Parses JSON incrementally, one character at a time, as a state machine whose current state is
 * kept in bufferSize and whose open containers are tracked as object or array kinds on an
 * IntStack. Text enters through WriteString or AppendChar, which can copy it into a whole-input
 * CharBuffer and count it, and ProcessChar then routes each character by state. Whitespace and
 * scalar text gather in a token buffer and are flushed to an optional ICommandSink as data,
 * values, names or closing text. When DOM building is on, a tree of PathNode2 nodes grows and can
 * later be queried with slash-separated paths through GetConfig and FindNode; when it is off, a
 * name stack and a parallel count stack describe the current nesting. IntStack and CharBuffer are
 * small growable int and char arrays that hold that state.
 */
using System;
using System.Collections;
using System.Globalization;
namespace FenreNix
{
    internal sealed class JsonParser : ExpectSession
    {
        /// <summary>
        /// Error codes passed to CodecException: the parser throws InvalidJsonErrorCode for any
        /// markup it rejects, InvalidXPathErrorCode from ParseInt and DomUnavailableErrorCode from
        /// GetConfig.
        /// </summary>
        public const int BaseErrorCode = 10000;
        public const int ReservedErrorCode = 10231;
        public const int InvalidJsonErrorCode = 10232;
        public const int InvalidXPathErrorCode = 10233;
        public const int DomUnavailableErrorCode = 10234;
        /// <summary>
        /// Token kinds for FlushToken: a value goes to OutputValue and into the current node's
        /// valueBuffer, data (gathered whitespace) goes to OutputData, and a name is pushed onto
        /// the name stack.
        /// </summary>
        private const int TokenValue = 0;
        private const int TokenData = 1;
        private const int TokenName = 2;
        /// <summary>
        /// Parser states stored in bufferSize; ContainerObject and ContainerArray are also the
        /// kinds pushed onto state.Parent, and OpenContainer moves to StateObjectKey for objects
        /// and to StateValue for arrays.
        /// </summary>
        private const int StateStart = 0;
        private const int StateRoot = 1;
        private const int ContainerObject = 2;
        private const int ContainerArray = 3;
        private const int StateObjectKey = 4;
        private const int StateValue = 5;
        private const int StateKey = 6;
        private const int StateString = 7;
        private const int StateNumber = 8;
        private const int StateLiteral = 9;
        private const int StateColon = 10;
        private const int StateAfterValue = 11;
        private const int StateDone = 13;
        /// <summary>
        /// Names of open levels while no DOM is built: "json" for the root, each object key, "" for
        /// each array element, and in root-wrapped mode the markers "{" and "[".
        /// </summary>
        private TypedArrayList<string> nameStack;
        /// <summary>
        /// CurrentNode is the DOM node being filled during the parse and is the root once the parse
        /// ends; SelectedNode is the node last chosen by GetConfig, and relative paths start from
        /// it.
        /// </summary>
        protected internal PathNode2 CurrentNode;
        protected internal PathNode2 SelectedNode;
        /// <summary>
        /// Set true in the constructor; GetConfig then records the node's full path rather than the
        /// path text it was given.
        /// </summary>
        private bool useFullPath;
        private string currentPath;
        /// <summary>
        /// Last non-whitespace character handled, because the whitespace branches return before it
        /// is updated; the closing cases compare it with '{' or '[' to detect an empty container.
        /// </summary>
        private char lastChar;
        /// <summary>
        /// When set, Unescape decodes escape sequences and strips the surrounding quotes; when
        /// clear, value tokens and DOM key names pass through raw.
        /// </summary>
        private bool unescapeStrings;
        /// <summary>
        /// When set, StateDone accepts any character after the root container has closed.
        /// </summary>
        private bool allowTrailing;
        private ICommandSink commandSink;
        /// <summary>
        /// Shared parse state: Size counts the characters fed in, Parent stacks container kinds,
        /// LeftChild holds the whole input while buffering is on, RightChild gathers the current
        /// token, HasLeft turns on DOM building, and HasRight is passed to path resolution as the
        /// flat-mode flag.
        /// </summary>
        private Rc2KeyCodec.Rc2State state;
        /// <summary>
        /// Sets every option to its default (full paths on; unescaping, trailing text, root-wrapped
        /// mode and DOM off). The sink is kept only if it implements ICommandSink, and otherwise
        /// the Output methods do nothing. ResetState then allocates the buffers.
        /// </summary>
        public JsonParser(object sink, object owner) : base(owner)
        {
            state = new Rc2KeyCodec.Rc2State();
            state.Size = 0;
            bufferSize = 0;
            state.Parent = new IntStack();
            nameStack = new TypedArrayList<string>();
            lineHistory = new TypedArrayList<int>();
            CurrentNode = null;
            SelectedNode = null;
            state.LeftChild = null;
            state.RightChild = null;
            state.HasLeft = false;
            useFullPath = true;
            recordFileName = "";
            currentPath = "";
            lastChar = '\0';
            isRecording = false;
            recordedCount = 0;
            unescapeStrings = false;
            allowTrailing = false;
            flushPending = false;
            state.HasRight = false;
            commandSink = null;
            if (sink is ICommandSink)
            {
                commandSink = (ICommandSink)sink;
            }
            ResetState();
        }
        /// <summary>
        /// Returns to StateStart for a new document but keeps the options. A fresh whole-input
        /// buffer is created, so buffering is on after every reset even if SetBuffering(false) was
        /// called earlier, and the DOM root and the selection are dropped.
        /// </summary>
        private void ResetState()
        {
            lastChar = '\0';
            recordedCount = 0;
            state.Size = 0;
            bufferSize = 0;
            isRecording = false;
            state.Parent.Clear();
            // The name stack and lineHistory are cleared.
            CommandDispatcher.ClearCollection<ArrayList>(nameStack, ';', '\u0316');
            lineHistory.Clear();
            state.LeftChild = new CharBuffer();
            state.RightChild = new CharBuffer();
            CurrentNode = null;
            SelectedNode = null;
            SetText("utf-8");
        }
        /// <summary>
        /// Full reset: on top of ResetState it clears the recorded selection path and any stored
        /// exception. Restart makes the same call.
        /// </summary>
        public void GetPollCount()
        {
            ResetState();
            currentPath = "";
            SetException(null);
        }
        public void Restart()
        {
            GetPollCount();
        }
        /// <summary>
        /// Handles only the "CacheContent" entry and passes every other entry to the base class.
        /// When GetFlag is true it reports HasBuffer; otherwise it turns whole-input buffering on
        /// or off from the entry's boolean.
        /// </summary>
        protected internal override string GetConfigValue(ConfigEntry entry)
        {
            if (!entry.Matches("CacheContent"))
            {
                return base.GetConfigValue(entry);
            }
            if (entry.GetFlag())
            {
                return EntryContext.FormatValue<object, object>("", HasBuffer(), 949, 920) as string;
            }
            SetBuffering(entry.ParseBool());
            return "";
        }
        /// <summary>
        /// HasLeft flag: while it is true, OpenContainer creates PathNode2 nodes and PushName and
        /// PopName leave the name stack untouched.
        /// </summary>
        public bool IsBuildingDom()
        {
            return state.HasLeft;
        }
        public void SetBuildingDom(bool value)
        {
            state.HasLeft = value;
        }
        /// <summary>
        /// A new buffer with room for 65,536 characters replaces any text buffered so far; turning
        /// buffering off makes GetSelectedValue return an empty string.
        /// </summary>
        public void SetBuffering(bool value)
        {
            state.LeftChild = value ? new CharBuffer(65536) : null;
        }
        /// <summary>
        /// Returns the unescape option that Unescape reads.
        /// </summary>
        public bool EnsureMasterThread()
        {
            return unescapeStrings;
        }
        public void SetUnescapeStrings(bool value)
        {
            unescapeStrings = value;
        }
        /// <summary>
        /// Returns the option that lets StateDone accept trailing characters.
        /// </summary>
        public bool IsSynchronizeEvents()
        {
            return allowTrailing;
        }
        public void SetCustomEventQueue(bool value)
        {
            allowTrailing = value;
        }
        /// <summary>
        /// Root-wrapped mode changes how the name stack tracks containers: it adds "{" and "["
        /// markers and counts array elements in the count stack.
        /// </summary>
        public bool IsRootWrapped()
        {
            return flushPending;
        }
        public void SetRootWrapped(bool value)
        {
            flushPending = value;
        }
        /// <summary>
        /// Flat mode is read only by FindNode, which passes it to ResolvePathRecursive.
        /// </summary>
        public bool IsAbsoluteTimeout()
        {
            return state.HasRight;
        }
        public void SetFlatMode(bool value)
        {
            state.HasRight = value;
        }
        public bool HasBuffer()
        {
            return state.LeftChild != null;
        }
        /// <summary>
        /// Returns the live list rather than a copy, so it keeps changing as parsing goes on.
        /// </summary>
        public TypedArrayList<string> GetNameStack()
        {
            return nameStack;
        }
        /// <summary>
        /// Each entry pairs with the name at the same index. In root-wrapped mode a "[" entry
        /// starts at -1 and grows by one per element, so it holds the zero-based index of the
        /// latest element; for example, ["x","y"] goes -1, 0, 1.
        /// </summary>
        public TypedArrayList<int> GetCountStack()
        {
            return lineHistory;
        }
        /// <summary>
        /// Returns an empty list when nothing is selected; otherwise it returns the selected node's
        /// children list through an as-cast, which gives null if that list is of another type.
        /// </summary>
        public TrackedArrayList GetSelectedItems()
        {
            if (SelectedNode == null)
            {
                return new TrackedArrayList();
            }
            return SelectedNode.GetChildrenList() as TrackedArrayList;
        }
        public string GetSelectedText()
        {
            if (SelectedNode == null)
            {
                return "";
            }
            return SelectedNode.GetName();
        }
        /// <summary>
        /// Empty when nothing is selected or when the selected node has no parent.
        /// </summary>
        public string GetParentText()
        {
            if (SelectedNode == null || SelectedNode.GetParent() == null)
            {
                return "";
            }
            return SelectedNode.GetParent().GetName();
        }
        /// <summary>
        /// Number of children of the selected node, or 0 when nothing is selected.
        /// </summary>
        public int GetSyncRoot()
        {
            if (SelectedNode == null)
            {
                return 0;
            }
            return SelectedNode.GetChildCount();
        }
        /// <summary>
        /// Runs the same test as GetConfig without changing the selection or throwing: a null,
        /// empty or "." path, or a missing tree, gives false.
        /// </summary>
        public bool CanSelectPath(string path)
        {
            if (path == null || StringMatcher.StringEquals<string, string>(path, "", '\u013A', '\u012E') || StringMatcher.StringEquals<string, string>(path, ".", '\u00E7', '\u00F3'))
            {
                return false;
            }
            if (CurrentNode == null)
            {
                return false;
            }
            return FindNode(path) != null;
        }
        public string GetCurrentPath()
        {
            return currentPath;
        }
        /// <summary>
        /// Selects a path and throws InvalidXPathErrorCode when it can't be found. Null, empty and
        /// "." are accepted silently and leave the selection as it is; a missing tree still throws
        /// through GetConfig.
        /// </summary>
        public void ParseInt(string path)
        {
            if (path != null && !StringMatcher.StringEquals<string, string>(path, "", '\u034C', '\u0358') && !StringMatcher.StringEquals<string, string>(path, ".", '\u027C', '\u0268'))
            {
                if (!GetConfig(path))
                {
                    throw new CodecException(InvalidXPathErrorCode, "Invalid XPath.");
                }
            }
        }
        /// <summary>
        /// Null, empty or "." returns false and leaves the selection unchanged, and a missing tree
        /// throws DomUnavailableErrorCode. On success SelectedNode and currentPath are both
        /// updated; on failure both keep their old values.
        /// </summary>
        public bool GetConfig(string path)
        {
            if (path == null || StringMatcher.StringEquals<string, string>(path, "", '\u00A1', '\u00B5') || StringMatcher.StringEquals<string, string>(path, ".", '\u00D2', '\u00C6'))
            {
                return false;
            }
            if (CurrentNode == null)
            {
                throw new CodecException(DomUnavailableErrorCode, "DOM tree unavailable (set BuildDOM to true and reparse).");
            }
            PathNode2 node = FindNode(path);
            if (node != null)
            {
                SelectedNode = node;
                if (useFullPath)
                {
                    currentPath = node.GetFullPath();
                }
                else
                {
                    currentPath = path;
                }
            }
            return node != null;
        }
        /// <summary>
        /// Resolves a slash-separated path. If the prefix test on "/" succeeds, or nothing is
        /// selected yet, resolution starts from the root; otherwise it starts from the selected
        /// node. A path with no tokens returns the start node itself, and a missing start node
        /// gives null.
        /// </summary>
        public PathNode2 FindNode(string path)
        {
            CharTableA tokens = new CharTableA(path, "/");
            bool absolute = AsyncResultBase.MatchPrefix<string, string>(path, "/", '\u03F5', 1008) || SelectedNode == null;
            NodeBase node = SelectedNode;
            if (absolute)
            {
                node = CurrentNode;
            }
            if (tokens.HasTokens() && node != null)
            {
                node = ((PathNode2)node).ResolvePathRecursive(tokens, absolute, state.HasRight);
            }
            return (PathNode2)node;
        }
        /// <summary>
        /// Returns the raw buffered text of the selected node, taken between its indexValue and
        /// siblingIndex offsets; CloseNode sets siblingIndex from the character count. Empty
        /// without a selection or a buffer.
        /// </summary>
        public string GetSelectedValue()
        {
            if (SelectedNode == null || state.LeftChild == null)
            {
                return "";
            }
            return GetBufferSlice(SelectedNode.indexValue, SelectedNode.siblingIndex);
        }
        /// <summary>
        /// CharBuffer.Substring clamps the offsets, so an end beyond the buffered length is cut
        /// back.
        /// </summary>
        public string GetBufferSlice(int start, int end)
        {
            return state.LeftChild.Substring(start, end);
        }
        /// <summary>
        /// Returns the text FlushToken appended to the selected node's valueBuffer, or an empty
        /// string without a selection.
        /// </summary>
        public string GetNodeName()
        {
            if (SelectedNode == null)
            {
                return "";
            }
            return DeflaterEngine.ToText<object>(SelectedNode.valueBuffer, '\u00F1', 145);
        }
        /// <summary>
        /// Feeds each character to AppendChar, so a document can arrive across several calls in
        /// pieces of any size; the parser state carries over from one call to the next.
        /// </summary>
        public void WriteString(string text)
        {
            int length = ConfigurationRecord.GetHeaderIndex<string>(text, 894, 884);
            for (int index = 0; index < length; index++)
            {
                AppendChar(ByteSink.CharAt<string>(text, index, 678, '\u02AD'));
            }
        }
        /// <summary>
        /// Size is counted before ProcessChar runs, so any offset recorded for a node this
        /// character opens or closes already includes it.
        /// </summary>
        protected internal void AppendChar(char ch)
        {
            if (state.LeftChild != null)
            {
                state.LeftChild.Append(ch);
            }
            state.Size = state.Size + 1;
            ProcessChar(ch);
        }
        /// <summary>
        /// Handles one character according to the state in bufferSize. Some states pass a character
        /// on by switching state and calling ProcessChar again; for example, the ',' that ends a
        /// number is then treated as punctuation in StateAfterValue. The whitespace branches return
        /// early and leave lastChar unchanged.
        /// </summary>
        private void ProcessChar(char ch)
        {
            string name;
            int index;
            // Before the root, a byte-order mark (U+FEFF) is skipped, and one opening '(' is taken
            // as a wrapper whose ')' StateDone later expects; any other character falls through to
            // StateRoot.
            if (bufferSize == StateStart)
            {
                if (ch == '\uFEFF')
                {
                    lastChar = ch;
                    return;
                }
                bufferSize = StateRoot;
                if (ch == '(')
                {
                    isRecording = true;
                    lastChar = ch;
                    return;
                }
            }
            switch (bufferSize)
            {
                // Only whitespace may precede the root, and the root must be an object or an
                // array; the gathered whitespace is flushed as data before the bracket is handled.
                case StateRoot:
                    if (IsWhitespace(ch))
                    {
                        AppendToken(ch);
                        return;
                    }
                    FlushToken(TokenData);
                    if (ch == '{')
                    {
                        OpenContainer(true, ContainerObject);
                    }
                    else if (ch == '[')
                    {
                        OpenContainer(true, ContainerArray);
                    }
                    else
                    {
                        throw new CodecException(InvalidJsonErrorCode, "Invalid JSON markup.");
                    }
                    break;
                case StateObjectKey:
                    // recordedCount is the escape counter; clearing it here means a key always
                    // starts outside an escape.
                    recordedCount = 0;
                    if (IsWhitespace(ch))
                    {
                        AppendToken(ch);
                        return;
                    }
                    FlushToken(TokenData);
                    // Empty object: the '}' is handed to StateAfterValue, which pops the container
                    // and, since lastChar is '{', drops the unnamed member node; this code then
                    // closes the node that holds the object.
                    if (ch == '}')
                    {
                        bufferSize = StateAfterValue;
                        ProcessChar(ch);
                        // In root-wrapped mode the "}" marker is popped first; without a DOM, the
                        // entry below it is popped too unless it is "[".
                        if (flushPending)
                        {
                            PopName("}");
                            if (state.HasLeft)
                            {
                                CloseCurrentNode();
                            }
                            else
                            {
                                name = nameStack.GetAt(nameStack.Count() - 1);
                                if (!StringMatcher.StringEquals<string, string>(name, "[", '\u0015', '\u0001'))
                                {
                                    PopName(name);
                                }
                            }
                        }
                        else
                        {
                            CloseCurrentNode();
                        }
                    }
                    else if (ch == '"')
                    {
                        // The opening quote is not added to the token, so keys are collected
                        // without quotes.
                        bufferSize = StateKey;
                    }
                    else
                    {
                        throw new CodecException(InvalidJsonErrorCode, "Invalid JSON markup.");
                    }
                    break;
                // Start of a value, where the first character chooses the value type. Any
                // character that is not a quote, a number character or a bracket starts a true,
                // false or null literal, which is checked when it ends.
                case StateValue:
                    recordedCount = 0;
                    if (IsWhitespace(ch))
                    {
                        AppendToken(ch);
                        return;
                    }
                    FlushToken(TokenData);
                    if (ch == '"')
                    {
                        AppendToken(ch);
                        bufferSize = StateString;
                    }
                    else if (IsNumberChar(ch))
                    {
                        AppendToken(ch);
                        bufferSize = StateNumber;
                    }
                    else if (ch == '{')
                    {
                        OpenContainer(true, ContainerObject);
                    }
                    else if (ch == '[')
                    {
                        OpenContainer(true, ContainerArray);
                    }
                    else if (ch == ']')
                    {
                        bufferSize = StateAfterValue;
                        ProcessChar(ch);
                    }
                    else
                    {
                        AppendToken(ch);
                        bufferSize = StateLiteral;
                    }
                    break;
                // After a key, only ':' may follow; it leads to StateValue.
                case StateColon:
                    if (IsWhitespace(ch))
                    {
                        AppendToken(ch);
                        return;
                    }
                    FlushToken(TokenData);
                    if (ch == ':')
                    {
                        bufferSize = StateValue;
                    }
                    else
                    {
                        throw new CodecException(InvalidJsonErrorCode, "Invalid JSON markup.");
                    }
                    break;
                // Between items, ',' starts the next member or element of the container on top of
                // state.Parent without pushing it again, and '}' or ']' must match the container
                // kind that is popped; for example, in [1} the pop yields ContainerArray, so the
                // '}' is rejected.
                case StateAfterValue:
                    if (IsWhitespace(ch))
                    {
                        AppendToken(ch);
                        return;
                    }
                    FlushToken(TokenData);
                    switch (ch)
                    {
                        case ',':
                            OpenContainer(false, state.Parent.Peek());
                            break;
                        case '}':
                            if (state.Parent.Pop() != ContainerObject)
                            {
                                throw new CodecException(InvalidJsonErrorCode, "Invalid JSON markup.");
                            }
                            // A lastChar of '{' means the object had no members: the member node
                            // made by OpenContainer is abandoned by moving CurrentNode to its
                            // parent, and it is never appended.
                            if (lastChar == '{')
                            {
                                if (state.HasLeft)
                                {
                                    CurrentNode = CurrentNode.GetParent();
                                }
                            }
                            else if (flushPending)
                            {
                                PopName("}");
                                if (state.HasLeft)
                                {
                                    CloseCurrentNode();
                                }
                                else
                                {
                                    name = nameStack.GetAt(nameStack.Count() - 1);
                                    if (StringMatcher.StringEquals<string, string>(name, "json", '\u0325', '\u0331'))
                                    {
                                        PopName(name);
                                    }
                                    else if (!StringMatcher.StringEquals<string, string>(name, "[", '\u0237', '\u0223'))
                                    {
                                        PopName(name);
                                    }
                                }
                            }
                            else
                            {
                                CloseCurrentNode();
                            }
                            // An empty container stack means the root has closed, so only
                            // StateDone applies from here on.
                            if (state.Parent.Count() == 0)
                            {
                                bufferSize = StateDone;
                            }
                            break;
                        case ']':
                            if (state.Parent.Pop() != ContainerArray)
                            {
                                throw new CodecException(InvalidJsonErrorCode, "Invalid JSON markup.");
                            }
                            // Empty array: outside root-wrapped mode the "" pushed for its first
                            // element is popped, and with a DOM the unused element node is
                            // dropped.
                            if (lastChar == '[')
                            {
                                if (!flushPending)
                                {
                                    PopName("");
                                }
                                if (state.HasLeft)
                                {
                                    CurrentNode = CurrentNode.GetParent();
                                }
                            }
                            if (flushPending)
                            {
                                PopName("]");
                                if (state.HasLeft)
                                {
                                    CloseCurrentNode();
                                }
                                else
                                {
                                    // The count stack's last index is used to read the name stack;
                                    // the two lists are pushed and popped together, so their
                                    // indexes match.
                                    index = lineHistory.Count() - 1;
                                    name = nameStack.GetAt(index);
                                    if (!StringMatcher.StringEquals<string, string>(name, "[", '\u03C1', '\u03D5'))
                                    {
                                        // When the array's last item was a string, the count of
                                        // the entry now on top is raised by one before that entry
                                        // is popped.
                                        if (lastChar == '"')
                                        {
                                            lineHistory.InsertAtPosition(lineHistory.ItemAt(index) + 1, index);
                                        }
                                        PopName(name);
                                    }
                                }
                            }
                            else
                            {
                                CloseCurrentNode();
                            }
                            if (state.Parent.Count() == 0)
                            {
                                bufferSize = StateDone;
                            }
                            break;
                        default:
                            throw new CodecException(InvalidJsonErrorCode, "Invalid JSON markup.");
                    }
                    break;
                // recordedCount counts the characters still inside an escape: a backslash sets it
                // to 1, and an escaped 'u' sets it to 4 so that the four hex digits pass through.
                // Only an unescaped quote ends the key; for example, in a\"b the quote is kept as
                // part of the key.
                case StateKey:
                    if (recordedCount == 0)
                    {
                        if (ch == '\\')
                        {
                            AppendToken(ch);
                            recordedCount = 1;
                        }
                        else if (ch == '"')
                        {
                            // The DOM member node is named with the key (unescaped when enabled);
                            // FlushToken then pushes the raw key text as a name and clears the
                            // token.
                            if (CurrentNode != null)
                            {
                                CurrentNode.SetName(Unescape(DeflaterEngine.ToText<object>(state.RightChild, '\u02A8', 712)));
                            }
                            FlushToken(TokenName);
                            bufferSize = StateColon;
                        }
                        else
                        {
                            AppendToken(ch);
                        }
                    }
                    else
                    {
                        AppendToken(ch);
                        recordedCount--;
                        if (ch == 'u')
                        {
                            recordedCount = 4;
                        }
                    }
                    break;
                // String values keep both of their quotes in the token, and Unescape strips them
                // only when unescaping is on. Escape counting works the same way as in StateKey.
                case StateString:
                    AppendToken(ch);
                    if (recordedCount == 0)
                    {
                        if (ch == '\\')
                        {
                            recordedCount = 1;
                        }
                        else if (ch == '"')
                        {
                            FlushToken(TokenValue);
                            // In root-wrapped mode without a DOM, inside an array marker, the
                            // element count for "[" goes up by one, and PopName("") only reports
                            // the empty name while the marker stays in place. In every other case
                            // the node holding this value is closed.
                            if (flushPending && !state.HasLeft && StringMatcher.StringEquals<string, string>(nameStack.GetAt(nameStack.Count() - 1), "[", 'x', 'l'))
                            {
                                index = lineHistory.Count() - 1;
                                lineHistory.InsertAtPosition(lineHistory.ItemAt(index) + 1, index);
                                PopName("");
                            }
                            else
                            {
                                CloseCurrentNode();
                            }
                            bufferSize = StateAfterValue;
                        }
                    }
                    else
                    {
                        recordedCount--;
                        if (ch == 'u')
                        {
                            recordedCount = 4;
                        }
                    }
                    break;
                // A number ends at whitespace or a terminator, and each character is only checked
                // against IsNumberChar. The ending character is then processed again in
                // StateAfterValue, where it closes the container or starts the next item.
                case StateNumber:
                    if (IsWhitespace(ch) || IsTerminator(ch))
                    {
                        FlushToken(TokenValue);
                        if (flushPending && !state.HasLeft && StringMatcher.StringEquals<string, string>(nameStack.GetAt(nameStack.Count() - 1), "[", '\u0188', '\u019C'))
                        {
                            index = lineHistory.Count() - 1;
                            lineHistory.InsertAtPosition(lineHistory.ItemAt(index) + 1, index);
                            PopName("");
                        }
                        else
                        {
                            CloseCurrentNode();
                        }
                        bufferSize = StateAfterValue;
                        ProcessChar(ch);
                    }
                    else if (IsNumberChar(ch))
                    {
                        AppendToken(ch);
                    }
                    else
                    {
                        throw new CodecException(InvalidJsonErrorCode, "Invalid JSON markup.");
                    }
                    break;
                // Literal text is collected up to five characters, the length of "false", and a
                // sixth non-terminating character fails. When the literal ends, the text must be
                // true, false or null; for example, "nul" followed by ',' is rejected.
                case StateLiteral:
                    if (IsWhitespace(ch) || IsTerminator(ch))
                    {
                        string literal = DeflaterEngine.ToText<object>(state.RightChild, '\u0376', 790);
                        if (!(TextConverter.EqualsIgnoreCase(literal, "true") || TextConverter.EqualsIgnoreCase(literal, "false") || TextConverter.EqualsIgnoreCase(literal, "null")))
                        {
                            throw new CodecException(InvalidJsonErrorCode, "Invalid JSON markup.");
                        }
                        FlushToken(TokenValue);
                        if (flushPending && !state.HasLeft && StringMatcher.StringEquals<string, string>(nameStack.GetAt(nameStack.Count() - 1), "[", '\u0004', '\u0010'))
                        {
                            index = lineHistory.Count() - 1;
                            lineHistory.InsertAtPosition(lineHistory.ItemAt(index) + 1, index);
                            PopName("");
                        }
                        else
                        {
                            CloseCurrentNode();
                        }
                        bufferSize = StateAfterValue;
                        ProcessChar(ch);
                    }
                    else if (state.RightChild.Length >= 5)
                    {
                        throw new CodecException(InvalidJsonErrorCode, "Invalid JSON markup.");
                    }
                    else
                    {
                        AppendToken(ch);
                    }
                    break;
                // After the root closes, whitespace is allowed and a ')' ends an opening '('
                // wrapper; any other character, including an unmatched ')', passes only when
                // trailing text is allowed.
                case StateDone:
                    if (isRecording && ch == ')')
                    {
                        isRecording = false;
                    }
                    else if (!(allowTrailing || IsWhitespace(ch)))
                    {
                        throw new CodecException(InvalidJsonErrorCode, "Invalid JSON markup.");
                    }
                    break;
            }
            lastChar = ch;
        }
        /// <summary>
        /// Returns the text unchanged when it is null or empty, or when unescaping is off.
        /// Otherwise the JSON backslash escapes are decoded, a quote is dropped only at the first
        /// or last index, and an unrecognised escape is copied together with its backslash.
        /// </summary>
        private string Unescape(string text)
        {
            if (text == null || ConfigurationRecord.GetHeaderIndex<string>(text, 185, 179) == 0 || !unescapeStrings)
            {
                return text;
            }
            CharBuffer result = new CharBuffer();
            for (int index = 0; index < text.Length; index++)
            {
                char ch = ByteSink.CharAt<string>(text, index, 527, '\u0204');
                // A backslash in the last position has nothing to escape, so it is copied as a
                // plain character.
                if (ch == '\\' && index < ConfigurationRecord.GetHeaderIndex<string>(text, 69, 79) - 1)
                {
                    index++;
                    ch = ByteSink.CharAt<string>(text, index, 669, '\u0296');
                    switch (ch)
                    {
                        case '"':
                        case '/':
                        case '\\':
                            result.Append(ch);
                            continue;
                        case 'b':
                            result.Append('\u0008');
                            continue;
                        case 'f':
                            result.Append('\u000C');
                            continue;
                        case 'n':
                            result.Append('\n');
                            continue;
                        case 'r':
                            result.Append('\r');
                            continue;
                        case 't':
                            result.Append('\t');
                            continue;
                        case 'u':
                            if (index < ConfigurationRecord.GetHeaderIndex<string>(text, 932, 942) - 4)
                            {
                                byte[] bytes = new byte[2];
                                bytes[0] = (byte)(ParseUtilities.ParseInt<string>(PemConverter.SubstringRange(text, index + 1, index + 3), NumberStyles.HexNumber, 7, 24) & 255);
                                bytes[1] = (byte)(ParseUtilities.ParseInt<string>(PemConverter.SubstringRange(text, index + 3, index + 5), NumberStyles.HexNumber, 413, 386) & 255);
                                result.Append((char)((bytes[0] & 255) << 8 | bytes[1] & 255));
                                index += 4;
                                continue;
                            }
                            break;
                    }
                    result.Append('\\');
                    result.Append(ch);
                }
                else if (ch != '"' || index != 0 && index != ConfigurationRecord.GetHeaderIndex<string>(text, 584, 578) - 1)
                {
                    result.Append(ch);
                }
            }
            return result.ToString();
        }
        /// <summary>
        /// Starts a new container (isNew) or, after a comma, the next item of the container on top
        /// of state.Parent. The first call creates the root node "json" even when no DOM is built.
        /// With a DOM, an object gets a member node that the key will name, and an array gets an
        /// unnamed element node.
        /// </summary>
        private void OpenContainer(bool isNew, int kind)
        {
            int index;
            if (isNew)
            {
                state.Parent.Push(kind);
            }
            if (CurrentNode == null)
            {
                CurrentNode = new PathNode2(CurrentNode, "json", state.Size);
                PushName("json");
            }
            if (kind == ContainerObject)
            {
                if (state.HasLeft)
                {
                    CurrentNode = new PathNode2(CurrentNode, state.Size);
                }
                // Root-wrapped mode pushes a "{" marker; when the enclosing entry is an array
                // marker, it first counts this object as one more element of that array.
                if (flushPending && isNew)
                {
                    index = nameStack.Count() - 1;
                    if (StringMatcher.StringEquals<string, string>(nameStack.ItemAt(index), "[", '\u03E9', '\u03FD'))
                    {
                        lineHistory.InsertAtPosition(lineHistory.ItemAt(index) + 1, index);
                    }
                    PushName("{");
                }
                bufferSize = StateObjectKey;
            }
            else
            {
                if (state.HasLeft)
                {
                    CurrentNode = new PathNode2(CurrentNode, "", state.Size);
                }
                // Root-wrapped mode pushes "[" only for a new array, whose count starts at -1. In
                // the default mode every element, including each one after a comma, pushes "",
                // which is popped when the element closes.
                if (flushPending)
                {
                    if (isNew)
                    {
                        index = nameStack.Count() - 1;
                        if (StringMatcher.StringEquals<string, string>(nameStack.ItemAt(index), "[", '\u00AA', '\u00BE'))
                        {
                            lineHistory.InsertAtPosition(lineHistory.ItemAt(index) + 1, index);
                        }
                        PushName("[");
                    }
                }
                else
                {
                    PushName("");
                }
                bufferSize = StateValue;
            }
        }
        /// <summary>
        /// Closes using the current node's name, or "" when there is no current node.
        /// </summary>
        private void CloseCurrentNode()
        {
            CloseNode(CurrentNode == null ? "" : CurrentNode.GetName());
        }
        /// <summary>
        /// Pops and reports the name. With a DOM it then stores the end offset in siblingIndex and
        /// attaches the node to its parent, which becomes current; children are therefore appended
        /// in the order they finish. The root has no parent, so it stays current after the parse.
        /// </summary>
        private void CloseNode(string name)
        {
            PopName(name);
            if (state.HasLeft)
            {
                CurrentNode.siblingIndex = state.Size;
                if (CurrentNode.GetParent() != null)
                {
                    CurrentNode.GetParent().AppendChild(CurrentNode);
                    CurrentNode = CurrentNode.GetParent();
                }
            }
        }
        private void AppendToken(char ch)
        {
            state.RightChild.Append(ch);
        }
        /// <summary>
        /// Every kind clears the token afterwards. An empty value or data token sends nothing,
        /// while a name is pushed even when it is empty.
        /// </summary>
        private void FlushToken(int kind)
        {
            switch (kind)
            {
                case TokenValue:
                    if (state.RightChild.Length > 0)
                    {
                        string value = Unescape(DeflaterEngine.ToText<object>(state.RightChild, '\u0087', 231));
                        OutputValue(value);
                        if (CurrentNode != null)
                        {
                            CurrentNode.valueBuffer.Append(value);
                        }
                    }
                    break;
                case TokenData:
                    if (state.RightChild.Length > 0)
                    {
                        OutputData(DeflaterEngine.ToText<object>(state.RightChild, '\u0001', 97));
                    }
                    break;
                case TokenName:
                    PushName(DeflaterEngine.ToText<object>(state.RightChild, '\u0170', 272));
                    break;
            }
            state.RightChild.Clear();
        }
        /// <summary>
        /// Besides the five standard whitespace characters, any character found in recordFileName
        /// also counts as whitespace.
        /// </summary>
        private bool IsWhitespace(char ch)
        {
            return ch == ' ' || ch == '\t' || ch == '\n' || ch == '\r' || ch == '\f' || CertificateStore4.FindCharIndex<string>(recordFileName, ch, '\u01FB', '\u01F3') != -1;
        }
        private bool IsNumberChar(char ch)
        {
            return ch >= '0' && ch <= '9' || ch == '-' || ch == '+' || ch == '.' || ch == 'e' || ch == 'E';
        }
        private bool IsTerminator(char ch)
        {
            return ch == ',' || ch == '}' || ch == ']';
        }
        /// <summary>
        /// With a DOM only the sink sees the name. Otherwise the name joins the name stack with a
        /// count of -1 for "[" and 0 for anything else.
        /// </summary>
        private void PushName(string name)
        {
            if (!state.HasLeft)
            {
                CollectionHelper.AddItem<ArrayList, object>(nameStack, name, 391, 500);
                CollectionHelper.AddItem<ArrayList, object>(lineHistory, StringMatcher.StringEquals<string, string>(name, "[", 'k', '\u007F') ? -1 : 0, 491, 408);
            }
            OutputName(name);
        }
        /// <summary>
        /// With a DOM, or with an empty stack, only the sink sees the name. In root-wrapped mode
        /// the given name is reported, and the top entry is removed when it matches the name, when
        /// "]" meets "[", or when "}" meets anything other than "["; otherwise the top entry stays.
        /// In the default mode the given name is ignored, and the top entry is popped and reported.
        /// </summary>
        private void PopName(string name)
        {
            if (state.HasLeft || nameStack.Count() <= 0)
            {
                OutputText(name);
                return;
            }
            if (flushPending)
            {
                OutputText(name);
                string top = nameStack.GetAt(nameStack.Count() - 1);
                bool keep;
                if (StringMatcher.StringEquals<string, string>(top, name, '\u011F', '\u010B') || StringMatcher.StringEquals<string, string>(name, "]", '\u012F', '\u013B') && StringMatcher.StringEquals<string, string>(top, "[", '\u035B', '\u034F'))
                {
                    keep = false;
                }
                else
                {
                    keep = !StringMatcher.StringEquals<string, string>(name, "}", '\u03C1', '\u03D5') || !StringMatcher.StringEquals<string, string>(top, "{", '\u02CC', '\u02D8') && StringMatcher.StringEquals<string, string>(top, "[", '?', '+');
                }
                if (!keep)
                {
                    nameStack.RemoveAt(nameStack.Count() - 1);
                    lineHistory.RemoveAt(lineHistory.Count() - 1);
                }
            }
            else
            {
                name = nameStack.GetAt(nameStack.Count() - 1);
                OutputText(name);
                nameStack.RemoveAt(nameStack.Count() - 1);
                lineHistory.RemoveAt(lineHistory.Count() - 1);
            }
        }
        /// <summary>
        /// This method, the other Output methods and OnError each forward to one sink method and do
        /// nothing when no ICommandSink was supplied.
        /// </summary>
        public void OutputValue(string text)
        {
            if (commandSink != null)
            {
                commandSink.Execute(text);
            }
        }
        public void OutputText(string text)
        {
            if (commandSink != null)
            {
                commandSink.Prepare(text);
            }
        }
        /// <summary>
        /// Passes the error code and message to the sink's Apply.
        /// </summary>
        public override void OnError(int code, string message)
        {
            if (commandSink != null)
            {
                commandSink.Apply(code, message);
            }
        }
        public void OutputData(string text)
        {
            if (commandSink != null)
            {
                commandSink.Load(text);
            }
        }
        public void OutputName(string text)
        {
            if (commandSink != null)
            {
                commandSink.Validate(text);
            }
        }
    }
    /// <summary>
    /// Growable stack of ints that holds container kinds. Pop and Peek expect at least one item on
    /// the stack.
    /// </summary>
    internal sealed class IntStack
    {
        /// <summary>
        /// The full path of a folder, ending in a separator, so that a relative path can follow
        /// it directly.
        /// </summary>
        internal static string ResolveFullPath(string path, int key1, char key2)
        {
            string full = System.IO.Path.GetFullPath(path);
            // The separator is appended only when it is missing, so a path that already ends with
            // one does not get a second.
            return full.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString()) ? full : full + System.IO.Path.DirectorySeparatorChar;
        }

        private const int InitialCapacity = 16;
        private int capacity;
        private ContentCodec.Cursor cursor;
        public IntStack()
        {
            cursor.Buffer = new int[InitialCapacity];
            capacity = InitialCapacity;
            cursor.Position = 0;
        }
        /// <summary>
        /// Only resets the count: the old values stay in the array and are overwritten by later
        /// pushes.
        /// </summary>
        public void Clear()
        {
            cursor.Position = 0;
        }
        /// <summary>
        /// The array grows as soon as it fills, so the next push always has a free slot. With
        /// capacity 16, the 16th push fills index 15, Position becomes 16, and the array doubles to
        /// 32.
        /// </summary>
        public void Push(int value)
        {
            cursor.Buffer[cursor.Position] = value;
            cursor.Position = cursor.Position + 1;
            if (cursor.Position == capacity)
            {
                capacity *= 2;
                int[] grown = new int[capacity];
                ByteHelper.CopyArray(cursor.Buffer, 0, grown, 0, cursor.Position);
                cursor.Buffer = grown;
            }
        }
        public int Pop()
        {
            cursor.Position = cursor.Position - 1;
            return cursor.Buffer[cursor.Position];
        }
        public int Peek()
        {
            return cursor.Buffer[cursor.Position - 1];
        }
        public int Count()
        {
            return cursor.Position;
        }

        /// <summary>
        /// A value of kind Utc is returned unchanged; Local and Unspecified values are treated as
        /// local time and converted.
        /// </summary>
        internal static System.DateTime ConvertToUtc(ref System.DateTime time, int key1, int key2) {
        	return time.ToUniversalTime();
        }
    }
    /// <summary>
    /// Growable char array used for both the token buffer and the whole-input buffer; like
    /// IntStack, it grows as soon as an append fills the array.
    /// </summary>
    internal sealed class CharBuffer
    {
        private char[] chars;
        private int capacity;
        private SequenceOptionalCodec.VersionBox length;
        public CharBuffer() : this(16)
        {
        }
        public CharBuffer(int size)
        {
            length = new SequenceOptionalCodec.VersionBox();
            chars = null;
            length.Value = 0;
            capacity = 0;
            chars = new char[size];
            capacity = size;
        }
        /// <summary>
        /// Doubling can overflow past int.MaxValue into a negative number, in which case the
        /// capacity is held at int.MaxValue. For example, 1,073,741,824 doubled wraps to a negative
        /// value, so the new size becomes 2,147,483,647.
        /// </summary>
        private void Grow()
        {
            capacity *= 2;
            if (capacity < 0)
            {
                capacity = int.MaxValue;
            }
            char[] grown = new char[capacity];
            ByteHelper.CopyArray(chars, 0, grown, 0, length.Value);
            chars = grown;
        }
        public void Append(char ch)
        {
            chars[length.Value] = ch;
            length.Value = length.Value + 1;
            if (length.Value == capacity)
            {
                Grow();
            }
        }
        public int Length
        {
            get
            {
                return length.Value;
            }
        }
        /// <summary>
        /// Keeps the allocated array, so reusing the buffer for the next token does not reallocate.
        /// </summary>
        public void Clear()
        {
            length.Value = 0;
        }
        public override string ToString()
        {
            return new string(chars, 0, length.Value);
        }
        /// <summary>
        /// end is exclusive. A start below 0 becomes 0, an end past Length becomes Length, and an
        /// empty or reversed range returns "". For example, with Length 10, Substring(-3, 20)
        /// returns all ten characters.
        /// </summary>
        public string Substring(int start, int end)
        {
            if (start < 0)
            {
                start = 0;
            }
            if (end > length.Value)
            {
                end = length.Value;
            }
            if (end <= start)
            {
                return "";
            }
            return new string(chars, start, end - start);
        }
    }
}
