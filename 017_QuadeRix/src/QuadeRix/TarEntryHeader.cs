namespace QuadeRix
{
	/// <summary>
	/// One entry of a tar archive as TarArchiveComponent reads and writes its 512-byte header:
	/// the name, the mode field, the data length (LastModified), the modification time in
	/// milliseconds (UserId), the stored checksum (GroupId), where the entry's data starts (Size),
	/// the long and linked names (UserName, GroupName) and the directory and long-name flags.
	/// </summary>
	internal sealed class TarEntryHeader
	{
		internal string FileName = "";
		internal byte[] ModeBytes = TarHeader.CreateModeField(new byte[] { (byte)'6', (byte)'4', (byte)'4' });
		internal long LastModified;
		internal long UserId;
		internal long GroupId;
		internal long Size;
		internal string UserName = "";
		internal string GroupName = "";
		internal bool IsDirectory;
		internal bool IsSymlink;

		/// <summary>
		/// Adds the execute bit to each permission digit that can read, as a directory needs
		/// ("644" becomes "755").
		/// </summary>
		internal void ApplyExecutableBits()
		{
			for (int i = 4; i < 7; i++)
			{
				int digit = this.ModeBytes[i] - '0';
				if ((digit & 4) != 0)
				{
					this.ModeBytes[i] = (byte)('0' + (digit | 1));
				}
			}
		}
	}
}
