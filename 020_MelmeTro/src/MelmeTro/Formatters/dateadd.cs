/*
 * Parses a date from the attribute value, shifts it by a signed number of one named unit, and
 * returns it formatted. Parameters are positional with a default of one minute, and the output
 * format falls back to the input format so a shifted date keeps the shape it was parsed from. Any
 * failure, including an unknown unit, reaches the caller as an RSBException tagged with the class
 * name.
 */
using System;
namespace MelmeTro.Formatters
{
    public class dateadd : SingleValueNotNullFormatter, RSBFormatter
    {
        public  string Info()
        {
            string strInfo = "<mirorel:info title='[rss:attr | "+GetType().Name+"([interval][, integer_value][, outputformat][, inputformat])]' desc='Returns a string value of the datetime that results from adding the specified number interval (a signed integer) to the specified date part of the date.'>";
            strInfo += FDATENS;
            strInfo += "<input name='interval' desc='The optional interval you want to add.  Specify year, month, day, hour, minute, second, or millisecond.' default='Minute' values='Year,Month,Day,Hour,Minute,Second,Millisecond'/>";
            strInfo += "<input name='value' desc='The optional number of intervals you want to add. Can either be positive for dates in the future or negative for dates in the past.' default='1'/>";
            strInfo += "<input name='outputformat' desc='The optional output format specifier. Valid specifiers include d(short date pattern), D(long date pattern), f(long date/short time pattern), F(long date/time pattern), g(general short date/time pattern), G(general short date/long time pattern), r or R(RFC1123 pattern), s(sortable date/time pattern), t(short time pattern), T(long time pattern), file(Windows file time), MM/dd/yy, etc.' />";
            strInfo += "<input name='inputformat' desc='The optional input format specifier. Default is autodetected.'/>";
            strInfo += "<output desc='String representation of the modified date and time.'/>";
            strInfo += "</mirorel:info>";
            return strInfo;
        }

        public override	string Format(string aval, string[] param)
        {
            try
            {
                string interval = "Minute";
                int value = 1;
                string outputformat = null;
                string inputformat = null;
                if (param != null)
                {
                    // GetParamString supplies Minute as the fallback interval, matching the
                    // default above.
                    if (param.Length > 0)
                        interval = GetParamString(param[0], "Minute");
                    // The count is read by GetParamInt32 with 1 as the fallback.
                    if (param.Length > 1)
                        value = GetParamInt32(param[1], 1);
                    if (param.Length > 2)
                        outputformat = param[2];
                    if (param.Length > 3)
                        inputformat = param[3];
                    // An omitted or empty output format is replaced by the input format, which may
                    // itself be null.
                    if (String.IsNullOrEmpty(outputformat))
                        outputformat = inputformat;
                }

                // The current time is passed to ParseDate as its fallback value.
                core.RSBDateTime retval = ParseDate(aval, core.RSBDateTime.Now(), inputformat);

                // The unit name is lowercased before matching, so "Day", "DAY" and "day" all
                // select AddDays; for example interval day with value -2 calls AddDays(-2).
                interval = interval.ToLower();
                if (interval.Equals("year"))
                    retval.AddYears(value);
                else if (interval.Equals("month"))
                    retval.AddMonths(value);
                else if (interval.Equals("day"))
                    retval.AddDays(value);
                else if (interval.Equals("hour"))
                    retval.AddHours(value);
                else if (interval.Equals("minute"))
                    retval.AddMinutes(value);
                else if (interval.Equals("second"))
                    retval.AddSeconds(value);
                else if (interval.Equals("millisecond"))
                    retval.AddMilliseconds(value);
                else
                    throw new RSBException(GetType().Name, "Wrong interval specified.");

                // A null format leaves the output to ToString's own default.
                return retval.ToString(outputformat);

            }
            catch (Exception e)
            {
                // The RSBException thrown for an unknown interval is caught here too and rewrapped
                // with the same class name and message.
                throw new RSBException(GetType().Name, e.Message);
            }
        }
    }
}
