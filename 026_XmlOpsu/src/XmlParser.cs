/*
 * Turns XML-like text into writer callbacks one character at a time, and can also build a tree of
 * XPathNode objects that path queries later select from. ParseCharacters hands each character to
 * ConsumeChar, which records it in captureBuffer when capture is on, advances charPosition and
 * runs the state machine in HandleChar. The state field and the two previous characters carry
 * context from one character to the next. Finished pieces such as text runs, tags, attributes,
 * comments, declarations, CDATA sections and entities go to the Emit methods, which do nothing
 * unless the constructor received an IMessageWriter. In strict mode, names are resolved against a
 * stack of per-element namespace scopes and unbalanced end tags throw. After a parse with
 * buildDom, SelectPath and the GetSelected accessors read the tree, and Reset returns everything
 * to its starting state.
 */
using MelmeTro;
namespace XmlOpsu {
	/// <summary>
	/// Holds all parse state in fields, so one instance parses one document at a time, and chunks
	/// passed to successive Parse calls continue the same document.
	/// </summary>
	internal sealed class XmlParser:TimedSession {

		/// <summary>
		/// Declaration with an empty prefix and URI, which ResetState installs as defaultNamespace.
		/// </summary>
		private NamespaceDeclaration emptyNamespace=new NamespaceDeclaration("","");
		/// <summary>
		/// Current state of the machine in HandleChar: 0 is plain text, and each other number is
		/// described at the case that handles it.
		/// </summary>
		private int state=0;
		/// <summary>
		/// The two previous characters let single-character states recognise endings such as
		/// '/&gt;', '?&gt;' and ']]&gt;'. ProcessChar shifts them after each handled character.
		/// </summary>
		private char previousChar='\0';
		private char secondPreviousChar='\0';
		/// <summary>
		/// textBuffer gathers character data between markup. The buffers on the next lines take the
		/// name after '&amp;', the tag name, attribute value or markup body, and the result of one
		/// entity.
		/// </summary>
		private CharBuffer textBuffer=null;
		private CharBuffer entityBuffer=null;
		private CharBuffer tagBuffer=null;
		private CharBuffer decodedBuffer=null;

		/// <summary>
		/// Receives every consumed character while not null. GetSelectedText and GetCapturedRange
		/// read ranges of it using positions counted by charPosition.
		/// </summary>
		protected internal CharBuffer captureBuffer=null;

		private string elementName=null; //for the text collected between a < and a >
		private string attributeName=null;
		/// <summary>
		/// Turns on namespace resolution, the open-element stack, and the errors thrown for
		/// unbalanced end tags and stray markup. SetBuildDom(true) also sets it.
		/// </summary>
		private bool strict=false;
		private bool buildDom=false;
		private bool htmlComments=false;

		/// <summary>
		/// Holds the names of open elements, pushed in BeginElement and popped in EndElement, and
		/// only in strict mode.
		/// </summary>
		protected internal ObjectList elementStack=null;
		/// <summary>
		/// One entry per open element, added by PushNamespaceScope. An entry stays null until that
		/// element declares a namespace, and then holds a list of NamespaceDeclaration.
		/// </summary>
		protected internal ObjectList namespaceScopes=null;

		/// <summary>
		/// Receives namespace declarations while parsing and is passed to each new XPathNode.
		/// SelectPath replaces it with the selected node's Namespaces list.
		/// </summary>
		protected internal ObjectList selectedNodes=null;
		/// <summary>
		/// Maps qualified names to PathMatcher results, and also a key built from the qualified
		/// name plus the URI when there is one; see GetOrAddName.
		/// </summary>
		protected internal System.Collections.Hashtable namespaceCache=new System.Collections.Hashtable();

		private bool registerNamespaces=true;
		private string selectedPath="";
		private bool resolveXPathOnSet=true;

		/// <summary>
		/// Attributes of the start tag being parsed. StartElement gives this list to the new node
		/// and starts a fresh one, and SelectPath points it at the selected node's Attributes.
		/// </summary>
		protected internal ObjectList currentChildren=null;
		/// <summary>
		/// Innermost open node while building the DOM. Once the root element closes it stays on the
		/// root, which FindNode uses for absolute paths.
		/// </summary>
		protected internal XPathNode domCurrent=null;
		protected internal XPathNode selectedNode=null;

		private NamespaceDeclaration defaultNamespace=null;

		/// <summary>
		/// Extra characters accepted by IsNameChar and IsWhitespace. Both start empty and no shown
		/// code changes them.
		/// </summary>
		private string extraNameChars="";
		private string extraWhitespaceChars="";

		/// <summary>
		/// The default 3 sets both bits, so unknown prefixes are passed to hy instead of being
		/// thrown.
		/// </summary>
		private int prefixFlags=3; //BIT0=ignore bad attribute prefixes, BIT1=ignore bad element prefixes

		/// <summary>
		/// When true, each newline in text calls FlushText(3), which emits the text up to its
		/// trailing whitespace at that point.
		/// </summary>
		private bool trimNewlines=true;

		private bool inScript=false; //IN SCRIPT
		/// <summary>
		/// Keeps whitespace between a tag and the text that follows it as part of that text
		/// (HandleAfterTag). It also keeps trailing whitespace before '&lt;' as text in FlushText
		/// mode 2.
		/// </summary>
		private bool preserveWhitespace=false; //PRESERVE WHITESPACE

		private bool errorOnEmptyAttr=false;

		/// <summary>
		/// charPosition counts characters consumed since ResetState. tagStart is set from it in
		/// HandleTagOpen to the position of the latest '&lt;'.
		/// </summary>
		private int charPosition=0;
		private int tagStart=0;

		/// <summary>
		/// Receives all events; it stays null when the constructor's target does not implement
		/// IMessageWriter.
		/// </summary>
		private IMessageWriter writer=null;

		/// <summary>
		/// Values passed as isEmpty to StartElement and EndElement.
		/// </summary>
		private static bool selfClosing=true;
		private static bool notSelfClosing=false;

		/// <summary>
		/// Group 1 is an attribute name and group 2 an optional opening quote. Group 3 is the
		/// value: up to the matching quote when quoted, otherwise word characters only. The
		/// trailing \2? consumes the closing quote.
		/// </summary>
		private static PatternMatcher attributePattern=new PatternMatcher("(\\w*)=(\"|')?((?:(?<=')[^']*)|(?:(?<=\")[^\"]*)|[\\w]*)\\2?");//matches the options of a <? ?> tag

		/// <summary>
		/// Any target that is not an IMessageWriter leaves writer null, so parsing still runs but
		/// emits nothing.
		/// </summary>
		public XmlParser(object target,object owner):base(owner) {

			bool notWriter=!(target is IMessageWriter);
			if(!(notWriter))
			{
				writer=(IMessageWriter)target;
			}

			// Capture is on by default, and SetCaptureEnabled(false) turns it off.
			// InitializeBuffers must run before any parsing, because ResetState and the states use
			// the buffers it creates.
			captureBuffer=new CharBuffer();

			this.InitializeBuffers();
		}

