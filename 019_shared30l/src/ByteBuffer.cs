using System.Collections;

/// <summary>
/// A growable byte buffer with append, search and replace helpers.
///
/// </summary>
internal sealed class ByteBuffer
{
    /// <summary> 
    /// The buffer where the stream is storing its bytes
    /// 
    /// </summary>
    private byte[] buffer;

    /// <summary> 
    /// the number of valid bytes in the buffer
    /// 
    /// </summary>
    private int count;

    /// <summary> 
    /// the size the buffer is reset to, or -1 to keep the current buffer
    /// 
    /// </summary>
    private int capacity;

    /// <summary>
    /// set whether growing the buffer is reported
    /// 
    /// </summary>
    public void SetFixedSize(bool value)
    {
        fixedSize = value;
    }

    private string encodingName = InputBuffer.N(ArraySlicer.r(), 918, 975);

    /// <summary> 
    /// whether growing the buffer is reported
    /// 
    /// </summary>
    private bool fixedSize = false;

    internal ByteBuffer()
    {
        // A capacity of -1 means Reset keeps whatever array the buffer has grown to.
        this.buffer = new byte[256];
        this.capacity = -1;
    }

    /// <summary> Construct a stream directly from a string.
    /// 
    /// </summary>
    internal ByteBuffer(string text)
        : this(ArraySlicer.rU(text))
    {
    }

    /// <summary> Construct a stream from a byte[]
    /// 
    /// </summary>
    internal ByteBuffer(byte[] bytes)
        : this(bytes, 0, bytes.Length)
    {
    }

    /// <summary> initialize a stream with a copy of part of a byte[]
    /// 
    ///
    /// </summary>
    internal ByteBuffer(byte[] bytes, int offset, int length)
    {
        this.encodingName = InputBuffer.N(ArraySlicer.r(), 155, 194);
        this.fixedSize = false;
        this.capacity = -1;
        this.SetContent(bytes, offset, length);
    }

    /// <param name="size"> A count of the number of bytes to start the stream off with.
    /// </param>
    internal ByteBuffer(int size)
    {
        this.encodingName = InputBuffer.N(ArraySlicer.r(), 814, 887);
        this.fixedSize = false;
        this.buffer = new byte[size];
        // Reset returns the buffer to this starting size.
        this.capacity = size;
    }

    /// <param name="name"> the name of the character encoding, plugged into
    /// methods that need it.
    /// </param>
    internal ByteBuffer WithEncoding(string name)
    {
        // This returns the same instance so the call can be chained after construction, and it
        // affects later string appends and decoding.
        this.encodingName = name;
        return this;
    }

    /// <summary> Reset the stream to an empty state.
    /// 
    ///
    /// </summary>
    internal void Reset()
    {
        this.count = 0;
        // A capacity of -1 keeps the current array, however large it has grown. Otherwise the
        // array is reallocated at the configured size, which releases growth from earlier appends.
        if (this.capacity != -1 && (this.buffer.Length != this.capacity))
        {
            this.buffer = new byte[this.capacity];
        }
    }

    /// <param name="offset"> the place from which to start copying
    /// </param>
    /// <param name="length"> the number of bytes to copy
    /// </param>
    internal ByteBuffer SetContent(byte[] bytes, int offset, int length)
    {
        // The copy is taken through the first branch when the buffer is null or too small; a
        // length equal to the buffer length is also copied this way. Otherwise the existing buffer
        // is reused and any bytes beyond length are left in place but no longer counted.
        if (this.buffer == null || this.buffer.Length <= length)
        {
            this.buffer = ArraySlicer.m(bytes, offset, length);
        }
        else
        {
            BufferCopier.c(bytes, offset, this.buffer, 0, length);
        }
        // Setting the content replaces it rather than appending, so the count becomes exactly
        // length.
        this.count = length;
        return this;
    }

    /// <param name="bytes"> the bytes to copy.  They are copied to index 0.
    ///
    /// </param>
    /// <param name="length"> the number of bytes to copy.
    /// </param>
    internal ByteBuffer SetContent(byte[] bytes, int length)
    {
        var result = this.SetContent(bytes, 0, length);
        return result;
    }

    internal ByteBuffer Assign(byte[] bytes)
    {
        var result = this.SetContent(bytes, bytes.Length);
        return result;
    }

    /// <summary> Replace the contents of this stream with the encoded string.
    /// 
    /// </summary>
    internal ByteBuffer AssignString(string text)
    {
        var result = this.Assign(ArraySlicer.rl(text, this.encodingName));
        return result;
    }

