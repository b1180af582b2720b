/*
 * Keeps a growable byte buffer: the backing array in state.Data is often longer than the content,
 * and count marks how many leading bytes are valid. Assign methods replace the content, and Append
 * methods add to its end after EnsureCapacity grows the array by a quarter beyond what is needed.
 * RemoveRange and ReplaceFrom shift bytes in place. Instance searches pass the backing array to
 * the static helpers with count as the end bound. Text is converted using encodingName, except
 * that PopTrailingText holds back an incomplete trailing UTF-8 sequence so that data arriving in
 * pieces can be decoded a chunk at a time.
 */
namespace EltaFen
{
    using System;
    using System.Text;

    internal class ByteBuffer
    {
        /// <summary>
        /// Number of valid bytes at the front of state.Data; bytes past it are leftovers that
        /// nothing clears.
        /// </summary>
        private int count;
        /// <summary>
        /// Encoding name used by AssignText, AppendText, Decode and DecodeRange. PopTrailingText
        /// and ToText do not use it.
        /// </summary>
        private string encodingName;
        public static byte[] EmptyBytes = new byte[0];
        /// <summary>
        /// Equals -1 when there is no fixed size; otherwise Reset gives the backing array back this
        /// length.
        /// </summary>
        private int fixedSize;
        /// <summary>
        /// Holds the backing array Data and the IsFinal flag that EnsureCapacity checks after it
        /// grows the array.
        /// </summary>
        private BusContext.BufferState state;
        /// <summary>
        /// Bit patterns of UTF-8 lead bytes for sequences of two to six bytes. Entry k matches the
        /// lead byte of a (k+2)-byte sequence.
        /// </summary>
        private static byte[] LeadByteMasks = new byte[] { 0xc0, 0xe0, 240, 0xf8, 0xfc };

        /// <summary>
        /// Sets only the IsFinal flag and leaves fixedSize unchanged.
        /// </summary>
        public void SetFixedSize(bool value)
        {
            this.state.IsFinal = value;
        }

        public ByteBuffer()
        {
            this.encodingName = "utf-8";
            this.state.IsFinal = false;
            // Starts with 256 bytes of room.
            this.state.Data = new byte[0x100];
            this.fixedSize = -1;
        }

        public ByteBuffer(string text) : this(LogSettings.wn(text))
        {
        }

        public ByteBuffer(byte[] data) : this(data, 0, data.Length)
        {
        }

        public ByteBuffer(byte[] data, int offset, int length)
        {
            this.encodingName = "utf-8";
            this.state.IsFinal = false;
            this.state.Data = new byte[0x100];
            this.fixedSize = -1;
            this.Assign(data, offset, length);
        }

        public ByteBuffer(int size)
        {
            this.encodingName = "utf-8";
            this.state.IsFinal = false;
            this.state.Data = new byte[size];
            // Records the size so that Reset can shrink the array back to it after appends have
            // grown it.
            this.fixedSize = size;
        }

        public ByteBuffer WithEncoding(string encoding)
        {
            this.encodingName = encoding;
            return this;
        }

        public void Reset()
        {
            this.count = 0;
            // Clears only the count, so old bytes stay in the array. A buffer without a fixed size
            // keeps whatever array it has grown to.
            if ((this.fixedSize != -1) && (this.state.Data.Length != this.fixedSize))
            {
                this.state.Data = new byte[this.fixedSize];
            }
        }

        public ByteBuffer Assign(byte[] data, int offset, int length)
        {
            // The comparison is strict, so data exactly as long as the current array is copied
            // into a new array through SafeSlice. A new array is also made when the data is
            // longer.
            if (this.state.Data.Length > length)
            {
                Array.Copy(data, offset, this.state.Data, 0, length);
            }
            else
            {
                this.state.Data = SafeSlice(data, offset, length);
            }
            this.count = length;
            return this;
        }

        public ByteBuffer AssignCount(byte[] data, int length)
        {
            return this.Assign(data, 0, length);
        }

        public ByteBuffer Assign(byte[] data)
        {
            return this.AssignCount(data, data.Length);
        }

        public ByteBuffer AssignText(string text)
        {
            return this.Assign(LogSettings.EC(text, this.encodingName));
        }

        public ByteBuffer AssignOrAppend(byte[] data)
        {
            // Empty buffers take the data through Assign, which may adopt a fresh copy sized to
            // fit. Non-empty buffers append to what they hold.
            return (this.count == 0) ? this.Assign(data) : this.Append(data);
        }

