using System;
using System.Collections;
using System.IO;

namespace EltaFen
{
    internal sealed class SgmlMarkupReader : TextProcessorBase
    {
        public const int ReadBufferSize = 10000;
        public const int ErrorUnbalancedTag = 201;
        public const int ErrorInvalidIndex = 202;
        public const int ErrorUnknownAttributePrefix = 203;
        public const int ErrorInvalidMarkup = 204;
        public const int ErrorInvalidEndState = 205;
        public const int ErrorUnbalancedDocument = 206;
        public const int ErrorInvalidXPath = 207;
        public const int ErrorCode208 = 208;
        public const int ErrorCode209 = 209;
        public const int ErrorDomUnavailable = 210;
        public const int ErrorMissingAttribute = 107;
        public const int ErrorCode10201 = 10201;

        private const int EmitAll = 0;
        private const int EmitWhitespace = 1;
        private const int EmitTrimmed = 2;
        private const int EmitLine = 3;

        private const int StateText = 0;
        private const int StateTagName = 1;
        private const int StateTagOpen = 2;
        private const int StateInTag = 3;
        private const int StateAttributeName = 4;
        private const int StateAfterAttributeName = 5;
        private const int StateBeforeValue = 6;
        private const int StateUnquotedValue = 7;
        private const int StateAfterTag = 8;
        private const int StateSingleQuoted = 11;
        private const int StateDoubleQuoted = 12;
        private const int StateEndTagName = 13;
        private const int StateEndTagClose = 29;
        private const int StateTextEntity = 14;
        private const int StateUnquotedEntity = 15;
        private const int StateSingleQuotedEntity = 16;
        private const int StateDoubleQuotedEntity = 17;
        private const int StateAfterEndTag = 18;
        private const int StateCommentStart = 19;
        private const int StateComment = 20;
        private const int StateCommentDash = 30;
        private const int StateCommentEnd = 31;
        private const int StateProcessingInstruction = 21;
        private const int StateBang = 22;
        private const int StateDeclaration = 23;
        private const int StateCData = 24;
        private const int StateCDataStart = 25;
        private const int StateDeclarationSingleQuoted = 26;
        private const int StateDeclarationDoubleQuoted = 27;
        private const int StateDeclarationBracket = 28;

        private char lastChar;
        private TextBuffer tokenBuffer;
        private TextBuffer recordBuffer;
        protected internal TextBuffer CaptureBuffer;
        private string elementName;
        private bool buildDom;
        protected internal ObjectList openElements;
        protected internal ObjectList elementStack;
        protected internal ObjectList namespaceStack;
        protected internal ArgumentTable nameCache;
        private string currentXPath;
        protected internal ObjectList attributeList;
        protected internal ConfigNode currentNode;
        protected internal ConfigNode currentElement;
        private int flags;
        private bool splitLines;
        private bool inScript;
        private bool errorOnEmptyAttr;
        internal int CharPosition;
        internal int LineNumber;
        internal int SavedStart;
        internal int SavedEnd;
        internal string DataName;
        internal string DataValue;

        private RsaPublicKeyReader.RsaParts state;

        public SgmlMarkupReader(object obj, object convertor) : base(convertor)
        {
            state = new RsaPublicKeyReader.RsaParts();
            state.Spec = new ConfigAttribute("", "");

            ByteCount = 0;
            lastChar = '\0';
            Separator = '\0';
            state.Primary = null;
            state.Secondary = null;
            tokenBuffer = null;
            state.Tertiary = null;
            recordBuffer = null;
            CaptureBuffer = null;
            elementName = null;
            state.Title = null;
            state.HasSalt = false;
            buildDom = false;
            state.IsOptional = false;

            openElements = null;
            elementStack = null;
            namespaceStack = null;
            nameCache = new ArgumentTable();
            state.IsLocked = true;
            currentXPath = "";
            base.FlagPending = true;
            attributeList = null;
            currentNode = null;
            currentElement = null;
            base.Reader = null;
            Label = "";
            state.Passphrase = "";
            flags = 3;
            splitLines = true;
            inScript = false;
            Closed = false;
            errorOnEmptyAttr = false;
            CharPosition = 0;
            Offset = 0;
            state.Options = null;
            state.IsStrict = true;
            LineNumber = 1;
            SavedStart = 0;
            SavedEnd = 0;
            DataName = "string-data";
            DataValue = "";
            state.Label = null;

            if (obj is CertOptions)
                state.Options = (CertOptions)obj;
            InitBuffers();
        }


        public void ContentHandler(object obj)
        {
            if (obj is CertOptions)
                state.Options = (CertOptions)obj;
        }

        protected internal override string ParseConfigProperty(SettingParser convertor)
        {
            if (convertor.MatchesName("IgnoreBadAttributePrefixes"))
            {
                if (convertor.IsEnabled())
                    return RandomAccessFile.ConcatStrings<object, object>("", GetIgnoreBadAttributePrefixes(), 'Ƴ', 413) as string;

                SetIgnoreBadAttributePrefixes(convertor.GetBoolean());
            }
            else if (convertor.MatchesName("IgnoreBadElementPrefixes"))
            {
                if (convertor.IsEnabled())
                    return RandomAccessFile.ConcatStrings<object, object>("", GetIgnoreBadElementPrefixes(), '̽', 787) as string;
                SetIgnoreBadElementPrefixes(convertor.GetBoolean());
            }
            else if (convertor.MatchesName("CacheContent"))
            {
                if (convertor.IsEnabled())
                    return RandomAccessFile.ConcatStrings<object, object>("", GetCacheContent(), '̬', 770) as string;
                SetCacheContent(convertor.GetBoolean());
            }
            else if (convertor.MatchesName("HTMLComments"))
            {
                if (convertor.IsEnabled())
                    return RandomAccessFile.ConcatStrings<object, object>("", state.IsOptional, '́', 879) as string;
                state.IsOptional = convertor.GetBoolean();
            }
            else if (convertor.MatchesName("ResolveXPathOnSet"))
            {
                if (convertor.IsEnabled())
                    return RandomAccessFile.ConcatStrings<object, object>("", base.FlagPending, 'Ƶ', 411) as string;
                base.FlagPending = convertor.GetBoolean();
            }
            else if (convertor.MatchesName("CustomNamespace"))
            {
                if (convertor.IsEnabled())
                    return "";
                AddNamespaceDeclaration(convertor.GetValue());
            }
            else if (convertor.MatchesName("PreserveWhitespace"))
            {
                if (convertor.IsEnabled())
                    return RandomAccessFile.ConcatStrings<object, object>("", Closed, 'ǐ', 510) as string;
                Closed = convertor.GetBoolean();
            }
            else if (convertor.MatchesName("ErrorOnEmptyAttr"))
            {
                if (convertor.IsEnabled())
                    return RandomAccessFile.ConcatStrings<object, object>("", errorOnEmptyAttr, 'Ȩ', 518) as string;
                errorOnEmptyAttr = convertor.GetBoolean();
            }
            else if (convertor.MatchesName("HasXPath") && !convertor.IsEnabled())
            {
                return RandomAccessFile.ConcatStrings<object, object>("", NodeExists(convertor.GetValue()), 'Ƃ', 428) as string;
            }
            else if (convertor.MatchesName("CheckPendingException"))
            {
                if (convertor.IsEnabled())
                    return string.Concat("", state.IsStrict);
                state.IsStrict = convertor.GetBoolean();
            }
            else
                return base.ParseConfigProperty(convertor);
            return "";
        }

        public bool HasCaptureBuffer()
        {
            return CaptureBuffer != null;
        }

        public void EnableCapture(bool v)
        {
            if (v && CaptureBuffer == null)
                CaptureBuffer = new TextBuffer();
            else if (!v)
                CaptureBuffer = null;
        }

