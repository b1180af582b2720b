/*
 * Gathers static helpers shared by the text and byte code: null-to-empty substitution, clamped
 * copies, split and join, folded header lookup, hex formatting, and packing integers to and from
 * byte arrays. The ReadShort, ReadInt and ReadLong families funnel into ReadUnsignedBigEndian, and
 * the ToBytes and Write families into WriteLongBigEndian, so a byte-order change there reaches
 * every fixed-width wrapper. Named encoding and decoding fall back to a default when the name is
 * null or empty, and the platform variants pick US-ASCII on WinCE and ISO-8859-1 elsewhere. The
 * static fields at the end are set in declaration order on first use of the type, and the two
 * certificate markers are encoded then.
 */
using System;
using System.Collections;
using System.Text;
using System.Globalization;
using System.Runtime.CompilerServices;

namespace shared30h
{
    internal sealed class TextCodec : TextConstants
    {
        internal const int ModeNone = 0;
        internal const int ModeSingle = 1;
        internal const int ModeMulti = 2;
        public static long GetUnixSeconds()
        {
            // Divides the value from ArrayCopier.L by 1000 and keeps its low 32 bits, so the
            // result always lies between 0 and 4294967295, whatever the sign or size of the input.
            long result = ArrayCopier.L() / 1000L & 4294967295L;
            return result;
        }
        public static string ToStringOrEmpty(string s)
        {
            // Gives the same result as NonNullString; a null never comes back, so callers can take
            // Length or concatenate without a check.
            return s == null ? EmptyString : s;
        }
        public static byte[] ToBytesOrEmpty(byte[] b)
        {
            return b == null ? EmptyBytes : b;
        }
        public static string NonNullString(string s)
        {
            return s == null ? EmptyString : s;
        }
        public static byte[] CopyBytes(byte[] a)
        {
            // Any non-null input gets a fresh copy, so the caller may change it without touching
            // the original array.
            return a == null ? EmptyBytes : CopyRange(a, 0, a.Length);
        }
        /// <summary>
        /// Clamps rather than throws: offset is pulled into 0..a.Length, a negative length becomes
        /// 0, and length is cut to what remains. For a 5-byte array, offset 3 and length 10 copy 2
        /// bytes; offset 7 becomes 5 and yields an empty array.
        /// </summary>
        public static byte[] SafeSubArray(byte[] a, int offset, int length)
        {
            if (a == null)
            {
                return EmptyBytes;
            }
            if (offset < 0)
            {
                offset = 0;
            }
            else if (offset > a.Length)
            {
                offset = a.Length;
            }
            if (length < 0)
            {
                length = 0;
            }
            if (offset + length > a.Length)
            {
                length = a.Length - offset;
            }
            return CopyRange(a, offset, length);
        }
        /// <summary>
        /// Does no bounds handling of its own; both callers pass a range that already fits.
        /// </summary>
        private static byte[] CopyRange(byte[] a, int offset, int length)
        {
            byte[] array = new byte[length];
            Array.Copy(a, offset, array, 0, length);
            return array;
        }
        internal static byte[] EncodeToBytes(string s)
        {
            return s == null ? EmptyBytes : EncodeDefault(s);
        }
        internal static string TrimTrailingLineBreaks(string s)
        {
            string result;
            if (s == null || s.Length == 0)
            {
                result = EmptyString;
            }
            else
            {
                result = EmptyString;
                // Scans back past every trailing '\r' and '\n', keeps the rest and appends exactly
                // one NewLineText, so "ab\r\n\n" becomes "ab" plus NewLineText. A string made only
                // of line breaks never hits the break and stays EmptyString, with no newline
                // added.
                int num = s.Length - 1;
                while (num >= 0)
                {
                    if (s[num] != '\r' && s[num] != '\n')
                    {
                        result = SubstringRange(s, 0, num + 1) + NewLineText;
                        break;
                    }
                    num--;
                }
            }
            return result;
        }
        internal static string ParseHeaderValue(string s, string h)
        {
            string text = CharSequenceProvider.u<string>(s, 427, 'Ƭ');
            // The ": " suffix is added here so the search below and the later skip by h.Length
            // both include it.
            h += ": ";
            // When StringFinder.b returns true the header is taken to start at position 0;
            // otherwise it is searched for after a NewLineText, and 2 is added to step past that
            // break.
            int num = StringFinder.b<string, string>(text, h, 44, 104) ? 0 : StringIndexFinder.y<string, string>(text, NewLineText + h, 351, 'Ŝ') + 2;
            string result;
            // A failed search gives -1 + 2 = 1, so num == 1 is the not-found case and yields
            // EmptyString.
            if (num == -1 || num == 1)
            {
                result = EmptyString;
            }
            else
            {
                num += h.Length;
                StringBuilder stringBuilder = new StringBuilder();
                // Collects folded lines. Each piece runs up to the next NewLineText, and the next
                // piece starts two positions later. The loop goes on only while the character
                // there is a space or tab, so a continuation line is joined with its leading blank
                // kept. It stops at the last break, at the end of s, or at a line that starts with
                // anything else.
                while (true)
                {
                    int num2 = text.IndexOf(NewLineText, num);
                    stringBuilder.Append((num2 == -1) ? SubstringTail(s, num) : SubstringRange(s, num, num2));
                    num = num2 + 2;
                    if (num2 == -1 || num2 + 2 >= s.Length || (s[num2 + 2] != ' ' && s[num2 + 2] != '\t'))
                    {
                        break;
                    }
                }
                result = stringBuilder.ToString();
            }
            return result;
        }
        internal static int ParseIntOrZero(string v)
        {
            int result;
            try
            {
                // Int32.Parse throws for null, non-numeric and out-of-range text. Every such
                // failure yields 0, so a bad value cannot be told apart from a real 0.
                result = Int32.Parse(v);
            }
            catch (Exception)
            {
                result = 0;
            }
            return result;
        }
        internal static int ReadIntegerOrder(byte[] buf, int off, int len, bool littleEndian)
        {
            int num = 0;
            // The little-endian branch ORs byte j in at bit 8*j; the big-endian branch shifts the
            // total left one byte per step. For bytes 0x12, 0x34 the first gives 0x3412 and the
            // second 0x1234. Callers must keep off + len within buf.
            if (littleEndian)
            {
                for (int num2 = 0; num2 < len; num2++)
                {
                    num |= (buf[off++] & 255) << 8 * num2;
                }
            }
            else
            {
                while (len-- > 0)
                {
                    num = (num << 8) + (buf[off++] & 255);
                }
            }
            return num;
        }
        internal static int ReadUnsignedInt(byte[] buf, int off, int len)
        {
            int result = TextCodec.ReadIntegerOrder(buf, off, len, false);
            return result;
        }
        /// <summary>
        /// Unlike ReadUnsignedBigEndian, this does not stop at the end of buf, so off + len must
        /// fit.
        /// </summary>
        internal static long ReadLongBigEndian(byte[] buf, int off, int len)
        {
            long num = (long)0;
            while (len-- > 0)
            {
                num = ((long)((ulong)num << 8) | (long)((long)(buf[off++] & 255)));
            }
            return num;
        }
        internal static int ParsePositiveInt(string str)
        {
            string text = "Invalid argument: could parse a positive integer value from \"" + str + "\".";
            try
            {
                int num = Int32.Parse(str);
                // Zero is accepted. A negative number falls through to the throw with the first
                // message, while a parse failure replaces that message with one built from the
                // caught exception.
                if (num >= 0)
                {
                    return num;
                }
            }
            catch (Exception x)
            {
                text = "Error parsing positive integer: " + ExceptionText.x<Exception>(x, 'ƻ', 393);
            }
            throw new Exception(text);
        }
        internal static int ParseIntValue(string str)
        {
            int result = Int32.Parse(StringTrimmer.x<string>(str, 248, 249));
            return result;
        }
        internal static byte[] IntToMinimalBytes(int i)
        {
            int num = 4;
            // Counts down from 4 bytes while the top remaining byte is zero, testing masks
            // 0xFF000000, 0xFF0000 and 0xFF00 in turn, and never goes below 1. For 0x1234 it stops
            // at 2 and returns {0x34, 0x12}, low byte first. Zero gives {0}, and any negative
            // value keeps all 4 bytes.
            for (uint num2 = 4278190080u; num > 1 && (num2 & (uint)i) == 0; num--, num2 >>= 8)
            {
            }
            byte[] array = new byte[num];
            for (int j = 0; j < num; j++)
            {
                array[j] = (byte)i;
                i >>= 8;
            }
            return array;
        }
        internal static byte[] IntToBytesBigEndian(int i, int n)
        {
            // n is capped at 4 and the low byte lands last, so (0x1234, 3) gives {0x00, 0x12,
            // 0x34}. Asking for fewer bytes than the value needs drops its high bytes.
            n = Math.Min(n, 4);
            byte[] array = new byte[n];
            for (int j = 0; j < n; j++)
            {
                array[n - j - 1] = (byte)(i & 255);
                i >>= 8;
            }
            byte[] result = array;
            return result;
        }
        internal static int ReadIntBigEndian(byte[] buf, int off, int len)
        {
            // Reads at most 4 bytes and never past the end of buf, so a short buffer yields a
            // smaller value instead of an exception. With {0x01, 0x02}, off 1 and len 4, it reads
            // one byte and returns 2.
            len = Math.Min(len, 4);
            len = Math.Min(len, buf.Length - off);
            int num = 0;
            for (int num2 = off; num2 < off + len; num2++)
            {
                num = (num << 8) + (buf[num2] & 255);
            }
            int result = num;
            return result;
        }
        internal static string FormatTwoDigits(int i)
        {
            string text;
            try
            {
                text = MelmeTro.FeedOps.JoinState.ToUpperText<string>(FormatIntAsHex(i), 89, 101);
                // Forces exactly two characters: a longer text keeps its first two, and a single
                // character gets a leading "0". Any exception raised on the way is replaced with a
                // plain "Invalid argument." exception.
                if (text.Length > 2)
                {
                    text = text.Substring(0, 2);
                }
                else if (text.Length < 2)
                {
                    text = "0" + text;
                }
            }
            catch (Exception)
            {
                throw new Exception("Invalid argument.");
            }
            return text;
        }
        internal static string BytesToSpacedHex(byte[] bytes)
        {
            string result = JoinHexBytes(bytes, " ");
            return result;
        }
        internal static string JoinHexBytes(byte[] bytes, string separator)
        {
            string result;
            // A null array yields EmptyString. The separator goes only between items, so three
            // bytes give three two-character groups with two separators.
            if (bytes == null)
            {
                result = EmptyString;
            }
            else
            {
                StringAccumulator kAX = new StringAccumulator();
                for (int num = 0; num < bytes.Length; num++)
                {
                    kAX.Append(FormatTwoDigits((int)bytes[num]));
                    if (num < bytes.Length - 1)
                    {
                        kAX.Append(separator);
                    }
                }
                result = kAX.ToString();
            }
            return result;
        }
        internal static bool BytesEqual(byte[] a, byte[] b)
        {
            bool result;
            // Two nulls are equal and exactly one null is not. Otherwise the lengths must match
            // and then every byte, with the first mismatch returning at once.
            if (a == null && b == null)
            {
                result = true;
            }
            else if (a == null || b == null || a.Length != b.Length)
            {
                result = false;
            }
            else
            {
                for (int num = 0; num < a.Length; num++)
                {
                    if (a[num] != b[num])
                    {
                        result = false;
                        return result;
                    }
                }
                result = true;
            }
            return result;
        }
        internal static string NormalizeLineEndings(string str)
        {
            StringAccumulator kAX = new StringAccumulator();
            // c remembers the previous character and is reset to '\0' after a consumed pair or a
            // blank. A lone '\n' or '\r', and either order of the pair, each become one "\r\n",
            // while "\n\n" stays two breaks. A run of spaces and tabs shrinks to one space, and is
            // dropped at the start or right after a break, so "a  b\r\n  c" becomes "a b\r\nc". A
            // null str throws at str.Length.
            char c = '\0';
            for (int num = 0; num < str.Length; num++)
            {
                char c2 = str[num];
                switch (c2)
                {
                    case '\n':
                        // The second character of a pair emits nothing, because its first already
                        // wrote the full "\r\n".
                        if (c == '\r')
                        {
                            c = '\0';
                            continue;
                        }
                        kAX.Append("\r\n");
                        break;
                    case '\r':
                        if (c == '\n')
                        {
                            c = '\0';
                            continue;
                        }
                        kAX.Append("\r\n");
                        break;
                    case '\t':
                    case ' ':
                        if (c != '\n' && c != '\r' && c != '\0')
                        {
                            kAX.Append(' ');
                        }
                        // Clearing c makes the next blank see '\0' and be skipped, which is what
                        // collapses a run.
                        c = '\0';
                        continue;
                    default:
                        kAX.Append(c2);
                        break;
                }
                c = c2;
            }
            return kAX.ToString();
        }
        public static int RoundUpToMultiple(int value, int multiple)
        {
            // An exact multiple stays where it is, e.g. (8,4) gives 8 and (9,4) gives 12. Zero
            // multiple throws a division error.
            int result = value + (multiple - value % multiple) % multiple;
            return result;
        }
        public static string JoinStrings(string separator, string[] parts)
        {
            // A null array joins zero items and yields EmptyString.
            string result = JoinRange(separator, parts, 0, (parts != null) ? parts.Length : 0);
            return result;
        }
        public static string JoinRange(string separator, string[] parts, int start, int count)
        {
            string result;
            if (parts == null)
            {
                result = EmptyString;
            }
            else
            {
                // count is clamped to the items left after start, so 3 parts with start 1 and
                // count 5 join parts 1 and 2.
                int end = start + Math.Min(count, parts.Length - start);
                StringBuilder stringBuilder = new StringBuilder();
                for (int num = start; num < end; num++)
                {
                    if (num != start)
                    {
                        stringBuilder.Append(separator);
                    }
                    stringBuilder.Append(parts[num]);
                }
                result = stringBuilder.ToString();
            }
            return result;
        }
        public static string[] SplitString(string text, string delimiters, bool trim, bool keepEmpty)
        {
            string[] result;
            if (text == null || text.Length == 0)
            {
                result = new string[0];
            }
            else
            {
                char[] array = text.ToCharArray();
                char[] array2 = delimiters.ToCharArray();
                // Splits on any single character from delimiters, not on delimiters as one string.
                // Each segment ending at a delimiter is optionally trimmed, with CharClassifier.L
                // deciding which edge characters go. It is kept only when non-empty or when
                // keepEmpty is set. With "," on "a,,b" the result is {"a","b"}, or {"a","","b"}
                // with keepEmpty.
                ArrayList arrayList = new ArrayList();
                int num = 0;
                for (int num2 = 0; num2 < array.Length; num2++)
                {
                    for (int num3 = 0; num3 < array2.Length; num3++)
                    {
                        if (array[num2] == array2[num3])
                        {
                            int num5 = num;
                            int num6 = num2;
                            if (trim)
                            {
                                while (num5 < num6 && CharClassifier.L(array[num5], 637, 'ȏ'))
                                {
                                    num5++;
                                }
                                while (num5 < num6 && CharClassifier.L(array[num6 - 1], 867, '̑'))
                                {
                                    num6--;
                                }
                            }
                            if (num5 != num6 || keepEmpty)
                            {
                                arrayList.Add(SubstringRange(text, num5, num6));
                            }
                            num = num2 + 1;
                            break;
                        }
                    }
                }
                // The segment after the last delimiter is added untrimmed and only when non-empty,
                // so "a," gives {"a"} even with keepEmpty.
                if (num < text.Length)
                {
                    arrayList.Add(SubstringTail(text, num));
                }
                result = (string[])arrayList.ToArray(typeof(string));
            }
            return result;
        }
        public static string[] SplitStringSimple(string text, string delimiters, bool trim)
        {
            string[] result = SplitString(text, delimiters, trim, false);
            return result;
        }
        public static string[] SplitOnString(string text, string delimiters)
        {
            // delimiters is treated as a set of single characters here too.
            string[] result = SplitStringSimple(text, delimiters, false);
            return result;
        }
        public static int IndexOfObject(object[] items, object value)
        {
            for (int i = 0; i < items.Length; i++)
            {
                // A match is whatever ObjectFinder.f reports for the pair; the first matching
                // index wins.
                if (ObjectFinder.f<object, object>(value, items[i], 522, 'ȳ'))
                {
                    return i;
                }
            }
            return -1;
        }
        public static bool ContainsObject(object[] items, object value)
        {
            bool result = IndexOfObject(items, value) >= 0;
            return result;
        }
        public static bool ContainsInBoth(object[] first, object[] second, object value)
        {
            // True only when value is found in both arrays.
            bool result = ContainsObject(first, value) && ContainsObject(second, value);
            return result;
        }
        public static string FirstCharAndRest(string text)
        {
            // Only the first character goes through ToUpperText; the rest is appended unchanged.
            string result = MelmeTro.FeedOps.JoinState.ToUpperText<string>(SubstringRange(text, 0, 1), 384, 444) + SubstringTail(text, 1);
            return result;
        }
        public static long ParseLongValue(string value)
        {
            long result = ParseLongWithBase(value, 10);
            return result;
        }
        public static long ParseLongWithBase(string value, int radix)
        {
            // Radix 16 selects NumberStyles.HexNumber; every other radix, 8 and 2 included, passes
            // NumberStyles.Integer.
            long result = MelmeTro.BeldeVio.VCardPair.u<string>(value, (radix == 16) ? NumberStyles.HexNumber : NumberStyles.Integer, 837, '̐');
            return result;
        }
        public static char CharAtIndex(StringAccumulator builder, int index)
        {
            char result = builder.CharAt(index);
            return result;
        }
        public static string SubstringOfBuilder(StringAccumulator builder, int start, int end)
        {
            // end is exclusive and becomes a length, so (builder, 2, 5) takes three characters.
            string result = builder.Substring(start, end - start);
            return result;
        }
        public static string SubstringFromBuilder(StringAccumulator builder, int start)
        {
            string result = SubstringOfBuilder(builder, start, builder.Length);
            return result;
        }
        public static string SubstringTail(string text, int start)
        {
            string result = SubstringProvider.K<string>(text, start, 'Ǻ', 460);
            return result;
        }
        public static string SubstringRange(string text, int start, int end)
        {
            // Uses the same exclusive-end rule as SubstringOfBuilder, converted to a start and a
            // length.
            string result = MelmeTro.FileOps.FilePatternFilter.k<string>(text, start, end - start, 'ɯ', 'ȉ');
            return result;
        }
        public static bool EqualsIgnoreCase(string first, string second)
        {
            // Compares with StringComparison.OrdinalIgnoreCase, so no culture rules apply.
            bool result = CompareOrdinalIgnoreCase(first, second) == 0;
            return result;
        }
        public static int CompareStrings(string first, string second)
        {
            int result = global::StringComparer.w<string, string>(first, second, 497, 'Ǭ');
            return result;
        }
        public static int CompareOrdinalIgnoreCase(string first, string second)
        {
            int result = OrdinalComparer.I<string, string>(first, second, StringComparison.OrdinalIgnoreCase, 385, 424);
            return result;
        }
        internal static string DecodeWithNamedEncoding(byte[] a, int start, int n, string encodingName)
        {
            // A null or empty name falls back to DefaultEncodingName, which is US-ASCII.
            if (encodingName == null || encodingName.Length == 0)
            {
                encodingName = DefaultEncodingName;
            }
            string result = OR.J<string>(encodingName, 126, 36).GetString(a, start, n);
            return result;
        }
        internal static string DecodeWithName(byte[] buf, string encodingName)
        {
            string result = DecodeWithNamedEncoding(buf, 0, buf.Length, encodingName);
            return result;
        }
        internal static string DecodeDefault(byte[] buf)
        {
            string result = DecodeDefaultRange(buf, 0, buf.Length);
            return result;
        }
        internal static Encoding GetDefaultEncoding()
        {
            object impl = EncodingProvider.v(660, 745);
            // as yields null when EncodingProvider.v returns something that is not an Encoding.
            return impl as Encoding;
        }
        internal static string DecodeDefaultRange(byte[] buf, int start, int n)
        {
            string result = MelmeTro.BeldeVio.ListAssemblyFeeds.Y<Encoding>(GetDefaultEncoding(), buf, start, n, 'ȼ', 567);
            return result;
        }
        internal static string DecodePlatformBytes(byte[] buf)
        {
            string result = DecodePlatformRange(buf, 0, buf.Length);
            return result;
        }
        internal static string DecodePlatformRange(byte[] buf, int start, int n)
        {
            string result;
            // Only when the platform check yields WinCE is US-ASCII used; every other platform
            // decodes as ISO-8859-1.
            if (PlatformChecker.a<OperatingSystem>(ResourceStringLoader.P('?', 85), 400, 'ƥ') == PlatformID.WinCE)
            {
                result = DecodeWithNamedEncoding(buf, start, n, AsciiName);
            }
            else
            {
                result = DecodeWithNamedEncoding(buf, start, n, Latin1Name);
            }
            return result;
        }
        internal static string DecodeTrimNull(byte[] buf)
        {
            string result;
            // Drops one trailing zero byte, if present, before decoding; earlier zeros stay.
            if (buf != null && buf.Length > 0 && buf[buf.Length - 1] == 0)
            {
                result = DecodeWithFallback(buf, 0, buf.Length - 1);
            }
            else
            {
                result = DecodeWithFallback(buf, 0, buf.Length);
            }
            return result;
        }
        internal static string DecodeWithFallback(byte[] buf, int start, int n)
        {
            string result = MelmeTro.BeldeVio.ListAssemblyFeeds.Y<Encoding>(EncodingProvider.v(920, 998), buf, start, n, 'ǜ', 471);
            return result;
        }
        internal static byte[] EncodeWithName(string text, string encodingName)
        {
            byte[] result;
            // Follows the same null-or-empty rule as decoding, but the fallback here is
            // EncodeDefault rather than a named encoding.
            if (encodingName == null || encodingName.Length == 0)
            {
                result = EncodeDefault(text);
            }
            else
            {
                result = OR.J<string>(encodingName, 326, 284).GetBytes(text);
            }
            return result;
        }
        internal static byte[] EncodeDefault(string s)
        {
            byte[] result = EncodingBytesProvider.d<Encoding, string>(GetDefaultEncoding(), s, 495, 397);
            return result;
        }
        internal static byte[] EncodePlatform(string enc)
        {
            byte[] result;
            if (PlatformChecker.a<OperatingSystem>(ResourceStringLoader.P('̙', 883), 685, 'ʘ') == PlatformID.WinCE)
            {
                result = EncodeWithName(enc, AsciiName);
            }
            else
            {
                result = EncodeWithName(enc, Latin1Name);
            }
            return result;
        }
        internal static byte[] EncodeWithFallback(string enc)
        {
            byte[] result = EncodingBytesProvider.d<Encoding, string>(EncodingProvider.v(280, 358), enc, 609, 515);
            return result;
        }
        internal static string FormatIntAsHex(int i)
        {
            string result = FormatHelperInt.g<string>(ref i, "X", 'ζ', 973);
            return result;
        }
        internal static long ParseHexInt64(string str)
        {
            long result = NumberParser.c<string>(str, NumberStyles.HexNumber, 92, 32);
            return result;
        }
        internal static long ParseHexValue(string str)
        {
            long result = MelmeTro.BeldeVio.VCardPair.u<string>(str, NumberStyles.HexNumber, 828, 'ͩ');
            return result;
        }
        internal static char[] SplitNullChars(string value)
        {
            char[] result = CharArrayConverter.r<string>(value + "\0", '̀', 822);
            return result;
        }
        public static short ReadShortAt(byte[] buf, int off)
        {
            // Keeps the low 16 bits, so {0xFF, 0xFE} gives -2.
            short result = (short)((int)TextCodec.ReadUnsignedBigEndian(buf, off, 2));
            return result;
        }
        public static short ReadShort(byte[] buf)
        {
            short result = TextCodec.ReadShortAt(buf, 0);
            return result;
        }
        public static int ReadIntAt(byte[] buf, int off)
        {
            int result = (int)TextCodec.ReadUnsignedBigEndian(buf, off, 4);
            return result;
        }
        public static int ReadInt(byte[] buf)
        {
            int result = TextCodec.ReadIntAt(buf, 0);
            return result;
        }
        public static long ReadLongAt(byte[] buf, int off)
        {
            long result = TextCodec.ReadUnsignedBigEndian(buf, off, 8);
            return result;
        }
        public static long ReadLong(byte[] buf)
        {
            long result = TextCodec.ReadLongAt(buf, 0);
            return result;
        }
        public static long ReadUnsignedBigEndian(byte[] buf, int off, int len)
        {
            long num = (long)0;
            // Stops at the end of buf, so a range running past it uses only the bytes present:
            // {0x01, 0x02} with off 1 and len 4 returns 2. More than 8 bytes shift the earliest
            // ones out of the long.
            while (len > 0 && off < buf.Length)
            {
                num = ((long)((ulong)num << 8) | (long)((long)(buf[off++] & 255)));
                len--;
            }
            return num;
        }
        public static long ReadUnsignedBigEndianEnd(byte[] buf, int off, int len)
        {
            long num = (long)0;
            // Reads from the last byte of the range back to the first, so the byte at off gets the
            // lowest weight and {0x34, 0x12} gives 0x1234. If off + len exceeds the buffer, the
            // condition fails at once and 0 is returned.
            while (len > 0 && off + len <= buf.Length)
            {
                num = ((long)((ulong)num << 8) | (long)((long)(buf[off + len - 1] & 255)));
                len--;
            }
            return num;
        }
        public static byte[] ToBytesShort(short a)
        {
            byte[] result = LongToBytes((long)((int)a), 2);
            return result;
        }
        public static byte[] ToBytesInt(int a)
        {
            byte[] result = LongToBytes((long)a, 4);
            return result;
        }
        public static byte[] ToBytesLong(long a)
        {
            byte[] result = LongToBytes(a, 8);
            return result;
        }
        public static byte[] LongToBytes(long value, int length)
        {
            byte[] array = new byte[length];
            TextCodec.WriteLongBigEndian(value, array, 0, length);
            byte[] result = array;
            return result;
        }
        /// <summary>
        /// Same as LongToBytes, but the low byte goes first.
        /// </summary>
        public static byte[] LongToBytesForward(long value, int length)
        {
            byte[] array = new byte[length];
            TextCodec.WriteLongLittleEndian(value, array, 0, length);
            byte[] result = array;
            return result;
        }
        public static void WriteShort(short value, byte[] buf, int off)
        {
            TextCodec.WriteLongBigEndian((long)((int)value), buf, off, 2);
        }
        public static void WriteInt(int value, byte[] buf, int off)
        {
            TextCodec.WriteLongBigEndian((long)value, buf, off, 4);
        }
        public static void WriteLong(long value, byte[] buf, int off)
        {
            TextCodec.WriteLongBigEndian(value, buf, off, 8);
        }
        public static void WriteLongBigEndian(long value, byte[] buf, int off, int len)
        {
            // Writes from the last position back to off, low byte last, so 0x0102 with len 2 gives
            // {0x01, 0x02}. A len above 8 fills the leading positions with sign bytes from the
            // shift, and a len below the value's size drops its high bytes.
            int num = off + len - 1;
            while (num >= off)
            {
                buf[num] = (byte)(value & 255L);
                num--;
                value >>= 8;
            }
        }
        public static void WriteLongLittleEndian(long value, byte[] buf, int off, int len)
        {
            int num = off;
            int num2 = off + len - 1;
            while (num <= num2)
            {
                buf[num] = (byte)(value & 255L);
                num++;
                value >>= 8;
            }
        }
        /// <summary>
        /// Takes its arguments in the opposite order to JoinStrings; the separator goes only
        /// between items.
        /// </summary>
        public static string JoinWithSeparator(string[] args, string separator)
        {
            StringAccumulator kAX = new StringAccumulator();
            for (int num = 0; num < args.Length; num++)
            {
                kAX.Append(args[num] + ((num < args.Length - 1) ? separator : ""));
            }
            string result = kAX.ToString();
            return result;
        }
        internal static string Utf8Name = "UTF-8";
        /// <summary>
        /// EmptyString is inherited from TextConstants; this copy and BlankValue take their values
        /// during type initialization, in declaration order.
        /// </summary>
        internal static string EmptyString2 = EmptyString;
        internal static string AsciiName = "US-ASCII";
        internal static string Latin1Name = "ISO-8859-1";
        internal static string Iso2022JpName = "ISO-2022-JP";
        internal static string ShiftJisName = "SJIS";
        internal static string BlankValue = EmptyString2;
        /// <summary>
        /// Declared after AsciiName so its initializer sees that value, since static fields are set
        /// in text order.
        /// </summary>
        internal static string DefaultEncodingName = AsciiName;
        /// <summary>
        /// Encoded once, when the type is first initialized, through the platform rule. These lines
        /// must stay below AsciiName and Latin1Name: placed above them, EncodePlatform would see
        /// null names and fall back to EncodeDefault.
        /// </summary>
        internal static byte[] CertBeginMarker = EncodePlatform("-----BEGIN CERTIFICATE-----");
        internal static byte[] CertEndMarker = EncodePlatform("-----END CERTIFICATE-----");
    }
}
