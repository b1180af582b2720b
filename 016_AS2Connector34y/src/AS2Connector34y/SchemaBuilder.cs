/*
 * Turns an XML schema DOM into EDI document objects. The root's name, docType, specName and
 * version attributes set up the document, and each child becomes a component. Seg elements become
 * ComplexElement segments, and loop elements become EdiCompositeElement loops that recurse over
 * their own children. Inside segments, relVal children become RuleDefinition rules, while sde and
 * cde children become simple EdiComponent2 or composite SequenceNode elements. Attributes are
 * looked up by name in each node's Children2 list.
 */
using System;
using nsoftware.Sys.Internal.Public;
using nsoftware.Sys;
using nsoftware;
using nsoftware.async;
using MelmeTro;
using System.Windows.Forms;
using Microsoft.VisualBasic.CompilerServices;
using System.Runtime.Remoting;

namespace AS2Connector34y
{
	internal sealed class SchemaBuilder : EdiNodeBase
	{
		public SchemaBuilder()
		{
		}

		/// <summary>
		/// Both entry points feed a fresh XmlParser and build from its DomRoot; one takes a string
		/// and the other an EdiStream.
		/// </summary>
		public EdiDocumentInfo BuildFromPath(string str)
		{
			ComponentBase parser = new XmlParser(null, new object());
			(parser as XmlParser).SetText(str);
			return this.BuildDocument((parser as XmlParser).DomRoot) as EdiDocumentInfo;
		}

		public EdiDocumentInfo BuildFromSource(EdiStream strm)
		{
			ComponentBase parser = new XmlParser(null, new object());
			(parser as XmlParser).SetEncodingFromStream(strm);
			return this.BuildDocument((parser as XmlParser).DomRoot) as EdiDocumentInfo;
		}

		private EdiDocumentInfo BuildDocument(XmlNode2 node)
		{
			EdiComponent document = new EdiDocumentInfo();
			(document as EdiDocumentInfo).V(this.GetAttribute(node, "name"));
			(document as EdiDocumentInfo).SetDocType(this.GetAttribute(node, "docType"));
			(document as EdiDocumentInfo).SetSpecName(this.GetAttribute(node, "specName"));
			(document as EdiDocumentInfo).SetName(this.GetAttribute(node, "version"));
			XmlNode2 child = node.GetFirstChild();
			while (child != null)
			{
				(document as EdiDocumentInfo).r(this.BuildComponent(child));
				child = child.GetNextNode();
			}
			return document as EdiDocumentInfo;
		}

		/// <summary>
		/// Any key other than seg or loop yields null, which is still passed on to the document or
		/// loop.
		/// </summary>
		private EdiComponent BuildComponent(XmlNode2 node)
		{
			object buffer = new TextBuffer();
			(buffer as TextBuffer).L(node.GetKey());
			EdiComponent result;
			if ((buffer as TextBuffer).b("seg"))
			{
				result = this.BuildSegment(node);
			}
			else if ((buffer as TextBuffer).b("loop"))
			{
				result = this.BuildLoop(node);
			}
			else
			{
				result = null;
			}
			return result;
		}

		private EdiComponent BuildSegment(XmlNode2 node)
		{
			object segment = new ComplexElement();
			(segment as ComplexElement).V(this.GetAttribute(node, "name"));
			(segment as ComplexElement).Q(this.GetAttribute(node, "tag"));
			(segment as ComplexElement).i(this.GetIntAttribute(node, "minOccurs"));
			(segment as ComplexElement).F(this.GetIntAttribute(node, "maxOccurs"));
			XmlNode2 child = node.GetFirstChild();
			while (child != null)
			{
				// A relVal child becomes a rule, and every other child, whatever its key, goes
				// through BuildElement and may come back as null.
				if (ConnectorBase.AreEqual<string, string>("relVal", child.GetKey(), 774, '̿'))
				{
					(segment as ComplexElement).k(this.BuildRule(child));
				}
				else
				{
					(segment as ComplexElement).H(this.BuildElement(child));
				}
				child = child.GetNextNode();
			}
			return segment as ComplexElement;
		}

		/// <summary>
		/// A non-empty qualifier is added through U before the comma-separated subjects, so it
		/// comes first. Example: qualifier 01 with subjects 1,3 gives U calls with 01, 1 and 3 in
		/// that order.
		/// </summary>
		private RuleDefinition BuildRule(XmlNode2 node)
		{
			object rule = new RuleDefinition();
			(rule as RuleDefinition).j(this.GetIntAttribute(node, "valType"));
			string qualifier = this.GetAttribute(node, "qualifier");
			if (qualifier != null && HashDeriveBytes.GetStringLength<string>(qualifier, 'Θ', '\u038B') > 0)
			{
				(rule as RuleDefinition).U(qualifier);
			}
			object subjects = new TextBuffer();
			(subjects as TextBuffer).L(this.GetAttribute(node, "subjects"));
			StringTokenizer tokenizer = new StringTokenizer((subjects as TextBuffer).b(), ",");
			while (tokenizer.TryAdvance())
			{
				(rule as RuleDefinition).U(tokenizer.ReadToken());
			}
			return rule as RuleDefinition;
		}

