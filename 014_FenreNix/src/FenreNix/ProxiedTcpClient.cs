/*
 * Drives one TCP connection that runs either straight to the remote host or through an HTTP
 * CONNECT tunnel, an NTLM/Negotiate-authenticated tunnel, or a SOCKS4, SOCKS4a or SOCKS5 proxy,
 * and can then add TLS on top. SetConnected and ConnectInternal point the socket driver at the
 * proxy or the target and move socketState to 1. HandleProxyStep sends the first proxy message,
 * and HandleIncomingData passes each reply to the parser for that protocol until
 * CompleteConnection runs. FinishConnection then applies TLS and the receive settings, and
 * HandleConnectResult sets socketState to 2. Mutable state is guarded by the syncRoot monitor, and
 * callbacks raised off the master thread are queued through the command dispatcher and awaited.
 */
using System;
using System.IO;
using System.Net.Sockets;
using System.Threading;

namespace FenreNix {
/// <summary>
/// Also serves as an IHeaderWriter. AddHeader and WriteHeader either run directly on the master
/// thread or are handed to the dispatcher while the calling thread waits.
/// </summary>
internal class ProxiedTcpClient : ExpectSession, IConfigStore, IHeaderWriter {
#region Constants
	/// <summary>
	/// Error codes carried by CodecException. Many throw sites below use the same values as
	/// literals, for example 211, 1117 and 118.
	/// </summary>
	public const int ErrorRemotePortChange = 100;
	public const int ErrorRemoteHostChange = 101;
	public const int ErrorConnectionStateChange = 102;
	public const int ErrorAlreadyConnected = 104;
	public const int ErrorLocalPortChange = 106;
	public const int ErrorLocalHostChange = 107;
	public const int ErrorSocketFailure = 109;
	public const int ErrorProxyStatus = 112;
	public const int ErrorProxyResponse = 113;
	public const int ErrorProxyAuthentication = 116;
	public const int ErrorStreamFailure = 117;
	public const int ErrorSslNegotiation = 135;
	public const int ErrorDataTransfer = 143;
	public const int ErrorActionInvalidState = 211;
	public const int ErrorActionWhileConnected = 212;
	public const int ErrorSslCertPrivateKey = 223;
	public const int ErrorSslCertX509 = 276;
	public const int ErrorSslCertMissing = 281;
	public const int ErrorFirewallReply = 282;
	public const int ErrorTimeout = 1000;
	public const int ErrorAlreadyConnecting = 1105;
	public const int ErrorNotConnected = 1117;
	public const int ErrorNotBlocking = 1118;
	public const int ErrorReadNotReady = 1120;
	public const int ErrorDelegateFailure = 13001;
	public const int ErrorStateChange = 13003;
	public const int ErrorConnectionClosed = 32000;
	public const int ErrorFirewall = 118;
	public const int StateIdle = 0;
	public const int StateAwaitingGreeting = 1;
	public const int StateAwaitingAuth = 2;
	public const int StateAwaitingReply = 3;
	public const int StateAwaitingFinal = 4;
	public const int StateTransferring = 5;
	public const int StateClosing = 6;
	public const int StateFailed = 7;
	/// <summary>
	/// SOCKS4 reply code for a granted request. ProcessSocks4Response also subtracts it to index
	/// SOCKS4_ERROR, so reply 91 maps to entry 1.
	/// </summary>
	private const int SocksRequestGranted = 90;
	/// <summary>
	/// Only types 0–3 are named here. HandleProxyStep and HandleIncomingData also handle type 4 and
	/// type 5 (authenticated tunnel, NTLM or Negotiate) and type 6 (SOCKS4a).
	/// </summary>
	public const int FirewallNone = 0;
	public const int FirewallTunnel = 1;
	public const int FirewallSocks4 = 2;
	public const int FirewallSocks5 = 3;
#endregion

	/// <summary>
	/// Indexed directly by the SOCKS5 reply code. Entry 0 is never read because a zero code
	/// succeeds before the lookup. Codes past the end throw, and ProcessSocks5Response reports
	/// those as "Unassigned".
	/// </summary>
	private static string[] SOCKS_ERROR = {"", "General SOCKS server failure.", "Connection not allowed by ruleset.", "Network unreachable.", "Host unreachable.", "Connection refused.", "TTL expired.", "Command not supported.", "Address type not supported."};
	/// <summary>
	/// Indexed by reply code minus 90, so codes 91–93 map to entries 1–3. Codes below 90 or above
	/// 93 fall outside the array and are reported as "&lt;not known&gt;".
	/// </summary>
	private static string[] SOCKS4_ERROR = {"", "Request rejected or failed.", "Request rejected because SOCKS server cannot connect to identd on the client.", "Request rejected because the client program and identd report different user-ids."};
	/// <summary>
	/// Encoded form of "*". WriteHeader accepts any server certificate when the expected
	/// certificate's encoding equals these bytes.
	/// </summary>
	private static byte[] wildcardCertificate = PemConverter.EncodeDefault("*");

	/// <summary>
	/// Connection phase: 0 disconnected, 1 connecting (including proxy and TLS setup), 2 connected,
	/// 3 closing. The endpoint and proxy setters only accept changes in state 0 or 3.
	/// </summary>
	private int socketState;
	/// <summary>
	/// Step counter inside the running proxy handshake; its meaning depends on the firewall type.
	/// For SOCKS5, 1 awaits the method reply, 2 the credential reply, 3 the command reply and 4 the
	/// rest of the address.
	/// </summary>
	private int proxyState;
	/// <summary>
	/// Receive state requested by the caller. It reaches the driver at once only in state 2, and
	/// FinishConnection applies it when setup ends.
	/// </summary>
	private bool activeFlag;
	/// <summary>
	/// Filled from the first SOCKS5 BIND reply. While boundLocalHost is empty, ProcessSocks5Address
	/// treats the next address reply as that first reply.
	/// </summary>
	protected internal int boundLocalPort;
	protected internal string boundLocalHost;
	protected internal TcpConnection socketDriver;
	/// <summary>
	/// Domain passed to the NTLM authenticator. It is set only through the "Domain" config entry.
	/// </summary>
	protected internal string resolvedDomain;
	/// <summary>
	/// Created by the first ComputeAuthResponse call and reused for the second round of the same
	/// tunnel handshake. The unwrap, seal and token helpers return empty text until it exists.
	/// </summary>
	private shared30l.NtlmAuthenticator ntlmAuthenticator;
	protected internal bool useSystemSspi;
	private string kerberosSpn;
	protected internal FirewallSettings firewallSettings;
	/// <summary>
	/// Extra bytes sent after the tunnel request headers. SetFirewallDataRange stores a fresh copy,
	/// so later edits to the caller's array are not seen.
	/// </summary>
	private byte[] firewallData;
	/// <summary>
	/// Gathers partial lines. It holds the ReadLine result while connected and the header lines
	/// during the authenticated tunnel handshake.
	/// </summary>
	private ByteBuffer lineBuffer;
	/// <summary>
	/// Holds the tunnel status line as it builds up, or the Proxy-Authenticate challenge token
	/// during the authenticated tunnel.
	/// </summary>
	private ByteBuffer proxyBuffer;
	/// <summary>
	/// null while the HTTP CONNECT status line is still being read. Once it is set, later lines are
	/// headers until the blank line.
	/// </summary>
	private byte[] proxyStatusLine;
	protected internal bool closeStreamAfterTransfer;
	private bool reconnectEnabled;
	/// <summary>
	/// Running byte count for SendFile. While isEchoing is set, GetAvailableBytes reports this
	/// count instead of the driver's.
	/// </summary>
	private int bytesSentFromFile;
	private CertificateHelper certificateHelper;
	private nsoftware.Sys.Internal.Public.SecHandle credentialHandle;
	internal string sslCipherSuites;
	internal int sslEnabledProtocols;
	internal int sslCipherStrength;
	internal int sslSecurityFlags;
	internal int certChainFlags;
	private object sslSessionData;
	public string sslProvider;
	protected internal Certificate sslCertificate;
	/// <summary>
	/// FinishConnection moves 1 to 2 during connectMode 2's extra exchange. A value of 3 marks a
	/// finished TLS handshake, successful or not, and ends the waits in NegotiateSsl and
	/// TryStartSsl.
	/// </summary>
	protected internal int handshakeState;
	/// <summary>
	/// Chosen by ResolveConnectMode from ConnectRetries. In FinishConnection, 3 skips TLS, 1
	/// negotiates at once and 2 waits for one more line first; any other value also skips TLS.
	/// </summary>
	protected internal int connectMode;
	private bool sslClientMode;
	/// <summary>
	/// Set to null while ReadLineInternal waits. HandleIncomingData fills it with the next complete
	/// line, and while it is non-null, incoming data goes to the file stream instead.
	/// </summary>
	protected internal string receivedLine;
	private IRecordWriter eventSink;
	protected internal bool hasEventListener;
	/// <summary>
	/// Holds most options. FirewallData here is what the driver's SetBuffer receives when a
	/// connection completes, and RemoteHost is scratch text for the SOCKS5 address reply.
	/// </summary>
	private SettingsStore settings;

	public ProxiedTcpClient(object owner, object callback) : this(owner, (Socket)null, callback) {
	}

	/// <summary>
	/// Sets every field to its idle default, then attaches the owner as event sink. An owner that
	/// is an IHeaderWriter forces ConnectRetries to 0, which ResolveConnectMode turns into
	/// connectMode 1 (TLS right after connecting). An accepted socket passed in goes to the
	/// SocketForwarder, and its peer address and port become the remote endpoint.
	/// </summary>
	public ProxiedTcpClient(object owner, Socket socket, object callback) : base(callback) {
		settings = new SettingsStore();
		socketState = 0;
		proxyState = 0;
		settings.WaitMode = 0;
		activeFlag = true;
		settings.FirewallData = ConnectionBase.emptyBytes;
		lineNumber = 2048;
		settings.RemotePort = 0;
		promptText = "";
		boundLocalPort = 0;
		boundLocalHost = "";
		settings.RemoteHost = "";
		socketDriver = null;
		resolvedDomain = "";
		ntlmAuthenticator = null;
		useSystemSspi = false;
		kerberosSpn = "";
		firewallSettings = new FirewallSettings();
		firewallData = ConnectionBase.emptyBytes;
		lineBuffer = new ByteBuffer();
		proxyBuffer = new ByteBuffer();
		maxLineLength = 0;
		minLineLength = 0;
		proxyStatusLine = ConnectionBase.emptyBytes;
		settings.IsListener = false;
		settings.Dispatcher = null;
		settings.KeepAlive = false;
		settings.FileStream = null;
		closeStreamAfterTransfer = true;
		reconnectEnabled = true;
		isEchoing = false;
		bytesSentFromFile = 0;
		certificateHelper = new CertificateHelper();
		credentialHandle = null;
		settings.Certificate = null;
		sslCipherSuites = "*";
		sslEnabledProtocols = 255;
		sslCipherStrength = 40;
		sslSecurityFlags = 0;
		certChainFlags = 0;
		sslSessionData = null;
		settings.TlsEventHandler = null;
		sslProvider = "*";
		settings.CertificateSource = null;
		sslCertificate = null;
		handshakeState = 0;
		settings.ConnectRetries = 3;
		connectMode = 3;
		sslClientMode = true;
		isBlocking = false;
		settings.ReuseSession = false;
		isWaiting = false;
		settings.HeaderWriter = null;
		receivedLine = "";
		eventSink = null;
		hasEventListener = false;
		// Must run before the hasEventListener test below, because it sets that flag.
		SetEventSink(owner);
		if (hasEventListener) {
			settings.ConnectRetries = 0;
		}
		settings.Dispatcher = new CommandDispatcher(this);
		socketDriver = new SocketForwarder(this, socket, callback);
		// Without a socket, the remote host stays empty and the port 0 until Connect or the
		// setters supply them.
		if (socket != null) {
			promptText = NetUtil.GetRemoteAddress(socket);
			settings.RemotePort = NetUtil.GetRemotePort(socket);
		}
	}

