/*
 * Parses an INSERT statement from the SqlParser token stream in its constructor and renders it
 * back to SQL text through RenderPrefix. The constructor calls the helpers in a fixed order:
 * ParseColumn reads INTO and the table name, ParseWhereCriteria detects DEFAULT VALUES,
 * ParseColumnList reads the bracketed column list, and then either an INSERT-SELECT is parsed into
 * a nested SelectStatement or ParseValues fills each column's Value. The table name in RawText,
 * the Columns collection, ContainsWildcard and the nested select are the state RenderPrefix later
 * reads to rebuild the statement.
 */
using System;
using System.Data.Common;
using MelmeTro;

namespace SqliteOpsx

{
    public class InsertStatement : SqlSelectParser
    {
        /// <summary>
        /// Set only when the statement is INSERT-SELECT; RenderPrefix uses null to pick the VALUES
        /// or DEFAULT VALUES form.
        /// </summary>
        private SelectStatement selectStatement = null;
        /// <summary>
        /// Leading word written by RenderPrefix; subclasses assign it in their constructors.
        /// </summary>
        protected internal string Keyword = "INSERT";

        public InsertStatement()
        {
        }

        // INSERT INTO [ schema-name . ] table-name [ ( column-list ) ] VALUE (...)
        // INSERT INTO [ schema-name . ] table-name [ ( column-list ) ] SELECT column-list
        public InsertStatement(SqlParser parser)
        {
            ParseColumn(parser);
            Token token;

            // Consumes DEFAULT VALUES if present, so a default insert skips both the column list
            // and the VALUES clause below.
            bool isDefault = ParseWhereCriteria(parser);

            if (!isDefault)
            {
                ParseColumnList(parser);
            }

            token = parser.PeekToken();

            if (token.Equals("SELECT"))
            {
                parser.NextToken();
                selectStatement = new SelectStatement(parser);

                // Every insert column needs exactly one select column, because the pairing below
                // is by position.
                if (selectStatement.Columns.Count() != Columns.Count())
                {
                    throw parser.CreateSyntaxError(ErrorFactory.Format("SQL column count does not match."));
                }

                for (int index = 0; index < Columns.Count(); index++)

                    if (Columns.Get(index).Name.EndsWith("*") || selectStatement.Columns.Get(index).Name.EndsWith("*"))
                    {
                        throw ErrorFactory.Create("QueryException", "Column name '*' cannot be used for INSERT-SELECT query.");
                    }
                    else
                    {
                        // Renames the select column to its target insert column, e.g. INSERT INTO
                        // t (a) SELECT x renders the select column aliased as a.
                        selectStatement.Columns.Get(index).Alias = Columns.Get(index).Name;
                    }
            }
            else
            {
                if (!isDefault)
                {
                    ParseValues(parser);
                }
                // Runs for both the VALUES and DEFAULT VALUES paths, but not after INSERT-SELECT.
                ReadColumnNames(parser);
            }
        }

        /// <summary>
        /// Returns a new empty InsertStatement; parsed table, columns and select are not carried
        /// into it.
        /// </summary>
        protected internal override SqlSelectParser Clone()
        {
            SqlSelectParser clone = new InsertStatement();

            return clone;
        }

