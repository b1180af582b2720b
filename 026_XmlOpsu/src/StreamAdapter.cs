/*
 * Wraps a Stream behind a small read/write API whose methods each hand BaseStream to a static
 * helper along with two integer keys. The parameterless constructor backs the adapter with a
 * MemoryStream, which is the only case where ToArray returns bytes rather than null. Reads report
 * an empty read as -1 instead of 0. The int, long and char Write overloads keep only the low byte
 * of the value.
 */
using System.IO;

namespace XmlOpsu {
    internal sealed class StreamAdapter {
        protected internal Stream BaseStream;

        internal StreamAdapter(Stream stream) {
            this.BaseStream = stream;
        }

        internal StreamAdapter() : this(new MemoryStream()) {
        }

        public static implicit operator StreamAdapter(Stream stream) {
            // A null stream converts to a null adapter rather than to an adapter around null.
            StreamAdapter adapter = stream == null ? null : new StreamAdapter(stream);
            return adapter;
        }

        public bool IsOpen() {
            bool result = CryptoProvider.CanSeekStream(this.BaseStream, 717, 686);
            return result;
        }

        public int GetPosition() {
            // Subtraction binds tighter than &, so the difference of the two helper results is
            // masked to its low 28 bits, which keeps the result non-negative: a difference of 300
            // gives 300, while -1 gives 268435455.
            int result = (int)(nsoftware.BribeNexSSL.BribeNexSSLException.GetStreamLength(this.BaseStream, 305, 316) - HmacSha384.GetPosition(this.BaseStream, 423, 489) & 268435455L);
            return result;
        }

        public long Seek(long offset) {
            long result = ReflectionMethodLocator.SeekStream(this.BaseStream, offset, SeekOrigin.Current, 828, 784);
            return result;
        }

        public int ReadByte() {
            int result = ByteReader.ReadStreamByte(this.BaseStream, 659, 717);
            return result;
        }

        public int Read(byte[] buffer) {
            int result = this.Read(buffer, 0, buffer.Length);
            return result;
        }

        public int Read(byte[] buffer, int offset, int count) {
            int read = StreamReadHelper.ReadStream(this.BaseStream, buffer, offset, count, 447, 491);
            // An empty read of 0 bytes comes back as -1, so callers loop until -1, not until 0.
            int result = read == 0 ? -1 : read;
            return result;
        }

        public void Write(string text) {
            this.Write(StringSplitter.GetBytes2(text));
        }

        public void Write(int value) {
            // The cast keeps only the low 8 bits, so 0x1FF is written as the single byte 0xFF.
            AssemblyMetadataAttribute.WriteByteTo(this.BaseStream, (byte)value, 62, 125);
        }

        public void Write(long value) {
            AssemblyMetadataAttribute.WriteByteTo(this.BaseStream, (byte)value, 304, 371);
        }

        public void Write(char value) {
            AssemblyMetadataAttribute.WriteByteTo(this.BaseStream, (byte)value, 665, 730);
        }

        public void Write(byte[] buffer, int offset, int count) {
            Asn1AttributeSet.WriteStream(this.BaseStream, buffer, offset, count, 225, 160);
        }

        public void Write(byte[] buffer) {
            Write(buffer, 0, buffer.Length);
        }

        public byte[] ToArray() {
            byte[] result = (object)this.BaseStream is MemoryStream ? SignedDataBlock.ToByteArray((MemoryStream)(object)this.BaseStream, 657, 731) : null;
            return result;
        }

        public void Close() {
            // Close is skipped when there is no base stream, whereas Flush passes the stream on
            // unchecked.
            bool missing = this.BaseStream == null;
            if (!missing) {
                Digest160.CloseStream(this.BaseStream, 246, 165);
            }
        }

        public void Flush() {
            IdeaEncryptor.FlushStream(this.BaseStream, 800, 776);
        }

        internal static bool IsUpperCase(char value, int key1, int key2) {
            // The empty loop spins forever unless key1 XOR key2 equals 127; callers must pass a
            // matching pair.
            while ((key2 ^ key1) != 127) {
            }

            return char.IsUpper(value);
        }

        internal static string FormatDate(ref System.DateTime value, string format, int key1, int key2) {
            // As in IsUpperCase, only keys whose XOR is 29 let this return; value is passed by ref
            // but is only read.
            while ((key2 ^ key1) != 29) {
            }

            return value.ToString(format);
        }
    }
}
