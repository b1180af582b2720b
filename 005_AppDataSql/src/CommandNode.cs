/*
 * Turns SQL text into parsed statement objects, each wrapped with its source text, and rewrites
 * their column and table references so catalog and schema prefixes are dropped. Parse goes through
 * ParseRequired. Text whose first non-blank character is '<' becomes a RawSql node. Any other text
 * is fed through a Tokenizer to ParseStatement, which picks a statement class from the first
 * keyword. For SELECT, INSERT, UPDATE and DELETE, QualifyNames then runs unless the thread-static
 * skipQualify flag is set for that parse. ToSql regenerates text from the held statement,
 * JoinStatements joins several statements with semicolons, and ParseBatch splits text on them.
 */
using System;
using System.Data;

namespace App.Data.Sql {
    /// <summary>
    /// Class encapsulates a piece of SQL script in a ResultSet query.
    /// </summary>
    internal class CommandNode {

        /// <summary>
        /// Source text of the node. ToSql overwrites it with regenerated SQL whenever a statement
        /// is held, so for FromText nodes it is the only output.
        /// </summary>
        private string text;
        /// <summary>
        /// Statement used to regenerate the text; it is null for nodes built by FromText.
        /// </summary>
        private SqlParserBase command;
        public SqlParserBase Statement;

        /// <summary>
        /// Runs in a fixed order. It first builds a lowercase list of every name a qualifier may
        /// use. It then rewrites join conditions, select items, GROUP BY tokens, FromItems names
        /// and the WHERE tree against that list. Last, it replaces Aliases with a copy whose keys
        /// are stripped. The alias map must still hold its original keys while names are rewritten,
        /// because ResolveTableName reads it. A qualifier that is not in the list makes QualifyName
        /// or QualifyColumn throw "No such table".
        /// </summary>
        public static void QualifyNames(SqlParserBase statement) {

            // E.g. "sales.dbo.Orders" becomes "Orders", so the main table is known by its last
            // segment only.
            statement.Prefix = StripQualifier(statement.Prefix);
            
            ListWrapper<string> tables = new ListWrapper<string>();
            // Names are stored lowercase because QualifyName and QualifyColumn lowercase the
            // qualifier before looking it up, which makes the check case-insensitive.
            tables.Add(statement.Prefix.ToLower());

            // Alias to table name map
            ListCursor aliases = statement.Aliases.GetKeyCursor();
            while (aliases.HasNext()) {
                string key = (string)aliases.NextItem();
                string Alias = statement.Aliases.GetValue(key);
                // An entry with a non-empty alias can be reached only through that alias; its key
                // is not added.
                if (Alias != null && Alias.Length > 0) {
                    tables.Add(Alias.ToLower());
                }
                else {
                    // Without an alias, the table name itself, stripped of its schema, is the
                    // valid qualifier.
                    tables.Add(StripQualifier(key).ToLower());
                }
            }

            if (statement.OrderByItems != null) {
                // OrderByItems holds the joins here as TableReference2 entries, and each join's
                // table name loses its schema prefix.
                using (WrapperEnumerator<TableReference2> joins = statement.OrderByItems.CreateEnumerator()) {
                    while (joins.MoveNext()) {
                        TableReference2 Join = joins.Current;
                        Join.TableName = StripQualifier(Join.TableName);
                        // Process new joins
                        SqlComparison NewJoin = (SqlComparison)Join.Condition;
                        if (NewJoin != null) {
                            // Both operands of a join condition are rewritten, unlike WHERE
                            // predicates, where QualifyCondition touches only the left side.
                            NewJoin.Left.Text = QualifyName(NewJoin.Left.Text, statement, tables);
                            NewJoin.Right.Text = QualifyName(NewJoin.Right.Text, statement, tables);
                        }
                    }
                }
            }

            using (WrapperEnumerator<Assignment> columns = statement.SelectItems.CreateEnumerator()) {
                while (columns.MoveNext()) {
                    // Goes through QualifyItem, so the arguments of function calls in the select
                    // list are rewritten too.
                    QualifyItem(columns.Current, statement, tables);
                }
            }

            // From clause

            // Alias is handled as it appear in the map.
            statement.Prefix = StripQualifier(statement.Prefix);

            if (statement.GroupByColumns != null)
            {
                using (WrapperEnumerator<Token> groups = statement.GroupByColumns.CreateEnumerator()) {
                    while (groups.MoveNext()) {
                        Token from = groups.Current;
                        // GROUP BY entries are plain tokens, so only their text is rewritten.
                        from.Text = QualifyName(from.Text, statement, tables);
                    }
                }
            }

            if (statement.FromItems != null) {
                using (WrapperEnumerator<OrderByItem> items = statement.FromItems.CreateEnumerator()) {
                    while (items.MoveNext()) {
                        OrderByItem a = items.Current;
                        // FromItems holds OrderByItem entries; only their Name is rewritten and
                        // the sort direction is kept.
                        a.Name = QualifyName(a.Name, statement, tables);
                    }
                }
            }

            // Where clause
            if (statement.WhereCriteria != null) {
                // Recurses through logical nodes down to each comparison.
                CommandNode.QualifyCondition(statement.WhereCriteria, statement, tables);
            }

            // Resolve possible alias names in FROM clause
            TypedTable<string, string> newAliases = new TypedTable<string, string>();
            // A fresh cursor is needed because the first one was used up while building the table
            // list.
            aliases = statement.Aliases.GetKeyCursor();
            while (aliases.HasNext()) {
                string key = (string)aliases.NextItem();

                // Alias
                newAliases.SetValue(StripQualifier(key), statement.Aliases.GetValue(key));
            }
            // From here on, alias keys are bare table names such as "Orders" instead of
            // "dbo.Orders".
            statement.Aliases = newAliases;


        }

