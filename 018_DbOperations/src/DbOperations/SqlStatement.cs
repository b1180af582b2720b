/*
 * Turns SQL text into a parsed statement tree and wraps it with its text, kind and any parse
 * error. Parse first checks whether the text starts with '<'; if so, it builds an XML transform
 * statement and skips the SQL parser. Otherwise the first keyword chooses which statement class
 * reads the rest of the text. For the main query kinds, Prepare then rewrites table and column
 * names. It strips schema prefixes, rejects unknown table qualifiers and keeps a qualifier only
 * when joins need it. Render can later rebuild the SQL text from the tree, replacing the stored
 * text.
 */
using System;
using Community.CsharpSqlite.SQLiteClient;

namespace DbOperations
{
    public partial class SqlStatement
    {
        /// <summary>
        /// Both _Result.Statement and Owner get the same tree, which is null for failed or empty
        /// parses. The error starts cleared, so Parse sets _Result.Error after construction when a
        /// parse fails.
        /// </summary>
        protected internal SqlStatement(string sql, SelectQuery2 stmt, StatementKind opcode)
        {
            _Result.Error = null;
            _Result.Statement = stmt;
            _Sql = sql;
            Owner = stmt;
            _Opcode = opcode;
        }

        /// <summary>
        /// Returns the text given to the constructor until Render runs, which replaces it with the
        /// rendered SQL.
        /// </summary>
        public string GetSql()
        {
            return _Sql;
        }

        /* Returns the create statement for the current statement, or null */
        public CreateTableStatement GetCreate()
        {
            // The 'as' cast also yields null when the parse failed, because the stored statement
            // is then null.
            return _Result.Statement as CreateTableStatement;
        }

        /* Returns the select statement for the current statement, or null */
        public SelectQuery GetSelect()
        {
            return _Result.Statement as SelectQuery;
        }

        /// <summary>
        /// Static, so one flag is shared by every parse; while set, Parse(SqlParser) skips Prepare
        /// and leaves names exactly as parsed.
        /// </summary>
        private static bool Debugging = false;
        /// <summary>
        /// Same object as _Result.Statement, kept as a public field.
        /// </summary>
        public SelectQuery2 Owner;
        private string _Sql;

        /// <summary>
        /// Holds the parsed tree in Statement and any failure in Error; callers tell success from
        /// failure by which of the two is set.
        /// </summary>
        private SqliteParameterCollection.ParseResult _Result = new SqliteParameterCollection.ParseResult();

        /// <summary>
        /// The statement kind picked from the leading keyword; it remains TSQL_OP_NONE for the
        /// empty-statement result.
        /// </summary>
        private StatementKind _Opcode = StatementKind.TSQL_OP_NONE;

        #region Statement Generators

        /// <summary>
        /// Parses a sql statement from its text.
        /// </summary>
        public static SqlStatement Parse(string text, Boolean DebugMode)
        {
            // XML input is caught before the SQL tokenizer sees it and is returned with
            // TSQL_OP_TRANSFORM; the debug flag has no effect on that path.
            object processed = ToXMLProcess(text);
            if (processed != null)
                return (SqlStatement)processed;


            // The flag is set only around the inner Parse call and reset afterwards, so a later
            // call without debug mode runs Prepare again.
            Debugging = DebugMode;
            SqlStatement stmt = Parse(new SqlParser(text));
            Debugging = false;

            return stmt;
        }


        /// <summary>
        /// Parses a sql statement from its text.
        /// </summary>
        public static SqlStatement Parse(string text)
        {
            // Same as the two-argument overload with debug mode off, so Prepare runs for the
            // statement kinds it handles.
            SqlStatement stmt = Parse(text, false);

            return stmt;
        }


