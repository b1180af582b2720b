/*
 * Reads an OPML file into an XML tree and walks it with the parser's cursor, passing head fields
 * and outline elements to an optional handler. WriteString drives the work: ResetParser prepares
 * the parser, ReadFile loads the file, and ParseDocument checks the opml root, then walks head and
 * body. Each step down is made with ValidateXPath and undone with "..", so every relative lookup
 * depends on the cursor being restored. ReadOutline recurses through nested outlines. A missing
 * opml root raises ConnectionException with code 800.
 */
namespace QuadeRix {
	/// <summary>
	/// OPML parser (OPML 1.0).
	/// </summary>
	internal sealed class OpmlReader : ExpectSession {
		public const int OpmlRootErrorCode = 800; /* <opml></opml> */
		public const int RequiredFieldErrorCode = 801; /* required field */

		/// <summary>
		/// Null when the constructor's handler is not an ITextWriter; events are then dropped.
		/// </summary>
		private ITextWriter handlers;
		private TransportOptions.ContextHolder parserHolder;

		/// <summary>
		/// Creates the OPML parser; the handler receives the head fields and outlines.
		/// </summary>
		public OpmlReader(object handler, object owner) : base(owner) {
			parserHolder = new TransportOptions.ContextHolder();
			parserHolder.Context = null;
			handlers = null;
			// Any other handler object, including null, leaves handlers null, so OnHeadField and
			// OnOutline do nothing.
			if (handler is ITextWriter) {
				handlers = (ITextWriter) handler;
			}
			parserHolder.Context = new XmlParser(null, owner);
		}

		/// <summary>
		/// Cleanup parser
		/// </summary>
		public override void DisposeManaged(bool disposing) {
			if (parserHolder.Context != null) {
				parserHolder.Context.Dispose();
			}
			base.DisposeManaged(disposing);
		}

		/// <summary>
		/// Parse an OPML file.
		/// </summary>
		public void WriteString(string fileName) {
			ResetParser();
			// The tree must be built before ParseDocument navigates it with ValidateXPath.
			parserHolder.Context.SetBuildDom(true);
			parserHolder.Context.ReadFile(fileName);

			ParseDocument();
		}

		/// <summary>
		/// Returns a value of the parsed document.
		/// </summary>
		public string ReadValue(string path) {
			return parserHolder.Context.GetAttributeValueOrNull(path);
		}

		/// <summary>
		/// Reset the parser.
		/// </summary>
		public void Close() {
			ResetParser();
		}

		/// <summary>
		/// Reset XmlParser for new parsing.
		/// </summary>
		private void ResetParser() {
			// Runs before each parse and from Close, so the same reader can parse another file.
			parserHolder.Context.FinalizeParser();
			parserHolder.Context.SetBuildDom(true);
			parserHolder.Context.SetTextCapture(true);
		}

		/// <summary>
		/// Start parsing of OPML file
		/// </summary>
		private void ParseDocument() {
			// Moves the cursor to the document root; IsElement then checks the name of the node
			// the cursor is on.
			parserHolder.Context.ValidateXPath("/");

			if (!IsElement("opml")) {
				throw new ConnectionException(OpmlRootErrorCode, "Missing OPML root element.");
			}

			if (parserHolder.Context.ExistsNode("head")) {
				parserHolder.Context.ValidateXPath("head");

				// Each child of head gives one OnHeadField call, named by the child's GetPrefix
				// value and carrying its text content.
				ElementList children = parserHolder.Context.Ql();
				//Set OPML informations
				for (int i = 0; i < children.GetCount(); i++) {
					XmlNode node = (XmlNode) children.GetItem(i);
					OnHeadField(node.GetPrefix(), node.GetTextContent());
				}

				// Returning to the root is needed before the body lookup, which is relative to the
				// cursor.
				parserHolder.Context.ValidateXPath("..");
			}

			if (parserHolder.Context.ExistsNode("body")) {
				parserHolder.Context.ValidateXPath("body");

				// Children are selected by 1-based position, "[1]" for the first; each step is
				// undone with "..", so the count is read at body each time. Children that are not
				// outline elements are skipped.
				for (int i = 1; i <= parserHolder.Context.Ql().GetCount(); i++) {
					parserHolder.Context.ValidateXPath(Asn1BitString.JoinValues<object, object, object>("[", i, "]", 84, 52));
					if (IsElement("outline")) {
						ReadOutline(0);
					}
					parserHolder.Context.ValidateXPath("..");
				}

				parserHolder.Context.ValidateXPath("..");
			}
		}

