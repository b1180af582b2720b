namespace QuadeRix
{
	/// <summary>
	/// Marks a mail client session (MailSessionClient, ProtocolSession, IRemoteReader); their callers
	/// reach them through IRowCounter and IClientSession only.
	/// </summary>
	internal interface IMailClient
	{
	}
}
