/*
 * Opens a TCP connection directly or through an HTTP CONNECT tunnel (plain, NTLM or Negotiate),
 * SOCKS4, SOCKS4a or SOCKS5 proxy, can add SSL, and then exchanges lines or raw data.
 * ChangeConnection aims the engine at the proxy or the target, OnFirewallResponse sends the first
 * proxy message, HandleIncomingData passes each reply to the handler for the firewall type, and
 * OnConnectionComplete leads to FinishConnect. ConnectTimeout holds the connection state (0
 * disconnected, 1 connecting, 2 connected, 3 disconnecting), Endpoint the remote host and
 * ReadTimeout the remote port. Callbacks made off MasterThread are queued on state.Dispatcher, and
 * PumpEvents waits for them.
 */
using System;
using System.IO;
using System.Net.Sockets;

namespace EltaFen
{
    internal class FirewallTcpClient : ExpectSession, IConnectionSink, SecureLogger
    {
        /// <summary>
        /// Several of these codes match literals thrown in this class: 100 by SetRemotePort, 101 by
        /// SetRemoteHost, 104 and 1105 by ConnectAsync, 106 and 107 by the local endpoint setters,
        /// 211 and 212 by state checks, 223 and 281 by SetSslCertificate, 1117 by the send and read
        /// paths and 32000 for a closed connection.
        /// </summary>
        public const int RemotePortError = 100;

        public const int RemoteHostError = 101;

        public const int LocalHostError = 102;

        public const int ConnectedError = 104;

        public const int LocalPortError = 106;

        public const int LocalHostChangeError = 107;

        public const int Error109 = 109;

        public const int Error112 = 112;

        public const int Error113 = 113;

        public const int Error116 = 116;

        public const int Error117 = 117;

        public const int Error135 = 135;

        public const int Error143 = 143;

        public const int InvalidStateError = 211;

        public const int ActionWhileConnectedError = 212;

        public const int PrivateKeyRequiredError = 223;

        public const int Error276 = 276;

        public const int CertificateRequiredError = 281;

        public const int Error282 = 282;

        public const int Error1000 = 1000;

        public const int AlreadyConnectingError = 1105;

        public const int NotConnectedError = 1117;

        public const int Error1118 = 1118;

        public const int Error1120 = 1120;

        public const int Error13001 = 13001;

        public const int Error13003 = 13003;

        public const int ConnectionClosedError = 32000;

        /// <summary>
        /// Code 118 is used for every proxy failure: tunnel status errors, SOCKS replies,
        /// unresolved SOCKS4 hosts and malformed SOCKS5 addresses.
        /// </summary>
        public const int FirewallError = 118;

        /// <summary>
        /// FirewallType values. OnFirewallResponse and HandleIncomingData switch on these same
        /// numbers as literals, and 0 or a null firewallSettings means a direct connection.
        /// </summary>
        public const int FirewallNone = 0;

        public const int FirewallTunnel = 1;

        public const int FirewallSocks4 = 2;

        public const int FirewallSocks5 = 3;

        public const int FirewallNtlmTunnel = 4;

        public const int FirewallNegotiateTunnel = 5;

        public const int FirewallSocks4A = 6;

        public const int FirewallOther = 7;

        /// <summary>
        /// Address type bytes as produced by EncodeAddress: 1 starts a dotted IPv4 form and 3 a
        /// length-prefixed host name form.
        /// </summary>
        private const byte AddressTypeIPv4 = 1;

        private const byte AddressTypeDomain = 3;

        /// <summary>
        /// SSL start modes, stored in HandshakeState by SetSslStartMode. UpdateStatus turns 0 into
        /// 1, and FinishConnect negotiates at once for 1, waits for a request for 2 and skips SSL
        /// otherwise.
        /// </summary>
        private const int SslStartAutomatic = 0;

        private const int SslStartImplicit = 1;

        private const int SslStartExplicit = 2;

        private const int SslStartNone = 3;

        /// <summary>
        /// These steps match the firewallState values that HandleSocks5Response switches on: 1
        /// waits for the method reply, 2 for the credential reply, 3 for the request reply header
        /// and 4 for the rest of the bound address.
        /// </summary>
        private const int Socks5Idle = 0;

        private const int Socks5MethodSelection = 1;

        private const int Socks5Authentication = 2;

        private const int Socks5Request = 3;

        private const int Socks5Address = 4;

        /// <summary>
        /// These steps match the firewallState values used by HandleNtlmTunnelResponse: 1 status
        /// line, 2 headers, 3 body, 4 second status line, 5 remaining headers until the blank line.
        /// </summary>
        private const int TunnelIdle = 0;

        private const int TunnelStatusLine = 1;

        private const int TunnelHeaders = 2;

        private const int TunnelBody = 3;

        private const int TunnelAuthResponse = 4;

        private const int TunnelEstablished = 5;

        /// <summary>
        /// Values of handshakeState that FinishConnect checks in start mode 2. A value of 3 marks a
        /// finished handshake and ends the wait loop in NegotiateSsl.
        /// </summary>
        private const int HandshakeRequested = 1;

        private const int HandshakeStarted = 2;

        private const string HttpVersion = "HTTP/1.0";

        /// <summary>
        /// A SOCKS4 reply code of 90 means the request was granted. HandleSocks4Response maps other
        /// codes to socks4Errors by subtracting this value.
        /// </summary>
        private const int Socks4Granted = 90;

        public const int SocksNone = 0;

        public const int SocksV4 = 1;

        public const int SocksV5 = 2;

        public const int SocksAuthNone = 3;

        /// <summary>
        /// Filled by the static constructor. socks5Errors is indexed by the raw reply code and
        /// socks4Errors by the reply code minus 90.
        /// </summary>
        private static string[] socks5Errors;

        private static string[] socks4Errors;

        /// <summary>
        /// Current step of the proxy exchange. Its meaning depends on the firewall type, and
        /// ChangeConnection resets it to 0 on every connect.
        /// </summary>
        private int firewallState;

        /// <summary>
        /// Whether the application wants incoming data read. It reaches the engine only while
        /// connected, and FinishConnect applies it once the connection is up.
        /// </summary>
        private bool readEnabled;

        /// <summary>
        /// Line mode flag, applied to the engine by SetLineMode while connected or by
        /// ApplyLineSettings at connect time.
        /// </summary>
        private bool singleLineMode;

        /// <summary>
        /// Set from the first SOCKS5 BIND reply in listener mode. GetLocalPort returns it only
        /// while connected and only when it is non-zero.
        /// </summary>
        protected internal int localPort;

        protected internal string localHost;

        /// <summary>
        /// Listener-mode scratch text. ReadSocks5AddressHeader starts it with the first address
        /// piece and ReadSocks5Address completes it. Null means the reply is not for a listener.
        /// </summary>
        private string boundAddress;

        protected internal SocketConnection engine;

        /// <summary>
        /// Domain handed to the NTLM authenticator with the proxy user and password. It is set
        /// through the Domain configuration property.
        /// </summary>
        protected internal string domain;

        /// <summary>
        /// Created on first use by FormatAuthRequest and kept, so the second tunnel round uses the
        /// same authenticator state as the first.
        /// </summary>
        private NtlmAuthenticator authenticator;

        protected internal bool useSystemSspi;

        protected internal FirewallSettings firewallSettings;

        /// <summary>
        /// Extra bytes sent right after the CONNECT request lines in tunnel modes. Set through
        /// SetPendingData or the FirewallData property.
        /// </summary>
        private byte[] pendingData;

        /// <summary>
        /// In the plain tunnel it collects the parts of the proxy status line. In the NTLM or
        /// Negotiate tunnel it holds the challenge taken from the Proxy-Authenticate header.
        /// </summary>
        private ByteBuffer3 tunnelBuffer;

        /// <summary>
        /// Body length from the proxy's Content-Length header. It is -1 until that header is seen.
        /// </summary>
        private int contentLength;

        private int bodyRead;

        /// <summary>
        /// The plain tunnel's status line without its trailing CR. Null means the line has not yet
        /// been completed. Its bytes are also shown as hex in SOCKS5 address errors.
        /// </summary>
        private byte[] tunnelResponse;

        /// <summary>
        /// Bytes of the text "*". A client certificate whose encoding equals this value makes
        /// OnSslServerAuthentication accept any server certificate.
        /// </summary>
        private static byte[] anyCertificate;

        protected internal bool closeAfterTransfer;

        /// <summary>
        /// When true, turning on line mode also turns reading off, so the application must enable
        /// it again.
        /// </summary>
        private bool autoReset;

        internal string cipherSuites;

        internal int sslProtocols;

        internal int sslCipherStrength;

        internal int sslSecurityFlags;

        internal int certChainFlags;

        /// <summary>
        /// Session object cached by OnSslHandshakeDone and passed to the next SSL handler through
        /// SetSession.
        /// </summary>
        private object sessionObject;

        private BoundedCache clientHandler;

        public string sslProvider;

        protected internal Certificate sslCert;

        /// <summary>
        /// SSL handshake progress: 0 none, 1 and 2 for the explicit start steps in FinishConnect, 3
        /// finished.
        /// </summary>
        protected internal int handshakeState;

        /// <summary>
        /// SSL start mode in effect for the current connection, copied from HandshakeState by
        /// UpdateStatus when a connect begins.
        /// </summary>
        protected internal int connectStrategy;

        private bool reuseSslSession;

        private bool acceptAnyServerCert;

        /// <summary>
        /// Line captured for ReadLine. ReadLineInternal sets it to null to ask HandleIncomingData
        /// for the next complete line. While it is non-null, incoming data goes to the output
        /// stream instead.
        /// </summary>
        protected internal string responseLine;

        /// <summary>
        /// True only when the owner passed to RemoteHost is a SecureLogger. The constructor uses it
        /// to choose SSL start mode 0 instead of 3.
        /// </summary>
        protected internal bool hasEvents;

        private ZipEntry.ConnectionState2 state;

        public FirewallTcpClient(object y, object ab) : this(y, null, ab)
        {
        }

        /// <summary>
        /// Sets every field to its default, registers the owner's event interfaces, and builds the
        /// ProxyChannel engine around an optional socket. With a socket, the remote host and port
        /// are read from it, so the object describes an already open connection. Timeout values
        /// start at 0, so StartSsl and FinishConnect fall back to 20 seconds for SSL while
        /// LastActivity is 0. Cipher suites and provider default to "*", and sslProtocols defaults
        /// to 255.
        /// </summary>
        public FirewallTcpClient(object y, Socket ab, object ad) : base(ad)
        {
            state = new ZipEntry.ConnectionState2();
            ConnectTimeout = 0;
            firewallState = 0;
            state.ConnectMode = 0;
            readEnabled = true;
            state.InputData = TextProcessorBase.EmptyBytes;
            state.MaxLineLength = 2048;
            ReadTimeout = 0;
            base.Endpoint = "";
            localPort = 0;
            localHost = "";
            boundAddress = "";
            engine = null;
            domain = "";
            authenticator = null;
            useSystemSspi = false;
            state.KerberosSpn = "" as string;
            firewallSettings = new FirewallSettings();
            pendingData = TextProcessorBase.EmptyBytes;
            state.LineBuffer = new ByteBuffer3();
            tunnelBuffer = new ByteBuffer3();
            contentLength = 0;
            bodyRead = 0;
            tunnelResponse = TextProcessorBase.EmptyBytes;
            state.FirewallListener = false;
            state.Dispatcher = null;
            IsRetrying = false;
            state.OutputStream = null;
            closeAfterTransfer = true;
            autoReset = true;
            state.SendingFile = false;
            SessionFlags = 0;
            state.Crypto = new CryptoConstants();
            CredentialHandle = null;
            state.ServerCertificate = null;
            cipherSuites = "*";
            sslProtocols = 255;
            sslCipherStrength = 40;
            sslSecurityFlags = 0;
            certChainFlags = 0;
            sessionObject = null;
            clientHandler = null;
            sslProvider = "*";
            MessageBuffer = null;
            sslCert = null;
            handshakeState = 0;
            // SSL start mode 3 turns SSL off by default. It becomes 0 only when the owner is a
            // SecureLogger.
            HandshakeState = 3;
            connectStrategy = 3;
            IsSecured = true;
            state.UseDefaultCredentials = false;
            reuseSslSession = false;
            acceptAnyServerCert = false;
            state.EventReceiver = null;
            responseLine = "";
            state.Events = null;
            hasEvents = false;
            RemoteHost(y);
            if (hasEvents)
            {
                HandshakeState = 0;
            }
            // The dispatcher must exist before the engine, because callbacks from the engine may
            // be queued on it.
            state.Dispatcher = new DeferredCall(this);
            engine = new ProxyChannel(this, ab, ad);
            if (ab != null)
            {
                base.Endpoint = FileHelper.GetRemoteAddress(ab);
                ReadTimeout = FileHelper.GetRemotePort(ab);
            }
        }