		/// <summary>
		/// For each recognised option name: when x.hQ() is false, the branch returns a string built
		/// from ILogSink.jt and the current setting. Otherwise the setting is applied from x and
		/// the method returns ILogSink.jt. Unrecognised names go to the base class.
		/// </summary>
		protected internal override string ApplyOption(ConfigAttribute x){
			if(x.hM("IgnoreBadAttributePrefixes"))
			{
				if(!(x.hQ()))
					return ReflectionMethodLocator.w(ILogSink.jt,(object)this.IsIgnoreBadAttributePrefixes(),427,391);

				//SET
				this.SetIgnoreBadAttributePrefixes(x.hg());
			}
			else if(x.hM("IgnoreBadElementPrefixes"))
			{
				if(!(x.hQ()))
					return ReflectionMethodLocator.w(ILogSink.jt,(object)this.IsIgnoreBadElementPrefixes(),476,496);

				//SET
				this.SetIgnoreBadElementPrefixes(x.hg());
			}
			else if(x.hM("CacheContent"))
			{
				if(!(x.hQ()))
					return ReflectionMethodLocator.w(ILogSink.jt,(object)this.IsCaptureEnabled(),881,861);

				this.SetCaptureEnabled(x.hg());
			}
			else if(x.hM("HTMLComments"))
			{
				if(!(x.hQ()))
					return ReflectionMethodLocator.w(ILogSink.jt,(object)htmlComments,301,257);

				htmlComments=x.hg();
			}
			else if(x.hM("ResolveXPathOnSet"))
			{
				if(!(x.hQ()))
					return ReflectionMethodLocator.w(ILogSink.jt,(object)resolveXPathOnSet,332,352);

				resolveXPathOnSet=x.hg();
			}
			else if(x.hM("CustomNamespace"))
			{
				// Only a set is meaningful here; the value must be in prefix:uri form for
				// AddNamespaceDeclaration.
				if(!(x.hQ()))
					return ILogSink.jt;

				this.AddNamespaceDeclaration(x.hc());
			}
			else if(x.hM("PreserveWhitespace"))
			{
				if(!(x.hQ()))
					return ReflectionMethodLocator.w(ILogSink.jt,(object)preserveWhitespace,610,590);

				preserveWhitespace=x.hg();
			}
			else if(x.hM("ErrorOnEmptyAttr"))
			{
				if(!(x.hQ()))
					return ReflectionMethodLocator.w(ILogSink.jt,(object)errorOnEmptyAttr,922,950);

				errorOnEmptyAttr=x.hg();
			}
			else if(x.hM("HasXPath")&&!(x.hQ()))
			{
				return string.Concat((object)ILogSink.jt,(object)this.HasNodeAt(x.hc()));
			}
			else
			{
				//otherwise, let the the base handle the attribute.
				return base.ApplyOption(x);
			}

			return ILogSink.jt;
		}

		/// <summary>
		/// Declares a namespace from outside the document as "prefix:uri". Input with no colon is
		/// ignored.
		/// </summary>
		public void AddNamespaceDeclaration(string declaration){

			int colon=StringFinder.x(declaration,":",843,818);

			if(colon>-1)
			{
				string prefix=CertificateEncoder.A(declaration,0,colon);
				string uri=CertificateEncoder.wP(declaration,colon+1);

				NamespaceDeclaration entry=new NamespaceDeclaration(uri,prefix);

				if(this.registerNamespaces)
				{
					SetOfAttributeValues.AddItem(selectedNodes,entry,223,165);
				}

				// Once names are cached, the declaration is applied to every cached name whose
				// label matches the prefix and whose URI is still empty. In that case it is not
				// added to a scope.
				if(NetworkHelpers.GetDictionaryCount(namespaceCache)>0)
				{
					System.Collections.IEnumerator keys=NetworkHelpers.GetKeysEnumerator(namespaceCache);

					while(keys.MoveNext())
					{
						string key=(string)keys.Current;
						PathMatcher name=(PathMatcher)NetworkHelpers.GetDictionaryValue(namespaceCache,key);

						if(HmacSha1.StringsEqual(name.Label,prefix,172,230)&&HmacSha1.StringsEqual(name.BasePath,"",487,429))
						{
							name.BasePath=uri;
						}
					}
				}
				else{

					// With no names cached yet, the declaration goes into the innermost scope,
					// creating a first level when no element is open.
					if((namespaceScopes.ItemCount()==0))
					{
						SetOfAttributeValues.AddItem(namespaceScopes,null,1020,902);
					}

					int index=namespaceScopes.ItemCount()-1;

					ObjectList scope=(ObjectList)namespaceScopes.ItemAt(index);

					if(scope==null)
					{
						scope=new ObjectList();
						namespaceScopes.SetItem(scope,index);
					}

					scope.Add(entry);
				}
			}
		}

		/// <summary>
		/// Bit 0 controls attribute prefixes. For example, starting from 3, passing false gives 3
		/// &amp; ~1 = 2, and passing true again gives 2 | 1 = 3.
		/// </summary>
		public void SetIgnoreBadAttributePrefixes(bool value){
			prefixFlags=(value?(prefixFlags|1):(prefixFlags & ~1));
		}
		public bool IsIgnoreBadAttributePrefixes(){return ((prefixFlags & 1)!=0);
		}

		/// <summary>
		/// Bit 1 controls element prefixes: from 3, passing false gives 1.
		/// </summary>
		public void SetIgnoreBadElementPrefixes(bool value){
			prefixFlags=(value?(prefixFlags|2):(prefixFlags & ~2));
		}
		public bool IsIgnoreBadElementPrefixes(){
			return((prefixFlags & 2)!=0);
		}

		/// <summary>
		/// Creates the buffers and lists once, then lets ResetState bring them to their starting
		/// values.
		/// </summary>
		private void InitializeBuffers(){
			textBuffer=new CharBuffer();
			entityBuffer=new CharBuffer(16);
			tagBuffer=new CharBuffer(16);
			decodedBuffer=new CharBuffer(16);
			elementStack=new ObjectList();
			namespaceScopes=new ObjectList();
			currentChildren=new ObjectList();
			selectedNodes=new ObjectList();
			this.ResetState();
			return;
		}

		///<summary>
		///Resets the parser state information to beginning values.
		///This method also sets the encoding to UTF8.
		///</summary>
		private void ResetState(){
			state=0;
			// A space rather than '\0', so checks such as previousChar=='/' or ']' cannot match on
			// the first character of a document.
			previousChar=' ';
			secondPreviousChar=' ';
            inScript = false;
			textBuffer.Mx(0);
			entityBuffer.Mx(0);
			tagBuffer.Mx(0);
			decodedBuffer.Mx(0);
			elementName="";
			attributeName="";
			charPosition=0;
			tagStart=0;

			Asn1EnvelopedDecoder.w(elementStack,422,437);

			Asn1EnvelopedDecoder.w(namespaceScopes,921,906);

			domCurrent=null;
			selectedNode=null;

			Asn1EnvelopedDecoder.w(currentChildren,759,740);
			Asn1EnvelopedDecoder.w(selectedNodes,675,688);

			// With no xmlns seen yet, the default namespace is the empty declaration.
			defaultNamespace=emptyNamespace;

			if(!(captureBuffer==null))
				captureBuffer.Mx(0);

			this.hh("utf-8");

			return;
		}


		/// <summary>
		/// Reads the buffer into the parser string processor.
		/// </summary>
		/// <param name="text"></param>
		public void Parse(string text){

			this.ParseCharacters(text);
		}

		/// <summary>
		/// Enabling always puts in a new buffer in place of any current one, and disabling sets it
		/// to null, which stops ConsumeChar from recording.
		/// </summary>
		public void SetCaptureEnabled(bool value){

			captureBuffer=value?new CharBuffer(65536):null;
		}


		public bool IsCaptureEnabled(){
			bool enabled=!(captureBuffer==null);
			return enabled;
		}

		public ObjectList GetCurrentChildren(){

			// While a node is selected, this returns that node's attribute list instead of the
			// parser's current one.
			ObjectList children=(selectedNode!=null)?(selectedNode.Attributes):currentChildren;
			return children;
		}

		/// <summary>
		/// Adds to whatever list currentChildren points at, which after SelectPath is the selected
		/// node's Attributes.
		/// </summary>
		internal void AddAttribute(string localName,string uri,string prefix,string value){

				SetOfAttributeValues.AddItem(currentChildren,new XmlAttribute(localName,uri,prefix,value),1016,898);
		}

		public ObjectList GetSelectedChildren(){
			ObjectList children;
			bool hasSelection=!(selectedNode==null);
			if(!(hasSelection))
			{
				// Returns a new empty list when nothing is selected, so callers never receive
				// null.
				children=new ObjectList();
			}
			else
			{
				children=selectedNode.GetChildren();
			}
			return children;
		}

