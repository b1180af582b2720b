/*
 * Parses SQL-like statement text into query objects and renders them back to SQL text. QueryBase
 * holds the parts of a parsed query and supplies shared parsing steps: a column list with unique
 * aliases, function calls including CAST, and WHERE criteria built into a Condition tree by an
 * operator-stack loop that applies NOT through De Morgan's laws. The parsing methods all move the
 * same SqlParser through its current and peeked tokens, so they must be called in statement order.
 * '?' markers are renamed @1, @2, ... through the NextParameterIndex counter, which the WHERE
 * parser and StoredProcedureCall both use. DataTypeMapper turns SQL type names into type names
 * from a lazily filled static table.
 */
using System;
using System.Text;

namespace App.Metadata
{
	/// <summary>
	/// Base for parsed statements; subclasses are expected to override CreateInstance for Clone and
	/// Render for ToSql, since the base versions return null and an empty string.
	/// </summary>
	public class QueryBase
	{
		protected internal QueryBase()
		{
		}

		/// <summary>
		/// Copied onto every column ParseColumn builds and passed down as the table name to
		/// ParseColumnExpression.
		/// </summary>
		private string tableName;
		public ItemMap<string, string> Aliases = new ItemMap<string, string>();
		public ItemList<ColumnAssignment> Columns = new ItemList<ColumnAssignment>();
		public string ObjectName = "";
		public Condition Where = null;
		public Condition Having = null;
		public ItemList<JoinClause> Joins = new ItemList<JoinClause>();
		public ItemList<ColumnValueSpec> GroupBy = new ItemList<ColumnValueSpec>();
		public ItemList<TableAlias> OrderBy = new ItemList<TableAlias>();
		public bool Distinct = false;
		public bool Locked = false;
		public bool HasSubqueryColumns = false;
		public int Limit = -1;
		public int Offset = -1;
		protected internal int NextParameterIndex = 1;
		/// <summary>
		/// Alias-kind tokens found by ParseAliasList and ParseColumnExpression, kept in order with
		/// duplicates.
		/// </summary>
		public ItemList<string> UsedAliases = new ItemList<string>();
		/// <summary>
		/// Builds a copy through CreateInstance; columns are cloned one by one, while GroupBy and
		/// OrderBy entries are added as the same objects.
		/// </summary>
		public QueryBase Clone()
		{
			// The fresh instance brings its own empty GroupBy and OrderBy lists, which the loops
			// below fill.
			QueryBase copy = this.CreateInstance();
			copy.Columns = new ItemList<ColumnAssignment>();
			ItemEnumerator<ColumnAssignment> enumerator = this.Columns.GetItems();
			try
			{
				while (enumerator.MoveNext())
				{
					ColumnAssignment column = enumerator.Current;
					copy.Columns.Add(column.Clone());
				}
			}
			finally
			{
				if (enumerator != null)
				{
					((IDisposable)enumerator).Dispose();
				}
			}
			copy.ObjectName = this.ObjectName;
			if (this.Where != null)
			{
				// The copy takes the Normalize result rather than the source's Condition
				// reference.
				copy.Where = this.Where.Normalize();
			}
			if (this.Having != null)
			{
				copy.Having = this.Having.Normalize();
			}
			copy.Joins = new ItemList<JoinClause>();
			ItemEnumerator<JoinClause> enumerator2 = this.Joins.GetItems();
			try
			{
				while (enumerator2.MoveNext())
				{
					JoinClause join = enumerator2.Current;
					// The copy gets a new join list, and each entry is rebuilt from the source
					// join's Table and On values.
					copy.Joins.Add(new JoinClause(join.Table, join.On));
				}
			}
			finally
			{
				if (enumerator2 != null)
				{
					((IDisposable)enumerator2).Dispose();
				}
			}
			ItemEnumerator<ColumnValueSpec> enumerator3 = this.GroupBy.GetItems();
			try
			{
				while (enumerator3.MoveNext())
				{
					ColumnValueSpec item = enumerator3.Current;
					copy.GroupBy.Add(item);
				}
			}
			finally
			{
				if (enumerator3 != null)
				{
					((IDisposable)enumerator3).Dispose();
				}
			}
			ItemEnumerator<TableAlias> enumerator4 = this.OrderBy.GetItems();
			try
			{
				while (enumerator4.MoveNext())
				{
					TableAlias order = enumerator4.Current;
					copy.OrderBy.Add(order);
				}
			}
			finally
			{
				if (enumerator4 != null)
				{
					((IDisposable)enumerator4).Dispose();
				}
			}
			// When Aliases is null, the copy keeps whatever map CreateInstance gave it.
			if (this.Aliases != null)
			{
				copy.Aliases = new ItemMap<string, string>();
				ObjectEnumerator enumerator5 = this.Aliases.GetKeys();
				while (enumerator5.HasNext())
				{
					string text = (string)enumerator5.NextItem();
					copy.Aliases.Put(text, this.Aliases.Get(text));
				}
			}
			// HasSubqueryColumns, UsedAliases and NextParameterIndex are not copied here.
			copy.Distinct = this.Distinct;
			copy.Locked = this.Locked;
			copy.Limit = this.Limit;
			copy.Offset = this.Offset;
			return copy;
		}

