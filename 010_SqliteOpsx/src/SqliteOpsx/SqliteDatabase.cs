/*
 * Wraps one database connection and one command so that callers can run raw SQL, build
 * parameterized UPDATE, DELETE, INSERT and SELECT statements from key/value sets, and run
 * transactions by id. The builder methods turn the record set into a WHERE clause of placeholders,
 * queue the matching parameters on the shared command, and pass the text to CallQuery or
 * CallNonQuery, which apply credentials, prepare the command and then release the connection.
 * Query rows are pushed into an RSBContext as output items, and binary values can be written to
 * files. Transactions sit in a static table shared by all instances, keyed by id, and while
 * transactionId is set every command is moved onto that transaction's connection. Parameters must
 * be queued before the call that runs the statement, because releasing the connection replaces the
 * command and drops them.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Globalization;
using MelmeTro;

namespace SqliteOpsx
{
	public abstract class SqliteDatabase {
		/// <summary>
		/// ConvertParameterValue tries these patterns in order for type codes 5 and 8 before it
		/// falls back to DateTime.Parse. A value such as "14:05:00" fails the first four patterns
		/// and matches the last one.
		/// </summary>
		private static readonly string[] DateFormats = { "MM/dd/yyyy HH:mm:ss", "MM/dd/yyyy", "yyyy-MM-dd HH:mm:ss", "yyyy-MM-dd", "HH:mm:ss" };
		/// <summary>
		/// IsAllowedOperator checks operators against this list after trimming and ignoring case,
		/// so " like " passes. Any other operator, such as "IN", makes BuildWhereClause throw
		/// before any SQL is built.
		/// </summary>
		private static readonly string[] AllowedOperators = { "=", "==", "<>", "!=", "<", ">", "<=", ">=", "LIKE", "NOT LIKE", "GLOB", "NOT GLOB", "IS", "IS NOT" };

		/// <summary>
		/// Static, so the same id-to-TransactionEntry table is shared by every instance.
		/// BeginTransactionInContext adds entries, EndTransactionInContext removes them, and
		/// RemoveExpiredTransactions rolls back and removes entries whose time has run out.
		/// </summary>
		private static ColumnAliasSet transactions = new ColumnAliasSet();
		/// <summary>
		/// BeginTransactionInContext compares the table size against this limit before it adds the
		/// new entry.
		/// </summary>
		private static int maxTransactions = 100;

		private string dataSource;
		private string databaseName;
		private string userName;
		private string userPassword;
		private int providerType;
		/// <summary>
		/// ReleaseConnection closes the connection only while this is true. The constructor sets it
		/// to true and BeginTransactionInContext sets it to false.
		/// </summary>
		private bool releaseConnection;

		/// <summary>
		/// ClearAttrs removes attributes with this prefix from the output item before each push of
		/// results.
		/// </summary>
		public abstract string GetPrefixDb();
		/// <summary>
		/// Columns whose values are written to files are output under the key "&lt;this
		/// prefix&gt;:&lt;column name&gt;".
		/// </summary>
		public abstract string GetPrefixDbBlob();
		/// <summary>
		/// Called from the constructor through GetOrCreateConnection, so a derived override runs
		/// before the derived constructor body.
		/// </summary>
		protected internal abstract IConnectionHost CreateConnection();

		/// <summary>
		/// GetPlaceholder also uses this value as the placeholder prefix, and a null or empty value
		/// gives a bare "?".
		/// </summary>
		protected string connectionString = null;
		private IConnectionHost connection = null;
		protected internal DbCommandBase command = null;
		/// <summary>
		/// In ExecuteStatement, 0 always runs the text as a query, 2 runs it as a query only when
		/// it starts with "select" in any case, and any other value runs it as a non-query.
		/// </summary>
		private int queryMode = 0;
		private int commandTimeout = 30;
		/// <summary>
		/// ReadResults skips this many rows in each result set before it takes takeRows rows.
		/// </summary>
		private long skipRows = 0L;
		/// <summary>
		/// A value of -1 means no limit. With the default 0, ReadResults pushes no rows.
		/// </summary>
		private long takeRows = 0L;
		private bool outputEnabled = true;
		/// <summary>
		/// Serves as the WHERE values for update, delete and select, and as the inserted values for
		/// InsertRecord.
		/// </summary>
		private ColumnAliasSet record = null;
		/// <summary>
		/// Maps a record key to its comparison operator. Only SelectRows passes this to
		/// BuildWhereClause, and a key without an entry uses "=".
		/// </summary>
		private ColumnAliasSet filterOperators = null;
		/// <summary>
		/// Maps a key to its type code. Keys without an entry get GetDefaultInParamType().
		/// </summary>
		private ColumnAliasSet paramTypes = null;
		/// <summary>
		/// Renames record keys to column names before the names are quoted.
		/// </summary>
		private ColumnAliasSet columnNameMap = null;
		private IdentifierQuoter quoter = null;
		private string outputPath = null;
		/// <summary>
		/// Never reset, so parameter names keep growing across statements on the same instance: p1,
		/// p2 and so on.
		/// </summary>
		private int paramIndex = 1;
		/// <summary>
		/// While this is set, PrepareCommand runs each command on this transaction's connection
		/// instead of the field connection.
		/// </summary>
		private string transactionId = null;
		/// <summary>
		/// Passed to each new TransactionEntry as the number of units added to its creation time.
		/// </summary>
		private int transactionTimeout = 60;

		/// <summary>
		/// Sets up the quoter in strict mode, then stores the connection and a command created from
		/// it. Every later call reuses or replaces these two fields.
		/// </summary>
		public SqliteDatabase(int providerType) {
			this.providerType = providerType;
			connection = null;
			releaseConnection = true;
			connectionString = null;
			quoter = new IdentifierQuoter();
			quoter.SetStrictMode(true);
			connection = this.GetOrCreateConnection();
			command = connection.CreateCommand();
		}

		/// <summary>
		/// The value is stored as releaseConnection. Passing false leaves connections open after
		/// each call, which is what BeginTransactionInContext does, and passing true lets
		/// ReleaseConnection close them.
		/// </summary>
		public void SetKeepConnectionOpen(bool value) {
			releaseConnection = value;
		}

		public IdentifierQuoter GetIdentifierQuoter() {
			return quoter;
		}

		public string GetConnectionString() {
			return connectionString;
		}

		public void SetOutputPath(string path) {
			outputPath = path;
		}

		/// <summary>
		/// The three sets are kept by reference and only read later, when a statement is built.
		/// </summary>
		public void SetRecordFilterAndTypes(ColumnAliasSet record, ColumnAliasSet filter, ColumnAliasSet types) {
			this.record = record;
			paramTypes = types;
			filterOperators = filter;
		}

		public void SetRecordAndTypes(ColumnAliasSet record, ColumnAliasSet types) {
			this.SetRecordFilterAndTypes(record, (ColumnAliasSet)null, types);
		}

		public void SetColumnNameMap(ColumnAliasSet map) {
			columnNameMap = map;
		}

		public string GetDataSource() {
			return dataSource;
		}

		public string GetDatabaseName() {
			return databaseName;
		}

		public string GetUserName() {
			return userName;
		}

		public string GetUserPassword() {
			return userPassword;
		}

		/// <summary>
		/// ApplyCredentials copies these values onto the connection at the start of each call.
		/// </summary>
		public void SetCredentials(string dataSource, string databaseName, string userName, string userPassword) {
			this.dataSource = dataSource;
			this.databaseName = databaseName;
			this.userName = userName;
			this.userPassword = userPassword;
		}

		public int GetQueryMode() {
			return queryMode;
		}

		public void SetQueryMode(int mode) {
			queryMode = mode;
		}

		public int GetCommandTimeout() {
			return commandTimeout;
		}

		public void SetCommandTimeout(int timeout) {
			commandTimeout = timeout;
		}

		public void SetSkipRows(long value) {
			skipRows = value;
		}

		public void SetTakeRows(long value) {
			takeRows = value;
		}

		public void SetOutputEnabled(bool value) {
			outputEnabled = value;
		}

		/// <summary>
		/// Only clears the parameters queued on the command.
		/// </summary>
		public void CancelCommand() {
			command.ClearParameters();
		}

		public void AddParameter(string name, object value) {
			this.AddParameterInternal(1, name, value, GetDefaultInParamType(), this.GetDefaultParamSize());
		}

		public void AddParameterWithType(string name, object value, int type) {
			this.AddParameterInternal(1, name, value, type, this.GetDefaultParamSize());
		}

		public void AddParameterWithSize(string name, object value, int type, int size) {
			this.AddParameterInternal(1, name, value, type, size);
		}

		/// <summary>
		/// Queues the parameter on the current command. If a transaction is active, PrepareCommand
		/// copies it onto the transaction's command.
		/// </summary>
		public void AddParameterInternal(int direction, string name, object value, int type, int size) {
			QueryParameter parameter = new QueryParameter(direction, name, value, type, size);
			command.AddParameter(parameter);
		}

		/// <summary>
		/// For example, with query mode 2, "SELECT * FROM t" runs as a query, but " select ..."
		/// with a leading space runs as a non-query, because the text is not trimmed. A non-query
		/// returns a ReaderSequence that carries only "affectedrows".
		/// </summary>
		public SqliteCommandBase ExecuteStatement(RSBContext context, string query) {
			bool isQuery = this.GetQueryMode() == 0 || (this.GetQueryMode() == 2 && query.ToLower().StartsWith("select"));
			if (isQuery) {
				return CallQuery(context, query);
			}
			int affected = CallNonQuery(context, query);
			// The context is optional here. Output is pushed only when a context is given and
			// output is enabled.
			if (context != null && outputEnabled) {
				context.GetOutputItem().ClearAttrs(GetPrefixDb());
				context.SetOutput("affectedrows", affected.ToString());
				context.PushItem("Excecuted the query successfully. ", "Affected records: " + affected);
			}
			ReaderSequence result = new ReaderSequence();
			result.AddParameter("affectedrows", (object)affected);
			return result;
		}

		public virtual SqliteCommandBase ExecuteQuery(string query) {
			return CallQuery(null, query);
		}

		/// <summary>
		/// Runs the enforcement check first, then applies credentials and prepares the command.
		/// DbException and RSBException pass through unchanged, and any other failure is wrapped
		/// with the query text.
		/// </summary>
		public virtual SqliteCommandBase CallQuery(RSBContext context, string query) {
			if (IsParameterizedQueryEnforced(context)) {
				VerifyParameterized(query);
			}
			try {
				this.ApplyCredentials();
				this.PrepareCommand(connection, query, 1);
				return ReadResults(command, context);
			} catch (DbException) {
				throw;
			} catch (RSBException) {
				throw;
			} catch (Exception ex) {
				throw new SqliteUtilityException("query: " + query + ": " + GetErrorMessage(ex));
			} finally {
				// Without a context the open reader goes back to the caller, so its connection
				// stays open until the next call on this instance releases it.
				if (context != null) {
					this.ReleaseConnection();
				}
			}
		}

		public virtual int ExecuteNonQuery(string query) {
			return CallNonQuery(null, query);
		}

		/// <summary>
		/// Releases the connection in finally, so it is closed after success and after failure
		/// alike, as long as release is enabled.
		/// </summary>
		public virtual int CallNonQuery(RSBContext context, string query) {
			if (IsParameterizedQueryEnforced(context)) {
				VerifyParameterized(query);
			}
			try {
				this.ApplyCredentials();
				this.PrepareCommand(connection, query, 1);
				return command.RunNonQuery();
			} catch (DbException) {
				throw;
			} catch (RSBException) {
				throw;
			} catch (Exception ex) {
				throw new SqliteUtilityException("query: " + query + ": " + GetErrorMessage(ex));
			} finally {
				this.ReleaseConnection();
			}
		}

		public virtual void BeginTransaction2(string id) {
			BeginTransactionInContext((RSBContext)null, id);
		}

		/// <summary>
		/// An empty id is replaced by a new GUID, and an id already in the table throws. All
		/// failures, including the ones thrown here, are rethrown with a "beginTransaction: "
		/// prefix. The transaction's connection is kept open by turning off release for this
		/// instance.
		/// </summary>
		public virtual void BeginTransactionInContext(RSBContext context, string id) {
			try {
				this.RemoveExpiredTransactions();
				string newId = "";
				if (string.IsNullOrEmpty(id)) {
					newId = NewId();
				} else {
					TransactionEntry existing = (TransactionEntry)transactions.Get((object)id);
					if (existing != null) {
						throw new SqliteUtilityException("The transaction " + id + " is exsited.");
					}
					newId = id;
				}
				this.SetKeepConnectionOpen(false);
				if (transactions.Size() > maxTransactions) {
					throw new SqliteUtilityException("db: the size of transactions has matched the max size (" + maxTransactions + "), please end some transactions and try again.");
				}
				this.ApplyCredentials();
				connection.Open();
				IDbTransaction transaction = connection.GetConnection().BeginTransaction();
				// The entry is stored only when the connection state is non-zero after
				// BeginTransaction. Otherwise the call throws.
				if (connection.GetState() != 0) {
					transactions.Put((object)newId, (object)new TransactionEntry(connection, transactionTimeout, transaction));
					transactionId = newId;
					if (context != null && outputEnabled) {
						context.GetOutputItem().ClearAttrs(GetPrefixDb());
						context.SetOutput("transactionid", newId);
						context.PushItem("Save the transaction successfully.", "The transaction id is " + newId);
					}
				} else {
					throw new SqliteUtilityException("db: the connection has been closed before save the transaction status.");
				}
			} catch (Exception ex) {
				throw new SqliteUtilityException("beginTransaction: " + ex.Message);
			}
		}

		public virtual void EndTransaction(bool commit) {
			this.EndTransactionInContext((RSBContext)null, commit);
		}

		/// <summary>
		/// Acts only on the transaction named by transactionId. The connection field is replaced by
		/// the entry's connection so that ReleaseConnection acts on it. If commit or rollback
		/// throws, the entry stays in the table and transactionId stays set.
		/// </summary>
		public virtual void EndTransactionInContext(RSBContext context, bool commit) {
			TransactionEntry entry = (TransactionEntry)transactions.Get((object)transactionId);
			if (entry == null) {
				throw new SqliteUtilityException("The connection in transaction " + transactionId + " was not found.");
			}
			connection = entry.GetConnection();
			try {
				try {
					if (commit) {
						entry.GetTransaction().Commit();
					} else {
						entry.GetTransaction().Rollback();
					}
				} catch (Exception ex) {
					throw new SqliteUtilityException(ex.Message);
				}
			} finally {
				this.ReleaseConnection();
			}
			transactions.Remove(transactionId);
			if (context != null && outputEnabled) {
				context.GetOutputItem().ClearAttrs(GetPrefixDb());
				context.SetOutput("transactionid", transactionId);
				context.PushItem("End the transaction successfully.", "The transaction id is " + transactionId);
			}
			transactionId = null;
			// Sweeps out any other transactions whose time has run out.
			this.RemoveExpiredTransactions();
		}

		/// <summary>
		/// The SET list comes from newValues and the WHERE clause from the record, always using
		/// "=". BuildWhereClause runs first, so the WHERE parameters take the lower names: with
		/// record {id} and newValues {name}, the WHERE gets p1 and the assignment gets p2. The
		/// assignment parameters are still queued first.
		/// </summary>
		public int UpdateRows(RSBContext context, string tableName, ColumnAliasSet newValues, ColumnAliasSet types) {
			if (tableName == null) {
				throw new SqliteUtilityException("tableName can't be null.");
			}
			if (tableName == "") {
				throw new SqliteUtilityException("tableName can't be empty.");
			}
			if (newValues == null) {
				throw new SqliteUtilityException("new:* can't be null.");
			}
			tableName = quoter.QuoteIfNeeded(tableName);
			ArgumentList whereParameters = new ArgumentList();
			string where = BuildWhereClause(record, columnNameMap, (ColumnAliasSet)null, whereParameters);
			SqlBuilder assignments = new SqlBuilder();
			ReaderCursor keys = newValues.GetKeys();
			while (keys.MoveNext()) {
				string key = (string)keys.GetCurrent();
				string column = key;
				if (columnNameMap != null && columnNameMap.ContainsKey(column)) {
					column = (string)columnNameMap.Get((object)column);
				}
				string paramName = this.NextParameterName();
				column = quoter.QuoteIdentifier(column);
				if (assignments.GetLength() > 0) {
					assignments.Append(", ");
				}
				assignments.Append(column).Append(" = ").Append(this.GetPlaceholder(paramName));
				int type = GetDefaultInParamType();
				if (types != null && types.ContainsKey(key)) {
					type = (int)types.Get((object)key);
				}
				this.AddParameterWithType(paramName, this.GetConvertedValue(context, newValues, key, type), type);
			}
			for (int i = 0; i < whereParameters.Size(); i++) {
				QueryParameter parameter = (QueryParameter)whereParameters.Get(i);
				this.AddParameterWithSize(parameter.GetName(), parameter.GetValue(), parameter.GetSize(), parameter.GetScale());
			}
			SqlBuilder sql = new SqlBuilder();
			sql.Append("UPDATE ").Append(tableName).Append(" set ");
			sql.Append(assignments);
			// An empty WHERE clause, from a null or empty record, adds no WHERE, so every row in
			// the table is updated.
			if (where.Length > 0) {
				sql.Append(" WHERE ").Append(where).Append(" ");
			}
			int affected = CallNonQuery(context, sql.ToString());
			// Outputs the quoted table name and the affected count.
			if (outputEnabled) {
				context.GetOutputItem().ClearAttrs(GetPrefixDb());
				context.SetOutput("table", tableName);
				context.SetOutput("affectedrows", affected.ToString());
				context.PushItem("Updated Table: " + tableName.ToLower(), "Affected records: " + affected);
			}
			return affected;
		}

		/// <summary>
		/// Like UpdateRows, a null or empty record produces no WHERE clause and deletes every row
		/// in the table.
		/// </summary>
		public int DeleteRows(RSBContext context, string tableName) {
			if (tableName == null) {
				throw new SqliteUtilityException("tableName can't be null.");
			}
			if (tableName == "") {
				throw new SqliteUtilityException("tableName can't be empty.");
			}
			tableName = quoter.QuoteIfNeeded(tableName);
			SqlBuilder sql = new SqlBuilder();
			ArgumentList whereParameters = new ArgumentList();
			string where = BuildWhereClause(record, columnNameMap, (ColumnAliasSet)null, whereParameters);
			sql.Append("DELETE FROM ").Append(tableName);
			if (where != null && where != "") {
				sql.Append(" WHERE ").Append(where).Append(" ");
			}
			for (int i = 0; i < whereParameters.Size(); i++) {
				QueryParameter parameter = (QueryParameter)whereParameters.Get(i);
				this.AddParameterWithSize(parameter.GetName(), parameter.GetValue(), parameter.GetSize(), parameter.GetScale());
			}
			int deleted = CallNonQuery(context, sql.ToString());
			if (outputEnabled) {
				context.GetOutputItem().ClearAttrs(GetPrefixDb());
				context.SetOutput("table", tableName);
				context.SetOutput("rowsdeleted", deleted.ToString());
				context.PushItem("Table: " + tableName.ToLower(), "Affected records: " + deleted);
			}
			return deleted;
		}

		/// <summary>
		/// Passes an empty type set, and InsertRecord stores it as paramTypes, so every column uses
		/// the default type and any types set earlier are dropped.
		/// </summary>
		public int InsertCurrentRecord(RSBContext context, string tableName) {
			return InsertRecord(context, tableName, new ColumnAliasSet());
		}

		public int InsertRecord(RSBContext context, string tableName, ColumnAliasSet types) {
			if (tableName == null) {
				throw new SqliteUtilityException("tableName can't be null.");
			}
			if (tableName == "") {
				throw new SqliteUtilityException("tableName can't be empty.");
			}
			if (record == null) {
				throw new SqliteUtilityException("rec:* can't be null.");
			}
			// Overwrites the field, so this type set also applies to WHERE clauses built in later
			// calls.
			paramTypes = types;
			tableName = quoter.QuoteIfNeeded(tableName);
			SqlBuilder columns = new SqlBuilder();
			SqlBuilder values = new SqlBuilder();
			ReaderCursor keys = record.GetKeys();
			while (keys.MoveNext()) {
				string key = (string)keys.GetCurrent();
				string column = key;
				if (columnNameMap != null && columnNameMap.ContainsKey(column)) {
					column = (string)columnNameMap.Get((object)column);
				}
				string paramName = this.NextParameterName();
				column = quoter.QuoteIdentifier(column);
				if (columns.GetLength() > 0) {
					columns.Append(", ");
					values.Append(", ");
				}
				columns.Append(column);
				values.Append(this.GetPlaceholder(paramName)).Append(" ");
				int type = GetDefaultInParamType();
				if (paramTypes != null && paramTypes.ContainsKey(key)) {
					type = (int)paramTypes.Get((object)key);
				}
				this.AddParameterWithType(paramName, this.GetConvertedValue(context, record, key, type), type);
			}
			SqlBuilder sql = new SqlBuilder();
			sql.Append("INSERT INTO ").Append(tableName).Append(" (");
			sql.Append(columns).Append(") VALUES (").Append(values).Append(")");
			int inserted = CallNonQuery(context, sql.ToString());
			if (outputEnabled) {
				context.GetOutputItem().ClearAttrs(GetPrefixDb());
				context.SetOutput("table", tableName);
				context.SetOutput("rowsinserted", inserted.ToString());
				if (inserted > 0) {
					context.PushItem("Inserted in table: " + tableName.ToLower(), " New record was added.");
				} else {
					context.PushItem("Could not insert in table: " + tableName.ToLower(), "No new records were added.");
				}
			}
			return inserted;
		}

		/// <summary>
		/// In the column list, "*" ends the list, so ["a", "*", "b"] gives "a, *", and an empty
		/// array gives "*". A sort column written as "-name" sorts descending, while "+name" or a
		/// bare "name" sorts ascending.
		/// </summary>
		public void SelectRows(RSBContext context, string tableName, string[] columns, string[] sortColumns) {
			if (tableName == null) {
				throw new SqliteUtilityException("tableName can't be null.");
			}
			if (tableName == "") {
				throw new SqliteUtilityException("tableName can't be empty.");
			}
			tableName = quoter.QuoteIfNeeded(tableName);
			SqlBuilder columnList = new SqlBuilder();
			for (int i = 0; i < columns.Length; i++) {
				string column = columns[i].Trim();
				if (columnList.GetLength() > 0) {
					columnList.Append(", ");
				}
				if (column == "*") {
					columnList.Append("*");
					break;
				}
				columnList.Append(quoter.QuoteIdentifier(column));
			}
			string selected = columnList.GetLength() > 0 ? columnList.ToString() : "*";
			SqlBuilder order = new SqlBuilder();
			for (int i = 0; i < sortColumns.Length; i++) {
				if (order.GetLength() > 0) {
					order.Append(", ");
				}
				string column = sortColumns[i].Trim();
				string term;
				if (column.StartsWith("-")) {
					term = quoter.QuoteIdentifier(column.Substring(1)) + " DESC";
				} else if (column.StartsWith("+")) {
					term = quoter.QuoteIdentifier(column.Substring(1));
				} else {
					term = quoter.QuoteIdentifier(column);
				}
				order.Append(term);
			}
			string orderBy = order.ToString();
			ArgumentList whereParameters = new ArgumentList();
			string where = BuildWhereClause(record, columnNameMap, filterOperators, whereParameters);
			string sql = "SELECT " + selected + " FROM " + tableName;
			if (where.Length > 0) {
				sql = sql + " WHERE " + where;
			}
			if (order.GetLength() > 0) {
				sql = sql + " ORDER BY " + orderBy;
			}
			for (int i = 0; i < whereParameters.Size(); i++) {
				QueryParameter parameter = (QueryParameter)whereParameters.Get(i);
				this.AddParameterWithSize(parameter.GetName(), parameter.GetValue(), parameter.GetSize(), parameter.GetScale());
			}
			// The rows reach the context through CallQuery, and the returned reader is not used.
			CallQuery(context, sql);
		}

		/// <summary>
		/// Prepares the command with empty text and hands the connection to OnRawCalling. It then
		/// releases the connection even if the hook throws.
		/// </summary>
		public virtual void CallRaw(RSBContext context, string name, object[] args) {
			try {
				this.ApplyCredentials();
				this.PrepareCommand(connection, "", 1);
				OnRawCalling(context, name, connection, args);
			} catch (DbException) {
				throw;
			} catch (RSBException) {
				throw;
			} catch (Exception ex) {
				throw new SqliteUtilityException("List: " + name + ": " + GetErrorMessage(ex));
			} finally {
				this.ReleaseConnection();
			}
		}

		/// <summary>
		/// The default does nothing. Derived classes supply the behaviour for CallRaw.
		/// </summary>
		protected internal virtual void OnRawCalling(RSBContext context, string name, IConnectionHost connection, object[] args) {
		}

		/// <summary>
		/// Derived classes can override these defaults, which are used wherever no type or size is
		/// given.
		/// </summary>
		public virtual int GetDefaultInParamType() {
			return 1;
		}

		public virtual int GetDefaultOutParamType() {
			return 1;
		}

		public virtual int GetDefaultParamSize() {
			return -1;
		}

		/// <summary>
		/// Type codes 4, 7, 10, 11 and 12 treat the value as a file path and return the file's
		/// bytes. Codes 5 and 8 parse a date and time, and code 9 parses only "HH:mm:ss". For codes
		/// 5, 8 and 9 an empty string is returned as "". Any other code passes the string through
		/// unchanged.
		/// </summary>
		public object ConvertParameterValue(RSBContext context, string value, int type) {
			switch (type) {
			case 4:
			case 7:
			case 10:
			case 11:
			case 12:
				return ReadFile(context, value);
			case 5:
			case 8:
				if (value == "") {
					return "";
				}
				try {
					foreach (string format in DateFormats) {
						try {
							return DateTime.ParseExact(value, format, CultureInfo.InvariantCulture);
						} catch (Exception) {
						}
					}
					// This last attempt uses the current culture. If it fails, the outer catch
					// turns the failure into the date format error.
					return DateTime.Parse(value);
				} catch (Exception) {
					throw new SqliteUtilityException("The value is not a valid datetime format.");
				}
			case 9:
				if (value == "") {
					return "";
				}
				try {
					return DateTime.ParseExact(value, "HH:mm:ss", CultureInfo.InvariantCulture);
				} catch (Exception) {
					throw new SqliteUtilityException("The value is not a valid datetime format.");
				}
			default:
				return value;
			}
		}

		/// <summary>
		/// The stored value is cast to string, so a value that is not a string throws
		/// InvalidCastException before any conversion.
		/// </summary>
		private object GetConvertedValue(RSBContext context, ColumnAliasSet values, string key, int type) {
			return ConvertParameterValue(context, (string)values.Get((object)key), type);
		}

		/// <summary>
		/// For example, if paramIndex is 3, this returns "p3" and leaves 4 for the next call.
		/// </summary>
		private string NextParameterName() {
			string prefix = "p";
			int index = paramIndex;
			paramIndex = index + 1;
			return prefix + index;
		}

		private string GetPlaceholder(string paramName) {
			string prefix = this.GetConnectionString();
			if (prefix == null || prefix == "") {
				return "?";
			}
			return prefix + paramName;
		}

		/// <summary>
		/// Builds one "column op placeholder " term for each key and joins the terms with "AND ".
		/// For example, keys id and name give id = ? AND name = ?, with quoting by the
		/// IdentifierQuoter. Unlike insert and update values, the values are queued raw, without
		/// ConvertParameterValue, and take their types from paramTypes.
		/// </summary>
		private string BuildWhereClause(ColumnAliasSet values, ColumnAliasSet nameMap, ColumnAliasSet operators, ArgumentList parameters) {
			if (values == null) {
				return "";
			}
			SqlBuilder where = new SqlBuilder();
			ReaderCursor keys = values.GetKeys();
			while (keys.MoveNext()) {
				string key = (string)keys.GetCurrent();
				string op = "=";
				if (operators != null) {
					if (operators.ContainsKey(key)) {
						op = (string)operators.Get((object)key);
					}
				}
				if (op != null && !IsAllowedOperator(op)) {
					throw new SqliteUtilityException("The comparison operator '" + op + "' is not supported.");
				}
				string column = key;
				if (nameMap != null && nameMap.ContainsKey(column)) {
					column = (string)nameMap.Get((object)column);
				}
				column = quoter.QuoteIdentifier(column);
				// Each term already ends with a space, so "AND " needs no space in front of it.
				if (where.GetLength() > 0) {
					where.Append("AND ");
				}
				string paramName = this.NextParameterName();
				where.Append(column).Append(" ").Append(op).Append(" ").Append(this.GetPlaceholder(paramName)).Append(" ");
				int type = GetDefaultInParamType();
				if (paramTypes != null && paramTypes.ContainsKey(key)) {
					type = (int)paramTypes.Get((object)key);
				}
				parameters.Add(new QueryParameter(1, paramName, values.Get((object)key), type, -1));
			}
			return where.ToString();
		}

		/// <summary>
		/// Matches the whole trimmed operator against the list, so combined text such as "= 1 OR 1"
		/// is rejected.
		/// </summary>
		private static bool IsAllowedOperator(string op) {
			string trimmed = op.Trim();
			foreach (string allowed in AllowedOperators) {
				if (string.Equals(trimmed, allowed, StringComparison.OrdinalIgnoreCase)) {
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Closes only when release is enabled and the state is non-zero. It then replaces the
		/// command with a fresh one, so every parameter queued for the finished call is dropped.
		/// </summary>
		protected internal virtual void ReleaseConnection() {
			if (releaseConnection && connection != null && connection.GetState() != 0) {
				try {
					connection.Close();
					command.ReleaseCommand();
					command = connection.CreateCommand();
				} catch (Exception ex) {
					throw new SqliteUtilityException("db: " + GetErrorMessage(ex));
				}
			}
		}

		/// <summary>
		/// As written, dataSource goes to SetProvider and databaseName goes to SetDataSource.
		/// </summary>
		private void ApplyCredentials() {
			connection.SetProvider(GetDataSource());
			connection.SetDataSource(this.GetDatabaseName());
			connection.SetUserId(GetUserName());
			connection.SetPassword(this.GetUserPassword());
		}

		/// <summary>
		/// Returns the existing connection, or creates one without storing it. The constructor is
		/// what stores the result.
		/// </summary>
		public IConnectionHost GetOrCreateConnection() {
			if (connection == null) {
				return CreateConnection();
			}
			return connection;
		}

		/// <summary>
		/// Falls back in order: the exception's own message, then the inner exception's message,
		/// then the type name with the stack trace.
		/// </summary>
		private static string GetErrorMessage(Exception ex) {
			if (ex.Message != null && ex.Message.Length > 0) {
				return ex.Message;
			}
			if (ex.InnerException != null && ex.InnerException.Message != null && ex.InnerException.Message.Length > 0) {
				return ex.InnerException.Message;
			}
			if (ex != null && ex.GetType() != null) {
				return ex.GetType().Name + ": " + ex.StackTrace;
			}
			return ex.ToString();
		}

		/// <summary>
		/// With a transaction active, the entry's connection must report state 1. A new command is
		/// created on that connection, every queued parameter is copied onto it, and it is bound to
		/// the transaction and replaces the shared command. The target is then opened if its state
		/// is 0 before the text, type and timeout are set.
		/// </summary>
		private void PrepareCommand(IConnectionHost target, string text, int commandType) {
			if (!string.IsNullOrEmpty(transactionId)) {
				TransactionEntry entry = (TransactionEntry)transactions.Get((object)transactionId);
				if (entry == null) {
					throw new SqliteUtilityException("The connection in transaction " + transactionId + " was not found.");
				}
				target = entry.GetConnection();
				if (target.GetState() != 1) {
					throw new SqliteUtilityException("The connection in transaction " + transactionId + " is closed.");
				}
				DbCommandBase transactionCommand = target.CreateCommand();
				for (int i = 0; i < command.GetParameterCount(); i++) {
					transactionCommand.AddParameter(command.GetParameter(i));
				}
				command = transactionCommand;
				command.SetTransaction(entry.GetTransaction());
			}
			if (target != null) {
				if (target.GetState() == 0) {
					target.Open();
				}
				command.SetCommandText(text);
				command.SetCommandType(commandType);
				command.SetTimeout(this.GetCommandTimeout());
			}
		}

		/// <summary>
		/// With no context, the open reader goes back to the caller unread. Otherwise column names
		/// lose their spaces and are lowercased, so "Order Id" becomes "orderid" before
		/// ToOutputName. Each result set reached through AdvanceChild gets its own skip and take,
		/// and only the first pushed row outputs the column types.
		/// </summary>
		private SqliteCommandBase ReadResults(DbCommandBase cmd, RSBContext context) {
			long skip = skipRows;
			long take = takeRows;
			SqliteCommandBase reader = cmd.ExecuteQuery();
			if (context == null) {
				return reader;
			}
			if (reader != null) {
				try {
					int count = reader.GetFieldCount() < 0 ? 0 : reader.GetFieldCount();
					string[] names = new string[count];
					for (int n = 0; n < count; n++) {
						names[n] = reader.GetColumnName(n).Replace(" ", "").ToLower();
						if ("" == names[n]) {
							names[n] = "column" + count;
						}
						names[n] = InputHelper.ToOutputName(names[n]);
					}
					bool first = true;
					do {
						for (int skipped = 0; skipped < skip && reader.Read(); skipped++) {
						}
						// A take of -1 reads every row.
						for (int row = 0; (take == -1L || row < take) && !reader.IsClosed() && reader.Read(); row++) {
							if (cmd.GetCommandType() == 4) {
								context.SetOutput("sp:isreturnitem", "false");
								string parameterName = reader.GetCommandText();
								if (parameterName != null) {
									context.SetOutput("sp:parametername", parameterName);
								}
							}
							this.PushRow(context, reader, names, (string)null, (string)null, first);
							first = false;
						}
					} while (reader.AdvanceChild());
					// With output disabled, the method returns at this point, after the finally
					// has closed the reader, so the output-parameter steps below are skipped.
					if (!outputEnabled) {
						return reader;
					}
				} finally {
					reader.Close();
				}
				// For command types 4 and 5, output parameters are filled after the reader is
				// closed and are then written to the context.
				if (cmd.GetCommandType() == 4 || cmd.GetCommandType() == 5) {
					cmd.FillOutputParams(cmd.command, reader);
				}
				if (reader.IsBound()) {
					if (cmd.GetCommandType() == 4 || cmd.GetCommandType() == 5) {
						for (int n = 0; n < reader.GetParameterCount(); n++) {
							context.SetOutput(reader.GetParameterName(n), this.FormatValue(reader.GetParameterValue(n)));
						}
						context.SetOutput("sp:isreturnitem", "true");
						context.PushItem("Stored Procedure call.", "Succesfully executed Stored Procedure " + cmd.GetCommandText());
					}
				}
			}
			return reader;
		}

		private static string NewId() {
			return Guid.NewGuid().ToString();
		}

		/// <summary>
		/// Only byte[] values are written. For any other value it returns null, and the caller then
		/// outputs the value as text. Example: the path "out/" becomes "out", the directory
		/// separator and a new GUID.
		/// </summary>
		private string WriteBlob(RSBContext context, SqliteCommandBase reader, string column, object value) {
			if (!(value is byte[])) {
				return null;
			}
			byte[] data = (byte[])value;
			try {
				// This call is inside the try, so a missing file service is also reported as the
				// output path not being found.
				RSBFileService files = GetFileService(context);
				string path = outputPath;
				if (path.EndsWith("\\") || path.EndsWith("/")) {
					path = path.Substring(0, path.Length - 1);
				}
				path = path + System.IO.Path.DirectorySeparatorChar + NewId();
				DataStream stream = (DataStream)files.OpenWrite(path, "w", true);
				stream.Write(data);
				stream.Close();
				return path;
			} catch (Exception) {
				throw new SqliteUtilityException("The output path '" + outputPath + "' can't be found.");
			}
		}

		/// <summary>
		/// Pushes one output item per row. The title defaults to the first column's formatted
		/// value. A column whose value cannot be read is output as null, and byte arrays go to
		/// files when an output path is set.
		/// </summary>
		private void PushRow(RSBContext context, SqliteCommandBase reader, string[] names, string title, string description, bool includeTypes) {
			context.GetOutputItem().ClearAttrs(GetPrefixDb());
			for (int c = 0; c < names.Length; c++) {
				string column = reader.GetColumnName(c);
				object value = null;
				try {
					value = reader.GetColumnValue(c);
				} catch (Exception) {
				}
				if (title == null && c == 0) {
					title = this.FormatValue(value);
				}
				string blobPath = null;
				if (outputPath != null && outputPath != "") {
					blobPath = WriteBlob(context, reader, column, value);
				}
				if (blobPath == null) {
					context.SetOutput(names[c], this.FormatValue(value));
				} else {
					context.SetOutput(GetPrefixDbBlob() + ":" + names[c], blobPath);
				}
				if (includeTypes) {
					context.SetOutput(names[c] + "@type", reader.GetColumnTypeName(c));
				}
			}
			context.PushItem(title, description);
		}

		/// <summary>
		/// Null and DBNull become null, DateTime uses the sortable "s" pattern
		/// (yyyy-MM-ddTHH:mm:ss), and byte arrays become a fixed marker instead of their contents.
		/// </summary>
		private string FormatValue(object value) {
			if (value == null || value is DBNull) {
				return null;
			}
			if (value is DateTime) {
				return ((DateTime)value).ToString("s");
			}
			if (value is byte[]) {
				return "(Binary Data)";
			}
			return value.ToString();
		}

		/// <summary>
		/// Allocates a buffer of the stream's reported length and reads until Read returns 0. The
		/// file service is fetched outside the try, so its own error message is kept rather than
		/// replaced by the file error.
		/// </summary>
		private static byte[] ReadFile(RSBContext context, string path) {
			RSBFileService files = GetFileService(context);
			try {
				DataStream stream = (DataStream)files.Open(path, "r", false);
				int length = stream.GetLength();
				byte[] data = new byte[length];
				int offset = 0;
				int read;
				while ((read = stream.Read(data, offset, length - offset)) > 0) {
					offset += read;
				}
				stream.Close();
				return data;
			} catch (Exception) {
				throw new SqliteUtilityException("The file '" + path + "' can't be read.");
			}
		}

		/// <summary>
		/// Looks up the "file.service" service on the context and throws if it is absent.
		/// </summary>
		private static RSBFileService GetFileService(RSBContext context) {
			RSBFileService service = (RSBFileService)(object)context.GetService("file.service");
			if (service == null) {
				throw new SqliteUtilityException("The Service 'file.service' can not be found.");
			}
			return service;
		}

		/// <summary>
		/// Each expired entry is rolled back and its connection closed, with errors from either
		/// step ignored, and it is then removed from the shared table.
		/// </summary>
		private void RemoveExpiredTransactions() {
			ReaderCursor keys = transactions.GetKeys();
			while (keys.MoveNext()) {
				object key = keys.GetCurrent();
				TransactionEntry entry = (TransactionEntry)transactions.Get(key);
				if (entry.IsFinished()) {
					try {
						entry.GetTransaction().Rollback();
					} catch (Exception) {
					}
					try {
						entry.GetConnection().Close();
					} catch (Exception) {
					}
					transactions.Remove(key);
				}
			}
		}

		/// <summary>
		/// The check applies only when the context input "enforceparameterizedquery" equals "true"
		/// in any case. A null context never enforces it, so ExecuteQuery and ExecuteNonQuery are
		/// not checked.
		/// </summary>
		private bool IsParameterizedQueryEnforced(RSBContext context) {
			if (context == null) {
				return false;
			}
			string value = context.GetInput("enforceparameterizedquery");
			return value != null && string.Equals(value, "true", StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>
		/// The exact, case-sensitive prefix "INSERT OR REPLACE INTO " is rewritten to "INSERT INTO
		/// " before parsing. Only SELECT, INSERT, UPDATE and DELETE statements can pass, and any
		/// other statement kind is rejected as unparsable.
		/// </summary>
		private static void VerifyParameterized(string query) {
			SqlSelectParser statement = null;
			string unparsable = "This query cannot be parsed for verification. Please set the EnforceParameterizedQuery option to false to execute this query.";
			if (query != null && query.StartsWith("INSERT OR REPLACE INTO ")) {
				query = "INSERT INTO " + query.Substring(23);
			}
			try {
				statement = NameSanitizer.ParseStatement(query).Command;
			} catch (Exception) {
				throw new SqliteUtilityException(unparsable);
			}
			string nonParameterized = "A non-parameterized query was detected. Please use a parameterized query or set the EnforceParameterizedQuery option to false.";
			if ((object)statement is SelectStatement) {
				if (!IsParameterizedCriteria(((SelectStatement)(object)statement).WhereClause)) {
					throw new SqliteUtilityException(nonParameterized);
				}
			} else if ((object)statement is DefaultInsertStatement) {
				if (!AreParameterizedColumns(((DefaultInsertStatement)(object)statement).Columns)) {
					throw new SqliteUtilityException(nonParameterized);
				}
			} else if ((object)statement is UpdateStatement) {
				if (!AreParameterizedColumns(((UpdateStatement)(object)statement).Columns)) {
					throw new SqliteUtilityException(nonParameterized);
				}
				if (!IsParameterizedCriteria(((UpdateStatement)(object)statement).WhereClause)) {
					throw new SqliteUtilityException(nonParameterized);
				}
			} else if ((object)statement is DeleteStatement) {
				if (!IsParameterizedCriteria(((DeleteStatement)(object)statement).WhereClause)) {
					throw new SqliteUtilityException(nonParameterized);
				}
			} else {
				throw new SqliteUtilityException(unparsable);
			}
		}

		/// <summary>
		/// A comparison fails only when its right token is not a name or parameter, is not NULL
		/// after IS or IS NOT, and is not of Identifier kind. Compound criteria check both sides,
		/// so one failing comparison anywhere in the tree rejects the query. A null clause or any
		/// other criteria type passes.
		/// </summary>
		private static bool IsParameterizedCriteria(Criteria criteria) {
			if ((object)criteria is BinaryExpression) {
				BinaryExpression binary = (BinaryExpression)(object)criteria;
				if (binary != null && binary.rightToken != null && !binary.rightToken.IsNameOrParameter()) {
					if ((binary.operatorText == "IS" || binary.operatorText == "IS NOT") && object.Equals(binary.rightToken, "NULL")) {
						return true;
					}
					if (binary.rightToken.Kind != TokenKind.Identifier) {
						return false;
					}
				}
			} else if ((object)criteria is CompoundCriteria) {
				CompoundCriteria compound = (CompoundCriteria)(object)criteria;
				if (!(IsParameterizedCriteria(compound.Left) && IsParameterizedCriteria(compound.Right))) {
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Each assigned value must be null or a name or parameter. A null list passes.
		/// </summary>
		private static bool AreParameterizedColumns(ItemList<ColumnAssignment> columns) {
			if (columns != null) {
				for (int i = 0; i < columns.Size(); i++) {
					ColumnAssignment item = columns.Get(i);
					if (!(item == null || item.Value == null || item.Value.IsNameOrParameter())) {
						return false;
					}
				}
			}
			return true;
		}

		/// <summary>
		/// Holds a transaction, its connection and an expiry time equal to the creation time plus
		/// the timeout units.
		/// </summary>
		internal sealed class TransactionEntry {
			private IConnectionHost connection;
			private DateTimeValue expiresAt;
			private IDbTransaction transaction;

			public TransactionEntry(IConnectionHost connection, int timeout, IDbTransaction transaction) {
				this.connection = connection;
				expiresAt = DateTimeValue.Create();
				expiresAt.AddUnits(timeout);
				this.transaction = transaction;
			}

			/// <summary>
			/// True once the current time is later than the stored expiry.
			/// </summary>
			public bool IsFinished() {
				return DateTimeValue.Create().CompareValues(expiresAt) > 0;
			}

			public IConnectionHost GetConnection() {
				return connection;
			}

			public IDbTransaction GetTransaction() {
				return transaction;
			}
		}
	}
}
