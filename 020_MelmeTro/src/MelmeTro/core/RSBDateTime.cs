using System;
using System.Globalization;

using MelmeTro.core.j2cs;

namespace MelmeTro.core {
    public partial class RSBDateTime {
        /// <summary>
        /// Interval codes accepted by Between; any other value makes it throw.
        /// </summary>
        public const int DAY = 0;
        public const int HOUR = 1;
        public const int MINUTE = 2;
        public const int SECOND = 3;
        public const int MILLISECOND = 4;

        /// <summary>
        /// The trailing K makes ToString route this format through the universal-time branch, so
        /// the parameterless ToString always prints UTC with its offset marker.
        /// </summary>
        private static String defaultFormat = "yyyy-MM-dd'T'HH:mm:ss.FFFK";

        /// <summary>
        /// Fallback layouts Parse tries in order after the general invariant parse fails; the first
        /// that parses exactly wins, so put more specific layouts ahead of looser ones. Repeated
        /// entries only cost another failed attempt.
        /// </summary>
        protected internal static String[] possibleDateFormats = {
            "ddd, dd MMM yyyy hh:mm:ss zzz",
            "ddd, dd MMM yyyy hh:mm:ss z",
            "ddd, dd MMM yyyy h:mm:ss zzz",
            "ddd, dd MMM yyyy h:mm:ss z",
            "ddd, dd MMM yyyy HH:mm:ss.FFFK",
            "ddd, dd MMM yyyy hh:mm:ss.FFFK",
            "ddd, dd MMM yyyy h:mm:ss .FFFK",
            "dddd, MMMM dd, yyyy hh:mm:ss",
            "dddd, MMMM dd, yyyy h:mm:ss",
            "MM/dd/yyyy HH:mm:ss",
            "MM/dd/yy HH:mm:ss",
            "MMM d, yyyy HH:mm:ss",
            "MMMM d, yyyy HH:mm:ss",
            "yyyy-MM-dd'T'HH:mm:ss.FFFK",
            "yyyy'-'MM'-'dd'T'HH':'mm':'ss'.'FFF",
            "ddd, dd MMM yyyy hh:mm:ss zzz",
            "ddd, dd MMM yyyy hh:mm:ss",
            "ddd, dd MMM yyyy hh:mm:ssZ",
            "ddd, dd MMM yyyy hh:mm:ss z",
            "ddd, dd MMM yyyy h:mm:ss zzz",
            "ddd, dd MMM yyyy h:mm:ss",
            "ddd, dd MMM yyyy h:mm:ssZ",
            "ddd, dd MMM yyyy h:mm:ss z",
            "dddd, MMMM dd, yyyy hh:mm:ss",
            "dddd, MMMM dd, yyyy h:mm:ss",
            "MM/dd/yyyy HH:mm:ss",
            "MM/dd/yy HH:mm:ss",
            "MMM d, yyyy HH:mm:ss",
            "MMMM d, yyyy HH:mm:ss",
            "yyyy-MM-dd'T'HH:mm:ssK",
            "yyyy-MM-dd'T'HH:mm:ss.FFFK",
            "yyyy'-'MM'-'dd'T'HH':'mm':'ss'.'FFF",
            "ddd, dd MMM yyyy hh:mm:ss zzz",
            "ddd, dd MMM yyyy hh:mm:ss",
            "ddd, dd MMM yyyy hh:mm:ssZ",
            "ddd, dd MMM yyyy hh:mm:ss z",
            "ddd, dd MMM yyyy h:mm:ss zzz",
            "ddd, dd MMM yyyy h:mm:ss",
            "ddd, dd MMM yyyy h:mm:ssZ",
            "ddd, dd MMM yyyy h:mm:ss z",
            "dddd, MMMM dd, yyyy hh:mm:ss",
            "dddd, MMMM dd, yyyy h:mm:ss",
            "MM/dd/yyyy HH:mm:ss",
            "MM/dd/yy HH:mm:ss",
            "MMM d, yyyy HH:mm:ss",
            "MMMM d, yyyy HH:mm:ss",
            "yyyy-MM-dd'T'HH:mm:ss",
            "yyyy-MM-dd'T'HH:mm:ss.FFF"
                                         };

