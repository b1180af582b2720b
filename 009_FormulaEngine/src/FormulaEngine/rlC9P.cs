/*
 * Defines the database dialects that DatabaseAccess chooses from. Each DatabaseDialect subclass
 * supplies one provider's column type names, identifier quoting, parameter prefix, parameter value
 * conversion, rename statement and paging SQL. OracleClientProvider, SystemDataSqliteProvider,
 * JetOleDbProvider and MySqlAnsiProvider inherit a parent's behaviour and change only the provider
 * name, quoting or type sizes. SQL Server and OleDb share the nested TOP query in
 * BuildPagedSelect, the MySql variants share Oracle's RENAME TABLE builder, and Oracle and
 * PostgreSQL append OFFSET and FETCH or LIMIT clauses. Each CloneDialect returns a new instance of
 * its own class.
 */
using System;
using System.Data;
using System.Text;

namespace FormulaEngine
{
    /// <summary>
    /// This class is used for SQL connectivity.
    /// </summary>
    internal sealed class SqlServerProvider : DatabaseDialect
    {
        #region Properties
        public static string AssemblyName = "System.Data.SqlClient";
        /// <summary>
        /// Upper bound that ConvertParameterValue applies to date parameters.
        /// </summary>
        public static DateTime MaxDate = new DateTime(9999, 12, 31, 23, 59, 59, 0);
        /// <summary>
        /// The lower bound is noon on 1 January 1753, so 08:00 on that same day is also out of
        /// range.
        /// </summary>
        public static DateTime MinDate = new DateTime(1753, 1, 1, 12, 0, 0, 0);
        #endregion

        #region Public Methods
        /// <summary>
        /// MapTypeName in DatabaseAccess uses this and the Get methods below as column type names:
        /// this one for DateTime, GetCurrentDateSql for double, GetBooleanLiteral for long,
        /// GetNullSql for TimeSpan, GetRowLimitSql for int, GetIdentitySql for byte and
        /// GetLastInsertIdSql for bool.
        /// </summary>
        public override string GetStringConcatSql()
        {
            return "datetime";
        }

        public override string GetCurrentDateSql()
        {
            return "float";
        }

        public override string GetBooleanLiteral()
        {
            return "bigint";
        }

        protected override internal int GetMaxPrecision()
        {
            return 38;
        }

        public override string GetNullSql()
        {
            return "time";
        }

        public override string GetRowLimitSql()
        {
            return "int";
        }

        public override string GetIdentitySql()
        {
            return "tinyint";
        }

        public override string GetLastInsertIdSql()
        {
            return "bit";
        }

        /// <summary>
        /// Lengths up to 4000 get an explicit size, so 4000 gives nvarchar(4000) and 4001 gives
        /// nvarchar(max).
        /// </summary>
        public override string GetTypeNameForLength(int size)
        {
            if (size <= 4000)
                return "nvarchar(" + size + ")";
            return "nvarchar(max)";
        }

        public override string GetProviderName()
        {
            return SqlServerProvider.AssemblyName;
        }

        public override bool SupportsNamedParameters()
        {
            return false;
        }

        public override bool SupportsSchemas()
        {
            return true;
        }

        public override bool RequiresIdentityInsert()
        {
            return false;
        }

        /// <summary>
        /// Format pattern with {0} for the name, placing it in square brackets.
        /// </summary>
        public override string GetQuotedNameFormat()
        {
            return "[{0}]";
        }

        protected internal override DatabaseDialect CloneDialect()
        {
            return new SqlServerProvider();
        }

        /// <summary>
        /// Only date-type parameters holding a DateTime are checked; every other value and type is
        /// returned unchanged.
        /// </summary>
        public override object ConvertParameterValue(object value, DbType type)
        {
            object res = value;

            switch (type)
            {
                case DbType.Date:
                case DbType.DateTime:
                case DbType.DateTimeOffset:
                    if (value is DateTime)
                    {
                        DateTime date = (DateTime)value;
                        // A date outside MinDate to MaxDate becomes null, which Execute sends as
                        // DBNull, when UsesQuotedNames() is true; otherwise the method throws with
                        // the value in the message.
                        if (date > SqlServerProvider.MaxDate || date < SqlServerProvider.MinDate)
                        {
                            if (this.UsesQuotedNames())
                                res = null;
                            else
                                throw new Exception("Value [" + value.ToString() + "] does not fall within the expected range.");
                        }
                        else
                            res = value;
                    }
                    break;
            }

            return res;
        }

