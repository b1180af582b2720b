/*
 * Returns the day of the month, 1 to 31, of one argument read as a DateTime by
 * FormulaUtil.TryGetDateTime, or InvalidValue when that read fails.
 */
using System;
namespace FormulaEngine
{
    internal sealed class DayFunction : SpreadsheetFunction
    {
        // DAY

        public override object Evaluate(object[] args, FeatureFlags flags)
        {
            DateTime[] dateTime = new DateTime[1];
            return !FormulaUtil.TryGetDateTime(args[0], dateTime, flags.IsEnabled(), true)
                ? (object)ErrorValue.InvalidValue
                : dateTime[0].Day;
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
            return "DAY";
        }
    }
}
