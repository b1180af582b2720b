/*
 * Serves a fixed character array, built once from the constructor's text, as a forward-only
 * stream. ReadBytes and ReadChar both advance one shared position and keep only the low eight bits
 * of each character. Both report -1 once the position reaches the end. There is no rewind, so each
 * character is handed out at most once across all reads, whichever method takes it.
 */
using System;

namespace shared30h
{
    internal sealed class CharStreamReader
    {
        private char[] chars;

        /// <summary>
        /// Index of the next character to hand out; it only grows and never passes chars.Length,
        /// since reads are cut to what remains.
        /// </summary>
        private int position = 0;

        internal static byte[] ByteBuffer;
        public CharStreamReader(string text)
        {
            // A null text leaves an empty array, so Length returns 0 and the first read returns
            // -1.
            this.chars = ((text != null) ? CharArrayConverter.r<string>(text, 'Ȳ', 516) : new char[0]);
        }
        public int Length()
        {
            int length = this.chars.Length;
            return length;
        }
        private int ReadCharsInto(char[] buffer, int offset, int count)
        {
            int result;
            if (this.position >= this.chars.Length)
            {
                result = -1;
            }
            else
            {
                // A request past the end is shortened, e.g. with 3 characters left, count 10
                // copies 3 and returns 3.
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
        public int ReadBytes(byte[] buffer, int offset, int count)
        {
            char[] array = new char[count];
            count = this.ReadCharsInto(array, 0, count);
            // At the end the caller's buffer is left untouched and -1 passes straight through as
            // the result.
            if (count != -1)
            {
                byte[] bytes = new byte[count];
                for (int i = 0; i < count; i++)
                {
                    bytes[i] = (byte)(array[i] & '\u00ff');
                }
                Array.Copy(bytes, 0, buffer, offset, count);
            }
            int result = count;
            return result;
        }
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
    }
}
