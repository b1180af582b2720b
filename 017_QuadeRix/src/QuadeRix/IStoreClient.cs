namespace QuadeRix
{
	/// <summary>
	/// The SSL events a connection host (ConnectionHost) passes to the component that owns it:
	/// a connection's SSL status, and the certificate a client authenticates with.
	/// </summary>
	internal interface IStoreClient
	{
		void NotifyAliasSet(string connectionId, string status);

		void NotifyPermissionsSet(string connectionId, byte[] certificate, string subject, string issuer, string status, bool[] accept);
	}
}
