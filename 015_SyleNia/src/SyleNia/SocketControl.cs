/*
 * Drives one TCP connection through the ForwardingSession held in Transport, tracking its life in
 * ChunkStart as 0 (disconnected), 1 (connecting), 2 (connected) or 3 (disconnecting), with
 * ConnectCore and Transition moving between them. HandleConnectResult, OnDataIn and
 * OnConnectFailed are the entry points for an opened socket, incoming data and failures. Once the
 * socket is open, a proxy handshake picked by Firewall runs first: an HTTP CONNECT tunnel, an NTLM
 * or Negotiate tunnel, SOCKS4, SOCKS4a or SOCKS5. Each successful handshake calls
 * OnFirewallComplete, which may start SSL through NegotiateSsl before the connection is reported.
 * Callbacks raised off the master thread are queued on state.Credentials and pumped; on the master
 * thread they reach state.Logger and state.Settings directly.
 */
using System;
using System.IO;
using System.Net.Sockets;

namespace SyleNia
{
	/// <summary>
	/// Builds on RecordingSession, whose SyncObject, ChunkStart, ChunkEnd, ChunkLength, QueueLimit,
	/// StartTicks and MasterThread members are used throughout as connection state, remote port,
	/// SSL start mode and timing and threading markers.
	/// </summary>
	internal class SocketControl : RecordingSession, IStreamState, IArchiveWriter
	{
		/// <summary>
		/// Error codes carried by SslChainException when a setter is refused because of the
		/// connection state, or when a connect, send or read fails.
		/// </summary>
		public const int RemotePortLockedError = 100;
		public const int RemoteHostLockedError = 101;
		public const int ErrorCode102 = 102;
		public const int ErrorAlreadyConnected = 104;
		public const int ErrorLocalPortLocked = 106;
		public const int ErrorLocalHostLocked = 107;
		public const int ErrorCode109 = 109;
		public const int ErrorCode112 = 112;
		public const int ErrorCode113 = 113;
		public const int ErrorCode116 = 116;
		public const int ErrorCode117 = 117;
		public const int ErrorCode135 = 135;
		public const int ErrorCode143 = 143;
		public const int ErrorInvalidState = 211;
		public const int ErrorConnected = 212;
		public const int ErrorNoPrivateKey = 223;
		public const int ErrorCode276 = 276;
		public const int ErrorNoCertificate = 281;
		public const int ErrorCode282 = 282;
		/// <summary>
		/// NegotiateSsl multiplies its timeout by this value to get milliseconds, so the default
		/// timeout of 20 gives a deadline 20000 ms ahead.
		/// </summary>
		public const int SocksTimeoutMs = 1000;
		public const int ErrorAlreadyConnecting = 1105;
		public const int ErrorNotConnected = 1117;
		public const int ErrorCode1118 = 1118;
		public const int ErrorCode1120 = 1120;
		public const int ErrorCode13001 = 13001;
		public const int ErrorCode13003 = 13003;
		public const int ErrorConnectionClosed = 32000;
		/// <summary>
		/// Every proxy handshake failure, whether HTTP tunnel, authenticated tunnel or SOCKS, is
		/// raised with this code.
		/// </summary>
		public const int ErrorFirewall = 118;
		/// <summary>
		/// Values compared with Firewall.GetProxyType(); HandleConnectResult and OnDataIn switch on
		/// the raw numbers 1 to 6, and 0 means a direct connection to the remote host.
		/// DetectSystemProxy sets type 3.
		/// </summary>
		public const int FirewallNone = 0;
		public const int FirewallTunnel = 1;
		public const int FirewallSocks4 = 2;
		public const int FirewallSocks5 = 3;
		public const int FirewallTunnelNtlm = 4;
		public const int FirewallTunnelNegotiate = 5;
		public const int FirewallSocks4A = 6;
		public const int FirewallType7 = 7;
		/// <summary>
		/// Values kept in QueueLimit and copied into waitMode by ResolveWaitMode, which turns 0
		/// into 1. CompleteConnection negotiates SSL at once for 1, skips it for 3, and for 2
		/// negotiates only when sslStage is already 2.
		/// </summary>
		public const int SslStartAutomatic = 0;
		public const int SslStartImplicit = 1;
		public const int SslStartExplicit = 2;
		public const int SslStartNone = 3;

		/// <summary>
		/// Indexed directly by the SOCKS5 reply code, so entry 0 (success) is empty.
		/// </summary>
		private static string[] socks5Errors;
		/// <summary>
		/// Indexed by the SOCKS4 reply code minus 90, so entry 0 stands for code 90 (granted) and
		/// is empty.
		/// </summary>
		private static string[] socks4Errors;
		/// <summary>
		/// Remembered event flag that is pushed to Transport.SetAutoFlush only while connected;
		/// ReadLineInternal sets it and OnDataIn clears it once a whole line has arrived.
		/// </summary>
		private bool eventsEnabled;
		/// <summary>
		/// Restored on the transport by ApplyLineSettings after a proxy handshake has replaced the
		/// send buffer with its own setting.
		/// </summary>
		private byte[] bufferBytes;
		/// <summary>
		/// Passed to Transport.SetBufferSize; the SOCKS handshakes override the buffer size with
		/// fixed reply lengths until ApplyLineSettings puts this value back.
		/// </summary>
		private int maxLineLength;
		/// <summary>
		/// Filled from the first SOCKS5 BIND reply, or by SetLocalHost for the host; GetLocalHost
		/// and GetLocalPort prefer these values while connected.
		/// </summary>
		protected internal int LocalPortValue;
		protected internal string LocalHostValue;
		protected internal SocketConnection Transport;
		/// <summary>
		/// Passed as the domain to the authentication helper when GetAuthToken builds an NTLM or
		/// Negotiate token.
		/// </summary>
		protected internal string DomainName;
		protected internal bool UseSystemSspi;
		private string kerberosSpn;
		protected internal FirewallSettings Firewall;
		/// <summary>
		/// Gathers partial lines for ReadLine and for the status and header lines of the
		/// authenticated proxy tunnel.
		/// </summary>
		private ByteBuffer lineBuffer;
		/// <summary>
		/// Bytes of the 401 or 407 response body seen so far, counting two extra bytes per line for
		/// the stripped line ending.
		/// </summary>
		private int contentBytesRead;
		/// <summary>
		/// Set to null by HandleConnectResult before an HTTP tunnel starts, which tells
		/// HandleTunnelData that the status line is still awaited.
		/// </summary>
		private byte[] proxyResponse;
		/// <summary>
		/// When true, LogStatus queues status messages raised on other threads instead of raising
		/// them where they occur.
		/// </summary>
		private bool fireStatusFromMainThread;
		/// <summary>
		/// An expected certificate whose bytes match this marker lets TryValidate accept any server
		/// certificate.
		/// </summary>
		private static byte[] anyCertificateMarker;
		/// <summary>
		/// Receives data that arrives while connected and no ReadLine is waiting for a line.
		/// </summary>
		private ByteStream inputStream;
		protected internal bool CloseStreamAfterTransfer;
		/// <summary>
		/// Counted only while SendFile is running (state.IsAuthenticated is true) and reported by
		/// GetAvailable instead of the transport's own count.
		/// </summary>
		private int bytesSent;
		private EventQueue pendingEvents;
		/// <summary>
		/// Set from the received certificate bytes each time TryValidate runs on the master thread.
		/// </summary>
		private X509Certificate3 remoteCertificate;
		internal string sslCipherSuites;
		internal int sslProtocols;
		internal int sslCipherStrength;
		internal int sslSecurityFlags;
		internal int certChainFlags;
		/// <summary>
		/// Handed to the SSL handler through SetEventSink by NegotiateSsl.
		/// </summary>
		private CacheManager sslSessionCache;
		public string SslProvider;
		protected internal X509Certificate3 SslCert;
		/// <summary>
		/// 0 before SSL starts, 3 once the handshake has finished (OnSslComplete, FinishSsl); 1 and
		/// 2 are the steps of the explicit start path in CompleteConnection.
		/// </summary>
		protected internal int sslStage;
		/// <summary>
		/// Resolved from QueueLimit on each connect; CompleteConnection switches on it.
		/// </summary>
		protected internal int waitMode;
		/// <summary>
		/// Null while ReadLineInternal is waiting; OnDataIn stores the completed line here, which
		/// ends the wait.
		/// </summary>
		protected internal string incomingLine;
		protected internal bool isEventSink;
		/// <summary>
		/// Shared per-connection record whose fields carry several settings: HostName is the remote
		/// host, BufferSize the proxy handshake step, Buffer the extra firewall data, IsSecure the
		/// SOCKS5 BIND switch, IsReady accept-any-certificate, IsClosed session reuse, IsConnected
		/// single-line mode and IsAuthenticated the file-send counting flag.
		/// </summary>
		private Helpers.ConnectionState state;

		/// <summary>
		/// Creates a control with no existing socket.
		/// </summary>
		public SocketControl(object eventSink, object owner)
			: this(eventSink, (Socket) null, owner)
		{
		}

		/// <summary>
		/// Sets every default, attaches the listener, then builds the deferred command queue and
		/// the transport; with an existing socket its local address and port become the remote host
		/// and port. QueueLimit starts at 3 (no SSL) but becomes 0 when the listener implements
		/// IArchiveWriter.
		/// </summary>
		public SocketControl(object eventSink, Socket socket, object owner)
			: base(owner)
		{
			state = new Helpers.ConnectionState();
			ChunkStart = 0;
			state.BufferSize = 0;
			ChunkEnd = 0;
			eventsEnabled = true;
			bufferBytes = SessionBase.EmptyBytes;
			maxLineLength = 2048;
			ChunkLength = 0;
			state.HostName = "";
			LocalPortValue = 0;
			LocalHostValue = "";
			LastMessage = "";
			Transport = null;
			DomainName = "";
			state.Transport = null;
			UseSystemSspi = false;
			kerberosSpn = "";
			Firewall = new FirewallSettings();
			state.Buffer = SessionBase.EmptyBytes;
			lineBuffer = new ByteBuffer();
			EventQueue = new ByteBuffer();
			QueueCount = 0;
			contentBytesRead = 0;
			proxyResponse = SessionBase.EmptyBytes;
			state.IsSecure = false;
			state.Credentials = null;
			fireStatusFromMainThread = false;
			inputStream = null;
			CloseStreamAfterTransfer = true;
			IsQueued = true;
			state.IsAuthenticated = false;
			bytesSent = 0;
			pendingEvents = new EventQueue();
			state.SecurityHandle = null;
			remoteCertificate = null;
			sslCipherSuites = "*";
			sslProtocols = 255;
			sslCipherStrength = 40;
			sslSecurityFlags = 0;
			certChainFlags = 0;
			QueueOwner = null;
			sslSessionCache = null;
			SslProvider = "*";
			state.KeyBlob = null;
			SslCert = null;
			sslStage = 0;
			QueueLimit = 3;
			waitMode = 3;
			IsDraining = true;
			IsStopping = false;
			state.IsClosed = false;
			state.IsReady = false;
			state.Settings = null;
			incomingLine = "";
			state.Logger = null;
			isEventSink = false;
			// Must run before the isEventSink check below, since it is what sets that flag.
			AttachListener(eventSink);

			if (isEventSink)
			{
				QueueLimit = 0;
			}

			state.Credentials = new DeferredCommand(this);
			// The transport is created last, after state.Credentials exists, and receives this
			// control, the optional socket and the owner.
			Transport = new ForwardingSession(this, socket, owner);

			if (socket != null)
			{
				state.HostName = SystemHelpers2.GetLocalAddress(socket);
				ChunkLength = SystemHelpers2.GetLocalPort(socket);
			}
		}

		/// <summary>
		/// A listener may implement both interfaces and then fills both slots; isEventSink is
		/// recomputed on every call, so attaching a listener that is not an IArchiveWriter clears
		/// it while leaving an earlier Settings reference in place.
		/// </summary>
		public virtual void AttachListener(object listener)
		{
			if (listener is IRecordWriter)
			{
				state.Logger = (IRecordWriter) listener;
			}

			if (listener is IArchiveWriter)
			{
				state.Settings = (IArchiveWriter) listener;
			}

			isEventSink = listener is IArchiveWriter;
		}

