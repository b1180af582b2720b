/*
 * A growable byte array whose logical length is tracked apart from the size of its backing array.
 * Bytes come in through the constructors and the Assign methods, which replace the content, or
 * through the Append methods, which grow the array via EnsureCapacity. Bytes can be removed,
 * searched forward or backward, replaced in place, copied out, or turned into text using the
 * stored encoding name. Static helpers work on plain arrays, and the instance search methods run
 * them over the backing array, mostly bounded by the length. All instance methods share one
 * mutable array, one length and one state value, and there is no locking.
 */
using System.Text;

namespace FenreNix
{
    internal sealed class ByteBuffer 
    {
        /// <summary>
        /// Backing array. Only the first length bytes are content, and bytes past that point can be
        /// left over from earlier operations.
        /// </summary>
        private byte[] buffer;

        /// <summary>
        /// Number of valid bytes. Each append, remove, replace and assign updates it, and every
        /// length-bounded read depends on it.
        /// </summary>
        private int length;

        /// <summary>
        /// Used by AssignString, AppendString, ToTextRange and ToTextAll. ToText and the string
        /// constructor do not use it.
        /// </summary>
        private string encodingName;

        /// <summary>
        /// Holds the ReadOnly flag and Capacity. A Capacity of -1 means Reset never replaces the
        /// array.
        /// </summary>
        private HmacMd5.BufferState state;

        /// <summary>
        /// Within this class the flag is read only by EnsureCapacity, after the array has grown.
        /// </summary>
        public void SetReadOnly(bool value)
        {
            this.state.ReadOnly = value;
        }

        /// <summary>
        /// Starts with a 256-byte array and no fixed capacity, so appends grow it as needed.
        /// </summary>
        internal ByteBuffer()
        {
            this.encodingName = RegexMatcher.R<Encoding>(PemConverter.GetDefaultEncoding(), 962, 'ΰ');
            this.state.ReadOnly = false;
            this.buffer = new byte[256];
            this.state.Capacity = -1;
        }

        /// <summary>
        /// The text is encoded with PemConverter.EncodeDefault, not with the stored encoding name,
        /// which is set only after the chained constructor runs.
        /// </summary>
        internal ByteBuffer(string text) : this(PemConverter.EncodeDefault(text))
        {
        }

        internal ByteBuffer(byte[] data) : this(data, 0, data.Length)
        {
        }

        /// <summary>
        /// The buffer is still null when Assign runs, so Assign always takes the SafeSubArray
        /// branch here.
        /// </summary>
        internal ByteBuffer(byte[] data, int offset, int count)
        {
            this.encodingName = RegexMatcher.R<Encoding>(PemConverter.GetDefaultEncoding(), 72, ':');
            this.state.ReadOnly = false;
            this.state.Capacity = -1;
            this.Assign(data, offset, count);
        }

        /// <summary>
        /// Records the capacity so that Reset can return to an array of this size. For example,
        /// with capacity 16, appending 20 bytes grows the array to 25; Reset then allocates a new
        /// 16-byte array.
        /// </summary>
        internal ByteBuffer(int capacity)
        {
            this.encodingName = RegexMatcher.R<Encoding>(PemConverter.GetDefaultEncoding(), 460, 'ƾ');
            this.state.ReadOnly = false;
            this.buffer = new byte[capacity];
            this.state.Capacity = capacity;
        }

        /// <summary>
        /// Affects only later encoding and decoding, and bytes already stored are left as they are.
        /// Returns this so calls can be chained.
        /// </summary>
        internal ByteBuffer SetEncodingName(string name)
        {
            this.encodingName = name;
            return this;
        }

        internal void Reset()
        {
            this.length = 0;
            // Reset keeps the current array unless Capacity holds a capacity other than -1 that differs
            // from the array's size; only then is a fresh array of that size made. The length is
            // cleared either way, but the old bytes stay in place.
            if (this.state.Capacity != -1 && this.buffer.Length != this.state.Capacity)
            {
                this.buffer = new byte[this.state.Capacity];
            }
        }

        /// <summary>
        /// The current array is reused only when it is strictly longer than count. For example,
        /// with a 256-byte array and count 256, a new array comes from SafeSubArray. Either way the
        /// length becomes count.
        /// </summary>
        internal ByteBuffer Assign(byte[] data, int offset, int count)
        {
            if (this.buffer != null && this.buffer.Length > count)
            {
                ByteHelper.CopyArray(data, offset, this.buffer, 0, count);
            }
            else
            {
                this.buffer = PemConverter.SafeSubArray(data, offset, count);
            }
            this.length = count;
            return this;
        }

