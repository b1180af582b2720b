/*
 * Builds the nodes of an expression tree, where each node's Evaluate takes the string argument
 * array and passes it down to its children, so a whole tree is computed from one top-level call.
 * ParameterNode turns its text into a double, either from an indexed entry of that array or by
 * parsing the text itself. LiteralNode returns its text unchanged. UnaryNode and BinaryNode
 * evaluate their operands first, then apply an operator code, and return ErrorText when an operand
 * or the code does not fit. GetPosition carries an index through the tree, which ParameterNode
 * also puts into its error.
 */
#pragma warning disable 1591
#pragma warning disable 108
#pragma warning disable 114
using System;
using MelmeTro;

namespace QuadeRix
{
    #region CLASS: ParameterNode
    /// <summary>
    /// Leaf node that yields a double. Its value comes either from an indexed argument or from its
    /// own text.
    /// </summary>
    internal sealed class ParameterNode : Expression
    {
        private string value;
        /// <summary>
        /// Index of variable to access
        /// </summary>
        internal int Position;

        public ParameterNode(int varIndex, string varName, int flags) :
            base(flags)
        {
            Position = varIndex;
            value = varName;
        }

        protected internal override object Evaluate(string[] p)
        {
            try
            {
                // The Matches check against "@p" decides whether the text refers to an argument or
                // is a number in its own right.
                if (TextHelper2.Matches<string, string>(value, "@p", 1, 57))
                {
                    string val = value.Substring(2);
                    // An unparsable suffix gives -1, and then -2 after the subtraction, so it
                    // fails the index check below. The same happens to "@p0".
                    int index = FileUtils.ParseIntOrDefault(val, -1) - 1;
                    // This guards against a null or empty array and a bad index, but not against
                    // an index past the end. That case throws, and the catch below turns it into a
                    // ConnectorException.
                    if (p != null && p.Length > 0 && index > -1)
                    {
                        return FileUtils.ParseDoubleOrDefault(p[index], 0);
                    }
                }
                else
                {
                    return FileUtils.ParseDoubleOrDefault(value, 0);
                }
            }
            catch (System.Exception)
            {}
            // This is reached when an argument reference cannot be resolved or when any parse
            // inside the try throws. The original exception is dropped, and Position identifies
            // the node.
            throw new ConnectorException(Position,
                    "Unable to convert the value [" + value + "] to double.");
        }

        public override int GetPosition()
        {
            return Position;
        }
    }
    #endregion

    #region CLASS: LiteralNode
    /// <summary>
    /// Leaf node that ignores the argument array and always returns its stored text as a string.
    /// </summary>
    internal sealed class LiteralNode : Expression
    {
        private string text;
        /// <summary>
        /// Index of variable to access
        /// </summary>
        internal int Position;

        public LiteralNode(int varIndex, string varName, int flags) :
            base(flags)
        {
            this.Position = varIndex;
            text = varName;
        }

        protected internal override object Evaluate(string[] p)
        {
            return text;
        }

        public override int GetPosition()
        {
            return Position;
        }
    }
    #endregion

    #region CLASS: UnaryNode
    /// <summary>
    /// Applies a one-operand operator to the number that its single child produces.
    /// </summary>
    internal sealed class UnaryNode : Expression
    {
		/// <summary>The most bytes an encoding makes of a number of characters; the last two arguments are not used.</summary>
		internal static int GetEncodedBufferSize<T0>(T0 encoding, int charCount, int key1, int key2) where T0 : System.Text.Encoding
		{
			return encoding.GetMaxByteCount(charCount);
		}

        private Expression operand;
        private int op;

        public UnaryNode(int op, Expression left, int flags)
            : base(flags)
        {
            this.op = op;
            operand = left;
        }

