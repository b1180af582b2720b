namespace FenreNix
{
	/// <summary>
	/// Reads the parameters of an RSA key.
	/// </summary>
	internal static class ObjectIdentifiers
	{
		internal static System.Security.Cryptography.RSAParameters ExportRsaParameters<T0>(T0 rsa, bool includePrivate, char key1, char key2) where T0 : System.Security.Cryptography.RSA {
			return rsa.ExportParameters(includePrivate);
		}
	}
}
