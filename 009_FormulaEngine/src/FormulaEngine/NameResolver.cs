/*
 * Wraps a parsed SQL statement together with its text, and turns raw SQL into such a wrapper.
 * Parse first checks for markup, where the first non-blank character is '<', and keeps it as a
 * RawSqlStatement. Otherwise it creates a SqlTokenizer, and ParseCommand picks the statement class
 * from the leading keyword. For SELECT, INSERT, UPDATE and DELETE outside a compile step,
 * QualifyNames then rewrites table and column names in place. It checks each qualifier against the
 * statement's tables and strips it unless join entries make it needed. The static compileStep flag
 * is shared by every parse and is set only for the duration of one Parse call; the As* accessors
 * cast the held command, giving null for any other kind.
 */
using MelmeTro;
using System;

namespace FormulaEngine
{
	/// <summary>
	/// Class for SQL Statements.
	/// </summary>
	public class NameResolver
	{
		/// <summary>
		/// Whether the query is run from a compile step.
		/// </summary>
		private static bool compileStep = false;

		/// <summary>
		/// Parsed statement command.
		/// </summary>
		public ColumnsRequest Statement;
		/// <summary>
		/// Same object as Statement when constructed; the As* casts and Render read this field, so
		/// reassigning the public Statement afterwards does not change what they see.
		/// </summary>
		private ColumnsRequest command;
		/// <summary>
		/// Text given at construction; Render replaces it with freshly formatted SQL whenever a
		/// command is held.
		/// </summary>
		private string sqlText;

		/// <summary>
		/// Gets the SQL query.
		/// </summary>
		public string GetText()
		{
			// Returns the stored text as last set by the constructor or by Render, without
			// reformatting.
			return sqlText;
		}

		public CreateTableStatement AsCreate()
		{
			// as-casts give null rather than throwing when the command is another statement type
			// or when the resolver was built from plain text.
			return command as CreateTableStatement;
		}

		public DropTableStatement AsDrop()
		{
			return command as DropTableStatement;
		}

		public QueryResult AsSelect()
		{
			return command as QueryResult;
		}

		/// <summary>
		/// Statement command. For DELETE statements.
		/// </summary>
		public DeleteStatement AsDelete()
		{
			return command as DeleteStatement;
		}

		/// <summary>
		/// Statement command. For INSERT statements.
		/// </summary>
		public InsertStatement AsInsert()
		{
			return command as InsertStatement;
		}

		/// <summary>
		/// Statement command. For UPDATE statements.
		/// </summary>
		public UpdateStatement AsUpdate()
		{
			return command as UpdateStatement;
		}

		/// <summary>
		/// Statement command. For CACHE statements.
		/// </summary>
		public CacheStatement AsCache()
		{
			return command as CacheStatement;
		}

		/// <summary>
		/// Statement command. For GETDELETED statements.
		/// </summary>
		public GetDeletedStatement AsGetDeleted()
		{
			return command as GetDeletedStatement;
		}

		/// <summary>
		/// Statement command. For RESET statements.
		/// </summary>
		public ResetStatement AsReset()
		{
			return command as ResetStatement;
		}

		public ExecStatement AsExec()
		{
			return command as ExecStatement;
		}

		public StoredProcedureStatement AsCall()
		{
			return command as StoredProcedureStatement;
		}

		public MetaQueryStatement AsMetaQuery()
		{
			return command as MetaQueryStatement;
		}

		/// <summary>
		/// Statement command. For memory query statements.
		/// </summary>
		public MemoryQueryStatement AsMemoryQuery()
		{
			return command as MemoryQueryStatement;
		}

		/// <summary>
		/// Statement command. For load memory query statements.
		/// </summary>
		public LoadMemoryQueryStatement AsLoadMemoryQuery()
		{
			return command as LoadMemoryQueryStatement;
		}

		/// <summary>
		/// Statement command. For raw text statements.
		/// </summary>
		public RawSqlStatement AsScript()
		{
			return command as RawSqlStatement;
		}

