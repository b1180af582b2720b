using System;
using System.Globalization;
using MelmeTro;

namespace QuadeRix {
	/// <summary>
	/// Parses JSON markup, optionally building a DOM tree and reporting the parsed content to an output sink.
	/// </summary>
	internal sealed class JsonParser2 : ExpectSession {
		/// <summary>
		/// Indicates a general error when parsing the JSON markup.
		/// </summary>
		public const int BaseErrorCode = 10000;
		public const int UnknownErrorCode = 10231;
		/// <summary>
		/// Indicates that the JSON markup was invalid.
		/// </summary>
		public const int InvalidJsonMarkupCode = 10232;
		/// <summary>
		/// Indicates that the specified XPath was invalid.
		/// </summary>
		public const int InvalidXPathCode = 10233;
		/// <summary>
		/// Indicates that the DOM tree is unavailable.
		/// </summary>
		public const int DomUnavailableCode = 10234;

		/// <summary>
		/// Parser states share one counter: the 0 to 1 pre-parse states and the PSTATE values both
		/// go in state, so PSTATE_START and PSTATE_ROOT share values with PPSTATE_INITIAL and
		/// PPSTATE_MAIN, and PSTATE_OBJECT with PPSTATE_OBJECT_ARRAY.
		/// </summary>
		private const int PPSTATE_INITIAL = 0;
		private const int PPSTATE_MAIN = 1;
		private const int PPSTATE_OBJECT_ARRAY = 2;

		private const int PSTATE_START = 0;
		private const int PSTATE_ROOT = 1;
		/// <summary>
		/// PSTATE_OBJECT and PSTATE_ARRAY are the only values pushed on the scope stack; a closing
		/// '}' or ']' checks the popped value against them.
		/// </summary>
		private const int PSTATE_OBJECT = 2;
		private const int PSTATE_ARRAY = 3;
		private const int PSTATE_KEY_OR_END = 4;
		private const int PSTATE_VALUE = 5;
		private const int PSTATE_KEY = 6;
		private const int PSTATE_STRING = 7;
		private const int PSTATE_NUMBER = 8;
		private const int PSTATE_LITERAL = 9;
		private const int PSTATE_COLON = 10;
		private const int PSTATE_AFTER_VALUE = 11;
		private const int PSTATE_END = 13;

		private int state;

		private ElementList pathStack;

		/// <summary>
		/// The node of the DOM tree being built.
		/// </summary>
		protected internal TreeNode currentNode;

		/// <summary>
		/// The currently selected DOM node.
		/// </summary>
		protected internal TreeNode selectedNode;

		/// <summary>
		/// Holds the characters of the token being read.
		/// </summary>
		private CharBuilder tokenBuffer;

		private string currentPath;
		private int escapeCount;
		private bool emitting;
		private string pendingValue;
		private ParserState.ParserOptions options;
		// The event sink, whether content after the end of the document is tolerated (ayy) and
		// whether values are handed over through GetSelectedTypeName (ayz), under the names the
		// code uses.
		private IOutputSink aza;
		private bool ayy;
		private bool ayz;

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="sink">The receiver of the parsed content.</param>
		/// <param name="config">Passed on to the base session.</param>
		public JsonParser2(object sink, object config) : base(config) {
			this.options = new ParserState.ParserOptions();
			this.options.Position = 0;
			state = PPSTATE_INITIAL;
			this.options.Payload = new ScopeStack();
			pathStack = new ElementList();
			currentNode = null;
			this.selectedNode = null;
			this.options.Source = null;
			tokenBuffer = null;
			this.options.IsBuffered = false;
			this.options.IsComplete = true;
			this.options.Label = "";
			this.currentPath = "";
			this.options.Marker = '\0';
			this.options.IsRecording = false;
			escapeCount = 0;
			base.v = false;
			ayy = false;
			emitting = false;
			ayz = false;
			this.options.IsClosed = false;
			pendingValue = "";
			aza = null;
			// A sink that is not an IOutputSink is ignored, and every Emit method then does
			// nothing.
			if (sink is IOutputSink) {
				aza = (IOutputSink)sink;
			}
			// ResetState replaces the capture buffer with a fresh one, so keeping input is on
			// after construction until SetPrintEnabled(false) is called.
			ResetState();
		}

