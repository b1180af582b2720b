namespace App.Data.Sql {
    ///////////////////////////////////////////////////////////////////////////
    // Class representing a LoadMemoryQuery statement.
    ///////////////////////////////////////////////////////////////////////////

    // METAQUERY - returns query string
    // MEMORYQUERY %s FROM %s - returns query string
    // LOADMEMORYQUERY <string> - runs query
    internal class LoadMemoryQueryStatement : SqlParserBase {

        public string MemoryTable;

        public LoadMemoryQueryStatement() {}

        // Parse Queue name
        public LoadMemoryQueryStatement(Tokenizer statement) {
            // The text of the next token is the memory table name.
            MemoryTable = statement.NextText();
            CollectColumnNames(statement);
        }

        public override string ToSqlWith(NameFormatter formatter) {
            string query = "LOADMEMORYQUERY " 
                + Tokenizer.FormatValue(new Token(MemoryTable, SqlValueKind.LITERAL), formatter);
            return query;
        }

        protected internal override SqlParserBase Clone() {
            SqlParserBase message = new LoadMemoryQueryStatement { MemoryTable = MemoryTable };
            return message;
        }
    }
}