		/// <summary>
		/// On disposal the security handle is released before closing; errors from the close are
		/// swallowed so the base disposal still runs.
		/// </summary>
		public override void OnDispose(bool disposing)
		{
			if (disposing && !((SessionBase) this).IsStopped)
			{
				ReleaseSecHandle();
				try
				{
					Transition(false, false);
				}
				catch (Exception)
				{
				}
			}

			base.OnDispose(disposing);
		}

		public void SetEnabled(bool value)
		{
			base.IsQueued = value;
		}

		/// <summary>
		/// Hides the base method and only reports IsQueued; callers that need the base behaviour
		/// cast to SessionBase, as WaitFor does.
		/// </summary>
		public new bool RethrowPending()
		{
			return base.IsQueued;
		}

		/// <summary>
		/// Reads or writes one named setting: when the parameterless check on setting holds, the
		/// current value is returned as text; otherwise the new value is applied and an empty
		/// string returned. Names not listed go to the base class. Several names map to differently
		/// named members, for example IgnoreResetErrors to Transport.GetIsOpen,
		/// ForceDisconnectOnSSLExpiredContext to the transport's send-queued flag, and
		/// HF12FireFromMasterThread, which reads base.RethrowPending but writes SetSecureFlag.
		/// </summary>
		protected internal override string ApplyConfigProperty(ExtractOptions setting)
		{
			if (setting.Q("Domain"))
			{
				if (setting.Q())
				{
					return DomainName;
				}

				DomainName = setting.W();
			}
			else if (setting.Q("LocalHost"))
			{
				if (setting.Q())
				{
					return GetLocalHost();
				}

				SetLocalHost(setting.V());
			}
			else if (setting.Q("LocalPort"))
			{
				if (setting.Q())
				{
					return "" + GetLocalPort();
				}

				SetLocalPort(setting.II());
			}
			else if (setting.Q("FirewallData"))
			{
				if (setting.Q())
				{
					return ByteArrayHelper.xc(GetExtraData());
				}

				SetExtraData(ByteArrayHelper.xE(setting.W()));
			}
			else if (setting.Q("FirewallListener"))
			{
				if (setting.Q())
				{
					return "" + GetFirewallListener();
				}

				// FirewallListener is stored in state.IsSecure, which makes SendSocks5Command
				// issue a BIND instead of a CONNECT.
				SetFirewallListener(setting.IE());
			}
			else if (setting.Q("SingleLineMode"))
			{
				if (setting.Q())
				{
					return "" + GetSingleLineMode();
				}

				SetSingleLineMode(setting.IE());
			}
			else if (setting.Q("TcpNoDelay"))
			{
				if (setting.Q())
				{
					return "" + GetTcpNoDelay();
				}

				SetTcpNoDelay(setting.IE());
			}
			else if (setting.Q("InBufferSize"))
			{
				if (setting.Q())
				{
					return "" + GetInBufferSize();
				}

				SetInBufferSize(setting.II());
			}
			else if (setting.Q("OutBufferSize"))
			{
				if (setting.Q())
				{
					return "" + GetOutBufferSize();
				}

				SetOutBufferSize(setting.II());
			}
			else if (setting.Q("MaxLineLength"))
			{
				if (setting.Q())
				{
					return "" + GetMaxLineLength();
				}

				SetMaxLineLength(setting.II());
			}
			else if (setting.Q("UseHTTPPolicyFileMethod"))
			{
				if (setting.Q())
				{
					return "" + GetUseHttpPolicyFile();
				}

				SetUseHttpPolicyFile(setting.IE());
			}
			else if (setting.Q("hf13FireConnectionStatusFromMainThread"))
			{
				if (setting.Q())
				{
					return "" + fireStatusFromMainThread;
				}

				fireStatusFromMainThread = setting.IE();
			}
			else if (setting.Q("HF12FireFromMasterThread"))
			{
				if (setting.Q())
				{
					return "" + base.RethrowPending();
				}

				SetSecureFlag(setting.IE());
			}
			else if (setting.Q("UseIPv6"))
			{
				if (setting.Q())
				{
					return "" + GetUseIPv6();
				}

				SetUseIPv6(setting.IE());
			}
			else if (setting.Q("IgnoreResetErrors"))
			{
				if (setting.Q())
				{
					return "" + Transport.GetIsOpen();
				}

				Transport.SetIsOpen(setting.IE());
			}
			else if (setting.Q("MustUseThreadPool"))
			{
				if (setting.Q())
				{
					return "" + Transport.autoFlush;
				}

				Transport.autoFlush = setting.IE();
			}
			else if (setting.Q("Blocking"))
			{
				if (setting.Q())
				{
					return "" + Transport.IsBlocking();
				}

				Transport.SetBlocking(setting.IE());
			}
			else if (setting.Q("ForceDisconnectOnSSLExpiredContext"))
			{
				if (setting.Q())
				{
					return "" + GetCodePageFlag();
				}

				SetForceDisconnect(setting.IE());
			}
			else if (setting.Q("CertChainFlags"))
			{
				if (setting.Q())
				{
					return "" + certChainFlags;
				}

				certChainFlags = setting.II();
			}
			else if (setting.Q("GracefullyShutDownSSL"))
			{
				if (setting.Q())
				{
					return "" + Transport.GetPersistHandler();
				}

				Transport.SetPersistHandler(setting.IE());
			}
			else if (setting.Q("SSLEnabledCipherSuites"))
			{
				if (setting.Q())
				{
					return GetSslCipherSuites();
				}

				SetSslCipherSuites(setting.W());
			}
			else if (setting.Q("ReuseSSLSession"))
			{
				if (setting.Q())
				{
					return "" + GetReuseSslSession();
				}

				SetReuseSslSession(setting.IE());
			}
			else if (setting.Q("SSLProvider"))
			{
				if (setting.Q())
				{
					return "" + GetSslProvider();
				}

				SetSslProvider(setting.V());
			}
			else if (setting.Q("SSLCipherStrength"))
			{
				if (setting.Q())
				{
					return "" + GetSslCipherStrength();
				}

				SetSslCipherStrength(setting.II());
			}
			else if (setting.Q("SSLEnabledProtocols"))
			{
				if (setting.Q())
				{
					return "" + GetSslProtocols();
				}

				SetSslProtocols(setting.II());
			}
			else if (setting.Q("SSLSecurityFlags"))
			{
				if (setting.Q())
				{
					return "" + GetSslSecurityFlags();
				}

				SetSslSecurityFlags(setting.II());
			}
			else if (setting.Q("SSLClientMode"))
			{
				if (setting.Q())
				{
					return "" + GetSslClientMode();
				}

				SetSslClientMode(setting.IE());
			}
			else if (setting.Q("UseDefaultCredentials"))
			{
				if (setting.Q())
				{
					return "" + GetUseDefaultCredentials();
				}

				SetUseDefaultCredentials(setting.IE());
			}
			else if (setting.Q("AcceptAnyServerCert"))
			{
				if (setting.Q())
				{
					return "" + GetAcceptAnyServerCert();
				}

				SetAcceptAnyServerCert(setting.IE());
			}
			else if (setting.Q("FirewallAutoDetect"))
			{
				// Firewall is recreated here because SetFirewall(null) can leave it null; the same
				// guard is repeated for every Firewall setting below.
				if (Firewall == null)
				{
					Firewall = new FirewallSettings();
				}

				if (setting.Q())
				{
					return "" + Firewall.ByteKeys();
				}

				Firewall.SetAutoDetect(setting.IE());
			}
			else if (setting.Q("FirewallType"))
			{
				if (Firewall == null)
				{
					Firewall = new FirewallSettings();
				}

				if (setting.Q())
				{
					return "" + Firewall.GetProxyType();
				}

				Firewall.SetProxyType(setting.II());
			}
			else if (setting.Q("FirewallHost"))
			{
				if (Firewall == null)
				{
					Firewall = new FirewallSettings();
				}

				if (setting.Q())
				{
					return Firewall.GetHost();
				}

				Firewall.SetHost(setting.V());
			}
			else if (setting.Q("FirewallPort"))
			{
				if (Firewall == null)
				{
					Firewall = new FirewallSettings();
				}

				if (setting.Q())
				{
					return "" + Firewall.GetQuoteText();
				}

				Firewall.SetPort(setting.II());
			}
			else if (setting.Q("FirewallUser"))
			{
				if (Firewall == null)
				{
					Firewall = new FirewallSettings();
				}

				if (setting.Q())
				{
					return Firewall.GetRuntimeName();
				}

				Firewall.SetUser(setting.V());
			}
			else if (setting.Q("FirewallPassword"))
			{
				if (Firewall == null)
				{
					Firewall = new FirewallSettings();
				}

				if (setting.Q())
				{
					return Firewall.GetPassword();
				}

				Firewall.SetPassword(setting.V());
			}
			else if (setting.Q("FirewallAuthorization"))
			{
				if (Firewall == null)
				{
					Firewall = new FirewallSettings();
				}

				if (setting.Q())
				{
					return Firewall.GetAuthorization();
				}

				Firewall.SetAuthorization(setting.V());
			}
			else if (setting.Q("CloseStreamAfterTransfer"))
			{
				if (setting.Q())
				{
					return "" + CloseStreamAfterTransfer;
				}

				CloseStreamAfterTransfer = setting.IE();
			}
			else if (setting.Q("UseSystemSSPI"))
			{
				if (setting.Q())
				{
					return "" + UseSystemSspi;
				}

				UseSystemSspi = setting.IE();
			}
			else if (setting.Q("KerberosSPN"))
			{
				if (setting.Q())
				{
					return kerberosSpn;
				}

				kerberosSpn = setting.V();
			}
			else
			{
				return base.ApplyConfigProperty(setting);
			}

			return "";
		}

		internal void SetBlocking(bool value)
		{
			Transport.SetBlocking(value);
		}

		internal bool IsBlocking()
		{
			return Transport.IsBlocking();
		}

		/// <summary>
		/// Returns the transport's send-queued flag, which the ForceDisconnectOnSSLExpiredContext
		/// setting reads.
		/// </summary>
		internal new bool GetCodePageFlag()
		{
			bool value = Transport.IsSendQueued();

			return value;
		}

		internal void SetForceDisconnect(bool value)
		{
			Transport.SetSendQueued(value);
		}

		internal object GetSecurityContext()
		{
			object value = QueueOwner;
			return value;
		}

		internal void SetSecurityContext(object value)
		{
			QueueOwner = value;
		}

		public void SetUseIPv6(bool value)
		{
			Transport.SetUseIPv6(value);
		}

		public bool GetUseIPv6()
		{
			bool value = Transport.GetUseIPv6();

			return value;
		}

		/// <summary>
		/// After the base pops the master thread, commands queued by other threads run here only
		/// when no master thread is left to run them.
		/// </summary>
		internal new void PopMasterThread()
		{
			base.PopMasterThread();

			if (MasterThread == null)
			{
				state.Credentials.Execute();
			}
		}

		/// <summary>
		/// In the finally block, when the waiting thread is the master thread, the transport is
		/// woken under the lock, queued callbacks are run, and any pending error is rethrown
		/// through SessionBase's RethrowPending, not this class's hiding version.
		/// </summary>
		internal override void WaitFor(int timeout)
		{
			try
			{
				base.WaitFor(timeout);
			}
			finally
			{
				if (SystemHelpers2.GetCurrentThread() == MasterThread)
				{
					lock (SyncObject)
					{
						Transport.NotifyDataReady();
					}

					state.Credentials.Execute();
					((SessionBase) this).RethrowPending();
				}
			}
		}

		public bool GetCloseStreamAfterTransfer()
		{
			bool value = CloseStreamAfterTransfer;

			return value;
		}

		public void SetCloseStreamAfterTransfer(bool value)
		{
			CloseStreamAfterTransfer = value;
		}

		public bool GetSingleLineMode()
		{
			bool value = state.IsConnected;

			return value;
		}

		/// <summary>
		/// Stored in state.IsConnected; enabling it while IsQueued also stops events, and the
		/// transport is updated at once only while connected, otherwise ApplyLineSettings applies
		/// it when the connection completes.
		/// </summary>
		public void SetSingleLineMode(bool value)
		{
			lock (SyncObject)
			{
				state.IsConnected = value;

				if (value && base.IsQueued)
				{
					this.SetEventsEnabled(false);
				}

				if (base.ChunkStart == 2)
				{
					Transport.SetUseDirectBuffers(value);
				}
			}
		}

