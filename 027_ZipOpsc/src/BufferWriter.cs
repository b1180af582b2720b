/*
 * Growable byte buffer. Appends copy into an internal array that is enlarged on demand, and the
 * logical length, not the array size, bounds what ToArray and DecodeText read. Append methods
 * return the writer so calls can be chained. Reset rewinds the length but keeps the array for
 * reuse.
 */
namespace ZipOpsc
{
    internal sealed class BufferWriter
    {
        private byte[] buffer;
        private int length;

        internal BufferWriter()
        {
            buffer = new byte[256];
        }

        internal void Reset()
        {
            length = 0;
        }

        internal BufferWriter AppendArray(byte[] data)
        {
            return AppendRange(data, 0, data.Length);
        }

        /// <summary>
        /// Copies data[start..end) with end exclusive. A null array appends nothing and still
        /// returns the writer.
        /// </summary>
        internal BufferWriter AppendRange(byte[] data, int start, int end)
        {
            if (data != null)
            {
                int count = end - start;
                EnsureCapacity(count);
                ZipUtilities.CopyBlock(data, start, buffer, length, count);
                length += count;
            }
            return this;
        }

        internal BufferWriter AppendInt32(int value)
        {
            return AppendArray(PemEncoding.PackLength(value));
        }

        internal BufferWriter WriteByte(byte value)
        {
            EnsureCapacity(1);
            buffer[length++] = value;
            return this;
        }

        private void EnsureCapacity(int extra)
        {
            int needed = length + extra;
            if (buffer.Length < needed)
            {
                // Grows to the needed size plus a quarter so repeated small appends don't
                // reallocate each time. For example, length 250 plus 10 bytes needs 260 and
                // allocates 325.
                byte[] grown = new byte[needed + needed / 4];
                ZipUtilities.CopyBlock(buffer, 0, grown, 0, length);
                buffer = grown;
            }
        }

        internal byte[] ToArray()
        {
            byte[] result = new byte[length];
            ZipUtilities.CopyBlock(buffer, 0, result, 0, length);
            return result;
        }

        internal int GetLength()
        {
            return length;
        }

        public string DecodeText()
        {
            return PemEncoding.DecodeRange(buffer, 0, length);
        }
    }
}
