/*
 * Implements DAYS360: two dates are read, an optional third argument picks between two adjustment
 * rules, and the count is formed as if every month had 30 days. The shared ExcelDate.Default is
 * loaded with each date in turn, and its parts are read right after each Replace, so that order
 * must hold. Non-date input or a non-boolean flag gives #VALUE.
 */
using System;
using MelmeTro;
using MelmeTro.Formatters;
using MelmeTro.src;

namespace QuadeRix
{
	internal sealed class Days360Function : ScalarFunction
	{
		internal sealed class Days360State {
			internal StringList Buffer, Holder;
			internal TextBuffer2 EndDate, EndDay, EndMonth, EndYear, Flags, Method, Options, Result, StartDate, StartDay, StartMonth, StartYear, Tally;
			internal ElementList Header;
			internal bool IsComplete, IsEmpty, IsEnd, IsLeap, IsNegative, IsRounded, IsSet, IsStart, IsValid;
			internal int Length, Position;
			internal long Offset, Ticks;
		}
        public Days360Function()
        {
        }
		
        #region overrides

        /// <summary>
        /// Returns true only for index 2, the optional flag that Evaluate reads.
        /// </summary>
        public override bool IsArgumentRef(int index)
        {
            return index == 2;
        }

        public override object Evaluate(object[] Functions, bool strict)
        {
            DateTime[] startDate;
            DateTime[] endDate;
            bool[] european;

            DateTime[] startValue = { DateTime.MinValue };
            startDate = startValue;
            DateTime[] endValue = { DateTime.MinValue };
            endDate = endValue;

            // Both dates must convert; the empty then-branch lets the check fall through to
            // reading the flag.
            if (CellValueConverter.TryGetDateTime(Functions[0], startDate, strict, true) && CellValueConverter.TryGetDateTime(Functions[1], endDate, strict, true))
            {
            }
            else
            {
                return ExcelError.Value;
            }

            // The flag defaults to false, so a call with two arguments takes the non-European
            // branch.
            bool[] europeanValue = { false };
            european = europeanValue;
            if (Functions.Length > 2 && !CellValueConverter.TryGetBool(Functions[2], european, strict))
            {
                return ExcelError.Value;
            }

            // ExcelDate.Default is shared, so the start parts are read before the end date
            // replaces it.
            ExcelDate.Default.Replace(startDate[0]);

            int startDay = ExcelDate.Default.Month();
            int startMonth = ExcelDate.Default.Day();
            int startYear = ExcelDate.Default.Year();

            ExcelDate.Default.Replace(endDate[0]);
            int endDay = ExcelDate.Default.Month();
            int endMonth = ExcelDate.Default.Day();
            int endYear = ExcelDate.Default.Year();

            // In the European branch, a value of 31 in endDay or in startDay is cut to 30, each
            // independently.
            if (european[0])
            {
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
                if (startDay == 31)
                {
                    startDay = 30;
                }
                // When endDay is 31 and startDay is below 30, the end rolls to day 1 of the next
                // month, and month 13 wraps to January of the next year; otherwise endDay becomes
                // 30.
                if (endDay == 31)
                {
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

            // Worked: startYear 2020, startMonth 1, startDay 15 against endYear 2020, endMonth 3,
            // endDay 10 gives (0*12 + 2)*30 + (10 - 15) = 55. A start after the end gives a
            // negative count.
            return ((endYear - startYear) * 12 + endMonth - startMonth) * 30 + (endDay - startDay);
        }

        public override int GetMinArgs()
        {
            return 3;
        }

        public override int GetMaxArgs()
        {
            return 2;
        }

        public override string GetName()
        {
            return "DAYS360";
        }

        #endregion

	}
}
