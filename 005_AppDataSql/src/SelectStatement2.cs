/*
 * Parses a SELECT statement from a Tokenizer into fields of the SqlParserBase base, and writes it
 * back out as SQL text through a NameFormatter. Parsing runs in a fixed order: a leading _LAST_,
 * TOP or DISTINCT modifier, then the select list, then FROM with its table references and joins,
 * then WHERE, then optional ORDER BY, GROUP BY, HAVING and LIMIT clauses. Each clause parser
 * expects the current token to be its own keyword and leaves the current token on whatever follows
 * the clause, so the next check can find its keyword. ToSqlWith reads the same fields back, so
 * parsing and writing must agree on which collection holds which clause.
 */
namespace App.Data.Sql
{
    using System;
    using System.Linq;
    using System.Text;

    internal class SelectStatement2 : SqlParserBase
    {
        /// <summary>
        /// Set by a DISTINCT modifier in ParseCriteria. When true, ToSqlWith writes "DISTINCT "
        /// after SELECT.
        /// </summary>
        public bool IsDistinct2 = false;

        public SelectStatement2()
        {
        }
        /// <summary>
        /// Parses at once, so any syntax error surfaces as an exception from this constructor.
        /// </summary>
        public SelectStatement2(Tokenizer tokenizer)
        {
            this.CollectColumnNames(tokenizer);
        }

        /// <summary>
        /// The clause checks run in this order, so ORDER BY is accepted only before GROUP BY. The
        /// ORDER BY list stops at GROUP. The GROUP BY list throws on any unquoted word other than
        /// LIMIT or HAVING, so "GROUP BY a ORDER BY b" fails.
        /// </summary>
        protected internal virtual void CollectColumnNames(Tokenizer tokenizer)
        {
            this.ParseCriteria(tokenizer);
            this.ParseSelectList(tokenizer, "FROM");
            // An empty current token after the select list means the statement has no FROM clause.
            // In that case none of the later clauses and not the base collection step run.
            if (tokenizer.Current().IsEmpty())
            {
            }
            else
            {
                this.ParseFrom(tokenizer);
                this.ParseWhere(tokenizer, false);
                if (tokenizer.Current().Equals("ORDER"))
                {
                    this.ParseOrderBy(tokenizer);
                }
                if (tokenizer.Current().Equals("GROUP"))
                {
                    this.ParseGroupBy(tokenizer);
                }
                if (tokenizer.Current().Equals("HAVING"))
                {
                    this.ParseHaving(tokenizer);
                }
                if (tokenizer.Current().Equals("LIMIT"))
                {
                    this.ParseLimit(tokenizer);
                }
                // The base step runs last, and only for statements that had a FROM clause.
                base.CollectColumnNames(tokenizer);
            }
        }

        /// <summary>
        /// Returns a new instance built by the empty constructor; none of this instance's parsed
        /// fields are passed to it.
        /// </summary>
        protected internal override SqlParserBase Clone()
        {
            SqlParserBase clone = new SelectStatement2();
            return clone;
        }

