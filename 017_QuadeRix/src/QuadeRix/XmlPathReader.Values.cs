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

		/// <summary>The text of the node at the path (the name S3Connection calls ReadValue by).</summary>
		public string G(XmlParser parser, string path)
		{
			return ReadValue(parser, path);
		}

		/// <summary>The text of the node at the path whose "%i" stands for the index's position (index + 1).</summary>
		public string y(XmlParser parser, string path, int index)
		{
			return ReadValue(parser, path.Replace("%i", (index + 1).ToString()));
		}
	}
}
