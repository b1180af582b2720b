using System.IO;
using SharpCompress.Compressors;

namespace QuadeRix
{
	/// <summary>
	/// The reader of ArchiveCompressor (ArchiveCompressor.cs): the bzip2 streams that follow each other in
	/// its input, one entry each, decoded by SharpCompress's bzip2 coder (over a stream it may not
	/// close, since it closes its input at the end of a stream). H tells whether another
	/// stream follows (on a stream that cannot seek, only the first), b starts it, the reads end
	/// at its end; y(true) reads all following streams as one; o is the size of the input; c
	/// whether Flush, which ends the reader, closes the input.
	/// </summary>
	internal sealed class ListOps : StreamWrapper
	{
		private readonly long length;
		private bool closeInput = true;
		private bool concatenated;
		private bool started;
		private Stream current;

		public ListOps(StreamWrapper input) : this(input, 0L)
		{
		}

		public ListOps(StreamWrapper input, long length) : base((Stream)input)
		{
			this.length = length;
		}

		public void c(bool close)
		{
			closeInput = close;
		}

		public void y(bool all)
		{
			concatenated = all;
		}

		public long o()
		{
			return length > 0 || !baseStream.CanSeek ? length : baseStream.Length;
		}

		public bool H()
		{
			return baseStream.CanSeek ? baseStream.Position < baseStream.Length : !started;
		}

		public void b()
		{
			started = true;
			current = new SharpCompress.Compressors.BZip2.BZip2Stream(SharpCompress.IO.NonDisposingStream.Create(baseStream), CompressionMode.Decompress, concatenated);
		}

		public override int ReadByte()
		{
			if (current == null)
			{
				b();
			}
			return current.ReadByte();
		}

		public override int ReadBlock(byte[] data, int start, int count)
		{
			if (current == null)
			{
				b();
			}
			int read = current.Read(data, start, count);
			return read == 0 ? -1 : read;
		}

		public override int GetAvailable()
		{
			return H() ? 1 : 0;
		}

		public override void Flush()
		{
			current = null;
			if (closeInput)
			{
				baseStream.Close();
			}
		}
	}
}