		public void SetFirewallListener(bool value)
		{
			lock (SyncObject)
			{
				// Only the disconnected (0) and disconnecting (3) states allow the change;
				// connecting (1) and connected (2) throw.
				bool busy = base.ChunkStart != 0 && !(base.ChunkStart == 3);

				if (!busy)
				{
					state.IsSecure = value;
				}
				else
				{
					throw new SslChainException(ErrorInvalidState, "Action impossible in control's present state.");
				}
			}
		}

		public bool GetFirewallListener()
		{
			bool value = state.IsSecure;
			return value;
		}

		public string GetKerberosSpn()
		{
			string value = kerberosSpn;

			return value;
		}

		/// <summary>
		/// Session reuse is stored in state.IsClosed; it is passed to the SSL handler and keeps
		/// NotifyDisconnected from releasing the security handle.
		/// </summary>
		public bool GetReuseSslSession()
		{
			bool value = state.IsClosed;

			return value;
		}

		public void SetReuseSslSession(bool value)
		{
			state.IsClosed = value;
		}

		/// <summary>
		/// Writes QueueLimit, which ResolveWaitMode reads at the next connect; it is refused while
		/// connecting or connected.
		/// </summary>
		public void SetIdleTimeout(int value)
		{
			lock (SyncObject)
			{
				bool idle = base.ChunkStart != 1 && !(base.ChunkStart == 2);

				if (!idle)
				{
					throw new SslChainException(ErrorConnected, "Action impossible while connected.");
				}

				base.QueueLimit = value;
			}
		}

		public int GetIdleTimeout()
		{
			int value = base.QueueLimit;

			return value;
		}

		internal virtual void ResolveWaitMode()
		{
			// For example QueueLimit 0 gives waitMode 1, while 2 and 3 are kept as they are.
			waitMode = base.QueueLimit == 0 ? 1 : base.QueueLimit;
		}

		/// <summary>
		/// Stored in IsDraining; NegotiateSsl passes it to the handler and uses it to choose the
		/// remote host name (true) or the local host name (false).
		/// </summary>
		public bool GetSslClientMode()
		{
			bool value = IsDraining;

			return value;
		}

		public void SetSslClientMode(bool value)
		{
			IsDraining = value;
		}

		/// <summary>
		/// Stored in base.IsStopping and passed to SecureChannel as its second argument.
		/// </summary>
		public bool GetUseDefaultCredentials()
		{
			bool value = base.IsStopping;

			return value;
		}

		public void SetUseDefaultCredentials(bool value)
		{
			base.IsStopping = value;
		}

		public bool HasNoSecurityProvider()
		{
			bool value = !SessionBase.UsePlatformSecurity;

			return value;
		}

		public void StartSslNow()
		{
			StartSsl();
		}

		internal void ResetSslState()
		{
			Transport.DetachHandler();
			sslStage = 0;
		}

		/// <summary>
		/// Uses TimeoutCount only when a timed operation is already running (StartTicks not 0);
		/// otherwise waits up to 20.
		/// </summary>
		protected internal void StartSsl()
		{
			this.StartSslNegotiation(base.StartTicks != 0L ? TimeoutCount : 20);
		}

		/// <summary>
		/// Requires the connected state; if negotiation fails the connection is closed, any error
		/// from that close is ignored, and the original error is rethrown.
		/// </summary>
		internal void StartSslNegotiation(int timeout)
		{
			lock (SyncObject)
			{
				if (!this.IsConnected2())
				{
					throw new SslChainException(ErrorInvalidState, "StartSSL can only be invoked while the control is connected.");
				}

				try
				{
					NegotiateSsl(timeout);
				}
				catch (SslChainException ex)
				{
					try
					{
						Transition(false, false);
					}
					catch (SslChainException)
					{
					}

					throw ex;
				}
			}
		}

		public void SetSslCertificateCore(X509Certificate3 certificate)
		{
			state.KeyBlob = certificate;
		}

		public X509Certificate3 GetSslCertificate()
		{
			X509Certificate3 certificate = state.KeyBlob;
			return certificate;
		}

		public X509Certificate3 GetSslCertificateInUse()
		{
			X509Certificate3 certificate = SslCert;
			return certificate;
		}

		/// <summary>
		/// A null certificate clears SslCert; any other must hold a private key and, when platform
		/// security is used, a native handle, or the call throws 223 or 281.
		/// </summary>
		public void SetSslCert(X509Certificate3 certificate)
		{
			if (certificate != null)
			{
				if (!certificate.HasPrivateKey())
				{
					throw new SslChainException(ErrorNoPrivateKey, "SSLCert must have a private key.");
				}

				if (SessionBase.UsePlatformSecurity && certificate.GetNativeHandle() == IntPtr.Zero)
				{
					throw new SslChainException(ErrorNoCertificate, "SSLCert must have an X509 certificate.");
				}
			}

			SslCert = certificate;
		}

		public void SetSslProvider(string value)
		{
			lock (SyncObject)
			{
				SslProvider = ByteArrayHelper.N(value);
			}
		}

		/// <summary>
		/// The default "*" is reported under the platform provider's name rather than as "*".
		/// </summary>
		public string GetSslProvider()
		{
			string value;

			if (SslProvider == "*")
			{
				value = "Microsoft Unified Security Protocol Provider";
			}
			else
			{
				value = SslProvider;
			}

			return value;
		}

		/// <summary>
		/// Stored in state.IsReady; TryValidate then marks every server certificate as accepted
		/// before the listener is asked.
		/// </summary>
		public void SetAcceptAnyServerCert(bool value)
		{
			state.IsReady = value;
		}

		public bool GetAcceptAnyServerCert()
		{
			bool value = state.IsReady;
			return value;
		}

		public virtual void SetSslOption(bool value)
		{
		}

		public virtual bool SupportsSslClientAuth()
		{
			bool value = false;
			return value;
		}

		public X509Certificate3 GetRemoteCertificate()
		{
			X509Certificate3 certificate = remoteCertificate;
			return certificate;
		}

		public void SetSslCipherStrength(int value)
		{
			sslCipherStrength = value;
		}

		public int GetSslCipherStrength()
		{
			int value = sslCipherStrength;
			return value;
		}

		public string GetSslCipherSuites()
		{
			string value = sslCipherSuites;
			return value;
		}

		public void SetSslCipherSuites(string value)
		{
			sslCipherSuites = value;
		}

		public void SetSslProtocols(int value)
		{
			sslProtocols = value;
		}

		public int GetSslProtocols()
		{
			int value = sslProtocols;
			return value;
		}

		public void SetSslSecurityFlags(int value)
		{
			sslSecurityFlags = value;
		}

		public int GetSslSecurityFlags()
		{
			int value = sslSecurityFlags;
			return value;
		}

		internal void SetSslSessionHint(CacheManager cache)
		{
			sslSessionCache = cache;
		}

		/// <summary>
		/// Does nothing when no handle is held and clears the field after freeing, so repeated
		/// calls free it only once.
		/// </summary>
		internal void ReleaseSecHandle()
		{
			if (state.SecurityHandle == null)
			{
				return;
			}

			MessageProcessor.FreeCredentials<nsoftware.Sys.Internal.Public.SecHandle>(state.SecurityHandle, 923, 907);

			state.SecurityHandle = null;
		}

		/// <summary>
		/// Unlike the other setters, this is allowed only in the disconnected state, not while
		/// disconnecting.
		/// </summary>
		public virtual void AttachSocket(Socket socket)
		{
			lock (SyncObject)
			{
				if (base.ChunkStart != 0)
				{
					throw new SslChainException(ErrorInvalidState, "Action impossible in control's present state.");
				}

				Transport.Attach(socket);
			}
		}

		/// <summary>
		/// The two setters throw if a connection is already in progress, before any connect is
		/// attempted.
		/// </summary>
		public void Connect(string host, int port)
		{
			this.SetRemoteHost(host);
			this.SetRemotePort(port);
			this.ConnectCore(true);
		}

		public void Disconnect()
		{
			this.ConnectCore(false);
		}

		/// <summary>
		/// When a timeout is set and no timed operation is running (StartTicks is 0), this call
		/// acts as the outer timed operation: it resets pending state first and, in the finally
		/// block, clears StartTicks and pops the master thread when events are synchronized.
		/// ConnectCore, SendStreamCore and WriteBytes follow the same pattern.
		/// </summary>
		public string ReadLine()
		{
			lock (SyncObject)
			{
				if (base.ChunkStart != 2)
				{
					throw new SslChainException(ErrorNotConnected, "Action impossible while not connected.");
				}

				bool timed = TimeoutCount > 0 && base.StartTicks == 0L;

				if (timed)
				{
					ResetPendingState();
				}

				try
				{
					string line = ReadLineInternal();
					return line;
				}
				finally
				{
					if (timed)
					{
						base.StartTicks = 0L;

						if (SynchronizeEvents)
						{
							PopMasterThread();
						}
					}
				}
			}
		}

		/// <summary>
		/// Clears incomingLine, restarts the line buffer and enables events, then drives the
		/// transport with ComputeRemaining until OnDataIn delivers a whole line. If the connection
		/// leaves state 2 first, the pending error is thrown, or 32000 "Connection closed." when
		/// there is none.
		/// </summary>
		internal string ReadLineInternal()
		{
			if (base.ChunkStart != 2)
			{
				throw new SslChainException(ErrorNotConnected, "Action impossible while not connected.");
			}

			incomingLine = null;
			lineBuffer.Reset();
			lineBuffer.WithEncoding(EncodingProvider.I());
			this.SetEventsEnabled(true);

			while (incomingLine == null)
			{
				if (!this.IsConnected2())
				{
					throw PendingError == null ? new SslChainException(ErrorConnectionClosed, "Connection closed.") : PendingError;
				}

				ComputeRemaining();
			}

			string line = incomingLine;

			return line;
		}

		public void Send(byte[] data)
		{
			SendBytes(data);
		}

		/// <summary>
		/// The line is encoded with its CR LF terminator appended, so "QUIT" goes out as six bytes.
		/// </summary>
		public void SendLine(string line)
		{
			SendBytes(EncodingProvider.A(line + "\r\n"));
		}

		public virtual FirewallSettings GetFirewall()
		{
			FirewallSettings firewall = Firewall;
			return firewall;
		}

		/// <summary>
		/// Stores a clone so later changes to the caller's object do not reach this connection,
		/// falling back to the same object when cloning throws. Passing null removes the proxy; the
		/// connected flag on the stored settings is cleared.
		/// </summary>
		public virtual void SetFirewall(FirewallSettings firewall)
		{
			lock (SyncObject)
			{
				bool busy = base.ChunkStart != 0 && !(base.ChunkStart == 3);

				if (!busy)
				{
					if (firewall == null)
					{
						Firewall = null;
						return;
					}

					try
					{
						Firewall = (FirewallSettings) firewall.Clone();
					}
					catch (Exception)
					{
						Firewall = firewall;
					}

					Firewall.SetConnected(false);
				}
				else
				{
					throw new SslChainException(ErrorInvalidState, "Action impossible in control's present state.");
				}
			}
		}

		public byte[] GetExtraData()
		{
			byte[] data = state.Buffer;
			return data;
		}

		/// <summary>
		/// Copies length bytes from offset into state.Buffer, or stores an empty array for null;
		/// these bytes are sent after the CONNECT request line by both HTTP tunnel requests.
		/// </summary>
		public void SetExtraDataRange(byte[] data, int offset, int length)
		{
			lock (SyncObject)
			{
				bool busy = base.ChunkStart != 0 && !(base.ChunkStart == 3);

				if (!busy)
				{
					if (data == null)
					{
						state.Buffer = SessionBase.EmptyBytes;
					}
					else
					{
						state.Buffer = new byte[length];
						ArrayUtil.p(data, offset, state.Buffer, 0, length);
					}
				}
				else
				{
					throw new SslChainException(ErrorInvalidState, "Action impossible in control's present state.");
				}
			}
		}

