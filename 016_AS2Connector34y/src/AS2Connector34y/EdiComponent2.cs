/*
 * Turns a stream of EDI characters into structural callbacks, an optional node tree and report
 * events. ParseStream hands each character to an EdiParser, which calls back the segment-writer
 * methods here as envelope segments open and close. Each callback records the segment as current
 * and sets or clears a bit in state.W. When BuildsDom is true it also grows or climbs the tree
 * rooted at state.L, with state.G as the attach point, and then forwards an event to the optional
 * IReportWriter. Once a tree exists, path strings move the cursor acj, and most getters read from
 * that node first and fall back to the last segment seen. ApplyConfig exposes delimiters, parser
 * flags and tree queries as named settings, and busy allows only one parse at a time.
 */
using System;
using MelmeTro;
using System.Text;

namespace AS2Connector34y

{
	
	
	internal sealed class EdiComponent2:EdiSchemaSettings,IFormatWriter,ISegmentWriter
	{
		/// <summary>
		/// Set through SetAbsoluteTimeout or the ResolveXPathOnSet setting; when true, SelectXPath
		/// also passes the matched node's full path to state.D after the requested path.
		/// </summary>
		private bool resolveXPathOnSet;
		
		/// <summary>
		/// True only while ParseStream runs, so CheckNotBusy can reject an overlapping parse; the
		/// finally block clears it even when reading fails.
		/// </summary>
		private bool busy;
		
		private EdiParser parser;
		
		/// <summary>
		/// Null when the constructor's sink is not an IReportWriter; OnError and every Notify
		/// method then do nothing.
		/// </summary>
		private IReportWriter reportWriter;
		
		/// <summary>
		/// One static instance shared by all components and returned by IsActive when no segment is
		/// available, so anything added to it would be seen by every caller.
		/// </summary>
		private static SegmentArrayList emptyList = new SegmentArrayList();
		
		/// <summary>
		/// Per-parse state as used here: state.U is the tree mode, state.W the open-envelope bits,
		/// state.L the tree root, state.G the node new children attach to, state.m the last
		/// segment, and state.c the character count.
		/// </summary>
		private AlgorithmIdentifier2.SessionState state;
		
		/// <summary>
		/// The buffers and the parser must exist before Initialize, because ResetParseState uses
		/// state.D and calls parser.ResetState. SelectEncoding runs last because the override
		/// passes the syntax from ThrowPending to the parser.
		/// </summary>
		public EdiComponent2(object reportSink, object owner):base(owner)
		{
			state.s = new TextBuffer();
			state.D = new TextBuffer();
			this.segments = new TextBuffer();
			state.e = new EdiNodeFactory();
			if (reportSink is IReportWriter)
			{
				reportWriter = (IReportWriter) reportSink;
			}
			parser = new EdiParser(this);
			// Registering this instance routes parser errors into OnError and from there to the
			// report writer.
			parser.SetErrorHandler(this);
			this.Initialize();
			SelectEncoding(0);
		}
		
		private void  Initialize()
		{
			// Mode 0 and the "ASCII" value in state.s are the starting settings; ResetParseState
			// does not touch either, so both persist across parses.
			state.U = 0;
			state.s.L("ASCII");
			ResetParseState();
		}
		
		private void  ResetParseState()
		{
			// Drops everything tied to one input, including the counter, flags, cursor, tree and
			// last segment, so a new parse neither sees old nodes nor inherits permission to
			// change delimiters.
			state.c = 0L;
			resolveXPathOnSet = false;
			busy = false;
			state.W = 0;
			state.m = null;
			acj = null;
			state.L = null;
			state.G = null;
			parser.ResetState();
			state.D.A();
		}
		
		public override void  SelectEncoding(int encoding)
		{
			base.SelectEncoding(encoding);
			parser.SetSegmentDefinition(ThrowPending());
		}

		public string GetTypeName() {
			return state.s.b();
		}

		public void SetRecordFile(string encoding) {
			state.s.L(encoding);
		}

		public int GetState() {
			return state.U;
		}

