/*
 * Exposes a fixed byte range of a random-access source as a stream. Position3 is the absolute read
 * position and EndPosition the exclusive end. Each read seeks the source first, so nothing depends
 * on where the source was left.
 */
namespace EltaFen
{
	internal sealed class SegmentStream : StreamAdapter2
	{
		internal StreamAdapter Source2;

		internal long Position3;

		internal long EndPosition;

		public SegmentStream(StreamAdapter d, long f, long i)
		{
			this.Source2 = d;
			this.Position3 = f;
			this.EndPosition = f + i;
		}

		public SegmentStream(RandomAccessFile d, long f, long i)
		{
			this.Source2 = new StreamAdapter(d);
			this.Position3 = f;
			this.EndPosition = f + i;
		}

		public override int Length()
		{
			// Returns the bytes still remaining, not the original length, because Position3
			// advances as data is read.
			return (int)(this.EndPosition - this.Position3);
		}

		public override int ReadByte()
		{
			if (this.Position3 == this.EndPosition)
			{
				return -1;
			}
			StreamAdapter w = this.Source2;
			long num;
			this.Position3 = (num = this.Position3) + 1L;
			w.Seek(num);
			return this.Source2.ReadSingleByte() & 255;
		}

		public override int Read(byte[] d, int f, int i)
		{
			// Example: with Position3 100, EndPosition 110 and i 20, only 10 bytes are read. When
			// nothing remains, it returns -1.
			if ((long)i > this.EndPosition - this.Position3)
			{
				i = (int)(this.EndPosition - this.Position3);
				if (i == 0)
				{
					return -1;
				}
			}
			this.Source2.Seek(this.Position3);
			int num = this.Source2.Read(d, f, i);
			if (num > 0)
			{
				this.Position3 += (long)num;
			}
			return num;
		}

		public override long Seek(long d)
		{
			// This is a relative skip, clamped to what remains. It returns the number of bytes
			// skipped, and a negative request returns 0 without moving.
			if (d < 0L)
			{
				return 0L;
			}
			if (d > this.EndPosition - this.Position3)
			{
				d = this.EndPosition - this.Position3;
			}
			this.Position3 += d;
			return d;
		}
	}
}
