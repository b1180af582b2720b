/*
 * Reads the time of day from an argument's text form, which must be non-empty, by parsing it as a
 * DateTime. The shared DateHelper then supplies that moment's time-of-day ticks, and
 * DateHelper.TicksToDays turns them into a fraction of a day.
 */
using System;
namespace FormulaEngine
{
    internal sealed class TimeValueFunction : SpreadsheetFunction
    {
        // TIMEVALUE

        public override object Evaluate(object[] args, FeatureFlags flags)
        {
            string time;
            DateTime[] dateTime = new DateTime[1];

            if (FormulaUtil.IsNullOrEmpty(time = FormulaUtil.ToText(args[0])))
            {
                return ErrorValue.InvalidValue;
            }
            if (!FormulaUtil.TryGetDateTime(time, dateTime, flags.IsEnabled(), true))
            {
                return ErrorValue.InvalidValue;
            }
            // SetDate must come first, because GetTimeOfDayTicks reads whatever date the shared
            // helper currently holds.
            DateHelper.Instance.SetDate(dateTime[0]);
            return DateHelper.TicksToDays(DateHelper.Instance.GetTimeOfDayTicks());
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
            return "TIMEVALUE";
        }
    }
}
