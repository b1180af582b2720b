using System;
using System.Collections;
using System.IO;
using System.Text;

namespace QuadeRix
{
	internal class XmlParser : SessionBase
	{
		public const int MaxBufferSize2 = 10000;

		public const int ErrUnbalanced = 201;

		public const int ErrIndexOutOfRange = 202;

		public const int ErrUnknownAttrPrefix = 203;

		public const int ErrInvalidMarkup = 204;

		public const int ErrInvalidEndState = 205;

		public const int ErrUnbalancedElements = 206;

		public const int ErrInvalidXPath = 207;

		public const int ErrBadFormat = 208;

		public const int ErrNameConflict = 209;

		public const int ErrDomUnavailable = 210;

		public const int ErrAttributeMissing = 107;

		public const int ErrUnknown = 10201;

		private const int FlushAsText = 0;

		private const int FlushAsWhitespace = 1;

		private const int FlushTrailingWhitespace = 2;

		private const int FlushLine = 3;

		private const int StateText = 0;

		private const int StateTagName = 1;

		private const int StateTagOpen = 2;

		private const int StateInTag = 3;

		private const int StateAttributeName = 4;

		private const int StateAfterAttributeName = 5;

		private const int StateBeforeAttributeValue = 6;

		private const int StateUnquotedValue = 7;

		private const int StateAfterTag = 8;

		private const int StateSingleQuotedValue = 11;

		private const int StateDoubleQuotedValue = 12;

		private const int StateEndTagStart = 13;

		private const int StateEndTagName = 29;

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

		private const int StateMarkupDeclaration = 22;

		private const int StateDeclaration = 23;

		private const int StateCData = 24;

		private const int StateCDataStart = 25;

		private const int StateDeclarationSingleQuote = 26;

		private const int StateDeclarationDoubleQuote = 27;

		private const int StateDeclarationBracket = 28;

		private char charBeforeLast;

		private TextBuffer3 entityBuffer;

		private TextBuffer3 entityText;

		private TextBuffer3 captureBuffer;

		protected internal TextBuffer3 textBuffer;

		private string attributeName;

		private bool validateElements;

		private bool htmlComments;

		protected internal ElementList openElements;

		protected internal ElementList namespaceScopes;

		protected internal ElementList namespaceDecls;

		protected internal Hashtable nameTable;

		private bool resolveXPathOnSet;

		protected internal ElementList attributes;

		protected internal XmlNode rootNode;

		protected internal XmlNode currentNode;

		private XmlAttribute defaultNamespace;

		private string extraWhitespace;

		private bool preserveWhitespace;

		private bool errorOnEmptyAttr;

		private bool allowLeadingDigit;

		private ProtocolHandlerBase.ParseState parseState;

		internal bool hasFinished;

		internal TextBuffer2 valueSink;

		internal SegmentBuilder inputSource;

		internal string sourceName;

		internal TextBuffer3 scratchBuffer;

		internal int processedCount;

		// The tokenizer's state, the element name being read, whether the DOM is built, the option
		// bits and the count of characters read.
		private int tokenizerState;

		private string elementName;

		private bool buildDom;

		private int optionBits;

		private int charsRead;

		public XmlParser(object listener, object owner) : base(owner)
		{
			this.parseState = new ProtocolHandlerBase.ParseState();
			this.parseState.Channel = new XmlAttribute("", "");
			this.tokenizerState = 0;
			this.parseState.Delimiter = '\0';
			this.charBeforeLast = '\0';
			base.charBuffer = null;
			this.entityBuffer = null;
			this.parseState.Options = null;
			this.entityText = null;
			this.captureBuffer = null;
			this.textBuffer = null;
			this.elementName = null;
			this.attributeName = null;
			this.validateElements = false;
			this.buildDom = false;
			this.htmlComments = false;
			this.openElements = null;
			this.namespaceScopes = null;
			this.namespaceDecls = null;
			this.nameTable = new Hashtable();
			this.parseState.IsEnabled = true;
			this.parseState.Label = "";
			this.resolveXPathOnSet = true;
			this.attributes = null;
			this.rootNode = null;
			this.currentNode = null;
			this.defaultNamespace = null;
			this.parseState.Path = "";
			this.extraWhitespace = "";
			this.optionBits = 3;
			this.parseState.IsClosed = true;
			this.parseState.IsReady = false;
			this.preserveWhitespace = false;
			this.errorOnEmptyAttr = false;
			this.charsRead = 0;
			this.parseState.Count = 0;
			this.parseState.Details = null;
			this.parseState.HasValue = true;
			this.allowLeadingDigit = false;
			if (listener is IXmlEventSink)
			{
				this.parseState.Details = (IXmlEventSink)listener;
			}
			this.textBuffer = new TextBuffer3();
			this.InitializeBuffers();
		}

		public void SetListener(object listener)
		{
			if (listener is IXmlEventSink)
			{
				this.parseState.Details = (IXmlEventSink)listener;
			}
		}

		/// <summary>
		/// Each option is read when IsValueRequest() is true and written otherwise. Unmatched names go to the
		/// base class.
		/// </summary>
		protected internal override string ApplyConfigProperty(OptionSet options)
		{
			if (options.Is("IgnoreBadAttributePrefixes"))
			{
				if (options.IsValueRequest())
				{
					return Convert.ToString(this.GetFlagBitOne());
				}
				this.SetFlagBitOne(options.AsBool());
			}
			else if (options.Is("IgnoreBadElementPrefixes"))
			{
				if (options.IsValueRequest())
				{
					return Convert.ToString(this.GetFlagBitTwo());
				}
				this.SetFlagBitTwo(options.AsBool());
			}
			else if (options.Is("CacheContent"))
			{
				if (options.IsValueRequest())
				{
					return Convert.ToString(this.IsTextCapture());
				}
				this.SetTextCapture(options.AsBool());
			}
			else if (options.Is("HTMLComments"))
			{
				if (options.IsValueRequest())
				{
					return Convert.ToString(this.htmlComments);
				}
				this.htmlComments = options.AsBool();
			}
			else if (options.Is("ResolveXPathOnSet"))
			{
				if (options.IsValueRequest())
				{
					return Convert.ToString(this.resolveXPathOnSet);
				}
				this.resolveXPathOnSet = options.AsBool();
			}
			else if (options.Is("CustomNamespace"))
			{
				if (options.IsValueRequest())
				{
					return "";
				}
				this.AddNamespace(options.AsString());
			}
			else if (options.Is("PreserveWhitespace"))
			{
				if (options.IsValueRequest())
				{
					return Convert.ToString(this.preserveWhitespace);
				}
				this.preserveWhitespace = options.AsBool();
			}
			else if (options.Is("ErrorOnEmptyAttr"))
			{
				if (options.IsValueRequest())
				{
					return Convert.ToString(this.errorOnEmptyAttr);
				}
				this.errorOnEmptyAttr = options.AsBool();
			}
			else if (options.Is("HasXPath") && !options.IsValueRequest())
			{
				return Convert.ToString(this.ExistsNode(options.AsString()));
			}
			else if (options.Is("CheckPendingException"))
			{
				if (options.IsValueRequest())
				{
					return Convert.ToString(this.parseState.HasValue);
				}
				this.parseState.HasValue = options.AsBool();
			}
			else if (options.Is("AllowLeadingDigit"))
			{
				if (options.IsValueRequest())
				{
					return Convert.ToString(this.allowLeadingDigit);
				}
				this.allowLeadingDigit = options.AsBool();
			}
			else if (options.Is("XContents") && options.IsValueRequest())
			{
				return this.GetNodeInner();
			}
			else
			{
				return base.ApplyConfigProperty(options);
			}
			return "";
		}

		protected internal bool GetPreserveWhitespace()
		{
			return this.preserveWhitespace;
		}

		protected internal void SetPreserveWhitespace(bool value)
		{
			this.preserveWhitespace = value;
		}

		/// <summary>
		/// The declaration is split at the first colon. For example, "x:urn:a" gives prefix "x" and
		/// URI "urn:a". When names are already cached, matching cached entries with an empty URI
		/// are updated instead of the scope.
		/// </summary>
		public void AddNamespace(string declaration)
		{
			int num = declaration.IndexOf(':');
			if (num > -1)
			{
				string prefix = EncodingHelper.Substring(declaration, 0, num);
				string uri = EncodingHelper.SubstringFrom(declaration, num + 1);
				XmlAttribute ns = new XmlAttribute(uri, prefix);
				if (this.parseState.IsEnabled)
				{
					this.namespaceDecls.Add(ns);
				}
				if (this.nameTable.Count > 0)
				{
					foreach (string key in this.nameTable.Keys)
					{
						NodeName name = (NodeName)this.nameTable[key];
						if (string.Equals(name.namespaceUri, prefix) && string.Equals(name.localName, ""))
						{
							name.localName = uri;
						}
					}
				}
				else
				{
					// Makes sure there is an outermost scope to hold the declaration.
					if (this.namespaceScopes.GetCount() == 0)
					{
						this.namespaceScopes.Add(null);
					}
					int num2 = this.namespaceScopes.GetCount() - 1;
					ElementList scope = (ElementList)this.namespaceScopes.GetItem(num2);
					if (scope == null)
					{
						scope = new ElementList();
						this.namespaceScopes.InsertBefore(scope, num2);
					}
					scope.Add(ns);
				}
			}
		}

