/*
 * Models one tar archive entry and two byte-order helpers. TarEntry keeps names, paths, size,
 * timestamp and an eight-byte mode field. It stores its numeric ids, type, group and link names,
 * data offset, compressed size and parent sink in one ConnectionState object, so each accessor
 * pair reads and writes one field of that object. Every constructor resets the same defaults and
 * then calls SetPermissions("644"), so a new entry starts with a valid mode field.
 * LocalArchiveStream and SocketArchiveStream implement ArchiveStream's Write and Read through
 * PemConverter, one big-endian and one little-endian.
 */
using System;
using System.Net.Sockets;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;

namespace FenreNix {
internal class TarEntry {

        #region Private Fields

        /// <summary>
        /// Entry type codes that SetEntryType also uses to set enabled: file (1) clears it, while
        /// link (2) and directory (3) set it.
        /// </summary>
        public const int EntryTypeNone = 0;
        public const int EntryTypeFile = 1;
        public const int EntryTypeLink = 2;
        public const int EntryTypeDirectory = 3;
            private bool enabled = false;
            private bool locked = false;
            private string entryName = "";
            private string fullPath = "";
            private string prefix = "";
            private long size = 0;
            /// <summary>
            /// The value -1 means no timestamp, and GetCompressedSize uses it to choose between the
            /// stored compressed size and the length of the file on disk.
            /// </summary>
            private long timestamp = -1;
            /// <summary>
            /// Holds the eight-byte tar mode field built by CreateModeField, though SetData may
            /// replace it with any array.
            /// </summary>
            private byte[] data = null;
            private byte[] content = null;
            /// <summary>
            /// Backs the ids, names, type, link name, data offset, compressed size and parent sink
            /// through the accessors below: user id lives in Status, group id in Port, entry type
            /// in Length, user name in Host and group name in UserName.
            /// </summary>
            private ParseUtilities.ConnectionState state = new ParseUtilities.ConnectionState();
        #endregion Private Fields 

        #region Public constructors (4) 

        /// <summary>
        /// Uses name as given and records filePath as the full path, with no check that the file
        /// exists.
        /// </summary>
        public TarEntry(string name, string filePath) {
            enabled = false;
            locked = false;
            state.Status = 0;
            state.Port = -1;
            state.Length = 0;
            state.Host = "";
            entryName = "";
            fullPath = "";
            state.UserName = "";
            state.Password = "";
            prefix = "";
            size = 0;
            timestamp = -1;
            state.BytesSent = 0;
            state.BytesReceived = -1;
            this.data = null;
            content = null;
            state.Transport = null;

            this.entryName = name;
            this.fullPath = filePath;
            this.SetPermissions("644");
        }

        /// <summary>
        /// Stores the sink as the parent (state.Transport) and leaves the full path empty.
        /// </summary>
        public TarEntry(string name, ByteSink filePath) {
            enabled = false;
            locked = false;
            state.Status = 0;
            state.Port = -1;
            state.Length = 0;
            state.Host = "";
            entryName = "";
            fullPath = "";
            state.UserName = "";
            state.Password = "";
            prefix = "";
            size = 0;
            timestamp = -1;
            state.BytesSent = 0;
            state.BytesReceived = -1;
            this.data = null;
            content = null;
            state.Transport = null;

            this.entryName = name;
            state.Transport = filePath;

            this.SetPermissions("644");
        }

        /// <summary>
        /// Takes the entry name from the text after the last slash or backslash, so
        /// "dir/sub\\a.txt" gives "a.txt".
        /// </summary>
        public TarEntry(string fileName) {
            enabled = false;
            locked = false;
            state.Status = 0;
            state.Port = -1;
            state.Length = 0;
            state.Host = "";
            entryName = "";
            fullPath = "";
            state.UserName = "";
            state.Password = "";
            prefix = "";
            size = 0;
            timestamp = -1;
            state.BytesSent = 0;
            state.BytesReceived = -1;
            this.data = null;
            content = null;
            state.Transport = null;

            fullPath = fileName;
            entryName = GetFileName(fileName);

            this.SetPermissions("644");
        }

        public TarEntry() {
            enabled = false;
            locked = false;
            state.Status = 0;
            state.Port = -1;
            state.Length = 0;
            state.Host = "";
            entryName = "";
            fullPath = "";
            state.UserName = "";
            state.Password = "";
            prefix = "";
            size = 0;
            timestamp = -1;
            state.BytesSent = 0;
            state.BytesReceived = -1;
            this.data = null;
            content = null;
            state.Transport = null;

            this.SetPermissions("644");
        }

        #endregion Public constructors 

        #region Public methods

