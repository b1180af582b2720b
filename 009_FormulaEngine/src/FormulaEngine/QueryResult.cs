/*
 * Parses the body of a SELECT from a SqlTokenizer and renders it back as SQL text. Parsing runs in
 * a fixed sequence: a leading option (_LAST_, TOP or DISTINCT), the column list up to FROM, the
 * table list with joins, and WHERE. ORDER BY, GROUP BY, HAVING and LIMIT follow, each handled only
 * if the last token names it. The table list fills inherited state: ProcedureName gets the first
 * FROM table, Aliases maps each table to its alias, and GroupItems collects join entries. Orders,
 * Parameters, Limit and Offset hold the later clauses, and FormatSql reads the same fields,
 * choosing TOP or LIMIT by what the formatter reports.
 */
using MelmeTro;
using System;
using System.Text;

namespace FormulaEngine
{
	/// <summary>
	/// Implementation of SELECT statement.
	/// </summary>
	public class QueryResult : ColumnsRequest
	{

		/// <summary>
		/// Indicates whether this is a DISTINCT select.
		/// </summary>
		public bool Distinct2 = false;

		/// <summary>
		/// Instantiates the statement.
		/// </summary>
		public QueryResult() { }

		/// <summary>
		/// Instantiates the statement.
		/// </summary>
		/// <param name="parser">Parser to be used.</param>
		public QueryResult(SqlTokenizer parser)
		{
			// Parsing happens in the constructor, so a parse error surfaces from new
			// QueryResult(parser).
			this.ParseNameList(parser);
		}

		/// <summary>
		/// Parses from the parser.
		/// </summary>
		/// <param name="parser">Parser to be used.</param>
		protected internal virtual void ParseNameList(SqlTokenizer parser)
		{
			// Options come before the column list, which ParseColumnList reads until FROM.
			this.ParseCriteria(parser);
			this.ParseColumnList(parser, "FROM");
			// A SELECT without FROM stops here, so base.ParseNameList is not called either.
			if (parser.LastToken().IsEndOfInput()) // End of string.
			{
				return;
			}
			this.ParseFrom(parser);
			this.ParseWhere(parser, false);
			// Each clause is tested once, in the order ORDER, GROUP, HAVING, LIMIT, against the
			// token the previous step left as last.
			if (parser.LastToken().Equals("ORDER"))
			{
				this.ParseOrderBy(parser);
			}
			if (parser.LastToken().Equals("GROUP"))
			{
				this.ParseGroupBy(parser);
			}
			if (parser.LastToken().Equals("HAVING"))
			{
				this.ParseHaving(parser);
			}
			if (parser.LastToken().Equals("LIMIT"))
			{
				this.ParseLimit(parser);
			}
			// The base class gets the final pass over the tokenizer after all clauses.
			base.ParseNameList(parser);
		}

		protected internal override ColumnsRequest NewInstance()
		{
			ColumnsRequest result = new QueryResult();
			return result;
		}

