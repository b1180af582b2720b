/*
 * Computes the inverse hyperbolic sine of one numeric argument as ln(x + sqrt(x² + 1)), which is
 * defined for every real x, so the only error path is an unreadable argument.
 */
using System;
namespace FormulaEngine
{
    internal sealed class AsinhFunction : SpreadsheetFunction
    {
        // ASINH

        public override object Evaluate(object[] args, FeatureFlags flags)
        {
            double[] number = new double[1];

            // Example: x = 0 gives ln(0 + 1) = 0.
            return !FormulaUtil.TryGetDouble(args[0], number, flags.IsEnabled())
                ? (object)ErrorValue.InvalidValue
                : FormulaUtil.ToValueOrError(Math.Log(number[0] +
                                 Math.Sqrt(number[0] * number[0] + 1.0)));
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
            return "ASINH";
        }
    }
}
