/*
 * Wraps one ADO.NET connection, chosen through a DatabaseDialect, in a stateful object that
 * prepares a command, queues typed parameters, runs the command and exposes the resulting reader.
 * QueryParameter normalizes each queued value to a CLR type that matches its DbType. At execution
 * the dialect maps that type and converts the value before a DbParameter is built. Callers must
 * call Open first, then PrepareCommand, PrepareStoredProcedure or UseCommand, then add parameters,
 * then ExecuteNonQuery or ExecuteReader, and finally read through Read and GetValue. The
 * connection, current command, reader, parameter list and transaction are all held in fields, so
 * one instance serves one statement at a time.
 */
using System;
using System.Data;
using System.Data.Common;

namespace FormulaEngine
{
    /// <summary>
    /// Generic Column Data.  This class is used for database and in-memory access.
    /// </summary>
    public class QueryParameter
    {
        /// <summary>
        /// Chosen by the caller; NormalizeValue uses it to decide how the value is parsed, and
        /// Execute passes it to the dialect's MapDbType.
        /// </summary>
        private DbType dbType;
        private object value;
        /// <summary>
        /// Stays null unless SetName is called; when it is set, Execute uses it instead of a
        /// generated positional name.
        /// </summary>
        private string name;

        /// <summary>
        /// The value is normalized once, here, so GetValue returns the converted object rather than
        /// the one passed in.
        /// </summary>
        public QueryParameter(DbType type, object value)
        {
            this.dbType = type;
            this.value = this.NormalizeValue(type, value);
        }

        /// <summary>
        /// Parses the value's ToString text into the CLR type that matches type, so "42" with Int32
        /// becomes the int 42 and "true" with Boolean becomes the int 1. Parsing follows the
        /// current culture's rules. Null stays null, and types not listed, such as String, pass
        /// through unchanged.
        /// </summary>
        private object NormalizeValue(DbType type, object value)
        {
            if (value == null)
                return null;

            try
            {
                switch (type)
                {
                    case DbType.UInt16:
                    case DbType.UInt32:
                        // UInt16 and UInt32 both return a uint at once instead of breaking out of
                        // the switch; negative or oversized text throws and falls to the catch.
                        return uint.Parse(value.ToString());

                    case DbType.UInt64:
                        value = ulong.Parse(value.ToString());
                        break;

                    case DbType.Boolean:
                        // Booleans are stored as the int 1 or 0, not as bool; PostgresProvider's
                        // ConvertParameterValue compares against that int 1.
                        value = bool.Parse(value.ToString()) ? 1 : 0;
                        break;

                    case DbType.Byte:
                    case DbType.SByte:
                    case DbType.Int16:
                    case DbType.Int32:
                        // A bool given for an integer type also becomes 1 or 0, because int.Parse
                        // would reject the text True or False. Every other value is parsed as an
                        // int, so even a Byte or Int16 parameter holds an int.
                        if (value is Boolean)
                            value = ((Boolean)value) ? 1 : 0;
                        else
                            value = int.Parse(value.ToString());
                        break;

                    case DbType.Int64:
                        value = long.Parse(value.ToString());
                        break;

                    case DbType.Single:
                        value = float.Parse(value.ToString());
                        break;

                    case DbType.Double:
                        value = double.Parse(value.ToString());
                        break;

                    case DbType.Decimal:
                        value = decimal.Parse(value.ToString());
                        break;

                    case DbType.DateTime:
                        value = DateTime.Parse(value.ToString());
                        break;

                    case DbType.Time:
                        value = TimeSpan.Parse(value.ToString());
                        break;
                }
            }
            catch (Exception)
            {
            }
            // When parsing throws, the catch leaves value as it was, so "abc" with Int32 is kept
            // as the string "abc" and sent to the database unconverted.
            return value;
        }

        public DbType GetDbType()
        {
            return this.dbType;
        }

        public object GetValue()
        {
            return value;
        }

        public string GetName()
        {
            return name;
        }

        public void SetName(string name)
        {
            this.name = name;
        }

        /// <summary>
        /// Null and the empty string both count as no name, and Execute then generates one.
        /// </summary>
        public bool HasName()
        {
            return name != null && name.Length > 0;
        }
    }

