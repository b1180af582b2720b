/*
 * Returns the arc sine, in radians, of one numeric argument. Unreadable input gives InvalidValue,
 * and values outside the closed range -1 to 1 give InvalidNumber.
 */
using System;
namespace FormulaEngine
{
    internal sealed class AsinFunction : SpreadsheetFunction
    {
        // ASIN

        public override object Evaluate(object[] args, FeatureFlags flags)
        {
            double[] number = new double[1];

            // Both ends are allowed: 1 passes the check and gives Math.Asin(1) = π/2.
            return !FormulaUtil.TryGetDouble(args[0], number, flags.IsEnabled())
                ? (object)ErrorValue.InvalidValue
                : -1.0 > number[0] || number[0] > 1.0
                ? (object)ErrorValue.InvalidNumber
                : FormulaUtil.ToValueOrError(Math.Asin(number[0]));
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
            return "ASIN";
        }
    }
}
