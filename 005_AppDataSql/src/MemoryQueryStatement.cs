namespace App.Data.Sql {
    ///////////////////////////////////////////////////////////////////////////
    // Class representing a MemoryQuery statement.
    ///////////////////////////////////////////////////////////////////////////

    // METAQUERY - returns query string
    // MEMORYQUERY %s FROM %s - returns query string
    // LOADMEMORYQUERY <string> - runs query
    internal class MemoryQueryStatement : SqlParserBase {

        public string Key;

        public MemoryQueryStatement() {}

        public MemoryQueryStatement(string table, string key) {
            Prefix = table;
            Key = key;
        }

        // Parse Table name and Queue name
        public MemoryQueryStatement(Tokenizer statement) {
            // The syntax is MEMORYQUERY identifier value: the identifier goes to Prefix and the
            // next token's text to Key.
            Prefix = statement.ExpectIdentifier().Text;
            Key = statement.NextText();
            CollectColumnNames(statement);
        }

        public override string ToSqlWith(NameFormatter formatter) {
            string query = "MEMORYQUERY " 
                + Tokenizer.FormatValue(new Token(Prefix, SqlValueKind.IDENTIFIER), formatter) + " "
                + Tokenizer.FormatValue(new Token(Key, SqlValueKind.LITERAL), formatter);
            return query;
        }

        protected internal override SqlParserBase Clone() {
            // Unlike the other statement clones, this one keeps the table and key.
            SqlParserBase message = new MemoryQueryStatement(Prefix, Key);
            return message;
        }
    }
}
