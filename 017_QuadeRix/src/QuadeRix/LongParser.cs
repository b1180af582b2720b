/*
 * Static helpers that turn text into long values, differing in how they treat null and bad input.
 */
using System;
using MelmeTro;

namespace QuadeRix
{
    public class LongParser
    {
		/// <summary>Parses a long integer; false when the text is none. The last two arguments are not used.</summary>
		internal static bool TryParse<T0>(T0 text, ref long value, int key1, int key2) where T0 : class
		{
			return long.TryParse((string)(object)text, out value);
		}

        public const string NamespaceTag = "<ns prefix='feed' name='http://www.melmetro.com/ns?BeldeVio/v2/'/>";

        /// <summary>
        /// Null gives 0. Otherwise the text is trimmed, so " 42 " gives 42, and anything unparsable
        /// becomes an RSBException quoting the value.
        /// </summary>
        public static long ParseLong(string val)
        {
            if (val == null)
                return 0;
            try
            {
                return long.Parse(val.Trim());
            }
            catch (Exception)
            {
                throw new RSBException("rsb:StrFormat", "Error parsing long value [" + val + "]");
            }
        }

        /// <summary>
        /// Uses the same trimming, but both null and unparsable text give defaultVal instead of
        /// failing.
        /// </summary>
        public static long ParseLongOrDefault(string val, long defaultVal)
        {
            if (val == null)
                return defaultVal;
            try
            {
                return long.Parse(val.Trim());
            }
            catch (Exception)
            {
                return defaultVal;
            }
        }
    }
}