		/// <summary>
		/// Any value outside 0..3 becomes 3, the only mode in which BuildsDom is false; SetState(7)
		/// and SetState(-1) both store 3.
		/// </summary>
		public void SetState(int value) {
			state.U = value;
			if (state.U < 0 || state.U > 3)
			{
				state.U = 3;
			}
		}
		
		private bool IsResolveXPathOnSet()
		{
			return resolveXPathOnSet;
		}

		public void SetAbsoluteTimeout(bool value) {
			resolveXPathOnSet = value;
		}
		
		public int GetChildCount()
		{
			if (acj != null)
			{
				return acj.GetRevision();
			}
			return 0;
		}
		
		/// <summary>
		/// Prefers the kind of the selected node. With no selection it classifies the last segment
		/// by name, but only when no tree is being built; in tree mode, or before any segment, it
		/// returns 0.
		/// </summary>
		public int IsOpen3()
		{
			if (acj != null)
			{
				return GetNodeKind(acj);
			}
			if (this.BuildsDom() || state.m == null)
			{
				return 0;
			}
			return this.GetSegmentKind(state.m);
		}
		
		public string GetBufferText()
		{
			return state.D.b();
		}
		
		public void ValidateXPath(string xpath)
		{
			if (!SelectXPath(xpath))
			{
				throw new ConnectorException2(1012, "Invalid XPath.");
			}
		}
		
		/// <summary>
		/// Uses the same fallback order as GetCurrentAttributes, ending with the shared emptyList
		/// rather than null.
		/// </summary>
		public SegmentArrayList IsActive()
		{
			if (GetCurrentAttributes() != null)
			{
				return GetCurrentAttributes().GetRecordStore();
			}
			if (this.BuildsDom() || state.m == null)
			{
				return emptyList;
			}
			return state.m.GetRecordStore();
		}
		
		public void ParseStream(EdiStream input)
		{
			// Checked before ResetParseState so a rejected call leaves the state of the running
			// parse untouched.
			this.CheckNotBusy();
			ResetParseState();
			busy = true;
			
			try
			{
				// The reader's encoding is derived from the name kept in state.s, which the
				// Encoding setting reads and writes.
				System.IO.StreamReader reader = new System.IO.StreamReader(input, MessageDecryptor.c<string>(state.s.b(), 'ė', 345));
				char[] buffer = new char[10000];
				
				int count;
				while ((count = ElementCursor.ReadChars<System.IO.TextReader>(reader, buffer, 0, buffer.Length, 177, 148)) > 0)
				{
					for (int i = 0; i < count; i++)
					{
						// Counted before the parser sees the character, so callbacks triggered by
						// it observe a count that already includes it.
						state.c = state.c + 1L;
						parser.ProcessCharacter(buffer[i]);
					}
					WaitRemaining();
				}
				parser.EndTransaction();
				if (this.BuildsDom())
				{
					// In tree mode the cursor is placed with the absolute path "/". If no
					// interchange header arrived, state.L is still null and SelectXPath throws
					// 1013 from here; if nothing matches, ValidateXPath throws 1012.
					this.ValidateXPath("/");
				}
			}
			catch (System.IO.IOException ex)
			{
				// Only I/O failures are wrapped, as code 303; other exceptions pass through
				// unchanged, and busy is cleared either way.
				throw new ConnectorException2(ex, 303, ConnectorException2.GetMessage(ex));
			}
			finally
			{
				busy = false;
			}
		}
		
