/*
 * Parses SGML/XML-like markup one character at a time with a state machine, and reports what it
 * finds to an ISchemaEditor handler through the Write methods. FeedString passes each character to
 * ReadChar, which copies it into the raw and capture buffers when they exist, counts the position
 * and calls ProcessChar. ProcessChar switches on the state field and collects text in dataBuffer,
 * tag, attribute and comment text in nameBuffer, and entity names in entityBuffer. When
 * validating, element and attribute names are resolved against a stack of namespace scopes and
 * cached in namespaceTable. With buildTree on, an XmlElement tree is built that SelectNode and
 * TrySelectNode later query by path.
 */
using System;
using System.Collections;

using App.Metadata;

namespace App.Metadata {
	/// <summary>
	/// Keeps all parse state in instance fields, so one instance follows one stream of input at a
	/// time, and input may arrive over many FeedString calls.
	/// </summary>
	internal sealed class SgmlMarkupReader : Defaults {

		/// <summary>
		/// Both URI and prefix are empty; ResetState restores this as the default namespace.
		/// </summary>
		private XmlNamespace		 emptyNamespace	= new XmlNamespace("", "");
		/// <summary>
		/// One of the constants at the end of the class; 0 is IN, so a fresh reader starts inside
		/// text.
		/// </summary>
		private int		 state	= 0;
		/// <summary>
		/// Assigned at the end of ProcessChar, so while a character is handled lastChar and
		/// prevChar hold the one and two characters before it; for "]]&gt;" the '&gt;' sees ']' in
		/// both.
		/// </summary>
		private char	 lastChar 	= '\0';
		private char	 prevChar	= '\0';
		/// <summary>
		/// Pending text, handed to the handler by FlushData; CDATA bodies also collect here.
		/// </summary>
		private CharBuffer	 dataBuffer	= null;
		/// <summary>
		/// The entity name after '&amp;', without the '&amp;' or its terminator; "&amp;#x41;"
		/// collects "#x41".
		/// </summary>
		private CharBuffer	 entityBuffer	= null;
		/// <summary>
		/// Shared in turn by tag names, attribute names and values, comments, declarations and
		/// processing instructions; each step that finishes with it calls Nx(0) on it before the
		/// next use.
		/// </summary>
		private CharBuffer	 nameBuffer		= null;
		/// <summary>
		/// Replacement text built by ResolveEntity, which the handler may change in WriteEntity.
		/// </summary>
		private CharBuffer	 entityValue	= null;
		/// <summary>
		/// IsCapturing tests this for null; while it is set, entities in text and in
		/// apostrophe-quoted values stay unresolved, and comments are reported only at their
		/// closing '&gt;'.
		/// </summary>
		private CharBuffer			 captureBuffer		= null;
		/// <summary>
		/// The constructor creates one, so raw capture starts on; SetCaptureRaw swaps in a new
		/// 65536-capacity buffer or null.
		/// </summary>
		protected internal CharBuffer			 rawBuffer	    = null;
		private string		 tagName	= null;
		private string		 attrName	= null;
		/// <summary>
		/// When true, names are resolved to namespaces, end tags are checked against
		/// openElementNames and some malformed markup throws; SetBuildTree(true) also sets it.
		/// </summary>
		private bool		 validating		= false;
		private bool		 buildTree	    = false;
		/// <summary>
		/// In COMMENT_CLOSE_2, lets whitespace be skipped and a further '-' go back to
		/// COMMENT_EXCLAIM_1 instead of throwing error 204.
		/// </summary>
		private bool		 htmlComments		= false;
		/// <summary>
		/// Names of open elements, pushed in BeginTag only while validating and compared with each
		/// end tag.
		/// </summary>
		protected internal EntryList			 openElementNames 	= null;
		/// <summary>
		/// One entry per open element, null until that element declares a namespace, then an
		/// EntryList of XmlNamespace; FindNamespace searches it from the innermost entry outwards.
		/// </summary>
		protected internal EntryList			 namespaceScopes 	= null;
		/// <summary>
		/// Namespaces in the order declared; TrySelectNode points this at the selected node's own
		/// list.
		/// </summary>
		protected internal EntryList			 namespaceDecls 	= null;
		/// <summary>
		/// ElementInfo entries keyed by qualified name and by name plus ':' plus namespace, filled
		/// by CreateNamespaceEntry; ResetState leaves it as it is.
		/// </summary>
		protected internal Hashtable 	 namespaceTable		= new Hashtable();
		private bool		 keepNamespaceDecls	= true;
		/// <summary>
		/// The last path accepted by TrySelectNode, replaced by the node's own GetPath() when
		/// resolveXPathOnSet is true.
		/// </summary>
		private string		 currentXPath	= "";
		private bool		 resolveXPathOnSet		= true;    
		/// <summary>
		/// Attributes of the tag being read; StartElement gives this list to the new XmlElement and
		/// then starts a fresh one.
		/// </summary>
		protected internal EntryList		 	 attributes		= null;
		/// <summary>
		/// Innermost open element while the tree is built; a node without a parent is never left,
		/// so after the root closes this stays at the root, where rooted paths start.
		/// </summary>
		protected internal XmlElement			 currentDomNode	= null;
		/// <summary>
		/// Set by TrySelectNode; relative paths start here, and GetAttributes returns its
		/// attributes.
		/// </summary>
		protected internal XmlElement			 selectedDomNode	= null;
		private XmlNamespace defaultNamespace = null;
		/// <summary>
		/// Characters added to the set IsNameChar accepts.
		/// </summary>
		private string	 extraNameChars	= "";
		/// <summary>
		/// Characters added to the set IsWhitespace accepts.
		/// </summary>
		private string	 extraWhitespaceChars	= "";


        /// <summary>
        /// Bit 1 ignores unknown attribute prefixes and bit 2 unknown element prefixes; the default
        /// 3 sets both, so by default an unknown prefix is passed to NM and resolves to "" instead
        /// of throwing.
        /// </summary>
        private int errorFlags = 3;    // error flags.
		/// <summary>
		/// When true, each newline in text calls FlushData(3), so text goes out line by line while
		/// trailing whitespace stays pending.
		/// </summary>
		private bool		 normalizeNewlines	= true;
		/// <summary>
		/// Set by a start tag named SCRIPT as tested by PathUtility.NH; while set, start tags are
		/// put back as text and only end tags, comments and declarations are recognized.
		/// </summary>
		private bool		 inScript		= false;
		private bool		 preserveWhitespace		= false;
		/// <summary>
		/// Makes FindAttributeValue throw error 107 instead of returning "" for a missing
		/// attribute.
		/// </summary>
		private bool		 errorOnEmptyAttr		= false;
		/// <summary>
		/// Incremented in ReadChar before the character is processed, so the first character of a
		/// document has position 1.
		/// </summary>
		private int		 position		= 0;
		/// <summary>
		/// Set in IN_CRTAG to position - 2: in "&lt;a" the '&lt;' is at position 1 and 'a' at 2,
		/// giving 0, the zero-based offset of '&lt;'.
		/// </summary>
		private int		 tagStart		= 0;
		/// <summary>
		/// Stays null when the constructor argument is not an ISchemaEditor; every Write method
		/// then does nothing.
		/// </summary>
		private ISchemaEditor	 handler		= null;

