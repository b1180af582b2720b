using System;
using System.IO;
using SharpCompress.Compressors;

namespace QuadeRix
{
	/// <summary>
	/// The block (bzip2) coder of DeflateCompressor, the zip method 12 codec: AddByte takes the
	/// input, Flush writes the last block and the stream trailer. The coded bytes go to the output
	/// stream, when there is one, and to the writer (the compressor), when there is one. The
	/// coding itself is SharpCompress's bzip2 stream, as in BlockState.
	/// </summary>
	internal sealed class DeflateEngine
	{
		private readonly SharpCompress.Compressors.BZip2.BZip2Stream encoder;

		/// <summary>blockSize and bufferSize are the caller's settings; the coder keeps its own.</summary>
		public DeflateEngine(InputStream output, int blockSize, IByteWriter writer, int bufferSize)
		{
			encoder = new SharpCompress.Compressors.BZip2.BZip2Stream(new CodedOutput(output, writer), CompressionMode.Compress, false);
		}

		public void AddByte(int value)
		{
			encoder.WriteByte((byte)value);
		}

		public void Flush()
		{
			encoder.Finish();
		}

		private sealed class CodedOutput : Stream
		{
			private readonly InputStream output;
			private readonly IByteWriter writer;

			internal CodedOutput(InputStream output, IByteWriter writer)
			{
				this.output = output;
				this.writer = writer;
			}

			public override void Write(byte[] buffer, int offset, int count)
			{
				if (output != null)
				{
					output.Write(buffer, offset, count);
				}
				if (writer != null)
				{
					writer.WriteQuietly(buffer, offset, count);
				}
			}

			public override void Flush()
			{
			}

			public override bool CanRead { get { return false; } }
			public override bool CanSeek { get { return false; } }
			public override bool CanWrite { get { return true; } }
			public override long Length { get { throw new NotSupportedException(); } }
			public override long Position { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }
			public override int Read(byte[] buffer, int offset, int count) { throw new NotSupportedException(); }
			public override long Seek(long offset, SeekOrigin origin) { throw new NotSupportedException(); }
			public override void SetLength(long value) { throw new NotSupportedException(); }
		}
	}
}
