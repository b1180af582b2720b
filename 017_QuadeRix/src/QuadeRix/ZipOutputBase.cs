using System.IO;

namespace QuadeRix
{
	/// <summary>
	/// The writer base of ZipOutput (the zip writer of ZipArchiver, ZipStream and ZipWriterAdapter),
	/// as ZipWriterCore is for ZipEntryWriter: it feeds an entry's data to the compressor, writes
	/// what comes out through the legacy zip cipher when one is set, finishes an entry's
	/// compression, and writes little-endian numbers to the sink.
	/// </summary>
	internal class ZipOutputBase
	{
		internal IAuthTokenSource Sink;

		protected internal CompressionStreamBase Compressor;

		protected internal ElementList Entries;

		protected internal ZipCrypto Keys;

		protected internal CryptoSessionKeys CryptoKeys;

		protected internal Crc32 Crc;

		private byte[] outputBuffer = new byte[1024 * 4];

		public ZipOutputBase(IAuthTokenSource sink, CompressionStreamBase compressor)
		{
			this.Sink = sink;
			this.Compressor = compressor;
		}

		public ZipOutputBase(IAuthTokenSource sink) : this(sink, new DeflateEncoder())
		{
		}

		/// <summary>
		/// Only the deflate compressor takes a level; the others ignore it.
		/// </summary>
		public void SetCompressionLevel(int level)
		{
			if (this.Compressor is DeflateEncoder)
			{
				((DeflateEncoder)this.Compressor).SetLevel(level);
			}
		}

		private int DrainOutput()
		{
			int count = this.Compressor.ReadBytes(this.outputBuffer, 0, this.outputBuffer.Length);
			this.WriteCompressed(this.outputBuffer, count);
			return count;
		}

		/// <summary>
		/// Encrypts in place with the legacy zip cipher when one is set, then writes.
		/// </summary>
		public void WriteCompressed(byte[] data, int count)
		{
			if (this.Keys != null)
			{
				for (int i = 0; i < count; i++)
				{
					byte encrypted = (byte)(data[i] ^ this.Keys.GetKeyStreamByte());
					this.Keys.UpdateKeys(data[i]);
					data[i] = encrypted;
				}
			}
			if (count > 0)
			{
				this.Sink.Write(data, 0, count);
			}
		}

		/// <summary>
		/// Input goes to the compressor in pieces of at most 1000 bytes, and its output is written
		/// until it asks for more.
		/// </summary>
		public virtual void Write(byte[] data, int offset, int length)
		{
			while (length > 0)
			{
				int count = length < 1000 ? length : 1000;
				this.Compressor.SetInputRange(data, offset, count);
				while (!this.Compressor.IsInputExhausted())
				{
					if (this.DrainOutput() <= 0 && !this.Compressor.IsInputExhausted())
					{
						throw new IOException("Failed to deflate input.");
					}
				}
				offset += count;
				length -= count;
			}
		}

		/// <summary>
		/// Writes out everything the compressor holds so far (a sync flush), leaving the stream
		/// open for more input.
		/// </summary>
		public virtual void Flush()
		{
			this.Compressor.SetStateReady();
			while (!this.Compressor.IsFinished())
			{
				this.DrainOutput();
			}
		}

		/// <summary>
		/// Ends the current entry's compressed data: the compressor is told the input is complete
		/// and everything it still holds is written.
		/// </summary>
		public virtual void WriteCentralDirectory()
		{
			this.Compressor.SetStateCompleted();
			while (!this.Compressor.IsInitial())
			{
				if (this.DrainOutput() <= 0 && !this.Compressor.IsInitial())
				{
					throw new ProtocolException(199, "Unable to deflate all input.");
				}
			}
			int count = this.Compressor.ReadWithFill(this.outputBuffer, 0, this.outputBuffer.Length);
			if (count > 0)
			{
				this.WriteCompressed(this.outputBuffer, count);
			}
		}

		public virtual void Close()
		{
			this.Sink.Close();
		}

		protected internal void WriteShort(int value)
		{
			this.Sink.WriteByte((byte)value);
			this.Sink.WriteByte((byte)(value >> 8));
		}

		protected internal void WriteInt(int value)
		{
			this.WriteShort(value);
			this.WriteShort(value >> 16);
		}

		protected internal void WriteLong(long value)
		{
			this.WriteInt((int)value);
			this.WriteInt((int)(value >> 32));
		}
	}
}
