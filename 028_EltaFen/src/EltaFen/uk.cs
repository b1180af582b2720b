/*
 * Writes XML text to a stream, a named file or an in-memory byte buffer, and also provides
 * wildcard pattern matching and Adler-32 checksums. TextXmlWriter keeps a stack of ServerRoute
 * entries for the open elements, a lastNode marker for the kind of node written last, and an
 * indent depth. Every public write goes through PrepareNode, which opens output lazily, closes a
 * pending start tag, indents, and checks that the node may follow the previous one, before the
 * text reaches WriteEncoded and WriteBytesOut. Namespace mappings are collected on the open
 * element and written only when its start tag is closed. WildcardMatcher3 handles *, ?, bracket
 * sets and backslash escapes, and Adler32Checksum keeps two sums modulo 65521.
 */
using System;
using System.Collections;

namespace EltaFen
{
    /// <summary>
    /// Callers must open an element with WriteStartElement before writing content. Attributes may
    /// only follow a start tag or another attribute, and an XML declaration may only come first or
    /// after an end element. Breaking these rules throws ArchiveException 401 from PrepareNode.
    /// Flush closes whatever elements are still open.
    /// </summary>
    sealed internal

        class TextXmlWriter

        : ExpectSession

    {
        /// <summary>
        /// Codes passed to ArchiveException; 401 also appears as a literal in PrepareNode and
        /// FindNamespace.
        /// </summary>
        public const int ErrorInvalidState = 400;
        public const int ErrorInvalidOperation = 401;
        public const int ErrorInvalidName = 402;

        /// <summary>
        /// Node kinds stored in lastNode and passed to PrepareNode. A start tag counts as still
        /// open while lastNode is X_Element or X_Attribute.
        /// </summary>
        private const int X_None = 0;
        private const int X_Element = 1;
        private const int X_EndElement = 2;
        private const int X_Attribute = 3;
        private const int X_Content = 4;
        private const int X_Comment = 5;
        private const int X_CData = 6;
        private const int X_Document = 7;
        private const int X_RawBytes = 8;

        private MessageSink listener;
        private string fileName;
        private string newLine;
        /// <summary>
        /// The stream in use, opened lazily by PrepareNode from fileName or taken from Logger.
        /// While it is null, bytes go to buffer.
        /// </summary>
        private StreamAdapter2 output;
        private ByteBuffer3 buffer;
        /// <summary>
        /// One ServerRoute per open element, carrying the name for its end tag, its namespace
        /// mappings in Headers, and the flag p that WriteIndent checks.
        /// </summary>
        private ObjectStack elementStack;
        private int lastNode;
        /// <summary>
        /// Set once any bytes are written; WriteIndent uses it to avoid a line break before the
        /// first node.
        /// </summary>
        private bool hasWritten;
        /// <summary>
        /// Text holds the indent string, Index the current depth, and Separator the quote used
        /// around attribute values.
        /// </summary>
        private BinaryDocumentReader.TokenState format;

        public      TextXmlWriter(object     sink,    object    owner)
        :
            base(owner)
        {
            format = new BinaryDocumentReader.TokenState();
            fileName = "";

            format.Text
            = "\t";

            newLine
            =
            "\r\n";

            Logger
            =
            null;
            output
            =
            null;
            // IsTracing is the flag exposed by GetAutoFlush and by the CloseStream setting. It is
            // copied into IsDebug when Logger becomes the output, and IsDebug decides whether
            // CloseOutput closes the stream.
            IsTracing
            =
            true;
            IsDebug
            =
            true;

            buffer = new ByteBuffer3();
            elementStack = new ObjectStack();

            lastNode
            =
             X_None
             ;

            format.Index
            =
            0
            ;

            format
            .
            Separator
            = '"';
            hasWritten
            =
            false
            ;

            // Only a MessageSink is kept. Any other sink, including null, leaves listener unset,
            // so OnErrorReported does nothing.
            if (sink is MessageSink == true)
            {
                listener = (MessageSink)sink  ;
            }

            SetStoredString("utf-8");
        }

        public void SetListener(object sink)
        {
            if (sink is MessageSink == true)
            {
                listener = (MessageSink)sink;
            }
        }

        public
            String
            GetReadyState()
        {
            return
               (String)
                fileName;
        }

        /// <summary>
        /// A null name is stored as empty. A non-empty name clears Logger, so file output and
        /// stream output are never both set; the file itself is opened by the next PrepareNode.
        /// </summary>
        public void SetFileName(string value)
        {
            fileName =     value    ==null?   "": value  ;

            if (
                    ConnectionBase.MeasureLength<string>(fileName, 112, 'd') > 0
                )
            {
                Logger = null;
            }

            return;
        }

        public
            string
            GetIndent()
        {
            return
                (string)
                format.Text;
        }

        public void TryParseInt(string value)
        {
            this.format.Text    =
                            value    ==null?   "": value
                ;
        }

        public
            string
            GetNewLine()
        {
            return
                newLine
                as
                string
                   ;
        }

        public void SetNewLine(string value)
        {
                newLine    =
                            value    ==null?   "": value
                ;
        }

        public
            bool
            GetAutoFlush()
        {
            return IsTracing;
        }

        public void SetAutoFlush(bool value)
        {
          IsTracing   =   value ;
        }

        public
            char
            GetQuoteChar()
        {
            return format.Separator
                 ;
        }

        public void SetQuoteChar(char value)
        {
            this.format.Separator
             =              value
              ;
        }

        public
             byte []
            GetBuffer()
        {
            return
                (byte[]) buffer.ToArray() ;
        }

        public
            Int32
            GetSynchronizeEvents()
        {
            return
                elementStack.Count();
        }

        /// <summary>
        /// Handles CloseStream and QuoteChar. When IsEnabled is true, the current value is returned
        /// as text; otherwise the setting's value is assigned and an empty string is returned.
        /// Other names are passed to the base class.
        /// </summary>
        protected internal override
            string
            ParseConfigProperty(SettingParser setting)
        {
            if (setting.MatchesName("CloseStream") == true)
            {
                if (setting.IsEnabled() == true)
                {
                    return (string)RandomAccessFile.ConcatStrings<object, object>("", (object)GetAutoFlush(), '*', 4);
                }

                SetAutoFlush(setting.GetBoolean());
            }
            else if (setting.MatchesName("QuoteChar") == true)
            {
                if (setting.IsEnabled() == true)
                {
                    return (string)RandomAccessFile.ConcatStrings<object, object>("", (object)GetQuoteChar(), '¹', 151);
                }

                SetQuoteChar(CharAccessor.V<string>(setting.GetValue(), 0, '̆', 845));
            }
            else
            {
                return base.ParseConfigProperty(setting);
            }

            return "";
        }

        /// <summary>
        /// Resets the writer for reuse. It closes output while ignoring ArchiveException, empties
        /// the buffer and element stack, and clears lastNode, depth and hasWritten.
        /// </summary>
        public
            void
            GetStoredInt()
        {
            try
            {
                CloseOutput();
            }
            catch (ArchiveException)
            {
            }

            buffer.Reset();
            elementStack.Clear();
            lastNode = X_None;
            format.Index = 0;
            hasWritten = false;
        }

        /// <summary>
        /// Writes end tags for every open element and keeps any failure in error, so that
        /// CloseOutput and the reset still run before the error is rethrown.
        /// </summary>
        public
            void
            Flush()
        {
            System.Exception error
                                =
                               null;
            try
            {
                while (elementStack.Count() > 0)
                    WriteEndElement();
            }
            catch (ArchiveException ex)
            {
                error
                                =
                               ex;
            }

            CloseOutput();
            elementStack.Clear();
            lastNode = X_None;
            format.Index = 0;

        if ( error  !=  null)
            {
                throw error;
            }
        }

        /// <summary>
        /// A non-null stream clears fileName, the reverse of SetFileName. Output switches to the
        /// stream only the next time PrepareNode finds output null.
        /// </summary>
        public
            void
            SetOutput(StreamAdapter2 stream)
        {
                        Logger = stream;
            if (Logger != null)
            {
                 fileName = "";
            }
        }

        /// <summary>
        /// Flushes only Logger, not a file opened from fileName; an IOException is wrapped in
        /// ArchiveException.
        /// </summary>
        public
            void
            FlushOutput()
        {
            if (Logger  !=  null)
            {
                try
                {
                    Logger.Flush()     ;
                }
                catch (System.IO.IOException ex)
                {
                    throw new ArchiveException    (    ex)                        ;
                }
            }
        }

        /// <summary>
        /// PrepareNode runs before the push so that it closes the parent's pending start tag. The
        /// root element gets a read-only empty mapping, which CloseStartTag never writes. The new
        /// element records a mapping for its prefix only when FindNamespace finds none in scope.
        /// Only "&lt;" and the name are written here; the rest of the tag is written by
        /// CloseStartTag.
        /// </summary>
        public
            void
            WriteStartElement(string name, string ns)
        {
            string [] localName=new string[1];
            string [] prefix=new string[1];

            SplitName(name, prefix, localName);
            PrepareNode(X_Element);

            ServerRoute element=new ServerRoute(prefix[0]  ,localName[0],ns);

            if(elementStack.IsEmpty()==true)
            {
               element.AddHeader("","").SetReadOnly(true);
            }

            elementStack.Push(element);

            if (FindNamespace(prefix[0] ,ns ,true  )==null)
            {
                element.AddHeader(prefix[0],ns);
            }

            WriteText(EventDispatcher.JoinPair<string, string>("<", name, 649, 717));
        }

        /// <summary>
        /// The element is popped after PrepareNode because writing the end tag, or the " /&gt;"
        /// closing, needs it on top of the stack.
        /// </summary>
        public
            void
            WriteEndElement()
        {
            PrepareNode(X_EndElement);

            elementStack.Pop();
        }

        public
            void
            WriteElementString(string name, string ns, string text)
        {
            WriteStartElement(name, ns);

            this.WriteString(text);

            WriteEndElement();
        }

        /// <summary>
        /// Attributes with the xml prefix are written as given. xmlns declarations are not written
        /// here; they are recorded on the current element for CloseStartTag. All other attributes
        /// are written and their namespace registered, taking the current element's Host when no
        /// prefix is given.
        /// </summary>
        public
            void
            WriteAttributeString(string name, string ns, string value)
        {
            string[] localName = new string[1];
            string[] prefix = new string[1];

            SplitName(name, prefix, localName);

            PrepareNode(X_Attribute);

            if (IsXmlPrefix(prefix[0], localName[0]) == true)
            {
                WriteText(AttributeEncoder.JoinText<string, string, string>(" ", name, "=", '8', 110));
                WriteQuoted(value);

                return;
            }

            if (IsNamespaceDeclaration(prefix, localName) == true)
            {
                if (FindNamespace (localName[0], value, true) == null)
                {
                    ((ServerRoute)elementStack.Peek()).AddHeader(localName[0], value);
                }

                return;
            }

            WriteText(AttributeEncoder.JoinText<string, string, string>(" ", name, "=", 'Ǐ', 409));
            WriteQuoted(value);

            // An attribute with neither a prefix nor a namespace needs no mapping.
            if (IsEmptyText(prefix[0]) && IsEmptyText(ns) )
            {
                return;
            }

            if (IsEmptyText(prefix[0]) == true)
            {
                prefix[0] = ((ServerRoute)elementStack.Peek()).Host;
            }

            // Passing false makes a conflicting mapping on the first stack entry throw, for
            // example when prefix "p" is already bound to one namespace and is now used with
            // another.
            if (FindNamespace(prefix[0], ns, false) == null)
            {
                ((ServerRoute)elementStack.Peek()).AddHeader(prefix[0], ns);
            }
        }

        /// <summary>
        /// Null or empty text is ignored without touching lastNode. Otherwise the text is escaped,
        /// and the element is marked as having content, which stops later indentation inside it.
        /// </summary>
        public
            void
            WriteString(string text)
            {
            if (text == null || ConnectionBase.MeasureLength<string>(text, 766, '˪') <= 0)
            {
                return;
            }

            PrepareNode(X_Content);

            this.WriteEncoded(text, true);
        }

        /// <summary>
        /// Like WriteString but without escaping. Unlike WriteString, it is also allowed when no
        /// element is open.
        /// </summary>
        public
            void
            WriteRaw(string text)
            {
            if (text==null || ConnectionBase.MeasureLength<string>(text, 519, 'ȓ') <= 0)
            {
                return;
            }

            PrepareNode(X_RawBytes );

            this.WriteEncoded(text, false);
        }

        public
            void
            WriteComment(string text)
        {
            if (text == null || ConnectionBase.MeasureLength<string>(text, 836, '͐') <= 0)
            {
                return;
            }

            PrepareNode(X_Comment);

            WriteText("<!-- ");

            this.WriteEncoded(text, true);

            WriteText(" -->");
        }

        /// <summary>
        /// The text between the CDATA markers is written unescaped.
        /// </summary>
        public
            void
            WriteCData(string text)
        {
            if (text == null || ConnectionBase.MeasureLength<string>(text, 155, '\u008F') <= 0)
            {
                return;
            }
            PrepareNode ( X_CData);

            this.WriteEncoded(AttributeEncoder.JoinText<string, string, string>("<![CDATA[", text, "]]>", 'ť', 307), false)   ;
        }

        public
            void
            WriteXmlDeclaration(string version, bool writeEncoding, bool standalone)
        {
            PrepareNode(X_Document);

            WriteText("<?xml version=");

            WriteQuoted(version);

            if (writeEncoding)
            {
                WriteText(" encoding=");
                WriteQuoted(EncodingHelper.c());
            }

            if (standalone)
            {
                WriteText(" standalone=");
                WriteQuoted("yes");
            }

            WriteText("?>");
        }

        private
            bool
            IsEmptyText(string text)
        {
            return    text== null || ConnectionBase.MeasureLength<string>(text, 775, '̓') == 0;
        }

        /// <summary>
        /// Splits at the colon, so "a:b" gives prefix "a" and local name "b", and "b" gives an
        /// empty prefix and "b". A leading colon, as in ":b", leaves valid false and throws
        /// ErrorInvalidName, and so does any part that fails IsValidName.
        /// </summary>
        private void SplitName(string name, string[] prefix, string[] localName)
        {
            prefix[0] = "";
            localName[0] = name;

            bool valid = false;

            int  colon
                 =
                 ItemFilter.IndexOfChar<string>(name, ':', 989, 983);

            if (colon > 0)
            {
                prefix[0] =
                    ByteConverter     .SubstringRange(name, 0, colon)
                       ;

                localName[0] =
                    ByteConverter     .SubstringFrom(name, colon + 1)
                     ;

                valid = IsValidName(prefix[0]) &&  IsValidName(localName[0]);
            }
            else if (colon < 0)
            {
                valid = IsValidName(localName[0]);
            }

            if (valid==false)
            {
                throw new ArchiveException(     TextXmlWriter.ErrorInvalidName, AttributeEncoder.JoinText<string, string, string>(  "Invalid XML name: \"", name, "\"."    , 'ʃ', 725));
            }
        }

        /// <summary>
        /// The first character must be an ASCII letter or an underscore. Later characters may also
        /// be digits, '-', '.', code point 183, or anything LockHolder.IsWordChar accepts. An empty
        /// name is invalid.
        /// </summary>
        private bool IsValidName(string name)
        {
            if (ConnectionBase.MeasureLength<string>(name, 681, 'ʽ') == 0)
            {
                return false;
            }

            if(IsNameStartChar (CharAccessor.V<string>(name, 0, 'ϼ', 951))==false)
            {
                return false;
            }

            for (int i = 1; i < name.Length; i++)
            {
                System.Char c
                =
                CharAccessor.V<string>(name, i, 'Ö', 157  );

                if (IsNameStartChar(c) == true)
                {
                    continue;
                }

                if (c == '-' || c == '.')
                {
                    continue;
                }

                if (c >= '0' && c <= '9')
                {
                    continue;
                }

                if (c == (char)183)
                {
                    continue;
                }

                if (LockHolder.IsWordChar(c, 'ƭ', 499) == true)
                {
                    continue;
                }

                return false;
            }

            return true;
        }

        private bool IsNameStartChar(char c)
        {
            if (c >= 'A' && c <= 'Z')
            {
                return true;
            }

            if (c >= 'a' && c <= 'z')
            {
                return true;
            }

            if (c == '_')
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// "xmlns:p" is a prefixed declaration with localName "p". A bare "xmlns" is the default
        /// declaration, and localName is cleared so that the mapping is stored under the empty
        /// prefix.
        /// </summary>
        private
            bool
            IsNamespaceDeclaration(string[] prefix, string[] localName)
        {
            string xmlns  =  "xmlns";
            if (S3FileService.S3Location.StringEquals<string, string>(prefix[0]   , xmlns, 430, 468))
            {
                return true;
            }

            if (ConnectionBase.MeasureLength<string>(prefix[0], 767, '˫') == 0 && S3FileService.S3Location.StringEquals<string, string>(localName[0], "xmlns", 341, 303))
            {
                localName[0] = "";
                return true;
            }

            return false;
        }

        /// <summary>
        /// Only the prefix is checked; localName is not used.
        /// </summary>
        private
            bool
            IsXmlPrefix(string prefix, string localName)
        {
            return S3FileService.S3Location.StringEquals<string, string>(prefix, "xml", 985, 931)     ;
        }

        /// <summary>
        /// Every write passes through here, which makes this the one place that opens output and
        /// enforces node order. A file from fileName is opened first and is owned (IsDebug true).
        /// Otherwise Logger is used, with IsTracing deciding ownership. With neither, output stays
        /// null and bytes go to buffer.
        /// </summary>
        private
            void
            PrepareNode(int node)
        {
            if (output == null)
            {
                if (ConnectionBase.MeasureLength<string>(fileName, 865, '͵') > 0)
                {
                    try
                    {
                        output = new ArchiveWriter(fileName);

                        IsDebug = true;

                        hasWritten = false;
                    }
                    catch (System.IO.IOException )
                    {
                        throw new ArchiveException(TextProcessorBase.CodeSpecialC , AttributeEncoder.JoinText<string, string, string>("Cannot open file \"", fileName, "\".", 'Å', 147));
                    }
                }
                else if (Logger != null)
                {
                    output = Logger;

                    IsDebug = IsTracing;

                    hasWritten = false;
                }
            }

            // current is null when no element is open; X_Content throws before using it.
            ServerRoute current = elementStack.IsEmpty() ? (ServerRoute)null : (ServerRoute)elementStack.Peek();

            switch (node)
            {
                case X_Element:
                    if (lastNode == X_Element || lastNode == X_Attribute)
                    {
                        CloseStartTag(false);
                    }

                    WriteIndent();

                    // The depth counts open elements and sets how many indent strings WriteIndent
                    // writes.
                    format.Index = format.Index + 1;

                    break;

                case X_EndElement:
                    if (elementStack.IsEmpty() == true)
                    {
                        throw new ArchiveException(401, "No elements are currently open.");
                    }

                    // If the start tag is still open, the element has no children, so it is closed
                    // as " />" and no separate end tag is written.
                    if (lastNode == X_Element || lastNode == X_Attribute)
                    {
                        CloseStartTag(true);

                        format.Index  = format.Index - 1;
                    }
                    else
                    {
                        format.Index  = format.Index - 1;

                        WriteIndent();
                        WriteText(AttributeEncoder.JoinText<string, string, string>("</", current.GetEndpoint(), ">", 'c', 53));
                    }

                    break;

                case X_Content:
                    if (elementStack.IsEmpty() == true)
                    {
                        throw new ArchiveException(401, "Can't write content text here.");
                    }

                    if (lastNode == X_Element || lastNode == X_Attribute)
                    {
                        CloseStartTag(false);
                    }

                    // Sets p on the element. WriteIndent checks p and then adds no whitespace that
                    // would change the element's text.
                    current.p = true;

                    break;

                case X_Attribute:
                    if (lastNode != X_Element && lastNode != X_Attribute)
                    {
                        throw new ArchiveException(401, "Attributes cannot be written at this time.");
                    }

                    break;

                case X_Comment:
                    if (lastNode == X_Element || lastNode == X_Attribute)
                    {
                        CloseStartTag(false);
                    }

                    WriteIndent();

                    break;

                case X_CData:
                    if (lastNode == X_Element || lastNode == X_Attribute)
                    {
                        CloseStartTag(false);
                    }

                    current.p = true;

                    break;

                case X_Document:
                    // Allowed only before any node or right after an end element.
                    if (lastNode != X_None && lastNode != X_EndElement)
                    {
                        throw new ArchiveException(401, "Cannot write an XML declaration at this time.");
                    }

                    break;

                case X_RawBytes:
                    if (lastNode == X_Element || lastNode == X_Attribute)
                    {
                        CloseStartTag(false);
                    }

                    if (current != null)
                    {
                        current.p = true;
                    }

                    break;
            }

            // Recorded last so that the next call knows whether a start tag is still open.
            lastNode = node;
        }

        /// <summary>
        /// Writes each mapping that is not yet read-only and then marks it read-only, so each
        /// mapping appears once, on the element that added it. The tag is then ended with " /&gt;"
        /// for an empty element, or "&gt;".
        /// </summary>
        private void CloseStartTag(bool empty)
        {
            ServerRoute element = (ServerRoute)elementStack.Peek();

            for (int index = 0; index < element.Headers.t(); index++)
            {
                ConfigAttribute attribute = (ConfigAttribute)element.Headers.G(index);

                if (attribute.IsReadOnly() == false)
                {
                    attribute.SetReadOnly(true);

                    WriteText("");
                    if (ConnectionBase.MeasureLength<string>(attribute.GetPrefix(), 921, '\u038D') > 0)
                    {
                        WriteText(EventDispatcher.JoinPair<string, string>(":", attribute.GetPrefix(), 0x2f5, 0x2b1));
                    }

                    WriteText("=");
                    WriteQuoted(attribute.GetValue());
                }
            }

            WriteText(empty ? " />" : ">");
        }

        /// <summary>
        /// Walks the stack through PeekAt from index 0, and the first element holding a mapping for
        /// the prefix decides. If that mapping has the same namespace, it is returned. A different
        /// namespace throws only at index 0 when allowRemap is false; otherwise null is returned
        /// and the caller adds a new mapping.
        /// </summary>
        private
            ConfigAttribute
            FindNamespace(string prefix, string ns, bool allowRemap)
        {
            for (int index = 0; index < elementStack.Count(); index++)
            {
                ServerRoute element = (ServerRoute)elementStack.PeekAt(index);

                ConfigAttribute mapping = element.FindHeader(prefix) as ConfigAttribute;

                if (mapping != null)
                {
                    if (mapping.ValueEquals(ns) == true)
                    {
                        return mapping;
                    }

                    if (index == 0 && !allowRemap)
                    {
                        string[] parts = new string[7];

                        parts[0] = "The prefix \"";
                        parts[1] = prefix;
                        parts[2] = "\" cannot be mapped to namespace \"";
                        parts[3] = ns;
                        parts[4] = "\" because it has already been mapped to \"";
                        parts[5] = mapping.GetValue();
                        parts[6] = "\".";

                        System.Collections.Generic.IEnumerable<char> message =  IncludeTag.ConcatenateParts(parts, '̡', '̂');

                        throw  new ArchiveException(     401, (   string)message  );
                    }

                    return null;
                }
            }

            return null;
        }

        /// <summary>
        /// Writes nothing before any output and nothing inside elements with content. Otherwise it
        /// writes newLine and then the indent string once per depth level, so depth 2 with "\t"
        /// gives a line break and two tabs.
        /// </summary>
        private
            void
            WriteIndent()
        {
            if (hasWritten == false)
            {
                return;
            }

            if (elementStack.IsEmpty() == false)
            {
                ServerRoute current = (ServerRoute)elementStack.Peek();

                if (current.p == true)
                {
                    return;
                }
            }

            if (ConnectionBase.MeasureLength<string>(newLine, 383, 'ū') > 0)
            {
                WriteText(newLine);
            }

            if (ConnectionBase.MeasureLength<string>(format.Text, 614, 'ɲ') > 0)
            {
                for (int i = 0; i < format.Index; i++)
                {
                    WriteText(format.Text);
                }
            }
        }

        /// <summary>
        /// The value is escaped and wrapped in format.Separator, the configurable quote character.
        /// </summary>
        private
            void WriteQuoted(string value)
        {
         WriteText( SystemHelpers.ConcatValues<object, object, object>((object)format.Separator, Escape(value), (object)format.Separator, 714, 685));
        }

        private
            void
            WriteText(string text)
        {
            this.WriteEncoded(text, false);
        }

        /// <summary>
        /// escape is true for content and comments; markup pieces and raw text pass through as
        /// given. Empty text returns before hasWritten is set.
        /// </summary>
        private
            void
            WriteEncoded(string text, bool escape)
        {
            if (text == null || ConnectionBase.MeasureLength<string>(text, 572, 'Ȩ') <= 0)
            {
                return;
            }

            System.IComparable value;

                value =  escape ? Escape(text) : text ;

            WriteBytesOut(EncodingHelper.G((   string)value));
        }

 /// <summary>
 /// hasWritten is set even when bytes go to buffer, so indentation starts after the first node in
 /// either mode. An IOException from the stream becomes ArchiveException.
 /// </summary>
 private
            void
            WriteBytesOut(byte [] data)
        {
            hasWritten = true;
            if (output != null)
            {
                try
                {
                    output.WriteBytes(data, 0, data.Length);
                }
                catch (System.IO.IOException ex)
                {
                    throw new ArchiveException(ex);
                }
            }
            else
            {
                buffer.Append(data);
            }

            return;
        }

        /// <summary>
        /// The stream is closed only when IsDebug marks it as owned, and errors on close are
        /// ignored. Because Logger is cleared too, a later node reopens from fileName if one is set
        /// and otherwise writes to buffer.
        /// </summary>
        private
            void
            CloseOutput()
        {
            if (IsDebug && output != null)
            {
                try
                {
                    output.Close();
                }
                catch (System.IO.IOException)
                {
                }
            }

            Logger = null;
            output = null;
            hasWritten = false;
        }

       /// <summary>
       /// "&amp;" is replaced first so that the entities added afterwards are not escaped again.
       /// For example, "a&lt;b &amp; 'c'" becomes "a&amp;lt;b &amp;amp; &amp;apos;c&amp;apos;".
       /// </summary>
       private
            string
            Escape(string text)
        {
            text = MelmeTro.BeldeVio.ListFormatters.ReplaceText<string, string, string>(text, "&", "&amp;", 906, 'ϊ')             ;

            text = MelmeTro.BeldeVio.ListFormatters.ReplaceText<string, string, string>(text, "<", "&lt;", 764, 'ʼ')             ;

            text = MelmeTro.BeldeVio.ListFormatters.ReplaceText<string, string, string>(text, ">", "&gt;", 684, 'ˬ');

            text = MelmeTro.BeldeVio.ListFormatters.ReplaceText<string, string, string>(text, "\"", "&quot;", 604, 'Ȝ');

            text =

             text.Replace("'", "&apos;");

            object result = text;

            return
                result as string  ;
        }

        /// <summary>
        /// Passes the code and message to listener.H only when a listener was set.
        /// </summary>
        public
           override
           void
           OnErrorReported(int code, string message)
        {
            if (listener == null)
            {
                return;
            }

            listener.H(code, message)  ;
        }
    }

    /// <summary>
    /// '*' matches any run of characters, '?' matches one character, '[...]' matches one character
    /// from a set or range, and '\' makes the next pattern character literal.
    /// </summary>
    sealed internal class WildcardMatcher3
    {
        public
            static
            bool
            Matches(string text, string pattern)
        {
            return
                MatchAt(BoundedCache.ConvertToChars<string>(text, 'Ŀ', 343), 0, BoundedCache.ConvertToChars<string>(pattern, 'Ņ', 301), 0);
        }

        public
            static
            bool
            MatchesWithOption(string text, string pattern, bool ignoreCase)
        {
            return

              MatchAtCore(    BoundedCache.ConvertToChars<string>(text, '̺', 850) , 0, BoundedCache.ConvertToChars<string>(pattern, 'Ν', 1013), 0, ignoreCase);
        }

        public
            static
            bool
            Matches(char[] text, char[] pattern)
        {
            return
                MatchAt(text, 0, pattern, 0);
        }

        public
            static
            bool
            MatchAt(char[] text, int textIndex, char[] pattern, int patternIndex)
        {
            return
                MatchAtCore(text, textIndex, pattern, patternIndex, false);
        }

        /// <summary>
        /// Loops over the pattern and recurses only at '*'. The end of the pattern matches only if
        /// the text is also used up, and the end of the text fails unless the pattern is at a '*'.
        /// </summary>
        public
            static
            bool
            MatchAtCore(char[] text, int textIndex, char[] pattern, int patternIndex, bool ignoreCase)
            {
            while (true)
            {
                if (pattern.Length == patternIndex)
                {
                    return text.Length == textIndex;
                }

                if (text.Length == textIndex && pattern[patternIndex] != '*')
                {
                    return false;
                }

                // Tries every split point: the rest of the pattern is matched from each text
                // position in turn. "a*c" against "abbc" tries "bbc" and "bc", then succeeds at
                // "c". A trailing '*' matches any remainder.
                if (pattern[patternIndex] == '*')
                {
                    patternIndex++;

                    if (pattern.Length == patternIndex)
                    {
                        return true;
                    }

                    while (true)
                    {
                        if (MatchAtCore(text, textIndex, pattern, patternIndex, ignoreCase))
                        {
                            return true;
                        }

                        if (text.Length == textIndex)
                        {
                            return false;
                        }

                        textIndex++;
                    }
                }

                // '?' consumes exactly one character; the check above has already failed the match
                // if the text is used up.
                if (pattern[patternIndex] == '?')
                {
                    patternIndex++;
                    textIndex++;
                }
                else if (pattern[patternIndex] == '[')
                {
                    patternIndex++;

                    while (true)
                    {
                        if (pattern.Length == patternIndex || pattern[patternIndex] == ']')
                        {
                            return false;
                        }

                        if (pattern[patternIndex] == text[textIndex])
                        {
                            break;
                        }

                        if (patternIndex + 1 < pattern.Length && pattern[patternIndex + 1] == '-')
                        {
                            if (pattern.Length <= patternIndex + 2)
                            {
                                return false;
                            }

                            System.Char upper = pattern[patternIndex + 2];

                            if (pattern[patternIndex] <= text[textIndex] && upper >= text[textIndex])
                            {
                                break;
                            }

                            if (pattern[patternIndex] >= text[textIndex] && upper <= text[textIndex])
                            {
                                break;
                            }

                            patternIndex += 2;
                        }

                        patternIndex++;
                    }

                    // After an item matches, the rest of the set is skipped up to ']'. If ']' is
                    // absent, the index is held at the end of the pattern.
                    while (patternIndex < pattern.Length && pattern[patternIndex] != ']')
                    {
                        patternIndex++;
                    }

                    if (pattern.Length == patternIndex)
                    {
                        patternIndex--;
                    }

                    patternIndex++;
                    textIndex++;
                }
                else
                {
                    // A trailing backslash has nothing to escape and fails the match.
                    if (pattern[patternIndex] == '\\')
                    {
                        patternIndex++;

                        if (pattern.Length == patternIndex)
                        {
                            return false;
                        }
                    }

                    System.Char expected = pattern[patternIndex];
                    System.Char actual = text[textIndex];

                    // ignoreCase applies only to literal characters, not to bracket sets.
                    if (ignoreCase)
                    {
                        expected = MelmeTro.FeedOps.Save.ToUpperChar(expected, 28, (char)22);

                        actual =
                            MelmeTro.FeedOps.Save.ToUpperChar(actual, 1021, (char)951);
                    }

                    if (expected != actual)
                    {
                        return false;
                    }

                    patternIndex++;
                    textIndex++;
                }
            }
        }

        /// <summary>
        /// checkA and checkB are not used.
        /// </summary>
        internal static System.Globalization.UnicodeCategory GetCharCategory(char c, char checkA, char checkB)
        {
            return char.GetUnicodeCategory(c);
        }
    }

    /// <summary>
    /// sumLow starts at 1 and adds each byte; sumHigh adds each new sumLow; both are kept modulo
    /// 65521.
    /// </summary>
    sealed internal class Adler32Checksum
        :
        ChecksumBase
    {
        public
            Adler32Checksum()
        {
            this.sumLow = 1;
            this.sumHigh = 0;
        }

        public
            void
            Update(byte[] data, int offset, int count)
        {
            // Covers data[offset] through data[offset + count - 1]. Taking the modulus at each
            // byte keeps both sums below 65521, so the int fields cannot overflow.
            for (int i = offset; i < offset + count; i++)
            {
                sumLow = (sumLow + (data[i] & 255)) % modulus;
                this.sumHigh = (this.sumHigh + sumLow) % modulus;
            }
        }

        public
            long
            GetValue()
        {
            // Puts sumHigh in the upper 16 bits. With no data added, the value is 1.
            long value = ((long)this.sumHigh << 16) + sumLow;

            return
                value;
        }

        public
            byte[]
            GetBytes()
        {
            long value = GetValue();

            byte[] result = new byte[4];

            for (int i = 0; i < 4; i++)
            {
                // Big-endian order, since the shift binds looser than the subtraction and & binds
                // looser than the shift. A value of 1 gives the bytes 00 00 00 01.
                result[i] = (byte)(value >> 24 - 8 * i & 0xFF);
            }

            return result;
        }

        internal int sumLow;
 internal int sumHigh;
        internal int modulus = 65521;
    }
}
