using System;
using System.IO;

namespace shared30l
{
	internal sealed partial class Archive : ExpectSession
	{
		public const int DefaultBufferSize = 10000;
		public const int ErrorUnbalancedTag = 201;
		public const int ErrorInvalidIndex = 202;
		public const int ErrorUnknownAttributePrefix = 203;
		public const int ErrorInvalidCharacter = 204;
		public const int ErrorInvalidEndState = 205;
		public const int ErrorUnbalancedElements = 206;
		public const int ErrorInvalidXPath = 207;
		public const int ErrorInvalidAttribute = 208;
		public const int ErrorInvalidEntity = 209;
		public const int ErrorDomUnavailable = 210;
		public const int MaxErrorCode = 10201;
		private const int FlushNone = 0;
		private const int FlushText = 1;
		private const int FlushEnd = 2;
		private const int FlushAll = 3;
		private const int State0 = 0;
		private const int State1 = 1;
		private const int State2 = 2;
		private const int State3 = 3;
		private const int State4 = 4;
		private const int State5 = 5;
		private const int State6 = 6;
		private const int State7 = 7;
		private const int State8 = 8;
		private const int State9 = 9;
		private const int State10 = 10;
		private const int State11 = 11;
		private const int State12 = 12;
		private const int State13 = 13;
		private const int State29 = 29;
		private const int State14 = 14;
		private const int State15 = 15;
		private const int State16 = 16;
		private const int State17 = 17;
		private const int State18 = 18;
		private const int State19 = 19;
		private const int State20 = 20;
		private const int State30 = 30;
		private const int State31 = 31;
		private const int State21 = 21;
		private const int State22 = 22;
		private const int State23 = 23;
		private const int State24 = 24;
		private const int State25 = 25;
		private const int State26 = 26;
		private const int State27 = 27;
		private const int State28 = 28;
		private const int AttributePrefixFlag = 1;
		private const int ElementPrefixFlag = 2;

		private static bool SelfClosing = true;
		private static bool NotSelfClosing = false;

		private NamespaceDeclaration2 emptyNamespace = new NamespaceDeclaration2("", "");
		private int state = 0;
		private char lastChar = '\0';
		private char quoteChar = '\0';
		private OutputBuffer textBuffer = null;
		private OutputBuffer entityBuffer = null;
		private OutputBuffer tokenBuffer = null;
		private OutputBuffer auxBuffer = null;
		protected internal OutputBuffer contentCache = null;
		private string currentTag = null;
		private string attributeName = null;
		private bool validate = false;
		private bool buildDom = false;
		private bool htmlComments = false;
		protected internal StringList openTags = null;
		protected internal StringList namespaceScopes = null;
		protected internal StringList namespaces = null;
		protected internal AttributeMap nameCache = new AttributeMap();
		private bool collectNamespaces = true;
		private string currentXPath = "";
		private bool resolveXPathOnSet = true;
		protected internal StringList attributes = null;
		protected internal XPathNode buildNode = null;
		protected internal XPathNode selectedNode = null;
		private NamespaceDeclaration2 currentDefaultNamespace = null;
		private string extraNameChars = "";
		private string extraWhitespaceChars = "";
		private int flags = 0;
		private bool resolveEntities = true;
		private bool inScript = false;
		internal int position = 0;
		private int tagStart = 0;
		private IParserEvents events = null;
		internal int lineNumber = 1;
		internal int columnNumber = 0;
		internal int markOffset = 0;
		internal string dataSourceName = "string-data";
		internal string sourceText = "";
		private string tagFilter = null;
		private static Ms attributePattern = new Ms("(\\w*)=(\"|')?((?:(?<=')[^']*)|(?:(?<=\")[^\"]*)|[\\w]*)\\2?");

		public Archive(object eventSink, object config) : base(config)
		{
			if (eventSink is IParserEvents)
			{
				events = (IParserEvents)eventSink;
			}
			contentCache = new OutputBuffer();
			this.Initialize();
		}

		public void SetEventSink(object eventSink)
		{
			if (eventSink is IParserEvents)
			{
				events = (IParserEvents)eventSink;
			}
		}

