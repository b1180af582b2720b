/*
 * Drives a character-level EDI parser and turns its callbacks into listener events and,
 * optionally, a navigable node tree. Input from a string, file or stream is fed one char at a time
 * into an EdiDocumentParser, which calls back the Notify*, ReadSegment and ReportError methods
 * here. Each callback stores its segment as the current owner and sets or clears a bit in
 * rootCount for open interchanges, groups and transactions. While the parse state is below 3 it
 * also attaches a PathNode under m_state.Source. After a tree-building parse the tree can be
 * navigated by XPath, and the accessors report on the selected node, or in streaming mode on the
 * last segment seen. Entry points refuse to run while the busy flag m_state.IsClosed is set, and
 * delimiter changes are accepted only while an interchange is open.
 */
using System;
using System.Data;
using System.Text;
using System.Collections;

using System.IO;

using MelmeTro;


namespace QuadeRix{
	/// <summary>
	/// Parses EDI documents and reports their structure to a listener.
	/// </summary>
    internal class EdiConnector : SchemaDefinition,IDetailSink,IPacketVisitor{
	
		// Runtime states
		protected internal const int RUNTIME_NONE = 0;
		/// <summary>
		/// Runtime modes handed to SetMode; the constructor starts in RUNTIME_NONE and
		/// EdiConnectorSession moves on to RUNTIME_HAVENAME.
		/// </summary>
		protected internal const int RUNTIME_HAVENAME = 1;
		protected internal const int RUNTIME_CONFIGURED = 2;
		protected internal const int RUNTIME_EXECUTING = 3;
		
		//
		// Runtime interchange/group/transaction event encoding
		//
		private const int RUNTIMEEVENT_NONE = 0x00000000;
		/// <summary>
		/// Bit flags OR-ed into rootCount while the matching level is open; an interchange holding
		/// an open group gives 0x1 | 0x2 = 0x3, and CheckTransactionsClosed tests each bit.
		/// </summary>
		private const int RUNTIMEEVENT_INTERCHANGE = 0x00000001;
		private const int RUNTIMEEVENT_GROUP = 0x00000002;
		private const int RUNTIMEEVENT_TRANSACTION = 0x00000004;

		//
		// Interchange processing state
		//
		private const int INTERCHANGESTATUS_NONE = 0;
		private const int INTERCHANGESTATUS_ISA = 1;
		private const int INTERCHANGESTATUS_GS = 2;
		private const int INTERCHANGESTATUS_IEA = 3;
		private const int INTERCHANGESTATUS_GE = 4;
		private const int INTERCHANGESTATUS_ST = 5;
		private const int INTERCHANGESTATUS_SE = 6;
		private const int INTERCHANGESTATUS_DATA = 7;
		private const int INTERCHANGESTATUS_XML_START = 8;
		private const int INTERCHANGESTATUS_XML_END = 9;
		private const int INTERCHANGESTATUS_BEGIN = 10;
		private const int INTERCHANGESTATUS_END = 11;

		/// <summary>
		/// Count of characters fed to the scanner since the last _reset_, returned by GetPosition;
		/// ParseString adds to it without resetting it first.
		/// </summary>
		private long m_lRecordIndex = 0;
		/// <summary>
		/// Character-level parser that calls back into this object; it is created in the
		/// constructor before _init_ because _reset_ calls its ResetState.
		/// </summary>
		private EdiDocumentParser m_cCompositeScanner = null;
		/// <summary>
		/// Node chosen by the last successful SelectXPath; when set, the accessor methods report on
		/// it instead of on the last segment seen.
		/// </summary>
		private PathNode m_domEDI = null;
		/// <summary>
		/// Creates tree nodes; the kind number passed in is what GetIndex is later tested for: 1
		/// for data segments, 2 for text, 3 at interchange start, 4 at group start, 5 at
		/// transaction start and 6 for the root.
		/// </summary>
		private NodeFactory2 m_domEDIFactory = new NodeFactory2();
		/// <summary>
		/// Per-instance state: Start holds the encoding name, Target the current XPath, Parent
		/// scratch text for GetFlag, Depth the parse state 0 to 3, IsOpen the ResolveXPathOnSet
		/// flag, IsClosed the busy flag, Owner the last segment, Source the node new nodes attach
		/// to, and Result the listener.
		/// </summary>
		private AssociationEnd.ParseState m_state;

		//
		// Constructor method
		//
		public EdiConnector(object aIniFile,object context) :
			base(context) {
			// The three text buffers must exist before _init_ writes the default encoding into
			// Start.
			m_state=new AssociationEnd.ParseState();
			m_state.Start = new TextBuffer2();
			m_state.Target = new TextBuffer2();
			m_state.Parent = new TextBuffer2();

			// The first argument becomes the listener only when it implements IParseListener; any
			// other object is ignored, and then every Raise method does nothing.
			if(aIniFile!=null && aIniFile is IParseListener){
				m_state.Result=(IParseListener)aIniFile;
			}

			// The scanner has to exist before _init_ runs, since _reset_ calls its ResetState.
			m_cCompositeScanner = new EdiDocumentParser(this);
			m_cCompositeScanner.SetErrorHandler(this);

			this._init_();

			// reset state
			SetMode(RUNTIME_NONE);
		}

		//
		// Reinitialize internals
		//
		private void _init_() {
			// Unlike _reset_, this also returns the parse state to 0 (tree building) and the
			// encoding to ASCII; Restart goes through here.
			m_state.Depth = 0;
			m_state.Start.SetText("ASCII");
			_reset_();
		}

		//
		// Reset parser state
		//
		private void _reset_() {
			// Clears everything tied to one document: position, ResolveXPathOnSet and busy flags,
			// open-level bits, current segment, selection, tree, insertion cursor, scanner state
			// and stored XPath.
			m_lRecordIndex = 0;
			m_state.IsOpen = false;
			m_state.IsClosed = false;
			this.rootCount = 0;
			m_state.Owner = null;
			m_domEDI = null;
			this.rootElement = null;
			m_state.Source = null;
			// Reset the composite loader
			m_cCompositeScanner.ResetState();
			m_state.Target.Clear();
		}


