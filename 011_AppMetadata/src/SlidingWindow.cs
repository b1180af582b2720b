/*
 * A ring buffer of decoded bytes: new output goes in at position, matches copy earlier output
 * forward, and raw bytes can be pulled from a BitInput. pending counts bytes written but not yet
 * taken by CopyOut, which reads the oldest of them. Indices wrap through mask, so size must be a
 * power of two.
 */
namespace App.Metadata
{
    internal sealed class SlidingWindow
    {
        private int size = 0, mask = 0;
        private byte[] window = null;
        private int pending = 0, position = 0;
        public SlidingWindow(int size)
        {
            this.size = size;
            this.mask = size - 1;
            window = new byte[size];
        }
        public void WriteByte(int value)
        {
            pending++;
            window[position++] = (byte)value;
            position &= mask;
        }
        private void CopyWrapped(int source, int length, int distance)
        {
            for (int i = 0; i < length; i++)
            {
                window[position++] = window[source++];
                position &= this.mask;
                source &= this.mask;
            }
        }
        /// <summary>
        /// Writes length bytes copied from distance back. The fast path runs when neither the
        /// source nor the destination range crosses the end of the array; otherwise CopyWrapped
        /// masks both indices on every byte.
        /// </summary>
        public void CopyMatch(int length, int distance)
        {
            pending += length;
            int start = ((position - distance) & this.mask);
            int limit = this.size - length;
            if (start <= limit && position < limit)
            {
                // A non-overlapping source goes to ArrayUtility.k. When length exceeds distance,
                // the byte loop rereads bytes it has just written, so distance 1 with length 5
                // repeats the last byte five times.
                if (length <= distance)
                {
                    ArrayUtility.k(window, start, window, position, length);
                    position += length;
                }
                else 
                {
                    for (int i = 0; i < length; i++)
                        window[position++] = window[start + i];
                }
            }
            else 
            {
                CopyWrapped(start, length, distance);
            }
        }
        /// <summary>
        /// Copies up to length raw bytes, limited by free space and by input left, and splits the
        /// copy at the array end; returns the count copied.
        /// </summary>
        public int FillFrom(BitInput input, int length)
        {
            if (this.size - pending < length)
                length = this.size - pending;
            if (input.BytesRemaining() < length)
                length = input.BytesRemaining();
            int tail = this.size - position;
            int copied;
            if (length > tail)
            {
                copied = input.ReadBytes(window, position, tail);
                // The wrapped second part is read only if the first part arrived in full.
                if (copied == tail)
                    copied += input.ReadBytes(window, 0, length - tail);
            }
            else
            {
                copied = input.ReadBytes(window, position, length);
            }
            position = ((position + copied) & this.mask);
            pending += copied;
            return copied;
        }
        public int GetFreeSpace()
        {
            return size - pending;
        }
        public int GetPendingCount()
        {
            return pending;
        }
        /// <summary>
        /// Copies up to length of the oldest pending bytes to output and releases them. Example:
        /// with size 8, position 2, pending 5 and length 5, copyEnd is 2 and tailLength 3, so
        /// window[5..7] goes first, then window[0..1].
        /// </summary>
        public int CopyOut(byte[] output, int offset, int length)
        {
            int copyEnd = position;
            if (length > this.pending)
                length = this.pending;
            else
                copyEnd = ((position - this.pending + length) & this.mask);
            int copied = length;
            int tailLength = length - copyEnd;
            if (tailLength > 0)
            {
                ArrayUtility.k(window, this.size - tailLength, output, offset, tailLength);
                offset += tailLength;
                length = copyEnd;
            }
            ArrayUtility.k(window, (copyEnd - length), output, offset, length);
            this.pending -= copied;
            if (this.pending < 0)
                throw new ArchiveException(199, "window not filled");
            return copied;
        }
    }
}
