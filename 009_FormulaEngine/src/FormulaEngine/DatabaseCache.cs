/*
 * Manages one database connection used as a cache store: it creates or reconciles a cache table,
 * runs inserts, updates and deletes for cached items inside a transaction, and records table,
 * column, procedure and constraint metadata in fixed system tables. A caching session must run in
 * order: BeginCaching opens the connection, ensures the table and starts the transaction;
 * RunUpdate, RunDelete, SaveItem and ClearTable then work on that table; EndCaching commits or
 * rolls back and releases everything. Every helper that touches the database wraps its work in
 * OpenConnection and ReleaseConnection, which share a counter so that nested calls keep one
 * physical connection open until the outermost caller releases it. SQL text is either built here
 * or taken from a CommandGenerator, and every statement is traced through DiagnosticLog before it
 * runs.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Text;
using MelmeTro;

namespace FormulaEngine
{
    internal class DatabaseCache 	{
		/// <summary>
		/// Optional trace sink; when null, Trace does nothing.
		/// </summary>
		public Logger DiagnosticLog;
		/// <summary>
		/// True between a successful BeginCaching and the next EndCaching; it blocks a second
		/// BeginCaching and decides whether EndCaching commits or rolls back.
		/// </summary>
		private bool cachingActive;
		private string connectionName;
		private DatabaseAccess database;
		/// <summary>
		/// Set by BeginCaching; EndCaching commits when either this or its own argument is true.
		/// </summary>
		private bool commitOnEnd;
		/// <summary>
		/// Set only for the duration of a caching session, so WriteLog output goes nowhere outside
		/// BeginCaching/EndCaching.
		/// </summary>
		private LogWriter logWriter;
		private CommandGenerator commandGenerator;
		/// <summary>
		/// Schema of the table being cached, set in BeginCaching and cleared in EndCaching.
		/// </summary>
		internal TableSchemaBuilder CurrentTable;

		public DatabaseCache(string driver, string connection) : this(driver, connection, DialectKind.Default) {
		}

		/// <summary>
		/// Static lock shared by all instances, taken around ALTER TABLE and DROP TABLE so those
		/// statements from different instances do not interleave.
		/// </summary>
		private static object syncRoot = new object();

		/// <summary>
		/// Name of the table in the current session; a non-empty value is what EnsureChangeSet
		/// checks to allow modifications.
		/// </summary>
		private string tableName = null;
		/// <summary>
		/// Nesting count for OpenConnection/ReleaseConnection; the physical connection closes only
		/// when a release brings it to zero.
		/// </summary>
		private int openCount = 0;
		/// <summary>
		/// When true, ReleaseConnection leaves the connection open and does not decrement
		/// openCount.
		/// </summary>
		private bool holdConnection = false;
		private int limit = 5000;
		public bool CloseOnRelease = true;

	    private GenericTable<string, ListWrapper<string>> procedureColumns = new GenericTable<string, ListWrapper<string>>();
	    private TableFlags options = new TableFlags();

		/// <summary>
		/// When true, BeginCaching keeps auto-commit on and EndCaching neither commits nor rolls
		/// back.
		/// </summary>
		internal bool SuppressTransaction = false;

        /// <summary>
        /// Both driver and connection must be non-null and non-empty, otherwise the constructor
        /// throws before any database object is created.
        /// </summary>
        public DatabaseCache(string driver, string connection, DialectKind kind) 		{
			bool valid = driver != null && driver.Length > 0;
			if (!valid) {
				throw new System.Exception("CacheDriver was not specified, please configure a CacheDriver.");
			}
			valid = connection != null && connection.Length > 0;
			if (!valid) {
				throw new System.Exception("CacheConnection was not specified, pleaase configure a CacheConnection.");
			}
			database = new DatabaseAccess(driver, connection, kind);
			// This generator is replaced with a fresh one in every BeginCaching, so commands from
			// an earlier session are not reused.
			commandGenerator = new CommandGenerator(this);
		}

        /// <summary>
        /// Throws if a session is already active. The connection opened here stays counted open
        /// until EndCaching calls ReleaseConnection, which balances it.
        /// </summary>
        public void BeginCaching(string table, TableSchemaBuilder schema, bool alterSchema, bool commit, LogWriter writer) 		{
			bool idle = !cachingActive;
			if (!idle) {
				throw new System.Exception("Caching in progress, cannot cache until it has been completed.");
			}
			tableName = table;
			logWriter = writer;
			this.OpenConnection();
			// The table is created or reconciled before auto-commit is switched off, so this DDL
			// runs outside the session transaction.
			this.EnsureTable(table, schema, alterSchema);
			idle = SuppressTransaction;
			if (!idle) {
				database.SetAutoCommit(false);
			}
			cachingActive = true;
			commandGenerator = new CommandGenerator(this);
			CurrentTable = schema;
			commitOnEnd = commit;
		}

		/// <summary>
		/// Flag 1 and flag 2 each gate one dialect setting, passing the matching boolean from the
		/// flags; the quoted-names setting is applied on every call regardless of which flags are
		/// present.
		/// </summary>
		internal void ApplyOptions(TableFlags flags) 		{
			options = flags;
			bool value;
			bool skip = !options.HasFlag(1);
			if (!skip) {
				value = options.GetIsNew();
				database.GetProvider().GetDialectSettings().t(value);
			}
			skip = !options.HasFlag(2);
			if (!skip) {
				value = options.GetIsLoaded();
				database.GetProvider().GetDialectSettings().Q(value);
			}
			database.GetProvider().SetUseQuotedNames(options.GetIsValid());
		}

		internal TableFlags GetOptions() 		{
			TableFlags result = options;
			return result;
		}

		public string GetTableName() 		{
			string result = tableName;
			return result;
		}

        /// <summary>
        /// Commits when the session is active, transactions are not suppressed, and either commit
        /// or commitOnEnd is true; otherwise, with an active unsuppressed session, it rolls back.
        /// </summary>
        public void EndCaching(bool commit) 		{
			bool skip;
			try {
				// Cleared first so that EnsureChangeSet rejects further modifications even if
				// commit or rollback throws.
				tableName = null;
				skip = !cachingActive || SuppressTransaction;
				if (!skip) {
					skip = !commit && !commitOnEnd;
					if (!skip) {
						database.Commit();
					}
					else {
						database.Rollback();
					}
				}
			}
			finally {
				skip = commandGenerator == null;
				if (!skip) {
					try {
						commandGenerator.ReleaseCommands();
					}
					catch (System.Exception) {
					}
				}
				cachingActive = false;
				CurrentTable = null;
				logWriter = null;
				this.ReleaseConnection();
			}
		}

		/// <summary>
		/// If the connection is closed it is opened and the counter reset to 0 before the
		/// increment, so the first open leaves openCount at 1; each nested call adds one. Example:
		/// BeginCaching opens (1), EnsureTable's TableExists opens (2) and releases (1), and
		/// EndCaching releases (0) and closes.
		/// </summary>
		public void OpenConnection()  {
			bool open = !database.IsClosed();
			if (!open) {
				database.Open();
				connectionName = database.GetProvider().ResolveProviderName();
				this.Trace(GeneralHelper.FormatWith("Opening connection: {0}.", new string[] { connectionName }), 2);
			    openCount = 0;
			}
			openCount++;
		}

		/// <summary>
		/// Decrements the nesting count and closes the connection only when it reaches zero; does
		/// nothing if the connection is already closed or holdConnection is set.
		/// </summary>
		public void ReleaseConnection() 		{
			bool closed = database.IsClosed();
			if (!closed) {
				bool hold = holdConnection;
				if (!hold) {
					this.Trace(GeneralHelper.FormatWith("Releasing connection: {0}.", new string[] { connectionName }), 2);
					bool inUse = (openCount = openCount - 1) > 0;
					if (!inUse) {
						database.Close();
					}
				}
			}
		}

		/// <summary>
		/// Closes the connection at once regardless of the nesting count and resets the count to 0,
		/// so any still-pending ReleaseConnection calls find it closed and return.
		/// </summary>
		public void CloseConnection()  {
			bool closed = database == null || database.IsClosed();
			if (!closed) {
				this.Trace(GeneralHelper.FormatWith("Closing connection: {0}.", new string[] { connectionName }), 2);
			    openCount = 0;
				database.Close();
			}
		}

		internal DatabaseAccess GetDatabase() 		{
			DatabaseAccess result = database;
			return result;
		}

        /// <summary>
        /// A null parameter list is accepted because ToQueryParameters turns it into an empty list.
        /// </summary>
        public IDataReader ExecuteReader(string sql, CommandBehavior behavior, ListWrapper<QueryParameter2> parameters) 		{
			IDataReader reader = this.OpenReader(sql, behavior, this.ToQueryParameters(parameters));
			return reader;
		}

		private IDataReader OpenReader(string sql, CommandBehavior behavior, ListWrapper<QueryParameter> parameters)  {
			PrepareReader(sql, behavior, parameters);
			IDataReader reader = database.GetDataReader();
			return reader;
		}

		/// <summary>
		/// Runs a stored procedure rather than SQL text; the connection must already be open,
		/// otherwise it throws instead of opening one.
		/// </summary>
		public IDataReader ExecuteReaderWithParameters(string procedure, CommandBehavior behavior, ListWrapper<QueryParameter2> parameters) 		{
			ListWrapper<QueryParameter> queryParameters = this.ToQueryParameters(parameters);
			this.Trace(this.DescribeQuery(procedure, queryParameters), 2);
			bool open = !database.IsClosed();
			if (!open) {
				throw new System.Exception("You must first connect.");
			}
			database.PrepareStoredProcedure(procedure);
			database.SetCommandBehavior(behavior);
			ListWrapperEnumerator<QueryParameter> items = queryParameters.CreateEnumerator();
			try {
				for ( ; items.MoveNext(); ) {
					QueryParameter parameter = items.Current;
					database.AddQueryParameter(parameter);
				}
			}
			finally {
				open = items == null;
				if (!open) {
					items.Dispose();
				}
			}
			database.ExecuteReader();
			IDataReader reader = database.GetDataReader();
			return reader;
		}

		/// <summary>
		/// Returns the records-affected count reported by the database for the statement.
		/// </summary>
		public virtual int ExecuteNonQuery(string sql, ListWrapper<QueryParameter2> parameters) 		{
			int result = this.RunNonQuery(sql, this.ToQueryParameters(parameters));
			return result;
		}

		/// <summary>
		/// Converts each item's type name to a DbType and copies its value and name; a null input
		/// gives an empty list rather than null.
		/// </summary>
		private ListWrapper<QueryParameter> ToQueryParameters(ListWrapper<QueryParameter2> parameters) 		{
			ListWrapper<QueryParameter> result = new ListWrapper<QueryParameter>();
			bool present = !(parameters == null);
			if (!present) {
				return result;
			}
			ListWrapperEnumerator<QueryParameter2> items = parameters.CreateEnumerator();
			try {
				for ( ; items.MoveNext(); ) {
					QueryParameter2 source = items.Current;
					QueryParameter parameter = new QueryParameter(this.GetDbType(source.DataType), source.Value);
					parameter.SetName(source.Name);
					result.Add(parameter);
				}
			}
			finally {
				present = items == null;
				if (!present) {
					items.Dispose();
				}
			}
			ListWrapper<QueryParameter> converted = result;
			return converted;
		}

		/// <summary>
		/// Resolves the type name to a .NET type first and then maps that type to a DbType.
		/// </summary>
		protected internal DbType GetDbType(string typeName)  {
			Type type = DataTypes.ResolveType(typeName);
			DbType dbType = DataTypes.ToDbType(type);
			return dbType;
		}

		/// <summary>
		/// Prepares a new command from SQL text; a null parameter list means no parameters are
		/// bound. Requires an open connection.
		/// </summary>
		private int RunNonQuery(string sql, ListWrapper<QueryParameter> parameters)  {
			this.Trace(this.DescribeQuery(sql, parameters), 2);
			bool open = !database.IsClosed();
			if (!open) {
				throw new System.Exception("You must first connect.");
			}
			database.PrepareCommand(sql, false);
			open = parameters == null;
			if (!open) {
				ListWrapperEnumerator<QueryParameter> items = parameters.CreateEnumerator();
				try {
					for ( ; items.MoveNext(); ) {
						QueryParameter parameter = items.Current;
						database.AddQueryParameter(parameter);
					}
				}
				finally {
					open = items == null;
					if (!open) {
						items.Dispose();
					}
				}
			}
			database.ExecuteNonQuery();
			int affected = database.GetRecordsAffected();
			return affected;
		}

		/// <summary>
		/// Like RunNonQuery, but executes a prebuilt command from the generator; the sql argument
		/// is used only for the trace message.
		/// </summary>
		private int RunCommand(DbCommand command, string sql, ListWrapper<QueryParameter> parameters)  {
			this.Trace(this.DescribeQuery(sql, parameters), 2);
			bool open = !database.IsClosed();
			if (!open) {
				throw new System.Exception("You must first connect.");
			}
			database.UseCommand(command);
			open = parameters == null;
			if (!open) {
				ListWrapperEnumerator<QueryParameter> items = parameters.CreateEnumerator();
				try {
					for ( ; items.MoveNext(); ) {
						QueryParameter parameter = items.Current;
						database.AddQueryParameter(parameter);
					}
				}
				finally {
					open = items == null;
					if (!open) {
						items.Dispose();
					}
				}
			}
			database.ExecuteNonQuery();
			int affected = database.GetRecordsAffected();
			return affected;
		}

		/// <summary>
		/// The level argument sets the trace level, letting existence checks log at a different
		/// level from other statements. Unlike RunNonQuery, parameters must not be null because
		/// they are enumerated without a check.
		/// </summary>
		private void RunReaderCommand(DbCommand command, string sql, CommandBehavior behavior, ListWrapper<QueryParameter> parameters, int level) 		{
			this.Trace(this.DescribeQuery(sql, parameters), level);
			bool open = !database.IsClosed();
			if (!open) {
				throw new System.Exception("You must first connect.");
			}
			database.UseCommand(command);
			database.SetCommandBehavior(behavior);
			ListWrapperEnumerator<QueryParameter> items = parameters.CreateEnumerator();
			try {
				for ( ; items.MoveNext(); ) {
					QueryParameter parameter = items.Current;
					database.AddQueryParameter(parameter);
				}
			}
			finally {
				open = items == null;
				if (!open) {
					items.Dispose();
				}
			}
			database.ExecuteReader();
		}

        private void RunReaderCommand(DbCommand command, string sql, CommandBehavior behavior, ListWrapper<QueryParameter> parameters) 		{
			this.RunReaderCommand(command, sql, behavior, parameters, 2);
		}

		/// <summary>
		/// Reports the records-affected value of the most recently executed statement on the
		/// database object.
		/// </summary>
		public int GetRowCount()  {
			int affected = database.GetRecordsAffected();
			return affected;
		}

        /// <summary>
        /// Executes the query and leaves the reader open on the database object, where OpenReader
        /// fetches it.
        /// </summary>
        private void PrepareReader(string sql, CommandBehavior behavior, ListWrapper<QueryParameter> parameters) 		{
			this.Trace(this.DescribeQuery(sql, parameters), 2);
			bool open = !database.IsClosed();
			if (!open) {
				throw new System.Exception("You must first connect.");
			}
			database.PrepareCommand(sql, false);
			database.SetCommandBehavior(behavior);
			ListWrapperEnumerator<QueryParameter> items = parameters.CreateEnumerator();
			try {
				for ( ; items.MoveNext(); ) {
					QueryParameter parameter = items.Current;
					database.AddQueryParameter(parameter);
				}
			}
			finally {
				open = items == null;
				if (!open) {
					items.Dispose();
				}
			}
			database.ExecuteReader();
		}

		/// <summary>
		/// Builds the trace text. Unnamed parameters get a 1-based name; for example, an unnamed 5
		/// followed by a null named x gives "Executing the following query: [sql] Args:
		/// [p1='5',x='NULL']". With no parameters the Args part is left out.
		/// </summary>
		private string DescribeQuery(string sql, ListWrapper<QueryParameter> parameters) 		{
			TextBuilder text = new TextBuilder();
			text.Append("Executing the following query: [").Append(sql).Append("] ");
			bool noArgs = parameters == null || !(parameters.GetCount() > 0);
			if (!noArgs) {
				text.Append("Args: [");
				bool first = true;
				int index = 1;
				for (; index <= parameters.GetCount(); index++) {
					if (!first) {
						text.Append(",");
					}
					QueryParameter parameter = parameters.ElementAt((index - 1));
					string name = parameter.GetName() == null ? "p" + index : parameter.GetName();
					string value = parameter.GetValue() == null ? "NULL" : parameter.GetValue().ToString();
					text.Append(name).Append("=").Append("'").Append(value).Append("'");
					first = false;
				}
				text.Append("]");
			}
			string result = text.Text();
			return result;
		}

        /// <summary>
        /// The table is created or reconciled only when the value returned by the schema's data
        /// source call is null; otherwise nothing is done here.
        /// </summary>
        private void EnsureTable(string table, TableSchemaBuilder schema, bool alterSchema) 		{
			bool skip = !(schema.GetDataSource().O() == null);
			if (!skip) {
				skip = this.TableExists(table);
				if (!skip) {
					this.CreateTable(table, schema);
				}
				else {
					this.UpdateTableSchema(table, schema, alterSchema);
				}
			}
		}

		/// <summary>
		/// Runs a query whose WHERE 0=1 returns no rows, so success means the table exists and any
		/// exception means it does not. Exceptions from releasing the connection and closing the
		/// reader are swallowed.
		/// </summary>
		public bool TableExists(string table) 		{
			IDataReader reader = null;
			bool exists = false;
			try {
				this.OpenConnection();
				DatabaseDialect dialect = this.GetDatabase().GetProvider();
				string sql = dialect.FormatSqlValue(QueryNode.a(("SELECT * FROM [" + table + "] WHERE 0=1")));
				reader = this.ExecuteReader(sql, CommandBehavior.Default, null);
				exists = true;
			}
			catch (Exception) {
				exists = false;
			}
			finally {
				try {
					this.ReleaseConnection();
				}
				catch (Exception) {
				}
				bool noReader = reader == null;
				if (!noReader) {
					try {
						reader.Close();
					}
					catch (Exception) {
					}
				}
			}
			bool result = exists;
			return result;
		}

		/// <summary>
		/// Builds the CREATE TABLE from the schema columns in order, collecting primary-key columns
		/// separately. Example: key column Id and column Name give "CREATE TABLE T (Id type, Name
		/// type, PRIMARY KEY (Id))".
		/// </summary>
		private void CreateTable(string table, TableSchemaBuilder schema) 		{
			this.OpenConnection();
			StringBuilder sql = new StringBuilder();
			StringBuilder keys = new StringBuilder();
			sql.Append("CREATE TABLE ").Append(database.FormatIdentifier(table)).Append(" (");
			bool first = true;
			try {
				ListWrapperEnumerator<ColumnItem> columns = schema.Columns.CreateEnumerator();
				try {
					for ( ; columns.MoveNext(); ) {
						ColumnItem column = columns.Current;
						bool isFirst = first;
						if (!isFirst) {
							sql.Append(", ");
						}
						string name = column.GetDisplayName();
						string type = database.GetColumnSqlType(column);
						sql.Append(database.FormatIdentifier(name)).Append(" ").Append(type);
						bool notKey = !column.IsPrimaryKey();
						if (!notKey) {
							bool empty = keys.Length <= 0;
							if (!empty) {
								keys.Append(", ");
							}
							keys.Append(database.FormatIdentifier(name));
						}
						first = false;
					}
				}
				finally {
					bool noColumns = columns == null;
					if (!noColumns) {
						columns.Dispose();
					}
				}
				// The PRIMARY KEY clause is added only when at least one key column exists and the
				// options have it enabled; either branch closes the column list parenthesis opened
				// earlier.
				bool noKey = keys.Length <= 0 || !options.GetIsEnabled();
				if (!noKey) {
					sql.Append(", PRIMARY KEY (").Append(keys).Append("))");
				}
				else {
					sql.Append(")");
				}
				this.WriteLog(3, ("Create table: [" + sql.ToString() + "]."));
				this.RunNonQuery(sql.ToString(), new ListWrapper<QueryParameter>());
			}
			finally {
				this.ReleaseConnection();
			}
		}

		/// <summary>
		/// First logs a possible rename when an added column's name matches a removed name without
		/// regard to case, then applies the differences. Every error, including the schema-modified
		/// exception raised inside the try, comes out wrapped as "Unable to alter the table
		/// schema".
		/// </summary>
		private void UpdateTableSchema(string table, TableSchemaBuilder schema, bool alterSchema)  {
			ListWrapper<ColumnItem> added = new ListWrapper<ColumnItem>();
			ListWrapper<string> removed = new ListWrapper<string>();
			CompareColumns(table, schema, added, removed);
			ListWrapperEnumerator<ColumnItem> addedColumns = added.CreateEnumerator();
			try {
				for ( ; addedColumns.MoveNext(); ) {
					ColumnItem column = addedColumns.Current;
					ListWrapperEnumerator<string> removedColumns = removed.CreateEnumerator();
					try {
						for ( ; removedColumns.MoveNext(); ) {
							string removedName = removedColumns.Current;
							bool same = column.GetName().ToLower().Equals(removedName.ToLower());
							if (!same) {
								continue;
							}
							this.WriteLog(4, ("Possible renaming of columns was detected. Columns have been added and removed from the table. Column: [" + column.GetName() + "]."));
							break;
						}
					}
					finally {
						bool noRemoved = removedColumns == null;
						if (!noRemoved) {
							removedColumns.Dispose();
						}
					}
				}
			}
			finally {
				bool noAdded = addedColumns == null;
				if (!noAdded) {
					addedColumns.Dispose();
				}
			}
			try {
				bool skip = added.GetCount() <= 0;
				if (!skip) {
					// New columns are added only when the caller allows schema changes and the
					// database reports support; otherwise caching is refused.
					skip = alterSchema && database.SupportsSchemaQuery();
					if (!skip) {
						throw new System.Exception("Unable to cache data. The table schema has been modified.");
					}
					addedColumns = added.CreateEnumerator();
					try {
						for ( ; addedColumns.MoveNext(); ) {
							ColumnItem column = addedColumns.Current;
							string type = database.GetColumnSqlType(column);
							this.AddColumn(table, column.GetDisplayName(), type);
						}
					}
					finally {
						skip = addedColumns == null;
						if (!skip) {
							addedColumns.Dispose();
						}
					}
				}
				// Removed columns are passed to DropColumn, which only writes a log message and
				// does not drop them.
				skip = removed.GetCount() <= 0 || !database.SupportsRowLimit();
				if (!skip) {
					ListWrapperEnumerator<string> removedColumns = removed.CreateEnumerator();
					try {
						for ( ; removedColumns.MoveNext(); ) {
							string removedName = removedColumns.Current;
							this.DropColumn(table, removedName);
						}
					}
					finally {
						skip = removedColumns == null;
						if (!skip) {
							removedColumns.Dispose();
						}
					}
				}
			}
			catch (System.Exception e) {
				throw new System.Exception("Unable to alter the table schema. Error: " + GeneralHelper.GetExceptionMessage(e));
			}
		}

        /// <summary>
        /// Compares the table's existing column names with the schema's display names without
        /// regard to case, filling added with schema columns missing from the table and removed
        /// with table columns missing from the schema. Returns 1 if anything was added, otherwise
        /// -1 if anything was removed, otherwise 0.
        /// </summary>
        internal int CompareColumns(string table, TableSchemaBuilder schema, ListWrapper<ColumnItem> added, ListWrapper<string> removed) 		{
			this.OpenConnection();
			int result;
			try {
				string sql = "SELECT * FROM " + database.FormatIdentifier(table) + " WHERE 0=1";
				// SchemaOnly with WHERE 0=1 reads column metadata without fetching rows.
				IDataReader reader = this.ExecuteReader(sql, CommandBehavior.SchemaOnly, null);
				ListWrapper<string> existing = new ListWrapper<string>();
				int count = reader.FieldCount;
				int index = 0;
				for ( ; index < count; index++) {
					existing.Add(reader.GetName(index));
				}
				reader.Close();
				ListWrapperEnumerator<ColumnItem> columns = schema.Columns.CreateEnumerator();
				try {
					for ( ; columns.MoveNext(); ) {
						ColumnItem column = columns.Current;
						string name = column.GetDisplayName();
						bool found = false;
						index = 0;
						for ( ; index < existing.GetCount(); index++) {
							bool same = TextConverter.EqualsIgnoreCase(existing.ElementAt(index), name);
							if (!same) {
								continue;
							}
							found = true;
							break;
						}
						bool known = found;
						if (!known) {
							added.Add(column);
						}
					}
				}
				finally {
					bool noColumns = columns == null;
					if (!noColumns) {
						columns.Dispose();
					}
				}
				ListWrapperEnumerator<string> names = existing.CreateEnumerator();
				try {
					for ( ; names.MoveNext(); ) {
						string existingName = names.Current;
						bool found = false;
						columns = schema.Columns.CreateEnumerator();
						try {
							for ( ; columns.MoveNext(); ) {
								ColumnItem column = columns.Current;
								bool same = TextConverter.EqualsIgnoreCase(existingName, column.GetDisplayName());
								if (!same) {
									continue;
								}
								found = true;
								break;
							}
						}
						finally {
							bool noColumns = columns == null;
							if (!noColumns) {
								columns.Dispose();
							}
						}
						bool known = found;
						if (!known) {
							removed.Add(existingName);
						}
					}
				}
				finally {
					bool noNames = names == null;
					if (!noNames) {
						names.Dispose();
					}
				}
			}
			finally {
				this.ReleaseConnection();
			}
			bool none = added.GetCount() <= 0;
			if (!none) {
				result = 1;
			}
			else {
				none = removed.GetCount() <= 0;
				if (!none) {
					result = -1;
				}
				else {
					result = 0;
				}
			}
			int comparison = result;
			return comparison;
		}

		/// <summary>
		/// Routes to AlterColumn with drop set, which logs a warning and runs no SQL.
		/// </summary>
		private void DropColumn(string table, string column) 		{
			this.AlterColumn(table, column, null, true);
		}

        private void AddColumn(string table, string column, string type) 		{
			this.AlterColumn(table, column, type, false);
		}

		/// <summary>
		/// Only the add path runs SQL. It holds the static lock and its own connection reference
		/// around the ALTER TABLE.
		/// </summary>
		private void AlterColumn(string table, string column, string type, bool drop) 		{
			bool add = !drop;
			if (!add) {
				this.WriteLog(4, "Column '" + column + "' is missing. This column will not be dropped from the database.");
			}
			else {
				string sql = "ALTER TABLE " + database.FormatIdentifier(table) + " ADD " + database.FormatIdentifier(column) + " " + type;
				this.WriteLog(3, "Alter table: [" + sql + "].");
				System.Threading.Monitor.Enter(syncRoot);
				try {
					this.OpenConnection();
					try {
						this.RunNonQuery(sql, null);
					}
					finally {
						this.ReleaseConnection();
					}
				}
				finally {
					System.Threading.Monitor.Exit(syncRoot);
				}
			}
		}

		/// <summary>
		/// Writes to the session log writer only while a caching session is active.
		/// </summary>
		private void WriteLog(int level, string message)  {
			bool noWriter = logWriter == null;
			if (!noWriter) {
				logWriter.I(level, message);
			}
		}

		/// <summary>
		/// Deletes every row of the session table; it requires an active session, and the statement
		/// runs inside the session transaction unless transactions are suppressed.
		/// </summary>
		public void ClearTable() 		{
			this.EnsureChangeSet();
			string sql = GeneralHelper.FormatWith("DELETE FROM {0}", new string[] { database.FormatIdentifier(tableName) });
			this.RunNonQuery(sql, new ListWrapper<QueryParameter>());
		}

		/// <summary>
		/// Does nothing if the table does not exist. The existence check and the DROP run under the
		/// static lock so they do not interleave with ALTER or DROP from another instance.
		/// </summary>
		public void DropTable(string table) 		{
            System.Threading.Monitor.Enter(syncRoot);
			try {
				this.OpenConnection();
				try {
					bool missing = !this.TableExists(table);
					if (!missing) {
						this.RunNonQuery("DROP TABLE " + database.FormatIdentifier(table), null);
					}
				}
				finally {
					this.ReleaseConnection();
				}
			}
			finally {
                System.Threading.Monitor.Exit(syncRoot);
			}
		}

		/// <summary>
		/// A non-empty tableName is the marker that BeginCaching has run and EndCaching has not.
		/// </summary>
		private void EnsureChangeSet() 		{
			bool active = !GeneralHelper.IsNullOrEmpty(tableName);
			if (!active) {
				throw new System.Exception("Can only modify cache while in a change set is active");
			}
		}

		/// <summary>
		/// Despite its name, this executes the generator's insert command; SaveItem uses it when
		/// the item is not found.
		/// </summary>
		public void RunUpdate(CacheCommand item) 		{
			this.EnsureChangeSet();
			DbCommand command = commandGenerator.GetInsertCommand(item);
			// The bindings are read after the command is built, so they belong to that command.
			ListWrapper<QueryParameter> bindings = commandGenerator.GetBindings();
			RunCommand(command, commandGenerator.GetInsertSql(), bindings);
		}

		public void RunDelete(CacheCommand item) 		{
			this.EnsureChangeSet();
			DbCommand command = commandGenerator.GetDeleteCommand(item);
			ListWrapper<QueryParameter> bindings = commandGenerator.GetBindings();
			RunCommand(command, commandGenerator.GetDeleteSql(), bindings);
		}

		/// <summary>
		/// This returns false when the generator yields no select command, so SaveItem then falls
		/// back to an insert. The reader is closed before returning. Logging is at level 5.
		/// </summary>
		private bool ItemExists(CacheCommand item) 		{
			DbCommand command = commandGenerator.GetSelectCommand(item);
			bool hasCommand = !(command == null);
			if (!hasCommand) {
				bool none = false;
				return none;
			}
			ListWrapper<QueryParameter> bindings = commandGenerator.GetBindings();
			this.RunReaderCommand(command, commandGenerator.GetSelectSql(), CommandBehavior.Default, bindings, 5);
			bool exists;
			try {
				exists = database.Read();
			}
			finally {
				database.CloseReader();
			}
			return exists;
		}

		/// <summary>
		/// When the generator's change flag is set, the update is run as a reader and the result is
		/// 1 if a row comes back and 0 if none does; otherwise the records-affected count is
		/// returned.
		/// </summary>
		private int UpdateItem(CacheCommand item) 		{
			this.EnsureChangeSet();
			DbCommand command = commandGenerator.GetUpdateCommand(item);
			ListWrapper<QueryParameter> bindings = commandGenerator.GetBindings();
			bool plain = !commandGenerator.GetChangeFlag();
			if (!plain) {
				RunReaderCommand(command, commandGenerator.GetUpdateSql(), CommandBehavior.Default, bindings);
				bool read = database.Read();
				database.CloseReader();
				int changed = read ? 1 : 0;
				return changed;
			}
			int affected = RunCommand(command, commandGenerator.GetUpdateSql(), bindings);
			return affected;
		}

		/// <summary>
		/// Delegates SQL text generation for the node to the database object.
		/// </summary>
		public string GetSqlName(QueryNode node) 		{
			string sql = database.BuildSql(node);
			return sql;
		}

		/// <summary>
		/// Runs the database's rename statement for oldName to newName on its own connection
		/// reference.
		/// </summary>
		public void ExecuteSql(string oldName, string newName) 		{
			this.OpenConnection();
			try {
				string sql = database.BuildRenameSql(oldName, newName);
				this.RunNonQuery(sql, null);
			}
			finally {
				this.ReleaseConnection();
			}
		}

		/// <summary>
		/// Upsert: an existing row is updated, otherwise a new row is inserted.
		/// </summary>
		public void SaveItem(CacheCommand item) 		{
			this.EnsureChangeSet();
			bool missing = !this.ItemExists(item);
			if (!missing) {
				this.UpdateItem(item);
			}
			else {
				this.RunUpdate(item);
			}
		}

		/// <summary>
		/// Counts tables whose lowercased name starts with "asys_table", which matches asys_tables
		/// and asys_tablecolumns; two or more means the metadata tables are present. Any exception
		/// results in false.
		/// </summary>
		public bool HasUserTables() 		{
			try {
				this.OpenConnection();
				string[] tables = database.GetTables();
				int count = 0;
				int index = 0;
				for ( ; index < tables.Length; index++) {
					string name = tables[index];
					bool other = !name.ToLower().StartsWith("asys_table");
					if (!other) {
						count++;
					}
				}
				bool few = count < 2;
				if (!few) {
					bool found = true;
					return found;
				}
			}
			catch (System.Exception) {
			}
			finally {
				this.ReleaseConnection();
			}
			bool result = false;
			return result;
		}

		/// <summary>
		/// Each system table is dropped if present and recreated, so existing metadata rows are
		/// lost.
		/// </summary>
		public void CreateSystemTables()  {
			this.OpenConnection();
			try {
				this.CreateTablesTable();
				this.CreateTableColumnsTable();
				this.CreateProceduresTable();
				this.CreateProcedureParametersTable();
				this.CreateConstraintsTable();
				this.CreateConstraintColumnsTable();
			}
			finally {
				this.ReleaseConnection();
			}
		}

		/// <summary>
		/// columns holds alternating name and SQL type entries, so it must have even length or
		/// indexing past the end throws. Example: {"Id", t, "TableName", t} with key "Id" gives
		/// "CREATE TABLE x (Id t, TableName t, PRIMARY KEY (Id))".
		/// </summary>
		private void CreateSystemTable(string table, string[] columns, string key) 		{
			this.OpenConnection();
			try {
				ListWrapper<QueryParameter> parameters = new ListWrapper<QueryParameter>();
				bool missing = !this.TableExists(table);
				if (!missing) {
					this.RunNonQuery("DROP TABLE " + database.FormatIdentifier(table), parameters);
				}
				StringBuilder sql = new StringBuilder().Append("CREATE TABLE ");
				sql.Append(database.FormatIdentifier(table)).Append(" (");
				int index = 0;
				for (; index < columns.Length; index += 2) {
					bool first = index <= 0;
					if (!first) {
						sql.Append(", ");
					}
					sql.Append(database.FormatIdentifier(columns[index])).Append(" ").Append(columns[index + 1]);
				}
				sql.Append(", PRIMARY KEY (").Append(database.FormatIdentifier(key)).Append("))");
				this.Trace("Running command: " + sql.ToString(), 2);
				this.RunNonQuery(sql.ToString(), parameters);
				this.Trace("Command completed successfully: " + sql.ToString(), 2);
			}
			finally {
				this.ReleaseConnection();
			}
		}

		/// <summary>
		/// The Save methods insert positionally with VALUES and no column list, so the column order
		/// in these Create methods must match the parameter order in the matching Save method.
		/// </summary>
		private void CreateConstraintColumnsTable() 		{
			string text = database.GetSqlType("string", 200);
			this.CreateSystemTable("asys_constraintcolumns", new string[] {"Id", text, "ConstraintId", text, "ColumnId", text}, "ConstraintId");
		}

		private void CreateConstraintsTable() 		{
			string text = database.GetSqlType("string", 200);
			string shortText = database.GetSqlType("string", 40);
			this.CreateSystemTable("asys_constraints", new string[] {"Id", text, "TableName", text, "ConstraintName", text, "ConstraintType", shortText}, "Id");
		}

		private void CreateProcedureParametersTable() 		{
			string text = database.GetSqlType("string", 200);
			string shortText = database.GetSqlType("string", 10);
			string number = database.GetSqlType("int", 0);
			this.CreateSystemTable("asys_procedureparameters", new string[] {"Id", text, "ProcedureName", text, "ParameterName", text, "Ordinal", number, "Direction", shortText, "DataType", text, "Scale", number}, "Id");
		}

		private void CreateProceduresTable() 		{
			string text = database.GetSqlType("string", 200);
			this.CreateSystemTable("asys_procedures", new string[] {"Id", text, "ProcedureName", text, "ProcedureType", text}, "Id");
		}

		private void CreateTableColumnsTable() 		{
			string text = database.GetSqlType("string", 200);
			string number = database.GetSqlType("int", 0);
			this.CreateSystemTable("asys_tablecolumns", new string[] {"Id", text, "TableName", text, "ColumnName", text, "Ordinal", number, "IsNullable", number, "DataType", text, "IsDbGenerated", number, "IsOwnedByDB", number, "Scale", number}, "Id");
		}

		private void CreateTablesTable() 		{
			string text = database.GetSqlType("string", 200);
			this.CreateSystemTable("asys_tables", new string[] {"Id", text, "TableName", text, "TableType", text, "CatalogName", text, "SchemaName", text}, "Id");
		}

        /// <summary>
        /// Writes one asys_tables row, one asys_tablecolumns row per column, then constraint rows
        /// for key columns, all under one outer connection reference.
        /// </summary>
        public void SaveTable(string table, bool isView, ListWrapper<RSBItem> columns) 		{
			try {
				this.OpenConnection();
				this.SaveTableEntry(table, (isView ? "VIEW" : "TABLE"));
				ListWrapperEnumerator<RSBItem> items = columns.CreateEnumerator();
				try {
					for ( ; items.MoveNext(); ) {
						RSBItem column = items.Current;
						this.SaveColumn(table, column);
					}
				}
				finally {
					bool noItems = items == null;
					if (!noItems) {
						items.Dispose();
					}
				}
				this.SaveConstraints(table, columns);
			}
			finally {
				this.ReleaseConnection();
			}
		}

		/// <summary>
		/// Prefixes the name with the database's parameter marker so the generated placeholders
		/// match the provider's syntax.
		/// </summary>
		private string ParameterName(string name)  {
			string prefix = database.GetParameterPrefix();
			string result = prefix + name;
			return result;
		}

        /// <summary>
        /// For each key column, one asys_constraints row is written with Id and ConstraintName both
        /// "pk_&lt;table&gt;_&lt;column&gt;" (for example "pk_Orders_Id") and a literal type
        /// 'PRIMARY KEY', plus one asys_constraintcolumns row linking that name to the column's row
        /// id.
        /// </summary>
        private void SaveConstraints(string table, ListWrapper<RSBItem> columns) 		{
			this.OpenConnection();
			try {
				ListWrapper<RSBItem> keys = new ListWrapper<RSBItem>();
				ListWrapperEnumerator<RSBItem> items = columns.CreateEnumerator();
				try {
					for ( ; items.MoveNext(); ) {
						RSBItem column = items.Current;
						bool notKey = !SchemaHelper.GetIsKey(column);
						if (!notKey) {
							keys.Add(column);
						}
					}
				}
				finally {
					bool noItems = items == null;
					if (!noItems) {
						items.Dispose();
					}
				}
				bool none = keys.GetCount() <= 0;
				if (!none) {
					ListWrapperEnumerator<RSBItem> keyItems = keys.CreateEnumerator();
					try {
						for ( ; keyItems.MoveNext(); ) {
							RSBItem key = keyItems.Current;
							string columnName = SchemaHelper.GetColumnName(key);
							string sql = "INSERT INTO asys_constraints VALUES (" + this.ParameterName("p1") + "," + this.ParameterName("p2") + "," + this.ParameterName("p3") + ",'PRIMARY KEY')";
							ListWrapper<QueryParameter> parameters = new ListWrapper<QueryParameter>();
							string constraintName = "pk_" + table + "_" + columnName;
							parameters.Add(new QueryParameter(DatabaseAccess.DefaultStringType, constraintName));
							parameters.Add(new QueryParameter(DatabaseAccess.DefaultStringType, table));
							parameters.Add(new QueryParameter(DatabaseAccess.DefaultStringType, constraintName));
							this.RunNonQuery(sql, parameters);
							// The list is reused for the second insert, so it is cleared to keep
							// the three new values at positions p1 to p3.
							parameters.Clear();
							sql = "INSERT INTO asys_constraintcolumns VALUES (" + this.ParameterName("p1") + "," + this.ParameterName("p2") + "," + this.ParameterName("p3") + ")";
							parameters.Add(new QueryParameter(DatabaseAccess.DefaultStringType, constraintName));
							parameters.Add(new QueryParameter(DatabaseAccess.DefaultStringType, constraintName));
							parameters.Add(new QueryParameter(DatabaseAccess.DefaultStringType, SchemaHelper.GetRowId(key)));
							this.RunNonQuery(sql, parameters);
						}
					}
					finally {
						none = keyItems == null;
						if (!none) {
							keyItems.Dispose();
						}
					}
				}
			}
			finally {
				this.ReleaseConnection();
			}
		}

        /// <summary>
        /// Nine parameters fill asys_tablecolumns in its declared column order.
        /// </summary>
        private void SaveColumn(string table, RSBItem column) 		{
			this.OpenConnection();
			try {
				string sql = "INSERT INTO asys_tablecolumns VALUES (" + this.ParameterName("p1") + "," + this.ParameterName("p2") + "," + this.ParameterName("p3") + "," + this.ParameterName("p4") + "," + this.ParameterName("p5") + "," + this.ParameterName("p6") + "," + this.ParameterName("p7") + "," + this.ParameterName("p8") + "," + this.ParameterName("p9") + ")";
				string dataType = SchemaHelper.GetSystemDataTypeName(column);
				// The comparisons use the lowercased name, so "Bool" and "DECIMAL" are also mapped
				// to "boolean" and "double".
				string lowerType = dataType.ToLower();
				bool other = !lowerType.Equals("bool");
				if (!other) {
					dataType = "boolean";
				}
				other = !lowerType.Equals("decimal");
				if (!other) {
					dataType = "double";
				}
				ListWrapper<QueryParameter> parameters = new ListWrapper<QueryParameter>();
				parameters.Add(new QueryParameter(DatabaseAccess.DefaultStringType, SchemaHelper.GetRowId(column)));
				parameters.Add(new QueryParameter(DatabaseAccess.DefaultStringType, table));
				parameters.Add(new QueryParameter(DatabaseAccess.DefaultStringType, SchemaHelper.GetColumnName(column)));
				parameters.Add(new QueryParameter(DatabaseAccess.DefaultIntType, SchemaHelper.GetOrdinal(column)));
				parameters.Add(new QueryParameter(DatabaseAccess.DefaultIntType, SchemaHelper.GetIsNullable(column)));
				parameters.Add(new QueryParameter(DatabaseAccess.DefaultStringType, dataType));
				parameters.Add(new QueryParameter(DatabaseAccess.DefaultIntType, SchemaHelper.GetIsDbGenerated(column)));
				parameters.Add(new QueryParameter(DatabaseAccess.DefaultIntType, SchemaHelper.IsKeyReadOnly(column)));
				parameters.Add(new QueryParameter(DatabaseAccess.DefaultIntType, SchemaHelper.GetScaleLimit(column)));
				this.RunNonQuery(sql, parameters);
			}
			finally {
				this.ReleaseConnection();
			}
		}

		/// <summary>
		/// Id and TableName both receive the table name; the catalog and schema columns are filled
		/// with two fixed literals.
		/// </summary>
		private void SaveTableEntry(string table, string tableType) 		{
			this.OpenConnection();
			try {
				string sql = "INSERT INTO asys_tables VALUES (" + this.ParameterName("p1") + "," + this.ParameterName("p2") + "," + this.ParameterName("p3") + "," + this.ParameterName("p4") + "," + this.ParameterName("p5") + ")";
				ListWrapper<QueryParameter> parameters = new ListWrapper<QueryParameter>();
				parameters.Add(new QueryParameter(DatabaseAccess.DefaultStringType, table));
				parameters.Add(new QueryParameter(DatabaseAccess.DefaultStringType, table));
				parameters.Add(new QueryParameter(DatabaseAccess.DefaultStringType, tableType));
				parameters.Add(new QueryParameter(DatabaseAccess.DefaultStringType, "MelmeTro"));
				parameters.Add(new QueryParameter(DatabaseAccess.DefaultStringType, "Excel"));
				this.RunNonQuery(sql, parameters);
			}
			finally {
				this.ReleaseConnection();
			}
		}

        /// <summary>
        /// Writes the procedure row and then one parameter row per item under a single outer
        /// connection reference.
        /// </summary>
        public void SaveProcedures(string procedure, ListWrapper<RSBItem> parameters) 		{
			this.OpenConnection();
			try {
				this.SaveProcedureEntry(procedure, "PROCEDURE");
				ListWrapperEnumerator<RSBItem> items = parameters.CreateEnumerator();
				try {
					for ( ; items.MoveNext(); ) {
						RSBItem parameter = items.Current;
						this.SaveProcedureParameter(procedure, parameter);
					}
				}
				finally {
					bool noItems = items == null;
					if (!noItems) {
						items.Dispose();
					}
				}
			}
			finally {
				this.ReleaseConnection();
			}
		}

        /// <summary>
        /// The seven attribute values are bound in the column order of asys_procedureparameters.
        /// </summary>
        private void SaveProcedureParameter(string procedure, RSBItem parameter) 		{
			this.OpenConnection();
			try {
				string sql = "INSERT INTO asys_procedureparameters VALUES (" + this.ParameterName("p1") + "," + this.ParameterName("p2") + "," + this.ParameterName("p3") + "," + this.ParameterName("p4") + "," + this.ParameterName("p5") + "," + this.ParameterName("p6") + "," + this.ParameterName("p7") + ")";
				ListWrapper<QueryParameter> parameters = new ListWrapper<QueryParameter>();
				parameters.Add(new QueryParameter(DatabaseAccess.DefaultStringType, parameter.GetAttr(SchemaHelper.ParamIdAttr)));
				parameters.Add(new QueryParameter(DatabaseAccess.DefaultStringType, parameter.GetAttr(SchemaHelper.ParamProcedureNameAttr)));
				parameters.Add(new QueryParameter(DatabaseAccess.DefaultStringType, parameter.GetAttr(SchemaHelper.ParameterNameAttr)));
				parameters.Add(new QueryParameter(DatabaseAccess.DefaultIntType, parameter.GetAttr(SchemaHelper.ParamOrdinalAttr)));
				parameters.Add(new QueryParameter(DatabaseAccess.DefaultStringType, parameter.GetAttr(SchemaHelper.ParamDirectionAttr)));
				parameters.Add(new QueryParameter(DatabaseAccess.DefaultStringType, parameter.GetAttr(SchemaHelper.ParamDataTypeAttr)));
				parameters.Add(new QueryParameter(DatabaseAccess.DefaultIntType, parameter.GetAttr(SchemaHelper.ParamScaleAttr)));
				this.RunNonQuery(sql, parameters);
			}
			finally {
				this.ReleaseConnection();
			}
		}

		/// <summary>
		/// Id and ProcedureName both receive the procedure name.
		/// </summary>
		private void SaveProcedureEntry(string procedure, string procedureType) 		{
			this.OpenConnection();
			try {
				string sql = "INSERT INTO asys_procedures VALUES (" + this.ParameterName("p1") + "," + this.ParameterName("p2") + "," + this.ParameterName("p3") + ")";
				ListWrapper<QueryParameter> parameters = new ListWrapper<QueryParameter>();
				parameters.Add(new QueryParameter(DatabaseAccess.DefaultStringType, procedure));
				parameters.Add(new QueryParameter(DatabaseAccess.DefaultStringType, procedure));
				parameters.Add(new QueryParameter(DatabaseAccess.DefaultStringType, procedureType));
				this.RunNonQuery(sql, parameters);
			}
			finally {
				this.ReleaseConnection();
			}
		}

		/// <summary>
		/// Forwards the message and level to DiagnosticLog when one is set.
		/// </summary>
		private void Trace(string message, int level)  {
			bool noLog = DiagnosticLog == null;
			if (!noLog) {
				DiagnosticLog.U(message, level);
			}
		}
	}
}