		public ObjectList GetSelectedNodes(){
			ObjectList nodes=selectedNodes;
			return nodes;
		}
		public int GetSelectedCount(){
			int count=selectedNodes.ItemCount();
			return count;
		}

		public void SetTrimNewlines(bool value){trimNewlines=value;
		}

		//xpath builder
		public void SetBuildDom(bool value){

			// Building the DOM needs strict mode, because element names must be resolved. Passing
			// false leaves strict as it was.
			buildDom=value;

			if(value)
				strict=true;

		}

		///This setting determines whether the parser stops when a parsing error is 
		///encountered. This setting is <b>False</b> by default.
		public void SetStrictMode(bool value){strict=value;
		}

		///<summary>
		/// Parses XML documents and fires events.
		///</summary>
		///<param name="text">Text buffer which contains XML data to parse</param>
		///<seealso cref="Parse"/>
		public void ParseCharacters(string text){

			// Parse state persists between calls, so a document may be fed in several chunks.
			int length=CryptoProvider.GetStringLength(text,333,302);
			for(int i=0;i<length;i++){

				this.ConsumeChar(NoMoreElementsException.GetCharAt(text,i,189,133));
			}
		}

		///<summary>
		///Resets the state of the parser. After this method is called the parser is back in its starting
		///state and can start parsing a new XML document.
		///</summary>
		public void Reset(){
			// Pending text is emitted before the state is cleared, so a document that ends in text
			// still delivers it.
			this.FlushText(0);
			this.ResetState();
			selectedPath="";
			this.hU((System.Exception)null);
		}

		///<summary>
		///Returns the captured source text of the selected node.
		///</summary>
		public string GetSelectedText(){
			string text;
			// Needs both a selection and capture; otherwise it returns an empty string. The node's
			// act and Column values are used as the range in captureBuffer.
			bool available=!(selectedNode==null)&&!(captureBuffer==null);
			if(!(available))
			{
				text="";
			}
			else
			{
				text=this.GetCapturedRange(selectedNode.act,selectedNode.Column);
			}
			return text;
		}

		public string GetCapturedRange(int start,int end){

			return CertificateEncoder.c(captureBuffer,start,end);

		}

		public string GetSelectedName(){
			string name;
			bool hasSelection=!(selectedNode==null);
			if(!(hasSelection))
			{
				name="";
			}
			else
			{
				name=selectedNode.GetLocalName();
			}
			return name;
		}

		public string GetSelectedValue(){
			string value;
			bool hasSelection=!(selectedNode==null);
			if(!(hasSelection))
			{
				value="";
			}
			else
			{
				// Returns what the selected node's GetNamespaceUri gives, or an empty string when
				// nothing is selected.
				value=selectedNode.GetNamespaceUri();
			}
			return value;
		}

		public string GetSelectedParentName(){
			string name;
			bool hasParent=selectedNode!=null&&selectedNode.GetParent()!=null;
			if(!(hasParent))
			{
				name="";
			}
			else
			{
				name=selectedNode.GetParent().GetLocalName();
			}
			return name;
		}

		public string GetSelectedNamespace(){
			string prefix;
			bool hasSelection=!(selectedNode==null);
			if(!(hasSelection))
			{
				prefix="";
			}
			else
			{
				prefix=selectedNode.GetPrefix();
			}
			return prefix;
		}

		public string GetSelectedTextContent(){
			string text;
			bool hasSelection=!(selectedNode==null);
			if(!(hasSelection))
			{
				text="";
			}
			else
			{
				// Reads the node's Builder, which FlushText and FinishCData fill with the text
				// found inside the element while building the DOM.
				text=selectedNode.Builder.hS();
			}

			return text;
		}

		///<summary>
		///Returns the path of the last selected node.
		///</summary>
		public string GetSelectedPath(){

			string path=selectedPath;
			return path;
		}

		///<summary>
		///Begins an XPath search, returns true if a node exists, false otherwise.
		///</summary>
		public bool HasNodeAt(string path){

			bool found;
			// Null, empty and "." paths report false. So does a missing DOM, where SelectPath
			// would throw instead.
			bool valid=!(path==null)&&!(HmacSha1.StringsEqual(path,"",462,388))&&!(HmacSha1.StringsEqual(path,".",654,708));
			if(!(valid))
			{
				found=false;
			}	
			else
			{
				valid=!(domCurrent==null);
				if(!(valid))
				{
					found=false;
				}
				else
				{
					found=!(this.FindNode(path)==null);
				}
			}
			return found;

		}


		/// <summary>
		/// A leading '/' marks an absolute path: it is removed and the search starts at domCurrent.
		/// A relative path starts at the selected node when there is one. For example, "/a/b"
		/// becomes "a/b" and is split on '/' into the tokens a and b for Select.
		/// </summary>
		public XPathNode FindNode(string path){

			bool absolute=false;
			if(StreamWrapper.StartsWithText(path,"/",490,447))
			{
				absolute=true;
				path=CertificateEncoder.wP(path,1);
			}

			XPathNode node=null;
			if(!(absolute)&&!(selectedNode==null))
			{
				node=selectedNode;
			}
			else
			{
				node=domCurrent;
			}

			StringTokenizer tokens=new StringTokenizer(path,"/");
			if(tokens.HasMoreTokens()&&!(node==null))
			{
				node=node.Select(tokens,absolute);
			}

			// An empty path, or no start node, returns the start node itself.
			XPathNode result=node;
			return result;
		}

		///<summary>
		///Same as SelectPath except it throws an exception if the xpath search is not matched.
		///</summary>
		public void SelectPathStrict(string path){
			// Null, empty and "." paths do nothing. A search with no match throws 207, and
			// SelectPath's 210 error for a missing DOM passes through.
			bool valid=!(path==null)&&!(HmacSha1.StringsEqual(path,"",401,475))&&!(HmacSha1.StringsEqual(path,".",443,497));
			
			if(valid)
			{
				valid=this.SelectPath(path);
				if(!(valid))
					throw(new Command(207,"Invalid XPath."));
			}
		}

		///<summary>
		///XPath search that sets state-information.
		///</summary>
		public bool SelectPath(string path){

			bool found;
			// Invalid paths return false without touching the selection, but a missing DOM throws
			// 210.
			bool valid=!(path==null)&&!(HmacSha1.StringsEqual(path,"",315,369))&&!(HmacSha1.StringsEqual(path,".",690,760));
			if(!(valid))
			{
				found=false;
			}
			else
			{
				valid=!(domCurrent==null);
				if(!(valid))
				{
					throw(new Command(210,"DOM tree unavailable (set BuildDOM to true and reparse)."));
				}

				XPathNode node=this.FindNode(path);

				if(!(node==null))
				{
					// From here on, AddAttribute and namespace registration write into the
					// selected node's own lists.
					selectedNode=node;
					currentChildren=selectedNode.Attributes;
					selectedNodes=selectedNode.Namespaces;

					// When resolveXPathOnSet is true, the stored path comes from the node rather
					// than from the caller's string.
					if(resolveXPathOnSet)
					{
						path=node.GetPath();
					}

					selectedPath=path;
				}

				// A failed search keeps the previous selection and selectedPath.
				found=!(node==null);
			}

			return found;
		}

		private bool IsWhitespace(char x){

			// Covers space, tab, newline, carriage return, form feed (12) and any characters in
			// extraWhitespaceChars.
			bool result=x==' '||x=='\t'||x=='\n'||x=='\r'||x==12||(JsonDomBuilder.IndexOfChar(extraWhitespaceChars,x,790,820)!=-1);
			return result;
		}

