namespace FormulaEngine {
using System;

using System.Collections;


	/// <summary>
	/// ApplyOption hands options it does not recognise to the RunnerConstants base class, and the
	/// owner argument goes to the base constructor.
	/// </summary>
	internal sealed class MarkupReader : RunnerConstants {

		private NamespaceDeclaration2 defaultNamespace = new NamespaceDeclaration2("","");
		/// <summary>
		/// Scanner state code read by ProcessChar; 0 is plain text and 8 is the whitespace run
		/// after a tag, and every other value marks a place inside some markup construct.
		/// </summary>
		private int state = 0;
		/// <summary>
		/// The previous character and the one before it, updated after each step; they let
		/// single-character states detect delimiters such as "/&gt;", "?&gt;", "]&gt;" and
		/// "]]&gt;".
		/// </summary>
		private char lastChar = '\u0000';
		private char prevChar = '\u0000';
		/// <summary>
		/// Holds character data between tags until a FlushBuffer call sends it; inside a marked
		/// section it holds the section content instead.
		/// </summary>
		private TextBuilder2 parseBuffer = null;
		private TextBuilder2 entityBuffer = null;
		/// <summary>
		/// Shared work buffer: it collects the tag name, then each attribute name and in turn its
		/// value, and also the bodies of comments, processing instructions, doctype declarations
		/// and section keywords, so each consumer must truncate it after use.
		/// </summary>
		private TextBuilder2 nameBuffer = null;
		private TextBuilder2 entityValue = null;
		/// <summary>
		/// Second copy of every fed character, active only while non-null; while active, entity
		/// references in text and single-quoted values keep their written form, and comments are
		/// reported at the closing '&gt;' instead of at "--".
		/// </summary>
		private TextBuilder2 secondaryBuffer = null;
		/// <summary>
		/// Raw copy of every fed character; the constructor enables it, and ResetState empties it
		/// without disabling it.
		/// </summary>
		protected internal TextBuilder2 captureBuffer = null;
		private string elementName = null;
		private string attributeName = null;
		private bool validating = false;
		private bool buildTree = false;
		private bool htmlComments = false;
		/// <summary>
		/// Stack of open element names, pushed in StoreElementName and popped in EndElement, kept
		/// only while validating is on.
		/// </summary>
		protected internal ObjectList2 openElements = null;
		/// <summary>
		/// One slot per open tag, pushed as null and replaced by a list on the first namespace
		/// declaration in that tag; FindNamespace searches it from the last slot backwards.
		/// </summary>
		protected internal ObjectList2 namespaceScopes = null;
		protected internal ObjectList2 namespaceList = null;
		/// <summary>
		/// Maps a name, and for namespaced entries also name plus ':' plus namespace URI, to its
		/// PathEntry; ResetState does not clear it, so entries outlive a single parse.
		/// </summary>
		protected internal System.Collections.Hashtable elementCache = new System.Collections.Hashtable();
		private bool collectNamespaces = true;
		/// <summary>
		/// Last path accepted by SelectNodeAndFocus, or the focused node's own path when
		/// resolveXPathOnSet is on; ResetAll clears it.
		/// </summary>
		private string currentXPath = "";
		private bool resolveXPathOnSet = true;
		protected internal ObjectList2 attributes = null;
		/// <summary>
		/// While a tree is built, the innermost open node; since EndElement climbs only while a
		/// parent exists, the outermost element stays here after the document closes, and
		/// SelectNode starts from it.
		/// </summary>
		protected internal XmlElement currentNode = null;
		/// <summary>
		/// Node chosen by SelectNodeAndFocus; relative paths start here when it is set.
		/// </summary>
		protected internal XmlElement focusNode = null;
		private NamespaceDeclaration2 currentNamespace = null;
		private string extraNameChars = "";
		private string extraWhitespaceChars = "";
		/// <summary>
		/// Bit 1 ignores unknown attribute prefixes and bit 2 unknown element prefixes; the
		/// starting value 3 sets both.
		/// </summary>
		private int ignoreFlags = 3;
		/// <summary>
		/// Matches name=value pairs in a processing instruction: group 1 is the name, group 2 the
		/// opening quote if any, group 3 the value, and the back-reference makes the same quote
		/// close it.
		/// </summary>
		private static PatternMatcher attributePattern = new PatternMatcher("(\\w*)=(\"|')?((?:(?<=')[^']*)|(?:(?<=\")[^\"]*)|[\\w]*)\\2?");
		private bool normalizeNewlines = true;
		private bool inScript = false;
		private bool preserveWhitespace = false;
		private bool errorOnEmptyAttr = false;
		/// <summary>
		/// Count of characters fed since the last reset, incremented before each character is
		/// scanned, so during a scan it is the one-based position of that character.
		/// </summary>
		private int position = 0;
		/// <summary>
		/// Zero-based offset of the '&lt;' that opened the most recent tag, start or end.
		/// </summary>
		private int tagStart = 0;
		/// <summary>
		/// Named values for the isEmpty argument of StartElement and EndElement.
		/// </summary>
		private static bool EmptyTag = true;
		private static bool OpenTag = false;
		private ParseEventSink sink = null;

		/// <summary>
		/// A sink argument that is not a ParseEventSink leaves sink null, and every Notify method
		/// then does nothing.
		/// </summary>
		public MarkupReader(object eventSink, object owner) : base(owner) {
			// Keep a reference to the event sink when one is passed in
			if (eventSink is ParseEventSink) {
				sink = (ParseEventSink)eventSink;
			}
			// Capture is on by default; the buffer has to exist before Initialize because
			// ResetState truncates it.
			captureBuffer = new TextBuilder2();
			this.Initialize();
		}

		//************************  Protected methods ********************
		protected internal override string ApplyOption(KeyValueSetting option) {
			// Each recognised name either answers a flag query with RunnerConstants.dmb followed
			// by the current value, or applies the option's value and returns RunnerConstants.dmb
			// alone.
			if (option.MatchesName("IgnoreBadAttributePrefixes")) {
				if (option.IsFlag()) {
					return (RunnerConstants.dmb + this.IgnoreBadAttributePrefixes());
				}
				this.SetIgnoreBadAttributePrefixes(option.AsBool());
			}
			else if (option.MatchesName("IgnoreBadElementPrefixes")) {
				if (option.IsFlag()) {
					return (RunnerConstants.dmb + this.IgnoreBadElementPrefixes());
				}
				this.SetIgnoreBadElementPrefixes(option.AsBool());
			}
			else if (option.MatchesName("CacheContent")) {
				if (option.IsFlag()) {
					return (RunnerConstants.dmb + this.IsCapturing());
				}
				this.SetCaptureEnabled(option.AsBool());
			}
			else if (option.MatchesName("HTMLComments")) {
				if (option.IsFlag()) {
					return (RunnerConstants.dmb + htmlComments);
				}
				htmlComments = option.AsBool();
			}
			else if (option.MatchesName("ResolveXPathOnSet")) {
				if (option.IsFlag()) {
					return (RunnerConstants.dmb + resolveXPathOnSet);
				}
				this.resolveXPathOnSet = option.AsBool();
			}
			else if (option.MatchesName("CustomNamespace")) {
				if (option.IsFlag()) {
					return RunnerConstants.dmb;
				}
				// The value is a prefix:uri string handled by AddNamespaceDeclaration.
				this.AddNamespaceDeclaration(option.GetValue());
			}
			else if (option.MatchesName("PreserveWhitespace")) {
				if (option.IsFlag()) {
					return (RunnerConstants.dmb + preserveWhitespace);
				}
				this.preserveWhitespace = option.AsBool();
			}
			else if (option.MatchesName("ErrorOnEmptyAttr")) {
				if (option.IsFlag()) {
					return (RunnerConstants.dmb + errorOnEmptyAttr);
				}
				errorOnEmptyAttr = option.AsBool();
			}
			else if (option.MatchesName("HasXPath") && !option.IsFlag()) {
				return (RunnerConstants.dmb + this.HasNode(option.GetValue()));
			}
			else {
				return base.ApplyOption(option);
			}
			return RunnerConstants.dmb;
		}