        /// <summary>
        /// Walks the condition tree depth first. SqlLogical nodes recurse into both branches, and
        /// every other node is cast to SqlComparison. The comparison's left operand text is
        /// qualified, and a subquery, if present, is handled as an Assignment through QualifyItem.
        /// The right operand text is left as parsed.
        /// </summary>
        public static void QualifyCondition(SqlExpression condition, SqlParserBase statement, ListWrapper<string> tables) {
            
            // And
            if (condition is SqlLogical) {

                SqlLogical And = (SqlLogical)condition;

                // Left branch
                CommandNode.QualifyCondition(And.Left, statement, tables);

                // Right branch
                CommandNode.QualifyCondition(And.Right, statement, tables);
            }
            else // Predicate
            {
                SqlComparison P = (SqlComparison)condition;

                P.Left.Text = CommandNode.QualifyName(P.Left.Text, statement, tables);

                if (P.Subquery != null) {
                    CommandNode.QualifyItem((Assignment)P.Subquery, statement, tables);
                }
            }
        }

        /// <summary>
        /// A FunctionExpression is not qualified itself; its argument expressions are visited
        /// recursively, so COUNT(o.Id) reaches o.Id. Token arguments such as literals are left out
        /// by ExtractExpressions and stay untouched. Any other item is a column and goes to
        /// QualifyColumn.
        /// </summary>
        private static void QualifyItem(Assignment item, SqlParserBase statement, ListWrapper<string> tables) {

            if (item is FunctionExpression) {
                FunctionExpression Function = (FunctionExpression)item;
                using (WrapperEnumerator<Assignment> arguments = Function.ExtractExpressions().CreateEnumerator()) {
                    while (arguments.MoveNext()) {
                        CommandNode.QualifyItem(arguments.Current, statement, tables);
                    }
                }
            }
            else {
                QualifyColumn(item, statement, tables);
            }
        }

        // Get last name at indirection
        public static string StripQualifier(string N) {
            // Finds the last dot so only the final segment remains: "a.b.c" gives "c", and a name
            // without a dot is returned unchanged.
            int iDot = N.LastIndexOf('.');
            if (iDot != -1) {
                N = EncodingHelper.SubstringFrom(N, iDot + 1);	
            }
            return N;
        }

