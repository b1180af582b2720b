/*
 * Reads a byte array as a little-endian bit stream. Bytes enter the high end of an int bit buffer,
 * two at a time, and are consumed from its low end. Callers peek at a bit count and then drop what
 * they used, or they align to a byte boundary and pull whole bytes. SetInput keeps any unread
 * bytes from the previous array, so input can arrive in pieces.
 */
namespace App.Metadata
{
    internal sealed class BitInput
    {
        private byte[] buffer;
        private int position = 0;
        private int end = 0;
        /// <summary>
        /// Pending bits with the oldest in the lowest position; availableBits says how many low
        /// bits are valid.
        /// </summary>
        private int bitBuffer = 0;
        private int availableBits = 0;
        /// <summary>
        /// Returns the next count bits without consuming them, or -1 when the buffer plus the
        /// remaining input cannot supply them. It refills once, with two bytes or with the single
        /// last byte. Example: with an empty buffer and input 0x34 0x12, bitBuffer becomes 0x1234
        /// and PeekBits(4) returns 4.
        /// </summary>
        public int PeekBits(int count)
        {
            if (availableBits < count)
            {
                if (position == end)
                    return -1;
                if (position == end - 1)
                {
                    // Only one byte is left; if even that cannot cover the request, nothing is
                    // loaded.
                    if (availableBits + 8 < count)
                        return -1;
                    bitBuffer |= (this.buffer[position++] & 0xff) << availableBits;
                    availableBits += 8;
                }
                else
                {
                    bitBuffer |= ((this.buffer[position++] & 0xff) | ((this.buffer[position++] & 0xff) << 8)) << availableBits;
                    availableBits += 16;
                }
            }
            return bitBuffer & ((1 << count) - 1);
        }
        /// <summary>
        /// Callers drop bits only after a peek that did not return -1, so availableBits stays
        /// non-negative.
        /// </summary>
        public void DropBits(int count)
        {
            bitBuffer >>= count;
            availableBits -= count;
        }
        public int ReadBits(int count)
        {
            int value = PeekBits(count);
            if (value != -1)
                DropBits(count);
            return value;
        }
        /// <summary>
        /// Behaves exactly like ReadBits: it returns -1 and consumes nothing when bits run short.
        /// </summary>
        public int ReadBitsOrFail(int count)
        {
            int value = PeekBits(count);
            if (value != -1)
                DropBits(count);
            return value;
        }
        public int BitCount()
        {
            return availableBits;
        }
        /// <summary>
        /// Unread array bytes plus whole bytes still in the bit buffer; e.g. 3 bytes left and 13
        /// buffered bits give 4.
        /// </summary>
        public int BytesRemaining()
        {
            return end - position + (availableBits >> 3);
        }
        /// <summary>
        /// Discards the partial byte: with 13 buffered bits, 5 are dropped and 8 remain, so
        /// ReadBytes starts on a byte boundary.
        /// </summary>
        public void AlignToByte()
        {
            bitBuffer >>= (availableBits & 7);
            availableBits &= ~7;
        }
        public bool IsAtEnd()
        {
            return position == end;
        }
        /// <summary>
        /// Delivers up to length raw bytes. It takes whole bytes already in the bit buffer first,
        /// then hands the rest, capped at the bytes left, to ArrayUtility.k. It returns the count
        /// delivered, which is less than asked when input runs out.
        /// </summary>
        public int ReadBytes(byte[] output, int offset, int length)
        {
            int count = 0;
            while (availableBits > 0 && length > 0)
            {
                output[offset++] = (byte)this.bitBuffer;
                this.bitBuffer >>= 8;
                availableBits -= 8;
                length--;
                count++;
            }
            if (length == 0) return count;
            int remaining = this.end - position;
            if (length > remaining)
                length = remaining;
            ArrayUtility.k(this.buffer, position, output, offset, length);
            position += length;
            // As in SetInput, an odd number of bytes left moves one byte into the bit buffer, so
            // the array part holds an even count.
            if (((position - this.end) & 1) != 0)
            {
                this.bitBuffer = this.buffer[position++] & 0xff;
                this.availableBits = 8;
            }
            return count + length;
        }
        public BitInput() { }
        /// <summary>
        /// Unread bytes of the previous array are placed in front of the new data, so nothing is
        /// lost between calls.
        /// </summary>
        public void SetInput(byte[] data, int offset, int length)
        {
            if (this.position < this.end)
            {
                byte[] merged = new byte[length + this.end - this.position];
                ArrayUtility.k(this.buffer, this.position, merged, 0, this.end - this.position);
                ArrayUtility.k(data, offset, merged, this.end - this.position, length);
                offset = 0;
                length = merged.Length;
                data = merged;
            }
            int last = offset + length;
            // Rejects a negative offset or a range past the array end with code 199.
            if (offset < 0 || last > data.Length || offset > last)
                throw new ArchiveException(199, "Argument out of range");
            // An odd length sends its first byte straight into the bit buffer, leaving an even
            // number of bytes in the array.
            if ((length & 1) != 0)
            {
                this.bitBuffer |= (data[offset++] & 0xff) << availableBits;
                this.availableBits += 8;
            }
            this.buffer = data;
            this.position = offset;
            this.end = last;
        }
    }
}
