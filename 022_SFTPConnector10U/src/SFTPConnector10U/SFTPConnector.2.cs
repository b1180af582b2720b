/*
 * Provides line-oriented stream and file helpers together with RFC 822 style header parsing and
 * login-string builders. BufferedReadStream wraps another ChainedStream and doubles a '.' found at
 * the start of any line as bytes pass through. RandomAccessFile opens a path by mode string and
 * offers byte, line and range access over one Stream. HeaderCollection keeps raw header text and
 * unfolds it into an ObjectList of NameValuePair items, with static helpers to rebuild, search and
 * normalize such lists. The ValueFormatter subclasses join a user, password or token into a single
 * delimited string, optionally post-processed when an index has been set.
 */
using System;
using System.IO;
using System.Net;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using static nsoftware.Sys.Internal.Public.CDNSAPIDLL;

namespace SFTPConnector10U {

    /// <summary>
    /// Passes bytes from Inner to the caller, emitting a '.' at the start of a line twice; Flushed
    /// tracks whether the next byte begins a line and starts true, so a dot at the very start of
    /// the stream is doubled too.
    /// </summary>
    internal sealed class BufferedReadStream : ChainedStream {

        internal ChainedStream Inner;
        /// <summary>
        /// Holds bytes already read from Inner but not yet handed out, between Offset and Offset
        /// plus Length; because dots can be doubled, a call may consume fewer source bytes than it
        /// returns, and the rest waits here.
        /// </summary>
        private ByteSpan pending;

        internal BufferedReadStream(ChainedStream s) {
            pending = new ByteSpan();
            pending.Bytes = new byte[0];
            pending.Offset = 0;
            pending.Length = 0;
            Flushed = true;
            Inner = s;
        }

        public override int ReadByte() {
            byte[] b = new byte[1];
            return (ReadBlock(b, 0, 1) == -1) ? -1 : ((byte)b[0]) & 0xff;
        }

        /// <summary>
        /// Returns up to len bytes, or -1 only when Inner reports end and nothing is pending; when
        /// fewer than len bytes are pending, it first tops the buffer up to len bytes with one read
        /// from Inner.
        /// </summary>
        public override int ReadBlock(byte[] b, int off, int len) {
            if (len > pending.Length) {

                // Compacts the pending bytes to the front of a new len-sized array so the read
                // from Inner can append after them.
                byte[] tmp = pending.Bytes;
                pending.Bytes = new byte[len];
                NetworkHelpers.CopyArray(tmp, pending.Offset, pending.Bytes, 0, pending.Length);

                int result = Inner.ReadBlock(pending.Bytes, pending.Length, len - pending.Length);
                // End of Inner with bytes still pending is not an end for the caller: the pending
                // bytes are returned first and -1 comes on a later call.
                if (result == -1) {
                    if (pending.Length == 0) return -1;
                } else {
                    pending.Length += result;
                }

                pending.Offset = 0;
            }
            int howmuch = 0;
            // Absolute end of the pending data; the loop advances Offset toward it, and Length is
            // recomputed from it afterward.
            int aresend = pending.Offset + pending.Length;
            while (howmuch < len && pending.Offset < aresend) {
                // At the start of a line the dot is written once without advancing Offset, so the
                // next pass sees the same dot with Flushed false and writes it again: ".x" at a
                // line start comes out as "..x". If len runs out between the two copies, the
                // second is written on the next call.
                if (pending.Bytes[pending.Offset] == '.') {
                    if (Flushed) {
                        b[off + howmuch++] = (byte)'.';
                        Flushed = false;
                        continue;
                    }
                }

                Flushed = false;
                // Only LF marks a new line, so a dot after a bare CR is not doubled.
                if (pending.Bytes[pending.Offset] == '\n') {
                    Flushed = true;
                }

                b[off + howmuch++] = pending.Bytes[pending.Offset++];
            }

            // Whatever was not consumed stays pending for the next call.
            pending.Length = aresend - pending.Offset;

            return howmuch;
        }

        public override void Flush() {
            Inner.Flush();
        }

        internal static void SetAllowAutoRedirect<T0>(T0 request, bool allow, short k, char n) where T0 : HttpWebRequest {
            request.AllowAutoRedirect = allow;
        }

        internal static PublicKey GetPublicKey<T0>(T0 certificate, char c, int k) where T0 : X509Certificate2 {
            return certificate.PublicKey;
        }

        internal static void SetLastWriteTime<T0>(T0 info, DateTime time, short k, int n) where T0 : FileSystemInfo {
            info.LastWriteTime = time;
        }