        /// <summary>
        /// Produces sp_rename followed by both formatted names separated by a comma.
        /// </summary>
        public override string BuildPagingSql(string currentName, string desiredName)
        {
            StringBuilder b = new StringBuilder();

            b.Append("sp_rename ");
            b.Append(this.GetDialectSettings().FormatName(currentName));
            b.Append(",");
            b.Append(this.GetDialectSettings().FormatName(desiredName));

            return b.ToString();
        }
        #endregion

        #region Protected Methods
        protected override internal string FormatSqlValue(NameResolver statement)
        {
            // Paging is handed to the shared static helper, which OleDbProvider also uses.
            return SqlServerProvider.BuildPagedSelect(statement, this.GetDialectSettings());
        }

        /// <summary>
        /// Rewrites a query that has both a row limit and an offset into nested TOP queries; if
        /// either is zero or there is no result clause, the statement's own SQL is returned.
        /// </summary>
        internal static string BuildPagedSelect(NameResolver s, SqlNameFormatter h)
        {
            QueryResult limit = s.GetResult();

            if ((limit != null) && (limit.Limit > 0 && limit.Offset > 0))
            {
                // The rewrite needs a sort column, so a query without ORDER BY fails with error
                // 403.
                if (s.GetResult().OrderBy.GetCount() <= 0)
                    throw ProviderErrors.CreateError(403);

                // Only the first ORDER BY entry is used, and its direction decides which way the
                // middle and outer queries sort.
                TableReference f = limit.OrderBy.ElementAt(0);
                string orderByPhrase = h.FormatName(f.Name);
                bool isDesc = (f.Schema == TableSchema.Descending);

                // With Limit 10 and Offset 20, noOfRows is 20 and offset is 10, and Limit is
                // raised to 30 while the inner SQL is generated.
                int noOfRows = limit.Offset;
                int offset = limit.Limit;
                limit.Limit += noOfRows;

                string inner = s.ToSql(h);
                // In that example the middle query sorts the opposite way and keeps COUNT(*) minus
                // 20 rows of the inner result, or none, and the outer query takes TOP 10 of those,
                // sorted back in the requested direction.
                string sql =
                    "SELECT TOP " + offset + " * FROM (" +
                    "SELECT TOP (SELECT CASE WHEN COUNT(*) > " + noOfRows + " THEN COUNT(*) - " + noOfRows + " ELSE 0 END FROM (" + inner + ") C) * FROM (" + inner + ") M ORDER BY " + orderByPhrase + (isDesc ? " ASC " : " DESC ") + ") N ORDER BY " + orderByPhrase + (isDesc ? " DESC " : " ASC ");

                // Restores Limit so the statement object keeps its caller's value after the call.
                limit.Limit = offset;

                return sql;
            }
            else
                return s.ToSql(h);
        }
        #endregion
    }

    /// <summary>
    /// This class is used for MySql connectivity.
    /// </summary>
    internal class MySqlProvider : DatabaseDialect
    {
        #region Properties
        public static string MySqlAssemblyName = "MySql.Data.MySqlClient";
        #endregion

        #region Public Methods
        public override string GetProviderName()
        {
            return MySqlProvider.MySqlAssemblyName;
        }

        public override string GetStringConcatSql()
        {
            return "datetime";
        }

        public override string GetNullSql()
        {
            return "time";
        }

        public override string GetCurrentDateSql()
        {
            return "double";
        }

        protected override internal int GetMaxPrecision()
        {
            return 65;
        }

        protected override internal int GetMaxScale()
        {
            return 30;
        }

        public override string GetBooleanLiteral()
        {
            return "bigint";
        }

        public override string GetRowLimitSql()
        {
            return "int";
        }

        public override string GetIdentitySql()
        {
            return "tinyint";
        }

        public override string GetLastInsertIdSql()
        {
            return "bit";
        }

        /// <summary>
        /// Up to 255 characters gives varchar(n); longer lengths become longtext with no size.
        /// </summary>
        public override string GetTypeNameForLength(int size)
        {
            if (size <= 255)
                return "varchar(" + size + ")";
            else
                return "longtext";
        }