		public override string FormatSql(SqlNameFormatter formatter)
		{
			StringBuilder stringBuilder = new StringBuilder();
			stringBuilder.Append("SELECT ");
			// HasTop is set by the _LAST_ option and is written back with that word.
			if (this.HasTop)
			{
				stringBuilder.Append("_LAST_ ");
			}
			if (this.Distinct2)
			{
				stringBuilder.Append("DISTINCT ");
			}
			bool useLimit = this.Limit >= 0;
			// A Limit of -1 means none. When the formatter reports IsIndexed, the limit is emitted
			// as TOP n before the columns and the LIMIT branch below is switched off.
			if (useLimit && formatter.IsIndexed())
			{
				stringBuilder.Append(" TOP ").Append(Limit).Append(" ");
				useLimit = false;
			}
			this.AppendColumns(stringBuilder, formatter);
			// Without a table name only the column list is rendered; WHERE, ORDER BY, GROUP BY and
			// LIMIT are skipped.
			if (ProcedureName == null || ProcedureName.Length == 0)
			{
				return stringBuilder.ToString();
			}
			stringBuilder.Append(" FROM ").Append(formatter.FormatName(ProcedureName));
			if (Where != null)
			{
				stringBuilder.Append(" WHERE ");
				this.AppendWhere(stringBuilder, formatter);
			}
			// ORDER BY is written before GROUP BY, in the same order the parser reads them.
			if (Orders.GetCount() > 0)
			{
				stringBuilder.Append(" ORDER BY ");
				for (int i = 0; i < Orders.GetCount(); i++)
				{
					if (i > 0)
					{
						stringBuilder.Append(", ");
					}
					stringBuilder.Append(formatter.FormatName(Orders.ElementAt(i).Name)).Append(" ").Append(this.GetDirectionText(Orders.ElementAt(i).Schema));
				}
			}
			// GROUP BY names come from Parameters, which ParseGroupBy fills.
			if (Parameters.GetCount() > 0)
			{
				stringBuilder.Append(" GROUP BY ");
				for (int i = 0; i < Parameters.GetCount(); i++)
				{
					if (i > 0)
					{
						stringBuilder.Append(", ");
					}
					stringBuilder.Append(formatter.FormatName(Parameters.ElementAt(i).Text));
				}
			}
			if (useLimit && formatter.IsQuoted())
			{
				// Otherwise added as TOP.
				stringBuilder.Append(" LIMIT ");
				// The offset is written as "offset," only when set and the formatter reports
				// IsEscaped: Offset 10 and Limit 5 give " LIMIT 10,5", or " LIMIT 5" without
				// IsEscaped.
				if (Offset != -1 && formatter.IsEscaped())
				{
					stringBuilder.Append(Offset + ",");
				}
				stringBuilder.Append(Limit);
			}
			return stringBuilder.ToString();
		}

		private string GetDirectionText(TableSchema direction)
		{
			// Any direction other than Descending is written as ASC.
			if (direction.Equals(TableSchema.Descending))
			{
				return "DESC";
			}
			return "ASC";
		}

		/// <summary>
		/// Parses the TOPN option.
		/// </summary>
		/// <param name="parser"></param>
		public void ParseCriteria(SqlTokenizer parser)
		{
			// Only one option is consumed: _LAST_ returns at once, and TOP excludes DISTINCT, so
			// "TOP 5 DISTINCT" leaves DISTINCT unread here.
			ColumnSpec current = parser.PeekToken();
			if (current.IsKeyword("_LAST_"))
			{
				parser.NextToken();
				this.HasTop = true;
				return;
			}
			if (current.IsKeyword("TOP"))
			{
				parser.NextToken();
				this.ParseTop(parser);
			}
			else
			{
				if (current.IsKeyword("DISTINCT"))
				{
					parser.NextToken();
					this.Distinct2 = true;
				}
			}
		}

		public void ParseJoin(SqlTokenizer parser, TypedStack<string> tables, bool[] isNatural)
		{
			while (true)
			{
				ColumnSpec current = parser.PeekToken();
				bool hasJoinType = false;
				string joinType = "";
				// Join type words are gathered into one string: LEFT, RIGHT or FULL, then an
				// optional INNER or OUTER, giving for example "LEFT OUTER"; after either, JOIN is
				// required.
				if (current.Equals("FULL") || current.Equals("LEFT") || current.Equals("RIGHT"))
				{
					joinType += current.Text.ToUpper();
					parser.NextToken();
					current = parser.PeekToken();
					hasJoinType = true;
				}
				if (current.Equals("INNER") || current.Equals("OUTER"))
				{
					if (hasJoinType)
					{
						joinType += " ";
					}
					joinType += current.Text.ToUpper();
					parser.NextToken();
					current = parser.PeekToken();
					hasJoinType = true;
				}
				if (hasJoinType)
				{
					parser.ExpectKeyword("JOIN");
				}
				else
				{
					if (!current.Equals("JOIN"))
					{
						break;
					}
					// A bare JOIN is recorded as INNER; a token that is neither a type word nor
					// JOIN ends the loop.
					joinType = "INNER";
					parser.NextToken();
				}
				// The joined table is pushed by ParseTableReference and popped here as the entry's
				// Alias, so it does not become the main table.
				this.ParseTableReference(parser, tables, isNatural);
				SelectColumn join = new SelectColumn();
				join.Name = joinType;
				join.Alias = ((tables.GetCount() > 0) ? tables.Pop() : "");
				parser.ExpectKeyword("ON");
				// The ON condition is parsed by the base class and stored as the entry's
				// Expression, which NameResolver later qualifies.
				join.Expression = base.ParseCriteria(parser);
				this.GroupItems.Add(join);
			}
		}

