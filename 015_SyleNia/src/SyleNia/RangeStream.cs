namespace SyleNia
{
	/// <summary>
	/// Reads a limited range of bytes from an archive file.
	/// </summary>
	internal sealed class RangeStream : ByteStream
	{
		internal ArchiveReader source;

		internal long position;

		internal long endPosition;

		public RangeStream(ArchiveReader reader, long start, long length)
		{
			source = reader;
			position = start;
			// start plus length is the exclusive end; reads never pass it.
			endPosition = start + length;
		}

		public RangeStream(FileWriter file, long start, long length)
		{
			source = new ArchiveReader(file);
			position = start;
			endPosition = start + length;
		}

		public override int Available()
		{
			return (int)(endPosition - position);
		}

		public override int ReadByte()
		{
			if (position == endPosition)
			{
				return -1;
			}
			// Seeks before every byte because the reader may be shared with other streams.
			source.Seek(position++);
			return source.ReadByte() & 255;
		}

		public override int Read(byte[] buffer, int offset, int count)
		{
			// At the end of the range, Read returns -1 rather than 0.
			if (count > endPosition - position)
			{
				count = (int)(endPosition - position);
				if (count == 0)
				{
					return -1;
				}
			}
			source.Seek(position);
			int read = source.Read(buffer, offset, count);
			if (read > 0)
			{
				// Advances by the bytes actually read, so a short read leaves unread bytes for later.
				position += read;
			}
			return read;
		}

		/// <summary>
		/// Negative counts skip nothing; larger counts stop at the end of the range.
		/// </summary>
		public override long Skip(long count)
		{
			if (count < 0L)
			{
				return 0L;
			}
			if (count > endPosition - position)
			{
				count = endPosition - position;
			}
			position += count;
			return count;
		}
	}
}