        protected internal bool GetPreserveWhitespace()
        {
            return Closed;
        }

        protected internal void SetPreserveWhitespace(bool v)
        {
            Closed = v;
        }

        public void AddNamespaceDeclaration(string v)
        {
            int i = ConnectionOptions.IndexOfText<string, string>(v, ":", 582, 591);
            if (i > -1)
            {
                string prefix = ByteConverter.SubstringRange(v, 0, i);
                string uri = ByteConverter.SubstringFrom(v, i + 1);
                ConfigAttribute nsAttribute = new ConfigAttribute(uri, prefix);

                if (state.IsLocked)
                    ArchiveStreamService.StorageUri.AddEntry<ArrayList, object>(namespaceStack, nsAttribute, 537, 543);

                if (FileHelper.i(nameCache) > 0)
                {
                    IEnumerator keys = (IEnumerator)FileHelper.V(nameCache);
                    while (keys.MoveNext())
                    {
                        string key = (string)keys.Current;

                        ResourcePath name = (ResourcePath)FileHelper.j(nameCache, key);

                        if (S3FileService.S3Location.StringEquals<string, string>(name.Host, prefix, 136, 242)
                            && S3FileService.S3Location.StringEquals<string, string>(name.Root, "", 448, 442))
                        {
                            name.Root = uri;
                        }
                    }
                    return;
                }

                if (elementStack.t() == 0)
                    ArchiveStreamService.StorageUri.AddEntry<ArrayList, object>(elementStack, null, 183, 177);

                int last = elementStack.t() - 1;

                ObjectList scope = (ObjectList)elementStack.G(last);

                if (scope == null)
                {
                    scope = new ObjectList();
                    elementStack.X(scope, last);
                }

                scope.Add(nsAttribute);
            }
        }

        public bool GetResolveXPathOnSet()
        {
            return base.FlagPending;
        }

        public void SetResolveXPathOnSet(bool v)
        {
            base.FlagPending = v;
        }

        public void SetDefaultNamespace(string v)
        {
            base.Reader.SetValue(v);
        }

        public void SetIgnoreBadAttributePrefixes(bool v)
        {
            flags = v ? flags | 1 : flags & ~1;
        }

        public bool GetIgnoreBadAttributePrefixes()
        {
            return ((flags & 1) != 0);
        }

        public void SetIgnoreBadElementPrefixes(bool v)
        {
            flags = v ? flags | 2 : flags & ~2;
        }

        public bool GetIgnoreBadElementPrefixes()
        {
            return ((flags & 2) != 0);
        }

        public bool IsRecording()
        {
            return recordBuffer != null;
        }

        public void SetRecording(bool v)
        {
            if (v)
                recordBuffer = new TextBuffer();
            else
                recordBuffer = null;
        }

        public string GetCapturedText()
        {
            string text = AesCounter.FormatValue<object>(recordBuffer, 921, 988);
            int i = IndexOfEquals(text);
            recordBuffer.SetLength(0);

            if ((ByteCount == StateAfterTag || ByteCount == StateText) && i >= 1)
            {
                if (CharAccessor.V<string>(text, i - 1, 'ϗ', 924) == '<')
                {
                    text = ByteConverter.SubstringRange(text, 0, i - 1);
                    recordBuffer.Append('<');
                }
            }

            return text;
        }

        public void SetTrackNamespaces(bool v)
        {
            state.IsLocked = v;
        }


        private void InitBuffers()
        {
            state.Primary = new TextBuffer();
            state.Secondary = new TextBuffer(16);
            tokenBuffer = new TextBuffer(16);
            state.Tertiary = new TextBuffer(16);
            openElements = new ObjectList();
            elementStack = new ObjectList();
            attributeList = new ObjectList();
            namespaceStack = new ObjectList();

            ResetState();
        }

        private void ResetState()
        {
            ByteCount = 0;
            lastChar = ' ';
            Separator = ' ';
            inScript = false;
            state.Primary.SetLength(0);
            state.Secondary.SetLength(0);
            tokenBuffer.SetLength(0);
            state.Tertiary.SetLength(0);
            elementName = "";
            state.Title = "";
            CharPosition = 0;
            Offset = 0;
            PropertyBag.ClearItems<ArrayList>(openElements, 139, 168);
            PropertyBag.ClearItems<ArrayList>(elementStack, 993, 962);
            currentNode = null;
            currentElement = null;
            PropertyBag.ClearItems<ArrayList>(attributeList, 431, 396);
            PropertyBag.ClearItems<ArrayList>(namespaceStack, 222, 253);
            base.Reader = state.Spec;

            if (CaptureBuffer != null)
                CaptureBuffer.SetLength(0);

            if (recordBuffer != null)
                recordBuffer.SetLength(0);

            SetStoredString("utf-8");
        }

        internal int GetAttributeCount()
        {
            return attributeList.t();
        }

        internal string GetAttributeName(int n)
        {
            Cookie e = (Cookie)attributeList.v(n);
            return e.GetName();
        }

        internal string GetAttributeValue(int n)
        {
            Cookie e = (Cookie)attributeList.v(n);
            return e.GetValue();
        }

        internal string FindAttributeValue(string strName)
        {
            int i = 0;

            while (i < attributeList.t())
            {
                Cookie e = (Cookie)attributeList.v(i);
                if (S3FileService.S3Location.StringEquals<string, string>(e.GetName(), strName, 944, 970))
                {
                    return e.GetValue();
                }
                i++;
            }

            if (errorOnEmptyAttr)
                throw new ArchiveException(ErrorMissingAttribute, "Attribute does not exist.");

            return "";
        }

        public string GetAttribute(string strName)
        {
            return FindAttributeValue(strName);
        }

        public void EndParse()
        {
            CheckEndState(true);
        }

        public void ParseChunk(string file)
        {
            WriteText(file);
        }

        public string GetNodeAttribute(string strPath)
        {
            if (currentElement != null)
                return currentElement.GetAttributeValue(strPath);

            if (currentNode != null)
                return currentNode.GetAttributeValue(strPath);

            return "";
        }

        public void ParseStream(StreamAdapter2 obj)
        {
            try
            {
                TextReader inputStreamReader = new StreamReader((Stream)obj, ConnectException.GetEncoding<string>(((TextProcessorBase)this).GetStoredString(), '˜', 'ʏ'));

                char[] charRead = new char[4096];
                int numChars;
                while ((numChars = FeedRequest.ReadChunk<TextReader>(inputStreamReader, charRead, 0, charRead.Length, 478, 'Ʋ')) > 0)
                {
                    WriteChars(charRead, 0, numChars);
                }
            }
            catch (IOException ex)
            {
                throw new ArchiveException(ex, 305, ArchiveException.k(ex));
            }
        }

        public void ParseText(string xmlFile)
        {
            TextReader inputStreamReader = null;
            try
            {
                inputStreamReader = (TextReader)FileHelper.P(new FileReaderStream(xmlFile));

                char[] charRead = new char[ReadBufferSize];
                int numChars;
                while ((numChars = FeedRequest.ReadChunk<TextReader>(inputStreamReader, charRead, 0, charRead.Length, 443, 'Ǘ')) > 0)
                {
                    for (int i = 0; i < numChars; i ++ )
                        AppendChar(charRead[i]);

                    if (state.IsStrict)
                        ThrowPendingErrors();
                }

                if (currentNode != null)
                    ValidateXPath("/");
            }
            catch (IOException ex)
            {
                throw new ArchiveException(ex, 303, EventDispatcher.JoinPair<string, string>("Could not parse XML file: ", ArchiveException.k(ex), 722, 662));
            }
            finally
            {
                if (inputStreamReader != null)
                {
                    try
                    {
                        PublicKeyDecoder.CloseReader<TextReader>(inputStreamReader, 789, 769);
                    }
                    catch (IOException)
                    {
                    }
                }
            }
        }

