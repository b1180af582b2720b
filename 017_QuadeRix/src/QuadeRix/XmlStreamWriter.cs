/*
 * Serializes XML one construct at a time, writing encoded bytes to a file, to a caller-supplied
 * stream, or to an in-memory buffer when neither is set. Each public write method first calls
 * ChangeState with the construct's code; ChangeState opens the output lazily, finishes any pending
 * start tag, writes indentation and checks that the construct is allowed after the previous one.
 * Open elements live on a stack in state.Owner, and each entry keeps its own prefix-to-namespace
 * mappings. Those mappings are written as xmlns attributes only when the element's start tag is
 * closed. Output settings should be applied before the first write, because the output target is
 * fixed when the first construct is written.
 */
using System;
using System.IO;

namespace QuadeRix
{
    internal sealed class XmlStreamWriter : ExpectSession
    {
        /// <summary>
        /// Error codes are offset from this base; 401 is the code ChangeState and
        /// FindNamespaceMapping use for out-of-order calls and prefix conflicts.
        /// </summary>
        public const int ErrorBase = 400;

        public const int InvalidStateError = 401;
        public const int InvalidNameError = 402;

        /// <summary>
        /// State codes match the literal numbers passed to ChangeState and stored in state.Length;
        /// 1 and 3 both mean a start tag is still open and can take attributes.
        /// </summary>
        private const int StateNone = 0;
        private const int StateStartElement = 1;
        private const int StateEndElement = 2;
        private const int StateAttribute = 3;
        private const int StateText = 4;
        private const int StateComment = 5;
        private const int StateCData = 6;
        private const int StateDeclaration = 7;
        private const int StateRaw = 8;

        /// <summary>
        /// outputPath and outputSink exclude each other through their setters; ChangeState checks
        /// the path first when it opens output.
        /// </summary>
        private string outputPath;
        private string indent;
        private StreamWrapper outputSink;
        /// <summary>
        /// Active destination, set by ChangeState on the first write; while it is null, WriteBytes
        /// appends to buffer instead.
        /// </summary>
        private StreamWrapper output;
        private bool closeStream;
        private ByteBuffer5 buffer;
        /// <summary>
        /// Tracks the nesting level used by WriteIndent; it rises in ChangeState(1) and falls in
        /// ChangeState(2), mirroring the element stack.
        /// </summary>
        private int depth;
        private char quoteChar;
        /// <summary>
        /// Shared state: Text is the line terminator, Owner the stack of open ConfigNode elements,
        /// Length the current state code, IsComplete whether any bytes have been written, IsCached
        /// whether CloseOutput flushes, and Handler the status listener.
        /// </summary>
        private MelmeTro.help.mft.pg_startprofile_rst.PageRenderState state;

        /// <summary>
        /// Defaults are tab indentation, SessionBase.NewLine as the line terminator, double quotes,
        /// and closeStream true; the listener is kept only when it implements IStatusNotifier,
        /// otherwise status messages are dropped.
        /// </summary>
        public XmlStreamWriter(object listener, object owner) : base(owner)
        {
            state = new MelmeTro.help.mft.pg_startprofile_rst.PageRenderState();
            outputPath = "";
            indent = "\t";
            state.Text = SessionBase.NewLine;
            outputSink = null;
            output = null;
            closeStream = true;
            state.IsCached = true;
            buffer = new ByteBuffer5();
            state.Owner = new ObjectStack2();
            state.Length = 0;
            depth = 0;
            quoteChar = '"';
            state.IsComplete = false;
            if (listener is IStatusNotifier)
            {
                state.Handler = (IStatusNotifier) listener;
            }

            SetCulture("utf-8");
        }

        /// <summary>
        /// Replaces the handler only for an IStatusNotifier; any other object leaves the current
        /// handler in place.
        /// </summary>
        public void AttachListener(object listener)
        {
            if (listener is IStatusNotifier)
            {
                state.Handler = (IStatusNotifier) listener;
            }
        }

        public new string GetAttachments()
        {
            return outputPath;
        }

