/*
 * Parses the column list and WHERE criteria of a SELECT-style statement from a SqlParser token
 * stream, and writes the columns back out as SQL. ParseResultColumns drives ParseColumn, then
 * ParseColumnExpression, which hands calls to ParseFunctionCall; this fills Columns and gives
 * every column a unique alias, and WriteColumns later renders that list into a SqlBuilder.
 * Criteria are built by ParseCriteriaExpression, an operator-stack parser over AND, OR, NOT and
 * parentheses whose leaves come from ParseCriterionTerm, with NOT pushed down into comparison
 * operators by NegateCriteria. Every parse method moves the shared parser position, and each
 * caller depends on where the previous step left the current token. Placeholder tokens are
 * replaced by names built from "@" and the shared NextParameterIndex counter.
 */
using System;
using MelmeTro.SqliteOps;


namespace SqliteOpsx
{
    public class SqlSelectParser
    {
        #region fields

        /// <summary>
        /// Stamped as TableName onto each column ParseColumn returns, and passed as the table alias
        /// into expression and criteria parsing.
        /// </summary>
        private string m_oUpdateAlias;

        public NameMap<string, string> ColumnAliases = new NameMap<string, string>();
        public NameMap<string, Token> ColumnTypes = new NameMap<string, Token>();
        /// <summary>
        /// Result columns in source order, filled by ParseResultColumns and rendered by
        /// WriteColumns.
        /// </summary>
        public ItemList<ColumnAssignment> Columns = new ItemList<ColumnAssignment>();
        public Token LastToken = Token.Empty;
        public string RawText = "";

        public Criteria WhereClause = null;
        public Criteria HavingClause = null;

        public ItemList<TableReference> Fragments = new ItemList<TableReference>();
        public ItemList<Token> Tokens = new ItemList<Token>();
        public ItemList<CommandCache> Options = new ItemList<CommandCache>();
        public bool ContainsWildcard = false;
        public bool IsNested = false;
        /// <summary>
        /// Set by ParseResultColumns only when a parsed column is a FunctionCall; Expression-kind
        /// columns made from literals do not set it.
        /// </summary>
        public bool HasExpressionColumn = false;
        public int FirstColumnIndex = -1;
        public int LastColumnIndex = -1;

        /// <summary>
        /// Shared counter for placeholder replacement in both IN lists and single criterion values,
        /// so numbering continues across the whole WHERE clause starting at 1.
        /// </summary>
        protected internal int NextParameterIndex = 1;

        /// <summary>
        /// Receives the text of every Modifier-kind token met by ReadColumnNames and
        /// ParseColumnExpression, not the column names themselves.
        /// </summary>
        public ItemList<string> ColumnNames = new ItemList<string>();

        #endregion

        #region methods

        protected internal SqlSelectParser() { ;}

        public virtual string RenderPrefix(SqlParameterFormatter flags)
        {
            string s = "";

            return s;
        }

 

        /// <summary>
        /// Creates a copy of the current this object.
        /// </summary>
        protected internal virtual SqlSelectParser Clone()
        {
            SqlSelectParser oClone = null;

            return oClone;
        }

        protected internal void WriteColumns(SqlBuilder sql, SqlParameterFormatter flags)
        {
            // Despite its name, this is false until the first column has been written, so ", "
            // goes before every column except the first.
            bool bFirst = false;
            ItemEnumerator<ColumnAssignment> oEnumerator = Columns.CreateEnumerator();
            try
            {
                while (oEnumerator.MoveNext())
                {
                    ColumnAssignment oColumn = oEnumerator.Current;
                    if (bFirst) sql.Append(", ");

                    if (oColumn.Kind == ColumnKind.Column)
                    {
                        // A column whose name passes this check against "*" is appended as is,
                        // because formatting it through FormatParameter would turn the wildcard
                        // into a quoted identifier.
                        if (ListColumns.MatchesEnding(oColumn.Name, "*", 614, 524))
                        {
                            sql.Append(oColumn.Name);
                        }
                        else
                        {
                            sql.Append(flags.FormatParameter(oColumn.Name));
                        }

                        // AS is written only for a set alias that passes both checks, so a column
                        // whose alias was defaulted to its own name by AssignUniqueAlias renders
                        // without a redundant alias.
                        if (oColumn.Alias != null && !ListColumns.MatchesEnding(oColumn.Alias, "", 350, 308) && !ListColumns.MatchesEnding(oColumn.Alias, oColumn.Name, 20, 126))
                            sql.Append(" AS ").Append(flags.FormatParameter(oColumn.Alias));
                    }
                    else if (oColumn.Kind == ColumnKind.Function)
                    {
                        sql.Append(((FunctionCall)oColumn).ToSql());

                        if (oColumn.Alias != null && !ListColumns.MatchesEnding(oColumn.Alias, "", 217, 179))
                            sql.Append(" AS ").Append(flags.FormatParameter(oColumn.Alias));
                    }
                    else if (oColumn.Kind == ColumnKind.Expression)
                    {
                        // Expression columns always get AS, since their alias is the generated
                        // name that ParseColumnExpression also stored as Name.
                        sql.Append(SqlParser.RenderToken(oColumn.Value, flags)).Append(" AS ").Append(flags.FormatParameter(oColumn.Alias));
                    }

                    bFirst = true;
                }
            }
            finally
            {
                // The enumerator is disposed in finally so it is released even if FormatParameter
                // or ToSql throws partway through the list.
                if (oEnumerator != null)
                    ((IDisposable)oEnumerator).Dispose();
            }
        }

