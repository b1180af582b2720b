/*
 * Connects a TCP session to a remote host, either directly or through a proxy, and can then
 * negotiate SSL. The proxy can be HTTP CONNECT with Basic, Digest or NTLM/Negotiate
 * authentication, SOCKS4, SOCKS4 with a host-name fallback, or SOCKS5. Public calls such as
 * SetConnectionActive drive socketWrapper, which calls back into OnSocketConnected, OnSocketData,
 * OnSocketClosed and the SSL callbacks. Those callbacks run the proxy exchange step by step,
 * tracked in readOffset2, and end in CompleteProxyConnection and FinishConnect. state.Flags holds
 * the connection state (0 disconnected, 1 connecting, 2 connected, 3 disconnecting), guarded by
 * syncObject. Blocking calls loop until a callback changes that state. Events raised off the
 * master thread are queued in eventQueue.
 */
using System;
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.IO;
using System.Security;
using System.Security.Cryptography.X509Certificates;

namespace QuadeRix 
{
  internal class ProxyClient : ExpectSession, ChannelLoggerBase, IClientSession
  {
    /// <summary>
    /// Error codes carried by ConnectionException. Several are also written as literals in the
    /// throws below (100, 101, 104, 106, 107, 211, 212, 223, 281, 1105, 1117), so changing a value
    /// here does not change those throws.
    /// </summary>
    public const int ErrRemotePortInvalid = 100;
    public const int ErrRemoteHostInvalid = 101;
    public const int ErrRemoteHostEmpty = 102;
    public const int ErrAlreadyConnected = 104;
    public const int ErrLocalPortChanged = 106;
    public const int ErrLocalHostChanged = 107;
    public const int ErrProxyNotAllowed = 109;
    public const int ErrSslCertInvalid = 112;
    public const int ErrSslKeyMissing = 113;
    public const int ErrTimeoutExpired = 116;
    public const int ErrReadFailed = 117;
    public const int ErrWriteFailed = 135;
    public const int ErrBufferTooSmall = 143;
    public const int ErrStateInvalid = 211;
    public const int ErrStateConnected = 212;
    public const int ErrMissingPrivateKey = 223;
    public const int ErrSslProtocol = 276;
    public const int ErrMissingX509 = 281;
    public const int ErrAuthFailed = 282;
    public const int ErrGeneric = 1000;
    public const int ErrAlreadyConnecting = 1105;
    public const int ErrNotConnected = 1117;
    public const int ErrNotConnectedOp = 1118;
    public const int ErrNotConnectedTransfer = 1120;
    public const int ErrFirewallDenied = 13001;
    public const int ErrSocketReset = 13003;
    public const int ErrConnectionClosed = 32000;
    /// <summary>
    /// ErrFirewallRelay (118) is the code the proxy-reply handlers and the SOCKS request builders
    /// throw for a refused or unreadable proxy exchange, whatever the proxy type.
    /// </summary>
    public const int ErrFirewallRelay = 118;
    public const int ProxyStateNone = 0;
    public const int ProxyStateGreeting = 1;
    public const int ProxyStateAuth = 2;
    public const int ProxyStateConnect = 3;
    public const int ProxyStateBind = 4;
    public const int ProxyStateReply = 5;
    public const int ProxyStateDone = 8;
    public const int ProxyStateAddress = 6;
    public const int ProxyStateFinal = 7;
    public const int FlagSend = 12;
    public const int FlagRecv = 48;
    public const int FlagBoth = 192;
    public const int MaskLow = 768;
    public const int MaskHigh = 3072;
    private const byte AddressTypeIPv4 = 1;
    private const byte AddressTypeDomain = 3;
    private const int HttpStateIdle = 0;
    private const int HttpStateStatus = 1;
    private const int HttpStateHeaders = 2;
    private const int HttpStateBody = 3;
    private const int Socks5StateIdle = 0;
    private const int Socks5StateMethod = 1;
    private const int Socks5StateAuth = 2;
    private const int Socks5StateRequest = 3;
    private const int Socks5StateReply = 4;
    private const int DigestStateIdle = 0;
    private const int DigestStateStatus = 1;
    private const int DigestStateHeaders = 2;
    private const int DigestStateBody = 3;
    private const int DigestStateAuth = 4;
    private const int DigestStateReply = 5;
    private const int DigestStateDone = 6;
    private const int NtlmStateIdle = 0;
    private const int NtlmStateStatus = 1;
    private const int NtlmStateHeaders = 2;
    private const int NtlmStateBody = 3;
    private const int NtlmStateAuth = 4;
    private const int NtlmStateReply = 5;
    private const int NtlmStateChunk = 6;
    private const int NtlmStateChunkLength = 7;
    private const int Socks4StateRequest = 1;
    private const int Socks4StateReply = 2;
    private const string HttpVersion = "HTTP/1.0";
    /// <summary>
    /// The SOCKS4 reply code for a granted request. HandleSocks4Response compares against it and
    /// also subtracts it to index socks4Errors.
    /// </summary>
    private const int Socks4Granted = 90;
    public const int ModeNone = 0;
    public const int ModeRead = 1;
    public const int ModeWrite = 2;
    public const int ModeBoth = 3;
    /// <summary>
    /// Message tables filled by the static constructor. socks5Errors is indexed by the SOCKS5 reply
    /// code itself, and socks4Errors by the SOCKS4 reply code minus 90.
    /// </summary>
    private static string[] socks5Errors;
    private static string[] socks4Errors;
    /// <summary>
    /// Set through SetOverwriteFlag (the SingleLineMode option) and handed to the wrapper's
    /// SetSecureFlag. That happens at once while connected, and again in RestoreSocketSettings when
    /// a connection completes, because the proxy handshakes switch that wrapper flag for their own
    /// use.
    /// </summary>
    private bool singleLineMode;
    /// <summary>
    /// Target host. The proxy requests name it, SendSocks4Request may replace it with its resolved
    /// address, and the second SOCKS5 BIND reply overwrites it with the peer address the proxy
    /// reports.
    /// </summary>
    private string remoteHost;
    /// <summary>
    /// Port from the first SOCKS5 BIND reply. While connected, GetLocalPort returns it instead of
    /// the socket's own local port, unless it is 0.
    /// </summary>
    protected internal int resolvedRemotePort;
    /// <summary>
    /// Local host set by SetLocalHost. SendSocks5Command clears it for a BIND, and
    /// ParseSocks5Address treats an empty value as "this is the first BIND reply" and stores that
    /// reply's address here.
    /// </summary>
    protected internal string localHost;
    /// <summary>
    /// The wrapped socket that does the I/O. Almost every socket option is passed straight to it,
    /// and its SetPendingData call sets the end-of-line bytes that split received data into lines.
    /// </summary>
    protected IDataReaderWriter socketWrapper;
    protected internal string domain;
    protected internal bool useSystemSspi;
    protected internal bool extendedProtection;
    protected internal FirewallSettings firewallSettings;
    /// <summary>
    /// Proxy reply buffer. HandleHttpResponse assembles the HTTP status line in it, and the NTLM
    /// exchange keeps the challenge from Proxy-Authenticate in it until the second CONNECT is
    /// built.
    /// </summary>
    private ByteBuffer5 proxyResponse;
    /// <summary>
    /// Body bytes counted in a Digest or NTLM 401/407 reply. They are compared with
    /// expectedBodyLength to tell when the body, or the current chunk, has been read.
    /// </summary>
    private int bodyBytesRead;
    private OperationQueue eventQueue;
    /// <summary>
    /// A trusted or local certificate whose raw data equals these bytes makes OnReceive accept any
    /// server certificate.
    /// </summary>
    private static byte[] wildcardBytes = EncodingHelper.EncodeDefault("*");
    protected internal bool closeStreamAfterTransfer;
    /// <summary>
    /// Returned by IsDeliveryMode. When it is true, turning single-line mode on also stops
    /// accepting data until SetAcceptData(true).
    /// </summary>
    private bool ready;
    /// <summary>
    /// True only while SendFile's stream is being sent, so GetBytesSent returns the file count in
    /// state.Count. Send and SendStream clear it, so later sends report the wrapper's count.
    /// </summary>
    private bool sendingFile;
    private bool allowEmptyTo;
    /// <summary>
    /// Cipher-suite list given to every SSL handler through SetCipherSpec. The options
    /// SSLAlgorithmList and SSLEnabledCipherSuites both set it through SetToAddress.
    /// </summary>
    internal string cipherSuites;
    internal int sslEnabledProtocols;
    internal int sslCipherStrength;
    internal int sslSecurityFlags;
    internal int certChainFlags;
    /// <summary>
    /// Passed to each SSL handler as its session store. Set only through SetSessionCache and may
    /// stay null.
    /// </summary>
    private CacheManager sessionCache;
    /// <summary>
    /// Comma list of hash-signature pairs, checked by ValidateSignatureAlgorithms and handed to the
    /// managed TLS handler in NegotiateSsl.
    /// </summary>
    private string signatureAlgorithms;
    internal int sslSessionSize;
    public string sslProviderName;
    /// <summary>
    /// Second certificate OnReceive checks the server certificate against, after the trusted one.
    /// </summary>
    protected internal CertificateRecord localCertificate;
    protected internal CertificateRecord sslCertificate;
    /// <summary>
    /// Tracks SSL progress. It is reset to 0 when an operation starts. FinishConnect handles the
    /// values 1 and 2 in start mode 2. The value 3 is set when a handshake has ended, which stops
    /// NegotiateSsl's wait and lets OnReadyToSend notify in start mode 1.
    /// </summary>
    protected internal int connectRetryCount;
    /// <summary>
    /// SSL mode for the current connection, copied from state.Size by UpdateState at each connect.
    /// 3 leaves the connection plain, 1 negotiates as soon as the connection and any proxy are up,
    /// and 2 goes through the connectRetryCount steps in FinishConnect.
    /// </summary>
    protected internal int negotiationMode;
    private bool acceptAnyServerCert;
    private bool renegotiationAllowed;
    /// <summary>
    /// Result slot of a line read. RaiseError sets it to null to ask OnSocketData for the next
    /// line, and OnSocketData fills it. While it is not null, received data is written to the
    /// output stream instead.
    /// </summary>
    protected internal string pendingResponse;
    /// <summary>
    /// Receiver of the session events. Each On* method forwards to it only when it is set, so a
    /// null value silences those events.
    /// </summary>
    private IHeaderParser headerParser;
    /// <summary>
    /// True when the settings object implements IClientSession. The constructor then changes the
    /// SSL start mode.
    /// </summary>
    protected internal bool hasListener;
    /// <summary>
    /// Passed to the ProxySettings2 calls in DetectSocksProxy; the RaiseProxyReadErrors option sets
    /// it.
    /// </summary>
    protected bool raiseProxyReadErrors;
    /// <summary>
    /// Bytes of an unfinished record kept between chunks while recordLength is positive.
    /// </summary>
    private ByteBuffer5 recordBuffer;
    /// <summary>
    /// Shared store for much of the session. Flags is the connection state, Position the remote
    /// port, Buffer the end of line, Size the SSL start mode, Index the connection timeout, Source
    /// the line buffer, Count the bytes sent from a file, Owner the NTLM authenticator, Context the
    /// Digest credentials, FirstValue and SecondValue the SSL session, Children the server
    /// certificate and Parent the trusted one.
    /// </summary>
    private TreeFileReader.ReaderState state = new TreeFileReader.ReaderState();
    internal RandomAccessFile sslProtocolHandler;
    internal bool reuseSslSession;
    internal int connectionIndex;
    internal int sendIndex;
    internal int receiveIndex;
    internal int errorCount;
    internal int pollCount;
    internal int eventCounter;
    internal int retryCounter;
    internal int bufferedBytes;
    internal int queuedMessages;
    internal int streamOffset;
    internal int lastEventId;
    internal byte socksVersion;
    internal string lastErrorText;
    internal int requestSequence;
    internal int responseSequence;
    internal int handshakeSequence;
    internal int readSequence;
    internal int writeSequence;
    internal int timeoutSeconds2;
    internal ICryptoTransform cipherTransform;
    internal int maxPendingBytes;
    internal int minPendingBytes;
    internal int chunkSize;
    internal bool isClosing;
    internal long totalBytesRead;
    internal bool hasSessionStarted;
    internal int expectedBodyLength;
    /// <summary>
    /// When positive, a read in OnSocketData completes once this many bytes are buffered, even
    /// without an end of line. 0 means only an end of line completes it.
    /// </summary>
    internal int lineByteCount;
    /// <summary>
    /// When positive, OnSocketData cuts received data into records of this size through
    /// DeliverRecords. 0 or below passes each chunk on as it arrives.
    /// </summary>
    internal int recordLength;
    /// <summary>
    /// True only while NegotiateSsl runs. ChangeConnection's blocking wait reads it.
    /// </summary>
    internal bool sslNegotiating;

    /// <summary>
    /// Creates a session with no existing socket. The wrapper gets null, and the remote host and
    /// port stay empty until they are set.
    /// </summary>
    public ProxyClient(object settings, object owner)
      : this(settings, null, owner)
    { }

    /// <summary>
    /// socket, when not null, is an existing socket the session takes over; its remote address and
    /// port become remoteHost and the remote port. owner is passed both to the base class and to
    /// the wrapper.
    /// </summary>
    public ProxyClient(object settings, Socket socket, object owner)
      : base(owner)
    {
      state.Flags = 0;
      readOffset2 = 0;
      writeOffset = 0;
      guiAvailable = true;
      state.Buffer = SessionBase.emptyBytes;
      bufferLength = 2048;
      state.Position = 0;
      remoteHost = "";
      resolvedRemotePort = 0;
      localHost = "";
      state.Name = "";
      socketWrapper = null;
      domain = "";
      state.Owner = null;
      base.recordToFile = true;
      useSystemSspi = false;
      extendedProtection = false;
      state.Text = "";
      firewallSettings = new FirewallSettings();
      base.d = SessionBase.emptyBytes;
      base.n = false;
      state.Data = SessionBase.emptyBytes;
      state.Context = new DigestCredentials();
      state.Source = new ByteBuffer5();
      proxyResponse = new ByteBuffer5();
      expectedBodyLength = 0;
      bodyBytesRead = 0;
      base.g = false;
      receiveBuffer = SessionBase.emptyBytes;
      base.a = false;
      eventQueue = null;
      base.p = false;
      transport = null;
      closeStreamAfterTransfer = true;
      ready = true;
      sendingFile = false;
      allowEmptyTo = false;
      state.Count = 0;
      state.Index = 0;
      state.Children = null;
      cipherSuites = "*";
      sslEnabledProtocols = 4032;
      sslCipherStrength = 40;
      sslSecurityFlags = 0;
      certChainFlags = 0;
      state.FirstValue = null;
      state.SecondValue = null;
      sessionCache = null;
      sslNegotiating = false;
      // Default in the same form ValidateSignatureAlgorithms accepts: hash-signature pairs
      // separated by commas.
      signatureAlgorithms = "sha1-rsa,sha1-dsa,sha224-rsa,sha224-dsa,sha256-rsa,sha256-dsa,sha384-rsa,sha384-dsa,sha512-rsa,sha512-dsa";
      state.Label = "";
      base.e = false;
      sslSessionSize = 1024;
      sslProviderName = "*";
      state.Parent = null;
      localCertificate = null;
      sslCertificate = null;
      connectRetryCount = 0;
      state.Size = 3;
      negotiationMode = 3;
      base.O = true;
      base.w = false;
      base.i = false;
      state.IsComplete = false;
      acceptAnyServerCert = false;
      renegotiationAllowed = true;
      state.Reader = null;
      pendingResponse = "";
      state.Path = null;
      headerParser = null;
      hasListener = false;
      raiseProxyReadErrors = true;
      state.IsRoot = false;
      lineByteCount = 0;
      recordLength = 0;
      recordBuffer = new ByteBuffer5();
      state.Key = "UTF-8";

      // Must run before the check below, because SetSettingsObject is what sets hasListener.
      SetSettingsObject(settings);

      // A listener of the SSL events makes an SSL connection: the start mode becomes 0, which
      // UpdateState later maps to 1; without one the connection stays plain (3).
      if (hasListener)
      {
        state.Size = 0;
      }

      // Created after the settings are applied. Both the queue and the wrapper keep this session,
      // so they are built only once its fields hold their defaults.
      eventQueue = new OperationQueue(this);
      socketWrapper = new ConnectionForwarder(this, socket, owner);
        
      // An already attached socket fills in the target, so GetRemoteHost and GetRemotePort report
      // the peer without a Connect call.
      if (socket != null)
      {
        remoteHost = NetworkHelper.GetRemoteAddressText(socket);
        state.Position = NetworkHelper.GetRemotePort(socket);
      }

      // Platform check: Windows NT with version above 6.0. For example, 6.1 or 10.0 set
      // extendedProtection, while 6.0 or 5.1 leave it false. BuildAuthHeader hands the value to
      // the NTLM authenticator, and the ExtendedProtection option can still override it.
      if (Environment.OSVersion.Platform == PlatformID.Win32NT && (Environment.OSVersion.Version.Major > 6 
        || (Environment.OSVersion.Version.Major == 6 && Environment.OSVersion.Version.Minor > 0)))
      {
        extendedProtection = true;
      }
    }    
    
    /// <summary>
    /// Closes the connection object through the base class and, when the wrapper is itself a
    /// SessionBase, through the wrapper too.
    /// </summary>
    public void CompleteConnection(object connection)
    {
      CloseConnection(connection);

      if (socketWrapper != null && socketWrapper is SessionBase)
      {
        ((SessionBase)socketWrapper).CloseConnection(connection);
      }
    }

    /// <summary>
    /// Takes the event receivers from the settings object. An IHeaderParser receives the On*
    /// events, and an IClientSession receives certificate and message events through J and uN.
    /// </summary>
    public virtual void SetSettingsObject(object settings)
    {
      if (settings is IHeaderParser)
      {
        headerParser = (IHeaderParser)settings;
      }

      if (settings is IClientSession)
      {
        state.Reader = (IClientSession)settings;
      }

      // Reset on every call. A settings object that is not IClientSession clears hasListener but
      // leaves an earlier state.Reader in place.
      hasListener = settings is IClientSession;
    }

    /// <summary>
    /// Drops both event receivers, so later events reach neither headerParser nor state.Reader.
    /// </summary>
    public virtual void Detach()
    {
      headerParser = null;
      state.Reader = null;
    }

    /// <summary>
    /// When disposing for the first time, disconnects at once (non-blocking) and ignores any error,
    /// so disposal goes on. The wrapper and a stored SSL session are disposed afterwards, and the
    /// base class is disposed last.
    /// </summary>
    public override void DisposeManaged(bool disposing)
    {
      if (disposing && !((SessionBase)this).isDisposed)
      {
        try
        {
          ChangeConnection(false, false);
        }
        catch (Exception)
        {
        }
      }

      if (socketWrapper != null && socketWrapper is IDisposable)
        ((IDisposable)socketWrapper).Dispose();
      // state.SecondValue holds the SSL session stored by OnSslHandshake, which can be disposable.
      if (state.SecondValue is IDisposable)
        ((IDisposable)state.SecondValue).Dispose();
      base.DisposeManaged(disposing);
    }

