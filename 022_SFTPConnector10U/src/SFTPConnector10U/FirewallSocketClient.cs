/*
 * Drives one TCP connection for the SFTP layer. It opens the socket through Transport, can run a
 * proxy handshake first (HTTP CONNECT with Basic, Digest or NTLM/Negotiate, SOCKS4, SOCKS4a or
 * SOCKS5) and can then negotiate TLS, after which received data and status events go to a
 * listener. Settings arrive by name through ApplyConfig or through plain accessors, many of which
 * forward to Transport or to the shared state record. SetConnected and Connect start a connect
 * and, when waiting, loop while the handlers OnRemoteDisconnect, OnDataIn, OnConnectResult and the
 * SSL callbacks move state.Width from 1 (connecting) to 2 (connected) or back to 0. Events raised
 * off the event thread are queued in asyncOperation, PumpEvents waits for their delivery, and
 * SyncRoot guards the state changes.
 */
using System;
using System.Globalization;
using System.IO;
using System.Net.Sockets;
using System.Threading;

namespace SFTPConnector10U
{

	/// <summary>
	/// The TCP/IP client connection.  This is used internally; do not use.
	/// </summary>
	internal class FirewallSocketClient : ChannelSession, IHandleState, ILineSink
	{
		/// <summary>
		/// Indexed directly by the SOCKS5 reply code in OnSocks5Data. Slot 0 is blank because code
		/// 0 means success and never reaches the lookup. Codes above 8 fall into the catch there
		/// and print "Unassigned".
		/// </summary>
		private static string[] socks5Errors = { "", "General SOCKS server failure.", "Connection not allowed by ruleset.", "Network unreachable.", "Host unreachable.", "Connection refused.", "TTL expired.", "Command not supported.", "Address type not supported." };
		/// <summary>
		/// Indexed by the SOCKS4 reply code minus 90 in OnSocks4Data, so 91 maps to slot 1 and 93
		/// to slot 3. Code 90 is success, and other codes fall into the catch there as "&lt;not
		/// known&gt;".
		/// </summary>
		private static string[] socks4Errors = { "", "Request rejected or failed.", "Request rejected because SOCKS server cannot connect to identd on the client.", "Request rejected because the client program and identd report different user-ids." };

		/// <summary>
		/// Step of the current proxy handshake. What each number means depends on the handler for
		/// the firewall type (OnSocks5Data, OnDigestProxyData, OnNegotiateProxyData), and Connect
		/// resets it to 0 before each connect.
		/// </summary>
		private int proxyState;  // The firewall state
		/// <summary>
		/// Set by SetProxyPreamble and handed to Transport.SetPayload when connected.
		/// ApplySocketOptions hands it over again once a handshake finishes, replacing the payload
		/// the proxy steps used.
		/// </summary>
		private byte[] proxyPreamble;
		private bool singleLineMode;
		/// <summary>
		/// LocalHost and BoundLocalPort are filled from the first SOCKS5 BIND reply in
		/// ReadSocks5Address. While connected, GetLocalHost and GetLocalPort prefer them over
		/// Transport's values.
		/// </summary>
		protected internal int BoundLocalPort;  // The firewall listener port
		protected internal string LocalHost;  // The firewall listener host
		protected IStateAccessor Transport;
		protected internal string DomainName;
		protected internal bool UseSystemSspi;
		protected internal bool ExtendedProtection;
		private string kerberosSpn;
		protected internal FirewallSettings Firewall;
		/// <summary>
		/// savedPreamble and IsFlushed hold Transport's payload and temporary flag from before a
		/// proxy handshake. The Digest path restores them on success; the other paths rely on
		/// ApplySocketOptions.
		/// </summary>
		private byte[] savedPreamble;
		/// <summary>
		/// Accumulates incoming text: proxy reply lines during a handshake, and after connecting
		/// the reply that ReadResponse waits for.
		/// </summary>
		private ByteBuffer responseBuffer;
		/// <summary>
		/// Content-Length, or the current chunk size, of a proxy 401/407 body. It is compared
		/// against base.ExitCode, which counts the body bytes seen so far.
		/// </summary>
		private int expectedLength;
		/// <summary>
		/// Status line of an HTTP CONNECT reply. Null means the line is still being collected in
		/// state.Owner, and the HTTP path starts by setting it to null.
		/// </summary>
		private byte[] proxyReply;
		/// <summary>
		/// When set, the SOCKS5 path sends BIND instead of CONNECT and waits for two replies. It
		/// can only be changed while idle or closing.
		/// </summary>
		private bool firewallListener;
		/// <summary>
		/// Holds events raised off the CurrentThread so PumpEvents can wait until they are
		/// delivered.
		/// </summary>
		private AsyncOperation asyncOperation;
		/// <summary>
		/// A trusted or client certificate whose bytes equal this UTF-8 "*" makes SendBundle accept
		/// any server certificate.
		/// </summary>
		private static byte[] wildcardBytes = PemCodec.EncodeUtf8("*");
		private ChainedStream outputStream;
		protected internal bool CloseAfterTransfer;
		private bool pauseOnSingleLine;
		private bool trackSentBytes;
		private bool suppressReads;
		internal string CipherSuiteList;
		internal int SslEnabledProtocols;
		internal int CipherStrength;
		internal int SecurityFlags;
		internal int CertChainFlags;
		private object sslCredentials;
		private bool negotiatingSsl;
		private string tls12SignatureAlgorithms;
		private bool allowWeakDhKeys;
		internal int SslCipherBits;
		public string SslProviderName;
		protected internal Certificate ClientCertificate;
		protected internal Certificate ServerCertificate;

		/// <summary>
		/// SSL staging used with connectMode 2 in CompleteConnection. The SSL callbacks set it to
		/// 3, which ends the wait in NegotiateSsl and lets CheckSslReady fire under start mode 1.
		/// </summary>
		protected internal int stage;
		/// <summary>
		/// Copied from LineNumber by SetIdleState on each connect, with 0 turned into 1. Mode 1
		/// negotiates SSL straight after the link is up, 2 uses the stage steps, and 3 skips SSL.
		/// </summary>
		protected internal int connectMode;

		private bool reuseSslSession;
		/// <summary>
		/// ReadResponse sets this to null to make OnDataIn collect a reply. Any non-null value,
		/// including the initial "", makes OnDataIn pass data to outputStream instead.
		/// </summary>
		protected internal string lastResponse;
		protected internal bool IsDirectConnection;
		protected bool RaiseProxyReadErrors;
		private bool useNtlmV2;

		/// <summary>
		/// Byte count at which OnDataIn ends a ReadResponse reply even without a line end; 0 means
		/// only a line end finishes it.
		/// </summary>
		private int responseLength;
		/// <summary>
		/// Shared record for most connection state. Width is the connection state: 0 idle, 1
		/// connecting, 2 connected, 3 closing. Name and Mode are the remote host and port, Port is
		/// the ConnectionTimeout and Retries the Recordlength. Token holds the FirewallData bytes,
		/// Owner is scratch text for proxy replies and Host a SOCKS5 address being read. Identity
		/// is the error text encoding, Label the ReadResponse encoding, and Network receives
		/// events.
		/// </summary>
		private Md5Hasher.HashState state;

		internal int extraPort;
		internal bool extraFlag;
		internal int extraCount;
		internal int fireTimeout;
		internal System.Security.Cryptography.KeyedHashAlgorithm keyedHash;
		internal int extraValue1, extraValue2;
		internal DeflateCompressor compressor;
		internal bool extraFlag2;


		public FirewallSocketClient(object z, Socket @as, object bc) : base(bc)
		{
			state = new Md5Hasher.HashState();
			state.Width = 0;
			proxyState = 0;
			base.Progress = 0;
			state.IsActive = true;
			proxyPreamble = SftpConnectionBase.EmptyBytes;
			base.Attempts = 2048;
			state.Mode = 0;
			state.Name = "";
			BoundLocalPort = 0;
			LocalHost = "";
			state.Host = "";
			Transport = null;
			DomainName = "";
			state.Connection = null;
			base.IsPaused = true;
			UseSystemSspi = false;
			ExtendedProtection = false;
			kerberosSpn = "";
			Firewall = new FirewallSettings();
			state.Token = SftpConnectionBase.EmptyBytes;
			IsFlushed = false;
			savedPreamble = SftpConnectionBase.EmptyBytes;
			state.Manager = new DigestAuth();
			responseBuffer = new ByteBuffer();
			state.Owner = new ByteBuffer();
			expectedLength = 0;
			base.ExitCode = 0;
			state.Busy = false;
			proxyReply = SftpConnectionBase.EmptyBytes;
			firewallListener = false;
			asyncOperation = null;
			state.Closed = false;
			outputStream = null;
			CloseAfterTransfer = true;
			pauseOnSingleLine = true;
			trackSentBytes = false;
			suppressReads = false;
			state.Length = 0;
			state.Port = 0;
			Logger = null;
			CipherSuiteList = "*";
			SslEnabledProtocols = 4032;
			CipherStrength = 40;
			SecurityFlags = 0;
			CertChainFlags = 0;
			state.Payload = null;
			sslCredentials = null;
			state.Options = null;
			negotiatingSsl = false;
			tls12SignatureAlgorithms = "sha1-rsa,sha1-dsa,sha224-rsa,sha224-dsa,sha256-rsa,sha256-dsa,sha384-rsa,sha384-dsa,sha512-rsa,sha512-dsa";
			allowWeakDhKeys = false;
			SslCipherBits = 1024;
			SslProviderName = "*";
			state.Factory = null;
			ClientCertificate = null;
			ServerCertificate = null;
			stage = 0;
			LineNumber = 3;
			connectMode = 3;
			state.Verified = true;
			IsEof = false;
			reuseSslSession = false;
			state.Secure = false;
			base.IsReady = false;
			state.Ready = true;
			Formatter = null;
			lastResponse = "";
			state.Label = null;
			state.Network = null;
			this.IsDirectConnection = false;
			RaiseProxyReadErrors = true;
			useNtlmV2 = false;
			responseLength = 0;
			state.Retries = 0;
			state.HostFallback = new ByteBuffer();
			state.Identity = "UTF-8";
			// SetListener decides IsDirectConnection, so it has to run before the check below. A
			// listener that implements ILineSink moves the SSL start mode from 3 to 0, which
			// SetIdleState turns into immediate SSL.
			SetListener(z);
			if (this.IsDirectConnection)
			{
				LineNumber = 0;
			}
			asyncOperation = new AsyncOperation(this);
			Transport = new SftpFilter(this, @as, bc);
			// For an already-open socket, the remote host and port come from MimeTypeTable.r and
			// eh on that socket instead of staying empty.
			if (@as != null)
			{
				state.Name = MimeTypeTable.r(@as);
				state.Mode = MimeTypeTable.eh(@as);
			}

			// Allow extended protection by default on Windows 7 and later.
			if (Environment.OSVersion.Platform == PlatformID.Win32NT && (Environment.OSVersion.Version.Major > 6 || (Environment.OSVersion.Version.Major == 6 && Environment.OSVersion.Version.Minor > 0)))
			{
				ExtendedProtection = true;
			}
		}

		/// <summary>
		/// A listener may implement both interfaces: IEventSink receives status and data events,
		/// ILineSink receives lines and certificate checks. IsDirectConnection follows only the
		/// ILineSink test, so an object with neither interface clears it.
		/// </summary>
		public virtual void SetListener(object z)
		{
			if (z is IEventSink)
			{
				state.Network = (IEventSink)z;
			}
			if (z is ILineSink)
			{
				Formatter = (ILineSink)z;
			}
			this.IsDirectConnection = z is ILineSink;
		}

		/// <summary>
		/// Leaves IsDirectConnection as it was.
		/// </summary>
		public virtual void ClearListeners()
		{
			state.Network = null;
			Formatter = null;
		}

		/// <summary>
		/// When disposing, an object not yet disposed is disconnected first with errors swallowed,
		/// so the close never throws out of disposal. Transport and any SSL credentials kept from a
		/// handshake are disposed after that.
		/// </summary>
		public override void DisposeResources(bool z)
		{
			if (z && !((SftpConnectionBase)this).IsDisposed)
			{
				try
				{
					Connect(false, false);
				}
				catch (Exception)
				{
				}
			}
			if (Transport is IDisposable)
			{
				((IDisposable)Transport).Dispose();
			}
			if (sslCredentials is IDisposable)
			{
				((IDisposable)sslCredentials).Dispose();
			}
			base.DisposeResources(z);
		}