        internal sealed class ValueBuffer {
            internal uint[] values;
            internal int index;

            internal ValueBuffer() {
            }
        }

        [StructLayout(LayoutKind.Auto)]
        internal struct FileErrorInfo {
            internal FileNotFoundException notFoundError;
            internal FileInfo fileInfo;
        }
    }

    /// <summary>
    /// Opens a file by mode string and exposes read, line, seek, truncate and write operations over
    /// the single Stream it holds; Open must have succeeded before any other member is used.
    /// </summary>
    internal sealed class RandomAccessFile {

        private Stream stream;

        /// <summary>
        /// Modes are matched exactly: "r" opens an existing file read-only while letting others
        /// read and write it, "w" and "rw" use helpers, "rw" with OpenOrCreate, and any other text
        /// throws IOException.
        /// </summary>
        private void Open(string path, string mode) {
            try {
                if (mode.Equals("r"))
                    stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                else if (mode.Equals("w"))
                    stream = CachedSession.OpenWriteStream<string>(path, 384, 482);
                else if (mode.Equals("rw"))
                    stream = PathHelper.OpenFile<string>(path, FileMode.OpenOrCreate, FileAccess.ReadWrite, 946, 997);
                else
                    throw new IOException("Invalid argument to RandomAccessFile constructor.");
            } catch (UnauthorizedAccessException ex) {
                // Turns permission failures into IOException with the same message, so callers
                // need to handle only IOException.
                throw new IOException(ex.Message);
            }
        }

        internal RandomAccessFile() {
        }

        internal RandomAccessFile(RemoteFile file, string mode) {
            Open(file.GetFullPath(), mode);
        }

        internal RandomAccessFile(string path, string mode) {
            Open(path, mode);
        }

        public void Close() {
            stream.Close();
        }

        /// <summary>
        /// A zero-length request returns 0, while the stream returning 0 for a non-empty request is
        /// reported as -1, marking end of file.
        /// </summary>
        public int Read(byte[] r, int off, int len) {
            if (len == 0) {
                return 0;
            }

            int num = stream.Read(r, off, len);
            return (0 == num ? -1 : num);
        }

        /// <summary>
        /// Reads bytes up to LF, CR or CRLF, drops the terminator, and converts the collected bytes
        /// through PemCodec.BytesToUtf8Text; an empty line and end of file both produce the
        /// conversion of an empty buffer.
        /// </summary>
        public string ReadLine() {
            ByteBuffer buff = new ByteBuffer();
            int num = -1;
            while ((num = stream.ReadByte()) != -1) {
                if (num == 13) {
                    num = stream.ReadByte();
                    // A CR followed by some other byte steps Position back one so that byte begins
                    // the next line; this needs a seekable stream.
                    if (num != 10 && num != -1) {
                        stream.Position--;
                    }
                    break;
                }
                if (num == 10)
                {
                    break;
                }
                buff.AppendByte((byte)num);
            }

            return PemCodec.BytesToUtf8Text(buff.ToArray());
        }

        /// <summary>
        /// Positions absolutely from the start of the file.
        /// </summary>
        public void Seek(long aLong) {
            stream.Seek(aLong, SeekOrigin.Begin);
        }

        /// <summary>
        /// Sets the file length; a failure is ignored when the length already equals the requested
        /// value.
        /// </summary>
        public void Reposition(long aLong) {
            try {
                stream.SetLength(aLong);
            } catch (Exception ex) {
                if (stream.Length != aLong) {
                    throw ex;
                }
            }

        }

        public void Write(byte[] r) {
            WriteRange(r, 0, r.Length);
        }

        /// <summary>
        /// i is the offset into r and i0 the number of bytes written.
        /// </summary>
        public void WriteRange(byte[] r, int i, int i0) {
            stream.Write(r, i, i0);
        }
    }

    /// <summary>
    /// Keeps a raw header block in current.Name, set by SetCurrentValue, and fills items with
    /// NameValuePair entries when Parse is called; the index accessors read items only, so Parse
    /// must run after the text changes.
    /// </summary>
    internal sealed class HeaderCollection {
        private ObjectList items;
        private ReservedTypes.NamedValue current;

        private static bool IsBlank(char c) {
            return c == ' ' || c == '\t';
        }

        internal HeaderCollection() {
            current = new ReservedTypes.NamedValue();
            current.Name = "";
            this.items = new ObjectList();
        }

        public void SetCurrentValue(string replaceWith) {
            current.Name = replaceWith;
        }

        public int Count() {
            return this.items.GetCount();
        }

        public string GetName(int index) {
            return ((NameValuePair)this.items.GetItemAt(index)).GetName();
        }

