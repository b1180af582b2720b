using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace FenreNix
{
	/// <summary>
	/// Receives the certificates of a store as a store lists them, and lists the system stores.
	/// </summary>
	internal class CertificateStore2
	{
		internal CertificateStore2(object sink, object settings)
		{
		}

		public virtual void LogCertificateFlags(byte[] certificate, string issuer, string subject, string serialNumber, bool hasPrivateKey)
		{
		}

		/// <summary>
		/// The names of the current user's certificate stores, one a line.
		/// </summary>
		internal string ReadCurrentUserStores()
		{
			return ReadStores(StoreLocation.CurrentUser);
		}

		/// <summary>
		/// The names of the local machine's certificate stores, one a line.
		/// </summary>
		internal string ReadLocalMachineStores()
		{
			return ReadStores(StoreLocation.LocalMachine);
		}

		/// <summary>
		/// Lists the system stores of a location that exist there; one that cannot be opened is
		/// left out.
		/// </summary>
		private static string ReadStores(StoreLocation location)
		{
			string result = "";
			foreach (StoreName name in Enum.GetValues(typeof(StoreName)))
			{
				X509Store store = new X509Store(name, location);
				try
				{
					store.Open(OpenFlags.ReadOnly | OpenFlags.OpenExistingOnly);
					result += store.Name + "\r\n";
				}
				catch (CryptographicException)
				{
				}
				finally
				{
					store.Close();
				}
			}
			return result;
		}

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
