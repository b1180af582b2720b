/*
 * Static helpers convert between strings, bytes and integers, and wrap or unwrap PEM-style blocks
 * that sit between BEGIN and END marker lines. Text is turned into bytes by EncodeDefault,
 * EncodePlatformDefault or EncodeUtf8, and back by the matching Decode method. Format conversions
 * hand the bytes to a new TextCodec along with a numeric format code, and give EmptyBytes when the
 * codec throws CodecException. Integer helpers read and write big- or little-endian byte runs of a
 * chosen length. Parse failures come back either as 0 or as a CodecException with code 202,
 * depending on the helper.
 */
using System;
using System.IO;
using System.Text;
using System.Globalization;

namespace FenreNix
{
    /// <summary>
    /// Inherits from EnvironmentInfo, whose EmptyBytes, NewLineText and CrLfBytes members serve
    /// below as the shared empty result and as line terminators.
    /// </summary>
    internal class PemConverter : EnvironmentInfo
    {
        internal const string Utf8Name = "UTF-8";
        internal const string EmptyName = "";
        internal const string AsciiName = "US-ASCII";
        
        /// <summary>
        /// On every platform except WinCE, EncodePlatformDefault and DecodePlatformRange use this
        /// encoding, which maps each byte 0..255 to one char, so their round trip keeps bytes
        /// unchanged.
        /// </summary>
        internal const string Latin1Name = "ISO-8859-1";
        internal const string Iso2022JpName = "ISO-2022-JP";
        internal const string ShiftJisName = "SJIS";
        internal const string EmptyEncodingName = "";
        
        /// <summary>
        /// On WinCE, EncodePlatformDefault and DecodePlatformRange use this name instead of
        /// Latin1Name.
        /// </summary>
        internal const string DefaultEncodingName = "US-ASCII";
        
        internal const int NoHeaderFlag = 0;
        internal const int LittleEndianFlag = 1;
        internal const int BigEndianFlag = 2;
        internal int lineLength;
        
        public static long UnixTimeSeconds()
        {
            // Milliseconds are divided down to whole seconds and masked to the low 32 bits, so the
            // result lies in 0..4294967295 and wraps instead of going negative; 1000500 ms gives
            // 1000.
            return (ByteHelper.UnixTimeMillis() / 1000L & 0xFFFFFFFF);
        }
        
