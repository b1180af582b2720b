/*
 * Converts between text and a single DateTime value, and builds message strings and RSBException
 * instances. DateValue parsing runs a chain of attempts in ParseInternal: a culture parse, a
 * format cached for the text's length, a positive number read as file time, a culture parse
 * without a trailing parenthesised comment, and then each entry of ParseFormats. Exact-format
 * matches go through ParseFormatted, which normalizes zone suffixes and records the matching
 * format in the static FormatCache so later texts of that length try it early. Formatting goes
 * from FormatPattern to FormatValue to FormatCulture. Messages formats message text, optionally
 * through a name resolver, and wraps it in RSBException.
 */
using System;
using System.Globalization;

namespace DbOperations
{
#region DateUtil
    /// <summary>
    /// Wrapper around one DateTime: only the constructors and AddOffset assign timestamp, and the
    /// parse methods return new instances rather than changing this one.
    /// </summary>
    public class DateValue
    {
        private DateTime timestamp;

        public DateValue()
        {
            // Local current time, the same value CreateEmpty returns.
            this.timestamp = DateTime.Now;
        }

        public DateValue(long ticks, bool isGmt)
        {
            // With isGmt the number is read as a Windows file time (100-nanosecond steps since
            // 1601 UTC) and kept as local time; otherwise it is DateTime ticks counted from year 1
            // with no zone. Out-of-range values throw ArgumentOutOfRangeException.
            if (isGmt)
                this.timestamp = DateTime.FromFileTime(ticks).ToLocalTime();
            else
                this.timestamp = new DateTime(ticks);
        }

        public DateValue(DateTime value)
        {
            this.timestamp = value;
        }

        public static DateValue ParseOrNull(string text)
        {
            // Returns a DateValue or throws DateFormatException; it does not return null on
            // failure, because ParseInternal throws when every attempt fails. Text without a zone
            // is read as local time.
            return DateValue.ParseWith(text, false) as DateValue;
        }

        public static DateValue ParseWith(string text, bool assumeUniversal)
        {
            return DateValue.ParseCore(text, assumeUniversal, CultureInfo.InvariantCulture) as DateValue;
        }

        public static DateValue ParseCore(string text, bool assumeUniversal, CultureInfo culture)
        {
            // The new instance exists only because ParseInternal is an instance method; its own
            // timestamp plays no part in the result.
            return new DateValue().ParseInternal(text, assumeUniversal, culture) as DateValue;
        }

        /// <summary>
        /// Each attempt's exception is swallowed and the next attempt is tried, so the earliest
        /// strategy that accepts the text decides the result. Null or empty text throws before any
        /// attempt.
        /// </summary>
        public DateValue ParseInternal(string text, bool assumeUniversal, CultureInfo culture)
        {
            if (string.IsNullOrEmpty(text))
            {
                throw new DateFormatException("Date value is null or empty");
            }

            DateValue date = null;

            try
            {
                // AssumeUniversal makes a zoneless text count as UTC; the parsed result is then
                // held as local time.
                if (assumeUniversal)
                    date = new DateValue(DateTime.Parse(text, culture, DateTimeStyles.AssumeUniversal));
                else
                    date = new DateValue(DateTime.Parse(text, culture));
                return date as DateValue;
            }
            catch (Exception e)
            {
            }

            // Lookup uses the caller's raw text length; the entry was stored by an earlier
            // successful exact-format parse of a text with that key length.
            string cachedFormat = (string)DateValue.FormatCache[text.Length];
            if (!string.IsNullOrEmpty(cachedFormat))
            {
                try
                {
                    return ParseWithFormat(text, cachedFormat, assumeUniversal, false);
                }
                catch (Exception e)
                {
                }
            }

            try
            {
                long ticks;
                // Only a positive whole number is read as file time, e.g. the string FormatCulture
                // returns for the "file" format. Range errors from FromFileTime are caught here
                // and parsing moves on.
                if (long.TryParse(text, out ticks) && ticks > 0)
                {
                    return new DateValue(ticks, true);
                }
            }
            catch (Exception e)
            {
            }

            try
            {
                // Retries the culture parse without a trailing comment, e.g. "Tue, 10 Jun 2003
                // 04:02:55 GMT (UTC)" becomes "Tue, 10 Jun 2003 04:02:55 GMT".
                string currentString = RemoveParenthetical(text);
                if (assumeUniversal)
                    date = new DateValue(DateTime.Parse(currentString, culture, DateTimeStyles.AssumeUniversal));
                else
                    date = new DateValue(DateTime.Parse(currentString, culture));
                return (DateValue)date;
            }
            catch (Exception e)
            {
            }

            //
            //  try just the list of formats
            //

            for (int i = 0; i < DateValue.ParseFormats.Length; i++)
            {
                try
                {
                    // Entries are tried in array order; the first that ParseExact accepts returns,
                    // and ParseFormatted records it in FormatCache.
                    return ParseWithFormat(text, ParseFormats[i], assumeUniversal, false);
                }
                catch (Exception e)
                {
                    continue;
                }
            }

            // Reaching this point means every attempt failed, and the exception message includes
            // the rejected text.
            if (date == null)
                throw new DateFormatException("Error parsing Date value [" + text + "].");

            return date as DateValue;
        }

