/*
 * Opens an existing archive file for reading and writing and adds entries to it through
 * ZipWriterFacade. The constructor reads the existing central directory through the base class,
 * then hands its entries and Zip64 setting to the engine. The first Commit truncates the file at
 * the old central-directory offset so new data overwrites it. The other methods delegate to the
 * engine.
 */
using System.IO;

namespace EltaFen
{
	internal sealed class ZipFileWriter : ZipArchive2, yq
	{
		internal ZipWriterFacade Engine;

		internal RandomAccessFile File = null;

		public ZipFileWriter(string m, DeflaterBase w, string z, ProgressSink ab) : base(ab)
		{
			this.NameEncoding = z;
			// Fails with an IOException naming the path when EntryInfo reports false for it.
			if (!new EntryInfo(m).o())
			{
				throw new IOException("File " + m + " does not exist or has been deleted.");
			}
			this.ArchiveStream = new StreamAdapter(m, "rw");
			this.File = this.ArchiveStream.GetFile();
			this.Engine = new ZipWriterFacade(this.File, w, z);
			this.ReadCentralDirectory();
			this.Engine.SetZip64(this.Zip64Required);
			this.Engine.AddEntries(this.Entries);
		}

		public void SetFlagA(bool m)
		{
			this.Engine.SetZip64(m);
		}

		public void SetFlagB(bool m)
		{
			this.Engine.SetCommitOnDispose(m);
		}

		public override void Close()
		{
			base.Close();
			this.Engine.Close();
		}

		public void Commit(ArchiveEntry m)
		{
			// This runs once, because resetting CentralDirectoryOffset to 0 sends later commits
			// straight to PutNextEntry. The restore point is marked after truncation, at the new
			// write offset.
			if (this.CentralDirectoryOffset != 0L)
			{
				this.ArchiveStream.Seek(this.CentralDirectoryOffset);
				this.File.SetLength(this.CentralDirectoryOffset);
				this.Engine.SetArchiveOffset(this.CentralDirectoryOffset);
				this.Engine.MarkRestorePoint();
				this.CentralDirectoryOffset = 0L;
			}
			this.Engine.PutNextEntry(m);
		}

		public void Finish()
		{
			this.Engine.RollBack();
		}

		public void Write(byte[] m, int w, int z)
		{
			this.Engine.Write(m, w, z);
		}

		public void WriteByte(int m)
		{
			this.Engine.WriteByte(m);
		}

		public void SetLevel(int m)
		{
			this.Engine.SetCompressionLevel(m);
		}

		public void Reset()
		{
			this.Engine.CloseEntry();
		}

		public void Flush()
		{
			this.Engine.Finish();
		}

		public void SetComment(string m)
		{
			this.Engine.SetComment(m);
		}

		public void SeekTo(long m)
		{
			this.Engine.SetArchiveOffset(m);
		}

		internal sealed class HolderState
		{
			internal BigNumber State;

			internal HolderState()
			{
			}
		}
	}
}