        /**
         * Create RBSDateTime object from the current date/time
         */
        private DateTime dateTime;

        /// <summary>
        /// Local wall-clock time; its Kind is Local, so later UTC conversions shift it by the
        /// machine offset.
        /// </summary>
        public RSBDateTime() {
            dateTime = DateTime.Now;
        }

        public RSBDateTime(long ticks)
            : this(ticks, false) {
        }

        /// <summary>
        /// When isFileTime is true, ticks are Windows file time, which counts 100 ns units from
        /// 1601. FromFileTime yields local time, so it is turned back into UTC and stored with Kind
        /// Utc. Otherwise ticks are DateTime ticks counted from year 1, with Kind Unspecified.
        /// </summary>
        public RSBDateTime(long ticks, bool isFileTime) {
            if (isFileTime) {
                DateTime fileTime = DateTime.FromFileTime(ticks);
                dateTime = fileTime.ToUniversalTime();
            } else {
                dateTime = new DateTime(ticks);
            }
        }

        public RSBDateTime(DateTime d) {
            this.dateTime = d;
        }

        /// <summary>
        /// Midnight of that day, Kind Unspecified; out-of-range parts make DateTime throw.
        /// </summary>
        public RSBDateTime(int year, int month, int dayOfMonth) {

            dateTime = new DateTime(year, month, dayOfMonth);
        }

        public RSBDateTime(int year, int month, int dayOfMonth, int hourOfDay, int minute, int second) {
            dateTime = new DateTime(year, month, dayOfMonth, hourOfDay, minute, second);
        }

        /// <summary>
        /// Parses a string into a RSBDateTime object.
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        public static RSBDateTime Parse(String s) {
            return Parse(s, false);
        }


        /// <summary>
        /// Parses a string into a RSBDateTime object.
        /// </summary>
        /// <param name="s"></param>
        /// <param name="useGMT"></param>
        /// <returns></returns>
        public static RSBDateTime Parse(String s, bool useGMT) {
            // Null or empty input returns the current time rather than failing.
            long fileFormat;

            if (Utilities.IsNullOrEmpty(s)) {
                return Now();
            }

            RSBDateTime ret = null;

            // The order matters. The general invariant parse goes first, then numeric file times,
            // then each fixed layout. A numeric string that DateTime.Parse accepts never reaches
            // the file-time path.
            try {
                // AssumeUniversal only affects strings without their own offset; the result is
                // converted to local time.
                if (useGMT) {
                    ret = new RSBDateTime(DateTime.Parse(s, DateTimeFormatInfo.InvariantInfo, DateTimeStyles.AssumeUniversal));
                } else {
                    ret = new RSBDateTime(DateTime.Parse(s, DateTimeFormatInfo.InvariantInfo));
                }
            } catch (Exception) {
                try {
                    // Only positive numbers are taken as file times; zero, negatives and values
                    // GetValueAsLong cannot read (it returns -1) fall through to the layout list.
                    if (Utilities.IsNumeric(s)) {
                        fileFormat = Utilities.GetValueAsLong(s, -1);
                        if (fileFormat > 0) {
                            ret = new RSBDateTime(fileFormat, true);
                            return ret;
                        }
                    }
                } catch (Exception) {
                }

                // A failing layout moves on to the next; only when every layout fails is an
                // exception raised.
                for (int i = 0; i < possibleDateFormats.Length; i++) {
                    try {
                        ret = Parse(s, possibleDateFormats[i], useGMT);
                        return ret;
                    } catch (RSBException) {
                    }
                }

                throw new RSBOperationException("Unable to parse datetime: " + s + " time [0]");
            }

            return ret;
        }

