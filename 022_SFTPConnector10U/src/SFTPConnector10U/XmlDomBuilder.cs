/*
 * A character-driven XML parser: every character passed to ProcessChar moves a numeric state
 * machine in Step, which gathers names, attribute values, text and markup into TextBuffers and
 * turns each finished piece into a callback on the IListingSink held in Options. When namespace
 * processing is on, a stack with one slot per open element holds xmlns declarations for prefix
 * lookup, and resolved qualified names are kept in PrefixMap. When tree building is on,
 * BeginElement and EndElement link RemoteNode objects under CurrentNode, and FindNode and
 * TrySelectPath walk that tree by slash-separated paths, moving SelectedNode and the PendingNodes
 * and ChildNodes lists to the chosen node. Options read and set through ApplyConfig change
 * whitespace handling, prefix tolerance, comment syntax and error checking.
 */
using System;
using System.Collections;
using System.IO;

namespace SFTPConnector10U
{
	/// <summary>
	/// A small non-validating, namespace-aware XML parser. Parser events are passed on to an
	/// <see cref="IListingSink"/> handler; a node tree can optionally be built and queried
	/// with slash-separated paths.
	/// </summary>
	internal sealed class XmlDomBuilder : SftpConnectionBase
	{
		/// <summary>
		/// Entry with empty prefix and empty URI that ResetState puts back into State before each
		/// document.
		/// </summary>
		private NamespaceEntry defaultNamespace;
		/// <summary>
		/// Current state number of Step; 0 is ordinary content, and each case in Step documents one
		/// of the others.
		/// </summary>
		private int state;
		/// <summary>
		/// Character seen before lastChar; together they let state 24 recognise the three-character
		/// end "]]&gt;".
		/// </summary>
		private char previousChar;
		/// <summary>
		/// Text collected between markup; FlushContent decides how it is split between OnText and
		/// OnCharacters.
		/// </summary>
		private TextBuffer content;
		/// <summary>
		/// Replacement text for the entity being resolved, rebuilt by ResolveEntity and possibly
		/// rewritten by the handler in OnEntityRef.
		/// </summary>
		private TextBuffer entityText;
		/// <summary>
		/// When not null, receives a copy of every character fed, so the positions stored on
		/// RemoteNode objects can be used with GetTextRange.
		/// </summary>
		protected internal TextBuffer CacheBuffer;
		private string tagName;
		private string attributeName;
		/// <summary>
		/// Qualified names of open elements, kept only in namespace-aware mode, where EndElement
		/// compares each end tag with the most recent entry.
		/// </summary>
		protected internal ObjectList OpenElements;
		/// <summary>
		/// One slot per open element (plus any slot AddPrefixedName opens outside elements); a slot
		/// stays null until its element declares a namespace, then holds a list of NamespaceEntry.
		/// </summary>
		protected internal ObjectList NamespaceStack;
		/// <summary>
		/// Namespace declarations recorded while parsing; after TrySelectPath it refers to the
		/// selected node's Entries instead.
		/// </summary>
		protected internal ObjectList ChildNodes;
		/// <summary>
		/// Cache from qualified names to resolved RemoteLocation objects, filled by AddPrefixEntry
		/// and reused for later tags with the same name.
		/// </summary>
		protected internal Hashtable PrefixMap;
		private bool recordNamespaces;
		private string currentPath;
		/// <summary>
		/// Attributes of the tag being read as KeyValueItem objects; BeginElement hands this list
		/// to the new node and starts a fresh one.
		/// </summary>
		protected internal ObjectList PendingNodes;
		/// <summary>
		/// Innermost open node while a tree is built; EndElement only climbs to a parent when one
		/// exists, so after a full document it is the root.
		/// </summary>
		protected internal RemoteNode CurrentNode;
		protected internal RemoteNode SelectedNode;
		private string extraWhitespace;
		private bool trimAtLineBreaks;
		/// <summary>
		/// Set after a start tag named SCRIPT; while set, ReadTagName gives a '&lt;' that does not
		/// begin a plain tag back as text.
		/// </summary>
		private bool inScript;
		private bool errorOnMissingAttribute;
		/// <summary>
		/// Zero-based index of the '&lt;' that opened the current tag; state 2 sets it to position
		/// - 2, so a document starting "&lt;a" gives 0.
		/// </summary>
		private int tagStart;

		private char lastChar;
		private TextBuffer entityName;
		/// <summary>
		/// Shared scratch buffer for tag names, attribute names and values, comment text,
		/// declarations and section names; each step that finishes a piece resets it.
		/// </summary>
		private TextBuffer dataBuffer;
		/// <summary>
		/// When not null, receives every character, and GetLastError then reports true, which
		/// changes how entities and comments are handled in Step.
		/// </summary>
		private TextBuffer rawText;
		/// <summary>
		/// Enables prefix resolution, xmlns handling and tag balance checks; SetDomMode turns it on
		/// together with tree building.
		/// </summary>
		private bool namespaceAware;
		private string extraNameChars;
		private bool preserveWhitespace;
		/// <summary>
		/// Characters fed since the last reset; ProcessChar increments it before Step, so inside
		/// Step it equals the one-based index of the current character.
		/// </summary>
		private int position;

		/// <summary>
		/// Creates a parser that reports its events to <paramref name="handler"/> if it is an
		/// <see cref="IListingSink"/>.
		/// </summary>
		public XmlDomBuilder(object handler, object owner) : base(owner)
		{
			defaultNamespace = new NamespaceEntry("", "");
			state = 0;
			lastChar = '\0';
			previousChar = '\0';
			content = null;
			entityName = null;
			dataBuffer = null;
			entityText = null;
			rawText = null;
			CacheBuffer = null;
			tagName = null;
			attributeName = null;
			namespaceAware = false;
			// IsAuthenticated holds the tree-building flag set by SetDomMode; off means no
			// RemoteNode objects are made.
			IsAuthenticated = false;
			IsBusy = false;
			OpenElements = null;
			NamespaceStack = null;
			ChildNodes = null;
			PrefixMap = new Hashtable();
			recordNamespaces = true;
			currentPath = "";
			// IsAborted holds the ResolveXPathOnSet option; on, TrySelectPath stores the node's
			// full path as the current path.
			IsAborted = true;
			PendingNodes = null;
			CurrentNode = null;
			SelectedNode = null;
			State = null;
			extraNameChars = "";
			extraWhitespace = "";
			// Timeout doubles as a bit set of prefix tolerances: value 1 for attributes and value
			// 2 for elements, so 3 starts with both tolerated.
			Timeout = 3;
			trimAtLineBreaks = true;
			inScript = false;
			preserveWhitespace = false;
			errorOnMissingAttribute = false;
			position = 0;
			tagStart = 0;
			Options = null;
			// IsSecure holds the CheckPendingException option, which makes Step and ParseFromPath
			// call ThrowPendingErrors.
			IsSecure = true;
			// IsStarted holds the AllowLeadingDigit option used by IsNameStartChar.
			IsStarted = false;
			if (handler is IListingSink)
			{
				Options = (IListingSink)handler;
			}
			// Caching is on by default with an unsized buffer; SetCaching replaces or drops it.
			CacheBuffer = new TextBuffer();
			// Initialize must run after the fields above are set, since ResetState reads
			// CacheBuffer and rawText.
			Initialize();
		}

