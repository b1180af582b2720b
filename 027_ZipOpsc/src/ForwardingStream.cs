/*
 * Stream decorator that passes every read, write, seek, length and capability call straight to a
 * wrapped stream, and closes that stream when it is closed itself. It also carries static helpers
 * that forward to Encoding.GetEncoding, Encoding.GetChars and BitConverter.GetBytes.
 */
using System;
using System.IO;
using System.Text;

namespace ZipOpsc
{
    internal sealed class ForwardingStream : Stream
    {
        /// <summary>
        /// The wrapped stream. This wrapper owns it, since Close closes it as well.
        /// </summary>
        private Stream inner;

        public ForwardingStream(Stream inner)
        {
            this.inner = inner;
        }

        public override bool CanRead
        {
            get { return inner.CanRead; }
        }

        public override bool CanSeek
        {
            get { return inner.CanSeek; }
        }

        public override bool CanWrite
        {
            get { return inner.CanWrite; }
        }

        public override void Flush()
        {
            inner.Flush();
        }

        public override long Length
        {
            get { return inner.Length; }
        }

        public override long Position
        {
            get { return inner.Position; }
            set { inner.Position = value; }
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            return inner.Read(buffer, offset, count);
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            return inner.Seek(offset, origin);
        }

        public override void SetLength(long value)
        {
            inner.SetLength(value);
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            inner.Write(buffer, offset, count);
        }

        public override void Close()
        {
            // The base close runs first, then the inner stream is closed. The null check skips
            // that second step when no stream was wrapped.
            base.Close();
            if (inner != null)
            {
                inner.Close();
            }
        }

        internal static Encoding GetEncodingByCodePage(int codePage, short key1, short key2)
        {
            return Encoding.GetEncoding(codePage);
        }

        internal static char[] DecodeChars<T>(T encoding, byte[] bytes, int index, int count, int key1, short key2) where T : Encoding
        {
            return encoding.GetChars(bytes, index, count);
        }

        /// <summary>
        /// BitConverter uses machine byte order, so on a little-endian host the value 1 yields
        /// bytes 01 00 00 00.
        /// </summary>
        internal static byte[] GetInt32Bytes(int value, int key1, short key2)
        {
            return BitConverter.GetBytes(value);
        }
    }
}
