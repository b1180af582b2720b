/*
 * String helpers and named-encoding byte conversion. EncodeWithName uses a named encoding or falls
 * back to Encoding.Default. GetLegacyBytes chooses ISO-8859-1, or US-ASCII on Windows CE, and
 * precomputes the certificate marker bytes with it.
 */
using System;

namespace App.Data.Sql {
    internal sealed class EncodingHelper : TextConstants {
        internal static String Utf8Name = "UTF-8";
        internal static String DefaultCharset = TextConstants.EmptyString;
        internal static String AsciiName = "US-ASCII";
        internal static String Latin1Name = "ISO-8859-1";
        internal static String Iso2022JpName = "ISO-2022-JP";
        internal static String ShiftJisName = "SJIS";
        internal static String DefaultName = DefaultCharset;
        internal static String DefaultAsciiName = AsciiName;
        /// <summary>
        /// Static initializers run in textual order, so Latin1Name and AsciiName are already set
        /// when GetLegacyBytes runs here; placed below these lines, they would still be null and
        /// the bytes would come from Encoding.Default.
        /// </summary>
        internal static byte[] CertificateBeginBytes = GetLegacyBytes("-----BEGIN CERTIFICATE-----");
        internal static byte[] CertificateEndBytes = GetLegacyBytes("-----END CERTIFICATE-----");
        public static string SubstringFrom(string text, int start) {
            string result = text.Substring(start);
            return result;
        }
        /// <summary>
        /// End is exclusive: text update with start 1 and end 4 gives length 3 and returns pda; an
        /// end below start throws.
        /// </summary>
        public static string SubstringRange(string text, int start, int end) {
            string result = text.Substring(start, end - start);
            return result;
        }
        public static bool EqualsIgnoreCase(string first, string second) {
            bool equal = CompareIgnoreCase(first, second) == 0;
            return equal;
        }
        /// <summary>
        /// Culture-sensitive String.Compare with case ignored; a null sorts before any string and
        /// two nulls compare equal, so EqualsIgnoreCase(null, null) is true.
        /// </summary>
        public static int CompareIgnoreCase(string first, string second) {
            int result = String.Compare(first, second, true);
            return result;
        }
        /// <summary>
        /// Hides TextConstants.GetNewLine and returns Encoding.Default, which GetDefaultBytes and
        /// TextBuilder use for all default byte conversion.
        /// </summary>
        internal static new System.Text.Encoding GetNewLine() {
            System.Text.Encoding encoding = System.Text.Encoding.Default;
            return encoding;
        }
        /// <summary>
        /// A null or empty name falls back to Encoding.Default; any other name goes to
        /// Encoding.GetEncoding, which throws for a name it does not recognise.
        /// </summary>
        internal static byte[] EncodeWithName(string text, string encodingName) {
            byte[] bytes;
            bool noName = encodingName == null || encodingName.Length == 0;
            if (noName) bytes = GetDefaultBytes(text); else bytes = System.Text.Encoding.GetEncoding(encodingName).GetBytes(text);
            return bytes;
        }
        internal static byte[] GetDefaultBytes(string text) {
            byte[] bytes = GetNewLine().GetBytes(text);
            return bytes;
        }
        internal static byte[] GetLegacyBytes(string text) {
            byte[] bytes;
            bool notWindowsCe = System.Environment.OSVersion.Platform != PlatformID.WinCE;
            if (notWindowsCe) bytes = EncodeWithName(text, EncodingHelper.Latin1Name); else bytes = EncodeWithName(text, EncodingHelper.AsciiName);
            return bytes;
        }
    }
}
