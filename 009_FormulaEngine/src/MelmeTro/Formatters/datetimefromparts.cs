/*
 * Implements DATETIMEFROMPARTS with seven integer arguments. Format parses year, month, day, hour,
 * minute, seconds and milliseconds one by one, builds a FlexibleDateTime from all seven and
 * returns it formatted as yyyy-MM-dd HH:mm:ss.fff. Parse failures are reported per part, and range
 * checks are left to the FlexibleDateTime constructor.
 */
using System;

using MelmeTro;

namespace MelmeTro.Formatters {
    public class datetimefromparts : function, RSBFormatter {
        #region RSBFormatter Members

        public string Info() {
            string info = "<rsb:info title='DATETIMEFROMPARTS(year, month, day, hour, minute, seconds, milliseconds)' desc='Returns a date value for the specified year, month, and day.'>" + FSQLDATE
                + "<input name='year' desc='Integer expression specifying a year' req=true/>"
                + "<input name='month' desc='Integer expression specifying a month, from 1 to 12.' req=true/>"
                + "<input name='day' desc='Integer expression specifying a day.' req=true/>"
                + "<input name='hour' desc='Integer expression specifying hours.' req=true/>"
                + "<input name='minute' desc='Integer expression specifying minutes.' req=true/>"
                + "<input name='seconds' desc='Integer expression specifying seconds.' req=true/>"
                + "<input name='milliseconds' desc='Integer expression specifying milliseconds.' req=true/>"
                + "<output desc='A date value for the specified date and time.' xs:type='datetime'/></rsb:info>";

            return info;
        }

        public override string Format(string[] param) {
            // Requires exactly seven arguments, so a shorter array is rejected here before any
            // element is indexed, unlike in datefromparts.
            if (param.Length != 7)
                throw new RSBException(FormulaEngine.GeneralHelper.GetTypeName(this), "Formatter accepts 7 valued parameter.");

            int year;
            try {
                // Int32.Parse rejects null, empty, non-integer and overflowing text alike, and
                // each failure maps to this part's message.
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

            int milliseconds;
            try {
                // Milliseconds go into the constructor and so help build the date, unlike the
                // fraction in datetime2fromparts, which is only appended as text.
                milliseconds = Int32.Parse(param[6]);
            } catch (Exception e) {
                throw new RSBException(FormulaEngine.GeneralHelper.GetTypeName(this), "Milliseconds is not a valid value.");
            }

            // The pattern asks for three fractional digits after the seconds.
            string result = new FormulaEngine.FlexibleDateTime(year, month, day, hour, minute, seconds, milliseconds).Format("yyyy-MM-dd HH:mm:ss.fff");

            return result;
        }

        #endregion
    }
}