	/// <summary>
	/// Each interface is checked on its own. An owner implementing neither leaves the previous
	/// eventSink and HeaderWriter in place but clears hasEventListener.
	/// </summary>
	public virtual void SetEventSink(object owner) {
		if (owner is IRecordWriter) {
			eventSink = (IRecordWriter)owner;
		}
		if (owner is IHeaderWriter) {
			settings.HeaderWriter = (IHeaderWriter)owner;
		}
		hasEventListener = owner is IHeaderWriter;
	}

	/// <summary>
	/// On the first disposing call, frees the SSPI credential and forces a disconnect. Any failure
	/// there is ignored so base.Release still runs.
	/// </summary>
	public override void Release(bool disposing) {
		if (disposing && !disposed) {
			ReleaseSspiContext();
			try {
				ConnectInternal(false, false);
			} catch (Exception) {
			}
		}
		base.Release(disposing);
	}

	/// <summary>
	/// Read by SetCustomEventQueue: while this is set, turning the custom queue on also turns
	/// receiving off through SetBlockingState(false).
	/// </summary>
	public void SetReconnectEnabled(bool value) {
		reconnectEnabled = value;
	}

	public bool IsReconnectEnabled() {
		return reconnectEnabled;
	}

	/// <summary>
	/// Each entry is a read when GetFlag is true, returning the current value as text, or a write,
	/// which applies the entry's value and returns "". Unknown names fall through to the base
	/// class. Several names are handled by setters with unrelated names, for example
	/// "FirewallListener" writes settings.IsListener through SetMasterThreadEnabled. Follow the
	/// call, not the entry name.
	/// </summary>
	protected internal override string GetConfigValue(ConfigEntry entry) {
		if (entry.Matches("Domain")) {
			if (entry.GetFlag()) {
				return resolvedDomain;
			}
			resolvedDomain = entry.GetValueText();
		} else if (entry.Matches("LocalHost")) {
			if (entry.GetFlag()) {
				return GetLocalHost();
			}
			SetLocalHost(entry.GetValueChars());
		} else if (entry.Matches("LocalPort")) {
			if (entry.GetFlag()) {
				return "" + GetLocalPort();
			}
			SetLocalPort(entry.ParseInt());
		} else if (entry.Matches("FirewallData")) {
			if (entry.GetFlag()) {
				// FirewallData is converted to and from text with the default encoding in both
				// directions.
				return PemConverter.DecodeDefault(GetFirewallData());
			}
			SetFirewallData(PemConverter.EncodeDefault(entry.GetValueText()));
		} else if (entry.Matches("FirewallListener")) {
			if (entry.GetFlag()) {
				return "" + GetAutoHostLookup();
			}
			SetMasterThreadEnabled(entry.ParseBool());
		} else if (entry.Matches("SingleLineMode")) {
			if (entry.GetFlag()) {
				return "" + IsTransferFlagSet();
			}
			SetCustomEventQueue(entry.ParseBool());
		} else if (entry.Matches("TcpNoDelay")) {
			if (entry.GetFlag()) {
				return "" + GetTcpNoDelay();
			}
			SetTcpNoDelay(entry.ParseBool());
		} else if (entry.Matches("InBufferSize")) {
			if (entry.GetFlag()) {
				return "" + GetInBufferSize();
			}
			SetInBufferSize(entry.ParseInt());
		} else if (entry.Matches("OutBufferSize")) {
			if (entry.GetFlag()) {
				return "" + GetOutBufferSize();
			}
			SetOutBufferSize(entry.ParseInt());
		} else if (entry.Matches("MaxLineLength")) {
			if (entry.GetFlag()) {
				return "" + GetBufferSize();
			}
			SetBufferSize(entry.ParseInt());
		} else if (entry.Matches("UseHTTPPolicyFileMethod")) {
			if (entry.GetFlag()) {
				return "" + GetUseHttpPolicyFileMethod();
			}
			SetUseHttpPolicyFileMethod(entry.ParseBool());
		} else if (entry.Matches("hf13FireConnectionStatusFromMainThread")) {
			if (entry.GetFlag()) {
				return "" + settings.KeepAlive;
			}
			settings.KeepAlive = entry.ParseBool();
		} else if (entry.Matches("HF12FireFromMasterThread")) {
			if (entry.GetFlag()) {
				return "" + GetCodePage();
			}
			// Calls base.SetMasterThreadEnabled directly, skipping this class's state-checked
			// version of the same name.
			base.SetMasterThreadEnabled(entry.ParseBool());
		} else if (entry.Matches("UseIPv6")) {
			if (entry.GetFlag()) {
				return "" + GetUseIPv6();
			}
			SetUseIPv6(entry.ParseBool());
		} else if (entry.Matches("IgnoreResetErrors")) {
			if (entry.GetFlag()) {
				return "" + socketDriver.IsInteractive();
			}
			socketDriver.SetInteractive(entry.ParseBool());
		} else if (entry.Matches("MustUseThreadPool")) {
			if (entry.GetFlag()) {
				return "" + socketDriver.closing;
			}
			socketDriver.closing = entry.ParseBool();
		} else if (entry.Matches("Blocking")) {
			if (entry.GetFlag()) {
				return "" + socketDriver.GetBlocking();
			}
			socketDriver.SetBlocking3(entry.ParseBool());
		} else if (entry.Matches("ForceDisconnectOnSSLExpiredContext")) {
			if (entry.GetFlag()) {
				return "" + GetForceDisconnectOnSslExpired();
			}
			SetForceDisconnectOnSslExpired(entry.ParseBool());
		} else if (entry.Matches("CertChainFlags")) {
			if (entry.GetFlag()) {
				return "" + certChainFlags;
			}
			certChainFlags = entry.ParseInt();
		} else if (entry.Matches("GracefullyShutDownSSL")) {
			if (entry.GetFlag()) {
				return "" + socketDriver.GetAutoDetach();
			}
			socketDriver.SetAutoDetach(entry.ParseBool());
		} else if (entry.Matches("SSLEnabledCipherSuites")) {
			if (entry.GetFlag()) {
				return GetSslCipherSuites();
			}
			SetSslCipherSuites(entry.GetValueText());
		} else if (entry.Matches("ReuseSSLSession")) {
			if (entry.GetFlag()) {
				return "" + GetReuseSslSession();
			}
			SetReuseSslSession(entry.ParseBool());
		} else if (entry.Matches("SSLProvider")) {
			if (entry.GetFlag()) {
				return "" + GetLabel();
			}
			SetTitle(entry.GetValueChars());
		} else if (entry.Matches("SSLCipherStrength")) {
			if (entry.GetFlag()) {
				return "" + GetOrder();
			}
			SetOrder(entry.ParseInt());
		} else if (entry.Matches("SSLEnabledProtocols")) {
			if (entry.GetFlag()) {
				return "" + GetWidth();
			}
			SetWidth(entry.ParseInt());
		} else if (entry.Matches("SSLSecurityFlags")) {
			if (entry.GetFlag()) {
				return "" + GetHeight();
			}
			SetHeight(entry.ParseInt());
		} else if (entry.Matches("SSLClientMode")) {
			if (entry.GetFlag()) {
				return "" + IsEnabled();
			}
			SetSslClientMode(entry.ParseBool());
		} else if (entry.Matches("UseDefaultCredentials")) {
			if (entry.GetFlag()) {
				return "" + IsLocked();
			}
			SetUseDefaultCredentials(entry.ParseBool());
		} else if (entry.Matches("AcceptAnyServerCert")) {
			if (entry.GetFlag()) {
				return "" + GetAcceptAnyServerCert();
			}
			SetAcceptAnyServerCert(entry.ParseBool());
		} else if (entry.Matches("FirewallAutoDetect")) {
			// Each firewall entry recreates firewallSettings if SetFirewallSettings(null) cleared
			// it, so reading or writing one never meets a null object.
			if (firewallSettings == null) {
				firewallSettings = new FirewallSettings();
			}
			if (entry.GetFlag()) {
				return "" + firewallSettings.GetAutoDetect();
			}
			firewallSettings.SetAutoDetect(entry.ParseBool());
		} else if (entry.Matches("FirewallType")) {
			if (firewallSettings == null) {
				firewallSettings = new FirewallSettings();
			}
			if (entry.GetFlag()) {
				return "" + firewallSettings.GetFirewallType();
			}
			firewallSettings.SetFirewallType(entry.ParseInt());
		} else if (entry.Matches("FirewallHost")) {
			if (firewallSettings == null) {
				firewallSettings = new FirewallSettings();
			}
			if (entry.GetFlag()) {
				return firewallSettings.GetHost();
			}
			firewallSettings.SetHost(entry.GetValueChars());
		} else if (entry.Matches("FirewallPort")) {
			if (firewallSettings == null) {
				firewallSettings = new FirewallSettings();
			}
			if (entry.GetFlag()) {
				return "" + firewallSettings.GetPort();
			}
			firewallSettings.SetPort(entry.ParseInt());
		} else if (entry.Matches("FirewallUser")) {
			if (firewallSettings == null) {
				firewallSettings = new FirewallSettings();
			}
			if (entry.GetFlag()) {
				return firewallSettings.GetUser();
			}
			firewallSettings.SetUser(entry.GetValueChars());
		} else if (entry.Matches("FirewallPassword")) {
			if (firewallSettings == null) {
				firewallSettings = new FirewallSettings();
			}
			if (entry.GetFlag()) {
				return firewallSettings.GetPassword();
			}
			firewallSettings.SetPassword(entry.GetValueChars());
		} else if (entry.Matches("FirewallAuthorization")) {
			if (firewallSettings == null) {
				firewallSettings = new FirewallSettings();
			}
			if (entry.GetFlag()) {
				return firewallSettings.GetAuthorization();
			}
			firewallSettings.SetAuthorization(entry.GetValueChars());
		} else if (entry.Matches("CloseStreamAfterTransfer")) {
			if (entry.GetFlag()) {
				return "" + closeStreamAfterTransfer;
			}
			closeStreamAfterTransfer = entry.ParseBool();
		} else if (entry.Matches("UseSystemSSPI")) {
			if (entry.GetFlag()) {
				return "" + useSystemSspi;
			}
			useSystemSspi = entry.ParseBool();
		} else if (entry.Matches("KerberosSPN")) {
			if (entry.GetFlag()) {
				return kerberosSpn;
			}
			kerberosSpn = entry.GetValueChars();
		} else {
			return base.GetConfigValue(entry);
		}
		return "";
	}

	internal void SetBlocking2(bool value) {
		socketDriver.SetBlocking3(value);
	}

	internal bool GetBlocking() {
		return socketDriver.GetBlocking();
	}

	internal bool GetForceDisconnectOnSslExpired() {
		return socketDriver.GetNoDelay();
	}

	internal void SetForceDisconnectOnSslExpired(bool value) {
		socketDriver.SetNoDelay(value);
	}

	internal object GetSslSessionData() {
		return sslSessionData;
	}

	internal void SetSslSessionData(object value) {
		sslSessionData = value;
	}

	public void SetUseIPv6(bool value) {
		socketDriver.SetPreferIPv6(value);
	}

	public bool GetUseIPv6() {
		return socketDriver.GetPreferIPv6();
	}

	/// <summary>
	/// Pops the master thread. If none is left afterwards, the dispatcher runs its queued callbacks
	/// right away on the calling thread.
	/// </summary>
	internal void ReleaseResources() {
		PopMasterThread();
		if (masterThread == null) {
			settings.Dispatcher.Dispatch();
		}
	}

	/// <summary>
	/// Always waits through the base class first. On the master thread it then drains the driver's
	/// queue under the lock, runs dispatcher callbacks and rethrows any pending error, even when
	/// the wait itself threw.
	/// </summary>
	internal override void WaitTimeout(int timeout) {
		try {
			base.WaitTimeout(timeout);
		} finally {
			if ((object)NetUtil.GetCurrentThread() == (object)masterThread) {
				object _rocklock;
				Monitor.Enter(_rocklock = syncRoot);
				try {
					socketDriver.ProcessQueue();
				} finally {
					Monitor.Exit(_rocklock);
				}
				settings.Dispatcher.Dispatch();
				ThrowPending();
			}
		}
	}