        /// <summary>
        /// A non-null string is returned as the same reference, and null becomes "", so callers can
        /// concatenate or measure the result without a null check.
        /// </summary>
        public static string NullToEmptyString(string text)
        {
            string result;
            if (text != null)
                result = text;
            else
                result = "";
            return result;
        }
        /// <summary>
        /// Null becomes the EmptyBytes member; any other array, including an empty one, is returned
        /// as is and is not copied.
        /// </summary>
        public static byte[] NullToEmptyBytes(byte[] data)
        {
            byte[] result;
            if (data != null)
                result = data;
            else
                result = EnvironmentInfo.EmptyBytes;
            return result;
        }
        public static string NullToEmpty(string text)
        {
            string result;
            if (text != null)
                result = text;
            else
                result = "";
            return result;
        }
        /// <summary>
        /// Non-null input is copied into a new array through CopyRange, so changes to the result
        /// never reach the source; null yields EmptyBytes.
        /// </summary>
        public static byte[] CopyBytes(byte[] data)
        {
            byte[] result;
            if (data != null)
                result = CopyRange(data, 0, data.Length);
            else
                result = EnvironmentInfo.EmptyBytes;
            return result;
        }
        /// <summary>
        /// Clamps instead of throwing: the offset is forced into 0..data.Length, a negative length
        /// becomes 0, and the length is cut to what remains. For a 10-byte array, offset 8 and
        /// length 5 copy bytes 8 and 9; offset -3 starts at 0.
        /// </summary>
        public static byte[] SafeSubArray(byte[] data, int offset, int length)
        {
            byte[] result;
            if (data == null)
                result = EnvironmentInfo.EmptyBytes;
            else {
                if (offset < 0)
                    offset = 0;
                else if (offset > data.Length)
                    offset = data.Length;
                if (length < 0)
                    length = 0;
                if (offset + length > data.Length)
                    length = data.Length - offset;
                result = CopyRange(data, offset, length);
            }
            return result;
        }
        /// <summary>
        /// Does no bounds checking of its own, so callers must pass a range that fits; otherwise
        /// Array.Copy throws.
        /// </summary>
        private static byte[] CopyRange(byte[] data, int offset, int length)
        {
            byte[] copy = new byte[length];
            System.Array.Copy(data, offset, copy, 0, length);
            return copy;
        }
        /// <summary>
        /// Null maps to EmptyBytes; otherwise the text is encoded with the code-page-0 encoding
        /// from GetDefaultEncoding.
        /// </summary>
        internal static byte[] GetBytesFromString(string text)
        {
            byte[] result;
            if (text == null)
                result = EnvironmentInfo.EmptyBytes;
            else
                result = EncodeDefault(text);
            return result;
        }
        /// <summary>
        /// Scans back over any mix of trailing '\r' and '\n', keeps the text before them, and
        /// appends exactly one NewLineText. "abc\r\n\r\n" becomes "abc" plus NewLineText, while
        /// text made only of line breaks becomes "".
        /// </summary>
        internal static string TrimTrailingNewlines(string text)
        {
            string result;
            if (text == null || text.Length == 0)
                result = "";
            else {
                int index = text.Length - 1;
                while (index >= 0 && (text[index] == '\n' || text[index] == '\r'))
                    index--;
                if (index >= 0)
                    result = TextConverter.Substring(text, 0, index + 1) + EnvironmentInfo.NewLineText;
                else
                    result = "";
            }
            return result;
        }
        /// <summary>
        /// Looks up a "Name: value" header line and returns its value, joining any continuation
        /// lines. The name must open the trimmed text or follow a NewLineText; otherwise the result
        /// is "".
        /// </summary>
        internal static string ReadNextLine(string text, string name)
        {
            string result;
            string trimmed = text.Trim();
            name = name + ": ";
            // The +2 skips the separator, which is taken to be two characters. A miss from IndexOf
            // gives -1 + 2 = 1, so 1 is the not-found case tested next.
            int start = trimmed.StartsWith(name) ? 0 : (trimmed.IndexOf(EnvironmentInfo.NewLineText + name) + 2);
            if (start == -1 || start == 1)
                result = "";
            else {
                start += name.Length;
                TextBuilder value = new TextBuilder();
                while (true)
                {
                    // Each pass takes the text up to the next NewLineText, or the rest of the text
                    // if none is left. TextConverter.Substring is called here with an end index.
                    int end = trimmed.IndexOf(EnvironmentInfo.NewLineText, start);
                    value.Append(end == -1 ? TextConverter.TailOf(trimmed, start) :
                                             TextConverter.Substring(trimmed, start, end));
                    start = end + 2;
                    // A following line that opens with a space or tab is a continuation, and its
                    // text, leading whitespace included, is appended directly. With a
                    // two-character NewLineText, "Key: a" + NewLineText + " b" yields "a b".
                    if (end != -1 && end + 2 < trimmed.Length && (trimmed[end + 2] == ' ' || trimmed[end + 2] == '\t'))
                        continue;
                    break;
                }
                result = value.ToString();
            }
            return result;
        }
        /// <summary>
        /// Every failure, including null, empty or overflowing text, yields 0, so a parsed zero
        /// cannot be told apart from a failure.
        /// </summary>
        internal static int TryParseInt(string text)
        {
            int result;
            try
            {
                result = int.Parse(text);
            }
            catch (Exception)
            {
                result = 0;
            }
            return result;
        }
        /// <summary>
        /// Takes the DecodeWithFormat codec path with format code 1 over the whole array; data must
        /// not be null.
        /// </summary>
        internal static byte[] EncodeBase64(byte[] data)
        {
            return EncodeBytes(1, data);
        }
        internal static byte[] DecodeBase64String(string text)
        {
            // Encodes the text with EncodePlatformDefault and then runs the same codec path as
            // EncodeBase64.
            return EncodeBase64(EncodePlatformDefault(text));
        }
        internal static byte[] Base64Bytes(byte[] data)
        {
            // Unlike EncodeBase64, this runs through EncodeWithFormat (SetInputBytes/StartDecode)
            // with format code 1.
            return EncodeBase64Range(data, 0, data.Length);
        }
        internal static string Base64String(byte[] data)
        {
            // Same codec path as Base64Bytes, with the result decoded to a string through the
            // code-page-0 encoding.
            return DecodeDefault(EncodeBase64Range(data, 0, data.Length));
        }
        internal static byte[] EncodeBase64Range(byte[] data, int offset, int length)
        {
            return EncodeRange(1, data, offset, length);
        }
        /// <summary>
        /// Encodes the text with the default encoding, runs DecodeWithFormat and decodes with the
        /// default encoding. FormatAsciiHex differs only in using UTF-8 in and out, dropping one
        /// trailing zero byte.
        /// </summary>
        internal static string FormatHexString(int format, string text)
        {
            return DecodeDefault(EncodeBytes(format, EncodeDefault(text)));
        }
        internal static string FormatAsciiHex(int format, string text)
        {
            return DecodeTrimNull(EncodeBytes(format, EncodeUtf8(text)));
        }
        internal static byte[] EncodeBytes(int format, byte[] data)
        {
            // Covers the whole array, so data must be non-null; DecodeWithFormat does the work.
            return DecodeWithFormat(format, data, 0, data.Length);
        }
        internal static byte[] DecodeWithFormat(int format, byte[] data, int offset, int length)
        {
            // A fresh codec per call means no state carries over between calls. Progress is turned
            // off and the bytes are loaded as output before the format code is applied.
            TextCodec codec = new TextCodec(null, new object());
            codec.SetProgressEnabled(false);
            codec.SetOutputBytes(data, offset, length);
            codec.WaitForTick(format);
            byte[] result;
            // Only the calls inside this try are covered: a CodecException from GetLastError or
            // IsCustomEventQueue gives EmptyBytes. Exceptions from the setup calls above propagate
            // to the caller.
            try {
                codec.GetLastError();
                result = codec.IsCustomEventQueue();
            }
            catch (CodecException) {
                result = EnvironmentInfo.EmptyBytes;
            }
            return result;
        }
        public static string ToHexString(int format, string text)
        {
            // Goes through EncodeToBytes, so the codec runs with SetUpperHex(false) over the whole
            // default-encoded text.
            return DecodeDefault(EncodeToBytes(format, EncodeDefault(text)));
        }
        internal static string ToAsciiString(int format, string text)
        {
            // Like ToHexString but with UTF-8 in and out, and one trailing zero byte dropped from
            // the codec output before decoding.
            return DecodeTrimNull(EncodeToBytes(format, EncodeUtf8(text)));
        }
        internal static string ToLowerHex(int format, string text)
        {
            // Every NewLineText is removed from the decoded output, so codec output that spans
            // several lines comes back as one line.
            return DecodeDefault(EncodeToBytes(format, EncodeDefault(text))).Replace(EnvironmentInfo.NewLineText, "");
        }
        internal static string ToUpperHex(int format, string text)
        {
            // UTF-8 counterpart of ToLowerHex, which also removes every NewLineText from the
            // result.
            return DecodeTrimNull(EncodeToBytes(format, EncodeUtf8(text))).Replace(EnvironmentInfo.NewLineText, "");
        }
        internal static string FormatHexWithCase(int format, string text, bool upperCase)
        {
            // The upperCase flag goes to the codec's SetUpperHex; the text is encoded and decoded
            // with the default encoding.
            return DecodeDefault(EncodeWithFlag(format, EncodeDefault(text), upperCase));
        }
        internal static string FormatAsciiWithCase(int format, string text, bool upperCase)
        {
            return DecodeTrimNull(EncodeWithFlag(format, EncodeUtf8(text), upperCase));
        }
        internal static byte[] EncodeToBytes(int format, byte[] data)
        {
            // Convenience overloads of EncodeWithFormat: whole array with flag false, whole array
            // with the caller's flag, or a sub-range with flag false.
            return EncodeWithFormat(format, data, 0, data.Length, false);
        }
        internal static byte[] EncodeWithFlag(int format, byte[] data, bool upperCase)
        {
            return EncodeWithFormat(format, data, 0, data.Length, upperCase);
        }
        internal static byte[] EncodeRange(int format, byte[] data, int offset, int length)
        {
            return EncodeWithFormat(format, data, offset, length, false);
        }
        internal static byte[] EncodeWithFormat(int format, byte[] data, int offset, int length, bool upperCase)
        {
            // Counterpart of DecodeWithFormat: the bytes are loaded as input and
            // StartDecode/GetRecordPath run inside the try. A CodecException from either gives
            // EmptyBytes, but failures in the setup calls are not caught.
            TextCodec codec = new TextCodec(null, new object());
            codec.SetUpperHex(upperCase);
            codec.SetInputBytes(data, offset, length);
            codec.WaitForTick(format);
            byte[] result;
            try {
                codec.StartDecode();
                result = codec.GetRecordPath();
            }
            catch (CodecException) {
                result = EnvironmentInfo.EmptyBytes;
            }
            return result;
        }
        internal static int ReadIntFromBytes(byte[] data, int offset, int length, bool littleEndian)
        {
            // In little-endian order byte i is shifted left by 8*i; big-endian shifts the running
            // value and ORs in each next byte. Bytes 0x01 0x02 give 0x0201 and 0x0102
            // respectively. There is no bounds check, and past 4 bytes an int cannot hold the
            // value: C# masks a shift of 32 to 0.
            int value = 0;
            if (littleEndian) {
                for (int index = 0; index < length; index++)
                    value |= ((data[offset++] & 0xFF) << (8 * index));
            }
            else {
                while (length-- > 0)
                    value = (value << 8) | (data[offset++] & 0xFF);
            }
            return value;
        }
        internal static int ReadInt(byte[] data, int offset, int length)
        {
            return ReadIntFromBytes(data, offset, length, false);
        }
        internal static long ReadLong(byte[] data, int offset, int length)
        {
            // Big-endian read into a long, so up to 8 bytes fit; more bytes shift the earliest
            // ones out. Bounds are not checked.
            long value = 0L;
            while (length-- > 0) {
                value = (value << 8) | (data[offset++] & 0xFF);
            }
            return value;
        }
        internal static int ParsePositiveInt(string text)
        {
            // This message is kept when the text parses but is negative; zero counts as accepted.
            string message = "Invalid argument: could parse a positive integer value from \"" +
                             text + "\".";
            try {
                int value = int.Parse(text);
                if (value >= 0)
                    return value;
            }
            catch (Exception ex) {
                // On a parse failure, the message is replaced with one that carries the underlying
                // exception's text, and the code stays 202.
                message = "Error parsing positive integer: " + CodecException.GetMessage(ex);
            }
            throw new CodecException(202, message);
        }
        internal static int ParseInt(string text)
        {
            int result;
            try {
                // Surrounding whitespace is trimmed first. Null text throws NullReferenceException
                // inside the try, so it is also wrapped as CodecException 202.
                result = int.Parse(text.Trim());
            }
            catch (Exception ex) {
                throw new CodecException(202, "Error parsing integer: " + CodecException.GetMessage(ex));
            }
            return result;
        }
        internal static byte[] IntToMinimalBytes(int value)
        {
            // Drops high-order zero bytes but keeps at least one, then writes the remaining bytes
            // least significant first. 0x1234 gives {0x34, 0x12} and 0 gives {0x00}; a negative
            // value always needs 4 bytes, because its top byte is nonzero.
            int count = 4;
            uint mask = 0xFF000000;
            while (count > 1 && (value & mask) == 0)
            {
                count--;
                mask >>= 8;
            }
            byte[] bytes = new byte[count];
            for(int index = 0; index < count; index++)
            {
                bytes[index] = (byte)value;
                value >>= 8;
            }
            return bytes;
        }
        internal static byte[] IntToBigEndianBytes(int value, int count)
        {
            // The count is capped at 4, and the array is filled from its last slot backwards, so
            // it comes out big-endian. 0x1234 with count 3 gives {0x00, 0x12, 0x34}.
            count = Math.Min(count, 4);
            byte[] result = new byte[count];
            for(int index = 0; index < count; index++)
            {
                result[count - index - 1] = (byte)(value & 0xFF);
                value >>= 8;
            }
            return result;
        }
        internal static int ReadBigEndianInt(byte[] data, int offset, int length)
        {
            // The length is capped at 4 and at the bytes left after the offset, so a short array
            // gives a value from fewer bytes. {1, 2, 3} at offset 1 with length 4 yields 0x0203.
            length = Math.Min(length, 4);
            length = Math.Min(length, data.Length - offset);
            int value = 0;
            for (int index = offset; index < offset + length; index++)
                value = (value << 8) | (data[index] & 0xFF);
            return value;
        }
        internal static string FormatOctet(int value)
        {
            string result;
            try {
                // IntToDecimalString gives uppercase hexadecimal. Longer results keep their first
                // two characters and a single digit gets a leading zero: 10 becomes "0A", 0x1AB
                // becomes "1A". Byte inputs 0..255 always give exactly two digits.
                string hex = IntToDecimalString(value).ToUpper();
                if (hex.Length > 2)
                    result = TextConverter.Substring(hex, 0, 2);
                else if (hex.Length < 2)
                    result = "0" + hex;
                else
                    result = hex;
            }
            catch (Exception) {
                throw new CodecException(202, "Invalid argument.");
            }
            return result;
        }
        internal static string BytesToHexSpaced(byte[] data)
        {
            return JoinHexBytes(data, " ");
        }
        /// <summary>
        /// Each byte becomes two uppercase hex digits, with the separator placed only between
        /// bytes. {0x0A, 0xFF} with " " gives "0A FF"; null or empty input gives "".
        /// </summary>
        internal static string JoinHexBytes(byte[] data, string separator)
        {
            string result;
            if (data == null)
                result = "";
            else {
                TextBuilder builder = new TextBuilder();
                for (int index = 0; index < data.Length; index++) {
                    builder.Append(FormatOctet(data[index]));
                    if (index < data.Length - 1)
                        builder.Append(separator);
                }
                result = builder.ToString();
            }
            return result;
        }
        public static byte[] ExtractCertificate(byte[] data)
        {
            // Pulls the body out of a CERTIFICATE block; see DecodePemBlock.
            return DecodePemBlock(data, "CERTIFICATE");
        }
        internal static byte[] ExtractCertificateBody(byte[] data)
        {
            // Goes the opposite way from ExtractCertificate: it wraps the given bytes in a
            // CERTIFICATE block with five-dash markers.
            return ExtractPemSection(data, "CERTIFICATE");
        }
        internal static byte[] ExtractPemSection(byte[] data, string label)
        {
            return WrapPem(data, label, 5);
        }
        internal static byte[] WrapPem(byte[] data, string label, int dashCount)
        {
            return ExtractPemBlock(data, label, dashCount, "");
        }
        internal static byte[] ExtractPemBlock(byte[] data, string label, int dashCount, string headers)
        {
            // Fixes the line size passed to the codec at 72 for the wrapping path.
            return WrapPemBlock(data, label, dashCount, 72, headers);
        }
        internal static byte[] WrapPemBlock(byte[] data, string label, int dashCount, int lineSize, string headers)
        {
            byte[] result;
            // Empty or null data gives EmptyBytes and no markers are written. Null headers become
            // "", and non-empty headers get a NewLineText appended if they lack one.
            if (data == null || data.Length == 0)
                result = EnvironmentInfo.EmptyBytes;
            else {
                if (headers == null)
                    headers = "";
                else if (headers.Length > 0 && !headers.EndsWith(EnvironmentInfo.NewLineText))
                    headers = headers + EnvironmentInfo.NewLineText;
                string dashes = "";
                string spaces = "";
                // Each marker uses dashCount dashes, padded inside by 5 - dashCount spaces on each
                // side, and the label is uppercased. With 5 this gives "-----BEGIN
                // CERTIFICATE-----"; with 3, label x gives "---  BEGIN X  ---".
                for (int index = 0; index < dashCount; index++)
                    dashes = dashes + '-';
                for (int index = dashCount; index < 5; index++)
                    spaces = spaces + ' ';
                byte[] begin = EncodePlatformDefault(dashes + spaces + "BEGIN " + label.ToUpper() + spaces + dashes + EnvironmentInfo.NewLineText);
                byte[] end = EncodePlatformDefault(dashes + spaces + "END " + label.ToUpper() + spaces + dashes + EnvironmentInfo.NewLineText);
                // The body is run through a codec with format code 1 and the line size only when
                // IsAsciiOnly returns true, which it does when one of the first 5000 bytes is
                // above 0x7F.
                if (IsAsciiOnly(data)) {
                    TextCodec codec = new TextCodec(null, new object());
                    codec.SetInputBytes(data, 0, data.Length);
                    codec.WaitForTick(1);
                    codec.SetLineLength(lineSize);
                    codec.StartDecode();
                    data = codec.GetRecordPath();
                }
                // CRLF is added unless the body already ends with it, so the END marker always
                // starts on its own line.
                byte[] tail = ByteBuffer.EndsWith(data, EnvironmentInfo.CrLfBytes) ? EnvironmentInfo.EmptyBytes : EnvironmentInfo.CrLfBytes;
                
                result = new ByteBuffer().AppendBytes(begin).AppendString(headers).AppendBytes(data).AppendBytes(tail).AppendBytes(end).ToArray();
            }
            return result;
        }
        internal static bool IsAsciiOnly(byte[] data)
        {
            // Returns true as soon as one of the first 5000 bytes is above 0x7F. Later bytes are
            // never looked at, and empty input gives false.
            for (int index = 0, limit = Math.Min(5000, data.Length); index < limit; index++)
                if (data[index] > 0x7F)
                    return true;
            return false;
        }
        internal static byte[] DecodePemBlock(byte[] data, string label)
        {
            byte[] result;
            if (data == null || data.Length == 0)
                result = EnvironmentInfo.EmptyBytes;
            else {
                // These markers have no line terminator, so they can match anywhere in the data.
                byte[] begin = EncodePlatformDefault("-----BEGIN " + label.ToUpper() + "-----");
                byte[] end = EncodePlatformDefault("-----END " + label.ToUpper() + "-----");
                ByteBuffer buffer = new ByteBuffer();
                buffer.AssignAll(data);
                int start = buffer.Find(begin);
                // With no BEGIN marker, the data is decoded as a file path. If that file exists,
                // its bytes are read through a DeflateReader into an array sized from file.Length
                // and become the data to search; an IOException gives EmptyBytes.
                if (start == -1) {
                    FileHandle file = new FileHandle(DecodeDefault(data));
                    if (file.Exists()) {
                        DeflateReader reader = null;
                        try {
                            reader = new DeflateReader(file);
                            data = new byte[(int)file.Length];
                            int read = 0;
                            int total = 0;
                            while ((read = reader.Read(data, total, data.Length - total)) > 0)
                                total += read;
                            buffer.AssignAll(data);
                        }
                        catch (System.IO.IOException) {
                            result = EnvironmentInfo.EmptyBytes;
                            return result;
                        }
                        finally {
                            if (reader != null)
                                reader.Close();
                        }
                    }
                    start = buffer.Find(begin);
                }
                // The body starts right after the BEGIN marker, so the line break after it stays
                // in the slice. With no marker at all, the whole data is taken from 0.
                if (start >= 0)
                    start += begin.Length;
                else if (start < 0)
                    start = 0;
                // The END search starts at the body, and a miss, or any position before the start,
                // runs the slice to the end of the data.
                int stop = buffer.FindFrom(end, start);
                if (stop < start)
                    stop = data.Length;
                data = SafeSubArray(data, start, stop - start);
                // When no byte above 0x7F occurs in the first 5000, the slice goes through
                // EncodeBase64, meaning the DecodeWithFormat path with code 1; otherwise it is
                // returned raw.
                if (!IsAsciiOnly(data))
                    data = EncodeBase64(data);
                result = data;
            }
            return result;
        }
        internal static bool CertificatesEqual(byte[] first, byte[] second)
        {
            // Compares what ExtractCertificate returns for each input, so the text around the
            // blocks does not affect the result.
            return ByteBuffer.ContentEquals(ExtractCertificate(first), ExtractCertificate(second));
        }
        internal static bool BytesEqual(byte[] first, byte[] second)
        {
            bool result;
            // Two nulls are equal, one null is not, and arrays of different length differ before
            // any byte is compared.
            if (first == null && second == null)
                result = true;
            else if (first == null || second == null || first.Length != second.Length)
                result = false;
            else {
                for (int index = 0; index < first.Length; index++)
                    if (first[index] != second[index])
                        return false;
                result = true;
            }
            return result;
        }
        internal static string NormalizeLineEndings(string text)
        {
            // Each '\n', '\r', "\r\n" or "\n\r" becomes one NewLineText. Runs of spaces and tabs
            // shrink to one space and are dropped at the start of the text and after a line break.
            // "a \t b\r\n  c" yields "a b" + NewLineText + "c".
            TextBuilder builder = new TextBuilder();
            char previous = '\0';
            for(int index = 0; index < text.Length; index++)
            {
                char current = text[index];
                switch(current)
                {
                    case '\n':
                        // The second character of a CR/LF pair is swallowed, and previous is
                        // reset, so "\r\n\r\n" still gives two line breaks instead of one.
                        if (previous == '\r')
                            previous = '\0';
                        else {
                            builder.Append(EnvironmentInfo.NewLineText);
                            previous = current;
                        }
                        break;
                    case '\r':
                        if (previous == '\n')
                            previous = '\0';
                        else {
                            builder.Append(EnvironmentInfo.NewLineText);
                            previous = current;
                        }
                        break;
                    case '\t':
                    case ' ':
                        // previous is '\0' at the start, after a swallowed pair and after
                        // whitespace, so only whitespace that follows visible text emits a space.
                        switch (previous)
                        {
                            case '\n':
                            case '\r':
                            case '\0':
                                break;
                            default:
                                builder.Append(' ');
                                break;
                        }
                        previous = '\0';
                        break;
                    default:
                        builder.Append(current);
                        previous = current;
                        break;
                }
            }
            return builder.ToString();
        }
        public static int RoundUpToMultiple(int value, int multiple)
        {
            // Adds the gap to the next multiple, and the outer % makes the gap 0 for exact
            // multiples. (10, 4) gives 12 and (12, 4) stays 12; a zero multiple throws
            // DivideByZeroException.
            return value + (multiple - (value % multiple)) % multiple;
        }
        public static string JoinStrings(string separator, string[] values)
        {
            // A null array counts as zero items, so the result is "".
            return JoinStringRange(separator, values, 0, values != null ? values.Length : 0);
        }
        public static string JoinStringRange(string separator, string[] values, int start, int count)
        {
            string result;
            if (values == null)
                result = "";
            else {
                // The count is cut to what remains after start, then turned into an exclusive end
                // index. {"a", "b", "c"} with start 1 and count 5 joins "b" and "c" with the
                // separator.
                count = Math.Min(count, values.Length - start);
                int first = start;
                count += start;
                TextBuilder builder = new TextBuilder();
                while (start < count)
                {
                    if (start != first)
                        builder.Append(separator);
                    builder.Append(values[start]);
                    start++;
                }
                result = builder.ToString();
            }
            return result;
        }
        public static string[] SplitString(string text, string separators, bool trim, bool keepEmpty)
        {
            string[] result;
            if (text == null || text.Length == 0)
                result = new string[0];
            else {
                // Every character in separators splits the text. With trim, whitespace is cut from
                // both ends of each separated piece, and empty pieces are kept only when keepEmpty
                // is set.
                char[] chars = text.ToCharArray();
                char[] separatorChars = separators.ToCharArray();
                TrackedArrayList parts = new TrackedArrayList();
                int segmentStart = 0;
                for (int position = 0; position < chars.Length; position++)
                    for (int separatorIndex = 0; separatorIndex < separatorChars.Length; separatorIndex++)
                        if (chars[position] == separatorChars[separatorIndex]) {
                            int first = segmentStart;
                            int last = position;
                            if (trim) {
                                while (first < last && Char.IsWhiteSpace(chars[first]))
                                    first++;
                                while (first < last && Char.IsWhiteSpace(chars[last - 1]))
                                    last--;
                            }
                            if (first != last || keepEmpty)
                                parts.Add(TextConverter.Substring(text, first, last));
                            segmentStart = position + 1;
                            break;
                        }
                // The piece after the last separator is added only when it is non-empty and is not
                // trimmed. So a trailing separator never adds an empty piece, and "a, b" with trim
                // gives "a" and " b".
                if (segmentStart < text.Length)
                    parts.Add(TextConverter.TailOf(text, segmentStart));
                result = parts.ToArray(typeof(string)) as string[];
            }
            return result;
        }
        public static string[] SplitStringKeepEmpty(string text, string separators, bool trim)
        {
            // Passes false for keepEmpty, so empty pieces are dropped.
            return SplitString(text, separators, trim, false);
        }
        public static string[] SplitStringSimple(string text, string separators)
        {
            return SplitStringKeepEmpty(text, separators, false);
        }
        public static int IndexOfObject(object[] items, object item)
        {
            for(int index = 0; index < items.Length; index++)
            {
                // Equality is tested with item.Equals, so item must not be null, while null
                // entries in items are allowed. The first matching index is returned, or -1 if
                // none matches.
                if (item.Equals(items[index]))
                    return index;
            }
            return -1;
        }
        public static bool ContainsObject(object[] items, object item)
        {
            return IndexOfObject(items, item) >= 0;
        }
        public static bool ContainsInBoth(object[] first, object[] second, object item)
        {
            // True only when item appears in both arrays; the second array is not searched if the
            // first lacks it.
            return ContainsObject(first, item) && ContainsObject(second, item);
        }
        public static string CapitalizeFirst(string text)
        {
            // Only the first character is uppercased, and the rest is appended unchanged.
            return TextConverter.Substring(text, 0, 1).ToUpper() + TextConverter.TailOf(text, 1);
        }
        public static long ParseDecimalLong(string text)
        {
            return ParseLongWithBase(text, 10);
        }
        public static long ParseLongWithBase(string text, int numberBase)
        {
            // Only base 16 switches to hexadecimal parsing, which takes no "0x" prefix; any other
            // base is parsed as decimal. "ff" with 16 gives 255.
            return long.Parse(text, numberBase == 16 ? System.Globalization.NumberStyles.HexNumber : System.Globalization.NumberStyles.Integer);
        }
        internal static string LongToHexString(long value, int count)
        {
            // The value is written as count big-endian bytes and passed through the codec with
            // format code 8.
            return DecodeDefault(EncodeToBytes(8, LongToBigEndianBytes(value, count)));
        }
        internal static string LongToFormattedString(long value, int count, bool upperCase)
        {
            // Skips the codec instance and calls TextCodec.EncodeHexBytes on the count big-endian
            // bytes, with the caller's case flag.
            return DecodeDefault(TextCodec.EncodeHexBytes(LongToBigEndianBytes(value, count), upperCase));
        }
        public static char CharAtIndex(TextBuilder builder, int index)
        {
            return builder.CharAt(index);
        }
        public static string SubstringBuilder(TextBuilder builder, int start, int end)
        {
            // end is exclusive, so the length is end - start, as in SubstringRange below.
            return builder.Substring(start, end - start);
        }
        public static string SubstringFromIndex(TextBuilder builder, int start)
        {
            return SubstringBuilder(builder, start, builder.Length);
        }
        public static string CharSubstring(string text, int start)
        {
            return text.Substring(start);
        }
        public static string SubstringRange(string text, int start, int end)
        {
            return text.Substring(start, end - start);
        }
        public static bool EqualsIgnoreCase(string first, string second)
        {
            return CompareIgnoreCase(first, second) == 0;
        }
        public static int CompareStrings(string first, string second)
        {
            // Ordinal comparison, so the order follows char codes and not culture.
            return string.CompareOrdinal(first, second);
        }
        public static int CompareIgnoreCase(string first, string second)
        {
            // Ordinal case-insensitive comparison, so the result does not depend on the current
            // culture.
            return string.Compare(first, second, System.StringComparison.OrdinalIgnoreCase);
        }
        internal static string DecodeWithEncodingName(byte[] data, int offset, int length, string encodingName)
        {
            string result;
            try
            {
                System.Text.Encoding encoding;
                // A null or empty name means ASCII. Any failure, such as an unknown name or a bad
                // range, is wrapped in CodecException.
                if (encodingName == null || encodingName.Length == 0)
                    encoding = System.Text.Encoding.ASCII;
                else
                    encoding = System.Text.Encoding.GetEncoding(encodingName);                
                result = encoding.GetString(data, offset, length);
            }
            catch (Exception ex)
            {
                throw new CodecException(ex);
            }
            return result;
        }
        internal static string DecodeWithEncoding(byte[] data, string encodingName)
        {
            string result;
            try
            {
                // Null data throws on data.Length inside the try, so it too comes back as
                // CodecException.
                result = DecodeWithEncodingName(data, 0, data.Length, encodingName);
            }
            catch (Exception ex)
            {
                throw new CodecException(ex);
            }
            return result;
        }