    public void SetReady(bool value)
    {
      ready = value;
    }

    public bool IsDeliveryMode()
    {
      return ready;
    }

    /// <summary>
    /// Maps configuration names to members. For each name, a value request returns the current
    /// value as text, and any other request sets it. Names not listed go to the base class. Several
    /// names reach methods whose own names differ; for example, SingleLineMode reads
    /// GetHashAlgorithm and sets through SetOverwriteFlag.
    /// </summary>
    protected internal override string ApplyConfigProperty(OptionSet option)
    {
      if (option.Is("Domain"))
      {
        if (option.IsValueRequest())
        {
          return domain;
        }

        // The domain is passed to the NTLM authenticator in BuildAuthHeader.
        domain = option.AsRawText();
      }
      else if (option.Is("LocalHost"))
      {
        if (option.IsValueRequest())
        { 
          return GetLocalHost(); 
        }

        SetLocalHost(option.AsString());
      }
      else if (option.Is("LocalPort"))
      {
        if (option.IsValueRequest())
        {
          return MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", GetLocalPort(), 569, 564);
        }

        SetLocalPort(option.AsInt());
      }
      else if (option.Is("FirewallData"))
      {
        if (option.IsValueRequest())
        {
          return EncodingHelper.DecodeBytesToText(GetFirewallData());
        }

        SetFirewallData(EncodingHelper.EncodeDefault(option.AsRawText()));
      }
      else if (option.Is("FirewallListener"))
      {
        if (option.IsValueRequest())
        {
          return MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", GetFirewallListener(), 612, 617);
        }

        // Goes through SetPlainText, which throws unless disconnected. SendSocks5Command reads the
        // same flag to choose a BIND over a CONNECT.
        SetPlainText(option.AsBool());
      }
      else if (option.Is("SingleLineMode"))
      {
        if (option.IsValueRequest())
        {
          return MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", GetHashAlgorithm(), 304, 317);
        }

        SetOverwriteFlag(option.AsBool());
      }
      else if (option.Is("TcpNoDelay"))
      {
        if (option.IsValueRequest())
        {
          return MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", GetTcpNoDelay(), 3, 14);
        }

        SetTcpNoDelay(option.AsBool());
      }
      else if (option.Is("InBufferSize"))
      {
        if (option.IsValueRequest())
        {
          return MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", GetInBufferSize(), 140, 129);
        }

        // InBufferSize sets the wrapper's receive buffer through SetBufferSize.
        SetBufferSize(option.AsInt());
      }
      else if (option.Is("OutBufferSize"))
      {
        if (option.IsValueRequest())
        {
          return MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", GetOutBufferSize(), 320, 333);
        }

        // OutBufferSize goes through SetReceiveBufferSize, which sets the wrapper's send buffer.
        SetReceiveBufferSize(option.AsInt());
      }
      else if (option.Is("MaxLineLength"))
      {
        if (option.IsValueRequest())
        {
          return MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", GetMaxLineLength(), 86, 91);
        }

        // MaxLineLength goes through SetImportance, which also sets the wrapper's receive limit.
        SetImportance(option.AsInt());
      }
      else if (option.Is("UseHTTPPolicyFileMethod"))
      {
        if (option.IsValueRequest())
        {
          return MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", GetKeepOpen(), 108, 97);
        }

        SetKeepOpen(option.AsBool());
      }
      else if (option.Is("hf13FireConnectionStatusFromMainThread"))
      {
        if (option.IsValueRequest())
        {
          return MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", base.p, 568, 565);
        }

        // When set, RaiseStatus queues status events raised off the master thread instead of
        // firing them directly.
        base.p = option.AsBool();
      }
      else if (option.Is("HF12FireFromMasterThread"))
      {
        if (option.IsValueRequest())
        {
          return MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", GetSignatureAlgorithm(), 662, 667);
        }

        SetPrintEnabled(option.AsBool());
      }
      else if (option.Is("UseIPv6"))
      {
        if (option.IsValueRequest())
        {
          return MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", GetDefaultHost(), 182, 187);
        }

        SetConnected(option.AsBool());
      }
      else if (option.Is("MaxTransferRate"))
      {
        if (option.IsValueRequest())
        {
          return MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", GetMaxTransferRate(), 493, 480);
        }

        SetMaxTransferRate(option.AsLong());
      }
      else if (option.Is("RecvBufferSize"))
      {
        // Applies only when the wrapper is a ConnectionForwarder. Otherwise both reading and
        // setting fall through to the empty-string return at the end.
        if (socketWrapper is ConnectionForwarder)
        {
          ConnectionForwarder forwarder = (ConnectionForwarder)socketWrapper;

          if (option.IsValueRequest())
          {
            return MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", forwarder.GetReceiveBufferLength(), 556, 545);
          }

          forwarder.SetReceiveBufferSize(option.AsInt());
        }
      }
      else if (option.Is("RaiseProxyReadErrors"))
      {
        if (option.IsValueRequest())
        {
          return MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", raiseProxyReadErrors, 766, 755);
        }

        raiseProxyReadErrors = option.AsBool();
      }
      else if (option.Is("IgnoreResetErrors"))
      {
        if (option.IsValueRequest())
        {
          return MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", socketWrapper.IsActive(), 327, 330);
        }

        socketWrapper.SetActive(option.AsBool());
      }
      else if (option.Is("MustUseThreadPool"))
      {
        if (option.IsValueRequest())
        {
          return MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", socketWrapper.GetStatusFlag(), 160, 173);
        }

        socketWrapper.SetStatusFlag(option.AsBool());
      }
      else if (option.Is("Blocking"))
      {
        if (option.IsValueRequest())
        {
          return MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", socketWrapper.GetBlocking(), 210, 223);
        }

        socketWrapper.SetBlocking(option.AsBool());
      }
      else if (option.Is("ForceDisconnectOnSSLExpiredContext"))
      {
        if (option.IsValueRequest())
        { 
          return MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", GetResponseText(), 807, 810);
        }

        SetAutoRetry(option.AsBool());
      }
      else if (option.Is("CertChainFlags"))
      {
        if (option.IsValueRequest())
        {
          return MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", certChainFlags, 204, 193);
        }

        certChainFlags = option.AsInt();
      }
      else if (option.Is("GracefullyShutDownSSL"))
      {
        if (option.IsValueRequest())
        { 
          return MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", socketWrapper.IsStopRequested(), 221, 208);
        }

        socketWrapper.SetStopRequested(option.AsBool());
      }
      else if (option.Is("SSLAlgorithmList"))
      {
        if (option.IsValueRequest())
        {
          return GetCipherSuites();
        }

        SetToAddress(option.AsRawText());
      }
      else if (option.Is("TLS12SignatureAlgorithms"))
      {
        if (option.IsValueRequest())
        {
          return signatureAlgorithms;
        }

        // Checked before it is stored, so a bad list throws code 202 and keeps the previous value.
        signatureAlgorithms = ValidateSignatureAlgorithms(option.AsRawText());
      }
      else if (option.Is("ALPNExtension"))
      {
        if (option.IsValueRequest())
        {
          return state.Label;
        }

        // The label goes to the SSL handler: SecureChannel gets it through WriteString and
        // TlsConnection through SetHostName.
        state.Label = option.AsRawText();
      }
      else if (option.Is("AllowWeakDHKeys"))
      {
        if (option.IsValueRequest())
        {
          return MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", base.e, 556, 545);
        }

        // NegotiateSsl passes this flag to TlsConnection.SetAllowWeakCiphers.
        base.e = option.AsBool();
      }
      else if (option.Is("SSLSecurityFlags"))
      {
        if (option.IsValueRequest())
        {
          return MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", GetSslSecurityFlags(), 409, 404);
        }

        SetSslSecurityFlags(option.AsInt());
      }
      else if (option.Is("SSLIncludeCertChain"))
      {
        if (option.IsValueRequest())
        {
          return MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", GetIncludeCertChain(), 326, 331);
        }

        SetIntermediateNotification(option.AsBool());
      }
      else if (option.Is("SSLEnabledCipherSuites"))
      {
        if (option.IsValueRequest())
        { 
          return GetCipherSuites();
        }

        SetToAddress(option.AsRawText());
      }
      else if (option.Is("ReuseSSLSession"))
      {
        if (option.IsValueRequest())
        {
          return MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", GetReuseSslSession(), 312, 309);
        }

        // The flag set here is passed to SecureChannel and to the handler's SetSessionResumable.
        SetCloseStream(option.AsBool());
      }
      else if (option.Is("SSLProvider"))
      {
        if (option.IsValueRequest())
        { 
          return PathAndCryptoSupport.JoinPaths<string, string>("", GetSslProvider(), 518, 545);
        }

        SetSslProvider(option.AsString());
      }
      else if (option.Is("SSLCipherStrength"))
      {
        if (option.IsValueRequest())
        {
          return MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", GetSslCipherStrength(), 839, 842);
        }

        SetSslCipherStrength(option.AsInt());
      }
      else if (option.Is("SSLEnabledProtocols"))
      {
        if (option.IsValueRequest())
        {
          return MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", GetSslEnabledProtocols(), 189, 176);
        }

        SetSslEnabledProtocols(option.AsInt());
      }
      else if (option.Is("SSLClientMode"))
      {
        if (option.IsValueRequest())
        {
          return MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", GetSslClientMode(), 401, 412);
        }

        SetSslClientMode(option.AsBool());
      }
      else if (option.Is("UseDefaultCredentials"))
      {
        if (option.IsValueRequest())
        {
          return MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", GetUseDefaultCredentials(), 511, 498);
        }

        SetUseDefaultCredentials(option.AsBool());
      }
      else if (option.Is("AcceptAnyServerCert"))
      {
        if (option.IsValueRequest())
        {
          return MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", GetAcceptAnyServerCert(), 785, 796);
        }

        SetAcceptAnyServerCert(option.AsBool());
      }
      else if (option.Is("SSLEnableRenegotiation"))
      {
        if (option.IsValueRequest())
        {
          return MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", GetRenegotiationAllowed(), 848, 861);
        }

        SetRenegotiationAllowed(option.AsBool());
      }
      else if (option.Is("ExtendedProtection"))
      {
        if (option.IsValueRequest())
        {
          return MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", extendedProtection, 67, 78);
        }

        extendedProtection = option.AsBool();
      }
      else if (option.Is("FirewallAutoDetect"))
      {
        // SetFirewall(null) can leave firewallSettings null, so each firewall option creates
        // default settings before reading or writing them.
        if (firewallSettings == null)
        {
          firewallSettings = new FirewallSettings();
        }

        if (option.IsValueRequest())
        {
          return MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", firewallSettings.GetFrameworkLabel(), 885, 888);
        }
        // This auto-detect flag is read back through GetFrameworkLabel. ChangeConnection checks it
        // to call DetectSocksProxy.
        firewallSettings.SetAutoDetect(option.AsBool());
      }
      else if (option.Is("FirewallType"))
      {
        if (firewallSettings == null)
        {
          firewallSettings = new FirewallSettings();
        }

        if (option.IsValueRequest())
        {
          return MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", firewallSettings.GetFirewallType(), 414, 403);
        }

        firewallSettings.SetFirewallType(option.AsInt());
      }
      else if (option.Is("FirewallHost"))
      {
        if (firewallSettings == null)
        {
          firewallSettings = new FirewallSettings();
        }

        if (option.IsValueRequest())
        {
          return firewallSettings.GetHost();
        }

        firewallSettings.SetHost(option.AsString());
      }
      else if (option.Is("FirewallPort"))
      {
        if (firewallSettings == null)
        {
          firewallSettings = new FirewallSettings();
        }

        if (option.IsValueRequest())
        {
          return MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", firewallSettings.GetPort(), 84, 89);
        }

        firewallSettings.SetPort(option.AsInt());
      }
      else if (option.Is("FirewallUser"))
      {
        if (firewallSettings == null)
        {
          firewallSettings = new FirewallSettings();
        }

        if (option.IsValueRequest())
        {
          return firewallSettings.GetUser();
        }

        firewallSettings.SetUser(option.AsString());
      }
      else if (option.Is("FirewallPassword"))
      {
        if (firewallSettings == null)
        {
          firewallSettings = new FirewallSettings();
        }

        if (option.IsValueRequest())
        {
          return firewallSettings.GetPassword();
        }

        firewallSettings.SetPassword(option.AsString());
      }
      else if (option.Is("FirewallAuthorization"))
      {
        if (firewallSettings == null)
        {
          firewallSettings = new FirewallSettings();
        }

        if (option.IsValueRequest())
        {
          return firewallSettings.GetAuthorization();
        }

        firewallSettings.SetAuthorization(option.AsString());
      }
      else if (option.Is("CloseStreamAfterTransfer"))
      {
        if (option.IsValueRequest())
        {
          return MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", closeStreamAfterTransfer, 903, 906);
        }

        closeStreamAfterTransfer = option.AsBool();
      }
      else if (option.Is("UseSystemSSPI"))
      {
        if (option.IsValueRequest())
        {
          return MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", useSystemSspi, SessionBase.CodeAborted, 691);
        }

        useSystemSspi = option.AsBool();
      }
      else if (option.Is("KerberosSPN"))
      {
        if (option.IsValueRequest())
        {
          return state.Text;
        }

        state.Text = option.AsString();
      }
      else if (option.Is("TCPKeepAlive"))
      {
        if (option.IsValueRequest())
        {
          return MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", GetTcpKeepAlive(), 102, 107);
        }

        SetTcpKeepAlive(option.AsBool());
      }
      else if (option.Is("KeepAliveTime"))
      {
        if (option.IsValueRequest())
        {
          return MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", GetKeepAliveTime(), 965, 968);
        }

        SetKeepAliveTime(option.AsInt());
      }
      else if (option.Is("KeepAliveInterval"))
      {
        if (option.IsValueRequest())
        {
          return MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", GetKeepAliveInterval(), 147, 158);
        }

        SetKeepAliveInterval(option.AsInt());
      }
      else if (option.Is("LingerTime"))
      {
        if (option.IsValueRequest())
        {
          return MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", GetLingerTime(), 931, 942);
        }

        SetLingerTime(option.AsInt());
      }
      else if (option.Is("Linger"))
      {
        if (option.IsValueRequest())
        {
          return MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", GetLinger(), 148, 153);
        }

        SetLinger(option.AsBool());
      }
      else if (option.Is("NoLMResponseNTLMv1"))
      {
        if (option.IsValueRequest())
        {
          return MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", base.recordToFile, 210, 223);
        }

        // BuildAuthHeader hands this flag to the authenticator's SetSignMessages on every call.
        base.recordToFile = option.AsBool();
      }
      else if (option.Is("UseNTLMV2"))
      {
        if (option.IsValueRequest())
        {
          return string.Concat("", GetEncryptionType());
        }

        // Stored in state.IsRoot. A new NTLM authenticator gets it through SetComplete.
        SetColumnStrIncluded(option.AsBool());
      }
      else if (option.Is("HTTPErrorEncoding"))
      {
        if (option.IsValueRequest())
        { 
          return state.Key;
        }

        // Charset used to decode firewall error text in HandleHttpResponse.
        state.Key = option.AsString();
      }
      else if (option.Is("ConnectionTimeout"))
      {
        if (option.IsValueRequest())
        {
          return string.Concat("", state.Index);
        }
          
        // Connection timeout in seconds. When it is positive, SetConnectionActive connects
        // blocking, and ChangeConnection uses it in place of timeoutSeconds while connecting.
        state.Index = option.AsInt();
      }
      else if (option.Is("Recordlength"))
      {
        if (option.IsValueRequest())
        {
          return string.Concat("", recordLength);
        }
        
        recordLength = option.AsInt();
      }
      else
      {
        return base.ApplyConfigProperty(option);
      }
      
      // Setting an option returns an empty string. Only value requests return the current value.
      return "";
    }

    internal void SetUseTempFile(bool value)
    {
      socketWrapper.SetBlocking(value);
    }

    internal bool GetState()
    {
      return socketWrapper.GetBlocking();
    }

    internal bool GetResponseText()
    {
      return socketWrapper.GetRetainFlag();
    }

    internal void SetAutoRetry(bool value)
    {
      socketWrapper.SetRetainFlag(value);
    }

    internal object HasPendingWrite()
    {
      return state.FirstValue;
    }

    internal void SetSessionObject(object value)
    {
      state.FirstValue = value;
    }

    public void SetColumnStrIncluded(bool value)
    {
      state.IsRoot = value;
    }

    public bool GetEncryptionType()
    {
      return state.IsRoot;
    }

    public void SetConnected(bool value)
    {
      socketWrapper.SetUseIPv6(value);
    }

    public bool GetDefaultHost()
    {
      return socketWrapper.GetUseIPv6();
    }

    public void SetCulture(string value)
    {
      state.Key = value;
    }

    public string ListenLoop()
    {
      return state.Key;
    }

    /// <summary>
    /// Hides the base method. Besides throwing pending errors, it runs queued events when no master
    /// thread is set, so events are not left in the queue.
    /// </summary>
    internal new void ThrowPendingErrors()
    {
      base.ThrowPendingErrors();

      if (masterThread == null)
      {
        eventQueue.Execute();
      }
    }

    /// <summary>
    /// The finally block also runs when the base wait throws. On the master thread it then
    /// processes the wrapper under the lock, runs queued events and throws any pending error, so
    /// events from other threads are replayed during blocking waits.
    /// </summary>
    internal override void WaitForMilliseconds(int milliseconds)
    {
      try
      {
        base.WaitForMilliseconds(milliseconds);
      }
      finally
      {
        if (NetworkHelper.CreateWorkerThread() == masterThread)
        {
          lock (((SessionBase)this).syncObject)
          {
            socketWrapper.ProcessAll();
          }

          eventQueue.Execute();
          ((SessionBase)this).ThrowPendingErrors();
        }
      }
    }

    public bool HasValidHeader()
    {
      return closeStreamAfterTransfer;
    }

    public void SetCloseStreamAfterTransfer(bool value)
    {
      closeStreamAfterTransfer = value;
    }

    public bool GetHashAlgorithm()
    {
      return singleLineMode;
    }

    /// <summary>
    /// Under the lock, so the field and the wrapper change together. Turning the mode on while
    /// ready also stops accepting data. The wrapper is updated only while connected; otherwise
    /// RestoreSocketSettings applies it when a connection completes.
    /// </summary>
    public void SetOverwriteFlag(bool value)
    {
      lock (((SessionBase)this).syncObject)
      {
        singleLineMode = value;

        if (value && ready)
        {
          SetAcceptData(false);
        }

        if (state.Flags == 2)
        {
          socketWrapper.SetSecureFlag(value);
        }
      }
    }

