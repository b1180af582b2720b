/*
 * Holds small in-memory text and byte helpers plus thin generic wrappers over framework calls.
 * TextBuffer keeps a StringBuilder in a separate state object. Every operation passes that builder
 * to a static helper, and mutators return the same instance so calls can be chained.
 * CharArrayReader walks a fixed char array with a read position and hands out the low byte of each
 * char. The StreamAdapter2 subclasses differ in what backs them: a MemoryStream over a caller's
 * array, a file opened for reading, or a small pushback buffer that serves queued bytes before the
 * wrapped stream.
 */
namespace EltaFen
{
    internal class TextBuffer
    {
        public int Length { get => Bo.q(state.TextBuffer, 'Ȭ',
            625); set => Formatter.y(state.TextBuffer, value, 1009, 943); }

        public char this[int index] { get => MelmeTro.FeedOps.Union.T(state.TextBuffer, index, 1001, 'Τ'); }

        /// <summary>
        /// The builder lives in this state object; each member reaches the text only through
        /// state.TextBuffer.
        /// </summary>
        private ContentEnvelope.TextBufferState state = new ContentEnvelope.TextBufferState();

        /// <summary>
        /// Chains to the parameterless constructor so the builder exists before the first Append.
        /// </summary>
        internal TextBuffer(byte[] data) : this()
        {
            this.Append(data);
        }

        internal TextBuffer(string text) : this()
        {
            this.Append(text);
        }

        internal TextBuffer()
        {
            TextBuffer buffer = this;
            object builder = new System.Text.StringBuilder();
            buffer.state.TextBuffer = (System.Text.StringBuilder) builder;
        }

        /// <summary>
        /// Presizes the builder; it does not chain to the parameterless constructor, so the builder
        /// is created here instead.
        /// </summary>
        internal TextBuffer(int capacity)
        {
            TextBuffer buffer = this;
            object builder = new System.Text.StringBuilder(capacity);
            buffer.state.TextBuffer = builder as System.Text.StringBuilder;
        }

        internal void SetLength(int length)
        {
            // Routes through the Length setter, so both paths use the same helper.
            Length = length;
        }

        public virtual TextBuffer Append(byte value)
        {
            ConstantExpression.D(state.TextBuffer, value, 468, 445);
            return this as TextBuffer;
        }

        public virtual TextBuffer Append(object value)
        {
            // The value goes through the helper first, and its result re-enters Append by overload
            // resolution, so the object overload only converts.
            object result = this.Append(AesCounter.FormatValue<object>(value, 960, 901));
            return result as TextBuffer;
        }

        public virtual TextBuffer Append(TextBuffer value)
        {
            object result = this.Append(AesCounter.FormatValue<object>(value, 619, 558));
            return result as TextBuffer;
        }

        public virtual TextBuffer Append(byte[] data)
        {
            // A null array throws NullReferenceException on data.Length before any helper runs;
            // otherwise the whole array is forwarded as offset 0, count Length.
            object result = AppendBytes(data, 0, data.Length);
            return (TextBuffer) result;
        }

        public virtual TextBuffer AppendBytes(byte[] data, int offset, int count)
        {
            ox.T(state.TextBuffer, rx.T(ByteConverter.GetOsMajorVersion(), data, offset, count, 927, 920), 980, 900);
            return (TextBuffer) this;
        }

        public virtual TextBuffer Append(string text)
        {
            KeyPairSpec.W(state.TextBuffer, text, 242, 181);
            return this as TextBuffer;
        }

        public virtual TextBuffer Append(char value)
        {
            HttpHeadersProvider.T(state.TextBuffer, value, 776, 773);
            return this as TextBuffer;
        }

        public virtual TextBuffer Insert(int index, string text)
        {
            Int64Converter.H(state.TextBuffer, index, text, 'ó', 225);
            return (TextBuffer) this;
        }

        public virtual TextBuffer Remove(int start, int end)
        {
            // Takes an end position, not a count: Remove(2, 5) passes start 2 and count 3, so the
            // character at index 5 stays.
            FeedFileReader.W(state.TextBuffer, start, end - start, 751, 751);
            return this as TextBuffer;
        }

        public virtual TextBuffer AppendChars(char[] chars, int offset, int count)
        {
            ZipArchive.y(state.TextBuffer, chars, offset, count, 'ţ', 309);
            return (TextBuffer) this;
        }

        public char CharAt(int index)
        {
            char value = MelmeTro.FeedOps.Union.T(state.TextBuffer, index, 527, 'ɂ');
            return value;
        }

        public void SetCharAt(int index, char value)
        {
            PpmdEncodingStream.M(state.TextBuffer, index, value, 965, 'ϊ');
        }