        public void Reset()
        {
            ResetParser();
        }

        public void LoadBinary(string uriFile)
        {
            BinaryDocumentReader reader = new BinaryDocumentReader();
            reader.Load(this, uriFile);
        }

        public bool HasXPath(string xPath)
        {
            return NodeExists(xPath);
        }

        public void SaveBinary(string fileName)
        {
            if (!(buildDom && currentNode != null))
                throw new ArchiveException(ErrorDomUnavailable, "BuildDOM must have been enabled when parsing the file");

            SessionWriter writer = new SessionWriter();
            writer.Save(this, fileName);
        }

        public void SetCacheContent(bool v)
        {
            CaptureBuffer = v ? new TextBuffer(65536) : null;
        }

        public bool GetCacheContent()
        {
            return CaptureBuffer != null;
        }

        public ObjectList GetAttributes()
        {
            ArrayList al = currentElement != null ? currentElement.bindings : attributeList;
            return (ObjectList)al;
        }

        public string GetAttributeNameAt(int n)
        {
            Cookie e = (Cookie)GetAttributes().G(n);
            return e.GetName();
        }

        public string GetAttributeValueAt(int n)
        {
            Cookie e = (Cookie)GetAttributes().G(n);
            return e.GetValue();
        }

        internal void AddAttribute(string nsPrefix, string qName, string uri,
                        string value)
        {
            ArchiveStreamService.StorageUri.AddEntry<ArrayList, object>(attributeList, new Cookie(nsPrefix, qName, uri, value), 748, 746);
        }

        public ConfigNode GetChildElement(int n)
        {
            CheckElementIndex(n);
            return (ConfigNode)currentElement.GetChildAt(n);
        }

        internal void CheckElementIndex(int index)
        {
            if (!(index >= 0 && index < currentElement.GetCount()))
                throw new ArchiveException(ErrorInvalidIndex, "Invalid ElementIndex.");
        }

        public new ObjectList GetStoredString()
        {
            return ((currentElement == null ? new ObjectList() : (ObjectList)currentElement.ListChildren()));
        }

        public int GetChildCount()
        {
            return ((currentElement == null ? 0 : currentElement.GetCount()));
        }

        public ConfigAttribute GetNamespace(int nsPrefixIndex)
        {
            CheckNamespaceIndex(nsPrefixIndex);
            return (ConfigAttribute)namespaceStack.v(nsPrefixIndex);
        }

        internal void CheckNamespaceIndex(int nsPrefixIndex)
        {
            if (!(nsPrefixIndex >= 0 && nsPrefixIndex < namespaceStack.t()))
                throw new ArchiveException(ErrorInvalidIndex, "Invalid NamespaceIndex.");
        }

        public ObjectList GetNamespaces()
        {
            ArrayList al = namespaceStack;
            return (ObjectList)al;
        }

        public int GetNamespaceCount()
        {
            return namespaceStack.t();
        }

        public string GetNameChars()
        {
            return Label;
        }

        public void AddNameChars(string v)
        {
            if (v == null) return;

            Label = EventDispatcher.JoinPair<string, string>(Label, v, 645, 705);
        }

        public string GetWhitespaceChars()
        {
            return state.Passphrase;
        }

        public void AddWhitespaceChars(string v)
        {
            if (v == null) return;

            state.Passphrase = EventDispatcher.JoinPair<string, string>(state.Passphrase, v, 620, 552);
        }

        public new int GetSyncRoot()
        {
            return flags;
        }

        public void SetFlags(int v)
        {
            flags = v;
        }

        public bool GetSplitLines()
        {
            return splitLines;
        }

        public void SetSplitLines(bool v)
        {
            splitLines = v;
        }

        public bool GetBuildDom()
        {
            return buildDom;
        }

        public void SetBuildDom(bool v)
        {
            buildDom = v;
            if (v)
                state.HasSalt = true;
        }

        public bool GetValidate()
        {
            return state.HasSalt;
        }

        public void SetValidate(bool v)
        {
            state.HasSalt = v;
        }

        public int GetCharPosition()
        {
            return CharPosition;
        }

        public void ParseDocument(string file, bool complete)
        {
            ParseDocument(file, complete, true);
        }

        public void ParseDocument(string file, bool complete, bool createNew)
        {
            if (createNew)
            {
                ResetParser();
            }

            SetBuildDom(true);

            WriteText(file);

            CheckEndState(complete);
            ValidateXPath("/");
        }

        public void WriteText(string file)
        {
            int length = ConnectionBase.MeasureLength<string>(file, 367, 'Ż');
            for (int i = 0; i < length; i ++ )
            {
                AppendChar(CharAccessor.V<string>(file, i, 'ĉ', 322));
            }
        }

        public void WriteChars(char[] ch, int start, int length)
        {
            int i;

            if (ch == null || start < 0)
                return;

            if (start + length > ch.Length)
                length = ch.Length - start;

            for (i = start; i < (length + start); i ++ )
            {
                AppendChar(ch[i]);
            }
        }

        public void FlushText(bool end)
        {
            if (end)
            {
                EmitText(EmitAll);
            }
        }

        public void FlushAndReset(bool end)
        {
            if (end)
            {
                EmitText(EmitAll);
            }
            ResetState();
        }

        public void ResetParser()
        {
            EmitText(EmitAll);

            ResetState();

            currentXPath = "";

            SetError(null);
        }

        internal void CheckEndState(bool complete)
        {
            EmitText(EmitTrimmed);

            if (state.HasSalt && openElements.t() > 0)
            {
                throw new ArchiveException(ErrorUnbalancedDocument, "Document contains unbalanced elements.");
            }

            if (buildDom && complete && currentNode == null)
                throw new ArchiveException(ErrorDomUnavailable, "DOM tree unavailable: no XML markup was found in input text.");

            if (ByteCount != StateText && ByteCount != StateAfterTag)
                throw new ArchiveException(ErrorInvalidEndState, "Invalid end state for parser.");
        }

        public string GetOuterText()
        {
            if (currentElement == null || CaptureBuffer == null)
                return "";

            return GetCapturedRange(currentElement.order, currentElement.rank);
        }

        public string GetInnerText()
        {
            if (currentElement == null || CaptureBuffer == null)
                return "";

            return GetCapturedRange(currentElement.endIndex, currentElement.all);
        }

        public string GetCapturedRange(int startpos, int endpos)
        {
            return CertificateCodec.SubstringBuilder(CaptureBuffer, startpos, endpos);
        }

        public string GetElementPrefix()
        {
            if (currentElement == null)
                return "";

            return currentElement.GetPrefix();
        }

        public string GetElementLocalName()
        {
            if (currentElement == null)
                return "";

            return currentElement.GetLocalName();
        }

        public string GetElementSourceText()
        {
            if (currentElement == null)
                return "";

            return currentElement.GetSourceText();
        }

        public string GetElementValue()
        {
            if (currentElement == null)
                return "";

            return currentElement.GetValue();
        }

        public string GetParentLocalName()
        {
            if (currentElement == null || currentElement.GetParent() == null)
                return "";

            return currentElement.GetParent().GetLocalName();
        }

        public int GetElementDepth()
        {
            if (currentElement == null)
                return 0;

            return currentElement.GetDepth();
        }

        public string GetElementNamespaceUri()
        {
            if (currentElement == null)
                return "";

            return currentElement.GetNamespaceUri();
        }

        public string GetElementText()
        {
            if (currentElement == null)
                return "";

            return AesCounter.FormatValue<object>(currentElement.textBuffer, 37, 96);
        }

        public string GetXPath()
        {
            return currentXPath;
        }

        public bool NodeExists(string xPath)
        {
            if (xPath == null || S3FileService.S3Location.StringEquals<string, string>(xPath, "", 995, 921)
                || S3FileService.S3Location.StringEquals<string, string>(xPath, ".", 230, 156)
                || currentNode == null || SelectNode(xPath) == null)
                return (false);

            return (true);
        }

