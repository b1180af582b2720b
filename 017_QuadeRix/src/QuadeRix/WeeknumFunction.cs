/*
 * Implements WEEKNUM: a date and an optional code are read, and the date is loaded into the shared
 * ExcelDate.Default. Its week of year is then requested with a first-week value of 0 and a
 * first-day value chosen by the code. Code 1 maps to 0 and code 2 to 1; other codes give #NUMBER,
 * and failed conversions give #VALUE.
 */
using System;
using MelmeTro;
using MelmeTro.Formatters;

namespace QuadeRix
{
	internal sealed class WeeknumFunction : ScalarFunction
	{
        public WeeknumFunction()
        {
        }

        #region overrides

 /// <summary>
 /// Returns true only for index 1, the optional code argument.
 /// </summary>
 public override bool IsArgumentRef(int index){return index==1;}
        public override object Evaluate(object[] Functions, bool strict)
        {
            DateTime[] dates = { new DateTime() };
            // The default of 1 means a call with only a date passes first-day 0.
            int[] returnType = { 1 };
            int firstWeek, firstDay;

            if (!CellValueConverter.TryGetDateTime(Functions[0], dates, strict, true))
            {
                return ExcelError.Value;
            }

            if (Functions.Length > 1 && !CellValueConverter.TryGetInt(Functions[1], returnType, strict))
            {
                return ExcelError.Value;
            }

            // Replace happens before the switch, so even a call that ends in #NUMBER has already
            // overwritten the shared date.
            ExcelDate.Default.Replace(dates[0]);
            firstWeek = 0;
            switch (returnType[0])
            {
                case 1:
                    firstDay = 0;
                    break;
                case 2:
                    firstDay = 1;
                    break;
                default:
                    return ExcelError.Number;
            }

            return ExcelDate.Default.GetWeekOfYear(firstWeek, firstDay);
        }

        public override int GetMinArgs()
        {
            return 2;
        }

        public override int GetMaxArgs()
        {
            return 1;
        }

        public override string GetName()
        {
            return "WEEKNUM";
        }

         #endregion

	}

}
