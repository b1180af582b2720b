/*
 * Converts between bytes, text and numbers for a message connector, and pulls certificate bodies
 * out of marker-delimited text or builds such blocks. ExtractPemBlock finds BEGIN/END markers in a
 * buffer, or in a file whose path the buffer holds, slices out the body and turns an all-ASCII
 * body back into bytes. BuildPemBlock goes the other way: it passes non-ASCII data through
 * MultiFormatCodec and then wraps it in marker lines. Each MultiFormatCodec wrapper sets up a new
 * codec, runs one Decode or Encode, and returns an empty array on ConnectorException2. Text
 * conversions go through DecodeText and EncodeWithEncoding, which first map encoding aliases
 * through NormalizeEncodingName.
 */
using MelmeTro.As2connectorOps;
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Text;

namespace AS2Connector34y
{
    /// <summary>
    /// Static helpers. The class leans on ParserBase for EmptyBytes, LineBreak and CrLfBytes;
    /// EmptyBytes is what every failure path here returns in place of null.
    /// </summary>
    internal class CertificateCodec : ParserBase
    {
        /// <summary>
        /// Marker lines encoded by EncodeLatin in the static constructor, one byte per character.
        /// </summary>
        internal static byte[] BeginCertificateMarker;
        internal static byte[] EndCertificateMarker;

        /// <summary>
        /// Candidate encodings in the order DetectTextEncoding tries them, so an earlier name wins
        /// when several round-trip the same bytes.
        /// </summary>
        internal static string[] EncodingNames;
        internal string Description;

        /// <summary>
        /// Picks the first encoding in EncodingNames whose decode-then-encode round trip gives back
        /// exactly the input bytes. It returns "" when none matches. A decode or encode failure
        /// surfaces as ConnectorException2 from DecodeWithEncoding or EncodeWithEncoding and is not
        /// caught here.
        /// </summary>
        public static string DetectTextEncoding(byte[] d)
        {
            for (int h = 0; h < EncodingNames.Length; h++)
            {
                if (BytesEqual(d, EncodeWithEncoding(DecodeWithEncoding(d, EncodingNames[h]), EncodingNames[h]) as byte[]))
                {
                    return EncodingNames[h];
                }
            }
            return("");
        }

        public static string NullToEmpty(string d)
        {
            return(d == null ? "" : d);
        }

        public static byte[] NullToEmptyBytes(byte[] d)
        {
            return(d ?? ParserBase.EmptyBytes);
        }

        /// <summary>
        /// Returns a new array even for empty input, so callers can change the result without
        /// touching d; null gives ParserBase.EmptyBytes.
        /// </summary>
        public static byte[] CopyBytes(byte[] d)
        {
            return(d == null ? ParserBase.EmptyBytes : CloneRange(d, 0, d.Length));
        }

        /// <summary>
        /// Clamps start and length to the array instead of throwing. For a 10-byte array, h=8 and
        /// l=5 gives l=2 and returns bytes 8..9. h=-3 becomes 0, h=12 becomes 10, and a negative l
        /// becomes 0, which returns an empty copy.
        /// </summary>
        public static byte[] SliceBytes(byte[] d, int h, int l)
        {
            if (d == null)
            {
                return ParserBase.EmptyBytes;
            }
            if (h < 0)
            {
                h = 0;
            }
            else
            {
                if (h > d.Length)
                {
                    h = d.Length;
                }
            }
            if (l < 0)
            {
                l = 0;
            }
            if ((h + l) > d.Length)
            {
                l = d.Length - h;
            }
            return CloneRange(d, h, l);
        }

        /// <summary>
        /// Copies l bytes starting at h into a new array; callers must have checked the range
        /// already.
        /// </summary>
        private static byte[] CloneRange(byte[] d, int h, int l)
        {
            byte[] s = new byte[l];
            NetworkHelper.CopyBytes(d, h, (byte[])s, 0, l);
            return s as byte[];
        }

        /// <summary>
        /// Reads a header value by name from CRLF-separated header text and joins folded
        /// continuation lines. The name is combined with ": " and searched for in a transformed
        /// copy l, but slicing is done on the original d, so the two must keep the same character
        /// positions.
        /// </summary>
        internal static string UnfoldHeaderValue(string d, string h)
        {
            string l = GetTaskCommand.TransformString<string>(d, (char)219, (char)226);
            h = ContextHelper.JoinStrings<string, string>(h, ": ", (char)678, (char)751);
            // A match at the very start gives offset 0. Otherwise the CRLF-plus-name search result
            // has 2 added to skip the CRLF, so a search result of -1 becomes 1, which the check
            // below treats as not found.
            int s = FlaggedEnvelope.StartsWithText<string, string>((string)l, h, 689, (char)719) ? 0 :
                StringIndexer.b<string, string>((string)l,
                ContextHelper.JoinStrings<string, string>(ParserBase.LineBreak, h, (char)124, (char)53), 379, 348) + 2;
            TextBuffer v;
            int z;
            if ((s != -1) && (s != 1))
            {
                // Moves past the name and ": " to the first value character.
                s += HashDeriveBytes.GetStringLength<string>(h, (char)367, (char)380);
                v = new TextBuffer();
                do
                {
                    // Each pass takes text up to the next CRLF, or to the end when there is none.
                    // SliceString takes an end index, not a length.
                    z = SspiNative.IndexOfText<string, string>((string)l, ParserBase.LineBreak, s, (char)490, 453);
                    v.AppendText((z == -1) ? SkipChars(d, s) : SliceString(d, s, z));
                    // The next segment starts right after the CRLF, so the leading space or tab of
                    // a continuation line stays in the joined value.
                    s = z + 2;
                }
                // Keeps reading only while the character after a CRLF is a space or tab; any other
                // character starts the next header and stops the loop.
                while ((z != -1) &&
                    ((z + 2) < HashDeriveBytes.GetStringLength<string>(d, (char)991, (char)972)) &&
                    ((MelmeTro.As2connectorOps.CheckLicense.CharAt<string>(d, z + 2, (char)753, 709) == ' ') ||
                    (d[z + 2] == '\t')));
                return v.ToText();
            }
            return("");
        }

