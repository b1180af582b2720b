/*
 * Fluent wrapper over a StringBuilder with a starting capacity of 2048 characters; every append or
 * edit returns this builder. Byte input and output go through Encoding.Default, which it gets from
 * EncodingHelper.GetNewLine.
 */
using System.Text;

namespace App.Data.Sql {
    [System.Reflection.DefaultMember("Item")]
    internal class TextBuilder {
        private StringBuilder builder;
        public int GetLength() {
            int length = builder.Length;
            return length;
        }
        /// <summary>
        /// A length below the current one cuts the text; a larger one pads it with null characters.
        /// </summary>
        public void SetLength(int length) { builder.Length = length; }
        public char GetCharAt(int index) {
            char character = builder[index];
            return character;
        }
        internal TextBuilder() : this(2048) { }
        internal TextBuilder(int capacity) { builder = new StringBuilder(capacity); }
        internal void Truncate(int length) { this.SetLength(length); }
        /// <summary>
        /// Appends the decimal text of the byte, not a character: 65 adds the two characters 6 and
        /// 5.
        /// </summary>
        public virtual TextBuilder AppendByte(byte value) { builder.Append(value); TextBuilder self = this; return self; }
        /// <summary>
        /// Calls ToString on value, so value must not be null.
        /// </summary>
        public virtual TextBuilder AppendObject(object value) {
            TextBuilder self = this.AppendText(value.ToString());
            return self;
        }
        public virtual TextBuilder AppendBuilder(TextBuilder other) {
            TextBuilder self = this.AppendText(other.ToText());
            return self;
        }
        public virtual TextBuilder AppendBytes(byte[] bytes) {
            TextBuilder self = this.AppendByteRange(bytes, 0, bytes.Length);
            return self;
        }
        /// <summary>
        /// Decodes count bytes from offset with Encoding.Default and appends the resulting
        /// characters; ToBytes encodes with the same encoding.
        /// </summary>
        public virtual TextBuilder AppendByteRange(byte[] bytes, int offset, int count) {
            builder.Append(EncodingHelper.GetNewLine().GetChars(bytes, offset, count));
            TextBuilder self = this;
            return self;
        }
        public virtual TextBuilder AppendText(string text) { builder.Append(text); TextBuilder self = this; return self; }
        public virtual TextBuilder AppendChar(char character) { builder.Append(character); TextBuilder self = this; return self; }
        public virtual TextBuilder InsertText(int index, string text) { builder.Insert(index, text); TextBuilder self = this; return self; }
        /// <summary>
        /// End is exclusive: on abcdef, RemoveRange(1, 4) removes three characters and leaves aef.
        /// </summary>
        public virtual TextBuilder RemoveRange(int start, int end) { builder.Remove(start, end - start); TextBuilder self = this; return self; }
        public virtual TextBuilder AppendCharRange(char[] chars, int offset, int count) { builder.Append(chars, offset, count); TextBuilder self = this; return self; }
        public virtual byte[] ToBytes() {
            byte[] bytes = EncodingHelper.GetDefaultBytes(this.ToText());
            return bytes;
        }
        public string ToText() {
            string text = builder.ToString();
            return text;
        }
    }
}