		// **************************  Public methods *********************
		public void AddNamespaceDeclaration(string declaration) {
			// Splits at the first colon, so "p:urn:x:y" gives prefix "p" and URI "urn:x:y"; a null
			// or colon-free string is ignored.
			int colon = (declaration == null ? -1 : declaration.IndexOf(":"));
			if (colon > -1) {
				string prefix = EncodingHelpers.SubstringRange(declaration,0,colon);
				string uri = EncodingHelpers.SubstringFrom(declaration,colon + 1);
				NamespaceDeclaration2 entry = new NamespaceDeclaration2(uri,prefix);
				if (collectNamespaces) {
					namespaceList.Add(entry);
				}
				// Once names are cached, the declaration only patches cached entries that have
				// this alias and an empty namespace; no scope entry is added, so FindNamespace
				// will not see it.
				if (CollectionHelpers.GetCount(elementCache) > 0) {
					// Apply the namespace to cached elements that use this prefix without one
					IEnumerator keys = CollectionHelpers.GetKeysEnumerator(elementCache);
					while (keys.MoveNext()) {
						string key = (string)keys.Current;
						PathEntry cached = (PathEntry)CollectionHelpers.GetItem(elementCache,key);
						if (cached.Alias.Equals(prefix) && cached.Prefix.Equals("")) {
							cached.Prefix = uri;
						}
					}
				}
				else {
					// With nothing cached, the declaration goes into the innermost scope, creating
					// a base slot first when the stack is empty.
					if (namespaceScopes.ItemCount() == 0) {
						namespaceScopes.Add(null);
					}
					int last = namespaceScopes.ItemCount() - 1;
					ObjectList2 scope = (ObjectList2)namespaceScopes.ItemAt(last);
					if (scope == null) {
						scope = new ObjectList2();
						namespaceScopes.SetAt(scope,last);
					}
					scope.Add(entry);
				}
			}
		}

		// This method determines whether attributes that do not belong to a defined namespace are ignored
		public void SetIgnoreBadAttributePrefixes(bool ignore) {
			// Example: clearing from the default 3 gives 3 & -2 = 2, leaving only element prefixes
			// ignored.
			ignoreFlags = ignore ? ignoreFlags | 1 : ignoreFlags & -2;
		}

		public bool IgnoreBadAttributePrefixes() {
			return ((ignoreFlags & 1) != 0);
		}

		// This method determines whether element tags that do not belong to a defined namespace are ignored
		public void SetIgnoreBadElementPrefixes(bool ignore) {
			// -3 has every bit set except bit 2, so clearing leaves the attribute bit as it was.
			ignoreFlags = ignore ? ignoreFlags | 2 : ignoreFlags & -3;
		}

		public bool IgnoreBadElementPrefixes() {
			return ((ignoreFlags & 2) != 0);
		}

		public bool IsSecondaryCapturing() {
			return (secondaryBuffer != null);
		}

		// **************************  Private Initialization & termination methods
		private void Initialize() {
			parseBuffer = new TextBuilder2();
			entityBuffer = new TextBuilder2(16);
			this.nameBuffer = new TextBuilder2(16);
			entityValue = new TextBuilder2(16);
			openElements = new ObjectList2();
			namespaceScopes = new ObjectList2();
			attributes = new ObjectList2();
			namespaceList = new ObjectList2();
			// Initialize only allocates; ResetState sets the starting values that later resets
			// restore.
			this.ResetState();
		}

		// Sets all internal variables to the default state ready for the next stream parse
		private void ResetState() {
			state = 0;
			lastChar = ' ';
			prevChar = ' ';
			this.inScript = false;
			parseBuffer.TruncateTo(0);
			entityBuffer.TruncateTo(0);
			this.nameBuffer.TruncateTo(0);
			entityValue.TruncateTo(0);
			elementName = "";
			attributeName = "";
			position = 0;
			tagStart = 0;
			openElements.Clear();
			namespaceScopes.Clear();
			currentNode = null;
			focusNode = null;
			attributes.Clear();
			namespaceList.Clear();
			// Starts at the empty default declaration; EndElement later replaces it with whatever
			// FindNamespace("") finds.
			currentNamespace = defaultNamespace;
			if (captureBuffer != null) {
				captureBuffer.TruncateTo(0);
			}
			if (secondaryBuffer != null) {
				secondaryBuffer.TruncateTo(0);
			}
			// FlushDeclaration passes a declared encoding value to this same method; each reset
			// passes "utf-8".
			this.fr("utf-8");
		}

		// Retrieves an attribute value of the current element
		internal string GetAttributeValue(string name) {
			// Linear search by display name; the first match wins, so a repeated attribute yields
			// its first value.
			for (int i = 0; i < attributes.ItemCount(); i++) {
				XmlAttribute attribute = (XmlAttribute)attributes.GetAt(i);
				if (attribute.GetDisplayName().Equals(name)) {
					return attribute.GetValue();
				}
			}
			// A missing attribute gives an empty string unless ErrorOnEmptyAttr is on, in which
			// case error 107 is thrown.
			if (errorOnEmptyAttr) {
				throw new ProcessingException(107, "Attribute does not exist.");
			}
			return "";
		}

		public string GetAttribute(string name) {
			return this.GetAttributeValue(name);
		}

		public void ParseString(string text) {
			this.FeedString(text);
		}

		public void ResetReader() {
			this.ResetAll();
		}

		// Caches the parsed content
		public void SetCaptureEnabled(bool enabled) {
			// Enabling always starts a new buffer with capacity 65536, dropping anything captured
			// so far; disabling drops the buffer.
			captureBuffer = enabled ? new TextBuilder2(65536) : null;
		}

		public bool IsCapturing() {
			return (captureBuffer != null);
		}

		// Get object containing attributes for current element
		public ObjectList2 GetAttributes() {
			ObjectList2 result = (focusNode != null ? focusNode.Namespaces : attributes);
			return result;
		}

		internal void AddAttribute(string path, string prefix, string alias, string value) {
			attributes.Add(new XmlAttribute(path,prefix,alias,value));
		}

		public int GetNamespaceCount() {
			return namespaceList.ItemCount();
		}

		public void SetNormalizeNewlines(bool enabled) {
			this.normalizeNewlines = enabled;
		}

