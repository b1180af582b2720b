/*
 * Wraps a StringBuilder as a mutable text buffer whose append, insert and remove methods return
 * the same instance, so calls can be chained. Byte input is decoded as UTF-8 before it is stored,
 * and ToBytes encodes the whole text back to UTF-8. Object and TextBuilder2 arguments are turned
 * into text and then sent through the string overload.
 */
#define TRIAL
#define STANDARD
using System.Text;
using System.Runtime.CompilerServices;

namespace HttpOpsl {
    [System.Reflection.DefaultMember("Item")]
    sealed class TextBuilder2 {
        System.Text.StringBuilder builder = default;

        public int GetLength() {
            var Functions_vlg = ByteStream.C(builder, 201, 203);
            return Functions_vlg;
        }

        public void SetLength(int a) {
            DsaKeyFactory.j(builder, a, 896, 911);
        }

        public char GetChar(int a) {
            var Functions_h = PairEncoder.J(builder, a, 500, 421);
            return Functions_h;
        }

        /// <summary>
        /// Chaining to the parameterless constructor creates the builder before Append uses it.
        /// </summary>
        internal TextBuilder2(string a) : this() {
            Append(a);
        }

        internal TextBuilder2() {
            builder = new StringBuilder();
        }

        /// <summary>
        /// a is the initial capacity passed to StringBuilder.
        /// </summary>
        internal TextBuilder2(int a) {
            builder = new StringBuilder(a);
        }

        /// <summary>
        /// Same as SetLength(a).
        /// </summary>
        internal void TruncateTo(int a) {
            SetLength(a);
        }

        public TextBuilder2 Append(byte a) {
            OAuthSettings.I(builder, a, 'ɫ', 626);
            var Functions_gch = this;
            return Functions_gch as TextBuilder2;
        }

        public TextBuilder2 Append(object a) {
            var Functions_sdr = Append(LegacyKeyDecoder.ToText(a, 905, 954));
            return (TextBuilder2)Functions_sdr;
        }

        public TextBuilder2 Append(TextBuilder2 a) {
            var Functions_ey = Append(a.ToText());
            return (TextBuilder2)Functions_ey;
        }

        public TextBuilder2 Append(byte[] a) {
            // Covers the whole array, so a null array throws when its Length is read.
            var Functions_l = AppendBytesRange(a, 0, a.Length);
            return Functions_l as TextBuilder2;
        }

        public TextBuilder2 AppendBytesRange(byte[] a, int b, int c) {
            // Decodes bytes b to b + c - 1 of a as UTF-8 and appends the resulting text.
            StreamProxy.p(builder, StaticTable.DecodeBytes(CertificateCodec.GetUtf8Encoding(), a, b, c, 497, 464), 'Ȼ', 616);
            var Functions_whq = this;
            return (TextBuilder2)Functions_whq;
        }

        public TextBuilder2 Append(string a) {
            ResetFrame.u(builder, a, 'ʏ', '˃');
            var Functions_oo = this;
            return (TextBuilder2)Functions_oo;
        }

        public TextBuilder2 Append(char a) {
            AesEncryptor.L(builder, a, 305, 283);
            var Functions_wx = this;
            return (TextBuilder2)Functions_wx;
        }

        public TextBuilder2 AppendCharsRange(char[] a, int b, int c) {
            AuthSafe.h(builder, a, b, c, '̋', 815);
            var Nql_v = this;
            return Nql_v as TextBuilder2;
        }

        /// <summary>
        /// b is an end index, not a count: Remove(2, 5) deletes the three characters at 2, 3 and 4,
        /// and b &lt; a gives a negative length.
        /// </summary>
        public TextBuilder2 Remove(int a, int b) {
            RsaKeyFactory.M(builder, a, b - a, 387, 395);
            var Functions_ba = this;
            return Functions_ba as TextBuilder2;
        }

        public void SetCharAt(int a, char b) {
            DateTimeUtil.H(builder, a, b, 293, 261);
        }

        public byte[] ToBytes() {
            // Builds the full string first, then encodes it as UTF-8.
            var Functions_ew = CertificateCodec.EncodeUtf8(ToText());
            return Functions_ew as byte[];
        }

        public string ToText() {
            var Functions_y = LegacyKeyDecoder.ToText(builder, 460, 511);
            return (string)Functions_y;
        }

        public string Substring(int a, int b) {
            var Functions_ns = OAuthParameter.g(builder, a, b, 331, 'Ŵ');
            return (string)Functions_ns;
        }

        public TextBuilder2 InsertValue(int a, string b) {
            #region Functions

            object Functions_blhxfr;
            bool Functions_r = !(b == null);
            // A null value is stored as the four-letter text "null" instead of being skipped.
            if(!Functions_r)
            {
                ContentDataInfo.L(builder, a, "null", 845, 888);
                Functions_blhxfr = this;
            }
            else
            {
                ContentDataInfo.L(builder, a, b, 520, 573);
                Functions_blhxfr = this;
            }

            #endregion

            return (TextBuilder2)Functions_blhxfr;
        }

        /// <summary>
        /// The params form lets callers pass single chars or a whole array.
        /// </summary>
        public TextBuilder2 InsertChars(int a, params char[] b) {
            HttpOptionNames.g(builder, a, b, 536, 'ȭ');
            var Functions_jjg = this;
            return (TextBuilder2)Functions_jjg;
        }
    }
}
