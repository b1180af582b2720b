using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.IO;
using App.Data.Sql;
using FormulaEngine;
using MelmeTro;
using MelmeTro.oputils.sqlite;
using MelmeTro.ExcelOps.calc;

namespace App.Archiving
{
	/// <summary>
	/// The provider's session: the connection settings, the open state, and the run of a parsed
	/// statement on the workbook. The sheets a statement names are read by the workbook engine
	/// (FormulaEngine.ExcelActions), loaded into an in-memory SQLite database and queried there.
	/// </summary>
	internal class ConnectionHandle
	{
		/// <summary>The column the workbook engine puts first: the row's number in the sheet.</summary>
		private const string RowIdColumn = "ID";

		private Dictionary<string, string> properties = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
		private bool open;
		private TextWriter logWriter;
		internal int LicenseWarningLevel;
		/// <summary>When set, schema collections are answered by it instead of the sys_ tables.</summary>
		internal ISchemaCollectionSource schemaSource;

		public void SetProperty(string name, string value)
		{
			properties[name] = value;
		}

		public string GetProperty(string name)
		{
			string value;
			return properties.TryGetValue(name, out value) ? value : null;
		}

		public bool IsOpen() { return open; }

		/// <summary>No query processor runs in this session, so statements are parsed as a batch.</summary>
		public bool UsesQueryProcessor() { return false; }

		public void Open()
		{
			string file = GetProperty("ExcelFile");
			if (string.IsNullOrEmpty(file))
				throw new ArgumentException("The ExcelFile property must be set to open a connection.");
			if (!File.Exists(file))
				throw new FileNotFoundException("The Excel file " + file + " does not exist.", file);
			string logFile = GetProperty("Logfile");
			if (!string.IsNullOrEmpty(logFile))
				logWriter = TextWriter.Synchronized(new StreamWriter(logFile, true) { AutoFlush = true });
			open = true;
		}

		/// <summary>Tests the open connection by reading the workbook's sheet list.</summary>
		public void TestConnection()
		{
			ExcelWorkbook workbook = new ExcelWorkbook();
			workbook.ParseOptions("LoadSheet=false");
			workbook.OpenFile(GetProperty("ExcelFile"));
		}

		public void Close()
		{
			open = false;
			if (logWriter != null)
				logWriter.Close();
			logWriter = null;
		}

		public void Release() { Close(); }

		/// <summary>The items of the last result; statements here give rows, not items.</summary>
		public object GetResultItems(object filter) { return null; }

		public int GetConnectionTimeout()
		{
			return ExpressionUtil.ToInt(GetProperty("Timeout"), 0);
		}

		public TextWriter GetLogWriter() { return logWriter; }

		/// <summary>Sets each name=value pair of the configuration and returns the settings now in force.</summary>
		public string ApplyConfig(ConnectionConfig config)
		{
			foreach (KeyValuePair<string, string> pair in config.Settings)
				SetProperty(pair.Key, pair.Value);
			DbConnectionStringBuilder all = new DbConnectionStringBuilder();
			foreach (KeyValuePair<string, string> pair in properties)
				if (!string.IsNullOrEmpty(pair.Value))
					all[pair.Key] = pair.Value;
			return all.ConnectionString;
		}

