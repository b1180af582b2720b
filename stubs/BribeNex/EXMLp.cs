// Stand-in for nsoftware.BribeNex.EXMLp, the push XML parser of a third-party component vendor
// (not available from NuGet or Debian). Only the members the FormulaEngine parts call: If (reset),
// J (configuration setting), s (validation flag), F (feed input), Y (attribute value by name),
// IM, W, K, T (attribute count, prefix, local name, value). Input is fed in pieces; each complete
// tag or text run raises the events of IEXMLpEvents as the parts handle them: EmptyElement at an
// element's start, StartElement at its end, ReceiveBinary with the UTF-8 bytes of text content.
// Names, attributes and entities are read with System.Xml.
namespace nsoftware.BribeNex
{
	internal class EXMLp
	{
		private readonly IEXMLpEvents events;
		private readonly System.Text.StringBuilder pending = new System.Text.StringBuilder();
		private readonly System.Collections.Generic.List<string[]> attributes = new System.Collections.Generic.List<string[]>();
		private readonly System.Collections.Generic.List<System.Collections.Generic.Dictionary<string, string>> scopes = new System.Collections.Generic.List<System.Collections.Generic.Dictionary<string, string>>();
		private readonly System.Collections.Generic.List<string> open = new System.Collections.Generic.List<string>();

		public EXMLp(IEXMLpEvents events)
		{
			this.events = events;
		}

		public void If()
		{
			pending.Length = 0;
			attributes.Clear();
			scopes.Clear();
			open.Clear();
		}

		public void J(string setting)
		{
		}

		public void s(bool validate)
		{
		}

		public void F(string text)
		{
			pending.Append(text);
			while (pending.Length > 0)
			{
				string input = pending.ToString();
				if (input[0] != '<')
				{
					int next = input.IndexOf('<');
					if (next < 0) return;
					RaiseText(input.Substring(0, next));
					pending.Remove(0, next);
					continue;
				}
				int end = TagEnd(input);
				if (end < 0) return;
				string tag = input.Substring(0, end + 1);
				pending.Remove(0, end + 1);
				RaiseTag(tag);
			}
		}

		public string Y(string name)
		{
			// An attribute is found by its qualified name first, then by its local name (r:id as id).
			foreach (string[] attribute in attributes)
				if ((attribute[0].Length > 0 ? attribute[0] + ":" + attribute[1] : attribute[1]) == name) return attribute[2];
			foreach (string[] attribute in attributes)
				if (attribute[1] == name && attribute[0] != "xmlns") return attribute[2];
			return "";
		}

		public int IM()
		{
			return attributes.Count;
		}

		public string W(int index)
		{
			return attributes[index][0];
		}

		public string K(int index)
		{
			return attributes[index][1];
		}

		public string T(int index)
		{
			return attributes[index][2];
		}

		private static int TagEnd(string input)
		{
			string close = input.StartsWith("<!--") ? "-->" : input.StartsWith("<![CDATA[") ? "]]>" : input.StartsWith("<?") ? "?>" : null;
			if (close != null)
			{
				int at = input.IndexOf(close, System.StringComparison.Ordinal);
				return at < 0 ? -1 : at + close.Length - 1;
			}
			char quote = '\0';
			for (int i = 1; i < input.Length; i++)
			{
				char c = input[i];
				if (quote != '\0') { if (c == quote) quote = '\0'; }
				else if (c == '"' || c == '\'') quote = c;
				else if (c == '>') return i;
			}
			return -1;
		}

		private void RaiseText(string text)
		{
			using (System.Xml.XmlReader reader = System.Xml.XmlReader.Create(new System.IO.StringReader("<x>" + text + "</x>")))
			{
				reader.Read();
				string value = reader.ReadElementContentAsString();
				if (value.Length > 0) events.ReceiveBinary(System.Text.Encoding.UTF8.GetBytes(value));
			}
		}