		public bool GetResolveOnSet()
		{
			return this.resolveXPathOnSet;
		}

		public void SetResolveOnSet(bool value)
		{
			this.resolveXPathOnSet = value;
		}

		public void SetDefaultNamespace(string value)
		{
			this.defaultNamespace.SetValue(value);
		}

		public void SetFlagBitOne(bool value)
		{
			if (value)
			{
				this.optionBits |= 0x1;
			}
			else
			{
				// -2 clears bit 0 only.
				this.optionBits &= -2;
			}
		}

		public bool GetFlagBitOne()
		{
			return (this.optionBits & 0x1) != 0;
		}

		public void SetFlagBitTwo(bool value)
		{
			if (value)
			{
				this.optionBits |= 0x2;
			}
			else
			{
				// -3 clears bit 1 only.
				this.optionBits &= -3;
			}
		}

		public bool GetFlagBitTwo()
		{
			return (this.optionBits & 0x2) != 0;
		}

		public bool IsCapturing()
		{
			return this.captureBuffer != null;
		}

		public void SetCapturing(bool value)
		{
			this.captureBuffer = (value ? new TextBuffer3() : null);
		}

		/// <summary>
		/// If the capture ends on a '&lt;' while in text state, that '&lt;' belongs to the next
		/// markup. It is cut from the result and left to start the next capture.
		/// </summary>
		public string GetCapturedText()
		{
			string text = this.captureBuffer.ToText();
			int num = this.AddSignedElementId(text);
			this.captureBuffer.SetCapacity(0);
			if ((this.tokenizerState == StateAfterTag || this.tokenizerState == StateText) && num >= 1 && text[num - 1] == '<')
			{
				text = EncodingHelper.Substring(text, 0, num - 1);
				this.captureBuffer.AppendChar('<');
			}
			return text;
		}

		public void BoolToString(bool value)
		{
			this.parseState.IsEnabled = value;
		}

		private void InitializeBuffers()
		{
			base.charBuffer = new TextBuffer3();
			this.entityBuffer = new TextBuffer3(16);
			this.parseState.Options = new TextBuffer3(16);
			this.entityText = new TextBuffer3(16);
			this.openElements = new ElementList();
			this.namespaceScopes = new ElementList();
			this.attributes = new ElementList();
			this.namespaceDecls = new ElementList();
			this.ResetState();
		}

		/// <summary>
		/// Clears all per-document state. The Delimiter of ' ' keeps checks like "?&gt;" from
		/// matching against the last document's characters.
		/// </summary>
		private void ResetState()
		{
			this.tokenizerState = StateText;
			this.parseState.Delimiter = ' ';
			this.charBeforeLast = ' ';
			this.parseState.IsReady = false;
			base.charBuffer.SetCapacity(0);
			this.entityBuffer.SetCapacity(0);
			this.parseState.Options.SetCapacity(0);
			this.entityText.SetCapacity(0);
			this.elementName = "";
			this.attributeName = "";
			this.charsRead = 0;
			this.parseState.Count = 0;
			this.openElements.Clear();
			this.namespaceScopes.Clear();
			this.rootNode = null;
			this.currentNode = null;
			this.attributes.Clear();
			this.namespaceDecls.Clear();
			this.defaultNamespace = this.parseState.Channel;
			if (this.textBuffer != null)
			{
				this.textBuffer.SetCapacity(0);
			}
			if (this.captureBuffer != null)
			{
				this.captureBuffer.SetCapacity(0);
			}
			this.SetCulture("utf-8");
		}

		internal int GetAttributeCount()
		{
			return this.attributes.GetCount();
		}

		internal string GetAttributeLocalName(int index)
		{
			return ((PropertyEntry)this.attributes.GetAt(index)).GetKey();
		}

		internal string GetAttributeValue(int index)
		{
			return ((PropertyEntry)this.attributes.GetAt(index)).GetContent();
		}

		internal string GetAttributeValueByName(string name)
		{
			int i = 0;
			while (i < this.attributes.GetCount())
			{
				PropertyEntry entry = (PropertyEntry)this.attributes.GetAt(i);
				if (string.Equals(entry.GetKey(), name))
				{
					return entry.GetContent();
				}
				i++;
			}
			// A missing attribute gives "" unless ErrorOnEmptyAttr is set.
			if (!this.errorOnEmptyAttr)
			{
				return "";
			}
			throw new ConnectionException(ErrAttributeMissing, "Attribute does not exist.");
		}

		internal string GetAttributeValueNs(string name, bool ignoreCase)
		{
			if (!ignoreCase)
			{
				return this.GetAttributeValueByName(name);
			}
			int i = 0;
			while (i < this.attributes.GetCount())
			{
				PropertyEntry entry = (PropertyEntry)this.attributes.GetAt(i);
				if (EncodingHelper.EqualsIgnoreCaseText(entry.GetKey(), name))
				{
					return entry.GetContent();
				}
				i++;
			}
			if (!this.errorOnEmptyAttr)
			{
				return "";
			}
			throw new ConnectionException(ErrAttributeMissing, "Attribute does not exist.");
		}

		public string GetAttributeValueOrNull(string name)
		{
			return this.GetAttributeValueByName(name);
		}

		public void Complete()
		{
			this.CheckEndState(true);
		}

		public void AppendXPath(string text)
		{
			this.AppendString(text);
		}

		public string LookupValue(string name)
		{
			if (this.currentNode != null)
			{
				return this.currentNode.FindAttributeValue(name);
			}
			if (this.rootNode != null)
			{
				return this.rootNode.FindAttributeValue(name);
			}
			return "";
		}

		/// <summary>
		/// Reads in 4096-character blocks decoded with the current charset. Only IO failures are
		/// wrapped.
		/// </summary>
		public void ReadStream(StreamWrapper stream)
		{
			try
			{
				StreamReader streamReader = new StreamReader(stream, Encoding.GetEncoding(this.GetSigningCertificate()));
				char[] array = new char[4096];
				int num;
				while ((num = streamReader.ReadBlock(array, 0, array.Length)) > 0)
				{
					this.AppendChars(array, 0, num);
				}
			}
			catch (IOException ex)
			{
				throw new ConnectionException(ex, SessionBase.CodeReadError, ConnectionException.GetExceptionText(ex));
			}
		}

		public void ReadFile(string path)
		{
			TextReader reader = null;
			try
			{
				reader = NetworkHelper.CreateTextReaderEncoded(new BufferedReadStream2(new FileReadStream(path)), this.GetSigningCertificate());
				char[] array = new char[10000];
				int num;
				while ((num = reader.ReadBlock(array, 0, array.Length)) > 0)
				{
					for (int i = 0; i < num; i++)
					{
						this.AppendChar(array[i]);
					}
					// Pending errors are raised after each block, not only at the end.
					if (this.parseState.HasValue)
					{
						this.ThrowPendingErrors();
					}
				}
				// After reading, the current position is moved to the document root when a tree
				// exists.
				if (this.rootNode != null)
				{
					this.ValidateXPath("/");
				}
			}
			catch (IOException ex)
			{
				throw new ConnectionException(ex, SessionBase.CodeRecordError, "Could not parse XML file: " + ConnectionException.GetExceptionText(ex));
			}
			finally
			{
				if (reader != null)
				{
					try
					{
						reader.Close();
					}
					catch (IOException)
					{
					}
				}
			}
		}

		public virtual void ResetParser()
		{
			this.FinalizeParser();
		}

		public void ParseXmlString(string path)
		{
			new TreeReader().Load(this, path);
		}

		public void ParseXmlStream(StreamWrapper stream)
		{
			new TreeReader().Read(this, stream, false);
		}

		public bool HasAttribute(string xpath)
		{
			return this.ExistsNode(xpath);
		}

		/// <summary>
		/// Writing needs a tree from a parse with BuildDOM on.
		/// </summary>
		public void ReadDocumentTree(string path)
		{
			if (!this.buildDom || this.rootNode == null)
			{
				throw new ConnectionException(ErrDomUnavailable, "BuildDOM must have been enabled when parsing the file");
			}
			new TreeWriter().Save(this, path);
		}

		public void SetTextCapture(bool value)
		{
			this.textBuffer = (value ? new TextBuffer3(SessionBase.MaxBufferSize) : null);
		}

