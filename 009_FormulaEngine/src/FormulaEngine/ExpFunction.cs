/*
 * Returns e raised to one numeric argument via Math.Exp, with InvalidValue for an argument that
 * can't be read. Large inputs can overflow to infinity before the result goes through
 * FormulaUtil.ToValueOrError.
 */
using System;
namespace FormulaEngine 
{
    internal sealed class ExpFunction : SpreadsheetFunction
    {
        // EXP

        public override object Evaluate(object[] args, FeatureFlags flags)
        {
            double[] number = new double[1];
            return !FormulaUtil.TryGetDouble(args[0], number, flags.IsEnabled())
                ? (object)ErrorValue.InvalidValue
                : FormulaUtil.ToValueOrError(Math.Exp(number[0]));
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
            return "EXP";
        }
    }
}
