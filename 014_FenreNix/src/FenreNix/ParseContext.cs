using System.Collections;

namespace FenreNix
{
	/// <summary>
	/// The document of a node tree: its root (root, read as Root) and the names of its nodes, one
	/// QualifiedName for each qualified name and namespace.
	/// </summary>
	internal sealed class ParseContext
	{
		internal object root;
		private bool filled;
		private Hashtable names = new Hashtable();

		public object Root {
			get { return root; }
		}

		/// <summary>
		/// Empties the document.
		/// </summary>
		public void Clear() {
			root = null;
			names.Clear();
			filled = false;
		}

		/// <summary>
		/// Marks the document as filled from a stored tree.
		/// </summary>
		public void SetFilled(bool value) {
			filled = value;
		}

		public QualifiedName GetName(string qualifiedName, string prefix, string localName, string namespaceUri) {
			string key = namespaceUri + " " + qualifiedName;
			QualifiedName name = (QualifiedName) names[key];
			if (name == null) {
				name = new QualifiedName(prefix, localName, namespaceUri, qualifiedName);
				names[key] = name;
			}
			return name;
		}
	}
}
