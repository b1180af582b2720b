/*
 * Runs one parsed QueryCommand against a CacheConnection and wraps the outcome in a CommandResult.
 * Setters supply the session, command type and statement, with the command type set before the
 * statement, since setting it discards the statement. ExecuteStatement then checks the connection,
 * records the table name and dispatches on which parts of the statement are present. Table
 * creation and removal go through the tables system table, non-call statements with adk go to
 * ExecuteQuery, and the rest become a QueryResult. FetchItems is the shared path: it resolves the
 * target name, gathers values from statement clauses or bound parameters, and calls connection.n
 * with an operation code.
 */
using MelmeTro;
using System;
using System.Data.OleDb;
using System.Text.RegularExpressions;

namespace App.Operations
{
	internal class StatementExecutor
	{
		public static string NextRowsMarker = "rows@next";

		private QueryCommand statement;

		private CacheConnection session = null;

		private int commandTimeout = 60;

		/// <summary>
		/// Commands of type 1 (the default) and type 4 are the values this class tests; they steer
		/// the table-name, column-name and value-gathering choices below.
		/// </summary>
		private int commandType = 1;

		/// <summary>
		/// ExecuteStatement sets this on each run, and FetchItems, ExecuteQuery and the result
		/// constructors read it, so those helpers depend on that assignment having happened.
		/// </summary>
		private string tableName = null;

		private int firstRow = 1;

		public void SetStatement(QueryCommand statement)
		{
			this.statement = statement;
		}

		public int GetCommandType()
		{
			return this.commandType;
		}

		/// <summary>
		/// This clears the current statement, so SetStatement must be called after it and before
		/// ExecuteStatement, which dereferences the statement.
		/// </summary>
		public void SetCommandType(int commandType)
		{
			this.commandType = commandType;
			this.statement = null;
		}

		public int GetCommandTimeout()
		{
			return this.commandTimeout;
		}

		public void SetCommandTimeout(int timeout)
		{
			this.commandTimeout = timeout;
		}

		public void SetSession(CacheConnection session)
		{
			this.session = session;
		}

		/// <summary>
		/// affected must have at least one element. It stays 0 unless ExecuteQuery's count path
		/// sets 1 or the QueryResult path sets -1. Bit 8 of behavior asks for a single row: for
		/// example, behavior 10 (8 + 2) sets singleRow.
		/// </summary>
		public CommandResult ExecuteStatement(int behavior, ItemList<ParameterItem> parameters, int[] affected)
		{
			this.CheckConnection();
			// This must run before the dispatch, because FetchItems and ExecuteQuery read
			// this.tableName.
			this.tableName = this.GetTableName();
			affected[0] = 0;
			bool singleRow = false;
			bool flag = (behavior & 8) != 0;
			if (flag)
			{
				singleRow = true;
			}
			// A statement counts as a call when z() or sg() is present; such statements skip
			// ExecuteQuery even when adk is set.
			bool isCall = this.statement.z() != null || this.statement.sg() != null;
			flag = (this.statement.I() != null);
			CommandResult result;
			// The order of checks matters: I() takes precedence over u(), and both take precedence
			// over the query path.
			if (flag)
			{
				this.CreateTable();
				result = new CountResult();
			}
			else
			{
				flag = (this.statement.u() != null);
				if (flag)
				{
					this.DropTable();
					result = new CountResult();
				}
				else
				{
					flag = (this.statement.adk != null && !isCall);
					if (flag)
					{
						result = this.ExecuteQuery(singleRow, behavior, parameters, affected);
					}
					else
					{
						// This is the fallback for calls and for statements without adk: column
						// names come from GetColumnNames and rows from FetchItems.
						ItemList<string> columns = this.GetColumnNames();
						ItemList<MelmeTro.RSBItem> items = this.FetchItems(singleRow, parameters);
						affected[0] = -1;
						result = new QueryResult(this.tableName, columns, items, this.session);
					}
				}
			}
			return result;
		}

