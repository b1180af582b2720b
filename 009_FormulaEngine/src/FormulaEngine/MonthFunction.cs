/*
 * Returns the month, 1 to 12, of one argument read as a DateTime through
 * FormulaUtil.TryGetDateTime, or InvalidValue when that read fails; the month is returned as an
 * int.
 */
using System;
namespace FormulaEngine
{
    internal sealed class MonthFunction : SpreadsheetFunction
    {
        // MONTH

        public override object Evaluate(object[] args, FeatureFlags flags)
        {
            DateTime[] dateTime = new DateTime[1];
            return !FormulaUtil.TryGetDateTime(args[0], dateTime, flags.IsEnabled(), true)
                ? (object)ErrorValue.InvalidValue
                : dateTime[0].Month;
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
            return "MONTH";
        }
    }
}
