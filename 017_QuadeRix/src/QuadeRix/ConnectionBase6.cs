namespace QuadeRix
{
	/// <summary>
	/// The role shared by the remote writers (IRemoteWriter: PortConnection, HtmlMailer, ConnectionProxy); nothing calls a member through it.
	/// </summary>
	internal interface ConnectionBase6
	{
	}
}
