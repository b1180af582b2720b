/*
 * Parses JSON one character at a time with a state machine in ProcessChar. It reports keys,
 * values, whitespace and element ends to an optional ITextWriter and, when BuildDom is set, builds
 * a tree of XPathNode2 nodes under a root named "json". Characters arrive through ParseChars or
 * AppendChar, which also copy them into the capture buffer and advance charCount, the offset
 * stored on nodes. JsonNestingStack records open objects (kind 2) and arrays (kind 3) so each
 * closing bracket can be matched. After parsing, TrySelect and FindNode walk the tree by
 * slash-separated paths, and GetSelectedValue returns the text gathered on the selected node.
 */
using System;
using System.Globalization;
using System.Text;

namespace XmlOpsu
{
	#pragma warning disable 1591

	sealed class JsonDomBuilder : TimedSession
	{
		int charCount = 0;
		/// <summary>
		/// State codes: 0 before the first char, 1 expects the top-level { or [, 4 expects a key or
		/// } in an object, 5 expects a value, 6 is inside a key, 7 inside a string value, 8 inside
		/// a number, 9 inside a true/false/null literal, 10 expects the colon, 11 expects , } or ]
		/// after a value, and 13 follows the close of the top-level container.
		/// </summary>
		int state = 0;
		JsonNestingStack nesting = new JsonNestingStack();
		/// <summary>
		/// When BuildDom is off, StartElement stacks names here so that EndElement can report the
		/// matching name.
		/// </summary>
		ObjectList elementNames = new ObjectList();
		protected internal XPathNode2 CurrentNode = null;
		protected internal XPathNode2 SelectedNode = null;
		CharBuffer captureBuffer = null;
		CharBuffer tokenBuffer = null;
		bool buildDom = false;
		bool usePath = true;
		string separators = "", selectedPath = "";
		/// <summary>
		/// Whitespace branches return before lastChar is updated, so for "{ }" the '}' still sees
		/// '{' as the previous char.
		/// </summary>
		char lastChar = (char) 0;
		bool inParentheses = false;
		/// <summary>
		/// Counts the following chars in a string that cannot end it.
		/// </summary>
		int pendingEscapes = 0;
		bool unescape = false;
		ITextWriter writer = null;

		public JsonDomBuilder(Object target, Object owner) : base((owner))
		{
			// Without an ITextWriter target, every Emit method and OnMessage does nothing.
			if ((target is ITextWriter))
			{
				writer = (ITextWriter) target;
			}
			Reset();
		}

		void Reset()
		{
			lastChar = (char) 0;
			pendingEscapes = 0;
			this.charCount = 0;
			this.state = 0;
			inParentheses = false;
			nesting.Clear();
			Asn1EnvelopedDecoder.ClearList(elementNames, 389, 406);
			// Because a fresh buffer is assigned here, capture is on after construction and after
			// each Restart until SetCapture(false) is called.
			captureBuffer = new CharBuffer();
			tokenBuffer = new CharBuffer();
			CurrentNode = null;
			SelectedNode = null;
			SetEncoding("utf-8");
		}

		new public void Restart()
		{
			Reset();
			// Reset does not clear selectedPath, so only Restart clears it, together with the last
			// error.
			selectedPath = "";
			SetLastError((System.Exception) null);
		}

		protected internal override string ApplyOption(ConfigAttribute option)
		{
			// A query reports IsCapturing through ReflectionMethodLocator.Format, and a set passes
			// the boolean to SetCapture; every other option goes to the base class.
			if ((option.HasName("CacheContent")))
			{
				if ((option.IsQuery()))
				{
					return ReflectionMethodLocator.Format(BufferDefaults.Empty, (object) IsCapturing(), 918, 954);
				}
				else
				{
					SetCapture(option.GetBoolValue());
				}
			}
			else
			{
				return base.ApplyOption(option);
			}
			return BufferDefaults.Empty;
		}

		public void SetBuildDom(bool value)
		{
			buildDom = value;
		}

		public void SetCapture(bool value)
		{
			// Enabling replaces any existing buffer with an empty one of capacity 65536,
			// discarding text captured so far.
			captureBuffer = value?(new CharBuffer(65536)):null;
		}

		public bool IsUnescapeEnabled()
		{
			return unescape;
		}

		public void SetUnescape(bool value)
		{
			unescape = value;
		}

		public bool IsCapturing()
		{
			return (captureBuffer != null);
		}