        // Try to resolve alias at first level - clear any Catalog info	
        private static string QualifyName(string s, SqlParserBase statement, ListWrapper<string> tables) {
            // Keeps at most the last two segments. E.g. for "cat.o.Price", the qualifier "o" must
            // be in the table list or an exception is thrown. If the statement has joins and
            // ResolveTableName("o") finds a match, the result is "o.Price"; otherwise it is just
            // "Price". So in statements without joins every qualifier is dropped. An empty
            // qualifier, as in ".Price", skips the check.
            string[] tokens = s.Split('.');
            string id = "";

            if (tokens.Length > 0) {
                if (tokens.Length > 1) {
                    // Resolve alias.
                    // If the indirectionName is in HashMap of alias's (containing appropriate
                    // table) then assign otherwise ignore (DB catalogue name)
                    string alias = tokens[tokens.Length - 2];
                    if (alias != null && alias.Length > 0 && !tables.Contains(alias.ToLower())) {
                        throw new Exception("No such table [" + alias + "].");
                    }

                    // Determine if Join or From.
                    if (statement.OrderByItems.CountItems() > 0 && ResolveTableName(tokens[tokens.Length - 2], statement) != null) {
                        // The qualifier is kept as written; it is not replaced by the resolved
                        // table name.
                        id += tokens[tokens.Length - 2] + ".";
                    }
                }
                id += tokens[tokens.Length - 1];
            }
            else {
                id = s;
            }

            return id;
        }

        private static void QualifyColumn(Assignment s, SqlParserBase statement, ListWrapper<string> tables) {

            // Follows the same rules as QualifyName, but rewrites the item in place. When joins
            // exist, it keeps the qualifier even if the qualifier resolves to nothing.
            string[] tokens = s.Name.Split('.');

            // Cleared first because the name is rebuilt piece by piece from the tokens.
            s.Name = "";

            if (tokens.Length > 0) {
                if (tokens.Length > 1) {
                    // Resolve alias.
                    // If the indirectionName is in HashMap of alias's (containing appropriate
                    // table) then assign otherwise ignore (DB catalogue name)
                    string alias = tokens[tokens.Length - 2];
                    if (alias != null && alias.Length > 0 && !tables.Contains(alias.ToLower())) {
                        throw new Exception("No such table [" + alias + "].");
                    }

                    // Determine if Join or From.
                    if (statement.OrderByItems.CountItems() > 0) {

                        string t = ResolveTableName(tokens[tokens.Length - 2], statement);

                        s.Name += tokens[tokens.Length - 2] + ".";
                        // Owner receives the resolved table name, or null when nothing matched.
                        // E.g. with joins and an alias entry "dbo.Orders" → "o", the column
                        // "o.Price" keeps the Name "o.Price" and gets the Owner "Orders". Without
                        // joins, the Name becomes "Price" and Owner is not touched.
                        s.Owner = t;
                    }
                }
                s.Name += tokens[tokens.Length - 1];
            }
        }

        // Returns real table name from original without schema part.
        private static string ResolveTableName(string s, SqlParserBase statement) {

            // Return value
            string rt = null;

            // Matches case-insensitively, first against the main table and then against each
            // join's table name; in both cases it returns the name as passed in. Only when neither
            // matches is the alias map searched by value, and then the key's last segment is
            // returned. Null means the name is neither a table nor an alias.
            if (s.ToLower().Equals(statement.Prefix.ToLower())) {
                rt = s;
            }
            else {
                using (WrapperEnumerator<TableReference2> joins = statement.OrderByItems.CreateEnumerator()) {
                    while (joins.MoveNext()) {
                        TableReference2 t = joins.Current;
                        if (s.ToLower().Equals(t.TableName.ToLower())) {
                            rt = s;
                        }
                    }
                }
            }

            if (rt == null) {
                ListCursor p = statement.Aliases.GetKeyCursor();
                while (p.HasNext()) {
                    string key = (string)p.NextItem();
                    string value = statement.Aliases.GetValue(key);

                    if (EncodingHelper.EqualsIgnoreCase(s, value)) {
                        rt = key;

                        // Strip out anything after last '.' if present
                        string[] t = key.Split('.');
                        // Split always yields at least one element, so this takes the last segment
                        // of the key.
                        if (t.Length > 0) {
                            rt = t[t.Length - 1];
                        }
                        // The first alias entry with a matching value wins.
                        break;
                    }
                }
            }

            return rt;
        }