		/// <summary>
		/// The first schema item of the tables system table must list "post" among its info:methods
		/// (case-insensitive), or this throws. If a table named acb already exists, the method
		/// returns quietly when acz is set and throws otherwise. A new name is sent to the system
		/// table paired with "table", using operation code 1.
		/// </summary>
		private void CreateTable()
		{
			string text = SchemaHelper.TablesSysTable + "." + SchemaHelper.RsdExtension;
			MelmeTro.RSBItem schemaItem = this.session.GetSchemaItems(text, true).sj(0);
			string attr = schemaItem.GetAttr("info:methods");
			bool flag = attr == null || !attr.ToLower().Contains("post");
			if (flag)
			{
				throw new System.Exception("The query cannot be executed: [CREATE TABLE] is not supported.");
			}
			Eo createStatement = this.statement.I();
			ItemList<MelmeTro.RSBItem> tables = this.session.u(SchemaObjectKind.Table, createStatement.acb);
			flag = (tables.ns() > 0);
			if (flag)
			{
				flag = createStatement.acz;
				if (flag)
				{
					return;
				}
				throw new System.Exception("The table [" + createStatement.acb + "] already exists.");
			}
			else
			{
				ValueCollector values = new ValueCollector();
				values.sQ("table", createStatement.acb);
				this.session.n(text, values, 1, ExecutionMode.Default);
			}
		}

		/// <summary>
		/// The mirror of CreateTable: it requires "delete" in info:methods. A missing table returns
		/// quietly when g is set and throws otherwise. An existing name is sent with operation code
		/// 3.
		/// </summary>
		private void DropTable()
		{
			string text = SchemaHelper.TablesSysTable + "." + SchemaHelper.RsdExtension;
			MelmeTro.RSBItem schemaItem = this.session.GetSchemaItems(text, true).sj(0);
			string attr = schemaItem.GetAttr("info:methods");
			bool flag = attr == null || !attr.ToLower().Contains("delete");
			if (flag)
			{
				throw new System.Exception("The query cannot be executed: [DROP TABLE] is not supported.");
			}
			EX dropStatement = this.statement.u();
			ItemList<MelmeTro.RSBItem> tables = this.session.u(SchemaObjectKind.Table, dropStatement.acb);
			flag = (tables.ns() <= 0);
			if (flag)
			{
				flag = dropStatement.g;
				if (flag)
				{
					return;
				}
				throw new System.Exception("The table [" + dropStatement.acb + "] does not exist.");
			}
			else
			{
				ValueCollector values = new ValueCollector();
				values.sQ("table", dropStatement.acb);
				this.session.n(text, values, 3, ExecutionMode.Default);
			}
		}