        /// <summary>
        /// Rebuilds the statement from the parsed fields. Example: IsDistinct2 true, Prefix "t",
        /// MaxRows 10, SkipRows 20, and a formatter whose ShouldStripWhitespace is false while
        /// ShouldQuoteParts and ShouldSplitOnDot are true. This gives "SELECT DISTINCT ", then the
        /// select items, then " FROM " with t formatted by the formatter, then " LIMIT 20,10".
        /// </summary>
        public override string ToSqlWith(NameFormatter formatter)
        {
            StringBuilder builder = new StringBuilder();
            builder.Append("SELECT ");
            bool appendLimit;
            int i;
            string result;
            if (this.IsTopLevel)
            {
                builder.Append("_LAST_ ");
            }
            if (this.IsDistinct2)
            {
                builder.Append("DISTINCT ");
            }
            // A negative MaxRows means no row count was parsed.
            appendLimit = this.MaxRows >= 0;
            // When the formatter's ShouldStripWhitespace is true, the count is written as TOP
            // before the select items. Clearing appendLimit keeps it from being written a second
            // time as LIMIT.
            if (appendLimit && formatter.ShouldStripWhitespace())
            {
                builder.Append(" TOP ").Append(this.MaxRows).Append(" ");
                appendLimit = false;
            }
            this.AppendSelectItems(builder, formatter);
            // Without a FROM table the text ends after the select items, so WHERE, GROUP BY, ORDER
            // BY and LIMIT are not written even if they were parsed.
            if (this.Prefix == null || this.Prefix.Length == 0)
            {
                result = builder.ToString();
            }
            else
            {
                builder.Append(" FROM ").Append(formatter.FormatName(this.Prefix));
                if (this.WhereCriteria != null)
                {
                    builder.Append(" WHERE ");
                    this.AppendWhere(builder, formatter);
                }
                // GROUP BY is written before ORDER BY here, although the parser reads ORDER BY
                // first.
                if (this.GroupByColumns.CountItems() > 0)
                {
                    builder.Append(" GROUP BY ");
                    for (i = 0; i < this.GroupByColumns.CountItems(); i++)
                    {
                        if (i > 0)
                        {
                            builder.Append(", ");
                        }
                        builder.Append(formatter.FormatName(this.GroupByColumns.GetAt(i).Text));
                    }
                }
                // FromItems holds the ORDER BY entries collected by ParseOrderBy. Each is written
                // as its formatted name followed by ASC or DESC.
                if (this.FromItems.CountItems() > 0)
                {
                    builder.Append(" ORDER BY ");
                    for (i = 0; i < this.FromItems.CountItems(); i++)
                    {
                        if (i > 0)
                        {
                            builder.Append(", ");
                        }
                        builder.Append(formatter.FormatName(this.FromItems.GetAt(i).Name)).Append(" ").Append(this.GetDirectionText(this.FromItems.GetAt(i).ColumnType));
                    }
                }
                // LIMIT is written only when no TOP was written and the formatter's
                // ShouldQuoteParts is true. The skip count is added as "skip," only when SkipRows
                // is not -1 and ShouldSplitOnDot is true.
                if (appendLimit && formatter.ShouldQuoteParts())
                {
                    builder.Append(" LIMIT ");
                    if (this.SkipRows != -1 && formatter.ShouldSplitOnDot())
                    {
                        builder.Append(this.SkipRows + ",");
                    }
                    builder.Append(this.MaxRows);
                }
                result = builder.ToString();
            }

            return result;
        }

        /// <summary>
        /// Any direction other than Descending is written as ASC.
        /// </summary>
        private string GetDirectionText(SortDirection direction)
        {
            string text;
            if (direction == SortDirection.Descending)
            {
                text = "DESC";
            }
            else
            {
                text = "ASC";
            }

            return text;
        }

        /// <summary>
        /// Peeks first, so nothing is consumed when no modifier is present. Only one of _LAST_, TOP
        /// and DISTINCT is taken: in "DISTINCT TOP 5", only IsDistinct2 is set, and TOP is left for
        /// the select list parser.
        /// </summary>
        public void ParseCriteria(Tokenizer tokenizer)
        {
            Token token = tokenizer.PeekToken();
            if (token.IsKeyword("_LAST_"))
            {
                tokenizer.NextToken();
                this.IsTopLevel = true;
            }
            else if (token.IsKeyword("TOP"))
            {
                // TOP is consumed first because ParseRowCount checks that the current token is the
                // keyword before it reads the number.
                tokenizer.NextToken();
                this.ParseTop(tokenizer);
            }
            else if (token.IsKeyword("DISTINCT"))
            {
                tokenizer.NextToken();
                this.IsDistinct2 = true;
            }
        }

        /// <summary>
        /// Reads consecutive JOIN clauses. Each is an optional FULL, LEFT or RIGHT, then an
        /// optional INNER or OUTER, then JOIN, a table reference and an ON condition. The join type
        /// is kept in Alias: "left outer join" gives "LEFT OUTER", and a bare JOIN gives "INNER".
        /// The loop ends at the first token that starts no join, without consuming it.
        /// </summary>
        public void ParseJoin(Tokenizer tokenizer, TypedStack<string> tables, bool[] naturalJoin)
        {
            while (true)
            {
                Token token = tokenizer.PeekToken();
                bool hasJoinType = false;
                string joinType = "";
                if (token.Equals("FULL") || token.Equals("LEFT") || token.Equals("RIGHT"))
                {
                    joinType += token.Text.ToUpper();
                    tokenizer.NextToken();
                    token = tokenizer.PeekToken();
                    hasJoinType = true;
                }

                if (token.Equals("INNER") || token.Equals("OUTER"))
                {
                    if (hasJoinType)
                    {
                        joinType += " ";
                    }

                    joinType += token.Text.ToUpper();
                    tokenizer.NextToken();
                    token = tokenizer.PeekToken();
                    hasJoinType = true;
                }

                // Once a type word has been read, JOIN is mandatory; ExpectWord throws otherwise.
                if (hasJoinType)
                {
                    tokenizer.ExpectWord("JOIN");
                }
                else if (token.Equals("JOIN"))
                {
                    joinType = "INNER";
                    tokenizer.NextToken();
                }
                else
                {
                    break;
                }

                // The nested table reference stops at ON, which counts as a clause end. The most
                // recently pushed table name is then popped as the join's table; an empty stack
                // gives "".
                this.ParseTableReference(tokenizer, tables, naturalJoin);
                TableReference2 join = new TableReference2();
                join.Alias = joinType;
                join.TableName = tables.GetSize() > 0 ? tables.Pop() : "";
                tokenizer.ExpectWord("ON");
                // Uses the base class's criteria parser for the ON condition; this class's own
                // ParseCriteria only reads the SELECT modifiers.
                join.Condition = base.ParseCriteria(tokenizer);
                // Join entries are stored in OrderByItems, alongside the NATURAL entries added by
                // ParseTableReference.
                this.OrderByItems.Add(join);
            }
        }

