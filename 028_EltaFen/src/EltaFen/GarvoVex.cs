/*
 * Provides the low-level pieces for reading and writing archive entries. CharBuffer is a char
 * array addressed by absolute indexes, with `Offset` as the base. NodeCursor builds singly linked
 * lists whose links sit either inside a CharBuffer or in ordinary object fields. StreamAdapter
 * gives one read, seek and write surface over a file, a wrapped stream or an in-memory byte array.
 * KeyState holds the traditional zip encryption key schedule, and ArchiveEntry holds an entry's
 * header fields, its encryption mode, its extra-data blocks and the DOS-format time conversion.
 */
using System;
using System.IO;

namespace EltaFen {
    /// <summary>
    /// Has two modes, chosen by whether `link.Owner` is set. With an owner, a node is an address in
    /// that CharBuffer, and the address of the next node is stored as a four-char value at
    /// `Position`. Without an owner, the next node is held directly in `link.Context`.
    /// </summary>
    internal sealed class NodeCursor {
        /// <summary>
        /// In buffer mode this is the absolute CharBuffer address of the node's link slot. The
        /// parameterless constructor sets it to -1.
        /// </summary>
        public int Position;

        private MiscHelpers2.HelperState link = new MiscHelpers2.HelperState();

        /// <summary>
        /// Creates a buffer-backed node; `position` must be an address that CharBuffer accepts, so
        /// at least `Offset`.
        /// </summary>
        public NodeCursor(CharBuffer buffer, int position) {
            link.Owner = buffer;
            this.Position = position;
        }

        /// <summary>
        /// Creates an in-memory node with no owner, so Next and SetNext use `link.Context` instead
        /// of the buffer.
        /// </summary>
        public NodeCursor() {
            this.Position = -1;
        }

        /// <summary>
        /// Returns the following node, or null at the end of the list. In buffer mode each call
        /// builds a new cursor, so two cursors for the same node are different objects.
        /// </summary>
        public NodeCursor Next() {
            if (link.Owner != null) {
                long next = link.Owner.ReadInt64(this.Position);
                // A stored link of 0 marks the end of the list, so address 0 can never be used as
                // a real node address.
                if (next != 0L) {
                    return new NodeCursor(link.Owner, (int)next);
                }
                else {
                    return null;
                }
            }
            else {
                // In-memory mode hands back the stored object itself rather than a copy.
                return this.link.Context;
            }
        }

        /// <summary>
        /// Must be called in the same mode as Next reads. Passing null stores 0 in buffer mode and
        /// null in memory mode, and both end the list.
        /// </summary>
        public void SetNext(NodeCursor next) {
            if (link.Owner != null) {
                // WriteInt64 keeps only the low 32 bits, split into four chars, and Next later
                // casts them back to int.
                link.Owner.WriteInt64(this.Position, next == null ? 0 : next.Position);
            }
            else {
                this.link.Context = next;
            }
        }

        /// <summary>
        /// Pairs the owning buffer with the node address. For an in-memory node the owner passed on
        /// is null.
        /// </summary>
        public static Matcher ToReference(NodeCursor cursor) {
            return new Matcher(cursor.link.Owner, cursor.Position);
        }

        internal sealed class CallbackHolder {
            internal MelmeTro.RSBCallback Callback;

            internal CallbackHolder() {
            }
        }
    }

    /// <summary>
    /// Every index passed in is absolute: `Offset` is subtracted before the array is touched.
    /// Values are stored one byte per char, in little-endian order.
    /// </summary>
    internal sealed class CharBuffer {
        /// <summary>
        /// This is the base address, and it is public and mutable. Changing it after addresses have
        /// been handed out makes every existing address point to a different slot. For example,
        /// while it holds 5439552, index 5439552 maps to `data[0]`.
        /// </summary>
        public static int Offset = 5439552;

        private char[] data;
        private int size;

        public CharBuffer(int size) {
            // Reserves two extra 12-char areas past `size`; CreateView and CreateReference hand
            // out their addresses.
            this.data = new char[size + 12 + 12];
            this.size = size;
        }

        /// <summary>
        /// Points just past the caller's `size` chars, which is the start of the first reserved
        /// 12-char area.
        /// </summary>
        public ErrorText CreateView() {
            return new ErrorText(this, size + Offset);
        }

