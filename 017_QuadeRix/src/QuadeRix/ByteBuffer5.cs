/*
 * Keeps a growable byte array with a separate count of used bytes, and offers chained edits
 * (assign, append, remove, replace), byte-pattern searches and text conversion over it. Each edit
 * goes through Assign or through EnsureCapacity before copying, and all of them share the state
 * record's Data and Length, so bytes past Length are spare capacity, not content. Text methods
 * encode and decode with the Label set at construction or by SetEncoding. Static helpers compare
 * and search plain byte arrays, and the instance search methods apply them to Data bounded by
 * Length.
 */
using System.Text;

namespace QuadeRix
{
    internal sealed class ByteBuffer5
    {
        /// <summary>
        /// Holds the backing array (Data), the count of bytes in use (Length), the charset Label,
        /// the IsValid flag checked on growth, and Index, the array size ResetCapacity restores,
        /// where -1 means no size to restore.
        /// </summary>
        private SegmentBase.ElementBuffer state;

        /// <summary>
        /// The flag only matters in EnsureCapacity, where a true value adds a CollectMemory call
        /// after each reallocation.
        /// </summary>
        public void SetFixedSize(bool value)
        {
            state.IsValid = value;
        }

        /// <summary>
        /// Starts with 256 bytes of room and Index -1, so ResetCapacity keeps whatever array the
        /// buffer has grown to.
        /// </summary>
        internal ByteBuffer5()
        {
            state = new SegmentBase.ElementBuffer();
            state.Label = EncodingHelper2.GetEncodingName<Encoding>(EncodingHelper.CreateDefaultEncoding(), 1006, 917);
            state.IsValid = false;
            state.Data = new byte[256];
            state.Index = -1;
        }

        /// <summary>
        /// The text is encoded with EncodeDefault, not with a Label, and the chained constructor
        /// then sets its own Label.
        /// </summary>
        internal ByteBuffer5(string text) : this(EncodingHelper.EncodeDefault(text))
        {
        }

        internal ByteBuffer5(byte[] data) : this(data, 0, data.Length)
        {
        }

        /// <summary>
        /// Sets up the same default state as the parameterless constructor, then copies the given
        /// range in through Assign.
        /// </summary>
        internal ByteBuffer5(byte[] data, int offset, int count)
        {
            state = new SegmentBase.ElementBuffer();
            state.Label = EncodingHelper2.GetEncodingName<Encoding>(EncodingHelper.CreateDefaultEncoding(), 597, 558);
            state.IsValid = false;
            state.Data = new byte[256];
            state.Index = -1;
            Assign(data, offset, count);
        }

        /// <summary>
        /// Index records the requested capacity, so ResetCapacity can later put back an array of
        /// exactly this size after growth.
        /// </summary>
        internal ByteBuffer5(int capacity)
        {
            state = new SegmentBase.ElementBuffer();
            state.Label = EncodingHelper2.GetEncodingName<Encoding>(EncodingHelper.CreateDefaultEncoding(), 322, 313);
            state.IsValid = false;
            state.Data = new byte[capacity];
            state.Index = capacity;
        }

        /// <summary>
        /// Only changes how later text calls encode or decode; bytes already stored are not
        /// converted.
        /// </summary>
        internal ByteBuffer5 SetEncoding(string charset)
        {
            state.Label = charset;
            return this;
        }

        /// <summary>
        /// Empties the buffer, and for capacity-built buffers swaps in a fresh array of the
        /// original size once it has grown; e.g. built with 64 and grown to 100, it returns to 64.
        /// </summary>
        internal void ResetCapacity()
        {
            state.Length = 0;
            if (state.Index != -1 && state.Data.Length != state.Index)
            {
                state.Data = new byte[state.Index];
            }
        }

        /// <summary>
        /// The existing array is reused only when strictly larger than count; otherwise Data
        /// becomes an exact-size slice, so the next append has to grow it.
        /// </summary>
        internal ByteBuffer5 Assign(byte[] data, int offset, int count)
        {
            if (state.Data.Length > count)
            {
                UtilityHelpers.CopyArray(data, offset, state.Data, 0, count);
            }
            else
            {
                state.Data = EncodingHelper.SliceBytes(data, offset, count);
            }
            state.Length = count;
            return this;
        }

        internal ByteBuffer5 AssignPrefix(byte[] data, int count)
        {
            return Assign(data, 0, count);
        }

        internal ByteBuffer5 SetBytes(byte[] data)
        {
            return AssignPrefix(data, data.Length);
        }

        internal ByteBuffer5 SetText(string text)
        {
            return SetBytes(EncodingHelper.EncodeWithCharset(text, state.Label));
        }

        /// <summary>
        /// On an empty buffer this replaces the array as Assign does, reusing or slicing it,
        /// instead of growing it by appending.
        /// </summary>
        internal ByteBuffer5 SetOrAppend(byte[] data)
        {
            return state.Length == 0 ? SetBytes(data) : Append(data);
        }

