/*
 * Models ASN.1 universal values for BER encoding and decoding: printable string (tag 19), UTC or
 * generalized time (23 or 24), octet string (4), UTF-8 string (12) and bit string (3). Each value
 * type derives from AsnElement and sets its tag in both constructors. Encode writes the content
 * under that tag through a BerStream, and Decode reads the content back before checking or taking
 * the tag. Text values pass through CertificateCodec's default conversion in both directions. Some
 * classes also carry static helpers that forward to one framework call, and ProtocolWrapper serves
 * a BitReader's output as bytes.
 */
namespace EltaFen {
    #pragma warning disable 1591
    internal sealed class PrintableStringValue : AsnElement {
        /// <summary>
        /// Starts empty rather than null, so Encode works on a value built with the parameterless
        /// constructor.
        /// </summary>
        internal string Text = "";
        public PrintableStringValue() {
            tag = 19;
        }
        public PrintableStringValue(string value) {
            tag = 19;
            this.Text = value;
        }
        public override void Encode(BerStream stream) {
            // Converts the text with CertificateCodec's default conversion, and Decode uses the
            // matching default, so the same text survives a round trip.
            stream.WriteRawBytesWithTag(CertificateCodec.EncodeDefaultBytes(this.Text), tag);
        }
        public override void Decode(BerStream stream) {
            this.Text = CertificateCodec.DecodeDefaultText(stream.ReadValueBytes());
            // The tag is checked only after the content bytes have been read.
            CheckTag(stream);
        }
        /// <summary>
        /// Sets the given ScopeId on the address; the char and int arguments do not affect the
        /// result.
        /// </summary>
        internal static void ApplyScopeId<T0>(T0 address, long scopeId, char j, int l) where T0 : System.Net.IPAddress {
            address.ScopeId = scopeId;
        }
    }
    internal sealed class UtcTimeValue : AsnElement {
        internal string Timestamp = "";
        public UtcTimeValue() {
            tag = 23;
        }
        public UtcTimeValue(string value) {
            tag = 23;
            Timestamp = value;
        }
        /// <summary>
        /// Replaces the timestamp and then picks the tag that matches the form FormatNow chose.
        /// </summary>
        public void RefreshTimestamp() {
            Timestamp = FormatNow();
            // The yyMMddHHmmss pattern plus "Z" makes 13 characters and keeps tag 23. The
            // yyyyMMddHHmmss form makes 15 and switches to tag 24.
            bool isGeneralized = !(ConnectionBase.MeasureLength<string>(Timestamp, 989, 'ω') == 13);
            if (!isGeneralized) {
                tag = 23;
            }
            else {
                tag = 24;
            }
        }
        private static string FormatNow() {
            // Both forms use the invariant date format, so the digits do not depend on the current
            // culture's calendar.
            object shortForm = EventDispatcher.JoinPair<string, string>(Tokenizer.A(407, 'Ɣ').ToString(
                "yyMMddHHmmss", (System.IFormatProvider)LibraryImport.AliasEntry.InvariantDateFormat('Ȍ', 521)), "Z", 536, 604
            );
            object longForm = EventDispatcher.JoinPair<string, string>(Tokenizer.A(263, 'Ą').ToString(
                "yyyyMMddHHmmss", (System.IFormatProvider)
                LibraryImport.AliasEntry.InvariantDateFormat('Ǩ', 493)), "Z", 225, 165
            );
            string result;
            // Years up to 2049 get the two-digit-year form. From 2050 on the four-digit form is
            // returned, and RefreshTimestamp then tags it 24.
            bool useLongForm = Tokenizer.A(149, '\u0096').Year >= 2050;
            if (!useLongForm) {
                result = (string)shortForm;
            }
            else {
                result = longForm as string;
            }
            return result;
        }
        public override void Encode(BerStream stream) {
            stream.WriteRawBytesWithTag(CertificateCodec.EncodeDefaultBytes(Timestamp), tag);
        }
        public override void Decode(BerStream stream) {
            Timestamp = CertificateCodec.DecodeDefaultText(stream.ReadValueBytes());
            // The tag is taken from the stream instead of being checked, so content under either
            // time tag decodes into this type.
            tag = stream.GetTag();
        }
    }
    internal class OctetStringValue : AsnElement {
        /// <summary>
        /// Encode writes this array as the content without copying it, and the constructor stores
        /// the caller's array as given.
        /// </summary>
        internal byte[] Bytes = new byte[0];
        public OctetStringValue() {
            tag = 4;
        }
        public OctetStringValue(byte[] value) {
            tag = 4;
            Bytes = value;
        }
        public override void Encode(BerStream stream) {
            stream.WriteRawBytesWithTag(Bytes, tag);
        }
        public override void Decode(BerStream stream) {
            Bytes = stream.ReadValueBytes();
            CheckTag(stream);
        }
        internal static string GetCertEffectiveDate(nint certificate, int e, char j) {
            return nsoftware.Sys.Internal.Public.CertLib.GetEffectiveDate(certificate);
        }
        internal static int ReadInt32At(byte[] data, int offset, short j, int l) {
            return System.BitConverter.ToInt32(data, offset);
        }
        internal static void SetSortedEntry<T0, T1, T2>(T2 list, T0 key, T1 value, short l, short m) where T2 : System.Collections.SortedList {
            ((System.Collections.SortedList)list)[(object)key] = (object)value;
        }
        internal static string GetFileStem<T0>(T0 path, char e, int j) where T0 : class {
            // Returns the last path segment without its final extension; for example, "a/b.tar.gz"
            // gives "b.tar".
            return System.IO.Path.GetFileNameWithoutExtension((string)(object)path);
        }
    }
    internal sealed class Utf8StringValue : AsnElement {
        internal byte[] Bytes = new byte[0];
        public Utf8StringValue() {
            tag = 12;
        }
        public Utf8StringValue(byte[] value) {
            tag = 12;
            // Holds the bytes as given; no text conversion happens on encode or decode, unlike
            // PrintableStringValue.
            this.Bytes = value;
        }
        public override void Encode(BerStream stream) {
            stream.WriteRawBytesWithTag(this.Bytes, tag);
        }
        public override void Decode(BerStream stream) {
            this.Bytes = stream.ReadValueBytes();
            CheckTag(stream);
        }
        internal static System.Delegate CombineDelegates<T0, T1>(T1 first, T0 second, char j, int l) where T0 : System.Delegate where T1 : System.Delegate {
            // The result invokes first and then second. A null argument yields the other delegate
            // unchanged.
            return System.Delegate.Combine((System.Delegate)first, (System.Delegate)second);
        }
        internal sealed class ContentHolder {
            internal string Content;
            internal ContentHolder() {
            }
        }
    }
    internal sealed class BufferValue : AsnElement {
        internal byte[] Bytes = new byte[0];
        public BufferValue() {
            tag = 4;
        }
        public BufferValue(byte[] value) {
            tag = 4;
            this.Bytes = value;
        }
        public override void Encode(BerStream stream) {
            // Only passes false to SetIsFinal on the stream; Bytes is not written here.
            stream.SetIsFinal(false);
        }
        public override void Decode(BerStream stream) {
            this.Bytes = stream.ReadValueBytes();
            CheckTag(stream);
        }
        internal static string GetRequestMethod<T0>(T0 request, char e, short j) where T0 : System.Net.WebRequest {
            return request.Method;
        }
        internal static bool ValidateCredentials<T0, T1>(T0 user, T1 password, short j, char l) where T0 : class where T1 : class {
            return System.Web.Security.Membership.ValidateUser((string)(object)user, (string)(object)password);
        }
    }
    internal sealed class BitStringValue : AsnElement {
        internal byte[] Bytes = new byte[0];
        public BitStringValue() {
            tag = 3;
        }
        public BitStringValue(byte[] value) {
            tag = 3;
            Bytes = value;
        }
        public override void Encode(BerStream stream) {
            // Uses the bit-string stream methods in both directions rather than the raw-byte ones
            // the other types use.
            stream.WriteBitStringBytes(Bytes, tag);
        }
        public override void Decode(BerStream stream) {
            Bytes = stream.ReadBitString();
            CheckTag(stream);
        }
    }
    internal sealed class ProtocolWrapper : StreamAdapter2 {
        internal static char[] CharBuffer;
        /// <summary>
        /// Holds the certificate passed to the constructor; ReadByte calls it through this holder.
        /// </summary>
        private ByteStream.FileInfoHolder holder;
        public ProtocolWrapper(BitReader reader, Certificate certificate) {
            this.holder = new ByteStream.FileInfoHolder();
            Source = reader;
            this.holder.Info = certificate;
        }
        public override int ReadByte() {
            int result;
            // When Source.J() returns true, the held certificate's t() runs before the read.
            bool skip = !Source.J();
            if (!skip) {
                this.holder.Info.t();
            }
            // Every call returns whatever Source.k(8) yields, whether or not t() ran first.
            result = Source.k(8);
            return result;
        }
    }
    #pragma warning restore 1591
}
