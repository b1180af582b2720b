/*
 * Parses EXEC: a procedure name followed by an optional comma-separated list of arguments, each
 * stored in Columns as a ColumnAssignment of name and value token. An argument is either a bare
 * token or "name = value". Names or values are generated with an "@" prefix where missing.
 * RenderPrefix writes the list back as "name = value" pairs.
 */
namespace SqliteOpsx
{
	public class ExecStatement : SqlSelectParser
	{
		public ExecStatement()
		{
		}

		public ExecStatement(SqlParser parser)
		{
			// get the name of the procedure
			ParseProcedureName(parser);

			this.ParseParameters(parser);
		}

		private void ParseProcedureName(SqlParser parser)
		{
			Token name = parser.NextToken();

			if (name.IsEmpty())
			{
				throw parser.CreateSyntaxError(ErrorFactory.Format("Expected stored procedure name but statement ended prematurely.", new object[0]));
			}

			LastToken = name;
			RawText = name.Text;
		}

		private void ParseParameters(SqlParser parser)
		{
			// A procedure with no arguments is accepted.
			if (parser.IsAtEnd())
				return;

			while (true)
			{
				// [parameter name=]@variable,
				Token c = parser.NextToken();
				Token v = c;

				if (c.IsEmpty())
				{
					throw parser.CreateSyntaxError(ErrorFactory.Format("Expected parameter=value expression but statement ended prematurely.", new object[0]));
				}

				Token next = parser.PeekToken();

				// This handles a bare argument, one followed by a comma or at the end. An
				// identifier keeps its text as the name and becomes its own value, prefixed with
				// "@" when IsNameOrParameter is false, so x gives name "x" and value "@x". A
				// literal keeps its token as the value and takes a generated name "@" plus
				// NextParameterIndex, which is then incremented.
				if (parser.IsAtEnd() || Equals(next, ","))
				{
					if (c.Kind == TokenKind.Identifier)
					{
						v = new Token(c.IsNameOrParameter() ? c.Text : "@" + c.Text, TokenKind.Identifier);
					}
					else
					{
						c = new Token("@" + NextParameterIndex++, TokenKind.Identifier);
					}
				}
				else
				{
					Token op = parser.NextToken();
					v = parser.NextToken();

					if (op.IsEmpty() || v.IsEmpty())
					{
						throw parser.CreateSyntaxError(ErrorFactory.Format("Expected parameter=value expression but statement ended prematurely.", new object[0]));
					}

					if (!Equals(op, "="))
					{
						throw parser.CreateSyntaxError(ErrorFactory.Format("Expected '=' but found '{0}'.", new object[] { op.Text }));
					}

					// A placeholder value is replaced by the next generated "@" name, which also
					// advances NextParameterIndex.
					if (Equals(v, Token.Placeholder))
					{
						v = new Token("@" + NextParameterIndex++, TokenKind.Identifier);
					}
				}

				Columns.Add(new ColumnAssignment(c.Text, "", v));

				// After each argument, the input must end or continue with a comma.
				next = parser.PeekToken();
				if (next.IsEmpty())
					break;

				if (!Equals(next, ","))
				{
					throw parser.CreateSyntaxError(ErrorFactory.Format("Expected ',', found '{0}'", new object[] { next.Text }));
				}

				parser.NextToken();
			}
		}

		public override string RenderPrefix(SqlParameterFormatter formatter)
		{
			SqlBuilder cmd = new SqlBuilder();
			cmd.Append("EXEC ").Append(formatter.FormatParameter(RawText)).Append(" ");

			for (int i = 0; i < Columns.GetCount(); i++)
			{
				if (i > 0)
					cmd.Append(", ");

				cmd.Append(formatter.FormatParameter(Columns.GetItem(i).Name)).Append(" = ");

				// The same split as for comparison operands applies: name or parameter tokens use
				// Token.ToSql, and other tokens use SqlParser.RenderToken.
				if (Columns.GetItem(i).Value.IsNameOrParameter())
					cmd.Append(Columns.GetItem(i).Value.ToSql(formatter));
				else
					cmd.Append(SqlParser.RenderToken(Columns.GetItem(i).Value, formatter));
			}

			return cmd.ToString();
		}
	}
}