		public bool HasNodeAt(string path)
		{
			// A null path, and any path that StringsEqual matches to "" or ".", returns false
			// before the tree is consulted.
			if (!((path != null) && !HmacSha1.StringsEqual(path, "", 181, 255) && !HmacSha1.StringsEqual(path, ".", 117, 63)))
			{
				return false;
			}
			if ((CurrentNode == null))
			{
				return false;
			}
			return FindNode(path) != null;
		}

		public void ValidateXPath(string path)
		{
			// Paths filtered out here are accepted silently; TrySelect raises 10234 when no tree
			// exists, and an unresolved path raises 10233.
			if (!(((path != null) && !HmacSha1.StringsEqual(path, "", 9, 67)) && !HmacSha1.StringsEqual(path, ".", 85, 31)))
			{
				return;
			}
			if (!TrySelect(path))
			{
				throw (new AsnDecodeException(10233, "Invalid XPath."));
			}
		}

		public bool TrySelect(string path)
		{
			if (!((path != null) && !HmacSha1.StringsEqual(path, "", 217, 147) && !HmacSha1.StringsEqual(path, ".", 724, 670)))
			{
				return false;
			}
			// CurrentNode stays null until the first container opens, and Reset sets it back to
			// null.
			if ((CurrentNode == null))
			{
				throw (new AsnDecodeException(10234, "DOM tree unavailable (set BuildDOM to true and reparse)."));
			}
			XPathNode2 node = FindNode(path);
			if (!((node == null)))
			{
				// A failed lookup leaves SelectedNode and selectedPath unchanged.
				this.SelectedNode = node;
				if (usePath)
				{
					selectedPath = node.GetPath();
				}
				else
				{
					selectedPath = path;
				}
			}
			return !((node == null));
		}

		public XPathNode2 FindNode(string path)
		{
			StringTokenizer tokens = new StringTokenizer(path, "/");
			// The path starts from CurrentNode when it begins with "/" or nothing is selected;
			// otherwise it is resolved relative to SelectedNode.
			bool absolute = StreamWrapper.StartsWithText(path, "/", 3, 86) || this.SelectedNode == null;
			XPathNode2 node = this.SelectedNode;
			if ((absolute))
			{
				node = this.CurrentNode;
			}
			if ((tokens.HasMoreTokens() && node != null))
			{
				node = node.Select(tokens, absolute);
			}
			return node;
		}

		public string GetSelectedValue()
		{
			if ((SelectedNode == null))
			{
				return "";
			}
			// This text is whatever FlushToken(0) appended while this node was current.
			return SelectedNode.attributes.GetText();
		}

		public void ParseChars(string text)
		{
			int length = (CryptoProvider.GetStringLength(text, 880, 787));
			for (int i = 0; i < length; i++)
			{
				AppendChar(NoMoreElementsException.GetCharAt(text, i, 626, 586));
			}
		}

		protected internal void AppendChar(char c)
		{
			// Capture receives every raw char, whitespace included, before ProcessChar can throw
			// on it.
			if (!((captureBuffer == null)))
			{
				captureBuffer.Append(c);
			}
			// Incrementing before processing makes offsets 1-based: a leading '{' creates the root
			// at offset 1.
			charCount++;
			ProcessChar(c);
		}