		/// <summary>
		/// Runs one statement with its parameters. The sheets it names
		/// are loaded into an in-memory database; a SELECT runs there and gives its rows. INSERT,
		/// UPDATE and DELETE find their values and rows there and write them to the workbook by the
		/// workbook engine's row actions; affected tells how many rows they wrote.
		/// </summary>
		internal DataTable Execute(CommandNode statement, ParamList<ParamDescriptor> parameters, out int affected)
		{
			SqlParserBase parsed = statement.Statement;
			NameFormatter formatter = NameFormatter.Default;
			affected = -1;
			int lifetime = 0;
			if (!string.IsNullOrEmpty(GetProperty("QueryCache")) && !int.TryParse(GetProperty("QueryCache"), out lifetime))
				throw new ArgumentException("You must provide a numeric value for QueryCache.");
			if (lifetime > 0 && parsed is SelectStatement2 && parsed.OrderByItems.CountItems() == 0 && !string.IsNullOrEmpty(parsed.Prefix)
				&& !parsed.Prefix.StartsWith("sys_", StringComparison.OrdinalIgnoreCase) && !ExpressionUtil.ParseBool(GetProperty("Offline"), false))
				return QueryCached(statement, parameters, lifetime);
			SqliteDatabase database = new SqliteDatabase(":memory:");
			try
			{
				database.Open();
				// The cache database (Cache Location) is attached as "cache": Offline reads the
				// sheets from it, Auto Cache writes each sheet a SELECT reads into it, and a CACHE
				// statement fills a table of it.
				CacheStatement cacheStatement = parsed as CacheStatement;
				bool offline = ExpressionUtil.ParseBool(GetProperty("Offline"), false);
				string cacheFile = GetProperty("CacheLocation");
				bool autoCache = parsed is SelectStatement2 && ExpressionUtil.ParseBool(GetProperty("AutoCache"), false);
				if (string.IsNullOrEmpty(cacheFile) && (offline || cacheStatement != null))
					throw new InvalidOperationException("The cache can not be used: no Cache Location is set.");
				if (!string.IsNullOrEmpty(cacheFile) && (offline || autoCache || cacheStatement != null))
					Run(database, "ATTACH DATABASE @p1 AS cache", cacheFile);
				List<string> loaded = new List<string>();
				foreach (string table in TableNames(cacheStatement != null ? cacheStatement.Statement : parsed))
				{
					if (loaded.Contains(table.ToLower()))
						continue;
					loaded.Add(table.ToLower());
					if (table.StartsWith("sys_", StringComparison.OrdinalIgnoreCase))
					{
						LoadSystemTable(table.ToLower(), database);
						continue;
					}
					if (offline)
					{
						Run(database, "CREATE TABLE main." + formatter.FormatName(table) + " AS SELECT * FROM cache." + formatter.FormatName(table));
						continue;
					}
					SheetTable sheet = ExcelActions.OpenTable(new SheetContext(this, table), RecordMode.Read);
					if (sheet != null)
						ExcelActions.LoadIntoDatabase(sheet, database);
					if (sheet != null && autoCache && !string.IsNullOrEmpty(cacheFile))
					{
						Run(database, "DROP TABLE IF EXISTS cache." + formatter.FormatName(table));
						Run(database, "CREATE TABLE cache." + formatter.FormatName(table) + " AS SELECT * FROM main." + formatter.FormatName(table));
					}
				}
				if (cacheStatement != null)
				{
					string target = "cache." + formatter.FormatName(cacheStatement.Prefix);
					string select = cacheStatement.Statement.ToSqlWith(formatter);
					Run(database, "CREATE TABLE IF NOT EXISTS " + target + " AS SELECT * FROM (" + select + ") WHERE 0");
					if (cacheStatement.Truncate)
						Run(database, "DELETE FROM " + target);
					affected = cacheStatement.SchemaOnly ? 0 : Run(database, "INSERT INTO " + target + " " + select);
					return new DataTable();
				}
				if (offline && !(parsed is SelectStatement2))
					throw new InvalidOperationException("Offline, only SELECT statements can run (on the cache).");
				if (parsed is SelectStatement2)
				{
					DataTable result = Query(database, statement.ToSql(formatter), parameters);
					// The catalog holds column types by name; they are handed on as types.
					foreach (Assignment item in parsed.SelectItems)
					{
						string column = string.IsNullOrEmpty(item.Alias) ? item.Name : item.Alias;
						if (string.Equals(item.Name, "SystemDataType", StringComparison.OrdinalIgnoreCase) && result.Columns.Contains(column) && loaded.Exists(t => t.StartsWith("sys_")))
							foreach (DataRow row in result.Rows)
								if (row[column] is string)
									row[column] = Type.GetType((string)row[column]);
					}
					// A query of one sheet names it and keys its rows by the row number, which is not written.
					if (parsed.OrderByItems.CountItems() == 0 && !loaded.Exists(t => t.StartsWith("sys_")))
						KeyByRowId(result, parsed.Prefix);
					return result;
				}

				string from = " FROM " + formatter.FormatName(parsed.Prefix);
				string where = "";
				if (parsed.WhereCriteria != null)
				{
					System.Text.StringBuilder criteria = new System.Text.StringBuilder(" WHERE ");
					parsed.WhereCriteria.WriteTo(criteria, formatter);
					where = criteria.ToString();
				}
				List<string> columns = new List<string>();
				List<string> values = new List<string>();
				foreach (Assignment item in parsed.SelectItems)
				{
					columns.Add(item.Name);
					values.Add(item.Value.IsParameter() ? item.Value.Format(formatter) : App.Data.Sql.Tokenizer.FormatValue(item.Value, formatter));
				}
				DataTable rows;
				if (parsed is InsertStatement && values.Count > 0 && !statement.ToSql(formatter).Contains(" SELECT "))
					rows = Query(database, "SELECT NULL, " + string.Join(", ", values.ToArray()), parameters);
				else if (parsed is UpdateStatement && values.Count > 0 && !statement.ToSql(formatter).Contains(" SELECT "))
					rows = Query(database, "SELECT " + formatter.FormatName(RowIdColumn) + ", " + string.Join(", ", values.ToArray()) + from + where, parameters);
				else if (parsed is DeleteStatement && !(where == "" && statement.ToSql(formatter).Contains(" WHERE ")))
					rows = Query(database, "SELECT " + formatter.FormatName(RowIdColumn) + from + where + " ORDER BY 1 DESC", parameters);
				else
					throw new NotSupportedException("This statement can not run on the workbook: " + statement.ToSql(formatter));

				foreach (DataRow row in rows.Rows)
				{
					SheetContext context = new SheetContext(this, parsed.Prefix);
					if (row[0] != DBNull.Value)
						context.Set("ID", Convert.ToString(row[0], CultureInfo.InvariantCulture));
					for (int i = 0; i < columns.Count && parsed is DeleteStatement == false; i++)
					{
						context.Set("cell", i, columns[i]);
						context.Set("value", i, row[i + 1] == DBNull.Value ? "" : Convert.ToString(row[i + 1], CultureInfo.InvariantCulture));
					}
					if (parsed is InsertStatement)
						ExcelActions.InsertRow(context);
					else if (parsed is UpdateStatement)
						ExcelActions.UpdateRow(context);
					else
					{
						context.Set("count", "1");
						ExcelActions.DeleteRows(context);
					}
				}
				affected = rows.Rows.Count;
				// A sheet written here is read again by the next cached query.
				lock (queryCaches)
					if (queryCaches.ContainsKey(QueryCacheKey()))
						queryCaches[QueryCacheKey()].Value.Remove(parsed.Prefix);
				return new DataTable();
			}
			finally
			{
				database.Close();
			}
		}

