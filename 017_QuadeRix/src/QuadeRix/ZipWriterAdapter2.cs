using System;
namespace QuadeRix
{
	/// <summary> Writes entries into a zip archive one after another by
	/// passing the calls on to a zip entry writer.
	/// </summary>
	internal sealed class ZipWriterAdapter2 : IWriteBuffer
	{
		private ZipEntryWriter entryWriter;
		
		/// <summary> Adds the entries that are already in the archive.
		/// </summary>
		/// <param name="entries">the existing entries
		/// </param>
		public void AddEntries(ZipEntry[] entries)
		{
			this.entryWriter.AddEntries(entries);
		}
		
		public void SetTrackCrc(bool value)
		{
			// The value passed here sets the writer's Zip64 mode.
			this.entryWriter.SetZip64(value);
		}
		public void SetOffset(long offset)
		{
			this.entryWriter.SetOffset(offset);
		}
		public void SetLevel(int level)
		{
			this.entryWriter.SetLevel(level);
		}
		public void SetIgnoreStreamEnd(bool value)
		{
			this.entryWriter.jyh.SetCloseInner(value);
		}
		
		/// <summary> Creates a zip writer on a data file.
		/// </summary>
		/// <param name="file">the data file
		/// </param>
		/// <param name="compressor">the compressor
		/// </param>
		/// <param name="encoding">the character encoding
		/// </param>
		public ZipWriterAdapter2(DataFile file, CompressorBase compressor, System.String encoding)
		{
			// A data file gets a writer that supports restore points, needed for header rewrites
			// and RestoreEntries.
			this.entryWriter = new ZipEntryWriter((IReadBuffer)new ArchiveWriter3(file), compressor, encoding);
		}
		
		public ZipWriterAdapter2(InputStream stream, CompressorBase compressor, System.String encoding)
		{
			// This writer is built on a buffered writer.
			this.entryWriter = new ZipEntryWriter((IReadBuffer)new BufferedWriter(stream, null), compressor, encoding);
		}
		
		/// <summary> Begins writing a new entry for this zip file. 
		/// </summary>
		public void BeginEntry(ZipEntry entry)
		{
			this.entryWriter.WriteLocalHeader(entry);
		}
		
		public void CloseEntry()
		{
			this.entryWriter.CloseEntry();
		}
		
		/// <summary> Writes the next block of data to the current entry.
		/// 
		/// </summary>
		/// <param name="data">the data to write
		/// </param>
		/// <param name="offset">the offset into the data
		/// </param>
		/// <param name="length">the length of data
		/// </param>
		public void WriteBytes(byte[] data, int offset, int length)
		{
			this.entryWriter.Write(data, offset, length);
		}
		
		public void WriteByte(int value)
		{
			System.Array single = new byte[1];
			((byte[])single)[0] = (byte) value;
			this.WriteBytes((byte[]) single, 0, 1);
		}
		
		public void FinishArchive()
		{
			this.entryWriter.FinishArchive();
		}

	    public void Close()
		{
			this.entryWriter.Close();
		}
		
		/// <summary> Sets the zip file comment.
		/// </summary>
		/// <param name="comment">the comment.
		/// </param>
		public void SetComment(System.String comment)
		{
			this.entryWriter.SetCommentText(comment);
		}
		public void MarkRestorePoint()
		{
			this.entryWriter.MarkRestore();
		}
		
		public void RestoreEntries()
		{
			this.entryWriter.RestoreEntries();
		}
		[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto)]
internal struct DirectoryRecord
		{
			internal TextBuffer2 buffer;
			internal IKeyedWriter writer;
		}
		[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto)]
internal struct EntryCache
		{
			internal TypedList<ConfigFile> Items;
		}
	}
}
