/*
 * Parses a SELECT statement from an SqlParser token stream into the inherited SqlSelectParser
 * state and renders it back to SQL text. ParseSource sets the order: leading modifier, result
 * columns, FROM with its table sources and joins, WHERE, then GROUP BY and ORDER BY in either
 * order, HAVING, a late ORDER BY, LIMIT, and finally ReadColumnNames. Table parsing recurses
 * through ParseTableSource, ParseSelectItems, ParseJoins and ParseNestedSources. These share a
 * token stack and a one-element bool array that works as a by-reference flag marking
 * comma-separated tables. RenderPrefix reads the filled fields (RawText, Options, Tokens,
 * Fragments, the row-limit indexes) and emits clauses in a fixed order, choosing TOP or LIMIT from
 * the formatter.
 */
using System;
using System.Collections;
using System.Data;

namespace SqliteOpsx
{
	public class SelectStatement : SqlSelectParser
	{
		/// <summary>
		/// Set only when a parenthesised table source starts with SELECT; the inner statement is
		/// parsed with its flag set to true.
		/// </summary>
		public SelectStatement Subquery;

		/// <summary>
		/// Set by a leading DISTINCT in ParseWhereCriteria and rendered right after SELECT and any
		/// _LAST_.
		/// </summary>
		public bool Distinct = false;

		/// <summary>
		/// Creates an unparsed statement with all fields at their defaults; Clone relies on this.
		/// </summary>
		public SelectStatement()
		{
		}

		/// <summary>
		/// Parses immediately from the parser's position, passing false as the flag that
		/// ParseSource hands on to ParseWhereClause.
		/// </summary>
		public SelectStatement(SqlParser v)
		{
			this.ParseSource(v, false);
		}

		/// <summary>
		/// Same as the one-argument form but lets the caller choose the flag; ParseTableSource
		/// passes true for subqueries.
		/// </summary>
		public SelectStatement(SqlParser v, bool a)
		{
			this.ParseSource(v, a);
		}

		/// <summary>
		/// If no token remains after the result columns, parsing stops there and FROM, all later
		/// clauses and ReadColumnNames are skipped, leaving a column-only statement.
		/// </summary>
		protected internal virtual void ParseSource(SqlParser v, bool a)
		{
			this.ParseWhereCriteria(v);
			base.ParseResultColumns(v, "FROM");
			if (!v.GetCurrentToken().IsEmpty())
			{
				this.ParseFrom(v);
				this.ParseWhereClause(v, false, a);
				bool flag = false;
				bool flag1 = false;
				// ORDER BY and GROUP BY may come in either order, each at most once here; for
				// GROUP BY a ORDER BY b the first pass takes GROUP and the second ORDER, and a
				// repeated keyword ends the loop and falls to the checks below.
				while (true)
				{
					if (DriverDescriptor.EqualsWithMask(v.GetCurrentToken(), "ORDER", 814, 808) && !flag)
					{
						this.ParseOrderBy(v);
						flag = true;
					}
					else if (DriverDescriptor.EqualsWithMask(v.GetCurrentToken(), "GROUP", 448, 454) && !flag1)
					{
						this.ParseGroupBy(v);
						flag1 = true;
					}
					else
					{
						break;
					}
				}
				// HAVING is checked only after the loop, so it is accepted after GROUP BY or ORDER
				// BY, and an ORDER BY following it is caught by the next check unless one was
				// already parsed.
				if (DriverDescriptor.EqualsWithMask(v.GetCurrentToken(), "HAVING", 704, 710))
				{
					this.ParseHaving(v);
				}
				if (DriverDescriptor.EqualsWithMask(v.GetCurrentToken(), "ORDER", 814, 808) && !flag)
				{
					this.ParseOrderBy(v);
				}
				// LIMIT is checked last; ParseLimit stores the count in FirstColumnIndex and an
				// optional offset in LastColumnIndex.
				if (DriverDescriptor.EqualsWithMask(v.GetCurrentToken(), "LIMIT", 848, 854))
				{
					this.ParseLimit(v);
				}
				this.ReadColumnNames(v);
			}
		}

		/// <summary>
		/// Returns a fresh, empty statement; none of this instance's parsed state is carried over.
		/// </summary>
		protected internal override SqlSelectParser Clone()
		{
			SqlSelectParser selectStatement = new SelectStatement();
			return selectStatement;
		}