		/// <summary>
		/// When query.M() is true, each known name returns its current value as text; otherwise it
		/// applies a value from the query and returns an empty string. ConvertToXML returns an
		/// empty string in read form. HasXPath in read form and PrintXElements in write form fall
		/// through to the base class, as do unknown names.
		/// </summary>
		protected internal override string ApplyConfig(ConfigQuery query)
		{
			if (query.e("Encoding"))
			{
				if (query.M())
				{
					return GetTypeName();
				}
				this.SetRecordFile(query.O());
			}
			else if (query.e("CrossFieldValidationEnabled"))
			{
				if (query.M())
				{
					return (string) RandomAccessFile.JoinStrings<object, object>("", (object) IsCrossFieldValidation(), '\u0318', 828);
				}
				SetCrossFieldValidation(query.D());
			}
			else if (query.e("ResolveXPathOnSet"))
			{
				if (query.M())
				{
					return (string) RandomAccessFile.JoinStrings<object, object>("", (object) IsResolveXPathOnSet(), '\u011A', 318);
				}
				SetAbsoluteTimeout(query.D());
			}
			else if (query.e("ElementDelimiter"))
			{
				if (query.M())
				{
					return (string) RandomAccessFile.JoinStrings<object, object>("", (object) GetElementDelimiter(), '\u00C7', 227);
				}
				// Delimiter writes throw 1100 unless bit 1 of state.W is set.
				SetElementDelimiter(ReadValue(query));
			}
			else if (query.e("SegmentDelimiter"))
			{
				if (query.M())
				{
					return (string) RandomAccessFile.JoinStrings<object, object>("", (object) GetSegmentDelimiter(), '\u0334', 784);
				}
				SetSegmentDelimiter(ReadValue(query));
			}
			else if (query.e("ComponentDelimiter"))
			{
				if (query.M())
				{
					return (string) RandomAccessFile.JoinStrings<object, object>("", (object) GetComponentDelimiter(), '2', 22);
				}
				SetComponentDelimiter(ReadValue(query));
			}
			else if (query.e("ReleaseChar"))
			{
				if (query.M())
				{
					return (string) RandomAccessFile.JoinStrings<object, object>("", (object) GetReleaseChar(), '\u0178', 348);
				}
				SetReleaseChar(ReadValue(query));
			}
			else
			{
				if (query.e("ConvertToXML"))
				{
					if (query.M())
					{
						return "";
					}
					return this.ConvertToXml(query.e());
				}
				if (query.e("HasXPath") && !query.M())
				{
					return (string) RandomAccessFile.JoinStrings<object, object>("", (object) this.HasXPath(query.O()), '\u01F1', 469);
				}
				// Prints every child of the root, so the root element itself is not
				// included.
				if (query.e("PrintXElements") && query.M())
				{
					TextBuffer output = new TextBuffer();
					// GetParent serves as the first-child link and GetNextSibling walks the rest,
					// the same traversal PrintNode uses.
					NodeBase child = state.L == null ? null : state.L.GetParent();
					while (child != null)
					{
						this.PrintNode(child, output, 0);
						child = child.GetNextSibling();
					}
					return output.b();
				}
				if (query.e("AllowShortISA"))
				{
					if (query.M())
					{
						return System.String.Concat((object) "", (object) IsAllowShortIsa());
					}
					SetAllowShortIsa(query.D());
				}
				else
				{
					return base.ApplyConfig(query);
				}
			}
			return "";
		}
		
		/// <summary>
		/// Every delimiter getter and setter copies the current syntax characters into a fresh
		/// SyntaxCharacters via WriteSegment. Setters change one field and write the whole set back
		/// through WriteLoop, so the other three characters keep their values.
		/// </summary>
		private char GetComponentDelimiter()
		{
			SyntaxCharacters syntax = new SyntaxCharacters();
			WriteSegment(syntax);
			return syntax.GetDecimalSeparator();
		}
		
		private void  SetComponentDelimiter(char value)
		{
			// AddSegment sets bit 1 and RemoveSegment clears it, so delimiters can change only
			// between those two callbacks.
			if ((state.W & 1) == 0)
			{
				throw new ConnectorException2(1100, "Cannot change delimiter before the 'StartInterchange' event is fired.");
			}
			SyntaxCharacters syntax = new SyntaxCharacters();
			WriteSegment(syntax);
			syntax.SetDecimalSeparator(value);
			WriteLoop(syntax);
		}
		
		private char GetElementDelimiter()
		{
			SyntaxCharacters syntax = new SyntaxCharacters();
			WriteSegment(syntax);
			return syntax.GetDataSeparator();
		}
		
		private void  SetElementDelimiter(char value)
		{
			if ((state.W & 1) == 0)
			{
				throw new ConnectorException2(1100, "Cannot change delimiter before the 'StartInterchange' event is fired.");
			}
			SyntaxCharacters syntax = new SyntaxCharacters();
			WriteSegment(syntax);
			syntax.SetDataSeparator(value);
			WriteLoop(syntax);
		}
		
