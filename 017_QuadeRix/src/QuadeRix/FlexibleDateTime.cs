namespace QuadeRix
{
    using System;
    using System.Globalization;

    /// <summary>
    /// Mutable date of the port and transfer code. The parsing, formatting and interval arithmetic
    /// are those of FormulaEngine.FlexibleDateTime, which this class holds; the Set methods add an
    /// interval to this instance in place.
    /// </summary>
    public class FlexibleDateTime
    {
        // Fields
        private FormulaEngine.FlexibleDateTime date;

        // Methods
        public FlexibleDateTime()
        {
            this.date = new FormulaEngine.FlexibleDateTime();
        }

        public FlexibleDateTime(long ticks)
        {
            this.date = new FormulaEngine.FlexibleDateTime(ticks);
        }

        /// <summary>
        /// With fileTime set, ticks are Windows file time converted to local time; the local flag
        /// is not read.
        /// </summary>
        public FlexibleDateTime(long ticks, bool fileTime, bool local)
        {
            this.date = new FormulaEngine.FlexibleDateTime(ticks, fileTime);
        }

        public FlexibleDateTime(DateTime date)
        {
            this.date = new FormulaEngine.FlexibleDateTime(date);
        }

        public FlexibleDateTime(int year, int month, int day, int hour, int minute, int second)
        {
            this.date = new FormulaEngine.FlexibleDateTime(year, month, day, hour, minute, second);
        }

        private FlexibleDateTime(FormulaEngine.FlexibleDateTime date)
        {
            this.date = date;
        }

        public static FlexibleDateTime Create()
        {
            return new FlexibleDateTime();
        }

        public static FlexibleDateTime Now()
        {
            return new FlexibleDateTime();
        }

        /// <summary>
        /// Invariant parse; text that is no date gives null.
        /// </summary>
        public static FlexibleDateTime TryParse(string text)
        {
            try
            {
                return new FlexibleDateTime(FormulaEngine.FlexibleDateTime.Parse(text));
            }
            catch (Exception)
            {
                return null;
            }
        }

        public static FlexibleDateTime ParseWithDefaultCulture(string text, bool utcFlag)
        {
            return new FlexibleDateTime(FormulaEngine.FlexibleDateTime.ParseCurrentCulture(text, utcFlag, false));
        }

        public static FlexibleDateTime ParseWithCulture(string text, bool utcFlag, CultureInfo culture)
        {
            return new FlexibleDateTime(FormulaEngine.FlexibleDateTime.ParseFlexible(text, utcFlag, culture));
        }

        /// <summary>
        /// An empty format parses loosely; otherwise the text must match the format exactly.
        /// </summary>
        public static FlexibleDateTime ParseExactStrict(string text, string format, bool utcFlag)
        {
            return new FlexibleDateTime(FormulaEngine.FlexibleDateTime.ParseExactFormat(text, format, utcFlag));
        }

        /// <summary>
        /// Reads the text in the given format and culture into this instance; throws when it does
        /// not match. The flags after utcFlag are not read.
        /// </summary>
        public void ParseFormatFull(string text, string format, bool utcFlag, bool flag2, bool flag3, CultureInfo culture, bool flag4)
        {
            DateTimeStyles styles = utcFlag ? DateTimeStyles.AssumeUniversal : DateTimeStyles.None;
            this.date = new FormulaEngine.FlexibleDateTime(DateTime.ParseExact(text, format, culture, styles));
        }

        /// <summary>
        /// Adds minutes: the callers pass the port intervals, which are set in minutes.
        /// </summary>
        public void SetHour(int minutes)
        {
            this.date.AddMinutes(minutes);
        }

        public void SetSecond(int seconds)
        {
            this.date.AddSeconds(seconds);
        }

        public void SetYear(int years)
        {
            this.date.AddYears(years);
        }

        public int CompareValue(FlexibleDateTime other)
        {
            return this.date.CompareTo(other.date);
        }

        /// <summary>
        /// intervalType: 0 days, 1 hours, 2 minutes, 3 seconds, 4 milliseconds; positive when this
        /// date is later.
        /// </summary>
        public long DiffInterval(FlexibleDateTime other, int intervalType)
        {
            return this.date.DifferenceIn(other.date, intervalType);
        }

        public string FormatWith(string format)
        {
            return this.date.Format(format);
        }

        public string ToLongDateString()
        {
            return this.date.GetDateTime().ToLongDateString();
        }

        public override string ToString()
        {
            return this.date.ToString();
        }

        public long GetTicks()
        {
            return this.date.GetTicks();
        }

        public int GetDay()
        {
            return this.date.GetDay();
        }

        public DateTime GetDateTime()
        {
            return this.date.GetDateTime();
        }
    }
}
