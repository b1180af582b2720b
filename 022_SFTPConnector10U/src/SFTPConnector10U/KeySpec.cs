namespace SFTPConnector10U
{
	/// <summary>
	/// The values a key is made from (RSA, DSA, Diffie-Hellman), handed to a key factory.
	/// </summary>
	internal abstract class KeySpec
	{
	}
}
