/*
 * Manages one TCP connection that can be tunnelled through an HTTP, NTLM/Negotiate, SOCKS4,
 * SOCKS4a or SOCKS5 proxy and optionally wrapped in SSL, on top of the socketEngine. Callers
 * configure it through setters or ParseConfigProperty, then Connect points the engine at the proxy
 * or the target. HandleDisconnect, when given no error, starts the proxy handshake, and
 * HandleReceived feeds each incoming chunk to that handshake's reader until CompleteConnection and
 * FinishConnect apply SSL and line settings and mark the link ready. readyState (0 idle, 1
 * connecting, 2 connected, 3 closing) gates the setters and sends, and most public calls hold
 * syncRoot. Callbacks raised off masterThread are queued on pendingCommand and waited for in
 * ProcessPending, and blocking calls loop on WaitForEvents until readyState or lastResponse
 * changes.
 */
using System;
using System.IO;

namespace QuadeRix
{
    internal class FirewallConnection : CodecBase2, IItemProperties, IBlobHandler
    {
        /// <summary>
        /// Error codes used with ProtocolException. This class itself throws, among others, 211 for
        /// a wrong state, 1117 when not connected, 118 for proxy failures and 32000 for a closed
        /// connection.
        /// </summary>
        public const int ErrorRemotePortChange = 100;

        public const int ErrorRemoteHostChange = 101;

        public const int ErrorCertificateFlags = 102;

        public const int ErrorAlreadyConnected = 104;

        public const int ErrorLocalPortChange = 106;

        public const int ErrorLocalHostChange = 107;

        public const int ErrorSslCertRelated = 109;

        public const int ErrorFirewallAuth = 112;

        public const int ErrorTimeout2 = 113;

        public const int ErrorSslConfig = 116;

        public const int ErrorInvalidHandle = 117;

        public const int ErrorSslSecurity = 135;

        public const int ErrorCertStore = 143;

        public const int ErrorInvalidState2 = 211;

        public const int ErrorConnectedState = 212;

        public const int ErrorPrivateKeyMissing = 223;

        public const int ErrorSslProtocol = 276;

        public const int ErrorCertificateMissing = 281;

        public const int ErrorX509Missing = 282;

        public const int ErrorGeneral = 1000;

        public const int ErrorAlreadyConnecting = 1105;

        public const int ErrorNotConnected = 1117;

        public const int ErrorSslSession = 1118;

        public const int ErrorSslBinding = 1120;

        public const int ErrorNonBlocking = 13001;

        public const int ErrorStreamRead = 13003;

        public const int ErrorConnectionClosed = 32000;

        public const int ErrorFirewall = 118;

        public const int SocksVersion4Reply = 0;

        public const int AuthNoneMethod = 1;

        public const int AuthGssapiMethod = 2;

        public const int AuthUserPassMethod = 3;

        public const int AuthNoAcceptable = 4;

        public const int ProxyStateIdle = 5;

        public const int ProxyStateGreeting = 6;

        public const int ProxyStateConnected = 7;

        /// <summary>
        /// Names for the readyState values. The class compares readyState with the literals 0 to 3,
        /// which match these names.
        /// </summary>
        public const int ReadyStateNone = 0;

        public const int ReadyStateConnecting = 1;

        public const int ReadyStateConnected = 2;

        public const int ReadyStateClosing = 3;

        /// <summary>
        /// Reason texts indexed directly by the SOCKS5 reply code. Index 0 is success and stays
        /// empty.
        /// </summary>
        private static string[] Socks5Errors;

        /// <summary>
        /// Reason texts for SOCKS4 reply codes 90 to 93, indexed by the code minus 90.
        /// </summary>
        private static string[] Socks4Errors;

        /// <summary>
        /// Connection state from 0 to 3. It is changed by UpdateConnection, FinishWithError,
        /// OnDisconnected and the error paths. The wait loops in UpdateConnection and SetupSsl spin
        /// until it changes.
        /// </summary>
        private int readyState;
        /// <summary>
        /// Step counter for the proxy handshake in progress. SOCKS5 uses 1 for the method reply, 2
        /// for the auth reply, 3 for the request reply and 4 for the address tail. The
        /// NTLM/Negotiate path uses 1 to 5. UpdateConnection resets it to 0 on every connect.
        /// </summary>
        private int uD;
        /// <summary>
        /// UpdateConnection sets this to 1 when the caller waits for the state change and to 2
        /// otherwise. The receive and handshake error handlers drop readyState to 0 only when it is
        /// 1.
        /// </summary>
        private int ua;
        /// <summary>
        /// Body bytes of the proxy's 401/407 reply counted so far. They are compared with base.uy,
        /// which holds that reply's Content-Length.
        /// </summary>
        private int up;
        /// <summary>
        /// Bytes handed to SendChunked while OpenFile streams a file. GetAvailableBytes reports
        /// this count instead of the engine's while readingFromFile is set.
        /// </summary>
        private int fileBytesRead;
        private bool useSsl;
        private bool keepConnected;

        /// <summary>
        /// Line terminator given to the engine once connected. It is kept here so ApplyLineSettings
        /// can restore it after the proxy handshake replaced the engine's value.
        /// </summary>
        private byte[] terminator;

        private bool singleLineMode;

        /// <summary>
        /// Target host. With a proxy the socket goes to the proxy host and this name travels inside
        /// the proxy request. SendSocks4Connect may replace it with a resolved address, and the
        /// second SOCKS5 BIND reply overwrites it with the peer's address.
        /// </summary>
        private string remoteHost;

        /// <summary>
        /// Port reported by GetLocalPort while connected, filled from the first SOCKS5 BIND reply.
        /// A value of 0 means the engine's own port is reported.
        /// </summary>
        protected internal int localPortOverride;

        /// <summary>
        /// Reported by GetLocalHost while connected and non-empty. It is emptied before a SOCKS5
        /// BIND so ReadSocks5Address can tell the first reply, seen while it is still empty, from
        /// the second.
        /// </summary>
        protected internal string localHost;

        protected internal SocketConnection3 socketEngine;

        /// <summary>
        /// Value of the Domain property. It is passed to the authenticator alongside the user and
        /// password when NTLM/Negotiate tokens are built.
        /// </summary>
        protected internal string localHostAddress;

        /// <summary>
        /// Created lazily by BuildAuthToken and kept across both CONNECT rounds, so the second
        /// token answers within the same context. DecryptToken and EncryptToken return "" until it
        /// exists.
        /// </summary>
        private shared30l.NtlmAuthenticator authenticator;

        protected internal bool useSystemSspi;

        private string kerberosSpn;

        /// <summary>
        /// Proxy settings. They can be null after SetFirewallSettings(null), so each use checks for
        /// null and the configuration branches recreate them. Type 0 means a direct connection.
        /// </summary>
        protected internal FirewallSettings2 firewallSettings;

        /// <summary>
        /// Status line of the HTTP CONNECT reply without its trailing CR. It is null while that
        /// line is still being read.
        /// </summary>
        private byte[] proxyStatusLine;

        /// <summary>
        /// When true, the SOCKS5 path sends BIND instead of CONNECT. It can change only while idle
        /// or closing.
        /// </summary>
        private bool firewallListener;

        /// <summary>
        /// Queue of callbacks deferred to masterThread. GetCodePageFlag or OnSocketTimeout runs
        /// them.
        /// </summary>
        private PendingCommand pendingCommand;

        /// <summary>
        /// The encoded bytes of "*". A certificate holder whose raw bytes equal these accepts any
        /// server certificate.
        /// </summary>
        private static byte[] wildcardBytes;

        /// <summary>
        /// Receives data that arrives while connected and no ReadString call is waiting for a line.
        /// </summary>
        private InputStream inputHandler;

        /// <summary>
        /// Whether SendStream(InputStream) closes the stream when done. It defaults to true.
        /// </summary>
        protected internal bool closeAfterTransfer;

        /// <summary>
        /// Set by OpenFile and cleared by SendStream(InputStream) and Send, so GetAvailableBytes
        /// knows which counter to report.
        /// </summary>
        private bool readingFromFile;

        private CryptoConstants cryptoConstants;

        /// <summary>
        /// Server certificate seen by the most recent ValidateCredentials call.
        /// </summary>
        private Certificate lastCertificate;

        /// <summary>
        /// Defaults to "*" and is handed to the SSL session by SetupSsl.
        /// </summary>
        internal string cipherSuites;

        internal int sslProtocols;

        internal int sslCipherStrength;

        /// <summary>
        /// Stored by SetSslSecurityFlags (the SSLSecurityFlags entry) and passed to the platform
        /// session. certChainFlagsValue, by contrast, holds the CertChainFlags entry.
        /// </summary>
        internal int certChainFlags;

        internal int certChainFlagsValue;

        /// <summary>
        /// "*" stands for the default provider name that GetSslProvider reports.
        /// </summary>
        public string sslProvider;

        /// <summary>
        /// Certificate the server must present. ValidateCredentials compares it byte by byte unless
        /// its bytes are the wildcard.
        /// </summary>
        private Certificate sslCertHolder;

        /// <summary>
        /// Local certificate for the SSL session. SetSslCertificate requires it to carry a private
        /// key.
        /// </summary>
        protected internal Certificate sslCert;

        /// <summary>
        /// Reaches 3 once an SSL handshake has finished, which ends the wait loop in SetupSsl.
        /// FinishConnect moves it from 1 to 2 in mode 2, and connect and disconnect reset it to 0.
        /// </summary>
        protected internal int sslState;

        /// <summary>
        /// Copied from base.uq by ApplyConnectionMode on each connect. FinishConnect treats 1 as
        /// SSL right away, 2 as SSL after a line exchange and 3 as no SSL.
        /// </summary>
        protected internal int connectionMode;

        private bool useDefaultCredentials;

        /// <summary>
        /// Sink for AppendText and certificate checks, set by SetEventSink.
        /// </summary>
        private IBlobHandler blobHandler;

        /// <summary>
        /// Line returned by ReadResponseLine. null means a reader is waiting and HandleReceived
        /// should fill it.
        /// </summary>
        protected internal string lastResponse;

        protected internal bool eventSinkAssigned;

        /// <summary>
        /// Holds several settings under generic names. IsValid is the blocking-write flag, Offset
        /// the buffer size (2048 by default), Length the remote port and Name the partial SOCKS5
        /// address. Input and Output are receive buffers, IsOpen is accept-any-certificate, Payload
        /// the resumable SSL session, Source the session cache and Handle the credentials handle.
        /// </summary>
        private PgpVerifyProcessor.CryptoHandleState handleState;

        /// <summary>
        /// Creates a connection without a socket; Connect opens one later.
        /// </summary>
        public FirewallConnection(object eventSink, object owner)
            : this(eventSink, (System.Net.Sockets.Socket)null, owner)
        {
        }

        /// <summary>
        /// Every field gets its default before SetEventSink runs, so the sink test can override
        /// base.uq. With an IBlobHandler sink uq becomes 0, which ApplyConnectionMode later turns
        /// into mode 1 (SSL right after connecting); otherwise it stays 3. When an existing socket
        /// is passed, its remote address and port are copied so GetRemoteHost and GetRemotePort
        /// describe it.
        /// </summary>
        public FirewallConnection(object eventSink, System.Net.Sockets.Socket socket, object owner) : base(owner)
        {
            readyState = 0;
            uD = 0;
            ua = 0;
            handleState.IsValid = true;
            terminator = ProviderBase.EmptyBytes;
            // Default buffer size, handed to the engine by ApplyLineSettings after connecting.
            handleState.Offset = 2048;
            handleState.Length = 0;
            remoteHost = "";
            localPortOverride = 0;
            localHost = "";
            handleState.Name = "";
            socketEngine = null;
            localHostAddress = "";
            authenticator = null;
            useSystemSspi = false;
            kerberosSpn = "";
            firewallSettings = new FirewallSettings2();
            base.M = ProviderBase.EmptyBytes;
            handleState.Input = new ByteBuffer6();
            handleState.Output = new ByteBuffer6();
            base.uy = 0;
            up = 0;
            proxyStatusLine = ProviderBase.EmptyBytes;
            firewallListener = false;
            pendingCommand = null;
            base.R = false;
            inputHandler = null;
            closeAfterTransfer = true;
            base.B = true;
            readingFromFile = false;
            fileBytesRead = 0;
            cryptoConstants = new CryptoConstants();
            handleState.Handle = null;
            lastCertificate = null;
            cipherSuites = "*";
            sslProtocols = 255;
            sslCipherStrength = 40;
            certChainFlags = 0;
            certChainFlagsValue = 0;
            handleState.Payload = null;
            handleState.Source = null;
            sslProvider = "*";
            sslCertHolder = null;
            sslCert = null;
            sslState = 0;
            base.uq = 3;
            connectionMode = 3;
            // SSL role flag. SetupSsl uses the remote host as the target name when it is true and
            // the local host when it is false.
            useSsl = true;
            useDefaultCredentials = false;
            keepConnected = false;
            handleState.IsOpen = false;
            blobHandler = null;
            lastResponse = "";
            base.y = null;
            eventSinkAssigned = false;
            SetEventSink(eventSink);
            if (eventSinkAssigned)
            {
                base.uq = 0;
            }
            pendingCommand = new PendingCommand(this);
            socketEngine = new RelayConnection(this, socket, owner);
            if (socket != null)
            {
                remoteHost = NetworkHelpers.GetRemoteAddressText(socket);
                handleState.Length = NetworkHelpers.GetRemotePort(socket);
            }
        }

        /// <summary>
        /// A sink can implement ISegmentWriter, IBlobHandler or both, and each role is stored
        /// separately. eventSinkAssigned reflects only the IBlobHandler test. A sink that is not an
        /// IBlobHandler leaves an earlier blobHandler in place.
        /// </summary>
        public virtual void SetEventSink(object sink)
        {
            if (sink is ISegmentWriter)
            {
                base.y = (ISegmentWriter)sink;
            }
            if (sink is IBlobHandler)
            {
                blobHandler = (IBlobHandler)sink;
            }
            eventSinkAssigned = sink is IBlobHandler;
        }