		private SchemaNode3 BuildElement(XmlNode2 node)
		{
			object buffer = new TextBuffer();
			(buffer as TextBuffer).L(node.GetKey());
			EdiNodeBase result;
			if ((buffer as TextBuffer).b("sde"))
			{
				result = this.BuildSimpleElement(node);
			}
			else if ((buffer as TextBuffer).b("cde"))
			{
				result = this.BuildCompositeElement(node);
			}
			else
			{
				result = null;
			}
			return result as SchemaNode3;
		}

		/// <summary>
		/// minOccurs goes to SetMinOccurs and maxOccurs to SetStatus, and the enum attribute is
		/// passed as the buffer's b() and n() pair.
		/// </summary>
		private EdiComponent2 BuildSimpleElement(XmlNode2 node)
		{
			object element = new EdiComponent2();
			object enumBuffer = new TextBuffer();
			(element as EdiComponent2).SetName(this.GetAttribute(node, "name"));
			(element as EdiComponent2).C(this.GetIntAttribute(node, "type"));
			(element as EdiComponent2).SetMinOccurs(this.GetIntAttribute(node, "minOccurs"));
			(element as EdiComponent2).SetStatus(this.GetIntAttribute(node, "maxOccurs"));
			(element as EdiComponent2).W(this.GetIntAttribute(node, "minLen"));
			(element as EdiComponent2).V(this.GetIntAttribute(node, "maxLen"));
			(enumBuffer as TextBuffer).L(this.GetAttribute(node, "enum"));
			(element as EdiComponent2).r((enumBuffer as TextBuffer).b(), (enumBuffer as TextBuffer).n());
			return element as EdiComponent2;
		}

		private SequenceNode BuildCompositeElement(XmlNode2 node)
		{
			object composite = new SequenceNode();
			(composite as SequenceNode).SetName(this.GetAttribute(node, "name"));
			(composite as SequenceNode).SetMinOccurs(this.GetIntAttribute(node, "minOccurs"));
			(composite as SequenceNode).SetStatus(this.GetIntAttribute(node, "maxOccurs"));
			XmlNode2 child = node.GetFirstChild();
			while (child != null)
			{
				// Unlike in BuildSegment, every child that is not relVal is built as a simple
				// element here, with no sde check.
				if (ConnectorBase.AreEqual<string, string>("relVal", child.GetKey(), 513, 'ȸ'))
				{
					(composite as SequenceNode).AddGroup(this.BuildRule(child));
				}
				else
				{
					(composite as SequenceNode).AddChild(this.BuildSimpleElement(child));
				}
				child = child.GetNextNode();
			}
			return composite as SequenceNode;
		}

		private EdiComponent BuildLoop(XmlNode2 node)
		{
			object loop = new EdiCompositeElement();
			(loop as EdiCompositeElement).V(this.GetAttribute(node, "name"));
			(loop as EdiCompositeElement).i(this.GetIntAttribute(node, "minOccurs"));
			(loop as EdiCompositeElement).F(this.GetIntAttribute(node, "maxOccurs"));
			XmlNode2 child = node.GetFirstChild();
			while (child != null)
			{
				(loop as EdiCompositeElement).r(this.BuildComponent(child));
				child = child.GetNextNode();
			}
			return loop as EdiCompositeElement;
		}

		/// <summary>
		/// Scans Children2 in order and returns the value of the first attribute whose name equals
		/// name, or null if none does; with duplicate names, the first one wins.
		/// </summary>
		private string GetAttribute(XmlNode2 node, string name)
		{
			object attributes = node.Children2;
			int index = 0;
			while (index < (attributes as SegmentArrayList).CountItems())
			{
				EdiNodeBase attribute = (HeaderParameter2)(attributes as SegmentArrayList).GetAt(index);
				if (ConnectorBase.AreEqual<string, string>((attribute as HeaderParameter2).GetName(), name, 739, '˚'))
				{
					return (attribute as HeaderParameter2).GetDnName();
				}
				index++;
			}
			return null;
		}

		/// <summary>
		/// Passes the attribute to EdiUtility.ParseInt, even when GetAttribute returned null for a
		/// missing attribute.
		/// </summary>
		private int GetIntAttribute(XmlNode2 node, string name)
		{
			int value = EdiUtility.ParseInt(this.GetAttribute(node, name));
			return value;
		}

		/// <summary>
		/// Returns the UTC offset that System.TimeZone reports for time.
		/// </summary>
		internal static TimeSpan ComputeUtcOffset<T0>(T0 timeZone, DateTime time, short key, char check) where T0 : TimeZone
		{
			return timeZone.GetUtcOffset(time);
		}
	}
}
