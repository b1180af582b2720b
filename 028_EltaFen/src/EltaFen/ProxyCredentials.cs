/*
 * Holds the settings for reaching a proxy: host, port, user, password, a redirect limit, an
 * enabled flag, an auth mode and an authorization header. Host, port, user and password live in
 * one GlobMatcher.MatchSetting as Description, Priority, Value and Key. Setting user or password
 * rebuilds the header, which in mode 0 becomes a Basic header once both are non-empty, and
 * changing the mode clears the credentials and header. Two static helpers read the current user's
 * proxy settings from the registry.
 */
namespace EltaFen
{
		//A simple class for storing a proxy auth mode, host, port, user, password, and authorization header

		internal sealed class ProxyCredentials : MessageBase
		{
			public const int ModeNone = 0;
			public const int ModeBasic = 1;
			public const int ModeDigest = 2;
			public const int ModeNtlm = 3;
			public const int ModeNegotiate = 4;
			public const int ModeKerberos = 5;
			public const int ModeCustom = 6;

			public string AuthorizationHeader;
			 private int redirectLimit;
			 private int authMode;

			private bool proxyEnabled;

			private GlobMatcher.MatchSetting settings;

			public ProxyCredentials()
			{
				settings = new GlobMatcher.MatchSetting();
				AuthorizationHeader = "";
				settings.Key = "";
				// Port defaults to 80 until SetPort changes it.
				settings.Priority = 80;
				settings.Description = "";
				redirectLimit = 0;
				settings.Value = "";
				authMode = 0;
				proxyEnabled = false;
			}

			public ProxyCredentials(string host, int port) : this(host, port, "", "", 0, false)
			{
			}

			public ProxyCredentials(string host, int port, string user, string password) : this(host, port, user, password, 0, false)
			{
			}

			public ProxyCredentials(string host, int port, string user, string password, int limit, bool enabled)
			{
				settings = new GlobMatcher.MatchSetting();
				AuthorizationHeader = "";
				settings.Key = "";
				settings.Priority = 80;
				settings.Description = "";
				redirectLimit = 0;
				settings.Value = "";
				authMode = 0;
				proxyEnabled = false;
				// SetPassword runs before SetUser, so the header comes from SetUser's rebuild,
				// once both values are in place; with mode 0 and both non-empty it is the Basic
				// header.
				SetHost(host);
				SetPassword(password);
				SetPort(port);
				SetRedirectLimit(limit);
				SetUser(user);
				SetProxyEnabled(enabled);
			}

			public int GetAuthMode()
			{
				return authMode;
			}

			public string GetHeader()
			{
				return AuthorizationHeader;
			}

			public string GetPassword()
			{
				return settings.Key;
			}

			public int GetPort()
			{
				return settings.Priority;
			}

			public string GetHost()
			{
				return settings.Description;
			}

			public int GetRedirectLimit()
			{
				return redirectLimit;
			}

			public string GetUser()
			{
				return settings.Value;
			}

			public bool IsProxyEnabled()
			{
				 return proxyEnabled;
			}

			/// <summary>
			/// Changing the mode also clears the header, user and password, so credentials must be
			/// set again after the mode.
			/// </summary>
			public void SetAuthMode(int mode)
			{
				authMode = mode;
				AuthorizationHeader = "";
				settings.Key = "";
				settings.Value = "";
			}

			public void SetAuthorizationHeader(string header)
			{
				// A supplied header switches the mode to 2. UpdateAuthorizationHeader builds a
				// header only in mode 0, so later user or password changes keep this header while
				// both are non-empty, and blank it when either is empty.
				AuthorizationHeader = header == null ? "" : header;
				authMode = 2;
			}

			public void SetPassword(string password)
			{
				settings.Key = CertificateCodec.NullToEmptyText(password);
				UpdateAuthorizationHeader();
			}

			public void SetPort(int portNum)
			{
				settings.Priority = portNum;
			}

			public void SetHost(string host)
			{
				settings.Description = host != null ? host : "";
			}

			public void SetRedirectLimit(int limit)
			{
					redirectLimit = limit;
			}

			public void SetUser(string user)
			{
				settings.Value = CertificateCodec.NullToEmptyText(user);
				UpdateAuthorizationHeader();
			}

			public void SetProxyEnabled(bool enabled)
			{
				 this.proxyEnabled = enabled;
			}

			/// <summary>
			/// Reads whether a proxy server is enabled in the current user's Internet settings.
			/// </summary>
			public static bool ReadProxyEnabled()
			{
				 // Only the exact text "1" counts as enabled; a missing key or value reads as an
				 // empty string and gives false.
				 bool enabled = string.Equals(RegistryReader.ReadCurrentUserValue("Software\\Microsoft\\Windows\\CurrentVersion\\Internet Settings", "ProxyEnable"), "1");
				 return enabled;
			}

			/// <summary>
			/// Reads the proxy server configured in the current user's Internet settings.
			/// </summary>
			public static string ReadProxyServer()
			{
				 object o = RegistryReader.ReadCurrentUserValue("Software\\Microsoft\\Windows\\CurrentVersion\\Internet Settings", "ProxyServer");
				 return (string) o;
			}

			/// <summary>
			/// The header is left blank when one of user and password is empty; otherwise mode 0
			/// rebuilds it as "Basic " plus the encoded "user:password".
			/// </summary>
			private void UpdateAuthorizationHeader()
			{
				bool hasCredentials = settings.Value.Length != 0 && settings.Key.Length != 0;
				if (!hasCredentials)
				{
					this.AuthorizationHeader = "";
					return;
				}

				// Only mode 0 builds a header here; in any other mode a header already set stays
				// as it is.
				switch (authMode)
				{
					case 0:
						 {
							this.AuthorizationHeader = "Basic " + CertificateCodec.TransformTextComparable(1, settings.Value + ":" + settings.Key);
							break;
						}
				}
			}

			/// <summary>
			/// Create and return a copy of this object.
			/// </summary>
			public override object Clone()
			{
				 object retv = MemberwiseClone();
				 return retv;
			}
		}
}
