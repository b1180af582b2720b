/*
 * Returns the cosine of one argument taken as radians, via Math.Cos. It gives InvalidValue when
 * the argument can't be read as a number, and the result passes through
 * FormulaUtil.ToValueOrError.
 */
using System;
namespace FormulaEngine
{
    internal sealed class CosFunction : SpreadsheetFunction
    {
        // COS

        public override object Evaluate(object[] args, FeatureFlags flags)
        {
            double[] number = new double[1];
            return !FormulaUtil.TryGetDouble(args[0], number, flags.IsEnabled())
                ? (object)ErrorValue.InvalidValue
                : FormulaUtil.ToValueOrError(Math.Cos(number[0]));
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
            return "COS";
        }
    }
}