        public Matcher CreateReference() {
            // Points 12 chars further on, at the second reserved area.
            return new Matcher(this, size + Offset + 12);
        }

        /// <summary>
        /// Copies `count` chars starting at absolute address `start`. A range outside the array
        /// makes the indexer throw.
        /// </summary>
        public char[] ReadChars(int start, int count) {
            var result = new char[count];
            int k = 0;
            while(k < count) {
                result[k] = this.data[start + k - Offset];
                k++;
            }
            return result;
        }

        public void WriteChars(int start, char[] chars) {
            int j = 0;
            while(j < chars.Length) {
                this.data[start + j - Offset] = chars[j];
                j++;
            }
        }

        public char ReadChar(int index) {
            char value = this.data[index - Offset];
            return value;
        }

        public void WriteChar(int index, char value) {
            this.data[index - Offset] = value;
        }

        /// <summary>
        /// Despite the name, reads only four chars and assembles them into an unsigned 32-bit
        /// value; WriteInt64 writes the same layout. Each char is expected to hold 0..255.
        /// </summary>
        public long ReadInt64(int index) {
            char b0 = ReadChar(index);
            char b1 = ReadChar(index + 1);
            char b2 = ReadChar(index + 2);
            char b3 = ReadChar(index + 3);
            // Addition binds tighter than `&`, so the mask applies to the whole sum, which limits
            // the result to 0..4294967295.
            long value = 4294967295L & (b3 << 24) + (b2 << 16) + (b1 << 8) + b0;
            return value;
        }

        /// <summary>
        /// Stores only bits 0..31 of `value`, lowest byte first. For example, 0x01020304 lands as
        /// the chars 4, 3, 2, 1.
        /// </summary>
        public void WriteInt64(int index, long value) {
            char b3 = (char)(value >> 24 & 255L);
            char b2 = (char)(value >> 16 & 255L);
            char b1 = (char)(value >> 8 & 255L);
            char b0 = (char)(value & 255L);
            WriteChar(index, b0);
            WriteChar(index + 1, b1);
            WriteChar(index + 2, b2);
            WriteChar(index + 3, b3);
        }

        /// <summary>
        /// Two-char little-endian form of the same scheme. For example, chars 0x34 then 0x12 give
        /// 0x1234.
        /// </summary>
        public int ReadInt16(int index) {
            char b0 = ReadChar(index);
            char b1 = ReadChar(index + 1);
            int value = 65535 & (b1 << 8) + b0;
            return value;
        }

        public void WriteInt16(int index, int value) {
            char b1 = (char)(value >> 8 & 255);
            char b0 = (char)(value & 255);
            WriteChar(index, b0);
            WriteChar(index + 1, b1);
        }

        /// <summary>
        /// Reads the absolute start addresses from both Matchers and copies forward one char at a
        /// time. If the target starts inside the source range and after its start, chars already
        /// overwritten are read again.
        /// </summary>
        public void CopyRange(Matcher target, Matcher source, int count) {
            int from = source.s();
            int to = target.s();
            int m = 0;
            while(m < count) {
                this.data[to + m - Offset] = this.data[from + m - Offset];
                m++;
            }
        }
    }

    /// <summary>
    /// Picks a backend by checking `file` first, then `frame.Target`, then `bytes`, and each
    /// constructor sets exactly one of them. Reads, seeks and lengths work in all three modes.
    /// Writes and SetLength work only with a file and throw IOException otherwise.
    /// </summary>
    internal sealed class StreamAdapter {
        private RandomAccessFile file;
        private byte[] bytes;
        private int position;

        /// <summary>
        /// In stream mode `frame.Offset` counts the bytes consumed or skipped, because the wrapped
        /// stream is only moved relative to where it is. GetPosition, Seek and Length depend on
        /// this count staying accurate.
        /// </summary>
        private Formatter.ParseFrame frame;

        public StreamAdapter(string path, string mode) {
            frame = new Formatter.ParseFrame();
            this.file = null;
            bytes = null;
            this.position = 0;
            frame.Target = null;
            long offset = 0L;
            frame.Offset = offset;
            this.file = new RandomAccessFile(path, mode);
        }

