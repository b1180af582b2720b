namespace ZipOpsc
{
	/// <summary>
	/// Reads the bytes [offset, offset + length) of an archive stream, the data of one tar entry;
	/// reads return -1 after them.
	/// </summary>
	internal sealed class BoundedSubStream : ReadStream
	{
		private readonly ArchiveStream source;
		private long position;
		private readonly long end;

		public BoundedSubStream(ArchiveStream source, long offset, long length)
		{
			this.source = source;
			position = offset;
			end = offset + length;
		}

		public override int ReadByte()
		{
			byte[] one = new byte[1];
			return Read(one, 0, 1) <= 0 ? -1 : one[0];
		}

		public override int Read(byte[] buffer, int offset, int count)
		{
			if (position >= end) return -1;
			if (count > end - position) count = (int)(end - position);
			source.Seek(position);
			int read = source.Read(buffer, offset, count);
			if (read > 0) position += read;
			return read;
		}
	}
}
