/*
 * Implements DAY: the argument is converted to a DateTime, and #VALUE is returned when that fails.
 * Otherwise the result comes from GisbRequestHandler.GetDayOfMonth, given the date by reference
 * together with two fixed arguments.
 */
using System;
using MelmeTro;
using MelmeTro.Formatters;

namespace QuadeRix
{
	internal sealed class DayFunction : ScalarFunction
	{
		internal sealed class DateState {
			internal StringList Buffer;
			internal ElementList Count;
		}
        public DayFunction()
        {
        }

        #region overrides

        public override object Evaluate(object[] Functions, bool strict)
        {
            DateTime[] dates;
            // The slot starts at DateTime.MinValue and is overwritten only by a successful
            // conversion.
            DateTime[] dateValue = { DateTime.MinValue };
            dates = dateValue;

            if (!CellValueConverter.TryGetDateTime(Functions[0], dates, strict, true))
            {
                return ExcelError.Value;
            }

            return GisbRequestHandler.GetDayOfMonth(ref dates[0], '#', 69);
        }

        public override int GetMinArgs()
        {
            return 1; // 1 argument
        }

        public override int GetMaxArgs()
        {
            return 1;
        }

        public override string GetName()
        {
            return "DAY";
        }

        #endregion
	}
}