        /// <summary>
        /// Runs only when disposing and isDirty is false. It frees the SSL credentials handle first
        /// and then closes without waiting. Close errors are swallowed so base disposal always
        /// runs.
        /// </summary>
        public override void Dispose4(bool disposing)
        {
            if (disposing && !isDirty)
            {
                ClearSecurityContext();
                try
                {
                    UpdateConnection(false, false);
                }
                catch (Exception)
                {
                }
            }
            base.Dispose4(disposing);
        }

        public void EnableBuffer(bool value)
        {
            base.B = value;
        }

        public bool GetLocalPath()
        {
            return base.B;
        }

        /// <summary>
        /// Get/set dispatcher for named configuration entries. Each branch returns the current
        /// value as text when r.q() is true and otherwise stores a value read from r; setters
        /// return "". Unlisted names fall through to the base class. Setters go through the public
        /// methods, so their state checks apply: LocalHost, for example, throws 107 while a
        /// connection is in progress.
        /// </summary>
        protected internal override string ParseConfigProperty(ConfigReader r)
        {
            if (r.q("Domain"))
            {
                if (r.q())
                {
                    return localHostAddress;
                }
                localHostAddress = r.m();
            }
            else if (r.q("LocalHost"))
            {
                if (r.q())
                {
                    return GetLocalHost();
                }
                SetLocalHost(r.T());
            }
            else if (r.q("LocalPort"))
            {
                if (r.q())
                {
                    return MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", (object)GetLocalPort(), 108, 97);
                }
                SetLocalPort(r.D());
            }
            else if (r.q("FirewallData"))
            {
                if (r.q())
                {
                    return DataCodec.DecodeDefault(GetInputBuffer());
                }
                // Goes through SetInputBytes, so it fails with 211 unless idle or closing. The
                // stored bytes follow the CONNECT headers sent to an HTTP or NTLM/Negotiate proxy.
                SetInputBytes(DataCodec.EncodeDefault(r.m()));
            }
            else if (r.q("FirewallListener"))
            {
                if (r.q())
                {
                    return MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", (object)ThrowPendingErrors(), 946, 959);
                }
                // Also allowed only while idle or closing, because SendSocks5Request reads the
                // flag when the request goes out.
                SetFirewallListener(r.F());
            }
            else if (r.q("SingleLineMode"))
            {
                if (r.q())
                {
                    return MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", (object)IsSingleLineMode(), 112, 125);
                }
                SetSingleLineMode(r.F());
            }
            else if (r.q("TcpNoDelay"))
            {
                if (r.q())
                {
                    return MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", (object)IsNoDelay(), 147, 158);
                }
                SetNoDelay(r.F());
            }
            else if (r.q("InBufferSize"))
            {
                if (r.q())
                {
                    return MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", (object)GetInBufferSize(), 798, 787);
                }
                SetInBufferSize(r.D());
            }
            else if (r.q("OutBufferSize"))
            {
                if (r.q())
                {
                    return MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", (object)GetMaxLineLength(), 242, 255);
                }
                SetMaxLineLength(r.D());
            }
            else if (r.q("MaxLineLength"))
            {
                if (r.q())
                {
                    return MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", (object)GetOutBufferSize(), 550, 555);
                }
                SetOutBufferSize(r.D());
            }
            else if (r.q("UseHTTPPolicyFileMethod"))
            {
                if (r.q())
                {
                    return MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", (object)IsHttpPolicyFile(), 239, 226);
                }
                SetHttpPolicyFile(r.F());
            }
            else if (r.q("hf13FireConnectionStatusFromMainThread"))
            {
                if (r.q())
                {
                    return MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", (object)base.R, 630, 635);
                }
                base.R = r.F();
            }
            else if (r.q("HF12FireFromMasterThread"))
            {
                if (r.q())
                {
                    return MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", (object)base.GetSourcePath(), 624, 637);
                }
                base.SetSilent(r.F());
            }
            else if (r.q("UseIPv6"))
            {
                if (r.q())
                {
                    return MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", (object)GetUseIPv6(), 31, 18);
                }
                SetAutoCreate(r.F());
            }
            else if (r.q("IgnoreResetErrors"))
            {
                if (r.q())
                {
                    return MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", (object)socketEngine.GetReportErrors(), 350, 339);
                }
                socketEngine.SetReportErrors(r.F());
            }
            else if (r.q("MustUseThreadPool"))
            {
                if (r.q())
                {
                    return MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", (object)socketEngine.isClosing, 200, 197);
                }
                socketEngine.isClosing = r.F();
            }
            else if (r.q("Blocking"))
            {
                if (r.q())
                {
                    return MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", (object)socketEngine.GetSocketBlocking(), 287, 274);
                }
                socketEngine.SetSocketBlocking(r.F());
            }
            else if (r.q("ForceDisconnectOnSSLExpiredContext"))
            {
                if (r.q())
                {
                    return MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", (object)FinishRequest(), 486, 491);
                }
                SetBaseFlag(r.F());
            }
            else if (r.q("CertChainFlags"))
            {
                if (r.q())
                {
                    return MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", (object)certChainFlagsValue, 620, 609);
                }
                certChainFlagsValue = r.D();
            }
            else if (r.q("GracefullyShutDownSSL"))
            {
                if (r.q())
                {
                    return MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", (object)socketEngine.GetSuspended(), 280, 277);
                }
                socketEngine.SetSuspended(r.F());
            }
            else if (r.q("SSLEnabledCipherSuites"))
            {
                if (r.q())
                {
                    return GetSslCipherSuites();
                }
                SetSslCipherSuites(r.m());
            }
            else if (r.q("ReuseSSLSession"))
            {
                if (r.q())
                {
                    return MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", (object)GetLastError(), 824, 821);
                }
                SetKeepConnected(r.F());
            }
            else if (r.q("SSLProvider"))
            {
                if (r.q())
                {
                    return PathAndCryptoSupport.JoinPaths<string, string>("", GetSslProvider(), 685, 650);
                }
                SetSslProvider(r.T());
            }
            else if (r.q("SSLCipherStrength"))
            {
                if (r.q())
                {
                    return MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", (object)GetSslCipherStrength(), 497, ProviderBase.ErrorConnectionLost);
                }
                SetSslCipherStrength(r.D());
            }
            else if (r.q("SSLEnabledProtocols"))
            {
                if (r.q())
                {
                    return MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", (object)GetSslProtocols(), 941, 928);
                }
                SetSslProtocols(r.D());
            }
            else if (r.q("SSLSecurityFlags"))
            {
                if (r.q())
                {
                    return MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", (object)GetSslSecurityFlags(), 603, 598);
                }
                SetSslSecurityFlags(r.D());
            }
            else if (r.q("SSLClientMode"))
            {
                if (r.q())
                {
                    return MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", (object)IsSslClientMode(), 127, 114);
                }
                SetSslClientMode(r.F());
            }
            else if (r.q("UseDefaultCredentials"))
            {
                if (r.q())
                {
                    return MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", (object)UseDefaultCredentials(), 912, 925);
                }
                SetDefaultCredentials(r.F());
            }
            else if (r.q("AcceptAnyServerCert"))
            {
                if (r.q())
                {
                    return MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", (object)IsAcceptAnyServerCert(), 231, 234);
                }
                SetAcceptAnyServerCert(r.F());
            }
            else if (r.q("FirewallAutoDetect"))
            {
                // firewallSettings can be null after SetFirewallSettings(null), so each firewall
                // entry recreates default settings before reading or writing them.
                if (firewallSettings == null)
                {
                    firewallSettings = new FirewallSettings2();
                }
                if (r.q())
                {
                    return MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", (object)firewallSettings.GetAutoDetect(), 951, 954);
                }
                firewallSettings.SetAutoDetect(r.F());
            }
            else if (r.q("FirewallType"))
            {
                if (firewallSettings == null)
                {
                    firewallSettings = new FirewallSettings2();
                }
                if (r.q())
                {
                    return MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", (object)firewallSettings.GetNamespaceUri(), 178, 191);
                }
                // The type selects the handshake in HandleDisconnect: 0 direct, 1 HTTP CONNECT, 2
                // SOCKS4, 3 SOCKS5, 4 NTLM, 5 Negotiate and 6 SOCKS4a.
                firewallSettings.SetFirewallType(r.D());
            }
            else if (r.q("FirewallHost"))
            {
                if (firewallSettings == null)
                {
                    firewallSettings = new FirewallSettings2();
                }
                if (r.q())
                {
                    return firewallSettings.GetHost();
                }
                firewallSettings.SetHost(r.T());
            }
            else if (r.q("FirewallPort"))
            {
                if (firewallSettings == null)
                {
                    firewallSettings = new FirewallSettings2();
                }
                if (r.q())
                {
                    return MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", (object)firewallSettings.GetPort2(), 141, 128);
                }
                firewallSettings.SetPort(r.D());
            }
            else if (r.q("FirewallUser"))
            {
                if (firewallSettings == null)
                {
                    firewallSettings = new FirewallSettings2();
                }
                if (r.q())
                {
                    return firewallSettings.GetUser();
                }
                firewallSettings.SetUser(r.T());
            }
            else if (r.q("FirewallPassword"))
            {
                if (firewallSettings == null)
                {
                    firewallSettings = new FirewallSettings2();
                }
                if (r.q())
                {
                    return firewallSettings.GetPassword();
                }
                firewallSettings.SetPassword(r.T());
            }
            else if (r.q("FirewallAuthorization"))
            {
                if (firewallSettings == null)
                {
                    firewallSettings = new FirewallSettings2();
                }
                if (r.q())
                {
                    return firewallSettings.GetAuthorization();
                }
                // SendHttpConnect sends this value as given after "Proxy-Authorization: Basic ".
                firewallSettings.SetAuthorization(r.T());
            }
            else if (r.q("CloseStreamAfterTransfer"))
            {
                if (r.q())
                {
                    return closeAfterTransfer + "";
                }
                closeAfterTransfer = r.F();
            }
            else if (r.q("UseSystemSSPI"))
            {
                if (r.q())
                {
                    return useSystemSspi + "";
                }
                // Read only when BuildAuthToken first creates the authenticator. Changing it
                // afterwards does not affect an authenticator that already exists.
                useSystemSspi = r.F();
            }
            else if (r.q("KerberosSPN"))
            {
                if (r.q())
                {
                    return kerberosSpn;
                }
                kerberosSpn = r.T();
            }
            else
            {
                return base.ParseConfigProperty(r);
            }
            return "";
        }

        internal void TryReadBuffer(bool value)
        {
            socketEngine.SetSocketBlocking(value);
        }

        internal bool IsMono()
        {
            return socketEngine.GetSocketBlocking();
        }

        internal bool FinishRequest()
        {
            return socketEngine.GetPersistent();
        }

        internal void SetBaseFlag(bool value)
        {
            socketEngine.SetPersistent(value);
        }

        internal object GetSourcePath()
        {
            return handleState.Payload;
        }

        /// <summary>
        /// Payload carries the resumable SSL session. OnSslComplete stores it and SetupSsl offers
        /// it to the next session.
        /// </summary>
        internal void SetSessionState(object session)
        {
            handleState.Payload = session;
        }

        public void SetAutoCreate(bool value)
        {
            socketEngine.SetUseIPv6(value);
        }

        public bool GetUseIPv6()
        {
            return socketEngine.GetUseIPv6();
        }

        /// <summary>
        /// Called from finally blocks when base.u is true. Deferred callbacks run directly here
        /// only when there is no master thread; otherwise OnSocketTimeout runs them on that thread.
        /// </summary>
        internal void GetCodePageFlag()
        {
            GetCompressionLevel();
            if (masterThread == null)
            {
                pendingCommand.Run();
            }
        }

        /// <summary>
        /// Runs the base event processing first. Then, only on the master thread, it schedules an
        /// engine flush under the lock, runs deferred callbacks and calls base.ThrowPendingErrors.
        /// The finally block makes this happen even when the base processing throws.
        /// </summary>
        internal override void OnSocketTimeout(int timeout)
        {
            try
            {
                base.OnSocketTimeout(timeout);
            }
            finally
            {
                if ((object)NetworkHelpers.GetCurrentThread() == (object)masterThread)
                {
                    object lockObj;
                    MelmeTro.includes.mysqlPortSettingsForm_rst.SyncAcquire<object>(lockObj = syncRoot, '\u035C', 885);
                    try
                    {
                        socketEngine.ScheduleFlush();
                    }
                    finally
                    {
                        ResponseWrapper.ReleaseLock<object>(lockObj, 'w', 112);
                    }
                    pendingCommand.Run();
                    base.ThrowPendingErrors();
                }
            }
        }

        public bool Restart()
        {
            return closeAfterTransfer;
        }

        public void SetCloseAfterTransfer(bool value)
        {
            closeAfterTransfer = value;
        }

        public bool IsSingleLineMode()
        {
            return singleLineMode;
        }

        /// <summary>
        /// Enabling the mode while B is set turns blocking writes off first. The engine is told
        /// right away only when connected; otherwise ApplyLineSettings passes the stored flag when
        /// the connection completes.
        /// </summary>
        public void SetSingleLineMode(bool value)
        {
            object lockObj;
            MelmeTro.includes.mysqlPortSettingsForm_rst.SyncAcquire<object>(lockObj = syncRoot, 'ǅ', 492);
            try
            {
                singleLineMode = value;
                if (value && base.B)
                {
                    SetBlockingWrite(false);
                }
                if (readyState == 2)
                {
                    socketEngine.SetReadPaused(value);
                }
            }
            finally
            {
                ResponseWrapper.ReleaseLock<object>(lockObj, 'P', 87);
            }
        }

        /// <summary>
        /// Refused with 211 while connecting or connected, because the choice between BIND and
        /// CONNECT is made when the SOCKS5 request is sent.
        /// </summary>
        public void SetFirewallListener(bool value)
        {
            object lockObj;
            MelmeTro.includes.mysqlPortSettingsForm_rst.SyncAcquire<object>(lockObj = syncRoot, 'Η', 958);
            try
            {
                if (readyState != 0 && readyState != 3)
                {
                    throw new ProtocolException(211, "Action impossible in control's present state.");
                }
                firewallListener = value;
            }
            finally
            {
                ResponseWrapper.ReleaseLock<object>(lockObj, 'Ʊ', 438);
            }
        }