		/// <summary>
		/// The query cache (Query Cache = seconds): one in-memory database for each connection's
		/// settings. The sheet a SELECT reads is loaded into it once, and its queries are answered
		/// there until the sheet was loaded longer ago than the given seconds; then it is read again.
		/// </summary>
		private static Dictionary<string, KeyValuePair<SqliteDatabase, Dictionary<string, DateTime>>> queryCaches = new Dictionary<string, KeyValuePair<SqliteDatabase, Dictionary<string, DateTime>>>();

		private string QueryCacheKey()
		{
			List<string> settings = new List<string>();
			foreach (KeyValuePair<string, string> pair in properties)
				settings.Add(pair.Key.ToLower() + "=" + pair.Value);
			settings.Sort(StringComparer.Ordinal);
			return string.Join(";", settings.ToArray());
		}

		private DataTable QueryCached(CommandNode statement, ParamList<ParamDescriptor> parameters, int lifetime)
		{
			string table = statement.Statement.Prefix;
			lock (queryCaches)
			{
				KeyValuePair<SqliteDatabase, Dictionary<string, DateTime>> cache;
				if (!queryCaches.TryGetValue(QueryCacheKey(), out cache))
				{
					cache = new KeyValuePair<SqliteDatabase, Dictionary<string, DateTime>>(new SqliteDatabase(":memory:"), new Dictionary<string, DateTime>(StringComparer.OrdinalIgnoreCase));
					cache.Key.Open();
					queryCaches[QueryCacheKey()] = cache;
				}
				DateTime loaded;
				if (!cache.Value.TryGetValue(table, out loaded) || (DateTime.Now - loaded).TotalSeconds > lifetime)
				{
					Run(cache.Key, "DROP TABLE IF EXISTS " + NameFormatter.Default.FormatName(table));
					SheetTable sheet = ExcelActions.OpenTable(new SheetContext(this, table), RecordMode.Read);
					if (sheet != null)
						ExcelActions.LoadIntoDatabase(sheet, cache.Key);
					cache.Value[table] = DateTime.Now;
				}
				return KeyByRowId(Query(cache.Key, statement.ToSql(NameFormatter.Default), parameters), table);
			}
		}

