/*
 * Keeps a growable byte sequence in an array whose used part is marked by state.length, and treats
 * the rest of the array as spare room. Most mutators return the same instance so calls can be
 * chained. Appends go through EnsureCapacity, which makes the array larger when needed. Search,
 * compare and slice helpers come as static methods on raw arrays plus instance versions tied to
 * the buffer and its length. Text goes in and out through the encoding name held in state.oid,
 * which starts as "utf-8", except ReadAndTrimText, which always decodes UTF-8 and keeps an
 * unfinished trailing character for the next call.
 */
using System;
using System.Text;
using MelmeTro;

namespace QuadeRix
{
    /// <summary>
    /// A queue for bytes.
    /// </summary>
    internal class ByteBuffer2
    {
        /// <summary>
        /// Shared zero-length array that SafeSubarray returns when it is given null data.
        /// </summary>
        public static byte[] EmptyBytes = new byte[0];

        /// <summary>
        /// Only the first state.length bytes are content; anything after that is capacity and may
        /// hold stale bytes.
        /// </summary>
        private byte[] buffer;
        /// <summary>
        /// -1 means no capacity was given to a constructor, so Reset keeps whatever array is
        /// current.
        /// </summary>
        private int initialSize;
        /// <summary>
        /// When true, EnsureCapacity still grows the array but also calls ErrorReporter.j after
        /// doing so.
        /// </summary>
        private bool fixedSize;
        /// <summary>
        /// Shared holder for the logical length (length) and the encoding name (oid) that the text
        /// methods read.
        /// </summary>
        private EncryptedContentInfo.OidContext state;

        public void SetFixedSize(bool value)
        {
            fixedSize = value;
        }

        /// <summary>
        /// Starts empty with a 256-byte array; initialSize stays -1, so Reset never reallocates for
        /// this instance.
        /// </summary>
        public ByteBuffer2()
        {
            state = new EncryptedContentInfo.OidContext();
            state.oid = "utf-8";
            fixedSize = false;
            buffer = new byte[256];
            initialSize = -1;
        }

        /// <summary>
        /// Converts the text with GetUtf8Bytes, which matches the "utf-8" encoding every
        /// constructor sets.
        /// </summary>
        public ByteBuffer2(string s) :
            this(FileUtils.GetUtf8Bytes(s))
        { }

        public ByteBuffer2(byte[] data) :
            this(data, 0, data.Length)
        {

        }

        /// <summary>
        /// Allocates the 256-byte default first, so SetContent can reuse it when count is under
        /// 256.
        /// </summary>
        public ByteBuffer2(byte[] data, int offset, int count)
        {
            state = new EncryptedContentInfo.OidContext();
            state.oid = "utf-8";
            fixedSize = false;
            buffer = new byte[256];
            initialSize = -1;
            SetContent(data, offset, count);
        }

        /// <summary>
        /// Remembers the capacity so that Reset can shrink back to it after appends have grown the
        /// array.
        /// </summary>
        public ByteBuffer2(int capacity)
        {
            state = new EncryptedContentInfo.OidContext();
            state.oid = "utf-8";
            fixedSize = false;
            buffer = new byte[capacity];
            initialSize = capacity;
        }

        /// <summary>
        /// Sets this buffer's encoding to be used for encoding/decoding.
        /// </summary>
        /// <param name="encoding"> charset to be used for encoding/decoding.</param>
        public ByteBuffer2 SetEncoding(string encoding)
        {
            // Only later text calls see the new name; bytes already stored are not re-encoded.
            this.state.oid = encoding;
            return this;
        }

        /// <summary>
        /// Clears the queue and frees the memory that was previously used.
        /// </summary>
        public void Reset()
        {
            // Setting the length to zero is enough to empty the buffer. A new array is made only
            // for capacity-built buffers that have grown, e.g. a capacity of 64 grown to 80 gets a
            // fresh 64-byte array.
            state.length = 0;
            if (initialSize != -1 && buffer.Length != initialSize)
                buffer = new byte[initialSize];
        }

