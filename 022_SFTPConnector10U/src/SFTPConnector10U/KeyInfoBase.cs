namespace SFTPConnector10U
{
	/// <summary>
	/// A private key (RSA, DSA, Diffie-Hellman), as a key factory makes it from a spec and a
	/// certificate store opens it.
	/// </summary>
	internal interface KeyInfoBase : IKeyProvider
	{
	}
}