		/// <summary>
		/// Reads or sets a parser option.
		/// </summary>
		protected internal override string ApplyConfig(ConfigEntry entry)
		{
			// Each recognised option name is tied to one field or accessor pair; in each branch
			// the first return formats the current value through RandomSource.JoinValues, and
			// otherwise the value from the entry is stored and an empty string returned.
			if (entry.u("IgnoreBadAttributePrefixes"))
			{
				if (!entry.V())
				{
					return RandomSource.JoinValues<object, object>("", AllowBadAttributePrefixes(), '\u0381', 984) as string;
				}
				SetAllowBadAttributePrefixes(entry.n());
			}
			else if (entry.u("IgnoreBadElementPrefixes"))
			{
				if (!entry.V())
				{
					return RandomSource.JoinValues<object, object>("", GetEncodingFlag(), 'ȧ', 638) as string;
				}
				SetAllowBadElementPrefixes(entry.n());
			}
			else if (entry.u("CacheContent"))
			{
				if (!entry.V())
				{
					return RandomSource.JoinValues<object, object>("", IsCaching(), 'ø', 161) as string;
				}
				SetCaching(entry.n());
			}
			else if (entry.u("HTMLComments"))
			{
				if (!entry.V())
				{
					return RandomSource.JoinValues<object, object>("", IsBusy, 'ʆ', 735) as string;
				}
				IsBusy = entry.n();
			}
			else if (entry.u("ResolveXPathOnSet"))
			{
				if (!entry.V())
				{
					return RandomSource.JoinValues<object, object>("", IsAborted, '˥', 700) as string;
				}
				IsAborted = entry.n();
			}
			else if (entry.u("CustomNamespace"))
			{
				// CustomNamespace returns an empty string in its read form; only its write form
				// has an effect, through AddPrefixedName.
				if (!entry.V())
				{
					return "";
				}
				AddPrefixedName(entry.D());
			}
			else if (entry.u("PreserveWhitespace"))
			{
				if (!entry.V())
				{
					return RandomSource.JoinValues<object, object>("", preserveWhitespace, 'ƾ', 487) as string;
				}
				preserveWhitespace = entry.n();
			}
			else if (entry.u("ErrorOnEmptyAttr"))
			{
				if (!entry.V())
				{
					return RandomSource.JoinValues<object, object>("", errorOnMissingAttribute, 'Ϲ', 928) as string;
				}
				errorOnMissingAttribute = entry.n();
			}
			else
			{
				// HasXPath only has a read form, which answers NodeExists for the path carried by
				// the entry.
				if (entry.u("HasXPath") && !entry.V())
				{
					return RandomSource.JoinValues<object, object>("", NodeExists(entry.D()), 'ɠ', 569) as string;
				}
				if (entry.u("CheckPendingException"))
				{
					if (!entry.V())
					{
						return RandomSource.JoinValues<object, object>("", IsSecure, '8', 97) as string;
					}
					IsSecure = entry.n();
				}
				else if (entry.u("AllowLeadingDigit"))
				{
					if (!entry.V())
					{
						return "" + IsStarted;
					}
					IsStarted = entry.n();
				}
				else
				{
					// Names not matched above are handed to the base class.
					return base.ApplyConfig(entry);
				}
			}
			return "";
		}

		/// <summary>
		/// Adds a custom namespace declaration of the form <c>prefix:namespace</c> that applies
		/// in addition to the declarations found in the document itself.
		/// </summary>
		public void AddPrefixedName(string declaration)
		{
			// The declaration is split at the colon found by FindTextIndex; for "ns:urn-x" the
			// prefix is "ns" and the URI "urn-x", and text without a colon is ignored.
			int colon = TextSearchHelper.FindTextIndex<string, string>(declaration, ":", 229, 143);
			if (colon > -1)
			{
				string prefix = PemCodec.Substring(declaration, 0, colon);
				string uri = PemCodec.SubstringFrom(declaration, colon + 1);
				NamespaceEntry entry = new NamespaceEntry(uri, prefix);
				if (recordNamespaces)
				{
					CipherDecryptor.AppendItem<ArrayList, object>(ChildNodes, entry, 'ȷ', 'ȉ');
				}
				// In this branch, cached locations whose Scope equals the prefix and whose
				// BasePath is empty get the URI written into them in place, and the declaration
				// does not go onto NamespaceStack.
				if (MimeTypeTable.x(PrefixMap) > 0)
				{
					IEnumerator keys = (IEnumerator)MimeTypeTable.D((IDictionary)PrefixMap);
					while (keys.MoveNext())
					{
						string key = (string)keys.Current;
						RemoteLocation location = (RemoteLocation)MimeTypeTable.D((IDictionary)PrefixMap, key);
						if (CodeLengthEncoder.AreStringsEqual<string, string>(location.Scope, prefix, 'Ǵ', 448) && CodeLengthEncoder.AreStringsEqual<string, string>(location.BasePath, "", '˂', 758))
						{
							location.BasePath = uri;
						}
					}
				}
				else
				{
					// Before parsing the stack is empty, so a bottom slot is opened; it sits below
					// every element's slot, so element pops leave it in place until ResetState.
					if (NamespaceStack.GetCount() == 0)
					{
						CipherDecryptor.AppendItem<ArrayList, object>(NamespaceStack, null, '\u0003', '=');
					}
					int top = NamespaceStack.GetCount() - 1;
					ObjectList bucket = (ObjectList)NamespaceStack.GetElementAt(top);
					if (bucket == null)
					{
						bucket = new ObjectList();
						NamespaceStack.w(bucket, top);
					}
					bucket.Add(entry);
				}
			}
		}

		/// <summary>
		/// Sets whether attributes with undeclared namespace prefixes are tolerated.
		/// </summary>
		public void SetAllowBadAttributePrefixes(bool allow)
		{
			// Only the bit of value 1 changes; with Timeout 3, passing false gives 3 & ~1 = 2.
			Timeout = allow ? Timeout | 1 : Timeout & ~1;
		}

		/// <summary>
		/// Returns true if attributes with undeclared namespace prefixes are tolerated.
		/// </summary>
		public bool AllowBadAttributePrefixes()
		{
			return (Timeout & 1) != 0;
		}

		/// <summary>
		/// Sets whether elements with undeclared namespace prefixes are tolerated.
		/// </summary>
		public void SetAllowBadElementPrefixes(bool allow)
		{
			// Only the bit of value 2 changes; with Timeout 3, passing false gives 3 & ~2 = 1.
			Timeout = allow ? Timeout | 2 : Timeout & ~2;
		}

		/// <summary>
		/// Returns true if elements with undeclared namespace prefixes are tolerated.
		/// </summary>
		public bool GetEncodingFlag()
		{
			return (Timeout & 2) != 0;
		}

		/// <summary>
		/// True whenever a raw text buffer exists; Step then keeps entities in content and
		/// single-quoted values unresolved and sends comments at their closing '&gt;'.
		/// </summary>
		public bool GetLastError()
		{
			return rawText != null;
		}

		/// <summary>
		/// Creates the buffers and lists and resets the parser state.
		/// </summary>
		private void Initialize()
		{
			content = new TextBuffer();
			// The name buffers start small since entity and tag names are short; they grow as
			// needed.
			entityName = new TextBuffer(16);
			dataBuffer = new TextBuffer(16);
			entityText = new TextBuffer(16);
			OpenElements = new ObjectList();
			NamespaceStack = new ObjectList();
			PendingNodes = new ObjectList();
			ChildNodes = new ObjectList();
			ResetState();
		}

		/// <summary>
		/// Resets the parser for a fresh run (custom namespaces are kept).
		/// </summary>
		private void ResetState()
		{
			state = 0;
			// A space in both history slots keeps the first character of a new document from
			// completing "?>", "]]>" or "/>" checks.
			lastChar = ' ';
			previousChar = ' ';
			inScript = false;
			content.J(0);
			entityName.J(0);
			dataBuffer.J(0);
			entityText.J(0);
			tagName = "";
			attributeName = "";
			position = 0;
			tagStart = 0;
			CompressedOutputStream.ClearList<ArrayList>(OpenElements, 761, 712);
			CompressedOutputStream.ClearList<ArrayList>(NamespaceStack, 945, 896);
			CurrentNode = null;
			SelectedNode = null;
			CompressedOutputStream.ClearList<ArrayList>(PendingNodes, 169, 152);
			CompressedOutputStream.ClearList<ArrayList>(ChildNodes, 382, 335);
			// Each document starts in the empty default namespace.
			State = defaultNamespace;
			if (CacheBuffer != null)
			{
				CacheBuffer.J(0);
			}
			if (rawText != null)
			{
				rawText.J(0);
			}
			// The encoding goes back to utf-8; an encoding attribute in an XML declaration may
			// change it again through EndDeclaration.
			SetHostName("utf-8");
		}

		/// <summary>
		/// Returns the value of the named attribute of the current element, or an empty string.
		/// </summary>
		internal string GetAttributeValue(string name)
		{
			// Linear scan by name over PendingNodes, which after TrySelectPath is the selected
			// node's attribute list; with duplicate names the first one wins.
			for (int i = 0; i < PendingNodes.GetCount(); i++)
			{
				KeyValueItem item = (KeyValueItem)PendingNodes.GetItemAt(i);
				if (CodeLengthEncoder.AreStringsEqual<string, string>(item.GetName(), name, '\u0302', 822))
				{
					return item.GetValue();
				}
			}
			// A missing attribute is an error 107 only when ErrorOnEmptyAttr is set; otherwise the
			// empty string stands for it.
			if (errorOnMissingAttribute)
			{
				throw new SftpException2(107, "Attribute does not exist.");
			}
			return "";
		}

		/// <summary>
		/// Parses a string as XML.
		/// </summary>
		public void AppendText(string text)
		{
			WriteText(text);
		}

