/*
 * Stream decorator that forwards every read, write, seek, length and capability member unchanged
 * to a wrapped stream. It closes that stream when it is closed, so the wrapper owns the stream's
 * lifetime.
 */
using System.IO;

namespace ZipOpsc
{
    internal sealed class PassthroughStream : Stream
    {
        private Stream inner;

        public PassthroughStream(Stream inner)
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
            // The base close runs first and then the inner stream is closed, so closing this
            // wrapper also releases the underlying stream. A null inner stream is skipped.
            base.Close();
            if (inner != null)
            {
                inner.Close();
            }
        }
    }
}