        public bool IsEnabled() {
            return enabled;
        }

        public int GetUserId() {
            return state.Status;
        }

        public string GetUserName() {
            return state.Host;
        }

        public long GetSize() {
            return size;
        }

        /// <summary>
        /// Returns a fresh eight-byte mode field, and bytes must hold at least three elements,
        /// which become the permission digits.
        /// </summary>
        public static byte[] CreateModeField(byte[] bytes) {
            byte[] results = new byte[8];

            TarEntry.WriteModeField(bytes, results);

            return results;
        }

        public string GetEntryName() {
            return entryName;
        }

        public long GetTimestamp() {
            return timestamp;
        }

        public int GetGroupId() {
            return state.Port;
        }

        public long GetDataOffset() {
            return state.BytesSent;
        }

        public string GetFullPath() {
            return fullPath;
        }

        /// <summary>
        /// With a timestamp set, this returns the stored compressed size (default -1). Otherwise it
        /// returns the current length of the file at fullPath, or -1 if no such file exists.
        /// </summary>
        public long GetCompressedSize() {
            if (timestamp != -1) {
                return state.BytesReceived;
            }

            if (new FileHandle(fullPath).Exists()) {
                return new FileHandle(fullPath).Length;
            } else {
                return -1;
            }
        }

        public int GetEntryType() {
            return state.Length;
        }

        public string GetGroupName() {
            return state.UserName;
        }

        public ByteSink GetParent() {
            return state.Transport;
        }

        public string GetLinkName() {
            return state.Password;
        }

        public bool IsLocked() {
            return locked;
        }

        /// <summary>
        /// Decodes three bytes starting at index 4, where WriteModeField places the permission
        /// digits, so a default entry gives "644".
        /// </summary>
        public string GetModeText() {
            return PemConverter.DecodeRange(this.data, 4, 3);
        }

        /// <summary>
        /// Returns the stored array itself, so a caller that changes it also changes this entry's
        /// mode field.
        /// </summary>
        public byte[] GetData() {
            return this.data;
        }

        public byte[] GetContent() {
            return content;
        }

        public string GetPrefix() {
            return prefix;
        }

        public void SetEnabled(bool value) {
            enabled = value;
        }

        public void SetUserId(int value) {
            state.Status = value;
        }

        public void SetUserName(string value) {
            state.Host = value;
        }

        public void SetSize(long value) {
            size = value;
        }

        /// <summary>
        /// Writes ASCII "0100", then the three source bytes, then a NUL, so "644" becomes "0100644"
        /// followed by NUL. The destination needs eight bytes and the source three.
        /// </summary>
        public static void WriteModeField(byte[] source, byte[] destination) {
            destination[0] = (0x30);
            destination[1] = (0x31);
            destination[2] = (0x30);
            destination[3] = (0x30);
            destination[4] = source[0];
            destination[5] = source[1];
            destination[6] = source[2];
            destination[7] = (0x0);
        }

        public void SetEntryName(string value) {
            entryName = value;
        }

        public void SetTimestamp(long value) {
            timestamp = value;
        }

        public void SetGroupId(int value) {
            state.Port = value;
        }

        public void SetDataOffset(long value) {
            state.BytesSent = value;
        }

        public void SetFullPath(string value) {
            fullPath = value;
        }

        public void SetCompressedSize(long value) {
            state.BytesReceived = value;
        }

        /// <summary>
        /// Values other than 1, 2 and 3 are stored but leave enabled unchanged.
        /// </summary>
        public void SetEntryType(int value) {
            state.Length = value;

            if (value == 1) {
                enabled = false;
            }
            if (value == 2) {
                enabled = true;
            }
            if (value == 3) {
                enabled = true;
            }
        }

        public void SetGroupName(string value) {
            state.UserName = value;
        }

        public void SetParent(ByteSink value) {
            state.Transport = value;
        }

        public void SetLinkName(string value) {
            // Null is stored as an empty string, so a link name set here is never null.
            state.Password = value == null ? "" : value;
        }

        public void SetLocked(bool value) {
            locked = value;
        }

        public void SetData(byte[] value) {
            this.data = value;
        }

        /// <summary>
        /// Checks the input before touching data: the encoded value must be exactly three bytes,
        /// each an ASCII digit from 0 to 7. Otherwise CodecException 129 is thrown and the previous
        /// mode field is kept.
        /// </summary>
        public void SetPermissions(string value) {
            byte[] bytes = PemConverter.EncodeDefault(value);

            if(bytes.Length != 3) 
                throw new CodecException(129, "Invalid tar permissions format. Must be three digits from 0 to 7.");
            for(int x = 0; x < 3; x++)
                if(bytes[x] < '0' || bytes[x] > '7')
                    throw new CodecException(129, "Invalid tar permissions format. Must be three digits from 0 to 7.");

            this.data = TarEntry.CreateModeField(bytes);
        }

