/*
 * Keeps a growable byte array whose first length bytes are the live content, with an encoding
 * argument kept in payload.w for text conversions. The Assign methods overwrite the content, the
 * Append methods add to the end, and RemoveRange and ReplaceFrom edit it in place. All of these go
 * through EnsureCapacity when more room is needed. The static search and compare helpers work on
 * any byte array, and the instance Find methods run them over the live bytes only. Most mutators
 * return the same instance, so calls can be chained.
 */
namespace EltaFen
{
    internal sealed class ByteBuffer2
    {
        /// <summary>
        /// Count of live bytes at the front of payload.T; bytes past it are leftovers from earlier
        /// content.
        /// </summary>
        private int length;
        /// <summary>
        /// Size that Reset restores the array to; -1 means Reset keeps whatever array is current.
        /// </summary>
        private int initialCapacity;
        /// <summary>
        /// When set, EnsureCapacity calls ExceptionHelper.C after growing.
        /// </summary>
        private bool fixedSize;
        private AtomFeedWriter3.PayloadHolder payload = new AtomFeedWriter3.PayloadHolder();

        public void SetFixedSize(bool e)
        {
            fixedSize = e;
        }

        internal ByteBuffer2()
        {
            payload.w = RssWriter.ReadWebName<System.Text.Encoding>(ByteConverter.GetOsMajorVersion(), '\u0325', 829);
            fixedSize = false;
            payload.T = new byte[256];
            initialCapacity = -1;
        }

        /// <summary>
        /// Chains through the byte[] constructor, so the array copy and length come from
        /// AssignRange.
        /// </summary>
        internal ByteBuffer2(string e) : this(ByteConverter.EncodeUtf8(e)) { }

        internal ByteBuffer2(byte[] e) : this(e, 0, e.Length) { }

        internal ByteBuffer2(byte[] e, int j, int l)
        {
            payload.w = RssWriter.ReadWebName<System.Text.Encoding>(ByteConverter.GetOsMajorVersion(), '\u02C4', 732);
            fixedSize = false;
            initialCapacity = -1;
            AssignRange(e, j, l);
        }

        internal ByteBuffer2(int e)
        {
            payload.w = RssWriter.ReadWebName<System.Text.Encoding>(ByteConverter.GetOsMajorVersion(), '\u02CF', 727);
            fixedSize = false;
            payload.T = new byte[e];
            initialCapacity = e;
        }

        /// <summary>
        /// Replaces the encoding argument later passed to AssignText, AppendText, GetTextRange and
        /// ToText.
        /// </summary>
        internal ByteBuffer2 WithEncoding(string e)
        {
            payload.w = e;
            return this;
        }

        /// <summary>
        /// Only the sized constructor sets initialCapacity, so only those instances drop a grown
        /// array on Reset; the others keep the larger array and just mark it empty.
        /// </summary>
        internal void Reset()
        {
            length = 0;

            if (initialCapacity == -1 || payload.T.Length == initialCapacity) return;

            payload.T = new byte[initialCapacity];
        }

        /// <summary>
        /// Reuses the current array when it is strictly longer than l and otherwise replaces it
        /// with a copied segment. Either way, any bytes past l are not cleared.
        /// </summary>
        internal ByteBuffer2 AssignRange(byte[] e, int j, int l)
        {
            if (payload.T != null && payload.T.Length > l)
            {
                ArrayCopier.w(e, j, payload.T, 0, l);
            }
            else
            {
                payload.T = ByteConverter.CopySegment(e, j, l);
            }
            length = l;
            return this;
        }

        internal ByteBuffer2 AssignBytes(byte[] e, int j)
        {
            return AssignRange(e, 0, j);
        }

        internal ByteBuffer2 AssignArray(byte[] e)
        {
            return AssignBytes(e, e.Length);
        }

        internal ByteBuffer2 AssignText(string e)
        {
            return AssignArray(ByteConverter.EncodeWithEncoding(e, payload.w));
        }

        internal ByteBuffer2 AssignOrAppend(byte[] e)
        {
            return length == 0 ? AssignArray(e) : AppendBytes(e);
        }

        /// <summary>
        /// AppendRange takes a start and an end index, so the offset j and count l become j and j +
        /// l; for j = 4 and l = 3 the bytes at 4, 5 and 6 are appended.
        /// </summary>
        internal ByteBuffer2 AssignOrAppendRange(byte[] e, int j, int l)
        {
            return length == 0 ? AssignRange(e, j, l) : AppendRange(e, j, j + l);
        }

        internal ByteBuffer2 AppendBuffer(ByteBuffer2 e)
        {
            AppendBytes(e.ToArray());
            return this;
        }

        internal ByteBuffer2 AppendText(string e)
        {
            return AppendBytes(ByteConverter.EncodeWithEncoding(e, payload.w));
        }

        internal ByteBuffer2 AppendBytes(byte[] e)
        {
            return AppendRange(e, 0, e.Length);
        }