		protected internal override string ConfigureFromQuery(KeyValueSetting setting)
		{
			if (setting.MatchesKey("IgnoreBadAttributePrefixes"))
			{
				if (setting.IsKeyOnly())
				{
					return ODataQueryWriter.ConcatValues(CryptoProviderBase.emptyString, (object)this.GetIgnoreBadAttributePrefixes(), 833, 857);
				}
				this.SetIgnoreBadAttributePrefixes(setting.ParseBool());
			}
			else if (setting.MatchesKey("IgnoreBadElementPrefixes"))
			{
				if (setting.IsKeyOnly())
				{
					return ODataQueryWriter.ConcatValues(CryptoProviderBase.emptyString, (object)this.GetIgnoreBadElementPrefixes(), 365, 373);
				}
				this.SetIgnoreBadElementPrefixes(setting.ParseBool());
			}
			else if (setting.MatchesKey("CacheContent"))
			{
				if (setting.IsKeyOnly())
				{
					return ODataQueryWriter.ConcatValues(CryptoProviderBase.emptyString, (object)this.GetCacheContent(), 374, 366);
				}
				this.SetCacheContent(setting.ParseBool());
			}
			else if (setting.MatchesKey("HTMLComments"))
			{
				if (setting.IsKeyOnly())
				{
					return ODataQueryWriter.ConcatValues(CryptoProviderBase.emptyString, (object)htmlComments, 526, 534);
				}
				htmlComments = setting.ParseBool();
			}
			else if (setting.MatchesKey("ResolveXPathOnSet"))
			{
				if (setting.IsKeyOnly())
				{
					return ODataQueryWriter.ConcatValues(CryptoProviderBase.emptyString, (object)resolveXPathOnSet, 150, 142);
				}
				resolveXPathOnSet = setting.ParseBool();
			}
			else
			{
				return base.ConfigureFromQuery(setting);
			}
			return CryptoProviderBase.emptyString;
		}

		public bool GetResolveXPathOnSet()
		{
			return resolveXPathOnSet;
		}

		public void SetResolveXPathOnSet(bool value)
		{
			resolveXPathOnSet = value;
		}

		public void Configure(string value)
		{
			currentDefaultNamespace.SetValue(value);
		}

		public void SetIgnoreBadAttributePrefixes(bool value)
		{
			flags = value ? flags | 1 : flags & -2;
		}

		public bool GetIgnoreBadAttributePrefixes()
		{
			return (flags & 1) != 0;
		}

		public void SetIgnoreBadElementPrefixes(bool value)
		{
			flags = value ? flags & -3 : flags | 2;
		}

		public bool GetIgnoreBadElementPrefixes()
		{
			return (flags & 2) != 0;
		}

		public void SetCollectNamespaces(bool value)
		{
			collectNamespaces = value;
		}

		private void Initialize()
		{
			textBuffer = new OutputBuffer();
			entityBuffer = new OutputBuffer(16);
			tokenBuffer = new OutputBuffer(16);
			auxBuffer = new OutputBuffer(16);
			openTags = new StringList();
			namespaceScopes = new StringList();
			attributes = new StringList();
			namespaces = new StringList();
			this.ResetState();
		}

		private void ResetState()
		{
			state = 0;
			lastChar = ' ';
			quoteChar = ' ';
			inScript = false;
			textBuffer.h(0);
			entityBuffer.h(0);
			tokenBuffer.h(0);
			auxBuffer.h(0);
			currentTag = "";
			attributeName = "";
			position = 0;
			tagStart = 0;
			FolderFilter.ClearList(openTags, 99, 12);
			FolderFilter.ClearList(namespaceScopes, 308, 347);
			buildNode = null;
			selectedNode = null;
			FolderFilter.ClearList(attributes, 372, 283);
			FolderFilter.ClearList(namespaces, 345, 310);
			currentDefaultNamespace = emptyNamespace;
			if (contentCache != null)
			{
				contentCache.h(0);
			}
			this.SetCharset("utf-8");
		}

		internal int GetAttributeCount()
		{
			return attributes.nU();
		}

		internal string GetAttributeName(int index)
		{
			PrefixedEntry entry = (PrefixedEntry)attributes.y(index);
			return entry.GetName();
		}

		internal string GetAttributeValue(int index)
		{
			PrefixedEntry entry = (PrefixedEntry)attributes.y(index);
			return entry.GetValue();
		}

