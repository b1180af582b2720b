/*
 * Parses a SELECT-style query from a SqlParser token stream and holds its parts: columns,
 * WHERE/HAVING conditions, ORDER BY, GROUP BY, joins, aliases, DISTINCT, limit and offset.
 * ParseColumns fills Columns by calling ParseResultColumn, which calls ParseColumnName, which
 * calls ParseFunction for calls. ParseWhere builds Where with a two-stack loop: ParseComparison
 * reads each comparison, ReduceCriteria combines them, and NegateCriterion folds NOT into the
 * operators. ColumnNames collects qualifier tokens and ParameterIndex numbers placeholders across
 * every parse on one instance. Render and CreateInstance are base stubs for a subclass, and
 * WriteColumns and WriteWhere write SQL text through a QuoteStyle.
 */
using System;
using System.Collections;

namespace DbOperations {
    public class SelectQuery2 {
        /// <summary>
        /// Table passed to every column parse, and copied onto each result column's TableName by
        /// ParseResultColumn.
        /// </summary>
        private string sourceTable;
        internal SelectQuery Database;
        internal SelectQuery Dialect;
        public ProviderRegistry<string, string> ColumnAliases = new ProviderRegistry<string, string>();
        public ProviderRegistry<string, string> TableAliases = new ProviderRegistry<string, string>();
        public ProviderRegistry<string, Token> ColumnTokens = new ProviderRegistry<string, Token>();
        /// <summary>
        /// Filled by ParseColumns in statement order, then read by WriteColumns and deep-copied by
        /// Clone.
        /// </summary>
        public ColumnList<ByteLookup> Columns = new ColumnList<ByteLookup>();
        public Token EmptyToken = Token.Empty;
        public string TableName = "";
        public string Suffix = "";
        public Condition Where = null;
        public Condition Having = null;
        public ColumnList<DomainContext> OrderBy = new ColumnList<DomainContext>();
        public ColumnList<Token> GroupBy = new ColumnList<Token>();
        public ColumnList<SqlParameterHelper> Joins = new ColumnList<SqlParameterHelper>();
        public bool IsDistinct = false;
        public bool IsAllColumns = false;
        /// <summary>
        /// Set by ParseColumns as soon as any parsed column is a FunctionExpression, and never
        /// reset there.
        /// </summary>
        public bool HasExpressionColumns = false;
        /// <summary>
        /// Limit and Offset start at -1, and Clone copies them unchanged.
        /// </summary>
        public int Limit = -1;
        public int Offset = -1;
        /// <summary>
        /// Next placeholder number, consumed with a post-increment: the first placeholder takes 1
        /// and leaves the counter at 2. The counter is shared by IN lists and single values, so
        /// numbering continues across the whole WHERE clause.
        /// </summary>
        protected internal int ParameterIndex = 1;
        /// <summary>
        /// Receives the text of every Qualifier token that ParseGroupBy or ParseColumnName meets,
        /// in the order they are read.
        /// </summary>
        public ColumnList<string> ColumnNames = new ColumnList<string>();

        protected internal SelectQuery2() {
        }

        /// <summary>
        /// Deep-copies columns, WHERE, HAVING, ORDER BY entries and both alias maps. GROUP BY tokens
        /// and joins are shared with the source. Suffix, ColumnTokens and ColumnNames are not
        /// copied. The subclass must supply the copy from CreateInstance.
        /// </summary>
        public SelectQuery2 Clone() {
            // Every later assignment writes into this instance, so a null from CreateInstance
            // fails on the next line.
            SelectQuery2 copy = this.CreateInstance();
            copy.Columns = new ColumnList<ByteLookup>();
            ColumnEnumerator<ByteLookup> columns = (ColumnEnumerator<ByteLookup>)Columns.CreateEnumerator();
            try {
                while (columns.MoveNext()) {
                    // Each column is cloned through CloneExpression, so later alias or name
                    // changes on the copy do not reach this query's columns.
                    copy.Columns.Add(columns.Current.CloneExpression());
                }
            } finally {
                if (columns != null) {
                    ((IDisposable)columns).Dispose();
                }
            }
            copy.TableName = TableName;
            if (Where != null) {
                copy.Where = Where.CloneNode();
            }
            if (Having != null) {
                copy.Having = Having.CloneNode();
            }
            copy.OrderBy = new ColumnList<DomainContext>();
            ColumnEnumerator<DomainContext> orderBy = (ColumnEnumerator<DomainContext>)OrderBy.CreateEnumerator();
            try {
                while (orderBy.MoveNext()) {
                    DomainContext item = orderBy.Current;
                    // Each ORDER BY entry is rebuilt from the same Source and Listener references.
                    // The entry object is new, but its contents are shared.
                    copy.OrderBy.Add(new DomainContext(item.Source, item.Listener));
                }
            } finally {
                if (orderBy != null) {
                    ((IDisposable)orderBy).Dispose();
                }
            }
            // GROUP BY tokens and joins are appended to the lists the new instance already holds
            // rather than to fresh lists, so anything CreateInstance put there stays.
            ColumnEnumerator<Token> groupBy = (ColumnEnumerator<Token>)GroupBy.CreateEnumerator();
            try {
                while (groupBy.MoveNext()) {
                    copy.GroupBy.Add(groupBy.Current);
                }
            } finally {
                if (groupBy != null) {
                    ((IDisposable)groupBy).Dispose();
                }
            }
            ColumnEnumerator<SqlParameterHelper> joins = (ColumnEnumerator<SqlParameterHelper>)Joins.CreateEnumerator();
            try {
                while (joins.MoveNext()) {
                    copy.Joins.Add(joins.Current);
                }
            } finally {
                if (joins != null) {
                    ((IDisposable)joins).Dispose();
                }
            }
            // Each alias map is rebuilt key by key through Lookup, so the copy gets its own
            // registry holding the same string values.
            if (ColumnAliases != null) {
                copy.ColumnAliases = new ProviderRegistry<string, string>();
                RowEnumerator keys = (RowEnumerator)ColumnAliases.EnumerateKeys();
                while (keys.MoveNext()) {
                    string key = (string)keys.CurrentKey();
                    copy.ColumnAliases.Store(key, ColumnAliases.Lookup(key));
                }
            }
            if (this.TableAliases != null) {
                copy.TableAliases = new ProviderRegistry<string, string>();
                RowEnumerator keys = (RowEnumerator)this.TableAliases.EnumerateKeys();
                while (keys.MoveNext()) {
                    string key = (string)keys.CurrentKey();
                    copy.TableAliases.Store(key, this.TableAliases.Lookup(key));
                }
            }
            copy.IsDistinct = IsDistinct;
            copy.IsAllColumns = IsAllColumns;
            copy.Limit = Limit;
            copy.Offset = Offset;
            return copy;
        }

