/*
 * Runs SQL and schema lookups against SQLite through two connection flavours that share one base
 * database layer. Command classes turn each QueryParameter into a provider DbParameter whose name
 * carries an "@" prefix. SqliteDbCrud sends queries, non-queries and raw calls through a
 * ReaderWriterLock kept in a static map keyed by database and user name, then on to the base
 * SqliteDatabase. Raw calls come back through OnRawCalling, which picks a schema listing by the
 * key's suffix and pushes one output item per row. The native subclass uses System.Data.SQLite
 * types, retries on busy errors instead of locking, and reads schema rows at other column
 * positions.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Data.SQLite;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using Community.CsharpSqlite.SQLiteClient;
using SqliteOpsx;

namespace MelmeTro.SqliteOps
{
#region SqliteIxsaRenCommand class

	/// <summary>
	/// Summary description for SqliteIxsaRenCommand.
	/// </summary>
	internal class SqliteIxsaRenCommand : DbCommandBase
	{
		/// <summary>
		/// SqliteIxsaRenCommand constructor
		/// </summary>
		/// <param name="connection">sqlite connection</param>
		public SqliteIxsaRenCommand(IConnectionHost connection)
			: 
			base(connection)
		{
		}


		/// <summary>
		/// Get the value of a parameter by its name
		/// </summary>
		/// <param name="statement"></param>
		/// <param name="paramName">parameter name</param>
		/// <returns>parameter value</returns>
		protected override object GetParamValue(IDbCommand statement, string paramName) {
			// Only DbCommand instances are read; the lookup adds the same "@" prefix that AddParam
			// puts on every name, so callers pass the bare name.
			DbCommand nativeCommand = statement as DbCommand;
			if(nativeCommand != null)
				return nativeCommand.Parameters["@" + paramName].Value;
			return null;
		}

		/// <summary>
		/// Add a parameter to a specific command
		/// </summary>
		/// <param name="command">command</param>
		/// <param name="index">NOT USED</param>
		/// <param name="param">(IN) in direction</param>
        protected override void AddParam(IDbCommand command, QueryParameter param, int index)
        {
			// Commands that are not DbCommand instances get no parameter at all.
			DbCommand nativeCommand = command as DbCommand;
			if(nativeCommand != null) {

				// make col value
				DbType sqlParamType;
				object sqlParamValue;


                // The size code picks both the DbType and the accessor used to read the value. For
                // example, code 2 gives Int32 through AsInt32. Any code other than 1, 2, 3 or 7
                // gives a String-typed parameter with a null value, which later becomes DBNull.
                switch (param.GetSize())
                {
                    case 1: 
						sqlParamType = DbType.String; 
                        sqlParamValue = param.AsString(); 
						break;
                    case 2: 
						sqlParamType = DbType.Int32; 
                        sqlParamValue = param.AsInt32(); 
						break;
                    case 3: 
						sqlParamType = DbType.Double; 
                        sqlParamValue = param.AsDouble(); 
						break;
                    case 7: 
						sqlParamType = DbType.Binary; 
                        sqlParamValue = param.AsBytes(); 
						break;
					default:
						sqlParamType = DbType.String;
						sqlParamValue = null;
						break;
                }
			
				// create parameter
				DbParameter sqlParam = this.getDBParamter("@" + param.GetName(), sqlParamType);
			
				// set direction
				sqlParam.Direction = (ParameterDirection) param.GetOrdinal();
				// Only Input parameters get a value here; every other direction keeps a null
				// value, so the check below turns it into DBNull.
				if(sqlParam.Direction == ParameterDirection.Input)
					sqlParam.Value = sqlParamValue;

				// add support for dbnull
				if(sqlParam.Value == null)
					sqlParam.Value = System.DBNull.Value;
			
				// sqlite doesn't support size.
				sqlParam.Size = -1;
			
				// add
				nativeCommand.Parameters.Add(sqlParam);
			}

        }

		/// <summary>
		/// Create a parameter with given name and type
		/// </summary>
		/// <param name="name">parameter name</param>
		/// <param name="sqlParamType">parameter sql type</param>
		/// <returns></returns>
		protected virtual DbParameter getDBParamter(String name, DbType sqlParamType) {
			// Virtual so a subclass can return its provider's own parameter type while AddParam
			// stays unchanged.
			return new SqliteParameter(name, sqlParamType);
		}
	}

#endregion

#region SqliteDbCrud class
	/// <summary>
	/// Adds per-database, per-user read/write locking around the base query calls and answers the
	/// schema raw calls.
	/// </summary>
	internal class SqliteDbCrud : SqliteDatabase
	{
		/// <summary>
		/// Static, so every instance in the process shares one lock per database and user key; two
		/// objects that point at the same database under the same user contend on the same
		/// ReaderWriterLock.
		/// </summary>
		private static ColumnAliasSet persisted = new ColumnAliasSet();

		/// <summary>
		/// Overwrites connectionString after the base constructor has run.
		/// </summary>
		public SqliteDbCrud(
			int dbType
		) : base (
			dbType
		){
			// change parameter
			connectionString = "@";
		}

		protected internal override IConnectionHost CreateConnection() {
			return new SqliteIxsaRenConnection(); // IxsaRenConnection
		}
   
		/// <summary>
		/// Takes a reader lock, so any number of queries under the same key can run at once while
		/// non-queries wait.
		/// </summary>
		public override SqliteCommandBase CallQuery(
			RSBContext context,
			string		sqlText
		){
			ReaderWriterLock rwLock = null;

			// get/create lock with lock
			lock(persisted) {
				// The key joins database and user, e.g. database "main" and user "bob" give
				// "main_username=bob".
				String key = this.GetDatabaseName() + "_username=" + GetUserName();
				if (persisted.Contains(key)) {
					// Looking up and creating the lock inside lock(persisted) makes two threads
					// with the same key always receive the same ReaderWriterLock instance.
					rwLock = (ReaderWriterLock) Get(persisted, key);
				} else {
					rwLock = new ReaderWriterLock();
					Put(persisted, key, rwLock);
				}
				Monitor.PulseAll(persisted);
			}

			// get reader lock
			rwLock.AcquireReaderLock(200);

			// If the 200 ms timeout expires, AcquireReaderLock throws before this try is entered,
			// so no release is attempted for a lock that was never held.
			try {
				// call internal
				return CallQueryInternal(context, sqlText);
			} finally {
				rwLock.ReleaseReaderLock();
			}
		}
		
		/// <summary>
		/// Goes straight to the base implementation without taking any lock; the native subclass
		/// calls this from its retry loop.
		/// </summary>
		protected internal SqliteCommandBase CallQueryInternal(
			RSBContext context,
			string		sqlText
		){
			return base.CallQuery(context, sqlText);
		}
		
		/// <summary>
		/// Takes the writer lock, so a non-query runs alone, with no queries, raw calls or other
		/// non-queries under the same key.
		/// </summary>
		public override int CallNonQuery(
			RSBContext context,
			string		sqlText
		){
			ReaderWriterLock rwLock = null;

			// get/create lock with lock
			lock(persisted) {
				String key = this.GetDatabaseName() + "_username=" + GetUserName();
				if (persisted.Contains(key)) {
					rwLock = (ReaderWriterLock) Get(persisted, key);
				} else {
					rwLock = new ReaderWriterLock();
					Put(persisted, key, rwLock);
				}
				Monitor.PulseAll(persisted);
			}


			// Any exception from the call propagates after the finally block runs, so the caller
			// only ever sees the value the call returned.
			int returnValue = -1;

			// wrap within write lock
			rwLock.AcquireWriterLock(200);
			
			try {
				returnValue = CallNonQueryInternal(context, sqlText);
			} finally {
				rwLock.ReleaseWriterLock();
			}
			
			return returnValue;

		}
		
		/// <summary>
		/// Goes to the base non-query without locking, the same way CallQueryInternal does.
		/// </summary>
		protected internal int CallNonQueryInternal(
			RSBContext context,
			string		sqlText
		){
			return base.CallNonQuery(context, sqlText);
		}

		/// <summary>
		/// Call raw method
		/// </summary>
		/// <param name="context">rss context</param>
		/// <param name="key">method key</param>
		/// <param name="data">method parameters</param>
		public override void CallRaw(
			RSBContext	context,
			string		key,
			object[]	data
		){
			// Raw calls take only a reader lock, even though they can reach the schema listings
			// through OnRawCalling.
			ReaderWriterLock rwLock = null;

			// get/create lock with lock
			lock(persisted) {
				String lockkey = this.GetDatabaseName() + "_username=" + GetUserName();
				if (persisted.Contains(lockkey)) {
					rwLock = (ReaderWriterLock) Get(persisted, lockkey);
				} else {
					rwLock = new ReaderWriterLock();
					Put(persisted, lockkey, rwLock);
				}
				Monitor.PulseAll(persisted);
			}

			// get reader lock
			rwLock.AcquireReaderLock(200);

			try {
				// call internal
				CallRawInternal(context, key, data);
			} finally {
				// release reader lock
				rwLock.ReleaseReaderLock();
			}

		}

		/// <summary>
		/// Call raw method
		/// </summary>
		/// <param name="context">rss context</param>
		/// <param name="key">method key</param>
		/// <param name="data">method parameters</param>
		protected internal void CallRawInternal(
			RSBContext	context,
			string		key,
			object[]	data
		){
			// The base CallRaw is the path that ends in OnRawCalling on this class.
			base.CallRaw(context, key, data);
		}
		
		/// <summary>
		/// Index lookup on an IDictionary; what a missing key returns depends on the map
		/// implementation.
		/// </summary>
		public static Object Get(IDictionary map, Object key) {
			Object retrievedVal = map[key];
			return (retrievedVal);
		}
    
		/// <summary>
		/// The indexer replaces any existing entry under the same key instead of adding a second
		/// one.
		/// </summary>
		public static void Put(IDictionary map, Object key, Object value) {
			map[key] = value;
		}
    
		/// <summary>
		/// Return the db prefix for adapter
		/// </summary>
		/// <returns>'sqlite'</returns>
		public override string GetPrefixDb() {
			return "sqlite";
		}
 
		/// <summary>
		/// Return the db prefix for blob
		/// </summary>
		/// <returns>'sqliteblob'</returns>
		public override string GetPrefixDbBlob() {
			return "sqliteblob";
		}

		/// <summary>
		/// Return default in param type
		/// </summary>
		/// <returns>1 for input type</returns>
		public override int GetDefaultInParamType() {
			// The value 1 equals ParameterDirection.Input, which is the one direction AddParam
			// gives a value to.
			return 1;
		}

		/// <summary>
		/// Return default out param type
		/// </summary>
		/// <returns>1 for input type</returns>
		public override int GetDefaultOutParamType() {
			// Returns the same value as the default in type.
			return 1;
		}

		/// <summary>
		/// Called when a raw method is called
		/// </summary>
		/// <param name="context">rss context</param>
		/// <param name="key">raw method key</param>
		/// <param name="connection">sql connection</param>
		/// <param name="data">raw method parameters</param>
		protected internal override void OnRawCalling(RSBContext context, string key, IConnectionHost connection, object[] data) {

			// The checks are separate ifs, but a key can end with only one of these suffixes, so
			// at most one listing runs. A key that matches none does nothing. data must hold five
			// elements in the order the called method takes them. Tables and views expect string[]
			// at index 3, columns expect a string. Otherwise the casts or the indexing throw.
			if (key.EndsWith("QueryTables")) {
				QueryTables(context, connection, (string) data[0], (string) data[1], (string) data[2], (string[]) data[3], (string) data[4]);
			}
			
			if (key.EndsWith("QueryViews")) {
				QueryViews(context, connection, (string) data[0], (string) data[1], (string) data[2], (string[]) data[3], (string) data[4]);
			}
			
			if (key.EndsWith("QueryColumns")) {
				QueryColumns(context, connection, (string) data[0], (string) data[1], (string) data[2], (string) data[3], (string) data[4]);
			}

		}

		/// <summary>
		/// The catalog, schema, pattern and type arguments are not applied; every row of the
		/// provider's "tables" collection is listed.
		/// </summary>
		protected virtual void QueryTables(
			RSBContext context,
			IConnectionHost connection,
			string catalog,
			string schemaPattern,
			string tableNamePattern,
			string[] tableTypes,
			string prefix
		){
			// A null connection, or one whose inner object is not a DbConnection, produces no
			// output items.
			if(connection != null) {
            
				DbConnection nativeConnection = connection.GetConnection() as DbConnection;
				if(nativeConnection != null) {
					// The counter numbers the pushed items, e.g. prefix "table" gives "table #0",
					// "table #1" and so on.
					int c = 0;
					DataTable alltables = nativeConnection.GetSchema("tables");
					foreach (DataRow row in alltables.Rows)
					{
						// The name is taken from the row's second column (index 1) in this
						// provider's schema layout.
						string tablename = row.ItemArray[1].ToString();
						// Clearing the "sqlite" attributes before each SetOutput keeps one row's
						// values from carrying over into the next item.
						context.GetOutputItem().ClearAttrs(GetPrefixDb());
						context.SetOutput("name", tablename);
						context.PushItem(prefix + " #" + c, null);
						c++;
					}
				}
			}

		}

		/// <summary>
		/// Works like QueryTables but reads the provider's "views" collection; the filter arguments
		/// are not applied here either.
		/// </summary>
		protected virtual void QueryViews(
			RSBContext context,
			IConnectionHost connection,
			string catalog,
			string schemaPattern,
			string tableNamePattern,
			string[] tableTypes,
			string prefix
		){
            if (connection != null)
            {
            
				DbConnection nativeConnection = connection.GetConnection() as DbConnection;
				if(nativeConnection != null) {
					int c = 0;
					DataTable allViews = nativeConnection.GetSchema("views");
					foreach (DataRow row in allViews.Rows)
					{
						string viewName = row.ItemArray[1].ToString();
						context.GetOutputItem().ClearAttrs(GetPrefixDb());
						context.SetOutput("name", viewName);
						context.PushItem(prefix + " #" + c, null);
						c++;
					}
				}
			}

		}
		
		/// <summary>
		/// Lists the columns of one table; only tableNamePattern is used as a restriction.
		/// </summary>
		protected virtual void QueryColumns(
			RSBContext context,
			IConnectionHost connection,
			string catalog,
			string schemaPattern,
			string tableNamePattern,
			string columnNamePattern,
			string prefix
		){

		if (connection != null)
            {
            
				DbConnection nativeConnection = connection.GetConnection() as DbConnection;
				if(nativeConnection != null) {

					// The single restriction is the bracket-quoted table name, e.g. "Orders"
					// becomes "[Orders]".
					DataTable allColumns = nativeConnection.GetSchema("columns", 
						new string[1]{ QuoteIdentifier(tableNamePattern) }
					);

					int c = 0;
					foreach (DataRow row in allColumns.Rows)
					{
						context.GetOutputItem().ClearAttrs(GetPrefixDb());

						// Name and type come from positions 1 and 2, and the key flag from the
						// row's last column.
						string columnname = row.ItemArray[1].ToString();
						string datatype = row.ItemArray[2].ToString();
						string pk = row.ItemArray[row.ItemArray.Length - 1].ToString();

						context.SetOutput("columnname", columnname);
						context.SetOutput("datatype", datatype);
						context.SetOutput("pk", pk);
						// "1".EndsWith(pk) is true when pk is "1". It is also true when pk is
						// empty, because every string ends with the empty string.
						context.SetOutput("iskey", "1".EndsWith(pk) ? "true" : "false");

						context.PushItem(prefix + " #" + c, null);

						c++;
					}
				}
			}

		}

		/// <summary>
		/// Optionally quote an identifier from used in sqlite queries
		/// </summary>
		/// <param name="identifier">identifier</param>
		/// <returns>if not null and didn't start with '[' and didn't end with ']' then returns '[' + identifier + ']' else returns identifier</returns>
		protected virtual String QuoteIdentifier(String identifier) {
			// Null passes through, "[Orders]" is returned unchanged and "Orders" becomes
			// "[Orders]". Only a string with brackets at both ends counts as quoted, so "[Orders"
			// becomes "[[Orders]".
			return (identifier == null || (identifier.StartsWith("[") && identifier.EndsWith("]"))) ? identifier : "[" + identifier + "]";
		}

	}
#endregion

#region SqliteNativeIxsaRenConnection
	/// <summary>
	/// Connection that opens a System.Data.SQLite connection and hands out commands that build that
	/// provider's parameters.
	/// </summary>
	internal sealed class SqliteNativeIxsaRenConnection : SqliteIxsaRenConnection
	{
        public SqliteNativeIxsaRenConnection()
            : base()
        {
        }

		public override DbCommandBase CreateCommand() {
			return new SqliteNativeIxsaRenCommand(this);
		}

		public override void Open() {
			// A new provider connection is created on each Open, replacing whatever the connection
			// field held before.
			connection = new SQLiteConnection();

			// bugfix for long running queries.
			((SQLiteConnection)connection).ParseViaFramework = true;

			connection.ConnectionString = BuildConnectionString();
			connection.Open();

			// SetState(1) runs only after Open returns, so a failed open leaves the state
			// unchanged.
			SetState(1);
		}

		/// <summary>
		/// Appends the item and returns the index ArrayList.Add assigns; the result depends only on
		/// list and item.
		/// </summary>
		internal static int AddOrIndexOf(System.Collections.ArrayList list, object item, int key1, int key2)
		{
			return list.Add(item);
		}
	}
#endregion

#region SqliteNativeIxsaRenCommand
	/// <summary>
	/// Differs from its base only in the parameter type it creates, so AddParam's type mapping and
	/// DBNull handling still apply.
	/// </summary>
	internal sealed class SqliteNativeIxsaRenCommand : SqliteIxsaRenCommand
	{
		public SqliteNativeIxsaRenCommand(IConnectionHost connection)
			: base(connection)
		{
		}

		protected override DbParameter getDBParamter(String name, DbType sqlParamType) {
			return new SQLiteParameter(name, sqlParamType);
		}

		/// <summary>
		/// Result depends only on first and second; the key arguments play no part.
		/// </summary>
		internal static string ConcatStrings(string first, string second, int key1, int key2)
		{
			return string.Concat(first, second);
		}

		/// <summary>
		/// Same as char.IsDigit on value; the key arguments play no part.
		/// </summary>
		internal static bool IsDigitChar(char value, int key1, int key2)
		{
			return char.IsDigit(value);
		}
	}
#endregion

#region SqliteDbCrud (NATIVE) class
    /// <summary>
    /// Native variant: retries on SQLite busy errors instead of taking the shared ReaderWriterLock,
    /// and reads the schema layout of System.Data.SQLite.
    /// </summary>
    internal sealed class SqliteNativeDbCrud : SqliteDbCrud 
    {
        public SqliteNativeDbCrud(int dbType)
            : base(dbType)
        {
        }

        protected internal override IConnectionHost CreateConnection()
        {
            return new SqliteNativeIxsaRenConnection();
        }

        /// <summary>
        /// This calls the unlocked CallQueryInternal inherited from SqliteDbCrud, so native queries
        /// never touch the static lock map.
        /// </summary>
        public override SqliteCommandBase CallQuery(RSBContext context, string sqlText)
        {
            return CallQueryInternal(context, sqlText, 0);
        }

        public SqliteCommandBase CallQueryInternal(RSBContext context, String sqlText, int retries) {
			try {
				return CallQueryInternal(context, sqlText);
			} catch (SQLiteException se) {
				// Only Busy errors are retried. The count starts at 0 and rises by one per retry,
				// so there are at most four attempts: retries 0, 1 and 2 sleep and try again, and
				// a busy error at retries 3 is rethrown.
				if (((SQLiteException) se).ErrorCode != (int) SQLiteErrorCode.Busy || retries >= 3)
					throw se;

				// Waits 200 ms before each retry, so up to 600 ms is spent in these waits in
				// total.
				System.Threading.Thread.Sleep(200);

				return CallQueryInternal(context, sqlText, ++retries);
			}
		}

        /// <summary>
        /// Same retry scheme as CallQuery, with no writer lock around the non-query.
        /// </summary>
        public override int CallNonQuery(RSBContext context, string sqlText)
        {
			return CallNonQueryInternal(context, sqlText, 0);
        }

		public int CallNonQueryInternal(RSBContext context, String sqlText, int retries) {
			try {
				return CallNonQueryInternal(context, sqlText);
			} catch (SQLiteException se) {
				if (((SQLiteException) se).ErrorCode != (int) SQLiteErrorCode.Busy || retries >= 3)
					throw se;

				System.Threading.Thread.Sleep(200);

				return CallNonQueryInternal(context, sqlText, ++retries);
			}
		}

        /// <summary>
        /// Call raw method
        /// </summary>
        /// <param name="context">rss context</param>
        /// <param name="key">method key</param>
        /// <param name="data">method parameters</param>
        public override void CallRaw(
            RSBContext context,
            string key,
            object[] data)
        {
            // Raw calls also retry on busy errors, including the schema listings that OnRawCalling
            // reaches.
            CallRawInternal(context, key, data, 0);
        }

        public void CallRawInternal(RSBContext context, String key, object[] data, int retries)
        {
            try
            {
                CallRawInternal(context, key, data);
            }
            catch (SQLiteException se)
            {
                if (((SQLiteException)se).ErrorCode != (int)SQLiteErrorCode.Busy || retries >= 3)
                    throw se;

                System.Threading.Thread.Sleep(200);

                // The recursive call is a statement, not a return, because the method has no
                // result.
                CallRawInternal(context, key, data, ++retries);
            }
        }

        protected override void QueryTables(RSBContext context, IConnectionHost connection, string catalog, string schemaPattern, string tableNamePattern, string[] tableTypes, string prefix)
        {
            if (connection != null)
            {

                DbConnection nativeConnection = connection.GetConnection() as DbConnection;
                if (nativeConnection != null)
                {
                    int c = 0;
                    DataTable alltables = nativeConnection.GetSchema("tables");
                    foreach (DataRow row in alltables.Rows)
                    {
                        // This provider's "tables" rows hold the table name at index 2, not index
                        // 1 as in the base layout.
                        string tablename = row.ItemArray[2].ToString();
                        context.GetOutputItem().ClearAttrs(GetPrefixDb());
                        context.SetOutput("name", tablename);
                        context.PushItem(prefix + " #" + c, null);
                        c++;
                    }
                }
            }
        }

        protected override void QueryViews(RSBContext context, IConnectionHost connection, string catalog, string schemaPattern, string tableNamePattern, string[] tableTypes, string prefix)
        {
            if (connection != null)
            {

                DbConnection nativeConnection = connection.GetConnection() as DbConnection;
                if (nativeConnection != null)
                {
                    int c = 0;
                    DataTable allViews = nativeConnection.GetSchema("views");
                    foreach (DataRow row in allViews.Rows)
                    {
                        // Views are read from index 2 as well, matching the native table listing.
                        string viewName = row.ItemArray[2].ToString();
                        context.GetOutputItem().ClearAttrs(GetPrefixDb());
                        context.SetOutput("name", viewName);
                        context.PushItem(prefix + " #" + c, null);
                        c++;
                    }
                }
            }
        }

        protected override void QueryColumns(RSBContext context, IConnectionHost connection, string catalog, string schemaPattern, string tableNamePattern, string columnNamePattern, string prefix)
        {
            if (connection != null)
            {

                DbConnection nativeConnection = connection.GetConnection() as DbConnection;
                if (nativeConnection != null)
                {

                    // The native provider takes four restrictions, with the table name in the
                    // third slot. The table name passes through the QuoteIdentifier override
                    // below, which leaves it as given.
                    DataTable allColumns = nativeConnection.GetSchema("columns",
                        new string[4] { null, null, QuoteIdentifier(tableNamePattern), null}
                    );

                    int c = 0;
                    foreach (DataRow row in allColumns.Rows)
                    {
                        context.GetOutputItem().ClearAttrs(GetPrefixDb());

                        string columnname = row.ItemArray[3].ToString();
                        // Name, type and key flag come from positions 3 and 11 and the fourth
                        // column from the end of the native row.
                        string datatype = row.ItemArray[11].ToString();
                        string pk = row.ItemArray[row.ItemArray.Length - 4].ToString();

                        context.SetOutput("columnname", columnname);
                        context.SetOutput("datatype", datatype);
                        context.SetOutput("pk", pk);
                        // "iskey" gets the raw key value unchanged, not the true/false string the
                        // base writes.
                        context.SetOutput("iskey", pk);

                        context.PushItem(prefix + " #" + c, null);

                        c++;
                    }
                }
            }

        }

        /// <summary>
        /// Returns the identifier unchanged, so the native column lookup gets the table name
        /// exactly as the caller passed it.
        /// </summary>
        protected override string QuoteIdentifier(String identifier)
        {
            return identifier;
        }
    }

#endregion
}
