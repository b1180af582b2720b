using System;


namespace FenreNix
{
	/// <summary>
	/// A qualified XML name: prefix, local name and namespace URI.
	/// </summary>
	sealed class QualifiedName
	{
		/// <summary>
		/// The local part of the name.
		/// </summary>
		public string LocalName;
		
		/// <summary>
		/// The prefix of the name.
		/// </summary>
		public string Prefix;
		
		/// <summary>
		/// The namespace URI of the name.
		/// </summary>
		public string NamespaceUri;
		
		/// <summary>
		/// The prefixed name ("prefix:local", or the local name alone).
		/// </summary>
		public string FullName;

		/// <summary>
		/// Create an empty <code>QualifiedName</code>.
		/// </summary>
		public QualifiedName()
		{
			LocalName = "";
			Prefix = "";
			NamespaceUri = "";
			FullName = "";
		}

		/// <summary>
		/// Create a <code>QualifiedName</code> with the given local name.
		/// </summary>
		/// <param name="localName">The local name.</param> 
		public QualifiedName(string localName)
		{
			LocalName = localName;
			Prefix = "";
			NamespaceUri = "";
			FullName = localName;
		}

		public QualifiedName(string prefix, string localName, string namespaceUri)
		{
			LocalName = localName;
			NamespaceUri = namespaceUri;
			SetPrefix(prefix);
		}

		/// <summary>
		/// Create a <code>QualifiedName</code> with the given prefix, local
		/// name, namespace URI and prefixed name.
		/// </summary>
        public QualifiedName(string prefix, string localName, string namespaceUri, string fullName)
		{
			LocalName = localName;
            this.Prefix = prefix;
			NamespaceUri = namespaceUri;
			FullName = fullName;
		}

		/// <summary>
		/// Create a new <code>QualifiedName</code> as a copy of a given instance.
		/// </summary>
		/// <param name="other">The instance to copy.</param>
		public QualifiedName(QualifiedName other)
		{
			this.LocalName = other.LocalName;
            this.Prefix = other.Prefix;
			this.NamespaceUri = other.NamespaceUri;
			this.FullName = other.FullName;
		}

		/// <summary>
		/// Get the namespace URI joined with the local name by a "/".
		/// </summary>
		public string BuildPath()
		{
			string path = LocalName;
			if (NamespaceUri.Length > 0 && !NamespaceUri.EndsWith("/"))
			{
				path = "/" + path;
			}
			path = NamespaceUri + path;
			return path;
		}

		/// <summary>
		/// Set the prefix and update the prefixed name.
		/// </summary>
		/// <param name="prefix">The new prefix.</param>
		public void SetPrefix(string prefix)
		{
			Prefix = prefix;
			if (Prefix.Length > 0)
			{
				FullName = Prefix + ":" + LocalName;
			}
			else
			{
				FullName = LocalName;
			}
		}

		public void SetLocalName(string localName)
		{
			LocalName = localName;
			this.SetPrefix(Prefix);
		}

		/// <summary>
		/// Check, ignoring case, whether the given string equals the prefixed
		/// name, the local name or the built path.
		/// </summary>
		public bool Matches(string name)
		{
			bool result = TextConverter.EqualsIgnoreCase(FullName, name) ||
				TextConverter.EqualsIgnoreCase(LocalName, name) ||
				TextConverter.EqualsIgnoreCase(name, BuildPath());
			return result;
		}
	}
}
