namespace FenreNix
{
	/// <summary>
	/// The type of a PKCS #12 bag attribute: an object identifier.
	/// </summary>
	internal sealed class CryptoTables : StringPacket
	{
	}
}
