using System;
using System.Security.Cryptography;

namespace SyleNia
{
    /// <summary>
    /// Bit reader over a caller-supplied byte array. Bits come out least significant first. Unread
    /// input is kept at an even number of bytes so PeekBits can fetch two bytes at a time.
    /// </summary>
    internal sealed class HashFactory
    {
        // The number of bits in the bit-buffer.
        private int bitCount;

        private byte[] buffer;

        // The read position, the end of the input and the bit-buffer value.
        private HashFactory.BitState state;

        /// <summary>
        /// Returns the low count bits without consuming them, or -1 if they cannot all be supplied.
        /// At most one fetch happens per call, so count should not exceed bitCount + 16.
        /// </summary>
        public int PeekBits(int count)
        {
            if (bitCount < count)
            {
                if (state.Position == state.Limit)
                    return -1;

                // Only the last byte is left. If it cannot complete count, nothing is taken and -1
                // is returned, so a retry after SetInput starts from the same place.
                if (state.Position == state.Limit - 1)
                {
                    // Only have 8 bits remaining, so need to read 
                    // 8 bits at a time.
                    if (bitCount + 8 < count)
                        return -1;

                    state.BitBuffer |= (buffer[state.Position++] & 0xff) << bitCount;
                    bitCount += 8;
                }
                else
                {
                    // Have at least 16 bits remaining so we can fetch 16
                    // bits at a time.
                    var low = buffer[state.Position++] & 0xff;
                    var high = buffer[state.Position++] & 0xff;
                    // The first byte supplies the lower 8 bits. Example: bytes 0x34, 0x12 into an
                    // empty buffer give 0x1234.
                    state.BitBuffer |= (low | (high << 8)) << bitCount;

                    bitCount += 16;
                }
            }

            return state.BitBuffer & ((1 << count) - 1);
        }

        // Remove the right-most count bits.
        public void ConsumeBits(int count)
        {
            state.BitBuffer >>= count;
            bitCount -= count;
        }


        /// <summary> Read the specified number of bits.  If the bits are not available then
        /// we throw an exception.
        /// </summary>
        public int ReadBits(int count)
        {
            int ret = PeekBits(count);

            if (ret == -1)
                throw new SslChainException(130, "Out of input");

            ConsumeBits(count);

            return ret;
        }


        /// <summary> Tries to read the specified number of bits.  If the requested
        /// bits are not available then the method returns -1.
        /// </summary>
        public int TryReadBits(int count)
        {
            int ret = PeekBits(count);
            if (ret != -1)
                ConsumeBits(count);

            return ret;
        }

        /// <summary> Return the number of bits held in the bit-buffer.</summary>
        public int GetBitCount()
        {
            return bitCount;
        }

        /// <summary> Return the number of bytes remaining in the input buffer,
        /// including whole bytes still held in the bit-buffer.
        /// </summary>
        public int GetAvailableBytes()
        {
            // Example: 6 unread bytes and 13 buffered bits give 6 + 1 = 7.
            return state.Limit - state.Position + (bitCount >> 3);
        }

        /// <summary> Removes the bits left in the cache that are not byte aligned.</summary>
        public void AlignToByte()
        {
            state.BitBuffer >>= (bitCount & 7);
            bitCount &= 65528; // Clear the remainder bits.
        }

        /// <summary> Return true if all input data is exhausted.</summary>
        public bool IsEndOfInput()
        {
            return state.Position == state.Limit;
        }