		private char GetSegmentDelimiter()
		{
			SyntaxCharacters syntax = new SyntaxCharacters();
			WriteSegment(syntax);
			return syntax.GetReleaseCharacter();
		}
		
		private void  SetSegmentDelimiter(char value)
		{
			if ((state.W & 1) == 0)
			{
				throw new ConnectorException2(1100, "Cannot change delimiter before the 'StartInterchange' event is fired.");
			}
			SyntaxCharacters syntax = new SyntaxCharacters();
			WriteSegment(syntax);
			syntax.SetReleaseCharacter(value);
			WriteLoop(syntax);
		}
		
		private char GetReleaseChar()
		{
			SyntaxCharacters syntax = new SyntaxCharacters();
			WriteSegment(syntax);
			return syntax.GetSegmentTerminator();
		}
		
		private void  SetReleaseChar(char value)
		{
			if ((state.W & 1) == 0)
			{
				throw new ConnectorException2(1100, "Cannot change delimiter before the 'StartInterchange' event is fired.");
			}
			SyntaxCharacters syntax = new SyntaxCharacters();
			WriteSegment(syntax);
			syntax.SetSegmentTerminator(value);
			WriteLoop(syntax);
		}
		
		/// <summary>
		/// Returns the segment owning the selected node. With no selection and no tree it returns
		/// the last segment seen, and null otherwise.
		/// </summary>
		protected internal EdiSegment GetCurrentAttributes()
		{
			if (acj != null)
			{
				return acj.GetSequenceOwner();
			}
			if (this.BuildsDom() || state.m == null)
			{
				return null;
			}
			return state.m;
		}
		
		private bool IsCrossFieldValidation()
		{
			return parser.IsEscaping();
		}
		
		protected internal void  SetCrossFieldValidation(bool value)
		{
			parser.SetEscaping(value);
		}
		
		private bool IsAllowShortIsa()
		{
			return parser.IsElementOpen();
		}
		
		protected internal void  SetAllowShortIsa(bool value)
		{
			parser.SetElementOpen(value);
		}
		
		/// <summary>
		/// An empty path or "." counts as no path and returns false, which makes ValidateXPath
		/// throw 1012. A match moves the cursor, calls ClearAllElements on the segment it owns, and
		/// passes the path to state.D. A miss leaves the cursor where it was.
		/// </summary>
		private bool SelectXPath(string xpath)
		{
			if (EdiUtility.IsNullOrEmpty(xpath) || ConnectorBase.AreEqual<string, string>(xpath, ".", 922, 'Σ'))
			{
				return false;
			}
			if (state.L == null)
			{
				throw new ConnectorException2(1013, "DOM tree unavailable (set BuildDOM and reparse).");
			}
			NodeBase node = this.SelectNode(xpath);
			if (node != null)
			{
				acj = node;
				EdiSegment segment = acj.GetSequenceOwner();
				if (segment != null)
				{
					segment.ClearAllElements();
				}
				state.D.L(xpath);
				if (resolveXPathOnSet)
				{
					state.D.L(node.GetFullPath());
				}
			}
			return node != null;
		}
		
		/// <summary>
		/// Applies the same guards and the same 1013 error as SelectXPath, but leaves the cursor
		/// and state.D unchanged; relative paths still resolve from the current cursor.
		/// </summary>
		private bool HasXPath(string xpath)
		{
			if (xpath == null || HashDeriveBytes.GetStringLength<string>(xpath, 'z', 'i') == 0 || ConnectorBase.AreEqual<string, string>(xpath, ".", 864, '\u0359'))
			{
				return false;
			}
			if (state.L == null)
			{
				throw new ConnectorException2(1013, "DOM tree unavailable (set BuildDOM and reparse).");
			}
			return this.SelectNode(xpath) != null;
		}
		