        public string GetValue(int index) {
            return ((NameValuePair)this.items.GetItemAt(index)).GetValue();
        }

        /// <summary>
        /// Replaces all items with the result of parsing the stored text.
        /// </summary>
        public void Parse() {
            ParseHeaders(this.items, current.Name);
        }

        // Static methods
        internal static string ExtractName(string line) {
            // A line that is empty or starts with space or tab is a continuation and has no name;
            // otherwise the name is the text before the first ':' or the whole line, e.g. "Host:
            // a" gives "Host".
            if (line == null || line.Length == 0 || IsBlank(line[0]))
            {
                return "";
            }
            int count = line.IndexOf(':');
            if (count == -1)
            {
                count = line.Length;
            }
            return PemCodec.Substring(line, 0, count);
        }

        /// <summary>
        /// Continuation lines return their whole text; otherwise ": " is preferred so the single
        /// space is skipped, e.g. "A: b" and "A:b" both give "b", and a line with no colon gives
        /// "".
        /// </summary>
        internal static string ExtractValue(string line) {
            if (line == null || line.Length == 0 || IsBlank(line[0]))
            {
                return PemCodec.SubstringFrom(line, 0);
            }

            int num = line.IndexOf(": ");
            if (num != -1)
            {
                return PemCodec.SubstringFrom(line, num + 2);
            }
            num = line.IndexOf(':');
            if (num == -1)
            {
                return "";
            }
            return PemCodec.SubstringFrom(line, num + 1);
        }