		/// <summary>
		/// Instantates a new statement.
		/// </summary>
		/// <param name="sql">SQL Query command.</param>
		/// <param name="statement">Statement object.</param>
		protected internal NameResolver(string sql, ColumnsRequest statement)
		{
			// Both fields point at the same statement; statement may be null, as FromText passes.
			this.command = statement;
			this.sqlText = sql;
			this.Statement = statement;
		}

		public static bool IsSelect(string sql)
		{
			// Prefix test after trimming and lower-casing, so "  Select x" is true; nothing is
			// parsed.
			string text = sql.Trim().ToLower();
			return text.StartsWith("select");
		}

		public static NameResolver FromText(string sql)
		{
			// No command is kept, so Render and ToSql return sql unchanged and every As* accessor
			// returns null.
			return new NameResolver(sql, null);
		}

		public static NameResolver FromStatement(ColumnsRequest statement)
		{
			// The text comes from the statement's own ToSql; names are not qualified here, unlike
			// in Parse.
			return new NameResolver(statement.ToSql(), statement);
		}

		public static NameResolver Parse(string sql, bool compile)
		{
			// Markup is returned before the flag is touched and without tokenizing.
			NameResolver node = NameResolver.ParseMarkup(sql);
			if (node != null)
			{
				return node;
			}
			// Set before tokenizing so that ParseCommand skips QualifyNames during a compile step.
			NameResolver.compileStep = compile;
			NameResolver result;
			try
			{
				SqlTokenizer parser = new SqlTokenizer(sql);
				node = NameResolver.ParseCommand(parser);
				if (node == null)
				{
					// ParseCommand returns null only when the first token is end of input, as for
					// an empty or blank string.
					throw parser.CreateError("Empty statement.");
				}
				result = node;
			}
			finally
			{
				// Reset in finally so a parse error cannot leave later parses in compile-step
				// mode.
				NameResolver.compileStep = false;
			}
			return result;
		}

		/// <summary>
		/// Parses a SQL statement.
		/// </summary>
		/// <param name="sql">SQL Query command.</param>
		/// <returns>Statement to be executed.</returns>
		public static NameResolver ParseStatement(string sql)
		{
			return NameResolver.Parse(sql, false);
		}

		private static NameResolver ParseCommand(SqlTokenizer parser)
		{
			ColumnsRequest statement = null;
			parser.MarkPosition();
			// Keywords are matched by ColumnSpec.Equals against a string, which compares text
			// ignoring case, so "select" and "SELECT" both reach QueryResult; the token kind is
			// not checked.
			ColumnSpec token = parser.ExpectIdentifier();
			if (token.IsEndOfInput())
			{
				return null;
			}
			if (token.Equals("SELECT"))
			{
				statement = new QueryResult(parser);
			}
			else
			{
				if (token.Equals("DELETE"))
				{
					statement = new DeleteStatement(parser);
				}
				else
				{
					if (token.Equals("INSERT"))
					{
						statement = new InsertStatement(parser);
					}
					else
					{
						if (token.Equals("UPDATE"))
						{
							statement = new UpdateStatement(parser);
						}
						else
						{
							if (token.Equals("CACHE"))
							{
								statement = new CacheStatement(parser);
							}
							else
							{
								if (token.Equals("GETDELETED"))
								{
									statement = new GetDeletedStatement(parser);
								}
								else
								{
									if (token.Equals("METAQUERY"))
									{
										statement = new MetaQueryStatement(parser);
									}
									else
									{
										if (token.Equals("MEMORYQUERY"))
										{
											statement = new MemoryQueryStatement(parser);
										}
										else
										{
											if (token.Equals("LOADMEMORYQUERY"))
											{
												statement = new LoadMemoryQueryStatement(parser);
											}
											else
											{
												if (token.Equals("RESET"))
												{
													statement = new ResetStatement(parser);
												}
												else
												{
													if (token.Equals("EXEC") || token.Equals("EXECUTE"))
													{
														// EXEC and EXECUTE lead to the same statement class.
														statement = new ExecStatement(parser);
													}
													else
													{
														if (token.Equals("CALL"))
														{
															statement = new StoredProcedureStatement(parser);
														}
														else
														{
															if (token.Equals("CREATE"))
															{
																statement = new CreateTableStatement(parser);
															}
															else
															{
																if (token.Equals("DROP"))
																{
																	statement = new DropTableStatement(parser);
																}
																else
																{
																	// Any other leading word is rejected before a
																	// statement object is built.
																	throw parser.CreateError("Unrecognized keyword: " + token.Text);
																}
															}
														}
													}
												}
											}
										}
									}
								}
							}
						}
					}
				}
			}
			// Only these four kinds are qualified, and the parsed statement is changed in place
			// before it is wrapped.
			if (!NameResolver.compileStep && (statement is QueryResult || statement is InsertStatement || statement is UpdateStatement || statement is DeleteStatement))
			{
				NameResolver.QualifyNames(statement);
			}
			// The stored text comes from the tokenizer's ReadTrimmedSpan once the statement has
			// consumed its tokens; MarkPosition was called before the first token was read.
			return new NameResolver(parser.ReadTrimmedSpan(), statement);
		}

