namespace QuadeRix
{
	/// <summary>
	/// The events an XmlParser reports to its listener, under the names it calls them by:
	/// characters (uf), comment (uV), end element (Y), end prefix mapping (uZ), error (O), entity
	/// evaluation (M, whose one-element array the listener may overwrite), ignorable whitespace
	/// (Qi), meta (Qu), processing instruction (QQ), special section (e), start element (B) and
	/// start prefix mapping (g).
	/// </summary>
	internal interface IXmlEventSink
	{
		void uf(byte[] text);
		void uV(string text);
		void Y(string namespaceUri, string localName, string qualifiedName, bool isEmpty);
		void uZ(string prefix);
		void O(int code, string description);
		void M(string entity, string[] value);
		void Qi(string text);
		void Qu(string text);
		void QQ(string text);
		void e(string sectionId, string text);
		void B(string namespaceUri, string localName, string qualifiedName, bool isEmpty);
		void g(string prefix, string uri);
	}
}
