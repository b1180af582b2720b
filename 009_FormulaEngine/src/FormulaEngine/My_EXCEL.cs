using System;
using System.Data;
using System.Text;
using MelmeTro;
using System.Security.Cryptography.X509Certificates;

namespace FormulaEngine
{
	/// <summary>
	/// Exposes values taken from the parsed statement through the AttributeSource interface;
	/// attribute names are matched case-insensitively, so criteria and Criteria resolve the same
	/// way.
	/// </summary>
	internal class SqlQueryAttributes : FormulaEngine.AttributeSource
	{
		/// <summary>
		/// Attribute names recognised by ResolveAttribute; the q-suffixed variants give the same
		/// text with column names wrapped in square brackets.
		/// </summary>
		private static string TableAttr = "Table";
		private static string JoinTableAttr = "JoinTable";
		private static string QueryAttr = "Query";
		private static string InsertSelectAttr = "InsertSelect";
		private static string UpdateSelectAttr = "UpdateSelect";
		private static string DeleteSelectAttr = "DeleteSelect";
		private static string AliasedQueryAttr = "AliasedQuery";
		private static string MsQueryAttr = "MSQuery";
		private static string CriteriaAttr = "Criteria";
		private static string QuotedCriteriaAttr = "Criteriaq";
		private static string OrderByAttr = "OrderBy";
		private static string QuotedOrderByAttr = "OrderByq";
		private static string GroupByAttr = "GroupBy";
		private static string QuotedGroupByAttr = "GroupByq";
		private static string LimitAttr = "Limit";
		private static string OffsetAttr = "Offset";
		private static string SelectColumnsAttr = "SelectColumns";
		private static string ParameterNamesAttr = "ParameterNames";
		private static string ParameterValuesAttr = "ParameterValues";
		private static string ParameterDataTypesAttr = "ParameterDataTypes";
		private static string IsJoinAttr = "IsJoin";
		/// <summary>
		/// Builds a new list on each call, in a fixed order; JoinTable and MSQuery are resolved by
		/// GetAttr but are not in this list.
		/// </summary>
		public override FormulaEngine.ListWrapper<string> ListAttrs()
		{
			FormulaEngine.ListWrapper<string> attributes = new FormulaEngine.ListWrapper<string>();
			attributes.Add(FormulaEngine.SqlQueryAttributes.TableAttr);
			attributes.Add(FormulaEngine.SqlQueryAttributes.QueryAttr);
			attributes.Add(FormulaEngine.SqlQueryAttributes.InsertSelectAttr);
			attributes.Add(FormulaEngine.SqlQueryAttributes.UpdateSelectAttr);
			attributes.Add(FormulaEngine.SqlQueryAttributes.DeleteSelectAttr);
			attributes.Add(FormulaEngine.SqlQueryAttributes.AliasedQueryAttr);
			attributes.Add(FormulaEngine.SqlQueryAttributes.CriteriaAttr);
			attributes.Add(FormulaEngine.SqlQueryAttributes.QuotedCriteriaAttr);
			attributes.Add(FormulaEngine.SqlQueryAttributes.OrderByAttr);
			attributes.Add(FormulaEngine.SqlQueryAttributes.QuotedOrderByAttr);
			attributes.Add(FormulaEngine.SqlQueryAttributes.GroupByAttr);
			attributes.Add(FormulaEngine.SqlQueryAttributes.QuotedGroupByAttr);
			attributes.Add(FormulaEngine.SqlQueryAttributes.LimitAttr);
			attributes.Add(FormulaEngine.SqlQueryAttributes.OffsetAttr);
			attributes.Add(FormulaEngine.SqlQueryAttributes.SelectColumnsAttr);
			attributes.Add(FormulaEngine.SqlQueryAttributes.ParameterNamesAttr);
			attributes.Add(FormulaEngine.SqlQueryAttributes.ParameterValuesAttr);
			attributes.Add(FormulaEngine.SqlQueryAttributes.ParameterDataTypesAttr);
			attributes.Add(FormulaEngine.SqlQueryAttributes.IsJoinAttr);
			FormulaEngine.ListWrapper<string> result = attributes;
			return result;
		}
		
		/// <summary>
		/// Callers get an empty string rather than an exception for unknown names, missing
		/// statements or failed lookups, because ResolveAttribute swallows every exception.
		/// </summary>
		public override string GetAttr(string name, FormulaEngine.SelectContext context)
		{
			string value = this.ResolveAttribute(name, context);
			return value;
		}
		
