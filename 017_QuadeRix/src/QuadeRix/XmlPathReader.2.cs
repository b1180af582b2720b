namespace QuadeRix
{
	/// <summary>
	/// Reads node texts of a parsed XML response by XPath (the S3 and calendar clients).
	/// </summary>
	internal partial class XmlPathReader
	{
		/// <summary>
		/// The text of the node at an XPath of a parsed document, or "" when there is none.
		/// </summary>
		public string G(XmlParser parser, string xpath)
		{
			if (!parser.ExistsNode(xpath))
			{
				return "";
			}
			parser.ValidateXPath(xpath);
			return parser.GetNodeTextCache();
		}

		public string ReadValue(XmlParser parser, string xpath)
		{
			return this.G(parser, xpath);
		}

		/// <summary>
		/// The same, with the first "%i" of the path replaced by a position.
		/// </summary>
		public string y(XmlParser parser, string xpath, int index)
		{
			return this.G(parser, ReplaceIndex(xpath, index));
		}

		/// <summary>
		/// The same, with the first two "%i" of the path replaced by two positions.
		/// </summary>
		public string o(XmlParser parser, string xpath, int first, int second)
		{
			return this.G(parser, ReplaceIndex(ReplaceIndex(xpath, first), second));
		}

		private static string ReplaceIndex(string xpath, int index)
		{
			int at = xpath.IndexOf("%i");
			return at < 0 ? xpath : xpath.Substring(0, at) + index + xpath.Substring(at + 2);
		}
	}
}
