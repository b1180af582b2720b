/*
 * Reads a message-format XML file and registers its definitions with a SegmentBuilder. Start tags
 * for data, composite and top-level segment create a MessageNode and fill it from the tag's
 * attributes. End tags either register a named node with the builder or attach an unnamed one to
 * its parent, and then step back to the enclosing node. The fields current and parent, together
 * with the parents stack, hold this nesting, while level codes given to GetAttributeValue and
 * released by PopState let a segment tag be recognized as top level.
 */
namespace QuadeRix
{
	/// <summary> Parses message-format definitions and registers their segments,
	/// composites and data elements with a segment builder.
	/// </summary>
	internal sealed class SchemaHandler : XmlParser
	{
		private const int Level_None = 0;
		private const int Level_Data = 1;
		private const int Level_Composite = 2;
		private const int Level_Segment = 3;

		private SegmentBuilder builder;

		private MessageNode current;
		private MessageNode parent;
		private ConnectionError.ParameterStore state;
		private System.Collections.Generic.Stack<MessageNode> parents = new System.Collections.Generic.Stack<MessageNode>();
		private int skippedSegments;

		public SchemaHandler(SegmentBuilder builder) : base(null, new object())
		{
			this.builder = builder;
		}

		/// <summary>
		/// The node fields, the stack and the skip count are cleared and Level_None is seeded
		/// before ReadFile, so state left over from an earlier file does not carry into this one.
		/// </summary>
		public void SetDefaultNamespace(string fileName)
		{
			current = null;
			parent = null;
			parents.Clear();
			skippedSegments = 0;
			state.t.w();
			GetAttributeValue(Level_None);
			ResetParser();
			SetBuildDom(false);
			ReadFile(fileName);
		}

		public int GenerateKeyParameters()
		{
			int val;
			// Yields 0 when S() reports 0; otherwise it yields the k value at the last position,
			// S() minus 1.
			if (state.t.S() == 0)
				val = 0;
			else
				val = state.t.k(state.t.S() - 1);
			return val;
		}

		public void GetAttributeValue(int id)
		{
			state.t.y(id);
		}

		public void PopState()
		{
			state.t.L();
		}

		/// <summary>
		/// Attribute names map to node fields: minLength to level, maxLength to repeat count, ref
		/// to name, nodeName to description and mergedEntries to ordinal. Unknown names are
		/// ignored, and a repeated name overwrites the earlier value.
		/// </summary>
		private void ApplyAttributes()
		{
			for (int i = 0; i < attributes.GetCount(); i++)
			{
				PropertyEntry entry = (PropertyEntry)attributes.GetItem(i);
				if (entry.MatchesKey("name"))
					current.SetKey(entry.GetContent());
				else if (entry.MatchesKey("info"))
					current.SetNote(entry.GetContent());
				else if (entry.MatchesKey("type"))
					current.SetSummary(entry.GetContent());
				else if (entry.MatchesKey("minLength"))
					current.SetLevel(EdiHelpers.ToInt(entry.GetContent()));
				else if (entry.MatchesKey("maxLength"))
					current.SetRepeatCount(EdiHelpers.ToInt(entry.GetContent()));
				else if (entry.MatchesKey("ref"))
					current.SetName(entry.GetContent());
				else if (entry.MatchesKey("nodeName"))
					current.SetDescription(entry.GetContent());
				else if (entry.MatchesKey("mergedEntries"))
					current.SetOrdinal(EdiHelpers.ToInt(entry.GetContent()));
				// support for bounded repetition
				else if (entry.MatchesKey("minOccurs"))
					current.SetMinOccurs(EdiHelpers.ToInt(entry.GetContent()));
				else if (entry.MatchesKey("maxOccurs"))
				{
					TextBuffer2 anss = new TextBuffer2();
					anss.Set(entry.GetContent());
					anss.z();
					// When dn matches "unbounded", the maximum is stored as -1; any other text
					// goes through ToInt, so "12" gives 12.
					if (anss.dn("unbounded"))
					{
						current.SetMaxOccurs(-1);
					}
					else
					{
						current.SetMaxOccurs(EdiHelpers.ToInt(anss.GetText()));
					}
				}
			}
		}

		public override void OnElementStart(string name, string qName, string localName, bool fromParse)
		{
			TextBuffer2 tagName = new TextBuffer2();

			int parentType = GenerateKeyParameters();
			tagName.Set(qName);
			tagName.z();
			if (tagName.dn("data"))
			{
				// The grandparent is saved so that the end tag can restore it once current moves
				// up.
				parents.Push(parent);
				parent = current;
				current = new MessageNode();
				GetAttributeValue(Level_Data);
				ApplyAttributes();
			}
			else if (tagName.dn("composite"))
			{
				parents.Push(parent);
				parent = current;
				current = new MessageNode();
				GetAttributeValue(Level_Composite);
				ApplyAttributes();
			}
			else if (tagName.dn("segment"))
			{
				// A segment tag is handled only at the top level; nested segment tags push no
				// state and are counted so that their end tag is skipped.
				if (parentType == 0)
				{
					//top segment marker
					parent = null;
					// A top-level segment starts a fresh tree with no parent and pushes nothing
					// onto the parents stack, because its end tag never pops it.
					current = new MessageNode();
					GetAttributeValue(Level_Segment);
					ApplyAttributes();
				}
				else
				{
					skippedSegments++;
				}
			}
		}

		public override void OnElementEnd(string name, string qName, string localName, bool fromParse)
		{
			TextBuffer2 tagName = new TextBuffer2();
			tagName.Set(localName);
			tagName.z();
			if (tagName.dn("data"))
			{
				if (current != null)
				{
					// A node with a key is registered as a standalone definition, while a node
					// without one becomes an inline child of the node above it.
					if (!EdiHelpers.IsNullOrEmpty(current.GetKey()))
						builder.RegisterMessage(current);
					else
						parent.AddChild(current);
					// Moving up restores the saved parent, so a data tag nested inside a composite
					// attaches to that composite.
					current = parent;
					parent = parents.Pop();
					PopState();
				}
			}
			else if (tagName.dn("composite"))
			{
				if (current != null)
				{
					if (!EdiHelpers.IsNullOrEmpty(current.GetKey()))
						builder.RegisterMessage(current);
					else
						parent.AddChild(current);
					current = parent;
					parent = parents.Pop();
					PopState();
				}
			}
			else if (tagName.dn("segment"))
			{
				// A count above zero means this end tag closes a nested segment whose start was
				// skipped, so only the count goes down.
				if (skippedSegments > 0)
				{
					skippedSegments--;
				}
				else
				{
					// The finished top-level segment is registered as a group, and the node fields
					// are cleared so the next segment starts without a parent.
					builder.RegisterGroup(current);
					PopState();
					parent = null;
					current = null;
				}
			}
		}
	}
}