		public bool IsTextCapture()
		{
			return this.textBuffer != null;
		}

		public ElementList GetCurrentAttributes()
		{
			if (this.currentNode != null)
			{
				return this.currentNode.children;
			}
			return this.attributes;
		}

		internal void AddAttribute(string prefix, string localName, string namespaceUri, string value)
		{
			this.attributes.Add(new PropertyEntry(prefix, localName, namespaceUri, value));
		}

		public XmlNode GetNodeAt(int index)
		{
			this.CheckElementIndex(index);
			return (XmlNode)this.currentNode.GetChildAt(index);
		}

		internal void CheckElementIndex(int index)
		{
			if (index < 0 || index >= this.currentNode.GetDotNetLabelText())
			{
				throw new ConnectionException(ErrIndexOutOfRange, "Invalid ElementIndex.");
			}
		}

		public ElementList GetChildNodes()
		{
			if (this.currentNode == null)
			{
				return new ElementList();
			}
			return this.currentNode.GetChildren();
		}

		public int GetNodeCount()
		{
			if (this.currentNode == null)
			{
				return 0;
			}
			return this.currentNode.GetDotNetLabelText();
		}

		public XmlAttribute GetNamespaceAt(int index)
		{
			this.CheckNamespaceIndex(index);
			return (XmlAttribute)this.namespaceDecls.GetAt(index);
		}

		internal void CheckNamespaceIndex(int index)
		{
			if (index < 0 || index >= this.namespaceDecls.GetCount())
			{
				throw new ConnectionException(ErrIndexOutOfRange, "Invalid NamespaceIndex.");
			}
		}

		public ElementList GetNamespaces()
		{
			return this.namespaceDecls;
		}

		public int GetNamespaceCount()
		{
			return this.namespaceDecls.GetCount();
		}

		public string GetNamespacePrefix()
		{
			return this.parseState.Path;
		}

		/// <summary>
		/// Appends rather than replaces, and null is ignored. Characters in Path also count as name
		/// characters.
		/// </summary>
		public void SetNamespacePrefix(string value)
		{
			if (value == null)
			{
				return;
			}
			this.parseState.Path = this.parseState.Path + value;
		}

		public string GetExtraWhitespace()
		{
			return this.extraWhitespace;
		}

		/// <summary>
		/// Appends rather than replaces. Each added character counts as whitespace.
		/// </summary>
		public void SetExtraWhitespace(string value)
		{
			if (value == null)
			{
				return;
			}
			this.extraWhitespace = this.extraWhitespace + value;
		}

		public int GetFlags()
		{
			return this.optionBits;
		}

		public void SetFlags(int value)
		{
			this.optionBits = value;
		}

		public bool GetNormalizeNewlines()
		{
			return this.parseState.IsClosed;
		}

		public void SetNormalizeNewlines(bool value)
		{
			this.parseState.IsClosed = value;
		}

		public bool GetBuildDom()
		{
			return this.buildDom;
		}

		/// <summary>
		/// Turning BuildDOM on also turns validation on. Turning it off leaves validation
		/// unchanged.
		/// </summary>
		public void SetBuildDom(bool value)
		{
			this.buildDom = value;
			if (value)
			{
				this.validateElements = true;
			}
		}

		public bool GetValidateElements()
		{
			return this.validateElements;
		}

		public void SetValidateElements(bool value)
		{
			this.validateElements = value;
		}

		public int GetPosition()
		{
			return this.charsRead;
		}

		public void Parse(string text, bool requireDom)
		{
			this.ParseFragment(text, requireDom, true);
		}

		/// <summary>
		/// Always builds a tree. With reset false, the text continues the current document.
		/// </summary>
		public void ParseFragment(string text, bool requireDom, bool reset)
		{
			if (reset)
			{
				this.FinalizeParser();
			}
			this.SetBuildDom(true);
			this.AppendString(text);
			this.CheckEndState(requireDom);
			this.ValidateXPath("/");
		}

		public void AppendString(string text)
		{
			int num = text.Length;
			for (int i = 0; i < num; i++)
			{
				this.AppendChar(text[i]);
			}
		}

		/// <summary>
		/// A null array or negative offset does nothing, and a count past the end is clamped. For
		/// example, offset 8, count 5 on 10 chars reads 2.
		/// </summary>
		public void AppendChars(char[] chars, int offset, int count)
		{
			if (chars == null || offset < 0)
			{
				return;
			}
			if (offset + count > chars.Length)
			{
				count = chars.Length - offset;
			}
			for (int i = offset; i < count + offset; i++)
			{
				this.AppendChar(chars[i]);
			}
		}

		public void FinishParse(bool flush)
		{
			if (flush)
			{
				this.FlushText(FlushAsText);
			}
		}

		public void FinishAndReset(bool flush)
		{
			if (flush)
			{
				this.FlushText(FlushAsText);
			}
			this.ResetState();
		}

		public virtual void FinalizeParser()
		{
			this.FlushText(FlushAsText);
			this.ResetState();
			this.parseState.Label = "";
			this.SetError(null);
		}

		/// <summary>
		/// Pending text is flushed first, so it is reported even if the checks below throw. The
		/// parse must end outside markup.
		/// </summary>
		internal void CheckEndState(bool requireDom)
		{
			this.FlushText(FlushTrailingWhitespace);
			if (this.validateElements)
			{
				if (this.openElements.GetCount() > 0)
				{
					throw new ConnectionException(ErrUnbalancedElements, "Document contains unbalanced elements.");
				}
			}
			if (this.buildDom)
			{
				if (requireDom && this.rootNode == null)
				{
					throw new ConnectionException(ErrDomUnavailable, "DOM tree unavailable: no XML markup was found in input text.");
				}
			}
			if (this.tokenizerState != StateText && this.tokenizerState != StateAfterTag)
			{
				throw new ConnectionException(ErrInvalidEndState, "Invalid end state for parser.");
			}
		}

		public string GetNodeValue()
		{
			if (this.currentNode == null || this.textBuffer == null)
			{
				return "";
			}
			return this.GetTextRange(this.currentNode.startOffset, this.currentNode.position);
		}

		public string GetNodeInner()
		{
			if (this.currentNode == null || this.textBuffer == null)
			{
				return "";
			}
			return this.GetTextRange(this.currentNode.endOffset, this.currentNode.version);
		}

		public string GetTextRange(int start, int end)
		{
			return EncodingHelper.SubstringOfBuilder(this.textBuffer, start, end);
		}

		public string GetNodeName()
		{
			if (this.currentNode == null)
			{
				return "";
			}
			return this.currentNode.GetFullName();
		}

		public string GetNodeLocalName()
		{
			if (this.currentNode == null)
			{
				return "";
			}
			return this.currentNode.GetPrefix();
		}

		public string GetNodePrefix()
		{
			if (this.currentNode == null)
			{
				return "";
			}
			return this.currentNode.GetValueText();
		}

		public string GetNodeNamespace()
		{
			if (this.currentNode == null)
			{
				return "";
			}
			return this.currentNode.GetNamespace();
		}

		public string GetParentPrefix()
		{
			if (this.currentNode == null)
			{
				return "";
			}
			if (this.currentNode.GetParent() == null)
			{
				return "";
			}
			return this.currentNode.GetParent().GetPrefix();
		}

		public int GetNodeIndex()
		{
			if (this.currentNode == null)
			{
				return 0;
			}
			return this.currentNode.GetChildTotal();
		}

		public string GetNodeKey()
		{
			if (this.currentNode == null)
			{
				return "";
			}
			return this.currentNode.GetLookupText();
		}

		public string GetNodeTextCache()
		{
			if (this.currentNode == null)
			{
				return "";
			}
			return this.currentNode.text.ToText();
		}

		public string GetLocalValue()
		{
			return this.parseState.Label;
		}

		/// <summary>
		/// Empty, "." or a missing tree give false without searching.
		/// </summary>
		public bool ExistsNode(string xpath)
		{
			return xpath != null && !xpath.Equals("") && !xpath.Equals(".") && this.rootNode != null && this.FindNode(xpath) != null;
		}

		/// <summary>
		/// A leading '/' searches from the root. Otherwise the search starts at the current node,
		/// or at the root if there is none.
		/// </summary>
		public XmlNode FindNode(string xpath)
		{
			bool absolute = false;
			if (xpath.StartsWith("/", StringComparison.Ordinal))
			{
				absolute = true;
				xpath = EncodingHelper.SubstringFrom(xpath, 1);
			}
			XmlNode node;
			if (absolute || this.currentNode == null)
			{
				node = this.rootNode;
			}
			else
			{
				node = this.currentNode;
			}
			StringTokenizer2 tokens = new StringTokenizer2(xpath, "/");
			if (tokens.HasMoreTokens() && node != null)
			{
				node = node.SelectNodeCore(tokens, absolute);
			}
			return node;
		}

