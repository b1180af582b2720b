/*
 * Parses FROM, a table name and an optional WHERE criteria, in that order, and renders them back
 * as a GETDELETED FROM statement. The table token is kept in EmptyToken and its text in TableName,
 * and parsed criteria go to Where. Render writes the WHERE part only when Where was set.
 * CreateInstance supplies a fresh empty instance, and ConvertToLower is a static helper that
 * lowercases a string passed as a class-typed argument.
 */
namespace DbOperations
{
	public class SelectStatement2 : SelectQuery2
	{
		public SelectStatement2()
		{
		}
		public SelectStatement2(SqlParser parser)
		{
			parser.ExpectKeyword("FROM");
			ParseTableName(parser);
			this.ParseWhereClause(parser);
		}
		private void ParseWhereClause(SqlParser parser)
		{
			// The WHERE clause is read only when the peeked token is not a word; the WHERE keyword
			// must then be present.
			Token token = parser.PeekToken();
			if (!token.IsWord())
			{
				parser.ExpectKeyword("WHERE");
				Where = ParseCriteria(parser);
			}
		}
		private void ParseTableName(SqlParser parser)
		{
			// Peeks first so that WHERE in the table position is rejected; the token is consumed
			// only after both checks pass.
			Token token = parser.PeekToken();
			if (token.IsWord())
			{
				throw parser.CreateError(Messages.Format("Expected table name but statement ended prematurely.", new object[0]));
			}
			if (TokenMatcher.q<object, object>(token, "WHERE", 325, 295))
			{
				throw parser.CreateError(Messages.Format("Expected table name before WHERE keyword.", new object[0]));
			}
			EmptyToken = token;
			TableName = token.Text;
			parser.NextToken();
		}
		protected internal override SelectQuery2 CreateInstance()
		{
			return new SelectStatement2();
		}
		public override string Render(QuoteStyle style)
		{
			TextBuffer buffer = new TextBuffer();
			buffer.Append("GETDELETED FROM ").Append(style.QuoteIdentifier(TableName));
			if (Where != null)
			{
				buffer.Append(" WHERE ");
				Where.WriteSql(buffer, style);
			}
			return (string)(object)Community.CsharpSqlite.SQLiteClient.SqliteSyntaxException.P<object>(buffer, 913, 'ω');
		}

		internal static string ConvertToLower<T0>(T0 text, int reserved1, int reserved2) where T0 : class
		{
			// Throws InvalidCastException if text is not a string; ToLower without a culture uses
			// the current culture.
			return ((string)(object)text).ToLower();
		}
	}
}
