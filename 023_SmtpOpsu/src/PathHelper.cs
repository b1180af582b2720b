/*
 * Static helpers for integer parsing, case-insensitive comparison, turning absolute URIs into path
 * strings, timestamped renaming, PEM output, Base64, and text/byte conversion. Encoding runs from
 * ToBase64String through Base64Encode to GetUtf8String. Decoding runs from FromBase64String
 * through GetUtf8Bytes to Base64Decode, and the bool overloads choose the URL-safe alphabet.
 * ParseInt, GetBytes, GetString and the Base64 decoder report failures as SmtpOpsException2, while
 * GetUtf8String catches that exception and returns an empty string instead.
 */
using System;
using System.Globalization;
using System.Text;

namespace SmtpOpsu
{
    public class PathHelper
    {
        public static String DefaultToken = SmtpException.CreateTempToken('ȶ', 516);
        /// <summary>
        /// Custom DateTime format with a literal T between the date and the time, and milliseconds
        /// after the seconds.
        /// </summary>
        public static String IsoDateTimeFormat = "yyyy-MM-dd'T'HH:mm:ss.fffzzzz";
        /// <summary>
        /// Six unit suffixes aligned by index with SizeMultipliers: k and kb pair with 1024, m and
        /// mb with 1048576 (1024 squared), and g and gb with 1073741824 (1024 cubed).
        /// </summary>
        private static String[] SizeSuffixes = {
            "k",
            "kb",
            "m",
            "mb",
            "g",
            "gb"
        };
        /// <summary>
        /// Powers of 1024 matching SizeSuffixes entry for entry; the largest, 1024 cubed, still
        /// fits in an int.
        /// </summary>
        private static int[] SizeMultipliers = {
            1024,
            1024,
            1048576,
            1048576,
            1073741824,
            1073741824
        };
        /// <summary>
        /// Culture that the two-argument EqualsIgnoreCase passes on; whenever it is not null, that
        /// overload takes the CompareInfo branch.
        /// </summary>
        public static CultureInfo InvariantCulture = ContentTypeInfo.GetInvariantCulture(81, 59);
        private static Random RandomGenerator = new Random();
        private static CloneableHashtable Cache = null;

        /// <summary>
        /// Hex digit tables indexed by nibble value 0 to 15, lower case here and upper case below.
        /// </summary>
        private static char[] LowerHexDigits = {
            '0', '1', '2', '3', '4', '5', '6', '7', '8', '9', 'a', 'b', 'c', 'd', 'e', 'f'
        };
        private static char[] UpperHexDigits = {
            '0', '1', '2', '3', '4', '5', '6', '7', '8', '9', 'A', 'B', 'C', 'D', 'E', 'F'
        };

        /// <summary>
        /// Runs path through ToLocalPath first, so absolute URI strings are converted before
        /// FileReference sees them.
        /// </summary>
        public static String GetFileName(String path)
        {
            FileReference file = new FileReference(PathHelper.ToLocalPath(path));
            return file.GetName() as String;
        }

        /// <summary>
        /// Only a string that parses as an absolute URI is converted, through
        /// UriHolder.GetUriString. Any exception there is swallowed and the original path is
        /// returned, which is also what happens for input that is not an absolute URI.
        /// </summary>
        public static String ToLocalPath(String path)
        {
            String result = path;
            Uri uri = null;
            if (SessionMessage.TryParseUri<String>(path, UriKind.Absolute, ref uri, 608, 526))
            {
                try
                {
                    UriHolder holder = new UriHolder(path);
                    result = holder.GetUriString();
                }
                catch (Exception)
                {
                }
            }
            return result as String;
        }