		public void ValidateXPath(string xpath)
		{
			if (xpath == null || xpath.Equals("") || xpath.Equals("."))
			{
				return;
			}
			if (!this.TryParseXPath(xpath))
			{
				throw new ConnectionException(ErrInvalidXPath, "Invalid XPath.");
			}
		}

		/// <summary>
		/// On success, the attribute and namespace views switch to the found node. The stored path
		/// is the resolved form when ResolveXPathOnSet is on.
		/// </summary>
		public bool TryParseXPath(string xpath)
		{
			if (xpath == null || xpath.Equals("") || xpath.Equals("."))
			{
				return false;
			}
			if (this.rootNode == null)
			{
				throw new ConnectionException(ErrDomUnavailable, "DOM tree unavailable (set BuildDOM to true and reparse).");
			}
			XmlNode node = this.FindNode(xpath);
			if (node != null)
			{
				this.currentNode = node;
				this.attributes = this.currentNode.children;
				this.namespaceDecls = this.currentNode.attributes;
				if (this.resolveXPathOnSet)
				{
					xpath = node.BuildPath();
				}
				this.parseState.Label = xpath;
			}
			return node != null;
		}

		/// <summary>
		/// Every failure is swallowed. The result is cleared first, so it stays empty when the node
		/// or attribute is missing.
		/// </summary>
		public void TryReadValue(string xpath, string name, TextBuffer2 result)
		{
			try
			{
				result.Reset();
				if (this.ExistsNode(xpath))
				{
					this.ValidateXPath(xpath);
					result.Set(this.GetAttributeValueByName(name));
				}
			}
			catch (Exception)
			{
			}
		}

		public void TryReadAttribute(string xpath, TextBuffer2 result)
		{
			try
			{
				result.Reset();
				if (this.ExistsNode(xpath))
				{
					this.ValidateXPath(xpath);
					result.Set(this.GetNodeTextCache());
				}
			}
			catch (Exception)
			{
			}
		}

		protected internal bool IsWhitespace(char c)
		{
			return c == ' ' || c == '\t' || c == '\n' || c == '\r' || c == '\f' || this.extraWhitespace.IndexOf(c) != -1;
		}

		protected internal bool IsNameChar(char c)
		{
			return this.IsNameStartChar(c) || c == '-' || c == '.' || (c >= '0' && c <= '9') || c == '\u00B7' || (c >= '\u0300' && c <= '\u036F') || (c >= '\u203F' && c <= '\u2040') || this.parseState.Path.IndexOf(c) != -1;
		}

		protected internal bool IsNameStartChar(char c)
		{
			return c == ':' || (c >= 'A' && c <= 'Z') || c == '_' || (c >= 'a' && c <= 'z') || (c >= '\u00C0' && c <= '\u00D6') || (c >= '\u00D8' && c <= '\u00F6') || (c >= '\u00F8' && c <= '\u02FF') || (c >= '\u0370' && c <= '\u037D') || (c >= '\u037F' && c <= '\u1FFF') || (c >= '\u200C' && c <= '\u200D') || (c >= '\u2070' && c <= '\u218F') || (c >= '\u2C00' && c <= '\u2FEF') || (c >= '\u3001' && c <= '\uD7FF') || (c >= '\uF900' && c <= '\uFDCF') || (c >= '\uFDF0' && c <= '\uFFFD') || (this.allowLeadingDigit && c >= '0' && c <= '9');
		}

		/// <summary>
		/// Every name is currently accepted.
		/// </summary>
		private bool IsValidName(TextBuffer3 name)
		{
			return true;
		}

		private void AppendTextChar(char c)
		{
			base.charBuffer.AppendChar(c);
		}

		private void AppendText(string text)
		{
			base.charBuffer.AppendString(text);
		}

		private void FlushText(int mode)
		{
			// An empty buffer reports nothing in any mode.
			if (base.charBuffer.Capacity == 0)
			{
				return;
			}
			switch (mode)
			{
			case FlushAsText:
			{
				string text = base.charBuffer.ToText();
				this.OnCharacterData(text);
				if (this.buildDom && this.rootNode != null)
				{
					this.rootNode.text.AppendString(text);
				}
				break;
			}
			case FlushAsWhitespace:
				this.OnWhitespace(base.charBuffer.ToText());
				break;
			case FlushTrailingWhitespace:
			{
				// Splits the buffer into leading text and trailing whitespace. For example, "ab
				// \n" is reported as character data "ab" and whitespace "  \n". With
				// PreserveWhitespace, all of it is character data.
				int end = base.charBuffer.Capacity;
				while (end > 0)
				{
					if (!this.IsWhitespace(EncodingHelper.CharAt(base.charBuffer, --end)))
					{
						end++;
						break;
					}
				}
				if (this.preserveWhitespace)
				{
					end = base.charBuffer.Capacity;
				}
				if (end > 0)
				{
					string text2 = EncodingHelper.SubstringOfBuilder(base.charBuffer, 0, end);
					this.OnCharacterData(text2);
					if (this.buildDom && this.rootNode != null)
					{
						this.rootNode.text.AppendString(text2);
					}
				}
				if (end < base.charBuffer.Capacity)
				{
					this.OnWhitespace(EncodingHelper.SuffixOfBuilder(base.charBuffer, end));
				}
				break;
			}
			case FlushLine:
			{
				// Reports the text up to the last non-whitespace character. Trailing whitespace
				// stays in the buffer, so it can still be classed when the next flush comes.
				int end2 = base.charBuffer.Capacity;
				while (end2 > 0)
				{
					if (!this.IsWhitespace(EncodingHelper.CharAt(base.charBuffer, --end2)))
					{
						end2++;
						break;
					}
				}
				if (end2 > 0)
				{
					string text3 = EncodingHelper.SubstringOfBuilder(base.charBuffer, 0, end2);
					this.OnCharacterData(text3);
					if (this.buildDom && this.rootNode != null)
					{
						this.rootNode.text.AppendString(text3);
					}
				}
				base.charBuffer = new TextBuffer3(EncodingHelper.SuffixOfBuilder(base.charBuffer, end2));
				return;
			}
			}
			base.charBuffer.SetCapacity(0);
		}

		private void ResolveEntity(char terminator)
		{
			this.FlushText(FlushAsText);
			this.entityText.SetCapacity(0);
			string name = this.entityBuffer.ToText();
			if (this.buildDom)
			{
				if (string.Equals(name, "lt"))
				{
					this.entityText.AppendString("<");
				}
				else if (string.Equals(name, "gt"))
				{
					this.entityText.AppendString(">");
				}
				else if (string.Equals(name, "amp"))
				{
					this.entityText.AppendString("&");
				}
				else if (string.Equals(name, "apos"))
				{
					this.entityText.AppendString("'");
				}
				else if (string.Equals(name, "quot"))
				{
					this.entityText.AppendString("\"");
				}
				else if (name.StartsWith("#", StringComparison.Ordinal))
				{
					try
					{
						char c;
						if (name.StartsWith("#x", StringComparison.Ordinal))
						{
							// The numeric value is cast to char, so one UTF-16 unit is produced
							// per reference.
							c = (char)EncodingHelper.ParseHexLongStyles(EncodingHelper.SubstringFrom(name, 2));
						}
						else
						{
							c = (char)int.Parse(EncodingHelper.SubstringFrom(name, 1));
						}
						this.entityText.AppendChar(c);
					}
					catch (Exception)
					{
					}
				}
			}
			// Entities are decoded only when a tree is being built. Unknown names, failed numeric
			// parses, or decoding turned off all give back the raw "&name". A ';' is added only if
			// that was the terminator.
			if (this.entityText.Capacity == 0)
			{
				this.entityText.AppendChar('&');
				this.entityText.AppendString(name);
				if (terminator == ';')
				{
					this.entityText.AppendChar(terminator);
				}
			}
			// The listener may replace the decoded text through the buffer, and the caller then
			// uses the buffer's content.
			this.OnPiData(name, this.entityText);
			this.entityBuffer.SetCapacity(0);
		}

		private void StartElementName()
		{
			this.FlushText(FlushAsText);
			this.elementName = this.parseState.Options.ToText();
			this.parseState.Options.SetCapacity(0);
			this.attributeName = "";
			// Each element opens a namespace scope as a null placeholder. It becomes a list only
			// if the element declares a namespace, and EndElement pops it.
			this.PushNamespaceScope();
			if (this.validateElements)
			{
				this.openElements.AddItem(this.elementName);
			}
		}

		private void EndAttributeName()
		{
			this.attributeName = this.parseState.Options.ToText();
			this.parseState.Options.SetCapacity(0);
		}

