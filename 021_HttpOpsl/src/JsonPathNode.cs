/*
 * Builds a tree of named or positional nodes, where each node keeps a parent reference and a
 * doubly linked list of children, and resolves path queries against that tree. AddChild appends
 * through InsertAfter, which keeps a per-node child count in state.Start; the index checks in both
 * finders rely on that count. FindByQuery walks tokens from a StringTokenizer with one-based
 * numeric selectors unless zeroBased is set, while FindBySelector uses zero-based indexes. Both
 * recurse into the matched child while tokens remain and store the resolved position in Offset,
 * which GetLabel and GetJsonPath print for unnamed nodes.
 */
namespace HttpOpsl {
	internal sealed class JsonPathNode : EncodedValueBase {

		/// <summary>
		/// Sibling links within the parent's child list, whose ends are Head and Tail.
		/// </summary>
		private JsonPathNode previous;
		private JsonPathNode next;

		internal TextBuilder2 Segments;
		internal int Index;
		internal int Depth3;
		internal int StartIndex;
		private string name;
		/// <summary>
		/// Buffer holds the parent node, Start counts inserted children, and Length holds the value
		/// given to SetLevel.
		/// </summary>
		private FirewallSettings.FirewallEntry state;

		public JsonPathNode() 
		{
			this.state = new FirewallSettings.FirewallEntry();
			this.Segments = new TextBuilder2();
			this.state.Start = 0;
			this.name = "";
			this.Offset = 0;
			this.state.Length = 0;
		}

		public JsonPathNode(JsonPathNode parent, int index) : this(parent, "", index) {
		}

		/// <summary>
		/// The parent is only recorded here, so the node does not join the parent's child list
		/// until AddChild is called.
		/// </summary>
		public JsonPathNode(JsonPathNode parent, string label, int index) 
		{
			this.state = new FirewallSettings.FirewallEntry();
			this.Segments = new TextBuilder2();
			this.state.Start = 0;
			this.name = "";
			this.Offset = 0;
			this.state.Length = 0;
			this.name = label;
			this.state.Buffer = parent;
			this.Index = index;
			this.StartIndex = index;
		}

		public void SetLevel(int level) {
			this.state.Length = level;
		}

		public string GetName() {
			return this.name;
		}

		public void SetName(string value) {
			this.name = value;
		}

		/// <summary>
		/// Unnamed nodes are shown by position, so their Offset must be set by a finder first.
		/// </summary>
		private string GetSegment() {
			if (this.name.Length <= 0) {
				return "[" + this.Offset + "]";
			}
			return this.name;
		}

		public string GetPath(bool json) {
			if (json)
				return GetJsonPath();
			else
				return GetLabel();
		}

		/// <summary>
		/// Recurses up through parents, so a root named json with child items and an unnamed
		/// grandchild at Offset 2 gives /json/items/[2].
		/// </summary>
		public string GetLabel() {
			string prefix = "";
			if (this.state.Buffer != null) 
				prefix = this.state.Buffer.GetLabel();
			return prefix + "/" + GetSegment();
		}

		private string GetJsonSegment() {
			
			if (this.name.Length > 0) {
				
				// A node named json prints as $, so the same chain gives $['items'][2].
				if (this.name == "json")
					return "$";
				else
					return "['" + this.name +"']";
			}
			
			return "[" + this.Offset +"]";
		}

		public string GetJsonPath() 
		{
			string prefix = "";
			if (this.state.Buffer != null)
				prefix = this.state.Buffer.GetJsonPath();
			return prefix + GetJsonSegment();
		}

		/// <summary>
		/// Returns the parent stored in state.Buffer.
		/// </summary>
		public JsonPathNode GetOsMajorVersion() 
		{
			return this.state.Buffer;
		}