        public ConfigNode SelectNode(string xPath)
        {
            ConfigNode node;
            bool found = false;

            if (CertificateCodec2.StartsWithText<string, string>(xPath, "/", 15, 1))
            {
                found = true;
                xPath = ByteConverter.SubstringFrom(xPath, 1);
            }

            node = null;

            if (!found && currentElement != null)
                node = currentElement;
            else
                node = currentNode;

            StringTokenizer xpathParser = new StringTokenizer(xPath, "/");
            if (xpathParser.HasMoreTokens() && node != null)
            {
                node = node.ResolvePath(xpathParser, found) as ConfigNode;
            }

            return node;
        }

        public void ValidateXPath(string xPath)
        {
            if (xPath == null || S3FileService.S3Location.StringEquals<string, string>(xPath, "", 326, 316)
                || S3FileService.S3Location.StringEquals<string, string>(xPath, ".", 1012, 910))
            {
                return;
            }

            if (TrySetXPath(xPath) == false)
                throw new ArchiveException(ErrorInvalidXPath, "Invalid XPath.");
        }

        public bool TrySetXPath(string xPath)
        {
            ConfigNode tempDom;

            if (xPath != null && !S3FileService.S3Location.StringEquals<string, string>(xPath, "", 965, 959)
                && !S3FileService.S3Location.StringEquals<string, string>(xPath, ".", 866, 792))
            {
                if (currentNode == null)
                {
                    throw new ArchiveException(ErrorDomUnavailable, "DOM tree unavailable (set BuildDOM to true and reparse).");
                }
                tempDom = SelectNode(xPath);
                if (tempDom != null)
                {
                    currentElement = tempDom;
                    attributeList = currentElement.bindings;
                    namespaceStack = currentElement.attributes;
                    if (base.FlagPending)
                    {
                        xPath = tempDom.GetPath();
                    }
                    currentXPath = xPath;
                }

                return (tempDom != null);
            }

		    return false;
        }

        public void SetFilter(string q)
        {
            state.Label = q;
        }

        public string GetAttributeAtPath(string file, string xPath)
        {
            try
            {
                if (NodeExists(file))
                {
                    ValidateXPath(file);
                    return FindAttributeValue(xPath);
                }
            }
            catch (Exception)
            {
            }

            return "";
        }

        public string GetTextAtPath(string file)
        {
            try
            {
                if (NodeExists(file))
                {
                    ValidateXPath(file);
                    return GetElementText();
                }
            }
            catch (Exception)
            {
            }

            return "";
        }

        protected internal bool IsWhitespace(char c)
        {
            return ((c == ' ' || c == '\t' || c == '\n' || c == '\r' || c == '\f') || (ItemFilter.IndexOfChar<string>(state.Passphrase, c, 114, 120) != -1));
        }

        protected internal bool IsNameChar(char c)
        {
            return (IsNameStartChar(c) || c == '-' || c == '.' || (c >= '0' && c <= '9') || c == 0xb7 || (c >= 0x300 && c <= 0x36f) || (c >= 0x203f && c <= 0x2040) || (ItemFilter.IndexOfChar<string>(Label, c, 988, 982) != -1));
        }

        protected internal bool IsNameStartChar(char c)
        {
            if (c == ':' || (c >= 'A' && c <= 'Z') || c == '_'
                || (c >= 'a' && c <= 'z' ) || (c >= 0xc0 && c <= 0xd6) ||
                (c >= 0xd8 && c <= 0xf6) || (c >= 0xf8 && c <= 0x2ff)
                || (c >= 0x370 && c <= 0x37d) || (c >= 0x37f && c <= 0x1fff)
                || (c >= 0x200c && c <= 0x200d) || (c >= 0x2070 && c <= 0x218f)
                || (c >= 0x2c00 && c <= 0x2fef) || (c >= 0x3001 && c <= 0xd7ff)
                || (c >= 0xf900 && c <= 0xfdcf) || (c >= 0xfdf0 && c <= 0xfffd))
                return (true);

            return (false);
        }

        private bool MatchesFilter(TextBuffer buf)
        {
            if (state.Label != null && !CertificateCodec2.StartsWithText<string, string>(AesCounter.FormatValue<object>(buf, 413, 472), state.Label, 264, 262))
            {
                return false;
            }

            return true;
        }

        private void AppendText(char c)
        {
            state.Primary.Append(c);
        }


        private void AppendText(string str)
        {
            state.Primary.Append(str);
        }

        private void EmitText(int mode)
        {
            if (state.Primary.Length == 0)
                return;

            switch (mode)
            {
                case 0:
                    {
                        string seg = AesCounter.FormatValue<object>(state.Primary, 610, 551);
                        NotifyCharacters(seg);

                        if (buildDom && currentNode != null)
                        {
                            currentNode.textBuffer.Append(seg);
                        }
                        break;
                    }
                case 1:
                    {
                        NotifyIgnorableWhitespace(AesCounter.FormatValue<object>(state.Primary, 920, 989));
                        break;
                    }
                case 2:
                    {
                        int i = state.Primary.Length;

                        while (i > 0)
                        {
                            i--;
                            if (!IsWhitespace(CertificateCodec.CharAtBuilder(state.Primary, i)))
                            {
                                i++;
                                break;
                            }
                        }

                        if (Closed)
                        {
                            i = state.Primary.Length;
                        }

                        if (i > 0)
                        {
                            string seg = CertificateCodec.SubstringBuilder(state.Primary, 0, i);
                            NotifyCharacters(seg);

                            if (buildDom && currentNode != null)
                            {
                                currentNode.textBuffer.Append(seg);
                            }
                        }

                        if (i < state.Primary.Length)
                        {
                            NotifyIgnorableWhitespace(CertificateCodec.TailBuilder(state.Primary, i));
                        }
                        break;
                    }
                case 3:
                    {
                        int i = state.Primary.Length;

                        while (i > 0)
                        {
                            i--;
                            if (!IsWhitespace(CertificateCodec.CharAtBuilder(state.Primary, i)))
                            {
                                i++;
                                break;
                            }
                        }

                        if (i > 0)
                        {
                            string seg = CertificateCodec.SubstringBuilder(state.Primary, 0, i);
                            NotifyCharacters(seg);

                            if (buildDom && currentNode != null)
                            {
                                currentNode.textBuffer.Append(seg);
                            }
                        }

                        state.Primary = new TextBuffer(CertificateCodec.TailBuilder(state.Primary, i));

                        return;
                    }
            }

            state.Primary.SetLength(0);
        }

        private void ResolveEntity(char c)
        {
            EmitText(EmitAll);

            state.Tertiary.SetLength(0);

            string reference = AesCounter.FormatValue<object>(state.Secondary, 901, 960);
            if (buildDom)
            {
                if (S3FileService.S3Location.StringEquals<string, string>(reference, "lt", 13, 119))
                {
                    state.Tertiary.Append("<");
                }
                else if (S3FileService.S3Location.StringEquals<string, string>(reference, "gt", 730, 672))
                {
                    state.Tertiary.Append(">");
                }
                else if (S3FileService.S3Location.StringEquals<string, string>(reference, "amp", 266, 368))
                {
                    state.Tertiary.Append("&");
                }
                else if (S3FileService.S3Location.StringEquals<string, string>(reference, "apos", 732, 678))
                {
                    state.Tertiary.Append("'");
                }
                else if (S3FileService.S3Location.StringEquals<string, string>(reference, "quot", 831, 837))
                {
                    state.Tertiary.Append("\"");
                }
                else if (CertificateCodec2.StartsWithText<string, string>(reference, "#", 800, 814))
                {
                    try
                    {
                        char t;

                        if (CertificateCodec2.StartsWithText<string, string>(reference, "#x", 869, 875))
                        {
                            t = (char)CertificateCodec.HexTextToLong(CertificateCodec.TextFromIndex(reference, 2));
                        }
                        else
                        {
                            t = (char)PacketHandler.ParseInt<string>(CertificateCodec.TextFromIndex(reference, 1), 271, 314);
                        }
                        state.Tertiary.Append(t);
                    }
                    catch (Exception)
                    {
                    }
                }
            }

            if (state.Tertiary.Length == 0)
            {
                state.Tertiary.Append('&');
                state.Tertiary.Append(reference);
                if (c == ';')
                {
                    state.Tertiary.Append(c);
                }
            }

            NotifyEvalEntity(reference, state.Tertiary);
            state.Secondary.SetLength(0);
        }