		// Building the tree also turns on validation
		public void SetBuildTree(bool enabled) {
			buildTree = enabled;
			if (enabled) {
				// Turning the tree off later leaves validating on; only SetValidating turns it
				// off.
				validating = true;
			}
		}

		public void SetValidating(bool enabled) {
			validating = enabled;
		}

		// Feeds each character of the string to the parser
		public void FeedString(string text) {
			// A string may end inside a tag or a reference; the scanner state carries over, so
			// input can be fed in pieces.
			int length = text.Length;
			int index = 0;
			while (index < length) {
				this.AppendChar(text[index]);
				index++;
			}
		}

		// Clears the last parse results
		public void ResetAll() {
			// Pending text is sent to the sink before the state is cleared.
			this.FlushBuffer(0);
			this.ResetState();
			currentXPath = "";
			this.AddNamespaceDeclaration(null);
		}

		// Determines if the specified XPath resolves to a node
		public bool HasNode(string xpath) {
			// Empty and "." paths count as not found, and so does any path before a tree exists.
			if (xpath == null || xpath.Equals("") || xpath.Equals(".")) {
				return false;
			}
			if (currentNode == null) {
				return false;
			}
			return (this.SelectNode(xpath) != null);
		}

		// Resolves an XPath expression against the tree, relative to the focused node unless absolute
		public XmlElement SelectNode(string xpath) {
			bool absolute = false;
			// xpath must not be null. A leading '/' makes the path absolute: it is stripped and
			// the walk starts at currentNode instead of the focus, so "/a/b" yields tokens "a" and
			// "b" walked from currentNode.
			if (xpath.StartsWith("/")) {
				absolute = true;
				xpath = EncodingHelpers.SubstringFrom(xpath,1);
			}
			XmlElement node = null;
			if (absolute || focusNode == null) {
				node = currentNode;
			}
			else {
				node = focusNode;
			}
			Tokenizer tokens = new Tokenizer(xpath,"/");
			if (tokens.HasMoreTokens() && node != null) {
				node = node.Select(tokens,absolute);
			}
			return node;
		}

		// Throws if the XPath expression cannot be resolved
		public void ValidateXPath(string xpath) {
			// Empty and "." paths pass without moving the focus; any other path must resolve, and
			// resolving it also moves the focus.
			if (xpath == null || xpath.Equals("") || xpath.Equals(".")) {
				return;
			}
			if (!this.SelectNodeAndFocus(xpath)) {
				throw new ProcessingException(207, "Invalid XPath.");
			}
		}

		// Moves the focus to the node the XPath resolves to
		public bool SelectNodeAndFocus(string xpath) {
			if (xpath == null || xpath.Equals("") || xpath.Equals(".")) {
				return false;
			}
			// Error 210 is thrown while no tree node exists, as after a parse with BuildTree off.
			if (currentNode == null) {
				throw new ProcessingException(210, "DOM tree unavailable (set BuildDOM to true and reparse).");
			}
			XmlElement node = this.SelectNode(xpath);
			// On success the reader's attribute and namespace lists are replaced by lists taken
			// from the focused node, so GetAttributeValue and GetNamespaceCount then answer for
			// that node.
			if (node != null) {
				focusNode = node;
				attributes = focusNode.Namespaces;
				namespaceList = focusNode.Attributes;
				// With resolveXPathOnSet on, the node's own path is stored rather than the path as
				// given.
				if (this.resolveXPathOnSet) {
					xpath = node.GetPath();
				}
				currentXPath = xpath;
			}
			return (node != null);
		}

		// Returns TRUE if the specified value is whitespace, else FALSE
		protected internal bool IsWhitespace(char c) {
			// Form feed counts alongside space, tab, line feed and carriage return, and
			// extraWhitespaceChars can add more.
			return (c == ' ' || c == '\u0009' || c == '\u000a' || c == '\u000d' || c == '\u000c' || (extraWhitespaceChars.IndexOf(c) != -1));
		}

		// Returns TRUE if the specified value is valid in an element name or attribute, else FALSE
		protected internal bool IsNameChar(char c) {
			// Only ASCII letters and digits plus '.', '-', '_' and ':' qualify, so a name ends at
			// the first other character.
			return ((c >= 'A' && c <= 'Z') || (c >= 'a' && c <= 'z') || (c >= '0' && c <= '9') || (c == '.' || c == '-' || c == '_' || c == ':') || (extraNameChars.IndexOf(c) != -1));
		}

		// Returns TRUE if the specified character is a valid first character in an XML element or attribute name
		protected internal bool IsNameStartChar(char c) {
			// Digits, '.' and '-' may continue a name but not start one; after '<' they turn the
			// '<' into plain text.
			return (c >= 'A' && c <= 'Z') || (c >= 'a' && c <= 'z') || (c == '_' || c == ':');
		}

		// Determines whether a tag collected so far is parsed as markup
		private bool ShouldParseTag(TextBuilder2 tag) {
			return true;
		}

		private void BufferChar(char c) {
			parseBuffer.AppendChar(c);
		}

		private void BufferText(string text) {
			parseBuffer.AppendText(text);
		}

		// Flushes the parse buffer to the listener according to the mode:
		// 0 text, 1 whitespace, 2 text with trailing whitespace split off, 3 text keeping trailing whitespace buffered
		private void FlushBuffer(int mode) {
			string text;
			int end;
			// An empty buffer sends nothing in any mode.
			if (parseBuffer.Length() == 0) {
				return;
			}
			switch (mode) {
			// Mode 0 sends the whole buffer as text and, when a tree is built, appends it to the
			// open node's text.
			case 0:
				text = parseBuffer.ToText();
				this.NotifyText(text);
				if (buildTree && currentNode != null) {
					currentNode.TextBuffer.AppendText(text);
				}
				break;
			case 1:
				this.NotifyWhitespaceText(parseBuffer.ToText());
				break;
			case 2:
				// Find where the trailing whitespace begins
				end = parseBuffer.Length();
				// The loop leaves end just past the last non-whitespace character: for "hi  " it
				// stops at 2, and for an all-whitespace buffer it reaches 0, so everything is sent
				// as whitespace.
				while (end > 0) {
					end--;
					if (!this.IsWhitespace(EncodingHelpers.CharAt(parseBuffer,end))) {
						end++;
						break;
					}
				}
				// With PreserveWhitespace on, the trailing run stays part of the text and no
				// whitespace is sent.
				if (this.preserveWhitespace) {
					end = parseBuffer.Length();
				}
				if (end > 0) {
					text = EncodingHelpers.SubstringOf(parseBuffer,0,end);
					this.NotifyText(text);
					if (buildTree && currentNode != null) {
						currentNode.TextBuffer.AppendText(text);
					}
				}
				// Send the remaining whitespace separately
				if (end < parseBuffer.Length()) {
					this.NotifyWhitespaceText(EncodingHelpers.TailOf(parseBuffer,end));
				}
				break;
			case 3:
				// Same scan as mode 2, but PreserveWhitespace is not consulted.
				end = parseBuffer.Length();
				while (end > 0) {
					end--;
					if (!this.IsWhitespace(EncodingHelpers.CharAt(parseBuffer,end))) {
						end++;
						break;
					}
				}
				if (end > 0) {
					text = EncodingHelpers.SubstringOf(parseBuffer,0,end);
					this.NotifyText(text);
					if (buildTree && currentNode != null) {
						currentNode.TextBuffer.AppendText(text);
					}
				}
				// Keep the whitespace for the next flush
				parseBuffer = new TextBuilder2(EncodingHelpers.TailOf(parseBuffer,end));
				return;
			}
			parseBuffer.TruncateTo(0);
		}