        /// <summary>
        /// Base rendering yields an empty string, and subclasses supply the real SQL.
        /// </summary>
        public virtual string Render(QuoteStyle style) {
            return "";
        }

        /// <summary>
        /// Base factory returns null, and Clone depends on an override that returns a fresh
        /// instance.
        /// </summary>
        protected internal virtual SelectQuery2 CreateInstance() {
            return null;
        }

        /// <summary>
        /// Writes the select list as comma-separated items. Plain columns are quoted with style,
        /// function columns are rendered through ByteTableThree, and literals are rendered through
        /// SqlParser.Render. An AS alias is added where the rules below allow it.
        /// </summary>
        protected internal void WriteColumns(TextBuffer buffer, QuoteStyle style) {
            bool written = false;
            ColumnEnumerator<ByteLookup> columns = (ColumnEnumerator<ByteLookup>)Columns.CreateEnumerator();
            try {
                while (columns.MoveNext()) {
                    ByteLookup column = columns.Current;
                    // The separator goes before every item except the first, so three columns
                    // produce two ", ".
                    if (written) {
                        buffer.Append(", ");
                    }
                    if (column.Kind == ExpressionKind.Column) {
                        // A name that the j test pairs with "*" is written bare so that the
                        // wildcard is not quoted. Every other name goes through QuoteIdentifier.
                        if (Community.CsharpSqlite.SQLiteClient.SqliteDataSourceEnumerator.j<string, string>(column.Name, "*", 814, 'ͨ')) {
                            buffer.Append(column.Name);
                        } else {
                            buffer.Append(style.QuoteIdentifier(column.Name));
                        }
                        // The alias is skipped when it is null, or when the j tests pair it with
                        // "" or with the column's own name. This avoids output like a AS a.
                        if (!(column.Alias == null || Community.CsharpSqlite.SQLiteClient.SqliteDataSourceEnumerator.j<string, string>(column.Alias, "", 667, '˝') || Community.CsharpSqlite.SQLiteClient.SqliteDataSourceEnumerator.j<string, string>(column.Alias, column.Name, 247, '±'))) {
                            buffer.Append(" AS ").Append(style.QuoteIdentifier(column.Alias));
                        }
                    } else if (column.Kind == ExpressionKind.Function) {
                        buffer.Append(((FunctionExpression)column).ByteTableThree(style));
                        // Function aliases are written unless null or paired with "".
                        // ParseColumnName gives functions a BuildName alias when none is set, so
                        // one usually appears.
                        if (!(column.Alias == null || Community.CsharpSqlite.SQLiteClient.SqliteDataSourceEnumerator.j<string, string>(column.Alias, "", 706, 'ʄ'))) {
                            buffer.Append(" AS ").Append(style.QuoteIdentifier(column.Alias));
                        }
                    } else if (column.Kind == ExpressionKind.Literal) {
                        // Literals always get AS. ParseColumnName gives every literal a generated
                        // alias, which it also uses as the name.
                        buffer.Append(SqlParser.Render(column.Value, style)).Append(" AS ").Append(style.QuoteIdentifier(column.Alias));
                    }
                    written = true;
                }
            } finally {
                if (columns != null) {
                    ((IDisposable)columns).Dispose();
                }
            }
        }

        /// <summary>
        /// Writes only the condition tree, without the keyword. Where must be set, and ParseWhere
        /// leaves it null when the statement ends.
        /// </summary>
        protected internal void WriteWhere(TextBuffer buffer, QuoteStyle style) {
            Where.WriteSql(buffer, style);
        }

        /// <summary>
        /// Records the current token if it is a Qualifier, then keeps consuming following tokens as
        /// long as the peeked one is also a Qualifier. The peek loop runs even when the current
        /// token is not a qualifier.
        /// </summary>
        protected internal void ParseGroupBy(SqlParser parser) {
            Token current = parser.CurrentToken();
            if (current.Kind == TokenKind.Qualifier) {
                ColumnNames.Add(current.Text);
            }
            while (parser.PeekToken().Kind == TokenKind.Qualifier) {
                ColumnNames.Add(parser.NextToken().Text);
            }
        }