		/// <summary>
		/// Emits clauses in a fixed order whatever the source order was: SELECT, _LAST_, DISTINCT,
		/// TOP, columns, FROM and its alias, joins, WHERE, GROUP BY, ORDER BY, LIMIT.
		/// </summary>
		public override string RenderPrefix(SqlParameterFormatter v)
		{
			SqlBuilder sqlBuilder = new SqlBuilder();
			sqlBuilder.Append("SELECT ");
			if (this.IsNested)
			{
				sqlBuilder.Append("_LAST_ ");
			}
			if (this.Distinct)
			{
				sqlBuilder.Append("DISTINCT ");
			}
			// nc records that a row count was parsed and is cleared once TOP is written, so the
			// count appears as TOP or as LIMIT but never both; with FirstColumnIndex 5 a trimmed
			// formatter gives TOP 5, otherwise a named one gives LIMIT 5.
			bool nc = this.FirstColumnIndex >= 0;
			if (nc && v.IsTrimmed())
			{
				sqlBuilder.Append(" TOP ").Append((object)this.FirstColumnIndex).Append(" ");
				nc = false;
			}
			this.WriteColumns(sqlBuilder, v);
			// Without a FROM table the text built so far is returned through DeleteRow.ToText, and
			// every later clause is skipped.
			if (this.RawText == null || Community.CsharpSqlite.SQLiteClient.SqliteSyntaxException.a(this.RawText, 280, 295) == 0)
			{
				return MelmeTro.SqliteOps.DeleteRow.ToText(sqlBuilder, 493, 439);
			}
			sqlBuilder.Append(" FROM ").Append(v.FormatParameter(this.RawText));
			// The main table's alias, when ParseSelectItems recorded one, is emitted with AS.
			if (base.ColumnAliases.Get(this.RawText) != null && !MelmeTro.SqliteOps.ListColumns.MatchesEnding(base.ColumnAliases.Get(this.RawText), "", 202, 160))
			{
				sqlBuilder.Append(MelmeTro.SqliteOps.SqliteNativeIxsaRenCommand.ConcatStrings(" AS ", v.FormatParameter(base.ColumnAliases.Get(this.RawText)), 474, 429));
			}
			if (this.Options != null)
			{
				// Each Options entry is a join: entries named NATURAL came from a comma in the
				// FROM list and render as a comma, others render their join type, so LEFT OUTER
				// becomes " LEFT OUTER JOIN ".
				for (int i = 0; i < this.Options.Count(); i++)
				{
					if (MelmeTro.SqliteOps.ListColumns.MatchesEnding(this.Options.Get(i).TableName, "NATURAL", 450, 424))
					{
						sqlBuilder.Append(", ");
					}
					else
					{
						sqlBuilder.Append(SqliteUtilityException.Concatenate(" ", this.Options.Get(i).TableName, " JOIN ", 22, 32));
					}
					sqlBuilder.Append(v.FormatParameter(this.Options.Get(i).Alias));
					if (base.ColumnAliases.Get(this.Options.Get(i).Alias) != null && !MelmeTro.SqliteOps.ListColumns.MatchesEnding(base.ColumnAliases.Get(this.Options.Get(i).Alias), "", 962, 936))
					{
						sqlBuilder.Append(MelmeTro.SqliteOps.SqliteNativeIxsaRenCommand.ConcatStrings(" AS ", v.FormatParameter(base.ColumnAliases.Get(this.Options.Get(i).Alias)), 543, 616));
					}
					// Only a BinaryExpression condition is written, as ON left operator right; any
					// other condition produces no ON text.
					if (this.Options.Get(i).Owner != null && this.Options.Get(i).Owner is BinaryExpression)
					{
						BinaryExpression ol = (BinaryExpression)this.Options.Get(i).Owner;
						sqlBuilder.Append(MelmeTro.SqliteOps.ListColumns.ConcatLines(new string[] { " ON ", v.FormatParameter(ol.leftToken.Text), " ", ol.operatorText, " ", v.FormatParameter(ol.rightToken.Text) }, 118, 28));
					}
				}
			}
			if (this.WhereClause != null)
			{
				sqlBuilder.Append(" WHERE ");
				this.WriteWhereClause(sqlBuilder, v);
			}
			// Tokens holds the GROUP BY columns and Fragments the ORDER BY items, filled by
			// ParseGroupBy and ParseOrderBy.
			if (this.Tokens.Count() > 0)
			{
				sqlBuilder.Append(" GROUP BY ");
				for (int j = 0; j < this.Tokens.Count(); j++)
				{
					if (j > 0)
					{
						sqlBuilder.Append(", ");
					}
					sqlBuilder.Append(v.FormatParameter(this.Tokens.Get(j).Text));
				}
			}
			if (this.Fragments.Count() > 0)
			{
				sqlBuilder.Append(" ORDER BY ");
				for (int k = 0; k < this.Fragments.Count(); k++)
				{
					if (k > 0)
					{
						sqlBuilder.Append(", ");
					}
					sqlBuilder.Append(v.FormatParameter(this.Fragments.Get(k).TableName)).Append(" ").Append(this.GetDirectionText(this.Fragments.Get(k).Scope));
				}
			}
			// LIMIT is written only if TOP was not and the formatter is named; the offset precedes
			// the count, so offset 10 and count 5 give LIMIT 10,5, and the offset is left out
			// unless the formatter skips nulls.
			if (nc && v.IsNamed())
			{
				sqlBuilder.Append(" LIMIT ");
				if (this.LastColumnIndex != -1 && v.SkipsNulls())
				{
					sqlBuilder.Append(this.LastColumnIndex + ",");
				}
				sqlBuilder.Append((object)this.FirstColumnIndex);
			}
			return sqlBuilder.ToString();
		}