		/// <summary>
		/// Handles one named setting. Each branch tests the name with z.u; when z.V() is true it
		/// returns the current value as text, otherwise it stores the value read from z and the
		/// method returns "". Names not listed go to the base class. Several keys map onto fields
		/// with other names, e.g. "ConnectionTimeout" to state.Port, "Recordlength" to
		/// state.Retries and "FirewallData" to the auth bytes.
		/// </summary>
		protected internal override string ApplyConfig(ConfigEntry z)
		{
			if (z.u("Domain"))
			{
				if (z.V())
				{
					return DomainName;
				}
				DomainName = z.a();
			}
			else if (z.u("LocalHost"))
			{
				if (z.V())
				{
					return GetLocalHost();
				}
				SetLocalHost(z.D());
			}
			else if (z.u("LocalPort"))
			{
				if (z.V())
				{
					return "" + GetLocalPort();
				}
				SetLocalPort(z.t());
			}
			else if (z.u("FirewallData"))
			{
				if (z.V())
				{
					// FirewallData travels as UTF-8 text but is kept as bytes in state.Token,
					// which the HTTP CONNECT builders append after their headers.
					return PemCodec.BytesToUtf8Text(GetAuthBytes());
				}
				SetAuthBytes(PemCodec.EncodeUtf8(z.a()));
			}
			else if (z.u("FirewallListener"))
			{
				if (z.V())
				{
					return "" + GetReturnPath();
				}
				SetFirewallListener(z.n());
			}
			else if (z.u("SingleLineMode"))
			{
				if (z.V())
				{
					return "" + GetSingleLineMode();
				}
				SetSingleLineMode(z.n());
			}
			else if (z.u("TcpNoDelay"))
			{
				if (z.V())
				{
					return "" + GetTcpNoDelay();
				}
				SetTcpNoDelay(z.n());
			}
			else if (z.u("InBufferSize"))
			{
				if (z.V())
				{
					return "" + GetInBufferSize();
				}
				SetInBufferSize(z.t());
			}
			else if (z.u("OutBufferSize"))
			{
				if (z.V())
				{
					return "" + GetOutBufferSize();
				}
				SetOutBufferSize(z.t());
			}
			else if (z.u("MaxLineLength"))
			{
				if (z.V())
				{
					return "" + GetMaxLineLength();
				}
				SetMaxLineLength(z.t());
			}
			else if (z.u("UseHTTPPolicyFileMethod"))
			{
				if (z.V())
				{
					return "" + GetUseHttpPolicyFileMethod();
				}
				SetUseHttpPolicyFileMethod(z.n());
			}
			else if (z.u("hf13FireConnectionStatusFromMainThread"))
			{
				if (z.V())
				{
					// This flag makes ReportStatus queue its events onto the async operation when
					// called from a worker thread.
					return "" + state.Closed;
				}
				state.Closed = z.n();
			}
			else if (z.u("HF12FireFromMasterThread"))
			{
				if (z.V())
				{
					return "" + this.GetUseMasterThread();
				}
				base.SetUseMasterThread(z.n());
			}
			else if (z.u("UseIPv6"))
			{
				if (z.V())
				{
					return "" + GetUseIPv6();
				}
				SetUseIPv6(z.n());
			}
			else if (z.u("MaxTransferRate"))
			{
				if (z.V())
				{
					return "" + GetMaxTransferRate();
				}
				SetMaxTransferRate(z.M());
			}
			else if (z.u("RecvBufferSize"))
			{
				// Only an SftpFilter transport supports this key. With any other transport,
				// reading and setting both do nothing and "" is returned.
				if (Transport is SftpFilter)
				{
					SftpFilter filter = (SftpFilter)Transport;
					if (z.V())
					{
						return "" + filter.ReadAvailable();
					}
					filter.SetRecvBufferSize(z.t());
				}
			}
			else if (z.u("RaiseProxyReadErrors"))
			{
				if (z.V())
				{
					return "" + RaiseProxyReadErrors;
				}
				RaiseProxyReadErrors = z.n();
			}
			else if (z.u("IgnoreResetErrors"))
			{
				if (z.V())
				{
					return "" + Transport.IsReadOnly();
				}
				Transport.SetReadOnly(z.n());
			}
			else if (z.u("MustUseThreadPool"))
			{
				if (z.V())
				{
					return "" + Transport.IsArchived();
				}
				Transport.SetArchived(z.n());
			}
			else if (z.u("Blocking"))
			{
				if (z.V())
				{
					return "" + Transport.IsLocked();
				}
				Transport.SetLocked(z.n());
			}
			else if (z.u("ForceDisconnectOnSSLExpiredContext"))
			{
				// Reads and writes the same Transport synced flag, through
				// GetKeyExchangeAlgorithms and SetUseMasterThread.
				if (z.V())
				{
					return "" + GetKeyExchangeAlgorithms();
				}
				SetUseMasterThread(z.n());
			}
			else if (z.u("CertChainFlags"))
			{
				if (z.V())
				{
					return "" + CertChainFlags;
				}
				CertChainFlags = z.t();
			}
			else if (z.u("GracefullyShutDownSSL"))
			{
				if (z.V())
				{
					return "" + Transport.IsConnectedState();
				}
				Transport.SetConnected(z.n());
			}
			else if (z.u("SSLAlgorithmList"))
			{
				if (z.V())
				{
					return GetCipherSuiteList();
				}
				SetCipherSuiteList(z.a());
			}
			else if (z.u("TLS12SignatureAlgorithms"))
			{
				if (z.V())
				{
					return tls12SignatureAlgorithms;
				}
				tls12SignatureAlgorithms = ValidateSignatureAlgorithms(z.a());
			}
			else if (z.u("AllowWeakDHKeys"))
			{
				if (z.V())
				{
					return "" + allowWeakDhKeys;
				}
				allowWeakDhKeys = z.n();
			}
			else if (z.u("SSLSecurityFlags"))
			{
				if (z.V())
				{
					return "" + GetSecurityFlags();
				}
				SetSecurityFlags(z.t());
			}
			else if (z.u("SSLIncludeCertChain"))
			{
				// Both directions use state.Secure, which NegotiateSsl passes to SecureChannel and
				// to SetCheckRevocation.
				if (z.V())
				{
					return "" + PopThread();
				}
				SetAbsoluteTimeout(z.n());
			}
			else if (z.u("SSLEnabledCipherSuites"))
			{
				if (z.V())
				{
					return GetCipherSuiteList();
				}
				SetCipherSuiteList(z.a());
			}
			else if (z.u("ReuseSSLSession"))
			{
				if (z.V())
				{
					return "" + GetRecordFile();
				}
				SetReuseSslSession(z.n());
			}
			else if (z.u("SSLProvider"))
			{
				if (z.V())
				{
					return "" + GetSslProvider();
				}
				SetSslProviderName(z.D());
			}
			else if (z.u("SSLCipherStrength"))
			{
				if (z.V())
				{
					return "" + GetCipherStrength();
				}
				SetCipherStrength(z.t());
			}
			else if (z.u("SSLEnabledProtocols"))
			{
				if (z.V())
				{
					return "" + GetSslEnabledProtocols();
				}
				SetSslEnabledProtocols(z.t());
			}
			else if (z.u("SSLClientMode"))
			{
				if (z.V())
				{
					return "" + GetSslClientMode();
				}
				SetSslClientMode(z.n());
			}
			else if (z.u("UseDefaultCredentials"))
			{
				if (z.V())
				{
					return "" + GetUseDefaultCredentials();
				}
				SetUseCustomEventQueue(z.n());
			}
			else if (z.u("AcceptAnyServerCert"))
			{
				if (z.V())
				{
					return "" + GetAcceptAnyServerCert();
				}
				SetAcceptAnyServerCert(z.n());
			}
			else if (z.u("SSLEnableRenegotiation"))
			{
				if (z.V())
				{
					return "" + GetExtendedProtection();
				}
				SetSslEnableRenegotiation(z.n());
			}
			else if (z.u("ExtendedProtection"))
			{
				if (z.V())
				{
					return "" + ExtendedProtection;
				}
				ExtendedProtection = z.n();
			}
			else if (z.u("FirewallAutoDetect"))
			{
				// SetFirewall(null) can leave Firewall null, so every firewall key recreates
				// default settings before use.
				if (Firewall == null)
				{
					Firewall = new FirewallSettings();
				}
				if (z.V())
				{
					return "" + Firewall.IsAutoDetect();
				}
				Firewall.SetAutoDetect(z.n());
			}
			else if (z.u("FirewallType"))
			{
				if (Firewall == null)
				{
					Firewall = new FirewallSettings();
				}
				if (z.V())
				{
					return "" + Firewall.GetFirewallType();
				}
				Firewall.SetFirewallType(z.t());
			}
			else if (z.u("FirewallHost"))
			{
				if (Firewall == null)
				{
					Firewall = new FirewallSettings();
				}
				if (z.V())
				{
					return Firewall.GetHost();
				}
				Firewall.SetHost(z.D());
			}
			else if (z.u("FirewallPort"))
			{
				if (Firewall == null)
				{
					Firewall = new FirewallSettings();
				}
				if (z.V())
				{
					return "" + Firewall.GetPort();
				}
				Firewall.SetPort(z.t());
			}
			else if (z.u("FirewallUser"))
			{
				if (Firewall == null)
				{
					Firewall = new FirewallSettings();
				}
				if (z.V())
				{
					return Firewall.GetUser();
				}
				Firewall.SetUser(z.D());
			}
			else if (z.u("FirewallPassword"))
			{
				if (Firewall == null)
				{
					Firewall = new FirewallSettings();
				}
				if (z.V())
				{
					return Firewall.GetPassword();
				}
				Firewall.SetPassword(z.D());
			}
			else if (z.u("FirewallAuthorization"))
			{
				if (Firewall == null)
				{
					Firewall = new FirewallSettings();
				}
				if (z.V())
				{
					return Firewall.GetAuthorization();
				}
				Firewall.SetAuthorization(z.D());
			}
			else if (z.u("CloseStreamAfterTransfer"))
			{
				if (z.V())
				{
					return "" + CloseAfterTransfer;
				}
				CloseAfterTransfer = z.n();
			}
			else if (z.u("UseSystemSSPI"))
			{
				if (z.V())
				{
					return "" + UseSystemSspi;
				}
				UseSystemSspi = z.n();
			}
			else if (z.u("KerberosSPN"))
			{
				if (z.V())
				{
					return kerberosSpn;
				}
				kerberosSpn = z.D();
			}
			else if (z.u("TCPKeepAlive"))
			{
				if (z.V())
				{
					return "" + GetKeepAlive();
				}
				SetKeepAlive(z.n());
			}
			else if (z.u("KeepAliveTime"))
			{
				if (z.V())
				{
					return "" + GetKeepAliveTime();
				}
				SetKeepAliveTime(z.t());
			}
			else if (z.u("KeepAliveInterval"))
			{
				if (z.V())
				{
					return "" + GetKeepAliveInterval();
				}
				SetKeepAliveInterval(z.t());
			}
			else if (z.u("LingerTime"))
			{
				if (z.V())
				{
					return "" + GetLingerTime();
				}
				SetLingerTime(z.t());
			}
			else if (z.u("Linger"))
			{
				if (z.V())
				{
					return "" + GetLinger();
				}
				SetLinger(z.n());
			}
			else if (z.u("NoLMResponseNTLMv1"))
			{
				if (z.V())
				{
					// This flag is passed to the NTLM authenticator's SetInitialized on every
					// GetAuthToken call.
					return "" + base.IsPaused;
				}
				base.IsPaused = z.n();
			}
			else if (z.u("UseNTLMV2"))
			{
				if (z.V())
				{
					return "" + GetLabel();
				}
				SetUseNtlmV2(z.n());
			}
			else if (z.u("HTTPErrorEncoding"))
			{
				if (z.V())
				{
					return state.Identity;
				}
				state.Identity = z.D();
			}
			else if (z.u("ConnectionTimeout"))
			{
				if (z.V())
				{
					return "" + state.Port;
				}
				// When positive, Connect uses this as the connect-phase timeout in place of
				// TimeoutMs.
				state.Port = z.t();
			}
			else if (z.u("Recordlength"))
			{
				if (z.V())
				{
					return "" + state.Retries;
				}
				// A positive value makes OnDataIn deliver data in fixed-size records through
				// SplitRecords.
				state.Retries = z.t();
			}
			else
			{
				return base.ApplyConfig(z);
			}
			return "";
		}

		internal bool GetKeyExchangeAlgorithms()
		{
			bool z = Transport.IsSynced();
			return z;
		}

		internal void SetUseMasterThread(bool z)
		{
			Transport.SetSynced(z);
		}

		public void SetUseNtlmV2(bool z)
		{
			useNtlmV2 = z;
		}

		public bool GetLabel()
		{
			bool z = useNtlmV2;
			return z;
		}

		public void SetUseIPv6(bool z)
		{
			Transport.SetSystem(z);
		}

		public bool GetUseIPv6()
		{
			bool z = Transport.IsSystem();
			return z;
		}

		public string ReleaseThreadIfUnused()
		{
			string z = state.Identity;
			return z;
		}

		/// <summary>
		/// Calls base.PopThread, then runs asyncOperation.Invoke when no CurrentThread is set, so
		/// queued events are delivered here. Called after timed operations finish when
		/// SyncEventsEnabled is on.
		/// </summary>
		internal void GetThreadCulture()
		{
			base.PopThread();
			if (this.CurrentThread == null)
			{
				asyncOperation.Invoke();
			}
		}

		/// <summary>
		/// Waits through the base. Then, when CurrentThread equals MimeTypeTable.u(), it resets
		/// Transport under the lock, delivers queued events and throws any pending error. Because
		/// this sits in a finally, it also runs when the base wait throws.
		/// </summary>
		internal override void WaitForTimeout(int z)
		{
			try
			{
				base.WaitForTimeout(z);
			}
			finally
			{
				if (this.CurrentThread == MimeTypeTable.u())
				{
					Monitor.Enter(SyncRoot);
					try
					{
						Transport.Reset();
					}
					finally
					{
						Monitor.Exit(SyncRoot);
					}
					asyncOperation.Invoke();
					((SftpConnectionBase)this).ThrowPendingErrors();
				}
			}
		}

		public bool GetHostKeyAlgorithms()
		{
			bool z = CloseAfterTransfer;
			return z;
		}

		public bool GetSingleLineMode()
		{
			bool z = singleLineMode;
			return z;
		}

		/// <summary>
		/// Enabling single-line mode also turns sending off while pauseOnSingleLine is set.
		/// Transport only gets the flag when already connected; otherwise ApplySocketOptions
		/// applies it after the connect.
		/// </summary>
		public void SetSingleLineMode(bool z)
		{
			Monitor.Enter(SyncRoot);
			try
			{
				singleLineMode = z;
				if (z && pauseOnSingleLine)
				{
					SetSendEnabled(false);
				}
				if (state.Width == 2)
				{
					Transport.SetTemporary(z);
				}
			}
			finally
			{
				Monitor.Exit(SyncRoot);
			}
		}

