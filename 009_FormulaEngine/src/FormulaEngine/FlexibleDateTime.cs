/*
 * Wraps one mutable DateTime value and adds lenient parsing, arithmetic, comparison and formatting
 * around it. Parsing funnels through ParseFlexible, which tries the framework's general parser
 * first. Only when that throws does it try, in turn, a format remembered for inputs of the same
 * length, a positive number read as a Windows file time, and then each entry of FallbackFormats in
 * order. Exact-format attempts go through ParseExactFormat, which rewrites trailing zone
 * abbreviations into numeric offsets and records each format that succeeds in the static
 * FormatCache, so that cache is shared by every caller. The Add methods change the instance in
 * place rather than returning a new one.
 */
namespace FormulaEngine
{
    using MelmeTro;
    using System;
    using System.Globalization;

    /// <summary>
    /// Every member reads or replaces the one private DateTime field; the Add methods reassign it,
    /// so a caller holding a shared reference sees each later shift.
    /// </summary>
    internal class FlexibleDateTime
    {
        // Fields
        private DateTime date;

        // Methods
        public FlexibleDateTime()
        {
            // Captures the local clock at construction; both Now() and the empty-input path of
            // ParseFlexible come through here.
            this.date = DateTime.Now;
        }

        public FlexibleDateTime(long ticks) : this(ticks, false)
        {
        }

        public FlexibleDateTime(long ticks, bool fileTime)
        {
            // With fileTime set, ticks is read as a UTC Windows file time and converted to local
            // time; otherwise it is a DateTime tick count of the kind GetTicks returns, and the
            // kind stays unspecified.
            if (fileTime)
            {
                this.date = DateTime.FromFileTimeUtc(ticks).ToLocalTime();
            }
            else
            {
                this.date = new DateTime(ticks);
            }
        }

        public FlexibleDateTime(DateTime date)
        {
            this.date = date;
        }

        public FlexibleDateTime(int year, int month, int day)
        {
            // Out-of-range parts, such as day 31 in a 30-day month, make the DateTime constructor
            // throw ArgumentOutOfRangeException, not DateParseException.
            this.date = new DateTime(year, month, day);
        }

        public FlexibleDateTime(int year, int month, int day, int hour, int minute, int second)
        {
            this.date = new DateTime(year, month, day, hour, minute, second);
        }

        public FlexibleDateTime(int year, int month, int day, int hour, int minute, int second, int millisecond)
        {
            this.date = new DateTime(year, month, day, hour, minute, second, millisecond);
        }

        public static FlexibleDateTime Parse(string date)
        {
            // Uses the invariant culture without assuming UTC, so a string with no zone is taken
            // as written.
            FlexibleDateTime vc = ParseInvariant(date, false);
            return vc;
        }

        public static FlexibleDateTime ParseCurrentCulture(string date, bool utcFlag, bool local)
        {
            // Follows the same path as ParseInvariant, but the first general parse uses the
            // thread's current culture; exact and fallback formats are still read with the
            // invariant culture.
            CultureInfo currentCulture = CultureInfo.CurrentCulture;
            FlexibleDateTime vc = ParseFlexible(date, utcFlag, currentCulture);
            return vc;
        }

        public static FlexibleDateTime ParseInvariant(string date, bool utcFlag)
        {
            FlexibleDateTime vc = ParseFlexible(date, utcFlag, CultureInfo.InvariantCulture);
            return vc;
        }

