/*
 * Evaluates INT on one argument: it is read as a double, passed through StatsMath.FloorSafe and
 * then FormulaUtil.ToValueOrError, and an argument that cannot be read as a number gives
 * ErrorValue.InvalidValue.
 */
namespace FormulaEngine
{
    internal sealed class IntFunction : SpreadsheetFunction
    {
        public override object Evaluate(object[] args, FeatureFlags flags)
        {
            // TryGetDouble writes its converted value into the only slot of this array, and that
            // slot is read back below.
            double[] number = new double[1];
            object result;
            if (!FormulaUtil.TryGetDouble(args[0], number, flags.IsEnabled()))
            {
                result = ErrorValue.InvalidValue;
            }
            else
            {
                result = FormulaUtil.ToValueOrError(StatsMath.FloorSafe(number[0]));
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
            string name = "INT";
            return name;
        }
    }
}