		public string ToSql()
		{
			// Renders with the default identifier quoting.
			return this.Render(IdentifierQuoter.Default);
		}

		public virtual string Render(IdentifierQuoter quoter)
		{
			return "";
		}

		protected internal virtual QueryBase CreateInstance()
		{
			return null;
		}

		/// <summary>
		/// Writes the select list as comma-separated items, with each item formatted by its Kind.
		/// </summary>
		protected internal void AppendColumns(System.Text.StringBuilder builder, IdentifierQuoter quoter)
		{
			bool flag = false;
			ItemEnumerator<ColumnAssignment> enumerator = this.Columns.GetItems();
			try
			{
				while (enumerator.MoveNext())
				{
					ColumnAssignment column = enumerator.Current;
					if (flag)
					{
						builder.Append(", ");
					}
					if (column.Kind == ParameterDirection2.Column)
					{
						// A bare '*' is written as is, because quoting it would turn it into a
						// column name.
						if (column.ColumnName.Equals("*"))
						{
							builder.Append(column.ColumnName);
						}
						else
						{
							builder.Append(quoter.Format(column.ColumnName));
						}
						// AS is added only for a non-empty alias that differs from the column
						// name, so a column aliased to itself renders without AS.
						if (column.Alias != null && !column.Alias.Equals("") && !column.Alias.Equals(column.ColumnName))
						{
							builder.Append(" AS ").Append(quoter.Format(column.Alias));
						}
					}
					else
					{
						if (column.Kind == ParameterDirection2.Function)
						{
							// Function columns write their own expression text, and only their
							// alias is quoted.
							builder.Append(((IdentityFunction)column).GetExpression());
							if (column.Alias != null && !column.Alias.Equals(""))
							{
								builder.Append(" AS ").Append(quoter.Format(column.Alias));
							}
						}
						else
						{
							if (column.Kind == ParameterDirection2.Value)
							{
								// A Value column renders its literal token followed by its alias,
								// for example 5 AS Column0.
								builder.Append(SqlParser.FormatTokenFor(column.Expression, quoter)).Append(" AS ").Append(quoter.Format(column.Alias));
							}
						}
					}
					// Set after each item, so the separator goes before every item except the
					// first.
					flag = true;
				}
			}
			finally
			{
				if (enumerator != null)
				{
					((IDisposable)enumerator).Dispose();
				}
			}
		}

		/// <summary>
		/// Requires Where to be set; ParseWhereClause can leave it null.
		/// </summary>
		protected internal void AppendWhere(System.Text.StringBuilder builder, IdentifierQuoter quoter)
		{
			this.Where.AppendTo(builder, quoter);
		}

		/// <summary>
		/// Records the current token if it is an alias, then consumes every directly following
		/// alias token.
		/// </summary>
		protected internal void ParseAliasList(SqlParser parser)
		{
			ColumnValueSpec token = parser.CurrentToken();
			if (token.Kind == TokenKind.Alias)
			{
				UsedAliases.Add(token.Value);
			}
			while (parser.PeekToken().Kind == TokenKind.Alias)
			{
				ColumnValueSpec alias = parser.ReadToken();
				UsedAliases.Add(alias.Value);
			}
		}

		/// <summary>
		/// Parses columns until the terminator token or end of input; an explicit alias or the
		/// column name is made unique within this one list.
		/// </summary>
		protected internal void ParseColumnList(SqlParser parser, string terminator)
		{
			DatePartMap names = new DatePartMap();
			ColumnAssignment column = null;
			// Moves past the current token so that ParseColumn starts on the first column.
			ColumnValueSpec token = parser.ReadToken();
			while (true)
			{
				column = this.ParseColumn(parser);
				this.AssignAlias(names, column);
				if (column is IdentityFunction)
				{
					this.HasSubqueryColumns = true;
				}
				this.Columns.Add(column);
				token = parser.CurrentToken();
				if (token.Equals(terminator) || token.IsEnd())
				{
					break;
				}
				// Anything other than the terminator, end or ',' after a column is a syntax error.
				if (!token.Equals(","))
				{
					throw parser.CreateParseError(string.Concat(new object[]
					{
						"Expected column name, ',', or '",
						terminator,
						"', found '",
						token,
						"' instead."
					}));
				}
				parser.ReadToken();
			}
		}