		public static void QualifyNames(ColumnsRequest statement)
		{
			// The main table loses any qualifier first so it can be added to the known-table list
			// in lower case.
			statement.ProcedureName = NameResolver.RemoveQualifier(statement.ProcedureName);
			// Lower-case names a qualifier may refer to: the main table, then for each Aliases
			// entry its alias when non-empty, otherwise its unqualified table name. For FROM
			// db.orders o this holds "orders" and "o".
			ListWrapper<string> tables = new ListWrapper<string>();
			tables.Add(statement.ProcedureName.ToLower());
			ArrayListCursor cursor = statement.Aliases.KeyList();
			while (cursor.IsAtEnd())
			{
				string text = (string)cursor.NextItem();
				string alias = statement.Aliases.Lookup(text);
				if (alias != null && alias.Length > 0)
				{
					tables.Add(alias.ToLower());
				}
				else
				{
					tables.Add(NameResolver.RemoveQualifier(text).ToLower());
				}
			}
			if (statement.GroupItems != null)
			{
				// Join entries added by QueryResult.ParseJoin: the joined table name is
				// unqualified, and both sides of an ON comparison are checked and rewritten; other
				// condition shapes are left as they are.
				ListWrapperEnumerator<SelectColumn> joins = statement.GroupItems.CreateEnumerator();
				try
				{
					while (joins.MoveNext())
					{
						SelectColumn current = joins.Current;
						current.Alias = NameResolver.RemoveQualifier(current.Alias);
						ComparisonExpression comparison = current.Expression as ComparisonExpression;
						if (comparison != null)
						{
							comparison.Left.Text = NameResolver.QualifyName(comparison.Left.Text, statement, tables);
							comparison.Right.Text = NameResolver.QualifyName(comparison.Right.Text, statement, tables);
						}
					}
				}
				finally
				{
					if (joins != null)
					{
						((IDisposable)joins).Dispose();
					}
				}
			}
			// Selected columns, including operands nested in function calls, are rewritten through
			// QualifyColumn.
			ListWrapperEnumerator<ColumnMapping> columns = statement.Columns.CreateEnumerator();
			try
			{
				while (columns.MoveNext())
				{
					ColumnMapping current2 = columns.Current;
					NameResolver.QualifyColumn(current2, statement, tables);
				}
			}
			finally
			{
				if (columns != null)
				{
					((IDisposable)columns).Dispose();
				}
			}
			statement.ProcedureName = NameResolver.RemoveQualifier(statement.ProcedureName);
			if (statement.Parameters != null)
			{
				// GROUP BY tokens kept in Parameters are rewritten in place.
				ListWrapperEnumerator<ColumnSpec> groupItems = statement.Parameters.CreateEnumerator();
				try
				{
					while (groupItems.MoveNext())
					{
						ColumnSpec current3 = groupItems.Current;
						current3.Text = NameResolver.QualifyName(current3.Text, statement, tables);
					}
				}
				finally
				{
					if (groupItems != null)
					{
						((IDisposable)groupItems).Dispose();
					}
				}
			}
			if (statement.Orders != null)
			{
				// ORDER BY entries in Orders are rewritten by name.
				ListWrapperEnumerator<TableReference> orders = statement.Orders.CreateEnumerator();
				try
				{
					while (orders.MoveNext())
					{
						TableReference current4 = orders.Current;
						current4.Name = NameResolver.QualifyName(current4.Name, statement, tables);
					}
				}
				finally
				{
					if (orders != null)
					{
						((IDisposable)orders).Dispose();
					}
				}
			}
			if (statement.Where != null)
			{
				// The WHERE tree is walked recursively; only comparison left sides and their
				// function operands change.
				NameResolver.QualifyTable(statement.Where, statement, tables);
			}
			// Aliases is rebuilt with unqualified keys, so a key "db.orders" becomes "orders" with
			// the same alias value.
			GenericTable<string, string> aliases = new GenericTable<string, string>();
			cursor = statement.Aliases.KeyList();
			while (cursor.IsAtEnd())
			{
				string text3 = (string)cursor.NextItem();
				string text4 = NameResolver.RemoveQualifier(text3);
				aliases.Exchange(text4, statement.Aliases.Lookup(text3));
			}
			statement.Aliases = aliases;
		}