        internal ByteBuffer5 SetOrAppendRange(byte[] data, int offset, int count)
        {
            // AppendRange takes an exclusive end, so the count is turned into offset + count here.
            return state.Length == 0 ? Assign(data, offset, count) : AppendRange(data, offset, offset + count);
        }

        internal ByteBuffer5 AppendBuffer(ByteBuffer5 other)
        {
            // ToArray takes a copy first, so appending a buffer to itself reads a stable snapshot.
            Append(other.ToArray());
            return this;
        }

        internal ByteBuffer5 AppendText(string text)
        {
            return Append(EncodingHelper.EncodeWithCharset(text, state.Label));
        }

        internal ByteBuffer5 Append(byte[] data)
        {
            return AppendRange(data, 0, data.Length);
        }

        /// <summary>
        /// The end is exclusive and a null array is ignored; the room is made first so the copy at
        /// Length never runs past the array.
        /// </summary>
        internal ByteBuffer5 AppendRange(byte[] data, int start, int end)
        {
            if (data != null)
            {
                int count = end - start;
                EnsureCapacity(count);
                UtilityHelpers.CopyArray(data, start, state.Data, state.Length, count);
                state.Length = state.Length + count;
            }
            return this;
        }

        internal ByteBuffer5 AppendInt32(int value)
        {
            return Append(EncodingHelper.EncodeIntMinimal(value));
        }

        internal ByteBuffer5 AppendPair(int value, int size)
        {
            return Append(EncodingHelper.EncodeIntBytes(value, size));
        }

        /// <summary>
        /// Always appends eight bytes, whatever the value's size.
        /// </summary>
        internal ByteBuffer5 AppendInt64(long value)
        {
            return Append(EncodingHelper.GetBigEndianBytes(value, 8));
        }

        internal ByteBuffer5 AppendByte(byte value)
        {
            // Reserves the room before writing, because the byte goes at the old Length, which may
            // equal the array size.
            EnsureCapacity(1);
            byte[] data = state.Data;
            int position = state.Length;
            state.Length = position + 1;
            data[position] = value;
            return this;
        }

        /// <summary>
        /// End is exclusive; invalid or empty ranges are silently ignored. For example, Length 10
        /// and range [2,5) copies the 5 tail bytes from 5 down to 2, leaving Length 7.
        /// </summary>
        internal ByteBuffer5 RemoveRange(int start, int end)
        {
            if (0 <= start && start < end && end <= state.Length)
            {
                UtilityHelpers.CopyArray(state.Data, end, state.Data, start, state.Length - end);
                state.Length = state.Length - (end - start);
            }
            return this;
        }

        internal ByteBuffer5 RemoveFrom(int start)
        {
            return RemoveRange(start, state.Length);
        }

        /// <summary>
        /// The start is only checked once, on entry. An empty search never matches, because
        /// SearchForward returns -1 for an empty pattern, so nothing is replaced.
        /// </summary>
        internal ByteBuffer5 ReplaceFrom(byte[] search, byte[] replacement, int start)
        {
            if (0 <= start && start < state.Length)
            {
                while (true)
                {
                    int found = FindFrom(search, start);
                    if (found == -1)
                    {
                        break;
                    }
                    int tail = found + search.Length;
                    int newTail = found + replacement.Length;
                    int delta = newTail - tail;
                    EnsureCapacity(delta);
                    // The tail is moved before the replacement is written, because a longer
                    // replacement would otherwise overwrite tail bytes. For "aXb", replacing "X"
                    // with "YY": found 1, tail 2, newTail 3, delta 1, so "b" moves to 3 and Length
                    // becomes 4.
                    UtilityHelpers.CopyArray(state.Data, tail, state.Data, newTail, state.Length - tail);
                    UtilityHelpers.CopyArray(replacement, 0, state.Data, found, replacement.Length);
                    // Scanning resumes after the inserted bytes, so a replacement that contains
                    // the search pattern is not matched again.
                    start = found + replacement.Length;
                    state.Length = state.Length + delta;
                }
            }
            return this;
        }

        internal ByteBuffer5 ReplaceAll(byte[] search, byte[] replacement)
        {
            return ReplaceFrom(search, replacement, 0);
        }

        /// <summary>
        /// A negative extra, as from a shrinking replace, never grows. Growth adds a quarter on
        /// top: Length 250 plus 10 extra in 256 bytes gives required 260 and a new array of 325.
        /// </summary>
        private void EnsureCapacity(int extra)
        {
            int required = state.Length + extra;
            if (state.Data.Length < required)
            {
                byte[] grown = new byte[required + required / 4];
                UtilityHelpers.CopyArray(state.Data, 0, grown, 0, state.Length);
                state.Data = grown;
                if (state.IsValid)
                {
                    FenreNix.CompressionEncoder.CollectMemory(39, (short)'l');
                }
            }
        }

        /// <summary>
        /// An empty prefix always matches.
        /// </summary>
        internal static bool StartsWith(byte[] data, byte[] prefix)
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