		/// <summary>
		/// An explicit alias is the base name; otherwise the column name is used, and either one is
		/// made unique.
		/// </summary>
		private void AssignAlias(DatePartMap names, ColumnAssignment column)
		{
			if (column.Alias != null && !column.Alias.Equals(""))
			{
				column.Alias = this.GetUniqueName(names, column.Alias);
				return;
			}
			column.Alias = this.GetUniqueName(names, column.ColumnName);
		}

		/// <summary>
		/// Tries the normalized name first, then appends 1, 2, ... until it is free; two columns
		/// both named id end up as id and id1.
		/// </summary>
		private string GetUniqueName(DatePartMap names, string name)
		{
			string text = name = CacheDefinition.NormalizeName(name);
			int num = 1;
			while (this.NameExists(names, name))
			{
				name = text + num;
				num++;
			}
			// Reserves the chosen name so that later columns in the same list avoid it.
			names.Put(name, name);
			return name;
		}

		/// <summary>
		/// Linear scan over the keys already reserved, compared with NameMatcher.Matches.
		/// </summary>
		private bool NameExists(DatePartMap names, string name)
		{
			bool result = false;
			ObjectEnumerator keys = names.GetKeys();
			while (keys.HasNext())
			{
				if (NameMatcher.Matches(NumberParser.ToText(keys.NextItem()), name))
				{
					result = true;
					break;
				}
			}
			return result;
		}

		/// <summary>
		/// Parses one column expression and an optional AS alias, passing the result back through a
		/// one-slot array.
		/// </summary>
		protected internal ColumnAssignment ParseColumn(SqlParser parser)
		{
			ColumnAssignment[] array = new ColumnAssignment[1];
			ColumnValueSpec token = this.ParseColumnExpression(parser, true, this.tableName, array);
			ColumnAssignment column = array[0];
			column.TableName = this.tableName;
			// The token after the expression is always read; on AS the alias is taken and one more
			// token is read, so in both cases the current token is the one after the column.
			if (parser.ReadToken().Equals("as"))
			{
				column.Alias = parser.ReadToken().Value;
				parser.ReadToken();
			}
			return column;
		}