        protected internal void WriteWhereClause(SqlBuilder sql, SqlParameterFormatter flags)
        {
            WhereClause.AppendSql(sql, flags);
        }

        protected internal void ReadColumnNames(SqlParser parser)
        {
            // Collects the current token and then every directly following Modifier token, leaving
            // the parser on the last modifier read.
            Token oTable = parser.GetCurrentToken();
            if (oTable.Kind == TokenKind.Modifier)
                ColumnNames.Add(oTable.Text);

            while (parser.PeekToken().Kind == TokenKind.Modifier)
                ColumnNames.Add(parser.NextToken().Text);
        }

        protected internal void ParseResultColumns(SqlParser parser, string delimiter)
        {
            ColumnAliasSet oAliases = new ColumnAliasSet();
            ColumnAssignment oColumn;
            // Advances onto the first column token, because ParseColumn starts from the current
            // token rather than reading a new one.
            Token oLastToken = parser.NextToken();

            do
            {
                // ParseColumn returns with the parser on the token after the column and its alias,
                // which the checks below inspect.
                oColumn = ParseColumn(parser);
                AssignUniqueAlias(oAliases, oColumn);
                if (oColumn is FunctionCall)
                    HasExpressionColumn = true;

                Columns.Add(oColumn);

                oLastToken = parser.GetCurrentToken();
                // Stops at the caller's delimiter or at end of input; for example "a, b AS x FROM
                // t" with delimiter "FROM" yields columns a with alias a and b with alias x.
                if (DriverDescriptor.EqualsWithMask(oLastToken, delimiter, 284, 282) || oLastToken.IsEmpty())
                    break;
                else if (DriverDescriptor.EqualsWithMask(oLastToken, ",", 400, 406))
                    parser.NextToken();
                else
                    throw parser.CreateSyntaxError(ErrorFactory.Format("Expected column name, ',', or '{0}'. Found '{1}'.", new object[] { delimiter, oLastToken }));
            } while (true);
        }

        private void AssignUniqueAlias(ColumnAliasSet oAliases, ColumnAssignment oColumn)
        {
            // An explicit alias is used when one is set and passes the check against an empty
            // string; otherwise the column name is used, and its token's IsQuoted flag decides
            // whether the schema prefix is stripped.
            if (oColumn.Alias != null && !ListColumns.MatchesEnding(oColumn.Alias, "", 315, 337))
            {
                oColumn.Alias = MakeUniqueAlias(oAliases, oColumn.Alias, false);
            }
            else
            {
                oColumn.Alias = MakeUniqueAlias(oAliases, oColumn.Name, oColumn.DefaultToken.IsQuoted);
            }
        }

        private string MakeUniqueAlias(ColumnAliasSet oAliases, string sColumn, bool bPrequotedIdentifier)
        {
            // A quoted name keeps its text whole, while an unquoted one goes through
            // NameSanitizer.StripSchemaPrefix before it is compared.
            sColumn = bPrequotedIdentifier ? sColumn : NameSanitizer.StripSchemaPrefix(sColumn);

            string sTest = sColumn;
            int index = 1;
            // The suffix counter restarts at 1 for each call, so a second column named id is
            // tested as ConcatValues("id", 1), then with 2, and so on until no existing alias
            // matches.
            while (ContainsAlias(oAliases, sTest))
            {
                sTest = DeleteRow.ConcatValues(sColumn, index, 933, 1023);
                ++index;
            }

            // The chosen alias is recorded here so later columns in the same ParseResultColumns
            // call are kept distinct from it.
            oAliases.Put(sTest, sTest);
            string ret = sTest;

            return ret;
        }

        private bool ContainsAlias(ColumnAliasSet oAliases, string sColumn)
        {
            // Linear scan of all keys; a null key compares as an empty string, and matching goes
            // through KeywordEquals.
            bool bMatch = false;
            var oEntries = oAliases.GetKeys();
            while (oEntries.MoveNext())
            {
                object oEntry = oEntries.GetCurrent();
                if (KeywordEquals(oEntry == null ? "" : DeleteRow.ToText(oEntry, 619, 561), sColumn))
                {
                    bMatch = true;
                    break;
                }
            }

            return bMatch;
        }