        /// <summary>
        /// Null becomes the empty string; a non-empty path drops any sink so that the file is used.
        /// </summary>
        public new void SetOutputPath(string path)
        {
            outputPath = path != null ? path : "";
            if (EncodeStream.GetStringLength(outputPath, 552, 543) > 0)
            {
                outputSink = null;
            }
        }

        public new string GetSigningCertificate2()
        {
            return indent;
        }

        /// <summary>
        /// Sets the per-level indentation string; an empty value turns indentation off in
        /// WriteIndent, though line terminators are still written.
        /// </summary>
        public new void AddSignedElementId(string value)
        {
            indent = value != null ? value : "";
        }

        public new string GetSigningCertificate()
        {
            return state.Text;
        }

        /// <summary>
        /// Sets the line terminator that WriteIndent writes before each indented construct; null
        /// becomes empty.
        /// </summary>
        public new void StringToString(string value)
        {
            state.Text = value != null ? value : "";
        }

        public bool HasValidHeader()
        {
            return closeStream;
        }

        /// <summary>
        /// Takes effect when a sink is adopted in ChangeState, where it becomes state.IsCached and
        /// decides whether CloseOutput flushes that sink.
        /// </summary>
        public void SetCloseStream(bool value)
        {
            closeStream = value;
        }

        public char GetQuoteChar()
        {
            return quoteChar;
        }

        /// <summary>
        /// Used by WriteQuoted for every attribute and declaration value; both quote kinds are
        /// escaped, so either character yields well-formed values.
        /// </summary>
        public void SetQuoteChar(char value)
        {
            quoteChar = value;
        }

        /// <summary>
        /// Returns what was accumulated when no file or sink was set; bytes written to a real
        /// output never appear here.
        /// </summary>
        public byte[] IsDeliveryMode()
        {
            return buffer.ToArray() as byte[];
        }

        public int GetOpenElementCount()
        {
            return state.Owner.Size();
        }

        /// <summary>
        /// Handles the CloseStream and QuoteChar options; a value request returns the current
        /// setting as a string, otherwise the option's value is applied and an empty string is
        /// returned. QuoteChar uses only the first character of the supplied string. Any other
        /// option goes to the base class.
        /// </summary>
        protected internal override string ApplyConfigProperty(OptionSet option)
        {
            IConvertible result;
            if (option.Is("CloseStream"))
            {
                if (option.IsValueRequest())
                {
                    result = MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", HasValidHeader(), 768, 781);
                }
                else
                {
                    SetCloseStream(option.AsBool());
                    result = "";
                }
            }
            else if (option.Is("QuoteChar"))
            {
                if (option.IsValueRequest())
                {
                    result = MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", GetQuoteChar(), 275, 286);
                }
                else
                {
                    SetQuoteChar(DotStuffedReader.CharAt<string>(option.AsString(), 0, 'Ɨ', 391));
                    result = "";
                }
            }
            else
            {
                result = base.ApplyConfigProperty(option);
            }

            return (string) result;
        }

        /// <summary>
        /// Abandons the document: output is released with any ConnectionException ignored, and the
        /// buffer, element stack, state and depth return to their initial values.
        /// </summary>
        public new void Reset()
        {
            try
            {
                CloseOutput();
            }
            catch (ConnectionException)
            {
            }

            buffer.ResetCapacity();
            state.Owner.Clear();
            state.Length = 0;
            depth = 0;
            state.IsComplete = false;
        }

        /// <summary>
        /// Ends every open element in turn, then always releases output and clears the stack. The
        /// first failure stops the loop and is rethrown after cleanup, so output is released even
        /// on error.
        /// </summary>
        public new void CloseAllElements()
        {
            ConnectionException error = null;
            try
            {
                while (state.Owner.Size() > 0)
                {
                    ThrowPendingErrors();
                }
            }
            catch (ConnectionException e)
            {
                error = e;
            }

            CloseOutput();
            state.Owner.Clear();
            state.Length = 0;
            depth = 0;
            if (error != null)
            {
                throw error;
            }
        }

        /// <summary>
        /// A non-null sink clears the path; passing null keeps the path unchanged.
        /// </summary>
        public new void SetOutputSink(StreamWrapper sink)
        {
            outputSink = sink;
            if (outputSink != null)
            {
                outputPath = "";
            }
        }

