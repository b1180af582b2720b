/*
 * Parses an infix expression string into a tree of parameter, literal, unary and binary nodes, and
 * turns a tree's result into text. ParseExpression reads tokens from a Tokenizer and keeps two
 * stacks: one of finished operand nodes, and one of integer operator codes sitting above an
 * EndMarker sentinel. A new operator first reduces pending operators of the same or tighter group.
 * Reduce pops operands and pushes the combined node. The root gets OperatorCode, the code of the
 * last operator reduced. EvaluateString uses that code to decide whether a numeric result is
 * printed as true/false or as a number.
 */
#pragma warning disable 1591
#pragma warning disable 108
#pragma warning disable 114
using System;
using System.Diagnostics;
using System.Data.Common;
using MelmeTro;

namespace QuadeRix
{
    /// <summary>
    /// Base class for all expressions. You may design your own extensions to 
    /// this expression parser by extending this class, but beware that you 
    /// have to design a tokenizer and parser capable of handling the new expression.
    /// 
    /// It's not that easy as it may sound.
    /// 
    /// Expression syntax in BNF:
    /// 
    /// <expr>        ::= <literal> | 
    ///                   <var> | 
    ///                   <unaryop><expr> | 
    ///                   <expr><binaryop><expr> | 
    ///                   "("<expr>")"
    /// 
    /// <unaryop>     ::= "-" | "!" | "~"
    /// 
    /// <binaryop>    ::= "<" | ">" | "<=" | ">=" | 
    ///                   "==" | "!=" | "=~" | "=#" | 
    ///                   "+" | "-" | "/" | "*" | "**" | "\" | 
    ///                   "^" | "%" | "&" | "|" | "||" | "&&"
    ///                 
    /// <var>         ::= "@p"<index> where <index> is a positive 
    ///                   integer > 0. Range and content depends on
    ///                   concrete parser rule.
    /// 
    /// <literal>     ::= Depends on expression parser implementation
    /// </summary>
    #region CLASS: Expression
    internal abstract class Expression
    {
        /// <summary>
        /// EvaluateString throws a ConnectorException when Evaluate returns exactly this string.
        /// </summary>
        public const string ErrorText = "#Error!";
        /// <summary>
        /// The parenthesis codes sit below PrecedenceLimit, so the operator branch of
        /// ParseExpression handles them apart from real operators.
        /// </summary>
        public const int OpenParen = 1;
        public const int CloseParen = 2;
        /// <summary>
        /// Codes above this are operators, and code / 10 gives the precedence group: a lower group
        /// binds tighter. Unary operators use the 10s, power the 20s, multiplicative the 30s and
        /// additive the 40s. Relational operators use the 50s, equality and matching the 60s, then
        /// &amp;, ^, |, &amp;&amp; and || in the 70s to 110s.
        /// </summary>
        public const int PrecedenceLimit = 10;
        public const int UnaryMinus = 11;
        public const int LogicalNot  = 12;
        public const int BitwiseNot = 13;
        public const int Level20 = 20;
        public const int Power  = 21;
        public const int Level30  = 30;
        public const int Multiply  = 31;
        public const int Divide = 32;
        public const int Modulo = 33;
        public const int IntegerDivide   = 34;
        public const int Level40   = 40;
        public const int Add = 41;
        public const int Subtract   = 42;
        public const int Level50 = 50;
        public const int LessThan   = 51;
        public const int LessOrEqual   = 52;
        public const int GreaterOrEqual = 53;
        public const int GreaterThan   = 54;
        public const int Level60 = 60;
        public const int Equal = 61;
        public const int NotEqual = 62;
        public const int RegexMatch = 63;
        public const int LikeMatch = 64;
        public const int Level70 = 70;
        public const int BitwiseAnd = 71;
        public const int Level80 = 80;
        public const int BitwiseXor = 81;
        public const int Level90 = 90;
        public const int BitwiseOr = 91;
        public const int Level100 = 100;
        public const int LogicalAnd = 101;
        public const int Level110 = 110;
        public const int LogicalOr = 111;
        public const int Level120 = 120;
        /// <summary>
        /// This sentinel is pushed first onto the operator stack and is larger than every operator
        /// code. It stops the final drain loop and the precedence loop.
        /// </summary>
        public const int EndMarker = 100000;
        public const int NoneKind = 0;
        public const int FirstKind = 1;

        internal Expression RightOperand;

        /// <summary>
        /// Method that evaluates the expressions and 
        /// returns the value representing the result. 
        /// </summary>
        /// <param name="p">Array of strings used to resolve @pINDEX</param>
        /// <returns>The value of this expression.</returns>
        protected internal abstract object Evaluate(string[] p);