		private bool IsNameChar(char x){

			// Digits, '.' and '-' may continue a name but cannot start one; IsNameStartChar below
			// allows only letters, '_' and ':'.
			bool result=(x>='A'&&x<='Z')||(x>='a'&&x<='z')||(x>='0'&&x<='9')||(x=='.')||(x=='-')||(x=='_')||(x==':')||(JsonDomBuilder.IndexOfChar(extraNameChars,x,387,417)!=-1);
			return result;
		}

		private bool IsNameStartChar(char x){
			bool result=(x>='A'&&x<='Z')||(x>='a'&&x<='z')||(x=='_')||(x==':');
			return result;
		}

		private bool IsValidTag(CharBuffer tag){
			bool result=true;
			return result;
		}

		private void AppendText(char x){
			textBuffer.hR(x);
		}

		private void AppendText(string text){
			textBuffer.hR(text);
		}

		/// <summary>
		/// Mode 0 emits the whole buffer as text. Mode 1 emits it as whitespace. Mode 2 emits text
		/// up to its trailing whitespace and the rest as whitespace, or everything as text with
		/// preserveWhitespace. Mode 3 emits the text but keeps the trailing whitespace for later.
		/// Text emitted while building the DOM also goes to the current node's Builder.
		/// </summary>
		private void FlushText(int mode){

			// Nothing is emitted for an empty buffer, so repeated flushes produce no empty events.
			if(textBuffer.hO()==0){
				return;
			}

			string text;
			int end;
			switch(mode){
			case 0:
				text=textBuffer.hS();
				this.EmitText(text);
				if((buildDom)&&(!(domCurrent==null))){
					domCurrent.Builder.hR(text);
				}
				break;

			case 1:
				this.EmitWhitespace(textBuffer.hS());
				break;

			case 2:
				end=this.FindTextEnd();
				if(preserveWhitespace)
					end=textBuffer.hO();

				if(end>0){
					text=CertificateEncoder.c(textBuffer,0,end);
					this.EmitText(text);
					if((buildDom)&&(!(domCurrent==null))){
						domCurrent.Builder.hR(text);
					}
				}

				if(end<textBuffer.hO())
					this.EmitWhitespace(CertificateEncoder.ww(textBuffer,end));
				break;

			case 3:
				end=this.FindTextEnd();
				if(end>0){
					text=CertificateEncoder.c(textBuffer,0,end);
					this.EmitText(text);
					if((buildDom)&&(!(domCurrent==null))){
						domCurrent.Builder.hR(text);
					}
				}

				//give back only the whitespaces at the end
				textBuffer=new CharBuffer(CertificateEncoder.ww(textBuffer,end));
				// Returning here skips the Mx(0) call below, because the new buffer already holds
				// just the trailing whitespace.
				return;
			}

			textBuffer.Mx(0);
		}

		/// <summary>
		/// Walks back from hO() while the character before end is whitespace. For example, if hO()
		/// gives 4 and positions 3 and 2 hold spaces, end stops at 2.
		/// </summary>
		private int FindTextEnd(){
			int end=textBuffer.hO();
			while(end>0&&this.IsWhitespace(CertificateEncoder.wx(textBuffer,end-1))){
				end--;
			}
			return end;
		}

		/// <summary>
		/// Pending text is flushed first, so the entity arrives as its own event between text runs.
		/// Names are decoded only while building the DOM: the five predefined entities, plus '#'
		/// forms, where "#x..." goes through CertificateEncoder.hR and other '#' names through
		/// Asn1Envelope.ParseInt.
		/// </summary>
		private void DecodeEntity(char x){
			
			this.FlushText(0);

			decodedBuffer.Mx(0);

			string name=entityBuffer.hS();

			//specials
			if(buildDom){
				if(HmacSha1.StringsEqual(name,"lt",487,429)){
					decodedBuffer.hR("<");
				}
				else if(HmacSha1.StringsEqual(name,"gt",944,1018)){
					decodedBuffer.hR(">");
				}
				else if(HmacSha1.StringsEqual(name,"amp",496,442)){
					decodedBuffer.hR("&");
				}
				else if(HmacSha1.StringsEqual(name,"apos",776,834)){
					decodedBuffer.hR("'");
				}
				else if(HmacSha1.StringsEqual(name,"quot",1000,930)){
					decodedBuffer.hR("\"");
				}
				else if((StreamWrapper.StartsWithText(name,"#",43,126))){
					try{
						char decoded;
						if(StreamWrapper.StartsWithText(name,"#x",511,426)){	
							decoded=(char)CertificateEncoder.hR(CertificateEncoder.wP(name,2));
						}
						else{
							decoded=(char)Asn1Envelope.ParseInt(CertificateEncoder.wP(name,1),162,188);
						}
						decodedBuffer.hR(decoded);
					}
					catch(System.Exception){}
				}
			}

			// For example, "&foo;" is passed on as "&foo;", while "&foo " gives "&foo" and
			// HandleReference replays the space.
			if(decodedBuffer.hO()==0){
				//the entity is passed on undecoded
				decodedBuffer.hR('&');
				decodedBuffer.hR(name);

				if((x==';')){
					decodedBuffer.hR(x);
				}
			}

			// The writer may change the value. EmitEntity writes back what it leaves, and
			// HandleReference then uses that result.
			this.EmitEntity(name,decodedBuffer);

			entityBuffer.Mx(0);
	
			return;
		}


		/// <summary>
		/// The namespace scope is pushed as soon as the tag name ends, so xmlns attributes parsed
		/// afterwards belong to this element. StartElement resolves the name only after all
		/// attributes, so the element's own declarations apply to it.
		/// </summary>
		private void BeginElement(){

			this.FlushText(0);
			elementName=tagBuffer.hS();
			tagBuffer.Mx(0);
			attributeName="";

			this.PushNamespaceScope();

			if(this.strict)
				elementStack.AddItem(elementName);
		}

		private void EndAttributeName(){
		
			attributeName=tagBuffer.hS();
			tagBuffer.Mx(0);

		}

		/// <summary>
		/// In strict mode an attribute whose name starts with "xmlns" becomes a declaration: the
		/// part after the colon is the prefix, and a bare "xmlns" gives the prefix "". Every other
		/// attribute is resolved through ResolveAttributeName, in either mode.
		/// </summary>
		private void FinishAttribute(){

			string prefix;
			int colon;
			string uri;
			NamespaceDeclaration declaration;
			PathMatcher name;  
			bool isNamespace=(strict)&&(StreamWrapper.StartsWithText(attributeName,"xmlns",26,79));
			
			if(isNamespace)
			{
				prefix="";
				colon=StringFinder.x(attributeName,":",276,365);
				if(colon>0){
					prefix=CertificateEncoder.wP(attributeName,colon+1);
				}
				
				//grab the namespace value. (no quotes)
				uri=tagBuffer.hS();

				declaration=new NamespaceDeclaration(uri,prefix);

				if(HmacSha1.StringsEqual(prefix,"xmlns",546,616)){
					defaultNamespace=declaration;
				}

				if(this.registerNamespaces)
				{
					SetOfAttributeValues.AddItem(selectedNodes,declaration,352,282);
				}

				// The declaration is added to the innermost scope, which BeginElement has already
				// pushed for this element.
				this.AddScopedNamespace(declaration);

				this.EmitNamespace(prefix,uri);

			}
			else
			{
				
				name=null;
				
				// A Command thrown for an unknown prefix is swallowed here. The attribute then
				// keeps its raw name, built with the single-argument PathMatcher.
				try{
					name=this.ResolveAttributeName(attributeName);
				}catch(Command){ //exception out of namespace check function

					name=new PathMatcher(attributeName);

				}

				this.AddAttribute(name.Location,name.BasePath,name.Label,tagBuffer.hS());
			}

			attributeName="";
			tagBuffer.Mx(0);

		}
		