        /// <summary>
        /// Closes the supplied sink and wraps an IOException in ConnectionException; the file
        /// stream that ChangeState opens is not touched here.
        /// </summary>
        public new void GetSignatureAlgorithm()
        {
            if (outputSink != null)
            {
                try
                {
                    outputSink.Close();
                }
                catch (IOException e)
                {
                    throw new ConnectionException((Exception) e);
                }
            }
        }

        /// <summary>
        /// ChangeState(1) runs before the new element is pushed, so any pending start tag closed
        /// there belongs to the parent. The root element receives an empty-prefix to
        /// empty-namespace mapping already marked as written, so it is never emitted. After the
        /// push the lookup includes the new element itself, and a prefix not yet bound to this URI
        /// gets a new mapping that the next CloseStartTag writes.
        /// </summary>
        public new void WriteStartElement(string name, string namespaceUri)
        {
            string[] localName = new string[1];
            string[] prefix = new string[1];
            SplitQualifiedName(name, prefix, localName);
            ChangeState(1);
            ConfigNode element = new ConfigNode(prefix[0], localName[0], namespaceUri);
            if (state.Owner.IsEmpty())
            {
                element.AddChild("", "").SetDefault(true);
            }

            state.Owner.Push(element);
            if (FindNamespaceMapping(prefix[0], namespaceUri, true) == null)
            {
                element.AddChild(prefix[0], namespaceUri);
            }

            WriteLiteral(PathAndCryptoSupport.Concat2("<", name, 962, 997));
        }

        /// <summary>
        /// Ends the innermost element. ChangeState(2) writes either " /&gt;" or the closing tag
        /// while the element is still on the stack, and only then is it popped; with no open
        /// element, 401 is thrown.
        /// </summary>
        public new void ThrowPendingErrors()
        {
            ChangeState(2);
            state.Owner.Pop();
        }

        /// <summary>
        /// Empty or null text writes nothing and leaves the start tag open, so the element is
        /// self-closed, for example "&lt;a /&gt;" instead of "&lt;a&gt;&lt;/a&gt;".
        /// </summary>
        public new void WriteElementString(string name, string namespaceUri, string text)
        {
            WriteStartElement(name, namespaceUri);
            ParseInt(text);
            ThrowPendingErrors();
        }

        /// <summary>
        /// Only allowed while a start tag is open (state 1 or 3). Names with the xml prefix are
        /// written as they are, without namespace tracking. xmlns and xmlns:p are not written here;
        /// they are recorded as mappings on the current element and emitted by CloseStartTag. A
        /// bare xmlns maps the empty prefix.
        /// </summary>
        public new void WriteAttributeString(string name, string namespaceUri, string value)
        {
            string[] localName = new string[1];
            string[] prefix = new string[1];
            SplitQualifiedName(name, prefix, localName);
            ChangeState(3);
            if (IsXmlPrefixed(prefix[0], localName[0]))
            {
                WriteLiteral(TransferPump.FormatMessage(" ", name, "=", 'ǳ', 'Ǹ'));
                WriteQuoted(value);
            }
            else if (IsNamespaceDeclaration(prefix, localName))
            {
                if (FindNamespaceMapping(localName[0], value, true) == null)
                {
                    ((ConfigNode) state.Owner.Peek()).AddChild(localName[0], value);
                }
            }
            else
            {
                WriteLiteral(TransferPump.FormatMessage(" ", name, "=", 'ϵ', 'Ͼ'));
                WriteQuoted(value);
                // An attribute with a prefix or a namespace needs a binding. An unprefixed one
                // borrows the current element's Scope as its prefix, and the lookup forbids
                // remapping, so a conflicting binding found first raises 401.
                if (!IsNullOrEmptyText(prefix[0]) || !IsNullOrEmptyText(namespaceUri))
                {
                    if (IsNullOrEmptyText(prefix[0]))
                    {
                        prefix[0] = ((ConfigNode) state.Owner.Peek()).Scope;
                    }

                    if (FindNamespaceMapping(prefix[0], namespaceUri, false) == null)
                    {
                        ((ConfigNode) state.Owner.Peek()).AddChild(prefix[0], namespaceUri);
                    }
                }
            }
        }

