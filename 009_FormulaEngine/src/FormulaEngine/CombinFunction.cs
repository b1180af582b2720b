/*
 * Counts the ways to choose k items from n, reading both as numbers. The result is built as a
 * running product, so no full factorial is ever formed.
 */
using System;
namespace FormulaEngine
{
    internal sealed class CombinFunction : SpreadsheetFunction
    {
        // COMBIN

        public override object Evaluate(object[] args, FeatureFlags flags)
        {
            double[] number = new double[1];
            double[] numberOfChosen = new double[1];
            double ans = 1.0;
            double i;

            if (!FormulaUtil.TryGetDouble(args[0], number, flags.IsEnabled()) ||
                !FormulaUtil.TryGetDouble(args[1], numberOfChosen, flags.IsEnabled()))
            {
                return ErrorValue.InvalidValue;
            }
            // Negative inputs, or k greater than n, give InvalidNumber. When k = 0 or k = n the
            // loop never runs and the result is 1.
            if (number[0] < 0.0 || numberOfChosen[0] < 0.0 ||
                number[0] < numberOfChosen[0])
            {
                return ErrorValue.InvalidNumber;
            }
            // Using the smaller of k and n − k gives the same count in fewer steps. For n = 5 and
            // k = 3 the loop runs twice: 5/1 = 5, then 5·4/2 = 10.
            numberOfChosen[0] = Math.Min(number[0] -
                                         numberOfChosen[0],
                                         numberOfChosen[0]);
            for (i = 1.0; i <= numberOfChosen[0]; i++)
            {
                ans *= number[0] - i + 1.0;
                ans /= i;
            }
            return FormulaUtil.ToValueOrError(ans);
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
            return "COMBIN";
        }
    }
}
