/*
 * Exposes a ByteSink as a forward-only, read-only Stream. Read, ReadByte and Flush pass straight
 * to the wrapped sink, while writing, seeking, Length and Position all throw
 * NotSupportedException. Close and Dispose both close the sink and then drop the reference, so
 * whichever runs first does the closing and a later call skips it.
 */
using System;
using System.IO;

namespace FenreNix
{
    internal partial class BlockCipherStream : Stream
    {
        private ByteSink E;

        internal BlockCipherStream(ByteSink source)
        {
            E = source;
        }

        public override bool CanRead
        {
            get { return true; }
        }

        public override bool CanWrite
        {
            get { return false; }
        }

        public override bool CanSeek
        {
            get { return false; }
        }

        public override long Length
        {
            get { throw new NotSupportedException("Length property not supported."); }
        }

        public override long Position
        {
            get { throw new NotSupportedException("Position property not supported."); }
            set { throw new NotSupportedException("Position property not supported."); }
        }

        public override void Close()
        {
            if (E != null)
            {
                E.Close();
                E = null;
            }
        }

        protected override void Dispose(bool disposing)
        {
            // This is the same guard as Close, so disposing after Close leaves the sink alone,
            // while base.Dispose still runs either way.
            if (E != null)
            {
                E.Close();
                E = null;
            }
            base.Dispose(disposing);
        }

        public override void Flush()
        {
            E.Flush();
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            int read = E.Read(buffer, offset, count);
            // Stream.Read reports end of data as 0, so a -1 from the sink becomes 0. Any other
            // count passes through unchanged.
            return read == -1 ? 0 : read;
        }

        public override int ReadByte()
        {
            // The value is returned unchanged because Stream.ReadByte itself reports end of stream
            // as -1.
            return E.ReadByte();
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            throw new NotSupportedException("Seeking not supported.");
        }

        public override void SetLength(long value)
        {
            throw new NotSupportedException("SetLength not supported.");
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            throw new NotSupportedException("Write not supported.");
        }

        public override void WriteByte(byte value)
        {
            throw new NotSupportedException("Write not supported.");
        }
    }
}
