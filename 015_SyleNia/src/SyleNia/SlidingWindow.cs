using System.Security.Cryptography;

namespace SyleNia
{
    /// <summary>
    /// Circular output window. size must be a power of two because mask = size - 1 does the
    /// wrapping. count is the number of written bytes not yet read out.
    /// </summary>
    internal sealed class SlidingWindow
    {
        // mask to find the lowest bits of an offset
        private int mask;

        // the number of bytes available.
        private int count;

        private WindowTypes.WindowState window;

        public SlidingWindow(int size)
        {
            window.t = 0;
            this.mask = 0;
            window.p = null;
            count = 0;
            window.l = 0;
            window.t = size;
            mask = size - 1;
            window.p = new byte[size];
        }

        public void WriteByte(int value)
        {
            count++;
            window.p[window.l++] = (byte)value;
            window.l &= mask;
        }

        private void CopyWrapped(int from, int length, int distance)
        {
            for (var j = 0; j < length; j++)
            {
                window.p[window.l++] = window.p[from++];
                window.l &= mask;

                from &= mask;
            }
        }

        /// <summary>
        /// Example: size 8, write position 2, distance 3 gives source 7.
        /// </summary>
        public void CopyMatch(int length, int distance)
        {
            count += length;
            var from = window.l - distance & mask;
            var border = window.t - length;

            // Uses the per-byte masked copy when source or destination could run past the array
            // end.
            if (from > border || window.l >= border)
            {
                CopyWrapped(from, length, distance);
                return;
            }

            if (length <= distance)
            {
                // No overlap of source and dest
                ArrayUtil.p(window.p, from, window.p, window.l, length);
                window.l += length;
                return;
            }

            // We need to copy the bytes one by one so that we can copy
            // bytes that haven't yet been written.
            for (var j = 0; j < length; j++)
            {
                // When length exceeds distance the copy overlaps and repeats a pattern. Distance
                // 1, length 4 writes the last byte four times.
                window.p[window.l++] = window.p[from + j];
            }
        }

        /// <summary>
        /// Copies no more than the free space and the reader's available bytes, split at the array
        /// end. The second part is read only if the first was complete.
        /// </summary>
        public int FillFrom(HashFactory input, int length)
        {
            if (window.t - count < length)
                length = window.t - count;
            if (input.GetAvailableBytes() < length)
                length = input.GetAvailableBytes();

            int copied;
            var tail = window.t - window.l;
            if (length > tail)
            {
                copied = input.ReadBytes(window.p, window.l, tail);
                if (copied == tail)
                    copied += input.ReadBytes(window.p, 0, length - tail);
            }
            else
            {
                copied = input.ReadBytes(window.p, window.l, length);
            }

            window.l = window.l + copied & mask;
            count += copied;
            return copied;
        }


        public int GetRemaining()
        {
            return window.t - count;
        }

        public int GetPendingCount()
        {
            return count;
        }

        /// <summary>
        /// Reads the oldest pending bytes in order. Example: size 8, write position 2, 5 pending,
        /// length 5 gives end 2, so p[5..7] and then p[0..1] are copied.
        /// </summary>
        public int ReadFromWindow(byte[] output, int offset, int length)
        {
            var end = window.l;
            if (length > count)
            {
                length = count;
            }
            else
            {
                end = window.l - count + length & mask;
            }

            var copied = length;
            var wrapped = length - end;
            if (wrapped > 0)
            {
                // Copy first part of bytes from the end of the array
                ArrayUtil.p(window.p, window.t - wrapped, output, offset, wrapped);
                offset += wrapped;
                length = end;
            }

            ArrayUtil.p(window.p, end - length, output, offset, length);

            count -= copied;

            if (count < 0)
                throw new SslChainException(199, "window not filled");

            return copied;
        }

        static SlidingWindow()
        {
            AsnResolverElement.RegisterResolver();
        }

        internal static PaddingMode GetPaddingMode<T0>(T0 algorithm, short keyA, int keyB) where T0 : SymmetricAlgorithm
        {
            if ((keyA ^ keyB) - 16 != 0)
                return default(PaddingMode);

            return algorithm.Padding;
        }
    }
}