		/// <summary>
		/// Accepts any object but keeps it only when it implements ISchemaEditor; rawBuffer is
		/// created before Init so ResetState finds it.
		/// </summary>
		public SgmlMarkupReader(object handler, object owner) : base(owner){
			if(handler is ISchemaEditor)
				this.handler = (ISchemaEditor)handler;
			this.rawBuffer = new CharBuffer();
			this.Init();
		}

        /// <summary>
        /// Creates the buffers and lists once and then resets; ResetState and ProcessChar use these
        /// objects without null checks, so this must run before any input.
        /// </summary>
        private void Init(){
			this.dataBuffer		= new CharBuffer();
			this.entityBuffer		= new CharBuffer(16);
			this.nameBuffer	   		= new CharBuffer(16);
			this.entityValue	   		= new CharBuffer(16);

			this.openElementNames = new EntryList();
			this.namespaceScopes = new EntryList();
			this.attributes = new EntryList();
			this.namespaceDecls = new EntryList();
			this.ResetState();
		}
		/// <summary>
		/// Returns to state 0 (IN), zeroes position and tagStart, empties the stacks and tree
		/// pointers, and passes "utf-8" to Ne. lastChar and prevChar become spaces so no look-back
		/// test matches characters left from an earlier document.
		/// </summary>
		private void ResetState(){
			this.state			= 0;
			this.lastChar			= ' ';
			this.prevChar			= ' ';
			inScript			= false;

			this.dataBuffer.Nx(0);
			this.entityBuffer.Nx(0);
			this.nameBuffer.Nx(0);
			this.entityValue.Nx(0);
			this.tagName	= "";
			this.attrName 	= "";

			this.position			= 0;
			this.tagStart			= 0;

			this.openElementNames.Clear();
			this.namespaceScopes.Clear();

			this.currentDomNode = null;
			this.selectedDomNode = null;

			this.attributes.Clear();
			this.namespaceDecls.Clear();
			
			// EndAttribute may have replaced the default namespace, so the empty one is restored.
			this.defaultNamespace = this.emptyNamespace;

			// Only rawBuffer and captureBuffer can be null here; the other buffers exist once Init
			// has run.
			if(this.rawBuffer != null)
				this.rawBuffer.Nx(0);
			
			if(this.captureBuffer != null)
				this.captureBuffer.Nx(0);

			this.Ne("utf-8");
		}

		/// <summary>
		/// Handles the options named below and passes any other name to the base class. For each,
		/// when q.cN() is true the current value is returned after Defaults.dkk; otherwise the
		/// value from q.ck() or q.co() is applied and Defaults.dkk alone is returned.
		/// </summary>
		protected internal override string ApplyOption (OptionReader q){			
			if(q.NS("IgnoreBadAttributePrefixes")){
				if(q.cN())
					return Defaults.dkk + this.IgnoresBadAttributePrefix() + "";

				this.SetIgnoreBadAttributePrefix(q.ck());		
			}else if(q.NS("IgnoreBadElementPrefixes")){
				if(q.cN())
					return Defaults.dkk + this.IgnoresBadElementPrefix() + "";

				this.SetIgnoreBadElementPrefix(q.ck());
			}else if(q.NS("CacheContent")){
				if(q.cN())
					return Defaults.dkk + this.IsCaptureRaw() + "";

				this.SetCaptureRaw(q.ck());
			}else if(q.NS("HTMLComments")){
				if(q.cN())
					return Defaults.dkk + htmlComments + "";

				htmlComments = q.ck();
			}else if(q.NS("ResolveXPathOnSet")){
				if(q.cN())
					return Defaults.dkk + resolveXPathOnSet + "";

				resolveXPathOnSet = q.ck();          
			}else if(q.NS("CustomNamespace")){
				// This option has no readable value, so a query returns Defaults.dkk with nothing
				// after it.
				if(q.cN())
					return Defaults.dkk + "";

				AddNamespace(q.co());
			}else if(q.NS("PreserveWhitespace")){
				if(q.cN())
					return Defaults.dkk + this.preserveWhitespace + "";

				this.preserveWhitespace = q.ck();
			}else if(q.NS("ErrorOnEmptyAttr")){
				if(q.cN())
					return Defaults.dkk + this.errorOnEmptyAttr + "";

				this.errorOnEmptyAttr = q.ck();
			}else if(q.NS("HasXPath") && !q.cN()){
				return Defaults.dkk + this.XPathMatches(q.co()) + "";
			}else{
				return base.ApplyOption(q);
			}

			return Defaults.dkk;
		}
		/// <summary>
		/// d is the index of the first colon; a null or colon-free argument does nothing, the text
		/// before the colon becomes the prefix and the text after it the URI.
		/// </summary>
		public void AddNamespace(String q){
			int d = (q == null) ? -1 : q.IndexOf(":");
			
			if(d > -1){
				String prefix = PathUtility.I(q, 0, d);
				String uri = PathUtility.NW(q, d+1);
				XmlNamespace s = new XmlNamespace(uri, prefix);
				
				if(keepNamespaceDecls){
					namespaceDecls.Add(s);
				}
                
				// Once names are cached, the declaration is applied to every cached entry whose u
				// equals the prefix and whose N is still empty; with an empty cache it goes into
				// the innermost scope instead.
				if(namespaceTable.Count > 0){
					foreach(string n in namespaceTable.Keys){
						ElementInfo t = (ElementInfo)namespaceTable[n];

						if(t.u.Equals(prefix) && t.N.Equals("")){
							t.N = uri;
						}
					}
				}else{
					// With no element open there is no scope, so a null one is pushed first; the
					// declaration then sits below every element scope.
					if(namespaceScopes.cc() == 0){
						namespaceScopes.Add(null);
					}
					
					int o = namespaceScopes.cc() - 1;
					EntryList p = (EntryList)namespaceScopes.cq(o);
					if(p == null){
						p = new EntryList();
						namespaceScopes.NH(p, o);
					}
					
					p.Add(s);
				}
			}
		}
		/// <summary>
		/// Sets or clears bit 1 of errorFlags, which is on by default.
		/// </summary>
		public void SetIgnoreBadAttributePrefix(bool q){
			errorFlags = q ? (errorFlags|1) : (errorFlags&~1);
		}
		public bool IgnoresBadAttributePrefix(){
			return (errorFlags & 1) != 0;
		}
		/// <summary>
		/// Sets or clears bit 2 of errorFlags, which is on by default.
		/// </summary>
		public void SetIgnoreBadElementPrefix(bool q){
			errorFlags = q ? (errorFlags|2) : (errorFlags&~2);
		}
		public bool IgnoresBadElementPrefix(){
			return (errorFlags & 2) != 0;
		}
		
		public bool IsCapturing(){
			return !(this.captureBuffer == null);
		}

		/// <summary>
		/// Searches the list in the attributes field, which after TrySelectNode is the selected
		/// node's list; the first matching key wins, so a repeated attribute yields its first
		/// value.
		/// </summary>
		internal string FindAttributeValue(string q){
			for(int d = 0; d < attributes.cc(); d++){
				XmlAttribute2 m = (XmlAttribute2)attributes.NZ(d);
				if(m.GetKey().Equals(q))
					return m.GetValue();
			}

			if(errorOnEmptyAttr)
				throw new ArchiveException(107, "Attribute does not exist.");

			return "";
		}
		public string GetAttributeValue(string q){
			return this.FindAttributeValue(q);
		}

