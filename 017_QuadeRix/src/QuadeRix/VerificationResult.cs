namespace QuadeRix
{
	/// <summary>
	/// What one verified PKCS#7 signer yields: the digest algorithm's name, the signed digest,
	/// the signer's certificate and the S/MIME capabilities it lists.
	/// </summary>
	internal sealed class VerificationResult
	{
		internal string digestAlgorithm = "";

		internal byte[] signedDigest;

		internal CertificateRecord certificate;

		internal string capabilities = "";
	}
}
