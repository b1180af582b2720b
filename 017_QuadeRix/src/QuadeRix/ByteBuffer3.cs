/*
 * Holds a growable byte array whose first count bytes are the content. It offers set, append,
 * remove and replace operations that return the same instance, so calls can be chained. Appends
 * and replacements go through EnsureCapacity, which assigns a larger array when count plus the
 * extra bytes would not fit. Text is converted through TextCodec using the encoding name in
 * encodingContext.oid, which each constructor sets and WithEncoding overrides. Static helpers
 * search and compare plain byte arrays, and instance wrappers apply them to buffer, limited to
 * count.
 */
using System;
using System.Text;
namespace QuadeRix
{
  internal sealed class ByteBuffer3
  {
    /// <summary>
    /// Backing array: only indexes below count hold content, and the rest is spare capacity.
    /// GetInternalArray hands out this same array.
    /// </summary>
    private byte[] buffer;

    /// <summary>
    /// Number of bytes in use. Appends add to it and RemoveRange subtracts from it.
    /// </summary>
    private int count;

    /// <summary>
    /// Size that Reset returns to. A value of -1 means the array keeps whatever size it has grown
    /// to, and only the int constructor sets a real value.
    /// </summary>
    private int initialCapacity;

    /// <summary>
    /// When true, EnsureCapacity calls ErrorReporter.j each time it assigns a larger array.
    /// </summary>
    private bool traceEnabled;

    /// <summary>
    /// Its oid field is the encoding name passed to TextCodec by SetString, AppendString,
    /// GetStringRange and GetEncodedString. GetString does not use it.
    /// </summary>
    private EncryptedContentInfo.OidContext encodingContext;

    /// <summary>
    /// Starts with a 256-byte array and no reset capacity, so Reset only zeroes count.
    /// </summary>
    internal ByteBuffer3()
    {
      encodingContext = new EncryptedContentInfo.OidContext();
      encodingContext.oid = (EncodingHelper2.GetEncodingName<Encoding>(TextCodec.GetDefaultEncoding(), 433, 458) as String);
      traceEnabled = false;
      buffer = new Byte[256];
      initialCapacity = -1;
    }

    public void SetTraceEnabled(bool enabled)
    {
      traceEnabled = enabled;
    }

    /// <summary>
    /// The text is turned into bytes by TextCodec.EncodeDefault before the chained constructor sets
    /// encodingContext, so the oid name plays no part here.
    /// </summary>
    internal ByteBuffer3(String text)
      : this(TextCodec.EncodeDefault(text))
    {
    }

    internal ByteBuffer3(Byte[] data)
      : this(data, 0, data.Length)
    {
    }

    /// <summary>
    /// buffer is still null at this point, so WriteRange takes its else branch and assigns the
    /// TextCodec.SubBytes result as the array.
    /// </summary>
    internal ByteBuffer3(Byte[] data, int offset, int length)
    {
      encodingContext = new EncryptedContentInfo.OidContext();
      encodingContext.oid = (EncodingHelper2.GetEncodingName<Encoding>(TextCodec.GetDefaultEncoding(), 731, 672) as String);
      traceEnabled = false;
      initialCapacity = -1;
      WriteRange(data, offset, length);
    }

    internal ByteBuffer3(int capacity)
    {
      encodingContext = new EncryptedContentInfo.OidContext();
      encodingContext.oid = (EncodingHelper2.GetEncodingName<Encoding>(TextCodec.GetDefaultEncoding(), 870, 797) as String);
      traceEnabled = false;
      buffer = new Byte[capacity];
      initialCapacity = capacity;
    }

    internal ByteBuffer3 WithEncoding(String encoding)
    {
      this.encodingContext.oid = encoding;
      return this;
    }

    /// <summary>
    /// Content is dropped by zeroing count, and old bytes stay in the array. A new array is made
    /// only when a capacity was given and the size has since changed. For example, capacity 64
    /// grown to 100 gets a fresh 64-byte array.
    /// </summary>
    internal void Reset()
    {
      count = 0;
      if (initialCapacity == -1 || buffer.Length == initialCapacity)
      {
        return;
      }
      buffer = new Byte[initialCapacity];
    }

    /// <summary>
    /// Replaces the content with length bytes of data from offset. The existing array is reused
    /// only when it is strictly longer than length: with length 256 and a 256-byte array, the
    /// SubBytes result is assigned instead.
    /// </summary>
    internal ByteBuffer3 WriteRange(Byte[] data, int offset, int length)
    {
      if (buffer != null && buffer.Length > length)
      {
        ArrayUtil.A(data, offset, buffer, 0, length);
      }
      else
      {
        buffer = TextCodec.SubBytes(data, offset, length);
      }
      count = length;
      return this;
    }

    internal ByteBuffer3 SetBytes(Byte[] data, int length)
    {
      return WriteRange(data, 0, length);
    }

    internal ByteBuffer3 SetAll(Byte[] data)
    {
      return SetBytes(data, data.Length);
    }

    internal ByteBuffer3 SetString(String text)
    {
      return SetAll(TextCodec.EncodeWith(text, encodingContext.oid));
    }

