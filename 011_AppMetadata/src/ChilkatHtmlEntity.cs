/*
 * Collects bytes in a growable array, keeping a logical length apart from the array's size. Every
 * write first calls EnsureCapacity, so the array grows before anything is stored at offset length.
 * ToArray and GetString read only the first length bytes. Reset sets length back to zero and keeps
 * the array unless initialCapacity holds a value other than -1.
 */
namespace App.Metadata
{
    internal sealed class
    ByteBuffer2
    {
        private byte[] buffer;

        /// <summary>
        /// Count of bytes written so far and the offset of the next write; bytes at or past it are
        /// leftovers and are never exposed.
        /// </summary>
        private int length;

        /// <summary>
        /// While this stays -1, Reset keeps whatever array the buffer has grown to.
        /// </summary>
        private int initialCapacity = -1;

        private string encodingName=PathUtility.cu().WebName;

        private bool collectOnGrow = false;

        internal ByteBuffer2()
        {
            /* Estimate 256 bytes should be enough for most… */
            buffer = new byte[256];
        }

        internal void
        Reset()
        {
            /* Sets the length of the data to 0. */
            length = 0;
            // Only when a fixed starting size is set and the array has drifted from it is a fresh
            // array made; otherwise the old bytes stay and later writes overwrite them.
            if (initialCapacity != -1 && buffer.Length != initialCapacity)
            {
                buffer = new byte[initialCapacity];
            }
        }

        internal ByteBuffer2
        WriteBytes(byte[] data)
        {
            return WriteBytes(data, 0, data.Length);
        }

        internal ByteBuffer2
        WriteBytes(byte[] data, int start, int end)
        {
            if (data != null)
            {
                // end is exclusive, so start 2 and end 5 write 3 bytes; when data is null nothing
                // is written and the same buffer is still returned for chaining.
                int count = end - start;
                EnsureCapacity(count);
                ArrayUtility.k(data, start, this.buffer, length, count);
                length += count;
            }
            return this;
        }

        internal ByteBuffer2
        WriteInt(int value)
        {
            return WriteBytes(PathUtility.Nt(value));
        }

        internal ByteBuffer2
        WriteByte(byte value)
        {
            EnsureCapacity(1);
            this.buffer[length++] = value;
            return this;
        }

        private void
        EnsureCapacity(int extra)
        {
            // Example: with length 250 and extra 10, required is 260, which exceeds 256, so the
            // new array holds 260 + 260/4 = 325 bytes and only the first 250 are carried over.
            int required = length + extra;
            if (this.buffer.Length < required)
            {
                byte[] grown = new byte[required + (required / 4)];
                ArrayUtility.k(this.buffer, 0, grown, 0, length);
                this.buffer = grown;
                if (collectOnGrow)
                {
                    System.GC.Collect();
                }
            }
        }

        internal byte[]
        ToArray()
        {
            // The result is sized to exactly length, so spare capacity never reaches callers.
            byte[] result = new byte[length];
            ArrayUtility.k(this.buffer, 0, result, 0, length);
            return result;
        }

        internal int
        GetLength()
        {
            return length;
        }

        public string
        GetString()
        {
            return PathUtility.D(buffer, 0, length);
        }
    }
}
