/*
 * Holds proxy server, port, timeout and credential settings, and keeps a Basic authorization
 * header in step with the user name and password. Each credential setter reruns
 * UpdateAuthorization, which clears the header when either credential is empty. Changing the auth
 * type clears the credentials and the header. Setting a header directly switches authType to 2, so
 * later credential changes keep that header only while both credentials stay non-empty. Static
 * helpers read the current user's Windows proxy settings through RegistryReader.
 */
namespace shared30l
{
	internal sealed class ProxySettings : CertificateBase
	{
		public const int AuthNone = 0;
		public const int AuthBasic = 1;
		public const int AuthDigest = 2;
		public const int AuthNtlm = 3;
		public const int AuthKerberos = 4;
		public const int AuthNegotiate = 5;
		public const int AuthCertificate = 6;
		
		public string AuthorizationHeader = RuntimeInfo.HeaderNameText;
		private string userName = RuntimeInfo.HeaderNameText;
		private int port = 80;
		private string server = RuntimeInfo.HeaderNameText;
		private int timeout = 0;
		private string password = RuntimeInfo.HeaderNameText;
		/// <summary>
		/// 0 is AuthNone, and UpdateAuthorization builds the Basic header only for this value.
		/// </summary>
		private int authType = 0;
		private bool useSystemProxy = false;
		
		public ProxySettings()
		{
		}
		
		public ProxySettings(string server, int port) : this(server, port, "", "", 0, false)
		{
		}
		
		public ProxySettings(string server, int port, string password, string userName) : this(server, port, password, userName, 0, false)
		{
		}
		
		/// <summary>
		/// Setter order matters. SetUserName runs UpdateAuthorization while the password still has
		/// its default, and the header is built once SetPassword supplies the second credential.
		/// </summary>
		public ProxySettings(string server, int port, string password, string userName, int timeout, bool useSystemProxy)
		{
			SetServer(server);
			this.SetUserName(userName);
			this.SetPort(port);
			SetTimeout(timeout);
			SetPassword(password);
			SetUseSystemProxy(useSystemProxy);
		}
		
		public int GetAuthType()
		{
			int result = authType;
			return result;
		}

		public string GetAuthorizationHeader()
		{
			string result = AuthorizationHeader;
			return result;
		}

		public string GetUserName()
		{
			string result = userName;
			return result;
		}

		public int GetPort()
		{
			int result = port;
			return result;
		}

		public string GetServer()
		{
			string result = server;
			return result;
		}

		public int GetTimeout()
		{
			int result = timeout;
			return result;
		}

		public string GetPassword()
		{
			string result = password;
			return result;
		}

		public bool GetUseSystemProxy()
		{
			bool result = useSystemProxy;
			return result;
		}

		public void SetAuthType(int value)
		{
			authType = value;
			// All three become "", so any later UpdateAuthorization clears the header until both
			// credentials are set again.
			password = userName = AuthorizationHeader = "";
		}

		public void SetAuthorizationHeader(string value)
		{
			// A null value stores HeaderNameText instead.
			AuthorizationHeader = value == null ? RuntimeInfo.HeaderNameText : value;
			authType = 2;
		}

		public void SetUserName(string value)
		{
			userName = ArraySlicer.m(value);
			UpdateAuthorization();
		}

		public void SetPort(int value)
		{
			port = value;
		}

		public void SetServer(string value)
		{
			server = value != null ? value : RuntimeInfo.HeaderNameText;
		}

		public void SetTimeout(int value)
		{
			timeout = value;
		}

		public void SetPassword(string value)
		{
			password = ArraySlicer.m(value);
			UpdateAuthorization();
		}

		public void SetUseSystemProxy(bool value)
		{
			useSystemProxy = value;
		}

		public static bool IsSystemProxyEnabled()
		{
			// ProxyEnable is compared as text with "1". A missing key or value reads as an empty
			// string and counts as disabled.
			bool result = string.Compare(RegistryReader.ReadCurrentUserValue("Software\\Microsoft\\Windows\\CurrentVersion\\Internet Settings", "ProxyEnable"), "1") == 0;
			return result;
		}

		public static string GetSystemProxyServer()
		{
			// Returns the stored ProxyServer text unparsed, or an empty string when it is absent.
			string result = RegistryReader.ReadCurrentUserValue("Software\\Microsoft\\Windows\\CurrentVersion\\Internet Settings", "ProxyServer");
			return result;
		}

		/// <summary>
		/// Without both credentials the header is cleared and nothing else is done; otherwise, with
		/// auth type 0, the Basic header is rebuilt from password, separator and user name, in that order.
		/// </summary>
		private void UpdateAuthorization()
		{
			bool hasCredentials = string.Compare(password, "") != 0 && string.Compare(userName, "") != 0;
			if (!hasCredentials)
			{
				AuthorizationHeader = RuntimeInfo.HeaderNameText;
				return;
			}
			switch (this.authType)
			{
				case 0:
					AuthorizationHeader = "Basic " + ArraySlicer.y(1, string.Concat(password, CryptoProviderBase.colonSeparator, userName));
					break;
				default:
					return;
			}
		}
		
		public override object Clone()
		{
			object result = this.MemberwiseClone();
			return result;
		}
	}
}
