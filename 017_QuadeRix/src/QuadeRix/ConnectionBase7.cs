namespace QuadeRix
{
	/// <summary>
	/// The role shared by the remote queries (IRemoteQuery: Pop3Connection, ConnectionFacade3); nothing calls a member through it.
	/// </summary>
	internal interface ConnectionBase7
	{
	}
}