	public bool GetCloseStreamAfterTransfer() {
		return closeStreamAfterTransfer;
	}

	public void SetCloseStreamAfterTransfer(bool value) {
		closeStreamAfterTransfer = value;
	}

	public bool IsTransferFlagSet() {
		return settings.UseCustomQueue;
	}

	/// <summary>
	/// The driver is updated at once only in state 2. Otherwise ApplyReceiveSettings passes the
	/// value on when the next connection completes.
	/// </summary>
	public new void SetCustomEventQueue(bool value) {
		object _rocklock;
		Monitor.Enter(_rocklock = syncRoot);
		try {
			settings.UseCustomQueue = value;
			if (value && reconnectEnabled) {
				SetBlockingState(false);
			}
			if (socketState == 2) {
				socketDriver.SetAsyncMode(value);
			}
		} finally {
			Monitor.Exit(_rocklock);
		}
	}

	/// <summary>
	/// Listener mode decides between SOCKS5 BIND and CONNECT. It can only change in state 0 or 3;
	/// other states throw 211.
	/// </summary>
	public new void SetMasterThreadEnabled(bool value) {
		object _rocklock;
		Monitor.Enter(_rocklock = syncRoot);
		try {
			if (socketState != 0 && socketState != 3) {
				throw new CodecException(211, "Action impossible in control's present state.");
			}
			settings.IsListener = value;
		} finally {
			Monitor.Exit(_rocklock);
		}
	}

	public bool GetAutoHostLookup() {
		return settings.IsListener;
	}

	public string GetKerberosSpn() {
		return kerberosSpn;
	}

	public bool GetReuseSslSession() {
		return settings.ReuseSession;
	}

	public void SetReuseSslSession(bool value) {
		settings.ReuseSession = value;
	}

	/// <summary>
	/// Refused in states 1 and 2. ResolveConnectMode reads the value at the start of each connect,
	/// and TryStartSsl reads it for its readiness test.
	/// </summary>
	public void SetConnectRetries(int value) {
		object _rocklock;
		Monitor.Enter(_rocklock = syncRoot);
		try {
			if (socketState == 1 || socketState == 2) {
				throw new CodecException(ErrorActionWhileConnected, "Action impossible while connected.");
			}
			settings.ConnectRetries = value;
		} finally {
			Monitor.Exit(_rocklock);
		}
	}

	public int GetConnectMode() {
		return settings.ConnectRetries;
	}

	internal virtual void ResolveConnectMode() {
		// ConnectRetries 0 becomes mode 1. An IHeaderWriter owner therefore starts TLS right after
		// connecting, while the default of 3 leaves the link plain.
		connectMode = settings.ConnectRetries == 0 ? 1 : settings.ConnectRetries;
	}

	public bool IsEnabled() {
		return sslClientMode;
	}

	public void SetSslClientMode(bool value) {
		sslClientMode = value;
	}

	public bool IsLocked() {
		return isBlocking;
	}

	public void SetUseDefaultCredentials(bool value) {
		isBlocking = value;
	}

	public bool IsSslSupported() {
		return !ConnectionBase.useManagedSecurity;
	}

	public void StartSsl() {
		StartSslHandshake();
	}

	internal void ResetSocketState() {
		socketDriver.DetachHandler();
		handshakeState = 0;
	}

	protected internal void StartSslHandshake() {
		// Uses pollCount as the timeout in seconds while a timed operation is running
		// (lastTickTime non-zero); otherwise it uses 20 seconds.
		StartSslWithTimeout(lastTickTime != 0L ? pollCount : 20);
	}

	/// <summary>
	/// Needs state 2. A CodecException from negotiation starts a disconnect, ignoring any error
	/// from that, before rethrowing. A failed StartSSL therefore does not leave the link marked
	/// connected with a broken handshake.
	/// </summary>
	internal void StartSslWithTimeout(int timeout) {
		object _rocklock;
		Monitor.Enter(_rocklock = syncRoot);
		try {
			if (!IsConnected()) {
				throw new CodecException(211, "StartSSL can only be invoked while the control is connected.");
			}
			try {
				NegotiateSsl(timeout);
			} catch (CodecException) {
				try {
					ConnectInternal(false, false);
				} catch (CodecException) {
				}
				throw;
			}
		} finally {
			Monitor.Exit(_rocklock);
		}
	}

	public void SetSslCertificateSource(Certificate value) {
		settings.CertificateSource = value;
	}

	public Certificate GetSslCertificateSource() {
		return settings.CertificateSource as Certificate;
	}

	public Certificate GetOwner() {
		return sslCertificate;
	}

	/// <summary>
	/// null clears the client certificate. A certificate without a private key is rejected, and
	/// under managed security so is one whose X509 handle is zero.
	/// </summary>
	public void SetOwner(Certificate value) {
		if (value != null) {
			if (!value.HasPrivateKey()) {
				throw new CodecException(ErrorSslCertPrivateKey, "SSLCert must have a private key.");
			}
			if (ConnectionBase.useManagedSecurity && value.GetHandle() == IntPtr.Zero) {
				throw new CodecException(281, "SSLCert must have an X509 certificate.");
			}
		}
		sslCertificate = value;
	}

	public void SetTitle(string value) {
		object _rocklock;
		Monitor.Enter(_rocklock = syncRoot);
		try {
			sslProvider = PemConverter.NullToEmptyString(value);
		} finally {
			Monitor.Exit(_rocklock);
		}
	}

	public string GetLabel() {
		// The "*" default is reported as a fixed provider name text; any other value is returned
		// exactly as set.
		if (sslProvider == "*") {
			return "Microsoft Unified Security Protocol Provider";
		} else {
			return sslProvider;
		}
	}

	/// <summary>
	/// The field isWaiting holds AcceptAnyServerCert. WriteHeader accepts every server certificate
	/// while it is true.
	/// </summary>
	public void SetAcceptAnyServerCert(bool value) {
		isWaiting = value;
	}

	public bool GetAcceptAnyServerCert() {
		return isWaiting;
	}

	public virtual void SetVisible(bool value) {
	}

	public virtual bool IsVisible() {
		return false;
	}

	public Certificate GetServerCertificate() {
		return settings.Certificate as Certificate;
	}

	public void SetOrder(int value) {
		sslCipherStrength = value;
	}

	public int GetOrder() {
		return sslCipherStrength;
	}

	public string GetSslCipherSuites() {
		return sslCipherSuites;
	}

	public void SetSslCipherSuites(string value) {
		sslCipherSuites = value;
	}

	public void SetWidth(int value) {
		sslEnabledProtocols = value;
	}

	public int GetWidth() {
		return sslEnabledProtocols;
	}

	public void SetHeight(int value) {
		sslSecurityFlags = value;
	}

	public int GetHeight() {
		return sslSecurityFlags;
	}

	internal void SetSslEventHandler(EntryCache handler) {
		settings.TlsEventHandler = handler;
	}

	/// <summary>
	/// Frees the credential handle and sets it to null, so a second call does nothing.
	/// HandleDisconnect calls this unless sessions are reused.
	/// </summary>
	internal void ReleaseSspiContext() {
		if ((object)credentialHandle != null) {
			xx.d<nsoftware.Sys.Internal.Public.SecHandle>(credentialHandle, 485, 'ǖ');
			credentialHandle = null;
		}
	}

	/// <summary>
	/// Allowed only in state 0; the driver swaps in the given socket.
	/// </summary>
	public virtual void AttachSocket(Socket socket) {
		object _rocklock;
		Monitor.Enter(_rocklock = syncRoot);
		try {
			if (socketState != 0) {
				throw new CodecException(211, "Action impossible in control's present state.");
			}
			socketDriver.ReplaceSocket(socket);
		} finally {
			Monitor.Exit(_rocklock);
		}
	}

	/// <summary>
	/// Host and port are set before SetConnected because both setters throw once the state is 1 or
	/// 2.
	/// </summary>
	public void Connect(string host, int port) {
		SetRemoteHost(host);
		SetRemotePort(port);
		SetConnected(true);
	}

	public void Disconnect() {
		SetConnected(false);
	}

	/// <summary>
	/// Only the outermost timed call, with pollCount above 0 and lastTickTime still 0, runs
	/// ClearPendingState. Afterwards it resets lastTickTime to 0 and, with synchronizeEvents,
	/// releases the master thread. An inner call sees a non-zero lastTickTime and leaves both steps
	/// to its caller. SetConnected, SendStream and SendData use the same bracket.
	/// </summary>
	public string ReadLine() {
		object _rocklock;
		Monitor.Enter(_rocklock = syncRoot);
		try {
			if (socketState != 2) {
				throw new CodecException(1117, "Action impossible while not connected.");
			}
			bool resetTimer = pollCount > 0 && lastTickTime == 0L;
			if (resetTimer) {
				ClearPendingState();
			}
			try {
				return ReadLineInternal();
			} finally {
				if (resetTimer) {
					lastTickTime = 0L;
					if (synchronizeEvents) {
						ReleaseResources();
					}
				}
			}
		} finally {
			Monitor.Exit(_rocklock);
		}
	}

	internal string ReadLineInternal() {
		if (socketState != 2) {
			throw new CodecException(1117, "Action impossible while not connected.");
		}
		// Setting this to null makes HandleIncomingData collect the next complete line. Receiving
		// is then switched on, and the loop calls WaitRemaining until a line arrives or the
		// connection drops, throwing the stored error or code 32000.
		receivedLine = null;
		lineBuffer.Reset();
		lineBuffer.SetEncodingName(TextEncoder.b());
		SetBlockingState(true);
		while (receivedLine == null) {
			if (!IsConnected()) {
				throw lastError == null ? new CodecException(ErrorConnectionClosed, "Connection closed.") : lastError;
			}
			WaitRemaining();
		}
		return receivedLine;
	}

	public void SendBytes(byte[] data) {
		SendDataBytes(data);
	}

	public void SendString(string text) {
		// Appends ConnectionBase.NewlineText before encoding, so the peer receives one terminated
		// line.
		SendDataBytes(TextEncoder.r(text + ConnectionBase.NewlineText));
	}

	public virtual FirewallSettings GetFirewallSettings() {
		return firewallSettings;
	}

	/// <summary>
	/// Stores a clone so the caller's later edits do not affect this client; if cloning throws, the
	/// caller's object is kept. Either way its connected flag is reset. null turns proxy use off,
	/// though the config entries recreate defaults when asked.
	/// </summary>
	public virtual void SetFirewallSettings(FirewallSettings value) {
		object _rocklock;
		Monitor.Enter(_rocklock = syncRoot);
		try {
			if (socketState != 0 && socketState != 3) {
				throw new CodecException(211, "Action impossible in control's present state.");
			}
			if (value != null) {
				try {
					firewallSettings = (FirewallSettings)value.Clone();
				} catch (Exception) {
					firewallSettings = value;
				}
				firewallSettings.SetConnected(false);
			} else {
				firewallSettings = null;
			}
		} finally {
			Monitor.Exit(_rocklock);
		}
	}

	public byte[] GetFirewallData() {
		return firewallData;
	}

	/// <summary>
	/// Copies length bytes starting at offset into a new array; null stores the shared empty array
	/// instead.
	/// </summary>
	public void SetFirewallDataRange(byte[] value, int offset, int length) {
		object _rocklock;
		Monitor.Enter(_rocklock = syncRoot);
		try {
			if (socketState != 0 && socketState != 3) {
				throw new CodecException(211, "Action impossible in control's present state.");
			}
			if (value == null) {
				firewallData = ConnectionBase.emptyBytes;
			} else {
				firewallData = new byte[length];
				ByteHelper.CopyArray(value, offset, firewallData, 0, length);
			}
		} finally {
			Monitor.Exit(_rocklock);
		}
	}

	public void SetFirewallData(byte[] value) {
		SetFirewallDataRange(value, 0, (value == null) ? 0 : value.Length);
	}