		/// <summary>
		/// Returns the rows from connection.n for the current statement. The target name is
		/// resolved first. Values then come either from the statement's own clauses (plain
		/// statements) or from bound parameters (command type 4, or z() present). Finally the rows
		/// are post-processed and, for singleRow, cut down to the first item.
		/// </summary>
		private ItemList<MelmeTro.RSBItem> FetchItems(bool singleRow, ItemList<ParameterItem> parameters)
		{
			CacheConnection connection = this.session;
			connection.sM();
			ExecutionMode mode = ExecutionMode.Default;
			string text = this.tableName;
			// A name that IsDeletedName flags is reduced with StripSuffix before it is matched or
			// resolved.
			bool flag = SchemaHelper.IsDeletedName(text);
			if (flag)
			{
				text = SchemaHelper.StripSuffix(text);
			}
			string resolvedName = text;
			// isText is true only for command type 1 without z(); it is passed to E when the name
			// is resolved.
			bool isText = this.commandType == 1 && this.statement.z() == null;
			bool[] tableFlag = new bool[1];
			// For command type 4, or when z() is present, the procedure list is searched for an
			// entry whose TableItemNameAttr satisfies StringHelper.su against the name. When no
			// entry does, mode becomes Passthrough.
			bool flag3 = this.commandType != 4 && this.statement.z() == null;
			if (!flag3)
			{
				ItemList<MelmeTro.RSBItem> procedures = connection.P(SchemaObjectKind.Procedure);
				bool notFound = true;
				using (SafeEnumerator<MelmeTro.RSBItem> enumerator = procedures.sz())
				{
					while (enumerator.MoveNext())
					{
						MelmeTro.RSBItem current = enumerator.Current;
						string attr = current.GetAttr(SchemaHelper.TableItemNameAttr);
						flag3 = (attr != null && StringHelper.su(attr, text));
						if (flag3)
						{
							notFound = false;
							break;
						}
					}
				}
				flag3 = notFound;
				if (flag3)
				{
					mode = ExecutionMode.Passthrough;
				}
			}
			// In Passthrough mode the name reaches connection.n unchanged and tableFlag[0] stays
			// false. Otherwise E supplies the resolved name and receives tableFlag, whose first
			// element later decides whether "Table" is added.
			flag3 = (mode != ExecutionMode.Passthrough);
			if (flag3)
			{
				resolvedName = connection.E(text, isText, tableFlag);
			}
			ObjectList results = null;
			ValueCollector values = null;
			int operation = 0;
			flag3 = (this.commandType == 4 || this.statement.z() != null);
			if (!flag3)
			{
				values = new ValueCollector();
				// Plain statements need adk; without it, an RSBException reports that the
				// statement does not fit the command type.
				flag3 = (this.statement.adk == null);
				if (flag3)
				{
					throw new RSBException("", "Invalid statement for the command type specified.");
				}
				flag3 = (tableFlag[0]);
				if (flag3)
				{
					values.sQ("Table", text);
				}
				// The operation code follows the first clause present, in this order: F() gives 2,
				// B() gives 1, C() gives 3, D() gives 4, and none leaves 0. CollectParameters uses
				// this code to decide which column values and key checks apply.
				flag3 = (this.statement.F() != null);
				if (flag3)
				{
					operation = 2;
				}
				else
				{
					flag3 = (this.statement.B() != null);
					if (flag3)
					{
						operation = 1;
					}
					else
					{
						flag3 = (this.statement.C() != null);
						if (flag3)
						{
							operation = 3;
						}
						else
						{
							flag3 = (this.statement.D() != null);
							if (flag3)
							{
								operation = 4;
							}
						}
					}
				}
				this.CollectParameters(values, this.statement.adk, parameters, operation);
			}
			else
			{
				// For z(), the caller's parameters are replaced by the call's own argument list. A
				// name starting with "@" is rewritten with StringHelper.sI(name, 1). An argument
				// for which act.I() holds takes its value from the caller parameter found by
				// act.adm, and an exception is thrown when that parameter is absent.
				flag3 = (this.statement.z() != null);
				if (flag3)
				{
					ItemList<ParameterItem> bound = new ItemList<ParameterItem>();
					using (SafeEnumerator<QueryExpression> enumerator2 = this.statement.z().aca.sz())
					{
						while (enumerator2.MoveNext())
						{
							QueryExpression current2 = enumerator2.Current;
							string name = current2.s;
							object value = current2.act.adm;
							bool flag5 = name.StartsWith("@");
							if (flag5)
							{
								name = StringHelper.sI(name, 1);
							}
							flag5 = current2.act.I();
							if (flag5)
							{
								ParameterItem parameter = ValueConverter.s(parameters, current2.act.adm);
								bool flag6 = parameter == null;
								if (flag6)
								{
									throw new System.Exception("Unable to bind the parameter: " + current2.act.adm + ".");
								}
								value = parameter.xn;
							}
							bound.Add(new ParameterItem(name, value));
						}
					}
					parameters = bound;
				}
				ItemList<MelmeTro.RSBItem> tableColumns = this.session.GetTableItems(this.tableName);
				// A parameter name that starts with digits, optionally after "@" signs, is renamed
				// to the info:name of the matching table column. For example, "@2" picks
				// tableColumns.sj(2). "0" does not match because the first digit must be 1–9, and
				// a number at or past the column count leaves the name as it is.
				string pattern = "^@*([1-9][0-9]*)";
				System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex(pattern);
				using (SafeEnumerator<ParameterItem> enumerator3 = parameters.sz())
				{
					while (enumerator3.MoveNext())
					{
						ParameterItem current3 = enumerator3.Current;
						string text4 = current3.g;
						bool flag7 = text4 != null && text4.Length > 0;
						if (flag7)
						{
							System.Text.RegularExpressions.Match match = regex.Match(text4);
							bool success = match.Success;
							if (success)
							{
								int num2 = int.Parse(match.Groups[1].Value);
								bool flag8 = num2 < tableColumns.ns();
								if (flag8)
								{
									current3.g = tableColumns.sj(num2).GetAttr("info:name");
								}
							}
						}
					}
				}
				// BuildParameters then drops any parameter whose name or value is null.
				values = this.BuildParameters(parameters);
			}
			results = connection.n(resolvedName, values, operation, mode);
			// The last row is handed to connection.t, with the values and primaryParameters, only
			// when rows came back, the operation is 0 and the mode is not Passthrough.
			bool flag9 = results.ItemCount() > 0 && mode != ExecutionMode.Passthrough && operation == 0;
			if (flag9)
			{
				MelmeTro.RSBItem lastItem = (MelmeTro.RSBItem)results.ItemAt(results.ItemCount() - 1);
				connection.t(lastItem, values, resolvedName, connection.primaryParameters);
			}
			// With singleRow, a multi-row result is replaced by a new list holding just the first
			// item.
			bool flag10 = singleRow && results.ItemCount() > 1;
			if (flag10)
			{
				ObjectList firstOnly = new ObjectList();
				firstOnly.Add(results.ItemAt(0));
				results = firstOnly;
			}
			return ItemHelper.ToItemList(results);
		}