        protected internal ColumnAssignment ParseColumn(SqlParser parser)
        {
            ColumnAssignment[] oParam = new ColumnAssignment[1];
            // A one-element array lets ParseColumnExpression hand back the ColumnAssignment it
            // built, or the FunctionCall that replaced it.
            Token oValue = ParseColumnExpression(parser, true, m_oUpdateAlias, oParam);
            oParam[0].TableName = m_oUpdateAlias;

            // After the expression, the current token is its last token; for a function call that
            // is the closing ")".
            Token oToken = parser.NextToken();
            // Only an identifier other than "," or FROM is taken as an alias, so "b AS x" and "b
            // x" both set the alias x, and a keyword such as AS must arrive as an identifier token
            // for this branch to run.
            if (!DriverDescriptor.EqualsWithMask(oToken, ",", 604, 602) && !DriverDescriptor.EqualsWithMask(oToken, "FROM", 104, 110) && !oToken.IsEmpty() && oToken.Kind == TokenKind.Identifier)
            {
                if (DriverDescriptor.EqualsWithMask(oToken, "as", 336, 342))
                {
                    oToken = parser.NextToken();
                }

                oParam[0].Alias = oToken.Text;
                // Moves past the alias so ParseResultColumns sees the separator or delimiter as
                // the current token.
                parser.NextToken();
            }

            return oParam[0];
        }

        protected internal Token ParseColumnExpression(SqlParser parser, bool bParseColumn, string sUpdateAlias, ColumnAssignment[] refParam)
        {
            // A fresh assignment is created on each call, so any value the caller left in
            // refParam[0] is overwritten.
            refParam[0] = new ColumnAssignment("");

            // With bParseColumn the caller has already positioned the parser on the first token;
            // otherwise one more token is read.
            Token oToken = bParseColumn ? parser.GetCurrentToken() : parser.NextToken();
            if (oToken.Kind == TokenKind.Modifier)
            {
                ColumnNames.Add(oToken.Text);
                oToken = parser.NextToken();
            }

            if (oToken.IsEmpty())
            {
                throw parser.CreateSyntaxError(ErrorFactory.Format("Unexpected end of statement while parsing column name.", new object[0]));
            }

            Token oNext = parser.PeekToken();
            // For "t.a" the table part is skipped and only "a" becomes the column token, so Name
            // never carries the qualifier.
            if (DriverDescriptor.EqualsWithMask(oNext, ".", 823, 817))
            {
                parser.NextToken();                            // Skip the dot.

                oToken = parser.NextToken();
                if (oToken.IsEmpty())
                {
                    throw parser.CreateSyntaxError(ErrorFactory.Format("Expected column name after table name, but statement ended prematurely.", new object[0]));
                }
            }
            else if (DriverDescriptor.EqualsWithMask(oNext, "(", 279, 273))
            {
                // This is a function call.
                FunctionCall oFunction = ParseFunctionCall(parser, sUpdateAlias, refParam);
                // Nested argument parsing inside ParseFunctionCall writes its own results into
                // this same array, so the function must be stored back here after the call
                // returns.
                refParam[0] = oFunction;
            }

            ColumnAssignment oParam = refParam[0];
            if (oParam is FunctionCall)
            {
                // A function column gets a key name from FunctionCall.BuildKeyName when it has no
                // alias, or when the helper's result for its alias is not positive.
                if (oParam.Alias == null || Community.CsharpSqlite.SQLiteClient.SqliteSyntaxException.a(oParam.Alias, 414, 417) <= 0)
                {
                    oParam.Alias = FunctionCall.BuildKeyName((FunctionCall)oParam);
                }
            }
            else if (oToken.Kind != TokenKind.Identifier)
            {
                // A non-identifier such as a number or string literal becomes an Expression column
                // whose name and alias are generated from "Column" and the count of columns
                // already added, with the literal kept as Value for WriteColumns.
                oParam.DefaultToken = new Token(DeleteRow.ConcatValues("Column", Columns.Count(), 884, 814), TokenKind.Identifier);
                oParam.Name = oParam.Alias = oParam.DefaultToken.Text;
                oParam.Value = oToken;
                oParam.Kind = ColumnKind.Expression;
            }
            else
            {
                oParam.DefaultToken = oToken;
                oParam.Name = oToken.Text;
            }

            
            // Returns the last name token, that is the column after any "table." prefix or the
            // function name; callers such as ParseCriterionTerm use it as the left operand.
            return oToken;
        }
        
        public void ParseOptionalWhere(SqlParser parser, bool bRequireWhere)
        {
            ParseWhereClause(parser, bRequireWhere, false);
        }

