using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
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
		/// <summary>Name of the pseudo column that holds the row of the sheet.</summary>
		internal static readonly string qu = "ID";

		private Dictionary<string, string> properties = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
		private bool open;
		private TextWriter logWriter;
		internal int LicenseWarningLevel;
		/// <summary>When set, schema collections are answered by it instead of the sys_ tables.</summary>
		internal ISchemaCollectionSource ou;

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
		public bool jw() { return open; }
		public bool mj() { return open; }

		/// <summary>No query processor runs in this session, so statements are parsed as a batch.</summary>
		public bool jm() { return false; }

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
		public void mw()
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
		public void mA() { Release(); }

		/// <summary>The items of the last result; statements here give rows, not items.</summary>
		public object mu(object filter) { return null; }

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
		/// Runs one statement: its tables are loaded from the workbook, then the statement runs on
		/// them with the parameters bound in order as @p1, @p2 ... Rows come back in a table.
		/// </summary>
		internal DataTable Execute(CommandNode statement, ParamList<ParamDescriptor> parameters)
		{
			if (!(statement.Statement is SelectStatement2))
				throw new NotSupportedException("Only SELECT statements can run on the workbook: " + statement.ToSql(NameFormatter.Default));
			SqliteDatabase database = new SqliteDatabase(":memory:");
			try
			{
				database.Open();
				List<string> loaded = new List<string>();
				foreach (string table in TableNames(statement.Statement))
				{
					if (loaded.Contains(table.ToLower()))
						continue;
					loaded.Add(table.ToLower());
					SheetTable sheet = ExcelActions.OpenTable(new SheetContext(this, table), RecordMode.Read);
					if (sheet != null)
						ExcelActions.LoadIntoDatabase(sheet, database);
				}
				database.PrepareStatement(statement.ToSql(NameFormatter.Default));
				foreach (ParamDescriptor parameter in parameters)
					database.AddParameter(parameter._Value);
				database.ExecuteReader();
				DataTable result = new DataTable();
				while (database.Next())
				{
					if (result.Columns.Count == 0)
						for (int i = 0; i < database.GetColumnCount(); i++)
							result.Columns.Add(database.GetColumnName(i), typeof(object));
					object[] values = new object[result.Columns.Count];
					for (int i = 0; i < values.Length; i++)
						values[i] = database.GetValue(i) ?? DBNull.Value;
					result.Rows.Add(values);
				}
				return result;
			}
			finally
			{
				database.Close();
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
		private Dictionary<string, string> inputs = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

		public SheetContext(ConnectionHandle connection, string sheet)
		{
			inputs[OptionNames.FileOption] = connection.GetProperty("ExcelFile");
			inputs[OptionNames.SheetOption] = sheet;
			inputs[OptionNames.HeaderLocationOption] = ExpressionUtil.mv(connection.GetProperty("Header"), true) ? "top" : "none";
			inputs[OptionNames.IgnoreCalcErrorOption] = connection.GetProperty("IgnoreCalcError");
			inputs[OptionNames.RecalculateOption] = connection.GetProperty("Recalculate");
			inputs[OptionNames.AutoDiscoverColumnTypeOption] = connection.GetProperty("AutoDiscoverColumnType");
			inputs[OptionNames.EmptyValueReadModeOption] = connection.GetProperty("EmptyValueMode");
			inputs[OptionNames.NullValueReadModeOption] = connection.GetProperty("NullValueMode");
			inputs[OptionNames.LogFileOption] = connection.GetProperty("Logfile");
		}

		public string GetInput(string attr)
		{
			string value;
			return inputs.TryGetValue(attr, out value) ? value : null;
		}
		public string GetInput(string attr, int index) { return index == 0 ? GetInput(attr) : null; }
		public int GetInputCount(string attr) { return GetInput(attr) == null ? 0 : 1; }
		public string MapPath(string path) { return path; }
		public object GetService(string name) { return null; }

		private static Exception NotHere() { return new NotSupportedException("A sheet read of the provider has inputs only."); }
		public RSBItem GetInputItem() { throw NotHere(); }
		public RSBItem GetOutputItem() { throw NotHere(); }
		public RSBItem GetMetaItem() { throw NotHere(); }
		public void SetOutput(string attr, string value) { throw NotHere(); }
		public void SetOutput(string attr, string value, int index) { throw NotHere(); }
		public void Clear(string prefix) { throw NotHere(); }
		public RSBItem CreateItem() { throw NotHere(); }
		public void PushItem() { throw NotHere(); }
		public void PushItem(string title, string description) { throw NotHere(); }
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

		/// <summary>A statement needs the table schema before it runs when it selects every column.</summary>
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