		/// <summary>
		/// Starts on the current token when useCurrent is true and otherwise reads a new one; it
		/// stores the parsed column in result[0] and returns the last name or value token it
		/// handled.
		/// </summary>
		protected internal ColumnValueSpec ParseColumnExpression(SqlParser parser, bool useCurrent, string tableName, ColumnAssignment[] result)
		{
			result[0] = new ColumnAssignment("");
			ColumnValueSpec token = useCurrent ? parser.CurrentToken() : parser.ReadToken();
			// A leading alias token is recorded and skipped, so the expression starts at the next
			// token.
			if (token.Kind == TokenKind.Alias)
			{
				UsedAliases.Add(token.Value);
				token = parser.ReadToken();
			}
			if (token.IsEnd())
			{
				throw parser.CreateParseError("Unexpected end of statement found while parsing column name.");
			}
			ColumnValueSpec next = parser.PeekToken();
			// For a qualified name a.b, the dot and the following name are read, and only that
			// name reaches ColumnName.
			if (next.Equals("."))
			{
				parser.ReadToken();
				token = parser.ReadToken();
				if (token.IsEnd())
				{
					throw parser.CreateParseError("Unexpected end of statement found; expected column name after table name.");
				}
			}
			else
			{
				// A name followed by '(' is a function call, and its arguments are read up to the
				// matching ')'.
				if (next.Equals("("))
				{
					IdentityFunction function = new IdentityFunction("");
					function.ColumnName = parser.CurrentToken().Value;
					// Inside a function named expr (in any case), arguments may follow each other
					// without commas, and ExpressionMode tells the parser this.
					bool flag = parser.ExpressionMode = function.ColumnName.ToLower().Equals("expr");
					// True right after a ',' or an operator, meaning an operand must come next.
					bool flag2 = false;
					parser.ReadToken();
					token = (next = parser.ReadToken());
					while (!next.Equals(")"))
					{
						if (next.IsEnd())
						{
							if (flag2)
							{
								throw parser.CreateParseError("Unexpected end of statement found; expected parameter.");
							}
							throw parser.CreateParseError("Unexpected end of statement found; expected end parenthesis.");
						}
						// Reaching FROM means the ')' is missing.
						if (next.IsKeyword("FROM"))
						{
							throw parser.CreateParseError("Expected end parenthesis. Found '" + next.Value + "'.");
						}
						if (next.Kind != TokenKind.Name || next.IsReserved())
						{
							if (next.IsSymbol(","))
							{
								// A comma is rejected before the first argument or directly after
								// another comma or an operator.
								if (function.Arguments.Size() == 0 || flag2)
								{
									throw parser.CreateParseError("Unexpected delimiter '" + next.Value + "' found.");
								}
								flag2 = true;
							}
							else
							{
								// Outside expr mode, a second literal with no comma before it is
								// an error.
								if (!flag && function.Arguments.Size() > 0 && !flag2)
								{
									throw parser.CreateParseError("Expected ',', found '" + next.Value + "'.");
								}
								function.Arguments.Add(next);
								// An operator leaves an operand pending, so a following ')' or end
								// is caught.
								flag2 = (next.Kind == TokenKind.Operator);
							}
						}
						else
						{
							// A name argument is parsed recursively, so it can itself be a
							// qualified name or a nested function.
							token = this.ParseColumnExpression(parser, true, tableName, result);
							function.Arguments.Add(result[0]);
							flag2 = false;
							// For CAST the arguments become expression, type, length and scale;
							// CAST(x AS DECIMAL(10,2)) gives x, DECIMAL, 10, 2, and a missing
							// length or scale stays -1.
							if (function.ColumnName.ToUpper().Equals("CAST"))
							{
								parser.ExpectToken("AS");
								ColumnValueSpec dataType = parser.ReadToken();
								if (dataType.Kind != TokenKind.Name)
								{
									throw parser.CreateParseError(string.Concat(new object[]
									{
										"Syntax error near [",
										dataType,
										"]. Expected datatype."
									}));
								}
								ColumnValueSpec length = new ColumnValueSpec("-1", TokenKind.Number);
								ColumnValueSpec scale = new ColumnValueSpec("-1", TokenKind.Number);
								if (parser.PeekToken().Equals("("))
								{
									parser.ReadToken();
									length = parser.ReadToken();
									if (length.Kind != TokenKind.Number)
									{
										throw parser.CreateParseError(string.Concat(new object[]
										{
											"Syntax error near [",
											length,
											"]. Expected length."
										}));
									}
									if (parser.PeekToken().Equals(","))
									{
										parser.ReadToken();
										scale = parser.ReadToken();
										if (scale.Kind != TokenKind.Number)
										{
											throw parser.CreateParseError(string.Concat(new object[]
											{
												"Syntax error near [",
												scale,
												"]. Expected scale."
											}));
										}
									}
									parser.ExpectToken(")");
								}
								function.Arguments.Add(dataType);
								function.Arguments.Add(length);
								function.Arguments.Add(scale);
							}
						}
						// Restores this function's mode after any nested call, because a nested
						// function resets ExpressionMode to false when it ends.
						parser.ExpressionMode = flag;
						next = parser.ReadToken();
					}
					// Overwrites whatever the recursive calls left in the shared slot with the
					// finished function.
					result[0] = function;
					parser.ExpressionMode = false;
				}
			}
			ColumnAssignment column = result[0];
			if (column is IdentityFunction)
			{
				// A function without an alias gets the default alias from IdentityFunction.
				if (column.Alias == null || column.Alias.Length <= 0)
				{
					column.Alias = IdentityFunction.GetDefaultAlias((IdentityFunction)column);
				}
			}
			else
			{
				// A token that is not a name, such as a number or a quoted string, becomes a Value
				// column named and aliased Column plus the number of columns already added; the
				// third column gets Column2.
				if (token.Kind != TokenKind.Name)
				{
					column.ColumnName = (column.Alias = "Column" + this.Columns.GetCount());
					column.Expression = token;
					column.Kind = ParameterDirection2.Value;
				}
				else
				{
					column.ColumnName = token.Value;
				}
			}
			return token;
		}

		/// <summary>
		/// Reads one token: end of input sets Where to null, WHERE starts criteria parsing, and any
		/// other token is an error only when a WHERE clause is required.
		/// </summary>
		public void ParseWhereClause(SqlParser parser, bool required)
		{
			ColumnValueSpec token = parser.ReadToken();
			if (token.IsEnd())
			{
				this.Where = null;
			}
			else
			{
				if (!token.Equals("WHERE"))
				{
					if (required)
					{
						throw parser.CreateParseError("Expected WHERE but found: " + parser.CurrentToken());
					}
				}
				else
				{
					this.Where = this.ParseCriteria(parser);
					// ParseCriteria stops with the next token only peeked; this read makes that
					// token current for the caller.
					parser.ReadToken();
				}
			}
		}