        public bool ThrowPendingErrors()
        {
            return firewallListener;
        }

        public string GetResultChildren()
        {
            return kerberosSpn;
        }

        public bool GetLastError()
        {
            return keepConnected;
        }

        public void SetKeepConnected(bool value)
        {
            keepConnected = value;
        }

        /// <summary>
        /// Stores base.uq, which ApplyConnectionMode copies into connectionMode on the next
        /// connect. It is refused with 212 while connecting or connected.
        /// </summary>
        public void SetSslStartMode(int mode)
        {
            object lockObj;
            MelmeTro.includes.mysqlPortSettingsForm_rst.SyncAcquire<object>(lockObj = syncRoot, 'Ÿ', 337);
            try
            {
                if (readyState == 1 || readyState == 2)
                {
                    throw new ProtocolException(ErrorConnectedState, "Action impossible while connected.");
                }
                base.uq = mode;
            }
            finally
            {
                ResponseWrapper.ReleaseLock<object>(lockObj, 'Ϛ', 989);
            }
        }

        public int GetSyncRoot()
        {
            return base.uq;
        }

        /// <summary>
        /// 0 maps to 1, so an unset mode means SSL right after connecting; 2 and 3 pass through
        /// unchanged. This runs at the start of every connect.
        /// </summary>
        internal virtual void ApplyConnectionMode()
        {
            connectionMode = base.uq == 0 ? 1 : base.uq;
        }

        public bool IsSslClientMode()
        {
            return useSsl;
        }

        public void SetSslClientMode(bool value)
        {
            useSsl = value;
        }

        public bool UseDefaultCredentials()
        {
            return useDefaultCredentials;
        }

        public void SetDefaultCredentials(bool value)
        {
            useDefaultCredentials = value;
        }

        /// <summary>
        /// Managed SSL is used exactly when the platform security API flag is off. SetupSsl chooses
        /// the session class on this result.
        /// </summary>
        public bool UseManagedSsl()
        {
            return !ProviderBase.UsePlatformSecurityApi;
        }

        public void Reconnect()
        {
            StartSslCore();
        }

        /// <summary>
        /// Detaches the SSL stream handler from the engine and marks the handshake as not done.
        /// </summary>
        internal void ResetWaitState()
        {
            socketEngine.DetachStreamHandler();
            sslState = 0;
        }

        /// <summary>
        /// Uses base.timeout while a deadline is running and 20 otherwise.
        /// </summary>
        protected internal void StartSslCore()
        {
            StartSsl(deadline != 0L ? base.timeout : 20);
        }

        /// <summary>
        /// Needs a live connection. If the handshake fails, the connection is closed without
        /// waiting, an error from that close is dropped and the original error is rethrown.
        /// </summary>
        internal void StartSsl(int timeout)
        {
            object lockObj;
            MelmeTro.includes.mysqlPortSettingsForm_rst.SyncAcquire<object>(lockObj = syncRoot, 'ǌ', 485);
            try
            {
                if (!IsConnected())
                {
                    throw new ProtocolException(211, "StartSSL can only be invoked while the control is connected.");
                }
                try
                {
                    SetupSsl(timeout);
                }
                catch (ProtocolException ex)
                {
                    try
                    {
                        UpdateConnection(false, false);
                    }
                    catch (ProtocolException)
                    {
                    }
                    throw ex;
                }
            }
            finally
            {
                ResponseWrapper.ReleaseLock<object>(lockObj, 'E', 66);
            }
        }

        public void SetSslCertHolder(Certificate certificate)
        {
            sslCertHolder = certificate;
        }

        public Certificate GetSslCertHolder()
        {
            return sslCertHolder;
        }

        public Certificate GetSslCertificate()
        {
            return sslCert;
        }

        /// <summary>
        /// null clears the certificate without checks. Otherwise a missing private key gives 223,
        /// and on the platform API a zero store handle gives 281.
        /// </summary>
        public void SetSslCertificate(Certificate certificate)
        {
            if (certificate != null)
            {
                if (!certificate.HasPrivateKey())
                {
                    throw new ProtocolException(ErrorPrivateKeyMissing, "SSLCert must have a private key.");
                }
                if (ProviderBase.UsePlatformSecurityApi && WhoisClient2.IsSameHandle(certificate.GetStoreHandle(), System.IntPtr.Zero, 580, 601))
                {
                    throw new ProtocolException(281, "SSLCert must have an X509 certificate.");
                }
            }
            sslCert = certificate;
        }

        public void SetSslProvider(string provider)
        {
            object lockObj;
            MelmeTro.includes.mysqlPortSettingsForm_rst.SyncAcquire<object>(lockObj = syncRoot, 'ǲ', 475);
            try
            {
                sslProvider = DataCodec.NullToEmpty(provider);
            }
            finally
            {
                ResponseWrapper.ReleaseLock<object>(lockObj, 'ǅ', 450);
            }
        }

        /// <summary>
        /// A provider matching "*" is reported under the default provider name; any other value is
        /// returned unchanged.
        /// </summary>
        public string GetSslProvider()
        {
            if (TextHelper2.Matches<string, string>(sslProvider, "*", 634, 589))
            {
                return "Microsoft Unified Security Protocol Provider";
            }
            return sslProvider;
        }

        /// <summary>
        /// Stored in handleState.IsOpen. When it is true, ValidateCredentials accepts every server
        /// certificate before any other check.
        /// </summary>
        public void SetAcceptAnyServerCert(bool value)
        {
            handleState.IsOpen = value;
        }

        public bool IsAcceptAnyServerCert()
        {
            return handleState.IsOpen;
        }

        public virtual void OnFlagChanged(bool value)
        {
        }

        /// <summary>
        /// Passed to SetRequireClientCertificate in SetupSsl. It is false here and can be
        /// overridden.
        /// </summary>
        public virtual bool IsFlagged()
        {
            return false;
        }

        public Certificate GetLastCertificate()
        {
            return lastCertificate;
        }

        public void SetSslCipherStrength(int strength)
        {
            sslCipherStrength = strength;
        }

        public int GetSslCipherStrength()
        {
            return sslCipherStrength;
        }

        public string GetSslCipherSuites()
        {
            return cipherSuites;
        }

        public void SetSslCipherSuites(string suites)
        {
            cipherSuites = suites;
        }

        public void SetSslProtocols(int protocols)
        {
            sslProtocols = protocols;
        }

        public int GetSslProtocols()
        {
            return sslProtocols;
        }

        public void SetSslSecurityFlags(int flags)
        {
            certChainFlags = flags;
        }

        public int GetSslSecurityFlags()
        {
            return certChainFlags;
        }

        internal void SetSecurityContext(EntryCache cache)
        {
            handleState.Source = cache;
        }

        /// <summary>
        /// Frees the credentials handle once and nulls it, so repeated calls from Dispose4 and
        /// OnDisconnected do nothing.
        /// </summary>
        internal void ClearSecurityContext()
        {
            if ((object)handleState.Handle != null)
            {
                LongKeyCipher.FreeCredentials<nsoftware.Sys.Internal.Public.SecHandle>(handleState.Handle, '8', 13);
                handleState.Handle = null;
            }
        }

        /// <summary>
        /// Swaps the engine's socket. This is allowed only when fully disconnected.
        /// </summary>
        public virtual void Open(System.Net.Sockets.Socket socket)
        {
            object lockObj;
            MelmeTro.includes.mysqlPortSettingsForm_rst.SyncAcquire<object>(lockObj = syncRoot, 'ż', 341);
            try
            {
                if (readyState != 0)
                {
                    throw new ProtocolException(211, "Action impossible in control's present state.");
                }
                socketEngine.ReplaceSocket(socket);
            }
            finally
            {
                ResponseWrapper.ReleaseLock<object>(lockObj, 'ʉ', 654);
            }
        }

        /// <summary>
        /// Host and port go through the setters, which refuse changes while connecting or
        /// connected. Then the connect starts; it waits for the result only when a timeout is set.
        /// </summary>
        public void Connect(string host, int port)
        {
            SetRemoteHost(host);
            SetRemotePort(port);
            Connect(true);
        }

        public void Disconnect()
        {
            Connect(false);
        }

        /// <summary>
        /// Blocking read of one line. It takes the lock, refuses unless connected, resets the
        /// timing state and waits in ReadResponseLine. Deferred callbacks run in finally when
        /// base.u is true.
        /// </summary>
        public string ReadString()
        {
            string result;
            object lockObj;
            MelmeTro.includes.mysqlPortSettingsForm_rst.SyncAcquire<object>(lockObj = syncRoot, '˯', 710);
            try
            {
                if (readyState != 2)
                {
                    throw new ProtocolException(1117, "Action impossible while not connected.");
                }
                ResetConnectionState();
                try
                {
                    result = ReadResponseLine();
                }
                finally
                {
                    if (base.u)
                    {
                        GetCodePageFlag();
                    }
                }
            }
            finally
            {
                ResponseWrapper.ReleaseLock<object>(lockObj, 'ɞ', 601);
            }
            return result;
        }

        /// <summary>
        /// Nulling lastResponse marks a waiting reader. The input buffer is cleared and set to the
        /// settings' encoding, and blocking writes are enabled. HandleReceived fills lastResponse
        /// on the next complete line and turns blocking off again. If the link drops meanwhile, the
        /// recorded error, or else 32000, is thrown.
        /// </summary>
        internal string ReadResponseLine()
        {
            if (readyState != 2)
            {
                throw new ProtocolException(1117, "Action impossible while not connected.");
            }
            lastResponse = null;
            handleState.Input.Reset();
            handleState.Input.SetEncoding(settings.GetHead());
            SetBlockingWrite(true);
            while (lastResponse == null)
            {
                if (!IsConnected())
                {
                    throw lastError4 == null ? new ProtocolException(ErrorConnectionClosed, "Connection closed.") : lastError4;
                }
                WaitForEvents();
            }
            return lastResponse;
        }

        public void SendBytes(byte[] data)
        {
            SendBytesInternal(data);
        }

        /// <summary>
        /// Appends CRLF and encodes with the settings' encoding before sending. Empty text still
        /// sends the CRLF.
        /// </summary>
        public void SendText(string text)
        {
            SendBytesInternal(settings.GetBytes(PathAndCryptoSupport.JoinPaths<string, string>(text, "\r\n", 1020, 987)));
        }

        public virtual FirewallSettings2 GetFirewallSettings()
        {
            return firewallSettings;
        }

        /// <summary>
        /// Allowed only while idle or closing. The settings are cloned so later changes by the
        /// caller do not reach this connection; if Clone throws, the caller's object is used
        /// directly. The connected flag is cleared on the stored settings, and null turns the proxy
        /// off.
        /// </summary>
        public virtual void SetFirewallSettings(FirewallSettings2 settingsValue)
        {
            object lockObj;
            MelmeTro.includes.mysqlPortSettingsForm_rst.SyncAcquire<object>(lockObj = syncRoot, '\u000F', 38);
            try
            {
                if (readyState != 0 && readyState != 3)
                {
                    throw new ProtocolException(211, "Action impossible in control's present state.");
                }
                if (settingsValue != null)
                {
                    try
                    {
                        firewallSettings = (FirewallSettings2)settingsValue.Clone();
                    }
                    catch (Exception)
                    {
                        firewallSettings = settingsValue;
                    }
                    firewallSettings.SetConnectedFlag(false);
                }
                else
                {
                    firewallSettings = null;
                }
            }
            finally
            {
                ResponseWrapper.ReleaseLock<object>(lockObj, 'η', 944);
            }
        }

        public byte[] GetInputBuffer()
        {
            return base.M;
        }

        /// <summary>
        /// Bytes sent right after the proxy CONNECT headers. Allowed only while idle or closing.
        /// null stores an empty array; otherwise a new array of count bytes is filled from data
        /// starting at offset.
        /// </summary>
        public void SetInputBytes(byte[] data, int offset, int count)
        {
            object lockObj;
            MelmeTro.includes.mysqlPortSettingsForm_rst.SyncAcquire<object>(lockObj = syncRoot, 'ǫ', 450);
            try
            {
                if (readyState != 0 && readyState != 3)
                {
                    throw new ProtocolException(211, "Action impossible in control's present state.");
                }
                if (data == null)
                {
                    base.M = ProviderBase.EmptyBytes;
                }
                else
                {
                    base.M = new byte[count];
                    ArrayUtil.A(data, offset, base.M, 0, count);
                }
            }
            finally
            {
                ResponseWrapper.ReleaseLock<object>(lockObj, 'á', 230);
            }
        }

        /// <summary>
        /// null maps to a count of 0, so the overload stores an empty array.
        /// </summary>
        public void SetInputBytes(byte[] data)
        {
            SetInputBytes(data, 0, data == null ? 0 : data.Length);
        }

        /// <summary>
        /// Refused with 107 unless idle or closing. The engine receives "" for null, while the
        /// field keeps the value as passed.
        /// </summary>
        public virtual void SetLocalHost(string host)
        {
            object lockObj;
            MelmeTro.includes.mysqlPortSettingsForm_rst.SyncAcquire<object>(lockObj = syncRoot, 'έ', 900);
            try
            {
                if (readyState != 0 && readyState != 3)
                {
                    string message = "Cannot change the LocalHost at this time. A connection is in progress.";
                    throw new ProtocolException(107, message);
                }
                localHost = host;
                socketEngine.SetLocalHost(DataCodec.NullToEmpty(host));
            }
            finally
            {
                ResponseWrapper.ReleaseLock<object>(lockObj, '\u0360', 871);
            }
        }