        public void ParseWhereClause(SqlParser parser, bool bRequireWhere, bool bParseOneExpression)
        {
            // This consumes the token, so when it is not WHERE and WHERE is optional the parser is
            // left on that token and WhereClause keeps its earlier value.
            Token oNext = parser.NextToken();
            if (oNext.IsEmpty())
            {
                WhereClause = null;
            }
            else if (!DriverDescriptor.EqualsWithMask(oNext, "WHERE", 284, 282))
            {
                if (bRequireWhere)
                    throw parser.CreateSyntaxError(ErrorFactory.Format("Expected WHERE. Found {0}", new object[] { parser.GetCurrentToken() }));
            }
            else
            {
                WhereClause = ParseCriteriaExpression(parser, bParseOneExpression);
                // Criteria parsing stops after only peeking at the following token, so this step
                // makes that token current for the caller.
                parser.NextToken();                // Move one token foward.
            }
        }

        /// <summary>
        /// Parses criteria from the current position without looking for a WHERE keyword first.
        /// </summary>
        protected internal Criteria ParseWhereCriteria(SqlParser parser)
        {
            Criteria oCriteria = ParseCriteriaExpression(parser, false);
            return oCriteria;
        }

        protected internal Criteria ParseCriteriaExpression(SqlParser parser, bool bParseOneExpression)
        {
            Token oToken = parser.PeekToken();
            if (oToken.IsEmpty())
            {
                throw parser.CreateSyntaxError(ErrorFactory.Format("Expected criteria after 'WHERE', but statement ended prematurely.", new object[0]));
            }

            // oQ holds built criteria as operands and oStack holds pending AND, OR, NOT and "("
            // operators; paren is an array so ParseCriterionTerm can change the open-parenthesis
            // count in place.
            CriteriaStack<Criteria> oQ = new CriteriaStack<Criteria>();
            CriteriaStack<CriteriaOperator> oStack = new CriteriaStack<CriteriaOperator>();
            bool bUnaryEaten = false;
            int[] paren = new int[] { 0 };

            while (true)
            {
                Token oTok = parser.PeekToken();
                if (oTok.IsEmpty()) break;

                // Only AND, NOT, OR and parentheses count as operators here; comparison operators
                // such as "=" are read inside ParseCriterionTerm along with their operands.
                CriteriaOperator priority = GetOperatorKind(oTok.Text);
                if (priority == CriteriaOperator.None)
                {
                    // Two terms in a row mean the expression is over, so a following token such as
                    // ORDER is left unconsumed for the caller.
                    if (bUnaryEaten)
                        break;

                    oQ.Push(ParseCriterionTerm(parser, oStack, paren));
                    bUnaryEaten = true;
                    continue;
                }

                bUnaryEaten = false;
                parser.NextToken();

                if (priority == CriteriaOperator.OpenParen)
                {
                    paren[0] += 1;
                    oStack.Push(priority);
                    continue;
                }

                if (priority == CriteriaOperator.Not)
                {
                    oStack.Push(priority);
                    continue;
                }

                if (priority == CriteriaOperator.CloseParen)
                {
                    paren[0] -= 1;
                    bool end_paren = false;
                    while (oStack.Count() > 0)
                    {
                        CriteriaOperator oPop = oStack.Pop();
                        if (oPop == CriteriaOperator.OpenParen)
                        {
                            end_paren = true;
                            break;
                        }

                        ApplyOperator(oQ, oPop);
                    }

                    if (!end_paren)
                    {
                        // An unmatched ")" inside a nested parse or a one-expression parse belongs
                        // to the enclosing construct, so it is returned to the parser instead of
                        // being reported.
                        if (parser.ParseDepth > 0 || bParseOneExpression)
                        {
                            parser.StepBack();              // Give the paren back.
                            break;
                        }
                        else
                            throw parser.CreateSyntaxError(ErrorFactory.Format("Found ')' with no matching '('.", new object[0]));
                    }

                    // Once every parenthesis is closed, a NOT waiting in front of the group is
                    // applied to the whole group, and the expression ends unless AND, OR or
                    // another operator follows.
                    if (paren[0] == 0)
                    {
                        if (oStack.Count() > 0 && oStack.Peek() == CriteriaOperator.Not)
                        {
                            oStack.Pop();       // Get rid of the unary not.
                            NegateCriteria(oQ.Peek());
                        }

                        oTok = parser.PeekToken();
                        if (!(DriverDescriptor.EqualsWithMask(oTok, "AND", 426, 428) || DriverDescriptor.EqualsWithMask(oTok, "OR", 194, 196) || oTok.Kind == TokenKind.Operator))
                        {
                            break;
                        }
                    }
                }
                else
                {
                    while (oStack.Count() > 0)         // Resolve eveything on the stack until
                    {
                        CriteriaOperator op_on_top = oStack.Peek();    // you find an operator of lower precedence than
                        // Operators are popped while the incoming operator's enum value is not
                        // greater than the top one's, so operators of equal rank are combined left
                        // to right.
                        if ((int)priority > (int)op_on_top) break;    // the one you just read.
                        oStack.Pop();

                        ApplyOperator(oQ, op_on_top);
                    }

                    oStack.Push(priority);
                }
            }

            // Whatever is left is applied in stack order; an opening parenthesis still here means
            // it was never closed.
            while (oStack.Count() > 0)
            {
                CriteriaOperator oPop = oStack.Pop();
                if (oPop == CriteriaOperator.CloseParen || oPop == CriteriaOperator.OpenParen)
                {
                    throw parser.CreateSyntaxError(ErrorFactory.Format("Found '(' with no matching ')'.", new object[0]));
                }

                ApplyOperator(oQ, oPop);
            }

            // The remaining top operand is the full tree; for "a = 1 AND b = 2" it is a
            // CompoundCriteria(And, a = 1, b = 2).
            Criteria oResult = oQ.Pop();
            return oResult;
        }

