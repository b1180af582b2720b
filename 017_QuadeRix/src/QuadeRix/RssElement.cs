/*
 * Represents one node of an RSS document: an ElementList of child RssElements plus a name, a text
 * value kept in Label, an attribute list and a Modified flag. An element is built either from a
 * name and value or from a parsed XmlNode. Its fields are reached through "child@attribute" path
 * strings, and writing through a path creates any missing child. WriteTo serializes recursively:
 * it writes the open tag, the escaped or raw text, each child in turn and the close tag, then
 * clears Modified.
 */
using System;

namespace QuadeRix
{
	internal class RssElement : ElementList
	{
		public const int KindNone = 0;
		public const int KindText = 1;

		/// <summary>
		/// Set by SetPathValue and cleared by WriteTo and Reset.
		/// </summary>
		internal bool Modified;
		/// <summary>
		/// PropertyEntry items, written as key="value" pairs inside the open tag.
		/// </summary>
		internal ElementList Attributes;
		internal ElementList Extras;

		/// <summary>
		/// Zero means Label is XML-escaped on output, and any other value writes it raw; WriteBody
		/// copies the parent's value to every child before writing it.
		/// </summary>
		public int Indent;
		private CDataMySqlProvider.ProviderInfo nameInfo;

		/// <summary>
		/// Rendered or source XML kept by RssItem.
		/// </summary>
		internal string CachedXml;
		public RssElement(string name, string value): base()
		{
			nameInfo = new CDataMySqlProvider.ProviderInfo();
			this.nameInfo.Value = name;
			this.Label = value;
			this.Modified = false;
			this.Attributes = new ElementList();
			this.Extras = new ElementList();
			this.Indent = 0;
		}

		public RssElement(XmlParser parser, XmlNode node, bool deep): base()
		{
			nameInfo = new CDataMySqlProvider.ProviderInfo();
			this.nameInfo.Value = "";
			this.Label = "";
			this.Modified = false;
			this.Attributes = new ElementList();
			this.Extras = new ElementList();
			this.Indent = 0;			
			ReadFrom(parser, node, deep);
		}

		protected internal void ReadFrom(XmlParser parser, XmlNode node, bool deep)
		{			
			// Children of an image or textinput parent get an "image/" or "textInput/" prefix, so
			// their names match the flat paths used by RssChannel.
			this.nameInfo.Value = node.GetPrefix();

			EdiNodeBase parent = node.GetParent();
			if((((parent) is XmlNode) == true) && (TextHelper2.Matches(TransferEventsBase.EncodeValue(((XmlNode)(parent)).GetPrefix(), '\u039C', 903), "image", 296, 287) == true))
				this.nameInfo.Value = "image/" + this.nameInfo.Value;
			else if((((parent) is XmlNode) == true) && (TextHelper2.Matches(((XmlNode)(parent)).GetPrefix(), "textinput", 869, 850) == true))
				this.nameInfo.Value = "textInput/" + this.nameInfo.Value;

			// The node's children list becomes this element's attribute list.
			this.Attributes = node.children;

			EdiNodeBase current = node;			
			// A deep read sizes the buffer from the node's source span, position minus
			// startOffset.
			int capacity = 16;
			if(deep == true)
				capacity = ((XmlNode)(current)).position - ((XmlNode)(current)).startOffset;
			TextBuffer3 buffer = new TextBuffer3(capacity);
			buffer.AppendString(((XmlNode)(current)).text.ToText());
			// When deep, the source text of each child, taken from its endOffset, is appended to
			// Label, so nested markup becomes text rather than child elements; the walk starts at
			// GetOsMajorVersion and follows GetNextSibling.
			if(deep == true)
			{
				EdiNodeBase child = ((XmlNode)(current)).GetOsMajorVersion();
				while(((XmlNode)(child) != null))
				{
					buffer.AppendString(parser.GetTextRange(((XmlNode)(child)).endOffset, ((XmlNode)(child)).version)); 
					child = ((XmlNode)(child)).GetNextSibling();
				}
			}
			this.Label = buffer.ToText();
		}
		
		public string CountNamedChildren(string name)
		{			
			int count = 0;
			for(int i = 0; i < this.GetCount(); i++)
				if(TextHelper2.Matches(((RssElement)(this.GetItem(i))).GetName(), name, 892, 843) == true)
					count++;
			// The count is returned as text, e.g. "2" for two matching children.
			return ((count.ToString() + "") as string);			
		}