        /// <summary>
        /// Registers the owner for events. Connection events go to an IClientEventSink, and status
        /// and certificate callbacks go to a SecureLogger. An owner that is neither leaves both
        /// sinks null, so the Fire methods do nothing.
        /// </summary>
        public virtual void RemoteHost(object y)
        {
            if (y is IClientEventSink)
            {
                state.Events = (y as IClientEventSink);
            }
            if (y is SecureLogger)
            {
                state.EventReceiver = (y as SecureLogger);
            }
            hasEvents = (y is SecureLogger);
        }

        /// <summary>
        /// When disposing and not Initialized, releases the credential handle and drops the
        /// connection. Any error from the disconnect is ignored so that the base release still
        /// runs.
        /// </summary>
        public override void Release(bool y)
        {
            if (y && !Initialized)
            {
                ReleaseSecHandle();
                try
                {
                    ChangeConnection(false, false);
                }
                catch (Exception)
                {
                }
            }
            base.Release(y);
        }

        public void SetAutoReset(bool y)
        {
            autoReset = y;
        }

        public bool IsAutoReset()
        {
            var y = autoReset;
            return y;
        }

        /// <summary>
        /// Maps configuration names to fields and engine settings. When IsEnabled() is true, the
        /// current value is returned as text. Otherwise the value is parsed with GetValueText,
        /// GetValue, GetInt32 or GetBoolean and stored, and an empty string is returned. Names not
        /// listed here go to the base class. Each Firewall* entry first creates FirewallSettings if
        /// SetFirewallSettings(null) left it null, so these properties work in any state.
        /// </summary>
        protected internal override string ParseConfigProperty(SettingParser y)
        {
            string ab = "";
            if (y.MatchesName("Domain"))
            {
                if (y.IsEnabled())
                {
                    ab = domain;
                }
                else
                {
                    domain = y.GetValueText();
                }
            }
            else if (y.MatchesName("LocalHost"))
            {
                if (y.IsEnabled())
                {
                    ab = GetLocalHost();
                }
                else
                {
                    SetLocalHost(y.GetValue());
                }
            }
            else if (y.MatchesName("LocalPort"))
            {
                if (y.IsEnabled())
                {
                    ab = GetLocalPort() + "";
                }
                else
                {
                    SetLocalPort(y.GetInt32());
                }
            }
            else if (y.MatchesName("FirewallData"))
            {
                if (y.IsEnabled())
                {
                    // FirewallData is exposed as text: the pending bytes are decoded for reading
                    // and encoded again when written.
                    ab = CertificateCodec.DecodeDefaultText(GetPendingData());
                }
                else
                {
                    SetPendingData(CertificateCodec.EncodeDefaultBytes(y.GetValueText()));
                }
            }
            else if (y.MatchesName("FirewallListener"))
            {
                if (y.IsEnabled())
                {
                    ab = GetFirewallListener() + "";
                }
                else
                {
                    SetFirewallListener(y.GetBoolean());
                }
            }
            else if (y.MatchesName("SingleLineMode"))
            {
                if (y.IsEnabled())
                {
                    ab = GetTimeout() + "";
                }
                else
                {
                    SetLineMode(y.GetBoolean());
                }
            }
            else if (y.MatchesName("TcpNoDelay"))
            {
                if (y.IsEnabled())
                {
                    ab = GetNoDelay() + "";
                }
                else
                {
                    SetTcpNoDelay(y.GetBoolean());
                }
            }
            else if (y.MatchesName("InBufferSize"))
            {
                if (y.IsEnabled())
                {
                    ab = GetInBufferSize() + "";
                }
                else
                {
                    SetInBufferSize(y.GetInt32());
                }
            }
            else if (y.MatchesName("OutBufferSize"))
            {
                if (y.IsEnabled())
                {
                    ab = GetOutBufferSize() + "";
                }
                else
                {
                    SetOutBufferSize(y.GetInt32());
                }
            }
            else if (y.MatchesName("MaxLineLength"))
            {
                if (y.IsEnabled())
                {
                    ab = GetMaxLineLength() + "";
                }
                else
                {
                    SetMaxLineLength(y.GetInt32());
                }
            }
            else if (y.MatchesName("UseHTTPPolicyFileMethod"))
            {
                if (y.IsEnabled())
                {
                    ab = GetUseHttpPolicyFileMethod() + "";
                }
                else
                {
                    SetUseHttpPolicyFileMethod(y.GetBoolean());
                }
            }
            else if (y.MatchesName("hf13FireConnectionStatusFromMainThread"))
            {
                if (y.IsEnabled())
                {
                    ab = IsRetrying + "";
                }
                else
                {
                    IsRetrying = y.GetBoolean();
                }
            }
            else if (y.MatchesName("HF12FireFromMasterThread"))
            {
                if (y.IsEnabled())
                {
                    ab = GetUseMasterThread() + "";
                }
                else
                {
                    SetUseMasterThread(y.GetBoolean());
                }
            }
            else if (y.MatchesName("UseIPv6"))
            {
                if (y.IsEnabled())
                {
                    ab = GetUseIPv6() + "";
                }
                else
                {
                    SetUseIPv6(y.GetBoolean());
                }
            }
            else if (y.MatchesName("IgnoreResetErrors"))
            {
                if (y.IsEnabled())
                {
                    ab = engine.IsErrorReporting() + "";
                }
                else
                {
                    engine.SetErrorReporting(y.GetBoolean());
                }
            }
            else if (y.MatchesName("MustUseThreadPool"))
            {
                if (y.IsEnabled())
                {
                    ab = engine.IsDisposedFlag + "";
                }
                else
                {
                    engine.IsDisposedFlag = y.GetBoolean();
                }
            }
            else if (y.MatchesName("Blocking"))
            {
                if (y.IsEnabled())
                {
                    ab = engine.IsBlocking2() + "";
                }
                else
                {
                    engine.SetBlocking(y.GetBoolean());
                }
            }
            else if (y.MatchesName("ForceDisconnectOnSSLExpiredContext"))
            {
                if (y.IsEnabled())
                {
                    ab = GetCloseOnEmpty() + "";
                }
                else
                {
                    SetCloseOnEmpty(y.GetBoolean());
                }
            }
            else if (y.MatchesName("CertChainFlags"))
            {
                if (y.IsEnabled())
                {
                    ab = certChainFlags + "";
                }
                else
                {
                    certChainFlags = y.GetInt32();
                }
            }
            else if (y.MatchesName("GracefullyShutDownSSL"))
            {
                if (y.IsEnabled())
                {
                    ab = engine.GetReadToCallerBuffer() + "";
                }
                else
                {
                    engine.SetReadToCallerBuffer(y.GetBoolean());
                }
            }
            else if (y.MatchesName("SSLEnabledCipherSuites"))
            {
                if (y.IsEnabled())
                {
                    ab = GetCipherSuites();
                }
                else
                {
                    SetCipherSuites(y.GetValueText());
                }
            }
            else if (y.MatchesName("ReuseSSLSession"))
            {
                if (y.IsEnabled())
                {
                    ab = GetReuseSslSession() + "";
                }
                else
                {
                    SetReuseSslSession(y.GetBoolean());
                }
            }
            else if (y.MatchesName("SSLProvider"))
            {
                if (y.IsEnabled())
                {
                    ab = string.Concat("", GetSslProvider());
                }
                else
                {
                    SetSslProvider(y.GetValue());
                }
            }
            else if (y.MatchesName("SSLCipherStrength"))
            {
                if (y.IsEnabled())
                {
                    ab = GetSslCipherStrength() + "";
                }
                else
                {
                    SetSslCipherStrength(y.GetInt32());
                }
            }
            else if (y.MatchesName("SSLEnabledProtocols"))
            {
                if (y.IsEnabled())
                {
                    ab = GetSslProtocols() + "";
                }
                else
                {
                    SetSslProtocols(y.GetInt32());
                }
            }
            else if (y.MatchesName("SSLSecurityFlags"))
            {
                if (y.IsEnabled())
                {
                    ab = GetSslSecurityFlags() + "";
                }
                else
                {
                    SetSslSecurityFlags(y.GetInt32());
                }
            }
            else if (y.MatchesName("SSLClientMode"))
            {
                if (y.IsEnabled())
                {
                    ab = GetSslClientMode() + "";
                }
                else
                {
                    SetSslClientMode(y.GetBoolean());
                }
            }
            else if (y.MatchesName("UseDefaultCredentials"))
            {
                if (y.IsEnabled())
                {
                    ab = GetUseDefaultCredentials() + "";
                }
                else
                {
                    SetUseDefaultCredentials(y.GetBoolean());
                }
            }
            else if (y.MatchesName("AcceptAnyServerCert"))
            {
                if (y.IsEnabled())
                {
                    ab = GetAcceptAnyServerCert() + "";
                }
                else
                {
                    SetAcceptAnyServerCert(y.GetBoolean());
                }
            }
            else if (y.MatchesName("FirewallAutoDetect"))
            {
                if (firewallSettings == null)
                {
                    firewallSettings = new FirewallSettings();
                }
                if (y.IsEnabled())
                {
                    ab = firewallSettings.GetAutoDetect() + "";
                }
                else
                {
                    firewallSettings.SetAutoDetect(y.GetBoolean());
                }
            }
            else if (y.MatchesName("FirewallType"))
            {
                if (firewallSettings == null)
                {
                    firewallSettings = new FirewallSettings();
                }
                if (y.IsEnabled())
                {
                    ab = firewallSettings.GetType() + "";
                }
                else
                {
                    firewallSettings.SetType(y.GetInt32());
                }
            }
            else if (y.MatchesName("FirewallHost"))
            {
                if (firewallSettings == null)
                {
                    firewallSettings = new FirewallSettings();
                }
                if (y.IsEnabled())
                {
                    ab = firewallSettings.GetHost();
                }
                else
                {
                    firewallSettings.SetHost(y.GetValue());
                }
            }
            else if (y.MatchesName("FirewallPort"))
            {
                if (firewallSettings == null)
                {
                    firewallSettings = new FirewallSettings();
                }
                if (y.IsEnabled())
                {
                    ab = firewallSettings.GetPort() + "";
                }
                else
                {
                    firewallSettings.SetPort(y.GetInt32());
                }
            }
            else if (y.MatchesName("FirewallUser"))
            {
                if (firewallSettings == null)
                {
                    firewallSettings = new FirewallSettings();
                }
                if (y.IsEnabled())
                {
                    ab = firewallSettings.GetUser();
                }
                else
                {
                    firewallSettings.SetUser(y.GetValue());
                }
            }
            else if (y.MatchesName("FirewallPassword"))
            {
                if (firewallSettings == null)
                {
                    firewallSettings = new FirewallSettings();
                }
                if (y.IsEnabled())
                {
                    ab = firewallSettings.GetPassword();
                }
                else
                {
                    firewallSettings.SetPassword(y.GetValue());
                }
            }
            else if (y.MatchesName("FirewallAuthorization"))
            {
                if (firewallSettings == null)
                {
                    firewallSettings = new FirewallSettings();
                }
                if (y.IsEnabled())
                {
                    ab = firewallSettings.GetAuthorization();
                }
                else
                {
                    firewallSettings.SetAuthorization(y.GetValue());
                }
            }
            else if (y.MatchesName("CloseStreamAfterTransfer"))
            {
                if (y.IsEnabled())
                {
                    ab = "" + closeAfterTransfer;
                }
                else
                {
                    closeAfterTransfer = y.GetBoolean();
                }
            }
            else if (y.MatchesName("UseSystemSSPI"))
            {
                if (y.IsEnabled())
                {
                    ab = "" + useSystemSspi;
                }
                else
                {
                    useSystemSspi = y.GetBoolean();
                }
            }
            else if (y.MatchesName("KerberosSPN"))
            {
                if (y.IsEnabled())
                {
                    ab = state.KerberosSpn;
                }
                else
                {
                    state.KerberosSpn = y.GetValue();
                }
            }
            else
            {
                // An unknown name falls through to the base class, which supplies the result.
                ab = base.ParseConfigProperty(y);
            }
            return ab as string;
        }

        internal void SetEngineBlocking(bool y)
        {
            engine.SetBlocking(y);
        }

        internal bool GetResponseText()
        {
            bool y = engine.IsBlocking2();
            return y;
        }

        internal bool GetCloseOnEmpty()
        {
            bool y = engine.GetCloseOnEmpty();
            return y;
        }

        internal void SetCloseOnEmpty(bool y)
        {
            engine.SetCloseOnEmpty(y);
        }

        internal object HasPendingData()
        {
            var y = sessionObject;
            return y;
        }

        internal void SetSessionObject(object y)
        {
            sessionObject = y;
        }