		public void SetFirewallListener(bool z)
		{
			Monitor.Enter(SyncRoot);
			try
			{
				// Allowed only while idle (0) or closing (3); connecting or connected raises 211.
				if (state.Width == 0 || state.Width == 3)
				{
					firewallListener = z;
				}
				else
				{
					throw new SftpException2(211, "Action impossible in control's present state.");
				}
			}
			finally
			{
				Monitor.Exit(SyncRoot);
			}
		}

		public bool GetReturnPath()
		{
			bool z = firewallListener;
			return z;
		}


		public string GetKerberosSpn()
		{
			string z = kerberosSpn;
			return z;
		}

		public bool PopThread()
		{
			bool z = state.Secure;
			return z;
		}

		public void SetAbsoluteTimeout(bool z)
		{
			state.Secure = z;
		}

		public bool GetRecordFile()
		{
			bool z = reuseSslSession;
			return z;
		}

		public void SetReuseSslSession(bool z)
		{
			reuseSslSession = z;
		}

		public void SetSslStartMode(int z)
		{
			Monitor.Enter(SyncRoot);
			try
			{
				// Rejected while connecting or connected; the idle and closing states accept the
				// new mode.
				if (state.Width == 1 || state.Width == 2)
				{
					throw new SftpException2(212, "Action impossible while connected.");
				}
				else
				{
					LineNumber = z;
				}
			}
			finally
			{
				Monitor.Exit(SyncRoot);
			}
		}

		public int GetSslStartMode()
		{
			int z = LineNumber;
			return z;
		}

		/// <summary>
		/// Example: start mode 0 gives connectMode 1, while modes 2 and 3 pass through unchanged.
		/// </summary>
		internal virtual void SetIdleState()
		{
			connectMode = LineNumber == 0 ? 1 : LineNumber;
		}

		public bool GetSslClientMode()
		{
			bool z = state.Verified;
			return z;
		}

		public void SetSslClientMode(bool z)
		{
			state.Verified = z;
		}

		public bool GetExtendedProtection()
		{
			bool z = state.Ready;
			return z;
		}

		public void SetSslEnableRenegotiation(bool z)
		{
			state.Ready = z;
		}

		public bool GetUseDefaultCredentials()
		{
			bool z = IsEof;
			return z;
		}

		public void SetUseCustomEventQueue(bool z)
		{
			IsEof = z;
		}

		/// <summary>
		/// True when SftpConnectionBase.UsePlatformSecurity is off; NegotiateSsl then builds a DD
		/// channel instead of a SecureChannel.
		/// </summary>
		public bool IsSystemSspiAllowed()
		{
			bool z = !SftpConnectionBase.UsePlatformSecurity;
			return z;
		}

		/// <summary>
		/// Uses TimeoutMs as the seconds to wait when a timed operation is running (StartTicks
		/// non-zero), otherwise 20.
		/// </summary>
		internal void StartSslIfNeeded()
		{
			StartSsl(StartTicks != 0 ? base.TimeoutMs : 20);
		}

		/// <summary>
		/// Requires state 2. If negotiation throws, the connection is closed (close errors are
		/// ignored) and the original error is rethrown.
		/// </summary>
		internal void StartSsl(int z)
		{
			Monitor.Enter(SyncRoot);
			try
			{
				if (!(IsConnected()))
				{
					throw new SftpException2(211, "StartSSL can only be invoked while the control is connected.");
				}
				try
				{
					NegotiateSsl(z);
				}
				catch (SftpException2)
				{
					try
					{
						Connect(false, false);
					}
					catch (SftpException2)
					{
					}
					throw;
				}
			}
			finally
			{
				Monitor.Exit(SyncRoot);
			}
		}

		public void SetCertificate(Certificate z)
		{
			state.Factory = z;
		}

		public Certificate GetCertificate()
		{
			Certificate z = state.Factory;
			return z;
		}

		public Certificate GetServerCertificate()
		{
			Certificate z = ServerCertificate;
			return z;
		}

		/// <summary>
		/// A null certificate clears the setting without checks. Otherwise a private key is
		/// required, and under platform security HandleValidator.O on the native handle decides
		/// whether error 281 is raised.
		/// </summary>
		public void SetServerCertificate(Certificate z)
		{
			if (z != null)
			{
				if (!z.HasPrivateKey())
				{
					throw new SftpException2(223, "SSLCert must have a private key.");
				}
				if (SftpConnectionBase.UsePlatformSecurity && HandleValidator.O(z.GetNativeHandle(), System.IntPtr.Zero, 365, 336))
				{
					throw new SftpException2(281, "SSLCert must have an X509 certificate.");
				}
			}
			ServerCertificate = z;
		}

		public void SetSslProviderName(string z)
		{
			Monitor.Enter(SyncRoot);
			try
			{
				SslProviderName = PemCodec.NullToEmptyString(z);
			}
			finally
			{
				Monitor.Exit(SyncRoot);
			}
		}

		/// <summary>
		/// "*" stands for the default provider, so the fixed name below is reported instead of the
		/// wildcard.
		/// </summary>
		public string GetSslProvider()
		{
			string z;
			if (CodeLengthEncoder.AreStringsEqual(SslProviderName, "*", '¾', 717))
			{
				z = "Microsoft Unified Security Protocol Provider";
			}
			else
			{
				z = SslProviderName;
			}
			return z;
		}

		public void SetAcceptAnyServerCert(bool z)
		{
			base.IsReady = z;
		}

		public bool GetAcceptAnyServerCert()
		{
			bool z = base.IsReady;
			return z;
		}

		public virtual void SetSecure(bool z)
		{
		}

		public virtual bool IsSecure()
		{
			bool z = false;
			return z;
		}

		/// <summary>
		/// Logger holds the last server certificate received in SendBundle; any other object yields
		/// null here.
		/// </summary>
		public Certificate GetActiveCertificate()
		{
			IDisposable z = Logger;
			return z as Certificate;
		}


		public void SetCipherStrength(int z)
		{
			CipherStrength = z;
		}

		public int GetCipherStrength()
		{
			int z = CipherStrength;
			return z;
		}

		public string GetCipherSuiteList()
		{
			string z = CipherSuiteList;
			return z;
		}

		public void SetCipherSuiteList(string z)
		{
			CipherSuiteList = z;
		}

		public void SetSslEnabledProtocols(int z)
		{
			SslEnabledProtocols = z;
		}

		public int GetSslEnabledProtocols()
		{
			int z = SslEnabledProtocols;
			return z;
		}

		public void SetSecurityFlags(int z)
		{
			SecurityFlags = z;
		}

		public int GetSecurityFlags()
		{
			int z = SecurityFlags;
			return z;
		}

		/// <summary>
		/// Hands an existing socket to Transport; this is only allowed while idle (state 0).
		/// </summary>
		public virtual void AttachSocket(Socket z)
		{
			Monitor.Enter(SyncRoot);
			try
			{
				if (state.Width != 0)
				{
					throw new SftpException2(211, "Action impossible in control's present state.");
				}
				Transport.SetValue(z);
			}
			finally
			{
				Monitor.Exit(SyncRoot);
			}
		}

		/// <summary>
		/// Passes false to SetConnected, so this closes the connection rather than opening one.
		/// </summary>
		public void Reconnect()
		{
			SetConnected(false);
		}

		internal string ReadResponse(int z)
		{
			string z2 = ReadResponse(z, null);
			return z2;
		}

		internal string ReadResponse(int z, string @as)
		{
			if (state.Width != 2)
			{
				throw new SftpException2(1117, "Action impossible while not connected.");
			}
			responseLength = z;
			state.Label = @as;
			lastResponse = null;
			responseBuffer.Reset();
			responseBuffer.UseEncoding(HeaderFormatter.i());
			SetSendEnabled(true);
			while (lastResponse == null)
			{
				if (!(IsConnected()))
				{
					throw base.LastError == null ? new SftpException2(32000, "Connection closed.") : base.LastError;
				}
				// Each pass lets the timeout logic run; the loop has no exit besides the reply
				// arriving and the connected check.
				this.UpdateRemainingTimeout();
			}
			responseLength = 0;
			state.Label = null;
			string z3 = lastResponse;
			return z3;
		}

		/// <summary>
		/// Appends CRLF and converts the text through HeaderFormatter.s before sending, so callers
		/// pass the line without a terminator.
		/// </summary>
		public void SendLine(string z)
		{
			SendBytes(HeaderFormatter.s(StringJoiner.JoinStrings<string, string>(z, "\r\n", 295, '¼')));
		}

		public virtual FirewallSettings GetFirewall()
		{
			FirewallSettings z = Firewall;
			return z;
		}


		/// <summary>
		/// Only allowed while idle or closing. Stores the result of z.Clone(), or z itself if Clone
		/// throws, and clears its connected flag either way. Null removes the firewall.
		/// </summary>
		public virtual void SetFirewall(FirewallSettings z)
		{
			Monitor.Enter(SyncRoot);
			try
			{
				if (state.Width == 0 || state.Width == 3)
				{
					if (z != null)
					{
						try
						{
							Firewall = (FirewallSettings)z.Clone();
						}
						catch (Exception)
						{
							Firewall = z;
						}
						Firewall.SetConnected(false);
					}
					else
					{
						Firewall = null;
					}
				}
				else
				{
					throw new SftpException2(211, "Action impossible in control's present state.");
				}
			}
			finally
			{
				Monitor.Exit(SyncRoot);
			}
		}


		public byte[] GetAuthBytes()
		{
			byte[] z = state.Token;
			return z;
		}

		public void SetAuthBytes(byte[] z, int @as, int bc)
		{
			Monitor.Enter(SyncRoot);
			try
			{
				if (state.Width == 0 || state.Width == 3)
				{
					if (z == null)
					{
						state.Token = SftpConnectionBase.EmptyBytes;
					}
					else
					{
						state.Token = new byte[bc];
						NetworkHelpers.CopyArray(z, @as, state.Token, 0, bc);
					}
				}
				else
				{
					throw new SftpException2(211, "Action impossible in control's present state.");
				}
			}
			finally
			{
				Monitor.Exit(SyncRoot);
			}
		}

		public void SetAuthBytes(byte[] z)
		{
			SetAuthBytes(z, 0, z == null ? 0 : z.Length);
		}

		public virtual void SetLocalHost(string z)
		{
			Monitor.Enter(SyncRoot);
			try
			{
				if (state.Width != 0 && state.Width != 3)
				{
					throw new SftpException2(107, "Cannot change the LocalHost at this time. A connection is in progress.");
				}
				else
				{
					LocalHost = z;
					Transport.SetLabel(PemCodec.NullToEmptyString(z));
				}
			}
			finally
			{
				Monitor.Exit(SyncRoot);
			}
		}

		public virtual string GetLocalHost()
		{
			string z;
			Monitor.Enter(SyncRoot);
			try
			{
				// The SOCKS5 BIND address is reported only while connected. Otherwise, or when no
				// BIND address was received, Transport's label is used.
				if (state.Width == 2 && LocalHost.Length > 0)
				{
					z = LocalHost;
				}
				else
				{
					z = Transport.GetLabel();
				}
			}
			finally
			{
				Monitor.Exit(SyncRoot);
			}
			return z;
		}

		public virtual void SetLocalPort(int z)
		{
			Monitor.Enter(SyncRoot);
			try
			{
				if (state.Width != 0 && state.Width != 3)
				{
					throw new SftpException2(106, "Cannot change the LocalPort at this time. A connection is in progress.");
				}
				else
				{
					Transport.SetCount(z);
				}
			}
			finally
			{
				Monitor.Exit(SyncRoot);
			}
		}

		public virtual int GetLocalPort()
		{
			int z;
			Monitor.Enter(SyncRoot);
			try
			{
				// Same rule as GetLocalHost, with BoundLocalPort 0 meaning no BIND port.
				if (state.Width == 2 && BoundLocalPort != 0)
				{
					z = BoundLocalPort;
				}
				else
				{
					z = Transport.GetCount();
				}
			}
			finally
			{
				Monitor.Exit(SyncRoot);
			}
			return z;
		}

		public void SetRemoteHost(string z)
		{
			Monitor.Enter(SyncRoot);
			try
			{
				if (state.Width != 0 && state.Width != 3)
				{
					throw new SftpException2(101, "Cannot change the RemoteHost at this time. A connection is in progress.");
				}
				else
				{
					state.Name = PemCodec.NullToEmptyString(z);
				}
			}
			finally
			{
				Monitor.Exit(SyncRoot);
			}
		}

		public string GetRemoteHost()
		{
			string z = state.Name;
			return z;
		}

		/// <summary>
		/// Any exception from Transport is swallowed and "" returned, the same result as when there
		/// is no Transport.
		/// </summary>
		public string GetCurrentStatus()
		{
			try
			{
				if (Transport != null)
				{
					return Transport.GetTitle();
				}
			}
			catch (Exception)
			{
			}
			return "";
		}

		public void SetRemotePort(int z)
		{
			Monitor.Enter(SyncRoot);
			try
			{
				if (state.Width != 0 && state.Width != 3)
				{
					throw new SftpException2(100, "Cannot change the RemotePort at this time. A connection is in progress.");
				}
				else
				{
					state.Mode = z;
				}
			}
			finally
			{
				Monitor.Exit(SyncRoot);
			}
		}

		public int GetRemotePort()
		{
			int z = state.Mode;
			return z;
		}


		/// <summary>
		/// Calls Reset, then clears the SSL stage so a new connect starts SSL staging from 0.
		/// </summary>
		internal void ResetStage()
		{
			Reset();
			stage = 0;
		}