		/// <summary>
		/// Maps QueryScope.Descending to DESC and any other scope to ASC.
		/// </summary>
		private string GetDirectionText(QueryScope v)
		{
			return DriverDescriptor.EqualsWithMask(v, QueryScope.Descending, 410, 412) ? "DESC" : "ASC";
		}

		/// <summary>
		/// Consumes at most one leading modifier after SELECT: _LAST_ marks the statement nested,
		/// TOP reads a row count, DISTINCT sets Distinct; any other token is left in place. It
		/// hides the base method of the same name, which is still called as base.ParseWhereCriteria
		/// to parse conditions.
		/// </summary>
		public new void ParseWhereCriteria(SqlParser v)
		{
			Token listColumn = v.PeekToken();
			if (listColumn.IsKeyword("_LAST_"))
			{
				v.NextToken();
				this.IsNested = true;
				return;
			}
			else if (listColumn.IsKeyword("TOP"))
			{
				v.NextToken();
				this.ParseTop(v);
				return;
			}
			else if (listColumn.IsKeyword("DISTINCT"))
			{
				v.NextToken();
				this.Distinct = true;
			}
		}

		/// <summary>
		/// Parses successive join clauses until the next token starts none. The type is built from
		/// an optional LEFT, RIGHT or FULL and an optional INNER or OUTER, separated by a space; if
		/// either is present JOIN must follow, and a bare JOIN is recorded as INNER.
		/// </summary>
		public void ParseJoins(SqlParser v, CriteriaStack<Token> a, bool[] G)
		{
			while (true)
			{
				Token listColumn = v.PeekToken();
				bool flag = false;
				string empty = "";
				if (DriverDescriptor.EqualsWithMask(listColumn, "FULL", 106, 108) || DriverDescriptor.EqualsWithMask(listColumn, "LEFT", 229, 227) || DriverDescriptor.EqualsWithMask(listColumn, "RIGHT", 316, 314))
				{
					empty = MelmeTro.SqliteOps.SqliteNativeIxsaRenCommand.ConcatStrings(empty, ColumnAliasSet.j(listColumn.Text, 651, 703), 29, 106);
					v.NextToken();
					listColumn = v.PeekToken();
					flag = true;
				}
				if (DriverDescriptor.EqualsWithMask(listColumn, "INNER", 731, 733) || DriverDescriptor.EqualsWithMask(listColumn, "OUTER", 793, 799))
				{
					if (flag)
					{
						empty = MelmeTro.SqliteOps.SqliteNativeIxsaRenCommand.ConcatStrings(empty, " ", 127, 8);
					}
					empty = MelmeTro.SqliteOps.SqliteNativeIxsaRenCommand.ConcatStrings(empty, ColumnAliasSet.j(listColumn.Text, 180, 128), 948, 963);
					v.NextToken();
					listColumn = v.PeekToken();
					flag = true;
				}
				if (flag)
				{
					v.ExpectKeyword("JOIN");
				}
				else if (!DriverDescriptor.EqualsWithMask(listColumn, "JOIN", 958, 952))
				{
					break;
				}
				else
				{
					empty = "INNER";
					v.NextToken();
				}
				// The joined table is pushed onto the shared stack by ParseTableSource and popped
				// here as this join's table, with an empty stack giving an empty alias; ON is then
				// required and its condition becomes the entry's Owner.
				this.ParseTableSource(v, a, G);
				CommandCache w = new CommandCache();
				w.TableName = empty;
				w.DefaultToken = (a.Count() > 0 ? a.Pop() : Token.Empty);
				w.Alias = (w.DefaultToken.Equals(Token.Empty) ? "" : w.DefaultToken.Text);
				v.ExpectKeyword("ON");
				w.Owner = base.ParseWhereCriteria(v);
				this.Options.Add(w);
			}
		}