        public virtual byte[] ToBytes()
        {
            // Passes this TextBuffer rather than the raw builder to the helper, then encodes the
            // helper's result.
            System.Array bytes = ByteConverter.EncodeUtf8(AesCounter.FormatValue<object>(this, 652, 713));
            return bytes as byte[];
        }

        public override string ToString()
        {
            System.IComparable text = AesCounter.FormatValue<object>(state.TextBuffer, 903, 962);
            return (string) text;
        }

        public TextBuffer Reverse()
        {
            // The helper works on a char array taken from the builder's text, and the result is
            // always a fresh TextBuffer built from that array.
            object chars = BoundedCache.ConvertToChars<string>(AesCounter.FormatValue<object>(state.TextBuffer, 895, 826), 'Ύ', 998);
            DigestFactory.T(chars as char[], 90, 20);
            object reversed = new TextBuffer(new string(chars as char[]));
            return (TextBuffer) reversed;
        }

        public string Substring(int start, int end)
        {
            System.ICloneable text = ConstantExpression.o<System.Text.StringBuilder>(state.TextBuffer, start, end, 862, 'Ͷ');
            return text as string;
        }

        public int IndexOf(string text)
        {
            int index = ConnectionOptions.IndexOfText(AesCounter.FormatValue<object>(state.TextBuffer, 315, 382), text, 332, 325);
            return index;
        }

        public int LastIndexOf(string text)
        {
            int index = EltaFen.AesFeedbackTransform.CompareStrings(AesCounter.FormatValue<object>(state.TextBuffer, 206, 139), text, 479, 402);
            return index;
        }

        public int IndexOfFrom(string text, int start)
        {
            int index = CacheAccess.T(AesCounter.FormatValue<object>(state.TextBuffer, 404, 465), text, start, 321, 355);
            return index;
        }

        public TextBuffer Replace(int start, int end, string text)
        {
            // Requires 0 <= start < end <= the helper's bound; when start equals end the call
            // changes nothing, so Replace cannot be used to insert.
            bool outOfRange = start < 0 || start >= end || end > Bo.q<System.Text.StringBuilder>(state.TextBuffer, 'Ȓ', 591);
            if (!outOfRange)
            {
                // Uses the same removal and insertion helpers as Remove and Insert, in that order:
                // Replace(2, 5, "ab") removes the 3 chars at 2..4, then inserts "ab" at 2.
                FeedFileReader.W(state.TextBuffer, start, end - start, 831, 831);
                Int64Converter.H(state.TextBuffer, start, text, 'À', 210);
            }

            return this as TextBuffer;
        }
    }

    internal sealed class CharArrayReader
    {
        /// <summary>
        /// state.Length serves as the read position into state.Chars, not as a size.
        /// </summary>
        private ProtocolConstants.CharBuffer state;

        public CharArrayReader(string text)
        {
            int position = 0;
            state.Length = position;
            // A null string becomes an empty array, so Length() is 0 and the first read returns
            // -1.
            System.Array chars = text != null ? BoundedCache.ConvertToChars<string>(text, 'Ø', 176) : new char[0];
            state.Chars = (char[]) chars;
        }

        public int Length()
        {
            // The total char count, unaffected by how far reading has advanced.
            int length = state.Chars.Length;
            return length;
        }

        private int ReadChars(char[] target, int offset, int count)
        {
            // At or past the end, -1 signals end of data even when count is 0.
            if (state.Length >= state.Chars.Length)
            {
                return -1;
            }

            // Clamps to what remains: with 10 chars, position 8 and count 5, only 2 are copied and
            // the position moves to 10.
            if (state.Length + count > state.Chars.Length)
            {
                count = state.Chars.Length - state.Length;
            }

            AttributeValueSet.s(state.Chars, state.Length, target, offset, count, 342, 325);
            state.Length += count;
            return count;
        }

        public int Read(byte[] buffer, int offset, int count)
        {
            // The scratch array holds exactly count characters and is filled from its start; the
            // caller's offset applies only to buffer.
            System.Array chars = new char[count];
            // The returned count replaces the requested one, so the byte array and copy below
            // match what was actually read.
            count = ReadChars((char[]) chars, 0, count);
            System.Array source;
            int result;
            bool hasData = !(count == -1);
            if (!hasData)
            {
                result = -1;
            }
            else
            {
                source = new byte[count];
                for (int i = 0; i < count; i++)
                {
                    ((byte[]) source)[i] = (byte) (((char[]) chars)[i] & 255);
                }
                AttributeValueSet.s(source as byte[], 0, buffer, offset, count, 978, 961);
                result = count;
            }

            return result;
        }

