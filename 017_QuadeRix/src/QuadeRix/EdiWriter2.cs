using System.Threading;
using MelmeTro;

namespace QuadeRix
{
	/// <summary>
	/// The schema of an EDI document (a transaction set or message): its document type, standard
	/// and version, and the segments and loops it holds. It also holds the current-thread helper.
	/// </summary>
	internal sealed class EdiWriter2 : ChildElementDefinition
	{
		private string documentType = "";
		private string standard = "";
		private string version = "";

		/// <summary>The current thread; the keys are not used.</summary>
		internal static object a(int key1, int key2)
		{
			return Thread.CurrentThread;
		}

		public override int GetKind() { return 0; }

		public void n(string value) { documentType = value ?? ""; }
		public string S() { return documentType; }
		public void G(string value) { standard = value ?? ""; }
		public void F(string value) { version = value ?? ""; }
		public new string n() { return version; }

		public override XmlNode BuildNode()
		{
			ElementList fields = new ElementList();
			fields.Add(NodeFactory.CreateField("name", GetName()));
			fields.Add(NodeFactory.CreateField("docType", documentType));
			fields.Add(NodeFactory.CreateField("specName", standard));
			fields.Add(NodeFactory.CreateField("version", version));
			XmlNode node = NodeFactory.CreateNode("schema", fields, "");
			AppendChildNodes(node);
			return node;
		}

		/// <summary>
		/// The schema as a document tree (a parser holding it, BuildDOM on), the form SchemaReader
		/// reads back, so that a compiled schema can be saved (SchemaDefinition).
		/// </summary>
		public new SessionBase j()
		{
			XmlParser parser = new XmlParser(null, new object());
			parser.SetBuildDom(true);
			parser.rootNode = BuildNode();
			return parser;
		}

		/// <summary>The key the document is found by: its document type.</summary>
		public void q(TextBuffer2 key)
		{
			key.Set(documentType);
		}

		/// <summary>The segment with the given tag anywhere in the document, or null.</summary>
		public SegmentRef y(string tag)
		{
			return Find(this, tag);
		}

		private static SegmentRef Find(ValidationSegment node, string tag)
		{
			for (int i = 0; i < node.GetChildCount(); i++)
			{
				ValidationSegment child = node.GetChild(i) as ValidationSegment;
				if (child is SegmentRef && child.GetTag() == tag)
				{
					return (SegmentRef)child;
				}
				if (child is ChildElementDefinition)
				{
					SegmentRef found = Find(child, tag);
					if (found != null)
					{
						return found;
					}
				}
			}
			return null;
		}
	}
}