        public ByteBuffer AssignOrAppendRange(byte[] data, int start, int end)
        {
            // The end is exclusive, so Assign receives the length end - start.
            return (this.count == 0) ? this.Assign(data, start, end - start) : this.AppendRange(data, start, end);
        }

        public ByteBuffer AppendBuffer(ByteBuffer other)
        {
            // ToArray takes a copy first, so appending a buffer to itself reads the old content
            // before any growth.
            this.Append(other.ToArray());
            return this;
        }

        public ByteBuffer AppendText(string text)
        {
            return this.Append(LogSettings.EC(text, this.encodingName));
        }

        public ByteBuffer Append(byte[] data)
        {
            return this.AppendRange(data, 0, data.Length);
        }

        public ByteBuffer AppendRange(byte[] data, int start, int end)
        {
            // Null data leaves the buffer unchanged. The end is exclusive.
            if (data != null)
            {
                int length = end - start;
                this.EnsureCapacity(length);
                Array.Copy(data, start, this.state.Data, this.count, length);
                this.count += length;
            }
            return this;
        }

        public ByteBuffer AppendByte(byte value)
        {
            this.EnsureCapacity(1);
            this.state.Data[this.count++] = value;
            return this;
        }

        public ByteBuffer RemoveRange(int start, int end)
        {
            // Invalid ranges are ignored silently. For example, with count 10, RemoveRange(2, 5)
            // moves bytes 5..9 down to index 2 and leaves count at 7.
            if ((0 <= start) && ((start < end) && (end <= this.count)))
            {
                Array.Copy(this.state.Data, end, this.state.Data, start, this.count - end);
                this.count -= end - start;
            }
            return this;
        }

        public ByteBuffer Truncate(int start)
        {
            // Keeps the first start bytes. If start is at or past count, nothing changes.
            return this.RemoveRange(start, this.count);
        }

        public ByteBuffer ReplaceFrom(byte[] pattern, byte[] replacement, int start)
        {
            // An empty buffer, or a start outside 0..count-1, leaves the content unchanged. An
            // empty pattern never matches, so the loop ends at once.
            if ((0 <= start) && (start < this.count))
            {
                while (true)
                {
                    int index = this.IndexOfFrom(pattern, start);
                    if (index == -1)
                    {
                        break;
                    }
                    int tail = index + pattern.Length;
                    int newTail = index + replacement.Length;
                    int delta = newTail - tail;
                    // A negative delta needs no room, so EnsureCapacity does nothing in that case.
                    // Array.Copy handles the overlapping tail shift in either direction.
                    this.EnsureCapacity(delta);
                    Array.Copy(this.state.Data, tail, this.state.Data, newTail, this.count - tail);
                    Array.Copy(replacement, 0, this.state.Data, index, replacement.Length);
                    // Searching resumes after the inserted replacement, so a replacement that
                    // contains the pattern is not scanned again. For "aXb" with X replaced by YY:
                    // index 1, tail 2, newTail 3, delta 1, b moves to index 3, and the result is
                    // "aYYb" with count 4.
                    start = index + replacement.Length;
                    this.count += delta;
                }
            }
            return this;
        }

        public ByteBuffer ReplaceAll(byte[] pattern, byte[] replacement)
        {
            return this.ReplaceFrom(pattern, replacement, 0);
        }

        private void EnsureCapacity(int extra)
        {
            // Example: count 200 and extra 100 on a 256-byte array gives required 300, so a new
            // 375-byte array is made and the 200 valid bytes are copied into it.
            int required = this.count + extra;
            if (this.state.Data.Length < required)
            {
                byte[] buffer = new byte[required + (required / 4)];
                Array.Copy(this.state.Data, 0, buffer, 0, this.count);
                this.state.Data = buffer;
                // This check comes after the new array is in place. When IsFinal is set,
                // ExceptionHelper.C is called.
                if (this.state.IsFinal)
                {
                    ExceptionHelper.C(306, 'ļ');
                }
            }
        }

        public static bool StartsWith(byte[] data, byte[] prefix)
        {
            if (data.Length < prefix.Length)
            {
                return false;
            }
            for (int i = 0; i < prefix.Length; i++)
            {
                if (data[i] != prefix[i])
                {
                    return false;
                }
            }
            return true;
        }