    /* Reader and Statement */
    public class DatabaseAccess
    {
        #region Variables
        /// <summary>
        /// Null until Open and again after Close; CheckOpen and IsClosed both test it.
        /// </summary>
        private DbConnection connection;
        /// <summary>
        /// Set only by ExecuteReader and cleared by CloseReader, which each execution and each
        /// command reset call first, so at most one reader is open.
        /// </summary>
        private DbDataReader reader;
        /// <summary>
        /// -1 means no non-query has completed since the last reset; ExecuteNonQuery stores the
        /// driver's count here.
        /// </summary>
        private int recordsAffected;
        private DbCommand command;
        private DatabaseDialect dialect;
        private string connectionString;
        private string providerName;
        /// <summary>
        /// Passed to ExecuteReader. ResetCommand sets it back to Default, so SetCommandBehavior
        /// must be called after the command is prepared.
        /// </summary>
        private CommandBehavior behavior = CommandBehavior.Default;
        /// <summary>
        /// Parameters for the next execution, in the order they were added; Execute binds them in
        /// that order and clears the list after a successful run.
        /// </summary>
        private ListWrapper<QueryParameter> parameters = new ListWrapper<QueryParameter>();
        /// <summary>
        /// True when the command came from UseCommand; ResetCommand then leaves it undisposed.
        /// </summary>
        private Boolean reusedCommand = false;
        /// <summary>
        /// Non-null from BeginTransaction until Commit, Rollback or Close.
        /// </summary>
        private DbTransaction transaction = null;
        #endregion

        #region Constructors

        /// <summary>
        /// Falls back to the SqliteData dialect kind when the provider name is not recognised.
        /// </summary>
        public DatabaseAccess(string dbType, string conString)
            : this(dbType, conString, DialectKind.SqliteData)
        {
        }

        /// <summary>
        /// dbType is a provider name; a null or empty value is replaced by the SQLite name in
        /// defaultProvider before the dialect is looked up.
        /// </summary>
        public DatabaseAccess(string dbType, string conString, DialectKind fallbackDbType)
        {
            if (conString == null)
                throw new InvalidOperationException("Connection string can not be null.");

            this.connectionString = conString;
            // Stores the name as passed, before the null or empty substitution below.
            this.providerName = dbType;

            // "Community.CsharpSqlite.SQLiteClient.SqliteConnection" is the default provider's class
            if (dbType == null || dbType.Length <= 0) dbType = defaultProvider;

            // If FromProviderName returns null for an unknown name, a dialect is built for
            // fallbackDbType and given the name that was passed in.
            this.dialect = DatabaseDialect.FromProviderName(dbType);

            if (this.dialect == null)
            {
                this.dialect = DatabaseDialect.CreateForKind(fallbackDbType);
                this.dialect.SetProviderName(dbType);
            }
        }
        #endregion

        #region Public Methods

        // gets the connection string used to establish the connection
        public string GetConnectionString()
        {
            return this.connectionString;
        }

        // gets a boolean value describing whether the connection is closed
        public bool IsClosed()
        {
            // An instance that was never opened counts as closed.
            return (this.connection == null) ? true : this.connection.State == ConnectionState.Closed;
        }

        // opens a connection to the database
        public void Open()
        {
            // Calling Open on an open instance does nothing.
            if (!this.IsClosed()) return;

            // The dialect creates the connection and may return it already open, hence the state
            // check before Open.
            this.connection = this.dialect.OpenConnection(this.connectionString);

            if (this.connection.State == ConnectionState.Closed)
                this.connection.Open();

            this.FinalizeOpen();
        }

        private void FinalizeOpen()
        {
            // The is test also matches SystemDataSqliteProvider, which derives from
            // SqliteProvider; every other dialect skips these settings.
            if (dialect == null || !(dialect is SqliteProvider))
                return;

            try
            {
                // One try covers all four statements, so a failure is swallowed and also skips the
                // statements after it.
                this.SimpleExec("PRAGMA journal_mode = OFF;");
                this.SimpleExec("PRAGMA synchronous = OFF;");
                this.SimpleExec("PRAGMA auto_vacuum = 1;");
                this.SimpleExec("PRAGMA count_changes = 0;");
            }
            catch (Exception) { }
        }

        // executes a non-query against the database
        private void SimpleExec(string query)
        {
            // PrepareCommand resets the reader, queued parameters and behavior, so this discards
            // anything a caller had staged.
            this.PrepareCommand(query, false);
            this.ExecuteNonQuery();
        }

        public void SetAutoCommit(bool autoCommit)
        {
            // Only false has an effect, and it starts a transaction; true neither commits nor ends
            // a transaction already in progress.
            if (!autoCommit)
                this.BeginTransaction();
        }