    internal ByteBuffer3 SetOrAppend(Byte[] data)
    {
      if (count != 0)
      {
        return Append(data);
      }
      return SetAll(data);
    }

    /// <summary>
    /// end is exclusive here. WriteRange takes a length, hence end - start, while AppendRange takes
    /// the end index.
    /// </summary>
    internal ByteBuffer3 SetOrAppendRange(Byte[] data, int start, int end)
    {
      if (count != 0)
      {
        return AppendRange(data, start, end);
      }
      return WriteRange(data, start, end - start);
    }

    /// <summary>
    /// other's content is taken through ToArray as a separate array of its count bytes before
    /// Append runs.
    /// </summary>
    internal ByteBuffer3 AppendBuffer(ByteBuffer3 other)
    {
      Append(other.ToArray());
      return this;
    }

    internal ByteBuffer3 AppendString(String text)
    {
      return Append(TextCodec.EncodeWith(text, encodingContext.oid));
    }

    internal ByteBuffer3 Append(Byte[] data)
    {
      return AppendRange(data, 0, data.Length);
    }

    /// <summary>
    /// A null data is ignored and count stays the same. Room for end - start bytes is ensured
    /// before they are placed at index count. For example, start 2 and end 5 grow count by 3.
    /// </summary>
    internal ByteBuffer3 AppendRange(Byte[] data, int start, int end)
    {
      if (data != null)
      {
        int num = end - start;
        EnsureCapacity(num);
        ArrayUtil.A(data, start, buffer, count, num);
        count += num;
      }
      return this;
    }

    internal ByteBuffer3 AppendInt(int value)
    {
      return Append(TextCodec.IntToMinimalBytes(value));
    }

    internal ByteBuffer3 AppendPair(int value, int length)
    {
      return Append(TextCodec.IntToBytes(value, length));
    }

    internal ByteBuffer3 AppendLong(long value)
    {
      return Append(TextCodec.LongToBytesBigEndian(value, 8));
    }

    /// <summary>
    /// EnsureCapacity(1) guarantees index count exists; the byte is written there, then count
    /// advances.
    /// </summary>
    internal ByteBuffer3 AppendByte(Byte value)
    {
      EnsureCapacity(1);
      Byte[] array = buffer;
      int p = count;
      count = p + 1;
      array[p] = value;
      return this;
    }

    /// <summary>
    /// end is exclusive. The tail from end to count is passed to ArrayUtil.A with destination
    /// start, then count drops by end - start: count 10, start 2 and end 5 leave 7. Invalid or
    /// empty ranges leave the buffer as it is.
    /// </summary>
    internal ByteBuffer3 RemoveRange(int start, int end)
    {
      if (0 <= start && start < end && end <= count)
      {
        ArrayUtil.A(buffer, end, buffer, start, count - end);
        count -= end - start;
      }
      return this;
    }

    internal ByteBuffer3 RemoveFrom(int start)
    {
      return RemoveRange(start, count);
    }

    /// <summary>
    /// Handles each match of pattern at or after start, within count. The tail after a match goes
    /// from num2 to num3, with num4 negative when the replacement is shorter, and the replacement
    /// is placed at the match. The search resumes after the inserted bytes, so a replacement
    /// containing pattern is not matched again. An empty pattern finds nothing. Example: a 2-byte
    /// pattern at index 3 replaced by 5 bytes gives num2 5, num3 8, num4 3.
    /// </summary>
    internal ByteBuffer3 ReplaceFrom(Byte[] pattern, Byte[] replacement, int start)
    {
      if (0 > start || start >= count)
      {
        return this;
      }
      while (true)
      {
        int num = FindAt(pattern, start);
        if (num == -1)
        {
          break;
        }
        int num2 = num + pattern.Length;
        int num3 = num + replacement.Length;
        int num4 = num3 - num2;
        EnsureCapacity(num4);
        ArrayUtil.A(buffer, num2, buffer, num3, count - num2);
        ArrayUtil.A(replacement, 0, buffer, num, replacement.Length);
        start = num + replacement.Length;
        count += num4;
      }
      return this;
    }

    internal ByteBuffer3 ReplaceAll(Byte[] pattern, Byte[] replacement)
    {
      return ReplaceFrom(pattern, replacement, 0);
    }

    /// <summary>
    /// Grows to the needed size plus a quarter. For example, count 256 and extra 10 need 266 and
    /// get a 332-byte array. A zero or negative extra never grows the array.
    /// </summary>
    private void EnsureCapacity(int extra)
    {
      int num = count + extra;
      if (buffer.Length >= num)
      {
        return;
      }
      Byte[] array = new Byte[num + num / 4];
      ArrayUtil.A(buffer, 0, array, 0, count);
      buffer = array;
      if (traceEnabled)
      {
        ErrorReporter.j(720, '\u029b');
      }
    }

    internal static bool StartsWith(Byte[] data, Byte[] prefix)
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