		public void SetExtraData(byte[] data)
		{
			SetExtraDataRange(data, 0, data == null ? 0 : data.Length);
		}

		public virtual void SetLocalHost(string host)
		{
			lock (SyncObject)
			{
				bool busy = base.ChunkStart != 0 && !(base.ChunkStart == 3);

				if (!busy)
				{
					LocalHostValue = host;
					Transport.SetLocalHost(ByteArrayHelper.N(host));
				}
				else
				{
					string message = "Cannot change the LocalHost at this time. A connection is in " +
									 "progress.";
					throw new SslChainException(ErrorLocalHostLocked, message);
				}
			}
		}

		/// <summary>
		/// While connected, a non-empty LocalHostValue (set by SetLocalHost or by a SOCKS5 BIND
		/// reply) wins over the transport's own value.
		/// </summary>
		public virtual string GetLocalHost()
		{
			lock (SyncObject)
			{
				string host = base.ChunkStart == 2 && LocalHostValue.Length > 0 ? LocalHostValue : Transport.GetLocalHost();

				return host;
			}
		}

		public virtual void SetLocalPort(int port)
		{
			lock (SyncObject)
			{
				bool busy = base.ChunkStart != 0 && !(base.ChunkStart == 3);

				if (!busy)
				{
					Transport.SetLocalPort(port);
				}
				else
				{
					string message = "Cannot change the LocalPort at this time. A connection is in " +
									 "progress.";
					throw new SslChainException(ErrorLocalPortLocked, message);
				}
			}
		}

		/// <summary>
		/// While connected, a non-zero LocalPortValue from a SOCKS5 BIND reply wins over the
		/// transport's port.
		/// </summary>
		public virtual int GetLocalPort()
		{
			lock (SyncObject)
			{
				int port = base.ChunkStart == 2 && LocalPortValue != 0 ? LocalPortValue : Transport.GetLocalPort();

				return port;
			}
		}

		public void SetRemoteHost(string host)
		{
			lock (SyncObject)
			{
				bool busy = base.ChunkStart != 0 && !(base.ChunkStart == 3);

				if (!busy)
				{
					state.HostName = ByteArrayHelper.N(host);
				}
				else
				{
					string message = "Cannot change the RemoteHost at this time. A connection is in " +
									 "progress.";
					throw new SslChainException(RemoteHostLockedError, message);
				}
			}
		}

		public string GetRemoteHost()
		{
			string host = state.HostName;

			return host;
		}

		/// <summary>
		/// The remote port lives in base.ChunkLength, which the proxy requests also read.
		/// </summary>
		public void SetRemotePort(int port)
		{
			lock (SyncObject)
			{
				bool busy = base.ChunkStart != 0 && !(base.ChunkStart == 3);

				if (!busy)
				{
					base.ChunkLength = port;
				}
				else
				{
					string message = "Cannot change the RemotePort at this time. A connection is in " +
									 "progress.";
					throw new SslChainException(RemotePortLockedError, message);
				}
			}
		}

		public int GetRemotePort()
		{
			int port = base.ChunkLength;

			return port;
		}

		internal void ResetPendingState()
		{
			ReleaseSession();
			sslStage = 0;
		}

		/// <summary>
		/// Connecting is refused while connecting or connected; disconnecting is passed to
		/// Transition from any state. A non-zero TimeoutCount makes Transition block until the
		/// state changes.
		/// </summary>
		public void ConnectCore(bool connect)
		{
			lock (SyncObject)
			{
				bool timed = TimeoutCount > 0 && base.StartTicks == 0L;

				if (connect)
				{
					if (base.ChunkStart == 1)
					{
						throw new SslChainException(ErrorAlreadyConnecting,
							"Already connecting. If you want to reconnect, close the current " +
							"connection first.");
					}

					if (base.ChunkStart == 2)
					{
						throw new SslChainException(ErrorAlreadyConnected, "Already connected. If you want to reconnect, close the " +
										"current connection first.");
					}

					if (timed)
					{
						ResetPendingState();
					}
					else
					{
						sslStage = 0;
					}
				}

				try
				{
					Transition(connect, TimeoutCount != 0);
				}
				finally
				{
					if (timed)
					{
						base.StartTicks = 0L;

						if (SynchronizeEvents)
						{
							PopMasterThread();
						}
					}
				}
			}
		}

		/// <summary>
		/// For a connect, resolves the SSL mode, optionally detects a system proxy, aims the
		/// transport at the remote host or the proxy, enters state 1 and opens. A disconnect from
		/// state 0 only closes the transport; from any other state it enters 3 first. ChunkEnd
		/// records blocking (1) or non-blocking (2).
		/// </summary>
		internal void Transition(bool connect, bool blocking)
		{
			if (connect)
			{
				ResolveWaitMode();

				// The system proxy is looked up only when not connected, Firewall exists and its
				// auto-detect flag is on.
				if (!(this.IsConnected2() || Firewall == null || !Firewall.ByteKeys()))
				{
					DetectSystemProxy();
				}

				if (Firewall == null || Firewall.GetProxyType() == 0)
				{
					Transport.SetRemoteHost(state.HostName);
					Transport.SetRemotePort(base.ChunkLength);
				}
				else
				{
					Transport.SetRemoteHost(Firewall.GetHost());
					Transport.SetRemotePort(Firewall.GetQuoteText());
				}

				base.ChunkStart = 1;
				state.BufferSize = 0;
				lineBuffer.Reset();
				RecordException(null);
				Transport.SetAutoFlush(true);
			}
			else if (base.ChunkStart == 0)
			{
				Transport.Open(false, false);
				return;
			}
			else
			{
				base.ChunkStart = 3;
			}

			base.ChunkEnd = blocking ? 1 : 2;
			int startState = base.ChunkStart;

			try
			{
				Transport.Open(connect, blocking);
			}
			catch (SslChainException ex)
			{
				// A failed open returns the control to state 0 so the next Connect is not refused
				// as already connecting.
				base.ChunkStart = 0;
				throw ex;
			}

			// In blocking mode the transport is driven until the callbacks move ChunkStart off its
			// starting value; an error on the way resets to 0 and closes the transport before
			// rethrowing.
			if (base.ChunkEnd == 1)
			{
				while (startState == base.ChunkStart)
				{
					try
					{
						ComputeRemaining();
					}
					catch (SslChainException ex)
					{
						base.ChunkStart = 0;
						Transport.Open(false, false);
						throw ex;
					}
				}
			}
		}

		/// <summary>
		/// Splits the system proxy string on ';' and looks for an entry that starts with "socks="
		/// and holds both '=' and ':', taking the host and port from around those positions; a
		/// later match overrides an earlier one. Only when a host and a non-negative port were
		/// found is Firewall switched to SOCKS5 (type 3). A non-numeric port throws from
		/// Convert.ToInt32.
		/// </summary>
		private void DetectSystemProxy()
		{
			if (!Dh.IK())
			{
				return;
			}

			StringTokenizer tokens = new StringTokenizer(Dh.II(), ";");
			string host = "";
			int port = -1;

			while (tokens.HasMoreTokens())
			{
				string entry = tokens.NextToken();
				int equalsAt = entry.IndexOf("="), colonAt = entry.IndexOf(":");
				if (equalsAt > -1 && colonAt > -1 && entry.StartsWith("socks="))
				{
					host = ByteArrayHelper.X(entry, equalsAt + 1, colonAt);
					port = Convert.ToInt32(ByteArrayHelper.KS(entry, colonAt + 1));
				}
			}

			if (host.Length > 0 && port > -1)
			{
				Firewall.SetHost(host);
				Firewall.SetPort(port);
				Firewall.SetProxyType(3);
			}
		}

		public bool IsDisconnected()
		{
			bool value = base.ChunkStart == 0;
			return value;
		}

		public bool IsConnecting()
		{
			bool value = base.ChunkStart == 1;
			return value;
		}

		public bool IsConnected2()
		{
			bool value = base.ChunkStart == 2;
			return value;
		}

		public bool IsDisconnecting()
		{
			bool value = base.ChunkStart == 3;
			return value;
		}

		/// <summary>
		/// The flag is always stored, but it reaches the transport only while connected;
		/// CompleteConnection applies it otherwise.
		/// </summary>
		public void SetEventsEnabled(bool value)
		{
			lock (SyncObject)
			{
				eventsEnabled = value;

				if (base.ChunkStart == 2)
				{
					Transport.SetAutoFlush(value);
				}
			}
		}

		public bool GetEventsEnabled()
		{
			bool value = eventsEnabled;
			return value;
		}

		public void SetBuffer(byte[] buffer)
		{
			lock (SyncObject)
			{
				bufferBytes = ByteArrayHelper.I(buffer);

				if (base.ChunkStart == 2)
				{
					Transport.SetSendBuffer(bufferBytes);
				}
			}
		}

		/// <summary>
		/// Events are switched off around the three changes and then set back to the value they had
		/// before the call.
		/// </summary>
		public void ConfigureLineMode(byte[] buffer, int maxLength, bool singleLine)
		{
			lock (SyncObject)
			{
				bool enabled = GetEventsEnabled();

				this.SetEventsEnabled(false);
				this.SetBuffer(buffer);
				SetMaxLineLength(maxLength);
				this.SetSingleLineMode(singleLine);
				this.SetEventsEnabled(enabled);
			}
		}

		public void DecodeText(byte[] data, int offset, int length)
		{
			this.SetBuffer(ByteArrayHelper.y(data, offset, length));
		}

		public byte[] GetBuffer()
		{
			byte[] buffer = bufferBytes;

			return buffer;
		}

		/// <summary>
		/// Setting state.IsAuthenticated makes each written chunk count toward bytesSent, which
		/// GetAvailable then reports; the file stream is always closed afterwards, and a failure to
		/// open it becomes error 303.
		/// </summary>
		public void SendFile(string fileName)
		{
			try
			{
				state.IsAuthenticated = true;
				bytesSent = 0;
				SendStreamCore((ByteStream) new FileStreamWrapper(fileName), true);
			}
			catch (IOException ex)
			{
				throw new SslChainException(303, "Could not open file: " + SslChainException.GetMessage(ex));
			}
		}

		/// <summary>
		/// Clears the counting flag so GetAvailable reports transport counts, and closes the stream
		/// only when CloseStreamAfterTransfer is set.
		/// </summary>
		public void SendStream(ByteStream stream)
		{
			state.IsAuthenticated = false;
			SendStreamCore(stream, CloseStreamAfterTransfer);
		}

		/// <summary>
		/// Reads the stream in chunks sized by the send buffer and writes each one under the lock
		/// in pieces of at most 65536 bytes. Read errors become code 305. The stream is closed when
		/// closeStream is set, even after a failure, and errors from that close are ignored.
		/// </summary>
		public void SendStreamCore(ByteStream stream, bool closeStream)
		{
			try
			{
				try
				{
					// Refused with 702 only when the transport is non-blocking and the position is
					// 0.
					if (!(Transport.IsBlocking() || GetPosition() != 0))
					{
						throw new SslChainException(702,
							"This operation cannot be performed in a non-blocking manner.");
					}

					bool timed = TimeoutCount > 0 && base.StartTicks == 0L;

					if (timed)
					{
						ResetPendingState();
					}

					try
					{
						byte[] chunk = new byte[this.GetOutBufferSize()];
						int count = -1;

						while ((count = stream.K(chunk, 0, chunk.Length)) > 0)
						{
							lock (SyncObject)
							{
								WriteChunkRange(chunk, 0, count, 1);

								if (state.IsAuthenticated)
								{
									bytesSent += count;
								}
							}
						}
					}
					finally
					{
						if (timed)
						{
							base.StartTicks = 0L;

							if (SynchronizeEvents)
							{
								PopMasterThread();
							}
						}
					}
				}
				catch (IOException ex)
				{
					throw new SslChainException(305, "Cannot read from stream: " + SslChainException.GetMessage(ex));
				}
			}
			finally
			{
				try
				{
					if (closeStream && stream != null)
					{
						stream.b();
					}
				}
				catch (IOException)
				{
				}
			}
		}

		public void SetInputStream(ByteStream stream)
		{
			inputStream = stream;
		}

		protected internal virtual void Shutdown()
		{
			try
			{
				Transition(false, false);
			}
			catch (SslChainException)
			{
			}
		}