		// Resolves the collected entity reference into its replacement text
		private void ResolveEntity(char terminator) {
			// Text gathered before the '&' is flushed first, so "a&amp;b" sends "a" before the
			// replacement is buffered.
			this.FlushBuffer(0);
			entityValue.TruncateTo(0);
			string name = entityBuffer.ToText();
			// Replacement happens only when a tree is built; otherwise every reference falls
			// through to the literal form below.
			if (buildTree) {
				if (name.Equals("lt")) {
					entityValue.AppendText("<");
				}
				else if (name.Equals("gt")) {
					entityValue.AppendText(">");
				}
				else if (name.Equals("amp")) {
					entityValue.AppendText("&");
				}
				else if (name.Equals("apos")) {
					entityValue.AppendText("'");
				}
				else if (name.Equals("quot")) {
					entityValue.AppendText("\"");
				}
				else if (name.StartsWith("#")) {
					// "#x" selects hex and "#" decimal, so "#x41" and "#65" both give the
					// character with code 65; a parse failure leaves the value empty and the
					// literal form is used.
					try {
						char code;
						if (name.StartsWith("#x")) {
							code = (char)EncodingHelpers.ParseHexInt(EncodingHelpers.SubstringFrom(name,2));
						}
						else {
							code = (char)int.Parse(EncodingHelpers.SubstringFrom(name,1));
						}
						entityValue.AppendChar(code);
					}
					catch (Exception) {
					}
				}
			}
			// Keep unknown sequences as they were
			if (entityValue.Length() == 0) {
				// The ';' is put back only when it ended the reference; any other terminator is
				// rescanned by the caller, and an empty name gives just "&".
				entityValue.AppendChar('&');
				entityValue.AppendText(name);
				if (terminator == ';') {
					entityValue.AppendChar(terminator);
				}
			}
			// The sink may replace the value before the caller copies it into the output.
			this.NotifyEntityReplacement(name,entityValue);
			entityBuffer.TruncateTo(0);
		}

		// Stores the element name and opens a new namespace scope
		private void StoreElementName() {
			// Text before the tag is flushed so it is reported before the element.
			this.FlushBuffer(0);
			elementName = this.nameBuffer.ToText();
			this.nameBuffer.TruncateTo(0);
			attributeName = "";
			// Pushing the scope before attributes are read gives this tag's xmlns attributes a
			// slot that EndElement later removes.
			this.PushNamespaceScope();
			if (validating) {
				openElements.Append(elementName);
			}
		}

		private void StoreAttributeName() {
			attributeName = this.nameBuffer.ToText();
			this.nameBuffer.TruncateTo(0);
		}

		// Stores the collected attribute, or a namespace declaration for xmlns attributes
		private void StoreAttribute() {
			// xmlns attributes become namespace declarations only while validating; otherwise they
			// are stored as ordinary attributes. "xmlns:p" yields prefix "p", and a bare "xmlns"
			// the empty prefix that unprefixed elements look up.
			if (validating && attributeName.StartsWith("xmlns")) {
				string prefix = "";
				int colon = attributeName.IndexOf(":");
				if (colon > 0) {
					prefix = EncodingHelpers.SubstringFrom(attributeName,colon + 1);
				}
				// nameBuffer now holds the value, since StoreAttributeName emptied it after taking
				// the name.
				string uri = this.nameBuffer.ToText();
				NamespaceDeclaration2 declaration = new NamespaceDeclaration2(uri,prefix);
				if (prefix.Equals("xmlns")) {
					currentNamespace = declaration;
				}
				if (collectNamespaces) {
					namespaceList.Add(declaration);
				}
				this.AddScopedNamespace(declaration);
				this.NotifyNamespace(prefix,uri);
			}
			else {
				PathEntry entry = null;
				try {
					// Attribute names are resolved whether or not validating is on.
					entry = this.ResolveAttribute(attributeName);
				}
				catch (ProcessingException) {
					// Unknown prefixes are kept as plain names
					entry = new PathEntry(attributeName);
				}
				this.AddAttribute(entry.Path,entry.Prefix,entry.Alias,this.nameBuffer.ToText());
			}
			// Both are reset so the next attribute starts from an empty buffer.
			attributeName = "";
			this.nameBuffer.TruncateTo(0);
		}

		// Handles an empty element tag as a start followed by an end
		private void EndEmptyElement() {
			// EndElement reads the name from nameBuffer and StartElement clears elementName, so
			// the name is copied into the buffer first.
			this.nameBuffer.TruncateTo(0);
			this.nameBuffer.AppendText(elementName);
			this.StartElement(EmptyTag);
			this.EndElement(EmptyTag);
		}

		private void StartElement(bool isEmpty) {
			PathEntry entry = null;
			// Resolution runs when the tag closes, after its attributes, so an xmlns on the same
			// tag is already in scope; an unknown prefix throws error 202 unless element prefixes
			// are ignored.
			if (validating) {
				entry = this.ResolveElement(elementName);
			}
			else {
				entry = new PathEntry(elementName);
			}
			// Script content is passed through as text
			if (EncodingHelpers.EqualsIgnoreCase(elementName,"SCRIPT")) {
				// SCRIPT is matched case-insensitively; while inScript is set, a '<' followed by a
				// name stays text and only end tags are parsed.
				inScript = true;
			}
			// The start tag reaches the sink through NotifyAttribute with the entry's Prefix and
			// Path, the raw name and the empty flag.
			this.NotifyAttribute(entry.Prefix,entry.Path,elementName,isEmpty);
			if (buildTree) {
				// The new node takes the current node as parent plus the current attribute and
				// namespace lists, tagStart and position; it is attached to the parent only in
				// EndElement, and the list handed over is why a new one follows.
				currentNode = new XmlElement(currentNode,entry,attributes,namespaceList,tagStart,position);
			}
			// Re-initialize attribute array for next element
			attributes = new ObjectList2();
			elementName = "";
		}

