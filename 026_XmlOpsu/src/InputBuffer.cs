/*
 * Supplies compressed input a bit at a time, least significant bit of each byte first. Bytes come
 * from a caller's array and move, up to two at a time, into an int accumulator. PeekBits and
 * SkipBits form a look-then-consume pair, and ReadBytes copies byte-aligned data straight out.
 * SetInput and ReadBytes keep the count of unread array bytes even by moving an odd byte into the
 * accumulator, so refills normally take whole pairs.
 */
namespace XmlOpsu {
    internal sealed class InputBuffer {
        private byte[] buffer;
        private int bufferStart = 0;
        private int bufferEnd = 0;
        private int bitBuffer = 0;
        private int bitsInBuffer = 0;
        /// <summary>
        /// Returns the next count bits without consuming them, or -1 when input runs short. count
        /// can be at most 16, since one refill adds 16 bits. Example: with an empty accumulator and
        /// bytes 0x05, 0x01, it loads 0x0105 and PeekBits(3) returns 5.
        /// </summary>
        public int PeekBits(int count) {
            if (this.bitsInBuffer < count) {
                if (this.bufferStart == this.bufferEnd) return -1;
                if (this.bufferStart == this.bufferEnd - 1) {
                    if (this.bitsInBuffer + 8 < count) return -1;
                    this.bitBuffer = this.bitBuffer | (this.buffer[this.bufferStart++] & 255) << this.bitsInBuffer;
                    this.bitsInBuffer += 8;
                }
                else {
                    this.bitBuffer = this.bitBuffer | ((this.buffer[this.bufferStart++] & 255 | (this.buffer[this.bufferStart++] & 255) << 8) << this.bitsInBuffer);
                    this.bitsInBuffer += 16;
                }
            }
            return this.bitBuffer & (1 << count) - 1;
        }
        /// <summary>
        /// Drops bits already peeked; count must not exceed GetBitCount().
        /// </summary>
        public void SkipBits(int count) {
            this.bitBuffer >>= count;
            this.bitsInBuffer -= count;
        }
        public int ReadBits(int count) {
            int value = this.PeekBits(count);
            if (value != -1) this.SkipBits(count);
            return value;
        }
        public int ReadBitsOrDefault(int count) {
            int value = this.PeekBits(count);
            if (value != -1) this.SkipBits(count);
            return value;
        }
        public int GetBitCount() {
            return this.bitsInBuffer;
        }
        /// <summary>
        /// Counts unread array bytes plus whole bytes still in the accumulator.
        /// </summary>
        public int GetAvailableBytes() {
            return this.bufferEnd - this.bufferStart + (this.bitsInBuffer >> 3);
        }
        /// <summary>
        /// Drops the bits left from a partial byte; 65528 clears the low three bits, so 13 buffered
        /// bits become 8.
        /// </summary>
        public void AlignToByte() {
            this.bitBuffer >>= this.bitsInBuffer & 7;
            this.bitsInBuffer &= 65528;
        }
        /// <summary>
        /// True once the array is used up, even if bits remain in the accumulator.
        /// </summary>
        public bool IsEndOfInput() {
            return this.bufferStart == this.bufferEnd;
        }
        /// <summary>
        /// Expects byte alignment. Whole bytes come out of the accumulator first, then a block copy
        /// from the array, shortened to what remains; returns the total copied.
        /// </summary>
        public int ReadBytes(byte[] output, int offset, int length) {
            int count = 0;
            while (this.bitsInBuffer > 0 && length > 0) {
                output[offset++] = (byte)this.bitBuffer;
                this.bitBuffer >>= 8;
                this.bitsInBuffer -= 8;
                length--;
                count++;
            }
            if (length == 0) return count;
            int available = this.bufferEnd - this.bufferStart;
            if (length > available) length = available;
            SystemHelpers2.CopyArray(this.buffer, this.bufferStart, output, offset, length);
            this.bufferStart += length;
            // An odd number of bytes left would break pair refills, so one byte moves into the
            // accumulator.
            if ((this.bufferStart - this.bufferEnd & 1) != 0) {
                this.bitBuffer = this.buffer[this.bufferStart++] & 255;
                this.bitsInBuffer = 8;
            }
            return count + length;
        }
        /// <summary>
        /// Unread bytes from the previous input are placed ahead of the new ones in a fresh array,
        /// so none are lost; bits in the accumulator stay put.
        /// </summary>
        public void SetInput(byte[] input, int offset, int length) {
            if (this.bufferStart < this.bufferEnd) {
                byte[] combined = new byte[length + this.bufferEnd - this.bufferStart];
                SystemHelpers2.CopyArray(this.buffer, this.bufferStart, combined, 0, this.bufferEnd - this.bufferStart);
                SystemHelpers2.CopyArray(input, offset, combined, this.bufferEnd - this.bufferStart, length);
                offset = 0;
                length = combined.Length;
                input = combined;
            }
            int end = offset + length;
            if (offset < 0 || end > input.Length || offset > end) throw new Command(199, "Argument out of range");
            // An odd length sends its first byte into the accumulator so that the remaining count
            // is even.
            if ((length & 1) != 0) {
                this.bitBuffer |= (input[offset++] & 255) << this.bitsInBuffer;
                this.bitsInBuffer += 8;
            }
            this.buffer = input;
            this.bufferStart = offset;
            this.bufferEnd = end;
        }
    }
}
