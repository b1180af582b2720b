namespace QuadeRix
{
	/// <summary>
	/// What one verified PKCS#7 signer yields: the digest algorithm's name (c), the signed digest (x),
	/// the signer's certificate (k) and the S/MIME capabilities it lists (s).
	/// </summary>
	internal sealed class VerificationResult
	{
		internal string c = "";

		internal byte[] x;

		internal CertificateRecord k;

		internal string s = "";
	}
}