		private static DataTable KeyByRowId(DataTable result, string table)
		{
			if (result.Columns.Contains(RowIdColumn))
			{
				result.PrimaryKey = new DataColumn[] { result.Columns[RowIdColumn] };
				result.Columns[RowIdColumn].ReadOnly = true;
				result.TableName = table;
			}
			return result;
		}

		/// <summary>Runs a statement with the given values as @p1, @p2 ...; gives the rows it changed.</summary>
		private static int Run(SqliteDatabase database, string sql, params object[] values)
		{
			database.PrepareStatement(sql);
			foreach (object value in values)
				database.AddParameter(value);
			database.ExecuteNonQuery();
			return database.GetUpdateCount();
		}

		/// <summary>
		/// Runs a query; each parameter reference (@name, or @1, @2 ... for the statement's "?"
		/// placeholders, taken in order) and each quoted literal (as Tokenizer.FormatValue writes it,
		/// a quote or backslash escaped by a backslash) is bound as the database's @p1, @p2 ...
		/// </summary>
		private static DataTable Query(SqliteDatabase database, string sql, ParamList<ParamDescriptor> parameters)
		{
			List<ParamDescriptor> given = new List<ParamDescriptor>(parameters);
			List<object> bound = new List<object>();
			System.Text.StringBuilder text = new System.Text.StringBuilder();
			char quote = '\0';
			for (int i = 0; i < sql.Length; i++)
			{
				char c = sql[i];
				if (quote == '\0' && c == '@')
				{
					int end = i + 1;
					while (end < sql.Length && (char.IsLetterOrDigit(sql[end]) || sql[end] == '_' || sql[end] == '#' || sql[end] == '$'))
						end++;
					string name = sql.Substring(i + 1, end - i - 1);
					ParamDescriptor parameter = given.Find(g => string.Equals(g._Name, name, StringComparison.OrdinalIgnoreCase));
					int position;
					if (parameter == null && int.TryParse(name, out position) && position >= 1 && position <= given.Count)
						parameter = given[position - 1];
					if (parameter == null)
						throw new ArgumentException("No value was given for the parameter @" + name + ".");
					bound.Add(parameter._Value);
					text.Append("@p").Append(bound.Count);
					i = end - 1;
					continue;
				}
				if (quote == '\0' && c == '\'')
				{
					System.Text.StringBuilder literal = new System.Text.StringBuilder();
					for (i++; i < sql.Length && sql[i] != '\''; i++)
						literal.Append(sql[i] == '\\' && i + 1 < sql.Length && (sql[i + 1] == '\\' || sql[i + 1] == '\'') ? sql[++i] : sql[i]);
					bound.Add(literal.ToString());
					text.Append("@p").Append(bound.Count);
					continue;
				}
				if (quote != '\0' && c == quote)
					quote = '\0';
				else if (quote == '\0' && (c == '"' || c == '['))
					quote = c == '[' ? ']' : c;
				text.Append(c);
			}
			database.PrepareStatement(text.ToString());
			foreach (object value in bound)
				database.AddParameter(value);
			database.ExecuteReader();
			DataTable result = new DataTable();
			for (int i = 0; i < database.GetColumnCount(); i++)
			{
				string name = database.GetColumnName(i);
				for (int n = 1; result.Columns.Contains(name); n++)
					name = database.GetColumnName(i) + n;
				result.Columns.Add(name, typeof(object));
			}
			while (database.Next())
			{
				object[] values = new object[result.Columns.Count];
				for (int i = 0; i < values.Length; i++)
					values[i] = database.GetValue(i) ?? DBNull.Value;
				result.Rows.Add(values);
			}
			return result;
		}

