using System;
using System.Globalization;
using System.Text;

namespace FenreNix
{
    /// <summary>
    /// Static helpers for parsing numbers, packing integers into byte arrays and back, hex
    /// formatting, choosing text encodings, and slicing, joining and splitting strings. It inherits
    /// from AppEnvironment, so the EmptyString, EmptyBytes and NewLine members used below come from
    /// there.
    /// </summary>
    internal sealed class TextConverter : AppEnvironment
    {
        /// <summary>
        /// Any parse failure gives 0, so a real "0" and bad input such as "abc", null or an
        /// out-of-range number return the same result.
        /// </summary>
        internal static int ParseIntOrZero(string text)
        {
            try
            {
                return int.Parse(text);
            }
            catch (Exception)
            {
                return 0;
            }
        }

        /// <summary>
        /// Combines count bytes starting at offset into an int, in either byte order. For bytes
        /// {0x01, 0x02}, little-endian gives 0x0201 and big-endian gives 0x0102. Counts above 4
        /// push early bytes out of the 32-bit result.
        /// </summary>
        internal static int ReadIntWithOrder(byte[] data, int offset, int count, bool littleEndian)
        {
            int num = 0;
            if (littleEndian)
            {
                for (int i = 0; i < count; i++)
                {
                    // Byte i is shifted left by 8*i, so the first byte lands in the lowest
                    // position.
                    num |= (int)(data[offset++] & 255uL) << 8 * i;
                }
            }
            else
            {
                while (count-- > 0)
                {
                    // Each new byte is appended below the bytes read so far, so the first byte
                    // ends up highest.
                    num = num << 8 | (int)(data[offset++] & 255uL);
                }
            }
            return num;
        }

        internal static int ReadIntBigEndian(byte[] data, int offset, int count)
        {
            int result = TextConverter.ReadIntWithOrder(data, offset, count, false);
            return result;
        }

        /// <summary>
        /// Same big-endian accumulation as ReadIntWithOrder, but into a long, so up to 8 bytes fit
        /// before older bytes shift out.
        /// </summary>
        internal static long ReadLongBigEndian(byte[] data, int offset, int count)
        {
            long num = 0L;
            while (count-- > 0)
            {
                num = (num << 8 | (long)((ulong)data[offset++] & 255uL));
            }
            return num;
        }

        /// <summary>
        /// Returns values of zero or more. A negative number falls through to the throw with the
        /// preset message. A parse failure replaces that message with the parser's own text before
        /// the same throw.
        /// </summary>
        internal static int ParsePositiveInt(string text)
        {
            string message = "Invalid argument: could parse a positive integer value from \"" + text + "\".";
            try
            {
                int num = int.Parse(text);
                if (num >= 0)
                {
                    return num;
                }
            }
            catch (Exception ex)
            {
                message = "Error parsing positive integer: " + ex.Message;
            }
            throw new Exception(message);
        }

        internal static int ParseTrimmedInt(string text)
        {
            int num = int.Parse(text.Trim());
            return num;
        }

        /// <summary>
        /// Returns the value as 1 to 4 bytes, lowest byte first. The array shrinks only while the
        /// highest remaining byte is zero. 0x1234 becomes {0x34, 0x12}. 0 becomes {0x00}. A
        /// negative value always keeps all 4 bytes.
        /// </summary>
        internal static byte[] IntToMinimalBytes(int value)
        {
            int num = 4;
            uint mask = 4278190080u;
            // The mask starts on the top byte and moves down one byte per step. num never drops
            // below 1, so zero still yields one byte.
            while (num > 1 && (mask & (uint)value) == 0u)
            {
                num--;
                mask >>= 8;
            }
            byte[] array = new byte[num];
            for (int i = 0; i < num; i++)
            {
                array[i] = (byte)value;
                value >>= 8;
            }
            return array;
        }

        /// <summary>
        /// Writes the lowest size bytes of value in big-endian order, with size capped at 4. For
        /// example, 0x0102 with size 4 gives {0, 0, 1, 2}, and with size 1 gives {0x02}.
        /// </summary>
        internal static byte[] IntToFixedBytes(int value, int size)
        {
            size = Math.Min(size, 4);
            byte[] array = new byte[size];
            int num = 0;
            while (num < size)
            {
                // Fills from the last slot backwards, so the low byte goes at the end of the
                // array.
                array[size - num++ - 1] = (byte)(value & 255);
                value >>= 8;
            }
            byte[] result = array;
            return result;
        }

        /// <summary>
        /// Reads big-endian from offset. The count is clamped to 4 bytes and to what is left in the
        /// array. With 3 bytes and offset 1, a request for 4 reads only 2 bytes.
        /// </summary>
        internal static int ReadIntRange(byte[] data, int offset, int count)
        {
            count = Math.Min(count, 4);
            count = Math.Min(count, data.Length - offset);
            int num = 0;
            for (int i = offset; i < offset + count; i++)
            {
                num = (num << 8 | ((int)data[i] & 255));
            }
            int result = num;
            return result;
        }