		/// <summary>
		/// Restores the initial parsing state.
		/// </summary>
		private void ResetState() {
			this.options.Marker = '\0';
			escapeCount = 0;
			this.options.Position = 0;
			state = PPSTATE_INITIAL;
			this.options.IsRecording = false;
			this.options.Payload.Clear();
			pathStack.Clear();
			// Reset always turns capture back on with a default-sized buffer, dropping any earlier
			// SetPrintEnabled(false).
			this.options.Source = new CharBuilder();
			tokenBuffer = new CharBuilder();
			currentNode = null;
			this.selectedNode = null;
			SetCulture("utf-8");
			return;
		}

		/// <summary>
		/// Erases the entire DOM tree.
		/// </summary>
		public void Reset() {
			ResetState();
			this.currentPath = "";
			SetError(null);
			return;
		}

		/// <summary>
		/// Erases the entire DOM tree.
		/// </summary>
		public void Reinitialize() {
			Reset();
			return;
		}

		/// <summary>
		/// Processes the CacheContent setting.
		/// </summary>
		/// <param name="settings">The setting to apply.</param>
		/// <returns>The value of the setting.</returns>
		protected internal override string ApplyConfigProperty(OptionSet settings) {
			string result;
			if (settings.Is("CacheContent")) {
				if (settings.IsValueRequest()) {
					// Reading the setting reports whether a capture buffer exists, as "True" or
					// "False".
					result = "" + HasCapture();
					return result;
				}
				SetPrintEnabled(settings.AsBool());
			}
			else {
				result = base.ApplyConfigProperty(settings);
				return result;
			}
			result = "";
			return result;
		}

		/// <summary>
		/// Whether or not the parser builds a DOM tree.
		/// </summary>
		/// <returns>True if the DOM tree is built.</returns>
		public bool GenerateKeyParameters() {
			bool _retval = this.options.IsBuffered;
			return _retval;
		}

		/// <summary>
		/// Enable or disable building of the DOM tree.
		/// The default is false.
		/// </summary>
		/// <param name="b">True to build the DOM tree.</param>
		public void SetBuildDom(bool b) {
			this.options.IsBuffered = b;
			return;
		}

		/// <summary>
		/// Selects whether to keep a copy of the parsed input.
		/// </summary>
		/// <param name="b">True will cause the input to be kept.</param>
		public void SetPrintEnabled(bool b) {
			// Each call with true starts an empty buffer, so text already captured is lost and
			// node positions recorded before it no longer match.
			this.options.Source = b ? new CharBuilder(SessionBase.MaxBufferSize) : null;
			return;
		}

		/// <summary>
		/// Tells whether escape sequences in names and values are decoded.
		/// </summary>
		/// <returns>True if escape sequences are decoded.</returns>
		public bool IsRawMode() {
			bool _retval = base.v;
			return _retval;
		}

		/// <summary>
		/// Enable or disable decoding of escape sequences in names and values.
		/// </summary>
		/// <param name="b">True to decode escape sequences.</param>
		public void SetRawMode(bool b) {
			base.v = b;
			return;
		}

		/// <summary>
		/// Tells whether content after the end of the document is tolerated.
		/// </summary>
		/// <returns>True if trailing content is tolerated.</returns>
		public bool IsTrimming() {
			bool _retval = ayy;
			return _retval;
		}

		/// <summary>
		/// Sets whether content after the end of the document is tolerated.
		/// </summary>
		/// <param name="b">True to tolerate trailing content.</param>
		public void BoolToString(bool b) {
			ayy = b;
			return;
		}

		/// <summary>
		/// Tells whether the object and array markers are reported to the output.
		/// </summary>
		/// <returns>True if the markers are reported.</returns>
		public bool GetSyncObject() {
			bool _retval = emitting;
			return _retval;
		}

		/// <summary>
		/// Sets whether the object and array markers are reported to the output.
		/// </summary>
		/// <param name="b">True to report the markers.</param>
		public void SetEmitting(bool b) {
			emitting = b;
			return;
		}

		/// <summary>
		/// Gets the flag passed on when resolving a path.
		/// </summary>
		/// <returns>The flag value.</returns>
		public bool GetSignatureAlgorithm() {
			bool _retval = this.options.IsClosed;
			return _retval;
		}

		/// <summary>
		/// Sets the flag passed on when resolving a path.
		/// </summary>
		/// <param name="b">The flag value.</param>
		public void SetAbsoluteRoot(bool b) {
			this.options.IsClosed = b;
			return;
		}