        public abstract int GetPosition();

        /// <summary>
        /// ParseExpression sets this on the root node only; it stays -1 when the expression holds
        /// no operator.
        /// </summary>
        internal int OperatorCode = -1;

        /// <summary>
        /// Evaluation flags.
        /// </summary>
        protected internal int Options = 0;

        /// <summary>
        /// The flags are stored for evaluation; bit 0 is read by IsFlagSet.
        /// </summary>
        protected internal Expression(int flags)
        {
            Options = flags;
        }

        /// <summary>
        /// The default expression parser.
        /// </summary>
        public static Expression Parse(string expr)
        {
            return ParseExpression(expr, 0);
        }

        public static Expression ParseExpression(string expr, int evalFlags)
        {
            // Null or empty text yields null instead of an exception.
            if (FileUtils.IsNullOrEmpty(expr))
            {
                return null;
            }

            // This holds the code of the most recently reduced operator and becomes the root's
            // OperatorCode.
            int pos = -1;

            ObjectStack operands = new ObjectStack();          // operand stack
            ObjectStack operators = new ObjectStack();         // operator stack
            operators.Push(EndMarker);

            Tokenizer tokenizer = new Tokenizer(expr, evalFlags);
            // lastPos holds the kind of the previous token and lastOp the previous operator code.
            // ToOperatorCode uses both to tell subtraction from unary minus.
            int lastPos = -1;			// last token type
            int lastOp = EndMarker;		// last operator
            int currP;

            // Now, parse...
            try
            {
                // Translate returns the next token's text, and an empty result ends the input.
                while (!FileUtils.IsNullOrEmpty(expr = tokenizer.Translate()))
                {
                    // The kind of the current token picks the branch: 2 makes a ParameterNode, 3 a
                    // LiteralNode, and 1 goes through operator handling. Any other kind throws.
                    switch (tokenizer.State())
                    {
                        case 2:
                            operands.Push(new ParameterNode(tokenizer.Position(), expr, evalFlags));
                            break;

                        case 3:
                            operands.Push(new LiteralNode(tokenizer.Position(), expr, evalFlags));
                            break;

                        case 1:
                            lastOp = ToOperatorCode(expr, lastPos, lastOp);

                            if (lastOp > PrecedenceLimit)
                            {
                                // The level is the start of the next group up. For example, Add
                                // (41) gives (4 + 1) * 10 = 50, so pending operators with codes 11
                                // to 49 are reduced first. In "a*b+c", the pending * (31) is
                                // therefore reduced before + is pushed.
                                int level = (lastOp / PrecedenceLimit + 1) * PrecedenceLimit;

                                // Unary codes 11 to 13 would give 20. Using 10 instead makes the
                                // loop condition impossible, so a prefix operator reduces nothing
                                // and waits for its operand.
                                if (level == 20) level = PrecedenceLimit;

                                // The loop always pops one entry more than it reduces: the entry
                                // that stopped it.
                                while ((currP = PopInt(operators)) < level && currP > PrecedenceLimit)
                                {
                                    // process...
                                    Reduce(operands, currP, evalFlags);
                                }

                                // The entry that stopped the loop goes back first: a
                                // lower-precedence operator, an open parenthesis, or the sentinel.
                                // Then the new operator is pushed on top of it.
                                operators.Push(currP);
                                operators.Push(lastOp);
                            }

                            else
                            {
                                // this is a parenthesis

                                if (lastOp == OpenParen)
                                {
                                    // An open parenthesis acts as a floor. Its code 1 is not above
                                    // PrecedenceLimit, so precedence loops inside the parentheses
                                    // stop at it.
                                    operators.Push(lastOp);
                                }
                                else if (lastOp == CloseParen)
                                {
                                    // parenthesis balance
                                    while ((currP = PopInt(operators)) > PrecedenceLimit)
                                    {
                                        // process...
                                        pos = currP;
                                        // Everything above the open parenthesis is reduced. The
                                        // parenthesis itself is popped and not pushed back, so the
                                        // group becomes one operand.
                                        Reduce(operands, currP, evalFlags);
                                    }
                                }
                            }
                            break;
                         default:
                            throw new ConnectorException(tokenizer.Position(), "Unknown token: " + expr + 
                                ".");
                    }
                    // This records the kind of the current token, for the unary/binary minus
                    // decision on the next operator.
                    lastPos = tokenizer.State();
                }

                // Process remaining operands
                while ((currP = PopInt(operators)) < EndMarker)
                {
                    // At end of input, every operator still stacked is reduced top-down until the
                    // sentinel is reached.
                    pos = currP;
                    Reduce(operands, currP, evalFlags);
                }
            }
            catch (ConnectorException ex)
            {
                // A code of -1 means the error was raised without a position, so the tokenizer's
                // current position is attached before rethrowing.
                if (ex.GetCode() == -1)
                {
                    ex.SetCode(tokenizer.Position());
                }
                throw ex;
            }
            catch (System.Exception ex)
            {
                // Any other failure is wrapped in a ConnectorException that carries the tokenizer
                // position.
                throw new ConnectorException(tokenizer.Position(), FileUtils.ExceptionMessage(ex));
            }

            // something left from parsing?
            if (operands.Depth() != 1)
            {
                // Exactly one finished tree must remain; for example, "1 2" leaves two operands
                // and fails here.
                throw new ConnectorException(-1, "Invalid expression");
            }

            // Done!
            var result = (Expression)operands.Pop();
            result.OperatorCode = pos;
            return result;
        }

