/*
 * Implements EOMONTH(start_date [, month_to_add]): Format parses the date, shifts it by the
 * optional month offset plus one, builds the first day of that month and steps back one day,
 * returning the result as yyyy-MM-dd.
 */
using System;
using System.Data.OleDb;

using MelmeTro;

namespace MelmeTro.Formatters {
    public class eomonth : function, RSBFormatter {
        #region RSBFormatter Members

        public string Info() {
            string info = "<rsb:info title='EOMONTH(start_date [, month_to_add ])' desc='Returns the last day of the month that contains the specified date, with an optional offset.'>" + FSQLDATE
                        + "<input name='start_date' desc='Date expression specifying the date for which to return the last day of the month.' req=true />"
                        + "<input name='month_to_add' desc='Optional integer expression specifying the number of months to add to start_date.' />"
                        + "<output desc='The date of the last day of the month.' xs:type='date'/></rsb:info>";
            return info;
        }

        public override string Format(string[] param) {
            if (param.Length < 1)
                throw new RSBException(FormulaEngine.GeneralHelper.GetTypeName(this), "Formatter accepts at least 1 valued parameter.");

            if (param.Length > 2)
                throw new RSBException(FormulaEngine.GeneralHelper.GetTypeName(this), "Formatter accepts at most 2 valued parameter.");

            string dateStr = param[0];
            string monthsStr = "";
            if (param.Length > 1)
                monthsStr = param[1];

            int months = 0;
            // A null or empty start_date is rejected before parsing, with the same message as a
            // parse failure.
            if (dateStr == null || dateStr.Length <= 0)
                throw new RSBException(FormulaEngine.GeneralHelper.GetTypeName(this), "start_date is not a valid date.");
            FormulaEngine.FlexibleDateTime tmpDatetime;
            try {
                tmpDatetime = FormulaEngine.FlexibleDateTime.Parse(dateStr);
            } catch (Exception e) {
                throw new RSBException(FormulaEngine.GeneralHelper.GetTypeName(this), "start_date is not a valid date.");
            }

            try {
                // A null or empty month_to_add keeps the offset at 0; any other text must parse as
                // an integer.
                if (monthsStr != null && monthsStr.Length > 0) {
                    months = Int32.Parse(monthsStr);
                }
            } catch {
                throw new RSBException(FormulaEngine.GeneralHelper.GetTypeName(this), "month_to_add must be an integer value.");
            }

            // The next line reads the year and month from tmpDatetime, so this shift must take
            // effect on it. Because only the year and month are kept, the original day cannot
            // affect the result. For example, a January date with offset 1 moves to March, and one
            // day before March 1 is the last day of February.
            tmpDatetime.AddMonths(months + 1);
            FormulaEngine.FlexibleDateTime last = new FormulaEngine.FlexibleDateTime(tmpDatetime.GetYear(), tmpDatetime.GetMonth(), 1);
            // Stepping back one day from the first of the following month covers 28-, 29-, 30- and
            // 31-day months without a table of month lengths.
            last.AddDays(-1);
            string result = last.Format("yyyy-MM-dd");

            return result;
        }
        #endregion
    }
}
