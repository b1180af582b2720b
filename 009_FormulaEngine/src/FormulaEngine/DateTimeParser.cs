/*
 * Converts text to a DateTime, first with the caller's format provider and then with fallbacks for
 * mail- and feed-style timestamps. ParseDate tries a plain parse, then a parse with any trailing
 * parenthesised comment cut off, then swaps UTC and UT for GMT and hands the text to
 * TryParseRfc822. That method turns a trailing zone name into a numeric offset with
 * ReplaceTimeZone and matches the result against the pattern list that GetFormats builds once and
 * keeps in a static field. If every step fails, the exception from the first parse is thrown
 * again.
 */
namespace FormulaEngine
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;

    internal class DateTimeParser
    {
        /// <summary>
        /// Cache of the exact-match patterns. It starts empty so that the first call to GetFormats
        /// fills it, and later calls reuse the same array.
        /// </summary>
        private static string[] formats = new string[0];

        [System.Runtime.CompilerServices.SpecialName]
        private static string[] GetFormats()
        {
            string[] result;
            if (formats.Length > 0)
            {
                result = formats;
            }
            else
            {
                var list = new List<string>();
                // The variants cover a two- or one-digit day, a four- or two-digit year, from
                // seven down to no fractional-second digits, and offsets written as zz, zzz or
                // zzzz. They are followed by an ISO 8601 style pair and the invariant culture's
                // universal and sortable patterns.
                string[] patterns = new string[] {
                "ddd',' dd MMM yyyy HH':'mm':'ss'.'fffffff zzzz",
                "ddd',' dd MMM yyyy HH':'mm':'ss'.'ffffff zzzz",
                "ddd',' dd MMM yyyy HH':'mm':'ss'.'fffff zzzz",
                "ddd',' dd MMM yyyy HH':'mm':'ss'.'ffff zzzz",
                "ddd',' dd MMM yyyy HH':'mm':'ss'.'fff zzzz",
                "ddd',' dd MMM yyyy HH':'mm':'ss'.'ff zzzz",
                "ddd',' dd MMM yyyy HH':'mm':'ss'.'f zzzz",
                "ddd',' dd MMM yyyy HH':'mm':'ss zzzz",
                "ddd',' dd MMM yyyy HH':'mm':'ss zzz",
                "ddd',' dd MMM yyyy HH':'mm':'ss zz",
                "ddd',' dd MMM yy HH':'mm':'ss'.'fffffff zzzz",
                "ddd',' dd MMM yy HH':'mm':'ss'.'ffffff zzzz",
                "ddd',' dd MMM yy HH':'mm':'ss'.'fffff zzzz",
                "ddd',' dd MMM yy HH':'mm':'ss'.'fff zzzz",
                "ddd',' dd MMM yy HH':'mm':'ss'.'ff zzzz",
                "ddd',' dd MMM yy HH':'mm':'ss'.'f zzzz",
                "ddd',' dd MMM yy HH':'mm':'ss zzzz",
                "ddd',' dd MMM yy HH':'mm':'ss zzz",
                "ddd',' dd MMM yy HH':'mm':'ss zz",
                "ddd',' d MMM yyyy HH':'mm':'ss'.'fffffff zzzz",
                "ddd',' d MMM yyyy HH':'mm':'ss'.'ffffff zzzz",
                "ddd',' d MMM yyyy HH':'mm':'ss'.'fffff zzzz",
                "ddd',' d MMM yyyy HH':'mm':'ss'.'ffff zzzz",
                "ddd',' d MMM yyyy HH':'mm':'ss'.'fff zzzz",
                "ddd',' d MMM yyyy HH':'mm':'ss'.'ff zzzz",
                "ddd',' d MMM yyyy HH':'mm':'ss'.'f zzzz",
                "ddd',' d MMM yyyy HH':'mm':'ss zzzz",
                "ddd',' d MMM yyyy HH':'mm':'ss zzz",
                "ddd',' d MMM yyyy HH':'mm':'ss zz",
                "ddd',' d MMM yy HH':'mm':'ss'.'fffffff zzzz",
                "ddd',' d MMM yy HH':'mm':'ss'.'ffffff zzzz",
                "ddd',' d MMM yy HH':'mm':'ss'.'fffff zzzz",
                "ddd',' d MMM yy HH':'mm':'ss'.'ffff zzzz",
                "ddd',' d MMM yy HH':'mm':'ss'.'fff zzzz",
                "ddd',' d MMM yy HH':'mm':'ss'.'ff zzzz",
                "ddd',' d MMM yy HH':'mm':'ss'.'f zzzz",
                "ddd',' d MMM yy HH':'mm':'ss zzzz",
                "ddd',' d MMM yy HH':'mm':'ss zzz",
                "ddd',' d MMM yy HH':'mm':'ss zz",
                "yyyy'-'MM'-'dd'T'HH':'mm':'ss'.'fffffffK",
                "yyyy'-'MM'-'dd'T'HH':'mm':'ss",
                DateTimeFormatInfo.InvariantInfo.UniversalSortableDateTimePattern,
                DateTimeFormatInfo.InvariantInfo.SortableDateTimePattern
         };
                list.AddRange(patterns);
                formats = list.ToArray();
                result = formats;
            }

            return result;
        }

        /// <summary>
        /// Parses value with provider, falling back first to a comment-free parse and then to the
        /// RFC 822 style path. Returns a DateTime or throws the exception raised by the first
        /// DateTime.Parse.
        /// </summary>
        public static DateTime ParseDate(string value, IFormatProvider provider)
        {
            DateTime result;
            bool parsed;
            try
            {
                result = DateTime.Parse(value, provider);
            }
            catch (Exception ex)
            {
                // Second try: text such as "... +0000 (Eastern)" parses once the bracketed part is
                // dropped.
                DateTime stripped = ParseWithoutComment(value, provider, out parsed);
                if (parsed)
                {
                    return stripped;
                }
                // Spells UTC and UT as GMT so that ReplaceTimeZone sees one name for a zero offset
                // and turns it into +00:00.
                value = value.Replace("UTC", "GMT").Replace("UT", "GMT");

                if (TryParseRfc822(value, out result))
                {
                    return result;
                }
                // Neither fallback worked, so the caller gets the failure from the plain parse
                // rather than one from a fallback.
                throw ex;
            }
            return result;
        }

         /// <summary>
         /// Wraps DateTime.Parse on the comment-free text. parsed tells the caller whether result
         /// holds a real value; on failure result stays the default DateTime.
         /// </summary>
         private static DateTime ParseWithoutComment(string value, IFormatProvider provider, out bool parsed)
         {
            parsed = false;
            DateTime result;
            result = new DateTime();
            string stripped = StripComment(value);
            try
            {
                result = DateTime.Parse(stripped, provider);
                parsed = true;
            }
            catch (Exception)
            {
                parsed = false;
            }

            return result;
        }

         /// <summary>
         /// Cuts everything from the first '(' onward and then drops at most one space before it,
         /// so "10:00:00 GMT (note)" becomes "10:00:00 GMT". Text without '(' is returned as is.
         /// </summary>
         private static string StripComment(string value)
         {
            string result = value;
            if (value.IndexOf('(') > -1)
            {
                result = value.Remove(value.IndexOf('('));
                if (result.EndsWith(" "))
                {
                    result = result.Substring(0, result.Length - 1);
                }
            }

            return result;
        }

         /// <summary>
         /// Replaces a trailing named zone with a numeric offset that the zzz patterns can read.
         /// The match ignores case and needs a space before the name, and that space is kept, so
         /// "... 04:00:00 EST" becomes "... 04:00:00 -05:00". Text ending in none of the names is
         /// returned unchanged.
         /// </summary>
         private static string ReplaceTimeZone(string value)
         {
            string result = string.Empty;
            if (value.EndsWith(" UT", StringComparison.OrdinalIgnoreCase))
            {
                result = value.Substring(0, value.LastIndexOf(" UT") + 1) + "+00:00";
            }
            else if (value.EndsWith(" GMT", StringComparison.OrdinalIgnoreCase))
            {
                result = value.Substring(0, value.LastIndexOf(" GMT") + 1) + "+00:00";
            }
            else if (value.EndsWith(" EST", StringComparison.OrdinalIgnoreCase))
            {
                result = value.Substring(0, value.LastIndexOf(" EST") + 1) + "-05:00";
            }
            else if (value.EndsWith(" EDT", StringComparison.OrdinalIgnoreCase))
            {
                result = value.Substring(0, value.LastIndexOf(" EDT") + 1) + "-04:00";
            }
            else if (value.EndsWith(" CST", StringComparison.OrdinalIgnoreCase))
            {
                result = value.Substring(0, value.LastIndexOf(" CST") + 1) + "-06:00";
            }
            else if (value.EndsWith(" CDT", StringComparison.OrdinalIgnoreCase))
            {
                result = value.Substring(0, value.LastIndexOf(" CDT") + 1) + "-05:00";
            }
            else if (value.EndsWith(" MST", StringComparison.OrdinalIgnoreCase))
            {
                result = value.Substring(0, value.LastIndexOf(" MST") + 1) + "-07:00";
            }
            else if (value.EndsWith(" MDT", StringComparison.OrdinalIgnoreCase))
            {
                result = value.Substring(0, value.LastIndexOf(" MDT") + 1) + "-06:00";
            }
            else if (value.EndsWith(" PST", StringComparison.OrdinalIgnoreCase))
            {
                result = value.Substring(0, value.LastIndexOf(" PST") + 1) + "-08:00";
            }
            else if (value.EndsWith(" PDT", StringComparison.OrdinalIgnoreCase))
            {
                result = value.Substring(0, value.LastIndexOf(" PDT") + 1) + "-07:00";
            }
            else if (value.EndsWith(" Z", StringComparison.OrdinalIgnoreCase))
            {
                result = value.Substring(0, value.LastIndexOf(" Z") + 1) + "+00:00";
            }
            else if (value.EndsWith(" A", StringComparison.OrdinalIgnoreCase))
            {
                result = value.Substring(0, value.LastIndexOf(" A") + 1) + "-01:00";
            }
            else if (value.EndsWith(" M", StringComparison.OrdinalIgnoreCase))
            {
                result = value.Substring(0, value.LastIndexOf(" M") + 1) + "-12:00";
            }
            else if (value.EndsWith(" N", StringComparison.OrdinalIgnoreCase))
            {
                result = value.Substring(0, value.LastIndexOf(" N") + 1) + "+01:00";
            }
            else if (value.EndsWith(" Y", StringComparison.OrdinalIgnoreCase))
            {
                result = value.Substring(0, value.LastIndexOf(" Y") + 1) + "+12:00";
            }
            else
            {
                result = value;
            }

            return result;
        }

         /// <summary>
         /// Returns false for null or empty text. Otherwise it normalises the zone, tries each
         /// pattern from GetFormats under the invariant culture, and then tries a loose parse under
         /// the current culture. Either success is shifted to universal time by AdjustToUniversal
         /// and marked with DateTimeKind.Utc.
         /// </summary>
         private static bool TryParseRfc822(string value, out DateTime date)
         {
            bool parsed = false;
            date = DateTime.MinValue;
            if (!string.IsNullOrEmpty(value))
            {
                string normalized = ReplaceTimeZone(value);
                DateTime candidate;
                if (DateTime.TryParseExact(ReplaceTimeZone(value), GetFormats(), DateTimeFormatInfo.InvariantInfo, DateTimeStyles.AdjustToUniversal, out candidate))
                {
                    // SpecifyKind only relabels the value; the shift to UTC has already been done
                    // by AdjustToUniversal.
                    date = DateTime.SpecifyKind(candidate, DateTimeKind.Utc);
                    parsed = true;
                }
                else if (!parsed && DateTime.TryParse(normalized, CultureInfo.CurrentCulture, DateTimeStyles.AdjustToUniversal, out candidate))
                {
                    date = DateTime.SpecifyKind(candidate, DateTimeKind.Utc);
                    parsed = true;
                }
            }

            return parsed;
        }
    }
}