        /// <summary>
        /// While connected, a non-empty localHost, such as the address from a SOCKS5 BIND reply,
        /// takes precedence over the engine's local address.
        /// </summary>
        public virtual string GetLocalHost()
        {
            string result;
            object lockObj;
            MelmeTro.includes.mysqlPortSettingsForm_rst.SyncAcquire<object>(lockObj = syncRoot, 'ª', 131);
            try
            {
                result = readyState == 2 && EncodeStream.GetStringLength<string>(localHost, 522, 573) > 0 ? localHost : socketEngine.GetLocalAddress();
            }
            finally
            {
                System.Threading.Monitor.Exit(lockObj);
            }
            return result;
        }

        public virtual void SetLocalPort(int port)
        {
            object lockObj;
            MelmeTro.includes.mysqlPortSettingsForm_rst.SyncAcquire<object>(lockObj = syncRoot, '\u034D', 868);
            try
            {
                if (readyState != 0 && readyState != 3)
                {
                    string message = "Cannot change the LocalPort at this time. A connection is in progress.";
                    throw new ProtocolException(106, message);
                }
                socketEngine.SetLocalPort(port);
            }
            finally
            {
                ResponseWrapper.ReleaseLock<object>(lockObj, 'ç', 224);
            }
        }

        /// <summary>
        /// While connected, a non-zero localPortOverride from a SOCKS5 BIND reply takes precedence
        /// over the engine's port.
        /// </summary>
        public virtual int GetLocalPort()
        {
            int result;
            object lockObj;
            MelmeTro.includes.mysqlPortSettingsForm_rst.SyncAcquire<object>(lockObj = syncRoot, 'δ', 925);
            try
            {
                result = readyState == 2 && localPortOverride != 0 ? localPortOverride : socketEngine.GetLocalPort();
            }
            finally
            {
                ResponseWrapper.ReleaseLock<object>(lockObj, '\u035F', 856);
            }
            return result;
        }

        /// <summary>
        /// Refused with 101 while connecting or connected. null is stored as "".
        /// </summary>
        public void SetRemoteHost(string host)
        {
            object lockObj;
            MelmeTro.includes.mysqlPortSettingsForm_rst.SyncAcquire<object>(lockObj = syncRoot, '?', 22);
            try
            {
                if (readyState != 0 && readyState != 3)
                {
                    string message = "Cannot change the RemoteHost at this time. A connection is in progress.";
                    throw new ProtocolException(101, message);
                }
                remoteHost = DataCodec.NullToEmpty(host);
            }
            finally
            {
                ResponseWrapper.ReleaseLock<object>(lockObj, 'Ƭ', 427);
            }
        }

        public string GetRemoteHost()
        {
            return remoteHost;
        }

        /// <summary>
        /// Refused with 100 while connecting or connected. The port is stored in
        /// handleState.Length, which UpdateConnection and the proxy requests read.
        /// </summary>
        public void SetRemotePort(int port)
        {
            object lockObj;
            MelmeTro.includes.mysqlPortSettingsForm_rst.SyncAcquire<object>(lockObj = syncRoot, 'Ɔ', 431);
            try
            {
                if (readyState != 0 && readyState != 3)
                {
                    string message = "Cannot change the RemotePort at this time. A connection is in progress.";
                    throw new ProtocolException(100, message);
                }
                handleState.Length = port;
            }
            finally
            {
                ResponseWrapper.ReleaseLock<object>(lockObj, 'Ȍ', 523);
            }
        }

        public int GetRemotePort()
        {
            return handleState.Length;
        }

        /// <summary>
        /// Resets the timing state through GetCompressionLevel and marks the SSL handshake as not
        /// started.
        /// </summary>
        internal void ResetConnectionState()
        {
            GetCompressionLevel();
            sslState = 0;
        }

        /// <summary>
        /// Opens or closes the link. A connect is refused while connecting (1105) or connected
        /// (104). timerStarted means this call owns the timeout: it resets the timing state, and in
        /// finally it clears deadline so a later call can start its own. UpdateConnection waits
        /// only when base.timeout is non-zero.
        /// </summary>
        public void Connect(bool connect)
        {
            object lockObj;
            MelmeTro.includes.mysqlPortSettingsForm_rst.SyncAcquire<object>(lockObj = syncRoot, '·', 158);
            try
            {
                bool timerStarted = base.timeout > 0 && deadline == 0L;
                if (connect)
                {
                    if (readyState == 1)
                    {
                        throw new ProtocolException(1105, "Already connecting. If you want to reconnect, close the current connection first.");
                    }
                    if (readyState == 2)
                    {
                        throw new ProtocolException(104, "Already connected. If you want to reconnect, close the current connection first.");
                    }
                    if (timerStarted)
                    {
                        ResetConnectionState();
                    }
                    else
                    {
                        sslState = 0;
                    }
                }
                try
                {
                    UpdateConnection(connect, base.timeout != 0);
                }
                finally
                {
                    if (timerStarted)
                    {
                        deadline = 0L;
                        if (base.u)
                        {
                            GetCodePageFlag();
                        }
                    }
                }
            }
            finally
            {
                ResponseWrapper.ReleaseLock<object>(lockObj, 'ν', 954);
            }
        }

        /// <summary>
        /// On connect it picks the SSL mode, optionally detects a SOCKS proxy, aims the engine at
        /// the proxy if one is set or at the target otherwise, and enters state 1. A disconnect
        /// from state 0 only tells the engine to close; otherwise the state becomes 3. A waiting
        /// call then loops on WaitForEvents until readyState leaves the value just set, for example
        /// 1 becoming 2 in FinishWithError or 0 on failure.
        /// </summary>
        internal void UpdateConnection(bool connect, bool wait)
        {
            if (connect)
            {
                ApplyConnectionMode();
                if (!IsConnected() && firewallSettings != null && firewallSettings.GetAutoDetect())
                {
                    DetectProxy();
                }
                if (firewallSettings != null && firewallSettings.GetNamespaceUri() != 0)
                {
                    socketEngine.SetRemoteHost(firewallSettings.GetHost());
                    socketEngine.SetRemotePort(firewallSettings.GetPort2());
                }
                else
                {
                    socketEngine.SetRemoteHost(remoteHost);
                    socketEngine.SetRemotePort(handleState.Length);
                }
                readyState = 1;
                uD = 0;
                handleState.Input.Reset();
                SetLastError(null);
                socketEngine.SetBlocking(true);
            }
            else
            {
                if (readyState == 0)
                {
                    socketEngine.SetConnectionState(false, false);
                    return;
                }
                readyState = 3;
            }
            // Records whether this call waits, so the handlers know whether to reset readyState to
            // 0 when an error occurs.
            ua = wait ? 1 : 2;
            int previousState = readyState;
            try
            {
                socketEngine.SetConnectionState(connect, wait);
            }
            catch (ProtocolException ex)
            {
                readyState = 0;
                throw ex;
            }
            if (ua == 1)
            {
                while (previousState == readyState)
                {
                    try
                    {
                        WaitForEvents();
                    }
                    catch (ProtocolException ex)
                    {
                        // An error during the wait also closes the socket without waiting, so the
                        // link is not left half open.
                        readyState = 0;
                        socketEngine.SetConnectionState(false, false);
                        throw ex;
                    }
                }
            }
        }

        /// <summary>
        /// Reads the system proxy list, entries separated by ';', and takes the host between '='
        /// and ':' and the port after ':' from each entry matched against "socks="; the last match
        /// wins. For "http=p:80;socks=s.example:1080" the host is s.example, the port 1080 and the
        /// type 3, the SOCKS5 handshake. Nothing changes unless a host and a non-negative port were
        /// found.
        /// </summary>
        private void DetectProxy()
        {
            if (ProxySettings3.IsProxyEnabled())
            {
                StringTokenizer tokens = new StringTokenizer(ProxySettings3.GetProxyServer(), ";");
                string host = "";
                int port = -1;
                while (tokens.HasMoreTokens())
                {
                    string token = tokens.NextToken();
                    int equalsIndex = ConnectionHandlerBase2.FindTextIndex<string, string>(token, "=", 443, 467);
                    int colonIndex = ConnectionHandlerBase2.FindTextIndex<string, string>(token, ":", 783, 871);
                    if (equalsIndex > -1 && colonIndex > -1 && TextHelper2.Matches<string, string>(token, "socks=", 921, 929))
                    {
                        host = DataCodec.SubstringRange(token, equalsIndex + 1, colonIndex);
                        port = NumberParser.ParseIntValue<string>(DataCodec.SubstringText(token, colonIndex + 1), 525, 604);
                    }
                }
                if (EncodeStream.GetStringLength<string>(host, 148, 163) > 0 && port > -1)
                {
                    firewallSettings.SetHost(host);
                    firewallSettings.SetPort(port);
                    firewallSettings.SetFirewallType(3);
                }
            }
        }

        public bool IsDisconnected()
        {
            return readyState == 0;
        }

        public bool IsConnecting()
        {
            return readyState == 1;
        }

        public bool IsConnected()
        {
            return readyState == 2;
        }

        public bool IsDisconnecting()
        {
            return readyState == 3;
        }

        /// <summary>
        /// Stores the flag and applies it to the engine only while connected. FinishConnect applies
        /// the stored value once the connection completes.
        /// </summary>
        public void SetBlockingWrite(bool value)
        {
            object lockObj;
            MelmeTro.includes.mysqlPortSettingsForm_rst.SyncAcquire<object>(lockObj = syncRoot, 'Ò', 251);
            try
            {
                handleState.IsValid = value;
                if (readyState == 2)
                {
                    socketEngine.SetBlocking(value);
                }
            }
            finally
            {
                ResponseWrapper.ReleaseLock<object>(lockObj, 'ö', 241);
            }
        }

        public bool IsBlockingWrite()
        {
            return handleState.IsValid;
        }

        /// <summary>
        /// Stores a copy of the terminator. It is applied to the engine at once when connected,
        /// otherwise by ApplyLineSettings on completion.
        /// </summary>
        public void SetReceiveBuffer(byte[] value)
        {
            object lockObj;
            MelmeTro.includes.mysqlPortSettingsForm_rst.SyncAcquire<object>(lockObj = syncRoot, 'º', 147);
            try
            {
                terminator = DataCodec.CopyBytes(value);
                if (readyState == 2)
                {
                    socketEngine.SetOutputData(terminator);
                }
            }
            finally
            {
                ResponseWrapper.ReleaseLock<object>(lockObj, '>', 57);
            }
        }

        /// <summary>
        /// Applies the terminator, buffer size and single-line mode with blocking writes turned
        /// off, then restores the previous blocking-write flag.
        /// </summary>
        public void SetLineMode(byte[] value, int maxLength, bool singleLine)
        {
            bool blocking;
            object lockObj;
            MelmeTro.includes.mysqlPortSettingsForm_rst.SyncAcquire<object>(lockObj = syncRoot, 'ĥ', 268);
            try
            {
                blocking = IsBlockingWrite();
                SetBlockingWrite(false);
                SetReceiveBuffer(value);
                SetOutBufferSize(maxLength);
                SetSingleLineMode(singleLine);
                SetBlockingWrite(blocking);
            }
            finally
            {
                ResponseWrapper.ReleaseLock<object>(lockObj, 'Ɏ', 585);
            }
        }

        public void SetReceiveBuffer(byte[] value, int offset, int count)
        {
            SetReceiveBuffer(DataCodec.SliceBytes(value, offset, count));
        }

        public byte[] GetReceiveBuffer()
        {
            return terminator;
        }

        /// <summary>
        /// Streams a file and always closes it afterwards, counting the bytes sent for
        /// GetAvailableBytes. A failure to open becomes a ProtocolException with the
        /// invalid-parameter code and the I/O message.
        /// </summary>
        public void OpenFile(string path)
        {
            try
            {
                readingFromFile = true;
                fileBytesRead = 0;
                SendStream((InputStream)new FileReader(path), true);
            }
            catch (IOException ex)
            {
                string message = PathAndCryptoSupport.JoinPaths<string, string>("Could not open file: ", ProtocolException.GetMessage(ex), 758, 721);
                throw new ProtocolException(ProviderBase.ErrorInvalidParameter, message);
            }
        }

        /// <summary>
        /// Turns off file counting and closes the stream afterwards according to
        /// closeAfterTransfer.
        /// </summary>
        public void SendStream(InputStream input)
        {
            readingFromFile = false;
            SendStream(input, closeAfterTransfer);
        }

        /// <summary>
        /// Needs a blocking socket unless base.IsMono() is non-zero. Chunks the size of
        /// GetMaxLineLength are read and passed to SendChunked, with the lock taken per chunk
        /// rather than for the whole stream. Read failures become ErrorAuthFailed. When closeStream
        /// is set, the stream is closed in finally and errors from closing are ignored.
        /// </summary>
        public void SendStream(InputStream input, bool closeStream)
        {
            try
            {
                try
                {
                    if (!socketEngine.GetSocketBlocking() && base.IsMono() == 0)
                    {
                        throw new ProtocolException(ProviderBase.ErrorProtocol, "This operation cannot be performed in a non-blocking manner.");
                    }
                    bool timerStarted = base.timeout > 0 && deadline == 0L;
                    if (timerStarted)
                    {
                        ResetConnectionState();
                    }
                    try
                    {
                        byte[] buffer = new byte[GetMaxLineLength()];
                        int read;
                        while ((read = input.ReadInto(buffer, 0, buffer.Length)) > 0)
                        {
                            object lockObj;
                            MelmeTro.includes.mysqlPortSettingsForm_rst.SyncAcquire<object>(lockObj = syncRoot, 'ď', 294);
                            try
                            {
                                SendChunked(buffer, 0, read, 1);
                                if (readingFromFile)
                                {
                                    fileBytesRead += read;
                                }
                            }
                            finally
                            {
                                ResponseWrapper.ReleaseLock<object>(lockObj, 'ǽ', 506);
                            }
                        }
                    }
                    finally
                    {
                        if (timerStarted)
                        {
                            deadline = 0L;
                            if (base.u)
                            {
                                GetCodePageFlag();
                            }
                        }
                    }
                }
                catch (IOException ex)
                {
                    throw new ProtocolException(ProviderBase.ErrorAuthFailed, PathAndCryptoSupport.JoinPaths<string, string>("Cannot read from stream: ", ProtocolException.GetMessage(ex), 352, 327));
                }
            }
            finally
            {
                try
                {
                    if (closeStream && input != null)
                    {
                        input.CloseStream();
                    }
                }
                catch (IOException)
                {
                }
            }
        }