        public ByteBuffer2 SetContent(byte[] data, int offset, int count)
        {
            // The current array is reused only when it is strictly larger than count. A 256-byte
            // array with a count of 300, or exactly 256, is replaced by a new array from
            // SafeSubarray.
            if (buffer.Length > count)
                ArrayUtil.A(data, offset, buffer, 0, count);
            else
                buffer = SafeSubarray(data, offset, count);
            state.length = count;
            return this;
        }

        public ByteBuffer2 Assign(byte[] data, int count)
        {
            return this.SetContent(data, 0, count);
        }

        public ByteBuffer2 SetText(string text)
        {
            return SetBytes(FileUtils.GetEncodedBytes(text, state.oid));
        }

        public ByteBuffer2 WriteOrAppend(byte[] data)
        {
            // An empty buffer takes the data through SetBytes, which may swap arrays; a non-empty
            // one extends its content.
            return state.length == 0 ? SetBytes(data) : Append(data);
        }

        public ByteBuffer2 WriteOrAppendRange(byte[] data, int offset, int count)
        {
            // The offset/count pair is turned into the start/end pair that AppendRange expects,
            // e.g. offset 4 and count 3 become 4..7.
            if (state.length == 0)
                return this.SetContent(data, offset, count);
            else
                return this.AppendRange(data, offset, offset + count);
        }

        public ByteBuffer2 AppendBuffer(ByteBuffer2 other)
        {
            // Passing other.ToArray() hands over a fresh copy, so appending a buffer to itself
            // reads a fixed snapshot.
            Append(other.ToArray());
            return this;
        }

        public ByteBuffer2 AppendText(string text)
        {
            return Append(FileUtils.GetEncodedBytes(text, state.oid));
        }

        public ByteBuffer2 SetBytes(byte[] data)
        {
            return this.Assign(data, data.Length);
        }

        public ByteBuffer2 Append(byte[] data)
        {
            return this.AppendRange(data, 0, data.Length);
        }

        /// <summary>
        /// end is exclusive, so the byte count is end - start. Null data is ignored and the buffer
        /// is returned unchanged.
        /// </summary>
        public ByteBuffer2 AppendRange(byte[] data, int start, int end)
        {
            if (data != null)
            {
                int count = end - start;
                EnsureCapacity(count);
                // Writes start at state.length, the first unused slot, and the length then grows
                // by count.
                ArrayUtil.A(data, start, buffer, state.length, count);
                state.length += count;
            }
            return this;
        }

        public ByteBuffer2 AppendByte(byte value)
        {
            EnsureCapacity(1);
            // The post-increment stores at the old length and then advances it; EnsureCapacity has
            // already made room for that slot.
            buffer[state.length++] = value;
            return this;
        }

        public ByteBuffer2 RemoveRange(int start, int end)
        {
            // Ranges that are empty, negative or past the length leave the buffer untouched. A
            // valid range shortens it by end - start, e.g. a length of 10 with (2,5) becomes 7.
            if (0 <= start && start < end && end <= state.length)
            {
                ArrayUtil.A(buffer, end, buffer, start, state.length - end);
                state.length -= end - start;
            }
            return this;
        }

        public ByteBuffer2 RemoveFrom(int start)
        {
            return this.RemoveRange(start, state.length);
        }

        public ByteBuffer2 ReplaceAll(byte[] search, byte[] replacement, int start)
        {
            // An empty search pattern makes IndexOfFrom return -1, so the loop ends at once.
            while (0 <= start && start < state.length)
            {
                int index = this.IndexOfFrom(search, start);
                if (index == -1)
                {
                    break;
                }
                int oldEnd = index + search.Length;
                int newEnd = index + replacement.Length;
                // For "aXb" with search "X" and replacement "YY": index 1, oldEnd 2, newEnd 3,
                // delta 1, and the length goes from 3 to 4.
                int delta = newEnd - oldEnd;
                // A negative delta, when the replacement is shorter, needs no room because
                // required is then below the current length.
                EnsureCapacity(delta);
                ArrayUtil.A(buffer, oldEnd, buffer, newEnd, state.length - oldEnd);
                ArrayUtil.A(replacement, 0, buffer, index, replacement.Length);
                // The scan resumes after the inserted bytes, so a replacement that contains the
                // search pattern is not matched again.
                start = index + replacement.Length;
                state.length += delta;
            }
            return this;
        }