		/// <summary>
		/// Tells whether values are handed over through the pending value.
		/// </summary>
		/// <returns>True if values are handed over through the pending value.</returns>
		public bool IsInValue() {
			bool _retval = ayz;
			return _retval;
		}

		/// <summary>
		/// Sets whether values are handed over through the pending value.
		/// </summary>
		/// <param name="b">True to hand over values through the pending value.</param>
		public void SetInValue(bool b) {
			ayz = b;
			return;
		}

		/// <summary>
		/// Tells whether a copy of the parsed input is kept.
		/// </summary>
		/// <returns>True if the input is kept.</returns>
		public bool HasCapture() {
			bool _retval = (this.options.Source != null);
			return _retval;
		}

		/// <summary>
		/// Retrieves the children of the selected element.
		/// </summary>
		/// <returns>A list of the child elements.</returns>
		public ElementList HasValidHeader() {
			ElementList retval;
			if (selectedNode == null) {
				retval = new ElementList();
			}
			else {
				retval = selectedNode.CopyChildren();
			}
			return retval;
		}

		/// <summary>
		/// Retrieves the selected element's name as a String object.
		/// </summary>
		/// <returns>The name of the selected element.</returns>
		public string GetSelectedText() {
			System.IEquatable<string> _retval;
			if (selectedNode == null) {
				_retval = "";
			}
			else {
				_retval = selectedNode.GetName();
			}
			return (string)_retval;
		}

		/// <summary>
		/// Retrieves the name of the selected element's parent as a String object.
		/// </summary>
		/// <returns>The name of the selected element's parent.</returns>
		public string GetParentText() {
			System.IEquatable<string> _retval;
			if ( (selectedNode == null) || ( selectedNode.GetParent() == null) ) {
				_retval = "";
			}
			else {
				_retval = selectedNode.GetParent().GetName();
			}
			return (string)_retval;
		}

		/// <summary>
		/// Counts the children of the selected element.
		/// </summary>
		/// <returns>The number of children, or 0 if nothing is selected.</returns>
		public int GetSelectedCount() {
			int retval;
			if (selectedNode == null) {
				retval = 0;
			}
			else {
				retval = selectedNode.CountChildren();
			}
			return retval;
		}

		/// <summary>
		/// Determines whether or not an element exists.
		/// </summary>
		/// <param name="location">the XPath to the element of interest.</param>
		/// <returns>True if the element exists at the specified location.</returns>
		public bool AddSignedElementId(string location) {
			bool retval;
			// An empty path or "." counts as not existing rather than as the selected node.
			bool b = ( (location != null) && !location.Equals("") && !location.Equals(".") );
			if (false == b)
				retval = false;
			else if (currentNode == null)
				retval = false;
			else
				retval = null != this.ParseIntValue2(location);
			return retval;
		}

		/// <summary>
		/// Gets the current XPath expression.
		/// </summary>
		/// <returns>The current XPath expression.</returns>
		public string GetCurrentPath() {
			object retval = this.currentPath;
			return retval as String;
		}

		/// <summary>
		/// Sets the current XPath expression.
		/// </summary>
		/// <param name="s">The new XPath value to be assumed.</param> 
		public void ValidatePath(string s) {
			// An empty path or "." leaves the selection unchanged without error.
			bool b = (s != null) && !s.Equals("") && !s.Equals(".");
			if (false == b)
				return;
			b = SelectNode(s);
			if (true != b) throw new ConnectionException(InvalidXPathCode, "Invalid XPath.");
			return;
		}

		/// <summary>
		/// Selects the element at the specified XPath.
		/// </summary>
		/// <param name="s">The new XPath value to be assumed.</param> 
		/// <returns>True if the element was found.</returns>
		public bool SelectNode(string s) {
			bool retval;
			bool b = ( (s != null) && !s.Equals("") && !s.Equals(".") );
			if (false == b) {
				return false;
			}
			
			if (currentNode == null) {
				throw new ConnectionException(DomUnavailableCode, "DOM tree unavailable (set BuildDOM to true and reparse).");
			}
			object o = this.ParseIntValue2(s);
			b = null != o;
			if (true == b) {
				this.selectedNode = o as TreeNode;
				// The stored path is either the path the node resolves to or the text exactly as
				// given, depending on options.q, which the constructor sets to true.
				b = this.options.IsComplete;
				if (true == b) {
					this.currentPath = (o as TreeNode).GetFullPath();
				} else {
					this.currentPath = s;
				}
			}
			retval = (o as TreeNode) != null;
			return retval;
		}

