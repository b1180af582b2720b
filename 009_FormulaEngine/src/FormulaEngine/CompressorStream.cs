/*
 * Compresses caller bytes through a CompressionEncoder and writes the result to an IOutputStream.
 * WriteChunks feeds input to the engine in slices. DeflateChunk repeatedly pulls up to 4096
 * compressed bytes into the shared buffer and passes them to XorKeystream, which masks them
 * through Checksum when one is set and then writes them to Sink. At the end, Finish or Complete
 * drains what the engine still holds. The WriteUInt helpers put little-endian integers straight
 * into Sink.
 */
using System.IO;
namespace FormulaEngine
{
	internal class CompressorStream
	{
		/// <summary>
		/// While this is null, XorKeystream writes the bytes unchanged.
		/// </summary>
		protected internal CipherKeys Checksum = null;
		private byte[] buffer = null;
		protected internal CompressionEncoder Engine = null;
		protected internal IOutputStream Sink = null;
		public CompressorStream(IOutputStream sink, CompressionEncoder engine)
		{
			this.Sink = sink;
			this.buffer = new byte[4096];
			this.Engine = engine;
		}
		public void WriteHeader(int header)
		{
			if (this.Engine is IHeaderWriter)
			{
				((IHeaderWriter)this.Engine).ww(header);
			}
		}
		/// <summary>
		/// Returns the count from Compress, so zero means nothing was written in this round.
		/// </summary>
		private int DeflateChunk()
		{
			int num = this.Engine.Compress(this.buffer, 0, this.buffer.Length);
			this.XorKeystream(this.buffer, num);
			int result = num;
			return result;
		}
		public void XorKeystream(byte[] data, int length)
		{
			if (this.Checksum != null)
			{
				// For each byte, Checksum.wc is read before Checksum.wI receives the unmasked
				// byte, so swapping these two calls changes every output byte.
				for (int i = 0; i < length; i++)
				{
					byte b = (byte)(data[i] ^ this.Checksum.wc());
					this.Checksum.wI(data[i]);
					data[i] = b;
				}
			}
			if (length > 0)
			{
				this.Sink.L(data, 0, length);
			}
		}
		public virtual void WriteChunks(byte[] data, int offset, int length)
		{
			while (length > 0)
			{
				// Example: 2500 bytes go in as slices of 1000, 1000 and 500.
				int num = (length < 1000) ? length : 1000;
				this.Engine.SetInput(data, offset, num);
				while (!this.Engine.IsInputExhausted())
				{
					// A round that yields nothing while the slice is not yet used up throws,
					// rather than looping forever.
					if (this.DeflateChunk() <= 0 && !this.Engine.IsInputExhausted())
					{
						throw new IOException("Failed to deflate input.");
					}
				}
				offset += num;
				length -= num;
			}
		}
		public virtual void Finish()
		{
			this.Engine.Start();
			while (!this.Engine.IsFinished())
			{
				this.DeflateChunk();
			}
			this.Sink.wn();
		}
		public virtual void Complete()
		{
			this.Engine.Finish();
			while (!this.Engine.IsIdle())
			{
				if (this.DeflateChunk() <= 0 && !this.Engine.IsIdle())
				{
					throw new ProcessingException(199, "Unable to deflate all input.");
				}
			}
			// The result goes to XorKeystream only when the count is positive.
			int num = this.Engine.WriteEmptyStoredBlock(this.buffer, 0, this.buffer.Length);
			if (num > 0)
			{
				this.XorKeystream(this.buffer, num);
			}
			this.Sink.wn();
		}
		public virtual void Flush()
		{
			this.Sink.wS();
		}
		protected internal void WriteUInt16(int value)
		{
			this.Sink.wk((byte)value);
			this.Sink.wk((byte)(value >> 8));
		}
		/// <summary>
		/// Example: 0x12345678 goes out as the bytes 78 56 34 12.
		/// </summary>
		protected internal void WriteUInt32(int value)
		{
			this.WriteUInt16(value);
			this.WriteUInt16(value >> 16);
		}
		protected internal void WriteUInt64(long value)
		{
			this.WriteUInt32((int)value);
			this.WriteUInt32((int)(value >> 32));
		}
	}
}
