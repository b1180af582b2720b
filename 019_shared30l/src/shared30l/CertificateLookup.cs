/*
 * Holds two public fields and two static helpers that return an X509 enumerator's current
 * certificate and a certificate's friendly name, ignoring both int arguments.
 */
using System.Security.Cryptography.X509Certificates;
namespace shared30l
{
	internal sealed class CertificateLookup
	{
		public FeedOptions ResultCache = new FeedOptions();
		public StringList Nodes = new StringList();
		internal static X509Certificate2 GetCurrentCertificate(X509Certificate2Enumerator enumerator, int first, int second)
		{
			return enumerator.Current;
		}
		internal static string GetFriendlyName(X509Certificate2 certificate, int first, int second)
		{
			return certificate.FriendlyName;
		}
	}
}