    /// <summary> replace the contents of an empty stream, otherwise append to it
    /// 
    /// </summary>
    internal ByteBuffer Store(byte[] bytes)
    {
        // An empty buffer takes the array as its whole content; a non-empty one keeps its bytes
        // and appends.
        var result = this.count == 0
            ? this.Assign(bytes)
            : this.AppendBytes(bytes);
        return result;
    }
    
    internal ByteBuffer Place(byte[] bytes, int offset, int length)
    {
        // When the buffer is not empty, offset + length is passed to AppendRange, which treats it
        // as an exclusive end index.
        var result = this.count == 0
            ? this.SetContent(bytes, offset, length)
            : this.AppendRange(bytes, offset, offset + length);
        return result;
    }

    /// <summary> Append the bytes in <code>other</code> to me.
    /// 
    ///
    /// </summary>
    internal ByteBuffer AppendBuffer(ByteBuffer other)
    {
        this.AppendBytes(other.ToArray());
        return this;
    }

    /// <summary> Append the encoded string to the end of this stream.
    /// 
    /// </summary>
    internal ByteBuffer AppendString(string text)
    {
        var result = this.AppendBytes(ArraySlicer.rl(text, this.encodingName));
        return result;
    }

    /// <summary> write a byte[] to the end of this stream, this will be the bytes that
    /// will be returned from ToArray()
    /// 
    /// </summary>
    internal ByteBuffer AppendBytes(byte[] bytes)
    {
        var result = this.AppendRange(bytes, 0, bytes.Length);
        return result;
    }

    /// <summary> write the bytes of an array between offset and end to the end of
    /// this stream
    /// 
    /// </summary>
    internal ByteBuffer AppendRange(byte[] array, int offset, int end)
    {
        // A null array is ignored and leaves the buffer unchanged.
        if (array != null)
        {
            // The third argument is an exclusive end index, not a length. For example, an offset
            // of 2 and an end of 6 appends 4 bytes.
            int length = end - offset;
            EnsureCapacity(length);
            BufferCopier.c(array, offset, buffer, count, length);
            count += length;
        }
        return this;
    }

    /// <summary> write an integer to the stream
    /// 
    /// </summary>
    internal ByteBuffer AppendInt(int value)
    {
        var result = this.AppendBytes(ArraySlicer.q(value));
        return result;
    }


    internal ByteBuffer AppendEncodedInt(int value, int size)
    {
        var result = this.AppendBytes(ArraySlicer.s(value, size));
        return result;
    }

    /// <summary> write a long value to the stream
    /// 
    /// </summary>
    internal ByteBuffer AppendLong(long value)
    {
        var result = this.AppendBytes(ArraySlicer.rU(value, 8));
        return result;
    }

    /// <summary> write an 8 bit character to the array
    /// 
    /// </summary>
    internal ByteBuffer AppendByte(byte value)
    {
        EnsureCapacity(1);
        this.buffer[this.count++] = value;
        return this;
    }

    /// <summary> remove a range of bytes from the stream, and move the bytes after it
    /// down so that everything is the same.
    /// 
    /// </summary>
    internal ByteBuffer RemoveRange(int start, int end)
    {
        // An empty, reversed or out-of-range span is ignored and leaves the buffer unchanged.
        if ((0 <= start) && (start < end) && (end <= this.count))
        {
            // The bytes after the span are moved down over it, and only the count shrinks; the
            // array keeps its size.
            BufferCopier.c(this.buffer, end, this.buffer, start, this.count - end);
            this.count -= (end - start);
        }
        return this;
    }

    /// <summary> remove all of the bytes starting at this position.
    /// 
    /// </summary>
    internal ByteBuffer Truncate(int start)
    {
        var result = this.RemoveRange(start, this.count);
        return result;
    }

    /// <summary> Replace a byte sequence with another byte sequence.
    /// 
    /// This method can look real funny when a multi-byte character replaces
    /// an ASCII one.
    /// 
    ///
    /// </summary>
    internal ByteBuffer ReplaceFrom(byte[] pattern, byte[] replacement, int start)
    {
        // A negative start or one at or past the valid byte count does no replacement and returns
        // the buffer unchanged.
        while (start >= 0 && start < this.count)
        {
            int found = this.IndexOfFrom(pattern, start);
            // An empty pattern makes the search return -1, so it ends the loop instead of matching
            // at every position.
            if (found == -1)
            {
                break;
            }

            int tail = found + pattern.Length;
            int newTail = found + replacement.Length;
            // The change in length is the replacement length minus the pattern length. For
            // example, replacing 2 bytes with 5 gives a delta of 3, and replacing 5 bytes with 2
            // gives -3.
            int delta = newTail - tail;
            EnsureCapacity(delta);

            // Shift the tail before writing the replacement so the bytes after the match are not
            // overwritten; when the replacement is longer, delta is positive and the buffer has
            // already been grown to hold the longer result.
            BufferCopier.c(this.buffer, tail, this.buffer, newTail, this.count - tail);

            BufferCopier.c(replacement, 0, this.buffer, found, replacement.Length);
            // The search resumes after the inserted replacement, so a replacement that contains
            // the pattern is not matched again and the loop cannot run forever on it.
            start = found + replacement.Length;
            count += delta;
        }

        return this;
    }

