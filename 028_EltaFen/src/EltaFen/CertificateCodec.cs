/*
 * Static helpers for certificate data held as bytes or text: PEM-style wrapping between BEGIN/END
 * marker lines, big- and little-endian integer packing, hex output, line-ending cleanup, splitting
 * and joining, and string/byte conversion under named or default encodings. Many text helpers
 * follow one chain: encode the string to bytes, run one of two CodecStream pipelines chosen by a
 * mode number, then decode the bytes back to text. One pipeline (TransformRange) calls k, A, n, Q
 * and b, and the other (TransformBytesFull) calls pG, L, n, F and ThrowPendingErrors. Each
 * pipeline turns an ArchiveException from its run step into the shared empty byte array. Whether
 * marker bytes use US-ASCII or ISO-8859-1 depends on whether the platform reports WinCE.
 */
using System;
using System.Text;

namespace EltaFen
{
    internal partial class CertificateCodec : ProtocolConstants2
    {
        /// <summary>
        /// Runs before any static member is used, so both marker arrays are filled before other
        /// code in the class reads them. The marker text is plain 7-bit, so US-ASCII on WinCE and
        /// ISO-8859-1 elsewhere give the same bytes.
        /// </summary>
        static CertificateCodec()
        {
            BeginMarkerBytes = EncodeAsciiOrLatin1Bytes("-----BEGIN CERTIFICATE-----");
            EndMarkerBytes = EncodeAsciiOrLatin1Bytes("-----END CERTIFICATE-----");
        }

        internal const string Utf8Name = "UTF-8";
        internal const string EmptyEncodingName = "";
        internal const string AsciiName = "US-ASCII";
        internal const string Latin1Name = "ISO-8859-1";
        internal const string Iso2022JpName = "ISO-2022-JP";
        internal const string ShiftJisName = "SJIS";
        internal const string EmptyCharsetName = "";
        internal const string AsciiCharsetName = "US-ASCII";
        /// <summary>
        /// Mode numbers passed as the first argument of the Transform methods and forwarded to
        /// CodecStream.n. ModeOne is the only one named in this class; LongToTextBytes passes the
        /// literal 8 instead.
        /// </summary>
        internal const int ModeNone = 0;
        internal const int ModeOne = 1;
        internal const int ModeTwo = 2;
        internal static byte[] BeginMarkerBytes;
        internal static byte[] EndMarkerBytes;
        internal ObjectList Lines;
        internal string Label;
        /// <summary>
        /// The result is masked to the low 32 bits, so it is never negative and lies in
        /// 0..4294967295 even when the quotient is larger.
        /// </summary>
        public static long UnixTimeSeconds()
        {
            long time = ArrayCopier.E() / 1000;
            return (time & 0xFFFFFFFFL);
        }

        public static string NullToEmptyText(string t)
        {
            string activeValue = t == null ? "" : t;
            return activeValue;
        }

        /// <summary>
        /// Non-null input is returned as is, not copied; only null is swapped for the shared empty
        /// array.
        /// </summary>
        public static byte[] NullToEmptyBytes(byte[] t)
        {
            byte[] activeValue = t == null ? ProtocolConstants2.EmptyBytes : t;
            return activeValue;
        }

        public static string NullToEmptyComparable(string t)
        {
            string activeValue = t == null ? "" : t;
            return activeValue;
        }

        /// <summary>
        /// Non-null input is copied in full through CopyRange, so the caller may change the result
        /// without changing t. Null yields the shared empty array.
        /// </summary>
        public static byte[] CopyBytes(byte[] t)
        {
            byte[] activeValue = t == null ? ProtocolConstants2.EmptyBytes : CopyRange(t, 0, t.Length);
            return activeValue;
        }

        /// <summary>
        /// Clamps the window to the array before copying. Example: length 10, z = 8, ab = 5 keeps z
        /// = 8 and shrinks ab to 2, giving the last two bytes. z = -3 becomes 0, z = 12 becomes 10
        /// with ab cut to 0, and a negative ab gives an empty result.
        /// </summary>
        public static byte[] CopyBytesRange(byte[] t, int z, int ab)
        {
            byte[] activeValue;
            if (t == null)
            {
                activeValue = ProtocolConstants2.EmptyBytes;
            }
            else
            {
                if (z < 0)
                {
                    z = 0;
                }
                else
                {
                    if (z > t.Length)
                    {
                        z = t.Length;
                    }
                }
                if (ab < 0)
                {
                    ab = 0;
                }
                if (z + ab > t.Length)
                {
                    ab = t.Length - z;
                }
                activeValue = CopyRange(t, z, ab);
            }
            return activeValue;
        }

        /// <summary>
        /// Does no bounds checking of its own. Callers must pass a window that fits t, as CopyBytes
        /// and CopyBytesRange do.
        /// </summary>
        private static byte[] CopyRange(byte[] t, int z, int ab)
        {
            byte[] activeValue = new byte[ab];
            FileHelper.D(t, z, activeValue, 0, ab);
            byte[] localByte1 = activeValue;
            return localByte1;
        }

        internal static byte[] ToDefaultBytes(string t)
        {
            byte[] activeValue = t == null ? ProtocolConstants2.EmptyBytes : EncodeDefaultBytes(t);
            return activeValue;
        }

        /// <summary>
        /// Ensures the text ends in exactly one CrLf rather than removing the break. It scans
        /// backwards past every CR and LF, keeps everything up to the last other character, and
        /// appends CrLf. "abc\n\n" becomes "abc" plus CrLf. Null, empty, or text made only of CR/LF
        /// gives "".
        /// </summary>
        internal static string StripTrailingLineBreak(string t)
        {
            string activeValue;
            if ((t == null) || !(t.Length != 0))
            {
                activeValue = "";
            }
            else
            {
                for (int z = t.Length - 1; z >= 0; z--)
                {
                    if (t[z] != '\r' && t[z] != '\n')
                    {
                        return ByteConverter.SubstringRange(t, 0, z + 1) + ProtocolConstants2.CrLf;
                    }
                }
                activeValue = "";
            }
            return activeValue;
        }