		//
		// Runs every time the runtime state has changed
		//
		public override void SetMode(int mode) {
			// After each mode change the scanner is handed the handler GetHandler returns for the
			// new mode, so both stay in step.
			base.SetMode(mode);
			m_cCompositeScanner.SetState(GetHandler());
		}

		//
		// Returns the encoding name
		//
		public new string GetKind(){
			// Encoding name that StringToString and ParseStream use to decode their input; it is
			// ASCII after _init_.
			return m_state.Start.GetText();
		}

		//
		// Sets the encoding name
		//
		public void SetEncodingName(string value){ 
            m_state.Start.SetText(value);
		}

		//
		// Gets the parse mode
		//
		public int GetParseState(){
			// Values 0, 1 and 2 build a tree and differ only in insert modes; 3 turns tree
			// building off (see IsBuildingDom).
			int mode = m_state.Depth;
			return mode;
		}

		//
		// Sets the parse mode
		//
		public void SetParseState(int value){
			// Values outside 0..3 are forced to 3, so -1 or 7 both end up as no tree building.
			m_state.Depth=value;
			// check range...
			if(m_state.Depth<0 || m_state.Depth>3)
                m_state.Depth = 3;
		}
		
		//
		// Return offset info
		//
		public long GetPosition(){
			// Counts characters, not bytes, since each char fed to the scanner adds one.
			long position = m_lRecordIndex;
			return position;
		}

		//
		// Checks if the XPath is resolved when it is set
		//
		private bool IsResolveXPathOnSet(){
			// Stored in IsOpen; SelectXPath checks it to decide whether Target keeps the given
			// XPath or the node's full path.
			bool result = m_state.IsOpen;
			return result;
		}

		//
		// Sets whether the XPath is resolved when it is set
		//
		public void SetResolveXPathFlag(bool value){
			// _reset_ clears this flag, and StringToString and ParseStream call _reset_, so it has
			// to be set again after they start.
			m_state.IsOpen=value;
		}

		//
		// Returns the text of the segment being parsed
		//
		public new string GetAttachments(){
			// Text the scanner holds for the segment in progress; CheckTransactionsClosed inspects
			// the same text.
			return m_cCompositeScanner.GetSegmentText();
		}

		//
		// Returns the header of the transaction that holds the current element
		//
		public new string GetFlag(){
			// Works only on a selected tree node: it walks back through GetPrevious to a kind-5
			// node, formats that node's segment header into the Parent buffer and returns it; with
			// no selection or no kind-5 node the result is empty.
			if(m_domEDI!=null){
				EdiParserBase handler=GetHandler();
				PathNode node=m_domEDI;
				while(node!=null){
					if(node.GetIndex() == 5){
						m_state.Parent.Clear();
						handler.ProcessHeader((Segment)node.GetElement(),m_state.Parent);
						return m_state.Parent.GetText();
					}
					node=(PathNode)node.GetPrevious();
				}
			}

			return "";
		}

		//
		// Returns the tag attribute of the current element
		//
		public new string GetPrintEnabled(){
			System.ICloneable tagValue;

			// The tree selection wins; in streaming mode (parse state 3) the last segment seen is
			// used; otherwise the value is empty. The other current-element accessors follow the
			// same order.
			if(m_domEDI!=null){
				tagValue=m_domEDI.GetName();
			}else if(!IsBuildingDom() && m_state.Owner!=null){
				tagValue=m_state.Owner.GetDisplayText();
			}else{
				tagValue="";
			}
			// The as cast yields null when GetName returns a value that is not a string.
			return tagValue as string;
		}


		//
		// Returns the position of the current element
		//
		public new int GetSigningCertificate2(){
			int nVal;

			if(m_domEDI!=null){
				NodeBase vtRole=m_domEDI.GetElement();
				// A selected node whose element is not a Segment reports position 0.
				if(vtRole is Segment){
					nVal=((Segment)vtRole).GetPosition();
				}else{
					nVal=0;
				}
			}else if(!IsBuildingDom() && m_state.Owner!=null){
				nVal=m_state.Owner.GetPosition();
			}else{
				nVal=0;
			}
			return nVal;	
		}

		//
		// Returns the current element value
		//
		public string GetCharsValue(){
			System.Collections.Generic.IEnumerable<char> name;
			
			// Same fallback order as GetPrintEnabled; a value that is not a string comes back as
			// null.
			if(m_domEDI!=null){
				name=m_domEDI.GetValue();
			}else if(!IsBuildingDom() && m_state.Owner!=null){
				name=m_state.Owner.GetTextBuffer();
			}else{
				name="";
			}
			return name as string;
		}

		//
		// Returns element depth
		//
		public new int GetCurrentValue(){
			int level;
			// Level is known only for a selected tree node; streaming mode always reports 0.
			if(m_domEDI!=null){
				level=m_domEDI.GetLevel();
			}else{
				level=0;
			}
			return level;
		}

		//
		// Returns the role of the current element
		//
		public new int GetHashAlgorithm(){
			int role;

			// Tree nodes are mapped by their kind in GetNodeRole, streamed segments by name tests
			// in GetSegmentRole; the two mappings give different numbers.
			if(m_domEDI!=null){
				role=GetNodeRole(m_domEDI);
			}else if(!IsBuildingDom() && m_state.Owner!=null){
				role=GetSegmentRole(m_state.Owner);
			}else{
				role=0;
			}
			return role;
		}

		//
		// Returns the current XPath
		//
		public string GetBufferText(){
			// Holds what SelectXPath stored: the XPath as passed, or the node's full path when
			// ResolveXPathOnSet is on.
			return m_state.Target.GetText();
		}