		/// <summary>
		/// Null or empty data is ignored; anything else goes straight to Transport.SendUrgent
		/// without a state check.
		/// </summary>
		public void SetRawData(byte[] data)
		{
			if (data != null && data.Length > 0)
			{
				Transport.SendUrgent(data);
			}
		}

		public void SendBytes(byte[] data)
		{
			if (data != null && data.Length != 0)
			{
				WriteBytes(data, 0, data.Length);
			}
		}

		/// <summary>
		/// Null or zero-length data returns without checking the state; otherwise the control must
		/// be connected. The counting flag is cleared first so GetAvailable falls back to the
		/// transport's count.
		/// </summary>
		public virtual void WriteBytes(byte[] data, int offset, int length)
		{
			state.IsAuthenticated = false;

			if (data != null && length != 0)
			{
				lock (SyncObject)
				{
					if (base.ChunkStart != 2)
					{
						throw new SslChainException(ErrorNotConnected, "Action impossible while not connected.");
					}

					bool timed = TimeoutCount > 0 && base.StartTicks == 0L;

					if (timed)
					{
						ResetPendingState();
					}

					try
					{
						Transport.SendRange(data, offset, length);
					}
					finally
					{
						if (timed)
						{
							base.StartTicks = 0L;

							if (SynchronizeEvents)
							{
								PopMasterThread();
							}
						}
					}
				}
			}
		}

		internal void SendChunked(byte[] data, int flags, int chunkSize)
		{
			WriteChunks(data, 0, data.Length, flags, chunkSize);
		}

		/// <summary>
		/// Splits the range into pieces of at most chunkSize; for length 150000 and chunkSize 65536
		/// that is 65536, 65536 and 18928. The state is checked before each piece, so a disconnect
		/// midway throws after part of the data has gone.
		/// </summary>
		internal void WriteChunks(byte[] data, int offset, int length, int flags, int chunkSize)
		{
			lock (SyncObject)
			{
				while (length > 0)
				{
					if (base.ChunkStart != 2)
					{
						throw new SslChainException(ErrorNotConnected, "Action impossible while not connected.");
					}

					int count = length > chunkSize ? chunkSize : length;
					Transport.SendWithFlags(data, offset, count, flags);
					offset += count;
					length -= count;
				}
			}
		}

		internal void WriteAllChunks(byte[] data, int flags)
		{
			WriteChunks(data, 0, data.Length, flags, 65536);
		}

		internal void WriteChunkRange(byte[] data, int offset, int length, int flags)
		{
			WriteChunks(data, offset, length, flags, 65536);
		}

		/// <summary>
		/// Returns 0 unless connected; during SendFile it returns the bytes sent so far, otherwise
		/// the transport's transferred count.
		/// </summary>
		public int GetAvailable()
		{
			lock (SyncObject)
			{
				if (base.ChunkStart != 2)
				{
					return 0;
				}

				if (state.IsAuthenticated)
				{
					return bytesSent;
				}

				return Transport.GetTransferredCount();
			}
		}

		/// <summary>
		/// Updates the stored limit and the transport buffer size together under the lock.
		/// </summary>
		public void SetMaxLineLength(int value)
		{
			lock (SyncObject)
			{
				maxLineLength = value;
				Transport.SetBufferSize(value);
			}
		}

		public int GetMaxLineLength()
		{
			int value = maxLineLength;
			return value;
		}

		/// <summary>
		/// The setters below forward to differently named transport options (reuse address, linger,
		/// out-of-band inline, debug, keep-alive, buffer sizes); they take the lock while the
		/// getters read without it.
		/// </summary>
		public bool GetUseHttpPolicyFile()
		{
			bool value = Transport.GetReuseAddress();
			return value;
		}

		public void SetUseHttpPolicyFile(bool value)
		{
			lock (SyncObject)
			{
				Transport.SetReuseAddress(value);
			}
		}

		public void SetUseSocketPooling(bool value)
		{
			lock (SyncObject)
			{
				Transport.SetLingerEnabled(value);
			}
		}

		public bool GetMustUseThreadPool()
		{
			bool value = Transport.GetLingerEnabled();
			return value;
		}

		public void SetIgnoreResetErrors(bool value)
		{
			lock (SyncObject)
			{
				Transport.SetOutOfBandInline(value);
			}
		}

		public bool GetIgnoreResetErrors()
		{
			bool value = Transport.GetOutOfBandInline();
			return value;
		}

		public void SetTcpNoDelay(bool value)
		{
			lock (SyncObject)
			{
				Transport.SetDebug(value);
			}
		}

		public bool GetTcpNoDelay()
		{
			bool value = Transport.GetDebug();

			return value;
		}

		public void SetKeepAliveEnabled(bool value)
		{
			lock (SyncObject)
			{
				Transport.SetKeepAlive(value);
			}
		}

		public bool GetKeepAliveEnabled()
		{
			bool value = Transport.GetKeepAlive();
			return value;
		}

		public virtual void SetInBufferSize(int value)
		{
			lock (SyncObject)
			{
				Transport.SetReceiveBufferSize(value);
			}
		}

		public int GetInBufferSize()
		{
			int value = Transport.GetReceiveBufferSize();
			return value;
		}

		public virtual void SetOutBufferSize(int value)
		{
			lock (SyncObject)
			{
				Transport.SetSendBufferSize(value);
			}
		}

		public int GetOutBufferSize()
		{
			int value = Transport.GetSendBufferSize();
			return value;
		}

		/// <summary>
		/// Any positive position also switches the transport to blocking mode, which SendStreamCore
		/// needs.
		/// </summary>
		public override void SetPosition(int value)
		{
			base.SetPosition(value);
			Transport.SetBlocking(value > 0);
		}

		/// <summary>
		/// Sends an HTTP/1.0 CONNECT for the remote host and port, such as "CONNECT host:443
		/// HTTP/1.0", adds a Basic Proxy-Authorization header when an authorization string is set,
		/// then the extra firewall data, then a bare CR LF that ends the header block.
		/// </summary>
		private void SendTunnelRequest()
		{
			string request = string.Concat(new object[] { "CONNECT ", state.HostName, ":", base.ChunkLength, " HTTP/1.0\r\n" });
			string authorization = Firewall.GetAuthorization();
			if (authorization.Length > 0)
			{
				request = request + "Proxy-Authorization: Basic " + authorization + "\r\n";
			}

			Transport.Send(ByteArrayHelper.xE(request.ToString()));

			if (state.Buffer.Length > 0)
			{
				Transport.Send(state.Buffer);
			}

			Transport.Send(SessionBase.CrLfBytes);
		}

		/// <summary>
		/// While proxyResponse is null, pieces are gathered in EventQueue until the first complete
		/// line, which, without a trailing CR (13), becomes the status line. After that, only an
		/// empty line or one starting with CR, which ends the headers, triggers the status check;
		/// other header lines are ignored. Any failure, including a status line shorter than ten
		/// bytes, is reported as ErrorFirewall with the status text.
		/// </summary>
		private void HandleTunnelData(byte[] data, bool lineComplete)
		{
			if (proxyResponse == null)
			{
				if (lineComplete)
				{
					EventQueue.AppendRange(data, 0, data.Length);
					int length = EventQueue.GetLength();
					if (EventQueue.ByteAt(length - 1) == 13)
					{
						length--;
					}
					proxyResponse = EventQueue.Slice(0, length);
				}
				else
				{
					EventQueue.StoreOrAppend(data);
				}
			}
			else if (lineComplete && (data.Length == 0 || data[0] == 13))
			{
				try
				{
					// proxyResponse holds the status line, for example "HTTP/1.0 200 Connection
					// established". Index 9 is the first digit of the status code (after the 9
					// characters "HTTP/1.0 "). Byte 50 is ASCII '2'; any other digit is an error.
					if (proxyResponse[9] == 50)
					{
						OnFirewallComplete();
					}
					else
					{
						throw new SslChainException(ErrorFirewall,
							"Firewall error. " + ByteArrayHelper.xc(proxyResponse) + ".");
					}
				}
				catch (Exception)
				{
					throw new SslChainException(ErrorFirewall,
						"Firewall error. " + ByteArrayHelper.xc(proxyResponse) + ".");
				}
			}
		}

		/// <summary>
		/// Proxy type 4 uses NTLM; type 5, the only other value that reaches this path, uses
		/// Negotiate.
		/// </summary>
		private string GetAuthScheme()
		{
			string scheme = Firewall.GetProxyType() == 4 ? "NTLM" : "Negotiate";
			return scheme;
		}

		/// <summary>
		/// The authentication helper is created on first use with UseSystemSspi; a null token
		/// yields an empty string, and line breaks are removed from the encoded result so it fits
		/// on one header line. Any error is wrapped in an SslChainException with code 0.
		/// </summary>
		internal string GetAuthToken(string scheme, string user, string password, string target, string challenge)
		{
			if (state.Transport == null)
			{
				state.Transport = new global::Transport(false, UseSystemSspi);
			}

			try
			{
				byte[] input = ByteArrayHelper.xK(ByteArrayHelper.xR(challenge));
				byte[] token = state.Transport.g(scheme, user, DomainName, password, target, input);

				if (token == null)
				{
					return "";
				}

				string encoded = ByteArrayHelper.xL(ByteArrayHelper.xt(token));
				return encoded.Replace("\r\n", "");
			}
			catch (Exception ex)
			{
				throw new SslChainException(0, SslChainException.GetMessage(ex));
			}
		}

		/// <summary>
		/// Returns an empty string when GetAuthToken has not yet created the authentication helper.
		/// </summary>
		internal string ProcessAuthChallenge(string challenge, int flags, bool[] done)
		{
			if (state.Transport == null)
			{
				return "";
			}

			try
			{
				byte[] input = ByteArrayHelper.xK(ByteArrayHelper.xR(challenge));
				byte[] output = state.Transport.t(input, flags, done);
				return ByteArrayHelper.xL(ByteArrayHelper.xt(output));
			}
			catch (Exception ex)
			{
				throw new SslChainException(0, SslChainException.GetMessage(ex));
			}
		}

		internal string WrapAuthMessage(byte[] data, int offset, bool final)
		{
			if (state.Transport == null)
			{
				return "";
			}

			try
			{
				byte[] output = state.Transport.x(data, offset, final);
				string encoded = ByteArrayHelper.xL(ByteArrayHelper.xt(output));
				return encoded.Replace("\r\n", "");
			}
			catch (Exception ex)
			{
				throw new SslChainException(0, SslChainException.GetMessage(ex));
			}
		}

		/// <summary>
		/// Processes the challenge, then wraps the message text behind four leading bytes whose
		/// first is 1 and the rest 0; without an authentication helper it returns an empty string.
		/// </summary>
		internal string BuildAuthResponse(string challenge, string message)
		{
			if (state.Transport == null)
			{
				return "";
			}

			bool[] done = new bool[1];
			ProcessAuthChallenge(challenge, 0, done);
			byte[] text = ByteArrayHelper.xE(message);
			byte[] wrapped = new byte[4 + text.Length];
			wrapped[0] = 1;
			ArrayUtil.p(text, 0, wrapped, 4, text.Length);
			return WrapAuthMessage(wrapped, 0, true);
		}

		/// <summary>
		/// Sends the first CONNECT with a token built from an empty challenge and a keep-alive
		/// header, followed by any extra firewall data, then sets step 1 so HandleAuthTunnelData
		/// expects the status line.
		/// </summary>
		private void SendAuthTunnelRequest()
		{
			string token = GetAuthToken(GetAuthScheme(), Firewall.GetRuntimeName(), Firewall.GetPassword(), GetRemoteHost(), "");
			string request = string.Concat(new object[]
			{
				"CONNECT ", state.HostName, ":", base.ChunkLength,
				" HTTP/1.0\r\nProxy-Authorization: ", GetAuthScheme(),
				" ", token, "\r\nProxy-Connection: Keep-Alive\r\n\r\n"
			});

			Transport.Send(ByteArrayHelper.xE(request));

			if (state.Buffer.Length > 0)
			{
				Transport.Send(state.Buffer);
			}

			state.BufferSize = 1;
		}