        /// <summary>
        /// Reads result columns until the terminator token or end of statement. Commas separate
        /// items, and anything else raises an error naming both the expected terminator and the
        /// token found.
        /// </summary>
        protected internal void ParseColumns(SqlParser parser, string terminator) {
            // Alias registry local to this call, so alias uniqueness holds only within one column
            // list.
            IndexTable names = new IndexTable();
            // Steps past the current token so that ParseResultColumn starts on the first column
            // token.
            parser.NextToken();
            while (true) {
                ByteLookup column = this.ParseResultColumn(parser);
                AssignUniqueAlias(names, column);
                if (column is FunctionExpression) {
                    HasExpressionColumns = true;
                }
                Columns.Add(column);
                Token token = parser.CurrentToken();
                // ParseResultColumn has already advanced past the column and any alias, so the
                // current token here is the separator or terminator. An IsWord token, which is the
                // parser's end-of-statement signal, also ends the list.
                if (DateFormat.q<object, object>(token, terminator, 478, 444) || token.IsWord()) {
                    break;
                }
                if (DateFormat.q<object, object>(token, ",", 287, 381)) {
                    parser.NextToken();
                } else {
                    throw parser.CreateError(Messages.Format("Expected column name, ',', or '{0}'. Found '{1}'.", new object[] { terminator, token }));
                }
            }
        }

        /// <summary>
        /// An unaliased column gets a unique alias made from its name, and keeps any schema prefix
        /// only if its name token was quoted. An explicit alias is made unique after StripSchema.
        /// </summary>
        private void AssignUniqueAlias(IndexTable names, ByteLookup column) {
            if (column.Alias == null || Community.CsharpSqlite.SQLiteClient.SqliteDataSourceEnumerator.j<string, string>(column.Alias, "", 251, '½')) {
                column.Alias = MakeUniqueName(names, column.Name, column.NameToken.IsQuoted);
            } else {
                column.Alias = MakeUniqueName(names, column.Alias, false);
            }
        }

        /// <summary>
        /// Tries the base name first, then the base joined by ConcatToString with 1, 2 and so on
        /// until ContainsName finds no clash. The chosen name is then recorded in names. For
        /// example, a third column named price tries price, then the base with 1, then the base
        /// with 2.
        /// </summary>
        private string MakeUniqueName(IndexTable names, string name, bool keepName) {
            string baseName = keepName ? name : SqlStatement.StripSchema(name);
            name = baseName;
            int suffix = 1;
            // Each probe scans all recorded names, so the cost grows with the number of columns
            // times the number of clashes.
            while (ContainsName(names, name)) {
                name = MelmeTro.DbOps.ListViews.ConcatToString<object, object>(baseName, (object)suffix, 'ú', '»');
                suffix++;
            }
            names.SetValue(name, name);
            return name;
        }