		public void ParseFrom(SqlTokenizer parser)
		{
			// The column list must have stopped on FROM.
			if (!parser.LastToken().Equals("FROM"))
			{
				throw parser.CreateError("Expected FROM but found: " + parser.LastToken());
			}
			TypedStack<string> tables = new TypedStack<string>();
			// isNatural is a one-element array so nested calls can share and reset the flag.
			this.ParseTableReference(parser, tables, new bool[1]);
			if (tables.GetCount() > 0)
			{
				// The table still on the stack is the first one listed, since joined and
				// comma-listed tables were popped into GroupItems. For FROM a, b: a stays, and b
				// becomes a NATURAL entry.
				this.ProcedureName = tables.Pop();
			}
			// Every parsed table adds an Aliases entry, so an empty map means no table followed
			// FROM.
			if (base.Aliases.CountEntries() <= 0)
			{
				throw parser.CreateError("Syntax error near: " + parser.LastToken());
			}
		}

		public void ParseTableReference(SqlTokenizer parser, TypedStack<string> tables, bool[] isNatural)
		{
			// An opening parenthesis starts a nested group, handled before the flat list.
			if (parser.PeekToken().Equals("("))
			{
				this.ParseParenthesized(parser, tables, isNatural);
			}
			while (this.ParseSelectItem(parser, tables, isNatural))
			{
				// Set when the item followed a comma; the table just pushed is popped into a
				// NATURAL join entry.
				if (isNatural[0])
				{
					SelectColumn join = new SelectColumn();
					join.Name = "NATURAL";
					join.Alias = ((tables.GetCount() > 0) ? tables.Pop() : "");
					this.GroupItems.Add(join);
				}
				isNatural[0] = false;
			}
		}

		private void ParseParenthesized(SqlTokenizer parser, TypedStack<string> tables, bool[] isNatural)
		{
			// unusedCounter is raised for the nested group and lowered after its closing
			// parenthesis.
			parser.unusedCounter++;
			parser.NextToken();
			while (true)
			{
				this.ParseTableReference(parser, tables, isNatural);
				ColumnSpec current = parser.PeekToken();
				// After each nested list the next token must be ')' to close or '(' to start
				// another group; anything else, including end of input, is an error.
				if (current.IsEndOfInput() || (!current.Equals(")") && !current.Equals("(")))
				{
					throw parser.CreateError("Missing closing parenthesis.");
				}
				if (current.Equals(")"))
				{
					break;
				}
			}
			parser.NextToken();
			parser.unusedCounter--;
		}