		/// <summary>
		/// FROM must be the current token. After all sources are parsed, the token left on the
		/// stack becomes LastToken and RawText; that is the first table named, since joined and
		/// comma-separated tables were already popped.
		/// </summary>
		public void ParseFrom(SqlParser v)
		{
			if (!DriverDescriptor.EqualsWithMask(v.GetCurrentToken(), "FROM", 443, 445))
			{
				throw v.CreateSyntaxError(ErrorFactory.Format("Expected FROM. Found: {0}", new object[] { v.GetCurrentToken() }));
			}
			CriteriaStack<Token> listColumns = new CriteriaStack<Token>();
			this.ParseTableSource(v, listColumns, new bool[] { false });
			if (listColumns.Count() > 0)
			{
				this.LastToken = listColumns.Pop();
				this.RawText = this.LastToken.Text;
			}
			if (base.ColumnAliases.Count() <= 0)
			{
				v.CreateSyntaxError(ErrorFactory.Format("Syntax error near [{0}]", new object[] { v.GetCurrentToken() }));
			}
		}

		/// <summary>
		/// Parses one table source and any tables that follow it. A leading OpenBrace token causes
		/// three tokens to be skipped, and an opening parenthesis starts either a subquery or a
		/// nested list of sources.
		/// </summary>
		public void ParseTableSource(SqlParser v, CriteriaStack<Token> a, bool[] G)
		{
			Token listColumn = v.PeekToken();
			if (DriverDescriptor.EqualsWithMask(listColumn, Token.OpenBrace, 478, 472))
			{
				v.NextToken();
				v.NextToken();
				listColumn = v.NextToken();
			}
			if (DriverDescriptor.EqualsWithMask(listColumn, "(", 66, 68))
			{
				v.NextToken();
				listColumn = v.PeekToken();
				if (DriverDescriptor.EqualsWithMask(listColumn, "SELECT", 79, 73))
				{
					v.NextToken();
					this.Subquery = new SelectStatement(v, true);
				}
				else
				{
					this.ParseNestedSources(v, a, G);
				}
			}
			// Each table read after a comma (flag set in ParseSelectItems) is popped and stored as
			// a NATURAL entry, so for FROM a, b the stack keeps a and b becomes an Options entry;
			// the flag is then reset for the next item.
			while (this.ParseSelectItems(v, a, G))
			{
				if (G[0])
				{
					CommandCache dMl31 = new CommandCache();
					dMl31.TableName = "NATURAL";
					dMl31.DefaultToken = (a.Count() > 0 ? a.Pop() : Token.Empty);
					dMl31.Alias = (DriverDescriptor.EqualsWithMask(dMl31.DefaultToken, Token.Empty, 658, 660) ? "" : dMl31.DefaultToken.Text);
					this.Options.Add(dMl31);
				}
				G[0] = false;
			}
		}