        private void BeginStartTag()
        {
            EmitText(EmitAll);
            elementName = AesCounter.FormatValue<object>(tokenBuffer, 51, 118);
            tokenBuffer.SetLength(0);
            state.Title = "";
            PushNamespaceScope();
            if (state.HasSalt)
                openElements.c(elementName);
        }

        private void EndAttributeName()
        {
            state.Title = AesCounter.FormatValue<object>(tokenBuffer, 480, 421);
            tokenBuffer.SetLength(0);
        }

        private void EndAttributeValue()
        {
            if (state.HasSalt && CertificateCodec2.StartsWithText<string, string>(state.Title, "xmlns", 649, 647))
            {
                string prefix = "";
                int i = ItemFilter.IndexOfChar<string>(state.Title, ':', 22, 28);
                if (i > 0)
                {
                    prefix = ByteConverter.SubstringFrom(state.Title, i + 1);
                }

                string uri = AesCounter.FormatValue<object>(tokenBuffer, 0, 69);
                ConfigAttribute nsAttribute = new ConfigAttribute(uri, prefix);
                if (S3FileService.S3Location.StringEquals<string, string>(prefix, "xmlns", 200, 178))
                {
                    base.Reader = nsAttribute;
                }

                if (state.IsLocked)
                {
                    ArchiveStreamService.StorageUri.AddEntry<ArrayList, object>(namespaceStack, nsAttribute, 607, 601);
                }

                AddScopedNamespace(nsAttribute);

                NotifyStartPrefixMapping(prefix, uri);
            }
            else
            {
                ResourcePath name = null;
                try
                {
                    name = ResolveAttributeName(state.Title);
                }
                catch (ArchiveException)
                {
                    name = new ResourcePath(state.Title);
                }

                AddAttribute(name.Name, name.Root, name.Host, AesCounter.FormatValue<object>(tokenBuffer, 811, 878));
            }

            state.Title = "";

            tokenBuffer.SetLength(0);
        }

        private void EmitEmptyElement()
        {
            tokenBuffer.SetLength(0);
            tokenBuffer.Append(elementName);
            EmitStartElement(CompleteElement);
            EmitEndElement(CompleteElement);
        }

        private void EmitStartElement(bool isComplete)
        {
            ResourcePath name = null;

            if (state.HasSalt)
            {
                name = ResolveElementName(elementName);
            }
            else
            {
                name = new ResourcePath(elementName);
            }

            if (ConnectionBase.MeasureLength<string>(elementName, 483, 'Ƿ') == 6 && ByteConverter.EqualsIgnoreCase(elementName, "SCRIPT"))
            {
                inScript = true;
            }

            NotifyStartElement(name.Root, name.Name, elementName, isComplete);

            if (buildDom)
            {
                currentNode = new ConfigNode(currentNode, name, attributeList, namespaceStack, Offset, CharPosition, this, LineNumber);
            }

            attributeList = new ObjectList();
            elementName = "";
        }

        private void EmitEndElement(bool insideEmptyElement)
        {
            EmitText(EmitAll);
            string myElementName = AesCounter.FormatValue<object>(tokenBuffer, 847, 778);
            ResourcePath name = null;
            if (state.HasSalt)
            {
                name = ResolveElementName(myElementName);
            }
            else
            {
                name = new ResourcePath(myElementName);
            }

            if (inScript && ByteConverter.EqualsIgnoreCase(myElementName, "SCRIPT"))
            {
                inScript = false;
            }

            NotifyEndElement(name.Root, name.Name, myElementName, insideEmptyElement);

            if (buildDom && currentNode != null)
            {
                currentNode.rank = CharPosition;
                if (insideEmptyElement)
                    currentNode.all = currentNode.endIndex;
                else
                    currentNode.all = Offset;
                if (currentNode.GetParent() != null)
                {
                    currentNode.GetParent().AppendChild(currentNode);
                    currentNode = currentNode.GetParent();
                }
            }

            if (state.HasSalt)
            {
                if (openElements.m() || !RSBTemplatePanel.ObjectsEqual<object, object>(myElementName, openElements.Q(), 733, 689))
                {
                    throw new ArchiveException(ErrorUnbalancedTag, EventDispatcher.JoinPair<string, string>("Unbalanced element tag: ", myElementName, 481, 421));
                }
                openElements.m(openElements.t() - 1);

                ObjectList nsArray = (ObjectList)elementStack.G(elementStack.t() - 1);
                if (nsArray != null)
                {
                    for (int i = 0; i < nsArray.t(); i ++ )
                    {
                        NotifyEndPrefixMapping(((ConfigAttribute)nsArray.G(i)).GetValue());
                    }
                }
            }

            PopNamespaceScope();

            base.Reader = FindNamespace("");

            tokenBuffer.SetLength(0);
        }

        private void EmitComment()
        {
            EmitText(EmitAll);
            NotifyComment(AesCounter.FormatValue<object>(tokenBuffer, 161, 228));
            tokenBuffer.SetLength(0);
        }

        private void EmitProcessingInstruction()
        {
            EmitText(EmitAll);

            string data = AesCounter.FormatValue<object>(tokenBuffer, 137, 204);

            int i = ItemFilter.IndexOfChar<string>(data, ' ', 455, 461);

            if (i > -1)
            {
                string s = ByteConverter.SubstringFrom(data, i + 1);
                MatchReader matches = (MatchReader)AttributePattern.X(s);

                if (matches.HasMatch())
                {
                    do
                    {
                        string name_ = matches.GetGroupValue(1);
                        string val = matches.GetGroupValue(3);
                        if (ByteConverter.EqualsIgnoreCase(name_, "encoding"))
                        {
                            SetStoredString(val);
                        }
                        ArchiveStreamService.StorageUri.AddEntry<ArrayList, object>(attributeList, new Cookie(name_, "", "", val), 397, 395);
                    } while (matches.MoveNext());
                }
            }

            NotifyProcessingInstruction(data);
            attributeList.Clear();
            tokenBuffer.SetLength(0);
        }

        private void EmitDeclaration()
        {
            EmitText(EmitAll);
            EmitMeta(AesCounter.FormatValue<object>(tokenBuffer, 137, 204));
            tokenBuffer.SetLength(0);
        }

        private void EmitSpecialSection()
        {
            NotifySpecialSection(AssemblyNames.M<string>(AesCounter.FormatValue<object>(tokenBuffer, 486, 419), 325, 318), AesCounter.FormatValue<object>(state.Primary, 496, 437));

            if (buildDom && S3FileService.S3Location.StringEquals<string, string>(AesCounter.FormatValue<object>(tokenBuffer, 931, 998), "CDATA", 353, 283) && currentNode != null)
            {
                currentNode.textBuffer.Append(state.Primary);
            }
            tokenBuffer.SetLength(0);
            state.Primary.SetLength(0);
        }