    /// <summary>
    /// i counts back from the last byte, so data[data.Length - i] lines up with
    /// suffix[suffix.Length - i].
    /// </summary>
    internal static bool EndsWith(Byte[] data, Byte[] suffix)
    {
      if (data.Length < suffix.Length)
      {
        return false;
      }
      for (int i = 1; i <= suffix.Length; i++)
      {
        if (data[data.Length - i] != suffix[suffix.Length - i])
        {
          return false;
        }
      }
      return true;
    }

    internal static int FindInRange(Byte[] data, Byte[] pattern, int start)
    {
      return SearchRange(data, pattern, start, data.Length);
    }

    /// <summary>
    /// end is exclusive, and num is one past the last index where the whole pattern still fits. For
    /// example, end 10 with a 3-byte pattern tries i from start up to 7. An empty pattern, or one
    /// longer than end, gives -1.
    /// </summary>
    internal static int SearchRange(Byte[] data, Byte[] pattern, int start, int end)
    {
      int num = end - pattern.Length + 1;
      if (pattern.Length == 0 || num < 0)
      {
        return -1;
      }
      Byte b = pattern[0];
      for (int i = start; i < num; i++)
      {
        if (data[i] == b)
        {
          int j;
          for (j = 1; j < pattern.Length && data[i + j] == pattern[j]; j++)
          {
          }
          if (j == pattern.Length)
          {
            return i;
          }
        }
      }
      return -1;
    }

    internal static int Find(Byte[] data, Byte[] pattern)
    {
      return SearchRange(data, pattern, 0, data.Length);
    }

    internal int FindAt(Byte[] pattern, int start)
    {
      return SearchRange(this.buffer, pattern, start, count);
    }

    internal int SearchAt(Byte[] pattern, int start, int end)
    {
      return SearchRange(this.buffer, pattern, start, end);
    }

    internal int FindInBuffer(Byte[] pattern)
    {
      return SearchRange(this.buffer, pattern, 0, count);
    }

    /// <summary>
    /// Scans backward from start to stop + 1. start is first moved back by pattern.Length - 1, so a
    /// match ends no later than the original start: start 9 with a 3-byte pattern begins at 7. stop
    /// is exclusive, so -1 lets index 0 be tried.
    /// </summary>
    internal static int FindLastRange(Byte[] data, Byte[] pattern, int start, int stop)
    {
      start -= pattern.Length - 1;
      if (start < 0)
      {
        return -1;
      }
      Byte b = pattern[0];
      for (int i = start; i > stop; i--)
      {
        if (data[i] == b)
        {
          int j;
          for (j = 1; j < pattern.Length && data[i + j] == pattern[j]; j++)
          {
          }
          if (j == pattern.Length)
          {
            return i;
          }
        }
      }
      return -1;
    }

    internal static int FindLast(Byte[] data, Byte[] pattern)
    {
      return FindLastRange(data, pattern, data.Length - 1, -1);
    }

    internal int FindLastAt(Byte[] pattern, int start)
    {
      return FindLastRange(buffer, pattern, start, -1);
    }

    internal int FindLastInBuffer(Byte[] pattern)
    {
      return FindLastRange(buffer, pattern, count - 1, -1);
    }

    internal Byte GetByte(int index)
    {
      return buffer[index];
    }

    /// <summary>
    /// Returns a new array of exactly count bytes, apart from buffer.
    /// </summary>
    internal Byte[] ToArray()
    {
      Byte[] array = new Byte[count];
      ArrayUtil.A(buffer, 0, array, 0, count);
      return array;
    }

    internal Byte[] CopyRange(int start, int end)
    {
      Byte[] array = new Byte[end - start];
      ArrayUtil.A(buffer, start, array, 0, end - start);
      return array;
    }

    internal Byte[] CopyFrom(int start)
    {
      return CopyRange(start, count);
    }

    internal int GetCount()
    {
      return count;
    }

    /// <summary>
    /// Includes spare capacity beyond count, so pair it with GetCount to know how much is content.
    /// </summary>
    internal Byte[] GetInternalArray()
    {
      return buffer;
    }

    /// <summary>
    /// Returns false for null input, even when both arrays are null.
    /// </summary>
    internal static bool ContentEquals(Byte[] first, Byte[] second)
    {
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

    internal static bool RangeEquals(Byte[] first, int firstOffset, Byte[] second, int secondOffset, int length)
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
      // Both arrays must hold length bytes after their offsets; negative offsets are treated as 0.
      if (first.Length - firstOffset < length || second.Length - secondOffset < length)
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

    /// <summary>
    /// Returns the index of the first candidate with the same content as data, or -1. A null
    /// candidate never matches.
    /// </summary>
    internal static int IndexOfAny(Byte[] data, Byte[][] candidates)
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

    /// <summary>
    /// Uses TextCodec.DecodeRange without encodingContext.oid, unlike GetEncodedString.
    /// </summary>
    public String GetString()
    {
      return TextCodec.DecodeRange(buffer, 0, count);
    }

    public String GetStringRange(int start, int end)
    {
      return TextCodec.DecodeText(buffer, start, end - start, encodingContext.oid);
    }

    public String GetEncodedString()
    {
      return TextCodec.DecodeText(buffer, 0, count, encodingContext.oid);
    }
  }
}