		/// <summary>
		/// Reads and parses an XML file.
		/// </summary>
		public void ParseFromPath(string path)
		{
			TextReader reader = null;
			try
			{
				// The file is decoded with the encoding held in GetHostName when the call starts.
				reader = (TextReader)MimeTypeTable.H(new WrappedStream(new FileBackedStream(path)), GetHostName());
				// The file is read in blocks of up to 10000 characters, each fed one character at
				// a time.
				char[] buffer = new char[10000];
				int count;
				while ((count = SftpFilter.ReadBlock<TextReader>(reader, buffer, 0, buffer.Length, 918, 'λ')) > 0)
				{
					for (int i = 0; i < count; i++)
					{
						ProcessChar(buffer[i]);
					}
					// Pending errors are also checked after each block when CheckPendingException
					// is set.
					if (IsSecure)
					{
						ThrowPendingErrors();
					}
				}
				// With a tree built, the root is selected at the end, so later relative paths
				// start from it; ValidateXPath throws error 207 if "/" cannot be resolved.
				if (CurrentNode != null)
				{
					ValidateXPath("/");
				}
			}
			catch (IOException ex)
			{
				// Only IOException is wrapped, as error 303; parser errors thrown during the loop
				// pass through unchanged.
				throw new SftpException2(ex, 303, StringJoiner.JoinStrings<string, string>("Could not parse XML file: ", SftpException2.i(ex), 976, '\u03A2'));
			}
			finally
			{
				// Errors while closing are dropped so they cannot replace an exception already
				// leaving the try block.
				if (reader != null)
				{
					try
					{
						CipherEncryptor2.CloseStreamReader<TextReader>(reader, 'Ļ', 267);
					}
					catch (IOException)
					{
					}
				}
			}
		}

		/// <summary>
		/// Flushes the parser and resets it.
		/// </summary>
		public void Reset()
		{
			ClearDocument();
		}

		public void SetCaching(bool enabled)
		{
			// Enabling starts an empty 65536-sized buffer, so text fed before the call is not in
			// the cache.
			CacheBuffer = enabled ? new TextBuffer(65536) : null;
		}

		public bool IsCaching()
		{
			return CacheBuffer != null;
		}

		public ObjectList GetPendingNodes()
		{
			// Attributes of the selected node when one is selected, otherwise the working list of
			// the tag being read.
			return SelectedNode != null ? SelectedNode.Filters : PendingNodes;
		}

		internal void AddPendingNode(string localName, string uri, string prefix, string value)
		{
			CipherDecryptor.AppendItem<ArrayList, object>(PendingNodes, new KeyValueItem(localName, uri, prefix, value), 'Ʃ', 'Ɨ');
		}

		public ObjectList GetSelectedNodes()
		{
			ArrayList nodes;
			if (SelectedNode == null)
			{
				nodes = new ObjectList();
			}
			else
			{
				// With a selection, a list from CloneSiblings of the selected node; otherwise a
				// new empty list.
				nodes = SelectedNode.CloneSiblings();
			}
			return nodes as ObjectList;
		}

		public ObjectList GetChildNodes()
		{
			return ChildNodes;
		}

		public int NodeCount()
		{
			// Counts the namespace declarations in ChildNodes, which after a selection belong to
			// the selected node.
			return ChildNodes.GetCount();
		}

		/// <summary>
		/// Sets whether content is flushed at each line break.
		/// </summary>
		public void SetEmitLineBreaks(bool value)
		{
			trimAtLineBreaks = value;
		}

		/// <summary>
		/// Turns building of the node tree on and off. Turning it on also turns on
		/// namespace processing.
		/// </summary>
		public void SetDomMode(bool enabled)
		{
			// Turning tree building off leaves namespace processing as it was.
			IsAuthenticated = enabled;
			if (enabled)
			{
				namespaceAware = true;
			}
		}

		public void SetDomFlag(bool value)
		{
			// Turning this off stops prefix resolution, xmlns handling and end-tag balance checks,
			// even while tree building is on.
			namespaceAware = value;
		}

		/// <summary>
		/// Parses a string as XML.
		/// </summary>
		public void WriteText(string text)
		{
			// Text after the last markup stays buffered in content until a later '<' or
			// ClearDocument flushes it.
			int length = HttpFileReceiver.GetStringLength<string>(text, 489, 'Ƽ');
			for (int i = 0; i < length; i++)
			{
				ProcessChar(SocketChannelBase.ReadCharAt<string>(text, i, '\u0094', 194));
			}
		}

		/// <summary>
		/// Ends the parsing job and sets the parser back to its initial state.
		/// </summary>
		public void ClearDocument()
		{
			// Pending content is flushed first so trailing text reaches the handler before the
			// buffers are reset.
			FlushContent(0);
			ResetState();
			currentPath = "";
			FindNode(null);
		}

		/// <summary>
		/// Returns the cached source text of the selected node.
		/// </summary>
		public string GetSelectedText()
		{
			if (SelectedNode != null && CacheBuffer != null)
			{
				// Uses the two bounds stored on the node; EndElement sets Level to the position of
				// the character that ended the element.
				return GetTextRange(SelectedNode.Position2, SelectedNode.Level);
			}
			return "";
		}

		/// <summary>
		/// Returns a slice of the cached source text.
		/// </summary>
		public string GetTextRange(int start, int end)
		{
			return PemCodec.SubstringOf(CacheBuffer, start, end);
		}

		public string GetNodeValue()
		{
			if (SelectedNode == null)
			{
				return "";
			}
			// Returns the node's GetName; the qualified-name and namespace getters below likewise
			// read the node, and return empty values without a selection.
			return SelectedNode.GetName();
		}

		public string GetNodeName()
		{
			if (SelectedNode == null)
			{
				return "";
			}
			return SelectedNode.GetProductTag();
		}

		public string GetParentName()
		{
			if (SelectedNode != null && SelectedNode.GetParent() != null)
			{
				return SelectedNode.GetParent().GetName();
			}
			return "";
		}

		public int GetNodeKind()
		{
			if (SelectedNode == null)
			{
				return 0;
			}
			// Returns the node's GetDepth, or 0 without a selection.
			return SelectedNode.GetDepth();
		}

		public string GetNodeNamespace()
		{
			if (SelectedNode == null)
			{
				return "";
			}
			return SelectedNode.GetTitle();
		}

		public string GetNodeLocalName()
		{
			if (SelectedNode == null)
			{
				return "";
			}
			// PathBuilder collects the text FlushContent and CDATA sections append while the node
			// is innermost, so this is the element's own text.
			return SelectedNode.PathBuilder.ToText();
		}

		public string GetCurrentPath()
		{
			// Set by TrySelectPath; either the path as given or the node's full path when
			// ResolveXPathOnSet is on.
			return currentPath;
		}

		public bool NodeExists(string path)
		{
			// An empty path, "." or a missing tree all give false; the selection is not changed.
			if (path == null || CodeLengthEncoder.AreStringsEqual<string, string>(path, "", 'Ą', 304) || CodeLengthEncoder.AreStringsEqual<string, string>(path, ".", 'ŀ', 372))
			{
				return false;
			}
			if (CurrentNode == null)
			{
				return false;
			}
			return FindNode(path) != null;
		}

		public RemoteNode FindNode(string path)
		{
			bool absolute = false;
			// A leading '/' makes the path absolute, starting at CurrentNode, which is the root
			// after a full document; otherwise the walk starts at SelectedNode when there is one.
			if (NameComponent.CheckPrefix<string, string>(path, "/", 'ǂ', 'ƍ'))
			{
				absolute = true;
				path = PemCodec.SubstringFrom(path, 1);
			}
			RemoteNode node;
			if (!absolute && SelectedNode != null)
			{
				node = SelectedNode;
			}
			else
			{
				node = CurrentNode;
			}
			StringTokenizer tokens = new StringTokenizer(path, "/");
			// For "/a/b" the tokens "a" and "b" are resolved from the root; a path with no tokens,
			// such as "/", yields the start node itself.
			if (tokens.HasMoreTokens() && node != null)
			{
				node = node.ResolvePath(tokens, absolute);
			}
			return node;
		}

		public void ValidateXPath(string path)
		{
			// Empty and "." paths are accepted without changing the selection; any other path that
			// cannot be found gives error 207.
			if (path != null && !CodeLengthEncoder.AreStringsEqual<string, string>(path, "", '\u035F', 875) && !CodeLengthEncoder.AreStringsEqual<string, string>(path, ".", 'ŷ', 323))
			{
				if (!TrySelectPath(path))
				{
					throw new SftpException2(207, "Invalid XPath.");
				}
			}
		}