		private void EndElement(bool isEmpty) {
			// Pending text is flushed so it counts as content of the element being closed.
			this.FlushBuffer(0);
			// The name comes from nameBuffer, filled by the end-tag states or by EndEmptyElement.
			string name = this.nameBuffer.ToText();
			PathEntry entry = null;
			if (validating) {
				entry = this.ResolveElement(name);
			}
			else {
				entry = new PathEntry(name);
			}
			// Only an end tag named SCRIPT leaves script mode.
			if (this.inScript && EncodingHelpers.EqualsIgnoreCase(name,"SCRIPT")) {
				this.inScript = false;
			}
			this.NotifyElementStart(entry.Prefix,entry.Path,name,isEmpty);
			// EndLine gets the character count at the closing '>', and EndColumn the offset of the
			// end tag's '<', or the node's StartColumn for an empty element.
			if (buildTree && currentNode != null) {
				currentNode.EndLine = position;
				if (isEmpty) {
					currentNode.EndColumn = currentNode.StartColumn;
				}
				else {
					currentNode.EndColumn = tagStart;
				}
				// Attach the node to its parent and move up one level
				if (currentNode.GetParent() != null) {
					currentNode.GetParent().AppendChild(currentNode);
					currentNode = currentNode.GetParent();
				}
			}
			// Without validating, mismatched end tags pass; with it, the name must equal the last
			// open name, so "<a><b></a>" throws error 201 at "</a>" because "b" is on top.
			if (validating) {
				if (openElements.IsEmpty() || !name.Equals(openElements.PeekLast())) {
					throw new ProcessingException(201,"Unbalanced element tag: " + name);
				}
				openElements.SetSize(openElements.ItemCount() - 1);
				// Each namespace declared on the closing tag is reported by its display name
				// before its slot is dropped.
				ObjectList2 scope = (ObjectList2)namespaceScopes.ItemAt(namespaceScopes.ItemCount() - 1);
				if (scope != null) {
					for (int i = 0; i < scope.ItemCount(); i++) {
						NamespaceDeclaration2 declaration = (NamespaceDeclaration2)scope.ItemAt(i);
						this.NotifyEndElement(declaration.GetDisplayName());
					}
				}
			}
			this.PopNamespaceScope();
			// The default namespace is looked up again in the remaining scopes and is null when
			// none is declared.
			currentNamespace = this.FindNamespace("");
			this.nameBuffer.TruncateTo(0);
		}

		private void FlushComment() {
			this.FlushBuffer(0);
			this.NotifyComment(this.nameBuffer.ToText());
			this.nameBuffer.TruncateTo(0);
		}

		// Reports a processing instruction and picks up its encoding pseudo-attribute
		private void FlushDeclaration() {
			this.FlushBuffer(0);
			string declaration = this.nameBuffer.ToText();
			// Only the part after the first space is scanned for pairs: "xml version='1.0'
			// encoding='utf-8'" yields version and encoding, and the encoding value goes to fr.
			int space = declaration.IndexOf(" ");
			if (space > -1) {
				string rest = EncodingHelpers.SubstringFrom(declaration,space + 1);
				MatchCursor match = attributePattern.Match(rest);
				if (match.HasMatch()) {
					do {
						string name = match.GetGroupValue(1);
						string value = match.GetGroupValue(3);
						if (EncodingHelpers.EqualsIgnoreCase(name,"encoding")) {
							this.fr(value);
						}
						attributes.Add(new XmlAttribute(name,"","",value));
					} while (match.MoveNext());
				}
			}
			this.NotifyProcessingEnd(declaration);
			// Clearing keeps these pairs out of the next element, which would otherwise take this
			// list.
			attributes.Clear();
			this.nameBuffer.TruncateTo(0);
		}

		private void FlushDoctype() {
			this.FlushBuffer(0);
			this.NotifyDoctype(this.nameBuffer.ToText());
			this.nameBuffer.TruncateTo(0);
		}

		// Reports a marked section such as CDATA
		private void FlushCData() {
			// nameBuffer holds the section keyword and parseBuffer its content; only an untrimmed
			// "CDATA" keyword adds the content to the tree's text.
			this.NotifyPI(this.nameBuffer.ToText().Trim(),parseBuffer.ToText());
			if (buildTree && this.nameBuffer.ToText().Equals("CDATA") && currentNode != null) {
				currentNode.TextBuffer.AppendBuilder(parseBuffer);
			}
			this.nameBuffer.TruncateTo(0);
			parseBuffer.TruncateTo(0);
		}

		// Looks up the element in the cache and resolves its namespace
		private PathEntry ResolveElement(string name) {
			// A cached entry is checked against the namespace now in scope; when they differ, the
			// name is cached again under its namespace-qualified key.
			PathEntry entry = this.LookupCachedElement(name);
			if (entry != null) {
				string ns = this.GetElementNamespace(entry.Alias);
				if (ns != entry.Prefix) {
					entry = this.CacheElement(name,entry.Alias,entry.Path,ns);
				}
			}
			else {
				// Without a colon, IndexOf gives -1 and SubstringFrom(name, 0) keeps the whole
				// name with an empty prefix; "x:item" gives prefix "x" and local name "item".
				int colon = name.IndexOf(':');
				string localName = EncodingHelpers.SubstringFrom(name,colon + 1);
				string prefix = "";
				if (colon > 0) {
					prefix = EncodingHelpers.SubstringRange(name,0,colon);
				}
				string ns = this.GetElementNamespace(prefix);
				entry = this.CacheElement(name,prefix,localName,ns);
			}
			return entry;
		}

		// Retrieves the namespace value for a given element prefix
		private string GetElementNamespace(string prefix) {
			// An unprefixed element looks up the empty prefix, so without a default declaration it
			// also takes this path.
			NamespaceDeclaration2 declaration = this.FindNamespace(prefix);
			if (declaration == null) {
				ProcessingException error = new ProcessingException(202,"Unknown element prefix (can't find namespace).");
				if (!this.IgnoreBadElementPrefixes()) {
					throw error;
				}
				// When ignored, the error is passed to fL and the element gets an empty namespace.
				this.fL(error);
				return "";
			}
			return declaration.GetDisplayName();
		}

		// Retrieves the namespace value for a given attribute prefix
		private string GetAttributeNamespace(string prefix) {
			// Unprefixed attributes get no namespace and never consult the scopes.
			if (prefix == null || prefix.Length == 0) {
				return "";
			}
			NamespaceDeclaration2 declaration = this.FindNamespace(prefix);
			if (declaration == null) {
				ProcessingException error = new ProcessingException(203,"Unknown attribute prefix (can't find namespace).");
				if (!this.IgnoreBadAttributePrefixes()) {
					throw error;
				}
				this.fL(error);
				return "";
			}
			return declaration.GetDisplayName();
		}

		private PathEntry LookupCachedElement(string name) {
			PathEntry entry = (PathEntry)CollectionHelpers.GetItem(elementCache,name);
			return entry;
		}

		// Returns the cached entry for the name and namespace, creating it when missing
		internal PathEntry CacheElement(string name, string alias, string localName, string namespaceUri) {
			// Example: "x:item" in "urn:a" is stored under "x:item:urn:a" and also under "x:item";
			// an existing qualified entry is returned as is, leaving the plain-name slot
			// unchanged.
			string key = name;
			if (namespaceUri != null && namespaceUri.Length > 0) {
				key += ":" + namespaceUri;
			}
			PathEntry entry = (PathEntry)CollectionHelpers.GetItem(elementCache,key);
			if (entry == null) {
				entry = new PathEntry(alias,localName,namespaceUri,name);
				CollectionHelpers.SetItem(elementCache,key,entry);
				if (namespaceUri != null && namespaceUri.Length > 0) {
					CollectionHelpers.SetItem(elementCache,name,entry);
				}
			}
			return entry;
		}

		// Purges the last namespace scope off the stack
		private void PopNamespaceScope() {
			// Popping an empty stack does nothing.
			if (namespaceScopes.ItemCount() > 0) {
				namespaceScopes.SetSize(namespaceScopes.ItemCount() - 1);
			}
		}

