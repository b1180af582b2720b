/*
 * Implements DATETIME2FROMPARTS with eight integer arguments. Format parses each argument with its
 * own error message, builds a FlexibleDateTime from the first six and formats it as yyyy-MM-dd
 * HH:mm:ss. It then appends the fractions value as text, padded or cut to precision digits. The
 * fraction never goes into the FlexibleDateTime, so it plays no part in building or validating the
 * date.
 */
using System;

using MelmeTro;

namespace MelmeTro.Formatters {
    public class datetime2fromparts : function, RSBFormatter {
        #region RSBFormatter Members

        public string Info() {
            string info = "<rsb:info title='DATETIME2FROMPARTS(year, month, day, hour, minute, seconds, fractions, precision)' desc='Returns a date value for the specified year, month, and day.'>" + FSQLDATE
                + "<input name='year' desc='Integer expression specifying a year' req=true/>"
                + "<input name='month' desc='Integer expression specifying a month, from 1 to 12.' req=true/>"
                + "<input name='day' desc='Integer expression specifying a day.' req=true/>"
                + "<input name='hour' desc='Integer expression specifying hours.' req=true/>"
                + "<input name='minute' desc='Integer expression specifying minutes.' req=true/>"
                + "<input name='seconds' desc='Integer expression specifying seconds.' req=true/>"
                + "<input name='fractions' desc='Integer expression specifying fraction of a second.' req=true/>"
                + "<input name='precision' desc='Integer expression specifying precision of the fraction.' req=true/>"
                + "<output desc='a date value for the specified date and time and with the specified precision.' xs:type='datetime'/></rsb:info>";

            return info;
        }

        public override string Format(string[] param) {
            if (param.Length != 8)
                throw new RSBException(FormulaEngine.GeneralHelper.GetTypeName(this), "Formatter accepts 8 valued parameter.");

            int year;
            // Each Int32.Parse has its own try block, so the error names the part that failed;
            // null, empty, non-numeric and overflowing text all fail.
            try {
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

            int hour;
            try {
                hour = Int32.Parse(param[3]);
            } catch (Exception e) {
                throw new RSBException(FormulaEngine.GeneralHelper.GetTypeName(this), "Hour is not a valid value.");
            }

            int minute;
            try {
                minute = Int32.Parse(param[4]);
            } catch (Exception e) {
                throw new RSBException(FormulaEngine.GeneralHelper.GetTypeName(this), "Minute is not a valid value.");
            }

            int seconds;
            try {
                seconds = Int32.Parse(param[5]);
            } catch (Exception e) {
                throw new RSBException(FormulaEngine.GeneralHelper.GetTypeName(this), "Seconds is not a valid value.");
            }

            int fractions;
            try {
                fractions = Int32.Parse(param[6]);
            } catch (Exception e) {
                throw new RSBException(FormulaEngine.GeneralHelper.GetTypeName(this), "Fractions is not a valid value.");
            }

            int precision;
            try {
                precision = Int32.Parse(param[7]);
            } catch (Exception e) {
                throw new RSBException(FormulaEngine.GeneralHelper.GetTypeName(this), "Precision is not a valid value.");
            }

            // Produces text down to whole seconds only; the fraction is added separately below.
            string result = new FormulaEngine.FlexibleDateTime(year, month, day, hour, minute, seconds).Format("yyyy-MM-dd HH:mm:ss");

            // The decimal text of fractions is what gets padded or cut; its digits are never
            // rescaled.
            string fractionStr = "" + fractions;
            // When the text is shorter than precision, zeros are added on the left; for example,
            // fractions 5 with precision 3 gives '005'.
            if (precision > fractionStr.Length) {
                for (int i = precision - fractionStr.Length; i > 0; i--) {
                    fractionStr = "0" + fractionStr;
                }
            } else {
                // Zero or negative precision drops the fraction completely, even for fractions 0,
                // whose text is '0'.
                if (precision <= 0) {
                    fractionStr = "";
                } else {
                    // When the text is at least precision characters long, the leading precision
                    // characters are kept; for example, fractions 12345 with precision 3 gives
                    // '123'.
                    fractionStr = fractionStr.Substring(0, precision);
                }
            }
            // The dot is added only when some fraction text remains, so precision 0 yields plain
            // yyyy-MM-dd HH:mm:ss.
            if (fractionStr.Length > 0) {
                result = result + "." + fractionStr;
            }

            return result;
        }

        #endregion
    }
}