	public virtual void SetLocalHost(string value) {
		object _rocklock;
		Monitor.Enter(_rocklock = syncRoot);
		try {
			if (socketState != 0 && socketState != 3) {
				throw new CodecException(107, "Cannot change the LocalHost at this time. A connection is in progress.");
			}
			boundLocalHost = value;
			socketDriver.SetLocalHostName(PemConverter.NullToEmptyString(value));
		} finally {
			Monitor.Exit(_rocklock);
		}
	}

	public virtual string GetLocalHost() {
		object _rocklock;
		Monitor.Enter(_rocklock = syncRoot);
		try {
			// While connected, a non-empty boundLocalHost, set by SetLocalHost or a SOCKS5 BIND
			// reply, takes priority over the driver's local host name.
			return (socketState == 2 && boundLocalHost.Length > 0) ? boundLocalHost : socketDriver.GetLocalHostName();
		} finally {
			Monitor.Exit(_rocklock);
		}
	}

	public virtual void SetLocalPort(int value) {
		object _rocklock;
		Monitor.Enter(_rocklock = syncRoot);
		try {
			if (socketState != 0 && socketState != 3) {
				throw new CodecException(106, "Cannot change the LocalPort at this time. A connection is in progress.");
			}
			socketDriver.SetLocalPort(value);
		} finally {
			Monitor.Exit(_rocklock);
		}
	}

	public virtual int GetLocalPort() {
		object _rocklock;
		Monitor.Enter(_rocklock = syncRoot);
		try {
			// While connected, a port recorded from a SOCKS5 BIND reply takes priority over the
			// driver's local port.
			return (socketState == 2 && boundLocalPort != 0) ? boundLocalPort : socketDriver.GetLocalPort();
		} finally {
			Monitor.Exit(_rocklock);
		}
	}

	public void SetRemoteHost(string value) {
		object _rocklock;
		Monitor.Enter(_rocklock = syncRoot);
		try {
			if (socketState != 0 && socketState != 3) {
				throw new CodecException(101, "Cannot change the RemoteHost at this time. A connection is in progress.");
			}
			// promptText holds the remote host name; null is stored as an empty string.
			promptText = PemConverter.NullToEmptyString(value);
		} finally {
			Monitor.Exit(_rocklock);
		}
	}

	public string GetRemoteHost() {
		return promptText;
	}

	public void SetRemotePort(int value) {
		object _rocklock;
		Monitor.Enter(_rocklock = syncRoot);
		try {
			if (socketState != 0 && socketState != 3) {
				throw new CodecException(100, "Cannot change the RemotePort at this time. A connection is in progress.");
			}
			settings.RemotePort = value;
		} finally {
			Monitor.Exit(_rocklock);
		}
	}

	public int GetRemotePort() {
		return settings.RemotePort;
	}

	internal void ClearPendingState() {
		Close();
		handshakeState = 0;
	}

	/// <summary>
	/// Connecting while already connecting throws 1105, and while connected throws 104;
	/// disconnecting is always allowed. The wait flag is true whenever a timeout is set, which
	/// makes ConnectInternal block until the state changes.
	/// </summary>
	public void SetConnected(bool connect) {
		object _rocklock;
		Monitor.Enter(_rocklock = syncRoot);
		try {
			bool resetTimer = pollCount > 0 && lastTickTime == 0L;
			if (connect) {
				if (socketState == 1) {
					throw new CodecException(ErrorAlreadyConnecting, "Already connecting. If you want to reconnect, close the current connection first.");
				}
				if (socketState == 2) {
					throw new CodecException(104, "Already connected. If you want to reconnect, close the current connection first.");
				}
				if (resetTimer) {
					ClearPendingState();
				} else {
					handshakeState = 0;
				}
			}
			try {
				ConnectInternal(connect, pollCount != 0);
			} finally {
				if (resetTimer) {
					lastTickTime = 0L;
					if (synchronizeEvents) {
						ReleaseResources();
					}
				}
			}
		} finally {
			Monitor.Exit(_rocklock);
		}
	}

	/// <summary>
	/// A connect points the driver at the proxy when a firewall type is set, otherwise at the
	/// remote host, and resets per-connection state. A disconnect from state 0 only tells the
	/// driver and returns; otherwise the state becomes 3. When waiting, the method loops until
	/// socketState leaves its starting value. A failure forces state 0, and a failure during the
	/// wait also closes the driver, before rethrowing.
	/// </summary>
	internal void ConnectInternal(bool connect, bool wait) {
		if (connect) {
			ResolveConnectMode();
			// Auto-detection runs only when not yet connected, and it can switch the type to
			// SOCKS5 before the endpoint choice below.
			if (!IsConnected() && firewallSettings != null && firewallSettings.GetAutoDetect()) {
				DetectSystemProxy();
			}
			if (firewallSettings != null && firewallSettings.GetFirewallType() != 0) {
				socketDriver.SetRemoteHostName(firewallSettings.GetHost());
				socketDriver.SetRemotePort(firewallSettings.GetPort());
			} else {
				socketDriver.SetRemoteHostName(promptText);
				socketDriver.SetRemotePort(settings.RemotePort);
			}
			socketState = 1;
			proxyState = 0;
			lineBuffer.Reset();
			SetException(null);
			socketDriver.SetActiveFlag(true);
		} else {
			if (socketState == 0) {
				socketDriver.ConnectInternal(false, false);
				return;
			}
			socketState = 3;
		}
		// WaitMode 1 is read again by the proxy error paths, which set state 0 directly only for a
		// waiting caller.
		settings.WaitMode = wait ? 1 : 2;
		int startState = socketState;
		try {
			socketDriver.ConnectInternal(connect, wait);
		} catch (CodecException) {
			socketState = 0;
			throw;
		}
		if (settings.WaitMode == 1) {
			while (startState == socketState) {
				try {
					WaitRemaining();
				} catch (CodecException) {
					socketState = 0;
					socketDriver.ConnectInternal(false, false);
					throw;
				}
			}
		}
	}

	/// <summary>
	/// Scans the semicolon-separated system proxy list for "socks=host:port" entries, and the last
	/// one found wins. For example, "http=a:80;socks=b:1080" yields host b, port 1080 and type 3
	/// (SOCKS5). Without a socks entry the settings stay as they were. A non-numeric port makes
	/// int.Parse throw.
	/// </summary>
	private void DetectSystemProxy() {
		if (ProxySettings.IsProxyEnabled()) {
			CharTableA tokens = new CharTableA(ProxySettings.GetSystemProxyServer(), ";");
			string host = "";
			int port = -1;
			while (tokens.P()) {
				string token = tokens.N();
				int equalsIndex = token.IndexOf('=');
				int colonIndex = token.IndexOf(':');
				if (equalsIndex > -1 && colonIndex > -1 && token.StartsWith("socks=", StringComparison.Ordinal)) {
					host = PemConverter.SubstringRange(token, equalsIndex + 1, colonIndex);
					port = int.Parse(PemConverter.CharSubstring(token, colonIndex + 1));
				}
			}
			if (host.Length > 0 && port > -1) {
				firewallSettings.SetHost(host);
				firewallSettings.SetPort(port);
				firewallSettings.SetFirewallType(3);
			}
		}
	}

	public bool IsDisconnected() {
		return socketState == 0;
	}

	public bool IsConnecting() {
		return socketState == 1;
	}

	public bool IsConnected() {
		return socketState == 2;
	}

	public bool IsClosing() {
		return socketState == 3;
	}

	/// <summary>
	/// Records the requested receive state. The driver sees it now only in state 2, and
	/// FinishConnection applies it at the end of setup.
	/// </summary>
	public void SetBlockingState(bool value) {
		object _rocklock;
		Monitor.Enter(_rocklock = syncRoot);
		try {
			activeFlag = value;
			if (socketState == 2) {
				socketDriver.SetActiveFlag(value);
			}
		} finally {
			Monitor.Exit(_rocklock);
		}
	}

	public bool IsBlockingEnabled() {
		return activeFlag;
	}

	public void SetReceiveBuffer(byte[] value) {
		object _rocklock;
		Monitor.Enter(_rocklock = syncRoot);
		try {
			// Stores a copy of the bytes, which ApplyReceiveSettings hands to the driver's
			// SetBuffer after each connect.
			settings.FirewallData = PemConverter.CopyBytes(value);
			if (socketState == 2) {
				socketDriver.SetBuffer(settings.FirewallData);
			}
		} finally {
			Monitor.Exit(_rocklock);
		}
	}

	/// <summary>
	/// Pauses receiving, applies the buffer bytes, the limit and the queue mode, then restores the
	/// earlier receive state.
	/// </summary>
	public void SendWithFlags(byte[] buffer, int size, bool customQueue) {
		object _rocklock;
		Monitor.Enter(_rocklock = syncRoot);
		try {
			bool wasBlocking = IsBlockingEnabled();
			SetBlockingState(false);
			SetReceiveBuffer(buffer);
			SetBufferSize(size);
			SetCustomEventQueue(customQueue);
			SetBlockingState(wasBlocking);
		} finally {
			Monitor.Exit(_rocklock);
		}
	}

	public void SendRange(byte[] value, int offset, int length) {
		SetReceiveBuffer(PemConverter.SafeSubArray(value, offset, length));
	}

	public byte[] GetReceiveBuffer() {
		return settings.FirewallData;
	}

	/// <summary>
	/// Sets isEchoing so GetAvailableBytes reports the bytes sent from the file. The reader is
	/// closed after the transfer. An IOException while opening becomes error
	/// ConnectionBase.ErrorCode303.
	/// </summary>
	public void SendFile(string fileName) {
		try {
			isEchoing = true;
			bytesSentFromFile = 0;
			SendStream((ByteSink)new DeflateReader(fileName), true);
		} catch (IOException ex) {
			throw new CodecException(ConnectionBase.ErrorCode303, "Could not open file: " + CodecException.GetMessage(ex));
		}
	}

	public void SendFromStream(ByteSink stream) {
		isEchoing = false;
		SendStream(stream, closeStreamAfterTransfer);
	}

	/// <summary>
	/// Refuses non-blocking use unless a timeout is set. It reads chunks the size of the socket
	/// send buffer and sends each under the lock, releasing the lock between chunks so other calls
	/// can interleave. With closeStream set, the stream is closed at the end and close errors are
	/// ignored. Read IOExceptions become code 305.
	/// </summary>
	public void SendStream(ByteSink stream, bool closeStream) {
		try {
			try {
				if (!socketDriver.GetBlocking() && GetPollCount() == 0) {
					throw new CodecException(ConnectionBase.ErrorCode702, "This operation cannot be performed in a non-blocking manner.");
				}
				bool resetTimer = pollCount > 0 && lastTickTime == 0L;
				if (resetTimer) {
					ClearPendingState();
				}
				try {
					byte[] chunk = new byte[GetOutBufferSize()];
					int count;
					while ((count = stream.Read(chunk, 0, chunk.Length)) > 0) {
						object _rocklock;
						Monitor.Enter(_rocklock = syncRoot);
						try {
							SendWithChunkSize(chunk, 0, count, 1);
							if (isEchoing) {
								bytesSentFromFile += count;
							}
						} finally {
							Monitor.Exit(_rocklock);
						}
					}
				} finally {
					if (resetTimer) {
						lastTickTime = 0L;
						if (synchronizeEvents) {
							ReleaseResources();
						}
					}
				}
			} catch (IOException ex) {
				throw new CodecException(305, "Cannot read from stream: " + CodecException.GetMessage(ex));
			}
		} finally {
			try {
				if (closeStream && stream != null) {
					stream.Close();
				}
			} catch (IOException) {
			}
		}
	}

	public void SetFileStream(ByteSink stream) {
		settings.FileStream = stream;
	}

	protected internal virtual void DisconnectQuietly() {
		try {
			ConnectInternal(false, false);
		} catch (CodecException) {
		}
	}

	/// <summary>
	/// Null or empty data is ignored; otherwise the bytes go to the driver as urgent data.
	/// </summary>
	public void SendPayload(byte[] data) {
		if (data != null && data.Length > 0) {
			socketDriver.SendUrgentData(data);
		}
	}

