/*
 * Appends entries to an existing zip archive. The constructor reads the archive's central
 * directory and hands the existing entries to a ZipWriterFacade, and the other methods forward
 * writes to that facade. The first WriteEntry moves the write position back to the old central
 * directory so new entries overwrite it. WriteCentralDirectory then writes a fresh directory.
 */
using System.IO;

namespace SyleNia
{
	/// <summary>
	/// Opens an existing archive file so that new entries can be added to it.
	/// </summary>
	internal sealed class ArchiveFileStream : ZipArchive2, IEncryptionSink
	{
		internal ZipWriterFacade archiveWriter;

		internal FileWriter fileSource;

		public ArchiveFileStream(string path, DeflateStreamBase deflater, string charset, IArchiveEntryWriter entryWriter) : base(entryWriter)
		{
			fileSource = null;
			Charset = charset;
			FileHandle file = new FileHandle(path);
			// The file must already exist, and nothing here creates it.
			if (!file.Exists())
			{
				throw new IOException("File " + path + " does not exist or has been deleted.");
			}
			Reader = new ArchiveReader(path, "rw");
			fileSource = Reader.GetFileWriter();
			archiveWriter = new ZipWriterFacade(fileSource, deflater, charset);
			// This must run before the two calls below, which pass on IsZip64 and Entries as read
			// from the central directory.
			ReadCentralDirectory();
			archiveWriter.SetStreamFlag(IsZip64);
			archiveWriter.AddEntries(Entries);
		}

		public void SetStreamFlag(bool value)
		{
			archiveWriter.SetStreamFlag(value);
		}

		public void SetOutputFlag(bool value)
		{
			archiveWriter.SetOutputFlag(value);
		}

		public override void Close()
		{
			base.Close();
			archiveWriter.Close();
		}

		public void WriteEntry(IZipEntry entry)
		{
			// A non-zero offset means the old central directory is still in place. This branch
			// runs once, and zeroing the offset makes later entries append directly after the
			// previous one.
			if (CentralDirOffset != 0L)
			{
				Reader.Seek(CentralDirOffset);
				fileSource.Seek(CentralDirOffset);
				archiveWriter.SetArchiveBytes(CentralDirOffset);
				archiveWriter.Rollback();
				CentralDirOffset = 0L;
			}
			archiveWriter.WriteEntry(entry);
		}

		public void Commit()
		{
			archiveWriter.RestoreToMarkedPoint();
		}

		public void WriteBytes(byte[] buffer, int offset, int count)
		{
			archiveWriter.WriteBytes(buffer, offset, count);
		}

		public void WriteByte(int value)
		{
			archiveWriter.WriteByte(value);
		}

		public void SetEntryMode(int mode)
		{
			archiveWriter.SetEntryMode(mode);
		}

		public void CloseEntry()
		{
			archiveWriter.CloseEntry();
		}

		public void WriteCentralDirectory()
		{
			archiveWriter.WriteCentralDirectory();
		}

		public void SetEncodingName(string name)
		{
			archiveWriter.SetEncodingName(name);
		}

		public void SetArchiveBytes(long count)
		{
			archiveWriter.SetArchiveBytes(count);
		}
	}
}
