/*
 * Evaluates LOG10 for one argument, giving ErrorValue.InvalidValue when it cannot be read as a
 * double and ErrorValue.InvalidNumber when it is not positive; otherwise Math.Log10 of it goes
 * through FormulaUtil.ToValueOrError.
 */
using System;

namespace FormulaEngine
{
    internal sealed class Log10Function : SpreadsheetFunction
    {
        public override object Evaluate(object[] args, FeatureFlags flags)
        {
            double[] number = new double[1];
            object result;
            if (!FormulaUtil.TryGetDouble(args[0], number, flags.IsEnabled()))
            {
                result = ErrorValue.InvalidValue;
            }
            else if (number[0] <= 0.0)
            {
                // Zero and negative inputs are stopped before Math.Log10 is called, so -5 and 0
                // both give ErrorValue.InvalidNumber rather than NaN or negative infinity.
                result = ErrorValue.InvalidNumber;
            }
            else
            {
                result = FormulaUtil.ToValueOrError(Math.Log10(number[0]));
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
            string name = "LOG10";
            return name;
        }
    }
}