        protected internal override object Evaluate(string[] p)
        {
            object lResult = operand.Evaluate(p);
            // A result that is not a number skips the switch and yields ErrorText. An op code not
            // listed below does the same.
            if (Expression.IsNumber(lResult))
            {
                var terms = Expression.ToNumber(lResult);

                switch (op)
                {
                    case Expression.UnaryMinus:
                        // negation
                        return -terms;
                    // Only values above zero count as true, so both 0 and -2 give 1, while 0.5
                    // gives 0.
                    case Expression.LogicalNot:
                        // logical negation
                        return terms > 0.0 ? 0 : 1;
                    case Expression.BitwiseNot:
                        // bitwise negation
                        var lngTrms = (int)terms;
                        return ~lngTrms;
                }
            }
            return ErrorText;
        }

        public override int GetPosition()
        {
            return operand.GetPosition();
        }
    }
    #endregion

    #region CLASS: BinaryNode
    /// <summary>
    /// Two-operand node that picks numeric evaluation when both children yield numbers. Otherwise,
    /// if IsFlagSet allows it, it switches to string evaluation.
    /// </summary>
    internal sealed class BinaryNode : Expression
    {
        private int op;
        private Expression left;

        public BinaryNode(int op, Expression left, Expression right, int flags) :
            base(flags)
        {
            this.left = left;
            RightOperand = right;
            this.op = op;
        }

        protected internal override object Evaluate(string[] p)
        {
            // Both children are evaluated before any type check, so both always run, even when the
            // result will be ErrorText.
            object lLeftValue = left.Evaluate(p);
            object lRightValue = RightOperand.Evaluate(p);
            if (!Expression.IsNumber(lLeftValue) || !Expression.IsNumber(lRightValue))
            {
                if (IsFlagSet())
                {
                    // Each operand becomes a string, with numbers going through DoubleToString and
                    // other values through FormatAsString. The value from left becomes str1 and
                    // the value from RightOperand becomes str2.
                    return EvaluateStrings(Expression.IsNumber(lLeftValue) ? FileUtils.DoubleToString(Expression.ToNumber(lLeftValue)) : EdiHelpers.FormatAsString<object>(lLeftValue, '˙', 671), Expression.IsNumber(lRightValue) ? FileUtils.DoubleToString(Expression.ToNumber(lRightValue)) : EdiHelpers.FormatAsString<object>(lRightValue, '̅', 835));
                }
                return ErrorText;
            }
            return EvaluateNumbers(Expression.ToNumber(lLeftValue), Expression.ToNumber(lRightValue));
        }

        /// <summary>
        /// Compares or joins two strings and encodes true/false as 1/0. An op with no case here
        /// returns ErrorText.
        /// </summary>
        private object EvaluateStrings(string str1, string str2)
        {
            switch (op)
            {
                case Expression.Add:
                    // The RightOperand text comes first, so "a" from left and "b" from
                    // RightOperand give "ba".
                    return str2 + str1;
                case Expression.LessThan:
                    // The four ordering cases map the sign of the LastIndexOfValue result to 1 or
                    // 0. Each one uses its own sign test and its own way round.
                    return MelmeTro.OpenpgpportOps.WebEnd.LastIndexOfValue<string, string>(str2, str1, 361, 'ĕ') < 0 ? 1 : 0;
                case Expression.LessOrEqual:
                    return MelmeTro.OpenpgpportOps.WebEnd.LastIndexOfValue<string, string>(str2, str1, 771, 'Ϳ') > 0 ? 0 : 1;
                case Expression.GreaterOrEqual:
                    return MelmeTro.OpenpgpportOps.WebEnd.LastIndexOfValue<string, string>(str2, str1, 898, 'Ͼ') < 0 ? 0 : 1;
                case Expression.GreaterThan:
                    return MelmeTro.OpenpgpportOps.WebEnd.LastIndexOfValue<string, string>(str2, str1, 474, 'Ʀ') > 0 ? 1 : 0;
                case Expression.Equal:
                    return (str2 == str1) ? 1 : 0;
                case Expression.NotEqual:
                    return (str2 == str1) ? 0 : 1;
                case Expression.RegexMatch:
                    return WildcardMatcher2.MatchPattern(str2, str1) ? 1 : 0;
                case Expression.LikeMatch:
                    // str1, from left, is compiled as the regular expression and matched against
                    // str2. An invalid pattern throws from the Regex constructor, which is not
                    // caught here.
                    return FileTransfer.IsMatchSuccess<System.Text.RegularExpressions.Group>(ChartPart.FormulaReference.MatchPattern<string, System.Text.RegularExpressions.Regex>(new System.Text.RegularExpressions.Regex(str1), str2, '\u0016', ','), 562, 'Ƞ') ? 1 : 0;
                case Expression.LogicalAnd:
                    try
                    {
                        // Each string is parsed as a boolean with false as the default. If parsing
                        // throws, the catch falls back to testing that both strings are non-empty.
                        if (FileUtils.ParseBool(str2, false) && FileUtils.ParseBool(str1, false)) return 1;
                    }
                    catch (System.Exception)
                    {
                        if (!FileUtils.IsNullOrEmpty(str2) && !FileUtils.IsNullOrEmpty(str1)) return 1;
                    }
                    return 0;
                case Expression.LogicalOr:
                    try
                    {
                        // This mirrors the AND case: parsed booleans first, then non-emptiness if
                        // parsing throws.
                        if (FileUtils.ParseBool(str2, false) || FileUtils.ParseBool(str1, false)) return 1;
                    }
                    catch (System.Exception)
                    {
                        if (!FileUtils.IsNullOrEmpty(str2) || !FileUtils.IsNullOrEmpty(str1)) return 1;
                    }
                    return 0;
            }
            return ErrorText;
        }