        public DateValue ParseWithFormat(string text, string format, bool universal, bool d)
        {
            // Culture is fixed to invariant here, so ParseFormatted parses under invariant culture
            // in both of its branches for callers using this method.
            return (this.ParseFormatted(text, format, universal, d, CultureInfo.InvariantCulture) as DateValue);
        }

        public DateValue ParseFormatted(string text, string format, bool universal, bool d, CultureInfo culture)
        {
            DateValue date = null;
            CultureInfo ci = CultureInfo.InvariantCulture;
            
            // Zone suffixes become numeric offsets before matching, so "… 04:02:55 EST" is matched
            // as "… 04:02:55 -05:00" by a pattern ending in zzz. ParseExact throws FormatException
            // on no match, and ParseInternal catches it.
            text = DateValue.NormalizeTimeZone(text);

            // With universal set, the text is read under the invariant culture and a text without a zone
            // is taken as UTC; otherwise culture applies and the text is taken as local time.
            if (universal)
            {
                date = new DateValue(DateTime.ParseExact(text, format, ci, DateTimeStyles.AssumeUniversal));
            }
            else
            {
                date = new DateValue(DateTime.ParseExact(text, format, culture));
            }

            // Runs only after ParseExact succeeds. The key is the length of the normalized text,
            // which is trimmed and can be longer than the caller's text once a zone name is
            // replaced.
            _CheckPK(text.Length, format);

            return (DateValue)date;
        }

        /// <summary>
        /// Utiliy routine to check if length key already exists, if not add it
        /// </summary>
        private static void _CheckPK(int len, string pattern)
        {
            // Writes the pattern unless the table reports both the length and the pattern. E.g.
            // with {25:"A"}: "B" for 25 replaces A, "A" for 30 adds a key, "A" for 25 again writes
            // nothing.
            if (!FormatCache.Contains(len) || !FormatCache.ContainsValue(pattern))
            {
                FormatCache[len] = pattern;
            }
        }

        /// <summary>
        /// Keeps everything before the first '(' and removes at most one space before it. Text
        /// without '(' is returned unchanged, and text starting with '(' becomes empty, which the
        /// following parse rejects.
        /// </summary>
        private static string RemoveParenthetical(string text)
        {
            string result = text;

            if (text.IndexOf('(') > -1)
            {
                result = text.Substring(0, text.IndexOf("("));
                if (result.EndsWith(" "))
                {
                    result = ((string)result).Substring(0, result.Length - 1);
                }
            }

            return (result as string);
        }

        /** Constructs a date-time holding the current instant in time. */
        public static DateValue CreateEmpty()
        {
            return new DateValue();
        }