        /// <summary>
        /// Reads the first token, then lets the matching statement class consume the rest of the
        /// parser's input. Any exception thrown while building or preparing is caught here. It
        /// comes back as a statement whose Error is set and whose tree is null, so callers check
        /// Error instead of catching.
        /// </summary>
        private static SqlStatement Parse(SqlParser p)
        {

            StatementKind opcode = StatementKind.TSQL_OP_NONE;
            SelectQuery2 stmt = null;
            try
            {
                // Marks the parser position before reading the first token.
                p.MarkPosition();
                Token s = p.ExpectIdentifier();
                if (s.IsWord())
                {
                    // Returns at once, without the keyword dispatch or Prepare; the result has no
                    // tree and carries an error built by the parser.
                    SqlStatement empty = new SqlStatement(p.SqlText(), null, opcode);
                    empty._Result.Error = p.CreateError(Messages.Format("Empty statement.", new object[0]));
                    return empty;
                }

                // Each branch sets the opcode before building the statement. If a constructor
                // throws, the catch block still records which kind was being parsed.
                if (TokenMatcher.SameAs<object, object>(s, "SELECT", 623, 525))
                {
                    opcode = StatementKind.TSQL_OP_SELECT;
                    stmt = new SelectQuery(p);
                }
                else if (TokenMatcher.SameAs<object, object>(s, "DELETE", 764, 670))
                {
                    opcode = StatementKind.TSQL_OP_DELETE;
                    stmt = new SelectStatement(p);
                }
                else if (TokenMatcher.SameAs<object, object>(s, "INSERT", 525, 623))
                {
                    opcode = StatementKind.TSQL_OP_INSERT;
                    stmt = new InsertStatementCopy(p);
                }
                else if (TokenMatcher.SameAs<object, object>(s, "UPSERT", 668, 766))
                {
                    opcode = StatementKind.TSQL_OP_REPLACE;
                    stmt = new UpsertStatement(p);
                }
                else if (TokenMatcher.SameAs<object, object>(s, "UPDATE", 272, 370))
                {
                    opcode = StatementKind.TSQL_OP_UPDATE;
                    stmt = new UpdateStatement(p);
                }
                else if (TokenMatcher.SameAs<object, object>(s, "CACHE", 836, 806))
                {
                    opcode = StatementKind.TSQL_OP_CACHE;
                    stmt = new ParameterStore(p);
                }
                else if (TokenMatcher.SameAs<object, object>(s, "CHECKCACHE", 476, 446))
                {
                    opcode = StatementKind.TSQL_OP_CHECKQUERY;
                    stmt = new CollectionHelper(p);
                }
                else if (TokenMatcher.SameAs<object, object>(s, "REPLICATE", 605, 575))
                {
                    opcode = StatementKind.TSQL_OP_REPLICATE;
                    stmt = new TextComparer(p);
                }
                else if (TokenMatcher.SameAs<object, object>(s, "GETDELETED", 816, 850))
                {
                    opcode = StatementKind.TSQL_OP_GETDELETED;
                    stmt = new SelectStatement2(p);
                }
                else if (TokenMatcher.SameAs<object, object>(s, "METAQUERY", 795, 889))
                {
                    opcode = StatementKind.TSQL_OP_METAQUERY;
                    stmt = new MetaQueryCommand(p);
                }
                else if (TokenMatcher.SameAs<object, object>(s, "MEMORYQUERY", 330, 296))
                {
                    opcode = StatementKind.TSQL_OP_MEMORYQUERY;
                    stmt = new MemoryQueryCommand(p);
                }
                else if (TokenMatcher.SameAs<object, object>(s, "LOADMEMORYQUERY", 467, 433))
                {
                    opcode = StatementKind.TSQL_OP_LOADMEMORYQUERY;
                    stmt = new LoadMemoryQuery(p);
                }
                else if (TokenMatcher.SameAs<object, object>(s, "RESET", 848, 818))
                {
                    opcode = StatementKind.TSQL_OP_RESET;
                    stmt = new IntTables(p);
                }
                else if (TokenMatcher.SameAs<object, object>(s, "EXEC", 67, 33) || TokenMatcher.SameAs<object, object>(s, "EXECUTE", 494, 396))
                {
                    opcode = StatementKind.TSQL_OP_EXEC;
                    stmt = new ExecStatement(p);
                }
                else if (TokenMatcher.SameAs<object, object>(s, "CALL", 710, 676))
                {
                    opcode = StatementKind.TSQL_OP_CALL;
                    stmt = new StoredProcedureCall(p);
                }
                else if (TokenMatcher.SameAs<object, object>(s, "CREATE", 284, 382))
                {
                    opcode = StatementKind.TSQL_OP_CREATE;
                    stmt = new CreateTableStatement(p);
                }
                else if (TokenMatcher.SameAs<object, object>(s, "DROP", 636, 542))
                {
                    opcode = StatementKind.TSQL_OP_DROP;
                    stmt = new DropTableStatement(p);
                }
                else if (TokenMatcher.SameAs<object, object>(s, "COMMIT", 385, 483))
                {
                    opcode = StatementKind.TSQL_OP_COMMIT;
                    stmt = new IntHelper(p);
                }
                else
                {
                    // Set before throwing, so the failed statement built in the catch block
                    // reports TSQL_OP_INVALID with the unrecognized keyword in its error.
                    opcode = StatementKind.TSQL_OP_INVALID;
                    throw p.CreateError(Messages.Format("Unrecognized keyword: {0}", new object[] { s.Text }));
                }

                // Only SelectQuery, InsertStatement, UpdateStatement and SelectStatement trees are
                // prepared directly. A ParameterStore is prepared only when its SubStatement is a
                // SelectQuery, and then only that inner query. All other kinds keep their names as
                // parsed.
                if (!Debugging && (stmt is SelectQuery || stmt is InsertStatement || stmt is UpdateStatement || stmt is SelectStatement))
                    Prepare(stmt);
                else if (!Debugging && stmt is ParameterStore && ((ParameterStore)stmt).SubStatement is SelectQuery)
                    Prepare(((ParameterStore)stmt).SubStatement);
            }
            catch (Exception e)
            {
                // The error goes into the result instead of escaping; this also covers the "No
                // such table" errors thrown from Prepare.
                SqlStatement failed = new SqlStatement(p.SqlText(), null, opcode);
                failed._Result.Error = e;
                return failed;
            }

            // Reached only when parsing and any Prepare step succeeded, so Error stays null here.
            return new SqlStatement(p.SqlText(), stmt, opcode);
        }