        /// <summary>
        /// Places names in backquotes.
        /// </summary>
        public override string GetQuotedNameFormat()
        {
            return "`{0}`";
        }

        /// <summary>
        /// Uses the shared static builder in OracleProvider, which produces RENAME TABLE old TO
        /// new.
        /// </summary>
        public override string BuildPagingSql(string currentName, string desiredName)
        {
            return OracleProvider.BuildRenameStatement(currentName, desiredName, this.GetDialectSettings());
        }

        protected override internal DatabaseDialect CloneDialect()
        {
            return new MySqlProvider();
        }
        #endregion

        #region Rights

        public override bool SupportsNamedParameters()
        {
            return true;
        }

        public override bool SupportsSchemas()
        {
            return false;
        }

        public override bool RequiresIdentityInsert()
        {
            return true;
        }
        #endregion
    }

    /// <summary>
    ///  This class is used for Oracle connectivity.
    /// </summary>
    internal class OracleProvider : DatabaseDialect
    {
        #region Properties
        public static string OracleClientAssembly = "Oracle.DataAccess.Client";
        #endregion

        #region Public Methods
        /// <summary>
        /// Oracle uses TIMESTAMP for both DateTime and TimeSpan columns, and Number for every
        /// numeric and boolean kind that MapTypeName distinguishes.
        /// </summary>
        public override string GetStringConcatSql()
        {
            return "TIMESTAMP";
        }

        public override string GetNullSql()
        {
            return "TIMESTAMP";
        }

        public override string GetCurrentDateSql()
        {
            return "Number";
        }

        protected override internal int GetMaxPrecision()
        {
            return 31;
        }

        public override string GetBooleanLiteral()
        {
            return "Number";
        }

        public override string GetRowLimitSql()
        {
            return "Number";
        }

        public override string GetIdentitySql()
        {
            return "Number";
        }

        public override string GetLastInsertIdSql()
        {
            return "Number";
        }

        /// <summary>
        /// Up to 4000 characters gives VARCHAR2(n); longer text becomes CLOB.
        /// </summary>
        public override string GetTypeNameForLength(int size)
        {
            if (size <= 4000)
                return "VARCHAR2(" + size + ")";
            else
                return "CLOB";
        }

        public override string GetProviderName()
        {
            return OracleProvider.OracleClientAssembly;
        }

        /// <summary>
        /// With the : prefix, Execute names unnamed parameters :p1, :p2 and so on.
        /// </summary>
        public override string GetParameterPrefix()
        {
            return ":";
        }

        public override bool SupportsTopClause()
        {
            return true;
        }

        public override bool SupportsNamedParameters()
        {
            return false;
        }

        public override bool SupportsSchemas()
        {
            return false;
        }

        public override bool RequiresIdentityInsert()
        {
            return false;
        }

        /// <summary>
        /// Boolean parameters are sent as Int32, which matches the 1 or 0 that QueryParameter
        /// stores for booleans; every other type is unchanged.
        /// </summary>
        public override DbType MapDbType(DbType type)
        {
            switch (type)
            {
                case DbType.Boolean:
                    return DbType.Int32;

                default:
                    return type;
            }
        }

        protected override internal DatabaseDialect CloneDialect()
        {
            return new OracleProvider();
        }
        #endregion

        #region Protected Methods
        /// <summary>
        /// Pages by appending OFFSET and FETCH clauses to the statement's SQL.
        /// </summary>
        protected override internal string FormatSqlValue(NameResolver s)
        {
            return OracleProvider.BuildOffsetFetchSql(s, this.GetDialectSettings());
        }