        public StreamAdapter(EntryInfo entry, string mode) {
            frame = new Formatter.ParseFrame();
            this.file = null;
            bytes = null;
            this.position = 0;
            frame.Target = null;
            long offset = 0L;
            frame.Offset = offset;
            this.file = new RandomAccessFile(entry, mode);
        }

        public StreamAdapter(byte[] data) {
            frame = new Formatter.ParseFrame();
            this.file = null;
            bytes = null;
            this.position = 0;
            frame.Target = null;
            long offset = 0L;
            frame.Offset = offset;
            // Stores the array that CertificateCodec.CopyBytes returns; the read position starts
            // at 0.
            bytes = CertificateCodec.CopyBytes(data);
        }

        public StreamAdapter(StreamAdapter2 stream) {
            frame = new Formatter.ParseFrame();
            this.file = null;
            bytes = null;
            this.position = 0;
            frame.Target = null;
            long offset = 0L;
            frame.Offset = offset;
            // Selects stream mode, with the logical offset starting at 0 from wherever the stream
            // currently is.
            frame.Target = stream;
        }

        public StreamAdapter(RandomAccessFile randomAccessFile) {
            frame = new Formatter.ParseFrame();
            this.file = null;
            bytes = null;
            this.position = 0;
            frame.Target = null;
            long offset = 0L;
            frame.Offset = offset;
            this.file = randomAccessFile;
        }

        public bool IsFileBacked() {
            if (this.file != null) {
                return true;
            }
            else {
                return false;
            }
        }

        /// <summary>
        /// Lets callers reach file-only operations; any other mode throws instead of returning
        /// null.
        /// </summary>
        public RandomAccessFile GetFile() {
            if (this.file == null) {
                throw new IOException("Not a RandomAccessFile!");
            }

            return this.file;
        }

        /// <summary>
        /// Returns 0..255 in every mode. In stream mode the logical offset is advanced after
        /// reading, and only when a byte was read.
        /// </summary>
        public int ReadByte() {
            if (this.file != null) {
                return this.file.ReadUnsignedByte();
            }
            else {
                if (frame.Target != null) {
                    int value = frame.Target.ReadByte();
                    // A negative result means end of stream. It is passed back unchanged and does
                    // not move the offset.
                    if (value >= 0) {
                        frame.Offset = frame.Offset + 1L;
                    }
                    return value;
                }
                else {
                    // Array mode throws at the end instead of returning -1, unlike the stream
                    // branch and unlike Read.
                    if (this.position >= bytes.Length) {
                        throw new IOException("Byte array index out of bounds.");
                    }

                    byte[] source = bytes;
                    int index;
                    // Post-increment: the byte is read at the old position, and the `& 255` mask
                    // keeps the result in 0..255.
                    this.position = (index = this.position) + 1;
                    return source[index] & 255;
                }
            }
        }

        /// <summary>
        /// Returns the number of bytes copied, or -1 once the array is exhausted. In array mode
        /// `count` is clamped to what remains, so asking for 10 bytes with 4 left copies 4.
        /// </summary>
        public int Read(byte[] buffer, int offset, int count) {
            if (this.file != null) {
                return this.file.Read(buffer, offset, count);
            }
            else {
                if (frame.Target != null) {
                    int read = frame.Target.Read(buffer, offset, count);
                    if (read > 0) {
                        // Only a positive count advances the logical offset, so end-of-stream
                        // results leave it unchanged.
                        frame.Offset = frame.Offset + read;
                    }
                    return read;
                }
                else {
                    if (this.position >= bytes.Length) {
                        return -1;
                    }

                    if (count > bytes.Length - this.position) {
                        count = bytes.Length - this.position;
                    }

                    ArrayCopier.w(bytes, this.position, buffer, offset, count);
                    this.position += count;
                    return count;
                }
            }
        }

        public int ReadAll(byte[] buffer) {
            return Read(buffer, 0, buffer.Length);
        }

        /// <summary>
        /// Array mode clamps to the remaining length and returns -1 once the array is already at
        /// its end.
        /// </summary>
        public int Skip(int count) {
            if (this.file != null) {
                return this.file.SkipBytes(count);
            }
            else {
                if (frame.Target != null) {
                    StreamAdapter adapter = this;
                    // The offset moves by the full requested `count`, whatever the stream's Seek
                    // reports back.
                    long next = adapter.frame.Offset + count;
                    adapter.frame.Offset = next;
                    return (int)frame.Target.Seek(count);
                }
                else {
                    if (this.position >= bytes.Length) {
                        return -1;
                    }

                    if (count > bytes.Length - this.position) {
                        count = bytes.Length - this.position;
                    }

                    this.position += count;
                    return count;
                }
            }
        }