		public static void QualifyTable(Condition condition, ColumnsRequest statement, ListWrapper<string> tables)
		{
			// Logical nodes are recursed into on both sides; any other Condition is cast to
			// ComparisonExpression, so a different type throws InvalidCastException.
			LogicalExpression logical = condition as LogicalExpression;
			if (logical != null)
			{
				NameResolver.QualifyTable(logical.Left, statement, tables);
				NameResolver.QualifyTable(logical.Right, statement, tables);
				return;
			}
			ComparisonExpression comparison = (ComparisonExpression)condition;
			comparison.Left.Text = NameResolver.QualifyName(comparison.Left.Text, statement, tables);
			if (comparison.Function != null)
			{
				NameResolver.QualifyColumn(comparison.Function, statement, tables);
			}
		}

		private static void QualifyColumn(ColumnMapping column, ColumnsRequest statement, ListWrapper<string> tables)
		{
			// A function call is not renamed itself; each operand is handled recursively, and only
			// leaf columns reach QualifyColumnName. The return inside try still runs the finally
			// that disposes the enumerator.
			FunctionCall function = column as FunctionCall;
			if (function != null)
			{
				ListWrapperEnumerator<ColumnMapping> operands = function.GetOperands().CreateEnumerator();
				try
				{
					while (operands.MoveNext())
					{
						ColumnMapping current = operands.Current;
						NameResolver.QualifyColumn(current, statement, tables);
					}
					return;
				}
				finally
				{
					if (operands != null)
					{
						((IDisposable)operands).Dispose();
					}
				}
			}
			NameResolver.QualifyColumnName(column, statement, tables);
		}

		public static string RemoveQualifier(string name)
		{
			// Cuts at the last dot using TextHelper.Tail from the following index; a name without
			// a dot is returned unchanged.
			int index = name.LastIndexOf('.');
			if (index != -1)
			{
				name = TextHelper.Tail(name, index + 1);
			}
			return name;
		}

		private static string QualifyName(string name, ColumnsRequest statement, ListWrapper<string> tables)
		{
			// Only the last two dot-separated parts matter: the second to last is the table
			// qualifier, the last is the column. With tables ["orders","o"], "x.id" throws No such
			// table [x]; "o.id" gives "id" when there are no join entries, and "o.id" when there
			// are and ResolveTable recognises o.
			string text = name;
			string[] parts = text.Split(new char[]
			{
				'.'
			});
			string result = "";
			if (parts.Length > 0)
			{
				if (parts.Length > 1)
				{
					string table = parts[parts.Length - 2];
					// An empty qualifier, as in ".id", skips the table check.
					if (table != null && table.Length > 0 && !tables.Contains(table.ToLower()))
					{
						throw new Exception("No such table [" + table + "].");
					}
					if (statement.GroupItems != null && statement.GroupItems.GetCount() > 0 && NameResolver.ResolveTable(parts[parts.Length - 2], statement) != null)
					{
						result = parts[parts.Length - 2] + ".";
					}
				}
				result += parts[parts.Length - 1];
			}
			else
			{
				result = name;
			}
			return result;
		}