		/// <summary>
		/// Each copy is parentless and carries only name, Index and buffer text; Offset and
		/// grandchildren are not copied.
		/// </summary>
		public BracketList ToNodeList() 
		{
			BracketList list = new BracketList(this.state.Start);
			for (JsonPathNode node = this.Head; node != null; node = node.next) 
			{
				JsonPathNode copy = new JsonPathNode(null, node.name, node.Index);
				copy.SetPath(node.GetBufferText());
				list.Add(copy);
			}
			return list;
		}

		public JsonPathNode FindByQuery(StringTokenizer tokens, bool matchSelf, bool zeroBased)
		{
			JsonPathNode node = null;
			string text = tokens.NextToken();
			int index = 0;
			int offset = 0;
			string selector = "";

			// ".." moves to the parent with no name check.
			if (text == ".") {
				node = this;
			}
			else if (text == "..") 
			{
				node = this.state.Buffer;
			}
			else {
				
				// Splits "item[3]" into text "item" and selector "3".
				if ((index = text.IndexOf('[')) > -1) 
				{
					offset = text.IndexOf(']', index);
					selector = CertificateCodec.Substring(text, index + 1, offset).Trim();
					text = CertificateCodec.Substring(text, 0, index).Trim();
				}

				if (selector.Length > 0 && this.Head != null) 
				{
					if (IsNumber(selector)) 
					{
						index = ParseNumber(selector);
						if (zeroBased)
							index ++;

						// The bound is the total child count, not the number of children matching
						// text.
						if (index < 1 || index > this.state.Start)
							return null;

						if (!matchSelf) 
						{
							// With children a, b, a and query a[2], the count reaches 0 on the
							// second a, which is returned.
							for (node = this.Head; node != null; node = node.next) 
							{
								if (node.Matches(text))
									index --;

								if (index == 0)
									break;
							}

							// Offset keeps the selector as written, so a zero-based [0] stores 0
							// even though index became 1.
							if (node != null)
								node.Offset = ParseNumber(selector);
						} 
						
						else {

							// When matching self, only the first position is allowed, and the node
							// is resolved further down.
							if (index != 1)
								return null;
						}
					} 
					
					else if (selector.StartsWith("last()")) {

						offset = 0;
						
						// Parses "last()-n"; an empty n passes IsNumber and parses as 0.
						if ((index = selector.IndexOf('-')) > -1) 
						{
							string rest = CertificateCodec.SubstringFrom(selector, index + 1).Trim();
							
							if (IsNumber(rest))
								offset = ParseNumber(rest);
							else
								return null;
						}

						// When matching self, no child is searched.
						node = matchSelf ? null : this.Tail;

						// With children a, b, a, c and a[last()-1], the walk skips c, counts down
						// on the second a, stops at the first a, and Offset becomes 4-1=3.
						int last = this.state.Start - offset;
						for (; node != null; node = node.previous) 
						{
							if (node.Matches(text)) {
								if (offset == 0) break;
								offset --;
							}
						}

						if (node != null)
							node.Offset = last;
					} 
					
					else
						return null;
				} 
				
				else if (!matchSelf) 
				{
					for (node = this.Head; node != null; node = node.next)
					{
						if (node.Matches(text))
							break;
					}
				}
			}

			// The current node wins when it matches, overriding any child found above.
			if (matchSelf && this.Matches(text))
				node = this;

			// Deeper tokens are always matched against children, never self.
			if (tokens.HasMoreTokens() && node != null)
				return node.FindByQuery(tokens, false, zeroBased);
			else
				return node;
		}

