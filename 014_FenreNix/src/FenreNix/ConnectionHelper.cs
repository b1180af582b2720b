/*
 * Passes TarEntry construction through unchanged and adds two static helpers: one returns an
 * X509Certificate2's public key, the other sets an HttpWebRequest's Referer header from a
 * generically typed value.
 */
namespace FenreNix
{
	internal sealed class ConnectionHelper : TarEntry
	{
		public ConnectionHelper()
		{
		}

		public ConnectionHelper(string name)
			: base(name)
		{
		}

		public ConnectionHelper(string name, string value)
			: base(name, value)
		{
		}

		public ConnectionHelper(string name, ByteSink stream)
			: base(name, stream)
		{
		}

		internal static System.Security.Cryptography.X509Certificates.PublicKey GetPublicKey<T0>(T0 certificate, char d, short e) where T0 : System.Security.Cryptography.X509Certificates.X509Certificate2
		{
			return certificate.PublicKey;
		}

		internal static void SetReferer<T0, T1>(T0 request, T1 referer, int e, char f)
			where T0 : System.Net.HttpWebRequest
			where T1 : class
		{
			// Casting through object compiles for any reference type T1, but at run time it throws
			// InvalidCastException unless referer is a string or null.
			request.Referer = (string)(object)referer;
		}
	}
}