		/// <summary>
		/// Each value is converted with DataUtils.ns under the session culture. Entries with a null
		/// name or value are skipped, so an empty input yields an empty collector.
		/// </summary>
		private ValueCollector BuildParameters(ItemList<ParameterItem> parameters)
		{
			ValueCollector values = new ValueCollector();
			for (int i = 0; i < parameters.ns(); i++)
			{
				ParameterItem parameter = parameters.sj(i);
				bool flag = parameter.g == null || parameter.xn == null;
				if (flag)
				{
					continue;
				}
				values.sQ(parameter.g, DataUtils.ns(parameter.xn, this.session.GetCulture()));
			}
			return values;
		}

		/// <summary>
		/// Fills values from the statement's table source. A source of type Ew, tj or Er with a
		/// non-null Q() contributes nothing. Otherwise the method builds column and schema lookups
		/// keyed by lower-cased table name, covering the main table plus each acf entry. It adds
		/// the aca column values for non-zero operations and, for operations 2 and 3, enforces key
		/// coverage in the condition.
		/// </summary>
		private void CollectParameters(ValueCollector values, TableSource source, ItemList<ParameterItem> parameters, int operation)
		{
			bool flag = source is Ew && ((Ew)source).Q() != null;
			bool flag2 = source is tj && ((tj)source).Q() != null;
			bool flag3 = source is Er && ((Er)source).Q() != null;
			bool flag4 = !flag && !flag2 && !flag3;
			if (flag4)
			{
				Lookup<string, ItemList<MelmeTro.RSBItem>> columnsByTable = new Lookup<string, ItemList<MelmeTro.RSBItem>>();
				Lookup<string, ItemList<MelmeTro.RSBItem>> schemaByTable = new Lookup<string, ItemList<MelmeTro.RSBItem>>();
				columnsByTable.sQ(source.acb.ToLower(), this.session.z(source.acb));
				schemaByTable.sQ(source.acb.ToLower(), this.session.sg(source.acb));
				flag4 = (source.acf.ns() > 0);
				if (flag4)
				{
					using (SafeEnumerator<ColumnInfo> enumerator = source.acf.sz())
					{
						while (enumerator.MoveNext())
						{
							ColumnInfo current = enumerator.Current;
							columnsByTable.sQ(current.s.ToLower(), this.session.z(current.s));
							schemaByTable.sQ(current.s.ToLower(), this.session.sg(current.s));
						}
					}
				}
				// Column expressions are added only when the operation is non-zero, and with
				// append true, so a repeated column collects several values.
				flag4 = (source.aca != null && operation != 0);
				if (flag4)
				{
					using (SafeEnumerator<QueryExpression> enumerator2 = source.aca.sz())
					{
						while (enumerator2.MoveNext())
						{
							QueryExpression current2 = enumerator2.Current;
							flag4 = (current2.act.adm != null && current2.g == ExpressionKind.Column);
							if (flag4)
							{
								this.AddColumnValue(values, current2.s, current2.act, parameters, columnsByTable, schemaByTable, true);
							}
						}
					}
				}
				// flag5 holds the AllowUpdateWithoutKey setting; when it is true, none of the 405
				// errors below are raised.
				SettingsStore settings = AppConfig.dcn;
				string text = "AllowUpdateWithoutKey";
				bool flag5 = settings.n(text);
				flag4 = (source.acc != null);
				if (flag4)
				{
					flag4 = ((operation == 2 || operation == 3));
					if (flag4)
					{
						string text2 = "AllowNonKeyColumnInWhereClause";
						// keysOnly is true when AllowNonKeyColumnInWhereClause is empty or false;
						// in that case, comparisons on non-key columns in the condition add no
						// values.
						bool flag6 = settings.t(text2).Equals("") || !settings.n(text2);
						Lookup<string, int> keyColumns = new Lookup<string, int>();
						this.CollectConditionParameters(values, source.acc, parameters, columnsByTable, schemaByTable, flag6, keyColumns);
						ItemList<MelmeTro.RSBItem> tableColumns = columnsByTable.sj(source.acb.ToLower());
						int num = 0;
						using (SafeEnumerator<MelmeTro.RSBItem> enumerator3 = tableColumns.sz())
						{
							while (enumerator3.MoveNext())
							{
								MelmeTro.RSBItem current3 = enumerator3.Current;
								flag4 = DataUtils.sy(current3.GetAttr(SchemaHelper.IsKeyAttr), false);
								if (flag4)
								{
									num++;
								}
							}
						}
						// Every key column of the table must appear in the condition. For example,
						// with two key columns and only one compared, keyColumns holds 1 entry
						// against num = 2, so error 405 is thrown. Having no key comparisons at
						// all also throws.
						flag4 = (!flag5 && (keyColumns.sy() == 0 || keyColumns.sy() != num));
						if (flag4)
						{
							throw ErrorFactory.s(405);
						}
					}
					else
					{
						// Other operations gather condition values without tracking key columns.
						this.CollectConditionParameters(values, source.acc, parameters, columnsByTable, schemaByTable);
					}
				}
				else
				{
					// Operations 2 and 3 without any condition are refused with error 405 unless
					// AllowUpdateWithoutKey is set.
					flag4 = (!flag5 && (operation == 2 || operation == 3));
					if (flag4)
					{
						throw ErrorFactory.s(405);
					}
				}
			}
		}

