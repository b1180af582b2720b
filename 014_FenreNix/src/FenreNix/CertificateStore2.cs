using System.Security.Cryptography.X509Certificates;

namespace FenreNix
{
	/// <summary>
	/// Receives the certificates of a store as a store lists them.
	/// </summary>
	internal abstract class CertificateStore2
	{
		public abstract void LogCertificateFlags(byte[] certificate, string issuer, string subject, string serialNumber, bool hasPrivateKey);

		internal static string JoinStrings(string[] parts, char key1, int key2) {
			return string.Concat(parts);
		}

		/// <summary>
		/// The open system store of a CertificateStore3: its store, its name, the password given
		/// (location) and the raw data of the certificate asked for.
		/// </summary>
		internal struct StoreContext
		{
			internal X509Store store;
			internal string storeName;
			internal string location;
			internal byte[] rawData;
		}
	}
}
