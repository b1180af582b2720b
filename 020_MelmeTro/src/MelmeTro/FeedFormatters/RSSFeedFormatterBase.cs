/*
 * Builds RSS 2.0 XML from the item in _Item and appends it to the shared _Output buffer. RssStart
 * writes the XML declaration and the opening rss tag with its fixed namespace declarations. It
 * then lets DeclareNamespaces add one xmlns for each further prefix in the item's attribute names,
 * opens the channel and returns everything buffered so far, so _Item must be set before it runs.
 * SerializeRssElement then appends one known RSS element per call, built by the
 * SerializeXMLElement overloads and EscapeString. RssEnd only returns the closing tags.
 */
using System;
using System.Security;
using System.Web;
using Formattersu;
using MelmeTro;
using MelmeTro.ItemFormatters;

namespace MelmeTro.FeedFormatters
{
	public class RSSFeedFormatterBase
	{
		protected internal RSBItem _Item;
		/// <summary>
		/// Maps each prefix already declared to its xmlns text; a prefix present here is not
		/// declared again.
		/// </summary>
		protected internal KeyedTable _Namespaces = new KeyedTable();
		protected internal TextBuilder _Output = new TextBuilder();
		/// <summary>
		/// HTML table that BuildDescription extends with one row per attribute value.
		/// </summary>
		protected internal string defDescr = "<table><tr><th>Name</th><th>Value</th></tr>";

		/// <summary>
		/// Walks the item's attribute names in sorted order and takes the text before the first
		/// colon as a prefix, so 'dc:creator' yields 'dc'. A prefix other than rss that is not yet
		/// recorded is declared with the item's namespace URI if it has one, or with the anonymous
		/// URI otherwise. Names without a colon only need the x prefix, which is declared once.
		/// </summary>
		internal void DeclareNamespaces()
		{
			string[] names = _Item.ListAttrs();
			names = MelmeTro.core.Utilities.Sort(names);
			for (int i = 0; i < names.Length; i++)
			{
				string name = names[i];
				int pos = name.IndexOf(':');
				if (pos != -1)
				{
					string prefix = name.Substring(0, pos);
					if (prefix != "rss" && _Namespaces.GetValue(prefix) == null)
					{
						string strNamespace = _Item.GetNamespace(prefix);
						if (strNamespace != null)
						{
							// Combine runs before xmlnsDecl is read; the declaration is both
							// recorded under the prefix and written to the output.
							sp.Combine(prefix, strNamespace);
							_Namespaces.SetValue(prefix, sp.xmlnsDecl);
							_Output.AppendString(" " + sp.xmlnsDecl);
						}
						else
						{
							_Namespaces.SetValue(prefix, "xmlns:" + prefix + "=\"http://www.melmetro.com/ns?BeldeVio/v1/anonymous/\"");
							_Output.AppendString(" xmlns:" + prefix + "=\"http://www.melmetro.com/ns?BeldeVio/v1/anonymous/\"");
						}
					}

				}
				else
				{
					if (_Namespaces.GetValue("x") == null)
					{
						_Namespaces.SetValue("x", "xmlns:x=\"http://www.melmetro.com/ns?BeldeVio/v1/anonymous/\"");
						_Output.AppendString(" xmlns:x=\"http://www.melmetro.com/ns?BeldeVio/v1/anonymous/\"");
					}
				}
			}
		}

		public bool genGUID = true;
		/// <summary>
		/// Set to true by the guid branch of SerializeRssElement.
		/// </summary>
		public bool foundGUID = false;
		public bool foundTitle = false;
		public bool foundUpdated = false;
		public bool foundDesc = false;
		public bool isChannelItem = false;
		public bool genDescr = true;

		/// <summary>
		/// True for any non-null, non-empty string; SerializeXMLElement leaves out attributes that
		/// fail this check.
		/// </summary>
		public static bool IsValdXMLAttrValue(string value)
		{
			return !(string.IsNullOrEmpty(value));
		}

		public string RssStart()
		{
			_Output.AppendString("<?xml version=\"1.0\" encoding=\"UTF-8\"?>");
			_Output.AppendString("<rss version=\"2.0\" ");
			_Output.AppendString("");
			_Output.AppendString("xmlns:ls=\"http://www.microsoft.com/schemas/rss/core/2005\" ");
			// Recording rsb, x, ls and media here keeps DeclareNamespaces from writing
			// declarations for those prefixes.
			_Namespaces.SetValue("rsb", "xmlns:rsb=\"http://www.melmetro.com/ns?BeldeVio/v1\"");
			_Output.AppendString("xmlns:x=\"http://www.melmetro.com/ns?BeldeVio/v1/anonymous/\" ");
			_Namespaces.SetValue("x", "xmlns:x=\"http://www.melmetro.com/ns?BeldeVio/v1/anonymous/\"");
			_Namespaces.SetValue("ls", "xmlns:ls=\"http://www.microsoft.com/schemas/rss/core/2005");
			_Namespaces.SetValue("media", "xmlns:media=\"http://search.yahoo.com/mrss/");
			_Output.AppendString("xmlns:media=\"http://search.yahoo.com/mrss/\" ");
			DeclareNamespaces();
			_Output.AppendString(">\n");
			_Output.AppendString("<channel>\n");
			string tmp = _Output.ToString();
			return tmp;
		}