		private void CollectConditionParameters(ValueCollector values, Condition condition, ItemList<ParameterItem> parameters, Lookup<string, ItemList<MelmeTro.RSBItem>> columnsByTable, Lookup<string, ItemList<MelmeTro.RSBItem>> schemaByTable)
		{
			this.CollectConditionParameters(values, condition, parameters, columnsByTable, schemaByTable, false, null);
		}

		/// <summary>
		/// Walks the condition tree depth-first, visiting the left branch acy before the right
		/// branch s. A comparison whose ada is a literal with a null g is ignored. When keyColumns
		/// is supplied, the compared column is looked up in the statement's own table, and key
		/// columns are recorded under their lower-cased name. With keysOnly, a non-key or unknown
		/// column adds nothing.
		/// </summary>
		private void CollectConditionParameters(ValueCollector values, Condition condition, ItemList<ParameterItem> parameters, Lookup<string, ItemList<MelmeTro.RSBItem>> columnsByTable, Lookup<string, ItemList<MelmeTro.RSBItem>> schemaByTable, bool keysOnly, Lookup<string, int> keyColumns)
		{
			bool flag = condition is Comparison;
			if (flag)
			{
				Comparison comparison = (Comparison)condition;
				flag = (comparison.ada.g == ConstantKind.Literal && comparison.g == null);
				if (flag)
				{
					return;
				}
				flag = (keyColumns != null);
				if (flag)
				{
					ItemList<MelmeTro.RSBItem> columns = columnsByTable.sj(this.statement.adk.acb.ToLower());
					bool isKey = false;
					using (SafeEnumerator<MelmeTro.RSBItem> enumerator = columns.sz())
					{
						while (enumerator.MoveNext())
						{
							MelmeTro.RSBItem current = enumerator.Current;
							string text = SchemaHelper.GetColumnName(current);
							flag = comparison.ada.Equals(text);
							if (flag)
							{
								isKey = SchemaHelper.IsKey(current);
								flag = isKey;
								if (flag)
								{
									keyColumns.sQ(text.ToLower(), 1);
								}
								break;
							}
						}
					}
					flag = (keysOnly && !isKey);
					if (flag)
					{
						return;
					}
				}
				// Condition values are added with append false.
				this.AddColumnValue(values, comparison.ada.adm, comparison.adc, parameters, columnsByTable, schemaByTable, false);
			}
			else
			{
				CompoundCondition compound = (CompoundCondition)condition;
				this.CollectConditionParameters(values, compound.acy, parameters, columnsByTable, schemaByTable, keysOnly, keyColumns);
				this.CollectConditionParameters(values, compound.s, parameters, columnsByTable, schemaByTable, keysOnly, keyColumns);
			}
		}

