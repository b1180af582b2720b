/*
 * Converts date strings to DateTime by trying progressively looser parses: the standard
 * DateTime.Parse first, then the same parse after cutting off any parenthesized suffix, then exact
 * formats after a trailing zone abbreviation is turned into an offset. Parse is the only public
 * entry point and runs these steps in order. The last step uses the shared TryFormats list, which
 * is built on first use.
 */
using System;
using System.Globalization;

namespace MelmeTro.core
{
    public class ExtendedDateTime
    {
        public static DateTime Parse(string s)
        {
            DateTime ret = DateTime.MinValue;
            try
            {
                // Culture-aware standard parse; if it succeeds, no other step runs.
                ret = DateTime.Parse(s);
            }
            catch (Exception e)
            {
                bool success;
                // The overload is picked by the out parameter's type: this out bool call goes to
                // the suffix-stripping parse.
                DateTime tmp = parse(s, out success);
                if (success)
                {
                    ret = tmp;
                }
                else
                {
                    // Last attempt sends the string as given, then a reshaped copy (every space becomes
                    // "T" and every colon is dropped), to the format list and zone-abbreviation handling.
                    string original = s;
                    s = s.Replace(" ", "T");
                    s = s.Replace(":", "");
                    // The || short-circuits, so the reshaped copy is only tried when the original
                    // fails; either call fills ret.
                    if (parse(original, out ret) || parse(s, out ret))
                    {
                        return ret;
                    }

                    // When every step fails, the caller gets the exception from the first
                    // DateTime.Parse, not from any later attempt.
                    throw e;
                }
            }

            return ret;

        }


        /// <summary>
        /// Returns default(DateTime) with success false when the stripped string still does not
        /// parse.
        /// </summary>
        private static DateTime parse(string s, out bool success)
        {
            success = false;
            DateTime ret = new DateTime();
            // This runs outside the try, so a null s throws here instead of setting success to
            // false.
            string datetime = ExtendedDateTime.getXsdDatePattern(s);
            try
            {
                ret = DateTime.Parse(datetime);
                success = true;
            }
            catch (Exception e)
            {
                success = false;
            }

            return ret;
        }

        /// <summary>
        /// Removes a parenthesized suffix from the date string
        /// </summary>
        /// <param name="s"></param>
        /// <returns>the date string without the parenthesized suffix</returns>
        static string getXsdDatePattern(string s)
        {
            string ret = s;
            // Only the text before the first '(' is kept, e.g. "2010-05-01 10:00 (Local)" becomes
            // "2010-05-01 10:00 ".
            if (s.IndexOf('(') > -1)
            {
                ret = s.Substring(0, s.IndexOf('('));
                // A '+' right before the parenthesis is also dropped: "10:00+(x)" becomes "10:00".
                if (ret.EndsWith("+"))
                {
                    ret = ret.Substring(0, ret.Length - 1);
                }

            }

            return ret;
        }

        static string getWXRDatePattern(string s)
        {
            string ret = string.Empty;
            // Only a trailing abbreviation is matched, in any letter case. For example, "Tue, 4
            // May 2010 10:00:00 EST" becomes "Tue, 4 May 2010 10:00:00 -05:00", which the "K"
            // formats accept.
            if (s.EndsWith("UTC", StringComparison.OrdinalIgnoreCase))
            {
                // UTC
                ret = s.Substring(0, s.Length - 3) + "Z";
            }
            else if (s.EndsWith("GMT", StringComparison.OrdinalIgnoreCase))
            {
                // GMT
                ret = s.Substring(0, s.Length - 3) + "Z";
            }
            else if (s.EndsWith("EST", StringComparison.OrdinalIgnoreCase))
            {
                // EST
                ret = s.Substring(0, s.Length - 3) + "-05:00";
            }
            else if (s.EndsWith("MST", StringComparison.OrdinalIgnoreCase))
            {
                // MST
                ret = s.Substring(0, s.Length - 3) + "-07:00";
            }
            else if (s.EndsWith("PST", StringComparison.OrdinalIgnoreCase))
            {
                // PST
                ret = s.Substring(0, s.Length - 3) + "-08:00";
            }
            else if (s.EndsWith("CST", StringComparison.OrdinalIgnoreCase))
            {
                // CST
                ret = s.Substring(0, s.Length - 3) + "-06:00";
            }
            else if (s.EndsWith("EDT", StringComparison.OrdinalIgnoreCase))
            {
                // EDT
                ret = s.Substring(0, s.Length - 3) + "-04:00";
            }
            else if (s.EndsWith("MDT", StringComparison.OrdinalIgnoreCase))
            {
                // MDT
                ret = s.Substring(0, s.Length - 3) + "-06:00";
            }
            else if (s.EndsWith("PDT", StringComparison.OrdinalIgnoreCase))
            {
                // PDT
                ret = s.Substring(0, s.Length - 3) + "-07:00";
            }
            else if (s.EndsWith("CDT", StringComparison.OrdinalIgnoreCase))
            {
                // CDT
                ret = s.Substring(0, s.Length - 3) + "-05:00";
            }
            else
            {
                // Strings without a listed abbreviation pass through unchanged.
                ret = s;
            }

            return ret;
        }

        /// <summary>
        /// parses a string with a time zone abbreviation against the known formats
        /// </summary>
        /// <param name="s"></param>
        /// <param name="result"></param>
        /// <returns></returns>
        static bool parse(string s, out DateTime result)
        {
            result = DateTime.MinValue;
            if (string.IsNullOrEmpty(s))
            {
                return false;
            }
            DateTime temp;
            // The whole string must match one format exactly. AdjustToUniversal shifts any parsed
            // offset to UTC.
            bool parsed = DateTime.TryParseExact(getWXRDatePattern(s), TryFormats, DateTimeFormatInfo.CurrentInfo,
                            DateTimeStyles.AdjustToUniversal, out temp);

            if (!parsed)
            {
                return false;
            }
            // SpecifyKind labels the value as Utc without moving its clock time.
            result = DateTime.SpecifyKind(temp, DateTimeKind.Utc);
            return true;
        }

        private static string[] tryFormats = new string[0];

        private static string[] TryFormats
        {
            get
            {
                // The list is built only while the array is empty. After that, the same array is
                // returned on every call, so the culture's sortable pattern is whatever it was on
                // the first read.
                if (tryFormats.Length <= 0)
                {
                    // Each group lists three field orders, with and without seconds and with and
                    // without a zone designator "K".
                    tryFormats = new string[] {
DateTimeFormatInfo.CurrentInfo.SortableDateTimePattern,

"ddd, d MMM yyyy HH':'mm':'ss K",
"MMM, d ddd yyyy HH':'mm':'ss K",
"yyyy, MMM d ddd HH':'mm':'ss K",

"ddd, d MMM yyyy HH':'mm':'ss",
"MMM, d ddd yyyy HH':'mm':'ss",
"yyyy, MMM d ddd HH':'mm':'ss",

"ddd, d MMM yyyy HH':'mm K",
"MMM, d ddd yyyy HH':'mm K",
"yyyy, MMM d ddd HH':'mm K",

"ddd, d MMM yyyy HH':'mm",
"MMM, d ddd yyyy HH':'mm",
"yyyy, MMM d ddd HH':'mm"
                    };
                }

                return tryFormats;
            }
        }

    }
}