        /// <summary>
        /// Builds a name of the form base-timestamp.ext, so report.txt becomes
        /// report-&lt;timestamp&gt;.txt and a name without a dot gets no extension. It repeats
        /// while the target FileReference reports IsValid, then calls TryDelete on the source with
        /// that target and stops.
        /// </summary>
        public static void RenameWithTimestamp(String path)
        {
            FileReference file = new FileReference(path);
            while (true)
            {
                DateTime now = AsnWriter.v('ű', 'Ģ');
                // The timestamp is taken afresh on every pass, but its format stops at seconds, so
                // passes within the same second rebuild the same name.
                String timestamp = Pkcs12SafeBag.FormatDateTime<String>(ref now, "yyyyMMddHH-mmss", 410, 'ǘ') as String;
                String name = file.GetName() as String;
                String extension = "";
                // A dotIndex of -1 means no dot was found, which leaves extension empty and name
                // untouched.
                int dotIndex = XOAuth2Mechanism.IndexOfText<String, String>(name, ".", 'ʯ', 658);
                if (dotIndex > -1)
                {
                    extension = Encodings.p(name as String, dotIndex + 1);
                    name = Encodings.F(name as String, 0, dotIndex);
                }
                name = SecurityContext.JoinStrings<String, String, String>(name, "-", timestamp, 459, 'Ɵ');
                // The dot and extension are added back only when the extension is non-empty.
                if (LimitedStream.GetStringLength<String>(extension, 111, 102) > 0)
                {
                    name = SecurityContext.JoinStrings<String, String, String>(name, ".", extension, 29, 'I');
                }
                FileReference target = new FileReference(file.GetName(), name as String);
                if (!target.IsValid())
                {
                    file.TryDelete(target);
                    break;
                }
            }
        }

        /// <summary>
        /// Parses with no culture, which selects the TryParseNumber branch of the three-argument
        /// overload.
        /// </summary>
        public static int ParseInt(String value, int defaultValue)
        {
            int parsed = PathHelper.ParseInt(value, defaultValue, null);
            return parsed;
        }

        /// <summary>
        /// A null or empty value returns defaultValue without any parsing. Any other text must
        /// parse or SmtpOpsException2 is thrown, so defaultValue never hides bad input. Example:
        /// ParseInt("", 7) returns 7, while ParseInt("x", 7) throws with a message built around
        /// "x".
        /// </summary>
        public static int ParseInt(String value, int defaultValue, CultureInfo culture)
        {
            int num = defaultValue;
            int result;
            if (PathHelper.IsNullOrEmpty(value))
            {
                result = num;
            }
            else
            {
                // With no culture, SettingsEncoder.TryParseNumber decides. Otherwise
                // XteaCore.TryParseInt is called with NumberStyles.Any and the given culture, so
                // thousands separators and currency symbols of that culture are allowed.
                bool flag = culture == null && !SettingsEncoder.TryParseNumber<String>(value, ref num, 985, 945) || (culture != null && !XteaCore.TryParseInt<String, IFormatProvider>(value, NumberStyles.Any, culture, ref num, 831, 'ʹ'));
                if (flag)
                {
                    throw new SmtpOpsException2(SecurityContext.JoinStrings<String, String, String>("Error parsing int value [", value, "].", 440, 'Ǭ'));
                }
                result = num;
            }
            return result;
        }

        /// <summary>
        /// Returns fallback whenever IsNullOrEmpty accepts value, so null and zero-length text are
        /// treated alike.
        /// </summary>
        public static String IfEmpty(String value, String fallback)
        {
            String result = PathHelper.IsNullOrEmpty(value) ? fallback : value;
            return result as String;
        }

        /// <summary>
        /// A null on either side goes to Md5Algorithm.AreEqual, with no case folding. With no
        /// culture the result comes from Encodings.u. Otherwise the culture's CompareInfo compares
        /// with IgnoreCase, and only a result of 0 counts as equal.
        /// </summary>
        public static bool EqualsIgnoreCase(String first, String second, CultureInfo culture)
        {
            bool result;
            if (first == null || second == null)
            {
                result = Md5Algorithm.AreEqual<String, String>(first, second, ',', 'p');
            }
            else if (culture == null)
            {
                result = Encodings.u(first, second);
            }
            else
            {
                int num = HmacSha256.CompareStrings<CompareInfo, String, String>(CultureHolder.GetCompareInfo<CultureInfo>(culture, 383, 279), first, second, CompareOptions.IgnoreCase, 'ȭ', 'ɦ');
                result = (num == 0);
            }
            return result;
        }

        /// <summary>
        /// Supplies InvariantCulture, so this overload takes the CompareInfo branch whenever that
        /// field is not null.
        /// </summary>
        public static bool EqualsIgnoreCase(String first, String second)
        {
            bool flag = PathHelper.EqualsIgnoreCase(first, second, PathHelper.InvariantCulture);
            return flag;
        }