        public string EvaluateString(string[] p)
        {
            object res = Evaluate(p);
            if (ErrorText.Equals(res))
            {
                throw new ConnectorException(GetPosition(),
                        "Unable to evaluate the expr. index: " + GetPosition() + "." );
            }

            string lResult;
            // When flag bit 0 is set, a non-numeric result is returned as its string form.
            if (IsFlagSet() && !IsNumber(res))
            {
                lResult = EdiHelpers.FormatAsString<object>(res, 'ʈ', 718);
            }
            else
            {
                var num = ToNumber(res);
                // After a comparison, match or logical operator, a numeric result prints as "true"
                // when above 0. For example, 1 prints "true", while 0 and -1 print "false".
                if (IsNumber(res) && (OperatorCode == LessThan || OperatorCode == LessOrEqual || OperatorCode == GreaterOrEqual || OperatorCode == GreaterThan || OperatorCode == Equal || OperatorCode == NotEqual || OperatorCode == LogicalAnd || OperatorCode == LogicalOr || OperatorCode == LogicalNot || OperatorCode == RegexMatch || OperatorCode == LikeMatch))
                {
                    // it's logical:
                    lResult = num > 0.0 ? "true" : "false";
                }
                else
                {
                    // Any other case prints the number. With flag bit 0 clear, a non-numeric
                    // result arrives here as NaN from ToNumber.
                    lResult = FileUtils.DoubleToString(num);
                }
            }
            return lResult;
        }

        protected internal bool IsFlagSet()
        {
            // Only bit 0 of Options is tested; other bits do not affect this check.
            return ((Options & 1) == 1);
        }

        #region Private method mess

        private static int PopInt(ObjectStack stack)
        {
            // The operator stack holds only boxed int codes, so the cast is direct.
            return (int)stack.Pop();
        }

        /// <summary>
        /// "-" counts as binary subtraction only after a parameter token or a parenthesis, unless the
        /// token right before it is an open parenthesis. Anywhere else it is unary minus. Unknown
        /// text throws.
        /// </summary>
        private static int ToOperatorCode(string tok, int pos, int curr)
        {
            if ("(".Equals(tok))
            {
                return Expression.OpenParen;
            }
            if (")".Equals(tok))
            {
                return Expression.CloseParen;
            }
            if ("-".Equals(tok))
            {
                // For example, in "@p1-@p2" the previous token is a parameter (kind 2), so the
                // minus becomes Subtract.
                return (pos == 2 || curr == CloseParen || (curr == OpenParen && pos != 1)) ? Expression.Subtract : Expression.UnaryMinus;
            }
            if ("!".Equals(tok))
            {
                return Expression.LogicalNot;
            }
            if ("~".Equals(tok))
            {
                return Expression.BitwiseNot;
            }
            if ("**".Equals(tok))
            {
                return Expression.Power;
            }
            if ("*".Equals(tok))
            {
                return Expression.Multiply;
            }
            if ("/".Equals(tok))
            {
                return Expression.Divide;
            }
            if ("%".Equals(tok))
            {
                return Expression.Modulo;
            }
            if ("\\".Equals(tok))
            {
                return Expression.IntegerDivide;
            }
            if ("+".Equals(tok))
            {
                return Expression.Add;
            }
            if ("<".Equals(tok))
            {
                return Expression.LessThan;
            }
            if ("<=".Equals(tok))
            {
                return Expression.LessOrEqual;
            }
            if (">=".Equals(tok))
            {
                return Expression.GreaterOrEqual;
            }
            if (">".Equals(tok))
            {
                return Expression.GreaterThan;
            }
            if ("==".Equals(tok))
            {
                return Expression.Equal;
            }
            if ("!=".Equals(tok))
            {
                return Expression.NotEqual;
            }
            if ("=~".Equals(tok))
            {
                return Expression.RegexMatch;
            }
            if ("=#".Equals(tok))
            {
                return Expression.LikeMatch;
            }
            if ("&".Equals(tok))
            {
                return Expression.BitwiseAnd;
            }
            if ("^".Equals(tok))
            {
                return Expression.BitwiseXor;
            }
            if ("|".Equals(tok))
            {
                return Expression.BitwiseOr;
            }
            if ("&&".Equals(tok))
            {
                return Expression.LogicalAnd;
            }
            if ("||".Equals(tok))
            {
                return Expression.LogicalOr;
            }
            // The code -1 lets ParseExpression's handler attach the tokenizer position.
            throw new ConnectorException(-1, "Cannot parse operator: " + tok + ".");
        }