        /// <summary>
        /// l is an exclusive end index, not a count, so j = 2 and l = 5 append three bytes. A null
        /// array is ignored.
        /// </summary>
        internal ByteBuffer2 AppendRange(byte[] e, int j, int l)
        {
            if (e != null)
            {
                int count = l - j;
                EnsureCapacity(count);
                ArrayCopier.w(e, j, payload.T, length, count);
                length += count;
            }
            return this;
        }

        internal ByteBuffer2 AppendInt32(int e)
        {
            return AppendBytes(ByteConverter.IntToMinimalBytes(e));
        }

        internal ByteBuffer2 AppendInt32Pair(int e, int j)
        {
            return AppendBytes(ByteConverter.IntToBytes(e, j));
        }

        internal ByteBuffer2 AppendInt64(long e)
        {
            return AppendBytes(ByteConverter.GetBytesOfSize(e, 8));
        }

        /// <summary>
        /// In the default unchecked context the cast keeps the bit pattern, so 0xFFFFFFFF arrives
        /// as -1.
        /// </summary>
        private ByteBuffer2 AppendUInt32(uint e)
        {
            return AppendBytes(ByteConverter.IntToMinimalBytes((int) e));
        }

        internal ByteBuffer2 AppendByte(byte e)
        {
            EnsureCapacity(1);
            payload.T[length++] = e;
            return this;
        }

        /// <summary>
        /// Removes the half-open range from e to j by shifting the tail left. With length 10,
        /// RemoveRange(2, 5) moves bytes 5 to 9 down to index 2 and leaves length 7. Empty or
        /// out-of-range requests change nothing.
        /// </summary>
        internal ByteBuffer2 RemoveRange(int e, int j)
        {
            if (0 <= e && e < j && j <= length)
            {
                ArrayCopier.w(payload.T, j, payload.T, e, length - j);
                length -= j - e;
            }
            return this;
        }

        internal ByteBuffer2 RemoveFrom(int e)
        {
            return RemoveRange(e, length);
        }

        /// <summary>
        /// Replaces every occurrence of e found at or after offset l.
        /// </summary>
        internal ByteBuffer2 ReplaceFrom(byte[] e, byte[] j, int l)
        {
            while (0 <= l && l < length)
            {
                int found = FindFrom(e, l);
                if (found == -1)
                {
                    break;
                }
                // Replacing two bytes with three at found = 4 gives oldEnd 6, newEnd 7 and delta
                // 1, so the tail shifts right by one before j is copied in.
                int oldEnd = found + e.Length;
                int newEnd = found + j.Length;
                int delta = newEnd - oldEnd;
                EnsureCapacity(delta);
                // The tail must move before j is written, or the copy of j would overwrite bytes
                // that have not been moved yet.
                ArrayCopier.w(payload.T, oldEnd, payload.T, newEnd, length - oldEnd);
                ArrayCopier.w(j, 0, payload.T, found, j.Length);
                // The search resumes after the inserted bytes, so an occurrence of e inside j is
                // not replaced again.
                l = found + j.Length;
                length += delta;
            }
            return this;
        }

        internal ByteBuffer2 ReplaceAll(byte[] e, byte[] j)
        {
            return ReplaceFrom(e, j, 0);
        }

        /// <summary>
        /// The new array gets a quarter more than needed. With length 250 and e = 10 it needs 260
        /// bytes and allocates 260 + 65 = 325, so repeated appends don't reallocate every time.
        /// </summary>
        private void EnsureCapacity(int e)
        {
            int j = length + e;
            if (payload.T.Length < j)
            {
                byte[] l = new byte[j + j / 4];
                ArrayCopier.w(payload.T, 0, l, 0, length);
                payload.T = l;
                if (fixedSize)
                {
                    ExceptionHelper.C(758, '\u02F8');
                }
            }
        }

        /// <summary>
        /// An empty j matches any array.
        /// </summary>
        internal static bool StartsWith(byte[] e, byte[] j)
        {
            if (e.Length < j.Length)
            {
                return false;
            }

            for (int l = 0; l < j.Length; l++)
            {
                if (e[l] != j[l])
                {
                    return false;
                }
            }
            return true;
        }

        internal static bool EndsWith(byte[] e, byte[] j)
        {
            if (e.Length < j.Length)
            {
                return false;
            }
            for (int l = 1; l <= j.Length; l++)
            {
                if (e[e.Length - l] != j[j.Length - l])
                {
                    return false;
                }
            }
            return true;
        }

        internal static int IndexOfFrom(byte[] e, byte[] j, int l)
        {
            return IndexOfRange(e, j, l, e.Length);
        }

        /// <summary>
        /// y is an exclusive end. z is one past the last start where j still fits: y = 10 with a
        /// 3-byte pattern gives z = 8, so the starts checked are l to 7.
        /// </summary>
        internal static int IndexOfRange(byte[] e, byte[] j, int l, int y)
        {
            int z = y - j.Length + 1;

            if (j.Length == 0 || z < 0)
            {
                return -1;
            }
            byte first = j[0];
            for (int ad = l; ad < z; ad++)
            {
                if (e[ad] == first)
                {
                    int ae;
                    // Extends the match from the second byte until it fails or the whole pattern
                    // has matched.
                    for (ae = 1; ae < j.Length && e[ad + ae] == j[ae]; ae++) { }

                    if (ae == j.Length)
                    {
                        return ad;
                    }
                }
            }
            return -1;
        }