		public void ParseString(string q){
			this.FeedString(q);
		}
		
		/// <summary>
		/// Sends pending text to the handler through ResetAll before clearing all state.
		/// </summary>
		public void Finish(){
			this.ResetAll();
		}

		/// <summary>
		/// Turning capture on drops anything captured so far, since a new buffer replaces the old
		/// one.
		/// </summary>
		public void SetCaptureRaw(bool q){
			this.rawBuffer = q ? (new CharBuffer(65536)) : null;
		}
		public bool IsCaptureRaw(){
			return !(this.rawBuffer == null);
		}

		/// <summary>
		/// Once a node is selected its attributes are returned, otherwise those gathered for the
		/// tag being read.
		/// </summary>
		public EntryList GetAttributes(){
			EntryList q = ((selectedDomNode != null) ? selectedDomNode.Attributes : attributes);
			return q;
		}
		internal void AddAttribute(string q, string u, string N, string c){
			attributes.Add(new XmlAttribute2(q, u, N, c));
		}

		public int GetNamespaceCount(){
			return namespaceDecls.cc();
		}

		public void SetNormalizeNewlines(bool q){
			normalizeNewlines = q;
		}
		/// <summary>
		/// Building a tree needs resolved names, so true also turns validating on; false leaves
		/// validating as it was.
		/// </summary>
		public void SetBuildTree(bool q){
			buildTree = q;
            if(q)
                validating = true;
		}

		public void SetValidating(bool q){
			validating = q;
		}
		
		/// <summary>
		/// State carries over between calls, so input may be split anywhere, even inside a tag or
		/// entity; an empty string does nothing.
		/// </summary>
		public void FeedString(string q){
			int d = q.Length;

			for(int m = 0; m < d; ReadChar(q[m++]))
				;
		}
		/// <summary>
		/// Pending text is flushed with mode 0 before the state is cleared, so trailing text still
		/// reaches the handler.
		/// </summary>
		public void ResetAll(){
			this.FlushData(0);			
			ResetState();
			currentXPath	= "";
			AddNamespace(null);
		}

		/// <summary>
		/// Returns false when no tree exists; unlike TrySelectNode it neither throws nor changes
		/// the selection.
		/// </summary>
		public bool XPathMatches(string q){
			if(q == null || q.Equals("") || q.Equals(".")){
				return false;
			}else if(currentDomNode == null){
				return false;
			}else{
				return (SelectNode(q) != null);
			}
		}
		/// <summary>
		/// A leading '/' starts the search at currentDomNode; otherwise it starts at the selected
		/// node when there is one. The rest is split on '/' by PathTokenizer and handed to
		/// XmlElement.Select; when expr.ck() is false the start node comes back as it is. q must
		/// not be null, and both callers check this first.
		/// </summary>
		public XmlElement SelectNode(string q){
			bool rooted = false;

			// root the search at the document node
			//
			if(q.StartsWith("/")){
				rooted  = true;
				q    = PathUtility.NW(q, 1);
			}

			XmlElement doc    = null;
			if (rooted || selectedDomNode == null)
				doc = currentDomNode;
			else
				doc = selectedDomNode;

			PathTokenizer expr = new PathTokenizer(q, "/");          
			// execute the XPath expression against the current document
			if(expr.ck() && doc != null)
				doc = doc.Select(expr, rooted);
			return doc;
		}

		/// <summary>
		/// Null, empty and "." pass without doing anything; any other path must select a node,
		/// which then becomes the selection, or error 207 is thrown.
		/// </summary>
		public void ValidateXPath(string q){
			if(q == null || q.Equals("") || q.Equals(".")){
				return;
			}else if(!TrySelectNode(q)){
				throw new ArchiveException(207, "Invalid XPath.");
			}
		}
		/// <summary>
		/// Throws error 210 when no tree exists. On success attributes and namespaceDecls point at
		/// the node's own lists, so later AddAttribute calls go into that node; on failure nothing
		/// changes.
		/// </summary>
		public bool TrySelectNode(string q){
			if(q == null || q.Equals("") || q.Equals(".")){
				return false;
			}else if(currentDomNode == null){
				throw new ArchiveException(210, "DOM tree unavailable (set BuildDOM to true and reparse).");
			}else{
				XmlElement doc = this.SelectNode(q);
				if(doc != null){
					selectedDomNode = doc;
					attributes = selectedDomNode.Attributes;
					namespaceDecls = selectedDomNode.doc;
					if(resolveXPathOnSet){
						q = doc.GetPath();
					}					
					currentXPath = q;

				}
				return !(doc == null);
			}
		}
		/// <summary>
		/// (char)12 is the form feed; extraWhitespaceChars adds more.
		/// </summary>
		protected internal bool IsWhitespace(char q){
			return (q == ' ' || q == '\t' || q == '\n' || q == '\r' || q == (char)12 
				|| extraWhitespaceChars.IndexOf(q) != -1);
		}
		/// <summary>
		/// ASCII letters, digits, '.', '-', '_' and ':' plus extraNameChars; non-ASCII letters are
		/// not name characters.
		/// </summary>
		protected internal bool IsNameChar(char q){
			return ( (q >= 'A' && q <= 'Z') || (q >= 'a' && q <= 'z') || (q >= '0' && q <= '9') 
				|| (q == '.' || q == '-' || q == '_' || q == ':') || extraNameChars.IndexOf(q) != -1);
		}
		/// <summary>
		/// Digits, '.' and '-' may not start a name, so in "a &lt; b" or "&lt;1" the '&lt;' is kept
		/// as text by IN_CRTAG.
		/// </summary>
		protected internal bool IsNameStartChar(char q){
			return ((q >= 'A' && q <= 'Z') || (q >= 'a' && q <= 'z') || (q == '_' || q == ':'));
		}

		private bool IsValidName(CharBuffer q){	
			bool d = true;
			// Used to validate that the tag has a proper XML name.
			return d;
		}
		
		private void AppendChar(char q)			  { dataBuffer.NG(q);}
		private void AppendString(string q)			  { dataBuffer.NG(q);}
		/// <summary>
		/// Sends dataBuffer to the handler in one of four modes and does nothing when it is empty.
		/// 0 sends all of it as a text node, also added to the current tree node; 1 sends all of it
		/// as a text chunk; 2 and 3 first move i back over trailing whitespace, sending the part
		/// before i as a text node.
		/// </summary>
		private void FlushData(int q){
			
			if(dataBuffer.cJ() == 0)
				return;				

			String k;
			int i;

			switch(q){
				case 0:
					
					k = dataBuffer.ca();
					WriteTextNode(k);
					if(buildTree && currentDomNode != null)
						currentDomNode.TextBuffer.NG(k);
					break;
				case 1:					
				{
					this.WriteTextChunk(dataBuffer.ca());
					break;
				}
				case 2:
					i = dataBuffer.cJ();
					
					// Counts i back from the end while PathUtility.Nk reports whitespace at i - 1.
					while(i > 0 && IsWhitespace(PathUtility.Nk(dataBuffer, i - 1)))
						i--;

					// With preserveWhitespace, i goes back to the full length, so everything goes
					// out as the node and no chunk follows.
					if(preserveWhitespace)
						i = dataBuffer.cJ();

					if(i > 0){
						            
						k = PathUtility.M(dataBuffer, 0, i);
						WriteTextNode(k);
						if(buildTree && currentDomNode != null)
							currentDomNode.TextBuffer.NG(k);
					}
					
					// In mode 2 the trailing whitespace after i goes out separately as a text
					// chunk.
					if(i < dataBuffer.cJ()){
						this.WriteTextChunk(PathUtility.Na(dataBuffer, i));
					}
										
					break;
				case 3:
					
					i = dataBuffer.cJ();
					
					while(i > 0 && IsWhitespace(PathUtility.Nk(dataBuffer, i - 1)))
						i--;
					
					if(i > 0){
						
						k = PathUtility.M(dataBuffer, 0, i);
						WriteTextNode(k);
						if(buildTree && currentDomNode != null)
							currentDomNode.TextBuffer.NG(k);
					}
					
					// In mode 3 the trailing whitespace is kept as the new dataBuffer for a later
					// flush, and the method returns so the Nx(0) below does not drop it.
					dataBuffer = new CharBuffer(PathUtility.Na(dataBuffer, i));
					return;
			}			
			dataBuffer.Nx(0);
		}
		