		/// <summary>
		/// Picks a branch by name and returns its text; names that match nothing, branches whose
		/// statement is absent and any exception along the way all reach the empty string at the
		/// end.
		/// </summary>
		private string ResolveAttribute(string name, FormulaEngine.SelectContext context)
		{
			try
			{
				// Schema items used to infer parameter types in criteria come from SecondaryItems
				// when set, otherwise from PrimaryItems.
				FormulaEngine.ListWrapper<MelmeTro.RSBItem> items = context.PrimaryItems;
				if (context.SecondaryItems != null) {
					items = context.SecondaryItems;
				}
				// When the statement wraps an inner query, context.Connection is replaced by a
				// parse of the inner text, so every branch below, and any later call with the same
				// context, works on the inner statement.
				if (context.Connection.GetInnerQuery() != null) {
					context.Connection = FormulaEngine.NameResolver.Parse(context.Connection.GetInnerQuery().Text);
				}
				if (FormulaEngine.TextHelper.EqualsIgnoreCase(name, FormulaEngine.SqlQueryAttributes.QueryAttr)) {
					return context.Connection.GetQueryText();
				}
				else if (FormulaEngine.TextHelper.EqualsIgnoreCase(name, FormulaEngine.SqlQueryAttributes.InsertSelectAttr)) {
					// The insert, update and delete attributes return the SQL of the embedded
					// SELECT; if either the statement or its SELECT is missing, the branch ends
					// and the method returns an empty string.
					if (context.Connection.GetInsertStatement() != null && context.Connection.GetInsertStatement().GetSelectQuery() != null) {
						return context.Connection.GetInsertStatement().GetSelectQuery().ToSqlString();
					}
				}
				else if (FormulaEngine.TextHelper.EqualsIgnoreCase(name, FormulaEngine.SqlQueryAttributes.UpdateSelectAttr)) {
					if (context.Connection.GetUpdateStatement() != null && context.Connection.GetUpdateStatement().GetSelectQuery() != null) {
						return context.Connection.GetUpdateStatement().GetSelectQuery().ToSqlString();
					}
				}
				else if (FormulaEngine.TextHelper.EqualsIgnoreCase(name, FormulaEngine.SqlQueryAttributes.DeleteSelectAttr)) {
					if (context.Connection.GetDeleteStatement() != null && context.Connection.GetDeleteStatement().GetSelectQuery() != null) {
						return context.Connection.GetDeleteStatement().GetSelectQuery().ToSqlString();
					}
				}
				else {
					if (FormulaEngine.TextHelper.EqualsIgnoreCase(name, FormulaEngine.SqlQueryAttributes.AliasedQueryAttr)) {
						return context.Connection.GetAliasedQuery();
					}
					if (FormulaEngine.TextHelper.EqualsIgnoreCase(name, FormulaEngine.SqlQueryAttributes.MsQueryAttr)) {
						// Re-parses the query text with the extra flag set and formats it through
						// the standard dialect; if parsing or formatting throws, the raw query
						// text is returned instead.
						try {
							FormulaEngine.NameResolver parsed = FormulaEngine.NameResolver.Parse(context.Connection.GetQueryText(), true);
							return FormulaEngine.DatabaseDialect.StandardDialect.FormatSqlValue(parsed);
						}
						catch (System.Exception)
						{
							return context.Connection.GetQueryText();
						}
					}
					// Builds a comma-separated list of distinct column names: custom functions are
					// written as whole calls, other functions add their operand columns, wildcard
					// columns are skipped, and an empty result becomes *. Example: columns a,
					// UPPER(b), a and * give a,b when UPPER is not a custom function.
					if (FormulaEngine.TextHelper.EqualsIgnoreCase(name, FormulaEngine.SqlQueryAttributes.SelectColumnsAttr)) {
						FormulaEngine.TextBuilder columns = new FormulaEngine.TextBuilder();
						if (context.Connection != null && context.Connection.GetSelectStatement() != null && context.Connection.GetSelectStatement().Columns != null) {
							// Shared with AppendFunctionColumns, so a column named both directly
							// and inside a function is listed only once.
							FormulaEngine.ObjectList seen = new FormulaEngine.ObjectList();
							using (FormulaEngine.ListWrapperEnumerator<FormulaEngine.ColumnMapping> enumerator = context.Connection.GetSelectStatement().Columns.CreateEnumerator())
							{
								while (enumerator.MoveNext())
								{
									FormulaEngine.ColumnMapping column = enumerator.Current;
									if (column.Role == FormulaEngine.ColumnRole.Function) {
										FormulaEngine.FunctionCall function = (FormulaEngine.FunctionCall)column;
										if (context.Settings.CustomFunctions.Contains(function)) {
											this.AppendFunction(function, columns);
										}
										else {
											this.AppendFunctionColumns(function, columns, seen);
										}
									}
									else if (column.Role != FormulaEngine.ColumnRole.Wildcard && !seen.Contains(column.Name)) {
										seen.Add(column.Name);
										if (columns.GetLength() > 0) {
											columns.Append(",");
										}
										columns.Append(column.Name);
									}
								}
							}
						}
						if (columns.GetLength() == 0) {
							columns.Append("*");
						}
						return columns.Text();
					}
					// Both criteria names take this branch; quoted is true only for Criteriaq and
					// makes AppendCondition bracket the column names.
					if (FormulaEngine.TextHelper.EqualsIgnoreCase(name, FormulaEngine.SqlQueryAttributes.CriteriaAttr) || FormulaEngine.TextHelper.EqualsIgnoreCase(name, FormulaEngine.SqlQueryAttributes.QuotedCriteriaAttr)) {
						bool quoted = FormulaEngine.TextHelper.EqualsIgnoreCase(name, FormulaEngine.SqlQueryAttributes.QuotedCriteriaAttr);
						System.Text.StringBuilder criteria = new System.Text.StringBuilder();
						if (context.Connection != null && context.Connection.GetSelectStatement() != null && context.Connection.GetSelectStatement().Where != null) {
							this.AppendCondition(context.Connection.GetSelectStatement().Where, criteria, context.Filters, items, context.Connection.GetSelectStatement().Columns, quoted);
						}
						string criteriaText = criteria.ToString();
						// AppendCondition wraps its whole output in one pair of parentheses, and
						// slicing between positions 1 and Length - 1 strips that outer pair, so
						// ((a = x) AND (b = y)) becomes (a = x) AND (b = y). Text of two
						// characters or fewer is returned unchanged.
						if (criteriaText.Length > 2) {
							criteriaText = FormulaEngine.TextHelper.Slice(criteriaText, 1, (criteriaText.Length - 1));
						}
						return criteriaText;
					}
					// Each item is written as its name plus ASC or DESC, read from the item's
					// Schema field, and items are separated by a comma and a space. Example: x
					// ascending and y descending give x ASC, y DESC, or [x] ASC, [y] DESC for
					// OrderByq.
					if (FormulaEngine.TextHelper.EqualsIgnoreCase(name, FormulaEngine.SqlQueryAttributes.OrderByAttr) || FormulaEngine.TextHelper.EqualsIgnoreCase(name, FormulaEngine.SqlQueryAttributes.QuotedOrderByAttr)) {
						bool quoted = FormulaEngine.TextHelper.EqualsIgnoreCase(name, FormulaEngine.SqlQueryAttributes.QuotedOrderByAttr);
						System.Text.StringBuilder orderBy = new System.Text.StringBuilder();
						if (context.Connection.Clauses != null && context.Connection.Clauses.OrderBy != null) {
							FormulaEngine.ListWrapper<FormulaEngine.TableReference> orderItems = context.Connection.Clauses.OrderBy;
							int index = 0;
							using (FormulaEngine.ListWrapperEnumerator<FormulaEngine.TableReference> enumerator = orderItems.CreateEnumerator())
							{
								while (enumerator.MoveNext())
								{
									FormulaEngine.TableReference orderItem = enumerator.Current;
									// The post-increment puts the separator before every item
									// except the first.
									if (index++ != 0) {
										orderBy.Append(", ");
									}
									if (quoted) {
										// Bracket quoting doubles each closing bracket inside the
										// name, so a]b becomes [a]]b], and a null name becomes [].
										orderBy.Append(("[" + (orderItem.Name ?? "").Replace("]", "]]") + "]"));
									}
									else {
										orderBy.Append(orderItem.Name);
									}
									orderBy.Append((" " + (orderItem.Schema == FormulaEngine.SortOrder.Ascending ? "ASC" : "DESC")));
								}
							}
						}
						return orderBy.ToString();
					}
					// Same layout as OrderBy but without a direction: group items joined by a
					// comma and a space, with each one bracketed for GroupByq.
					if (FormulaEngine.TextHelper.EqualsIgnoreCase(name, FormulaEngine.SqlQueryAttributes.GroupByAttr) || FormulaEngine.TextHelper.EqualsIgnoreCase(name, FormulaEngine.SqlQueryAttributes.QuotedGroupByAttr)) {
						bool quoted = FormulaEngine.TextHelper.EqualsIgnoreCase(name, FormulaEngine.SqlQueryAttributes.QuotedGroupByAttr);
						System.Text.StringBuilder groupBy = new System.Text.StringBuilder();
						if (context.Connection.Clauses != null && context.Connection.Clauses.GroupBy != null) {
							FormulaEngine.ListWrapper<FormulaEngine.ColumnSpec> groupItems = context.Connection.Clauses.GroupBy;
							int index = 0;
							using (FormulaEngine.ListWrapperEnumerator<FormulaEngine.ColumnSpec> enumerator = groupItems.CreateEnumerator())
							{
								while (enumerator.MoveNext())
								{
									FormulaEngine.ColumnSpec groupItem = enumerator.Current;
									if (index++ != 0) {
										groupBy.Append(", ");
									}
									if (quoted) {
										groupBy.Append(("[" + (groupItem.Text ?? "").Replace("]", "]]") + "]"));
									}
									else {
										groupBy.Append(groupItem.Text);
									}
								}
							}
						}
						return groupBy.ToString();
					}
					if (FormulaEngine.TextHelper.EqualsIgnoreCase(name, FormulaEngine.SqlQueryAttributes.LimitAttr)) {
						string limit = "";
						// A negative Limit gives an empty string; zero or more is returned as
						// decimal text, so 0 gives 0.
						if (context.Connection != null && context.Connection.GetSelectStatement() != null && context.Connection.GetSelectStatement().Limit >= 0) {
							limit = ("" + context.Connection.GetSelectStatement().Limit);
						}
						return limit;
					}
					if (FormulaEngine.TextHelper.EqualsIgnoreCase(name, FormulaEngine.SqlQueryAttributes.OffsetAttr)) {
						string offset = "";
						// Offset follows the same rule as Limit: negative gives an empty string.
						if (context.Connection != null && context.Connection.GetSelectStatement() != null && context.Connection.GetSelectStatement().Offset >= 0) {
							offset = ("" + context.Connection.GetSelectStatement().Offset);
						}
						return offset;
					}
					// The three parameter attributes walk Filters in the same order, so the n-th
					// entries of names, values and data types belong to the same filter; a null
					// Filters list gives an empty string. Example: filters @a=1 and @b=x give
					// @a,@b and 1,x.
					if (FormulaEngine.TextHelper.EqualsIgnoreCase(name, FormulaEngine.SqlQueryAttributes.ParameterNamesAttr)) {
						string names = "";
						if (context.Filters == null) {
							return names;
						}
						for (int i = 0; i < context.Filters.GetCount(); i++)
						{
							if (i > 0) {
								names += ",";
							}
							FormulaEngine.QueryParameter2 parameter = context.Filters.ElementAt(i);
							names += parameter.Name;
						}
						return names;
					}
					if (FormulaEngine.TextHelper.EqualsIgnoreCase(name, FormulaEngine.SqlQueryAttributes.ParameterValuesAttr)) {
						string values = "";
						if (context.Filters == null) {
							return values;
						}
						for (int i = 0; i < context.Filters.GetCount(); i++)
						{
							if (i > 0) {
								values += ",";
							}
							FormulaEngine.QueryParameter2 parameter = context.Filters.ElementAt(i);
							// Concatenating a null Value adds nothing, which leaves an empty slot
							// between the commas.
							values = (values + parameter.Value);
						}
						return values;
					}
					if (FormulaEngine.TextHelper.EqualsIgnoreCase(name, FormulaEngine.SqlQueryAttributes.ParameterDataTypesAttr)) {
						string dataTypes = "";
						if (context.Filters == null) {
							return dataTypes;
						}
						for (int i = 0; i < context.Filters.GetCount(); i++)
						{
							if (i > 0) {
								dataTypes += ",";
							}
							FormulaEngine.QueryParameter2 parameter = context.Filters.ElementAt(i);
							dataTypes += parameter.DataType;
						}
						return dataTypes;
					}
					// Returns the table of the first statement present, checked in the order
					// select, insert, delete, update; if there is none the result is an empty
					// string.
					if (FormulaEngine.TextHelper.EqualsIgnoreCase(name, FormulaEngine.SqlQueryAttributes.TableAttr)) {
						if (context != null) {
							if (context.Connection.GetSelectStatement() != null) {
								return context.Connection.GetSelectStatement().TableName;
							}
							if (context.Connection.GetInsertStatement() != null) {
								return context.Connection.GetInsertStatement().TableName;
							}
							if (context.Connection.GetDeleteStatement() != null) {
								return context.Connection.GetDeleteStatement().TableName;
							}
							if (context.Connection.GetUpdateStatement() != null) {
								return context.Connection.GetUpdateStatement().TableName;
							}
						}
						return "";
					}
					// Gives the text true only when the select statement has at least one join;
					// otherwise false.
					if (FormulaEngine.TextHelper.EqualsIgnoreCase(name, FormulaEngine.SqlQueryAttributes.IsJoinAttr)) {
						if (context != null) {
							string isJoin = "false";
							if (context.Connection.GetSelectStatement() != null && context.Connection.GetSelectStatement().Joins != null && context.Connection.GetSelectStatement().Joins.GetCount() > 0) {
								isJoin = "true";
							}
							return isJoin;
						}
						return "";
					}
					// Lists the aliases of all joins, separated by commas; with no select
					// statement or no joins the result is the text false rather than an empty
					// string.
					if (FormulaEngine.TextHelper.EqualsIgnoreCase(name, FormulaEngine.SqlQueryAttributes.JoinTableAttr)) {
						if (context != null) {
							string joinTables = "false";
							if (context.Connection.GetSelectStatement() != null && context.Connection.GetSelectStatement().Joins != null && context.Connection.GetSelectStatement().Joins.GetCount() > 0) {
								// Cleared so that the comma test below sees an empty string before
								// the first alias.
								joinTables = "";
								using (FormulaEngine.ListWrapperEnumerator<FormulaEngine.SelectColumn> enumerator = context.Connection.GetSelectStatement().Joins.CreateEnumerator())
								{
									while (enumerator.MoveNext())
									{
										FormulaEngine.SelectColumn join = enumerator.Current;
										if (joinTables.Length > 0) {
											joinTables += ",";
										}
										joinTables += join.Alias;
									}
								}
							}
							return joinTables;
						}
						return "";
					}
				}
			}
			catch (System.Exception)
			{
			}
			// Shared exit for unknown names, absent statements and exceptions swallowed by the
			// catch above.
			return "";
		}
		
