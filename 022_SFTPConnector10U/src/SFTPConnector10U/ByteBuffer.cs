/*
 * Keeps a growable byte array whose used prefix, tracked in state.O, is the content. Callers fill
 * it with the Set methods, extend it with the Append methods, and edit it in place with
 * RemoveRange and ReplaceFrom; each of these returns the same instance so calls chain. All growth
 * goes through EnsureCapacity, which copies into a larger array. Searches and reads look only at
 * the first state.O bytes, static helpers run the same prefix, suffix, search and equality checks
 * on plain arrays, and text is converted through PemCodec with the encoding name held in state.e.
 */
using System.Security.Cryptography;

namespace SFTPConnector10U
{
    internal sealed class ByteBuffer
    {
        /// <summary>
        /// Backing storage, usually longer than the content, so only indices below state.O are
        /// meaningful; the array object is swapped out whenever it must grow.
        /// </summary>
        private byte[] buffer;
        private nsoftware.Sys.Internal.Public.Kerberos.W state;

        /// <summary>
        /// Starts empty with 256 bytes of room, state.R at -1 so Reset does not reallocate, and a
        /// default encoding name in state.e.
        /// </summary>
        internal ByteBuffer()
        {
            state = new nsoftware.Sys.Internal.Public.Kerberos.W();
            state.e = StringUtilities.ReadWebName(PemCodec.DefaultEncoding(), 'ƛ', 434);
            state.q = false;
            buffer = new byte[256];
            state.R = -1;
        }

        internal ByteBuffer(byte[] data)
            : this(data, 0, data.Length)
        {
        }

        /// <summary>
        /// Same setup as the parameterless constructor, then copies data[offset, offset + count) in
        /// as the whole content.
        /// </summary>
        internal ByteBuffer(byte[] data, int offset, int count)
        {
            state = new nsoftware.Sys.Internal.Public.Kerberos.W();
            state.e = StringUtilities.ReadWebName(PemCodec.DefaultEncoding(), 'ǹ', 464);
            state.q = false;
            buffer = new byte[256];
            state.R = -1;
            SetRange(data, offset, count);
        }

        /// <summary>
        /// Changes only the name later used by SetText, AppendText and GetEncodedText; bytes
        /// already stored are not re-encoded.
        /// </summary>
        internal ByteBuffer UseEncoding(string encodingName)
        {
            state.e = encodingName;
            return this;
        }

        /// <summary>
        /// Empties the content by zeroing the length while old bytes stay in the array; a new array
        /// is made only when state.R is not -1 and differs from the current capacity.
        /// </summary>
        internal void Reset()
        {
            state.O = 0;
            if (state.R != -1 && buffer.Length != state.R) {
                buffer = new byte[state.R];
            }
        }

        /// <summary>
        /// Replaces the content. An array strictly larger than count is reused by copying into it;
        /// otherwise PemCodec.Slice supplies a new one, e.g. count 256 on the initial 256-byte
        /// array takes the Slice path.
        /// </summary>
        internal ByteBuffer SetRange(byte[] data, int offset, int count)
        {
            if (buffer.Length > count) {
                NetworkHelpers.CopyArray(data, offset, buffer, 0, count);
            } else {
                buffer = PemCodec.Slice(data, offset, count);
            }
            state.O = count;
            return this as ByteBuffer;
        }

        internal ByteBuffer SetFirst(byte[] data, int count)
        {
            object obj = SetRange(data, 0, count);
            return obj as ByteBuffer;
        }

        internal ByteBuffer SetBytes(byte[] data)
        {
            object obj = SetFirst(data, data.Length);
            return obj as ByteBuffer;
        }

        internal ByteBuffer SetText(string text)
        {
            object obj = SetBytes(PemCodec.EncodeText(text, state.e));
            return obj as ByteBuffer;
        }

        /// <summary>
        /// An empty buffer is overwritten and a non-empty one extended, so data always ends up at
        /// the tail.
        /// </summary>
        internal ByteBuffer SetOrAppend(byte[] data)
        {
            object obj;
            if (state.O == 0) {
                obj = SetBytes(data);
            } else {
                obj = Append(data);
            }
            return obj as ByteBuffer;
        }

        internal ByteBuffer SetOrAppendRange(byte[] data, int offset, int count)
        {
            object obj;
            if (state.O == 0) {
                obj = SetRange(data, offset, count);
            } else {
                // AppendRange takes an exclusive end index rather than a count, hence offset +
                // count.
                obj = AppendRange(data, offset, offset + count);
            }
            return obj as ByteBuffer;
        }

        internal ByteBuffer AppendText(string text)
        {
            object obj = Append(PemCodec.EncodeText(text, state.e));
            return obj as ByteBuffer;
        }

        internal ByteBuffer Append(byte[] data)
        {
            object obj = AppendRange(data, 0, data.Length);
            return obj as ByteBuffer;
        }