        public static FlexibleDateTime ParseFlexible(string date, bool utcFlag, CultureInfo ci)
        {
            // Null or empty input does not fail; it yields the current local time.
            if (GeneralHelper.IsNullOrEmpty(date))
            {
                return Now();
            }
            try
            {
                // With utcFlag set, the ci argument is not used: the invariant culture applies, a
                // string without a zone is taken as UTC, and DateTime.Parse returns it converted
                // to local time.
                if (utcFlag)
                {
                    return new FlexibleDateTime(DateTime.Parse(date, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal));
                }
                return new FlexibleDateTime(DateTime.Parse(date, ci));
            }
            catch (Exception)
            {
                // Reached only when the general parse threw. The cache maps an input length to a
                // format that ParseExactFormat recorded for that length, so a run of same-shaped
                // strings can skip the long scan below; if the cached format fails, the search
                // goes on.
                string comparisonFormat = (string)FlexibleDateTime.FormatCache.Lookup(date.Length);
                if (!GeneralHelper.IsNullOrEmpty(comparisonFormat))
                {
                    try
                    {
                        return ParseExactFormat(date, comparisonFormat, utcFlag);
                    }
                    catch (RSBException)
                    {
                    }
                }
                try
                {
                    // A positive numeric string is read as a file time, such as the output of
                    // FormatDate("file"). Zero or a negative value skips this step, and any
                    // exception here is swallowed so that the format scan still runs.
                    if (GeneralHelper.IsNumeric(date))
                    {
                        long num = GeneralHelper.ParseLongOr(date, -1L);
                        if (num > 0L)
                        {
                            return new FlexibleDateTime(num, true);
                        }
                    }
                }
                catch
                {
                }
                // Formats are tried in array order and the first that parses wins, so a specific
                // entry must come before a looser one that would also match; a success here also
                // reaches FormatCache through ParseExactFormat.
                for (int i = 0; i < FallbackFormats.Length; i++)
                {
                    try
                    {
                        return ParseExactFormat(date, FallbackFormats[i], utcFlag);
                    }
                    catch (RSBException)
                    {
                    }
                }
                // Thrown only after the cache, numeric and all fallback attempts fail; the first
                // parse exception is not attached.
                throw new DateParseException("Error parsing Date value [" + date + "].");
            }
        }

        public static FlexibleDateTime ParseWithFormat(string date, string format)
        {
            // Parses exactly with the invariant culture and no UTC assumption; an empty format
            // falls back to the lenient ParseInvariant path instead of failing.
            FlexibleDateTime vc = ParseExactFormat(date, format, false);
            return vc;
        }

        public static FlexibleDateTime ParseExactFormat(string date, string format, bool utcFlag)
        {
            FlexibleDateTime vc;
            // Without a format this hands over to the lenient parser, which can itself call back
            // here for each fallback format.
            if (GeneralHelper.IsNullOrEmpty(format))
            {
                vc = ParseInvariant(date, utcFlag);
            }
            else
            {
                FlexibleDateTime vc2 = null;
                try
                {
                    // Trailing zone abbreviations become numeric offsets first so that offset
                    // specifiers can read them, and the cache key below is taken from the
                    // rewritten string: "10:00:00 EST" (12 characters) becomes "10:00:00 -05:00"
                    // (15 characters).
                    date = NormalizeTimeZone(date);
                    if (utcFlag)
                    {
                        vc2 = new FlexibleDateTime(DateTime.ParseExact(date, format, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal));
                    }
                    else
                    {
                        vc2 = new FlexibleDateTime(DateTime.ParseExact(date, format, CultureInfo.InvariantCulture));
                    }
                    // Exchange is skipped only when both checks succeed, the one on the length key
                    // and the one on the format value; they are made separately, not as one
                    // key-value pair.
                    if (!(FlexibleDateTime.FormatCache.ContainsKey(date.Length) && FlexibleDateTime.FormatCache.ContainsValue(format)))
                    {
                        FlexibleDateTime.FormatCache.Exchange(date.Length, format);
                    }
                }
                catch (Exception)
                {
                    // Any failure, including one from the cache calls, is reported as
                    // DateParseException, an RSBException, which ParseFlexible catches so it can
                    // move on to the next candidate.
                    throw new DateParseException("Error parsing Date value [" + date + "].");
                }
                vc = vc2;
            }
            return vc;
        }

        public static FlexibleDateTime Now()
        {
            FlexibleDateTime vc = new FlexibleDateTime();
            return vc;
        }

        public static bool IsLeapYear(int year)
        {
            // Accepts 1 through 9999 inclusive, the range DateTime supports, and reports anything
            // else as DateParseException rather than the framework's ArgumentOutOfRangeException.
            if ((year < 1) || (year > 9999))
            {
                throw new DateParseException("The year is out of range. (0 < year < 9999)");
            }
            bool flag = DateTime.IsLeapYear(year);
            return flag;
        }

        public void AddDays(int days)
        {
            // DateTime is immutable, so each Add method stores the shifted copy back in the field;
            // a result outside the DateTime range throws ArgumentOutOfRangeException and leaves
            // the value unchanged.
            this.date = this.date.AddDays((double)days);
        }

        public void AddHours(int hours)
        {
            this.date = this.date.AddHours((double)hours);
        }

        public void AddMilliseconds(int milliseconds)
        {
            this.date = this.date.AddMilliseconds((double)milliseconds);
        }