        public ByteBuffer2 Replace(byte[] search, byte[] replacement)
        {
            return this.ReplaceAll(search, replacement, 0);
        }

        /// <summary>
        /// Grows to the required size plus a quarter, e.g. a length of 250 plus 10 extra needs 260,
        /// over 256, so the new array has 325 bytes.
        /// </summary>
        private void EnsureCapacity(int extra)
        {
            int required = state.length + extra;
            if (buffer.Length < required)
            {
                byte[] grown = new byte[required + required / 4];
                ArrayUtil.A(buffer, 0, grown, 0, state.length);
                buffer = grown;
                if (fixedSize)
                    ErrorReporter.j(957, '϶');
            }
        }

        /// <summary>
        /// An empty prefix matches any array and yields true.
        /// </summary>
        public static bool StartsWith(byte[] data, byte[] prefix)
        {
            if (data.Length < prefix.Length)
            {
                return false;
            }
            for (int i = 0; i < prefix.Length; i++)
                if (data[i] != prefix[i])
                {
                    return false;
                }
            return true;
        }

        public static bool EndsWith(byte[] data, byte[] suffix)
        {
            if (data.Length < suffix.Length)
            {
                return false;
            }
            // i counts back from the last byte of both arrays, so index Length - i pairs the ends
            // of data and suffix.
            for (int i = 1; i <= suffix.Length; i++)
                if (data[data.Length - i] != suffix[suffix.Length - i])
                {
                    return false;
                }
            return true;
        }

        public static int IndexOfBytesFrom(byte[] data, byte[] pattern, int start)
        {
            return SearchForward(data, pattern, start, data.Length);
        }

        /// <summary>
        /// end is exclusive. Only start positions below last let the whole pattern fit, e.g. end 10
        /// and pattern length 3 give last 8 and positions 0..7. An empty pattern always yields -1.
        /// </summary>
        public static int SearchForward(byte[] data, byte[] pattern, int start, int end)
        {
            int last = end - pattern.Length + 1;
            if (pattern.Length != 0 && last >= 0)
            {
                byte first = pattern[0];
                int pos = start;
                while (pos < last)
                {
                    if (data[pos] == first)
                    {
                        int k;
                        // The empty loop body just advances k while bytes agree; k reaching
                        // pattern.Length means every byte matched.
                        for (k = 1; k < pattern.Length && data[pos + k] == pattern[k]; k++)
                        {
                        }
                        if (k == pattern.Length)
                            return pos;
                    }
                    pos++;
                }
                return -1;
            }
            return -1;
        }

        public static int IndexOfBytes(byte[] data, byte[] pattern)
        {
            return SearchForward(data, pattern, 0, data.Length);
        }

        /// <summary>
        /// Looks for a byte string inside the queue.
        /// </summary>
        /// <param name="pattern"> The string to look for.</param>
        /// <param name="start"> The start position.</param>
        /// <returns>The position of the byte string.</returns>
        public int IndexOfFrom(byte[] pattern, int start)
        {
            // Bounding the search by state.length keeps stale capacity bytes out of the result.
            return SearchForward(buffer, pattern, start, state.length);
        }

        public int IndexOfInRange(byte[] pattern, int start, int end)
        {
            // The caller's end is used as given, with no limit by state.length.
            return SearchForward(buffer, pattern, start, end);
        }

        public int IndexOfFirst(byte[] pattern)
        {
            return SearchForward(buffer, pattern, 0, state.length);
        }

        public static int SearchBackward(byte[] data, byte[] pattern, int start, int stop)
        {
            // start is the last index a match may cover, so it is moved back to the latest
            // possible first byte, e.g. start 9 and pattern length 3 give 7. stop is an exclusive
            // lower bound, so -1 scans down to 0.
            start -= pattern.Length - 1;
            if (start < 0)
            {
                return -1;
            }
            else
            {
                byte first = pattern[0];
                for (int pos = start; pos > stop; pos--)
                {
                    if (data[pos] == first)
                    {
                        int k;
                        for (k = 1; k < pattern.Length && data[pos + k] == pattern[k]; k++)
                        {
                        }
                        if (k == pattern.Length)
                            return pos;
                    }
                }
                return -1;
            }
        }

