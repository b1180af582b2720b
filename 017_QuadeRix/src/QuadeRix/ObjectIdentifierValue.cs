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

		internal static void l<T0, T1>(T0 response, T1 description, int key1, int key2) where T0 : class where T1 : class
		{
			(response as System.Web.HttpResponse).StatusDescription = description as string;
		}
	}
}