        /// <summary>
        /// Fixed literals "True" and "False", independent of any culture.
        /// </summary>
        public static String BoolToString(bool value)
        {
            Object text = value ? "True" : "False";
            return text as String;
        }

        /// <summary>
        /// Zero length counts as empty, just like null. IfEmpty, ParseInt, FromBase64String and
        /// Format all rely on this test.
        /// </summary>
        public static bool IsNullOrEmpty(String value)
        {
            bool result = value == null || LimitedStream.GetStringLength<String>(value, 788, 797) <= 0;
            return result;
        }

        /// <summary>
        /// A DER certificate as PEM text, in lines of 64 characters.
        /// </summary>
        public static String ToPem(byte[] der)
        {
            // A null argument encodes as no bytes and gives just the BEGIN and END lines. Every
            // line, including the END line, ends in CRLF.
            String b64 = Convert.ToBase64String(der == null ? new byte[0] : der);
            StringBuilder pem = new StringBuilder("-----BEGIN CERTIFICATE-----\r\n");
            // Slices the Base64 text in 64-character steps, with the last slice taking the
            // remainder; 100 characters give lines of 64 and 36.
            for (int i = 0; i < b64.Length; i += 64)
                pem.Append(b64.Substring(i, Math.Min(64, b64.Length - i))).Append("\r\n");
            return pem.Append("-----END CERTIFICATE-----\r\n").ToString();
        }

        /// <summary>
        /// Null and zero-length input both give an empty string. Otherwise the padded standard
        /// Base64 bytes are read back as UTF-8 text; for example, the bytes 0x4D 0x61 0x6E give
        /// "TWFu".
        /// </summary>
        public static String ToBase64String(byte[] data)
        {
            Object text;
            if (data == null || data.Length <= 0)
            {
                text = "";
            }
            else
            {
                text = "" + PathHelper.GetUtf8String(PathHelper.Base64Encode(data));
            }
            return text as String;
        }

        /// <summary>
        /// Uses the standard alphabet with = padding.
        /// </summary>
        public static byte[] Base64Encode(byte[] data)
        {
            Object encoded = PathHelper.Base64Encode(data, false);
            return encoded as byte[];
        }

        /// <summary>
        /// data must be non-null, because its Length is read first. The capacity (n/3+1)*4 always
        /// covers the 4*ceil(n/3) output; for example, 3 bytes reserve 8 slots for 4 characters.
        /// The urlSafe flag swaps the last two alphabet characters from +/ to -_ and drops the
        /// padding.
        /// </summary>
        public static byte[] Base64Encode(byte[] data, bool urlSafe)
        {
            int capacity = (data.Length / 3 + 1) * 4;
            ByteBuffer2 buffer = new ByteBuffer2(capacity);
            char[] alphabet = ("ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789" + (urlSafe ? "-_" : "+/")).ToCharArray();
            int i = 0;
            while (i < data.Length)
            {
                int remaining = data.Length - i;
                // One trailing byte yields two characters, with its low 4 bits moved to the top of
                // the second index. Two pad bytes (61 is =) follow unless URL-safe, so the single
                // byte 0x4D gives "TQ==".
                if (remaining == 1)
                {
                    buffer.AppendByte((byte)alphabet[data[i] >> 2 & 63]);
                    buffer.AppendByte((byte)alphabet[data[i] << 4 & 48]);
                    if (!urlSafe)
                    {
                        buffer.AppendByte((byte)61);
                        buffer.AppendByte((byte)61);
                    }
                    break;
                }
                // Two trailing bytes yield three characters plus one pad byte unless URL-safe. The
                // break is correct because the tail is always the end of the data.
                if (remaining == 2)
                {
                    buffer.AppendByte((byte)alphabet[data[i] >> 2 & 63]);
                    buffer.AppendByte((byte)alphabet[(data[i] << 4 & 48) + (data[i + 1] >> 4 & 15)]);
                    buffer.AppendByte((byte)alphabet[data[i + 1] << 2 & 60]);
                    if (!urlSafe)
                    {
                        buffer.AppendByte((byte)61);
                    }
                    break;
                }
                // A full group regroups 8+8+8 bits as 6+6+6+6; for example, 0x4D 0x61 0x6E gives
                // indices 19, 22, 5 and 46, which is "TWFu".
                buffer.AppendByte((byte)alphabet[data[i] >> 2 & 63]);
                buffer.AppendByte((byte)alphabet[(data[i] << 4 & 48) + (data[i + 1] >> 4 & 15)]);
                buffer.AppendByte((byte)alphabet[(data[i + 1] << 2 & 60) + (data[i + 2] >> 6 & 3)]);
                buffer.AppendByte((byte)alphabet[data[i + 2] & 63]);
                i += 3;
            }
            Object result = buffer.ToArray();
            return result as byte[];
        }

