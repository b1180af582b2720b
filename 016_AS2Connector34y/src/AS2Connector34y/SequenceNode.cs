/*
 * Complex schema node of kind 2 that keeps an ordered list of ElementNode children plus a list of
 * GroupNode groups. Children added through AddNamedElement get names built from this node's name
 * and their place in the list. ToXmlNode writes the node as a "cde" element with its attributes,
 * then the children, then the groups, while IsSameAs compares only the elements.
 */
using System;

namespace AS2Connector34y
{
	internal sealed class SequenceNode : SchemaNode3
	{
		public SequenceNode()
		{
			Elements = new SegmentArrayList();
			Groups = new SegmentArrayList();
		}

		public override void Reset()
		{
			// The base reset restores the minimum and S to 1 before both lists are emptied.
			base.Reset();
            Elements.Clear();
			Groups.Clear();
		}

		public override int GetKind()
		{
			return 2;
		}

		public int GetChildCount()
		{
			return Elements.CountItems();
		}

		public ElementNode GetChild(int index)
		{
			return Elements.Get(index) as ElementNode;
		}

		public void AddChild(ElementNode element)
		{
			Elements.Add(element);
		}

		public void AddElement(int position, int type, int length, bool optional)
		{
			AddNamedElement(position, type, length, optional, "");
		}

		/// <summary>
		/// The name is built from this node's name, a '.' and the child count plus one, so a node
		/// named X with two children passes X, '.' and 3 for the new child. A required element
		/// keeps the default minimum of 1.
		/// </summary>
		public void AddNamedElement(int position, int type, int length, bool optional, string value)
		{
			object element = new ElementNode();
		    object text = new HeaderEntry();
		    ((HeaderEntry) text).L(GetName());
			(text as HeaderEntry).V('.');
			(text as HeaderEntry).n(GetChildCount() + 1);
			((ElementNode) element).SetName((text as HeaderEntry).b() as String);
			((ElementNode)element).C(position);
            (element as ElementNode).W(type);
			((ElementNode)element).V(length);
			((ElementNode) element).SetValue(value);
			if (optional)
			{
                (element as ElementNode).SetMinOccurs(0);
			}
			AddChild(element as ElementNode);
		}

		public void AddGroup(GroupNode group)
		{
			Groups.Add(group);
		}

		public void Serialize(EdiEncodedPart part, int level, string text, int position, IFormatWriter writer)
		{
			// Only the groups receive the arguments here; the elements are not visited.
			for (int k = 0; k < Groups.CountItems(); k++)
			{
				EdiNodeBase node = (GroupNode)Groups.Get(k);
				((GroupNode) node).b(part, level, text, position, writer);
			}
		}

		public override bool IsSameAs(SchemaNode3 other)
		{
			// A kind other than 2 is rejected before the cast below.
			if (other.GetKind() != 2)
			{
				return false;
			}
			if (!base.IsSameAs(other))
			{
				return false;
			}
			var sequence = (SequenceNode) other;
		    if (Elements.CountItems() != (sequence as SequenceNode).Elements.CountItems())
			{
				return false;
			}
			// Elements are compared pairwise in list order, while the groups play no part in the
			// result.
			for (int i = 0; i < Elements.CountItems(); i++)
			{
				var first = Elements.Get(i) as ElementNode;
			    var second = (sequence as SequenceNode).Elements.Get(i) as ElementNode;
			    if (!((ElementNode) first).IsSameAs(second))
				{
					return false;
				}
			}
			return true;
		}

		public override XmlNode2 ToXmlNode()
		{
			var attributes = new SegmentArrayList();
		    attributes.Add(NodeFactory.CreateNamedNode("name", GetName()));
			attributes.Add(NodeFactory.CreateIntNode("minOccurs", GetMinOccurs()));
			// The S value returned by GetCharsetName is written out as maxOccurs.
			attributes.Add(NodeFactory.CreateIntNode("maxOccurs", GetCharsetName()));
			var node = NodeFactory.CreateElementNode("cde", attributes, "");
			for (int i = 0; i < GetChildCount(); i++)
			{
				var element = GetChild(i);
				(node as XmlNode2).AppendTo((element as SchemaNode3).ToXmlNode());
			}
			for (int i = 0; i < Groups.CountItems(); i++)
			{
				var group = (Groups.Get(i) as GroupNode);
				(node as XmlNode2).AppendTo((group as GroupNode).y());
			}
			return node as XmlNode2;
		}

		/// <summary>
		/// Both lists are cleared first, then refilled with the items returned from the other
		/// node's lists in the same order.
		/// </summary>
		public void CopyFrom(SequenceNode other)
		{
			base.CopyFrom(other);
            Elements.Clear();
            Groups.Clear();
			for (int i = 0; i < other.Elements.CountItems(); i++)
			{
				Elements.Add(other.Elements.Get(i));
			}
			for (int i = 0; i < other.Groups.CountItems(); i++)
			{
				Groups.Add(other.Groups.Get(i));
			}
		}
	}
}
