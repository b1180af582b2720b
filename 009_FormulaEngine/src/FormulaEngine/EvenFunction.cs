/*
 * Rounds one numeric argument away from zero to the next even integer, and returns InvalidValue
 * for unreadable input.
 */
namespace FormulaEngine
{
    internal sealed class EvenFunction : SpreadsheetFunction
    {
        // EVEN

        public override object Evaluate(object[] args, FeatureFlags flags)
        {
            double[] number = new double[1];
            double evenPositive;

            if (!FormulaUtil.TryGetDouble(args[0], number, flags.IsEnabled()))
            {
                return ErrorValue.InvalidValue;
            }
            evenPositive = number[0];
            // Negative values are floored and others ceiled, so rounding moves away from zero. For
            // example, −2.5 floors to −3, which is odd and becomes −4, while 2.5 becomes 3 and
            // then 4.
            if (evenPositive < 0.0)
            {
                evenPositive = StatsMath.FloorSafe(evenPositive);
                // The remainder keeps the sign of the value, so a negative odd number gives −1,
                // which also counts as nonzero here.
                if (evenPositive % 2.0 != 0.0)
                {
                    evenPositive += -1.0;
                }
            }
            else
            {
                evenPositive = StatsMath.CeilingSafe(evenPositive);
                if (evenPositive % 2.0 != 0.0)
                {
                    evenPositive += 1.0;
                }
            }
            return FormulaUtil.ToValueOrError(evenPositive);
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
            return "EVEN";
        }
    }
}