        public void Commit()
        {
            // Without an active transaction, Commit and Rollback do nothing.
            if (this.transaction != null)
            {
                this.transaction.Commit();
                this.transaction.Dispose();
                // Cleared so later Execute calls stop attaching it.
                this.transaction = null;
            }
        }

        public void Rollback()
        {
            if (this.transaction != null)
            {
                this.transaction.Rollback();
                this.transaction.Dispose();
                this.transaction = null;
            }
        }

        private void BeginTransaction()
        {
            this.CheckOpen();
            // The transaction is attached to every command in Execute until Commit, Rollback or Close disposes it.
            if (this.transaction != null)
                this.transaction.Dispose();
            // Replaces any earlier transaction, which was disposed just above rather than
            // committed.
            this.transaction = this.connection.BeginTransaction();
        }

        public void SetCommandBehavior(CommandBehavior cb)
        {
            // Applies only to the next ExecuteReader on the current command, since the next
            // ResetCommand restores Default.
            this.behavior = cb;
        }

        public void Close()
        {
            // Tears down the reader, command, connection and transaction in that order; each step
            // has its own catch, so a failure in one does not skip the later ones.
            this.CloseReader();

            try
            {
                // A command passed in through UseCommand is disposed here as well.
                if (this.command != null)
                {
                    this.command.Dispose();
                    this.command = null;
                }
            }
            catch (Exception) { }

            try
            {
                if (this.connection != null)
                {
                    this.connection.Close();
                    this.connection.Dispose();
                    this.connection = null;
                }
            }
            catch (Exception) { }

            try
            {
                if (this.transaction != null)
                {
                    this.transaction.Dispose();
                    this.transaction = null;
                }
            }
            catch (Exception) { }
        }
        #endregion

        #region Statements
        private void ResetCommand()
        {
            // Every Prepare and Use call passes through here, so a command can only be set up on
            // an open connection.
            this.CheckOpen();

            this.CloseReader();
            this.parameters.Clear();
            this.recordsAffected = -1;
            this.behavior = CommandBehavior.Default;

            // A command supplied through UseCommand is left undisposed.
            if (this.command != null && !this.reusedCommand)
                try
                {
                    this.command.Dispose(); // close prepared statement from previous operation
                }
                catch (Exception) { }
        }
        /// <summary>
        /// Replaces the current command with a new text command and marks it as owned, so the next
        /// reset disposes it.
        /// </summary>
        public void PrepareCommand(string query, bool lastInsertRowId)
        {
            this.ResetCommand();

            this.command = this.CreateCommand(query, lastInsertRowId);
            this.reusedCommand = false;
        }

        public void PrepareStoredProcedure(string query)
        {
            this.ResetCommand();

            this.command = this.CreateCommand(query, false);
            // Same as PrepareCommand, but the text is run as a stored procedure name.
            this.command.CommandType = CommandType.StoredProcedure;
            this.reusedCommand = false;
        }

        // reuse a command object 
        public void UseCommand(DbCommand cmd)
        {
            this.ResetCommand();

            // The caller's command is used as is; Execute still clears and refills its Parameters
            // collection and may attach the transaction.
            this.command = cmd;
            this.reusedCommand = true;
        }

        // creates a native database command based 
        public DbCommand CreateCommand(string query, bool lastInsertRowId)
        {
            DbCommand b = null;
            b = this.connection.CreateCommand();
            b.CommandText = query;
            return b;
        }

        // closes the reader
        public void CloseReader()
        {
            try
            {
                if (this.reader != null)                
                    this.reader.Close();
            }
            catch (Exception) { }
            finally
            {
                // Cleared in finally, so a failing Close still leaves no reader, and CheckReader
                // then rejects reads.
                this.reader = null;
            }
        }
        #endregion

        #region Params
        public void AddParameter(DbType type, object val)
        {
            // The value is normalized now, in the QueryParameter constructor, not at execution.
            this.parameters.Add(new QueryParameter(type, val));
        }

        public void AddQueryParameter(QueryParameter param)
        {
            this.parameters.Add(param);
        }

        #endregion

        #region Exec

        public void ExecuteNonQuery()
        {
            this.Execute(false);
        }

        public void ExecuteReader()
        {
            this.Execute(true);
        }

        public IDataReader GetDataReader()
        {
            this.CheckReader();
            return this.reader;
        }