        public static int LastIndexOfBytes(byte[] data, byte[] pattern)
        {
            // data.Length - 1 lets a match end on the last byte of the array.
            return SearchBackward(data, pattern, data.Length - 1, -1);
        }

        public int LastIndexOfFrom(byte[] pattern, int start)
        {
            // start is not limited by state.length.
            return SearchBackward(buffer, pattern, start, -1);
        }

        public int LastIndexOf(byte[] pattern)
        {
            return SearchBackward(buffer, pattern, state.length - 1, -1);
        }

        /// <summary>
        /// Returns a byte from the sequence.
        /// </summary>
        /// <param name="index">The position of the Byte to look at.</param>
        /// <returns>A byte from the sequence.</returns>
        public byte ByteAt(int index)
        {
            return buffer[index];
        }

        /// <summary>
        /// Returns an array of bytes from the queue.
        /// </summary>
        /// <returns>An array of bytes.</returns>
        public byte[] ToArray()
        {
            // The result has exactly the used length, so capacity bytes are not included.
            byte[] result = new byte[state.length];
            ArrayUtil.A(buffer, 0, result, 0, state.length);
            return result;
        }

        /// <summary>
        /// Returns an array of bytes from the queue, between the specified limits.
        /// </summary>
        /// <param name="start">The lower limit from which to take the data.</param>
        /// <param name="end">The upper limit from which to take the data.</param>
        /// <returns>An array of bytes.</returns>
        public byte[] GetRange(int start, int end)
        {
            // end is exclusive; the result holds end - start bytes.
            byte[] result = new byte[end - start];
            ArrayUtil.A(buffer, start, result, 0, end - start);
            return result;
        }

        public byte[] SliceFrom(int start)
        {
            return GetRange(start, state.length);
        }

        /// <summary>
        /// Returns the size of the queue.
        /// </summary>
        /// <returns>The size of the queue.</returns>
        public int GetLength()
        {
            return state.length;
        }

        /// <summary>
        /// Returns the queue as an array of bytes
        /// </summary>
        /// <returns> the queue as an array of bytes.</returns>
        public byte[] GetBuffer()
        {
            // Returns the backing array itself, which may be longer than GetLength. A later growth
            // swaps in a new array, and the reference returned here does not see it.
            return buffer;
        }

        public static bool ArraysEqual(byte[] first, byte[] second)
        {
            // A null on either side, even on both, counts as not equal.
            if (first != null && second != null && first.Length == second.Length)
            {
                for (int i = 0; i < first.Length; i++)
                    if (first[i] != second[i])
                    {
                        return false;
                    }
                return true;
            }
            return false;
        }

        public static bool RegionEquals(byte[] first, int firstOffset, byte[] second, int secondOffset, int count)
        {
            if (first == null || second == null)
            {
                return false;
            }
            else
            {
                if (firstOffset < 0)
                {
                    firstOffset = 0;
                }
                if (secondOffset < 0)
                {
                    secondOffset = 0;
                }
                // Both arrays must have at least count bytes remaining from their offsets.
                // Negative offsets are treated as 0.
                if (first.Length - firstOffset < count || second.Length - secondOffset < count)
                {
                    return false;
                }
                else
                {
                    for (int j = 0; j < count; j++)
                        if (first[firstOffset + j] != second[secondOffset + j])
                        {
                            return false;
                        }
                    return true;
                }
            }
        }

        public static int IndexOfAny(byte[] data, byte[][] candidates)
        {
            // Returns the position of the first candidate that equals data in full, or -1 when
            // none does, including when data is null.
            for (int i = 0; i < candidates.Length; i++)
                if (ArraysEqual(data, candidates[i]))
                {
                    return i;
                }
            return -1;
        }