		public bool TrySelectPath(string path)
		{
			if (path == null || CodeLengthEncoder.AreStringsEqual<string, string>(path, "", 'ǭ', 473) || CodeLengthEncoder.AreStringsEqual<string, string>(path, ".", 'ƕ', 417))
			{
				return false;
			}
			if (CurrentNode == null)
			{
				// Selecting needs a tree, so without one error 210 is thrown rather than false
				// returned.
				throw new SftpException2(210, "DOM tree unavailable (set BuildDOM to true and reparse).");
			}
			RemoteNode node = FindNode(path);
			if (node != null)
			{
				// The attribute and declaration lists follow the selection, so GetAttributeValue,
				// GetPendingNodes and GetChildNodes then read this node.
				SelectedNode = node;
				PendingNodes = SelectedNode.Filters;
				ChildNodes = SelectedNode.Entries;
				// With ResolveXPathOnSet, a relative path such as "b" is stored as the node's full
				// path.
				if (IsAborted)
				{
					path = node.GetFullPath();
				}
				currentPath = path;
			}
			return node != null;
		}

		public void SelectAttributeInto(string path, string name, Connection target)
		{
			// Any exception, such as a missing attribute under ErrorOnEmptyAttr, is swallowed, so
			// the target then receives nothing after the first call.
			try
			{
				target.a();
				if (NodeExists(path))
				{
					ValidateXPath(path);
					target.M(GetAttributeValue(name));
				}
			}
			catch (Exception)
			{
			}
		}