		internal string FindAttributeValue(string name)
		{
			for (int i = 0; i < attributes.nU(); i++)
			{
				PrefixedEntry entry = (PrefixedEntry)attributes.y(i);
				if (StringChecks.p(entry.GetName(), name, 381, 286))
				{
					return entry.GetValue();
				}
			}
			return "";
		}

		public string GetAttribute(string name)
		{
			return this.FindAttributeValue(name);
		}

		public void EndInput()
		{
			this.CheckEndState(true);
		}

		public void Parse(string text)
		{
			this.Input(text);
		}

		public string LookupNamespace(string prefix)
		{
			if (selectedNode != null)
			{
				return selectedNode.LookupNamespace(prefix);
			}
			if (buildNode != null)
			{
				return buildNode.LookupNamespace(prefix);
			}
			return "";
		}

		public void ParseStream(ByteStream stream)
		{
			try
			{
				StreamReader reader = new StreamReader(stream);
				char[] buffer = new char[4096];
				int count;
				while ((count = Asn1Utf8String.ReadChars(reader, buffer, 0, buffer.Length, 647, 731)) > 0)
				{
					InputChars(buffer, 0, count);
				}
			}
			catch (IOException ex)
			{
				throw new ServiceException(ex, CryptoProviderBase.ErrorBadBlockSize, ServiceException.DescribeException(ex));
			}
		}

		public void ParseFile(string path)
		{
			TextReader reader = null;
			try
			{
				reader = NetworkHelper.CreateReader(new FileDataSource(path));
				char[] buffer = new char[10000];
				int count;
				while ((count = Asn1Utf8String.ReadChars(reader, buffer, 0, buffer.Length, 376, 292)) > 0)
				{
					for (int i = 0; i < count; i++)
					{
						this.ProcessChar(buffer[i]);
					}
					WaitRemaining();
				}
				if (buildNode != null)
				{
					this.SetXPath("/");
				}
			}
			catch (IOException ex)
			{
				throw new ServiceException(ex, CryptoProviderBase.ErrorBadPadding, "Could not parse XML file: " + ServiceException.DescribeException(ex));
			}
			finally
			{
				if (reader != null)
				{
					try
					{
						TypedValueNode.CloseReader(reader, 662, 707);
					}
					catch (IOException)
					{
					}
				}
			}
		}

		public void Reset()
		{
			this.ResetDocument();
		}

		public void LoadDocument(string path)
		{
			PackageReader reader = new PackageReader();
			reader.Load(this, path);
		}

		public void SaveDocument(string path)
		{
			if (!(buildDom && buildNode != null))
			{
				throw new ServiceException(Archive.ErrorDomUnavailable, "BuildDOM must have been enabled when parsing the file");
			}
			PackageWriter writer = new PackageWriter();
			writer.Save(this, path);
		}

		public void SetCacheContent(bool value)
		{
			contentCache = value ? new OutputBuffer(65536) : null;
		}

		public bool GetCacheContent()
		{
			return contentCache != null;
		}

		public StringList GetAttributes()
		{
			return selectedNode != null ? selectedNode.Attributes : attributes;
		}

		internal void AddAttribute(string localName, string namespaceUri, string prefix, string value)
		{
			Asn1Object.AddOrIndexOf(attributes, new PrefixedEntry(localName, namespaceUri, prefix, value), 319, 307);
		}

		public XPathNode GetChild(int index)
		{
			this.CheckChildIndex(index);
			return selectedNode.GetChildAt(index);
		}

		internal void CheckChildIndex(int index)
		{
			if (!(index >= 0 && index < selectedNode.GetChildCount()))
			{
				throw new ServiceException(202, "Invalid ElementIndex.");
			}
		}

		public StringList GetChildren()
		{
			if (selectedNode == null)
			{
				return new StringList();
			}
			return selectedNode.ToList();
		}

		public int GetChildCount()
		{
			if (selectedNode == null)
			{
				return 0;
			}
			return selectedNode.GetChildCount();
		}

		public NamespaceDeclaration2 GetNamespace(int index)
		{
			this.CheckNamespaceIndex(index);
			return (NamespaceDeclaration2)namespaces.y(index);
		}

		internal void CheckNamespaceIndex(int index)
		{
			if (!(index >= 0 && index < namespaces.nU()))
			{
				throw new ServiceException(202, "Invalid NamespaceIndex.");
			}
		}

		public StringList GetNamespaces()
		{
			return namespaces;
		}

