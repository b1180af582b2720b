/*
 * Wraps a file opened with mode "r" and rewrites its bytes in Read, keeping bytes it could not yet
 * return for the next call. The inherited mode field counts those leftovers, state.Position marks
 * where they start, and state.Found says whether the next byte begins a line, true at the start.
 */
using System.Security.Cryptography.X509Certificates;

namespace EltaFen
{
	// Doubles a '.' found at the start of a line while reading
	internal sealed class DotStuffFilter : RandomAccessFile
	{
		private const byte Dot = 46;

		private const byte LineFeed = 10;

		private byte[] buffer;

		private LocalizedException.ByteTables state;

		// Constructor to call constructor of superclass
		internal DotStuffFilter(string b)
			: base(b, "r")
		{
			this.state = new LocalizedException.ByteTables();
			this.buffer = new byte[0];
			this.state.Position = 0;
			mode = 0;
			this.state.Found = true;
		}

		// Read copies buffered bytes and writes an extra '.' when a line starts with '.'
		public override int Read(byte[] output, int offset, int count)
		{
			// The buffer is refilled only when the request exceeds the leftovers. It returns -1
			// only at end of file with nothing left.
			if (count > mode)
			{
				byte[] previous = this.buffer;
				this.buffer = new byte[count];
				ArrayCopier.w(previous, this.state.Position, this.buffer, 0, mode);
				int read = base.Read(this.buffer, mode, count - mode);
				if (read == -1)
				{
					if (mode == 0)
					{
						return -1;
					}
				}
				else
				{
					mode += read;
				}

				this.state.Position = 0;
			}

			int written = 0;
			int end = this.state.Position + mode;
			while (written < count && this.state.Position < end)
			{
				// The inserted dot does not advance Position, so the next pass emits the original:
				// "\n.x" becomes "\n..x".
				if (this.buffer[this.state.Position] == Dot && this.state.Found)
				{
					output[offset + written++] = Dot;
					this.state.Found = false;
					continue;
				}

				this.state.Found = this.buffer[this.state.Position] == LineFeed;
				output[offset + written++] = this.buffer[this.state.Position++];
			}

			// Bytes left over once output fills stay counted for the next call.
			mode = end - this.state.Position;
			return written;
		}

		internal static X509Certificate2Enumerator GetEnumerator2<T0>(T0 collection, short e, int l) where T0 : X509Certificate2Collection
		{
			return collection.GetEnumerator();
		}
	}
}
