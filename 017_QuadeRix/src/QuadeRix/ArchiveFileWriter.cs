/*
 * Opens an existing archive so entries can be appended in place. The constructor reads the central
 * directory, then hands the file, compression, encoding, Zip64 flag and current entries to a
 * ZipWriterAdapter. Most methods only forward to Writer. PutEntry is the exception: on its first
 * call it moves the reader, the file and Writer to the old central directory offset, so new
 * entries are written over that directory.
 */
using System;
using System.IO;

namespace QuadeRix
{
	internal sealed class ArchiveFileWriter : ZipArchive2, IAuthCredentialSink
	{
		internal sealed class WriteState
		{
			internal int Count;
			internal ScriptContext Source;
		}
		internal ZipWriterAdapter Writer;
		internal RandomAccessFile File = null;
		/// <summary>
		/// Throws IOException before opening anything when path is missing. IsZip64 and Entries are
		/// handed to Writer only after ReadCentralDirectory has run.
		/// </summary>
		public ArchiveFileWriter(string path, CompressionStreamBase compression, string encoding, IBaseWriter writer) : base(writer)
		{
			this.FilePath = path;
			this.TextEncoding = encoding;
			FileWrapper fileWrapper = new FileWrapper(path);
			if (!fileWrapper.Exists())
			{
				throw new IOException("File " + path + " does not exist or has been deleted.");
			}
			this.ArchiveReader = new DataInputReader(path, "rw");
			try
			{
				this.File = this.ArchiveReader.GetFile();
				this.Writer = new ZipWriterAdapter(this.File, compression, encoding);
				this.ReadCentralDirectory();
				this.Writer.SetZip64(this.IsZip64);
				this.Writer.AddEntries(this.Entries);
			}
			catch (ConnectionException ex)
			{
				// On a ConnectionException the reader is flushed, any failure of that flush is
				// ignored, and the original exception is thrown again.
				try
				{
					this.ArchiveReader.Flush();
				}
				catch (Exception)
				{
				}
				throw ex;
			}
		}
		public void SetZip64(bool value)
		{
			this.Writer.SetZip64(value);
		}
		public void SetDirectWrite(bool value)
		{
			this.Writer.SetDirectWrite(value);
		}
		public override void Flush()
		{
			base.Flush();
			this.Writer.Flush();
		}
		public void PutEntry(ArchiveEntry entry)
		{
			// Runs only while CentralDirectoryOffset is nonzero. Clearing it below makes later
			// calls skip this block, so only the first entry is positioned at the old directory
			// offset, where the restore point is also marked.
			if (this.CentralDirectoryOffset != 0L)
			{
				this.ArchiveReader.SeekTo(this.CentralDirectoryOffset);
				this.File.SeekSafe(this.CentralDirectoryOffset);
				this.Writer.SetOffset(this.CentralDirectoryOffset);
				this.Writer.MarkRestorePoint();
				this.CentralDirectoryOffset = 0L;
			}
			this.Writer.PutEntry(entry);
		}
		/// <summary>
		/// Delegates to Writer, which the first PutEntry gave a restore point at the old central
		/// directory offset.
		/// </summary>
		public void RollbackRestore()
		{
			this.Writer.RollbackRestore();
		}
		public void WriteBlock(byte[] buffer, int offset, int length)
		{
			this.Writer.WriteBlock(buffer, offset, length);
		}
		public void Write(int value)
		{
			this.Writer.Write(value);
		}
		public void SetCompressionLevel(int level)
		{
			this.Writer.SetCompressionLevel(level);
		}
		public void CloseEntry()
		{
			this.Writer.CloseEntry();
		}
		public void FinishArchive()
		{
			this.Writer.FinishArchive();
		}
		public void SetComment(string comment)
		{
			this.Writer.SetComment(comment);
		}
		public void SetOffset(long offset)
		{
			this.Writer.SetOffset(offset);
		}

		[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto)]
		internal struct HeaderData
		{
			internal int o;
			internal CellRange d;
			internal CellRange b;
			internal string R;
			internal string n;
			internal string v;
			internal string y;
		}

		internal static System.Reflection.ParameterInfo[] GetParameters<T0>(T0 method, int key1, int key2) where T0 : System.Reflection.MethodBase
		{
			return method.GetParameters();
		}
	}
}