        public void AddMinutes(int minutes)
        {
            this.date = this.date.AddMinutes((double)minutes);
        }

        public void AddMonths(int months)
        {
            // Month and year shifts keep the day when it exists and otherwise clamp to the month's
            // last day: day 31 plus one month lands on day 30 when the next month has 30 days.
            this.date = this.date.AddMonths(months);
        }

        public void AddSeconds(int seconds)
        {
            this.date = this.date.AddSeconds((double)seconds);
        }

        public void AddYears(int years)
        {
            this.date = this.date.AddYears(years);
        }

        public int CompareTo(FlexibleDateTime date)
        {
            // Returns negative, zero or positive as this instance is earlier than, equal to or
            // later than the argument, comparing ticks only; a null argument is dereferenced and
            // throws NullReferenceException.
            int num = this.date.CompareTo(date.date);
            return num;
        }

        public long DifferenceIn(FlexibleDateTime date, int intervalType)
        {
            long totalDays;
            // The span is this instance minus the argument, so the result is positive when this
            // instance is later; each total is cast to long, truncating toward zero, so 36 hours
            // with intervalType 0 is 1.5 days and returns 1, while minus 36 hours returns -1.
            TimeSpan span = this.date.Subtract(date.date);
            // The interval codes are 0 days, 1 hours, 2 minutes, 3 seconds and 4 milliseconds; any
            // other value throws DateParseException.
            switch (intervalType)
            {
                case 0:
                    totalDays = (long)span.TotalDays;
                    break;

                case 1:
                    totalDays = (long)span.TotalHours;
                    break;

                case 2:
                    totalDays = (long)span.TotalMinutes;
                    break;

                case 3:
                    totalDays = (long)span.TotalSeconds;
                    break;

                case 4:
                    totalDays = (long)span.TotalMilliseconds;
                    break;

                default:
                    throw new DateParseException("Unsupport interval type specified.");
            }
            return totalDays;
        }

        public string Format(string format)
        {
            string str = this.FormatDate(format, false);
            return str;
        }

        public string FormatDate(string format, bool utcFlag)
        {
            string str;
            if (GeneralHelper.IsNullOrEmpty(format))
            {
                // A null or empty format means DefaultFormat, an ISO-style layout with a numeric
                // local offset.
                format = FlexibleDateTime.DefaultFormat;
            }
            // "file" in any letter case gives the value as a UTC Windows file time written as a
            // number, the same form ParseFlexible accepts back through its numeric step.
            if (format.ToLower().Equals("file"))
            {
                return GeneralHelper.LongToString(this.date.ToUniversalTime().ToFileTimeUtc());
            }
            // Both "r" and "R" match after lowering, but only a lowercase "u" matches. These
            // formats, and any format when utcFlag is set, are applied to the UTC instant wrapped
            // in a DateTimeOffset, so offset specifiers print +00:00.
            if (format.ToLower().Equals("r") || (format.Equals("u") || utcFlag))
            {
                return new DateTimeOffset(this.date.ToUniversalTime()).ToString(format);
            }
            // Any other format goes to DateTime.ToString, which uses the current culture, and zzz
            // there shows the machine's local offset.
            str = this.date.ToString(format);
            return str;
        }

        public override string ToString()
        {
            // DefaultFormat takes the non-UTC branch, so the text carries local time with the
            // local offset after a space.
            string fFormat = this.Format(FlexibleDateTime.DefaultFormat);
            return fFormat;
        }

        public string FormatShortDate()
        {
            // "d" is the current culture's short date pattern, so the output differs between
            // machines.
            string str = this.Format("d");
            return str;
        }

        public long GetTicks()
        {
            // These are DateTime ticks, not a file time; pass them back through a constructor with
            // fileTime false to rebuild the same value.
            long ticks = this.date.Ticks;
            return ticks;
        }

        public int GetYear()
        {
            int year = this.date.Year;
            return year;
        }

        public int GetMonth()
        {
            int month = this.date.Month;
            return month;
        }

        public int GetDay()
        {
            int day = this.date.Day;
            return day;
        }

        public int GetDayOfWeek()
        {
            // The DayOfWeek enum cast gives Sunday as 0 through Saturday as 6.
            int dayOfWeek = (int)this.date.DayOfWeek;
            return dayOfWeek;
        }

        public int GetDayOfYear()
        {
            int dayOfYear = this.date.DayOfYear;
            return dayOfYear;
        }

        public int GetHour()
        {
            int hour = this.date.Hour;
            return hour;
        }

