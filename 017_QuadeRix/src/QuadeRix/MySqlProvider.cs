/*
 * Describes the MySQL dialect: backtick quoting, positional parameters, MySQL column type names,
 * AUTO_INCREMENT identity columns, and decimals capped at precision 65 and scale 30. Table renames
 * reuse the RENAME TABLE builder in OracleProvider, passing this dialect's quoter.
 */
namespace QuadeRix
{
    internal class MySqlProvider : DatabaseProvider
    {
        internal sealed class TableEntry {
            internal IdocConnector PrimaryKey;
            internal IMetricsSink SecondaryKey;
        }
        public const string MySqlAssemblyName = "MySql.Data.MySqlClient";

        public MySqlProvider()
        {
        }

        public override string ProviderName()
        {
            return MySqlAssemblyName;
        }

        public override string IdentityColumnSql()
        {
            return " INTEGER PRIMARY KEY AUTO_INCREMENT ";
        }

        public override string DateTimeTypeName()
        {
            return "datetime";
        }

        public override string TimeTypeName()
        {
            return "time";
        }

        public override string FloatTypeName()
        {
            return "double";
        }

        protected internal override int MaxPrecision()
        {
            return 65;
        }

        /// <summary>
        /// Lower than MaxPrecision, so DecimalTypeName can cap the scale below a large precision.
        /// </summary>
        protected internal override int MaxScale()
        {
            return 30;
        }

        public override string BigIntTypeName()
        {
            return "bigint";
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
            return "longtext";
        }

        public override string VarCharTypeName(int c)
        {
            // Lengths up to 255 map to varchar and longer ones switch to longtext. Example: 255
            // gives "varchar(255)" and 256 gives "longtext".
            if (c > (int)byte.MaxValue)
                return "longtext";
            else
                return "varchar(" + c.ToString() + ")";
        }

        public override string QuoteFormat()
        {
            return "`{0}`";
        }

        public override string RenameTableSql(string c, string f)
        {
            // Produces "RENAME TABLE `a` TO `b`", because GetSettings quotes with this dialect's
            // backtick format.
            return OracleProvider.BuildRenameSql(c, f, this.GetSettings());
        }

        protected internal override DatabaseProvider CreateInstance()
        {
            return new MySqlProvider();
        }

        public override bool UsesPositionalParameters()
        {
            return true;
        }

        public override bool UsesNamedParameters()
        {
            return false;
        }

        public override bool SupportsTableRename()
        {
            return true;
        }

        /// <summary>
        /// The two int arguments are ignored. byte.Parse throws on text that is not a number or
        /// lies outside 0..255, and the cast throws when the argument is not a string.
        /// </summary>
        internal static byte ParseByteValue<T0>(T0 text, int key1, int key2) where T0 : class
        {
            return byte.Parse((string)(object)text);
        }
    }
}