        /// <summary>
        /// Set the tables for fields from the statement
        ///     taking in to account the Table Aliases
        /// </summary>
        /// <param name="stmt">The statement to set the tablenames of</param>
        public static void Prepare(SelectQuery2 stmt)
        {
            // The main table name loses its schema prefix unless its token was quoted. For
            // example, dbo.users becomes users if the period search finds the dot.
            if (stmt.EmptyToken == null || !stmt.EmptyToken.IsQuoted)
                stmt.TableName = StripSchema(stmt.TableName);

            // Each name added to this list goes through ConvertToLower first, and qualifiers are
            // looked up the same way.
            ExpressionList<string> TableNames = new ExpressionList<string>();
            TableNames.Add(SelectStatement2.ConvertToLower<string>(stmt.TableName, 638, 525));

            ParamCursor aliases = stmt.ColumnAliases.GetKeys();
            while (aliases.MoveNext())
            {
                string alias = (string)aliases.GetCurrent();
                string value = stmt.ColumnAliases.Get(alias);
                // When a column-alias entry has a non-empty value, that value is treated as an
                // alias. Every TableAliases key whose value equals it becomes a usable table name.
                if (value != null && CreateTableStatement.GetTextLength<string>(value, 930, '\u0383') > 0)
                {
                    ParamCursor tables = stmt.TableAliases.GetKeys();
                    while (tables.MoveNext())
                    {
                        string tableKey = (string)tables.GetCurrent();
                        string table = stmt.TableAliases.Get(tableKey);
                        if (table != null && SqliteDataSourceEnumerator.StringEquals<string, string>(table, alias, 229, '£'))
                        {
                            TableNames.Add(SelectStatement2.ConvertToLower<string>(tableKey, 860, 815));
                        }
                    }
                }
                else
                {
                    // An entry with an empty or null value contributes its own key. The schema is
                    // stripped unless the recorded token is quoted.
                    Token t = stmt.ColumnTokens.Get(alias) as Token;
                    if (t == null || !t.IsQuoted)
                        TableNames.Add(SelectStatement2.ConvertToLower<string>(StripSchema(alias), 223, 172));
                    else
                        TableNames.Add(SelectStatement2.ConvertToLower<string>(alias, 226, 145));
                }
            }

            // Joins may be null, so join handling is skipped for statements without them. Each
            // join's table name is stripped unless its terminator token is quoted.
            if (stmt.Joins != null)
            {
                foreach (SqlParameterHelper join in stmt.Joins)
                {
                    if (join.Terminator == null || !join.Terminator.IsQuoted)
                        join.Suffix = StripSchema(join.Suffix);

                    if (join.Condition != null)
                        QualifyTable(join.Condition, stmt, TableNames);
                }
            }

            // Every selected column, including those nested inside function expressions, is
            // checked and rewritten against the collected table names.
            foreach (ByteLookup expr in stmt.Columns)
            {
                SetTablesInFrom(expr, stmt, TableNames);
            }

            if (stmt.GroupBy != null)
            {
                foreach (Token s in stmt.GroupBy)
                {
                    // Group-by tokens are rewritten in place. Quoted tokens keep their text
                    // unchanged.
                    s.Text = SetTablesInField(s, stmt, TableNames);
                }
            }

            if (stmt.OrderBy != null)
            {
                foreach (DomainContext order in stmt.OrderBy)
                {
                    if (order.Source != null)
                    {
                        // An asterisk source only loses its schema prefix. Any other source goes
                        // through SetTablesInField, which may throw for an unknown qualifier.
                        if (order.Source.Kind == TokenKind.TK_ASTERISK)
                            order.SourceName = StripSchema(order.SourceName);
                        else
                            order.SourceName = SetTablesInField(order.Source, stmt, TableNames);
                    }
                }
            }

            // The WHERE tree is qualified last among the clauses, using the same table-name list.
            if (stmt.Where != null)
                QualifyTable(stmt.Where, stmt, TableNames);

            //correct the alias map
            ProviderRegistry<string, string> aliasMap = new ProviderRegistry<string, string>();
            // Rebuilds the column-alias map so that unquoted keys lose their schema prefix; the
            // values are copied unchanged. If two keys strip to the same name, the later Set call
            // decides the stored value.
            aliases = stmt.ColumnAliases.GetKeys();
            while (aliases.MoveNext())
            {
                string alias = (string)aliases.GetCurrent();
                string key = alias;
                Token t = stmt.ColumnTokens.Get(alias) as Token;
                if (t == null || !t.IsQuoted)
                    key = StripSchema(alias);
                aliasMap.Set(key, stmt.ColumnAliases.Get(alias));
            }
            stmt.ColumnAliases = aliasMap;

            //correct the table map
            ProviderRegistry<string, string> tableMap = new ProviderRegistry<string, string>();
            // Rebuilds the table-alias map with unchanged keys. Each value loses its schema prefix
            // unless a quoted token is recorded for it in ColumnTokens.
            ParamCursor tableKeys = stmt.TableAliases.GetKeys();
            while (tableKeys.MoveNext())
            {
                string tableKey = (string)tableKeys.GetCurrent();
                string table = stmt.TableAliases.Get(tableKey);
                string value = table;
                Token t = stmt.ColumnTokens.Get(table) as Token;
                if (t == null || !t.IsQuoted)
                    value = StripSchema(table);
                tableMap.Set(tableKey, value);
            }
            stmt.TableAliases = tableMap;
        }



