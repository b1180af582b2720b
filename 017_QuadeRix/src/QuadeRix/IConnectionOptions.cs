namespace QuadeRix
{
	/// <summary>
	/// The role shared by the components that own an HTTP exchange and its settings (As2Receiver,
	/// HttpClientComponent); nothing calls a member through it.
	/// </summary>
	internal interface IConnectionOptions
	{
	}
}