        /// <summary>
        /// Writes a single byte in file mode and throws in the other modes.
        /// </summary>
        public void Trim(int value) {
            if (this.file == null) {
                throw new IOException();
            }
            else {
                this.file.WriteByte(value);
            }
        }

        public void WriteBytes(byte[] buffer) {
            if (this.file == null) {
                throw new IOException();
            }
            else {
                this.file.WriteBytes(buffer);
            }
        }

        public void Write(byte[] buffer, int offset, int count) {
            if (this.file == null) {
                throw new IOException();
            }
            else {
                this.file.WriteRange(buffer, offset, count);
            }
        }

        /// <summary>
        /// Stream mode reports the tracked logical offset rather than asking the stream.
        /// </summary>
        public long GetPosition() {
            if (this.file != null) {
                return this.file.GetFilePointer();
            }
            else {
                if (frame.Target != null) {
                    return frame.Offset;
                }
                else {
                    return this.position;
                }
            }
        }

        /// <summary>
        /// Array mode accepts 0 up to the array length inclusive, so seeking to the end is allowed
        /// but going past it throws.
        /// </summary>
        public void Seek(long offset) {
            if (this.file != null) {
                this.file.Seek(offset);
            }
            else {
                if (frame.Target != null) {
                    // The wrapped stream's Seek is used as a relative move, as in Skip. The first
                    // call undoes the distance travelled so far, the second moves forward to
                    // `offset`, and the tracked offset is then replaced.
                    frame.Target.Seek(-frame.Offset);
                    frame.Target.Seek(offset);
                    StreamAdapter adapter = this;
                    long next = offset;
                    adapter.frame.Offset = next;
                }
                else {
                    if (!(offset >= 0L) || offset > bytes.Length) {
                        throw new IOException("Array index out of bounds.");
                    }

                    this.position = (int)offset;
                }
            }
        }

        public long Length {
            get {
                if (this.file != null) {
                    return this.file.Length;
                }
                else {
                    if (frame.Target != null) {
                        // Adds the bytes already consumed to the figure Target.Length() returns,
                        // giving a total measured from where the adapter started.
                        return frame.Offset + frame.Target.Length();
                    }
                    else {
                        return bytes.Length;
                    }
                }
            }
        }

        public void SetLength(long length) {
            if (this.file == null) {
                throw new IOException();
            }
            else {
                this.file.SetLength(length);
            }
        }

        /// <summary>
        /// In file mode this closes the underlying file, so later file operations act on a closed
        /// file. In the other modes it does nothing.
        /// </summary>
        public void Flush() {
            if (this.file != null) {
                this.file.Close();
            }
        }

        /// <summary>
        /// Returns a raw byte instead of an int, and throws at end of input in both the stream and
        /// the array branches.
        /// </summary>
        public byte ReadSingleByte() {
            if (this.file != null) {
                return this.file.ReadByte();
            }
            else {
                if (frame.Target != null) {
                    int value = frame.Target.ReadByte();
                    if (value < 0) {
                        throw new IOException("End of input reached.");
                    }
                    frame.Offset = frame.Offset + 1L;
                    return (byte)value;
                }
                else {
                    // An equality test is enough here because Seek never lets `position` go past
                    // `bytes.Length`.
                    if (this.position == bytes.Length) {
                        throw new IOException("End of input reached.");
                    }

                    byte[] source = bytes;
                    int index;
                    this.position = (index = this.position) + 1;
                    return source[index];
                }
            }
        }
    }

    /// <summary>
    /// Plain integer codes. A and s share 280, and O and E share 283, so those pairs cannot be told
    /// apart by value.
    /// </summary>
    internal sealed class TokenIds {
        public const int T = 143;
        public const int w = 144;
        public const int h = 221;
        public const int m = 222;
        public const int c = 270;
        public const int U = 271;
        public const int Q = 272;
        public const int P = 273;
        public const int v = 274;
        public const int G = 275;
        public const int X = 276;
        public const int K = 279;
        public const int A = 280;
        public const int s = 280;
        public const int i = 281;
        public const int N = 282;
        public const int O = 283;
        public const int E = 283;
        public const int D = 284;
        public const int Y = 285;
        public const int f = 286;
        public const int l = 287;
        public const int b = 288;
        public const int j = 289;
        public const int R = 290;
        public const int Z = 291;
    }