        protected internal void NegateCriteria(Criteria oCriteria)
        {
            // Applies De Morgan's laws in place: AND and OR swap and both sides are negated
            // recursively, so NOT (a < 1 AND b = 2) becomes a >= 1 OR b != 2.
            if (oCriteria is CompoundCriteria)
            {
                CompoundCriteria oBinaryExpression = (CompoundCriteria)oCriteria;
                switch (oBinaryExpression.Operator)
                {
                    case CriteriaOperator.And:
                        oBinaryExpression.Operator = CriteriaOperator.Or;
                        NegateCriteria(oBinaryExpression.Left);
                        NegateCriteria(oBinaryExpression.Right);
                        break;

                    case CriteriaOperator.Or:
                        oBinaryExpression.Operator = CriteriaOperator.And;
                        NegateCriteria(oBinaryExpression.Left);
                        NegateCriteria(oBinaryExpression.Right);
                        break;
                }
            }
            else
            {
                // Every non-compound criteria is cast to BinaryExpression, and any operator not in
                // the list below raises an SqlException, so NOT cannot be applied to LIKE or IN
                // comparisons.
                BinaryExpression oCriteriaExpr = (BinaryExpression)oCriteria;
                if (ListColumns.MatchesEnding(oCriteriaExpr.operatorText, "=", 727, 701))
                {
                    oCriteriaExpr.operatorText = "!=";
                }
                else if (ListColumns.MatchesEnding(oCriteriaExpr.operatorText, "!=", 671, 757))
                {
                    oCriteriaExpr.operatorText = "=";
                }
                else if (ListColumns.MatchesEnding(oCriteriaExpr.operatorText, "<", 531, 633))
                {
                    oCriteriaExpr.operatorText = ">=";
                }
                else if (ListColumns.MatchesEnding(oCriteriaExpr.operatorText, ">", 959, 981))
                {
                    oCriteriaExpr.operatorText = "<=";
                }
                else if (ListColumns.MatchesEnding(oCriteriaExpr.operatorText, ">=", 98, 8))
                {
                    oCriteriaExpr.operatorText = "<";
                }
                else if (ListColumns.MatchesEnding(oCriteriaExpr.operatorText, "<=", 919, 1021))
                {
                    oCriteriaExpr.operatorText = ">";
                }
                else if (ListColumns.MatchesEnding(oCriteriaExpr.operatorText, "IS", 506, 400))
                {
                    oCriteriaExpr.operatorText = "IS NOT";
                }
                else if (ListColumns.MatchesEnding(oCriteriaExpr.operatorText, "IS NOT", 834, 808))
                {
                    oCriteriaExpr.operatorText = "IS";
                }
                else
                {
                    throw ErrorFactory.Create("SqlException", "Unable to negate the operator {0}", new object[] { oCriteriaExpr.operatorText });
                }
            }
        }

        protected internal void ApplyOperator(CriteriaStack<Criteria> oQ, CriteriaOperator oOp)
        {
            // NOT negates the top operand in place without popping it, because it takes only one
            // operand.
            if (oOp == CriteriaOperator.Not)
            {
                NegateCriteria(oQ.Peek());
            }
            else
            {
                // The right operand is on top, so it is popped first and then passed second to
                // keep source order in the new node.
                Criteria oValue1 = oQ.Pop();
                Criteria oValue2 = oQ.Pop();

                CompoundCriteria oBinaryExpr = new CompoundCriteria(oOp, oValue2, oValue1);
                oQ.Push(oBinaryExpr);
            }
        }

        protected internal CriteriaOperator GetOperatorKind(string oTok)
        {
            CriteriaOperator oResult;
            if (KeywordComparer.EqualsIgnoreCase(oTok, "and"))
            {
                oResult = CriteriaOperator.And;
            }
            else if (KeywordComparer.EqualsIgnoreCase(oTok, "not"))
            {
                oResult = CriteriaOperator.Not;
            }
            else if (KeywordComparer.EqualsIgnoreCase(oTok, "or"))
            {
                oResult = CriteriaOperator.Or;
            }
            else if (ListColumns.MatchesEnding(oTok, "(", 877, 775))
            {
                oResult = CriteriaOperator.OpenParen;
            }
            else if (ListColumns.MatchesEnding(oTok, ")", 527, 613))
            {
                oResult = CriteriaOperator.CloseParen;
            }
            else
            {
                oResult = CriteriaOperator.None;
            }

            return oResult;
        }