        /// <summary>
        /// Writes escaped element content; null or empty text is ignored entirely, with no state
        /// change. Marking the element as having content suppresses indentation inside it.
        /// </summary>
        public new void ParseInt(string text)
        {
            if (!(text == null || EncodeStream.GetStringLength(text, 567, 512) <= 0))
            {
                ChangeState(4);
                WriteText(text, true);
            }
        }

        /// <summary>
        /// Writes text unescaped. Unlike ParseInt it is also accepted outside any element, where no
        /// content flag is set.
        /// </summary>
        public new void WriteRaw(string text)
        {
            if (!(text == null || EncodeStream.GetStringLength(text, 59, 12) <= 0))
            {
                ChangeState(8);
                WriteText(text, false);
            }
        }

        /// <summary>
        /// Writes the text escaped between comment delimiters on its own indented line; null or
        /// empty text writes nothing.
        /// </summary>
        public new void GetConfigValue(string comment)
        {
            if (!(comment == null || EncodeStream.GetStringLength(comment, 156, 171) <= 0))
            {
                ChangeState(5);
                WriteLiteral("<!-- ");
                WriteText(comment, true);
                WriteLiteral(" -->");
            }
        }

        /// <summary>
        /// The delimited section is written unescaped. As with text, it marks the enclosing element
        /// as having content; ChangeState dereferences that element without checking for one.
        /// </summary>
        public new void WriteCData(string text)
        {
            if (!(text == null || EncodeStream.GetStringLength(text, 890, 845) <= 0))
            {
                ChangeState(6);
                WriteText(TransferPump.FormatMessage("<![CDATA[", text, "]]>", 'ə', 'ɒ'), false);
            }
        }

        /// <summary>
        /// Accepted only in state 0 or 2, that is before anything else or right after an end tag.
        /// The encoding value is taken from the same encoder used for all output.
        /// </summary>
        public new void WriteDeclaration(string version, bool writeEncoding, bool standalone)
        {
            ChangeState(7);
            WriteLiteral("<?xml version=");
            WriteQuoted(version);
            if (writeEncoding)
            {
                WriteLiteral(" encoding=");
                WriteQuoted(timeoutWaiter.GetCharset());
            }

            if (standalone)
            {
                WriteLiteral(" standalone=");
                WriteQuoted("yes");
            }

            WriteLiteral("?>");
        }

        /// <summary>
        /// Used for prefix and namespace checks, where null and empty are treated alike.
        /// </summary>
        private bool IsNullOrEmptyText(string text)
        {
            bool empty = text == null || EncodeStream.GetStringLength(text, 605, 618) == 0;
            return empty;
        }


        /// <summary>
        /// Results are passed back through one-element arrays. A colon at position 0, or an empty
        /// part on either side, leaves valid false; for example ":a" and "a:" both throw
        /// InvalidNameError, while "p:item" gives prefix "p" and local name "item".
        /// </summary>
        private void SplitQualifiedName(string name, string[] prefix, string[] localName)
        {
            prefix[0] = "";
            localName[0] = name;
            var valid = false;
            var colon = SocketSupport.IndexOfChar(name, ':', 94, 24);
            if (colon > 0)
            {
                prefix[0] = EncodingHelper.Substring(name, 0, colon);
                localName[0] = EncodingHelper.SubstringFrom(name, colon + 1);
                valid = IsValidName(prefix[0]);
                valid = valid && IsValidName(localName[0]);
            }
            else if (colon < 0)
            {
                valid = IsValidName(localName[0]);
            }

            if (!valid)
            {
                throw new ConnectionException(InvalidNameError, TransferPump.FormatMessage("Invalid XML name: \"", name, "\".", 'η', 'μ'));
            }
        }

