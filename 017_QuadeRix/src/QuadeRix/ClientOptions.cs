namespace QuadeRix
{
	/// <summary>
	/// The options a CryptoServiceProxy is created with (or given through SetConfiguration) and
	/// keeps; providers derive from it.
	/// </summary>
	public class ClientOptions
	{
	}
}
