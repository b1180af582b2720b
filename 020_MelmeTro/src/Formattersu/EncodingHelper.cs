/*
 * Holds encoding names and certificate marker bytes, and provides string splitting,
 * case-insensitive comparison and string-to-byte encoding helpers. SplitWords does the actual
 * splitting, and the two shorter overloads fix its trim and keep-empty flags. GetPlatformBytes and
 * GetBytesWithEncoding pick an encoding by name and fall back to EncodeText, which uses whatever
 * GetEncoding returns. The class inherits TextConstants, so EmptyString is already set when
 * DefaultEncodingName reads it.
 */
using System;
using System.Text;

namespace Formattersu {
    public class EncodingHelper : TextConstants {
        internal static string Utf8Name = "UTF-8";

        internal static string DefaultEncodingName = EmptyString;

        internal static string AsciiName = "US-ASCII";

        internal static string Latin1Name = "ISO-8859-1";

        internal static string Iso2022JpName = "ISO-2022-JP";

        internal static string ShiftJisName = "SJIS";

        /// <summary>
        /// Static field initializers run in textual order, so this copy only works because
        /// DefaultEncodingName is assigned above it; moving this line above that field would leave
        /// it null.
        /// </summary>
        internal static string FallbackName = DefaultEncodingName;

        internal static string AsciiFallbackName = AsciiName;

        /// <summary>
        /// Byte form of the PEM certificate header, encoded once during type initialization with
        /// ASCII or Latin-1 depending on the platform (see GetPlatformBytes).
        /// </summary>
        internal static byte[] BeginCertificate = GetPlatformBytes("-----BEGIN CERTIFICATE-----");

        internal static byte[] EndCertificate = GetPlatformBytes("-----END CERTIFICATE-----");

        /// <summary>
        /// Splits b at any character in c. When j is true, characters matched by the IsLowerOrSpace
        /// check are trimmed from both ends of each delimited piece; when k is true, pieces that
        /// end up empty are kept. Example: "a,,b" with "," gives ["a","b"], or ["a","","b"] when k
        /// is true. The text after the last separator is added untrimmed and only if it is
        /// non-empty, so a trailing separator never yields an empty last piece. A null or empty b
        /// returns an empty array; c must be non-null when b has text.
        /// </summary>
        public static string[] SplitWords(string b, string c, bool j, bool k) {
            string[] result;
            bool hasText = b != null && b.Length != 0;

            if (!hasText) {
                result = new string[0];
            }
            else {
                char[] chars = b.ToCharArray();
                char[] separators = c.ToCharArray();
                JsonArrayList parts = new JsonArrayList();
                int start = 0;
                // start marks the first character of the current piece; each separator hit closes
                // the piece [start, pos).
                for (int pos = 0; pos < chars.Length; pos++) {
                    for (int sep = 0; sep < separators.Length; sep++) {
                        if (chars[pos] == separators[sep]) {
                            int first = start;
                            int last = pos;
                            if (j) {
                                // Both trimming loops stop once first reaches last, so a piece
                                // made only of matched characters becomes empty rather than
                                // inverted.
                                while (first < last && MelmeTro.ItemFormatters.toxml.IsLowerOrSpace(chars[first], 779, '\u0331')) {
                                    first++;
                                }
                                while (first < last && MelmeTro.ItemFormatters.toxml.IsLowerOrSpace(chars[last - 1], 808, '\u0312')) {
                                    last--;
                                }
                            }
                            if (first != last || k) {
                                // Substring takes an end index, not a length.
                                parts.Add(Substring(b, first, last));
                            }
                            start = pos + 1;
                            // A character that matches several separators still ends only one
                            // piece.
                            break;
                        }
                    }
                }
                if (start < b.Length) {
                    parts.Add(GetToken(b, start));
                }
                result = (string[])parts.ToArray(typeof(string));
            }
            return result;
        }

        public static string[] SplitWithFlag(string b, string c, bool j) {
            object x = SplitWords(b, c, j, false);
            return x as string[];
        }

        public static string[] SplitSimple(string b, string c) {
            object x = SplitWithFlag(b, c, false);
            return (string[])x;
        }

        /// <summary>
        /// Returns the text of b from index c onward via the slicing helper; the as-cast yields
        /// null if the helper returns anything other than a string.
        /// </summary>
        public static string GetToken(string b, int c) {
            object x = MelmeTro.ItemFormatters.tojsonlist.SliceFromIndex<string>(b, c, 874, 833);
            return x as string;
        }

        /// <summary>
        /// Converts the end-exclusive index j into the length j - c before calling the extraction
        /// helper; for example, (b, 2, 5) asks for 3 characters starting at index 2.
        /// </summary>
        public static string Substring(string b, int c, int j) {
            object x = FileReference.ExtractSubstring<string>(b, c, j - c, 227, '\u00F3');
            return x as string;
        }

        /// <summary>
        /// True only when CompareIgnoreCase returns 0.
        /// </summary>
        public static bool IsEqualIgnoreCase(string b, string c) {
            bool x = CompareIgnoreCase(b, c) == 0;
            return x;
        }

        /// <summary>
        /// Requests an OrdinalIgnoreCase comparison from the helper and returns its integer result
        /// unchanged.
        /// </summary>
        public static int CompareIgnoreCase(string b, string c) {
            int x = MelmeTro.Formatters.div.V<string, string>(b, c, StringComparison.OrdinalIgnoreCase, 258, 344);
            return x;
        }

        /// <summary>
        /// Supplies the encoding used by EncodeText and therefore by TextBuilder's byte
        /// conversions; the as-cast turns a non-Encoding result into null.
        /// </summary>
        internal static Encoding GetEncoding() {
            object x = MelmeTro.Formatters.readablesize.GetEncodingByCodePage(0, 348, 302);
            return x as Encoding;
        }

        /// <summary>
        /// A null or empty encoding name c falls back to EncodeText. Otherwise Encoding.GetEncoding
        /// resolves the name and throws ArgumentException for a name it does not recognize.
        /// </summary>
        internal static byte[] GetBytesWithEncoding(string b, string c) {
            object x;
            bool j = c != null && c.Length != 0;
            if (!j) {
                x = EncodeText(b);
            }
            else {
                x = Encoding.GetEncoding(c).GetBytes(b);
            }
            return (byte[])x;
        }

        internal static byte[] EncodeText(string b) {
            byte[] x = GetEncoding().GetBytes(b);
            return x;
        }

        internal static byte[] GetPlatformBytes(string b) {
            byte[] x;
            // On Windows CE the text is encoded as US-ASCII; on every other platform it is encoded
            // as ISO-8859-1.
            bool j = Environment.OSVersion.Platform != PlatformID.WinCE;
            if (!j) {
                x = GetBytesWithEncoding(b, AsciiName);
            }
            else {
                x = GetBytesWithEncoding(b, Latin1Name);
            }
            return x;
        }
    }
}
