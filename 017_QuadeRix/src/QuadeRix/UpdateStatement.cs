using System;

namespace QuadeRix {
    /// <summary>
    /// Represents an SQL UPDATE statement which can modify data within a single table in a data source.
    /// </summary>
    public class UpdateStatement : SelectQuery2 {
        private MailConnection.Holder source = new MailConnection.Holder();

        /// <summary>
        /// Initializes a new instance of the <see cref="UpdateStatement"/> class.
        /// </summary>
        public UpdateStatement() {
        }

        /// <summary>Initializes a new instance of the <see cref="UpdateStatement"/> class.</summary>
        public UpdateStatement(SqlParser parser) {
            ParseTable(parser);
            object tk = parser.D();
            // Text "(" right after the table name selects the UPDATE (columns) SELECT form. Any
            // other token leads to the SET form.
            if (ConnectionFacade5.ValuesEqual<object, object>((Token)tk, "(", 1, 88)) {
                parser.v();
                ParseSelectColumns(parser, ")");
                parser.P("SELECT");
                this.source.Handler = new SelectQuery(parser);
                // Columns are paired with select items by position, so the two counts must be
                // equal.
                if (source.Handler.columns.GetItemCount() != columns.GetItemCount()) throw parser.j(ExceptionFactory.o("SQL column count does not match.", new object[] { }));

                for (int i = 0; i < columns.GetItemCount(); i++) {
                    if (TextHelper2.Matches<string, string>(columns.GetAt(i).Alias, "*", 247, 192) || TextHelper2.Matches<string, string>(source.Handler.columns.GetAt(i).Alias, "*", 377, 334))
                        throw ExceptionFactory.j("QueryException", "Column name '*' cannot be used for UPDATE-SELECT query.", new object[] {
                        });
                    // The i-th select column is retargeted to the i-th target column by setting
                    // its Path to the target's alias.
                    source.Handler.columns.GetAt(i).Path = columns.GetAt(i).Alias;
                }
                return;
            }
            ParseSetClauses(parser);
            // Only the SET form goes on to read a WHERE clause and record column names.
            SkipWhere(parser, true);
            RecordColumnNames(parser);
        }

        /// <summary>Creates a new instance of the object used for parsing the SQL statement into internal structure.</summary>
        /// <returns>A new UPDATE statement object.</returns>
        protected internal override SelectQuery2 CreateEmpty() {
            object result = new UpdateStatement();
            return (SelectQuery2) result;
        }

        /// <summary>
        /// Converts the UPDATE statement parse tree into a string.
        /// </summary>
        /// <returns>The SQL statement in string form.</returns>
        public override String BuildSql(IdentifierQuoter to) {
            object builder = new TextBuilder();
            (builder as TextBuilder).Append("UPDATE ").Append(to.QuoteIdentifier(hint)).Append(" ");
            // A source select means the statement is rebuilt as UPDATE t (cols) SELECT, and the
            // WHERE is not written.
            if (source.Handler != null) {
                (builder as TextBuilder).Append("(");
                for (int i = 0; i < columns.GetItemCount(); i++) {
                    if (i > 0)
                        ((TextBuilder) builder).Append(",");
                    (builder as TextBuilder).Append(to.QuoteIdentifier(columns.GetAt(i).Alias));
                }
                (builder as TextBuilder).Append(") ").Append(source.Handler.BuildSql(to));
            } else {
                (builder as TextBuilder).Append(" SET ");
                for (int i = 0; i < columns.GetItemCount(); i++) {
                    if (i > 0)
                        ((TextBuilder) builder).Append(", ");

                    ((TextBuilder) builder).Append(to.QuoteIdentifier(columns.GetAt(i).Alias)).Append(" = ");

                    // Parameters are written with the target quoter's prefix. Other values go
                    // through the parser's formatting.
                    if (columns.GetAt(i).Transport.IsParameter())
                        (builder as TextBuilder).Append(columns.GetAt(i).Transport.Resolve(to));
                    else
                        ((TextBuilder) builder).Append(SqlParser.P(columns.GetAt(i).Transport, to));
                }
                if (where != null) {
                    ((TextBuilder) builder).Append(" WHERE ");
                    WriteWhere(builder as TextBuilder, to);
                }
            }
            object result = EdiHelpers.FormatAsString<object>((TextBuilder) builder, 'ϓ', 917);
            return (string) result;
        }

        /// <summary>
        /// The first function called when a parse operation is started.
        /// </summary>
        /// <param name="parser">The tokenizer to parse.</param>
        public void ParseTable(SqlParser parser) {
            object tk = parser.v();
            if ((tk as Token).IsEmpty()) throw parser.j(ExceptionFactory.o("Expected table name but statement ended prematurely.", new object[] {
                }));

            delimiter = (Token)tk;
            // The table name is kept both as a token and as its plain text, which BuildSql quotes.
            hint = (tk as Token).Text;
        }

        /// <summary>Parses the assignment values phrase of the statement.</summary>
        /// <param name="parser">The tokenizer to parse.</param>
        public void ParseSetClauses(SqlParser parser) {
            parser.P("SET");

            while (true) {
                object col = parser.v();
                object op = parser.v();
                object val = parser.v();

                if ((col as Token).IsEmpty() || (op as Token).IsEmpty() || (val as Token).IsEmpty())
                    throw parser.j(ExceptionFactory.o("Expected column=value expression but statement ended prematurely.", new object[] {
                    }));

                // Each "?" becomes a numbered named parameter such as "@0", then "@1", in the
                // order the assignments appear.
                if (ConnectionFacade5.ValuesEqual<object, object>(val as Token, Token.Placeholder, 361, 304))
                    val = new Token(MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("@", parameterCounter++, 0, 13), ConnectionState2.State0);
                else if ((val as Token).Kind == ConnectionState2.State5 && ConnectionFacade5.ValuesEqual<object, object>(val as Token, "(", 29, 68)) {
                    val = parser.v();
                    parser.E(")");
                }

                columns.Add(new BusConnection9((col as Token).Text, "", (val as Token)));
                object tmp = parser.D();
                // The loop stops at the end of the statement or at WHERE, which is peeked but not
                // consumed. Any other separator besides "," is an error.
                if ((tmp as Token).IsEmpty()) break;
                if (ConnectionFacade5.ValuesEqual<object, object>(tmp as Token, "WHERE", 864, 825)) break;
                if (!ConnectionFacade5.ValuesEqual<object, object>(tmp as Token, ",", 797, 836))
                    throw parser.j(ExceptionFactory.o("Expected ',', found '{0}'", new object[] {
                        (Token)tmp
                    }));
                parser.v();
            }

        }

        /// <summary>Returns a reference to the SELECT statement that supplies the values of an UPDATE... SELECT statement.</summary>
        public SelectQuery GetSourceSelect() {
            object tmp = source.Handler;
            return tmp as SelectQuery;
        }

        internal sealed class TempState {
            internal StreamWrapper Source;
            internal bool Found;
            internal TempState() {
            }
        }
    }
}