        /// <summary>
        /// Parses a string into a RSBDateTime object using the given format.
        /// </summary>
        /// <param name="s"></param>
        /// <param name="format"></param>
        /// <returns></returns>
        public static RSBDateTime Parse(String s, String format) {
            return Parse(s, format, false);
        }

        /// <summary>
        /// An empty format falls back to the multi-layout Parse above, so this overload never fails
        /// just because no format was given.
        /// </summary>
        public static RSBDateTime Parse(String s, String format, bool useGMT) {
            if (Utilities.IsNullOrEmpty(format))
                return Parse(s, useGMT);

            RSBDateTime ret = null;

            try {
                // Whitespace is trimmed and some trailing offset suffixes are rewritten before the
                // exact parse, so the format must match the rewritten text, not the raw input.
                s = trimTrailingZ(s);
                if (useGMT) {
                    ret = new RSBDateTime(DateTime.ParseExact(s, format, DateTimeFormatInfo.InvariantInfo, DateTimeStyles.AssumeUniversal));
                } else {
                    ret = new RSBDateTime(DateTime.ParseExact(s, format, DateTimeFormatInfo.InvariantInfo));
                }
            } catch (Exception) {
                throw new RSBOperationException("Unable to parse datetime: " + s + " time [1]");
            }

            return ret;
        }

        /// <summary>
        /// Create RSBDateTime from current datetime
        /// </summary>
        /// <returns></returns>
        public static RSBDateTime Now() {
            RSBDateTime now = new RSBDateTime();
            return now;
        }

        /// <summary>
        /// Returns true if the given year is a leap year. During normal years, February
        /// normally contains 28 days. During leap years, February 29 days. This method is
        /// useful when determining if the year needs to be adjusted due to the Add method
        /// </summary>
        /// <param name="year">year to check for the leap year. This year must fall between 1 and 9999.</param>
        /// <exception cref="RSBOperationException">if year is not in the range 1..9999 (inclusive). </exception>
        public static bool IsLeapYear(int year) {
            // The range is checked here, so callers get RSBOperationException instead of the
            // framework's argument exception.
            if (year < 1 || year > 9999)
                throw new RSBOperationException("year must fall between 1 and 9999");

            return DateTime.IsLeapYear(year);
        }

        /// <summary>
        /// Adds the given amount of days to the current date.
        /// </summary>
        public void AddDays(int days) {
            // DateTime is immutable, so each Add replaces the stored value; results past year 9999
            // or before year 1 throw.
            dateTime = dateTime.AddDays(days);
        }

        /// <summary>
        /// Adds the given amount of hours to the current date.
        /// </summary>
        public void AddHours(int hours) {
            dateTime = dateTime.AddHours(hours);
        }

        /// <summary>
        /// Adds the given amount of milliseconds to the current date.
        /// </summary>
        public void AddMilliseconds(int milliseconds) {
            dateTime = dateTime.AddMilliseconds(milliseconds);
        }

        /// <summary>
        /// Adds the given amount of minutes to the current date.
        /// </summary>
        public void AddMinutes(int minutes) {
            dateTime = dateTime.AddMinutes(minutes);
        }

        /// <summary>
        /// Adds the given amount of months to the current date.
        /// </summary>
        public void AddMonths(int months) {
            // Month arithmetic clamps to the last valid day, e.g. Jan 31 plus 1 month gives Feb 28
            // or 29.
            dateTime = dateTime.AddMonths(months);
        }

        /// <summary>
        /// Adds the given amount of seconds to the current date.
        /// </summary>
        public void AddSeconds(int seconds) {
            dateTime = dateTime.AddSeconds(seconds);
        }

        /// <summary>
        /// Adds the given amount of years to the current date.
        /// </summary>
        public void AddYears(int years) {
            dateTime = dateTime.AddYears(years);
        }

