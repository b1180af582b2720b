namespace QuadeRix
{
	/// <summary>
	/// What CommentsPart (CommentsPart.cs) keeps while it parses: the author names (p), the 'extLst' element
	/// (G) and the text run being parsed (i).
	/// </summary>
	internal sealed class LegacyStore
	{
		internal ElementList p;
		internal string G;
		internal TextRun i;
	}
}
