/*
 * Incremental JSON parser fed one character at a time through AppendText or AppendChar:
 * ProcessChar is a state machine keyed on state.ByteCount that checks the markup, throws
 * ArchiveException 10232 on bad input and reports events to the IJsonEvents reader given to the
 * constructor. Pending token text gathers in PlaybackStream, and FlushPending turns it into
 * whitespace, value or key events, while RecordingStream keeps the raw input for later slicing.
 * containerStack holds one entry per open brace or bracket; with buildTree set a ResourceNode tree
 * grows under a root "json" node, otherwise nameStack and countStack track open names and array
 * element counts. After parsing, SelectNode and FindNode walk the tree by slash-separated paths
 * and the getters read the selected node. State persists across calls, so ResetState or Restart
 * has to run before a new document is fed.
 */
using System;
using System.Collections;
using System.Globalization;
using MelmeTro;

namespace EltaFen
{
	internal sealed class JsonDomReader : ExpectSession
	{
		public const int ErrorCodeBase = 10000;
		
		public const int XmlErrorCodeBase = 10231;
		
		public const int InvalidJsonMarkupError = 10232;
		
		public const int InvalidXPathError = 10233;
		
		public const int DomUnavailableError = 10234;
		
		/// <summary>
		/// Modes for FlushPending: the pending text is emitted as a value, as a whitespace run, or
		/// pushed as a key name.
		/// </summary>
		private const int FlushValue = 0;
		
		private const int FlushWhitespace = 1;
		
		private const int FlushKey = 2;
		
		/// <summary>
		/// State numbers held in state.ByteCount; ProcessChar switches on the literal values, and 2
		/// and 3 are also the container kinds pushed on containerStack.
		/// </summary>
		private const int StateStart = 0;
		
		private const int StateRoot = 1;
		
		private const int ContainerObject = 2;
		
		private const int ContainerArray = 3;
		
		private const int StateObject = 4;
		
		private const int StateValue = 5;
		
		private const int StateKey = 6;
		
		private const int StateString = 7;
		
		private const int StateNumber = 8;
		
		private const int StateLiteral = 9;
		
		private const int StateColon = 10;
		
		private const int StateNext = 11;
		
		private const int StateEnd = 13;
		
		/// <summary>
		/// Characters fed since the last reset; OpenContainer passes it to each new node and
		/// EndNode stores it in Marker.
		/// </summary>
		private int position;
		
		/// <summary>
		/// One entry per open brace (2) or bracket (3); each closing character must match the kind
		/// it pops.
		/// </summary>
		private IntStack containerStack;
		
		/// <summary>
		/// Parallel stacks kept only when buildTree is false: the open names, and for each a count
		/// that starts at -1 for "[" entries and 0 otherwise.
		/// </summary>
		private ItemRegistry<string> nameStack;
		
		private ItemRegistry<int> countStack;
		
		protected internal ResourceNode CurrentNode;
		
		protected internal ResourceNode SelectedNode;
		
		private bool buildTree;
		
		private string selectedPath;
		
		/// <summary>
		/// Last character ProcessChar handled; buffered whitespace returns early and does not
		/// update it, so in "{ }" the '}' still sees '{'.
		/// </summary>
		private char previousChar;
		
		/// <summary>
		/// Characters left in the current string escape: 1 after a backslash, reset to 4 when that
		/// character is 'u'.
		/// </summary>
		private int escapeCount;
		
		/// <summary>
		/// ByteCount is the parser state, HasLength turns on Unescape, IsLast is handed to
		/// ResolvePath, and Reader receives the events.
		/// </summary>
		private BerStream.BerFrame state;
		
		public JsonDomReader(object data, object rsdc_ctx) : base(rsdc_ctx)
		{
			this.state = new BerStream.BerFrame();
			this.position = 0;
			this.state.ByteCount = 0;
			
			this.containerStack = new IntStack();
			this.nameStack = new ItemRegistry<string>();
			this.countStack = new ItemRegistry<int>();
			this.CurrentNode = null;
			this.SelectedNode = null;
			this.RecordingStream = null;
			this.PlaybackStream = null;
			this.buildTree = false;
			this.IsReady = true;
			this.ServerName = "";
			this.selectedPath = "";
			this.previousChar = '\0';
			this.IsHandshakeDone = false;
			this.escapeCount = 0;
			
			this.state.HasLength = false;
			this.IsEncrypted = false;
			this.IsAuthenticated = false;
			
			this.state.IsLast = false;
			
			this.state.Reader = null;
			// Any other data object leaves Reader null, and the Emit methods then do nothing.
			if (data is IJsonEvents) {
				this.state.Reader = (IJsonEvents)data;
			}
			this.ResetState();
		}
		
