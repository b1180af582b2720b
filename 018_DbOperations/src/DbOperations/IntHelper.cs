namespace DbOperations
{
	/// <summary>
	/// A COMMIT statement; the tokens after the keyword are kept as they were read.
	/// </summary>
	public class IntHelper : SelectQuery2
	{
		public ColumnList<Token> Tokens = new ColumnList<Token>();

		public IntHelper(SqlParser parser)
		{
			for (Token token = parser.NextToken(); !token.IsWord(); token = parser.NextToken())
			{
				Tokens.Add(token);
			}
		}

		internal static System.Reflection.Assembly I<T0>(T0 assemblyName, int reserved1, int reserved2) where T0 : class
		{
			return System.Reflection.Assembly.Load((string)(object)assemblyName);
		}
	}
}
