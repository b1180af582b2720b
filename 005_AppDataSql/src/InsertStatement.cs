/*
 * Parses and renders INSERT INTO a table, followed by either DEFAULT VALUES or a parenthesized
 * column list with VALUES or a SELECT. Target columns are stored as SelectItems, and literal
 * values go onto each item's Value. IsDistinct is set to mark the DEFAULT VALUES form. ToSqlWith
 * picks the output form in the order SELECT, DEFAULT VALUES, VALUES.
 */
using System;

namespace App.Data.Sql {
    ///////////////////////////////////////////////////////////////////////////
    // Class that represents an insert statement in the parsing tree
    ///////////////////////////////////////////////////////////////////////////

    internal class InsertStatement : SqlParserBase {

        /// <summary>
        /// Set only for INSERT ... SELECT; when present, ToSqlWith renders it instead of a VALUES
        /// list.
        /// </summary>
        SelectStatement2 selectStatement;

        public InsertStatement() {}

        public InsertStatement(Tokenizer statement) {

            // Read "INTO" and table name
            this.CollectColumnNames(statement);

            // Read column list
            if (!this.ParseSelectItem(statement)) {
                this.ParseCriteria(statement);
            }

            Token p = statement.PeekToken();
            if (p.Equals("SELECT")) {

                // Discard select token
                statement.NextToken();

                selectStatement = new SelectStatement2(statement);

                // Source and target columns must match one to one.
                if (selectStatement.SelectItems.CountItems() != SelectItems.CountItems()) {
                    throw statement.CreateError("SQL column count does not match.");
                }

                for (int t = 0 ; t < SelectItems.CountItems() ; t++) {
                    if (SelectItems.GetAt(t).Name.Equals("*") || selectStatement.SelectItems.GetAt(t).Name.Equals("*")) {
                        throw new Exception("Column name '*' cannot be used for INSERT-SELECT query.");
                    }
                    // Each selected expression is aliased to its target column; for INSERT INTO t
                    // (a, b) SELECT x, y the items become x AS a and y AS b.
                    selectStatement.SelectItems.GetAt(t).Alias = SelectItems.GetAt(t).Name;
                }
            }
            else {
                // After DEFAULT VALUES there is no VALUES list to read.
                if (!IsDistinct) {
                    this.ParseValues(statement);
                }
                // The base. prefix selects the SqlParserBase method rather than the INTO reader
                // declared in this class.
                base.CollectColumnNames(statement);
            }
        }

        protected internal override SqlParserBase Clone() {
            SqlParserBase ds = new InsertStatement();
            return ds;
        }

        public override string ToSqlWith(NameFormatter formatter) {
            System.Text.StringBuilder r = new System.Text.StringBuilder();
            r.Append("INSERT INTO ").Append(formatter.FormatName(Prefix));

            if (SelectItems.CountItems() > 0) {
                r.Append(" (");
                for (int t = 0 ; t < SelectItems.CountItems() ; t++) {
                    if (t > 0) {
                        r.Append(", ");
                    }
                    r.Append(formatter.FormatName(SelectItems.GetAt(t).Name));
                }
                r.Append(")");
            }

            if (selectStatement != null) {
                r.Append(" ").Append(selectStatement.ToSqlWith(formatter));
            }
            else if (IsDistinct) {
                r.Append(" DEFAULT VALUES");
            }
            else if (SelectItems.CountItems() > 0) {
                r.Append(" VALUES (");
                for (int t = 0 ; t < SelectItems.CountItems() ; t++) {
                    if (t > 0) {
                        r.Append(", ");
                    }
                    // Parameters are written with their own Format method; other values go through
                    // Tokenizer.FormatValue.
                    if (SelectItems.GetAt(t).Value.IsParameter()) {
                        r.Append(SelectItems.GetAt(t).Value.Format(formatter));
                    } else {
                        r.Append(Tokenizer.FormatValue(SelectItems.GetAt(t).Value, formatter));
                    }
                }
                r.Append(")");
            }

            string d = r.ToString();
            return d;
        }

        // Parse the insert statement
        public void CollectColumnNames(Tokenizer statement) {
            statement.ExpectWord("INTO");

            Token table = statement.NextToken();
            if (table.IsEmpty()) {
                throw statement.CreateError("Expected table name but statement ended prematurely.");
            }

            Prefix = table.Text;
        }

        // Parse, returns the true/false depending on if default values are present
        // or not
        public bool ParseSelectItem(Tokenizer statement) {
            Token def = statement.PeekToken();

            if (def.Equals("DEFAULT")) {
                statement.NextToken();
                statement.ExpectWord("VALUES");
                IsDistinct = true;
                return true;
            }
            else {
                return false;
            }
        }

        // Parse the column list
        public void ParseCriteria(Tokenizer statement) {
            // The column list must open with '('; the inherited ParseSelectList then reads names
            // up to ')'.
            bool open = statement.NextToken().Equals("(");
            if (!open) {
                throw statement.CreateError("Expected '(' but found: " + statement.Current());
            }

            this.ParseSelectList(statement, ")");
        }

        // Parse list of values
        public void ParseValues(Tokenizer tokenStream) {
            // Discard "VALUES" token
            bool values = tokenStream.NextToken().Equals("VALUES");
            if (!values) {
                throw tokenStream.CreateError("Expected 'VALUES' but found: " + tokenStream.Current());
            }

            // Discard '(' token
            bool open = tokenStream.NextToken().Equals("(");
            if (!open) {
                throw tokenStream.CreateError("Expected '(' but found: " + tokenStream.Current());
            }

            // t counts the values read so far and is also the index of the column that receives
            // the next value.
            int t = 0;
            for (;;) {
                Token value = tokenStream.NextToken();
                if (value.IsEmpty()) {
                    throw tokenStream.CreateError("Expected value but statement ended prematurely.");
                }

                // Checked before assignment, so a surplus value fails here rather than indexing
                // past the column list.
                if (t >= SelectItems.CountItems()) {
                    throw tokenStream.CreateError("VALUE clause has more values than the column list.");
                }

                if (value.Equals(Token.Placeholder)) {
                    // Each placeholder becomes a named parameter "@n" taken from the statement's
                    // NextParameterIndex, which then advances, so the placeholders in one
                    // statement get distinct names.
                    value = new Token("@" + NextParameterIndex++, SqlValueKind.IDENTIFIER);
                }
                // Values are matched to columns by position; for (a, b) VALUES (1, ?), column a
                // gets 1 and b gets the parameter token.
                SelectItems.GetAt(t).Value = value;
                t++;

                value = tokenStream.NextToken();
                if (value == null) {
                    throw tokenStream.CreateError("Expected ')' but statement ended prematurely.");
                }
                if (value.Equals(")")) {
                    break;
                }
                if (!value.Equals(",")) {
                    throw tokenStream.CreateError("Expected ',' but found: " + value);
                }

            }
            // Together with the check inside the loop, this makes the value count equal the column
            // count.
            if (t < SelectItems.CountItems()) {
                throw tokenStream.CreateError("VALUES clause has fewer values than the column list.");
            }
        }
    }
}