		/// <summary>
		/// Parses sources inside parentheses, counting nesting in ParseDepth, and requires a
		/// closing parenthesis right after the first ParseTableSource call returns, so the loop
		/// body runs once.
		/// </summary>
		private void ParseNestedSources(SqlParser v, CriteriaStack<Token> a, bool[] G)
		{
			v.ParseDepth++;
			while (true)
			{
				this.ParseTableSource(v, a, G);
				Token listColumn = v.PeekToken();
				// Anything but ")" after the sources, the end of input too, is reported as a missing
				// closing parenthesis.
				if (listColumn.IsEmpty() || !DriverDescriptor.EqualsWithMask(listColumn, ")", 773, 771))
				{
					throw v.CreateSyntaxError(ErrorFactory.Format("Missing closing parenthesis.", new object[0]));
				}
				else if (DriverDescriptor.EqualsWithMask(listColumn, ")", 773, 771))
				{
					v.NextToken();
					v.ParseDepth--;
					return;
				}
			}
		}

		/// <summary>
		/// Consumes one table name with an optional alias and returns true, or returns false at a
		/// clause end or at a closing brace, which it consumes. Joins before the name are parsed
		/// first, and a comma sets the shared flag and must be followed by another table.
		/// </summary>
		public bool ParseSelectItems(SqlParser v, CriteriaStack<Token> a, bool[] G)
		{
			Token listColumn = v.PeekToken();
			if (this.IsJoinKeyword(listColumn))
			{
				this.ParseJoins(v, a, G);
				listColumn = v.PeekToken();
			}
			if (DriverDescriptor.EqualsWithMask(listColumn, ",", 622, 616))
			{
				v.NextToken();
				listColumn = v.PeekToken();
				G[0] = true;
				if (listColumn.IsEmpty() || this.IsClauseEnd(listColumn))
				{
					throw v.CreateSyntaxError(ErrorFactory.Format("Syntax error near [{0}]", new object[] { listColumn }));
				}
			}
			if (this.IsClauseEnd(listColumn))
			{
				return false;
			}
			else if (DriverDescriptor.EqualsWithMask(listColumn, Token.CloseBrace, 170, 172))
			{
				v.NextToken();
				return false;
			}
			else
			{
				// The alias may follow AS or stand alone and must be an identifier or quoted
				// identifier; after the name and alias only a comma, a clause end or a join
				// keyword may come next.
				Token dMl27 = listColumn;
				string dMl271 = "";
				v.NextToken();
				listColumn = v.PeekToken();
				if (DriverDescriptor.EqualsWithMask(listColumn, "AS", 1023, 1017))
				{
					v.NextToken();
					listColumn = v.PeekToken();
				}
				if (!DriverDescriptor.EqualsWithMask(listColumn, ",", 755, 757) && !this.IsClauseEnd(listColumn) && !this.IsJoinKeyword(listColumn))
				{
					if (!this.IsAliasToken(listColumn))
					{
						throw v.CreateSyntaxError(ErrorFactory.Format("Syntax error near [{0}]", new object[] { v.GetCurrentToken() }));
					}
					else
					{
						dMl271 = listColumn.Text;
						v.NextToken();
					}
				}
				if (DriverDescriptor.EqualsWithMask(v.GetCurrentToken(), "AS", 880, 886))
				{
					throw v.CreateSyntaxError(ErrorFactory.Format("Syntax error near [{0}]", new object[] { v.GetCurrentToken() }));
				}
				else
				{
					listColumn = v.PeekToken();
					if (!DriverDescriptor.EqualsWithMask(listColumn, ",", 8, 14) && !this.IsClauseEnd(listColumn) && !this.IsJoinKeyword(listColumn))
					{
						throw v.CreateSyntaxError(ErrorFactory.Format("Syntax error near [{0}]", new object[] { listColumn }));
					}
					else
					{
						// A missing alias is stored as an empty string, and the table token is
						// pushed for the caller to pop.
						base.ColumnAliases.Set(dMl27.Text, dMl271);
						this.ColumnTypes.Set(dMl27.Text, dMl27);
						a.Push(dMl27);
						return true;
					}
				}
			}
		}

		private bool IsJoinKeyword(Token v)
		{
			return v.IsKeyword("JOIN") || v.IsKeyword("INNER") || v.IsKeyword("OUTER") || v.IsKeyword("LEFT") || v.IsKeyword("RIGHT") || v.IsKeyword("FULL");
		}