        /// <summary>
        /// Clears items, then splits the text on CRLF, joining a line that starts with space or tab
        /// onto the previous one with the CRLF kept; e.g. "A: 1\r\n 2\r\nB: x" yields A = "1\r\n 2"
        /// and B = "x".
        /// </summary>
        public static void ParseHeaders(ObjectList items, string replaceWith) {
            items.Clear();
            if (replaceWith == null || replaceWith.Length == 0)
            {
                return;
            }
            int index = 0;
            while (index < replaceWith.Length) {
                string text = "";
                while (index < replaceWith.Length) {
                    int num = replaceWith.IndexOf("\r\n", index);
                    if (num == -1)
                    {
                        int start = index;
                        index = replaceWith.Length;
                        text += PemCodec.SubstringFrom(replaceWith, start);
                        break;
                    }
                    text += PemCodec.Substring(replaceWith, index, num);
                    index = num + 2;
                    // A CRLF at the very end, or one followed by a non-blank character, ends the
                    // current logical line.
                    if (index == replaceWith.Length || !IsBlank(replaceWith[index]))
                    {
                        break;
                    }
                    text += "\r\n";
                }
                // Empty lines are skipped; index has already moved past their CRLF, so the loop
                // still advances.
                if (text.Length == 0)
                {
                    continue;
                }
                int index2 = 0;
                bool flag = false;
                // Finds the first colon outside double quotes, so a quoted colon stays part of the
                // name; a logical line with no such colon is dropped.
                while (index2 < text.Length)
                {
                    char c = text[index2];
                    if (c == '"')
                    {
                        flag = !flag;
                    }
                    if (c == ':' && !flag)
                    {
                        break;
                    }
                    index2++;
                }
                if (index2 < text.Length)
                {
                    string strA = PemCodec.Substring(text, 0, index2++).Trim();
                    while (index2 < text.Length && IsBlank(text[index2]))
                    {
                        index2++;
                    }
                    string key = PemCodec.SubstringFrom(text, index2).Trim();
                    // An empty name, as in ": more", extends the previous item's value rather than
                    // adding a new item, unless the list is empty.
                    if (strA.Length == 0 && items.Count > 0)
                    {
                        ((NameValuePair)items.PeekLast()).AppendValue(key);
                    }
                    else
                    {
                        items.Add(new NameValuePair(strA, key));
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds "Name: value\r\n" lines in list order; an item with an empty name is written as
        /// " value\r\n", which ParseHeaders reads as a continuation.
        /// </summary>
        public static string ToHeaderString(ObjectList value) {
            string text = "";
            for (int i = 0; i < value.GetCount(); i++){
                NameValuePair item = (NameValuePair) value.GetItemAt(i);
                if (item.GetName().Length > 0) {
                    text = text + item.GetName() + ":";
                }
                text = text + " " + item.GetValue() + "\r\n";
            }
            return text;
        }

        public static bool ContainsName(ObjectList items, string name) {
            for (int i = 0; i < items.GetCount(); i++) {
                if (((NameValuePair)items.GetItemAt(i)).MatchesName(name)) {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns the first item whose MatchesName accepts the given name, or null when the list
        /// is null or nothing matches.
        /// </summary>
        public static NameValuePair FindHeader(ObjectList value, string line) {
            if (value == null) {
                return null;
            }

            for (int i = 0; i < value.GetCount(); i++) {
                NameValuePair item = (NameValuePair)value.GetItemAt(i);
                if (item.MatchesName(line)) {
                    return item;
                }
            }

            return null;
        }

        /// <summary>
        /// Gives "" for a missing header, so a missing header and an empty value look the same.
        /// </summary>
        public static string LookupValue(ObjectList items, string name) {
            NameValuePair item = FindHeader(items, name);
            string text;
            if (item != null){
                text = item.GetValue();
            }
            else {
                text = "";
            }
            return text;
        }

        /// <summary>
        /// Unfolds header text: a CRLF followed by space or tab is removed, other CRLFs are kept,
        /// and a trailing CRLF is dropped; e.g. "a\r\n b\r\nc" becomes "a b\r\nc".
        /// </summary>
        public static string Normalize(string key) {
            string text = "";
            int index = 0;
            while (index < key.Length) {
                int num = key.IndexOf("\r\n", index);
                if (num < 0) {
                    text += PemCodec.SubstringFrom(key, index);
                    index = key.Length;
                } else {
                    text += PemCodec.Substring(key, index, num);
                    index = num + 2;
                    if (index < key.Length && !IsBlank(key[index])) {
                        text += "\r\n";
                    }
                }
            }
            return text;
        }

        /// <summary>
        /// Both arguments are cast to string, and the comparison passed in decides case and culture
        /// handling.
        /// </summary>
        internal static bool EndsWithOrdinal<T0, T1>(T1 text, T0 suffix, StringComparison comparison, int d, short e) where T0 : class where T1 : class {
            return (text as string).EndsWith(suffix as string, comparison);
        }
    }

    /// <summary>
    /// Subclasses build one credential string from user, password and an extra value; index stays
    /// -1 until SetIndex is called, and any other value turns on a subclass-specific
    /// post-processing step.
    /// </summary>
    internal abstract class ValueFormatter {
        public abstract string Format(string user, string password, string extra);

        public void SetIndex(int value) {
            index = value;
        }

        protected internal int index = -1;

        protected ValueFormatter() {
        }

        /// <summary>
        /// Uses the current culture's long date pattern.
        /// </summary>
        internal static string FormatDate(ref DateTime date, short d, int e) {
            return date.ToLongDateString();
        }
    }

    internal sealed class PairFormatter : ValueFormatter {
        public override string Format(string user, string password, string extra) {
            // Joins extra, user and password with NUL separators, the layout of a SASL PLAIN
            // message; e.g. extra "", user "u", password "p" gives "\0u\0p".
            object[] parts = new object[] { extra, '\0', user, '\0', password };
            string text = string.Concat(parts);
            // Once an index is set, the joined string is replaced by PemCodec.IntToText of the
            // index and that string.
            if (index != -1) {
                text = PemCodec.IntToText(index, text);
            }
            return text;
        }

        public PairFormatter() {
        }

        internal static byte[] GetPublicKeyBytes<T0>(T0 certificate, int d, int e) where T0 : X509Certificate {
            return certificate.GetPublicKey();
        }

        internal sealed class ReadState {
            internal bool flag;
            internal int count;
            internal bool closed;
            internal int position;
            internal string text;
            internal IntPtr handle;

            internal ReadState() {
            }
        }
    }

    /// <summary>
    /// Builds an XOAUTH2-style string from a user name and an access token passed in extra.
    /// </summary>
    internal sealed class AuthRequestFormatter : ValueFormatter {
        internal static char[] Separators;

        public override string Format(string user, string password, string extra) {
            // Adds the "Bearer " prefix only when it is missing, so a token that already has it is
            // not prefixed twice.
            if (!extra.StartsWith("Bearer ")) {
                extra = "Bearer " + extra;
            }
            object[] parts = new object[] { "user=", user, '\u0001', "auth=", extra, '\u0001', '\u0001' };
            string text = string.Concat(parts);
            // Once an index is set, the text is encoded with PemCodec.EncodeAsciiOrLatin1, passed
            // through PemCodec.Decompress, and turned back into text with
            // PemCodec.BytesToAsciiText.
            if (index != -1) {
                text = PemCodec.BytesToAsciiText(PemCodec.Decompress(PemCodec.EncodeAsciiOrLatin1(text), false));
            }
            return text;
        }

        public AuthRequestFormatter() {
        }
    }
}