		/// <summary>
		/// Picks the column lists to validate against, then adds either a bound parameter value or
		/// a literal. For a qualified name such as "t.col", the lower-cased prefix becomes the
		/// lookup key. That prefix is replaced by the first alias in adk.g whose mapped value
		/// satisfies StringHelper.su with it.
		/// </summary>
		private void AddColumnValue(ValueCollector values, string column, ConstantExpression value, ItemList<ParameterItem> parameters, Lookup<string, ItemList<MelmeTro.RSBItem>> columnsByTable, Lookup<string, ItemList<MelmeTro.RSBItem>> schemaByTable, bool append)
		{
			string text = this.statement.adk.acb.ToLower();
			ItemList<MelmeTro.RSBItem> columns = columnsByTable.sj(text);
			ItemList<MelmeTro.RSBItem> schemaColumns = schemaByTable.sj(text);
			int num = column.IndexOf('.');
			bool flag = num > -1;
			if (flag)
			{
				text = column.ToLower().Substring(0, num);
				ObjectEnumerator aliases = this.statement.adk.g.sz();
				while (aliases.HasNext())
				{
					string alias = (string)aliases.Next();
					string text2 = this.statement.adk.g.sj(alias);
					flag = StringHelper.su(text2, text);
					if (flag)
					{
						text = alias.ToLower();
						break;
					}
				}
				columns = columnsByTable.sj(text);
				schemaColumns = schemaByTable.sj(text);
			}
			SchemaHelper.ValidateColumnRef(column, columns, schemaColumns);
			// A parameter is used only when it exists, has a value and the column is not yet in
			// values, so the first binding for a column wins.
			flag = value.I();
			if (flag)
			{
				ParameterItem parameter = this.FindParameter(parameters, value.adm);
				flag = (parameter != null && parameter.xn != null && !values.ContainsKey(column));
				if (flag)
				{
					this.PutValue(values, column, DataUtils.ns(parameter.xn, this.session.GetCulture()), append);
				}
			}
			else
			{
				// Null constants add nothing. Other literals are reformatted for numeric columns,
				// and the formatted text is written back into value.adm before it is stored.
				flag = (value.g != ConstantKind.Null);
				if (flag)
				{
					value.adm = this.FormatNumericValue(columns, column, value.adm);
					this.PutValue(values, column, value.adm, append);
				}
			}
		}

		/// <summary>
		/// Reformats only columns whose SystemDataTypeAttr is "double" or "decimal". The text is
		/// parsed with the invariant culture, so "1.5" reads as one and a half, then rendered again
		/// with DataUtils.ns under the session culture. Parse failures, other types, and null or
		/// empty text return the input unchanged.
		/// </summary>
		private string FormatNumericValue(ItemList<MelmeTro.RSBItem> columns, string column, string value)
		{
			bool flag = value != null && value.Length > 0;
			string result;
			if (flag)
			{
				string text = this.GetColumnAttribute(columns, column, SchemaHelper.SystemDataTypeAttr);
				string text2 = value;
				flag = "double".Equals(text);
				if (flag)
				{
					try
					{
						double num = double.Parse(text2, System.Globalization.CultureInfo.InvariantCulture);
						text2 = DataUtils.ns(num, this.session.GetCulture());
					}
					catch (System.Exception)
					{
					}
				}
				else
				{
					flag = "decimal".Equals(text);
					if (flag)
					{
						try
						{
							decimal num2 = decimal.Parse(text2, System.Globalization.CultureInfo.InvariantCulture);
							text2 = DataUtils.ns(num2, this.session.GetCulture());
						}
						catch (System.Exception)
						{
						}
					}
				}
				result = text2;
			}
			else
			{
				result = value;
			}
			return result;
		}

