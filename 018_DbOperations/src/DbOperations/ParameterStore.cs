namespace DbOperations
{
	/// <summary>
	/// A CACHE statement; the tokens after the keyword are kept as they were read.
	/// </summary>
	public class ParameterStore : SelectQuery2
	{
		public ColumnList<Token> Tokens = new ColumnList<Token>();
		public SelectQuery2 SubStatement;

		public ParameterStore(SqlParser parser)
		{
			for (Token token = parser.NextToken(); !token.IsWord(); token = parser.NextToken())
			{
				Tokens.Add(token);
			}
		}
	}
}