		/// <summary>
		/// Flushes pending text first so the entity reaches the handler in document order. Only
		/// with buildTree are lt, gt, amp, apos, quot and numeric references turned into a
		/// character: "#x" forms go through PathUtility.Nb, other "#" forms through int.Parse. A
		/// failed parse is caught and leaves entityValue empty.
		/// </summary>
		private void ResolveEntity(char q){
			this.FlushData(0);
			entityValue.Nx(0);
			String ent = entityBuffer.ca();
			
			if(buildTree)
			{
				if(ent.Equals("lt"))
					entityValue.NG("<");
				else if(ent.Equals("gt"))
					entityValue.NG(">");
				else if(ent.Equals("amp"))
					entityValue.NG("&");
				else if(ent.Equals("apos"))
					entityValue.NG("'");
				else if(ent.Equals("quot"))
					entityValue.NG("\"");
				else if(ent.StartsWith("#"))
				{
					try
					{
						char ch;
						
						if(ent.StartsWith("#x"))
							ch = (char)PathUtility.Nb(PathUtility.NW(ent, 2));
						else
							ch = (char)int.Parse(PathUtility.NW(ent, 1));
						
						entityValue.NG(ch);
					}
					catch (Exception){}
				}
			}
					
			// Anything unresolved is written back raw as '&' plus the name, plus ';' when that
			// ended it, so "&nbsp;" stays "&nbsp;".
			if(entityValue.cJ() == 0)
			{
				entityValue.NG('&');
				entityValue.NG(ent);

				if(q == ';')
					entityValue.NG(q);
			}               
			
			this.WriteEntity(ent, entityValue);
			entityBuffer.Nx(0);
		}
		
		
		/// <summary>
		/// Runs once the tag name ends: flushes text, moves the name into tagName so nameBuffer can
		/// collect attributes, and opens the namespace scope that EndElement closes. Names are
		/// pushed only when validating, which is also when EndElement checks them.
		/// </summary>
		private void BeginTag(){
			this.FlushData(0);

			tagName		= nameBuffer.ca();
			nameBuffer.Nx(0);
			attrName 	= "";

			this.PushNamespaceScope();
			if(validating)
				openElementNames.Nb(tagName);
		}
		/// <summary>
		/// Keeps the name aside so nameBuffer can collect the value.
		/// </summary>
		private void EndAttributeName(){
			attrName	= nameBuffer.ca();
			nameBuffer.Nx(0);
		}
		/// <summary>
		/// When validating, an attribute starting with "xmlns" is a namespace declaration:
		/// nameBuffer holds the URI, and the prefix stays "" unless the name has a colon past its
		/// first character. The declaration goes into the innermost scope, the one BeginTag pushed
		/// for this tag, and is reported through WriteNamespace.
		/// </summary>
		private void EndAttribute(){
            if(this.validating && this.attrName.StartsWith("xmlns")){
				string prefix = "";
				
				int d = this.attrName.IndexOf(":");
				if(d > 0){
					prefix = PathUtility.NW(this.attrName, d+1);
				}
				
				string q = this.nameBuffer.ca();
				XmlNamespace u = new XmlNamespace(q, prefix);
				
				if(prefix.Equals("xmlns")){
					this.defaultNamespace = u;
				}
				
				if(this.keepNamespaceDecls){
					this.namespaceDecls.Add(u);
				}
				
				this.AddScopedNamespace(u);
				this.WriteNamespace(prefix, q);                
			}else{
				// Other attributes are resolved to a name and namespace; an unknown prefix that
				// throws falls back to an unresolved ElementInfo, so the attribute is still kept.
				ElementInfo q = null;
				try{
					q = ResolveAttributeName(attrName);
				}catch(ArchiveException){
					q = new ElementInfo(attrName);
				}
				AddAttribute(q.q, q.N, q.u, nameBuffer.ca());
			}
			
			attrName = "";
			nameBuffer.Nx(0);
		}
		
		/// <summary>
		/// EndElement reads the element name from nameBuffer, so tagName is put back there before
		/// start and end are reported together with the emptyTag flag.
		/// </summary>
		private void EmptyElement(){
			nameBuffer.Nx(0);
			nameBuffer.NG(tagName);			
			
			this.StartElement(emptyTag);
			this.EndElement(emptyTag);
		}
        /// <summary>
        /// q is true for self-closing tags. Names are resolved against namespace scopes only when
        /// validating. With buildTree the new XmlElement, holding this tag's attribute and
        /// declaration lists, tagStart and the current position, becomes currentDomNode.
        /// </summary>
        private void StartElement(bool q){
			ElementInfo m = null;
			if(validating)
				m = this.ResolveElementName(tagName);
			else
				m = new ElementInfo(tagName);
			
			if(PathUtility.NH(tagName, "SCRIPT"))
				inScript = true;

			this.WriteStartElement(m.N, m.q, tagName, q);
			
			if(buildTree){
				currentDomNode = new XmlElement(currentDomNode, m, attributes, namespaceDecls, tagStart, position);
			}

			// The node now owns the old list, so a fresh one is needed for the next tag.
			attributes = new EntryList();
			tagName = "";
		}
		/// <summary>
		/// Reads the closing name from nameBuffer, filled by END_TAG_NAME or EmptyElement, and
		/// flushes text first so it belongs to this element.
		/// </summary>
		private void EndElement(bool q){
			this.FlushData(0);

            string u = nameBuffer.ca();
            ElementInfo m = null;

			if(validating)
				m = this.ResolveElementName(u);
			else
				m = new ElementInfo(u);

			if(inScript && PathUtility.NH(u, "SCRIPT"))
				inScript = false;

			this.WriteEndElement(m.N, m.q, u, q);

			// Depth gets the current position, and Index gets EndPosition for self-closing tags or
			// tagStart otherwise. A node joins its parent only when it closes, so children are
			// appended in the order they end.
			if(buildTree && currentDomNode != null){
				currentDomNode.Depth = position;
				if(q){
					currentDomNode.Index = currentDomNode.EndPosition;
				} else {
                    currentDomNode.Index = tagStart;
                }
				if(currentDomNode.GetParent() != null){
					currentDomNode.GetParent().AppendChild(currentDomNode);
					currentDomNode = currentDomNode.GetParent();
				}
			}

			if(validating){                
				if(openElementNames.cJ() || !u.Equals(openElementNames.co())){
					throw new ArchiveException(201, "Unbalanced element tag: " + u);
				}
                
				// While validating, each namespace declared in the closing scope is reported once
				// through WriteCharData.
				openElementNames.NG(openElementNames.cc() - 1);
                
				EntryList d = (EntryList)namespaceScopes.cq(namespaceScopes.cc() - 1);
				if(d != null){
					for(int i = 0; i < d.cc(); i++){
						XmlNamespace k = (XmlNamespace)d.cq(i);
						WriteCharData(k.GetKey());
					}
				}
			}
                        
			// The scope closes with the element, so defaultNamespace is found again from the
			// scopes still open.
			PopNamespaceScope();
			this.defaultNamespace = this.FindNamespace("");
			
			nameBuffer.Nx(0);
		}
		
		
		/// <summary>
		/// nameBuffer holds the comment body without the surrounding dashes.
		/// </summary>
		private void EndComment(){
			this.FlushData(0);

			this.WriteComment(nameBuffer.ca());
			nameBuffer.Nx(0);
		}
		