		/// <summary>
		/// Runs the authenticated tunnel as steps in state.BufferSize: 1 reads the first status
		/// line, which must be 401 or 407; 2 reads headers; 3 consumes the body and resends CONNECT
		/// with the answer to the challenge; 4 reads the second status line, which must be 2xx; 5
		/// skips headers until the blank line that completes the tunnel. Partial lines only
		/// accumulate until a whole line arrives.
		/// </summary>
		private void HandleAuthTunnelData(byte[] data, bool lineComplete)
		{
			lineBuffer.StoreOrAppend(data);

			if (!lineComplete)
			{
				return;
			}

			string line;
			int firstSpace;
			int secondSpace;
			string status;
			string reason;

			switch (state.BufferSize)
			{
			case 1:
				line = lineBuffer.GetText();
				firstSpace = line.IndexOf(' ');
				secondSpace = line.IndexOf(' ', firstSpace + 1);
				// For the line "HTTP/1.0 407 Proxy Authentication Required" the spaces are at 8
				// and 12, so the status is taken from between them and the reason from index 13
				// on.
				status = TextCodec.Slice(line, firstSpace + 1, secondSpace);
				reason = TextCodec.SubstringFrom(line, secondSpace + 1);
				int code = Convert.ToInt32(status);
				if (!(code == 401 || code == 407))
				{
					Transition(false, false);
					this.OnStatus(ErrorFirewall, line);
					throw new SslChainException(ErrorFirewall,
						string.Concat(new object[] { "Firewall error: ", code, " ", reason }));
				}
				lineBuffer.Reset();
				// -1 marks that no Content-Length has been seen yet.
				base.QueueCount = -1;
				state.BufferSize = 2;
				return;
			case 2:
				line = lineBuffer.GetText();
				string name = IndexOfCharFrom.W(line);
				string value = IndexOfCharFrom.D(line);
				if (TextCodec.EqualsIgnoreCase(name, "Content-Length"))
				{
					base.QueueCount = Convert.ToInt32(value);
					contentBytesRead = 0;
				}
				else if (TextCodec.EqualsIgnoreCase(name, "Proxy-Authenticate"))
				{
					string scheme = GetAuthScheme();

					// The challenge is whatever follows the scheme and one space; for "Negotiate
					// abc" it is the text from index 10, "abc". A value no longer than the scheme
					// plus one leaves EventQueue as it was.
					if (value.Length > scheme.Length + 1)
					{
						EventQueue.StoreText(TextCodec.SubstringFrom(value, scheme.Length + 1));
					}
				}

				// An empty line ends the headers; with a Content-Length of 0 the body step runs at
				// once instead of waiting for more data.
				if (data.Length == 0)
				{
					state.BufferSize = 3;
					if (base.QueueCount == 0)
					{
						goto case 3;
					}
				}

				lineBuffer.Reset();
				return;
			case 3:
				// Adds two for the line ending the transport stripped; with Content-Length 10 a
				// single 8-byte body line brings the count to 10, which is enough.
				contentBytesRead += data.Length + 2;
				lineBuffer.Reset();
				// Once the whole 407/401 body is consumed, the CONNECT is sent again carrying a
				// token computed from the challenge stored in EventQueue. A Content-Length of 0
				// matches at once, at the end of the headers.
				if (contentBytesRead >= base.QueueCount)
				{
					string token = GetAuthToken(GetAuthScheme(), Firewall.GetRuntimeName(), Firewall.GetPassword(), GetRemoteHost(), EventQueue.GetText());
					string request = string.Concat(new object[]
					{
						"CONNECT ", GetRemoteHost(), ":", GetRemotePort(),
						" HTTP/1.0\r\nProxy-Authorization: ", GetAuthScheme(),
						" ", token, "\r\nProxy-Connection: Keep-Alive\r\n\r\n"
					});

					Transport.Send(ByteArrayHelper.xE(request));

					base.QueueCount = contentBytesRead = 0;
					state.BufferSize = 4;
				}

				return;
			case 4:
				line = lineBuffer.GetText();
				firstSpace = line.IndexOf(' ');
				secondSpace = line.IndexOf(" ", firstSpace + 1);
				status = TextCodec.Slice(line, firstSpace + 1, secondSpace);
				reason = TextCodec.SubstringFrom(line, secondSpace + 1);
				// Only the first digit is checked, so any 2xx status is accepted; anything else
				// closes the connection and reports the stored challenge text through OnStatus
				// before throwing.
				if (status[0] != '2')
				{
					Transition(false, false);
					this.OnStatus(ErrorFirewall, EventQueue.GetText());
					throw new SslChainException(ErrorFirewall, "Firewall error: " + status + " " + reason);
				}
				lineBuffer.Reset();
				state.BufferSize = 5;
				return;
			// Step 5 falls out of the switch, where each header line is dropped and the blank line
			// that ends the headers completes the connection.
			case 5:
				break;
			default:
				return;
			}

			lineBuffer.Reset();

			if (data.Length == 0)
			{
				OnFirewallComplete();
			}
		}

		/// <summary>
		/// SOCKS4 carries only an IPv4 address, so a host name is first resolved, and a failure to
		/// resolve becomes ErrorFirewall, which SendSocks4aRequest catches. The request is version
		/// 4, command 1 (connect), the port high byte first, four address bytes, the user id and a
		/// closing zero; port 1080 gives bytes 4 and 56.
		/// </summary>
		private void SendSocks4Request()
		{
			byte[] address = EncodeAddress(state.HostName);

			if (address[0] != 1)
			{
				try
				{
					state.HostName = SystemHelpers2.ResolveAddressString(state.HostName, GetUseIPv6());
					address = EncodeAddress(state.HostName);
				}
				catch (Exception)
				{
					throw new SslChainException(ErrorFirewall, "Firewall error. Only resolved ip addresses are accepted.");
				}
			}

			byte[] user = ByteArrayHelper.xE(Firewall.GetRuntimeName());
			byte[] request = new byte[user.Length + 9];

			request[0] = 4;
			request[1] = 1;
			request[2] = (byte) (base.ChunkLength >> 8);
			request[3] = (byte) (base.ChunkLength & 255);
			ArrayUtil.p(address, 1, request, 4, 4);
			ArrayUtil.p(user, 0, request, 8, user.Length);
			request[request.Length - 1] = 0;

			Transport.Send(request);
		}

		private void HandleSocks4Data(byte[] data, bool lineComplete)
		{
			// Per SOCKS4, reply code 90 in the second byte means the request was granted.
			if (data[1] == 90)
			{
				OnFirewallComplete();
				return;
			}

			string message;

			try
			{
				// Codes 91 to 93 map to the table; any other code throws inside the try and is
				// reported as "<not known>".
				message = data[1] + ": " + socks4Errors[data[1] - 90];
			}
			catch (Exception)
			{
				message = data[1] + ": <not known>";
			}

			throw new SslChainException(ErrorFirewall, "Firewall error. " + message + ".");
		}

		private void SendSocks4aRequest()
		{
			try
			{
				this.SendSocks4Request();
			}
			catch (SslChainException ex)
			{
				if (ex.GetCode() == ErrorFirewall)
				{
					byte[] user = ByteArrayHelper.xE(Firewall.GetRuntimeName());

					byte[] address = EncodeAddress(state.HostName);
					int length = address.Length;

					byte[] request = new byte[8 + user.Length + 1 + (length - 2) + 1];

					request[0] = 4;
					request[1] = 1;
					request[2] = (byte) (base.ChunkLength >> 8);
					request[3] = (byte) (base.ChunkLength & 255);
					request[4] = request[5] = request[6] = 0;
					request[7] = 1;
					ArrayUtil.p(user, 0, request, 8, user.Length);
					request[8 + user.Length] = 0;
					ArrayUtil.p(address, 2, request, 9 + user.Length, length - 2);
					request[request.Length - 1] = 0;

					Transport.Send(request);
				}
				else
				{
					throw ex;
				}
			}
		}

		/// <summary>
		/// Per SOCKS5, version 5 offering two methods: 0 (no authentication) and 2 (user name and
		/// password).
		/// </summary>
		private void SendSocks5Greeting()
		{
			byte[] request = new byte[4];

			request[0] = 5;
			request[1] = 2;
			request[2] = 0;
			request[3] = 2;

			Transport.Send(request);
		}

		/// <summary>
		/// User name and password sub-negotiation: version 1, then each length in one byte followed
		/// by its bytes, so lengths above 255 wrap.
		/// </summary>
		private void SendSocks5Credentials()
		{
			byte[] user = ByteArrayHelper.xE(Firewall.GetRuntimeName());

			byte[] password = ByteArrayHelper.xE(Firewall.GetPassword());
			byte[] request = new byte[3 + user.Length + password.Length];

			request[0] = 1;
			request[1] = (byte) user.Length;
			ArrayUtil.p(user, 0, request, 2, user.Length);
			request[2 + user.Length] = (byte) password.Length;
			ArrayUtil.p(password, 0, request, 3 + user.Length, password.Length);

			Transport.Send(request);
		}

		private byte[] EncodeAddress(string host)
		{
			StringTokenizer parts = new StringTokenizer(host, ".");

			byte[] address = new byte[5];
			address[0] = 1;
			int index = 1;

			while (parts.HasMoreTokens())
			{
				try
				{
					if (index > 4)
					{
						index = 6;
						break;
					}

					address[index++] = (byte) Convert.ToInt32(parts.NextToken());
				}
				catch (FormatException)
				{
					index = 6;
				}
			}

			if (index == 1 || index == 6)
			{
				byte length = (byte) host.Length;
				address = new byte[length + 2];
				address[0] = 3;
				address[1] = length;
				ArrayUtil.p(ByteArrayHelper.xE(host), 0, address, 2, length);
			}

			return address;
		}

		/// <summary>
		/// LastMessage is set to null so a CONNECT reply completes without parsing the bound
		/// address, and the transport first reads the 5-byte reply header. In BIND mode the local
		/// and remote values are cleared so HandleSocks5Address can fill them from the two replies.
		/// </summary>
		private void SendSocks5Command()
		{
			base.LastMessage = null;

			Transport.SetBufferSize(5);

			if (state.IsSecure)
			{
				LocalHostValue = "";
				LocalPortValue = 0;
				state.HostName = "";
				base.ChunkLength = 0;

				this.SendSocks5Bind();
			}
			else
			{
				SendSocks5Connect();
			}
		}

		/// <summary>
		/// Version 5, command 1 (connect), a reserved zero, the encoded address and the port high
		/// byte first.
		/// </summary>
		private void SendSocks5Connect()
		{
			byte[] address = EncodeAddress(state.HostName);
			int length = address.Length;

			byte[] request = new byte[length + 5];

			request[0] = 5;
			request[1] = 1;
			request[2] = 0;
			ArrayUtil.p(address, 0, request, 3, length);
			request[3 + length] = (byte) (base.ChunkLength >> 8);
			request[4 + length] = (byte) (base.ChunkLength & 255);

			Transport.Send(request);
		}

		/// <summary>
		/// Command 2 (bind) with an empty domain name and port 0.
		/// </summary>
		private void SendSocks5Bind()
		{
			byte[] address = EncodeAddress("");
			int length = address.Length;

			byte[] request = new byte[length + 5];

			request[0] = 5;
			request[1] = 2;
			request[2] = 0;
			ArrayUtil.p(address, 0, request, 3, length);
			request[3 + length] = 0;
			request[4 + length] = 0;

			Transport.Send(request);
		}

		/// <summary>
		/// Gets the address type and the first address byte from the reply header, then sets how
		/// many bytes remain: three octets plus the port for IPv4 (5), the name plus the port for a
		/// domain (length + 2), or 15 bytes plus the port for IPv6 (17). The prefix keeps the byte
		/// already read and is stored only in BIND mode, so a CONNECT reply leaves LastMessage
		/// null.
		/// </summary>
		private void HandleSocks5Reply(byte addressType, byte first)
		{
			int remaining;
			string prefix;

			switch (addressType)
			{
			case 1:
				prefix = (first & 255) + ".";
				remaining = 5;
				break;
			case 3:
				prefix = "";
				remaining = (byte) (first + 2);
				break;
			case 4:
				prefix = ByteArrayHelper.xO(first) + ":";
				remaining = 17;
				break;
			default:
				throw new SslChainException(ErrorFirewall,
					"Firewall error. " + ByteArrayHelper.xq(proxyResponse) + ".");
			}

			if (state.IsSecure)
			{
				base.LastMessage = prefix;
			}

			state.BufferSize = 4;
			Transport.SetBufferSize(remaining);
		}