		private void EndAttribute()
		{
			// xmlns attributes are treated as declarations only when validation is on. Otherwise
			// they are stored as plain attributes.
			if (this.validateElements && this.attributeName.StartsWith("xmlns", StringComparison.Ordinal))
			{
				string prefix = "";
				int num = this.attributeName.IndexOf(':');
				if (num > 0)
				{
					// "xmlns" alone yields prefix "", and "xmlns:p" yields "p".
					prefix = EncodingHelper.SubstringFrom(this.attributeName, num + 1);
				}
				string uri = this.parseState.Options.ToText();
				XmlAttribute ns = new XmlAttribute(uri, prefix);
				if (string.Equals(prefix, "xmlns"))
				{
					this.defaultNamespace = ns;
				}
				if (this.parseState.IsEnabled)
				{
					this.namespaceDecls.Add(ns);
				}
				this.AddScopedNamespace(ns);
				this.OnNamespace(prefix, uri);
			}
			else
			{
				NodeName name = null;
				try
				{
					name = this.ResolveAttributeName(this.attributeName);
				}
				catch (ConnectionException)
				{
					name = new NodeName(this.attributeName);
				}
				this.AddAttribute(name.prefix, name.localName, name.namespaceUri, this.parseState.Options.ToText());
			}
			this.attributeName = "";
			this.parseState.Options.SetCapacity(0);
		}

		/// <summary>
		/// The element name is put back into Options because EndElement reads the tag name from
		/// there.
		/// </summary>
		private void CloseEmptyElement()
		{
			this.parseState.Options.SetCapacity(0);
			this.parseState.Options.AppendString(this.elementName);
			this.StartElement(XmlParser.emptyElement);
			this.EndElement(XmlParser.emptyElement);
		}

		private void StartElement(bool isEmpty)
		{
			NodeName name;
			if (this.validateElements)
			{
				name = this.ResolveElementName(this.elementName);
			}
			else
			{
				name = new NodeName(this.elementName);
			}
			// The length test avoids a case-insensitive compare for most names.
			if (this.elementName.Length == 6 && EncodingHelper.EqualsIgnoreCaseText(this.elementName, "SCRIPT"))
			{
				this.parseState.IsReady = true;
			}
			this.OnElementStart(name.localName, name.prefix, this.elementName, isEmpty);
			if (this.buildDom)
			{
				// During tree building, rootNode acts as the innermost open element. Each new node
				// takes the previous one as its parent, and EndElement climbs back, so after a
				// balanced parse rootNode is the top element again.
				this.rootNode = new XmlNode(this.rootNode, name, this.attributes, this.namespaceDecls, this.parseState.Count, this.charsRead);
			}
			this.attributes = new ElementList();
			this.elementName = "";
		}

		private void EndElement(bool isEmpty)
		{
			this.FlushText(FlushAsText);
			string tagName = this.parseState.Options.ToText();
			NodeName name;
			if (this.validateElements)
			{
				name = this.ResolveElementName(tagName);
			}
			else
			{
				name = new NodeName(tagName);
			}
			if (this.parseState.IsReady && EncodingHelper.EqualsIgnoreCaseText(tagName, "SCRIPT"))
			{
				this.parseState.IsReady = false;
			}
			this.OnElementEnd(name.localName, name.prefix, tagName, isEmpty);
			if (this.buildDom && this.rootNode != null)
			{
				this.rootNode.position = this.charsRead;
				if (isEmpty)
				{
					// An empty element has no content, so its inner end equals its inner start.
					this.rootNode.version = this.rootNode.endOffset;
				}
				else
				{
					this.rootNode.version = this.parseState.Count;
				}
				// The finished node is linked into its parent only on close. Nodes still open are
				// not yet in their parent's child list.
				if (this.rootNode.GetParent() != null)
				{
					this.rootNode.GetParent().AppendChild(this.rootNode);
					this.rootNode = this.rootNode.GetParent();
				}
			}
			if (this.validateElements)
			{
				// With validation, every end tag must match the innermost open start tag exactly,
				// case included. Otherwise parsing stops with ErrUnbalanced.
				if (this.openElements.IsEmpty() || !object.Equals(tagName, this.openElements.GetLast()))
				{
					throw new ConnectionException(ErrUnbalanced, "Unbalanced element tag: " + tagName);
				}
				this.openElements.TrimTo(this.openElements.GetCount() - 1);
				ElementList scope = (ElementList)this.namespaceScopes.GetItem(this.namespaceScopes.GetCount() - 1);
				if (scope != null)
				{
					for (int i = 0; i < scope.GetCount(); i++)
					{
						XmlAttribute ns = (XmlAttribute)scope.GetItem(i);
						this.OnPrefixEnd(ns.GetValue());
					}
				}
			}
			// The scope is popped and the default namespace looked up again, so declarations on
			// this element stop applying after its end tag.
			this.PopNamespaceScope();
			this.defaultNamespace = this.FindNamespace("");
			this.parseState.Options.SetCapacity(0);
		}

		private void EndComment()
		{
			this.FlushText(FlushAsText);
			this.OnCommentText(this.parseState.Options.ToText());
			this.parseState.Options.SetCapacity(0);
		}

		private void EndProcessingInstruction()
		{
			this.FlushText(FlushAsText);
			string text = this.parseState.Options.ToText();
			int num = text.IndexOf(' ');
			if (num > -1)
			{
				string rest = EncodingHelper.SubstringFrom(text, num + 1);
				// Pairs like name="v", name='v' or name=v are taken from the text after the first
				// space. An encoding pair also changes the charset used for later output.
				MatchEnumerator matches = XmlParser.AttributePattern.b(rest);
				if (matches.IsFinished())
				{
					do
					{
						string name = matches.GetGroupValue(1);
						string value = matches.GetGroupValue(3);
						if (EncodingHelper.EqualsIgnoreCaseText(name, "encoding"))
						{
							this.SetCulture(value);
						}
						this.attributes.Add(new PropertyEntry(name, "", "", value));
					}
					while (matches.MoveNext());
				}
			}
			this.OnCdata(text);
			// These pseudo-attributes exist only while the instruction event runs.
			this.attributes.Clear();
			this.parseState.Options.SetCapacity(0);
		}

		private void EndDeclaration()
		{
			this.FlushText(FlushAsText);
			this.OnDeclaration(this.parseState.Options.ToText());
			this.parseState.Options.SetCapacity(0);
		}

		private void EndCData()
		{
			this.OnDocType(this.parseState.Options.ToText().Trim(), base.charBuffer.ToText());
			// Only a "CDATA" section adds its body to the node's text. Other bracketed sections
			// are only reported.
			if (this.buildDom && string.Equals(this.parseState.Options.ToText(), "CDATA") && this.rootNode != null)
			{
				this.rootNode.text.AppendBuilder(base.charBuffer);
			}
			this.parseState.Options.SetCapacity(0);
			base.charBuffer.SetCapacity(0);
		}

		/// <summary>
		/// A cached name is checked against the scopes now in force and is re-registered if the
		/// prefix resolves to a different URI.
		/// </summary>
		private NodeName ResolveElementName(string qualifiedName)
		{
			NodeName name = this.LookupName(qualifiedName);
			if (name != null)
			{
				string uri = this.GetElementNamespace(name.namespaceUri);
				if (!string.Equals(uri, name.localName))
				{
					name = this.GetOrAddName(qualifiedName, name.namespaceUri, name.prefix, uri);
				}
			}
			else
			{
				// With no colon, IndexOf gives -1, so the whole string is the local name and the
				// prefix is "".
				int num = qualifiedName.IndexOf(':');
				string localName = EncodingHelper.SubstringFrom(qualifiedName, num + 1);
				string prefix = "";
				if (num > 0)
				{
					prefix = EncodingHelper.Substring(qualifiedName, 0, num);
				}
				string uri2 = this.GetElementNamespace(prefix);
				name = this.GetOrAddName(qualifiedName, prefix, localName, uri2);
			}
			return name;
		}

		/// <summary>
		/// With flag bit two set, an unknown prefix is passed to k and resolves to "" instead of
		/// throwing.
		/// </summary>
		private string GetElementNamespace(string prefix)
		{
			XmlAttribute ns = this.FindNamespace(prefix);
			if (ns == null)
			{
				ConnectionException ex = new ConnectionException(ErrIndexOutOfRange, "Unknown element prefix (can't find namespace).");
				if (!this.GetFlagBitTwo())
				{
					throw ex;
				}
				this.ReportResult(ex);
				return "";
			}
			return ns.GetValue();
		}

