/*
 * Collects bytes one at a time in a growable array and returns a copy cut to the bytes written.
 * The array grows only when an append would overflow it.
 */
namespace Formattersu
{
    public class ByteBuffer
    {

        private byte[] buffer;


        private int count;


        public ByteBuffer()
            : this(256)
        {
        }



        public ByteBuffer(int capacity)
        {
            buffer = new byte[capacity];
        }

        public byte[] ToArray()
        {
            // The copy holds only the first count bytes, so spare capacity is never returned.
            byte[] a = new byte[count];
            ArrayCopier.CopyArray(buffer, 0, a, 0, count);
            return a;
        }

        public ByteBuffer Append(byte a)
        {
            EnsureCapacity(1);
            byte[] e = buffer;
            int index = count;
            count = index + 1;
            e[index] = a;
            return this;
        }

        private void EnsureCapacity(int a)
        {
            int b = count + a;
            if (buffer.Length < b)
            {
                // Grows to the needed size plus a quarter: a full 256-byte buffer taking one more
                // byte grows to 257 + 64 = 321.
                byte[] c = new byte[b + b / 4];
                ArrayCopier.CopyArray(buffer, 0, c, 0, count);
                buffer = c;
            }
        }


        public static byte[] EmptyBytes = new byte[0];
    }
}