        /// <summary>
        /// terms1 comes from left and terms2 from RightOperand. So with left = 2 and RightOperand =
        /// 3, Power returns 9 and Subtract returns 1.
        /// </summary>
        private object EvaluateNumbers(double terms1, double terms2)
        {
            switch (op)
            {
                case Expression.Power:
                    return Math.Pow(terms2, terms1);
                case Expression.Multiply:
                    return terms2 * terms1;
                case Expression.Divide:
                    return terms2 / terms1;
                case Expression.Modulo:
                    return terms2 % terms1;
                case Expression.IntegerDivide:
                    // The cast truncates toward zero, so 7 / 2 gives 3 and -7 / 2 gives -3.
                    return (int)(terms2 / terms1);
                case Expression.Add:
                    return terms2 + terms1;
                case Expression.Subtract:
                    return terms2 - terms1;
                case Expression.LessThan:
                    return terms2 < terms1 ? 1 : 0;
                case Expression.LessOrEqual:
                    return (terms2 <= terms1) ? 1 : 0;
                case Expression.GreaterOrEqual:
                    return (terms2 >= terms1) ? 1 : 0;
                case Expression.GreaterThan:
                    return terms2 > terms1 ? 1 : 0;
                case Expression.Equal:
                    return terms2 == terms1 ? 1 : 0;
                case Expression.NotEqual:
                    return (terms2 == terms1) ? 0 : 1;
                case Expression.BitwiseAnd:
                    // bitwise and
                    int ivalue1 = (int)terms1;
                    int ivalue2 = (int)terms2;
                    return ivalue2 & ivalue1;
                case Expression.BitwiseXor:
                    // bitwise xor
                    ivalue1 = (int)terms1;
                    ivalue2 = (int)terms2;
                    return ivalue2 ^ ivalue1;
                case Expression.BitwiseOr:
                    // bitwise or
                    ivalue1 = (int)terms1;
                    ivalue2 = (int)terms2; return ivalue2 | ivalue1;
                case Expression.LogicalAnd:
                    // boolean AND
                    return terms1 > 0.0 && terms2 > 0.0 ? 1 : 0;
                case Expression.LogicalOr:
                    // boolean OR
                    return terms1 > 0.0 || terms2 > 0.0 ? 1 : 0;
            }
            return ErrorText;
        }

        public override int GetPosition()
        {
            // The position reported for the whole binary expression is the one from the
            // RightOperand subtree.
            return RightOperand.GetPosition();
        }
    }
    #endregion
}
#pragma warning restore 1591
#pragma warning restore 108
#pragma warning restore 114
