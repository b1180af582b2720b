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

		/// <summary>True while keys are being exchanged again, when no channel data may be sent.</summary>
		public bool en() { return Rekeying; }

		/// <summary>Closes the channel a finished TransferPump relayed over.</summary>
		public void dn(string channelId) { CloseChannelById(channelId); }
	}
}