	public void SendDataBytes(byte[] data) {
		if (data != null && data.Length != 0) {
			SendData(data, 0, data.Length);
		}
	}

	/// <summary>
	/// Clears isEchoing so GetAvailableBytes goes back to the driver's count. Empty input returns
	/// before the state check, so sending nothing while disconnected does not throw.
	/// </summary>
	public virtual void SendData(byte[] data, int offset, int length) {
		isEchoing = false;
		if (data != null && length != 0) {
			object _rocklock;
			Monitor.Enter(_rocklock = syncRoot);
			try {
				if (socketState != 2) {
					throw new CodecException(1117, "Action impossible while not connected.");
				}
				bool resetTimer = pollCount > 0 && lastTickTime == 0L;
				if (resetTimer) {
					ClearPendingState();
				}
				try {
					socketDriver.SendSegment(data, offset, length);
				} finally {
					if (resetTimer) {
						lastTickTime = 0L;
						if (synchronizeEvents) {
							ReleaseResources();
						}
					}
				}
			} finally {
				Monitor.Exit(_rocklock);
			}
		}
	}

	internal void SendInternal(byte[] data, int flags, int chunkSize) {
		SendChunked(data, 0, data.Length, flags, chunkSize);
	}

	/// <summary>
	/// Splits the data into pieces of at most chunkSize and checks the connection before each
	/// piece. For example, 150000 bytes at 65536 go out as 65536, 65536 and 18928. A disconnect
	/// partway through throws 1117 after the earlier pieces were already sent.
	/// </summary>
	internal void SendChunked(byte[] data, int offset, int length, int flags, int chunkSize) {
		object _rocklock;
		Monitor.Enter(_rocklock = syncRoot);
		try {
			while (length > 0) {
				if (socketState != 2) {
					throw new CodecException(1117, "Action impossible while not connected.");
				}
				int count = length > chunkSize ? chunkSize : length;
				socketDriver.SendWithFlags(data, offset, count, flags);
				offset += count;
				length -= count;
			}
		} finally {
			Monitor.Exit(_rocklock);
		}
	}

	internal void SendChunkedDefault(byte[] data, int flags) {
		SendChunked(data, 0, data.Length, flags, 65536);
	}

	internal void SendWithChunkSize(byte[] data, int offset, int length, int flags) {
		SendChunked(data, offset, length, flags, 65536);
	}

	/// <summary>
	/// Returns 0 when not connected, the bytes sent from the file so far during SendFile, and
	/// otherwise the driver's read total.
	/// </summary>
	public int GetAvailableBytes() {
		object _rocklock;
		Monitor.Enter(_rocklock = syncRoot);
		try {
			if (socketState != 2) {
				return 0;
			}
			if (isEchoing) {
				return bytesSentFromFile;
			}
			return socketDriver.GetReadTotal();
		} finally {
			Monitor.Exit(_rocklock);
		}
	}

	/// <summary>
	/// lineNumber also serves as MaxLineLength. The driver uses it as its receive limit now, and
	/// ApplyReceiveSettings reapplies it after each connect, since the proxy handshakes set their
	/// own limits.
	/// </summary>
	public void SetBufferSize(int value) {
		object _rocklock;
		Monitor.Enter(_rocklock = syncRoot);
		try {
			lineNumber = value;
			socketDriver.SetReceiveLimit(value);
		} finally {
			Monitor.Exit(_rocklock);
		}
	}

	public int GetBufferSize() {
		return lineNumber;
	}

	public bool GetUseHttpPolicyFileMethod() {
		return socketDriver.GetPendingFlush();
	}

	public void SetUseHttpPolicyFileMethod(bool value) {
		object _rocklock;
		Monitor.Enter(_rocklock = syncRoot);
		try {
			socketDriver.SetPendingFlush(value);
		} finally {
			Monitor.Exit(_rocklock);
		}
	}

	public void SetKeepAlive(bool value) {
		object _rocklock;
		Monitor.Enter(_rocklock = syncRoot);
		try {
			socketDriver.SetLingerEnabled(value);
		} finally {
			Monitor.Exit(_rocklock);
		}
	}

	public bool GetTransferMode() {
		return socketDriver.GetLingerEnabled();
	}

	public void SetTransferMode(bool value) {
		object _rocklock;
		Monitor.Enter(_rocklock = syncRoot);
		try {
			socketDriver.SetOutOfBandInline(value);
		} finally {
			Monitor.Exit(_rocklock);
		}
	}

	public bool GetSocketFlag() {
		return socketDriver.GetOutOfBandInline();
	}

	public void SetTcpNoDelay(bool value) {
		object _rocklock;
		Monitor.Enter(_rocklock = syncRoot);
		try {
			socketDriver.SetDebug(value);
		} finally {
			Monitor.Exit(_rocklock);
		}
	}

	public bool GetTcpNoDelay() {
		return socketDriver.GetDebug();
	}

	public void SetRawFlag(bool value) {
		object _rocklock;
		Monitor.Enter(_rocklock = syncRoot);
		try {
			socketDriver.SetKeepAlive(value);
		} finally {
			Monitor.Exit(_rocklock);
		}
	}

	public bool GetRawFlag() {
		return socketDriver.GetKeepAlive();
	}

	public virtual void SetInBufferSize(int value) {
		object _rocklock;
		Monitor.Enter(_rocklock = syncRoot);
		try {
			socketDriver.SetReceiveBufferSize(value);
		} finally {
			Monitor.Exit(_rocklock);
		}
	}

	public int GetInBufferSize() {
		return socketDriver.GetReceiveBufferSize();
	}

	public virtual void SetOutBufferSize(int value) {
		object _rocklock;
		Monitor.Enter(_rocklock = syncRoot);
		try {
			socketDriver.SetSendBufferSize(value);
		} finally {
			Monitor.Exit(_rocklock);
		}
	}

	public int GetOutBufferSize() {
		return socketDriver.GetSendBufferSize();
	}

	/// <summary>
	/// A positive timeout switches the driver to blocking mode, and zero switches that off.
	/// </summary>
	public override void SetPollCount(int value) {
		base.SetPollCount(value);
		socketDriver.SetBlocking3(value > 0);
	}

	/*
	 * Proxy handling
	 */
	private void SendTunnelRequest() {
		// Builds the CONNECT line for host:port and adds Basic proxy authorization when an
		// authorization value is set. It then sends any extra firewallData and the blank line that
		// ends the request. For example, host h1 and port 443 give "CONNECT h1:443 HTTP/1.0".
		string request = string.Concat(new object[] { "CONNECT ", promptText, ":", settings.RemotePort, " HTTP/1.0\r\n" });
		string authorization = firewallSettings.GetAuthorization();
		if (authorization.Length > 0) {
			request = request + "Proxy-Authorization: Basic " + authorization + ConnectionBase.NewlineText;
		}
		socketDriver.Send(PemConverter.EncodeDefault(request));
		if (firewallData.Length > 0) {
			socketDriver.Send(firewallData);
		}
		socketDriver.Send(ConnectionBase.crlfBytes);
	}

	/// <summary>
	/// Partial pieces build up until the first complete line, which is kept without a trailing CR
	/// as the status line. Later header lines are skipped until an empty line, or one starting with
	/// CR, ends the response.
	/// </summary>
	private void ProcessTunnelResponse(byte[] data, bool lineComplete) {
		if (proxyStatusLine == null) {
			if (lineComplete) {
				proxyBuffer.AppendRange(data, 0, data.Length);
				int length = proxyBuffer.GetLength();
				if (proxyBuffer.ByteAt(length - 1) == 13) {
					length--;
				}
				proxyStatusLine = proxyBuffer.CopyRange(0, length);
			} else {
				proxyBuffer.AssignOrAppend(data);
			}
		} else if (lineComplete && (data.Length == 0 || data[0] == 13)) {
			try {
				// Byte 9 of "HTTP/1.0 200 ..." is the first status digit, and 50 is '2', so any
				// 2xx reply completes the connection. Any other reply, or a status line shorter
				// than 10 bytes, raises 118 carrying that line.
				if (proxyStatusLine[9] == 50) {
					CompleteConnection();
				} else {
					throw new CodecException(118, "Firewall error. " + PemConverter.DecodeDefault(proxyStatusLine) + ".");
				}
			} catch (Exception) {
				throw new CodecException(118, "Firewall error. " + PemConverter.DecodeDefault(proxyStatusLine) + ".");
			}
		}
	}

	/// <summary>
	/// Type 4 uses NTLM; every other type, in practice 5, uses Negotiate.
	/// </summary>
	private string AuthSchemeName() {
		return firewallSettings.GetFirewallType() == 4 ? "NTLM" : "Negotiate";
	}

	/// <summary>
	/// Converts the challenge text to bytes through PemConverter and passes it to the authenticator
	/// along with the configured domain. The token it returns is converted back to text with
	/// newlines removed. A null token yields "", and any failure becomes a CodecException with code
	/// 0.
	/// </summary>
	internal string ComputeAuthResponse(string scheme, string user, string password, string host, string challenge) {
		if (ntlmAuthenticator == null) {
			ntlmAuthenticator = new shared30l.NtlmAuthenticator(false, useSystemSspi);
		}
		try {
			byte[] challengeBytes = PemConverter.EncodeBase64(PemConverter.EncodePlatformDefault(challenge));
			byte[] response = ntlmAuthenticator.Authenticate(scheme, user, resolvedDomain, password, host, challengeBytes) as byte[];
			if (response == null) {
				return "";
			}
			return PemConverter.DecodeAll(PemConverter.Base64Bytes(response)).Replace(ConnectionBase.NewlineText, "");
		} catch (Exception ex) {
			throw new CodecException(0, CodecException.GetMessage(ex));
		}
	}

	/// <summary>
	/// Returns "" before any authenticator exists. Otherwise it converts the message to bytes,
	/// unseals it and converts the result back to text, and failures become code 0.
	/// </summary>
	internal string UnwrapAuthMessage(string message, int offset, bool[] done) {
		if (ntlmAuthenticator == null) {
			return "";
		}
		try {
			byte[] input = PemConverter.EncodeBase64(PemConverter.EncodePlatformDefault(message));
			byte[] output = ntlmAuthenticator.Unseal(input, offset, done);
			return PemConverter.DecodeAll(PemConverter.Base64Bytes(output));
		} catch (Exception ex) {
			throw new CodecException(0, CodecException.GetMessage(ex));
		}
	}

	/// <summary>
	/// Seals the bytes with the existing authenticator and returns them as text with newlines
	/// removed; it returns "" when no authenticator exists.
	/// </summary>
	internal string ComputeAuthResponseBytes(byte[] data, int offset, bool final) {
		if (ntlmAuthenticator == null) {
			return "";
		}
		try {
			byte[] output = ntlmAuthenticator.Seal(data, offset, final);
			return PemConverter.DecodeAll(PemConverter.Base64Bytes(output)).Replace(ConnectionBase.NewlineText, "");
		} catch (Exception ex) {
			throw new CodecException(0, CodecException.GetMessage(ex));
		}
	}

	/// <summary>
	/// Passes the challenge to UnwrapAuthMessage, whose result is not used, then seals a message
	/// with 1 in byte 0, zeros in bytes 1–3 and the text bytes from index 4. For example, text "ab"
	/// gives 6 bytes: 1, 0, 0, 0, 'a', 'b'.
	/// </summary>
	internal string BuildAuthToken(string challenge, string text) {
		if (ntlmAuthenticator == null) {
			return "";
		}
		bool[] done = new bool[1];
		UnwrapAuthMessage(challenge, 0, done);
		byte[] textBytes = PemConverter.EncodeDefault(text);
		byte[] message = new byte[4 + textBytes.Length];
		message[0] = 1;
		ByteHelper.CopyArray(textBytes, 0, message, 4, textBytes.Length);
		return ComputeAuthResponseBytes(message, 0, true);
	}

