/*
 * Forwards each call to a ZipOutput and picks its sink by constructor. A RandomAccessFile gets a
 * RestorableZipSink, which supports MarkRestorePoint and RollbackRestore. A StreamWrapper gets a
 * BufferedZipSink with no chunk writer, and on that path RollbackRestore throws, since ZipOutput
 * rolls back only over a RestorableZipSink.
 */
namespace QuadeRix {
using MelmeTro.help.mft.pg_zip_writer_rst;
using MelmeTro;
using MelmeTro.help.mft;
using MelmeTro.DatabaseOps;
using System.Data.Common;
using System.Data.SqlClient;
using System.Management;

internal sealed class ZipWriterAdapter : IAuthCredentialSink
{
		private ZipOutput output;
		public void AddEntries(ArchiveEntry[] entries)
		{
			output.AddEntries(entries);
		}
		public void SetZip64(bool enabled)
		{
			output.SetZip64(enabled);
		}
		public void SetOffset(long offset)
		{
			output.SetOffset(offset);
		}
		public void SetCompressionLevel(int level)
		{
			output.SetCompressionLevel(level);
		}
		public void SetDirectWrite(bool enabled)
		{
			output.Sink.SetDirectWrite(enabled);
		}
		public ZipWriterAdapter(RandomAccessFile file, CompressionStreamBase compressor, string encodingName)
		{
			output = new ZipOutput(new RestorableZipSink(file), compressor, encodingName);
		}
		public ZipWriterAdapter(StreamWrapper stream, CompressionStreamBase compressor, string encodingName)
		{
			// With no chunk writer the sink can seek back to patch local headers when the stream
			// is seekable.
			output = new ZipOutput(new BufferedZipSink(stream, null), compressor, encodingName);
		}
		public void PutEntry(ArchiveEntry entry)
		{
			output.PutNextEntry(entry);
		}
		public void CloseEntry()
		{
			output.CloseEntry();
		}
		public void WriteBlock(byte[] buffer, int offset, int count)
		{
			output.Write(buffer, offset, count);
		}
		public void Write(int value)
		{
			byte[] single = new byte[1];
			single[0] = (byte)value;
			WriteBlock(single, 0, 1);
		}
		public void FinishArchive()
		{
			output.WriteCentralDirectory();
		}
		/// <summary>
		/// Closes rather than flushes: the central directory is written and the sink closed.
		/// </summary>
		public void Flush()
		{
			output.Close();
		}
		public void SetComment(string text)
		{
			output.SetComment(text);
		}
		public void MarkRestorePoint()
		{
			output.MarkRestorePoint();
		}
		/// <summary>
		/// Throws unless built from a RandomAccessFile and MarkRestorePoint ran first.
		/// </summary>
		public void RollbackRestore()
		{
			output.RollbackToRestorePoint();
		}
		[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto)]
		internal struct ZipEntryState
		{
			internal byte[] Data;
			internal bool Enabled;
			internal byte[] KeyData;
			internal byte[] SaltData;
			internal string Name;
			internal string Comment;
			internal InputStream Input;
			internal bool Encrypted;
			internal int Length;
			internal IIndexedWriter Writer;
			internal bool Completed;
		}
}
}