		/// <summary>
		/// Returns the attribute of the first column whose name satisfies StringHelper.su against
		/// the given one. For a qualified name, StringHelper.sI is first applied from just past the
		/// first '.'. If nothing matches, or any exception occurs, the result is "".
		/// </summary>
		private string GetColumnAttribute(ItemList<MelmeTro.RSBItem> columns, string column, string attribute)
		{
			try
			{
				int num = column.IndexOf('.');
				bool flag = num > -1;
				if (flag)
				{
					column = StringHelper.sI(column, num + 1);
				}
				using (SafeEnumerator<MelmeTro.RSBItem> enumerator = columns.sz())
				{
					while (enumerator.MoveNext())
					{
						MelmeTro.RSBItem current = enumerator.Current;
						string text = SchemaHelper.GetColumnName(current);
						bool flag2 = StringHelper.su(column, text);
						if (flag2)
						{
							return current.GetAttr(attribute);
						}
					}
				}
			}
			catch (System.Exception)
			{
			}
			return "";
		}

		/// <summary>
		/// The key is the column name cut at '#'. With append and an existing key, a stored string
		/// becomes a list holding the old value then the new one, and a stored list gets the new
		/// value added. Otherwise the value goes to sQ as it is.
		/// </summary>
		private void PutValue(ValueCollector values, string column, string value, bool append)
		{
			string key = this.StripColumnSuffix(column);
			bool flag = values.ContainsKey(key) && append;
			if (flag)
			{
				object obj = values.sj(key);
				bool flag2 = obj is ItemList<string>;
				if (flag2)
				{
					((ItemList<string>)obj).Add(value);
				}
				else
				{
					string text = (string)obj;
					values.sK(key);
					ItemList<string> list = new ItemList<string>();
					list.Add(text);
					list.Add(value);
					values.sQ(key, list);
				}
			}
			else
			{
				values.sQ(key, value);
			}
		}

		/// <summary>
		/// When '#' occurs, the result is StringHelper.M(column, 0, index of the first '#');
		/// otherwise the name is returned unchanged.
		/// </summary>
		private string StripColumnSuffix(string column)
		{
			bool flag = column.Contains("#");
			string result;
			if (flag)
			{
				result = StringHelper.M(column, 0, column.IndexOf('#'));
			}
			else
			{
				result = column;
			}
			return result;
		}

		private ParameterItem FindParameter(ItemList<ParameterItem> parameters, string name)
		{
			return ValueConverter.s(parameters, name);
		}