    /// <summary>
    /// Only allowed while disconnected or disconnecting; otherwise throws 211.
    /// </summary>
    public void SetPlainText(bool value)
    {
      lock (((SessionBase)this).syncObject)
      {
        if (state.Flags == 0 || state.Flags == 3)
        {
          base.a = value;
          return;
        }
        throw new ConnectionException(211, "Action impossible in control's present state.");
      }
    }

    public bool GetFirewallListener()
    {
      return base.a;
    }

    public string GetKerberosSpn()
    {
      return state.Text;
    }

    public bool GetIncludeCertChain()
    {
      return state.IsComplete;
    }

    public void SetIntermediateNotification(bool value)
    {
      state.IsComplete = value;
    }

    public bool GetReuseSslSession()
    {
      return base.i;
    }

    public void SetCloseStream(bool value)
    {
      base.i = value;
    }

    /// <summary>
    /// Sets the SSL start mode (state.Size). It refuses while connecting or connected, because
    /// UpdateState copies the mode when a connect begins.
    /// </summary>
    public void GetRecipient(int mode)
    {
      lock (((SessionBase)this).syncObject)
      {
        if (state.Flags == 1 || state.Flags == 2)
        {
          throw new ConnectionException(212, "Action impossible while connected.");
        }

        state.Size = mode;
      }
    }
    
    public int GetSslStartMode()
    {
      return state.Size;
    }

    /// <summary>
    /// Called at each connect. Start mode 0 becomes 1, and any other mode is used as it is. For
    /// example, a listener's mode 0 leads to SSL at connect, and mode 3 to a plain connection.
    /// </summary>
    internal virtual void UpdateState()
    {
      negotiationMode = state.Size == 0 ? 1 : state.Size;
    }

    public bool GetSslClientMode()
    {
      return base.O;
    }

    public void SetSslClientMode(bool value)
    {
      base.O = value;
    }

    public bool GetRenegotiationAllowed()
    {
      return renegotiationAllowed;
    }

    public void SetRenegotiationAllowed(bool value)
    {
      renegotiationAllowed = value;
    }

    public bool GetUseDefaultCredentials()
    {
      return base.w;
    }

    public void SetUseDefaultCredentials(bool value)
    {
      base.w = value;
    }

    /// <summary>
    /// True when platform security is off, which makes NegotiateSsl build a TlsConnection instead
    /// of a SecureChannel.
    /// </summary>
    public bool IsManagedTls()
    {
      return !SessionBase.usePlatformSecurity;
    }

    public void StartSsl()
    {
      StartSslDefault();
    }

    /// <summary>
    /// Cancels in the wrapper and resets the SSL progress counter to 0.
    /// </summary>
    internal void CancelNegotiation()
    {
      socketWrapper.Cancel();
      connectRetryCount = 0;
    }

    /// <summary>
    /// Uses the running operation's timeout when a timer is active (startTicks non-zero), otherwise
    /// 20 seconds.
    /// </summary>
    internal void StartSslDefault()
    {
      StartSslWithTimeout(base.startTicks != 0L ? timeoutSeconds : 20);
    }

    /// <summary>
    /// Negotiates SSL on an open connection under the lock. When negotiation throws, the connection
    /// is closed at once (errors from closing are dropped) and the original error is rethrown.
    /// </summary>
    internal void StartSslWithTimeout(int timeout)
    {
      lock (((SessionBase)this).syncObject)
      {
        if (!IsConnected())
        {
          throw new ConnectionException(211, "StartSSL can only be invoked while the control is connected.");
        }
        
        try
        {
          NegotiateSsl(timeout);
        }
        catch (ConnectionException ex)
        {
          try
          {
            ChangeConnection(false, false);
          }
          catch (ConnectionException)
          {
          }
          throw ex;
        }
      }
    }

    public void SetTrustedCertificate(CertificateRecord certificate)
    {
      state.Parent = certificate;
    }

    public CertificateRecord GetTrustedCertificate()
    {
      return state.Parent as CertificateRecord;
    }

    public CertificateRecord GetSslCertificate()
    {
      return sslCertificate;
    }

    /// <summary>
    /// null clears the certificate. A certificate without a private key throws 223. With platform
    /// security, a certificate whose native handle equals IntPtr.Zero throws 281. The field changes
    /// only after these checks pass.
    /// </summary>
    public void SetSslCertificate(CertificateRecord certificate)
    {
      if (certificate != null)
      {
        if (!certificate.HasPrivateKey())
        {
          throw new ConnectionException(223, "SSLCert must have a private key.");
        }
        if (SessionBase.usePlatformSecurity && WhoisClient2.IsSameHandle(certificate.GetNativeHandle(), IntPtr.Zero, 898, 927))
        {
          throw new ConnectionException(281, "SSLCert must have an X509 certificate.");
        }
      }
      sslCertificate = certificate;
    }

    // The components call the three certificates under these names: GetTrustedServerCertificate and SetTrustedServerCertificate the accepted
    // (trusted) server certificate, GetSslClientCertificate and SetSslClientCertificate the SSL client certificate, GetPeerCertificate the server's.
    public CertificateRecord GetTrustedServerCertificate() { return GetTrustedCertificate(); }
    public void SetTrustedServerCertificate(CertificateRecord certificate) { SetTrustedCertificate(certificate); }
    public CertificateRecord GetSslClientCertificate() { return GetSslCertificate(); }
    public void SetSslClientCertificate(CertificateRecord certificate) { SetSslCertificate(certificate); }
    public CertificateRecord GetPeerCertificate() { return GetServerCertificate(); }
    // GetFirewallConfig: the firewall (proxy) settings, which the components' wrappers read and edit.
    public FirewallSettings GetFirewallConfig() { return GetFirewall(); }
    // IsSessionConnected: whether the session is connected, as the components call it.
    public bool IsSessionConnected() { return IsConnected(); }
    // GetLineEnd: the end of line (GetEol), as the sessions and components read it.
    public byte[] GetLineEnd() { return GetEol(); }
    // SetConnectedState and SetLineTerminator: SetConnectionActive and SetEol, as the sessions built on this class call them.
    public void SetConnectedState(bool connect) { SetConnectionActive(connect); }
    public void SetLineTerminator(byte[] eol) { SetEol(eol); }
    // The components also reach the connection under these names: SendData sends data, ToggleConnection connects or
    // disconnects, SetLineEnd sets the end of line, SetPortNumber and GetPortNumber the remote port, GetRemoteHostText the remote host, ChangeFirewall the firewall.
    public void SendData(byte[] data) { Send(data); }
    public void ToggleConnection(bool connect) { SetConnectionActive(connect); }
    public void SetLineEnd(byte[] eol) { SetEol(eol); }
    public void SetPortNumber(int port) { SetRemotePort(port); }
    public int GetPortNumber() { return GetRemotePort(); }
    public string GetRemoteHostText() { return GetRemoteHost(); }
    public void ChangeFirewall(FirewallSettings settings) { SetFirewall(settings); }
    // KeepPendingError keeps an error for the next call to throw, as the sessions call SetPendingError after SetError.
    public void KeepPendingError(ConnectionException error) { SetPendingError(error); }
    // GetAcceptingData and SetAcceptingData read and set whether data is accepted, GetLastSentCount the bytes the last send wrote.
    public bool GetAcceptingData() { return GetAcceptData(); }
    public void SetAcceptingData(bool value) { SetAcceptData(value); }
    public int GetLastSentCount() { return GetBytesSent(); }
    // SwitchConnection: connect (true) or disconnect (false), blocking or not: ChangeConnection, as the components call it.
    internal void SwitchConnection(bool connect, bool blocking) { ChangeConnection(connect, blocking); }
    // BeginOperation: starts an operation (the timeout counts from now, the last error is cleared): CloseSession, as the components call it.
    internal void BeginOperation() { CloseSession(); }
    // The socket and SSL settings as the FTP host and clients copy and configure them (their
    // configuration names: SSLProvider, SSLCipherStrength, SSLEnabledProtocols, SSLSecurityFlags,
    // SSLClientMode, KeepAlive, Linger, LingerTime, MaxLineLength, MaxTransferRate).
    public string GetSslProviderName() { return GetSslProvider(); }
    public void SetSslProviderName(string provider) { SetSslProvider(provider); }
    public int GetCipherStrength() { return GetSslCipherStrength(); }
    public void SetCipherStrength(int value) { SetSslCipherStrength(value); }
    public int GetEnabledProtocols() { return GetSslEnabledProtocols(); }
    public void SetEnabledProtocols(int value) { SetSslEnabledProtocols(value); }
    // AbortAction(): interrupts what the component is doing (action 0 of the request components), as Abort.
    public void AbortAction() { Abort(); }
    public int GetSecurityFlags() { return GetSslSecurityFlags(); }
    public void SetSecurityFlags(int value) { SetSslSecurityFlags(value); }
    public bool GetClientMode() { return GetSslClientMode(); }
    public void SetClientMode(bool value) { SetSslClientMode(value); }
    public bool GetKeepAlive() { return GetTcpKeepAlive(); }
    public void SetKeepAlive(bool value) { SetTcpKeepAlive(value); }
    public bool GetLingerOn() { return GetLinger(); }
    public void SetLingerOn(bool value) { SetLinger(value); }
    public int GetLingerSeconds() { return GetLingerTime(); }
    public void SetLingerSeconds(int value) { SetLingerTime(value); }
    public int GetLineLengthLimit() { return GetMaxLineLength(); }
    internal long GetTransferRateLimit() { return GetMaxTransferRate(); }
    internal void SetTransferRateLimit(long rate) { SetMaxTransferRate(rate); }
    public int GetOutBufferLength() { return GetOutBufferSize(); }
    // And the FTP clients' wrappers: GetSetting a configuration setting, SetHostText the remote host, SetStartMode the SSL start
    // mode, GetLocalHostName/SetLocalHostName the local host, ReadTimeoutSeconds the timeout in seconds, RunPendingEvents a round of pending events.
    public string GetSetting(string setting) { return GetConfigValue(setting); }
    public void SetHostText(string host) { SetHeaderText(host); }
    public void SetStartMode(int mode) { GetRecipient(mode); }
    public string GetLocalHostName() { return GetLocalHost(); }
    public void SetLocalHostName(string host) { SetLocalHost(host); }
    public int ReadTimeoutSeconds() { return GetTimeoutSeconds(); }
    public void RunPendingEvents() { WaitShort(); }
    // BeginSsl starts SSL on the connection, SendUrgentData sends urgent (out-of-band) data, IsConnectPending and IsConnectionDown tell whether
    // a connect is in progress and whether the connection is down, as the FTP client calls them.
    public void BeginSsl() { StartSsl(); }
    public void StopNegotiation() { CancelNegotiation(); }
    public void SendUrgentData(byte[] data) { SendUrgent(data); }
    public bool IsConnectPending() { return IsConnecting(); }
    public bool IsConnectionDown() { return IsDisconnected(); }
    // TakeSocket takes over an accepted socket, BeginSslWithTimeout starts SSL with the given timeout, GetRemoteIp the remote address
    // (the host's IP), as the FTP data connections call them.
    public void TakeSocket(Socket socket) { AttachSocket(socket); }
    internal void BeginSslWithTimeout(int timeout) { StartSslWithTimeout(timeout); }
    public string GetRemoteIp() { return GetRemoteAddress(); }
    // As the TCP client wrappers call them: SendText sends text as it is (no line end), ConnectTo(host, port)
    // connects, DisconnectNow disconnects, ReadLine reads a line, SendFromStream sends a stream, ReceiveIntoStream sets the stream received
    // data goes to; PushThread(thread) makes the thread the master thread (the old one is pushed), SetCloseAfterTransfer(value)
    // sets whether a sent stream is closed after the transfer.
    public void SendText(string text) { Send(timeoutWaiter.EncodeString(text)); }
    public void ConnectTo(string host, int port) { Connect(host, port); }
    public void DisconnectNow() { Disconnect(); }
    public string ReadLine() { return ReceiveLine(); }
    public void SendFromStream(StreamWrapper stream) { SendStream(stream); }
    public void ReceiveIntoStream(StreamWrapper stream) { SetOutputStream(stream); }
    internal void PushThread(System.Threading.Thread thread) { PushMasterThread(thread); }
    public void SetCloseAfterTransfer(bool value) { SetCloseStreamAfterTransfer(value); }
    // The settings the FTP host copies onto each accepted connection, read and set under these
    // names: GetInBufferLength the InBufferSize, GetSuites the SSLEnabledCipherSuites, GetReuseSsl ReuseSSLSession, GetIncludeChain
    // SSLIncludeCertChain; GetNoDelay/SetNoDelay TcpNoDelay, GetKeepAliveSeconds/SetKeepAliveSeconds KeepAliveTime, GetKeepAlivePeriod/SetKeepAlivePeriod KeepAliveInterval and
    // GetRenegotiation/SetRenegotiation SSLEnableRenegotiation.
    public int GetInBufferLength() { return GetInBufferSize(); }
    public string GetSuites() { return GetCipherSuites(); }
    public bool GetReuseSsl() { return GetReuseSslSession(); }
    public bool GetIncludeChain() { return GetIncludeCertChain(); }
    public bool GetNoDelay() { return GetTcpNoDelay(); }
    public void SetNoDelay(bool value) { SetTcpNoDelay(value); }
    public int GetKeepAliveSeconds() { return GetKeepAliveTime(); }
    public void SetKeepAliveSeconds(int value) { SetKeepAliveTime(value); }
    public int GetKeepAlivePeriod() { return GetKeepAliveInterval(); }
    public void SetKeepAlivePeriod(int value) { SetKeepAliveInterval(value); }
    public bool GetRenegotiation() { return GetRenegotiationAllowed(); }
    public void SetRenegotiation(bool value) { SetRenegotiationAllowed(value); }
    // GetStartMode: the SSL start mode (0 automatic, 1 implicit, 2 explicit, 3 none).
    public int GetStartMode() { return GetSslStartMode(); }
    // The SSL settings' names in the components' wrappers.
    public CertificateRecord GetSslAcceptCertificate() { return GetTrustedCertificate(); }
    public void SetSslAcceptCertificate(CertificateRecord certificate) { SetTrustedCertificate(certificate); }
    public CertificateRecord GetSslServerCertificate() { return GetServerCertificate(); }

    public void SetSslProvider(string provider)
    {
      lock (((SessionBase)this).syncObject)
      {
        sslProviderName = EncodingHelper.NullToEmptyString(provider);
      }
    }

    /// <summary>
    /// The stored default "*" is reported as the provider name below. Any other stored name is
    /// returned as set.
    /// </summary>
    public string GetSslProvider()
    {
      if (TextHelper2.Matches<string, string>(sslProviderName, "*", 285, 298))
      {
        return "Microsoft Unified Security Protocol Provider";
      }
      else
      {
        return sslProviderName;
      }
    }

    public void SetAcceptAnyServerCert(bool value)
    {
      acceptAnyServerCert = value;
    }

    public bool GetAcceptAnyServerCert()
    {
      return acceptAnyServerCert;
    }

    public virtual void SetActive(bool value)
    { }

    public virtual bool GetActive()
    {
      return false;
    }

    public CertificateRecord GetServerCertificate()
    {
      return state.Children as CertificateRecord;
    }

    public void SetSslCipherStrength(int value)
    {
      sslCipherStrength = value;
    }

    public int GetSslCipherStrength()
    {
      return sslCipherStrength;
    }

    public string GetCipherSuites()
    {
      return cipherSuites;
    }

    public void SetToAddress(string value)
    {
      cipherSuites = value;
    }

    public void SetSslEnabledProtocols(int value)
    {
      sslEnabledProtocols = value;
    }

    public int GetSslEnabledProtocols()
    {
      return sslEnabledProtocols;
    }

    public void SetSslSecurityFlags(int value)
    {
      sslSecurityFlags = value;
    }

    public int GetSslSecurityFlags()
    {
      return sslSecurityFlags;
    }

    internal void SetSessionCache(CacheManager cache)
    {
      sessionCache = cache;
    }

    /// <summary>
    /// Unlike the other setters, this refuses even while disconnecting: it needs state 0.
    /// </summary>
    public virtual void AttachSocket(Socket socket)
    {
      lock (((SessionBase)this).syncObject)
      {
        if (state.Flags != 0)
        {
          throw new ConnectionException(211, "Action impossible in control's present state.");
        }
        socketWrapper.ReplaceSocket(socket);
      }
    }
    
    /// <summary>
    /// The order matters: host and port must be stored before SetConnectionActive starts the
    /// connect. Both setters throw if a connection is already in progress.
    /// </summary>
    public void Connect(string host, int port)
    {
      SetHeaderText(host);
      SetRemotePort(port);
      SetConnectionActive(true);
    }
    
    public void Disconnect()
    {
      SetConnectionActive(false);
    }
    
    /// <summary>
    /// Reads one line while connected. BeginTimeout starts the operation timer, and the finally
    /// block stops it again and raises pending errors when events are synchronized.
    /// </summary>
    public string ReceiveLine()
    {
      lock (((SessionBase)this).syncObject)
      {
        if (state.Flags != 2)
        {
          throw new ConnectionException(1117, "Action impossible while not connected.");
        }
        
        BeginTimeout();
        try
        {
          return ReadResponse();
        }
        finally
        {
          base.startTicks = 0L;

          if (base.synchronizeEvents)
          {
            ThrowPendingErrors();
          }
        }
      }
    }
    
    internal string ReadResponse()
    {
      return ReadCount(0);
    }
    
    internal string ReadCount(int count)
    {
      return RaiseError(count, null);
    }
    
    /// <summary>
    /// Reads one line or block. count &gt; 0 completes the read after that many bytes, and charset,
    /// when not null, decodes the result. pendingResponse = null tells OnSocketData to collect. The
    /// loop waits until OnSocketData fills it, or throws the last error (32000 if none) once the
    /// connection drops.
    /// </summary>
    internal string RaiseError(int count, string charset)
    {
      if (state.Flags != 2)
      {
        throw new ConnectionException(1117, "Action impossible while not connected.");
      }
      
      lineByteCount = count;
      state.Path = charset;
      pendingResponse = null;
      
      state.Source.ResetCapacity();
      state.Source.SetEncoding(timeoutWaiter.GetValue());
      // Receiving must be on for OnSocketData to be called. OnSocketData turns it off again when
      // the line is complete.
      SetAcceptData(true);
      while (pendingResponse == null)
      {
        if (!IsConnected())
        {
          throw ((SessionBase)this).lastError == null ? new ConnectionException(ErrConnectionClosed, "Connection closed.") : ((SessionBase)this).lastError;
        }
        WaitRemaining();
      }
      
      // Restores the plain line mode, so later data is not cut by this read's count or decoded
      // with its charset.
      lineByteCount = 0;
      state.Path = null;
  
      return pendingResponse;
    }
    