        public void SetUseIPv6(bool y)
        {
            engine.SetIPv6(y);
        }

        public bool GetUseIPv6()
        {
            bool y = engine.GetIPv6();
            return y;
        }

        /// <summary>
        /// Pops the master thread. When no master thread is left, runs the callbacks queued on the
        /// dispatcher on this thread.
        /// </summary>
        internal void FinishReceive()
        {
            PopMasterThread();
            if (MasterThread == null)
            {
                state.Dispatcher.Dispatch();
            }
        }

        /// <summary>
        /// After the base wait, and only on the master thread, pumps pending receive work under the
        /// lock, runs the queued callbacks and rethrows errors they recorded. The finally ensures
        /// this happens even when the base wait throws.
        /// </summary>
        internal override void WaitFor(int y)
        {
            try
            {
                base.WaitFor(y);
            }
            finally
            {
                if (FileHelper.GetCurrentThread() == MasterThread)
                {
                    lock (SyncRoot)
                    {
                        engine.PumpReceive();
                    }
                    state.Dispatcher.Dispatch();
                    ThrowPendingErrors();
                }
            }
        }

        public bool GetCloseAfterTransfer()
        {
            bool y = closeAfterTransfer;
            return y;
        }

        public void SetCloseAfterTransfer(bool y)
        {
            closeAfterTransfer = y;
        }

        public bool GetTimeout()
        {
            bool y = singleLineMode;
            return y;
        }

        /// <summary>
        /// Line mode changes reach the engine only while connected. Otherwise ApplyLineSettings
        /// applies the stored value when the connection completes.
        /// </summary>
        public void SetLineMode(bool y)
        {
            lock (SyncRoot)
            {
                singleLineMode = y;
                if (y && autoReset)
                {
                    SetReadEnabled(false);
                }
                if (ConnectTimeout == 2)
                {
                    engine.SetLineMode(y);
                }
            }
        }

        /// <summary>
        /// Listener mode chooses SOCKS5 BIND instead of CONNECT, so it may change only while
        /// disconnected or disconnecting.
        /// </summary>
        public void SetFirewallListener(bool y)
        {
            lock (SyncRoot)
            {
                if (ConnectTimeout == 0 || ConnectTimeout == 3)
                {
                    state.FirewallListener = y;
                }
                else
                {
                    throw new ArchiveException(211, "Action impossible in control's present state.");
                }
            }
        }

        public bool GetFirewallListener()
        {
            bool y = state.FirewallListener;
            return y;
        }

        public string GetKerberosSpn()
        {
            string y = state.KerberosSpn;
            return y;
        }

        public bool GetReuseSslSession()
        {
            bool y = reuseSslSession;
            return y;
        }

        public void SetReuseSslSession(bool y)
        {
            reuseSslSession = y;
        }

        /// <summary>
        /// The start mode is read by UpdateStatus when a connect begins, so changing it while
        /// connecting or connected throws 212.
        /// </summary>
        public void SetSslStartMode(int y)
        {
            lock (SyncRoot)
            {
                if (ConnectTimeout != 1 && ConnectTimeout != 2)
                {
                    HandshakeState = y;
                }
                else
                {
                    throw new ArchiveException(212, "Action impossible while connected.");
                }
            }
        }

        public int GetTimeout2()
        {
            int y = HandshakeState;
            return y;
        }

        /// <summary>
        /// Start mode 0 becomes 1, so automatic behaves like immediate negotiation. For example,
        /// HandshakeState 2 gives connectStrategy 2, and FinishConnect then waits for the explicit
        /// start.
        /// </summary>
        internal virtual void UpdateStatus()
        {
            connectStrategy = ((HandshakeState != 0) ? HandshakeState : 1);
        }

        public bool GetSslClientMode()
        {
            bool y = IsSecured;
            return y;
        }

        public void SetSslClientMode(bool y)
        {
            IsSecured = y;
        }

        public bool GetUseDefaultCredentials()
        {
            bool y = state.UseDefaultCredentials;
            return y;
        }

        public void SetUseDefaultCredentials(bool y)
        {
            state.UseDefaultCredentials = y;
        }

        /// <summary>
        /// Returns true when the PlatformSecurity flag is off. NegotiateSsl then uses SslConnection
        /// instead of SecureChannel.
        /// </summary>
        public bool IsRunning()
        {
            bool y = !TextProcessorBase.PlatformSecurity;
            return y;
        }

        /// <summary>
        /// Delegates to StartSsl, so it performs a handshake on the live connection.
        /// </summary>
        public void StopSsl()
        {
            StartSsl();
        }

        internal void ResetFirewall()
        {
            engine.StopReceive();
            handshakeState = 0;
        }

        /// <summary>
        /// Uses the configured Timeout only when LastActivity is non-zero, and 20 seconds
        /// otherwise.
        /// </summary>
        protected internal void StartSsl()
        {
            StartSslWithTimeout((base.LastActivity != 0L) ? Timeout : 20);
        }

        /// <summary>
        /// Requires a live connection. If negotiation throws, the connection is dropped, any error
        /// from that is discarded, and the original exception is rethrown to the caller.
        /// </summary>
        internal void StartSslWithTimeout(int y)
        {
            lock (SyncRoot)
            {
                if (!IsConnected())
                {
                    throw new ArchiveException(211, "StartSSL can only be invoked while the control is connected.");
                }
                try
                {
                    NegotiateSsl(y);
                }
                catch (ArchiveException ex)
                {
                    ArchiveException ex2 = ex;
                    try
                    {
                        ChangeConnection(false, false);
                    }
                    catch (ArchiveException)
                    {
                    }
                    throw ex2;
                }
            }
        }

        public void SetClientCertificate(Certificate y)
        {
            MessageBuffer = y;
        }

        public Certificate GetClientCertificate()
        {
            Certificate y = MessageBuffer;
            return y;
        }

        public Certificate GetLocalCertificate()
        {
            Certificate y = sslCert;
            return y;
        }

        /// <summary>
        /// Null is accepted and clears the certificate. A non-null certificate must have a private
        /// key (223), and on the PlatformSecurity path it must also have a store handle (281). The
        /// field is changed only after both checks pass.
        /// </summary>
        public void SetSslCertificate(Certificate y)
        {
            if (y != null)
            {
                if (!y.HasPrivateKey())
                {
                    throw new ArchiveException(223, "SSLCert must have a private key.");
                }
                if (TextProcessorBase.PlatformSecurity && CertificateKeyHelper.PointerEquals(y.GetStoreHandle(), IntPtr.Zero, 187, 217))
                {
                    throw new ArchiveException(281, "SSLCert must have an X509 certificate.");
                }
            }
            sslCert = y;
        }

        public void SetSslProvider(string y)
        {
            lock (SyncRoot)
            {
                sslProvider = CertificateCodec.NullToEmptyText(y);
            }
        }

        /// <summary>
        /// The stored "*" is reported as a fixed provider name. Any other value is returned
        /// unchanged.
        /// </summary>
        public string GetSslProvider()
        {
            object y;
            if (S3FileService.S3Location.StringEquals<string, string>(sslProvider, "*", 570, 576))
            {
                y = "Microsoft Unified Security Protocol Provider";
            }
            else
            {
                y = sslProvider;
            }
            return y as string;
        }

        public void SetAcceptAnyServerCert(bool y)
        {
            acceptAnyServerCert = y;
        }

        public bool GetAcceptAnyServerCert()
        {
            bool y = acceptAnyServerCert;
            return y;
        }

        public virtual void SetFirewallEnabled(bool y)
        {
        }

        public virtual bool IsFirewallEnabled()
        {
            bool y = false;
            return y;
        }

        public Certificate GetSslCertificate()
        {
            var y = state.ServerCertificate;
            return (Certificate)y;
        }

        public void SetSslCipherStrength(int y)
        {
            sslCipherStrength = y;
        }

        public int GetSslCipherStrength()
        {
            int y = sslCipherStrength;
            return y;
        }

        public string GetCipherSuites()
        {
            string y = cipherSuites;
            return y;
        }

        public void SetCipherSuites(string y)
        {
            cipherSuites = y;
        }

        public void SetSslProtocols(int y)
        {
            sslProtocols = y;
        }

        public int GetSslProtocols()
        {
            int y = sslProtocols;
            return y;
        }

        public void SetSslSecurityFlags(int y)
        {
            sslSecurityFlags = y;
        }

        public int GetSslSecurityFlags()
        {
            int y = sslSecurityFlags;
            return y;
        }

        internal void SetClientHandler(BoundedCache y)
        {
            clientHandler = y;
        }

        /// <summary>
        /// Setting the handle to null after release makes a repeated call do nothing, as
        /// OnDisconnected and Release may both call it.
        /// </summary>
        internal void ReleaseSecHandle()
        {
            if (CredentialHandle != null)
            {
                MelmeTro.FeedOps.Range.ReleaseCredentials<nsoftware.Sys.Internal.Public.SecHandle>(CredentialHandle, '\u0084', 221);
                CredentialHandle = null;
            }
        }

        /// <summary>
        /// Allowed only in state 0, which is stricter than the setters that also accept the
        /// disconnecting state.
        /// </summary>
        public virtual void BindSocket(Socket y)
        {
            lock (SyncRoot)
            {
                if (ConnectTimeout != 0)
                {
                    throw new ArchiveException(211, "Action impossible in control's present state.");
                }
                engine.AttachSocket(y);
            }
        }

        /// <summary>
        /// Stores the target and then connects. SetRemoteHost or SetRemotePort throws first if a
        /// connection is already in progress.
        /// </summary>
        public void Connect(string y, int ab)
        {
            SetRemoteHost(y);
            SetRemotePort(ab);
            ConnectAsync(true);
        }

        public void Disconnect()
        {
            ConnectAsync(false);
        }

        /// <summary>
        /// Requires a connected state. Runs CloseConnection before the read and, in the finally,
        /// zeroes LastActivity and runs queued callbacks when SynchronizeEvents is set, so cleanup
        /// happens even if the read throws.
        /// </summary>
        public string ReadLine()
        {
            string y;
            lock (SyncRoot)
            {
                if (ConnectTimeout != 2)
                {
                    throw new ArchiveException(1117, "Action impossible while not connected.");
                }
                CloseConnection();
                try
                {
                    y = ReadLineInternal();
                }
                finally
                {
                    base.LastActivity = 0L;
                    if (SynchronizeEvents)
                    {
                        FinishReceive();
                    }
                }
            }
            return y;
        }

        /// <summary>
        /// Setting responseLine to null tells HandleIncomingData to collect the next line instead
        /// of writing to the output stream. HandleIncomingData turns reading off after one line,
        /// and this method turns it on again each call. The loop waits until a line arrives and
        /// throws PrimaryError or code 32000 if the connection drops first.
        /// </summary>
        internal string ReadLineInternal()
        {
            object y;
            if (ConnectTimeout != 2)
            {
                throw new ArchiveException(1117, "Action impossible while not connected.");
            }
            responseLine = null;
            state.LineBuffer.Reset();
            state.LineBuffer.SetEncodingName(EncodingHelper.GetEncodingName());
            SetReadEnabled(true);
            while (responseLine == null)
            {
                if (!IsConnected())
                {
                    throw ((PrimaryError != null) ? PrimaryError : new ArchiveException(32000, "Connection closed."));
                }
                base.WaitRemaining();
            }
            y = responseLine;
            return (string)y;
        }

        public void WriteBytes(byte[] y)
        {
            WriteInternal(y);
        }

        /// <summary>
        /// Appends CRLF before encoding, so WriteLine("QUIT") sends six bytes.
        /// </summary>
        public void WriteLine(string y)
        {
            WriteInternal(EncodingHelper.GetBytes(y + "\r\n"));
        }

        public virtual FirewallSettings GetFirewallSettings()
        {
            FirewallSettings y = firewallSettings;
            return y;
        }

        /// <summary>
        /// Only allowed while disconnected or disconnecting. A clone is stored so later changes to
        /// the caller's object do not affect this connection. If cloning fails, the given object is
        /// used. Passing null makes every later connect go direct.
        /// </summary>
        public virtual void SetFirewallSettings(FirewallSettings y)
        {
            lock (SyncRoot)
            {
                if (ConnectTimeout != 0 && ConnectTimeout != 3)
                {
                    throw new ArchiveException(211, "Action impossible in control's present state.");
                }
                if (y != null)
                {
                    try
                    {
                        firewallSettings = (FirewallSettings)y.Clone();
                    }
                    catch (Exception)
                    {
                        firewallSettings = y;
                    }
                    firewallSettings.SetConnected(false);
                }
                else
                {
                    firewallSettings = null;
                }
            }
        }

        public byte[] GetPendingData()
        {
            object y = pendingData;
            return y as byte[];
        }

