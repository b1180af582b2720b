namespace DbOperations
{
	/// <summary>
	/// A REPLICATE statement; the tokens after the keyword are kept as they were read.
	/// </summary>
	public class TextComparer : SelectQuery2
	{
		public ColumnList<Token> Tokens = new ColumnList<Token>();

		public TextComparer(SqlParser parser)
		{
			for (Token token = parser.NextToken(); !token.IsWord(); token = parser.NextToken())
			{
				Tokens.Add(token);
			}
		}

		internal static int Compare<T0, T1>(T0 first, T1 second, int reserved1, int reserved2) where T0 : class where T1 : class
		{
			return string.Compare((string)(object)first, (string)(object)second);
		}
	}
}
