/*
 * Holds proxy connection settings and keeps a derived AuthorizationHeader in step with them. The
 * server, password, proxy type and authentication scheme live in proxyData's Path, Name, Port and
 * Version fields, so the getters and setters reach them through those field names. Setting the
 * user or the password rebuilds the header through UpdateAuthorization, using the scheme already
 * stored. SetAuthScheme wipes the header and both credentials, so the scheme has to be chosen
 * before the credentials are set. IsProxyEnabled and GetSystemProxyServer read the current user's
 * Windows Internet Settings instead of this object.
 */
namespace FenreNix {
internal sealed class ProxySettings : NodeBase
{
	public const int AuthNone = 0;

	public const int AuthBasic = 1;

	public const int AuthDigest = 2;

	public const int AuthNtlm = 3;

	public const int AuthNegotiate = 4;

	public const int AuthBearer = 5;

	public const int AuthCustom = 6;

	public string AuthorizationHeader;

	private int proxyPort;

	private string proxyUser;

	private bool useSsl;

	private Cookie.CookieData proxyData;

	public ProxySettings() {
		AuthorizationHeader = "";
		this.proxyData.Name = "";
		proxyPort = 80;
		this.proxyData.Path = "";
		this.proxyData.Port = 0;
		proxyUser = "";
		this.proxyData.Version = 0;
		useSsl = false;
	}

	public ProxySettings(string server, int port)
		: this(server, port, "", "", 0, false) {
	}

	public ProxySettings(string server, int port, string user, string password)
		: this(server, port, user, password, 0, false) {
	}

	/// <summary>
	/// Credentials are applied while the scheme is still 0, so a user and password that pass
	/// UpdateAuthorization's check produce a Basic header. proxyType goes into the proxy-type slot,
	/// not the scheme.
	/// </summary>
	public ProxySettings(string server, int port, string user, string password, int proxyType, bool isSecure) {
		AuthorizationHeader = "";
		this.proxyData.Name = "";
		proxyPort = 80;
		this.proxyData.Path = "";
		this.proxyData.Port = 0;
		proxyUser = "";
		this.proxyData.Version = 0;
		useSsl = false;
		SetServer(server);
		SetPassword(password);
		SetPort(port);
		SetProxyType(proxyType);
		SetUserName(user);
		SetSecure(isSecure);
	}

	public int GetFrameworkName() {
		// Returns the authentication scheme kept in proxyData.Version.
		int scheme = this.proxyData.Version;
		return scheme;
	}

	public string GetClrLabel() {
		object obj = AuthorizationHeader;
		return (string)obj;
	}

	public string GetOsMajorVersion() {
		// Returns the password kept in proxyData.Name.
		object obj = this.proxyData.Name;
		return (string)obj;
	}

	public int GetPort() {
		int port = proxyPort;
		return port;
	}

	public string GetServer() {
		object server = this.proxyData.Path;
		return (string)server;
	}

	public int GetProxyType() {
		int proxyType = this.proxyData.Port;
		return proxyType;
	}

	public string GetUserName() {
		object user = proxyUser;
		return (string)user;
	}

	public bool IsSecure() {
		bool secure = useSsl;
		return secure;
	}

	public void SetAuthScheme(int scheme) {
		this.proxyData.Version = scheme;
		// Clears the header, the user and the password, so credentials set earlier must be set
		// again after the scheme changes.
		AuthorizationHeader = (proxyUser = "");
		this.proxyData.Name = "";
	}

	public void SetAuthorizationHeader(string header) {
		AuthorizationHeader = ((header != null) ? header : "");
		// Stores scheme 2 (AuthDigest). Later user or password changes leave this header in place,
		// because UpdateAuthorization builds a header only for scheme 0, though its opening check
		// can still clear the header.
		this.proxyData.Version = 2;
	}

	public void SetPassword(string password) {
		this.proxyData.Name = PemConverter.NullToEmptyString(password);
		UpdateAuthorization();
	}

	public void SetPort(int port) {
		proxyPort = port;
	}

	public void SetServer(string server) {
		this.proxyData.Path = ((server != null) ? server : "");
	}

	public void SetProxyType(int proxyType) {
		this.proxyData.Port = proxyType;
	}

	public void SetUserName(string user) {
		proxyUser = PemConverter.NullToEmptyString(user);
		UpdateAuthorization();
	}

	public void SetSecure(bool isSecure) {
		useSsl = isSecure;
	}

	public static bool IsProxyEnabled() {
		// Reads ProxyEnable under HKCU; a missing key or a failed read yields an empty string,
		// which is then compared with "1" by StringMatcher.StringEquals.
		bool enabled = StringMatcher.StringEquals<string, string>(RegistryHelper.ReadCurrentUserValue("Software\\Microsoft\\Windows\\CurrentVersion\\Internet Settings", "ProxyEnable"), "1", 'Ώ', 'Λ');
		return enabled;
	}

	public static string GetSystemProxyServer() {
		object obj = RegistryHelper.ReadCurrentUserValue("Software\\Microsoft\\Windows\\CurrentVersion\\Internet Settings", "ProxyServer");
		return (string)obj;
	}

	private void UpdateAuthorization() {
		// The header is cleared, and not rebuilt, when the user or the password yields zero.
		if (ConfigurationRecord.GetHeaderIndex<string>(proxyUser, 120, 114) == 0 || ConfigurationRecord.GetHeaderIndex<string>(this.proxyData.Name, 94, 84) == 0) {
			AuthorizationHeader = "";
			return;
		}
		// Only scheme 0 builds a header: "Basic " followed by "user:password" passed through
		// PemConverter.ToHexString. Every other scheme keeps whatever header is already stored.
		switch (this.proxyData.Version) {
		case 0:
			AuthorizationHeader = "Basic " + PemConverter.ToHexString(1, RsaRawKey.ConcatStrings<string, string, string>(proxyUser, ":", this.proxyData.Name, 'ȇ', 540));
			break;
		case 1:
			break;
		}
	}

	public override object Clone() {
		object clone = MemberwiseClone();
		return clone;
	}

	/// <summary>
	/// check1 and check2 are not read; only request.Proxy is returned.
	/// </summary>
	internal static System.Net.IWebProxy GetWebProxy<T0>(T0 request, char check1, short check2) where T0 : System.Net.WebRequest {
		return request.Proxy;
	}

	/// <summary>
	/// check1 and check2 are not read; value is cast to string before it is written.
	/// </summary>
	internal static void WriteLineTo<T0, T1>(T0 writer, T1 value, char check1, char check2) where T0 : System.IO.TextWriter where T1 : class {
		writer.WriteLine((string)(object)value);
	}
}
}
