/*
 * Parses parts of a SQL SELECT from a Tokenizer into shared public state: select items, WHERE
 * criteria, comment texts and parameter numbering. It turns select items and criteria back into
 * SQL text through a NameFormatter. ParseSelectList and ParseWhere drive the work, and both lean
 * on ParseColumnOrFunction, which reads a plain, qualified or constant column or a function call
 * with its arguments. ParseCriteria builds a tree of SqlLogical and SqlComparison nodes with an
 * operand stack and an operator stack, and NegateCriteria pushes NOT down into that tree. The
 * methods share the tokenizer's position, so whether each starts from the current or the next
 * token matters when they are called in sequence.
 */
using System;
using System.Text;

namespace App.Data.Sql
{
    internal class SqlParserBase
    {
        private string tableName;
        public TypedTable<string, string> Aliases = new TypedTable<string, string>();
        public ListWrapper<Assignment> SelectItems = new ListWrapper<Assignment>();
        public string Prefix = "";
        public SqlExpression WhereCriteria = null;
        public SqlExpression HavingCriteria = null;
        public ListWrapper<OrderByItem> FromItems = new ListWrapper<OrderByItem>();
        public ListWrapper<Token> GroupByColumns = new ListWrapper<Token>();
        public ListWrapper<TableReference2> OrderByItems = new ListWrapper<TableReference2>();
        public bool IsDistinct = false;
        public bool IsTopLevel = false;
        public bool HasExpressions = false;
        public int MaxRows = -1;
        public int SkipRows = -1;
        protected internal int NextParameterIndex = 1;
        /// <summary>
        /// Collects the text of each COMMENT-kind token met while parsing columns.
        /// </summary>
        public ListWrapper<string> ReferencedNames = new ListWrapper<string>();

        protected internal SqlParserBase()
        {
        }

        /// <summary>
        /// Renders with the shared Default formatter; the base versions of ToSqlWith and Clone
        /// return an empty string and null.
        /// </summary>
        public string ToSql()
        {
            return ToSqlWith(NameFormatter.Default);
        }

        public virtual string ToSqlWith(NameFormatter formatter)
        {
            return "";
        }

        protected internal virtual SqlParserBase Clone()
        {
            return null;
        }

        /// <summary>
        /// Writes SelectItems as a comma-separated list. A column alias is written only when it is
        /// non-empty and differs from the name, so Name "t.Id" with Alias "Key" gives "[t].[Id] AS
        /// [Key]" under Default. A function gets its alias whenever one is set, and a constant
        /// always gets one.
        /// </summary>
        protected internal void AppendSelectItems(StringBuilder sql, NameFormatter formatter)
        {
            bool needsComma = false;
            using (WrapperEnumerator<Assignment> items = SelectItems.CreateEnumerator())
            {
                while (items.MoveNext())
                {
                    Assignment item = items.Current;
                    if (needsComma)
                    {
                        sql.Append(", ");
                    }
                    if (item.Kind == ItemKind.Column)
                    {
                        if (item.Name.Equals("*"))
                        {
                            sql.Append(item.Name);
                        }
                        else
                        {
                            sql.Append(formatter.FormatName(item.Name));
                        }
                        if (!(item.Alias == null || item.Alias.Equals("") || item.Alias.Equals(item.Name)))
                        {
                            sql.Append(" AS ").Append(formatter.FormatName(item.Alias));
                        }
                    }
                    else if (item.Kind == ItemKind.Function)
                    {
                        sql.Append(((FunctionExpression)item).ToSql());
                        if (!(item.Alias == null || item.Alias.Equals("")))
                        {
                            sql.Append(" AS ").Append(formatter.FormatName(item.Alias));
                        }
                    }
                    else if (item.Kind == ItemKind.Constant)
                    {
                        sql.Append(Tokenizer.FormatValue(item.Value, formatter)).Append(" AS ").Append(formatter.FormatName(item.Alias));
                    }
                    needsComma = true;
                }
            }
        }