		/// <summary>
		/// The catalog tables the schema collections query: sys_tables lists the sheets,
		/// sys_tablecolumns their columns (the row's ID first, as SELECT * gives them); a workbook
		/// has no views or procedures, so the others are empty.
		/// </summary>
		private void LoadSystemTable(string name, SqliteDatabase database)
		{
			string[] columns = name == "sys_tablecolumns"
				? new string[] { "TableName", "ColumnName", "Ordinal", "ORDINAL_POSITION", "ColumnSize", "IsDBGenerated", "IsKey", "SystemDataType", "IsNullable", "ProviderType", "IsExpression", "IsReadOnly", "Description", "NumericScale", "NumericPrecision" }
				: name == "sys_keycolumns" ? new string[] { "TableName", "ColumnName", "IsForeignKey", "ReferencedTableName", "ReferencedColumnName" }
				: name == "sys_procedures" ? new string[] { "CatalogName", "SchemaName", "ProcedureName" }
				: name == "sys_procedureparameters" ? new string[] { "ProcedureName", "ParameterName", "Ordinal", "Direction", "SystemDataType", "Description" }
				: new string[] { "CatalogName", "SchemaName", "TableName" };
			database.PrepareStatement("CREATE TABLE " + name + " (" + string.Join(", ", columns) + ")");
			database.ExecuteNonQuery();
			if (name != "sys_tables" && name != "sys_tablecolumns")
				return;
			ExcelWorkbook workbook = new ExcelWorkbook();
			workbook.ParseOptions("LoadSheet=false");
			workbook.OpenFile(GetProperty("ExcelFile"));
			for (int i = 0; i < workbook.GetSheetCount(); i++)
			{
				string sheetName = workbook.GetSheet(i).GetSheetName();
				if (name == "sys_tables")
				{
					database.PrepareStatement("INSERT INTO sys_tables VALUES (NULL, NULL, @p1)");
					database.AddParameter(sheetName);
					database.ExecuteNonQuery();
					continue;
				}
				SheetTable sheet = ExcelActions.OpenTable(new SheetContext(this, sheetName), RecordMode.Read);
				if (sheet == null)
					continue;
				RowSet rows = sheet.BuildRowSet();
				string[] names = rows.GetColumnNames();
				CellKind[] kinds = rows.GetColumnKinds();
				for (int c = 0; c < names.Length; c++)
				{
					Type type = c == 0 ? typeof(int) : kinds[c] == CellKind.Number ? typeof(double) : kinds[c] == CellKind.Boolean ? typeof(bool) : kinds[c] == CellKind.DateTime ? typeof(DateTime) : typeof(string);
					database.PrepareStatement("INSERT INTO sys_tablecolumns VALUES (@p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8, @p9, @p10, 0, @p11, NULL, NULL, NULL)");
					foreach (object value in new object[] { sheetName, names[c], c, c + 1, type == typeof(string) ? 2000 : 0, c == 0, c == 0, type.FullName, c != 0, (int)App.Data.Sql.TypeMapper.ToDbType(type), c == 0 })
						database.AddParameter(value);
					database.ExecuteNonQuery();
				}
			}
		}