        /// <summary>
        /// end is exclusive; a null data array leaves the content unchanged.
        /// </summary>
        internal ByteBuffer AppendRange(byte[] data, int start, int end)
        {
            if (data != null) {
                var num = end - start;
                EnsureCapacity(num);
                NetworkHelpers.CopyArray(data, start, buffer, state.O, num);
                state.O = state.O + num;
            }
            return this as ByteBuffer;
        }

        internal ByteBuffer AppendInt32(int value)
        {
            // The number of bytes added is whatever PemCodec.EncodeMinimalBytes yields for value,
            // not a fixed four.
            object obj = Append(PemCodec.EncodeMinimalBytes(value));
            return obj as ByteBuffer;
        }

        internal ByteBuffer AppendByte(byte value)
        {
            // Capacity is ensured before the length advances, so the write at the old length stays
            // in bounds.
            EnsureCapacity(1);
            var array = buffer;
            int o = state.O;
            state.O = state.O + 1;
            array[o] = value;
            return this as ByteBuffer;
        }

        internal ByteBuffer RemoveRange(int start, int end)
        {
            // Invalid or empty ranges are ignored. Otherwise the tail slides down over the range,
            // e.g. 10 bytes with start 2, end 5 moves bytes 5..9 to 2..6 and leaves length 7.
            if (0 <= start && start < end && end <= state.O) {
                NetworkHelpers.CopyArray(buffer, end, buffer, start, state.O - end);
                state.O = state.O - (end - start);
            }
            return this as ByteBuffer;
        }

        internal ByteBuffer RemoveFrom(int start)
        {
            object obj = RemoveRange(start, state.O);
            return obj as ByteBuffer;
        }

        internal ByteBuffer ReplaceFrom(byte[] oldValue, byte[] newValue, int start)
        {
            // Replaces each occurrence at or after start. An empty oldValue never matches because
            // IndexOfBytesFrom returns -1 for it, so the loop ends.
            if (0 <= start && start < state.O) {
                for (; ; ) {
                    int num = IndexOfFrom(oldValue, start);
                    if (num == -1) {
                        break;
                    }
                    int num2 = num + oldValue.Length;
                    int num3 = num + newValue.Length;
                    // Change in length; when negative, EnsureCapacity does nothing and the tail
                    // copy below shifts bytes left.
                    int num4 = num3 - num2;
                    EnsureCapacity(num4);
                    // The tail moves before newValue is written, so bytes after the match are not
                    // overwritten.
                    NetworkHelpers.CopyArray(buffer, num2, buffer, num3, state.O - num2);
                    NetworkHelpers.CopyArray(newValue, 0, buffer, num, newValue.Length);
                    // Searching resumes after the inserted bytes, so a newValue that contains
                    // oldValue is not matched again.
                    start = num + newValue.Length;
                    state.O = state.O + num4;
                }
            }
            return this as ByteBuffer;
        }

        internal ByteBuffer Replace(byte[] oldValue, byte[] newValue)
        {
            object obj = ReplaceFrom(oldValue, newValue, 0);
            return obj as ByteBuffer;
        }

        /// <summary>
        /// Grows to the needed size plus a quarter, e.g. length 250 needing 10 more gives a
        /// 325-byte array; only the used bytes are copied.
        /// </summary>
        private void EnsureCapacity(int extra)
        {
            int num = state.O + extra;
            if (buffer.Length >= num) {
                return;
            }
            byte[] array = new byte[num + num / 4];
            NetworkHelpers.CopyArray(buffer, 0, array, 0, state.O);
            buffer = array;
            if (state.q != false) {
                Guard.n(606, 549);
            }
        }

        internal static bool StartsWithBytes(byte[] data, byte[] prefix)
        {
            if (data.Length < prefix.Length) {
                return false;
            }
            for (int i = 0; i < prefix.Length; i++) {
                if (data[i] != prefix[i]) {
                    return false;
                }
            }
            return true;
        }

        internal static bool EndsWithBytes(byte[] data, byte[] suffix)
        {
            if (data.Length < suffix.Length) {
              return false;
            }
            // i counts back from the end, so data's last byte is compared with suffix's last byte
            // first.
            for (int i = 1; i <= suffix.Length; i++) {
                if (data[data.Length - i] != suffix[suffix.Length - i]) {
                    return false;
                }
            }
            return true;
        }

        internal static int IndexOfBytesFrom(byte[] data, byte[] pattern, int start, int end)
        {
            // num is one past the last index where a full match can begin, which keeps data[i +
            // num2] below end; e.g. end 10 and a 3-byte pattern checks starts up to 7. An empty
            // pattern returns -1.
            int num = (end - pattern.Length) + 1;
            if (pattern.Length == 0 || num < 0) {
                return -1;
            }
            byte b = pattern[0];
            int i = start;
            while (i < num) {
                if (data[i] == b) {
                    int num2 = 1;
                    while (num2 < pattern.Length && data[i + num2] == pattern[num2]) {
                        num2++;
                    }
                    if (num2 == pattern.Length) {
                        return i;
                    }
                }
                i++;
            }
            return -1;
        }

