using System.Collections;
using System.IO;

namespace QuadeRix
{
	/// <summary>
	/// Reads a JSON schema (the JSON mirror of the tree EdiWriter2.j writes) into a schema document (k):
	/// {"name":..., "docType":..., "specName":..., "version":..., "content":[
	///   {"seg":"BEG", "minOccurs":1, "maxOccurs":1},
	///   {"loop":"N1Loop", "minOccurs":0, "maxOccurs":200, "content":[...]}]}
	/// The segments, composites and elements the schema refers to come from the dictionary file
	/// (and from the schema itself): {"segments":[{"id":"BEG", "name":..., "content":[{"ref":"353",
	/// "minOccurs":1, "maxOccurs":1}, ...]}], "composites":[same form], "elements":[{"id":"353",
	/// "name":..., "type":"ID", "minLen":2, "maxLen":2, "enum":"00,01"}]}. References name an entry
	/// by its id when useId is set, else by its name.
	/// </summary>
	internal sealed class JsonParser
	{
		private const int Unbounded = 99999;

		private readonly Hashtable segs = new Hashtable();
		private readonly Hashtable coms = new Hashtable();
		private readonly Hashtable elms = new Hashtable();
		private readonly Hashtable sequenceKeys = new Hashtable();
		private bool useId;

		public EdiWriter2 k(string path, string dictionaryPath, bool useId)
		{
			this.useId = useId;
			TreeNode2 root = Read(path);
			if (!string.IsNullOrEmpty(dictionaryPath))
			{
				Index(Read(dictionaryPath));
			}
			Index(root);
			EdiWriter2 document = new EdiWriter2();
			string name = Text(root, "name") ?? Path.GetFileNameWithoutExtension(path);
			string version = Text(root, "version") ?? "";
			document.SetName(name);
			document.G(Text(root, "specName"));
			document.F(version);
			// Without a docType the document is keyed as the SEF reader keys it: "version(5)-name".
			document.n(Text(root, "docType") ?? (version.Length > 0 ? (version.Length > 5 ? version.Substring(0, 5) : version) + "-" + name : ""));
			AddNodes(document, root.FindChild("content"));
			return document;
		}

		private static TreeNode2 Read(string path)
		{
			JsonParser3 reader = new JsonParser3(null, new object());
			reader.SetSilent(true);
			reader.TryParseInt(File.ReadAllText(path));
			TreeNode2 root = reader.FindNode("/");
			if (root == null)
			{
				throw new ConnectionException(1044, "Invalid JSON schema: " + path + ".");
			}
			return root;
		}

		/// <summary>The dictionary entries, keyed by id or by name (useId).</summary>
		private void Index(TreeNode2 root)
		{
			Index(root.FindChild("segments"), segs);
			Index(root.FindChild("composites"), coms);
			Index(root.FindChild("elements"), elms);
		}

		private void Index(TreeNode2 list, Hashtable table)
		{
			for (int i = 0; list != null && i < list.GetSize(); i++)
			{
				TreeNode2 entry = list.GetChildAt(i);
				string key = Text(entry, useId ? "id" : "name");
				if (key != null)
					table[key] = entry;
			}
		}

		/// <summary>The "seg" and "loop" items of a content list.</summary>
		private void AddNodes(ValidationSegment parent, TreeNode2 content)
		{
			for (int i = 0; content != null && i < content.GetSize(); i++)
			{
				TreeNode2 item = content.GetChildAt(i);
				if (item.FindChild("seg") != null)
				{
					parent.AddChild(Segment(item));
					continue;
				}
				if (item.FindChild("loop") == null)
					continue;
				ChildElementDefinition loop = new ChildElementDefinition();
				AddNodes(loop, item.FindChild("content"));
				string loopId = Text(item, "loop");
				if (string.IsNullOrEmpty(loopId) && loop.GetChildCount() > 0)
					loopId = ((ValidationSegment)loop.GetChild(0)).GetTag() + "Loop";
				loop.SetName(EdiHelpers.NextSequenceKey(sequenceKeys, loopId, true));
				// A loop is required when its first segment is, unless it says otherwise.
				loop.SetMinOccurs(Number(item, "minOccurs", loop.GetChildCount() > 0 && ((ValidationSegment)loop.GetChild(0)).GetMinOccurs() > 0 ? 1 : 0));
				loop.SetMaxOccurs(Number(item, "maxOccurs", 1));
				parent.AddChild(loop);
			}
		}

