/*
 * Sends database requests through the RSB context and returns each result row as an item. Each
 * public method builds an input item, fills its connection, parameter and mode attributes in
 * SetConnectionAttrs, and hands it to CallDb. CallDb adjusts SQLite connection strings, calls the
 * operation named "db" plus the operation name, and gathers the rows through ItemCollector with
 * the "db:" prefix removed. Transaction begin and end run only when the provider is given as
 * System.Data.SQLite and its factory is registered; otherwise they return null. The result of that
 * factory probe is kept in two static fields shared by all calls.
 */
using System;
using System.Data.Common;
using MelmeTro;

namespace QuadeRix{
	internal class SqliteOperations{
		/// <summary>
		/// The mode ints become enforceparameterizedquery in SetConnectionAttrs: 1 sets it to true,
		/// 2 sets it to false, and 0 or any other value leaves it unset.
		/// </summary>
		public const int EnforcedMode = 1;
		public const int DefaultMode = 0;
		public const int ParameterizedMode = 1;
		public const int UnparameterizedMode = 2;
		public const string ConnectionInputXml = "<input name='conn' desc='The connection string' />";
		public const string ConnectionKey = "conn";
		public const string SqliteProviderName = "System.Data.SQLite";
		public const string SqliteProviderValue = "System.Data.SQLite";
		public const string ProviderInputXml = "<input name='provider' desc='The database provider' default='System.Data.SQLite' />";
		public const string ProviderKey = "provider";
		public static RSBItem[] QueryRows(RSBContext context, string provider, string connection, string query, string transactionId){
			RSBItem[] values;
			values = SqliteOperations.QueryRowsWithParent(context, provider, connection, query, transactionId, null);
			return values;
		}
		public static RSBItem[] QueryRowsWithParent(RSBContext context, string provider, string connection, string query, string transactionId, RSBItem parameters){
			RSBItem[] return_v;
			// Mode 0 sends no enforceparameterizedquery attribute at all.
			return_v = SqliteOperations.BuildQueryRows(context, provider, connection, query, transactionId, parameters, 0);
			return return_v;
		}
		public static RSBItem[] BuildQueryRows(RSBContext context, string provider, string connection, string query, string transactionId, RSBItem parameters, int mode){
			string operation = "Query";
			RSBItem input;
			input = context.CreateItem() as RSBItem;
			SqliteOperations.SetConnectionAttrs(input, provider, connection, transactionId, parameters, mode);
			input.SetAttr("query", query);
			RSBItem[] values;
			// The two fresh items fill CallDb's output and extra slots, which it passes on to
			// context.Call.
			values = SqliteOperations.CallDb(context, operation, input, context.CreateItem(), context.CreateItem());
			return values;
		}
		public static RSBItem[] ExecuteRows(RSBContext context, string connection, string query, int unused){
			RSBItem[] values;
			values = SqliteOperations.ExecuteRowsWithParent(context, connection, query, unused, (RSBItem)null);
			return values;
		}
		public static RSBItem[] ExecuteRowsWithParent(RSBContext context, string connection, string query, int unused, RSBItem parameters){
			RSBItem[] values;
			values = SqliteOperations.ExecuteRowsWithIndex(context, connection, query, unused, parameters, 0);
			return values;
		}
		public static RSBItem[] ExecuteRowsWithIndex(RSBContext context, string connection, string query, int unused, RSBItem parameters, int mode){
			RSBItem[] return_v;
			// The empty provider is replaced with System.Data.SQLite in SetConnectionAttrs, while
			// the empty transaction id is sent as is.
			return_v = SqliteOperations.BuildQueryRows(context, "", connection, query, "", parameters, mode);
			return return_v;
		}
		public static RSBItem[] BeginTransactionRows(RSBContext context, string provider, string connection, string transactionId){
			RSBItem[] values;
			// Unlike queries, the provider gets no default here: null or empty returns null. The
			// match ignores case, so "system.data.sqlite" counts.
			if(provider != null && provider.ToLower() == "System.Data.SQLite".ToLower() && IsSqliteAvailable())
			{
				string operation = "BeginTransaction";
				RSBItem input;
				input = context.CreateItem() as RSBItem;
				// Mode 2 sends enforceparameterizedquery=false with the transaction call.
				SqliteOperations.SetConnectionAttrs(input, provider, connection, transactionId, (RSBItem)null, 2);
				values = SqliteOperations.CallDb(context, operation, input, context.CreateItem(), context.CreateItem());
			}
			else{
				values = null;
			}
			return values;
		}
		public static RSBItem[] EndTransactionRows(RSBContext context, string provider, string connection, string transactionId, bool commit){
			RSBItem[] return_v;
			if(provider != null && provider.ToLower() == "System.Data.SQLite".ToLower() && IsSqliteAvailable())
			{
				string operation = "EndTransaction";
				RSBItem input;
				input = context.CreateItem() as RSBItem;
				SqliteOperations.SetConnectionAttrs(input, provider, connection, transactionId, (RSBItem)null, 2);
				if(commit)
				{
					input.SetAttr("transactionaction", "commit");
				}
				else{
					input.SetAttr("transactionaction", "rollback");
				}
				RSBItem[] values;
				values = SqliteOperations.CallDb(context, operation, input, context.CreateItem(), context.CreateItem());
				return_v = values;
			}
			else{
				return_v = null;
			}
			return return_v;
		}
		public static RSBItem[] ListTableRows(RSBContext context, string provider, string connection){
			string operation = "ListTables";
			RSBItem input;
			input = context.CreateItem() as RSBItem;
			// Tables are listed outside any transaction, with an empty id and enforcement off
			// (mode 2).
			SqliteOperations.SetConnectionAttrs(input, provider, connection, "", (RSBItem)null, 2);
			RSBItem[] values;
			values = SqliteOperations.CallDb(context, operation, input, context.CreateItem(), context.CreateItem());
			return values;
		}
		public static RSBItem[] ListTablesByIndex(RSBContext context, string connection, int unused){
			RSBItem[] values;
			// The null provider is defaulted to System.Data.SQLite in SetConnectionAttrs.
			values = SqliteOperations.ListTableRows(context, null, connection);
			return values;
		}
		static void SetConnectionAttrs(RSBItem input, string provider, string connection, string transactionId, RSBItem parameters, int mode){
			// A null or empty provider falls back to SQLite, so every request built here names a
			// provider; database, username and password are always sent empty.
			if(FileUtils.IsNullOrEmpty(provider))
			{
				provider = "System.Data.SQLite";
			}
			input.SetAttr(SqliteOperations.ProviderKey, provider);
			input.SetAttr("database", "");
			input.SetAttr("conn", connection);
			input.SetAttr("username", "");
			input.SetAttr("password", "");
			input.SetAttr("transactionid", transactionId);
			if(parameters != null)
			{
				int count;
				count = parameters.GetAttrCount("paramname");
				// Names and values are paired by index, and the count comes from paramname alone,
				// so a paramvalue beyond that count is not copied.
				for(int i = 0; i < count; i++)
				{
					input.SetAttr("paramname", parameters.GetAttr("paramname", i), i);
					input.SetAttr("paramvalue", parameters.GetAttr("paramvalue", i), i);
				}
			}
			if(mode == 1)
			{
				input.SetAttr("enforceparameterizedquery", "true");
			}
			else{
				if(mode == 2)
				{
					input.SetAttr("enforceparameterizedquery", "false");
				}
			}
		}
		static RSBItem[] CallDb(RSBContext context, string operation, RSBItem input, RSBItem output, RSBItem extra){
			string prefix = "db";
			// The connection string is rewritten before the call, so every operation routed
			// through here gets the options added by TuneConnectionString.
			input.SetAttr("conn", TuneConnectionString(input.GetAttr(SqliteOperations.ProviderKey), input.GetAttr("conn")));
			ItemCollector collector;
			collector = new ItemCollector(context, prefix);
			// The called name is the prefix plus the operation, e.g. "dbQuery"; rows reported to
			// the collector become the returned array.
			context.Call(prefix + operation, input, collector, output, extra);
			RSBItem[] values;
			values = collector.ToItemArray();
			return values;
		}
		// The settings and partner operations keep an app's groups and their properties in these
		// tables; the first call on a new database makes them.
		public static void CreateAppTables(RSBContext context, string provider, string connection, string transactionId){
			// Every statement uses CREATE TABLE IF NOT EXISTS, so existing tables are left as they
			// are; cdata_properties is keyed on (group_id, prop_name), allowing one value per
			// property name in a group.
			foreach(string table in new string[] { "cdata_apps (id INTEGER PRIMARY KEY, app_name TEXT)", "cdata_groups (id INTEGER PRIMARY KEY, group_name TEXT, app_id INTEGER)", "cdata_properties (group_id INTEGER, prop_name TEXT, prop_value TEXT, other TEXT, PRIMARY KEY (group_id, prop_name))" })
			{
				SqliteOperations.QueryRows(context, provider, connection, "CREATE TABLE IF NOT EXISTS " + table, transactionId);
			}
		}
		static string TuneConnectionString(string provider, string connection){
			string return_v;
			// The searches below look at a lowercased copy, so "Synchronous=FULL" is found; the
			// string itself keeps its case (a file path may need it).
			if(String.Equals("System.Data.SQLite", provider, StringComparison.CurrentCultureIgnoreCase) && connection != null)
			{
				// Only a SQLite provider with a non-null string whose factory is registered is
				// changed; any other connection string comes back untouched.
				if(IsSqliteAvailable())
				{
					// For "Data Source=a.db" both options are missing, which gives "Data
					// Source=a.db;synchronous=normal;;journal mode=WAL;". A string that already
					// names an option keeps its own value.
					if(connection.ToLower().IndexOf("synchronous=") < 0)
					{
						connection = connection + ";synchronous=normal;";
					}
					if(connection.ToLower().IndexOf("journal mode=") < 0)
					{
						connection += ";journal mode=WAL;";
					}
				}
			}
			return_v = connection;
			return return_v;
		}
		static bool IsSqliteAvailable(){
			bool return_v;
			// The first call probes DbProviderFactories and stores the answer; later calls read
			// the stored value without probing again.
			if(SqliteOperations.sqliteChecked)
			{
				return_v = SqliteOperations.sqliteAvailable;
			}
			else{
				try{
					// A null factory, or an exception from GetFactory such as for an unregistered
					// provider, marks SQLite unavailable; otherwise the initial true stands.
					if(DbProviderFactories.GetFactory("System.Data.SQLite") == null)
					{
						SqliteOperations.sqliteAvailable = false;
					}
				} catch{
					SqliteOperations.sqliteAvailable = false;
				}
				SqliteOperations.sqliteChecked = true;
				return_v = SqliteOperations.sqliteAvailable;
			}
			return return_v;
		}
		/// <summary>
		/// Starts true, so a successful probe needs no assignment; sqliteChecked records that the
		/// probe has run.
		/// </summary>
		static bool sqliteAvailable = true;
		static bool sqliteChecked = false;
		
	}
	/// <summary>
	/// Receives rows during context.Call and turns each one into a new item holding only the
	/// attributes under its prefix.
	/// </summary>
	internal sealed class ItemCollector: RSBCallback{
		public ItemCollector(RSBContext context, string prefix){
			this.state.Result = new UntypedList();
			this.prefix = null;
			this.state.Context = context;
			this.prefix = prefix;
		}
		public void FireItem(RSBItem param){
			RSBItem item;
			item = this.state.Context.CreateItem() as RSBItem;
			string[] names;
			// Only attributes named prefix:* are copied, with everything up to the first colon
			// cut, so "db:name" becomes "name".
			names = param.ListAttrs(this.prefix + ":*");
			for(int i = 0; i < names.Length; i++)
			{
				string name = names[i];
				if(names[i].IndexOf(":") >= 0)
				{
					name = TextCodec.TailOfString(names[i], names[i].IndexOf(":") + 1);
				}
				item.SetAttr(name, param.GetAttr(names[i]));
			}
			// transactionid has no prefix, so it is copied separately, and only when it is
			// non-empty.
			if(!FileUtils.IsNullOrEmpty(param.GetAttr("transactionid")))
			{
				item.SetAttr("transactionid", param.GetAttr("transactionid"));
			}
			this.state.Result.Add(item);
		}
		public RSBItem[] ToItemArray(){
			RSBItem[] value;
			// The array keeps the order in which FireItem added the rows.
			value = new RSBItem[this.state.Result.CountItems()];
			for(int i = 0; i < value.Length; i++)
			{
				value[i] = (RSBItem)this.state.Result.PeekAt(i);
			}
			return value;
		}
		string prefix;
		SettingsEditor.ContextHolder state;
	}
}