        /// <summary>
        /// Copies ad bytes starting at offset ab, so later changes to the caller's array are not
        /// seen. Null resets to the empty array, and the tunnel senders then skip sending it.
        /// </summary>
        public void SetPendingDataRange(byte[] y, int ab, int ad)
        {
            lock (SyncRoot)
            {
                if (ConnectTimeout != 0 && ConnectTimeout != 3)
                {
                    throw new ArchiveException(211, "Action impossible in control's present state.");
                }
                if (y == null)
                {
                    pendingData = TextProcessorBase.EmptyBytes;
                }
                else
                {
                    pendingData = new byte[ad];
                    Array.Copy(y, ab, pendingData, 0, ad);
                }
            }
        }

        public void SetPendingData(byte[] y)
        {
            SetPendingDataRange(y, 0, (y == null) ? 0 : y.Length);
        }

        public virtual void SetLocalHost(string y)
        {
            lock (SyncRoot)
            {
                if (ConnectTimeout != 0 && ConnectTimeout != 3)
                {
                    throw new ArchiveException(107, "Cannot change the LocalHost at this time. A connection is in progress.");
                }
                localHost = y;
                engine.SetLocalHost(CertificateCodec.NullToEmptyText(y));
            }
        }

        /// <summary>
        /// While connected, returns the address stored from a SOCKS5 BIND reply if there is one,
        /// and the engine's local host otherwise.
        /// </summary>
        public virtual string GetLocalHost()
        {
            object y;
            lock (SyncRoot)
            {
                if (ConnectTimeout == 2 && ConnectionBase.MeasureLength<string>(localHost, 668, 'ʈ') > 0)
                {
                    y = localHost;
                }
                else
                {
                    y = engine.GetStoredString();
                }
            }
            return (string)y;
        }

        /// <summary>
        /// Only the engine is updated here. The localPort field is filled from a SOCKS5 BIND reply.
        /// </summary>
        public virtual void SetLocalPort(int y)
        {
            lock (SyncRoot)
            {
                if (ConnectTimeout != 0 && ConnectTimeout != 3)
                {
                    throw new ArchiveException(106, "Cannot change the LocalPort at this time. A connection is in progress.");
                }
                engine.SetLocalPort(y);
            }
        }

        public virtual int GetLocalPort()
        {
            int y;
            lock (SyncRoot)
            {
                if (ConnectTimeout == 2 && localPort != 0)
                {
                    y = localPort;
                }
                else
                {
                    y = engine.GetLocalPort();
                }
            }
            return y;
        }

        public void SetRemoteHost(string y)
        {
            lock (SyncRoot)
            {
                if (ConnectTimeout != 0 && ConnectTimeout != 3)
                {
                    throw new ArchiveException(101, "Cannot change the RemoteHost at this time. A connection is in progress.");
                }
                base.Endpoint = CertificateCodec.NullToEmptyText(y);
            }
        }

        public string GetRemoteHost()
        {
            string y = base.Endpoint;
            return y;
        }

        public void SetRemotePort(int y)
        {
            lock (SyncRoot)
            {
                if (ConnectTimeout != 0 && ConnectTimeout != 3)
                {
                    throw new ArchiveException(100, "Cannot change the RemotePort at this time. A connection is in progress.");
                }
                ReadTimeout = y;
            }
        }

        public int GetRemotePort()
        {
            int y = ReadTimeout;
            return y;
        }

        /// <summary>
        /// Used by the same guard in ConnectAsync, Send and SendStream: when Timeout is positive
        /// and LastActivity is 0, ResetSession runs before the operation and LastActivity is zeroed
        /// afterwards.
        /// </summary>
        internal void CloseConnection()
        {
            base.ResetSession();
            handshakeState = 0;
        }