		/// <summary>
		/// A null LastMessage means a CONNECT reply, which completes at once. Otherwise the bound
		/// address is rebuilt from the prefix and the remaining bytes and the port read high byte
		/// first. The first BIND reply, while LocalHostValue is empty, gives the proxy's listening
		/// address and waits at step 3 for a second reply, which names the connecting peer and
		/// completes.
		/// </summary>
		private void HandleSocks5Address(byte[] data)
		{
			int port, index;

			if (base.LastMessage == null)
			{
				OnFirewallComplete();
				return;
			}

			try
			{
				if (base.LastMessage.EndsWith("."))
				{
					index = 3;
					base.LastMessage = string.Concat(new object[]
					{
						base.LastMessage, data[0] & 255, ".", data[1] & 255, ".", data[2] & 255
					});
				}
				else if (base.LastMessage.Length == 0)
				{
					index = data.Length - 2;
					base.LastMessage = ByteArrayHelper.Z(data, 0, index);
				}
				else
				{
					index = 0;
					while (index < 15)
					{
						base.LastMessage = base.LastMessage + ByteArrayHelper.xO(data[index]);
						if (index < 14)
						{
							base.LastMessage = base.LastMessage + ":";
						}
						index++;
					}
				}

				port = ((data[index] & 255) << 8) | (data[index + 1] & 255);
			}
			catch (Exception)
			{
				throw new SslChainException(ErrorFirewall, "Firewall error. " + ByteArrayHelper.xq(proxyResponse) + ".");
			}

			if (LocalHostValue.Length == 0)
			{
				LocalHostValue = base.LastMessage;
				LocalPortValue = port;
				state.BufferSize = 3;
			}
			else
			{
				state.HostName = base.LastMessage;
				base.ChunkLength = port;
				OnFirewallComplete();
			}

			base.LastMessage = null;
		}

		/// <summary>
		/// Steps in state.BufferSize: 1 is the method choice, 2 the credentials result, 3 the
		/// command reply header, 4 the rest of the bound address.
		/// </summary>
		private void HandleSocks5Data(byte[] data, bool lineComplete)
		{
			string message;

			switch (state.BufferSize)
			{
			case 1:
				if (data[1] == 2)
				{
					state.BufferSize = 2;
					SendSocks5Credentials();
				}
				else if (data[1] == 0)
				{
					// taking the userless auth approach
					state.BufferSize = 3;
					this.SendSocks5Command();
				}
				else if (data[1] == 255)
				{
					// Per SOCKS5, 255 means none of the offered methods was acceptable.
					state.BufferSize = 0;
					throw new SslChainException(ErrorFirewall,
						"Firewall error. Authentication method not accepted by server.");
				}
				else
				{
					throw new SslChainException(ErrorFirewall,
						"Firewall error. Authentication method not accepted by server.");
				}

				break;
			case 2:
				if (data[1] == 0)
				{
					state.BufferSize = 3;
					this.SendSocks5Command();
				}
				else
				{
					throw new SslChainException(ErrorFirewall,
						"Firewall error. User " + Firewall.GetRuntimeName() + " not accepted.");
				}

				break;
			case 3:
				// A reply code other than 0 is looked up in socks5Errors; codes above 8 throw
				// inside the try and are reported as "Unassigned".
				if (data[1] == 0)
				{
					HandleSocks5Reply(data[3], data[4]);
				}
				else
				{
					try
					{
						message = data[1] + ": " + socks5Errors[(int) data[1]];
					}
					catch (Exception)
					{
						message = data[1] + ": Unassigned";
					}

					throw new SslChainException(ErrorFirewall,
						"Firewall error." + message + ".");
				}

				break;
			case 4:
				this.HandleSocks5Address(data);
				break;
			}
		}

		/// <summary>
		/// Restores the line settings that the proxy handshakes overrode.
		/// </summary>
		private void ApplyLineSettings()
		{
			Transport.SetSendBuffer(bufferBytes);
			Transport.SetBufferSize(maxLineLength);
			Transport.SetUseDirectBuffers(state.IsConnected);
		}

		/// <summary>
		/// A non-null error reports a failed connect. Otherwise the record file is opened and
		/// either the connection completes at once (no proxy) or the proxy handshake starts, with
		/// the transport set up for its replies: fixed 8-byte reads for SOCKS4 and 4a, 2-byte reads
		/// for the SOCKS5 method reply. On failure a blocking connect is returned to state 0 so the
		/// wait loop in Transition ends, and the transport is closed.
		/// </summary>
		internal void HandleConnectResult(SslChainException error)
		{
			if (error != null)
			{
				LogStatus("Remote host disconnected.", error);
				RecordException(error);
				NotifyConnected(error);
				return;
			}

			this.OpenRecordFile();

			try
			{
				if (!(Firewall != null && Firewall.GetProxyType() != 0))
				{
					OnFirewallComplete();
				}
				else
				{
					Transport.SetUseDirectBuffers(false);
					int proxyType = Firewall.GetProxyType();

					switch (proxyType)
					{
					case 1:
						// The HTTP tunnel uses LfBytes as the transport setting while reading the
						// proxy's lines.
						Transport.SetSendBuffer(SessionBase.LfBytes);
						EventQueue.Reset();
						proxyResponse = null;
						this.SendTunnelRequest();
						break;
					case 4:
					case 5:
						Transport.SetUseDirectBuffers(true);
						EventQueue.Reset();
						proxyResponse = null;
						SendAuthTunnelRequest();
						break;
					case 2:
						Transport.SetSendBuffer(SessionBase.EmptyBytes);
						Transport.SetBufferSize(8);
						this.SendSocks4Request();
						break;
					case 6:
						Transport.SetSendBuffer(SessionBase.EmptyBytes);
						Transport.SetBufferSize(8);
						SendSocks4aRequest();
						break;
					case 3:
						state.BufferSize = 1;
						Transport.SetSendBuffer(SessionBase.EmptyBytes);
						Transport.SetBufferSize(2);
						this.SendSocks5Greeting();
						break;
					}
				}
			}
			catch (SslChainException ex)
			{
				RecordException(ex);

				if (base.ChunkEnd == 1)
				{
					base.ChunkStart = 0;
				}

				try
				{
					Transport.Open(false, false);
				}
				catch (SslChainException)
				{
				}
			}
		}

		/// <summary>
		/// Data is dropped once an error is pending. While connected it either completes the line
		/// ReadLineInternal waits for, which then disables events, or goes to the input stream, and
		/// it is always passed to RaiseDataEvent. Before that, it feeds the proxy handshake; errors
		/// there close the transport as in HandleConnectResult.
		/// </summary>
		internal void OnDataIn(byte[] data, bool lineComplete)
		{
			if (PendingError != null)
			{
				return;
			}

			if (base.ChunkStart == 2)
			{
				if (incomingLine == null)
				{
					lineBuffer.StoreOrAppend(data);

					if (lineComplete)
					{
						incomingLine = lineBuffer.GetChars();
						lineBuffer.Reset();
						this.SetEventsEnabled(false);
					}
				}
				else
				{
					try
					{
						if (inputStream != null)
						{
							inputStream.eC(data);
						}
					}
					catch (Exception ex)
					{
						RecordException(ex);
					}
				}

				RaiseDataEvent(data, lineComplete);
			}
			else
			{
				try
				{
					if (!(Firewall != null && Firewall.GetProxyType() != 0))
					{
						// Without a proxy, data arriving before the connection is reported is
						// held: the loop repeats while the transport's sync object is unchanged
						// and no disconnect has begun, and once the state reaches 2 the data goes
						// through the connected branch.
						object syncObject = Transport.GetSyncObject();

						while (syncObject == (object) Transport.GetSyncObject() && !(base.ChunkStart == 3))
						{
							SystemHelpers2.CheckValue(SyncObject, 100);

							if (base.ChunkStart == 2)
							{
								OnDataIn(data, lineComplete);
								break;
							}
						}
					}
					else
					{
						switch (Firewall.GetProxyType())
						{
						case 1:
							HandleTunnelData(data, lineComplete);
							break;
						case 4:
						case 5:
							HandleAuthTunnelData(data, lineComplete);
							break;
						case 2:
						case 6:
							HandleSocks4Data(data, lineComplete);
							break;
						case 3:
							HandleSocks5Data(data, lineComplete);
							break;
						}
					}
				}
				catch (SslChainException ex)
				{
					RecordException(ex);

					if (base.ChunkEnd == 1)
					{
						base.ChunkStart = 0;
					}

					try
					{
						Transport.Open(false, false);
					}
					catch (SslChainException)
					{
					}
				}
			}
		}

		/// <summary>
		/// A failure while connecting is reported as a failed connect, with the pending error or
		/// 32000 "Could not establish connection."; in states 2 and 3 it is reported as a
		/// disconnect; in state 0 nothing is raised.
		/// </summary>
		internal void OnConnectFailed(SslChainException error)
		{
			if (error != null)
			{
				RecordException(error);
			}

			this.CloseRecordFile();
			sslStage = 0;

			if (base.ChunkStart == 1)
			{
				NotifyConnected(PendingError == null ? new SslChainException(ErrorConnectionClosed, "Could not establish connection.") : PendingError);
			}
			else if (base.ChunkStart != 0)
			{
				NotifyDisconnected(PendingError);
			}

			if (Firewall != null)
			{
				Firewall.SetConnected(false);
			}
		}

		internal void OnDisconnectError(SslChainException error)
		{
			if (base.ChunkStart == 2)
			{
				this.ReportError(error);
			}
		}

		/// <summary>
		/// In implicit SSL mode (QueueLimit 1) the connected event waits for the handshake to
		/// finish (sslStage 3) instead of the plain connected state.
		/// </summary>
		internal void CheckPendingSend()
		{
			bool ready = base.ChunkStart == 2;

			if (base.QueueLimit == 1)
			{
				ready = sslStage == 3;
			}

			if (ready)
			{
				RaiseConnectedEvent();
			}
		}

		/// <summary>
		/// Uses SecureChannel when platform security is available and Dp otherwise, configures it
		/// from the SSL settings and attaches it to the transport. With a positive timeout it waits
		/// until the handshake finishes or the state changes, and throws if the connection dropped
		/// to 0; with 0 it returns at once and the handshake completes through the SSL callbacks.
		/// It returns true whenever it does not throw.
		/// </summary>
		private bool NegotiateSsl(int timeout)
		{
			lock (SyncObject)
			{
				object processor = null;

				if (!HasNoSecurityProvider())
				{
					processor = new SecureChannel(IsDraining, base.IsStopping, GetSslCipherStrength(), GetSslProvider(), GetSslSecurityFlags(), state.IsClosed, certChainFlags);
				}
				else
				{
					processor = new Dp(IsDraining);
				}

				IStreamProcessor handler = (IStreamProcessor) processor;
				handler.SetLogger(this);
				handler.SetCertificate(SslCert);
				handler.SetVerifyPeer(SupportsSslClientAuth());
				handler.SetContextHandle(QueueOwner);
				handler.SetEventSink(sslSessionCache);
				handler.SetProtocols(sslProtocols);
				handler.SetHostName(IsDraining ? GetRemoteHost() : GetLocalHost());
				handler.SetReuseSession(state.IsClosed);
				handler.SetTarget(sslCipherSuites);
				Transport.AttachHandler(handler);

				try
				{
					if (!Transport.IsStateReady())
					{
						Transport.Open(true, true);
					}
				}
				catch (Exception ex)
				{
					throw new SslChainException(ex);
				}

				if (timeout > 0)
				{
					// With timeout 20 the deadline is 20000 ms ahead, and each wait is given the
					// time still left.
					long deadline = ArrayUtil.m() + timeout * SocksTimeoutMs;
					int startState = base.ChunkStart;

					while (sslStage != 3 && base.ChunkStart == startState)
					{
						WaitFor((int) (deadline - ArrayUtil.m()));
					}

					if (base.ChunkStart == 0)
					{
						throw new SslChainException(ErrorConnectionClosed, "Remote host disconnected during SSL negotiation.");
					}
				}

				return true;
			}
		}

