/*
 * Wraps a StringBuilder behind chaining append methods that each return this. Bytes are converted
 * to characters with EncodingHelper.GetEncoding before being appended. ToBytes encodes this
 * builder's string form through EncodingHelper.EncodeText, which uses the same encoding, so a byte
 * round trip depends on that encoding. Objects and other builders are appended through
 * ExpressionParser.ToStringValue.
 */
using System.Text;

namespace Formattersu
{
    public class TextBuilder {
        StringBuilder builder;

        public TextBuilder() { builder = new StringBuilder(); }

        public TextBuilder(int capacity) { builder = new StringBuilder(capacity); }

        public int GetLength() {
            int x = builder.Length;
            return x;
        }

        /// <summary>
        /// Setting Length below the current length truncates the text; setting it above pads with
        /// '\0' characters.
        /// </summary>
        public void SetLength(int value) { builder.Length = value; }

        public void ResizeTo(int value) { SetLength(value); }

        public virtual TextBuilder AppendByte(byte a) {
            MelmeTro.Formatters.endswith.I<StringBuilder>(builder, a, 5, '\u0001');
            object x = this;
            return (TextBuilder)x;
        }

        public virtual TextBuilder AppendObject(object a) {
            object x = AppendString(ExpressionParser.ToStringValue<object>(a, '\u03EE', '\u03B7'));
            return (TextBuilder)x;
        }

        public virtual TextBuilder AppendBuilder(TextBuilder a) {
            object x = AppendString(ExpressionParser.ToStringValue<object>(a, '\u02CF', '\u0296'));
            return x as TextBuilder;
        }

        public virtual TextBuilder AppendBytes(byte[] a) {
            // Covers the whole array; a null a throws NullReferenceException when a.Length is
            // read.
            object x = AppendBytesRange(a, 0, a.Length);
            return x as TextBuilder;
        }

        /// <summary>
        /// b is the start offset and c the byte count; those bytes are decoded with the GetEncoding
        /// encoding before being appended.
        /// </summary>
        public virtual TextBuilder AppendBytesRange(byte[] a, int b, int c) {
            MelmeTro.Formatters.getlength.o<StringBuilder>(builder, BinaryNode.ToCharArray<Encoding>(EncodingHelper.GetEncoding(), a, b, c, '\u0268', 584), 406, '\u01E1');
            object x = this;
            return x as TextBuilder;
        }

        public virtual TextBuilder AppendString(string a) {
            MelmeTro.Formatters.lsplit.o<StringBuilder, string>(builder, a, 304, 357);
            object x = this;
            return (TextBuilder)x;
        }

        public virtual TextBuilder AppendChar(char a) {
            MelmeTro.Formatters.rsubstring.V<StringBuilder>(builder, a, 102, 72);
            object x = this;
            return (TextBuilder)x;
        }

        public virtual TextBuilder Insert(int a, string b) {
            MelmeTro.Formatters.googleqrcode.s<StringBuilder, string>(builder, a, b, 554, 599);
            object x = this;
            return (TextBuilder)x;
        }

        public virtual TextBuilder RemoveRange(int a, int b) {
            // b is an end index converted to the length b - a; for example, RemoveRange(2, 5) asks
            // to remove 3 characters starting at index 2.
            MelmeTro.Formatters.getfilename.R<StringBuilder>(builder, a, b - a, 1011, '\u03B7');
            object x = this;
            return (TextBuilder)x;
        }

        public virtual TextBuilder AppendChars(char[] a, int b, int c) {
            MelmeTro.Formatters.percentage.C<StringBuilder>(builder, a, b, c, 646, 678);
            object x = this;
            return (TextBuilder)x;
        }

        public virtual byte[] ToBytes() {
            object a = EncodingHelper.EncodeText(ExpressionParser.ToStringValue<object>(this, '\u025F', '\u0206'));
            return a as byte[];
        }

        public override string ToString() {
            object a = ExpressionParser.ToStringValue<object>(builder, '\u0117', '\u014E');
            return a as string;
        }
    }
}