		public int GetNamespaceCount()
		{
			return namespaces.nU();
		}

		public string GetExtraNameChars()
		{
			return extraNameChars;
		}

		public void AddExtraNameChars(string chars)
		{
			if (chars != null)
			{
				extraNameChars = extraNameChars + chars;
			}
		}

		public string GetExtraWhitespaceChars()
		{
			return extraWhitespaceChars;
		}

		public void AddExtraWhitespaceChars(string chars)
		{
			if (chars != null)
			{
				extraWhitespaceChars = extraWhitespaceChars + chars;
			}
		}

		public int GetFlags()
		{
			return flags;
		}

		public void IntToString(int value)
		{
			flags = value;
		}

		public bool GetResolveEntities()
		{
			return resolveEntities;
		}

		public void SetResolveEntities(bool value)
		{
			resolveEntities = value;
		}

		public bool GetBuildDom()
		{
			return buildDom;
		}

		public void SetBuildDom(bool value)
		{
			buildDom = value;
			if (value)
			{
				validate = true;
			}
		}

		public bool GetValidate()
		{
			return validate;
		}

		public void SetValidate(bool value)
		{
			validate = value;
		}

		public int GetOffset()
		{
			return position;
		}

		public void ParseDocument(string text, bool requireDom)
		{
			this.ParseDocument(text, requireDom, true);
		}

		public void ParseDocument(string text, bool requireDom, bool reset)
		{
			if (reset)
			{
				this.ResetDocument();
			}
			this.SetBuildDom(true);
			this.Input(text);
			this.CheckEndState(requireDom);
			this.SetXPath("/");
		}

		public void Input(string text)
		{
			int length = StringChecks.e(text, 381, 286);
			for (int i = 0; i < length; i++)
			{
				this.ProcessChar(Asn1Object.GetCharAt(text, i, 523, 519));
			}
		}

		public void InputChars(char[] buffer, int offset, int count)
		{
			if (buffer != null && offset >= 0)
			{
				if (offset + count > buffer.Length)
				{
					count = buffer.Length - offset;
				}
				for (int i = 0; i < count; i++)
				{
					this.ProcessChar(buffer[offset + i]);
				}
			}
		}

		public void Flush(bool flush)
		{
			if (flush)
			{
				this.ProcessPending(0);
			}
		}

		public void Restart(bool flush)
		{
			if (flush)
			{
				this.ProcessPending(0);
			}
			this.ResetState();
		}

		public void ResetDocument()
		{
			this.ProcessPending(0);
			this.ResetState();
			currentXPath = "";
			((CryptoProviderBase) this).SetLastError(null);
		}

		internal void CheckEndState(bool requireDom)
		{
			this.ProcessPending(2);
			if (validate && openTags.nU() > 0)
			{
				throw new ServiceException(206, "Document contains unbalanced elements.");
			}
			if (buildDom && requireDom && buildNode == null)
			{
				throw new ServiceException(Archive.ErrorDomUnavailable, "DOM tree unavailable: no XML markup was found in input text.");
			}
			if (!(state == 0 || state == 8))
			{
				throw new ServiceException(205, "Invalid end state for parser.");
			}
		}

		public string GetElementSource()
		{
			if (!(selectedNode != null && contentCache != null))
			{
				return "";
			}
			return this.GetCachedText(selectedNode.StartOffset, selectedNode.EndOffset2);
		}

		public string GetElementInnerSource()
		{
			if (!(selectedNode != null && contentCache != null))
			{
				return "";
			}
			return this.GetCachedText(selectedNode.EndOffset, selectedNode.Flags);
		}

		public string GetCachedText(int start, int end)
		{
			return ArraySlicer.d(contentCache, start, end);
		}

		public string GetElementValue()
		{
			if (selectedNode == null)
			{
				return "";
			}
			return selectedNode.GetValue();
		}

		public string GetElementName()
		{
			if (selectedNode == null)
			{
				return "";
			}
			return selectedNode.GetLocalName();
		}

		public string GetElementBaseUri()
		{
			if (selectedNode == null)
			{
				return "";
			}
			return selectedNode.GetBaseUri();
		}

		public string GetElementNamespaceUri()
		{
			if (selectedNode == null)
			{
				return "";
			}
			return selectedNode.GetNamespaceUri();
		}

