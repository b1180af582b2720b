using System;
using System.IO;
namespace QuadeRix
{
	/// <summary> Writes new entries into an existing zip archive file. The
	/// entries are written after the existing ones and the central directory
	/// is rewritten when the archive is finished.
	/// </summary>
	internal sealed class FileBackedZipWriter : ZipArchive3, IWriteBuffer
	{
		
		internal ZipWriterAdapter2 Writer;
		
		internal DataFile DataStream = null;
		
		/// <summary>Open an existing zip archive file for appending entries.
		/// </summary>
		/// <param name="path">the archive file; it must already exist.</param>
		/// <param name="compressor">the compressor to use.</param>
		/// <param name="encoding">the character encoding to use for file names,
		/// set to an empty string for the platform default.</param>
		/// <param name="output">the underlying writer.</param>
		public FileBackedZipWriter(string path, CompressorBase compressor, string encoding, IArrayWriter output) : base(output)
		{
			EncodingName = encoding;
			FileInfoWrapper file = new FileInfoWrapper(path);
			// Appending needs an existing archive; a new archive must be created another way.
			if (!file.Re())
				throw new System.IO.IOException("File " + path + " does not exist or has been deleted.");
			Reader = new DataStream(path, "rw");
			DataStream = Reader.GetRandomAccessFile();
			Writer = new ZipWriterAdapter2(DataStream, compressor, encoding);
			// The existing central directory must be read first so its entries and Zip64 state are
			// known before the writer is set up.
			ReadCentralDirectory();
			Writer.SetTrackCrc(base.UseZip64);
			// The old entries are kept so the rewritten central directory lists them along with
			// the new ones.
			Writer.AddEntries(base.Entries);
		}
		
		public void SetTrackCrc(bool value)
		{
			Writer.SetTrackCrc(value);
		}
		public void SetIgnoreStreamEnd(bool value)
		{
			Writer.SetIgnoreStreamEnd(value);
		}
		public override void Close()
		{
			base.Close();
			Writer.Close();
		}
		public void BeginEntry(ZipEntry entry)
		{
			// Truncate the old central directory before the first new entry.
			if (CentralDirectoryOffset != 0)
			{
				Reader.SetPosition(CentralDirectoryOffset);
				DataStream.SetLength(CentralDirectoryOffset);
				Writer.SetOffset(CentralDirectoryOffset);
				// The restore point sits where the central directory starts, so CompleteEntry can
				// return here and write the directory again.
				Writer.MarkRestorePoint();
				CentralDirectoryOffset = 0;
			}
			Writer.BeginEntry(entry);
		}
		public void CompleteEntry()
		{
			Writer.RestoreEntries();
		}
		/// <summary>  Writes the next block of data to the current entry.
		/// </summary>
		/// <param name="data">the data to write
		/// </param>
		/// <param name="offset">the offset of the data
		/// </param>
		/// <param name="length">the length of the data
		/// </param>
		public void WriteBytes(byte[] data, int offset, int length)
		{
			Writer.WriteBytes(data, offset, length);
		}
		public void WriteByte(int value)
		{
			Writer.WriteByte(value);
		}
		public void SetLevel(int level)
		{
			Writer.SetLevel(level);
		}
		public void CloseEntry()
		{
			Writer.CloseEntry();
		}
		public void FinishArchive()
		{
			Writer.FinishArchive();
		}
		public void SetComment(string comment)
		{
			Writer.SetComment(comment);
		}
		public void SetOffset(long offset)
		{
			Writer.SetOffset(offset);
		}
	}
}
