/*
 * Computes the inverse hyperbolic tangent of one numeric argument as half of ln((1 + x)/(1 − x)).
 */
using System;
namespace FormulaEngine
{
    internal sealed class AtanhFunction : SpreadsheetFunction
    {
        // ATANH

        public override object Evaluate(object[] args, FeatureFlags flags)
        {
            double[] number = new double[1];

            // The open interval is enforced: at ±1 the quotient would be zero or a division by
            // zero, so both ends give InvalidNumber. For x = 0.5 the result is ln(3)/2 ≈ 0.549.
            return !FormulaUtil.TryGetDouble(args[0], number, flags.IsEnabled())
                ? (object)ErrorValue.InvalidValue
                : number[0] <= -1.0 || number[0] >= 1.0
                    ? (object)ErrorValue.InvalidNumber
                    : FormulaUtil.ToValueOrError(Math.Log((1.0 + number[0]) /
                                     (1.0 - number[0])) / 2.0);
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
            return "ATANH";
        }
    }
}