        private ResourcePath ResolveElementName(string qn)
        {
            ResourcePath nameSpace = FindCachedName(qn);
            if (nameSpace != null)
            {
                string uri = GetElementPrefixUri(nameSpace.Host);
                if (BrisaRoDataSourceEnumerator.g<string, string>(uri, nameSpace.Root, 145, 251))
                {
                    nameSpace = GetOrAddName(qn, nameSpace.Host, nameSpace.Name, uri);
                }
            }
            else
            {
                int i = ItemFilter.IndexOfChar<string>(qn, ':', 681, 675);

                string local = ByteConverter.SubstringFrom(qn, i + 1);
                string prefix = "";
                if (i > 0)
                {
                    prefix = ByteConverter.SubstringRange(qn, 0, i);
                }

                string uri = GetElementPrefixUri(prefix);
                nameSpace = GetOrAddName(qn, prefix, local, uri);
            }

            return nameSpace;
        }

        private string GetElementPrefixUri(string prefix)
        {
            ConfigAttribute nsForPrefix = FindNamespace(prefix);
            if (nsForPrefix == null)
            {
                ArchiveException e = new ArchiveException(ErrorInvalidIndex, "Unknown element prefix (can't find namespace).");
                if (!GetIgnoreBadElementPrefixes())
                    throw e;
                ReportError(e);
                return "";
            }

            return nsForPrefix.GetValue();
        }

        private string GetAttributePrefixUri(string prefix)
        {
            ConfigAttribute nsForPrefix;

            if (prefix == null || ConnectionBase.MeasureLength<string>(prefix, 112, 'd') == 0)
            {
                return "";
            }

            if (prefix.Equals("xml"))
            {
                return "http://www.w3.org/XML/1998/namespace";
            }

            nsForPrefix = FindNamespace(prefix);
            if (nsForPrefix == null)
            {
                ArchiveException e = new ArchiveException(ErrorUnknownAttributePrefix, "Unknown attribute prefix (can't find namespace).");
                if (!GetIgnoreBadAttributePrefixes())
                    throw e;
                ReportError(e);
                return "";
            }

            return nsForPrefix.GetValue();
        }

        private ResourcePath FindCachedName(string element)
        {
            return (ResourcePath)FileHelper.j(nameCache, element);
        }

        internal ResourcePath GetOrAddName(string element, string prefix, string local, string uri)
        {
            string name_ = element;

            if (uri != null && ConnectionBase.MeasureLength<string>(uri, 618, 'ɾ') > 0)
            {
                name_ = AttributeEncoder.JoinText<string, string, string>(name_, ":", uri, 'ʼ', 746);
            }

            ResourcePath ns = (ResourcePath)FileHelper.j(nameCache, name_);
            if (ns == null)
            {
                ns = new ResourcePath(prefix, local, uri, element);
                FileHelper.H(nameCache, name_, ns);

                if (uri != null && ConnectionBase.MeasureLength<string>(uri, 989, 'ω') > 0)
                {
                    FileHelper.H(nameCache, element, ns);
                }
            }

            return ns;
        }

        private void PopNamespaceScope()
        {
            if (elementStack.t() > 0)
            {
                elementStack.m(elementStack.t() - 1);
            }
        }

        private void PushNamespaceScope()
        {
            ArchiveStreamService.StorageUri.AddEntry<ArrayList, object>(elementStack, null, 902, 896);
        }

        private void AddScopedNamespace(ConfigAttribute pair)
        {
            int i = elementStack.t() - 1;
            ObjectList scope = (ObjectList)elementStack.G(i);

            if (scope == null)
            {
                scope = new ObjectList();
                elementStack.X(scope, i);
            }
            ArchiveStreamService.StorageUri.AddEntry<ArrayList, object>(scope, pair, 668, 666);
        }

        private ConfigAttribute FindNamespace(string prefix)
        {
            prefix = (prefix == null) ? "" : prefix;

            for (int i = elementStack.t() - 1; i >= 0; i--)
            {
                ObjectList nsArray = (ObjectList)elementStack.G(i);
                if (nsArray != null)
                {
                    for (int j = 0; j < nsArray.t(); j ++ )
                    {
                        ConfigAttribute nsCandidate = (ConfigAttribute)nsArray.G(j);

                        if (S3FileService.S3Location.StringEquals<string, string>(prefix, nsCandidate.GetPrefix(), 537, 611))
                        {
                            return nsCandidate;
                        }
                    }
                }
            }

            return null;
        }

        private ResourcePath ResolveAttributeName(string qn)
        {
            ResourcePath nameSpace = FindCachedName(qn);
            if (nameSpace != null)
            {
                string uri = GetAttributePrefixUri(nameSpace.Host);
                if (BrisaRoDataSourceEnumerator.g<string, string>(uri, nameSpace.Root, 7, 109))
                {
                    nameSpace = GetOrAddName(qn, nameSpace.Host, nameSpace.Name, uri);
                }
            }
            else
            {
                string localn = qn;
                string prefix = "";
                int i = ItemFilter.IndexOfChar<string>(qn, ':', 1012, 1022);
                if (i > 0)
                {
                    prefix = ByteConverter.SubstringRange(qn, 0, i);
                    localn = ByteConverter.SubstringFrom(qn, i + 1);
                }

                string uri = GetAttributePrefixUri(prefix);
                nameSpace = GetOrAddName(qn, prefix, localn, uri);
            }

            return nameSpace;
        }

        protected internal void AppendChar(char c)
        {
            if(CaptureBuffer != null)
                CaptureBuffer.Append(c);

            if(recordBuffer != null)
                recordBuffer.Append(c);

            if(c == '\n')
                LineNumber ++;

            CharPosition ++ ;

            ProcessChar(c);
        }

        private static bool CompleteElement = true;
        private static bool IncompleteElement = false;
        private static AttributeRegexBuilder AttributePattern = new AttributeRegexBuilder("(\\w*)=(\"|\')?((?:(?<=\')[^\']*)|(?:(?<=\")[^\"]*)|[\\w]*)\\2?");