        public override string RenderPrefix(SqlParameterFormatter formatter)
        {
            SqlBuilder builder = new SqlBuilder();

            builder.Append(Keyword);
            builder.Append(" INTO ");
            // The table name passes through the formatter like the column names do.
            builder.Append(formatter.FormatParameter(RawText));

            if (Columns.Count() > 0)
            {
                builder.Append(" (");

                for (int index = 0; index < Columns.Count(); index++)
                {
                    if (index > 0) builder.Append(", ");
                    builder.Append(formatter.FormatParameter(Columns.Get(index).Name));
                }

                builder.Append(")");
            }

            if (selectStatement != null)
            {
                builder.Append(" ");
                builder.Append(selectStatement.RenderPrefix(formatter));
            }
            else if (ContainsWildcard)
            {
                // ContainsWildcard here only means DEFAULT VALUES was parsed.
                builder.Append(" DEFAULT VALUES");
            }
            else
            {
                if (Columns.Count() > 0)
                {
                    builder.Append(" VALUES (");

                    for (int index = 0; index < Columns.Count(); index++)
                    {
                        if (index > 0) builder.Append(", ");
                        // Identifiers and parameters such as @0 are emitted by the token itself;
                        // literals go through RenderToken. With a formatter that leaves names as
                        // they are, columns a, b holding @0 and 5 give INSERT INTO t (a, b) VALUES
                        // (@0, 5).
                        if (Columns.Get(index).Value.IsNameOrParameter())
                        {
                            builder.Append(Columns.Get(index).Value.ToSql(formatter));
                        }
                        else
                        {
                            builder.Append(SqlParser.RenderToken(Columns.Get(index).Value, formatter));
                        }
                    }

                    builder.Append(")");
                }
            }

            return builder.ToString();
        }

        public void ParseColumn(SqlParser parser)
        {
            parser.ExpectKeyword("INTO");
            Token token = parser.NextToken();

            if (token.IsEmpty())
            {
                throw parser.CreateSyntaxError(ErrorFactory.Format("Expected table name but statement ended prematurely."));
            }

            // The table token and its text are kept separately; RenderPrefix writes RawText.
            LastToken = token;
            RawText = token.Text;
        }

        public bool ParseWhereCriteria(SqlParser parser)
        {
            Token token = parser.PeekToken();

            if (token.Equals("DEFAULT"))
            {
                parser.NextToken();
                parser.ExpectKeyword("VALUES");
                // Consumes both keywords and records the default form for RenderPrefix.
                ContainsWildcard = true;

                return true;
            }

            return false;
        }

        public void ParseColumnList(SqlParser parser)
        {
            if (!parser.NextToken().Equals("("))
                throw parser.CreateSyntaxError(ErrorFactory.Format("Expected '('. Found: {0}", parser.GetCurrentToken()));

            // Fills Columns up to the closing bracket; ParseValues later checks its values against
            // this count.
            ParseResultColumns(parser, ")");
        }

        public void ParseValues(SqlParser parser)
        {
            if (!parser.NextToken().Equals("VALUES"))
                throw parser.CreateSyntaxError(ErrorFactory.Format("Expected 'VALUES'. Found: {0}", parser.GetCurrentToken()));

            if (!parser.NextToken().Equals("("))
                throw parser.CreateSyntaxError(ErrorFactory.Format("Expected '('. Found: {0}", parser.GetCurrentToken()));

            // Position of the next value, matched one to one with Columns by index.
            int n = 0;

            while (true)
            {
                Token token = parser.NextToken();

                if (token.IsEmpty())
                {
                    throw parser.CreateSyntaxError(ErrorFactory.Format("Expected value but statement ended prematurely."));
                }

                // Checked before assigning, so Columns.Get(n) is never asked for an index past the
                // list.
                if (n >= Columns.Count())
                {
                    throw parser.CreateSyntaxError(ErrorFactory.Format("VALUE clause has more values than the column list."));
                }

                if (token.Equals(Token.Placeholder))
                {
                    // Each ? becomes a numbered parameter from the shared counter; with
                    // NextParameterIndex at 0, VALUES (?, 5, ?) yields @0, 5, @1.
                    token = new Token("@" + (NextParameterIndex++), TokenKind.Identifier);
                }

                Columns.Get(n).Value = token;
                n++;

                token = parser.NextToken();

                if (token == null)
                {
                    throw parser.CreateSyntaxError(ErrorFactory.Format("Expected ')' but statement ended prematurely."));
                }

                if (token.Equals(")"))
                {
                    break;
                }

                if (!token.Equals(","))
                {
                    throw parser.CreateSyntaxError(ErrorFactory.Format("Expected ',', found '{0}'", token));
                }
            }

            // Fewer values than columns is also a syntax error, so every column ends up with a
            // Value.
            if (n < Columns.Count())
            {
                throw parser.CreateSyntaxError(ErrorFactory.Format("VALUE clause has more values than the column list."));
            }
        }

    }
}
