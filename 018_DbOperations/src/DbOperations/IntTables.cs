namespace DbOperations
{
	/// <summary>
	/// A RESET statement; the tokens after the keyword are kept as they were read.
	/// </summary>
	public class IntTables : SelectQuery2
	{
		public ColumnList<Token> Tokens = new ColumnList<Token>();

		public IntTables(SqlParser parser)
		{
			for (Token token = parser.NextToken(); !token.IsWord(); token = parser.NextToken())
			{
				Tokens.Add(token);
			}
		}
	}
}
