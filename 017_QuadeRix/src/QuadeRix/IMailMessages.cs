namespace QuadeRix
{
	/// <summary>
	/// Marks the owner of a mail session (MailClient, MailClientWrapper, IRemoteSession); the
	/// sessions call it through IMetadataWriter and IClientSession only.
	/// </summary>
	internal interface IMailMessages
	{
	}
}