        /// <summary>
        /// Update date millisecond value
        /// </summary>
        public void AddOffset(int milliseconds)
        {
            // Negative values move the time back; a result outside DateTime's range throws
            // ArgumentOutOfRangeException.
            this.timestamp = this.timestamp.AddMilliseconds(milliseconds);
        }

        public int CompareDates(DateValue other)
        {
            // DateTime.CompareTo compares ticks only and ignores Kind, so a local and a UTC value
            // with the same clock reading compare equal. A null argument throws
            // NullReferenceException.
            return (this.timestamp.CompareTo(other.timestamp));
        }

        public string FormatPattern(string format)
        {
            // Formats the local value with the current culture, through FormatValue with universal
            // false.
            return this.FormatValue(format, false) as string;
        }

        /// <summary>
        /// An empty format falls back to DefaultFormat. "file" in any case gives the UTC file time
        /// as digits. "r" or "R", lowercase "u", or universal format the UTC value. Anything else
        /// formats the local value.
        /// </summary>
        public string FormatCulture(string format, bool universal, CultureInfo culture)
        {
            object ret;

            if(string.IsNullOrEmpty(format))
                format = DateValue.DefaultFormat;

            bool useUtc = format.ToLower().Equals("file");
            if(useUtc)
            {
                DateTime utc = this.timestamp.ToUniversalTime();
                // Values before 1601 cannot be written as file time and throw
                // ArgumentOutOfRangeException.
                ret = utc.ToFileTimeUtc().ToString();
            }
            else
            {
                // "r" in any case, "u", or a set universal formats the UTC value, since the RFC 1123 and
                // universal sortable patterns show the time without converting it.
                useUtc = format.ToLower().Equals("r") || format.Equals("u") || universal;
                if(useUtc)
                {
                    DateTime utc = this.timestamp.ToUniversalTime();
                    // A DateTimeOffset built from a UTC DateTime has offset zero, so zzz prints
                    // +00:00. E.g. DefaultFormat with universal gives "2003-06-10T04:02:55
                    // +00:00".
                    ret = new DateTimeOffset(utc).ToString(format);
                }
                else 
                {
                    // A null culture falls back to the current thread culture for names and
                    // separators.
                    if(culture != null)
                        ret = this.timestamp.ToString(format, culture);
                    else
                        ret = this.timestamp.ToString(format);
                }
            }
            return (ret as string);
        }

        public string FormatValue(string format, bool universal)
        {
            return FormatCulture(format, universal, null) as string;
        }

        public override string ToString()
        {
            // Gives the local value with its offset, e.g. "2003-06-10T06:02:55 +02:00", which the
            // matching DefaultFormat entry in ParseFormats reads back.
            return this.FormatPattern(DefaultFormat) as string;
        }

