/*
 * Keeps a growable byte array and a write index that marks how many leading bytes are valid, with
 * Java-style append, delete, replace and search over that prefix. Writes go through Set or Append,
 * which grow the array via ExtendBufferToFit and move writeIndex. Reads such as GetBytes, the
 * instance IndexOf and GetString look only below writeIndex. Text conversion uses the encoding
 * field, except in the string constructor and ToString, which use Converter's platform conversion.
 */
namespace MelmeTro.core.j2cs {

internal class CustomByteBuffer {
    private byte[] buffer;
    private int readIndex;
    /// <summary>
    /// Count of valid bytes at the start of buffer; the array may be longer, and bytes past this
    /// index are leftovers.
    /// </summary>
    private int writeIndex;
    /// <summary>
    /// -1 means no preferred size; otherwise Reset restores an array of exactly this length.
    /// </summary>
    private int preferredSize;
    private string encoding = Converter.GetDefaultEncoding().WebName;
    /// <summary>
    /// When true, each reallocation in ExtendBufferToFit is followed by a full System.GC.Collect.
    /// </summary>
    private bool forceGC = false;
    public void SetForceGC(bool fgc) {
      forceGC = fgc;
    }
    internal CustomByteBuffer() {
        buffer = new byte[256];
        preferredSize = -1;
    }
    internal CustomByteBuffer(string str) : this(Converter.GetPlatformBytes(str)) {
    }
    internal CustomByteBuffer(byte[] data) : this(data, 0, data.Length) {
    }
    /// <summary>
    /// buffer is still null here, so Set takes its copy branch through Converter.GetNormalizedCopy.
    /// </summary>
    internal CustomByteBuffer(byte[] data, int offset, int length) {
        preferredSize = -1;
        Set(data, offset, length);
    }
    internal CustomByteBuffer(int preferredSize) {
        buffer = new byte[preferredSize];
        this.preferredSize = preferredSize;
    }
    /// <summary>
    /// Affects only later string conversions; bytes already stored are not re-encoded.
    /// </summary>
    internal CustomByteBuffer SetEncoding(string encoding) {
        this.encoding = encoding;
        return this;
    }
    /// <summary>
    /// Empties the buffer logically without clearing bytes; the array is replaced only when a
    /// preferred size is set and the current length differs from it.
    /// </summary>
    internal void Reset() {
        writeIndex = 0;
        if (preferredSize != -1 && buffer.Length != preferredSize)
            buffer = new byte[preferredSize];
    }
    /// <summary>
    /// Copies in place only when the existing array is strictly longer than length; otherwise a
    /// copy from Converter.GetNormalizedCopy replaces it. In both cases writeIndex becomes length,
    /// so earlier content beyond it is discarded.
    /// </summary>
    internal CustomByteBuffer Set(byte[] buffer, int offset, int length) {
        if (this.buffer != null && this.buffer.Length > length) {
            JavaSystem.Arraycopy(buffer, offset, this.buffer, 0, length);
        } else {
            this.buffer = Converter.GetNormalizedCopy(buffer, offset, length);
        }
        writeIndex = length;
        return this;
    }
    internal CustomByteBuffer Set(byte[] buffer, int length) {
        return Set(buffer, 0, length);
    }
    internal CustomByteBuffer Set(byte[] buffer) {
        return Set(buffer, buffer.Length);
    }
    internal CustomByteBuffer Set(string str) {
        return Set(Converter.GetBytes(str, encoding));
    }
    /// <summary>
    /// An empty buffer takes the input through Set, while a non-empty one keeps its content and
    /// appends.
    /// </summary>
    internal CustomByteBuffer SetOrAppend(byte[] buffer) {
        return (writeIndex == 0) ? Set(buffer) : Append(buffer);
    }
    internal CustomByteBuffer SetOrAppend(byte[] buffer, int offset, int length) {
        // Append expects an exclusive end position rather than a count, hence offset + length.
        return (writeIndex == 0) ? Set(buffer, offset, length) : Append(buffer, offset, offset + length);
    }
    internal CustomByteBuffer Append(CustomByteBuffer customByteBuffer) {
        Append(customByteBuffer.GetBytes());
        return this;
    }
    internal CustomByteBuffer Append(string value) {
        return Append(Converter.GetBytes(value, encoding));
    }
    internal CustomByteBuffer Append(byte[] bytes) {
        return Append(bytes, 0, bytes.Length);
    }
    /// <summary>
    /// A null array is ignored and the buffer is returned unchanged.
    /// </summary>
    internal CustomByteBuffer Append(byte[] bytes, int start, int end) {
        if (bytes != null) {
            int length = end - start;
            ExtendBufferToFit(length);
            JavaSystem.Arraycopy(bytes, start, buffer, writeIndex, length);
            writeIndex += length;
        }
        return this;
    }
    internal CustomByteBuffer Append(int i) {
        return Append(Converter.GetBytes(i));
    }
    internal CustomByteBuffer Append(int i, int length) {
        return Append(Converter.IntToBytes(i, length));
    }