		/// <summary>
		/// Insert position for group and transaction nodes: mode 2 gives 1, while modes 0, 1 and 3
		/// give 0.
		/// </summary>
		private int GetChildInsertPosition()
		{
			int position;
			switch (GetState())
			{
				
				case 0: 
				case 1: 
					
					position = 0;
					break;
				
				case 2: 
					
					position = 1;
					break;
				
				default: 
					
					position = 0;
					break;
				
			}
			return position;
		}
		
		/// <summary>
		/// Insert position for interchange nodes under the root: mode 0 gives 0, while modes 1 and
		/// 2 give 1. Modes 1 and 2 therefore differ only in where child nodes go.
		/// </summary>
		private int GetRootInsertPosition()
		{
			int position;
			switch (GetState())
			{
				
				case 0: 
					
					position = 0;
					break;
				
				case 1: 
				case 2: 
					
					position = 1;
					break;
				
				default: 
					
					position = 0;
					break;
				
			}
			return position;
		}
		
		private bool BuildsDom()
		{
			return GetState() != 3;
		}
		
		/// <summary>
		/// Follows GetNextNode links from state.G until it reaches a type-3 node, the type
		/// AddSegment creates. The two methods below do the same for types 5 and 4.
		/// </summary>
		private void  MoveUpToInterchange()
		{
			while (state.G != null)
			{
				if (state.G.GetNodeType() == 3)
				{
					break;
				}
				state.G = state.G.GetNextNode();
			}
		}
		
		private void  MoveUpToTransaction()
		{
			while (state.G != null)
			{
				if (state.G.GetNodeType() == 5)
				{
					break;
				}
				state.G = state.G.GetNextNode();
			}
		}
		
		private void  MoveUpToGroup()
		{
			while (state.G != null)
			{
				if (state.G.GetNodeType() == 4)
				{
					break;
				}
				state.G = state.G.GetNextNode();
			}
		}
		
		/// <summary>
		/// Parses element 0 of the segment as an int; this is the number passed to NotifyGroup and
		/// NotifyTransaction.
		/// </summary>
		private int GetFirstElementNumber(EdiSegment segment) {
			object element = segment.GetElementAt(0);
			return EdiUtility.ParseInt(((ElementCursor) element).GetCharsAsString());
		}
		
		/// <summary>
		/// An absolute path, detected by path.G("/"), is rebuilt on "root" and walked from the tree
		/// root with the absolute flag set. Otherwise the walk starts at the cursor.
		/// </summary>
		private NodeBase SelectNode(string xpath)
		{
			bool absolute = false;
			TextBuffer path = new TextBuffer();
			path.L(xpath);
			if (path.G("/"))
			{
				absolute = true;
				TextBuffer rooted = new TextBuffer();
				rooted.L("root");
				rooted.F(path.b());
				path.cc(rooted);
			}
			NodeBase node;
			// A relative path falls back to the root when nothing is selected yet.
			if (absolute || acj == null)
			{
				node = state.L;
			}
			else
			{
				node = acj;
			}
			StringTokenizer tokens = new StringTokenizer(path.b(), "/");
			// When the path yields no token, the start node itself is returned unchanged.
			if (tokens.TryAdvance() && node != null)
			{
				node = node.Select(tokens, absolute);
			}
			return node;
		}
		
		private void  CheckNotBusy()
		{
			if (busy)
			{
				throw new ConnectorException2(1100, "Component is busy.");
			}
		}
		
		/// <summary>
		/// Maps tree node types to reported kinds: 1→7, 3→1, 4→2, 5→3, 2→8, and anything else→0.
		/// </summary>
		private int GetNodeKind(NodeBase node)
		{
			int kind;
			if (node.GetNodeType() == 1)
			{
				kind = 7;
			}
			else if (node.GetNodeType() == 3)
			{
				kind = 1;
			}
			else if (node.GetNodeType() == 4)
			{
				kind = 2;
			}
			else if (node.GetNodeType() == 5)
			{
				kind = 3;
			}
			else if (node.GetNodeType() == 2)
			{
				kind = 8;
			}
			else
			{
				kind = 0;
			}
			return kind;
		}
		
