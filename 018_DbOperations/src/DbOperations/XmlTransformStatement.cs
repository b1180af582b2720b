namespace DbOperations
{
	/// <summary>
	/// A command written as markup rather than SQL; its text is kept whole.
	/// </summary>
	public class XmlTransformStatement : SelectQuery2
	{
		public string Text;

		public XmlTransformStatement(string text)
		{
			Text = text;
		}
	}
}