        private void Execute(bool readerExec)
        {
            // Needs a prior Prepare or Use call; Close also sets the command to null.
            if (this.command == null)
                throw new InvalidOperationException("No prepared statement to execute.");

            string prefix = this.GetParameterPrefix();

            // map the list
            int j = 1;
            // Removes parameters from an earlier run of a reused command before binding.
            this.command.Parameters.Clear();
            if (this.transaction != null)
                this.command.Transaction = this.transaction;

            // Any open reader is closed first, and recordsAffected stays -1 unless this run
            // succeeds as a non-query.
            this.CloseReader();
            this.recordsAffected = -1;

            // Unnamed parameters take positional names from a counter that skips named ones: with
            // prefix @, an unnamed, a named id and another unnamed parameter become @p1, @id and
            // @p2.
            for (int i = 0; i < this.parameters.GetCount(); i++)
            {
                QueryParameter p = parameters.ElementAt(i);

                // The dialect may change the type, as OracleProvider turns Boolean into Int32, and
                // then converts the value for the mapped type.
                DbType outType = this.dialect.MapDbType(p.GetDbType());
                object val = this.dialect.ConvertParameterValue(p.GetValue(), outType);
                DbParameter np = this.command.CreateParameter();

                if (p.HasName())
                    np.ParameterName = prefix + p.GetName();
                else
                    np.ParameterName = prefix + "p" + j++;

                np.DbType = outType;
                // A null value, including one a dialect returned for an out-of-range date, is sent
                // as DBNull.
                np.Value = val == null ? DBNull.Value : val;
                this.command.Parameters.Add(np);
            }

            try
            {

                if (readerExec)
                    this.reader = this.command.ExecuteReader(behavior);
                else
                    this.recordsAffected = this.command.ExecuteNonQuery();
            }
            catch (Exception e)
            {
                // Driver exceptions are rethrown as a plain Exception that carries only the
                // simplified message; the original exception is not attached.
                throw new Exception(this.SimplifyException(e));
            }
            // Reached only on success, so after a throw the queued parameters stay in the list
            // until the next reset or run.
            this.parameters.Clear();
        }

        private string SimplifyException(Exception e)
        {
            // Replacement text is used only when the message is empty and the exception is one of
            // these two types; otherwise GeneralHelper builds the message.
            if (string.IsNullOrEmpty(e.Message))
            {
                if (e is DatabaseLockedException)
                    return "The database file is locked.";
                else
                    if (e is InternalErrorException)
                    return "Internal execution error occurred. Please check your log file.";
            }

            return GeneralHelper.GetExceptionMessage(e);
        }
        #endregion

        #region Misc

        // returns the field count for current reader
        public int GetFieldCount()
        {
            this.CheckReader();
            return reader.FieldCount;
        }

        internal DatabaseDialect GetProvider()
        {
            return this.dialect;
        }

        // moves the cursor to the next result row
        public bool Read()
        {
            // Every reader accessor throws through CheckReader unless the last execution was
            // ExecuteReader and no reset or close has happened since.
            this.CheckReader();
            return this.reader.Read();
        }

        // gets the column name at index i
        public string GetColumnName(int i)
        {
            this.CheckReader();
            return this.reader.GetName(i);
        }

        // gets the affected rows
        public int GetRecordsAffected()
        {
            // Returns -1 after a reader execution, a reset or a failed run.
            return this.recordsAffected;
        }

        // gets the value at column index i
        public object GetValue(int i)
        {
            this.CheckReader();
            return this.reader.GetValue(i);
        }

        public string FormatIdentifier(string name)
        {
            return dialect.GetDialectSettings().FormatName(name);
        }

        public string BuildSql(NameResolver statement)
        {
            // Each dialect builds the final SQL from the statement and adds its own paging where
            // it overrides FormatSqlValue.
            return dialect.FormatSqlValue(statement);
        }

        public string GetSqlType(string type, int length)
        {
            // Passes 6 as the precision, which reaches the dialect only for decimal types.
            return this.MapTypeName(type, length, 6);
        }

        public string GetColumnSqlType(ColumnItem column)
        {
            // The column's type name is resolved to a CLR type and then to a DbType, which decides
            // which column properties are parsed.
            DbType t = DataTypes.ToDbType(DataTypes.ResolveType(column.GetDataType()));

            switch (t)
            {
                case DbType.Decimal:
                case DbType.Double:
                case DbType.Int16:
                case DbType.Int32:
                case DbType.Int64:
                case DbType.UInt16:
                case DbType.UInt32:
                case DbType.UInt64:
                    // Numeric types parse precision and scale from the column's strings; a null or
                    // non-numeric string makes int.Parse throw.
                    int t1 = int.Parse(column.GetPrecision());
                    int t2 = int.Parse(column.GetScale());
                    return this.MapTypeName(column.GetDataType(), t1, t2);

                default:
                    // Other types read the column's default value as an integer length and pass
                    // 255 as precision, which MapTypeName uses only for decimals.
                    int t3 = int.Parse(column.GetDefaultValue());
                    return this.MapTypeName(column.GetDataType(), t3, 255);
            }
        }

