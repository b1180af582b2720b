namespace QuadeRix
{
	/// <summary>
	/// The name of an XML element or attribute as XmlStreamParser resolves it and XPathNode keeps
	/// it: prefix (x), local name (A), namespace URI (K) and the name as written (p).
	/// </summary>
	internal sealed class NodeData
	{
		internal string x = "";
		internal string A = "";
		internal string K = "";
		internal string p = "";

		public NodeData()
		{
		}

		/// <summary>
		/// Splits a written name at its colon; the namespace stays empty.
		/// </summary>
		public NodeData(string name)
		{
			int colon = name.IndexOf(':');
			this.x = colon > 0 ? name.Substring(0, colon) : "";
			this.A = name.Substring(colon + 1);
			this.p = name;
		}

		public NodeData(NodeData other)
		{
			if (other != null)
			{
				this.x = other.x;
				this.A = other.A;
				this.K = other.K;
				this.p = other.p;
			}
		}

		public NodeData(string prefix, string localName, string uri, string name)
		{
			this.x = prefix;
			this.A = localName;
			this.K = uri;
			this.p = name;
		}

		public NodeData(string prefix, string localName, string uri)
			: this(prefix, localName, uri, EncodingHelper.IsNullOrEmpty(prefix) ? localName : prefix + ":" + localName)
		{
		}

		/// <summary>
		/// The namespace URI.
		/// </summary>
		public string G()
		{
			return this.K;
		}

		/// <summary>
		/// Sets the prefix; the written name follows it.
		/// </summary>
		public void L(string prefix)
		{
			this.x = prefix;
			this.p = EncodingHelper.IsNullOrEmpty(prefix) ? this.A : prefix + ":" + this.A;
		}

		/// <summary>
		/// A path step names this node by its written name, or by its local name alone.
		/// </summary>
		public bool k(string name)
		{
			return name == this.p || name == this.A;
		}

		/// <summary>
		/// Sets the local name; the written name follows it.
		/// </summary>
		public void q(string localName)
		{
			this.A = localName;
			this.p = EncodingHelper.IsNullOrEmpty(this.x) ? localName : this.x + ":" + localName;
		}
	}
}