        public static byte[] SafeSubarray(byte[] data, int offset, int count)
        {
            if (data == null)
            {
                return EmptyBytes;
            }
            // Out-of-range arguments are clamped rather than rejected, e.g. length 10, offset 8
            // and count 5 give a 2-byte copy.
            if (offset < 0)
            {
                offset = 0;
            }
            else if (offset > data.Length)
            {
                offset = data.Length;
            }
            if (count < 0)
            {
                count = 0;
            }
            if (offset + count > data.Length)
            {
                count = data.Length - offset;
            }
            return CopyRange(data, offset, count);
        }

        /// <summary>
        /// Does no checking of its own; SafeSubarray clamps the arguments before calling it.
        /// </summary>
        private static byte[] CopyRange(byte[] data, int offset, int count)
        {
            byte[] result = new byte[count];
            ArrayUtil.A(data, offset, result, 0, count);
            return result;
        }

        /// <summary>
        /// Returns the queue as a String.
        /// </summary>
        /// <returns>The queue as a String.</returns>
        public string ReadAndTrimText()
        {
            // trailing counts the UTF-8 continuation bytes seen at the end, and keep becomes the
            // number of bytes held back as an unfinished character.
            int trailing = 0;
            int keep = 0;
            if (state.length == 0)
            {
                return "";
            }
            do
            {
                byte b = buffer[state.length - 1 - trailing];
                // A byte with the high bit clear is a complete single-byte character, so nothing
                // needs to be held back.
                if ((b & 0x80) == 0)
                {
                    break;
                }
                bool found = false;
                // Masks are tried from widest to narrowest because a three-byte lead such as 0xE2
                // also passes the two-byte mask 192. k is the number of continuation bytes that
                // the lead announces.
                for (int k = Utf8LeadMasks.Length; k > 0; k--)
                    if ((b & Utf8LeadMasks[k - 1]) == Utf8LeadMasks[k - 1])
                    {
                        // The character is complete when trailing equals k. For a buffer ending E2
                        // 82, the lead wants 2 continuations but 1 follows, so keep is 2.
                        keep = k - trailing == 0 ? 0 : trailing + 1;
                        found = true;
                        break;
                    }
                if (found)
                {
                    break;
                }
                // If every byte is a continuation byte, the walk stops at the start of the buffer
                // with keep still 0.
                if (++trailing >= state.length)
                    break;
            } while (true);
            // Always decodes as UTF-8, whatever state.oid holds.
            string text = FileUtils.DecodeBytesChecked(buffer, 0, state.length - keep, "utf-8");
            // Only the held-back bytes remain, so the rest of the character can be appended later.
            // If keep equals the length, RemoveRange(0,0) changes nothing.
            this.RemoveRange(0, state.length - keep);
            return text;
        }

        public string DecodeText()
        {
            // Decodes the whole used content through an encoding obtained from ZipEntryWriter,
            // without using state.oid, and leaves the buffer unchanged.
            string text = MelmeTro.SellanexOps.WebStart.GetDecodedString<Encoding>(ZipEntryWriter.GetEncoding('S', '/'), buffer, 0, state.length, 140, 147);
            return text;
        }

        /// <summary>
        /// Returns a sub string of the queue.
        /// </summary>
        /// <param name="start">The start position to look at.</param>
        /// <param name="end">The end position to look at.</param>
        /// <returns> A sub string of the queue.</returns>
        public string ReadString(int start, int end)
        {
            // end is exclusive and is not limited by state.length; decoding uses state.oid.
            return FileUtils.DecodeBytesChecked(buffer, start, end - start, state.oid);
        }

        /// <summary>
        /// Returns the queue as a string.
        /// </summary>
        public string ReadText()
        {
            // Unlike ReadAndTrimText, this decodes with state.oid and leaves the content in place.
            return FileUtils.DecodeBytesChecked(buffer, 0, state.length, state.oid);
        }

        /// <summary>
        /// Lead-byte bit prefixes; the mask at index i marks a lead that is followed by i + 1
        /// continuation bytes.
        /// </summary>
        private static byte[] Utf8LeadMasks = new byte[] { 192, 224, 240, 248, 252 };
    }
}