		public string GetParentName()
		{
			if (!(selectedNode != null && selectedNode.GetParent() != null))
			{
				return "";
			}
			return selectedNode.GetParent().GetLocalName();
		}

		public int GetElementChildNodeCount()
		{
			if (selectedNode == null)
			{
				return 0;
			}
			return selectedNode.GetChildNodeCount();
		}

		public string GetElementPrefix()
		{
			if (selectedNode == null)
			{
				return "";
			}
			return selectedNode.GetPrefix();
		}

		public string GetElementText()
		{
			if (selectedNode == null)
			{
				return "";
			}
			return selectedNode.TextValue.h();
		}

		public string GetXPath()
		{
			return currentXPath;
		}

		public bool XPathExists(string xpath)
		{
			if (!(xpath != null && !StringChecks.p(xpath, "", 373, 278) && !StringChecks.p(xpath, ".", 356, 263)))
			{
				return false;
			}
			if (buildNode == null)
			{
				return false;
			}
			return this.FindNode(xpath) != null;
		}

		public XPathNode FindNode(string xpath)
		{
			bool absolute = false;
			if (HmacHelper.StartsWithPrefix(xpath, "", 90, 87))
			{
				absolute = true;
				xpath = AttributeNameMatcher.rm(xpath, 1);
			}
			XPathNode node;
			if (!absolute && selectedNode != null)
			{
				node = selectedNode;
			}
			else
			{
				node = buildNode;
			}
			StringTokenizer tokens = new StringTokenizer(xpath, "/");
			if (tokens.HasMoreTokens() && node != null)
			{
				node = node.ResolvePath(tokens, absolute);
			}
			return node;
		}

		public void SetXPath(string xpath)
		{
			if (!this.TrySetXPath(xpath))
			{
				throw new ServiceException(207, "Invalid XPath.");
			}
		}

		public bool TrySetXPath(string xpath)
		{
			if (!(xpath != null && !StringChecks.p(xpath, "", 302, 333) && !StringChecks.p(xpath, ".", 938, 969)))
			{
				return false;
			}
			if (buildNode == null)
			{
				throw new ServiceException(Archive.ErrorDomUnavailable, "DOM tree unavailable (set BuildDOM to true and reparse).");
			}
			XPathNode node = this.FindNode(xpath);
			if (node != null)
			{
				selectedNode = node;
				attributes = selectedNode.Attributes;
				namespaces = selectedNode.Namespaces;
				if (resolveXPathOnSet)
				{
					xpath = node.GetPath();
				}
				currentXPath = xpath;
			}
			return node != null;
		}

		public void SetTagFilter(string filter)
		{
			tagFilter = filter;
		}

		private bool IsWhitespace(char c)
		{
			return c == ' ' || c == '\t' || c == '\n' || c == '\r' || c == 12 || AlternatePacket.FindCharIndex(extraWhitespaceChars, c, 610, 622) != -1;
		}

		private bool IsNameChar(char c)
		{
			return c >= 'A' && c <= 'Z' || c >= 'a' && c <= 'z' || c >= '0' && c <= '9' || (c == '.' || c == '-' || c == '_' || c == ':') || AlternatePacket.FindCharIndex(extraNameChars, c, 735, 723) != -1;
		}

		private bool IsNameStart(char c)
		{
			return c >= 'A' && c <= 'Z' || c >= 'a' && c <= 'z' || c == '_' || c == ':';
		}

		private bool MatchesTagFilter(OutputBuffer buffer)
		{
			return tagFilter == null || HmacHelper.StartsWithPrefix(buffer.h(), tagFilter, 787, 798);
		}

		private void AppendText(char c)
		{
			textBuffer.nq(c);
		}

		private void AppendText(string text)
		{
			textBuffer.nq(text);
		}

		private void BeginElement()
		{
			this.ProcessPending(0);
			currentTag = tokenBuffer.h();
			tokenBuffer.h(0);
			attributeName = "";
			this.PushNamespaceScope();
			if (validate)
			{
				openTags.r(currentTag);
			}
		}

		private void EndAttributeName()
		{
			attributeName = tokenBuffer.h();
			tokenBuffer.h(0);
		}

