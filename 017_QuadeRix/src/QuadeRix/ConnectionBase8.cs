namespace QuadeRix
{
	/// <summary>
	/// The role shared by the remote transfers (IRemoteTransfer: MailClient2, ConnectionWrapper5); nothing calls a member through it.
	/// </summary>
	internal interface ConnectionBase8
	{
	}
}