		public string GetPathValue(string path)
		{
			// For "enclosure@url" the parts are "enclosure" and "url". A missing child gives "", a
			// missing attribute gives null, and a plain path gives the child's text.
			var parts = EncodingHelper.SplitTextDefault(path, "@");
			object child = this.FindChild(((string[])(parts))[0]);

			string result;
			if((((child) as RssElement == null) == true))
				result = "";
			else if((((string[])(parts)).Length > 1) == true)				
				result = ((RssElement)(child)).GetAttribute(((string[])(parts))[1]);
			else
				result = ((RssElement)(child)).GetValue();
			return result;
		}

		public void SetPathValue(string path, string value)
		{            
			var parts = EncodingHelper.SplitTextDefault(path, "@");
			object child = this.FindChild(((string[])(parts))[0]);
			// A missing child is created with an empty value and appended last, so the order of
			// first writes sets the child order.
			if((((child) == null) == true))
			{
				child = new RssElement(((string[])(parts))[0], "");
				this.Add(((RssElement)(child)));
			}
			if((((string[])(parts)).Length > 1) == true)				
				((RssElement)(child)).SetAttribute(((string[])(parts))[1], value);
			else
				((RssElement)(child)).SetValue(value);
			// Marks this element, not the child, as changed.
			this.Modified = true;
		}
	
		public string GetName()
		{
			return this.nameInfo.Value;
		}

		public string GetValue()
		{
			return this.Label;
		}

		public void SetValue(string value)
		{
			this.Label = value;
		}

		public string GetAttribute(string name)
		{
			object entry = this.FindAttribute(name);
			// Gives null when no attribute key matches.
			return ((((entry) as PropertyEntry == null) == true) ? null :((PropertyEntry)(entry)).Content);
		}
		
		private PropertyEntry FindAttribute(string name)
		{
			for(int i = 0; i < this.Attributes.GetCount(); i++)
				if(TextHelper2.Matches(((PropertyEntry)(this.Attributes.GetAt(i))).GetKey(), name, 170, 157) == true)
					return (PropertyEntry)(this.Attributes.GetAt(i));			
			return null;
		}

		public void SetAttribute(string name, string value)
		{
            var entry = this.FindAttribute(name);
			// A new entry is appended before its key is set; content is written for new and
			// existing entries alike.
			if((((entry) == null) == true))
			{
				entry = new PropertyEntry();
				this.Attributes.Add(((PropertyEntry)(entry)));
				((PropertyEntry)(entry)).Key = name;
			}
			((PropertyEntry)(entry)).Content = value;
		}
		
		public RssElement GetItem(int index)
		{
			object item = ((RssElement)(this.GetAt(index)));
			return ((RssElement)(item));
		}

		public RssElement FindChild(string name)
		{
			// Returns the first child whose name matches; for a name ending in "]", the number
			// after '[' is added to that child's position to pick a later child.
			for(int i = 0; i < this.GetCount(); i++)
			{
				RssElement child = ((RssElement)(this.GetItem(i)));
				if((TextHelper2.Matches((child).GetName(), name, 508, 459) == true))
					return ((RssElement)(child));
				else
					if((TextHelper2.Matches(name, (child).GetName(), 168, 144) == true) && ((MelmeTro.DatabaseOps.GetTemplate.MatchesSuffix(name, "]", 398, '\u0193') == true)))														
						return this.GetItem(i + NumberParser.ParseIntValue(EncodingHelper.Substring(name, name.IndexOf('[') + 1, name.Length - 1), 65, 16));
					
			}
			return null;
		}

		public void WriteOpenTag(TextBuffer3 output)
		{
			if((((TextHelper2.Matches(this.nameInfo.Value, "image/", 152, 160)) == true) || ((TextHelper2.Matches(TransferEventsBase.EncodeValue(this.nameInfo.Value, '*', 49), "textinput/", 821, 781) == true))))
				return;
			output.AppendString("<" + this.nameInfo.Value);
			this.WriteAttributes(output);

			// With text, the tag ends with ">" so the text follows on the same line; with only
			// children, ">\r\n" puts them on new lines; an empty element becomes self-closing.
			if((this.HasContent() == true))
				output.AppendString((this.Label.Length > 0 ? ">" : ">\r\n"));
			else
				output.AppendString("/>\r\n");
		}
		
		public bool HasContent()
		{
			bool result = (this.Label.Length > 0 || this.GetCount() > 0);
			return result;
		}
	