        public int ReadByte()
        {
            int result;
            bool atEnd = state.Length >= state.Chars.Length;
            if (!atEnd)
            {
                char[] chars = state.Chars;
                CharArrayReader reader = this;
                int index;
                // Reads the current position into index and then advances it, so a position of 3
                // returns chars[3] and leaves 4.
                int next = (index = reader.state.Length) + 1;
                reader.state.Length = next;
                // Masked to 0..255 like Read, so the result is never negative and can't be
                // confused with the -1 end marker.
                result = chars[index] & 255;
            }
            else
            {
                result = -1;
            }

            return result;
        }

        internal static int CompareStrings<T0, T1>(T0 first, T1 second, bool ignoreCase, int key1, int key2) where T0 : class where T1 : class
        {
            // Arguments that are not strings become null through the as casts before the compare.
            return string.Compare(first as string, second as string, ignoreCase);
        }
    }

    internal sealed class MiscHelpers2 : StreamAdapter2
    {
        internal MiscHelpers2() : base()
        {
        }

        public override string ToString()
        {
            object data = ToByteArray();
            // Decodes the whole byte array from ToByteArray, from offset 0 to its length, using a
            // value from ByteConverter as the first argument.
            System.Collections.IEnumerable text = ConnectionBase.DecodeText(ByteConverter.GetOsMajorVersion(), data as byte[], 0, (data as byte[]).Length, 268, 'ŗ');
            return (string) text;
        }

        internal static bool IsDaylightSaving<T0>(T0 timeZone, System.DateTime time, short key1, char key2) where T0 : System.TimeZone
        {
            return timeZone.IsDaylightSavingTime(time);
        }

        internal static string GetUriPart<T0>(T0 uri, int key1, int key2) where T0 : System.Uri
        {
            // The XOR of the two keys minus 69 picks the part: 69 ^ 0 gives 0, returning Scheme;
            // 70 ^ 0 gives 1, returning Host; any other result returns null.
            switch ((key1 ^ key2) - 69)
            {
                case 0:
                    return uri.Scheme;
                case 1:
                    return uri.Host;
                default:
                    return null;
            }
        }

        internal static int IndexOfParameter<T0, T1>(T0 parameters, T1 name, short key1, int key2) where T0 : System.Data.Common.DbParameterCollection
            where T1 : class
        {
            // A name that is not a string is passed as null.
            return parameters.IndexOf(name as string);
        }

        internal sealed class HelperState
        {
            internal CharBuffer Owner;
            internal NodeCursor Context;
            internal HelperState() : base()
            {
            }
        }
    }

    internal sealed class StreamBuffer : StreamAdapter2
    {
        public long GetLength()
        {
            long length = StreamInfo.GetStreamLength(BaseStream, 109, 'M');
            return length;
        }

        public byte[] ToArray()
        {
            System.Array data = ToByteArray();
            return data as byte[];
        }

        public void Clear()
        {
            // Moves to position 0 before truncating, so the next write starts at the beginning.
            SchemaGenerator.SetStreamPosition(BaseStream, 0L, 884, 794);
            BaseStream.SetLength(0L);
        }

        public StreamBuffer() : base()
        {
        }

        internal static void WriteByte<T0>(T0 stream, byte value, short key1, int key2) where T0 : System.IO.Stream
        {
            stream.WriteByte(value);
        }

        internal static System.Net.IPAddress GetIPAddress<T0>(T0 endPoint, short key1, int key2) where T0 : System.Net.IPEndPoint
        {
            return endPoint.Address;
        }

        internal static void SetHeader<T0, T1, T2>(T1 headers, T0 name, T2 value, short key1, int key2) where T0 : class
            where T1 : System.Collections.Specialized.NameValueCollection where T2 : class
        {
            // The indexer set replaces any values already stored under that name.
            headers[name as string] = value as string;
        }

        internal static byte[] GetRawData<T0>(T0 certificate, short key1, int key2) where T0 : System.Security.Cryptography.X509Certificates.X509Certificate2
        {
            return certificate.RawData;
        }

        internal static byte[] GetCertExtension(System.IntPtr handle, short key1, char key2)
        {
            // The helper's result is returned through an as cast, so a result that is not a byte
            // array comes back as null.
            return nsoftware.Sys.Internal.Public.CertLib.GetExtensionValue(handle) as byte[];
        }

        internal sealed class ErrorHolder
        {
            internal System.Exception Error;
            internal ErrorHolder() : base()
            {
            }
        }
    }

    internal sealed class ByteStream : StreamAdapter2
    {
        /// <summary>
        /// MemoryStream over the caller's array; that array backs the stream and cannot grow.
        /// </summary>
        internal ByteStream(byte[] data) : base(new System.IO.MemoryStream(data))
        {
        }

        /// <summary>
        /// Only the slice from offset to offset + count is visible through this stream.
        /// </summary>
        internal ByteStream(byte[] data, int offset, int count) : base(new System.IO.MemoryStream(data, offset, count))
        {
        }