		/// <summary>
		/// Returns the TreeNode object for the specified XPath.
		/// </summary>
		/// <param name="s">the XPath.</param>
		/// <returns>the TreeNode object (or null if not found).</returns>
		public TreeNode ParseIntValue2(string s) {
			StringTokenizer2 xps = new StringTokenizer2(s, "/");
			// "/" or having no selection resolves from the tree root; any other path resolves
			// relative to the selected node.
			bool b = s.Equals("/") || selectedNode == null;
			object root2 = this.selectedNode;
			if (true == b)
				root2 = currentNode;
			if ( (xps.HasMoreTokens() == true) && (root2 != null) ) {
				root2 = (root2 as TreeNode).ResolveQuery(xps, b, this.options.IsClosed);
			}
			object retval = root2 as TreeNode;

			return (TreeNode)retval;
		}

		/// <summary>
		/// Retrieves the raw markup of the selected element.
		/// </summary>
		/// <returns>A string object that contains the markup of the selected element.</returns>
		public string GetSelectedValue() {
			System.IEquatable<string> _retval;
			if ((selectedNode == null) || (this.options.Source == null)) {
				_retval = "";
			}
			else {
				// Ordinal2 and Rank hold the character counts when the node was opened and closed,
				// so they index into the captured text only while capture ran from the first
				// character.
				_retval = GetCapturedRange(selectedNode.Ordinal2, selectedNode.Rank);
			}
			return (string)_retval;
		}

		/// <summary>
		/// Used to extract a section of the kept input.
		/// </summary>
		/// <param name="start">Begin extraction at this index (0 based).</param>
		/// <param name="end">Ending index.</param>
		/// <returns>The substring.</returns>
		public string GetCapturedRange(int start, int end) {
			// The second argument is an end index, not a length; for example Substring(3, 10)
			// returns 7 characters.
			object retval = this.options.Source.Substring(start, end);
			return (string)retval;
		}

		/// <summary>
		/// Retrieves the content of the selected element as a String object.
		/// </summary>
		/// <returns>a String object reflecting the content of the selected element.</returns>
		public string GetSelectedTypeName() {
			System.IComparable<string> _retval;
			if (selectedNode == null) {
				_retval = ayz ? pendingValue : "";
			}
			else {
				_retval = selectedNode.Content.A();
			}
			return (string)_retval;
		}

		/// <summary>
		/// Parses the characters of a string.
		/// </summary>
		/// <param name="s">The string to parse from.</param>
		public void WriteString(string s) {
			int len = s.Length;
			for (int i = 0; i < len; i++) {
				char c = s[i];
				WriteChar(c);
			}
		}

		/// <summary>
		/// Processes the next character/data from the document.
		/// </summary>
		/// <param name="ch">The next character.</param>
		protected internal void WriteChar(char ch) {
			if ( (this.options.Source != null) ) {
				this.options.Source.Append(ch);
			}
			// The counter runs whether or not input is kept; nodes record it as their start and
			// end positions.
			this.options.Position++;
			this.ProcessChar(ch);
		}

