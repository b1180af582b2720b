/*
 * Wraps a byte array and answers searches over it: single-byte and byte-sequence lookups that
 * return the first matching index or -1, copies of a range into a new array, and a static trim of
 * leading and trailing space bytes (32). SetData swaps the searched array, so later searches and
 * slices see the new bytes.
 */
namespace QuadeRix
{
    internal sealed class ByteBuffer4
    {
        private MelmeTro.help.mft.pg_RSBrender_rst.ByteArrayHolder data;

        public ByteBuffer4(byte[] bytes)
        {
            this.data = new MelmeTro.help.mft.pg_RSBrender_rst.ByteArrayHolder();
            this.data.Bytes = new byte[0];
            this.data.Bytes = bytes;
        }

        public void SetData(byte[] bytes)
        {
            this.data.Bytes = bytes;
        }

        public int IndexOfByte(byte value)
        {
            int result = this.IndexOfByte(value, 0);
            return result;
        }

        /// <summary>
        /// Scans forward from start, and a start at or past the end finds nothing and returns -1.
        /// </summary>
        public int IndexOfByte(byte value, int start)
        {
            for (int index = start; index < this.data.Bytes.Length; index++)
            {
                if (this.data.Bytes[index] == value)
                {
                    return index;
                }
            }
            return -1;
        }

        /// <summary>
        /// Checks each position whose byte equals pattern[0] byte by byte, and rejects a match that
        /// would run past the end of the data. Example: data {1,2,3,2,3} with pattern {2,3} and
        /// start 0 returns 1.
        /// </summary>
        public int IndexOfBytes(byte[] pattern, int start)
        {
            for (int index = start; index < this.data.Bytes.Length; index++)
            {
                if (this.data.Bytes[index] != pattern[0])
                {
                    continue;
                }
                if (pattern.Length == 1)
                {
                    return index;
                }
                for (int i = 1; i < pattern.Length && index + i < this.data.Bytes.Length; i++)
                {
                    if (this.data.Bytes[index + i] != pattern[i])
                    {
                        break;
                    }
                    if (i == pattern.Length - 1)
                    {
                        return index;
                    }
                }
            }
            return -1;
        }

        public byte[] Slice(int start)
        {
            byte[] result = this.SliceRange(start, this.data.Bytes.Length);
            return result;
        }

        /// <summary>
        /// Copies the half-open range [start, end), which is end - start bytes; SliceRange(2, 5)
        /// yields three bytes.
        /// </summary>
        public byte[] SliceRange(int start, int end)
        {
            byte[] result = new byte[end - start];
            for (int i = 0; i < result.Length; i++)
            {
                result[i] = this.data.Bytes[start + i];
            }
            return result;
        }

        public static byte[] Trim(byte[] bytes)
        {
            int start = 0;
            while (start < bytes.Length && bytes[start] == 32)
            {
                start++;
            }

            // The right-hand scan stops at start, so an all-space or empty array gives last + 1 -
            // start = 0 and an empty result. For {32,97,98,32}, start is 1 and last is 2, giving
            // two bytes.
            int last = bytes.Length - 1;
            while (last > start && bytes[last] == 32)
            {
                last--;
            }
            byte[] result = new byte[last + 1 - start];
            UtilityHelpers.CopyArray(bytes, start, result, 0, last + 1 - start);
            return result;
        }
    }
}