        public void SetInputHandler(InputStream handler)
        {
            inputHandler = handler;
        }

        /// <summary>
        /// Closes without waiting and drops a failure, for use from error paths.
        /// </summary>
        protected internal virtual void OnDisconnectError()
        {
            try
            {
                UpdateConnection(false, false);
            }
            catch (ProtocolException)
            {
            }
        }

        /// <summary>
        /// null or empty input is ignored; anything else goes out through the engine's
        /// SendOutOfBand.
        /// </summary>
        public void SendPlainBytes(byte[] data)
        {
            if (data != null && data.Length > 0)
            {
                socketEngine.SendOutOfBand(data);
            }
        }

        public void SendBytesInternal(byte[] data)
        {
            if (data != null && data.Length != 0)
            {
                Send(data, 0, data.Length);
            }
        }

        /// <summary>
        /// A null array or a zero count returns before the lock is taken. Otherwise it requires
        /// state 2 and owns the timeout the same way Connect does. Clearing readingFromFile makes
        /// GetAvailableBytes report the engine's count.
        /// </summary>
        public virtual void Send(byte[] data, int offset, int count)
        {
            readingFromFile = false;
            if (data != null && count != 0)
            {
                object lockObj;
                MelmeTro.includes.mysqlPortSettingsForm_rst.SyncAcquire<object>(lockObj = syncRoot, 'Â', 235);
                try
                {
                    if (readyState != 2)
                    {
                        throw new ProtocolException(1117, "Action impossible while not connected.");
                    }
                    bool timerStarted = base.timeout > 0 && deadline == 0L;
                    if (timerStarted)
                    {
                        ResetConnectionState();
                    }
                    try
                    {
                        socketEngine.SendData(data, offset, count);
                    }
                    finally
                    {
                        if (timerStarted)
                        {
                            deadline = 0L;
                            if (base.u)
                            {
                                GetCodePageFlag();
                            }
                        }
                    }
                }
                finally
                {
                    ResponseWrapper.ReleaseLock<object>(lockObj, 'w', 112);
                }
            }
        }

        internal void SendChunked(byte[] data, int flags, int chunkSize)
        {
            SendChunked(data, 0, data.Length, flags, chunkSize);
        }

        /// <summary>
        /// Splits the range into pieces of at most chunkSize and queues each one. The state is
        /// checked before every piece, so a drop in the middle of a send throws 1117. Example:
        /// count 10000 with chunkSize 4096 queues 4096, 4096 and 1808 bytes.
        /// </summary>
        internal void SendChunked(byte[] data, int offset, int count, int flags, int chunkSize)
        {
            object lockObj;
            MelmeTro.includes.mysqlPortSettingsForm_rst.SyncAcquire<object>(lockObj = syncRoot, 'ά', 901);
            try
            {
                while (count > 0)
                {
                    if (readyState != 2)
                    {
                        throw new ProtocolException(1117, "Action impossible while not connected.");
                    }
                    int chunk = count > chunkSize ? chunkSize : count;
                    socketEngine.QueueSend(data, offset, chunk, flags);
                    offset += chunk;
                    count -= chunk;
                }
            }
            finally
            {
                ResponseWrapper.ReleaseLock<object>(lockObj, 'ʂ', 645);
            }
        }

        /// <summary>
        /// Uses ProviderBase.MaxBufferSize as the piece size.
        /// </summary>
        internal void SendChunked(byte[] data, int flags)
        {
            SendChunked(data, 0, data.Length, flags, ProviderBase.MaxBufferSize);
        }

        internal void SendChunked(byte[] data, int offset, int count, int flags)
        {
            SendChunked(data, offset, count, flags, ProviderBase.MaxBufferSize);
        }

        /// <summary>
        /// Returns 0 when not connected. Otherwise it returns the file counter during OpenFile or
        /// the engine's last write count.
        /// </summary>
        public int GetAvailableBytes()
        {
            object lockObj;
            MelmeTro.includes.mysqlPortSettingsForm_rst.SyncAcquire<object>(lockObj = syncRoot, 'Þ', 247);
            try
            {
                if (readyState != 2)
                {
                    return 0;
                }
                if (readingFromFile)
                {
                    return fileBytesRead;
                }
                return socketEngine.GetLastWriteCount();
            }
            finally
            {
                ResponseWrapper.ReleaseLock<object>(lockObj, '\u00AD', 170);
            }
        }

        /// <summary>
        /// Stores the size in handleState.Offset for ApplyLineSettings and also passes it to the
        /// engine right away.
        /// </summary>
        public void SetOutBufferSize(int length)
        {
            object lockObj;
            MelmeTro.includes.mysqlPortSettingsForm_rst.SyncAcquire<object>(lockObj = syncRoot, '0', 25);
            try
            {
                handleState.Offset = length;
                socketEngine.SetBufferSize(length);
            }
            finally
            {
                ResponseWrapper.ReleaseLock<object>(lockObj, 'ċ', 268);
            }
        }

        public int GetOutBufferSize()
        {
            return handleState.Offset;
        }

        public bool IsHttpPolicyFile()
        {
            return socketEngine.GetReuseAddress();
        }

        public void SetHttpPolicyFile(bool value)
        {
            object lockObj;
            MelmeTro.includes.mysqlPortSettingsForm_rst.SyncAcquire<object>(lockObj = syncRoot, '\u036D', 836);
            try
            {
                socketEngine.BoolToString(value);
            }
            finally
            {
                ResponseWrapper.ReleaseLock<object>(lockObj, '\u0097', 144);
            }
        }

        public void SetLinger(bool value)
        {
            object lockObj;
            MelmeTro.includes.mysqlPortSettingsForm_rst.SyncAcquire<object>(lockObj = syncRoot, 'ì', 197);
            try
            {
                socketEngine.SetLingerOnClose(value);
            }
            finally
            {
                ResponseWrapper.ReleaseLock<object>(lockObj, '\u0089', 142);
            }
        }

        public bool IsLinger()
        {
            return socketEngine.GetLingerOnClose();
        }

        public void SetReuseAddress(bool value)
        {
            object lockObj;
            MelmeTro.includes.mysqlPortSettingsForm_rst.SyncAcquire<object>(lockObj = syncRoot, '˫', 706);
            try
            {
                socketEngine.SetOutOfBandInline(value);
            }
            finally
            {
                ResponseWrapper.ReleaseLock<object>(lockObj, 'Ƶ', 434);
            }
        }

        public bool IsReuseAddress()
        {
            return socketEngine.GetOutOfBandInline();
        }

        public void SetNoDelay(bool value)
        {
            object lockObj;
            MelmeTro.includes.mysqlPortSettingsForm_rst.SyncAcquire<object>(lockObj = syncRoot, '\u0017', 62);
            try
            {
                socketEngine.SetDebug(value);
            }
            finally
            {
                ResponseWrapper.ReleaseLock<object>(lockObj, 'ó', 244);
            }
        }

        public bool IsNoDelay()
        {
            return socketEngine.GetDebug();
        }

        public void SetDualMode(bool value)
        {
            object lockObj;
            MelmeTro.includes.mysqlPortSettingsForm_rst.SyncAcquire<object>(lockObj = syncRoot, 'ȁ', 552);
            try
            {
                socketEngine.SetKeepAlive(value);
            }
            finally
            {
                ResponseWrapper.ReleaseLock<object>(lockObj, 'Ã', 196);
            }
        }

        public bool IsDualMode()
        {
            return socketEngine.GetKeepAlive();
        }

        public virtual void SetInBufferSize(int size)
        {
            object lockObj;
            MelmeTro.includes.mysqlPortSettingsForm_rst.SyncAcquire<object>(lockObj = syncRoot, '˓', 762);
            try
            {
                socketEngine.SetReceiveBufferSize(size);
            }
            finally
            {
                ResponseWrapper.ReleaseLock<object>(lockObj, 'ĳ', 308);
            }
        }

        public int GetInBufferSize()
        {
            return socketEngine.GetReceiveBufferSize();
        }

        public virtual void SetMaxLineLength(int size)
        {
            object lockObj;
            MelmeTro.includes.mysqlPortSettingsForm_rst.SyncAcquire<object>(lockObj = syncRoot, '\u034A', 867);
            try
            {
                socketEngine.SetSendBufferSize(size);
            }
            finally
            {
                ResponseWrapper.ReleaseLock<object>(lockObj, 'e', 98);
            }
        }

        public int GetMaxLineLength()
        {
            return socketEngine.GetSendBufferSize();
        }

        /// <summary>
        /// A positive value turns socket blocking on; zero or a negative value turns it off.
        /// </summary>
        public override void OnStateChanged(int value)
        {
            base.OnStateChanged(value);
            socketEngine.SetSocketBlocking(value > 0);
        }

        /// <summary>
        /// Builds "CONNECT host:port HTTP/1.0" and adds a Basic Proxy-Authorization header only
        /// when an authorization string is set. Any extra bytes from M follow, then a CRLF that
        /// ends the header block. Example: host a.example and port 443 give "CONNECT a.example:443
        /// HTTP/1.0\r\n" and, without extras, a final "\r\n".
        /// </summary>
        private void SendHttpConnect()
        {
            object[] parts = new object[]
            {
                "CONNECT ",
                remoteHost,
                ":",
                handleState.Length,
                " HTTP/1.0\r\n"
            };
            string request = MelmeTro.includes.as2PortSettingsForm_rst.ConcatArgsAsString(parts, 578, 'ȁ');
            string authorization = firewallSettings.GetAuthorization();
            if (EncodeStream.GetStringLength<string>(authorization, 795, 812) > 0)
            {
                request = MelmeTro.RnifportOps.ReceiveFile.ConcatStrings<string, string, string, string>(request, "Proxy-Authorization: Basic ", authorization, "\r\n", 'ļ', 280);
            }
            socketEngine.SendBytes(DataCodec.EncodeDefault(EdiHelpers.FormatAsString<object>(request, 'ϴ', 946)));
            if (base.M.Length > 0)
            {
                socketEngine.SendBytes(base.M);
            }
            socketEngine.SendBytes(ProviderBase.CrLfBytes);
        }

        /// <summary>
        /// Reads the CONNECT reply line by line, with LF as the terminator. Until the first line is
        /// complete, partial data collects in Output, and the finished line without a trailing CR
        /// becomes proxyStatusLine. Header lines are then skipped until an empty line or one that
        /// starts with CR. At that point the tenth byte of the status line decides: '2' (byte 50),
        /// as in "HTTP/1.0 200 OK", completes the connection, and anything else is error 118
        /// quoting the status line.
        /// </summary>
        private void ReadHttpProxyResponse(byte[] data, bool lineComplete)
        {
            if (proxyStatusLine == null)
            {
                if (lineComplete)
                {
                    handleState.Output.AppendRange(data, 0, data.Length);
                    int length = handleState.Output.GetLength();
                    if (handleState.Output.GetByte(length - 1) == 13)
                    {
                        length--;
                    }
                    proxyStatusLine = handleState.Output.CopyRange(0, length);
                }
                else
                {
                    handleState.Output.SetBytes(data);
                }
            }
            else if (lineComplete && (data.Length == 0 || data[0] == 13))
            {
                try
                {
                    if (proxyStatusLine[9] == 50)
                    {
                        CompleteConnection();
                    }
                    else
                    {
                        throw new ProtocolException(118, TransferPump.ReplaceText<string, string, string>("Firewall error. ", DataCodec.DecodeDefault(proxyStatusLine), ".", '˲', '˹'));
                    }
                }
                catch (Exception)
                {
                    // Any failure, including a status line shorter than ten bytes or an error
                    // raised by CompleteConnection, is reported as 118 with the status line.
                    throw new ProtocolException(118, TransferPump.ReplaceText<string, string, string>("Firewall error. ", DataCodec.DecodeDefault(proxyStatusLine), ".", '\u032D', '\u0326'));
                }
            }
        }

        /// <summary>
        /// Type 4 uses NTLM; the other type that reaches here, 5, uses Negotiate.
        /// </summary>
        private string GetAuthScheme()
        {
            return firewallSettings.GetNamespaceUri() == 4 ? "NTLM" : "Negotiate";
        }

        /// <summary>
        /// Produces the token text for Proxy-Authorization. The authenticator is created once and
        /// reused, so the second call answers within the same context, and an empty challenge
        /// starts the exchange. A result that is not a byte array yields "". CRLF pairs are removed
        /// from the encoded token so it fits on one header line. Any exception becomes
        /// ProtocolException code 0.
        /// </summary>
        internal string BuildAuthToken(string scheme, string user, string password, string host, string challenge)
        {
            if (authenticator == null)
            {
                authenticator = new shared30l.NtlmAuthenticator(false, useSystemSspi);
            }
            try
            {
                byte[] challengeBytes = DataCodec.DecodeBytes(DataCodec.EncodeAsciiOrLatin1(challenge));
                object token = authenticator.Authenticate(scheme, user, localHostAddress, password, host, challengeBytes);
                if (token as byte[] == null)
                {
                    return "";
                }
                string encoded = DataCodec.DecodeAsciiOrLatin1(DataCodec.ReadAllBytes((byte[])token));
                return TransferPump.ReplaceText<string, string, string>(encoded, "\r\n", "", '΄', 'Έ');
            }
            catch (Exception ex)
            {
                throw new ProtocolException(0, ProtocolException.GetMessage(ex));
            }
        }

        /// <summary>
        /// Unseals a token with the existing authenticator and returns its text, or "" when no
        /// authenticator exists yet. Errors become code 0.
        /// </summary>
        internal string DecryptToken(string data, int flags, bool[] result)
        {
            if (authenticator == null)
            {
                return "";
            }
            try
            {
                byte[] bytes = DataCodec.DecodeBytes(DataCodec.EncodeAsciiOrLatin1(data));
                object decrypted = authenticator.Unseal(bytes, flags, result);
                return DataCodec.DecodeAsciiOrLatin1(DataCodec.ReadAllBytes((byte[])decrypted));
            }
            catch (Exception ex)
            {
                throw new ProtocolException(0, ProtocolException.GetMessage(ex));
            }
        }