        /// <summary>
        /// Always returns exactly two uppercase hex characters. 5 gives "05", 0xAB gives "AB", and
        /// a longer result such as 0x1A3 keeps its first two characters, "1A". For byte inputs in
        /// the range 0 to 255, the last case never arises.
        /// </summary>
        internal static string IntToHexPadded(int value)
        {
            string text = value.ToString("X");
            string result;
            try
            {
                if (text.Length > 2)
                {
                    result = text[0] + (text[1] + "");
                }
                else
                {
                    if (text.Length < 2)
                    {
                        result = "0" + text;
                    }
                    else
                    {
                        result = text;
                    }
                }
            }
            catch (Exception)
            {
                throw new Exception("Invalid argument.");
            }
            return result;
        }

        internal static string BytesToSpacedHex(byte[] data)
        {
            string result = TextConverter.JoinHexBytes(data, " ");
            return result;
        }

        /// <summary>
        /// Formats every byte as two hex digits, with the separator only between bytes. {0x0A,
        /// 0xFF} with " " gives "0A FF". Null data gives the empty string rather than an exception.
        /// </summary>
        internal static string JoinHexBytes(byte[] data, string separator)
        {
            string result;
            if (data == null)
            {
                result = AppEnvironment.EmptyString;
            }
            else
            {
                StringBuilder stringBuilder = new StringBuilder();
                for (int i = 0; i < data.Length; i++)
                {
                    stringBuilder.Append(TextConverter.IntToHexPadded((int)data[i]));
                    if (i < data.Length - 1)
                    {
                        stringBuilder.Append(separator);
                    }
                }
                result = stringBuilder.ToString();
            }
            return result;
        }