		/// <summary>
		/// Returns to state 0 with empty stacks and new buffers, so recording is on again until
		/// EnableBuffer(false); selectedPath is kept here and only Restart clears it.
		/// </summary>
		private void ResetState()
		{
			this.previousChar = '\0';
			this.escapeCount = 0;
			this.position = 0;
			
			this.state.ByteCount = 0;
			this.IsHandshakeDone = false;
			this.containerStack.Clear();
			PropertyBag.ClearItems<ArrayList>(this.nameStack, 659, 688);
			this.countStack.Clear();
			this.RecordingStream = new CharBuffer2();
			this.PlaybackStream = new CharBuffer2();
			this.CurrentNode = null;
			this.SelectedNode = null;
			this.SetStoredString("utf-8");
		}
		
		public void Restart()
		{
			this.ResetState();
			this.selectedPath = "";
			this.SelectNode(null);
		}
		
		public void ClearAll()
		{
			this.Restart();
		}
		
		/// <summary>
		/// For "CacheContent", when setting.IsEnabled() is true the reply reports whether
		/// RecordingStream exists; otherwise recording is switched by setting.GetBoolean() and ""
		/// is returned. Other names go to the base class.
		/// </summary>
		protected internal override string ParseConfigProperty(SettingParser setting)
		{
			object result;
			if (setting.MatchesName("CacheContent")) {
				if (setting.IsEnabled()) {
					result = RandomAccessFile.ConcatStrings<object, object>("", (object)this.GetMasterThread(), 'Ä', 234);
				} else {
					this.EnableBuffer(setting.GetBoolean());
					result = "";
				}
			} else {
				result = base.ParseConfigProperty(setting);
			}
			return (string)result;
		}
		
		public bool GetSyncRoot()
		{
			bool value = this.buildTree;
			return value;
		}
		
		public void SetSkipRecording(bool value)
		{
			this.buildTree = value;
		}
		
		public void EnableBuffer(bool value)
		{
			// The 65536-char start size only reduces regrowth, since CharBuffer2 still doubles as
			// input grows; passing false drops the recorded text.
			this.RecordingStream = ((!value) ? (CharBuffer2)null : new CharBuffer2(65536));
		}
		
		public bool GetPrettyPrint()
		{
			bool value = this.state.HasLength;
			return value;
		}
		
		public void SetPrettyPrint(bool ss)
		{
			JsonDomReader this_ = this;
			this_.state.HasLength = ss;
		}
		
		public bool GetKeepWhitespace()
		{
			bool value = this.IsEncrypted;
			return value;
		}
		
		public void SetUseMasterThread(bool value)
		{
			this.IsEncrypted = value;
		}
		
		public bool GetWriteMode()
		{
			bool value = this.IsAuthenticated;
			return value;
		}
		
		public void SetWriteMode(bool value)
		{
			this.IsAuthenticated = value;
		}
		
		public bool GetAllowTrailingText()
		{
			bool value = this.state.IsLast;
			return value;
		}
		
		public void SetAllowTrailingText(bool ss)
		{
			JsonDomReader this_ = this;
			this_.state.IsLast = ss;
		}
		
		public bool GetMasterThread()
		{
			return this.RecordingStream != null;
		}
		
		public ItemRegistry<string> GetKeyStack()
		{
			return this.nameStack;
		}
		
		public ItemRegistry<int> ResetSession()
		{
			return this.countStack;
		}
		
		public ObjectList GetHostname()
		{
			object result;
			if (this.SelectedNode == null) {
				result = new ObjectList();
			} else {
				result = this.SelectedNode.CopyChildren();
			}
			return (ObjectList)result;
		}
		
		public string GetNodeString()
		{
			string result;
			if (this.SelectedNode == null) {
				result = "";
			} else {
				result = this.SelectedNode.GetName();
			}
			return result;
		}
		