		/// <summary>
		/// Classifies a segment by matching its name against the current syntax. The checks run in
		/// order and the first match wins; a missing syntax or no match gives 7.
		/// </summary>
		private int GetSegmentKind(EdiSegment segment)
		{
			string name = segment.GetContent();
			EdifactSyntaxBase syntax = ThrowPending();
			int kind;
			if (syntax == null)
			{
				kind = 7;
			}
			else if (syntax.MatchesTag(name))
			{
				kind = 4;
			}
			else if (syntax.MatchesSender(name))
			{
				kind = 11;
			}
			else if (syntax.MatchesSender(name))
			{
				kind = 5;
			}
			else if (syntax.MatchesVersion(name))
			{
				kind = 10;
			}
			else if (syntax.MatchesRecipient(name))
			{
				kind = 6;
			}
			else if (syntax.MatchesDateTime(name))
			{
				kind = 9;
			}
			else
			{
				kind = 7;
			}
			return kind;
		}
		
		/// <summary>
		/// Runs a separate EdiComponent over the given input and returns its text. Document type
		/// and loop state are set only when AttachCurrentThread returns 0 or 1; any other value
		/// leaves the converter's own settings.
		/// </summary>
		private string ConvertToXml(string edi)
		{
			EdiComponent converter = new EdiComponent(null, new System.Object());
			converter.L(IsCustomEventQueue());
			converter.SetInputPath(edi);
			if (AttachCurrentThread() == 0)
			{
				converter.SetDocumentType(1);
				converter.SetLoopState(0);
			}
			else if (AttachCurrentThread() == 1)
			{
				converter.SetDocumentType(0);
				converter.SetLoopState(0);
			}
			converter.Run();
			return converter.GetTextValue();
		}
		
		/// <summary>
		/// Indents two spaces per depth level, writes segment elements as name="value" pairs, and
		/// self-closes nodes without children. For example, a depth-2 leaf with one element X
		/// valued 5 prints as four spaces, &lt;N X="5"/&gt;, then CRLF.
		/// </summary>
		private void  PrintNode(NodeBase node, TextBuffer output, int depth)
		{
			TextBuffer indent = new TextBuffer();
			for (int i = 0; i < depth; i++)
			{
				indent.F("  ");
			}
			output.F(indent.b());
			output.F("<");
			output.F(node.GetLocalName());
			if (!EdiUtility.IsNullOrEmpty(node.GetNamespace()))
			{
				output.F(" tag=\"");
				output.F(node.GetNamespace());
				output.F("\"");
			}
			EdiSegment segment = node.GetSequenceOwner();
			if (segment != null)
			{
				for (int i = 0; i < segment.GetElementCount(); i++)
				{
					object element = segment.GetElementAt(i);
					output.F(" ");
					output.F(((ElementCursor) element).GetText());
					output.F("=\"");
					output.F(((ElementCursor) element).GetValue());
					output.F("\"");
				}
			}
			NodeBase child = node.GetParent();
			if (child == null)
			{
				output.F("/>\r\n");
			}
			else
			{
				output.F(">\r\n");
				while (child != null)
				{
					this.PrintNode(child, output, depth + 1);
					child = child.GetNextSibling();
				}
				output.F(indent.b());
				output.F("</");
				output.F(node.GetLocalName());
				output.F(">\r\n");
			}
		}
		
		public void  WriteFormatted(int code, string message, int level, string segmentName, string errorCode, string position, string component, int elementCount)
		{
			NotifySegment(code, message, level, segmentName, errorCode, position, component, elementCount);
		}
		
		/// <summary>
		/// Sets bit 1. In tree mode it creates a type-3 node, creates the type-6 root on first use,
		/// and inserts the node under the root. Any exception while rendering the element text is
		/// swallowed, so the header event still fires with whatever text was produced.
		/// </summary>
		public void  AddSegment(EdiSegment segment)
		{
			state.m = segment;
			state.W = state.W | 1;
			if (this.BuildsDom())
			{
				state.G = state.e.CreateNodeForSegment(3, segment);
				if (state.L == null)
				{
					state.L = state.e.CreateNode(6);
				}
				state.L.InsertAt(state.G, GetRootInsertPosition());
			}
			TextBuffer text = new TextBuffer();
			EdifactSyntaxBase syntax = ThrowPending();
			
			try
			{
				syntax.WriteDataElement(segment, text);
			}
			catch (System.Exception)
			{
			}
			NotifyHeader(segment.GetContent(), text.b(), parser.GetCurrentValue());
		}
		
