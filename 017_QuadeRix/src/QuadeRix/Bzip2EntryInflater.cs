using System;
using System.IO;
using Org.BouncyCastle.Utilities.Bzip2;

namespace QuadeRix
{
	/// <summary>
	/// The bzip2 inflater of Bzip2InputStream: once input is there it builds BouncyCastle's bzip2 decoder over
	/// an AuthReadStream of its input (which asks Bzip2InputStream for more when the input is used up) and
	/// copies the decoded bytes into the output window.
	/// </summary>
	internal sealed class Bzip2EntryInflater : FenreNix.Inflater
	{
		private const int StateStarting = 1;
		private const int StateFinished = 14;

		private Bzip2InputStream callback;
		private CBZip2InputStream decoder;

		protected internal override bool DecodeBlock()
		{
			try
			{
				switch (State)
				{
					case 0:
						if (Input.AvailableBytes() < 1)
						{
							return false;
						}
						decoder = new CBZip2InputStream(new SourceStream(new AuthReadStream(Input, callback)));
						State = StateStarting;
						break;
					case StateStarting:
						break;
					case StateFinished:
						State = 7;
						return true;
					case 7:
						return false;
					default:
						throw new ConnectionException(199, "End of case statement!");
				}
				while (Window.FreeSpace() > 0)
				{
					int value = decoder.ReadByte();
					if (value == -1)
					{
						State = 7;
						return true;
					}
					Window.WriteLiteral(value);
				}
				return false;
			}
			catch (ConnectionException)
			{
				throw;
			}
			catch (Exception)
			{
				throw new ConnectionException(104, "Error decoding compressed data.");
			}
		}

		/// <summary>An early end of the compressed stream marks it finished instead of throwing.</summary>
		public override void ThrowEndedEarly()
		{
			State = StateFinished;
		}

		public void SetCallback(Bzip2InputStream value)
		{
			callback = value;
		}

		/// <summary>An AuthReadStream read as a .NET stream; its end (-1) is the stream's end.</summary>
		private sealed class SourceStream : Stream
		{
			private readonly AuthReadStream source;

			internal SourceStream(AuthReadStream source)
			{
				this.source = source;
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
				int value = source.ReadByte();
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

			public override void Flush() { }
			public override long Seek(long offset, SeekOrigin origin) { throw new NotSupportedException(); }
			public override void SetLength(long value) { throw new NotSupportedException(); }
			public override void Write(byte[] buffer, int offset, int count) { throw new NotSupportedException(); }
		}
	}
}
