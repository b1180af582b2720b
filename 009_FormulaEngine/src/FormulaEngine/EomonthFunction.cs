/*
 * Finds the last day of the month that lies a given number of months from a start date, working on
 * the shared DateHelper.Instance.
 */
using System;
namespace FormulaEngine
{
    internal sealed class EomonthFunction : SpreadsheetFunction
    {
        // EOMONTH

        public override object Evaluate(object[] args, FeatureFlags flags)
        {
            DateTime[] sd = new DateTime[1];
            int[] mc = new int[1];
            DateHelper helper;
            if (!FormulaUtil.TryGetDateTime(args[0], sd, flags.IsEnabled(), true))
            {
                return ErrorValue.InvalidNumber;
            }
            if (!FormulaUtil.TryGetInt(args[1], mc, flags.IsEnabled()))
            {
                return ErrorValue.InvalidValue;
            }
            helper = DateHelper.Instance;
            helper.SetDate(sd[0]);
            helper.AddMonths(mc[0]);
            // Adding the days left in the month moves to its end: on 10 April, 30 − 10 = 20 days
            // later is 30 April. The helper must already hold the shifted month, so that
            // GetDaysInMonth and GetDay refer to it.
            helper.AddDays(helper.GetDaysInMonth() - helper.GetDay());
            return helper.GetDate();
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
            return "EOMONTH";
        }
    }
}
