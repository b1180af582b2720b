/*
 * Presents a ZipOutput as a StreamWrapper, so bytes written to it become data of the current
 * entry, and the other members pass straight to the writer. The writer always uses a
 * BufferedZipSink over the given stream. Passing a chunk writer stops that sink recording restore
 * marks, so CloseEntry then appends data descriptors.
 */
namespace QuadeRix {
using MelmeTro.help.mft.pg_zip_writer_rst;
using MelmeTro;
using MelmeTro.help.mft;
using MelmeTro.DatabaseOps;
using System.Data.Common;
using System.Data.SqlClient;
using System.Management;

internal sealed class ZipStream : StreamWrapper, IAuthCredentialSink
{
		protected internal ZipOutput Writer;
		public ZipStream()
		{
		}
		public void SetOffset(long offset)
		{
			Writer.SetOffset(offset);
		}
		public ZipStream(StreamWrapper stream, CompressionStreamBase compressor, string encodingName, IChunkWriter2 chunkWriter)
		{
			Writer = new ZipOutput(new BufferedZipSink(stream, chunkWriter), compressor, encodingName);
		}
		public ZipStream(StreamWrapper stream, string encodingName, IChunkWriter2 chunkWriter)
		{
			Writer = new ZipOutput(new BufferedZipSink(stream, chunkWriter), encodingName);
		}
		public void SetZip64(bool enabled)
		{
			Writer.SetZip64(enabled);
		}
		public void SetCompressionLevel(int level)
		{
			Writer.SetCompressionLevel(level);
		}
		public void SetDirectWrite(bool enabled)
		{
			Writer.Sink.SetDirectWrite(enabled);
		}
		public void PutEntry(ArchiveEntry entry)
		{
			Writer.PutNextEntry(entry);
		}
		public void CloseEntry()
		{
			Writer.CloseEntry();
		}
		public override void WriteBlock(byte[] buffer, int offset, int count)
		{
			Writer.Write(buffer, offset, count);
		}
		/// <summary>
		/// Wraps the byte in a one-element array so it takes the block write path.
		/// </summary>
		public override void Write(int value)
		{
			byte[] single = new byte[1];
			single[0] = (byte)value;
			WriteBlock(single, 0, 1);
		}
		public void FinishArchive()
		{
			Writer.WriteCentralDirectory();
		}
		/// <summary>
		/// Closes the writer, which writes the central directory and closes the sink, so no entry
		/// can follow.
		/// </summary>
		public override void Flush()
		{
			Writer.Close();
		}
		public void SetComment(string text)
		{
			Writer.SetComment(text);
		}
}
}
