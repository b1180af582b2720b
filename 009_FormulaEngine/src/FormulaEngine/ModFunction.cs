/*
 * Evaluates MOD on two arguments. Both are read as doubles, and a failure on either gives
 * ErrorValue.InvalidValue. A zero divisor gives ErrorValue.DivideByZero, which keeps the division
 * below from ever seeing 0.
 */
namespace FormulaEngine
{
    internal sealed class ModFunction : SpreadsheetFunction
    {
        public override object Evaluate(object[] args, FeatureFlags flags)
        {
            double[] dividend = new double[1];
            double[] divisor = new double[1];
            object result;
            if (!FormulaUtil.TryGetDouble(args[0], dividend, flags.IsEnabled()))
            {
                result = ErrorValue.InvalidValue;
            }
            else if (!FormulaUtil.TryGetDouble(args[1], divisor, flags.IsEnabled()))
            {
                result = ErrorValue.InvalidValue;
            }
            else if (divisor[0] == 0.0)
            {
                result = ErrorValue.DivideByZero;
            }
            else
            {
                // The quotient goes through FloorSafe rather than being truncated. When FloorSafe
                // floors, dividend -7 and divisor 3 give -7 - 3 * -3 = 2, which takes the
                // divisor's sign. The double is returned without FormulaUtil.ToValueOrError.
                result = dividend[0] - divisor[0] * StatsMath.FloorSafe(dividend[0] / divisor[0]);
            }
            return result;
        }

        public override int MaxArgs()
        {
            int count = 2;
            return count;
        }

        public override int MinArgs()
        {
            int count = 2;
            return count;
        }

        public override string FunctionName()
        {
            string name = "MOD";
            return name;
        }
    }
}