        /// <summary>
        /// Trims the text, then rewrites only the first suffix that matches, in the order written,
        /// keeping the space before it. Text ending in none of these suffixes comes back trimmed
        /// but otherwise unchanged.
        /// </summary>
        private static string NormalizeTimeZone(string text)
        {
            if (string.IsNullOrEmpty(text))
                return text;

            text = text.Trim();

            if (text.EndsWith(" UT", StringComparison.OrdinalIgnoreCase))
            {
                // IndexOf finds the first occurrence of the suffix, and the +1 keeps the space
                // before it, giving e.g. "04:02:55 +00:00".
                text = text.Substring(0, text.IndexOf(" UT") + 1) + "+00:00";
            }
            else if (text.EndsWith(" GMT", StringComparison.OrdinalIgnoreCase))
            {
                text = text.Substring(0, text.IndexOf(" GMT") + 1) + "+00:00";
            }
            else if (text.EndsWith(" EST", StringComparison.OrdinalIgnoreCase))
            {
                text = text.Substring(0, text.IndexOf(" EST") + 1) + "-05:00";
            }
            else if (text.EndsWith(" EDT", StringComparison.OrdinalIgnoreCase))
            {
                text = text.Substring(0, text.IndexOf(" EDT") + 1) + "-04:00";
            }
            else if (text.EndsWith(" CST", StringComparison.OrdinalIgnoreCase))
            {
                text = text.Substring(0, text.IndexOf(" CST") + 1) + "-06:00";
            }
            else if (text.EndsWith(" CDT", StringComparison.OrdinalIgnoreCase))
            {
                text = text.Substring(0, text.IndexOf(" CDT") + 1) + "-05:00";
            }
            else if (text.EndsWith(" MST", StringComparison.OrdinalIgnoreCase))
            {
                text = text.Substring(0, text.IndexOf(" MST") + 1) + "-07:00";
            }
            else if (text.EndsWith(" MDT", StringComparison.OrdinalIgnoreCase))
            {
                text = text.Substring(0, text.IndexOf(" MDT") + 1) + "-06:00";
            }
            else if (text.EndsWith(" PST", StringComparison.OrdinalIgnoreCase))
            {
                text = text.Substring(0, text.IndexOf(" PST") + 1) + "-08:00";
            }
            else if (text.EndsWith(" PDT", StringComparison.OrdinalIgnoreCase))
            {
                text = text.Substring(0, text.IndexOf(" PDT") + 1) + "-07:00";
            }
            else if (text.EndsWith(" Z", StringComparison.OrdinalIgnoreCase)) 
            {
                // Single-letter suffixes use LastIndexOf, so only the final space-letter pair is
                // replaced even if the same pair occurs earlier in the text.
                text = text.Substring(0, text.LastIndexOf(" Z") + 1) + "+00:00";
            }
            else if (text.EndsWith(" A", StringComparison.OrdinalIgnoreCase)) 
            {
                text = text.Substring(0, text.LastIndexOf(" A") + 1) + "-01:00";
            }
            else if (text.EndsWith(" M", StringComparison.OrdinalIgnoreCase)) 
            {
                text = text.Substring(0, text.LastIndexOf(" M") + 1) + "-12:00";
            }
            else if (text.EndsWith(" N", StringComparison.OrdinalIgnoreCase)) 
            {
                text = text.Substring(0, text.LastIndexOf(" N") + 1) + "+01:00";
            }
            else if (text.EndsWith(" Y", StringComparison.OrdinalIgnoreCase)) 
            {
                text = text.Substring(0, text.LastIndexOf(" Y") + 1) + "+12:00";
            }

            return text as string;
        }

        /// <summary>
        /// Used when FormatCulture gets an empty format and by ToString; the offset follows a
        /// space.
        /// </summary>
        private static string DefaultFormat = "yyyy-MM-dd'T'HH:mm:ss zzz";

