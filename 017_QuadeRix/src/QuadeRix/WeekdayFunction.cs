/*
 * Implements WEEKDAY: a date and an optional return-type code are read, and the date is loaded
 * into the shared ExcelDate.Default. An integer is taken from it and shifted according to the
 * code. Codes 1, 2, 3 and 11 to 17 are handled; any other code gives #NUMBER, while failed
 * conversions give #VALUE.
 */
using System;
using MelmeTro;
using MelmeTro.Formatters;

namespace QuadeRix
{
	internal sealed class WeekdayFunction : ScalarFunction
	{
        public WeekdayFunction()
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
            int day;
            // The code defaults to 1, so a call with only a date takes the unchanged path.
            int[] returnType = { 1 };

            if (!CellValueConverter.TryGetDateTime(Functions[0], dates, strict, true))
            {
                return ExcelError.Value;
            }

            if (Functions.Length > 1 && !CellValueConverter.TryGetInt(Functions[1], returnType, strict))
            {
                return ExcelError.Value;
            }

            // Default is shared state, so the integer is read right after this Replace, before any
            // other call reloads it.
            ExcelDate.Default.Replace(dates[0]);

            day = ExcelDate.Default.DayOfYear();

            // Codes 1 and 11 keep the value unchanged; code 2 subtracts 1 and wraps zero to 7,
            // code 3 subtracts 2 and wraps negatives by adding 7.
            switch (returnType[0])
            {
                case 1:
                case 11:
                    break;
                case 2:
                    day--;
                    if (day <= 0)
                    {
                        day += 7;
                    }
                    break;
                // Code 3 wraps only below zero, so a value of 2 becomes 0 and stays 0, while 1
                // becomes -1 and then 6.
                case 3:
                    day -= 2;
                    if (day < 0)
                    {
                        day += 7;
                    }
                    break;

                // Codes 12 to 17 subtract 2 through 7 in turn and add 7 when the result is zero or
                // less; with day 3, code 12 gives 1, code 13 gives 7 and code 17 gives 3.
                case 12:
                    day -= 2;
                    if (day <= 0)
                    {
                        day += 7;
                    }
                    break;
                case 13:
                    day -= 3;
                    if (day <= 0)
                    {
                        day += 7;
                    }
                    break;
                case 14:
                    day -= 4;
                    if (day <= 0)
                    {
                        day += 7;
                    }
                    break;
                case 15:
                    day -= 5;
                    if (day <= 0)
                    {
                        day += 7;
                    }
                    break;
                case 16:
                    day -= 6;
                    if (day <= 0)
                    {
                        day += 7;
                    }
                    break;
                case 17:
                    // Any value from 1 to 7 comes out unchanged here, since subtracting 7 leaves
                    // zero or less and 7 is added back.
                    day -= 7;
                    if (day <= 0)
                    {
                        day += 7;
                    }
                    break;
                // Any other code, including 4 to 10, ends here with #NUMBER.
                default:
                    return ExcelError.Number;
            }

            return day;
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
            return "WEEKDAY";
        }

        #endregion

	}

}