		/// <summary>
		/// Starts (z true) or closes a connection under the lock. The call waits when TimeoutMs is
		/// positive, or when connecting with a positive ConnectionTimeout. If no timed operation is
		/// already running (StartTicks 0), this call owns the timer: it resets it first, clears
		/// StartTicks afterward, and then delivers queued events when SyncEventsEnabled is on.
		/// </summary>
		public void SetConnected(bool z)
		{
			bool @as, bc;

			Monitor.Enter(SyncRoot);
			try
			{
				// Enable / disable connect timeout on socket
				@as = (base.TimeoutMs > 0 || z && (state.Port > 0));
				bc = @as && StartTicks == 0;

				if (z)
				{
					// Check to see if controls state allows connect
					if (state.Width == 1)
					{
						throw new SftpException2(1105, "Already connecting. If you want to reconnect, close the current connection first.");
					}
					else if (state.Width == 2)
					{
						throw new SftpException2(104, "Already connected. If you want to reconnect, close the current connection first.");
					}
					else if (bc)
					{
						ResetStage();
					}
					else
					{
						stage = 0;
					}
				}

				try
				{
					Connect(z, @as);
				}
				finally
				{
					if (bc)
					{
						StartTicks = 0;
						if (SyncEventsEnabled)
						{
							this.GetThreadCulture();
						}
					}
				}
			}
			finally
			{
				Monitor.Exit(SyncRoot);
			}
		}

		// Does the actual connect
		internal void Connect(bool z, bool @as)
		{
			// if connecting then check firewall connect timeout:
			int bc = base.TimeoutMs;
			bool bd = false;
			// Example: TimeoutMs 60 with ConnectionTimeout 10 waits 10 during the connect, and the
			// finally puts 60 back.
			if (z && @as && state.Port > 0)
			{
				base.TimeoutMs = state.Port;
				bd = true;
				ResetStage();
			}
			try
			{
				if (z)
				{
					SetIdleState();

					// Autodetection is skipped when already connected and when ProxyConfig reports
					// that the remote host and port bypass the proxy.
					if (!(IsConnected()) && Firewall != null && Firewall.IsAutoDetect() && !ProxyConfig.IsBypassed(state.Name, state.Mode, null))
					{
						DetectFirewall();
					}

					if ((Firewall != null) && (Firewall.GetFirewallType() != 0))
					{
						Transport.SetTitle(Firewall.GetHost());
						Transport.SetLimit(Firewall.GetPort());
					}
					else
					{
						Transport.SetTitle(state.Name);
						Transport.SetLimit(state.Mode);
					}

					state.Width = 1;
					proxyState = 0;
					responseBuffer.Reset();
					SetError(null);
					Transport.SetRetain(true);
				}
				else if (state.Width == 0)
				{
					Transport.ApplyFlags(false, false);
					return;
				}
				else
				{
					state.Width = 3;
				}

				// Progress 1 marks a waiting call; OnDataIn and OnRemoteDisconnect check it to
				// reset the state to 0 on handshake errors.
				base.Progress = @as ? 1 : 2;

				int be = state.Width;

				try
				{
					Transport.ApplyFlags(z, @as);
				}
				catch (SftpException2)
				{
					state.Width = 0;
					throw;
				}

				if (base.Progress == 1)
				{
					// Waits until a callback moves the state away from its value at the start. It
					// keeps waiting while NegotiateSsl runs, even if the state has already
					// changed. An error during the wait sets state 0 and shuts Transport down
					// before rethrowing.
					while (be == state.Width || negotiatingSsl)
					{
						try
						{
							// Perform some internal work
							this.UpdateRemainingTimeout();
						}
						catch (SftpException2)
						{
							state.Width = 0;
							Transport.ApplyFlags(false, false);
							throw;
						}
					}
				}
			}
			finally
			{
				// Restore the connect timeout
				if (bd)
				{
					base.TimeoutMs = bc;
				}
			}
		}

		/// <summary>
		/// Returns the trimmed list, or "" for null or blank input. Every comma-separated entry
		/// must split on "-" into exactly two parts. Each part is trimmed, passed through
		/// SetOfAttributeEntries.ReadEnvironmentVariable, and must then match one of the listed
		/// hash or signature names. Example: "sha256-rsa" passes, "sha256" alone fails with 202
		/// because it has one part, and "sha3-rsa" fails on the hash name.
		/// </summary>
		private string ValidateSignatureAlgorithms(string z)
		{
			if (z == null)
			{
				return "";
			}
			z = PbkdfKeyDeriver.TrimString<String>(z, 0, 44);
			if (z.Length == 0)
			{
				return "";
			}
			string[] strArray1 = PemCodec.SplitText(z, ",", true, false);
			for (int i = 0; i < strArray1.Length; i++)
			{
				string[] strArray2 = PemCodec.SplitText(strArray1[i], "-", true, false);
				if (strArray2.Length != 2)
				{
					throw new SftpException2(202, "Invalid TLS12SignatureAlgorithms value '" + strArray1[i] + "'.");
				}
				string str = SetOfAttributeEntries.ReadEnvironmentVariable<String>(PbkdfKeyDeriver.TrimString<String>(strArray2[0], 31, 80), 401, 444);
				string str2 = SetOfAttributeEntries.ReadEnvironmentVariable<String>(PbkdfKeyDeriver.TrimString<String>(strArray2[1], 148, 153), 305, 366);
				if (!(str.Equals("none") || str.Equals("md5") || str.Equals("sha1") || str.Equals("sha224") || str.Equals("sha256") || str.Equals("sha384") || str.Equals("sha512") || str.Equals("all")) || !(str2.Equals("anonymous") || str2.Equals("rsa") || str2.Equals("dsa") || str2.Equals("ecdsa") || str2.Equals("all")))
				{
					throw new SftpException2(202, "Invalid TLS12SignatureAlgorithms value '" + strArray1[i] + "'.");
				}
			}
			return z;
		}

		/// <summary>
		/// Reads the system proxy setting and uses a socks entry from it as a SOCKS5 firewall (type
		/// 3). Only entries that pass NameComponent.CheckPrefix for "socks=" and contain both "="
		/// and ":" are used, and the last such entry wins. Example: "http=h1:80;socks=h2:1080"
		/// yields host h2 and port 1080. Nothing changes when no entry matched.
		/// </summary>
		private void DetectFirewall()
		{
			if (!ProxyConfig.IsProxyEnabled(RaiseProxyReadErrors))
			{
				return;
			}
			StringTokenizer tokens = new StringTokenizer(ProxyConfig.GetProxyServer(RaiseProxyReadErrors), ";");
			string text = "";
			int value = -1;
			while (tokens.HasMoreTokens())
			{
				string item = tokens.NextToken();
				int num = TextSearchHelper.FindTextIndex(item, "=", 185, 93);
				int num2 = TextSearchHelper.FindTextIndex(item, ":", 819, 839);
				if (num > -1 && num2 > -1 && NameComponent.CheckPrefix(item, "socks=", 'X', '\'') == true)
				{
					text = PemCodec.Substring(item, num + 1, num2);
					value = ValueHolder.ParseInt(PemCodec.SubstringFrom(item, num2 + 1), 585, 515);
				}
			}
			if (text.Length > 0 && value > -1)
			{
				Firewall.SetHost(text);
				Firewall.SetPort(value);
				Firewall.SetFirewallType(3);
			}
		}

		public void SetSuppressReads(bool z)
		{
			suppressReads = z;
		}

		public bool IsConnected()
		{
			bool z = state.Width == 2;
			return z;
		}

		/// <summary>
		/// Stores the flag and mirrors it to Transport.SetRetain only while connected. During
		/// connect and SSL setup, Connect and CompleteConnection drive SetRetain themselves, and
		/// CompleteConnection restores this flag when done.
		/// </summary>
		public void SetSendEnabled(bool z)
		{
			Monitor.Enter(SyncRoot);
			try
			{
				state.IsActive = z;
				if (state.Width == 2)
				{
					Transport.SetRetain(z);
				}
			}
			finally
			{
				Monitor.Exit(SyncRoot);
			}
		}

		public bool IsSendEnabled()
		{
			bool z = state.IsActive;
			return z;
		}

		public void SetProxyPreamble(byte[] z)
		{
			Monitor.Enter(SyncRoot);
			try
			{
				proxyPreamble = PemCodec.CopyBytes(z);
				if (state.Width == 2)
				{
					Transport.SetPayload(proxyPreamble);
				}
			}
			finally
			{
				Monitor.Exit(SyncRoot);
			}
		}

		public byte[] GetProxyPreamble()
		{
			byte[] z = proxyPreamble;
			return z;
		}

		public virtual void ReadStream(ChainedStream z, bool @as)
		{
			bool bc;

			try
			{
				try
				{
					if (!Transport.IsLocked() && GetTimeout() == 0)
					{
						throw new SftpException2(702, "This operation cannot be performed in a non-blocking manner.");
					}
					// Same timer ownership as SetConnected: only a call that starts with no
					// running timer resets it and later clears it.
					bc = (base.TimeoutMs > 0 && StartTicks == 0);

					if (bc)
					{
						ResetStage();
					}

					try
					{
						byte[] c2 = new byte[(this.GetOutBufferSize() == 0 ? 65536 : this.GetOutBufferSize())];

						int count;
						while ((count = z.ReadBlock(c2, 0, c2.Length)) > 0)
						{
							Monitor.Enter(SyncRoot);
							try
							{
								HandleStreamData(c2, 0, count, 1);

								if (trackSentBytes)
								{
									state.Length = state.Length + count;
								}
							}
							finally
							{
								Monitor.Exit(SyncRoot);
							}
						}
					}
					finally
					{
						if (bc)
						{
							StartTicks = 0;
							if (SyncEventsEnabled)
							{
								this.GetThreadCulture();
							}
						}
					}
				}
				catch (IOException ex)
				{
					throw new SftpException2(305, "Cannot read from stream: " + SftpException2.i(ex));
				}
			}
			finally
			{
				try
				{
					if (@as && z != null)
					{
						z.Flush();
					}
				}
				catch (IOException)
				{
				}
			}
		}

		protected internal virtual void Disconnect()
		{
			try
			{
				Connect(false, false);
			}
			catch (SftpException2)
			{
			}
		}

		public void SendBytes(byte[] z)
		{
			if (z == null || z.Length == 0)
			{
				return;
			}
			SendBytes(z, 0, z.Length);
		}

		/// <summary>
		/// Clears trackSentBytes first. Null or zero-length input returns before the state check,
		/// so it succeeds even when not connected. Otherwise state 2 is required, with the same
		/// timer ownership as SetConnected.
		/// </summary>
		public virtual void SendBytes(byte[] z, int @as, int bc)
		{
			trackSentBytes = false;

			if (z == null || bc == 0)
			{
				return;
			}

			Monitor.Enter(SyncRoot);
			try
			{
				if (state.Width == 2)
				{
					bool bd = (base.TimeoutMs > 0 && StartTicks == 0);

					if (bd)
					{
						ResetStage();
					}

					try
					{
						Transport.WriteBuffer(z, @as, bc);
					}
					finally
					{
						if (bd)
						{
							StartTicks = 0;
							if (SyncEventsEnabled)
							{
								this.GetThreadCulture();
							}
						}
					}
				}
				else
				{
					throw new SftpException2(1117, "Action impossible while not connected.");
				}
			}
			finally
			{
				Monitor.Exit(SyncRoot);
			}
		}

		internal void HandleStreamData(byte[] z, int @as, int bc, int bd, int be)
		{
			Monitor.Enter(SyncRoot);
			try
			{
				while (bc > 0)
				{
					if (state.Width != 2)
					{
						throw new SftpException2(1117, "Action impossible while not connected.");
					}
					int num = ((bc > be) ? be : bc);
					Transport.WriteBufferAt(z, @as, num, bd);
					@as += num;
					bc -= num;
				}
			}
			finally
			{
				Monitor.Exit(SyncRoot);
			}
		}

		internal void HandleStreamData(byte[] z, int @as)
		{
			HandleStreamData(z, 0, z.Length, @as, 65536);
		}

		internal void HandleStreamData(byte[] z, int @as, int bc, int bd)
		{
			HandleStreamData(z, @as, bc, bd, 65536);
		}

		/// <summary>
		/// The value also becomes Transport's priority. The SOCKS handshakes overwrite that
		/// priority, and ApplySocketOptions puts this value back afterwards.
		/// </summary>
		public void SetMaxLineLength(int z)
		{
			Monitor.Enter(SyncRoot);
			try
			{
				base.Attempts = z;
				Transport.SetPriority(z);
			}
			finally
			{
				Monitor.Exit(SyncRoot);
			}
		}

		public int GetMaxLineLength()
		{
			int z = base.Attempts;
			return z;
		}

		public bool GetUseHttpPolicyFileMethod()
		{
			bool z = Transport.IsCompressed();
			return z;
		}

		public void SetUseHttpPolicyFileMethod(bool z)
		{
			Monitor.Enter(SyncRoot);
			try
			{
				Transport.SetCompressed(z);
			}
			finally
			{
				Monitor.Exit(SyncRoot);
			}
		}

		public void SetLinger(bool z)
		{
			Monitor.Enter(SyncRoot);
			try
			{
				Transport.SetEncrypted(z);
			}
			finally
			{
				Monitor.Exit(SyncRoot);
			}
		}

		public bool GetLinger()
		{
			bool z = Transport.IsEncrypted();
			return z;
		}

		public void SetLingerTime(int z)
		{
			Monitor.Enter(SyncRoot);
			try
			{
				Transport.SetOffset(z);
			}
			finally
			{
				Monitor.Exit(SyncRoot);
			}
		}

		public int GetLingerTime()
		{
			int z = Transport.GetOffset();
			return z;
		}

