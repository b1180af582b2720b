using MelmeTro;

namespace QuadeRix
{
	/// <summary>
	/// A node of an EDI document schema: the document itself (kind 0), a segment (kind 1) or a
	/// loop (kind 2), with its name, tag, notes, the times it may occur and its children. The
	/// validation walks these nodes (NodeCursor) and reports through an IDetailSink.
	/// </summary>
	internal abstract class ValidationSegment : EdiNodeBase
	{
		internal sealed class SessionState2 {
			internal string C, i, K, M, r, v, X, y;
			internal long D, f, H, S;
			internal ElementList e, w;
			internal ByteBuffer5 g;
			internal int q;
			internal bool t;
		}
		private string name = "";
		private string tag = "";
		private string notes = "";
		private int minOccurs;
		private int maxOccurs;
		private int position = -1;
		private ValidationSegment parent;
		private ElementList children = new ElementList();

		/// <summary>0 for a document, 1 for a segment, 2 for a loop.</summary>
		public abstract int GetKind();

		public void SetName(string value) { name = value ?? ""; }
		public string GetName() { return name; }
		/// <summary>Sets the tag; a loop is known by its name.</summary>
		public void SetTag(string value) { tag = value ?? ""; }
		public string GetTag() { return tag.Length > 0 ? tag : name; }
		public void SetNotes(string value) { notes = value ?? ""; }
		public string GetNotes() { return notes; }
		public void SetMinOccurs(int value) { minOccurs = value; }
		public int GetMinOccurs() { return minOccurs; }
		public void SetMaxOccurs(int value) { maxOccurs = value; }
		public int GetMaxOccurs() { return maxOccurs; }
		/// <summary>A node that may occur neither at least nor at most once is not used.</summary>
		public bool IsUnused() { return minOccurs <= 0 && maxOccurs == 0; }
		public bool IsOptional() { return minOccurs <= 0; }
		/// <summary>The node's place among its siblings, or -1 outside a parent.</summary>
		public int GetPosition() { return position; }
		public ValidationSegment GetParent() { return parent; }

		/// <summary>Adds a child; a null child (an unknown schema tag) keeps its place.</summary>
		public void AddChild(ValidationSegment child)
		{
			if (child != null)
			{
				child.parent = this;
				child.position = children.GetCount();
			}
			children.AddItem(child);
		}

		public int GetChildCount() { return children.GetCount(); }
		public EdiNodeBase GetChild(int index) { return (EdiNodeBase)children[index]; }
		public ChildElementDefinition GetLoop(int index) { return children[index] as ChildElementDefinition; }
		/// <summary>Whether the child at index is a loop.</summary>
		public bool IsLoop(int index) { return children[index] is ChildElementDefinition; }

		/// <summary>The segment at index, or the first segment of the loop there.</summary>
		public SegmentRef GetFirstSegment(int index)
		{
			object child = children[index];
			ValidationSegment loop = child as ChildElementDefinition;
			if (loop != null)
			{
				return loop.GetChildCount() > 0 ? loop.GetFirstSegment(0) : null;
			}
			return child as SegmentRef;
		}

		/// <summary>The node as SchemaReader reads it back (a segment is seg, a loop is loop).</summary>
		public abstract XmlNode BuildNode();

		/// <summary>The name, minOccurs and maxOccurs fields of the node (and its tag, withTag).</summary>
		protected ElementList BuildFields(bool withTag)
		{
			ElementList fields = new ElementList();
			fields.Add(NodeFactory.CreateField("name", name));
			if (withTag)
			{
				fields.Add(NodeFactory.CreateField("tag", tag));
			}
			fields.Add(NodeFactory.CreateIntField("minOccurs", minOccurs));
			fields.Add(NodeFactory.CreateIntField("maxOccurs", maxOccurs));
			return fields;
		}

		/// <summary>Appends the nodes of the children (an unknown, null child is left out).</summary>
		protected void AppendChildNodes(XmlNode node)
		{
			for (int i = 0; i < children.GetCount(); i++)
			{
				ValidationSegment child = children[i] as ValidationSegment;
				if (child != null)
				{
					node.AppendChild(child.BuildNode());
				}
			}
		}

		/// <summary>Reports a required node that is missing.</summary>
		public void ReportMissing(IDetailSink sink, int code, string text)
		{
			if (sink != null)
			{
				sink.ReportError(code, "Segment " + GetTag() + " is required, but it's missing.", 0, text ?? "", "", "", "", GetMinOccurs());
			}
		}

		/// <summary>Reports a node that occurs more often than allowed.</summary>
		public void ReportTooMany(IDetailSink sink, int count, int code, string text)
		{
			if (sink != null)
			{
				sink.ReportError(code, "Segment " + GetTag() + " exceeds the maximum use of " + GetMaxOccurs() + ".", count, text ?? "", "", "", "", GetMaxOccurs());
			}
		}
	}

	/// <summary>A loop of an EDI schema: a group of segments and loops that repeats as a whole.</summary>
	internal class ChildElementDefinition : ValidationSegment
	{
		public override int GetKind() { return 2; }

		public override XmlNode BuildNode()
		{
			XmlNode node = NodeFactory.CreateNode("loop", BuildFields(false), "");
			AppendChildNodes(node);
			return node;
		}
	}
}