    /// <summary>
    /// Holds the three 32-bit keys of the traditional zip encryption scheme. The first lives in
    /// `key0`, and the other two are kept in `keys.start` and `keys.end`.
    /// </summary>
    internal sealed class KeyState {
        private uint key0;

        private ResourceExecutor.Marker keys;

        public KeyState() {
            this.keys = new ResourceExecutor.Marker();
            this.key0 = 0u;
            uint key1 = 0u;
            this.keys.start = key1;
            uint key2 = 0u;
            this.keys.end = key2;
        }

        public KeyState(byte[] password) {
            this.keys = new ResourceExecutor.Marker();
            this.key0 = 0u;
            uint key1 = 0u;
            this.keys.start = key1;
            uint key2 = 0u;
            this.keys.end = key2;
            ResetKeys(password);
        }

        /// <summary>
        /// Loads the scheme's fixed starting values and then feeds in every password byte. Calling
        /// it again fully restarts the key state.
        /// </summary>
        public void ResetKeys(byte[] password) {
            this.key0 = 305419896u;
            KeyState state = this;
            uint key1 = 591751049u;
            state.keys.start = key1;
            uint key2 = 878082192u;
            state.keys.end = key2;
            UpdateAll(password);
        }

        /// <summary>
        /// Derives the keystream byte from the low 16 bits of the third key only. For example, if
        /// those bits are 0, temp is 2, 2 * 3 = 6, and 6 &gt;&gt; 8 gives 0.
        /// </summary>
        public byte DecryptByte() {
            uint temp = keys.end & 65535u | 2u;
            byte result = (byte)(temp * (temp ^ 1u) >> 8);
            return result;
        }

        /// <summary>
        /// The order matters: the second key uses the freshly updated first key, and the third key
        /// uses the top byte of the freshly updated second key.
        /// </summary>
        public void UpdateKeys(byte value) {
            this.key0 = uu.t(this.key0, value);
            KeyState state = this;
            uint key1 = keys.start + (this.key0 & 255u);
            state.keys.start = key1;
            // A linear congruential step on uint, which wraps modulo 2^32 in an unchecked context.
            key1 = keys.start * 134775813u + 1u;
            state.keys.start = key1;
            uint key2 = uu.t(keys.end, (byte)(keys.start >> 24));
            state.keys.end = key2;
        }

        public void UpdateAll(byte[] values) {
            int index = 0;
            while(index < values.Length) {
                this.UpdateKeys(values[index]);
                index++;
            }
        }
    }

    /// <summary>
    /// Holds one archive entry. Fields with ordinary names keep method, level, checksum, offsets
    /// and time, and `info` carries the rest under names that do not match their use here.
    /// </summary>
    internal sealed class ArchiveEntry {
        public const int L = 0;
        public const int A = 8;
        public const int F = 9;
        public const int V = 98;
        public const int W = 12;
        public const int bhi = 99;
        public const int O = 1;
        public const int bhj = 2;
        public const int bhk = 4;
        public const int C = 16;
        public const int e = 32;
        public const int bhl = 32;
        public const int U = -1;
        public const int D = 10;
        public const int M = 20;
        public const int bhm = 45;
        public const int bhn = 1;
        public const int r = 2;
        public const int Q = 3;
        public const int bho = 0;
        public const int g = 1;
        public const int bhp = 2;
        public const int bhq = 1;
        public const int S = 2;
        /// <summary>
        /// ES returns these flags, nj replaces them and nU ORs new bits into them.
        /// </summary>
        private int bitFlags;
        private int compressionMethod;
        private int compressionLevel;
        private long checksum;
        private long headerOffset;
        private bool marked;
        private int dosTime;
        private int entryIndex;
        private int versionNeeded;
        private string comment;