		/// <summary>
		/// Handles a single character from character stream
		/// </summary>
		/// <param name="ch">character to be parsed</param>
		private void ProcessChar(char ch) {
			string key;
			int scope;
			bool b;

			switch (state) {
				case PPSTATE_INITIAL:
					// A byte order mark is skipped only before the first other character; after
					// that state has left PPSTATE_INITIAL.
					if (ch == 65279)
						break; // BOM - should only occur as the first character ever.

					state = PPSTATE_MAIN;
					// A leading '(' is consumed and remembered so a matching ')' is accepted after
					// the document ends; anything else is handled as the first document character.
					if (ch != '(')
						goto case PPSTATE_MAIN;
					this.options.IsRecording = true;
					break;

				case PPSTATE_MAIN:
					if (IsWhitespace(ch))
					{
						addToCharBuffer(ch);
						return;
					}
					flushShift(1);
					switch (ch) {
						case '{':
							Proceed(true, PSTATE_OBJECT);
							break;
						case '[':
							Proceed(true, PSTATE_ARRAY);
							break;
						default:
							// The document must start with an object or an array; a bare string or
							// number at the top is rejected.
							throw new ConnectionException(InvalidJsonMarkupCode, "Invalid JSON markup.");
					}
					break;

				case PSTATE_KEY_OR_END:
					escapeCount = 0;
					if (IsWhitespace(ch))
					{
						addToCharBuffer(ch);
						return;
					}
					flushShift(1);
					if (ch == '}') {
						// An empty object is closed by handing '}' to the after-value state, which
						// pops the scope and checks it.
						state = PSTATE_AFTER_VALUE;
						ProcessChar(ch);
						b = emitting;
						if (true == b) {
							popShift("}");
							b = this.options.IsBuffered;
							if (true == b) { 
								this.CloseCurrentNode(); 
							} else {
								String exist = ((String)pathStack.GetAt(pathStack.GetCount() - 1));
								b = exist.Equals("[");
								if (false == b)
									popShift(exist);
							}
						} else {
							this.CloseCurrentNode();
						}
					} else if (ch == '"') {
						state = PSTATE_KEY;
					} else
						throw new ConnectionException(InvalidJsonMarkupCode, "Invalid JSON markup.");
					break;

				case PSTATE_VALUE:
					escapeCount = 0;
					if (IsWhitespace(ch))
					{
						addToCharBuffer(ch);
						return;
					}
					flushShift(1);
					if (ch == '"') {
						addToCharBuffer(ch);
						state = PSTATE_STRING;
					} else if (HasNumericChars(ch)) {					
						addToCharBuffer(ch);
						state = PSTATE_NUMBER; 
					} else if (ch == '{') {
						Proceed(true, PSTATE_OBJECT);
					} else if (ch == '[') {
						Proceed(true, PSTATE_ARRAY);
					} else if (ch == ']') {
						state = PSTATE_AFTER_VALUE;
						ProcessChar(ch);
					} else {
						// Any other start is read as a literal and checked against true, false or
						// null once it ends.
						addToCharBuffer(ch);
						state = PSTATE_LITERAL;
					}
					break;

				case PSTATE_COLON:
					if (IsWhitespace(ch))
					{
						addToCharBuffer(ch);
						return;
					}
					flushShift(1);
					if (ch == ':') {
						state = PSTATE_VALUE;
					} else 
						throw new ConnectionException(InvalidJsonMarkupCode, "Invalid JSON markup.");
					break;

				case PSTATE_AFTER_VALUE:
					if (IsWhitespace(ch)) {
						addToCharBuffer(ch);
						return;
					}
					flushShift(1);
					switch (ch) {
						case ',':
							// A comma continues with the enclosing scope, without pushing, so
							// arrays expect a value and objects expect a key.
							Proceed(false, this.options.Payload.Peek());
							break;
						case '}':
							scope = this.options.Payload.Pop();
							if (PSTATE_OBJECT != scope)
								throw new ConnectionException(InvalidJsonMarkupCode, "Invalid JSON markup.");
							// '{' directly before '}' means an empty object, which has no member
							// node to close.
							if ('{' == this.options.Marker) {
								b = this.options.IsBuffered;
								if (true == b)
									currentNode = currentNode.GetParent();
							} else {
								b = emitting;
								if (true == b) {
									popShift("}");
									b = this.options.IsBuffered;
									if (true == b) { 
										this.CloseCurrentNode(); 
									} else {
										key = ((String)pathStack.GetAt(pathStack.GetCount() - 1));
										b = key.Equals("json");
										if (true == b) {
											popShift(key);
										} else {
											b = key.Equals("[");
											if (false == b)
												popShift(key);
										}
									}
								} else {
									this.CloseCurrentNode();
								}
							}
							// Once the outermost scope closes, only whitespace, the closing ')'
							// or, when tolerated, any other content may follow.
							if (0 == this.options.Payload.Count())
								state = PSTATE_END;

							break;
						case ']':
							scope = this.options.Payload.Pop();
							if (PSTATE_ARRAY != scope)
								throw new ConnectionException(InvalidJsonMarkupCode, "Invalid JSON markup.");
							if ('[' == this.options.Marker) {
								b = emitting;
								if (true != b) { 
									popShift(""); 
								}
								b = this.options.IsBuffered;
								if (true == b)
									currentNode = currentNode.GetParent();
							}
							b = emitting;
							if (true == b) { 
								popShift("]");
								b = this.options.IsBuffered;
								if (true == b) {
									this.CloseCurrentNode();
								} else {
									key = ((String)pathStack.GetAt(pathStack.GetCount() - 1));
									b = key.Equals("[");
									if (false == b)
										popShift(key);
								}
							} else {
								this.CloseCurrentNode();
							}
							if (0 == this.options.Payload.Count())
								state = PSTATE_END;

							break;
						default:
							throw new ConnectionException(InvalidJsonMarkupCode, "Invalid JSON markup.");
					}
					break;

				case PSTATE_KEY:
					if (escapeCount == 0) {
						if (ch == '\\') {
							addToCharBuffer(ch);
							escapeCount = 1;
						} else if (ch == '"') {
							if (currentNode != null)
								currentNode.SetName(Unescape(tokenBuffer.ToString()));
							// Mode 2 pushes the key text as a path tag instead of reporting it as
							// a value.
							flushShift(2);
							state = PSTATE_COLON;
						} else
							addToCharBuffer(ch);
					} else {
						addToCharBuffer(ch);
						escapeCount--;
						if (ch == 'u')
							escapeCount = 4;
					}
					break;

				case PSTATE_STRING:
					// String values keep their quotes in the buffer; Unescape strips them when
					// decoding is on.
					addToCharBuffer(ch);
					if (escapeCount == 0) {
						if (ch == '\\') {
							escapeCount = 1;
						} else if (ch == '"') {
							flushShift(0);
							b = emitting && false == this.options.IsBuffered && ((string)pathStack.GetAt(pathStack.GetCount() - 1)).Equals("[");
							if (true == b)
								popShift("");
							else
								this.CloseCurrentNode();
							state = PSTATE_AFTER_VALUE;
						}
					} else {
						escapeCount--;
						if (ch == 'u')
							escapeCount = 4;
					}
					break;

				case PSTATE_NUMBER:
					if (IsWhitespace(ch) || IsValueTerminator(ch)) {
						flushShift(0);
						b = emitting && false == this.options.IsBuffered && ((string)pathStack.GetAt(pathStack.GetCount() - 1)).Equals("[");
						if (true == b)
							popShift("");
						else
							this.CloseCurrentNode();
						state = PSTATE_AFTER_VALUE;
						// The terminator is processed again in the after-value state so a ',' '}'
						// or ']' right after a number still counts.
						ProcessChar(ch);
					} else if (HasNumericChars(ch)) {
						addToCharBuffer(ch);
					} else
						throw new ConnectionException(InvalidJsonMarkupCode, "Invalid JSON markup.");
					break;

				case PSTATE_LITERAL:
					if (IsWhitespace(ch) || IsValueTerminator(ch)) {
						key = tokenBuffer.ToString();
						// Literals are compared ignoring case, so TRUE and Null are accepted too.
						b = EncodingHelper.EqualsIgnoreCaseText(key, "true") || EncodingHelper.EqualsIgnoreCaseText(key, "false") || EncodingHelper.EqualsIgnoreCaseText(key, "null");
						if (b == false)
							throw new ConnectionException(InvalidJsonMarkupCode, "Invalid JSON markup.");

						flushShift(0);
						b = emitting && false == this.options.IsBuffered && ((string)pathStack.GetAt(pathStack.GetCount() - 1)).Equals("[");
						if (true == b)
							popShift("");
						else
							this.CloseCurrentNode();
						state = PSTATE_AFTER_VALUE;
						ProcessChar(ch);
					} else if (tokenBuffer.Length >= 5) {
						throw new ConnectionException(InvalidJsonMarkupCode, "Invalid JSON markup.");
					} else
						addToCharBuffer(ch);
					break;

				case PSTATE_END:
					b = this.options.IsRecording && ch == ')';
					if (true == b) {
						this.options.IsRecording = false;
					} else {
						b = ayy || IsWhitespace(ch);
						if (b == false)
							throw new ConnectionException(InvalidJsonMarkupCode, "Invalid JSON markup.");
					}
					break;

				default:
					break;

			}
			this.options.Marker = ch;
		}