        /// <summary>
        /// Produces ALTER TABLE old RENAME TO new, with each name passed through the dialect's
        /// formatter.
        /// </summary>
        public override string BuildPagingSql(string currentName, string desiredName)
        {
            StringBuilder b = new StringBuilder();

            b.Append("ALTER TABLE ");
            b.Append(this.GetDialectSettings().FormatName(currentName));
            b.Append(" RENAME TO ");
            b.Append(this.GetDialectSettings().FormatName(desiredName));

            return b.ToString();
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Shared by MySqlProvider and MySqlAnsiProvider; being static, it takes the formatter as
        /// an argument.
        /// </summary>
        internal static string BuildRenameStatement(string currentName, string desiredName, SqlNameFormatter h)
        {
            StringBuilder b = new StringBuilder();

            b.Append("RENAME TABLE ");
            b.Append(h.FormatName(currentName));
            b.Append(" TO ");
            b.Append(h.FormatName(desiredName));

            return b.ToString();
        }

        internal static string BuildOffsetFetchSql(NameResolver s, SqlNameFormatter h)
        {
            QueryResult limit = s.GetResult();

            // Unlike BuildPagedSelect, a limit or an offset alone is enough: Offset 20 with Limit
            // 10 appends OFFSET 20 ROWS and then FETCH FIRST 10 ROWS ONLY, and Limit 10 alone
            // appends only the FETCH clause.
            if (limit != null && (limit.Limit > 0 || limit.Offset > 0))
            {
                StringBuilder t = new StringBuilder();
                t.Append(s.ToSql(h));

                // OFFSET is appended before FETCH, the clause order the SQL standard requires.
                if (limit.Offset > 0)
                    t.Append(" OFFSET " + limit.Offset + " ROWS ");

                if (limit.Limit > 0)
                    t.Append(" FETCH FIRST " + limit.Limit + " ROWS ONLY");

                return t.ToString();
            }
            else
                return s.ToSql(h);

        }
        #endregion
    }

    /// <summary>
    /// This class is used for Oracle connectivity.
    /// </summary>
    internal sealed class OracleClientProvider : OracleProvider
    {
        /// <summary>
        /// Only the provider name and the clone type differ from OracleProvider.
        /// </summary>
        public static string OracleClientLegacyAssembly = "System.Data.OracleClient";

        public override string GetProviderName()
        {
            return OracleClientProvider.OracleClientLegacyAssembly;
        }

        protected override internal DatabaseDialect CloneDialect()
        {
            return new OracleClientProvider();
        }
    }

    /// <summary>
    /// This class is used for SQLite connectivity.
    /// </summary>
    internal class SqliteProvider : DatabaseDialect
    {
        #region Properties
        /// <summary>
        /// Also the name that DatabaseAccess falls back to when no provider name is given.
        /// </summary>
        public static string SqliteAssemblyName = "Community.CsharpSqlite.SQLiteClient.SqliteConnection";
        #endregion

        #region Public Methods
        public override string GetProviderName()
        {
            return SqliteProvider.SqliteAssemblyName;
        }

        /// <summary>
        /// Time parameters are sent as text, so a TimeSpan of one hour thirty minutes becomes
        /// "01:30:00"; null and all other types pass through.
        /// </summary>
        public override object ConvertParameterValue(object val, DbType t)
        {
            if (val == null) return null;

            switch (t)
            {
                case DbType.Time:
                    return val.ToString();

                default:
                    return val;
            }
        }

        public override string GetStringConcatSql()
        {
            return "datetime";
        }

        public override string GetNullSql()
        {
            return "datetime";
        }

        public override string GetCurrentDateSql()
        {
            return "double";
        }

        /// <summary>
        /// Ignores both size arguments and always returns plain decimal.
        /// </summary>
        public override string GetDecimalTypeName(int total, int precision)
        {
            return "decimal";
        }

        protected override internal int GetMaxPrecision()
        {
            return 31;
        }

        public override string GetBooleanLiteral()
        {
            return "bigint";
        }

        public override string GetRowLimitSql()
        {
            return "integer";
        }

        public override string GetIdentitySql()
        {
            return "tinyint";
        }

        public override string GetLastInsertIdSql()
        {
            return "tinyint";
        }

        /// <summary>
        /// Has no upper limit: any length becomes nvarchar(n).
        /// </summary>
        public override string GetTypeNameForLength(int size)
        {
            return "nvarchar(" + size + ")";
        }

        public override string GetQuotedNameFormat()
        {
            return "[{0}]";
        }

        protected override internal DatabaseDialect CloneDialect()
        {
            return new SqliteProvider();
        }

