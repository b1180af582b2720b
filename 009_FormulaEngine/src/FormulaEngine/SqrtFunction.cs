/*
 * Evaluates SQRT for one argument. It gives ErrorValue.InvalidValue when the argument cannot be
 * read as a double and ErrorValue.InvalidNumber when it is negative. Otherwise Math.Sqrt of it
 * goes through FormulaUtil.ToValueOrError.
 */
using System;

namespace FormulaEngine
{
    internal sealed class SqrtFunction : SpreadsheetFunction
    {
        public override object Evaluate(object[] args, FeatureFlags flags)
        {
            double[] number = new double[1];
            object result;
            if (!FormulaUtil.TryGetDouble(args[0], number, flags.IsEnabled()))
            {
                result = ErrorValue.InvalidValue;
            }
            else
            {
                double value = number[0];
                // Negatives are turned away before Math.Sqrt, which would return NaN for them.
                // -0.0 is not below 0.0, so it passes, and Math.Sqrt gives -0.0.
                if (value < 0.0)
                {
                    result = ErrorValue.InvalidNumber;
                }
                else
                {
                    result = FormulaUtil.ToValueOrError(Math.Sqrt(value));
                }
            }
            return result;
        }

        public override int MaxArgs()
        {
            int count = 1;
            return count;
        }

        public override int MinArgs()
        {
            int count = 1;
            return count;
        }

        public override string FunctionName()
        {
            string name = "SQRT";
            return name;
        }
    }
}
