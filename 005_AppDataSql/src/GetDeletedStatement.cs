/*
 * Parses and renders "GETDELETED FROM table [WHERE condition]". The constructor reads the table
 * into Prefix and an optional WHERE clause into WhereCriteria, using the inherited ParseCriteria.
 * ToSqlWith writes both back through a NameFormatter.
 */
using System;

namespace App.Data.Sql {

    ///////////////////////////////////////////////////////////////////////////
    // Class representing the GetDeleted Data statement
    ///////////////////////////////////////////////////////////////////////////

    internal class GetDeletedStatement : SqlParserBase {

        public GetDeletedStatement() {}

        public GetDeletedStatement(Tokenizer statement) {

            // Token[0] = "GETDELETED", Token[1] = "FROM"
            statement.ExpectWord("FROM");
            // The table has to be read before the WHERE check, because that check peeks at the
            // token after it.
            ParseTableName(statement);
            ParseWhereClause(statement);
        }

        // Parse where
        private void ParseWhereClause(Tokenizer tokenStream) {

            Token p = tokenStream.PeekToken();
            // Nothing after the table name means no filter, so WhereCriteria stays null.
            if (p.IsEmpty()) {
                return;
            }

            tokenStream.ExpectWord("WHERE");
            WhereCriteria = ParseCriteria(tokenStream);
        }

        // Parse table name
        private void ParseTableName(Tokenizer tokenStream) {

            Token t = tokenStream.PeekToken();
            if (t.IsEmpty()) {
                throw tokenStream.CreateError("Expected table name but statement ended prematurely.");
            }
            // Catches "GETDELETED FROM WHERE ...", where the table is missing.
            if (t.Equals("WHERE")) {
                throw tokenStream.CreateError("Expected table name before WHERE keyword.");
            }

            Prefix = t.Text;
            tokenStream.NextToken();
        }

        protected internal override SqlParserBase Clone() {
            SqlParserBase ds = new GetDeletedStatement();
            return ds;
        }

        public override string ToSqlWith(NameFormatter formatter) {
            System.Text.StringBuilder r = new System.Text.StringBuilder();
            r.Append("GETDELETED FROM ").Append(formatter.FormatName(Prefix));

            if (WhereCriteria != null) {
                r.Append(" WHERE ");
                WhereCriteria.WriteTo(r, formatter);
            }

            string d = r.ToString();
            return d;
        }
    }
}