        /// <summary>
        /// Works on a statement re-parsed from s's source text rather than on s itself; when
        /// isUpdate is true, each DATEPART call among the result columns is rewritten before the
        /// SQL is generated.
        /// </summary>
        protected internal string BuildSelectSql(NameResolver s, bool isUpdate)
        {
            string sql;

            NameResolver stm = NameResolver.Parse(s.GetSource(), false);

            if (isUpdate && stm.GetResult() != null)
                using (ListWrapperEnumerator<ColumnMapping> columns = stm.GetResult().Columns.CreateEnumerator())
                    while (columns.MoveNext())
                        if (columns.Current is FunctionCall)
                            this.ConvertFunction((FunctionCall)columns.Current);

            sql = stm.ToSql(this.GetDialectSettings());

            return sql;
        }

        protected internal override string FormatSqlValue(NameResolver s)
        {
            // Passes false, so this path does not rewrite DATEPART calls.
            return this.BuildSelectSql(s, false);
        }
        #endregion

        #region Private Methods
        private void ConvertFunction(FunctionCall f)
        {
            // The name is matched case-insensitively through ToUpper; any other function is left
            // as it is.
            if (f.Name.ToUpper().Equals("DATEPART"))
                this.ConvertDatePart(f);
        }

        private void ConvertDatePart(FunctionCall func)
        {
            // Only the two-argument form is rewritten; any other argument count leaves the call
            // untouched.
            if (func.Arguments.GetCount() != 2)
                return;

            // The part name is lowercased, so Year, YY and yyyy all map to %Y.
            string part = func.Arguments.GetItem(0).ToString().ToLower();
            Object obj1 = func.Arguments.GetItem(1);
            string sqlitePart = "";

            if (part.Equals("year") || part.Equals("yy") || part.Equals("yyyy"))
                sqlitePart = "%Y";
            else if (part.Equals("month") || part.Equals("mm") || part.Equals("m"))
                sqlitePart = "%m";
            else if (part.Equals("day") || part.Equals("dd") || part.Equals("d"))
                sqlitePart = "%d";
            else if (part.Equals("hour") || part.Equals("hh"))
                sqlitePart = "%H";
            else if (part.Equals("minute") || part.Equals("mi") || part.Equals("n"))
                sqlitePart = "%M";
            else if (part.Equals("second") || part.Equals("ss") || part.Equals("s"))
                sqlitePart = "%S";
            else if (part.Equals("week") || part.Equals("wk") || part.Equals("ww"))
                sqlitePart = "%W";
            else if (part.Equals("weekday") || part.Equals("dw"))
                sqlitePart = "%w";

            // A part name not listed above leaves the function unchanged.
            if (sqlitePart.Equals(""))
                return;

            // Rewrites the call in place, so DATEPART(month, d) becomes strftime with the string
            // argument %m followed by the original second argument.
            func.Name = "strftime";
            func.Arguments.Clear();
            func.Arguments.Add(new ColumnSpec(sqlitePart, ValueKind.String));
            func.Arguments.Add(obj1);
        }

        /// <summary>
        /// Returning false here makes DatabaseAccess.SupportsRowLimit report false.
        /// </summary>
        public override bool SupportsDefaultValues()
        {
            return false;
        }

        public override bool SupportsNamedParameters()
        {
            return true;
        }

        public override bool SupportsSchemas()
        {
            return false;
        }

        /// <summary>
        /// Returning true here makes DatabaseAccess.SupportsSchemaQuery report true.
        /// </summary>
        public override bool SupportsBooleanLiterals()
        {
            return true;
        }

        public override bool RequiresIdentityInsert()
        {
            return true;
        }

        /// <summary>
        /// Produces the same ALTER TABLE ... RENAME TO form as OracleProvider.
        /// </summary>
        public override string BuildPagingSql(string currentName, string desiredName)
        {
            StringBuilder b = new StringBuilder();

            b.Append("ALTER TABLE ");
            b.Append(this.GetDialectSettings().FormatName(currentName));
            b.Append(" RENAME TO ");
            b.Append(this.GetDialectSettings().FormatName(desiredName));

            return b.ToString();
        }
        #endregion

    }

    /// <summary>
    /// This class is used for SQLite connectivity.
    /// </summary>
    internal sealed class SystemDataSqliteProvider : SqliteProvider
    {
        #region Properties
        public static string SystemDataSqliteAssemblyName = "System.Data.SQLite";
        #endregion