		private void PushNamespaceScope() {
			namespaceScopes.Add(null);
		}

		private void AddScopedNamespace(NamespaceDeclaration2 declaration) {
			// Adds to the innermost slot, which StoreElementName pushed for the tag being read.
			int last = namespaceScopes.ItemCount() - 1;
			ObjectList2 scope = (ObjectList2)namespaceScopes.ItemAt(last);
			if (scope == null) {
				scope = new ObjectList2();
				namespaceScopes.SetAt(scope,last);
			}
			scope.Add(declaration);
		}

		// Searches the namespace scopes from the innermost outwards
		private NamespaceDeclaration2 FindNamespace(string prefix) {
			prefix = (prefix == null ? "" : prefix);
			// Inner slots shadow outer ones and, within a slot, the first matching declaration
			// wins; null means no match.
			for (int i = namespaceScopes.ItemCount() - 1; i >= 0; i--) {
				ObjectList2 scope = (ObjectList2)namespaceScopes.ItemAt(i);
				if (scope != null) {
					for (int j = 0; j < scope.ItemCount(); j++) {
						NamespaceDeclaration2 declaration = (NamespaceDeclaration2)scope.ItemAt(j);
						if (prefix.Equals(declaration.GetPrefix())) {
							return declaration;
						}
					}
				}
			}
			return null;
		}

		// Looks up the attribute in the cache and resolves its namespace
		private PathEntry ResolveAttribute(string name) {
			PathEntry entry = this.LookupCachedElement(name);
			// Cached entries with the xml alias skip the check and are rebuilt below with the
			// fixed XML namespace.
			if (entry != null && !"xml".Equals(entry.Alias)) {
				string ns = this.GetAttributeNamespace(entry.Alias);
				if (ns != entry.Prefix) {
					entry = this.CacheElement(name,entry.Alias,entry.Path,ns);
				}
			}
			else {
				string localName = name;
				string ns = "";
				string prefix = "";
				int colon = name.IndexOf(':');
				// A colon at index 0 does not count, so ":a" keeps the whole name and an empty
				// prefix.
				if (colon > 0) {
					prefix = EncodingHelpers.SubstringRange(name,0,colon);
					// The xml prefix needs no declaration; any other prefix is looked up, and an
					// unknown one throws error 203 unless attribute prefixes are ignored.
					if (prefix.Equals("xml")) {
						ns = "http://www.w3.org/XML/1998/namespace";
					}
					localName = EncodingHelpers.SubstringFrom(name,colon + 1);
				}
				if (ns.Length == 0) {
					ns = this.GetAttributeNamespace(prefix);
				}
				entry = this.CacheElement(name,prefix,localName,ns);
			}
			return entry;
		}

		protected internal void AppendChar(char c) {
			// Capture buffers receive the raw character before scanning, so references and markup
			// stay as written.
			if (captureBuffer != null) {
				captureBuffer.AppendChar(c);
			}
			if (secondaryBuffer != null) {
				secondaryBuffer.AppendChar(c);
			}
			position++;
			this.ProcessChar(c);
		}

