using System;
using System.Globalization;
using Microsoft.Win32;// For RegistryKey.
using System.Text.RegularExpressions;// For Regex.

namespace SFTPConnector10U
{
    /// <summary>
    /// Date and time value that parses and formats server date strings.
    /// </summary>
    internal sealed class HttpDateTime
    {
        public static string[] Formats;
        private static DateTimeFormatInfo dateTimeFormatInfo;
        private static DateTime emptyDate;
        private DateTime dateTimeUTC;

        #region constructors/destructors
        static HttpDateTime()
        {
            Formats = new string[]
            {
                "ddd, d MMM yy HH:mm:ss zzz",
                "ddd, d MMM yyyy HH:mm:ss zzz",
                "d MMM yy HH:mm:ss zzz",
                "d MMM yyyy HH:mm:ss zzz",
                "MM/dd/yyyy HH:mm:ss",
                "ddd, d MMM yy HH:mm:ss zz",
                "ddd, d MMM yyyy HH:mm:ss zz",
                "ddd, d MMM yy HH:mm:ss zzz",
                "ddd, d MMM yyyy HH:mm:ss zzz",
                "ddd, d MMM yy HH:mm:ss z",
                "ddd, d MMM yyyy HH:mm:ss z",
                "ddd, dd MMM yyyy HH:mm:ss 'GMT'",
                "dddd, MMMM dd, yyyy h:mm:ss tt",
                "dddd, MMMM dd yyyy h:mm tt",
                "R",
                "s",
                "U",
                "u",
                "G",
                "g",
                "F",
                "f",
                "yyMMddHHmmssZ",
                "yyyyMMddHHmmssZ",
                "yyMMddHHmmsszzzz",
                "yyyyMMddHHmmsszzzz",
                "yyyyMMddHHmmssffff",
                "dd-MMM-yyyy HH:mm:ss"
            };
            dateTimeFormatInfo = new CultureInfo("en-US").DateTimeFormat;
            emptyDate = new DateTime(0L);
        }

        /// <summary>
        /// Default constructor - uses current time as default time.
        /// </summary>
        public HttpDateTime()
            :
            this(DateTime.Now)
        {
        }

        /// <summary>
        /// Create new object instance based on the given DateTime.
        /// </summary>
        public HttpDateTime(DateTime dateTime)
        {
            dateTimeUTC = dateTime;
        }

        /// <summary>
        /// Create new object instance based on given server (date) string.
        /// </summary>
        /// <param name="dateString">The (date) string set by a server.</param>
        public HttpDateTime(string dateString)
            :
            this(ParseDate(dateString))
        {
        }
        #endregion

        #region methods: private - static
        private static bool IsEmpty(DateTime dateTime)
        {
            return dateTime == emptyDate;
        }
        #endregion

        #region methods: public - static
        /// <summary>
        /// Formats the current time with the given format.
        /// </summary>
        public static string FormatDefault(string format)
        {
            return new HttpDateTime().Format(format);
        }

        /// <summary>
        /// Formats the current time with an empty format.
        /// </summary>
        public static string FormatBlank()
        {
            return FormatDefault("");
        }

        /// <summary>
        /// Gets the local time zone delta in hours for the given DateTime; an empty DateTime uses the current time.
        /// </summary>
        public static int GetUtcOffsetHours(DateTime dateTime)
        {
            return TimeZone.CurrentTimeZone.GetUtcOffset(IsEmpty(dateTime) ? DateTime.Now : dateTime).Hours;
        }

        /// <summary>
        /// Creates an instance holding the current time.
        /// </summary>
        public static HttpDateTime Create()
        {
            return new HttpDateTime();
        }

        /// <summary>
        /// Get the .Net Framework DateTime instance based on given server (date) string.
        /// </summary>
        internal static DateTime ParseDate(string c)
        {
            return ParseDateWithZone(c, true);
        }