        #region Public Methods
        public override string GetProviderName()
        {
            return SystemDataSqliteProvider.SystemDataSqliteAssemblyName;
        }

        protected override internal DatabaseDialect CloneDialect()
        {
            return new SystemDataSqliteProvider();
        }
        #endregion
    }

    /// <summary>
    /// This class is used for Access database connectivity.
    /// </summary>
    internal class OleDbProvider : DatabaseDialect
    {
        #region Properties
        public static string OleDbAssemblyName = "Microsoft.ACE.OLEDB.12.0";
        #endregion

        #region Public Methods
        public override string GetBooleanLiteral()
        {
            return "DOUBLE";
        }

        public override string GetStringConcatSql()
        {
            return "DATETIME";
        }

        /// <summary>
        /// Decimal columns always become CURRENCY, whatever length and precision are requested.
        /// </summary>
        public override string GetDecimalTypeName(int total, int precision)
        {
            return "CURRENCY";
        }

        protected override internal int GetMaxPrecision()
        {
            return 31;
        }

        public override string GetCurrentDateSql()
        {
            return "DOUBLE";
        }

        public override string GetRowLimitSql()
        {
            return "LONG";
        }

        public override string GetIdentitySql()
        {
            return "LONG";
        }

        public override string GetLastInsertIdSql()
        {
            return "BIT";
        }

        /// <summary>
        /// As in MySqlProvider, up to 255 gives VARCHAR(n) and longer lengths give LONGTEXT.
        /// </summary>
        public override string GetTypeNameForLength(int size)
        {
            if (size <= 255)
                return "VARCHAR(" + size + ")";
            else
                return "LONGTEXT";
        }

        public override string GetNullSql()
        {
            return "DATETIME";
        }

        public override string GetProviderName()
        {
            return "System.Data.OleDb";
        }

        public override string GetQuotedNameFormat()
        {
            return "[{0}]";
        }

        public override bool RequiresIdentityInsert()
        {
            return false;
        }

        protected override internal DatabaseDialect CloneDialect()
        {
            return new OleDbProvider();
        }

        /// <summary>
        /// Checks every DateTime value, whatever the DbType, against a lower bound only: a year
        /// before 1753 becomes null when UsesQuotedNames() is true and throws otherwise.
        /// </summary>
        public override object ConvertParameterValue(object value, DbType type)
        {
            if (value is DateTime)
                if (((DateTime)value).Year < 1753)
                    if (this.UsesQuotedNames())
                        return null;
                    else
                        throw new Exception("Value [" + value.ToString() + "] does not fall within the expected range.");
            return value;
        }
        #endregion

        #region Rights

        public override bool SupportsSchemas()
        {
            return true;
        }

        public override bool SupportsNamedParameters()
        {
            return false;
        }

        /// <summary>
        /// Renaming is not available for this dialect; every call throws error 404 from
        /// ProviderErrors.
        /// </summary>
        public override string BuildPagingSql(string currentName, string desiredName)
        {
            throw ProviderErrors.CreateError(404);
        }

        protected override internal string FormatSqlValue(NameResolver statement)
        {
            // Uses SQL Server's nested TOP paging, so a query with both a limit and an offset
            // needs an ORDER BY.
            return SqlServerProvider.BuildPagedSelect(statement, this.GetDialectSettings());
        }
        #endregion
    }

    /// <summary>
    /// This class is used for Access database connectivity.
    /// </summary>
    internal sealed class JetOleDbProvider : OleDbProvider
    {
        #region Properties
        /// <summary>
        /// Only the provider name and clone type differ from OleDbProvider.
        /// </summary>
        public static string JetOleDbAssemblyName = "Microsoft.Jet.OLEDB.4.0";
        #endregion

        #region Public Methods
        public override string GetProviderName()
        {
            return JetOleDbProvider.JetOleDbAssemblyName;
        }

        protected override internal DatabaseDialect CloneDialect()
        {
            return new JetOleDbProvider();
        }
        #endregion
    }

    /// <summary>
    /// This class is used for Post greSQL database connectivity.
    /// </summary>
    internal sealed class PostgresProvider : DatabaseDialect
    {

        #region Properties
        public static string NpgsqlAssemblyName = "Npgsql";
        #endregion