        protected internal Criteria ParseCriterionTerm(SqlParser parser, CriteriaStack<CriteriaOperator> oStack, int[] paren)
        {
            // Handles reading a single "unit" of an expression.


            ColumnAssignment[] refExpr = new ColumnAssignment[1];
            // Reads the left-hand side without the current token, which the main loop has only
            // peeked at.
            Token oToken = ParseColumnExpression(
                        parser,
                        false,
                        m_oUpdateAlias,
                        refExpr);

            Token oLogicalOp = parser.PeekToken();
            bool bUnary = refExpr[0] is FunctionCall;

            // When the term is directly followed by the ")" that closes a "(" on top of the stack,
            // the pair is discarded here and the operator is looked for after it.
            if (DriverDescriptor.EqualsWithMask(oLogicalOp, ")", 693, 691) && paren[0] > 0 && oStack.Count() > 0 && oStack.Peek() == CriteriaOperator.OpenParen)
            {
                oStack.Pop();
                paren[0]--;
                parser.NextToken();
                oLogicalOp = parser.PeekToken();
            }

            // A function term followed by AND or OR stands alone as a predicate and is stored with
            // an empty operator and an empty literal value.
            if ((DriverDescriptor.EqualsWithMask(oLogicalOp, "AND", 317, 315) || DriverDescriptor.EqualsWithMask(oLogicalOp, "OR", 452, 450)) && bUnary)
            {
                return new BinaryExpression((FunctionCall)refExpr[0], "", new Token("", TokenKind.Literal));
            }

            // Consumes the operator token that was only peeked above.
            parser.NextToken();    // Move parser ahead.

            // Multi-word operators are merged into one token, so "x IS NOT y" and "x NOT LIKE y"
            // yield the operators "IS NOT" and "NOT LIKE".
            if (KeywordEquals("IS", oLogicalOp.Text))
            {
                Token oNext = parser.PeekToken();
                if (KeywordEquals("NOT", oNext.Text))
                {
                    oNext = parser.NextToken();
                    oLogicalOp = new Token("IS NOT", TokenKind.Operator);
                }
            }

            if (KeywordEquals("NOT", oLogicalOp.Text))
            {
                Token oNext = parser.PeekToken();
                if (KeywordEquals("LIKE", oNext.Text))
                {
                    oNext = parser.NextToken();
                    oLogicalOp = new Token("NOT LIKE", TokenKind.Operator);
                }
                else if (KeywordEquals("IN", oNext.Text))
                {
                    oNext = parser.NextToken();
                    oLogicalOp = new Token("NOT IN", TokenKind.Operator);
                }
            }

            Token oValue = parser.NextToken();
            if (KeywordEquals("IN", oLogicalOp.Text) || KeywordEquals("NOT IN", oLogicalOp.Text))
            {
                // IN and NOT IN require "(" next; a SELECT right after it makes the contents a
                // subquery text, and anything else makes a value list.
                if (DriverDescriptor.EqualsWithMask(oValue, "(", 717, 715))
                {
                    oValue = parser.NextToken();
                    SqlBuilder oSubClause = null;
                    TokenGroup oList = null;

                    if (DriverDescriptor.EqualsWithMask(oValue, "SELECT", 227, 229))
                    {
                        oSubClause = new SqlBuilder();
                    }
                    else
                    {
                        oList = new TokenGroup();
                    }


                    // The loop ends on the ')' that closes the list or at end of input, so an unclosed
                    // list is not reported here; a missing ')' leaves the collected value as it is.
                    int nesting = 0;
                    for (;
                        !oValue.IsEmpty() && !(DriverDescriptor.EqualsWithMask(oValue, ")", 375, 369) && nesting == 0);
                        oValue = parser.NextToken())
                    {
                        if (oList != null)
                        {
                            // In a list, each placeholder gets the next name from
                            // NextParameterIndex and commas are dropped, so "(?, ?)" yields two
                            // parameter tokens.
                            if (DriverDescriptor.EqualsWithMask(oValue, Token.Placeholder, 934, 928))
                            {
                                oList.AddToken(new Token(DeleteRow.ConcatValues("@", NextParameterIndex++, 528, 586), TokenKind.Identifier));
                            }
                            else if (!DriverDescriptor.EqualsWithMask(oValue, ",", 337, 343))
                            {
                                oList.AddToken(oValue);
                            }
                        }
                        else
                        {
                            // Subquery tokens are joined with single spaces, and quoted tokens are
                            // wrapped in single quotes again.
                            if (oSubClause.GetLength() > 0) oSubClause.Append(" ");

                            if (oValue.IsQuoted)
                            {
                                oSubClause.Append("'").Append(oValue.Text).Append("'");
                            }
                            else
                            {
                                oSubClause.Append(oValue.Text);
                            }
                        }
                        // Unquoted parentheses inside the list raise and lower the nesting count,
                        // so an inner IN (...) of a subquery does not end the outer list.
                        if (!oValue.IsQuoted && DriverDescriptor.EqualsWithMask(oValue, "(", 375, 369))
                        {
                            nesting++;
                        }
                        else if (!oValue.IsQuoted && DriverDescriptor.EqualsWithMask(oValue, ")", 375, 369))
                        {
                            nesting--;
                        }
                    }

                    if (oList != null)
                    {
                        oValue = oList;
                        // The list token itself becomes the value, with its text taken from
                        // DeleteRow.ToText of the list.
                        oValue.Text = DeleteRow.ToText(oList, 841, 787);
                    }
                    else
                    {
                        oValue = new Token(SqliteUtilityException.Concatenate("(", DeleteRow.ToText(oSubClause, 325, 287), ")", 496, 454), TokenKind.Literal);
                    }
                }
                else
                {
                    throw ErrorFactory.Create("SqlException", "The [{0}] must be followed by a list of items enclosed in a parenthesis.", new object[] { oLogicalOp.Text });
                }
            }
            
            // A missing left side, operator or value is an error only for non-function terms; a
            // function term may stand without them.
            if ((oToken.IsEmpty() || oLogicalOp.IsEmpty() || oValue.IsEmpty()) &&
                    !(bUnary))
            {
                throw parser.CreateSyntaxError(ErrorFactory.Format("Unexpected end of statement while parsing criteria.", new object[0]));
            }

            if (DriverDescriptor.EqualsWithMask(oValue, Token.Placeholder, 274, 276))
            {
                oValue = new Token(DeleteRow.ConcatValues("@", NextParameterIndex++, 989, 903), TokenKind.Identifier);
            }

            Token oNext2 = parser.PeekToken();
            FunctionCall oFunctionValue = null;
            // A "(" after the value means the value token was a function name, and
            // ParseFunctionCall starts from that current token.
            if (DriverDescriptor.EqualsWithMask(oNext2, "(", 584, 590))
            {
                // This is a function call on the right hand side of
                // the operator.

                ColumnAssignment[] refTest = new ColumnAssignment[1];
                oFunctionValue = this.ParseFunctionCall(parser, null, refTest);
            }

            if (bUnary)
            {
                if (oFunctionValue != null)
                {
                    return (new BinaryExpression((FunctionCall)refExpr[0], oLogicalOp.Text, oFunctionValue));
                }
                else
                {
                    return (new BinaryExpression((FunctionCall)refExpr[0], oLogicalOp.Text, oValue));
                }
            }
            else
            {
                if (oFunctionValue != null)
                {
                    return new BinaryExpression(oToken, oLogicalOp.Text, oFunctionValue);
                }
                else
                {
                    return new BinaryExpression(oToken, oLogicalOp.Text, oValue);
                }
            }
        }

