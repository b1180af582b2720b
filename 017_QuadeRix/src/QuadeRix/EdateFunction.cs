/*
 * Implements EDATE: a date and a whole number of months are read, and the date is shifted with
 * DateTime.AddMonths. The result is loaded into the shared ExcelDate.Default and returned from it;
 * a failed conversion of either argument gives #VALUE.
 */
using System;
using MelmeTro;
using MelmeTro.Formatters;

namespace QuadeRix
{
    internal sealed class EdateFunction : ScalarFunction
    {
        public EdateFunction()
        {
        }

        #region overrides
        public override object Evaluate(object[] Functions, bool strict)
        {
            DateTime[] dates = { new DateTime() };
            int[] months = { 0 };
            if (!CellValueConverter.TryGetDateTime(Functions[0], dates, strict, true)) return ExcelError.Value;
            if (!CellValueConverter.TryGetInt(Functions[1], months, strict)) return ExcelError.Value;
            // AddMonths keeps the day when it exists and otherwise clamps to the month's last day,
            // so 31 January plus 1 month is 28 or 29 February; a negative count moves back.
            ExcelDate.Default.Replace(dates[0].AddMonths(months[0]));

            return ExcelDate.Default.GetValue();
        }

        #region API methods

        public override int GetMinArgs() { return 2; }

        public override int GetMaxArgs() { return 2; }

        public override string GetName() { return "EDATE"; }
        #endregion
        #endregion

    }

}