		//
		// Selects the element at the given XPath
		//
		public void ValidateXPath(string xpath){
			// SelectXPath returns false for null, empty or "." and for paths that match no node,
			// and throws 1013 when there is no tree; here a false result becomes error 1012.
			bool selected;
			selected = SelectXPath(xpath);
			if (!selected) {
				throw new ConnectionException(1012,"Invalid XPath.");
			}
		}

        //
        // Return the elements of the current segment
        //
        public ElementList GetNodeObject()
        {
            object elements;

            if (this.GetCurrentElement() != null)
            {
                elements = this.GetCurrentElement().GetLookupText();
            }
            else if (!this.IsBuildingDom() && m_state.Owner != null)
            {
                elements = m_state.Owner.GetLookupText();
            }
            else
            {
                // With no segment to report, the shared empty list sc_xelem is returned.
                elements = sc_xelem;
            }
            return elements as ElementList;
        }

		/// <summary>
		/// One static instance shared by all connectors, so a change made to the list returned by
		/// GetNodeObject is seen by every caller.
		/// </summary>
		private static ElementList sc_xelem = new ElementList();
		
		//
		// Performs a check for incomplete segments and unterminated transaction sets,
		// functional groups and interchanges.
		//
		public void CheckTransactionsClosed(){
			
			// Checks run in a fixed order: leftover segment text first (1014), then the open
			// transaction, group and interchange bits (all 1015); for example, rootCount 0x3
			// reports the open group.
			this.CheckBusy();
			TextBuffer2 pending = new TextBuffer2();
			pending.SetText(EnumParser.TrimText<string>(m_cCompositeScanner.GetSegmentText(),81,91));
			if (pending.GetLength() > 0) {
				throw new ConnectionException(1014,"Document contains incomplete segments.");
			}
			if ((rootCount & RUNTIMEEVENT_TRANSACTION) != 0) {
				throw new ConnectionException(1015,"Document contains an open transaction set.");
			}
			if ((rootCount & RUNTIMEEVENT_GROUP) != 0) {
				throw new ConnectionException(1015,"Document contains an open functional group.");
			}
			if ((rootCount & RUNTIMEEVENT_INTERCHANGE) != 0) {
				throw new ConnectionException(1015,"Document contains an open interchange.");
			}
		}

		//
		// Parse EDI data given as a string
		//
		public void ParseString(string inData){
			// Unlike the file and stream parsers, this neither resets state nor calls Finish, so
			// several calls can feed one document in pieces and CheckTransactionsClosed can then
			// report what is still open.
			this.CheckBusy();
			
			// Begin parsing
			m_state.IsClosed = true;// mark the component is busy
			// The busy flag is cleared in finally, so an exception from the scanner does not leave
			// the connector locked against further calls.
			try{
				for(int i=0;i<EncodeStream.GetStringLength<string>(inData,272,295);i++){
					m_cCompositeScanner.FeedChar(DotStuffedReader.CharAt<string>(inData,i,'\u0008',24));
					m_lRecordIndex++;
				}
			}finally{
				// mark the component is not busy
				m_state.IsClosed = false;
			}
		}

		//
		// Parse the EDI document from the input file
		//
		public new void StringToString(string fileName){
			Object fmFileRdr = null;
			MarshalByRefObject rdfmFileRd = null;

			this.CheckBusy();
			// The reset comes after CheckBusy, so state from a parse in progress is never cleared.
			this._reset_();
			
			// Begin parsing
			m_state.IsClosed = true;// mark the component is busy
			
			try {
				try {
					fmFileRdr=new FileReadStream(fileName);
					// Input is decoded with the encoding name held in m_state.Start.
					rdfmFileRd=NetworkHelper.CreateTextReaderEncoded((StreamWrapper)fmFileRdr,this.m_state.Start.GetText());
					char[] bufStrData=new char[10000];
					int	nBytesRead;
					// Reads blocks of up to 10000 chars; WaitRemaining runs after each block once
					// all of its chars have been fed.
					while((nBytesRead = SharePointSchemaWriter.ReadBlock<TextReader>((TextReader)rdfmFileRd,bufStrData,0,10000,757,755))>0){
						for (int i=0 ;i<nBytesRead; i++){
							m_lRecordIndex++;
							m_cCompositeScanner.FeedChar(bufStrData[i]);
						}
						this.WaitRemaining();
					}

					// push 'End-DataStream'
					m_cCompositeScanner.Finish();

					// In tree mode the root is selected at the end so the accessors start at the
					// top; if rootElement is still null, SelectXPath throws 1013 here.
					if(this.IsBuildingDom()){
						ValidateXPath("/");
					}
				}catch (IOException ioe) {
					 // IOExceptions are wrapped with a prefixed message; ConnectionExceptions
					 // raised by the scanner pass through unchanged.
					 throw new ConnectionException(ioe,
						SessionBase.CodeRecordError,
						PathAndCryptoSupport.JoinPaths<string,string>("Could not parse EDI file: ",
						ConnectionException.GetExceptionText(ioe),994,965));
				}
			} finally {
				// Clearing the busy flag in finally keeps the connector usable after a failed
				// parse.
				m_state.IsClosed = false;// mark the component is not busy
				if(rdfmFileRd!=null){
					// An IOException while releasing the reader is ignored, so it cannot replace
					// the parse result or the exception already in flight.
					try{MelmeTro.help.mft.pg_RSBset_rst.ConsumeReader<TextReader>((TextReader)rdfmFileRd,921,940);}catch(IOException){}
				}
			}
		}

		//
		// Resets component state
		//
		public void Restart(){
			// Does not check the busy flag, and besides _reset_ it sets the parse state back to 0
			// and the encoding back to ASCII.
			this._init_();
		}

