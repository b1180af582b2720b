/*
 * Turns a message-type description into an EdiWriter2 schema tree. BuildInterchange has a
 * MessageParser fill a SegmentBuilder, copies header values from that builder, then walks the
 * builder's root list. AddNodes makes loops for nodes with children and segment references for the
 * rest, and AddSegmentElements expands each segment's element list through CreateComposite and
 * CreateSimple, which take type codes from ResolveType. Loop and segment names are drawn from one
 * sequenceKeys table that lasts as long as the builder instance.
 */
using System.Collections;

namespace QuadeRix
{
	//builds a schema document from a message-format description (X12 or EDIFACT)
	internal sealed class EdiBuilder : EdiNodeBase
	{
		public EdiWriter2 BuildInterchange(string messageType)
		{
			// The parser fills this builder, and every value read afterwards (format index, header
			// text, root list, lookups) comes from it, so the parse call must come first.
			SegmentBuilder builder = new SegmentBuilder();
			MessageParser parser = new MessageParser(builder);
			parser.GetAttributeValueByName(messageType);

			EdiWriter2 document = new EdiWriter2();
			// Index 1 passes "EFACT" to G and index 0 passes "X12"; any other index leaves G
			// uncalled.
			switch (builder.SegmentIndex())
			{
				case 1:
					document.G("EFACT");
					break;
				case 0:
					document.G("X12");
					break;
			}
			document.n(builder.GetLookupText());
			document.F(builder.ElementName());
			// The document itself is the top parent, so root nodes become its direct children.
			AddNodes(document, builder, builder.GetRootList());
			return document;
		}

		private void AddNodes(ValidationSegment parent, SegmentBuilder builder, ElementList nodes)
		{
			for (int i = 0; i < nodes.GetCount(); i++)
			{
				MessageNode node = (MessageNode)nodes.GetItem(i);
				if (node.HasChildNodes())
				{
					ChildElementDefinition loop = new ChildElementDefinition();
					// The display key joined with "Loop" goes through NextSequenceKey against the
					// shared sequenceKeys table, so loop keys anywhere in the tree are checked
					// against one table.
					loop.SetName(EdiHelpers.NextSequenceKey(sequenceKeys, PathAndCryptoSupport.JoinPaths<string, string>(node.GetDisplayKey(), "Loop", 503, 464), true));
					loop.SetMinOccurs(node.GetMinOccurs());
					loop.SetMaxOccurs(node.GetMaxOccurs());
					AddNodes(loop, builder, node.GetChildren());
					parent.AddChild(loop);
				}
				else
				{
					SegmentRef segment = new SegmentRef();
					segment.SetMinOccurs(node.GetMinOccurs());
					segment.SetMaxOccurs(node.GetMaxOccurs());
					segment.SetTag(node.GetDisplayKey());
					segment.SetName(EdiHelpers.NextSequenceKey(sequenceKeys, node.GetDisplayName(), false));
					//add children
					MessageNode definition = (MessageNode)builder.FindGroup(node.GetName());
					if (definition != null)
					{
						segment.SetNotes(definition.GetNote());
						AddSegmentElements(segment, builder, definition.GetChildren());
					}
					parent.AddChild(segment);
				}
			}
		}

		private void AddSegmentElements(SegmentRef segment, SegmentBuilder builder, ElementList nodes)
		{
			// One counter spans all elements of the segment and advances for every emitted
			// element, including single ones. Example: node A with ordinal 1 then node B with
			// ordinal 2 give counters 1, 2 and 3, so B's two copies are named from the tag with 2
			// and 3.
			int counter = 0;
			for (int i = 0; i < nodes.GetCount(); i++)
			{
				MessageNode node = (MessageNode)nodes.GetItem(i);
				MessageNode definition = node;
				if (!EdiHelpers.IsNullOrEmpty(node.GetName()))
					definition = (MessageNode)builder.FindMessage(node.GetName());
				// The ordinal comes from the mergedEntries attribute and works as a repeat count;
				// an ordinal of 0 emits nothing for this node.
				for (int n = 0; n < node.GetOrdinal(); n++)
				{
					ElementBase element;
					// The looked-up definition decides composite versus simple, not the
					// referencing node; an unnamed node serves as its own definition.
					if (definition.HasChildNodes())
						element = CreateComposite(node, definition, builder, segment.GetTag(), ++counter);
					else
						element = CreateSimple(node, definition, builder, segment.GetTag(), ++counter);
					element.SetValue(definition.GetNote());
					segment.AddElement(element);
				}
			}
		}

