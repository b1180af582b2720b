namespace QuadeRix
{
	/// <summary>Holds the settings ScpFileTransfer keeps in its scpState field.</summary>
	internal sealed class ScpFileTransferState
	{
		/// <summary>
		/// The local file, the local path of the file being received, the permissions of uploaded files,
		/// whether existing files are overwritten, whether file data is being received, the recursive flag,
		/// whether an exec channel is open and the access time sent with a file.
		/// </summary>
		internal sealed class ScpSettings
		{
			internal string LocalFile;
			internal string LocalPath;
			internal string Permissions;
			internal bool Overwrite;
			internal bool ReceivingData;
			internal bool Recursive;
			internal bool ChannelOpen;
			internal int AccessTime;
		}
	}
}
