namespace DbOperations
{
	/// <summary>
	/// A CHECKCACHE statement; the tokens after the keyword are kept as they were read.
	/// </summary>
	public class CollectionHelper : SelectQuery2
	{
		public ColumnList<Token> Tokens = new ColumnList<Token>();

		public CollectionHelper(SqlParser parser)
		{
			for (Token token = parser.NextToken(); !token.IsWord(); token = parser.NextToken())
			{
				Tokens.Add(token);
			}
		}
	}
}