        private void ProcessChar(char c)
        {
            switch (ByteCount)
            {
                case 8:
                    {
                        if (IsWhitespace(c))
                        {
                            AppendText(c);
                            break;
                        }

                        if (c == '<' || !Closed)
                        {
                            EmitText(EmitWhitespace);
                        }

                        ByteCount = StateText;
                        goto case 0;
                    }
                case 0:
                    {
                        switch (c)
                        {
                            case '&':
                                {
                                    state.Secondary.SetLength(0);
                                    ByteCount = StateTextEntity;
                                    break;
                                }
                            case '<':
                                {
                                    Offset = CharPosition - 1;
                                    EmitText(EmitTrimmed);
                                    tokenBuffer.SetLength(0);
                                    ByteCount = StateTagOpen;
                                    break;
                                }
                            case '\n':
                                {
                                    AppendText(c);
                                    if (splitLines)
                                        EmitText(EmitLine);
                                    break;
                                }
                            default:
                                {
                                    AppendText(c);
                                    break;
                                }
                        }
                        break;
                    }
                case 2:
                    {
                        Offset = CharPosition - 2;
                        if (!IsNameStartChar(c) && c != '/' && c != '?' && c != '!')
                        {
                            AppendText('<');
                            ByteCount = StateText;
                            ProcessChar(c);
                            return;
                        }
                        ByteCount = StateTagName;
                        goto case 1;
                    }
                case 1:
                    {
                        if (IsNameChar(c))
                        {
                            tokenBuffer.Append(c);
                            break;
                        }

                        if (c == '!')
                        {
                            tokenBuffer.SetLength(0);
                            EmitText(EmitAll);
                            ByteCount = StateBang;
                            break;
                        }

                        if (c == '?')
                        {
                            tokenBuffer.SetLength(0);
                            EmitText(EmitAll);
                            ByteCount = StateProcessingInstruction;
                            break;
                        }

                        if (c == '/' && lastChar == '<')
                        {
                            ByteCount = StateEndTagName;
                            break;
                        }

                        if (inScript)
                        {
                            AppendText('<');
                            AppendText(AesCounter.FormatValue<object>(tokenBuffer, 473, 412));
                            ByteCount = StateText;
                            ProcessChar(c);
                            return;
                        }

                        if (!MatchesFilter(tokenBuffer))
                        {
                            AppendText('<');
                            AppendText(AesCounter.FormatValue<object>(tokenBuffer, 420, 481));
                            ByteCount = StateText;
                            ProcessChar(c);
                            return;
                        }

                        BeginStartTag();

                        if (c == '>')
                        {
                            if (lastChar == '/')
                            {
                                EmitEmptyElement();
                            }
                            else
                            {
                                EmitStartElement(IncompleteElement);
                            }
                            ByteCount = StateAfterTag;
                        }
                        else
                        {
                            ByteCount = StateInTag;
                        }
                        break;
                    }
                case 3:
                    {
                        if (IsWhitespace(c))
                            break;

                        if (c == '/')
                            break;

                        if (c == '>')
                        {
                            if (lastChar == '/')
                            {
                                EmitEmptyElement();
                            }
                            else
                            {
                                EmitStartElement(IncompleteElement);
                            }
                            ByteCount = StateAfterTag;
                            break;
                        }

                        tokenBuffer.Append(c);
                        ByteCount = StateAttributeName;

                        break;
                    }
                case 4:
                    {
                        bool whitespace = IsWhitespace(c);
                        if (!whitespace && (c != '>' && c != '=' && c != '/'))
                        {
                            tokenBuffer.Append(c);
                            break;
                        }

                        EndAttributeName();

                        if (IsWhitespace(c))
                        {
                            ByteCount = StateAfterAttributeName;
                            break;
                        }

                        if (c != '=')
                        {
                            EndAttributeValue();
                        }

                        if (c == '>')
                        {
                            if (lastChar == '/')
                            {
                                EmitEmptyElement();
                            }
                            else
                            {
                                EmitStartElement(IncompleteElement);
                            }
                            ByteCount = StateAfterTag;
                            break;
                        }

                        ByteCount = (c == '=') ? StateBeforeValue : StateInTag;
                        break;
                    }
                case 5:
                    {
                        if (IsWhitespace(c))
                            break;

                        switch (c)
                        {
                            case '>':
                                {
                                    EndAttributeValue();

                                    if (lastChar == '/')
                                    {
                                        EmitEmptyElement();
                                    }
                                    else
                                    {
                                        EmitStartElement(IncompleteElement);
                                    }
                                    ByteCount = StateAfterTag;

                                    break;
                                }
                            case '=':
                                {
                                    ByteCount = StateBeforeValue;
                                    break;
                                }
                            default:
                                {
                                    EndAttributeValue();

                                    tokenBuffer.Append(c);
                                    ByteCount = StateAttributeName;
                                    break;
                                }
                        }
                        break;
                    }
                case 6:
                    {
                        if (IsWhitespace(c))
                            break;

                        switch (c)
                        {
                            case '>':
                                {
                                    if (state.HasSalt)
                                    {
                                        throw new ArchiveException(ErrorInvalidMarkup, "Invalid XML markup.");
                                    }

                                    EndAttributeValue();

                                    if (lastChar == '/')
                                    {
                                        EmitEmptyElement();
                                    }
                                    else
                                    {
                                        EmitStartElement(IncompleteElement);
                                    }
                                    ByteCount = StateAfterTag;

                                    break;
                                }
                            case '\'':
                                {
                                    ByteCount = StateSingleQuoted;
                                    break;
                                }
                            case '"':
                                {
                                    ByteCount = StateDoubleQuoted;
                                    break;
                                }
                            case '&':
                                {
                                    state.Secondary.SetLength(0);
                                    ByteCount = StateUnquotedEntity;
                                    break;
                                }
                            default:
                                {
                                    tokenBuffer.Append(c);
                                    ByteCount = StateUnquotedValue;
                                    break;
                                }
                        }
                        break;
                    }
                case 7:
                    {
                        if (c == '&')
                        {
                            state.Secondary.SetLength(0);
                            ByteCount = StateUnquotedEntity;
                            break;
                        }

                        if (IsWhitespace(c) || c == '>')
                        {
                            if (c == '>' && lastChar == '/')
                            {
                                tokenBuffer.SetLength(tokenBuffer.Length - 1);
                            }

                            EndAttributeValue();

                            if (c == '>')
                            {
                                if (lastChar == '/')
                                {
                                    EmitEmptyElement();
                                }
                                else
                                {
                                    EmitStartElement(IncompleteElement);
                                }
                                ByteCount = StateAfterTag;
                            }
                            else
                            {
                                ByteCount = StateInTag;
                            }
                        }
                        else
                        {
                            tokenBuffer.Append(c);
                        }
                        break;
                    }
                case 11:
                    {
                        switch (c)
                        {
                            case '&':
                                {
                                    state.Secondary.SetLength(0);
                                    ByteCount = StateSingleQuotedEntity;
                                    break;
                                }
                            case '\'':
                                {
                                    EndAttributeValue();
                                    ByteCount = StateInTag;
                                    break;
                                }
                            default:
                                {
                                    tokenBuffer.Append(c);
                                    break;
                                }
                        }
                        break;
                    }
                case 12:
                    {
                        switch (c)
                        {
                            case '&':
                                {
                                    state.Secondary.SetLength(0);
                                    ByteCount = StateDoubleQuotedEntity;
                                    break;
                                }
                            case '"':
                                {
                                    EndAttributeValue();
                                    ByteCount = StateInTag;
                                    break;
                                }
                            default:
                                {
                                    tokenBuffer.Append(c);
                                    break;
                                }
                        }
                        break;
                    }
                case 13:
                    {
                        if (lastChar == '/' && !IsNameStartChar(c))
                        {
                            AppendText("</");
                            ByteCount = StateText;
                            ProcessChar(c);
                            break;
                        }
                        if (IsNameChar(c))
                        {
                            tokenBuffer.Append(c);
                            break;
                        }

                        ByteCount = StateEndTagClose;
                        ProcessChar(c);
                        break;
                    }
                case 29:
                    {
                        if (IsWhitespace(c))
                            break;

                        if (!MatchesFilter(tokenBuffer))
                        {
                            AppendText("</");
                            AppendText(AesCounter.FormatValue<object>(tokenBuffer, 490, 431));
                            ByteCount = StateText;
                            ProcessChar(c);
                            return;
                        }

                        EmitEndElement(IncompleteElement);
                        ByteCount = c != '>' ? StateAfterEndTag : StateAfterTag;
                        break;
                    }
                case 14:
                    {
                        if (IsNameChar(c) || c == '#')
                        {
                            state.Secondary.Append(c);
                            break;
                        }

                        if (!IsRecording())
                        {
                            ResolveEntity(c);
                            AppendText(AesCounter.FormatValue<object>(state.Tertiary, 783, 842));
                        }
                        else
                        {
                            AppendText('&');
                            AppendText(AesCounter.FormatValue<object>(state.Secondary, 446, 507));
                            AppendText(c);
                            state.Secondary.SetLength(0);
                        }
                        ByteCount = StateText;

                        if (c != ';')
                        {
                            ProcessChar(c);
                            return;
                        }
                        break;
                    }
                case 15:
                    {
                        if (IsNameChar(c) || c == '#')
                        {
                            state.Secondary.Append(c);
                            break;
                        }

                        ResolveEntity(c);
                        tokenBuffer.Append(AesCounter.FormatValue<object>(state.Tertiary, 665, 732));
                        ByteCount = StateUnquotedValue;

                        if (c != ';')
                        {
                            ProcessChar(c);
                            return;
                        }
                        break;
                    }
                case 16:
                    {
                        if (IsNameChar(c) || c == '#')
                        {
                            state.Secondary.Append(c);
                            break;
                        }

                        if (!IsRecording())
                        {
                            ResolveEntity(c);
                            tokenBuffer.Append(AesCounter.FormatValue<object>(state.Tertiary, 772, 833));
                        }
                        else
                        {
                            tokenBuffer.Append("&");
                            tokenBuffer.Append(AesCounter.FormatValue<object>(state.Secondary, 343, 274));
                            tokenBuffer.Append(c);
                            state.Secondary.SetLength(0);
                        }
                        ByteCount = StateSingleQuoted;

                        if (c != ';')
                        {
                            ProcessChar(c);
                            return;
                        }
                        break;
                    }
                case 17:
                    {
                        if (IsNameChar(c) || c == '#')
                        {
                            state.Secondary.Append(c);
                            break;
                        }

                        ResolveEntity(c);
                        tokenBuffer.Append(AesCounter.FormatValue<object>(state.Tertiary, 826, 895));
                        ByteCount = StateDoubleQuoted;

                        if (c != ';')
                        {
                            ProcessChar(c);
                            return;
                        }
                        break;
                    }
                case 18:
                    {
                        if (state.HasSalt)
                        {
                            throw new ArchiveException(ErrorInvalidMarkup, "Invalid XML markup.");
                        }

                        if (c == '>')
                        {
                            ByteCount = StateText;
                        }
                        break;
                    }
                case 21:
                    {
                        if (c == '>' && lastChar == '?')
                        {
                            if (tokenBuffer.Length > 0)
                            {
                                tokenBuffer.SetLength(tokenBuffer.Length - 1);
                            }
                            EmitProcessingInstruction();
                            ByteCount = StateAfterTag;
                            break;
                        }
                        tokenBuffer.Append(c);
                        break;
                    }
                case 19:
                    {
                        if (c == '-')
                        {
                            tokenBuffer.SetLength(0);
                            ByteCount = StateComment;
                            break;
                        }
                        ByteCount = StateDeclaration;
                        tokenBuffer.Append(c);
                        break;
                    }
                case 20:
                    {
                        if (c == '-')
                        {
                            ByteCount = StateCommentDash;
                            break;
                        }

                        tokenBuffer.Append(c);
                        break;
                    }
                case 30:
                    {
                        if (c == '-')
                        {
                            if (!IsRecording())
                            {
                                EmitComment();
                            }

                            ByteCount = StateCommentEnd;
                            break;
                        }

                        tokenBuffer.Append(lastChar);
                        tokenBuffer.Append(c);
                        ByteCount = StateComment;
                        break;
                    }
                case 31:
                    {
                        if (state.IsOptional)
                        {
                            if (c == '-')
                            {
                                ByteCount = StateCommentStart;
                                break;
                            }

                            if (LockHolder.IsWordChar(c, 'Ȑ', 589))
                            {
                                break;
                            }
                        }

                        if (c != '>')
                        {
                            throw new ArchiveException(ErrorInvalidMarkup, "Invalid XML: extra characters in comment declaration.");
                        }

                        if (IsRecording())
                        {
                            EmitComment();
                        }

                        ByteCount = StateAfterTag;
                        break;
                    }
                case 25:
                    {
                        if (c == '[')
                        {
                            ByteCount = StateCData;
                            break;
                        }

                        if (c == '>' && lastChar == ']')
                        {
                            tokenBuffer.SetLength(tokenBuffer.Length - 1);
                            EmitSpecialSection();
                            ByteCount = StateText;
                        }
                        else
                        {
                            tokenBuffer.Append(c);
                        }
                        break;
                    }
                case 24:
                    {
                        if (c == '>' && lastChar == ']' && Separator == ']')
                        {
                            state.Primary.SetLength(state.Primary.Length - 2);
                            EmitSpecialSection();
                            ByteCount = StateText;
                            break;
                        }
                        state.Primary.Append(c);

                        break;
                    }
                case 22:
                    {
                        if (c == '[')
                        {
                            ByteCount = StateCDataStart;
                            break;
                        }
                        if (c == '-')
                        {
                            tokenBuffer.Append(c);
                            ByteCount = StateCommentStart;
                            break;
                        }
                        if (c == '>')
                        {
                            ByteCount = StateAfterTag;
                            break;
                        }
                        ByteCount = StateDeclaration;
                        tokenBuffer.Append(c);
                        break;
                    }
                case 23:
                    {
                        if (c == '>')
                        {
                            ByteCount = StateAfterTag;
                            EmitDeclaration();
                            break;
                        }
                        if (c == '[')
                        {
                            ByteCount = StateDeclarationBracket;
                        }
                        else if (c == '"')
                        {
                            ByteCount = StateDeclarationDoubleQuoted;
                        }
                        else if (c == '\'')
                        {
                            ByteCount = StateDeclarationSingleQuoted;
                        }

                        tokenBuffer.Append(c);
                        break;
                    }
                case 28:
                    {
                        if (c == ']')
                        {
                            ByteCount = StateDeclaration;
                        }
                        tokenBuffer.Append(c);
                        break;
                    }
                case 26:
                    {
                        if (c == '\'')
                        {
                            ByteCount = StateDeclaration;
                        }
                        tokenBuffer.Append(c);
                        break;
                    }
                case 27:
                    {
                        if (c == '"')
                        {
                            ByteCount = StateDeclaration;
                        }
                        tokenBuffer.Append(c);
                        break;
                    }
                default:
                    {
                        break;
                    }
            }

            Separator = lastChar;
            lastChar = c;

            if (state.IsStrict)
                ThrowPendingErrors();
        }
        public void NotifyCharacters(string chars)
        {
            if (state.Options != null)
            {
                state.Options.FireCharacters(chars);
            }
        }