        public string ToSql(NameFormatter formatter) {
            if (command != null) {
                // The text is regenerated on every call, so later changes to the statement show up
                // in the cached text.
                text = command.ToSqlWith(formatter);
            }
            return text;
        }

        public static string JoinStatements(CommandNode[] nodes) {
            // Uses NameFormatter.Default for every statement.
            string expressions = JoinStatementsWith(nodes, NameFormatter.Default);
            return expressions;
        }

        public static string JoinStatementsWith(CommandNode[] nodes, NameFormatter formatter) {
            System.Text.StringBuilder r = new System.Text.StringBuilder();

            // The separator goes before every statement except the first, so three nodes give "A;
            // B; C" with no trailing semicolon; an empty array gives an empty string.
            bool fst = true;

            foreach (CommandNode t in nodes) {
                if (!fst) {
                    r.Append("; ");
                }
                r.Append(t.ToSql(formatter));
                fst = false;
            }

            string p = r.ToString();
            return p;
        }

        /// <summary>
        /// Thread static, so it applies to any parse on the same thread that runs while it is set.
        /// ParseRequired resets it to false in a finally block, even when parsing throws.
        /// </summary>
        [ThreadStatic]
        private static bool skipQualify = false;

        public SelectStatement2 GetSelect() {
            // Null when the node holds any other statement type or no statement at all.
            SelectStatement2 D = command as SelectStatement2;
            return D;
        }

        protected internal CommandNode(string sql, SqlParserBase statement) {
            this.command = statement;
            this.text = sql;
            // Statement and command refer to the same object when constructed.
            Statement = statement;
        }

        public static CommandNode FromText(string sql) {
            // With no statement held, ToSql returns this text exactly as given.
            CommandNode node = new CommandNode(sql, null);
            return node;
        }

        public static CommandNode FromStatement(SqlParserBase statement) {
            // The initial text comes from the statement's own ToSql; calling ToSql on the node
            // later replaces it with the formatter's output.
            CommandNode node = new CommandNode(statement.ToSql(), statement);
            return node;
        }

        // Creates a new statement.
        public static CommandNode ParseRequired(string sql, bool skip) {
            // Check special case
            CommandNode statement = ParseRawSql(sql);
            // The '<' check runs before skipQualify is touched, so raw nodes are never qualified.
            if (statement != null) {
                return statement;
            }

            // ParseStatement reads this flag instead of taking a parameter, so it must be set
            // before parsing starts.
            skipQualify = skip;
            try {
                Tokenizer tokenStream = new Tokenizer(sql);
                statement = ParseStatement(tokenStream);
                if (statement == null) {
                    // ParseStatement returns null only when the first token is empty, e.g. for
                    // blank or whitespace-only text.
                    throw tokenStream.CreateError("Empty statement.");
                }
            }
            finally {
                skipQualify = false;
            }
            return statement;
        }

        public static CommandNode Parse(string sql) {
            // Qualification is always on for this entry point.
            return ParseRequired(sql, false);
        }