		void ProcessChar(char c)
		{
			// The first char only decides whether a "(...)" wrapper is present; any other char
			// falls through to state 1.
			if ((state == 0))
			{
				state = 1;
				if ((c == '('))
				{
					inParentheses = true;
					lastChar = c;
					return;
				}
			}
			switch(state)
			{
			case 1:
				if ((IsSeparator(c)))
				{
					BufferChar(c);
					return;
				}
				// Any whitespace buffered before this char is handed to EmitNumber and cleared.
				FlushToken(1);
				switch(c)
				{
				case '{':
					OpenContainer(true, 2);
					break;
				case '[':
					OpenContainer(true, 3);
					break;
				default:
					throw (new AsnDecodeException(10232, "Invalid JSON markup."));
				}
				break;
			case 4:
				// Escape counting restarts at each new key or value.
				pendingEscapes = 0;
				if ((IsSeparator(c)))
				{
					BufferChar(c);
					return;
				}
				FlushToken(1);
				if ((c == '}'))
				{
					// Replaying '}' in state 11 pops the object, and CloseNode then runs here as
					// well.
					state = 11;
					ProcessChar(c);
					CloseNode();
				}
				else if ((c == '"'))
				{
					state = 6;
				}
				else
				{
					throw (new AsnDecodeException(10232, "Invalid JSON markup."));
				}
				break;
			case 5:
				pendingEscapes = 0;
				if ((IsSeparator(c)))
				{
					BufferChar(c);
					return;
				}
				FlushToken(1);
				if ((c == '"'))
				{
					// The opening quote is buffered with the value, and Unescape later strips the
					// first and last quote.
					BufferChar(c);
					state = 7;
				}
				else if ((IsNumberChar(c)))
				{
					BufferChar(c);
					state = 8;
				}
				else if ((c == '{'))
				{
					OpenContainer(true, 2);
				}
				else if ((c == '['))
				{
					OpenContainer(true, 3);
				}
				else if ((c == ']'))
				{
					// A ']' that arrives where a value is expected is replayed in state 11, which
					// closes the array.
					state = 11;
					ProcessChar(c);
				}
				else
				{
					// Any other char starts a literal that state 9 checks against true, false and
					// null.
					BufferChar(c);
					state = 9;
				}
				break;
			case 10:
				if ((IsSeparator(c)))
				{
					BufferChar(c);
					return;
				}
				FlushToken(1);
				if ((c == ':'))
				{
					state = 5;
				}
				else
				{
					throw (new AsnDecodeException(10232, "Invalid JSON markup."));
				}
				break;
			case 11:
				if ((IsSeparator(c)))
				{
					BufferChar(c);
					return;
				}
				FlushToken(1);
				switch(c)
				{
				case ',':
					// The comma reopens the current container kind without pushing: an object
					// waits for its next key, and an array starts a new "" element.
					OpenContainer(false, nesting.Peek());
					break;
				case '}':
					int kind = nesting.Pop();
					if ((kind != 2))
					{
						throw (new AsnDecodeException(10232, "Invalid JSON markup."));
					}
					// A previous '{' means the object had no members, so with BuildDom on
					// CurrentNode only moves to its parent.
					if ((lastChar == '{'))
					{
						if ((buildDom))
						{
							CurrentNode = CurrentNode.GetParent();
						}
					}
					else
					{
						CloseNode();
					}
					// Once the outermost container closes, state 13 allows only whitespace or the
					// matching ")".
					if ((nesting.Depth() == 0))
					{
						state = 13;
					}
					break;
				case ']':
					kind = nesting.Pop();
					if ((kind != 3))
					{
						throw (new AsnDecodeException(10232, "Invalid JSON markup."));
					}
					// An empty array still has the "" element that OpenContainer started, so that
					// element is ended and left before CloseNode ends the array.
					if ((lastChar == '['))
					{
						EndElement(BufferDefaults.Empty);
						if ((buildDom))
						{
							CurrentNode = CurrentNode.GetParent();
						}
					}
					CloseNode();
					if ((nesting.Depth() == 0))
					{
						state = 13;
					}
					break;
				default:
					throw (new AsnDecodeException(10232, "Invalid JSON markup."));
				}
				break;
			case 6:
				// The key's quotes are not buffered; an unescaped quote names CurrentNode from the
				// unescaped text and reports the raw text through StartElement.
				if ((pendingEscapes == 0))
				{
					if ((c == '\\'))
					{
						BufferChar(c);
						pendingEscapes = 1;
					}
					else
					{
						if ((c == '"'))
						{
							if (!((CurrentNode == null)))
							{
								CurrentNode.SetName(Unescape(tokenBuffer.GetText()));
							}
							FlushToken(2);
							state = 10;
						}
						else
						{
							BufferChar(c);
						}
					}
				}
				else
				{
					BufferChar(c);
					pendingEscapes--;
					// For \" the backslash sets 1 and the quote only decrements it, so the string
					// continues; after a 'u' the count becomes 4 to cover the hex digits.
					if ((c == 'u'))
					{
						pendingEscapes = 4;
					}
				}
				break;
			case 7:
				BufferChar(c);
				if ((pendingEscapes == 0))
				{
					if ((c == '\\'))
					{
						pendingEscapes = 1;
					}
					else
					{
						if ((c == '"'))
						{
							FlushToken(0);
							CloseNode();
							state = 11;
						}
					}
				}
				else
				{
					pendingEscapes--;
					if ((c == 'u'))
					{
						pendingEscapes = 4;
					}
				}
				break;
			case 8:
				// The ending char is replayed in state 11, so a following comma or bracket still
				// takes effect.
				if ((IsSeparator(c) || IsTerminator(c)))
				{
					FlushToken(0);
					CloseNode();
					state = 11;
					ProcessChar(c);
				}
				else
				{
					if ((IsNumberChar(c)))
					{
						BufferChar(c);
					}
					else
					{
						throw (new AsnDecodeException(10232, "Invalid JSON markup."));
					}
				}
				break;
			case 9:
				if ((IsSeparator(c) || IsTerminator(c)))
				{
					string literal = tokenBuffer.GetText();
					if (!(ArrayHelper.StringEquals(literal, "true") || ArrayHelper.StringEquals(literal, "false") || ArrayHelper.StringEquals(literal, "null")))
					{
						throw (new AsnDecodeException(10232, "Invalid JSON markup."));
					}
					FlushToken(0);
					CloseNode();
					state = 11;
					ProcessChar(c);
				}
				else
				{
					// At most five chars, the length of "false", are buffered; a longer run
					// throws.
					if ((tokenBuffer.GetLength() < 5))
					{
						BufferChar(c);
					}
					else
					{
						throw (new AsnDecodeException(10232, "Invalid JSON markup."));
					}
				}
				break;
			case 13:
				// A single ")" closes a leading "("; any other non-whitespace char, including a
				// second ")", throws.
				if (!(inParentheses && c == ')'))
				{
					if (!(IsSeparator(c)))
					{
						throw (new AsnDecodeException(10232, "Invalid JSON markup."));
					}
				}
				else
				{
					inParentheses = false;
				}
				break;
			}
			lastChar = c;
		}