		private SequenceElement CreateComposite(MessageNode node, MessageNode definition, SegmentBuilder builder, string prefix, int index)
		{
			SequenceElement composite = new SequenceElement();
			// Repeated entries are named from the prefix and the running index so that each copy
			// has its own name; a single entry keeps its display name.
			if (node.GetOrdinal() > 1)
			{
				TextBuffer2 buffer = new TextBuffer2();
				EdiHelpers.AppendZeroPadded2(prefix, index, buffer);
				composite.SetName(buffer.GetText());
			}
			else
			{
				composite.SetName(node.GetDisplayName());
			}
			composite.SetMinOccurs(node.GetMinOccurs());
			composite.SetMaxOccurs(node.GetMaxOccurs());

			// Component indexes restart at 1 for each composite and use the composite's name as
			// prefix.
			int counter = 0;
			ElementList children = definition.GetChildren();
			for (int i = 0; i < children.GetCount(); i++)
			{
				MessageNode child = (MessageNode)children.GetItem(i);
				MessageNode childDefinition = child;
				if (!EdiHelpers.IsNullOrEmpty(child.GetName()))
					childDefinition = (MessageNode)builder.FindMessage(child.GetName());
				for (int n = 0; n < child.GetOrdinal(); n++)
				{
					// If a child has no name, the child itself is used as its definition.
					SchemaFacet element = CreateSimple(child, childDefinition, builder, composite.GetName(), ++counter);
					composite.AddChild(element);
				}
			}
			return composite;
		}

		private SchemaFacet CreateSimple(MessageNode node, MessageNode definition, SegmentBuilder builder, string prefix, int index)
		{
			SchemaFacet element = new SchemaFacet();
			if (node.GetOrdinal() > 1)
			{
				TextBuffer2 buffer = new TextBuffer2();
				EdiHelpers.AppendZeroPadded2(prefix, index, buffer);
				element.SetName(buffer.GetText());
			}
			else
			{
				element.SetName(node.GetDisplayName());
			}
			((ElementBase)element).SetMinOccurs(node.GetMinOccurs());
			element.SetMaxOccurs(node.GetMaxOccurs());
			element.SetItemCount(definition.GetLevel());
			element.SetMinOccurs(definition.GetRepeatCount());
			element.SetBaseIndex(ResolveType(definition.GetSummary()));
			//and add the enumeration
			ElementList values = builder.FindList(definition.GetKey()) as ElementList;
			if (values != null)
			{
				StringList items = new StringList();
				for (int i = 0; i < values.GetCount(); i++)
				{
					items.q((string)values.GetItem(i));
				}
				element.CopyItems(items);
			}
			return element;
		}

		private int ResolveType(string type)
		{
			TextBuffer2 buffer = new TextBuffer2();
			buffer.Set(type);
			int returnValue;
			// The checks run in order and the first hit wins; for example "decimal" gives 4, and a
			// type that matches none of them gives 3, the same as "string".
			if (buffer.dv("string"))
				returnValue = 3;
			else if (buffer.dv("decimal"))
				returnValue = 4;
			else if (buffer.dv("time"))
				returnValue = 6;
			else if (buffer.dv("date"))
				returnValue = 5;
			else
				returnValue = 3;
			return returnValue;
		}

		private Hashtable sequenceKeys = new Hashtable();

		internal sealed class MapState
		{
			internal ByteBuffer5 Node;
			internal bool IsRoot;
			internal RandomAccessFile Source;
			internal bool IsDone;
		}
	}
}