		/// <summary>
		/// Handles "&lt;?...?&gt;": the text after the first space is scanned with
		/// attributePattern, each pair is added to attributes for the handler and an encoding value
		/// is passed to Ne. With no space, as in "&lt;?x?&gt;", the text goes out with no
		/// attributes.
		/// </summary>
		private void EndXmlDeclaration(){
			this.FlushData(0);

			String decl = nameBuffer.ca();
			int i = decl.IndexOf(" ");

			if(i > -1){
				String q = PathUtility.NW(decl, i+1 );
				RegexMatchReader d = attributePattern.NS(q);
				if(d.HasMatch()){
					do{
						String name = d.GroupValue(1);
						String u	= d.GroupValue(3);
						
						if(PathUtility.NH(name, "encoding"))
							Ne(u);
						
						attributes.Add(new XmlAttribute2(name, "", "", u));
					}while(d.MoveNext());
				}
			}
			WriteXmlDeclaration(decl);
			// Cleared so the declaration's pairs do not attach to the next element.
			attributes.Clear();
			nameBuffer.Nx(0);
		}

		/// <summary>
		/// Reports "&lt;!...&gt;" declarations such as DOCTYPE, with bracketed and quoted parts
		/// kept in the text.
		/// </summary>
		private void EndDeclaration(){
			this.FlushData(0);

			this.WriteProcessingInstruction(nameBuffer.ca());
			nameBuffer.Nx(0);
		}
		
		/// <summary>
		/// nameBuffer holds the word after "&lt;![", trimmed for the handler, and dataBuffer the
		/// body; only a CDATA section adds its body to the tree's text.
		/// </summary>
		private void EndCData(){
			this.WriteDeclaration(nameBuffer.ca().Trim(), dataBuffer.ca());
			if(buildTree && nameBuffer.ca().Equals("CDATA") && currentDomNode != null)
				currentDomNode.TextBuffer.NG(dataBuffer);
			nameBuffer.Nx(0);
			dataBuffer.Nx(0);
		}

		/// <summary>
		/// A cached entry is reused unless its prefix now resolves to another namespace, which
		/// caches a new entry. An uncached name is split at the first colon, and a missing colon or
		/// one in first place gives an empty prefix. An unknown prefix throws 202 unless ignored.
		/// </summary>
		private ElementInfo ResolveElementName(string q){
			ElementInfo m = this.LookupName(q);
			if(m != null){
				string u = this.ResolveElementPrefix(m.u);
				if(u != m.N){                    
					m = this.CreateNamespaceEntry(q, m.u, m.q, u);
				}                
			}else{
				String f	= q;
				int		num = f.IndexOf(':');                
				String	name= PathUtility.NW(f, num+1);
				String	ns	= "";
				if(num > 0){
					ns	= PathUtility.I(f, 0, num);                    
				}
				String eNS	= this.ResolveElementPrefix(ns);
				
				m = this.CreateNamespaceEntry(q, ns, name, eNS);
			}
			return m;
		}
		/// <summary>
		/// Unprefixed elements look up prefix "", so they take the default namespace of the nearest
		/// plain xmlns; with none declared the lookup fails like an unknown prefix.
		/// </summary>
		private string ResolveElementPrefix(string q)
		{
			XmlNamespace d	= this.FindNamespace(q);
			if(d == null){
				ArchiveException cre = new ArchiveException(202, "Unknown element prefix (can't find namespace).");
				if(!IgnoresBadElementPrefix())
					throw cre;
				NM(cre);
				return "";
			}
			else
				return d.GetKey();			
		}
		
		/// <summary>
		/// Unlike elements, an unprefixed attribute gets no namespace, even under a declared
		/// default.
		/// </summary>
		private string ResolveAttributePrefix(string q){
			if(q == null || q.Length == 0){
				return "";
			}else{
				XmlNamespace d = this.FindNamespace(q);
				if(d == null){
					ArchiveException cre = new ArchiveException(203, "Unknown attribute prefix (can't find namespace).");
					if(!IgnoresBadAttributePrefix())
						throw cre;
					NM(cre);
					return "";
				}else
					return d.GetKey();				
			}
		}

		/// <summary>
		/// The Hashtable indexer yields null for a missing key, which callers treat as not cached.
		/// </summary>
		private ElementInfo LookupName(string q){
			ElementInfo d = (ElementInfo)namespaceTable[q];
			return d;
		}

		/// <summary>
		/// A non-empty namespace is appended to the key, so "a:b" in namespace "urn:x" is keyed
		/// "a:b:urn:x"; the entry is also stored under "a:b" so LookupName finds it next time. An
		/// existing entry is kept only when its N equals ns.
		/// </summary>
		internal ElementInfo CreateNamespaceEntry(string q, string u, string name, string ns){
			String key = q;
			if(ns != null && ns.Length > 0)
				key += ":" + ns;
			
			ElementInfo N = (ElementInfo)namespaceTable[key];
			if(N == null || !String.Equals(N.N, ns)){
				N = new ElementInfo(u, name, ns, q);
				namespaceTable[key] = N;
				if(ns != null && ns.Length > 0){
					namespaceTable[q] = N;
				}
			}
			
			return N;
		}

