namespace SFTPConnector10U
{
	/// <summary>
	/// A public key (RSA, DSA, Diffie-Hellman), as a key factory makes it from a spec and a
	/// certificate store exports it.
	/// </summary>
	internal interface PublicKeyInfo : IKeyProvider
	{
	}
}
