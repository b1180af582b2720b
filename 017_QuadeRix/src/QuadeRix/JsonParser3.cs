using System.Data.Common;

namespace QuadeRix
{
	/// <summary>
	/// A JSON document read into a tree of TreeNode2 (the feed parsers' node), over JsonParser2:
	/// the root is named "json", members are named by their keys, a value's JSON text is its
	/// buffer text. Also adds a parameter to a command's parameters and gives its index.
	/// </summary>
	internal sealed class JsonParser3
	{
		private readonly JsonParser2 parser;

		public JsonParser3(object owner, object syncRoot)
		{
			parser = new JsonParser2(owner, syncRoot);
		}

		/// <summary>Whether the document tree is built (SetBuildDom).</summary>
		public void SetSilent(bool value)
		{
			parser.SetBuildDom(value);
		}

		/// <summary>Parses the JSON text.</summary>
		public void TryParseInt(string text)
		{
			parser.WriteString(text);
		}

		/// <summary>The node at the path ("/" the root), as a detached TreeNode2 tree.</summary>
		public TreeNode2 FindNode(string path)
		{
			TreeNode node = parser.ParseIntValue2(path);
			return node == null ? null : Copy(node, null);
		}

		private static TreeNode2 Copy(TreeNode node, TreeNode2 parent)
		{
			TreeNode2 copy = new TreeNode2(parent, node.GetName(), node.Ordinal2);
			copy.SetBufferText(node.GetContent());
			ElementList children = node.CopyChildren();
			for (int i = 0; i < children.GetCount(); i++)
			{
				copy.AddChild(Copy((TreeNode)children[i], copy));
			}
			return copy;
		}

		internal static int AddAndGetIndex<T0, T1>(T1 parameters, T0 parameter, int key1, int key2) where T0 : class where T1 : DbParameterCollection
		{
			return parameters.Add(parameter);
		}
	}
}