		//
		// Parse EDI stream
		//
		public void ParseStream(StreamWrapper inStream){

			this.CheckBusy();
			this._reset_();

			// Begin parsing
			m_state.IsClosed = true;// mark the component is busy

			Object oInStr=null;

			try {
				try {
					// Same flow as StringToString: reset, decode with the stored encoding, feed in
					// blocks, Finish, select the root in tree mode; an IOException is wrapped
					// without a message prefix.
					oInStr = new System.IO.StreamReader(inStream,MelmeTro.FeedOps.Sql.GetTextEncoding<string>(this.m_state.Start.GetText(),'Ε',978));
					// Read from the input stream in chunks of 10K chars
					char[] bufStrData=new char[10000];
					int	nBytesRead;
					while((nBytesRead = SharePointSchemaWriter.ReadBlock<TextReader>((TextReader)oInStr,bufStrData,0,bufStrData.Length,770,772))>0){
						for (int i=0 ;i<nBytesRead; i++){
							m_lRecordIndex++;
							m_cCompositeScanner.FeedChar(bufStrData[i]);
						}
						this.WaitRemaining();
					}

					// push 'End-DataStream'
					m_cCompositeScanner.Finish();

					if(this.IsBuildingDom()){
						ValidateXPath("/");
					}
				} catch (IOException ioe) {
					throw new ConnectionException(ioe,
						SessionBase.CodeRecordError,
						ConnectionException.GetExceptionText(ioe));
				}
			} finally {
				m_state.IsClosed = false;// mark the component is not busy
			}
		}

		//
		// Get/Set config values
		//
		protected internal override string ApplyConfigProperty(OptionSet option){
			// A named option is read when option.IsGet() is true and written otherwise; writes
			// return an empty string except ConvertToXML and HasXPath, which return their result,
			// and unknown names go to the base class.
			object result = "";
			if(option.IsName("Encoding")){
				if(option.IsGet()){
					result = this.GetKind();
				}
				else {
					this.SetEncodingName(option.GetValue());
				}
			}else if(option.IsName("CrossFieldValidationEnabled")){
				if(option.IsGet()){
					result = MelmeTro.BeldeVio.Profile.ToStringOf<object,object>("",(object)this.IsCrossFieldValidationEnabled(),738,751);
				}else{
					this.SetCrossFieldValidation(option.GetBoolValue());
				}
			}else if(option.IsName("ResolveXPathOnSet")){
				if(option.IsGet()){
					result = MelmeTro.BeldeVio.Profile.ToStringOf<object,object>("",(object)this.IsResolveXPathOnSet(),369,380);
				}else{
					this.SetResolveXPathFlag(option.GetBoolValue());
				}
			}else if(option.IsName("ElementDelimiter")){
				if(option.IsGet()){
					result = MelmeTro.BeldeVio.Profile.ToStringOf<object,object>("",(object)this.GetElementDelimiter(),558,547);
				}else{
					// GetSeparator turns the option value into one char; the setter then throws
					// 1100 unless an interchange is open.
					this.SetElementDelimiter(this.GetSeparator(option));
				}
			}else if(option.IsName("SegmentDelimiter")){
				if(option.IsGet()){
					result = MelmeTro.BeldeVio.Profile.ToStringOf<object,object>("",(object)this.GetSegmentDelimiter(),548,553);
				}else{
					this.SetSegmentDelimiter(this.GetSeparator(option));
				}
			}else if(option.IsName("ComponentDelimiter")){
				if(option.IsGet()){
					result = MelmeTro.BeldeVio.Profile.ToStringOf<object,object>("",(object)this.GetComponentDelimiter(),846,835);
				}else{
					this.SetComponentDelimiter(this.GetSeparator(option));
				}
			}else if(option.IsName("ReleaseChar")){
				if(option.IsGet()){
					result = MelmeTro.BeldeVio.Profile.ToStringOf<object,object>("",(object)this.GetReleaseChar(),476,465);
				}else{
					this.SetReleaseChar(this.GetSeparator(option));
				}
			}else if(option.IsName("ConvertToXML")){
				if(option.IsGet()){
					result = "";
				}else{
					// Writing ConvertToXML runs the conversion on the raw value and returns the
					// XML; reading it returns an empty string.
					result = this.ConvertToXml(option.GetRawValue());
				}
			}else if(option.IsName("HasXPath") && !option.IsGet()){
				result=MelmeTro.BeldeVio.Profile.ToStringOf<object,object>("",(object)this.HasXPath(option.GetValue()),279,282);
			}else if(option.IsName("PrintXElements") && option.IsGet()){
				TextBuffer2 buff=new TextBuffer2();
				// The root node itself is not printed; each top-level child is printed at depth 0
				// with its whole subtree.
				PathNode child=this.rootElement==null ? null : (PathNode)this.rootElement.GetFirstChild();
				while(child!=null){
					this.PrintElements(child, buff,0);
					child=(PathNode)child.GetNextSibling();
				}
				result = buff.GetText();
			}else if(option.IsName("AllowShortISA")){
				if(option.IsGet()){
					// Concatenating a bool gives "True" or "False".
					result = string.Concat((object)"",(object)this.IsShortIsaAllowed());
				}else{
					this.SetAllowShortIsa(option.GetBoolValue());
				}
			}else{
				result=base.ApplyConfigProperty(option);
			}

			return result as string;
		}

		//
		// Returns the component delimiter
		//
		private char GetComponentDelimiter(){
			// Each delimiter getter hands a new EdiDelimiters to AddSegment and returns one of its
			// characters; which field each getter reads is as written in its body.
			EdiDelimiters delimiters = new EdiDelimiters();
			this.AddSegment(delimiters);
			char value = delimiters.GetElementSeparator();
			return value;
		}

		//
		// Sets the component delimiter; only allowed once an interchange has started
		//
		private void SetComponentDelimiter(char value){
			// Setters do read-modify-write: AddSegment fills the object, one field is changed and
			// InsertSegment takes it back, so the other fields keep what AddSegment put in.
			if ((this.rootCount & RUNTIMEEVENT_INTERCHANGE) == 0) {
				throw new ConnectionException(1100,"Cannot change delimiter before the 'StartInterchange' event is fired.");
			}
			EdiDelimiters delimiters = new EdiDelimiters();
			this.AddSegment(delimiters);
			delimiters.SetElementSeparator(value);
			this.InsertSegment(delimiters);
		}