    /// <summary> replace a byte sequence with another byte sequence.
    /// 
    /// 
    /// </summary>
    internal ByteBuffer Replace(byte[] pattern, byte[] replacement)
    {
        ByteBuffer result = this.ReplaceFrom(pattern, replacement, 0);
        return result;
    }

    /// <summary> this function ensures that at least a certain number of bytes
    /// from the current position are present in the stream.
    /// 
    /// </summary>
    private void EnsureCapacity(int extra)
    {
        int required = this.count + extra;
        // A zero or negative extra never grows the buffer.
        if (this.buffer.Length < required)
        {
            // Grow to the required size plus a quarter, so that repeated appends do not reallocate
            // on every call. For example, needing 400 bytes allocates 500.
            byte[] grown = new byte[required + required/4];
            // Only the first count bytes are valid, so only those are carried over to the new
            // array.
            BufferCopier.c(this.buffer, 0, grown, 0, this.count);
            this.buffer = grown;

            // The report is made after the buffer has grown, so the append that triggered it still
            // succeeds.
            if (this.fixedSize)
            {
                RestrictDirective.PumpOrCollect(324, 292);
            }
        }
    }

    /// <summary> does a given byte[] array start with the prefix
    /// 
    /// </summary>
    internal static bool StartsWith(byte[] data, byte[] prefix)
    {
        // A prefix longer than the data can never match; an empty prefix always matches.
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

    /// <summary> does a given byte[] array end with the suffix
    /// 
    /// </summary>
    internal static bool EndsWith(byte[] data, byte[] suffix)
    {
        if (data.Length < suffix.Length)
        {
            return false;
        }

        // The comparison walks backwards from the last byte of each array, with i counting
        // positions from the end.
        for (int i = 1; i <= suffix.Length; i++)
        {
            if (data[data.Length - i] != suffix[suffix.Length - i])
            {
                return false;
            }
        }

        return true;
    }

    /// <summary> find a pattern in an array of bytes
    /// 
    /// </summary>
    internal static int IndexOf(byte[] data, byte[] pattern, int start)
    {
        int result = ByteBuffer.FindIndex(data, pattern, start, data.Length);
        return result;
    }

    internal static int FindIndex(byte[] data, byte[] pattern, int start, int end)
    {
        // Last index at which a full match can still start. For example, an end of 10 and a
        // pattern of 3 bytes gives a limit of 8, so positions 0 to 7 are tried.
        int limit = end - pattern.Length + 1;
        // An empty pattern, or a range shorter than the pattern, never matches.
        if (pattern.Length == 0 || limit < 0)
        {
            return -1;
        }

        byte first = pattern[0];

        for (int i = start; i < limit; i++)
        {
            if (data[i] == first)
            {
                int j = 1;
                // Every position checked lies below end, because i is below limit.
                while (j < pattern.Length && data[i + j] == pattern[j])
                {
                    j++;
                }

                if (j == pattern.Length)
                {
                    return i;
                }
            }
        }

        return -1;
    }

    internal static int IndexOf(byte[] data, byte[] pattern)
    {
        int result = ByteBuffer.FindIndex(data, pattern, 0, data.Length);
        return result;
    }

    internal int IndexOfFrom(byte[] pattern, int start)
    {
        // The search is bounded by count, not by the buffer length, so stale bytes beyond the
        // valid data are never matched.
        int result = ByteBuffer.FindIndex(this.buffer, pattern, start, this.count);
        return result;
    }

    internal int IndexOfRange(byte[] pattern, int start, int end)
    {
        int result = ByteBuffer.FindIndex(this.buffer, pattern, start, end);
        return result;
    }

    internal int Find(byte[] pattern)
    {
        int result = ByteBuffer.FindIndex(this.buffer, pattern, 0, this.count);
        return result;
    }

    internal static int FindLast(byte[] data, byte[] pattern, int start, int stop)
    {
        // Move back so that a match starting at this index fits entirely before the original
        // start. For example, a start of 9 and a pattern of 3 bytes begins the search at 7.
        start -= pattern.Length - 1;

        if (start < 0)
        {
            return -1;
        }

        byte first = pattern[0];

        // The stop index itself is excluded, so a stop of -1 lets index 0 be tested.
        for (int i = start; i > stop; i--)
        {
            if (data[i] == first)
            {
                int j = 1;
                while (j < pattern.Length && data[i + j] == pattern[j])
                {
                    j++;
                }

                if (j == pattern.Length)
                {
                    return i;
                }
            }
        }

        return -1;
    }

    internal static int LastIndexOf(byte[] data, byte[] pattern)
    {
        int result = ByteBuffer.FindLast(data, pattern, data.Length - 1, -1);
        return result;
    }

    internal int LastIndexOfFrom(byte[] pattern, int start)
    {
        int result = ByteBuffer.FindLast(this.buffer, pattern, start, -1);
        return result;
    }

    internal int LastIndexOf(byte[] pattern)
    {
        // The search starts at the last valid byte rather than at the end of the raw buffer.
        int result = FindLast(this.buffer, pattern, this.count - 1, -1);
        return result;
    }

    /// <summary> retrieve the byte at the given location
    /// 
    /// </summary>
    internal byte GetByte(int index)
    {
        byte result = (this.buffer[index]);
        return result;
    }

    /// <summary> Return a new array containing the valid bytes of this stream.
    /// 
    /// </summary>
    internal byte[] ToArray()
    {
        // The result is a copy of exactly count bytes, so changing it does not affect the buffer.
        byte[] result = new byte[count];
        BufferCopier.c(buffer, 0, result, 0, count);
        return result;
    }

    /// <summary> Return a new array with the bytes between offset 'start' and
    /// offset 'end' NOTE: the last byte is NOT included.
    /// 
    /// </summary>
    internal byte[] GetRange(int start, int end)
    {
        // The end index is exclusive. For example, a start of 3 and an end of 7 returns 4 bytes.
        byte[] result = new byte[end - start];
        BufferCopier.c(this.buffer, start, result, 0, end - start);
        return result;
    }

    /// <summary> Return a new array with the bytes from offset 'start' to the end
    /// of the stream.
    /// 
    /// </summary>
    internal byte[] GetRangeFrom(int start)
    {
        byte[] result = this.GetRange(start, this.count);
        return result;
    }

    /// <summary> return the number of bytes in the stream
    /// 
    /// </summary>
    internal int CountBytes()
    {
        int result = count;
        return result;
    }

    /// <summary> return the raw buffer, this is not a copy!  the buffer may be longer
    /// than the stream
    /// 
    /// </summary>
    internal byte[] GetBuffer()
    {
        byte[] result = buffer;
        return result;
    }

    /// <summary> fast compare to see if two byte arrays are equal
    /// 
    /// </summary>
    internal static bool ContentEquals(byte[] first, byte[] second)
    {
        // Null arrays are never equal, not even to each other.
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

    /// <summary> compare a region of one byte[] array with a region of another
    /// 
    /// </summary>
    internal static bool RegionMatches(byte[] first, int firstOffset, byte[] second, int secondOffset, int length)
    {
        if (first == null || second == null)
        {
            return false;
        }

        // A negative offset is treated as the start of the array.
        if (firstOffset < 0)
        {
            firstOffset = 0;
        }

        if (secondOffset < 0)
        {
            secondOffset = 0;
        }

        // The arrays are only compared when at least length bytes remain after each offset.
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

    /// <summary> if the array is in this array of arrays then return the index
    /// otherwise return -1
    /// 
    /// </summary>
    internal static int IndexOfAny(byte[] value, byte[][] candidates)
    {
        int i = 0;
        for (; i < candidates.Length; i++)
        {
            if (ByteBuffer.ContentEquals(value, candidates[i]))
            {
                return i;
            }
        }

        // A value of -1 means no candidate had the same content.
        return - 1;
    }

    /// <summary> show a representation of the stream as a string.
    /// 
    /// </summary>
    public string ToText()
    {
        string result = ArraySlicer.G(buffer, 0, count);
        return result;
    }

    /// <param name="start"> starting index position to use when converting the bytes to a string
    /// </param>
    /// <param name="end"> ending index position to use when converting the bytes to a string
    /// ATTENTION: the byte at 'end' will NOT be part of the returned string
    /// </param>
    public string ToTextRange(int start, int end)
    {
        // Decoding uses the configured encoding, unlike ToText.
        string result = ArraySlicer.N(buffer, start, end - start, encodingName);
        return result;
    }

    /// <summary> show a representation of the stream as a string, decoded with the
    /// stream's encoding
    /// 
    /// </summary>
    public string ToEncodedText()
    {
        string result = ArraySlicer.N(buffer, 0, count, encodingName);
        return result;
    }

    internal static void AddCollection(ArrayList list, ICollection items, int first, int second)
    {
        list.AddRange(items);
    }
}