        internal static string DecodeDefault(byte[] data)
        {
            return DecodeRange(data, 0, data.Length);
        }
        internal static System.Text.Encoding GetDefaultEncoding()
        {
            // Code page 0 asks .NET for its default encoding, so the bytes EncodeDefault produces
            // and DecodeRange reads depend on the runtime and system.
            return System.Text.Encoding.GetEncoding(0);
        }
        internal static string DecodeRange(byte[] data, int offset, int length)
        {
            return GetDefaultEncoding().GetString(data, offset, length);
        }
        internal static string DecodeAll(byte[] data)
        {
            return DecodePlatformRange(data, 0, data.Length);
        }
        internal static string DecodePlatformRange(byte[] data, int offset, int length)
        {
            string result;
            // WinCE decodes as US-ASCII, and every other platform as ISO-8859-1, matching
            // EncodePlatformDefault.
            if (System.Environment.OSVersion.Platform == System.PlatformID.WinCE)
                result = DecodeWithEncodingName(data, offset, length, DefaultEncodingName);
            else
                result = DecodeWithEncodingName(data, offset, length, Latin1Name);
            return result;
        }
        internal static string DecodeTrimNull(byte[] data)
        {
            string result;
            // Drops only one trailing zero byte before UTF-8 decoding, the byte
            // StringToCharArray-style terminators add; other zeros stay in the text.
            if (data == null || data.Length <= 0 || data[data.Length - 1] != 0)
                result = DecodeUtf8Range(data, 0, data.Length);
            else
                result = DecodeUtf8Range(data, 0, data.Length - 1);
            return result;
        }
        internal static string DecodeUtf8Range(byte[] data, int offset, int length)
        {
            return System.Text.Encoding.UTF8.GetString(data, offset, length);
        }
        internal static byte[] EncodeWithName(string text, string encodingName)
        {
            byte[] result;
            try
            {
                // A null or empty name falls back to EncodeDefault (code page 0), whereas
                // DecodeWithEncodingName falls back to ASCII. Any failure is wrapped in
                // CodecException.
                if (encodingName != null && encodingName.Length > 0)
                    result = System.Text.Encoding.GetEncoding(encodingName).GetBytes(text);
                else
                    result = EncodeDefault(text);
            }
            catch (Exception ex) {
                throw new CodecException(ex);
            }
            return result;
        }
        internal static byte[] EncodeDefault(string text)
        {
            return GetDefaultEncoding().GetBytes(text);
        }
        internal static byte[] EncodePlatformDefault(string text)
        {
            byte[] result;
            if (System.Environment.OSVersion.Platform == System.PlatformID.WinCE)
                result = EncodeWithName(text, DefaultEncodingName);
            else
                result = EncodeWithName(text, Latin1Name);
            return result;
        }
        internal static byte[] EncodeUtf8(string text)
        {
            return System.Text.Encoding.UTF8.GetBytes(text);
        }
        internal static string IntToDecimalString(int value)
        {
            // Formats with "X", which gives uppercase hexadecimal in the invariant culture;
            // negative values come out as eight two's-complement digits, so -1 becomes "FFFFFFFF".
            return value.ToString("X", CultureInfo.InvariantCulture);
        }
        internal static long ParseHexLong(string text)
        {
            // Hexadecimal parsing with no "0x" prefix; ParseHexLongSimple below does the same.
            return long.Parse(text, System.Globalization.NumberStyles.HexNumber);
        }
        internal static long ParseHexLongSimple(string text)
        {
            return long.Parse(text, System.Globalization.NumberStyles.HexNumber);
        }
        internal static char[] StringToCharArray(string text)
        {
            // A NUL char is appended before conversion, so the array is one longer than the text;
            // null text yields just {'\0'}.
            return (text + "\0").ToCharArray();
        }
        /// <summary>
        /// Set up when the type initializes, with the same bytes DecodePemBlock builds for the
        /// CERTIFICATE label.
        /// </summary>
        internal static byte[] CertificateBeginMarker = EncodePlatformDefault("-----BEGIN CERTIFICATE-----");
        internal static byte[] CertificateEndMarker = EncodePlatformDefault("-----END CERTIFICATE-----");
        