        public long dataSize;
        /// <summary>
        /// In this class `Agent` is the entry name, `Token` the password and `Host` the name of its
        /// text encoding. `Timeout` is the encryption kind, `Port` the key strength, `Mode` the
        /// extra-data version, and `IsClosed` is set by nO for large sizes.
        /// </summary>
        private ByteBuffer3.ConnectionInfo info;
        public ArchiveEntry(string name) {
            this.info.Host = "";
            this.info.Token = "";
            this.info.Port = 0;
            bitFlags = 0;
            this.info.Timeout = 0;
            compressionMethod = 8;
            compressionLevel = 4;
            this.info.RetryCount = 0;
            // A value of -1 marks a checksum, size or offset that is not known yet.
            this.checksum = -1L;
            this.info.Sequence = -1L;
            this.headerOffset = -1L;
            this.info.IsSecure = false;
            marked = false;
            this.info.IsCompressed = false;
            this.info.IsConnected = false;
            this.info.Ticks = 0L;
            dosTime = 0;
            entryIndex = -1;
            // Starts at M (20); Eu overrides it with 45 while `info.IsClosed` is set.
            versionNeeded = M;
            this.info.IsClosed = false;
            this.info.SendBuffer = new byte[0];
            this.info.ReceiveBuffer = null;
            this.comment = "";
            this.dataSize = -1L;
            this.info.Flags = -1;
            this.info.Mode = 0;
            this.info.Agent = name;
        }

        /// <summary>
        /// Returns `info.IsClosed`, the flag nO sets once `dataSize` exceeds
        /// ZipConstants.MaxZip32Size.
        /// </summary>
        public bool IsEncrypted() {
            return this.info.IsClosed;
        }

        public void n(bool value) {
            this.info.IsClosed = value;
        }

        public string GetName() {
            return this.info.Agent;
        }

        public void E(string name) {
            this.info.Agent = name;
        }

        public int k() {
            return compressionMethod;
        }

        public void X(int value) {
            compressionMethod = value;
        }

        public int o() {
            return compressionLevel;
        }

        public void b(int value) {
            compressionLevel = value;
        }

        /// <summary>
        /// Reports method 99 whenever J() holds; otherwise it reports the stored method. The real
        /// method is still available through k().
        /// </summary>
        public int i() {
            if (!J()) {
                return this.compressionMethod;
            }
            else {
                return 99;
            }
        }

        public long t() {
            return this.checksum;
        }

        public void i(long value) {
            this.checksum = value;
        }

        public bool u() {
            return this.info.IsConnected;
        }

        public void Y(bool value) {
            this.info.IsConnected = value;
        }

        public long c() {
            return this.info.Sequence;
        }

        public void p(long value) {
            this.info.Sequence = value;
        }

        public long p() {
            return this.headerOffset;
        }

        public void k(long value) {
            this.headerOffset = value;
        }

        public bool b() {
            return marked;
        }

        public void v(bool value) {
            marked = value;
        }

        /// <summary>
        /// Timeout 2 is the mode set by nM(true) and nn.
        /// </summary>
        public bool J() {
            return this.info.Timeout == 2;
        }

        /// <summary>
        /// Also requires extra-data version 2, as read by ParseExtraData.
        /// </summary>
        public bool f() {
            return this.info.Timeout == 2 && this.info.Mode == 2;
        }

        /// <summary>
        /// True only when the entry is marked and Timeout is 0, the value nM(false) sets.
        /// </summary>
        public bool R() {
            return marked && this.info.Timeout == 0;
        }

        public void nM(bool value) {
            this.info.Timeout = value ? 2 : 0;
        }

        public bool a() {
            return J() || Z();
        }

        /// <summary>
        /// Timeout 1 comes only from ParseHeaderFlags, and it counts here only when that call also
        /// recognised a strength of 1 to 3.
        /// </summary>
        public bool Z() {
            return this.info.Timeout == 1 && (this.info.Port == 1 || this.info.Port == 2 || this.info.Port == 3);
        }

        /// <summary>
        /// Always switches to Timeout 2. A strength outside 1..3 leaves the previous Port value in
        /// place.
        /// </summary>
        public void nn(int strength) {
            this.info.Timeout = 2;
            if (strength == 1) {
                this.info.Port = 1;
            }
            else {
                if (strength == 2) {
                    this.info.Port = 2;
                }
                else {
                    if (strength == 3) {
                        this.info.Port = 3;
                    }
                }
            }
        }

