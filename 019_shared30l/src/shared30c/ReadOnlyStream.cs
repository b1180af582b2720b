/*
 * Presents an IByteChannel as a forward-only, read-only Stream. Reads go to the channel's L and y,
 * Flush goes to its j and Close goes to its i. Length, position, seeking, resizing and writing
 * throw NotSupportedException, which matches CanSeek and CanWrite being false.
 */
using System;
using System.IO;

namespace shared30c
{
    internal class ReadOnlyStream : Stream
    {
        /// <summary>
        /// The only state; Close, Flush and both reads act on it directly.
        /// </summary>
        private IByteChannel _channel;

        internal ReadOnlyStream(IByteChannel channel)
        {
            this._channel = channel;
        }
        public override bool CanRead
        {
            get
            {
                return true;
            }
        }
        public override bool CanWrite
        {
            get
            {
                return false;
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
            int num = this._channel.L(buffer, offset, count);
            int result;
            // The channel reports end of data as -1, but Stream.Read must return 0 at the end, so
            // -1 is mapped to 0. Any other count, including 0, passes through. For example, a
            // channel result of -1 makes Read return 0, and a result of 5 returns 5.
            if(num == -1)
            {
                result = 0;
            }
            else
            {
                result = num;
            }
            return result;
        }
        public override int ReadByte()
        {
            // Returned unchanged, so the channel's y value must already follow Stream's convention
            // of -1 at end of data.
            return this._channel.y();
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
