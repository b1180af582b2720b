/*
 * Implements DATENAME(datepart, date). Format validates two arguments, parses the date with
 * FlexibleDateTime, looks up the lowercased datepart in a static alias table and switches on the
 * resulting mode to build a string. Most modes return a number, while month and weekday go through
 * FlexibleDateTime.Format with the MMMM and dddd patterns. tzoffset is recognised but throws, and
 * any name not in the table raises DateParseException.
 */
using System;
using System.Globalization;

using MelmeTro;

namespace MelmeTro.Formatters {
    public class datename : function, RSBFormatter {
        /// <summary>
        /// Holds the same alias-to-mode mapping as datepart except for the iso_week names; it is
        /// filled once by the static constructor.
        /// </summary>
        private static FormulaEngine.ObjectTable datepartModes;
        static datename() {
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
            datepartModes.Exchange("tzoffset", 13);
            datepartModes.Exchange("tz", 13);
        }

        #region RSBFormatter Members

        public string Info() {
            string info = "<rsb:info title='DATENAME(datepart , date)' desc='Returns a character string that represents the specified datepart of the specified date.'>" + FSQLDATE
                + "<input name='datepart' desc='The part of the date to return. The valid values(abbreviations) are year(yy, yyyy), quarter(qq, q), month(mm, m), dayofyear(dy, y), day(dd, d), week(wk, ww), weekday(dw), hour(hh), minute(mi, n), second(ss, s), millisecond(ms), microsecond(mcs), nanosecond(ns), TZoffset(tz).' req='true'/>"
                + "<input name='date' desc='A date expression.' req='true'/>"
                + "<output desc='A string that represents the specified datepart of the specified date.' /></rsb:info>";

            return info;
        }

        public override string Format(string[] param) {
            if (param.Length != 2)
                throw new RSBException(FormulaEngine.GeneralHelper.GetTypeName(this), "Formatter accepts 2 valued parameter.");

            // This is checked before the date is parsed, so a missing datepart is reported first;
            // an empty string is rejected the same way as null.
            if (param[0] == null || param[0].Length <= 0) {
                throw new RSBException(FormulaEngine.GeneralHelper.GetTypeName(this), "The datepart can not be null.");
            }

            string dateStr = param[1];
            FormulaEngine.FlexibleDateTime tmpDatetime;
            try {
                // Any parse failure becomes a single RSBException whose message does not include
                // the input value.
                tmpDatetime = FormulaEngine.FlexibleDateTime.Parse(dateStr);
            } catch (Exception e) {
                throw new RSBException(FormulaEngine.GeneralHelper.GetTypeName(this), "The value is not a valid datetime string.");
            }

            int mode = -1;
            // ToLower is applied both for the check and for the lookup, which makes datepart names
            // case-insensitive.
            if (datepartModes.ContainsKey(param[0].ToLower()))
                mode = (int)datepartModes.Lookup(param[0].ToLower());

            string result;

            switch (mode) {
            case 0:
                //year ---------------------------------------------
                result = "" + tmpDatetime.GetYear();
                break;
            case 1:
                //quarter ---------------------------------------------
                result = "" + ((tmpDatetime.GetMonth() - 1) / 3 + 1);
                break;
            case 2:
                //month ---------------------------------------------
                result = tmpDatetime.Format("MMMM");
                break;
            case 3:
                //dayofyear ---------------------------------------------
                result = "" + tmpDatetime.GetDayOfYear();
                break;
            case 4:
                //day ---------------------------------------------
                result = "" + tmpDatetime.GetDay();
                break;
            case 5:
                //week ---------------------------------------------
                result = "" + new GregorianCalendar().GetWeekOfYear(tmpDatetime.GetDateTime(),
                                                       CalendarWeekRule.FirstDay,
                                                       DayOfWeek.Sunday);
                break;
            case 6:
                //weekday ---------------------------------------------
                result = tmpDatetime.Format("dddd");
                break;
            case 7:
                //hour ---------------------------------------------
                result = "" + tmpDatetime.GetHour();
                break;
            case 8:
                //minute ---------------------------------------------
                result = "" + tmpDatetime.GetMinute();
                break;
            case 9:
                //second ---------------------------------------------
                result = "" + tmpDatetime.GetSecond();
                break;
            case 10:
                //millisecond ---------------------------------------------
                result = "" + tmpDatetime.GetMillisecond();
                break;
            case 11:
                //microsecond ---------------------------------------------
                result = "" + (tmpDatetime.GetTicks() % 10000000 / 10);
                break;
            case 12:
                //nanosecond ---------------------------------------------
                result = "" + (tmpDatetime.GetTicks() % 10000000 * 100);
                break;
            case 13:
                //tzoffset ---------------------------------------------
                throw new RSBException(FormulaEngine.GeneralHelper.GetTypeName(this), "The is not yet supported.");
            default:
                throw new FormulaEngine.DateParseException("Invalid datepart string.");
            }

            return result;
        }

        #endregion
    }
}