        public int Ew() {
            return this.info.Port;
        }

        public void nh(int value) {
            this.info.Port = value;
        }

        public bool EE() {
            return this.info.IsSecure;
        }

        public void nq(bool value) {
            this.info.IsSecure = value;
        }

        public byte[] EN() {
            return this.info.ReceiveBuffer;
        }

        public void nE(byte[] value) {
            this.info.ReceiveBuffer = value;
        }

        public void nX(string value) {
            this.info.Host = value;
        }

        public void nF(string value) {
            this.info.Token = value;
        }

        /// <summary>
        /// An empty password gives an empty array. Otherwise the password is encoded with the
        /// default encoding when `Host` is empty, or with the encoding that `Host` names.
        /// </summary>
        public byte[] GetPasswordBytes() {
            byte[] result;
            if (S3FileService.S3Location.StringEquals<string, string>(this.info.Token, "", 641, 763)) {
                result = new byte[0];
            }
            else {
                if (S3FileService.S3Location.StringEquals<string, string>(this.info.Host, "", 640, 762)) {
                    result = CertificateCodec.EncodeDefaultBytes(this.info.Token);
                }
                else {
                    result = CertificateCodec.EncodeWithEncodingName(this.info.Token, this.info.Host);
                }
            }

            return result;
        }

        public void ng(int value) {
            entryIndex = value;
        }

        public int Ek() {
            return this.entryIndex;
        }

        public byte[] Ex() {
            return this.info.SendBuffer;
        }

        public void nS(byte[] value) {
            this.info.SendBuffer = value;
        }

        public int Eo() {
            return this.info.Flags;
        }

        public void nA(int value) {
            this.info.Flags = value;
        }

        public long Ei() {
            return dataSize;
        }

        /// <summary>
        /// The flag is only ever set here, never cleared, so a later smaller size keeps it set.
        /// </summary>
        public void nO(long value) {
            this.dataSize = value;
            if (this.dataSize > ZipConstants.MaxZip32Size) {
                n(true);
            }
        }

        public int ES() {
            return this.bitFlags;
        }

        public void nj(int value) {
            bitFlags = value;
        }

        /// <summary>
        /// Adds bits without clearing any bits already set.
        /// </summary>
        public void nU(int value) {
            bitFlags |= value;
        }

        public bool Et() {
            return this.info.IsCompressed;
        }

        public void nT(bool value) {
            this.info.IsCompressed = value;
        }

        public string Eg() {
            return this.comment;
        }

        public void nb(string value) {
            this.comment = value;
        }

        public int Eu() {
            if (!this.info.IsClosed) {
                return this.versionNeeded;
            }
            else {
                return 45;
            }
        }

        public void nl(int value) {
            this.versionNeeded = value;
        }

        public int EV() {
            return this.info.RetryCount;
        }

        public void nC(int value) {
            this.info.RetryCount = value;
        }

        /// <summary>
        /// Expects exactly 7 bytes. Bytes 0..1 hold the version, which must be 1 or 2. Byte 4 holds
        /// the strength, and bytes 5..6 hold the compression method, which replaces
        /// `compressionMethod`.
        /// </summary>
        public void ParseExtraData(byte[] data) {
            if (data.Length != 7) {
                throw new IOException("AES: Unrecognized format for extra data.");
            }

            this.info.Mode = ZipArchive2.ReadInt16At(data, 0);
            if (!(this.info.Mode == 1 || this.info.Mode == 2)) {
                throw new IOException(SystemHelpers.ConcatValues<object, object, object>("AES: Unknown specification. [", (object)this.info.Mode, "]", 986, 957));
            }

            // `Port` receives the strength byte unchecked, so values outside 1..3 are stored as
            // they are.
            this.info.Port = data[4];
            X(ZipArchive2.ReadInt16At(data, 5));
        }