        /// <summary>
        /// Get the .Net Framework DateTime instance based on given server (date) string.
        /// </summary>
        /// <param name="c">The (date) string set by a server.</param>
        /// <param name="d">Should time adjustments related to Day Light Saving be taken into account</param>
        internal static DateTime ParseDateWithZone(string c, bool d)
        {
            DateTime date;
            try
            {
                date = DateTime.ParseExact(c, Formats, dateTimeFormatInfo, DateTimeStyles.AllowWhiteSpaces);
            }
            catch (Exception)
            {
                throw new SftpException2(202, "Date string is in an unknown format.");
            }

            // Compensate time for possible time adjustments (DayOfLightSaving).
            if (d)
            {
                try
                {
                    // Get location a TimeZoneInformation from the (Windows) registry.
                    RegistryKey registryKey =
                        Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Control\TimeZoneInformation");

                    if (registryKey != null)
                    {
                        if (((int)registryKey.GetValue("DisableAutoDaylightTimeSet", 0)) != 1)
                        {
                            var tzI = (TimeZone)TimeZone.CurrentTimeZone;

                            if (tzI.IsDaylightSavingTime(date) && !tzI.IsDaylightSavingTime(DateTime.Now))
                            {
                                date = date.AddMilliseconds(-1 * 1000 * 60 * 60);// miliseconds * seconds * minutes * hours.
                            }
                            else if (!tzI.IsDaylightSavingTime(date) && tzI.IsDaylightSavingTime(DateTime.Now))
                            {
                                date = date.AddHours(1);
                            }
                        }

                        registryKey.Close();// Release the TimeZoneInformation registry.
                    }
                }
                catch (Exception)
                {
                }
            }

            return date;
        }

        /// <summary>
        /// Converts the DateTime to a string with the given format and writes time zone offsets without a colon.
        /// </summary>
        /// <param name="c">The DateTime to be converted to the specified format.</param>
        /// <param name="d">A DateTime formatting use by DateTime.ToString() method.</param>
        internal static string FormatOffsetCompact(System.DateTime c, string d)
        {
            try
            {
                string formattedDate = c.ToString(d, dateTimeFormatInfo);
                return Regex.Replace(formattedDate, "([+-]\\d\\d):(\\d\\d)", "$1$2");
            }
            catch (Exception)
            {
                throw new SftpException2(202, "Could not understand date format string.");
            }
        }
        #endregion

        #region methods: public - DateTime object
        /// <summary>
        /// Returns the current DateTime instance as string.
        /// </summary>
        public override string ToString()
        {
            return Format("MM/dd/yyyy HH:mm:ss");
        }

        /// <summary>
        /// Converts the current DateTime to a string with the given format.
        /// </summary>
        public string Format(string format)
        {
            return FormatOffsetCompact(GetDate(), format);
        }

        /// <summary>
        /// Gets the DateTime instance stored in this object.
        /// </summary>
        public System.DateTime GetDate()
        {
            return dateTimeUTC;
        }

        /// <summary>
        /// Gets the current objects time zone delta in hours.
        /// </summary>
        public int GetOffsetHours()
        {
            return GetUtcOffsetHours(GetDate());
        }

        /// <summary>
        /// Get the time offset for the current DateTime instance, formatted "+00:00" or "-00:00".
        /// </summary>
        public string GetOffsetText()
        {
            int utc = GetOffsetHours();

            string hours = ((utc > 0) ? "" + utc : "" + (-utc));

            if (utc <= -10)// -10, -11, -12
            {
                return "-" + hours + ":00";// hh:mm
            }
            else if (utc < 0)// -01, -02, ..., -09
            {
                return "-0" + hours + ":00";// h:mm
            }
            else if (utc < 10)// +0, +1, +2, ..., +9
            {
                return "+0" + hours + ":00";// h:mm
            }
            else
            {
                return "+" + hours + ":00";// hh:mm
            }
        }

        public int GetInt()
        {
            return SubjectAltName.GetYearOf(ref dateTimeUTC, 801, 'ͪ');
        }

        public HttpDateTime AddTicks(long value)
        {
            dateTimeUTC = SocketChannelBase.OffsetTime(ref dateTimeUTC, value, '¼', 251);

            return this;// Enables chained method calls.
        }

        public HttpDateTime AddDays(int value)
        {
            dateTimeUTC = XmlElementNode.AddSecondsTo(ref dateTimeUTC, value, 794, 885);

            return this;// Enables chained method calls.
        }

        /// <summary>
        /// Compares this instance to another one and indicates whether this instance is earlier than, the same as, or later than it.
        /// </summary>
        public int CompareDates(HttpDateTime other)
        {
            return GetDate().CompareTo(other.GetDate());
        }
        #endregion
    }
}