		/// <summary>
		/// Shunting-yard style loop: comparisons go on the operand stack and AND/OR/NOT/parentheses
		/// on the operator stack, and reductions build CompoundCondition nodes.
		/// </summary>
		protected internal Condition ParseCriteria(SqlParser parser)
		{
			ColumnValueSpec token = parser.PeekToken();
			if (token.IsEnd())
			{
				throw parser.CreateParseError("Unexpected end of statement found; expected criteria after 'WHERE'.");
			}
			ValueStack<Condition> operands = new ValueStack<Condition>();
			ValueStack<LogicalOperator> operators = new ValueStack<LogicalOperator>();
			// True after an operand; a second operand in a row ends the criteria, as with a
			// following keyword.
			bool flag = false;
			// Depth of open parentheses in this call.
			int num = 0;
			while (true)
			{
				token = parser.PeekToken();
				if (token.IsEnd())
				{
					break;
				}
				LogicalOperator op = this.ClassifyToken(token.Value);
				if (op == LogicalOperator.None)
				{
					if (flag)
					{
						break;
					}
					operands.Push(this.ParseComparison(parser));
					flag = true;
				}
				else
				{
					flag = false;
					// Operator tokens are consumed here, while operands are read by
					// ParseComparison.
					parser.ReadToken();
					if (op == LogicalOperator.OpenParen)
					{
						num++;
						operators.Push(op);
					}
					else
					{
						if (op == LogicalOperator.Not)
						{
							// NOT is only stacked; it takes effect when reduced or when its
							// parenthesized group closes.
							operators.Push(op);
						}
						else
						{
							if (op == LogicalOperator.CloseParen)
							{
								num--;
								bool flag2 = false;
								// Reduces everything back to the nearest '('.
								while (operators.GetCount() > 0)
								{
									LogicalOperator op2 = operators.Pop();
									if (op2 == LogicalOperator.OpenParen)
									{
										flag2 = true;
										break;
									}
									this.ReduceOperator(operands, op2);
								}
								if (!flag2)
								{
									// With no '(' open here, the ')' is an error unless
									// ParameterCount is positive; in that case it is stepped back
									// over and left for the caller.
									if (parser.ParameterCount <= 0)
									{
										throw parser.CreateParseError("Found ')' with no matching '('.");
									}
									parser.StepBack();
									break;
								}
								// Closing the outermost group applies a pending NOT to the whole
								// group, then stops unless AND, OR or an operator follows.
								if (num == 0)
								{
									if (operators.GetCount() > 0 && operators.Peek() == LogicalOperator.Not)
									{
										operators.Pop();
										this.NegateCriteria(operands.Peek());
									}
									token = parser.PeekToken();
									if (!token.Equals("AND") && !token.Equals("OR") && token.Kind != TokenKind.Operator)
									{
										break;
									}
								}
							}
							else
							{
								// Before pushing AND or OR, it reduces stacked operators while the
								// incoming one compares greater than the top, using
								// LogicalOperator's order.
								while (operators.GetCount() > 0)
								{
									LogicalOperator op3 = operators.Peek();
									if (op <= op3)
									{
										break;
									}
									operators.Pop();
									this.ReduceOperator(operands, op3);
								}
								operators.Push(op);
							}
						}
					}
				}
			}
			// Drains the remaining operators; any parenthesis still stacked means an unclosed '('.
			while (operators.GetCount() > 0)
			{
				LogicalOperator op4 = operators.Pop();
				if (op4 == LogicalOperator.CloseParen || op4 == LogicalOperator.OpenParen)
				{
					throw parser.CreateParseError("Found '(' with no matching ')'.");
				}
				this.ReduceOperator(operands, op4);
			}
			// The single remaining operand is the whole condition tree.
			return operands.Pop();
		}

		/// <summary>
		/// Negates a condition in place: AND and OR swap and negate both sides, and comparison
		/// operators flip, so NOT (a = 1 AND b &lt; 2) becomes a != 1 OR b &gt;= 2.
		/// </summary>
		protected internal void NegateCriteria(Condition criteria)
		{
			if (criteria is CompoundCondition)
			{
				CompoundCondition compound = (CompoundCondition)criteria;
				switch (compound.Operator)
				{
				case LogicalOperator.And:
					compound.Operator = LogicalOperator.Or;
					this.NegateCriteria(compound.Left);
					this.NegateCriteria(compound.Right);
					return;
				case LogicalOperator.Or:
					compound.Operator = LogicalOperator.And;
					this.NegateCriteria(compound.Left);
					this.NegateCriteria(compound.Right);
					break;
				}
				return;
			}
			// Any condition that is not a CompoundCondition is cast to ComparisonCondition.
			ComparisonCondition comparison = (ComparisonCondition)criteria;
			if (comparison.Operator.Equals("="))
			{
				comparison.Operator = "!=";
				return;
			}
			if (comparison.Operator.Equals("!="))
			{
				comparison.Operator = "=";
				return;
			}
			if (comparison.Operator.Equals("<"))
			{
				comparison.Operator = ">=";
				return;
			}
			if (comparison.Operator.Equals(">"))
			{
				comparison.Operator = "<=";
				return;
			}
			if (comparison.Operator.Equals(">="))
			{
				comparison.Operator = "<";
				return;
			}
			if (comparison.Operator.Equals("<="))
			{
				comparison.Operator = ">";
				return;
			}
			if (comparison.Operator.Equals("IS"))
			{
				comparison.Operator = "IS NOT";
				return;
			}
			if (comparison.Operator.Equals("IS NOT"))
			{
				comparison.Operator = "IS";
				return;
			}
			// Operators without an inverse here, such as LIKE or IN, cannot be negated.
			throw new Exception("Unable to negate the operator " + comparison.Operator);
		}

