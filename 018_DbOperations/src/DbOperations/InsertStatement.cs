/*
 * Parses and renders an INSERT INTO statement. The parsing constructor reads INTO and the table
 * name, then either DEFAULT VALUES or a parenthesized column list. After that comes either a
 * nested SELECT, stored in Dialect with each selected column aliased to its target column, or a
 * VALUES tuple whose tokens become each column's Value, followed by ParseGroupBy. Render rebuilds
 * the text from TableName, Columns, Dialect and the IsDistinct flag, which marks the DEFAULT
 * VALUES form.
 */
namespace DbOperations
{
	public class InsertStatement : SelectQuery2
	{
		/// <summary>
		/// Leading keyword written by Render; protected internal so subclasses can replace it.
		/// </summary>
		protected internal string InsertKeyword = "INSERT";
		public InsertStatement()
		{
		}
		public InsertStatement(SqlParser parser)
		{
			this.ParseIntoClause(parser);
			// With DEFAULT VALUES no column list is read, and the VALUES tuple is skipped below.
			bool defaultValues = this.ParseDefaultValues(parser);
			if (!defaultValues)
			{
				ParseColumnList(parser);
			}
			// Only peeked, so that on the non-SELECT path the VALUES parser still sees this token.
			Token next = parser.PeekToken();
			if (TokenMatcher.q<object, object>(next, "SELECT", 825, 859))
			{
				parser.NextToken();
				Dialect = new SelectQuery(parser);
				// Columns pair up by position, e.g. INSERT INTO t (a, b) SELECT x, y gives x the
				// alias a and y the alias b, so the counts must be equal.
				if (Dialect.Columns.Count() != Columns.Count())
				{
					throw parser.CreateError(Messages.Format("SQL column count does not match.", new object[0]));
				}
				for (int index = 0; index < Columns.Count(); index++)
				{
					// A '*' on either side would break the one-to-one pairing by position, so it
					// is rejected.
					if (Community.CsharpSqlite.SQLiteClient.SqliteDataSourceEnumerator.j<string, string>(Columns.GetAt(index).Name, "*", 572, 'ɺ') || Community.CsharpSqlite.SQLiteClient.SqliteDataSourceEnumerator.j<string, string>(Dialect.Columns.GetAt(index).Name, "*", 673, '˧'))
					{
						throw Messages.Error("QueryException", "Column name '*' cannot be used for INSERT-SELECT query.", new object[0]);
					}
					Dialect.Columns.GetAt(index).Alias = Columns.GetAt(index).Name;
				}
			}
			else
			{
				if (!defaultValues)
				{
					ParseValues(parser);
				}
				// Runs on the VALUES and DEFAULT VALUES paths only, never after a nested SELECT.
				ParseGroupBy(parser);
			}
		}
		protected internal override SelectQuery2 CreateInstance()
		{
			return new InsertStatement();
		}
		public override string Render(QuoteStyle style)
		{
			TextBuffer buffer = new TextBuffer();
			buffer.Append(InsertKeyword).Append(" INTO ").Append(style.QuoteIdentifier(TableName));
			// The column list is omitted entirely when there are no columns.
			if (Columns.Count() > 0)
			{
				buffer.Append(" (");
				for (int index = 0; index < Columns.Count(); index++)
				{
					if (index > 0)
					{
						buffer.Append(", ");
					}
					buffer.Append(style.QuoteIdentifier(Columns.GetAt(index).Name));
				}
				buffer.Append(")");
			}
			// Checked in order: nested SELECT, then the DEFAULT VALUES flag, then VALUES; with no
			// columns and neither flag, nothing follows the table name.
			if (Dialect != null)
			{
				buffer.Append(" ").Append(Dialect.Render(style));
			}
			else if (IsDistinct)
			{
				buffer.Append(" DEFAULT VALUES");
			}
			else if (Columns.Count() > 0)
			{
				buffer.Append(" VALUES (");
				for (int index = 0; index < Columns.Count(); index++)
				{
					if (index > 0)
					{
						buffer.Append(", ");
					}
					// Variable values are resolved through the quote style; other tokens go
					// through SqlParser.Render.
					if (Columns.GetAt(index).Value.IsVariable())
					{
						buffer.Append(Columns.GetAt(index).Value.Resolve(style));
					}
					else
					{
						buffer.Append(SqlParser.Render(Columns.GetAt(index).Value, style));
					}
				}
				buffer.Append(")");
			}
			return (string)(object)Community.CsharpSqlite.SQLiteClient.SqliteSyntaxException.P<object>(buffer, 180, 'ì');
		}
		/// <summary>
		/// Consumes INTO and takes the next token as the table, keeping the token in EmptyToken and
		/// its text in TableName.
		/// </summary>
		public void ParseIntoClause(SqlParser parser)
		{
			parser.ExpectKeyword("INTO");
			Token token = parser.NextToken();
			if (token.IsWord())
			{
				throw parser.CreateError(Messages.Format("Expected table name but statement ended prematurely.", new object[0]));
			}
			EmptyToken = token;
			TableName = token.Text;
		}
		public bool ParseDefaultValues(SqlParser parser)
		{
			// Consumes tokens only when DEFAULT is next; VALUES must then follow, and IsDistinct
			// records the form for Render.
			Token token = parser.PeekToken();
			if (TokenMatcher.q<object, object>(token, "DEFAULT", 972, 942))
			{
				parser.NextToken();
				parser.ExpectKeyword("VALUES");
				IsDistinct = true;
				return true;
			}
			return false;
		}
		public void ParseColumnList(SqlParser parser)
		{
			// Requires '(' and leaves the column names up to ')' to ParseColumns.
			if (!TokenMatcher.q<object, object>(parser.NextToken(), "(", 142, 236))
			{
				throw parser.CreateError(Messages.Format("Expected '('. Found: {0}", new object[] { parser.CurrentToken() }));
			}
			ParseColumns(parser, ")");
		}
		/// <summary>
		/// Fills each column's Value in order from the VALUES tuple, which must hold exactly as
		/// many entries as Columns.
		/// </summary>
		public void ParseValues(SqlParser parser)
		{
			if (!TokenMatcher.q<object, object>(parser.NextToken(), "VALUES", 564, 598))
			{
				throw parser.CreateError(Messages.Format("Expected 'VALUES'. Found: {0}", new object[] { parser.CurrentToken() }));
			}
			if (!TokenMatcher.q<object, object>(parser.NextToken(), "(", 961, 931))
			{
				throw parser.CreateError(Messages.Format("Expected '('. Found: {0}", new object[] { parser.CurrentToken() }));
			}
			int index = 0;
			while (true)
			{
				Token token = parser.NextToken();
				if (token.IsWord())
				{
					throw parser.CreateError(Messages.Format("Expected value but statement ended prematurely.", new object[0]));
				}
				if (index >= Columns.Count())
				{
					throw parser.CreateError(Messages.Format("VALUE clause has more values than the column list.", new object[0]));
				}
				// A placeholder becomes a word token built from "@" and the counter's old value;
				// with ParameterIndex at 3 the token uses 3 and the counter becomes 4.
				if (TokenMatcher.q<object, object>(token, Token.Placeholder, 440, 474))
				{
					int parameterIndex = ParameterIndex;
					ParameterIndex = parameterIndex + 1;
					token = new Token(MelmeTro.DbOps.ListViews.ConcatToString<object, object>("@", (object)parameterIndex, 'µ', 'ô'), TokenKind.Word);
				}
				else if (token.Kind == TokenKind.Symbol && TokenMatcher.q<object, object>(token, "(", 140, 238))
				{
					// A parenthesized value such as (5) keeps only the inner token, and the
					// closing ')' is then required.
					token = parser.NextToken();
					parser.ExpectToken(")");
				}
				Columns.GetAt(index).Value = token;
				index++;
				// After each value, ')' ends the tuple and ',' continues it; anything else is an
				// error.
				token = parser.NextToken();
				if (token == null)
				{
					throw parser.CreateError(Messages.Format("Expected ')' but statement ended prematurely.", new object[0]));
				}
				if (TokenMatcher.q<object, object>(token, ")", 584, 554))
				{
					break;
				}
				if (!TokenMatcher.q<object, object>(token, ",", 8, 106))
				{
					throw parser.CreateError(Messages.Format("Expected ',', found '{0}'", new object[] { token }));
				}
			}
			// Reached after ')' when values ran short, e.g. two columns but one value.
			if (index < Columns.Count())
			{
				throw parser.CreateError(Messages.Format("VALUE clause has more values than the column list.", new object[0]));
			}
		}

		/// <summary>
		/// Sets the builder's Length directly; only the first two arguments are used.
		/// </summary>
		internal static void C(System.Text.StringBuilder builder, int length, int reserved1, int reserved2)
		{
			builder.Length = length;
		}
	}
}
