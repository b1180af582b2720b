/*
 * Read-only Stream adapter over the ByteChannel held in C, which lets code that expects a
 * System.IO.Stream consume channel data. Read and ReadByte pull from the channel, and Close and
 * Flush forward to its s and H members. Every seek, length, position and write member throws
 * NotSupportedException.
 */
namespace shared30v
{
	internal partial class ReadOnlyBridgeStream : System.IO.Stream
	{
		internal ReadOnlyBridgeStream(ByteChannel channel)
		{
			this.C = channel;
		}

		static ReadOnlyBridgeStream()
		{
			RuntimeInitializer.O();
		}

		public override void Close()
		{
			this.C.s();
		}

		public override void Flush()
		{
			this.C.H();
		}

		public override int Read(byte[] buffer, int offset, int count)
		{
			int read = this.C.I(buffer, offset, count);

			// A -1 from the channel becomes 0, the value Stream.Read callers treat as end of
			// stream. Any other count passes through unchanged.
			if (read == -1)
			{
				return 0;
			}

			return read;
		}

		public override int ReadByte()
		{
			// Returned unchanged, so whatever C.Y yields reaches the caller, including -1, which
			// Stream.ReadByte uses for end of stream.
			int value = this.C.Y();
			return value;
		}

		public override long Seek(long offset, System.IO.SeekOrigin origin)
		{
			throw new System.NotSupportedException("Seeking not supported.");
		}

		public override void SetLength(long value)
		{
			throw new System.NotSupportedException("SetLength not supported.");
		}

		public override void Write(byte[] buffer, int offset, int count)
		{
			throw new System.NotSupportedException("Write not supported.");
		}

		public override void WriteByte(byte value)
		{
			throw new System.NotSupportedException("Write not supported.");
		}

		public override bool CanRead
		{
			get
			{
				return true;
			}
		}

		public override bool CanSeek
		{
			get
			{
				return false;
			}
		}

		public override bool CanWrite
		{
			get
			{
				return false;
			}
		}

		public override long Length
		{
			get
			{
				throw new System.NotSupportedException("Length property not supported.");
			}
		}

		public override long Position
		{
			get
			{
				throw new System.NotSupportedException("Position property not supported.");
			}
			set
			{
				throw new System.NotSupportedException("Length property not supported.");
			}
		}
	}
}
