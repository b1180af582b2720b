namespace App.Data.Sql {
    ///////////////////////////////////////////////////////////////////////////
    // Class representing a MetaQuery statement.
    ///////////////////////////////////////////////////////////////////////////

    // METAQUERY %s - returns query string
    // MEMORYQUERY %s FROM %s - returns query string
    // LOADMEMORYQUERY <string> - runs query
    internal class MetaQueryStatement : SqlParserBase {

        public string MetaName;

        public MetaQueryStatement() {}

        public MetaQueryStatement(string metaName) {
            MetaName = metaName;
        }

        // Parse Queue name
        public MetaQueryStatement(Tokenizer statement) {
            // The text of the next token is taken as the name.
            MetaName = statement.NextText();
            CollectColumnNames(statement);
        }

        public override string ToSqlWith(NameFormatter formatter) {
            string query = "METAQUERY " 
                + Tokenizer.FormatValue(new Token(MetaName, SqlValueKind.LITERAL), formatter);
            return query;
        }

        protected internal override SqlParserBase Clone() {
            SqlParserBase message = new MetaQueryStatement(MetaName);
            return message;
        }
    }
}
