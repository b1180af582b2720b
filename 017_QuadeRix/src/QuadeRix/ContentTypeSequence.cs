namespace QuadeRix
{
	/// <summary>
	/// The content decoded for bags with OID 10.1.2.
	/// </summary>
	internal sealed class ContentTypeSequence : TwoFieldSequence
	{
		public ContentTypeSequence()
		{
		}
		internal EmptyExtension EncryptionAlgorithm { get { return header; } set { header = value; } }
		internal Asn1OctetString EncryptedData { get { return body; } set { body = value; } }
	}
}
