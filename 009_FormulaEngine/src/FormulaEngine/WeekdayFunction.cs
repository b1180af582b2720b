/*
 * Returns the weekday number of a date, with an optional second argument that picks the numbering
 * scheme and defaults to 1. The date is set on the shared DateHelper, and GetDayOfWeek gives the
 * base number. Each supported type then shifts that number and wraps it by adding 7, while an
 * unsupported type gives InvalidNumber.
 */
using System;
namespace FormulaEngine
{
    internal sealed class WeekdayFunction : SpreadsheetFunction
    {
        // WEEKDAY

        public override bool AcceptsArgCount(int count)
        {
            return count == 1;
        }

        public override object Evaluate(object[] args, FeatureFlags flags)
        {
            DateTime[] dateTimes = new DateTime[1];
            int[] returnType = new int[1];

            int dayOfWeek;
            if (!FormulaUtil.TryGetDateTime(args[0], dateTimes, flags.IsEnabled(), true))
            {
                return ErrorValue.InvalidValue;
            }
            // The default is written before the optional read, so with a single argument type 1 is
            // used and the base value comes back unchanged.
            returnType[0] = 1;
            if (args.Length > 1 && !FormulaUtil.TryGetInt(args[1], returnType, flags.IsEnabled()))
            {
                return ErrorValue.InvalidValue;
            }
            DateHelper.Instance.SetDate(dateTimes[0]);
            dayOfWeek = DateHelper.Instance.GetDayOfWeek();
            // Types 1 and 11 return the base number as it is. Types 12 to 17 each subtract one
            // more than the type before and wrap at zero or less, so a shifted value of 0 becomes
            // 7; for type 13, a base of 3 gives 0, which wraps to 7.
            switch (returnType[0])
            {
                case 1:
                case 11:
                    break;
                // Type 2 wraps at zero or less, so Sunday is 7; type 3 wraps below zero, so
                // Monday is 0.
                case 2:
                    // Type 2 subtracts 1, so a base of 1 becomes 0 and wraps to 7, while a base of
                    // 2 becomes 1.
                    dayOfWeek -= 1;
                    if (dayOfWeek <= 0)
                        dayOfWeek += 7;
                    break;
                case 3:
                    // Type 3 subtracts 2 and wraps only below zero, so a base of 2 stays 0 and a
                    // base of 1 becomes −1, which wraps to 6.
                    dayOfWeek -= 2;
                    if (dayOfWeek < 0)
                        dayOfWeek += 7;
                    break;
                case 12:
                    // Example: for type 12, a base of 2 becomes 0 and wraps to 7, while a base of
                    // 3 becomes 1.
                    dayOfWeek -= 2;
                    if (dayOfWeek <= 0)
                        dayOfWeek += 7;
                    break;
                case 13:
                    dayOfWeek -= 3;
                    if (dayOfWeek <= 0)
                        dayOfWeek += 7;
                    break;
                case 14:
                    dayOfWeek -= 4;
                    if (dayOfWeek <= 0)
                        dayOfWeek += 7;
                    break;
                case 15:
                    dayOfWeek -= 5;
                    if (dayOfWeek <= 0)
                        dayOfWeek += 7;
                    break;
                case 16:
                    dayOfWeek -= 6;
                    if (dayOfWeek <= 0)
                        dayOfWeek += 7;
                    break;
                case 17:
                    dayOfWeek -= 7;
                    if (dayOfWeek <= 0)
                        dayOfWeek += 7;
                    break;
                default: return ErrorValue.InvalidNumber;
            }
            return dayOfWeek;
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
            return "WEEKDAY";
        }
    }
}
