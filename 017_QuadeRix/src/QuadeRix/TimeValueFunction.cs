/*
 * Implements TIMEVALUE: the argument is turned into display text, and blank text gives #VALUE. The
 * text is parsed as a DateTime, and the time of day of that date is returned as ticks converted to
 * days by ExcelDate.TicksToDays.
 */
using System;
using MelmeTro;
using MelmeTro.Formatters;

namespace QuadeRix
{
	internal sealed class TimeValueFunction : ScalarFunction
	{
		internal sealed class TimeState {
			internal GisbSender Clock;
		}
        public TimeValueFunction()
        {
        }

 #region overrides
        public override object Evaluate(object[] Functions, bool strict)
        {
            string text;
            DateTime[] dates = { new DateTime() };

            text = CellValueConverter.ToDisplayString(Functions[0]) as string;
            if (CellValueConverter.IsBlankText(text as string))
            {
                return ExcelError.Value;
            }

            // The text, not the raw argument, is converted, so a numeric argument goes through its
            // displayed form.
            if (!CellValueConverter.TryGetDateTime(text, dates, strict, true))
            {
                return ExcelError.Value;
            }

            // The shared ExcelDate.Default is loaded first so that TimeOfDayTicks reads this
            // date's time; the date part is dropped.
            ExcelDate.Default.Replace(dates[0]);
            return ExcelDate.TicksToDays(ExcelDate.Default.TimeOfDayTicks());
        }

        #region API methods
        public override int GetMinArgs(){return 1;}
        public override int GetMaxArgs(){return 1;}
        public override string GetName(){return "TIMEVALUE";}
        #endregion

        #endregion
	}

}