		/// <summary>
		/// Name of the selected node's parent, or "" at the root or with no selection.
		/// </summary>
		public string GetError()
		{
			object result;
			if (this.SelectedNode != null && this.SelectedNode.GetParent() != null) {
				result = this.SelectedNode.GetParent().GetName();
			} else {
				result = "";
			}
			return (string)result;
		}
		
		public int GetNodeIndex()
		{
			int result;
			if (this.SelectedNode == null) {
				result = 0;
			} else {
				result = this.SelectedNode.GetChildTotal();
			}
			return result;
		}
		
		/// <summary>
		/// True only when a DOM exists and the path resolves; null, "" and "." count as no path and
		/// give false.
		/// </summary>
		public bool ParseConfigString(string path)
		{
			if (path != null) {
				if (!S3FileService.S3Location.StringEquals<string, string>(path, "", 368, 266)) {
					if (!S3FileService.S3Location.StringEquals<string, string>(path, ".", 725, 687)) {
						if (this.CurrentNode == null) {
							return false;
						}
						return this.FindNode(path) != null;
					}
				}
			}
			return false;
		}
		
		public string GetUseMasterThread()
		{
			return this.selectedPath;
		}
		
		/// <summary>
		/// Same path rules as SelectNode, but a path that does not resolve throws 10233 instead of
		/// returning false.
		/// </summary>
		public void ValidateXPath(string str)
		{
			if (str != null && !S3FileService.S3Location.StringEquals<string, string>(str, "", 223, 165) && !S3FileService.S3Location.StringEquals<string, string>(str, ".", 1004, 918)) {
				if (!this.SelectNode(str)) {
					throw new ArchiveException(InvalidXPathError, "Invalid XPath.");
				}
			}
		}
		
		/// <summary>
		/// With IsReady set, as the constructor leaves it, the stored path is the node's own
		/// GetPath() form rather than the text passed in. A path that does not resolve leaves the
		/// selection as it was.
		/// </summary>
		public bool SelectNode(string path)
		{
			if (path != null && !S3FileService.S3Location.StringEquals<string, string>(path, "", 452, 446) && !S3FileService.S3Location.StringEquals<string, string>(path, ".", 981, 943)) {
				// CurrentNode is first set by OpenContainer, so before any brace or bracket has
				// been parsed this throws 10234.
				if (this.CurrentNode == null) {
					throw new ArchiveException(DomUnavailableError, "DOM tree unavailable (set BuildDOM to true and reparse).");
				}
				MessageBase node = this.FindNode(path);
				if (node as ResourceNode != null) {
					this.SelectedNode = node as ResourceNode;
					if (this.IsReady) {
						this.selectedPath = ((ResourceNode)node).GetPath();
					} else {
						this.selectedPath = path;
					}
				}
				return node as ResourceNode != null;
			}
			return false;
		}
		
		/// <summary>
		/// Paths starting with "/", or any path while nothing is selected, start at CurrentNode,
		/// which is the root "json" node once every container has closed; others are relative to
		/// SelectedNode. If the tokenizer yields no tokens the start node itself is returned.
		/// </summary>
		public ResourceNode FindNode(string path)
		{
			StringTokenizer tokens = new StringTokenizer(path, "/");
			bool fromRoot = CertificateCodec2.StartsWithText<string, string>(path, "/", 566, 568) || this.SelectedNode == null;
			object node = this.SelectedNode;
			if (fromRoot) {
				node = this.CurrentNode;
			}
			if (tokens.HasMoreTokens() && node as ResourceNode != null) {
				node = ((ResourceNode)node).ResolvePath(tokens, fromRoot, this.state.IsLast);
			}
			return node as ResourceNode;
		}
		
		/// <summary>
		/// Raw source text of the selected node, taken from RecordingStream between Ordinal and
		/// Marker; "" with no selection or with recording off.
		/// </summary>
		public string IsMonoRuntime()
		{
			return (this.SelectedNode != null && this.RecordingStream != null) ? this.GetBufferSlice(this.SelectedNode.Ordinal, this.SelectedNode.Marker) : "";
		}
		
		/// <summary>
		/// The second argument goes to Substring as an end index, not a length.
		/// </summary>
		public string GetBufferSlice(int start, int len)
		{
			return this.RecordingStream.Substring(start, len) as string;
		}
		
		/// <summary>
		/// Text that FlushPending added to the node for its values.
		/// </summary>
		public string GetNodeValue()
		{
			return (this.SelectedNode != null) ? ((string)AesCounter.FormatValue<object>(this.SelectedNode.Text, 77, 8)) : "";
		}
		