		private static List<string> TableNames(SqlParserBase statement)
		{
			List<string> names = new List<string>();
			if (!string.IsNullOrEmpty(statement.Prefix))
				names.Add(statement.Prefix);
			foreach (TableReference2 join in statement.OrderByItems)
				names.Add(join.TableName);
			return names;
		}
	}

	internal interface ISchemaCollectionSource
	{
		DataTable O(string collectionName, string[] restrictions);
	}

	/// <summary>
	/// Hands the connection's settings to the workbook engine as the inputs of a sheet read.
	/// </summary>
	internal sealed class SheetContext : RSBContext
	{
		private QuadeRix.ItemWrapper input = new QuadeRix.ItemWrapper(new QuadeRix.ChannelInfo(), true);

		public SheetContext(ConnectionHandle connection, string sheet)
		{
			Set(OptionNames.FileOption, connection.GetProperty("ExcelFile"));
			Set(OptionNames.SheetOption, sheet);
			Set(OptionNames.HeaderLocationOption, ExpressionUtil.ParseBool(connection.GetProperty("Header"), true) ? "top" : "none");
			Set(OptionNames.AllowFormulaOption, connection.GetProperty("AllowFormula"));
			Set(OptionNames.IgnoreCalcErrorOption, connection.GetProperty("IgnoreCalcError"));
			Set(OptionNames.RecalculateOption, connection.GetProperty("Recalculate"));
			Set(OptionNames.AutoDiscoverColumnTypeOption, connection.GetProperty("AutoDiscoverColumnType"));
			Set(OptionNames.EmptyValueReadModeOption, connection.GetProperty("EmptyValueMode"));
			Set(OptionNames.NullValueReadModeOption, connection.GetProperty("NullValueMode"));
			Set(OptionNames.LogFileOption, connection.GetProperty("Logfile"));
		}

		// Input names are kept in lower case: the item finds a name in capitals (the row actions'
		// "ID") only when it is stored and asked for in lower case.
		internal void Set(string name, string value)
		{
			if (value != null)
				input.SetAttr(name.ToLower(), value);
		}

		internal void Set(string name, int index, string value)
		{
			input.SetAttr(name.ToLower(), value, index);
		}

		public RSBItem GetInputItem() { return input; }
		public string GetInput(string attr) { return input.GetAttr(attr.ToLower()); }
		public string GetInput(string attr, int index) { return input.GetAttr(attr.ToLower(), index); }
		public int GetInputCount(string attr) { return input.GetAttrCount(attr.ToLower()); }
		public string MapPath(string path) { return path; }
		public object GetService(string name) { return null; }
		/// <summary>The row actions report what they wrote; the provider counts rows instead.</summary>
		public void SetOutput(string attr, string value) { }
		public void PushItem() { }
		public void PushItem(string title, string description) { }

