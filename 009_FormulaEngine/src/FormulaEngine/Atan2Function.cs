/*
 * Computes the angle, in radians, of the point given by two numeric arguments. It returns
 * InvalidValue if either argument can't be read and DivideByZero when both are zero.
 */
using System;
namespace FormulaEngine
{
    /// <summary>
    /// ATAN2 takes x then y, and passes them to Math.Atan2 as y then x.
    /// </summary>
    internal sealed class Atan2Function : SpreadsheetFunction
    {
        // ATAN2

        public override object Evaluate(object[] args, FeatureFlags flags)
        {
            double[] x = new double[1];
            double[] y = new double[1];

            // The first argument is read and checked before the second is touched. The origin is
            // refused because it has no defined angle; otherwise args 1 and 1 give Math.Atan2(1,
            // 1) = π/4.
            return !FormulaUtil.TryGetDouble(args[0], x, flags.IsEnabled())
                ? (object)ErrorValue.InvalidValue
                : !FormulaUtil.TryGetDouble(args[1], y, flags.IsEnabled())
                    ? (object)ErrorValue.InvalidValue
                    : x[0] == 0.0 && y[0] == 0.0
                        ? (object)ErrorValue.DivideByZero
                        : FormulaUtil.ToValueOrError(Math.Atan2(y[0], x[0]));
        }

        public override int MaxArgs()
        {
            return 2;
        }
        public override int MinArgs()
        {
            return 2;
        }

        public override string FunctionName()
        {
            return "ATAN2";
        }
    }
}