		public void AppendText(string value)
		{
			int length = ConnectionBase.MeasureLength<string>(value, 742, '˲');
			for (int i = 0; i < length; i++) {
				this.AppendChar(CharAccessor.CharAt<string>(value, i, 'Ə', 452));
			}
		}
		
		/// <summary>
		/// Recording happens before parsing, so a character that makes ProcessChar throw is still
		/// in RecordingStream and counted in position.
		/// </summary>
		protected internal void AppendChar(char c)
		{
			if (this.RecordingStream != null) {
				this.RecordingStream.Append(c);
			}
			this.position++;
			this.ProcessChar(c);
		}
		
		private void ProcessChar(char c)
		{
			switch (this.state.ByteCount) {
			case 0:
				// A byte order mark before the document is skipped.
				if (c == '\uFEFF') {
					break;
				}
				// A leading '(' marks a wrapped document whose ')' state 13 later accepts; any
				// other character is re-run as the first root character.
				this.state.ByteCount = 1;
				if (c != '(') {
					this.ProcessChar(c);
					return;
				}
				this.IsHandshakeDone = true;
				break;
			case 1:
				// Whitespace is buffered and emitted as one whitespace event when the next
				// significant character arrives.
				if (this.IsWhitespace(c)) {
					this.AppendPending(c);
					return;
				}
				this.FlushPending(1);
				switch (c) {
				case '{':
					this.OpenContainer(true, 2);
					break;
				case '[':
					this.OpenContainer(true, 3);
					break;
				default:
					throw new ArchiveException(InvalidJsonMarkupError, "Invalid JSON markup.");
				}
				break;
			// Inside an object, waiting for a key or '}'.
			case 4:
				this.escapeCount = 0;
				if (this.IsWhitespace(c)) {
					this.AppendPending(c);
					return;
				}
				this.FlushPending(1);
				// '}' is replayed in state 11, which pops the container; afterwards the node or
				// names for the object are closed here as well.
				if (c == '}') {
					this.state.ByteCount = 11;
					this.ProcessChar(c);
					if (this.IsAuthenticated) {
						this.PopName("}");
						if (this.buildTree) {
							this.CloseNode();
						} else {
							string text = this.nameStack.ItemAt(this.nameStack.ItemCount() - 1);
							if (!S3FileService.S3Location.StringEquals<string, string>(text, "[", 565, 591)) {
								this.PopName(text);
							}
						}
					} else {
						this.CloseNode();
					}
				} else if (c == '"') {
					// Opening quote of a key; it is not kept in the pending text.
					this.state.ByteCount = 6;
				} else {
					throw new ArchiveException(InvalidJsonMarkupError, "Invalid JSON markup.");
				}
				break;
			// Waiting for a value: the first character picks string, number, nested container or
			// literal, and ']' here means an empty array or a comma before the bracket and is
			// replayed in state 11.
			case 5:
				this.escapeCount = 0;
				if (this.IsWhitespace(c)) {
					this.AppendPending(c);
					return;
				}
				this.FlushPending(1);
				if (c == '"') {
					// String values keep both quotes in the pending text; Unescape strips them
					// when enabled.
					this.AppendPending(c);
					this.state.ByteCount = 7;
				} else if (this.IsNumberChar(c)) {
					this.AppendPending(c);
					this.state.ByteCount = 8;
				} else if (c == '{') {
					this.OpenContainer(true, 2);
				} else if (c == '[') {
					this.OpenContainer(true, 3);
				} else if (c == ']') {
					this.state.ByteCount = 11;
					this.ProcessChar(c);
				} else {
					// Anything else starts what must be true, false or null, checked in state 9.
					this.AppendPending(c);
					this.state.ByteCount = 9;
				}
				break;
			case 10:
				if (this.IsWhitespace(c)) {
					this.AppendPending(c);
					return;
				}
				this.FlushPending(1);
				if (c == ':') {
					this.state.ByteCount = 5;
				} else {
					throw new ArchiveException(InvalidJsonMarkupError, "Invalid JSON markup.");
				}
				break;
			// After a value: ',' continues the same container, and '}' or ']' must match the kind
			// popped from containerStack.
			case 11:
				if (this.IsWhitespace(c)) {
					this.AppendPending(c);
					return;
				}
				this.FlushPending(1);
				switch (c) {
				case ',':
					// The false argument stops OpenContainer from pushing, so the container depth
					// stays the same.
					this.OpenContainer(false, this.containerStack.Peek());
					break;
				case '}':
					if (this.containerStack.Pop() != 2) {
						throw new ArchiveException(InvalidJsonMarkupError, "Invalid JSON markup.");
					}
					// Right after '{' nothing was opened inside, so in tree mode the empty node is
					// left without being attached to its parent.
					if (this.previousChar == '{') {
						if (this.buildTree) {
							this.CurrentNode = this.CurrentNode.GetParent();
						}
					} else if (this.IsAuthenticated) {
						this.PopName("}");
						if (this.buildTree) {
							this.CloseNode();
						} else {
							string text = this.nameStack.ItemAt(this.nameStack.ItemCount() - 1);
							if (S3FileService.S3Location.StringEquals<string, string>(text, "json", 696, 706)) {
								this.PopName(text);
							} else if (!S3FileService.S3Location.StringEquals<string, string>(text, "[", 203, 177)) {
								this.PopName(text);
							}
						}
					} else {
						this.CloseNode();
					}
					
					// Closing the outermost container moves to state 13, where only whitespace or
					// the wrapper's ')' may follow.
					if (this.containerStack.Count() == 0) {
						this.state.ByteCount = 13;
					}
					break;
				case ']':
					if (this.containerStack.Pop() != 3) {
						throw new ArchiveException(InvalidJsonMarkupError, "Invalid JSON markup.");
					}
					// Empty array: without IsAuthenticated, the element entry pushed when the
					// array opened never got a value, so it is popped here before the array itself
					// closes.
					if (this.previousChar == '[') {
						if (!this.IsAuthenticated) {
							this.PopName("");
						}
						if (this.buildTree) {
							this.CurrentNode = this.CurrentNode.GetParent();
						}
					}
					if (this.IsAuthenticated) {
						this.PopName("]");
						if (this.buildTree) {
							this.CloseNode();
						} else {
							// PushName and PopName change both stacks together, so countStack's
							// last index also addresses nameStack.
							int num2 = this.countStack.ItemCount() - 1;
							string text = this.nameStack.ItemAt(num2);
							if (!S3FileService.S3Location.StringEquals<string, string>(text, "[", 83, 41)) {
								if (this.previousChar == '"') {
									this.countStack.SetItem(this.countStack.GetItem(num2) + 1, num2);
								}
								this.PopName(text);
							}
						}
					} else {
						this.CloseNode();
					}
					
					if (this.containerStack.Count() == 0) {
						this.state.ByteCount = 13;
					}
					break;
				default:
					throw new ArchiveException(InvalidJsonMarkupError, "Invalid JSON markup.");
				}
				break;
			case 6:
				if (this.escapeCount == 0) {
					if (c == '\\') {
						this.AppendPending(c);
						this.escapeCount = 1;
					} else if (c == '"') {
						if (this.CurrentNode != null) {
							// The node gets the unescaped key, while FlushPending(2) pushes the
							// raw key text as the name.
							this.CurrentNode.SetName(this.Unescape(AesCounter.FormatValue<object>(this.PlaybackStream, 962, 903)));
						}
						this.FlushPending(2);
						this.state.ByteCount = 10;
					} else {
						this.AppendPending(c);
					}
				} else {
					this.AppendPending(c);
					this.escapeCount--;
					if (c == 'u') {
						this.escapeCount = 4;
					}
				}
				break;
			case 7:
				// Inside a string value, every character, quotes included, goes to the pending
				// text.
				this.AppendPending(c);
				if (this.escapeCount == 0) {
					if (c == '\\') {
						this.escapeCount = 1;
					} else if (c == '"') {
						this.FlushPending(0);
						// In IsAuthenticated mode without a tree, a value directly inside an array
						// advances that array's count instead of closing a node, so the first
						// value turns -1 into 0.
						if (this.IsAuthenticated && !this.buildTree && S3FileService.S3Location.StringEquals<string, string>(this.nameStack.ItemAt(this.nameStack.ItemCount() - 1), "[", 1021, 903)) {
							int num2 = this.countStack.ItemCount() - 1;
							this.countStack.SetItem(this.countStack.GetItem(num2) + 1, num2);
							this.PopName("");
						} else {
							this.CloseNode();
						}
						this.state.ByteCount = 11;
					}
				} else {
					this.escapeCount--;
					if (c == 'u') {
						this.escapeCount = 4;
					}
				}
				break;
			case 8:
				// A number ends at whitespace or a terminator, which is then replayed in state 11;
				// until then each character is checked against IsNumberChar.
				if (this.IsWhitespace(c) || this.IsTerminator(c)) {
					this.FlushPending(0);
					if (this.IsAuthenticated && !this.buildTree && S3FileService.S3Location.StringEquals<string, string>(this.nameStack.ItemAt(this.nameStack.ItemCount() - 1), "[", 347, 289)) {
						int num2 = this.countStack.ItemCount() - 1;
						this.countStack.SetItem(this.countStack.GetItem(num2) + 1, num2);
						this.PopName("");
					} else {
						this.CloseNode();
					}
					this.state.ByteCount = 11;
					this.ProcessChar(c);
				} else {
					if (!this.IsNumberChar(c)) {
						throw new ArchiveException(InvalidJsonMarkupError, "Invalid JSON markup.");
					}
					this.AppendPending(c);
				}
				break;
			case 9:
				// The literal is checked only when it ends, compared through
				// ByteConverter.EqualsIgnoreCase with true, false and null.
				if (this.IsWhitespace(c) || this.IsTerminator(c)) {
					string literal = AesCounter.FormatValue<object>(this.PlaybackStream, 681, 748);
					if (!ByteConverter.EqualsIgnoreCase(literal, "true") && !ByteConverter.EqualsIgnoreCase(literal, "false") && !ByteConverter.EqualsIgnoreCase(literal, "null")) {
						throw new ArchiveException(InvalidJsonMarkupError, "Invalid JSON markup.");
					}
					this.FlushPending(0);
					if (this.IsAuthenticated && !this.buildTree && S3FileService.S3Location.StringEquals<string, string>(this.nameStack.ItemAt(this.nameStack.ItemCount() - 1), "[", 370, 264)) {
						int num2 = this.countStack.ItemCount() - 1;
						this.countStack.SetItem(this.countStack.GetItem(num2) + 1, num2);
						this.PopName("");
					} else {
						this.CloseNode();
					}
					this.state.ByteCount = 11;
					this.ProcessChar(c);
				} else {
					// Five characters fit "false", the longest literal; a sixth non-terminator
					// throws before the end check.
					if (this.PlaybackStream.Length >= 5) {
						throw new ArchiveException(InvalidJsonMarkupError, "Invalid JSON markup.");
					}
					this.AppendPending(c);
				}
				break;
			case 13:
				// After the root closes, one ')' is accepted if the input began with '(', and
				// other non-whitespace throws unless IsEncrypted is set.
				if (this.IsHandshakeDone && c == ')') {
					this.IsHandshakeDone = false;
				} else if (!this.IsEncrypted && !this.IsWhitespace(c)) {
					throw new ArchiveException(InvalidJsonMarkupError, "Invalid JSON markup.");
				}
				break;
			}
			this.previousChar = c;
		}
		