        /// <summary>
        /// The first character must pass IsNameStartChar; later characters may also be '-', '.', a
        /// digit, U+00B7, or any character that LetterClassifier.P accepts. An empty name is
        /// rejected.
        /// </summary>
        private bool IsValidName(string name)
        {
            bool result;
            if (EncodeStream.GetStringLength(name, 946, 901) == 0)
            {
                result = false;
            }
            else if (!IsNameStartChar(DotStuffedReader.CharAt<string>(name, 0, 'ϸ', 1000)))
            {
                result = false;
            }
            else
            {
                for (var i = 1; i < name.Length; i++)
                {
                    var c = DotStuffedReader.CharAt<string>(name, i, 'Ʊ', 417);
                    if (IsNameStartChar(c))
                    {
                        continue;
                    }

                    if (c == '-' || c == '.' || (c >= '0' && c <= '9') || c == '\u00B7' || LetterClassifier.P(c, '϶', 1008))
                    {
                        continue;
                    }

                    return false;
                }

                result = true;
            }

            return result;
        }

        /// <summary>
        /// Accepts only ASCII letters and underscore, so a name such as "2x" or one starting with a
        /// non-ASCII letter fails IsValidName.
        /// </summary>
        private bool IsNameStartChar(char c)
        {
            bool result;
            if (c >= 'A' && c <= 'Z')
            {
                result = true;
            }
            else if (c >= 'a' && c <= 'z')
            {
                result = true;
            }
            else if (c == '_')
            {
                result = true;
            }
            else
            {
                result = false;
            }

            return result;
        }

        /// <summary>
        /// Detects xmlns:p (prefix xmlns) and bare xmlns; for the bare form it clears the local
        /// name so the caller records a mapping for the empty prefix.
        /// </summary>
        private bool IsNamespaceDeclaration(string[] prefix, string[] localName)
        {
            bool result;
            if (TextHelper2.Matches(prefix[0], "xmlns", 340, 355))
            {
                result = true;
            }
            else if (EncodeStream.GetStringLength(prefix[0], 565, 514) == 0 && TextHelper2.Matches(localName[0], "xmlns", 177, 134))
            {
                localName[0] = "";
                result = true;
            }
            else
            {
                result = false;
            }

            return result;
        }

        /// <summary>
        /// Only the prefix is tested; localName is not used.
        /// </summary>
        private bool IsXmlPrefixed(string prefix, string localName)
        {
            bool flag = TextHelper2.Matches(prefix, "xml", 221, 234);
            return flag;
        }


