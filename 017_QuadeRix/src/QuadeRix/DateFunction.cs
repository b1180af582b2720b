/*
 * Implements DATE: year, month and day are each read as doubles, and the year is checked against 0
 * to 9999. A DateTime is built from the first of January of that year, shifted by the month and
 * day offsets. Any argument that is not numeric yields #VALUE, and a year out of range yields
 * #NUMBER.
 */
using System;
using MelmeTro;
using MelmeTro.Formatters;
using MelmeTro.src;

namespace QuadeRix
{
	internal sealed class DateFunction : ScalarFunction
	{
        public DateFunction()
        {
        }

        public override object Evaluate(object[] Functions, bool strict)
        {
            object year;
            object month;
            object day;

            // Each one-element array receives one converted value; the || chain stops at the first
            // failed conversion, so later arguments are not converted.
            double[] yearValue = { 0 };
            year = yearValue;
            double[] monthValue = { 0 };
            month = monthValue;
            double[] dayValue = { 0 };
            day = dayValue;
            if (!CellValueConverter.TryGetDouble(Functions[0], year as double[], strict) || !CellValueConverter.TryGetDouble(Functions[1], month as double[], strict) || !CellValueConverter.TryGetDouble(Functions[2], day as double[], strict))
            {
                return ExcelError.Value;
            }
            if ((year as double[])[0] < 0 || (year as double[])[0] > 9999)
            {
                return ExcelError.Number;
            }
            // A year from 0 to 99 is shifted by 1900, so 5 becomes 1905 while 100 stays 100. With
            // year 2024, month 14 and day 1, the result is 1 January 2024 plus 13 months, which is
            // 1 February 2025.
            if ((year as double[])[0] >= 0 && (year as double[])[0] <= 99)
            {
                (year as double[])[0] = (year as double[])[0] + 1900;
            }
            // Fractional parts are truncated by the int casts, so 3.9 is taken as 3. Month and day
            // are applied as offsets from the first of January, so month 13 or day 0 roll over.
            return new DateTime((int)(year as double[])[0], 1, 1).AddMonths((int)(month as double[])[0] - 1).AddDays((int)(day as double[])[0] - 1);
        }

        public override int GetMinArgs(){return 3;}
        public override int GetMaxArgs(){return 3;}
        public override string GetName(){return "DATE";}
		
	}
}
