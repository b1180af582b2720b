using MelmeTro;
namespace QuadeRix
{
	/// <summary>
	/// Proxy mode numbers used by the SSH clients: tunnel 1, SOCKS4 2, SOCKS5 3, none 0.
	/// </summary>
	internal sealed class ProxySettings
	{
		public const string InputPortXml = "<input name=portid desc='Port ID' required=true />";

		public const string ProxyNone = "None";

		public const string ProxyNormal = "Normal";

		public const string ProxyMirror = "Mirror";

		public static int NormalType = 5;

		public static int MirrorType = 4;

		public static int TunnelType = 1;

		public static int NoneType = 0;

		public static int Socks4Type = 2;

		public static int Socks5Type = 3;

		public static MelmeTro.RSBException CreateException(string code, string message)
		{
			return new MelmeTro.RSBException(code, message);
		}

		public static void ConfigureProxy(SecureShellClient client, ConnectionProfile profile, ScpSettings settings)
		{
			// The type is compared against lowercase names. An unrecognised type leaves the mode
			// and port as they were, but host and credentials are still applied.
			string proxyType = TransferEventsBase.EncodeValue(profile.ProxyType());
			string proxyHost = profile.ProxyHost();
			string proxyUser = profile.ProxyUser();
			string proxyPassword = profile.ProxyPassword();
			if (!FileUtils.IsNullOrEmpty(proxyType) && !("none" == proxyType))
			{
				if ("tunnel" == proxyType)
				{
					client.SetProxyMode(1);
					// The defaults are 80 for a tunnel and 1080 for SOCKS, used when the profile
					// gives no port.
					client.SetProxyPort(profile.ProxyPort(80));
				}
				else if ("socks4" == proxyType)
				{
					client.SetProxyMode(2);
					client.SetProxyPort(profile.ProxyPort(1080));
				}
				else if ("socks5" == proxyType)
				{
					client.SetProxyMode(3);
					client.SetProxyPort(profile.ProxyPort(1080));
				}
				client.SetProxyHost(proxyHost);
				client.SetProxyPassword(proxyUser);
				client.SetProxyUserName(proxyPassword);
			}
		}

		/// <summary>
		/// Uses the same type-to-mode mapping as ConfigureProxy, for the SshClient type.
		/// </summary>
		public static void ConfigureProxyAlt(SshClient client, ConnectionProfile profile, ScpSettings settings)
		{
			string proxyType = TransferEventsBase.EncodeValue(profile.ProxyType());
			string proxyHost = profile.ProxyHost();
			string proxyUser = profile.ProxyUser();
			string proxyPassword = profile.ProxyPassword();
			if (!FileUtils.IsNullOrEmpty(proxyType) && !("none" == proxyType))
			{
				if ("tunnel" == proxyType)
				{
					client.SetLevel(1);
					client.SetProxyPort(profile.ProxyPort(80));
				}
				else if ("socks4" == proxyType)
				{
					client.SetLevel(2);
					client.SetProxyPort(profile.ProxyPort(1080));
				}
				else if ("socks5" == proxyType)
				{
					client.SetLevel(3);
					client.SetProxyPort(profile.ProxyPort(1080));
				}
				client.SetProxyUser(proxyHost);
				client.SetProxyHost(proxyUser);
				client.SetProxyPassword(proxyPassword);
			}
		}
	}
}
