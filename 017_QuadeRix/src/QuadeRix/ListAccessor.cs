namespace QuadeRix
{
	/// <summary>Holds the state of a SecureShellClient2 transfer.</summary>
	internal sealed class ListAccessor
	{
		/// <summary>The channel of the running transfer, its local and remote file, its state and
		/// whether it waits for a status reply; the access time and whether file times are kept.</summary>
		internal struct SessionSettings
		{
			internal string channelId;

			internal string localFile;

			internal string remoteFile;

			internal int state;

			internal bool awaitingStatus;

			internal bool streamingMode;

			internal string oemSerialNumber;

			internal bool preserveTimes;

			internal long accessTimeMillis;
		}
	}
}