    public void SendBytes(byte[] data)
    {
      Send(data);
    }
    
    /// <summary>
    /// Sends the text followed by SessionBase.NewLine, encoded with timeoutWaiter's encoding.
    /// </summary>
    public void SetDate(string line)
    {
      Send(timeoutWaiter.EncodeString(PathAndCryptoSupport.JoinPaths<string, string>(line, SessionBase.NewLine, 703, 664)));
    }
    
    public virtual FirewallSettings GetFirewall()
    {
      return firewallSettings;
    }

    /// <summary>
    /// Stores a clone so later changes to the caller's object do not affect this session. If Clone
    /// throws, the object itself is kept. The stored copy is marked not connected, and null removes
    /// the proxy. Only allowed while disconnected or disconnecting.
    /// </summary>
    public virtual void SetFirewall(FirewallSettings settings)
    {
      lock (((SessionBase)this).syncObject)
      {
        if (state.Flags == 0 || state.Flags == 3)
        {
          if (settings != null)
          {
            try
            {
              firewallSettings = (FirewallSettings)settings.Clone();
            } 
            catch (Exception)
            {
              firewallSettings = settings;
            }

            firewallSettings.SetConnected(false);
          }
          else
          {
            firewallSettings = null;
          }

          return;
        }
        throw new ConnectionException(211, "Action impossible in control's present state.");
      }
    }
    
    public byte[] GetFirewallData()
    {
      return base.d;
    }
    
    /// <summary>
    /// Copies length bytes from offset, so later changes to the caller's array do not reach base.d.
    /// Null stores an empty array. SendHttpConnect, SendNtlmConnect and SendDigestConnect send
    /// these bytes after their request lines.
    /// </summary>
    public void SetFirewallDataRange(byte[] data, int offset, int length)
    {
      lock (((SessionBase)this).syncObject)
      {
        if (state.Flags == 0 || state.Flags == 3)
        {
          if (data == null)
          {
            base.d = SessionBase.emptyBytes;
          }
          else
          {
            base.d = new byte[length];
            UtilityHelpers.CopyArray(data, offset, base.d, 0, length);
          }

          return;
        }
        throw new ConnectionException(211, "Action impossible in control's present state.");
      }
    }
    
    public void SetFirewallData(byte[] data)
    {
      SetFirewallDataRange(data, 0, data == null ? 0 : data.Length);
    }
    
    public virtual void SetLocalHost(string host)
    {
      lock (((SessionBase)this).syncObject)
      {
        if (state.Flags != 0 && state.Flags != 3)
        {
          throw new ConnectionException(107, "Cannot change the LocalHost at this time. A connection is in progress.");
        }
        
        localHost = host;
        socketWrapper.SetLocalHost(EncodingHelper.NullToEmptyString(host));
      }
    }

    /// <summary>
    /// While connected with a SOCKS5 BIND address stored in localHost, returns that address.
    /// Otherwise returns the socket's local host.
    /// </summary>
    public virtual string GetLocalHost()
    {
      lock (((SessionBase)this).syncObject)
      {
        return state.Flags == 2 && EncodeStream.GetStringLength<string>(localHost, 447, 392) > 0 ? localHost : socketWrapper.GetLocalHost();
      }
    }

    public virtual void SetLocalPort(int port)
    {
      lock (((SessionBase)this).syncObject)
      {
        if (state.Flags != 0 && state.Flags != 3)
        {
          throw new ConnectionException(106, "Cannot change the LocalPort at this time. A connection is in progress.");
        }
        
        socketWrapper.SetLocalPort(port);
      }
    }
    
    /// <summary>
    /// Same rule as GetLocalHost: while connected, a non-zero resolvedRemotePort from a BIND takes
    /// precedence over the socket's local port.
    /// </summary>
    public virtual int GetLocalPort()
    {
      lock (((SessionBase)this).syncObject)
      {
        return state.Flags == 2 && resolvedRemotePort != 0 ? resolvedRemotePort : socketWrapper.GetLocalPort();
      }
    }

    /// <summary>
    /// Sets the remote host despite the method name. Null becomes an empty string, and changes are
    /// refused (101) while connecting or connected.
    /// </summary>
    public void SetHeaderText(string host)
    {
      lock (((SessionBase)this).syncObject)
      {
        if (state.Flags != 0 && state.Flags != 3)
        {
          throw new ConnectionException(101, "Cannot change the RemoteHost at this time. A connection is in progress.");
        }
        
        remoteHost = EncodingHelper.NullToEmptyString(host);
      }
    }
    
    public string GetRemoteHost()
    {
      return remoteHost;
    }
    
    /// <summary>
    /// Asks the wrapper for the peer address. Any exception or a missing wrapper yields "".
    /// </summary>
    public string GetRemoteAddress()
    {
      try
      {
        if (socketWrapper != null)
        {
          return socketWrapper.GetRemoteHost();
        }
      }
      catch (Exception)
      {
      }
      return "";
    }

    public void SetRemotePort(int port)
    {
      lock (((SessionBase)this).syncObject)
      {
        if (state.Flags != 0 && state.Flags != 3)
        {
          throw new ConnectionException(100, "Cannot change the RemotePort at this time. A connection is in progress.");
        }

        state.Position = port;
      }
    }

    public int GetRemotePort()
    {
      return state.Position;
    }

    /// <summary>
    /// Starts a new timed operation and resets the SSL progress counter.
    /// </summary>
    internal void BeginTimeout()
    {
      CloseSession();
      connectRetryCount = 0;
    }

    /// <summary>
    /// Connects or disconnects under the lock. Connecting while already connecting throws 1105, and
    /// while connected throws 104.
    /// </summary>
    public void SetConnectionActive(bool connect)
    {
      lock (((SessionBase)this).syncObject)
      {
        // Blocking when a timeout is set, or when connecting with a ConnectionTimeout. For
        // example, timeoutSeconds 0 with ConnectionTimeout 15 connects blocking, but disconnects
        // non-blocking. The call owns the timer only when no outer operation has started one
        // (startTicks == 0).
        bool blocking = timeoutSeconds > 0 || (connect && state.Index > 0);
        bool timed = blocking && base.startTicks == 0L;

        if (connect)
        {
          if (state.Flags == 1)
          {
            throw new ConnectionException(1105, "Already connecting. If you want to reconnect, close the current connection first.");
          }
          if (state.Flags == 2)
          {
            throw new ConnectionException(104, "Already connected. If you want to reconnect, close the current connection first.");
          }
          
          if (timed)
          {
            BeginTimeout();
          }
          else
          {
            // Without a timer of its own, the SSL progress counter is still reset before a new
            // connect.
            connectRetryCount = 0;
          }
        }
        
        try
        {
          ChangeConnection(connect, blocking);
        }
        finally
        {
          if (timed)
          {
            base.startTicks = 0L;
            
            if (base.synchronizeEvents)
            {
              ThrowPendingErrors();
            }
          }
        }
      }
    }
    
    /// <summary>
    /// Core connect/disconnect. It sets the target and state, starts the wrapper and, when
    /// blocking, waits for a callback to change the state. With a ConnectionTimeout set,
    /// timeoutSeconds is replaced for the connect and restored in finally. For example, Timeout 60
    /// with ConnectionTimeout 10 waits 10 seconds and leaves 60 afterwards.
    /// </summary>
    internal void ChangeConnection(bool connect, bool blocking)
    {
      int savedTimeout = timeoutSeconds;
      bool timeoutChanged = false;

      if (connect && blocking && state.Index > 0)
      {
        timeoutSeconds = state.Index;
        timeoutChanged = true;
        BeginTimeout();
      }

      try
      {
        if (connect)
        {
          // Fixes the SSL mode for this connection before anything is sent.
          UpdateState();
          
          // When auto-detect is on and the remote host is not bypassed, a SOCKS server from the
          // system proxy settings may replace the firewall host, port and type.
          if (!IsConnected() && firewallSettings != null && firewallSettings.GetFrameworkLabel() && !ProxySettings2.ShouldBypassProxy(remoteHost, state.Position, null))
          {
            DetectSocksProxy();
          }
          
          // With a proxy, the socket connects to the proxy host and port. The real remote host and
          // port are sent later in the proxy request.
          if (firewallSettings != null && firewallSettings.GetFirewallType() != 0)
          {
            socketWrapper.SetRemoteHost(firewallSettings.GetHost());
            socketWrapper.SetRemotePort(firewallSettings.GetPort());
          }
          else
          {
            socketWrapper.SetRemoteHost(remoteHost);
            socketWrapper.SetRemotePort(state.Position);
          }
          
          // State 1 (connecting). The proxy step (readOffset2) and the line buffer restart, and
          // the last error is cleared, because OnSocketData ignores all data while an error is
          // set.
          state.Flags = 1;
          readOffset2 = 0;
          state.Source.ResetCapacity();
          SetError(null);
          socketWrapper.SetReceiveEnabled(true);
        }
        else
        {
          // Already disconnected: the wrapper is told to close, and the method returns without
          // waiting or changing state.
          if (state.Flags == 0)
          {
            socketWrapper.ConnectCore(false, false);
            return;
          }
          
          state.Flags = 3;
        }
        
        // writeOffset records blocking (1) or not (2). OnSocketConnected and OnSocketData read it
        // to reset the state to 0 on failure, which ends the wait below.
        writeOffset = blocking ? 1 : 2;

        int startState = state.Flags;
        try
        {
          socketWrapper.ConnectCore(connect, blocking);
        }
        catch (ConnectionException ex)
        {
          // A failed start leaves the session disconnected, so a new connect is allowed.
          state.Flags = 0;
          throw ex;
        }
        
        if (writeOffset == 1)
        {
          // A blocking call waits until a callback moves the state away from the one set above. sslNegotiating
          // keeps the wait going while an SSL negotiation is in progress, even after the state has
          // changed.
          while (startState == state.Flags || sslNegotiating)
          {
            try
            {
              WaitRemaining();
            }
            catch (ConnectionException ex)
            {
              // When a wait fails (for example, a timeout), the state becomes 0 and the socket is
              // closed before the error is rethrown.
              state.Flags = 0;
              socketWrapper.ConnectCore(false, false);
              throw ex;
            }
          }
        }
      }
      finally
      {
        if (timeoutChanged)
        {
          timeoutSeconds = savedTimeout;
        }
      }
    }
    
    /// <summary>
    /// Checks a comma list of hash-signature pairs. Null or blank gives "". Each entry must split
    /// on "-" into exactly two parts, a known hash (none, md5, sha1 to sha512, all) and a known
    /// signature (anonymous, rsa, dsa, ecdsa, all), or code 202 is thrown. For example,
    /// "sha256-rsa,sha1-ecdsa" is accepted, while "sha256" throws. The trimmed text is returned.
    /// </summary>
    private string ValidateSignatureAlgorithms(string value)
    {
      if (value == null)
      {
        return "";
      }

      value = EnumParser.TrimText<string>(value, 712, 706);

      if (EncodeStream.GetStringLength<string>(value, 240, 199) == 0)
      {
        return "";
      }

      string[] entries = EncodingHelper.SplitText(value, ",", true, false);

      for (int index = 0; index < entries.Length; index++)
      {
        string[] parts = EncodingHelper.SplitText(entries[index], "-", true, false);

        if (parts.Length == 2)
        {
          string hash = TransferEventsBase.EncodeValue<string>(EnumParser.TrimText<string>(parts[0], 318, 308), 'Α', 906);
          string signature = TransferEventsBase.EncodeValue<string>(EnumParser.TrimText<string>(parts[1], 590, 580), 'ƺ', 417);

          if ((TextHelper2.Matches<string, string>(hash, "none", 724, 739) || TextHelper2.Matches<string, string>(hash, "md5", 1013, 962) ||
            TextHelper2.Matches<string, string>(hash, "sha1", 379, 332) || TextHelper2.Matches<string, string>(hash, "sha224", 953, 910) ||
            TextHelper2.Matches<string, string>(hash, "sha256", 620, 603) || TextHelper2.Matches<string, string>(hash, "sha384", 683, 668) ||
            TextHelper2.Matches<string, string>(hash, "sha512", 610, 597) || TextHelper2.Matches<string, string>(hash, "all", 657, 678)) &&
            (TextHelper2.Matches<string, string>(signature, "anonymous", 0, 55) || TextHelper2.Matches<string, string>(signature, "rsa", 238, 217) ||
            TextHelper2.Matches<string, string>(signature, "dsa", 554, 541) || TextHelper2.Matches<string, string>(signature, "ecdsa", 454, 497) ||
            signature.Equals("all")))
          {
            continue;
          }
          throw new ConnectionException(202, "Invalid TLS12SignatureAlgorithms value '" + entries[index] + "'.");
        }
        throw new ConnectionException(202, "Invalid TLS12SignatureAlgorithms value '" + entries[index] + "'.");
      }
      return value;
    }

    /// <summary>
    /// Reads the system proxy server list. For an entry that matches "socks=" and contains both '='
    /// and ':', it takes the text between them as host and the rest as port, and the last such
    /// entry wins. For example, "socks=gw:1080" gives host gw and port 1080.
    /// </summary>
    private void DetectSocksProxy()
    {
      // Nothing changes when the system proxy is disabled, so the configured firewall stays.
      if (!ProxySettings2.IsProxyEnabled(raiseProxyReadErrors))
      {
        return;
      }

      StringTokenizer2 tokenizer = new StringTokenizer2(ProxySettings2.GetProxyServer(raiseProxyReadErrors), ";");
      string host = "";
      int port = -1;

      while (tokenizer.HasMoreTokens())
      {
        string entry = (string)tokenizer.NextToken();
        int equalsIndex = ConnectionHandlerBase2.FindTextIndex<string, string>(entry, "=", 354, 266);
        int colonIndex = ConnectionHandlerBase2.FindTextIndex<string, string>(entry, ":", 270, 358);

        if (equalsIndex > -1 && colonIndex > -1 && TextHelper2.Matches<string, string>(entry, "socks=", 680, 656))
        {
          host = EncodingHelper.Substring(entry, equalsIndex + 1, colonIndex);
          port = NumberParser.ParseIntValue<string>(EncodingHelper.SubstringFrom(entry, colonIndex + 1), 1017, 936);
        }
      }

      // Both a host and a port are needed. Type 3 makes OnSocketConnected run the SOCKS5 exchange.
      if (EncodeStream.GetStringLength<string>(host, 294, 273) > 0 && port > -1)
      {
        firewallSettings.SetHost(host);
        firewallSettings.SetPort(port);
        firewallSettings.SetFirewallType(3);
      }
    }

    public bool GetAllowEmptyTo()
    {
      return allowEmptyTo;
    }

    public void SetAllowEmptyTo(bool value)
    {
      allowEmptyTo = value;
    }

    public bool IsDisconnected()
    {
      return state.Flags == 0;
    }

    public bool IsConnecting()
    {
      return state.Flags == 1;
    }

    public bool IsConnected()
    {
      return state.Flags == 2;
    }

    public bool IsDisconnecting()
    {
      return state.Flags == 3;
    }

    /// <summary>
    /// Stores the flag always, but passes it to the wrapper only while connected. FinishConnect
    /// applies the stored value when a connection completes.
    /// </summary>
    public void SetAcceptData(bool value)
    {
      lock (((SessionBase)this).syncObject)
      {
        guiAvailable = value;

        if (state.Flags == 2)
        {
          socketWrapper.SetReceiveEnabled(value);
        }
      }
    }

    public bool GetAcceptData()
    { 
      return guiAvailable;
    }

    /// <summary>
    /// Stores a copy of the end of line. The wrapper gets it only while connected, because the
    /// proxy handshakes set their own end of line and RestoreSocketSettings restores this one
    /// afterwards.
    /// </summary>
    public void SetEol(byte[] eol)
    {
      lock (((SessionBase)this).syncObject)
      {
        state.Buffer = EncodingHelper.CopyBytes(eol);

        if (state.Flags == 2)
        {
          socketWrapper.SetPendingData(state.Buffer);
        }
      }
    }
    
    /// <summary>
    /// Receiving is paused while end of line, line length and single-line mode change together,
    /// then set back to its earlier value, so no data is split under a half-changed setting.
    /// </summary>
    public void SetLineMode(byte[] eol, int maxLineLength, bool singleLine)
    {
      lock (((SessionBase)this).syncObject)
      {
        bool acceptData = GetAcceptData();
        SetAcceptData(false);
        SetEol(eol);
        SetImportance(maxLineLength);
        SetOverwriteFlag(singleLine);
        SetAcceptData(acceptData);
      }
    }

    public void SetEolRange(byte[] eol, int offset, int length)
    {
      SetEol(EncodingHelper.SliceBytes(eol, offset, length));
    }

    public byte[] GetEol()
    {
      return state.Buffer;
    }

    /// <summary>
    /// Sends a file. state.Count counts its bytes for GetBytesSent, and the stream is always closed
    /// afterwards. An IOException while opening the file becomes CodeRecordError.
    /// </summary>
    public void SendFile(string fileName)
    {
      try
      {
        sendingFile = true;
        state.Count = 0;
        SendStreamCore((StreamWrapper)(Stream)new BufferedReadStream2(new FileReadStream(fileName)), true);
      }
      catch (IOException ex)
      {
        string message = PathAndCryptoSupport.JoinPaths<string, string>("Could not open file: ", ConnectionException.GetExceptionText(ex), 655, 680);
        throw new ConnectionException(SessionBase.CodeRecordError, message);
      }
    }

    /// <summary>
    /// Sends a caller's stream. Whether it is closed afterwards follows closeStreamAfterTransfer.
    /// </summary>
    public void SendStream(StreamWrapper stream)
    {
      sendingFile = false;
      SendStreamCore(stream, closeStreamAfterTransfer);
    }