		/// <summary>
		/// Walks a function's operands depth-first and appends each plain operand name once,
		/// tracked in seen, with commas in between; nested calls are flattened and function names
		/// are not written, so F(a, G(b, a)) adds a,b.
		/// </summary>
		private void AppendFunctionColumns(FormulaEngine.FunctionCall function, FormulaEngine.TextBuilder builder, FormulaEngine.ObjectList seen)
		{
			using (FormulaEngine.ListWrapperEnumerator<FormulaEngine.ColumnMapping> operands = function.GetOperands().CreateEnumerator())
			{
				while (operands.MoveNext())
				{
					FormulaEngine.ColumnMapping operand = operands.Current;
					if (operand is FormulaEngine.FunctionCall) {
						this.AppendFunctionColumns(((FormulaEngine.FunctionCall)operand), builder, seen);
					}
					else if (!seen.Contains(operand.Name)) {
						seen.Add(operand.Name);
						if (builder.GetLength() > 0) {
							builder.Append(",");
						}
						builder.Append(operand.Name);
					}
				}
			}
		}
		/// <summary>
		/// Writes the function as a call, for example "F(a,b)". The comma at the start is added
		/// only when the builder already holds text that does not end with an opening parenthesis.
		/// </summary>
		private void AppendFunction(FormulaEngine.FunctionCall function, FormulaEngine.TextBuilder builder)
		{
			if (builder.GetLength() > 0 && !builder.Text().EndsWith("(")) {
				builder.Append(",");
			}
			// first tracks whether a plain operand still needs a leading comma. A nested call
			// clears it, because the recursive call writes its own leading comma unless the text
			// ends with an opening parenthesis. Trace for F(a, G(b), c): F( then a, then ,G( then
			// b and ), then ,c and ), giving F(a,G(b),c).
			bool first = true;
			builder.Append((function.Name + "("));
			using (FormulaEngine.ListWrapperEnumerator<FormulaEngine.ColumnMapping> operands = function.GetOperands().CreateEnumerator())
			{
				while (operands.MoveNext())
				{
					FormulaEngine.ColumnMapping operand = operands.Current;
					if (operand is FormulaEngine.FunctionCall) {
						first = false;
						this.AppendFunction(((FormulaEngine.FunctionCall)operand), builder);
					}
					else {
						if (!first) {
							builder.Append(",");
						}
						else {
							first = false;
						}
						builder.Append(operand.Name);
					}
				}
			}
			builder.Append(")");
		}
		private void AppendCondition(FormulaEngine.Condition condition, System.Text.StringBuilder builder, FormulaEngine.ListWrapper<FormulaEngine.QueryParameter2> parameters, FormulaEngine.ListWrapper<MelmeTro.RSBItem> items, FormulaEngine.ListWrapper<FormulaEngine.ColumnMapping> columns, bool quoted)
		{
			if (condition is FormulaEngine.LogicalExpression) {
				FormulaEngine.LogicalExpression logical = ((FormulaEngine.LogicalExpression)condition);
				builder.Append("(");
				this.AppendCondition(logical.Left, builder, parameters, items, columns, quoted);
				builder.Append(" ");
				// Only And and Or write a keyword; any other operator leaves just the two
				// surrounding spaces.
				switch (logical.Operator)
				{
					case FormulaEngine.LogicalOperator.And:
						builder.Append("AND ");
						break;
					case FormulaEngine.LogicalOperator.Or:
						builder.Append("OR ");
						break;
				}
				this.AppendCondition(logical.Right, builder, parameters, items, columns, quoted);
				builder.Append(")");
			}
			else {
				FormulaEngine.ComparisonExpression comparison = ((FormulaEngine.ComparisonExpression)condition);
				// The left side is compared with each select column's alias, and on a match the
				// underlying column name replaces it; the loop does not stop, so the last matching
				// column wins.
				string columnName = comparison.Left.Text;
				using (FormulaEngine.ListWrapperEnumerator<FormulaEngine.ColumnMapping> enumerator = columns.CreateEnumerator())
				{
					while (enumerator.MoveNext())
					{
						FormulaEngine.ColumnMapping column = enumerator.Current;
						if (column.Alias.Equals(columnName)) {
							columnName = column.Name;
						}
					}
				}
				builder.Append("(");
				if (quoted) {
					builder.Append(("[" + (columnName ?? "").Replace("]", "]]") + "]"));
				}
				else {
					builder.Append(columnName);
				}
				// The operator is upper-cased, so like becomes LIKE.
				builder.Append(" ").Append(comparison.Operator.ToUpper()).Append(" ");
				FormulaEngine.ColumnSpec value = comparison.Right;
				// A parameter on the right is replaced by its filter value when a filter with that
				// name exists and its value is not null; otherwise the placeholder text is written
				// unchanged.
				if (comparison.Right.IsParameter() && parameters != null) {
					FormulaEngine.QueryParameter2 parameter = FormulaEngine.DataTypes.FindFieldByName(parameters, comparison.Right.Text);
					if (parameter != null && parameter.Value != null) {
						FormulaEngine.ValueKind kind = FormulaEngine.ValueKind.String;
						string dataType = "string";
						// The value kind comes from the schema items: the first item whose column
						// name matches case-insensitively supplies its lower-cased system data
						// type, and any type other than string makes the value a number. If no
						// item matches, the value stays a string.
						using (FormulaEngine.ListWrapperEnumerator<MelmeTro.RSBItem> itemEnumerator = items.CreateEnumerator())
						{
							while (itemEnumerator.MoveNext())
							{
								MelmeTro.RSBItem item = itemEnumerator.Current;
								if (item.GetAttr(FormulaEngine.SchemaHelper.ColumnNameAttr) != null && FormulaEngine.TextConverter.EqualsIgnoreCase(item.GetAttr(FormulaEngine.SchemaHelper.ColumnNameAttr), columnName)) {
									dataType = item.GetAttr(FormulaEngine.SchemaHelper.SystemDataTypeAttr).ToLower();
									break;
								}
							}
						}
						if (!dataType.Equals("string")) {
							kind = FormulaEngine.ValueKind.Number;
						}
						// The cast requires Value to be a string; any other type throws, and
						// ResolveAttribute then returns an empty string for the whole criteria.
						value = new FormulaEngine.ColumnSpec((string)(parameter.Value), kind);
					}
				}
				// A value that is still a parameter is written as it is; literals go through
				// SqlTokenizer.ToSql.
				if (value.IsParameter()) {
					builder.Append(value.Text);
				}
				else {
					builder.Append(FormulaEngine.SqlTokenizer.ToSql(value));
				}
				builder.Append(")");
			}
		}
	}
	internal class GetDeletedRows
	{
		/// <summary>
		/// Runs the getdeleted query with the context's parameters. Inside one write transaction
		/// for the table named by param:table, it writes a delete for each row it reads, then
		/// passes the records to WriteItemList. The transaction is ended with true on success and
		/// with false on failure.
		/// </summary>
		public static void Execute(FormulaEngine.ConnectionKeyChecker keyChecker, MelmeTro.RSBContext context, string connectionString)
		{
			FormulaEngine.CacheConnection connection = null;
			string table = "";
			bool opened = false;
			FormulaEngine.RecordSource records = null;
			System.Exception closeError = null;
			try {
				try {
					// A non-empty connection string creates a new connection and runs the key
					// check before opening it; opened records that this method owns the connection
					// and must close it. Otherwise the context's connection is reused and left
					// open.
					if (connectionString != null && connectionString.Length > 0) {
						connection = FormulaEngine.QueryHelpers.CreateConnection(connectionString, context);
						keyChecker.DoKeyCheck(connection);
						connection.Open();
						opened = true;
					}
					else {
						connection = FormulaEngine.QueryHelpers.GetConnection(context);
					}
					FormulaEngine.ListWrapper<FormulaEngine.QueryParameter2> parameters = FormulaEngine.QueryHelpers.GetParameters(context);
					records = FormulaEngine.QueryHelpers.ExecuteQuery(connection, "getdeleted", parameters, 4);
					table = context.GetInput("param:table");
					// The table name is bracketed with inner closing brackets doubled before
					// parsing, so a]b becomes [a]]b].
					FormulaEngine.TableSchemaBuilder schema = new FormulaEngine.TableSchemaBuilder(FormulaEngine.NameResolver.Parse((("GETDELETED FROM [" + (table ?? "").Replace("]", "]]")) + "]")), connection);
					connection.WriteBeginTransaction(table, schema, false);
					while (records.ReadNext())
					{
						connection.WriteDelete(table, ((FormulaEngine.ResultSchema)records));
					}
					connection.WriteEndTransaction(table, true);
					FormulaEngine.QueryHelpers.WriteItemList(records, context);
				}
				catch (System.Exception ex)
				{
					// On failure the transaction for table is ended with false, and the error is
					// rethrown as an RSBException tagged getdeleted that carries only the original
					// message.
					if (connection != null) {
						connection.WriteEndTransaction(table, false);
					}
					throw new MelmeTro.RSBException("getdeleted", ex.Message);
				}
			}
			finally {
				// Records and connection are closed in separate try blocks, so a failed close does
				// not skip the other. Only the last close error is kept, and it is raised only
				// when the main work succeeded, since an exception thrown above skips the check
				// after finally.
				try {
					if (records != null) {
						records.Close();
					}
				}
				catch (System.Exception ex)
				{
					closeError = ex;
				}
				try {
					if (opened && connection != null) {
						connection.Close();
					}
				}
				catch (System.Exception ex)
				{
					closeError = ex;
				}
			}
			if (closeError != null) {
				throw new MelmeTro.RSBException("getdeleted", closeError.Message);
			}
		}
	}
	/// <summary>
	/// Configures a new CacheConnection from the connection-object input, fetches column
	/// descriptors or pseudo columns for query:table, and pushes one copied output item per column.
	/// </summary>
	public class GetTableColumnsOperation : MelmeTro.RSBOperation
	{
		/// <summary>
		/// Returns fixed descriptor text that declares the inputs and outputs; the name of the
		/// connection input comes from CacheConnection.ConnectionObjectSetting.
		/// </summary>
		public string Info()
		{
			string info = "<rsb:info desc='Gets the column descriptor for the table specified. Uses the internal cache if applicable.'>" + "<ns prefix='ado' name='http://www.rssbus.com/ns?AdoOps/'/>" + "<input name='" + FormulaEngine.CacheConnection.ConnectionObjectSetting + "' desc='The hashcode of the connection object to use.' req='true'/>" + "<input name=query:table desc='The table for which to list columns.' req='true'/>" + "<input name=sysresults desc='Should the listing be as exactly as it is from sys_tablecolumns scripts?' value='TRUE, FALSE' def='TRUE'/>" + "<input name=listpseudocolumns desc='Should be listing pseudo columns?' value='TRUE, FALSE' def='FALSE'/>" + "<output name='*:*' desc='The data from sys_tablecolumns.'/>" + "</rsb:info>";
			return info;
		}
		public void Exec(MelmeTro.RSBContext context)
		{
			FormulaEngine.CacheConnection connection = new FormulaEngine.CacheConnection();
			FormulaEngine.ListWrapper<MelmeTro.RSBItem> columns = null;
			try {
				try {
					connection.ApplySettingsFile(context.GetInput(FormulaEngine.CacheConnection.ConnectionObjectSetting));
					connection.Initialize();
					// listpseudocolumns takes precedence; only when it is false does sysresults
					// choose descriptor mode 1 (true) or 0 (false).
					bool listPseudoColumns = MelmeTro.DortaRo.GetAsBool(context.GetInput("listpseudocolumns"));
					if (listPseudoColumns) {
						columns = connection.GetPseudoColumnItems(context.GetInput("query:table"));
					}
					else {
						string sysResults = context.GetInput("sysresults");
						if (MelmeTro.DortaRo.GetAsBool(sysResults)) {
							columns = connection.GetColumnDescriptors(context.GetInput("query:table"), 1);
						}
						else {
							columns = connection.GetColumnDescriptors(context.GetInput("query:table"), 0);
						}
					}
				}
				catch (System.Exception ex)
				{
					// The reported text carries the code from CodedException rather than the raw
					// exception message.
					throw new MelmeTro.RSBException("adoGetTableColumns", ("Unable to get table columns. " + FormulaEngine.CodedException.GetErrorCode(ex)));
				}
			}
			finally {
				try {
					// ResetState runs whether or not the lookup succeeded; if it throws, its
					// RSBException replaces any exception already propagating.
					connection.ResetState();
				}
				catch (System.Exception ex)
				{
					throw new MelmeTro.RSBException("adoGetTableColumns", ex.Message);
				}
			}
			// Items are pushed only after the reset, so a reset failure produces no output at all.
			if (columns != null) {
				using (FormulaEngine.ListWrapperEnumerator<MelmeTro.RSBItem> enumerator = columns.CreateEnumerator())
				{
					while (enumerator.MoveNext())
					{
						MelmeTro.RSBItem column = enumerator.Current;
						context.GetOutputItem().CopyFrom(column);
						context.PushItem();
					}
				}
			}
		}
	}
	internal class GetTableColumnsHelper
	{
		/// <summary>
		/// Uses the same connection handling as GetDeletedRows.Execute; lists the columns of the
		/// table input, or its pseudo columns when listpseudocolumns is true, and writes each one
		/// through WriteColumn.
		/// </summary>
		public static void Execute(FormulaEngine.ConnectionKeyChecker keyChecker, MelmeTro.RSBContext context, string connectionString)
		{
			FormulaEngine.CacheConnection connection = null;
			bool opened = false;
			System.Exception closeError = null;
			try {
				try {
					if (connectionString != null && connectionString.Length > 0) {
						connection = FormulaEngine.QueryHelpers.CreateConnection(connectionString, context);
						keyChecker.DoKeyCheck(connection);
						connection.Open();
						opened = true;
					}
					else {
						connection = FormulaEngine.QueryHelpers.GetConnection(context);
					}
					bool listPseudoColumns = MelmeTro.DortaRo.GetAsBool(context.GetInput("listpseudocolumns"));
					FormulaEngine.ListWrapper<MelmeTro.RSBItem> columns = null;
					if (listPseudoColumns) {
						columns = connection.GetPseudoColumnItems(context.GetInput("table"));
					}
					else {
						columns = connection.GetColumnsByMode(context.GetInput("table"), FormulaEngine.MetadataProvider.LookupMode.Default);
					}
					using (FormulaEngine.ListWrapperEnumerator<MelmeTro.RSBItem> enumerator = columns.CreateEnumerator())
					{
						while (enumerator.MoveNext())
						{
							MelmeTro.RSBItem column = enumerator.Current;
							FormulaEngine.GetTableColumnsHelper.WriteColumn(context, column);
						}
					}
				}
				catch (System.Exception ex)
				{
					throw new MelmeTro.RSBException("gettablecolumns", ex.Message);
				}
			}
			finally {
				try {
					if (opened && connection != null) {
						connection.Close();
					}
				}
				catch (System.Exception ex)
				{
					closeError = ex;
				}
			}
			if (closeError != null) {
				throw new MelmeTro.RSBException("gettablecolumns", closeError.Message);
			}
		}
		
