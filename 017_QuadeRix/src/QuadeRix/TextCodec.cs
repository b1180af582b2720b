using System;
using System.Collections;
using System.Globalization;
using System.Text;

namespace QuadeRix
{
    /// <remarks>
    /// General string utilities.
    /// </remarks>
    internal sealed class TextCodec
        : PlatformInfo
    {
        /// <summary>The encoding for UTF-8.</summary>
        internal static string Utf8Name = "UTF-8";
        internal const int ValueZero = 0;
        internal const int ValueOne = 1;
        internal const int ValueTwo = 2;
        /// <summary>Default charset name.</summary>
        internal static string DefaultCharset = PlatformInfo.Empty;
        /// <summary>The encoding for ASCII.</summary>
        internal static string AsciiName = "US-ASCII";
        /// <summary>The Latin-1 encoding.</summary>
        internal static string Latin1Name = "ISO-8859-1";
        /// <summary>The encoding for Japanese.</summary>
        internal static string Iso2022JpName = "ISO-2022-JP";
        /// <summary>The encoding for Shift-JIS.</summary>
        internal static string ShiftJisName = "SJIS";
        /// <summary>Default encoding in this class.</summary>
        internal static string DefaultName = DefaultCharset;
        /// <summary>Encoding used when no encoding name is given.</summary>
        internal static string FallbackName = AsciiName;
        /// <summary>BEGIN-CERTIFICATE mark needed for searching.</summary>
        internal static byte[] BeginCertificate = EncodeAuto("-----BEGIN CERTIFICATE-----");
        /// <summary>END-CERTIFICATE mark needed for searching.</summary>
        internal static byte[] EndCertificate = EncodeAuto("-----END CERTIFICATE-----");

        public static long UnixTimeSeconds()
        {
            // Keeps only the low 32 bits of the seconds count, so the result always lies between 0
            // and 4294967295 and wraps instead of growing past that.
            long seconds = ArrayUtil.CurrentTimeMillis() / 1000L & 4294967295L;
            return seconds;
        }

        public static string ToStringOrEmpty(string str)
        {
            return str == null ? PlatformInfo.Empty : str;
        }

        public static byte[] AsBytes(byte[] bytes)
        {
            return bytes == null ? PlatformInfo.EmptyBytes : bytes;
        }

        public static string AsString(string str)
        {
            return str == null ? PlatformInfo.Empty : str;
        }

        public static byte[] CopyBytes(byte[] bytes)
        {
            // Always returns a fresh array, so the caller can change it without touching the
            // source; a null input maps to the shared empty array instead.
            return bytes == null ? PlatformInfo.EmptyBytes : CopyRange(bytes, 0, bytes.Length);
        }

        public static byte[] SubBytes(byte[] bytes, int offset, int length)
        {
            if (bytes == null)
            {
                return PlatformInfo.EmptyBytes;
            }
            // Offset and length are clamped rather than rejected: for a 10-byte array, offset 8
            // with length 5 yields 2 bytes, and a negative length yields an empty array.
            if (offset < 0)
            {
                offset = 0;
            }
            else if (offset > bytes.Length)
            {
                offset = bytes.Length;
            }
            if (length < 0)
            {
                length = 0;
            }
            // Runs after offset is clamped to at most bytes.Length, so the computed length can
            // never go negative.
            if (offset + length > bytes.Length)
            {
                length = bytes.Length - offset;
            }
            return CopyRange(bytes, offset, length);
        }

        private static byte[] CopyRange(byte[] bytes, int offset, int length)
        {
            byte[] result = new byte[length];
            ArrayCopier.Copy<Array, Array>(bytes, offset, result, 0, length, 209, '´');
            return result;
        }

        /// <summary>
        /// Convert a string to bytes using the default encoding.
        /// </summary>
        /// <param name="str">A string.</param>
        /// <returns>The encoded bytes.</returns>
        internal static byte[] ToBytes(string str)
        {
            return str == null ? PlatformInfo.EmptyBytes : EncodeDefault(str);
        }

        /// <summary>
        /// Replaces the trailing line breaks with a single line break.
        /// </summary>
        /// <param name="str">String to trim.</param>
        /// <returns>Trimmed string.</returns>
        internal static string TrimTrailingNewline(string str)
        {
            if (str == null || EncodeStream.GetStringLength<string>(str, 844, 891) == 0)
            {
                return PlatformInfo.Empty;
            }
            // Walks back over any mix of CR and LF characters; a string made only of line breaks
            // yields an empty string, not a single line break.
            for (int index = EncodeStream.GetStringLength<string>(str, 849, 870) - 1; index >= 0; index--)
            {
                if (!(DotStuffedReader.CharAt<string>(str, index, 'ɐ', 576) == '\r' || DotStuffedReader.CharAt<string>(str, index, '΅', 917) == '\n'))
                {
                    // index is the last character that is not a line break, so the kept text ends
                    // at index + 1 before one platform line break is appended.
                    return PathAndCryptoSupport.JoinPaths<string, string>(Substring(str, 0, index + 1), PlatformInfo.NewLineString, 400, 439);
                }
            }
            return PlatformInfo.Empty;
        }

        /// <summary>Get a header, not really MIME.</summary>
        /// <param name="str">The string to search (typically a message).</param>
        /// <param name="h">The header to grab.</param>
        internal static string UnfoldHeaderValue(string str, string h)
        {
            string encoded = TransferEventsBase.EncodeValue<string>(str, '\u0010', 11);
            h = PathAndCryptoSupport.JoinPaths<string, string>(h.ToLower(), ": ", 655, 680);
            // A header at the very start matches without a leading line break; otherwise the
            // search needs a line break before the name, and the +2 skips that break.
            int position = TextHelper2.Matches<string, string>(encoded, h, 60, 4) ? 0 : ConnectionHandlerBase2.FindTextIndex<string, string>(encoded, PathAndCryptoSupport.JoinPaths<string, string>(PlatformInfo.NewLineString, h, 383, 344), 334, 294) + 2;
            // A failed search returns -1, which becomes 1 after the +2, so both values mean the
            // header was not found.
            if (position == -1 || position == 1)
            {
                return PlatformInfo.Empty;
            }
            // Moves past the header name and the ": " that was appended, so position points at the
            // first character of the value.
            position += EncodeStream.GetStringLength<string>(h, 180, 131);
            TextBuilder result = new TextBuilder();
            int end;
            do
            {
                end = EventSinkBase6.FindIndexOf<string, string>(encoded, PlatformInfo.NewLineString, position, 473, 'ơ');
                result.Append(end == -1 ? TailOfString(str, position) : Substring(str, position, end));
                // The +2 skips the two-character line break; a following line that starts with a
                // space or tab is a continuation and is appended without the break.
                position = end + 2;
            }
            while (end != -1 && end + 2 < EncodeStream.GetStringLength<string>(str, 292, 275) && (DotStuffedReader.CharAt<string>(str, end + 2, 'ô', 228) == ' ' || str[end + 2] == '\t'));
            return result.ToString();
        }

        /// <summary>
        /// The goal is to convert in the Ruby style of using 0,
        /// (rather than -1) to indicate an error
        /// </summary>
        /// <param name="str">String to convert.</param>
        internal static int ParseIntOrZero(string str)
        {
            try
            {
                return NumberParser.ParseIntValue<string>(str, 296, 377);
            }
            catch (Exception)
            {
                // Any parse failure, including null or non-numeric input, gives 0, so a stored 0
                // cannot be told apart from an error.
                return 0;
            }
        }

        /// <summary>Converts up to 4 bytes to an integer.</summary>
        /// <param name="x">Byte array.</param>
        /// <param name="index">Starting index.</param>
        /// <param name="size">Size.</param>
        /// <param name="le">Indicates whether the bytes should be interpreted using little endian byte order.</param>
        /// <returns>An integer.</returns>
        internal static int ReadInt32(byte[] x, int index, int size, bool le)
        {
            int result = 0;
            if (le)
            {
                for (int shift = 0; shift < size; shift++)
                {
                    // Little endian: the first byte lands in the lowest 8 bits, so bytes 01 02
                    // read as 0x0201. A size above 4 shifts earlier bytes out of the int.
                    result |= (x[index++] & 255) << 8 * shift;
                }
            }
            else
            {
                while (size-- > 0)
                {
                    // Big endian: each new byte shifts the earlier ones left, so bytes 01 02 read
                    // as 0x0102.
                    result = result << 8 | x[index++] & 255;
                }
            }
            return result;
        }

        /// <summary>Converts up to 4 bytes to an integer (big endian byte order).</summary>
        /// <param name="x">Byte array.</param>
        /// <param name="index">Starting index.</param>
        /// <param name="size">Size.</param>
        /// <returns>An integer.</returns>
        internal static int ReadInt32BigEndian(byte[] x, int index, int size)
        {
            return ReadInt32(x, index, size, false);
        }

        /// <summary>Converts up to 8 bytes to a long.</summary>
        /// <param name="x">Byte array.</param>
        /// <param name="index">Starting index.</param>
        /// <param name="size">Size.</param>
        /// <returns>A long.</returns>
        internal static long ReadInt64BigEndian(byte[] x, int index, int size)
        {
            long result = 0L;
            while (size-- > 0)
            {
                // Bytes are masked with 255 so each one adds 0 to 255; a size above 8 pushes the
                // earliest bytes out of the long.
                result = result << 8 | x[index++] & 255;
            }
            return result;
        }

        /// <summary>Converts a string to integer.</summary>
        /// <param name="str">A string.</param>
        /// <returns>An integer.</returns>
        /// <exception cref="Exception">An invalid argument exception will be throwed when something fails.</exception>
        internal static int ParsePositiveInt(string str)
        {
            // Built before parsing so that a negative value, which throws no exception, still
            // raises an error with this message.
            string message = TransferPump.ReplaceText<string, string, string>("Invalid argument: could parse a positive integer value from \"", str, "\".", 'Ͼ', 'ϵ');
            try
            {
                int value = NumberParser.ParseIntValue<string>(str, 0, 81);
                if (value >= 0)
                {
                    return value;
                }
            }
            catch (Exception exception)
            {
                message = PathAndCryptoSupport.JoinPaths<string, string>("Error parsing positive integer: ", ExceptionMessageReader.GetExceptionMessage<Exception>(exception, 521, 602), 547, 516);
            }
            throw new Exception(message);
        }

        /// <summary>
        /// Parses a trimmed string as an integer.
        /// </summary>
        /// <param name="str">String to parse.</param>
        internal static int ParseInt(string str)
        {
            return NumberParser.ParseIntValue<string>(EnumParser.TrimText<string>(str, 384, 394), 563, 610);
        }

        /// <summary>Converts an integer into bytes.</summary>
        /// <param name="i">An integer.</param>
        /// <returns>The result bytes.</returns>
        internal static byte[] IntToMinimalBytes(int i)
        {
            int size = 4;
            uint mask = 4278190080u;
            // Drops leading zero bytes but always keeps at least one, so 0 gives one byte and
            // 0x1234 gives two.
            while (size > 1 && (mask & i) == 0L)
            {
                size--;
                mask >>= 8;
            }
            byte[] result = new byte[size];
            for (int index = 0; index < size; index++)
            {
                // The bytes come out least significant first, which is the reverse of IntToBytes:
                // 0x1234 gives 34 12.
                result[index] = (byte) i;
                // Arithmetic shift, so a negative value keeps all four bytes because its top byte
                // is never zero.
                i >>= 8;
            }
            return result;
        }

        /// <summary>
        /// Convert an integer into n-byte structure
        /// with big endianness.
        /// </summary>
        /// <param name="v">A value.</param>
        /// <param name="b">A byte number between 0..4</param>
        internal static byte[] IntToBytes(int v, int b)
        {
            // Sizes above 4 are capped at 4; a negative size is not capped and fails when the
            // array is created.
            b = MathHelper.ComputeMinimum(b, 4, 254, 248);
            byte[] result = new byte[b];
            int index = 0;
            while (index < b)
            {
                // Fills from the end so the lowest byte goes last: value 0x0102 with size 3 gives
                // 00 01 02.
                result[b - index++ - 1] = (byte) (v & 255);
                v >>= 8;
            }
            return result;
        }

        /// <summary>Converts n-byte big-endian bytes into an integer.</summary>
        /// <param name="bytes">A byte array.</param>
        /// <param name="offset">A starting offset position.</param>
        /// <param name="n">A size of bytes.</param>
        internal static int ReadUnsignedBytes(byte[] bytes, int offset, int n)
        {
            n = MathHelper.ComputeMinimum(n, 4, 962, 964);
            // Also caps the count at the bytes left after offset, so reading past the end returns
            // the shorter value rather than throwing.
            n = MathHelper.ComputeMinimum(n, bytes.Length - offset, 924, 922);
            int result = 0;
            for (int index = offset; index < offset + n; index++)
            {
                result = result << 8 | bytes[index] & 255;
            }
            return result;
        }

        /// <summary>Converts an integer to a hex string (0..FF).</summary>
        /// <param name="i">An integer.</param>
        /// <returns>A hex string.</returns>
        internal static string IntToHex(int i)
        {
            try
            {
                string hex = EnumParser.TrimText<string>(IntToText(i), 630, 639);
                // Values above 0xFF keep only their first two hex digits, not the low byte: 0x1AB
                // gives "1A".
                if (EncodeStream.GetStringLength<string>(hex, 491, 476) > 2)
                {
                    return Substring(hex, 0, 2);
                }
                if (EncodeStream.GetStringLength<string>(hex, 444, 395) < 2)
                {
                    // Pads one-digit values so each byte always prints as two characters: 5 gives
                    // "05".
                    return PathAndCryptoSupport.JoinPaths<string, string>("0", hex, 4, 35);
                }
                return hex;
            }
            catch (Exception)
            {
                throw new Exception("Invalid argument.");
            }
        }

        /// <summary>Converts bytes to a hex dump.</summary>
        /// <param name="x">Bytes to convert.</param>
        /// <returns>A hex dump string.</returns>
        internal static string BytesToSpacedHex(byte[] x)
        {
            return JoinHex(x, " ");
        }

        /// <summary>Converts bytes to a hex dump.</summary>
        /// <param name="x">Bytes to convert.</param>
        /// <param name="separator">Text placed between the bytes.</param>
        /// <returns>A hex dump string.</returns>
        internal static string JoinHex(byte[] x, string separator)
        {
            if (x == null)
            {
                return PlatformInfo.Empty;
            }
            TextBuilder builder = new TextBuilder();
            for (int index = 0; index < x.Length; index++)
            {
                builder.Append(IntToHex((int) x[index]));
                if (index < x.Length - 1)
                {
                    builder.Append(separator);
                }
            }
            return EdiHelpers.FormatAsString<object>(builder, '_', 25);
        }

        /// <summary>
        /// Compares two byte arrays.
        /// </summary>
        /// <param name="a1">Left.</param>
        /// <param name="a2">Right.</param>
        /// <returns>If two byte arrays are exactly the same, returns true.</returns>
        internal static bool BytesEqual(byte[] a1, byte[] a2)
        {
            if (a1 == null && a2 == null)
            {
                return true;
            }
            // Exactly one null argument gives false; two null arrays count as equal.
            if (!(a1 != null && a2 != null && a1.Length == a2.Length))
            {
                return false;
            }
            for (int index = 0; index < a1.Length; index++)
            {
                if (a1[index] != a2[index])
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Converts line breaks to CRLF, drops spaces and tabs that start a line
        /// and collapses runs of spaces and tabs into a single space.
        /// </summary>
        /// <param name="str">String resource.</param>
        /// <returns>The normalized string.</returns>
        internal static string NormalizeLineEndings(string str)
        {
            TextBuilder builder = new TextBuilder();
            char previous = '\0';
            for (int index = 0; index < EncodeStream.GetStringLength<string>(str, 794, 813); index++)
            {
                char current = DotStuffedReader.CharAt<string>(str, index, 'Ɩ', 390);
                switch (current)
                {
                case '\n':
                    // A CR followed by LF, or LF followed by CR, is one break: the second
                    // character is skipped and previous is reset so a third character starts a new
                    // break.
                    if (previous == '\r')
                    {
                        previous = '\0';
                        continue;
                    }
                    builder.Append("\r\n");
                    break;
                case '\r':
                    if (previous == '\n')
                    {
                        previous = '\0';
                        continue;
                    }
                    builder.Append("\r\n");
                    break;
                case '\t':
                case ' ':
                    // Spaces and tabs at the start of the text or right after a break are dropped;
                    // any other run becomes one space, because previous is reset to NUL after the
                    // first one.
                    if (!(previous == '\n' || previous == '\r' || previous == '\0'))
                    {
                        builder.Append(' ');
                    }
                    previous = '\0';
                    continue;
                default:
                    builder.Append(current);
                    break;
                }
                previous = current;
            }
            return builder.ToString();
        }

        public static int RoundUpTo(int value, int unit)
        {
            // A value already a multiple stays: 16 in units of 8 gives 16, 17 gives 24. A unit of
            // zero throws.
            return value + (unit - value % unit) % unit;
        }

        public static string JoinWith(string separator, string[] values)
        {
            return JoinRange(separator, values, 0, values != null ? values.Length : 0);
        }

        public static string JoinRange(string separator, string[] values, int start, int count)
        {
            if (values == null)
            {
                return PlatformInfo.Empty;
            }
            // Count is capped at the entries left after start, so a count that is too large joins
            // to the end of the array.
            count = MathHelper.ComputeMinimum(count, values.Length - start, 118, 112);
            TextBuilder builder = new TextBuilder();
            for (int index = start; index < start + count; index++)
            {
                if (index != start)
                {
                    builder.Append(separator);
                }
                builder.Append(values[index]);
            }
            return EdiHelpers.FormatAsString<object>(builder, '\u0087', 193);
        }

        public static string[] SplitString(string str, string delimiters, bool trim, bool keepEmpty)
        {
            if (!(str != null && EncodeStream.GetStringLength<string>(str, 873, 862) != 0))
            {
                return new string[0];
            }
            // Each character of delimiters acts as its own separator; the delimiter text is never
            // matched as a whole.
            char[] chars = ConfigKeys5.ConvertToChars<string>(str, 473, 436);
            char[] separators = ConfigKeys5.ConvertToChars<string>(delimiters, 25, 116);
            UntypedList parts = new UntypedList();
            int start = 0;
            for (int index = 0; index < chars.Length; index++)
            {
                for (int separator = 0; separator < separators.Length; separator++)
                {
                    if (chars[index] == separators[separator])
                    {
                        int from = start;
                        int to = index;
                        if (trim)
                        {
                            while (from < to && SignerInfoParser.IsDelimiter(chars[from], 688, 733))
                            {
                                from++;
                            }
                            while (from < to && SignerInfoParser.IsDelimiter(chars[to - 1], 556, 577))
                            {
                                to--;
                            }
                        }
                        // Empty pieces between two separators that sit next to each other are
                        // dropped unless keepEmpty is set.
                        if (!(from == to && !keepEmpty))
                        {
                            SessionHandler.CollectState<ArrayList, object>(parts, Substring(str, from, to), 651, 750);
                        }
                        start = index + 1;
                        break;
                    }
                }
            }
            // The text after the last separator is added without trimming and only when it is not
            // empty.
            if (start < EncodeStream.GetStringLength<string>(str, 376, 335))
            {
                parts.Add(TailOfString(str, start));
            }
            return (string[]) parts.ToArray(typeof(string));
        }

        public static string[] SplitByString(string str, string delimiters, bool trim)
        {
            return SplitString(str, delimiters, trim, false);
        }

        public static string[] SplitSimple(string str, string delimiters)
        {
            return SplitByString(str, delimiters, false);
        }

        public static int IndexOfItem(object[] items, object item)
        {
            for (int index = 0; index < items.Length; index++)
            {
                if (ConnectionFacade5.ValuesEqual<object, object>(item, items[index], 532, 589))
                {
                    return index;
                }
            }
            return -1;
        }

        public static bool ContainsItem(object[] items, object item)
        {
            return IndexOfItem(items, item) >= 0;
        }

        public static bool ContainsBoth(object[] first, object[] second, object item)
        {
            return ContainsItem(first, item) && ContainsItem(second, item);
        }

        public static string CapitalizeFirst(string str)
        {
            // The first character goes through TrimText, not a case change, so a leading space is
            // removed rather than the letter being capitalized.
            string first = Substring(str, 0, 1);
            return PathAndCryptoSupport.JoinPaths<string, string>(EnumParser.TrimText<string>(first, 587, 578), TailOfString(str, 1), 824, 799);
        }

        public static long ParseLongDecimal(string str)
        {
            return ParseLongRadix(str, 10);
        }

        public static long ParseLongRadix(string str, int radix)
        {
            return CultureUtil.ParseLong<string>(str, radix == 16 ? NumberStyles.HexNumber : NumberStyles.Integer, 142, 198);
        }

        public static char CharAt(TextBuilder builder, int index)
        {
            return builder.CharAt(index);
        }

        public static string SubstringOf(TextBuilder builder, int start, int end)
        {
            return builder.Substring(start, end - start);
        }

        public static string TailOf(TextBuilder builder, int start)
        {
            return SubstringOf(builder, start, builder.Length);
        }

        public static string TailOfString(string str, int start)
        {
            return OpmlReader.SliceFrom<string>(str, start, 452, 458);
        }

        public static string Substring(string str, int start, int end)
        {
            // Takes an end index, not a length; TextBuilder.Substring takes a length.
            return MonthNameProvider.SubstringOf<string>(str, start, end - start, 927, 969);
        }

        public static bool EqualsIgnoreCase(string first, string second)
        {
            return CompareIgnoreCase(first, second) == 0;
        }

        public static int IndexOfString(string str, string value)
        {
            return CacheWriteStream.CompareStrings<string, string>(str, value, 988, '\u0380');
        }

        public static int CompareIgnoreCase(string first, string second)
        {
            return RoutingFileService.CompareStrings<string, string>(first, second, StringComparison.OrdinalIgnoreCase, 'Ƈ', 'Ɲ');
        }

        internal static string DecodeText(byte[] bytes, int offset, int length, string encoding)
        {
            // A null or empty encoding name falls back to US-ASCII.
            if (!(encoding != null && EncodeStream.GetStringLength<string>(encoding, 192, 247) != 0))
            {
                encoding = FallbackName;
            }
            Encoding textEncoding = MelmeTro.FeedOps.Sql.GetTextEncoding<string>(encoding, 'ƴ', 499);
            return textEncoding.GetString(bytes, offset, length);
        }

        /// <summary>Convert bytes to a string using the specified encoding.</summary>
        /// <param name="bytes">Bytes.</param>
        /// <param name="encoding">Name of encoding.</param>
        /// <returns>Bytes encoded as a string.</returns>
        internal static string DecodeWith(byte[] bytes, string encoding)
        {
            return DecodeText(bytes, 0, bytes.Length, encoding);
        }

        /// <summary>
        /// Convert bytes to a string using the default encoding.
        /// </summary>
        /// <param name="bytes">Bytes.</param>
        /// <returns>Bytes encoded as a string.</returns>
        internal static string DecodeDefault(byte[] bytes)
        {
            return DecodeRange(bytes, 0, bytes.Length);
        }

        /// <summary>
        /// Gets the default encoding.
        /// </summary>
        /// <returns>Encoding.</returns>
        internal static Encoding GetDefaultEncoding()
        {
            return SubtotalFunction.ResolveEncoding(0, 'ą', 318) as Encoding;
        }

        /// <summary>
        /// Decodes bytes using the default encoding.
        /// </summary>
        /// <param name="bytes">Bytes to decode.</param>
        /// <param name="offset">Starting position.</param>
        /// <param name="length">The byte length.</param>
        /// <returns>String after decoding.</returns>
        internal static string DecodeRange(byte[] bytes, int offset, int length)
        {
            return MelmeTro.SellanexOps.WebStart.GetDecodedString<Encoding>(GetDefaultEncoding(), bytes, offset, length, 932, 955);
        }

        /// <summary>Convert bytes to a string, as ASCII on Windows CE and as Latin-1 elsewhere.</summary>
        /// <param name="bytes">Bytes.</param>
        /// <returns>Bytes encoded as a string.</returns>
        internal static string DecodeAuto(byte[] bytes)
        {
            return DecodeRangeAuto(bytes, 0, bytes.Length);
        }

        /// <summary>Convert bytes to a string, as ASCII on Windows CE and as Latin-1 elsewhere.</summary>
        /// <param name="bytes">Bytes.</param>
        /// <param name="offset">The decoding start position.</param>
        /// <param name="length">Decoding length.</param>
        /// <returns>Bytes encoded as a string.</returns>
        internal static string DecodeRangeAuto(byte[] bytes, int offset, int length)
        {
            // Must stay paired with EncodeRangeAuto so that text encoded here decodes to the same
            // characters.
            if (RowMatcher.GetPlatform<OperatingSystem>(ZipAesOutputStream.GetOperatingSystem(627, 590), 'ʊ', 743) == PlatformID.WinCE)
            {
                return DecodeText(bytes, offset, length, AsciiName);
            }
            return DecodeText(bytes, offset, length, Latin1Name);
        }

        /// <summary>Convert NUL terminated bytes to a string.</summary>
        /// <param name="bytes">Bytes.</param>
        /// <returns>Bytes encoded as a string.</returns>
        internal static string DecodeTrimmedNul(byte[] bytes)
        {
            // Removes only one trailing NUL byte; NUL bytes earlier in the array stay in the
            // result.
            if (!(bytes == null || bytes.Length <= 0 || bytes[bytes.Length - 1] != 0))
            {
                return DecodeRangeWith(bytes, 0, bytes.Length - 1);
            }
            return DecodeRangeWith(bytes, 0, bytes.Length);
        }

        /// <summary>
        /// Convert a range of bytes to a string.
        /// </summary>
        /// <param name="bytes">Bytes.</param>
        /// <param name="offset">The decoding start position.</param>
        /// <param name="length">Decoding length.</param>
        /// <returns>Bytes encoded as a string.</returns>
        internal static string DecodeRangeWith(byte[] bytes, int offset, int length)
        {
            return MelmeTro.SellanexOps.WebStart.GetDecodedString<Encoding>(RsaKeyBase2.GetEncoding(942, 'Ϝ'), bytes, offset, length, 1001, 1014);
        }

        /// <summary>Convert a string to bytes using the specified encoding.</summary>
        /// <param name="str">A string.</param>
        /// <param name="encoding">Name of encoding.</param>
        /// <returns>The encoded bytes.</returns>
        internal static byte[] EncodeWith(string str, string encoding)
        {
            // A null or empty encoding name uses the default encoding here, while DecodeText uses
            // US-ASCII for the same case.
            if (!(encoding != null && EncodeStream.GetStringLength<string>(encoding, 564, 515) != 0))
            {
                return EncodeDefault(str);
            }
            return MelmeTro.FeedOps.Sql.GetTextEncoding<string>(encoding, '\u0004', 67).GetBytes(str);
        }

        /// <summary>
        /// Convert a string to bytes using the default encoding.
        /// </summary>
        /// <param name="str">A string.</param>
        /// <returns>The encoded bytes.</returns>
        internal static byte[] EncodeDefault(string str)
        {
            return PgpClearSignProcessor.GetEncodedBytes<string, Encoding>(GetDefaultEncoding(), str, 281, 'Ŝ');
        }

        /// <summary>Convert a string to bytes, as ASCII on Windows CE and as Latin-1 elsewhere.</summary>
        /// <param name="str">A string.</param>
        /// <returns>The encoded bytes.</returns>
        internal static byte[] EncodeAuto(string str)
        {
            if (RowMatcher.GetPlatform<OperatingSystem>(ZipAesOutputStream.GetOperatingSystem(391, 442), '̚', 887) == PlatformID.WinCE)
            {
                return EncodeWith(str, AsciiName);
            }
            return EncodeWith(str, Latin1Name);
        }

        /// <summary>
        /// Converts a string to bytes.
        /// </summary>
        /// <param name="str">A string.</param>
        /// <returns>The encoded bytes.</returns>
        internal static byte[] EncodeRaw(string str)
        {
            return PgpClearSignProcessor.GetEncodedBytes<string, Encoding>(RsaKeyBase2.GetEncoding(381, 'ď'), str, 288, 'ť');
        }

        /// <summary>Convert an integer to an uppercase hex string.</summary>
        /// <param name="num">An integer.</param>
        /// <returns>A string.</returns>
        internal static string IntToText(int num)
        {
            return BotsParser.FormatValue<string>(ref num, "X", 'ƾ', 422);
        }

        /// <summary>Convert a hex string into long.</summary>
        /// <param name="hex">A Hexadecimal string.</param>
        /// <returns>Parsed long value.</returns>
        internal static long ParseHexLong(string hex)
        {
            return CultureUtil.ParseLong<string>(hex, NumberStyles.HexNumber, 975, 954);
        }

        /// <summary>Convert a hex string into long.</summary>
        /// <param name="hex">A Hexadecimal string.</param>
        /// <returns>Parsed long value.</returns>
        internal static long ParseHex(string hex)
        {
            return CultureUtil.ParseLong<string>(hex, NumberStyles.HexNumber, 227, 171);
        }

        /// <summary>Convert String to a NUL terminated char array.</summary>
        /// <param name="str">A string.</param>
        /// <returns>A Converted array.</returns>
        internal static char[] ToCharArray(string str)
        {
            // Appends one NUL so the array length is the string length plus one.
            return ConfigKeys5.ConvertToChars<string>(PathAndCryptoSupport.JoinPaths<string, string>(str, "\0", 828, 795), 1009, 924);
        }

        /// <summary>
        /// Convert two bytes stream in the big-endian order into a 16bit integer.
        /// </summary>
        /// <param name="bytes">A byte array that contains at least 2 bytes.</param>
        /// <param name="offset">A starting offset position to read from.</param>
        /// <returns>Integer.</returns>
        public static short ReadInt16At(byte[] bytes, int offset)
        {
            return (short) ReadBigEndian(bytes, offset, 2);
        }

        /// <summary>
        /// Convert two bytes stream in the big-endian order from the 0th element into a 16bit integer.
        /// </summary>
        /// <param name="bytes">A byte array that contains at least 2 bytes.</param>
        /// <returns>Integer.</returns>
        public static short ReadInt16(byte[] bytes)
        {
            return ReadInt16At(bytes, 0);
        }

        /// <summary>
        /// Convert four bytes stream in the big-endian order into a 32bit integer.
        /// </summary>
        /// <param name="bytes">A byte array that contains at least 4 bytes.</param>
        /// <param name="offset">A starting offset position to read from.</param>
        /// <returns>Integer.</returns>
        public static int ReadInt32At(byte[] bytes, int offset)
        {
            return (int) ReadBigEndian(bytes, offset, 4);
        }

        /// <summary>
        /// Convert four bytes stream in the big-endian order from the 0th element into a 32bit integer.
        /// </summary>
        /// <param name="bytes">A byte array that contains at least 4 bytes.</param>
        /// <returns>Integer.</returns>
        public static int ReadInt32(byte[] bytes)
        {
            return ReadInt32At(bytes, 0);
        }

        /// <summary>
        /// Convert eight bytes stream in the big-endian order into a signed 64bit integer.
        /// </summary>
        /// <param name="bytes">A byte array that contains at least 8 bytes.</param>
        /// <param name="offset">A starting offset position to read from.</param>
        /// <returns>Long Integer.</returns>
        public static long ReadInt64At(byte[] bytes, int offset)
        {
            return ReadBigEndian(bytes, offset, 8);
        }

        /// <summary>
        /// Convert eight bytes stream in the big-endian order from the 0th element into a signed 64bit integer.
        /// </summary>
        /// <param name="bytes">A byte array that contains at least 8 bytes.</param>
        /// <returns>Long Integer.</returns>
        public static long ReadInt64(byte[] bytes)
        {
            return ReadInt64At(bytes, 0);
        }

        /// <summary>
        /// Convert bytes stream in the big-endian order into a 64bit integer.
        /// </summary>
        /// <param name="bytes">A byte array.</param>
        /// <param name="offset">A starting offset position to read from.</param>
        /// <param name="length">Bytes length to read.</param>
        /// <returns>Long Integer.</returns>
        public static long ReadBigEndian(byte[] bytes, int offset, int length)
        {
            long result = 0L;
            // Stops at the end of the array, so a short buffer gives a smaller value instead of
            // throwing.
            while (length > 0 && offset < bytes.Length)
            {
                result = result << 8 | bytes[offset++] & 255;
                length--;
            }
            return result;
        }

        /// <summary>
        /// Convert bytes stream in the little-endian order into a 64bit integer.
        /// </summary>
        /// <param name="bytes">A byte array.</param>
        /// <param name="offset">A starting offset position to read from.</param>
        /// <param name="length">Bytes length to read.</param>
        /// <returns>Long Integer.</returns>
        public static long ReadLittleEndian(byte[] bytes, int offset, int length)
        {
            long result = 0L;
            // Reads nothing when the range runs past the end of the array and returns 0.
            while (length > 0 && offset + length <= bytes.Length)
            {
                // Starts at the highest address, so bytes 01 02 give 0x0201.
                result = result << 8 | bytes[offset + length - 1] & 255;
                length--;
            }
            return result;
        }

        /// <summary>
        /// Convert a 16bit integer value into a two bytes stream in the big-endian order.
        /// </summary>
        /// <param name="val">A 16bit integer.</param>
        /// <returns>2 length Bytes.</returns>
        public static byte[] Int16ToBytes(short val)
        {
            return LongToBytesBigEndian(val, 2);
        }

        /// <summary>
        /// Convert a 32bit integer value into a four bytes stream in the big-endian order.
        /// </summary>
        /// <param name="val">A 32bit integer.</param>
        /// <returns>4 length Bytes.</returns>
        public static byte[] Int32ToBytes(int val)
        {
            return LongToBytesBigEndian(val, 4);
        }

        /// <summary>
        /// Convert a 64bit integer value into an eight bytes stream in the big-endian order.
        /// </summary>
        /// <param name="val">A 64bit integer.</param>
        /// <returns>8 length Bytes.</returns>
        public static byte[] Int64ToBytes(long val)
        {
            return LongToBytesBigEndian(val, 8);
        }

        /// <summary>
        /// Convert a 64bit integer value into bytes stream in the big-endian order.
        /// </summary>
        /// <param name="val">A 64bit integer value.</param>
        /// <param name="length">Bytes length.</param>
        /// <returns>The converted bytes.</returns>
        public static byte[] LongToBytesBigEndian(long val, int length)
        {
            byte[] result = new byte[length];
            WriteBigEndian(val, result, 0, length);
            return result;
        }

        /// <summary>
        /// Convert a 64bit integer value into bytes stream in the little-endian order.
        /// </summary>
        /// <param name="val">A 64bit integer value.</param>
        /// <param name="length">Bytes length.</param>
        /// <returns>The converted bytes.</returns>
        public static byte[] LongToBytesLittleEndian(long val, int length)
        {
            byte[] result = new byte[length];
            WriteLittleEndian(val, result, 0, length);
            return result;
        }

        /// <summary>
        /// Writes a 16bit value into bytes in the big-endian order.
        /// </summary>
        /// <param name="val">A 16bit integer value.</param>
        /// <param name="bytes">Bytes buffer.</param>
        /// <param name="offset">offset Set position.</param>
        public static void WriteInt16(short val, byte[] bytes, int offset)
        {
            WriteBigEndian(val, bytes, offset, 2);
        }

        /// <summary>
        /// Writes a 32bit value into bytes in the big-endian order.
        /// </summary>
        /// <param name="val">A 32bit integer value.</param>
        /// <param name="bytes">Bytes buffer.</param>
        /// <param name="offset">offset Set position.</param>
        public static void WriteInt32(int val, byte[] bytes, int offset)
        {
            WriteBigEndian(val, bytes, offset, 4);
        }

        /// <summary>
        /// Writes a 64bit value into bytes in the big-endian order.
        /// </summary>
        /// <param name="val">A 64bit integer value.</param>
        /// <param name="bytes">Bytes buffer.</param>
        /// <param name="offset">offset Set position.</param>
        public static void WriteInt64(long val, byte[] bytes, int offset)
        {
            WriteBigEndian(val, bytes, offset, 8);
        }

        /// <summary>
        /// Writes a value into bytes in the big-endian order at offset start.
        /// </summary>
        /// <param name="val">A 64bit integer value.</param>
        /// <param name="bytes">Bytes buffer.</param>
        /// <param name="offset">offset Set position.</param>
        /// <param name="length">offset Set length.</param>
        public static void WriteBigEndian(long val, byte[] bytes, int offset, int length)
        {
            // Writes from the last position back toward offset, so the lowest byte of val lands at
            // offset + length - 1.
            for (int index = offset + length - 1; index >= offset; index--)
            {
                bytes[index] = (byte) (val & 255L);
                val >>= 8;
            }
        }

        /// <summary>
        /// Writes a value into bytes in the little-endian order at offset start.
        /// </summary>
        /// <param name="val">A 64bit integer value.</param>
        /// <param name="bytes">Bytes buffer.</param>
        /// <param name="offset">offset Set position.</param>
        /// <param name="length">offset Set length.</param>
        public static void WriteLittleEndian(long val, byte[] bytes, int offset, int length)
        {
            int last = offset + length - 1;
            for (int index = offset; index <= last; index++)
            {
                bytes[index] = (byte) (val & 255L);
                val >>= 8;
            }
        }

        /// <summary>Join array strings with separator.</summary>
        /// <param name="a">Array.</param>
        /// <param name="separator">Separator.</param>
        /// <returns>Joined string.</returns>
        public static string JoinStrings(string[] a, string separator)
        {
            TextBuilder builder = new TextBuilder();
            for (int index = 0; index < a.Length; index++)
            {
                // The separator is added after every item except the last, so an array with one
                // item gives just that item.
                builder.Append(PathAndCryptoSupport.JoinPaths<string, string>(a[index], index < a.Length - 1 ? separator : "", 448, 487));
            }
            return EdiHelpers.FormatAsString<object>(builder, '˾', 696);
        }
    }
}
