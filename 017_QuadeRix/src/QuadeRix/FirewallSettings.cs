using System;

namespace QuadeRix
{
	/// <summary>
	/// The proxy (firewall) settings of a connection: type (0 none, 1 tunnel, 2 SOCKS4, 3 SOCKS5),
	/// host, port, user, password, the Basic authorization made of them, and auto-detection. The
	/// setters throw while the connection that uses them is connected.
	/// </summary>
	internal sealed class FirewallSettings : ICloneable
	{
		private string authorization = "";
		private string host = "";
		private string password = "";
		private string user = "";
		private int port;
		private int firewallType;
		private bool autoDetect;
		private bool connected;
		private string description = "";

		public FirewallSettings()
		{
		}

		public object Clone()
		{
			return MemberwiseClone();
		}

		public string GetAuthorization()
		{
			return authorization;
		}

		public string GetHost()
		{
			return host;
		}

		public string GetPassword()
		{
			return password;
		}

		public int GetPort()
		{
			return port;
		}

		public int GetFirewallType()
		{
			return firewallType;
		}

		public string GetUser()
		{
			return user;
		}

		/// <summary>
		/// The User-Agent a tunnel's CONNECT request sends; empty sends none.
		/// </summary>
		public string GetDescription()
		{
			return description;
		}

		/// <summary>
		/// The host:port of the proxy, the URI its CONNECT authorization is computed for.
		/// </summary>
		public string GetBypassList()
		{
			return host + ":" + port;
		}

		public bool GetAutoDetect()
		{
			return autoDetect;
		}

		public bool GetFrameworkLabel()
		{
			return autoDetect;
		}

		public void SetAuthorization(string value)
		{
			CheckUnlocked("Authorization");
			authorization = value ?? "";
		}

		public void SetHost(string value)
		{
			CheckUnlocked("Host");
			host = value ?? "";
		}

		public void SetPassword(string value)
		{
			CheckUnlocked("Password");
			password = value;
			UpdateAuthorization();
		}

		public void SetPort(int value)
		{
			CheckUnlocked("Port");
			port = value;
		}

		/// <summary>
		/// Sets the type, and the default port of that type (80 for a tunnel, else 1080) when no
		/// port is set.
		/// </summary>
		public void SetFirewallType(int value)
		{
			CheckUnlocked("Type");
			firewallType = value;
			if (port == 0)
			{
				port = value == 1 ? 80 : 1080;
			}
		}

		public void SetUser(string value)
		{
			CheckUnlocked("User");
			user = value ?? "";
			UpdateAuthorization();
		}

		public void SetAutoDetect(bool value)
		{
			CheckUnlocked("AutoDetect");
			autoDetect = value;
		}

		/// <summary>
		/// Marks the settings as in use by a connected socket, which locks the setters.
		/// </summary>
		public void SetConnected(bool value)
		{
			connected = value;
		}

		private void CheckUnlocked(string name)
		{
			if (connected)
			{
				throw new ConnectionException(211, "Cannot change Firewall " + name + " while connected.");
			}
		}

		private void UpdateAuthorization()
		{
			if (string.IsNullOrEmpty(user) && string.IsNullOrEmpty(password))
			{
				authorization = "";
			}
			else
			{
				authorization = Convert.ToBase64String(EncodingHelper.EncodeDefault(user + ":" + password));
			}
		}
	}
}