		///<summary>
		///Handles a self-closed element: the start and end callbacks are both called.
		///</summary>
		private void CloseEmptyElement(){

			// EndElement takes its tag from tagBuffer.hS(), and StartElement clears elementName,
			// so the name is handed to tagBuffer before both calls. StartElement must run first,
			// so the DOM node exists when EndElement closes it.
			tagBuffer.Mx(0);
			tagBuffer.hR(elementName);

			this.StartElement(selfClosing);
			this.EndElement(selfClosing);
		}

		/// <summary>
		/// Names are resolved against namespaces only in strict mode; otherwise the raw name is
		/// wrapped as it is.
		/// </summary>
		private void StartElement(bool isEmpty){
			PathMatcher name=null;

			if(this.strict){
				name=this.ResolveElementName(elementName);
			}
			else{
				name=new PathMatcher(elementName);

			}

			//HAS TO BE INSERTED AFTER the tag has been recognized, so it wont be added in the children tags of <script></script>
			if(CertificateEncoder.wh(elementName,"SCRIPT")){
				inScript=true;
			}

			this.EmitStartElement(name.BasePath,name.Location,elementName,isEmpty);

			if(this.buildDom)
			{
				// The new node takes the current parent, the attributes and namespaces gathered
				// for this tag, and the tag's start and current positions.
				domCurrent=new XPathNode(domCurrent,name,currentChildren,selectedNodes,tagStart,charPosition);
			}

			// A fresh list keeps the next tag's attributes out of this node's list.
			currentChildren=new ObjectList();

            elementName = "";
		}

		/// <summary>
		/// Pending text is flushed first, so it belongs to the element being closed.
		/// </summary>
		private void EndElement(bool isEmpty){
			this.FlushText(0);
			string tag=tagBuffer.hS();
			PathMatcher name=null;

			if(this.strict){
				name=this.ResolveElementName(tag);
			}
			else{
				name=new PathMatcher(tag);
			}

            if (inScript && CertificateEncoder.wh(tag, "SCRIPT"))
            {
				inScript=false;
			}

			EmitEndElement(name.BasePath,name.Location,tag,isEmpty);

			if(this.buildDom&&!(domCurrent==null)){
				// An empty element copies its Position into Depth, while a normal end tag stores
				// the start of the end tag.
				domCurrent.Column=charPosition;

				if(isEmpty)
				{
					//its a combined tag; populate boundary with same integers
					domCurrent.Depth=domCurrent.Position;
				}
				else{
					domCurrent.Depth=tagStart;
				}

				// The closed node joins its parent and the parent becomes current. The root has no
				// parent, so domCurrent stays on it after the document ends.
				if(!(domCurrent.GetParent()==null)){
					domCurrent.GetParent().AppendChild(domCurrent);
					domCurrent=domCurrent.GetParent();
				}
			}

			//validity check
			if(strict){
                // When the stack is not empty and the ConnectionInfoQuery.w check on the tag and
                // the innermost open name holds, error 201 is thrown before anything is popped.
                if ((!(elementStack.IsEmpty()) && ConnectionInfoQuery.w(tag, elementStack.LastItem(), 175, 131)))
                {
					throw(new Command(201,MessageFormatter.w("Unbalanced element tag: ",tag,943,902)));
                }

                elementStack.RemoveFrom(elementStack.ItemCount() - 1);

                // An undeclare event is emitted for each namespace declared on the element being
                // closed, before its scope is removed.
                ObjectList scope = (ObjectList)namespaceScopes.ItemAt(namespaceScopes.ItemCount() - 1);
                if (scope != null)
                {
                    for (int i = 0; i < scope.ItemCount(); i++)
                    {
                        NamespaceDeclaration declaration = (NamespaceDeclaration)scope.ItemAt(i);
                        this.EmitNamespaceUndeclare(declaration.GetUri());
                    }
                }
			}

			// Runs in every mode, matching the push in BeginElement, so scopes stay in step with
			// open elements.
			this.PopNamespaceScope();

			// The default namespace is looked up again among the remaining scopes; it becomes null
			// when no outer element declared one.
			defaultNamespace=this.FindNamespaceDeclaration((string)(""));

			tagBuffer.Mx(0);
		}

		private void FinishComment(){
			this.FlushText(0);
			this.EmitComment(tagBuffer.hS());

			tagBuffer.Mx(0);
		}

		/// <summary>
		/// For example, the body xml version="1.0" encoding="utf-8" has its first space at 3. The
		/// text after it yields the pairs version/1.0 and encoding/utf-8, and the encoding value is
		/// also passed to hh. Bodies without a space yield no pairs.
		/// </summary>
		private void FinishProcessingInstruction(){
			this.FlushText(0);
            string val = tagBuffer.hS();
			int space=StringFinder.x(val," ",336,297);

		    //only parse attributes if any were found.
			if(space>-1){
				string options=CertificateEncoder.wP(val,space+1);

				RegexReplacer match=attributePattern.hM(options);

				if((match.HasMatch()))
				{
					do
					{
						string name=match.GetGroupValue(1);
						string value=match.GetGroupValue(3);

						if(CertificateEncoder.wh(name,"encoding"))
						{
							this.hh(value);
						}

						// The pairs go to currentChildren so the writer can read them during
						// EmitXmlDeclaration; afterwards currentChildren is passed to
						// Asn1EnvelopedDecoder.w.
						SetOfAttributeValues.AddItem(currentChildren,new XmlAttribute(name,"","",value),445,455);
					}while(match.MoveNext());
				}
			}

			this.EmitXmlDeclaration(val);

			Asn1EnvelopedDecoder.w(currentChildren,833,850);

			tagBuffer.Mx(0);
		}

		private void FinishDoctype(){
			this.FlushText(0);
			this.EmitDoctype(tagBuffer.hS());
			tagBuffer.Mx(0);
		}

		/// <summary>
		/// The header text between "&lt;![" and "[" is passed trimmed together with the body. The
		/// body reaches the DOM Builder only when that header is exactly CDATA.
		/// </summary>
		private void FinishCData(){

			this.EmitCData(AssemblyMetadataAttribute.TrimText(tagBuffer.hS(),554,580),textBuffer.hS());

			bool addToDom=(buildDom)&&(HmacSha1.StringsEqual(tagBuffer.hS(),"CDATA",83,25))&&(!(domCurrent==null));

			if(addToDom){
				domCurrent.Builder.hR(textBuffer);
			}

			tagBuffer.Mx(0);
			textBuffer.Mx(0);
		}

		/// <summary>
		/// A cached name is checked again, because its prefix may map to a different URI in the
		/// current scopes; when the URI changed, an entry for the new URI is used. A name not in
		/// the cache is split at the colon, and the prefix is taken only when the colon is not the
		/// first character.
		/// </summary>
		private PathMatcher ResolveElementName(string qualifiedName){

			PathMatcher name=this.LookupName(qualifiedName);
			if(!(name==null)){

				string uri=this.ResolveElementNamespace(name.Label);

				if(CommonUtilities.IsDifferent(uri,name.BasePath,992,983))
				{
					name=GetOrAddName(qualifiedName,name.Label,name.Location,uri);
				}
			}
			else{
				int colon=JsonDomBuilder.IndexOfChar(qualifiedName,':',50,16);

				string localName = CertificateEncoder.wP(qualifiedName, colon + 1);

				string prefix = "";
				if (colon > 0)
				{
					prefix = CertificateEncoder.A(qualifiedName, 0, colon);
				}

				string uri=this.ResolveElementNamespace(prefix);

				name=GetOrAddName(qualifiedName,prefix,localName,uri);
			}

			return name;
		}

		/// <summary>
		/// Unprefixed element names look up the "" prefix, so with no default declaration they
		/// raise error 202. That error is thrown unless bit 1 of prefixFlags is set; otherwise it
		/// is passed to hy and the URI is empty.
		/// </summary>
		private string ResolveElementNamespace(string prefix){

			NamespaceDeclaration declaration=this.FindNamespaceDeclaration(prefix); //search nearest namespaces first
			Command error;
			string uri;

			if(declaration==null){

				error=new Command(202,"Unknown element prefix (can't find namespace).");

				if(!(this.IsIgnoreBadElementPrefixes()))
					throw(error);

				this.hy(error);

				uri="";
			}
			else{
				uri=declaration.GetUri();
			}

			return uri;

		}