		private void RaiseTag(string tag)
		{
			if (tag.StartsWith("<!--"))
				events.Comment(tag.Substring(4, tag.Length - 7));
			else if (tag.StartsWith("<![CDATA["))
				events.ReceiveBinary(System.Text.Encoding.UTF8.GetBytes(tag.Substring(9, tag.Length - 12)));
			else if (tag.StartsWith("<?xml "))
				events.XmlDeclaration(ReadAttributes("<x " + tag.Substring(6, tag.Length - 8) + "/>", "version"));
			else if (tag.StartsWith("<?"))
			{
				string body = tag.Substring(2, tag.Length - 4);
				int space = body.IndexOf(' ');
				events.ProcessingInstruction(space < 0 ? body : body.Substring(0, space), space < 0 ? "" : body.Substring(space + 1));
			}
			else if (tag.StartsWith("<!"))
			{
			}
			else if (tag.StartsWith("</"))
			{
				string name = tag.Substring(2, tag.Length - 3).Trim();
				if (open.Count > 0 && open[open.Count - 1] == name) open.RemoveAt(open.Count - 1);
				RaiseEnd(name, false);
			}
			else
			{
				bool isEmpty = tag.EndsWith("/>");
				string name = System.Xml.XmlConvert.VerifyName(tag.Substring(1, tag.Length - (isEmpty ? 3 : 2)).Trim().Split(' ', '\t', '\r', '\n')[0]);
				ReadAttributes(isEmpty ? tag : tag.Substring(0, tag.Length - 1) + "/>", null);
				System.Collections.Generic.Dictionary<string, string> scope = new System.Collections.Generic.Dictionary<string, string>();
				foreach (string[] attribute in attributes)
				{
					if (attribute[0] == "xmlns") scope[attribute[1]] = attribute[2];
					else if (attribute[0].Length == 0 && attribute[1] == "xmlns") scope[""] = attribute[2];
				}
				scopes.Add(scope);
				events.EmptyElement(NamespaceOf(name), LocalName(name), name, isEmpty);
				if (isEmpty) RaiseEnd(name, true);
				else open.Add(name);
			}
		}

		private void RaiseEnd(string name, bool isEmpty)
		{
			string namespaceUri = NamespaceOf(name);
			if (scopes.Count > 0) scopes.RemoveAt(scopes.Count - 1);
			events.StartElement(namespaceUri, LocalName(name), name, isEmpty);
		}

		private string ReadAttributes(string tag, string wanted)
		{
			attributes.Clear();
			string found = "";
			// The tag is read with its own prefixes bound, so System.Xml accepts it without the
			// declarations of the enclosing elements.
			System.Xml.NameTable names = new System.Xml.NameTable();
			System.Xml.XmlNamespaceManager namespaces = new System.Xml.XmlNamespaceManager(names);
			foreach (System.Text.RegularExpressions.Match prefix in System.Text.RegularExpressions.Regex.Matches(tag, @"[\s<]([\w.-]+):[\w.-]+"))
				if (prefix.Groups[1].Value != "xmlns" && prefix.Groups[1].Value != "xml" && namespaces.LookupNamespace(prefix.Groups[1].Value) == null)
					namespaces.AddNamespace(prefix.Groups[1].Value, "urn:" + prefix.Groups[1].Value);
			System.Xml.XmlParserContext context = new System.Xml.XmlParserContext(names, namespaces, null, System.Xml.XmlSpace.None);
			System.Xml.XmlReaderSettings settings = new System.Xml.XmlReaderSettings();
			settings.ConformanceLevel = System.Xml.ConformanceLevel.Fragment;
			using (System.Xml.XmlReader reader = System.Xml.XmlReader.Create(new System.IO.StringReader(tag), settings, context))
			{
				reader.Read();
				while (reader.MoveToNextAttribute())
				{
					string prefix = reader.Prefix;
					string localName = reader.LocalName;
					attributes.Add(new string[] { prefix, localName, reader.Value });
					if (reader.Name == wanted) found = reader.Value;
				}
			}
			return found;
		}

		private string NamespaceOf(string name)
		{
			int colon = name.IndexOf(':');
			string prefix = colon < 0 ? "" : name.Substring(0, colon);
			for (int i = scopes.Count - 1; i >= 0; i--)
			{
				string uri;
				if (scopes[i].TryGetValue(prefix, out uri)) return uri;
			}
			return "";
		}

		private static string LocalName(string name)
		{
			int colon = name.IndexOf(':');
			return colon < 0 ? name : name.Substring(colon + 1);
		}
	}
}