        public static bool EndsWith(byte[] data, byte[] suffix)
        {
            if (data.Length < suffix.Length)
            {
                return false;
            }
            // Walks from the last byte of each array backwards, suffix.Length steps.
            for (int i = 1; i <= suffix.Length; i++)
            {
                if (data[data.Length - i] != suffix[suffix.Length - i])
                {
                    return false;
                }
            }
            return true;
        }

        public static int IndexOf(byte[] data, byte[] pattern, int start)
        {
            return FindForward(data, pattern, start, data.Length);
        }

        public static int FindForward(byte[] data, byte[] pattern, int start, int end)
        {
            // The last start index where the whole pattern still fits before end, which is
            // exclusive. For end 5 and a 2-byte pattern the limit is 4, so the last candidate is i
            // = 3, covering bytes 3 and 4.
            int limit = (end - pattern.Length) + 1;
            if ((pattern.Length == 0) || (limit < 0))
            {
                return -1;
            }
            byte first = pattern[0];
            for (int i = start; i < limit; i++)
            {
                // Only positions whose first byte matches are compared further. A partial match
                // moves the scan on by one position.
                if (data[i] == first)
                {
                    int matched = 1;
                    while (matched < pattern.Length)
                    {
                        if (data[i + matched] != pattern[matched])
                        {
                            break;
                        }
                        matched++;
                    }
                    if (matched == pattern.Length)
                    {
                        return i;
                    }
                }
            }
            return -1;
        }

        public static int IndexOf(byte[] data, byte[] pattern)
        {
            return FindForward(data, pattern, 0, data.Length);
        }

        public int IndexOfFrom(byte[] pattern, int start)
        {
            // Bounded by count, so leftover bytes past the content are never matched.
            return FindForward(this.state.Data, pattern, start, this.count);
        }

        public int IndexOfRange(byte[] pattern, int start, int end)
        {
            return FindForward(this.state.Data, pattern, start, end);
        }

        public int IndexOf(byte[] pattern)
        {
            return FindForward(this.state.Data, pattern, 0, this.count);
        }

        public static int LastIndexOfRange(byte[] data, byte[] pattern, int start, int stop)
        {
            // Moves start back so that a match found there still ends at or before the original
            // start. For count 5 and a 2-byte pattern, 4 becomes 3. The search then runs down to
            // stop, which is exclusive.
            start -= pattern.Length - 1;
            if (start < 0)
            {
                return -1;
            }
            byte first = pattern[0];
            for (int i = start; i > stop; i--)
            {
                if (data[i] == first)
                {
                    int matched = 1;
                    while (matched < pattern.Length)
                    {
                        if (data[i + matched] != pattern[matched])
                        {
                            break;
                        }
                        matched++;
                    }
                    if (matched == pattern.Length)
                    {
                        return i;
                    }
                }
            }
            return -1;
        }

        public static int LastIndexOf(byte[] data, byte[] pattern)
        {
            return LastIndexOfRange(data, pattern, data.Length - 1, -1);
        }

        public int LastIndexOf(byte[] pattern, int start)
        {
            // Here start indexes the backing array directly and is not bounded by count.
            return LastIndexOfRange(this.state.Data, pattern, start, -1);
        }

        public int LastIndexOf(byte[] pattern)
        {
            return LastIndexOfRange(this.state.Data, pattern, this.count - 1, -1);
        }

        public byte ByteAt(int index)
        {
            return this.state.Data[index];
        }

        public byte[] ToArray()
        {
            byte[] buffer = new byte[this.count];
            Array.Copy(this.state.Data, 0, buffer, 0, this.count);
            return buffer;
        }

        public byte[] Slice(int start, int end)
        {
            byte[] buffer = new byte[end - start];
            Array.Copy(this.state.Data, start, buffer, 0, end - start);
            return buffer;
        }

        public byte[] SliceFrom(int start)
        {
            return this.Slice(start, this.count);
        }

        public int GetLength()
        {
            return this.count;
        }

        public byte[] GetBuffer()
        {
            // Returns the backing array itself rather than a copy. Only the first GetLength()
            // bytes are content, and later growth may replace this array.
            return this.state.Data;
        }

