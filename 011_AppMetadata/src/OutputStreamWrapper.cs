/*
 * Wraps a System.IO.Stream behind the read and write methods the other classes use; the
 * parameterless constructor backs it with a MemoryStream. Read and ReadInto return -1 instead of 0
 * at end of stream, which the copy loops rely on to stop. The implicit conversions map null to
 * null both ways, and converting a Stream creates a new wrapper each time.
 */
using System.IO;

namespace App.Metadata {
    internal class OutputStreamWrapper {
        protected internal Stream stream;

        internal OutputStreamWrapper(Stream stream) {
            this.stream = stream;
        }

        internal OutputStreamWrapper () : this (new MemoryStream ()) {
        }

        public static implicit operator Stream(OutputStreamWrapper wrapper) {
            Stream inner = (wrapper != null) ? wrapper.stream : null;
            return inner;
        }

        public static implicit operator OutputStreamWrapper(Stream stream) {
            OutputStreamWrapper wrapper = (stream == null) ? null : new OutputStreamWrapper (stream);
            return wrapper;
        }

        public virtual bool CanSeek() {
            bool flag = this.stream.CanSeek;
            return flag;
        }

        public virtual int GetRemaining() {
            // The difference is masked before the cast, so the result is never negative.
            int num = (int)(this.stream.Length - this.stream.Position & 268435455L);
            return num;
        }

        /// <summary>
        /// The offset is relative to the current position, not to the start of the stream.
        /// </summary>
        public virtual long Seek(long offset) {
            long l = this.stream.Seek (offset, SeekOrigin.Current );
            return l;
        }

        public virtual int ReadByte() {
            int num = this.stream.ReadByte ();
            return num;
        }

        public virtual int Read(byte[] buffer) {
            int num = this.ReadInto (buffer, 0, buffer.Length);
            return num;
        }

        public virtual int ReadInto(byte[] buffer, int offset, int count) {
            int num = this.stream.Read (buffer, offset, count);
            int result = num == 0 ? -1 : num;
            return result;
        }

        public virtual void Write(string text) {
            this.Write (StringHelper.GetBytes (text));
        }

        /// <summary>
        /// Only the low byte is written, as in the long and char overloads: 0x141 is written as
        /// 0x41.
        /// </summary>
        public virtual void Write(int value) {
            this.stream.WriteByte ((byte)value);
        }

        public virtual void Write(long value) {
            this.stream.WriteByte ((byte)value);
        }

        public virtual void Write(char value) {
            this.stream.WriteByte ((byte)value);
        }

        public virtual void WriteRange(byte[] buffer, int offset, int count) {
            this.stream.Write (buffer, offset, count);
        }

        public virtual void Write(byte[] buffer) {
            this.WriteRange (buffer, 0, buffer.Length);
        }

        /// <summary>
        /// Returns the buffered bytes only when the underlying stream is a MemoryStream, and null
        /// for any other stream.
        /// </summary>
        public virtual byte[] ToArray2() {
            MemoryStream memoryStream = this.stream as MemoryStream;
            byte[] result = (memoryStream != null) ? memoryStream.ToArray () : null;
            return result;
        }

        public virtual void Close() {
            bool isNull = this.stream == null;
            if (!isNull) {
                this.stream.Close ();
            }
        }

        public virtual void Flush() {
            this.stream.Flush ();
        }
    }
}