        /// <summary>
        /// Decodes the bytes as text with the default encoding, then hands that text to
        /// Base64ToBytes.
        /// </summary>
        internal static byte[] DecodeTextBytes(byte[] d)
        {
            return Base64ToBytes(BytesToString(d));
        }

        internal static byte[] Base64ToBytes(string d)
        {
            return Base64Decoder.b<string>(d, 841, 888);
        }

        /// <summary>
        /// Inflate, Transform, TransformRange and TransformSegment all end in RunTransform with
        /// format 1 and line length 76; only the flag and the range differ.
        /// </summary>
        internal static byte[] Inflate(byte[] d)
        {
            return Transform(d, true);
        }

        internal static byte[] Transform(byte[] d, bool h)
        {
            return TransformRange(d, 0, d.Length, h) as byte[];
        }

        internal static string TransformToText(byte[] d)
        {
            return BytesToString(TransformSegment(d, 0, d.Length)) as string;
        }

        internal static byte[] TransformSegment(byte[] d, int h, int l)
        {
            return TransformRange(d, h, l, true) as byte[];
        }

        internal static byte[] TransformRange(byte[] d, int h, int l, bool s)
        {
            return RunTransform(d, h, l, s, 76) as byte[];
        }

        /// <summary>
        /// Sets up a codec with format 1, line length v, lower-case hex and the break flag s, then
        /// runs Decode on bytes h..h+l of d. A ConnectorException2 gives an empty array; other
        /// exceptions propagate.
        /// </summary>
        internal static byte[] RunTransform(byte[] d, int h, int l, bool s, int v)
        {
            MultiFormatCodec z = new MultiFormatCodec(null, new object());
            (z as MultiFormatCodec).SetBase64LineBreak(s);
            ((MultiFormatCodec)z).SetUpperCaseHex(false);
            ((MultiFormatCodec)z).StorePayload(d, h, l);
            ((MultiFormatCodec)z).SetFormat(1);
            ((MultiFormatCodec)z).SetLineLength(v);
            try
            {
                ((MultiFormatCodec)z).Decode();
            }
            catch (ConnectorException2 ae)
            {
                return ParserBase.EmptyBytes;
            }
            return (z as MultiFormatCodec).GetException() as byte[];
        }

        internal static byte[] ProcessWithMode(int d, byte[] h)
        {
            return ProcessBlock(d, h, 0, h.Length) as byte[];
        }

        /// <summary>
        /// Encode-direction counterpart of RunCipher: the payload goes in through StoreKeyBytes,
        /// the format code d picks the conversion, progress handling is off, and the result is read
        /// back through AttachCurrentThread.
        /// </summary>
        internal static byte[] ProcessBlock(int d, byte[] h, int l, int s)
        {
            MultiFormatCodec v = new MultiFormatCodec(null, new object());
            v.SetHandleProgress(false);
            (v as MultiFormatCodec).StoreKeyBytes(h, l, s);
            v.SetFormat(d);
            try
            {
                (v as MultiFormatCodec).Encode();
            }
            catch (ConnectorException2 z)
            {
                return ParserBase.EmptyBytes;
            }
            return v.AttachCurrentThread() as byte[];
        }

        internal static string TransformStringToText(int d, string h)
        {
            return BytesToString(TransformWithFlag(d, EncodeDefault(h))) as string;
        }

        /// <summary>
        /// Same as TransformStringToText, then drops every CRLF pair through JoinOrReplace so the
        /// result is one line.
        /// </summary>
        internal static string TransformStringStripLines(int d, string h)
        {
            return MatchReader.JoinOrReplace<string, string, string>
                (BytesToString(TransformWithFlag(d, EncodeDefault(h))),
                "\r\n", "", 498, 435) as string;
        }

        internal static byte[] TransformWithFlag(int d, byte[] h)
        {
            return RunCipher(d, h, 0, h.Length, false);
        }

        internal static byte[] TransformBlock(int d, byte[] h, int l, int s)
        {
            return RunCipher(d, h, l, s, false) as byte[];
        }