        internal static int IndexOf(byte[] e, byte[] j)
        {
            return IndexOfRange(e, j, 0, e.Length);
        }

        internal int FindFrom(byte[] e, int j)
        {
            return IndexOfRange(payload.T, e, j, length);
        }

        internal int FindInRange(byte[] e, int j, int l)
        {
            return IndexOfRange(payload.T, e, j, l);
        }

        internal int Find(byte[] e)
        {
            return IndexOfRange(payload.T, e, 0, length);
        }

        /// <summary>
        /// l is the last index the match may reach and is moved back to the last possible start. y
        /// is an exclusive lower bound, so -1 lets index 0 be checked.
        /// </summary>
        internal static int LastIndexOfRange(byte[] e, byte[] j, int l, int y)
        {
            // For a 10-byte array searched from 9 with a 3-byte pattern, the starts checked are 7
            // down to 0.
            l -= j.Length - 1;
            if (l < 0)
            {
                return -1;
            }
            byte first = j[0];
            for (int ab = l; ab > y; ab--)
            {
                if (e[ab] == first)
                {
                    int ad;
                    for (ad = 1; ad < j.Length && e[ab + ad] == j[ad]; ad++) { }

                    if (ad == j.Length)
                    {
                        return ab;
                    }
                }
            }
            return -1;
        }

        internal static int LastIndexOf(byte[] e, byte[] j)
        {
            return LastIndexOfRange(e, j, e.Length - 1, -1);
        }

        /// <summary>
        /// The start index is not capped at length, so bytes past the live content can be searched.
        /// </summary>
        internal int FindLastFrom(byte[] e, int j)
        {
            return LastIndexOfRange(payload.T, e, j, -1);
        }

        internal int FindLast(byte[] e)
        {
            return LastIndexOfRange(payload.T, e, length - 1, -1);
        }

        internal byte GetByte(int e)
        {
            // Reads payload.T directly, so an index past length returns leftover bytes instead of
            // failing.
            return payload.T[e];
        }

        internal byte[] ToArray()
        {
            byte[] e = new byte[length];
            ArrayCopier.w(payload.T, 0, e, 0, length);
            return e;
        }

        /// <summary>
        /// e is inclusive and j is exclusive; the result is a new copy of j - e bytes.
        /// </summary>
        internal byte[] Slice(int e, int j)
        {
            byte[] l = new byte[j - e];
            ArrayCopier.w(payload.T, e, l, 0, j - e);
            return l;
        }

        internal byte[] SliceFrom(int e)
        {
            return Slice(e, length);
        }

        internal int GetLength()
        {
            int e = length;
            return e;
        }

        /// <summary>
        /// Returns the internal array itself; it may be longer than GetLength, and writes to it
        /// change this buffer.
        /// </summary>
        internal byte[] GetBuffer()
        {
            return payload.T;
        }

        /// <summary>
        /// Two nulls also compare as unequal.
        /// </summary>
        internal static bool ContentEquals(byte[] e, byte[] j)
        {
            if (e == null || j == null || e.Length != j.Length)
            {
                return false;
            }
            for (int l = 0; l < e.Length; l++)
            {
                if (e[l] != j[l])
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Negative offsets are clamped to zero. Each array must hold z bytes after its offset,
        /// and only those z bytes are compared.
        /// </summary>
        internal static bool RangeEquals(byte[] e, int j, byte[] l, int y, int z)
        {
            if (e == null || l == null)
            {
                return false;
            }
            if (j < 0)
            {
                j = 0;
            }
            if (y < 0)
            {
                y = 0;
            }
            if (e.Length - j < z || l.Length - y < z)
            {
                return false;
            }
            for (int ab = 0; ab < z; ab++)
            {
                if (e[j + ab] != l[y + ab])
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Each candidate must equal e as a whole array, not just contain it. Returns the index of
        /// the first match, or -1.
        /// </summary>
        internal static int IndexOfAny(byte[] e, byte[][] j)
        {
            for (int l = 0; l < j.Length; l++)
            {
                if (ContentEquals(e, j[l]))
                {
                    return l;
                }
            }
            return -1;
        }

        public string ToRawString()
        {
            // Uses ByteConverter's default decoding and ignores payload.w.
            return ByteConverter.DecodeDefault(payload.T, 0, length); // returning string
        }

        /// <summary>
        /// e is inclusive and j is exclusive, so the byte count passed is j - e.
        /// </summary>
        public string GetTextRange(int e, int j)
        {
            return ByteConverter.DecodeWithEncoding(payload.T, e, j - e, payload.w); // returning string
        }

        public string ToText()
        {
            return ByteConverter.DecodeWithEncoding(payload.T, 0, length, payload.w);
        }
    }
}