        /// <summary>
        /// Null or empty text returns null, not an empty array. The text is taken as UTF-8 bytes
        /// and decoded with the standard alphabet. Any exception, including the decoder's own
        /// SmtpOpsException2 for a bad character, is wrapped in a new SmtpOpsException2.
        /// </summary>
        public static byte[] FromBase64String(String text)
        {
            Object result = null;
            if (!PathHelper.IsNullOrEmpty(text))
            {
                try
                {
                    result = PathHelper.Base64Decode(PathHelper.GetUtf8Bytes(text));
                }
                catch (Exception ex)
                {
                    throw new SmtpOpsException2(ex as Exception);
                }
            }
            return result as byte[];
        }

        public static byte[] Base64Decode(byte[] data)
        {
            Object decoded = PathHelper.Base64Decode(data, false);
            return decoded as byte[];
        }

        /// <summary>
        /// Turns groups of four characters back into up to three bytes. data must be non-null, and
        /// the output capacity starts at three quarters of its length.
        /// </summary>
        public static byte[] Base64Decode(byte[] data, bool urlSafe)
        {
            sbyte[] group = new sbyte[4];
            int capacity = (int)((double)data.Length * 0.75);
            ByteBuffer2 buffer = new ByteBuffer2(capacity);
            // Maps byte values below 128 to their 6-bit values, with -1 rejecting a byte. The
            // entry at 61, the encoder's pad byte, is 99, the same end marker that exhausted input
            // produces below.
            sbyte[] table = new sbyte[]
            {
                -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1,
                -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1,
                -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, -1, 62, -1, -1, -1, 63,
                52, 53, 54, 55, 56, 57, 58, 59, 60, 61, -1, -1, -1, 99, -1, -1,
                -1, 0, 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 13, 14,
                15, 16, 17, 18, 19, 20, 21, 22, 23, 24, 25, -1, -1, -1, -1, -1,
                -1, 26, 27, 28, 29, 30, 31, 32, 33, 34, 35, 36, 37, 38, 39, 40,
                41, 42, 43, 44, 45, 46, 47, 48, 49, 50, 51, 0, 0, 0, 0, 0
            };
            // URL-safe input disables the + and / entries (43 and 47) and maps - and _ (45 and 95)
            // to 62 and 63, matching the encoder's -_ alphabet.
            if (urlSafe)
            {
                table[43] = -1;
                table[47] = -1;
                table[45] = 62;
                table[95] = 63;
            }
            int position = 0;
            bool more = true;
            while (more && position < data.Length)
            {
                int count = 0;
                while (count < 4)
                {
                    // When input ends mid-group, the remaining slots are filled with 99 and the
                    // outer loop stops. As a result, unpadded URL-safe output decodes like padded
                    // output: "TQ" and "TQ==" both give 0x4D.
                    if (position >= data.Length)
                    {
                        while (count < 4)
                        {
                            group[count] = 99;
                            count++;
                        }
                        more = false;
                        break;
                    }
                    int character = (int)data[position];
                    position++;
                    // Bytes of 128 and above fall outside the table. Such bytes, and bytes whose
                    // entry is -1, are skipped only if they are CR, LF, space or tab; any other
                    // one throws.
                    if (character < table.Length && table[character] >= 0)
                    {
                        group[count] = table[character];
                        count++;
                    }
                    else
                    {
                        if (character != 13 && character != 10 && character != 32 && character != 9)
                        {
                            throw new SmtpOpsException2("Invalid character in base64 data.");
                        }
                    }
                }
                // A group that starts with the marker carries no data, so decoding ends here.
                if (group[0] == 99)
                {
                    break;
                }
                // Markers in the last two slots mean 1 byte, a marker only in the last slot means
                // 2, and no marker means 3. For "TQ==" the group 19, 16, 99, 99 gives 19<<2 |
                // 16>>4 = 77, which is 0x4D.
                int length = (group[3] == 99) ? ((group[2] == 99) ? 1 : 2) : 3;
                switch (length)
                {
                    case 1:
                        buffer.AppendByte((byte)((group[0] << 2 | group[1] >> 4) & 255));
                        break;
                    case 2:
                        buffer.AppendByte((byte)((group[0] << 2 | group[1] >> 4) & 255));
                        buffer.AppendByte((byte)((group[1] << 4 | group[2] >> 2) & 255));
                        break;
                    case 3:
                        buffer.AppendByte((byte)((group[0] << 2 | group[1] >> 4) & 255));
                        buffer.AppendByte((byte)((group[1] << 4 | group[2] >> 2) & 255));
                        // Each & 255 keeps only the low 8 bits, dropping the bits already placed
                        // in the previous byte.
                        buffer.AppendByte((byte)((group[2] << 6 | (byte)group[3]) & 255));
                        break;
                }
            }
            Object result = buffer.ToArray();
            return result as byte[];
        }

