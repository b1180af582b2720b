/*
 * Puts a byte buffer in front of a wrapped stream, so that bytes pushed in through WriteByte,
 * Write2 or WriteBlock2 are returned by ReadByte and ReadBlock before anything is read from the
 * inner stream. unitSize counts the buffered bytes not yet read, and readState.Count is the index
 * of the next one in hashBuffer. Once unitSize reaches zero, reads fall through to the base
 * stream.
 */
using System.IO;

namespace QuadeRix {

    internal sealed class BufferedReadStream : StreamWrapper {

        public override int ReadByte() {
            if (unitSize > 0)
            {
                return this.ReadBuffered();
            }
            return base.ReadByte();
        }

        public override int ReadBlock(byte[] buffer, int offset, int count) {
            if (unitSize > 0)
            {
                return this.ReadBufferedBlock(buffer, offset, count);
            }
            return base.ReadBlock(buffer, offset, count);
        }

        public override int GetAvailable() {
            return unitSize + base.GetAvailable();
        }

        /// <summary>
        /// Only Count is used here, as the read position inside hashBuffer.
        /// </summary>
        private MacData.MacState readState = new MacData.MacState();
        internal BufferedReadStream(StreamWrapper inner):
            this(inner, 1024) {
        }

        internal BufferedReadStream(StreamWrapper inner, int bufferSize):
            base((Stream)inner) {
            hashBuffer = new byte[bufferSize];
            readState.Count = 0;
            unitSize = 0;
        }

        int ReadBuffered() {
            unitSize--;

            return hashBuffer[readState.Count++];
        }

        /// <summary>
        /// Limits the requested count through MathHelper.ComputeMinimum together with unitSize,
        /// copies that many bytes from the read position, and returns that count.
        /// </summary>
        int ReadBufferedBlock(byte[] buffer, int offset, int count) {
            count = MathHelper.ComputeMinimum(unitSize, count, 733, 731);

            for (int index = 0; index < count; index++)
                buffer[offset + index] = hashBuffer[readState.Count + index];

            readState.Count += count;

            unitSize -= count;
            return count;
        }

        public int WriteByte(int value) {
            byte[] data = { (byte)value };

            this.Write2(data);

            return value;
        }

        public int Write2(byte[] data) {
            return this.WriteBlock2(data, 0, data.Length);
        }

        /// <summary>
        /// Moves the unread bytes to the front, resets the position to 0 and appends the new data
        /// after them. For example, 10 unread bytes at position 50 go to 0..9 and 5 new ones go to
        /// 10..14, which gives unitSize 15. unitSize plus count must fit in hashBuffer, or the
        /// array indexing throws IndexOutOfRangeException.
        /// </summary>
        public int WriteBlock2(byte[] data, int offset, int count) {
            for (int index = 0; index < unitSize; index++)
                hashBuffer[index] = hashBuffer[readState.Count + index];

            readState.Count = 0;

            for (int index = unitSize; index < unitSize + count; index++)
                hashBuffer[index] = data[offset + index - unitSize];

            unitSize += count;

            return count;
        }
    }

}