		//
		// Returns the element delimiter
		//
		private char GetElementDelimiter(){
			EdiDelimiters delimiters = new EdiDelimiters();
			this.AddSegment(delimiters);
			char value = delimiters.GetComponentSeparator();
			return value;
		}

		//
		// Sets the element delimiter; only allowed once an interchange has started
		//
		private void SetElementDelimiter(char value){
			if ((this.rootCount & RUNTIMEEVENT_INTERCHANGE) == 0) {
				throw new ConnectionException(1100,"Cannot change delimiter before the 'StartInterchange' event is fired.");
			}
			EdiDelimiters delimiters = new EdiDelimiters();
			this.AddSegment(delimiters);
			delimiters.SetComponentSeparator(value);
			this.InsertSegment(delimiters);
		}

		//
		// Returns the segment delimiter
		//
		private char GetSegmentDelimiter(){
			EdiDelimiters delimiters = new EdiDelimiters();
			this.AddSegment(delimiters);
			char value = delimiters.GetLookupText();
			return value;
		}

		//
		// Sets the segment delimiter; only allowed once an interchange has started
		//
		private void SetSegmentDelimiter(char value){
			// Same rule as the other delimiter setters: error 1100 before the first interchange
			// starts or after it has ended.
			if ((this.rootCount & RUNTIMEEVENT_INTERCHANGE) == 0) {
				throw new ConnectionException(1100,"Cannot change delimiter before the 'StartInterchange' event is fired.");
			}
			EdiDelimiters delimiters = new EdiDelimiters();
			this.AddSegment(delimiters);
			delimiters.SetReleaseChar(value);
			this.InsertSegment(delimiters);
		}

		//
		// Returns the character used as escape char
		//
		private char GetEscapeChar(){
			EdiDelimiters delimiters = new EdiDelimiters();
			this.AddSegment(delimiters);
			char value = delimiters.GetSegmentTerminator();
			return value;
		}

		//
		// Sets the character to use as escape char; only allowed once an interchange has started
		//
		private void SetEscapeChar(char value){
			if ((this.rootCount & RUNTIMEEVENT_INTERCHANGE) == 0) {
				throw new ConnectionException(1100,"Cannot change delimiter before the 'StartInterchange' event is fired.");
			}
			EdiDelimiters delimiters = new EdiDelimiters();
			this.AddSegment(delimiters);
			delimiters.SetSegmentTerminator(value);
			this.InsertSegment(delimiters);
		}

		//
		// Returns the release character
		//
		private char GetReleaseChar(){
			EdiDelimiters delimiters = new EdiDelimiters();
			this.AddSegment(delimiters);
			char value = delimiters.GetRepetitionSeparator();
			return value;
		}

		//
		// Sets the release character; only allowed once an interchange has started
		//
		private void SetReleaseChar(char value){
			if ((this.rootCount & RUNTIMEEVENT_INTERCHANGE) == 0) {
				throw new ConnectionException(1100,"Cannot change delimiter before the 'StartInterchange' event is fired.");
			}
			EdiDelimiters delimiters = new EdiDelimiters();
			this.AddSegment(delimiters);
			delimiters.SetRepetitionSeparator(value);
			this.InsertSegment(delimiters);
		}

		//
		// Get the current segment
		//
		protected internal Segment GetCurrentElement(){
			object element;
			// Same fallback order as the other accessors; a selected node whose element is not a
			// Segment yields null.
			if(m_domEDI!=null){
				element=m_domEDI.GetElement();
			}else if(!IsBuildingDom() && m_state.Owner!=null){
				element=m_state.Owner;
			}else{
				element=null;
			}
			return element as Segment;
		}

		//
		// Checks whether cross field validation is enabled
		//
		private bool IsCrossFieldValidationEnabled(){
			// Cross-field validation is stored only as the scanner's strict flag.
			bool result=m_cCompositeScanner.IsStrict();
			return result;
		}

		protected internal void SetCrossFieldValidation(bool value){
			m_cCompositeScanner.SetStrict(value);
		}

		//
		// Checks whether a short ISA segment is accepted
		//
		private bool IsShortIsaAllowed(){
			// AllowShortISA is stored only as the scanner's newline flag.
			bool bAcceptShortIsa = this.m_cCompositeScanner.IsNewlineAllowed();
			return bAcceptShortIsa;
		}

		//
		// Allows processing of a short ISA segment
		//
		protected internal void SetAllowShortIsa(bool value){
			this.m_cCompositeScanner.SetNewlineAllowed(value);
		}

		private bool SelectXPath(string xpath){
			// Empty or "." returns false rather than throwing, and ValidateXPath reports that as
			// 1012.
			if (EdiHelpers.IsNullOrEmpty(xpath) || TextHelper2.Matches<string,string>(xpath,".",196,243)){
				return false;
			}

			// Checked before the lookup, so a missing tree gives 1013 rather than a plain
			// not-found result.
			if (this.rootElement == null) {
				throw new ConnectionException(1013,
					"DOM tree unavailable (set BuildDOM and reparse).");
			}
			PathNode node = FindNode(xpath);
			if (node != null) {
				// A failed lookup leaves the previous selection and the stored XPath untouched.
				m_domEDI = node;
				NodeBase element = m_domEDI.GetElement();
				if (element is Segment) {
					((Segment)element).ResetFields();
				}
				m_state.Target.SetText(xpath);
				if(m_state.IsOpen){
					// With ResolveXPathOnSet on, the stored text is replaced by
					// node.GetPathString() instead of the text passed in.
					m_state.Target.SetText(node.GetPathString());
				}
			}
			return node != null;
		}

		private bool HasXPath(string xpath){
			// Same checks as SelectXPath, but the current selection is left unchanged.
			if (xpath==null || EncodeStream.GetStringLength<string>(xpath,600,623)==0 || TextHelper2.Matches<string,string>(xpath,".",736,727)) {
				return false;
			}
			if (this.rootElement == null) {
				throw new ConnectionException(1013,
					"DOM tree unavailable (set BuildDOM and reparse).");
			}
			return FindNode(xpath)!=null;
		}

