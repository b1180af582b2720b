/*
 * Wraps a StringBuilder, held as text.buffer, behind a chainable API for appending, inserting,
 * removing and searching. Bytes are converted to and from text with EncodingHelper's default
 * encoding. Most methods return this so calls can be chained. IndexOf and Substring first copy the
 * whole contents to a string. Capacity reads and sets the builder's Length, not its capacity.
 */
using System.Text;

namespace QuadeRix {

    internal sealed class TextBuffer3 {

        KeyValueItem2.TextAccumulator text;

        /// <summary>
        /// Setting a smaller value truncates the text, and a larger one pads it with '\0'
        /// characters.
        /// </summary>
        public int Capacity {
            get { return text.buffer.Length; }
            set { text.buffer.Length = value; }
        }
        /// <summary>
        /// IndexerName changes the indexer's metadata name from Item to j, and that is the name
        /// callers in other .NET languages see.
        /// </summary>
        [System.Runtime.CompilerServices.IndexerName("j")]
        public char this[int index] { get { return text.buffer[index]; } }

        internal TextBuffer3(byte[] data): this() {
            this.AppendBytes(data);
        }

        internal TextBuffer3(string value): this() {
            this.AppendString(value);
        }

        internal TextBuffer3() {
            text.buffer = new StringBuilder();
        }

        /// <summary>
        /// Does not chain to the parameterless constructor, so it creates the builder itself.
        /// </summary>
        internal TextBuffer3(int capacity) {
            text.buffer = new StringBuilder(capacity);
        }

        internal void SetCapacity(int value) {
            Capacity = value;
        }

        /// <summary>
        /// Appends the decimal text of the byte, not a character: 65 appends "65".
        /// </summary>
        public TextBuffer3 AppendByte(byte value) {
            this.AppendString(value + "");
            return this;
        }

        /// <summary>
        /// Concatenating with "" turns a null object into an empty string instead of throwing.
        /// </summary>
        public TextBuffer3 AppendObject(object value) {
            return this.AppendString("" + value);
        }

        public TextBuffer3 AppendBuilder(TextBuffer3 value) {
            return this.AppendString(value.ToText());
        }

        public TextBuffer3 AppendBytes(byte[] data) {
            return this.AppendByteRange(data, 0, data.Length);
        }

        public TextBuffer3 AppendByteRange(byte[] data, int offset, int count) {
            this.AppendString(EncodingHelper.CreateDefaultEncoding().GetString(data, offset, count));
            return this;
        }

        public TextBuffer3 AppendString(string value) {
            text.buffer.Append(value);
            return this;
        }

        public TextBuffer3 AppendChar(char value) {
            text.buffer.Append(value);
            return this;
        }

        public TextBuffer3 AppendCharRange(char[] chars, int offset, int count) {
            text.buffer.Append(chars, offset, count);
            return this;
        }

        /// <summary>
        /// end is exclusive: on "abcdefg", RemoveRange(2, 5) removes "cde" and leaves "abfg".
        /// </summary>
        public TextBuffer3 RemoveRange(int start, int end) {
            text.buffer.Remove(start, end - start);
            return this;
        }

        public char CharAt(int index) {
            return text.buffer[index];
        }

        public void SetCharAt(int index, char value) {
            text.buffer[index] = value;
        }

        public byte[] ToBytes() {
            return EncodingHelper.EncodeDefault(this.ToText());
        }

        // The names JsonParser2 and Misc call AppendString and ToText by.
        public TextBuffer3 lJ(string value) { return AppendString(value); }
        public string A() { return ToText(); }
        // The length and setting it, as the sheet readers call them.
        internal int i { get { return Capacity; } }
        public void A(int length) { Capacity = length; }

        public string ToText() {
            return text.buffer + "";
        }

        public string Substring(int start, int length) {
            return this.ToText().Substring(start, length);
        }

        public int IndexOf(string value) {
            return this.ToText().IndexOf(value);
        }

        public int IndexOfFrom(string value, int start) {
            return this.ToText().IndexOf(value, start);
        }

        /// <summary>
        /// An invalid range leaves the text unchanged and inserts nothing. That includes an empty
        /// range where start equals end, so this method cannot insert at a single position.
        /// Example: on "hello", ReplaceRange(1, 3, "EY") removes "el" and gives "hEYlo".
        /// </summary>
        public TextBuffer3 ReplaceRange(int start, int end, string value) {
            TextBuffer3 result;
            if (start < 0 || start >= end || end > text.buffer.Length) {
                result = this;
                return result;
            }


            this.RemoveRange(start, end);
            text.buffer.Insert(start, value);
            result = this;
            return result;
        }

        public TextBuffer3 InsertString(int index, string value) {
            // A null value inserts the literal text "null".
            if (value == null) {
                text.buffer.Insert(index, "null");
                return this;
            }


            text.buffer.Insert(index, value);
            return this;
        }

        public TextBuffer3 InsertChars(int index, params char[] chars) {
            text.buffer.Insert(index, chars);
            return this;
        }

        /// <summary>
        /// a must be a string at run time, or the cast throws InvalidCastException. The characters
        /// in b are trimmed from both ends.
        /// </summary>
        internal static string TrimChars<T0>(T0 a, char[] b, int c, char d) where T0 : class {
            var s = ((string)(object)a).Trim(b);

            return s;
        }

        internal sealed class BuilderLink {
            internal FtpClient2 Head;
            internal IFieldSink Owner;

            internal BuilderLink() {
            }
        }

    }
}