		public bool ParseSelectItem(SqlTokenizer parser, TypedStack<string> tables, bool[] isNatural)
		{
			// Returns false at a list end without consuming it, and true after reading one table
			// and its optional alias.
			ColumnSpec current = parser.PeekToken();
			if (this.IsJoinKeyword(current))
			{
				this.ParseJoin(parser, tables, isNatural);
				current = parser.PeekToken();
			}
			if (current.Equals(","))
			{
				parser.NextToken();
				current = parser.PeekToken();
				// A comma makes the next table a NATURAL join, and a comma directly before the end
				// of the list is an error.
				isNatural[0] = true;
				if (current.IsEndOfInput() || this.IsTableListEnd(current))
				{
					throw parser.CreateError("Syntax error near: " + current);
				}
			}
			if (this.IsTableListEnd(current))
			{
				return false;
			}
			string table = current.Text;
			string alias = "";
			parser.NextToken();
			current = parser.PeekToken();
			// AS is optional, and the alias must be a plain or quoted word.
			if (current.Equals("AS"))
			{
				parser.NextToken();
				current = parser.PeekToken();
			}
			if (!current.Equals(",") && !this.IsTableListEnd(current) && !this.IsJoinKeyword(current))
			{
				if (!this.IsAliasToken(current))
				{
					throw parser.CreateError("Syntax error near: " + parser.LastToken());
				}
				alias = current.Text;
				parser.NextToken();
			}
			// AS still being the last token means no alias followed it.
			if (parser.LastToken().Equals("AS"))
			{
				throw parser.CreateError("Syntax error near: " + parser.LastToken());
			}
			current = parser.PeekToken();
			// After the table and alias, only a comma, a join keyword or a list end may come.
			if (!current.Equals(",") && !this.IsTableListEnd(current) && !this.IsJoinKeyword(current))
			{
				throw parser.CreateError("Syntax error near: " + current);
			}
			// Every table is recorded in Aliases, with an empty alias when none was given.
			base.Aliases.Exchange(table, alias);
			tables.Push(table);
			return true;
		}

		private bool IsJoinKeyword(ColumnSpec token)
		{
			return (token.IsKeyword("JOIN") || token.IsKeyword("INNER") || token.IsKeyword("OUTER") || token.IsKeyword("LEFT") || token.IsKeyword("RIGHT") || token.IsKeyword("FULL"));
		}

		private bool IsTableListEnd(ColumnSpec token)
		{
			// Any symbol token, ON or ')' also ends a table list.
			return (token.IsEndOfInput() || token.IsKeyword("WHERE") || token.IsKeyword("LIMIT") || token.Kind == ValueKind.Symbol || token.IsKeyword("GROUP") || token.IsKeyword("ORDER") || token.IsKeyword("HAVING") || token.Equals("ON") || token.Equals(")"));
		}

		private bool IsAliasToken(ColumnSpec token)
		{
			return token.Kind == ValueKind.Word || token.Kind == ValueKind.QuotedWord;
		}

		/// <summary>
		/// Parses the ORDER BY.
		/// </summary>
		/// <param name="parser"></param>
		public void ParseOrderBy(SqlTokenizer parser)
		{
			ColumnSpec current = parser.LastToken();
			if (current.IsEndOfInput())
			{
				return;
			}
			if (!current.Equals("ORDER"))
			{
				throw parser.CreateError("Expected ORDER but found: " + current);
			}
			// After BY an identifier is read so that ParseSortItem can take it as LastToken.
			parser.ExpectKeyword("BY");
			ColumnSpec token = parser.ExpectIdentifier();
			while (true)
			{
				TableReference order = this.ParseSortItem(parser);
				this.Orders.Add(order);
				token = parser.LastToken();
				if (token.IsEndOfInput())
				{
					break;
				}
				string text = token.Text;
				if (TextHelper.EqualsIgnoreCase(text, ","))
				{
					parser.NextToken();
				}
				else
				{
					// The list ends quietly on any other token, such as HAVING; an unquoted GROUP
					// or LIMIT, or a symbol, raises the error instead.
					if ((!TextHelper.EqualsIgnoreCase(text, "GROUP") || token.IsQuoted) && (!TextHelper.EqualsIgnoreCase(text, "LIMIT") || token.IsQuoted) && token.Kind != ValueKind.Symbol)
					{
						break;
					}
					throw parser.CreateError("Expected column name or ',', found '" + token + "' instead.");
				}
			}
		}

		private TableReference ParseSortItem(SqlTokenizer parser)
		{
			ColumnSpec current = parser.LastToken();
			TableSchema direction = TableSchema.Ascending;
			// The token after the column is checked for ASC or DESC, and only a matching word is
			// consumed, leaving LastToken on the following separator or clause.
			ColumnSpec token = parser.NextToken();
			if (token.Equals("ASC"))
			{
				direction = TableSchema.Ascending;
				parser.NextToken();
			}
			else
			{
				if (token.Equals("DESC"))
				{
					direction = TableSchema.Descending;
					parser.NextToken();
				}
			}
			return new TableReference(current.Text, direction);
		}

