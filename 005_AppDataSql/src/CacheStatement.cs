namespace App.Data.Sql {
    ///////////////////////////////////////////////////////////////////////////
    // Class representing a CACHE statement.
    ///////////////////////////////////////////////////////////////////////////

    // CACHE [<table>] [SCHEMA ONLY] [WITH TRUNCATE] <statement> - fills the cache table from
    // the statement; the table defaults to the statement's own table.
    internal class CacheStatement : SqlParserBase {

        public bool SchemaOnly = false;
        public bool Truncate = false;
        public SqlParserBase Statement;

        public CacheStatement() {}

        public CacheStatement(Tokenizer statement) {
            Token token = statement.PeekToken();
            if (!token.IsKeyword("SCHEMA") && !token.IsKeyword("WITH") && !token.IsKeyword("SELECT")) {
                Prefix = statement.NextToken().Text;
                token = statement.PeekToken();
            }
            if (token.IsKeyword("SCHEMA")) {
                statement.NextToken();
                statement.ExpectWord("ONLY");
                SchemaOnly = true;
                token = statement.PeekToken();
            }
            if (token.IsKeyword("WITH")) {
                statement.NextToken();
                statement.ExpectWord("TRUNCATE");
                Truncate = true;
            }
            statement.ExpectWord("SELECT");
            Statement = new SelectStatement2(statement);
            if (Prefix.Length == 0) {
                Prefix = Statement.Prefix;
            }
        }

        public override string ToSqlWith(NameFormatter formatter) {
            return "CACHE " + formatter.FormatName(Prefix) + (SchemaOnly ? " SCHEMA ONLY" : "")
                + (Truncate ? " WITH TRUNCATE " : " ") + Statement.ToSqlWith(formatter);
        }

        protected internal override SqlParserBase Clone() {
            SqlParserBase message = new CacheStatement();
            return message;
        }
    }
}