		private void EndAttributeValue()
		{
			if (validate && HmacHelper.StartsWithPrefix(attributeName, "", 383, 370))
			{
				string prefix = "";
				int colon = IndexFinder.M(attributeName, ":", 770, 851);
				if (colon > 0)
				{
					prefix = AttributeNameMatcher.rm(attributeName, colon + 1);
				}
				string uri = tokenBuffer.h();
				NamespaceDeclaration2 declaration = new NamespaceDeclaration2(uri, prefix);
				if (StringChecks.p(prefix, "xmlns", 505, 410))
				{
					currentDefaultNamespace = declaration;
				}
				if (collectNamespaces)
				{
					Asn1Object.AddOrIndexOf(namespaces, declaration, 78, 66);
				}
				this.AddNamespaceDeclaration(declaration);
				this.FireStartPrefixMapping(prefix, uri);
			}
			else
			{
				ResourcePath name = null;
				try
				{
					name = this.ResolveAttributeName(attributeName);
				}
				catch (ServiceException)
				{
					name = new ResourcePath(attributeName);
				}
				this.AddAttribute(name.Host, name.Prefix, name.Path, tokenBuffer.h());
			}
			attributeName = "";
			tokenBuffer.h(0);
		}

		private void EndEmptyElement()
		{
			tokenBuffer.h(0);
			tokenBuffer.nq(currentTag);
			this.StartElement(Archive.SelfClosing);
			this.EndElement(Archive.SelfClosing);
		}

		private void StartElement(bool isEmpty)
		{
			ResourcePath name = null;
			if (validate)
			{
				name = this.ResolveElementName(currentTag);
			}
			else
			{
				name = new ResourcePath(currentTag);
			}
			if (AttributeNameMatcher.rr(currentTag, "SCRIPT"))
			{
				inScript = true;
			}
			this.FireStartElement(name.Prefix, name.Host, currentTag, isEmpty);
			if (buildDom)
			{
				buildNode = new XPathNode(buildNode, name, attributes, namespaces, tagStart, position, this, lineNumber);
			}
			attributes = new StringList();
			currentTag = "";
		}

		private void EndElement(bool isEmpty)
		{
			this.ProcessPending(0);
			string tag = tokenBuffer.h();
			ResourcePath name = null;
			if (validate)
			{
				name = this.ResolveElementName(tag);
			}
			else
			{
				name = new ResourcePath(tag);
			}
			if (inScript && AttributeNameMatcher.rr(tag, "SCRIPT"))
			{
				inScript = false;
			}
			this.FireEndElement(name.Prefix, name.Host, tag, isEmpty);
			if (buildDom && buildNode != null)
			{
				buildNode.EndOffset2 = position;
				if (isEmpty)
				{
					buildNode.Flags = buildNode.EndOffset;
				}
				else
				{
					buildNode.Flags = tagStart;
				}
				if (buildNode.GetParent() != null)
				{
					buildNode.GetParent().AppendChild(buildNode);
					buildNode = buildNode.GetParent();
				}
			}
			if (validate)
			{
				if (openTags.nq() || !TimerEntry.ObjectsEqual(tag, openTags.nl(), 249, 161))
				{
					throw new ServiceException(201, "Unbalanced element tag: " + tag);
				}
				openTags.m(openTags.nU() - 1);
				StringList scope = (StringList)namespaceScopes.N(namespaceScopes.nU() - 1);
				if (scope != null)
				{
					for (int i = 0; i < scope.nU(); i++)
					{
						NamespaceDeclaration2 declaration = (NamespaceDeclaration2)scope.N(i);
						this.FireEndPrefixMapping(declaration.GetValue());
					}
				}
			}
			this.PopNamespaceScope();
			currentDefaultNamespace = this.FindNamespace("");
			tokenBuffer.h(0);
		}

		private void EndComment()
		{
			this.ProcessPending(0);
			this.FireComment(tokenBuffer.h());
			tokenBuffer.h(0);
		}

		private void EndProcessingInstruction()
		{
			this.ProcessPending(0);
			string text = tokenBuffer.h();
			int space = IndexFinder.M(text, " ", 521, 600);
			if (space > -1)
			{
				string attributeText = AttributeNameMatcher.rm(text, space + 1);
				MatchCursor match = Archive.attributePattern.U(attributeText);
				if (match.IsMatching())
				{
					do
					{
						string name = match.GetGroupValue(1);
						string value = match.GetGroupValue(3);
						if (AttributeNameMatcher.rr(name, "encoding"))
						{
							this.SetCharset(value);
						}
						Asn1Object.AddOrIndexOf(attributes, new PrefixedEntry(name, "", "", value), 720, 732);
					}
					while (match.MoveNext());
				}
			}
			this.FirePI(text);
			FolderFilter.ClearList(attributes, 95, 48);
			tokenBuffer.h(0);
		}