	/// <summary>
	/// Opens the authenticated tunnel with a first token computed from an empty challenge and asks
	/// the proxy to keep the connection open for the second round. proxyState 1 then waits for the
	/// status line.
	/// </summary>
	private void SendAuthTunnelRequest() {
		string response = ComputeAuthResponse(AuthSchemeName(), firewallSettings.GetUser(), firewallSettings.GetPassword(), GetRemoteHost(), "");
		string request = string.Concat(new object[] { "CONNECT ", promptText, ":", settings.RemotePort, " HTTP/1.0\r\nProxy-Authorization: ", AuthSchemeName(), " ", response, "\r\nProxy-Connection: Keep-Alive\r\n\r\n" });
		socketDriver.Send(PemConverter.EncodeDefault(request));
		if (firewallData.Length > 0) {
			socketDriver.Send(firewallData);
		}
		proxyState = 1;
	}

	/// <summary>
	/// Works on complete lines only. State 1 reads the first status, which must be 401 or 407.
	/// State 2 reads headers, keeping Content-Length and the challenge, and state 3 skips the body
	/// and sends the second request. State 4 checks the second status, and state 5 skips headers
	/// until the blank line. maxLineLength and minLineLength are reused as the body length and the
	/// bytes seen.
	/// </summary>
	private void ProcessAuthTunnelResponse(byte[] data, bool lineComplete) {
		lineBuffer.AssignOrAppend(data);
		if (!lineComplete) {
			return;
		}
		string line;
		int firstSpace, secondSpace;
		string code, reason;
		switch (proxyState) {
		case 1:
			line = lineBuffer.ToTextAll();
			firstSpace = line.IndexOf(' ');
			secondSpace = line.IndexOf(' ', firstSpace + 1);
			code = TextConverter.Substring(line, firstSpace + 1, secondSpace);
			reason = TextConverter.TailOf(line, secondSpace + 1);
			int status = int.Parse(code);
			if (status != 401 && status != 407) {
				ConnectInternal(false, false);
				OnError(118, line);
				throw new CodecException(118, string.Concat(new object[] { "Firewall error: ", status, " ", reason }));
			}
			lineBuffer.Reset();
			// -1 means no Content-Length has been seen, so the body test in state 3 passes on the
			// first body line.
			maxLineLength = -1;
			proxyState = 2;
			return;
		case 2:
			line = lineBuffer.ToTextAll();
			string name = ArrayReverser.P(line);
			string value = ArrayReverser.C(line);
			if (TextConverter.EqualsIgnoreCase(name, "Content-Length")) {
				maxLineLength = int.Parse(value);
				minLineLength = 0;
			} else if (TextConverter.EqualsIgnoreCase(name, "Proxy-Authenticate")) {
				string scheme = AuthSchemeName();
				// The value is "<scheme> <token>", and only values longer than the scheme plus a
				// space are kept. For example, "NTLM abc" stores "abc".
				if (value.Length > scheme.Length + 1) {
					proxyBuffer.AssignString(TextConverter.TailOf(value, scheme.Length + 1));
				}
			}
			// An empty line ends the headers. With Content-Length 0 there is no body to wait for,
			// so state 3 runs at once on this empty line, counting 2 bytes against a limit of 0.
			if (data.Length == 0) {
				proxyState = 3;
				if (maxLineLength == 0) {
					goto case 3;
				}
			}
			lineBuffer.Reset();
			return;
		case 3:
			// Each body line arrives without its CRLF, so 2 is added back. For example, a 10-byte
			// body received as one 8-byte line counts as 8 + 2 = 10 and triggers the second
			// request. With no Content-Length, the limit is -1 and the first body line already
			// satisfies the test.
			minLineLength += data.Length + 2;
			lineBuffer.Reset();
			if (minLineLength >= maxLineLength) {
				string response = ComputeAuthResponse(AuthSchemeName(), firewallSettings.GetUser(), firewallSettings.GetPassword(), GetRemoteHost(), proxyBuffer.ToTextAll());
				string request = string.Concat(new object[] { "CONNECT ", GetRemoteHost(), ":", GetRemotePort(), " HTTP/1.0\r\nProxy-Authorization: ", AuthSchemeName(), " ", response, "\r\nProxy-Connection: Keep-Alive\r\n\r\n" });
				socketDriver.Send(PemConverter.EncodeDefault(request));
				minLineLength = maxLineLength = 0;
				proxyState = 4;
			}
			return;
		case 4:
			line = lineBuffer.ToTextAll();
			firstSpace = line.IndexOf(' ');
			secondSpace = line.IndexOf(" ", firstSpace + 1, StringComparison.Ordinal);
			code = TextConverter.Substring(line, firstSpace + 1, secondSpace);
			reason = TextConverter.TailOf(line, secondSpace + 1);
			// Only the first digit is checked, so any 2xx reply is accepted. The error event
			// carries the stored challenge text rather than the status line.
			if (code[0] != '2') {
				ConnectInternal(false, false);
				OnError(118, proxyBuffer.ToTextAll());
				throw new CodecException(118, "Firewall error: " + code + " " + reason);
			}
			lineBuffer.Reset();
			proxyState = 5;
			return;
		case 5:
			break;
		default:
			return;
		}
		// Reached only in state 5. Each header line is dropped, and the empty line that ends them
		// completes the connection.
		lineBuffer.Reset();
		if (data.Length == 0) {
			CompleteConnection();
		}
	}

	/// <summary>
	/// SOCKS4 carries a numeric IPv4 address, so a host name is resolved first. A failure raises
	/// 118, which SendSocks4aRequest uses as its cue to send the name instead. The layout is
	/// version 4, command 1, port high then low byte, four address bytes, the user name and a
	/// closing zero. For example, user "u" gives a 10-byte request.
	/// </summary>
	private void SendSocks4Request() {
		byte[] address = EncodeSocksAddress(promptText);
		if (address[0] != 1) {
			try {
				promptText = NetUtil.GetAddressString(promptText, GetUseIPv6());
				address = EncodeSocksAddress(promptText);
			} catch (Exception) {
				throw new CodecException(118, "Firewall error. Only resolved ip addresses are accepted.");
			}
		}
		byte[] user = PemConverter.EncodeDefault(firewallSettings.GetUser());
		byte[] request = new byte[user.Length + 9];
		request[0] = 4;
		request[1] = 1;
		request[2] = (byte)(settings.RemotePort >> 8);
		request[3] = (byte)(settings.RemotePort & 255);
		ByteHelper.CopyArray(address, 1, request, 4, 4);
		ByteHelper.CopyArray(user, 0, request, 8, user.Length);
		request[request.Length - 1] = 0;
		socketDriver.Send(request);
	}

	private void ProcessSocks4Response(byte[] data, bool lineComplete) {
		// The status is the reply's second byte. HandleProxyStep set the receive limit to 8 for
		// this reply.
		if (data[1] == SocksRequestGranted) {
			CompleteConnection();
		} else {
			string reason;
			try {
				reason = data[1] + ": " + SOCKS4_ERROR[data[1] - SocksRequestGranted];
			} catch (Exception) {
				reason = data[1] + ": <not known>";
			}
			throw new CodecException(118, "Firewall error. " + reason + ".");
		}
	}

	/// <summary>
	/// Falls back to SOCKS4a only on error 118. The fallback sends address bytes 0,0,0,1, then the
	/// user name and its zero, then the host name and its own zero. For example, user "u" and host
	/// "abc" give 8 + 1 + 1 + 3 + 1 = 14 bytes.
	/// </summary>
	private void SendSocks4aRequest() {
		try {
			SendSocks4Request();
		} catch (CodecException ex) {
			if (ex.GetCode() != 118) {
				throw;
			}
			byte[] user = PemConverter.EncodeDefault(firewallSettings.GetUser());
			byte[] address = EncodeSocksAddress(promptText);
			int addressLength = address.Length;
			byte[] request = new byte[8 + user.Length + 1 + (addressLength - 2) + 1];
			request[0] = 4;
			request[1] = 1;
			request[2] = (byte)(settings.RemotePort >> 8);
			request[3] = (byte)(settings.RemotePort & 255);
			request[4] = request[5] = request[6] = 0;
			request[7] = 1;
			ByteHelper.CopyArray(user, 0, request, 8, user.Length);
			request[8 + user.Length] = 0;
			// Skips EncodeSocksAddress's type and length bytes, so only the name itself is copied.
			ByteHelper.CopyArray(address, 2, request, 9 + user.Length, addressLength - 2);
			request[request.Length - 1] = 0;
			socketDriver.Send(request);
		}
	}

	/// <summary>
	/// SOCKS5 greeting offering two methods: 0 (no authentication) and 2 (user name and password).
	/// </summary>
	private void SendSocks5Greeting() {
		byte[] greeting = new byte[4];
		greeting[0] = 5;
		greeting[1] = 2;
		greeting[2] = 0;
		greeting[3] = 2;
		socketDriver.Send(greeting);
	}

	/// <summary>
	/// User name and password sub-negotiation: version 1, then each field preceded by its one-byte
	/// length. For example, user "ab" and password "c" give 1, 2, 'a', 'b', 1, 'c'.
	/// </summary>
	private void SendSocks5Credentials() {
		byte[] user = PemConverter.EncodeDefault(firewallSettings.GetUser());
		byte[] password = PemConverter.EncodeDefault(firewallSettings.GetPassword());
		byte[] request = new byte[3 + user.Length + password.Length];
		request[0] = 1;
		request[1] = (byte)user.Length;
		ByteHelper.CopyArray(user, 0, request, 2, user.Length);
		request[2 + user.Length] = (byte)password.Length;
		ByteHelper.CopyArray(password, 0, request, 3 + user.Length, password.Length);
		socketDriver.Send(request);
	}

	private byte[] EncodeSocksAddress(string host) {
		CharTableA parts = new CharTableA(host, ".");
		byte[] address = new byte[5];
		address[0] = 1;
		int index = 1;
		while (parts.P()) {
			try {
				if (index > 4) {
					index = 6;
					break;
				}
				address[index++] = (byte)int.Parse(parts.N());
			} catch (FormatException) {
				index = 6;
			}
		}
		if (index == 1 || index == 6) {
			byte length = (byte)host.Length;
			address = new byte[length + 2];
			address[0] = 3;
			address[1] = length;
			ByteHelper.CopyArray(PemConverter.EncodeDefault(host), 0, address, 2, length);
		}
		return address;
	}

	private void SendSocks5Command() {
		settings.RemoteHost = null;
		// A limit of 5 covers version, reply, reserved, address type and the first address byte
		// that ExpectSocks5Address needs.
		socketDriver.SetReceiveLimit(5);
		// In listener mode the remote and bound endpoints are cleared. The BIND exchange then
		// fills boundLocalHost/Port from the first reply and promptText/settings.RemotePort from the
		// second, which names the connecting peer.
		if (settings.IsListener) {
			boundLocalHost = "";
			boundLocalPort = 0;
			promptText = "";
			settings.RemotePort = 0;
			SendSocks5Bind();
		} else {
			SendSocks5Connect();
		}
	}

	private void SendSocks5Connect() {
		byte[] address = EncodeSocksAddress(promptText);
		int length = address.Length;
		byte[] request = new byte[length + 5];
		request[0] = 5;
		request[1] = 1;
		request[2] = 0;
		ByteHelper.CopyArray(address, 0, request, 3, length);
		request[3 + length] = (byte)(settings.RemotePort >> 8);
		request[4 + length] = (byte)(settings.RemotePort & 255);
		socketDriver.Send(request);
	}

	/// <summary>
	/// Command 2 with the encoding of an empty host and port 0; the proxy's replies then report the
	/// bound address and later the peer.
	/// </summary>
	private void SendSocks5Bind() {
		byte[] address = EncodeSocksAddress("");
		int length = address.Length;
		byte[] request = new byte[length + 5];
		request[0] = 5;
		request[1] = 2;
		request[2] = 0;
		ByteHelper.CopyArray(address, 0, request, 3, length);
		request[3 + length] = 0;
		request[4 + length] = 0;
		socketDriver.Send(request);
	}

