namespace FenreNix
{
	/// <summary>
	/// The firewall (proxy) settings of a TCP connection: type 0 none, 1 tunnel, 2 SOCKS4, 3
	/// SOCKS5, 4 NTLM and 5 Negotiate tunnels. Every setter throws error 211 while connected.
	/// KeyState holds the state of the SHA-1 hasher: Words the five chaining words, Schedule the
	/// 80-word message schedule, Rounds the count of bytes held in the block buffer.
	/// </summary>
	internal sealed class FirewallSettings : System.ICloneable
	{
		private bool connected;
		private bool autoDetect;
		private int firewallType;
		private string host = "";
		private int port;
		private string user = "";
		private string password = "";
		private string authorization = "";

		public object Clone() {
			return MemberwiseClone();
		}

		public bool GetAutoDetect() {
			return autoDetect;
		}

		public int GetFirewallType() {
			return firewallType;
		}

		public string GetHost() {
			return host;
		}

		public int GetPort() {
			return port;
		}

		public string GetUser() {
			return user;
		}

		public string GetPassword() {
			return password;
		}

		public string GetAuthorization() {
			return authorization;
		}

		public void SetConnected(bool value) {
			connected = value;
		}

		public void SetAutoDetect(bool value) {
			CheckNotConnected("AutoDetect");
			autoDetect = value;
		}

		/// <summary>
		/// A port not set yet gets the default of the type: 80 for a tunnel, 1080 for SOCKS.
		/// </summary>
		public void SetFirewallType(int value) {
			CheckNotConnected("Type");
			firewallType = value;
			if (port == 0) {
				port = value == 1 ? 80 : 1080;
			}
		}

		public void SetHost(string value) {
			CheckNotConnected("Host");
			host = value != null ? value : "";
		}

		public void SetPort(int value) {
			CheckNotConnected("Port");
			port = value;
		}

		public void SetUser(string value) {
			CheckNotConnected("User");
			user = value != null ? value : "";
			UpdateAuthorization();
		}

		public void SetPassword(string value) {
			CheckNotConnected("Password");
			password = value != null ? value : "";
			UpdateAuthorization();
		}

		public void SetAuthorization(string value) {
			CheckNotConnected("Authorization");
			authorization = value != null ? value : "";
		}

		private void CheckNotConnected(string name) {
			if (connected) {
				throw new CodecException(211, "Cannot change Firewall " + name + " while connected.");
			}
		}

		/// <summary>
		/// The Basic authorization value, user:password in Base64, empty when both are empty.
		/// </summary>
		private void UpdateAuthorization() {
			authorization = user.Length == 0 && password.Length == 0 ? "" : System.Convert.ToBase64String(PemConverter.EncodeDefault(user + ":" + password));
		}

		internal sealed class KeyState
		{
			internal uint[] Words;

			internal uint[] Schedule;

			internal int Rounds;
		}
	}
}