        /// <summary>
        /// Compares this RBSDateTime object to another object
        /// </summary>
        public int CompareTo(RSBDateTime rsbDateTime) {
            // Compares ticks only; Kind is ignored, so a local and a UTC value with the same clock
            // reading compare as equal. A null argument throws.
            return dateTime.CompareTo(rsbDateTime.dateTime);
        }

        /// <summary>
        /// Verifies this RSBDateTime equality with another
        /// </summary>
        public bool Equals(RSBDateTime rsbDateTime) {
            // Like CompareTo, this compares ticks and ignores Kind.
            return dateTime.Equals(rsbDateTime.dateTime);
        }


        /// <summary>
        /// Returns the number of specified intervals between the current date and a
        /// given date.
        ///
        /// The difference MUST be calculated by subtracting given value from the value
        /// in this object. The amount is truncated to the number of whole units in the difference.
        /// For example, if the given date is at least 2 day 2 minutes after (Date
        /// of 2001-01-04 02:03:05.000), then calling between (Date of 2001-01-01 01:01:01.000, 
        /// DAY) returns 3.
        /// </summary>
        public long Between(RSBDateTime rsbDateTime, int interval) {
            long ret;

            // This value minus the argument, so the result is negative when the argument is later.
            TimeSpan ts = dateTime.Subtract(rsbDateTime.dateTime);

            switch (interval) {
                case HOUR:
                    // The long cast truncates toward zero: 1.9 hours gives 1 and -1.9 gives -1.
                    ret = (long)ts.TotalHours;
                    break;
                case DAY:
                    ret = (long)ts.TotalDays;
                    break;
                case MINUTE:
                    ret = (long)ts.TotalMinutes;
                    break;
                case SECOND:
                    ret = (long)ts.TotalSeconds;
                    break;
                case MILLISECOND:
                    ret = (long)ts.TotalMilliseconds;
                    break;
                default:
                    throw new RSBOperationException("Interval not recognized");
            }

            return ret;
        }

        /// <summary>
        /// Formats the given date using the given format to produce a date string representing the
        /// date.
        /// 
        /// The given format MUST be a .NET custom date and time format. The format defines the representation
        /// of the date and time. For example:
        /// 
        ///    2010-11-18 02:03:05 with format "yyyy-MM-dd hh:mm:ss" returns "2010-11-18 02:03:05"
        ///    2010-11-18 02:03:05 with format "M/d/yyyy h:mm" returns "11/18/2010 2:03"
        ///
        /// If the format supplied is null or empty, the default format is used.
        /// </summary>
        public String ToString(String format) {
            return ToString(format, false);
        }

        /// <summary>
        /// Formats the given date using the given format to produce a date string representing the
        /// date.
        /// 
        /// The given format MUST be a .NET custom date and time format. The format defines the representation
        /// of the date and time. For example:
        /// 
        ///    2010-11-18 02:03:05 with format "yyyy-MM-dd hh:mm:ss" returns "2010-11-18 02:03:05"
        ///    2010-11-18 02:03:05 with format "M/d/yyyy h:mm" returns "11/18/2010 2:03"
        ///
        /// If the format supplied is null or empty, the default format is used.
        /// </summary>
        public String ToString(String format, bool useGMT) {
            String ret;

            if (Utilities.IsNullOrEmpty(format))
                format = defaultFormat;

            // Any format containing "filetime" in any case returns the UTC file-time number as
            // text and ignores every other character of the format.
            if (format.ToLower().Contains("filetime")) {
                DateTime utc = dateTime.ToUniversalTime();

                ret = Utilities.ToString(utc.ToFileTimeUtc());
            } else if (format.ToLower().Contains("z") || format.Contains("K") || useGMT) {
                DateTime utc = dateTime.ToUniversalTime();

                // Formatting uses the current culture, not the invariant culture used for parsing,
                // so month and day names can vary by machine.
                ret = utc.ToString(format);
            } else
                ret = dateTime.ToString(format);

            return ret;
        }