		/// <summary>
		/// Returns null for null. Characters above 127 become decimal references, so 'é' (233)
		/// becomes '&amp;#233;', and the five XML special characters become entity references. Tab,
		/// LF and CR bypass the switch, and every other character is copied unchanged.
		/// </summary>
		public static string EscapeString(string s)
		{
			if (s == null)
			{
				return null;
			}
			TextBuilder w = new TextBuilder(s.Length);
			for (int i = 0; i < s.Length; i++)
			{
				char ch = s[i];

				if (ch > 127)
				{
					w.AppendString("&#" + (int)ch + ";");
				}
				else
				{
					if (ch >= 32 || ch != '\t' && ch != '\n' && ch != '\r')
					{
						switch (ch)
						{
							case '<':
								w.AppendString("&lt;");
								break;
							case '>':
								w.AppendString("&gt;");
								break;
							case '\'':
								w.AppendString("&apos;");
								break;
							case '"':
								w.AppendString("&quot;");
								break;
							case '&':
								w.AppendString("&amp;");
								break;
							case '=':
								{
									w.AppendChar(ch);
									break;
								}
							default:
								w.AppendChar(ch);
								break;
						}
					}
					else
					{
						w.AppendChar(ch);
					}
				}
			}
			return w.ToString();
		}

		/// <summary>
		/// Collects every value of a possibly repeated attribute in index order; the list is empty
		/// when the item has none.
		/// </summary>
		public JsonArrayList GetAttribute(string name)
		{
			JsonArrayList atts = new JsonArrayList();
			for (int i = 0; i < _Item.GetAttrCount(name); i++)
			{
				atts.Add(_Item.GetAttr(name, i));
			}
			return atts;
		}

		protected internal string SerializeXMLElement(string name, string value, string[] attrName, string[] attrVal)
		{
			string tmp = SerializeXMLElement(name, value, true, attrName, attrVal);
			return tmp;
		}

		protected internal string SerializeXMLElement(string name, string value)
		{
			string[] Oops = null;
			string[] Oops2 = null;
			string tmp = SerializeXMLElement(name, value, Oops, Oops2);
			return tmp;
		}

		/// <summary>
		/// Converts both lists to string arrays. Prefixing with an empty string turns a null item
		/// into an empty string, which the attribute check then drops.
		/// </summary>
		protected internal string SerializeXMLElement(string name, string value, JsonArrayList attrNames, JsonArrayList attrVals)
		{
			string[] s = new string[attrNames.CountItems()];  
			string[] s2 = new string[attrVals.CountItems()]; 
			
			for (int i = 0; i < s.Length; i++)
			{
				s[i] = "" + attrNames.ReadItem(i);
			}
			for (int i = 0; i < s2.Length; i++)
			{
				s2[i] = "" + attrVals.ReadItem(i);
			}
			
			string tmp = SerializeXMLElement(name, value, s, s2);
			return tmp;
		}

		/// <summary>
		/// Attributes are paired by index, so attrVal must be at least as long as attrName. An
		/// empty value gives a self-closing tag. Otherwise the value is escaped with
		/// SecurityElement.Escape or, when escapeValue is false, wrapped unescaped in a CDATA
		/// section. For example, name guid, value abc and isPermaLink false give &lt;guid
		/// isPermaLink="false"&gt;abc&lt;/guid&gt; plus a newline.
		/// </summary>
		protected internal string SerializeXMLElement(string name, string value, bool escapeValue, string[] attrName, string[] attrVal)
		{
			string tmp = "<" + name;
			if (attrName != null)
			{
				for (int i = 0; i < attrName.Length; i++)
				{

					if (IsValdXMLAttrValue(attrVal[i]))
					{
						tmp = tmp + " " + attrName[i] + "=\"" + EscapeString(attrVal[i]) + "\"";
					}

				}
			}
			if (value == "")
			{
				tmp = tmp + "/>";
			}
			else
			{
				tmp = tmp + ">";
				if (escapeValue)
				{
					tmp = tmp + SecurityElement.Escape(value);
				}
				else
				{
					tmp = tmp + "<![CDATA[\n" + value + "\n]]>\n";
				}
				tmp = tmp + "</" + name + ">\n";
			}
			return tmp;

		}

		/// <summary>
		/// Adds a row for each value of the named attribute; the name is written as is, while each
		/// value goes through EscapeString.
		/// </summary>
		protected internal void BuildDescription(string name)
		{
			JsonArrayList atts = GetAttribute(name);
			for (int i = 0; i < atts.CountItems(); i++)
			{

				string attval = (string)atts.ReadItem(i);
				defDescr = defDescr + "<tr><td>" + name + "</td><td>" + EscapeString(attval) + "</td></tr>";
			}
		}