        internal static bool EndsWith(byte[] data, byte[] suffix)
        {
            if (data.Length < suffix.Length)
            {
                return false;
            }
            // Compares from the last byte backwards, with i counting positions from each array's
            // end.
            for (int i = 1; i <= suffix.Length; i++)
            {
                if (data[data.Length - i] != suffix[suffix.Length - i])
                {
                    return false;
                }
            }
            return true;
        }

        internal static int IndexOfFrom(byte[] data, byte[] pattern, int start)
        {
            return SearchForward(data, pattern, start, data.Length);
        }

        internal static int SearchForward(byte[] data, byte[] pattern, int start, int end)
        {
            // The limit keeps the whole pattern inside end; with end 10 and a 3-byte pattern,
            // limit is 8, so the last candidate is index 7, covering 7 to 9.
            int limit = end - pattern.Length + 1;
            if (pattern.Length == 0 || limit < 0)
            {
                return -1;
            }
            byte first = pattern[0];
            for (int i = start; i < limit; i++)
            {
                if (data[i] != first)
                {
                    continue;
                }
                int k = 1;
                while (k < pattern.Length && data[i + k] == pattern[k])
                {
                    k++;
                }
                if (k == pattern.Length)
                {
                    return i;
                }
            }
            return -1;
        }

        internal static int IndexOfBytes(byte[] data, byte[] pattern)
        {
            return SearchForward(data, pattern, 0, data.Length);
        }

        internal int FindFrom(byte[] pattern, int start)
        {
            return SearchForward(state.Data, pattern, start, state.Length);
        }

        internal int FindInRange(byte[] pattern, int start, int end)
        {
            // End is used as given, so it may run up to the array size rather than Length.
            return SearchForward(state.Data, pattern, start, end);
        }

        internal int FindInContent(byte[] pattern)
        {
            return SearchForward(state.Data, pattern, 0, state.Length);
        }

        internal static int SearchBackward(byte[] data, byte[] pattern, int start, int stop)
        {
            // Start names the last byte a match may end on, so it is moved back to the last
            // position where a match can begin; stop is exclusive, so -1 scans down to index 0.
            start = start - (pattern.Length - 1);
            if (start < 0)
            {
                return -1;
            }
            byte first = pattern[0];
            for (int i = start; i > stop; i--)
            {
                if (data[i] != first)
                {
                    continue;
                }
                int k = 1;
                while (k < pattern.Length && data[i + k] == pattern[k])
                {
                    k++;
                }
                if (k == pattern.Length)
                {
                    return i;
                }
            }
            return -1;
        }

        internal static int LastIndexOfBytes(byte[] data, byte[] pattern)
        {
            return SearchBackward(data, pattern, data.Length - 1, -1);
        }

        internal int LastIndexFrom(byte[] pattern, int start)
        {
            return SearchBackward(state.Data, pattern, start, -1);
        }

        internal int LastIndexOfContent(byte[] pattern)
        {
            return SearchBackward(state.Data, pattern, state.Length - 1, -1);
        }

        internal byte ByteAt(int index)
        {
            // Only the array's own bounds are checked, so indexes between Length and the array
            // size still return stored bytes.
            return state.Data[index];
        }

        internal byte[] ToArray()
        {
            byte[] result = new byte[state.Length];
            UtilityHelpers.CopyArray(state.Data, 0, result, 0, state.Length);
            return result;
        }

        /// <summary>
        /// End is exclusive, and the result is a copy.
        /// </summary>
        internal byte[] GetRange(int start, int end)
        {
            byte[] result = new byte[end - start];
            UtilityHelpers.CopyArray(state.Data, start, result, 0, end - start);
            return result;
        }

        internal byte[] GetFrom(int start)
        {
            return GetRange(start, state.Length);
        }

        internal int Length()
        {
            return state.Length;
        }

        internal byte[] GetBuffer()
        {
            // Returns the live backing array, usually longer than Length, and writes to it change
            // this buffer.
            return state.Data;
        }

        internal static bool ContentEquals(byte[] first, byte[] second)
        {
            // A null array always gives false, even when both are null.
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
            // Negative offsets are clamped to 0 rather than rejected, and a range that would run
            // past either array gives false.
            if (firstOffset < 0)
            {
                firstOffset = 0;
            }
            if (secondOffset < 0)
            {
                secondOffset = 0;
            }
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
        /// Matches whole arrays, not substrings, and returns the index of the first equal candidate
        /// or -1.
        /// </summary>
        internal static int IndexOfAny(byte[] data, byte[][] candidates)
        {
            for (int i = 0; i < candidates.Length; i++)
            {
                if (ContentEquals(data, candidates[i]))
                {
                    return i;
                }
            }
            return -1;
        }

        public string ToText()
        {
            // Unlike GetText and DecodeAll, this does not pass the Label to the decoder.
            return EncodingHelper.DecodeRangeText(state.Data, 0, state.Length);
        }

        public string GetText(int start, int end)
        {
            // End is exclusive and is turned into a count for the decoder.
            return EncodingHelper.DecodeTextWithCharset(state.Data, start, end - start, state.Label);
        }

        public string DecodeAll()
        {
            return EncodingHelper.DecodeTextWithCharset(state.Data, 0, state.Length, state.Label);
        }
    }
}
