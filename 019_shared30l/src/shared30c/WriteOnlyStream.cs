/*
 * Presents an IByteChannel as a write-only Stream. Write and WriteByte go to the channel's W and
 * P, Flush goes to j and Close goes to i. Reading, seeking, resizing, length and position throw
 * NotSupportedException, which agrees with CanRead and CanSeek returning false.
 */
using System;
using System.IO;

namespace shared30c
{
    internal class WriteOnlyStream : Stream
    {
        /// <summary>
        /// Sole state; every supported operation forwards to it without buffering.
        /// </summary>
        private IByteChannel _channel;

        internal WriteOnlyStream(IByteChannel channel)
        {
            this._channel = channel;
        }
        public override bool CanRead
        {
            get
            {
                return false;
            }
        }
        public override bool CanWrite
        {
            get
            {
                return true;
            }
        }
        public override bool CanSeek
        {
            get
            {
                return false;
            }
        }
        public override long Length
        {
            get
            {
                throw new NotSupportedException("Length property not supported.");
            }
        }
        public override long Position
        {
            get
            {
                throw new NotSupportedException("Position property not supported.");
            }
            set
            {
                throw new NotSupportedException("Length property not supported.");
            }
        }
        public override void Close()
        {
            this._channel.i();
        }
        public override void Flush()
        {
            this._channel.j();
        }
        public override int Read(byte[] buffer, int offset, int count)
        {
            throw new NotSupportedException("Reading not supported.");
        }
        public override int ReadByte()
        {
            throw new NotSupportedException("Reading not supported.");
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
            // This class passes offset and count through unchecked, so any range validation is
            // left to the channel's W.
            this._channel.W(buffer, offset, count);
        }
        public override void WriteByte(byte value)
        {
            // The byte is widened to an int in the range 0 to 255. For example, 0xFF becomes 255,
            // never -1.
            this._channel.P((int)value);
        }
    }
}
