/*
 * Counts the days between two dates on a 360-day calendar in which every month has 30 days. An
 * optional third argument, when true, chooses the European rule. Day, month and year come from the
 * shared DateHelper.Instance, so the start parts are copied into locals before SetDate is called
 * again for the end date.
 */
using System;
namespace FormulaEngine
{
    internal sealed class Days360Function : SpreadsheetFunction
    {
        // DAYS360

        public override bool AcceptsArgCount(int count)
        {
            return count == 2;
        }

        public override string FunctionName()
        {
            return "DAYS360";
        }

        public override object Evaluate(object[] args, FeatureFlags flags)
        {
            DateTime[] sd = new DateTime[1];
            DateTime[] fd = new DateTime[1];

            if (!FormulaUtil.TryGetDateTime(args[0], sd, flags.IsEnabled(), true) ||
                !FormulaUtil.TryGetDateTime(args[1], fd, flags.IsEnabled(), true))
            {
                return ErrorValue.InvalidValue;
            }

            // Stays false when args has only two entries, so the US rule is the default.
            bool[] ud = new bool[1];
            if (args.Length > 2 && !FormulaUtil.TryGetBool(args[2], ud, flags.IsEnabled()))
            {
                return ErrorValue.InvalidValue;
            }

            DateHelper pi = DateHelper.Instance;
            pi.SetDate(sd[0]);
            int startDay = pi.GetDay();
            int startMonth = pi.GetMonth();
            int startYear = pi.GetYear();
            pi.SetDate(fd[0]);
            int endDay = pi.GetDay();
            int endMonth = pi.GetMonth();
            int endYear = pi.GetYear();

            if (ud[0])
            {
                // European method
                if (endDay == 31)
                {
                    endDay = 30;
                }
                if (startDay == 31)
                {
                    startDay = 30;
                }
            }
            else
            {
                // US method
                if (startDay == 31)
                {
                    startDay = 30;
                }
                if (endDay == 31)
                {
                    // A 31st end date is pushed to the first of the next month only when the start
                    // day is below 30, and December rolls into January of the next year; otherwise
                    // the end day becomes 30.
                    if (startDay < 30)
                    {
                        endDay = 1;
                        endMonth++;
                        if (endMonth > 12)
                        {
                            endMonth = 1;
                            endYear++;
                        }
                    }
                    else
                    {
                        endDay = 30;
                    }
                }
            }
            // Example: 31 January to 1 March under the US rule sets the start day to 30, then
            // (0·12 + 3 − 1)·30 + (1 − 30) = 31.
            return ((endYear - startYear) * 12 + endMonth - startMonth) * 30 + (endDay - startDay);
        }

        public override int MaxArgs()
        {
            return 3;
        }
        public override int MinArgs()
        {
            return 2;
        }
    }
}