		private SegmentRef Segment(TreeNode2 item)
		{
			string reference = Text(item, "seg") ?? "";
			TreeNode2 definition = segs[reference] as TreeNode2;
			string id = definition != null ? Text(definition, "id") ?? reference : reference;
			SegmentRef segment = new SegmentRef();
			segment.SetTag(id);
			segment.SetName(EdiHelpers.NextSequenceKey(sequenceKeys, id, false));
			segment.SetMinOccurs(Number(item, "minOccurs", 0));
			segment.SetMaxOccurs(Number(item, "maxOccurs", 1));
			TreeNode2 content = definition == null ? null : definition.FindChild("content");
			for (int i = 0; content != null && i < content.GetSize(); i++)
			{
				TreeNode2 usage = content.GetChildAt(i);
				string name = Name(id, i + 1);
				TreeNode2 composite = coms[Text(usage, "ref") ?? ""] as TreeNode2;
				if (composite == null)
				{
					segment.AddElement(Simple(name, usage));
					continue;
				}
				SequenceElement group = new SequenceElement();
				group.SetName(name);
				group.SetMinOccurs(Number(usage, "minOccurs", 0));
				group.SetMaxOccurs(Number(usage, "maxOccurs", 1));
				TreeNode2 parts = composite.FindChild("content");
				for (int j = 0; parts != null && j < parts.GetSize(); j++)
				{
					group.AddChild(Simple(Name(name, j + 1), parts.GetChildAt(j)));
				}
				segment.AddElement(group);
			}
			return segment;
		}

		/// <summary>An element use ({"ref", "minOccurs", "maxOccurs"}) with its dictionary definition.</summary>
		private SchemaFacet Simple(string name, TreeNode2 usage)
		{
			SchemaFacet element = new SchemaFacet();
			element.SetName(name);
			((ElementBase)element).SetMinOccurs(Number(usage, "minOccurs", 0));
			element.SetMaxOccurs(Number(usage, "maxOccurs", 1));
			TreeNode2 definition = elms[Text(usage, "ref") ?? ""] as TreeNode2;
			if (definition != null)
			{
				element.SetItemCount(Number(definition, "minLen", 0));
				// SchemaFacet's own SetMinOccurs takes the maximum length, as the other schema readers call it.
				element.SetMinOccurs(Number(definition, "maxLen", 0));
				// The type is the schema's number (as EdiWriter2.j writes it) or the X12/EDIFACT data type.
				string type = Text(definition, "type") ?? "";
				int index;
				element.SetBaseIndex(int.TryParse(type, out index) ? index : type == "R" || (type.StartsWith("N") && type.Length <= 2) ? 4 : type == "DT" ? 5 : type == "TM" ? 6 : 3);
				string codes = Text(definition, "enum");
				if (!string.IsNullOrEmpty(codes))
					element.AddItemsFromText(codes, codes.Length);
			}
			return element;
		}

		/// <summary>The value of a member, its quotes taken off; null when absent.</summary>
		private static string Text(TreeNode2 node, string member)
		{
			TreeNode2 child = node.FindChild(member);
			string value = child == null ? null : child.GetBufferText();
			if (value != null && value.Length > 1 && value[0] == '"' && value[value.Length - 1] == '"')
				value = value.Substring(1, value.Length - 2);
			return value == "null" ? null : value;
		}

		/// <summary>A number member; "unbounded" or ">1" for any number.</summary>
		private static int Number(TreeNode2 node, string member, int fallback)
		{
			string text = (Text(node, member) ?? "").Trim();
			int value;
			return text == "unbounded" || text.StartsWith(">") ? Unbounded : int.TryParse(text, out value) ? value : fallback;
		}

		private static string Name(string prefix, int index)
		{
			TextBuffer2 buffer = new TextBuffer2();
			EdiHelpers.AppendZeroPadded2(prefix, index, buffer);
			return buffer.GetText();
		}
	}
}
