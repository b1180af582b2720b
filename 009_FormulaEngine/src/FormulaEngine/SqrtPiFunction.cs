/*
 * Evaluates SQRTPI, the square root of the argument times π. Negative arguments give
 * ErrorValue.InvalidNumber and unreadable ones give ErrorValue.InvalidValue.
 */
using System;

namespace FormulaEngine
{
    internal sealed class SqrtPiFunction : SpreadsheetFunction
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
                if (value < 0.0)
                {
                    result = ErrorValue.InvalidNumber;
                }
                else
                {
                    // The literal is π, and the product is formed before the root. An argument of
                    // 4 gives the square root of about 12.566, roughly 3.545.
                    result = FormulaUtil.ToValueOrError(Math.Sqrt(value * 3.141592653589793));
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
            string name = "SQRTPI";
            return name;
        }
    }
}