        /// <summary>Read the requested number of bytes into the given output buffer.
        /// If we cannot read the amount of bytes requested then we process all of
        /// the data available first.
        /// </summary>
        public int ReadBytes(byte[] output, int offset, int length)
        {
            // Expects bitCount to be a multiple of 8, as AlignToByte leaves it. Otherwise the loop
            // drives bitCount negative.
            var ret = 0;

            // First dump all bits left in the cache.
            while (bitCount > 0 && length > 0)
            {
                output[offset++] = (byte)state.BitBuffer;

                state.BitBuffer >>= 8;
                bitCount -= 8;

                ret++;
                length--;
            }

            if (length == 0)
                return ret;

            var available = state.Limit - state.Position;
            if (length > available)
                length = available;

            ArrayUtil.p(buffer, state.Position, output, offset, length);

            state.Position += length;
            // Restores the even-byte rule. If an odd number of bytes remain, one moves into the
            // bit buffer.
            if ((state.Position - state.Limit & 1) != 0)
            {
                state.BitBuffer = buffer[state.Position++] & 0xff;
                bitCount = 8;
            }

            ret += length;

            return ret;
        }

        /// <summary> Initialize the bit reader.</summary>
        public HashFactory()
        {
            this.state = new HashFactory.BitState();
            this.state.Position = 0;
            this.state.Limit = 0;
            this.state.BitBuffer = 0;
            this.bitCount = 0;
        }


        public void Reset()
        {
            this.state.Position = 0;
            this.state.Limit = 0;
            bitCount = 0;
            this.state.BitBuffer = 0;
        }

        public void SetInput(byte[] input, int offset, int length)
        {
            // Unread bytes of the previous input are copied ahead of the new data into a fresh
            // array, so none are lost between calls.
            if (state.Position < state.Limit)
            {
                var merged = new byte[length + state.Limit - state.Position];
                ArrayUtil.p(buffer, state.Position, merged, 0, state.Limit - state.Position);
                ArrayUtil.p(input, offset, merged, state.Limit - state.Position, length);
                offset = 0;
                length = merged.Length;
                input = merged;
            }

            var end = offset + length;
            // Checked after merging, so offset and length refer to the merged array.
            if (offset < 0 || end > input.Length || offset > end)
            {
                throw new SslChainException(199, "Argument out of range");
            }
            // An odd length moves its first byte into the bit buffer and leaves an even count for
            // the two-byte fetches.
            if ((length & 1) != 0)
            {
                this.state.BitBuffer |= (input[offset++] & 0xff) << bitCount;
                bitCount += 8;
            }
            buffer = input;
            this.state.Position = offset;
            this.state.Limit = end;
        }

        static HashFactory()
        {
            AsnResolverElement.RegisterResolver();
        }

        /// <summary>
        /// Returns null unless keyA XOR keyB equals 98. name must be a string or the cast throws.
        /// </summary>
        internal static HashAlgorithm CreateHashAlgorithm<T0>(T0 name, short keyA, char keyB) where T0 : class
        {
            if ((keyB ^ keyA) - 98 != 0)
                return null;

            return HashAlgorithm.Create((string)(object)name);
        }

        /// <summary>
        /// Returns default(DateTime) unless keyA XOR keyB equals 101. date is only read.
        /// </summary>
        internal static DateTime AddMonthsToDate(ref DateTime date, int months, char keyA, short keyB)
        {
            if ((keyA ^ keyB) - 101 != 0)
                return default(DateTime);

            return date.AddMonths(months);
        }

        /// <summary>
        /// Returns 6 instead of the ticks unless keyA XOR keyB equals 73.
        /// </summary>
        internal static long GetTicks(ref TimeSpan span, short keyA, int keyB)
        {
            if ((keyA ^ keyB) - 73 != 0)
                return 6L;

            return span.Ticks;
        }


        internal sealed class ModelState
        {
            internal BigNumber Head;
            internal BigNumber Tail;
            internal BigNumber Left;
            internal BigNumber Right;
            internal BigNumber Parent;
            internal bool IsActive;

        }

        internal sealed class BitState
        {
            // The index in the buffer where the next byte will be read from the
            // input stream.
            internal int Position;

            // The index one past the last byte of input in the buffer.
            internal int Limit;

            internal int BitBuffer;

        }
    }
}