        /// <summary>
        /// The current token must already be FROM. Tables read after a comma, and join targets, are
        /// popped into their own entries. The table still left on the stack becomes Prefix, so for
        /// "FROM a, b" Prefix is "a".
        /// </summary>
        public void ParseFrom(Tokenizer tokenizer)
        {
            if (!tokenizer.Current().Equals("FROM"))
            {
                throw tokenizer.CreateError("Expected FROM but found: " + tokenizer.Current());
            }

            TypedStack<string> tables = new TypedStack<string>();
            this.ParseTableReference(tokenizer, tables, new bool[1]);
            if (tables.GetSize() > 0)
            {
                this.Prefix = tables.Pop();
            }

            // CreateError throws by itself, so an empty Aliases map stops parsing here with an
            // exception.
            if (this.Aliases.GetCount() <= 0)
            {
                tokenizer.CreateError("Syntax error near: " + tokenizer.Current());
            }
        }

        /// <summary>
        /// naturalJoin is a one-element array used as a shared flag. ParseColumn sets it when a
        /// comma came before the table it just read. This loop then pops that table into a
        /// "NATURAL" entry in OrderByItems and clears the flag. For "a, b", a stays on the stack
        /// and b becomes a NATURAL entry.
        /// </summary>
        public void ParseTableReference(Tokenizer tokenizer, TypedStack<string> tables, bool[] naturalJoin)
        {
            Token token = tokenizer.PeekToken();
            if (token.Equals("("))
            {
                this.ParseParenthesized(tokenizer, tables, naturalJoin);
            }

            while (this.ParseColumn(tokenizer, tables, naturalJoin))
            {
                if (naturalJoin[0])
                {
                    TableReference2 join = new TableReference2();
                    join.Alias = "NATURAL";
                    join.TableName = tables.GetSize() > 0 ? tables.Pop() : "";
                    this.OrderByItems.Add(join);
                }

                naturalJoin[0] = false;
            }
        }
        /// <summary>
        /// ParenDepth is raised before the "(" is consumed and lowered after the matching ")".
        /// Either branch of the check leaves the loop, so one table list is read between the
        /// parentheses.
        /// </summary>
        private void ParseParenthesized(Tokenizer tokenizer, TypedStack<string> tables, bool[] naturalJoin)
        {
            tokenizer.ParenDepth++;
            tokenizer.NextToken();
            while (true)
            {
                this.ParseTableReference(tokenizer, tables, naturalJoin);
                Token token = tokenizer.PeekToken();
                if (token.IsEmpty() || !token.Equals(")"))
                {
                    throw tokenizer.CreateError("Missing closing parenthesis.");
                }

                if (token.Equals(")"))
                {
                    tokenizer.NextToken();
                    tokenizer.ParenDepth--;
                    break;
                }
            }
        }