		private string Unescape(string str)
		{
			// Runs only when state.HasLength is set and the text is non-empty; otherwise the input
			// comes back unchanged.
			if (str != null && ConnectionBase.MeasureLength<string>(str, 246, 'â') != 0 && this.state.HasLength) {
				CharBuffer2 g = new CharBuffer2();
				for (int i = 0; i < str.Length; i++) {
					char c = CharAccessor.CharAt<string>(str, i, 'Ū', 289);
					// A backslash as the last character skips this branch and is appended as plain
					// text below.
					if (c == '\\' && i < ConnectionBase.MeasureLength<string>(str, 339, 'Ň') - 1) {
						i++;
						c = CharAccessor.CharAt<string>(str, i, 'ą', 334);
						switch (c) {
						case '"':
						case '/':
						case '\\':
							g.Append(c);
							continue;
						case 'b':
							g.Append('\b');
							continue;
						case 'f':
							g.Append('\f');
							continue;
						case 'n':
							g.Append('\n');
							continue;
						case 'r':
							g.Append('\r');
							continue;
						case 't':
							g.Append('\t');
							continue;
						case 'u':
							if (i < ConnectionBase.MeasureLength<string>(str, 50, '&') - 4) {
								byte[] bytes = new byte[2];
								bytes[0] = (byte)(RdnSequenceAdapter.ParseNumber<string>(CertificateCodec.TextRange(str, i + 1, i + 3), NumberStyles.HexNumber, 42, 39) & 255);
								bytes[1] = (byte)(RdnSequenceAdapter.ParseNumber<string>(CertificateCodec.TextRange(str, i + 3, i + 5), NumberStyles.HexNumber, 449, 460) & 255);
								g.Append((char)((bytes[0] & 255) << 8 | (bytes[1] & 255)));
								i += 4;
								continue;
							}
							break;
						}
						g.Append('\\');
						g.Append(c);
						continue;
					}
					// A quote at the first or last position is the delimiter state 7 kept, and is
					// dropped.
					if (c == '"' && (i == 0 || i == ConnectionBase.MeasureLength<string>(str, 623, 'ɻ') - 1)) {
						continue;
					}
					g.Append(c);
				}
				return g.ToString();
			}
			return str;
		}
		
