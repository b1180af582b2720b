namespace QuadeRix {
    /// <summary>
    /// Represents an SQL UPSERT statement which inserts or updates rows within a data source.
    /// </summary>
    public class UpsertStatement : InsertStatement {
        internal static int[] ColumnIndexes;
        /// <summary>
        /// Initializes a new instance of the <see cref="UpsertStatement"/> class.
        /// </summary>
        public UpsertStatement() {
            // The statement is parsed and built like an INSERT; only the keyword it is written
            // with changes to UPSERT.
            Keyword = "UPSERT";
        }

        /// <summary>Initializes a new instance of the <see cref="UpsertStatement"/> class.</summary>
        public UpsertStatement(SqlParser parser) : base(parser) {
            Keyword = "UPSERT";
        }

        /// <summary>Creates a new instance of the object used for parsing the SQL statement into internal structure.</summary>
        /// <returns>A new UPSERT statement object.</returns>
        protected internal override SelectQuery2 CreateEmpty() {
            object result = new UpsertStatement();
            return (SelectQuery2) result;
        }
    }
}