        /// <summary>
        /// Looks up a header named z in CrLf-separated text t and joins folded continuation lines.
        /// The search runs on the text from ObjectStack.ToLowerText, but the value is cut from the
        /// original t, so both strings must keep the same indices. Example: t = "Subject: a" CrLf "
        /// b" CrLf "X: y", z = "Subject". The value starts at 9, "a" is taken up to the CrLf at 10,
        /// the line at 12 starts with a space, so " b" is added, and the result is "a b".
        /// </summary>
        internal static string FindHeaderValue(string t, string z)
        {
            string currentValue = ObjectStack.ToLowerText<string>(t, 124, 65);
            z = z.ToLower() + ": ";
            // A match at the very start counts as position 0. Otherwise the CrLf-prefixed search
            // adds 2 to step over the CrLf, so a miss (-1) comes out as 1. That is why 1 is
            // treated as not found.
            int localInt1 = CertificateCodec2.StartsWithText<string, string>(currentValue, z, 94, 80) ? 0 : ConnectionOptions.IndexOfText<string, string>(currentValue, ProtocolConstants2.CrLf + z, 112, 121) + 2;
            string currentValue2;
            if ((localInt1 == -1) || (localInt1 == 1))
            {
                currentValue2 = "";
            }
            else
            {
                localInt1 = localInt1 + z.Length;
                TextBuffer builder = new TextBuffer();
                int localInt2 = localInt1;
                while (true)
                {
                    localInt2 = currentValue.IndexOf(ProtocolConstants2.CrLf, localInt1);
                    // CrLf itself is never copied. A continuation line keeps its leading space or
                    // tab, which is what separates the joined parts.
                    builder.Append(localInt2 == -1 ? ByteConverter.SubstringFrom(t, localInt1) : ByteConverter.SubstringRange(t, localInt1, localInt2));
                    localInt1 = localInt2 + 2;
                    // The loop continues only while another CrLf exists and the character right
                    // after it is a space or tab. The first line starting with anything else ends
                    // the value.
                    if (!((localInt2 != -1) && (localInt2 + 2 < t.Length) && ((t[localInt2 + 2] == ' ') || (t[localInt2 + 2] == '\t')))) break;
                }
                currentValue2 = builder.ToString();
            }
            return currentValue2;
        }

        /// <summary>
        /// Any exception from parsing, including bad format or null input, is swallowed and
        /// reported as 0. A parsed 0 and a failure therefore look the same.
        /// </summary>
        internal static int ParseIntOrZero(string t)
        {
            try
            {
                return PacketHandler.ParseInt<string>(t, 13, 56);
            }
            catch (Exception e)
            {
                return 0;
            }
        }

        /// <summary>
        /// Runs ModeOne through the k/A/Q/b pipeline of TransformRange. ApplyDefaultFormat below
        /// uses the other pipeline with the same mode, so the two are not interchangeable.
        /// </summary>
        internal static byte[] ApplyFormatOne(byte[] t)
        {
            byte[] activeValue = TransformBytes(ModeOne, t);
            return activeValue;
        }

        internal static byte[] ApplyFormatOneText(string t)
        {
            byte[] activeValue = TransformBytes(ModeOne, EncodeAsciiOrLatin1Bytes(t));
            return activeValue;
        }

        /// <summary>
        /// t must not be null, because its Length is read before any check.
        /// </summary>
        internal static byte[] ApplyDefaultFormat(byte[] t)
        {
            byte[] activeValue = ApplyFormatRange(t, 0, t.Length);
            return activeValue;
        }

        /// <summary>
        /// Runs the whole array through the pG/L/F pipeline in ModeOne, then decodes the bytes with
        /// DefaultEncoding.
        /// </summary>
        internal static string DecodeToText(byte[] t)
        {
            string activeValue = DecodeDefaultText(ApplyFormatRange(t, 0, t.Length));
            return activeValue;
        }

        internal static byte[] ApplyFormatRange(byte[] t, int z, int ab)
        {
            byte[] mBytes = TransformBytesRange(ModeOne, t, z, ab);
            return mBytes;
        }

        /// <summary>
        /// Default-encodes z, transforms it in mode t via TransformRange, and decodes with the
        /// default encoding again.
        /// </summary>
        internal static string EncodeFormatText(int t, string z)
        {
            string activeValue = DecodeDefaultText(TransformBytes(t, EncodeDefaultBytes(z)));
            return activeValue;
        }

        /// <summary>
        /// Encodes z with EncodeAsciiBytes and transforms it via TransformRange.
        /// DecodeTrimmedTerminator then drops one trailing zero byte if present before decoding.
        /// </summary>
        internal static string DecodeFormatText(int t, string z)
        {
            string localString1 = DecodeTrimmedTerminator(TransformBytes(t, EncodeAsciiBytes(z)));
            return localString1;
        }

        /// <summary>
        /// z must not be null, since its Length is read to cover the whole array.
        /// </summary>
        internal static byte[] TransformBytes(int t, byte[] z)
        {
            byte[] mBytes = TransformRange(t, z, 0, z.Length);
            return mBytes;
        }

        /// <summary>
        /// A fresh CodecStream is built per call, so nothing carries over between calls. The calls
        /// run in the order k, A, n, then Q, and b is read only if Q did not throw.
        /// </summary>
        internal static byte[] TransformRange(int t, byte[] z, int ab, int ad)
        {
            CodecStream encoder = new CodecStream(null, new object());
            encoder.k(false);
            encoder.A(z, ab, ad);
            encoder.n(t);
            byte[] localByte1;
            try
            {
                encoder.Q();
            }
            catch (ArchiveException)
            {
                // An ArchiveException from Q is not passed on. The caller gets the shared empty
                // array and cannot tell a failure from an empty result.
                return ProtocolConstants2.EmptyBytes;
            }
            localByte1 = encoder.b();
            return localByte1;
        }

        /// <summary>
        /// Same chain as EncodeFormatText, but on the pG/L/F pipeline with the flag off.
        /// </summary>
        public static string TransformTextComparable(int t, string z)
        {
            string activeValue = DecodeDefaultText(TransformBytesDefault(t, EncodeDefaultBytes(z)));
            return activeValue;
        }