        /// <summary>
        /// Only format 2 changes anything. Algorithms 26126, 26127 and 26128 give strength 1, 2 and
        /// 3; any other algorithm sets Timeout 1 but leaves Port as it was.
        /// </summary>
        public void ParseHeaderFlags(byte[] data) {
            int format = ZipArchive2.ReadInt16At(data, 0);
            int algorithm = ZipArchive2.ReadInt16At(data, 2);
            if (format == 2) {
                this.info.Timeout = 1;
                if (algorithm == 26126) {
                    this.info.Port = 1;
                }
                else {
                    if (algorithm == 26127) {
                        this.info.Port = 2;
                    }
                    else {
                        if (algorithm == 26128) {
                            this.info.Port = 3;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Appends an 11-byte block to `SendBuffer`. It holds a two-byte header id, a two-byte
        /// length of 7, version 2, two vendor bytes, the strength from `Port` and the compression
        /// method in little-endian order. Calling it twice appends two blocks.
        /// </summary>
        public void AppendExtraData() {
            var extra = new byte[11];
            extra[0] = 1;
            extra[1] = 153;
            extra[2] = 7;
            extra[3] = 0;
            extra[4] = 2;
            extra[5] = 0;
            extra[6] = 65;
            extra[7] = 69;
            extra[8] = (byte)this.info.Port;
            extra[9] = (byte)(compressionMethod & 255);
            extra[10] = (byte)(compressionMethod >> 8 & 255);
            // Builds a new array instead of growing the old one, so the new block follows all of
            // the existing bytes.
            var combined = new byte[this.info.SendBuffer.Length + 11];
            ArrayCopier.w(this.info.SendBuffer, 0, combined, 0, this.info.SendBuffer.Length);
            ArrayCopier.w(extra, 0, combined, this.info.SendBuffer.Length, 11);
            this.info.SendBuffer = combined;
        }

        /// <summary>
        /// A stored nonzero DOS value wins; otherwise one is packed from `info.Ticks`. Zero doubles
        /// as "not set", so a DOS value of 0 is never cached.
        /// </summary>
        public int GetDosTime() {
            if (this.dosTime != 0) {
                return this.dosTime;
            }

            System.DateTime time = new System.DateTime(DosTimeConverter.i(this.info.Ticks));
            // Years before 1980 cannot be packed, so 0 is returned.
            if (PasswordKeyDeriver.GetDateComponent(ref time, 37, 50) < 1980) {
                return 0;
            }
            else {
                // The fields are packed the way ConvertDosTime unpacks them. The year offset goes
                // in bits 25..31, then month at 21, day at C (16), hour at 11, minute at 5 and
                // seconds halved in bits 0..4. For example, a time with minute 30 and second 45
                // gives 30 << 5 and 22.
                return (PasswordKeyDeriver.GetDateComponent(ref time, 909, 922) - 1980 & 127) << 25 | PasswordKeyDeriver.GetDateComponent(ref time, 879, 887) << 21 | ArgumentTable.U(ref time, 209, 129) << C | ArgumentTable.d(ref time, 501, 389) << 11 | time.Minute << 5 | time.Second >> 1;
            }
        }

        /// <summary>
        /// Clears the cached DOS value so that GetDosTime recomputes it from the new ticks.
        /// </summary>
        public void SetCurrentTime() {
            this.dosTime = 0;
            System.DateTime now = ListCursor.GetNow(701, 'ˀ');
            this.info.Ticks = DosTimeConverter.d(DeflaterBase.GetTimestamp(ref now, 549, 626));
        }

        public void np(long ticks) {
            this.dosTime = 0;
            this.info.Ticks = ticks;
        }

        public void nD(int value) {
            dosTime = value;
        }

        /// <summary>
        /// Prefers the DOS value when one is set and falls back to the stored ticks.
        /// </summary>
        public long GetModifiedTime() {
            if (this.dosTime != 0) {
                return ConvertDosTime(dosTime);
            }
            else {
                return this.info.Ticks;
            }
        }

        /// <summary>
        /// Undoes GetDosTime's packing. Seconds come back doubled, so a field of 22 gives 44 and
        /// odd seconds do not survive the round trip. The 7-bit year field is added to 1980.
        /// </summary>
        public long ConvertDosTime(int value) {
            int second = 2 * (value & 31);
            int minute = value >> 5 & 63;
            int hour = value >> 11 & 31;
            int day = value >> C & 31;
            int month = value >> 21 & 15;
            int year = (value >> 25 & 127) + 1980;
            try {
                System.DateTime time = new System.DateTime(year, month, day, hour, minute, second);
                return DosTimeConverter.d(DeflaterBase.GetTimestamp(ref time, 143, 216));
            }
            catch {
                return this.info.Ticks;
            }
        }
    }
}