		string Unescape(string text)
		{
			// The text is returned unchanged when it is null or empty, or when SetUnescape(false)
			// is in effect.
			if (!(text != null && CryptoProvider.GetStringLength(text, 867, 768) != 0 && unescape))
			{
				return text;
			}
			CharBuffer result = new CharBuffer();
			for (int i = 0; i < text.Length; i++)
			{
				char c = NoMoreElementsException.GetCharAt(text, i, 895, 839);
				if (((int) c == 92) && i < CryptoProvider.GetStringLength(text, 394, 489) - 1)
				{
					i++;
					c = NoMoreElementsException.GetCharAt(text, i, 395, 435);
					switch((int) c)
					{
					case 34:
					case 47:
					case 92:
						result.Append(c);
						break;
					case 98:
						result.Append(Convert.ToChar(8));
						break;
					case 102:
						result.Append(Convert.ToChar(12));
						break;
					case 110:
						result.Append(Convert.ToChar(10));
						break;
					case 114:
						result.Append(Convert.ToChar(13));
						break;
					case 116:
						result.Append(Convert.ToChar(9));
						break;
					case 117:
						if ((i < CryptoProvider.GetStringLength(text, 126, 29) - 4))
						{
							byte[] conv = new byte[2];
							conv[0] = (byte) ((SystemHelpers.ParseNumber(ArrayHelper.Substring(text, i + 1, i + 3), NumberStyles.HexNumber, 807, 875) & 0xFF));
							conv[1] = (byte) ((SystemHelpers.ParseNumber(ArrayHelper.Substring(text, i + 3, i + 5), NumberStyles.HexNumber, 107, 39) & 0xFF));
							result.Append(Convert.ToChar(((conv[0] & 0xFF) << 8) | (conv[1] & 0xFF)));
							i += 4;
						}
						else
						{
							// When too few chars follow, the backslash and u are kept literally,
							// as are unknown escapes below.
							result.Append((char) 92);
							result.Append(c);
						}
						break;
					default:
						result.Append((char) 92);
						result.Append(c);
						break;
					}
				}
				else
				{
					// A double quote at the first or last position is dropped, which removes the
					// quotes that string values keep in their buffer.
					if (!((int) c == 34 && (i == 0 || i == CryptoProvider.GetStringLength(text, 1004, 911) - 1)))
					{
						result.Append(c);
					}
				}
			}
			return result.GetText();
		}

		void OpenContainer(bool push, int kind)
		{
			if ((push))
			{
				nesting.Push(kind);
			}
			// The root "json" node is created even when BuildDom is off.
			if ((CurrentNode == null))
			{
				CurrentNode = new XPathNode2(CurrentNode, "json", charCount);
				StartElement("json");
			}
			if ((kind == 2))
			{
				if ((buildDom))
				{
					// Object nodes start unnamed; state 6 names them when the key ends.
					CurrentNode = new XPathNode2(CurrentNode, charCount);
				}
				this.state = 4;
			}
			else
			{
				if ((buildDom))
				{
					CurrentNode = new XPathNode2(CurrentNode, "", charCount);
				}
				StartElement("");
				this.state = 5;
			}
		}