        public void NotifyStartPrefixMapping(string prefix, string uri)
        {
            if (state.Options != null)
            {
                state.Options.FireStartPrefixMapping(prefix, uri);
            }
    
        }

        public void NotifyEndPrefixMapping(string prefix)
        {
            if (state.Options != null)
            {
                state.Options.FireEndPrefixMapping(prefix);
            }
        }

        public void NotifyIgnorableWhitespace(string whitespace)
        {
            if (state.Options != null)
            {
                state.Options.FireIgnorableWhitespace(whitespace);
            }
        }

        public void NotifyEvalEntity(string name_, TextBuffer buf)
        {
            if (state.Options != null)
            {
                string[] returnValue = new string[1];
                returnValue[0] = AesCounter.FormatValue<object>(buf, 278, 339);
                state.Options.FireEvalEntity(name_, returnValue);
                buf.SetLength(0);
                buf.Append(returnValue[0]);
            }
        }

        public void NotifyStartElement(string uri, string localName, string qName, bool complete)
        {
            if (state.Options != null)
            {
                state.Options.FireStartElement(uri, localName, qName, complete);
            }
        }

        public void NotifyEndElement(string uri, string localName, string qName, bool complete)
        {
            if (state.Options != null)
            {
                state.Options.FireEndElement(uri, localName, qName, complete);
            }
        }

        public void NotifyProcessingInstruction(string pi)
        {
            if (state.Options != null)
            {
                state.Options.FirePI(pi);
            }
        }

        public void NotifyComment(string comment)
        {
            if (state.Options != null)
            {
                state.Options.FireComment(comment);
            }
        }

        public void NotifySpecialSection(string data1, string data2)
        {
            if (state.Options != null)
            {
                state.Options.FireSpecialSection(data1, data2);
            }
        }

        public void EmitMeta(string meta)
        {
            if (state.Options != null)
            {
                state.Options.FireMeta(meta);
            }
        }

        public override void OnErrorReported(int code, string msg)
        {
            if (state.Options != null)
            {
                state.Options.FireError(code, msg);
            }
        }

        public void Finish()
        {
        }
    }
}
