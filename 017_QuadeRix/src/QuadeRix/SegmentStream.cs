/*
 * Exposes the byte range from start to start plus length of a reader as a stream of its own. The
 * current position is kept in this object, and every read seeks Source to it first, so the
 * reader's own position carries no meaning between calls.
 */
namespace QuadeRix
{
	internal sealed class SegmentStream : StreamWrapper
	{
		internal DataInputReader Source;
		internal long Position;
		internal long End;
		public SegmentStream(DataInputReader source, long start, long length)
		{
			this.Source = source;
			this.Position = start;
			this.End = start + length;
		}
		public SegmentStream(RandomAccessFile source, long start, long length)
		{
			this.Source = new DataInputReader(source);
			this.Position = start;
			this.End = start + length;
		}
		public override int GetAvailable()
		{
			int available = (int)(this.End - this.Position);
			return available;
		}
		public override int ReadByte()
		{
			int result;
			if (this.Position == this.End)
			{
				result = -1;
			}
			else
			{
				long current = this.Position;
				this.Position = current + 1L;
				this.Source.SeekTo(current);
				result = (this.Source.ReadValueByte() & 255);
			}
			return result;
		}
		public override int ReadBlock(byte[] buffer, int offset, int length)
		{
			int count;
			int result;
			// Requests past the end are clamped: with Position 140 and End 150, a request for 32
			// bytes reads 10. Once no bytes remain, it returns -1 without touching Source.
			if (length > this.End - this.Position)
			{
				length = (int)(this.End - this.Position);
				if (length == 0)
				{
					result = -1;
					return result;
				}
			}
			this.Source.SeekTo(this.Position);
			count = this.Source.ReadInto(buffer, offset, length);
			if (count > 0)
			{
				// Advances by count, so a short read leaves the unread bytes for the next read.
				this.Position += (long)count;
			}
			result = count;
			return result;
		}
		public override long SeekTo(long count)
		{
			long result;
			// Negative counts move nothing and report 0. Larger counts stop at End, and the return
			// value is the distance actually moved.
			if (count < 0L)
			{
				result = 0L;
			}
			else
			{
				if (count > this.End - this.Position)
				{
					count = this.End - this.Position;
				}
				this.Position += count;
				result = count;
			}
			return result;
		}
	}
}
