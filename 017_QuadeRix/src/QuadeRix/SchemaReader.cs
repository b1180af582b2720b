/*
 * Rebuilds an EdiWriter2 schema from its XML form. Both entry points parse with XmlParser and hand
 * the root to ReadDocument, which copies the header attributes and walks the children. ReadNode
 * dispatches seg and loop tags, loops recurse back through ReadNode, and segments read relVal
 * rules and sde or cde elements. The header calls mirror EdiBuilder: docType goes to n, specName
 * to G and version to F, the same calls BuildInterchange feeds from its builder. GetAttribute,
 * which every reader uses, scans a node's property entries by key.
 */
namespace QuadeRix
{
	//reads a schema document from its XML form
	internal sealed class SchemaReader : EdiNodeBase
	{
		public EdiWriter2 ReadFromString(string text)
		{
			XmlParser parser = new XmlParser(null, new object());
			parser.ParseXmlString(text);
			return ReadDocument(parser.rootNode);
		}

		public EdiWriter2 ReadFromSource(StreamWrapper source)
		{
			XmlParser parser = new XmlParser(null, new object());
			parser.ParseXmlStream(source);
			return ReadDocument(parser.rootNode);
		}

		private EdiWriter2 ReadDocument(XmlNode node)
		{
			EdiWriter2 document = new EdiWriter2();
			document.SetName(GetAttribute(node, "name"));
			document.n(GetAttribute(node, "docType"));
			document.G(GetAttribute(node, "specName"));
			document.F(GetAttribute(node, "version"));
			// The node that GetOsMajorVersion returns starts the walk and GetNextSibling continues
			// it until null, so children keep their document order.
			XmlNode child = (XmlNode)node.GetOsMajorVersion();
			while (child != null)
			{
				document.AddChild(ReadNode(child));
				child = (XmlNode)child.GetNextSibling();
			}
			return document;
		}

		private ValidationSegment ReadNode(XmlNode node)
		{
			TextBuffer2 buffer = new TextBuffer2();
			buffer.Set(node.GetPrefix());
			ValidationSegment result;
			// Only seg and loop tags are recognized; any other tag yields null.
			if (buffer.dn("seg"))
				result = ReadSegment(node);
			else if (buffer.dn("loop"))
				result = ReadLoop(node);
			else
				result = null;
			return result;
		}

		private ValidationSegment ReadSegment(XmlNode node)
		{
			SegmentRef segment = new SegmentRef();
			segment.SetName(GetAttribute(node, "name"));
			segment.SetTag(GetAttribute(node, "tag"));
			segment.SetMinOccurs(GetIntAttribute(node, "minOccurs"));
			segment.SetMaxOccurs(GetIntAttribute(node, "maxOccurs"));
			XmlNode child = (XmlNode)node.GetOsMajorVersion();
			while (child != null)
			{
				// relVal children become validation rules, and every other child is read as an
				// element.
				if (TextHelper2.Matches<string, string>("relVal", child.GetPrefix(), 837, 882))
					segment.AddRule(ReadRule(child));
				else
					segment.AddElement(ReadElement(child));
				child = (XmlNode)child.GetNextSibling();
			}
			return segment;
		}

		private RuleValidator ReadRule(XmlNode node)
		{
			RuleValidator rule = new RuleValidator();
			rule.SetMode(GetIntAttribute(node, "valType"));
			string qualifier = GetAttribute(node, "qualifier");
			// A non-empty qualifier is added before the subjects. Example: qualifier "Q" with
			// subjects "01,03" gives the items Q, 01 and 03.
			if (qualifier != null && EncodeStream.GetStringLength<string>(qualifier, 428, 411) > 0)
			{
				rule.AddItem(qualifier);
			}
			TextBuffer2 parser = new TextBuffer2();
			parser.Set(GetAttribute(node, "subjects"));
			StringTokenizer tokenizer = new StringTokenizer(parser.GetText(), ",");
			while (tokenizer.HasMoreTokens())
			{
				rule.AddItem(tokenizer.NextToken());
			}
			return rule;
		}

		private ElementBase ReadElement(XmlNode node)
		{
			TextBuffer2 buffer = new TextBuffer2();
			buffer.Set(node.GetPrefix());
			ElementBase element;
			// sde marks a simple element and cde a composite one; any other tag yields null.
			if (buffer.dn("sde"))
				element = ReadSimple(node);
			else if (buffer.dn("cde"))
				element = ReadComposite(node);
			else
				element = null;
			return element;
		}

		private SchemaFacet ReadSimple(XmlNode node)
		{
			SchemaFacet simple = new SchemaFacet();
			TextBuffer2 enumParser = new TextBuffer2();
			simple.SetName(GetAttribute(node, "name"));
			simple.SetBaseIndex(GetIntAttribute(node, "type"));
			((ElementBase)simple).SetMinOccurs(GetIntAttribute(node, "minOccurs"));
			simple.SetMaxOccurs(GetIntAttribute(node, "maxOccurs"));
			// minLen goes to SetItemCount and maxLen to the SchemaFacet-typed SetMinOccurs, the
			// same fields CreateSimple in EdiBuilder fills from minLength and maxLength.
			simple.SetItemCount(GetIntAttribute(node, "minLen"));
			simple.SetMinOccurs(GetIntAttribute(node, "maxLen"));
			enumParser.Set(GetAttribute(node, "enum"));
			simple.AddItemsFromText(enumParser.GetText(), enumParser.GetLength());
			return simple;
		}

		private SequenceElement ReadComposite(XmlNode node)
		{
			SequenceElement composite = new SequenceElement();
			composite.SetName(GetAttribute(node, "name"));
			composite.SetMinOccurs(GetIntAttribute(node, "minOccurs"));
			composite.SetMaxOccurs(GetIntAttribute(node, "maxOccurs"));
			XmlNode child = (XmlNode)node.GetOsMajorVersion();
			while (child != null)
			{
				if (TextHelper2.Matches<string, string>("relVal", child.GetPrefix(), 494, 473))
					composite.AddAttribute(ReadRule(child));
				else
					composite.AddChild(ReadSimple(child));
				child = (XmlNode)child.GetNextSibling();
			}
			return composite;
		}

		private ValidationSegment ReadLoop(XmlNode node)
		{
			ChildElementDefinition loop = new ChildElementDefinition();
			loop.SetName(GetAttribute(node, "name"));
			loop.SetMinOccurs(GetIntAttribute(node, "minOccurs"));
			loop.SetMaxOccurs(GetIntAttribute(node, "maxOccurs"));
			XmlNode child = (XmlNode)node.GetOsMajorVersion();
			while (child != null)
			{
				// Loop children go back through ReadNode, so loops can hold segments and further
				// loops to any depth.
				loop.AddChild(ReadNode(child));
				child = (XmlNode)child.GetNextSibling();
			}
			return loop;
		}

		private string GetAttribute(XmlNode node, string attName)
		{
			// Attributes are kept in the node's children list as PropertyEntry items; the first
			// entry whose key matches wins, and a missing key gives null.
			ElementList attributeList = node.children;
			for (int i = 0; i < attributeList.GetCount(); i++)
			{
				PropertyEntry attNode = (PropertyEntry)attributeList.GetAt(i);
				if (TextHelper2.Matches<string, string>(attNode.GetKey(), attName, 385, 438))
					return attNode.GetContent();
			}
			return null;
		}

		private int GetIntAttribute(XmlNode node, string attName)
		{
			// Numeric attributes are read as text and converted with EdiHelpers.ToInt.
			int val = EdiHelpers.ToInt(GetAttribute(node, attName));
			return val;
		}
	}
}
