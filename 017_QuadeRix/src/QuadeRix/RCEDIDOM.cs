/*
 * Defines the concrete path-node kinds of a node tree, a factory that builds them from a numeric
 * type code, a segment builder and an XML Schema string type. Each node kind returns a fixed code
 * from GetIndex, and that code is the one NodeFactory2.CreateNode uses to build it; the base
 * LinkedPathNode built for code 0 is the exception. The wrapper nodes hold a Segment and read
 * their value from its tag text. Their setters call ResetLinks before swapping the segment.
 * StringTypeDefinition writes an xs:simpleType restriction of xs:string and adds length facets
 * only when the bounds are positive.
 */
namespace QuadeRix
{
	internal sealed class RootNode : LinkedPathNode
	{
		/// <summary>
		/// Name that MatchesName compares against; GetName itself returns an empty string.
		/// </summary>
		private const string RootName = "root";
		internal RootNode() : base()
		{
			ResetLinks();
		}
		public override string GetName()
		{
			return "";
		}
		public override string GetValue()
		{
			return "";
		}
		public override int GetIndex()
		{
			// Code 6 is the same value NodeFactory2.CreateNode uses to build a RootNode.
			return 6;
		}
		public override Segment GetElement()
		{
			return null;
		}

		public override bool MatchesName(string name)
		{
			// Wraps the fixed root name in a TextBuffer2 so the comparison goes through its dn
			// method.
			TextBuffer2 buffer = new TextBuffer2();
			buffer.Set(RootName);
			return buffer.dn(name);
		}
	}
	internal sealed class ReferenceNode : LinkedPathNode
	{
		/// <summary>
		/// Stores the segment in the inherited element field; GetValue later calls GetTextBuffer on
		/// it, so a null segment makes that call throw.
		/// </summary>
		public ReferenceNode(Segment segment) : base()
		{
			element = segment;
		}
		public void SetNode(Segment segment)
		{
			// ResetLinks runs before the segment is replaced, the same order the other wrapper
			// nodes follow.
			ResetLinks();
			element = segment;
		}

		public override string GetName()
		{
			return "IX";
		}

		public override string GetValue()
		{
			return element.GetTextBuffer();
		}

		public override int GetIndex()
		{
			return 3;
		}
		public override Segment GetElement()
		{
			return element;
		}
		public override Segment GetRootElement()
		{
			return element as Segment;
		}

		/// <summary>
		/// Assigns text through an as-cast, so a T1 that is not a string sets CommandText to null.
		/// </summary>
		internal static void SetCommandText<T0, T1>(T0 command, T1 text, int key1, int key2) where T0 : System.Data.Common.DbCommand where T1 : class
		{
			command.CommandText = text as string;
		}
		internal static System.Globalization.Calendar GetCalendar<T0>(T0 culture, int key1, char key2) where T0 : System.Globalization.CultureInfo { return culture.Calendar; }
	}
	internal sealed class ProxyNode : LinkedPathNode
	{
		private Segment node;

		public ProxyNode(Segment segment) : base()
		{
			node = segment;
		}
		public void SetTarget(Segment segment)
		{
			ResetLinks();
			node = segment;
		}

		public override string GetName()
		{
			return "FG";
		}

		public override string GetValue()
		{
			// Returns the wrapped segment's tag text, not a field value.
			return node.GetTextBuffer();
		}

		public override int GetIndex()
		{
			return 4;
		}

		public override Segment GetElement()
		{
			return node;
		}

		public override Segment GetRootElement()
		{
			return node;
		}
	}
	internal sealed class ContainerNode : LinkedPathNode
	{
		private Segment node;

		public ContainerNode(Segment segment) : base()
		{
			node = segment;
		}

		public void SetWrappedNode(Segment segment)
		{
			ResetLinks();
			node = segment;
		}

		public override string GetName()
		{
			return "TX";
		}

		public override string GetValue()
		{
			return node.GetTextBuffer();
		}

		public override int GetIndex()
		{
			return 5;
		}
		public override Segment GetElement()
		{
			return node;
		}

		public override Segment GetRootElement()
		{
			return node;
		}
	}
	internal sealed class ListNode : PathNode
	{
		private Segment node;

		public ListNode(Segment segment) : base()
		{
			node = segment;
		}

		public void SetNode(Segment segment)
		{
			ResetLinks();
			node = segment;
		}

		/// <summary>
		/// Uses the segment's display text, which is its schema name when a schema is bound and its
		/// tag text otherwise.
		/// </summary>
		public override string GetName()
		{
			return node.GetDisplayText();
		}

		public override string GetValue()
		{
			return node.GetTextBuffer();
		}

		public override int GetIndex()
		{
			return 1;
		}

		public override Segment GetElement()
		{
			return node;
		}