		// This is the main scan method, implemented as a state machine
		private void ProcessChar(char c) {
			// After a tag, whitespace is collected until other content starts
			if (state == 8) {
				if (this.IsWhitespace(c)) {
					this.BufferChar(c);
				}
				else {
					// Example: after "<a>  x" the two spaces go out as whitespace and 'x' starts
					// text; with PreserveWhitespace on and no '<' following, they stay buffered
					// and join the text.
					if (c == '<' || !this.preserveWhitespace) {
						this.FlushBuffer(1);
					}
					// No break follows, so the character is handled by the switch below in state
					// 0.
					state = 0;
				}
			}
			// A tag opener is only markup when followed by a name, '/', '?' or '!'
			if (state == 2) {
				// position already counts this character, so position - 2 is the offset of the
				// '<': for "<a" it is 0.
				tagStart = position - 2;
				if (!(this.IsNameStartChar(c) || c == '/' || c == '?' || c == '!')) {
					// Example: in "a < b" the space makes the '<' ordinary text, and the space is
					// scanned again as text.
					this.BufferChar('<');
					state = 0;
					this.ProcessChar(c);
					return;
				}
				state = 1;
			}
			switch (state) {
			case 0:
				switch (c) {
				case '&':
					entityBuffer.TruncateTo(0);
					state = 14;
					break;
				case '<':
					// Text before a tag is split so its trailing whitespace is sent as whitespace,
					// not text.
					this.FlushBuffer(2);
					this.nameBuffer.TruncateTo(0);
					state = 2;
					break;
				case '\u000a':
					this.BufferChar(c);
					// Each line feed flushes the finished line as text while its trailing
					// whitespace, the line feed included, waits in the buffer.
					if (this.normalizeNewlines) {
						this.FlushBuffer(3);
					}
					break;
				default:
					this.BufferChar(c);
					break;
				}
				break;
			case 1:
				// The tag name ends at the first character that is not a name character, and that
				// character decides the kind of tag.
				if (this.IsNameChar(c)) {
					this.nameBuffer.AppendChar(c);
					break;
				}
				if (c == '!') {
					this.nameBuffer.TruncateTo(0);
					this.FlushBuffer(0);
					state = 22;
					break;
				}
				if (c == '?') {
					this.nameBuffer.TruncateTo(0);
					this.FlushBuffer(0);
					state = 21;
					break;
				}
				// '/' right after '<' starts an end tag; after a name it is passed on to state 3.
				if (c == '/' && lastChar == '<') {
					state = 13;
					break;
				}
				// In script content only end tags are markup, so "<x" is put back as text and the
				// terminator rescanned.
				if (inScript) {
					this.BufferChar('<');
					this.BufferText(this.nameBuffer.ToText());
					state = 0;
					this.ProcessChar(c);
					return;
				}
				if (!this.ShouldParseTag(this.nameBuffer)) {
					this.BufferChar('<');
					this.BufferText(this.nameBuffer.ToText());
					state = 0;
					this.ProcessChar(c);
					return;
				}
				this.StoreElementName();
				// A '>' right after the name closes a start tag with no attributes; any other
				// character moves to attribute parsing.
				if (c == '>') {
					if (lastChar == '/') {
						this.EndEmptyElement();
					}
					else {
						this.StartElement(OpenTag);
					}
					state = 8;
				}
				else {
					state = 3;
				}
				break;
			case 14:
				// Entity reference in text
				if (this.IsNameChar(c) || c == '#') {
					// '#' is accepted so numeric references such as "&#65;" collect "#65".
					entityBuffer.AppendChar(c);
				}
				else {
					// When secondary capture is active, the raw entity text is kept as written and
					// not resolved. The leading '&' is put back in front of it.
					if (!this.IsSecondaryCapturing()) {
						this.ResolveEntity(c);
						this.BufferText(entityValue.ToText());
					}
					else {
						this.BufferChar('&');
						this.BufferText(entityBuffer.ToText());
						this.BufferChar(c);
						entityBuffer.TruncateTo(0);
					}
					state = 0;
					// The character that ended the reference is only swallowed when it is ';'. Any
					// other terminator is processed again in the new state, so "&amp<" still opens
					// a tag.
					if (c != ';') {
						this.ProcessChar(c);
						return;
					}
				}
				break;
			case 15:
				// Entity reference in an unquoted attribute value
				if (this.IsNameChar(c) || c == '#') {
					entityBuffer.AppendChar(c);
				}
				else {
					// The reference is always resolved here, then scanning returns to the unquoted
					// value and rescans the terminator unless it was ';'.
					this.ResolveEntity(c);
					this.nameBuffer.AppendText(entityValue.ToText());
					state = 7;
					if (c != ';') {
						this.ProcessChar(c);
						return;
					}
				}
				break;
			case 16:
				// Entity reference in a single-quoted attribute value
				if (this.IsNameChar(c) || c == '#') {
					entityBuffer.AppendChar(c);
				}
				else {
					// As in text, secondary capture keeps the raw reference, here inside the
					// attribute value.
					if (!this.IsSecondaryCapturing()) {
						this.ResolveEntity(c);
						this.nameBuffer.AppendText(entityValue.ToText());
					}
					else {
						this.nameBuffer.AppendText("&");
						this.nameBuffer.AppendText(entityBuffer.ToText());
						this.nameBuffer.AppendChar(c);
						entityBuffer.TruncateTo(0);
					}
					state = 11;
					if (c != ';') {
						this.ProcessChar(c);
						return;
					}
				}
				break;
			case 17:
				// Entity reference in a double-quoted attribute value
				if (this.IsNameChar(c) || c == '#') {
					entityBuffer.AppendChar(c);
				}
				else {
					this.ResolveEntity(c);
					this.nameBuffer.AppendText(entityValue.ToText());
					state = 12;
					if (c != ';') {
						this.ProcessChar(c);
						return;
					}
				}
				break;
			case 21:
				// Processing instruction
				if (c == '>' && lastChar == '?') {
					// The '?' of "?>" was appended on the previous step, so it is removed before
					// the body is parsed for pairs.
					if (this.nameBuffer.Length() > 0) {
						this.nameBuffer.TruncateTo(this.nameBuffer.Length() - 1);
					}
					this.FlushDeclaration();
					state = 8;
				}
				else {
					this.nameBuffer.AppendChar(c);
				}
				break;
			case 19:
				// Reached after "<!-": a second '-' starts a comment body, and anything else makes
				// a declaration that keeps the dash.
				if (c == '-') {
					this.nameBuffer.TruncateTo(0);
					state = 20;
				}
				else {
					state = 23;
					this.nameBuffer.AppendChar(c);
				}
				break;
			case 20:
				// Comment body
				if (c == '-') {
					// A single '-' is held back until the next character shows whether it starts
					// "--".
					state = 30;
				}
				else {
					this.nameBuffer.AppendChar(c);
				}
				break;
			case 30:
				// At "--" the comment is reported at once unless secondary capture is active, and
				// the next character has to close it.
				if (c == '-') {
					if (!this.IsSecondaryCapturing()) {
						this.FlushComment();
					}
					state = 31;
				}
				else {
					// A lone dash is restored along with the character after it, so "a-b" is kept
					// whole.
					this.nameBuffer.AppendChar(lastChar);
					this.nameBuffer.AppendChar(c);
					state = 20;
				}
				break;
			case 31:
				// End of comment
				if (htmlComments) {
					// With HTMLComments on, whitespace after "--" is skipped and another '-' goes
					// back to state 19, so a further "--" opens a new body before the '>'.
					if (c == '-') {
						state = 19;
						break;
					}
					if (char.IsWhiteSpace(c)) {
						break;
					}
				}
				// Otherwise any character but '>' after "--" throws error 204, as in "<!-- a -- b
				// -->".
				if (c != '>') {
					throw new ProcessingException(204,"Invalid XML: extra characters in comment declaration.");
				}
				if (this.IsSecondaryCapturing()) {
					// In secondary-capture mode the comment is reported here instead of at "--".
					this.FlushComment();
				}
				state = 8;
				break;
			// '[' after the keyword starts the content, as in "<![CDATA["; a "]>" before any '['
			// ends the section, the ']' being removed from the keyword.
			case 25:
				// Marked section keyword
				if (c == '[') {
					state = 24;
					break;
				}
				if (c == '>' && lastChar == ']') {
					this.nameBuffer.TruncateTo(this.nameBuffer.Length() - 1);
					this.FlushCData();
					state = 0;
				}
				else {
					this.nameBuffer.AppendChar(c);
				}
				break;
			case 24:
				// Marked section content
				if (c == '>' && lastChar == ']' && prevChar == ']') {
					// Only "]]>" ends the section, and the two ']' already added are removed:
					// "<![CDATA[x]]>" reports keyword "CDATA" and content "x"; scanning resumes in
					// state 0, not 8.
					parseBuffer.TruncateTo(parseBuffer.Length() - 2);
					this.FlushCData();
					state = 0;
				}
				else {
					parseBuffer.AppendChar(c);
				}
				break;
			// '[' starts a marked section, '-' a possible comment, a bare "<!>" is skipped, and
			// anything else begins a declaration.
			case 22:
				// Declaration after "<!"
				if (c == '[') {
					state = 25;
				}
				else if (c == '-') {
					this.nameBuffer.AppendChar(c);
					state = 19;
				}
				else if (c == '>') {
					state = 8;
				}
				else {
					state = 23;
					this.nameBuffer.AppendChar(c);
				}
				break;
			// The declaration ends at the first '>' outside brackets and quotes; states 28, 27 and
			// 26 carry bracketed and quoted parts so a '>' inside them is kept, and every
			// character goes into the text.
			case 23:
				// Document type declaration
				if (c == '>') {
					state = 8;
					this.FlushDoctype();
					break;
				}
				if (c == '[') {
					state = 28;
				}
				else if (c == '"') {
					state = 27;
				}
				else if (c == '\'') {
					state = 26;
				}
				this.nameBuffer.AppendChar(c);
				break;
			case 28:
				if (c == ']') {
					state = 23;
				}
				this.nameBuffer.AppendChar(c);
				break;
			case 26:
				if (c == '\'') {
					state = 23;
				}
				this.nameBuffer.AppendChar(c);
				break;
			case 27:
				if (c == '"') {
					state = 23;
				}
				this.nameBuffer.AppendChar(c);
				break;
			// Whitespace and '/' are skipped; whether a '/' made the tag empty is decided from
			// lastChar when '>' arrives.
			case 3:
				// Between attributes
				if (this.IsWhitespace(c) || c == '/') {
					break;
				}
				if (c == '>') {
					if (lastChar == '/') {
						this.EndEmptyElement();
					}
					else {
						this.StartElement(OpenTag);
					}
					state = 8;
				}
				else {
					this.nameBuffer.AppendChar(c);
					state = 4;
				}
				break;
			// Example: "<a b>" stores b with an empty value at '>', since StoreAttributeName
			// leaves the buffer empty; '=' moves on to the value instead.
			case 4:
				// Attribute name
				if (this.IsWhitespace(c) || c == '>' || c == '=' || c == '/') {
					this.StoreAttributeName();
					if (this.IsWhitespace(c)) {
						state = 5;
						break;
					}
					if (c != '=') {
						this.StoreAttribute();
					}
					if (c == '>') {
						if (lastChar == '/') {
							this.EndEmptyElement();
						}
						else {
							this.StartElement(OpenTag);
						}
						state = 8;
						break;
					}
					state = (c == '=' ? 6 : 3);
				}
				else {
					this.nameBuffer.AppendChar(c);
				}
				break;
			// A name followed by whitespace may still get "= value"; any other character stores it
			// without one, so "<a b c='1'>" gives b an empty value and starts c.
			case 5:
				// After an attribute name
				if (this.IsWhitespace(c)) {
					break;
				}
				switch (c) {
				case '>':
					this.StoreAttribute();
					if (lastChar == '/') {
						this.EndEmptyElement();
					}
					else {
						this.StartElement(OpenTag);
					}
					state = 8;
					break;
				case '=':
					state = 6;
					break;
				case '/':
					this.StoreAttribute();
					state = 3;
					break;
				default:
					this.StoreAttribute();
					this.nameBuffer.AppendChar(c);
					state = 4;
					break;
				}
				break;
			case 6:
				// Start of an attribute value
				if (this.IsWhitespace(c)) {
					break;
				}
				switch (c) {
				case '>':
					// A missing value, as in "<a b=>", throws error 204 while validating and
					// stores an empty value otherwise.
					if (validating) {
						throw new ProcessingException(204,"Invalid XML markup.");
					}
					this.StoreAttribute();
					if (lastChar == '/') {
						this.EndEmptyElement();
					}
					else {
						this.StartElement(OpenTag);
					}
					state = 8;
					break;
				case '\'':
					state = 11;
					break;
				case '\"':
					state = 12;
					break;
				// A value may begin with a reference, which state 15 resolves into the unquoted
				// value.
				case '&':
					entityBuffer.TruncateTo(0);
					state = 15;
					break;
				default:
					this.nameBuffer.AppendChar(c);
					state = 7;
					break;
				}
				break;
			case 7:
				// Unquoted attribute value
				if (c == '&') {
					entityBuffer.TruncateTo(0);
					state = 15;
				}
				else if (this.IsWhitespace(c) || c == '>') {
					// The '/' of "/>" was appended to the value, so "<a b=1/>" trims it, stores
					// "1" and closes an empty element.
					if (c == '>' && lastChar == '/') {
						this.nameBuffer.TruncateTo(this.nameBuffer.Length() - 1);
					}
					this.StoreAttribute();
					if (c == '>') {
						if (lastChar == '/') {
							this.EndEmptyElement();
						}
						else {
							this.StartElement(OpenTag);
						}
						state = 8;
						break;
					}
					state = 3;
				}
				else {
					this.nameBuffer.AppendChar(c);
				}
				break;
			// Only the matching quote ends the value; the other quote character is kept literally.
			case 11:
				// Single-quoted attribute value
				switch (c) {
				case '&':
					entityBuffer.TruncateTo(0);
					state = 16;
					break;
				case '\'':
					this.StoreAttribute();
					state = 3;
					break;
				default:
					this.nameBuffer.AppendChar(c);
					break;
				}
				break;
			case 12:
				// Double-quoted attribute value
				switch (c) {
				case '&':
					entityBuffer.TruncateTo(0);
					state = 17;
					break;
				case '"':
					this.StoreAttribute();
					state = 3;
					break;
				default:
					this.nameBuffer.AppendChar(c);
					break;
				}
				break;
			// Reached right after "</": a character that cannot start a name makes "</" plain
			// text, as in "</ >".
			case 13:
				// End tag name
				if (lastChar == '/' && !this.IsNameStartChar(c)) {
					this.BufferText("</");
					state = 0;
					this.ProcessChar(c);
				}
				else if (this.IsNameChar(c)) {
					this.nameBuffer.AppendChar(c);
				}
				else {
					// The first non-name character is rescanned in state 29, which skips
					// whitespace before closing.
					state = 29;
					this.ProcessChar(c);
				}
				break;
			case 29:
				// The end tag is processed at the first non-whitespace character; anything but '>'
				// sends the rest of the tag to state 18.
				if (!this.IsWhitespace(c)) {
					if (!this.ShouldParseTag(this.nameBuffer)) {
						this.BufferText("</");
						this.BufferText(this.nameBuffer.ToText());
						state = 0;
						this.ProcessChar(c);
						return;
					}
					this.EndElement(OpenTag);
					state = (c != '>' ? 18 : 8);
				}
				break;
			// While validating, any further character in an end tag throws error 204; otherwise
			// characters up to '>' are dropped and text resumes in state 0.
			case 18:
				// Extra characters in an end tag
				if (validating) {
					throw new ProcessingException(204,"Invalid XML markup.");
				}
				if (c == '>') {
					state = 0;
				}
				break;
			default:
				break;
			}
			// Steps that rescan a character and return skip this update and leave it to the inner
			// call.
			prevChar = lastChar;
			lastChar = c;
			this.fS();
		}