    /// <summary>
    /// Reads the stream block by block and sends each block through SendRawRange with mode 1 under
    /// the lock. It needs a blocking socket or a timeout. A read IOException becomes CodeReadError.
    /// </summary>
    public virtual void SendStreamCore(StreamWrapper stream, bool closeStream)
    {
      try
      {
        try
        {
          if (!(socketWrapper.GetBlocking() || GetTimeoutSeconds() != 0))
          {
            throw new ConnectionException(SessionBase.CodeAborted, "This operation cannot be performed in a non-blocking manner.");
          }

          // The method starts the timer only when a timeout is set and no outer operation has one
          // running. Only then does it stop the timer and raise pending errors at the end.
          bool timed = timeoutSeconds > 0 && base.startTicks == 0L;

          if (timed)
          {
            BeginTimeout();
          }
          
          try
          {
            // The block size is the send buffer size, or SessionBase.MaxBufferSize when that is 0.
            byte[] buffer = new byte[GetOutBufferSize() == 0 ? SessionBase.MaxBufferSize : GetOutBufferSize()];
            int read = -1;

            // Stops at the first read returning 0 or less.
            while ((read = stream.ReadBlock(buffer, 0, buffer.Length)) > 0)
            {
              lock (((SessionBase)this).syncObject)
              {
                SendRawRange(buffer, 0, read, 1);

                if (sendingFile)
                {
                  state.Count = state.Count + read;
                }
              }
            }
          }
          finally
          {
            if (timed)
            {
              base.startTicks = 0L;

              if (base.synchronizeEvents)
              {
                ThrowPendingErrors();
              }
            }
          }
        }
        catch (IOException ex)
        {
          throw new ConnectionException(SessionBase.CodeReadError, PathAndCryptoSupport.JoinPaths<string, string>("Cannot read from stream: ", ConnectionException.GetExceptionText(ex), 77, 106));
        }
      }
      finally
      {
        try
        {
          // The stream is flushed and closed at the end even after an error. Failures during that
          // step are swallowed so they do not replace the original error.
          if (closeStream && stream != null)
          {
            stream.Flush();
            stream.Close();
          }
        }
        catch (IOException)
        {
        }
      }
    }
    
    public void SetOutputStream(StreamWrapper stream)
    {
      transport = stream;
    }

    /// <summary>
    /// Disconnects at once and drops connection errors, for callers that must not throw.
    /// </summary>
    protected internal virtual void CloseQuietly()
    {
      try
      {
        ChangeConnection(false, false);
      }
      catch (ConnectionException)
      {
      }
    }

    /// <summary>
    /// Null or empty data is ignored instead of being sent.
    /// </summary>
    public void SendUrgent(byte[] data)
    {
      if (data != null && data.Length > 0)
      {
        socketWrapper.SendUrgentData(data);
      }
    }

    /// <summary>
    /// Null or empty data is ignored. Otherwise the whole array goes through the ranged Send.
    /// </summary>
    public void Send(byte[] data)
    {
      if (data != null && data.Length != 0)
      {
        Send(data, 0, data.Length);
      }
    }

    /// <summary>
    /// Sends a range while connected, under the lock, and throws 1117 otherwise. It clears
    /// sendingFile, so GetBytesSent reports the wrapper's count. A timer is started only when no
    /// outer operation runs one.
    /// </summary>
    public virtual void Send(byte[] data, int offset, int length)
    {
      sendingFile = false;

      if (data != null && length != 0)
      {
        lock (((SessionBase)this).syncObject)
        {
          if (state.Flags == 2)
          {
            bool timed = timeoutSeconds > 0 && base.startTicks == 0L;

            if (timed)
            {
              BeginTimeout();
            }
            
            try
            {
              socketWrapper.SendWithCheck(data, offset, length);
            }
            finally
            {
              if (timed)
              {
                base.startTicks = 0L;

                if (base.synchronizeEvents)
                {
                  ThrowPendingErrors();
                }
              }
            }
          }
          else
          {
            throw new ConnectionException(1117, "Action impossible while not connected.");
          }
        }
      }
    }

    internal void SendChunked(byte[] data, int mode, int chunk)
    {
      SendChunked(data, 0, data.Length, mode, chunk);
    }

    /// <summary>
    /// Sends in pieces of at most chunk bytes, checking before each piece that the session is still
    /// connected. For example, 10000 bytes with chunk 4096 go as 4096, 4096 and 1808. A zero length
    /// sends nothing.
    /// </summary>
    internal void SendChunked(byte[] data, int offset, int length, int mode, int chunk)
    {
      lock (((SessionBase)this).syncObject)
      {
        int part;

        while (length > 0)
        {
          if (state.Flags != 2)
          {
            throw new ConnectionException(1117, "Action impossible while not connected.");
          }
          
          part = length > chunk ? chunk : length;

          socketWrapper.SendRaw(data, offset, part, mode);

          offset += part;
          length -= part;
        }
      }
    }

    internal void SendRawAll(byte[] data, int mode)
    {
      SendChunked(data, 0, data.Length, mode, SessionBase.MaxBufferSize);
    }

    internal void SendRawRange(byte[] data, int offset, int length, int mode)
    {
      SendChunked(data, offset, length, mode, SessionBase.MaxBufferSize);
    }

    /// <summary>
    /// 0 while not connected. During SendFile it returns the bytes counted from the file, otherwise
    /// the wrapper's saved count.
    /// </summary>
    public int GetBytesSent()
    {
      lock (((SessionBase)this).syncObject)
      {
        if (state.Flags != 2)
        {
          return 0;
        }
        
        if (sendingFile)
        {
          return state.Count;
        }
        
        return socketWrapper.GetSavedArgument();
      }
    }

    /// <summary>
    /// Sets the maximum line length, both in bufferLength and as the wrapper's receive limit.
    /// RestoreSocketSettings reapplies bufferLength after the SOCKS exchanges change the limit.
    /// </summary>
    public void SetImportance(int maxLineLength)
    {
      lock (((SessionBase)this).syncObject)
      {
        bufferLength = maxLineLength;
        socketWrapper.SetReceiveLimit(maxLineLength);
      }
    }

    public int GetMaxLineLength()
    {
      return bufferLength;
    }
    
    public bool GetKeepOpen()
    {
      return socketWrapper.GetKeepOpen();
    }
    
    public void SetKeepOpen(bool value)
    {
      lock (((SessionBase)this).syncObject)
      {
        socketWrapper.SetKeepOpen(value);
      }
    }
    
    public void SetLinger(bool value)
    {
      lock (((SessionBase)this).syncObject)
      {
        socketWrapper.SetLingerEnabled(value);
      }
    }

    public bool GetLinger()
    {
      return socketWrapper.GetLingerEnabled();
    }

    public void SetLingerTime(int value)
    {
      lock (((SessionBase)this).syncObject)
      {
        socketWrapper.SetLingerTime(value);
      }
    }

    public int GetLingerTime()
    {
      return socketWrapper.GetLingerTime();
    }

    public void SetOutOfBandInline(bool value)
    {
      lock (((SessionBase)this).syncObject)
      {
        socketWrapper.SetOutOfBandInline(value);
      }
    }

    public bool GetOutOfBandInline()
    {
      return socketWrapper.GetOutOfBandInline();
    }

    public void SetTcpNoDelay(bool value)
    {
      lock (((SessionBase)this).syncObject)
      {
        socketWrapper.SetNoDelay(value);
      }
    }

    public bool GetTcpNoDelay()
    {
      return socketWrapper.GetNoDelay();
    }

    public void SetTcpKeepAlive(bool value)
    {
      lock (((SessionBase)this).syncObject)
      {
        socketWrapper.SetKeepAlive2(value);
      }
    }

    public bool GetTcpKeepAlive()
    {
      return socketWrapper.GetKeepAlive();
    }

    public void SetKeepAliveTime(int value)
    {
      lock (((SessionBase)this).syncObject)
      {
        socketWrapper.SetKeepAliveTime(value);
      }
    }

    public int GetKeepAliveTime()
    {
      return socketWrapper.GetKeepAliveTime();
    }

    public void SetKeepAliveInterval(int value)
    {
      lock (((SessionBase)this).syncObject)
      {
        socketWrapper.SetKeepAliveInterval(value);
      }
    }

    public int GetKeepAliveInterval()
    {
      return socketWrapper.GetKeepAliveInterval();
    }

    public virtual void SetBufferSize(int size)
    {
      lock (((SessionBase)this).syncObject)
      {
        socketWrapper.TrySetReceiveBufferSize(size);
      }
    }

    public int GetInBufferSize()
    {
      return socketWrapper.GetReceiveBufferSize();
    }

    public virtual void SetReceiveBufferSize(int size)
    {
      lock (((SessionBase)this).syncObject)
      {
        socketWrapper.TrySetSendBufferSize(size);
      }
    }

    public int GetOutBufferSize()
    {
      return socketWrapper.GetSendBufferSize();
    }

    internal void SetMaxTransferRate(long rate)
    {
      lock (((SessionBase)this).syncObject)
      {
        socketWrapper.SetExpectedTimeout(rate);
      }
    }
    
    internal long GetMaxTransferRate()
    {
      return socketWrapper.GetExpectedTimeout();
    }
    
    /// <summary>
    /// A positive timeout also switches the wrapper to blocking, and 0 switches it off.
    /// </summary>
    public override void SetTimeout(int timeout)
    {
      base.SetTimeout(timeout);
      socketWrapper.SetBlocking(timeout > 0);
    }

    /// <summary>
    /// Builds a "User-Agent: " header line from the firewall description, or "" when the
    /// description is null or empty.
    /// </summary>
    private string GetUserAgentHeader()
    {
      string userAgent = firewallSettings.GetDescription();

      if (!EncodingHelper.IsNullOrEmpty(userAgent))
      {
        return TransferPump.ReplaceText<string, string, string>("User-Agent: ", userAgent, SessionBase.NewLine, '˫', 'ˠ');
      }
      else
      {
        return "";
      }
    }

    /// <summary>
    /// Sends the HTTP CONNECT for the remote host and port, with Basic Proxy-Authorization when an
    /// authorization string is set. Then it sends the FirewallData bytes, and finally a blank line
    /// that ends the request headers.
    /// </summary>
    private void SendHttpConnect()
    {
      string request = MelmeTro.includes.as2PortSettingsForm_rst.ConcatArgsAsString(
        new object[] { "CONNECT ", remoteHost, ":", state.Position, " HTTP/1.0\r\n" }, 908, 'Ϗ');

      string authorization = firewallSettings.GetAuthorization();

      if (EncodeStream.GetStringLength<string>(authorization, 505, 462) > 0)
      {
        request = MelmeTro.RnifportOps.ReceiveFile.ConcatStrings<string, string, string, string>(request, "Proxy-Authorization: Basic ",
          authorization, SessionBase.NewLine, 'ɺ', 606);
      }

      request = PathAndCryptoSupport.JoinPaths<string, string>(request, GetUserAgentHeader(), 336, 375);

      socketWrapper.Send(EncodingHelper.EncodeDefault(EdiHelpers.FormatAsString<object>(request, '\u001C', Socks4Granted)));

      if (base.d.Length > 0)
      {
        socketWrapper.Send(base.d);
      }

      socketWrapper.Send(SessionBase.crLfBytes);
    }
    
    /// <summary>
    /// Reads the proxy reply line by line. OnSocketConnected set the end of line to LF only, so
    /// each line arrives still ending in CR. The first line is built up in proxyResponse and
    /// becomes receiveBuffer. Later header lines are ignored until the empty line, which arrives as
    /// empty or as a lone CR.
    /// </summary>
    private void HandleHttpResponse(byte[] data, bool lineEnd)
    {
      if (receiveBuffer == null)
      {
        if (lineEnd)
        {
          proxyResponse.AppendRange(data, 0, data.Length);
          
          int length = proxyResponse.Length();
          
          // Strips the CR left by the LF-only end of line. For example, "HTTP/1.0 200 OK\r" is
          // stored without its last byte.
          if (proxyResponse.ByteAt(length - 1) == 13)
          {
            length--;
          }
          
          receiveBuffer = proxyResponse.GetRange(0, length);
        }
        else
        {
          proxyResponse.SetOrAppend(data);
        }
      }
      else if (lineEnd && (data.Length == 0 || data[0] == 13))
      {
        // Any exception here is reported as one firewall error with the status line decoded using
        // state.Key. That includes a status line shorter than 10 bytes, the non-2 status thrown
        // below, and errors from CompleteProxyConnection.
        try
        {
          // Byte 9 is the first status digit in "HTTP/1.x NNN". 50 is ASCII '2' (success); any
          // other first digit is a firewall error.
          if (receiveBuffer[9] == 50)
          {
            CompleteProxyConnection();
          }
          else
          {
            throw new ConnectionException(ErrFirewallRelay, TransferPump.ReplaceText<string, string, string>("Firewall error. ", EncodingHelper.DecodeWithCharset(receiveBuffer, state.Key), ".", 'S', 'X'));
          }
        }
        catch (Exception)
        {
          throw new ConnectionException(ErrFirewallRelay, TransferPump.ReplaceText<string, string, string>("Firewall error. ", EncodingHelper.DecodeWithCharset(receiveBuffer, state.Key), ".", 'ͤ', 'ͯ'));
        }
      }
    }
    
    /// <summary>
    /// Firewall type 4 uses the NTLM scheme, and type 5 (the other type routed here) uses
    /// Negotiate.
    /// </summary>
    private string GetAuthScheme()
    {
      return firewallSettings.GetFirewallType() == 4 ? "NTLM" : "Negotiate";
    }

    /// <summary>
    /// The SSL handler's empty session, or null when no handler is attached.
    /// </summary>
    private object GetSslSessionData()
    {
      return socketWrapper.GetHandler() == null ? null : socketWrapper.GetHandler().GetEmptySession();
    }

    /// <summary>
    /// Builds an NTLM/Negotiate token for a Proxy-Authorization header. The authenticator is
    /// created on first use and kept in state.Owner, so the second call (with the proxy's
    /// challenge) continues the same exchange. A null token gives "". Line breaks are removed so
    /// the token fits in one header, and any failure becomes a ConnectionException with code 0.
    /// </summary>
    internal string BuildAuthHeader(string scheme, string user, string password, string host, string challenge)
    {
      // New authenticators take useSystemSspi, extendedProtection, the UseNTLMV2 flag and the
      // server certificate for channel bindings. These are read only at creation, so later changes
      // apply only after state.Owner is reset.
      if (state.Owner == null)
      {
        state.Owner = new NtlmAuthenticator(false, useSystemSspi, extendedProtection);
        state.Owner.SetComplete(GetEncryptionType());
        state.Owner.SetChannelBindings(GetServerCertificate());
      }
      
      try
      {
        // Reapplied on every call, so a changed NoLMResponseNTLMv1 option affects the next token.
        state.Owner.SetSignMessages(base.recordToFile);
        byte[] challengeBytes = (byte[])EncodingHelper.ToPemBytes(EncodingHelper.EncodePlatformText(challenge));
        
        byte[] token = (byte[])state.Owner.BuildAuthToken(scheme, user, domain, password, host, challengeBytes, GetSslSessionData());
        
        if (token == null)
        {
          return "";
        }

        string encoded = EncodingHelper.DecodePlatformText(EncodingHelper.UnwrapBytes(token));
        return TransferPump.ReplaceText<string, string, string>(encoded, SessionBase.NewLine, "", 'ͅ', '͉');
      }
      catch (Exception ex)
      {
        throw new ConnectionException(0, ConnectionException.GetExceptionText(ex));
      }
    }
    
    /// <summary>
    /// Passes a challenge to the existing authenticator's UnsealMessage and returns its text. It
    /// returns "" when BuildAuthHeader has not yet created the authenticator, and failures become
    /// code 0.
    /// </summary>
    internal string ProcessAuthChallenge(string challenge, int flags, bool[] result)
    {
      if (state.Owner == null)
      {
        return "";
      }
      
      try
      {
        byte[] challengeBytes = (byte[])EncodingHelper.ToPemBytes(EncodingHelper.EncodePlatformText(challenge));
        object response = state.Owner.UnsealMessage(challengeBytes, flags, result);
        return EncodingHelper.DecodePlatformText(EncodingHelper.UnwrapBytes(response as byte[]));
      }
      catch (Exception ex)
      {
        throw new ConnectionException(0, ConnectionException.GetExceptionText(ex));
      }
    }

    /// <summary>
    /// Seals data with the existing authenticator and returns the text with line breaks removed.
    /// Like ProcessAuthChallenge, it returns "" when no authenticator exists.
    /// </summary>
    internal string SealAuthData(byte[] data, int flags, bool final)
    {
      if (state.Owner == null)
      {
        return "";
      }
      
      try
      {
        byte[] sealedData = (byte[])state.Owner.SealMessage(data, flags, final);
        string encoded = EncodingHelper.DecodePlatformText(EncodingHelper.UnwrapBytes(sealedData));
        
        return TransferPump.ReplaceText<string, string, string>(encoded, SessionBase.NewLine, "", 'ñ', 'ý');
      }
      catch (Exception ex)
      {
        throw new ConnectionException(0, ConnectionException.GetExceptionText(ex));
      }
    }

    /// <summary>
    /// Processes the challenge, then seals a message of 4 header bytes plus the user name. The
    /// first byte is 1 and the next three stay 0. For example, user "bob" gives 7 bytes: 1, 0, 0,
    /// 0, then the 3 name bytes.
    /// </summary>
    internal string BuildSealedAuth(string challenge, string user)
    {
      if (state.Owner == null)
      {
        return "";
      }
      
      bool[] result = new bool[1];
      ProcessAuthChallenge(challenge, 0, result);

      byte[] userBytes = EncodingHelper.EncodeDefault(user);

      byte[] message = new byte[4 + userBytes.Length];
      message[0] = 1;
      UtilityHelpers.CopyArray(userBytes, 0, message, 4, userBytes.Length);

      return SealAuthData(message, 0, true);
    }

    /// <summary>
    /// Opens the NTLM/Negotiate exchange: the first token is built with an empty challenge and sent
    /// in a CONNECT. Step 1 then makes HandleNtlmResponse expect the proxy's 401/407.
    /// </summary>
    private void SendNtlmConnect()
    {
      string token = BuildAuthHeader(GetAuthScheme(), firewallSettings.GetUser(), firewallSettings.GetPassword(), GetRemoteHost(), "");
      
      string request = MelmeTro.includes.as2PortSettingsForm_rst.ConcatArgsAsString(new object[] { "CONNECT ", remoteHost, ":", state.Position,
        " HTTP/1.0\r\nProxy-Authorization: ", GetAuthScheme(), " ", token, "\r\nProxy-Connection: Keep-Alive\r\n",
        GetUserAgentHeader(), SessionBase.NewLine }, 902, 'υ');

      socketWrapper.Send(EncodingHelper.EncodeDefault(EdiHelpers.FormatAsString<object>(request, '͵', 819)));

      if (base.d.Length > 0)
      {
        socketWrapper.Send(base.d);
      }
      
      readOffset2 = 1;
    }
    
    /// <summary>
    /// Opens the Digest exchange with an unauthenticated CONNECT. The proxy is expected to answer
    /// 401/407 with a challenge, which HandleDigestResponse handles from step 1.
    /// </summary>
    private void SendDigestConnect()
    {
      string request = MelmeTro.includes.as2PortSettingsForm_rst.ConcatArgsAsString(new object[] { "CONNECT ", remoteHost, ":", state.Position,
        " HTTP/1.0\r\nHost: ", remoteHost, ":", state.Position, "\r\nContent-Length: 0\r\nProxy-Connection: Keep-Alive\r\nPragma: no-cache\r\n",
        GetUserAgentHeader(), SessionBase.NewLine }, ProxyClient.ErrReadFailed, '6');
      
      socketWrapper.Send(EncodingHelper.EncodeDefault(EdiHelpers.FormatAsString<object>(request, 'ç', 161)));

      if (base.d.Length > 0)
      {
        socketWrapper.Send(base.d);
      }
      
      readOffset2 = 1;
    }
    