        internal ByteBuffer AssignCount(byte[] data, int count)
        {
            return this.Assign(data, 0, count);
        }

        internal ByteBuffer AssignAll(byte[] data)
        {
            return this.AssignCount(data, data.Length);
        }

        internal ByteBuffer AssignString(string text)
        {
            return this.AssignAll(PemConverter.EncodeWithName(text, this.encodingName));
        }

        /// <summary>
        /// When the buffer is empty this replaces the content, which may also replace the array;
        /// otherwise it appends.
        /// </summary>
        internal ByteBuffer AssignOrAppend(byte[] data)
        {
            return (this.length == 0) ? this.AssignAll(data) : this.AppendBytes(data);
        }

        internal ByteBuffer AssignOrAppendRange(byte[] data, int start, int end)
        {
            // The third argument is an end index for AppendRange but a count for Assign, so Assign
            // is given end - start.
            return (this.length == 0) ? this.Assign(data, start, end - start) : this.AppendRange(data, start, end);
        }

        /// <summary>
        /// Appends a copy taken with ToArray, so appending a buffer to itself reads a fixed
        /// snapshot.
        /// </summary>
        internal ByteBuffer AppendBuffer(ByteBuffer other)
        {
            this.AppendBytes(other.ToArray());
            return this;
        }

        internal ByteBuffer AppendString(string text)
        {
            return this.AppendBytes(PemConverter.EncodeWithName(text, this.encodingName));
        }

        internal ByteBuffer AppendBytes(byte[] data)
        {
            return this.AppendRange(data, 0, data.Length);
        }

        /// <summary>
        /// end is exclusive and the count is end - start. Null data is ignored and leaves the
        /// buffer unchanged.
        /// </summary>
        internal ByteBuffer AppendRange(byte[] data, int start, int end)
        {
            if (data != null)
            {
                int num = end - start;
                this.EnsureCapacity(num);
                ByteHelper.CopyArray(data, start, this.buffer, this.length, num);
                this.length += num;
            }
            return this;
        }

        /// <summary>
        /// The number of bytes appended is whatever IntToMinimalBytes returns. AppendIntPair lets
        /// the caller fix the size, and AppendLong always passes 8.
        /// </summary>
        internal ByteBuffer AppendInt(int value)
        {
            return this.AppendBytes(PemConverter.IntToMinimalBytes(value));
        }

        internal ByteBuffer AppendIntPair(int value, int size)
        {
            return this.AppendBytes(PemConverter.IntToBigEndianBytes(value, size));
        }

        internal ByteBuffer AppendLong(long value)
        {
            return this.AppendBytes(PemConverter.LongToBigEndianBytes(value, 8));
        }

        internal ByteBuffer AppendByte(byte value)
        {
            this.EnsureCapacity(1);
            // Post-increment writes at the old length and then counts the byte.
            this.buffer[this.length++] = value;
            return this;
        }

        /// <summary>
        /// Shifts the tail left over the gap. For example, with length 10, RemoveRange(2, 5) copies
        /// bytes 5..9 to 2..6 and the length becomes 7. Ranges that are out of bounds or empty
        /// (start &gt;= end) are silently ignored.
        /// </summary>
        internal ByteBuffer RemoveRange(int start, int end)
        {
            if (0 <= start && start < end && end <= this.length)
            {
                ByteHelper.CopyArray(this.buffer, end, this.buffer, start, this.length - end);
                this.length -= (end - start);
            }
            return this;
        }

        internal ByteBuffer RemoveFrom(int start)
        {
            return this.RemoveRange(start, this.length);
        }