		/// <summary>
		/// Decodes the escape sequences of a name or value and strips its enclosing quotes.
		/// </summary>
		/// <param name="input">the input string to be processed.</param>
		/// <returns> the processed string.</returns>
		private string Unescape(string input) {
			System.IComparable<string> _retval;
			// With decoding off, the text is returned with quotes and escapes as read.
			if ( input == null || input.Length == 0 || !(base.v) ) {
				_retval = input;
				return (string)_retval;
			}
			CharBuilder buffer = new CharBuilder();
			for (int pos = 0; pos < input.Length; pos++) {
				char ch = input[pos];
				if (ch == '\\' && pos < input.Length - 1) {
					pos++;
					ch = input[pos];
					switch (ch) {
						case '"':
						case '/':
						case '\\':
							buffer.Append(ch);
							continue;
						case 'b':
							buffer.Append((char)8);
							continue;
						case 'f':
							buffer.Append((char)12);
							continue;
						case 'n':
							buffer.Append((char)10);
							continue;
						case 'r':
							buffer.Append((char)13);
							continue;
						case 't':
							buffer.Append((char)9);
							continue;
						case 'u':
							if (pos < input.Length - 4) {
								// Unicode code of the form \u####
								byte[] barr = new byte[2];
								barr[0] = (byte)(int.Parse(EncodingHelper.Substring(input, pos + 1, pos + 3), NumberStyles.HexNumber) & 0xFF);
								barr[1] = (byte)(int.Parse(EncodingHelper.Substring(input, pos + 3, pos + 5), NumberStyles.HexNumber) & 0xFF);
								buffer.Append((char)(((barr[0] & 0xFF) << 8) | (barr[1] & 0xFF)));
								pos += 4;
								continue;
							}
							break;
					}
					// Unknown escapes keep both the backslash and the character.
					buffer.Append('\\'); // just add it as is if the case is missing.
					buffer.Append(ch);
				} else {
					// Only a quote at the very first or last position is stripped; inner quotes
					// were escaped in the input.
					if (ch == '"' && (pos == 0 || pos == input.Length - 1))
						continue;
					buffer.Append(ch);
				}
			}
			_retval = buffer.ToString();
			return (string)_retval;
		}

