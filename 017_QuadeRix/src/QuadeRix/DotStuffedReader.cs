/*
 * Applies the same line-start period doubling as DotStuffedFileReader to an inner StreamWrapper.
 * readBuffer.Data holds the bytes read ahead, readBuffer.Length is the read position in it, and
 * base.offset counts the unconsumed bytes. The next ReadBlock serves those leftovers first.
 */
namespace QuadeRix
{
	internal sealed class DotStuffedReader : StreamWrapper
	{
		private const byte Period = 46;
		private const byte LineFeed = 10;
		private bool atLineStart;

		internal StreamWrapper innerStream;

		private SecureRandom.ReadBuffer readBuffer;

		internal DotStuffedReader(StreamWrapper inner) : base()
		{
			readBuffer.Data = new byte[0];
			readBuffer.Length = 0;
			base.offset = 0;
			this.atLineStart = true;
			this.innerStream = inner;
		}

		public override int ReadByte()
		{
			byte[] single = new byte[1];
			// A one-byte read still works on a doubled period: the first call returns the added
			// period and leaves the original pending, and the next call drains it without a
			// refill.
			int result = ReadBlock(single, 0, 1) == -1 ? -1 : single[0] & 255;
			return result;
		}

		public override int ReadBlock(byte[] buffer, int index, int count)
		{
			if (count > base.offset)
			{
				byte[] previous = readBuffer.Data;
				readBuffer.Data = new byte[count];
				UtilityHelpers.CopyArray(previous, readBuffer.Length, readBuffer.Data, 0, base.offset);
				int read = this.innerStream.ReadBlock(readBuffer.Data, base.offset, count - base.offset);
				if (read == -1)
				{
					if (base.offset == 0)
					{
						return -1;
					}
				}
				else
				{
					base.offset += read;
				}
				readBuffer.Length = 0;
			}

			int written = 0;
			int end = readBuffer.Length + base.offset;
			while (written < count && readBuffer.Length < end)
			{
				if (readBuffer.Data[readBuffer.Length] == Period && this.atLineStart)
				{
					buffer[index + written++] = Period;
					this.atLineStart = false;
					continue;
				}
				this.atLineStart = readBuffer.Data[readBuffer.Length] == LineFeed;
				buffer[index + written++] = readBuffer.Data[readBuffer.Length++];
			}
			base.offset = end - readBuffer.Length;
			int result = written;
			return result;
		}

		public override void Flush()
		{
			this.innerStream.Flush();
		}

		/// <summary>
		/// The cast to string throws InvalidCastException if text is some other reference type.
		/// </summary>
		internal static char CharAt<T0>(T0 text, int index, char marker, short check)
			where T0 : class
		{
			return ((string)(object)text)[index];
		}
	}
}
