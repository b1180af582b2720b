namespace QuadeRix
{
	/// <summary>
	/// One certificate that CertificateStore6 read from a PEM or DER store: the parsed certificate
	/// (i) and the name FindCertificates matches (h).
	/// </summary>
	internal sealed class CertificateEntry
	{
		internal X509Certificate3 i;
		internal string h;
	}
}