        /// <summary>
        /// Walks a condition tree. A BinaryCondition recurses into both sides. Any other node is
        /// cast to ComparisonCondition, so a different leaf type throws InvalidCastException.
        /// </summary>
        public static void QualifyTable(Condition H, SelectQuery2 stmt, ExpressionList<string> TableNames)
        {
            if (H is BinaryCondition)
            {
                QualifyTable(((BinaryCondition)H).Left, stmt, TableNames);
                QualifyTable(((BinaryCondition)H).Right, stmt, TableNames);
            }
            else
            {
                ComparisonCondition text = (ComparisonCondition)H;
                // The left token is always rewritten, but the right token only when it is an
                // identifier (TK_ID), so literal values are left alone.
                text.LeftToken.Text = SetTablesInField(text.LeftToken, stmt, TableNames);
                if (text.RightToken.Kind == TokenKind.TK_ID)
                    text.RightToken.Text = SetTablesInField(text.RightToken, stmt, TableNames);

                // A left-side expression, if present, is also rewritten, including any function
                // arguments inside it.
                if (text.LeftExpression != null)
                    SetTablesInFrom((ByteLookup)text.LeftExpression, stmt, TableNames);
            }
        }

        /// <summary>
        /// Function expressions are handled recursively through their children, so only plain
        /// column leaves are renamed.
        /// </summary>
        static void SetTablesInFrom(ByteLookup H, SelectQuery2 stmt, ExpressionList<string> TableNames)
        {
            if (H is FunctionExpression)
            {
                foreach (ByteLookup fromItem in ((FunctionExpression)H).GetChildren())
                {
                    SetTablesInFrom(fromItem, stmt, TableNames);
                }
            }
            else
            {
                SetTablesInColumn(H, stmt, TableNames);
            }
        }