    internal CustomByteBuffer Append(long l) {
        return Append(Converter.LongToBytes(l, 8));
    }

    private CustomByteBuffer append(uint i) {
        return Append(Converter.GetBytes((int)i));
    }
    internal CustomByteBuffer AppendByte(byte b) {
        ExtendBufferToFit(1);
        buffer[writeIndex++] = b;
        return this;
    }
    /// <summary>
    /// Shifts the tail after end down to start and lowers writeIndex; invalid or empty ranges are
    /// ignored, and the array never shrinks. Example: with writeIndex 10, Delete(2, 5) moves bytes
    /// 5..9 to 2..6 and leaves writeIndex 7.
    /// </summary>
    internal CustomByteBuffer Delete(int start, int end) {
        if (0 <= start && start < end && end <= writeIndex) {
            JavaSystem.Arraycopy(buffer, end, buffer, start, writeIndex - end);
            writeIndex -= (end - start);
        }
        return this;
    }
    internal CustomByteBuffer Delete(int start) {
        return Delete(start, writeIndex);
    }
    /// <summary>
    /// Replaces every occurrence at or after start, resuming after each inserted value so it is not
    /// searched again. Example: "abcab" with "ab" to "xyz" finds index 0, end 2, segmentEnd 3,
    /// dLength 1; the tail shifts right by one, giving "xyzcab" and writeIndex 6, then the search
    /// resumes at 3 and finds index 4. A shorter newValue gives a negative dLength, so nothing
    /// grows and the tail moves left.
    /// </summary>
    internal CustomByteBuffer Replace(byte[] oldValue, byte[] newValue, int start) {
        if (0 <= start && start < writeIndex) {
            while (true) {
                int index = IndexOf(oldValue, start);
                if (index == -1)
                    break;
                int end = index + oldValue.Length;
                int segmentEnd = index + newValue.Length;
                int dLength = segmentEnd - end;
                ExtendBufferToFit(dLength);
                JavaSystem.Arraycopy(buffer, end, buffer, segmentEnd, writeIndex - end);
                JavaSystem.Arraycopy(newValue, 0, buffer, index, newValue.Length);
                start = index + newValue.Length;
                writeIndex += dLength;
            }
        }
        return this;
    }
    internal CustomByteBuffer Replace(byte[] oldValue, byte[] newValue) {
        return Replace(oldValue, newValue, 0);
    }
    /// <summary>
    /// Grows to the needed length plus a quarter, so repeated appends seldom reallocate; only the
    /// first writeIndex bytes are carried over. Example: writeIndex 256 plus 10 bytes needs 266, so
    /// the new array holds 266 + 66 = 332 bytes. Requests that already fit, or negative ones, do
    /// nothing.
    /// </summary>
    private void ExtendBufferToFit(int extraBytes) {
        int neededLength = writeIndex + extraBytes;
        if (buffer.Length < neededLength) {
            byte[] newBuffer = new byte[neededLength + neededLength / 4];
            JavaSystem.Arraycopy(buffer, 0, newBuffer, 0, writeIndex);
            buffer = newBuffer;
            if (forceGC) System.GC.Collect();
        }
    }
    internal static bool StartsWith(byte[] buff, byte[] mark) {
        if (buff.Length < mark.Length)
            return false;
        for (int i = 0; i < mark.Length; i++)
            if (buff[i] != mark[i])
                return false;
        return true;
    }
    internal static bool EndsWith(byte[] buff, byte[] mark) {
        if (buff.Length < mark.Length)
            return false;
        for (int i = 1; i <= mark.Length; i++) {
            if (buff[buff.Length - i] != mark[mark.Length - i]) {
                return false;
            }
        }
        return true;
    }
    internal static int IndexOf(byte[] buffer, byte[] mark, int start) {
        return IndexOf(buffer, mark, start, buffer.Length);
    }