		[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto)]
		internal struct NodeState
		{
			internal ElementList Data;
			internal SelectionOption Source;
			internal int Position;
		}
	}
	internal sealed class TextNode : LinkedPathNode
	{
		/// <summary>
		/// Holds the node's name; GetName returns its text and SetText overwrites it.
		/// </summary>
		public TextBuffer2 Buffer3;

		public TextNode(string name) : base()
		{
			Buffer3 = new TextBuffer2();
			Buffer3.Set(name);
		}

		public void SetText(string text)
		{
			ResetLinks();
			Buffer3.Set(text);
		}

		public override string GetName()
		{
			return Buffer3.GetText();
		}

		public override string GetValue()
		{
			return "";
		}

		public override int GetIndex()
		{
			return 2;
		}

		public override Segment GetRootElement()
		{
			// Expects the first child, if there is one, to be a ListNode, because any other child
			// type makes the cast throw InvalidCastException; with no children the result is null.
			PathNode child = (ListNode) GetFirstChild();
			NodeBase element = child != null ? ((ListNode) child).GetElement() : null;
			return element as Segment;
		}

		internal sealed class FieldHolder
		{
			internal BufferAdapter Owner;
			internal FieldHolder()
			{
			}
		}
		/// <summary>A random sample in [0, 1), as RAND returns it.</summary>
		internal static double GetRandomSample(System.Random random, int key1, int key2) { return random.NextDouble(); }
	}
	internal sealed class NodeFactory2 : EdiNodeBase
	{
		internal NodeFactory2()
		{
		}
		public void Reset()
		{
		}
		/// <summary>
		/// These convenience overloads pass a null segment or empty text into CreateNode.
		/// </summary>
		public PathNode Create(int nodeType)
		{
			return CreateNode(nodeType, null, "");
		}
		public PathNode CreateWithText(int nodeType, string text)
		{
			return CreateNode(nodeType, null, text);
		}
		public PathNode CreateWithParent(int nodeType, Segment segment)
		{
			return CreateNode(nodeType, segment, "");
		}

		/// <summary>
		/// Maps each type code to the node kind whose GetIndex returns that same code. The segment
		/// is used only for codes 1, 3, 4 and 5, and the text only for code 2.
		/// </summary>
		public PathNode CreateNode(int nodeType, Segment segment, string text)
		{
			PathNode node;
			if (nodeType == 0)
			{
				node = new LinkedPathNode();
			}
			else
			{
				if (nodeType == 1)
				{
					node = new ListNode(segment);
				}
				else
				{
					if (nodeType == 6)
					{
						node = new RootNode();
					}
					else
					{
						if (nodeType == 3)
						{
							node = new ReferenceNode(segment);
						}
						else
						{
							if (nodeType == 4)
							{
								node = new ProxyNode(segment);
							}
							else
							{
								if (nodeType == 5)
								{
									node = new ContainerNode(segment);
								}
								else
								{
									if (nodeType == 2)
									{
										node = new TextNode(text);
									}
									else
									{
										// Any code outside 0 to 6 fails with error 1099 instead of
										// returning null.
										throw new ConnectionException(1099, "Invalid EDINode type.");
									}
								}
							}
						}
					}
				}
			}
			return node;
		}
	}

	internal sealed class SegmentBuilder2 : EdiNodeBase
	{
		internal SegmentBuilder2()
		{
		}

		public void Reset()
		{
		}

		/// <summary>
		/// Each call returns a fresh empty Segment; Reset has no state to clear.
		/// </summary>
		public Segment CreateSegment()
		{
			return new Segment();
		}
	}
	internal sealed class StringTypeDefinition : EdiNodeBase
	{
		private int minLength;
		private int maxLength;
		/// <summary>
		/// The default describes an unrestricted xs:string, with minLength 0 and maxLength -1,
		/// which is the combination IsPlainString checks for.
		/// </summary>
		public StringTypeDefinition() : base()
		{
			Release = new TextBuffer2();
			minLength = 0;
			maxLength = -1;
			Release.Set("xs:string");
		}
		/// <summary>
		/// minLength is stored only when minimum is positive, and maxLength only when both bounds
		/// are positive; a field that is not set keeps the int default of 0.
		/// </summary>
		public StringTypeDefinition(int minimum, int maximum) : base()
		{
			Release = new TextBuffer2();
			if (minimum > 0)
			{
				minLength = minimum;
			}
			if (minimum > 0 && maximum > 0)
			{
				maxLength = maximum;
			}
			Release.Set("xs:string");
		}

		public bool IsPlainString()
		{
			// Plain means the base type text passes the dn check against xs:string and the bounds
			// are exactly 0 and -1.
			bool plain = (Release.dn("xs:string") && minLength == 0 && maxLength == -1);
			return plain;
		}

		/// <summary>
		/// The type name is built from both bounds, so definitions with equal bounds get the same
		/// name; WriteSchema uses it as the simpleType name attribute.
		/// </summary>
		public void AppendTypeName(TextBuffer2 output)
		{
			output.Append("String_");
			output.v(minLength);
			output.Append("_");
			output.v(maxLength);
			output.Append("_Type");
		}

		/// <summary>
		/// Every written line starts with indent and ends with CRLF; the restriction is nested two
		/// spaces deeper and its facets four.
		/// </summary>
		public void WriteSchema(TextBuffer2 output, string indent)
		{
			output.Append(indent);
			output.Append("<xs:simpleType name=\"");
			AppendTypeName(output);
			output.Append("\">\r\n");
			output.Append(indent);
			output.Append("  <xs:restriction base=\"");
			output.Append(Release.GetText());
			output.Append("\">\r\n");
			if (minLength > 0)
			{
				output.Append(indent);
				output.Append("    <xs:minLength value=\"");
				output.v(minLength);
				output.Append("\"/>\r\n");
			}
			// maxLength is written only when minLength is also positive, the same rule the bounded
			// constructor applies.
			if (minLength > 0 && maxLength > 0)
			{
				output.Append(indent);
				output.Append("    <xs:maxLength value=\"");
				output.v(maxLength);
				output.Append("\"/>\r\n");
			}
			output.Append(indent);
			output.Append("  </xs:restriction>\r\n");
			output.Append(indent);
			output.Append("</xs:simpleType>\r\n");
		}
		/// <summary>
		/// Compares the base type text and both bounds.
		/// </summary>
		public bool IsSameAs(StringTypeDefinition other)
		{
			bool same = (Release.dn(other.Release.GetText()) && minLength == other.minLength && maxLength == other.maxLength);
			return same;
		}
	}
}