		/// <summary>
		/// An attribute without a prefix has no namespace. Unknown prefixes throw unless flag bit
		/// one is set.
		/// </summary>
		private string GetAttributeNamespace(string prefix)
		{
			if (prefix == null || prefix.Length == 0)
			{
				return "";
			}
			XmlAttribute ns = this.FindNamespace(prefix);
			if (ns == null)
			{
				ConnectionException ex = new ConnectionException(ErrUnknownAttrPrefix, "Unknown attribute prefix (can't find namespace).");
				if (!this.GetFlagBitOne())
				{
					throw ex;
				}
				this.ReportResult(ex);
				return "";
			}
			return ns.GetValue();
		}

		private NodeName LookupName(string qualifiedName)
		{
			return (NodeName)this.nameTable[qualifiedName];
		}

		/// <summary>
		/// Names with a namespace are stored under "qname:uri" and also under the bare qname. For
		/// example, "a:b" in "urn:x" is stored under "a:b:urn:x" and "a:b", so a later lookup by
		/// qname finds the latest binding.
		/// </summary>
		internal NodeName GetOrAddName(string qualifiedName, string prefix, string localName, string uri)
		{
			string key = qualifiedName;
			if (uri != null && uri.Length > 0)
			{
				key = key + ":" + uri;
			}
			NodeName name = (NodeName)this.nameTable[key];
			if (name == null || !string.Equals(name.localName, uri))
			{
				name = new NodeName(prefix, localName, uri, qualifiedName);
				this.nameTable[key] = name;
				if (uri != null && uri.Length > 0)
				{
					this.nameTable[qualifiedName] = name;
				}
			}
			return name;
		}

		private void PopNamespaceScope()
		{
			if (this.namespaceScopes.GetCount() > 0)
			{
				this.namespaceScopes.TrimTo(this.namespaceScopes.GetCount() - 1);
			}
		}

		private void PushNamespaceScope()
		{
			this.namespaceScopes.Add(null);
		}

		private void AddScopedNamespace(XmlAttribute ns)
		{
			int index = this.namespaceScopes.GetCount() - 1;
			ElementList scope = (ElementList)this.namespaceScopes.GetItem(index);
			if (scope == null)
			{
				scope = new ElementList();
				this.namespaceScopes.InsertBefore(scope, index);
			}
			scope.Add(ns);
		}

		/// <summary>
		/// Scopes are searched from the innermost outward, so an inner declaration hides an outer
		/// one with the same prefix. A null prefix is treated as "".
		/// </summary>
		private XmlAttribute FindNamespace(string prefix)
		{
			prefix = ((prefix != null) ? prefix : "");
			int num = this.namespaceScopes.GetCount() - 1;
			while (num >= 0)
			{
				ElementList scope = (ElementList)this.namespaceScopes.GetItem(num);
				if (scope != null)
				{
					for (int i = 0; i < scope.GetCount(); i++)
					{
						XmlAttribute ns = (XmlAttribute)scope.GetItem(i);
						if (string.Equals(prefix, ns.GetName()))
						{
							return ns;
						}
					}
				}
				num--;
			}
			return null;
		}

		private NodeName ResolveAttributeName(string qualifiedName)
		{
			NodeName name = this.LookupName(qualifiedName);
			if (name != null && !string.Equals(name.namespaceUri, "xml"))
			{
				string uri = this.GetAttributeNamespace(name.namespaceUri);
				if (!string.Equals(uri, name.localName))
				{
					name = this.GetOrAddName(qualifiedName, name.namespaceUri, name.prefix, uri);
				}
			}
			else
			{
				string localName = qualifiedName;
				string uri2 = "";
				string prefix = "";
				int num = qualifiedName.IndexOf(':');
				if (num > 0)
				{
					prefix = EncodingHelper.Substring(qualifiedName, 0, num);
					// The "xml" prefix is bound implicitly and never needs a declaration.
					if (string.Equals(prefix, "xml"))
					{
						uri2 = "http://www.w3.org/XML/1998/namespace";
					}
					localName = EncodingHelper.SubstringFrom(qualifiedName, num + 1);
				}
				if (uri2.Length == 0)
				{
					uri2 = this.GetAttributeNamespace(prefix);
				}
				name = this.GetOrAddName(qualifiedName, prefix, localName, uri2);
			}
			return name;
		}

		/// <summary>
		/// Every character is added to the text and capture buffers and counted in charsRead before it is
		/// parsed, so node offsets index into the text buffer.
		/// </summary>
		protected internal virtual void AppendChar(char c)
		{
			if (this.textBuffer != null)
			{
				this.textBuffer.AppendChar(c);
			}
			if (this.captureBuffer != null)
			{
				this.captureBuffer.AppendChar(c);
			}
			this.charsRead++;
			this.ProcessChar(c);
		}

		private void ProcessTextChar(char c)
		{
			switch (c)
			{
			case '&':
				this.entityBuffer.SetCapacity(0);
				this.tokenizerState = StateTextEntity;
				break;
			case '<':
				this.FlushText(FlushTrailingWhitespace);
				this.parseState.Options.SetCapacity(0);
				this.tokenizerState = StateTagOpen;
				break;
			case '\n':
				this.AppendTextChar(c);
				if (this.parseState.IsClosed)
				{
					this.FlushText(FlushLine);
				}
				break;
			default:
				this.AppendTextChar(c);
				break;
			}
		}

		private bool ProcessTagNameChar(char c)
		{
			if (this.IsNameChar(c))
			{
				this.parseState.Options.AppendChar(c);
				return true;
			}
			if (c == '!')
			{
				this.parseState.Options.SetCapacity(0);
				this.FlushText(FlushAsText);
				this.tokenizerState = StateMarkupDeclaration;
				return true;
			}
			if (c == '?')
			{
				this.parseState.Options.SetCapacity(0);
				this.FlushText(FlushAsText);
				this.tokenizerState = StateProcessingInstruction;
				return true;
			}
			// '/' starts an end tag only when it comes straight after '<'. Inside a name it falls
			// through and ends the name.
			if (c == '/' && this.parseState.Delimiter == '<')
			{
				this.tokenizerState = StateEndTagStart;
				return true;
			}
			// While inside a SCRIPT element, anything after '<' that is not markup is put back as
			// literal text, and the ending character is replayed in text state.
			if (this.parseState.IsReady)
			{
				this.AppendTextChar('<');
				this.AppendText(this.parseState.Options.ToText());
				this.tokenizerState = StateText;
				this.ProcessChar(c);
				return false;
			}
			if (!this.IsValidName(this.parseState.Options))
			{
				this.AppendTextChar('<');
				this.AppendText(this.parseState.Options.ToText());
				this.tokenizerState = StateText;
				this.ProcessChar(c);
				return false;
			}
			this.StartElementName();
			if (c == '>')
			{
				if (this.parseState.Delimiter == '/')
				{
					this.CloseEmptyElement();
				}
				else
				{
					this.StartElement(XmlParser.nonEmptyElement);
				}
				this.tokenizerState = StateAfterTag;
			}
			else
			{
				this.tokenizerState = StateInTag;
			}
			return true;
		}