	/// <summary>
	/// Uses the first address byte, already read, to set how many bytes remain. IPv4 needs 3 more
	/// bytes plus 2 for the port (5), a domain needs its remaining name bytes plus 2 (first + 2),
	/// and IPv6 needs 15 plus 2 (17). For example, a 10-character name leaves 12. Unknown types
	/// raise 118.
	/// </summary>
	private void ExpectSocks5Address(byte addressType, byte first) {
		int remaining;
		string prefix;
		switch (addressType) {
		case 1:
			prefix = (first & 255) + ".";
			remaining = 5;
			break;
		case 3:
			prefix = "";
			remaining = (byte)(first + 2);
			break;
		case 4:
			prefix = PemConverter.FormatOctet(first) + ":";
			remaining = 17;
			break;
		default:
			throw new CodecException(118, "Firewall error. " + PemConverter.BytesToHexSpaced(proxyStatusLine) + ".");
		}
		// settings.RemoteHost stays null unless listening. ProcessSocks5Address then treats a null value as
		// a plain CONNECT and completes without parsing the bound address.
		if (settings.IsListener) {
			settings.RemoteHost = prefix;
		}
		proxyState = 4;
		socketDriver.SetReceiveLimit(remaining);
	}

	/// <summary>
	/// The prefix saved by ExpectSocks5Address picks the format. A trailing dot means IPv4 with
	/// three bytes left, an empty prefix means a name filling all but the last two bytes, and
	/// anything else means IPv6 with 15 more octets. The first BIND reply fills boundLocal* and
	/// returns to state 3 for the second reply. The second reply records the peer and completes.
	/// </summary>
	private void ProcessSocks5Address(byte[] data) {
		if (settings.RemoteHost == null) {
			CompleteConnection();
			return;
		}
		int port, index;
		try {
			if (settings.RemoteHost.EndsWith(".", StringComparison.Ordinal)) {
				index = 3;
				settings.RemoteHost = string.Concat(new object[] { settings.RemoteHost, data[0] & 255, ".", data[1] & 255, ".", data[2] & 255 });
			} else if (settings.RemoteHost.Length == 0) {
				index = data.Length - 2;
				settings.RemoteHost = PemConverter.DecodePlatformRange(data, 0, index);
			} else {
				for (index = 0; index < 15; index++) {
					settings.RemoteHost = settings.RemoteHost + PemConverter.FormatOctet(data[index]);
					if (index < 14) {
						settings.RemoteHost = settings.RemoteHost + ":";
					}
				}
			}
			// The port is big-endian: bytes 0x1F, 0x90 give 8080.
			port = (data[index] & 255) << 8 | data[index + 1] & 255;
		} catch (Exception) {
			throw new CodecException(118, "Firewall error. " + PemConverter.BytesToHexSpaced(proxyStatusLine) + ".");
		}
		if (boundLocalHost.Length == 0) {
			boundLocalHost = settings.RemoteHost;
			boundLocalPort = port;
			proxyState = 3;
		} else {
			promptText = settings.RemoteHost;
			settings.RemotePort = port;
			CompleteConnection();
		}
		settings.RemoteHost = null;
	}

	/// <summary>
	/// A method reply of 2 leads to the credentials and 0 goes straight to the command; any other
	/// value, including 255, raises 118. A credential reply must have status 0. A command reply
	/// with status 0 passes the address type and first byte on.
	/// </summary>
	private void ProcessSocks5Response(byte[] data, bool lineComplete) {
		switch (proxyState) {
		case 1:
			if (data[1] == 2) {
				proxyState = 2;
				SendSocks5Credentials();
			} else if (data[1] == 0) {
				proxyState = 3;
				SendSocks5Command();
			} else if (data[1] == 255) {
				proxyState = 0;
				throw new CodecException(118, "Firewall error. Authentication method not accepted by server.");
			} else {
				throw new CodecException(118, "Firewall error. Authentication method not accepted by server.");
			}
			break;
		case 2:
			if (data[1] == 0) {
				proxyState = 3;
				SendSocks5Command();
			} else {
				throw new CodecException(118, "Firewall error. User " + firewallSettings.GetUser() + " not accepted.");
			}
			break;
		case 3:
			if (data[1] == 0) {
				ExpectSocks5Address(data[3], data[4]);
			} else {
				string reason;
				try {
					reason = data[1] + ": " + SOCKS_ERROR[(int)data[1]];
				} catch (Exception) {
					reason = data[1] + ": Unassigned";
				}
				throw new CodecException(118, "Firewall error." + reason + ".");
			}
			break;
		case 4:
			ProcessSocks5Address(data);
			break;
		}
	}

	/// <summary>
	/// Restores the caller's buffer bytes, line limit and queue mode, which the proxy handshake
	/// replaced.
	/// </summary>
	private void ApplyReceiveSettings() {
		socketDriver.SetBuffer(settings.FirewallData);
		socketDriver.SetReceiveLimit(lineNumber);
		socketDriver.SetAsyncMode(settings.UseCustomQueue);
	}

	/// <summary>
	/// With an error, logs the disconnect and fails the connect. Otherwise it completes at once
	/// when there is no proxy, or sets up the driver for the chosen protocol and sends its first
	/// message: the LF bytes for the HTTP tunnel, async mode for the authenticated tunnel, 8-byte
	/// reads for SOCKS4 and 4a, and 2-byte reads for the SOCKS5 method reply.
	/// </summary>
	internal void HandleProxyStep(CodecException error) {
		if (error != null) {
			NotifyStatusText("Remote host disconnected.", error);
			SetException(error);
			HandleConnectResult(error);
		} else {
			StartRecording();
			try {
				if (firewallSettings == null || firewallSettings.GetFirewallType() == 0) {
					CompleteConnection();
				} else {
					socketDriver.SetAsyncMode(false);
					switch (firewallSettings.GetFirewallType()) {
					case 1:
						socketDriver.SetBuffer(ConnectionBase.lfBytes);
						proxyBuffer.Reset();
						proxyStatusLine = null;
						SendTunnelRequest();
						break;
					case 4:
					case 5:
						socketDriver.SetAsyncMode(true);
						proxyBuffer.Reset();
						proxyStatusLine = null;
						SendAuthTunnelRequest();
						break;
					case 2:
						socketDriver.SetBuffer(ConnectionBase.emptyBytes);
						socketDriver.SetReceiveLimit(8);
						SendSocks4Request();
						break;
					case 6:
						socketDriver.SetBuffer(ConnectionBase.emptyBytes);
						socketDriver.SetReceiveLimit(8);
						SendSocks4aRequest();
						break;
					case 3:
						proxyState = 1;
						socketDriver.SetBuffer(ConnectionBase.emptyBytes);
						socketDriver.SetReceiveLimit(2);
						SendSocks5Greeting();
						break;
					}
				}
			} catch (CodecException ex) {
				SetException(ex);
				// Only a waiting caller (WaitMode 1) gets state 0 here, which ends
				// ConnectInternal's wait loop. The driver is then closed and any error from that
				// is ignored.
				if (settings.WaitMode == 1) {
					socketState = 0;
				}
				try {
					socketDriver.ConnectInternal(false, false);
				} catch (CodecException) {
				}
			}
		}
	}

	/// <summary>
	/// Ignored once an error is stored. While connected, incoming pieces build the line a ReadLine
	/// is waiting for or else go to the file stream, and each piece is also raised as received
	/// data. Before the connection completes, bytes go to the active proxy parser. With no proxy,
	/// the method keeps calling NetUtil.ProcessItem until state 2, when the data is passed through
	/// again, until the driver's text object changes, or until closing begins.
	/// </summary>
	internal void HandleIncomingData(byte[] data, bool lineComplete) {
		if (lastError != null) {
			return;
		}
		if (socketState == 2) {
			if (receivedLine == null) {
				lineBuffer.AssignOrAppend(data);
				if (lineComplete) {
					receivedLine = lineBuffer.ToText();
					lineBuffer.Reset();
					// Receiving stops once a line is complete; the next ReadLineInternal switches
					// it back on.
					SetBlockingState(false);
				}
			} else {
				try {
					if (settings.FileStream != null) {
						settings.FileStream.WriteAll(data);
					}
				} catch (Exception ex) {
					// A write failure is stored rather than thrown, so the data event below still
					// fires.
					SetException(ex);
				}
			}
			OnDataReceived(data, lineComplete);
		} else {
			try {
				if (firewallSettings == null || firewallSettings.GetFirewallType() == 0) {
					object marker = socketDriver.GetText();
					while (marker == (object)socketDriver.GetText() && socketState != 3) {
						NetUtil.ProcessItem(syncRoot, 100);
						if (socketState == 2) {
							HandleIncomingData(data, lineComplete);
							break;
						}
					}
				} else {
					switch (firewallSettings.GetFirewallType()) {
					case 1:
						ProcessTunnelResponse(data, lineComplete);
						break;
					case 4:
					case 5:
						ProcessAuthTunnelResponse(data, lineComplete);
						break;
					case 2:
					case 6:
						ProcessSocks4Response(data, lineComplete);
						break;
					case 3:
						ProcessSocks5Response(data, lineComplete);
						break;
					}
				}
			} catch (CodecException ex) {
				SetException(ex);
				if (settings.WaitMode == 1) {
					socketState = 0;
				}
				try {
					socketDriver.ConnectInternal(false, false);
				} catch (CodecException) {
				}
			}
		}
	}

	/// <summary>
	/// While connecting, reports a failed connect with the stored error or code 32000. In any state
	/// other than 0 it reports a disconnect instead. Proxy settings are marked disconnected in
	/// every case.
	/// </summary>
	internal void HandleConnectFailure(CodecException error) {
		if (error != null) {
			SetException(error);
		}
		StopRecording();
		handshakeState = 0;
		if (socketState == 1) {
			HandleConnectResult(lastError == null ? new CodecException(ErrorConnectionClosed, "Could not establish connection.") : lastError);
		} else if (socketState != 0) {
			HandleDisconnect(lastError);
		}
		if (firewallSettings != null) {
			firewallSettings.SetConnected(false);
		}
	}

	/// <summary>
	/// Send errors are reported only in state 2.
	/// </summary>
	internal void HandleSendFailure(CodecException error) {
		if (socketState == 2) {
			ReportError(error);
		}
	}

	/// <summary>
	/// With ConnectRetries 1 the closed event waits until the TLS handshake is done (handshakeState
	/// 3); otherwise it fires whenever the state is 2.
	/// </summary>
	internal void TryStartSsl() {
		bool ready = socketState == 2;
		if (settings.ConnectRetries == 1) {
			ready = handshakeState == 3;
		}
		if (ready) {
			OnConnectionClosed();
		}
	}

	/// <summary>
	/// Builds one of two TLS channel types, configures it from the SSL fields and attaches it to
	/// the driver, connecting the driver first if needed. With a positive timeout in seconds, it
	/// waits until handshakeState reaches 3 or socketState changes, and a drop to 0 raises 32000.
	/// With 0 it returns at once and the callbacks finish the handshake.
	/// </summary>
	private bool NegotiateSsl(int timeout) {
		object _rocklock;
		Monitor.Enter(_rocklock = syncRoot);
		try {
			IStreamWriter channel = null;
			if (!IsSslSupported()) {
				channel = new SslChannel(sslClientMode, isBlocking, GetOrder(), GetLabel(), GetHeight(), settings.ReuseSession, certChainFlags);
			} else {
				channel = new SslStreamChannel(sslClientMode);
			}
			channel.SetHeader(this);
			channel.SetRoute(sslCertificate);
			channel.SetFlag(IsVisible());
			channel.SetContext(sslSessionData);
			channel.SetPolicy(settings.TlsEventHandler);
			channel.SetLimit(sslEnabledProtocols);
			channel.Tag(sslClientMode ? GetRemoteHost() : GetLocalHost());
			channel.SetEnabled(settings.ReuseSession);
			channel.Touch(sslCipherSuites);
			socketDriver.AttachHandler(channel);
			try {
				if (!socketDriver.IsConnected()) {
					socketDriver.ConnectInternal(true, true);
				}
			} catch (Exception ex) {
				throw new CodecException(ex);
			}
			if (timeout > 0) {
				// The deadline is in milliseconds; for example, 20 seconds gives now + 20000.
				long deadline = ByteHelper.UnixTimeMillis() + timeout * 1000;
				int startState = socketState;
				while (handshakeState != 3 && socketState == startState) {
					WaitTimeout((int)(deadline - ByteHelper.UnixTimeMillis()));
				}
				if (socketState == 0) {
					throw new CodecException(ErrorConnectionClosed, "Remote host disconnected during SSL negotiation.");
				}
			}
			return true;
		} finally {
			Monitor.Exit(_rocklock);
		}
	}