        /// <summary>
        /// Reads one table name with an optional alias. Joins that come first are handed to
        /// ParseJoin. A leading comma is consumed and sets naturalJoin[0]; a comma followed by the
        /// end or a clause keyword is an error. Returns false with no table read when the next
        /// token ends the clause. On success, the table is mapped to its alias (or "") in Aliases
        /// and pushed on tables.
        /// </summary>
        public bool ParseColumn(Tokenizer tokenizer, TypedStack<string> tables, bool[] naturalJoin)
        {
            Token token = tokenizer.PeekToken();
            bool result;
            if (this.IsJoinKeyword(token))
            {
                this.ParseJoin(tokenizer, tables, naturalJoin);
                token = tokenizer.PeekToken();
            }

            if (token.Equals(","))
            {
                tokenizer.NextToken();
                token = tokenizer.PeekToken();
                naturalJoin[0] = true;
                if (token.IsEmpty() || this.IsClauseEnd(token))
                {
                    throw tokenizer.CreateError("Syntax error near: " + token);
                }
            }

            if (this.IsClauseEnd(token))
            {
                result = false;
            }
            else
            {
                string table = token.Text;
                string alias = "";
                tokenizer.NextToken();
                token = tokenizer.PeekToken();
                if (token.Equals("AS"))
                {
                    tokenizer.NextToken();
                    token = tokenizer.PeekToken();
                }

                // An alias is present only if the next token is not a comma, clause end or join
                // keyword, and it must be a NONE or VALUE token.
                if (!token.Equals(",") && !this.IsClauseEnd(token) && !this.IsJoinKeyword(token))
                {
                    if (!this.IsAliasToken(token))
                    {
                        throw tokenizer.CreateError("Syntax error near: " + tokenizer.Current());
                    }

                    alias = token.Text;
                    tokenizer.NextToken();
                }

                // If AS was consumed but no alias followed, the current token is still AS, so
                // "FROM t AS WHERE" fails here.
                if (tokenizer.Current().Equals("AS"))
                {
                    throw tokenizer.CreateError("Syntax error near: " + tokenizer.Current());
                }

                // After the table and alias, only a comma, clause end or join keyword may follow,
                // which rejects input such as "FROM t x y".
                token = tokenizer.PeekToken();
                if (!token.Equals(",") && !this.IsClauseEnd(token) && !this.IsJoinKeyword(token))
                {
                    throw tokenizer.CreateError("Syntax error near: " + token);
                }

                this.Aliases.SetValue(table, alias);
                tables.Push(table);
                result = true;
            }

            return result;
        }

        private bool IsJoinKeyword(Token token)
        {
            bool result = token.IsKeyword("JOIN") || token.IsKeyword("INNER") || token.IsKeyword("OUTER") || token.IsKeyword("LEFT") || token.IsKeyword("RIGHT") || token.IsKeyword("FULL");
            return result;
        }

        private bool IsClauseEnd(Token token)
        {
            // ON and ")" count as clause ends so that table lists inside a join or inside
            // parentheses stop there.
            bool result = token.IsEmpty() || token.IsKeyword("WHERE") || token.IsKeyword("LIMIT") || token.Kind == SqlValueKind.COMMENT || token.IsKeyword("GROUP") || token.IsKeyword("ORDER") || token.IsKeyword("HAVING") || token.Equals("ON") || token.Equals(")");
            return result;
        }

        private bool IsAliasToken(Token token)
        {
            // Only plain names and VALUE tokens can serve as aliases; numbers, operators and
            // comments cannot.
            bool result = token.Kind == SqlValueKind.NONE || token.Kind == SqlValueKind.VALUE;
            return result;
        }

        /// <summary>
        /// Reads "ORDER BY col [ASC|DESC], ..." into FromItems. ExpectIdentifier moves the current
        /// token onto the first column, which ParseOrderByItem reads. After each item, a comma
        /// continues the list. An unquoted GROUP or LIMIT, a comment, or the end stops it, and any
        /// other token throws. The token after a comma is taken as a column without a kind check.
        /// </summary>
        public void ParseOrderBy(Tokenizer tokenizer)
        {
            Token token = tokenizer.Current();
            if (token.IsEmpty())
            {
            }
            else
            {
                if (!token.Equals("ORDER"))
                {
                    throw tokenizer.CreateError("Expected ORDER but found: " + token);
                }

                tokenizer.ExpectWord("BY");
                Token next = tokenizer.ExpectIdentifier();
                while (true)
                {
                    OrderByItem item = this.ParseOrderByItem(tokenizer);
                    this.FromItems.Add(item);
                    next = tokenizer.Current();
                    if (next.IsEmpty())
                    {
                        break;
                    }

                    string text = next.Text;
                    if (EncodingHelper.EqualsIgnoreCase(text, ","))
                    {
                        tokenizer.NextToken();
                    }
                    else
                    {
                        if (!((!EncodingHelper.EqualsIgnoreCase(text, "GROUP") || next.IsQuoted) && (!EncodingHelper.EqualsIgnoreCase(text, "LIMIT") || next.IsQuoted) && !(next.Kind == SqlValueKind.COMMENT)))
                        {
                            break;
                        }

                        throw tokenizer.CreateError("Expected column name or ',', found '" + next + "' instead.");
                    }
                }
            }
        }
        /// <summary>
        /// Enters with the column as current token and leaves on whatever follows the optional ASC
        /// or DESC. For example, "name DESC ," yields ("name", Descending) with "," current.
        /// </summary>
        private OrderByItem ParseOrderByItem(Tokenizer tokenizer)
        {
            Token column = tokenizer.Current();
            OrderByItem item;
            SortDirection direction = SortDirection.Ascending;
            Token next = tokenizer.NextToken();
            if (next.Equals("ASC"))
            {
                direction = SortDirection.Ascending;
                tokenizer.NextToken();
            }
            else if (next.Equals("DESC"))
            {
                direction = SortDirection.Descending;
                tokenizer.NextToken();
            }

            item = new OrderByItem(column.Text, direction);
            return item;
        }