    /// <summary>
    /// Runs the Digest exchange one received piece at a time, with readOffset2 as the step. The
    /// steps are: 1 status, 2 headers, 7 chunk size, 3 body, 4 send the authorized CONNECT, 5 check
    /// its status, 6 done. The buffer is cleared after each handled piece.
    /// </summary>
    private void HandleDigestResponse(byte[] data, bool lineEnd)
    {
      state.Source.SetOrAppend(data);
      
      // OnSocketConnected turned the wrapper's single-line flag on, so pieces without an end of
      // line are only buffered until the line ends.
      if (!lineEnd && socketWrapper.GetSecureFlag())
      {
        return;
      }

      string line = "";
      int firstSpace = 0;
      int secondSpace = 0;
      string code = "";
      string reason = "";

      switch (readOffset2)
      {
        case 1:
          line = state.Source.DecodeAll();
          firstSpace = ConnectionHandlerBase2.FindTextIndex<string, string>(line, " ", 582, 558);
          secondSpace = EventSinkBase6.FindIndexOf<string, string>(line, " ", firstSpace + 1, 814, '͖');

          code = EncodingHelper.Substring(line, firstSpace + 1, secondSpace);
          reason = EncodingHelper.SubstringFrom(line, secondSpace + 1);

          int status = NumberParser.ParseIntValue<string>(code, 289, 368);

          // Only 401 and 407 lead on to authentication. Any other status disconnects, reports the
          // line through OnResult and throws.
          if (status != 401 && status != 407)
          {
            ChangeConnection(false, false);
            OnResult(ErrFirewallRelay, line);
            throw new ConnectionException(ErrFirewallRelay, MelmeTro.includes.as2PortSettingsForm_rst.ConcatArgsAsString(
              new object[] { "Firewall error while attempting digest authentication. Expected 401 or 407 but got: ", status, " ", reason }, 528, 'ɓ'));
          }

          state.Source.ResetCapacity();
          readOffset2 = 2;
          break;

        case 2:
          line = state.Source.DecodeAll();

          if (EncodeStream.GetStringLength<string>(line, 393, 446) == 0)
          {
            // The blank line ending the headers. With chunked encoding (base.g), the next line is
            // a chunk size (step 7). Otherwise the body is read raw: line mode and end of line are
            // turned off.
            if (base.g)
            {
              readOffset2 = 7;
              break;
            }

            readOffset2 = 3;
            socketWrapper.SetSecureFlag(false);
            socketWrapper.SetPendingData(SessionBase.emptyBytes);
            // An empty body leaves nothing to wait for, so the authorized request goes now.
            if (expectedBodyLength == 0)
            {
              readOffset2 = 4;
              goto case 4;
            }
          }
          
          // Header lines: Content-Length sets the body size and clears the chunked flag. A Digest
          // Proxy-Authenticate is parsed into state.Context. Transfer-Encoding: Chunked sets
          // base.g.
          string headerName = MessageParser2.ExtractName(line);
          string headerValue = MessageParser2.ExtractValue(line);
          
          if (EncodingHelper.EqualsIgnoreCaseText(headerName, "Content-Length"))
          {
            expectedBodyLength = NumberParser.ParseIntValue<string>(headerValue, 307, 354);
            bodyBytesRead = 0;
            base.g = false;
          }
          else if (EncodingHelper.EqualsIgnoreCaseText(headerName, "Proxy-Authenticate"))
          {
            if (TextHelper2.Matches<string, string>(EnumParser.TrimText<string>(TransferEventsBase.EncodeValue<string>(headerValue, 'Ȱ', 555), 827, 817), "digest", 251, 195))
            {
              state.Context.ParseChallenge(headerValue);
            }
          }
          else if (EncodingHelper.EqualsIgnoreCaseText(headerName, "Transfer-Encoding"))
          {
            if (EncodeStream.GetStringLength<string>(headerValue, 299, 284) > 0 && EncodingHelper.EqualsIgnoreCaseText(headerValue, "Chunked"))
            {
              base.g = true;
            }
          }
          
          break;

        case 7:
          try
          {
            // The chunk size is hexadecimal; for example, "1a" gives 26. Size 0 ends the body:
            // line mode is turned off and step 4 runs on the next piece handed in. A size that
            // fails to parse throws a firewall error.
            expectedBodyLength = MelmeTro.PdfportOps.SendFile.ParseNumber<string>(state.Source.DecodeAll(), NumberStyles.HexNumber, 220, 169);
            bodyBytesRead = 0;
          
            if (expectedBodyLength == 0)
            {
              socketWrapper.SetSecureFlag(false);
              socketWrapper.SetPendingData(SessionBase.emptyBytes);
              readOffset2 = 4;
            }
            else
            {
              readOffset2 = 3;
            }
          }
          catch (Exception ex)
          {
            throw new ConnectionException(ErrFirewallRelay, PathAndCryptoSupport.JoinPaths<string, string>("Failed to parse trunked length: ", ConnectionException.GetExceptionText(ex), 39, 0));
          }

          break;

        case 3:
          bodyBytesRead += data.Length;

          // For a fixed-length body, the code waits until expectedBodyLength bytes have been counted. For example,
          // with Content-Length 120, chunks of 80 and 40 bytes finish on the second chunk.
          if (!base.g && bodyBytesRead < expectedBodyLength)
          {
            break;
          }

          // Chunked body: once the chunk's bytes are counted, the next line is the following chunk
          // size. Otherwise 2 is added to the count.
          if (base.g)
          {
            if (bodyBytesRead >= expectedBodyLength)
            {
              readOffset2 = 7;
            }
            else
            {
              bodyBytesRead += 2;
            }
            break;
          }

          readOffset2 = 4;
          goto case 4;

        // Fills the Digest credentials and request, builds the Authorization value and sends the
        // CONNECT with it. Its reply is handled in step 5.
        case 4:
          state.Context.SetCredentials(firewallSettings.GetUser(), firewallSettings.GetPassword());
          state.Context.SetRequest("CONNECT", firewallSettings.GetBypassList(), SessionBase.emptyBytes);
          string authorization = state.Context.BuildAuthorization() as string;
          socketWrapper.Send(EncodingHelper.EncodeDefault(MelmeTro.includes.as2PortSettingsForm_rst.ConcatArgsAsString(new object[] { "CONNECT ", GetRemoteHost(), ":", GetRemotePort(),
            " HTTP/1.0\r\nContent-Length: 0\r\nProxy-Connection: Keep-Alive\r\nPragma: no-cache\r\nProxy-Authorization: ", authorization,
            SessionBase.NewLine, GetUserAgentHeader(), SessionBase.NewLine }, 851, '̐')));
          readOffset2 = 5;
          break;

        case 5:
          line = state.Source.DecodeAll();
          firstSpace = ConnectionHandlerBase2.FindTextIndex<string, string>(line, " ", 344, 304);
          secondSpace = EventSinkBase6.FindIndexOf<string, string>(line, " ", firstSpace + 1, 151, 'ï');
          code = EncodingHelper.Substring(line, firstSpace + 1, secondSpace);
          reason = EncodingHelper.SubstringFrom(line, secondSpace + 1);

          // Only a status starting with '2' completes the connection. Any other status
          // disconnects, reports through OnResult and throws.
          if (DotStuffedReader.CharAt<string>(code, 0, 'À', 208) != '2')
          {
            ChangeConnection(false, false);
            OnResult(ErrFirewallRelay, proxyResponse.DecodeAll());
            throw new ConnectionException(ErrFirewallRelay, string.Concat("Firewall error after digest authentication. Expected a status code beginning with 2 but got: ", code, " ", reason));
          }

          state.Source.ResetCapacity();
          readOffset2 = 6;

          // Puts back the single-line flag and end of line saved in OnSocketConnected before the
          // connection is completed.
          socketWrapper.SetSecureFlag(base.n);
          socketWrapper.SetPendingData(state.Data);

          CompleteProxyConnection();
          break;

        default:
          break;
      }
      // Runs after every handled step, so the next line starts in an empty buffer. Only pieces
      // skipped by the early return stay buffered.
      state.Source.ResetCapacity();
    }

    /// <summary>
    /// Runs the NTLM/Negotiate exchange, with readOffset2 as the step. The steps are: 1 status, 2
    /// headers, 6 chunk size, 3 body, 4 status of the authenticated CONNECT, 5 its headers. Pieces
    /// without an end of line are only buffered.
    /// </summary>
    private void HandleNtlmResponse(byte[] data, bool lineEnd)
    {
      state.Source.SetOrAppend(data);

      if (!lineEnd)
      {
        return;
      }
      
      string line = "";
      int firstSpace = 0;
      int secondSpace = 0;
      string code = "";
      string reason = "";
      
      switch (readOffset2)
      {
      case 1:
        line = state.Source.DecodeAll();
        firstSpace = ConnectionHandlerBase2.FindTextIndex<string, string>(line, " ", 179, 219);
        secondSpace = EventSinkBase6.FindIndexOf<string, string>(line, " ", firstSpace + 1, 936, 'ϐ');
        code = EncodingHelper.Substring(line, firstSpace + 1, secondSpace);
        reason = EncodingHelper.SubstringFrom(line, secondSpace + 1);
        
        int status = NumberParser.ParseIntValue<string>(code, 207, 158);
        if (status != 401 && status != 407)
        {
          ChangeConnection(false, false);
          OnResult(ErrFirewallRelay, line);
          throw new ConnectionException(ErrFirewallRelay, MelmeTro.includes.as2PortSettingsForm_rst.ConcatArgsAsString(
            new object[] { "Firewall error while attempting NTLM authentication. Expected 401 or 407 but got: ", status, " ", reason }, 91, '\u0018'));
        }
        
        state.Source.ResetCapacity();
        readOffset2 = 2;
        return;
        
      // Header lines: Content-Length gives the body size, and Transfer-Encoding: Chunked sets
      // base.g.
      case 2:
        line = state.Source.DecodeAll();
        string headerName = MessageParser2.ExtractName(line);
        string headerValue = MessageParser2.ExtractValue(line);
          
        if (EncodingHelper.EqualsIgnoreCaseText(headerName, "Content-Length"))
        {
          expectedBodyLength = NumberParser.ParseIntValue<string>(headerValue, 509, 428);
          bodyBytesRead = 0;
        }
        else if (EncodingHelper.EqualsIgnoreCaseText(headerName, "Proxy-Authenticate"))
        {
          string scheme = GetAuthScheme();
              
          // The challenge is what follows the scheme name and one space. For example, with scheme
          // NTLM, "NTLM xyz" stores "xyz". Shorter values are ignored.
          if (EncodeStream.GetStringLength<string>(headerValue, 898, 949) > EncodeStream.GetStringLength<string>(scheme, 823, MaskLow) + 1)
          {
            proxyResponse.SetText(EncodingHelper.SubstringFrom(headerValue, EncodeStream.GetStringLength<string>(scheme, 534, 545) + 1));
          }
        }
        else if (EncodingHelper.EqualsIgnoreCaseText(headerName, "Transfer-Encoding"))
        {
          if (EncodeStream.GetStringLength<string>(headerValue, 481, 470) > 0 && EncodingHelper.EqualsIgnoreCaseText(headerValue, "Chunked"))
          {
            base.g = true;
          }
        }

        // The empty line ends the headers and leads to the chunk size (6) or the body (3). A body
        // of length 0 goes straight on to step 3 so the second CONNECT is sent now.
        if (lineEnd && data.Length == 0)
        {
          readOffset2 = base.g ? 6 : 3;
        }

        state.Source.ResetCapacity();

        if (readOffset2 == 3 && expectedBodyLength == 0)
        {
          goto case 3;
        }
        return;

      case 3:
        // Each line counts as its length plus 2. For example, Content-Length 30 with lines of 10
        // and 16 bytes reaches 12, then 30, and the second line ends the body.
        bodyBytesRead += data.Length + 2;
        state.Source.ResetCapacity();

        if (bodyBytesRead >= expectedBodyLength)
        {
          // A chunked body finishes its current chunk and reads the next size line. Only a 0-size
          // chunk (expectedBodyLength 0) moves on to the second CONNECT.
          if (base.g && expectedBodyLength > 0)
          {
            readOffset2 = 6;
            return;
          }
          
          // Builds the answer token from the stored challenge on the same authenticator and sends
          // the authenticated CONNECT. Counters and the chunked flag are then reset before its
          // reply is read in step 4.
          string token = BuildAuthHeader(GetAuthScheme(), firewallSettings.GetUser(), firewallSettings.GetPassword(), GetRemoteHost(), proxyResponse.DecodeAll());
          
          socketWrapper.Send(EncodingHelper.EncodeDefault(MelmeTro.includes.as2PortSettingsForm_rst.ConcatArgsAsString(new object[] { "CONNECT ", GetRemoteHost(), ":", GetRemotePort(),
            " HTTP/1.0\r\nProxy-Authorization: ", GetAuthScheme(), " ", token, "\r\nProxy-Connection: Keep-Alive\r\n",
            GetUserAgentHeader(), SessionBase.NewLine }, 448, 'ƃ')));
            
          base.g = false;
          bodyBytesRead = expectedBodyLength = 0;
          readOffset2 = 4;
        }
        
        return;
        
      case 6:
        // Empty lines between chunks are skipped. A non-empty line is a hexadecimal chunk size;
        // for example, "0" makes the next line finish the body in step 3.
        if (state.Source.Length() > 0)
        {
          expectedBodyLength = MelmeTro.PdfportOps.SendFile.ParseNumber<string>(state.Source.DecodeAll(), NumberStyles.HexNumber, 822, 835);
          bodyBytesRead = 0;
          readOffset2 = 3;
        }

        state.Source.ResetCapacity();
        return;
        
      case 4:
        line = state.Source.DecodeAll();
        firstSpace = ConnectionHandlerBase2.FindTextIndex<string, string>(line, " ", 507, 403);
        secondSpace = EventSinkBase6.FindIndexOf<string, string>(line, " ", firstSpace + 1, 1012, 'Ό');
        code = EncodingHelper.Substring(line, firstSpace + 1, secondSpace);
        reason = EncodingHelper.SubstringFrom(line, secondSpace + 1);
        
        // Only a status starting with '2' goes on. Any other status disconnects, reports through
        // OnResult and throws.
        if (DotStuffedReader.CharAt<string>(code, 0, 'ƾ', 430) != '2')
        {
          ChangeConnection(false, false);
          OnResult(ErrFirewallRelay, proxyResponse.DecodeAll());
          throw new ConnectionException(ErrFirewallRelay, MelmeTro.RnifportOps.ReceiveFile.ConcatStrings<string, string, string, string>(
            "Firewall error after NTLM authentication. Expected a status code beginning with 2 but got: ", code, " ", reason, 'm', 73));
        }
        
        state.Source.ResetCapacity();
        readOffset2 = 5;
        return;
        
      case 5:
        state.Source.ResetCapacity();

        // The headers of the final reply are skipped until the empty line, which completes the
        // connection.
        if (lineEnd && data.Length == 0)
        {
          CompleteProxyConnection();
        }
        return;

      default:
        return;
      }
    }

    /// <summary>
    /// Builds a SOCKS4 CONNECT: version 4, command 1, port high and low byte, four IPv4 bytes, the
    /// user id and a closing 0. The size is user length + 9; for example, user "bob" gives 12
    /// bytes.
    /// </summary>
    private void SendSocks4Request()
    {
      byte[] address = EncodeAddress(remoteHost);

      // A host name encodes with type 3, not 1, so it is resolved to an IPv4 address first. When
      // resolving fails, ErrFirewallRelay is thrown, which SendSocks4Connect catches.
      if (address[0] != 1)
      {
        try
        {
          remoteHost = NetworkHelper.ResolveIPAddressText(remoteHost, GetDefaultHost());
          address = EncodeAddress(remoteHost);
        }
        catch (Exception)
        {
          throw new ConnectionException(ErrFirewallRelay, "Firewall error. Only resolved IP addresses are accepted."); 
        }
      }

      byte[] user = EncodingHelper.EncodeDefault(firewallSettings.GetUser());
      byte[] request = new byte[user.Length + 9];

      request[0] = 4;
      request[1] = 1;
      // Port in network order. For example, 1080 gives bytes 4 and 56.
      request[2] = (byte)(state.Position >> 8);
      request[3] = (byte)(state.Position & 255);
      UtilityHelpers.CopyArray(address, 1, request, 4, 4);
      UtilityHelpers.CopyArray(user, 0, request, 8, user.Length);
      request[request.Length - 1] = 0;

      socketWrapper.Send(request);
    }
    
    /// <summary>
    /// The receive limit was set to 8, so the reply arrives in one piece. Its second byte is the
    /// result code. 90 completes the connection. 91 to 93 are looked up in socks4Errors at code -
    /// 90. Any other code fails the lookup and is reported as not known.
    /// </summary>
    private void HandleSocks4Response(byte[] data, bool lineEnd)
    {
      if (data[1] == Socks4Granted)
      {
        CompleteProxyConnection();
      }
      else
      {
        string message;
        try
        {
          message = Asn1BitString.JoinValues<object, object, object>(data[1], ": ", socks4Errors[data[1] - Socks4Granted], 873, 777);
        } 
        catch (Exception)
        {
          message = MelmeTro.BeldeVio.Profile.ToStringOf<object, object>(data[1], ": <not known>", 951, 954);
        }
        throw new ConnectionException(ErrFirewallRelay, "Firewall error. " + message + ".");
      }
    }

    /// <summary>
    /// SOCKS4 with a fallback: when the address cannot be resolved (ErrFirewallRelay), the host
    /// name is sent after the user id instead. The address field is set to 0.0.0.1. Any other error
    /// is rethrown.
    /// </summary>
    private void SendSocks4Connect()
    {
      try
      {
        SendSocks4Request();
      }
      catch (ConnectionException ex)
      {
        if (ex.ReadErrorCode() == ErrFirewallRelay)
        {
          byte[] user = EncodingHelper.EncodeDefault(firewallSettings.GetUser());
          byte[] address = EncodeAddress(remoteHost);
          int addressLength = address.Length;
          // Size is 8 header bytes, the user id and its 0, then the host name and its 0. For
          // example, user "bob" and an 11-character host give 8 + 3 + 1 + 11 + 1 = 24.
          // EncodeAddress returned the name with 2 leading bytes, which are skipped.
          byte[] request = new byte[8 + user.Length + 1 + (addressLength - 2) + 1];

          request[0] = 4;
          request[1] = 1;
          request[2] = (byte)(state.Position >> 8);
          request[3] = (byte)(state.Position & 255);
          request[4] = request[5] = request[6] = 0;
          request[7] = 1;
          UtilityHelpers.CopyArray(user, 0, request, 8, user.Length);
          request[8 + user.Length] = 0;
          UtilityHelpers.CopyArray(address, 2, request, 9 + user.Length, addressLength - 2);
          request[request.Length - 1] = 0;

          socketWrapper.Send(request);
        }
        else
        {
          throw ex;
        }
      }
    }
    