        public int GetMinute()
        {
            int minute = this.date.Minute;
            return minute;
        }

        public int GetSecond()
        {
            int second = this.date.Second;
            return second;
        }

        public int GetMillisecond()
        {
            int millisecond = this.date.Millisecond;
            return millisecond;
        }

        public DateTime GetDateTime()
        {
            DateTime date = this.date;
            return date;
        }

        /// <summary>
        /// Replaces one trailing abbreviation, preceded by a space, with a numeric offset and keeps
        /// the space: the substring runs through the space before the abbreviation, so "10:00:00
        /// PST" becomes "10:00:00 -08:00".
        /// </summary>
        private static string NormalizeTimeZone(string date)
        {
            string str;
            if (GeneralHelper.IsNullOrEmpty(date))
            {
                return date;
            }
            // Trimming first lets input with trailing blanks still match the suffix tests.
            date = date.Trim();
            // Suffixes are tested in sequence and only the first match is rewritten; input with
            // none of the listed suffixes comes back only trimmed.
            if (date.EndsWith(" UT", StringComparison.OrdinalIgnoreCase))
            {
                date = date.Substring(0, date.LastIndexOf(" UT") + 1) + "+00:00";
            }
            else if (date.EndsWith(" GMT", StringComparison.OrdinalIgnoreCase))
            {
                date = date.Substring(0, date.LastIndexOf(" GMT") + 1) + "+00:00";
            }
            else if (date.EndsWith(" EST", StringComparison.OrdinalIgnoreCase))
            {
                date = date.Substring(0, date.LastIndexOf(" EST") + 1) + "-05:00";
            }
            else if (date.EndsWith(" EDT", StringComparison.OrdinalIgnoreCase))
            {
                date = date.Substring(0, date.LastIndexOf(" EDT") + 1) + "-04:00";
            }
            else if (date.EndsWith(" CST", StringComparison.OrdinalIgnoreCase))
            {
                date = date.Substring(0, date.LastIndexOf(" CST") + 1) + "-06:00";
            }
            else if (date.EndsWith(" CDT", StringComparison.OrdinalIgnoreCase))
            {
                date = date.Substring(0, date.LastIndexOf(" CDT") + 1) + "-05:00";
            }
            else if (date.EndsWith(" MST", StringComparison.OrdinalIgnoreCase))
            {
                date = date.Substring(0, date.LastIndexOf(" MST") + 1) + "-07:00";
            }
            else if (date.EndsWith(" MDT", StringComparison.OrdinalIgnoreCase))
            {
                date = date.Substring(0, date.LastIndexOf(" MDT") + 1) + "-06:00";
            }
            else if (date.EndsWith(" PST", StringComparison.OrdinalIgnoreCase))
            {
                date = date.Substring(0, date.LastIndexOf(" PST") + 1) + "-08:00";
            }
            else if (date.EndsWith(" PDT", StringComparison.OrdinalIgnoreCase))
            {
                date = date.Substring(0, date.LastIndexOf(" PDT") + 1) + "-07:00";
            }
            else if (date.EndsWith(" Z", StringComparison.OrdinalIgnoreCase))
            {
                // Single letters match only when a space comes before them, so the end of a word
                // such as PM is left alone.
                date = date.Substring(0, date.LastIndexOf(" Z") + 1) + "+00:00";
            }
            else if (date.EndsWith(" A", StringComparison.OrdinalIgnoreCase))
            {
                date = date.Substring(0, date.LastIndexOf(" A") + 1) + "-01:00";
            }
            else if (date.EndsWith(" M", StringComparison.OrdinalIgnoreCase))
            {
                date = date.Substring(0, date.LastIndexOf(" M") + 1) + "-12:00";
            }
            else if (date.EndsWith(" N", StringComparison.OrdinalIgnoreCase))
            {
                date = date.Substring(0, date.LastIndexOf(" N") + 1) + "+01:00";
            }
            else if (date.EndsWith(" Y", StringComparison.OrdinalIgnoreCase))
            {
                date = date.Substring(0, date.LastIndexOf(" Y") + 1) + "+12:00";
            }
            str = date;
            return str;
        }