        /// <summary>
        /// Tried only after the culture parses and the cached format fail. ParseExact needs the
        /// whole text to match, so order matters only where two entries accept the same text.
        /// Entries run against normalized text, so those ending in zz or zzz match the offsets
        /// NormalizeTimeZone writes.
        /// </summary>
        protected internal static string[] ParseFormats = 
        {
                "ddd, dd MMM yyyy HH:mm:ss.fffffff zzzz",
                "ddd, dd MMM yyyy HH:mm:ss.ffffff zzzz",
                "ddd, dd MMM yyyy HH:mm:ss.fffff zzzz",
                "ddd, dd MMM yyyy HH:mm:ss.ffff zzzz",
                "ddd, dd MMM yyyy HH:mm:ss.fff zzzz",
                "ddd, dd MMM yyyy HH:mm:ss.ff zzzz",
                "ddd, dd MMM yyyy HH:mm:ss.f zzzz",
                "ddd, dd MMM yyyy HH:mm:ss.f zzz",
                "ddd, dd MMM yyyy HH:mm:ss.f zz",
                "ddd, dd MMM yyyy HH:mm:ss zzzz",
                "ddd, dd MMM yyyy HH:mm:ss zzz",
                "ddd, dd MMM yyyy HH:mm:ss zz",

                "ddd, dd MMM yy HH:mm:ss.fffffff zzzz",
                "ddd, dd MMM yy HH:mm:ss.ffffff zzzz",
                "ddd, dd MMM yy HH:mm:ss.fffff zzzz",
                "ddd, dd MMM yy HH:mm:ss.ffff zzzz",
                "ddd, dd MMM yy HH:mm:ss.fff zzzz",
                "ddd, dd MMM yy HH:mm:ss.fff zzz",
                "ddd, dd MMM yy HH:mm:ss.fff zz",
                "ddd, dd MMM yy HH:mm:ss.ff zzzz",
                "ddd, dd MMM yy HH:mm:ss.f zzzz",
                "ddd, dd MMM yy HH:mm:ss zzzz",
                "ddd, dd MMM yy HH:mm:ss zzz",
                "ddd, dd MMM yy HH:mm:ss zz",

                "ddd, d MMM yyyy HH:mm:ss.fffffff zzzz",
                "ddd, d MMM yyyy HH:mm:ss.ffffff zzzz",
                "ddd, d MMM yyyy HH:mm:ss.fffff zzzz",
                "ddd, d MMM yyyy HH:mm:ss.ffff zzzz",
                "ddd, d MMM yyyy HH:mm:ss.fff zzzz",
                "ddd, d MMM yyyy HH:mm:ss.fff zzz",
                "ddd, d MMM yyyy HH:mm:ss.fff zz",
                "ddd, d MMM yyyy HH:mm:ss.ff zzzz",
                "ddd, d MMM yyyy HH:mm:ss.f zzzz",
                "ddd, d MMM yyyy HH:mm:ss zzzz",
                "ddd, d MMM yyyy HH:mm:ss zzz",
                "ddd, d MMM yyyy HH:mm:ss zz",

                "ddd, d MMM yy HH:mm:ss.fffffff zzzz",
                "ddd, d MMM yy HH:mm:ss.ffffff zzzz",
                "ddd, d MMM yy HH:mm:ss.fffff zzzz",
                "ddd, d MMM yy HH:mm:ss.ffff zzzz",
                "ddd, d MMM yy HH:mm:ss.fff zzzz",
                "ddd, d MMM yy HH:mm:ss.fff zzz",
                "ddd, d MMM yy HH:mm:ss.fff zz",
                "ddd, d MMM yy HH:mm:ss.ff zzzz",
                "ddd, d MMM yy HH:mm:ss.f zzzz",
                "ddd, d MMM yy HH:mm:ss zzzz",
                "ddd, d MMM yy HH:mm:ss zzz",
                "ddd, d MMM yy HH:mm:ss zz",

                "ddd dd MMM yyyy HH:mm:ss zzzz",
                "ddd dd MMM yyyy HH:mm:ss zzz",
                "ddd dd MMM yyyy HH:mm:ss zz",
                "ddd dd MMM yyyy HH:mm:ss z",
                "ddd dd MMM yyyy HH:mm:ss",

                "ddd, dd MMM yy HH:mm zzzz",
                "ddd, dd MMM yy HH:mm zzz",
                "ddd, dd MMM yy HH:mm zz",
                "ddd, dd MMM yy HH:mm z",

                "ddd, dd MMM yy HH:mm:ss zzzz",
                "ddd, dd MMM yy HH:mm:ss zzz",
                "ddd, dd MMM yy HH:mm:ss zz",
                "ddd, dd MMM yy HH:mm:ss z",

                "ddd, dd MMM yyyy HH:mm:ss zzzz",
                "ddd, dd MMM yyyy HH:mm:ss zzz",
                "ddd, dd MMM yyyy HH:mm:ss zz",
                "ddd, dd MMM yyyy HH:mm:ss z",

                "ddd, dd MMM yy HH:mm:ss zzz",
                "ddd, dd MMM yy HH:mm:ss zz",
                "ddd, dd MMM yy HH:mm:ss z",
                "ddd, dd MMM yy HH:mm:ss",

                "ddd, MMM dd yy HH:mm:ss zzz",
                "ddd, MMM dd yy HH:mm:ss zz",
                "ddd, MMM dd yy HH:mm:ss z",
                "ddd, MMM dd yy HH:mm:ss",

                "dd MMM yyyy HH:mm:ss zzzz",
                "dd MMM yyyy HH:mm:ss zzz",
                "dd MMM yyyy HH:mm:ss zz",
                "dd MMM yyyy HH:mm:ss z",

                "dd MMM yyyy HH:mm zzzz",
                "dd MMM yyyy HH:mm zzz",
                "dd MMM yyyy HH:mm zz",
                "dd MMM yyyy HH:mm z",

                "dd MMM yy HH:mm:ss zzz",
                "dd MMM yy HH:mm:ss zz",
                "dd MMM yy HH:mm:ss z",

                "dd MMM yy HH:mm zzzz",
                "dd MMM yy HH:mm zzz",
                "dd MMM yy HH:mm zz",
                "dd MMM yy HH:mm z",

                "yyyy-MM-dd'T'HH:mm:ss zzzz",
                "yyyy-MM-dd'T'HH:mm:ss zzz",
                "yyyy-MM-dd'T'HH:mm:ss zz",
                "yyyy-MM-dd'T'HH:mm:ss z",

                "yyyy-MM-dd'T'HH:mm:ss'Z'",
                "yyyy-MM-dd'T'HH:mm:sszzzz",
                "yyyy-MM-dd'T'HH:mm:sszzz",
                "yyyy-MM-dd'T'HH:mm:sszz",
                "yyyy-MM-dd'T'HH:mm:ssz",

                "yyyy-MM-dd'T'HH:mm:ss.fffzzzz",
                "yyyy-MM-dd'T'HH:mm:ss.fffzzz",
                "yyyy-MM-dd'T'HH:mm:ss.fffzz",
                "yyyy-MM-dd'T'HH:mm:ss.fffz",

                "yyyy-MM-dd'T'HH:mm:ss.fff'Z'",
                "yyyy-MM-dd'T'HH:mm:ss.fff",

                "yyyy-MM-dd'T'HH:mm:ss",
                "yyyy-MM-dd'T'HHmmss.fffzzzz",
                "yyyy-MM-dd'T'HHmmss.fffzzz",
                "yyyy-MM-dd'T'HHmmss.fffzz",
                "yyyy-MM-dd'T'HHmmss.fffz",
                "yyyy-MM-dd'T'HHmmss.fff",
                
                "yyyy-MM-dd'T'HH:mmzzzz",
                "yyyy-MM-dd'T'HH:mmzzz",
                "yyyy-MM-dd'T'HH:mmzz",
                "yyyy-MM-dd'T'HH:mmz",

                "yyyy-MM-dd'T'HH:mm'Z'",
                "yyyy-MM-dd'T'HH:mm",

            	"yyyy-MM-dd hh:mm:ss a",
            	
                "MM/dd/yy HH:mm:ss t", 
				"MM/dd/yy HH:mm:ss",
				"MM/dd/yy",
				
                "MM/dd/yyyy hh:mm:ss a", 
				"MM/dd/yyyy HH:mm:ss t",
				"MM/dd/yyyy HH:mm:ss",
				"MM/dd/yyyy",

				"MMM dd, yyyy", 
				"MMM dd HH:mm",

				"yyyy-MM-dd HH:mm:ss.fff", 
				"yyyy-MM-dd HH:mm:ss'Z'", 
				"yyyy-MM-dd HH:mm:ss", 
				"yyyy-MM-dd",
				
				"yyyy/MM/dd HH:mm:ss zzz",
				"yyyy/MM/dd HH:mm:ss",
				"yyyy/MM/dd",
				
				"MM-dd-yy HH:mm:ss t", 
				"MM-dd-yy HH:mm:ss",
				"MM-dd-yy",
				
				"MM-dd-yyyy hh:mm:ss a", 
				"MM-dd-yyyy HH:mm:ss t",
				"MM-dd-yyyy HH:mm:ss",
				"MM-dd-yyyy",
				
				"EEE MMM d HH:mm:ss zzz yyyy"
        };