		/// <summary>
		/// NOT modifies the top operand without popping it; a binary operator pops right and then
		/// left and pushes their combination.
		/// </summary>
		protected internal void ReduceOperator(ValueStack<Condition> operands, LogicalOperator op)
		{
			if (op == LogicalOperator.Not)
			{
				this.NegateCriteria(operands.Peek());
				return;
			}
			Condition right = operands.Pop();
			Condition left = operands.Pop();
			CompoundCondition compound = new CompoundCondition(op, left, right);
			operands.Push(compound);
		}

		/// <summary>
		/// and, not and or match in any case; parentheses must match exactly; every other token is
		/// None and is treated as the start of an operand.
		/// </summary>
		protected internal LogicalOperator ClassifyToken(string token)
		{
			LogicalOperator result;
			if (StringHelper.EqualsIgnoreCase(token, "and"))
			{
				result = LogicalOperator.And;
			}
			else
			{
				if (StringHelper.EqualsIgnoreCase(token, "not"))
				{
					result = LogicalOperator.Not;
				}
				else
				{
					if (StringHelper.EqualsIgnoreCase(token, "or"))
					{
						result = LogicalOperator.Or;
					}
					else
					{
						if (token.Equals("("))
						{
							result = LogicalOperator.OpenParen;
						}
						else
						{
							if (token.Equals(")"))
							{
								result = LogicalOperator.CloseParen;
							}
							else
							{
								result = LogicalOperator.None;
							}
						}
					}
				}
			}
			return result;
		}

		protected internal Condition ParseComparison(SqlParser parser)
		{
			ColumnAssignment[] array = new ColumnAssignment[1];
			// useCurrent is false, so the left side starts at the next token, which ParseCriteria
			// had only peeked.
			ColumnValueSpec left = this.ParseColumnExpression(parser, false, this.tableName, array);
			ColumnValueSpec op = parser.PeekToken();
			bool flag = array[0] is IdentityFunction;
			// A function directly followed by AND or OR is a condition on its own, stored with an
			// empty operator and right side; the AND/OR is not consumed.
			if ((op.Equals("AND") || op.Equals("OR")) && flag)
			{
				return new ComparisonCondition((IdentityFunction)array[0], "", new ColumnValueSpec("", TokenKind.Raw));
			}
			parser.ReadToken();
			// Two-word operators are merged into one token: IS NOT, NOT LIKE and NOT IN.
			if (NameMatcher.Matches("IS", op.Value))
			{
				ColumnValueSpec next = parser.PeekToken();
				if (NameMatcher.Matches("NOT", next.Value))
				{
					next = parser.ReadToken();
					op = new ColumnValueSpec("IS NOT", TokenKind.Operator);
				}
			}
			if (NameMatcher.Matches("NOT", op.Value))
			{
				ColumnValueSpec next2 = parser.PeekToken();
				if (NameMatcher.Matches("LIKE", next2.Value))
				{
					next2 = parser.ReadToken();
					op = new ColumnValueSpec("NOT LIKE", TokenKind.Operator);
				}
				else
				{
					if (NameMatcher.Matches("IN", next2.Value))
					{
						next2 = parser.ReadToken();
						op = new ColumnValueSpec("NOT IN", TokenKind.Operator);
					}
				}
			}
			ColumnValueSpec right = parser.ReadToken();
			// IN and NOT IN need a parenthesized list, which is either a SELECT kept as raw text
			// or a list of values.
			if (NameMatcher.Matches("IN", op.Value) || NameMatcher.Matches("NOT IN", op.Value))
			{
				if (!right.Equals("("))
				{
					throw new Exception("The [" + op.Value + "] must be followed by a list of items enclosed in a parenthesis.");
				}
				right = parser.ReadToken();
				StringBuilder stringBuilder = null;
				ValueList values = null;
				if (right.Equals("SELECT"))
				{
					stringBuilder = new StringBuilder();
				}
				else
				{
					values = new ValueList();
				}
				int nesting = 0;
				// Counts unquoted parentheses so that inner ones in a subquery do not end the list
				// early.
				while (!right.IsEnd() && !(right.Equals(")") && nesting == 0))
				{
					if (values != null)
					{
						// In a value list, commas are skipped and each '?' is renamed, so a = ?
						// AND b IN (?, ?) gives @1, @2 and @3 from a starting index of 1.
						if (right.Equals(ColumnValueSpec.ParameterMarker))
						{
							ValueList list = values;
							string text = "@";
							int num;
							this.NextParameterIndex = (num = this.NextParameterIndex) + 1;
							list.AddValue(new ColumnValueSpec(text + num, TokenKind.Name));
						}
						else
						{
							if (!right.Equals(","))
							{
								values.AddValue(right);
							}
						}
					}
					else
					{
						if (stringBuilder.Length > 0)
						{
							stringBuilder.Append(" ");
						}
						if (right.IsQuoted)
						{
							// Quoted tokens get their single quotes back, so the subquery text can
							// be rendered again.
							stringBuilder.Append("'").Append(right.Value).Append("'");
						}
						else
						{
							stringBuilder.Append(right.Value);
						}
					}
					if (!right.IsQuoted && right.Equals("("))
					{
						nesting++;
					}
					else if (!right.IsQuoted && right.Equals(")"))
					{
						nesting--;
					}
					right = parser.ReadToken();
				}
				if (values != null)
				{
					right = values;
					// The ValueList itself becomes the right side, with its text as Value.
					right.Value = values.ToString();
				}
				else
				{
					right = new ColumnValueSpec("(" + stringBuilder.ToString() + ")", TokenKind.Raw);
				}
			}
			// End of input on any side is an error, except when the left side is a function.
			if ((left.IsEnd() || op.IsEnd() || right.IsEnd()) && !flag)
			{
				throw parser.CreateParseError("Unexpected end of statement found while parsing criteria.");
			}
			// A single '?' on the right side is renamed the same way as those in lists; a '?' on
			// the left is not renamed.
			if (right.Equals(ColumnValueSpec.ParameterMarker))
			{
				string text2 = "@";
				int num;
				this.NextParameterIndex = (num = this.NextParameterIndex) + 1;
				right = new ColumnValueSpec(text2 + num, TokenKind.Name);
			}
			Condition result;
			if (flag)
			{
				result = new ComparisonCondition((IdentityFunction)array[0], op.Value, right);
			}
			else
			{
				result = new ComparisonCondition(left, op.Value, right);
			}
			return result;
		}
	}