        /// <summary>
        /// Keeps the text after the period found by LastIndexOfChar. When that search returns -1,
        /// the input is returned as is. For example, with index 3 in "dbo.users", the result starts
        /// at 4: "users".
        /// </summary>
        public static string StripSchema(string s)
        {
            int periodIndex = SelectQuery2.LastIndexOfChar<string>(s, '.', 'ª', 227);
            if (periodIndex != -1)
            {
                s = ListSplitter.Substring(s, periodIndex + 1);
            }
            return s;
        }

        /// <summary>
        /// Returns the new text instead of changing the token. Given "s.t.col" with t a known
        /// table, the result is "col" without joins, or "t.col" when joins exist and FindTableName
        /// resolves t. Any leading parts before the qualifier are dropped.
        /// </summary>
        static string SetTablesInField(Token H, SelectQuery2 stmt, ExpressionList<string> TableNames)
        {
            if (H.IsQuoted)
                return H.Text;

            string[] parts = (string[])TextBuffer.Split2<string>(H.Text, new char[] { '.' }, 422, 440);
            string newText = "";
            if (parts.Length > 0)
            {
                if (parts.Length > 1)
                {
                    //ensure that the table can be used
                    string key = parts[parts.Length - 2];
                    // The qualifier is the second-to-last part. If it is non-empty and missing
                    // from the table-name list, parsing fails with "No such table", which Parse
                    // turns into the statement's Error.
                    if (key != null && CreateTableStatement.GetTextLength<string>(key, 458, 'ǫ') > 0 && !TableNames.Contains(SelectStatement2.ConvertToLower<string>(key, 1015, 900)))
                    {
                        throw Messages.Error("Parser", "No such table [{0}].", new object[] { key });
                    }

                    //use the proper tablename for it
                    if (stmt.Joins.GetCount() > 0 && FindTableName(parts[parts.Length - 2], stmt) != null)
                    {
                        newText = CreateTableStatement.JoinText<string, string>(parts[parts.Length - 2], ".", 413, 408);
                    }
                }

                newText += parts[parts.Length - 1];
            }
            else
            {
                // Reached only when the split returns no parts; the original text is returned.
                newText = H.Text;
            }

            return newText;
        }

        /// <summary>
        /// Works like SetTablesInField but changes the expression in place. A quoted name token
        /// leaves the expression untouched.
        /// </summary>
        static void SetTablesInColumn(ByteLookup expr, SelectQuery2 stmt, ExpressionList<string> TableNames)
        {
            if (expr.NameToken.IsQuoted)
            {
                return;
            }

            string[] parts = (string[])TextBuffer.Split2<string>(expr.Name, new char[] { '.' }, 753, 751);
            // Name is cleared first so the qualifier and the last part can be appended to it.
            expr.Name = "";
            if (parts.Length > 0)
            {
                if (parts.Length > 1)
                {
                    //ensure that the table can be used
                    string key = parts[parts.Length - 2];
                    if (key != null && CreateTableStatement.GetTextLength<string>(key, 480, 'ǁ') > 0 && !TableNames.Contains(SelectStatement2.ConvertToLower<string>(key, 806, 853)))
                    {
                        throw Messages.Error("Parser", "No such table [{0}].", new object[] { key });
                    }

                    //use the proper tablename for it
                    if (stmt.Joins.GetCount() > 0)
                    {
                        string tableName = FindTableName(parts[parts.Length - 2], stmt);
                        expr.Name = CreateTableStatement.JoinText<string, string>(parts[parts.Length - 2], ".", 568, 573);
                        expr.TableName = tableName;
                    }
                }

                expr.Name += parts[parts.Length - 1];
            }

        }

