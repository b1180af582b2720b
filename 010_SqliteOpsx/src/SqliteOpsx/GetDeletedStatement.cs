/*
 * Parses GETDELETED from its FROM keyword: a table name, then an optional WHERE clause that must
 * be present whenever any tokens remain. RenderPrefix writes it back with the WHERE criteria
 * rendered directly through AppendSql.
 */
namespace SqliteOpsx
{
	public class GetDeletedStatement : SqlSelectParser
	{
		public GetDeletedStatement()
		{
		}

		public GetDeletedStatement(SqlParser parser)
		{
			parser.ExpectKeyword("FROM");
			this.ParseTableName(parser);
			ParseWhere(parser);
		}

		private void ParseWhere(SqlParser parser)
		{
			Token next = parser.PeekToken();

			// Any token left after the table name must start a WHERE clause, which ExpectKeyword
			// enforces.
			if (!next.IsEmpty())
			{
				parser.ExpectKeyword("WHERE");
				WhereClause = base.ParseWhereCriteria(parser);
			}
		}

		private void ParseTableName(SqlParser parser)
		{
			// The name is peeked and checked before it is consumed. This rejects both end of input
			// and WHERE directly after FROM.
			Token tableName = parser.PeekToken();

			if (tableName.IsEmpty())
			{
				throw parser.CreateSyntaxError(ErrorFactory.Format("Expected table name but statement ended prematurely.", new object[0]));
			}

			if (Equals(tableName, "WHERE"))
			{
				throw parser.CreateSyntaxError(ErrorFactory.Format("Expected table name before WHERE keyword.", new object[0]));
			}

			LastToken = tableName;
			RawText = tableName.Text;
			parser.NextToken();
		}

		protected internal override SqlSelectParser Clone()
		{
			GetDeletedStatement copySqliteStatement = new GetDeletedStatement();
			copySqliteStatement.LastToken = LastToken;
			copySqliteStatement.RawText = RawText;
			// The copy refers to the same WhereClause object rather than a clone of it.
			copySqliteStatement.WhereClause = WhereClause;
			return copySqliteStatement;
		}

		public override string RenderPrefix(SqlParameterFormatter formatter)
		{
			SqlBuilder cmd = new SqlBuilder();
			cmd.Append("GETDELETED FROM ").Append(formatter.FormatParameter(RawText));

			if (WhereClause != null)
			{
				cmd.Append(" WHERE ");
				WhereClause.AppendSql(cmd, formatter);
			}

			return cmd.ToString();
		}
	}
}
