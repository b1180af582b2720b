namespace App.Data.Sql {
    ///////////////////////////////////////////////////////////////////////////
    // Class representing a RESET statement.
    ///////////////////////////////////////////////////////////////////////////

    // RESET SCHEMA CACHE - drops the cached schema
    // RESET MAX CONNECTIONS <n> - sets the connection limit
    internal class ResetStatement : SqlParserBase {

        public bool SchemaCache = false;

        /// <summary>
        /// Stays -1 unless the MAX CONNECTIONS form is parsed.
        /// </summary>
        public int MaxConnections = -1;

        public ResetStatement() {}

        public ResetStatement(Tokenizer statement) {
            Token token = statement.NextToken();
            if (token.IsKeyword("SCHEMA")) {
                statement.ExpectWord("CACHE");
                SchemaCache = true;
            }
            else if (token.IsKeyword("MAX")) {
                statement.ExpectWord("CONNECTIONS");
                token = statement.NextToken();
                if (token.Kind != SqlValueKind.NUMBER || !int.TryParse(token.Text, out MaxConnections)) {
                    throw statement.CreateError("Syntax error near [" + token.Text + "]. Expected an integer value.");
                }
            }
            else {
                throw statement.CreateError("Syntax error near [" + token.Text + "].");
            }
            statement.NextToken();
            CollectColumnNames(statement);
        }

        public override string ToSqlWith(NameFormatter formatter) {
            return SchemaCache ? "RESET SCHEMA CACHE" : "RESET MAX CONNECTIONS " + MaxConnections;
        }

        protected internal override SqlParserBase Clone() {
            SqlParserBase message = new ResetStatement();
            return message;
        }
    }
}