		/// <summary>
		/// The first argument is true for a real '{' or '[' and pushes its kind, false when a ','
		/// continues the enclosing container. The first call also creates the root "json" node and
		/// pushes its name.
		/// </summary>
		private void OpenContainer(bool isArray, int ttype)
		{
			if (isArray) {
				this.containerStack.Push(ttype);
			}
			if (this.CurrentNode == null) {
				this.CurrentNode = new ResourceNode(this.CurrentNode, "json", this.position);
				this.PushName("json");
			}
			if (ttype == 2) {
				if (this.buildTree) {
					this.CurrentNode = new ResourceNode(this.CurrentNode, this.position);
				}
				// In IsAuthenticated mode an object opened directly inside an array advances that
				// array's count before "{" is pushed.
				if (this.IsAuthenticated && isArray) {
					int num = this.nameStack.ItemCount() - 1;
					if (S3FileService.S3Location.StringEquals<string, string>(this.nameStack.GetItem(num), "[", 1004, 918)) {
						int value = this.countStack.GetItem(num) + 1;
						this.countStack.SetItem(value, num);
					}
					this.PushName("{");
				}
				this.state.ByteCount = 4;
			} else {
				// In tree mode each array element gets its own unnamed node.
				if (this.buildTree) {
					this.CurrentNode = new ResourceNode(this.CurrentNode, "", this.position);
				}
				if (this.IsAuthenticated) {
					if (isArray) {
						int num = this.nameStack.ItemCount() - 1;
						if (S3FileService.S3Location.StringEquals<string, string>(this.nameStack.GetItem(num), "[", 61, 71)) {
							int value = this.countStack.GetItem(num) + 1;
							this.countStack.SetItem(value, num);
						}
						this.PushName("[");
					}
				} else {
					// Without IsAuthenticated, every array element, also each one after ',', gets
					// an empty name entry that is popped when the element closes.
					this.PushName("");
				}
				this.state.ByteCount = 5;
			}
		}
		