        /// <summary>
        /// Static and shared by every DateValue and call: maps a text length to a format recorded
        /// by _CheckPK. The shown code never removes entries.
        /// </summary>
        protected internal static IndexTable FormatCache = new IndexTable();
    }
#endregion // DateUtil

#region RSBException
    /// <summary>
    /// Builds message text and RSBException instances from format strings; its members other than
    /// the empty constructor are static.
    /// </summary>
    public class Messages
    {
        public Messages()
        {
        }

        public static string EnglishCode = "en";
        public static string JapaneseCode = "jp";

        /// <summary>
        /// Null or empty text gives "" without formatting. Otherwise String.Format throws
        /// FormatException when a placeholder has no argument or the braces are unbalanced.
        /// </summary>
        private static string FormatMessage(string a, object[] c)
        {
            string ret = "";

            if (!String.IsNullOrEmpty(a))
            {
                ret = String.Format(a, c);
            }

            return ret as string;
        }

        /// <summary>
        /// Substitutes d only when it has elements, so with no arguments the braces stay literal.
        /// E.g. "Row {0} of {1}" with {3, 10} gives "Row 3 of 10". A null d throws
        /// NullReferenceException.
        /// </summary>
        public static string Localize(INameResolver a, string c,
            object[] d)
        {
            string b = c;
            string lang = currentLanguage;