		/// <summary>
		/// Copies a fixed set of schema attributes into named outputs, then every attribute
		/// matching other:* under its own name, and pushes one item. All fixed attributes except
		/// type and info:required go through ToString, so if GetAttr returns null for one of them
		/// the call throws and Execute reports it as a gettablecolumns error.
		/// </summary>
		private static void WriteColumn(MelmeTro.RSBContext context, MelmeTro.RSBItem column)
		{
			context.SetOutput("type", column.GetAttr("type"));
			context.SetOutput("columnname", column.GetAttr(FormulaEngine.SchemaHelper.ColumnNameAttr).ToString());
			context.SetOutput("datatype", column.GetAttr(FormulaEngine.SchemaHelper.DataTypeAttr).ToString());
			context.SetOutput("ordinal", column.GetAttr(FormulaEngine.SchemaHelper.OrdinalAttr).ToString());
			// The key flag is looked up under the upper-cased form of IsKeyAttr.
			context.SetOutput("iskey", column.GetAttr(FormulaEngine.SchemaHelper.IsKeyAttr.ToUpper()).ToString());
			context.SetOutput("tablename", column.GetAttr(FormulaEngine.SchemaHelper.TableNameAttr).ToString());
			context.SetOutput("columnsize", column.GetAttr(FormulaEngine.SchemaHelper.ColumnSizeAttr).ToString());
			context.SetOutput("isnullable", column.GetAttr(FormulaEngine.SchemaHelper.IsNullableAttr).ToString());
			context.SetOutput("isreadonly", column.GetAttr(FormulaEngine.SchemaHelper.IsReadOnlyAttr).ToString());
			context.SetOutput("description", column.GetAttr(FormulaEngine.SchemaHelper.DescriptionAttr).ToString());
			context.SetOutput("scale", column.GetAttr(FormulaEngine.SchemaHelper.NumericScaleAttr).ToString());
			context.SetOutput("precision", column.GetAttr(FormulaEngine.SchemaHelper.NumericPrecisionAttr).ToString());
			context.SetOutput("info:required", column.GetAttr("info:required"));
			// Each other:* attribute is passed through under its full name, so an attribute
			// other:x becomes the output other:x.
			string[] otherAttrs = column.ListAttrs("other:*");
			int i = 0;
			while ((i < otherAttrs.Length))
			{
				context.SetOutput(otherAttrs[i], column.GetAttr(otherAttrs[i]));
				i++;
			}
			context.PushItem();
		}
	}
	public class GetTablesOperation : MelmeTro.RSBOperation
	{
		public string Info()
		{
			string info = "<rsb:info desc='Gets the table descriptors. Uses the internal cache if applicable.'>" + "<ns prefix='ado' name='http://www.rssbus.com/ns?AdoOps/'/>" + "<input name='" + FormulaEngine.CacheConnection.ConnectionObjectSetting + "' desc='The connection string used to initialize a connection.' req='true'/>" + "<input name=sysresults desc='Should the listing be as exactly as it is from sys_tables scripts?' value='TRUE, FALSE' def='TRUE'/>" + "<input name='tablename' desc='The tablename used to narrow the results.'/>" + "<output name='*:*' desc='The table descriptors.'/>" + "</rsb:info>";
			return info;
		}
		/// <summary>
		/// Follows the same configure, fetch, reset and push order as
		/// GetTableColumnsOperation.Exec, with its own error prefix.
		/// </summary>
		public void Exec(MelmeTro.RSBContext context)
		{
			FormulaEngine.CacheConnection connection = new FormulaEngine.CacheConnection();
			FormulaEngine.ListWrapper<MelmeTro.RSBItem> tables = null;
			try {
				try {
					connection.ApplySettingsFile(context.GetInput(FormulaEngine.CacheConnection.ConnectionObjectSetting));
					connection.Initialize();
					bool sysResults = MelmeTro.DortaRo.GetAsBool(context.GetInput("sysresults"));
					// Requests Table catalog objects filtered by the tablename input, with
					// sysresults passed as a flag.
					tables = connection.GetCatalogItems(FormulaEngine.CatalogObjectKind.Table, context.GetInput("tablename"), sysResults);
				}
				catch (System.Exception ex)
				{
					// The reported text is built from CodedException.GetExceptionMessage rather
					// than the raw message.
					throw new MelmeTro.RSBException("adoGetTables", ("Unable to get table meta-data. Error: " + FormulaEngine.CodedException.GetExceptionMessage(ex)));
				}
			}
			finally {
				try {
					connection.ResetState();
				}
				catch (System.Exception ex)
				{
					throw new MelmeTro.RSBException("adoGetTables", ex.Message);
				}
			}
			if (tables != null) {
				using (FormulaEngine.ListWrapperEnumerator<MelmeTro.RSBItem> enumerator = tables.CreateEnumerator())
				{
					while (enumerator.MoveNext())
					{
						MelmeTro.RSBItem table = enumerator.Current;
						context.GetOutputItem().CopyFrom(table);
						context.PushItem();
					}
				}
			}
		}
	}
	internal class GetTablesHelper
	{
		/// <summary>
		/// Emits items for the tableorview input, compared case-sensitively: TABLES and VIEWS each
		/// run one listing, ALL runs both, and any other value produces no items. Each item gets a
		/// type attribute before its attributes are copied to the output item and pushed.
		/// </summary>
		public static void Execute(FormulaEngine.ConnectionKeyChecker keyChecker, MelmeTro.RSBContext context, string connectionString)
		{
			FormulaEngine.CacheConnection connection = null;
			bool opened = false;
			System.Exception closeError = null;
			try {
				try {
					if (connectionString != null && connectionString.Length > 0) {
						connection = FormulaEngine.QueryHelpers.CreateConnection(connectionString, context);
						keyChecker.DoKeyCheck(connection);
						connection.Open();
						opened = true;
					}
					else {
						connection = FormulaEngine.QueryHelpers.GetConnection(context);
					}
					string kind = context.GetInput("tableorview");
					if (kind.Equals("TABLES") || kind.Equals("ALL")) {
						FormulaEngine.ListWrapper<MelmeTro.RSBItem> tables = connection.GetViews(null);
						using (FormulaEngine.ListWrapperEnumerator<MelmeTro.RSBItem> enumerator = tables.CreateEnumerator())
						{
							while (enumerator.MoveNext())
							{
								MelmeTro.RSBItem item = enumerator.Current;
								item.SetAttr("type", "table");
								FormulaEngine.QueryHelpers.CopyAttributes(item, context.GetOutputItem());
								context.PushItem();
							}
						}
					}
					if (kind.Equals("VIEWS") || kind.Equals("ALL")) {
						FormulaEngine.ListWrapper<MelmeTro.RSBItem> views = connection.GetProcedures(null);
						using (FormulaEngine.ListWrapperEnumerator<MelmeTro.RSBItem> enumerator = views.CreateEnumerator())
						{
							while (enumerator.MoveNext())
							{
								MelmeTro.RSBItem item = enumerator.Current;
								item.SetAttr("type", "view");
								FormulaEngine.QueryHelpers.CopyAttributes(item, context.GetOutputItem());
								context.PushItem();
							}
						}
					}
				}
				catch (System.Exception ex)
				{
					throw new MelmeTro.RSBException("gettables", ex.Message);
				}
			}
			finally {
				try {
					if (opened && connection != null) {
						connection.Close();
					}
				}
				catch (System.Exception ex)
				{
					closeError = ex;
				}
			}
			if (closeError != null) {
				throw new MelmeTro.RSBException("gettables", closeError.Message);
			}
		}
	}
	/// <summary>
	/// Called on each connection that an Execute helper creates, before Open; the base method does
	/// nothing, and an override that throws stops the helper, which rethrows the error as an
	/// RSBException.
	/// </summary>
	public class ConnectionKeyChecker
	{
		public virtual void DoKeyCheck(FormulaEngine.CacheConnection connection)
		{
		}
	}
	internal class TraceLog
	{
		/// <summary>
		/// Fallbacks used by WriteLog: DefaultLevel when maxLevel is -1, and DefaultDirectory when
		/// logDirectory is null.
		/// </summary>
		public static string DefaultFileName;
		public static string DefaultDirectory;
		public static int DefaultLevel;
		/// <summary>
		/// Builds one tab-separated line from the timestamp, level, connection tag and message, and
		/// writes it only when logFile is non-empty and level is no greater than the threshold.
		/// Example: level 2 with maxLevel 1 is dropped; level 1 with maxLevel -1 and DefaultLevel 2
		/// passes the filter.
		/// </summary>
		internal static void WriteLog(string connectionId, string message, int level, string logFile, string logDirectory, int maxLevel)
		{
			int threshold = ((maxLevel != -1) ? maxLevel : FormulaEngine.TraceLog.DefaultLevel);
			if (FormulaEngine.GeneralHelper.IsNullOrEmpty(logFile)) {
				return;
			}
			if (level > threshold) {
				return;
			}
			System.DateTime now = System.DateTime.Now;
			// Local time with milliseconds and an offset suffix.
			string timestamp = now.ToString("yyyy-MM-dd'T'HH:mm:ss.fffzzzz");
			string format = "{0}\t{1}\t{2}\t{3}";
			string[] fields = new string[4];
			fields[0] = timestamp;
			fields[1] = ("" + level);
			fields[2] = ("[Connection: " + connectionId + "]");
			fields[3] = message;
			string line = FormulaEngine.GeneralHelper.FormatWith(format, fields);
			if (level == 3) {
				return;
			}
			FormulaEngine.TraceLog.AppendToFile(((logFile != null) ? logFile : FormulaEngine.TraceLog.DefaultFileName), line, ((logDirectory != null) ? logDirectory : FormulaEngine.TraceLog.DefaultDirectory));
		}
		
		/// <summary>
		/// Rooted file names are used as given, and relative ones are resolved against directory.
		/// An RSBException from the write is swallowed; other exception types propagate to the
		/// caller.
		/// </summary>
		private static void AppendToFile(string fileName, string line, string directory)
		{
			string path = "";
			if (System.IO.Path.IsPathRooted(fileName)) {
				path = fileName;
			}
			else {
				path = FormulaEngine.GeneralHelper.ResolvePath(directory, fileName);
			}
			try {
				FormulaEngine.GeneralHelper.AppendTextLine(line, path);
			}
			catch (MelmeTro.RSBException)
			{
			}
		}
	}
	/// <summary>
	/// One query filter: AppendCondition looks it up by name to substitute a parameter, and the
	/// Parameter* attributes list its fields in order.
	/// </summary>
	public class QueryParameter2
	{
		public string Name;
		
		public object Value;
		/// <summary>
		/// Concatenated as text by the ParameterDataTypes attribute; the two-argument constructor
		/// leaves it null, and a null adds nothing to that list.
		/// </summary>
		public string DataType;
		public QueryParameter2()
		{
		}
		public QueryParameter2(string name, object value)
		{
			this.Name = name;
			this.Value = value;
		}
	}
}
