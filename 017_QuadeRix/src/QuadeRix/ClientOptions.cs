namespace QuadeRix
{
	/// <summary>
	/// What a CryptoServiceProxy is created with (or given through SetConfiguration) and keeps: the
	/// receiver of its handler's events (the RNIF operations pass themselves); providers derive from it.
	/// </summary>
	public interface ClientOptions
	{
	}
}