        /// <summary>
        /// Rejects a connect while connecting (1105) or connected (104). A non-zero Timeout makes
        /// ChangeConnection wait for the result. The finally zeroes LastActivity and runs queued
        /// callbacks only when the guard flag was set on entry.
        /// </summary>
        public void ConnectAsync(bool y)
        {
            lock (SyncRoot)
            {
                bool flag = Timeout > 0 && base.LastActivity == 0L;
                if (y)
                {
                    if (ConnectTimeout == 1)
                    {
                        throw new ArchiveException(1105, "Already connecting. If you want to reconnect, close the current connection first.");
                    }
                    if (ConnectTimeout == 2)
                    {
                        throw new ArchiveException(104, "Already connected. If you want to reconnect, close the current connection first.");
                    }
                    if (flag)
                    {
                        CloseConnection();
                    }
                    else
                    {
                        handshakeState = 0;
                    }
                }
                try
                {
                    ChangeConnection(y, Timeout != 0);
                }
                finally
                {
                    if (flag)
                    {
                        base.LastActivity = 0L;
                        if (SynchronizeEvents)
                        {
                            FinishReceive();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// y chooses connect or disconnect, and ab chooses waiting (ConnectMode 1) or returning at
        /// once (ConnectMode 2). On connect the engine is aimed at the proxy host and port when a
        /// firewall type is set, and at Endpoint and ReadTimeout otherwise. The state is then set
        /// to 1, proxy and line state are reset, and reading is enabled. A disconnect from state 0
        /// only closes the engine and does not wait.
        /// </summary>
        internal void ChangeConnection(bool y, bool ab)
        {
            if (y)
            {
                UpdateStatus();
                if (!IsConnected() && firewallSettings != null && firewallSettings.GetAutoDetect())
                {
                    DetectFirewall();
                }
                if (firewallSettings != null && firewallSettings.GetType() != 0)
                {
                    engine.SetRemoteHost(firewallSettings.GetHost());
                    engine.SetRemotePort(firewallSettings.GetPort());
                }
                else
                {
                    engine.SetRemoteHost(base.Endpoint);
                    engine.SetRemotePort(ReadTimeout);
                }
                ConnectTimeout = 1;
                firewallState = 0;
                state.LineBuffer.Reset();
                SetError(null);
                engine.SetAutoRead(true);
            }
            else if (ConnectTimeout == 0)
            {
                engine.ConnectInternal(false, false);
                return;
            }
            else
            {
                ConnectTimeout = 3;
            }
            state.ConnectMode = (ab ? 1 : 2);
            // The state before the engine call is saved. In waiting mode the loop runs until a
            // callback moves the state away from 1 or 3, and a failed wait returns to state 0 and
            // closes the engine.
            int num = ConnectTimeout;
            try
            {
                engine.ConnectInternal(y, ab);
            }
            catch (ArchiveException)
            {
                ConnectTimeout = 0;
                throw;
            }
            if (state.ConnectMode == 1)
            {
                while (num == ConnectTimeout)
                {
                    try
                    {
                        base.WaitRemaining();
                    }
                    catch (ArchiveException)
                    {
                        ConnectTimeout = 0;
                        engine.ConnectInternal(false, false);
                        throw;
                    }
                }
            }
        }

        /// <summary>
        /// Reads the system proxy list, split on ';', and uses the last "socks=host:port" entry as
        /// a SOCKS5 firewall. For example, "http=web:80;socks=gate:1080" sets host "gate", port
        /// 1080 and type 3. Entries without both '=' and ':' are ignored. Settings stay unchanged
        /// when proxy use is off or no entry matches.
        /// </summary>
        private void DetectFirewall()
        {
            if (!ProxyCredentials.ReadProxyEnabled())
            {
                return;
            }
            StringTokenizer tokenizer = new StringTokenizer(ProxyCredentials.ReadProxyServer(), ";");
            string x = "";
            int num = -1;
            while (tokenizer.HasMoreTokens())
            {
                string token = tokenizer.NextToken();
                int num2 = ConnectionOptions.IndexOfText<string, string>(token, "=", 176, 185);
                int num3 = ConnectionOptions.IndexOfText<string, string>(token, ":", 289, 296);
                if (num2 > -1 && num3 > -1 && CertificateCodec2.StartsWithText<string, string>(token, "socks=", 889, 887))
                {
                    x = CertificateCodec.TextRange(token, num2 + 1, num3);
                    num = PacketHandler.ParseInt<string>(CertificateCodec.TextFromIndex(token, num3 + 1), 777, 828);
                }
            }
            if (ConnectionBase.MeasureLength<string>(x, 531, 'ȇ') > 0 && num > -1)
            {
                firewallSettings.SetHost(x);
                firewallSettings.SetPort(num);
                firewallSettings.SetType(3);
            }
        }

        public bool IsDisconnected()
        {
            bool y = ConnectTimeout == 0;
            return y;
        }

        public bool IsConnecting()
        {
            bool y = ConnectTimeout == 1;
            return y;
        }

        public bool IsConnected()
        {
            bool y = ConnectTimeout == 2;
            return y;
        }

        public bool IsDisconnecting()
        {
            bool y = ConnectTimeout == 3;
            return y;
        }

        /// <summary>
        /// The engine's auto-read follows this flag only while connected. FinishConnect copies the
        /// flag to the engine when the connection completes.
        /// </summary>
        public void SetReadEnabled(bool y)
        {
            lock (SyncRoot)
            {
                readEnabled = y;
                if (ConnectTimeout == 2)
                {
                    engine.SetAutoRead(y);
                }
            }
        }

        public bool GetReadEnabled()
        {
            bool y = readEnabled;
            return y;
        }

        /// <summary>
        /// The delimiter is copied, and it reaches the engine only while connected. Otherwise
        /// ApplyLineSettings applies it at connect time.
        /// </summary>
        public void SetInputData(byte[] y)
        {
            lock (SyncRoot)
            {
                state.InputData = CertificateCodec.CopyBytes(y);
                if (ConnectTimeout == 2)
                {
                    engine.SetDelimiter(state.InputData);
                }
            }
        }

        /// <summary>
        /// Reading is turned off while the delimiter, maximum line length and line mode change
        /// together, and the previous read state is then restored.
        /// </summary>
        public void SetLineOptions(byte[] y, int ab, bool ad)
        {
            lock (SyncRoot)
            {
                bool y2 = GetReadEnabled();
                SetReadEnabled(false);
                SetInputData(y);
                SetMaxLineLength(ab);
                SetLineMode(ad);
                SetReadEnabled(y2);
            }
        }

        public void SetInputDataRange(byte[] y, int ab, int ad)
        {
            SetInputData(CertificateCodec.CopyBytesRange(y, ab, ad));
        }

        public byte[] GetInputData()
        {
            byte[] y = state.InputData;
            return y;
        }

        /// <summary>
        /// Counts the bytes sent in SessionFlags, which GetBytesAvailable reports while SendingFile
        /// is set. The file stream is always closed afterwards. An IOException from opening the
        /// file becomes code 303.
        /// </summary>
        public void ReadFile(string y)
        {
            try
            {
                state.SendingFile = true;
                SessionFlags = 0;
                SendStream(new FileReaderStream(y), true);
            }
            catch (IOException ex)
            {
                string y2 = "Could not open file: " + ArchiveException.GetMessage(ex);
                throw new ArchiveException(303, y2);
            }
        }

        public void ReadStream(StreamAdapter2 y)
        {
            state.SendingFile = false;
            SendStream(y, closeAfterTransfer);
        }

        /// <summary>
        /// Non-blocking engines are refused (702) unless GetStoredString() is non-zero. Data is
        /// read into a buffer of OutBufferSize bytes and each piece is sent through SendPart under
        /// the lock. Read errors become code 305. The stream is closed in the finally only when ab
        /// is set, and close errors are ignored.
        /// </summary>
        public void SendStream(StreamAdapter2 y, bool ab)
        {
            try
            {
                try
                {
                    if (!engine.IsBlocking2() && base.GetStoredString() == 0)
                    {
                        throw new ArchiveException(702, "This operation cannot be performed in a non-blocking manner.");
                    }
                    bool flag = Timeout > 0 && base.LastActivity == 0L;
                    if (flag)
                    {
                        CloseConnection();
                    }
                    try
                    {
                        byte[] array = new byte[GetOutBufferSize()];
                        int num;
                        while ((num = y.Read(array, 0, array.Length)) > 0)
                        {
                            lock (SyncRoot)
                            {
                                SendPart(array, 0, num, 1);
                                if (state.SendingFile)
                                {
                                    SessionFlags += num;
                                }
                            }
                        }
                    }
                    finally
                    {
                        if (flag)
                        {
                            base.LastActivity = 0L;
                            if (SynchronizeEvents)
                            {
                                FinishReceive();
                            }
                        }
                    }
                }
                catch (IOException ex)
                {
                    throw new ArchiveException(305, "Cannot read from stream: " + ArchiveException.GetMessage(ex));
                }
            }
            finally
            {
                try
                {
                    if (ab && y != null)
                    {
                        y.Close();
                    }
                }
                catch (IOException)
                {
                }
            }
        }

        public void SetOutputStream(StreamAdapter2 y)
        {
            state.OutputStream = y;
        }

        /// <summary>
        /// Drops the connection and ignores any error from doing so.
        /// </summary>
        protected internal virtual void OnTimeout()
        {
            try
            {
                ChangeConnection(false, false);
            }
            catch (ArchiveException)
            {
            }
        }

        public void SendUrgent(byte[] y)
        {
            if (y != null && y.Length > 0)
            {
                engine.SendUrgentData(y);
            }
        }

        public void WriteInternal(byte[] y)
        {
            if (y == null || y.Length == 0)
            {
                return;
            }
            Send(y, 0, y.Length);
        }

        /// <summary>
        /// Clears file mode, so GetBytesAvailable goes back to the engine's count. A null array or
        /// zero length returns before the connection check, so it does not throw even when
        /// disconnected.
        /// </summary>
        public virtual void Send(byte[] y, int ab, int ad)
        {
            state.SendingFile = false;
            if (y == null || ad == 0)
            {
                return;
            }
            lock (SyncRoot)
            {
                if (ConnectTimeout != 2)
                {
                    throw new ArchiveException(1117, "Action impossible while not connected.");
                }
                bool flag = Timeout > 0 && base.LastActivity == 0L;
                if (flag)
                {
                    CloseConnection();
                }
                try
                {
                    engine.SendRange(y, ab, ad);
                }
                finally
                {
                    if (flag)
                    {
                        base.LastActivity = 0L;
                        if (SynchronizeEvents)
                        {
                            FinishReceive();
                        }
                    }
                }
            }
        }

        internal void SendChunked(byte[] y, int ab, int ad)
        {
            SendRangeChunked(y, 0, y.Length, ab, ad);
        }

        /// <summary>
        /// Splits the range into pieces of at most af bytes and checks the connection before each
        /// one. For example, 150000 bytes with af 65536 are sent as 65536, 65536 and 18928.
        /// </summary>
        internal void SendRangeChunked(byte[] y, int ab, int ad, int ae, int af)
        {
            lock (SyncRoot)
            {
                while (ad > 0)
                {
                    if (ConnectTimeout != 2)
                    {
                        throw new ArchiveException(1117, "Action impossible while not connected.");
                    }
                    int num = (ad > af) ? af : ad;
                    engine.SendBytesAsync(y, ab, num, ae);
                    ab += num;
                    ad -= num;
                }
            }
        }

        internal void SendWhole(byte[] y, int ab)
        {
            SendRangeChunked(y, 0, y.Length, ab, 65536);
        }

        internal void SendPart(byte[] y, int ab, int ad, int ae)
        {
            SendRangeChunked(y, ab, ad, ae, 65536);
        }

        /// <summary>
        /// Returns 0 when not connected. During a file send it returns the byte count sent so far
        /// instead of readable bytes.
        /// </summary>
        public int GetBytesAvailable()
        {
            int y;
            lock (SyncRoot)
            {
                if (ConnectTimeout != 2)
                {
                    y = 0;
                }
                else if (state.SendingFile)
                {
                    y = SessionFlags;
                }
                else
                {
                    y = engine.GetReadAvailable();
                }
            }
            return y;
        }

        /// <summary>
        /// Also sets the engine's read chunk size. The SOCKS exchange changes the chunk size, and
        /// ApplyLineSettings sets it back to this value after connecting.
        /// </summary>
        public void SetMaxLineLength(int y)
        {
            lock (SyncRoot)
            {
                state.MaxLineLength = y;
                engine.SetReadChunkSize(y);
            }
        }

        public int GetMaxLineLength()
        {
            int y = state.MaxLineLength;
            return y;
        }

        public bool GetUseHttpPolicyFileMethod()
        {
            bool y = engine.GetConnectionFlag();
            return y;
        }

        public void SetUseHttpPolicyFileMethod(bool y)
        {
            lock (SyncRoot)
            {
                engine.SetConnectionFlag(y);
            }
        }

        public void SetBlockingMode(bool y)
        {
            lock (SyncRoot)
            {
                engine.SetLingerEnabled(y);
            }
        }

        public bool GetTcpNoDelay()
        {
            bool y = engine.GetLingerEnabled();
            return y;
        }

        public void SetSingleLineMode(bool y)
        {
            lock (SyncRoot)
            {
                engine.SetOutOfBandInline(y);
            }
        }

        public bool GetSingleLineMode()
        {
            bool y = engine.IsOutOfBandInline();
            return y;
        }

        public void SetTcpNoDelay(bool y)
        {
            lock (SyncRoot)
            {
                engine.SetDebugMode(y);
            }
        }

        public bool GetNoDelay()
        {
            bool y = engine.GetDebugMode();
            return y;
        }

        public void SetBlocking(bool y)
        {
            lock (SyncRoot)
            {
                engine.SetKeepAlive(y);
            }
        }

        public bool GetBlocking()
        {
            bool y = engine.GetKeepAlive();
            return y;
        }

        public virtual void SetInBufferSize(int y)
        {
            lock (SyncRoot)
            {
                engine.SetReceiveBufferSize(y);
            }
        }

        public int GetInBufferSize()
        {
            int y = engine.GetReceiveBufferSize();
            return y;
        }

        public virtual void SetOutBufferSize(int y)
        {
            lock (SyncRoot)
            {
                engine.SetSendBufferSize(y);
            }
        }

        public int GetOutBufferSize()
        {
            int y = engine.GetSendBufferSize();
            return y;
        }

        /// <summary>
        /// A positive timeout also puts the engine into blocking mode, and 0 turns blocking off.
        /// </summary>
        public override void SetTimeout(int y)
        {
            base.SetTimeout(y);
            engine.SetBlocking((y > 0));
        }

        /// <summary>
        /// Builds "CONNECT host:port HTTP/1.0" plus an optional Basic Proxy-Authorization line,
        /// then sends the pending data and the NewLineBytes terminator. With host "h" and port 443
        /// the first line is "CONNECT h:443 HTTP/1.0". The authorization value is sent as
        /// configured.
        /// </summary>
        private void SendTunnelRequest()
        {
            string request = "CONNECT " + base.Endpoint + ":" + ReadTimeout + " HTTP/1.0\r\n";
            string authorization = firewallSettings.GetAuthorization();
            if (ConnectionBase.MeasureLength<string>(authorization, 312, 'Ĭ') > 0)
            {
                request = request + "Proxy-Authorization: Basic " + authorization + "\r\n";
            }
            engine.SendBytes(CertificateCodec.EncodeDefaultBytes(AesCounter.FormatValue<object>(request, 1008, 949)));
            if (pendingData.Length > 0)
            {
                engine.SendBytes(pendingData);
            }
            engine.SendBytes(TextProcessorBase.NewLineBytes);
        }

        /// <summary>
        /// With the line-feed delimiter, ab marks the end of a line. Until the status line is
        /// complete, parts are collected in tunnelBuffer and the last byte is dropped when it is
        /// CR. Later lines are ignored until an empty line or one starting with CR ends the
        /// headers, and only then is the status checked.
        /// </summary>
        private void HandleBasicTunnelResponse(byte[] y, bool ab)
        {
            if (tunnelResponse == null)
            {
                if (ab)
                {
                    tunnelBuffer.AppendRange(y, 0, y.Length);
                    int num = tunnelBuffer.GetLength();
                    if (tunnelBuffer.GetByte(num - 1) == 13)
                    {
                        num--;
                    }
                    tunnelResponse = tunnelBuffer.Slice(0, num);
                    return;
                }
                tunnelBuffer.AppendOrAssign(y);
                return;
            }
            else if (ab && (y.Length == 0 || y[0] == 13))
            {
                try
                {
                    // Offset 9 is the first digit of the status code. For example, "HTTP/1.0 200
                    // Connection established" has '2' (50) there. Any other digit is reported as
                    // an error. A status line shorter than 10 bytes throws inside the try and is
                    // reported as a firewall error.
                    if (tunnelResponse[9] == 50)
                    {
                        OnConnectionComplete();
                    }
                    else
                    {
                        throw new ArchiveException(118, "Firewall error. " + CertificateCodec.DecodeDefaultText(tunnelResponse) + ".");
                    }
                }
                catch (Exception)
                {
                    throw new ArchiveException(118, "Firewall error. " + CertificateCodec.DecodeDefaultText(tunnelResponse) + ".");
                }
            }
        }

        /// <summary>
        /// Type 4 uses the "NTLM" scheme name, and every other type, in practice 5, uses
        /// "Negotiate".
        /// </summary>
        private string GetAuthScheme()
        {
            string scheme = (firewallSettings.GetType() == 4) ? "NTLM" : "Negotiate";
            return scheme;
        }

        /// <summary>
        /// Passes scheme, user, domain, password, host and the converted challenge to the
        /// authenticator. An empty challenge yields the first token. The token is converted to text
        /// and its CRLFs are removed so it fits on one header line. A null token gives "". Any
        /// failure becomes an ArchiveException with code 0.
        /// </summary>
        internal string FormatAuthRequest(string y, string ab, string ad, string ae, string af)
        {
            string empty;
            if (authenticator == null)
            {
                authenticator = new NtlmAuthenticator(false, useSystemSspi);
            }
            try
            {
                object ab2 = CertificateCodec.ApplyFormatOne(CertificateCodec.EncodeAsciiOrLatin1Bytes(af));
                object token = authenticator.GenerateToken(y, ab, domain, ad, ae, ab2 as byte[]);
                if (token == null)
                {
                    empty = "";
                }
                else
                {
                    object value = CertificateCodec.DecodeAsciiOrLatin1(CertificateCodec.ApplyDefaultFormat(token as byte[]));
                    empty = MelmeTro.BeldeVio.ListFormatters.ReplaceText<string, string, string>(value as string, "\r\n", "", 949, 'ϵ');
                }
            }
            catch (Exception ex)
            {
                throw new ArchiveException(0, ArchiveException.GetMessage(ex));
            }
            return empty;
        }

        /// <summary>
        /// Returns "" when no authenticator exists yet. Otherwise converts the text, passes it to
        /// SealMessage with ab and the flag array, and converts the result back to text. Failures
        /// become code 0.
        /// </summary>
        internal string ProcessChallenge(string y, int ab, bool[] ad)
        {
            string s;
            if (authenticator == null)
            {
                s = "";
            }
            else
            {
                try
                {
                    object value = CertificateCodec.ApplyFormatOne(CertificateCodec.EncodeAsciiOrLatin1Bytes(y));
                    object b = authenticator.SealMessage(value as byte[], ab, ad);
                    s = CertificateCodec.DecodeAsciiOrLatin1(CertificateCodec.ApplyDefaultFormat(b as byte[]));
                }
                catch (Exception ex)
                {
                    throw new ArchiveException(0, ArchiveException.GetMessage(ex));
                }
            }
            return s as string;
        }

        /// <summary>
        /// Returns "" without an authenticator. Otherwise the signed bytes are converted to text
        /// with CRLFs removed. Failures become code 0.
        /// </summary>
        internal string SignToken(byte[] y, int ab, bool ad)
        {
            string s;
            if (authenticator == null)
            {
                s = "";
            }
            else
            {
                try
                {
                    object value = authenticator.SignMessage(y, ab, ad);
                    object value2 = CertificateCodec.DecodeAsciiOrLatin1(CertificateCodec.ApplyDefaultFormat(value as byte[]));
                    s = MelmeTro.BeldeVio.ListFormatters.ReplaceText<string, string, string>(value2 as string, "\r\n", "", 572, 'ɼ');
                }
                catch (Exception ex)
                {
                    throw new ArchiveException(0, ArchiveException.GetMessage(ex));
                }
            }
            return s as string;
        }

        /// <summary>
        /// After ProcessChallenge, builds a buffer whose first byte is 1, followed by three zero
        /// bytes and the encoded text, and signs it. For "ok" the buffer is six bytes long.
        /// </summary>
        internal string BuildAuthResponse(string y, string ab)
        {
            string s;
            if (authenticator == null)
            {
                s = "";
            }
            else
            {
                bool[] array = new bool[1];
                ProcessChallenge(y, 0, array);
                byte[] obj = CertificateCodec.EncodeDefaultBytes(ab);
                byte[] array2 = new byte[4 + obj.Length];
                array2[0] = 1;
                Array.Copy(obj, 0, array2, 4, obj.Length);
                s = SignToken(array2, 0, true);
            }
            return s as string;
        }

        /// <summary>
        /// First round of the authenticated tunnel. It sends a CONNECT with a token made from an
        /// empty challenge and asks the proxy to keep the connection open. It then moves to step 1
        /// to wait for the 401 or 407 status line.
        /// </summary>
        private void SendNtlmTunnelRequest()
        {
            string token = FormatAuthRequest(GetAuthScheme(), firewallSettings.GetUser(), firewallSettings.GetPassword(), GetRemoteHost(), "");
            string request = string.Concat(new object[]
            {
                "CONNECT ",
                base.Endpoint,
                ":",
                ReadTimeout,
                " HTTP/1.0\r\nProxy-Authorization: ",
                GetAuthScheme(),
                " ",
                token,
                "\r\nProxy-Connection: Keep-Alive\r\n\r\n"
            });
            engine.SendBytes(CertificateCodec.EncodeDefaultBytes(AesCounter.FormatValue<object>(request, 192, 133)));
            if (pendingData.Length > 0)
            {
                engine.SendBytes(pendingData);
            }
            firewallState = 1;
        }

        /// <summary>
        /// With line mode on, ab marks a complete line. Parts are collected in LineBuffer and
        /// nothing is parsed until a line is complete.
        /// </summary>
        private void HandleNtlmTunnelResponse(byte[] y, bool ab)
        {
            state.LineBuffer.AppendOrAssign(y);
            if (!ab)
            {
                return;
            }
            string line = "";
            int num = 0;
            int num2 = 0;
            string code = "";
            string reason = "";
            switch (firewallState)
            {
                // The status code is the text between the first and second spaces. For "HTTP/1.0
                // 407 Proxy Authentication Required" the spaces are at 8 and 12, so the code is
                // "407". Any code other than 401 or 407 drops the connection, reports the line and
                // throws.
                case 1:
                    {
                        line = state.LineBuffer.ToTextAll();
                        num = ItemFilter.IndexOfChar<string>(line, ' ', 640, 650);
                        num2 = RsbPanel.IndexOfChar<string>(line, ' ', num + 1, 'Õ', 'Ì');
                        code = ByteConverter.SubstringRange(line, num + 1, num2);
                        reason = ByteConverter.SubstringFrom(line, num2 + 1);
                        int num3 = PacketHandler.ParseInt<string>(code, 235, 222);
                        if (num3 != 401 && num3 != 407)
                        {
                            ChangeConnection(false, false);
                            OnErrorReported(118, line);
                            throw new ArchiveException(118, "Firewall error: " + num3 + " " + reason);
                        }
                        state.LineBuffer.Reset();
                        contentLength = -1;
                        firewallState = 2;
                        return;
                    }
                // Content-Length sets the body size. A Proxy-Authenticate value longer than the
                // scheme name plus one has its text after "scheme " saved as the challenge, so
                // "NTLM abc" stores "abc". An empty line ends the headers, and a zero length goes
                // straight to the body step.
                case 2:
                    {
                        line = state.LineBuffer.ToTextAll();
                        string name = HeaderCollection.ExtractName(line);
                        string value = HeaderCollection.ExtractValue(line);
                        if (ByteConverter.EqualsIgnoreCase(name, "Content-Length"))
                        {
                            contentLength = PacketHandler.ParseInt<string>(value, 847, 890);
                            bodyRead = 0;
                        }
                        else if (ByteConverter.EqualsIgnoreCase(name, "Proxy-Authenticate"))
                        {
                            string scheme = GetAuthScheme();
                            if (ConnectionBase.MeasureLength<string>(value, 956, 'Ψ') > ConnectionBase.MeasureLength<string>(scheme, 997, 'ϱ') + 1)
                            {
                                tunnelBuffer.AssignString(ByteConverter.SubstringFrom(value, ConnectionBase.MeasureLength<string>(scheme, 845, '͙') + 1));
                            }
                        }
                        if (ab && y.Length == 0)
                        {
                            firewallState = 3;
                            if (contentLength == 0)
                            {
                                goto case 3;
                            }
                        }
                        state.LineBuffer.Reset();
                        return;
                    }
                // Adds two per line on top of its length for the line ending. With no
                // Content-Length header the limit stays -1, so the first body line satisfies it.
                // The second CONNECT carries the token built from the saved challenge, and the
                // counters are cleared before step 4.
                case 3:
                    bodyRead += y.Length + 2;
                    state.LineBuffer.Reset();
                    if (bodyRead >= contentLength)
                    {
                        string token = FormatAuthRequest(GetAuthScheme(), firewallSettings.GetUser(), firewallSettings.GetPassword(), GetRemoteHost(), tunnelBuffer.ToTextAll());
                        string request = string.Concat(new object[]
                        {
                            "CONNECT ",
                            GetRemoteHost(),
                            ":",
                            GetRemotePort(),
                            " HTTP/1.0\r\nProxy-Authorization: ",
                            GetAuthScheme(),
                            " ",
                            token,
                            "\r\nProxy-Connection: Keep-Alive\r\n\r\n"
                        });
                        engine.SendBytes(CertificateCodec.EncodeDefaultBytes(request));
                        bodyRead = (contentLength = 0);
                        firewallState = 4;
                    }
                    return;
                // The second status line must have a code starting with '2'. Any other code drops
                // the connection, reports the saved challenge text and throws 118.
                case 4:
                    line = state.LineBuffer.ToTextAll();
                    num = ItemFilter.IndexOfChar<string>(line, ' ', 847, 837);
                    num2 = CacheAccess.IndexOfText<string, string>(line, " ", num + 1, 1011, 977);
                    code = ByteConverter.SubstringRange(line, num + 1, num2);
                    reason = ByteConverter.SubstringFrom(line, num2 + 1);
                    if (CharAccessor.CharAt<string>(code, 0, 'ĺ', 369) != '2')
                    {
                        ChangeConnection(false, false);
                        OnErrorReported(118, tunnelBuffer.ToTextAll());
                        throw new ArchiveException(118, "Firewall error: " + code + " " + reason);
                    }
                    state.LineBuffer.Reset();
                    firewallState = 5;
                    return;
                // In step 5 the loop skips the remaining headers until the blank line, and then
                // the connection completes.
                case 5:
                    break;
                default:
                    return;
            }
            state.LineBuffer.Reset();
            if (ab && y.Length == 0)
            {
                OnConnectionComplete();
            }
        }

        /// <summary>
        /// Builds a SOCKS4 CONNECT request: version 4, command 1, port high byte then low byte,
        /// four address bytes, the user id and a zero terminator. For example, port 8080 gives
        /// bytes 31 and 144. A host that is not dotted IPv4 is first resolved and Endpoint
        /// replaced. A failed resolve throws 118, which SendSocks4aRequest catches.
        /// </summary>
        private void SendSocks4Request()
        {
            byte[] array = EncodeAddress(base.Endpoint);
            if (array[0] != 1)
            {
                try
                {
                    base.Endpoint = FileHelper.ResolveHost(base.Endpoint, GetUseIPv6());
                    array = EncodeAddress(base.Endpoint);
                }
                catch (Exception)
                {
                    throw new ArchiveException(118, "Firewall error. Only resolved ip addresses are accepted.");
                }
            }
            byte[] value = CertificateCodec.EncodeDefaultBytes(firewallSettings.GetUser());
            byte[] array2 = new byte[value.Length + 9];
            array2[0] = 4;
            array2[1] = 1;
            array2[2] = (byte)(ReadTimeout >> 8);
            array2[3] = (byte)(ReadTimeout & 255);
            Array.Copy(array, 1, array2, 4, 4);
            Array.Copy(value, 0, array2, 8, value.Length);
            array2[array2.Length - 1] = 0;
            engine.SendBytes(array2);
        }

        /// <summary>
        /// Byte 1 holds the reply code. For example, 91 maps to index 1, "Request rejected or
        /// failed.", and a code with no entry reports "&lt;not known&gt;".
        /// </summary>
        private void HandleSocks4Response(byte[] y, bool ab)
        {
            string x;
            if (y[1] == 90)
            {
                OnConnectionComplete();
            }
            else
            {
                try
                {
                    x = y[1] + ": " + socks4Errors[(int)(y[1] - 90)];
                }
                catch (Exception)
                {
                    x = y[1] + ": <not known>";
                }
                throw new ArchiveException(118, "Firewall error. " + x + ".");
            }
        }

        private void SendSocks4aRequest()
        {
            try
            {
                SendSocks4Request();
            }
            catch (ArchiveException ex)
            {
                ArchiveException ex2 = ex;
                if (ex2.GetCode() == 118)
                {
                    byte[] value = CertificateCodec.EncodeDefaultBytes(firewallSettings.GetUser());
                    byte[] array = EncodeAddress(base.Endpoint);
                    int num = array.Length;
                    byte[] array2 = new byte[8 + value.Length + 1 + (num - 2) + 1];
                    array2[0] = 4;
                    array2[1] = 1;
                    array2[2] = (byte)(ReadTimeout >> 8);
                    array2[3] = (byte)(ReadTimeout & 255);
                    array2[4] = array2[5] = array2[6] = 0;
                    array2[7] = 1;
                    Array.Copy(value, 0, array2, 8, value.Length);
                    array2[8 + value.Length] = 0;
                    Array.Copy(array, 2, array2, 9 + value.Length, num - 2);
                    array2[array2.Length - 1] = 0;
                    engine.SendBytes(array2);
                    return;
                }
                throw ex2;
            }
        }

        /// <summary>
        /// SOCKS5 greeting offering two methods: 0 (no authentication) and 2 (user name and
        /// password).
        /// </summary>
        private void SendSocks5Greeting()
        {
            byte[] array = new byte[4];
            array[0] = 5;
            array[1] = 2;
            array[2] = 0;
            array[3] = 2;
            engine.SendBytes(array);
        }

        /// <summary>
        /// User name and password request: version 1, user length, user bytes, password length and
        /// password bytes. The lengths are cast to byte, so the server gets only the low eight bits
        /// of a longer length.
        /// </summary>
        private void SendSocks5Credentials()
        {
            byte[] value = CertificateCodec.EncodeDefaultBytes(firewallSettings.GetUser());
            byte[] value2 = CertificateCodec.EncodeDefaultBytes(firewallSettings.GetPassword());
            byte[] array = new byte[3 + value.Length + value2.Length];
            array[0] = 1;
            array[1] = (byte)value.Length;
            Array.Copy(value, 0, array, 2, value.Length);
            array[2 + value.Length] = (byte)value2.Length;
            Array.Copy(value2, 0, array, 3 + value.Length, value2.Length);
            engine.SendBytes(array);
        }

        private byte[] EncodeAddress(string y)
        {
            StringTokenizer tokenizer = new StringTokenizer(y, ".");
            byte[] array = new byte[5];
            array[0] = 1;
            int num = 1;
            while (tokenizer.HasMoreTokens())
            {
                try
                {
                    if (num > 4)
                    {
                        num = 6;
                        break;
                    }
                    array[num++] = (byte)PacketHandler.ParseInt<string>(tokenizer.NextToken(), 515, 566);
                }
                catch (FormatException)
                {
                    num = 6;
                }
            }
            if (num == 1 || num == 6)
            {
                byte b = (byte)ConnectionBase.MeasureLength<string>(y, 118, 'b');
                array = new byte[(int)b + 2];
                array[0] = 3;
                array[1] = b;
                Array.Copy(CertificateCodec.EncodeDefaultBytes(y), 0, array, 2, (int)b);
            }
            return array;
        }

        /// <summary>
        /// Reply headers are read in five-byte chunks: version, reply code, reserved, address type
        /// and the first address byte. Listener mode clears the local and remote endpoints so the
        /// two BIND replies can fill them, and sends BIND instead of CONNECT.
        /// </summary>
        private void SendSocks5Command()
        {
            boundAddress = null;
            engine.SetReadChunkSize(5);
            if (state.FirewallListener)
            {
                localHost = "";
                localPort = 0;
                base.Endpoint = "";
                ReadTimeout = 0;
                SendSocks5Bind();
                return;
            }
            SendSocks5Connect();
        }

        private void SendSocks5Connect()
        {
            byte[] array = EncodeAddress(base.Endpoint);
            int num = array.Length;
            var array2 = new byte[num + 5];
            array2[0] = 5;
            array2[1] = 1;
            array2[2] = 0;
            Array.Copy(array, 0, array2, 3, num);
            array2[3 + num] = (byte)(ReadTimeout >> 8);
            array2[4 + num] = (byte)(ReadTimeout & 255);
            engine.SendBytes(array2);
        }

        /// <summary>
        /// BIND with an empty host name and port 0, leaving the proxy to choose the listening
        /// address.
        /// </summary>
        private void SendSocks5Bind()
        {
            byte[] array = EncodeAddress("");
            int num = array.Length;
            byte[] array2 = new byte[num + 5];
            array2[0] = 5;
            array2[1] = 2;
            array2[2] = 0;
            Array.Copy(array, 0, array2, 3, num);
            array2[3 + num] = 0;
            array2[4 + num] = 0;
            engine.SendBytes(array2);
        }

        /// <summary>
        /// The first address byte came with the header, so the rest is sized from it: IPv4 needs 3
        /// more bytes plus a 2-byte port (5). A host name of length n needs n plus 2. IPv6 needs 15
        /// plus 2 (17). Any other address type throws 118. The next chunk is then handled in step
        /// 4.
        /// </summary>
        private void ReadSocks5AddressHeader(byte y, byte ab)
        {
            int num;
            string address;
            switch (y)
            {
                case 1:
                    address = (ab & 255) + ".";
                    num = 5;
                    break;
                case 3:
                    address = "";
                    num = (byte)(ab + 2);
                    break;
                case 4:
                    address = CertificateCodec.ByteToHexPair((int)ab) + ":";
                    num = 17;
                    break;
                default:
                    throw new ArchiveException(118, "Firewall error. " + CertificateCodec.BytesToHexText(tunnelResponse) + ".");
            }
            if (state.FirewallListener)
            {
                boundAddress = address;
            }
            firewallState = 4;
            engine.SetReadChunkSize(num);
        }

        /// <summary>
        /// Outside listener mode the address is not needed and the connection completes. For IPv4
        /// the three remaining octets are appended and the port is read from index 3. A name uses
        /// all but the last two bytes. IPv6 appends 15 hex pairs and reads the port from index 15.
        /// The first BIND reply fills localHost and waits for the second, which fills Endpoint and
        /// completes.
        /// </summary>
        private void ReadSocks5Address(byte[] y)
        {
            if (boundAddress == null)
            {
                OnConnectionComplete();
                return;
            }
            int i;
            int ab;
            try
            {
                if (Matcher.Contains<string, string>(boundAddress, ".", 514, 567))
                {
                    i = 3;
                    boundAddress = boundAddress + (y[0] & byte.MaxValue) + "." + (y[1] & byte.MaxValue) + "." + (y[2] & byte.MaxValue);
                }
                else if (ConnectionBase.MeasureLength<string>(boundAddress, 117, 'a') == 0)
                {
                    i = y.Length - 2;
                    boundAddress = CertificateCodec.DecodeAsciiOrLatin1Range(y, 0, i);
                }
                else
                {
                    for (i = 0; i < 15; i++)
                    {
                        boundAddress = boundAddress + CertificateCodec.ByteToHexPair((int)y[i]);
                        if (i < 14)
                        {
                            boundAddress = boundAddress + ":";
                        }
                    }
                }
                ab = (int)((y[i] & byte.MaxValue) << 8 | (y[i + 1] & byte.MaxValue));
            }
            catch (Exception)
            {
                throw new ArchiveException(118, "Firewall error. " + CertificateCodec.BytesToHexText(tunnelResponse) + ".");
            }
            if (ConnectionBase.MeasureLength<string>(localHost, 361, 'Ž') == 0)
            {
                localHost = boundAddress;
                localPort = ab;
                firewallState = 3;
            }
            else
            {
                base.Endpoint = boundAddress;
                ReadTimeout = ab;
                OnConnectionComplete();
            }
            boundAddress = null;
        }

        /// <summary>
        /// Step 1 reads the method the server chose: 2 sends credentials, 0 sends the command, and
        /// anything else fails. Step 2 needs status 0. Step 3 reads the reply header, mapping a
        /// non-zero code through socks5Errors, or "Unassigned" when the code is out of range. Step
        /// 4 reads the address.
        /// </summary>
        private void HandleSocks5Response(byte[] y, bool ab)
        {
            switch (firewallState)
            {
                case 1:
                    if (y[1] == 2)
                    {
                        firewallState = 2;
                        SendSocks5Credentials();
                        return;
                    }
                    if (y[1] == 0)
                    {
                        firewallState = 3;
                        SendSocks5Command();
                        return;
                    }
                    if (y[1] == 255)
                    {
                        firewallState = 0;
                        throw new ArchiveException(118, "Firewall error. Authentication method not accepted by server.");
                    }
                    throw new ArchiveException(118, "Firewall error. Authentication method not accepted by server.");
                case 2:
                    if (y[1] == 0)
                    {
                        firewallState = 3;
                        SendSocks5Command();
                        return;
                    }
                    throw new ArchiveException(118, "Firewall error. User " + firewallSettings.GetUser() + " not accepted.");
                case 3:
                    if (y[1] == 0)
                    {
                        ReadSocks5AddressHeader(y[3], y[4]);
                        return;
                    }
                    string message;
                    try
                    {
                        message = y[1] + ": " + socks5Errors[(int)y[1]];
                    }
                    catch (Exception)
                    {
                        message = y[1] + ": Unassigned";
                    }
                    throw new ArchiveException(118, "Firewall error." + message + ".");
                case 4:
                    ReadSocks5Address(y);
                    return;
                default:
                    return;
            }
        }

        /// <summary>
        /// Restores the application's delimiter, line length and line mode, which the proxy
        /// exchange overrides.
        /// </summary>
        private void ApplyLineSettings()
        {
            engine.SetDelimiter(state.InputData);
            engine.SetReadChunkSize(state.MaxLineLength);
            engine.SetLineMode(singleLineMode);
        }

        /// <summary>
        /// An error reports the disconnect and ends the connect attempt with that error. Otherwise
        /// line mode is turned off and the first message for the firewall type is sent, with read
        /// settings chosen for its replies: line-feed lines for the plain tunnel, line mode for
        /// NTLM or Negotiate, 8-byte chunks for SOCKS4 and 2 bytes for the SOCKS5 method reply.
        /// With no firewall the connection completes at once. A failure returns a waiting connect
        /// to state 0 and closes the engine.
        /// </summary>
        internal void OnFirewallResponse(ArchiveException y)
        {
            if (y != null)
            {
                ReportConnectionStatus("Remote host disconnected.", y);
                SetError(y);
                FinishSslConnect(y);
                return;
            }
            StartRecording();
            try
            {
                if (firewallSettings != null && firewallSettings.GetType() != 0)
                {
                    engine.SetLineMode(false);
                    switch (firewallSettings.GetType())
                    {
                        case 1:
                            engine.SetDelimiter(TextProcessorBase.LineFeedBytes);
                            tunnelBuffer.Reset();
                            tunnelResponse = null;
                            SendTunnelRequest();
                            return;
                        case 4:
                        case 5:
                            engine.SetLineMode(true);
                            tunnelBuffer.Reset();
                            tunnelResponse = null;
                            SendNtlmTunnelRequest();
                            return;
                        case 2:
                            engine.SetDelimiter(TextProcessorBase.EmptyBytes);
                            engine.SetReadChunkSize(8);
                            SendSocks4Request();
                            return;
                        case 6:
                            engine.SetDelimiter(TextProcessorBase.EmptyBytes);
                            engine.SetReadChunkSize(8);
                            SendSocks4aRequest();
                            return;
                        case 3:
                            firewallState = 1;
                            engine.SetDelimiter(TextProcessorBase.EmptyBytes);
                            engine.SetReadChunkSize(2);
                            SendSocks5Greeting();
                            return;
                        default:
                            return;
                    }
                }
                OnConnectionComplete();
            }
            catch (ArchiveException ex)
            {
                SetError(ex);
                if (state.ConnectMode == 1)
                {
                    ConnectTimeout = 0;
                }
                try
                {
                    engine.ConnectInternal(false, false);
                }
                catch (ArchiveException)
                {
                }
            }
        }

        /// <summary>
        /// Input is ignored once an error is recorded. While connected, a pending ReadLine collects
        /// bytes until a line completes, and other data goes to the output stream, whose write
        /// errors are recorded. Every connected chunk is also passed to OnDataReceived. Before the
        /// connected state, direct connections wait in 100 ms steps for state 2 while the socket is
        /// unchanged. Proxy connections send the chunk to the handler for their type.
        /// </summary>
        internal void HandleIncomingData(byte[] y, bool ab)
        {
            if (PrimaryError != null)
            {
                return;
            }
            if (ConnectTimeout == 2)
            {
                if (responseLine == null)
                {
                    state.LineBuffer.AppendOrAssign(y);
                    if (ab)
                    {
                        responseLine = state.LineBuffer.ToText();
                        state.LineBuffer.Reset();
                        SetReadEnabled(false);
                    }
                }
                else
                {
                    try
                    {
                        if (state.OutputStream != null)
                        {
                            state.OutputStream.Write(y);
                        }
                    }
                    catch (Exception ex)
                    {
                        SetError(ex);
                    }
                }
                OnDataReceived(y, ab);
                return;
            }
            try
            {
                if (firewallSettings == null || firewallSettings.GetType() == 0)
                {
                    object obj = engine.GetCurrentSocket();
                    while (obj == engine.GetCurrentSocket() && ConnectTimeout != 3)
                    {
                        FileHelper.Wait(SyncRoot, 100);
                        if (ConnectTimeout == 2)
                        {
                            HandleIncomingData(y, ab);
                            break;
                        }
                    }
                }
                else
                {
                    switch (firewallSettings.GetType())
                    {
                        case 1:
                            HandleBasicTunnelResponse(y, ab);
                            return;
                        case 4:
                        case 5:
                            HandleNtlmTunnelResponse(y, ab);
                            return;
                        case 2:
                        case 6:
                            HandleSocks4Response(y, ab);
                            return;
                        case 3:
                            HandleSocks5Response(y, ab);
                            return;
                        default:
                            return;
                    }
                }
            }
            catch (ArchiveException ex3)
            {
                SetError(ex3);
                if (state.ConnectMode == 1)
                {
                    ConnectTimeout = 0;
                }
                try
                {
                    engine.ConnectInternal(false, false);
                }
                catch (ArchiveException)
                {
                }
            }
        }

        /// <summary>
        /// Records the error and resets handshake progress. A connect in progress ends with the
        /// recorded error, or 32000 if there is none. An established or closing connection is
        /// reported as disconnected.
        /// </summary>
        internal void OnConnectFailed(ArchiveException y)
        {
            if (y != null)
            {
                SetError(y);
            }
            StopRecording();
            handshakeState = 0;
            if (ConnectTimeout == 1)
            {
                FinishSslConnect(PrimaryError ?? new ArchiveException(32000, "Could not establish connection."));
            }
            else if (ConnectTimeout != 0)
            {
                OnDisconnected(PrimaryError);
            }
            if (firewallSettings != null)
            {
                firewallSettings.SetConnected(false);
            }
        }

        internal void OnSslFailure(ArchiveException y)
        {
            if (ConnectTimeout == 2)
            {
                ReportError(y);
            }
        }

        /// <summary>
        /// Normally ready once connected. In start mode 1, ready means the handshake has finished.
        /// </summary>
        internal void CheckHandshake()
        {
            bool ready = ConnectTimeout == 2;
            if (HandshakeState == 1)
            {
                ready = handshakeState == 3;
            }
            if (ready)
            {
                FireReadyToSend();
            }
        }

        /// <summary>
        /// Chooses SecureChannel when PlatformSecurity is set and SslConnection otherwise, and
        /// configures it from the SSL fields. The server name is the remote host in client mode and
        /// the local host otherwise. The engine is connected if needed. With y seconds, for example
        /// 20 giving 20000 ms, it waits until the handshake finishes or the state changes, and
        /// throws 32000 if the state fell to 0. It returns true whenever it does not throw.
        /// </summary>
        private bool NegotiateSsl(int y)
        {
            bool result;
            lock (SyncRoot)
            {
                IDataHandler et = null;
                if (!IsRunning())
                {
                    et = new SecureChannel(IsSecured, state.UseDefaultCredentials, GetSslCipherStrength(), GetSslProvider(), GetSslSecurityFlags(), reuseSslSession, certChainFlags);
                }
                else
                {
                    et = new SslConnection(IsSecured);
                }
                et.SetLogger(this);
                et.SetLocalCertificate(sslCert);
                et.SetRequireClientCertificate(IsFirewallEnabled());
                et.SetSession(sessionObject);
                et.SetSessionCache(clientHandler);
                et.SetProtocolFlags(sslProtocols);
                et.SetServerName(IsSecured ? GetRemoteHost() : GetLocalHost());
                et.SetReuseSession(reuseSslSession);
                et.SetCipherList(cipherSuites);
                engine.BeginReceive(et);
                try
                {
                    if (!engine.IsConnected2())
                    {
                        engine.ConnectInternal(true, true);
                    }
                }
                catch (Exception ex)
                {
                    throw new ArchiveException(ex);
                }
                if (y > 0)
                {
                    long num = ArrayCopier.CurrentMillis() + (long)(y * 1000);
                    int current = ConnectTimeout;
                    while (handshakeState != 3 && ConnectTimeout == current)
                    {
                        WaitFor((int)(num - ArrayCopier.CurrentMillis()));
                    }
                    if (ConnectTimeout == 0)
                    {
                        throw new ArchiveException(32000, "Remote host disconnected during SSL negotiation.");
                    }
                }
                result = true;
            }
            return result;
        }

        /// <summary>
        /// Reports the proxy step first when one was used, then the remote connection, and then
        /// finishes the connection.
        /// </summary>
        private void OnConnectionComplete()
        {
            if (firewallSettings != null && firewallSettings.GetType() != 0)
            {
                ReportConnectionStatus("Firewall connection complete.", null);
            }
            ReportConnectionStatus("Remote host connection complete.", null);
            FinishConnect();
        }

        /// <summary>
        /// Automatic reading is turned off while the connection is finished. Strategy 1 negotiates
        /// SSL at once. Strategy 2 on its first pass reads CRLF lines and returns, and on a later
        /// pass negotiates. On success the application's line settings, the connected state and its
        /// read flag are applied, and waiting threads are woken. Any failure ends the connection
        /// with that error.
        /// </summary>
        private void FinishConnect()
        {
            try
            {
                engine.SetAutoRead(false);
                bool flag = true;
                switch (connectStrategy)
                {
                    case 1:
                        flag = NegotiateSsl((base.LastActivity != 0L) ? Timeout : 20);
                        break;
                    case 2:
                        {
                            int num = handshakeState;
                            if (num == 1)
                            {
                                handshakeState = 2;
                                engine.SetDelimiter(TextProcessorBase.NewLineBytes);
                                engine.SetAutoRead(true);
                                return;
                            }
                            if (num != 2)
                            {
                                break;
                            }
                            flag = NegotiateSsl((base.LastActivity != 0L) ? Timeout : 20);
                            break;
                        }
                }
                if (flag)
                {
                    ApplyLineSettings();
                    FinishSslConnect(null);
                    engine.SetAutoRead(readEnabled);
                    FileHelper.PulseAll(SyncRoot);
                }
            }
            catch (ArchiveException ex)
            {
                SetError(ex);
                FinishSslConnect(ex);
                try
                {
                    engine.ConnectInternal(false, false);
                }
                catch (ArchiveException)
                {
                }
            }
        }

        /// <summary>
        /// Wakes threads waiting on SyncRoot and then waits in 20 ms steps until the dispatcher is
        /// idle or an error is recorded.
        /// </summary>
        internal void PumpEvents()
        {
            FileHelper.PulseAll(SyncRoot);
            while (PrimaryError == null && !state.Dispatcher.IsIdle())
            {
                WaitFor(20);
            }
        }

        /// <summary>
        /// Raises the interrupt and drops the connection under the lock, ignoring any disconnect
        /// error.
        /// </summary>
        public override void Abort()
        {
            lock (SyncRoot)
            {
                RaiseInterrupted();
                try
                {
                    ChangeConnection(false, false);
                }
                catch (ArchiveException)
                {
                }
            }
        }

        internal void OnStatusChanged(string y)
        {
            ReportStatus(y);
        }

        /// <summary>
        /// Off the master thread, the status is queued for the master thread and this call waits
        /// until it has been delivered. On it, the status is passed to the receiver if one is set.
        /// </summary>
        public virtual void ReportStatus(string y)
        {
            bool flag;
            if (MasterThread != null)
            {
                flag = (FileHelper.GetCurrentThread() == MasterThread);
            }
            else
            {
                flag = true;
            }
            if (!flag)
            {
                state.Dispatcher.SetUser(y);
                PumpEvents();
                return;
            }
            if (state.EventReceiver != null)
            {
                state.EventReceiver.ReportStatus(y);
            }
        }

        internal void VerifyServerCertificate(byte[] y, string ab, string ad, string ae, bool[] af)
        {
            OnSslServerAuthentication(y, ab, ad, ae, af);
        }

        /// <summary>
        /// af[0] is the accept flag, filled in here and then passed on to the receiver.
        /// AcceptAnyServerCert forces acceptance. Otherwise, if a client certificate is set and the
        /// flag is still false, an encoding equal to "*" accepts any server, and any other encoding
        /// accepts only a byte-for-byte match with y. The server certificate is stored before the
        /// receiver is called.
        /// </summary>
        public virtual void OnSslServerAuthentication(byte[] y, string ab, string ad, string ae, bool[] af)
        {
            bool flag;
            if (MasterThread != null)
            {
                flag = (FileHelper.GetCurrentThread() == MasterThread);
            }
            else
            {
                flag = true;
            }
            if (!flag)
            {
                state.Dispatcher.SetToken(y, ab, ad, ae, af);
                PumpEvents();
                return;
            }
            Certificate x = GetClientCertificate();
            if (acceptAnyServerCert)
            {
                af[0] = true;
            }
            else if (x != null)
            {
                byte[] array = x.GetEncodedCertificate();
                if (!af[0] && array.Length > 0)
                {
                    if (CertificateCodec.BytesEqual(array, anyCertificate))
                    {
                        af[0] = true;
                    }
                    else
                    {
                        af[0] = CertificateCodec.SameCertificateBytes(array, y);
                    }
                }
            }
            state.ServerCertificate = new Certificate(y);
            if (state.EventReceiver != null)
            {
                state.EventReceiver.OnSslServerAuthentication(y, ab, ad, ae, af);
            }
        }

        /// <summary>
        /// Success caches the session object for later reuse. Failure records the error and drops
        /// the connection. The connected state is confirmed when connected or on error.
        /// handshakeState becomes 3 in both cases, which ends the wait in NegotiateSsl.
        /// </summary>
        internal void OnSslHandshakeDone(ArchiveException y)
        {
            bool flag;
            if (MasterThread != null)
            {
                flag = (FileHelper.GetCurrentThread() == MasterThread);
            }
            else
            {
                flag = true;
            }
            if (!flag)
            {
                state.Dispatcher.SetAbort(y);
                PumpEvents();
                return;
            }
            if (y == null)
            {
                ReportConnectionStatus("SSL handshake complete.", PrimaryError);
                sessionObject = engine.GetSecureChannel().GetSessionObject();
            }
            else
            {
                SetError(y);
                ReportConnectionStatus("SSL connection broken.", PrimaryError);
                try
                {
                    ChangeConnection(false, false);
                }
                catch (ArchiveException)
                {
                }
            }
            if (ConnectTimeout == 2 || y != null)
            {
                FinishSslConnect(y);
            }
            handshakeState = 3;
        }

        internal void ResetHandshake()
        {
            handshakeState = 0;
        }

        /// <summary>
        /// Off the master thread the result is queued. On it, the status is reported and
        /// CompleteSslHandshake runs.
        /// </summary>
        internal void OnSslStatus(ArchiveException y, object ab, object ad)
        {
            bool flag;
            if (MasterThread != null)
            {
                flag = (FileHelper.GetCurrentThread() == MasterThread);
            }
            else
            {
                flag = true;
            }
            if (!flag)
            {
                state.Dispatcher.SetResponse(y, ab, ad);
                PumpEvents();
                return;
            }
            if (y != null)
            {
                SetError(y);
                ReportConnectionStatus("SSL connection broken.", PrimaryError);
            }
            else
            {
                ReportConnectionStatus("SSL handshake complete.", PrimaryError);
            }
            CompleteSslHandshake(y, ab, ad, false);
        }

        /// <summary>
        /// Same as OnSslStatus but without the thread check, so it always runs on the calling
        /// thread.
        /// </summary>
        internal void OnSslStatusDirect(ArchiveException y, object ab, object ad)
        {
            if (y != null)
            {
                SetError(y);
                ReportConnectionStatus("SSL connection broken.", PrimaryError);
            }
            else
            {
                ReportConnectionStatus("SSL handshake complete.", PrimaryError);
            }
            CompleteSslHandshake(y, ab, ad, true);
        }

        /// <summary>
        /// Without a recorded error, reading resumes. With one, the connection is dropped.
        /// handshakeState then becomes 3 in both cases.
        /// </summary>
        internal void CompleteSslHandshake(ArchiveException y, object ab, object ad, bool ae)
        {
            if (PrimaryError == null)
            {
                engine.ReadPending = true;
                engine.ContinueReceive();
            }
            else
            {
                try
                {
                    ChangeConnection(false, false);
                }
                catch (ArchiveException)
                {
                }
            }
            if (ConnectTimeout == 2 || y != null)
            {
                FinishSslConnect(y);
            }
            handshakeState = 3;
        }

        /// <summary>
        /// Only when IsRetrying is set, a master thread exists and this is another thread is the
        /// status queued for the master thread. A null error is reported as code 0 with "OK".
        /// </summary>
        public void ReportConnectionStatus(string y, ArchiveException ab)
        {
            if (IsRetrying && MasterThread != null && FileHelper.GetCurrentThread() != MasterThread)
            {
                state.Dispatcher.SetNamedError(y, ab);
                PumpEvents();
                return;
            }
            if (ab == null)
            {
                FireConnectionStatus(y, 0, "OK", "");
                return;
            }
            FireConnectionStatus(y, ab.GetCode(), ab.GetDescription(), "");
        }

        /// <summary>
        /// Off the master thread this is queued. Otherwise the state becomes 2 on success or 0 on
        /// error, the firewall settings record the result, and Connected fires with code 0 or the
        /// error's code. After a successful proxy connection, ReadyToSend also fires.
        /// </summary>
        public void FinishSslConnect(ArchiveException y)
        {
            if (MasterThread != null && FileHelper.GetCurrentThread() != MasterThread)
            {
                state.Dispatcher.CaptureError(y);
                PumpEvents();
                return;
            }
            ConnectTimeout = ((y == null) ? 2 : 0);
            if (firewallSettings != null)
            {
                firewallSettings.SetConnected(ConnectTimeout == 2);
            }
            if (y == null)
            {
                FireConnected(0, "OK");
                if (firewallSettings != null && firewallSettings.GetType() != 0)
                {
                    FireReadyToSend();
                    return;
                }
            }
            else
            {
                FireConnected(y.GetCode(), y.GetDescription());
            }
        }

        /// <summary>
        /// Resets the state to 0 and reports and fires the disconnect with the error's code, or 0
        /// and "OK". The credential handle is kept only when SSL session reuse is on, so it is
        /// available for the next connection.
        /// </summary>
        public void OnDisconnected(ArchiveException y)
        {
            if (MasterThread != null && FileHelper.GetCurrentThread() != MasterThread)
            {
                state.Dispatcher.CaptureFailure(y);
                PumpEvents();
                return;
            }
            handshakeState = 0;
            ConnectTimeout = 0;
            if (firewallSettings != null)
            {
                firewallSettings.SetConnected(false);
            }
            ReportConnectionStatus("Remote host disconnected.", y);
            if (y != null)
            {
                FireDisconnected(y.GetCode(), y.GetDescription());
            }
            else
            {
                FireDisconnected(0, "OK");
            }
            if (!reuseSslSession)
            {
                ReleaseSecHandle();
            }
        }

        public virtual void FireConnected(int y, string ab)
        {
            if (state.Events != null)
            {
                state.Events.OnConnected(y, ab);
            }
        }

        public virtual void FireConnectionStatus(string y, int ab, string ad, string ae)
        {
            if (state.Events != null)
            {
                state.Events.OnConnectionStatus(y, ab, ad);
            }
        }

        public virtual void OnDataReceived(byte[] y, bool ab)
        {
            if (state.Events != null)
            {
                state.Events.OnDataIn(y, ab);
            }
        }

        public virtual void OnProgress(int y, byte[] ab)
        {
        }

        public override void OnErrorReported(int y, string ab)
        {
            if (state.Events != null)
            {
                state.Events.OnError(y, ab);
            }
        }

        public virtual void FireReadyToSend()
        {
            if (state.Events != null)
            {
                state.Events.OnReadyToSend();
            }
        }

        public virtual void FireDisconnected(int y, string ab)
        {
            if (state.Events != null)
            {
                state.Events.OnDisconnected(y, ab);
            }
        }

        /// <summary>
        /// socks5Errors lists the texts for SOCKS5 reply codes 0 to 8, and socks4Errors the texts
        /// for codes 90 to 93 stored from index 0. anyCertificate holds the bytes of "*" used when
        /// checking server certificates.
        /// </summary>
        static FirewallTcpClient()
        {
            string[] array = new string[9];
            array[0] = "";
            array[1] = "General SOCKS server failure.";
            array[2] = "Connection not allowed by ruleset.";
            array[3] = "Network unreachable.";
            array[4] = "Host unreachable.";
            array[5] = "Connection refused.";
            array[6] = "TTL expired.";
            array[7] = "Command not supported.";
            array[8] = "Address type not supported.";
            socks5Errors = array;
            array = new string[4];
            array[0] = "";
            array[1] = "Request rejected or failed.";
            array[2] = "Request rejected because SOCKS server cannot connect to identd on the client.";
            array[3] = "Request rejected because the client program and identd report different user-ids.";
            socks4Errors = array;
            anyCertificate = CertificateCodec.EncodeDefaultBytes("*");
        }
    }
}