        /// <summary>
        /// Two null arrays count as equal. Exactly one null, or different lengths, count as
        /// unequal. Otherwise the bytes are compared in order and the loop stops at the first
        /// difference.
        /// </summary>
        internal static bool BytesEqual(byte[] first, byte[] second)
        {
            bool result = true;
            if (first != null || second != null)
            {
                if (first == null || second == null || first.Length != second.Length)
                {
                    result = false;
                }
                else
                {
                    for (int i = 0; i < first.Length; i++)
                    {
                        if (first[i] != second[i])
                        {
                            result = false;
                            break;
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Turns each lone CR, lone LF, CR-LF or LF-CR pair into one CR-LF. It also collapses each
        /// run of spaces and tabs into one space, which is dropped at the start of the text and
        /// right after a line break. For example, "a \t b\n\r c" becomes "a b\r\nc".
        /// </summary>
        internal static string NormalizeLineEndings(string text)
        {
            StringBuilder stringBuilder = new StringBuilder();
            char previous = '\0';
            for (int i = 0; i < text.Length; i++)
            {
                char current = text[i];
                // previous records the last kept character. It is reset to '\0' after whitespace
                // or after a completed line-break pair, so the next CR or LF starts a new break.
                if (current != '\t' && current != ' ')
                {
                    if (current != '\n')
                    {
                        if (current != '\r')
                        {
                            stringBuilder.Append(current);
                        }
                        else
                        {
                            // An LF followed by CR has already produced its CR-LF, so the CR is
                            // swallowed here. The reset stops a third character from pairing with
                            // it.
                            if (previous == '\n')
                            {
                                previous = '\0';
                                continue;
                            }
                            stringBuilder.Append("\r\n");
                        }
                    }
                    else
                    {
                        if (previous == '\r')
                        {
                            previous = '\0';
                            continue;
                        }
                        stringBuilder.Append("\r\n");
                    }
                }
                else
                {
                    // Whitespace becomes a single space only after ordinary text. Because previous
                    // is then cleared, any further spaces or tabs in the same run add nothing.
                    if (previous != '\n' && previous != '\r' && previous != '\0')
                    {
                        stringBuilder.Append(' ');
                    }
                    previous = '\0';
                    continue;
                }
                previous = current;
            }
            string result = stringBuilder.ToString();
            return result;
        }

        /// <summary>
        /// Rounds value up to the next multiple. For example, (10, 4) gives 10 + (4 - 2) % 4 = 12,
        /// and (12, 4) stays 12 because the outer % turns the 4 into 0. A multiple of 0 throws
        /// DivideByZeroException.
        /// </summary>
        public static int RoundUpToMultiple(int value, int multiple)
        {
            int result = value + (multiple - value % multiple) % multiple;
            return result;
        }

        public static long GetUnixTimestamp()
        {
            // Divides the ByteHelper result by 1000 and keeps only the low 32 bits, so the result
            // is always between 0 and 4294967295.
            long result = ByteHelper.UnixTimeMillis() / 1000L & 4294967295L;
            return result;
        }

        public static string EmptyIfNull(string value)
        {
            string result = value ?? AppEnvironment.EmptyString;
            return result;
        }

        public static byte[] EmptyBytesIfNull(byte[] data)
        {
            byte[] result = data ?? AppEnvironment.EmptyBytes;
            return result;
        }

        public static string EmptyIfNullString(string value)
        {
            string result = value ?? AppEnvironment.EmptyString;
            return result;
        }

        /// <summary>
        /// Returns a new array with the same contents through CopyRange. Null input returns
        /// AppEnvironment.EmptyBytes instead.
        /// </summary>
        public static byte[] CopyBytes(byte[] data)
        {
            byte[] result = (data == null) ? AppEnvironment.EmptyBytes : TextConverter.CopyRange(data, 0, data.Length);
            return result;
        }

        /// <summary>
        /// Clamps the range instead of throwing. With 5 bytes, offset 3 and count 10, it returns
        /// bytes 3 and 4. A negative offset becomes 0, and an offset past the end gives an empty
        /// array.
        /// </summary>
        public static byte[] SubBytesClamped(byte[] data, int offset, int count)
        {
            byte[] result;
            if (data == null)
            {
                result = AppEnvironment.EmptyBytes;
            }
            else
            {
                if (offset < 0)
                {
                    offset = 0;
                }
                else
                {
                    if (offset > data.Length)
                    {
                        offset = data.Length;
                    }
                }
                if (count < 0)
                {
                    count = 0;
                }
                // This runs after offset has been clamped into 0..Length, so the reduced count is
                // never negative.
                if (offset + count > data.Length)
                {
                    count = data.Length - offset;
                }
                result = TextConverter.CopyRange(data, offset, count);
            }
            return result;
        }

        private static byte[] CopyRange(byte[] data, int offset, int count)
        {
            byte[] array = new byte[count];
            Array.Copy(data, offset, array, 0, count);
            byte[] result = array;
            return result;
        }

        /// <summary>
        /// Encodes with DefaultEncoding, so the bytes depend on the platform default code page.
        /// Null text becomes AppEnvironment.EmptyBytes.
        /// </summary>
        internal static byte[] ToDefaultBytes(string text)
        {
            byte[] result;
            if (text == null)
            {
                result = AppEnvironment.EmptyBytes;
            }
            else
            {
                result = TextConverter.EncodeDefault(text);
            }
            return result;
        }

        /// <summary>
        /// Removes every trailing CR and LF and then appends exactly one AppEnvironment.NewLine.
        /// "ab\r\n\n" becomes "ab" followed by NewLine. Null, empty or all-newline input returns
        /// the empty string with no line break.
        /// </summary>
        internal static string TrimTrailingNewlines(string text)
        {
            string result;
            if (text == null || text.Length == 0)
            {
                result = AppEnvironment.EmptyString;
            }
            else
            {
                for (int i = text.Length - 1; i >= 0; i--)
                {
                    if (text[i] != '\r' && text[i] != '\n')
                    {
                        result = TextConverter.Substring(text, 0, i + 1) + AppEnvironment.NewLine;
                        return result;
                    }
                }
                result = AppEnvironment.EmptyString;
            }
            return result;
        }

        /// <summary>
        /// Finds the line starting with "name: " and returns the rest of that line, joined with any
        /// following lines that begin with a space or tab. The name match is case-sensitive, and
        /// continuation lines keep their leading whitespace.
        /// </summary>
        internal static string ExtractHeaderValue(string headers, string name)
        {
            string text = headers.Trim();
            name = name + ": ";
            // Adding 2 moves past the line break before the name. A miss gives -1 + 2 = 1, which
            // the next check rejects along with -1.
            int start = text.StartsWith(name) ? 0 : text.IndexOf(AppEnvironment.NewLine + name) + 2;
            string result;
            if (start != -1 && start != 1)
            {
                start += name.Length;
                TextBuilder builder = new TextBuilder();
                int end;
                do
                {
                    end = text.IndexOf(AppEnvironment.NewLine, start);
                    // The search and the slicing both run on the trimmed text.
                    builder.Append(end == -1 ? TextConverter.TailOf(text, start) : TextConverter.Substring(text, start, end));
                    // The next slice starts just after this line break. The loop continues only if
                    // that next line begins with a space or tab, which marks it as folded into the
                    // same value.
                    start = end + 2;
                }
                while (end != -1 && end + 2 < text.Length && (text[end + 2] == ' ' || text[end + 2] == '\t'));
                result = builder.ToString();
            }
            else
            {
                result = AppEnvironment.EmptyString;
            }
            return result;
        }

        internal static string DecodeWithCharset(byte[] data, string charset)
        {
            string result = TextConverter.DecodeWithEncodingName(data, 0, data.Length, charset);
            return result;
        }

        /// <summary>
        /// A null or empty charset falls back to DefaultCharset, which is US-ASCII. This is not the
        /// code-page-0 encoding that EncodeWithCharset falls back to. Encoding.GetEncoding throws
        /// for a name the platform does not know.
        /// </summary>
        internal static string DecodeWithEncodingName(byte[] data, int offset, int count, string charset)
        {
            if (charset == null || charset.Length == 0)
            {
                charset = TextConverter.DefaultCharset;
            }
            string @string = Encoding.GetEncoding(charset).GetString(data, offset, count);
            string result = @string;
            return result;
        }

        internal static string DecodeDefault(byte[] data)
        {
            return TextConverter.DecodeRange(data, 0, data.Length);
        }

        /// <summary>
        /// Code page 0 asks the runtime for its default encoding, so the bytes produced or read can
        /// vary between machines and runtimes.
        /// </summary>
        internal static Encoding DefaultEncoding()
        {
            return Encoding.GetEncoding(0);
        }

        internal static string DecodeRange(byte[] data, int offset, int count)
        {
            return TextConverter.DefaultEncoding().GetString(data, offset, count);
        }

        internal static string DecodePlatformAll(byte[] data)
        {
            return TextConverter.DecodePlatform(data, 0, data.Length);
        }

        /// <summary>
        /// Decodes with US-ASCII on WinCE and ISO-8859-1 everywhere else. Under ISO-8859-1, each
        /// byte becomes the character with the same value.
        /// </summary>
        internal static string DecodePlatform(byte[] data, int offset, int count)
        {
            string result;
            if (Environment.OSVersion.Platform == PlatformID.WinCE)
            {
                result = TextConverter.DecodeWithEncodingName(data, offset, count, TextConverter.AsciiCharset);
            }
            else
            {
                result = TextConverter.DecodeWithEncodingName(data, offset, count, TextConverter.Latin1Charset);
            }
            return result;
        }

        /// <summary>
        /// Drops at most one trailing zero byte before UTF-8 decoding. Zero bytes in the middle,
        /// and any extra zeros at the end, remain in the string as '\0' characters.
        /// </summary>
        internal static string DecodeNullTerminated(byte[] data)
        {
            string result;
            if (data == null || data.Length <= 0 || data[data.Length - 1] != 0)
            {
                result = TextConverter.DecodeUtf8Range(data, 0, data.Length);
            }
            else
            {
                result = TextConverter.DecodeUtf8Range(data, 0, data.Length - 1);
            }
            return result;
        }

        internal static string DecodeUtf8Range(byte[] data, int offset, int count)
        {
            return Encoding.UTF8.GetString(data, offset, count);
        }

        /// <summary>
        /// A null or empty charset uses DefaultEncoding (code page 0), whereas decoding with the
        /// same empty charset uses US-ASCII. A round trip through both methods can therefore change
        /// non-ASCII text.
        /// </summary>
        internal static byte[] EncodeWithCharset(string text, string charset)
        {
            byte[] result;
            if (charset == null || charset.Length == 0)
            {
                result = TextConverter.EncodeDefault(text);
            }
            else
            {
                result = Encoding.GetEncoding(charset).GetBytes(text);
            }
            return result;
        }

        internal static byte[] EncodeDefault(string text)
        {
            byte[] result = TextConverter.DefaultEncoding().GetBytes(text);
            return result;
        }

        /// <summary>
        /// Mirrors DecodePlatform, using US-ASCII on WinCE and ISO-8859-1 elsewhere, so the two
        /// methods reverse each other for characters up to 0xFF.
        /// </summary>
        internal static byte[] EncodePlatform(string text)
        {
            byte[] result;
            if (Environment.OSVersion.Platform == PlatformID.WinCE)
            {
                result = TextConverter.EncodeWithCharset(text, TextConverter.AsciiCharset);
            }
            else
            {
                result = TextConverter.EncodeWithCharset(text, TextConverter.Latin1Charset);
            }
            return result;
        }

        internal static byte[] EncodeUtf8(string text)
        {
            return Encoding.UTF8.GetBytes(text);
        }

        /// <summary>
        /// Uppercase hex with no padding, so 10 gives "A" and -1 gives "FFFFFFFF".
        /// </summary>
        internal static string IntToHex(int value)
        {
            return value.ToString("X");
        }

        /// <summary>
        /// Parses as a 32-bit value and then widens it, so "FFFFFFFF" comes back as -1. The
        /// HexNumber style accepts no "0x" prefix and no sign.
        /// </summary>
        internal static long ParseHexLong(string text)
        {
            return int.Parse(text, NumberStyles.HexNumber);
        }

        /// <summary>
        /// Parses within the full 64-bit range with the same HexNumber rules as ParseHexLong.
        /// </summary>
        internal static long ParseHexLongStrict(string text)
        {
            return long.Parse(text, NumberStyles.HexNumber);
        }

        /// <summary>
        /// Appends a '\0' terminator, so the array is one longer than the text. Null text
        /// concatenates as empty and yields a single '\0'.
        /// </summary>
        internal static char[] ToCharArray(string text)
        {
            return (text + "\0").ToCharArray();
        }

        /// <summary>
        /// Reads two big-endian bytes and keeps the low 16 bits as a signed value. For example,
        /// {0xFF, 0xFE} gives -2.
        /// </summary>
        public static short ReadShortAt(byte[] data, int offset)
        {
            return (short)TextConverter.ReadBigEndian(data, offset, 2);
        }

        public static short ReadShort(byte[] data)
        {
            return TextConverter.ReadShortAt(data, 0);
        }

        /// <summary>
        /// Reads four big-endian bytes and casts to int, so a high bit of 1 gives a negative
        /// result.
        /// </summary>
        public static int ReadIntAt(byte[] data, int offset)
        {
            return (int)TextConverter.ReadBigEndian(data, offset, 4);
        }

        public static int ReadInt(byte[] data)
        {
            return TextConverter.ReadIntAt(data, 0);
        }

        public static long ReadLongAt(byte[] data, int offset)
        {
            return TextConverter.ReadBigEndian(data, offset, 8);
        }

        public static long ReadLong(byte[] data)
        {
            return TextConverter.ReadLongAt(data, 0);
        }

        /// <summary>
        /// Stops early at the end of the array instead of throwing. For data {1, 2, 3}, offset 1
        /// and count 4, it reads only 2 and 3 and returns 0x0203.
        /// </summary>
        public static long ReadBigEndian(byte[] data, int offset, int count)
        {
            long num = 0L;
            while (count-- > 0 && offset < data.Length)
            {
                num = (num << 8 | (long)((ulong)data[offset++] & 255uL));
            }
            return num;
        }

        /// <summary>
        /// Reads the range from its last byte backwards, which treats the bytes as little-endian.
        /// {0x01, 0x02} with count 2 gives 0x0201. If offset + count runs past the array, the loop
        /// never starts and the result is 0.
        /// </summary>
        public static long ReadBigEndianFromEnd(byte[] data, int offset, int count)
        {
            long num = 0L;
            while (count > 0 && offset + count <= data.Length)
            {
                num = (num << 8 | (long)((ulong)data[offset + count - 1] & 255uL));
                count--;
            }
            return num;
        }

        public static byte[] ShortToBigEndianBytes(short value)
        {
            return TextConverter.LongToBigEndianSized(value, 2);
        }

        public static byte[] IntToBigEndianBytes(int value)
        {
            return TextConverter.LongToBigEndianSized(value, 4);
        }

        public static byte[] LongToBigEndianBytes(long value)
        {
            return TextConverter.LongToBigEndianSized(value, 8);
        }

        /// <summary>
        /// Sizes above 8 give leading bytes that the arithmetic shift fills from the sign, so they
        /// are 0x00, or 0xFF for negative values.
        /// </summary>
        public static byte[] LongToBigEndianSized(long value, int size)
        {
            byte[] buffer = new byte[size];
            TextConverter.WriteBigEndian(value, buffer, 0, size);
            byte[] result = buffer;
            return result;
        }

        public static byte[] LongToLittleEndianBytes(long value, int size)
        {
            byte[] buffer = new byte[size];
            TextConverter.WriteLittleEndian(value, buffer, 0, size);
            byte[] result = buffer;
            return result;
        }

        public static void WriteShortBigEndian(short value, byte[] buffer, int offset)
        {
            TextConverter.WriteBigEndian((long)value, buffer, offset, 2);
        }

        public static void WriteIntBigEndian(int value, byte[] buffer, int offset)
        {
            TextConverter.WriteBigEndian((long)value, buffer, offset, 4);
        }

        public static void WriteLongBigEndian(long value, byte[] buffer, int offset)
        {
            TextConverter.WriteBigEndian(value, buffer, offset, 8);
        }

        /// <summary>
        /// Writes count bytes backwards from the end of the range, so the lowest byte lands last.
        /// For example, 0x0102 with count 4 writes 00 00 01 02. Higher bytes of value beyond count
        /// are dropped.
        /// </summary>
        public static void WriteBigEndian(long value, byte[] buffer, int offset, int count)
        {
            int num = offset + count - 1;
            while (num >= offset)
            {
                buffer[num] = (byte)(value & 255L);
                num--;
                value >>= 8;
            }
        }

        /// <summary>
        /// Writes the lowest byte first. For example, 0x0102 with count 4 writes 02 01 00 00.
        /// </summary>
        public static void WriteLittleEndian(long value, byte[] buffer, int offset, int count)
        {
            int num = offset;
            for (int num2 = offset + count; num < num2; num++)
            {
                buffer[num] = (byte)(value & 255L);
                value >>= 8;
            }
        }

        /// <summary>
        /// Joins the items with the separator between them and none at the end. A null element
        /// concatenates as empty.
        /// </summary>
        public static string ByteTable(string[] items, string separator)
        {
            StringBuilder stringBuilder = new StringBuilder();
            int i = 0;
            while (i < items.Length)
            {
                stringBuilder.Append(items[i] + ((i < items.Length - 1) ? separator : ""));
                i++;
            }
            string result = stringBuilder.ToString();
            return result;
        }

        public static string JoinAll(string separator, string[] items)
        {
            return TextConverter.JoinRange(separator, items, 0, (items != null) ? items.Length : 0);
        }

        /// <summary>
        /// The count is clamped to the items left after start. For {a, b, c}, start 1, count 5 and
        /// ",", the result is "b,c". Null items give the empty string.
        /// </summary>
        public static string JoinRange(string separator, string[] items, int start, int count)
        {
            string result;
            if (items == null)
            {
                result = AppEnvironment.EmptyString;
            }
            else
            {
                count = Math.Min(count, items.Length - start);
                int first = start;
                int end = start + count;
                StringBuilder stringBuilder = new StringBuilder();
                while (start < end)
                {
                    if (start != first)
                    {
                        stringBuilder.Append(separator);
                    }
                    stringBuilder.Append(items[start]);
                    start++;
                }
                result = stringBuilder.ToString();
            }
            return result;
        }

        public static string[] SplitWithOptions(string text, string separators, bool trim)
        {
            return TextConverter.SplitCore(text, separators, trim, false);
        }

        /// <summary>
        /// Every character in separators ends a piece, so the separator string acts as a set of
        /// characters. With trim, whitespace is cut from both ends of each piece. Empty pieces are
        /// dropped unless keepEmpty is set. For example, "a, b,,c" split on "," gives "a", " b",
        /// "c".
        /// </summary>
        public static string[] SplitCore(string text, string separators, bool trim, bool keepEmpty)
        {
            string[] result;
            if (text == null || text.Length == 0)
            {
                result = new string[0];
            }
            else
            {
                char[] array = text.ToCharArray();
                char[] array2 = separators.ToCharArray();
                TrackedArrayList list = new TrackedArrayList();
                int i = 0;
                for (int j = 0; j < array.Length; j++)
                {
                    for (int k = 0; k < array2.Length; k++)
                    {
                        if (array[j] == array2[k])
                        {
                            int num = i;
                            int num2 = j;
                            if (trim)
                            {
                                while (num < num2 && char.IsWhiteSpace(array[num]))
                                {
                                    num++;
                                }
                                while (num < num2 && char.IsWhiteSpace(array[num2 - 1]))
                                {
                                    num2--;
                                }
                            }
                            // After trimming, num == num2 marks an empty or all-whitespace piece.
                            // keepEmpty is the only way such a piece gets added.
                            if (num != num2 || keepEmpty)
                            {
                                list.Add(TextConverter.Substring(text, num, num2));
                            }
                            // The break stops checking other separator characters once one matches
                            // at this position.
                            i = j + 1;
                            break;
                        }
                    }
                }
                // The text after the last separator is added as it is, without trimming. When the
                // text ends with a separator, nothing is added, even with keepEmpty.
                if (i < text.Length)
                {
                    list.Add(TextConverter.TailOf(text, i));
                }
                result = (string[])list.ToArray(typeof(string));
            }
            return result;
        }

        /// <summary>
        /// Passes the separators on as a set of characters, not as one string to match, and does
        /// not trim.
        /// </summary>
        public static string[] SplitByString(string text, string separators)
        {
            return TextConverter.SplitWithOptions(text, separators, false);
        }

        /// <summary>
        /// Returns the first index whose element value.Equals accepts, or -1 if there is none.
        /// Equality is decided by value's own Equals override.
        /// </summary>
        public static int IndexOfObject(object[] items, object value)
        {
            for (int i = 0; i < items.Length; i++)
            {
                if (value.Equals(items[i]))
                {
                    int result = i;
                    return result;
                }
            }
            return -1;
        }

        public static bool ContainsObject(object[] items, object value)
        {
            bool result = TextConverter.IndexOfObject(items, value) >= 0;
            return result;
        }

        public static bool ContainsInBoth(object[] first, object[] second, object value)
        {
            bool result = TextConverter.ContainsObject(first, value) && TextConverter.ContainsObject(second, value);
            return result;
        }

        /// <summary>
        /// Uppercases only the first character, using ToUpper under the current culture, and keeps
        /// the rest unchanged.
        /// </summary>
        public static string TransformFirstChar(string text)
        {
            return TextConverter.Substring(text, 0, 1).ToUpper() + TextConverter.TailOf(text, 1);
        }

        public static long ParseDecimalLong(string text)
        {
            return TextConverter.ParseLongWithBase(text, 10);
        }

        /// <summary>
        /// Only a radix of 16 switches to hex parsing. Any other radix, 8 for example, is parsed as
        /// ordinary decimal.
        /// </summary>
        public static long ParseLongWithBase(string text, int radix)
        {
            return long.Parse(text, (radix == 16) ? NumberStyles.HexNumber : NumberStyles.Integer);
        }

        public static char CharAt(TextBuilder builder, int index)
        {
            return builder.CharAt(index);
        }

        /// <summary>
        /// Takes a start and an exclusive end, unlike TextBuilder.Substring, which takes a start
        /// and a length.
        /// </summary>
        public static string SubstringOfBuilder(TextBuilder builder, int start, int end)
        {
            return builder.Substring(start, end - start);
        }

        public static string SubstringFromBuilder(TextBuilder builder, int start)
        {
            return TextConverter.SubstringOfBuilder(builder, start, builder.Length);
        }

        public static string TailOf(string text, int start)
        {
            return text.Substring(start);
        }

        /// <summary>
        /// end is exclusive, so Substring("hello", 1, 3) gives "el".
        /// </summary>
        public static string Substring(string text, int start, int end)
        {
            return text.Substring(start, end - start);
        }

        /// <summary>
        /// Relies on the ordinal, case-insensitive comparison returning 0 for equal strings. "ABC"
        /// and "abc" match.
        /// </summary>
        public static bool EqualsIgnoreCase(string first, string second)
        {
            return TextConverter.IndexOfIgnoreCase(first, second) == 0;
        }

        /// <summary>
        /// Returns the sign of a culture-sensitive comparison (negative, zero or positive), not a
        /// position.
        /// </summary>
        public static int IndexOfString(string first, string second)
        {
            return string.Compare(first, second);
        }

        public static int IndexOfIgnoreCase(string first, string second)
        {
            return string.Compare(first, second, StringComparison.OrdinalIgnoreCase);
        }

        public TextConverter()
        {
        }

        internal const int ValueZero = 0;

        internal const int ValueOne = 1;

        internal const int ValueTwo = 2;

        internal static string Utf8Charset = "UTF-8";

        internal static string EmptyText = AppEnvironment.EmptyString;

        internal static string AsciiCharset = "US-ASCII";

        internal static string Latin1Charset = "ISO-8859-1";

        internal static string Iso2022JpCharset = "ISO-2022-JP";

        internal static string ShiftJisCharset = "SJIS";

        internal static string EmptyCharset = TextConverter.EmptyText;

        /// <summary>
        /// Static initializers run in textual order, so AsciiCharset is already set when
        /// DefaultCharset copies it.
        /// </summary>
        internal static string DefaultCharset = TextConverter.AsciiCharset;

        /// <summary>
        /// EncodePlatform reads AsciiCharset and Latin1Charset during type initialization. If these
        /// fields were moved above the charset fields, those names would still be null, and
        /// EncodeWithCharset would fall back to DefaultEncoding.
        /// </summary>
        internal static byte[] BeginCertificateBytes = TextConverter.EncodePlatform("-----BEGIN CERTIFICATE-----");

        internal static byte[] EndCertificateBytes = TextConverter.EncodePlatform("-----END CERTIFICATE-----");
    }

    /// <summary>
    /// Thin wrappers over TextConverter. Note that StringToBytes with no charset uses the
    /// code-page-0 encoding, while BytesToStringWithCharset with a null charset decodes as
    /// US-ASCII.
    /// </summary>
    internal sealed class StringBytes
    {
        public static byte[] StringToBytes(string text)
        {
            return TextConverter.EncodeWithCharset(text, null);
        }

        public static byte[] StringToBytesWithCharset(string text, string charset)
        {
            return TextConverter.EncodeWithCharset(text, charset);
        }

        public static string BytesToStringWithCharset(byte[] data, string charset)
        {
            return TextConverter.DecodeWithCharset(data, charset);
        }

        public StringBytes()
        {
        }
    }

    /// <summary>
    /// Wraps a StringBuilder and returns itself from each Append and edit method, so calls can be
    /// chained. Searches and substrings work on a fresh string built from the current contents.
    /// </summary>
    internal class TextBuilder
    {
        public int Length
        {
            get
            {
                int result = this.text.Length;
                return result;
            }
            // Setting the length shorter truncates the text, and setting it longer pads with '\0'
            // characters, as StringBuilder does.
            set
            {
                this.text.Length = value;
            }
        }

        public char this[int index]
        {
            get
            {
                return this.text[index];
            }
        }

        /// <summary>
        /// Chains to the parameterless constructor first so the StringBuilder exists before Append
        /// runs.
        /// </summary>
        internal TextBuilder(byte[] data) : this()
        {
            this.Append(data);
        }

        internal TextBuilder(string value) : this()
        {
            this.Append(value);
        }

        internal TextBuilder()
        {
            this.text = new StringBuilder();
        }

        internal TextBuilder(int capacity)
        {
            this.text = new StringBuilder(capacity);
        }

        internal void SetLength(int length)
        {
            this.Length = length;
        }

        /// <summary>
        /// Appends the character whose code equals the byte value, unlike Append(byte[]), which
        /// decodes through DefaultEncoding.
        /// </summary>
        public virtual TextBuilder Append(byte value)
        {
            this.text.Append((char)(value & 255uL));
            return this;
        }

        public virtual TextBuilder Append(object value)
        {
            TextBuilder result = this.Append(value.ToString());
            return result;
        }

        public virtual TextBuilder Append(TextBuilder value)
        {
            TextBuilder result = this.Append(value.ToString());
            return result;
        }

        public virtual TextBuilder Append(byte[] data)
        {
            TextBuilder result = this.AppendBytesRange(data, 0, data.Length);
            return result;
        }

        /// <summary>
        /// Decodes the byte range with DefaultEncoding, so the characters added depend on the
        /// platform default code page.
        /// </summary>
        public virtual TextBuilder AppendBytesRange(byte[] data, int offset, int count)
        {
            this.text.Append(TextConverter.DefaultEncoding().GetChars(data, offset, count));
            return this;
        }

        public virtual TextBuilder Append(string value)
        {
            this.text.Append(value);
            return this;
        }

        public virtual TextBuilder Append(char value)
        {
            this.text.Append(value);
            return this;
        }

        /// <summary>
        /// A null value is turned into the empty string before the insert, so inserting null
        /// changes nothing.
        /// </summary>
        public virtual TextBuilder InsertString(int index, string value)
        {
            if (value == null)
            {
                value = TextConverter.EmptyIfNull(value);
            }
            this.text.Insert(index, value);
            return this;
        }

        /// <summary>
        /// end is exclusive, so RemoveRange(1, 3) removes the two characters at indexes 1 and 2.
        /// </summary>
        public virtual TextBuilder RemoveRange(int start, int end)
        {
            this.text.Remove(start, end - start);
            return this;
        }

        /// <summary>
        /// Null chars is ignored, and the builder is returned unchanged.
        /// </summary>
        public virtual TextBuilder AppendCharsRange(char[] chars, int offset, int count)
        {
            if (chars != null)
            {
                this.text.Append(chars, offset, count);
            }
            return this;
        }

        public char CharAt(int index)
        {
            return this.text[index];
        }

        public void SetCharAt(int index, char value)
        {
            this.text[index] = value;
        }

        /// <summary>
        /// Encodes the current text with DefaultEncoding.
        /// </summary>
        public virtual byte[] ToBytes()
        {
            return TextConverter.EncodeDefault(this.ToString());
        }

        public override string ToString()
        {
            return this.text.ToString();
        }

        /// <summary>
        /// Builds and returns a new reversed builder and leaves this one unchanged.
        /// </summary>
        public TextBuilder Reverse()
        {
            char[] array = this.text.ToString().ToCharArray();
            Array.Reverse(array);
            TextBuilder result = new TextBuilder(new string(array));
            return result;
        }

        public string Substring(int start, int length)
        {
            string result = this.text.ToString(start, length);
            return result;
        }

        public int IndexOf(string value)
        {
            int result = this.text.ToString().IndexOf(value);
            return result;
        }

        public int LastIndexOf(string value)
        {
            int result = this.text.ToString().LastIndexOf(value);
            return result;
        }

        public int IndexOfFrom(string value, int start)
        {
            int result = this.text.ToString().IndexOf(value, start);
            return result;
        }

        /// <summary>
        /// Replaces characters from start up to the exclusive end. If the range is out of bounds or
        /// empty (start &gt;= end), nothing changes, so this method cannot do a pure insert at one
        /// position.
        /// </summary>
        public TextBuilder ReplaceRange(int start, int end, string value)
        {
            if (start >= 0 && start < end && end <= this.text.Length)
            {
                this.text.Remove(start, end - start);
                this.text.Insert(start, value);
            }
            TextBuilder result = this;
            return result;
        }

        private StringBuilder text;
    }

    /// <summary>
    /// Reads a private copy of a string's characters with one shared position that all three read
    /// methods advance. Each read method returns -1 once the position reaches the end.
    /// </summary>
    internal sealed class CharSequenceReader
    {
        public CharSequenceReader(string text)
        {
            int num = 0;
            this.position = num;
            // Null text becomes an empty array, so every read then returns -1.
            this.chars = ((text != null) ? text.ToCharArray() : new char[0]);
        }

        public int Length()
        {
            int num = this.chars.Length;
            return num;
        }

        /// <summary>
        /// Copies up to count characters and advances position by the number copied. With 5
        /// characters, position 3 and count 4, it copies 2 and returns 2, and the next call returns
        /// -1.
        /// </summary>
        private int ReadChars(char[] buffer, int offset, int count)
        {
            int result;
            if (this.position >= this.chars.Length)
            {
                result = -1;
            }
            else
            {
                if (this.position + count > this.chars.Length)
                {
                    count = this.chars.Length - this.position;
                }
                Array.Copy(this.chars, this.position, buffer, offset, count);
                this.position += count;
                result = count;
            }
            return result;
        }

        /// <summary>
        /// Reads through ReadChars and stores each character's low 8 bits as a byte. Characters
        /// above 0xFF lose their high bits.
        /// </summary>
        public int Read(byte[] buffer, int offset, int count)
        {
            char[] array = new char[count];
            count = this.ReadChars(array, 0, count);
            int result;
            if (count == -1)
            {
                result = -1;
            }
            else
            {
                for (int i = 0; i < count; i++)
                {
                    buffer[offset + i] = (byte)array[i];
                }
                result = count;
            }
            return result;
        }

        /// <summary>
        /// Returns the next character masked to 0 to 255 and advances by one, or -1 at the end.
        /// </summary>
        public int ReadChar()
        {
            int result;
            if (this.position < this.chars.Length)
            {
                result = (int)(this.chars[this.position++] & '\u00ff');
            }
            else
            {
                result = -1;
            }
            return result;
        }

        private char[] chars;

        private int position;
    }
}
