namespace QuadeRix
{
	/// <summary>
	/// The role SecureTransport takes beside IHeaderParser and IClientSession, the roles its
	/// SocketAdapter reports through; nothing is called through it.
	/// </summary>
	internal interface IConnection
	{
	}
}
