/*
 * String helpers: charset names, splitting on delimiter characters, substring and case-insensitive
 * comparison wrappers, and string-to-byte encoding. Encoding goes through GetBytesWithEncoding,
 * which falls back to the Encoding from GetDotNetTag when no charset is named. GetBytesPlatform
 * chooses ISO-8859-1 or US-ASCII depending on the platform.
 */
using System;
using System.Text;

namespace AS2Connector34y
{
    internal sealed class StringUtil : TextConstants
    {
        internal static string Utf8Name = "UTF-8";
        /// <summary>
        /// An empty or null charset name makes GetBytesWithEncoding fall back to GetBytesDefault.
        /// </summary>
        internal static string DefaultName = TextConstants.emptyString;
        internal static string AsciiName = "US-ASCII";
        internal static string Latin1Name = "ISO-8859-1";
        internal static string Iso2022JpName = "ISO-2022-JP";
        internal static string ShiftJisName = "SJIS";
        internal static string DefaultCharset = DefaultName;
        internal static string AsciiAlias = AsciiName;
        /// <summary>
        /// PEM certificate boundary markers as bytes. Both charsets that GetBytesPlatform can pick
        /// give the same bytes for these ASCII-only strings.
        /// </summary>
        internal static byte[] BeginCertificateMarker = GetBytesPlatform("-----BEGIN CERTIFICATE-----");
        internal static byte[] EndCertificateMarker = GetBytesPlatform("-----END CERTIFICATE-----");
        public static string NullToEmpty(string value)
        {
            string ret;
            if (value == null)
                ret = emptyString;
            else
                ret = value;
            return ret;
        }
        /// <summary>
        /// delimiters is a set of single characters, not one separator string: each character in it
        /// ends a part. A null or empty value gives an empty array, and delimiters must not be
        /// null. Example without trim, with value "a,,b," and delimiter ",": "a" is added, the
        /// empty part between the commas is dropped, "b" is added, and nothing follows the final
        /// comma, so the result is ["a","b"], or ["a","","b"] with keepEmpty.
        /// </summary>
        public static string[] SplitString(string value, string delimiters, bool trim, bool keepEmpty)
        {
            if (value == null || value.Length == 0)
                return new string[0];
            char[] chars = value.ToCharArray();
            char[] delimiterChars = delimiters.ToCharArray();
            RecordList parts = new RecordList();
            int start = 0;
            for (int pos = 0; pos < chars.Length; pos++)
            {
                for (int d = 0; d < delimiterChars.Length; d++)
                {
                    if (chars[pos] == delimiterChars[d])
                    {
                        int first = start;
                        int last = pos;
                        // With trim, leading and trailing characters for which CharClassifier.d
                        // holds are skipped before the part is taken. The first < last check keeps
                        // the two loops from crossing.
                        if (trim)
                        {
                            while (first < last && CharClassifier.d(chars[first], 930, 977))
                                first++;
                            while (first < last && CharClassifier.d(chars[last - 1], 866, 785))
                                last--;
                        }
                        if (first != last || keepEmpty)
                        {
                            parts.Add(SubstringRange(value, first, last));
                        }
                        // break stops checking the other delimiters once one has matched, so a
                        // single character ends at most one part.
                        start = pos + 1;
                        break;
                    }
                }
            }
            // Text after the last delimiter becomes the final part. When value ends with a
            // delimiter, start equals Length and nothing more is added.
            if (start < value.Length)
            {
                parts.Add(SubstringFrom(value, start));
            }
            string[] ret = (string[])parts.ToArray(typeof(string));
            return ret;
        }
        /// <summary>
        /// Same as SplitString with keepEmpty false, so empty parts are dropped.
        /// </summary>
        public static string[] SplitStringOpt(string value, string delimiters, bool trim)
        {
            string[] ret = SplitString(value, delimiters, trim, false);
            return ret;
        }
        public static string[] SplitStringDefault(string value, string delimiters)
        {
            string[] splitted = SplitStringOpt(value, delimiters, false);
            return splitted;
        }
        public static string SubstringFrom(string value, int startIndex)
        {
            string ret = value.Substring(startIndex);
            return ret;
        }
        public static string SubstringRange(string value, int startIndex, int endIndex)
        {
            // endIndex is exclusive, so SubstringRange("hello", 1, 3) returns "el".
            string ret = value.Substring(startIndex, endIndex - startIndex);
            return ret;
        }
        public static bool EqualsIgnoreCase(string valueA, string valueB)
        {
            bool equals = CompareIgnoreCase(valueA, valueB) == 0;
            return equals;
        }
        public static int CompareIgnoreCase(string valueA, string valueB)
        {
            // Ordinal comparison that ignores case and does not depend on culture. A null sorts
            // before any string, and two nulls compare equal.
            int ret = String.Compare(valueA, valueB, StringComparison.OrdinalIgnoreCase);
            return ret;
        }
        /// <summary>
        /// Hides the inherited TextConstants.GetDotNetTag, which returns a string, with a version
        /// that returns the Encoding used by GetBytesDefault and by TextBuilder.
        /// </summary>
        internal static new Encoding GetDotNetTag()
        {
            Encoding encoding = (Encoding)DigestAlgorithmSet.GetEncoding(75, 16);
            return encoding;
        }
        internal static byte[] GetBytesWithEncoding(string value, string charset)
        {
            byte[] bytes;
            if (charset == null || charset.Length == 0)
                bytes = GetBytesDefault(value);
            else
                bytes = Encoding.GetEncoding(charset).GetBytes(value);
            return bytes;
        }
        internal static byte[] GetBytesDefault(string value)
        {
            byte[] bytes = GetDotNetTag().GetBytes(value);
            return bytes;
        }
        internal static byte[] GetBytesPlatform(string value)
        {
            byte[] bytes;
            // Windows CE uses US-ASCII; every other platform uses ISO-8859-1.
            if (Environment.OSVersion.Platform != PlatformID.WinCE)
            {
                bytes = GetBytesWithEncoding(value, Latin1Name);
            }
            else
            {
                bytes = GetBytesWithEncoding(value, AsciiName);
            }
            return bytes;
        }
    }
}