		/// <summary>
		/// Parses the TOP keyword.
		/// </summary>
		/// <param name="parser"></param>
		private void ParseTop(SqlTokenizer parser)
		{
			this.ParseCount(parser, "TOP");
		}

		/// <summary>
		/// Parses the LIMIT option.
		/// </summary>
		/// <param name="parser"></param>
		private void ParseLimit(SqlTokenizer parser)
		{
			this.ParseCount(parser, "LIMIT");
		}

		/// <summary>
		/// Parses the count that follows the given keyword.
		/// </summary>
		/// <param name="parser"></param>
		private void ParseCount(SqlTokenizer parser, string keyword)
		{
			ColumnSpec current = parser.LastToken();
			if (current.IsEndOfInput())
			{
				// End of input just returns without setting anything.
				return;
			}
			if (!current.Equals(keyword))
			{
				throw parser.CreateError("Expected " + keyword + " but found: " + current.Text);
			}
			ColumnSpec token = parser.NextToken();
			bool[] parsed = new bool[1];
			// One number sets Limit; two separated by a comma set Offset to the first and Limit to
			// the second, so LIMIT 10, 5 gives Offset 10 and Limit 5.
			int first = this.ParseInteger(token, parsed);
			int count = first;
			if (!parsed[0])
			{
				throw parser.CreateError("Expecting number ',', found '" + token.Text + "' instead.");
			}
			if (parser.PeekToken().Equals(","))
			{
				parser.NextToken();
				token = parser.NextToken();
				count = this.ParseInteger(token, parsed);
				if (!parsed[0])
				{
					throw parser.CreateError("Expecting number ',', found '" + token.Text + "' instead.");
				}
				this.Offset = first;
			}
			this.Limit = count;
		}

		private int ParseInteger(ColumnSpec token, bool[] parsed)
		{
			// Non-number tokens, and text int.Parse rejects with FormatException, give -1 with
			// parsed false; an OverflowException is not caught.
			int result = -1;
			parsed[0] = false;
			try
			{
				if (token.Kind == ValueKind.Number)
				{
					result = int.Parse(token.Text);
					parsed[0] = true;
				}
			}
			catch (FormatException)
			{
			}
			return result;
		}

		/// <summary>
		/// Parses the HAVING clause.
		/// </summary>
		/// <param name="parser"></param>
		private void ParseHaving(SqlTokenizer parser)
		{
			ColumnSpec token = parser.LastToken();
			if (!token.Equals("HAVING"))
			{
				throw new Exception("Expected HAVING but found: " + token);
			}
			// The HAVING condition is parsed by the base class into Having.
			base.Having = base.ParseCriteria(parser);
		}

		/// <summary>
		/// Parses the GROUP BY.
		/// </summary>
		/// <param name="parser"></param>
		private void ParseGroupBy(SqlTokenizer parser)
		{
			ColumnSpec current = parser.LastToken();
			if (current.IsEndOfInput())
			{
				return;
			}
			if (!current.Equals("GROUP"))
			{
				throw parser.CreateError("Expected GROUP but found: " + current);
			}
			parser.ExpectKeyword("BY");
			ColumnSpec token;
			while (true)
			{
				token = parser.ExpectIdentifier();
				// Each item is read as an identifier token and kept as is in Parameters.
				this.Parameters.Add(token);
				token = parser.NextToken();
				if (token.IsEndOfInput())
				{
					break;
				}
				if (token.Equals(","))
				{
					continue;
				}
				// The list ends on end of input or on an ordinary word; an unquoted LIMIT or
				// HAVING, or a symbol, raises the error.
				if ((!token.Equals("LIMIT") && !token.Equals("HAVING") || token.IsQuoted) && token.Kind != ValueKind.Symbol)
				{
					break;
				}
				throw parser.CreateError("Expected column name or ',', found '" + token + "' instead.");
			}
		}
	}
}