        /// <summary>
        /// Linear scan over the recorded names, compared through NameEquals, so the match follows
        /// NameMatcher.IsEqualNoCase.
        /// </summary>
        private bool ContainsName(IndexTable names, string name) {
            RowEnumerator keys = (RowEnumerator)names.EnumerateKeys();
            while (keys.MoveNext()) {
                object key = keys.CurrentKey();
                // A null key is compared as "".
                if (NameEquals(key == null ? "" : Community.CsharpSqlite.SQLiteClient.SqliteSyntaxException.P<object>(key, 947, 'ϫ'), name)) {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Parses one result column starting at the current token and stamps it with sourceTable.
        /// It then reads an optional alias, with or without AS, and leaves the parser on the token
        /// after the column or alias.
        /// </summary>
        protected internal ByteLookup ParseResultColumn(SqlParser parser) {
            // One-element array used as an output slot, because ParseColumnName returns the token
            // and hands the expression back through column[0].
            ByteLookup[] column = new ByteLookup[1];
            ParseColumnName(parser, true, sourceTable, column);
            ByteLookup result = column[0];
            result.TableName = sourceTable;
            Token next = parser.NextToken();
            // An alias is taken only from an Identifier token that is not ",", not FROM and not
            // end of statement. An alias read here replaces the default name that ParseColumnName
            // gave a function.
            if (!DateFormat.q<object, object>(next, ",", 952, 986) && !DateFormat.q<object, object>(next, "FROM", 476, 446) && !next.IsWord() && next.Kind == TokenKind.Identifier) {
                if (DateFormat.q<object, object>(next, "as", 755, 657)) {
                    next = parser.NextToken();
                }
                result.Alias = next.Text;
                parser.NextToken();
            }
            return result;
        }

        /// <summary>
        /// Reads a column reference, literal or function call. It returns the token that names the
        /// column and puts the built expression in column[0]. fromCurrent picks whether to start at
        /// the current token or advance first.
        /// </summary>
        protected internal Token ParseColumnName(SqlParser parser, bool fromCurrent, string table, ByteLookup[] column) {
            // The slot is reset first. ParseFunction reuses the same array for its arguments, so
            // it overwrites the slot while parsing and is then assigned the function itself.
            column[0] = new ByteLookup("");
            Token token = fromCurrent ? parser.CurrentToken() : parser.NextToken();
            // A leading Qualifier is recorded in ColumnNames and skipped, so the next token is
            // read as the column.
            if (token.Kind == TokenKind.Qualifier) {
                ColumnNames.Add(token.Text);
                token = parser.NextToken();
            }
            if (token.IsWord()) {
                throw parser.CreateError(Messages.Format("Unexpected end of statement while parsing column name.", new object[0]));
            }
            Token next = parser.PeekToken();
            // For table.column the dot and the table token are consumed and only the column token
            // is kept. The table part is not stored on the expression.
            if (DateFormat.q<object, object>(next, ".", 936, 970)) {
                parser.NextToken();
                token = parser.NextToken();
                if (token.IsWord()) {
                    throw parser.CreateError(Messages.Format("Expected column name after table name, but statement ended prematurely.", new object[0]));
                }
            } else if (DateFormat.q<object, object>(next, "(", 899, 993)) {
                // A following "(" makes token a function name, and ParseFunction consumes through
                // the closing parenthesis.
                column[0] = ParseFunction(parser, table, column);
            }
            ByteLookup result = column[0];
            if (result is FunctionExpression) {
                // A function without a non-empty alias is named by FunctionExpression.BuildName.
                if (!(result.Alias != null && CreateTableStatement.GetTextLength<string>(result.Alias, 715, '˪') > 0)) {
                    result.Alias = FunctionExpression.BuildName((FunctionExpression)result);
                }
            } else if (token.Kind != TokenKind.Identifier) {
                // A non-identifier token, such as a number or string, becomes a Literal column
                // named from "Column" and the current column count. With two columns already
                // parsed, the count used is 2. The name also serves as the alias, and the token is
                // kept as Value.
                result.NameToken = new Token(MelmeTro.DbOps.ListViews.ConcatToString<object, object>("Column", (object)Columns.Count(), 'ȵ', 'ɴ'), TokenKind.Identifier);
                string name = result.NameToken.Text;
                result.Alias = name;
                result.Name = name;
                result.Value = token;
                result.Kind = ExpressionKind.Literal;
            } else {
                result.NameToken = token;
                result.Name = token.Text;
            }
            // For a function the returned token is the function-name token, which is why
            // ParseComparison reads column[0] to detect function operands.
            return token;
        }

        /// <summary>
        /// Convenience form that treats an unmatched ")" as an error unless the parser offset
        /// allows backtracking.
        /// </summary>
        public void ParseWhereClause(SqlParser parser, bool required) {
            ParseWhere(parser, required, false);
        }

        /// <summary>
        /// Consumes one token. End of statement clears Where, WHERE parses the criteria and
        /// advances past them, and any other token throws when required. Otherwise the token is
        /// consumed and Where keeps its previous value.
        /// </summary>
        public void ParseWhere(SqlParser parser, bool required, bool allowUnmatched) {
            Token token = parser.NextToken();
            if (token.IsWord()) {
                Where = null;
            } else if (DateFormat.q<object, object>(token, "WHERE", 625, 531)) {
                Where = ParseCriteriaExpression(parser, allowUnmatched);
                parser.NextToken();
            } else if (required) {
                throw parser.CreateError(Messages.Format("Expected WHERE. Found {0}", new object[] { parser.CurrentToken() }));
            }
        }

        protected internal Condition ParseCriteria(SqlParser parser) {
            return ParseCriteriaExpression(parser, false);
        }

        /// <summary>
        /// Operator-precedence parse: comparisons go on one stack and AND/OR/NOT and parentheses on
        /// another. Stacked operators are reduced as lower-precedence or closing tokens arrive.
        /// openCount is a one-element array so that ParseComparison can also close a parenthesis it
        /// consumes.
        /// </summary>
        protected internal Condition ParseCriteriaExpression(SqlParser parser, bool allowUnmatched) {
            Token first = parser.PeekToken();
            if (first.IsWord()) {
                throw parser.CreateError(Messages.Format("Expected criteria after 'WHERE', but statement ended prematurely.", new object[0]));
            }
            CriterionStack<Condition> criteria = new CriterionStack<Condition>();
            CriterionStack<ConditionOperator> operators = new CriterionStack<ConditionOperator>();
            // Set after a comparison. A second non-connector token in a row, such as a following
            // clause keyword, ends the criteria without being consumed.
            bool afterCriterion = false;
            int[] openCount = new int[1];
            openCount[0] = 0;
            while (true) {
                Token token = parser.PeekToken();
                if (token.IsWord()) {
                    break;
                }
                // Anything that is not and, not, or, "(" or ")" starts a new comparison.
                ConditionOperator op = ToConnector(token.Text);
                if (op == ConditionOperator.None) {
                    if (afterCriterion) {
                        break;
                    }
                    criteria.Push(ParseComparison(parser, operators, openCount));
                    afterCriterion = true;
                    continue;
                }
                afterCriterion = false;
                parser.NextToken();
                // Opening parentheses and NOT are only pushed, because both wait for a later
                // reduction.
                if (op == ConditionOperator.OpenParen) {
                    openCount[0]++;
                    operators.Push(op);
                } else if (op == ConditionOperator.Not) {
                    operators.Push(op);
                } else if (op == ConditionOperator.CloseParen) {
                    // Reduces operators until the matching "(" is popped, so the enclosed
                    // expression collapses into one criterion on top of the stack.
                    openCount[0]--;
                    bool matched = false;
                    while (operators.Count() > 0) {
                        ConditionOperator top = operators.Pop();
                        if (top == ConditionOperator.OpenParen) {
                            matched = true;
                            break;
                        }
                        ReduceCriteria(criteria, top);
                    }
                    if (!matched) {
                        // With no matching "(", the ")" is treated as belonging to an enclosing
                        // construct when the parser offset is positive or allowUnmatched is set.
                        // It is pushed back and parsing stops. Otherwise it is an error.
                        if (parser.Offset > 0 || allowUnmatched) {
                            parser.Backtrack();
                            break;
                        }
                        throw parser.CreateError(Messages.Format("Found ')' with no matching '('.", new object[0]));
                    }
                    // At depth 0 a NOT directly before the group is applied to the whole group
                    // now. For example, NOT (a = 1 AND b < 2) becomes a != 1 OR b >= 2. Parsing
                    // continues only if AND, OR or an operator token follows.
                    if (openCount[0] == 0) {
                        if (operators.Count() > 0 && operators.Peek() == ConditionOperator.Not) {
                            operators.Pop();
                            this.NegateCriterion(criteria.Peek());
                        }
                        Token next = parser.PeekToken();
                        if (!(DateFormat.q<object, object>(next, "AND", 803, 833) || DateFormat.q<object, object>(next, "OR", 730, 696) || next.Kind == TokenKind.Operator)) {
                            break;
                        }
                    }
                } else {
                    // Pops and reduces every stacked operator whose ConditionOperator value is
                    // below op's before pushing op, so the enum order decides which connector
                    // binds tighter.
                    while (operators.Count() > 0) {
                        ConditionOperator top = operators.Peek();
                        if (op <= top) {
                            break;
                        }
                        operators.Pop();
                        ReduceCriteria(criteria, top);
                    }
                    operators.Push(op);
                }
            }
            // Leftover operators are reduced at the end. A parenthesis still on the stack means an
            // unclosed "(".
            while (operators.Count() > 0) {
                ConditionOperator top = operators.Pop();
                if (top == ConditionOperator.CloseParen || top == ConditionOperator.OpenParen) {
                    throw parser.CreateError(Messages.Format("Found '(' with no matching ')'.", new object[0]));
                }
                ReduceCriteria(criteria, top);
            }
            // After a full reduction the single remaining condition is the whole expression.
            return criteria.Pop();
        }

        /// <summary>
        /// Pushes negation down instead of wrapping it. AND and OR swap and both sides are negated,
        /// following De Morgan's laws. Other binary operators are left unchanged. A comparison gets
        /// the opposite operator, so = becomes != and &lt; becomes &gt;=.
        /// </summary>
        protected internal void NegateCriterion(Condition criterion) {
            if (criterion is BinaryCondition) {
                BinaryCondition binary = (BinaryCondition)criterion;
                switch (binary.Operator) {
                case ConditionOperator.And:
                    binary.Operator = ConditionOperator.Or;
                    this.NegateCriterion(binary.Left);
                    this.NegateCriterion(binary.Right);
                    break;
                case ConditionOperator.Or:
                    binary.Operator = ConditionOperator.And;
                    this.NegateCriterion(binary.Left);
                    this.NegateCriterion(binary.Right);
                    break;
                }
                return;
            }
            // Anything that is not a BinaryCondition is assumed to be a comparison. Any other
            // condition type fails this cast.
            ComparisonCondition comparison = (ComparisonCondition)criterion;
            if (Community.CsharpSqlite.SQLiteClient.SqliteDataSourceEnumerator.j<string, string>(comparison.Operator, "=", 276, 'Œ')) {
                comparison.Operator = "!=";
            } else if (Community.CsharpSqlite.SQLiteClient.SqliteDataSourceEnumerator.j<string, string>(comparison.Operator, "!=", 783, '͉')) {
                comparison.Operator = "=";
            } else if (Community.CsharpSqlite.SQLiteClient.SqliteDataSourceEnumerator.j<string, string>(comparison.Operator, "<", 217, '\u009F')) {
                comparison.Operator = ">=";
            } else if (Community.CsharpSqlite.SQLiteClient.SqliteDataSourceEnumerator.j<string, string>(comparison.Operator, ">", 12, 'J')) {
                comparison.Operator = "<=";
            } else if (Community.CsharpSqlite.SQLiteClient.SqliteDataSourceEnumerator.j<string, string>(comparison.Operator, ">=", 688, '˶')) {
                comparison.Operator = "<";
            } else if (Community.CsharpSqlite.SQLiteClient.SqliteDataSourceEnumerator.j<string, string>(comparison.Operator, "<=", 706, 'ʄ')) {
                comparison.Operator = ">";
            } else if (Community.CsharpSqlite.SQLiteClient.SqliteDataSourceEnumerator.j<string, string>(comparison.Operator, "IS", 421, 'ǣ')) {
                comparison.Operator = "IS NOT";
            } else if (Community.CsharpSqlite.SQLiteClient.SqliteDataSourceEnumerator.j<string, string>(comparison.Operator, "IS NOT", 191, 'ù')) {
                comparison.Operator = "IS";
            } else if (Community.CsharpSqlite.SQLiteClient.SqliteDataSourceEnumerator.j<string, string>(comparison.Operator, "LIKE", 400, 'ǖ')) {
                comparison.Operator = "NOT LIKE";
            } else if (comparison.Operator.Equals("NOT LIKE")) {
                comparison.Operator = "LIKE";
            } else {
                // Operators outside this table, such as IN, NOT IN or an empty function-criterion
                // operator, cannot be negated and raise a SqlException.
                throw Messages.Error("SqlException", "Unable to negate the operator {0}", new object[] { comparison.Operator });
            }
        }

        /// <summary>
        /// NOT negates the top criterion in place and leaves the stack size unchanged. A binary
        /// operator pops right first, then left. For a AND b the stack holds a then b, so b becomes
        /// the right side.
        /// </summary>
        protected internal void ReduceCriteria(CriterionStack<Condition> criteria, ConditionOperator op) {
            if (op == ConditionOperator.Not) {
                this.NegateCriterion(criteria.Peek());
            } else {
                Condition right = criteria.Pop();
                Condition left = criteria.Pop();
                criteria.Push(new BinaryCondition(op, left, right));
            }
        }

        /// <summary>
        /// and, not and or are matched without regard to case. Parentheses are matched through the
        /// j tests.
        /// </summary>
        protected internal ConditionOperator ToConnector(string text) {
            if (NameMatcher.IsEqualNoCase(text, "and")) {
                return ConditionOperator.And;
            }
            if (NameMatcher.IsEqualNoCase(text, "not")) {
                return ConditionOperator.Not;
            }
            if (NameMatcher.IsEqualNoCase(text, "or")) {
                return ConditionOperator.Or;
            }
            if (Community.CsharpSqlite.SQLiteClient.SqliteDataSourceEnumerator.j<string, string>(text, "(", 213, '\u0093')) {
                return ConditionOperator.OpenParen;
            }
            if (Community.CsharpSqlite.SQLiteClient.SqliteDataSourceEnumerator.j<string, string>(text, ")", 1003, 'έ')) {
                return ConditionOperator.CloseParen;
            }
            return ConditionOperator.None;
        }

        /// <summary>
        /// Reads one comparison of the form operand, operator, value. It folds multi-word
        /// operators, expands IN lists and placeholders, and accepts a function on either side or a
        /// bare function criterion.
        /// </summary>
        protected internal Condition ParseComparison(SqlParser parser, CriterionStack<ConditionOperator> operators, int[] openCount) {
            ByteLookup[] column = new ByteLookup[1];
            // fromCurrent is false, so the left operand starts at the token after the one the
            // caller peeked.
            Token left = ParseColumnName(parser, false, sourceTable, column);
            Token op = parser.PeekToken();
            bool isFunction = column[0] is FunctionExpression;
            // When a ")" directly follows the operand and a "(" is waiting on the stack, as in
            // (f(x)) AND ..., this method closes that group itself so that the caller does not see
            // an unmatched ")".
            if (DateFormat.q<object, object>(op, ")", 1015, 917) && openCount[0] > 0 && operators.Count() > 0 && operators.Peek() == ConditionOperator.OpenParen) {
                operators.Pop();
                openCount[0]--;
                parser.NextToken();
                op = parser.PeekToken();
            }
            // A function followed by AND or OR stands alone as a criterion, with an empty operator
            // and an empty literal value.
            if ((DateFormat.q<object, object>(op, "AND", 705, 675) || DateFormat.q<object, object>(op, "OR", 245, 151)) && isFunction) {
                return new ComparisonCondition((FunctionExpression)column[0], "", new Token("", TokenKind.Literal));
            }
            parser.NextToken();
            // Two-word operators are merged into one token: IS NOT, NOT LIKE and NOT IN. <> is
            // normalised to !=, so NegateCriterion only has to handle one spelling.
            if (NameEquals("IS", op.Text)) {
                if (NameEquals("NOT", parser.PeekToken().Text)) {
                    parser.NextToken();
                    op = new Token("IS NOT", TokenKind.Operator);
                }
            }
            if (NameEquals("<>", op.Text)) {
                op = new Token("!=", TokenKind.Operator);
            }
            if (NameEquals("NOT", op.Text)) {
                Token next = parser.PeekToken();
                if (NameEquals("LIKE", next.Text)) {
                    parser.NextToken();
                    op = new Token("NOT LIKE", TokenKind.Operator);
                } else if (NameEquals("IN", next.Text)) {
                    parser.NextToken();
                    op = new Token("NOT IN", TokenKind.Operator);
                }
            }
            Token value = parser.NextToken();
            // IN and NOT IN need a parenthesised list. A leading SELECT collects the subquery as
            // text, and otherwise items are collected one by one.
            if (NameEquals("IN", op.Text) || NameEquals("NOT IN", op.Text)) {
                if (!DateFormat.q<object, object>(value, "(", 270, 364)) {
                    throw Messages.Error("SqlException", "The [{0}] must be followed by a list of items enclosed in a parenthesis.", new object[] { op.Text });
                }
                value = parser.NextToken();
                TextBuffer subQuery = null;
                ExpressionList items = null;
                if (DateFormat.q<object, object>(value, "SELECT", 759, 661)) {
                    subQuery = new TextBuffer();
                } else {
                    items = new ExpressionList();
                }
                int nesting = 0;
                // Collection stops at end of statement or at a ")" at nesting 0. Unquoted inner
                // parentheses change nesting, so parentheses inside a subquery stay in its text.
                while (!value.IsWord() && !(DateFormat.q<object, object>(value, ")", 673, 707) && nesting == 0)) {
                    if (items != null) {
                        // In an item list each placeholder becomes an @-numbered parameter from
                        // ParameterIndex, and commas are dropped.
                        if (DateFormat.q<object, object>(value, Token.Placeholder, 443, 473)) {
                            int index = ParameterIndex++;
                            items.Add(new Token(MelmeTro.DbOps.ListViews.ConcatToString<object, object>("@", (object)index, '̹', '\u0378'), TokenKind.Identifier));
                        } else if (!DateFormat.q<object, object>(value, ",", 572, 606)) {
                            items.Add(value);
                        }
                    } else {
                        if (subQuery.Length() > 0) {
                            subQuery.Append(" ");
                        }
                        // Subquery text is rebuilt with single spaces, and quoted tokens are
                        // wrapped in single quotes again.
                        if (value.IsQuoted) {
                            subQuery.Append("'").Append(value.Text).Append("'");
                        } else {
                            subQuery.Append(value.Text);
                        }
                    }
                    if (!value.IsQuoted && DateFormat.q<object, object>(value, "(", 673, 707)) {
                        nesting++;
                    } else if (!value.IsQuoted && DateFormat.q<object, object>(value, ")", 673, 707)) {
                        nesting--;
                    }
                    value = parser.NextToken();
                }
                // The item list becomes the value token. A subquery becomes a literal token
                // wrapped in parentheses.
                if (items != null) {
                    value = items;
                    value.Text = Community.CsharpSqlite.SQLiteClient.SqliteSyntaxException.P<object>(items, 180, 'ì');
                } else {
                    value = new Token(OracleProviderInfo.ConcatValues<string, string, string>("(", Community.CsharpSqlite.SQLiteClient.SqliteSyntaxException.P<object>(subQuery, 916, 'ό'), ")", '\u008E', 'Ì'), TokenKind.Literal);
                }
            }
            // A comparison with a missing part is an error, except for function operands, which
            // may end the criteria.
            if ((left.IsWord() || op.IsWord() || value.IsWord()) && !isFunction) {
                throw parser.CreateError(Messages.Format("Unexpected end of statement while parsing criteria.", new object[0]));
            }
            // A single placeholder value takes the next @ number. For example, with ParameterIndex
            // at 3 it takes 3 and leaves the counter at 4.
            if (DateFormat.q<object, object>(value, Token.Placeholder, 564, 598)) {
                int index = ParameterIndex++;
                value = new Token(MelmeTro.DbOps.ListViews.ConcatToString<object, object>("@", (object)index, 'ρ', '\u0380'), TokenKind.Identifier);
            } else if (value.Kind == TokenKind.Operator && DateFormat.q<object, object>(value, "(", 440, 474)) {
                value = parser.NextToken();
                parser.ExpectToken(")");
            }
            Token following = parser.PeekToken();
            FunctionExpression function = null;
            // A "(" after the value makes the value a function name, and ParseFunction parses that
            // call as the right side.
            if (DateFormat.q<object, object>(following, "(", 181, 215)) {
                function = ParseFunction(parser, (string)null, new ByteLookup[1]);
            }
            string escape = null;
            if (NameEquals("LIKE", op.Text) || NameEquals("NOT LIKE", op.Text)) {
                // following was peeked before any ParseFunction call. When it is ESCAPE after LIKE
                // or NOT LIKE, the keyword is skipped and the next token's text becomes the escape
                // string.
                if (NameEquals("ESCAPE", following.Text)) {
                    parser.NextToken();
                    escape = parser.NextToken().Text;
                }
            }
            // A function operand on the left takes precedence. After that, a function on the
            // right, then an escape clause, then a plain comparison.
            if (isFunction) {
                if (function != null) {
                    return new ComparisonCondition((FunctionExpression)column[0], op.Text, function);
                }
                return new ComparisonCondition((FunctionExpression)column[0], op.Text, value);
            }
            if (function != null) {
                return new ComparisonCondition(left, op.Text, function);
            }
            if (escape != null) {
                return new ComparisonCondition(left, op.Text, value, escape);
            }
            return new ComparisonCondition(left, op.Text, value);
        }

        private static bool NameEquals(string first, string second) {
            return NameMatcher.IsEqualNoCase(first, second);
        }

        /// <summary>
        /// Parses a call whose name is the current token, up to its closing ")". It splits an owner
        /// prefix off dotted names, marks DISTINCT in the name, reads CAST's type arguments and
        /// checks comma placement between arguments.
        /// </summary>
        private FunctionExpression ParseFunction(SqlParser parser, string table, ByteLookup[] argument) {
            FunctionExpression function = new FunctionExpression("");
            Token name = parser.CurrentToken();
            ByteLookup owner = null;
            // An unquoted identifier containing '.' is split at its last dot. The part before it
            // becomes owner, and the part after it becomes the function name.
            if (name.Kind == TokenKind.Identifier && !name.IsQuoted) {
                string text = name.Text;
                int dot = LastIndexOfChar<string>(text, '.', '\u008C', 197);
                if (dot > -1) {
                    string prefix = NameMatcher.u(text, 0, dot);
                    owner = new ByteLookup(prefix, prefix, new Token(prefix, TokenKind.Identifier));
                    name = new Token(NameMatcher.u(text, dot + 1, CreateTableStatement.GetTextLength<string>(text, 584, 'ɩ')), TokenKind.Identifier);
                }
            }
            ((ByteLookup)function).NameToken = name;
            function.Name = ((ByteLookup)function).NameToken.Text;
            bool expectArgument = false;
            // The first NextToken lands on "(", and the second reads the first argument or the
            // ")".
            parser.NextToken();
            Token token = parser.NextToken();
            bool distinctParenthesis = false;
            // DISTINCT changes the function name by joining "_DISTINCT" to it. If DISTINCT is
            // followed by "(", that inner parenthesis is skipped and distinctParenthesis is set.
            if (function.Name != null && !token.IsQuoted && DateFormat.q<object, object>(token, "DISTINCT", 8, 106)) {
                function.Name = CreateTableStatement.JoinText<string, string>(function.Name, "_DISTINCT", 957, 952);
                if (DateFormat.q<object, object>(parser.PeekToken(), "(", 896, 994)) {
                    distinctParenthesis = true;
                    parser.NextToken();
                    token = parser.NextToken();
                } else {
                    token = parser.NextToken();
                }
            }
            // The loop ends on the ")" that closes the call. Inner calls consume their own
            // parentheses through ParseColumnName, so they do not end this loop early.
            while (!token.Equals((object)")")) {
                if (token.IsWord()) {
                    if (expectArgument) {
                        throw parser.CreateError(Messages.Format("Unexpected end of statement. Expected a parameter.", new object[0]));
                    }
                    throw parser.CreateError(Messages.Format("Unexpected end of statement. Expected end parenthesis.", new object[0]));
                }
                if (token.IsKeyword("FROM")) {
                    throw parser.CreateError(Messages.Format("Expected end parenthesis. Found {0}.", new object[] { token.Text }));
                }
                // Identifiers and unquoted keywords that are not variables are parsed as columns
                // into the shared argument slot. When distinctParenthesis is set, one extra token
                // is skipped after each of them.
                if ((token.Kind == TokenKind.Identifier || (token.Kind == TokenKind.Keyword && !token.IsQuoted)) && !token.IsVariable()) {
                    ParseColumnName(parser, true, table, argument);
                    if (distinctParenthesis) {
                        parser.NextToken();
                    }
                    DateFormat.n<object, ArrayList>(function.Arguments, argument[0], 602, 593);
                    expectArgument = false;
                    // CAST must be followed by AS and a datatype identifier, with optional
                    // (length) or (length, scale). For example, CAST(x AS DECIMAL(10,2)) gives
                    // DECIMAL, 10 and 2, while CAST(x AS INT) leaves both values as "-1".
                    if (Community.CsharpSqlite.SQLiteClient.SqliteDataSourceEnumerator.j<string, string>(AccessTypeMapper.FormatUpperName<string>(function.Name, 725, 'ʞ'), "CAST", 779, '͍')) {
                        parser.ExpectToken("AS");
                        Token dataType = parser.NextToken();
                        if (dataType.Kind != TokenKind.Identifier) {
                            throw parser.CreateError(Messages.Format("Syntax error near [{0}]. Expected datatype.", new object[] { dataType }));
                        }
                        Token length = new Token("-1", TokenKind.Number);
                        Token scale = new Token("-1", TokenKind.Number);
                        if (DateFormat.q<object, object>(parser.PeekToken(), "(", 993, 899)) {
                            parser.NextToken();
                            length = parser.NextToken();
                            if (length.Kind != TokenKind.Number) {
                                throw parser.CreateError(Messages.Format("Syntax error near [{0}]. Expected length.", new object[] { length }));
                            }
                            if (DateFormat.q<object, object>(parser.PeekToken(), ",", 597, 567)) {
                                parser.NextToken();
                                scale = parser.NextToken();
                                if (scale.Kind != TokenKind.Number) {
                                    throw parser.CreateError(Messages.Format("Syntax error near [{0}]. Expected scale.", new object[] { scale }));
                                }
                            }
                            parser.ExpectToken(")");
                        }
                        DateFormat.n<object, ArrayList>(function.Arguments, dataType, 655, 644);
                        DateFormat.n<object, ArrayList>(function.Arguments, length, 583, 588);
                        DateFormat.n<object, ArrayList>(function.Arguments, scale, 1023, 1012);
                    }
                } else if (token.IsOperator(",")) {
                    // A comma is rejected when Arguments.q() returns 0 or when another comma came
                    // just before it.
                    if (function.Arguments.q() == 0 || expectArgument) {
                        throw parser.CreateError(Messages.Format("Unexpected delimiter '{0}'.", new object[] { token.Text }));
                    }
                    expectArgument = true;
                } else {
                    // Other tokens, such as literals and operators, need a preceding comma unless
                    // they come first.
                    if (function.Arguments.q() > 0 && !expectArgument) {
                        throw parser.CreateError(Messages.Format("Expected ',', found '{0}'", new object[] { token.Text }));
                    }
                    function.Arguments.Add((object)token);
                    // An operator token sets expectArgument, so the next item may follow it
                    // without a comma.
                    expectArgument = token.Kind == TokenKind.Operator;
                }
                token = parser.NextToken();
            }
            // owner is set only for a dotted name, and is passed to Arguments.r with index 0 after
            // the loop.
            if (owner != null) {
                function.Arguments.r(0, (object)owner);
            }
            return function;
        }

        /// <summary>
        /// Result comes from char.IsWhiteSpace on value alone.
        /// </summary>
        internal static bool IsWhitespaceChar(char value, int key, char salt) {
            return char.IsWhiteSpace(value);
        }

        /// <summary>
        /// Both arguments are read through an as-cast to string before string.EndsWith is called.
        /// </summary>
        internal static bool EndsWithText<T0, T1>(T1 text, T0 suffix, char key, short salt) where T0 : class where T1 : class {
            return (text as string).EndsWith(suffix as string);
        }

        internal static IntPtr ToIntPtr(int value, char key, int salt) {
            return new IntPtr(value);
        }

        /// <summary>
        /// Returns string.LastIndexOf for value, so -1 means the character is absent. ParseFunction
        /// relies on this to detect a dotted name.
        /// </summary>
        internal static int LastIndexOfChar<T0>(T0 text, char value, char key, short salt) where T0 : class {
            return (text as string).LastIndexOf(value);
        }

        /// <summary>
        /// Plain DateTime subtraction, which is negative when end is before start.
        /// </summary>
        internal static TimeSpan Elapsed(DateTime end, DateTime start, int key, short salt) {
            return end - start;
        }
    }
}