		private void Proceed(bool doStackPush, int nextState) {
			bool b;
			if (doStackPush) 
				this.options.Payload.Push(nextState);
			// The first container creates a "json" root node and path tag once per parse.
			if (currentNode == null) {
				currentNode = new TreeNode(currentNode, "json", this.options.Position);
				preShift("json");
			}
			if (nextState == PSTATE_OBJECT) {
				if (this.options.IsBuffered == true)
					currentNode = new TreeNode(currentNode, this.options.Position);

				b = emitting && doStackPush;
				if (true == b) {
					preShift("{");
				}
				state = PSTATE_KEY_OR_END;
				return;
			} else  {
				b = this.options.IsBuffered;
				if (true == b)
					currentNode = new TreeNode(currentNode, "", this.options.Position);
				b = emitting;
				if (true == b) {
					b = doStackPush;
					if (true == b) {
						preShift("[");
					}
				} else
					preShift("");
				state = PSTATE_VALUE;
				return;
			}
		}

		private void CloseCurrentNode() {
			CloseNode(currentNode == null ? "" : currentNode.GetName());
			return;
		}

		/// <summary>
		/// Closes the current element and attaches it to its parent.
		/// </summary>
		/// <param name="tag">The tag of the element.</param>
		/// <remarks>The DOM tree is only updated when building an in-memory DOM.</remarks>
		private void CloseNode(string tag) {
			popShift(tag);
			bool b = this.options.IsBuffered;
			if (true == b) {
				// Rank is set to the character count at close, giving the end of the node's
				// captured text.
				currentNode.Rank = this.options.Position;
				if (currentNode.GetParent() != null) {
					currentNode.GetParent().AppendChild(currentNode);
					currentNode = currentNode.GetParent();
				}
			}
			return;
		}

		private void addToCharBuffer(char ch) {
			tokenBuffer.Append(ch);
		}

		/// <summary>
		/// Mode 0 reports and stores a value, mode 1 reports pending whitespace, mode 2 pushes a
		/// key; every mode clears the buffer.
		/// </summary>
		private void flushShift(int mode) {
			string key;
			switch (mode) {
			case (0):
				if (tokenBuffer.Length > 0) {
					key = this.Unescape(tokenBuffer.ToString());
					EmitValue(key);
					if (currentNode != null) {
						currentNode.Content.lJ(key);
					}
				}
				break;
			case (1):
				if (tokenBuffer.Length > 0) {
					EmitName(tokenBuffer.ToString());
				}
				break;
			case (2):
				preShift(tokenBuffer.ToString());
				break;
			}
			tokenBuffer.Clear();
			return;
		}

