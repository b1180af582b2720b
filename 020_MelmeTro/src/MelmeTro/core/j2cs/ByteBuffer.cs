using System;
using System.IO;
using System.Collections;
using System.Text;

namespace MelmeTro.core.j2cs
{
    /// <summary>
    /// Despite its name, the buffer holds chars in a StringBuilder. Bytes go in and come out
    /// through UTF-8.
    /// </summary>
    public class ByteBuffer
    {
        protected const int DEFAULT_BUF_SIZE = 2048;

        public int Length
        {
            get
            {
                int data = sb.Length;
                return data;
            }
            set
            {
                sb.Length = value;
            }
        }

        public char this[int index]
        {
            get
            {
                char data = sb[index];
                return data;
            }
        }

        internal ByteBuffer() : this(2048)
        {
        }

        /// <summary>
        /// size is only the starting capacity; the buffer grows as needed.
        /// </summary>
        internal ByteBuffer(int size)
        {
            sb = new StringBuilder(size);
        }

        internal void setLength(int length)
        {
            Length = length;
        }

        public virtual ByteBuffer Append(byte b)
        {
            // Appends the decimal text of the byte, e.g. 65 becomes "65", not 'A'.
            sb.Append(b);
            ByteBuffer data = this;
            return data;
        }

        public virtual ByteBuffer Append(System.Object obj)
        {
            // obj must not be null, since its ToString text is what gets appended.
            ByteBuffer data = Append(obj.ToString());
            return data;
        }

        public virtual ByteBuffer Append(ByteBuffer obj)
        {
            ByteBuffer data = Append(obj.ToString());
            return data;
        }

        public virtual ByteBuffer Append(byte[] bytes)
        {
            ByteBuffer data = Append(bytes, 0, bytes.Length);
            return data;
        }

        public virtual ByteBuffer Append(byte[] bytes, int offset, int length)
        {
            // Bytes are decoded as UTF-8, so offset and length count bytes, while Length and every
            // index elsewhere count chars.
            sb.Append(System.Text.Encoding.UTF8.GetString(bytes, offset, length));
            ByteBuffer data = this;
            return data;
        }

        public virtual ByteBuffer Append(string s)
        {
            sb.Append(s);
            ByteBuffer data = this;
            return data;
        }

        public virtual ByteBuffer Append(char c)
        {
            sb.Append(c);
            ByteBuffer data = this;
            return data;
        }

        public virtual ByteBuffer Insert(int index, string s)
        {
            sb.Insert(index, s);
            ByteBuffer data = this;
            return data;
        }

        /// <summary>
        /// Java convention: lidx is inclusive and ridx exclusive. For example, Delete(2, 5) removes
        /// the three chars at indexes 2, 3 and 4.
        /// </summary>
        public virtual ByteBuffer Delete(int lidx, int ridx)
        {
            sb.Remove(lidx, ridx - lidx);
            ByteBuffer data = this;
            return data;
        }

        public virtual ByteBuffer Append(Char[] chars, int offset, int length)
        {
            sb.Append(chars, offset, length);
            ByteBuffer data = this;
            return data;
        }

        public char CharAt(int index)
        {
            char data = sb[index];
            return data;
        }

        public void SetCharAt(int index, char c)
        {
            sb[index] = c;
        }

        public virtual byte[] GetBytes()
        {
            // Length counts chars, not bytes. For example, a buffer holding "é" has Length 1 but
            // yields two bytes.
            byte[] data = System.Text.Encoding.UTF8.GetBytes(ToString());
            return data;
        }

        StringBuilder sb;

        public string ToString()
        {
            string data = sb.ToString();
            return data;
        }

        /// <summary>
        /// Unlike Java's substring(start, end), the second argument here is a length.
        /// </summary>
        public string Substring(int start, int length)
        {
            string data = sb.ToString(start, length);
            return data;
        }

        /// <summary>
        /// Both IndexOf overloads search with the culture-sensitive comparison of
        /// string.IndexOf(string). They return -1 when the text is not found.
        /// </summary>
        public int IndexOf(string str)
        {
            int data = IndexOf(sb.ToString(), str);
            return data;
        }

        public int IndexOf(string str, int fromIndex)
        {
            int data = sb.ToString().IndexOf(str, fromIndex);
            return data;
        }

        internal static PlatformID getPlatform(OperatingSystem value)
        {
            PlatformID data = value.Platform;
            return data;
        }

        internal static int read(Stream value)
        {
            int data = value.ReadByte();
            return data;
        }

        internal static int IndexOf(string input, string value)
        {
            int data = input.IndexOf(value);
            return data;
        }
    }
}