		/// <summary>
		/// When w() or D() is present, the rows are wrapped in a FilteredResult that also carries
		/// the per-table column lists and the session's currentPage. Any other statement fetches
		/// rows, stores them as the session's cached items for the table and reports a count of 1.
		/// </summary>
		private CommandResult ExecuteQuery(bool singleRow, int behavior, ItemList<ParameterItem> parameters, int[] affected)
		{
			CommandResult result = null;
			bool flag = this.statement.w() != null || this.statement.D() != null;
			ItemList<MelmeTro.RSBItem> columns;
			ItemList<MelmeTro.RSBItem> items;
			Lookup<string, ItemList<MelmeTro.RSBItem>> columnsByTable;
			if (flag)
			{
				columns = new ItemList<MelmeTro.RSBItem>();
				items = new ItemList<MelmeTro.RSBItem>();
				columnsByTable = new Lookup<string, ItemList<MelmeTro.RSBItem>>();
				flag = (this.tableName != null && this.tableName.Length > 0);
				if (flag)
				{
					// Column lists come from session.w for the main table and for each acf entry,
					// keyed by lower-cased name; an empty table name leaves both lists empty.
					columns = this.session.w(this.tableName, 0);
					columnsByTable.sQ(this.tableName.ToLower(), columns);
					flag = (this.statement.w() != null && this.statement.w().acf.ns() > 0);
					if (flag)
					{
						using (SafeEnumerator<ColumnInfo> enumerator = this.statement.w().acf.sz())
						{
							while (enumerator.MoveNext())
							{
								ColumnInfo current = enumerator.Current;
								columnsByTable.sQ(current.s.ToLower(), this.session.w(current.s, 0));
							}
						}
					}
				}
				// A select with an empty table name whose single expression is a
				// FunctionExpression named SCOPE_IDENTITY (any case) reads the session's cached
				// items collection instead of fetching.
				flag = (this.tableName.Equals("") && this.statement.w() != null && this.statement.w().aca.ns() == 1 && this.statement.w().aca.sj(0) is FunctionExpression && this.statement.w().aca.sj(0).s.ToUpper().Equals("SCOPE_IDENTITY"));
				if (flag)
				{
					items = this.session.GetCachedItemsCollection();
				}
				else
				{
					flag = (this.statement.D() != null);
					if (flag)
					{
						items = this.FetchItems(singleRow, parameters);
						ScriptProvider deleteSource = this.statement.D();
						bool flag2 = items.ns() > 0;
						if (flag2)
						{
							// If the first fetched row has a non-empty DELETEBY attribute, it is
							// passed to DataUtils.X with ",", and each resulting string is
							// appended to D().aca as a new QueryExpression.
							string text = items.sj(0).GetAttr("DELETEBY");
							flag2 = (text != null && text.Length > 0);
							if (flag2)
							{
								string[] array = DataUtils.X(text, true, ",");
								for (int i = 0; i < array.Length; i++)
								{
									string s2 = array[i];
									deleteSource.aca.Add(new QueryExpression(s2));
								}
							}
						}
					}
					else
					{
						// behavior 2 with known columns leaves items empty. Otherwise, ach selects
						// the table's cached items, and when ach is unset a fresh fetch is made.
						flag = (behavior == 2 && columns.ns() != 0);
						if (!flag)
						{
							flag = this.statement.w().ach;
							if (flag)
							{
								items = this.session.GetCachedItems(this.tableName);
							}
							else
							{
								items = this.FetchItems(singleRow, parameters);
							}
						}
					}
				}
				result = new FilteredResult(items, columnsByTable, this.statement.adk, this.session);
				result.kp = this.session.currentPage;
			}
			else
			{
				items = this.FetchItems(singleRow, parameters);
				flag = (this.session.queryResultCache != null);
				if (flag)
				{
					// queryResultCache.E is called with the table name before the new rows replace
					// the session's cached items for that table.
					this.session.queryResultCache.E(this.tableName);
				}
				this.session.SetCachedItems(this.tableName, items);
				// The count is 1 no matter how many rows FetchItems returned.
				affected[0] = 1;
				result = new CountResult(affected[0]);
			}
			return result;
		}

		/// <summary>
		/// For command type 1 without z(), names come from each select expression's s, and the list
		/// is empty when there is no select. Every other case yields the single name "*".
		/// </summary>
		private ItemList<string> GetColumnNames()
		{
			ItemList<string> names = new ItemList<string>();
			bool flag = this.commandType == 1 && this.statement.z() == null;
			ItemList<string> result;
			if (flag)
			{
				SelectQuery select = this.statement.w();
				flag = (select == null);
				if (!flag)
				{
					using (SafeEnumerator<QueryExpression> enumerator = select.aca.sz())
					{
						while (enumerator.MoveNext())
						{
							QueryExpression current = enumerator.Current;
							names.Add(current.s);
						}
					}
				}
				result = names;
			}
			else
			{
				names.Add("*");
				result = names;
			}
			return result;
		}

		/// <summary>
		/// Command type 1, z() or sg() take the name from adk.acb; otherwise it comes from
		/// statement.Q().
		/// </summary>
		private string GetTableName()
		{
			bool flag = this.commandType == 1 || this.statement.z() != null;
			string result;
			if (flag)
			{
				result = this.statement.adk.acb;
			}
			else
			{
				flag = (this.statement.sg() != null);
				if (flag)
				{
					result = this.statement.adk.acb;
				}
				else
				{
					result = this.statement.Q();
				}
			}
			return result;
		}

		/// <summary>
		/// ErrorFactory.s raises error 240 when there is no session and error 201 when the
		/// connection is closed, before any statement work starts.
		/// </summary>
		private void CheckConnection()
		{
			bool flag = this.session == null;
			if (flag)
			{
				throw ErrorFactory.s(240);
			}
			flag = !this.session.IsConnectionOpen();
			if (flag)
			{
				throw ErrorFactory.s(201);
			}
		}
	}
}
