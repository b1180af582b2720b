/*
 * Describes the SQL Server dialect: bracket quoting, named parameters, nvarchar text types,
 * IDENTITY(1,1) identity columns and sp_rename for renames. Date parameters are checked against
 * the range of the datetime type before use. Paging with an offset is built from nested TOP
 * queries ordered by the first ordering column.
 */
using System;
using System.Data;

namespace QuadeRix
{
    internal sealed class SqlServerProvider : DatabaseProvider
    {
        public const string SqlClientAssemblyName = "System.Data.SqlClient";
        private static DateFormatter DateFormat = new DateFormatter("yyyy/MM/dd HH:mm:ss");
        /// <summary>
        /// Bounds of the SQL Server datetime type. MaxDate has zero milliseconds, so 23:59:59.500
        /// on the last day already counts as out of range.
        /// </summary>
        public static DateTime MaxDate = new DateTime(9999, 12, 31, 23, 59, 59, 0);
        public static DateTime MinDate = new DateTime(1753, 1, 1, 0, 0, 0, 0);

        public SqlServerProvider()
        {
        }

        public override string DateTimeTypeName()
        {
            return "datetime";
        }

        public override string FloatTypeName()
        {
            return "float";
        }

        public override string BigIntTypeName()
        {
            return "bigint";
        }

        protected internal override int MaxPrecision()
        {
            return 38;
        }

        public override string TimeTypeName()
        {
            return "time";
        }

        public override string IntTypeName()
        {
            return "int";
        }

        public override string TinyIntTypeName()
        {
            return "tinyint";
        }

        public override string BitTypeName()
        {
            return "bit";
        }

        public override string TextTypeName()
        {
            return "nvarchar(max)";
        }

        public override string VarCharTypeName(int c)
        {
            // Lengths above 4000 become nvarchar(max); 4000 itself still gives "nvarchar(4000)".
            if (c > 4000)
                return "nvarchar(max)";
            else
                return "nvarchar(" + c.ToString() + ")";
        }

        public override string IdentityColumnSql()
        {
            return " INT IDENTITY(1,1) Primary Key ";
        }

        public override string ProviderName()
        {
            return SqlClientAssemblyName;
        }

        public override bool UsesPositionalParameters()
        {
            return false;
        }

        public override bool UsesNamedParameters()
        {
            return true;
        }

        public override bool SupportsTableRename()
        {
            return false;
        }

        public override string QuoteFormat()
        {
            return "[{0}]";
        }

        protected internal override DatabaseProvider CreateInstance()
        {
            return new SqlServerProvider();
        }

        /// <summary>
        /// Checks only DateTime values bound as Date, DateTime or DateTimeOffset; other values and
        /// types pass unchanged. For an out-of-range value, an initialized provider returns null in
        /// its place and an uninitialized one throws. Example: 1700-01-01 is before MinDate and is
        /// rejected.
        /// </summary>
        public override object ConvertParameterValue(object c, DbType f)
        {
            switch (f)
            {
                case DbType.Date:
                case DbType.DateTime:
                case DbType.DateTimeOffset:
                    if (c is DateTime)
                    {
                        DateTime dateTime = (DateTime)c;
                        if (DateTime.Compare(dateTime, MaxDate) > 0 || DateTime.Compare(dateTime, MinDate) < 0)
                        {
                            if (this.IsInitialized())
                                return null;
                            throw ExceptionFactory.j("SqlException", "Value [{0}] does not fall within the expected range,", new object[1]
                            {
                                dateTime.ToString()
                            });
                        }
                    }
                    break;
            }
            return c;
        }

        public override string RenameTableSql(string c, string f)
        {
            // Builds "sp_rename [old],[new]", with both names quoted in the bracket format.
            return "sp_rename " + this.GetSettings().QuoteIdentifier(c) + "," + this.GetSettings().QuoteIdentifier(f) + "";
        }

        public override string BuildPagedQuery(SqlStatement c)
        {
            // Passes countRemaining, so a short final page holds only its own rows.
            return SqlServerProvider.BuildSqlServerPagedSql(c, this.GetSettings(), true);
        }

        /// <summary>
        /// Paging applies only when both limit and offset are positive, and it needs at least one
        /// ordering entry. Example: offset 20, limit 10 renders the inner query with TOP 30. The
        /// middle query takes TOP 10 in reversed order and the outer query restores the order. With
        /// countRemaining (SQL Server) the middle TOP is the number of rows left after the offset, at
        /// most 10, so a short last page holds no rows of the page before; Access takes no query in
        /// TOP.
        /// </summary>
        internal static string BuildSqlServerPagedSql(SqlStatement c, IdentifierQuoter f, bool countRemaining = false)
        {
            SelectQuery select = c.AsSelect() as SelectQuery;
            string sql;
            if (select == null || select.limit <= 0 || select.offset <= 0)
            {
                sql = c.Render(f);
            }
            else
            {
                // The first ordering entry defines the page order; without one, the reversed-order
                // queries have nothing to sort by, so the method throws.
                if (c.AsSelect().joins.GetItemCount() <= 0)
                    throw ErrorCodes3.CreateException(403);
                ParameterBinding binding = (ParameterBinding)select.joins.GetAt(0);
                string orderColumn = f.QuoteIdentifier(binding.Name);
                // A Flag0 binding sorts the middle query DESC and the outer query ASC; any other
                // binding uses the reverse pair.
                bool flag = binding.Binding == TraceFlag.Flag0;
                int offset = select.offset;
                int limit = select.limit;
                // The statement is changed in place so the inner rendering takes offset plus limit
                // rows; the original limit is restored after rendering.
                select.limit += offset;
                string inner = c.Render(f);
                // Example with 25 rows, offset 20 and limit 10: the inner query returns 25 rows,
                // and COUNT(*) is 25, which is above 20, so the middle TOP is 5. The outer TOP 10
                // then returns those 5 rows. An offset at or past the end gives TOP 0 and an empty
                // page.
                string remaining = countRemaining ? "(SELECT CASE WHEN COUNT(*) > " + offset.ToString() + " THEN COUNT(*) - " + offset.ToString() + " ELSE 0 END FROM (" + inner + ") C)" : limit.ToString();
                sql = "SELECT TOP " + limit.ToString() + " * FROM (SELECT TOP " + remaining + " * FROM (" + inner + ") M ORDER BY " + orderColumn + (flag ? " DESC " : " ASC ") + ") N ORDER BY " + orderColumn + (flag ? " ASC " : " DESC ");
                select.limit = limit;
            }
            return sql;
        }
    }
}