		//
		// Insert mode for transaction and group nodes
		//
		private int GetChildInsertMode(){
			int mode;
			// Parse state 2 gives insert mode 1 for group and transaction nodes; 0, 1 and anything
			// else give 0.
			switch(this.GetParseState()){
				case 0:
				case 1:
					mode = 0;
					break;
				case 2:
					mode = 1;
					break;
				default:
					mode = 0;
					break;
			}
			return mode;
		}

		//
		// Insert mode for interchange nodes
		//
		private int GetInterchangeInsertMode(){
			int mode;
			// Interchange nodes get insert mode 1 in states 1 and 2 and 0 otherwise, so state 1
			// differs from state 0 only for interchange nodes.
			switch (this.GetParseState()){
				case 0: 
					mode = 0;
					break;
				case 1: 
				case 2:
					mode = 1;
					break;
				default :
					mode = 0;
					break;
			}
			return mode;
		}

		private bool IsBuildingDom(){
			// Only parse state 3 turns tree building off; SetParseState keeps the value within
			// 0..3.
			bool result = this.GetParseState()!=3;
			return result;
		}

		private void MoveToInterchangeNode(){
			// Walks Source back through GetPrevious to the nearest kind-3 node, or to null if
			// there is none; the two methods below do the same for kinds 5 and 4.
			while(m_state.Source!=null && m_state.Source.GetIndex()!=3){
				m_state.Source=(PathNode)m_state.Source.GetPrevious();
			}
		}

		private void MoveToTransactionNode(){
			while(m_state.Source!=null && m_state.Source.GetIndex()!=5){
				m_state.Source=(PathNode)m_state.Source.GetPrevious();
			}
		}

		private void MoveToGroupNode(){
			while(m_state.Source!=null && m_state.Source.GetIndex()!=4){
				m_state.Source=(PathNode)m_state.Source.GetPrevious();
			}
		}

		private int GetControlCount(Segment segment){
			// Field 0 of the closing segment is parsed with EdiHelpers.ToInt and passed to the
			// listener by the group-end and transaction-end handlers.
			object field = segment.GetField(0);
			int count=EdiHelpers.ToInt(((RecordCursor)field).GetCurrentAsString());
			return count;
		}

		private PathNode FindNode(string xpath){
			bool absolute = false;

			TextBuffer2 path = new TextBuffer2();
			path.SetText(xpath);

			// An absolute path gets a root prefix so its first token matches the root node: "/a/b"
			// becomes "root/a/b" and the walk starts at rootElement.
			if (path.StartsWith("/")) {
				absolute = true;
				TextBuffer2 rooted = new TextBuffer2();
				rooted.SetText("root");
				rooted.Append(path.GetText());
				path.CopyFrom(rooted);
			}
			PathNode node;
			// A relative path starts at the current selection, or at the root when nothing is
			// selected.
			if (absolute || m_domEDI == null) {
				node = this.rootElement;
			} else {
				node = m_domEDI;
			}
			QueryTokenizer tokens = new QueryTokenizer(path.GetText(),"/");
			// When there are no tokens, the start node itself is returned.
			if (tokens.HasMoreTokens() && node != null) {
				node = (PathNode)node.SelectNode(tokens,absolute);
			}
			return node;
		}

		//
		// Throw errors if component is busy
		//
		private void CheckBusy(){
			// IsClosed is true only while a parse call is running; it is set and cleared around
			// the feed loops.
			if(m_state.IsClosed)
				throw new ConnectionException(1100,"Component is busy.");
		}

		private int GetNodeRole(PathNode node){
			int nRec;
			// Kind 1 maps to 7, 3 to 1, 4 to 2, 5 to 3 and 2 to 8; anything else, the root of kind
			// 6 included, maps to 0.
			if(node.GetIndex()==1){
				nRec=7;
			}else if(node.GetIndex()==3){
				nRec=1;
			}else if(node.GetIndex()==4){
				nRec=2;
			}else if(node.GetIndex()==5){
				nRec=3;
			}else if(node.GetIndex()==2){
				nRec=8;
			}else{
				nRec=0;
			}
			return nRec;
		}

		private int GetSegmentRole(Segment segment){
			string name=segment.GetTextBuffer();
			EdiParserBase handler=this.GetHandler();
			int nRec;
			// Without a handler every segment is role 7; otherwise the first name test that
			// matches wins in the order shown, giving 4, 11, 10, 6 or 9, and a name that matches
			// none gives 7.
			if(handler==null){
				nRec=7;
			}else if(handler.MatchFirstField(name)){
				nRec=4;
			}else if(handler.MatchSecondField(name)){
				nRec=INTERCHANGESTATUS_END;
			}else if(handler.MatchFifthField(name)){
				nRec=10;
			}else if(handler.MatchThirdField(name)){
				nRec=6;
			}else if(handler.MatchFourthField(name)){
				nRec=9;
			}else{
				nRec=7;
			}

			return nRec;
		}

		private string ConvertToXml(string data){
			// Base kind 0 selects output format 1 and kind 1 selects format 0, both with indent 0;
			// any other kind leaves the writer's defaults.
			XmlWriter2 writer = new XmlWriter2(null, new Object());
			writer.SetSchemas(base.GetAttachments());
			writer.SetInputData(data);
			if(base.GetKind()==0){
				writer.SetOutputFormat(1);
				writer.SetIndent(0);
			}else if(base.GetKind()==1){
				writer.SetOutputFormat(0);
				writer.SetIndent(0);
			}
			writer.Run();
			object output = writer.GetOutput();
			return output as string;
		}