        /// <summary>
        /// ASCII-encodes z and runs it through the pG/L/F pipeline with the flag off. One trailing
        /// zero byte is dropped before decoding.
        /// </summary>
        internal static string TransformTextComparer(int t, string z)
        {
            string activeValue = DecodeTrimmedTerminator(TransformBytesDefault(t, EncodeAsciiBytes(z)));
            return activeValue;
        }

        /// <summary>
        /// After decoding, the text goes through ListFormatters.ReplaceText with CrLf as the
        /// pattern and "" as the replacement.
        /// </summary>
        internal static string TransformTextEncoded(int t, string z)
        {
            string localString1 = MelmeTro.BeldeVio.ListFormatters.ReplaceText<string, string, string>(DecodeDefaultText(TransformBytesDefault(t, EncodeDefaultBytes(z))), ProtocolConstants2.CrLf, "", 96, '|');
            return localString1;
        }

        /// <summary>
        /// Same as TransformTextComparer, followed by the same ReplaceText step on CrLf.
        /// </summary>
        internal static string TransformTextDecoded(int t, string z)
        {
            string localString1 = MelmeTro.BeldeVio.ListFormatters.ReplaceText<string, string, string>(DecodeTrimmedTerminator(TransformBytesDefault(t, EncodeAsciiBytes(z))), ProtocolConstants2.CrLf, "", 370, '4');
            return localString1;
        }

        /// <summary>
        /// Like TransformTextComparable, but the caller's flag ab is passed on to CodecStream.pG
        /// instead of false.
        /// </summary>
        internal static string EncodeTextWithFlag(int t, string z, bool ab)
        {
            string activeValue = DecodeDefaultText(TransformBytesFlag(t, EncodeDefaultBytes(z), ab));
            return activeValue;
        }

        internal static string DecodeTextWithFlag(int t, string z, bool ab)
        {
            string localString1 = DecodeTrimmedTerminator(TransformBytesFlag(t, EncodeAsciiBytes(z), ab));
            return localString1;
        }

        /// <summary>
        /// Whole-array form of TransformBytesFull with the flag fixed to false. z must not be null.
        /// </summary>
        internal static byte[] TransformBytesDefault(int t, byte[] z)
        {
            byte[] mBytes = TransformBytesFull(t, z, 0, z.Length, false);
            return mBytes;
        }

        internal static byte[] TransformBytesFlag(int t, byte[] z, bool ab)
        {
            byte[] mBytes = TransformBytesFull(t, z, 0, z.Length, ab);
            return mBytes;
        }

        internal static byte[] TransformBytesRange(int t, byte[] z, int ab, int ad)
        {
            byte[] mBytes = TransformBytesFull(t, z, ab, ad, false);
            return mBytes;
        }

        /// <summary>
        /// The flag ae goes to pG, the window to L and the mode to n, in that order, before F runs.
        /// A new CodecStream is made per call.
        /// </summary>
        internal static byte[] TransformBytesFull(int t, byte[] z, int ab, int ad, bool ae)
        {
            CodecStream decoder = new CodecStream(null, new object());
            decoder.pG(ae);
            decoder.L(z, ab, ad);
            decoder.n(t);
            byte[] localByte1;
            try
            {
                decoder.F();
            }
            catch (ArchiveException)
            {
                return ProtocolConstants2.EmptyBytes;
            }
            // ThrowPendingErrors is called outside the try, so anything it throws reaches the
            // caller. Only an ArchiveException from F becomes the empty array.
            localByte1 = decoder.ThrowPendingErrors();
            return localByte1;
        }

        /// <summary>
        /// With ad set, the first byte is least significant: 01 02 gives 0x0201. Otherwise the
        /// first byte is most significant: 01 02 gives 0x0102. There is no bounds check, so z + ab
        /// must fit t. In the second form, more than 4 bytes leaves only the last four in the
        /// result.
        /// </summary>
        internal static int ReadIntBytes(byte[] t, int z, int ab, bool ad)
        {
            int activeValue = 0;
            if (ad)
            {
                for (int aj = 0; aj < ab; ++aj)
                {
                    activeValue |= (t[z++] & (int)(0xFF)) << (8 * aj);
                }
            }
            else
            {
                while (ab-- > 0)
                {
                    activeValue = (activeValue << 8) | t[z++] & (0xFF);
                }
            }
            int localInt3 = activeValue;
            return localInt3;
        }

        /// <summary>
        /// Passes false, so bytes are combined most significant first: 01 02 gives 0x0102.
        /// </summary>
        internal static int ReadIntLittleEndian(byte[] t, int z, int ab)
        {
            int localInt1 = ReadIntBytes(t, z, ab, false);
            return localInt1;
        }

        /// <summary>
        /// Combines ab bytes from z, most significant first, into a long. Reading past the end of t
        /// throws IndexOutOfRangeException, unlike ReadUnsignedBigEndian, which stops at the end.
        /// </summary>
        internal static long ReadLongBigEndian(byte[] t, int z, int ab)
        {
            long n = 0;
            while (ab-- > 0)
            {
                n = (n << 8) | (long)(t[z++] & 0xFF);
            }
            return n;
        }

        /// <summary>
        /// Zero is accepted, since only values below 0 are rejected. A negative result falls
        /// through with the first message. A parse exception replaces that message with one built
        /// by ArchiveException.k. Both cases throw ArchiveException with code 202.
        /// </summary>
        internal static int ParsePositiveInt(string t)
        {
            string message = "Invalid argument: could parse a positive integer value from \"" + t + "\".";
            int value;
            try
            {
                value = PacketHandler.ParseInt<string>(t, 408, 429);
                if (value >= 0)
                {
                    return value;
                }
            }
            catch (Exception e)
            {
                message = "Error parsing positive integer: " + ArchiveException.k(e);
            }
            throw new ArchiveException(202, message);
        }

        /// <summary>
        /// t is first passed through AssemblyNames.M and then parsed. Every exception on the way is
        /// rethrown as ArchiveException code 202.
        /// </summary>
        internal static int ParseIntOrThrow(string t)
        {
            try
            {
                return PacketHandler.ParseInt<string>(AssemblyNames.M<string>(t, 644, 767), 352, 341);
            }
            catch (Exception e)
            {
                throw new ArchiveException(202, "Error parsing integer: " + ArchiveException.k(e));
            }
        }

