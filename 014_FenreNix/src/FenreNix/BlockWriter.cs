using System;
using System.IO;
using Org.BouncyCastle.Utilities.Bzip2;

namespace FenreNix
{
	/// <summary>
	/// The bzip2 encoder of CompressionEncoder: WriteByte takes a byte, Finish ends the stream. The compressed
	/// bytes go, in pieces of the given size, to the listener and to the byte sink when there is
	/// one. The encoding is BouncyCastle's.
	/// </summary>
	internal sealed class BlockWriter
	{
		private readonly CBZip2OutputStream encoder;

		private readonly ChunkStream chunks;

		internal BlockWriter(ByteSink sink, int blockSize, IBlockWriter listener, int chunkSize)
		{
			chunks = new ChunkStream(sink, listener, chunkSize);
			encoder = new CBZip2OutputStream(chunks, Math.Max(1, Math.Min(9, blockSize)));
		}

		internal void WriteByte(int value)
		{
			encoder.WriteByte((byte)value);
		}

		internal void Finish()
		{
			encoder.Finish();
			chunks.Flush();
		}

		/// <summary>
		/// Gathers the compressed bytes and hands each full piece on.
		/// </summary>
		private sealed class ChunkStream : Stream
		{
			private readonly ByteSink sink;

			private readonly IBlockWriter listener;

			private readonly byte[] chunk;

			private int count;

			internal ChunkStream(ByteSink sink, IBlockWriter listener, int chunkSize)
			{
				this.sink = sink;
				this.listener = listener;
				chunk = new byte[chunkSize];
			}

			public override bool CanRead { get { return false; } }

			public override bool CanSeek { get { return false; } }

			public override bool CanWrite { get { return true; } }

			public override long Length { get { throw new NotSupportedException(); } }

			public override long Position
			{
				get { throw new NotSupportedException(); }
				set { throw new NotSupportedException(); }
			}

			public override void Write(byte[] buffer, int offset, int length)
			{
				while (length > 0)
				{
					int part = Math.Min(length, chunk.Length - count);
					Array.Copy(buffer, offset, chunk, count, part);
					count += part;
					offset += part;
					length -= part;
					if (count == chunk.Length)
					{
						Flush();
					}
				}
			}

			public override void WriteByte(byte value)
			{
				Write(new byte[] { value }, 0, 1);
			}

			public override void Flush()
			{
				if (count == 0)
				{
					return;
				}
				if (sink != null)
				{
					sink.Write(chunk, 0, count);
				}
				listener.WriteBlock(chunk, 0, count);
				count = 0;
			}

			public override int Read(byte[] buffer, int offset, int length)
			{
				throw new NotSupportedException();
			}

			public override long Seek(long offset, SeekOrigin origin)
			{
				throw new NotSupportedException();
			}

			public override void SetLength(long value)
			{
				throw new NotSupportedException();
			}
		}
	}
}