		private string ResolveAttributeNamespace(string prefix){
			
			// Unprefixed attributes take no namespace, unlike elements, which look up the default.
			if((prefix==null)||(CryptoProvider.GetStringLength(prefix,694,725)==0)){
				return "";
			}

			NamespaceDeclaration declaration=this.FindNamespaceDeclaration(prefix); //search nearest namespaces first

			Command error;
			string uri;

			if(declaration==null){

				// Uses error 203 and bit 0 of prefixFlags in the same way the element version uses
				// 202 and bit 1.
				error=new Command(203,"Unknown attribute prefix (can't find namespace).");

				if(!(this.IsIgnoreBadAttributePrefixes()))
					throw(error);

				this.hy(error);

				uri="";
			}
			else{
				uri=declaration.GetUri();
			}

			return uri;
		}

		private PathMatcher LookupName(string qualifiedName){

			PathMatcher name=(PathMatcher)NetworkHelpers.GetDictionaryValue(namespaceCache,qualifiedName);

			return name;

		}

		///<summary>
		///Helper function for adding names to the hashtable
		///</summary>
		///<remarks>
		///Stores a new entry under the qualified name combined with the uri, and also under the qualified name alone
		///when a uri is given. If an entry exists, it is returned.
		///</remarks>
		internal PathMatcher GetOrAddName(string qualifiedName, string prefix, string localName, string uri){

			// When the URI is null or empty, only the plain qualified-name key is used.
			string key=qualifiedName;
			if((!(uri==null))&&(CryptoProvider.GetStringLength(uri,905,1002)>0))
			{
				key=NoMoreElementsException.ConcatStrings(key,":",uri,414,422);
			}

			PathMatcher name=(PathMatcher)NetworkHelpers.GetDictionaryValue(namespaceCache,key);

			// Existing entries are returned unchanged, so the first PathMatcher stored under a key
			// is reused for the rest of the parse.
			if(name==null)
			{
				name=new PathMatcher(prefix,localName,uri,qualifiedName);

				NetworkHelpers.SetDictionaryValue(namespaceCache,key,name);

				// The plain key is also overwritten to point at the newest URI-specific entry,
				// which is what LookupName finds next time.
				if((!(uri==null))&&(CryptoProvider.GetStringLength(uri,960,931)>0)){
					NetworkHelpers.SetDictionaryValue(namespaceCache,qualifiedName,name);
				}
			}

			return name;
		}

		private void PopNamespaceScope()
		{
			// Popping with no scopes is ignored, so an end tag without a matching start tag does
			// not fail here.
			bool hasScopes=!(namespaceScopes.ItemCount()<=0);
			if(hasScopes)
			{
				namespaceScopes.RemoveFrom(namespaceScopes.ItemCount()-1);
			}
		}

		private void PushNamespaceScope(){
			SetOfAttributeValues.AddItem(namespaceScopes,null,75,49);
		}

		///<summary>
		///Internal case for namespaces being added within a start tag.
		///</summary>
		private void AddScopedNamespace(NamespaceDeclaration declaration){

			// No empty check is needed, because this is called only while a start tag is parsed,
			// after BeginElement pushed a level.
			int index=namespaceScopes.ItemCount()-1;

			ObjectList scope=(ObjectList)namespaceScopes.ItemAt(index);

			if(scope==null)
			{
				scope=new ObjectList();
				namespaceScopes.SetItem(scope,index);
			}

			SetOfAttributeValues.AddItem(scope,declaration,438,460);

		}

		/// <summary>
		/// The first declaration whose prefix matches, searching from the innermost scope outward,
		/// wins; levels still null are skipped. A null prefix is searched as "".
		/// </summary>
		private NamespaceDeclaration FindNamespaceDeclaration(string prefix){

			prefix=(prefix==null?"":prefix);

			//start from the innermost scope
			for(int level=namespaceScopes.ItemCount()-1;level>=0;level--){

				ObjectList scope=(ObjectList)namespaceScopes.ItemAt(level);

				if(!(scope==null)){
					for(int i=0;i<scope.ItemCount();i++){

						NamespaceDeclaration declaration=(NamespaceDeclaration)scope.ItemAt(i);

						if(HmacSha1.StringsEqual(prefix,declaration.GetPrefix(),1009,955)){

							return declaration;

						}		
					}
				}
			}

			return null;

		}

		///<summary>
		///This function is similar to ResolveElementName. Only the prefix handling
		///is different.
		///</summary>
		private PathMatcher ResolveAttributeName(string qualifiedName){

			// Cached names with the "xml" label skip re-resolution, and new "xml"-prefixed names
			// get the fixed XML namespace URI without any declaration being needed.
			PathMatcher name = this.LookupName(qualifiedName);

		    if (name!=null && !"xml".Equals(name.Label))
			{
				string resolved=this.ResolveAttributeNamespace(name.Label);
				if(CommonUtilities.IsDifferent(resolved,name.BasePath,666,685)){

					name=this.GetOrAddName(qualifiedName,name.Label,name.Location,resolved);

				}

			}
			else{

				string localName=qualifiedName;
				string uri="";
				string prefix="";

				int colon = JsonDomBuilder.IndexOfChar(qualifiedName, ':', 844, 878);
				if (colon > 0)
				{
					prefix=CertificateEncoder.A(qualifiedName,0,colon);
					if(HmacSha1.StringsEqual(prefix,"xml",534,604))
						uri="http://www.w3.org/XML/1998/namespace";
					localName = CertificateEncoder.wP(qualifiedName, colon + 1);
				}

				if (uri.Length == 0)
					uri = this.ResolveAttributeNamespace(prefix);

				name=this.GetOrAddName(qualifiedName,prefix,localName,uri);
			}

			return name;

		}

		protected internal void ConsumeChar(char x){
			// Capture happens before charPosition advances, so a character's index in
			// captureBuffer equals charPosition minus one while that character is processed.
			if(!(captureBuffer==null))
			{
				captureBuffer.hR(x);
			}

			charPosition++;

			this.ProcessChar(x);
		}

		private void ProcessChar(char x){
			// A false result means the character was replayed through a nested ProcessChar call,
			// which already shifted previousChar. Shifting again here would record the character
			// twice.
			if(!(this.HandleChar(x)))
				return;

			secondPreviousChar=previousChar;
			previousChar=x;

			this.hU();
		}