        /// <summary>
        /// Counts the bytes needed by dropping zero high bytes while keeping at least one, then
        /// writes them least significant first. 0x1234 gives {0x34, 0x12}, 0 gives {0x00}, and any
        /// negative value needs all 4 bytes.
        /// </summary>
        internal static byte[] IntToMinimalBytes(int t)
        {
            int minBytes = 4;
            uint mask = 0xff000000;
            while (minBytes > 1 && (t & mask) == 0)
            {
                --minBytes;
                mask >>= 8;
            }
            byte[] enc = new byte[minBytes];
            for (int i = 0; i < minBytes; ++i)
            {
                enc[i] = (byte)t;
                t >>= 8;
            }
            return enc;
        }

        /// <summary>
        /// Writes the low z bytes of t most significant first, with z capped at 4. Example: 0x1234
        /// with z = 3 gives {0x00, 0x12, 0x34}, and z = 1 gives {0x34}.
        /// </summary>
        internal static byte[] IntToBytesWidth(int t, int z)
        {
            z = Math.Min(z, 4);

            byte[] enc = new byte[z];
            for (int i = 0; i < z; ++i)
            {
                enc[z - i - 1] = (byte)(t & 0xFF);
                t >>= 8;
            }
            byte[] localByte1 = enc;
            return localByte1;
        }

        /// <summary>
        /// Reads at most 4 bytes and never past the end of t, most significant first. With t of
        /// length 3, z = 1 and ab = 6, ab becomes 2 and bytes 1 and 2 are combined. A start beyond
        /// the end makes ab negative, so the result is 0.
        /// </summary>
        internal static int ReadIntRange(byte[] t, int z, int ab)
        {
            ab = Math.Min(ab, 4);
            ab = Math.Min(ab, t.Length - z);
            int n = 0;
            for (int i = z; i < z + ab; ++i)
            {
                n = (n << 8) | t[i] & (0xFF);
            }
            return n;
        }

        /// <summary>
        /// The "X" text from IntToPaddedText goes through LockHolder.NormalizeAlgorithm. Longer
        /// text keeps only its first two characters, shorter text gets one leading "0", and any
        /// exception becomes ArchiveException 202 "Invalid argument.".
        /// </summary>
        internal static string ByteToHexPair(int t)
        {
            string localString1;
            try
            {
                string localObject1 = LockHolder.NormalizeAlgorithm<string>(IntToPaddedText(t), 961, 'Ι');
                if (localObject1.Length > 2)
                {
                    localString1 = ByteConverter.SubstringRange(localObject1, 0, 2);
                }
                else if (localObject1.Length < 2)
                {
                    localString1 = "0" + localObject1;
                }
                else
                {
                    localString1 = localObject1;
                }
            }
            catch (Exception e)
            {
                throw new ArchiveException(202, "Invalid argument.");
            }
            return localString1;
        }

        internal static string BytesToHexText(byte[] t)
        {
            string activeValue = BytesToHexSeparated(t, " ");
            return activeValue;
        }

        /// <summary>
        /// Callers pass a byte value 0..255 per item. The separator goes only between items, so
        /// three bytes give three pairs and two separators. Null gives "".
        /// </summary>
        internal static string BytesToHexSeparated(byte[] t, string z)
        {
            string localObject1;
            if (t == null)
            {
                localObject1 = "";
            }
            else
            {
                TextBuffer localObject2 = new TextBuffer();
                for (int ad = 0; ad < t.Length; ++ad)
                {
                    localObject2.Append(ByteToHexPair((int)t[ad]));
                    if (ad < t.Length - 1)
                    {
                        localObject2.Append(z);
                    }
                }
                localObject1 = localObject2.ToString();
            }
            return localObject1;
        }

        public static byte[] CertificateBodyBytes(byte[] t)
        {
            // Relies on DecodePemBytes with the label "CERTIFICATE". SameCertificateBytes compares
            // its results for two inputs.
            byte[] localByte1 = DecodePemBytes(t, "CERTIFICATE");
            return localByte1;
        }

        /// <summary>
        /// Wraps t with five-dash markers, the "CERTIFICATE" label, no header text, and 72 as the
        /// value WrapPemBlock hands to CodecStream.E.
        /// </summary>
        internal static byte[] CertificateBodyBytesDefault(byte[] t)
        {
            byte[] localByte1 = WrapPemBytes(t, "CERTIFICATE");
            return localByte1;
        }

        internal static byte[] WrapPemBytes(byte[] t, string z)
        {
            byte[] localByte1 = WrapPemBytesWithWidth(t, z, 5);
            return localByte1;
        }

        internal static byte[] WrapPemBytesWithWidth(byte[] t, string z, int ab)
        {
            byte[] activeValue = WrapPemBytesWithLabel(t, z, ab, "");
            return activeValue;
        }

        internal static byte[] WrapPemBytesWithLabel(byte[] t, string z, int ab, string ad)
        {
            byte[] activeValue = WrapPemBlock(t, z, ab, 72, ad);
            return activeValue;
        }