        // interprets a db type
        public string MapTypeName(string type, int length, int precision)
        {
            // A null or empty type name is treated as the name string.
            if (type == null || type.Length <= 0)
                type = "string";

            // Each resolved CLR type selects one dialect method. For SqlServerProvider, byte gives
            // tinyint, bool bit, int int, long bigint, double float, DateTime datetime and
            // TimeSpan time, and any other type gives an nvarchar sized by length.
            Type generalType = DataTypes.ResolveType(type);

            if (generalType == typeof(byte))
            {
                return this.dialect.GetIdentitySql();
            }
            else
                if (generalType == typeof(bool))
                {
                    return this.dialect.GetLastInsertIdSql();
                }
                else
                    if (generalType == typeof(int))
                    {
                        return this.dialect.GetRowLimitSql();
                    }
                    else
                        if (generalType == typeof(long))
                        {
                            return this.dialect.GetBooleanLiteral();
                        }
                        else
                            if (generalType == typeof(double))
                            {
                                return this.dialect.GetCurrentDateSql();
                            }
                            else
                                if (generalType == typeof(DateTime))
                                {
                                    return this.dialect.GetStringConcatSql();
                                }
                                else
                                    if (generalType == typeof(decimal))
                                    {
                                        // Only this branch uses both numbers: a type resolving to
                                        // decimal that comes through GetSqlType with length 18
                                        // calls GetDecimalTypeName(18, 6).
                                        return this.dialect.GetDecimalTypeName(length, precision);
                                    }
                                    else
                                        if (generalType == typeof(TimeSpan))
                                        {
                                            return this.dialect.GetNullSql();
                                        }
                                        else
                                        {
                                            // Strings and any type not matched above end here,
                                            // sized by length.
                                            return this.dialect.GetTypeNameForLength(length);
                                        }
        }

        // returns a string[] with all the tables in the database
        public string[] GetTables()
        {
            string[] j = DatabaseHelper.GetTableNames(connection);
            return j;
        }

        // gets the database parameter prefix for building statements
        public string GetParameterPrefix()
        {
            // Execute uses this to build parameter names; OracleProvider returns : and
            // PostgresProvider returns @.
            return this.dialect.GetParameterPrefix();
        }

        public string BuildRenameSql(string name, string desiredName)
        {
            // Returns the dialect's BuildPagingSql output, which for the dialects in this program
            // is a table rename statement, such as sp_rename for SQL Server or ALTER TABLE ...
            // RENAME TO for SQLite; OleDbProvider throws instead.
            return this.dialect.BuildPagingSql(name, desiredName);
        }

        public bool SupportsSchemaQuery()
        {
            // Answers with the dialect's SupportsBooleanLiterals, which SqliteProvider overrides
            // to return true.
            return this.dialect.SupportsBooleanLiterals();
        }

        public bool SupportsRowLimit()
        {
            // Answers with the dialect's SupportsDefaultValues, which SqliteProvider overrides to
            // return false.
            return this.dialect.SupportsDefaultValues();
        }

        #endregion

        #region Privates Methods

        private void CheckOpen()
        {
            if (this.connection == null)
                throw new InvalidOperationException("You cannot operate on a JavaDb before opening it.");
        }

        private void CheckReader()
        {
            if (this.reader == null)
                throw new InvalidOperationException("No result set is currently available.");
        }
        #endregion

        /// <summary>
        /// Public, non-readonly static defaults shared by every instance.
        /// </summary>
        public static DbType DefaultStringType = DbType.String;
        public static DbType DefaultIntType = DbType.Int32;
        public static DbType DefaultDoubleType = DbType.Double;
        public static DbType DefaultLongType = DbType.Int64;
        public static DbType DefaultDateTimeType = DbType.DateTime;
        public static DbType DefaultDecimalType = DbType.Decimal;
        public static DbType DefaultTimeType = DbType.Time;

        /// <summary>
        /// Used by the constructor when no provider name is given, so FromProviderName receives the
        /// SQLite provider's name.
        /// </summary>
        private static string defaultProvider = SqliteProvider.SqliteAssemblyName;
    }
}
