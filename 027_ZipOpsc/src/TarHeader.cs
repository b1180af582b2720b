namespace ZipOpsc
{
	/// <summary>
	/// A tar header block as the tar worker reads and writes it: the name, the size, the modified
	/// time in seconds since 1970, the 8-byte mode field, the link names, the checksum, the type
	/// flags and the offset of the entry's data (the block after the header).
	/// </summary>
	internal sealed class TarHeader
	{
		internal string Name = "";
		internal long Size;
		internal long ModifiedTime;
		internal byte[] Mode = new byte[8];
		internal string SymLinkName = "";
		internal string HardLinkName = "";
		internal long Checksum;
		internal bool IsDirectory;
		internal bool IsLongName;
		internal long DataOffset;

		/// <summary>A directory entry carries no data.</summary>
		internal void ClearData()
		{
			Size = 0L;
		}
	}
}