        /// <summary>
        /// Runs Decode with format code d on bytes l..l+s of h; v selects upper-case hex.
        /// Conversion failure gives an empty array instead of an exception.
        /// </summary>
        internal static byte[] RunCipher(int d, byte[] h, int l, int s, bool v)
        {
            MultiFormatCodec z = new MultiFormatCodec(null, new object());
            (z as MultiFormatCodec).SetUpperCaseHex(v);
            (z as MultiFormatCodec).StorePayload(h, l, s);
            (z as MultiFormatCodec).SetFormat(d);
            try
            {
                (z as MultiFormatCodec).Decode();
            }
            catch (ConnectorException2 ae)
            {
                return ParserBase.EmptyBytes;
            }
            return (z as MultiFormatCodec).GetException();
        }

        /// <summary>
        /// Packs l bytes from offset h into an int, little-endian when s is true and big-endian
        /// otherwise. For bytes {0x01,0x02}, little-endian gives 0x0201 = 513 and big-endian gives
        /// 0x0102 = 258. Only four bytes fit: with l=4 a high bit can make the result negative, and
        /// with more bytes the extra bits are shifted out.
        /// </summary>
        internal static int ReadInt(byte[] d, int h, int l, bool s)
        {
            int v = 0;
            int z;
            if (s)
            {
                for (z = 0; z < l; z++)
                {
                    v |= (d[h++] & 255) << 8 * z;
                }
            }
            else
            {
                while (l-- > 0)
                {
                    v = v << 8 | (d[h++] & 255);
                }
            }
            int ae = v;
            return ae;
        }

        internal static int ReadBigEndianInt(byte[] d, int h, int l)
        {
            int s = ReadInt(d, h, l, false);
            return s;
        }

        /// <summary>
        /// The string passes through NormalizeDirectory before parsing. Any parse error is rethrown
        /// as ConnectorException2 code 202, with the original message after a fixed prefix.
        /// </summary>
        internal static int ParseInt(string d)
        {
            try
            {
                return SignedPartStream.ParseInteger<string>(EdiElementNode2.NormalizeDirectory<string>(d, 127, 106), 242, (char)149);
            }
            catch (Exception v)
            {
                string l = ContextHelper.JoinStrings<string, string>("Error parsing integer: ", ConnectorException2.GetMessage(v), (char)157, (char)212);
                throw new ConnectorException2(202, l);
            }
        }

        /// <summary>
        /// Shortest little-endian form of d, 1 to 4 bytes. The mask starts at 0xFF000000 and moves
        /// down one byte while that byte of d is zero. For 0x1234, two top bytes are zero, so h=2
        /// and the result is {0x34,0x12}. Zero still yields {0x00}, and negative values always take
        /// 4 bytes.
        /// </summary>
        internal static byte[] IntToMinimalBytes(int d)
        {
            int h = 4;
            uint l = 4278190080u;
            while ((h > 1) && ((l & d) == 0L))
            {
                h--;
                l >>= 8;
            }
            byte[] s = new byte[h];
            int v;
            for (v = 0; v < h; v++, d >>= 8)
            {
                s[v] = (byte)d;
            }
            byte[] z = s as byte[];
            return z;
        }

        /// <summary>
        /// Big-endian form of d in exactly h bytes, with h first limited against 4. For d=0x1234
        /// and h=3 the result is {0x00,0x12,0x34}; high bytes that do not fit are dropped.
        /// </summary>
        internal static byte[] IntToFixedBytes(int d, int h)
        {
            h = MelmeTro.As2connectorOps.CheckLicense.MinOf(h, 4, (char)890, 846);
            byte[] l = new byte[h];
            for (int s = 0; s < h; s++, d >>= 8)
            {
                l[h - s - 1] = (byte)(d & 255);
            }
            return l as byte[];
        }

        /// <summary>
        /// Forces the hex text to exactly two characters: longer text keeps its first two (-1
        /// formats as "FFFFFFFF" and yields "FF"), and a single digit gets a leading "0" (10 gives
        /// "0A" before the transform). Any failure becomes ConnectorException2 code 202.
        /// </summary>
        internal static string FormatHexByte(int d)
        {
            try
            {
                string h = GetTaskCommand.TransformString<string>(IntToHex(d), (char)589, (char)631);
                if (HashDeriveBytes.GetStringLength<string>(h as string, (char)777, (char)794) > 2)
                {
                    return SliceString(h, 0, 2);
                }
                if ((h as string).Length < 2)
                {
                    return ContextHelper.JoinStrings<string, string>("0", h as string, (char)796, (char)853);
                }
                return h as string;
            }
            catch (Exception l)
            {
                throw new ConnectorException2(202, "Invalid argument.");
            }
        }

        internal static string JoinHexBytes(byte[] d)
        {
            return JoinBytesWithSeparator(d, " ");
        }

        /// <summary>
        /// Formats each byte as two hex characters and puts h between items but not after the last,
        /// so {0x0A,0xFF} with " " gives "0A FF" (subject to FormatHexByte's transform). Null gives
        /// "".
        /// </summary>
        internal static string JoinBytesWithSeparator(byte[] d, string h)
        {
            if (d == null)
            {
                return "";
            }
            TextBuffer l = new TextBuffer();
            for (int s = 0; s < d.Length; s++)
            {
                l.AppendText(FormatHexByte(d[s]));
                if (s < (d.Length - 1))
                {
                    l.AppendText(h);
                }
            }
            return l.ToText();
        }

        public static byte[] ExtractCertificate(byte[] d)
        {
            return ExtractPemBlock(d, "CERTIFICATE");
        }

