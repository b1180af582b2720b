/*
 * Implements DATEFROMPARTS(year, month, day): Format parses three integer arguments, builds a
 * FlexibleDateTime from them and returns its short date form.
 */
using System;

using MelmeTro;

namespace MelmeTro.Formatters {
    public class datefromparts : function, RSBFormatter {
        #region RSBFormatter Members

        public string Info() {
            string info = "<rsb:info title='DATEFROMPARTS(year, month, day)' desc='Returns a date value for the specified year, month, and day.'>" + FSQLDATE
                + "<input name='year' desc='Integer expression specifying a year' req='true'/>"
                + "<input name='month' desc='Integer expression specifying a month, from 1 to 12.' req='true'/>"
                + "<input name='day' desc='Integer expression specifying a day.' req='true'/>"
                + "<output desc='A date value for the specified year, month, and day.' xs:type='datetime'/></rsb:info>";

            return info;
        }

        public override string Format(string[] param) {
            // Arrays of 1 or 2 elements pass this check. The missing element is then indexed
            // inside the try block for month or day, so the exception comes out as the 'Month is
            // not a valid value' or 'Day is not a valid value' error.
            if (param.Length < 1 || param.Length > 3)
                throw new RSBException(FormulaEngine.GeneralHelper.GetTypeName(this), "Formatter accepts 3 valued parameter.");

            int year;
            try {
                // Int32.Parse throws on null, empty, non-numeric or overflowing text, and each
                // case becomes the same RSBException for that part.
                year = Int32.Parse(param[0]);
            } catch (Exception e) {
                throw new RSBException(FormulaEngine.GeneralHelper.GetTypeName(this), "Year is not a valid value.");
            }

            int month;
            try {
                month = Int32.Parse(param[1]);
            } catch (Exception e) {
                throw new RSBException(FormulaEngine.GeneralHelper.GetTypeName(this), "Month is not a valid value.");
            }

            int day;
            try {
                day = Int32.Parse(param[2]);
            } catch (Exception e) {
                throw new RSBException(FormulaEngine.GeneralHelper.GetTypeName(this), "Day is not a valid value.");
            }

            // Whether the three numbers form a real date is left to the FlexibleDateTime
            // constructor; this method checks no ranges.
            string result = new FormulaEngine.FlexibleDateTime(year, month, day).FormatShortDate();

            return result;
        }

        #endregion
    }
}