		public void SetTcpNoDelay(bool z)
		{
			Monitor.Enter(SyncRoot);
			try
			{
				Transport.SetPending(z);
			}
			finally
			{
				Monitor.Exit(SyncRoot);
			}
		}

		public bool GetTcpNoDelay()
		{
			bool z = Transport.IsPending();
			return z;
		}

		public void SetKeepAlive(bool z)
		{
			Monitor.Enter(SyncRoot);
			try
			{
				Transport.SetOpen(z);
			}
			finally
			{
				Monitor.Exit(SyncRoot);
			}
		}

		public bool GetKeepAlive()
		{
			bool z = Transport.IsOpen();
			return z;
		}

		public void SetKeepAliveTime(int z)
		{
			Monitor.Enter(SyncRoot);
			try
			{
				Transport.SetMode(z);
			}
			finally
			{
				Monitor.Exit(SyncRoot);
			}
		}

		public int GetKeepAliveTime()
		{
			int z = Transport.GetMode();
			return z;
		}

		public void SetKeepAliveInterval(int z)
		{
			Monitor.Enter(SyncRoot);
			try
			{
				Transport.SetFlags(z);
			}
			finally
			{
				Monitor.Exit(SyncRoot);
			}
		}

		public int GetKeepAliveInterval()
		{
			int z = Transport.GetFlags();
			return z;
		}

		public virtual void SetInBufferSize(int z)
		{
			Monitor.Enter(SyncRoot);
			try
			{
				Transport.SetStatus(z);
			}
			finally
			{
				Monitor.Exit(SyncRoot);
			}
		}

		public int GetInBufferSize()
		{
			int z = Transport.GetStatus();
			return z;
		}

		public virtual void SetOutBufferSize(int z)
		{
			Monitor.Enter(SyncRoot);
			try
			{
				Transport.SetCode(z);
			}
			finally
			{
				Monitor.Exit(SyncRoot);
			}
		}

		public int GetOutBufferSize()
		{
			int z = Transport.GetCode();
			return z;
		}

		internal void SetMaxTransferRate(long z)
		{
			Monitor.Enter(SyncRoot);
			try
			{
				Transport.SetSize(z);
			}
			finally
			{
				Monitor.Exit(SyncRoot);
			}
		}

		internal long GetMaxTransferRate()
		{
			long z = Transport.GetSize();
			return z;
		}

		/// <summary>
		/// A positive timeout turns Transport's blocking flag on and zero turns it off, so this
		/// overrides an earlier "Blocking" setting.
		/// </summary>
		public override void SetTimeout(int z)
		{
			base.SetTimeout(z);
			Transport.SetLocked((z > 0));
		}


		/// <summary>
		/// Firewall.GetOsMajorVersion supplies the User-Agent value; when it is empty, no header
		/// line is sent.
		/// </summary>
		private string GetUserAgentHeader()
		{
			string z;
			string text2 = Firewall.GetOsMajorVersion();
			if (!(PemCodec.IsNullOrEmpty(text2)))
			{
				z = "User-Agent: " + text2 + "\r\n";
			}
			else
			{
				z = "";
			}
			return z;
		}

		/// <summary>
		/// Builds the plain CONNECT request, adding Basic credentials only when the firewall has an
		/// authorization string. The FirewallData bytes, if any, follow the headers, and the final
		/// CRLF ends the request.
		/// </summary>
		private void SendHttpConnect()
		{
			string text2 = "CONNECT " + state.Name + ":" + state.Mode + " HTTP/1.0\r\n";
			string text3 = Firewall.GetAuthorization();
			if (text3.Length > 0)
			{
				text2 = text2 + "Proxy-Authorization: Basic " + text3 + "\r\n";
			}
			text2 = text2 + GetUserAgentHeader();
			Transport.FillBuffer(PemCodec.EncodeUtf8(ObjectStack.ConvertToStringOrNull<object>(text2, 160, '(')));
			if (state.Token.Length > 0)
			{
				Transport.FillBuffer(state.Token);
			}
			Transport.FillBuffer(SftpConnectionBase.CrLfBytes);
		}

		private void OnHttpProxyData(byte[] z, bool @as)
		{
			if (proxyReply == null)
			{
				if (@as)
				{
					state.Owner.AppendRange(z, 0, z.Length);
					int num = state.Owner.Length();
					if (state.Owner.ByteAt(num - 1) == 13)
					{
						num--;
					}
					proxyReply = state.Owner.GetRange(0, num);
					return;
				}
				state.Owner.SetOrAppend(z);
			}
			else if (@as && ((z.Length == 0) || (z[0] == 13)))
			{
				try
				{
					// proxyReply holds the status line, e.g. "HTTP/1.0 200 Connection
					// established". Index 9 is the first digit of the status code, and 50 is '2';
					// any other digit is an error.
					if (proxyReply[9] == 50)
					{
						OnRemoteConnected();
						return;
					}
					else
					{
						throw new SftpException2(118, "Firewall error. " + PemCodec.DecodeText(proxyReply, state.Identity) + ".");
					}
				}
				catch (Exception)
				{
					throw new SftpException2(118, "Firewall error. " + PemCodec.DecodeText(proxyReply, state.Identity) + ".");
				}
			}
		}

		/// <summary>
		/// Type 4 authenticates with NTLM; type 5 and any other type use Negotiate.
		/// </summary>
		private string GetAuthScheme()
		{
			string z;
			if (Firewall.GetFirewallType() == 4)
			{
				z = "NTLM";
			}
			else
			{
				z = "Negotiate";
			}
			return z;
		}

		private object GetSecurityContext()
		{
			object z;
			if (Transport.GetHandle() == null)
			{
				z = null;
			}
			else
			{
				z = Transport.GetHandle().GetSecurityContext();
			}
			return z;
		}

		/// <summary>
		/// Produces the next Proxy-Authorization token followed by CRLF. The authenticator is
		/// created on first use with the system-SSPI and extended-protection settings and reused in
		/// later rounds. be carries the proxy challenge text, "" in the first round. A null token
		/// gives "", and any failure becomes SftpException2 with code 0.
		/// </summary>
		internal string GetAuthToken(string z, string @as, string bc, string bd, string be)
		{
			if (state.Connection == null)
			{
				state.Connection = new NtlmAuthenticator(false, UseSystemSspi, ExtendedProtection);
				state.Connection.SetSealingEnabled(this.GetLabel());
				state.Connection.SetCertificate(GetActiveCertificate());
			}
			try
			{
				state.Connection.SetInitialized(base.IsPaused);
				byte[] obj = PemCodec.DecodeBase64Text(PemCodec.EncodeAsciiOrLatin1(be));
				byte[] obj2 = state.Connection.GetAuthToken(z, @as, DomainName, bc, bd, obj, GetSecurityContext());
				if (obj2 == null)
				{
					return "";
				}
				string obj3 = PemCodec.BytesToAsciiText(PemCodec.DecodeBase64Bytes(obj2));
				return obj3 + "\r\n";
			}
			catch (Exception ex)
			{
				throw new SftpException2(0, SftpException2.i(ex));
			}
		}

		/// <summary>
		/// Returns "" when no authenticator exists yet; bc receives flags from UnsealMessage.
		/// </summary>
		internal string UnsealToken(string z, int @as, bool[] bc)
		{
			if (state.Connection == null)
			{
				return "";
			}
			try
			{
				byte[] b = PemCodec.DecodeBase64Text(PemCodec.EncodeAsciiOrLatin1(z));
				return PemCodec.BytesToAsciiText(PemCodec.DecodeBase64Bytes((byte[])state.Connection.UnsealMessage(b, @as, bc)));
			}
			catch (Exception ex)
			{
				throw new SftpException2(0, SftpException2.i(ex));
			}
		}

		internal string SetConnectionText(byte[] z, int @as, bool bc)
		{
			if (state.Connection == null)
			{
				return "";
			}
			try
			{
				string obj = PemCodec.BytesToAsciiText(PemCodec.DecodeBase64Bytes((byte[])state.Connection.SealMessage(z, @as, bc)));
				return obj + "\r\n";
			}
			catch (Exception ex)
			{
				throw new SftpException2(0, SftpException2.i(ex));
			}
		}

		/// <summary>
		/// Unseals z and discards the result. It then seals a message made of a four-byte header
		/// whose first byte is 1, followed by the UTF-8 text. Example: "ab" becomes 1,0,0,0,'a','b'
		/// before sealing.
		/// </summary>
		internal string SealText(string z, string @as)
		{
			if (state.Connection == null)
			{
				return "";
			}
			bool[] array = new bool[1];
			UnsealToken(z, 0, array);
			byte[] array2 = PemCodec.EncodeUtf8(@as);
			byte[] array3 = new byte[array2.Length + 4];
			array3[0] = 1;
			NetworkHelpers.CopyArray(array2, 0, array3, 4, array2.Length);
			return SetConnectionText(array3, 0, true);
		}

		/// <summary>
		/// Sends the first CONNECT with an initial token made without a challenge, then moves to
		/// step 1, where OnNegotiateProxyData expects a 401 or 407 reply.
		/// </summary>
		private void SendNegotiateConnect()
		{
			string z = GetAuthToken(GetAuthScheme(), Firewall.GetUser(), Firewall.GetPassword(), GetRemoteHost(), "");
			string text2 = "CONNECT " + state.Name + ":" + state.Mode + " HTTP/1.0\r\nProxy-Authorization: " + GetAuthScheme() + " " + z + "\r\nProxy-Connection: Keep-Alive\r\n" + GetUserAgentHeader() + "\r\n";
			Transport.FillBuffer(PemCodec.EncodeUtf8(ObjectStack.ConvertToStringOrNull<object>(text2, 338, '£')));
			if (state.Token.Length > 0)
			{
				Transport.FillBuffer(state.Token);
			}
			proxyState = 1;
		}

		/// <summary>
		/// Sends CONNECT without credentials to draw the proxy's Digest challenge; step 1 then
		/// expects 401 or 407.
		/// </summary>
		private void SendDigestConnect()
		{
			string text2 = "CONNECT " + state.Name + ":" + state.Mode + " HTTP/1.0\r\nHost: " + state.Name + ":" + state.Mode + "\r\nContent-Length: 0\r\nProxy-Connection: Keep-Alive\r\nPragma: no-cache\r\n" + GetUserAgentHeader() + "\r\n";
			Transport.FillBuffer(PemCodec.EncodeUtf8(ObjectStack.ConvertToStringOrNull<object>(text2, 95, ',')));
			if (state.Token.Length > 0)
			{
				Transport.FillBuffer(state.Token);
			}
			proxyState = 1;
		}

		/// <summary>
		/// Step machine for a Digest proxy: 1 reads the status, 2 reads headers until the blank
		/// line, 3 counts the challenge body, 4 sends the authenticated CONNECT, 5 checks its
		/// status and 6 is done. Input is handled at each line end, or for every chunk once
		/// Transport has left line mode for the body.
		/// </summary>
		private void OnDigestProxyData(byte[] z, bool @as)
		{
			responseBuffer.SetOrAppend(z);
			if (@as || !Transport.IsTemporary())
			{
				string text;
				int startIndex, num2;
				string text2, text3;
				int num3;
				switch (proxyState)
				{
					case 1:
						{
							text = responseBuffer.GetEncodedText();
							startIndex = TextSearchHelper.FindTextIndex(text, " ", 387, 764);
							num2 = ProtocolConfig.IndexOf2(text, " ", startIndex + 1, 783, 95);
							text2 = PemCodec.Substring(text, startIndex + 1, num2);
							text3 = PemCodec.SubstringFrom(text, num2 + 1);
							num3 = ValueHolder.ParseInt(text2, 493, 870);
							// Only 401 and 407 continue the handshake. Any other code closes the
							// link, reports the line through WriteValue and throws 118.
							if (num3 != 401)
							{
								if (num3 != 407)
								{
									Connect(false, false);
									WriteValue(118, text);
									string text5 = "Firewall error: " + num3 + " " + text3;
									throw new SftpException2(118, text5);
								}
							}
							responseBuffer.Reset();
							proxyState = 2;
							break;
						}
					case 2:
						{
							text = responseBuffer.GetEncodedText();
							// The blank line after the headers takes Transport out of line mode
							// with no terminator, so step 3 counts the body as raw bytes.
							if (text.Length == 0)
							{
								proxyState = 3;
								Transport.SetTemporary(false);
								Transport.SetPayload(SftpConnectionBase.EmptyBytes);
							}
							string a = HeaderCollection.ExtractName(text);
							string b = HeaderCollection.ExtractValue(text);
							if (PemCodec.EqualsIgnoreCase(a, "Content-Length"))
							{
								expectedLength = ValueHolder.ParseInt(b, 402, 508);
								base.ExitCode = 0;
							}
							else if (PemCodec.EqualsIgnoreCase(a, "Proxy-Authenticate"))
							{
								state.Manager.ParseChallenge(b);
							}
							break;
						}
					case 3:
						{
							// Example: Content-Length 120 arriving as 100 and then 20 bytes stays
							// in step 3 after the first chunk and moves to step 4 after the
							// second.
							base.ExitCode += z.Length;
							if (base.ExitCode < expectedLength)
							{
								break;
							}
							proxyState = 4;
							goto case 4;
						}
					case 4:
						{
							state.Manager.SetCredentials(Firewall.GetUser(), Firewall.GetPassword());
							state.Manager.SetRequest("CONNECT", Firewall.GetProductTag(), SftpConnectionBase.EmptyBytes);
							string z2 = state.Manager.BuildHeader();
							string text4 = "CONNECT " + GetRemoteHost() + ":" + GetRemotePort() + " HTTP/1.0\r\nContent-Length: 0\r\nProxy-Connection: Keep-Alive\r\nPragma: no-cache\r\nProxy-Authorization: " + z2 + "\r\n" + GetUserAgentHeader() + "\r\n";
							Transport.FillBuffer(PemCodec.EncodeUtf8(text4));
							proxyState = 5;
							break;
						}
					case 5:
						{
							text = responseBuffer.GetEncodedText();
							startIndex = TextSearchHelper.FindTextIndex(text, " ", 588, 0x200);
							num2 = ProtocolConfig.IndexOf2(text, " ", startIndex + 1, 0x1ff, 751);
							text2 = PemCodec.Substring(text, startIndex + 1, num2);
							text3 = PemCodec.SubstringFrom(text, num2 + 1);
							// Success needs a status starting with '2'. On success, the line
							// settings saved before the handshake are restored and the connection
							// completes.
							if (SocketChannelBase.ReadCharAt(text2, 0, 'ϋ', 925) != '2')
							{
								Connect(false, false);
								WriteValue(118, state.Owner.GetEncodedText());
								string text7 = "Firewall error: " + text2 + " " + text3;
								throw new SftpException2(118, text7);
							}
							responseBuffer.Reset();
							proxyState = 6;
							Transport.SetTemporary(IsFlushed);
							Transport.SetPayload(savedPreamble);
							this.OnRemoteConnected();
							break;
						}
				}
				responseBuffer.Reset();
			}
		}