		/// <summary>
		/// Recursive call of OPML elements
		/// </summary>
		private void ReadOutline(int level) {
			// Reads the cursor node's attributes: the eight known names go to named strings, and
			// any other attribute is kept only by key in otherAttributes. A known attribute that
			// is absent stays "".
			TextBuffer3 otherAttributes = new TextBuffer3();

			string text = "";
			string type = "";
			string title = "";
			string url = "";
			string xmlUrl = "";
			string htmlUrl = "";
			string created = "";
			string description = "";

			// Store the element attributes
			for (int i = 0; i < parserHolder.Context.attributes.GetCount(); i++) {
				PropertyEntry attribute = (PropertyEntry) parserHolder.Context.attributes.GetAt(i);

				if (TextHelper2.Matches<string, string>(attribute.GetKey(), "text", 60, 11)) {
					text = attribute.GetContent();
				} else if (TextHelper2.Matches<string, string>(attribute.GetKey(), "type", 764, 715)) {
					type = attribute.GetContent();
				} else if (TextHelper2.Matches<string, string>(attribute.GetKey(), "title", 410, 429)) {
					title = attribute.GetContent();
				} else if (TextHelper2.Matches<string, string>(attribute.GetKey(), "url", 747, 732)) {
					url = attribute.GetContent();
				} else if (TextHelper2.Matches<string, string>(attribute.GetKey(), "xmlUrl", 812, 795)) {
					xmlUrl = attribute.GetContent();
				} else if (TextHelper2.Matches<string, string>(attribute.GetKey(), "htmlUrl", 98, 85)) {
					htmlUrl = attribute.GetContent();
				} else if (TextHelper2.Matches<string, string>(attribute.GetKey(), "created", 599, 608)) {
					created = attribute.GetContent();
				} else if (TextHelper2.Matches<string, string>(attribute.GetKey(), "description", 54, 1)) {
					description = attribute.GetContent();
				} else {
					if (otherAttributes.Capacity > 0) {
						otherAttributes.AppendString(",");
					}
					otherAttributes.AppendString(attribute.GetKey());
				}
			}

			// The event goes out before the children are visited, so a parent outline is always
			// reported before its nested ones, whose level is one higher; body children are level
			// 0.
			OnOutline(level, text, type, title, url, xmlUrl, htmlUrl, created, description, otherAttributes.ToText());

			for (int i = 1; i <= parserHolder.Context.Ql().GetCount(); i++) {
				parserHolder.Context.ValidateXPath(Asn1BitString.JoinValues<object, object, object>("[", i, "]", 465, 433));
				if (IsElement("outline")) {
					ReadOutline(level + 1);
				}
				parserHolder.Context.ValidateXPath("..");
			}
		}

		/// <summary>
		/// Returns the element's mandatory attribute value.
		/// </summary>
		private string GetRequiredValue(string name, bool required) {
			// Reads the text of child element name and restores the cursor; a missing child gives
			// "" unless required is true, when code 801 is thrown.
			string value;
			if (parserHolder.Context.ExistsNode(name)) {
				parserHolder.Context.ValidateXPath(name);
				value = parserHolder.Context.GetNodeTextCache();
				parserHolder.Context.ValidateXPath("..");
			} else {
				if (required) {
					throw new ConnectionException(RequiredFieldErrorCode, TransferPump.ReplaceText<string, string, string>("Missing required field \"", name, "\".", 'ϡ', 'Ϫ'));
				}
				value = "";
			}
			return value;
		}

		/// <summary>
		/// Check if the current element has the given name.
		/// </summary>
		private bool IsElement(string name) {
			// Used to match opml at the root and outline among the children of body and of each
			// outline.
			return TextHelper2.Matches<string, string>(parserHolder.Context.GetNodeLocalName(), name, 657, 678);
		}

		/* 
		 * Events passed to the handler.
		 */

		/// <summary>
		/// Add information to the OPML header
		/// </summary>
		protected internal void OnHeadField(string name, string value) {
			if (handlers != null) {
				handlers.OnPair(name, value);
			}
		}

		/// <summary>
		/// Add an outline
		/// </summary>
		protected internal void OnOutline(int level, string text, string type, string title, string url, string xmlUrl, string htmlUrl, string created, string description, string otherAttributes) {
			if (handlers != null) {
				handlers.OnRecord(level, text, type, title, url, xmlUrl, htmlUrl, created, description, otherAttributes);
			}
		}

		internal static string SliceFrom<T0>(T0 text, int start, int key1, int key2) where T0 : class
		{
			// key1 and key2 do not affect the result; text must be a string or the cast throws,
			// and a start past its length makes Substring throw ArgumentOutOfRangeException.
			return ((string)(object)text).Substring(start);
		}

		/// <summary>The keys select the clock: 7 (their exclusive or) for universal time, else local time.</summary>
		internal static System.DateTime GetTimestamp(int key1, int key2)
		{
			// For example, keys 3 and 4 give 3 ^ 4 = 7, so UtcNow; keys 3 and 3 give 0, so Now.
			return (key1 ^ key2) == 7 ? System.DateTime.UtcNow : System.DateTime.Now;
		}
	}
}