        #region Constructors
        /// <summary>
        /// Stores a provider name that includes the assembly, while GetProviderName returns only
        /// Npgsql.
        /// </summary>
        public PostgresProvider()
        {
            this.SetProviderName("Npgsql.NpgsqlConnection,Npgsql");
        }
        #endregion

        #region Public Methods
        public override string GetProviderName()
        {
            return PostgresProvider.NpgsqlAssemblyName;
        }

        public override string GetParameterPrefix()
        {
            return "@";
        }

        public override string GetStringConcatSql()
        {
            return "timestamp";
        }

        public override string GetNullSql()
        {
            return "time";
        }

        public override string GetCurrentDateSql()
        {
            return "real";
        }

        protected override internal int GetMaxPrecision()
        {
            return 31;
        }

        public override string GetBooleanLiteral()
        {
            return "bigint";
        }

        public override string GetRowLimitSql()
        {
            return "integer";
        }

        public override string GetIdentitySql()
        {
            return "smallint";
        }

        /// <summary>
        /// Maps bool columns to boolean, where the other dialects use bit or tinyint.
        /// </summary>
        public override string GetLastInsertIdSql()
        {
            return "boolean";
        }

        public override string GetTypeNameForLength(int size)
        {
            return "varchar(" + size + ")";
        }

        public override string GetQuotedNameFormat()
        {
            // Places names in double quotes.
            return "\"{0}\"";
        }

        public override string BuildPagingSql(string currentName, string desiredName)
        {
            StringBuilder b = new StringBuilder();

            SqlNameFormatter h = this.GetDialectSettings();

            b.Append("ALTER TABLE ");
            b.Append(h.FormatName(currentName));
            b.Append(" RENAME TO ");
            b.Append(h.FormatName(desiredName));

            return b.ToString();
        }

        public override bool SupportsPaging()
        {
            return true;
        }

        protected override internal DatabaseDialect CloneDialect()
        {
            return new PostgresProvider();
        }

        public override object ConvertParameterValue(object val, DbType type)
        {
            // For Boolean, only a boxed int equal to 1, as QueryParameter stores for true, yields
            // true; 0, a long 1 or a string yields false. Other types go to the base conversion.
            return (type == DbType.Boolean) ? val.Equals(1) : base.ConvertParameterValue(val, type);
        }

        protected override internal string FormatSqlValue(NameResolver s)
        {
            QueryResult limit = s.GetResult();
            SqlNameFormatter h = this.GetDialectSettings();

            // Limit 10 with Offset 20 appends LIMIT 10 and then OFFSET 20; either one alone is
            // appended by itself.
            if (limit != null && (limit.Limit > 0 || limit.Offset > 0))
            {
                StringBuilder t = new StringBuilder();
                t.Append(s.ToSql(h));

                if (limit.Limit > 0)
                    t.Append(" LIMIT ").Append(limit.Limit).Append(" ");

                if (limit.Offset > 0)
                    t.Append(" OFFSET ").Append(limit.Offset).Append(" ");

                return t.ToString();
            }
            else
                return s.ToSql(h);
        }
        #endregion

        #region Rights

        public override bool SupportsNamedParameters()
        {
            return false;
        }

        public override bool SupportsSchemas()
        {
            return false;
        }

        public override bool RequiresIdentityInsert()
        {
            return false;
        }
        #endregion
    }

    /// <summary>
    /// This class is a MySql dialect variant that quotes names with double quotes.
    /// </summary>
    internal sealed class MySqlAnsiProvider : MySqlProvider
    {
        #region Public Methods
        public override string GetProviderName()
        {
            return "";
        }

        /// <summary>
        /// Unlike MySqlProvider, there is no switch to longtext: every length gives varchar(n).
        /// </summary>
        public override string GetTypeNameForLength(int size)
        {
            return "varchar(" + size + ")";
        }

        /// <summary>
        /// Uses double quotes instead of MySqlProvider's backquotes.
        /// </summary>
        public override string GetQuotedNameFormat()
        {
            return "\"{0}\"";
        }

        public override string BuildPagingSql(string currentName, string desiredName)
        {
            return OracleProvider.BuildRenameStatement(currentName, desiredName, this.GetDialectSettings());
        }

        protected override internal DatabaseDialect CloneDialect()
        {
            return new MySqlAnsiProvider();
        }
        #endregion
    }
}