		private void ProcessChar(char c)
		{
			switch (this.tokenizerState)
			{
			// Whitespace after a tag is held back. It is reported as a whitespace event before the
			// next markup, or before text unless PreserveWhitespace is set, in which case it stays
			// as text.
			case StateAfterTag:
				if (this.IsWhitespace(c))
				{
					this.AppendTextChar(c);
					break;
				}
				if (c == '<' || !this.preserveWhitespace)
				{
					this.FlushText(FlushAsWhitespace);
				}
				this.tokenizerState = StateText;
				this.ProcessTextChar(c);
				break;
			case StateText:
				this.ProcessTextChar(c);
				break;
			case StateTextEntity:
				if (this.IsNameChar(c) || c == '#')
				{
					this.entityBuffer.AppendChar(c);
					break;
				}
				// While capturing, the entity is kept raw and is never decoded.
				if (!this.IsCapturing())
				{
					this.ResolveEntity(c);
					this.AppendText(this.entityText.ToText());
					// Decoded text that ends in whitespace is flushed as character data now. A
					// later trailing-whitespace flush would otherwise split it off as a whitespace
					// event.
					if (this.entityText.Capacity > 0 && this.IsWhitespace(this.entityText[this.entityText.Capacity - 1]))
					{
						this.FlushText(FlushAsText);
					}
				}
				else
				{
					this.AppendTextChar('&');
					this.AppendText(this.entityBuffer.ToText());
					this.AppendTextChar(c);
					this.entityBuffer.SetCapacity(0);
				}
				this.tokenizerState = StateText;
				// Any terminator other than ';' belongs to the surrounding text, so it is
				// processed again in the new state. ';' itself is consumed.
				if (c != ';')
				{
					this.ProcessChar(c);
					return;
				}
				break;
			case StateUnquotedEntity:
				if (this.IsNameChar(c) || c == '#')
				{
					this.entityBuffer.AppendChar(c);
					break;
				}
				this.ResolveEntity(c);
				this.parseState.Options.AppendString(this.entityText.ToText());
				this.tokenizerState = StateUnquotedValue;
				if (c != ';')
				{
					this.ProcessChar(c);
					return;
				}
				break;
			case StateSingleQuotedEntity:
				if (this.IsNameChar(c) || c == '#')
				{
					this.entityBuffer.AppendChar(c);
					break;
				}
				if (!this.IsCapturing())
				{
					this.ResolveEntity(c);
					this.parseState.Options.AppendString(this.entityText.ToText());
				}
				else
				{
					this.parseState.Options.AppendString("&");
					this.parseState.Options.AppendString(this.entityBuffer.ToText());
					this.parseState.Options.AppendChar(c);
					this.entityBuffer.SetCapacity(0);
				}
				this.tokenizerState = StateSingleQuotedValue;
				if (c != ';')
				{
					this.ProcessChar(c);
					return;
				}
				break;
			case StateDoubleQuotedEntity:
				if (this.IsNameChar(c) || c == '#')
				{
					this.entityBuffer.AppendChar(c);
					break;
				}
				this.ResolveEntity(c);
				this.parseState.Options.AppendString(this.entityText.ToText());
				this.tokenizerState = StateDoubleQuotedValue;
				if (c != ';')
				{
					this.ProcessChar(c);
					return;
				}
				break;
			case StateProcessingInstruction:
				if (c == '>' && this.parseState.Delimiter == '?')
				{
					if (this.parseState.Options.Capacity > 0)
					{
						// The '?' of "?>" was appended to the text before '>' arrived, so it is
						// removed before the instruction is reported.
						this.parseState.Options.SetCapacity(this.parseState.Options.Capacity - 1);
					}
					this.EndProcessingInstruction();
					this.tokenizerState = StateAfterTag;
				}
				else
				{
					this.parseState.Options.AppendChar(c);
				}
				break;
			case StateCommentStart:
				if (c == '-')
				{
					this.parseState.Options.SetCapacity(0);
					this.tokenizerState = StateComment;
				}
				else
				{
					this.tokenizerState = StateDeclaration;
					this.parseState.Options.AppendChar(c);
				}
				break;
			case StateComment:
				if (c == '-')
				{
					this.tokenizerState = StateCommentDash;
				}
				else
				{
					this.parseState.Options.AppendChar(c);
				}
				break;
			case StateCommentDash:
				if (c == '-')
				{
					if (!this.IsCapturing())
					{
						// Without capture, the comment is reported as soon as "--" is seen. With
						// capture, it is reported at the final '>', so the captured text holds the
						// whole comment.
						this.EndComment();
					}
					this.tokenizerState = StateCommentEnd;
				}
				else
				{
					// A single '-' did not end the comment. The '-' held in Delimiter is put back
					// together with this character.
					this.parseState.Options.AppendChar(this.parseState.Delimiter);
					this.parseState.Options.AppendChar(c);
					this.tokenizerState = StateComment;
				}
				break;
			case StateCommentEnd:
				// HTML-style comments allow "--" to open a further comment and allow whitespace
				// before '>'. Strict mode accepts only '>' after "--".
				if (this.htmlComments)
				{
					if (c == '-')
					{
						this.tokenizerState = StateCommentStart;
						break;
					}
					if (char.IsWhiteSpace(c))
					{
						break;
					}
				}
				if (c != '>')
				{
					throw new ConnectionException(ErrInvalidMarkup, "Invalid XML: extra characters in comment declaration.");
				}
				if (this.IsCapturing())
				{
					this.EndComment();
				}
				this.tokenizerState = StateAfterTag;
				break;
			case StateCDataStart:
				if (c == '[')
				{
					this.tokenizerState = StateCData;
				}
				else if (c == '>' && this.parseState.Delimiter == ']')
				{
					// Drops the ']' that was appended just before '>'.
					this.parseState.Options.SetCapacity(this.parseState.Options.Capacity - 1);
					this.EndCData();
					this.tokenizerState = StateText;
				}
				else
				{
					this.parseState.Options.AppendChar(c);
				}
				break;
			case StateCData:
				if (c == '>' && this.parseState.Delimiter == ']' && this.charBeforeLast == ']')
				{
					// At "]]>" the two ']' were already appended to the CDATA body, so they are
					// cut here. For example, "<![CDATA[a]]>" leaves "a]]" in the buffer, and this
					// trims it to "a".
					base.charBuffer.SetCapacity(base.charBuffer.Capacity - 2);
					this.EndCData();
					this.tokenizerState = StateText;
				}
				else
				{
					base.charBuffer.AppendChar(c);
				}
				break;
			case StateMarkupDeclaration:
				if (c == '[')
				{
					this.tokenizerState = StateCDataStart;
				}
				else if (c == '-')
				{
					this.parseState.Options.AppendChar(c);
					this.tokenizerState = StateCommentStart;
				}
				else if (c == '>')
				{
					this.tokenizerState = StateAfterTag;
				}
				else
				{
					this.tokenizerState = StateDeclaration;
					this.parseState.Options.AppendChar(c);
				}
				break;
			case StateDeclaration:
				if (c == '>')
				{
					this.tokenizerState = StateAfterTag;
					this.EndDeclaration();
					break;
				}
				if (c == '[')
				{
					this.tokenizerState = StateDeclarationBracket;
				}
				else if (c == '"')
				{
					this.tokenizerState = StateDeclarationDoubleQuote;
				}
				else if (c == '\'')
				{
					this.tokenizerState = StateDeclarationSingleQuote;
				}
				this.parseState.Options.AppendChar(c);
				break;
			case StateDeclarationBracket:
				if (c == ']')
				{
					this.tokenizerState = StateDeclaration;
				}
				this.parseState.Options.AppendChar(c);
				break;
			case StateDeclarationSingleQuote:
				if (c == '\'')
				{
					this.tokenizerState = StateDeclaration;
				}
				this.parseState.Options.AppendChar(c);
				break;
			case StateDeclarationDoubleQuote:
				if (c == '"')
				{
					this.tokenizerState = StateDeclaration;
				}
				this.parseState.Options.AppendChar(c);
				break;
			case StateTagOpen:
				// charsRead has already counted both '<' and the current character, so charsRead - 2 is the
				// zero-based offset of '<'. For example, in "ab<c" at 'c', charsRead is 4 and the tag
				// starts at offset 2. This offset becomes the start offset of the node built
				// later.
				this.parseState.Count = this.charsRead - 2;
				// '<' followed by something that cannot start a name or markup is literal text,
				// and the character is replayed as text.
				if (!this.IsNameStartChar(c) && c != '/' && c != '?' && c != '!')
				{
					this.AppendTextChar('<');
					this.tokenizerState = StateText;
					this.ProcessChar(c);
					return;
				}
				this.tokenizerState = StateTagName;
				if (!this.ProcessTagNameChar(c))
				{
					return;
				}
				break;
			case StateTagName:
				if (!this.ProcessTagNameChar(c))
				{
					return;
				}
				break;
			case StateInTag:
				// A '/' inside a tag is skipped here. Whether the element is empty is decided when
				// '>' arrives, by checking whether the previous character was '/'.
				if (this.IsWhitespace(c) || c == '/')
				{
					break;
				}
				if (c == '>')
				{
					if (this.parseState.Delimiter == '/')
					{
						this.CloseEmptyElement();
					}
					else
					{
						this.StartElement(XmlParser.nonEmptyElement);
					}
					this.tokenizerState = StateAfterTag;
					break;
				}
				this.parseState.Options.AppendChar(c);
				this.tokenizerState = StateAttributeName;
				break;
			case StateAttributeName:
				if (this.IsWhitespace(c) || c == '>' || c == '=' || c == '/')
				{
					this.EndAttributeName();
					if (this.IsWhitespace(c))
					{
						this.tokenizerState = StateAfterAttributeName;
						break;
					}
					// '>' or '/' right after a name means an attribute without a value, which is
					// stored with an empty value.
					if (c != '=')
					{
						this.EndAttribute();
					}
					if (c == '>')
					{
						if (this.parseState.Delimiter == '/')
						{
							this.CloseEmptyElement();
						}
						else
						{
							this.StartElement(XmlParser.nonEmptyElement);
						}
						this.tokenizerState = StateAfterTag;
						break;
					}
					this.tokenizerState = ((c == '=') ? StateBeforeAttributeValue : StateInTag);
				}
				else
				{
					this.parseState.Options.AppendChar(c);
				}
				break;
			case StateAfterAttributeName:
				if (this.IsWhitespace(c))
				{
					break;
				}
				switch (c)
				{
				case '>':
					this.EndAttribute();
					if (this.parseState.Delimiter == '/')
					{
						this.CloseEmptyElement();
					}
					else
					{
						this.StartElement(XmlParser.nonEmptyElement);
					}
					this.tokenizerState = StateAfterTag;
					break;
				case '=':
					this.tokenizerState = StateBeforeAttributeValue;
					break;
				default:
					this.EndAttribute();
					this.parseState.Options.AppendChar(c);
					this.tokenizerState = StateAttributeName;
					break;
				}
				break;
			case StateBeforeAttributeValue:
				if (this.IsWhitespace(c))
				{
					break;
				}
				switch (c)
				{
				case '>':
					// '>' where a value is expected is an error under validation. Otherwise the
					// attribute gets an empty value.
					if (this.validateElements)
					{
						throw new ConnectionException(ErrInvalidMarkup, "Invalid XML markup.");
					}
					this.EndAttribute();
					if (this.parseState.Delimiter == '/')
					{
						this.CloseEmptyElement();
					}
					else
					{
						this.StartElement(XmlParser.nonEmptyElement);
					}
					this.tokenizerState = StateAfterTag;
					break;
				case '\'':
					this.tokenizerState = StateSingleQuotedValue;
					break;
				case '"':
					this.tokenizerState = StateDoubleQuotedValue;
					break;
				case '&':
					this.entityBuffer.SetCapacity(0);
					this.tokenizerState = StateUnquotedEntity;
					break;
				default:
					this.parseState.Options.AppendChar(c);
					this.tokenizerState = StateUnquotedValue;
					break;
				}
				break;
			case StateUnquotedValue:
				if (c == '&')
				{
					this.entityBuffer.SetCapacity(0);
					this.tokenizerState = StateUnquotedEntity;
				}
				else if (this.IsWhitespace(c) || c == '>')
				{
					if (c == '>' && this.parseState.Delimiter == '/')
					{
						// In an unquoted value ended by "/>", the '/' was taken into the value.
						// For example, a=b/> gives "b" rather than "b/".
						this.parseState.Options.SetCapacity(this.parseState.Options.Capacity - 1);
					}
					this.EndAttribute();
					if (c == '>')
					{
						if (this.parseState.Delimiter == '/')
						{
							this.CloseEmptyElement();
						}
						else
						{
							this.StartElement(XmlParser.nonEmptyElement);
						}
						this.tokenizerState = StateAfterTag;
						break;
					}
					this.tokenizerState = StateInTag;
				}
				else
				{
					this.parseState.Options.AppendChar(c);
				}
				break;
			case StateSingleQuotedValue:
				switch (c)
				{
				case '&':
					this.entityBuffer.SetCapacity(0);
					this.tokenizerState = StateSingleQuotedEntity;
					break;
				case '\'':
					this.EndAttribute();
					this.tokenizerState = StateInTag;
					break;
				default:
					this.parseState.Options.AppendChar(c);
					break;
				}
				break;
			case StateDoubleQuotedValue:
				switch (c)
				{
				case '&':
					this.entityBuffer.SetCapacity(0);
					this.tokenizerState = StateDoubleQuotedEntity;
					break;
				case '"':
					this.EndAttribute();
					this.tokenizerState = StateInTag;
					break;
				default:
					this.parseState.Options.AppendChar(c);
					break;
				}
				break;
			case StateEndTagStart:
				// "</" followed by a non-name character is not an end tag, so it goes back into
				// the text.
				if (this.parseState.Delimiter == '/' && !this.IsNameStartChar(c))
				{
					this.AppendText("</");
					this.tokenizerState = StateText;
					this.ProcessChar(c);
				}
				else if (this.IsNameChar(c))
				{
					this.parseState.Options.AppendChar(c);
				}
				else
				{
					this.tokenizerState = StateEndTagName;
					this.ProcessChar(c);
				}
				break;
			case StateEndTagName:
				if (!this.IsWhitespace(c))
				{
					if (!this.IsValidName(this.parseState.Options))
					{
						this.AppendText("</");
						this.AppendText(this.parseState.Options.ToText());
						this.tokenizerState = StateText;
						this.ProcessChar(c);
						return;
					}
					this.EndElement(XmlParser.nonEmptyElement);
					// Characters between the end tag name and '>' are accepted only without
					// validation.
					this.tokenizerState = ((c != '>') ? StateAfterEndTag : StateAfterTag);
				}
				break;
			case StateAfterEndTag:
				// Without validation, anything up to '>' after an end tag name is skipped.
				if (this.validateElements)
				{
					throw new ConnectionException(ErrInvalidMarkup, "Invalid XML markup.");
				}
				if (c == '>')
				{
					this.tokenizerState = StateText;
				}
				break;
			}
			// Delimiter always holds the previous character and charBeforeLast the one before it,
			// once this character is handled. The "?>", "]]>", "/>" and "--" checks rely on this.
			// Branches that hand a character on to a recursive ProcessChar return right after it,
			// so this shift is not done twice for one character.
			this.charBeforeLast = this.parseState.Delimiter;
			this.parseState.Delimiter = c;
			if (this.parseState.HasValue)
			{
				this.ThrowPendingErrors();
			}
		}

