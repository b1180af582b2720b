namespace QuadeRix
{
	/// <summary>
	/// The SSH session behind SshConnection, whose channels TransferPump relays data over.
	/// </summary>
	internal partial class FileAttributeHelper : SshClientSession
	{
		public FileAttributeHelper(object owner, object context)
			: base(owner, context)
		{
		}

		/// <summary>Sets the record length of the channel with the given id.</summary>
		public void T(string channelId, int recordLength) { GetChannel(channelId).SetRecordLength(recordLength); }

		/// <summary>Opens a direct TCP channel to host:port, from this side's local address.</summary>
		public void OpenDirectChannel(string host, int port) { ReadProperty(host, port, GetLocalHost(), GetLocalPort()); }

		/// <summary>True while keys are being exchanged again, when no channel data may be sent.</summary>
		public bool IsRekeying() { return Rekeying; }

		/// <summary>Closes the channel a finished TransferPump relayed over.</summary>
	}
}