		/// <summary>
		/// Checks to see if the character is whitespace.
		/// </summary>
		/// <param name="ch">The character to check.</param>
		/// <returns>True if it is whitespace, false otherwise.</returns>
		private bool IsWhitespace(char ch) {
			// options.n holds extra whitespace characters; the constructor sets it to the empty
			// string.
			bool _retval = (ch == ' ') || (ch == '\t') || (ch == '\n') || (ch == '\r') || (ch == '\f') || (this.options.Label.IndexOf(ch) != -1);
			return _retval;
		}

		/// <summary>
		/// Checks if the the character indicates a number.
		/// </summary>
		/// <param name="ch">the character to check.</param>
		/// <returns>True if the character is a numeric indicator.</returns>
		private bool HasNumericChars(char ch) {
			bool _retval = (ch >= '0' && ch <= '9') || (ch == '-' || ch == '+' || ch == '.' || ch == 'e') || (ch == 'E');
			return _retval;
		}

		/// <summary>
		/// Checks if the the character ends a value.
		/// </summary>
		/// <param name="ch">the character to check.</param>
		/// <returns>True if the character is a comma or a closing bracket.</returns>
		private bool IsValueTerminator(char ch) {
			bool _retval;
			switch (ch) {
				case ',':
				case '}':
				case ']':
					_retval = true;
					break;
				default:
					_retval = false;
					break;
			}
			return _retval;
		}

		/// <summary>
		/// Pushes a tag onto the path.
		/// </summary>
		/// <param name="tag">The tag to append to the path.</param>
		private void preShift(string tag) {
			if (this.options.IsBuffered == false) { 
				pathStack.Add(tag);
			}
			this.EmitMarkup(tag);
		}

		/// <summary>
		/// Pops a tag off the path.
		/// </summary>
		/// <param name="tag">The tag to pop.</param>
		private void popShift(string tag) {
			// The path stack is kept only when no DOM is built; with a DOM the tree holds the
			// structure.
			if (this.options.IsBuffered == false && pathStack.GetCount() > 0) {
				String test;
				bool b = emitting;
				if (true == b) {
					test = (string)pathStack.GetAt(pathStack.GetCount() - 1);
					if (!test.Equals(tag) && !(tag.Equals("]") && test.Equals("["))) {
						b = !tag.Equals("}") || !test.Equals("{") && test.Equals("[");
					} else {
						b = false;
					}
					if (false == b) {
						pathStack.RemoveAtIndex(pathStack.GetCount() - 1);
					}
				} else {
					// Without markers, the tag passed in is replaced by the top of the path, so
					// callers may pass "".
					tag = (string)pathStack.GetAt(pathStack.GetCount() - 1);
					pathStack.RemoveAtIndex(pathStack.GetCount() - 1);
				}
			}
			this.EmitRaw(tag);
		}

		/// <summary>
		/// Communicates the preliminary value.
		/// </summary>
		/// <param name="val">Value to be passed</param>
		public void EmitValue(String val) {
			if (aza != null) {
				if (ayz) {
					// The value is held only during the call, so the sink must read it through
					// GetSelectedTypeName before uf returns.
					pendingValue = val;
					aza.uf(SessionBase.emptyBytes);
					pendingValue = "";
				} else {
					aza.uf(EncodingHelper.EncodeWithCharset(val, GetSigningCertificate()));
				}
			}
			return;
		}

		/// <summary>
		/// Communicates the preliminary path.
		/// </summary>
		/// <param name="val">Value to be passed</param>
		public void EmitRaw(string val) {
			if (aza != null) {
				aza.QO(val);
			}
			return;
		}

		/// <summary>
		/// Communicates the preliminary error.
		/// </summary>
		/// <param name="error_id">An identifier code used to reflect the error condition.</param>
		/// <param name="val">Value to be passed</param>
		public override void OnResult(int error_id, string val) {
			if (aza != null) {
				aza.O(error_id, val);
			}
			return;
		}

		/// <summary>
		/// Communicates the preliminary whitespace.
		/// </summary>
		/// <param name="val">Value to be passed</param>
		public void EmitName(String val) {
			if (aza != null) {
				aza.Qi(val);
			}
			return;
		}

		/// <summary>
		/// Communicates the preliminary markup.
		/// </summary>
		/// <param name="val">Value to be passed</param>
		public void EmitMarkup(string val) {
			if (aza != null) {
				aza.QY(val);
			}
			return;
		}
	}
}