		//
		// Writes a node and its children as indented XML
		//
		private void PrintElements(PathNode node, TextBuffer2 output, int depth){
			TextBuffer2 indent = new TextBuffer2();

			// Two spaces per depth level; a leaf prints as <name tag="v" f="x"/> on one line, and
			// a parent prints as an open tag, its children at depth+1, then a matching close tag.
			for (int i = 0; i < depth; i++) {
				indent.Append("  ");
			}
			output.Append(indent.GetText());
			output.Append("<");
			output.Append(node.GetName());
			// The tag attribute appears only when the node has a value.
			if (!EdiHelpers.IsNullOrEmpty(node.GetValue())) {
				output.Append(" tag=\"");
				output.Append(node.GetValue());
				output.Append("\"");
			}
			Segment segment = (Segment)node.GetElement();

			if (segment != null) {
				for (int i = 0; i < segment.GetFieldCount(); i++) {
					object field = segment.GetField(i);
					output.Append(" ");
					output.Append(((RecordCursor)field).GetBuffer());
					output.Append("=\"");
					output.Append(((RecordCursor)field).GetCurrentValue());
					output.Append("\"");
				}
			}
			PathNode child = (PathNode)node.GetFirstChild();
			if (child==null) {
				output.Append("/>\r\n");
			}else{
				output.Append(">\r\n");
				while(child!=null){
					this.PrintElements(child,output,depth+1);
					child=(PathNode)child.GetNextSibling();
				}
				output.Append(indent.GetText());
				output.Append("</");
				output.Append(node.GetName());
				output.Append(">\r\n");
			}
		}

		//
		// Forwards an error report
		//
		public void ReportError(int nCtx, string cSV, int nRole, string cTag, string cSegNm, string cSegPos, string cIdSW, int nDepth){
			// Passes every argument unchanged to the listener through RaiseFullElement.
			this.RaiseFullElement(nCtx, cSV, nRole, cTag, cSegNm, cSegPos, cIdSW, nDepth);
		}

		//
		// Called at the start of an interchange
		//
		public void NotifySegmentStart(Segment segment){
			// Every callback first stores its segment in Owner so the streaming-mode accessors can
			// report on it.
			m_state.Owner=segment;
			this.rootCount |= RUNTIMEEVENT_INTERCHANGE;
			if (IsBuildingDom()) {
				// Create a new interchange node
				m_state.Source = (PathNode)m_domEDIFactory.CreateWithParent(3,segment);
				if(this.rootElement==null){
					this.rootElement=(PathNode)m_domEDIFactory.Create(6);
				}
				this.rootElement.InsertChild(m_state.Source,this.GetInterchangeInsertMode());
			}

			TextBuffer2 header = new TextBuffer2();
			EdiParserBase handler = GetHandler();
			// Any exception from header formatting is swallowed, so the event still fires,
			// possibly with an empty header.
			try {
				handler.ProcessElement(segment,header);
			}catch(Exception) {
			}

			RaiseSegmentStart(segment.GetTextBuffer(),header.GetText(),m_cCompositeScanner.GetSegmentText());
		}

		//
		// Called at the end of an interchange
		//
		public void NotifyGroupStart(Segment segment){
			// This handler closes the interchange: it clears the interchange bit and moves Source
			// one node back from the nearest kind-3 node.
			m_state.Owner=segment;
			this.rootCount &= ~RUNTIMEEVENT_INTERCHANGE;
			if (IsBuildingDom()) {
				this.MoveToInterchangeNode();
				m_state.Source = (PathNode)m_state.Source.GetPrevious();
			}

			EdiParserBase handler = GetHandler();
			RaiseEndInterchange(segment.GetTextBuffer(),handler.GetNodeText(segment),m_cCompositeScanner.GetSegmentText());
		}

		//
		// Called at the start of a functional group
		//
		public void NotifyTransactionStart(Segment segment){
			m_state.Owner=segment;
			// The bit is cleared again in NotifyDetailStart.
			this.rootCount |= RUNTIMEEVENT_GROUP;
			if (IsBuildingDom()) {
				PathNode node = (PathNode)m_domEDIFactory.CreateWithParent(4,segment);
				// The new node is inserted under the current Source and then becomes the Source
				// itself.
				m_state.Source.InsertChild(node,this.GetChildInsertMode());
				m_state.Source = node;
			}

			TextBuffer2 header = new TextBuffer2();
			EdiParserBase handler = GetHandler();
			try {
				handler.ProcessComponent(segment,header);
			} catch (ConnectionException ex){
				// Error 1011 from header processing is reported through ReportError and parsing
				// continues; any other ConnectionException ends the parse.
				if(ex.ReadErrorCode()==1011){
					// Report the error and continue
					ReportError(10,ConnectionException.GetExceptionText(ex),segment.GetPosition(),segment.GetTextBuffer(),"024","8","1",segment.GetFieldCount()+1);
				}else{
					throw ex;
				}
			}

			RaiseElementEnd(segment.GetTextBuffer(),header.GetText(),m_cCompositeScanner.GetSegmentText());
		}

		//
		// Called at the end of a functional group
		//
		public void NotifyDetailStart(Segment segment){
			m_state.Owner=segment;
			// This handler closes the functional group: it clears the group bit, moves Source one
			// node back from the nearest kind-4 node and reports the count from field 0.
			this.rootCount &= ~RUNTIMEEVENT_GROUP;
			if (IsBuildingDom()) {
				this.MoveToGroupNode();
				m_state.Source = (PathNode)m_state.Source.GetPrevious();
			}

			EdiParserBase handler = GetHandler();
			RaiseEndSegment(segment.GetTextBuffer(),handler.GetNodeText(segment),GetControlCount(segment),m_cCompositeScanner.GetSegmentText());
		}

