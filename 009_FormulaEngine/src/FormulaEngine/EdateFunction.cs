/*
 * Moves a date by a whole number of months using the shared DateHelper.Instance. The date is set,
 * the months are added, and the helper's date is read back.
 */
using System;
namespace FormulaEngine
{
    internal sealed class EdateFunction : SpreadsheetFunction
    {
        // EDATE

        public override object Evaluate(object[] args, FeatureFlags flags)
        {
            DateTime[] date1 = new DateTime[1];
            Int32[] months = new Int32[1];
            if (!FormulaUtil.TryGetDateTime(args[0], date1, flags.IsEnabled(), true))
            {
                return ErrorValue.InvalidValue;
            }
            // The months are read with TryGetInt after the date, and a failure in either read
            // gives InvalidValue.
            if (!FormulaUtil.TryGetInt(args[1], months, flags.IsEnabled()))
            {
                return ErrorValue.InvalidValue;
            }
            // These three calls must stay together and in this order, because the helper is one
            // shared instance holding the working date.
            DateHelper.Instance.SetDate(date1[0]);
            DateHelper.Instance.AddMonths(months[0]);
            return DateHelper.Instance.GetDate();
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
            return "EDATE";
        }
    }
}