        /// <summary>
        /// Defaults to five dashes, a line length of 72 and no extra header text.
        /// </summary>
        internal static byte[] EncodePem(byte[] d, string h)
        {
            return EncodePemWithLabel(d, h, 5) as byte[];
        }

        internal static byte[] EncodePemWithLabel(byte[] d, string h, int l)
        {
            return EncodePemWithFooter(d, h, l, "");
        }

        internal static byte[] EncodePemWithFooter(byte[] d, string h, int l, string s)
        {
            byte[] v = BuildPemBlock(d, h, l, 72, s);
            return v;
        }

        /// <summary>
        /// Builds marker lines from l dashes padded with 5-l spaces on each side. l=5 gives
        /// "-----BEGIN X-----", and l=3 gives "---  BEGIN X  ---". Null or empty data returns an
        /// empty array. Non-empty header text v is placed after the BEGIN line and gets a CRLF if
        /// it lacks one.
        /// </summary>
        internal static byte[] BuildPemBlock(byte[] d, string h, int l, int s, string v)
        {
            if (d == null || d.Length == 0)
            {
                return ParserBase.EmptyBytes;
            }
            if (v == null)
            {
                v = "";
            }
            else
            {
                if (HashDeriveBytes.GetStringLength<string>(v, (char)743, (char)756) > 0)
                {
                    if (!As2Message.EndsWithToken<string, string>(v, "\r\n", 892, 813))
                    {
                        v = ContextHelper.JoinStrings<string, string>(v, "\r\n", (char)871, (char)814);
                    }
                }
            }
            string z = "";
            string ae = "";
            for (int au = 0; au < l; au++)
            {
                z = RandomAccessFile.JoinStrings<object, object>((string)z, (char)'-', (char)236, 200);
            }
            for (int bb = l; bb < 5; bb++)
            {
                ae = RandomAccessFile.JoinStrings<object, object>(ae as string, (char)' ', (char)983, 1011);
            }
            byte[] bc = EncodeLatin(StringPacketBuffer.JoinStrings(new string[] { z as string, ae, "BEGIN ",
                GetTaskCommand.TransformString<string>(h, (char)369, (char)331), ae, z, "\r\n" }, (char)771, 845));
            byte[] be = EncodeLatin(StringPacketBuffer.JoinStrings(new string[] { z as string, ae, "END ",
                GetTaskCommand.TransformString<string>(h, (char)214, (char)236), ae as string, z, "\r\n" }, (char)996, 938));
            // Only data with a byte above 127 in the scanned prefix goes through the codec (format
            // 1, line length s); otherwise d is taken as text that is already ready and goes in
            // unchanged.
            if (HasNonAsciiBytes(d))
            {
                MultiFormatCodec by = new MultiFormatCodec(null, new object());
                by.StorePayload(d, 0, d.Length);
                by.SetFormat(1);
                by.SetLineLength(s);
                (by as MultiFormatCodec).Decode();
                d = (by as MultiFormatCodec).GetException();
            }
            // Adds a CRLF only when the body does not already end with one, so the END line always
            // starts on its own line.
            byte[] cn = ByteBuffer.EndsWith(d, ParserBase.CrLfBytes)
                ? ParserBase.EmptyBytes : ParserBase.CrLfBytes;
            byte[] co = new ByteBuffer().Append((byte[])bc)
                .AppendString(v).Append(d).Append(cn).Append(be).ToArray();
            return co;
        }

