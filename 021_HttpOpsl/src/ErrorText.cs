namespace HttpOpsl
{
	/// <summary>
	/// Joins message and path pieces into one text. Its callers also create it as the certificate
	/// loader for store types 2 and 3 (CertificateManager, StoreCertificate); that side is not
	/// written yet.
	/// </summary>
	internal class ErrorText
	{
		internal static string L(object[] parts, int key1, int key2)
		{
			return string.Concat(parts);
		}

		internal static string Concat(object[] parts, int key1, int key2)
		{
			return string.Concat(parts);
		}
	}
}
