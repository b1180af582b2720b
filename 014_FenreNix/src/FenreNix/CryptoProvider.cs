namespace FenreNix
{
	/// <summary>
	/// Resolves a host name to its addresses.
	/// </summary>
	internal static class CryptoProvider
	{
		internal static System.Net.IPAddress[] ResolveHost<T0>(T0 hostName, int key1, int key2) where T0 : class {
			return System.Net.Dns.GetHostAddresses((string) (object) hostName);
		}
	}
}
