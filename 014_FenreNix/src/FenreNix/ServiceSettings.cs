namespace FenreNix
{
	/// <summary>
	/// The app server's default ports, used where its settings file names none.
	/// </summary>
	internal static class ServiceSettings
	{
		public static int GetDefaultPort() {
			return 8181;
		}

		public static int GetAlternatePort() {
			return 8282;
		}

		internal static System.Security.Cryptography.HashAlgorithm CreateHashAlgorithm<T0>(T0 name, int key1, char key2) where T0 : class {
			return System.Security.Cryptography.HashAlgorithm.Create((string) (object) name);
		}

		internal static object ResolveHostName(int key1, char key2) {
			return System.Net.Dns.GetHostName();
		}

		internal static System.DateTime GetLastWriteTime<T0>(T0 info, char key1, char key2) where T0 : System.IO.FileSystemInfo {
			return info.LastWriteTime;
		}
	}
}