        private void ParseTop(Tokenizer tokenizer)
        {
            this.ParseRowCount(tokenizer, "TOP");
        }

        private void ParseLimit(Tokenizer tokenizer)
        {
            this.ParseRowCount(tokenizer, "LIMIT");
        }

        /// <summary>
        /// Shared by TOP and LIMIT. "n" sets MaxRows to n, and "a, b" sets SkipRows to a and
        /// MaxRows to b, so "LIMIT 20, 10" gives SkipRows 20 and MaxRows 10. The keyword must be
        /// current on entry, and the last number read is left current. An empty current token
        /// returns with nothing changed.
        /// </summary>
        private void ParseRowCount(Tokenizer tokenizer, string keyword)
        {
            Token token = tokenizer.Current();
            if (token.IsEmpty())
            {
            }
            else
            {
                if (!token.Equals(keyword))
                {
                    throw tokenizer.CreateError("Expected " + keyword + " but found: " + token.Text);
                }

                Token number = tokenizer.NextToken();
                bool[] parsed = new bool[1];
                int first = this.ParseInt(number, parsed);
                int count = first;
                if (!parsed[0])
                {
                    throw tokenizer.CreateError("Expecting number ',', found '" + number.Text + "' instead.");
                }

                Token next = tokenizer.PeekToken();
                if (next.Equals(","))
                {
                    tokenizer.NextToken();
                    number = tokenizer.NextToken();
                    count = this.ParseInt(number, parsed);
                    if (!parsed[0])
                    {
                        throw tokenizer.CreateError("Expecting number ',', found '" + number.Text + "' instead.");
                    }

                    this.SkipRows = first;
                }

                this.MaxRows = count;
            }
        }

        /// <summary>
        /// Only NUMBER tokens are converted. A NUMBER such as "1.5" fails int.Parse with
        /// FormatException and is reported as unparsed with -1. A value outside the int range
        /// raises OverflowException, which is not caught here.
        /// </summary>
        private int ParseInt(Token token, bool[] parsed)
        {
            int value = -1;
            parsed[0] = false;
            try
            {
                if (token.Kind == SqlValueKind.NUMBER)
                {
                    value = int.Parse(token.Text);
                    parsed[0] = true;
                }
            }
            catch (FormatException)
            {
            }

            int result = value;
            return result;
        }

        /// <summary>
        /// Requires HAVING as the current token; the condition is stored in HavingCriteria by the
        /// base criteria parser.
        /// </summary>
        private void ParseHaving(Tokenizer tokenizer)
        {
            Token token = tokenizer.Current();
            if (!token.Equals("HAVING"))
            {
                throw new System.Exception("Expected HAVING but found: " + token);
            }

            this.HavingCriteria = base.ParseCriteria(tokenizer);
        }

        /// <summary>
        /// Reads "GROUP BY col, ..." into GroupByColumns. ExpectIdentifier advances to each column,
        /// so each must be a NONE token or the end. After a column, the end stops the list and a
        /// comma continues it. An unquoted LIMIT or HAVING, or a comment, also stops it, and
        /// anything else throws.
        /// </summary>
        private void ParseGroupBy(Tokenizer tokenizer)
        {
            Token token = tokenizer.Current();
            if (token.IsEmpty())
            {
            }
            else
            {
                if (!token.Equals("GROUP"))
                {
                    throw tokenizer.CreateError("Expected GROUP but found: " + token);
                }

                tokenizer.ExpectWord("BY");
                while (true)
                {
                    Token column = tokenizer.ExpectIdentifier();
                    this.GroupByColumns.Add(column);
                    column = tokenizer.NextToken();
                    if (column.IsEmpty())
                    {
                        break;
                    }

                    if (column.Equals(","))
                    {
                    }
                    else
                    {
                        if (!((!column.Equals("LIMIT") && !column.Equals("HAVING") || column.IsQuoted) && !(column.Kind == SqlValueKind.COMMENT)))
                        {
                            break;
                        }

                        throw tokenizer.CreateError("Expected column name or ',', found '" + column + "' instead.");
                    }
                }
            }
        }
    }
}
