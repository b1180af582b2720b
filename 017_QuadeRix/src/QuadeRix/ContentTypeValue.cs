namespace QuadeRix
{
	/// <summary>
	/// The octet string decoded for the single OID that EncryptedContentInfo recognises.
	/// </summary>
	internal sealed class ContentTypeValue : Asn1OctetString
	{
		public ContentTypeValue()
		{
		}
	}
}