        /// <summary>
        /// Seals data and returns the encoded text with CRLF pairs removed, or "" when there is no
        /// authenticator. Errors become code 0.
        /// </summary>
        internal string EncryptToken(byte[] data, int flags, bool last)
        {
            if (authenticator == null)
            {
                return "";
            }
            try
            {
                object encrypted = authenticator.Seal(data, flags, last);
                string encoded = DataCodec.DecodeAsciiOrLatin1(DataCodec.ReadAllBytes((byte[])encrypted));
                return TransferPump.ReplaceText<string, string, string>(encoded, "\r\n", "", 'π', 'ό');
            }
            catch (Exception ex)
            {
                throw new ProtocolException(0, ProtocolException.GetMessage(ex));
            }
        }

        /// <summary>
        /// Unseals the challenge and discards the result, then answers with a sealed message. Byte
        /// 0 is 1, bytes 1 to 3 stay 0 and the encoded user name starts at byte 4. For user "bob"
        /// the message is 1,0,0,0,'b','o','b'.
        /// </summary>
        internal string BuildGssWrapResponse(string challenge, string user)
        {
            if (authenticator == null)
            {
                return "";
            }
            bool[] result = new bool[1];
            DecryptToken(challenge, 0, result);
            byte[] userBytes = DataCodec.EncodeDefault(user);
            byte[] message = new byte[4 + userBytes.Length];
            message[0] = 1;
            ArrayUtil.A(userBytes, 0, message, 4, userBytes.Length);
            return EncryptToken(message, 0, true);
        }

        /// <summary>
        /// First round of the NTLM/Negotiate CONNECT. It carries an initial token with no challenge
        /// and Keep-Alive, so the second request can follow on the same socket, then any extra M
        /// bytes. uD = 1 makes ReadNegotiateResponse expect the status line next.
        /// </summary>
        private void SendNegotiateConnect()
        {
            string token = BuildAuthToken(GetAuthScheme(), firewallSettings.GetUser(), firewallSettings.GetPassword(), GetRemoteHost(), "");
            object[] parts = new object[]
            {
                "CONNECT ",
                remoteHost,
                ":",
                handleState.Length,
                " HTTP/1.0\r\nProxy-Authorization: ",
                GetAuthScheme(),
                " ",
                token,
                "\r\nProxy-Connection: Keep-Alive\r\n\r\n"
            };
            string request = MelmeTro.includes.as2PortSettingsForm_rst.ConcatArgsAsString(parts, 20, 'W');
            socketEngine.SendBytes(DataCodec.EncodeDefault(EdiHelpers.FormatAsString<object>(request, 'ϐ', 918)));
            if (base.M.Length > 0)
            {
                socketEngine.SendBytes(base.M);
            }
            uD = 1;
        }

        /// <summary>
        /// Reads the proxy's replies a complete line at a time, stepping uD through 1 (status of
        /// the first reply), 2 (its headers), 3 (its body), 4 (status of the authenticated reply)
        /// and 5 (that reply's headers until the empty line, which completes the connection).
        /// Incomplete lines only accumulate in Input.
        /// </summary>
        private void ReadNegotiateResponse(byte[] data, bool lineComplete)
        {
            handleState.Input.SetBytes(data);
            if (!lineComplete)
            {
                return;
            }
            string line;
            int firstSpace;
            int secondSpace;
            string code;
            string reason;
            string headerName;
            string headerValue;
            string scheme;
            string token;
            string request;
            int status;
            object[] parts;
            switch (uD)
            {
                // Only 401 or 407, a challenge, lets the exchange continue. Anything else closes
                // the link, raises a warning and throws 118 with the code and reason. base.uy = -1
                // marks the body length as unknown.
                case 1:
                    line = handleState.Input.DecodeText();
                    firstSpace = SocketSupport.IndexOfChar<string>(line, ' ', 441, 511);
                    secondSpace = SearchHelper.FindIndex<string>(line, ' ', firstSpace + 1, 504, 416);
                    code = TextCodec.Substring(line, firstSpace + 1, secondSpace);
                    reason = TextCodec.TailOfString(line, secondSpace + 1);
                    status = NumberParser.ParseIntValue<string>(code, 893, 812);
                    if (status != 401 && status != 407)
                    {
                        UpdateConnection(false, false);
                        OnError(118, line);
                        parts = new object[]
                        {
                            "Firewall error: ",
                            status,
                            " ",
                            reason
                        };
                        throw new ProtocolException(118, MelmeTro.includes.as2PortSettingsForm_rst.ConcatArgsAsString(parts, 377, 'ĺ'));
                    }
                    handleState.Input.Reset();
                    base.uy = -1;
                    uD = 2;
                    return;
                // Content-Length sets the body size. A Proxy-Authenticate header longer than the
                // scheme plus one character puts its text after "scheme " into Output as the
                // challenge. The empty line ends the headers.
                case 2:
                    line = handleState.Input.DecodeText();
                    headerName = HeaderParser.GetHeaderName(line);
                    headerValue = HeaderParser.GetHeaderValue(line);
                    if (TextCodec.EqualsIgnoreCase(headerName, "Content-Length"))
                    {
                        base.uy = NumberParser.ParseIntValue<string>(headerValue, 474, 395);
                        up = 0;
                    }
                    else if (TextCodec.EqualsIgnoreCase(headerName, "Proxy-Authenticate"))
                    {
                        scheme = GetAuthScheme();
                        if (EncodeStream.GetStringLength<string>(headerValue, 901, 946) > EncodeStream.GetStringLength<string>(scheme, 985, 1006) + 1)
                        {
                            handleState.Output.SetString(TextCodec.TailOfString(headerValue, EncodeStream.GetStringLength<string>(scheme, 783, 824) + 1));
                        }
                    }
                    if (lineComplete && data.Length == 0)
                    {
                        uD = 3;
                        if (base.uy == 0)
                        {
                            // With a zero body length, the empty line itself is handled as a body
                            // line: up becomes 2, which is at least 0, so the second CONNECT goes
                            // out at once.
                            goto case 3;
                        }
                    }
                    handleState.Input.Reset();
                    return;
                // Each body line counts its length plus 2 for the stripped line ending. Example:
                // Content-Length 10 with body lines "abcd" and "ab" gives 6 and then 14, so the
                // second CONNECT is sent after the second line. If no Content-Length header
                // arrived, uy is still -1 and the first line already passes. Counters are then
                // cleared and uD becomes 4.
                case 3:
                    up += data.Length + 2;
                    handleState.Input.Reset();
                    if (up >= base.uy)
                    {
                        token = BuildAuthToken(GetAuthScheme(), firewallSettings.GetUser(), firewallSettings.GetPassword(), GetRemoteHost(), handleState.Output.DecodeText());
                        parts = new object[]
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
                        };
                        request = MelmeTro.includes.as2PortSettingsForm_rst.ConcatArgsAsString(parts, 456, 'Ƌ');
                        socketEngine.SendBytes(DataCodec.EncodeDefault(request));
                        up = base.uy = 0;
                        uD = 4;
                    }
                    return;
                // Only a status code starting with '2' is accepted; otherwise the link closes and
                // 118 is thrown. Case 5 consumes the remaining header lines.
                case 4:
                    line = handleState.Input.DecodeText();
                    firstSpace = SocketSupport.IndexOfChar<string>(line, ' ', 515, 581);
                    secondSpace = EventSinkBase6.FindIndexOf<string, string>(line, " ", firstSpace + 1, 84, ',');
                    code = TextCodec.Substring(line, firstSpace + 1, secondSpace);
                    reason = TextCodec.TailOfString(line, secondSpace + 1);
                    if (DotStuffedReader.CharAt<string>(code, 0, 'Ž', 365) != '2')
                    {
                        UpdateConnection(false, false);
                        OnError(118, handleState.Output.DecodeText());
                        string message = MelmeTro.RnifportOps.ReceiveFile.ConcatStrings<string, string, string, string>("Firewall error: ", code, " ", reason, 'Ό', 936);
                        throw new ProtocolException(118, message);
                    }
                    handleState.Input.Reset();
                    uD = 5;
                    return;
                case 5:
                    break;
                default:
                    return;
            }
            // Case 5 skips header lines and completes the connection on the empty line.
            handleState.Input.Reset();
            if (lineComplete && data.Length == 0)
            {
                CompleteConnection();
            }
        }

        /// <summary>
        /// SOCKS4 takes only an IPv4 address, so a name is resolved first and any failure becomes
        /// 118, which SendSocks4aConnect depends on. The request is version 4, command 1, the
        /// port's high and low bytes, four address bytes, the user name and a closing 0, so its
        /// length is the user length plus 9. Example: port 8080 gives bytes 31 and 144.
        /// </summary>
        private void SendSocks4Connect()
        {
            byte[] address = ResolveSocksAddress(remoteHost);
            // Type 1 from ResolveSocksAddress marks a dotted IPv4 result; any other type means the
            // host is a name.
            if (address[0] != 1)
            {
                try
                {
                    remoteHost = NetworkHelpers.ResolveAddressText(remoteHost, GetUseIPv6());
                    address = ResolveSocksAddress(remoteHost);
                }
                catch (Exception)
                {
                    throw new ProtocolException(118, "Firewall error. Only resolved ip addresses are accepted.");
                }
            }
            byte[] user = DataCodec.EncodeDefault(firewallSettings.GetUser());
            byte[] request = new byte[user.Length + 9];
            request[0] = 4;
            request[1] = 1;
            request[2] = (byte)(handleState.Length >> 8);
            request[3] = (byte)(handleState.Length & 255);
            ArrayUtil.A(address, 1, request, 4, 4);
            ArrayUtil.A(user, 0, request, 8, user.Length);
            request[request.Length - 1] = 0;
            socketEngine.SendBytes(request);
        }

        /// <summary>
        /// Byte 1 of the reply is the status, and 90 completes the connection. Codes 91 to 93 index
        /// the table at code minus 90; any other value falls outside it and is reported as not
        /// known.
        /// </summary>
        private void ReadSocks4Response(byte[] data, bool lineComplete)
        {
            if (data[1] == 90)
            {
                CompleteConnection();
                return;
            }
            string message;
            try
            {
                message = Asn1BitString.JoinValues<object, object, object>((object)data[1], ": ", Socks4Errors[data[1] - 90], 67, 35);
            }
            catch (Exception)
            {
                message = MelmeTro.BeldeVio.Profile.ToStringOf<object, object>((object)data[1], ": <not known>", 523, 518);
            }
            throw new ProtocolException(118, "Firewall error. " + message + ".");
        }

        private void SendSocks4aConnect()
        {
            try
            {
                SendSocks4Connect();
            }
            catch (ProtocolException ex)
            {
                if (ex.GetErrorCode() != 118)
                {
                    throw ex;
                }
                byte[] user = DataCodec.EncodeDefault(firewallSettings.GetUser());
                byte[] address = ResolveSocksAddress(remoteHost);
                int addressLength = address.Length;
                byte[] request = new byte[8 + user.Length + 1 + (addressLength - 2) + 1];
                request[0] = 4;
                request[1] = 1;
                request[2] = (byte)(handleState.Length >> 8);
                request[3] = (byte)(handleState.Length & 255);
                request[4] = request[5] = request[6] = 0;
                request[7] = 1;
                ArrayUtil.A(user, 0, request, 8, user.Length);
                request[8 + user.Length] = 0;
                ArrayUtil.A(address, 2, request, 9 + user.Length, addressLength - 2);
                request[request.Length - 1] = 0;
                socketEngine.SendBytes(request);
            }
        }

        /// <summary>
        /// SOCKS5 greeting: version 5, offering two methods, 0 (no authentication) and 2 (user name
        /// and password).
        /// </summary>
        private void SendSocks5Greeting()
        {
            byte[] request = new byte[]
            {
                5,
                2,
                0,
                2
            };
            socketEngine.SendBytes(request);
        }

        /// <summary>
        /// User/password sub-negotiation: version 1, user length, user, password length, password.
        /// Each length is a single byte.
        /// </summary>
        private void SendSocks5Credentials()
        {
            byte[] user = DataCodec.EncodeDefault(firewallSettings.GetUser());
            byte[] password = DataCodec.EncodeDefault(firewallSettings.GetPassword());
            byte[] request = new byte[3 + user.Length + password.Length];
            request[0] = 1;
            request[1] = (byte)user.Length;
            ArrayUtil.A(user, 0, request, 2, user.Length);
            request[2 + user.Length] = (byte)password.Length;
            ArrayUtil.A(password, 0, request, 3 + user.Length, password.Length);
            socketEngine.SendBytes(request);
        }

        private byte[] ResolveSocksAddress(string host)
        {
            StringTokenizer tokens = new StringTokenizer(host, ".");
            byte[] address = new byte[5];
            address[0] = 1;
            int index = 1;
            while (tokens.HasMoreTokens())
            {
                try
                {
                    if (index > 4)
                    {
                        index = 6;
                        break;
                    }
                    address[index++] = (byte)NumberParser.ParseIntValue<string>(tokens.NextToken(), 776, 857);
                }
                catch (FormatException)
                {
                    index = 6;
                }
            }
            if (index == 1 || index == 6)
            {
                byte length = (byte)EncodeStream.GetStringLength<string>(host, 34, 21);
                address = new byte[length + 2];
                address[0] = 3;
                address[1] = length;
                ArrayUtil.A(DataCodec.EncodeDefault(host), 0, address, 2, (int)length);
            }
            return address;
        }

        /// <summary>
        /// The head of the request reply is read as 5 bytes, enough for the status and the first
        /// address byte. Name = null means no address will be collected. For BIND, the local and
        /// remote fields are cleared so the two replies can fill them.
        /// </summary>
        private void SendSocks5Request()
        {
            handleState.Name = null;
            socketEngine.SetBufferSize(5);
            if (firewallListener)
            {
                localHost = "";
                localPortOverride = 0;
                remoteHost = "";
                handleState.Length = 0;
                SendSocks5Bind();
            }
            else
            {
                SendSocks5Connect();
            }
        }

