using FenreNix;

namespace ZipOpsc
{
	/// <summary>
	/// An entry of the tar worker's list, a TarEntry of the archive engine in the slots its zip
	/// worker uses (ZipArchive.LoadEntries): the modified time in ticks is held as its Size, the
	/// size as its CompressedSize and the compressed size as its Timestamp, so the engine's
	/// extractor reads a tar entry as it reads a zip entry. The path is the file the entry comes
	/// from or goes to; a name read from an archive is its path too.
	/// </summary>
	internal sealed class FileItem : FenreNix.TarEntry
	{
		private string symLink = "";
		private string hardLink = "";

		public string GetName() { return GetEntryName(); }
		public void SetName(string name) { SetEntryName(name); SetFullPath(name); }
		public string GetPath() { return GetFullPath(); }
		public long GetModifiedTime() { return base.GetSize(); }
		public void SetModifiedTime(long ticks) { base.SetSize(ticks); }
		public new long GetSize() { return GetCompressedSize(); }
		public new void SetSize(long size) { base.SetCompressedSize(size); if (GetTimestamp() == -1) SetTimestamp(size); }
		public new void SetCompressedSize(long size) { SetTimestamp(size); }
		public void SetDirectory(bool directory) { SetEntryType(directory ? EntryTypeDirectory : EntryTypeFile); }
		public void SetFlags(int flags) { SetUserId(flags); }
		public byte[] GetMode() { return GetData(); }
		public void SetMode(byte[] mode) { SetData(mode); }
		public ByteSink GetInputStream() { return GetParent(); }
		public string GetSymLink() { return symLink; }
		public void SetSymLink(string name) { symLink = name == null ? "" : name; }
		public string GetHardLink() { return hardLink; }
		public void SetHardLink(string name) { hardLink = name == null ? "" : name; }
	}
}