        /// <summary>
        /// Parses statements separated by semicolons outside quotes and brackets; empty ones are skipped.
        /// </summary>
        public static CommandNode[] ParseBatch(string sql) {
            System.Collections.Generic.List<CommandNode> nodes = new System.Collections.Generic.List<CommandNode>();
            char quote = '\0';
            int start = 0;
            // Runs one position past the end and treats that position as a ';', so the last
            // statement is flushed even without a trailing semicolon.
            for (int i = 0; i <= sql.Length; i++) {
                char c = i < sql.Length ? sql[i] : ';';
                // Inside a quote only the matching closer ends it, so semicolons in 'a;b' or [x;y]
                // do not split. A doubled quote closes and then reopens, which leaves the state
                // unchanged.
                if (quote != '\0') {
                    if (c == quote) quote = '\0';
                }
                else if (c == '\'' || c == '"' || c == '[' || c == '`') {
                    // A '[' is closed by ']'; every other opener is closed by the same character.
                    quote = c == '[' ? ']' : c;
                }
                else if (c == ';') {
                    string text = sql.Substring(start, System.Math.Min(i, sql.Length) - start);
                    // Segments of only whitespace are skipped, so "SELECT 1; ;SELECT 2" yields two
                    // nodes. Each segment goes through Parse separately, including the '<' raw
                    // check.
                    if (text.Trim().Length > 0) nodes.Add(Parse(text));
                    start = i + 1;
                }
            }
            // Thrown when no non-blank segment was found, e.g. for ";;".
            if (nodes.Count == 0) throw new Tokenizer(sql).CreateError("Empty statement.");
            return nodes.ToArray();
        }

        // Construct the statement
        private static CommandNode ParseStatement(Tokenizer s) {
            SqlParserBase statement = null;

            // Marks where GetRawText starts, so the node's text covers this statement only.
            s.MarkStart();

            Token token = s.ExpectIdentifier();
            if (token.IsEmpty()) { // end statement (empty statement)
                return null;
            }

            if (token.Equals("SELECT")) {
                statement = new SelectStatement2(s);
            }
            else if (token.Equals("DELETE")) {
                statement = new DeleteStatement(s);
            }
            else if (token.Equals("INSERT")) {
                statement = new InsertStatement(s);
            }
            else if (token.Equals("UPDATE")) {
                statement = new UpdateStatement(s);
            }
            else if (token.Equals("CACHE")) {
                statement = new CacheStatement(s);
            }
            else if (token.Equals("GETDELETED")) {
                statement = new GetDeletedStatement(s);
            }
            else if (token.Equals("METAQUERY")) {
                statement = new MetaQueryStatement(s);
            }
            else if (token.Equals("MEMORYQUERY")) {
                statement = new MemoryQueryStatement(s);
            }
            else if (token.Equals("LOADMEMORYQUERY")) {
                statement = new LoadMemoryQueryStatement(s);
            }
            else if (token.Equals("RESET")) {
                statement = new ResetStatement(s);
            }
            else if (token.Equals("EXEC") || token.Equals("EXECUTE")) {
                statement = new ExecStatement(s);
            }
            else if (token.Equals("CALL")) {
                statement = new CallStatement(s);
            }
            else if (token.Equals("CREATE")) {
                statement = new CreateTableStatement(s);
            }
            else if (token.Equals("DROP")) {
                statement = new DropTableStatement(s);
            }
            else {
                // Any first keyword not listed above fails the parse.
                throw s.CreateError("Unrecognized keyword: " + token.Text);
            }

            // Only these four types are qualified; the rest keep their names as parsed.
            if (!skipQualify && (statement is SelectStatement2 || statement is InsertStatement || statement is UpdateStatement || statement is DeleteStatement)) {
                QualifyNames(statement);
            }

            return new CommandNode(s.GetRawText(), statement);
        }


        ////////////////////////////////////////////////////////////////////////
        // Interpretation methods
        ////////////////////////////////////////////////////////////////////////

        // Interpret a statement
        private static CommandNode ParseRawSql(string s) {

            int p = 0;
            // Leading whitespace is skipped only to find the first significant character; RawSql
            // still receives the whole string.
            while (p < s.Length && char.IsWhiteSpace(s[p])) {
                ++p;
            }

            if (p < s.Length && s[p] == '<') {
                RawSql rawSql = new RawSql(s);
                return new CommandNode(s, rawSql);
            }
            return null;
        }
    }
}