		private static Exception NotHere() { return new NotSupportedException("A sheet read of the provider has inputs only."); }
		public RSBItem GetOutputItem() { throw NotHere(); }
		public RSBItem GetMetaItem() { throw NotHere(); }
		public void SetOutput(string attr, string value, int index) { throw NotHere(); }
		public void Clear(string prefix) { throw NotHere(); }
		public RSBItem CreateItem() { throw NotHere(); }
		public void Call(string feed) { throw NotHere(); }
		public void Call(string feed, RSBItem inputItem) { throw NotHere(); }
		public void Call(string feed, RSBItem inputItem, RSBCallback cb) { throw NotHere(); }
		public void Call(string feed, RSBItem inputItem, RSBCallback cb, RSBItem outputItem) { throw NotHere(); }
		public void Call(string feed, RSBItem inputItem, RSBCallback cb, RSBItem outputItem, RSBItem metaItem) { throw NotHere(); }
		public void CallAsync(string feed) { throw NotHere(); }
		public void CallAsync(string feed, RSBItem inputItem) { throw NotHere(); }
		public void CallAsync(string feed, RSBItem inputItem, RSBCallback cb) { throw NotHere(); }
		public void CallAsync(string feed, RSBItem inputItem, RSBCallback cb, RSBItem outputItem) { throw NotHere(); }
		public void CallAsync(string feed, RSBItem inputItem, RSBCallback cb, RSBItem outputItem, RSBItem metaItem) { throw NotHere(); }
		public RSBItem[] GetFeed(string url, RSBItem inputItem) { throw NotHere(); }
		public RSBItem[] GetFeed(string url, RSBItem inputItem, RSBItem metaItem) { throw NotHere(); }
		public void Call(RSBOperation feed) { throw NotHere(); }
		public void Call(RSBOperation feed, RSBItem inputItem) { throw NotHere(); }
		public void Call(RSBOperation feed, RSBItem inputItem, RSBCallback cb) { throw NotHere(); }
		public void Call(RSBOperation feed, RSBItem inputItem, RSBCallback cb, RSBItem outputItem) { throw NotHere(); }
		public RSBItem[] GetFeed(RSBOperation feed, RSBItem inputItem) { throw NotHere(); }
		public RSBItem[] GetFeed(RSBOperation feed, RSBItem inputItem, RSBItem metaItem) { throw NotHere(); }
		public object GetObject(string objName) { throw NotHere(); }
		public void SetObject(string objName, object objVal) { throw NotHere(); }
		public RSBIterator Iterate(RSBOperation feed, RSBItem inputItem) { throw NotHere(); }
		public RSBIterator Iterate(string feed, RSBItem inputItem) { throw NotHere(); }
	}

	/// <summary>name=value pairs separated by semicolons, as ExcelConnection.Config takes them.</summary>
	internal sealed class ConnectionConfig
	{
		internal readonly Dictionary<string, string> Settings = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

		public ConnectionConfig(string config)
		{
			DbConnectionStringBuilder builder = new DbConnectionStringBuilder();
			builder.ConnectionString = config ?? "";
			foreach (string key in builder.Keys)
				Settings[key] = Convert.ToString(builder[key]);
		}
	}

	/// <summary>The log settings of the most recently opened connection.</summary>
	internal static class LogState
	{
		internal static TextWriter Writer;
		internal static string LogFile;
		internal static int Verbosity = 1;
	}

	/// <summary>A command's settings on the session side.</summary>
	internal sealed class CommandState
	{
		private int timeout = 30;
		private int commandType = 1;
		private ConnectionHandle connection;

		public int GetTimeout() { return timeout; }
		public void SetTimeout(int value) { timeout = value; }
		public int GetCommandType() { return commandType; }
		public void SetCommandType(int value) { commandType = value; }
		public void SetConnection(ConnectionHandle value) { connection = value; }
	}

	/// <summary>One parameter as the session binds it.</summary>
	internal sealed class ParamDescriptor
	{
		public string _Name;
		public object _Value;
		public int _Direction;
		public DbType _Type;
	}

	/// <summary>The parameters of a statement in the order they bind.</summary>
	internal sealed class ParamList<T> : IEnumerable<T>
	{
		private readonly List<T> items;
		private ParamList(List<T> items) { this.items = items; }
		public static explicit operator ParamList<T>(List<T> items) { return new ParamList<T>(items); }
		public IEnumerator<T> GetEnumerator() { return items.GetEnumerator(); }
		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() { return items.GetEnumerator(); }
	}

	/// <summary>What a command hands to its reader: the session, its state and the parameters.</summary>
	internal sealed class QueryRequest
	{
		public CommandState NativeCommand;
		public ConnectionHandle NativeConnection;
		public ParamList<ParamDescriptor> queryParams;
		public CommandType requestedCmdType;
		public CommandBehavior requestedBehaviour;

		/// <summary>
		/// Tells whether a statement selects every column, so its columns are known only from the
		/// sheet; the command asks this before it runs.
		/// </summary>
		public static bool RequiresSchemaAwareness(CommandNode statement)
		{
			SelectStatement2 select = statement.GetSelect();
			if (select == null)
				return false;
			foreach (Assignment item in select.SelectItems)
				if (item.Kind == ItemKind.Column && item.Name == "*")
					return true;
			return false;
		}
	}
}
