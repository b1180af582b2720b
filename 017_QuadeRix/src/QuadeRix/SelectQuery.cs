/*
 * Parses a SQL SELECT statement from a token stream into fields that this class does not declare,
 * writes those fields back out as SQL text, and can fold one FROM-clause subquery into the outer
 * query. ParseQuery reads the parts in this order: a prefix keyword (_LAST_, TOP or DISTINCT), the
 * column list, the FROM sources, WHERE, then ORDER BY and GROUP BY in either order, HAVING, a late
 * ORDER BY and LIMIT. ParseTableSource, ParseSourceItem and ParseJoin read the table sources. They
 * share a stack of tables, a stack of aliases and a one-element flag array that marks sources
 * written after a comma. BuildSql reads the same fields: hint and suffix as the FROM table and
 * alias, orderItems as joins, literals as GROUP BY items and joins as ORDER BY items.
 * MergeSubquery must run after parsing, because it resolves names against Subquery.columns and
 * then clears Subquery.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using MelmeTro;
namespace QuadeRix
{
	/// <summary>
	/// Adds the parsed subquery and the DISTINCT flag. Every other field read or written below,
	/// such as limit, offset, hint, where, columns, joins and literals, is declared outside this
	/// class.
	/// </summary>
	public class SelectQuery : SelectQuery2
	{
		/// <summary>
		/// Set by ParseTableSource when a parenthesised source starts with SELECT. If a second one
		/// appears, it replaces the first. MergeSubquery reads this field and then sets it back to
		/// null.
		/// </summary>
		public SelectQuery Subquery;
		public bool IsDistinct;

		/// <summary>
		/// When the current token is empty after the column list, the query has no FROM clause and
		/// parsing stops there, so RecordColumnNames is not called either. The nested flag lets
		/// ORDER BY and GROUP BY end at a closing parenthesis, so a subquery stops where its
		/// bracket closes.
		/// </summary>
		protected internal virtual void ParseQuery(SqlParser parser, bool nested)
		{
			ParseCriteria(parser);
			ParseSelectColumns(parser, "FROM");
			if (!parser.Current().IsEmpty())
			{
				ParseFromClause(parser);
				ParseWhere(parser, false, nested);
				// The loop takes each of ORDER BY and GROUP BY at most once, in either order. Both
				// "ORDER BY a GROUP BY b" and "GROUP BY b ORDER BY a" parse, and a repeated
				// keyword ends the loop.
				bool orderParsed = false;
				bool groupParsed = false;
				while (true)
				{
					if (ConnectionFacade5.ValuesEqual<object, object>(parser.Current(), "ORDER", 644, 733) && !orderParsed)
					{
						ParseOrderBy(parser, nested);
						orderParsed = true;
					}
					else if (ConnectionFacade5.ValuesEqual<object, object>(parser.Current(), "GROUP", 638, 551) && !groupParsed)
					{
						ParseGroupBy(parser, nested);
						groupParsed = true;
					}
					else
					{
						break;
					}
				}
				if (ConnectionFacade5.ValuesEqual<object, object>(parser.Current(), "HAVING", 188, 229))
				{
					ParseHaving(parser);
				}
				// An ORDER BY after HAVING is taken only if the loop did not already parse one.
				if (ConnectionFacade5.ValuesEqual<object, object>(parser.Current(), "ORDER", 644, 733) && !orderParsed)
				{
					ParseOrderBy(parser, nested);
				}
				// LIMIT is read last. Both a TOP prefix and LIMIT write the same limit field, so
				// when both appear the LIMIT value wins.
				if (ConnectionFacade5.ValuesEqual<object, object>(parser.Current(), "LIMIT", 619, 562))
				{
					ParseLimit(parser);
				}
				RecordColumnNames(parser);
			}
		}

		public SelectQuery()
		{
			IsDistinct = false;
		}

		public SelectQuery(SqlParser parser)
		{
			IsDistinct = false;
			ParseQuery(parser, false);
		}

		public SelectQuery(SqlParser parser, bool nested)
		{
			IsDistinct = false;
			ParseQuery(parser, nested);
		}

		/// <summary>
		/// Sets only the two fields this class declares. Subquery is passed through Clone instead
		/// of being assigned by reference.
		/// </summary>
		protected internal override SelectQuery2 CreateEmpty()
		{
			SelectQuery query = new SelectQuery();
			query.IsDistinct = IsDistinct;
			if (Subquery != null)
			{
				query.Subquery = (SelectQuery) Subquery.Clone();
			}
			return query;
		}

		/// <summary>
		/// Writes the clauses in a fixed order: SELECT prefix, columns, INTO, FROM with joins,
		/// WHERE, GROUP BY, ORDER BY, LIMIT. The quoter chooses the limit style. When IsPrefixed is
		/// true the count goes out as TOP right after SELECT. Otherwise it is written as a trailing
		/// LIMIT, but only if IsReplacingHyphens is true. When neither is true, the limit is not
		/// written.
		/// </summary>
		public override string BuildSql(IdentifierQuoter quoter)
		{
			TextBuilder sql = new TextBuilder();
			sql.Append("SELECT ");
			if (top)
			{
				sql.Append("_LAST_ ");
			}
			// A negative limit means no limit. The parsers and MergeSubquery use -1 for unset.
			bool useLimit = limit >= 0;
			if (useLimit && quoter.IsPrefixed())
			{
				sql.Append(" TOP ").Append((object) limit).Append(" ");
				// Clearing the flag keeps the count from being written a second time as a trailing
				// LIMIT.
				useLimit = false;
			}
			if (IsDistinct)
			{
				sql.Append("DISTINCT ");
			}
			WriteColumns(sql, quoter);
			// INTO is written only for a non-empty intoTable. schemaName is written as IN only
			// inside that branch.
			if (intoTable != null && EncodeStream.GetStringLength<string>(intoTable, 250, 205) > 0)
			{
				sql.Append(" INTO ").Append(quoter.QuoteIdentifier(intoTable));
				if (schemaName != null && EncodeStream.GetStringLength<string>(schemaName, 847, 888) > 0)
				{
					sql.Append(" IN ").Append(quoter.QuoteIdentifier(schemaName));
				}
			}
			// With no FROM table the text is returned right after the columns and INTO. Joins,
			// WHERE, GROUP BY, ORDER BY and LIMIT are then not written, even if they were parsed.
			if (hint == null || EncodeStream.GetStringLength<string>(hint, 680, 671) == 0)
			{
				return EdiHelpers.FormatAsString<object>(sql, '\u0106', 320);
			}
			sql.Append(" FROM ").Append(quoter.QuoteIdentifier(hint));
			if (suffix != null && !TextHelper2.Matches<string, string>(suffix, "", 421, 402))
			{
				sql.Append(PathAndCryptoSupport.JoinPaths<string, string>(" AS ", quoter.QuoteIdentifier(suffix), 68, 99));
			}
			// Each orderItems entry is one join. NATURAL entries, which come from comma-separated
			// sources, are written as a comma, so "FROM a, b" comes back out in the same form.
			// Other entries are written with their stored keyword, such as "LEFT OUTER", together
			// with JOIN.
			if (orderItems != null)
			{
				for (int index = 0; index < orderItems.GetItemCount(); index++)
				{
					ParseState join = orderItems.GetAt(index);
					if (TextHelper2.Matches<string, string>(join.Name, "NATURAL", 570, 525))
					{
						sql.Append(", ");
					}
					else
					{
						sql.Append(TransferPump.ReplaceText<string, string, string>(" ", join.Name, " JOIN ", '\u01A9', '\u01A2'));
					}
					sql.Append(quoter.QuoteIdentifier(join.Label));
					if (join.Path != null && !TextHelper2.Matches<string, string>(join.Path, "", 202, 253))
					{
						sql.Append(PathAndCryptoSupport.JoinPaths<string, string>(" AS ", quoter.QuoteIdentifier(join.Path), 855, 880));
					}
					// The ON text is rebuilt from a BinaryCondition2 as the quoted left token, the
					// operator text and the quoted right token, separated by spaces.
					if (join.Where != null && join.Where is BinaryCondition2)
					{
						BinaryCondition2 on = (BinaryCondition2) join.Where;
						string[] parts = new string[6];
						parts[0] = " ON ";
						parts[1] = quoter.QuoteIdentifier(on.leftToken.Text);
						parts[2] = " ";
						parts[3] = on.operatorText;
						parts[4] = " ";
						parts[5] = quoter.QuoteIdentifier(on.rightToken.Text);
						sql.Append(MelmeTro.ScpportOps.DownloadFile.JoinStrings(parts, 821, 778));
					}
				}
			}
			if (where != null)
			{
				sql.Append(" WHERE ");
				WriteWhere(sql, quoter);
			}
			// literals holds the GROUP BY tokens filled by ParseGroupBy, and joins holds the ORDER
			// BY items filled by ParseOrderBy.
			if (literals.GetItemCount() > 0)
			{
				sql.Append(" GROUP BY ");
				for (int index = 0; index < literals.GetItemCount(); index++)
				{
					if (index > 0)
					{
						sql.Append(", ");
					}
					sql.Append(quoter.QuoteIdentifier(literals.GetAt(index).Text));
				}
			}
			if (joins.GetItemCount() > 0)
			{
				sql.Append(" ORDER BY ");
				for (int index = 0; index < joins.GetItemCount(); index++)
				{
					if (index > 0)
					{
						sql.Append(", ");
					}
					sql.Append(quoter.QuoteIdentifier(joins.GetAt(index).Name)).Append(" ").Append(GetSortDirection(joins.GetAt(index).Binding));
				}
			}
			if (useLimit && quoter.IsReplacingHyphens())
			{
				sql.Append(" LIMIT ");
				// An offset of -1 means none. When an offset is written, the form is
				// "offset,count": offset 20 with limit 10 gives " LIMIT 20,10".
				if (offset != -1 && quoter.IsNameAllowed())
				{
					sql.Append(string.Concat((object) offset, (object) ","));
				}
				sql.Append((object) limit);
			}
			return sql.ToString();
		}

		/// <summary>
		/// Flag1 is the value ParseOrderItem stores for DESC. Any other value, including the
		/// default Flag0, prints ASC.
		/// </summary>
		private string GetSortDirection(TraceFlag direction)
		{
			if (ConnectionFacade5.ValuesEqual<object, object>((object) direction, (object) TraceFlag.Flag1, 926, 967))
			{
				return "DESC";
			}
			return "ASC";
		}

		/// <summary>
		/// Hides the base ParseCriteria. ParseJoin and ParseHaving call the base version explicitly
		/// to parse conditions. Only one prefix keyword is taken, so in "DISTINCT TOP 5" only
		/// DISTINCT is consumed here and TOP is left for the column parser.
		/// </summary>
		public new void ParseCriteria(SqlParser parser)
		{
			Token token = parser.Peek();
			if (token.MatchesIdentifier("_LAST_"))
			{
				parser.Next();
				top = true;
			}
			else if (token.MatchesIdentifier("TOP"))
			{
				parser.Next();
				ParseTop(parser);
			}
			else if (token.MatchesIdentifier("DISTINCT"))
			{
				parser.Next();
				IsDistinct = true;
			}
		}

		/// <summary>
		/// Builds each join keyword from an optional FULL, LEFT, RIGHT or CROSS and an optional
		/// INNER or OUTER, joined by a space. For example, "LEFT OUTER JOIN" stores "LEFT OUTER",
		/// and a bare "JOIN" stores "INNER". Once any keyword has been read, JOIN is required
		/// through Expect. The loop ends at the first token that starts no join.
		/// </summary>
		public void ParseJoin(SqlParser parser, GenericStack<Token> tables, GenericStack<string> aliases, bool[] natural)
		{
			while (true)
			{
				Token token = parser.Peek();
				bool hasKeyword = false;
				string keyword = "";
				if (ConnectionFacade5.ValuesEqual<object, object>(token, "FULL", 186, 227) || ConnectionFacade5.ValuesEqual<object, object>(token, "LEFT", 35, 122) || ConnectionFacade5.ValuesEqual<object, object>(token, "RIGHT", 507, 418) || ConnectionFacade5.ValuesEqual<object, object>(token, "CROSS", 66, 27))
				{
					keyword = PathAndCryptoSupport.JoinPaths<string, string>(keyword, EnumParser.ToKeyword<string>(token.Text, 921, 912), 801, 774);
					parser.Next();
					token = parser.Peek();
					hasKeyword = true;
				}
				if (ConnectionFacade5.ValuesEqual<object, object>(token, "INNER", 995, 954) || ConnectionFacade5.ValuesEqual<object, object>(token, "OUTER", 344, 257))
				{
					if (hasKeyword)
					{
						keyword = PathAndCryptoSupport.JoinPaths<string, string>(keyword, " ", 215, 240);
					}
					keyword = PathAndCryptoSupport.JoinPaths<string, string>(keyword, EnumParser.ToKeyword<string>(token.Text, 14, 7), 981, 1010);
					parser.Next();
					token = parser.Peek();
					hasKeyword = true;
				}
				if (hasKeyword)
				{
					parser.Expect("JOIN");
				}
				else if (ConnectionFacade5.ValuesEqual<object, object>(token, "JOIN", 5, 92))
				{
					keyword = "INNER";
					parser.Next();
				}
				else
				{
					break;
				}
				// The table and alias that ParseTableSource pushes are popped right away into this
				// join. If a stack is empty, the join gets Token.Empty with an empty label, or an
				// empty alias.
				ParseTableSource(parser, tables, aliases, natural);
				ParseState join = new ParseState();
				join.Name = keyword;
				join.Table = tables.Count() > 0 ? tables.Pop() : Token.Empty;
				join.Label = ConnectionFacade5.ValuesEqual<object, object>(join.Table, Token.Empty, 231, 190) ? "" : join.Table.Text;
				join.Path = aliases.Count() > 0 ? aliases.Pop() : "";
				// ON is optional, so a join without it, such as a CROSS JOIN, keeps Where unset
				// and BuildSql writes no ON text for it.
				if (parser.Peek().Equals((object) "ON"))
				{
					parser.Expect("ON");
					join.Where = base.ParseCriteria(parser);
				}
				orderItems.Add(join);
			}
		}

		/// <summary>
		/// Throws unless the current token is FROM, and reports the token it found. The source left
		/// on top of the stacks after parsing becomes the main table: delimiter holds its token,
		/// hint its text and suffix its alias, or an empty alias.
		/// </summary>
		public void ParseFromClause(SqlParser parser)
		{
			if (!ConnectionFacade5.ValuesEqual<object, object>(parser.Current(), "FROM", 28, 69))
			{
				object[] args = new object[1];
				args[0] = parser.Current();
				throw parser.CreateError(ExceptionFactory.Format("Expected FROM. Found: {0}", args));
			}
			GenericStack<Token> tables = new GenericStack<Token>();
			GenericStack<string> aliases = new GenericStack<string>();
			ParseTableSource(parser, tables, aliases, new bool[1]);
			if (tables.Count() > 0)
			{
				delimiter = tables.Pop();
				hint = delimiter.Text;
				suffix = aliases.Count() > 0 ? aliases.Pop() : "";
			}
			if (parameters.Count <= 0)
			{
				object[] args = new object[1];
				args[0] = parser.Current();
				parser.CreateError(ExceptionFactory.Format("Syntax error near [{0}]", args));
			}
		}

		/// <summary>
		/// Reads at most one parenthesised group, either a subquery or nested sources, then as many
		/// source items as follow.
		/// </summary>
		public void ParseTableSource(SqlParser parser, GenericStack<Token> tables, GenericStack<string> aliases, bool[] natural)
		{
			Token token = parser.Peek();
			if (ConnectionFacade5.ValuesEqual<object, object>(token, Token.OpenBrace, 310, 367))
			{
				parser.Next();
				parser.Next();
				token = parser.Next();
			}
			if (ConnectionFacade5.ValuesEqual<object, object>(token, "(", 338, 267))
			{
				parser.Next();
				token = parser.Peek();
				// The subquery is parsed with nested set to true, so its ORDER BY and GROUP BY
				// stop at the closing parenthesis. Its tables go into the subquery's own fields,
				// not onto these stacks.
				if (ConnectionFacade5.ValuesEqual<object, object>(token, "SELECT", 707, 666))
				{
					parser.Next();
					Subquery = new SelectQuery(parser, true);
				}
				else
				{
					ParseNestedSources(parser, tables, aliases, natural);
				}
				// The closing parenthesis is consumed here only if it is still present.
				// ParseNestedSources consumes its own.
				if (ConnectionFacade5.ValuesEqual<object, object>(parser.Peek(), ")", 22, 79))
				{
					parser.Next();
				}
			}
			// ParseSourceItem sets natural[0] when an item follows a comma. That item is popped at
			// once into a NATURAL entry, which BuildSql prints as a comma. The flag is then
			// cleared, so the next item needs its own comma.
			while (ParseSourceItem(parser, tables, aliases, natural))
			{
				if (natural[0])
				{
					ParseState join = new ParseState();
					join.Name = "NATURAL";
					join.Table = tables.Count() > 0 ? tables.Pop() : Token.Empty;
					join.Label = ConnectionFacade5.ValuesEqual<object, object>(join.Table, Token.Empty, 425, 496) ? "" : join.Table.Text;
					join.Path = aliases.Count() > 0 ? aliases.Pop() : "";
					orderItems.Add(join);
				}
				natural[0] = false;
			}
		}

		/// <summary>
		/// Depth goes up on entry and down only when the closing parenthesis is found. Anything else
		/// after the sources, the end of input too, throws instead.
		/// </summary>
		private void ParseNestedSources(SqlParser parser, GenericStack<Token> tables, GenericStack<string> aliases, bool[] natural)
		{
			parser.Depth++;
			while (true)
			{
				ParseTableSource(parser, tables, aliases, natural);
				Token token = parser.Peek();
				if (token.IsEmpty() || !ConnectionFacade5.ValuesEqual<object, object>(token, ")", 674, 763))
				{
					throw parser.CreateError(ExceptionFactory.Format("Missing closing parenthesis.", new object[0]));
				}
				if (ConnectionFacade5.ValuesEqual<object, object>(token, ")", 674, 763))
				{
					parser.Next();
					parser.Depth--;
					return;
				}
			}
		}

		/// <summary>
		/// These seven words match the keywords ParseJoin accepts at the start of a join.
		/// </summary>
		private bool IsJoinKeyword(Token token)
		{
			return token.MatchesIdentifier("JOIN") || token.MatchesIdentifier("INNER") || token.MatchesIdentifier("OUTER") || token.MatchesIdentifier("LEFT") || token.MatchesIdentifier("RIGHT") || token.MatchesIdentifier("CROSS") || token.MatchesIdentifier("FULL");
		}

		/// <summary>
		/// Tokens that end a source list: end of input, WHERE, LIMIT, GROUP, ORDER, HAVING, ON, ")"
		/// and any token of Kind State6.
		/// </summary>
		private bool IsSourceEnd(Token token)
		{
			return token.IsEmpty() || token.MatchesIdentifier("WHERE") || token.MatchesIdentifier("LIMIT") || token.Kind == ConnectionState2.State6 || token.MatchesIdentifier("GROUP") || token.MatchesIdentifier("ORDER") || token.MatchesIdentifier("HAVING") || ConnectionFacade5.ValuesEqual<object, object>(token, "ON", 490, 435) || ConnectionFacade5.ValuesEqual<object, object>(token, ")", 307, 362);
		}

		/// <summary>
		/// Only a token of the default kind or State1 can be an alias. Any other token after a
		/// table name makes ParseSourceItem throw.
		/// </summary>
		private bool IsAliasToken(Token token)
		{
			return token.Kind == default(ConnectionState2) || token.Kind == ConnectionState2.State1;
		}

		/// <summary>
		/// Reads one "table [AS] [alias]" item and returns false at the end of the sources. Any
		/// joins that come before the item are consumed first and the next token is peeked again. A
		/// read item is recorded in parameters (table to alias), columnMap (table to token) and
		/// aliasMap (alias to table), then pushed onto both stacks. For example, "orders AS o"
		/// stores parameters["orders"] = "o" and aliasMap["o"] = "orders".
		/// </summary>
		public bool ParseSourceItem(SqlParser parser, GenericStack<Token> tables, GenericStack<string> aliases, bool[] natural)
		{
			Token token = parser.Peek();
			if (IsJoinKeyword(token))
			{
				ParseJoin(parser, tables, aliases, natural);
				token = parser.Peek();
			}
			// A comma marks the next item as natural. A comma followed by the end or by an ending
			// keyword, as in "FROM a, WHERE", throws.
			if (ConnectionFacade5.ValuesEqual<object, object>(token, ",", 85, 12))
			{
				parser.Next();
				token = parser.Peek();
				natural[0] = true;
				if (token.IsEmpty() || IsSourceEnd(token))
				{
					object[] args = new object[1];
					args[0] = token;
					throw parser.CreateError(ExceptionFactory.Format("Syntax error near [{0}]", args));
				}
			}
			if (IsSourceEnd(token))
			{
				return false;
			}
			// A CloseBrace token ends the sources and is consumed.
			if (ConnectionFacade5.ValuesEqual<object, object>(token, Token.CloseBrace, 605, 516))
			{
				parser.Next();
				return false;
			}
			Token table = token;
			string alias = "";
			parser.Next();
			token = parser.Peek();
			if (ConnectionFacade5.ValuesEqual<object, object>(token, "AS", 648, 721))
			{
				parser.Next();
				token = parser.Peek();
			}
			// The alias is optional. If a comma, a source end or a join keyword follows, no alias
			// is read.
			if (!ConnectionFacade5.ValuesEqual<object, object>(token, ",", 723, 650) && !IsSourceEnd(token) && !IsJoinKeyword(token))
			{
				if (!IsAliasToken(token))
				{
					object[] args = new object[1];
					args[0] = parser.Current();
					throw parser.CreateError(ExceptionFactory.Format("Syntax error near [{0}]", args));
				}
				alias = token.Text;
				parser.Next();
			}
			// Throws if the current token is still AS at this point, so an AS not followed by an
			// alias is rejected.
			if (ConnectionFacade5.ValuesEqual<object, object>(parser.Current(), "AS", 731, 642))
			{
				object[] args = new object[1];
				args[0] = parser.Current();
				throw parser.CreateError(ExceptionFactory.Format("Syntax error near [{0}]", args));
			}
			token = parser.Peek();
			// Only a comma, a source end or a join keyword may follow a table and its alias, so
			// "FROM a b c" throws at c.
			if (!ConnectionFacade5.ValuesEqual<object, object>(token, ",", 711, 670) && !IsSourceEnd(token) && !IsJoinKeyword(token))
			{
				object[] args = new object[1];
				args[0] = token;
				throw parser.CreateError(ExceptionFactory.Format("Syntax error near [{0}]", args));
			}
			parameters.Put(table.Text, alias);
			columnMap.Put(table.Text, table);
			if (alias != null && !TextHelper2.Matches<string, string>(alias, "", 592, 615))
			{
				aliasMap.Put(alias, table.Text);
			}
			// The alias is pushed for every item, as "" when absent, so the two stacks stay the
			// same length. Callers pop one from each to keep each table paired with its alias.
			aliases.Push(alias);
			tables.Push(table);
			return true;
		}

		/// <summary>
		/// Does nothing when Subquery is null. Otherwise names in both WHERE conditions are
		/// rewritten against the subquery's columns, and the two conditions are combined. ORDER BY
		/// takes the inner items first, then every outer item. GROUP BY takes the inner items
		/// without duplicates, then the outer items. The columns, the smaller limit, the FROM table
		/// and alias, parameters and aliasMap come from the subquery. Subquery is cleared last,
		/// because every resolve helper reads Subquery.columns.
		/// </summary>
		public void MergeSubquery()
		{
			if (Subquery != null)
			{
				// ResolveCondition rewrites the comparisons inside each condition in place, so
				// both conditions are changed before they are combined.
				Condition outerCondition = where;
				ResolveCondition(outerCondition, false);
				Condition innerCondition = Subquery.where;
				ResolveCondition(innerCondition, true);
				// When both conditions exist they are joined in one BinaryCondition, with the
				// inner one on the left. Otherwise whichever one exists is kept.
				if ((innerCondition is Condition) && outerCondition != null)
				{
					where = new BinaryCondition(AccessMode.Mode2, innerCondition, outerCondition);
				}
				else if (innerCondition != null)
				{
					where = innerCondition;
				}
				else if (outerCondition != null)
				{
					where = outerCondition;
				}
				// The outer ORDER BY items are resolved first, so inner items can be compared
				// against the resolved names.
				ListWrapper<ParameterBinding> outerItems = new ListWrapper<ParameterBinding>();
				ListWrapperEnumerator<ParameterBinding> itemEnumerator = joins.GetTypedEnumerator();
				try
				{
					while (itemEnumerator.MoveNext())
					{
						ParameterBinding item = itemEnumerator.Current;
						outerItems.Add(ResolveOrderItem(item, false));
					}
				}
				finally
				{
					if (itemEnumerator != null)
					{
						((IDisposable) itemEnumerator).Dispose();
					}
				}
				ListWrapper<ParameterBinding> mergedItems = new ListWrapper<ParameterBinding>();
				if (Subquery.joins != null)
				{
					ListWrapperEnumerator<ParameterBinding> innerEnumerator = Subquery.joins.GetTypedEnumerator();
					try
					{
						while (innerEnumerator.MoveNext())
						{
							ParameterBinding innerItem = innerEnumerator.Current;
							ParameterBinding resolved = ResolveOrderItem(innerItem, true);
							string name = resolved.Name;
							ParameterBinding existing = null;
							ListWrapperEnumerator<ParameterBinding> outerEnumerator = outerItems.GetTypedEnumerator();
							try
							{
								while (outerEnumerator.MoveNext())
								{
									ParameterBinding outerItem = outerEnumerator.Current;
									// An inner item is dropped only when an outer item has the
									// same name, ignoring case, and a different direction. With
									// inner "a ASC" and outer "a DESC", only "a DESC" remains.
									// With the same direction on both, both items are kept.
									if (TextCodec.EqualsIgnoreCase(name, outerItem.Name) && resolved.Binding != outerItem.Binding)
									{
										existing = outerItem;
										break;
									}
								}
							}
							finally
							{
								if (outerEnumerator != null)
								{
									((IDisposable) outerEnumerator).Dispose();
								}
							}
							if (existing == null)
							{
								mergedItems.Add(resolved);
							}
						}
					}
					finally
					{
						if (innerEnumerator != null)
						{
							((IDisposable) innerEnumerator).Dispose();
						}
					}
				}
				// Outer items are appended after the inner ones, so the inner sort keys come
				// first.
				itemEnumerator = outerItems.GetTypedEnumerator();
				try
				{
					while (itemEnumerator.MoveNext())
					{
						ParameterBinding item = itemEnumerator.Current;
						mergedItems.Add(item);
					}
				}
				finally
				{
					if (itemEnumerator != null)
					{
						((IDisposable) itemEnumerator).Dispose();
					}
				}
				joins = mergedItems;
				ListWrapper<Token> outerGroups = new ListWrapper<Token>();
				ListWrapperEnumerator<Token> groupEnumerator = literals.GetTypedEnumerator();
				try
				{
					while (groupEnumerator.MoveNext())
					{
						Token group = groupEnumerator.Current;
						outerGroups.Add(ResolveToken(group, false));
					}
				}
				finally
				{
					if (groupEnumerator != null)
					{
						((IDisposable) groupEnumerator).Dispose();
					}
				}
				ListWrapper<Token> mergedGroups = new ListWrapper<Token>();
				if (Subquery.literals != null)
				{
					ListWrapperEnumerator<Token> innerGroupEnumerator = Subquery.literals.GetTypedEnumerator();
					try
					{
						while (innerGroupEnumerator.MoveNext())
						{
							Token innerGroup = innerGroupEnumerator.Current;
							// Duplicates are checked only against the inner groups added so far.
							// The outer groups are appended afterwards without a check.
							Token resolved = ResolveToken(innerGroup, true);
							Token existing = null;
							ListWrapperEnumerator<Token> mergedEnumerator = mergedGroups.GetTypedEnumerator();
							try
							{
								while (mergedEnumerator.MoveNext())
								{
									Token mergedGroup = mergedEnumerator.Current;
									if (ConnectionFacade5.ValuesEqual<object, object>(resolved, mergedGroup, 305, 360))
									{
										existing = mergedGroup;
										break;
									}
								}
							}
							finally
							{
								if (mergedEnumerator != null)
								{
									((IDisposable) mergedEnumerator).Dispose();
								}
							}
							if (existing == null)
							{
								mergedGroups.Add(resolved);
							}
						}
					}
					finally
					{
						if (innerGroupEnumerator != null)
						{
							((IDisposable) innerGroupEnumerator).Dispose();
						}
					}
				}
				groupEnumerator = outerGroups.GetTypedEnumerator();
				try
				{
					while (groupEnumerator.MoveNext())
					{
						Token group = groupEnumerator.Current;
						mergedGroups.Add(group);
					}
				}
				finally
				{
					if (groupEnumerator != null)
					{
						((IDisposable) groupEnumerator).Dispose();
					}
				}
				literals = mergedGroups;
				// When the subquery has no star column, an outer star is replaced by the
				// subquery's columns, and otherwise each outer column is resolved. When the
				// subquery does have a star, the outer columns stay as they are.
				if (!Subquery.HasStarColumn())
				{
					if (HasStarColumn())
					{
						columns = Subquery.columns;
					}
					else
					{
						ListWrapper<BusConnection9> resolvedColumns = new ListWrapper<BusConnection9>();
						ListWrapperEnumerator<BusConnection9> columnEnumerator = columns.GetTypedEnumerator();
						try
						{
							while (columnEnumerator.MoveNext())
							{
								BusConnection9 column = columnEnumerator.Current;
								resolvedColumns.Add(ResolveColumn(column, false));
							}
						}
						finally
						{
							if (columnEnumerator != null)
							{
								((IDisposable) columnEnumerator).Dispose();
							}
						}
						columns = resolvedColumns;
					}
				}
				// When both limits are set the smaller one wins: outer 10 and inner 5 give 5. When
				// only the inner one is set, it is taken. When only the outer one is set, it
				// stays.
				if (limit > -1 && Subquery.limit > -1)
				{
					if (Subquery.limit < limit)
					{
						limit = Subquery.limit;
					}
				}
				else if (Subquery.limit > -1)
				{
					limit = Subquery.limit;
				}
				hint = Subquery.hint;
				suffix = Subquery.suffix;
				parameters = Subquery.parameters;
				aliasMap = Subquery.aliasMap;
				Subquery = null;
			}
		}

		/// <summary>
		/// Wraps the name as a State0 token, the only kind ResolveToken renames. The original item
		/// is returned only when that yields null or an empty token. Otherwise a new binding
		/// carries the resolved token with the same direction.
		/// </summary>
		private ParameterBinding ResolveOrderItem(ParameterBinding item, bool fromSubquery)
		{
			Token resolved = ResolveToken(new Token(item.Name, ConnectionState2.State0), fromSubquery);
			if (resolved != null && !resolved.IsEmpty())
			{
				return new ParameterBinding(resolved, item.Binding);
			}
			return item;
		}

		/// <summary>
		/// Walks the condition tree recursively. BinaryCondition nodes recurse into both sides, and
		/// BinaryCondition2 leaves have their tokens and operands replaced in place. Null and other
		/// condition types are left alone.
		/// </summary>
		private void ResolveCondition(Condition condition, bool fromSubquery)
		{
			if (condition is BinaryCondition)
			{
				BinaryCondition logical = (BinaryCondition) condition;
				ResolveCondition(logical.Left, fromSubquery);
				ResolveCondition(logical.Right, fromSubquery);
			}
			else if (condition is BinaryCondition2)
			{
				BinaryCondition2 comparison = (BinaryCondition2) condition;
				comparison.leftToken = ResolveToken(comparison.leftToken, fromSubquery);
				comparison.rightToken = ResolveToken(comparison.rightToken, fromSubquery);
				comparison.leftOperand = (SqlFunction) ResolveColumn(comparison.leftOperand, fromSubquery);
				comparison.rightOperand = (SqlFunction) ResolveColumn(comparison.rightOperand, fromSubquery);
			}
		}

		/// <summary>
		/// Only non-empty State0 tokens are renamed. For an inner token, a column of the subquery
		/// whose Alias or Path matches gives its Alias. For an outer token, the matching outer
		/// column's Alias is looked up in the subquery. For example, token "t" matches an outer
		/// column with Alias "c", and "c" finds an inner column. The result is that inner column's
		/// Alias, or the outer column's Path when the inner Security is Level1. Anything unmatched
		/// is returned unchanged.
		/// </summary>
		private Token ResolveToken(Token token, bool fromSubquery)
		{
			if (token == null)
			{
				return null;
			}
			if (token.IsEmpty())
			{
				return token;
			}
			if (token.Kind != ConnectionState2.State0)
			{
				return token;
			}
			if (fromSubquery)
			{
				BusConnection9 column = FindColumn(token.Text, Subquery.columns);
				if (column != null)
				{
					return new Token(column.Alias, token.Kind);
				}
			}
			else
			{
				BusConnection9 outerColumn = FindColumn(token.Text, columns);
				if (outerColumn != null)
				{
					BusConnection9 innerColumn = FindColumn(outerColumn.Alias, Subquery.columns);
					if (innerColumn != null)
					{
						string name = innerColumn.Security == TraceLevel.Level1 ? outerColumn.Path : innerColumn.Alias;
						return new Token(name, token.Kind);
					}
				}
			}
			return token;
		}

		/// <summary>
		/// Handles three cases. A Level2 SqlFunction with arguments has each argument resolved, and
		/// the same function object is returned with a new argument list. A Level0 column is
		/// rebuilt from the matching subquery column. Every other case returns the input unchanged.
		/// </summary>
		private BusConnection9 ResolveColumn(BusConnection9 column, bool fromSubquery)
		{
			if (column == null)
			{
				return null;
			}
			if (column.Security == TraceLevel.Level2 && (column is SqlFunction))
			{
				SqlFunction function = (SqlFunction) column;
				if (function.Arguments != null)
				{
					UntypedList arguments = new UntypedList();
					IEnumerator argumentEnumerator = MySqlKeys.GetItemEnumerator<ArrayList>(function.Arguments, 702, 750);
					try
					{
						while (argumentEnumerator.MoveNext())
						{
							object current = argumentEnumerator.Current;
							if (current is Token)
							{
								SessionHandler.CollectState<ArrayList, object>(arguments, ResolveToken((Token) current, fromSubquery), 941, 968);
							}
							else if (current is BusConnection9)
							{
								SessionHandler.CollectState<ArrayList, object>(arguments, ResolveColumn((BusConnection9) current, fromSubquery), 214, 179);
							}
							else
							{
								SessionHandler.CollectState<ArrayList, object>(arguments, current, 306, 343);
							}
						}
					}
					finally
					{
						IDisposable disposable = argumentEnumerator as IDisposable;
						if (disposable != null)
						{
							disposable.Dispose();
						}
					}
					function.Arguments = arguments;
					return function;
				}
			}
			else if (column.Security == TraceLevel.Level0)
			{
				if (fromSubquery)
				{
					BusConnection9 innerColumn = FindColumn(column.Alias, Subquery.columns);
					if (innerColumn != null)
					{
						BusConnection9 sourceColumn = FindColumn(innerColumn.Path, Subquery.columns);
						if (sourceColumn != null)
						{
							// The new column keeps an empty Path when the input's Path was null or
							// empty. Otherwise it takes the Path of the source column found
							// through the inner column's Path.
							string path = FileUtils.IsNullOrEmpty(column.Path) ? "" : sourceColumn.Path;
							return new BusConnection9(sourceColumn.Address, innerColumn.Alias, path, innerColumn.Transport);
						}
					}
				}
				else
				{
					string address = column.Address;
					string alias = column.Alias;
					BusConnection9 outerColumn = FindColumn(alias, columns);
					if (outerColumn != null)
					{
						address = outerColumn.Address;
						alias = outerColumn.Alias;
					}
					BusConnection9 innerColumn = FindColumn(alias, Subquery.columns);
					if (innerColumn != null)
					{
						// As in the inner case, an empty input Path stays empty. Otherwise the
						// outer column's Path is preferred when one matched.
						string path = FileUtils.IsNullOrEmpty(column.Path) ? "" : (outerColumn != null ? outerColumn.Path : column.Path);
						BusConnection9 resolved = new BusConnection9(address, innerColumn.Alias, path, innerColumn.Transport);
						resolved.Security = innerColumn.Security;
						return resolved;
					}
				}
			}
			return column;
		}

		/// <summary>
		/// Returns the first column whose Alias or Path equals the name, ignoring case, so list
		/// order decides between several matches. A null name matches nothing and gives null.
		/// </summary>
		private static BusConnection9 FindColumn(string name, ListWrapper<BusConnection9> list)
		{
			ListWrapperEnumerator<BusConnection9> columnEnumerator = list.GetTypedEnumerator();
			try
			{
				while (columnEnumerator.MoveNext())
				{
					BusConnection9 column = columnEnumerator.Current;
					if (name != null && (TextCodec.EqualsIgnoreCase(name, column.Alias) || TextCodec.EqualsIgnoreCase(name, column.Path)))
					{
						return column;
					}
				}
			}
			finally
			{
				if (columnEnumerator != null)
				{
					((IDisposable) columnEnumerator).Dispose();
				}
			}
			return null;
		}

		public bool HasStarColumn()
		{
			ListWrapperEnumerator<BusConnection9> columnEnumerator = columns.GetTypedEnumerator();
			try
			{
				while (columnEnumerator.MoveNext())
				{
					BusConnection9 column = columnEnumerator.Current;
					if (column.Alias != null && TextHelper2.Matches<string, string>(column.Alias, "*", 489, 478))
					{
						return true;
					}
				}
			}
			finally
			{
				if (columnEnumerator != null)
				{
					((IDisposable) columnEnumerator).Dispose();
				}
			}
			return false;
		}

		public bool HasIntoClause()
		{
			return intoTable != null && EncodeStream.GetStringLength<string>(intoTable, 540, 555) > 0;
		}

		/// <summary>
		/// Returns schemaName, the value BuildSql writes after IN.
		/// </summary>
		public string GetTableName()
		{
			return schemaName;
		}

		/// <summary>
		/// Returns intoTable, the value BuildSql writes after INTO.
		/// </summary>
		public string GetAliasName()
		{
			return intoTable;
		}

		/// <summary>
		/// Requires ORDER then BY, then reads items until the end, GROUP, LIMIT, ")" when nested,
		/// or a State6 token. A quoted GROUP, LIMIT or ")" does not end the list. Anything else
		/// throws. Without a star column, a State3 item is read as a 1-based position in the
		/// columns. With columns (a, b, c), "ORDER BY 2" becomes b's Alias, and "ORDER BY 4" throws
		/// with the range 1 to 3.
		/// </summary>
		public void ParseOrderBy(SqlParser parser, bool nested)
		{
			Token token = parser.Current();
			if (!token.IsEmpty())
			{
				if (!ConnectionFacade5.ValuesEqual<object, object>(token, "ORDER", 14, 87))
				{
					object[] args = new object[1];
					args[0] = token;
					throw parser.CreateError(ExceptionFactory.Format("Expected ORDER. Found: {0}", args));
				}
				parser.Expect("BY");
				Token next = parser.Next();
				if (next.IsEmpty())
				{
					object[] args = new object[2];
					args[0] = next.Kind;
					args[1] = next.Text;
					throw parser.CreateError(ExceptionFactory.Format("Expected identifier but found {0} with value {1} instead.", args));
				}
				bool hasStar = false;
				ListWrapperEnumerator<BusConnection9> columnEnumerator = columns.GetTypedEnumerator();
				try
				{
					while (columnEnumerator.MoveNext())
					{
						BusConnection9 column = columnEnumerator.Current;
						if (column.Alias != null && TextHelper2.Matches<string, string>(column.Alias, "*", 334, 377))
						{
							hasStar = true;
							break;
						}
					}
				}
				finally
				{
					if (columnEnumerator != null)
					{
						((IDisposable) columnEnumerator).Dispose();
					}
				}
				while (true)
				{
					ParameterBinding item = ParseOrderItem(parser);
					// State3 is the only kind ParseNumber reads. With a star column in the list,
					// numeric items are kept as they are.
					if (item.Column != null && item.Column.Kind == ConnectionState2.State3 && !hasStar)
					{
						bool[] parsed = new bool[1];
						int index = ParseNumber(item.Column, parsed);
						if (!parsed[0])
						{
							object[] args = new object[1];
							args[0] = item.Column.Text;
							throw parser.CreateError(ExceptionFactory.Format("Expected a number or ','. Found '{0}' instead.", args));
						}
						if (index > 0 && index <= columns.GetItemCount())
						{
							item.Name = columns.GetAt(index - 1).Alias;
						}
						else
						{
							object[] args = new object[1];
							args[0] = columns.GetItemCount();
							throw parser.CreateError(ExceptionFactory.Format("Index out of range: The index must be between 1 and {0}.", args));
						}
					}
					joins.Add(item);
					Token current = parser.Current();
					if (current.IsEmpty())
					{
						break;
					}
					string text = current.Text;
					if (TextCodec.EqualsIgnoreCase(text, ","))
					{
						parser.Next();
					}
					else if ((TextCodec.EqualsIgnoreCase(text, "GROUP") && !current.Quoted) || (TextCodec.EqualsIgnoreCase(text, "LIMIT") && !current.Quoted) || (nested && TextCodec.EqualsIgnoreCase(text, ")") && !current.Quoted) || current.Kind == ConnectionState2.State6)
					{
						break;
					}
					else
					{
						object[] args = new object[1];
						args[0] = current;
						throw parser.CreateError(ExceptionFactory.Format("Expected a column name or ','. Found '{0}' instead.", args));
					}
				}
			}
		}

		/// <summary>
		/// The current token is the sort key, followed by an optional ASC or DESC. The direction
		/// defaults to Flag0, which prints as ASC. Afterwards the parser stands past the direction
		/// word, if there was one.
		/// </summary>
		private ParameterBinding ParseOrderItem(SqlParser parser)
		{
			Token column = parser.Current();
			TraceFlag direction = TraceFlag.Flag0;
			Token next = parser.Next();
			if (ConnectionFacade5.ValuesEqual<object, object>(next, "ASC", 753, 680))
			{
				direction = TraceFlag.Flag0;
				parser.Next();
			}
			else if (ConnectionFacade5.ValuesEqual<object, object>(next, "DESC", 994, 955))
			{
				direction = TraceFlag.Flag1;
				parser.Next();
			}
			return new ParameterBinding(column, direction);
		}

		private void ParseTop(SqlParser parser)
		{
			ParseLimitClause(parser, "TOP");
		}

		private void ParseLimit(SqlParser parser)
		{
			ParseLimitClause(parser, "LIMIT");
		}

		/// <summary>
		/// Shared by TOP and LIMIT, and does nothing on an empty current token. It accepts "n",
		/// "(n)" and "first, count". "LIMIT 20, 10" sets offset 20 and limit 10, and "LIMIT 10"
		/// sets only limit. Without a comma, the parser moves back to the saved position, so the
		/// token read as a possible separator is left for the next clause.
		/// </summary>
		private void ParseLimitClause(SqlParser parser, string keyword)
		{
			Token token = parser.Current();
			if (!token.IsEmpty())
			{
				if (!ConnectionFacade5.ValuesEqual<object, object>(token, keyword, 564, 621))
				{
					object[] args = new object[2];
					args[0] = keyword;
					args[1] = token.Text;
					throw parser.CreateError(ExceptionFactory.Format("Expected {0}. Found: {1}", args));
				}
				Token value = parser.Next();
				// For a parenthesised count such as "TOP (5)", the number inside is read and ")"
				// must follow.
				if (value.Kind == ConnectionState2.State5 && ConnectionFacade5.ValuesEqual<object, object>(value, "(", 954, 995))
				{
					value = parser.Next();
					parser.ExpectNext(")");
				}
				bool[] parsed = new bool[1];
				int first = ParseNumber(value, parsed);
				int count = first;
				if (!parsed[0])
				{
					object[] args = new object[1];
					args[0] = value.Text;
					throw parser.CreateError(ExceptionFactory.Format("Expected a number or ','. Found '{0}' instead.", args));
				}
				int position = parser.Position();
				Token separator = parser.Next();
				if (ConnectionFacade5.ValuesEqual<object, object>(separator, ",", 258, 347))
				{
					value = parser.Next();
					count = ParseNumber(value, parsed);
					if (!parsed[0])
					{
						object[] args = new object[1];
						args[0] = value.Text;
						throw parser.CreateError(ExceptionFactory.Format("Expected a number or ','. Found '{0}' instead.", args));
					}
					offset = first;
				}
				else
				{
					while (parser.Position() > position)
					{
						parser.MoveBack();
					}
				}
				limit = count;
			}
		}

		/// <summary>
		/// Uses a one-element array as an out flag. Tokens of any kind other than State3, and texts
		/// that raise FormatException, give -1 with the flag false. Only FormatException is caught
		/// here.
		/// </summary>
		private int ParseNumber(Token token, bool[] parsed)
		{
			int result = -1;
			parsed[0] = false;
			try
			{
				if (token.Kind == ConnectionState2.State3)
				{
					result = NumberParser.ParseInt32<string>(token.Text, 243, 162);
					parsed[0] = true;
				}
			}
			catch (FormatException)
			{
			}
			return result;
		}

		/// <summary>
		/// Reports a missing HAVING through ExceptionFactory.Create instead of parser.CreateError.
		/// The condition is parsed with the base ParseCriteria, and then the parser moves one token
		/// on.
		/// </summary>
		private void ParseHaving(SqlParser parser)
		{
			Token token = parser.Current();
			if (!ConnectionFacade5.ValuesEqual<object, object>(token, "HAVING", 800, 889))
			{
				object[] args = new object[1];
				args[0] = token;
				throw ExceptionFactory.Create("QueryException", "Expected HAVING. Found: {0}", args);
			}
			having = base.ParseCriteria(parser);
			parser.Next();
		}

		/// <summary>
		/// Reads operands separated by commas through ReadOperand. Unlike ORDER BY, the separator
		/// is taken with Next. The list ends at the end of input, at a State6 token, or at an
		/// unquoted LIMIT, HAVING, ORDER, or ")" when nested. Any other token throws.
		/// </summary>
		private void ParseGroupBy(SqlParser parser, bool nested)
		{
			Token token = parser.Current();
			if (!token.IsEmpty())
			{
				if (!ConnectionFacade5.ValuesEqual<object, object>(token, "GROUP", 533, 588))
				{
					object[] args = new object[1];
					args[0] = token;
					throw parser.CreateError(ExceptionFactory.Format("Expected GROUP. Found: {0}", args));
				}
				parser.Expect("BY");
				while (true)
				{
					Token column = parser.ReadOperand();
					literals.Add(column);
					Token next = parser.Next();
					if (next.IsEmpty())
					{
						break;
					}
					if (!ConnectionFacade5.ValuesEqual<object, object>(next, ",", 17, 72))
					{
						if ((((nested && ConnectionFacade5.ValuesEqual<object, object>(next, ")", 262, 351)) || ConnectionFacade5.ValuesEqual<object, object>(next, "LIMIT", 653, 724) || ConnectionFacade5.ValuesEqual<object, object>(next, "HAVING", 374, 303) || ConnectionFacade5.ValuesEqual<object, object>(next, "ORDER", 854, 783)) && !next.Quoted) || next.Kind == ConnectionState2.State6)
						{
							break;
						}
						object[] args = new object[1];
						args[0] = next;
						throw parser.CreateError(ExceptionFactory.Format("Expected a column name or ','. Found '{0}' instead.", args));
					}
				}
			}
		}
	}
}
