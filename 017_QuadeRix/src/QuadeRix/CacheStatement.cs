namespace QuadeRix
{
	/// <summary>
	/// A CACHE statement: the tokens between the keyword and SELECT (table, SCHEMA ONLY, WITH
	/// TRUNCATE) are kept as they were read, and the SELECT that fills the cache is parsed into t.
	/// </summary>
	public class CacheStatement : SelectQuery2
	{
		public ListWrapper<Token> Tokens = new ListWrapper<Token>();
		public SelectQuery2 t;

		public CacheStatement(SqlParser parser)
		{
			for (Token token = parser.D(); !token.IsEmpty(); token = parser.D())
			{
				if (ConnectionFacade5.ValuesEqual<object, object>(token, "SELECT", 391, 478))
				{
					parser.v();
					t = new SelectQuery(parser);
					break;
				}
				Tokens.Add(parser.v());
			}
		}
	}
}