        public static bool ContentEquals(byte[] first, byte[] second)
        {
            // A null on either side gives false, even when both are null.
            if ((first == null) || ((second == null) || (first.Length != second.Length)))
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

        /// <summary>
        /// Negative offsets are clamped to 0. Each array must hold length bytes after its offset.
        /// </summary>
        public static bool RegionEquals(byte[] first, int firstOffset, byte[] second, int secondOffset, int length)
        {
            // Null arrays give false. A length of zero gives true when both offsets are within
            // their arrays.
            if ((first == null) || (second == null))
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
            if ((first.Length - firstOffset) < length || (second.Length - secondOffset) < length)
            {
                return false;
            }
            for (int i = 0; i < length; i++)
            {
                if (first[firstOffset + i] != second[secondOffset + i])
                {
                    return false;
                }
            }
            return true;
        }

        public static int IndexOfMatch(byte[] data, byte[][] candidates)
        {
            // Returns the index of the first candidate equal to the whole of data, or -1 when none
            // is equal.
            for (int i = 0; i < candidates.Length; i++)
            {
                if (ContentEquals(data, candidates[i]))
                {
                    return i;
                }
            }
            return -1;
        }

        public static byte[] SafeSlice(byte[] data, int offset, int length)
        {
            // For null data, the shared EmptyBytes array is returned instead of a new one.
            if (data == null)
            {
                return EmptyBytes;
            }
            if (offset < 0)
            {
                offset = 0;
            }
            else if (offset > data.Length)
            {
                offset = data.Length;
            }
            if (length < 0)
            {
                length = 0;
            }
            // Clamping means out-of-range requests never throw. For data of length 10, offset 8
            // with length 5 yields 2 bytes, and offset 12 becomes 10 and yields an empty array.
            if ((offset + length) > data.Length)
            {
                length = data.Length - offset;
            }
            return CopyRange(data, offset, length);
        }

        private static byte[] CopyRange(byte[] data, int offset, int length)
        {
            byte[] buffer = new byte[length];
            Array.Copy(data, offset, buffer, 0, length);
            return buffer;
        }

        public string PopTrailingText()
        {
            int offset = 0;
            int pending = 0;
            if (this.count == 0)
            {
                return "";
            }
            do
            {
                // Steps backwards from the last byte. Continuation bytes (10xxxxxx) match none of
                // the masks, so the scan moves past them.
                byte current = this.state.Data[(this.count - 1) - offset];
                if ((current & 0x80) == 0)
                {
                    // An ASCII byte ends the scan with pending 0, so the whole content is decoded.
                    break;
                }
                bool found = false;
                // Tries the widest mask first, so each lead byte is matched to its true sequence
                // length.
                for (int i = LeadByteMasks.Length; i > 0; i--)
                {
                    if ((current & LeadByteMasks[i - 1]) == LeadByteMasks[i - 1])
                    {
                        // Mask index i-1 means a sequence of i+1 bytes, which needs i continuation
                        // bytes. When offset equals i, the sequence is complete and nothing is
                        // held back; otherwise offset+1 bytes are kept. For a trailing E2 82, the
                        // scan reaches E2 at offset 1, matches i=2, and sets pending 2. For E2 82
                        // AC, offset 2 equals i, so pending is 0.
                        pending = ((i - offset) == 0) ? 0 : (offset + 1);
                        found = true;
                        break;
                    }
                }
                if (found)
                {
                    break;
                }
            }
            while (++offset < this.count);
            // Passes "utf-8" directly rather than encodingName.
            string text = LogSettings.e(this.state.Data, 0, this.count - pending, "utf-8");
            // Removes the decoded prefix and leaves the held-back bytes at the front for the next
            // chunk. If every byte is held back, RemoveRange sees an empty range and changes
            // nothing.
            this.RemoveRange(0, this.count - pending);
            return text;
        }

        public string ToText()
        {
            // Ignores encodingName and decodes the count valid bytes through
            // ConnectionBase.DecodeText. The `as` cast yields null if the result is not a string.
            return ConnectionBase.DecodeText<Encoding>(SystemHelpers.GetDefaultEncoding(718, 681), this.state.Data, 0, this.count, 645, '˞') as string;
        }

        public string DecodeRange(int start, int end)
        {
            // The end is exclusive.
            return LogSettings.e(this.state.Data, start, end - start, this.encodingName);
        }

        public string Decode()
        {
            return LogSettings.e(this.state.Data, 0, this.count, this.encodingName);
        }
    }
}