	/// <summary>
	/// Logs proxy success only when a proxy was used, then host success, before FinishConnection.
	/// </summary>
	private void CompleteConnection() {
		if (firewallSettings != null && firewallSettings.GetFirewallType() != 0) {
			NotifyStatusText("Firewall connection complete.", (CodecException)null);
		}
		NotifyStatusText("Remote host connection complete.", (CodecException)null);
		FinishConnection();
	}

	/// <summary>
	/// Stops receiving, then acts by connectMode. Mode 3 skips TLS and mode 1 negotiates now. Mode
	/// 2 with handshakeState 1 switches to 2 with a CRLF buffer and returns to wait for one more
	/// line, negotiating on the next call; with handshakeState 0 or 3 it skips TLS. When ready, it
	/// restores the receive settings, reports success, restores the receive state and releases
	/// syncRoot. A failure is reported and closes the driver.
	/// </summary>
	private void FinishConnection() {
		try {
			socketDriver.SetActiveFlag(false);
			bool ready = true;
			switch (connectMode) {
			case 3:
				break;
			case 1:
				ready = NegotiateSsl(lastTickTime != 0L ? pollCount : 20);
				break;
			case 2:
				switch (handshakeState) {
				case 1:
					handshakeState = 2;
					socketDriver.SetBuffer(ConnectionBase.crlfBytes);
					socketDriver.SetActiveFlag(true);
					return;
				case 2:
					ready = NegotiateSsl(lastTickTime != 0L ? pollCount : 20);
					break;
				}
				break;
			}
			if (ready) {
				ApplyReceiveSettings();
				HandleConnectResult(null);
				socketDriver.SetActiveFlag(activeFlag);
				NetUtil.Release(syncRoot);
			}
		} catch (CodecException ex) {
			SetException(ex);
			HandleConnectResult(ex);
			try {
				socketDriver.ConnectInternal(false, false);
			} catch (CodecException) {
			}
		}
	}

	/// <summary>
	/// Used after a callback is handed to the dispatcher. It releases syncRoot, then keeps calling
	/// WaitTimeout until the dispatcher is idle or an error is stored.
	/// </summary>
	internal void WaitForDataReady() {
		NetUtil.Release(syncRoot);
		while (lastError == null && !settings.Dispatcher.IsIdle()) {
			WaitTimeout(20);
		}
	}

	/// <summary>
	/// Raises the interrupted notice, then forces a disconnect and ignores any failure.
	/// </summary>
	public override void Interrupt() {
		object _rocklock;
		Monitor.Enter(_rocklock = syncRoot);
		try {
			RaiseInterrupted();
			try {
				ConnectInternal(false, false);
			} catch (CodecException) {
			}
		} finally {
			Monitor.Exit(_rocklock);
		}
	}

	/*##################################### Event firing implementations ####################################*/
	internal void SendStatusMessage(string text) {
		AddHeader(text);
	}

	/// <summary>
	/// Off the master thread, the text is queued to the master thread and this call waits. On the
	/// master thread, or when there is none, it goes straight to the header writer if one is set.
	/// </summary>
	public virtual void AddHeader(string text) {
		if (masterThread != null && (object)NetUtil.GetCurrentThread() != (object)masterThread) {
			settings.Dispatcher.BeginTextRequest(text);
			WaitForDataReady();
		} else if (settings.HeaderWriter != null) {
			settings.HeaderWriter.AddHeader(text);
		}
	}

	internal void ForwardPacket(byte[] certEncoded, string certSubject, string certIssuer, string status, bool[] accept) {
		WriteHeader(certEncoded, certSubject, certIssuer, status, accept);
	}

	/// <summary>
	/// Decides whether to accept the server certificate. AcceptAnyServerCert forces acceptance.
	/// Otherwise, unless already accepted, a non-empty expected certificate accepts when it is the
	/// wildcard or matches the presented one. The presented certificate is stored for
	/// GetServerCertificate, and the header writer may still change accept[0] afterwards.
	/// </summary>
	public virtual void WriteHeader(byte[] certEncoded, string certSubject, string certIssuer, string status, bool[] accept) {
		bool onMasterThread = masterThread == null || (object)NetUtil.GetCurrentThread() == (object)masterThread;
		if (!onMasterThread) {
			settings.Dispatcher.BeginFullRequest(certEncoded, certSubject, certIssuer, status, accept);
			WaitForDataReady();
		} else {
			Certificate expected = GetSslCertificateSource();
			if (isWaiting) {
				accept[0] = true;
			} else if (expected != null) {
				byte[] expectedBytes = (byte[])expected.GetEncoded();
				if (!accept[0] && expectedBytes.Length > 0) {
					if (PemConverter.BytesEqual(expectedBytes, wildcardCertificate)) {
						accept[0] = true;
					} else {
						accept[0] = PemConverter.CertificatesEqual(expectedBytes, certEncoded);
					}
				}
			}
			settings.Certificate = new Certificate(certEncoded);
			if (settings.HeaderWriter != null) {
				settings.HeaderWriter.WriteHeader(certEncoded, certSubject, certIssuer, status, accept);
			}
		}
	}

	/// <summary>
	/// On success, stores the channel's session state for later reuse; on failure, stores the error
	/// and disconnects. The connect result is reported when connected or failed, and handshakeState
	/// 3 ends NegotiateSsl's wait.
	/// </summary>
	internal void HandleSslResult(CodecException error) {
		if (masterThread != null && (object)NetUtil.GetCurrentThread() != (object)masterThread) {
			settings.Dispatcher.BeginReset(error);
			WaitForDataReady();
		} else {
			if (error == null) {
				NotifyStatusText("SSL handshake complete.", lastError);
				sslSessionData = socketDriver.GetAttachedOwner().GetState();
			} else {
				SetException(error);
				NotifyStatusText("SSL connection broken.", lastError);
				try {
					ConnectInternal(false, false);
				} catch (CodecException) {
				}
			}
			if (socketState == 2 || error != null) {
				HandleConnectResult(error);
			}
			handshakeState = 3;
		}
	}

	internal void ResetHandshakeState() {
		handshakeState = 0;
	}

	/// <summary>
	/// Moved onto the master thread through the dispatcher when needed. It then logs handshake
	/// success or breakage and finalizes the connection.
	/// </summary>
	internal void HandleSslFailure(CodecException error, object reusedSession, object finalSession) {
		if (masterThread != null && (object)NetUtil.GetCurrentThread() != (object)masterThread) {
			settings.Dispatcher.BeginComplete(error, reusedSession, finalSession);
			WaitForDataReady();
		} else {
			if (error != null) {
				SetException(error);
				NotifyStatusText("SSL connection broken.", lastError);
			} else {
				NotifyStatusText("SSL handshake complete.", lastError);
			}
			FinalizeConnection(error, reusedSession, finalSession, false);
		}
	}

	/// <summary>
	/// Same logging and finalizing as HandleSslFailure, but always run on the calling thread.
	/// </summary>
	internal void HandleSslSuccess(CodecException error, object reusedSession, object finalSession) {
		if (error != null) {
			SetException(error);
			NotifyStatusText("SSL connection broken.", lastError);
		} else {
			NotifyStatusText("SSL handshake complete.", lastError);
		}
		FinalizeConnection(error, reusedSession, finalSession, true);
	}

	/// <summary>
	/// With no stored error the driver resumes receiving; with one it disconnects. handshakeState 3
	/// releases the waits in NegotiateSsl and TryStartSsl.
	/// </summary>
	internal void FinalizeConnection(CodecException error, object reusedSession, object finalSession, bool isClientInstance) {
		if (lastError == null) {
			socketDriver.sendPending2 = true;
			socketDriver.StartReceive();
		} else {
			try {
				ConnectInternal(false, false);
			} catch (CodecException) {
			}
		}
		if (socketState == 2 || error != null) {
			HandleConnectResult(error);
		}
		handshakeState = 3;
	}

	/// <summary>
	/// Queued to the master thread only when settings.KeepAlive is set and a master thread exists.
	/// Otherwise it logs directly, with code 0 and "OK" or with the error's code and description.
	/// </summary>
	public void NotifyStatusText(string text, CodecException error) {
		if (settings.KeepAlive && masterThread != null && (object)NetUtil.GetCurrentThread() != (object)masterThread) {
			settings.Dispatcher.BeginUrlRequest(text, error);
			WaitForDataReady();
		} else if (error == null) {
			OnLogMessage(text, 0, "OK", "");
		} else {
			OnLogMessage(text, error.GetCode(), error.GetDescription(), "");
		}
	}

	/// <summary>
	/// Settles a connect attempt: state 2 on success and 0 on error, with the proxy settings
	/// following. When a proxy was used, success also raises the connection-closed event, which
	/// flushes the sink.
	/// </summary>
	public void HandleConnectResult(CodecException error) {
		if (masterThread != null && (object)NetUtil.GetCurrentThread() != (object)masterThread) {
			settings.Dispatcher.BeginNodeRequest(error);
			WaitForDataReady();
		} else {
			socketState = error == null ? 2 : 0;
			if (firewallSettings != null) {
				firewallSettings.SetConnected(socketState == 2);
			}
			if (error != null) {
				OnConnectResult(error.GetCode(), error.GetDescription());
			} else {
				OnConnectResult(0, "OK");
				if (firewallSettings != null && firewallSettings.GetFirewallType() != 0) {
					OnConnectionClosed();
				}
			}
		}
	}

	/// <summary>
	/// Sets both state fields to 0, logs, raises the disconnected event, and frees the SSPI
	/// credential unless sessions are reused.
	/// </summary>
	public void HandleDisconnect(CodecException error) {
		if (masterThread != null && (object)NetUtil.GetCurrentThread() != (object)masterThread) {
			settings.Dispatcher.BeginCancel(error);
			WaitForDataReady();
		} else {
			handshakeState = 0;
			socketState = 0;
			if (firewallSettings != null) {
				firewallSettings.SetConnected(false);
			}
			NotifyStatusText("Remote host disconnected.", error);
			if (error != null) {
				OnDisconnected(error.GetCode(), error.GetDescription());
			} else {
				OnDisconnected(0, "OK");
			}
			if (!settings.ReuseSession) {
				ReleaseSspiContext();
			}
		}
	}

	/// <summary>
	/// Each event method forwards to the sink only when the owner implements IRecordWriter;
	/// otherwise it does nothing.
	/// </summary>
	public virtual void OnConnectResult(int statusCode, string description) {
		if (eventSink != null) {
			eventSink.WriteLine(statusCode, description);
		}
	}

	public virtual void OnLogMessage(string message, int statusCode, string description, string detail) {
		if (eventSink != null) {
			eventSink.AppendEntry(message, statusCode, description);
		}
	}

	public virtual void OnDataReceived(byte[] data, bool lineComplete) {
		if (eventSink != null) {
			eventSink.WriteBytes(data, lineComplete);
		}
	}

	public virtual void OnEventData(int eventId, byte[] data) {
	}

	public override void OnError(int errorCode, string description) {
		if (eventSink != null) {
			eventSink.WriteIndexed(errorCode, description);
		}
	}

	public virtual void OnConnectionClosed() {
		if (eventSink != null) {
			eventSink.Flush();
		}
	}

	public virtual void OnDisconnected(int statusCode, string description) {
		if (eventSink != null) {
			eventSink.WriteNamed(statusCode, description);
		}
	}
}
}