		///<summary>
		///Runs the state machine for one character. Returns false when the character was handed on
		///to another state and has already been recorded there.
		///</summary>
		private bool HandleChar(char x){
			// Each case consumes one character and may change state. Cases that hand the character
			// on to another state call ProcessChar again and return false.
			switch(state){
				case 0:
					return this.HandleText(x);
				case 8:
					return this.HandleAfterTag(x);
				case 2:
					return this.HandleTagOpen(x);
				case 1:
					return this.HandleTagName(x);
				case 14:
					return this.HandleReference(x,true,0);
				case 15:
					return this.HandleReference(x,false,7);
				case 16:
					return this.HandleReference(x,false,11);
				case 17:
					return this.HandleReference(x,false,12);
				case 21: //processing instruction
					// Ends at "?>". The '?' was already passed to tagBuffer, hence the call with
					// one less than hO(). Afterwards, whitespace is collected in state 8.
					if(x=='>'&&previousChar=='?'){
						if(tagBuffer.hO()>0)
							tagBuffer.Mx(tagBuffer.hO()-1);
						this.FinishProcessingInstruction();
						state=8;
					}
					else{
						tagBuffer.hR(x);
					}
					break;
				case 19:
					// State 19 follows "<!-". A second '-' opens comment text in state 20; any
					// other character makes the markup a plain declaration in state 23.
					if(x=='-'){
						tagBuffer.Mx(0);
						state=20;
					}
					else{
						state=23;
						tagBuffer.hR(x);
					}
					break;
				case 20: //comment text
					if(x=='-'){
						state=30;
					}
					else{
						tagBuffer.hR(x);
					}
					break;
				case 30:
					// State 30 means one '-' was seen inside a comment. A second one ends the
					// text; otherwise the held '-' and this character both go back into the text,
					// so "a-b" stays intact.
					if(x=='-'){
						this.FinishComment();
						state=31;
					}
					else{
						tagBuffer.hR(previousChar);
						tagBuffer.hR(x);
						state=20;
					}
					break;
				case 31:
					// State 31 follows "--". Only '>' is accepted here, except that with
					// htmlComments a new "-" or blank characters are also allowed. Any other
					// character throws 204.
					if(htmlComments){
						if(x=='-'){
							state=19;
							break;
						}
						if(SetOfAttributeValues.IsBlankChar(x,355,343)){
							break;
						}
					}
					if(x!='>'){
						throw(new Command(204,"Invalid XML: extra characters in comment declaration."));
					}
					state=8;
					break;
				case 25:
					// State 25 collects the header after "<![" until '[' opens the content in
					// state 24. A '>' after ']' ends the section without any content.
					if(x=='['){
						state=24;
					}
					else if(x=='>'&&previousChar==']'){
						tagBuffer.Mx(tagBuffer.hO()-1);
						this.FinishCData();
						state=0;
					}
					else{
						tagBuffer.hR(x);
					}
					break;
				case 24: //CDATA content
					// For example, "<![CDATA[x]]>" passes "x]]" into textBuffer. When '>' arrives
					// after two ']', those two characters belong to the terminator, hence the call
					// with hO()-2. Text states resume in state 0, not 8.
					if(x=='>'&&previousChar==']'&&secondPreviousChar==']'){
						textBuffer.Mx(textBuffer.hO()-2);
						this.FinishCData();
						state=0;
					}
					else{
						textBuffer.hR(x);
					}
					break;
				case 22: //after <!
					// State 22 follows "<!": '[' starts a CDATA-style section, '-' a possible
					// comment, and '>' an empty declaration.
					if(x=='['){
						state=25;
					}
					else if(x=='-'){
						tagBuffer.hR(x);
						state=19;
					}
					else if(x=='>'){
						state=8;
					}
					else{
						state=23;
						tagBuffer.hR(x);
					}
					break;
				case 23: //declaration
					// State 23 collects a declaration such as a DOCTYPE until '>'. Brackets (state
					// 28) and quotes (states 26 and 27) are tracked, so a '>' inside them does not
					// end it.
					if(x=='>'){
						state=8;
						this.FinishDoctype();
						break;
					}
					if(x=='['){
						state=28;
					}
					else if(x=='"'){
						state=27;
					}
					else if(x=='\''){
						state=26;
					}
					tagBuffer.hR(x);
					break;
				case 28:
					if(x==']'){
						state=23;
					}
					tagBuffer.hR(x);
					break;
				case 26:
					if(x=='\''){
						state=23;
					}
					tagBuffer.hR(x);
					break;
				case 27:
					if(x=='"'){
						state=23;
					}
					tagBuffer.hR(x);
					break;
				case 3:
					// State 3 is inside a start tag between attributes. A '/' is skipped here, but
					// a '>' right after it makes the element self-closing; for example, "<br/>"
					// reaches this point with '/' and then '>'.
					if((IsWhitespace(x))||(x=='/')){
						break;
					}
					if(x=='>'){
						if(previousChar=='/')
						{
							this.CloseEmptyElement();
						}
						else
						{
							this.StartElement(notSelfClosing);
						}
						state=8;
						break;
					}

					tagBuffer.hR(x);
					state=4;
					break;
				case 4: //attribute name is accumulated
					// State 4 collects an attribute name. Whitespace defers the decision to state
					// 5, '=' moves to value parsing in state 6, and '/' or '>' finish an attribute
					// that has no value.
					if((IsWhitespace(x))||(x=='>')||(x=='=')||(x=='/')){
						this.EndAttributeName();
						if(IsWhitespace(x)){
							state=5;
							break;
						}
						if(x!='='){
							this.FinishAttribute();
						}
						if(x=='>'){
							if(previousChar=='/')
							{
								this.CloseEmptyElement();
							}
							else
							{
								this.StartElement(notSelfClosing);
							}
							state=8;
							break;
						}

						state=(x=='='?6:5);
						break;
					}

					tagBuffer.hR(x);
					break;
				case 5:
					if((IsWhitespace(x))){
						break;
					}
					// State 5 comes after an attribute name and whitespace. Any character other
					// than '=' first finishes the previous attribute without a value; for example,
					// "a b" gives two valueless attributes.
					switch(x){
						case '>':
							this.FinishAttribute();
							if(previousChar=='/')
							{
								this.CloseEmptyElement();
							}
							else
							{
								this.StartElement(notSelfClosing);
							}

							state=8;
							break;
						case '=':
							state=6;
							break;
						default:
							this.FinishAttribute();
							tagBuffer.hR(x);
							state=4;
							break;
					}
					break;
				case 6:
					if((IsWhitespace(x))){
						break;
					}
					// State 6 follows '='. A '>' here is an error in strict mode and otherwise
					// gives an empty value. Quotes select state 11 or 12, '&' starts an entity
					// that returns to the unquoted state, and anything else begins an unquoted
					// value.
					switch(x){
						case '>':

							if((strict))
							{
								throw(new Command(204,"Invalid XML markup."));
							}

							this.FinishAttribute();
							if(previousChar=='/')
							{
								this.CloseEmptyElement();
							}
							else
							{
								this.StartElement(notSelfClosing);
							}
							state=8;
							break;
						case '\'':
							state=11;
							break;
						case '"':
							state=12;
							break;
						case '&':
							entityBuffer.Mx(0);
							state=15;
							break;
						default:
							tagBuffer.hR(x);
							state=7;
							break;
					}
					break;
				case 7: //unquoted attribute value
					if((x=='&')){

						entityBuffer.Mx(0);
						state=15;
					}
					else if((IsWhitespace(x))||(x=='>')){

						// For example, in "a=b/>" the '/' was collected into the value. It belongs
						// to '/>', hence the call with hO()-1, which leaves the value b with a
						// self-closing element.
						if((x=='>')&&(previousChar=='/')){
							tagBuffer.Mx(tagBuffer.hO()-1);
						}

						this.FinishAttribute();
						if(x=='>'){
							if(previousChar=='/')
							{
								this.CloseEmptyElement();
							}
							else
							{
								this.StartElement(notSelfClosing);
							}
							state=8;
						}
						else{//space
							state=3;
						}
					}
					else{
						tagBuffer.hR(x);
					}
					break;
				case 11:
					// States 11 and 12 collect single- and double-quoted values. Entities return
					// to the same state, and the matching quote finishes the attribute and goes
					// back to state 3.
					switch(x){
						case '&':
							entityBuffer.Mx(0);
							state=16;
							break;
						case '\'':
							this.FinishAttribute();
							state=3;
							break;
						default:
							tagBuffer.hR(x);
							break;
					}
					break;
				case 12:
					switch(x){
						case '&':
							entityBuffer.Mx(0);
							state=17;
							break;
						case '"':
							this.FinishAttribute();
							state=3;
							break;
						default:
							tagBuffer.hR(x);
							break;
					}
					break;
				case 13: //end tag name
					// State 13 collects an end-tag name. When "</" is not followed by a name-start
					// character, the two characters become text and this character is replayed in
					// state 0.
					if((previousChar=='/')&&(!(IsNameStartChar(x)))){
						this.AppendText("</");
						state=0;
						this.ProcessChar(x);
					}
					else if((IsNameChar(x))){
						tagBuffer.hR(x);
					}
					else{
						state=29;
						this.ProcessChar(x);
					}
					break;
				case 29:
					// State 29 follows the end-tag name. A character other than whitespace and '>'
					// leads to state 18, which throws in strict mode and otherwise skips up to
					// '>'.
					if((IsWhitespace(x))){
						break;
					}

					if(!(IsValidTag(tagBuffer))){
						this.AppendText("</");
						this.AppendText(tagBuffer.hS());
						state=0;
						this.ProcessChar(x);
						return false;
					}

					this.EndElement(notSelfClosing);
					state=(x!='>'?18:8);
					break;
				case 18:

					if((strict))
					{
						throw(new Command(204,"Invalid XML markup."));
					}

					// This path returns to state 0, not 8, so whitespace after such a tag is
					// treated as ordinary text.
					if(x=='>')
						state=0;

					break;
			}

			return true;
		}

