/*
 * Holds proxy connection settings and decides from the current user's Internet Settings registry
 * values whether a proxy is switched on, which server it names and whether a host, port or proxy
 * server appears in its semicolon-separated bypass list. The static readers go through
 * RegistryReader, which gives an empty string when the key is missing. IsBypassed hands the
 * ProxyOverride text to MatchesBypassList, which tries proxy-server, port, hostname-substring and
 * wildcard tests in that order. A match returns true, and any exception gives false.
 */
using System;

namespace SmtpOpsu
{
	internal sealed class ProxySettings : ProtocolMessage
	{
		private sealed class ContentText { internal string Text; }

		public string ProxyHost;

		private string m_username;

		private int m_servicePort;

		private int m_proxyPort;

		private bool m_secure;

		private bool m_enableLogging;

		private ContentText m_token;

		public ProxySettings()
		{
			// The holder must exist before its Text is assigned two lines below.
			m_token = new ContentText();
			ProxyHost = "";
			m_token.Text = "";
			Retries = 80;
			m_username = "";
			m_servicePort = 0;
			Reply = "";
			m_proxyPort = 0;
			m_secure = false;
			m_enableLogging = true;
		}

		public static bool IsProxyEnabled(bool throwOnError)
		{
			try
			{
				string span = RegistryReader.ReadRegistryString("Software\\Microsoft\\Windows\\CurrentVersion\\Internet Settings", "ProxyEnable");
				// Any value containing the digit 1 counts as enabled, so "1" gives true and "0" or
				// an empty value gives false.
				return span.Contains("1");
			}
			catch (Exception ex)
			{
				if (throwOnError)
				{
					throw new SmtpException(0, SmtpException.GetMessage(ex));
				}
			}
			return false;
		}

		public static string GetProxyServer(bool throwOnError)
		{
			try
			{
				string span = RegistryReader.ReadRegistryString("Software\\Microsoft\\Windows\\CurrentVersion\\Internet Settings", "ProxyServer");
				return span;
			}
			catch (Exception ex)
			{
				if (throwOnError)
				{
					throw new SmtpException(0, SmtpException.GetMessage(ex));
				}
			}
			return "";
		}

		public static bool IsBypassed(string hostname, int port, string proxyServer)
		{
			try
			{
				string span = RegistryReader.ReadRegistryString("Software\\Microsoft\\Windows\\CurrentVersion\\Internet Settings", "ProxyOverride");
				// A failure while reading or matching is swallowed and reported as not bypassed.
				return ProxySettings.MatchesBypassList(span, hostname, port, proxyServer);
			}
			catch (Exception)
			{
			}
			return false;
		}

		public static bool MatchesBypassList(string proxyOverride, string hostname, int port, string proxyServer)
		{
			try
			{
				if (proxyOverride == null || proxyOverride.Trim().Length == 0)
				{
					return false;
				}
				string[] array = proxyOverride.Split(new char[]
				{
					';'
				}, StringSplitOptions.RemoveEmptyEntries);
				for (int i = 0; i < array.Length; i++)
				{
					// Entries are lowercased here, so later comparisons see only lowercase list
					// text.
					array[i] = array[i].Trim().ToLower();
				}
				if (array.Length == 0)
				{
					return false;
				}
				if (proxyServer != null && proxyServer.Trim().Length > 0)
				{
					proxyServer = proxyServer.Trim().ToLower();
					if (!proxyServer.Contains("://"))
					{
						proxyServer = proxyServer + "://";
					}
					for (int i = 0; i < array.Length; i++)
					{
						if (array[i].Contains(proxyServer))
						{
							return true;
						}
					}
				}
				if (port > 0)
				{
					for (int i = 0; i < array.Length; i++)
					{
						// The port is compared as a plain substring of each entry's text.
						if (array[i].Contains(port.ToString()))
						{
							return true;
						}
					}
				}
				if (hostname != null && hostname.Trim().Length > 0)
				{
					hostname = hostname.Trim().ToLower();
					for (int i = 0; i < array.Length; i++)
					{
						if (array[i].ToLower().Contains(hostname))
						{
							return true;
						}
						if (array[i].Contains("*"))
						{
							bool matched = false;
							string t = hostname;
							string pattern = array[i];
							// With hostname "mail.corp.local" and entry "*.corp.local", the
							// leading stars are dropped, ".corp.local" is found at index 4, t
							// becomes ".corp.local", and the star-free rest then matches by
							// equality.
							while (t.Length > 0 && pattern.Length > 0)
							{
								if (pattern == "*")
								{
									matched = true;
									break;
								}
								if (pattern[0] == '*')
								{
									while (pattern.Length > 0 && pattern[0] == '*')
									{
										pattern = pattern.Substring(1);
									}
									if (pattern.Length == 0)
									{
										matched = true;
										break;
									}
									int num5 = pattern.IndexOf('*');
									string searchText = (num5 < 0) ? pattern : pattern.Substring(0, num5);
									int num6 = t.IndexOf(searchText);
									if (num6 < 0)
									{
										break;
									}
									t = t.Substring(num6);
								}
								else
								{
									int num7 = pattern.IndexOf('*');
									if (num7 < 0)
									{
										matched = pattern.Equals(t);
										break;
									}
									// When t is shorter than the literal prefix, Substring throws,
									// and the outer catch turns that into false.
									if (!t.Substring(0, num7).Equals(pattern.Substring(0, num7)))
									{
										break;
									}
									t = t.Substring(num7);
									pattern = pattern.Substring(num7);
								}
							}
							if (matched)
							{
								return true;
							}
						}
					}
				}
			}
			catch (Exception)
			{
			}
			return false;
		}

		public override object Clone()
		{
			// Shallow copy: the clone shares the same ContentText instance with the original.
			return MemberwiseClone();
		}
	}
}
