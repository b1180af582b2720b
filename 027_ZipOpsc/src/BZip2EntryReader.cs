using System.IO;
using SharpCompress.Compressors;

namespace ZipOpsc
{
	/// <summary>
	/// The reader of ZipSaveOperation: the bzip2 streams that follow each other in its input, one
	/// entry each, decoded by SharpCompress's bzip2 coder (as 017's ListOps). i tells whether another
	/// stream follows (on a stream that cannot seek, only the first), j() starts it, the reads end at
	/// its end; X(true) reads all following streams as one; B is the size of the input; j(bool)
	/// whether r, which ends the reader, closes the input.
	/// </summary>
	internal sealed class BZip2EntryReader : ReadStream
	{
		private readonly long length;
		private bool closeInput = true;
		private bool concatenated;
		private bool started;
		private Stream current;

		public BZip2EntryReader(FenreNix.ByteSink input) : this(input, 0L)
		{
		}

		public BZip2EntryReader(FenreNix.ByteSink input, long length) : base((Stream)input)
		{
			this.length = length;
		}

		public void j(bool close)
		{
			closeInput = close;
		}

		public void X(bool all)
		{
			concatenated = all;
		}

		public long B()
		{
			return length > 0 || !N.CanSeek ? length : N.Length;
		}

		public bool i()
		{
			return N.CanSeek ? N.Position < N.Length : !started;
		}

		public void j()
		{
			started = true;
			current = new SharpCompress.Compressors.BZip2.BZip2Stream(SharpCompress.IO.NonDisposingStream.Create(N), CompressionMode.Decompress, concatenated);
		}

		public int O()
		{
			return ReadByte();
		}

		public override int ReadByte()
		{
			if (current == null)
			{
				j();
			}
			return current.ReadByte();
		}

		public override int Read(byte[] buffer, int offset, int count)
		{
			if (current == null)
			{
				j();
			}
			int read = current.Read(buffer, offset, count);
			return read == 0 ? -1 : read;
		}

		public void r()
		{
			current = null;
			if (closeInput)
			{
				N.Close();
			}
		}
	}
}
