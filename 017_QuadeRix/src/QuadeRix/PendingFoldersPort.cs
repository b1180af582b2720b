namespace QuadeRix
{
	/// <summary>
	/// A port whose sends wait for a receipt (AS2, AS4, ARIS): besides the common folders it keeps
	/// the messages that wait (Pending) and what the receipt is matched with (PendingInfo) under
	/// its own directory; the send operations, the receipt operations and the retention task
	/// read them.
	/// </summary>
	public abstract class PendingFoldersPort : Port2
	{
		protected PendingFoldersPort(string dataDirectory, string portId) : base(dataDirectory, portId)
		{
		}

		protected override TypedTable<string, string> CreateFolderSettings()
		{
			TypedTable<string, string> folders = base.CreateFolderSettings();
			string home = Port2.GetPortDirectory(DataDirectory(), GetPortId());
			folders.Put("pendingfolder", FileUtils.CombineRelativePath(home, "Pending"));
			folders.Put("pendinginfofolder", FileUtils.CombineRelativePath(home, "PendingInfo"));
			return folders;
		}

		protected override void OnSaved()
		{
			base.OnSaved();
			FileUtils.EnsureDirectory(GetPendingFolder());
			FileUtils.EnsureDirectory(GetPendingInfoFolder());
		}
	}
}