		/// <summary>
		/// Step machine for NTLM or Negotiate: 1 reads the status, 2 reads headers, 3 counts body
		/// lines and 6 reads a chunk size when the body is chunked. Step 4 checks the status of the
		/// authenticated CONNECT, and 5 skips its headers until the blank line, after which the
		/// link completes. Only complete lines are handled.
		/// </summary>
		private void OnNegotiateProxyData(byte[] z, bool @as)
		{
			responseBuffer.SetOrAppend(z);
			if (@as)
			{
				string text;
				int startIndex, num2;
				string text2, text3;
				int num3;
				switch (proxyState)
				{
					case 1:
						{
							text = responseBuffer.GetEncodedText();
							startIndex = TextSearchHelper.FindTextIndex(text, " ", 0, 0x1ff);
							num2 = ProtocolConfig.IndexOf2(text, " ", startIndex + 1, 255, 128);
							text2 = PemCodec.Substring(text, startIndex + 1, num2);
							text3 = PemCodec.SubstringFrom(text, num2 + 1);
							num3 = ValueHolder.ParseInt(text2, 270, 361);
							if (num3 != 401)
							{
								if (num3 != 407)
								{
									Connect(false, false);
									WriteValue(118, text);
									string text5 = "Firewall error: " + num3 + " " + text3;
									throw new SftpException2(118, text5);
								}
							}
							responseBuffer.Reset();
							proxyState = 2;
							break;
						}
					case 2:
						{
							text = responseBuffer.GetEncodedText();
							string a = HeaderCollection.ExtractName(text);
							string b = HeaderCollection.ExtractValue(text);
							if (PemCodec.EqualsIgnoreCase(a, "Content-Length"))
							{
								expectedLength = ValueHolder.ParseInt(b, 577, 193);
								base.ExitCode = 0;
							}
							else if (PemCodec.EqualsIgnoreCase(a, "Proxy-Authenticate"))
							{
								string text4 = GetAuthScheme();
								if (b.Length > text4.Length + 1)
								{
									// The challenge follows the scheme name and a space, as in
									// "NTLM data"; a bare scheme name with nothing after it is not
									// stored.
									state.Owner.SetText(PemCodec.SubstringFrom(b, text4.Length + 1));
								}
							}
							else if (PemCodec.EqualsIgnoreCase(a, "Transfer-Encoding") && b.Length > 0 && PemCodec.EqualsIgnoreCase(b, "Chunked") == true)
							{
								state.Busy = true;
							}
							if (@as && z.Length == 0)
							{
								proxyState = state.Busy ? 6 : 3;
							}
							responseBuffer.Reset();
							// With a blank line, no chunking and no body, step 3 runs at once and
							// sends the authenticated request.
							if (proxyState != 3 || expectedLength != 0)
							{
								break;
							}
							goto case 3;
						}
					case 3:
						{
							// Lines arrive without their CRLF, so 2 is added per line to match the
							// byte count in Content-Length.
							base.ExitCode += (z.Length + 2);
							responseBuffer.Reset();
							if (base.ExitCode >= expectedLength)
							{
								// In a chunked body, a finished chunk goes back to step 6 for the
								// next size line. A zero size line leaves expectedLength at 0, so
								// the next pass sends the request.
								if (state.Busy && expectedLength > 0)
								{
									proxyState = 6;
								}
								else
								{
									string z2 = GetAuthToken(GetAuthScheme(), Firewall.GetUser(), Firewall.GetPassword(), GetRemoteHost(), state.Owner.GetEncodedText());
									string text4 = "CONNECT " + GetRemoteHost() + ":" + GetRemotePort() + " HTTP/1.0\r\nProxy-Authorization: " + GetAuthScheme() + " " + z2 + "\r\nProxy-Connection: Keep-Alive\r\n" + GetUserAgentHeader() + "\r\n";
									Transport.FillBuffer(PemCodec.EncodeUtf8(text4));
									state.Busy = false;
									expectedLength = 0;
									base.ExitCode = 0;
									proxyState = 4;
								}
							}
							break;
						}
					case 6:
						{
							if (responseBuffer.Length() > 0)
							{
								// The chunk size line is hexadecimal; for example, "1a" gives 26
								// bytes.
								expectedLength = TrustCertificateRequest.ParseInt(responseBuffer.GetEncodedText(), NumberStyles.HexNumber, 873, 'R');
								base.ExitCode = 0;
								proxyState = 3;
							}
							responseBuffer.Reset();
							break;
						}
					case 4:
						{
							text = responseBuffer.GetEncodedText();
							startIndex = TextSearchHelper.FindTextIndex(text, " ", 537, 0x137);
							num2 = ProtocolConfig.IndexOf2(text, " ", startIndex + 1, 0x191, 768);
							text2 = PemCodec.Substring(text, startIndex + 1, num2);
							text3 = PemCodec.SubstringFrom(text, num2 + 1);
							if (SocketChannelBase.ReadCharAt(text2, 0, 'í', 187) != '2')
							{
								Connect(false, false);
								WriteValue(118, state.Owner.GetEncodedText());
								string text7 = "Firewall error: " + text2 + " " + text3;
								throw new SftpException2(118, text7);
							}
							responseBuffer.Reset();
							proxyState = 5;
							break;
						}
					case 5:
						{
							responseBuffer.Reset();
							if (@as && z.Length == 0)
							{
								this.OnRemoteConnected();
							}
							break;
						}
				}
			}
		}

		/// <summary>
		/// Sends a SOCKS4 CONNECT: version 4, command 1, port high and low bytes, four IPv4 bytes,
		/// the UTF-8 user name and a terminating zero, so the packet is user length + 9 bytes. A
		/// host that does not encode as four numbers is replaced with the result of MimeTypeTable.B
		/// and encoded again; any failure there becomes error 118.
		/// </summary>
		private void SendSocks4Connect()
		{
			byte[] z = EncodeSocksAddress(state.Name);
			if (z[0] != 1)
			{
				try
				{
					state.Name = MimeTypeTable.B(state.Name, GetUseIPv6());
					z = EncodeSocksAddress(state.Name);
				}
				catch (Exception)
				{
					throw new SftpException2(118, "Firewall error. Only resolved ip addresses are accepted.");
				}
			}
			byte[] obj2 = PemCodec.EncodeUtf8(Firewall.GetUser());
			byte[] obj3 = new byte[obj2.Length + 9];
			obj3[0] = 4;
			obj3[1] = 1;
			obj3[2] = (byte)(state.Mode >> 8);
			obj3[3] = (byte)(state.Mode & 0xFF);
			NetworkHelpers.CopyArray(z, 1, obj3, 4, 4);
			NetworkHelpers.CopyArray(obj2, 0, obj3, 8, obj2.Length);
			obj3[obj3.Length - 1] = 0;
			Transport.FillBuffer(obj3);
		}

		/// <summary>
		/// Only byte 1 of the reply is checked. 90 completes the connection; anything else throws
		/// 118 with the matching text from socks4Errors.
		/// </summary>
		private void OnSocks4Data(byte[] z, bool @as)
		{
			if (z[1] == 90)
			{
				OnRemoteConnected();
			}
			else
			{
				string text;
				try
				{
					text = z[1] + ": " + socks4Errors[z[1] - 90];
				}
				catch (Exception)
				{
					text = z[1] + ": <not known>";
				}
				throw new SftpException2(118, "Firewall error. " + text + ".");
			}
		}

		/// <summary>
		/// Tries plain SOCKS4 first. Only error 118, raised when the host could not be turned into
		/// an address, switches to the form that carries the host name; other errors propagate.
		/// </summary>
		private void SendSocks4aConnect()
		{
			try
			{
				SendSocks4Connect();
			}
			catch (SftpException2 ex)
			{
				if (ex.a() == 118)
				{
					byte[] array = PemCodec.EncodeUtf8(Firewall.GetUser());
					byte[] array2 = EncodeSocksAddress(state.Name);
					int num = array2.Length;
					byte[] array3 = new byte[8 + array.Length + 1 + (num - 2) + 1];
					array3[0] = 4;
					array3[1] = 1;
					array3[2] = (byte)(state.Mode >> 8);
					array3[3] = (byte)(state.Mode & 0xFF);
					array3[4] = (array3[5] = (array3[6] = 0));
					array3[7] = 1;
					NetworkHelpers.CopyArray(array, 0, array3, 8, array.Length);
					array3[8 + array.Length] = 0;
					NetworkHelpers.CopyArray(array2, 2, array3, 9 + array.Length, num - 2);
					array3[array3.Length - 1] = 0;
					Transport.FillBuffer(array3);
				}
				else
				{
					throw;
				}
			}
		}

		/// <summary>
		/// Offers two methods to the SOCKS5 server, 0 (no authentication) and 2 (user name and
		/// password); step 1 of OnSocks5Data reads which one was chosen.
		/// </summary>
		private void SendSocks5Greeting()
		{
			byte[] array = new byte[]
				{
					5,
					2,
					0,
					2
				};
			Transport.FillBuffer(array);
		}

		/// <summary>
		/// User/password sub-negotiation: version 1, user length, user, password length, password.
		/// Each length is stored in one byte.
		/// </summary>
		private void SendSocks5Credentials()
		{
			byte[] array = PemCodec.EncodeUtf8(Firewall.GetUser());
			byte[] array2 = PemCodec.EncodeUtf8(Firewall.GetPassword());
			byte[] array3 = new byte[3 + array.Length + array2.Length];
			array3[0] = 1;
			array3[1] = ((byte)array.Length);
			NetworkHelpers.CopyArray(array, 0, array3, 2, array.Length);
			array3[2 + array.Length] = (byte)array2.Length;
			NetworkHelpers.CopyArray(array2, 0, array3, 3 + array.Length, array2.Length);
			Transport.FillBuffer(array3);
		}

		private byte[] EncodeSocksAddress(string z)
		{
			StringTokenizer tokens = new StringTokenizer(z, ".");
			byte[] array = new byte[]
				{
					1,
					0,
					0,
					0,
					0
				};
			int num = 1;
			while (tokens.HasMoreTokens())
			{
				try
				{
					if (num > 4) { num = 6; break; }
					array[num++] = (byte)ValueHolder.ParseInt(tokens.NextToken(), 220, 407);
				}
				catch (FormatException)
				{
					num = 6;
				}
			}
			if (num == 1 || num == 6)
			{
				byte b = (byte)z.Length;
				array = new byte[(int)(b + 2)];
				array[0] = 3;
				array[1] = b;
				NetworkHelpers.CopyArray(PemCodec.EncodeUtf8(z), 0, array, 2, (int)b);
			}
			return array;
		}

		/// <summary>
		/// Clears state.Host so a CONNECT reply completes at once in ReadSocks5Address. BIND mode
		/// instead clears the local and remote endpoints so the two BIND replies can fill them.
		/// Priority 5 covers the reply header up to the first address byte.
		/// </summary>
		private void SendSocks5Command()
		{
			state.Host = null;
			Transport.SetPriority(5);
			if (firewallListener)
			{
				LocalHost = "";
				BoundLocalPort = 0;
				state.Name = "";
				state.Mode = 0;
				SendSocks5Bind();
				return;
			}
			SendSocks5Connect();
		}

		private void SendSocks5Connect()
		{
			byte[] array = EncodeSocksAddress(state.Name);
			int num = array.Length;
			byte[] array2 = new byte[num + 5];
			array2[0] = 5;
			array2[1] = 1;
			array2[2] = 0;
			NetworkHelpers.CopyArray(array, 0, array2, 3, num);
			array2[3 + num] = (byte)(state.Mode >> 8);
			array2[4 + num] = (byte)(state.Mode & 0xFF);
			Transport.FillBuffer(array2);
		}

		/// <summary>
		/// Same layout as SendSocks5Connect, with command 2, the encoding of an empty host and port
		/// 0.
		/// </summary>
		private void SendSocks5Bind()
		{
			byte[] array = EncodeSocksAddress("");
			int num = array.Length;
			byte[] array2 = new byte[num + 5];
			array2[0] = 5;
			array2[1] = 2;
			array2[2] = 0;
			NetworkHelpers.CopyArray(array, 0, array2, 3, num);
			array2[3 + num] = 0;
			array2[4 + num] = 0;
			Transport.FillBuffer(array2);
		}