        /// <summary>
        /// CONNECT request: version 5, command 1, reserved 0, the address field, then the port with
        /// the high byte first.
        /// </summary>
        private void SendSocks5Connect()
        {
            byte[] address = ResolveSocksAddress(remoteHost);
            int length = address.Length;
            byte[] request = new byte[length + 5];
            request[0] = 5;
            request[1] = 1;
            request[2] = 0;
            ArrayUtil.A(address, 0, request, 3, length);
            request[3 + length] = (byte)(handleState.Length >> 8);
            request[4 + length] = (byte)(handleState.Length & 255);
            socketEngine.SendBytes(request);
        }

        /// <summary>
        /// BIND request: command 2, the address field built from an empty host, and port 0.
        /// </summary>
        private void SendSocks5Bind()
        {
            byte[] address = ResolveSocksAddress("");
            int length = address.Length;
            byte[] request = new byte[length + 5];
            request[0] = 5;
            request[1] = 2;
            request[2] = 0;
            ArrayUtil.A(address, 0, request, 3, length);
            request[3 + length] = 0;
            request[4 + length] = 0;
            socketEngine.SendBytes(request);
        }

        /// <summary>
        /// Receives the address type and first address byte from the reply head and sizes the next
        /// read. IPv4 needs 3 more address bytes plus 2 port bytes (5). For a domain the first byte
        /// is its length, so length plus 2. IPv6 needs 15 plus 2 (17). Only for BIND is the first
        /// byte's text kept as a prefix for ReadSocks5Address. Unknown types give 118.
        /// </summary>
        private void BeginSocks5Address(byte addressType, byte firstByte)
        {
            int remaining;
            string prefix;
            switch (addressType)
            {
                case 1:
                    prefix = MelmeTro.BeldeVio.Profile.ToStringOf<object, object>((object)(firstByte & 255), ".", 60, 49);
                    remaining = 5;
                    break;
                case 3:
                    prefix = "";
                    remaining = (byte)(firstByte + 2);
                    break;
                case 4:
                    prefix = PathAndCryptoSupport.JoinPaths<string, string>(DataCodec.FormatHexByte(firstByte), ":", 71, 96);
                    remaining = 17;
                    break;
                default:
                    throw new ProtocolException(118, TransferPump.ReplaceText<string, string, string>("Firewall error. ", DataCodec.ToSpacedHex(proxyStatusLine), ".", 'ȱ', 'Ⱥ'));
            }
            if (firewallListener)
            {
                handleState.Name = prefix;
            }
            uD = 4;
            socketEngine.SetBufferSize(remaining);
        }

        private void ReadSocks5Address(byte[] data)
        {
            if (handleState.Name == null)
            {
                CompleteConnection();
                return;
            }
            int port;
            int index;
            try
            {
                if (MelmeTro.DatabaseOps.GetTemplate.MatchesSuffix<string, string>(handleState.Name, ".", 550, 'Ȼ'))
                {
                    index = 3;
                    object[] parts = new object[]
                    {
                        handleState.Name,
                        data[0] & 255,
                        ".",
                        data[1] & 255,
                        ".",
                        data[2] & 255
                    };
                    handleState.Name = MelmeTro.includes.as2PortSettingsForm_rst.ConcatArgsAsString(parts, 133, 'Æ');
                }
                else if (EncodeStream.GetStringLength<string>(handleState.Name, 533, 546) == 0)
                {
                    index = data.Length - 2;
                    handleState.Name = DataCodec.DecodeAsciiOrLatin1Range(data, 0, index);
                }
                else
                {
                    for (index = 0; index < 15; index++)
                    {
                        handleState.Name = PathAndCryptoSupport.JoinPaths<string, string>(handleState.Name, DataCodec.FormatHexByte(data[index]), 95, 120);
                        if (index < 14)
                        {
                            handleState.Name = PathAndCryptoSupport.JoinPaths<string, string>(handleState.Name, ":", 622, 585);
                        }
                    }
                }
                port = (data[index] & 255) << 8 | data[index + 1] & 255;
            }
            catch (Exception)
            {
                throw new ProtocolException(118, TransferPump.ReplaceText<string, string, string>("Firewall error. ", DataCodec.ToSpacedHex(proxyStatusLine), ".", '\u0090', '\u009B'));
            }
            // The first BIND reply, seen while localHost is still empty, gives the address where
            // the proxy listens. uD goes back to 3 to await the second reply, which names the
            // connecting peer and completes the connection.
            if (EncodeStream.GetStringLength<string>(localHost, 364, 347) == 0)
            {
                localHost = handleState.Name;
                localPortOverride = port;
                uD = 3;
            }
            else
            {
                remoteHost = handleState.Name;
                handleState.Length = port;
                CompleteConnection();
            }
            handleState.Name = null;
        }

        /// <summary>
        /// Dispatches the SOCKS5 reply by uD. A method choice of 2 sends the credentials, 0 goes
        /// straight to the request, and 255 or any other value is refused. The auth reply must
        /// carry status 0. A request reply with status 0 moves on to the address; other codes index
        /// Socks5Errors, and codes past the table read as Unassigned.
        /// </summary>
        private void ReadSocks5Response(byte[] data, bool lineComplete)
        {
            switch (uD)
            {
                case 1:
                    if (data[1] == 2)
                    {
                        uD = 2;
                        SendSocks5Credentials();
                    }
                    else if (data[1] == 0)
                    {
                        uD = 3;
                        SendSocks5Request();
                    }
                    else if (data[1] == 255)
                    {
                        uD = 0;
                        throw new ProtocolException(118, "Firewall error. Authentication method not accepted by server.");
                    }
                    else
                    {
                        throw new ProtocolException(118, "Firewall error. Authentication method not accepted by server.");
                    }
                    break;
                case 2:
                    if (data[1] != 0)
                    {
                        throw new ProtocolException(118, TransferPump.ReplaceText<string, string, string>("Firewall error. User ", firewallSettings.GetUser(), " not accepted.", 'ê', 'á'));
                    }
                    uD = 3;
                    SendSocks5Request();
                    break;
                case 3:
                    if (data[1] == 0)
                    {
                        BeginSocks5Address(data[3], data[4]);
                    }
                    else
                    {
                        string message;
                        try
                        {
                            message = Asn1BitString.JoinValues<object, object, object>((object)data[1], ": ", Socks5Errors[(int)data[1]], 440, 472);
                        }
                        catch (Exception)
                        {
                            message = MelmeTro.BeldeVio.Profile.ToStringOf<object, object>((object)data[1], ": Unassigned", 271, 258);
                        }
                        throw new ProtocolException(118, TransferPump.ReplaceText<string, string, string>("Firewall error.", message, ".", 'Ƈ', 'ƌ'));
                    }
                    break;
                case 4:
                    ReadSocks5Address(data);
                    break;
            }
        }

        /// <summary>
        /// Restores the caller's terminator, buffer size and single-line flag on the engine after
        /// the handshake phases changed them.
        /// </summary>
        private void ApplyLineSettings()
        {
            socketEngine.SetOutputData(terminator);
            socketEngine.SetBufferSize(handleState.Offset);
            socketEngine.SetReadPaused(singleLineMode);
        }

        /// <summary>
        /// With an error, the connect attempt is logged, recorded and finished as a failure.
        /// Without one, it either connects directly or sets how the engine splits replies (LF lines
        /// for HTTP, an empty terminator and size 8 for SOCKS4 and 4a, size 2 for the SOCKS5 method
        /// reply) and sends the proxy's first message. A send failure is recorded, drops readyState
        /// to 0 if the caller waits, and closes the socket.
        /// </summary>
        internal void HandleDisconnect(ProtocolException error)
        {
            if (error != null)
            {
                RaiseRemoteError("Remote host disconnected.", error);
                SetLastError(error);
                FinishWithError(error);
                return;
            }
            StartRecording();
            try
            {
                if (firewallSettings == null || firewallSettings.GetNamespaceUri() == 0)
                {
                    CompleteConnection();
                }
                else
                {
                    socketEngine.SetReadPaused(false);
                    switch (firewallSettings.GetNamespaceUri())
                    {
                        case 1:
                            socketEngine.SetOutputData(ProviderBase.LineFeedBytes);
                            handleState.Output.Reset();
                            proxyStatusLine = null;
                            SendHttpConnect();
                            break;
                        case 4:
                        case 5:
                            socketEngine.SetReadPaused(true);
                            handleState.Output.Reset();
                            proxyStatusLine = null;
                            SendNegotiateConnect();
                            break;
                        case 2:
                            socketEngine.SetOutputData(ProviderBase.EmptyBytes);
                            socketEngine.SetBufferSize(8);
                            SendSocks4Connect();
                            break;
                        case 6:
                            socketEngine.SetOutputData(ProviderBase.EmptyBytes);
                            socketEngine.SetBufferSize(8);
                            SendSocks4aConnect();
                            break;
                        case 3:
                            uD = 1;
                            socketEngine.SetOutputData(ProviderBase.EmptyBytes);
                            socketEngine.SetBufferSize(2);
                            SendSocks5Greeting();
                            break;
                    }
                }
            }
            catch (ProtocolException ex)
            {
                SetLastError(ex);
                if (ua == 1)
                {
                    readyState = 0;
                }
                try
                {
                    socketEngine.SetConnectionState(false, false);
                }
                catch (ProtocolException)
                {
                }
            }
        }

        /// <summary>
        /// Ignored once an error has been recorded. While connected, data completes a pending
        /// ReadString line or goes to inputHandler, whose errors are recorded, and a read event is
        /// always raised. Before that, data goes to the handshake reader for the proxy type.
        /// Without a proxy it waits until the connect has finished and then handles the data as
        /// connected data, giving up if the socket changes or closing starts.
        /// </summary>
        internal void HandleReceived(byte[] data, bool lineComplete)
        {
            if (lastError4 != null)
            {
                return;
            }
            if (readyState == 2)
            {
                if (lastResponse == null)
                {
                    handleState.Input.SetBytes(data);
                    if (lineComplete)
                    {
                        lastResponse = handleState.Input.GetString();
                        handleState.Input.Reset();
                        SetBlockingWrite(false);
                    }
                }
                else
                {
                    try
                    {
                        if (inputHandler != null)
                        {
                            inputHandler.uOW(data);
                        }
                    }
                    catch (Exception ex)
                    {
                        SetLastError(ex);
                    }
                }
                RaiseReadEvent(data, lineComplete);
                return;
            }
            try
            {
                if (firewallSettings == null || firewallSettings.GetNamespaceUri() == 0)
                {
                    object socket = socketEngine.GetActiveSocket();
                    while (socket == (object)socketEngine.GetActiveSocket() && readyState != 3)
                    {
                        // Each pass calls NetworkHelpers.Reserve on syncRoot with 100 and checks
                        // whether readyState has reached 2.
                        NetworkHelpers.Reserve(syncRoot, 100);
                        if (readyState == 2)
                        {
                            HandleReceived(data, lineComplete);
                            break;
                        }
                    }
                }
                else
                {
                    switch (firewallSettings.GetNamespaceUri())
                    {
                        case 1:
                            ReadHttpProxyResponse(data, lineComplete);
                            break;
                        case 4:
                        case 5:
                            ReadNegotiateResponse(data, lineComplete);
                            break;
                        case 2:
                        case 6:
                            ReadSocks4Response(data, lineComplete);
                            break;
                        case 3:
                            ReadSocks5Response(data, lineComplete);
                            break;
                    }
                }
            }
            catch (ProtocolException ex)
            {
                SetLastError(ex);
                if (ua == 1)
                {
                    readyState = 0;
                }
                try
                {
                    socketEngine.SetConnectionState(false, false);
                }
                catch (ProtocolException)
                {
                }
            }
        }

        /// <summary>
        /// A failure while connecting finishes the attempt with the recorded error, or a default
        /// 32000. In any other state except idle it counts as a disconnect. The proxy's connected
        /// flag is cleared in every case.
        /// </summary>
        internal void HandleConnectFailure(ProtocolException error)
        {
            if (error != null)
            {
                SetLastError(error);
            }
            StopRecording();
            sslState = 0;
            if (readyState == 1)
            {
                FinishWithError(lastError4 == null ? new ProtocolException(ErrorConnectionClosed, "Could not establish connection.") : lastError4);
            }
            else if (readyState != 0)
            {
                OnDisconnected(lastError4);
            }
            if (firewallSettings != null)
            {
                firewallSettings.SetConnectedFlag(false);
            }
        }

        /// <summary>
        /// SSL failures are reported only on an established connection.
        /// </summary>
        internal void HandleSslFailure(ProtocolException error)
        {
            if (readyState == 2)
            {
                ReportException(error);
            }
        }

        /// <summary>
        /// Raises the ready event when connected; when base.uq is 1, only once the SSL handshake
        /// has finished (sslState 3).
        /// </summary>
        internal void CheckConnectionReady()
        {
            bool ready = readyState == 2;
            if (base.uq == 1)
            {
                ready = sslState == 3;
            }
            if (ready)
            {
                RaiseReadyEvent();
            }
        }

