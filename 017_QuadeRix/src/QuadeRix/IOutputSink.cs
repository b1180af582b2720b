namespace QuadeRix
{
	/// <summary>
	/// The events JsonParser2 reports to its owner as it parses: the characters of a value (uf),
	/// a path (QO), an error (O), whitespace (Qi) and markup (QY).
	/// </summary>
	internal interface IOutputSink
	{
		void uf(byte[] text);
		void QO(string path);
		void O(int code, string description);
		void Qi(string text);
		void QY(string text);
	}
}
