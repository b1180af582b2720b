/*
 * Reads a file and doubles every period that begins a line, returning the expanded bytes through
 * ReadBytes. Each doubled period adds one output byte, so the input can outrun the caller's count.
 * Unconsumed bytes stay in buffer from state.Count on, and pendingOffset holds how many remain.
 * The next call moves them to the front of a fresh buffer before reading more, and atLineStart
 * carries across calls so a line split between reads is still handled.
 */
using System;

namespace QuadeRix
{
    internal sealed class DotStuffedFileReader : RandomAccessFile
    {
        private const byte Period = 46;

        private const byte LineFeed = 10;

        private byte[] buffer;

        private MacData.MacState state;

        internal DotStuffedFileReader(string path) : base(path, "r")
        {
            this.state = new MacData.MacState();
            this.buffer = new byte[0];
            int start = 0;
            this.state.Count = start;
            this.pendingOffset = 0;
            // Starts true so that a period in the file's first byte is also doubled.
            this.atLineStart = true;
        }

        public override int ReadBytes(byte[] destination, int index, int count)
        {
            // A refill happens only when the pending bytes cannot cover count; otherwise the call
            // just drains what is buffered.
            if (count > this.pendingOffset)
            {
                byte[] previous = this.buffer;
                this.buffer = new byte[count];
                UtilityHelpers.CopyArray(previous, this.state.Count, this.buffer, 0, this.pendingOffset);
                int read = base.ReadBytes(this.buffer, this.pendingOffset, count - this.pendingOffset);
                // At end of file with nothing pending the caller gets -1; any pending bytes are
                // still returned.
                if (read == -1)
                {
                    if (this.pendingOffset == 0)
                    {
                        int result = -1;
                        return result;
                    }
                }
                else
                {
                    this.pendingOffset += read;
                }
                this.state.Count = 0;
            }
            int written = 0;
            int end = this.state.Count + this.pendingOffset;
            while (written < count && this.state.Count < end)
            {
                // The period is written without advancing state.Count, so the next pass copies the
                // same byte again as an ordinary byte. A period, 'a' and LF become period, period,
                // 'a', LF; with count 3 the LF stays pending and pendingOffset ends at 1.
                if (this.buffer[this.state.Count] == Period && this.atLineStart)
                {
                    destination[index + written++] = Period;
                    this.atLineStart = false;
                    continue;
                }
                this.atLineStart = this.buffer[this.state.Count] == LineFeed;
                destination[index + written++] = this.buffer[this.state.Count++];
            }
            this.pendingOffset = end - this.state.Count;
            int result2 = written;
            return result2;
        }

        internal sealed class ConnectionInfo
        {
            internal string H;

            internal string D;

            internal string q;

            internal string f;

            internal string S;
        }

        internal sealed class ReaderHolder
        {
            internal IQueueReader x;
        }

        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto)]
        internal struct PendingRead
        {
            internal string y;

            internal int o;

            internal UntypedList L;
        }
    }
}