        /// <summary>
        /// First opens output if none is active: a non-empty path opens a buffered file stream that
        /// is always flushed on close, otherwise a sink is used and flushed only if closeStream is
        /// set. If neither is set, output stays null and bytes go to the memory buffer. The switch
        /// then handles the pending start tag and checks that the transition is allowed. Finally
        /// the new code is stored in state.Length.
        /// </summary>
        private void ChangeState(int newState)
        {
            ConfigNode current;
            if (output == null)
            {
                if (EncodeStream.GetStringLength(outputPath, 184, 143) > 0)
                {
                    try
                    {
                        // A failure to open the file is reported as ConnectionException code 306
                        // with the path in the message.
                        output = (StreamWrapper) (Stream) new BufferedStream((Stream) (StreamWrapper) new FileWriteStream(outputPath));
                        state.IsCached = true;
                        state.IsComplete = false;
                    }
                    catch (IOException)
                    {
                        string message = TransferPump.FormatMessage("Cannot open file \"", outputPath, "\".", 'ƫ', 'Ơ');
                        throw new ConnectionException(306, message);
                    }
                }
                else if (outputSink != null)
                {
                    output = outputSink;
                    state.IsCached = closeStream;
                    state.IsComplete = false;
                }
            }

            if (state.Owner.IsEmpty())
            {
                current = null;
            }
            else
            {
                current = (ConfigNode) state.Owner.Peek();
            }

            switch (newState)
            {
                // Indentation is written at the parent's depth before the increment. For example,
                // tab indent with <a>, <b>, end, end produces "<a>", newline, tab, "<b />",
                // newline, "</a>".
                case 1:
                {
                    if (state.Length == 1 || state.Length == 3)
                    {
                        CloseStartTag(false);
                    }

                    WriteIndent();
                    depth++;
                    break;
                }

                case 2:
                {
                    if (state.Owner.IsEmpty())
                    {
                        throw new ConnectionException(401, "No elements are currently open.");
                    }

                    // A start tag still open means the element has no content, so it self-closes;
                    // the depth is still decremented so siblings indent correctly.
                    if (state.Length == 1 || state.Length == 3)
                    {
                        CloseStartTag(true);
                        depth--;
                        break;
                    }

                    // The depth drops before WriteIndent so the closing tag lines up with its own
                    // start tag.
                    depth--;
                    WriteIndent();
                    WriteLiteral(TransferPump.FormatMessage("</", current.BuildQualifiedName(), ">", 'Ɲ', 'Ɩ'));
                    break;
                }

                case 4:
                {
                    if (state.Owner.IsEmpty())
                    {
                        throw new ConnectionException(401, "Can't write content text here.");
                    }

                    if (state.Length == 1 || state.Length == 3)
                    {
                        CloseStartTag(false);
                    }

                    current.IsEnabled = true;
                    break;
                }

                case 3:
                {
                    if (state.Length != 1 && state.Length != 3)
                    {
                        throw new ConnectionException(401, "Attributes cannot be written at this time.");
                    }

                    break;
                }

                case 5:
                {
                    if (state.Length == 1 || state.Length == 3)
                    {
                        CloseStartTag(false);
                    }

                    WriteIndent();
                    break;
                }

                case 6:
                {
                    if (state.Length == 1 || state.Length == 3)
                    {
                        CloseStartTag(false);
                    }

                    current.IsEnabled = true;
                    break;
                }

                case 7:
                {
                    if (state.Length != 0 && state.Length != 2)
                    {
                        throw new ConnectionException(401, "Cannot write an XML declaration at this time.");
                    }

                    break;
                }

                case 8:
                {
                    if (state.Length == 1 || state.Length == 3)
                    {
                        CloseStartTag(false);
                    }

                    if (current != null)
                    {
                        current.IsEnabled = true;
                    }

                    break;
                }
            }

            state.Length = newState;
        }

        /// <summary>
        /// Emits each mapping of the top element not yet marked as written as " xmlns" or "
        /// xmlns:prefix" plus the quoted URI. It marks each one as written so it is never repeated,
        /// then ends the tag with " /&gt;" or "&gt;".
        /// </summary>
        private void CloseStartTag(bool empty)
        {
            var element = (ConfigNode) state.Owner.Peek();
            for (var i = 0; i < element.Children.F(); i++)
            {
                XmlAttribute attribute = (XmlAttribute) element.Children.k(i);
                if (!attribute.IsDefault())
                {
                    attribute.SetDefault(true);
                    WriteLiteral(" xmlns");
                    if (EncodeStream.GetStringLength(attribute.GetName(), 598, 609) > 0)
                    {
                        WriteLiteral(PathAndCryptoSupport.Concat2(":", attribute.GetName(), 604, 635));
                    }

                    WriteLiteral("=");
                    WriteQuoted(attribute.GetValue());
                }
            }

            WriteLiteral(empty ? " />" : ">");
        }

        /// <summary>
        /// Walks the stack by index and stops at the first element that maps this prefix. It
        /// returns that mapping if the URI matches. Otherwise it throws 401 when that element is at
        /// index 0 and remapping is not allowed, and in every other case returns null. Null tells
        /// the caller to add a new mapping on the current element.
        /// </summary>
        private XmlAttribute FindNamespaceMapping(string prefix, string namespaceUri, bool allowRemap)
        {
            var index = 0;
            while (index < state.Owner.Size())
            {
                var element = (ConfigNode) state.Owner.PeekAt(index);
                var mapping = (XmlAttribute) element.FindChild(prefix);
                if (mapping != null)
                {
                    if (mapping.HasValue2(namespaceUri))
                    {
                        return mapping;
                    }

                    if (index == 0 && !allowRemap)
                    {
                        var parts = new string[7];
                        parts[0] = "The prefix \"";
                        parts[1] = prefix;
                        parts[2] = "\" cannot be mapped to namespace \"";
                        parts[3] = namespaceUri;
                        parts[4] = "\" because it has already been mapped to \"";
                        parts[5] = mapping.GetValue();
                        parts[6] = "\".";
                        string message = MelmeTro.ScpportOps.DownloadFile.JoinStrings(parts, 31, 32);
                        throw new ConnectionException(401, message);
                    }

                    return null;
                }

                index++;
            }

            return null;
        }

