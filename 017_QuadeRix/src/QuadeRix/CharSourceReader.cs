/*
 * Reads a string one character at a time, or in blocks, as if each character were a byte, and
 * keeps its position in cursor.Count. A null string reads as empty, and both public read methods
 * return -1 once the end is reached.
 */
using System;

namespace QuadeRix {
    internal sealed class CharSourceReader {
        char[] chars;
        MacData.MacState cursor;

        public int GetLength() {
            return this.chars.Length;
        }

        private int ReadChars(char[] target, int offset, int count) {
            if (cursor.Count >= this.chars.Length) {
                return -1;
            }


            // Clamps the request to what is left: with 10 chars and the cursor at 8, a request for
            // 5 copies 2.
            if (cursor.Count + count > this.chars.Length) {
                count = this.chars.Length - cursor.Count;
            }

            Array.Copy(this.chars, cursor.Count, target, offset, count);
            cursor.Count += count;
            return count;
        }


        public int ReadBytes(byte[] buffer, int offset, int count) {
            char[] read = new char[count];
            count = this.ReadChars(read, 0, count);

            if (count == -1) {
                return -1;
            }

            byte[] bytes = new byte[count];
            for (int index = 0; index < count; index++) {
                // The cast keeps only the low 8 bits of each char, so U+20AC becomes 0xAC, just as
                // the & 255 in ReadChar does.
                bytes[index] = (byte)read[index];
            }
            Array.Copy(bytes, 0, buffer, offset, count);

            return count;
        }

        public CharSourceReader(string value) {
            cursor = new MacData.MacState();
            cursor.Count = 0;
            this.chars = value != null ? value.ToCharArray() : new char[0];
        }

        public int ReadChar() {
            if (cursor.Count >= this.chars.Length) {
                return -1;
            }
            

            return this.chars[cursor.Count++] & 255;
        }
    }
}