        /// <summary>
        /// Returns a "human readable" format of the full date
        /// </summary>
        public override String ToString() {
            return ToString(defaultFormat);
        }

        /// <summary>
        /// Returns a "human readable" format of the date, e.g. 2010-11-18
        /// </summary>
        public String ToLongDate() {
            return ToString("yyyy-MM-dd");
        }

        /// <summary>
        /// Returns a "human readable" format of the date, e.g. 11/18/2010
        /// </summary>
        public String ToShortDate() {
            return ToString("M/d/yyyy");
        }

        /// <summary>
        /// Returns a "human readable" format of the time, HH:MM:SS
        /// </summary>
        public String ToLongTime() {
            return ToString("HH:mm:ss");
        }

        /// <summary>
        /// Returns a "human readable" format of the time HH:MM
        /// </summary>
        public String ToShortTime() {
            return ToString("H:mm");
        }

        /// <summary>
        /// Returns date and time in ticks
        /// </summary>
        public long GetTicks() {
            return dateTime.Ticks;
        }

        /// <summary>
        /// Returns year
        /// </summary>
        public int GetYear() {
            return dateTime.Year;
        }

        /// <summary>
        /// Returns a number of month, starting at 1 for January
        /// </summary>
        public int GetMonth() {
            return dateTime.Month;
        } // the month of the date.

        /// <summary>
        /// Returns day
        /// </summary>
        public int GetDay() {
            return dateTime.Day;
        }

        /// <summary>
        /// Returns a number of weekday, starting at 0 for Sunday
        /// </summary>
        public int GetDayOfWeek() {
            return (int)dateTime.DayOfWeek;
        }

        public int GetDayOfYear() {
            return dateTime.DayOfYear;
        }

        /// <summary>
        /// hour, using a 24-hour clock
        /// </summary>
        public int GetHour() {
            return dateTime.Hour;
        }

        /// <summary>
        /// Returns minute 
        /// </summary>
        public int GetMinute() {
            return dateTime.Minute;
        }

        /// <summary>
        /// Returns seconds
        /// </summary>
        public int GetSecond() {
            return dateTime.Second;
        }

        /// <summary>
        /// Returns milliseconds
        /// </summary>
        public int GetMillisecond() {
            return dateTime.Millisecond;
        }

        /// <summary>
        /// Returns null or empty input unchanged. Other input is trimmed, and then a trailing Z or
        /// one of the listed negative offsets has its suffix rebuilt. Only the first matching
        /// suffix is handled.
        /// </summary>
        private static String trimTrailingZ(String s) {
            String ret = s;

            if (Utilities.IsNullOrEmpty(s))
                return ret;

            s = s.Trim();
            ret = s;

            if (s.EndsWith("Z", StringComparison.OrdinalIgnoreCase)) {
                ret = s.Substring(0, s.Length - 1) + "+00:00";
                return ret;
            }

            if (s.EndsWith("-05:00", StringComparison.OrdinalIgnoreCase)) {
                ret = s.Substring(0, ret.LastIndexOf("-05:00")) + "-05:00";
                return ret;
            }

            if (s.EndsWith("-04:00", StringComparison.OrdinalIgnoreCase)) {
                ret = s.Substring(0, ret.LastIndexOf("-04:00")) + "-04:00";
                return ret;
            }

            if (s.EndsWith("-06:00", StringComparison.OrdinalIgnoreCase)) {
                ret = s.Substring(0, ret.LastIndexOf("-06:00")) + "-06:00";
                return ret;
            }

            if (s.EndsWith("-07:00", StringComparison.OrdinalIgnoreCase)) {
                ret = s.Substring(0, ret.LastIndexOf("-07:00")) + "-07:00";
                return ret;
            }

            if (s.EndsWith("-09:00", StringComparison.OrdinalIgnoreCase)) {
                ret = s.Substring(0, ret.LastIndexOf("-09:00")) + "-09:00";
                return ret;
            }

            return ret;
        }
    }
}