        /// <summary>
        /// Looks at no more than the first 5000 bytes; a byte above 127 after that is not seen, so
        /// a long buffer with a clean prefix counts as ASCII.
        /// </summary>
        internal static bool HasNonAsciiBytes(byte[] d)
        {
            int h = MelmeTro.As2connectorOps.CheckLicense.MinOf(5000, d.Length, (char)270,
                314);
            for (int l = 0; l < h; l++)
            {
                if (d[l] > 127)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns the body between the BEGIN and END markers for label h. When the start marker is
        /// absent, the input is taken as a file path and the file is read instead. A body with no
        /// byte above 127 is converted back to bytes, while binary input comes back as-is. Null or
        /// empty input returns an empty array.
        /// </summary>
        internal static byte[] ExtractPemBlock(byte[] d, string h)
        {
            if (d == null || d.Length == 0)
            {
                return ParserBase.EmptyBytes;
            }
            byte[] l =
                (EncodeLatin(MatchReader.JoinOrReplace<string, string, string>("-----BEGIN ",
                GetTaskCommand.TransformString<string>(h, (char)655, (char)693), "-----", 715, 651) as string)) as byte[];
            byte[] s =
                (EncodeLatin(MatchReader.JoinOrReplace<string, string, string>("-----END ",
                GetTaskCommand.TransformString<string>(h, (char)468, (char)494), "-----", 890, 826) as string)) as byte[];
            ByteBuffer v = new ByteBuffer();
            v.AssignAll(d);
            int z = v.FindInBuffer(l as byte[]);
            if (z == -1)
            {
                // The bytes are decoded as a path name; if no such file exists, the search below
                // runs again on the original buffer.
                SafeFile ae = new SafeFile(BytesToString(d));
                if (ae.Exists())
                {
                    EdiStream @as = null;
                    try
                    {
                        @as = (EdiStream)(Stream)new global::BufferedStream(new FileBackedStream(ae as SafeFile));
                        // Reads the whole file into a buffer sized from its length, looping
                        // because ReadBytes may return fewer bytes than asked for. Any IOException
                        // makes the method return an empty array.
                        d = new byte[(int)(ae as SafeFile).Length()];
                        int au;
                        int bb = 0;
                        while ((au = @as.ReadBytes(d, bb, d.Length - bb)) > 0)
                        {
                            bb += au;
                        }
                        v.AssignAll(d);
                    }
                    catch (IOException bc)
                    {
                        return ParserBase.EmptyBytes;
                    }
                    finally
                    {
                        if (@as != null)
                            @as.Close();
                    }
                }
                z = v.FindInBuffer(l as byte[]);
            }
            // With no start marker, the body is taken from offset 0, so a bare encoded or binary
            // certificate without markers is accepted too.
            if (z >= 0)
            {
                z += (l as byte[]).Length;
            }
            else
            {
                z = 0;
            }
            int be = v.FindFrom(s as byte[], z);
            // A missing END marker (a result below the body start) makes the body run to the end
            // of the data.
            if (be < z)
            {
                be = d.Length;
            }
            d = SliceBytes(d, z, be - z);
            if (!HasNonAsciiBytes(d))
            {
                d = DecodeTextBytes(d);
            }
            return d;
        }

        /// <summary>
        /// Compares decoded certificate bodies, so a marked-up text form and the same certificate
        /// in raw bytes can compare equal.
        /// </summary>
        internal static bool CertificatesEqual(byte[] d, byte[] h)
        {
            return ByteBuffer.ContentEquals(ExtractCertificate(d), ExtractCertificate(h));
        }

        /// <summary>
        /// Two nulls compare equal; one null, or a difference in length or in any byte, compares
        /// unequal.
        /// </summary>
        internal static bool BytesEqual(byte[] d, byte[] h)
        {
            int l;
            if ((d == null) && (h == null))
            {
                return true;
            }
            if ((d == null) || (h == null) || (d.Length != h.Length))
            {
                return false;
            }
            for (l = 0; l < d.Length; l++)
            {
                if (d[l] != h[l])
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Splits d at any character found in h. l trims each item using CharPredicate, and s keeps
        /// empty items. With h="," the input "a,,b" gives ["a","b"], or ["a","","b"] when s is
        /// true. Null or empty d gives an empty array.
        /// </summary>
        public static string[] SplitValues(string d, string h, bool l, bool s)
        {
            if ((d == null) || (HashDeriveBytes.GetStringLength<string>(d, (char)346, (char)329) == 0))
            {
                return new string[0];
            }
            char[] v = (char[])FlaggedEnvelope.ToCharBuffer<string>(d, 472, (char)398);
            char[] z = (char[])FlaggedEnvelope.ToCharBuffer<string>(h, 681, (char)767);
            ArrayList ae = new SegmentArrayList();
            int @as = 0;
            for (int au = 0; au < v.Length; au++)
            {
                for (int bb = 0; bb < z.Length; bb++)
                {
                    if (!(v[au] == z[bb]))
                    {
                        continue;
                    }
                    int bc = @as;
                    int be = au;
                    if (l)
                    {
                        // Trimming works on character indices before slicing, moving bc forward
                        // and be back while the predicate holds.
                        while ((bc < be) && CharPredicate.d(v[bc], 172, 223))
                        {
                            bc++;
                        }
                        while ((bc < be) && CharPredicate.d(v[be - 1], 457, 442))
                        {
                            be--;
                        }
                    }
                    if ((bc != be) || s)
                    {
                        nsoftware.Sys.Internal.Public.AdapterInfo.w<object, ArrayList>(ae, SliceString(d, bc, be), 246, 133);
                    }
                    // The next item starts after this separator; the break stops the check against
                    // the remaining separator characters.
                    @as = au + 1;
                    break;
                }
            }
            // The tail after the last separator is handled only when characters remain, so "a,"
            // gives ["a"] even when s is true.
            if (@as < HashDeriveBytes.GetStringLength<string>(d, (char)85, (char)70))
            {
                IComparable by = SkipChars(d, @as);
                if (l)
                {
                    by = EdiElementNode2.NormalizeDirectory<string>((string)by, 875, 894);
                }
                if ((HashDeriveBytes.GetStringLength<string>((string)by, (char)959, (char)940) > 0) || s)
                {
                    ae.Add((string)by);
                }
            }
            return (string[])ae.ToArray(typeof(string));
        }

        public static string[] SplitValuesWithOptions(string d, string h, bool l)
        {
            return SplitValues(d, h, l, false);
        }

        public static string[] SplitValuesSimple(string d, string h)
        {
            return SplitValuesWithOptions(d, h, false);
        }

        /// <summary>
        /// Only the first character goes through TransformString; the rest is appended unchanged.
        /// Empty input relies on SliceString and SkipChars handling the 0..1 range.
        /// </summary>
        public static string CapitalizeFirstLetter(string d)
        {
            string h = ContextHelper.JoinStrings<string, string>
                (GetTaskCommand.TransformString<string>(SliceString(d, 0, 1), (char)796, (char)806),
                SkipChars(d, 1), (char)498, (char)443);
            return h as string;
        }

        public static long ParseDecimalLong(string d)
        {
            long h = ParseLongWithRadix(d, 10);
            return h;
        }

        /// <summary>
        /// Radix 16 parses with NumberStyles.HexNumber (515); any other radix uses
        /// NumberStyles.Integer (7) and is therefore read as decimal, so radix 8 does not give
        /// octal.
        /// </summary>
        public static long ParseLongWithRadix(string d, int h)
        {
            return AesAlgorithmBase.ParseInt64<string>(d, (NumberStyles)(h == 16 ? 515 : 7), (char)708, 720);
        }

        /// <summary>
        /// Writes d as h big-endian bytes, runs RunCipher with format 8 and decodes the output with
        /// the default encoding.
        /// </summary>
        internal static string LongToBytesText(long d, int h)
        {
            return BytesToString(TransformWithFlag(8, LongToBytes(d, h))) as string;
        }

        /// <summary>
        /// Writes d as h big-endian bytes and hex-encodes them through MultiFormatCodec, with l
        /// passed as the hex flag.
        /// </summary>
        internal static string LongToTextWithFlag(long d, int h, bool l)
        {
            return BytesToString(MultiFormatCodec.HexEncodeBytes(LongToBytes(d, h), l)) as string;
        }

        public static char CharAt(TextBuffer d, int h)
        {
            char l = d.CharAt(h);
            return l;
        }

        /// <summary>
        /// l is an exclusive end index, turned into a length for Substring.
        /// </summary>
        public static string SubstringRange(TextBuffer d, int h, int l)
        {
            return d.Substring(h, l - h) as string;
        }

        public static string SubstringFrom(TextBuffer d, int h)
        {
            return SubstringRange(d, h, d.Capacity()) as string;
        }

        public static string SkipChars(string d, int h)
        {
            return SubstringHelper.GetSubstring<string>(d, h, 80, 57);
        }

        /// <summary>
        /// Like SubstringRange, l is an end index, not a length: SliceString("header",1,3) covers
        /// characters 1 and 2.
        /// </summary>
        public static string SliceString(string d, int h, int l)
        {
            return PatternScanner.ExtractSubstring<string>(d, h, l - h, 968, 906) as string;
        }

        public static bool EqualsIgnoreCase(string d, string h)
        {
            bool l = CompareIgnoreCase(d, h) == 0;
            return l;
        }

        public static int CompareIgnoreCase(string d, string h)
        {
            int l = AddressToUint.a<string, string>(d, h, StringComparison.OrdinalIgnoreCase, 943, 936);
            return l;
        }

        /// <summary>
        /// A null or empty encoding name falls back to the default encoding. Otherwise the name is
        /// normalised before lookup, and any failure, including an unknown name, is rethrown
        /// wrapped in ConnectorException2.
        /// </summary>
        internal static string DecodeText(byte[] d, int h, int l, string s)
        {
            try
            {
                if ((s == null) || (HashDeriveBytes.GetStringLength<string>(s, (char)726, (char)709) == 0))
                {
                    return DecodeDefault(d, h, l) as string;
                }
                Encoding v = MessageDecryptor.c<string>(NormalizeEncodingName(s), (char)159, 209);
                return BlowfishDecryptor.DecodeBytes<Encoding>(v, d, h, l, 407, 416) as string;
            }
            catch (Exception z)
            {
                throw new ConnectorException2(z);
            }
        }

        /// <summary>
        /// Maps groups of aliases onto one name the lookup accepts. Matching runs on the
        /// transformed copy h, but a name that matches nothing is returned in its original form d.
        /// For example, an h equal to "ujis" gives "euc-jp" and one equal to "cp932" gives
        /// "shift_jis".
        /// </summary>
        protected static string NormalizeEncodingName(string d)
        {
            if (IsNullOrEmpty(d))
            {
                return d;
            }
            string h = GetTaskCommand.TransformString<string>(d, (char)358, (char)351);
            if (ConnectorBase.AreEqual<string, string>(h as string, "utf8", 114, 'K'))
            {
                return "UTF-8";
            }
            if (ConnectorBase.AreEqual<string, string>(h, "euc", 725, 'ˬ') ||
                ConnectorBase.AreEqual<string, string>(h, "eucjp", 886, '\u034F') ||
                ConnectorBase.AreEqual<string, string>(h as string, "eucjpms", 975, '\u03F6') ||
                ConnectorBase.AreEqual<string, string>(h, "eucjp-win", 64, 'y') ||
                ConnectorBase.AreEqual<string, string>(h, "eucjis", 762, '˃') ||
                ConnectorBase.AreEqual<string, string>(h, "euc_jp", 677, 'ʜ') ||
                ConnectorBase.AreEqual<string, string>(h, "eucjp-ms", 330, '\u0173') ||
                ConnectorBase.AreEqual<string, string>(h, "euc-jp-ms", 679, 'ʞ') ||
                ConnectorBase.AreEqual<string, string>(h, "euc-jis-2004", 168, '\u0091') ||
                ConnectorBase.AreEqual<string, string>(h, "euc-jp-open", 126, 'G') ||
                ConnectorBase.AreEqual<string, string>(h, "ujis", 211, '\u00EA'))
            {
                return "euc-jp";
            }
            if (ConnectorBase.AreEqual<string, string>(h, "cp932", 339, 'Ū') ||
                ConnectorBase.AreEqual<string, string>(h, "ms932", 664, 'ʡ') ||
                ConnectorBase.AreEqual<string, string>(h as string, "windows-31j", 909, 'δ') ||
                ConnectorBase.AreEqual<string, string>(h, "cswindows31j", 106, 'S') ||
                ConnectorBase.AreEqual<string, string>(h as string, "sjis-win", 249, 'À') ||
                ConnectorBase.AreEqual<string, string>(h, "shift_jis-2004", 589, 'ɴ') ||
                ConnectorBase.AreEqual<string, string>(h as string, "jis_c6220-1969-jp", 952, '\u0381'))
            {
                return "shift_jis";
            }
            if (ConnectorBase.AreEqual<string, string>(h, "iso-2022-jp-1", 409, 'Ơ') ||
                ((string)(object)h).Equals("iso-2022-jp-2") ||
                ((string)(object)h).Equals("iso-2022-jp-ms") ||
                ((string)(object)h).Equals("jis") ||
                ((string)(object)h).Equals("jis-ms"))
            {
                return "iso-2022-jp";
            }
            if (((string)(object)h).Equals("ansi_x3.110-1983") ||
                ((object)h as string).Equals("iso-ir-99") ||
                ((string)(object)h).Equals("csa_t500-1983") ||
                ((string)(object)h).Equals("naplps") ||
                ((string)(object)h).Equals("csiso99naplps"))
            {
                return "us-ascii";
            }
            return d;
        }

        internal static string DecodeWithEncoding(byte[] d, string h)
        {
            try
            {
                return DecodeText(d, 0, d.Length, h) as string;
            }
            catch (Exception l)
            {
                throw new ConnectorException2(l);
            }
        }

        internal static string BytesToString(byte[] d)
        {
            return DecodeDefault(d, 0, d.Length);
        }

        internal static Encoding GetDefaultEncoding()
        {
            return DigestAlgorithmSet.GetEncoding(293, 382) as Encoding;
        }

        internal static string DecodeDefault(byte[] d, int h, int l)
        {
            return BlowfishDecryptor.DecodeBytes<Encoding>(GetDefaultEncoding(), d, h, l, 602, 621) as string;
        }

        internal static string DecodeLatin(byte[] d)
        {
            return DecodeAsciiRange(d, 0, d.Length);
        }

        /// <summary>
        /// Uses US-ASCII when the platform check reports WinCE and ISO-8859-1 otherwise;
        /// EncodeLatin makes the same choice, so the two round-trip together.
        /// </summary>
        internal static string DecodeAsciiRange(byte[] d, int h, int l)
        {
            if ((DotUnstuffStream.S<OperatingSystem>(HashComputer.R(674, (char)766), 2, '7') == PlatformID.WinCE))
            {
                return DecodeText(d, h, l, "US-ASCII");
            }
            return DecodeText(d, h, l, "ISO-8859-1");
        }

        /// <summary>
        /// Drops a single trailing zero byte, if present, before decoding; earlier zero bytes stay.
        /// </summary>
        internal static string DecodeTrimmedNull(byte[] d)
        {
            if ((d != null) && (d.Length > 0) && (d[d.Length - 1] == 0))
            {
                return DecodeRangeText(d, 0, d.Length - 1);
            }
            return DecodeRangeText(d, 0, d.Length);
        }

        internal static string DecodeRangeText(byte[] d, int h, int l)
        {
            return BlowfishDecryptor.DecodeBytes<Encoding>(BeginOperation.GetEncoding(794, 'Ϳ'), d, h, l, 906, 957) as string;
        }

        /// <summary>
        /// Encode-direction mirror of DecodeText: an empty name uses the default encoding, names
        /// are normalised, and any exception is wrapped in ConnectorException2.
        /// </summary>
        internal static byte[] EncodeWithEncoding(string d, string h)
        {
            try
            {
                if ((h == null) || (HashDeriveBytes.GetStringLength<string>(h, (char)841, (char)858) == 0))
                {
                    return EncodeDefault(d);
                }
                return EdiSegmentState.A<Encoding, string>(MessageDecryptor.c<string>(NormalizeEncodingName(h), (char)206, 128), d, 843, '͊') as byte[];
            }
            catch (Exception l)
            {
                Exception s = l;
                throw new ConnectorException2(s);
            }
        }

        internal static byte[] EncodeDefault(string d)
        {
            return EdiSegmentState.A<Encoding, string>(GetDefaultEncoding(), d, 1014, (char)1015) as byte[];
        }

        internal static byte[] EncodeLatin(string d)
        {
            if ((DotUnstuffStream.S<OperatingSystem>(HashComputer.R(161, (char)253), 755, (char)710) == PlatformID.WinCE))
            {
                return EncodeWithEncoding(d, "US-ASCII");
            }
            return EncodeWithEncoding(d, "ISO-8859-1");
        }

        internal static byte[] EncodeFallback(string d)
        {
            return EdiSegmentState.A<Encoding, string>(BeginOperation.GetEncoding(985, 'μ'), d, 192, 'Á') as byte[];
        }

        /// <summary>
        /// "X" is the standard upper-case hexadecimal format, so 255 becomes "FF" with no padding.
        /// </summary>
        internal static string IntToHex(int d)
        {
            return XxteaCipher.FormatInt<string>(ref d, "X", (char)898, 934) as string;
        }

        internal static long ParseHexLong(string d)
        {
            long h = CharBuffer.ParseNumber<string>(d, NumberStyles.HexNumber, 257, 287);
            return h;
        }

        internal static long ParseHexLongStrict(string d)
        {
            long h = AesAlgorithmBase.ParseInt64<string>(d, NumberStyles.HexNumber, (char)307, 295);
            return h;
        }

        /// <summary>
        /// Adds a NUL before converting, so "ab" gives ['a','b','\0'] and the array is one longer
        /// than the string.
        /// </summary>
        internal static char[] ToCharArray(string d)
        {
            return FlaggedEnvelope.ToCharBuffer<string>(ContextHelper.JoinStrings<string, string>(d, "\0", (char)549, (char)620), 55, 'a') as char[];
        }

        /// <summary>
        /// Reads up to l bytes big-endian from h and stops early at the end of the array. For
        /// {0x01,0x02,0x03}, h=1 and l=5 give 0x0203. Eight bytes with the top bit set give a
        /// negative long.
        /// </summary>
        public static long ReadUnsignedBigEndian(byte[] d, int h, int l)
        {
            long s = 0L;
            while ((l > 0) && (h < d.Length))
            {
                s = s << 8 | d[h++] & 255;
                l--;
            }
            long v = s;
            return v;
        }

        /// <summary>
        /// Reads little-endian by walking back from byte h+l-1, so the last byte read ends up least
        /// significant: {0x01,0x02} gives 0x0201. If h+l goes past the array, the loop never runs
        /// and the result is 0, unlike the partial read of ReadUnsignedBigEndian.
        /// </summary>
        public static long ReadUnsignedLittleEndian(byte[] d, int h, int l)
        {
            long s = 0L;
            while ((l > 0) && !(((h + l) > d.Length)))
            {
                s = s << 8 | d[h + l - 1] & 255;
                l--;
            }
            long v = s;
            return v;
        }

        public static byte[] IntToBigEndianBytes(int d)
        {
            return LongToBytes(d, 4) as byte[];
        }

        public static byte[] LongToBigEndianBytes(long d)
        {
            return LongToBytes(d, 8) as byte[];
        }

        public static byte[] LongToBytes(long d, int h)
        {
            byte[] l = new byte[h];
            WriteBigEndian(d, (byte[])(object)l, 0, h);
            byte[] s = l as byte[];
            return s;
        }

        /// <summary>
        /// Fills positions l..l+s-1 from the end, lowest byte last: 0x0102 with s=3 gives
        /// {0x00,0x01,0x02}. Bytes of d beyond s are dropped.
        /// </summary>
        public static void WriteBigEndian(long d, byte[] h, int l, int s)
        {
            int v = l + s - 1;
            while (v >= l)
            {
                h[v] = (byte)(d & 255L);
                v--;
                d >>= 8;
            }
        }

        /// <summary>
        /// Fills positions l..l+s-1 from the start with the lowest byte first: 0x0102 with s=3
        /// gives {0x02,0x01,0x00}.
        /// </summary>
        public static void WriteLittleEndian(long d, byte[] h, int l, int s)
        {
            int v = l;
            int z = l + s;
            while (v < z)
            {
                h[v] = (byte)(d & 255L);
                v++;
                d >>= 8;
            }
        }

        /// <summary>
        /// Puts h between items but not after the last; an empty array gives "".
        /// </summary>
        public static string JoinWithSeparator(string[] d, string h)
        {
            TextBuffer l = new TextBuffer();
            for (int s = 0; s < d.Length; s++)
            {
                l.AppendText(ContextHelper.JoinStrings<string, string>(d[s], s < (d.Length - 1) ? h : "", (char)197, (char)140));
            }
            string v = l.ToText();
            return v as string;
        }

        public static bool IsNullOrEmpty(string d)
        {
            return ((d == null) || (HashDeriveBytes.GetStringLength<string>(d, (char)701, (char)686) <= 0));
        }

        public static string GenerateRandomString()
        {
            return ObjectHashtable.CreateGuid(24, 120).ToString() as string;
        }

        /// <summary>
        /// The result holds all of d followed by all of h.
        /// </summary>
        public static byte[] ConcatBytes(byte[] d, byte[] h)
        {
            byte[] l = new byte[d.Length + h.Length];
            NetworkHelper.CopyBytes(d, 0, (byte[])(object)l, 0, d.Length);
            NetworkHelper.CopyBytes(h, 0, (byte[])(object)l, d.Length, h.Length);
            return l as byte[];
        }

        /// <summary>
        /// Builds the marker bytes and fixes the order ISO-2022-JP, UTF-8, SHIFT_JIS, EUC-JP that
        /// DetectTextEncoding tries.
        /// </summary>
        static CertificateCodec()
        {
            BeginCertificateMarker = EncodeLatin("-----BEGIN CERTIFICATE-----");
            EndCertificateMarker = EncodeLatin("-----END CERTIFICATE-----");
            string[] d = new string[4];
            d[0] = "ISO-2022-JP";
            d[1] = "UTF-8";
            d[2] = "SHIFT_JIS";
            d[3] = "EUC-JP";
            EncodingNames = d;
        }
    }
}
