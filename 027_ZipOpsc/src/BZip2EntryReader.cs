using System.IO;
using SharpCompress.Compressors;

namespace ZipOpsc
{
	/// <summary>
	/// The reader of ZipSaveOperation: the bzip2 streams that follow each other in its input, one
	/// entry each, decoded by SharpCompress's bzip2 coder (as 017's ListOps). HasNextStream tells whether another
	/// stream follows (on a stream that cannot seek, only the first), StartStream starts it, the reads end at
	/// its end; SetConcatenated(true) reads all following streams as one; GetInputLength is the size of the input; SetCloseInput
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

		public void SetCloseInput(bool close)
		{
			closeInput = close;
		}

		public void SetConcatenated(bool all)
		{
			concatenated = all;
		}

		public long GetInputLength()
		{
			return length > 0 || !baseStream.CanSeek ? length : baseStream.Length;
		}

		public bool HasNextStream()
		{
			return baseStream.CanSeek ? baseStream.Position < baseStream.Length : !started;
		}

		public void StartStream()
		{
			started = true;
			current = new SharpCompress.Compressors.BZip2.BZip2Stream(SharpCompress.IO.NonDisposingStream.Create(baseStream), CompressionMode.Decompress, concatenated);
		}

		public int O()
		{
			return ReadByte();
		}

		public override int ReadByte()
		{
			if (current == null)
			{
				StartStream();
			}
			return current.ReadByte();
		}

		public override int Read(byte[] buffer, int offset, int count)
		{
			if (current == null)
			{
				StartStream();
			}
			int read = current.Read(buffer, offset, count);
			return read == 0 ? -1 : read;
		}

		public void CloseReader()
		{
			current = null;
			if (closeInput)
			{
				baseStream.Close();
			}
		}
	}
}
