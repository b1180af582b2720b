/*
 * Builds a DateTime from year, month and day arguments read as numbers. Years 0 to 99 are shifted
 * into 1900 to 1999, years outside 0 to 9999 give InvalidNumber, and unreadable arguments give
 * InvalidValue.
 */
using System;
namespace FormulaEngine
{
    internal sealed class DateFunction : SpreadsheetFunction
    {
        // DATE

        public override string FunctionName()
        {
            return "DATE";
        }

        public override object Evaluate(object[] args, FeatureFlags flags)
        {
            double[] par = new double[1];
            double[] mm = new double[1];
            double[] dd = new double[1];
            // All three values must read as numbers. Their fractional parts are later dropped by
            // the int casts, so a day of 2.9 acts as 2.
            if (!(FormulaUtil.TryGetDouble(args[0], par, flags.IsEnabled()) &&
                  FormulaUtil.TryGetDouble(args[1], mm, flags.IsEnabled()) &&
                  FormulaUtil.TryGetDouble(args[2], dd, flags.IsEnabled())))
            {
                return ErrorValue.InvalidValue;
            }
            if (par[0] < 0.0 || par[0] > 9999.0)
            {
                return ErrorValue.InvalidNumber;
            }
            // Example: year 24 becomes 1924, so DATE(24, 2, 1) is 1 February 1924.
            if (0.0 <= par[0] && par[0] <= 99.0)
            {
                par[0] += 1900.0;
            }
            // Month and day are applied as offsets from the first of January, so values such as month
            // 13 or day 0 roll over.
            return new DateTime((int)par[0], 1, 1).AddMonths((int)mm[0] - 1).AddDays((int)dd[0] - 1);
        }

        public override int MaxArgs()
        {
            return 3;
        }
        public override int MinArgs()
        {
            return 3;
        }
    }
}