        // Fields
        private static string DefaultFormat = "yyyy-MM-dd'T'HH:mm:ss zzz";
        /// <summary>
        /// A shared array that ParseFlexible tries from front to back; each entry is an exact
        /// ParseExact pattern read with the invariant culture. The fraction lengths run from seven
        /// digits down, so input with a given number of fraction digits reaches the pattern that
        /// has that count.
        /// </summary>
        protected internal static string[] FallbackFormats = new string[] { 
            "ddd, dd MMM yyyy HH:mm:ss.fffffff zzzz", "ddd, dd MMM yyyy HH:mm:ss.ffffff zzzz", "ddd, dd MMM yyyy HH:mm:ss.fffff zzzz", "ddd, dd MMM yyyy HH:mm:ss.ffff zzzz", "ddd, dd MMM yyyy HH:mm:ss.fff zzzz", "ddd, dd MMM yyyy HH:mm:ss.ff zzzz", "ddd, dd MMM yyyy HH:mm:ss.f zzzz", "ddd, dd MMM yyyy HH:mm:ss.f zzz", "ddd, dd MMM yyyy HH:mm:ss.f zz", "ddd, dd MMM yyyy HH:mm:ss zzzz", 
            "ddd, dd MMM yyyy HH:mm:ss zzz", "ddd, dd MMM yyyy HH:mm:ss zz", "ddd, dd MMM yy HH:mm:ss.fffffff zzzz", "ddd, dd MMM yy HH:mm:ss.ffffff zzzz", "ddd, dd MMM yy HH:mm:ss.fffff zzzz", "ddd, dd MMM yy HH:mm:ss.ffff zzzz", "ddd, dd MMM yy HH:mm:ss.fff zzzz", "ddd, dd MMM yy HH:mm:ss.fff zzz", "ddd, dd MMM yy HH:mm:ss.fff zz", "ddd, dd MMM yy HH:mm:ss.ff zzzz", 
            "ddd, dd MMM yy HH:mm:ss.f zzzz", "ddd, dd MMM yy HH:mm:ss zzzz", "ddd, dd MMM yy HH:mm:ss zzz", "ddd, dd MMM yy HH:mm:ss zz", "ddd, d MMM yyyy HH:mm:ss.fffffff zzzz", "ddd, d MMM yyyy HH:mm:ss.ffffff zzzz", "ddd, d MMM yyyy HH:mm:ss.fffff zzzz", "ddd, d MMM yyyy HH:mm:ss.ffff zzzz", "ddd, d MMM yyyy HH:mm:ss.fff zzzz", "ddd, d MMM yyyy HH:mm:ss.fff zzz", 
            "ddd, d MMM yyyy HH:mm:ss.fff zz", "ddd, d MMM yyyy HH:mm:ss.ff zzzz", "ddd, d MMM yyyy HH:mm:ss.f zzzz", "ddd, d MMM yyyy HH:mm:ss zzzz", "ddd, d MMM yyyy HH:mm:ss zzz", "ddd, d MMM yyyy HH:mm:ss zz", "ddd, d MMM yy HH:mm:ss.fffffff zzzz", "ddd, d MMM yy HH:mm:ss.ffffff zzzz", "ddd, d MMM yy HH:mm:ss.fffff zzzz", "ddd, d MMM yy HH:mm:ss.ffff zzzz", 
            "ddd, d MMM yy HH:mm:ss.fff zzzz", "ddd, d MMM yy HH:mm:ss.fff zzz", "ddd, d MMM yy HH:mm:ss.fff zz", "ddd, d MMM yy HH:mm:ss.ff zzzz", "ddd, d MMM yy HH:mm:ss.f zzzz", "ddd, d MMM yy HH:mm:ss zzzz", "ddd, d MMM yy HH:mm:ss zzz", "ddd, d MMM yy HH:mm:ss zz", "ddd dd MMM yyyy HH:mm:ss zzzz", "ddd dd MMM yyyy HH:mm:ss zzz", 
            "ddd dd MMM yyyy HH:mm:ss zz", "ddd dd MMM yyyy HH:mm:ss z", "ddd dd MMM yyyy HH:mm:ss", "ddd, dd MMM yy HH:mm zzzz", "ddd, dd MMM yy HH:mm zzz", "ddd, dd MMM yy HH:mm zz", "ddd, dd MMM yy HH:mm z", "ddd, dd MMM yy HH:mm:ss zzzz", "ddd, dd MMM yy HH:mm:ss zzz", "ddd, dd MMM yy HH:mm:ss zz", 
            "ddd, dd MMM yy HH:mm:ss z", "ddd, dd MMM yyyy HH:mm:ss zzzz", "ddd, dd MMM yyyy HH:mm:ss zzz", "ddd, dd MMM yyyy HH:mm:ss zz", "ddd, dd MMM yyyy HH:mm:ss z", 
            "ddd, dd MMM yy HH:mm:ss zzz", "ddd, dd MMM yy HH:mm:ss zz", "ddd, dd MMM yy HH:mm:ss z", "ddd, dd MMM yy HH:mm:ss", "ddd, MMM dd yy HH:mm:ss zzz", 
            "ddd, MMM dd yy HH:mm:ss zz", "ddd, MMM dd yy HH:mm:ss z", "ddd, MMM dd yy HH:mm:ss", "dd MMM yyyy HH:mm:ss zzzz", "dd MMM yyyy HH:mm:ss zzz", "dd MMM yyyy HH:mm:ss zz", "dd MMM yyyy HH:mm:ss z", 
            "dd MMM yyyy HH:mm zzzz", "dd MMM yyyy HH:mm zzz", "dd MMM yyyy HH:mm zz", "dd MMM yyyy HH:mm z", "dd MMM yy HH:mm:ss zzz", "dd MMM yy HH:mm:ss zz", "dd MMM yy HH:mm:ss z", 
            "dd MMM yy HH:mm zzzz", "dd MMM yy HH:mm zzz", "dd MMM yy HH:mm zz", "dd MMM yy HH:mm z", "yyyy-MM-dd'T'HH:mm:ss zzzz", "yyyy-MM-dd'T'HH:mm:ss zzz", "yyyy-MM-dd'T'HH:mm:ss zz", "yyyy-MM-dd'T'HH:mm:ss z", 
            "yyyy-MM-dd'T'HH:mm:ss'Z'", "yyyy-MM-dd'T'HH:mm:sszzzz", "yyyy-MM-dd'T'HH:mm:sszzz", "yyyy-MM-dd'T'HH:mm:sszz", "yyyy-MM-dd'T'HH:mm:ssz", "yyyy-MM-dd'T'HH:mm:ss.fffzzzz", "yyyy-MM-dd'T'HH:mm:ss.fffzzz", "yyyy-MM-dd'T'HH:mm:ss.fffzz", 
            "yyyy-MM-dd'T'HH:mm:ss.fffz", "yyyy-MM-dd'T'HH:mm:ss.fff'Z'", "yyyy-MM-dd'T'HH:mm:ss.fff", "yyyy-MM-dd'T'HH:mm:ss", "yyyy-MM-dd'T'HHmmss.fffzzzz", "yyyy-MM-dd'T'HHmmss.fffzzz", "yyyy-MM-dd'T'HHmmss.fffzz", "yyyy-MM-dd'T'HHmmss.fffz", 
            "yyyy-MM-dd'T'HHmmss.fff", "yyyy-MM-dd'T'HH:mmzzzz", "yyyy-MM-dd'T'HH:mmzzz", "yyyy-MM-dd'T'HH:mmzz", "yyyy-MM-dd'T'HH:mmz", "yyyy-MM-dd'T'HH:mm'Z'", "yyyy-MM-dd'T'HH:mm", "yyyy-MM-dd hh:mm:ss a", 
            "MM/dd/yy HH:mm:ss t", "MM/dd/yy HH:mm:ss", "MM/dd/yy", "MM/dd/yyyy hh:mm:ss a", "MM/dd/yyyy HH:mm:ss t", "MM/dd/yyyy HH:mm:ss", "MM/dd/yyyy", "MMM dd, yyyy", "yyyy-MM-dd HH:mm:ss.fff", "yyyy-MM-dd HH:mm:ss'Z'", 
            "yyyy-MM-dd HH:mm:ss", "yyyy-MM-dd", "yyyy/MM/dd HH:mm:ss zzz", "yyyy/MM/dd HH:mm:ss", "yyyy/MM/dd", "MM-dd-yy HH:mm:ss t", "MM-dd-yy HH:mm:ss", "MM-dd-yy", "MM-dd-yyyy hh:mm:ss a", "MM-dd-yyyy HH:mm:ss t", 
            "MM-dd-yyyy HH:mm:ss", "MM-dd-yyyy", "EEE MMM d HH:mm:ss zzz yyyy"
         };
        /// <summary>
        /// Static map from input length to a format that ParseExactFormat parsed successfully;
        /// ParseFlexible reads it before the fallback scan, and it is shared by all callers.
        /// </summary>
        protected internal static ObjectTable FormatCache = new ObjectTable();
    }
}