    /// <summary>
    /// end is exclusive, and searchEnd is the first start position at which mark would no longer
    /// fit. Example: end 10 and a 3-byte mark give searchEnd 8, so starts 0 to 7 are tried. An
    /// empty mark returns -1.
    /// </summary>
    internal static int IndexOf(byte[] buffer, byte[] mark, int start, int end)
    {
        int searchEnd = end - mark.Length + 1;
        if (mark.Length == 0 || searchEnd < 0)
            return -1;
        byte firstByte = mark[0];
        for (int findFrom = start; findFrom < searchEnd; findFrom++) {
            if (buffer[findFrom] == firstByte) {
                int i = 1;
                for (; i < mark.Length; i++)
                    if (buffer[findFrom + i] != mark[i])
                        break;
                if (i == mark.Length)
                    return findFrom;
            }
        }
        return -1;
    }
    internal static int IndexOf(byte[] buffer, byte[] mark) {
        return IndexOf(buffer, mark, 0, buffer.Length);
    }
    internal int IndexOf(byte[] mark, int start) {
        return IndexOf(buffer, mark, start, writeIndex);
    }
    internal int IndexOf(byte[] mark, int start, int end) {
        return IndexOf(buffer, mark, start, end);
    }
    internal int IndexOf(byte[] mark) {
        return IndexOf(buffer, mark, 0, writeIndex);
    }
    /// <summary>
    /// start is the highest index a match may reach; it is moved back by mark.Length - 1 so the
    /// whole mark fits, and positions are scanned downward while greater than end. Example: start 9
    /// with a 3-byte mark tries 7, then 6, and so on.
    /// </summary>
    internal static int LastIndexOf(byte[] buffer, byte[] mark, int start, int end)
    {
        start -= (mark.Length - 1);
        if (start < 0) {
            return -1;
        }
        byte firstByte = mark[0];
        for (int findFrom = start; findFrom > end; findFrom--) {
            if (buffer[findFrom] == firstByte) {
                int i = 1;
                for (; i < mark.Length; i++)
                    if (buffer[findFrom + i] != mark[i])
                        break;
                if (i == mark.Length)
                    return findFrom;
            }
        }
        return -1;
    }
    internal static int LastIndexOf(byte[] buffer, byte[] mark) {
        return LastIndexOf(buffer, mark, buffer.Length - 1, -1);
    }
    /// <summary>
    /// The argument becomes the highest index a match may reach, and -1 as the lower bound keeps
    /// index 0 in the search.
    /// </summary>
    internal int LastIndexOf(byte[] mark, int end) {
        return LastIndexOf(buffer, mark, end, -1);
    }
    internal int LastIndexOf(byte[] mark) {
        return LastIndexOf(buffer, mark, writeIndex - 1, -1);
    }
    internal byte GetByte(int index) {
        return buffer[index];
    }
    /// <summary>
    /// Returns a new array of exactly the valid bytes, unaffected by later writes to this buffer.
    /// </summary>
    internal byte[] GetBytes() {
        byte[] bytes = new byte[writeIndex];
        JavaSystem.Arraycopy(buffer, 0, bytes, 0, writeIndex);
        return bytes;
    }
    internal byte[] GetBytes(int start, int end) {
        byte[] bytes = new byte[end - start];
        JavaSystem.Arraycopy(buffer, start, bytes, 0, end - start);
        return bytes;
    }
    internal byte[] GetBytes(int start) {
        return GetBytes(start, writeIndex);
    }
    internal int GetLength() {
        return writeIndex;
    }
    /// <summary>
    /// Exposes the internal array itself: it can be longer than GetLength, and any growth replaces
    /// it, leaving the returned reference stale.
    /// </summary>
    internal byte[] GetRefBuffer() {
        return buffer;
    }
    /// <summary>
    /// Any null argument, including two nulls, counts as unequal.
    /// </summary>
    internal static bool AreEqual(byte[] b1, byte[] b2) {
        if (b1 == null || b2 == null || b1.Length != b2.Length) return false;
        for (int i = 0; i < b1.Length; i++) {
            if (b1[i] != b2[i]) return false;
        }
        return true;
    }
    /// <summary>
    /// Negative offsets count as 0. Both arrays must hold at least length bytes after their
    /// offsets, then the first length bytes are compared.
    /// </summary>
    internal static bool AreEqual(byte[] b1, int offset1, byte[] b2, int offset2, int length) {
        if (b1 == null || b2 == null) {
            return false;
        }
        if (offset1 < 0) {
            offset1 = 0;
        }
        if (offset2 < 0) {
            offset2 = 0;
        }
        if (b1.Length - offset1 < length || b2.Length - offset2 < length) {
            return false;
        }
        for (int i = 0; i < length; i++) {
            if (b1[offset1 + i] != b2[offset2 + i]) {
                return false;
            }
        }
        return true;
    }
    /// <summary>
    /// Returns the position of the first array in values with identical content, or -1.
    /// </summary>
    internal static int IndexOf(byte[] value, byte[][] values) {
        for (int i = 0; i < values.Length; i++) {
            if (AreEqual(value, values[i])) {
                return i;
            }
        }
        return (-1);
    }

    /// <summary>
    /// Decodes with Converter's platform conversion and ignores the encoding field, unlike
    /// GetString and SubString.
    /// </summary>
    public string ToString() {
        return Converter.GetPlatformString(buffer, 0, writeIndex);
    }

    public string SubString(int startIndex, int endIndex) {
        return Converter.GetString(buffer, startIndex, (endIndex - startIndex), encoding);
    }

    public string GetString() {
        return Converter.GetString(buffer, 0, writeIndex, encoding);
    }
}

}