		public void WriteAttributes(TextBuffer3 output)
		{
			for(int i = 0; i < this.Attributes.GetCount(); i++)
			{
				object entry = ((PropertyEntry)(this.Attributes.GetAt(i)));
				
				output.AppendString(" ");
				// A non-empty Prefix2 is written before the key, as prefix:key.
				if(((((PropertyEntry)(entry)).Prefix2).Length > 0))
					output.AppendString(((PropertyEntry)(entry)).Prefix2 + ":");

				output.AppendString(((PropertyEntry)(entry)).Key + "=\""+ EscapeXml(((PropertyEntry)(entry)).Content, true) + "\"");
			}
		}
		
		public void WriteCloseTag(TextBuffer3 output)
		{
			if((((TextHelper2.Matches(this.nameInfo.Value, "image/", 757, 717)) == true) || ((TextHelper2.Matches(TransferEventsBase.EncodeValue(this.nameInfo.Value, '\u0215', 526), "textinput/", 170, 146) == true))))
				return;
			// Mirrors WriteOpenTag, so a self-closing element gets no close tag.
			if((this.HasContent() == true))
				output.AppendString("</" + this.nameInfo.Value +">\r\n");
		}

		public string ToXml()
		{
			// Produces only the body, text and children, without this element's own tags.
			Object buffer = new TextBuffer3();
			this.WriteBody(((TextBuffer3)(buffer)));
			return ((TextBuffer3)(buffer)).ToText();
		}

		public virtual void WriteBody(TextBuffer3 output)
		{
			if((((TextHelper2.Matches(this.nameInfo.Value, "image/", 243, 203)) == true) || ((TextHelper2.Matches(TransferEventsBase.EncodeValue(this.nameInfo.Value, '\u0303', 792), "textinput/", 564, 524) == true))))
				return;
			if((this.HasContent() == true))
			{
				if((this.Indent == 0))
					output.AppendString(EscapeXml(this.Label, false));
				else
					output.AppendString(this.Label);

				for(int i = 0; i < this.GetCount(); i++)
				{
					this.GetItem(i).SetIndent(this.Indent);
					this.GetItem(i).WriteTo(output);
				}
			}
		}
		
		public int GetIndent()
		{
			int result = this.Indent;
			return result;
		}

		public void SetIndent(int indent)
		{
			this.Indent = indent;
		}

		private static string EscapeXml(string text, bool inAttribute)
		{
			string result = null;
			Object buffer = new TextBuffer3();
			// text must not be null, since its Length is read. Only <, > and & are always escaped;
			// a double quote becomes &quot; only inside attribute values, and every other
			// character, whitespace included, is copied.
			int i, length = text.Length;
			char ch;

			for(i = 0; i < length; i++)
			{
				ch = text[i];
				switch(ch)
				{
					case '<' : ((TextBuffer3)(buffer)).AppendString("&lt;"); break;
					case '>': ((TextBuffer3)(buffer)).AppendString("&gt;"); break;
					case '&': ((TextBuffer3)(buffer)).AppendString("&amp;"); break;
					case '"': if((inAttribute == false))
							((TextBuffer3)(buffer)).AppendChar(ch);
						else ((TextBuffer3)(buffer)).AppendString("&quot;"); break;
					case '\r': 
					case '\t':
					case '\n':
					case ' ': ((TextBuffer3)(buffer)).AppendChar(ch); break;
					default: ((TextBuffer3)(buffer)).AppendChar(ch); break;
				}
			}
			result = ((TextBuffer3)(buffer)).ToText();
			return result;
		}

		public void WriteTo(TextBuffer3 output)
		{
			this.WriteOpenTag(output);
			this.WriteBody(output);
			this.WriteCloseTag(output);
			// Cleared after writing, so RssItem treats its cached output as current.
			this.Modified = false;
		}


		public virtual void Reset()
		{
			this.Clear();
			this.Attributes.Clear();
			this.Extras.Clear();
			// An element named item loses its name; other names are kept.
			if((TextHelper2.Matches(this.nameInfo.Value, "item", 90, 109) == true))
				this.nameInfo.Value = "";			
			this.Label = "";
			this.Modified = false;
		}

		public override object Clone()
		{
			// Copying is left to ElementList.Clone.
			object copy = base.Clone();
			return copy;
		}

		internal sealed class ImpersonationHolder
		{
			internal System.Security.Principal.WindowsImpersonationContext impersonation;

			internal ImpersonationHolder()
			{
			}
		}
	}
}