		public virtual void OnCharacterData(string text)
		{
			if (this.parseState.Details != null)
			{
				this.parseState.Details.uf(EncodingHelper.EncodeWithCharset(text, this.GetSigningCertificate()));
			}
		}

		public virtual void OnNamespace(string prefix, string uri)
		{
			if (this.parseState.Details != null)
			{
				this.parseState.Details.g(prefix, uri);
			}
		}

		public virtual void OnPrefixEnd(string text)
		{
			if (this.parseState.Details != null)
			{
				this.parseState.Details.uZ(text);
			}
		}

		public virtual void OnWhitespace(string text)
		{
			if (this.parseState.Details != null)
			{
				this.parseState.Details.Qi(text);
			}
		}

		public virtual void OnPiData(string name, TextBuffer3 buffer)
		{
			if (this.parseState.Details != null)
			{
				// The text goes out in a one-element array so the listener can overwrite it. The
				// result is copied back into the buffer.
				string[] value = new string[1];
				value[0] = buffer.ToText();
				this.parseState.Details.M(name, value);
				buffer.SetCapacity(0);
				buffer.AppendString(value[0]);
			}
		}

		public virtual void OnElementStart(string namespaceUri, string localName, string qualifiedName, bool isEmpty)
		{
			if (this.parseState.Details != null)
			{
				this.parseState.Details.B(namespaceUri, localName, qualifiedName, isEmpty);
			}
		}

		public virtual void OnElementEnd(string namespaceUri, string localName, string qualifiedName, bool isEmpty)
		{
			if (this.parseState.Details != null)
			{
				this.parseState.Details.Y(namespaceUri, localName, qualifiedName, isEmpty);
			}
		}

		public virtual void OnCdata(string text)
		{
			if (this.parseState.Details != null)
			{
				this.parseState.Details.QQ(text);
			}
		}

		public virtual void OnCommentText(string text)
		{
			if (this.parseState.Details != null)
			{
				this.parseState.Details.uV(text);
			}
		}

		public virtual void OnDocType(string name, string text)
		{
			if (this.parseState.Details != null)
			{
				this.parseState.Details.e(name, text);
			}
		}

		public virtual void OnDeclaration(string text)
		{
			if (this.parseState.Details != null)
			{
				this.parseState.Details.Qu(text);
			}
		}

		public override void OnResult(int code, string text)
		{
			if (this.parseState.Details != null)
			{
				this.parseState.Details.O(code, text);
			}
		}

		/// <summary>
		/// Named arguments for StartElement and EndElement.
		/// </summary>
		private static bool emptyElement = true;

		private static bool nonEmptyElement = false;

		private static ListingPatternParser AttributePattern = new ListingPatternParser("(\\w*)=(\"|')?((?:(?<=')[^']*)|(?:(?<=\")[^\"]*)|[\\w]*)\\2?");

		// The other names its callers use for the members above.

		public void wf(string xpath) { ValidateXPath(xpath); }
		public void setAnsXmlPath(string xpath) { ValidateXPath(xpath); }
		public bool isValidPath(string xpath) { return ExistsNode(xpath); }
		public string getTagValue() { return GetNodeTextCache(); }
		public string Os() { return GetNodeTextCache(); }
		public int getAnsXMLNodesCount() { return GetNodeIndex(); }
		public int Od() { return GetNodeIndex(); }
		public ElementList Ql() { return GetChildNodes(); }
		public string OQ() { return GetNodeName(); }
		public void SelectPath(string xpath) { ValidateXPath(xpath); }
		public bool HasPath(string xpath) { return ExistsNode(xpath); }
		public bool wt(string xpath) { return ExistsNode(xpath); }
		public string GetValue() { return GetNodeTextCache(); }
		public string H(string name) { return GetAttributeValueByName(name); }
		public ElementList GetNodeList() { return GetChildNodes(); }
		public virtual void Reset() { ResetParser(); }
		public string b(string setting) { return GetConfigValue(setting); }
	}
}
