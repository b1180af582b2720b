/*
 * Produces a zlib stream in pieces around one deflate encoder. The first CompressRange or Finish
 * output starts with the two-byte zlibHeader. CompressRange returns the compressed bytes ready so
 * far, and Finish flushes the rest and appends the checksum of all input. Checksum and encoder
 * state carry across calls, and each call returns a new array built through the shared 4096-byte
 * state.Buffer.
 */
namespace QuadeRix {
using MelmeTro.help.mft.pg_zip_writer_rst;
using MelmeTro;
using MelmeTro.help.mft;
using MelmeTro.DatabaseOps;
using System;
using System.Data.Common;
using System.Data.SqlClient;
using System.Management;

internal sealed class ZlibDeflater
{
		private static byte[] zlibHeader;
		private CompressionStreamBase deflater;
		private ZlibBuffers.State state;
		public ZlibDeflater()
		{
			state.Buffer = null;
			deflater = null;
			state.HeaderWritten = false;
			state.Checksum = new Adler32Checksum();
			state.Buffer = new byte[4096];
			deflater = new DeflateEncoder();
		}
		public void SetLevel(int level)
		{
			bool notDeflater = !(deflater is DeflateEncoder);
			if (!notDeflater)
			{
				((DeflateEncoder)deflater).SetLevel(level);
			}
		}
		/// <summary>
		/// Reads at most one buffer of output and returns the count, 0 when nothing is ready.
		/// </summary>
		private int DrainOutput(ByteBuffer5 output)
		{
			int read = deflater.ReadBytes(state.Buffer, 0, state.Buffer.Length);
			if (read > 0)
			{
				output.AppendRange(state.Buffer, 0, read);
			}
			return read;
		}
		public byte[] Compress(byte[] data)
		{
			return this.CompressRange(data, 0, data.Length);
		}
		public byte[] CompressRange(byte[] data, int offset, int count)
		{
			ByteBuffer5 output = new ByteBuffer5();
			int chunk;
			if (!state.HeaderWritten)
			{
				this.WriteHeader(output);
				state.HeaderWritten = true;
			}
			state.Checksum.Update(data, offset, count);
			while (count > 0)
			{
				// Each slice of at most 1000 bytes is drained until the encoder reports it
				// exhausted; a drain that yields nothing while input remains throws instead of
				// looping. 2500 bytes go in as 1000, 1000 and 500.
				chunk = count < 1000 ? count : 1000;
				deflater.SetInputRange(data, offset, chunk);
				while (!deflater.IsInputExhausted())
				{
					if (!(this.DrainOutput(output) > 0) && !deflater.IsInputExhausted())
					{
						throw new System.IO.IOException("Failed to deflate input.");
					}
				}
				offset += chunk;
				count -= chunk;
			}
			return output.ToArray() as byte[];
		}
		public byte[] Finish()
		{
			ByteBuffer5 output = new ByteBuffer5();
			if (!state.HeaderWritten)
			{
				this.WriteHeader(output);
			}
			// Remaining data is drained before the encoder is set to finish, and the checksum goes
			// last.
			output.Append(this.CompressRemaining());
			deflater.SetStateReady();
			while (!deflater.IsFinished())
			{
				this.DrainOutput(output);
			}
			this.WriteChecksum(output);
			return output.ToArray() as byte[];
		}
		public byte[] CompressRemaining()
		{
			ByteBuffer5 output = new ByteBuffer5();
			deflater.SetStateCompleted();
			// Drains until IsInitial, throwing if a drain yields no bytes first; a final
			// ReadWithFill picks up what is left.
			while (!deflater.IsInitial())
			{
				if (!(this.DrainOutput(output) > 0) && !deflater.IsInitial())
				{
					throw new ConnectionException(199, "Unable to deflate all input.");
				}
			}
			int read = deflater.ReadWithFill(state.Buffer, 0, state.Buffer.Length);
			output.AppendRange(state.Buffer, 0, read);
			return output.ToArray() as byte[];
		}
		private void WriteHeader(ByteBuffer5 output)
		{
			output.AppendRange(zlibHeader, 0, 2);
		}
		private void WriteChecksum(ByteBuffer5 output)
		{
			byte[] checksumBytes = state.Checksum.GetChecksumBytes() as byte[];
			output.AppendRange(checksumBytes, 0, checksumBytes.Length);
		}
		static ZlibDeflater()
		{
			byte[] header = new byte[2];
			header[0] = 120;
			header[1] = 156;
			zlibHeader = header;
		}
}
}
