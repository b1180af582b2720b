/*
 * Parses a few SQL statement forms from a Tokenizer and writes them back as SQL text: procedure
 * calls in both CALL and EXEC style, CREATE TABLE, DELETE and DROP TABLE. Each statement class
 * derives from SqlParserBase. Its tokenizer constructor reads from the current position, stores
 * the target object's name in Prefix and any arguments in SelectItems, and its ToSqlWith rebuilds
 * the text, passing names through a NameFormatter. CREATE, DROP and DELETE next expect TABLE or
 * FROM, so their leading verb has already been consumed. Each '?' placeholder in CallStatement,
 * and in ExecStatement's '= ?' form, is renamed '@' plus the shared NextParameterIndex, which it
 * then advances. SqlLogical and SqlComparison form a condition tree whose Evaluate folds literal
 * comparisons to booleans and trims AND/OR branches whose outcome is already known.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.Text;

namespace App.Data.Sql
{
    /// <summary>
    /// Reads a procedure name and an optional parenthesised list of '?' placeholders. It writes the
    /// call back in escape form, {CALL name(?, ...)}, with one '?' for each collected item.
    /// </summary>
    internal class CallStatement : SqlParserBase
    {
        public CallStatement()
        {
        }
        /// <summary>
        /// The argument list is optional. Without a '(' after the name, nothing further is read
        /// here, and ToSqlWith later writes an empty list such as {CALL name()}.
        /// </summary>
        public CallStatement(Tokenizer tokenizer)
        {
            // The raw token text is kept in Prefix; the formatter is applied to it only when
            // ToSqlWith writes the statement.
            ParseProcedureName(tokenizer);
            // The token is peeked, not taken, so that in the name-only form it stays in the
            // tokenizer.
            Token token = tokenizer.PeekToken();
            if (token.Equals("("))
            {
                // The '(' is consumed here because ParseParameters starts reading directly at the
                // first argument.
                tokenizer.NextToken();
                ParseParameters(tokenizer);
            }
        }
        private void ParseProcedureName(Tokenizer tokenizer)
        {
            Token token = tokenizer.NextToken();
            if (token.IsEmpty())
            {
                throw tokenizer.CreateError("Expected stored procedure name but statement ended prematurely.");
            }
            this.Prefix = token.Text;
        }
        /// <summary>
        /// Entered after '(' has been consumed. An empty list such as p() gives a call without
        /// arguments, the form ToSqlWith writes for one.
        /// </summary>
        private void ParseParameters(Tokenizer tokenizer)
        {
            // Each pass accepts one '?' and then requires either ')' to finish or ',' to continue.
            while (true)
            {
                Token token = tokenizer.NextToken();
                if (token.IsEmpty())
                {
                    throw tokenizer.CreateError("Statement ended prematurely before ')'.");
                }
                // A ')' ends the loop at once only while no item has been collected, which is the
                // p() case. After a comma, a ')' falls through to the placeholder check and is
                // rejected, so p(?,) raises "Expected '?'".
                if (token.Equals(")") && this.SelectItems.CountItems() == 0)
                {
                    break;
                }
                if (token.Equals(Token.Placeholder))
                {
                    // The placeholder becomes a named parameter taken from the shared counter,
                    // which is then incremented. For example, with the counter at n, p(?, ?)
                    // yields @n and @n+1 and leaves the counter at n+2.
                    token = new Token("@" + this.NextParameterIndex++, SqlValueKind.Name);
                }
                else
                {
                    // Only placeholders are accepted inside the parentheses. Literals and named
                    // arguments raise an error.
                    throw tokenizer.CreateError("Expected '?' but found: " + token.Text + ".");
                }
                // The generated name is used both as the item's Name and as its Value token.
                // ToSqlWith uses only the number of items.
                this.SelectItems.Add(new Assignment(token.Text, "", token));
                Token next = tokenizer.PeekToken();
                if (next.Equals(")"))
                {
                    tokenizer.NextToken();
                    break;
                }
                // After a placeholder, any token other than ',' or ')' is an error.
                if (!next.Equals(","))
                {
                    throw tokenizer.CreateError("Expected ',' but found: '" + next.Text + "'.");
                }
                tokenizer.NextToken();
            }
            // After the closing ')', the statement must end; any remaining token is reported as a
            // syntax error.
            bool atEnd = tokenizer.IsAtEnd();
            if (!atEnd)
            {
                throw tokenizer.CreateError("Syntax error near: '" + tokenizer.PeekToken().Text + "'.");
            }
        }
        /// <summary>
        /// Only the procedure name goes through the formatter. Every argument is written as a bare
        /// '?', regardless of the @ name it was given, so three items produce {CALL name(?, ?, ?)}.
        /// </summary>
        public override string ToSqlWith(NameFormatter formatter)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("{").Append("CALL ").Append(formatter.FormatName(this.Prefix)).Append("(");
            int num = 0;
            while (num < this.SelectItems.CountItems())
            {
                if (num > 0)
                {
                    sb.Append(", ");
                }
                sb.Append("?");
                num++;
            }
            sb.Append(")}");
            return sb.ToString();
        }
    }
    /// <summary>
    /// One item in a list: an owner qualifier, a name, an alias and a value token, plus a Kind. The
    /// shorter constructors set owner and alias to "" and value to Token.Empty.
    /// </summary>
    internal class Assignment
    {
        public string Owner;
        public string Name;
        public string Alias;
        public Token Value;
        public Assignment(string name) : this(name, "")
        {
        }
        public Assignment(string name, string alias) : this(name, alias, Token.Empty)
        {
        }
        public Assignment(string name, string alias, Token value) : this("", name, alias, value)
        {
        }
        /// <summary>
        /// The full constructor resets Kind to its default; only Clone sets it to anything else.
        /// </summary>
        public Assignment(string owner, string name, string alias, Token value)
        {
            this.Kind = default(ItemKind);
            this.Owner = owner;
            this.Name = name;
            this.Alias = alias;
            this.Value = value;
        }
        /// <summary>
        /// The constructors reset Kind to its default, so the copy must set it explicitly.
        /// </summary>
        public virtual Assignment Clone()
        {
            // The copy receives the same Value token object, so the original and the copy share
            // that token.
            Assignment copy = new Assignment(this.Owner, this.Name, this.Alias, this.Value);
            copy.Kind = this.Kind;
            return copy;
        }
        public ItemKind Kind = default(ItemKind);
    }
    /// <summary>
    /// One parsed column of a CREATE TABLE statement. An empty Size or DefaultValue means the
    /// clause was absent, and ToSqlWith omits it. Nullable starts as true and is cleared only by
    /// NOT NULL.
    /// </summary>
    internal class ColumnDefinition
    {
        public string ColumnName = "";
        public string Size = "";
        public string DataType = "";
        public string DefaultValue = "";
        public bool Nullable = true;
        public bool IsPrimaryKey = false;
        public bool AutoIncrement = false;
    }
    /// <summary>
    /// A node of a condition tree. Evaluate returns either a boxed bool when the node can be
    /// decided, or an SqlExpression that stands for the part that cannot.
    /// </summary>
    internal abstract class SqlExpression
    {
        public abstract bool IsLeaf();
        public abstract SqlExpression Clone();
        public abstract void WriteTo(StringBuilder builder, NameFormatter formatter);
        public abstract object Evaluate();
    }
    /// <summary>
    /// A binary AND/OR node whose children may be other logical nodes or comparison leaves.
    /// </summary>
    internal class SqlLogical : SqlExpression
    {
        public SqlLogicalOperator Operator;
        public SqlExpression Left;
        public SqlExpression Right;
        public SqlLogical()
        {
        }
        public SqlLogical(SqlLogicalOperator op, SqlExpression left, SqlExpression right)
        {
            this.Operator = op;
            this.Left = left;
            this.Right = right;
        }
        public override bool IsLeaf()
        {
            bool result = false;
            return result;
        }
        /// <summary>
        /// A deep copy that clones both children, so Left and Right must both be set.
        /// </summary>
        public override SqlExpression Clone()
        {
            SqlExpression result = new SqlLogical
            {
                Operator = this.Operator,
                Left = this.Left.Clone(),
                Right = this.Right.Clone()
            };
            return result;
        }
        /// <summary>
        /// Always wraps its output in parentheses. Because comparisons add their own, two
        /// comparisons joined by AND come out as ((a = 1) AND (b = 2)).
        /// </summary>
        public override void WriteTo(StringBuilder builder, NameFormatter formatter)
        {
            builder.Append("(");
            this.Left.WriteTo(builder, formatter);
            builder.Append(" ");
            switch (this.Operator)
            {
                case SqlLogicalOperator.And:
                    builder.Append("AND ");
                    break;
                case SqlLogicalOperator.Or:
                    builder.Append("OR ");
                    break;
            }
            this.Right.WriteTo(builder, formatter);
            builder.Append(")");
        }
        public override object Evaluate()
        {
            object left = this.Left.Evaluate();
            object right = null;
            switch (this.Operator)
            {
                case SqlLogicalOperator.And:
                    {
                        // A leftover expression equals neither true nor false, so it passes both
                        // checks and reaches the evaluation of the right side.
                        bool flag = !left.Equals(false);
                        if (!flag)
                        {
                            return false;
                        }
                        bool flag2 = !left.Equals(true);
                        if (!flag2)
                        {
                            return this.Right.Evaluate();
                        }
                        right = this.Right.Evaluate();
                        bool flag3 = !right.Equals(false);
                        if (!flag3)
                        {
                            return false;
                        }
                        bool flag4 = !right.Equals(true);
                        if (!flag4)
                        {
                            return left;
                        }
                        break;
                    }
                // OR mirrors AND: a true side decides the result as true, and a false side yields
                // the other side's result.
                case SqlLogicalOperator.Or:
                    {
                        bool flag5 = !left.Equals(true);
                        if (!flag5)
                        {
                            return true;
                        }
                        bool flag6 = !left.Equals(false);
                        if (!flag6)
                        {
                            return this.Right.Evaluate();
                        }
                        right = this.Right.Evaluate();
                        bool flag7 = !right.Equals(true);
                        if (!flag7)
                        {
                            return true;
                        }
                        bool flag8 = !right.Equals(false);
                        if (!flag8)
                        {
                            return left;
                        }
                        break;
                    }
                default:
                    {
                        right = this.Right.Evaluate();
                        break;
                    }
            }
            // Reached only when neither side reduced to a bool. The new node holds the evaluated
            // children, which can be the very objects of the original tree, since an unfoldable
            // comparison returns itself.
            return new SqlLogical(this.Operator, (SqlExpression)left, (SqlExpression)right);
        }
    }
    /// <summary>
    /// Parses CREATE TABLE [IF NOT EXISTS] name ( column definitions and PRIMARY KEY(...) clauses,
    /// separated by commas ), and writes the statement back in a normalised layout.
    /// </summary>
    internal class CreateTableStatement : SqlParserBase
    {
        public ListWrapper<ColumnDefinition> Columns = new ListWrapper<ColumnDefinition>();
        public bool IfNotExists = false;
        public CreateTableStatement()
        {
        }
        /// <summary>
        /// The word TABLE must come first. The table name, then the bracketed list, follow in that
        /// order.
        /// </summary>
        public CreateTableStatement(Tokenizer tokenizer)
        {
            tokenizer.ExpectWord("TABLE");
            ParseTableName(tokenizer);
            ParseColumns(tokenizer);
        }
        private void ParseTableName(Tokenizer tokenizer)
        {
            Token token = tokenizer.NextToken();
            // IF is accepted only as the start of IF NOT EXISTS; each of the next two words is
            // required.
            if (token.Equals("IF"))
            {
                tokenizer.ExpectWord("NOT");
                tokenizer.ExpectWord("EXISTS");
                this.IfNotExists = true;
                token = tokenizer.NextToken();
            }
            // The check comes after the IF branch, so CREATE TABLE IF NOT EXISTS with no name also
            // fails here.
            if (token.IsEmpty())
            {
                throw tokenizer.CreateError("Expected table name but statement ended prematurely.");
            }
            this.Prefix = token.Text;
        }
        /// <summary>
        /// Each item helper consumes its own item and returns the following token peeked but not
        /// consumed. The loop then decides on ',' to continue or ')' to stop.
        /// </summary>
        private void ParseColumns(Tokenizer tokenizer)
        {
            tokenizer.ExpectToken("(");
            while (true)
            {
                // The token is peeked so that ParseColumnDefinition still sees the column name as
                // its first token.
                Token token = tokenizer.PeekToken();
                if (token.Equals("PRIMARY"))
                {
                    token = ParsePrimaryKey(tokenizer);
                }
                else if (token.Equals("CONSTRAINT"))
                {
                    // CONSTRAINT clauses are rejected outright; PRIMARY KEY is the only
                    // table-level clause accepted.
                    throw tokenizer.CreateError("Constraint is not supported yet. Only \"PRIMARY KEY\" can be used.");
                }
                else
                {
                    token = ParseColumnDefinition(tokenizer);
                }
                if (token.Equals(")"))
                {
                    tokenizer.NextToken();
                    break;
                }
                if (token.Equals(","))
                {
                    tokenizer.NextToken();
                }
                else
                {
                    throw tokenizer.CreateError("Syntax error near \"" + token.Text + "\".");
                }
            }
            // The closing ')' must be the last token of the statement.
            Token trailing = tokenizer.NextToken();
            bool flag = trailing.IsEmpty();
            if (!flag)
            {
                throw tokenizer.CreateError("Syntax error near \"" + trailing.Text + "\".");
            }
            bool flag2 = this.Columns.CountItems() <= 0;
            if (flag2)
            {
                throw tokenizer.CreateError("Expecting column definition but statement ended prematurely.");
            }
        }
        /// <summary>
        /// Handles a table-level PRIMARY KEY(a, b) by flagging columns already defined, so it must
        /// come after every column it names. Names are matched case-insensitively through ToLower.
        /// On success it returns the token after ')' without consuming it.
        /// </summary>
        private Token ParsePrimaryKey(Tokenizer tokenizer)
        {
            // This discards PRIMARY, which the caller has only peeked.
            tokenizer.NextToken();
            tokenizer.ExpectToken("KEY");
            tokenizer.ExpectToken("(");
            Token token = null;
            for (; ;)
            {
                token = tokenizer.NextToken();
                bool flag = token.IsEmpty();
                if (flag)
                {
                    throw tokenizer.CreateError("Expecting primary key but statement ended prematurely.");
                }
                bool flag2 = false;
                using (WrapperEnumerator<ColumnDefinition> enumerator = this.Columns.CreateEnumerator())
                {
                    while (enumerator.MoveNext())
                    {
                        ColumnDefinition column = enumerator.Current;
                        // The first column whose lower-cased name matches is flagged, and the
                        // search stops there.
                        bool flag3 = column.ColumnName.ToLower().Equals(token.Text.ToLower());
                        if (flag3)
                        {
                            column.IsPrimaryKey = true;
                            flag2 = true;
                            break;
                        }
                    }
                }
                // A name that matches no earlier column leaves the loop and reaches the "Unable to
                // find the column definition" error, which quotes that name.
                bool flag4 = !flag2;
                if (flag4)
                {
                    break;
                }
                token = tokenizer.PeekToken();
                bool flag5 = token.Equals(",");
                if (flag5)
                {
                    tokenizer.NextToken();
                    continue;
                }
                bool flag6 = token.Equals(")");
                Token result;
                if (flag6)
                {
                    tokenizer.NextToken();
                    token = tokenizer.PeekToken();
                    result = token;
                    return result;
                }
                // Inside the key list, only ',' or ')' may follow a column name.
                throw tokenizer.CreateError("Syntax error near " + token.Text + ".");
            }
            throw tokenizer.CreateError("Unable to find the column definition [" + token.Text + "].");
        }
        /// <summary>
        /// Reads a name and a type, an optional single-token size in parentheses, and then any
        /// number of NOT NULL, PRIMARY KEY, AUTO_INCREMENT and DEFAULT value modifiers in any
        /// order. For example, id INT(11) NOT NULL AUTO_INCREMENT gives Size "11", Nullable false
        /// and AutoIncrement true, and returns the following ',' without consuming it.
        /// </summary>
        private Token ParseColumnDefinition(Tokenizer tokenizer)
        {
            ColumnDefinition column = new ColumnDefinition();
            // Both tokens are read before either is checked. A missing name therefore also means a
            // missing type, and the name error is the one reported.
            Token nameToken = tokenizer.NextToken();
            Token typeToken = tokenizer.NextToken();
            bool flag = nameToken.IsEmpty();
            if (flag)
            {
                throw tokenizer.CreateError("Expecting column name but statement ended prematurely.");
            }
            bool flag2 = typeToken.IsEmpty();
            if (flag2)
            {
                throw tokenizer.CreateError("Expecting data type but statement ended prematurely.");
            }
            column.ColumnName = nameToken.Text;
            column.DataType = typeToken.Text;
            Token token = tokenizer.PeekToken();
            bool flag3 = token.Equals("(");
            if (flag3)
            {
                tokenizer.NextToken();
                // The size is exactly one token, and ExpectToken then requires ')' straight after
                // it.
                token = tokenizer.NextToken();
                bool flag4 = token.IsEmpty();
                if (flag4)
                {
                    throw tokenizer.CreateError("Expecting column size but statement ended prematurely.");
                }
                column.Size = token.Text;
                tokenizer.ExpectToken(")");
            }
            // Repeated modifiers are accepted and simply set the same flag again. The first token
            // that starts no modifier ends the loop and is returned.
            for (; ;)
            {
                token = tokenizer.PeekToken();
                bool flag5 = token.Equals("NOT");
                if (flag5)
                {
                    tokenizer.NextToken();
                    tokenizer.ExpectToken("NULL");
                    column.Nullable = false;
                }
                else
                {
                    bool flag6 = token.Equals("PRIMARY");
                    if (flag6)
                    {
                        tokenizer.NextToken();
                        tokenizer.ExpectToken("KEY");
                        column.IsPrimaryKey = true;
                    }
                    else
                    {
                        bool flag7 = token.Equals("AUTO_INCREMENT");
                        if (flag7)
                        {
                            tokenizer.NextToken();
                            column.AutoIncrement = true;
                        }
                        else
                        {
                            bool flag8 = token.Equals("DEFAULT");
                            if (!flag8)
                            {
                                break;
                            }
                            tokenizer.NextToken();
                            // The token after DEFAULT is stored as its Text and written back
                            // unchanged by ToSqlWith.
                            column.DefaultValue = tokenizer.NextToken().Text;
                        }
                    }
                }
            }
            // The column is added only after all its modifiers are read, which lets a later
            // table-level PRIMARY KEY find it.
            this.Columns.Add(column);
            Token result = token;
            return result;
        }
        /// <summary>
        /// Names go through the formatter, while the type, size and default are written as stored.
        /// Modifiers always appear in the order NOT NULL, AUTO_INCREMENT, DEFAULT. Every column
        /// flagged as a key, whether inline or at table level, is gathered into one trailing
        /// clause, so id INT PRIMARY KEY comes back as t(id INT,PRIMARY KEY(id)), with the names
        /// formatted.
        /// </summary>
        public override string ToSqlWith(NameFormatter formatter)
        {
            StringBuilder stringBuilder = new StringBuilder();
            stringBuilder.Append("CREATE TABLE ");
            bool flag = this.IfNotExists;
            if (flag)
            {
                stringBuilder.Append("IF NOT EXISTS ");
            }
            stringBuilder.Append(formatter.FormatName(this.Prefix)).Append("(");
            ListWrapper<ColumnDefinition> primaryKeys = new ListWrapper<ColumnDefinition>();
            int num = 0;
            while (num < this.Columns.CountItems())
            {
                ColumnDefinition column = this.Columns.GetAt(num);
                bool flag2 = num > 0;
                if (flag2)
                {
                    stringBuilder.Append(",");
                }
                stringBuilder.Append(formatter.FormatName(column.ColumnName)).Append(" ");
                stringBuilder.Append(column.DataType);
                bool flag3 = column.Size.Length > 0;
                if (flag3)
                {
                    stringBuilder.Append("(").Append(column.Size).Append(")");
                }
                bool flag4 = !column.Nullable;
                if (flag4)
                {
                    stringBuilder.Append(" NOT NULL");
                }
                bool flag5 = column.AutoIncrement;
                if (flag5)
                {
                    stringBuilder.Append(" AUTO_INCREMENT");
                }
                bool flag6 = column.DefaultValue.Length > 0;
                if (flag6)
                {
                    stringBuilder.Append(" DEFAULT ").Append(column.DefaultValue);
                }
                bool flag7 = column.IsPrimaryKey;
                if (flag7)
                {
                    primaryKeys.Add(column);
                }
                num++;
            }
            bool flag8 = primaryKeys.CountItems() > 0;
            if (flag8)
            {
                stringBuilder.Append(",");
                stringBuilder.Append("PRIMARY KEY(");
                int i;
                for (i = 0; i < primaryKeys.CountItems(); i++)
                {
                    ColumnDefinition column = primaryKeys.GetAt(i);
                    bool flag9 = i > 0;
                    if (flag9)
                    {
                        stringBuilder.Append(",");
                    }
                    stringBuilder.Append(formatter.FormatName(column.ColumnName));
                }
                stringBuilder.Append(")");
            }
            stringBuilder.Append(")");
            return stringBuilder.ToString();
        }
    }
    /// <summary>
    /// A leaf condition: a left operand, an operator string and a right operand. The left operand
    /// is a token, unless Subquery is set, in which case the subquery is written in its place.
    /// </summary>
    internal class SqlComparison : SqlExpression
    {
        public FunctionExpression Subquery;
        public Token Left;
        public string Operator;
        public Token Right;
        public SqlComparison()
        {
            // Here Left becomes an empty name token, while Operator and Right stay null until they
            // are assigned.
            this.Left = new Token("", SqlValueKind.Name);
        }
        public SqlComparison(Token left, string op, Token right)
        {
            this.Left = left;
            this.Operator = op;
            this.Right = right;
        }
        /// <summary>
        /// The left token is an empty placeholder name, because WriteLeft prints the subquery
        /// instead whenever Subquery is set.
        /// </summary>
        public SqlComparison(FunctionExpression subquery, string op, Token right) : this(new Token("", SqlValueKind.Name), op, right)
        {
            this.Subquery = subquery;
        }
        public override bool IsLeaf()
        {
            bool result = true;
            return result;
        }
        public override SqlExpression Clone()
        {
            // The copy refers to the same Left, Right and Subquery objects as the original.
            return new SqlComparison(this.Left, this.Operator, this.Right) { Subquery = this.Subquery };
        }
        public override void WriteTo(StringBuilder builder, NameFormatter formatter)
        {
            builder.Append("(");
            this.WriteLeft(builder, formatter);
            // With a null or empty operator, only the left operand is written inside the
            // parentheses. The operator is upper-cased on output, so "is not" is written as IS
            // NOT.
            bool flag = this.Operator != null && this.Operator.Length > 0;
            if (flag)
            {
                builder.Append(" ").Append(this.Operator.ToUpper()).Append(" ");
                this.WriteValue(builder, this.Right, formatter);
            }
            builder.Append(")");
        }
        /// <summary>
        /// A subquery is written with its own ToSql, not with the formatter passed here. Parameter
        /// tokens format themselves, and every other token goes through Tokenizer.FormatValue.
        /// </summary>
        private void WriteLeft(StringBuilder builder, NameFormatter formatter)
        {
            bool flag = this.Subquery != null;
            if (flag)
            {
                builder.Append(this.Subquery.ToSql());
            }
            else
            {
                bool flag2 = this.Left.IsParameter();
                if (flag2)
                {
                    builder.Append(this.Left.Format(formatter));
                }
                else
                {
                    builder.Append(Tokenizer.FormatValue(this.Left, formatter));
                }
            }
        }
        private void WriteValue(StringBuilder builder, Token value, NameFormatter formatter)
        {
            bool flag = value.IsParameter();
            if (flag)
            {
                builder.Append(value.Format(formatter));
            }
            else
            {
                builder.Append(Tokenizer.FormatValue(value, formatter));
            }
        }
        /// <summary>
        /// Folds the comparison only when both sides are literals (number, boolean, string or
        /// null); otherwise it returns this. The comparison type is chosen by priority: number if
        /// either side is a number, else boolean, else string. Any exception thrown inside the try,
        /// such as a failed parse or a null Operator, is swallowed, and the node comes back
        /// unchanged. For example, 2 &gt; 10 folds to false.
        /// </summary>
        public override object Evaluate()
        {
            bool flag = !this.IsLiteral(this.Left) || !this.IsLiteral(this.Right);
            object obj;
            if (flag)
            {
                obj = this;
            }
            else
            {
                object result = NoResult;
                try
                {
                    // A mixed pair is handled as numbers. For '2' = 10, the string side becomes
                    // NoResult, so "=" cannot fold and the node is returned.
                    bool flag2 = this.Left.Kind != SqlValueKind.Number && this.Right.Kind != SqlValueKind.Number;
                    if (!flag2)
                    {
                        result = this.CompareNumbers(this.ToNumber(this.Left), this.ToNumber(this.Right), this.Operator);
                    }
                    else
                    {
                        bool flag3 = this.Left.Kind != SqlValueKind.Boolean && this.Right.Kind != SqlValueKind.Boolean;
                        if (!flag3)
                        {
                            result = this.CompareBooleans(this.ToBoolean(this.Left), this.ToBoolean(this.Right), this.Operator);
                        }
                        else
                        {
                            bool flag4 = this.Left.Kind != SqlValueKind.String && this.Right.Kind != SqlValueKind.String;
                            if (!flag4)
                            {
                                result = this.CompareStrings(this.ToText(this.Left), this.ToText(this.Right), this.Operator);
                            }
                        }
                    }
                }
                catch (Exception)
                {
                }
                // NoResult is compared by reference. Only a real bool from one of the Compare
                // methods replaces the node.
                bool flag5 = result != NoResult;
                if (flag5)
                {
                    obj = result;
                }
                else
                {
                    obj = this;
                }
            }
            return obj;
        }
        private object ToNumber(Token token)
        {
            object result;
            bool flag = token.Kind == SqlValueKind.Number;
            if (flag)
            {
                // double.Parse uses the invariant number format, so a literal it
                // rejects throws and is caught in Evaluate.
                result = double.Parse(token.Text, CultureInfo.InvariantCulture);
            }
            else
            {
                result = NoResult;
            }
            return result;
        }
        private object ToBoolean(Token token)
        {
            object result;
            bool flag = token.Kind == SqlValueKind.Boolean;
            if (flag)
            {
                // bool.Parse ignores case and surrounding whitespace. Any other text throws, and
                // Evaluate's catch absorbs it.
                result = bool.Parse(token.Text);
            }
            else
            {
                result = NoResult;
            }
            return result;
        }
        private object ToText(Token token)
        {
            object result;
            bool flag = token.Kind == SqlValueKind.String;
            if (flag)
            {
                result = token.Text;
            }
            else
            {
                result = NoResult;
            }
            return result;
        }
        private bool IsLiteral(Token token)
        {
            // Null counts as a literal so that IS and IS NOT comparisons against NULL can be
            // folded.
            bool result = token.Kind == SqlValueKind.Number || token.Kind == SqlValueKind.Boolean || token.Kind == SqlValueKind.String || token.Kind == SqlValueKind.Null;
            return result;
        }
        /// <summary>
        /// IS and IS NOT are tested before the NoResult check, so they fold even when one side is
        /// not a number. For example, 5 IS NULL compares 5.0 with NoResult and gives false.
        /// Operators must match exactly in case, so "is" or "&lt;&gt;" ends at NoResult.
        /// </summary>
        private object CompareNumbers(object left, object right, string op)
        {
            object result;
            bool flag = op.Equals("IS");
            if (flag)
            {
                result = left.Equals(right);
            }
            else
            {
                bool flag2 = op.Equals("IS NOT");
                if (flag2)
                {
                    result = !left.Equals(right);
                }
                else
                {
                    bool flag3 = left == NoResult || right == NoResult;
                    if (flag3)
                    {
                        result = NoResult;
                    }
                    else
                    {
                        // Past the NoResult check, ToNumber has returned a boxed double on both
                        // sides, so these unboxing casts succeed.
                        double leftNumber = (double)left;
                        double rightNumber = (double)right;
                        bool flag4 = op.Equals("=");
                        if (flag4)
                        {
                            result = left.Equals(right);
                        }
                        else
                        {
                            bool flag5 = op.Equals("!=");
                            if (flag5)
                            {
                                result = !left.Equals(right);
                            }
                            else
                            {
                                bool flag6 = op.Equals(">");
                                if (flag6)
                                {
                                    result = (leftNumber > rightNumber);
                                }
                                else
                                {
                                    bool flag7 = op.Equals("<");
                                    if (flag7)
                                    {
                                        result = (leftNumber < rightNumber);
                                    }
                                    else
                                    {
                                        bool flag8 = op.Equals(">=");
                                        if (flag8)
                                        {
                                            result = (leftNumber >= rightNumber);
                                        }
                                        else
                                        {
                                            bool flag9 = op.Equals("<=");
                                            if (flag9)
                                            {
                                                result = (leftNumber <= rightNumber);
                                            }
                                            else
                                            {
                                                result = NoResult;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return result;
        }
        /// <summary>
        /// Booleans support IS, IS NOT, = and !=. Any ordering operator gives NoResult, which
        /// leaves the comparison unfolded.
        /// </summary>
        private object CompareBooleans(object left, object right, string op)
        {
            object result;
            bool flag = op.Equals("IS");
            if (flag)
            {
                result = left.Equals(right);
            }
            else
            {
                bool flag2 = op.Equals("IS NOT");
                if (flag2)
                {
                    result = !left.Equals(right);
                }
                else
                {
                    bool flag3 = left == NoResult || right == NoResult;
                    if (flag3)
                    {
                        result = NoResult;
                    }
                    else
                    {
                        bool flag4 = op.Equals("=");
                        if (flag4)
                        {
                            result = left.Equals(right);
                        }
                        else
                        {
                            bool flag5 = op.Equals("!=");
                            if (flag5)
                            {
                                result = !left.Equals(right);
                            }
                            else
                            {
                                result = NoResult;
                            }
                        }
                    }
                }
            }
            return result;
        }
        /// <summary>
        /// Equality uses string Equals, which compares the characters exactly. Ordering uses
        /// string.CompareTo, which follows the current culture's rules, so 'apple' &lt; 'banana'
        /// folds to true.
        /// </summary>
        private object CompareStrings(object left, object right, string op)
        {
            object result;
            bool flag = left == null || right == null;
            if (flag)
            {
                result = false;
            }
            else
            {
                bool flag2 = op.Equals("IS");
                if (flag2)
                {
                    result = left.Equals(right);
                }
                else
                {
                    bool flag3 = op.Equals("IS NOT");
                    if (flag3)
                    {
                        result = !left.Equals(right);
                    }
                    else
                    {
                        bool flag4 = left == NoResult || right == NoResult;
                        if (flag4)
                        {
                            result = NoResult;
                        }
                        else
                        {
                            string text = left.ToString();
                            string text2 = right.ToString();
                            bool flag5 = op.Equals("=");
                            if (flag5)
                            {
                                result = left.Equals(right);
                            }
                            else
                            {
                                bool flag6 = op.Equals("!=");
                                if (flag6)
                                {
                                    result = !left.Equals(right);
                                }
                                else
                                {
                                    bool flag7 = op.Equals(">");
                                    if (flag7)
                                    {
                                        result = (text.CompareTo(text2) > 0);
                                    }
                                    else
                                    {
                                        bool flag8 = op.Equals("<");
                                        if (flag8)
                                        {
                                            result = (text.CompareTo(text2) < 0);
                                        }
                                        else
                                        {
                                            bool flag9 = op.Equals(">=");
                                            if (flag9)
                                            {
                                                result = (text.CompareTo(text2) >= 0);
                                            }
                                            else
                                            {
                                                bool flag10 = op.Equals("<=");
                                                if (flag10)
                                                {
                                                    result = (text.CompareTo(text2) <= 0);
                                                }
                                                else
                                                {
                                                    result = NoResult;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return result;
        }
        /// <summary>
        /// A shared sentinel meaning "cannot fold". It is distinct from every boxed bool and is
        /// recognised only by reference.
        /// </summary>
        private static object NoResult = new object();
    }
    /// <summary>
    /// Parses DELETE FROM name followed by WHERE EXISTS SELECT ..., a plain WHERE clause, or
    /// nothing, and writes it back.
    /// </summary>
    internal class DeleteStatement : SqlParserBase
    {
        /// <summary>
        /// Set only for the WHERE EXISTS form. When set, ToSqlWith writes it in place of the
        /// regular WHERE criteria.
        /// </summary>
        private SelectStatement2 existsQuery;
        public DeleteStatement()
        {
        }
        /// <summary>
        /// After the table name, the position is saved and two tokens are read to test for WHERE
        /// EXISTS. Without that match, the tokenizer is rewound so that ParseWhere starts again at
        /// the saved point.
        /// </summary>
        public DeleteStatement(Tokenizer tokenizer)
        {
            this.CollectColumnNames(tokenizer);
            int num = tokenizer.Position();
            // Because && short-circuits, a first token other than WHERE stops the second from
            // being read. The rewind covers either case.
            bool flag = tokenizer.NextToken().Equals("WHERE") && tokenizer.NextToken().Equals("EXISTS");
            if (flag)
            {
                // The word SELECT must come right after EXISTS. SelectStatement2 then parses the
                // rest of the statement.
                tokenizer.ExpectWord("SELECT");
                this.existsQuery = new SelectStatement2(tokenizer);
            }
            else
            {
                tokenizer.SetPosition(num);
                this.ParseWhere(tokenizer, true);
                // This calls the base class's CollectColumnNames, not the FROM reader declared in
                // this class.
                base.CollectColumnNames(tokenizer);
            }
        }
        /// <summary>
        /// Returns a new DeleteStatement that carries none of this instance's state: no Prefix,
        /// existsQuery or WHERE criteria.
        /// </summary>
        protected internal override SqlParserBase Clone()
        {
            SqlParserBase result = new DeleteStatement();
            return result;
        }
        /// <summary>
        /// The EXISTS subquery takes precedence. Otherwise a WHERE clause is written only when
        /// WhereCriteria is set, so DELETE FROM t with no condition stays bare.
        /// </summary>
        public override string ToSqlWith(NameFormatter formatter)
        {
            StringBuilder stringBuilder = new StringBuilder();
            stringBuilder.Append("DELETE FROM ").Append(formatter.FormatName(this.Prefix));
            bool flag = this.existsQuery != null;
            if (flag)
            {
                stringBuilder.Append(" WHERE EXISTS ").Append(this.existsQuery.ToSqlWith(formatter));
            }
            else
            {
                bool flag2 = this.WhereCriteria != null;
                if (flag2)
                {
                    stringBuilder.Append(" WHERE ");
                    this.AppendWhere(stringBuilder, formatter);
                }
            }
            return stringBuilder.ToString();
        }
        /// <summary>
        /// Reads the required FROM and then the table name, which it stores unformatted in Prefix.
        /// </summary>
        public void CollectColumnNames(Tokenizer tokenizer)
        {
            tokenizer.ExpectWord("FROM");
            Token token = tokenizer.NextToken();
            bool flag = token.IsEmpty();
            if (flag)
            {
                throw tokenizer.CreateError("Expected table name but statement ended prematurely.");
            }
            this.Prefix = token.Text;
        }
    }
    /// <summary>
    /// Parses DROP TABLE [IF EXISTS] name and writes it back, with the name passed through the
    /// formatter.
    /// </summary>
    internal class DropTableStatement : SqlParserBase
    {
        public DropTableStatement()
        {
        }
        public DropTableStatement(Tokenizer tokenizer)
        {
            tokenizer.ExpectWord("TABLE");
            this.ParseTableName(tokenizer);
        }
        private void ParseTableName(Tokenizer tokenizer)
        {
            Token token = tokenizer.NextToken();
            // IF is accepted only when followed by EXISTS. The table name is the token after that.
            if (token.Equals("IF"))
            {
                tokenizer.ExpectWord("EXISTS");
                this.IfExists = true;
                token = tokenizer.NextToken();
            }
            if (token.IsEmpty())
            {
                throw tokenizer.CreateError("Expected table name but statement ended prematurely.");
            }
            this.Prefix = token.Text;
        }
        /// <summary>
        /// The copy carries both parsed values, IfExists and Prefix.
        /// </summary>
        protected internal override SqlParserBase Clone()
        {
            DropTableStatement copy = new DropTableStatement();
            copy.IfExists = this.IfExists;
            copy.Prefix = this.Prefix;
            return copy;
        }
        public override string ToSqlWith(NameFormatter formatter)
        {
            StringBuilder stringBuilder = new StringBuilder();
            stringBuilder.Append("DROP TABLE ");
            bool flag = this.IfExists;
            if (flag)
            {
                stringBuilder.Append(" IF EXISTS ");
            }
            stringBuilder.Append(formatter.FormatName(this.Prefix));
            return stringBuilder.ToString();
        }
        public bool IfExists = false;
    }
    /// <summary>
    /// Parses EXEC name followed by a comma-separated argument list. Each argument is name = value,
    /// a bare name, or a bare literal, and each is stored as an Assignment with a Name and a Value.
    /// </summary>
    internal class ExecStatement : SqlParserBase
    {
        public ExecStatement()
        {
        }
        public ExecStatement(Tokenizer tokenizer)
        {
            this.ParseProcedureName(tokenizer);
            this.ParseParameters(tokenizer);
        }
        private void ParseProcedureName(Tokenizer tokenizer)
        {
            Token token = tokenizer.NextToken();
            if (token.IsEmpty())
            {
                throw tokenizer.CreateError("Expected stored procedure name but statement ended prematurely.");
            }
            this.Prefix = token.Text;
        }
        private void ParseParameters(Tokenizer tokenizer)
        {
            // An empty argument list is allowed, and the statement is written as EXEC name
            // followed by a single space.
            bool flag = tokenizer.IsAtEnd();
            if (!flag)
            {
                while (true)
                {
                    Token name = tokenizer.NextToken();
                    Token value = name;
                    bool flag2 = name.IsEmpty();
                    if (flag2)
                    {
                        throw tokenizer.CreateError("Expected parameter=value expression but statement ended prematurely.");
                    }
                    Token next = tokenizer.PeekToken();
                    // A bare argument is one followed by ',' or by the end of the statement;
                    // anything else must be '=' and a value.
                    bool flag3 = tokenizer.IsAtEnd() || next.Equals(",");
                    if (flag3)
                    {
                        bool flag4 = name.Kind == SqlValueKind.Name;
                        if (flag4)
                        {
                            // The name is kept as both Name and Value, with the value made into a
                            // parameter token, so x is written back as x = @x once formatted.
                            value = new Token(name.IsParameter() ? name.Text : ("@" + name.Text), SqlValueKind.Name);
                        }
                        else
                        {
                            // A literal has no name, so it receives one from the shared counter,
                            // which then advances.
                            name = new Token("@" + this.NextParameterIndex++, SqlValueKind.Name);
                        }
                    }
                    else
                    {
                        // Both tokens are read before either is checked, so a missing '=' or value
                        // reports that the statement ended prematurely.
                        Token equalsToken = tokenizer.NextToken();
                        value = tokenizer.NextToken();
                        bool flag5 = equalsToken.IsEmpty() || value.IsEmpty();
                        if (flag5)
                        {
                            throw tokenizer.CreateError("Expected parameter=value expression but statement ended prematurely.");
                        }
                        // Only '=' may join a name to its value.
                        bool flag6 = !equalsToken.Equals("=");
                        if (flag6)
                        {
                            throw tokenizer.CreateError("Expected '=' but found: '" + equalsToken.Text + "'.");
                        }
                        bool flag7 = value.Equals(Token.Placeholder);
                        if (flag7)
                        {
                            value = new Token("@" + this.NextParameterIndex++, SqlValueKind.Name);
                        }
                    }
                    this.SelectItems.Add(new Assignment(name.Text, "", value));
                    // The end of input finishes the list. A ',' is consumed and starts the next
                    // argument, and a trailing comma then fails when no name follows.
                    next = tokenizer.PeekToken();
                    bool flag8 = next.IsEmpty();
                    if (flag8)
                    {
                        return;
                    }
                    bool flag9 = !next.Equals(",");
                    if (flag9)
                    {
                        throw tokenizer.CreateError("Expected ',' but found: '" + next.Text + "'.");
                    }
                    tokenizer.NextToken();
                }
            }
        }
        /// <summary>
        /// Writes each item as "Name = value", with items separated by ", ". Parameter values are
        /// formatted by their token, and literals go through Tokenizer.FormatValue.
        /// </summary>
        public override string ToSqlWith(NameFormatter formatter)
        {
            StringBuilder stringBuilder = new StringBuilder();
            stringBuilder.Append("EXEC ").Append(formatter.FormatName(this.Prefix)).Append(" ");
            for (int i = 0; i < this.SelectItems.CountItems(); i++)
            {
                bool flag = i > 0;
                if (flag)
                {
                    stringBuilder.Append(", ");
                }
                stringBuilder.Append(formatter.FormatName(this.SelectItems.GetAt(i).Name)).Append(" = ");
                bool flag2 = this.SelectItems.GetAt(i).Value.IsParameter();
                if (flag2)
                {
                    stringBuilder.Append(this.SelectItems.GetAt(i).Value.Format(formatter));
                }
                else
                {
                    stringBuilder.Append(Tokenizer.FormatValue(this.SelectItems.GetAt(i).Value, formatter));
                }
            }
            return stringBuilder.ToString();
        }
    }
}
