/*
 * Implements DATEDIFF(datepart, startdate, enddate). Format checks for three arguments, parses
 * both dates with FlexibleDateTime and maps the datepart name to a mode number through a static
 * alias table. For the day, hour, minute, second and millisecond modes it returns
 * enddate.DifferenceIn(startdate, unit) as a string. The other recognised dateparts raise
 * RSBException, and an unknown name raises DateParseException. The static constructor fills the
 * table once, and Format only reads it.
 */
using System;

using MelmeTro;

namespace MelmeTro.Formatters {
    public class datediff2 : function, RSBFormatter {
        /// <summary>
        /// Maps lowercase datepart names and abbreviations to the mode numbers the switch in Format
        /// uses; several aliases share one mode.
        /// </summary>
        private static FormulaEngine.ObjectTable datepartModes;
        /// <summary>
        /// Runs once before first use. Among the single letters, 'y' maps to dayofyear (3), 'm' to
        /// month (2) and 'n' to minute (8), so 'y' never selects year here.
        /// </summary>
        static datediff2() {
            datepartModes = new FormulaEngine.ObjectTable();
            datepartModes.Exchange("year", 0);
            datepartModes.Exchange("yy", 0);
            datepartModes.Exchange("yyyy", 0);
            datepartModes.Exchange("quarter", 1);
            datepartModes.Exchange("qq", 1);
            datepartModes.Exchange("q", 1);
            datepartModes.Exchange("month", 2);
            datepartModes.Exchange("mm", 2);
            datepartModes.Exchange("m", 2);
            datepartModes.Exchange("dayofyear", 3);
            datepartModes.Exchange("dy", 3);
            datepartModes.Exchange("y", 3);
            datepartModes.Exchange("day", 4);
            datepartModes.Exchange("dd", 4);
            datepartModes.Exchange("d", 4);
            datepartModes.Exchange("week", 5);
            datepartModes.Exchange("wk", 5);
            datepartModes.Exchange("ww", 5);
            datepartModes.Exchange("weekday", 6);
            datepartModes.Exchange("dw", 6);
            datepartModes.Exchange("hour", 7);
            datepartModes.Exchange("hh", 7);
            datepartModes.Exchange("minute", 8);
            datepartModes.Exchange("mi", 8);
            datepartModes.Exchange("n", 8);
            datepartModes.Exchange("second", 9);
            datepartModes.Exchange("ss", 9);
            datepartModes.Exchange("s", 9);
            datepartModes.Exchange("millisecond", 10);
            datepartModes.Exchange("ms", 10);
            datepartModes.Exchange("microsecond", 11);
            datepartModes.Exchange("mcs", 11);
            datepartModes.Exchange("nanosecond", 12);
            datepartModes.Exchange("ns", 12);
        }

        #region RSBFormatter Members

        public string Info() {
            string info = "<rsb:info title='DATEDIFF ( datepart , startdate , enddate )' desc='Returns the difference (signed integer) of the specified datepart between the specified startdate and enddate.'>" + FSQLDATE
                + "<input name='datepart' desc='The part of date to which an integer number is added. The valid values(abbreviations) are day(dd, d), hour(hh), minute(mi, n), second(ss, s), millisecond(ms)' req=true/>"
                + "<input name='startdate' desc='A date expression of the start date.' req=true/>"
                + "<input name='endtdate' desc='A date expression of the end date.' req=true/>"
                + "<output desc='The difference (integer).' xs:type='int'/></rsb:info>";

            return info;
        }

        public override string Format(string[] param) {
            //param[0] equals datepart
            //param[1] equals startdate
            //param[2] equals enddate

            if (param.Length != 3)
                throw new RSBException(FormulaEngine.GeneralHelper.GetTypeName(this), "Formatter accepts 3 valued parameter.");

            // Both dates are parsed before the datepart is looked up, so a bad date is reported
            // even when the datepart is also invalid.
            FormulaEngine.FlexibleDateTime startdate;
            try {
                startdate = FormulaEngine.FlexibleDateTime.Parse(param[1]);
            } catch (Exception e) {
                // The caught exception is replaced by an RSBException that quotes the raw start
                // date text.
                throw new RSBException(FormulaEngine.GeneralHelper.GetTypeName(this), "The value is not a valid datetime string. Provided: [" + param[1] + "].");
            }

            FormulaEngine.FlexibleDateTime enddate;
            try {
                enddate = FormulaEngine.FlexibleDateTime.Parse(param[2]);
            } catch (Exception e) {
                throw new RSBException(FormulaEngine.GeneralHelper.GetTypeName(this), "The value is not a valid datetime string. Provided: [" + param[2] + "].");
            }

            // A null datepart becomes the empty string, which is not in the table, so it reaches
            // the default case. Lowercasing makes the lookup case-insensitive; for example, 'DD'
            // finds mode 4.
            string datepartStr = param[0] == null ? "" : param[0].ToLower();
            // -1 marks a name that is absent from the table and selects the default branch.
            int mode = -1;
            if (datepartModes.ContainsKey(datepartStr))
                mode = (int)datepartModes.Lookup(datepartStr);

            string result;

            // Only modes 4, 7, 8, 9 and 10 produce a result, each passing its own unit code (0 to
            // 4) to DifferenceIn. Every other mode throws, so result is assigned on each path that
            // reaches the return.
            switch (mode) {
            case 0:
                //year ---------------------------------------------
                throw new RSBException("datediff", "Year is not yet supported.");
            case 1:
                //quarter ---------------------------------------------
                throw new RSBException("datediff", "Quarter is not yet supported.");
            case 2:
                //month ---------------------------------------------
                throw new RSBException("datediff", "Month is not yet supported.");
            case 3:
                //dayofyear ---------------------------------------------
                throw new RSBException("datediff", "Dayofyear is not yet supported.");
            case 4:
                //day ---------------------------------------------
                result = "" + enddate.DifferenceIn(startdate, 0);
                break;
            case 5:
                //week ---------------------------------------------
                throw new RSBException("datediff", "Week is not yet supported.");
            case 6:
                //weekday ---------------------------------------------
                throw new RSBException("datediff", "Weekday is not yet supported.");
            case 7:
                //hour ---------------------------------------------
                result = "" + enddate.DifferenceIn(startdate, 1);
                break;
            case 8:
                //minute ---------------------------------------------
                result = "" + enddate.DifferenceIn(startdate, 2);
                break;
            case 9:
                //second ---------------------------------------------
                result = "" + enddate.DifferenceIn(startdate, 3);
                break;
            case 10:
                //millisecond ---------------------------------------------
                result = "" + enddate.DifferenceIn(startdate, 4);
                break;
            case 11:
                //microsecond ---------------------------------------------
                throw new RSBException("datediff", "Microsecond is not yet supported.");
            case 12:
                //nanosecond ---------------------------------------------
                throw new RSBException("datediff", "Nanosecond is not yet supported.");
            default:
                // An unknown datepart raises DateParseException rather than RSBException, quoting
                // the lowercased name.
                throw new FormulaEngine.DateParseException("Invalid datepart string. [" + datepartStr + "].");
            }

            return result;
        }

        #endregion
    }
}
