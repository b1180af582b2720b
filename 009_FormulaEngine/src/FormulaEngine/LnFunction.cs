/*
 * Evaluates LN: the single argument is read as a double, and its natural logarithm from Math.Log
 * is passed through FormulaUtil.ToValueOrError; an unreadable argument gives
 * ErrorValue.InvalidValue.
 */
using System;

namespace FormulaEngine
{
    internal sealed class LnFunction : SpreadsheetFunction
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
                // No range check comes first, so 0 reaches Math.Log and gives negative infinity,
                // and a negative input gives NaN; both then go to ToValueOrError.
                result = FormulaUtil.ToValueOrError(Math.Log(number[0]));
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
            string name = "LN";
            return name;
        }
    }
}
