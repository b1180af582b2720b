// Stand-in for the ADO.NET client of the managed C# SQLite port (Community.CsharpSqlite.SQLiteClient),
// which neither NuGet nor Debian serves. Only the members the SqliteOps layer calls; the work is handed
// on to System.Data.SQLite (NuGet), which runs the same SQLite engine. Connection strings of the port's
// forms ("Version=3,uri=file:PATH", "data source=file:PATH") open the file PATH.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SQLite;

namespace Community.CsharpSqlite.SQLiteClient
{
    public sealed class SqliteConnection : DbConnection
    {
        private SQLiteConnection inner = new SQLiteConnection();
        private string connectionString = "";

        public SqliteConnection() { }
        public SqliteConnection(string connectionString) { ConnectionString = connectionString; }

        public override string ConnectionString
        {
            get { return connectionString; }
            set
            {
                connectionString = value;
                inner.ConnectionString = value.Replace("Version=3,uri=file:", "Data Source=").Replace("data source=file:", "Data Source=");
            }
        }

        internal SQLiteConnection Inner { get { return inner; } }
        public override string Database { get { return inner.Database; } }
        public override string DataSource { get { return inner.DataSource; } }
        public override string ServerVersion { get { return inner.ServerVersion; } }
        public override ConnectionState State { get { return inner.State; } }
        public override void ChangeDatabase(string databaseName) { inner.ChangeDatabase(databaseName); }
        public override void Open() { inner.Open(); }
        public override void Close() { inner.Close(); }
        public override DataTable GetSchema(string collectionName) { return GetSchema(collectionName, null); }

        /// <summary>
        /// The port's own collections: "tables" and "views" are rows of sqlite_master (type, name,
        /// tbl_name, rootpage, sql), "columns" the table_info rows (cid, name, type, notnull,
        /// dflt_value, pk) of the table named first; the name restriction may be in brackets.
        /// </summary>
        public override DataTable GetSchema(string collectionName, string[] restrictionValues)
        {
            string kind = collectionName.ToLowerInvariant();
            object name = restrictionValues != null && restrictionValues.Length > 0 && restrictionValues[0] != null ? (object)restrictionValues[0].Trim('[', ']') : DBNull.Value;
            SQLiteCommand command = inner.CreateCommand();
            if (kind == "tables" || kind == "views")
                command.CommandText = "SELECT type, name, tbl_name, rootpage, sql FROM sqlite_master WHERE (name = @name OR @name IS NULL) AND type = @type ORDER BY name";
            else if (kind == "columns")
                command.CommandText = "SELECT * FROM pragma_table_info(@name)";
            else
                return inner.GetSchema(collectionName, restrictionValues);
            command.Parameters.AddWithValue("@name", name);
            command.Parameters.AddWithValue("@type", kind == "tables" ? "table" : "view");
            DataTable table = new DataTable(collectionName);
            using (DbDataReader reader = command.ExecuteReader()) table.Load(reader);
            return table;
        }
        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel) { return inner.BeginTransaction(isolationLevel); }
        protected override DbCommand CreateDbCommand() { return new SqliteCommand(this); }
    }

    public partial class SqliteCommand : DbCommand
    {
        private SqliteConnection connection;
        private SqliteParameterCollection parameters = new SqliteParameterCollection();

        public SqliteCommand() : this(null) { }

        public SqliteCommand(SqliteConnection connection)
        {
            this.connection = connection;
            CommandType = CommandType.Text;
        }

        public override string CommandText { get; set; }
        public override int CommandTimeout { get; set; }
        public override CommandType CommandType { get; set; }
        public override UpdateRowSource UpdatedRowSource { get; set; }
        public override bool DesignTimeVisible { get; set; }
        protected override DbConnection DbConnection { get { return connection; } set { connection = (SqliteConnection)value; } }
        protected override DbParameterCollection DbParameterCollection { get { return parameters; } }
        protected override DbTransaction DbTransaction { get; set; }
        public override void Cancel() { }
        public override void Prepare() { }
        protected override DbParameter CreateDbParameter() { return new SqliteParameter(); }
        public override int ExecuteNonQuery() { return ToNative().ExecuteNonQuery(); }
        public override object ExecuteScalar() { return ToNative().ExecuteScalar(); }
        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior) { return ToNative().ExecuteReader(behavior); }

        /// <summary>
        /// The same statement as a System.Data.SQLite command on the same connection.
        /// </summary>
        private SQLiteCommand ToNative()
        {
            SQLiteCommand command = connection.Inner.CreateCommand();
            command.CommandText = CommandText;
            command.CommandType = CommandType;
            command.CommandTimeout = CommandTimeout;
            command.Transaction = DbTransaction as SQLiteTransaction;
            foreach (SqliteParameter p in parameters)
            {
                SQLiteParameter native = new SQLiteParameter(p.ParameterName, p.DbType);
                native.Direction = p.Direction;
                native.Value = p.Value;
                command.Parameters.Add(native);
            }
            return command;
        }
    }

    public sealed class SqliteParameter : DbParameter
    {
        public SqliteParameter()
        {
        }

        public SqliteParameter(string name, DbType type)
        {
            ParameterName = name;
            DbType = type;
        }

        public override DbType DbType { get; set; }
        public override ParameterDirection Direction { get; set; } = ParameterDirection.Input;
        public override bool IsNullable { get; set; }
        public override string ParameterName { get; set; }
        public override int Size { get; set; }
        public override string SourceColumn { get; set; }
        public override bool SourceColumnNullMapping { get; set; }
        public override object Value { get; set; }
        public override void ResetDbType() { DbType = DbType.String; }
    }

    public partial class SqliteParameterCollection : DbParameterCollection
    {
        private List<DbParameter> items = new List<DbParameter>();

        public override int Count { get { return items.Count; } }
        public override object SyncRoot { get { return items; } }
        public override int Add(object value) { items.Add((DbParameter)value); return items.Count - 1; }
        public override void AddRange(Array values) { foreach (object value in values) Add(value); }
        public override void Clear() { items.Clear(); }
        public override bool Contains(object value) { return items.Contains((DbParameter)value); }
        public override bool Contains(string value) { return IndexOf(value) != -1; }
        public override void CopyTo(Array array, int index) { ((ICollection)items).CopyTo(array, index); }
        public override IEnumerator GetEnumerator() { return items.GetEnumerator(); }
        public override int IndexOf(object value) { return items.IndexOf((DbParameter)value); }
        public override int IndexOf(string parameterName) { return items.FindIndex(p => p.ParameterName == parameterName); }
        public override void Insert(int index, object value) { items.Insert(index, (DbParameter)value); }
        public override void Remove(object value) { items.Remove((DbParameter)value); }
        public override void RemoveAt(int index) { items.RemoveAt(index); }
        public override void RemoveAt(string parameterName) { items.RemoveAt(IndexOf(parameterName)); }
        protected override DbParameter GetParameter(int index) { return items[index]; }
        protected override DbParameter GetParameter(string parameterName) { return items[IndexOf(parameterName)]; }
        protected override void SetParameter(int index, DbParameter value) { items[index] = value; }
        protected override void SetParameter(string parameterName, DbParameter value) { items[IndexOf(parameterName)] = value; }
    }
}