        public static short ReadInt16(byte[] data, int offset)
        {
            // Reads 2 big-endian bytes and narrows the value, so {0xFF, 0xFE} gives 0xFFFE, which
            // casts to -2.
            return (short) ReadBigEndianValue(data, offset, 2);
        }
        public static short ReadInt16Start(byte[] data)
        {
            short result = ReadInt16(data, 0);
            return result;
        }
        public static int ReadInt32(byte[] data, int offset)
        {
            // Reads 4 big-endian bytes; the cast to int keeps the sign bit, so 0xFFFFFFFF becomes
            // -1.
            return (int) ReadBigEndianValue(data, offset, 4);
        }
        public static int ReadInt32Start(byte[] data)
        {
            int result = ReadInt32(data, 0);
            return result;
        }
        public static long ReadInt64(byte[] data, int offset)
        {
            return ReadBigEndianValue(data, offset, 8);
        }
        public static long ReadInt64Start(byte[] data)
        {
            long result = ReadInt64(data, 0);
            return result;
        }
        public static long ReadBigEndianValue(byte[] data, int offset, int length)
        {
            long value = 0;
            // Stops at the end of the array instead of throwing, so short data gives a value from
            // fewer bytes. {0x01, 0x02} at offset 1 with length 4 yields 0x02.
            while (length > 0 && offset < data.Length) {
                value = (value << 8) | data[offset++] & 0xFF;
                length--;
            }
            return value;
        }
        public static long ReadLittleEndianValue(byte[] data, int offset, int length)
        {
            long value = 0;
            // Reads from the last byte of the range back to the first, so {0x01, 0x02} with offset
            // 0 and length 2 gives 0x0201. A range that overruns the array fails the loop test at
            // once and yields 0.
            while (length > 0 && offset + length <= data.Length) {
                value = (value << 8) | data[offset + length - 1] & 0xFF;
                length--;
            }
            return value;
        }
        public static byte[] Int16ToBytes(short value)
        {
            return LongToBigEndianBytes(value, 2);
        }
        public static byte[] Int32ToBytes(int value)
        {
            return LongToBigEndianBytes(value, 4);
        }
        public static byte[] Int64ToBytes(long value)
        {
            return LongToBigEndianBytes(value, 8);
        }
        public static byte[] LongToBigEndianBytes(long value, int count)
        {
            // Only the low count bytes of the value are kept: 0x123456 with count 2 gives {0x34,
            // 0x56}.
            byte[] bytes = new byte[count];
            WriteBigEndian(value, bytes, 0, count);
            return bytes;
        }
        public static byte[] LongToLittleEndianBytes(long value, int count)
        {
            byte[] bytes = new byte[count];
            WriteLittleEndian(value, bytes, 0, count);
            byte[] result = bytes;
            return result;
        }
        public static void WriteInt16(short value, byte[] target, int offset)
        {
            WriteBigEndian(value, target, offset, 2);
        }
        public static void WriteInt32(int value, byte[] target, int offset)
        {
            WriteBigEndian(value, target, offset, 4);
        }
        public static void WriteInt64(long value, byte[] target, int offset)
        {
            WriteBigEndian(value, target, offset, 8);
        }
        public static void WriteBigEndian(long value, byte[] target, int offset, int count)
        {
            // Fills from the last slot backwards. The arithmetic shift spreads the sign, so -1
            // written over 8 bytes gives all 0xFF, and slots past 8 bytes take the sign fill.
            for (int index = offset + count - 1; index >= offset; index--)
            {
                target[index] = (byte)(value & 0xFFL);
                value >>= 8;
            }
        }
        public static void WriteLittleEndian(long value, byte[] target, int offset, int count)
        {
            // Writes the least significant byte first at offset, moving forward; the array must
            // have room for offset + count bytes.
            for (int index = offset; index < offset + count; index++)
            {
                target[index] = (byte)(value & 0xFFL);
                value >>= 8;
            }
        }
        public static string JoinWithSeparator(string[] values, string separator)
        {
            TextBuilder builder = new TextBuilder();
            // The separator follows every element except the last. Unlike JoinStrings, a null
            // array throws here instead of yielding "".
            for (int index = 0; index < values.Length; index++)
                builder.Append(values[index] + (index < values.Length - 1 ? separator : ""));
            return builder.ToString();
        }
    }
}