	/// <summary>
	/// A stored procedure call whose arguments may only be '?' markers.
	/// </summary>
	public class StoredProcedureCall : QueryBase
	{
		public StoredProcedureCall()
		{
		}

		/// <summary>
		/// Reads the procedure name, then the argument list if '(' follows.
		/// </summary>
		public StoredProcedureCall(SqlParser parser)
		{
			this.ParseName(parser);
			ColumnValueSpec token = parser.PeekToken();
			if (token.Equals("("))
			{
				parser.ReadToken();
				this.ParseParameters(parser);
			}
		}

		private void ParseName(SqlParser parser)
		{
			ColumnValueSpec token = parser.ReadToken();
			if (token.IsEnd())
			{
				throw parser.CreateParseError("Expected stored procedure name but statement ended prematurely.");
			}
			this.ObjectName = token.Value;
		}

		private void ParseParameters(SqlParser parser)
		{
			while (true)
			{
				ColumnValueSpec token = parser.ReadToken();
				if (token.IsEnd())
				{
					throw parser.CreateParseError("Statement ended prematurely before ')'.");
				}
				// A ')' closes the list here only when no argument has been read, so '(?,)' still
				// fails on the ')'.
				if (token.Equals(")") && this.Columns.GetCount() == 0)
				{
					break;
				}
				if (!token.Equals(ColumnValueSpec.ParameterMarker))
				{
					throw parser.CreateParseError("Expected '?' but found: " + token.Value + ".");
				}
				string text = "@";
				int num;
				this.NextParameterIndex = (num = this.NextParameterIndex) + 1;
				token = new ColumnValueSpec(text + num, TokenKind.Name);
				this.Columns.Add(new ColumnAssignment(token.Value, "", token));
				ColumnValueSpec next = parser.PeekToken();
				if (next.Equals(")"))
				{
					parser.ReadToken();
					break;
				}
				if (!next.Equals(","))
				{
					throw parser.CreateParseError("Expected ',' but found: '" + next.Value + "'.");
				}
				parser.ReadToken();
			}
			if (!parser.IsAtEnd())
			{
				throw parser.CreateParseError("Syntax error near: '" + parser.PeekToken().Value + "'.");
			}
		}

		/// <summary>
		/// Writes call escape syntax with one '?' per parsed argument, for example {CALL name(?,
		/// ?)} after two markers.
		/// </summary>
		public override string Render(IdentifierQuoter quoter)
		{
			StringBuilder stringBuilder = new StringBuilder();
			stringBuilder.Append("{").Append("CALL ").Append(quoter.Format(this.ObjectName)).Append("(");
			int i = 0;
			while (i < this.Columns.GetCount())
			{
				if (i > 0)
				{
					stringBuilder.Append(", ");
				}
				stringBuilder.Append("?");
				i++;
			}
			stringBuilder.Append(")}");
			return stringBuilder.ToString();
		}
	}

