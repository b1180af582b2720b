namespace QuadeRix
{
	internal partial class XmlPathReader
	{
		/// <summary>The text of the node at the path, or "" where the document has no such node.</summary>
		public string ReadValue(XmlParser parser, string path)
		{
			if (!parser.ExistsNode(path))
			{
				return "";
			}
			parser.ValidateXPath(path);
			return parser.GetNodeTextCache();
		}
	}
}