		// Sends parsed text to the listener
		public void NotifyText(string text) {
			if (sink != null) {
				// Text passes through EncodeWithCharset with the value from fn before it reaches
				// the sink.
				sink.fp(EncodingHelpers.EncodeWithCharset(text,this.fn()));
			}
		}

		// Sends a namespace declaration to the listener
		public void NotifyNamespace(string prefix, string uri) {
			if (sink != null) {
				sink.fe(prefix,uri);
			}
		}

		public void NotifyEndElement(string name) {
			if (sink != null) {
				sink.fL(name);
			}
		}

		// Sends whitespace to the listener
		public void NotifyWhitespaceText(string text) {
			if (sink != null) {
				sink.fy(text);
			}
		}

		// Lets the listener change the replacement text of an entity
		public void NotifyEntityReplacement(string name, TextBuilder2 value) {
			if (sink != null) {
				// The value travels in a one-element array, and whatever string the array holds
				// after the call replaces the buffer; without a sink the value is left untouched.
				string[] values = new string[]{value.ToText()};
				sink.fI(name,values);
				value.TruncateTo(0);
				value.AppendText(values[0]);
			}
		}

		public void NotifyAttribute(string prefix, string path, string name, bool isEmpty) {
			if (sink != null) {
				sink.D(prefix,path,name,isEmpty);
			}
		}

		public void NotifyElementStart(string prefix, string path, string name, bool isEmpty) {
			if (sink != null) {
				sink.k(prefix,path,name,isEmpty);
			}
		}

		// Sends a processing instruction to the listener
		public void NotifyProcessingEnd(string text) {
			if (sink != null) {
				sink.fO(text);
			}
		}

		// Sends a comment to the listener
		public void NotifyComment(string text) {
			if (sink != null) {
				sink.fB(text);
			}
		}

		// Sends a marked section to the listener
		public void NotifyPI(string name, string text) {
			if (sink != null) {
				sink.fH(name,text);
			}
		}

		// Sends a document type declaration to the listener
		public void NotifyDoctype(string text) {
			if (sink != null) {
				sink.fc(text);
			}
		}

		/// <summary>
		/// With no sink the error is not reported anywhere by this method.
		/// </summary>
		public override void NotifyError(int code, string message) {
			if (sink != null) {
				sink.fw(code,message);
			}
		}

		public void Close() {
		}
	}
}