		private void ReadSocks5AddressType(byte z, byte @as)
		{
			int num;
			string obj;
			switch (z)
			{
				case 1:
					obj = (@as & 0xFF) + ".";
					num = 5;
					break;
				case 3:
					obj = "";
					num = (byte)(@as + 2);
					break;
				case 4:
					obj = StringJoiner.JoinStrings<string, string>(PemCodec.IntToDigits((int)@as), ":", 449, '=');
					num = 17;
					break;
				default:
					throw new SftpException2(118, "Firewall error. " + PemCodec.BytesToHexText(proxyReply) + ".");
			}
			if (firewallListener)
			{
				state.Host = obj;
			}
			proxyState = 4;
			Transport.SetPriority(num);
		}

		/// <summary>
		/// Without a pending BIND address, the CONNECT reply is complete. Otherwise the rest of the
		/// address and the port are decoded. The first BIND reply gives the bound endpoint, stored
		/// in LocalHost and BoundLocalPort, and step 3 then waits for a second reply. That second
		/// reply gives the peer that connected, which becomes the remote host and port.
		/// </summary>
		private void ReadSocks5Address(byte[] z)
		{
			if (state.Host == null)
			{
				OnRemoteConnected();
				return;
			}
			int num;
			int port;
			try
			{
				if (TcpConnection.EvaluateState(state.Host, ".", 443, 394))
				{
					num = 3;
					state.Host = state.Host + (z[0] & 0xFF) + "." + (z[1] & 0xFF) + "." + (z[2] & 0xFF);
				}
				else
				{
					if (state.Host.Length == 0)
					{
						num = z.Length - 2;
						state.Host = PemCodec.DecodeAsciiOrLatin1(z, 0, num);
					}
					else
					{
						for (num = 0; num < 15; num++)
						{
							state.Host = StringJoiner.JoinStrings<string, string>(state.Host, PemCodec.IntToDigits((int)z[num]), 323, 'ď');
							if (num < 14)
							{
								state.Host = StringJoiner.JoinStrings<string, string>(state.Host, ":", 0, '⇼');
							}
						}
					}
				}
				// The port is big-endian in the two bytes after the address; for example,
				// 0x04,0x38 gives 1080.
				port = (z[num] & 0xFF) << 8 | (z[num + 1] & 0xFF);
			}
			catch (Exception)
			{
				throw new SftpException2(118, "Firewall error. " + PemCodec.BytesToHexText(proxyReply) + ".");
			}
			if (LocalHost.Length == 0)
			{
				LocalHost = state.Host;
				BoundLocalPort = port;
				proxyState = 3;
			}
			else
			{
				state.Name = state.Host;
				state.Mode = port;
				OnRemoteConnected();
			}
			state.Host = null;
		}

		/// <summary>
		/// SOCKS5 step machine: 1 reads the chosen method, 2 the credential result, 3 the command
		/// reply header and 4 the rest of the address. Byte 1 of each reply carries the status.
		/// </summary>
		private void OnSocks5Data(byte[] z, bool @as)
		{
			switch (proxyState)
			{
				case 1:
					if (z[1] == 2)
					{
						proxyState = 2;
						SendSocks5Credentials();
					}
					else if (z[1] == 0)
					{
						proxyState = 3;
						SendSocks5Command();
					}
					else
					{
						// 255 means none of the offered methods was accepted; that case also
						// resets the step to 0, while other codes leave it.
						if (z[1] == 255)
						{
							proxyState = 0;
							throw new SftpException2(118, "Firewall error. Authentication method not accepted by server.");
						}
						throw new SftpException2(118, "Firewall error. Authentication method not accepted by server.");
					}
					return;
				case 2:
					if (z[1] == 0)
					{
						proxyState = 3;
						SendSocks5Command();
						return;
					}
					throw new SftpException2(118, "Firewall error. User " + Firewall.GetUser() + " not accepted.");
				case 3:
					if (z[1] == 0)
					{
						ReadSocks5AddressType(z[3], z[4]);
						return;
					}
					string text;
					try
					{
						text = z[1] + ": " + socks5Errors[z[1]];
					}
					catch (Exception)
					{
						text = z[1] + ": Unassigned";
					}
					throw new SftpException2(118, "Firewall error." + text + ".");
				case 4:
					ReadSocks5Address(z);
					return;
				default:
					return;
			}
		}

		/// <summary>
		/// Puts back the payload, line length and single-line flag that the proxy steps changed,
		/// just before the link is reported as connected.
		/// </summary>
		private void ApplySocketOptions()
		{
			Transport.SetPayload(proxyPreamble);
			Transport.SetPriority(base.Attempts);
			Transport.SetTemporary(singleLineMode);
		}

		/// <summary>
		/// With an exception, this reports it and closes. With null, the TCP link is treated as up.
		/// Without a firewall the connection completes at once; otherwise Transport's line settings
		/// are saved and the opening request for the firewall type is sent. Handshake errors are
		/// recorded, a waiting connect is released by setting state 0, and Transport is shut down.
		/// </summary>
		internal void OnRemoteDisconnect(SftpException2 z)
		{
			if (z != null)
			{
				ReportStatus("Remote host disconnected.", z);
				SetError(z);
				CloseConnection(z);
				return;
			}
			OpenRecordFile();
			try
			{
				if (Firewall == null || Firewall.GetFirewallType() == 0)
				{
					OnRemoteConnected();
				}
				else
				{
					IsFlushed = Transport.IsTemporary();
					savedPreamble = Transport.GetPayload();
					Transport.SetTemporary(false);
					switch (Firewall.GetFirewallType())
					{
						case 1:
							{
								// The payload is set to LF for the line-based handling in
								// OnHttpProxyData.
								Transport.SetPayload(SftpConnectionBase.LineFeedBytes);
								state.Owner.Reset();
								proxyReply = null;
								SendHttpConnect();
								break;
							}
						case 8:
							{
								Transport.SetTemporary(true);
								state.Owner.Reset();
								proxyReply = null;
								state.Manager.ResetAll();
								SendDigestConnect();
								break;
							}
						case 4:
						case 5:
							{
								Transport.SetTemporary(true);
								state.Owner.Reset();
								proxyReply = null;
								SendNegotiateConnect();
								break;
							}
						case 2:
							{
								Transport.SetPayload(SftpConnectionBase.EmptyBytes);
								// Priority 8 matches the eight-byte SOCKS4 reply read by
								// OnSocks4Data.
								Transport.SetPriority(8);
								SendSocks4Connect();
								break;
							}
						case 6:
							{
								Transport.SetPayload(SftpConnectionBase.EmptyBytes);
								Transport.SetPriority(8);
								SendSocks4aConnect();
								break;
							}
						case 3:
							{
								proxyState = 1;
								Transport.SetPayload(SftpConnectionBase.EmptyBytes);
								Transport.SetPriority(2);
								SendSocks5Greeting();
								break;
							}
					}
				}
			}
			catch (SftpException2 ex)
			{
				SetError(ex);
				if (base.Progress == 1)
				{
					state.Width = 0;
				}
				try
				{
					Transport.ApplyFlags(false, false);
				}
				catch (SftpException2)
				{
				}
			}
		}

		/// <summary>
		/// Entry point for received data; nothing is done once an error is recorded. When
		/// connected, data either fills a ReadResponse reply or goes to outputStream. It is then
		/// also delivered to the listener, in records when Recordlength is set. Before connecting,
		/// data feeds the handshake for the firewall type. With no firewall, the call loops on
		/// MimeTypeTable.F until the state or Transport's value changes, then replays the data once
		/// connected.
		/// </summary>
		internal void OnDataIn(byte[] z, bool @as)
		{
			if (base.LastError != null)
			{
				return;
			}
			bool flag = state.Width == 2;
			if (flag)
			{
				if (lastResponse == null)
				{
					responseBuffer.SetOrAppend(z);
					// A reply ends at a line end or, with a length limit, once that many bytes are
					// buffered; extra bytes from the same chunk stay in the reply.
					if (@as || (responseLength > 0 && responseBuffer.Length() >= responseLength))
					{
						if (state.Label == null)
						{
							lastResponse = responseBuffer.GetText();
						}
						else
						{
							lastResponse = PemCodec.DecodeText(responseBuffer.ToArray(), state.Label);
						}
						responseBuffer.Reset();
						SetSendEnabled(false);
					}
				}
				else
				{
					try
					{
						if (outputStream != null)
						{
							outputStream.Write(z);
						}
					}
					catch (Exception ex)
					{
						SetError(ex);
					}
				}
				if (state.Retries > 0)
				{
					SplitRecords(z, @as);
					return;
				}
				OnDataReceived(z, @as);
				return;
			}
			try
			{
				if (Firewall == null || Firewall.GetFirewallType() == 0)
				{
					int num = Transport.GetValue();

					while (num == Transport.GetValue() && !(state.Width == 3))
					{
						MimeTypeTable.F(SyncRoot, 100);
						if (state.Width == 2)
						{
							OnDataIn(z, @as);
							break;
						}
					}
				}
				else
				{
					switch (Firewall.GetFirewallType())
					{
						case 1:
							OnHttpProxyData(z, @as);
							break;
						case 8:
							OnDigestProxyData(z, @as);
							break;
						case 4:
						case 5:
							OnNegotiateProxyData(z, @as);
							break;
						case 2:
						case 6:
							OnSocks4Data(z, @as);
							break;
						case 3:
							OnSocks5Data(z, @as);
							break;
					}
				}
			}
			catch (SftpException2 ex)
			{
				SetError(ex);
				if (base.Progress == 1)
				{
					state.Width = 0;
				}
				try
				{
					Transport.ApplyFlags(false, false);
				}
				catch (SftpException2)
				{
				}
			}
		}

		/// <summary>
		/// Final connect outcome. A connect still in state 1 is closed with the error (or a generic
		/// 32000). Any other non-idle state is treated as a failed connection. The firewall's
		/// connected flag is cleared in every case.
		/// </summary>
		internal void OnConnectResult(SftpException2 z)
		{
			if (z != null)
			{
				SetError(z);
			}
			CloseRecordFile();
			stage = 0;

			if (state.Width == 1)
			{
				CloseConnection(base.LastError == null ? new SftpException2(32000, "Could not establish connection.") : base.LastError);
			}
			else if (state.Width != 0)
			{
				OnConnectFailed(base.LastError);
			}

			if (Firewall != null)
			{
				Firewall.SetConnected(false);
			}
		}

		internal void OnTransportError(SftpException2 z)
		{
			if (state.Width == 2)
			{
				ReportError(z);
			}
		}

		/// <summary>
		/// Fires OnSslReady when connected; under start mode 1 it fires only once SSL has finished
		/// (stage 3).
		/// </summary>
		internal void CheckSslReady()
		{
			bool flag = state.Width == 2;
			if (LineNumber == 1)
			{
				flag = (stage == 3);
			}
			if (flag)
			{
				OnSslReady();
			}
		}

		/// <summary>
		/// Called to start the SSL process.
		/// </summary>
		private bool NegotiateSsl(int z)
		{
			// Builds the TLS channel and installs it on Transport. z is the wait in seconds; 0 or
			// less returns without waiting. UsePlatformSecurity selects SecureChannel; otherwise
			// DD receives the TLS 1.2 list, the weak-DH flag and the cipher bits.
			Monitor.Enter(SyncRoot);
			try
			{
				negotiatingSsl = true;

				IStreamChannel channel = null;
				if (!IsSystemSspiAllowed())
				{
					channel = new SecureChannel(state.Verified, IsEof, GetCipherStrength(), GetSslProvider(), GetSecurityFlags(), reuseSslSession, CertChainFlags, state.Secure);

				}
				else
				{
					channel = new DD(state.Verified, GetSecurityFlags());
					((DD)channel).V(tls12SignatureAlgorithms);
					((DD)channel).l(allowWeakDhKeys);
					((DD)channel).G(SslCipherBits);
				}

				channel.SetLogger(this);
				channel.SetContextProvider(ServerCertificate);
				channel.SetRequireClientCertificate(IsSecure());
				channel.SetCredentials(state.Payload);
				channel.SetCallbackSink(state.Options);
				channel.SetProtocols(SslEnabledProtocols);
				// Client mode passes the remote host name as the target; otherwise the local host
				// name is used.
				channel.SetTargetName(state.Verified ? GetRemoteHost() : GetLocalHost());
				channel.SetUseCredentials(reuseSslSession);
				channel.SetCheckRevocation(state.Secure);
				channel.SetServerName(CipherSuiteList);
				channel.SetAllowRenegotiate(state.Ready);
				Transport.SetHandle(channel);

				if (z > 0)
				{
					// Example: z 20 gives a deadline 20000 ms away. The loop ends when a callback
					// sets stage 3 or the state changes.
					long num = NetworkHelpers.GetUnixTimeMilliseconds() + ((long)(z * 1000));
					int num2 = state.Width;
					while ((stage != 3 && (state.Width == num2)))
					{
						WaitForTimeout((int)(num - NetworkHelpers.GetUnixTimeMilliseconds()));
					}
					// A drop to 0 means the link closed during the handshake; the channel's own
					// stored error takes precedence over the generic message.
					if (state.Width == 0)
					{
						if (!(IsSystemSspiAllowed()))
						{
							SecureChannel secureChannel = channel as SecureChannel;
							if (secureChannel.s() != null)
							{
								throw secureChannel.s();
							}
						}
						else
						{
							DD tlsChannel = channel as DD;
							if (tlsChannel.p != null)
							{
								throw tlsChannel.p;
							}
						}
						throw new SftpException2(32000, "Remote host disconnected during SSL negotiation.");
					}
				}
				return true;
			}
			finally
			{
				// Clearing this in the finally lets Connect's wait loop end even when negotiation
				// throws.
				negotiatingSsl = false;
				Monitor.Exit(SyncRoot);
			}
		}

		/// <summary>
		/// Connect to the remote host, once the firewall (if necessary) has been connected.
		/// </summary>
		private void OnRemoteConnected()
		{
			if (Firewall != null && Firewall.GetFirewallType() != 0)
			{
				ReportStatus("Firewall connection complete.", null);
			}

			ReportStatus("Remote host connection complete.", null);

			CompleteConnection();
		}

