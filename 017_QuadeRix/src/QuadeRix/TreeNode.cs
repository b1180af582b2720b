using System;

namespace QuadeRix
{
	/// <summary>
	/// One node of the DOM tree JsonParser2 builds: its name (the key, "" for an array element,
	/// "json" for the root), its text content, the character offsets where it starts (Ordinal2)
	/// and ends (Rank) in the parsed text, its parent and its children.
	/// </summary>
	internal sealed class TreeNode
	{
		private TreeNode parent;
		private string name;
		private ElementList children = new ElementList();

		/// <summary>The text of the node (the values read inside it).</summary>
		internal TextBuffer3 Content = new TextBuffer3();

		/// <summary>The offset of the node's first character in the parsed text.</summary>
		internal int Ordinal2;

		/// <summary>The offset just after the node's last character, set when the node closes.</summary>
		internal int Rank;

		public TreeNode(TreeNode parent, string name, int offset)
		{
			this.parent = parent;
			this.name = EncodingHelper.NullToEmptyString(name);
			Ordinal2 = offset;
			Rank = offset;
		}

		public TreeNode(TreeNode parent, int offset) : this(parent, "", offset)
		{
		}

		public TreeNode GetParent() { return parent; }
		public string GetName() { return name; }
		public void SetName(string value) { name = EncodingHelper.NullToEmptyString(value); }
		public void AppendChild(TreeNode child) { children.Add(child); }
		public int CountChildren() { return children.Count; }
		public string GetContent() { return Content.ToText(); }

		/// <summary>The first child, or null.</summary>
		public TreeNode GetFirstChild()
		{
			return children.Count > 0 ? (TreeNode)children[0] : null;
		}

		/// <summary>The next sibling (the name OAuthConnection walks the children by), or null.</summary>
		public TreeNode GetOsMajorVersion()
		{
			if (parent == null)
			{
				return null;
			}
			int index = parent.children.IndexOf(this);
			return index >= 0 && index + 1 < parent.children.Count ? (TreeNode)parent.children[index + 1] : null;
		}

		/// <summary>A copy of the list of children.</summary>
		public ElementList CopyChildren()
		{
			ElementList copy = new ElementList();
			copy.AddRange(children);
			return copy;
		}

		/// <summary>
		/// The path of the node from the root, a named node by its name and an array element by
		/// its position: "/json/items/[2]/name".
		/// </summary>
		public string GetFullPath()
		{
			if (parent == null)
			{
				return "/" + name;
			}
			string step = name.Length > 0 ? name : "[" + (parent.children.IndexOf(this) + 1) + "]";
			return parent.GetFullPath() + "/" + step;
		}

		/// <summary>
		/// Follows the path's steps from this node: a name selects the first child of that name
		/// (any case when ignoreCase), "[n]" the n-th child (from 1; a negative n counts from the
		/// end), "name[n]" the n-th child of that name, ".." the parent. From the root the first
		/// step names the root itself. Null when a step finds nothing.
		/// </summary>
		public TreeNode ResolveQuery(StringTokenizer2 steps, bool fromRoot, bool ignoreCase)
		{
			TreeNode node = this;
			bool first = fromRoot;
			while (steps.HasMoreTokens() && node != null)
			{
				string step = steps.NextToken();
				if (step.Length == 0 || step == ".")
				{
					continue;
				}
				if (first)
				{
					first = false;
					if (string.Equals(step, node.name, ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal))
					{
						continue;
					}
				}
				node = step == ".." ? node.parent : node.FindChild(step, ignoreCase);
			}
			return node;
		}

		private TreeNode FindChild(string step, bool ignoreCase)
		{
			string childName = step;
			int position = 0;
			int bracket = step.IndexOf('[');
			if (bracket >= 0 && step.EndsWith("]"))
			{
				childName = step.Substring(0, bracket);
				if (!int.TryParse(step.Substring(bracket + 1, step.Length - bracket - 2), out position))
				{
					return null;
				}
			}
			ElementList matches = new ElementList();
			foreach (object item in children)
			{
				TreeNode child = (TreeNode)item;
				if (childName.Length == 0 || string.Equals(child.name, childName, ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal))
				{
					matches.Add(child);
				}
			}
			if (position == 0)
			{
				return matches.Count > 0 && childName.Length > 0 ? (TreeNode)matches[0] : null;
			}
			int index = position > 0 ? position - 1 : matches.Count + position;
			return index >= 0 && index < matches.Count ? (TreeNode)matches[index] : null;
		}
	}
}