		void CloseNode()
		{
			EndElement(!((CurrentNode == null))?(CurrentNode.GetName()):(BufferDefaults.Empty));
			if ((buildDom))
			{
				// revision records the closing offset; a node joins its parent's children only
				// when it closes, and the root, having no parent, stays current.
				CurrentNode.revision = charCount;
				if ((!((CurrentNode.GetParent() == null))))
				{
					CurrentNode.GetParent().AddChild(CurrentNode);
					CurrentNode = CurrentNode.GetParent();
				}
			}
		}

		void BufferChar(char c)
		{
			tokenBuffer.Append(c);
		}

		/// <summary>
		/// Kind 0 unescapes, emits and stores a value, kind 1 passes whitespace to EmitNumber, and
		/// kind 2 starts an element named by the key; the buffer is cleared in each case.
		/// </summary>
		void FlushToken(int kind)
		{
			switch(kind)
			{
			case 0:
				if ((tokenBuffer.GetLength() > 0))
				{
					string value = Unescape(tokenBuffer.GetText());
					EmitStringValue(value);
					if (!((CurrentNode == null)))
					{
						CurrentNode.attributes.Append(value);
					}
				}
				break;
			case 1:
				if ((tokenBuffer.GetLength() > 0))
				{
					EmitNumber(tokenBuffer.GetText());
				}
				break;
			case 2:
				StartElement(tokenBuffer.GetText());
				break;
			}
			tokenBuffer.SetLength(0);
		}

		bool IsSeparator(char c)
		{
			return ((((((c == (char) ' ') || c == (char) '\t') || c == (char) '\n') || c == (char) '\r') || c == (char) 12) || (IndexOfChar(separators, c, 408, 442) != -1));
		}

		bool IsNumberChar(char c)
		{
			return ((((((c >= (char) '0' && c <= (char) '9') || c == (char) '-') || c == (char) '+') || c == (char) '.') || c == (char) 'e') || c == (char) 'E');
		}

		bool IsTerminator(char c)
		{
			switch(c)
			{
			case ',':
			case '}':
			case ']':
				return true;
			}
			return false;
		}

		void StartElement(string name)
		{
			if ((!buildDom))
			{
				SetOfAttributeValues.AddItem(elementNames, name, 1020, 902);
			}
			EmitKey(name);
		}

		void EndElement(string name)
		{
			if ((!buildDom && elementNames.ItemCount() > 0))
			{
				// Without BuildDom the argument is replaced by the most recent StartElement name.
				name = (string) elementNames.GetAt(elementNames.ItemCount() - 1);
				elementNames.RemoveItemAt(elementNames.ItemCount() - 1);
			}
			EmitText(name);
		}

		new public void EmitStringValue(string value)
		{
			if (!((writer == null)))
			{
				writer.SendBinary(ArrayHelper.ToBytes(value));
			}
		}

		new public void EmitText(string value)
		{
			if (!((writer == null)))
			{
				writer.SendNode(value);
			}
		}

		public override void OnMessage(int code, string message)
		{
			if (!((writer == null)))
			{
				writer.OnStatus(code, message);
			}
		}

		new public void EmitNumber(string value)
		{
			if (!((writer == null)))
			{
				writer.SendFile(value);
			}
		}

		new public void EmitKey(string value)
		{
			if (!((writer == null)))
			{
				writer.SendMarkup(value);
			}
		}

		/// <summary>
		/// The key arguments of these static helpers are ignored.
		/// </summary>
		internal static int IndexOfChar(string text, char value, int key1, int key2)
		{
			return text.IndexOf(value);
		}

		internal static int GetCodePage(Encoding encoding, int key1, int key2)
		{
			return encoding.CodePage;
		}

		internal static void Synchronize(object target, int key1, int key2)
		{
			// The XOR of the keys picks the action: key1 1 and key2 35 give 34, so the monitor is
			// entered, while results other than 34, 35 or 36 do nothing.
			switch (key2 ^ key1)
			{
			case 34:
				System.Threading.Monitor.Enter(target);
				break;
			case 35:
				System.Threading.Monitor.Exit(target);
				break;
			case 36:
				GC.SuppressFinalize(target);
				break;
			}
		}

		internal static bool EnumerateSystemStore(int flags, IntPtr location, IntPtr argument, nsoftware.Sys.Internal.Public.WinSSL.StoreEnumCallbackDelegate callback, int key1, int key2)
		{
			return nsoftware.Sys.Internal.Public.WinSSL.CertEnumSystemStore(flags, location, argument, callback);
		}
	}
}