		SplitNamespace sp = new SplitNamespace();
		/// <summary>
		/// Writes the element for one lower-case RSS name, using the first value of the
		/// rss:-prefixed attribute. It returns false for names it does not handle, so the caller
		/// can deal with them. Lower-case names are mapped to the RSS spelling, so 'lastbuilddate'
		/// becomes lastBuildDate.
		/// </summary>
		public bool SerializeRssElement(string name)
		{
			JsonArrayList atts = GetAttribute("rss:" + name);
			string value = (string)atts.ReadItem(0);
			bool serialized = false;

			if ("title".Equals(name) || "link".Equals(name) || "generator".Equals(name) || "language".Equals(name)
				|| "copyright".Equals(name) || "ttl".Equals(name))
			{
				serialized = true;
				_Output.AppendString(SerializeXMLElement(name, value));
			}
			else if ("description".Equals(name))
			{
				serialized = true;
				// The presence of a _cdata_description attribute, with any value, selects CDATA
				// output.
				bool escapeValue = _Item.GetAttr("_cdata_description") != null ? false : true;
				_Output.AppendString(SerializeXMLElement("description", value, escapeValue, null, null));
			}
			else if ("managingeditor".Equals(name))
			{
				serialized = true;
				_Output.AppendString(SerializeXMLElement("managingEditor", value));
			}
			else if ("webmaster".Equals(name))
			{
				serialized = true;
				_Output.AppendString(SerializeXMLElement("webMaster", value));
			}
			else if ("pubdate".Equals(name))
			{
				serialized = true;
				_Output.AppendString(SerializeXMLElement("pubDate", value));
			}
			else if ("lastbuilddate".Equals(name))
			{
				serialized = true;
				_Output.AppendString(SerializeXMLElement("lastBuildDate", value));
			}
			else if ("textinput".Equals(name))
			{
				serialized = true;
				_Output.AppendString(SerializeXMLElement("textInput", value));
			}
			else if ("skiphours".Equals(name))
			{
				serialized = true;
				_Output.AppendString(SerializeXMLElement("skipHours", value));
			}
			else if ("skipdays".Equals(name))
			{
				serialized = true;
				_Output.AppendString(SerializeXMLElement("skipDays", value));
			}
			else if ("docs".Equals(name))
			{
				serialized = true;
				// The docs element always carries this fixed URL, whatever the item holds.
				_Output.AppendString(SerializeXMLElement("docs", "http://blogs.law.harvard.edu/tech/rss"));
			}
			else if ("cloud@port".Equals(name))
			{
				// The cloud element is keyed on cloud@port, and all five attributes are read
				// separately; empty ones are left out.
				serialized = true;
				string[] attrNames = { "domain", "port", "path", "registerProcedure", "protocol" };
				string[] attrVals = new string[5];
				attrVals[0] = _Item.GetAttr("rss:cloud@domain");
				attrVals[1] = _Item.GetAttr("rss:cloud@port");
				attrVals[2] = _Item.GetAttr("rss:cloud@path");
				attrVals[3] = _Item.GetAttr("rss:cloud@registerprocedure");
				attrVals[4] = _Item.GetAttr("rss:cloud@protocol");
				_Output.AppendString(SerializeXMLElement("cloud", "", attrNames, attrVals));
			}
			else if ("comments".Equals(name) || "author".Equals(name))
			{
				serialized = true;
				_Output.AppendString(SerializeXMLElement(name, value));
			}
			else if ("enclosure@url".Equals(name))
			{
				serialized = true;
				string[] attrNames = { "length", "type", "url" };
				string[] attrVals = new string[3];
				JsonArrayList lengths = GetAttribute("rss:enclosure@length");
				JsonArrayList types = GetAttribute("rss:enclosure@type");
				JsonArrayList urls = GetAttribute("rss:enclosure@url");

				// One enclosure is written per url value, with length and type taken from the same
				// index; a missing length or type becomes null and is omitted.
				for (int i = 0; i < atts.CountItems(); i++)
				{
					attrVals[0] = (lengths != null && lengths.CountItems() > i ? (string)lengths.ReadItem(i) : null);
					attrVals[1] = (types != null && types.CountItems() > i ? (string)types.ReadItem(i) : null);
					attrVals[2] = (urls != null && urls.CountItems() > i ? (string)urls.ReadItem(i) : null);
					_Output.AppendString(SerializeXMLElement("enclosure", "", attrNames, attrVals));
				}
			}
			else if ("guid".Equals(name))
			{
				serialized = true;
				string[] attrNames = { "isPermaLink" };
				string[] attrVals = new string[1];
				attrVals[0] = _Item.GetAttr("rss:guid@ispermalink");
				// With no isPermaLink value, the guid is marked as not a permalink.
				if (attrVals[0] == null)
				{
					attrVals[0] = "false";
				}
				_Output.AppendString(SerializeXMLElement(name, value, attrNames, attrVals));
				foundGUID = true;
			}
			else
			{
				serialized = false;
			}
			return serialized;
		}
		/// <summary>
		/// Returns the closing tags without appending them to _Output.
		/// </summary>
		public string RssEnd()
		{
			string tmp = "</channel>\n</rss>\n";
			return tmp;
		}
	}
}