    /// <summary>
    /// SOCKS5 greeting: version 5, two methods offered, 0 (none) and 2 (user name and password).
    /// OnSocketConnected limited the reply to 2 bytes.
    /// </summary>
    private void SendSocks5Greeting()
    {
      byte[] request = new byte[4];
      request[0] = 5;
      request[1] = 2;
      request[2] = 0;
      request[3] = 2;

      socketWrapper.Send(request);
    }
    
    /// <summary>
    /// SOCKS5 user name and password request: subversion 1, then user length, user, password length
    /// and password. For example, a 3-byte user and 4-byte password give 10 bytes. Lengths over 255
    /// do not fit the single length bytes.
    /// </summary>
    private void SendSocks5Auth()
    {
      byte[] user = EncodingHelper.EncodeDefault(firewallSettings.GetUser());
      byte[] password = EncodingHelper.EncodeDefault(firewallSettings.GetPassword());
      byte[] request = new byte[3 + user.Length + password.Length];
      
      request[0] = 1;
      request[1] = (byte)user.Length;
      
      UtilityHelpers.CopyArray(user, 0, request, 2, user.Length);
      
      request[2 + user.Length] = (byte)password.Length;
      
      UtilityHelpers.CopyArray(password, 0, request, 3 + user.Length, password.Length);

      socketWrapper.Send(request);
    }

    private byte[] EncodeAddress(string host)
    {
      StringTokenizer2 tokenizer = new StringTokenizer2(host, ".");
      byte[] address = new byte[5];
      address[0] = 1;
      int index = 1;
      
      while (tokenizer.HasMoreTokens())
      {
        try
        {
          // A fifth numeric part means this is not an IPv4 address; index 6 marks the host as a
          // name.
          if (index > 4)
          {
            index = 6;
            break;
          }
          address[index++] = (byte)NumberParser.ParseIntValue<string>((string)tokenizer.NextToken(), 723, 642);
        }
        catch (FormatException) 
        {
          index = 6;
        }
      }
      
      if (index == 1 || index == 6)
      {
        byte length = (byte)EncodeStream.GetStringLength<string>(host, 206, 249);
        
        address = new byte[length + 2];
        address[0] = 3;
        address[1] = length;
        
        UtilityHelpers.CopyArray(EncodingHelper.EncodeDefault(host), 0, address, 2, length);
      }

      return address;
    }

    private void SendSocks5Command()
    {
      state.Name = null;
      // The first 5 bytes of the SOCKS5 reply are read alone. They give the address type and its
      // first byte, which ParseSocks5Reply needs to size the rest.
      socketWrapper.SetReceiveLimit(5);

      // When the flag SetPlainText sets is on, a BIND is sent instead of a CONNECT. Local and
      // remote host and port are cleared, so the two BIND replies can fill them in order.
      if (base.a)
      {
        localHost = "";
        resolvedRemotePort = 0;
        remoteHost = "";
        state.Position = 0;
        SendSocks5Bind(); 
      }
      else
      {
        SendSocks5Connect();
      }
    }
    
    /// <summary>
    /// SOCKS5 CONNECT: version 5, command 1, reserved 0, the encoded address, and the port high and
    /// low byte. With an IPv4 address (5 bytes) the request is 10 bytes, and port 443 ends in 1,
    /// 187.
    /// </summary>
    private void SendSocks5Connect()
    {
      byte[] address = EncodeAddress(remoteHost);
      int length = address.Length;
      byte[] request = new byte[length + 5];

      request[0] = 5;
      request[1] = 1;
      request[2] = 0;
      UtilityHelpers.CopyArray(address, 0, request, 3, length);
      request[3 + length] = (byte)(state.Position >> 8);
      request[4 + length] = (byte)(state.Position & 255);

      socketWrapper.Send(request);
    }
    
    /// <summary>
    /// SOCKS5 BIND: command 2 with an empty host name (type 3, length 0) and port 0.
    /// </summary>
    private void SendSocks5Bind()
    {
      byte[] address = EncodeAddress("");
      int length = address.Length;
      byte[] request = new byte[length + 5];

      request[0] = 5;
      request[1] = 2;
      request[2] = 0;
      UtilityHelpers.CopyArray(address, 0, request, 3, length);
      request[3 + length] = 0;
      request[4 + length] = 0;

      socketWrapper.Send(request);
    }

    /// <summary>
    /// Takes the address type and first address byte from the first 5 reply bytes, and sets how
    /// many bytes remain: the rest of the address plus 2 port bytes. Type 1 leaves 5 (3 IPv4 bytes
    /// + port). Type 3 leaves the name length + 2. Type 4 leaves 17 (15 IPv6 bytes + port). Other
    /// types throw.
    /// </summary>
    private void ParseSocks5Reply(byte addressType, byte firstByte)
    {
      string prefix;
      int remaining;
      
      switch (addressType)
      {
        case 1:
          prefix = MelmeTro.BeldeVio.Profile.ToStringOf<object, object>(firstByte & 255, ".", 176, 189);
          remaining = 5;
          break;

        case 3:
          prefix = "";
          remaining = (byte)(firstByte + 2);
          break;

        case 4:
          prefix = PathAndCryptoSupport.JoinPaths<string, string>(EncodingHelper.FormatByteHex(firstByte), ":", 650, 685);
          remaining = 17;
          break;

        default:
          throw new ConnectionException(ErrFirewallRelay, TransferPump.ReplaceText<string, string, string>("Firewall error. ", EncodingHelper.FormatHexWithSpaces(receiveBuffer), ".", 'o', 'd'));
      }
      
      // The partly built address is kept only for a BIND. For a CONNECT, state.Name stays null, so
      // ParseSocks5Address completes at once.
      if (base.a)
      {
        state.Name = prefix;
      }
      
      readOffset2 = 4;
      socketWrapper.SetReceiveLimit(remaining);
    }
    
    /// <summary>
    /// Handles the rest of a SOCKS5 reply. For a CONNECT (no partial name), it completes the
    /// connection. For a BIND, it finishes the address and reads the port. The first BIND reply
    /// (empty localHost) stores the listening address and waits in step 3 for the second. The
    /// second stores the connecting peer and completes.
    /// </summary>
    private void ParseSocks5Address(byte[] data)
    {
      // Only a BIND has a partial name; a CONNECT reply's address is discarded.
      if (state.Name == null)
      {
        CompleteProxyConnection();
        return;
      }
      
      int port;
      int index;

      try
      {
        if (MelmeTro.DatabaseOps.GetTemplate.MatchesSuffix<string, string>(state.Name, ".", 114, 'o'))
        {
          index = 3;

          state.Name = MelmeTro.includes.as2PortSettingsForm_rst.ConcatArgsAsString(new object[] { state.Name, data[0] & 255, ".", data[1] & 255, ".", data[2] & 255 }, 37, 'f');
        }
        else if (EncodeStream.GetStringLength<string>(state.Name, 893, 842) == 0)
        {
          // An empty prefix means a host name: all bytes but the last two are the name, and the
          // port is the last two.
          index = data.Length - 2;
          state.Name = EncodingHelper.DecodePlatformRange(data, 0, index);
        }
        else
        {
          // Otherwise IPv6: the 15 remaining bytes are appended as hex separated by ':', and the
          // port is at index 15 and 16.
          for (index = 0; index < 15; index++)
          {
            state.Name = PathAndCryptoSupport.JoinPaths<string, string>(state.Name, EncodingHelper.FormatByteHex(data[index]), 508, 475);

            if (index < 14)
            {
              state.Name = PathAndCryptoSupport.JoinPaths<string, string>(state.Name, ":", 369, 342);
            }
          }
        }

        // Port is big-endian; for example, bytes 4 and 56 give 1080. Reading past a short reply
        // lands in the catch and is reported as a firewall error.
        port = (data[index] & 255) << 8 | data[index + 1] & 255;
      } 
      catch (Exception)
      {
        throw new ConnectionException(ErrFirewallRelay, TransferPump.ReplaceText<string, string, string>("Firewall error. ", EncodingHelper.FormatHexWithSpaces(receiveBuffer), ".", '͚', '͑'));
      }

      if (EncodeStream.GetStringLength<string>(localHost, 857, 878) == 0)
      {
        localHost = state.Name;
        resolvedRemotePort = port;
        readOffset2 = 3;
      }
      else
      {
        remoteHost = state.Name;
        state.Position = port;
        CompleteProxyConnection();
      }

      state.Name = null;
    }

    /// <summary>
    /// Runs the SOCKS5 exchange by readOffset2 step: 1 method choice, 2 authentication result, 3
    /// first part of the reply, 4 rest of the reply.
    /// </summary>
    private void HandleSocks5Response(byte[] data, bool lineEnd)
    {
      switch (readOffset2)
      {
        // The proxy's chosen method is in byte 1. Method 2 leads to user name and password, method
        // 0 goes straight to the command, and 255 or any other value means no offered method was
        // accepted.
        case 1:
          if (data[1] == 2)
          {
            readOffset2 = 2;
            SendSocks5Auth();
          }
          else if (data[1] == 0)
          {
            readOffset2 = 3;
            SendSocks5Command();
          }
          else if (data[1] == 255)
          {
            readOffset2 = 0;
            throw new ConnectionException(ErrFirewallRelay, "Firewall error. Authentication method not accepted by server.");
          }
          else
          {
            throw new ConnectionException(ErrFirewallRelay, "Firewall error. Authentication method not accepted by server.");
          }
          break;

        case 2:
          if (data[1] == 0)
          {
            readOffset2 = 3;
            SendSocks5Command();
          }
          else
          {
            throw new ConnectionException(ErrFirewallRelay, TransferPump.ReplaceText<string, string, string>("Firewall error. User ", firewallSettings.GetUser(), " not accepted.", 'À', 'Ë'));
          }
          break;

        case 3:
          if (data[1] == 0)
          {
            ParseSocks5Reply(data[3], data[4]);
          }
          else
          {
            string message;

            try
            {
              // A reply code beyond the table (above 8) fails the lookup and is reported as
              // unassigned.
              message = Asn1BitString.JoinValues<object, object, object>(data[1], ": ", socks5Errors[(int)data[1]], 821, 853);
            }
            catch (Exception)
            {
              message = MelmeTro.BeldeVio.Profile.ToStringOf<object, object>(data[1], ": Unassigned", 496, 509);
            }

            throw new ConnectionException(ErrFirewallRelay, TransferPump.ReplaceText<string, string, string>("Firewall error.", message, ".", '1', ':'));
          }
          break;

        case 4:
          ParseSocks5Address(data);
          break;

        default:
          break;
      }
    }
    
    /// <summary>
    /// Restores the user's end of line, line length and single-line flag after a proxy exchange
    /// changed them, just before the connection is reported.
    /// </summary>
    private void RestoreSocketSettings()
    {
      socketWrapper.SetPendingData(state.Buffer);
      socketWrapper.SetReceiveLimit(bufferLength);
      socketWrapper.SetSecureFlag(singleLineMode);
    }
    
    /// <summary>
    /// Called by the wrapper once the TCP connect ends. On error it reports the disconnect and
    /// fails the connect. Without a proxy it completes at once. With a proxy it saves the
    /// single-line flag and end of line, turns the flag off, and starts the exchange for the
    /// firewall type.
    /// </summary>
    internal void OnSocketConnected(ConnectionException error)
    {
      if (error != null)
      {
        RaiseStatus("Remote host disconnected.", error);
        SetError(error);
        RaiseConnected(error);
        return;
      }

      StartRecording();

      try
      {
        if (firewallSettings == null || firewallSettings.GetFirewallType() == 0)
        {
          CompleteProxyConnection();
          return;
        }

        // Saved so the Digest exchange can restore them before completing.
        base.n = socketWrapper.GetSecureFlag();
        state.Data = socketWrapper.GetPendingData();
        socketWrapper.SetSecureFlag(false);

        switch (firewallSettings.GetFirewallType())
        {
          // Type 1, HTTP CONNECT: lines are split on LF only, and receiveBuffer = null makes
          // HandleHttpResponse take the next line as the status line.
          case 1:
            socketWrapper.SetPendingData(SessionBase.lfBytes);
            proxyResponse.ResetCapacity();
            receiveBuffer = null;
            SendHttpConnect();
            break;
          
          // Type 8, Digest: single-line mode on, so partial lines are buffered, and the Digest
          // state is reset before the first CONNECT.
          case 8:
            socketWrapper.SetSecureFlag(true);
            proxyResponse.ResetCapacity();
            receiveBuffer = null;
            state.Context.ResetAll();
            SendDigestConnect();
            break;
          
          case 4:
          case 5:
            socketWrapper.SetSecureFlag(true);
            proxyResponse.ResetCapacity();
            receiveBuffer = null;
            SendNtlmConnect();
            break;
          
          // Types 2 and 6, SOCKS4 (6 with a host-name fallback): no end of line and 8-byte pieces,
          // the size of a SOCKS4 reply.
          case 2:
            socketWrapper.SetPendingData(SessionBase.emptyBytes);
            socketWrapper.SetReceiveLimit(8);
            SendSocks4Request();
            break;
          
          case 6:
            socketWrapper.SetPendingData(SessionBase.emptyBytes);
            socketWrapper.SetReceiveLimit(8);
            SendSocks4Connect();
            break;
          
          // Type 3, SOCKS5: step 1 and 2-byte pieces for the method-choice reply.
          case 3:
            readOffset2 = 1;
            socketWrapper.SetPendingData(SessionBase.emptyBytes);
            socketWrapper.SetReceiveLimit(2);
            SendSocks5Greeting();
            break;
          
          default:
            break;
        }
      }
      catch (ConnectionException ex)
      {
        // A failed request records the error. In a blocking connect it also moves the state to 0,
        // which ends ChangeConnection's wait. The socket is then closed, and errors from closing
        // are dropped.
        SetError(ex);

        if (writeOffset == 1)
        {
          state.Flags = 0;
        }
        
        try
        {
          socketWrapper.ConnectCore(false, false);
        }
        catch (ConnectionException)
        {
        }
      }
    }
    
    /// <summary>
    /// Receives each piece from the wrapper. While connected, it fills a pending read or writes to
    /// the output stream, then passes the data on. Before that, it feeds the proxy exchange. Once
    /// an error is recorded, all data is ignored.
    /// </summary>
    internal void OnSocketData(byte[] data, bool lineEnd)
    {
      if (((SessionBase)this).lastError != null)
      {
        return;
      }
      
      if (state.Flags == 2)
      {
        // A read waits (pendingResponse null): the data is buffered until it completes. Otherwise
        // it goes to the output stream set by SetOutputStream, and a write failure is recorded as
        // the error.
        if (pendingResponse == null)
        {
          state.Source.SetOrAppend(data);

          // The line is complete either at an end-of-line or, when lineByteCount is positive, once lineByteCount bytes
          // are buffered. For example, with lineByteCount = 10, a 4-byte chunk followed by a 7-byte chunk
          // finishes the read with 11 bytes.
          if (lineEnd || (lineByteCount > 0 && state.Source.Length() >= lineByteCount))
          {
            if (state.Path != null)
            {
              pendingResponse = EncodingHelper.DecodeWithCharset(state.Source.ToArray(), state.Path);
            }
            else
            {
              pendingResponse = state.Source.ToText();
            }

            state.Source.ResetCapacity();
            SetAcceptData(false);
          }
        }
        else
        {
          try
          {
            if (transport != null)
            {
              transport.Write(data);
            }
          }
          catch (Exception ex)
          {
            SetError(ex);
          }
        }

        // When recordLength is positive, the data is cut into fixed-size records instead of being passed on
        // chunk by chunk.
        if (recordLength > 0)
        {
          DeliverRecords(data, lineEnd);
        }
        else
        {
          OnDataReceived(data, lineEnd);
        }
      }
      else
      {
        try
        {
          // Data arriving before the connection is reported, with no proxy. The loop waits on the
          // lock in steps of 100 until the state turns 2, then handles the data again as connected
          // data. It stops if the socket is replaced or a disconnect begins.
          if (firewallSettings == null || firewallSettings.GetFirewallType() == 0)
          {
            object socket = socketWrapper.GetSocket();
            
            while (socket == socketWrapper.GetSocket() && state.Flags != 3)
            {
              NetworkHelper.ReleaseObjectTimed(((SessionBase)this).syncObject, 100);

              if (state.Flags == 2)
              {
                OnSocketData(data, lineEnd);
                break;
              }
            }
          }
          else
          {
            // Each firewall type goes to the handler of the request OnSocketConnected sent. Any
            // ConnectionException is handled as in OnSocketConnected.
            switch (firewallSettings.GetFirewallType())
            {
              case 1:
                HandleHttpResponse(data, lineEnd);
                break;
              
              case 8:
                HandleDigestResponse(data, lineEnd);
                break;
              
              case 4:
              case 5:
                HandleNtlmResponse(data, lineEnd);
                break;
              
              case 2:
              case 6:
                HandleSocks4Response(data, lineEnd);
                break;
              
              case 3:
                HandleSocks5Response(data, lineEnd);
                break;
              
              default:
                break;
            }
          }
        }
        catch (ConnectionException ex)
        {
          SetError(ex);
          
          if (writeOffset == 1)
          {
            state.Flags = 0;
          }
          
          try
          {
            socketWrapper.ConnectCore(false, false);
          }
          catch (ConnectionException)
          {
          }
        }
      }
    }
    
    /// <summary>
    /// Called when the socket closes. It records the error and resets SSL progress. While
    /// connecting, the connect fails with the error or "Could not establish connection." Once
    /// connected or disconnecting, a disconnect is reported. The firewall is marked not connected
    /// in every case.
    /// </summary>
    internal void OnSocketClosed(ConnectionException error)
    {
      if (error != null)
      {
        SetError(error);
      }
      
      StopRecording();
      connectRetryCount = 0;

      if (state.Flags == 1)
      {
        RaiseConnected(((SessionBase)this).lastError == null ? new ConnectionException(ErrConnectionClosed, "Could not establish connection.") : ((SessionBase)this).lastError);
      }
      else if (state.Flags != 0)
      {
        RaiseDisconnected(((SessionBase)this).lastError);
      }

      if (firewallSettings != null)
      {
        firewallSettings.SetConnected(false);
      }
    }
    
    /// <summary>
    /// Errors are reported only while connected. During connect they reach the caller through the
    /// connect path instead.
    /// </summary>
    internal void OnSocketError(ConnectionException error)
    {
      if (state.Flags == 2)
      {
        ReportResult(error);
      }
    }