        internal static int IndexOfBytes(byte[] data, byte[] pattern)
        {
            int num = IndexOfBytesFrom(data, pattern, 0, data.Length);
            return num;
        }

        internal int IndexOfFrom(byte[] pattern, int start)
        {
            int num = IndexOfBytesFrom(buffer, pattern, start, state.O);
            return num;
        }

        internal int IndexOf(byte[] pattern)
        {
            int num = IndexOfBytesFrom(buffer, pattern, 0, state.O);
            return num;
        }

        internal static int LastIndexOfBytesFrom(byte[] data, byte[] pattern, int start, int stop)
        {
            // start arrives as the last index a match may cover and is moved back to the last
            // possible match start; stop is exclusive, so callers pass -1 to include index 0. E.g.
            // start 9 with a 3-byte pattern first checks index 7.
            start -= pattern.Length - 1;
            if (start < 0) {
                return -1;
            }
            byte b = pattern[0];
            int num = start;
            while (num > stop) {
                if (data[num] == b) {
                    int num2 = 1;
                    while (num2 < pattern.Length && data[num + num2] == pattern[num2]) {
                        num2++;
                    }
                    if (num2 == pattern.Length) {
                        return num;
                    }
                }
                num--;
            }
            return -1;
        }

        internal static int LastIndexOfBytes(byte[] data, byte[] pattern)
        {
            int num = LastIndexOfBytesFrom(data, pattern, data.Length - 1, -1);
            return num;
        }

        internal int LastIndexOf(byte[] pattern)
        {
            int num = LastIndexOfBytesFrom(buffer, pattern, state.O - 1, -1);
            return num;
        }

        /// <summary>
        /// Bounded by the array capacity, not by Length().
        /// </summary>
        internal byte ByteAt(int index)
        {
            byte b = buffer[index];
            return b;
        }

        /// <summary>
        /// Returns a fresh copy trimmed to the content length, unlike GetBuffer.
        /// </summary>
        internal byte[] ToArray()
        {
            object obj = new byte[state.O];
            NetworkHelpers.CopyArray(buffer, 0, obj as byte[], 0, state.O);
            return obj as byte[];
        }

        /// <summary>
        /// start inclusive, end exclusive; the result is a new array of end - start bytes.
        /// </summary>
        internal byte[] GetRange(int start, int end)
        {
            object obj = new byte[end - start];
            NetworkHelpers.CopyArray(buffer, start, obj as byte[], 0, end - start);
            return obj as byte[];
        }

        internal byte[] GetRangeFrom(int start)
        {
            object obj = GetRange(start, state.O);
            return obj as byte[];
        }

        internal int Length()
        {
            int num = state.O;
            return num;
        }

        /// <summary>
        /// Hands out the live backing array, generally longer than the content and replaced on
        /// growth, so pair it with Length() and do not hold it across appends.
        /// </summary>
        internal byte[] GetBuffer()
        {
            return buffer;
        }

        /// <summary>
        /// A null on either side counts as unequal, even when both are null.
        /// </summary>
        internal static bool ContentEquals(byte[] first, byte[] second)
        {
            if (first == null || second == null || first.Length != second.Length) {
                return false;
            }
            for (int i = 0; i < first.Length; i++) {
                if (first[i] != second[i]) {
                    return false;
                }
            }
            return true;
        }

        internal static bool RangeEquals(byte[] first, int firstOffset, byte[] second, int secondOffset, int count)
        {
            if (first == null || second == null) {
                return false;
            }
            // Negative offsets are clamped to 0 instead of rejected; a range running past either
            // array returns false.
            if (firstOffset < 0) {
                firstOffset = 0;
            }
            if (secondOffset < 0) {
                secondOffset = 0;
            }
            if (first.Length - firstOffset < count || second.Length - secondOffset < count) {
                return false;
            }
            for (int i = 0; i < count; i++) {
                if (first[firstOffset + i] != second[secondOffset + i]) {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Decodes only the used bytes, with PemCodec's default encoding rather than state.e.
        /// </summary>
        public string GetText()
        {
            object obj = PemCodec.DecodeWithDefaultEncoding(buffer, 0, state.O);
            return obj as string;
        }

        /// <summary>
        /// Uses the encoding name in state.e, the same one SetText and AppendText encode with.
        /// </summary>
        public string GetEncodedText()
        {
            object obj = PemCodec.DecodeWithCharset(buffer, 0, state.O, state.e);
            return obj as string;
        }
    }

}