		/// <summary>
		/// The connection has been established, so negotiate SSL if necessary.
		/// </summary>
		private void CompleteConnection()
		{
			// Runs once the remote link is reachable. Depending on connectMode, SSL is negotiated
			// now, deferred through the stage steps, or skipped. When ready, the line settings are
			// restored, CloseConnection(null) marks the connection as connected, and the send flag
			// is reapplied. Any failure records the error, reports it and shuts Transport down.
			try
			{
				Transport.SetRetain(false);
				bool flag = true;

				switch (connectMode)
				{
					case 1:
						flag = NegotiateSsl(StartTicks != 0 ? base.TimeoutMs : 20);
						break;
					case 2:
						switch (stage)
						{
							case 0:
								break;
							// Stage 1 waits for one more CRLF-terminated line before SSL, and the
							// next call arrives with stage 2.
							case 1:
								stage = 2;
								Transport.SetPayload(SftpConnectionBase.CrLfBytes);
								Transport.SetRetain(true);
								return;
							case 2:
								flag = NegotiateSsl(StartTicks != 0 ? base.TimeoutMs : 20);
								break;
						}
						break;
					case 3:
						break;
				}
				if (flag)
				{
					ApplySocketOptions();
					CloseConnection(null);
					Transport.SetRetain(state.IsActive);
					MimeTypeTable.B(SyncRoot);
				}
			}
			catch (Exception ex)
			{
				SetError(ex);
				CloseConnection(base.GetLastError());
				try
				{
					Transport.ApplyFlags(false, false);
				}
				catch (SftpException2)
				{
				}
			}
		}

		/// <summary>
		/// Waits until the queued events have been handled or an error has occurred.
		/// </summary>
		internal void PumpEvents()
		{
			// Returns once the queued events are delivered or an error is recorded, calling
			// MimeTypeTable.F with 20 on each pass.
			MimeTypeTable.B(SyncRoot);
			while (!(base.LastError != null || asyncOperation.IsIdle()))
			{
				MimeTypeTable.F(SyncRoot, 20);
			}
		}

		/// <summary>
		/// Breaks up the data stream into records of Recordlength bytes.
		/// </summary>
		private void SplitRecords(byte[] z, bool @as)
		{
			// Bytes are kept in state.HostFallback across calls until a full record exists.
			// Example: Recordlength 4 with 10 buffered bytes delivers two 4-byte records and keeps
			// 2. Records go out with the line-end flag false. If the listener sets Recordlength to
			// 0 during delivery, the remainder is flushed with the original flag and splitting
			// stops.
			state.HostFallback.Append(z);
			while (state.HostFallback.Length() >= state.Retries)
			{
				byte[] record = state.HostFallback.GetRange(0, state.Retries);
				state.HostFallback = (ByteBuffer)state.HostFallback.RemoveRange(0, state.Retries);
				OnDataReceived(record, false);
				if (state.Retries <= 0)
				{
					z = state.HostFallback.ToArray();
					state.HostFallback.Reset();
					OnDataReceived(z, @as);
					return;
				}
			}
		}

		/// <summary>
		/// Under the lock, closes the connection (ignoring close errors) and then signals the
		/// interrupt.
		/// </summary>
		public override void Interrupt()
		{
			Monitor.Enter(SyncRoot);
			try
			{
				try
				{
					Connect(false, false);
				}
				catch (SftpException2)
				{
				}
				SignalInterrupt();
			}
			finally
			{
				Monitor.Exit(SyncRoot);
			}
		}

		internal void QueueLine(string a)
		{
			this.ClientBase(a);
		}

		/// <summary>
		/// Lines produced on a thread other than the event thread are queued, and PumpEvents waits
		/// for their delivery. Otherwise they go straight to the ILineSink listener, if there is
		/// one.
		/// </summary>
		public virtual void ClientBase(string a)
		{
			if (this.CurrentThread != null && this.CurrentThread != MimeTypeTable.u())
			{
				asyncOperation.SetText(a);
				PumpEvents();
				return;
			}

			if (Formatter != null)
			{
				Formatter.SendLine(a);
			}
		}

		internal void ValidateServerCertificate(byte[] z, string a, string b, string c, bool[] d)
		{
			SendBundle(z, a, b, c, d);
		}

		/// <summary>
		/// Decides whether to accept server certificate z, with d[0] as the in-out verdict.
		/// AcceptAnyServerCert accepts outright. Otherwise the trusted certificate and then
		/// ClientCertificate are compared with the received one, and either one set to "*" accepts
		/// everything. The received certificate is kept for GetActiveCertificate, and the listener
		/// sees the verdict last and may change it. Off the event thread, the call is queued
		/// instead.
		/// </summary>
		public virtual void SendBundle(byte[] z, string a, string b, string c, bool[] d)
		{
			if (this.CurrentThread == null || this.CurrentThread == MimeTypeTable.u())
			{
				Certificate trusted = GetCertificate();
				Certificate received = new Certificate(z);

				if (base.IsReady)
				{
					d[0] = true;
				}
				else if (trusted != null)
				{
					byte[] a2 = (byte[])trusted.GetCertificateBytes();
					// A verdict already true on entry is kept without comparing the trusted
					// certificate.
					if (!d[0] && a2.Length > 0)
					{
						if (PemCodec.BytesEqual(a2, wildcardBytes))
						{
							d[0] = true;
						}
						else
						{
							d[0] = PemCodec.CertificatesEqual(a2, received.GetCertificateBytes());
						}
					}
				}

				if (!d[0] && ClientCertificate != null)
				{
					byte[] a2 = (byte[])ClientCertificate.GetCertificateBytes();
					if (a2.Length > 0)
					{
						if (PemCodec.BytesEqual(a2, wildcardBytes))
						{
							d[0] = true;
						}
						else
						{
							d[0] = PemCodec.CertificatesEqual(a2, received.GetCertificateBytes());
						}
					}
				}
				Logger = received;

				if (Formatter != null)
				{
					Formatter.SendBundle(z, a, b, c, d);
				}

				return;
			}

			asyncOperation.SetSendData(z, a, b, c, d);
			PumpEvents();
		}

		/// <summary>
		/// On success, the credentials from the new session go into state.Payload for the next
		/// NegotiateSsl. If they differ from the previous ones, they are also kept in
		/// sslCredentials, which is disposed on replacement and in DisposeResources. On failure,
		/// the error is recorded and the link closed. Setting stage 3 ends the wait in
		/// NegotiateSsl.
		/// </summary>
		internal void OnSslHandshakeDone(SftpException2 z)
		{
			if (this.CurrentThread != null && this.CurrentThread != MimeTypeTable.u())
			{
				asyncOperation.SetFailure(z);
				PumpEvents();
				return;
			}

			if (z == null)
			{
				ReportStatus("SSL handshake complete.", base.LastError);
				if (Transport.GetHandle() != null)
				{
					object credentials = Transport.GetHandle().GetCredentials();
					if (credentials != null && !RemoteFileInfo.AreEqual(credentials, state.Payload, 'Ѻ', 1001))
					{
						if (sslCredentials is IDisposable)
						{
							((IDisposable)sslCredentials).Dispose();
						}
						sslCredentials = credentials;
					}
					state.Payload = credentials;
				}
			}
			else
			{
				SetError(z);
				ReportStatus("SSL connection broken.", base.LastError);
				try
				{
					Connect(false, false);
				}
				catch (SftpException2)
				{
				}
			}

			// The connected notification fires only if still connected; an error always goes
			// through CloseConnection, which sets state 0.
			if ((state.Width == 2) || (z != null))
				CloseConnection(z);

			stage = 3;
		}

		public virtual void OnSslStatus(int a, byte[] b)
		{
		}

		internal void OnSslNegotiated(SftpException2 z, object a, object b)
		{
			if (z != null)
			{
				SetError(z);
				ReportStatus("SSL connection broken.", base.LastError);
			}
			else
			{
				ReportStatus("SSL handshake complete.", base.LastError);
			}

			FinishSslNegotiation(z, a, b, true);
		}

		/// <summary>
		/// With no recorded error, Transport is marked authenticated and its stream closed;
		/// otherwise the link is closed. The same notification and stage 3 as in OnSslHandshakeDone
		/// follow.
		/// </summary>
		internal void FinishSslNegotiation(SftpException2 z, object a, object b, bool c)
		{
			if (base.LastError == null)
			{
				Transport.SetAuthenticated(true);
				Transport.CloseStream();
			}
			else
			{
				try
				{
					Connect(false, false);
				}
				catch (SftpException2)
				{
				}
			}

			if ((state.Width == 2) || (z != null))
				CloseConnection(z);

			stage = 3;
		}

		/// <summary>
		/// Status text goes to the listener with code 0 and "OK" when b is null, otherwise with the
		/// exception's code and text. It is queued to the event thread only when the
		/// hf13FireConnectionStatusFromMainThread setting is on.
		/// </summary>
		public void ReportStatus(string a, SftpException2 b)
		{
			if (state.Closed && this.CurrentThread != null && this.CurrentThread != MimeTypeTable.u())
			{
				asyncOperation.SetStatus(a, b);
				PumpEvents();
				return;
			}

			if (b == null)
			{
				OnMessageReceived(a, 0, "OK", "");
				return;
			}

			OnMessageReceived(a, b.a(), b.D(), "");
		}

		/// <summary>
		/// Records the connect outcome: null marks the link connected (state 2) and an exception
		/// marks it idle (0). The firewall's flag follows, and the reply event carries the code. On
		/// success through a firewall, OnSslReady also fires.
		/// </summary>
		public void CloseConnection(SftpException2 e)
		{
			if (this.CurrentThread != null && this.CurrentThread != MimeTypeTable.u())
			{
				asyncOperation.SetException(e);
				PumpEvents();
				return;
			}

			state.Width = (e == null ? 2 : 0);

			if (Firewall != null)
			{
				Firewall.SetConnected(state.Width == 2);
			}

			if (e != null)
			{
				OnReplyReceived(e.a(), e.D());
				return;
			}

			OnReplyReceived(0, "OK");

			if (Firewall != null && Firewall.GetFirewallType() != 0)
			{
				OnSslReady();
			}
		}

		/// <summary>
		/// Resets the stage and state to 0, clears the firewall flag and reports the disconnect. It
		/// then raises the disconnect event with the error's code, or with 0 and "OK".
		/// </summary>
		public void OnConnectFailed(SftpException2 e)
		{
			if (this.CurrentThread != null && this.CurrentThread != MimeTypeTable.u())
			{
				asyncOperation.SetResponse(e);
				PumpEvents();
				return;
			}

			stage = 0;
			state.Width = 0;

			if (Firewall != null)
			{
				Firewall.SetConnected(false);
			}

			ReportStatus("Remote host disconnected.", e);

			if (e == null)
			{
				OnDisconnected(0, "OK");
			}
			else
			{
				OnDisconnected(e.a(), e.D());
			}
		}

		/// <summary>
		/// These event methods forward to the IEventSink listener when one is set and otherwise do
		/// nothing; subclasses can override them.
		/// </summary>
		public virtual void OnReplyReceived(int a, string b)
		{
			if (state.Network != null)
			{
				state.Network.PostLine(a, b);
			}
		}

		public virtual void OnMessageReceived(string a, int b, string c, string d)
		{
			if (state.Network != null)
			{
				state.Network.PostEntry(a, b, c);
			}
		}

		public virtual void OnDataReceived(byte[] a, bool b)
		{
			if (state.Network != null)
			{
				state.Network.PostBytes(a, b);
			}
		}

		public override void WriteValue(int a, string b)
		{
			if (state.Network != null)
			{
				state.Network.PostNotice(a, b);
			}
		}

		public virtual void OnSslReady()
		{
			if (state.Network != null)
			{
				state.Network.PostEnd();
			}
		}

		public virtual void OnDisconnected(int a, string b)
		{
			if (state.Network != null)
			{
				state.Network.PostCode(a, b);
			}
		}

		/// <summary>
		/// The explicit IHandleState members forward to the SSL accessors under other names.
		/// IsReady returns UseDefaultCredentials and IsConnected the SSL client mode. GetTimeout
		/// and SetTimeout use the cipher strength, GetPort and SetPort the security flags, and
		/// GetRetries and SetRetries the enabled protocols. GetOwner and SetOwner use the server
		/// certificate.
		/// </summary>
		bool IHandleState.IsReady()
		{
			return GetUseDefaultCredentials();
		}

		Certificate IHandleState.GetOwner()
		{
			return GetServerCertificate();
		}

		bool IHandleState.IsConnected()
		{
			return GetSslClientMode();
		}

		int IHandleState.GetTimeout()
		{
			return GetCipherStrength();
		}

		void IHandleState.SetName(string z)
		{
			SetSslProviderName(z);
		}

		int IHandleState.GetPort()
		{
			return GetSecurityFlags();
		}

		void IHandleState.SetRetries(int z)
		{
			SetSslEnabledProtocols(z);
		}

		string IHandleState.GetName()
		{
			return GetSslProvider();
		}

		void IHandleState.SetOwner(Certificate z)
		{
			SetServerCertificate(z);
		}

		int IHandleState.GetRetries()
		{
			return GetSslEnabledProtocols();
		}

		void IHandleState.SetPort(int z)
		{
			SetSecurityFlags(z);
		}

		void IHandleState.SetTimeout(int z)
		{
			SetCipherStrength(z);
		}

		/// <summary>
		/// Lines written through the ILineSink interface take the same path as ClientBase.
		/// </summary>
		void ILineSink.SendLine(string z)
		{
			ClientBase(z);
		}
	}
}