    /// <summary>
    /// Normally notifies only while connected. In start mode 1 it waits instead for the handshake
    /// to end (connectRetryCount 3), so OnConnected does not fire before SSL is up.
    /// </summary>
    internal void OnReadyToSend()
    {
      bool notify = state.Flags == 2;

      if (state.Size == 1)
      {
        notify = connectRetryCount == 3;
      }

      if (notify)
      {
        OnConnected();
      }
    }
    
    /// <summary>
    /// Builds the SSL handler under the lock and attaches it to the wrapper. With platform security
    /// it is a SecureChannel, otherwise a TlsConnection. With a positive timeout it waits for the
    /// handshake callbacks. If the state falls to 0, it throws the handler's own error if there is
    /// one, else 32000. It returns true in all other cases.
    /// </summary>
    private bool NegotiateSsl(int timeout)
    {
      lock (((SessionBase)this).syncObject)
      {
        try
        {
          // sslNegotiating is set for the whole negotiation, so ChangeConnection keeps waiting even after the
          // state has changed. The finally block always clears it.
          sslNegotiating = true;
          IBinaryStream handler = null;
          
          if (!IsManagedTls())
          {
            handler = new SecureChannel(base.O, base.w, GetSslCipherStrength(), GetSslProvider(), GetSslSecurityFlags(), base.i, certChainFlags, state.IsComplete);
            ((SecureChannel)handler).WriteString(state.Label);
          }
          else
          {
            handler = new TlsConnection(base.O, GetSslSecurityFlags());
            ((TlsConnection)handler).SetTargetHost(signatureAlgorithms);
            ((TlsConnection)handler).SetHostName(state.Label);
            ((TlsConnection)handler).SetAllowWeakCiphers(base.e);
            ((TlsConnection)handler).SetDhKeySize(sslSessionSize);
          }
          
          // Settings shared by both handlers. The resume session is the one kept from the last
          // handshake in state.FirstValue.
          handler.SetObserver(this);
          handler.SetLocalCertificate(sslCertificate);
          handler.SetAuthenticateClients(GetActive());
          handler.SetResumeSession(state.FirstValue);
          handler.SetSessionStore(sessionCache);
          handler.SetProtocolFlags(sslEnabledProtocols);
          // A client names the remote host to the server, and a server side uses its local host.
          handler.SetServerName(base.O ? GetRemoteHost() : GetLocalHost());
          handler.SetSessionResumable(base.i);
          handler.SetChainComplete(state.IsComplete);
          handler.SetCipherSpec(cipherSuites);
          handler.SetRenegotiationAllowed(renegotiationAllowed);
          
          socketWrapper.AttachHandler(handler);
          
          if (timeout > 0)
          {
            // Deadline in milliseconds. For example, a timeout of 20 waits until 20000 ms from
            // now, and each wait gets only the time left.
            long deadline = UtilityHelpers.CurrentUnixMillis() + timeout * 1000;
            int startState = state.Flags;

            // Stops when a handshake callback sets connectRetryCount to 3, or when the state
            // changes, such as a disconnect setting it to 0.
            while (connectRetryCount != 3 && state.Flags == startState)
            {
              WaitForMilliseconds((int)(deadline - UtilityHelpers.CurrentUnixMillis()));
            }

            if (state.Flags == 0)
            {
              if (!IsManagedTls())
              {
                SecureChannel channel = (SecureChannel)handler;
                if (channel.k() != null)
                {
                  throw channel.k();
                }
              }
              else
              {
                TlsConnection connection = (TlsConnection)handler;
                if (connection.fatalException != null)
                {
                  throw connection.fatalException;
                }
              }
              
              throw new ConnectionException(ErrConnectionClosed, "Remote host disconnected during SSL negotiation.");
            }
          }
        }
        finally
        {
           sslNegotiating = false;
        }
      }
      
      return true;
    }
    
    /// <summary>
    /// Reports that the proxy connection (if any) and the remote connection are up, then runs
    /// FinishConnect. Every successful direct or proxied path ends here.
    /// </summary>
    private void CompleteProxyConnection()
    {
      if (firewallSettings != null && firewallSettings.GetFirewallType() != 0)
      {
        RaiseStatus("Firewall connection complete.", null);
      }

      RaiseStatus("Remote host connection complete.", null);

      FinishConnect();
    }
    
    /// <summary>
    /// Finishes the connect in the SSL mode of this connection. Mode 3 is plain, mode 1 negotiates
    /// now, and mode 2 follows connectRetryCount. When done, it restores the line settings, reports
    /// the connection, re-enables receiving as the user set it and releases the lock. A failure
    /// fails the connect and closes the socket.
    /// </summary>
    private void FinishConnect()
    {
      try
      {
        // Receiving is paused so no data is handed in while SSL starts or the line settings are
        // restored.
        socketWrapper.SetReceiveEnabled(false);

        bool completed = true;

        switch (negotiationMode)
        {
          case 3:
            break;

          case 1:
            completed = NegotiateSsl(base.startTicks != 0L ? timeoutSeconds : 20);
            break;

          case 2:
            switch (connectRetryCount)
            {
              // Step 1 of start mode 2: the counter moves to 2, lines end at CRLF and receiving
              // resumes. It returns without reporting the connection; a later call with the
              // counter at 2 negotiates SSL.
              case 1:
                connectRetryCount = 2;
                socketWrapper.SetPendingData(SessionBase.crLfBytes);
                socketWrapper.SetReceiveEnabled(true);
                return;
              
              case 2:
                completed = NegotiateSsl(base.startTicks != 0L ? timeoutSeconds : 20);
                break;
              
              default:
                break;
            }
            break;
          
          default:
            break;
        }

        if (completed)
        {
          RestoreSocketSettings();
          RaiseConnected(null);
          socketWrapper.SetReceiveEnabled(guiAvailable);
          NetworkHelper.ReleaseObject(((SessionBase)this).syncObject);
        }
      }
      catch (Exception ex)
      {
        SetError(ex);
        RaiseConnected(GenerateKeyParameters());
        
        try
        {
          socketWrapper.ConnectCore(false, false);
        }
        catch (ConnectionException)
        {
        }
      }
    }
    
    /// <summary>
    /// Releases the lock, then waits in steps of 20 until the event queue is idle or an error is
    /// recorded, so a queued event has run on the master thread before the caller goes on.
    /// </summary>
    internal void WaitForEvents()
    {
      NetworkHelper.ReleaseObject(((SessionBase)this).syncObject);
      
      while (((SessionBase)this).lastError == null && !eventQueue.IsIdle())
      {
        NetworkHelper.ReleaseObjectTimed(((SessionBase)this).syncObject, 20);
      }
    }

    /// <summary>
    /// Splits received data into records of recordLength bytes. OnDataReceived is called once per
    /// record with lineEnd false.
    /// </summary>
    private void DeliverRecords(byte[] data, bool lineEnd)
    {
      recordBuffer.Append(data);

      while (recordBuffer.Length() >= recordLength)
      {
        // Whole records of recordLength bytes are handed out, and any remainder stays buffered for the next
        // chunk. For example, with recordLength = 4, a 10-byte chunk delivers two records and keeps 2 bytes.
        byte[] record = recordBuffer.GetRange(0, recordLength);
        // RemoveRange returns the shortened buffer, which replaces the old one.
        recordBuffer = recordBuffer.RemoveRange(0, recordLength);
        OnDataReceived(record, false);

        // If a handler sets recordLength to 0 or below, the leftover bytes are flushed as one block and
        // record mode stops for this chunk.
        if (recordLength <= 0)
        {
          data = recordBuffer.ToArray();
          recordBuffer.ResetCapacity();
          OnDataReceived(data, lineEnd);
          break;
        }
      }
    }
      
    /// <summary>
    /// Under the lock: disconnects at once, dropping connection errors, and then runs
    /// AbortInternal.
    /// </summary>
    public override void Abort()
    {
      lock (((SessionBase)this).syncObject)
      {
        try
        {
          ChangeConnection(false, false);
        }
        catch (ConnectionException)
        {
        }

        AbortInternal();
      }
    }

    internal void RaiseMessage(string message)
    {
      OnMessage(message);
    }
    
    /// <summary>
    /// Off the master thread, the message is queued and the caller waits until it has run.
    /// Otherwise it goes to the settings' IClientSession through uN.
    /// </summary>
    public virtual void OnMessage(string message)
    {
      if (masterThread != null && NetworkHelper.CreateWorkerThread() != masterThread)
      {
        eventQueue.QueueName(message);
        WaitForEvents();
      }
      else if (state.Reader != null)
      {
        state.Reader.uN(message);
      }
    }
    
    internal void RaiseReceive(byte[] certificate, string subject, string issuer, string status, bool[] accept)
    {
      OnReceive(certificate, subject, issuer, status, accept);
    }

    /// <summary>
    /// Decides whether to accept the server certificate. Off the master thread it is queued and
    /// waited for. Otherwise AcceptAnyServerCert accepts. Then the trusted certificate and the
    /// local certificate are checked in turn, each either as the "*" wildcard or by raw data. The
    /// result goes in accept[0], which the listener can still change.
    /// </summary>
    public virtual void OnReceive(byte[] certificate, string subject, string issuer, string status, bool[] accept)
    {
      if (masterThread != null && NetworkHelper.CreateWorkerThread() != masterThread)
      {
        eventQueue.QueueData(certificate, subject, issuer, status, accept);
        WaitForEvents();
      }
      else
      {
        CertificateRecord trusted = GetTrustedCertificate();

        CertificateRecord received = new CertificateRecord(certificate);

        if (acceptAnyServerCert)
        {
          accept[0] = true;
        }
        else
        {
          if (trusted != null)
          {
            byte[] trustedData = trusted.GetRawData();

            // An empty trusted certificate, or an accept[0] already true, leaves the decision as
            // it is.
            if (!accept[0] && trustedData.Length > 0)
            {
              if (EncodingHelper.BytesEqual(trustedData, wildcardBytes))
              {
                accept[0] = true;
              }
              else
              {
                accept[0] = EncodingHelper.CertificatesEqual(trustedData, received.GetRawData());
              }
            }
          }
        }

        if (!accept[0] && localCertificate != null)
        {
          byte[] localData = localCertificate.GetRawData();

          if (localData.Length > 0)
          {
            if (EncodingHelper.BytesEqual(localData, wildcardBytes))
            {
              accept[0] = true;
            }
            else
            {
              accept[0] = EncodingHelper.CertificatesEqual(localData, received.GetRawData());
            }
          }
        }

        // Kept as the server certificate for GetServerCertificate and for NTLM channel bindings.
        state.Children = received;

        if (state.Reader != null)
        {
          state.Reader.J(certificate, subject, issuer, status, accept);
        }
      }
    }

    /// <summary>
    /// Called when the handshake ends. On success it keeps the session for resumption. On failure
    /// it records the error and disconnects. In both cases it reports the result and sets
    /// connectRetryCount to 3, which ends NegotiateSsl's wait. Off the master thread the event is
    /// queued and waited for.
    /// </summary>
    internal void OnSslHandshake(ConnectionException error)
    { 
      if (masterThread != null && NetworkHelper.CreateWorkerThread() != masterThread)
      {
        eventQueue.QueueFinish(error);
        WaitForEvents();
      }
      else
      {
        if (error == null)
        {
          RaiseStatus("SSL handshake complete.", ((SessionBase)this).lastError);

          if (socketWrapper.GetHandler() != null)
          {
            object session = socketWrapper.GetHandler().GetResumeSession();

            // A new session replaces the stored one in state.SecondValue, and the old one is
            // disposed first. An unchanged session is kept as it is, so it is not disposed while
            // still in use.
            if (session != null && !ConnectionFacade5.ValuesEqual<object, object>(session, state.FirstValue, 833, 792))
            {
              if (state.SecondValue is IDisposable)
              {
                ((IDisposable)state.SecondValue).Dispose();
              }

              state.SecondValue = session;
            }

            state.FirstValue = session;
          }
        }
        else
        {
          SetError(error);
          RaiseStatus("SSL connection broken.", ((SessionBase)this).lastError);
          
          try
          {
            ChangeConnection(false, false);
          }
          catch (ConnectionException)
          {
          }
        }
        
        // After success, the connection is reported only when already connected; an error is
        // always reported.
        if (state.Flags == 2 || error != null)
        {
          RaiseConnected(error);
        }
        
        connectRetryCount = 3;
      }
    }
    
    internal void ResetRetry()
    {
      connectRetryCount = 0;
    }
    
    /// <summary>
    /// SSL status from the handler. Off the master thread it is queued and waited for; otherwise it
    /// is reported directly and finished by CompleteSslStatus.
    /// </summary>
    internal void OnSslStatus(ConnectionException error, object session, object context)
    {
      if (masterThread != null && NetworkHelper.CreateWorkerThread() != masterThread)
      {
        eventQueue.QueueCall(error, session, context);
        WaitForEvents();
      }
      else
      {
        if (error != null)
        {
          SetError(error);
          RaiseStatus("SSL connection broken.", ((SessionBase)this).lastError);
        }
        else
        {
          RaiseStatus("SSL handshake complete.", ((SessionBase)this).lastError);
        }
        
        CompleteSslStatus(error, session, context, false);
      }
    }
    
    /// <summary>
    /// Same as OnSslStatus but always runs on the calling thread, without queueing.
    /// </summary>
    internal void OnSslStatusDirect(ConnectionException error, object session, object context)
    {
      if (error != null)
      {
        SetError(error);
        RaiseStatus("SSL connection broken.", ((SessionBase)this).lastError);
      }
      else
      {
        RaiseStatus("SSL handshake complete.", ((SessionBase)this).lastError);
      }
      
      CompleteSslStatus(error, session, context, true);
    }
    
    /// <summary>
    /// With no recorded error, the wrapper is marked connected and started; otherwise the
    /// connection is closed at once. The result is reported and connectRetryCount becomes 3.
    /// </summary>
    internal void CompleteSslStatus(ConnectionException error, object session, object context, bool direct)
    {
      if (((SessionBase)this).lastError == null)
      {
        socketWrapper.SetConnected(true);
        socketWrapper.OnStart();
      }
      else
      {
        try
        {
          ChangeConnection(false, false);
        }
        catch (ConnectionException)
        {
        }
      }
      
      if (state.Flags == 2 || error != null)
      {
        RaiseConnected(error);
      }
      
      connectRetryCount = 3;
    }
    
    /// <summary>
    /// Status events are queued off the master thread only when the
    /// hf13FireConnectionStatusFromMainThread flag (base.p) is set. Otherwise they fire on the
    /// calling thread with code 0 and "OK", or with the error's code and description.
    /// </summary>
    public void RaiseStatus(string message, ConnectionException error)
    {
      if (base.p && masterThread != null && NetworkHelper.CreateWorkerThread() != masterThread)
      {
        eventQueue.QueueEnd(message, error);
        WaitForEvents();
      }
      else if (error == null)
      {
        OnMessageReceived(message, 0, "OK", "");
      }
      else
      {
        OnMessageReceived(message, error.ReadErrorCode(), error.Describe(), "");
      }
    }
    
    /// <summary>
    /// Reports the connect result. Off the master thread it is queued and waited for. Otherwise it
    /// sets the state (2 on success, 0 on error), which is what ChangeConnection's wait looks for,
    /// and marks the firewall. With a proxy, success also calls OnConnected.
    /// </summary>
    public void RaiseConnected(ConnectionException error)
    {
      if (masterThread != null && NetworkHelper.CreateWorkerThread() != masterThread)
      {
        eventQueue.QueueError(error);
        WaitForEvents();
      }
      else
      {
        state.Flags = error == null ? 2 : 0;

        if (firewallSettings != null)
        {
          firewallSettings.SetConnected(state.Flags == 2);
        }

        if (error != null)
        {
          OnError(error.ReadErrorCode(), error.Describe());
        }
        else
        {
          OnError(0, "OK");
          
          if (firewallSettings != null && firewallSettings.GetFirewallType() != 0)
          {
            OnConnected();
          }
        }
      }
    }
    
    /// <summary>
    /// Reports a disconnect. Off the master thread it is queued and waited for; otherwise it resets
    /// SSL progress, sets the state to 0, marks the firewall, sends a status and calls OnClosed.
    /// </summary>
    public void RaiseDisconnected(ConnectionException error)
    {
      if (masterThread != null && NetworkHelper.CreateWorkerThread() != masterThread)
      {
        eventQueue.QueueAbort(error);
        WaitForEvents();
      }
      else
      {
        connectRetryCount = 0;
        state.Flags = 0;

        if (firewallSettings != null)
        {
          firewallSettings.SetConnected(false);
        }
        
        RaiseStatus("Remote host disconnected.", error);

        if (error != null)
        {
          OnClosed(error.ReadErrorCode(), error.Describe());
        }
        else
        {
          OnClosed(0, "OK");
        }
      }
    }
    
    /// <summary>
    /// The On* methods below forward to headerParser, when one is set, under its own method names.
    /// </summary>
    public virtual void OnError(int code, string description)
    {
      if (headerParser != null)
      {
        headerParser.NotifyStarted(code, description);
      }
    }

    public virtual void OnMessageReceived(string message, int code, string description, string detail)
    {
      if (headerParser != null)
      {
        headerParser.NotifyRecordChanged(message, code, description);
      }
    }
    
    public virtual void OnDataReceived(byte[] data, bool lineEnd)
    {
      if (headerParser != null)
      {
        headerParser.NotifyDataReceived(data, lineEnd);
      }
    }

    public virtual void OnBlockReceived(int code, byte[] data)
    { }

    public override void OnResult(int code, string message)
    {
      if (headerParser != null)
      {
        headerParser.NotifyWarning(code, message);
      }
    }

    public virtual void OnConnected()
    {
      if (headerParser != null)
      {
        headerParser.NotifyFinished();
      }
    }
    
    public virtual void OnClosed(int code, string description)
    {
      if (headerParser != null)
      {
        headerParser.NotifyMessage(code, description);
      }
    }

    /// <summary>
    /// Builds the proxy reply message tables. Index 0 of each is empty and is never used as a
    /// message, since success codes are handled before the lookup.
    /// </summary>
    static ProxyClient()
    {
      socks5Errors = new string[]{"",
"General SOCKS server failure.",
"Connection not allowed by ruleset.",
"Network unreachable.",
"Host unreachable.",
"Connection refused.",
"TTL expired.",
"Command not supported.",
"Address type not supported."};
      
      socks4Errors = new string[]{"",
"Request rejected or failed.",
"Request rejected because SOCKS server cannot connect to identd on the client.",
"Request rejected because the client program and identd report different user-ids."};
    }
      /// <summary>
      /// The IClientSession members route into OnReceive and OnMessage, so calls made through the
      /// interface take the same thread handling as direct calls.
      /// </summary>
      void IClientSession.J(byte[] certificate, string subject, string issuer, string status, bool[] accept) { OnReceive(certificate, subject, issuer, status, accept); }
      void IClientSession.uN(string message) { OnMessage(message); }
  }
}