        /// <summary>
        /// Only the first start is checked against the length. An empty search pattern makes
        /// FindForward return -1, so nothing happens.
        /// </summary>
        internal ByteBuffer ReplaceFrom(byte[] search, byte[] replacement, int start)
        {
            if (0 <= start && start < this.length)
            {
                while (true)
                {
                    int num = this.FindFrom(search, start);
                    if (num == -1)
                    {
                        break;
                    }
                    // Trace for content "aXb", search "X", replacement "YY": num=1, num2=2,
                    // num3=3, num4=1. The tail byte moves from 2 to 3, YY is written at 1 and the
                    // length becomes 4, giving "aYYb".
                    int num2 = num + search.Length;
                    int num3 = num + replacement.Length;
                    int num4 = num3 - num2;
                    // When the replacement is shorter, num4 is negative, the requested size is
                    // below the array size, and no growth happens.
                    this.EnsureCapacity(num4);
                    ByteHelper.CopyArray(this.buffer, num2, this.buffer, num3, this.length - num2);
                    ByteHelper.CopyArray(replacement, 0, this.buffer, num, replacement.Length);
                    // Searching resumes after the inserted bytes, so the replacement itself is
                    // never rescanned.
                    start = num + replacement.Length;
                    this.length += num4;
                }
            }
            return this;
        }

        internal ByteBuffer ReplaceAll(byte[] search, byte[] replacement)
        {
            return this.ReplaceFrom(search, replacement, 0);
        }

        /// <summary>
        /// Grows to the needed size plus a quarter. For example, length 256 plus 1 extra gives 257,
        /// and the new array is 257 + 64 = 321. Only the first length bytes are copied.
        /// </summary>
        private void EnsureCapacity(int extra)
        {
            int newLength = this.length + extra;
            if (this.buffer.Length < newLength)
            {
                byte[] array = new byte[newLength + newLength / 4];
                ByteHelper.CopyArray(this.buffer, 0, array, 0, this.length);
                this.buffer = array;
                if (this.state.ReadOnly)
                {
                    CompressionEncoder.CollectMemory(774, 816);
                }
            }
        }

        /// <summary>
        /// Stops at the first mismatch. An empty prefix always matches.
        /// </summary>
        internal static bool StartsWith(byte[] data, byte[] prefix)
        {
            if (data.Length < prefix.Length)
            {
                return false;
            }
            int num = 0;
            while (num < prefix.Length && data[num] == prefix[num])
            {
                num++;
            }
            return num == prefix.Length;
        }

        internal static bool EndsWith(byte[] data, byte[] suffix)
        {
            if (data.Length < suffix.Length)
            {
                return false;
            }
            // num counts from 1 backward from both ends. It passes suffix.Length only if every
            // suffix byte matched, so an empty suffix returns true.
            int num = 1;
            while (num <= suffix.Length && data[data.Length - num] == suffix[suffix.Length - num])
            {
                num++;
            }
            return num > suffix.Length;
        }

        internal static int IndexOf(byte[] data, byte[] pattern, int start)
        {
            return ByteBuffer.FindForward(data, pattern, start, data.Length);
        }

        /// <summary>
        /// end is exclusive. num is one past the last index where the pattern still fits; for
        /// example, with end 5 and a 2-byte pattern, i runs up to 3. An empty pattern or a pattern
        /// longer than the range gives -1, and start is not checked.
        /// </summary>
        internal static int FindForward(byte[] data, byte[] pattern, int start, int end)
        {
            int num = end - pattern.Length + 1;
            if (pattern.Length == 0 || num < 0)
            {
                return -1;
            }
            byte b = pattern[0];
            for (int i = start; i < num; i++)
            {
                if (data[i] == b)
                {
                    int num2 = 1;
                    while (num2 < pattern.Length && data[i + num2] == pattern[num2])
                    {
                        num2++;
                    }
                    if (num2 == pattern.Length)
                    {
                        return i;
                    }
                }
            }
            return -1;
        }

        internal static int FindIndex(byte[] data, byte[] pattern)
        {
            return ByteBuffer.FindForward(data, pattern, 0, data.Length);
        }

        /// <summary>
        /// Bounded by length, so leftover bytes past the content are never matched.
        /// </summary>
        internal int FindFrom(byte[] pattern, int start)
        {
            return ByteBuffer.FindForward(this.buffer, pattern, start, this.length);
        }

        /// <summary>
        /// Unlike FindFrom, end is not limited to length.
        /// </summary>
        internal int FindRange(byte[] pattern, int start, int end)
        {
            return ByteBuffer.FindForward(this.buffer, pattern, start, end);
        }

        internal int Find(byte[] pattern)
        {
            return ByteBuffer.FindForward(this.buffer, pattern, 0, this.length);
        }