		public void  RemoveSegment(EdiSegment segment)
		{
			state.m = segment;
			// Clears only bit 1, since & -2 keeps every other bit; in tree mode it climbs to the
			// nearest interchange node and steps one link past it.
			state.W = state.W & -2;
			if (this.BuildsDom())
			{
				MoveUpToInterchange();
				state.G = state.G.GetNextNode();
			}
			EdifactSyntaxBase syntax = ThrowPending();
			NotifyInterchange(segment.GetContent(), syntax.GetElementText(segment), parser.GetCurrentValue());
		}
		
		/// <summary>
		/// Sets bit 2 and, in tree mode, makes a new type-4 child of the current node the new
		/// attach point.
		/// </summary>
		public void  ReplaceSegment(EdiSegment segment)
		{
			state.m = segment;
			state.W = state.W | 2;
			if (this.BuildsDom())
			{
				NodeBase node = state.e.CreateNodeForSegment(4, segment);
				state.G.InsertAt(node, this.GetChildInsertPosition());
				state.G = node;
			}
			TextBuffer text = new TextBuffer();
			EdifactSyntaxBase syntax = ThrowPending();
			
			try
			{
				syntax.WriteOptionalElement(segment, text);
			}
			catch (ConnectorException2 ex)
			{
				// Code 1011 is reported through WriteFormatted with code 10 and an element count
				// one past the segment's. Any other code is rethrown, and the trailer event is
				// then skipped.
				if (ex.GetCode() == 1011)
				{
					this.WriteFormatted(10, ConnectorException2.GetMessage(ex), segment.GetLevel(), segment.GetContent(), "024", "8", "1", segment.GetElementCount() + 1);
				}
				else
				{
					throw;
				}
			}
			this.NotifyTrailer(segment.GetContent(), text.b(), parser.GetCurrentValue());
		}
		
		public void  MergeSegment(EdiSegment segment)
		{
			state.m = segment;
			// Clears bit 2 through & -3, then climbs past the nearest type-4 node.
			state.W = state.W & -3;
			if (this.BuildsDom())
			{
				MoveUpToGroup();
				state.G = state.G.GetNextNode();
			}
			EdifactSyntaxBase syntax = ThrowPending();
			this.NotifyGroup(segment.GetContent(), syntax.GetElementText(segment), this.GetFirstElementNumber(segment), parser.GetCurrentValue());
		}
		
		/// <summary>
		/// Sets bit 4 and, in tree mode, makes a new type-5 child the attach point; both text
		/// buffers are rendered before the event fires.
		/// </summary>
		public void  SplitSegment(EdiSegment segment)
		{
			state.m = segment;
			state.W = state.W | 4;
			if (this.BuildsDom())
			{
				NodeBase node = state.e.CreateNodeForSegment(5, segment);
				state.G.InsertAt(node, this.GetChildInsertPosition());
				state.G = node;
			}
			TextBuffer text = new TextBuffer();
			TextBuffer extra = new TextBuffer();
			EdifactSyntaxBase syntax = ThrowPending();
			syntax.WriteRawElement(segment, text);
			syntax.ReadElement(segment, extra);
			NotifyField(segment.GetContent(), text.b(), extra.b(), parser.GetCurrentValue());
		}
		
		public void  InsertSegment(EdiSegment segment)
		{
			state.m = segment;
			// Clears bit 4 through & -5, then climbs past the nearest type-5 node.
			state.W = state.W & -5;
			if (this.BuildsDom())
			{
				this.MoveUpToTransaction();
				state.G = state.G.GetNextNode();
			}
			EdifactSyntaxBase syntax = ThrowPending();
			this.NotifyTransaction(segment.GetContent(), syntax.GetElementText(segment), this.GetFirstElementNumber(segment), parser.GetCurrentValue());
		}
		