            // Under the starting language EnglishCode the resolver is skipped even when one is
            // passed.
            if (a != null && !lang.Equals(EnglishCode))
            {
                b = a.Resolve(lang, b);
            }
            
            if(d.Length > 0)
            {
                b = FormatMessage(b, d);
            }

            return b as string;
        }

        public static MelmeTro.RSBException CreateError(INameResolver a, string c,
            string format, object[] d)
        {
            // Same as BuildError with no inner exception.
            Exception e = Messages.BuildError(a, c, format,
                null, d);

            return e as MelmeTro.RSBException;
        }

        public static MelmeTro.RSBException BuildError(INameResolver a, string c,
            string d, System.Exception e, object[] g)
        {
            string t;
            MelmeTro.RSBException ret;

            // The message is localized and formatted first, then wrapped together with code c and
            // inner exception e.
            t = Messages.Localize(a, d, g);
            ret = new MelmeTro.RSBException(c, @t, e);

            // Only when an inner exception exists is its full ToString text passed on with the new
            // exception. CreateError passes null, so this step is skipped there.
            if (e != null)
            {
                Community.CsharpSqlite.SQLiteClient.SqliteTransaction.SetErrorDetails<string, MelmeTro.RSBException>(ret, e.ToString(), 381, 300);
            }

            return ret as MelmeTro.RSBException;
        }
        /// <summary>
        /// Static initializers run in textual order, so EnglishCode is already set here. If this
        /// field moved above EnglishCode it would start as null, and Localize would throw on
        /// lang.Equals.
        /// </summary>
        private static string currentLanguage = Messages.EnglishCode;

        // The statements call these with no name resolver: Format gives the message, Error the
        // exception.
        public static string Format(string format, params object[] args)
        {
            // params turns a call with no arguments into an empty array, so Format("{0}") returns
            // "{0}" unchanged.
            return Localize(null, format, args);
        }

        public static MelmeTro.RSBException Error(string code, string format, params object[] args)
        {
            // Returns the exception without throwing it; the caller decides whether to throw.
            return CreateError(null, code, format, args);
        }
    }

#endregion // RSBException
}