        /// <summary>
        /// start is the last index a match may occupy and is moved back to the last valid match
        /// start. For example, with start 5 and a 3-byte pattern, the first candidate is 3. stop is
        /// exclusive, so -1 scans down to index 0.
        /// </summary>
        internal static int FindLast(byte[] data, byte[] pattern, int start, int stop)
        {
            start -= pattern.Length - 1;
            if (start < 0)
            {
                return -1;
            }
            byte b = pattern[0];
            for (int i = start; i > stop; i--)
            {
                if (data[i] == b)
                {
                    int num = 1;
                    while (num < pattern.Length && data[i + num] == pattern[num])
                    {
                        num++;
                    }
                    if (num == pattern.Length)
                    {
                        return i;
                    }
                }
            }
            return -1;
        }

        internal static int FindLastIndex(byte[] data, byte[] pattern)
        {
            return ByteBuffer.FindLast(data, pattern, data.Length - 1, -1);
        }

        /// <summary>
        /// start is not limited to length, so matches can reach into leftover bytes.
        /// </summary>
        internal int FindLastFrom(byte[] pattern, int start)
        {
            return ByteBuffer.FindLast(this.buffer, pattern, start, -1);
        }

        internal int FindLastOf(byte[] pattern)
        {
            return ByteBuffer.FindLast(this.buffer, pattern, this.length - 1, -1);
        }

        /// <summary>
        /// Indexes the array directly and is not checked against length.
        /// </summary>
        internal byte ByteAt(int index)
        {
            return this.buffer[index];
        }

        /// <summary>
        /// Returns a fresh array of exactly length bytes.
        /// </summary>
        internal byte[] ToArray()
        {
            byte[] array = new byte[this.length];
            ByteHelper.CopyArray(this.buffer, 0, array, 0, this.length);
            return array;
        }

        /// <summary>
        /// end is exclusive.
        /// </summary>
        internal byte[] CopyRange(int start, int end)
        {
            byte[] array = new byte[end - start];
            ByteHelper.CopyArray(this.buffer, start, array, 0, end - start);
            return array;
        }

        internal byte[] CopyFrom(int start)
        {
            return this.CopyRange(start, this.length);
        }

        internal int GetLength()
        {
            return this.length;
        }

        /// <summary>
        /// Returns the live array, which may be longer than length. A later Assign or growth can
        /// replace it, which leaves this reference detached.
        /// </summary>
        internal byte[] GetBuffer()
        {
            return this.buffer;
        }

        internal static bool ContentEquals(byte[] first, byte[] second)
        {
            // Two null arrays also compare as unequal.
            if (first == null || second == null || first.Length != second.Length)
            {
                return false;
            }
            for (int i = 0; i < first.Length; i++)
            {
                if (first[i] != second[i])
                {
                    return false;
                }
            }
            return true;
        }

        internal static bool RangeEquals(byte[] first, int firstOffset, byte[] second, int secondOffset, int count)
        {
            if (first == null || second == null)
            {
                return false;
            }
            if (firstOffset < 0)
            {
                firstOffset = 0;
            }
            if (secondOffset < 0)
            {
                secondOffset = 0;
            }
            // The offsets are clamped to 0 first. Each array must hold count bytes after its
            // offset before they are compared.
            if (first.Length - firstOffset < count || second.Length - secondOffset < count)
            {
                return false;
            }
            for (int i = 0; i < count; i++)
            {
                if (first[firstOffset + i] != second[secondOffset + i])
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Returns the index of the first candidate whose bytes equal data exactly. A null data
        /// array gives -1.
        /// </summary>
        internal static int IndexOfAny(byte[] data, byte[][] candidates)
        {
            for (int i = 0; i < candidates.Length; i++)
            {
                if (ByteBuffer.ContentEquals(data, candidates[i]))
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Decodes with PemConverter.DecodeRange and ignores the stored encoding name.
        /// </summary>
        public string ToText()
        {
            return PemConverter.DecodeRange(this.buffer, 0, this.length);
        }

        public string ToTextRange(int start, int end)
        {
            // end is exclusive and is converted to a count.
            return PemConverter.DecodeWithEncodingName(this.buffer, start, end - start, this.encodingName) as string;
        }

        public string ToTextAll()
        {
            return PemConverter.DecodeWithEncodingName(this.buffer, 0, this.length, this.encodingName);
        }
    }
}