		/// <summary>
		/// Pairs with ClearSegments: this method attaches a type-2 node and descends into it, and
		/// ClearSegments moves state.G one link back out.
		/// </summary>
		public void  NameSegment(string name)
		{
			if (this.BuildsDom())
			{
				NodeBase node = state.e.CreateNodeNamed(2, name);
				state.G.AttachTo(node);
				state.G = node;
			}
			this.NotifyFieldValue(name);
		}
		
		public void  ClearSegments()
		{
			if (this.BuildsDom())
			{
				state.G = state.G.GetNextNode();
			}
			NotifyFlush();
		}
		
		/// <summary>
		/// The type-1 node is attached but state.G does not move, so data segments never receive
		/// children.
		/// </summary>
		public void  ApplySegment(EdiSegment segment)
		{
			state.m = segment;
			if (this.BuildsDom())
			{
				NodeBase node = state.e.CreateNodeForSegment(1, segment);
				state.G.AttachTo(node);
			}
			NotifySegmentText(segment.GetContent(), segment.GetIdentity(), segment.GetSegmentName(), parser.GetCurrentValue());
		}
		
		/// <summary>
		/// Accepted and ignored, as is ResetSegment below.
		/// </summary>
		public void  LabelSegment(string label)
		{
		}
		
		public void  ResetSegment(EdiSegment segment)
		{
		}
		
		/// <summary>
		/// If the name is unknown, it is reported along with the base type name and looked up once
		/// more. Whatever the second lookup returns is cast and given to the parser.
		/// </summary>
		public void  LinkSegment(EdifactSyntaxBase syntax, string name)
		{
			object spec = FindSegment(name);
			if (spec == null)
			{
				NotifyElement(name, base.GetTypeName());
				spec = FindSegment(name);
			}
			parser.SetOutputSink((EdiDocumentInfo) spec);
		}
		
		/// <summary>
		/// Like every Notify method below, it forwards to one report-writer call and does nothing
		/// when no writer was supplied.
		/// </summary>
		public override void  OnError(int code, string message)
		{
			if (reportWriter != null)
			{
				reportWriter.ReportIndexed(code, message);
			}
		}
		
		public void  NotifyElement(string name, string value)
		{
			if (reportWriter != null)
			{
				reportWriter.ReportPair(name, value);
			}
		}
		
		public void  NotifySegment(int code, string message, int level, string segmentName, string errorCode, string position, string component, int elementCount)
		{
			if (reportWriter != null)
			{
				reportWriter.ReportRecord(code, message, level, segmentName, errorCode, position, component, elementCount);
			}
		}
		
		public void  NotifyHeader(string tag, string text, string raw)
		{
			if (reportWriter != null)
			{
				reportWriter.ReportTriple(tag, text, raw);
			}
		}
		
		public void  NotifyTrailer(string tag, string text, string raw)
		{
			if (reportWriter != null)
			{
				reportWriter.ReportNote(tag, text, raw);
			}
		}
		
		public void  NotifyField(string tag, string text, string extra, string raw)
		{
			if (reportWriter != null)
			{
				reportWriter.ReportDetail(tag, text, extra, raw);
			}
		}
		
		public void  NotifyFieldValue(string name)
		{
			if (reportWriter != null)
			{
				reportWriter.ReportHeader(name);
			}
		}
		
		public void  NotifyFlush()
		{
			if (reportWriter != null)
			{
				reportWriter.ReportFlush();
			}
		}
		
		public void  NotifyTransaction(string tag, string text, int number, string raw)
		{
			if (reportWriter != null)
			{
				reportWriter.ReportIndexedTriple(tag, text, number, raw);
			}
		}
		
		public void  NotifyGroup(string tag, string text, int number, string raw)
		{
			if (reportWriter != null)
			{
				reportWriter.ReportIndexedNote(tag, text, number, raw);
			}
		}
		
		public void  NotifyInterchange(string tag, string text, string raw)
		{
			if (reportWriter != null)
			{
				reportWriter.ReportLine(tag, text, raw);
			}
		}
		
		public void  NotifySegmentText(string tag, string identity, string name, string raw)
		{
			if (reportWriter != null)
			{
				reportWriter.ReportLineDetail(tag, identity, name, raw);
			}
		}
	}
}