        public void SetContent(byte[] value) {
            content = value;
        }

        public void SetPrefix(string value) {
            prefix = value;
        }

        /// <summary>
        /// With no separator, the whole string is the name.
        /// </summary>
        public static string GetFileName(string str) {

            int slashIndex = LastSeparatorIndex(str);

            if (slashIndex == -1) {
                return str;
            } else {
                return TextConverter.TailOf(str, (slashIndex + 1));
            }
        }

        /// <summary>
        /// Takes the later of the last backslash and the last forward slash, so paths that mix both
        /// separators still split at the final one.
        /// </summary>
        protected internal static int LastSeparatorIndex(string str) {
            int lastSlash = CertificateStore4.FindCharIndex<string>(str, '\\', '\u02d6', '\u02df');
            int lastForwardSlash = CertificateStore4.FindCharIndex<string>(str, '/', '\u0318', '\u0311');

            return Math.Max(lastForwardSlash, lastSlash);
        }

        /// <summary>
        /// Makes a shallow copy: the clone shares the same state object and the same data and
        /// content arrays, so SetUserId or SetGroupName on one entry also changes the other.
        /// </summary>
        public object Clone() {
            return MemberwiseClone();
        }

        /// <summary>
        /// Only format and args reach string.Format, while startIndex and key are ignored. Format
        /// must be a string at runtime or the cast throws.
        /// </summary>
        internal static string FormatString<T0>(T0 format, System.Object[] args, int startIndex, short key) where T0 : class {
            return string.Format((string)(object)format, args);
        }
    #endregion Public methods 
} //end of class TarEntry

/// <summary>
/// Encodes and decodes values with the most significant byte first.
/// </summary>
internal sealed class LocalArchiveStream : ArchiveStream {
        public override void Write(long value, byte[] buffer, int ofs, int n) {
            PemConverter.WriteBigEndian(value, buffer, ofs, n);
        }

        public override long Read(byte[] buffer, int offset, int length) {
            return PemConverter.ReadBigEndianValue(buffer, offset, length);
        }

internal sealed class ContextHolder {
  internal bool IsActive;
  internal EntryContext Context;
}

/// <summary>
/// Both arguments are ignored, and comparisons follow the current culture while ignoring case.
/// </summary>
internal static System.StringComparer GetCaseInsensitiveComparer(short key1, char key2) {
  return System.StringComparer.CurrentCultureIgnoreCase;
}
} //end of class LocalArchiveStream

/// <summary>
/// Counterpart of LocalArchiveStream that puts the least significant byte first.
/// </summary>
internal sealed class SocketArchiveStream : ArchiveStream {
        public override void Write(long value, byte[] buffer, int ofs, int n) {
            PemConverter.WriteLittleEndian(value, buffer, ofs, n);
        }

        public override long Read(byte[] buffer, int offset, int length) {
            return PemConverter.ReadLittleEndianValue(buffer, offset, length);
        }

internal sealed class HandleHolder {
    internal nint Handle;
}

/// <summary>
/// Returns the member's Name and ignores both keys.
/// </summary>
internal static string GetMemberName<T0>(T0 member, int key1, int key2) where T0 : System.Reflection.MemberInfo {
    return member.Name;
}

/// <summary>
/// Closes the given socket and ignores both keys.
/// </summary>
internal static void CloseSocket<T0>(T0 handler, int key1, char key2) where T0 : Socket {
  handler.Close();
}
} //end of class SocketArchiveStream

/// <summary>
/// Base for the byte-order codecs: Write packs a long into a slice of the buffer and Read turns a
/// slice back into a long, while each subclass picks the byte order.
/// </summary>
internal abstract class ArchiveStream {
internal sealed class PositionHolder {
  internal long Position;
}
internal sealed class BufferHolder {
  internal long[] Values;
  internal int Length;
}
    public abstract void Write(Int64 value, byte[] buffer, int ofs, int n);
    public abstract long Read(byte[] buffer, int offset, int length);
/// <summary>
/// Source and value must both be strings at runtime or the casts throw. The method returns the last
/// index of value within source, and key1 and key2 are unused.
/// </summary>
internal static int FindLastIndex<T0, T1>(T1 source, T0 value, int key1, int key2) where T0: class where T1: class {
  return ((string)(object)source).LastIndexOf((string)(object)value);
}
} //end of class ArchiveStream
}
