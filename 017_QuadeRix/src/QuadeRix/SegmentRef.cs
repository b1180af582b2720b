using MelmeTro;

namespace QuadeRix
{
	/// <summary>
	/// A segment of an EDI schema: its elements (simple elements and composites, in order) and
	/// the rules between them that the segment is validated against.
	/// </summary>
	internal sealed class SegmentRef : ValidationSegment
	{
		private ElementList elements = new ElementList();
		private ElementList rules = new ElementList();

		public override int GetKind() { return 1; }

		public void AddElement(ElementBase element) { elements.AddItem(element); }

		public void AddRule(RuleValidator rule) { rules.AddItem(rule); }

		/// <summary>Adds a composite element; an optional one may be absent.</summary>
		public void AddComposite(string id, bool optional, string description)
		{
			SequenceElement composite = new SequenceElement();
			composite.SetName(id);
			composite.SetValue(description);
			if (optional)
			{
				composite.SetMinOccurs(0);
			}
			elements.AddItem(composite);
		}

		/// <summary>Adds a simple element of the given type and length range.</summary>
		public void AddSimpleElement(string id, int type, int minLength, int maxLength, bool optional, string description)
		{
			SchemaFacet element = new SchemaFacet();
			element.SetName(id);
			element.SetBaseIndex(type);
			element.SetItemCount(minLength);
			element.SetMinOccurs(maxLength);
			element.SetValue(description);
			if (optional)
			{
				element.SetMinOccurs(0);
			}
			elements.AddItem(element);
		}

		public ElementBase GetElement(int index) { return (ElementBase)elements[index]; }

		/// <summary>The element at index, or null past the last one.</summary>
		public ElementBase FindElement(int index) { return index < elements.GetCount() ? (ElementBase)elements[index] : null; }

		public int GetElementCount() { return elements.GetCount(); }

		public override XmlNode BuildNode()
		{
			XmlNode node = NodeFactory.CreateNode("seg", BuildFields(true), "");
			for (int i = 0; i < elements.GetCount(); i++)
			{
				node.AppendChild(((ElementBase)elements[i]).BuildNode());
			}
			for (int i = 0; i < rules.GetCount(); i++)
			{
				node.AppendChild(((RuleValidator)rules[i]).BuildResult());
			}
			return node;
		}

		/// <summary>Checks the segment against each of its rules.</summary>
		public void ValidateRules(Segment segment, int line, string text, int position, IDetailSink sink)
		{
			for (int i = 0; i < rules.GetCount(); i++)
			{
				((RuleValidator)rules[i]).Validate(segment, line, text, position, sink);
			}
		}
	}
}