        /// <summary>
        /// Keyword comparison goes through KeywordComparer.EqualsIgnoreCase, so its case handling
        /// is the same one used by GetOperatorKind.
        /// </summary>
        private static bool KeywordEquals(string sKeyword, string rhs)
        {
            bool ret = KeywordComparer.EqualsIgnoreCase(sKeyword, rhs);
            return ret;
        }

        private FunctionCall ParseFunctionCall(SqlParser parser, string tableAlias, ColumnAssignment[] refParams)
        {
            // Expects the function name as the current token with "(" next; the two reads below
            // skip the "(" and fetch the first argument token.
            FunctionCall oFunction = new FunctionCall("");
            oFunction.DefaultToken = parser.GetCurrentToken();
            oFunction.Name = oFunction.DefaultToken.Text;

            bool valueEaten = false;
            parser.NextToken();
            Token next = parser.NextToken();

            bool has_distinct = false;
            // DISTINCT after "(" is folded into the name; for a form like COUNT(DISTINCT(x)) the
            // inner "(" is skipped and has_distinct makes each column argument consume one more
            // token, the inner ")".
            if (oFunction.Name != null && DriverDescriptor.EqualsWithMask(next, "DISTINCT", 132, 130))
            {
                oFunction.Name = SqliteNativeIxsaRenCommand.ConcatStrings(oFunction.Name, "_DISTINCT", 68, 51);
                if (DriverDescriptor.EqualsWithMask(parser.PeekToken(), "(", 629, 627))
                {
                    // This is a function like Foo(DISTINCT(Bar))

                    has_distinct = true;
                    parser.NextToken();
                    next = parser.NextToken();
                }
            }

            // Loops until the closing ")" and leaves it as the current token; the end-of-input
            // message depends on whether a comma was the last thing read.
            while (!next.Equals(")"))
            {
                if (next.IsEmpty())
                {
                    if (valueEaten)
                        throw parser.CreateSyntaxError(ErrorFactory.Format("Unexpected end of statement. Expected a parameter.", new object[0]));

                    throw parser.CreateSyntaxError(ErrorFactory.Format("Unexpected end of statement. Expected end parenthesis.", new object[0]));
                }

                if (next.IsKeyword("FROM"))
                {
                    throw parser.CreateSyntaxError(ErrorFactory.Format("Expected end parenthesis. Found {0}.", new object[] { next.Text }));
                }

                // Identifier arguments are parsed as full column expressions, so nested calls such
                // as f(g(x)) recurse through ParseColumnExpression.
                if (next.Kind == TokenKind.Identifier && !next.IsNameOrParameter())
                {
                    Token parameter = ParseColumnExpression(parser, true, tableAlias, refParams);

                    if (has_distinct) parser.NextToken();

                    SqliteNativeIxsaRenConnection.AddOrIndexOf(oFunction.Arguments, refParams[0], 932, 899);

                    valueEaten = false;

                    // Look and do some hacky syntax checks:
                    if (ListColumns.MatchesEnding(ColumnAliasSet.j(oFunction.Name, 568, 524), "CAST", 348, 310))
                    {
                        parser.ExpectToken("AS");

                        Token rhs = parser.NextToken();
                        if (rhs.Kind != TokenKind.Identifier)
                        {
                            throw parser.CreateSyntaxError(ErrorFactory.Format("Syntax error near [{0}]. Expected datatype.", new object[] { rhs }));
                        }

                        // CAST always adds three more arguments after the value: datatype, length
                        // and scale, with "-1" when a part is absent; CAST(x AS DECIMAL(10, 2))
                        // yields x, DECIMAL, 10, 2.
                        Token length = new Token("-1", TokenKind.Number), scale = new Token("-1", TokenKind.Number);
                        if (DriverDescriptor.EqualsWithMask(parser.PeekToken(), "(", 302, 296))
                        {
                            // This cast is type(length, scale).

                            parser.NextToken();
                            length = parser.NextToken();

                            if (length.Kind != TokenKind.Number)
                            {
                                throw parser.CreateSyntaxError(ErrorFactory.Format("Syntax error near [{0}]. Expected length.", new object[] { length }));
                            }

                            if (DriverDescriptor.EqualsWithMask(parser.PeekToken(), ",", 847, 841))
                            {
                                // This also had scale as a parameter

                                parser.NextToken();
                                scale = parser.NextToken();

                                if (scale.Kind != TokenKind.Number)
                                {
                                    throw parser.CreateSyntaxError(ErrorFactory.Format("Syntax error near [{0}]. Expected scale.", new object[] { scale }));
                                }
                            }

                            parser.ExpectToken(")");
                        }

                        SqliteNativeIxsaRenConnection.AddOrIndexOf(oFunction.Arguments, rhs, 731, 764);
                        SqliteNativeIxsaRenConnection.AddOrIndexOf(oFunction.Arguments, length, 137, 174);
                        SqliteNativeIxsaRenConnection.AddOrIndexOf(oFunction.Arguments, scale, 441, 414);
                    }
                }
                else if (next.IsStringLiteral(","))
                {
                    // A comma is rejected before any argument or right after another comma.
                    if (oFunction.Arguments.Size() == 0 || valueEaten)
                    {
                        throw parser.CreateSyntaxError(ErrorFactory.Format("Unexpected delimiter '{0}'.", new object[] { next.Text }));
                    }

                    valueEaten = true;
                }
                else if (oFunction.Arguments.Size() > 0 && !valueEaten)
                {
                    throw parser.CreateSyntaxError(ErrorFactory.Format("Expected ',', found '{0}'", new object[] { next.Text }));
                }
                else
                {
                    oFunction.Arguments.Add(next);
                    // An operator token leaves valueEaten set, so the token after it is accepted
                    // without a separating comma.
                    valueEaten = (next.Kind == TokenKind.Operator);
                }

                next = parser.NextToken();
            }

            return oFunction;
        }

        internal static DateTime ConvertToUtc(ref DateTime value, int key1, int key2)
        {
            // Only reads value; the converted DateTime is returned, with Local and Unspecified
            // kinds treated as local time and a Utc value returned unchanged.
            return value.ToUniversalTime();
        }

        internal static string ByteToString(ref byte value, string format, int key1, int key2)
        {
            // Uses Byte.ToString with the given format string and the current culture.
            return value.ToString(format);
        }

        internal static uint ToUnsignedInt(object value, int key1, int key2)
        {
            // Convert.ToUInt32 returns 0 for null and throws OverflowException for values outside
            // the UInt32 range, such as -1.
            return System.Convert.ToUInt32(value);
        }

        internal static double LongToDouble(long value, int key1, int key2)
        {
            // A long above 2^53 can lose precision; 9007199254740993 becomes 9007199254740992.
            return System.Convert.ToDouble(value);
        }

        internal static double TimeSpanToSeconds(ref System.TimeSpan value, int key1, int key2)
        {
            // Returns whole and fractional seconds, so 1500 milliseconds gives 1.5.
            return value.TotalSeconds;
        }
        #endregion
    }
}