        /// <summary>
        /// Requires WhereCriteria to be set; ParseWhere leaves it null when the statement ends
        /// before WHERE.
        /// </summary>
        protected internal void AppendWhere(StringBuilder sql, NameFormatter formatter)
        {
            WhereCriteria.WriteTo(sql, formatter);
        }

        /// <summary>
        /// Records the current token and each directly following COMMENT-kind token in
        /// ReferencedNames, stopping at the first other token and leaving it unread.
        /// </summary>
        protected internal void CollectColumnNames(Tokenizer tokenizer)
        {
            Token token = tokenizer.Current();
            if (token.Kind == SqlValueKind.COMMENT)
            {
                ReferencedNames.Add(token.Text);
            }
            while (tokenizer.PeekToken().Kind == SqlValueKind.COMMENT)
            {
                Token next = tokenizer.NextToken();
                ReferencedNames.Add(next.Text);
            }
        }

        /// <summary>
        /// Reads items until the terminator or the end of the statement, requiring a comma between
        /// them. It first advances past the current token, so it expects to be positioned just
        /// before the list. Each item is left with a unique alias, and any function sets
        /// HasExpressions.
        /// </summary>
        protected internal void ParseSelectList(Tokenizer tokenizer, string terminator)
        {
            ObjectTable usedAliases = new ObjectTable();
            Token token = tokenizer.NextToken();
            while (true)
            {
                Assignment item = ParseSelectItem(tokenizer);
                AssignUniqueAlias(usedAliases, item);
                if (item is FunctionExpression)
                {
                    HasExpressions = true;
                }
                SelectItems.Add(item);
                token = tokenizer.Current();
                // ParseSelectItem leaves the tokenizer on the token after the item, which is the
                // delimiter tested here.
                if (token.Equals(terminator) || token.IsEmpty())
                {
                    break;
                }
                if (token.Equals(","))
                {
                    tokenizer.NextToken();
                }
                else
                {
                    throw tokenizer.CreateError("Expected column name, ',', or '" + terminator + "', found '" + token + "' instead.");
                }
            }
        }

        /// <summary>
        /// An item without an alias is named after its column; either way, the name is made unique
        /// against the aliases already used in this list.
        /// </summary>
        private void AssignUniqueAlias(ObjectTable usedAliases, Assignment item)
        {
            if (item.Alias == null || item.Alias.Equals(""))
            {
                item.Alias = MakeUniqueName(usedAliases, item.Name);
            }
            else
            {
                item.Alias = MakeUniqueName(usedAliases, item.Alias);
            }
        }

        /// <summary>
        /// Passes the name through CommandNode.StripQualifier, then tries the base name followed by
        /// base1, base2 and so on, comparing case-insensitively. For example, items "Name" then
        /// "name" get "Name" and "name1". The chosen name is recorded for later items.
        /// </summary>
        private string MakeUniqueName(ObjectTable usedAliases, string name)
        {
            string baseName = name = CommandNode.StripQualifier(name);
            int suffix = 1;
            while (ContainsName(usedAliases, name))
            {
                name = baseName + suffix;
                suffix++;
            }
            usedAliases.Replace(name, name);
            return name;
        }

