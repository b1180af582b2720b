using System.Collections;

namespace FenreNix
{
	/// <summary>
	/// The document of a node tree: its root (og, read as Root) and the names of its nodes, one
	/// QualifiedName for each qualified name and namespace.
	/// </summary>
	internal sealed class ParseContext
	{
		internal object og;
		private bool filled;
		private Hashtable names = new Hashtable();

		public object Root {
			get { return og; }
		}

		/// <summary>
		/// Empties the document.
		/// </summary>
		public void Cn() {
			og = null;
			names.Clear();
			filled = false;
		}

		/// <summary>
		/// Marks the document as filled from a stored tree.
		/// </summary>
		public void yT(bool value) {
			filled = value;
		}

		public QualifiedName L(string qualifiedName, string prefix, string localName, string namespaceUri) {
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