		/// <summary>
		/// Guarded so a stray end tag with no open scope does nothing.
		/// </summary>
		private void PopNamespaceScope(){
			if(namespaceScopes.cc() > 0){
				namespaceScopes.NG(namespaceScopes.cc() - 1);
			}
		}		
		/// <summary>
		/// Pushes null; AddScopedNamespace creates the list only when the element declares
		/// something.
		/// </summary>
		private void PushNamespaceScope(){
			namespaceScopes.Add(null);
		}
		private void AddScopedNamespace(XmlNamespace q){
			int d = namespaceScopes.cc() - 1;
			EntryList m = (EntryList)namespaceScopes.cq(d);
			if(m == null){
				m = new EntryList();
				namespaceScopes.NH(m, d);
			}
			m.Add(q);
		}
		/// <summary>
		/// Searches the innermost scope first and, within a scope, the earliest declaration, so
		/// inner declarations shadow outer ones; a null prefix counts as "".
		/// </summary>
		private XmlNamespace FindNamespace(string q){
			q = (q == null ? "" : q);
			for(int d = namespaceScopes.cc() - 1; d >= 0; d--){
				EntryList m = (EntryList)namespaceScopes.cq(d);
				if(m != null){
					for(int n = 0; n < m.cc(); n++){
						XmlNamespace s = (XmlNamespace)m.cq(n);
						if(q.Equals((s.GetPrefix()))){
							return s;
						}
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Cached entries are reused unless their u is "xml" or their prefix now resolves
		/// elsewhere. For other names the "xml" prefix gets the fixed XML namespace without a
		/// lookup; any other prefix goes through ResolveAttributePrefix, so an unknown one throws
		/// 203 unless ignored.
		/// </summary>
		private ElementInfo ResolveAttributeName(string q){
			ElementInfo d = this.LookupName(q);
			if(d != null && !"xml".Equals(d.u)){
				string m = ResolveAttributePrefix(d.u);
                if(m != d.N)
					d = this.CreateNamespaceEntry(q, d.u, d.q, m);
				return d;
			}else{
				String	name= q;
				String	ns	= "";
				String	pns	= "";
				int		num = q.IndexOf(':');
				if(num > 0){
					pns	= PathUtility.I(q, 0, num);
					if(pns.Equals("xml")){
						ns	= "http://www.w3.org/XML/1998/namespace";
					}
					name = PathUtility.NW(q, num+1);
				}
				if(!pns.Equals("xml"))
					ns	= ResolveAttributePrefix(pns);
				d = this.CreateNamespaceEntry(q, pns, name, ns);
				return d;
			}
		}
		
		/// <summary>
		/// Copies into the raw and capture buffers before any processing, so they hold the input
		/// exactly as fed, markup included.
		/// </summary>
		protected internal void ReadChar(char q){
			if(rawBuffer != null)
				rawBuffer.NG(q);
			
			if(captureBuffer != null)
				captureBuffer.NG(q);
			
			position++;
			ProcessChar(q);
		}
		/// <summary>
		/// In text, '&amp;' starts an entity, and '&lt;' flushes with mode 2 so whitespace before a
		/// tag goes out apart from the text. A newline is appended and then, when normalizing,
		/// flushed in mode 3.
		/// </summary>
		private void ProcessTextChar(char q){
			switch(q){
				case '&':
					entityBuffer.Nx(0);
					state = TAG_DATAENT;
					break;
				case '<':
					this.FlushData(2);
					nameBuffer.Nx(0);
					state = IN_CRTAG;
					break;
				case '\n':
					AppendChar(q);
					if(normalizeNewlines)
						this.FlushData(3);
					break;							
				default:
					AppendChar(q);
					break;
			}
		}
		/// <summary>
		/// Returns false when q was handed to ProcessChar in another state; the caller must then
		/// return at once, or prevChar would be overwritten with q itself.
		/// </summary>
		private bool ProcessTagNameChar(char q){
			if(IsNameChar(q)){
				nameBuffer.NG(q);
				return true;
			}
			if(q == '!'){
				nameBuffer.Nx(0);
				this.FlushData(0);
				state = COMMENT_EXCLAIM;
				return true;
			}
			if(q == '?'){
				nameBuffer.Nx(0);
				this.FlushData(0);
				state = PROC_INSTR;
				return true;
			}
			// '/' opens an end tag only right after '<', as in "</".
			if(q == '/' && lastChar == '<'){
				state = END_TAG_NAME;
				return true;
			}				
			if(inScript){
				AppendChar('<');
				AppendString(nameBuffer.ca());
				state = IN;
				ProcessChar(q);
				return false;
			}
			if(!IsValidName(nameBuffer)){
				AppendChar('<');
				AppendString(nameBuffer.ca());
				state = IN;
				ProcessChar(q);
				return false;
			}
			BeginTag();
			
			// In "<br/>" the '/' ends the name here and moves to TAG_POST, which skips it; the '>'
			// then sees lastChar '/' and calls EmptyElement.
			if(q == '>'){
				if(lastChar == '/'){
					this.EmptyElement();
				}else
					StartElement(openTag);
				state = NONE;
			}else
				state = TAG_POST;
			return true;
		}
		/// <summary>
		/// Dispatches on state. In most branches that hand q on to another state, the method
		/// returns right after the inner call, so the look-back update at the end runs once for q.
		/// NZ is called at the end of each pass.
		/// </summary>
		private void ProcessChar(char q){
			int n = state;
			switch(n){
				// After markup, whitespace is buffered; the first other character flushes it as a
				// chunk (mode 1), except with preserveWhitespace, where it stays and joins the
				// next text unless that character is '<'.
				case NONE:
					if(IsWhitespace(q)){
						AppendChar(q);
						break;
					}
					if(q == '<' || !preserveWhitespace){
						this.FlushData(1);
					}
					state = IN;
					ProcessTextChar(q);
					break;
				case IN:
					ProcessTextChar(q);
					break;
				case TAG_DATAENT:
					if(IsNameChar(q) || q == '#'){
						entityBuffer.NG(q);
						break;
					}
					// While capturing, entities in text are written back out in their raw form,
					// '&' included, instead of being resolved.
					if(!IsCapturing()){
						ResolveEntity(q);
						AppendString(entityValue.ca());
					}else{
						AppendChar('&');
						AppendString(entityBuffer.ca());							
						AppendChar(q);
						entityBuffer.Nx(0);
					}
					state = IN;
					// A terminating ';' belongs to the entity and is consumed here. Any other
					// terminator is handed back to the new state, so "&amp<" still opens a tag.
					if(q != ';'){
						ProcessChar(q);
						return;
					}
					break;
				// Entities in unquoted values are resolved even while capturing.
				case TAG_ATT_VAL_ENT:
					if(IsNameChar(q) || q == '#'){
						entityBuffer.NG(q);
						break;
					}
					ResolveEntity(q);
					nameBuffer.NG(entityValue.ca());
					state = TAG_ATT_VAL;
					if(q != ';'){
						ProcessChar(q);
						return;
					}
					break;
                // Only apostrophe-quoted values keep entities raw while capturing; double-quoted
                // and unquoted values always resolve them.
                case TAG_ATT_APO_ENT:
					if(IsNameChar(q) || q == '#'){
						entityBuffer.NG(q);
						break;
					}
					if(!IsCapturing()){
						ResolveEntity(q);
						nameBuffer.NG(entityValue.ca());
					}else{							
						nameBuffer.NG("&");
						nameBuffer.NG(entityBuffer.ca());
						nameBuffer.NG(q);
						entityBuffer.Nx(0);
					}
					state = TAG_ATT_APO;
					if(q != ';'){
						ProcessChar(q);
						return;
					}
					break;
				case TAG_ATT_QUO_ENT:
					if(IsNameChar(q) || q == '#'){
						entityBuffer.NG(q);
						break;
					}
					ResolveEntity(q);
					nameBuffer.NG(entityValue.ca());
					state = TAG_ATT_QUO;
					if(q != ';'){
						ProcessChar(q);
						return;
					}
					break;
				// "?>" ends it; the '?' was already appended, so Nx is called with cJ() - 1 before
				// EndXmlDeclaration.
				case PROC_INSTR:
					if(q == '>' && lastChar == '?'){
						if(nameBuffer.cJ() > 0)
							nameBuffer.Nx(nameBuffer.cJ() - 1);
						
						this.EndXmlDeclaration();
						state = NONE;
						break;
					}
					nameBuffer.NG(q);					
					break;
				// Reached after "<!-"; a second '-' starts a comment body, while anything else
				// turns it into a declaration with the text kept.
				case COMMENT_EXCLAIM_1:
					if(q == '-'){
						nameBuffer.Nx(0);
						state = COMMENT_EXCLAIM_2;
						break;
					}
					state = COMMENT_LIST;
					nameBuffer.NG(q);
					break;
				case COMMENT_EXCLAIM_2:
					if(q == '-'){
						state = COMMENT_CLOSE_1;
						break;
					}
					nameBuffer.NG(q);					
					break;
				// A lone '-' is not the end, so it and q go back into the body and "a-b" stays
				// "a-b". Without capture the comment is reported as soon as "--" appears; while
				// capturing it waits for the '>'.
				case COMMENT_CLOSE_1:
					if(q == '-'){
						if(!IsCapturing())
							this.EndComment();
						state = COMMENT_CLOSE_2;
						break;
					}
					nameBuffer.NG(lastChar);
					nameBuffer.NG(q);
					state = COMMENT_EXCLAIM_2;
					break;
				// After "--" only '>' is accepted, or error 204 is thrown.
				case COMMENT_CLOSE_2:
					if(htmlComments){
						if(q == '-'){
							state = COMMENT_EXCLAIM_1;
							break;
						}else{
							if(char.IsWhiteSpace(q))
								break;
						}
					}
					if(q != '>'){
						throw new ArchiveException(204, "Invalid XML: extra characters in comment declaration.");
					}
					if(IsCapturing())
						this.EndComment();
					state = NONE;
					break;
				// Reads the word after "<![" until '['; "<![CDATA[" moves on to COMMENT_CDATA_1. A
				// "]>" here ends a section with an empty body.
				case COMMENT:
					if(q == '['){
						state = COMMENT_CDATA_1;
						break;
					}
					if(q == '>' && lastChar == ']'){
						nameBuffer.Nx(nameBuffer.cJ() - 1);
						this.EndCData();
						state = IN;
						break;
					}
					nameBuffer.NG(q);
					break;
				// The body collects in dataBuffer until "]]>", and the two ']' already appended
				// are cut with Nx(cJ() - 2). dataBuffer was flushed when '!' was seen, so it holds
				// only the body.
				case COMMENT_CDATA_1:
					if(q == '>' && lastChar == ']' && prevChar == ']'){
						dataBuffer.Nx(dataBuffer.cJ() - 2);
						EndCData();
						state = IN;
						break;
					}
					dataBuffer.NG(q);
					break;
				// After "<!": '[' leads to a marked section, '-' to a comment, and '>' ends an
				// empty "<!>" without reporting it; anything else is a declaration.
				case COMMENT_EXCLAIM:
					if(q == '['){
						state = COMMENT;
						break;
					}
					if(q == '-'){
						nameBuffer.NG(q);
						state = COMMENT_EXCLAIM_1;
						break;
					}
					if(q == '>'){
						state = NONE;
						break;
					}
					state = COMMENT_LIST;
					nameBuffer.NG(q);
					break;
				// One level of brackets and quotes is tracked, so a '>' inside an internal subset
				// or a quoted string does not end the declaration.
				case COMMENT_LIST:
					if(q == '>'){
						state = NONE;
						this.EndDeclaration();
						break;
					}
					if(q == '['){
						state = COMMENT_LIST_CLOSEBRACE;
					}else if(q == '"'){
						state = COMMENT_LIST_QUO2;
					}else if(q == '\''){
						state = COMMENT_LIST_QUO1;
					}
					nameBuffer.NG(q);
					break;
				case COMMENT_LIST_CLOSEBRACE:
					if(q == ']'){
						state = COMMENT_LIST;
					}
					nameBuffer.NG(q);
					break;
				case COMMENT_LIST_QUO1:
					if(q == '\''){
						state = COMMENT_LIST;
					}
					nameBuffer.NG(q);
					break;
				case COMMENT_LIST_QUO2:
					if(q == '"'){
						state = COMMENT_LIST;
					}
					nameBuffer.NG(q);
					break;
				// First character after '<'. One that cannot start a name, such as a space or
				// digit, turns the '<' back into text, and q is processed again as text.
				case IN_CRTAG:
					tagStart = position - 2;
					if(!(IsNameStartChar(q) || q == '/' || q == '?' || q == '!')){
						AppendChar('<');
						state = IN;
						ProcessChar(q);
						return;
					}
					state = PRETAG_NAME;
					if(!ProcessTagNameChar(q))
						return;
					break;
				case PRETAG_NAME:
					if(!ProcessTagNameChar(q))
						return;
					break;
				// Between attributes, whitespace and '/' are skipped, '>' closes the start tag (as
				// empty when just after '/'), and anything else starts an attribute name.
				case TAG_POST:
						if(IsWhitespace(q) || q == '/'){
							break;
						}
						if(q == '>'){
							if(lastChar == '/'){
								this.EmptyElement();
							}else
								StartElement(openTag);
							state = NONE;
							break;
						}
						nameBuffer.NG(q);
						state = TAG_ATT_NAME;
						break;
				// Whitespace after a name waits in TAG_ATT_EQ for a possible '='; '>' or '/' ends
				// an attribute that has no value.
				case TAG_ATT_NAME:
						if(IsWhitespace(q) || q ==  '>' || q == '=' || q == '/'){
							EndAttributeName();
							if(IsWhitespace(q)){
								state = TAG_ATT_EQ;
								break;
							}else if(q != '='){
								EndAttribute();
							}
							if(q == '>'){
								if(lastChar == '/'){
									this.EmptyElement();
								}else
									StartElement(openTag);
								state = NONE;
								break;
							}
							if(q == '='){
								state = TAG_ATT_START;
							}else{
								state = TAG_POST;
							}
						}else{
							nameBuffer.NG(q);
						}
						break;
				// Another character instead of '=' means the previous attribute had no value, so
				// it is ended and q starts the next name, as in "<input checked name=x>".
				case TAG_ATT_EQ:
						if(IsWhitespace(q)){
							break;
						}
						switch(q){
							case '>':
								this.EndAttribute();
								if(lastChar == '/'){
									this.EmptyElement();
								}else
									StartElement(openTag);
								state = NONE;
								break;
							case '=':
								state = TAG_ATT_START;
								break;
							default:
								this.EndAttribute();
								nameBuffer.NG(q);
								state = TAG_ATT_NAME;
								break;
						}
						break;
				// "=" followed directly by '>' throws only when validating; otherwise the
				// attribute is stored without a value.
				case TAG_ATT_START:
						if(IsWhitespace(q)){
							break;
						}
						switch(q){
							case '>':
								if(validating){
									throw new ArchiveException(204, "Invalid XML markup.");
								}
								this.EndAttribute();
								if(lastChar == '/'){
									this.EmptyElement();
								}else
									StartElement(openTag);
								state = NONE;
								break;
							case '\'':
								state = TAG_ATT_APO;
								break;
							case '"':
								state = TAG_ATT_QUO;
								break;
							case '&':
								entityBuffer.Nx(0);
								state = TAG_ATT_VAL_ENT;
								break;
							default:
								nameBuffer.NG(q);
								state = TAG_ATT_VAL;
								break;
						}
						break;
				// Unquoted values end at whitespace or '>'. In "<a href=x/>" the '/' was appended
				// to the value, so it is cut before the attribute is stored and the element is
				// treated as empty.
				case TAG_ATT_VAL:
						if(q == '&'){
							entityBuffer.Nx(0);
							state = TAG_ATT_VAL_ENT;
						}else if(IsWhitespace(q) || q == '>'){
							if(q == '>' && lastChar == '/'){
								nameBuffer.Nx(nameBuffer.cJ() - 1);
							}
							this.EndAttribute();
							if(q == '>'){
								if(lastChar == '/'){
									this.EmptyElement();
								}else
									StartElement(openTag);
								state = NONE;
							}else
								state = TAG_POST;
						}else
							nameBuffer.NG(q);
						break;
				// Whitespace and '>' belong to a quoted value; only the matching quote ends it.
				case TAG_ATT_APO:
						switch(q){
							case '&':
								entityBuffer.Nx(0);
								state = TAG_ATT_APO_ENT;
								break;
							case '\'':
								this.EndAttribute();
								state = TAG_POST;
								break;
							default:
								nameBuffer.NG(q);
								break;
						}
						break;
				case TAG_ATT_QUO:
						switch(q){
							case '&':
								entityBuffer.Nx(0);
								state = TAG_ATT_QUO_ENT;
								break;
							case '"':
								this.EndAttribute();
								state = TAG_POST;
								break;
							default:
								nameBuffer.NG(q);
								break;
					}
					break;
				// Right after "</", a character that cannot start a name puts "</" back as text,
				// as in "</ >" or "</1". Name characters collect, and the first other character
				// moves to END_TAG_POST, which is handed the same character.
				case END_TAG_NAME:
						if(lastChar == '/' && !IsNameStartChar(q)){
							AppendString("</");
							state = IN;
							ProcessChar(q);
							break;
						}
						if(IsNameChar(q)){
							nameBuffer.NG(q);
							break;
						}
						state = END_TAG_POST;
						ProcessChar(q);
						break;
				// Whitespace after the name is skipped and the first other character closes the
				// element; anything but '>' moves to END_TAG_TERM, which skips to the '>'.
				case END_TAG_POST:
						if(!IsWhitespace(q)){
							if(!IsValidName(nameBuffer)){
								AppendString("</");
								AppendString(nameBuffer.ca());
								state = IN;
								ProcessChar(q);
								return;
							}
							EndElement(openTag);
							
							state = (q == '>') ? NONE : END_TAG_TERM;
							break;
						}
						break;
				// Extra content such as "</a b>" throws when validating; otherwise it is skipped
				// up to '>', after which the state is IN, not NONE.
				case END_TAG_TERM:
						if(validating){
							throw new ArchiveException(204, "Invalid XML markup.");
						}
						if(q == '>'){
							state = IN;
						}	
						break;
				default:
					break;
			}
			
			prevChar = lastChar;
			lastChar = q;			
			this.NZ();
		}

		


		/// <summary>
		/// The text passes through PathUtility.Nv with this.Nx() before the handler sees it.
		/// </summary>
		public void WriteTextNode(string q)			  {if(handler != null) handler.AddBinary(PathUtility.Nv(q, this.Nx()));}
		public void WriteNamespace(string q, string u) {if(handler != null) handler.RenameColumn(q, u);}
		public void WriteCharData(string q)   { if(handler != null) handler.DropTable(q); }
		public void WriteTextChunk(string q)   { if(handler != null) handler.DropIndex(q); }
		/// <summary>
		/// The handler gets the replacement in a one-element array it may change, and entityValue
		/// is then loaded from v[0], so callers append the handler's choice.
		/// </summary>
		public void WriteEntity(string q, CharBuffer u) {if(handler != null) {String[] v = {u.ca()};handler.AddIndex(q, v);u.Nx(0);u.NG(v[0]);}}
		public void WriteStartElement(string q, string u, string N, bool c) {if(handler != null) handler.AlterColumn(q, u, N, c);}
		public void WriteEndElement(string q, string u, string N, bool c) {if(handler != null) handler.AddColumn(q, u, N, c);}
		public void WriteXmlDeclaration(string q) {if(handler != null) handler.DropView(q);}
		public void WriteComment(string q) {if(handler != null) handler.AddTable(q);}
		public void WriteDeclaration(string q, string u) {if(handler != null) handler.RenameTable(q, u);}
		public void WriteProcessingInstruction(string q) {if(handler != null) handler.DropColumn(q);}
        public override void HandleError(int q, string u){if (handler != null) handler.SetPrecision(q, u); }
		public void Close() { }

		/// <summary>
		/// Passed as the bool flag of StartElement and EndElement: emptyTag for self-closing tags,
		/// openTag for others.
		/// </summary>
		private static bool emptyTag = true;
		private static bool openTag = false;
		/// <summary>
		/// States of ProcessChar. IN is 0, the value ResetState sets; NONE follows a tag, comment
		/// or declaration and keeps leading whitespace apart from the following text.
		/// </summary>
		private const	int IN					= 0;
		private const	int PRETAG_NAME 			= 1;
		private const	int IN_CRTAG				= 2;
		private const	int TAG_POST				= 3;
		private const	int TAG_ATT_NAME			= 4;
		private const	int TAG_ATT_EQ 			= 5;
		private const	int TAG_ATT_START		   	= 6;
		private const	int TAG_ATT_VAL 			= 7;
		private const	int NONE 					= 8;
		private const	int TAG_ATT_APO			= 11;
		private const	int TAG_ATT_QUO		   	= 12;
		private const	int END_TAG_NAME			= 13;
		private const	int TAG_DATAENT		   	= 14;
		private const	int TAG_ATT_VAL_ENT		= 15;
		private const	int TAG_ATT_APO_ENT		= 16;
		private const	int TAG_ATT_QUO_ENT		= 17;
		private const	int END_TAG_TERM			= 18;
		private const	int COMMENT_EXCLAIM_1		= 19;
		private const	int COMMENT_EXCLAIM_2		= 20;
		private const	int PROC_INSTR			= 21;
		private const	int COMMENT_EXCLAIM		= 22;
		private const	int COMMENT_LIST			= 23;
		private const	int COMMENT_CDATA_1		= 24;
		private const	int COMMENT				= 25;
		private const	int COMMENT_LIST_QUO1		= 26;
		private const	int COMMENT_LIST_QUO2		= 27;
		private const	int COMMENT_LIST_CLOSEBRACE= 28;
		private const	int END_TAG_POST			= 29;
		private const	int COMMENT_CLOSE_1		= 30;
		private const	int COMMENT_CLOSE_2		= 31;
		
        /// <summary>
        /// Used by EndXmlDeclaration: group 1 is the name, group 2 an optional quote, and group 3
        /// the value up to the matching quote or a run of word characters, so encoding='utf-8'
        /// gives encoding and utf-8.
        /// </summary>
        private static PatternMatcher attributePattern = new PatternMatcher("(\\w*)=(\"|')?((?:(?<=')[^']*)|(?:(?<=\")[^\"]*)|[\\w]*)\\2?");
		
	}
}
