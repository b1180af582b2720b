/*
 * Returns the arc cosine, in radians, of its single numeric argument via Math.Acos, with
 * InvalidValue when the argument can't be read as a number.
 */
using System;
namespace FormulaEngine
{
    internal sealed class AcosFunction : SpreadsheetFunction
    {
        // ACOS

        public override object Evaluate(object[] args, FeatureFlags flags)
        {
            double[] number = new double[1];
            // No range check is made here; Math.Acos gives NaN outside -1 to 1, and that result is
            // handed to ToValueOrError like any other.
            return !FormulaUtil.TryGetDouble(args[0], number, flags.IsEnabled())
                ? (object)ErrorValue.InvalidValue
                : FormulaUtil.ToValueOrError(Math.Acos(number[0]));
        }

        public override int MaxArgs()
        {
            return 1;
        }
        public override int MinArgs()
        {
            return 1;
        }

        public override string FunctionName()
        {
            return "ACOS";
        }
    }
}
