/*
 * Converts an angle in radians, read as a number, to degrees by multiplying by 180/π; for example,
 * π gives 180. An unreadable argument yields InvalidValue.
 */
using System;
namespace FormulaEngine
{
    internal sealed class DegreesFunction : SpreadsheetFunction
    {
        // DEGREES

        public override object Evaluate(object[] args, FeatureFlags flags)
        {
            double[] angle = new double[1];
            return !FormulaUtil.TryGetDouble(args[0], angle, flags.IsEnabled())
                ? (object)ErrorValue.InvalidValue
                : FormulaUtil.ToValueOrError(180.0 * angle[0] / Math.PI);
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
            return "DEGREES";
        }
    }
}
