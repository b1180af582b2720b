/*
 * Wraps a StreamAdapter2 and, as bytes are read through it, doubles every '.' that begins a line,
 * so a line starting with '.' comes out starting with '..'. Bytes pulled from the base stream wait
 * in the pending buffer, and each Read copies from there into the caller's array. The pending
 * bytes and the line-start flag carry over between calls, so a doubled dot or a line start can
 * span two calls.
 */
namespace EltaFen
{
	using System;

	internal sealed class DotStuffingStream : StreamAdapter2
	{
		private const byte Dot = (byte) '.';
		private const byte LineFeed = (byte) '\n';

		private bool atLineStart;
        internal StreamAdapter2 baseStream;
		private byte[] pending;
		private int pendingOffset;
		private int pendingCount;

		internal DotStuffingStream(StreamAdapter2 source)
		{
			this.pending = new byte[0];
			this.pendingOffset = 0;
			this.pendingCount = 0;
			this.atLineStart = true;
			baseStream = source;
		}

		public override int ReadByte()
		{
			byte[] b = new byte[1];
			int i = Read(b, 0, 1) == -1 ? -1 : (b[0] & 255);
			return i;
		}

		public override int Read(byte[] destination, int offset, int length)
		{
			byte[] previous;
			int read;
			int written;
			int end;
			// Refill only when the caller asks for more than is held: leftovers move to the front
			// of a new buffer of size length and the base stream tops it up. -1 is passed on only
			// when nothing is held.
			if (length > this.pendingCount)
			{
				previous = this.pending;
				this.pending = new byte[length];
				Array.Copy(previous, this.pendingOffset, this.pending, 0, this.pendingCount);
				read = baseStream.Read(this.pending, this.pendingCount, length - this.pendingCount);
				if (read == -1)
				{
					if (this.pendingCount == 0)
					{
						return -1;
					}
				}
				else
				{
					this.pendingCount = this.pendingCount + read;
				}

				this.pendingOffset = 0;
			}

            written = 0;

			end = this.pendingOffset + this.pendingCount;

			while (written < length && this.pendingOffset < end)
			{
				// A dot at line start is written without advancing pendingOffset. With atLineStart
				// now false, the next pass copies the same dot again, so '.a\n' yields '..a\n'.
				if (this.pending[this.pendingOffset] == Dot)
				{
					if (atLineStart)
					{
						destination[offset + written++] = Dot;
						atLineStart = false;
						continue;
					}
				}
				atLineStart = this.pending[this.pendingOffset] == LineFeed;
				destination[offset + written++] = this.pending[this.pendingOffset++];
			}

			this.pendingCount = end - this.pendingOffset;

			return written;
		}

		public override void Close()
		{
			baseStream.Close();
		}
	}
}