		private void CloseNode()
		{
			this.EndNode((this.CurrentNode != null) ? this.CurrentNode.GetName() : "");
		}
		
		/// <summary>
		/// In tree mode the node's end position goes into Marker, then the node is attached to its
		/// parent and the parent becomes current; the root has no parent and stays current.
		/// </summary>
		private void EndNode(string value)
		{
			this.PopName(value);
			if (this.buildTree) {
				this.CurrentNode.Marker = this.position;
				if (this.CurrentNode.GetParent() != null) {
					this.CurrentNode.GetParent().Append(this.CurrentNode);
					this.CurrentNode = this.CurrentNode.GetParent();
				}
			}
		}
		
		private void AppendPending(char c)
		{
			this.PlaybackStream.Append(c);
		}
		
		/// <summary>
		/// Mode 0 emits a value and adds it to the current node, mode 1 emits a whitespace run, and
		/// mode 2 pushes a key name even when empty; the pending text is cleared in every case.
		/// </summary>
		private void FlushPending(int ad)
		{
			switch (ad) {
			case 0:
				if (this.PlaybackStream.Length > 0) {
					string text = this.Unescape(AesCounter.FormatValue<object>(this.PlaybackStream, 708, 641));
					this.EmitKey(text);
					if (this.CurrentNode != null) {
						this.CurrentNode.Text.Append(text);
					}
				}
				break;
			case 1:
				if (this.PlaybackStream.Length > 0) {
					this.EmitLiteral(AesCounter.FormatValue<object>(this.PlaybackStream, 198, 131));
				}
				break;
			case 2:
				this.PushName(AesCounter.FormatValue<object>(this.PlaybackStream, 643, 710));
				break;
			}
			this.PlaybackStream.Clear();
		}
		
