using System;
using System.IO;
using SharpCompress.Compressors;

namespace QuadeRix
{
	/// <summary>
	/// The bzip2 encoder of the bzip2 streams (EncodeStream) and of the bzip2 file compressor. The
	/// compressed bytes go to the target stream, when there is one, and to the chunk writer, when
	/// there is one. The encoding itself is SharpCompress's bzip2 stream.
	/// </summary>
	internal sealed class BlockState
	{
		private readonly SharpCompress.Compressors.BZip2.BZip2Stream encoder;

		public BlockState(StreamWrapper target, int blockSize, IChunkWriter2 sink) : this(target, blockSize, sink, 4096)
		{
		}

		/// <summary>
		/// blockSize and bufferSize are the caller's settings; the encoder keeps its own block size
		/// and buffers.
		/// </summary>
		public BlockState(StreamWrapper target, int blockSize, IChunkWriter2 sink, int bufferSize)
		{
			this.encoder = new SharpCompress.Compressors.BZip2.BZip2Stream(new ChunkOutput(target, sink), CompressionMode.Compress, false);
		}

		public void WriteByte(int value)
		{
			this.encoder.WriteByte((byte)value);
		}

		public void Write(byte[] data, int offset, int count)
		{
			this.encoder.Write(data, offset, count);
		}

		/// <summary>
		/// Writes the last block and the stream trailer. The target stays open.
		/// </summary>
		public void Finish()
		{
			this.encoder.Finish();
		}

		/// <summary>
		/// The state of an HTTP connector: the response headers, the status code and the listener
		/// that hears its events.
		/// </summary>
		internal sealed class ConnectionState2
		{
			internal UntypedList Headers;
			internal int StatusCode;
			internal IMessageWriter Listener;

			internal ConnectionState2()
			{
			}
		}

		/// <summary>
		/// Hands each written block on to the target stream and the chunk writer.
		/// </summary>
		private sealed class ChunkOutput : Stream
		{
			private readonly StreamWrapper target;
			private readonly IChunkWriter2 sink;

			internal ChunkOutput(StreamWrapper target, IChunkWriter2 sink)
			{
				this.target = target;
				this.sink = sink;
			}

			public override void Write(byte[] buffer, int offset, int count)
			{
				if (this.target != null)
				{
					this.target.WriteBlock(buffer, offset, count);
				}
				if (this.sink != null)
				{
					this.sink.WriteChunk(buffer, offset, count);
				}
			}

			public override void WriteByte(byte value)
			{
				Write(new byte[] { value }, 0, 1);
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