        private bool ContainsName(ObjectTable names, string name)
        {
            ListCursor cursor = names.GetKeyCursor();
            while (cursor.HasNext())
            {
                if (EncodingHelper.EqualsIgnoreCase(Conversions.ToText(cursor.NextItem()), name))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Parses one item at the current token, stamps it with this parser's table name as owner,
        /// then advances. An "as" takes the following token's text as the alias and advances once
        /// more, so the tokenizer ends on the token after the item.
        /// </summary>
        protected internal Assignment ParseSelectItem(Tokenizer tokenizer)
        {
            Assignment[] result = new Assignment[1];
            ParseColumnOrFunction(tokenizer, true, tableName, result);
            Assignment item = result[0];
            item.Owner = tableName;
            Token next = tokenizer.NextToken();
            if (next.Equals("as"))
            {
                item.Alias = tokenizer.NextToken().Text;
                tokenizer.NextToken();
            }
            return item;
        }

        /// <summary>
        /// Parses a column reference, literal or function call and returns it through result[0],
        /// which serves as a one-element output slot. useCurrent chooses between starting at the
        /// current token and reading the next one. For a plain column or constant, the returned
        /// token is its name or value token.
        /// </summary>
        protected internal Token ParseColumnOrFunction(Tokenizer tokenizer, bool useCurrent, string table, Assignment[] result)
        {
            result[0] = new Assignment("");
            Token token = useCurrent ? tokenizer.Current() : tokenizer.NextToken();
            // A leading COMMENT token is recorded and skipped.
            if (token.Kind == SqlValueKind.COMMENT)
            {
                ReferencedNames.Add(token.Text);
                token = tokenizer.NextToken();
            }
            if (token.IsEmpty())
            {
                throw tokenizer.CreateError("Unexpected end of statement found while parsing column name.");
            }
            Token next = tokenizer.PeekToken();
            // For a qualified name such as t.Id, the dot and qualifier are consumed and only the
            // column part, Id, becomes the item's name.
            if (next.Equals("."))
            {
                tokenizer.NextToken();
                token = tokenizer.NextToken();
                if (token.IsEmpty())
                {
                    throw tokenizer.CreateError("Unexpected end of statement found; expected column name after table name.");
                }
            }
            else if (next.Equals("("))
            {
                FunctionExpression function = new FunctionExpression("");
                function.Name = tokenizer.Current().Text;
                // Only an expr(...) call, matched case-insensitively, sets MatchKeywords on the
                // tokenizer and relaxes the comma rule further down.
                bool matchKeywords = tokenizer.MatchKeywords = function.Name.ToLower().Equals("expr");
                bool expectParameter = false;
                // Skips the opening parenthesis and reads the first argument token.
                tokenizer.NextToken();
                token = next = tokenizer.NextToken();
                while (!next.Equals(")"))
                {
                    if (next.IsEmpty())
                    {
                        if (expectParameter)
                        {
                            throw tokenizer.CreateError("Unexpected end of statement found; expected parameter.");
                        }
                        throw tokenizer.CreateError("Unexpected end of statement found; expected end parenthesis.");
                    }
                    if (next.IsKeyword("FROM"))
                    {
                        throw tokenizer.CreateError("Expected end parenthesis. Found '" + next.Text + "'.");
                    }
                    // Plain identifiers that are not parameters are parsed recursively, so nested
                    // calls like upper(trim(x)) become nested FunctionExpression arguments.
                    if (next.Kind == SqlValueKind.NONE && !next.IsParameter())
                    {
                        token = ParseColumnOrFunction(tokenizer, true, table, result);
                        function.Arguments.Add(result[0]);
                        expectParameter = false;
                        // CAST(x AS type[(length[, scale])]) appends three extra arguments after
                        // x: the type token, then the length and scale tokens, each -1 when
                        // omitted. For example, CAST(p AS decimal(10, 2)) adds decimal, 10 and 2.
                        if (function.Name.ToUpper().Equals("CAST"))
                        {
                            tokenizer.ExpectToken("AS");
                            Token dataType = tokenizer.NextToken();
                            if (dataType.Kind != SqlValueKind.NONE)
                            {
                                throw tokenizer.CreateError("Syntax error near [" + dataType + "]. Expected datatype.");
                            }
                            Token length = new Token("-1", SqlValueKind.NUMBER);
                            Token scale = new Token("-1", SqlValueKind.NUMBER);
                            if (tokenizer.PeekToken().Equals("("))
                            {
                                tokenizer.NextToken();
                                length = tokenizer.NextToken();
                                if (length.Kind != SqlValueKind.NUMBER)
                                {
                                    throw tokenizer.CreateError("Syntax error near [" + length + "]. Expected length.");
                                }
                                if (tokenizer.PeekToken().Equals(","))
                                {
                                    tokenizer.NextToken();
                                    scale = tokenizer.NextToken();
                                    if (scale.Kind != SqlValueKind.NUMBER)
                                    {
                                        throw tokenizer.CreateError("Syntax error near [" + scale + "]. Expected scale.");
                                    }
                                }
                                tokenizer.ExpectToken(")");
                            }
                            function.Arguments.Add(dataType);
                            function.Arguments.Add(length);
                            function.Arguments.Add(scale);
                        }
                    }
                    else if (next.IsSymbol(","))
                    {
                        // A comma is rejected before the first argument and directly after another
                        // comma.
                        if (function.Arguments.GetCount() == 0 || expectParameter)
                        {
                            throw tokenizer.CreateError("Unexpected delimiter '" + next.Text + "' found.");
                        }
                        expectParameter = true;
                    }
                    else
                    {
                        // Outside expr, any other token after the first argument must follow a
                        // comma or come right after an operator token, since an operator sets
                        // expectParameter.
                        if (!matchKeywords && function.Arguments.GetCount() > 0 && !expectParameter)
                        {
                            throw tokenizer.CreateError("Expected ',', found '" + next.Text + "'.");
                        }
                        function.Arguments.Add(next);
                        expectParameter = next.Kind == SqlValueKind.OPERATOR;
                    }
                    // Restores this call's keyword setting, because a nested call resets
                    // MatchKeywords to false when it finishes.
                    tokenizer.MatchKeywords = matchKeywords;
                    next = tokenizer.NextToken();
                }
                result[0] = function;
                tokenizer.MatchKeywords = false;
            }

            Assignment item = result[0];
            if (item is FunctionExpression)
            {
                // A function without an alias gets one from FunctionExpression.BuildKey.
                if (!(item.Alias != null && item.Alias.Length > 0))
                {
                    item.Alias = FunctionExpression.BuildKey((FunctionExpression)item);
                }
            }
            else if (token.Kind != SqlValueKind.NONE)
            {
                item.Name = item.Alias = "Column" + SelectItems.CountItems();
                item.Value = token;
                item.Kind = ItemKind.Constant;
            }
            else
            {
                item.Name = token.Text;
            }
            return token;
        }

        /// <summary>
        /// Reads the next token. End of statement clears WhereCriteria, and WHERE parses criteria
        /// and advances past them. Anything else throws only when required; otherwise the criteria
        /// are left as they were and the token stays current for the next clause.
        /// </summary>
        public void ParseWhere(Tokenizer tokenizer, bool required)
        {
            Token token = tokenizer.NextToken();
            if (token.IsEmpty())
            {
                WhereCriteria = null;
            }
            else if (token.Equals("WHERE"))
            {
                WhereCriteria = ParseCriteria(tokenizer);
                tokenizer.NextToken();
            }
            else if (required)
            {
                throw tokenizer.CreateError("Expected WHERE but found: " + tokenizer.Current());
            }
        }

        /// <summary>
        /// Builds the criteria tree by precedence with two stacks: comparisons go on the operand
        /// stack, and AND, OR, NOT and parentheses on the operator stack. Each binary operator
        /// combines the top two operands when applied. Parsing stops at end of statement, at an
        /// operand that directly follows another operand, or at a closing parenthesis at depth 0
        /// not followed by AND, OR or an operator. Any remaining operators are then applied, and
        /// the single remaining operand is returned.
        /// </summary>
        protected internal SqlExpression ParseCriteria(Tokenizer tokenizer)
        {
            Token token = tokenizer.PeekToken();
            if (token.IsEmpty())
            {
                throw tokenizer.CreateError("Unexpected end of statement found; expected criteria after 'WHERE'.");
            }
            TypedStack<SqlExpression> operands = new TypedStack<SqlExpression>();
            TypedStack<SqlLogicalOperator> operators = new TypedStack<SqlLogicalOperator>();
            bool lastWasOperand = false;
            int depth = 0;
            while (true)
            {
                token = tokenizer.PeekToken();
                if (token.IsEmpty())
                {
                    break;
                }
                SqlLogicalOperator op = ParseOperator(token.Text);
                if (op == SqlLogicalOperator.None)
                {
                    // Two operands in a row mean the criteria have ended, as with "a = 1 ORDER
                    // BY"; the token is left for the caller.
                    if (lastWasOperand)
                    {
                        break;
                    }
                    operands.Push(ParseComparison(tokenizer));
                    lastWasOperand = true;
                }
                else
                {
                    lastWasOperand = false;
                    tokenizer.NextToken();
                    if (op == SqlLogicalOperator.OpenParen)
                    {
                        depth++;
                        operators.Push(op);
                    }
                    else if (op == SqlLogicalOperator.Not)
                    {
                        operators.Push(op);
                    }
                    else if (op == SqlLogicalOperator.CloseParen)
                    {
                        depth--;
                        bool matched = false;
                        while (operators.GetSize() > 0)
                        {
                            SqlLogicalOperator top = operators.Pop();
                            if (top == SqlLogicalOperator.OpenParen)
                            {
                                matched = true;
                                break;
                            }
                            ApplyOperator(operands, top);
                        }
                        if (!matched)
                        {
                            // A ')' with no matching '(' on this stack belongs to an enclosing
                            // construct while the tokenizer is still inside parentheses, so it is
                            // pushed back and parsing ends; otherwise it is an error.
                            if (tokenizer.ParenDepth > 0)
                            {
                                tokenizer.Unread();
                                break;
                            }
                            throw tokenizer.CreateError("Found ')' with no matching '('.");
                        }
                        // After the outermost group closes, a NOT waiting in front of it is
                        // applied at once by negating the group, so NOT (a = 1 OR b = 2) becomes a
                        // != 1 AND b != 2.
                        if (depth == 0)
                        {
                            if (operators.GetSize() > 0 && operators.Peek() == SqlLogicalOperator.Not)
                            {
                                operators.Pop();
                                NegateCriteria(operands.Peek());
                            }
                            token = tokenizer.PeekToken();
                            if (!(token.Equals("AND") || token.Equals("OR") || token.Kind == SqlValueKind.OPERATOR))
                            {
                                break;
                            }
                        }
                    }
                    else
                    {
                        while (operators.GetSize() > 0)
                        {
                            SqlLogicalOperator top = operators.Peek();
                            // Pops and applies waiting operators while the new one ranks above
                            // them in the SqlLogicalOperator order, then pushes it.
                            if (op <= top)
                            {
                                break;
                            }
                            operators.Pop();
                            ApplyOperator(operands, top);
                        }
                        operators.Push(op);
                    }
                }
            }
            // A leftover parenthesis here means a '(' was never closed.
            while (operators.GetSize() > 0)
            {
                SqlLogicalOperator top = operators.Pop();
                if (top == SqlLogicalOperator.CloseParen || top == SqlLogicalOperator.OpenParen)
                {
                    throw tokenizer.CreateError("Found '(' with no matching ')'.");
                }
                ApplyOperator(operands, top);
            }
            return operands.Pop();
        }

        /// <summary>
        /// Negates in place: AND and OR swap and both sides are negated recursively, while a
        /// comparison gets its opposite operator, so a &lt; 5 becomes a &gt;= 5. Comparison
        /// operators without an opposite listed here, such as LIKE or IN, raise an exception.
        /// </summary>
        protected internal void NegateCriteria(SqlExpression criteria)
        {
            if (criteria is SqlLogical)
            {
                SqlLogical compound = (SqlLogical)criteria;
                switch (compound.Operator)
                {
                    case SqlLogicalOperator.And:
                        compound.Operator = SqlLogicalOperator.Or;
                        NegateCriteria(compound.Left);
                        NegateCriteria(compound.Right);
                        break;
                    case SqlLogicalOperator.Or:
                        compound.Operator = SqlLogicalOperator.And;
                        NegateCriteria(compound.Left);
                        NegateCriteria(compound.Right);
                        break;
                }
            }
            else
            {
                SqlComparison comparison = (SqlComparison)criteria;
                if (comparison.Operator.Equals("="))
                {
                    comparison.Operator = "!=";
                }
                else if (comparison.Operator.Equals("!="))
                {
                    comparison.Operator = "=";
                }
                else if (comparison.Operator.Equals("<"))
                {
                    comparison.Operator = ">=";
                }
                else if (comparison.Operator.Equals(">"))
                {
                    comparison.Operator = "<=";
                }
                else if (comparison.Operator.Equals(">="))
                {
                    comparison.Operator = "<";
                }
                else if (comparison.Operator.Equals("<="))
                {
                    comparison.Operator = ">";
                }
                else if (comparison.Operator.Equals("IS"))
                {
                    comparison.Operator = "IS NOT";
                }
                else if (comparison.Operator.Equals("IS NOT"))
                {
                    comparison.Operator = "IS";
                }
                else
                {
                    throw new Exception("Unable to negate the operator " + comparison.Operator);
                }
            }
        }

        /// <summary>
        /// NOT negates the top operand in place and leaves it on the stack. A binary operator pops
        /// the right operand first because it was pushed last, so a AND b yields a SqlLogical with
        /// a on the left.
        /// </summary>
        protected internal void ApplyOperator(TypedStack<SqlExpression> operands, SqlLogicalOperator op)
        {
            if (op == SqlLogicalOperator.Not)
            {
                NegateCriteria(operands.Peek());
            }
            else
            {
                SqlExpression right = operands.Pop();
                SqlExpression left = operands.Pop();
                SqlLogical compound = new SqlLogical(op, left, right);
                operands.Push(compound);
            }
        }

        /// <summary>
        /// and, not and or match case-insensitively, while parentheses must match exactly; any
        /// other text gives None, meaning the token starts a comparison.
        /// </summary>
        protected internal SqlLogicalOperator ParseOperator(string text)
        {
            if (EncodingHelper.EqualsIgnoreCase(text, "and"))
            {
                return SqlLogicalOperator.And;
            }
            if (EncodingHelper.EqualsIgnoreCase(text, "not"))
            {
                return SqlLogicalOperator.Not;
            }
            if (EncodingHelper.EqualsIgnoreCase(text, "or"))
            {
                return SqlLogicalOperator.Or;
            }
            if (text.Equals("("))
            {
                return SqlLogicalOperator.OpenParen;
            }
            if (text.Equals(")"))
            {
                return SqlLogicalOperator.CloseParen;
            }
            return SqlLogicalOperator.None;
        }

        /// <summary>
        /// Parses one comparison: the left column or function, an operator, then a value. It reads
        /// past the current token first, so it expects the tokenizer to sit on the token before the
        /// comparison.
        /// </summary>
        protected internal SqlExpression ParseComparison(Tokenizer tokenizer)
        {
            Assignment[] result = new Assignment[1];
            Token left = ParseColumnOrFunction(tokenizer, false, tableName, result);
            Token op = tokenizer.PeekToken();
            bool isFunction = result[0] is FunctionExpression;
            // A function directly followed by AND or OR stands alone as a boolean test, stored
            // with an empty operator and an empty value.
            if ((op.Equals("AND") || op.Equals("OR")) && isFunction)
            {
                return new SqlComparison((FunctionExpression)result[0], "", new Token("", SqlValueKind.VALUE));
            }

            tokenizer.NextToken();
            // Two-word operators are merged into one token: IS NOT, NOT LIKE and NOT IN.
            if (EncodingHelper.EqualsIgnoreCase("IS", op.Text))
            {
                Token next = tokenizer.PeekToken();
                if (EncodingHelper.EqualsIgnoreCase("NOT", next.Text))
                {
                    tokenizer.NextToken();
                    op = new Token("IS NOT", SqlValueKind.OPERATOR);
                }
            }
            if (EncodingHelper.EqualsIgnoreCase("NOT", op.Text))
            {
                Token next = tokenizer.PeekToken();
                if (EncodingHelper.EqualsIgnoreCase("LIKE", next.Text))
                {
                    tokenizer.NextToken();
                    op = new Token("NOT LIKE", SqlValueKind.OPERATOR);
                }
                else if (EncodingHelper.EqualsIgnoreCase("IN", next.Text))
                {
                    tokenizer.NextToken();
                    op = new Token("NOT IN", SqlValueKind.OPERATOR);
                }
            }
            Token value = tokenizer.NextToken();
            if (EncodingHelper.EqualsIgnoreCase("IN", op.Text) || EncodingHelper.EqualsIgnoreCase("NOT IN", op.Text))
            {
                // An IN list must open with '('. A leading SELECT makes the contents a subquery,
                // rebuilt as space-joined text with quoted tokens re-wrapped in single quotes.
                // Otherwise the items go into a ColumnList, with commas dropped and placeholders
                // numbered. For example, two placeholders with NextParameterIndex at 1 yield @1
                // and @2 and leave the index at 3.
                if (value.Equals("("))
                {
                    value = tokenizer.NextToken();
                    StringBuilder subquery = null;
                    ColumnList list = null;
                    if (value.Equals("SELECT"))
                    {
                        subquery = new StringBuilder();
                    }
                    else
                    {
                        list = new ColumnList();
                    }
                    int nesting = 0;
                    while (!value.IsEmpty() && !(value.Equals(")") && nesting == 0))
                    {
                        if (list != null)
                        {
                            if (value.Equals(Token.Placeholder))
                            {
                                list.AddToken(new Token("@" + NextParameterIndex++, SqlValueKind.NONE));
                            }
                            else if (!value.Equals(","))
                            {
                                list.AddToken(value);
                            }
                        }
                        else
                        {
                            if (subquery.Length > 0)
                            {
                                subquery.Append(" ");
                            }
                            if (value.IsQuoted)
                            {
                                subquery.Append("'").Append(value.Text).Append("'");
                            }
                            else
                            {
                                subquery.Append(value.Text);
                            }
                        }
                        // Nesting counts unquoted parentheses, so a ')' inside the list, such as
                        // one closing a subquery's own call, does not end it.
                        if (!value.IsQuoted && value.Equals("("))
                        {
                            nesting++;
                        }
                        else if (!value.IsQuoted && value.Equals(")"))
                        {
                            nesting--;
                        }
                        value = tokenizer.NextToken();
                    }
                    if (list != null)
                    {
                        value = list;
                        value.Text = list.ToString();
                    }
                    else
                    {
                        value = new Token("(" + subquery.ToString() + ")", SqlValueKind.VALUE);
                    }
                }
                else
                {
                    throw new Exception("The [" + op.Text + "] must be followed by a list of items enclosed in a parenthesis.");
                }
            }
            if (left.IsEmpty() || op.IsEmpty() || value.IsEmpty())
            {
                // A standalone function test is allowed to have empty parts.
                if (!isFunction)
                {
                    throw tokenizer.CreateError("Unexpected end of statement found while parsing criteria.");
                }
            }
            // A single placeholder value gets the next parameter number, such as @3.
            if (value.Equals(Token.Placeholder))
            {
                value = new Token("@" + NextParameterIndex++, SqlValueKind.NONE);
            }
            return isFunction
                ? new SqlComparison((FunctionExpression)result[0], op.Text, value)
                : new SqlComparison(left, op.Text, value);
        }
    }
}