		/// <summary>
		/// State 8 follows the end of markup and collects whitespace. At the first other character,
		/// the whitespace is emitted as whitespace unless preserveWhitespace keeps it as the start
		/// of text that follows. Whitespace before another '&lt;' is always emitted as whitespace.
		/// </summary>
		private bool HandleAfterTag(char x){

			if((IsWhitespace(x))){
				this.AppendText(x);
				return true;
			}

			//the spaces in between tags may be preserved
			if((x=='<')||(!(preserveWhitespace))){
				this.FlushText(1);
			}

			state=0;

			return this.HandleText(x);
		}

		/// <summary>
		/// A '&lt;' flushes text in mode 2, so trailing whitespace before markup is split off.
		/// </summary>
		private bool HandleText(char x){

			switch(x){
				case '&':
					entityBuffer.Mx(0);
					state=14;
					break;
				case '<':
					this.FlushText(2);
					tagBuffer.Mx(0);
					state=2;
					break;
				case '\n':
					this.AppendText(x); 
					if(trimNewlines){

						this.FlushText(3);

					}

					break;
				default:
					this.AppendText(x);
					break;
			}

			return true;
		}

		/// <summary>
		/// charPosition already counts '&lt;' and this character. For example, for "&lt;a" at
		/// indexes 0 and 1, charPosition is 2 and tagStart becomes 0, the index of '&lt;'.
		/// </summary>
		private bool HandleTagOpen(char x){

			tagStart=charPosition-2;

			// A '<' not followed by a name-start character, '/', '?' or '!' stays as text, and
			// this character is replayed in state 0.
			if(!(IsNameStartChar(x)||(x=='/')||(x=='?')||(x=='!'))){
				this.AppendText('<');
				state=0;
				this.ProcessChar(x);
				return false;
			}

			state=1;

			return this.HandleTagName(x);
		}

		private bool HandleTagName(char x){

			if(IsNameChar(x)){
				tagBuffer.hR(x);
				return true;
			}
			
			if((x=='!')){

				tagBuffer.Mx(0);
				this.FlushText(0);
				state=22;
				return true;
			}

			if((x=='?')){

				tagBuffer.Mx(0);
				this.FlushText(0);
				state=21;
				return true;
			}

			// A '/' right after '<' is an end tag. Later '/' characters, as in "<br/", end the
			// name and are handled in state 3.
			if((x=='/')&&(previousChar=='<')){ //this is an end tag

				state=13;
				return true;
			}

			// Inside SCRIPT a start tag is put back as text, so "<it>" in a script is not treated
			// as an element. The '!', '?' and end-tag checks above still apply.
			if((inScript)){ /*<it -> <script..>*/
				this.AppendText('<');
				this.AppendText(tagBuffer.hS());
				state=0;
				this.ProcessChar(x);
				return false;
			}

			if((!(this.IsValidTag(tagBuffer)))){
				this.AppendText('<');
				this.AppendText(tagBuffer.hS());
				state=0;
				this.ProcessChar(x);
				return false;
			}

			this.BeginElement(); //make tag, register as element.

			if(x=='>')
			{
				if(previousChar=='/') {
					this.CloseEmptyElement();
				}
				else{
					this.StartElement(notSelfClosing);
				}
				state=8;
			}
			else{ //space
				state=3;
			}

			return true;
		}

		/// <summary>
		/// Name characters and '#' extend the entity. Any other character ends it, and the decoded
		/// result goes into text (state 14) or into the attribute value being built (states 15 to
		/// 17).
		/// </summary>
		private bool HandleReference(char x,bool intoText,int returnState){

			if(IsNameChar(x)||(x=='#')){
				entityBuffer.hR(x);
				return true;
			}

			this.DecodeEntity(x);

			if(intoText){
				this.AppendText(decodedBuffer.hS());
			}
			else{
				tagBuffer.hR(decodedBuffer.hS());
			}

			state=returnState;

			// Any terminator other than ';' belongs to the surrounding markup, so it is replayed
			// in the return state after the entity is emitted. Example: "&amp " decodes "amp",
			// then the space is processed again as text.
			if(x!=';'){
				this.ProcessChar(x);
				return false;
			}

			return true;
		}

	/// <summary>
	/// Each Emit method below forwards to the writer and does nothing without one. Text is first
	/// passed through CertificateEncoder.wk together with hj().
	/// </summary>
	public void EmitText(string text){
		bool hasWriter=!(writer==null);

		if(hasWriter)
		{
			writer.hf(CertificateEncoder.wk(text,this.hj()));
		}
	}

	public void EmitNamespace(string prefix, string uri){
		bool hasWriter=!(writer==null);

		if(hasWriter)
		{
			writer.wl(prefix,uri);	
		}
	}

	public void EmitNamespaceUndeclare(string uri){
		bool hasWriter=!(writer==null);

		if(hasWriter)
		{
			writer.hO(uri);	
		}
	}

	public void EmitWhitespace(string text){
		bool hasWriter=!(writer==null);

		if(hasWriter)
		{
			writer.hT(text);	
		}
	}

	/// <summary>
	/// The value travels in a one-element array, so whatever the writer leaves in values[0]
	/// replaces the buffer's content for the caller.
	/// </summary>
	public void EmitEntity(string name, CharBuffer value){
		bool hasWriter=!(writer==null);

		if(hasWriter)
		{
			string[] values=new string[1];
			values[0]=value.hS();
			writer.wd(name,values);
			value.Mx(0);
			value.hR(values[0]);	
		}
	}

	public void EmitStartElement(string uri, string localName, string qualifiedName, bool isEmpty){
		bool hasWriter=!(writer==null);

		if(hasWriter)
		{
			writer.l(uri,localName,qualifiedName,isEmpty);		
		}
	}

	public void EmitEndElement(string uri, string localName, string qualifiedName, bool isEmpty){
		bool hasWriter=!(writer==null);

		if(hasWriter)
		{
			writer.j(uri,localName,qualifiedName,isEmpty);
		}
	}

	public void EmitXmlDeclaration(string text){
		bool hasWriter=!(writer==null);

		if(hasWriter)
		{
			writer.he(text);
		}
	}

	public void EmitComment(string text){
		bool hasWriter=!(writer==null);

		if(hasWriter)
		{
			writer.hI(text);
		}
	}

	public void EmitCData(string name,string text){
		bool hasWriter=!(writer==null);

		if(hasWriter)
		{
			writer.wj(name,text);
		}
	}

	public void EmitDoctype(string text){
		bool hasWriter=(writer!=null);

		if(hasWriter)
		{
			writer.hS(text);
		}
	}

	/// <summary>
	/// Errors are reported only to the writer; without one they are not passed on anywhere.
	/// </summary>
	public override void ReportError(int code, string message){
		bool hasWriter=(writer!=null);

		if(hasWriter)
		{
			writer.wk(code,message);
		}
	}

}

}
