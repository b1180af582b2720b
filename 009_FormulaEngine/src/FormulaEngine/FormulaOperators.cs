/*
 * Defines the formula language's operator objects. Each one pairs a symbol, returned by
 * FunctionName, with a Kind number, and most also evaluate an args array. Binary operators
 * override Apply and read args[0] and args[1], while the unary ones derive from ScalarFunction,
 * override Evaluate and read only args[0]. The two parenthesis tokens supply just a name and a
 * kind. Arithmetic operators turn operands into doubles with FormulaUtil.TryGetDouble, passing
 * flags.IsEnabled() through, and return ErrorValue.InvalidValue when a conversion fails.
 * Comparisons choose text or numeric comparison by whether either operand is a string.
 */
using System;

namespace FormulaEngine
{
    internal sealed class ConcatenationOperator : BinaryOperator
    {
        /// <summary>
        /// Both operands go through FormulaUtil.ToText before joining, so numbers or other values
        /// are joined as text too, and this method itself has no error branch.
        /// </summary>
        public override object Apply(object[] args, FeatureFlags flags)
        {
            string left = FormulaUtil.ToText(args[0]);
            string right = FormulaUtil.ToText(args[1]);
            object result = left + right;
            return result;
        }
        public override string FunctionName()
        {
            string name = "&";
            return name;
        }
        public override int Kind()
        {
            int kind = 1;
            return kind;
        }
    }
    internal sealed class GreaterOrEqualOperator : BinaryOperator
    {
        public override object Apply(object[] args, FeatureFlags flags)
        {
            string leftText, rightText;
            double[] leftNumber, rightNumber;
            object result;
            // The text path is taken as soon as either operand is a string, and then both sides
            // are compared as text. For example, "b" >= "A" compares "b" with "A" ignoring case
            // and yields true.
            bool numeric = !(args[0] is string) && !(args[1] is string);
            if (!numeric)
            {
                leftText = FormulaUtil.ToText(args[0]);
                rightText = FormulaUtil.ToText(args[1]);
                // String.Compare uses the current culture, so the order of text can depend on
                // the culture the program runs under; letter case is ignored, as in Excel.
                result = string.Compare(leftText, rightText, true) >= 0;
            }
            else
            {
                leftNumber = new double[1];
                rightNumber = new double[1];
                // The one-element arrays act as the slots TryGetDouble fills, and only index 0 is
                // read afterwards. Because of &&, the right operand is not converted when the left
                // one fails.
                numeric = FormulaUtil.TryGetDouble(args[0], leftNumber, flags.IsEnabled()) && FormulaUtil.TryGetDouble(args[1], rightNumber, flags.IsEnabled());
                if (!numeric)
                {
                    // Here neither operand is a string, but at least one could not be read as a
                    // number, so the comparison yields an error value rather than a bool.
                    result = ErrorValue.InvalidValue;
                }
                else
                {
                    // With both operands numeric the result is a plain bool. For example, 3 >= 3
                    // gives true.
                    result = leftNumber[0] >= rightNumber[0];
                }
            }
            return result;
        }
        public override string FunctionName()
        {
            string name = ">=";
            return name;
        }
        public override int Kind()
        {
            int kind = 0;
            return kind;
        }
    }
    internal sealed class SpaceOperator : BinaryOperator
    {
        public override object Apply(object[] args, FeatureFlags flags)
        {
            object result = ErrorValue.InvalidValue;
            return result;
        }
        public override string FunctionName()
        {
            string name = " ";
            return name;
        }
        public override int Kind()
        {
            int kind = 8;
            return kind;
        }
    }
    /// <summary>
    /// Percent is a one-operand function: it reads a single argument and scales it.
    /// </summary>
    internal sealed class PercentOperator : ScalarFunction
    {
        public override object Evaluate(object[] args, FeatureFlags flags)
        {
            double[] number = new double[1];
            object result;
            // The flag is named for failure, so the success branch is the one under !failed.
            bool failed = !FormulaUtil.TryGetDouble(args[0], number, flags.IsEnabled());
            if (!failed)
            {
                // Scaling by 0.01 turns 50 into 0.5. The product goes through ToValueOrError
                // instead of being returned raw, the same way as the other arithmetic results.
                result = FormulaUtil.ToValueOrError(number[0] * 0.01);
            }
            else
            {
                result = ErrorValue.InvalidValue;
            }
            return result;
        }
        public override string FunctionName()
        {
            string name = "%";
            return name;
        }
        public override int Kind()
        {
            int kind = 5;
            return kind;
        }
    }
    internal sealed class UnaryPlusOperator : ScalarFunction
    {
        public override object Evaluate(object[] args, FeatureFlags flags)
        {
            // The argument comes back exactly as given, with no number conversion, so a text
            // operand stays text here. Unary minus, by contrast, yields InvalidValue for an
            // operand TryGetDouble rejects.
            object result = args[0];
            return result;
        }
        public override string FunctionName()
        {
            string name = "+";
            return name;
        }
        public override int Kind()
        {
            // Unary plus and unary minus share this Kind value.
            int kind = 6;
            return kind;
        }
    }
    /// <summary>
    /// Like OpenParenToken, this token overrides only FunctionName and Kind and has no evaluation
    /// method of its own here.
    /// </summary>
    internal sealed class CloseParenToken : FunctionBase
    {
        public override string FunctionName()
        {
            string name = ")";
            return name;
        }
        public override int Kind()
        {
            int kind = 0;
            return kind;
        }
    }
    internal sealed class MultiplyOperator : BinaryOperator
    {
        public override object Apply(object[] args, FeatureFlags flags)
        {
            double[] left = new double[1];
            double[] right = new double[1];
            object result;
            // The left operand is converted first, and the right one is converted only after the
            // left succeeds. Either failure yields InvalidValue.
            bool ok = FormulaUtil.TryGetDouble(args[0], left, flags.IsEnabled());
            if (!ok)
            {
                result = ErrorValue.InvalidValue;
            }
            else
            {
                ok = FormulaUtil.TryGetDouble(args[1], right, flags.IsEnabled());
                if (!ok)
                {
                    result = ErrorValue.InvalidValue;
                }
                else
                {
                    // For example, 4 * 2.5 gives 10, passed through ToValueOrError like the other
                    // arithmetic results.
                    result = FormulaUtil.ToValueOrError(left[0] * right[0]);
                }
            }
            return result;
        }
        public override string FunctionName()
        {
            string name = "*";
            return name;
        }
        public override int Kind()
        {
            int kind = 3;
            return kind;
        }
    }
    internal sealed class OpenParenToken : FunctionBase
    {
        public override string FunctionName()
        {
            string name = "(";
            return name;
        }
        public override int Kind()
        {
            int kind = 0;
            return kind;
        }
    }
    internal sealed class UnaryMinusOperator : ScalarFunction
    {
        public override object Evaluate(object[] args, FeatureFlags flags)
        {
            double[] number = new double[1];
            object result;
            bool ok = FormulaUtil.TryGetDouble(args[0], number, flags.IsEnabled());
            if (!ok)
            {
                result = ErrorValue.InvalidValue;
            }
            else
            {
                // Negation multiplies by -1, so 7 becomes -7.
                result = FormulaUtil.ToValueOrError(number[0] * -1d);
            }
            return result;
        }
        public override string FunctionName()
        {
            string name = "-";
            return name;
        }
        public override int Kind()
        {
            // The symbol "-" is shared with SubtractOperator, so FunctionName alone does not tell
            // the two apart. This Kind value (6) differs from the binary one (2).
            int kind = 6;
            return kind;
        }
    }
    internal sealed class LessThanOperator : BinaryOperator
    {
        public override object Apply(object[] args, FeatureFlags flags)
        {
            string leftText, rightText;
            double[] leftNumber, rightNumber;
            object result;
            // This uses the same split as the other comparisons: any string operand sends both
            // sides through ToText and a culture comparison that ignores case.
            bool numeric = !(args[0] is string) && !(args[1] is string);
            if (!numeric)
            {
                leftText = FormulaUtil.ToText(args[0]);
                rightText = FormulaUtil.ToText(args[1]);
                // A negative Compare result means left sorts before right, so "apple" < "Banana"
                // is true when case is ignored.
                result = string.Compare(leftText, rightText, true) < 0;
            }
            else
            {
                leftNumber = new double[1];
                rightNumber = new double[1];
                numeric = FormulaUtil.TryGetDouble(args[0], leftNumber, flags.IsEnabled()) && FormulaUtil.TryGetDouble(args[1], rightNumber, flags.IsEnabled());
                if (!numeric)
                {
                    result = ErrorValue.InvalidValue;
                }
                else
                {
                    // For example, 2 < 10 compares as numbers and is true. The same pair would be
                    // compared as text if either side were a string.
                    result = leftNumber[0] < rightNumber[0];
                }
            }
            return result;
        }
        public override string FunctionName()
        {
            string name = "<";
            return name;
        }
        public override int Kind()
        {
            int kind = 0;
            return kind;
        }
    }
    internal sealed class LessOrEqualOperator : BinaryOperator
    {
        public override object Apply(object[] args, FeatureFlags flags)
        {
            string leftText, rightText;
            double[] leftNumber, rightNumber;
            object result;
            bool numeric = !(args[0] is string) && !(args[1] is string);
            if (!numeric)
            {
                leftText = FormulaUtil.ToText(args[0]);
                rightText = FormulaUtil.ToText(args[1]);
                // Zero or a negative Compare result satisfies <=, so equal text that differs only
                // in case, such as "abc" <= "ABC", is true.
                result = string.Compare(leftText, rightText, true) <= 0;
            }
            else
            {
                leftNumber = new double[1];
                rightNumber = new double[1];
                numeric = FormulaUtil.TryGetDouble(args[0], leftNumber, flags.IsEnabled()) && FormulaUtil.TryGetDouble(args[1], rightNumber, flags.IsEnabled());
                if (!numeric)
                {
                    result = ErrorValue.InvalidValue;
                }
                else
                {
                    // Two numbers equal to each other satisfy <=, so 5 <= 5 gives true.
                    result = leftNumber[0] <= rightNumber[0];
                }
            }
            return result;
        }
        public override string FunctionName()
        {
            string name = "<=";
            return name;
        }
        public override int Kind()
        {
            int kind = 0;
            return kind;
        }
    }
    internal sealed class CommaOperator : BinaryOperator
    {
        public override object Apply(object[] args, FeatureFlags flags)
        {
            throw new NotSupportedException();
        }
        public override string FunctionName()
        {
            string name = ",";
            return name;
        }
        public override int Kind()
        {
            int kind = 7;
            return kind;
        }
    }
    internal sealed class SubtractOperator : BinaryOperator
    {
        public override object Apply(object[] args, FeatureFlags flags)
        {
            double[] left = new double[1];
            double[] right = new double[1];
            object result;
            // The conversions run in order, left then right, and the right one is skipped once the
            // left fails.
            bool ok = FormulaUtil.TryGetDouble(args[0], left, flags.IsEnabled());
            if (!ok)
            {
                result = ErrorValue.InvalidValue;
            }
            else
            {
                ok = FormulaUtil.TryGetDouble(args[1], right, flags.IsEnabled());
                if (!ok)
                {
                    result = ErrorValue.InvalidValue;
                }
                else
                {
                    // Order matters here: for example, 10 - 4 gives 6, while swapping the operands
                    // gives -6.
                    result = FormulaUtil.ToValueOrError(left[0] - right[0]);
                }
            }
            return result;
        }
        public override string FunctionName()
        {
            string name = "-";
            return name;
        }
        public override int Kind()
        {
            // This binary Kind value keeps subtraction apart from unary minus, which shares the
            // same symbol.
            int kind = 2;
            return kind;
        }
    }
    /// <summary>
    /// Inequality follows the same text-or-number split as the other comparisons. In the text path
    /// it is true whenever a comparison that ignores letter case does not report equal text.
    /// </summary>
    internal sealed class NotEqualOperator : BinaryOperator
    {
        public override object Apply(object[] args, FeatureFlags flags)
        {
            string leftText, rightText;
            double[] leftNumber, rightNumber;
            object result;
            bool numeric = !(args[0] is string) && !(args[1] is string);
            if (!numeric)
            {
                leftText = FormulaUtil.ToText(args[0]);
                rightText = FormulaUtil.ToText(args[1]);
                // Any non-zero Compare result counts as not equal.
                result = !(string.Compare(leftText, rightText, true) == 0);
            }
            else
            {
                leftNumber = new double[1];
                rightNumber = new double[2];
                numeric = FormulaUtil.TryGetDouble(args[0], leftNumber, flags.IsEnabled()) && FormulaUtil.TryGetDouble(args[1], rightNumber, flags.IsEnabled());
                if (!numeric)
                {
                    result = ErrorValue.InvalidValue;
                }
                else
                {
                    // This compares the two doubles exactly, so values that differ only by
                    // rounding count as unequal.
                    result = !(leftNumber[0] == rightNumber[0]);
                }
            }
            return result;
        }
        public override string FunctionName()
        {
            string name = "<>";
            return name;
        }
        public override int Kind()
        {
            int kind = 0;
            return kind;
        }
    }
    /// <summary>
    /// In the text path, equality means a culture comparison that ignores letter case returns 0, so
    /// "a" = "A" is true, as in Excel; this is not the same as checking the characters one by one.
    /// </summary>
    internal sealed class EqualOperator : BinaryOperator
    {
        public override object Apply(object[] args, FeatureFlags flags)
        {
            string leftText, rightText;
            double[] leftNumber, rightNumber;
            object result;
            bool numeric = !(args[0] is string) && !(args[1] is string);
            if (!numeric)
            {
                leftText = FormulaUtil.ToText(args[0]);
                rightText = FormulaUtil.ToText(args[1]);
                // Culture rules decide when two strings count as equal, beyond letter case.
                result = string.Compare(leftText, rightText, true) == 0;
            }
            else
            {
                leftNumber = new double[1];
                rightNumber = new double[2];
                numeric = FormulaUtil.TryGetDouble(args[0], leftNumber, flags.IsEnabled()) && FormulaUtil.TryGetDouble(args[1], rightNumber, flags.IsEnabled());
                if (!numeric)
                {
                    result = ErrorValue.InvalidValue;
                }
                else
                {
                    // Exact double equality applies, so a sum like 0.1 + 0.2 does not equal 0.3
                    // here.
                    result = leftNumber[0] == rightNumber[0];
                }
            }
            return result;
        }
        public override string FunctionName()
        {
            string name = "=";
            return name;
        }
        public override int Kind()
        {
            int kind = 0;
            return kind;
        }
    }
    internal sealed class PowerOperator : BinaryOperator
    {
        public override object Apply(object[] args, FeatureFlags flags)
        {
            double[] baseValue = new double[1];
            double[] exponent = new double[1];
            object result;
            // Both conversions must succeed, and the exponent is not converted if the base fails.
            bool ok = FormulaUtil.TryGetDouble(args[0], baseValue, flags.IsEnabled()) && FormulaUtil.TryGetDouble(args[1], exponent, flags.IsEnabled());
            if (!ok)
            {
                result = ErrorValue.InvalidValue;
            }
            else
            {
                // This test fails only when both base and exponent are zero, so 0 ^ 0 yields
                // InvalidNumber. Cases like 0 ^ 2 pass and go to Math.Pow.
                ok = baseValue[0] != 0d || !(exponent[0] == 0d);
                if (!ok)
                {
                    result = ErrorValue.InvalidNumber;
                }
                else
                {
                    // For example, 2 ^ 3 gives 8. Results such as 0 ^ -1, for which Math.Pow
                    // returns positive infinity, are also handed to ToValueOrError rather than
                    // being checked here.
                    result = FormulaUtil.ToValueOrError(System.Math.Pow(baseValue[0], exponent[0]));
                }
            }
            return result;
        }
        public override string FunctionName()
        {
            string name = "^";
            return name;
        }
        public override int Kind()
        {
            // Power has its own Kind value, separate from the multiply and subtract operators.
            int kind = 4;
            return kind;
        }
    }
    internal sealed class ColonOperator : BinaryOperator
    {
        public override object Apply(object[] args, FeatureFlags flags)
        {
            throw new NotSupportedException();
        }
        public override string FunctionName()
        {
            string name = ":";
            return name;
        }
        public override int Kind()
        {
            int kind = 9;
            return kind;
        }
    }
}