		private void EndMeta()
		{
			this.ProcessPending(0);
			this.FireMeta(tokenBuffer.h());
			tokenBuffer.h(0);
		}

		private void EndSpecialSection()
		{
			this.FireSpecialSection(HttpFileService.NormalizePath(tokenBuffer.h(), 671, 701), textBuffer.h());
			if (buildDom && StringChecks.p(tokenBuffer.h(), "CDATA", 265, 362) && buildNode != null)
			{
				buildNode.TextValue.nq(textBuffer);
			}
			tokenBuffer.h(0);
			textBuffer.h(0);
		}

		private void EndWhitespace()
		{
			this.FireIgnorableWhitespace("");
		}

		private ResourcePath ResolveElementName(string qualifiedName)
		{
			ResourcePath name = this.GetCachedName(qualifiedName);
			if (name != null)
			{
				string uri = this.GetElementNamespace(name.Path);
				if (RsaKeyFactory.IsDifferent(uri, name.Prefix, 163, 211))
				{
					name = this.CacheName(qualifiedName, name.Path, name.Host, uri);
				}
			}
			else
			{
				int colon = AlternatePacket.FindCharIndex(qualifiedName, ':', 785, 797);
				string localName = AttributeNameMatcher.rm(qualifiedName, colon + 1);
				string prefix = "";
				if (colon > 0)
				{
					prefix = AttributeNameMatcher.o(qualifiedName, 0, colon);
				}
				string namespaceUri = this.GetElementNamespace(prefix);
				name = this.CacheName(qualifiedName, prefix, localName, namespaceUri);
			}
			return name;
		}

		private string GetElementNamespace(string prefix)
		{
			NamespaceDeclaration2 declaration = this.FindNamespace(prefix);
			if (declaration == null)
			{
				ServiceException error = new ServiceException(202, "Unknown element prefix (can't find namespace).");
				if ((flags & 2) != 0)
				{
					throw error;
				}
				this.ReportError(error);
				return "";
			}
			return declaration.GetValue();
		}

		private string GetAttributeNamespace(string prefix)
		{
			if (!(prefix != null && StringChecks.e(prefix, 343, 308) != 0))
			{
				return "";
			}
			if (StringChecks.p(prefix, "xml", 661, 758))
			{
				return "http://www.w3.org/XML/1998/namespace";
			}
			NamespaceDeclaration2 declaration = this.FindNamespace(prefix);
			if (declaration == null)
			{
				ServiceException error = new ServiceException(203, "Unknown attribute prefix (can't find namespace).");
				if ((flags & 1) != 0)
				{
					throw error;
				}
				this.ReportError(error);
				return "";
			}
			return declaration.GetValue();
		}

		private ResourcePath GetCachedName(string qualifiedName)
		{
			return (ResourcePath)NetworkHelper.GetDictionaryValue(nameCache, qualifiedName);
		}

		internal ResourcePath CacheName(string qualifiedName, string prefix, string localName, string namespaceUri)
		{
			string key = qualifiedName;
			if (namespaceUri != null && StringChecks.e(namespaceUri, 1017, 922) > 0)
			{
				key = RandomSource.JoinParts(key, ":", namespaceUri, 2, 119);
			}
			ResourcePath name = (ResourcePath)NetworkHelper.GetDictionaryValue(nameCache, key);
			if (name == null)
			{
				name = new ResourcePath(prefix, localName, namespaceUri, qualifiedName);
				NetworkHelper.SetDictionaryValue(nameCache, key, name);
				if (namespaceUri != null && StringChecks.e(namespaceUri, 801, 834) > 0)
				{
					NetworkHelper.SetDictionaryValue(nameCache, qualifiedName, name);
				}
			}
			return name;
		}

		private void PopNamespaceScope()
		{
			if (namespaceScopes.nU() > 0)
			{
				namespaceScopes.m(namespaceScopes.nU() - 1);
			}
		}

		private void PushNamespaceScope()
		{
			Asn1Object.AddOrIndexOf(namespaceScopes, null, 551, 555);
		}

