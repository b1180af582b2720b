/*
 * Parses a DELETE statement from its FROM keyword onward: the table name, then either a WHERE
 * EXISTS subquery or an ordinary optional WHERE clause. RenderPrefix writes it back as SQL, giving
 * the EXISTS form precedence over a plain WHERE clause.
 */
namespace SqliteOpsx
{
	public class DeleteStatement : SqlSelectParser
	{
		private SelectStatement _exist;

		public DeleteStatement()
		{
		}

		public DeleteStatement(SqlParser parser)
		{
			this.ParseColumn(parser);

			int pos = parser.GetPosition();

			// This reads ahead up to two tokens. If they are not WHERE EXISTS, the position is
			// restored so ParseOptionalWhere sees them again.
			if (Equals(parser.NextToken(), "WHERE") && Equals(parser.NextToken(), "EXISTS"))
			{
				// SELECT is consumed here because the SelectStatement constructor starts after it.
				parser.ExpectKeyword("SELECT");
				_exist = new SelectStatement(parser);
			}
			else
			{
				parser.SetPosition(pos);
				this.ParseOptionalWhere(parser, true);
				this.ReadColumnNames(parser);
			}
		}

		protected internal override SqlSelectParser Clone()
		{
			SqlSelectParser copySqliteStatement = new DeleteStatement();
			return copySqliteStatement;
		}

		public override string RenderPrefix(SqlParameterFormatter formatter)
		{
			SqlBuilder cmd = new SqlBuilder();
			cmd.Append("DELETE FROM ").Append(formatter.FormatParameter(RawText));

			if (_exist != null)
			{
				cmd.Append(" WHERE EXISTS ").Append(_exist.RenderPrefix(formatter));
			}
			else if (WhereClause != null)
			{
				cmd.Append(" WHERE ");
				WriteWhereClause(cmd, formatter);
			}

			return cmd.ToString();
		}

		public void ParseColumn(SqlParser parser)
		{
			parser.ExpectKeyword("FROM");
			Token tableName = parser.NextToken();

			// An empty token marks the end of the input.
			if (tableName.IsEmpty())
			{
				throw parser.CreateSyntaxError(ErrorFactory.Format("Expected table name but statement ended prematurely.", new object[0]));
			}
			LastToken = tableName;
			RawText = tableName.Text;
		}
	}
}