		public JsonPathNode FindBySelector(CertificatesFilter filter) 
		{
			JsonPathNode node = null;
			string text = filter.w();
			int index = 0;
			int offset = 0;
			string selector = "";

			if (text == "@" || text == "$")
			{
				node = this;
			}
			else if (text == "..") 
			{
				// Moving to a parent is not supported here.
				return null;
			}
			else {

				if ((index = text.IndexOf("[")) > -1) 
				{
					offset = text.IndexOf("]", index);
					selector = CertificateCodec.Substring(text, index + 1, offset).Trim();
					text = CertificateCodec.Substring(text, 0, index).Trim();
				}

				if (selector.Length > 0 && this.Head != null) 
				{
					if (IsNumber(selector)) 
					{
						index = ParseNumber(selector);

						// Indexes here are zero-based, from 0 to child count minus one.
						if (index < 0 || index >= this.state.Start)
							return null;
					
						// The count drops below 0 on the (n+1)th match, so a[1] with children a,
						// b, a returns the second a.
						for (node = this.Head; node != null; node = node.next) 
						{
							if (node.Matches(text))
								index --;

							if (index < 0)
								break;
						}

						if (node != null)
							node.Offset = ParseNumber(selector);
					} 
					
					else if (selector.StartsWith("last()")) {

						offset = 0;
						
						if ((index = selector.IndexOf("-")) > -1) 
						{
							string rest = CertificateCodec.SubstringFrom(selector, index + 1).Trim();
							
							if (IsNumber(rest))
								offset = ParseNumber(rest);
							else
								return null;
						}

						node = this.Tail;

						// Reads the count through the tail's parent, which is this node when
						// children were added through AddChild.
						int last = node.state.Buffer.state.Start - offset;
						for (; node != null; node = node.previous) 
						{
							if (node.Matches(text)) {
								if (offset == 0) break;
								offset --;
							}
						}

						if (node != null)
							node.Offset = last;
					} 
					
					else
						return null;
				} 
				
				else
				{
					for (node = this.Head; node != null; node = node.next)
					{
						if (node.Matches(text))
							break;
					}
				}
			}

			if (filter.A() && node != null) {
				return node.FindBySelector(filter);
			} else
				return node;
		}

		public bool Matches(string value) 
		{
			// An empty name or "*" matches any node.
			if (value.Length == 0 || value == "*")
				return true;

			return CertificateCodec.EqualsIgnoreCase(this.name, value);
		}

		/// <summary>
		/// Returns true for an empty string.
		/// </summary>
		private static bool IsNumber(string value) 
		{
			for (int i = 0; i < value.Length; i++) 
			{
				if (!char.IsDigit(value[i]))
					return false;
			}
			return true;
		}

		private static int ParseNumber(string value) 
		{
			int result = 0;
			for (int i = 0; i < value.Length; i++) 
			{
				result = result * 10 + (value[i] - '0');
			}
			return result;
		}

		public void AddChild(JsonPathNode child) 
		{
			child.state.Buffer = this;
			this.InsertAfter(this.Tail, child);
		}

		private void InsertAfter(JsonPathNode after, JsonPathNode child) 
		{
			// Every insert raises the count, including the front insertion below.
			this.state.Start ++;

			// With no list yet, or no anchor, the child goes to the front.
			if (this.Head == null || this.Tail == null || after == null) 
				this.AddFirst(child);
			else 
			{
				JsonPathNode following = after.next;
				after.next = child;
				child.previous = after;
				child.next = following;
				// Inserting after the last node moves Tail.
				if (following == null) {
					this.Tail = child;
				}
			}
		}

		private void AddFirst(JsonPathNode child) 
		{
			if (this.Head == null) 
			{
				this.Tail = (this.Head = child);
				child.next = null;
				child.previous = null;
				return;
			}
			child.next = this.Head;
			this.Head.previous = child;
			this.Head = child;
		}

		public string GetBufferText() 
		{
			return this.Segments.ToText();
		}

		public void SetPath(string value) 
		{
			// Replaces the buffer contents rather than appending.
			this.Segments.TruncateTo(0);
			this.Segments.Append(value);
		}

		public override object Clone() 
		{
			// MemberwiseClone is shallow, so the clone shares state, Segments and sibling links
			// with the original.
			return this.MemberwiseClone();
		}
	}
}