        /// <summary>
        /// Null or empty input gives the shared empty array. Otherwise the output is: BEGIN line,
        /// optional header ae, body, a CrLf if the body lacks one, END line. Each marker line has
        /// ab dashes, then 5 - ab spaces, the keyword and label, the same padding mirrored, and
        /// CrLf. With ab = 5: "-----BEGIN X-----". With ab = 3: "---  BEGIN X  ---". Values above 5
        /// add dashes and no spaces.
        /// </summary>
        internal static byte[] WrapPemBlock(byte[] t, string z, int ab, int ad, string ae)
        {
            byte[] localByte1;
            if ((t == null) || (t.Length == 0))
            {
                localByte1 = ProtocolConstants2.EmptyBytes;
            }
            else
            {
                // A non-empty header is given a CrLf ending if it has none, so the body always
                // starts on its own line after it.
                if (ae == null)
                {
                    ae = "";
                }
                else
                {
                    if ((ae.Length != 0) && !ae.EndsWith(ProtocolConstants2.CrLf))
                    {
                        ae = ae + ProtocolConstants2.CrLf;
                    }
                }
                string localString1 = "";
                string localString2 = "";
                int localInt1;
                for (localInt1 = 0; localInt1 < ab; ++localInt1)
                {
                    localString1 = localString1 + '-';
                }
                for (localInt1 = ab; localInt1 < 5; ++localInt1)
                {
                    localString2 = localString2 + ' ';
                }
                byte[] localByte2 = EncodeAsciiOrLatin1Bytes(string.Concat(new string[] { localString1, localString2, "BEGIN ", LockHolder.NormalizeAlgorithm<string>(z, 516, 'ɜ'), localString2, localString1, ProtocolConstants2.CrLf }));
                byte[] localByte3 = EncodeAsciiOrLatin1Bytes(string.Concat(new string[] { localString1, localString2, "END ", LockHolder.NormalizeAlgorithm<string>(z, 74, '\u0012'), localString2, localString1, ProtocolConstants2.CrLf }));
                // IsAsciiOnly returns true when a byte above 0x7F occurs in the first 5000 bytes.
                // Only such input goes through the L/n/E/F pipeline in ModeOne with ad passed to
                // E. Other input is placed between the markers unchanged.
                if (IsAsciiOnly(t))
                {
                    CodecStream encoder = new CodecStream(null, new object());
                    encoder.L(t, 0, t.Length);
                    encoder.n(ModeOne);
                    encoder.E(ad);
                    encoder.F();
                    t = encoder.ThrowPendingErrors();
                }
                // Adds a line break only when the body does not already end in CrLf, so the END
                // marker starts its own line without a blank line before it.
                byte[] mNewLine = ByteBuffer3.EndsWith(t, ProtocolConstants2.CrLfBytes) ? ProtocolConstants2.EmptyBytes : ProtocolConstants2.CrLfBytes;
                localByte1 = new ByteBuffer3().Append(localByte2)
                    .AppendString(ae)
                    .Append(t)
                    .Append(mNewLine)
                    .Append(localByte3)
                    .ToArray();
            }
            return localByte1;
        }

        /// <summary>
        /// Returns true as soon as a byte above 0x7F is found, and false when none occurs. Only the
        /// first 5000 bytes are checked, so a high byte later in t is not seen. Empty input gives
        /// false.
        /// </summary>
        internal static bool IsAsciiOnly(byte[] t)
        {
            int count = Math.Min(5000, t.Length);
            for (int i = 0; i < count; ++i)
            {
                if (t[i] > (0x7F))
                {
                    return true;
                }
            }
            return false;
        }

        internal static bool SameCertificateBytes(byte[] t, byte[] z)
        {
            bool localBoolean1 = ByteBuffer3.ContentEquals(CertificateBodyBytes(t), CertificateBodyBytes(z));
            return localBoolean1;
        }

