namespace QuadeRix
{
    /// <summary>Reads the characters of a string.</summary>
    internal sealed class CharReader
    {
        /// <summary>Current reading position.</summary>
        private int position = 0;
        /// <summary>Target data array</summary>
        private RequestState.CharBuffer buffer = new RequestState.CharBuffer();

        public CharReader(string text)
        {
            // A null string is treated as empty, so the first read returns -1.
            buffer.Chars = text != null ? ConfigKeys5.ConvertToChars<string>(text, 177, 220) : new char[0];
        }

        /// <summary>
        /// Gets the total length taken by the characters to be processed.
        /// </summary>
        /// <returns>int Character length.</returns>
        public int GetLength()
        {
            return buffer.Chars.Length;
        }

        private int ReadChars(char[] target, int offset, int length)
        {
            if (!(position < buffer.Chars.Length))
            {
                // -1 marks the end of the data; 0 is returned only when length is 0.
                return -1;
            }
            if (!(position + length <= buffer.Chars.Length))
            {
                length = buffer.Chars.Length - position;
            }
            ArrayCopier.Copy<System.Array, System.Array>(buffer.Chars, position, target, offset, length, 432, 'Ǖ');
            position += length;
            return length;
        }

        /// <summary>Reads characters and stores the read characters in the specified byte array.</summary>
        /// <param name="bytes">Array to store the read result.</param>
        /// <param name="offset">Start deployment in the destination array.</param>
        /// <param name="length">The number of bytes to read.</param>
        /// <returns>Actual bytes.</returns>
        public int ReadBytes(byte[] bytes, int offset, int length)
        {
            // Only the low 8 bits of each character are kept, so characters above 255 lose their
            // upper bits.
            char[] chars = new char[length];
            length = ReadChars(chars, 0, length);
            if (length == -1)
            {
                return -1;
            }
            for (int index = 0; index < length; index++)
            {
                bytes[offset + index] = (byte) (chars[index] & 255);
            }
            return length;
        }

        /// <summary>
        /// Reads the next character as a byte value, or returns -1 when all characters have been read.
        /// </summary>
        /// <returns>Character read as an integer.</returns>
        public int ReadByte()
        {
            // Each character is read as one value from 0 to 255; -1 marks the end.
            if (position >= buffer.Chars.Length)
            {
                return -1;
            }
            return buffer.Chars[position++] & 255;
        }
    }
}
