/*
 * Returns the absolute value of its single argument, read as a number. An argument that can't be
 * read yields InvalidValue, and the result goes through FormulaUtil.ToValueOrError before it is
 * returned.
 */
using System;
namespace FormulaEngine
{
    internal sealed class AbsFunction : SpreadsheetFunction
    {
        // ABS

        public override object Evaluate(object[] args, FeatureFlags flags)
        {
            // One-slot array that TryGetDouble fills with the converted number.
            double[] value = new double[1];
            return !FormulaUtil.TryGetDouble(args[0], value, flags.IsEnabled())
                ? (object)ErrorValue.InvalidValue
                : FormulaUtil.ToValueOrError(Math.Abs(value[0]));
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
            return "ABS";
        }
    }
}