		/// <summary>
		/// Tokens that end a table list: end of input, WHERE, LIMIT, GROUP, ORDER, HAVING, ON, a
		/// closing parenthesis, or any delimiter token.
		/// </summary>
		private bool IsClauseEnd(Token v)
		{
			return v.IsEmpty() || v.IsKeyword("WHERE") || v.IsKeyword("LIMIT") || v.Kind == TokenKind.Delimiter || v.IsKeyword("GROUP") || v.IsKeyword("ORDER") || v.IsKeyword("HAVING") || DriverDescriptor.EqualsWithMask(v, "ON", 505, 511) || DriverDescriptor.EqualsWithMask(v, ")", 133, 131);
		}

		private bool IsAliasToken(Token v)
		{
			return v.Kind == TokenKind.Identifier || v.Kind == TokenKind.QuotedIdentifier;
		}

		/// <summary>
		/// Starts with ORDER as the current token, while empty input returns with nothing added,
		/// then requires BY and an identifier and reads comma-separated items. It stops at end of
		/// input, an unquoted GROUP or LIMIT, or a delimiter, so GROUP BY may follow as ParseSource
		/// allows.
		/// </summary>
		public void ParseOrderBy(SqlParser v)
		{
			Token listColumn = v.GetCurrentToken();
			if (listColumn.IsEmpty())
			{
				return;
			}
			else if (!DriverDescriptor.EqualsWithMask(listColumn, "ORDER", 942, 936))
			{
				throw v.CreateSyntaxError(ErrorFactory.Format("Expected ORDER. Found: {0}", new object[] { listColumn }));
			}
			else
			{
				v.ExpectKeyword("BY");
				v.ExpectIdentifier();
				while (true)
				{
					TableReference d = this.ParseOrderItem(v);
					this.Fragments.Add(d);
					listColumn = v.GetCurrentToken();
					if (listColumn.IsEmpty())
					{
						return;
					}
					string str = listColumn.Text;
					if (KeywordComparer.EqualsIgnoreCase(str, ","))
					{
						v.NextToken();
					}
					else if ((!KeywordComparer.EqualsIgnoreCase(str, "GROUP") || listColumn.IsQuoted) && (!KeywordComparer.EqualsIgnoreCase(str, "LIMIT") || listColumn.IsQuoted) && listColumn.Kind != TokenKind.Delimiter)
					{
						throw v.CreateSyntaxError(ErrorFactory.Format("Expected a column name or ','. Found '{0}' instead.", new object[] { listColumn }));
					}
					else
					{
						return;
					}
				}
			}
		}

		/// <summary>
		/// Takes the current token as the column and advances; a following ASC or DESC is consumed,
		/// and ascending is the default.
		/// </summary>
		private TableReference ParseOrderItem(SqlParser v)
		{
			Token listColumn = v.GetCurrentToken();
			QueryScope y = QueryScope.Ascending;
			Token listColumn1 = v.NextToken();
			if (DriverDescriptor.EqualsWithMask(listColumn1, "ASC", 290, 292))
			{
				y = QueryScope.Ascending;
				v.NextToken();
			}
			else if (DriverDescriptor.EqualsWithMask(listColumn1, "DESC", 901, 899))
			{
				y = QueryScope.Descending;
				v.NextToken();
			}
			return new TableReference(listColumn, y);
		}

		private void ParseTop(SqlParser v)
		{
			this.ParseRowLimit(v, "TOP");
		}

		private void ParseLimit(SqlParser v)
		{
			this.ParseRowLimit(v, "LIMIT");
		}

		/// <summary>
		/// Handles TOP n, LIMIT n and LIMIT offset, count. One number becomes FirstColumnIndex;
		/// with two, as in LIMIT 10, 5, the first (10) goes to LastColumnIndex and the second (5)
		/// to FirstColumnIndex. A non-number in either place is a syntax error.
		/// </summary>
		private void ParseRowLimit(SqlParser v, string a)
		{
			Token listColumn = v.GetCurrentToken();
			if (listColumn.IsEmpty())
			{
				return;
			}
			else if (!DriverDescriptor.EqualsWithMask(listColumn, a, 719, 713))
			{
				throw v.CreateSyntaxError(ErrorFactory.Format("Expected {0}. Found: {1}", new object[] { a, listColumn.Text }));
			}
			else
			{
				Token dMl13 = v.NextToken();
				bool[] flag = new bool[] { false };
				int num = this.TryParseNumber(dMl13, flag);
				int num1 = num;
				if (flag[0])
				{
					Token listColumn1 = v.PeekToken();
					if (DriverDescriptor.EqualsWithMask(listColumn1, ",", 80, 86))
					{
						v.NextToken();
						dMl13 = v.NextToken();
						num1 = this.TryParseNumber(dMl13, flag);
						if (!flag[0])
						{
							throw v.CreateSyntaxError(ErrorFactory.Format("Expected a number or ','. Found '{0}' instead.", new object[] { dMl13.Text }));
						}
						this.LastColumnIndex = num;
					}
					this.FirstColumnIndex = num1;
					return;
				}
				else
				{
					throw v.CreateSyntaxError(ErrorFactory.Format("Expected a number or ','. Found '{0}' instead.", new object[] { dMl13.Text }));
				}
			}
		}

