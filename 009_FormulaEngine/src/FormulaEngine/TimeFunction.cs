/*
 * Turns hour, minute and second integers into a fraction of a day. It builds two dates on the
 * shared DateHelper, 1 January 1900 at the given time and 1 January 1900 at midnight, converts
 * both to serial numbers and subtracts them.
 */
using System;
namespace FormulaEngine
{
    internal sealed class TimeFunction : SpreadsheetFunction
    {
        // TIME

        public override object Evaluate(object[] args, FeatureFlags flags)
        {
            int[] hh = new int[1];
            int[] mm = new int[1];
            int[] ss = new int[1];
            DateTime start;
            DateTime end;
            double[] re1 = new double[1];
            double[] re2 = new double[1];

            if (!FormulaUtil.TryGetInt(args[0], hh, flags.IsEnabled()) ||
                !FormulaUtil.TryGetInt(args[1], mm, flags.IsEnabled()) ||
                !FormulaUtil.TryGetInt(args[2], ss, flags.IsEnabled()))
            {
                return ErrorValue.InvalidValue;
            }
            // The first date is copied into start before MakeDate is called again, because the
            // helper holds only one working date.
            DateHelper.Instance.MakeDate(1900, 1, 1, hh[0], mm[0], ss[0]);
            start = DateHelper.Instance.GetDate();
            DateHelper.Instance.MakeDate(1900, 1, 1, 0, 0, 0);
            end = DateHelper.Instance.GetDate();
            // Subtracting the midnight value leaves only the time part of the serial number;
            // either conversion failing gives InvalidValue.
            return !FormulaUtil.TryGetDouble(start, re1, flags.IsEnabled()) ||
                !FormulaUtil.TryGetDouble(end, re2, flags.IsEnabled())
                ? (object)ErrorValue.InvalidValue
                : (object)(re1[0] - re2[0]);
        }

        public override int MaxArgs()
        {
            return 3;
        }
        public override int MinArgs()
        {
            return 3;
        }

        public override string FunctionName()
        {
            return "TIME";
        }
    }
}