		private void OnFirewallComplete()
		{
			if (!(Firewall == null || Firewall.GetProxyType() == 0))
			{
				LogStatus("Firewall connection complete.", null);
			}

			LogStatus("Remote host connection complete.", null);
			CompleteConnection();
		}

		/// <summary>
		/// Stops events, then acts on waitMode: 3 connects without SSL, 1 negotiates at once, and 2
		/// negotiates only at sslStage 2, moving from stage 1 to 2 and returning to wait for more
		/// data. When ready, the line settings are restored, the connection is reported and the
		/// event flag is reapplied. An SSL failure is reported as a failed connect and closes the
		/// transport.
		/// </summary>
		private void CompleteConnection()
		{
			try
			{
				Transport.SetAutoFlush(false);
				bool ready = true;

				switch (waitMode)
				{
				case 3:
					break;

				case 1:
					ready = NegotiateSsl(base.StartTicks != 0L ? TimeoutCount : 20);
					break;

				case 2:
					switch (sslStage)
					{
					case 1:
						sslStage = 2;
						Transport.SetSendBuffer(SessionBase.CrLfBytes);
						Transport.SetAutoFlush(true);
						return;

					case 2:
						ready = NegotiateSsl(base.StartTicks != 0L ? TimeoutCount : 20);
						break;
					}

					break;
				}

				if (ready)
				{
					ApplyLineSettings();
					NotifyConnected(null);
					Transport.SetAutoFlush(eventsEnabled);
					SystemHelpers2.ValidateObject(SyncObject);
				}
			}
			catch (SslChainException ex)
			{
				RecordException(ex);
				NotifyConnected(ex);
				try
				{
					Transport.Open(false, false);
				}
				catch (SslChainException)
				{
				}
			}
		}

		/// <summary>
		/// Called after a callback was queued from another thread; waits in 20 ms steps until the
		/// queue is idle or an error is pending.
		/// </summary>
		internal void PumpEvents()
		{
			SystemHelpers2.ValidateObject(SyncObject);

			while (PendingError == null && !state.Credentials.IsIdle())
			{
				WaitFor(20);
			}
		}

		/// <summary>
		/// Stops the worker and closes under the lock, ignoring errors from the close.
		/// </summary>
		public override void Interrupt()
		{
			lock (SyncObject)
			{
				this.InterruptWorker();
				try
				{
					Transition(false, false);
				}
				catch (SslChainException)
				{
				}
			}
		}

		internal void ForwardLogMessage(string message)
		{
			SetHeaderLines(message);
		}

		/// <summary>
		/// Called off the master thread, the text is queued and pumped; on the master thread, or
		/// when there is none, it goes to state.Settings if set. TryValidate, OnSslComplete,
		/// OnSslError, NotifyConnected and NotifyDisconnected use the same split.
		/// </summary>
		public virtual void SetHeaderLines(string text)
		{
			bool onMasterThread = MasterThread == null || SystemHelpers2.GetCurrentThread() == MasterThread;

			if (!onMasterThread)
			{
				state.Credentials.QueuePath(text);
				PumpEvents();
			}
			else if (state.Settings != null)
			{
				state.Settings.SetHeaderLines(text);
			}
		}

		internal void ValidateServerCertificate(byte[] certificate, string subject, string issuer, string status, bool[] accept)
		{
			TryValidate(certificate, subject, issuer, status, accept);
		}

		/// <summary>
		/// accept[0] is both input and result. AcceptAnyServerCert sets it to true; otherwise, with
		/// an expected certificate whose bytes are non-empty and an answer not already true, a
		/// match with anyCertificateMarker sets it to true and any other value takes the result of
		/// ByteArrayHelper.A over the expected and received bytes. The listener is asked last and
		/// can still change the answer.
		/// </summary>
		public virtual void TryValidate(byte[] certificate, string subject, string issuer, string status, bool[] accept)
		{
			bool onMasterThread = MasterThread == null || SystemHelpers2.GetCurrentThread() == MasterThread;

			if (!onMasterThread)
			{
				state.Credentials.QueueBuild(certificate, subject, issuer, status, accept);
				PumpEvents();
			}
			else
			{
				X509Certificate3 expected = GetSslCertificate();

				if (state.IsReady)
				{
					accept[0] = true;
				}
				else if (expected != null)
				{
					byte[] expectedBytes = expected.GetDerBytes();

					if (!(accept[0] || expectedBytes.Length <= 0))
					{
						if (ByteArrayHelper.l(expectedBytes, anyCertificateMarker))
						{
							accept[0] = true;
						}
						else
						{
							accept[0] = ByteArrayHelper.A(expectedBytes, certificate);
						}
					}
				}

				remoteCertificate = new X509Certificate3(certificate);

				if (state.Settings != null)
				{
					state.Settings.TryValidate(certificate, subject, issuer, status, accept);
				}
			}
		}

		/// <summary>
		/// On success the handler's context handle is kept in QueueOwner, which NegotiateSsl passes
		/// to the next handler; on failure the connection is closed. NotifyConnected runs when the
		/// state is 2 or an error occurred, and sslStage 3 ends the wait in NegotiateSsl.
		/// </summary>
		internal void OnSslComplete(SslChainException error)
		{
			bool onMasterThread = MasterThread == null || SystemHelpers2.GetCurrentThread() == MasterThread;

			if (!onMasterThread)
			{
				state.Credentials.QueueClose(error);
				PumpEvents();
			}
			else
			{
				if (error == null)
				{
					LogStatus("SSL handshake complete.", PendingError);
					QueueOwner = Transport.GetStringValue().GetContextHandle();
				}
				else
				{
					RecordException(error);
					LogStatus("SSL connection broken.", PendingError);
					try
					{
						Transition(false, false);
					}
					catch (SslChainException)
					{
					}
				}

				if (!(base.ChunkStart != 2 && error == null))
				{
					NotifyConnected(error);
				}

				sslStage = 3;
			}
		}

		internal void ResetSslStage()
		{
			sslStage = 0;
		}

		internal void OnSslError(SslChainException error, object context, object data)
		{
			bool onMasterThread = MasterThread == null || SystemHelpers2.GetCurrentThread() == MasterThread;

			if (!onMasterThread)
			{
				state.Credentials.QueueJoin(error, context, data);
				PumpEvents();
			}
			else
			{
				if (error != null)
				{
					RecordException(error);
					LogStatus("SSL connection broken.", PendingError);
				}
				else
				{
					LogStatus("SSL handshake complete.", PendingError);
				}

				this.FinishSsl(error, context, data, false);
			}
		}

		/// <summary>
		/// Unlike OnSslError, this runs on the calling thread without queueing.
		/// </summary>
		internal void OnSslSucceeded(SslChainException error, object context, object data)
		{
			if (error != null)
			{
				RecordException(error);
				LogStatus("SSL connection broken.", PendingError);
			}
			else
			{
				LogStatus("SSL handshake complete.", PendingError);
			}

			this.FinishSsl(error, context, data, true);
		}

		/// <summary>
		/// With no pending error, data held back during the handshake is flushed; otherwise the
		/// connection is closed, ignoring close errors. The connected report and the final stage
		/// follow the same rule as in OnSslComplete.
		/// </summary>
		internal void FinishSsl(SslChainException error, object context, object data, bool succeeded)
		{
			if (PendingError == null)
			{
				Transport.sendPending = true;
				Transport.FlushSend();
			}
			else
			{
				try
				{
					Transition(false, false);
				}
				catch (SslChainException)
				{
				}
			}

			if (!(base.ChunkStart != 2 && error == null))
			{
				NotifyConnected(error);
			}

			sslStage = 3;
		}

		/// <summary>
		/// Status is queued only when fireStatusFromMainThread is set and the caller is not the
		/// master thread; a null error is reported as code 0 with "OK".
		/// </summary>
		public void LogStatus(string message, SslChainException error)
		{
			bool direct = !fireStatusFromMainThread || MasterThread == null || SystemHelpers2.GetCurrentThread() == MasterThread;

			if (!direct)
			{
				state.Credentials.QueueOpen(message, error);
				PumpEvents();
			}
			else if (error == null)
			{
				RaiseStatusEvent(message, 0, "OK", "");
			}
			else
			{
				RaiseStatusEvent(message, error.GetCode(), error.GetDetail(), "");
			}
		}

		/// <summary>
		/// On the master thread the state becomes 2 on success or 0 on error, and the firewall's
		/// connected flag follows it. Success is also raised through RaiseErrorEvent as code 0
		/// "OK", and the connected event is raised here only when a proxy was used.
		/// </summary>
		public void NotifyConnected(SslChainException error)
		{
			bool onMasterThread = MasterThread == null || SystemHelpers2.GetCurrentThread() == MasterThread;

			if (!onMasterThread)
			{
				state.Credentials.QueueStart(error);
				PumpEvents();
			}
			else
			{
				base.ChunkStart = error == null ? 2 : 0;

				if (Firewall != null)
				{
					Firewall.SetConnected(base.ChunkStart == 2);
				}

				if (error != null)
				{
					RaiseErrorEvent(error.GetCode(), error.GetDetail());
				}
				else
				{
					RaiseErrorEvent(0, "OK");

					if (!(Firewall == null || Firewall.GetProxyType() == 0))
					{
						RaiseConnectedEvent();
					}
				}
			}
		}

		/// <summary>
		/// Resets the SSL stage and the state, logs and raises the disconnect, and releases the
		/// security handle unless session reuse is on.
		/// </summary>
		public void NotifyDisconnected(SslChainException error)
		{
			bool onMasterThread = MasterThread == null || SystemHelpers2.GetCurrentThread() == MasterThread;

			if (!onMasterThread)
			{
				state.Credentials.QueueStop(error);
				PumpEvents();
			}
			else
			{
				sslStage = 0;

				base.ChunkStart = 0;

				if (Firewall != null)
				{
					Firewall.SetConnected(false);
				}

				LogStatus("Remote host disconnected.", error);

				if (error != null)
				{
					RaiseDisconnectEvent(error.GetCode(), error.GetDetail());
				}
				else
				{
					RaiseDisconnectEvent(0, "OK");
				}

				if (!state.IsClosed)
				{
					ReleaseSecHandle();
				}
			}
		}

		/// <summary>
		/// These raise methods forward to state.Logger only when a listener that implements
		/// IRecordWriter was attached; RaiseReadEvent does nothing.
		/// </summary>
		public virtual void RaiseErrorEvent(int code, string description)
		{
			if (state.Logger != null)
			{
				state.Logger.K(code, description);
			}
		}

		public virtual void RaiseStatusEvent(string message, int code, string description, string extra)
		{
			if (state.Logger != null)
			{
				state.Logger.K(message, code, description);
			}
		}

		public virtual void RaiseDataEvent(byte[] data, bool lineComplete)
		{
			if (state.Logger != null)
			{
				state.Logger.I(data, lineComplete);
			}
		}

		public virtual void RaiseReadEvent(int count, byte[] data)
		{
		}

		public override void OnStatus(int code, string message)
		{
			if (state.Logger != null)
			{
				state.Logger.b(code, message);
			}
		}

		public virtual void RaiseConnectedEvent()
		{
			if (state.Logger != null)
			{
				state.Logger.K();
			}
		}

		public virtual void RaiseDisconnectEvent(int code, string description)
		{
			if (state.Logger != null)
			{
				state.Logger.H(code, description);
			}
		}

		/// <summary>
		/// Builds the SOCKS reply tables and the accept-any certificate marker once, after
		/// registering the ASN resolver.
		/// </summary>
		static SocketControl()
		{
			AsnResolverElement.RegisterResolver();

			socks5Errors = new string[]
			{
				"",
				"General SOCKS server failure.",
				"Connection not allowed by ruleset.",
				"Network unreachable.",
				"Host unreachable.",
				"Connection refused.",
				"TTL expired.",
				"Command not supported.",
				"Address type not supported."
			};

			socks4Errors = new string[]
			{
				"",
				"Request rejected or failed.",
				"Request rejected because SOCKS server cannot connect to identd on the client.",
				"Request rejected because the client program and identd report different user-ids."
			};

			anyCertificateMarker = ByteArrayHelper.xE("*");
		}
	}
}
