namespace QuadeRix
{
	/// <summary>
	/// A REPLICATE statement; the tokens after the keyword are kept as they were read.
	/// </summary>
	public class ReplicateStatement : SelectQuery2
	{
		public ListWrapper<Token> Tokens = new ListWrapper<Token>();

		public ReplicateStatement(SqlParser parser)
		{
			for (Token token = parser.v(); !token.IsEmpty(); token = parser.v())
			{
				Tokens.Add(token);
			}
		}
	}
}
