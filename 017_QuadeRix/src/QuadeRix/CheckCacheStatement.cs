namespace QuadeRix
{
	/// <summary>
	/// A CHECKCACHE statement; the tokens after the keyword are kept as they were read.
	/// </summary>
	public class CheckCacheStatement : SelectQuery2
	{
		public ListWrapper<Token> Tokens = new ListWrapper<Token>();

		public CheckCacheStatement(SqlParser parser)
		{
			for (Token token = parser.v(); !token.IsEmpty(); token = parser.v())
			{
				Tokens.Add(token);
			}
		}
	}
}
