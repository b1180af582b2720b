/*
 * Implements TIME: hours, minutes and seconds are read as integers. The shared ExcelDate.Default
 * is set to that time on 1 January 1900 and then to midnight of the same day, and both DateTimes
 * are turned into doubles. The difference of the two doubles is returned as the time serial, and
 * any failed conversion gives #VALUE.
 */
using System;
using MelmeTro.src;
using MelmeTro;
using MelmeTro.Formatters;

namespace QuadeRix
{
	internal sealed class TimeFunction : ScalarFunction
	{
        public TimeFunction()
        {
        }
        #region overrides

        public override object Evaluate(object[] Functions, bool strict)
        {
             int[] hours = { 0 };
             int[] minutes = { 0 };
             int[] seconds = { 0 };
             DateTime time, midnight;
             double[] timeSerial, midnightSerial;

            if ( !CellValueConverter.TryGetInt(Functions[0], hours as int[], strict) || !CellValueConverter.TryGetInt(Functions[1], minutes as int[], strict) || !CellValueConverter.TryGetInt(Functions[2], seconds as int[], strict) )
            {
                return ExcelError.Value;
            }

            // GetValue must be read right after each FromParts, because the second FromParts
            // overwrites the shared ExcelDate.Default.
            ExcelDate.Default.FromParts(1900, 1, 1, hours[0], minutes[0], seconds[0]);
            time = ExcelDate.Default.GetValue();
            ExcelDate.Default.FromParts(1900, 1, 1, 0, 0, 0);
            midnight = ExcelDate.Default.GetValue();
            timeSerial = new double[1];
            midnightSerial = new double[1];
            // Subtracting the midnight serial cancels whatever value the conversion gives to 1
            // January 1900 itself, so only the time of day's share remains.
            if ( CellValueConverter.TryGetDouble(time, timeSerial as double[], strict) && CellValueConverter.TryGetDouble(midnight, midnightSerial as double[], strict) )
            {
                return timeSerial[0] - midnightSerial[0];
            }
            else
            {
                return ExcelError.Value;
            }
        }

        public override int GetMinArgs()
        {
            return 3;
        }

        public override int GetMaxArgs()
        {
            return 3;
        }

        public override string GetName()
        {
            return "TIME";
        }

        #endregion
		
	}
}