		private bool IsWhitespace(char character)
		{
			// Characters listed in ServerName count as extra whitespace; the constructor leaves it
			// empty.
			return character == ' ' || character == '\t' || character == '\n' || character == '\r' || character == '\f' || ItemFilter.IndexOfChar<string>(this.ServerName, character, 578, 584) != -1;
		}
		
		private bool IsNumberChar(char character)
		{
			return character >= '0' && character <= '9' || character == '-' || character == '+' || character == '.' || character == 'e' || character == 'E';
		}
		
		private bool IsTerminator(char character)
		{
			char c = character;
			return c == ',' || c == '}' || c == ']';
		}
		
		private void PushName(string str)
		{
			// Without a tree, the name and its count (-1 for "[", 0 otherwise) are pushed
			// together; the start event is sent in both modes.
			if (!this.buildTree) {
				ArchiveStreamService.StorageUri.AddEntry<ArrayList, object>(this.nameStack, str, 375, 369);
				ArchiveStreamService.StorageUri.AddEntry<ArrayList, object>(this.countStack, (object)(S3FileService.S3Location.StringEquals<string, string>(str, "[", 610, 536) ? (-1) : 0), 690, 692);
			}
			this.EmitText(str);
		}
		
		/// <summary>
		/// With IsAuthenticated the given name is emitted and the top entry removed only if it
		/// matches: the same text, "]" on "[", or "}" on any entry other than "[". Otherwise the
		/// top entry is removed and its own name emitted in place of the argument. With a tree or
		/// an empty stack only the event is sent.
		/// </summary>
		private void PopName(string str)
		{
			if (!this.buildTree && this.nameStack.ItemCount() > 0) {
				if (this.IsAuthenticated) {
					this.EmitString(str);
					string text = this.nameStack.ItemAt(this.nameStack.ItemCount() - 1);
					if (S3FileService.S3Location.StringEquals<string, string>(text, str, 930, 984)
						|| (S3FileService.S3Location.StringEquals<string, string>(str, "]", 485, 415) && S3FileService.S3Location.StringEquals<string, string>(text, "[", 115, 9))
						|| (S3FileService.S3Location.StringEquals<string, string>(str, "}", 27, 97) && (S3FileService.S3Location.StringEquals<string, string>(text, "{", 183, 205) || !S3FileService.S3Location.StringEquals<string, string>(text, "[", 947, 969)))) {
						this.nameStack.RemoveItemAt(this.nameStack.ItemCount() - 1);
						this.countStack.RemoveItemAt(this.countStack.ItemCount() - 1);
					}
					return;
				}
				str = this.nameStack.ItemAt(this.nameStack.ItemCount() - 1);
				this.EmitString(str);
				this.nameStack.RemoveItemAt(this.nameStack.ItemCount() - 1);
				this.countStack.RemoveItemAt(this.countStack.ItemCount() - 1);
				return;
			}
			this.EmitString(str);
		}
		
		/// <summary>
		/// The Emit methods map onto IJsonEvents: values to Characters, closes to EndElement,
		/// whitespace to IgnorableWhitespace and opens to StartElement.
		/// </summary>
		public void EmitKey(string value)
		{
			if (this.state.Reader != null) {
				this.state.Reader.Characters(value);
			}
		}
		
		public void EmitString(string value)
		{
			if (this.state.Reader != null) {
				this.state.Reader.EndElement(value);
			}
		}
		
		/// <summary>
		/// Errors are passed on to the reader as code and message.
		/// </summary>
		public override void OnErrorReported(int n, string value)
		{
			if (this.state.Reader != null) {
				this.state.Reader.Error(n, value);
			}
		}
		
		public void EmitLiteral(string attrValue)
		{
			if (this.state.Reader != null) {
				this.state.Reader.IgnorableWhitespace(attrValue);
			}
		}
		
		public void EmitText(string mt)
		{
			if (this.state.Reader != null) {
				this.state.Reader.StartElement(mt);
			}
		}
		
		internal sealed class NativeHandle
		{
			internal IntPtr Handle;
			
			internal NativeHandle()
			{
			}
		}
	}
}