		private static void QualifyColumnName(ColumnMapping column, ColumnsRequest statement, ListWrapper<string> tables)
		{
			// Works like QualifyName but on the column object: when join entries exist the
			// qualifier is kept even if ResolveTable returns null, and TableName receives the
			// resolved name.
			string[] parts = column.Name.Split(new char[]
			{
				'.'
			});
			// Name is cleared first and rebuilt from the parts below.
			column.Name = "";
			if (parts.Length > 0)
			{
				if (parts.Length > 1)
				{
					string table = parts[parts.Length - 2];
					if (table != null && table.Length > 0 && !tables.Contains(table.ToLower()))
					{
						throw new Exception("No such table [" + table + "].");
					}
					if (statement.GroupItems != null && statement.GroupItems.GetCount() > 0)
					{
						string tableName = NameResolver.ResolveTable(parts[parts.Length - 2], statement);
						column.Name = parts[parts.Length - 2] + ".";
						column.TableName = tableName;
					}
				}
				column.Name += parts[parts.Length - 1];
			}
		}

		private static string ResolveTable(string name, ColumnsRequest statement)
		{
			string result = null;
			// Both sides are lower-cased before comparing; a match on the main table or on any
			// join alias returns the name as given.
			if (name.ToLower().Equals(statement.ProcedureName.ToLower()))
			{
				result = name;
			}
			else
			{
				ListWrapperEnumerator<SelectColumn> joins = statement.GroupItems.CreateEnumerator();
				try
				{
					while (joins.MoveNext())
					{
						SelectColumn current = joins.Current;
						if (name.ToLower().Equals(current.Alias.ToLower()))
						{
							result = name;
						}
					}
				}
				finally
				{
					if (joins != null)
					{
						((IDisposable)joins).Dispose();
					}
				}
			}
			if (result == null)
			{
				// Otherwise the name is treated as an alias: the first Aliases key whose value
				// equals it is returned without its qualifier, so alias "o" for key "db.orders"
				// gives "orders". Null means the name matched nothing.
				ArrayListCursor cursor = statement.Aliases.KeyList();
				while (cursor.IsAtEnd())
				{
					string text = (string)cursor.NextItem();
					string alias = statement.Aliases.Lookup(text);
					if (TextHelper.EqualsIgnoreCase(name, alias))
					{
						result = text;
						string[] parts = text.Split(new char[]
						{
							'.'
						});
						if (parts.Length > 0)
						{
							result = parts[parts.Length - 1];
							break;
						}
						break;
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Wraps text that starts with '&lt;' as a raw statement.
		/// </summary>
		private static NameResolver ParseMarkup(string sql)
		{
			// Leading whitespace is skipped; an empty or all-blank string returns null and goes on
			// to the tokenizer.
			int i = 0;
			while (i < sql.Length && char.IsWhiteSpace(sql[i]))
			{
				i++;
			}
			if (i < sql.Length && sql[i] == '<')
			{
				RawSqlStatement statement = new RawSqlStatement(sql);
				return new NameResolver(sql, statement);
			}
			return null;
		}

		/// <summary>
		/// Gets the SQL text of the statement.
		/// </summary>
		public string ToSql()
		{
			// Uses the default formatter; Render lets callers supply another.
			return this.Render(SqlNameFormatter.Default);
		}

		/// <summary>
		/// Gets the SQL text of the statement.
		/// </summary>
		public string Render(SqlNameFormatter formatter)
		{
			// Rendering overwrites sqlText, so GetText afterwards returns the last rendered form
			// rather than the original input.
			if (this.command != null)
			{
				this.sqlText = this.command.FormatSql(formatter);
			}
			return this.sqlText;
		}
	}
}