		//
		// Called at the start of a transaction set
		//
		public void NotifyElementStart(Segment segment){
			m_state.Owner=segment;
			// Set here and cleared in NotifyElementEnd; CheckTransactionsClosed reports 1015 if it
			// is still set.
			this.rootCount |= RUNTIMEEVENT_TRANSACTION;
			if (IsBuildingDom()) {
				PathNode node = (PathNode)m_domEDIFactory.CreateWithParent(5,segment);
				m_state.Source.InsertChild(node,this.GetChildInsertMode());
				m_state.Source = node;
			}

			TextBuffer2 component = new TextBuffer2();
			TextBuffer2 header = new TextBuffer2();
			EdiParserBase handler = GetHandler();
			// Unlike at interchange start, errors in formatting here are not caught and propagate
			// out of the parse call.
			handler.ProcessSubComponent(segment,component);
			handler.ProcessHeader(segment,header);
			RaiseCompositeStart(segment.GetTextBuffer(),component.GetText(),header.GetText(),m_cCompositeScanner.GetSegmentText());
		}

		//
		// Called at the end of a transaction set
		//
		public void NotifyElementEnd(Segment segment){
			m_state.Owner=segment;
			// Clears the transaction bit and moves Source one node back from the nearest kind-5
			// node.
			this.rootCount &= ~RUNTIMEEVENT_TRANSACTION;
			if (IsBuildingDom()) {
				this.MoveToTransactionNode();
				m_state.Source = (PathNode)m_state.Source.GetPrevious();
			}

			EdiParserBase handler = GetHandler();
			RaiseChars(segment.GetTextBuffer(),handler.GetNodeText(segment),GetControlCount(segment),m_cCompositeScanner.GetSegmentText());
		}

		//
		// Called for a text node
		//
		public void NotifyTransactionId(string text){
			if (IsBuildingDom()) {
				// A text node becomes the new Source, and NotifyEndOfDocument steps Source back
				// one node.
				PathNode node = (PathNode)m_domEDIFactory.CreateWithText(2, text);
				m_state.Source.AppendChild(node);
				m_state.Source = node;
			}
			this.RaiseText(text);
		}

		//
		// Called at the end of the document
		//
		public void NotifyEndOfDocument(){
			if(IsBuildingDom()){
				m_state.Source = (PathNode)m_state.Source.GetPrevious();
			}
			this.RaiseClose();
		}

		//
		// Called for each data segment
		//
		public void ReadSegment(Segment segment){
			m_state.Owner=segment;
			if (IsBuildingDom()) {
				// Data segments are appended as leaves and Source does not move, so the segments
				// that follow become siblings.
				PathNode node = (PathNode)m_domEDIFactory.CreateWithParent(1,segment);
				m_state.Source.AppendChild(node);
			}

			RaiseProcessingInstruction(segment.GetTextBuffer(), segment.GetDisplayText(), segment.GetSegmentName(), m_cCompositeScanner.GetSegmentText());
		}

		public void LookupSegment(string name){
		}

		public void ProcessPending(Segment segment){
		}

		//
		// Selects the schema for a document type, asking the listener to load it when missing
		//
		public void NotifySchemaValue(EdiParserBase parser, string name){
			// The schema is looked up by name first; if it is missing, the listener gets an event
			// with the name and base.GetCurrentValue() and the lookup is retried. A schema still
			// missing is passed to the scanner as null.
			EdiWriter2 schema = (EdiWriter2)FindLoop(name);
			if (schema == null) {
				RaiseEventToSink(name,base.GetCurrentValue());
				schema = (EdiWriter2)FindLoop(name);
			}
			m_cCompositeScanner.SetCurrentSchema(schema);
		}

		//
		// Forwards a result to the listener
		//
		public override void OnResult(int nCtx, string xmlMsg){
			// Without a listener, results are dropped; every Raise method below uses the same null
			// check.
			if (m_state.Result != null) {
				m_state.Result.OnResult(nCtx, xmlMsg);
			}
		}

		//
		// Event forwarders
		//
		public virtual void RaiseEventToSink(string cName, string cValue){
            if (m_state.Result != null)
            {
				m_state.Result.OnEvent(cName, cValue);
			}
		}
		public virtual void RaiseFullElement(int nCtx, string cSVs, int nRole, string cTag, string cSegNm,	string cSegPos,	string cIdSW, int nDepth){
            if (m_state.Result != null)
            {
				m_state.Result.OnFullElement(nCtx, cSVs, nRole, cTag, cSegNm, cSegPos, cIdSW, nDepth);
			}
		}
		public virtual void RaiseSegmentStart(string cTag, string cHeader, string cSVs){
            if (m_state.Result != null)
            {
				m_state.Result.OnSegmentStart(cTag, cHeader, cSVs);
			}
		}
		public virtual void RaiseElementEnd(string cTag, string cHeader, string cSVs){
            if (m_state.Result != null)
            {
				m_state.Result.OnElementEnd(cTag, cHeader, cSVs);
			}
		}
		public virtual void RaiseCompositeStart(string cTag, string cComponent, string cHeader, string cSVs){
            if (m_state.Result != null)
            {
				m_state.Result.OnCompositeStart(cTag, cComponent, cHeader, cSVs);
			}
		}
		public virtual void RaiseText(string cText){
            if (m_state.Result != null)
            {
				m_state.Result.OnText(cText);
			}
		}
		public virtual void RaiseClose(){
            if (m_state.Result != null)
            {
				m_state.Result.OnClose();
			}
		}
		public virtual void RaiseChars(string cTag, string cText, int nCount, string cSVs){
            if (m_state.Result != null)
            {
				m_state.Result.OnChars(cTag, cText, nCount, cSVs);
			}
		}
		public virtual void RaiseEndSegment(string cTag, string cText, int nCount, string cSVs){
            if (m_state.Result != null)
            {
				m_state.Result.OnEndSegment(cTag, cText, nCount, cSVs);
			}
		}
		public virtual void RaiseEndInterchange(string cTag, string cText, string cSVs){
            if (m_state.Result != null)
            {
				m_state.Result.OnEndInterchange(cTag, cText, cSVs);
			}
		}
		public virtual void RaiseProcessingInstruction(string cTag, string cDisplay, string cSegNm, string cSVs){
            if (m_state.Result != null)
            {
				m_state.Result.OnProcessingInstruction(cTag, cDisplay, cSegNm, cSVs);
			}
		}
	}
}