        /// <summary>
        /// This is the reverse of ToOperatorCode, used here only to name the operator in Reduce's
        /// error messages.
        /// </summary>
        private static string OperatorText(int op)
        {
            switch (op)
            {
                case Expression.OpenParen:
                    return "(";
                case Expression.CloseParen:
                    return ")";
                case Expression.UnaryMinus:
                    return "-";
                case Expression.LogicalNot:
                    return "!";
                case Expression.BitwiseNot:
                    return "~";
                case Expression.Power:
                    return "**";
                case Expression.Multiply:
                    return "*";
                case Expression.Divide:
                    return "/";
                case Expression.Modulo:
                    return "%";
                case Expression.IntegerDivide:
                    return "\\";
                case Expression.Add:
                    return "+";
                case Expression.Subtract:
                    return "-";
                case Expression.LessThan:
                    return "<";
                case Expression.LessOrEqual:
                    return "<=";
                case Expression.GreaterOrEqual:
                    return ">=";
                case Expression.GreaterThan:
                    return ">";
                case Expression.Equal:
                    return "==";
                case Expression.NotEqual:
                    return "!=";
                case Expression.RegexMatch:
                    return "=~";
                case Expression.LikeMatch:
                    return "=#";
                case Expression.BitwiseAnd:
                    return "&";
                case Expression.BitwiseXor:
                    return "^";
                case Expression.BitwiseOr:
                    return "|";
                case Expression.LogicalAnd:
                    return "&&";
                case Expression.LogicalOr:
                    return "||";
                default:
                    throw new ConnectorException(-1, "Unknown operator index.");
            }
        }

        private static void Reduce(ObjectStack stack, int op, int flags)
        {
            if (stack.Depth() < 1)
            {
                throw new ConnectorException(-1,
                        "Missing operands for " + OperatorText(op) + ".");
            }
            // The top of the stack is the operand pushed last, which is the right-hand operand in
            // the text.
            var a = (Expression)stack.Pop();
            // Unary operators take one operand. All other codes need a second operand from the
            // stack, and a missing one throws.
            if (op == UnaryMinus ||
                op == LogicalNot || op == BitwiseNot)
            {
                // unary:
                stack.Push(new UnaryNode(op, a, flags));
            }
            else
            {
                if (stack.Depth() < 1)
                {
                    throw new ConnectorException(-1,
                            "Missing operands for " + OperatorText(op) + ".");
                }
                // b is the left-hand operand in the text, so BinaryNode receives the right operand
                // before the left.
                Expression b = (Expression)stack.Pop();
                stack.Push(new BinaryNode(op, a, b, flags));
            }
        }

        protected internal static bool IsNumber(object obj)
        {
            // Only double and int count as numbers; other numeric types do not.
            return obj is double || obj is int;
        }

        protected internal static double ToNumber(object obj)
        {
            if (obj is double)
            {
                return (double)obj;
            }
            if (obj is int)
            {
                // An int is converted to double through the shared helper.
                return DsaPrivateKeyReader.ToDoubleValue<object>(obj, 72, 'r');
            }
            // Anything neither double nor int becomes NaN.
            return double.NaN;
        }

        #endregion

        internal static object CreateCommandFrom<T0>(T0 connection, int key1, int key2) where T0 : System.Data.Common.DbConnection
        {
            // This returns a new command from the connection's own CreateCommand; the two integer
            // arguments play no part.
            return connection.CreateCommand();
        }
    }
    #endregion
}
#pragma warning restore 1591
#pragma warning restore 108
#pragma warning restore 114
