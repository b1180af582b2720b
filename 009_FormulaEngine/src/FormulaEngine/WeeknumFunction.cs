/*
 * Returns the week of the year for a date. An optional second argument, 1 or 2 and defaulting to
 * 1, chooses whether 0 or 1 is passed as the second value to DateHelper.GetWeekOfYear. Any other
 * method value gives InvalidNumber.
 */
using System;
namespace FormulaEngine
{
    internal sealed class WeeknumFunction : SpreadsheetFunction
    {
        // WEEKNUM

        public override bool AcceptsArgCount(int count)
        {
            return count == 1;
        }

        public override object Evaluate(object[] args, FeatureFlags flags)
        {
            DateTime[] date = new DateTime[1];
            int[] methods = new int[1];
            int val;
            if (!FormulaUtil.TryGetDateTime(args[0], date, flags.IsEnabled(), true))
            {
                return ErrorValue.InvalidValue;
            }
            // The default is set before the optional read, so with a single argument method 1 is
            // used.
            methods[0] = 1;
            if (args.Length > 1 && !FormulaUtil.TryGetInt(args[1], methods, flags.IsEnabled()))
            {
                return ErrorValue.InvalidValue;
            }
            // The date must be set on the shared helper before GetWeekOfYear reads it; val is 0
            // here and is passed as the first value.
            DateHelper.Instance.SetDate(date[0]);
            val = 0;
            switch (methods[0])
            {
                case 1: return DateHelper.Instance.GetWeekOfYear(val, 0);
                case 2: return DateHelper.Instance.GetWeekOfYear(val, 1);
                default: return ErrorValue.InvalidNumber;
            }
        }

        public override int MaxArgs()
        {
            return 2;
        }
        public override int MinArgs()
        {
            return 1;
        }

        public override string FunctionName()
        {
            return "WEEKNUM";
        }
    }
}
