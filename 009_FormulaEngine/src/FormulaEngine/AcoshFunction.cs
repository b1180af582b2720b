/*
 * Computes the inverse hyperbolic cosine of one numeric argument from its log form, ln(x + sqrt(x²
 * − 1)). It returns InvalidValue for unreadable input and InvalidNumber below 1.
 */
using System;
namespace FormulaEngine
{
    internal sealed class AcoshFunction : SpreadsheetFunction
    {
        // ACOSH

        public override object Evaluate(object[] args, FeatureFlags flags)
        {
            double[] number = new double[1];

            // Inputs under 1 are refused before the square root, whose operand would be negative
            // there; for x = 1 the result is ln(1 + 0) = 0.
            return !FormulaUtil.TryGetDouble(args[0], number, flags.IsEnabled())
                ? (object)ErrorValue.InvalidValue
                : number[0] < 1.0
                    ? (object)ErrorValue.InvalidNumber
                    : FormulaUtil.ToValueOrError(Math.Log(number[0] +
                    Math.Sqrt(number[0] * number[0] - 1.0)));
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
            return "ACOSH";
        }
    }
}