        /// <summary>
        /// Nothing is written before the first byte, so the document has no leading line break.
        /// Inside an element that already has text, CDATA or raw content, nothing is written
        /// either, so that content is not altered. Otherwise the line terminator is written,
        /// followed by the indent string repeated depth times.
        /// </summary>
        private void WriteIndent()
        {
            if (!state.IsComplete)
            {
                return;
            }

            if (!state.Owner.IsEmpty())
            {
                var current = (ConfigNode) state.Owner.Peek();
                if (current.IsEnabled)
                {
                    return;
                }
            }

            if (EncodeStream.GetStringLength(state.Text, 631, 576) > 0)
            {
                WriteLiteral(state.Text);
            }

            if (EncodeStream.GetStringLength(indent, 1010, 965) <= 0)
            {
                return;
            }

            var level = 0;
            while (level < depth)
            {
                WriteLiteral(indent);
                level++;
            }
        }

        /// <summary>
        /// The value is escaped before it is quoted, so quotes inside it cannot end the attribute.
        /// </summary>
        private void WriteQuoted(string value)
        {
            WriteLiteral(Asn1BitString.JoinValues<object, object, object>(quoteChar, EscapeText(value), quoteChar, 185, 217));
        }

        private void WriteLiteral(string text)
        {
            WriteText(text, false);
        }

        /// <summary>
        /// Null or empty text is skipped; everything else is converted to bytes by the inherited
        /// encoder before writing.
        /// </summary>
        private void WriteText(string text, bool escape)
        {
            if (!(text == null || EncodeStream.GetStringLength(text, 208, 231) <= 0))
            {
                string content = escape ? EscapeText(text) : text;
                WriteBytes(timeoutWaiter.EncodeString(content));
            }
        }

        /// <summary>
        /// Sets IsComplete even when buffering, which enables indentation from the second construct
        /// on; an IOException from the output becomes a ConnectionException.
        /// </summary>
        private void WriteBytes(byte[] data)
        {
            state.IsComplete = true;
            if (output != null)
            {
                try
                {
                    output.WriteBlock(data, 0, data.Length);
                }
                catch (IOException e)
                {
                    throw new ConnectionException((Exception) e);
                }
            }
            else
            {
                buffer.Append(data);
            }
        }

        /// <summary>
        /// Flushes only when IsCached is set and ignores flush failures. It then drops both output
        /// references and clears IsComplete, so the next write runs the lazy open in ChangeState
        /// again.
        /// </summary>
        private void CloseOutput()
        {
            if (state.IsCached && output != null)
            {
                try
                {
                    output.Flush();
                }
                catch (IOException)
                {
                }
            }

            output = null;
            outputSink = null;
            state.IsComplete = false;
        }

        /// <summary>
        /// The ampersand is replaced first; doing it later would turn the entities produced for the
        /// other characters into "&amp;amp;lt;" and similar.
        /// </summary>
        private string EscapeText(string text)
        {
            text = TransferPump.ReplaceText(text, "&", "&amp;", 'Å', 'É');
            text = TransferPump.ReplaceText(text, "<", "&lt;", '\a', '\v');
            text = TransferPump.ReplaceText(text, ">", "&gt;", '͵', '\u0379');
            text = TransferPump.ReplaceText(text, "\"", "&quot;", '˯', 'ˣ');
            text = text.Replace("'", "&apos;");
            return text;
        }

        /// <summary>
        /// Forwards status codes and messages to the attached handler and does nothing when none
        /// was attached.
        /// </summary>
        public override void OnResult(int code, string message)
        {
            if (state.Handler != null)
            {
                state.Handler.OnStatus(code, message);
            }
        }
    }
}