	/// <summary>
	/// One select-list entry; Kind decides how AppendColumns renders it.
	/// </summary>
	public class ColumnAssignment
	{
		public string TableName;
		public string ColumnName;
		public string Alias;
		public ColumnValueSpec Expression;
		/// <summary>
		/// The shorter constructors default the alias and table name to "" and the expression to
		/// ColumnValueSpec.Empty.
		/// </summary>
		public ColumnAssignment(string columnName) : this(columnName, "")
		{
		}

		public ColumnAssignment(string columnName, string alias) : this(columnName, alias, ColumnValueSpec.Empty)
		{
		}

		public ColumnAssignment(string columnName, string alias, ColumnValueSpec expression) : this("", columnName, alias, expression)
		{
		}

		public ParameterDirection2 Kind = ParameterDirection2.Column;
		public ColumnAssignment(string tableName, string columnName, string alias, ColumnValueSpec expression)
		{
			this.Kind = ParameterDirection2.Column;
			this.TableName = tableName;
			this.ColumnName = columnName;
			this.Alias = alias;
			this.Expression = expression;
		}

		/// <summary>
		/// Copies every field, Kind included; the Expression token is passed on as the same
		/// reference.
		/// </summary>
		public virtual ColumnAssignment Clone()
		{
			return new ColumnAssignment(this.TableName, this.ColumnName, this.Alias, this.Expression)
			{
				Kind = this.Kind
			};
		}		
	}

	/// <summary>
	/// Holds a column's SQL type and flags, and maps the type name through a shared static table.
	/// </summary>
	public class DataTypeMapper
	{
		private static ItemMap<string, string> typeMap = new ItemMap<string, string>();

		public string Prefix = "";
		public string Suffix = "";
		public string SqlType = "";
		public string Modifier = "";
		public bool IsNullable = true;
		public bool IsUnique = false;
		public bool IsPrimaryKey = false;
		public DataTypeMapper()
		{
		}

		/// <summary>
		/// Fills the table on first use while it is still empty, under a lock on the map.
		/// </summary>
		private static ItemMap<string, string> GetTypeMap()
		{
			if (DataTypeMapper.typeMap.GetCount() <= 0)
			{
				lock (DataTypeMapper.typeMap)
				{
					DataTypeMapper.typeMap.Put("BIT", "bool");
					DataTypeMapper.typeMap.Put("TINYINT", "int");
					DataTypeMapper.typeMap.Put("SMALLINT", "int");
					DataTypeMapper.typeMap.Put("INT", "int");
					DataTypeMapper.typeMap.Put("INTEGER", "int");
					DataTypeMapper.typeMap.Put("DOUBLE", "double");
					DataTypeMapper.typeMap.Put("BIGINT", "long");
					DataTypeMapper.typeMap.Put("FLOAT", "double");
					DataTypeMapper.typeMap.Put("DECIMAL", "decimal");
					DataTypeMapper.typeMap.Put("NUMERIC", "double");
					DataTypeMapper.typeMap.Put("DATE", "datetime");
					DataTypeMapper.typeMap.Put("TIME", "datetime");
					DataTypeMapper.typeMap.Put("TIMESTAMP", "datetime");
					DataTypeMapper.typeMap.Put("DATETIME", "datetime");
					DataTypeMapper.typeMap.Put("VARCHAR", "string");
					DataTypeMapper.typeMap.Put("TEXT", "string");
					DataTypeMapper.typeMap.Put("NVARCHAR", "string");
				}
			}
			return DataTypeMapper.typeMap;
		}

		/// <summary>
		/// Matching ignores case; VARCHAR or varchar both give string, and an unknown name throws.
		/// </summary>
		private static string MapType(string sqlType)
		{
			string text = sqlType.ToUpper();
			ItemMap<string, string> map = DataTypeMapper.GetTypeMap();
			if (map.ContainsKey(text))
			{
				return DataTypeMapper.GetTypeMap().Get(text);
			}
			throw new Exception("The value [" + text + "] is not valid as a data type.");
		}
		public string GetClrType()
		{
			return DataTypeMapper.MapType(this.SqlType);
		}
	}

	/// <summary>
	/// Base of the WHERE and HAVING condition trees built by the parser.
	/// </summary>
	public abstract class Condition
	{
		protected Condition()
		{
		}

		public abstract bool IsCompound();
		/// <summary>
		/// Clone uses this to produce the copy's conditions.
		/// </summary>
		public abstract Condition Normalize();
		public abstract void AppendTo(System.Text.StringBuilder builder, IdentifierQuoter quoter);
		public abstract object ToParameter();
    }
}