		/// <summary>
		/// Returns -1 with the flag false unless the token is a Number token that NumberParser.f
		/// parses; a FormatException is caught and leaves the flag false, while other exceptions
		/// propagate.
		/// </summary>
		private int TryParseNumber(Token v, bool[] a)
		{
			int num = -1;
			a[0] = false;
			try
			{
				if (v.Kind == TokenKind.Number)
				{
					num = NumberParser.f(v.Text, 485, 421);
					a[0] = true;
				}
			}
			catch (FormatException)
			{
			}
			return num;
		}

		/// <summary>
		/// Stores the condition parsed by base.ParseWhereCriteria as HavingClause, then advances
		/// one token.
		/// </summary>
		private void ParseHaving(SqlParser v)
		{
			Token listColumn = v.GetCurrentToken();
			if (!DriverDescriptor.EqualsWithMask(listColumn, "HAVING", 375, 369))
			{
				throw ErrorFactory.Create("QueryException", "Expected HAVING. Found: {0}", new object[] { listColumn });
			}
			else
			{
				this.HavingClause = base.ParseWhereCriteria(v);
				v.NextToken();
				return;
			}
		}

		/// <summary>
		/// Reads comma-separated identifiers after GROUP BY into Tokens. The list ends at end of
		/// input, an unquoted LIMIT, HAVING or ORDER, or a delimiter; any other token, a quoted
		/// keyword included, raises a syntax error.
		/// </summary>
		private void ParseGroupBy(SqlParser v)
		{
			Token listColumn = v.GetCurrentToken();
			if (listColumn.IsEmpty())
			{
				return;
			}
			else if (!DriverDescriptor.EqualsWithMask(listColumn, "GROUP", 165, 163))
			{
				throw v.CreateSyntaxError(ErrorFactory.Format("Expected GROUP. Found: {0}", new object[] { listColumn }));
			}
			else
			{
				v.ExpectKeyword("BY");
				while (true)
				{
					Token dMl13 = v.ExpectIdentifier();
					this.Tokens.Add(dMl13);
					dMl13 = v.NextToken();
					if (dMl13.IsEmpty())
					{
						return;
					}
					if (DriverDescriptor.EqualsWithMask(dMl13, ",", 405, 403))
					{
						continue;
					}
					else if ((!DriverDescriptor.EqualsWithMask(dMl13, "LIMIT", 598, 592) && !DriverDescriptor.EqualsWithMask(dMl13, "HAVING", 447, 441) && !DriverDescriptor.EqualsWithMask(dMl13, "ORDER", 918, 912) || dMl13.IsQuoted) && dMl13.Kind != TokenKind.Delimiter)
					{
						throw v.CreateSyntaxError(ErrorFactory.Format("Expected a column name or ','. Found '{0}' instead.", new object[] { dMl13 }));
					}
					else
					{
						return;
					}
				}
			}
		}

		/// <summary>
		/// Returns the collection's enumerator; the two int arguments are ignored.
		/// </summary>
		internal static IEnumerator GetRowEnumerator(InternalDataCollectionBase c, int d, int e)
		{
			return c.GetEnumerator();
		}

		/// <summary>
		/// Plain String.StartsWith of c with prefix d, ignoring the int arguments;
		/// Token.IsNameOrParameter uses it to find names starting with @.
		/// </summary>
		internal static bool StartsWithText(string c, string d, int e, int h)
		{
			return c.StartsWith(d);
		}

		internal static int ConvertToUtc(ref DateTime c, int d, int e)
		{
			return c.Hour;
		}
	}
}
