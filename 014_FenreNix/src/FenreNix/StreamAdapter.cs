using System;
using System.IO;
using Org.BouncyCastle.Utilities.Bzip2;

namespace FenreNix
{
	/// <summary>
	/// The bzip2 decoder of StreamingInflater: ReadHeader reads the stream header from the byte sink, ReadByte
	/// gives the next decoded byte, or -1 at the end. The decoding is BouncyCastle's.
	/// </summary>
	internal sealed class StreamAdapter
	{
		private readonly ByteSink source;

		private CBZip2InputStream decoder;

		internal StreamAdapter(ByteSink sink)
		{
			source = sink;
		}

		internal void ReadHeader()
		{
			decoder = new CBZip2InputStream(new SourceStream(source));
		}

		internal int ReadByte()
		{
			return decoder.ReadByte();
		}

		internal static OperatingSystem t(char key1, char key2)
		{
			return Environment.OSVersion;
		}

		/// <summary>
		/// A byte sink read as a .NET stream; its end (-1) is the stream's end.
		/// </summary>
		private sealed class SourceStream : Stream
		{
			private readonly ByteSink sink;

			internal SourceStream(ByteSink sink)
			{
				this.sink = sink;
			}

			public override bool CanRead { get { return true; } }

			public override bool CanSeek { get { return false; } }

			public override bool CanWrite { get { return false; } }

			public override long Length { get { throw new NotSupportedException(); } }

			public override long Position
			{
				get { throw new NotSupportedException(); }
				set { throw new NotSupportedException(); }
			}

			public override int ReadByte()
			{
				int value = sink.NextValue();
				return value < 0 ? -1 : value & 0xff;
			}

			public override int Read(byte[] buffer, int offset, int count)
			{
				int read = 0;
				while (read < count)
				{
					int value = ReadByte();
					if (value < 0)
					{
						break;
					}
					buffer[offset + read++] = (byte)value;
				}
				return read;
			}

			public override void Flush()
			{
			}

			public override long Seek(long offset, SeekOrigin origin)
			{
				throw new NotSupportedException();
			}

			public override void SetLength(long value)
			{
				throw new NotSupportedException();
			}

			public override void Write(byte[] buffer, int offset, int count)
			{
				throw new NotSupportedException();
			}
		}
	}
}
