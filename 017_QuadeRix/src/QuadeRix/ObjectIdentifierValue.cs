namespace QuadeRix
{
	/// <summary>
	/// The OID that chooses how EncryptedContentInfo decodes its content.
	/// </summary>
	internal sealed class ObjectIdentifierValue : Asn1ObjectIdentifier
	{
		public ObjectIdentifierValue()
		{
		}
	}
}