        /// <summary>
        /// Attempts to match a Tablename to a tablename that is used in the current Select Statement;
        /// taking the table alias into account.
        /// </summary>
        /// <param name="s">Tablename</param>
        /// <returns>a tablename with an alias attached that matches the query, or null if it's not found.</returns>
        static string FindTableName(string s, SelectQuery2 stmt)
        {
            // First it checks the main table name, then each join's table name, comparing
            // lower-cased text; either match returns s itself. Failing that, it looks s up among
            // TableAliases keys and returns that alias's table without its schema part. For
            // example, u mapped to dbo.users gives "users".
            string original = null;
            if (SqliteDataSourceEnumerator.StringEquals<string, string>(SelectStatement2.ConvertToLower<string>(s, 957, 974), SelectStatement2.ConvertToLower<string>(stmt.TableName, 22, 101), 843, '̍'))
            {
                original = s;
            }
            else
            {
                // The loop does not stop at the first match; every match sets the same value, so
                // the result is unchanged.
                foreach (SqlParameterHelper join in stmt.Joins)
                {
                    if (SqliteDataSourceEnumerator.StringEquals<string, string>(SelectStatement2.ConvertToLower<string>(s, 888, 779), SelectStatement2.ConvertToLower<string>(join.Suffix, 186, 201), 434, 'Ǵ'))
                    {
                        original = s;
                    }
                }
            }

            if (original == null)
            {
                ParamCursor c = stmt.TableAliases.GetKeys();
                while (c.MoveNext())
                {
                    string key = (string)c.GetCurrent();
                    if (ListSplitter.SameName(s, key))
                    {
                        string originalTableName = stmt.TableAliases.Get(key);
                        original = originalTableName;

                        // The last period-separated piece of the aliased table name is kept, so a
                        // schema prefix does not appear in the result.
                        string[] originalPieces = (string[])TextBuffer.Split2<string>(originalTableName, new char[] { '.' }, 514, 540);
                        if (originalPieces.Length > 0)
                        {
                            original = originalPieces[originalPieces.Length - 1];
                        }
                        break;
                    }
                }
            }

            return original;
        }

        /// <summary>
        /// Skips leading whitespace and looks at the first visible character. Only a '&lt;' there
        /// makes the text an XML transform. Empty or all-whitespace text returns null and falls
        /// through to the SQL parser.
        /// </summary>
        private static SqlStatement ToXMLProcess(string text)
        {
            int index = 0;

            while (index < CreateTableStatement.GetTextLength<string>(text, 598, 'ɷ') && SelectQuery2.IsWhitespaceChar(SelectQuery.LookupChar<string>(text, index, 711, 700), 714, 'ʡ'))
                index++;

            if (index < CreateTableStatement.GetTextLength<string>(text, 514, 'ȣ') && SelectQuery.LookupChar<string>(text, index, 765, 646) == '<')
            {
                XmlTransformStatement tp = new XmlTransformStatement(text);
                return new SqlStatement(text, tp, StatementKind.TSQL_OP_TRANSFORM);
            }

            return null;
        }

        #endregion

        /// <summary>
        /// Re-renders the parsed tree with the given quote style and stores the result, so later
        /// GetSql calls return the rendered text. A failed parse has no tree, so the original text
        /// is returned unchanged.
        /// </summary>
        public String Render(QuoteStyle sc)
        {
            if (_Result.Statement != null)
            {
                // When the style is enabled, a SelectQuery with a subquery has it merged into the
                // outer query before rendering. This changes the stored tree itself, not just the
                // output.
                if (sc.IsEnabled())
                {
                    if (_Result.Statement is SelectQuery && ((SelectQuery)_Result.Statement).SubQuery != null)
                        ((SelectQuery)_Result.Statement).MergeSubQuery();
                }

                _Sql = _Result.Statement.Render(sc);
            }

            return _Sql;
        }

    }
}