		private void AddNamespaceDeclaration(NamespaceDeclaration2 declaration)
		{
			int last = namespaceScopes.nU() - 1;
			StringList scope = (StringList)namespaceScopes.N(last);
			if (scope == null)
			{
				scope = new StringList();
				namespaceScopes.h(scope, last);
			}
			Asn1Object.AddOrIndexOf(scope, declaration, 837, 841);
		}

		private NamespaceDeclaration2 FindNamespace(string prefix)
		{
			prefix = prefix == null ? "" : prefix;
			for (int i = namespaceScopes.nU() - 1; i >= 0; i--)
			{
				StringList scope = (StringList)namespaceScopes.N(i);
				if (scope != null)
				{
					for (int j = 0; j < scope.nU(); j++)
					{
						NamespaceDeclaration2 declaration = (NamespaceDeclaration2)scope.N(j);
						if (StringChecks.p(prefix, declaration.GetPrefix(), 587, 552))
						{
							return declaration;
						}
					}
				}
			}
			return null;
		}

		private ResourcePath ResolveAttributeName(string qualifiedName)
		{
			ResourcePath name = this.GetCachedName(qualifiedName);
			if (name != null)
			{
				string uri = this.GetAttributeNamespace(name.Path);
				if (RsaKeyFactory.IsDifferent(uri, name.Prefix, 185, 201))
				{
					name = this.CacheName(qualifiedName, name.Path, name.Host, uri);
				}
			}
			else
			{
				string localName = qualifiedName;
				string prefix = "";
				int colon = AlternatePacket.FindCharIndex(qualifiedName, ':', 721, 733);
				if (colon > 0)
				{
					prefix = AttributeNameMatcher.o(qualifiedName, 0, colon);
					localName = AttributeNameMatcher.rm(qualifiedName, colon + 1);
				}
				string namespaceUri = this.GetAttributeNamespace(prefix);
				name = this.CacheName(qualifiedName, prefix, localName, namespaceUri);
			}
			return name;
		}

		protected internal void ProcessChar(char c)
		{
			if (contentCache != null)
			{
				contentCache.nq(c);
			}
			if (c == '\n')
			{
				lineNumber++;
			}
			position++;
			this.HandleChar(c);
		}

		public void FireCharacters(string text)
		{
			if (events != null)
			{
				events.FireCharacters(ArraySlicer.rl(text, ((CryptoProviderBase) this).GetCharset()));
			}
		}

		public void FireStartPrefixMapping(string prefix, string uri)
		{
			if (events != null)
			{
				events.FireStartPrefixMapping(prefix, uri);
			}
		}

		public void FireEndPrefixMapping(string prefix)
		{
			if (events != null)
			{
				events.FireEndPrefixMapping(prefix);
			}
		}

		public void FireIgnorableWhitespace(string text)
		{
			if (events != null)
			{
				events.FireIgnorableWhitespace(text);
			}
		}

		public void FireEvalEntity(string entity, OutputBuffer buffer)
		{
			if (events != null)
			{
				string[] value = new string[1];
				value[0] = buffer.h();
				events.FireEvalEntity(entity, value);
				buffer.h(0);
				buffer.nq(value[0]);
			}
		}

		public void FireStartElement(string namespaceUri, string localName, string qualifiedName, bool isEmpty)
		{
			if (events != null)
			{
				events.FireStartElement(namespaceUri, localName, qualifiedName, isEmpty);
			}
		}

		public void FireEndElement(string namespaceUri, string localName, string qualifiedName, bool isEmpty)
		{
			if (events != null)
			{
				events.FireEndElement(namespaceUri, localName, qualifiedName, isEmpty);
			}
		}

		public void FirePI(string text)
		{
			if (events != null)
			{
				events.FirePI(text);
			}
		}

		public void FireComment(string text)
		{
			if (events != null)
			{
				events.FireComment(text);
			}
		}

		public void FireSpecialSection(string sectionId, string text)
		{
			if (events != null)
			{
				events.FireSpecialSection(sectionId, text);
			}
		}

		public void FireMeta(string text)
		{
			if (events != null)
			{
				events.FireMeta(text);
			}
		}

		public override void OnError(int code, string message)
		{
			if (events != null)
			{
				events.FireError(code, message);
			}
		}
	}
}