		public void SelectNodeValue(string path, Connection target)
		{
			try
			{
				// Same pattern as SelectAttributeInto, passing the node's text instead of an
				// attribute value.
				target.a();
				if (NodeExists(path))
				{
					ValidateXPath(path);
					target.M(GetNodeLocalName());
				}
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Tests whether a character is a whitespace character.
		/// </summary>
		protected internal bool IsWhitespace(char c)
		{
			// Characters in extraWhitespace, empty by default, also count as whitespace.
			return c == ' ' || c == '\t' || c == '\n' || c == '\r' || c == '\f' || CharFinder.j<string>(extraWhitespace, c, 741, 700) != -1;
		}

		/// <summary>
		/// Tests whether a character may appear in an element or attribute name.
		/// </summary>
		protected internal bool IsNameChar(char c)
		{
			// Adds digits, '-', '.', the middle dot and combining ranges to the start characters,
			// plus anything in extraNameChars.
			return IsNameStartChar(c) || c == '-' || c == '.' || c >= '0' && c <= '9' || c == '\u00B7' || c >= '\u0300' && c <= '\u036F' || c >= '\u203F' && c <= '\u2040' || CharFinder.j<string>(extraNameChars, c, 909, 980) != -1;
		}

		/// <summary>
		/// Tests whether a character may start an element or attribute name
		/// (the NameStartChar production of XML 1.0).
		/// </summary>
		protected internal bool IsNameStartChar(char c)
		{
			// ':' is accepted, so a prefix and its local name arrive as one name and are split
			// later during namespace resolution.
			if (c == ':' || c >= 'A' && c <= 'Z' || c == '_' || c >= 'a' && c <= 'z'
				|| c >= '\u00C0' && c <= '\u00D6' || c >= '\u00D8' && c <= '\u00F6' || c >= '\u00F8' && c <= '\u02FF'
				|| c >= '\u0370' && c <= '\u037D' || c >= '\u037F' && c <= '\u1FFF' || c >= '\u200C' && c <= '\u200D'
				|| c >= '\u2070' && c <= '\u218F' || c >= '\u2C00' && c <= '\u2FEF' || c >= '\u3001' && c <= '\uD7FF'
				|| c >= '\uF900' && c <= '\uFDCF' || c >= '\uFDF0' && c <= '\uFFFD')
			{
				return true;
			}
			// With AllowLeadingDigit a name may also start with a digit, so "<1a>" becomes a tag
			// instead of text.
			return IsStarted && c >= '0' && c <= '9';
		}

		private bool AcceptsElementName(TextBuffer name)
		{
			return true;
		}

		private void AppendContent(char c)
		{
			content.Append(c);
		}

		private void AppendContent(string text)
		{
			content.Append(text);
		}

		/// <summary>
		/// Sends the buffered content to the handler. Mode 0 sends it as is, mode 1 as
		/// characters, mode 2 splits off trailing whitespace unless whitespace is preserved,
		/// and mode 3 sends the text before trailing whitespace and keeps the whitespace.
		/// </summary>
		private void FlushContent(int mode)
		{
			// GetCapacity serves as the text length here; with nothing buffered no callback is
			// made.
			if (content.GetCapacity() == 0)
			{
				return;
			}
			string text;
			int end;
			switch (mode)
			{
				// Mode 0 sends everything as element text and adds it to the innermost node's
				// text.
				case 0:
					text = content.ToText();
					OnText(text);
					if (IsAuthenticated && CurrentNode != null)
					{
						CurrentNode.PathBuilder.Append(text);
					}
					break;

				// Mode 1 is used for whitespace gathered after markup; it reaches the handler
				// through OnCharacters and is not added to the node's text.
				case 1:
					OnCharacters(content.ToText());
					break;

				case 2:
					end = content.GetCapacity();
					// The scan finds the end of the last non-whitespace character: for "ab  " end
					// becomes 2, so "ab" goes to OnText and the two spaces to OnCharacters;
					// all-whitespace text leaves end at 0.
					while (end > 0)
					{
						end--;
						if (!IsWhitespace(PemCodec.CharAt(content, end)))
						{
							end++;
							break;
						}
					}
					// PreserveWhitespace sends the whole buffer as text, so "ab  " goes out in one
					// OnText call.
					if (preserveWhitespace)
					{
						end = content.GetCapacity();
					}
					if (end > 0)
					{
						text = PemCodec.SubstringOf(content, 0, end);
						OnText(text);
						if (IsAuthenticated && CurrentNode != null)
						{
							CurrentNode.PathBuilder.Append(text);
						}
					}
					if (end < content.GetCapacity())
					{
						OnCharacters(PemCodec.SubstringToEnd(content, end));
					}
					break;

				case 3:
					end = content.GetCapacity();
					while (end > 0)
					{
						end--;
						if (!IsWhitespace(PemCodec.CharAt(content, end)))
						{
							end++;
							break;
						}
					}
					if (end > 0)
					{
						text = PemCodec.SubstringOf(content, 0, end);
						OnText(text);
						if (IsAuthenticated && CurrentNode != null)
						{
							CurrentNode.PathBuilder.Append(text);
						}
					}
					// Mode 3 keeps the trailing whitespace: for "ab \n" it sends "ab" and keeps "
					// \n", which the next flush handles; returning here skips the reset below.
					content = new TextBuffer(PemCodec.SubstringToEnd(content, end));
					return;
			}
			content.J(0);
		}

		/// <summary>
		/// Translates the collected entity name into its text.
		/// </summary>
		private void ResolveEntity(char terminator)
		{
			// Text before the entity is sent first, so the entity's text arrives as a separate
			// event.
			FlushContent(0);
			entityText.J(0);
			string name = entityName.ToText();
			// Predefined and numeric references are only replaced while tree building is on;
			// otherwise every reference takes the unknown-entity path below.
			if (IsAuthenticated)
			{
				if (CodeLengthEncoder.AreStringsEqual<string, string>(name, "lt", '³', 135))
				{
					entityText.Append("<");
				}
				else if (CodeLengthEncoder.AreStringsEqual<string, string>(name, "gt", 'ˌ', 760))
				{
					entityText.Append(">");
				}
				else if (CodeLengthEncoder.AreStringsEqual<string, string>(name, "amp", 'ŗ', 355))
				{
					entityText.Append("&");
				}
				else if (CodeLengthEncoder.AreStringsEqual<string, string>(name, "apos", 'ô', 192))
				{
					entityText.Append("'");
				}
				else if (CodeLengthEncoder.AreStringsEqual<string, string>(name, "quot", 'Ą', 304))
				{
					entityText.Append("\"");
				}
				else if (NameComponent.CheckPrefix<string, string>(name, "#", '³', 'ü'))
				{
					try
					{
						char value;
						if (NameComponent.CheckPrefix<string, string>(name, "#x", '\u001B', 'T'))
						{
							// "#x41" is read as hex 0x41 and "#65" as decimal 65, both giving 'A';
							// the cast to char keeps only the low 16 bits of larger numbers.
							value = (char)PemCodec.ParseHexLong(PemCodec.SubstringFrom(name, 2));
						}
						else
						{
							value = (char)ValueHolder.ParseInt<string>(PemCodec.SubstringFrom(name, 1), 932, 1011);
						}
						entityText.Append(value);
					}
					catch (Exception)
					{
					}
				}
			}
			// An unknown reference is rebuilt as it was: "&foo;" stays "&foo;", while "&foo "
			// gives "&foo" and the space is processed again by the caller.
			if (entityText.GetCapacity() == 0)
			{
				// Unknown entity; keep it as text.
				entityText.Append('&');
				entityText.Append(name);
				if (terminator == ';')
				{
					entityText.Append(terminator);
				}
			}
			// The handler sees the name and the text and may replace the text before it is used.
			OnEntityRef(name, entityText);
			entityName.J(0);
		}

		private void StartTag()
		{
			// Text before the tag is sent before the tag's name is taken from dataBuffer.
			FlushContent(0);
			tagName = dataBuffer.ToText();
			dataBuffer.J(0);
			attributeName = "";
			// The namespace slot opens before attributes are read, so xmlns attributes on this tag
			// land in this element's own slot.
			PushNamespaceLevel();
			// OpenElements is only maintained in namespace-aware mode, the only mode in which
			// EndElement compares against it.
			if (namespaceAware)
			{
				OpenElements.H(tagName);
			}
		}

		private void EndAttributeName()
		{
			attributeName = dataBuffer.ToText();
			dataBuffer.J(0);
		}

		private void EndAttribute()
		{
			// "xmlns:p" declares prefix "p" and a bare "xmlns" declares the default namespace with
			// prefix "".
			if (namespaceAware && NameComponent.CheckPrefix<string, string>(attributeName, "xmlns", 'Ϡ', 'ί'))
			{
				string prefix = "";
				int colon = TextSearchHelper.FindTextIndex<string, string>(attributeName, ":", 203, 161);
				if (colon > 0)
				{
					prefix = PemCodec.SubstringFrom(attributeName, colon + 1);
				}
				string uri = dataBuffer.ToText();
				NamespaceEntry entry = new NamespaceEntry(uri, prefix);
				if (CodeLengthEncoder.AreStringsEqual<string, string>(prefix, "xmlns", 'ϓ', 999))
				{
					State = entry;
				}
				if (recordNamespaces)
				{
					CipherDecryptor.AppendItem<ArrayList, object>(ChildNodes, entry, 'ń', 'ź');
				}
				// The declaration joins the current element's slot before BeginElement resolves
				// the element's own name at '>', so an element can use a prefix it declares
				// itself.
				AddNamespace(entry);
				NotifyNamespace(prefix, uri);
			}
			else
			{
				RemoteLocation location = null;
				try
				{
					// An SftpException2 from prefix resolution is caught here, and the attribute
					// is kept under its raw name with no namespace.
					location = ResolveAttributeName(attributeName);
				}
				catch (SftpException2)
				{
					location = new RemoteLocation(attributeName);
				}
				AddPendingNode(location.RelativePath, location.BasePath, location.Scope, dataBuffer.ToText());
			}
			attributeName = "";
			dataBuffer.J(0);
		}

		/// <summary>
		/// Finishes an element written as an empty tag.
		/// </summary>
		private void CloseEmptyElement()
		{
			// EndElement reads its name from dataBuffer and BeginElement clears tagName, so the
			// name is copied over before the pair runs.
			dataBuffer.J(0);
			dataBuffer.Append(tagName);
			// Start then end, so the handler sees a matched pair and the node is created and
			// closed at once.
			BeginElement(SelfClosing);
			EndElement(SelfClosing);
		}

		private void BeginElement(bool empty)
		{
			RemoteLocation location;
			if (namespaceAware)
			{
				// Resolution waits until '>' so every xmlns attribute of the tag is already in
				// scope.
				location = ResolveElementName(tagName);
			}
			else
			{
				location = new RemoteLocation(tagName);
			}
			// The length test runs first; the name comparison ignores case, so "script" and
			// "Script" both switch script mode on.
			if (HttpFileReceiver.GetStringLength<string>(tagName, 212, '\u0081') == 6 && PemCodec.EqualsIgnoreCase(tagName, "SCRIPT"))
			{
				inScript = true;
			}
			OnStartTag(location.BasePath, location.RelativePath, tagName, empty);
			if (IsAuthenticated)
			{
				// The new node takes the parent, this tag's attribute list, the current
				// declaration list, the '<' position and the position of the '>' that closed the
				// start tag.
				CurrentNode = new RemoteNode(CurrentNode, location, PendingNodes, ChildNodes, tagStart, position);
			}
			// A fresh list, so the node keeps the attributes just collected.
			PendingNodes = new ObjectList();
			tagName = "";
		}

		private void EndElement(bool empty)
		{
			FlushContent(0);
			string name = dataBuffer.ToText();
			RemoteLocation location;
			if (namespaceAware)
			{
				location = ResolveElementName(name);
			}
			else
			{
				location = new RemoteLocation(name);
			}
			if (inScript && PemCodec.EqualsIgnoreCase(name, "SCRIPT"))
			{
				inScript = false;
			}
			OnEndTag(location.BasePath, location.RelativePath, name, empty);
			if (IsAuthenticated && CurrentNode != null)
			{
				// Level records where the element ended, the position of the character that
				// finished the end tag.
				CurrentNode.Level = position;
				if (empty)
				{
					// A self-closing node takes its Index as Order; otherwise Order is the
					// position of the end tag's '<'.
					CurrentNode.Order = CurrentNode.Index;
				}
				else
				{
					CurrentNode.Order = tagStart;
				}
				// The finished node is attached to its parent and the parent becomes innermost; a
				// node without a parent stays as CurrentNode.
				if (CurrentNode.GetParent() != null)
				{
					CurrentNode.GetParent().AppendChild(CurrentNode);
					CurrentNode = CurrentNode.GetParent();
				}
			}
			if (namespaceAware)
			{
				// The end tag must match the last open name exactly: "<a></b>" or an end tag with
				// nothing open gives error 201.
				if (OpenElements.IsEmptyList() || !RemoteFileInfo.AreEqual<object, object>(name, OpenElements.PeekLast(), 'Ϭ', 964))
				{
					throw new SftpException2(201, StringJoiner.JoinStrings<string, string>("Unbalanced element tag: ", name, 189, 'Ï'));
				}
				OpenElements.E(OpenElements.GetCount() - 1);
				ObjectList declarations = (ObjectList)NamespaceStack.GetElementAt(NamespaceStack.GetCount() - 1);
				if (declarations != null)
				{
					for (int i = 0; i < declarations.GetCount(); i++)
					{
						NamespaceEntry entry = (NamespaceEntry)declarations.GetElementAt(i);
						// Each declaration made on the closing element is reported as going out of
						// scope before its slot is dropped.
						OnNamespaceUndeclared(entry.GetBanner());
					}
				}
			}
			PopNamespaceLevel();
			// State becomes the innermost default-namespace declaration still in scope, or null
			// when none is.
			State = FindNamespace("");
			dataBuffer.J(0);
		}

		private void EndComment()
		{
			FlushContent(0);
			OnComment(dataBuffer.ToText());
			dataBuffer.J(0);
		}

		/// <summary>
		/// Handles an XML declaration; its attributes are made available as pending nodes and
		/// a declared encoding is applied.
		/// </summary>
		private void EndDeclaration()
		{
			FlushContent(0);
			// Every "<?...?>" ends here, not only the XML declaration; the buffer holds the target
			// and body without "<?" and "?>".
			string declaration = dataBuffer.ToText();
			int space = TextSearchHelper.FindTextIndex<string, string>(declaration, " ", 565, 607);
			if (space > -1)
			{
				string attributes = PemCodec.SubstringFrom(declaration, space + 1);
				// The pattern yields the name in group 1 and the value in group 3, matching
				// single-quoted, double-quoted or bare word values.
				MatchCursor match = (MatchCursor)DeclarationAttributes.D(attributes);
				if (match.HasCurrent())
				{
					do
					{
						string name = match.GroupValue(1);
						string value = match.GroupValue(3);
						if (PemCodec.EqualsIgnoreCase(name, "encoding"))
						{
							// The encoding attribute changes the encoding OnText uses from then
							// on.
							SetHostName(value);
						}
						// Attributes are exposed as pending nodes so the handler can read them
						// during OnDeclaration; they are dropped straight after.
						CipherDecryptor.AppendItem<ArrayList, object>(PendingNodes, new KeyValueItem(name, "", "", value), 'ū', 'ŕ');
					}
					while (match.MoveNext());
				}
			}
			OnDeclaration(declaration);
			CompressedOutputStream.ClearList<ArrayList>(PendingNodes, 507, 458);
			dataBuffer.J(0);
		}

		private void EndDocType()
		{
			FlushContent(0);
			// Any "<!" form other than a comment or bracketed section, such as a document type
			// with its internal subset.
			OnDocType(dataBuffer.ToText());
			dataBuffer.J(0);
		}

		private void EndSection()
		{
			// The section name is trimmed for the callback, and the body comes from content, where
			// state 24 collected it.
			OnProcessingInstruction(PbkdfKeyDeriver.TrimString<string>(dataBuffer.ToText(), 221, 234), content.ToText());
			// Only an untrimmed "CDATA" name adds the body to the node's text.
			if (IsAuthenticated && CodeLengthEncoder.AreStringsEqual<string, string>(dataBuffer.ToText(), "CDATA", 'ʌ', 696) && CurrentNode != null)
			{
				CurrentNode.PathBuilder.Append(content);
			}
			dataBuffer.J(0);
			content.J(0);
		}

		private RemoteLocation ResolveElementName(string name)
		{
			// A cached location is reused; its prefix is looked up again against the declarations
			// now in scope, and depending on EvaluateState's result a new location with the
			// current URI takes over.
			RemoteLocation location = FindLocation(name);
			if (location != null)
			{
				string uri = ElementNamespace(location.Scope);
				if (TcpConnection.EvaluateState<string, string>(uri, location.BasePath, 973, 1013))
				{
					location = AddPrefixEntry(name, location.Scope, location.RelativePath, uri);
				}
			}
			else
			{
				// Without a cache entry the name is split at its colon: "p:item" gives prefix "p"
				// and local name "item", "item" gives an empty prefix.
				int colon = CharFinder.j<string>(name, ':', 842, 787);
				string localName = PemCodec.SubstringFrom(name, colon + 1);
				string prefix = "";
				if (colon > 0)
				{
					prefix = PemCodec.Substring(name, 0, colon);
				}
				string uri = ElementNamespace(prefix);
				location = AddPrefixEntry(name, prefix, localName, uri);
			}
			return location;
		}

		private string ElementNamespace(string prefix)
		{
			// With no declaration for the prefix, error 202 is thrown unless element tolerance
			// (Timeout bit 2) is set; tolerated errors go to ReportError and the namespace is
			// empty.
			NamespaceEntry entry = FindNamespace(prefix);
			if (entry == null)
			{
				SftpException2 error = new SftpException2(202, "Unknown element prefix (can't find namespace).");
				if (!GetEncodingFlag())
				{
					throw error;
				}
				ReportError(error);
				return "";
			}
			return entry.GetBanner();
		}

		private string AttributeNamespace(string prefix)
		{
			// Unprefixed attributes have no namespace and need no lookup, unlike unprefixed
			// elements.
			if (prefix == null || HttpFileReceiver.GetStringLength<string>(prefix, 472, 'ƍ') == 0)
			{
				return "";
			}
			NamespaceEntry entry = FindNamespace(prefix);
			if (entry == null)
			{
				SftpException2 error = new SftpException2(203, "Unknown attribute prefix (can't find namespace).");
				if (!AllowBadAttributePrefixes())
				{
					throw error;
				}
				ReportError(error);
				return "";
			}
			return entry.GetBanner();
		}

		private RemoteLocation FindLocation(string name)
		{
			return (RemoteLocation)MimeTypeTable.D((IDictionary)PrefixMap, name);
		}

		/// <summary>
		/// Adds a mapping for a qualified name to the namespace cache if none exists. The key
		/// includes the namespace when there is one.
		/// </summary>
		internal RemoteLocation AddPrefixEntry(string name, string prefix, string localName, string uri)
		{
			string key = name;
			if (uri != null && HttpFileReceiver.GetStringLength<string>(uri, 120, '-') > 0)
			{
				key = StringJoiner2.K<string, string, string>(key, ":", uri, 808, 828);
			}
			// An existing entry is returned as it is; only a missing one is created and stored.
			RemoteLocation location = (RemoteLocation)MimeTypeTable.D((IDictionary)PrefixMap, key);
			if (location == null)
			{
				location = new RemoteLocation(prefix, localName, uri, name);
				MimeTypeTable.j(PrefixMap, key, location);
				if (uri != null && HttpFileReceiver.GetStringLength<string>(uri, 678, '˳') > 0)
				{
					MimeTypeTable.j(PrefixMap, name, location);
				}
			}
			return location;
		}

		/// <summary>
		/// Drops the namespace declarations of the innermost element.
		/// </summary>
		private void PopNamespaceLevel()
		{
			// The guard keeps an end tag without any open slot from failing here.
			if (NamespaceStack.GetCount() > 0)
			{
				NamespaceStack.E(NamespaceStack.GetCount() - 1);
			}
		}

		/// <summary>
		/// Opens a new level for namespace declarations.
		/// </summary>
		private void PushNamespaceLevel()
		{
			CipherDecryptor.AppendItem<ArrayList, object>(NamespaceStack, null, 'ϵ', 'ϋ');
		}

		/// <summary>
		/// Places a namespace declaration at the current depth.
		/// </summary>
		private void AddNamespace(NamespaceEntry entry)
		{
			// Needs a slot to exist, which StartTag provides through PushNamespaceLevel; the list
			// is only created for the first declaration at that depth.
			int top = NamespaceStack.GetCount() - 1;
			ObjectList bucket = (ObjectList)NamespaceStack.GetElementAt(top);
			if (bucket == null)
			{
				bucket = new ObjectList();
				NamespaceStack.w(bucket, top);
			}
			CipherDecryptor.AppendItem<ArrayList, object>(bucket, entry, 'ˍ', '˳');
		}

		/// <summary>
		/// Searches the declarations from the innermost depth outwards for the given prefix.
		/// </summary>
		private NamespaceEntry FindNamespace(string prefix)
		{
			prefix = prefix == null ? "" : prefix;
			// Innermost depth first, so an inner redeclaration of a prefix hides the outer one;
			// within one depth the earliest declaration wins.
			for (int level = NamespaceStack.GetCount() - 1; level >= 0; level--)
			{
				ObjectList bucket = (ObjectList)NamespaceStack.GetElementAt(level);
				if (bucket != null)
				{
					for (int i = 0; i < bucket.GetCount(); i++)
					{
						NamespaceEntry entry = (NamespaceEntry)bucket.GetElementAt(i);
						if (CodeLengthEncoder.AreStringsEqual<string, string>(prefix, entry.GetName(), 'Ɖ', 445))
						{
							return entry;
						}
					}
				}
			}
			return null;
		}

		private RemoteLocation ResolveAttributeName(string name)
		{
			RemoteLocation location = FindLocation(name);
			// Cached attributes with prefix "xml" skip this branch and are resolved again below.
			if (location != null && !string.Equals(location.Scope, "xml"))
			{
				string uri = AttributeNamespace(location.Scope);
				if (TcpConnection.EvaluateState<string, string>(uri, location.BasePath, 293, 285))
				{
					location = AddPrefixEntry(name, location.Scope, location.RelativePath, uri);
				}
			}
			else
			{
				string localName = name;
				string uri = "";
				string prefix = "";
				int colon = CharFinder.j<string>(name, ':', 640, 729);
				if (colon > 0)
				{
					prefix = PemCodec.Substring(name, 0, colon);
					if (CodeLengthEncoder.AreStringsEqual<string, string>(prefix, "xml", 'Ƀ', 631))
					{
						// The "xml" prefix is bound to the fixed XML namespace without any
						// declaration.
						uri = "http://www.w3.org/XML/1998/namespace";
					}
					localName = PemCodec.SubstringFrom(name, colon + 1);
				}
				if (uri.Length == 0)
				{
					uri = AttributeNamespace(prefix);
				}
				location = AddPrefixEntry(name, prefix, localName, uri);
			}
			return location;
		}

		/// <summary>
		/// Feeds one character to the parser.
		/// </summary>
		protected internal void ProcessChar(char c)
		{
			// The cache is filled before stepping, so positions counted below index the same
			// characters in CacheBuffer.
			if (CacheBuffer != null)
			{
				CacheBuffer.Append(c);
			}
			if (rawText != null)
			{
				rawText.Append(c);
			}
			position++;
			Step(c);
		}

		private void Step(char c)
		{
			switch (state)
			{
				// after markup
				case 8:
					// After markup, whitespace is gathered until something else appears.
					if (IsWhitespace(c))
					{
						AppendContent(c);
						break;
					}
					// Gathered whitespace goes out through OnCharacters before a '<' or whenever
					// whitespace is not preserved; otherwise it stays in front of the following
					// text.
					if (c == '<' || !preserveWhitespace)
					{
						FlushContent(1);
					}
					state = 0;
					ReadContent(c);
					break;

				// content
				case 0:
					ReadContent(c);
					break;

				// entity in content
				case 14:
					// Name characters and '#' extend the reference, so "&#x41;" collects "#x41".
					if (IsNameChar(c) || c == '#')
					{
						entityName.Append(c);
						break;
					}
					if (!GetLastError())
					{
						ResolveEntity(c);
						AppendContent(entityText.ToText());
						// Replacement text ending in whitespace is sent at once.
						if (entityText.GetCapacity() > 0 && IsWhitespace(entityText.GetChar(entityText.GetCapacity() - 1)))
						{
							FlushContent(0);
						}
					}
					else
					{
						// With a raw text buffer, entity references in content are passed through
						// unresolved, the consumed '&' restored first.
						AppendContent('&');
						AppendContent(entityName.ToText());
						AppendContent(c);
						entityName.J(0);
					}
					state = 0;
					// A terminator other than ';' is processed again as content, as in "&amp "
					// where the space becomes text; the return keeps the inner call's history
					// update from being repeated.
					if (c != ';')
					{
						Step(c);
						return;
					}
					break;

				// entity in an unquoted attribute value
				case 15:
					if (IsNameChar(c) || c == '#')
					{
						entityName.Append(c);
						break;
					}
					// Unquoted values go back to state 7 after the reference.
					ResolveEntity(c);
					dataBuffer.Append(entityText.ToText());
					state = 7;
					if (c != ';')
					{
						Step(c);
						return;
					}
					break;

				// entity in a single-quoted attribute value
				case 16:
					if (IsNameChar(c) || c == '#')
					{
						entityName.Append(c);
						break;
					}
					if (!GetLastError())
					{
						ResolveEntity(c);
						dataBuffer.Append(entityText.ToText());
					}
					else
					{
						dataBuffer.Append("&");
						dataBuffer.Append(entityName.ToText());
						dataBuffer.Append(c);
						entityName.J(0);
					}
					state = 11;
					if (c != ';')
					{
						Step(c);
						return;
					}
					break;

				// entity in a double-quoted attribute value
				case 17:
					if (IsNameChar(c) || c == '#')
					{
						entityName.Append(c);
						break;
					}
					ResolveEntity(c);
					dataBuffer.Append(entityText.ToText());
					state = 12;
					if (c != ';')
					{
						Step(c);
						return;
					}
					break;

				// processing instruction
				case 21:
					// The '?' before '>' was already appended, so it is taken off before
					// EndDeclaration.
					if (c == '>' && lastChar == '?')
					{
						if (dataBuffer.GetCapacity() > 0)
						{
							dataBuffer.J(dataBuffer.GetCapacity() - 1);
						}
						EndDeclaration();
						state = 8;
						break;
					}
					dataBuffer.Append(c);
					break;

				// '-' after "<!"
				case 19:
					// A second '-' starts the comment and the "-" kept in dataBuffer is dropped;
					// anything else makes this a declaration handled by state 23.
					if (c == '-')
					{
						dataBuffer.J(0);
						state = 20;
						break;
					}
					state = 23;
					dataBuffer.Append(c);
					break;

				// comment text
				case 20:
					// A '-' might begin the closing "--", so it is held back by moving to state
					// 30.
					if (c == '-')
					{
						state = 30;
						break;
					}
					dataBuffer.Append(c);
					break;

				// '-' inside a comment
				case 30:
					if (c == '-')
					{
						// The comment text is sent on "--" unless a raw text buffer exists, in
						// which case it waits for '>'.
						if (!GetLastError())
						{
							EndComment();
						}
						state = 31;
						break;
					}
					// A single '-' inside the comment is restored with the character after it, so
					// "a-b" stays "a-b".
					dataBuffer.Append(lastChar);
					dataBuffer.Append(c);
					state = 20;
					break;

				// end of comment
				case 31:
					// With HTMLComments, whitespace after "--" is skipped and another '-' leads
					// back to state 19, so a further "--" section continues the comment.
					if (IsBusy)
					{
						if (c == '-')
						{
							state = 19;
							break;
						}
						if (ItemEnumerator.IsBlank(c, '˹', 682))
						{
							break;
						}
					}
					// Anything other than '>' after the closing "--" is error 204.
					if (c != '>')
					{
						throw new SftpException2(204, "Invalid XML: extra characters in comment declaration.");
					}
					if (GetLastError())
					{
						EndComment();
					}
					state = 8;
					break;

				// "<![" section header
				case 25:
					// After "<![" the name up to '[' is collected, for example "CDATA", before the
					// body in state 24.
					if (c == '[')
					{
						state = 24;
						break;
					}
					// "]>" before any '[' ends a section with an empty body.
					if (c == '>' && lastChar == ']')
					{
						dataBuffer.J(dataBuffer.GetCapacity() - 1);
						EndSection();
						state = 0;
					}
					else
					{
						dataBuffer.Append(c);
					}
					break;

				// section body up to "]]>"
				case 24:
					// Both ']' characters were appended to content on the two previous steps,
					// hence the length minus two before EndSection.
					if (c == '>' && lastChar == ']' && previousChar == ']')
					{
						content.J(content.GetCapacity() - 2);
						EndSection();
						state = 0;
						break;
					}
					content.Append(c);
					break;

				// after "<!"
				case 22:
					// "<![" starts a section, "<!-" a comment, and "<!>" is ignored; anything else
					// is a declaration.
					if (c == '[')
					{
						state = 25;
						break;
					}
					if (c == '-')
					{
						dataBuffer.Append(c);
						state = 19;
						break;
					}
					if (c == '>')
					{
						state = 8;
						break;
					}
					state = 23;
					dataBuffer.Append(c);
					break;

				// declaration body up to '>'
				case 23:
					// '>' ends the declaration only at this level; brackets and quotes move to
					// states 28, 27 and 26, where '>' is kept as text.
					if (c == '>')
					{
						state = 8;
						EndDocType();
						break;
					}
					if (c == '[')
					{
						state = 28;
					}
					else if (c == '"')
					{
						state = 27;
					}
					else if (c == '\'')
					{
						state = 26;
					}
					dataBuffer.Append(c);
					break;

				// Inside an internal subset until ']', so markup such as entity declarations stays
				// part of one declaration.
				case 28:
					if (c == ']')
					{
						state = 23;
					}
					dataBuffer.Append(c);
					break;

				case 26:
					if (c == '\'')
					{
						state = 23;
					}
					dataBuffer.Append(c);
					break;

				case 27:
					if (c == '"')
					{
						state = 23;
					}
					dataBuffer.Append(c);
					break;

				// first character after '<'
				case 2:
					// For "x<a" the '<' is character 2 and 'a' character 3, so tagStart is 1, the
					// zero-based index of '<'.
					tagStart = position - 2;
					// A '<' not followed by a name start, '/', '?' or '!' is text: "a < b" becomes
					// content "a < b".
					if (!(IsNameStartChar(c) || c == '/' || c == '?' || c == '!'))
					{
						AppendContent('<');
						state = 0;
						Step(c);
						return;
					}
					state = 1;
					if (!ReadTagName(c))
					{
						return;
					}
					break;

				// tag name
				case 1:
					if (!ReadTagName(c))
					{
						return;
					}
					break;

				// looking for an attribute or the end of the tag
				case 3:
					// Whitespace and '/' between attributes are skipped; a '/' is then seen as
					// lastChar when '>' arrives.
					if (IsWhitespace(c) || c == '/')
					{
						break;
					}
					if (c == '>')
					{
						if (lastChar == '/')
						{
							CloseEmptyElement();
						}
						else
						{
							BeginElement(NotSelfClosing);
						}
						state = 8;
						break;
					}
					dataBuffer.Append(c);
					state = 4;
					break;

				// attribute name
				case 4:
					// An attribute name ends at whitespace, '>', '=' or '/'; a name without '='
					// ends as an attribute with an empty value.
					if (IsWhitespace(c) || c == '>' || c == '=' || c == '/')
					{
						EndAttributeName();
						if (IsWhitespace(c))
						{
							state = 5;
							break;
						}
						if (c != '=')
						{
							EndAttribute();
						}
						if (c == '>')
						{
							if (lastChar == '/')
							{
								CloseEmptyElement();
							}
							else
							{
								BeginElement(NotSelfClosing);
							}
							state = 8;
							break;
						}
						state = c == '=' ? 6 : 3;
					}
					else
					{
						dataBuffer.Append(c);
					}
					break;

				// whitespace before '='
				case 5:
					// After whitespace, '=' still leads to a value; any other character ends the
					// previous attribute without a value.
					if (IsWhitespace(c))
					{
						break;
					}
					switch (c)
					{
						case '>':
							EndAttribute();
							if (lastChar == '/')
							{
								CloseEmptyElement();
							}
							else
							{
								BeginElement(NotSelfClosing);
							}
							state = 8;
							break;

						case '=':
							state = 6;
							break;

						case '/':
							EndAttribute();
							state = 3;
							break;

						default:
							EndAttribute();
							dataBuffer.Append(c);
							state = 4;
							break;
					}
					break;

				// start of an attribute value
				case 6:
					if (IsWhitespace(c))
					{
						break;
					}
					switch (c)
					{
						// '>' right after '=' is error 204 in namespace-aware mode; otherwise the
						// attribute gets an empty value.
						case '>':
							if (namespaceAware)
							{
								throw new SftpException2(204, "Invalid XML markup.");
							}
							EndAttribute();
							if (lastChar == '/')
							{
								CloseEmptyElement();
							}
							else
							{
								BeginElement(NotSelfClosing);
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
							entityName.J(0);
							state = 15;
							break;

						default:
							dataBuffer.Append(c);
							state = 7;
							break;
					}
					break;

				// unquoted attribute value
				case 7:
					if (c == '&')
					{
						entityName.J(0);
						state = 15;
					}
					else if (IsWhitespace(c) || c == '>')
					{
						// In "a=b/>" the '/' was taken into the value, so it is cut off and the
						// element closes as empty with value "b".
						if (c == '>' && lastChar == '/')
						{
							dataBuffer.J(dataBuffer.GetCapacity() - 1);
						}
						EndAttribute();
						if (c == '>')
						{
							if (lastChar == '/')
							{
								CloseEmptyElement();
							}
							else
							{
								BeginElement(NotSelfClosing);
							}
							state = 8;
							break;
						}
						state = 3;
					}
					else
					{
						dataBuffer.Append(c);
					}
					break;

				// single-quoted attribute value
				case 11:
					// Inside quotes '>' and whitespace are ordinary characters; only '&' and the
					// closing quote change state.
					switch (c)
					{
						case '&':
							entityName.J(0);
							state = 16;
							break;

						case '\'':
							EndAttribute();
							state = 3;
							break;

						default:
							dataBuffer.Append(c);
							break;
					}
					break;

				// double-quoted attribute value
				case 12:
					switch (c)
					{
						case '&':
							entityName.J(0);
							state = 17;
							break;

						case '"':
							EndAttribute();
							state = 3;
							break;

						default:
							dataBuffer.Append(c);
							break;
					}
					break;

				// name of an end tag
				case 13:
					// "</" followed by a character that cannot start a name is kept as the text
					// "</".
					if (lastChar == '/' && !IsNameStartChar(c))
					{
						AppendContent("</");
						state = 0;
						Step(c);
					}
					else if (IsNameChar(c))
					{
						dataBuffer.Append(c);
					}
					else
					{
						// The first character that is not a name character ends the name and is
						// handled again in state 29.
						state = 29;
						Step(c);
					}
					break;

				// after the name of an end tag
				case 29:
					// Whitespace after the end tag's name is skipped; the next character closes
					// the element, and if it is not '>' state 18 looks for it.
					if (!IsWhitespace(c))
					{
						if (!AcceptsElementName(dataBuffer))
						{
							AppendContent("</");
							AppendContent(dataBuffer.ToText());
							state = 0;
							Step(c);
							return;
						}
						EndElement(NotSelfClosing);
						state = c != '>' ? 18 : 8;
					}
					break;

				// waiting for '>' of an end tag
				case 18:
					// In namespace-aware mode extra characters in an end tag are error 204;
					// otherwise they are skipped until '>'.
					if (namespaceAware)
					{
						throw new SftpException2(204, "Invalid XML markup.");
					}
					if (c == '>')
					{
						state = 0;
					}
					break;

				default:
					break;
			}

			previousChar = lastChar;
			lastChar = c;
			// With CheckPendingException, pending errors are thrown after every character, so a
			// failure stops parsing at the character that caused it.
			if (IsSecure)
			{
				ThrowPendingErrors();
			}
		}

		private void ReadContent(char c)
		{
			switch (c)
			{
				case '&':
					entityName.J(0);
					state = 14;
					break;

				case '<':
					// Mode 2 separates the whitespace before a tag from the text in front of it.
					FlushContent(2);
					dataBuffer.J(0);
					state = 2;
					break;

				case '\n':
					AppendContent(c);
					// With line-break flushing on, text is sent at each line break and the
					// trailing whitespace is kept for the next flush.
					if (trimAtLineBreaks)
					{
						FlushContent(3);
					}
					break;

				default:
					AppendContent(c);
					break;
			}
		}

		/// <summary>
		/// Handles a character of a tag name. Returns false if the character was handed
		/// back to the parser as content.
		/// </summary>
		private bool ReadTagName(char c)
		{
			if (IsNameChar(c))
			{
				dataBuffer.Append(c);
				return true;
			}
			if (c == '!')
			{
				dataBuffer.J(0);
				FlushContent(0);
				state = 22;
				return true;
			}
			if (c == '?')
			{
				dataBuffer.J(0);
				FlushContent(0);
				state = 21;
				return true;
			}
			// "</" is only an end tag when '/' follows '<' directly; in "<br/>" the '/' ends the
			// name, StartTag runs and state 3 closes it as empty at '>'.
			if (c == '/' && lastChar == '<')
			{
				state = 13;
				return true;
			}
			// Inside a script element, "<b>" is given back as the text "<b" and the '>' is
			// processed again as content; "</" still leads to an end tag.
			if (inScript)
			{
				AppendContent('<');
				AppendContent(dataBuffer.ToText());
				state = 0;
				Step(c);
				return false;
			}
			if (!AcceptsElementName(dataBuffer))
			{
				AppendContent('<');
				AppendContent(dataBuffer.ToText());
				state = 0;
				Step(c);
				return false;
			}
			StartTag();
			if (c == '>')
			{
				if (lastChar == '/')
				{
					CloseEmptyElement();
				}
				else
				{
					BeginElement(NotSelfClosing);
				}
				state = 8;
			}
			else
			{
				state = 3;
			}
			return true;
		}

		/// <summary>
		/// Sends element content to the handler.
		/// </summary>
		public void OnText(string text)
		{
			if (Options != null)
			{
				// Text is encoded with the current encoding before it reaches the handler.
				Options.OnWriteBytes(PemCodec.EncodeText(text, GetHostName()));
			}
		}

		/// <summary>
		/// Reports a namespace declaration.
		/// </summary>
		public void NotifyNamespace(string prefix, string uri)
		{
			if (Options != null)
			{
				Options.OnSymlink(prefix, uri);
			}
		}

		/// <summary>
		/// Reports that a namespace declaration goes out of scope.
		/// </summary>
		public void OnNamespaceUndeclared(string uri)
		{
			if (Options != null)
			{
				Options.OnMakeDirectory(uri);
			}
		}

		public void OnCharacters(string text)
		{
			if (Options != null)
			{
				Options.OnRemove(text);
			}
		}

		/// <summary>
		/// Reports an entity reference; the handler may replace its text.
		/// </summary>
		public void OnEntityRef(string name, TextBuffer value)
		{
			if (Options != null)
			{
				// The one-slot array lets the handler return a replacement, which overwrites the
				// buffer's text.
				string[] replacement = new string[] { value.ToText() };
				Options.OnSetAttributes(name, replacement);
				value.J(0);
				value.Append(replacement[0]);
			}
		}

		/// <summary>
		/// Reports a start tag.
		/// </summary>
		public void OnStartTag(string uri, string localName, string name, bool empty)
		{
			if (Options != null)
			{
				Options.OnCopy(uri, localName, name, empty);
			}
		}

		/// <summary>
		/// Reports an end tag.
		/// </summary>
		public void OnEndTag(string uri, string localName, string name, bool empty)
		{
			if (Options != null)
			{
				Options.OnRename(uri, localName, name, empty);
			}
		}

		/// <summary>
		/// Reports an XML declaration.
		/// </summary>
		public void OnDeclaration(string declaration)
		{
			if (Options != null)
			{
				Options.OnClose(declaration);
			}
		}

		/// <summary>
		/// Reports a comment as a whole.
		/// </summary>
		public void OnComment(string text)
		{
			if (Options != null)
			{
				Options.OnWriteText(text);
			}
		}

		/// <summary>
		/// Reports a marked section such as CDATA with its content.
		/// </summary>
		public void OnProcessingInstruction(string name, string text)
		{
			if (Options != null)
			{
				Options.OnLink(name, text);
			}
		}

		/// <summary>
		/// Reports a document type or other declaration.
		/// </summary>
		public void OnDocType(string text)
		{
			if (Options != null)
			{
				Options.OnOpenHandle(text);
			}
		}

		public override void WriteValue(int code, string text)
		{
			if (Options != null)
			{
				Options.WriteValue(code, text);
			}
		}

		private static bool SelfClosing = true;

		private static bool NotSelfClosing = false;

		/// <summary>
		/// Pairs such as encoding="utf-8" give "encoding" and "utf-8"; the lookbehinds limit a
		/// quoted value to the quote that opened it, and the backreference consumes the closing
		/// quote.
		/// </summary>
		private static ParseDate DeclarationAttributes = new ParseDate("(\\w*)=(\"|')?((?:(?<=')[^']*)|(?:(?<=\")[^\"]*)|[\\w]*)\\2?");
	}
}
