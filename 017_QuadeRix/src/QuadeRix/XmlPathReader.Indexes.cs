namespace QuadeRix
{
	/// <summary>
	/// Reads node texts of a parsed XML response by XPath (the S3 and calendar clients).
	/// </summary>
	internal partial class XmlPathReader
	{
		/// <summary>
		/// The text of the node at the path whose first two "%i" stand for two indexes' positions
		/// (index + 1), as y fills one.
		/// </summary>
		public string o(XmlParser parser, string xpath, int first, int second)
		{
			return ReadValue(parser, ReplaceIndex(ReplaceIndex(xpath, first + 1), second + 1));
		}

		private static string ReplaceIndex(string xpath, int position)
		{
			int at = xpath.IndexOf("%i");
			return at < 0 ? xpath : xpath.Substring(0, at) + position + xpath.Substring(at + 2);
		}
	}
}
