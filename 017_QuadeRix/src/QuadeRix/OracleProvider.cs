/*
 * Describes the Oracle dialect: Number for every numeric type, TIMESTAMP for dates and times, CLOB
 * for long text, colon-prefixed parameters, and decimal precision up to 31. Paging wraps the
 * rendered query in a rownum subquery, and renames use ALTER TABLE ... RENAME TO. The file also
 * holds the RENAME TABLE builder that MySqlProvider calls with its own quoter.
 */
using System;
using System.Data;

namespace QuadeRix
{
    internal class OracleProvider : DatabaseProvider
    {
        public const string OracleAssemblyName = "Oracle.DataAccess.Client";

        public OracleProvider()
        {
        }

        public override string DateTimeTypeName()
        {
            return "TIMESTAMP";
        }

        public override string TimeTypeName()
        {
            return "TIMESTAMP";
        }

        public override string FloatTypeName()
        {
            return "Number";
        }

        protected internal override int MaxPrecision()
        {
            return 31;
        }

        public override string BigIntTypeName()
        {
            return "Number";
        }

        public override string IntTypeName()
        {
            return "Number";
        }

        public override string TinyIntTypeName()
        {
            return "Number";
        }

        public override string BitTypeName()
        {
            return "Number";
        }

        public override string TextTypeName()
        {
            return "CLOB";
        }

        public override string VarCharTypeName(int c)
        {
            // Lengths above 4000 become CLOB; 4000 itself still gives "VARCHAR2(4000)".
            if (c > 4000)
                return "CLOB";
            else
                return "VARCHAR2(" + c.ToString() + ")";
        }

        public override string ParameterPrefix()
        {
            return ":";
        }

        public override bool SupportsDescribe()
        {
            return true;
        }

        public override bool UsesPositionalParameters()
        {
            return false;
        }

        public override bool UsesNamedParameters()
        {
            return false;
        }

        public override bool SupportsTableRename()
        {
            return false;
        }

        /// <summary>
        /// Boolean parameters are sent as Int32, matching the Number type that BitTypeName returns;
        /// every other type passes through.
        /// </summary>
        public override DbType ConvertDbType(DbType c)
        {
            DbType local;
            if (c != DbType.Boolean)
                local = c;
            else
                local = DbType.Int32;
            return local;
        }

        protected internal override DatabaseProvider CreateInstance()
        {
            return new OracleProvider();
        }

        public override string BuildPagedQuery(SqlStatement c)
        {
            return OracleProvider.BuildOraclePagedSql(c, this.GetSettings());
        }

        public override string RenameTableSql(string c, string f)
        {
            return "ALTER TABLE " + this.GetSettings().QuoteIdentifier(c) + " RENAME TO " + this.GetSettings().QuoteIdentifier(f);
        }

        internal static string BuildRenameSql(string c, string f, IdentifierQuoter h)
        {
            return "RENAME TABLE " + h.QuoteIdentifier(c) + " TO " + h.QuoteIdentifier(f) + "";
        }

        /// <summary>
        /// Only a SelectQuery with a positive limit or offset is wrapped; anything else is rendered
        /// unchanged. rownum counts from 1 inside the wrapper. Offset 20 with limit 10 gives
        /// "row_number &gt; 20 and row_number &lt;= 30", which is rows 21 to 30. Offset 20 alone
        /// gives "&gt; 20", and limit 10 alone gives "&lt;= 10".
        /// </summary>
        internal static string BuildOraclePagedSql(SqlStatement c, IdentifierQuoter f)
        {
            SelectQuery2 query = c.AsSelect();
            SelectQuery select1 = query as SelectQuery;
            if (select1 != null)
            {
                string str1 = "SELECT * FROM ( SELECT sql.*, rownum row_number FROM ({0}) sql ) WHERE row_number {1}";
                SelectQuery select2 = query as SelectQuery;
                if (select2.limit > 0 && select2.offset > 0)
                {
                    string str2 = str1;
                    // The first element is the rendered query placed in the inner FROM; the second
                    // is the condition that completes the WHERE clause.
                    string[] strArray = new string[2]
                    {
                        c.Render(f),
                        "> " + select2.offset.ToString() + " and row_number <= " + (select2.limit + select2.offset).ToString()
                    };
                    return FileUtils.TrimJoin(str2, strArray);
                }
                if (select2.limit <= 0 && select2.offset > 0)
                    return FileUtils.TrimJoin(str1, new string[2]
                    {
                        c.Render(f),
                        "> " + select2.offset.ToString()
                    });
                if (select2.limit > 0)
                    return FileUtils.TrimJoin(str1, new string[2]
                    {
                        c.Render(f),
                        "<= " + select2.limit.ToString()
                    });
            }
            return c.Render(f);
        }

        public override string ProviderName()
        {
            return OracleAssemblyName;
        }
    }
}