        /// <summary>
        /// Builds the SSL session. The platform session gets strength, provider, flags and reuse
        /// settings; the managed one only the role flag. Both get the local certificate, the
        /// client-certificate requirement, the resumable session, the cache and the protocol flags.
        /// The engine's socket is connected if needed. With a positive timeout it pumps
        /// OnSocketTimeout with the time left until sslState is 3 or readyState changes, and a drop
        /// to 0 throws 32000.
        /// </summary>
        private bool SetupSsl(int timeout)
        {
            bool result;
            object lockObj;
            MelmeTro.includes.mysqlPortSettingsForm_rst.SyncAcquire<object>(lockObj = syncRoot, 'ά', 901);
            try
            {
                IStreamSession session;
                if (!UseManagedSsl())
                {
                    session = new SecureChannel2(useSsl, useDefaultCredentials, GetSslCipherStrength(), GetSslProvider(), GetSslSecurityFlags(), keepConnected, certChainFlagsValue);
                }
                else
                {
                    session = new SslConnection(useSsl);
                }
                session.SetLogger(this);
                session.SetLocalCertificate(sslCert);
                session.SetRequireClientCertificate(IsFlagged());
                session.SetResumableSession(handleState.Payload);
                session.SetSessionCache(handleState.Source);
                session.SetProtocolFlags(sslProtocols);
                session.SetTargetHost(useSsl ? GetRemoteHost() : GetLocalHost());
                session.SetAllowSessionResume(keepConnected);
                session.SetServerName(cipherSuites);
                socketEngine.AttachStreamHandler(session);
                try
                {
                    if (!socketEngine.IsConnected())
                    {
                        socketEngine.SetConnectionState(true, true);
                    }
                }
                catch (Exception ex)
                {
                    throw new ProtocolException(ex);
                }
                if (timeout > 0)
                {
                    long deadline = ArrayUtil.A() + timeout * 1000;
                    int initialState = readyState;
                    while (sslState != 3 && readyState == initialState)
                    {
                        OnSocketTimeout((int)(deadline - ArrayUtil.A()));
                    }
                    if (readyState == 0)
                    {
                        throw new ProtocolException(ErrorConnectionClosed, "Remote host disconnected during SSL negotiation.");
                    }
                }
                result = true;
            }
            finally
            {
                ResponseWrapper.ReleaseLock<object>(lockObj, '>', 57);
            }
            return result;
        }

        /// <summary>
        /// Logs completion, first of the proxy step when a proxy is used and then of the remote
        /// host, and continues in FinishConnect.
        /// </summary>
        private void CompleteConnection()
        {
            if (firewallSettings != null && firewallSettings.GetNamespaceUri() != 0)
            {
                RaiseRemoteError("Firewall connection complete.", null);
            }
            RaiseRemoteError("Remote host connection complete.", null);
            FinishConnect();
        }

        /// <summary>
        /// Turns blocking off, then applies the SSL mode. Mode 3 uses no SSL and mode 1 shakes
        /// hands now. In mode 2, sslState 1 switches to CRLF lines and blocking mode and returns to
        /// await a line, and sslState 2 runs the handshake. When ready, it restores line settings,
        /// marks the link up through FinishWithError(null), reapplies the blocking flag and
        /// releases syncRoot. A failure is recorded and reported, and the socket is closed.
        /// </summary>
        private void FinishConnect()
        {
            try
            {
                socketEngine.SetBlocking(false);
                bool ready = true;
                switch (connectionMode)
                {
                    case 3:
                        break;
                    case 1:
                        ready = SetupSsl(deadline != 0L ? base.timeout : 20);
                        break;
                    case 2:
                        switch (sslState)
                        {
                            case 1:
                                sslState = 2;
                                socketEngine.SetOutputData(ProviderBase.CrLfBytes);
                                socketEngine.SetBlocking(true);
                                return;
                            case 2:
                                ready = SetupSsl(deadline != 0L ? base.timeout : 20);
                                break;
                        }
                        break;
                }
                if (ready)
                {
                    ApplyLineSettings();
                    FinishWithError(null);
                    socketEngine.SetBlocking(handleState.IsValid);
                    NetworkHelpers.Release(syncRoot);
                }
            }
            catch (ProtocolException ex)
            {
                SetLastError(ex);
                FinishWithError(ex);
                try
                {
                    socketEngine.SetConnectionState(false, false);
                }
                catch (ProtocolException)
                {
                }
            }
        }

        /// <summary>
        /// Releases syncRoot and pumps OnSocketTimeout(20) until the deferred command has run or an
        /// error is recorded. This is how a callback on another thread waits while the master
        /// thread handles it.
        /// </summary>
        internal void ProcessPending()
        {
            NetworkHelpers.Release(syncRoot);
            while (lastError4 == null && !pendingCommand.IsIdle())
            {
                OnSocketTimeout(20);
            }
        }

        /// <summary>
        /// Interrupts any wait, then closes without waiting. Errors from closing are dropped.
        /// </summary>
        public override void OnAbort()
        {
            object lockObj;
            MelmeTro.includes.mysqlPortSettingsForm_rst.SyncAcquire<object>(lockObj = syncRoot, 'ě', 306);
            try
            {
                Interrupt();
                try
                {
                    UpdateConnection(false, false);
                }
                catch (ProtocolException)
                {
                }
            }
            finally
            {
                ResponseWrapper.ReleaseLock<object>(lockObj, '˓', 724);
            }
        }

        internal void RaiseStatusChanged(string text)
        {
            AppendText(text);
        }

        /// <summary>
        /// Off the master thread the text is queued and this thread waits in ProcessPending;
        /// otherwise it goes straight to blobHandler if one is set.
        /// </summary>
        public virtual void AppendText(string text)
        {
            if (masterThread != null && (object)NetworkHelpers.GetCurrentThread() != (object)masterThread)
            {
                pendingCommand.ScheduleQuery(text);
                ProcessPending();
            }
            else if (blobHandler != null)
            {
                blobHandler.AppendText(text);
            }
        }

        internal void CheckCertificate(byte[] certificate, string aa, string ac, string ad, bool[] accept)
        {
            ValidateCredentials(certificate, aa, ac, ad, accept);
        }

        /// <summary>
        /// Decides in accept[0] whether the server certificate is accepted, deferring to the master
        /// thread first. Accept-any wins. Otherwise, when accept[0] is not already true, a
        /// non-empty holder certificate decides: raw bytes equal to "*" accept anything, and other
        /// bytes must match the presented certificate. The certificate is then recorded, and
        /// blobHandler may still change accept[0].
        /// </summary>
        public virtual void ValidateCredentials(byte[] certificate, string aa, string ac, string ad, bool[] accept)
        {
            bool onSyncThread = masterThread == null || (object)NetworkHelpers.GetCurrentThread() == (object)masterThread;
            if (!onSyncThread)
            {
                pendingCommand.ScheduleWrite(certificate, aa, ac, ad, accept);
                ProcessPending();
                return;
            }
            Certificate holder = GetSslCertHolder();
            if (handleState.IsOpen)
            {
                accept[0] = true;
            }
            else if (holder != null)
            {
                byte[] raw = holder.GetRawBytes();
                if (!accept[0] && raw.Length > 0)
                {
                    if (DataCodec.BytesEqual(raw, wildcardBytes))
                    {
                        accept[0] = true;
                    }
                    else
                    {
                        accept[0] = DataCodec.CertificatesEqual(raw, certificate);
                    }
                }
            }
            lastCertificate = new Certificate(certificate);
            if (blobHandler != null)
            {
                blobHandler.ValidateCredentials(certificate, aa, ac, ad, accept);
            }
        }

        /// <summary>
        /// Finishes an SSL handshake on the master thread. Success stores the resumable session for
        /// the next SetupSsl; failure records the error and closes. The connect outcome is raised
        /// when connected or failed, and sslState 3 ends any wait in SetupSsl.
        /// </summary>
        internal void OnSslComplete(ProtocolException error)
        {
            if (masterThread != null && (object)NetworkHelpers.GetCurrentThread() != (object)masterThread)
            {
                pendingCommand.ScheduleReset(error);
                ProcessPending();
                return;
            }
            if (error == null)
            {
                RaiseRemoteError("SSL handshake complete.", lastError4);
                handleState.Payload = socketEngine.GetStreamHandler().GetResumableSession();
            }
            else
            {
                SetLastError(error);
                RaiseRemoteError("SSL connection broken.", lastError4);
                try
                {
                    UpdateConnection(false, false);
                }
                catch (ProtocolException)
                {
                }
            }
            if (readyState == 2 || error != null)
            {
                FinishWithError(error);
            }
            sslState = 3;
        }

        internal void ResetReadyFlag()
        {
            sslState = 0;
        }

        /// <summary>
        /// Moves to the master thread like OnSslComplete, logs success or failure, then finishes
        /// through CompleteSslHandshake.
        /// </summary>
        internal void OnSslError(ProtocolException error, object aa, object ac)
        {
            if (masterThread != null && (object)NetworkHelpers.GetCurrentThread() != (object)masterThread)
            {
                pendingCommand.ScheduleInvoke(error, aa, ac);
                ProcessPending();
                return;
            }
            if (error != null)
            {
                SetLastError(error);
                RaiseRemoteError("SSL connection broken.", lastError4);
            }
            else
            {
                RaiseRemoteError("SSL handshake complete.", lastError4);
            }
            CompleteSslHandshake(error, aa, ac, false);
        }

        /// <summary>
        /// Like OnSslError, but runs on the calling thread without the master-thread check.
        /// </summary>
        internal void OnSslHandshake(ProtocolException error, object aa, object ac)
        {
            if (error != null)
            {
                SetLastError(error);
                RaiseRemoteError("SSL connection broken.", lastError4);
            }
            else
            {
                RaiseRemoteError("SSL handshake complete.", lastError4);
            }
            CompleteSslHandshake(error, aa, ac, true);
        }

        /// <summary>
        /// Without a recorded error it sets socketEngine.pendingSend and calls BeginReceive; with
        /// one it closes the link. The outcome and sslState are then handled as in OnSslComplete.
        /// </summary>
        internal void CompleteSslHandshake(ProtocolException error, object aa, object ac, bool direct)
        {
            if (lastError4 == null)
            {
                socketEngine.pendingSend = true;
                socketEngine.BeginReceive();
            }
            else
            {
                try
                {
                    UpdateConnection(false, false);
                }
                catch (ProtocolException)
                {
                }
            }
            if (readyState == 2 || error != null)
            {
                FinishWithError(error);
            }
            sslState = 3;
        }

        /// <summary>
        /// Moves to the master thread only when base.R is set, which the
        /// hf13FireConnectionStatusFromMainThread entry controls. Otherwise it logs directly: code
        /// 0 and "OK" on success, or the error's code and message.
        /// </summary>
        public void RaiseRemoteError(string message, ProtocolException error)
        {
            if (base.R && masterThread != null && (object)NetworkHelpers.GetCurrentThread() != (object)masterThread)
            {
                pendingCommand.ScheduleNamed(message, error);
                ProcessPending();
            }
            else if (error == null)
            {
                RaiseDataEvent(message, 0, "OK", "");
            }
            else
            {
                RaiseDataEvent(message, error.GetErrorCode(), error.GetErrorMessage(), "");
            }
        }

        /// <summary>
        /// Ends a connect attempt: state 2 on success or 0 on error, mirrored in the proxy's
        /// connected flag, followed by the status event. A successful proxy connection also raises
        /// the ready event.
        /// </summary>
        public void FinishWithError(ProtocolException error)
        {
            if (masterThread != null && (object)NetworkHelpers.GetCurrentThread() != (object)masterThread)
            {
                pendingCommand.ScheduleAction(error);
                ProcessPending();
                return;
            }
            readyState = error == null ? 2 : 0;
            if (firewallSettings != null)
            {
                firewallSettings.SetConnectedFlag(readyState == 2);
            }
            if (error != null)
            {
                RaiseConnectError(error.GetErrorCode(), error.GetErrorMessage());
            }
            else
            {
                RaiseConnectError(0, "OK");
                if (firewallSettings != null && firewallSettings.GetNamespaceUri() != 0)
                {
                    RaiseReadyEvent();
                }
            }
        }

        /// <summary>
        /// Resets SSL and connection state, logs the disconnect and raises the close event with
        /// code 0 or the error's code. The credentials handle is freed unless keepConnected (the
        /// ReuseSSLSession entry) is set.
        /// </summary>
        public void OnDisconnected(ProtocolException error)
        {
            if (masterThread != null && (object)NetworkHelpers.GetCurrentThread() != (object)masterThread)
            {
                pendingCommand.ScheduleClose(error);
                ProcessPending();
                return;
            }
            sslState = 0;
            readyState = 0;
            if (firewallSettings != null)
            {
                firewallSettings.SetConnectedFlag(false);
            }
            RaiseRemoteError("Remote host disconnected.", error);
            if (error != null)
            {
                RaiseCloseEvent(error.GetErrorCode(), error.GetErrorMessage());
            }
            else
            {
                RaiseCloseEvent(0, "OK");
            }
            if (!keepConnected)
            {
                ClearSecurityContext();
            }
        }

        /// <summary>
        /// Events go to base.y, set by SetEventSink from an ISegmentWriter sink. This and the other
        /// Raise methods do nothing when no such sink was given.
        /// </summary>
        public virtual void RaiseConnectError(int code, string description)
        {
            if (base.y != null)
            {
                base.y.OnStatus(code, description);
            }
        }

        public virtual void RaiseDataEvent(string message, int code, string description, string detail)
        {
            if (base.y != null)
            {
                base.y.OnLog(message, code, description);
            }
        }

        public virtual void RaiseReadEvent(byte[] data, bool lineComplete)
        {
            if (base.y != null)
            {
                base.y.OnData(data, lineComplete);
            }
        }

        public virtual void OnUnusedEvent(int code, byte[] data)
        {
        }

        public override void OnError(int code, string description)
        {
            if (base.y != null)
            {
                base.y.OnWarning(code, description);
            }
        }

        public virtual void RaiseReadyEvent()
        {
            if (base.y != null)
            {
                base.y.OnFinished();
            }
        }

        public virtual void RaiseCloseEvent(int code, string description)
        {
            if (base.y != null)
            {
                base.y.OnMessage(code, description);
            }
        }

        /// <summary>
        /// Fills the SOCKS reason tables and the wildcard bytes that ValidateCredentials compares
        /// against.
        /// </summary>
        static FirewallConnection()
        {
            Socks5Errors = new string[]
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
            Socks4Errors = new string[]
            {
                "",
                "Request rejected or failed.",
                "Request rejected because SOCKS server cannot connect to identd on the client.",
                "Request rejected because the client program and identd report different user-ids."
            };
            wildcardBytes = DataCodec.EncodeDefault("*");
        }
    }
}