        public static String Format(String format, String[] args)
        {
            String text = PathHelper.Format(format, args, true);
            return text as String;
        }

        /// <summary>
        /// A null or empty format returns an empty string without calling the formatter; otherwise
        /// the format and args go to AlgorithmSet.FormatString.
        /// </summary>
        public static String Format(String format, String[] args, bool strict)
        {
            Object text;
            if (PathHelper.IsNullOrEmpty(format))
            {
                text = "";
            }
            else
            {
                text = AlgorithmSet.FormatString<String>(format, args, 247, 191);
            }
            return text as String;
        }

        public static byte[] GetUtf8Bytes(String text)
        {
            Object bytes = PathHelper.GetBytes(text, "utf-8");
            return bytes as byte[];
        }

        /// <summary>
        /// Null text returns null rather than throwing. An unknown encoding name or a failure while
        /// encoding is rethrown wrapped in SmtpOpsException2.
        /// </summary>
        public static byte[] GetBytes(String text, String encodingName)
        {
            Object bytes;
            if (text == null)
            {
                bytes = null;
            }
            else
            {
                try
                {
                    bytes = HmacMd52.EncodeToBytes<Encoding, String>(EcKeyFactory.GetEncodingByName<String>(encodingName, 'Ģ', 295), text, '˂', 746);
                }
                catch (Exception ex)
                {
                    throw new SmtpOpsException2(ex as Exception);
                }
            }
            return bytes as byte[];
        }

        /// <summary>
        /// Null returns null; otherwise the whole array is decoded as UTF-8.
        /// </summary>
        public static String GetUtf8String(byte[] data)
        {
            Object text;
            if (data == null)
            {
                text = null;
            }
            else
            {
                text = PathHelper.GetUtf8String(data, 0, data.Length);
            }
            return text as String;
        }

        /// <summary>
        /// Returns an empty string instead of throwing. GetString wraps every failure, such as a
        /// range that runs past the end of data, in SmtpOpsException2, and that exception is caught
        /// here.
        /// </summary>
        public static String GetUtf8String(byte[] data, int offset, int count)
        {
            Object text = "";
            try
            {
                text = PathHelper.GetString(data, offset, count, "utf-8");
            }
            catch (SmtpOpsException2)
            {
            }
            return text as String;
        }

        /// <summary>
        /// Null data returns null; lookup or decoding failures surface as SmtpOpsException2
        /// wrapping the original exception.
        /// </summary>
        public static String GetString(byte[] data, int offset, int count, String encodingName)
        {
            Object text;
            if (data == null)
            {
                text = null;
            }
            else
            {
                try
                {
                    text = XteaAlgorithm2.DecodeString<Encoding>(EcKeyFactory.GetEncodingByName<String>(encodingName, 'Ǽ', 505), data, offset, count, 946, 'Ι');
                }
                catch (Exception ex)
                {
                    throw new SmtpOpsException2(ex as Exception);
                }
            }
            return text as String;
        }
    }
}
