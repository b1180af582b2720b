using MelmeTro;

namespace QuadeRix
{
	/// <summary>
	/// Walks an XML text by the engine's paths, such as "/", "/tasks/task" or "/[1]/[2]", for the
	/// task and item files. The XmlStreamParser builds the document tree and keeps the text it read,
	/// so an element's own XML can be handed on.
	/// </summary>
	internal sealed class RssXmlNavigator
	{
		private readonly XmlStreamParser parser;

		internal RssXmlNavigator(RSBContext context, string xml)
		{
			parser = new XmlStreamParser(null, context);
			parser.SetTreeEnabled(true);
			parser.SetCapture(true);
			parser.ParseText(xml);
		}

		public bool HasXPathFilter(string path)
		{
			return parser.HasXPathMatch(path);
		}

		/// <summary>Throws "Invalid XPath." when the path selects no element.</summary>
		public void SetCurrentPath(string path)
		{
			parser.ValidateXPath(path);
		}

		public string GetCurrentName()
		{
			return parser.GetCurrentName();
		}

		public string GetCurrentText()
		{
			return parser.GetCurrentText();
		}

		/// <summary>The number of child elements of the current element.</summary>
		public int GetCount()
		{
			return parser.GetDescendantCount();
		}

		public string GetXml(string path)
		{
			parser.ValidateXPath(path);
			return parser.GetOuterText();
		}
	}
}