        /// <summary>
        /// Two nulls count as equal. One null, or different lengths, count as unequal. Otherwise
        /// bytes are compared one by one.
        /// </summary>
        internal static bool BytesEqual(byte[] t, byte[] z)
        {
            if ((t == null) && (z == null))
            {
                return true;
            }
            if ((t == null) || (z == null) || (t.Length != z.Length))
            {
                return false;
            }
            for (int i = 0; i < t.Length; ++i)
            {
                if (t[i] != z[i])
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Turns each CR, LF, CR LF or LF CR into a single CrLf. Each run of spaces and tabs
        /// becomes one space, and runs at the start of the text or right after a line break are
        /// dropped. Example: "a \t b" gives "a b". "x\r\n\r\ny" gives "x", CrLf, CrLf, "y".
        /// </summary>
        internal static string NormalizeLineEndings(string t)
        {
            TextBuffer localooN1 = new TextBuffer();
            char localChar1 = '\0';
            for (int localInt1 = 0; localInt1 < t.Length; ++localInt1)
            {
                char localChar2 = t[localInt1];
                switch (localChar2)
                {
                    // The previous character decides whether this LF is the second half of a pair.
                    // After a pair is merged, the previous character is reset to '\0', so the next
                    // CR or LF starts a new break.
                    case '\n':
                        if (localChar1 == '\r')
                        {
                            localChar1 = '\0';
                            break;
                        }
                        localooN1.Append(ProtocolConstants2.CrLf);
                        localChar1 = localChar2;
                        break;
                    case '\r':
                        if (localChar1 == '\n')
                        {
                            localChar1 = '\0';
                            break;
                        }
                        localooN1.Append(ProtocolConstants2.CrLf);
                        localChar1 = localChar2;
                        break;
                    // Setting the previous character to '\0' after whitespace makes the next space
                    // or tab look like the start of a line. That is how a run shrinks to one
                    // space.
                    case ' ':
                    case '\t':
                        if (!((localChar1 == '\n') || (localChar1 == '\r') || (localChar1 == '\0')))
                        {
                            localooN1.Append(' ');
                        }
                        localChar1 = '\0';
                        break;
                    default:
                        localooN1.Append(localChar2);
                        localChar1 = localChar2;
                        break;
                }
            }
            string localString1 = localooN1.ToString();
            return localString1;
        }

        /// <summary>
        /// Adds z minus the remainder, so 10 with z = 4 gives 12. A value that is already a
        /// multiple stays, so 8 gives 8. z must not be 0.
        /// </summary>
        public static int RoundUpToMultiple(int t, int z)
        {
            // For negative t, C# gives a negative remainder, yet the result still rounds up: -3
            // with z = 4 gives (4 + 3) % 4 = 3, so -3 + 3 = 0.
            int activeValue = t + (z - t % z) % z;
            return activeValue;
        }

        /// <summary>
        /// A null array is given count 0 here, and JoinStringRange also returns "" for it.
        /// </summary>
        public static string JoinStrings(string t, string[] z)
        {
            string localString1 = JoinStringRange(t, z, 0, z != null ? z.Length : 0);
            return localString1;
        }

        /// <summary>
        /// A null array gives "". The separator goes before every item except the first of the range.
        /// </summary>
        public static string JoinStringRange(string t, string[] z, int ab, int ad)
        {
            if (z == null)
            {
                return "";
            }
            // ad turns from a count into an end index, clipped to the array: length 5, ab = 3, ad
            // = 10 gives end 5. A start past the end makes the end smaller than ab, so the loop
            // adds nothing and the result is "".
            ad = ab + Math.Min(ad, z.Length - ab);
            int first = ab;
            TextBuffer localObject1 = new TextBuffer();
            while (ab < ad)
            {
                if (ab != first)
                {
                    localObject1.Append(t);
                }
                localObject1.Append(z[ab]);
                ++ab;
            }
            string localObject2 = localObject1.ToString();
            return localObject2;
        }

        /// <summary>
        /// Every character of z is a separator. A token is cut at each separator and, when ab is
        /// set, is trimmed at both ends of characters for which LockHolder.IsWordChar returns true.
        /// Empty tokens are kept only when ad is set: "a,,b" with "," gives ["a","b"], or
        /// ["a","","b"] with ad. Null or empty t gives an empty array.
        /// </summary>
        public static string[] SplitText(string t, string z, bool ab, bool ad)
        {
            if (t == null || t.Length == 0)
            {
                return new string[] { };
            }

            char[] sArray = t.ToCharArray();
            char[] rArray = z.ToCharArray();
            ObjectList localoDa1 = new ObjectList();

            int tokstart = 0;
            for (int i = 0; i < sArray.Length; ++i)
            {
                for (int j = 0; j < rArray.Length; ++j)
                {
                    if (sArray[i] == rArray[j])
                    {
                        int start = tokstart, end = i;

                        if (ab)
                        {
                            while (start < end && LockHolder.IsWordChar(sArray[start], 'ʰ', 749)) ++start;
                            while (start < end && LockHolder.IsWordChar(sArray[end - 1], 'Ä', 153)) --end;
                        }

                        if (start != end || ad)
                        {
                            localoDa1.Add(ByteConverter.SubstringRange(t, start, end));
                        }

                        tokstart = i + 1;
                        break;
                    }
                }
            }
            // Text after the last separator is added without the ab trimming. A trailing empty
            // token is never added, even with ad set: "a," gives ["a"].
            if (tokstart < t.Length)
            {
                localoDa1.Add(ByteConverter.SubstringFrom(t, tokstart));
            }
            string[] localStringA1 = (string[])localoDa1.ToArray(typeof(string));
            return localStringA1;
        }

        public static string[] SplitTextTrimmed(string t, string z, bool ab)
        {
            string[] activeValue = SplitText(t, z, ab, false);
            return activeValue;
        }

        public static string[] SplitTextSimple(string t, string z)
        {
            string[] localStringA1 = SplitTextTrimmed(t, z, false);
            return localStringA1;
        }

        /// <summary>
        /// Compares with RSBTemplatePanel.ObjectsEqual, with z as the first argument, and returns
        /// the first matching index, or -1 if none matches.
        /// </summary>
        public static int IndexOfItem(object[] t, object z)
        {
            for (int i = 0; i < t.Length; ++i)
            {
                if (RSBTemplatePanel.ObjectsEqual<object, object>(z, t[i], 223, 179))
                {
                    return i;
                }
            }
            return -1;
        }

        public static bool ContainsItem(object[] t, object z)
        {
            bool localBoolean1 = IndexOfItem(t, z) >= 0;
            return localBoolean1;
        }

        /// <summary>
        /// True only when ab occurs in both arrays. Each array is searched on its own.
        /// </summary>
        public static bool ContainsInBoth(object[] t, object[] z, object ab)
        {
            bool localBoolean1 = ContainsItem(t, ab) && ContainsItem(z, ab);
            return localBoolean1;
        }

        /// <summary>
        /// Only the first character goes through LockHolder.NormalizeAlgorithm. The rest of t is
        /// appended unchanged.
        /// </summary>
        public static string FirstCharAndRest(string t)
        {
            string localString1 = LockHolder.NormalizeAlgorithm<string>(ByteConverter.SubstringRange(t, 0, 1), 948, 'Ϭ') + ByteConverter.SubstringFrom(t, 1);
            return localString1;
        }

        public static long ParseLongDecimal(string t)
        {
            long localLong1 = ParseLongWithBase(t, 10);
            return localLong1;
        }

        /// <summary>
        /// Only base 16 selects hexadecimal parsing. Every other base value is parsed with Integer
        /// style, so base 8 input is read as decimal.
        /// </summary>
        public static long ParseLongWithBase(string t, int z)
        {
            long localLong1 = OperationContext.ParseLong<string>(t, ((z == 16) ? System.Globalization.NumberStyles.HexNumber : System.Globalization.NumberStyles.Integer), 'ϕ', 952);
            return localLong1;
        }

        /// <summary>
        /// Writes t as z big-endian bytes, runs them through TransformBytesDefault in mode 8, and
        /// decodes the output with the default encoding.
        /// </summary>
        internal static string LongToTextBytes(long t, int z)
        {
            string localString1 = DecodeDefaultText(TransformBytesDefault(8, WriteLongWidth(t, z)));
            return localString1;
        }

        /// <summary>
        /// Same as LongToTextBytes, but the bytes go through the static CodecStream.F with flag ab.
        /// </summary>
        internal static string LongToTextFlagged(long t, int z, bool ab)
        {
            string activeValue = DecodeDefaultText(CodecStream.F(WriteLongWidth(t, z), ab));
            return activeValue;
        }

        public static char CharAtBuilder(TextBuffer t, int z)
        {
            char localChar1 = t.CharAt(z);
            return localChar1;
        }

        /// <summary>
        /// ab is an end index, not a length: the result covers z to ab - 1.
        /// </summary>
        public static string SubstringBuilder(TextBuffer t, int z, int ab)
        {
            string localString1 = t.Substring(z, ab - z);
            return localString1;
        }

        public static string TailBuilder(TextBuffer t, int z)
        {
            string localString1 = SubstringBuilder(t, z, t.Length);
            return localString1;
        }

        public static string TextFromIndex(string t, int z)
        {
            string localString1 = RdnSequenceAdapter.SubstringFrom<string>(t, z, 'ɔ', 'ȶ');
            return localString1;
        }

        /// <summary>
        /// Converts the end index ab into the length ab - z before calling TakeSubstring.
        /// </summary>
        public static string TextRange(string t, int z, int ab)
        {
            string localString1 = MelmeTro.FileOps.Copy.TakeSubstring<string>(t, z, ab - z, 344, '(');
            return localString1;
        }

        /// <summary>
        /// Equality here ignores case, because CompareTextOrdinal passes OrdinalIgnoreCase: "ABC"
        /// and "abc" compare equal.
        /// </summary>
        public static bool TextEqualsZero(string t, string z)
        {
            bool localBoolean1 = CompareTextOrdinal(t, z) == 0;
            return localBoolean1;
        }

        public static int CompareTextValue(string t, string z)
        {
            int localInt1 = AesFeedbackTransform.CompareStrings<string, string>(t, z, 385, 402);
            return localInt1;
        }

        public static int CompareTextOrdinal(string t, string z)
        {
            int localInt1 = MelmeTro.FeedOps.RSBItemSorter.CompareStrings<string, string>(t, z, System.StringComparison.OrdinalIgnoreCase, 436, '8');
            return localInt1;
        }

        /// <summary>
        /// A null or empty encoding name falls back to US-ASCII. Any failure, such as an unknown
        /// name or a bad range, is rethrown wrapped in ArchiveException.
        /// </summary>
        internal static string DecodeWithEncodingName(byte[] t, int z, int ab, string ad)
        {
            string mStr;
            try
            {
                if (ad == null || ad.Length == 0)
                {
                    ad = "US-ASCII";
                }
                System.Text.Encoding iEnc = ConnectException.GetEncoding<string>(ad, '$', '.');
                mStr = iEnc.GetString(t, z, ab);
            }
            catch (Exception ex)
            {
                throw new ArchiveException(ex);
            }
            string result = mStr;
            return result;
        }

        /// <summary>
        /// Decodes the whole array. An ArchiveException from DecodeWithEncodingName is wrapped once
        /// more here.
        /// </summary>
        internal static string DecodeWithNamedEncoding(byte[] t, string z)
        {
            string mStr;
            try
            {
                mStr = DecodeWithEncodingName(t, 0, t.Length, z);
            }
            catch (Exception x)
            {
                throw new ArchiveException(x);
            }
            string result = mStr;
            return result;
        }

        internal static string DecodeDefaultText(byte[] t)
        {
            string mStr;
            mStr = DecodeDefaultRange(t, 0, t.Length);
            return mStr;
        }

        internal static System.Text.Encoding DefaultEncoding()
        {
            System.Text.Encoding mEnc = TextHelpers.GetEncodingByCodePage(0, 83, 11);
            return mEnc;
        }

        internal static string DecodeDefaultRange(byte[] t, int z, int ab)
        {
            string mStr;
            mStr = ConnectionBase.DecodeText<System.Text.Encoding>(DefaultEncoding(), t, z, ab, 160, '\u0083');
            return mStr;
        }

        internal static string DecodeAsciiOrLatin1(byte[] t)
        {
            string mStr;
            mStr = DecodeAsciiOrLatin1Range(t, 0, t.Length);
            return mStr;
        }

        internal static string DecodeAsciiOrLatin1Range(byte[] t, int z, int ab)
        {
            string result;
            // On WinCE the text is decoded as US-ASCII, elsewhere as ISO-8859-1.
            // EncodeAsciiOrLatin1Bytes makes the same choice.
            if (AesCounter.n<System.OperatingSystem>(SequenceEncoder.GetOperatingSystem('c', 'G'), 511, 575) == PlatformID.WinCE)
            {
                result = DecodeWithEncodingName(t, z, ab, "US-ASCII");
            }
            else
            {
                result = DecodeWithEncodingName(t, z, ab, "ISO-8859-1");
            }
            return result;
        }

        /// <summary>
        /// Drops exactly one trailing zero byte before decoding. Earlier zero bytes, and a second
        /// trailing zero, stay in the text.
        /// </summary>
        internal static string DecodeTrimmedTerminator(byte[] t)
        {
            if (t != null
                && t.Length > 0
                && t[t.Length - 1] == 0)
            {
                return DecodeRange(t, 0, t.Length - 1);
            }
            return DecodeRange(t, 0, t.Length);
        }

        internal static string DecodeRange(byte[] t, int z, int ab)
        {
            string mStr;
            mStr = ConnectionBase.DecodeText<System.Text.Encoding>(WildcardMatcher.GetEncoding(239, 321), t, z, ab, 269, ')');
            return mStr;
        }

        /// <summary>
        /// An empty or null name uses DefaultEncoding here, whereas DecodeWithEncodingName falls
        /// back to US-ASCII. Encoding errors are wrapped in ArchiveException.
        /// </summary>
        internal static byte[] EncodeWithEncodingName(string t, string z)
        {
            byte[] returnBuf;
            try
            {
                if (z != null && z.Length != 0)
                {
                    returnBuf = ConnectException.GetEncoding<string>(z, '\u0081', (char)346).GetBytes(t);
                }
                else
                {
                    returnBuf = EncodeDefaultBytes(t);
                }
            }
            catch (Exception ex)
            {
                throw new ArchiveException(ex);
            }
            return returnBuf;
        }

        internal static byte[] EncodeDefaultBytes(string t)
        {
            byte[] activeValue = DefaultEncoding().GetBytes(t);
            return activeValue;
        }

        /// <summary>
        /// The same WinCE test as DecodeAsciiOrLatin1Range picks US-ASCII or ISO-8859-1. The static
        /// constructor uses this for the marker bytes.
        /// </summary>
        internal static byte[] EncodeAsciiOrLatin1Bytes(string t)
        {
            byte[] activeValue;
            if (AesCounter.n<System.OperatingSystem>(SequenceEncoder.GetOperatingSystem('b', '0'), 161, 97) == PlatformID.WinCE)
            {
                activeValue = EncodeWithEncodingName(t, "US-ASCII");
            }
            else
            {
                activeValue = EncodeWithEncodingName(t, "ISO-8859-1");
            }
            return activeValue;
        }

        internal static byte[] EncodeAsciiBytes(string t)
        {
            byte[] activeValue = WildcardMatcher.GetEncoding(314, 325).GetBytes(t);
            return activeValue;
        }

        /// <summary>
        /// Format "X" gives upper-case hex with no padding, for example 10 gives "A". ByteToHexPair
        /// adds the two-character padding.
        /// </summary>
        internal static string IntToPaddedText(int t)
        {
            string localString1 = MelmeTro.FileOps.MakeDir.FormatValue<string>(ref t, "X", 612, 487);
            return localString1;
        }

        internal static long HexTextToLong(string t)
        {
            long localLong1 = RdnSequenceAdapter.ParseNumber<string>(t, System.Globalization.NumberStyles.HexNumber, 649, 644);
            return localLong1;
        }

        internal static long HexTextToLongAlt(string t)
        {
            long localLong1 = OperationContext.ParseLong<string>(t, System.Globalization.NumberStyles.HexNumber, 'ƪ', 455);
            return localLong1;
        }

        /// <summary>
        /// Appends one NUL character: "ab" gives {'a','b','\0'}. Null t is treated as "" by the
        /// concatenation, so it gives {'\0'}.
        /// </summary>
        internal static char[] TextToCharArray(string t)
        {
            char[] localObject1 = (t + "\0").ToCharArray();
            return localObject1;
        }

        /// <summary>
        /// Two bytes are read most significant first and cast, so FF FE gives -2.
        /// </summary>
        public static short ReadShort(byte[] t, int z)
        {
            short localShort1 = (short)ReadUnsignedBigEndian(t, z, 2);
            return localShort1;
        }

        public static short ReadShortFirst(byte[] t)
        {
            short localShort1 = ReadShort(t, 0);
            return localShort1;
        }

        public static int ReadInt(byte[] t, int z)
        {
            int localInt1 = (int)ReadUnsignedBigEndian(t, z, 4);
            return localInt1;
        }

        public static int ReadIntFirst(byte[] t)
        {
            int localInt1 = ReadInt(t, 0);
            return localInt1;
        }

        public static long ReadLong(byte[] t, int z)
        {
            long localLong1 = ReadUnsignedBigEndian(t, z, 8);
            return localLong1;
        }

        public static long ReadLongFirst(byte[] t)
        {
            long localLong1 = ReadLong(t, 0);
            return localLong1;
        }

        /// <summary>
        /// Stops at the end of the array instead of throwing, so a short read is not shifted up.
        /// ReadInt on {0x12} returns 0x12, not 0x12000000.
        /// </summary>
        public static long ReadUnsignedBigEndian(byte[] t, int z, int ab)
        {
            long n = 0L;
            while (ab > 0 && z < t.Length)
            {
                n = (n << 8) | (long)(t[z++] & 0xFF);
                --ab;
            }
            return n;
        }

        /// <summary>
        /// Combines bytes from the last one back to the first, so 01 02 gives 0x0201. The whole
        /// window z..z+ab must fit. Otherwise the loop never runs and the result is 0.
        /// </summary>
        public static long ReadUnsignedBigEndianEnd(byte[] t, int z, int ab)
        {
            long n = 0L;
            while (ab > 0 && (z + ab) <= t.Length)
            {
                n = (n << 8) | (long)(t[z + ab - 1] & 0xFF);
                --ab;
            }
            return n;
        }

        public static byte[] WriteShort(short t)
        {
            byte[] activeValue = WriteLongWidth((long)t, 2);
            return activeValue;
        }

        public static byte[] WriteInt(int t)
        {
            byte[] activeValue = WriteLongWidth((long)t, 4);
            return activeValue;
        }

        public static byte[] WriteLong(long t)
        {
            byte[] activeValue = WriteLongWidth(t, 8);
            return activeValue;
        }

        /// <summary>
        /// Lays out the low z bytes of t most significant first: 0x0102 with width 2 gives {0x01,
        /// 0x02}.
        /// </summary>
        public static byte[] WriteLongWidth(long t, int z)
        {
            byte[] buf = new byte[z];
            PutBigEndian(t, buf, 0, z);
            byte[] localByte1 = buf;
            return localByte1;
        }

        /// <summary>
        /// Same width rule as WriteLongWidth, but least significant first: 0x0102 with width 2
        /// gives {0x02, 0x01}.
        /// </summary>
        public static byte[] WriteLongWidthAlt(long t, int z)
        {
            byte[] buf = new byte[z];
            PutLittleEndian(t, buf, 0, z);
            byte[] activeValue = buf;
            return activeValue;
        }

        public static void PutShort(short t, byte[] z, int ab)
        {
            PutBigEndian((long)t, z, ab, 2);
        }

        public static void PutInt(int t, byte[] z, int ab)
        {
            PutBigEndian((long)t, z, ab, 4);
        }

        public static void PutLong(long t, byte[] z, int ab)
        {
            PutBigEndian(t, z, ab, 8);
        }

        /// <summary>
        /// Fills z from index ab + ad - 1 back to ab, one low byte of t at a time. Widths above 8
        /// fill the extra leading bytes with 0x00 for positive t and 0xFF for negative t, due to
        /// the arithmetic shift.
        /// </summary>
        public static void PutBigEndian(long t, byte[] z, int ab, int ad)
        {
            for (int ae = ab + ad - 1; ae >= ab; --ae)
            {
                z[ae] = (byte)(t & (0xFF));
                t >>= 8;
            }
        }

        /// <summary>
        /// Mirror of PutBigEndian: the lowest byte of t goes to index ab and higher bytes follow.
        /// </summary>
        public static void PutLittleEndian(long t, byte[] z, int ab, int ad)
        {
            for (int ae = ab, af = ab + ad - 1; ae <= af; ++ae)
            {
                z[ae] = (byte)(t & (0xFF));
                t >>= 8;
            }
        }

        /// <summary>
        /// The separator is added after every item but the last. A null item adds nothing, because
        /// concatenation treats null as "". t itself must not be null.
        /// </summary>
        public static string JoinWithSeparator(string[] t, string z)
        {
            TextBuffer mSB = new TextBuffer();
            for (int i = 0; i < t.Length; ++i)
            {
                mSB.Append(t[i] + (i < t.Length - 1 ? z : ""));
            }
            string localString1 = mSB.ToString();
            return localString1;
        }

        public CertificateCodec()
        {
        }
    }
}