        internal static bool FileExists<T0>(T0 info, int key1, int key2) where T0 : System.IO.FileSystemInfo
        {
            // FileSystemInfo caches Exists until Refresh, so the value can be stale.
            return info.Exists;
        }

        internal sealed class FileInfoHolder
        {
            internal Certificate Info;
            internal FileInfoHolder() : base()
            {
            }
        }
    }

    internal sealed class ReadBufferStream : StreamAdapter2
    {
        /// <summary>
        /// Number of queued bytes in Buffer, starting at Position; zero means reads go straight to
        /// the wrapped stream.
        /// </summary>
        private int buffered;

        internal ReadBufferStream(StreamAdapter2 source) : this(source, 1024)
        {
        }

        internal ReadBufferStream(StreamAdapter2 source, int size) : base((System.IO.Stream) source)
        {
            // The buffer is allocated once at this size (1024 by default); the write methods do
            // not enlarge it.
            Buffer = new byte[size];
            Position = 0;
            buffered = 0;
        }

        public override int ReadByte()
        {
            int result;
            bool empty = buffered <= 0;
            if (!empty)
            {
                // Queued bytes always come before the wrapped stream's data.
                result = ReadBufferedByte();
            }
            else
            {
                result = base.ReadByte();
            }

            return result;
        }

        public override int Read(byte[] data, int offset, int count)
        {
            int result;
            bool empty = buffered <= 0;
            if (!empty)
            {
                // While bytes are queued, a Read returns only from the queue and does not also
                // read the wrapped stream in the same call.
                result = ReadBuffered(data, offset, count);
            }
            else
            {
                result = base.Read(data, offset, count);
            }

            return result;
        }

        public override int Length()
        {
            // Queued bytes count toward the length: 3 queued plus 10 in the wrapped stream gives
            // 13.
            int length = buffered + base.Length();
            return length;
        }

        private int ReadBufferedByte()
        {
            // The caller must check buffered > 0 first, as ReadByte does, since this method does
            // not check.
            buffered--;
            byte[] data = Buffer;
            int index;
            int next = (index = Position) + 1;
            Position = next;
            // Bytes widen to 0..255, so the result is never negative.
            int value = data[index];
            return value;
        }

        private int ReadBuffered(byte[] data, int offset, int count)
        {
            // count becomes the helper's result from buffered and count. Position and buffered
            // then move by that amount, so the two stay consistent.
            count = ItemFilter.SmallerOf(buffered, count, 'ɦ', 'ȸ');
            AttributeValueSet.s(Buffer, Position, data, offset, count, 842, 857);
            Position += count;
            buffered -= count;
            int read = count;
            return read;
        }

        public int WriteByte(int value)
        {
            int result;
            System.Array data = new byte[1];
            ((byte[]) data)[0] = (byte) value;
            WriteBytes((byte[]) data);
            // Returns the argument rather than a count, and the stored byte is truncated: 300
            // stores 44 but returns 300.
            result = value;
            return result;
        }

        public int WriteBytes(byte[] data)
        {
            int written = WriteRange(data, 0, data.Length);
            return written;
        }

        public int WriteRange(byte[] data, int offset, int count)
        {
            // First moves the unread bytes from Position down to index 0. Position must be reset
            // after this copy so queued data keeps starting at Position.
            AttributeValueSet.s(Buffer, Position, Buffer, 0, buffered, 785, 770);
            Position = 0;
            // New bytes go right after the existing queued bytes, at index buffered, so they are
            // read after them.
            AttributeValueSet.s(data, offset, Buffer, buffered, count, 617, 634);
            buffered += count;
            int written = count;
            return written;
        }

        internal static System.Collections.IEnumerator GetEnumerator<T0>(T0 controls, short key1, int key2) where T0 : System.Web.UI.ControlCollection
        {
            return controls.GetEnumerator();
        }
    }

    internal sealed class FileReaderStream : StreamAdapter2
    {
        internal FileReaderStream(EntryInfo entry) : this(entry.Z())
        {
        }

        internal FileReaderStream(string path)
        {
            try
            {
                // Opens read-only while allowing other readers to share the file.
                base.BaseStream = EntryInfo.L(path, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read);
            }
            catch (System.Exception caught)
            {
                System.Exception error = caught;
                // Any failure while opening surfaces as an IOException, with the original
                // exception kept as its inner exception.
                throw new System.IO.IOException(ErrorText.l(error, 'ȳ', 572), error);
            }
        }

        internal static System.Data.Common.DbProviderFactory GetProviderFactory<T0>(T0 providerName, short key1, int key2) where T0 : class
        {
            // DbProviderFactories throws when no factory is registered under the given name.
            return System.Data.Common.DbProviderFactories.GetFactory(providerName as string);
        }
    }
}
