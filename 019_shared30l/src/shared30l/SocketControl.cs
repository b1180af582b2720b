using System;
using System.IO;
using System.Net.Sockets;

namespace shared30l
{
	internal class SocketControl : ExpectSession, IFrameCursor, ISinkHandler {

		public const int ErrorRemotePort = 100;
		public const int ErrorRemoteHost = 101;
		public const int ErrorSocketOption = 102;
		public const int ErrorAlreadyConnected = 104;
		public const int ErrorLocalPortChange = 106;
		public const int ErrorLocalHostChange = 107;
		public const int ErrorInvalidValue = 109;
		public const int ErrorInvalidState = 112;
		public const int ErrorNotSupported2 = 113;
		public const int ErrorSocketFailure = 116;
		public const int ErrorDataTransfer = 117;
		public const int ErrorBufferSize = 135;
		public const int ErrorTimeout = 143;
		public const int ErrorActionNotAllowed = 211;
		public const int ErrorConnectedAction = 212;
		public const int ErrorCertPrivateKey = 223;
		public const int ErrorCertGeneral = 276;
		public const int ErrorCertX509 = 281;
		public const int ErrorCertInvalid = 282;
		public const int ErrorIgnored = 1000;
		public const int ErrorAlreadyConnecting = 1105;
		public const int ErrorNotConnected = 1117;
		public const int ErrorConnectionBusy = 1118;
		public const int ErrorOperationFailed = 1120;
		public const int ErrorSecureProtocol = 13001;
		public const int ErrorSecureHandshake = 13003;
		public const int ErrorConnectionClosed = 32000;
		public const int ErrorFirewall = 118;
		public const int FirewallNone = 0;
		public const int FirewallAuthenticating = 1;
		public const int FirewallConnecting = 2;
		public const int FirewallNegotiating = 3;
		public const int FirewallRequesting = 4;
		public const int FirewallReplying = 5;
		public const int FirewallEstablished = 6;
		public const int FirewallClosing = 7;

		private const byte AddressTypeIPv4 = 1;

		private const byte AddressTypeDomain = 3;

		private const int StateDisconnected = 0;

		private const int StateConnecting = 1;

		private const int StateConnected = 2;

		private const int StateDisconnecting = 3;

		private const int Socks5Idle = 0;

		private const int Socks5MethodSelection = 1;

		private const int Socks5Authentication = 2;

		private const int Socks5Request = 3;

		private const int Socks5Reply = 4;

		private const int AuthProxyIdle = 0;

		private const int AuthProxyChallenge = 1;

		private const int AuthProxyHeaders = 2;

		private const int AuthProxyBody = 3;

		private const int AuthProxyResponse = 4;

		private const int AuthProxyEstablished = 5;

		private const int ConnectModeWait = 1;

		private const int ConnectModeAsync = 2;

		private const int Socks4Granted = 90;

		public const int ProxyTypeNone = 0;

		public const int ProxyTypeHttp = 1;

		public const int ProxyTypeSocks4 = 2;

		public const int ProxyTypeSocks5 = 3;

		private static string httpVersion;

		private static string[] socks5ReplyMessages;

		private static string[] socks4ReplyMessages;

		private bool singleLineMode;

		private static byte[] acceptAllBytes;

		public SocketControl(object eventTarget, object config)
			: this(eventTarget, (Socket)null, config)
		{
		}

		private int connectionState = 0;

		private int firewallStep = 0;

		private int connectMode = 0;

		private bool receiveEnabled = true;

		private byte[] lineTerminator = CryptoProviderBase.emptyBytes;

		private int maxLineLength = 2048;

		private int remotePort = 0;

		private string remoteHost = CryptoProviderBase.emptyString;

		protected internal int localPort = 0;

		protected internal string localHost = "";

		private string boundAddress = "";

		protected internal TcpConnection transport = null;

		protected internal string proxyAddress = CryptoProviderBase.emptyString;

		private NtlmAuthenticator ntlmAuthenticator = null;

		protected internal bool useSystemSspi = false;

		private string kerberosSpn = CryptoProviderBase.emptyString;

		protected internal FirewallSettings firewall = new FirewallSettings();

		private byte[] firewallData = CryptoProviderBase.emptyBytes;

		private ByteBuffer lineBuffer = new ByteBuffer();

		private ByteBuffer proxyResponseBuffer = new ByteBuffer();

		private int contentLength = 0;

		private int bodyBytesRead = 0;

		private byte[] proxyStatusLine = CryptoProviderBase.emptyBytes;

		private bool firewallListener = false;

		private DeferredCall deferredCalls = null;

		private bool fireStatusFromMainThread = false;

		private ByteStream inputFilter = null;

		protected internal bool closeStreamAfterTransfer = true;

		private bool eventsEnabled = true;

		private bool sendingFile = false;

		private int fileBytesSent = 0;

		private CryptoHelpers cryptoHelpers = new CryptoHelpers();

		private nsoftware.Sys.Internal.Public.SecHandle credentialsHandle = null;

		private Certificate serverCertificate = null;

		internal string sslCipherSuites = "*";

		internal int sslEnabledProtocols = 255;

		internal int sslCipherStrength = 40;

		internal int sslSecurityFlags = 0;

		internal int certChainFlags = 0;

		private object sslSessionData = null;

		private ResultCache sslSessionCache = null;

		public string sslProvider = "*";

		private Certificate clientCertificate = null;

		protected internal Certificate sslCertificate = null;

		protected internal int sslHandshakeState = 0;

		private int sslStartMode = 3;

		protected internal int restartModeValue = 3;

		private bool sslClientMode = true;

		private bool useDefaultCredentials = false;

		private bool reuseSslSession = false;

		private bool acceptAnyServerCert = false;

		private ISinkHandler sinkHandler = null;

		protected internal string responseText = CryptoProviderBase.emptyString;

		private IStatePusher statePusher = null;

		protected internal bool hasEventSink = false;

		public SocketControl(object eventTarget, Socket socket, object config) : base(config)
		{
			this.SetEventTargets(eventTarget);
			if(hasEventSink)
			{
				sslStartMode = 0;
			}
			deferredCalls = new DeferredCall(this);
			transport = new SocketForwarder(this, socket, config);
			if(socket != null)
			{
				remoteHost = NetworkHelper.GetRemoteAddress(socket);
				remotePort = NetworkHelper.GetRemotePort(socket);
			}
		}

		public virtual void SetEventTargets(object eventTarget)
		{
			if(eventTarget is IStatePusher)
			{
				statePusher = (IStatePusher)eventTarget;
			}
			if (eventTarget is ISinkHandler)
			{
				sinkHandler = (ISinkHandler)eventTarget;
			}
			hasEventSink = eventTarget is ISinkHandler;
		}

		public override void DisposeCore(bool disposing)
		{
			if(disposing && !disposed)
			{
				ReleaseCredentials();
				try
				{
					ChangeState(false, false);
				}
				catch(Exception)
				{
				}
			}
			base.DisposeCore(disposing);
		}

		public void SetEventsEnabled(bool enabled)
		{
			eventsEnabled = enabled;
		}

		public bool GetUseMasterThread()
		{
			bool result = eventsEnabled;
			return result;
		}

		protected internal override string ConfigureFromQuery(KeyValueSetting setting)
		{
			if(setting.MatchesKey("Domain"))
			{
				if(setting.IsKeyOnly())
				{
					return proxyAddress;
				}
				proxyAddress = setting.GetRawValue();
			}
			else if(setting.MatchesKey("LocalHost"))
			{
				if(setting.IsKeyOnly())
				{
					return GetLocalHost();
				}
				SetLocalHost(setting.GetValue());
			}
			else if(setting.MatchesKey("LocalPort"))
			{
				if(setting.IsKeyOnly())
				{
					return (CryptoProviderBase.emptyString + GetLocalPort());
				}
				SetLocalPort(setting.ParseInt());
			}
			else if(setting.MatchesKey("FirewallData"))
			{
				if(setting.IsKeyOnly())
				{
					return ArraySlicer.ry(GetFirewallData());
				}
				SetFirewallData(ArraySlicer.rU(setting.GetRawValue()));
			}
			else if(setting.MatchesKey("FirewallListener"))
			{
				if(setting.IsKeyOnly())
				{
					return (CryptoProviderBase.emptyString + Finish());
				}
				SetInteractive(setting.ParseBool());
			}
			else if(setting.MatchesKey("SingleLineMode"))
			{
				if(setting.IsKeyOnly())
				{
					return "" + GetUseCustomEventQueue();
				}
				SetSingleLineMode(setting.ParseBool());
			}
			else if(setting.MatchesKey("TcpNoDelay"))
			{
				if(setting.IsKeyOnly())
				{
					return (CryptoProviderBase.emptyString + GetTcpNoDelay());
				}
				SetTcpNoDelay(setting.ParseBool());
			}
			else if(setting.MatchesKey("InBufferSize"))
			{
				if(setting.IsKeyOnly())
				{
					return (CryptoProviderBase.emptyString + GetInBufferSize());
				}
				SetInBufferSize(setting.ParseInt());
			}
			else if(setting.MatchesKey("OutBufferSize"))
			{
				if(setting.IsKeyOnly())
				{
					return (CryptoProviderBase.emptyString + GetOutBufferSize());
				}
				SetOutBufferSize(setting.ParseInt());
			}
			else if(setting.MatchesKey("MaxLineLength"))
			{
				if(setting.IsKeyOnly())
				{
					return (CryptoProviderBase.emptyString + GetMaxLineLength());
				}
				SetMaxLineLength(setting.ParseInt());
			}
			else if(setting.MatchesKey("UseHTTPPolicyFileMethod"))
			{
				if(setting.IsKeyOnly())
				{
					return (CryptoProviderBase.emptyString + GetSocketOptionA());
				}
				SetSocketOptionA(setting.ParseBool());
			}
			else if(setting.MatchesKey("hf13FireConnectionStatusFromMainThread"))
			{
				if(setting.IsKeyOnly())
				{
					return (CryptoProviderBase.emptyString + fireStatusFromMainThread);
				}
				fireStatusFromMainThread = setting.ParseBool();
			}
			else if(setting.MatchesKey("HF12FireFromMasterThread"))
			{
				if(setting.IsKeyOnly())
				{
					return (CryptoProviderBase.emptyString + base.GetUseMasterThread());
				}
				SetUseMasterThread(setting.ParseBool());
			}
			else if(setting.MatchesKey("UseIPv6"))
			{
				if(setting.IsKeyOnly())
				{
					return (CryptoProviderBase.emptyString + PopMasterThread());
				}
				SetUseIPv6(setting.ParseBool());
			}
			else if(setting.MatchesKey("IgnoreResetErrors"))
			{
				if(setting.IsKeyOnly())
				{
					return CryptoProviderBase.emptyString + transport.GetKeepConnection().ToString();
				}
				transport.SetKeepConnection(setting.ParseBool());
			}
			else if(setting.MatchesKey("MustUseThreadPool"))
			{
				if(setting.IsKeyOnly())
				{
					return CryptoProviderBase.emptyString + transport.isListening.ToString();
				}
				transport.isListening = setting.ParseBool();
			}
			else if(setting.MatchesKey("Blocking"))
			{
				if(setting.IsKeyOnly())
				{
					return CryptoProviderBase.emptyString + transport.IsBlocking().ToString();
				}
				transport.SetBlocking(setting.ParseBool());
			}
			else if(setting.MatchesKey("ForceDisconnectOnSSLExpiredContext"))
			{
				if(setting.IsKeyOnly())
				{
					return (CryptoProviderBase.emptyString + AttachCurrentThread());
				}
				SetTransportOption(setting.ParseBool());
			}
			else if(setting.MatchesKey("CertChainFlags"))
			{
				if(setting.IsKeyOnly())
				{
					return (CryptoProviderBase.emptyString + certChainFlags);
				}
				certChainFlags = setting.ParseInt();
			}
			else if(setting.MatchesKey("GracefullyShutDownSSL"))
			{
				if(setting.IsKeyOnly())
				{
					return (CryptoProviderBase.emptyString + transport.IsSending());
				}
				transport.SetSending(setting.ParseBool());
			}
			else if(setting.MatchesKey("SSLEnabledCipherSuites"))
			{
				if(setting.IsKeyOnly())
				{
					return GetSslCipherSuites();
				}
				SetSslCipherSuites(setting.GetRawValue());
			}
			else if(setting.MatchesKey("ReuseSSLSession"))
			{
				if(setting.IsKeyOnly())
				{
					return (CryptoProviderBase.emptyString + GetReuseSslSession());
				}
				SetReuseSslSession(setting.ParseBool());
			}
			else if(setting.MatchesKey("SSLProvider"))
			{
				if(setting.IsKeyOnly())
				{
					return (CryptoProviderBase.emptyString + Current());
				}
				Seek(setting.GetValue());
			}
			else if(setting.MatchesKey("SSLCipherStrength"))
			{
				if(setting.IsKeyOnly())
				{
					return (CryptoProviderBase.emptyString + GetOffset());
				}
				SetOffset(setting.ParseInt());
			}
			else if(setting.MatchesKey("SSLEnabledProtocols"))
			{
				if(setting.IsKeyOnly())
				{
					return (CryptoProviderBase.emptyString + GetLength());
				}
				SetLength(setting.ParseInt());
			}
			else if(setting.MatchesKey("SSLSecurityFlags"))
			{
				if(setting.IsKeyOnly())
				{
					return (CryptoProviderBase.emptyString + GetPosition());
				}
				SetPosition(setting.ParseInt());
			}
			else if(setting.MatchesKey("SSLClientMode"))
			{
				if(setting.IsKeyOnly())
				{
					return (CryptoProviderBase.emptyString + IsOpen());
				}
				SetSslClientMode(setting.ParseBool());
			}
			else if(setting.MatchesKey("UseDefaultCredentials"))
			{
				if(setting.IsKeyOnly())
				{
					return (CryptoProviderBase.emptyString + IsClosed());
				}
				SetUseDefaultCredentials(setting.ParseBool());
			}
			else if(setting.MatchesKey("AcceptAnyServerCert"))
			{
				if(setting.IsKeyOnly())
				{
					return (CryptoProviderBase.emptyString + GetAcceptAnyServerCert());
				}
				SetAcceptAnyServerCert(setting.ParseBool());
			}
			else if(setting.MatchesKey("FirewallAutoDetect"))
			{
				if(firewall == null) firewall = new FirewallSettings();
				if(setting.IsKeyOnly())
				{
					return CryptoProviderBase.emptyString + firewall.GetAutoDetect().ToString();
				}
				firewall.SetAutoDetect(setting.ParseBool());
			}
			else if(setting.MatchesKey("FirewallType"))
			{
				if(firewall == null) firewall = new FirewallSettings();
				if(setting.IsKeyOnly())
				{
					return CryptoProviderBase.emptyString + firewall.GetProxyType().ToString();
				}
				firewall.SetProxyType(setting.ParseInt());
			}
			else if(setting.MatchesKey("FirewallHost"))
			{
				if(firewall == null) firewall = new FirewallSettings();
				if(setting.IsKeyOnly())
				{
					return firewall.GetHost();
				}
				firewall.SetHost(setting.GetValue());
			}
			else if(setting.MatchesKey("FirewallPort"))
			{
				if(firewall == null) firewall = new FirewallSettings();
				if(setting.IsKeyOnly())
				{
					return (CryptoProviderBase.emptyString + firewall.GetPort());
				}
				firewall.SetPort(setting.ParseInt());
			}
			else if(setting.MatchesKey("FirewallUser"))
			{
				if(firewall == null) firewall = new FirewallSettings();
				if(setting.IsKeyOnly())
				{
					return firewall.GetUser();
				}
				firewall.SetUser(setting.GetValue());
			}
			else if(setting.MatchesKey("FirewallPassword"))
			{
				if(firewall == null) firewall = new FirewallSettings();
				if(setting.IsKeyOnly())
				{
					return firewall.GetPassword();
				}
				firewall.SetPassword(setting.GetValue());
			}
			else if(setting.MatchesKey("FirewallAuthorization"))
			{
				if(firewall == null) firewall = new FirewallSettings();
				if(setting.IsKeyOnly())
				{
					return firewall.GetAuthorization();
				}
				firewall.SetAuthorization(setting.GetValue());
			}
			else if(setting.MatchesKey("CloseStreamAfterTransfer"))
			{
				if(setting.IsKeyOnly())
				{
					return (CryptoProviderBase.emptyString + closeStreamAfterTransfer);
				}
				closeStreamAfterTransfer = setting.ParseBool();
			}
			else if(setting.MatchesKey("UseSystemSSPI"))
			{
				if(setting.IsKeyOnly())
				{
					return (CryptoProviderBase.emptyString + useSystemSspi);
				}
				useSystemSspi = setting.ParseBool();
			}
			else if(setting.MatchesKey("KerberosSPN"))
			{
				if(setting.IsKeyOnly())
				{
					return kerberosSpn;
				}
				kerberosSpn = setting.GetValue();
			}
			else
			{
				return base.ConfigureFromQuery(setting);
			}
			return CryptoProviderBase.emptyString;
		}

		internal void SetBlockingMode(bool blocking)
		{
			transport.SetBlocking(blocking);
		}

		internal bool GetSynchronizeEvents()
		{
			bool result = transport.IsBlocking();
			return result;
		}

		internal bool AttachCurrentThread()
		{
			bool result = transport.IsFlushRequested();
			return result;
		}

		internal void SetTransportOption(bool enabled)
		{
			transport.SetFlushRequested(enabled);
		}

		internal object GetMasterThread()
		{
			object result = sslSessionData;
			return result;
		}

		internal void SetSessionData(object data)
		{
			sslSessionData = data;
		}

		public void SetUseIPv6(bool useIPv6)
		{
			transport.SetUseIPv6(useIPv6);
		}

		public bool PopMasterThread()
		{
			bool result = transport.GetUseIPv6();
			return result;
		}

		internal void GetAbsoluteTimeout()
		{
			base.PopMasterThread();
			if(MasterThread == null)
			{
				deferredCalls.RunPending();
			}
		}

		internal override void WaitFor(int timeout)
		{
			try
			{
				base.WaitFor(timeout);
			}
			finally
			{
				if(NetworkHelper.CurrentThread() == MasterThread)
				{
					lock(syncObject)
					{
						transport.ProcessPendingData();
					}
					deferredCalls.RunPending();
					ThrowPendingErrors();
				}
			}
		}

		public bool GetRecordFile()
		{
			bool result = closeStreamAfterTransfer;
			return result;
		}

		public void SetCloseStreamAfterTransfer(bool close)
		{
			closeStreamAfterTransfer = close;
		}

		public bool GetUseCustomEventQueue()
		{
			bool result = singleLineMode;
			return result;
		}

		public void SetSingleLineMode(bool enabled)
		{
			lock(syncObject)
			{
				singleLineMode = enabled;
				if(enabled && eventsEnabled)
				{
					SetUseBlocking(false);
				}
				if(connectionState == 2)
				{
					transport.SetFlushOnWrite(enabled);
				}
			}
		}

		public void SetInteractive(bool listener)
		{
			lock(syncObject)
			{
				if(connectionState == 0 || connectionState == 3)
				{
					firewallListener = listener;
				}
				else
				{
					throw new ServiceException(ErrorActionNotAllowed, "Action impossible in control's present state.");
				}
			}
		}

		public bool Finish()
		{
			bool result = firewallListener;
			return result;
		}

		public string RaiseInterrupt()
		{
			string result = kerberosSpn;
			return result;
		}

		public bool GetReuseSslSession()
		{
			bool result = reuseSslSession;
			return result;
		}

		public void SetReuseSslSession(bool reuse)
		{
			reuseSslSession = reuse;
		}

		public void SetSslRestartMode(int mode)
		{
			lock(syncObject)
			{
				if(connectionState == 1 || connectionState == 2)
				{
					throw new ServiceException(ErrorConnectedAction, "Action impossible while connected.");
				}
				sslStartMode = mode;
			}
		}

		public int WaitRemaining()
		{
			int result = sslStartMode;
			return result;
		}

		internal virtual void UpdateRestartMode()
		{
			restartModeValue = ((sslStartMode == 0) ? 1 : sslStartMode);
		}

		public bool IsOpen()
		{
			bool result = sslClientMode;
			return result;
		}

		public void SetSslClientMode(bool clientMode)
		{
			sslClientMode = clientMode;
		}

		public bool IsClosed()
		{
			bool result = useDefaultCredentials;
			return result;
		}

		public void SetUseDefaultCredentials(bool useDefault)
		{
			useDefaultCredentials = useDefault;
		}

		public bool StartRecording()
		{
			bool result = !CryptoProviderBase.usePlatformSecurity;
			return result;
		}

		public void StopRecording()
		{
			StartSslDefault();
		}

		internal void ResetHandshake()
		{
			transport.WaitForHandlerRelease();
			sslHandshakeState = 0;
		}

		internal void StartSslDefault()
		{
			StartSsl(((StartTime != 0) ? Attempts : 20));
		}

		internal void StartSsl(int timeout)
		{
			lock(syncObject)
			{
				if(!IsConnected())
				{
					throw new ServiceException(ErrorActionNotAllowed, "StartSSL can only be invoked while the control is connected.");
				}
				try
				{
					NegotiateSsl(timeout);
				}
				catch(ServiceException error)
				{
					try
					{
						ChangeState(false, false);
					}
					catch(ServiceException)
					{
					}
					throw error;
				}
			}
		}

		public void SetClientCertificate(Certificate certificate)
		{
			clientCertificate = certificate;
		}

		public Certificate GetClientCertificate()
		{
			Certificate result = clientCertificate;
			return result;
		}

		public Certificate GetTarget()
		{
			Certificate result = sslCertificate;
			return result;
		}

		public void SetTarget(Certificate certificate)
		{
			if(certificate != null)
			{
				if(!certificate.HasStoredData())
				{
					throw new ServiceException(ErrorCertPrivateKey, "SSLCert must have a private key.");
				}
				if(CryptoProviderBase.usePlatformSecurity)
				{
					if(OtherPrimeInfosSequence.ComparePointers(certificate.GetStoreHandle(), IntPtr.Zero, 35, 37))
					{
						throw new ServiceException(ErrorCertX509, "SSLCert must have an X509 certificate.");
					}
				}
			}
			sslCertificate = certificate;
		}

		public void Seek(string provider)
		{
			lock(syncObject)
			{
				sslProvider = ArraySlicer.m(provider);
			}
		}

		public string Current()
		{
			string result;
			if(StringChecks.p(sslProvider, "*", 729, 698))
			{
				result = "Microsoft Unified Security Protocol Provider";
			}
			else
			{
				result = sslProvider;
			}
			return result;
		}

		public void SetAcceptAnyServerCert(bool accept)
		{
			acceptAnyServerCert = accept;
		}

		public bool GetAcceptAnyServerCert()
		{
			bool result = acceptAnyServerCert;
			return result;
		}

		public virtual void SetReady(bool ready)
		{
		}

		public virtual bool IsLocked()
		{
			bool result;
			result = false;
			return result;
		}

		public Certificate GetServerCertificate()
		{
			Certificate result = serverCertificate;
			return result;
		}

		public void SetOffset(int strength)
		{
			sslCipherStrength = strength;
		}

		public int GetOffset()
		{
			int result = sslCipherStrength;
			return result;
		}

		public string GetSslCipherSuites()
		{
			string result = sslCipherSuites;
			return result;
		}

		public void SetSslCipherSuites(string suites)
		{
			sslCipherSuites = suites;
		}

		public void SetLength(int protocols)
		{
			sslEnabledProtocols = protocols;
		}

		public int GetLength()
		{
			int result = sslEnabledProtocols;
			return result;
		}

		public void SetPosition(int flags)
		{
			sslSecurityFlags = flags;
		}

		public int GetPosition()
		{
			int result = sslSecurityFlags;
			return result;
		}

		internal void SetSslSession(ResultCache cache)
		{
			sslSessionCache = cache;
		}

		internal void ReleaseCredentials()
		{
			if(credentialsHandle != null)
			{
				RssScriptContext.FreeCredentials(credentialsHandle, 759, 707);
				credentialsHandle = null;
			}
		}

		public virtual void SetSocket(Socket socket)
		{
			lock (syncObject)
			{
				if (connectionState != 0)
				{
					throw new ServiceException(ErrorActionNotAllowed, "Action impossible in control's present state.");
				}
				transport.ReplaceSocket(socket);
			}
		}

		public void Connect(string host, int port)
		{
			SetRemoteHost(host);
			SetRemotePort(port);
			SetConnectionActive(true);
		}

		public void Disconnect()
		{
			SetConnectionActive(false);
		}

		public string ReceiveString()
		{
			string result;
			lock(syncObject)
			{
				if (connectionState != 2)
				{
					throw new ServiceException(ErrorNotConnected, "Action impossible while not connected.");
				}
				ClearPending();
				try
				{
					result = ReceiveLine();
				}
				finally
				{
					StartTime = 0;
					if(SynchronizeEvents)
					{
						GetAbsoluteTimeout();
					}
				}
			}
			return result;
		}

		internal string ReceiveLine()
		{
			string result;
			if(connectionState != 2)
			{
				throw new ServiceException(ErrorNotConnected, "Action impossible while not connected.");
			}
			responseText = null;
			lineBuffer.Reset();
			lineBuffer.WithEncoding(settings.l());
			SetUseBlocking(true);
			while(true)
			{
				if (!IsConnected())
				{
					throw ((lastError == null) ? new ServiceException(ErrorConnectionClosed, "Connection closed.") : lastError);
				}
				base.WaitRemaining();
				if(responseText != null)
				{
					break;
				}
			}
			result = responseText;
			return result;
		}

		public void Send(byte[] data)
		{
			SendBytes(data);
		}

		public void SendString(string text)
		{
			SendBytes(settings.U(CryptoParameters.ConcatStrings(text, CryptoProviderBase.newLine, 83, 76)));
		}

		public virtual FirewallSettings GetFirewall()
		{
			FirewallSettings result = firewall;
			return result;
		}

		public virtual void SetFirewall(FirewallSettings settingsValue)
		{
			lock (syncObject)
			{
				if (connectionState == 0 || connectionState == 3)
				{
					if (settingsValue != null)
					{
						try
						{
							firewall = (FirewallSettings)(settingsValue.Clone());
						}
						catch (Exception)
						{
							firewall = settingsValue;
						}
						firewall.SetConnected(false);
					}
					else
					{
						firewall = null;
					}
				}
				else
				{
					throw new ServiceException(ErrorActionNotAllowed, "Action impossible in control's present state.");
				}
			}
		}

		public byte[] GetFirewallData()
		{
			byte[] result = firewallData;
			return result;
		}

		public void SetFirewallDataRange(byte[] data, int offset, int count)
		{
			lock (syncObject)
			{
				if (connectionState == 0 || connectionState == 3)
				{
					if (data == null)
					{
						firewallData = CryptoProviderBase.emptyBytes;
					}
					else
					{
						firewallData = new byte[count];
						BufferCopier.c(data, offset, firewallData, 0, count);
					}
				}
				else
				{
					throw new ServiceException(ErrorActionNotAllowed, "Action impossible in control's present state.");
				}
			}
		}

		public void SetFirewallData(byte[] data)
		{
			SetFirewallDataRange(data, 0, ((data == null) ? 0 : data.Length));
		}

		public virtual void SetLocalHost(string host)
		{
			lock (syncObject)
			{
				if (connectionState == 0 || connectionState == 3)
				{
					localHost = host;
					transport.SetLocalHost(ArraySlicer.m(host));
				}
				else
				{
					string message = "Cannot change the LocalHost at this time. A connection is in progress.";
					throw new ServiceException(ErrorLocalHostChange, message);
				}
			}
		}

		public virtual string GetLocalHost()
		{
			string result;
			lock (syncObject)
			{
				result = ((connectionState == 2 && StringChecks.e(localHost, 121, 26) > 0) ? localHost : transport.GetLocalHost());
			}
			return result;
		}

		public virtual void SetLocalPort(int port)
		{
			lock (syncObject)
			{
				if (connectionState == 0 || connectionState == 3)
				{
					transport.SetLocalPort(port);
				}
				else
				{
					string message = "Cannot change the LocalPort at this time. A connection is in progress.";
					throw new ServiceException(ErrorLocalPortChange, message);
				}
			}
		}

		public virtual int GetLocalPort()
		{
			int result;
			lock (syncObject)
			{
				result = ((connectionState == 2 && localPort != 0) ? localPort : transport.GetLocalPort());
			}
			return result;
		}

		public void SetRemoteHost(string host)
		{
			lock (syncObject)
			{
				if (connectionState == 0 || connectionState == 3)
				{
					remoteHost = ArraySlicer.m(host);
				}
				else
				{
					string message = "Cannot change the RemoteHost at this time. A connection is in progress.";
					throw new ServiceException(ErrorRemoteHost, message);
				}
			}
		}

		public string GetRemoteHost()
		{
			string result = remoteHost;
			return result;
		}

		public void SetRemotePort(int port)
		{
			lock (syncObject)
			{
				if (connectionState == 0 || connectionState == 3)
				{
					remotePort = port;
				}
				else
				{
					string message = "Cannot change the RemotePort at this time. A connection is in progress.";
					throw new ServiceException(ErrorRemotePort, message);
				}
			}
		}

		public int GetRemotePort()
		{
			int result = remotePort;
			return result;
		}

		internal void ClearPending()
		{
			base.Finish();
			sslHandshakeState = 0;
		}

		///<summary>Opens or closes the connection with a remote host.  When set to true, a connection with a remote host will be made.  When set to false, an existing connection will be closed.</summary>
		public void SetConnectionActive(bool active)
		{
			lock (syncObject)
			{
				bool resetTimer = Attempts > 0 && StartTime == 0;
				if (active)
				{
					if (connectionState == 1)
					{
						throw new ServiceException(ErrorAlreadyConnecting, "Already connecting. If you want to reconnect, close the current connection first.");
					}
					if (connectionState == 2)
					{
						throw new ServiceException(ErrorAlreadyConnected, "Already connected. If you want to reconnect, close the current connection first.");
					}
					if(resetTimer)
					{
						ClearPending();
					}
					else
					{
						sslHandshakeState = 0;
					}
				}
				try
				{
					ChangeState(active, (Attempts != 0));
				}
				finally
				{
					if(resetTimer)
					{
						StartTime = 0;
						if(SynchronizeEvents)
						{
							GetAbsoluteTimeout();
						}
					}
				}
			}
		}

		internal void ChangeState(bool connect, bool wait)
		{
			if (connect)
			{
				UpdateRestartMode();
				if (!(IsConnected() || firewall == null || !firewall.GetAutoDetect()))
				{
					ApplySystemProxy();
				}
				if (firewall != null && firewall.GetProxyType() != 0)
				{
					transport.SetRemoteHost(firewall.GetHost());
					transport.SetRemotePort(firewall.GetPort());
				}
				else
				{
					transport.SetRemoteHost(remoteHost);
					transport.SetRemotePort(remotePort);
				}
				connectionState = 1;
				firewallStep = 0;
				lineBuffer.Reset();
				SetLastError(null);
				transport.SetReadEnabled(true);
			}
			else
			{
				if (connectionState == 0)
				{
					transport.StartConnection(false, false);
					return;
				}
				connectionState = 3;
			}
			connectMode = ((wait) ? 1 : 2);
			int startState = connectionState;
			try
			{
				transport.StartConnection(connect, wait);
			}
			catch (ServiceException error)
			{
				connectionState = 0;
				throw error;
			}
			if (connectMode == 1)
			{
				while (startState == connectionState)
				{
					try
					{
						base.WaitRemaining();
					}
					catch (ServiceException error)
					{
						connectionState = 0;
						transport.StartConnection(false, false);
						throw error;
					}
				}
			}
		}

		private void ApplySystemProxy()
		{
			if(!ProxySettings.IsSystemProxyEnabled())
			{
				return;
			}
			StringTokenizer tokens = new StringTokenizer(ProxySettings.GetSystemProxyServer(), ";");
			string host = CryptoProviderBase.emptyString;
			int port = -1;
			while(tokens.HasMoreTokens())
			{
				string entry = tokens.NextToken();
				int equalsIndex = IndexFinder.M(entry, "=", 658, 707);
				int colonIndex = IndexFinder.M(entry, ":", 892, 813);
				if(equalsIndex > -1 && colonIndex > -1 && HmacHelper.StartsWithPrefix(entry, "socks=", 817, 828))
				{
					host = ArraySlicer.a(entry, equalsIndex + 1, colonIndex);
					port = ODataQueryWriter.ParseInt(ArraySlicer.z(entry, colonIndex + 1), 778, 848);
				}
			}
			if(StringChecks.e(host, 952, 987) > 0 && port > -1)
			{
				firewall.SetHost(host);
				firewall.SetPort(port);
				firewall.SetProxyType(3);
			}
		}

		///<summary>Whether the control is disconnected.</summary>
		///<returns><i>True</i> if the control has no connection, <i>false</i> otherwise.</returns>
		public bool IsDisconnected()
		{
			bool result = connectionState == 0;
			return result;
		}

		///<summary>Whether the control is in the process of opening a connection.</summary>
		///<returns><i>True</i> if the control is in the process of opening a connection, <i>false</i> otherwise.</returns>
		public bool IsConnecting()
		{
			bool result = connectionState == 1;
			return result;
		}

		///<summary>Whether the control is connected to a remote host.</summary>
		///<returns><i>True</i> if the control is connected to a remote host, <i>false</i> otherwise.</returns>
		public bool IsConnected()
		{
			bool result = connectionState == 2;
			return result;
		}

		public bool IsDisconnecting()
		{
			bool result = connectionState == 3;
			return result;
		}

		public void SetUseBlocking(bool enabled)
		{
			lock (syncObject)
			{
				receiveEnabled = enabled;
				if (connectionState == 2)
				{
					transport.SetReadEnabled(enabled);
				}
			}
		}

		public bool GetUseBlocking()
		{
			bool result = receiveEnabled;
			return result;
		}

		public void SetSendBuffer(byte[] terminator)
		{
			lock (syncObject)
			{
				lineTerminator = ArraySlicer.l(terminator);
				if (connectionState == 2)
				{
					transport.SetOutBuffer(lineTerminator);
				}
			}
		}

		public void SendWithOptions(byte[] terminator, int maxLength, bool singleLine)
		{
			lock (syncObject)
			{
				bool wasEnabled = GetUseBlocking();
				SetUseBlocking(false);
				SetSendBuffer(terminator);
				SetMaxLineLength(maxLength);
				SetSingleLineMode(singleLine);
				SetUseBlocking(wasEnabled);
			}
		}

		public void SetBufferFromArray(byte[] data, int offset, int count)
		{
			SetSendBuffer(ArraySlicer.m(data, offset, count));
		}

		public byte[] GetSendBuffer()
		{
			byte[] result = lineTerminator;
			return result;
		}

		public void SendFile(string fileName)
		{
			try
			{
				sendingFile = true;
				fileBytesSent = 0;
				TransferFromStream(new FileDataSource(fileName), true);
			}
			catch (IOException error)
			{
				string message = "Could not open file: " + ServiceException.DescribeException(error);
				throw new ServiceException(CryptoProviderBase.ErrorBadPadding, message);
			}
		}

		public void SendStream(ByteStream stream)
		{
			sendingFile = false;
			TransferFromStream(stream, closeStreamAfterTransfer);
		}

		public void TransferFromStream(ByteStream stream, bool closeAfter)
		{
			try
			{
				try
				{
					if (!(transport.IsBlocking() || IsMonoRuntime() != 0))
					{
						throw new ServiceException(702, "This operation cannot be performed in a non-blocking manner.");
					}
					bool resetTimer = Attempts > 0 && StartTime == 0;
					if (resetTimer)
					{
						ClearPending();
					}
					try
					{
						byte[] buffer = new byte[GetOutBufferSize()];
						for (int read = stream.ReadRange(buffer, 0, buffer.Length); read > 0; read = stream.ReadRange(buffer, 0, buffer.Length))
						{
							lock (syncObject)
							{
								ReceiveWithTimeout(buffer, 0, read, 1);
								if (sendingFile)
								{
									fileBytesSent += read;
								}
							}
						}
					}
					finally
					{
						if (resetTimer)
						{
							StartTime = 0;
							if (SynchronizeEvents)
							{
								GetAbsoluteTimeout();
							}
						}
					}
				}
				catch (IOException error)
				{
					throw new ServiceException(CryptoProviderBase.ErrorBadBlockSize, "Cannot read from stream: " + ServiceException.DescribeException(error));
				}
			}
			finally
			{
				try
				{
					if (closeAfter && stream != null)
					{
						stream.Close();
					}
				}
				catch (IOException)
				{
				}
			}
		}

		public void SetInputFilter(ByteStream filter)
		{
			inputFilter = filter;
		}

		protected internal virtual void ForceDisconnect()
		{
			try
			{
				ChangeState(false, false);
			}
			catch (ServiceException)
			{
			}
		}

		public void SendRaw(byte[] data)
		{
			if (data != null && data.Length > 0)
			{
				transport.SendUrgent(data);
			}
		}

		public void SendBytes(byte[] data)
		{
			if (data != null && data.Length != 0)
			{
				SendData(data, 0, data.Length);
			}
		}

		public virtual void SendData(byte[] data, int offset, int count)
		{
			sendingFile = false;
			if (data != null && count != 0)
			{
				lock (syncObject)
				{
					if (connectionState == 2)
					{
						bool resetTimer = Attempts > 0 && StartTime == 0;
						if (resetTimer)
						{
							ClearPending();
						}
						try
						{
							transport.SendRange(data, offset, count);
						}
						finally
						{
							if (resetTimer)
							{
								StartTime = 0;
								if (SynchronizeEvents)
								{
									GetAbsoluteTimeout();
								}
							}
						}
					}
					else
					{
						throw new ServiceException(ErrorNotConnected, "Action impossible while not connected.");
					}
				}
			}
		}

		internal void ReceiveInternal(byte[] data, int flags, int chunkSize)
		{
			ReceiveLoop(data, 0, data.Length, flags, chunkSize);
		}

		internal void ReceiveLoop(byte[] data, int offset, int count, int flags, int chunkSize)
		{
			lock (syncObject)
			{
				while (count > 0)
				{
					if (connectionState != 2)
					{
						throw new ServiceException(ErrorNotConnected, "Action impossible while not connected.");
					}
					int length = ((count > chunkSize) ? chunkSize : count);
					transport.SendWithCount(data, offset, length, flags);
					offset += length;
					count -= length;
				}
			}
		}

		internal void ReceiveBuffered(byte[] data, int flags)
		{
			ReceiveLoop(data, 0, data.Length, flags, 65536);
		}

		internal void ReceiveWithTimeout(byte[] data, int offset, int count, int flags)
		{
			ReceiveLoop(data, offset, count, flags, 65536);
		}

		public int GetBytesAvailable()
		{
			int result;
			lock (syncObject)
			{
				if (connectionState != 2)
				{
					result = 0;
				}
				else if (sendingFile)
				{
					result = fileBytesSent;
				}
				else
				{
					result = transport.GetBytesSent();
				}
			}
			return result;
		}

		public void SetMaxLineLength(int length)
		{
			lock (syncObject)
			{
				maxLineLength = length;
				transport.SetReadChunkSize(length);
			}
		}

		public int GetMaxLineLength()
		{
			int result = maxLineLength;
			return result;
		}

		public bool GetSocketOptionA()
		{
			bool result = transport.GetReuseAddress();
			return result;
		}

		public void SetSocketOptionA(bool enabled)
		{
			lock (syncObject)
			{
				transport.SetReuseAddress(enabled);
			}
		}

		public void SetSocketOptionB(bool enabled)
		{
			lock (syncObject)
			{
				transport.SetLinger(enabled);
			}
		}

		public bool GetSocketOptionB()
		{
			bool result = transport.IsLingerEnabled();
			return result;
		}

		public void SetSocketOptionC(bool enabled)
		{
			lock (syncObject)
			{
				transport.SetOutOfBandInline(enabled);
			}
		}

		public bool GetSocketOptionC()
		{
			bool result = transport.IsOutOfBandInline();
			return result;
		}

		public void SetTcpNoDelay(bool enabled)
		{
			lock (syncObject)
			{
				transport.SetDebug(enabled);
			}
		}

		public bool GetTcpNoDelay()
		{
			bool result = transport.IsDebugEnabled();
			return result;
		}

		public void SetSocketOptionD(bool enabled)
		{
			lock (syncObject)
			{
				transport.SetKeepAlive(enabled);
			}
		}

		public bool GetSocketOptionD()
		{
			bool result = transport.IsKeepAliveEnabled();
			return result;
		}

		public virtual void SetInBufferSize(int size)
		{
			lock (syncObject)
			{
				transport.SetReceiveBufferSize(size);
			}
		}

		public int GetInBufferSize()
		{
			int result = transport.GetReceiveBufferSize();
			return result;
		}

		public virtual void SetOutBufferSize(int size)
		{
			lock (syncObject)
			{
				transport.SetSendBufferSize(size);
			}
		}

		public int GetOutBufferSize()
		{
			int result = transport.GetSendBufferSize();
			return result;
		}

		public override void SetAttempts(int attempts)
		{
			base.SetAttempts(attempts);
			transport.SetBlocking(attempts > 0);
		}

		private void SendHttpConnect()
		{
			string request = ObjectConcatenator.ConcatObjects(new object[] { "CONNECT ", remoteHost, ":", remotePort, " ", httpVersion, CryptoProviderBase.newLine }, 230, 144);
			string authorization = firewall.GetAuthorization();
			if(StringChecks.e(authorization, 40, 75) > 0)
			{
				request = MelmeTro.FileOps.Read.K(request, "Proxy-Authorization: Basic ", authorization, CryptoProviderBase.newLine, 886, 883);
			}
			transport.SendAll(ArraySlicer.rU(KeyedDigestContent.ToText(request, 375, CryptoProviderBase.ErrorBadKeySize)));
			if(firewallData.Length > 0)
			{
				transport.SendAll(firewallData);
			}
			transport.SendAll(CryptoProviderBase.crLfBytes);
		}

		private void ProcessHttpProxyResponse(byte[] data, bool lineComplete)
		{
			int length;
			if(proxyStatusLine == null)
			{
				if(lineComplete)
				{
					proxyResponseBuffer.AppendRange(data, 0, data.Length);
					length = proxyResponseBuffer.CountBytes();
					if(proxyResponseBuffer.GetByte(length - 1) == 13)
					{
						length--;
					}
					proxyStatusLine = proxyResponseBuffer.GetRange(0, length);
				}
				else
				{
					proxyResponseBuffer.Store(data);
				}
			}
			else if(lineComplete && (data.Length == 0 || data[0] == 13))
			{
				try
				{
					if(proxyStatusLine[9] == 50)
					{
						CompleteConnection();
					}
					else
					{
						throw new ServiceException(ErrorFirewall, "Firewall error. " + ArraySlicer.ry(proxyStatusLine) + ".");
					}
				}
				catch(Exception)
				{
					throw new ServiceException(ErrorFirewall, "Firewall error. " + ArraySlicer.ry(proxyStatusLine) + ".");
				}
			}
		}

		private string GetProxyAuthScheme()
		{
			string result = ((firewall.GetProxyType() == 4) ? "NTLM" : "Negotiate");
			return result;
		}

		internal string ComputeNtlmToken(string scheme, string user, string password, string host, string challenge)
		{
			string result;
			if(ntlmAuthenticator == null)
			{
				ntlmAuthenticator = new NtlmAuthenticator(false, useSystemSspi);
			}
			try
			{
				byte[] challengeBytes = ArraySlicer.U(ArraySlicer.rC(challenge));
				byte[] token = ntlmAuthenticator.Authenticate(scheme, user, proxyAddress, password, host, challengeBytes);
				if(token == null)
				{
					result = "";
				}
				else
				{
					string encoded = ArraySlicer.rN(ArraySlicer.w(token));
					result = XmlTextCollector.ReplaceText(encoded, CryptoProviderBase.newLine, CryptoProviderBase.emptyString, 439, 389);
				}
			}
			catch(Exception error)
			{
				throw new ServiceException(0, ServiceException.DescribeException(error));
			}
			return result;
		}

		internal string DecodeNtlmResponse(string encoded, int sequence, bool[] flags)
		{
			string result;
			if(ntlmAuthenticator == null)
			{
				result = "";
			}
			else
			{
				try
				{
					byte[] input = ArraySlicer.U(ArraySlicer.rC(encoded));
					byte[] output = ntlmAuthenticator.Unseal(input, sequence, flags);
					result = ArraySlicer.rN(ArraySlicer.w(output));
				}
				catch(Exception error)
				{
					throw new ServiceException(0, ServiceException.DescribeException(error));
				}
			}
			return result;
		}

		internal string EncodeNtlmMessage(byte[] message, int sequence, bool encrypt)
		{
			string result;
			if(ntlmAuthenticator == null)
			{
				result = "";
			}
			else
			{
				try
				{
					byte[] sealedBytes = ntlmAuthenticator.Seal(message, sequence, encrypt);
					string encoded = ArraySlicer.rN(ArraySlicer.w(sealedBytes));
					result = XmlTextCollector.ReplaceText(encoded, CryptoProviderBase.newLine, CryptoProviderBase.emptyString, 240, 194);
				}
				catch(Exception error)
				{
					throw new ServiceException(0, ServiceException.DescribeException(error));
				}
			}
			return result;
		}

		internal string BuildNtlmPayload(string challenge, string text)
		{
			string result;
			if(ntlmAuthenticator == null)
			{
				result = "";
			}
			else
			{
				bool[] flags = new bool[1];
				DecodeNtlmResponse(challenge, 0, flags);
				byte[] textBytes = ArraySlicer.rU(text);
				byte[] message = new byte[4 + textBytes.Length];
				message[0] = 1;
				BufferCopier.c(textBytes, 0, message, 4, textBytes.Length);
				result = EncodeNtlmMessage(message, 0, true);
			}
			return result;
		}

		private void SendAuthenticatedConnect()
		{
			string token = ComputeNtlmToken(GetProxyAuthScheme(), firewall.GetUser(), firewall.GetPassword(), GetRemoteHost(), "");
			string request = ObjectConcatenator.ConcatObjects(new object[] { "CONNECT ", remoteHost, ":", remotePort, " ", httpVersion, CryptoProviderBase.newLine, "Proxy-Authorization: ", GetProxyAuthScheme(), " ", token, CryptoProviderBase.newLine, "Proxy-Connection: Keep-Alive", CryptoProviderBase.newLine, CryptoProviderBase.newLine }, 828, 842);
			transport.SendAll(ArraySlicer.rU(KeyedDigestContent.ToText(request, 107, 44)));
			if(firewallData.Length > 0)
			{
				transport.SendAll(firewallData);
			}
			firewallStep = 1;
		}

		private void ProcessAuthProxyResponse(byte[] data, bool lineComplete)
		{
			lineBuffer.Store(data);
			if(!lineComplete)
			{
				return;
			}
			string line = "";
			int firstSpace = 0;
			int secondSpace = 0;
			string statusCode = "";
			string reason = "";
			switch(firewallStep)
			{
			case 1:
				line = lineBuffer.ToEncodedText();
				firstSpace = IndexFinder.M(line, " ", 565, 612);
				secondSpace = MelmeTro.RSBTemplatePanel.ArgConverter.FindIndex(line, " ", firstSpace + 1, 538, 634);
				statusCode = AttributeNameMatcher.o(line, firstSpace + 1, secondSpace);
				reason = AttributeNameMatcher.rm(line, secondSpace + 1);
				int status = ODataQueryWriter.ParseInt(statusCode, 324, 286);
				if(status != 401 && status != 407)
				{
					ChangeState(false, false);
					OnError(118, line);
					string message = ObjectConcatenator.ConcatObjects(new object[] { "Firewall error: ", status, " ", reason }, 360, 286);
					throw new ServiceException(ErrorFirewall, message);
				}
				lineBuffer.Reset();
				contentLength = -1;
				firewallStep = 2;
				break;
			case 2:
				line = lineBuffer.ToEncodedText();
				string headerName = MailHeaderParser.GetHost(line);
				string headerValue = MailHeaderParser.GetFieldValue(line);
				if(AttributeNameMatcher.rr(headerName, "Content-Length"))
				{
					contentLength = ODataQueryWriter.ParseInt(headerValue, 40, 114);
					bodyBytesRead = 0;
				}
				else if(AttributeNameMatcher.rr(headerName, "Proxy-Authenticate"))
				{
					string scheme = GetProxyAuthScheme();
					if(StringChecks.e(headerValue, 339, CryptoProviderBase.ErrorBadKeySize) > StringChecks.e(scheme, 39, 68) + 1)
					{
						proxyResponseBuffer.AssignString(AttributeNameMatcher.rm(headerValue, StringChecks.e(scheme, 195, 160) + 1));
					}
				}
				if(lineComplete && data.Length == 0)
				{
					firewallStep = 3;
					if(contentLength == 0)
					{
						goto case 3;
					}
				}
				lineBuffer.Reset();
				break;
			case 3:
				bodyBytesRead += (data.Length + 2);
				lineBuffer.Reset();
				if(bodyBytesRead >= contentLength)
				{
					string token = ComputeNtlmToken(GetProxyAuthScheme(), firewall.GetUser(), firewall.GetPassword(), GetRemoteHost(), proxyResponseBuffer.ToEncodedText());
					string request = ObjectConcatenator.ConcatObjects(new object[] { "CONNECT ", GetRemoteHost(), ":", GetRemotePort(), " ", httpVersion, CryptoProviderBase.newLine, "Proxy-Authorization: ", GetProxyAuthScheme(), " ", token, CryptoProviderBase.newLine, "Proxy-Connection: Keep-Alive", CryptoProviderBase.newLine, CryptoProviderBase.newLine }, 230, 144);
					transport.SendAll(ArraySlicer.rU(request));
					bodyBytesRead = (contentLength = 0);
					firewallStep = 4;
				}
				break;
			case 4:
				line = lineBuffer.ToEncodedText();
				firstSpace = IndexFinder.M(line, " ", 512, 593);
				secondSpace = MelmeTro.RSBTemplatePanel.ArgConverter.FindIndex(line, " ", firstSpace + 1, 884, 788);
				statusCode = AttributeNameMatcher.o(line, firstSpace + 1, secondSpace);
				reason = AttributeNameMatcher.rm(line, secondSpace + 1);
				if(Asn1Object.GetCharAt(statusCode, 0, 896, 908) != '2')
				{
					ChangeState(false, false);
					OnError(118, proxyResponseBuffer.ToEncodedText());
					string message = MelmeTro.FileOps.Read.K("Firewall error: ", statusCode, " ", reason, 977, 980);
					throw new ServiceException(ErrorFirewall, message);
				}
				lineBuffer.Reset();
				firewallStep = 5;
				break;
			case 5:
				lineBuffer.Reset();
				if(lineComplete && data.Length == 0)
				{
					CompleteConnection();
				}
				break;
			}
		}

		private void SendSocks4Request()
		{
			byte[] address = EncodeAddress(remoteHost);
			if(address[0] != 1)
			{
				try
				{
					remoteHost = NetworkHelper.ResolveAddressText(remoteHost, PopMasterThread());
					address = EncodeAddress(remoteHost);
				}
				catch(Exception)
				{
					throw new ServiceException(ErrorFirewall, "Firewall error. Only resolved ip addresses are accepted.");
				}
			}
			byte[] user = ArraySlicer.rU(firewall.GetUser());
			byte[] request = new byte[user.Length + 9];
			request[0] = 4;
			request[1] = 1;
			request[2] = (byte)(remotePort >> 8);
			request[3] = (byte)(remotePort & 255);
			BufferCopier.c(address, 1, request, 4, 4);
			BufferCopier.c(user, 0, request, 8, user.Length);
			request[request.Length - 1] = 0;
			transport.SendAll(request);
		}

		private void ProcessSocks4Response(byte[] data, bool lineComplete)
		{
			if(data[1] == 90)
			{
				CompleteConnection();
			}
			else
			{
				string detail;
				try
				{
					detail = AsyncResult.ConcatValues(data[1], ": ", socks4ReplyMessages[data[1] - 90], 285, 310);
				}
				catch(Exception)
				{
					detail = ODataQueryWriter.ConcatValues((object)data[1], ": <not known>", 270, 278);
				}
				throw new ServiceException(ErrorFirewall, "Firewall error. " + detail + ".");
			}
		}

		private void SendSocks4aRequest()
		{
			try
			{
				SendSocks4Request();
			}
			catch(ServiceException error)
			{
				if(error.GetErrorCode() == ErrorFirewall)
				{
					byte[] user = ArraySlicer.rU(firewall.GetUser());
					byte[] address = EncodeAddress(remoteHost);
					int addressLength = address.Length;
					byte[] request = new byte[8 + user.Length + 1 + (addressLength - 2) + 1];
					request[0] = 4;
					request[1] = 1;
					request[2] = (byte)(remotePort >> 8);
					request[3] = (byte)(remotePort & 255);
					request[4] = 0;
					request[5] = 0;
					request[6] = 0;
					request[7] = 1;
					BufferCopier.c(user, 0, request, 8, user.Length);
					request[8 + user.Length] = 0;
					BufferCopier.c(address, 2, request, 9 + user.Length, addressLength - 2);
					request[request.Length - 1] = 0;
					transport.SendAll(request);
				}
				else
				{
					throw error;
				}
			}
		}

		private void SendSocks5Greeting()
		{
			byte[] greeting = new byte[4];
			greeting[0] = 5;
			greeting[1] = 2;
			greeting[2] = 0;
			greeting[3] = 2;
			transport.SendAll(greeting);
		}

		private void SendSocks5Credentials()
		{
			byte[] user = ArraySlicer.rU(firewall.GetUser());
			byte[] password = ArraySlicer.rU(firewall.GetPassword());
			byte[] request = new byte[3 + user.Length + password.Length];
			request[0] = 1;
			request[1] = (byte)user.Length;
			BufferCopier.c(user, 0, request, 2, user.Length);
			request[2 + user.Length] = (byte)password.Length;
			BufferCopier.c(password, 0, request, 3 + user.Length, password.Length);
			transport.SendAll(request);
		}

		private byte[] EncodeAddress(string host)
		{
			StringTokenizer parts = new StringTokenizer(host, ".");
			byte[] address = new byte[5];
			address[0] = 1;
			int index = 1;
			byte hostLength;
			while(parts.HasMoreTokens())
			{
				try
				{
					if(index > 4)
					{
						index = 6;
						break;
					}
					address[index++] = (byte)ODataQueryWriter.ParseInt(parts.NextToken(), 376, 290);
				}
				catch(FormatException)
				{
					index = 6;
				}
			}
			if(index == 1 || index == 6)
			{
				hostLength = (byte)StringChecks.e(host, 635, 536);
				address = new byte[hostLength + 2];
				address[0] = 3;
				address[1] = hostLength;
				BufferCopier.c(ArraySlicer.rU(host), 0, address, 2, hostLength);
			}
			return address;
		}

		private void SendSocks5Command()
		{
			boundAddress = null;
			transport.SetReadChunkSize(5);
			if(firewallListener)
			{
				localHost = CryptoProviderBase.emptyString;
				localPort = 0;
				remoteHost = CryptoProviderBase.emptyString;
				remotePort = 0;
				SendSocks5Bind();
			}
			else
			{
				SendSocks5Connect();
			}
		}

		private void SendSocks5Connect()
		{
			byte[] address = EncodeAddress(remoteHost);
			int addressLength = address.Length;
			byte[] request = new byte[addressLength + 5];
			request[0] = 5;
			request[1] = 1;
			request[2] = 0;
			BufferCopier.c(address, 0, request, 3, addressLength);
			request[3 + addressLength] = (byte)(remotePort >> 8);
			request[4 + addressLength] = (byte)(remotePort & 255);
			transport.SendAll(request);
		}

		private void SendSocks5Bind()
		{
			byte[] address = EncodeAddress(CryptoProviderBase.emptyString);
			int addressLength = address.Length;
			byte[] request = new byte[addressLength + 5];
			request[0] = 5;
			request[1] = 2;
			request[2] = 0;
			BufferCopier.c(address, 0, request, 3, addressLength);
			request[3 + addressLength] = 0;
			request[4 + addressLength] = 0;
			transport.SendAll(request);
		}

		private void ParseSocks5AddressType(byte addressType, byte firstByte)
		{
			int chunkSize;
			string prefix;
			switch(addressType)
			{
			case 1:
				prefix = ODataQueryWriter.ConcatValues((object)(firstByte & 255), ".", 662, 654);
				chunkSize = 5;
				break;
			case 3:
				prefix = CryptoProviderBase.emptyString;
				chunkSize = (byte)(firstByte + 2);
				break;
			case 4:
				prefix = CryptoParameters.ConcatStrings(ArraySlicer.b((int)firstByte), ":", 591, 592);
				chunkSize = 17;
				break;
			default:
				throw new ServiceException(118, "Firewall error. " + ArraySlicer.I(proxyStatusLine) + ".");
			}
			if(firewallListener)
			{
				boundAddress = prefix;
			}
			firewallStep = 4;
			transport.SetReadChunkSize(chunkSize);
		}

		private void ParseSocks5BoundAddress(byte[] data)
		{
			int port;
			int index;
			if(boundAddress == null)
			{
				CompleteConnection();
			}
			else
			{
				try
				{
					if(StringChecks.p(boundAddress, ".", 392, 492))
					{
						index = 3;
						boundAddress = ObjectConcatenator.ConcatObjects(new object[] { boundAddress, data[0] & 255, ".", data[1] & 255, ".", data[2] & 255 }, 18, 100);
					}
					else if(StringChecks.e(boundAddress, 887, 788) == 0)
					{
						index = data.Length - 2;
						boundAddress = ArraySlicer.q(data, 0, index);
					}
					else
					{
						for(index = 0; index < 15; index += 1)
						{
							boundAddress = CryptoParameters.ConcatStrings(boundAddress, ArraySlicer.b((int)data[index]), 240, 239);
							if(index < 14)
							{
								boundAddress = CryptoParameters.ConcatStrings(boundAddress, ":", 777, 790);
							}
						}
					}
					port = ((data[index] & 255) << 8 | data[index + 1] & 255);
				}
				catch(Exception)
				{
					throw new ServiceException(118, "Firewall error. " + ArraySlicer.I(proxyStatusLine) + ".");
				}
				if(StringChecks.e(localHost, 243, 144) == 0)
				{
					localHost = boundAddress;
					localPort = port;
					firewallStep = 3;
				}
				else
				{
					remoteHost = boundAddress;
					remotePort = port;
					CompleteConnection();
				}
				boundAddress = null;
			}
		}

		private void ProcessSocks5Response(byte[] data, bool lineComplete)
		{
			string detail;
			switch(firewallStep)
			{
			case 1:
				if(data[1] == 2)
				{
					firewallStep = 2;
					SendSocks5Credentials();
				}
				else if(data[1] == 0)
				{
					firewallStep = 3;
					SendSocks5Command();
				}
				else if(data[1] == 255)
				{
					firewallStep = 0;
					throw new ServiceException(118, "Firewall error. Authentication method not accepted by server.");
				}
				else
				{
					throw new ServiceException(118, "Firewall error. Authentication method not accepted by server.");
				}
				break;
			case 2:
				if(data[1] == 0)
				{
					firewallStep = 3;
					SendSocks5Command();
				}
				else
				{
					throw new ServiceException(118, "Firewall error. User " + firewall.GetUser() + " not accepted.");
				}
				break;
			case 3:
				if(data[1] == 0)
				{
					ParseSocks5AddressType(data[3], data[4]);
				}
				else
				{
					try
					{
						detail = AsyncResult.ConcatValues(data[1], ": ", socks5ReplyMessages[(int)data[1]], 630, 605);
					}
					catch(Exception)
					{
						detail = ODataQueryWriter.ConcatValues((object)data[1], ": Unassigned", 418, 442);
					}
					throw new ServiceException(118, "Firewall error." + detail + ".");
				}
				break;
			case 4:
				ParseSocks5BoundAddress(data);
				break;
			}
		}

		private void ApplyLineSettings()
		{
			transport.SetOutBuffer(lineTerminator);
			transport.SetReadChunkSize(maxLineLength);
			transport.SetFlushOnWrite(singleLineMode);
		}

		internal void OnConnectComplete(ServiceException error)
		{
			if(error != null)
			{
				FireLog("Remote host disconnected.", error);
				SetLastError(error);
				OnDisconnect(error);
			}
			else
			{
				base.StartRecording();
				try
				{
					if(firewall == null || firewall.GetProxyType() == 0)
					{
						CompleteConnection();
					}
					else
					{
						transport.SetFlushOnWrite(false);
						switch(firewall.GetProxyType())
						{
						case 1:
							transport.SetOutBuffer(CryptoProviderBase.lfByte);
							proxyResponseBuffer.Reset();
							proxyStatusLine = null;
							SendHttpConnect();
							break;
						case 4:
						case 5:
							transport.SetFlushOnWrite(true);
							proxyResponseBuffer.Reset();
							proxyStatusLine = null;
							SendAuthenticatedConnect();
							break;
						case 2:
							transport.SetOutBuffer(CryptoProviderBase.emptyBytes);
							transport.SetReadChunkSize(8);
							SendSocks4Request();
							break;
						case 6:
							transport.SetOutBuffer(CryptoProviderBase.emptyBytes);
							transport.SetReadChunkSize(8);
							SendSocks4aRequest();
							break;
						case 3:
							firewallStep = 1;
							transport.SetOutBuffer(CryptoProviderBase.emptyBytes);
							transport.SetReadChunkSize(2);
							SendSocks5Greeting();
							break;
						}
					}
				}
				catch(ServiceException failure)
				{
					SetLastError(failure);
					if(connectMode == 1)
					{
						connectionState = 0;
					}
					try
					{
						transport.StartConnection(false, false);
					}
					catch(ServiceException)
					{
					}
				}
			}
		}

		internal void ProcessIncoming(byte[] data, bool lineComplete)
		{
			if(lastError != null)
			{
				return;
			}
			bool connected = connectionState == 2;
			if(connected)
			{
				if(responseText == null)
				{
					lineBuffer.Store(data);
					if(lineComplete)
					{
						responseText = lineBuffer.ToText();
						lineBuffer.Reset();
						SetUseBlocking(false);
					}
				}
				else
				{
					try
					{
						if(inputFilter != null)
						{
							inputFilter.WriteBytes(data);
						}
					}
					catch(Exception error)
					{
						SetLastError(error);
					}
				}
				FireData(data, lineComplete);
			}
			else
			{
				try
				{
					if(firewall != null && firewall.GetProxyType() != 0)
					{
						switch(firewall.GetProxyType())
						{
						case 1:
							ProcessHttpProxyResponse(data, lineComplete);
							break;
						case 4:
						case 5:
							ProcessAuthProxyResponse(data, lineComplete);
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
					else
					{
						object socket = transport.GetActiveSocket();
						while(socket == (object)transport.GetActiveSocket() && connectionState != 3)
						{
							NetworkHelper.ProcessCount(syncObject, 100);
							if(connectionState == 2)
							{
								ProcessIncoming(data, lineComplete);
								break;
							}
						}
					}
				}
				catch(ServiceException error)
				{
					SetLastError(error);
					if(connectMode == 1)
					{
						connectionState = 0;
					}
					try
					{
						transport.StartConnection(false, false);
					}
					catch(ServiceException)
					{
					}
				}
			}
		}

		internal void OnConnectFailed(ServiceException error)
		{
			if(error != null)
			{
				SetLastError(error);
			}
			base.StopRecording();
			sslHandshakeState = 0;
			if(connectionState == 1)
			{
				OnDisconnect((lastError == null) ? new ServiceException(32000, "Could not establish connection.") : lastError);
			}
			else if(connectionState != 0)
			{
				OnRemoteClosed(lastError);
			}
			if(firewall != null)
			{
				firewall.SetConnected(false);
			}
		}

		internal void OnConnectError(ServiceException error)
		{
			if(connectionState == 2)
			{
				ReportError(error);
			}
		}

		internal void CheckPendingOperations()
		{
			bool ready = connectionState == 2;
			if(sslStartMode == 1)
			{
				ready = sslHandshakeState == 3;
			}
			if(ready)
			{
				FireConnected();
			}
		}

		private bool NegotiateSsl(int timeout)
		{
			bool result;
			lock(syncObject)
			{
				IChannel channel = null;
				if(!StartRecording())
				{
					channel = new SecureChannel(sslClientMode, useDefaultCredentials, GetOffset(), Current(), GetPosition(), reuseSslSession, certChainFlags);
				}
				else
				{
					channel = new SslStreamCore(sslClientMode);
				}
				channel.SetSink(this);
				channel.SetOwner(sslCertificate);
				channel.SetVisible(IsLocked());
				channel.SetState(sslSessionData);
				channel.SetHandler(sslSessionCache);
				channel.SetLevel(sslEnabledProtocols);
				channel.SetTitle(sslClientMode ? GetRemoteHost() : GetLocalHost());
				channel.SetActive(reuseSslSession);
				channel.SetName(sslCipherSuites);
				transport.AttachHandler(channel);
				try
				{
					if(!transport.IsConnected())
					{
						transport.StartConnection(true, true);
					}
				}
				catch(Exception error)
				{
					throw new ServiceException(error);
				}
				if(timeout > 0)
				{
					long deadline = BufferCopier.nU() + timeout * 1000;
					int startState = connectionState;
					while(sslHandshakeState != 3 && connectionState == startState)
					{
						WaitFor((int)(deadline - BufferCopier.nU()));
					}
					if(connectionState == 0)
					{
						throw new ServiceException(32000, "Remote host disconnected during SSL negotiation.");
					}
				}
				result = true;
			}
			return result;
		}

		private void CompleteConnection()
		{
			if(firewall != null && firewall.GetProxyType() != 0)
			{
				FireLog("Firewall connection complete.", (ServiceException)null);
			}
			FireLog("Remote host connection complete.", (ServiceException)null);
			ApplySslStartMode();
		}

		private void ApplySslStartMode()
		{
			try
			{
				transport.SetReadEnabled(false);
				bool ready = true;
				switch(restartModeValue)
				{
				case 1:
					ready = NegotiateSsl((StartTime != 0) ? Attempts : 20);
					break;
				case 2:
					if(sslHandshakeState == 1)
					{
						sslHandshakeState = 2;
						transport.SetOutBuffer(CryptoProviderBase.crLfBytes);
						transport.SetReadEnabled(true);
						return;
					}
					if(sslHandshakeState == 2)
					{
						ready = NegotiateSsl((StartTime != 0) ? Attempts : 20);
					}
					break;
				}
				if(ready)
				{
					ApplyLineSettings();
					OnDisconnect(null);
					transport.SetReadEnabled(receiveEnabled);
					NetworkHelper.DisposeObject(syncObject);
				}
			}
			catch(ServiceException error)
			{
				SetLastError(error);
				OnDisconnect(error);
				try
				{
					transport.StartConnection(false, false);
				}
				catch(ServiceException)
				{
				}
			}
		}

		internal void ProcessEventQueue()
		{
			NetworkHelper.DisposeObject(syncObject);
			while(lastError == null && !deferredCalls.IsIdle())
			{
				WaitFor(20);
			}
		}

		public override void Interrupt()
		{
			lock(syncObject)
			{
				base.RaiseInterrupt();
				try
				{
					ChangeState(false, false);
				}
				catch(ServiceException)
				{
				}
			}
		}

		internal void OnStatusMessage(string message)
		{
			Begin(message);
		}

		public virtual void Begin(string message)
		{
			if(MasterThread != null && NetworkHelper.CurrentThread() != MasterThread)
			{
				deferredCalls.QueueHost(message);
				ProcessEventQueue();
			}
			else if(sinkHandler != null)
			{
				sinkHandler.Begin(message);
			}
		}

		internal void OnProxyAuth(byte[] certificate, string serverHost, string status, string description, bool[] accepted)
		{
			Emit(certificate, serverHost, status, description, accepted);
		}

		public virtual void Emit(byte[] certificate, string serverHost, string status, string description, bool[] accepted)
		{
			if(MasterThread != null && NetworkHelper.CurrentThread() != MasterThread)
			{
				deferredCalls.QueueCredentials(certificate, serverHost, status, description, accepted);
				ProcessEventQueue();
			}
			else
			{
				Certificate trusted = GetClientCertificate();
				if(acceptAnyServerCert)
				{
					accepted[0] = true;
				}
				else if(trusted != null)
				{
					byte[] trustedData = trusted.ExportRawData();
					if(!accepted[0] && trustedData.Length > 0)
					{
						if(ArraySlicer.a(trustedData, acceptAllBytes))
						{
							accepted[0] = true;
						}
						else
						{
							accepted[0] = ArraySlicer.d(trustedData, certificate);
						}
					}
				}
				serverCertificate = new Certificate(certificate);
				if(sinkHandler != null)
				{
					sinkHandler.Emit(certificate, serverHost, status, description, accepted);
				}
			}
		}

		internal void OnHandshakeDone(ServiceException error)
		{
			if(MasterThread != null && NetworkHelper.CurrentThread() != MasterThread)
			{
				deferredCalls.QueueClose(error);
				ProcessEventQueue();
			}
			else
			{
				if(error == null)
				{
					FireLog("SSL handshake complete.", lastError);
					sslSessionData = transport.GetStreamHandler().GetState();
				}
				else
				{
					SetLastError(error);
					FireLog("SSL connection broken.", lastError);
					try
					{
						ChangeState(false, false);
					}
					catch(ServiceException)
					{
					}
				}
				if(connectionState == 2 || error != null)
				{
					OnDisconnect(error);
				}
				sslHandshakeState = 3;
			}
		}

		internal void ResetState()
		{
			sslHandshakeState = 0;
		}

		internal void OnSslBroken(ServiceException error, object first, object second)
		{
			if(MasterThread == null || NetworkHelper.CurrentThread() == MasterThread)
			{
				if(error != null)
				{
					SetLastError(error);
					FireLog("SSL connection broken.", lastError);
				}
				else
				{
					FireLog("SSL handshake complete.", lastError);
				}
				CleanupSsl(error, first, second, false);
			}
			else
			{
				deferredCalls.QueueWithArgs(error, first, second);
				ProcessEventQueue();
			}
		}

		internal void OnSslClosed(ServiceException error, object first, object second)
		{
			if(error != null)
			{
				SetLastError(error);
				FireLog("SSL connection broken.", lastError);
			}
			else
			{
				FireLog("SSL handshake complete.", lastError);
			}
			CleanupSsl(error, first, second, true);
		}

		internal void CleanupSsl(ServiceException error, object first, object second, bool closing)
		{
			if(lastError == null)
			{
				transport.hasPendingRead = true;
				transport.StartSend();
			}
			else
			{
				try
				{
					ChangeState(false, false);
				}
				catch(ServiceException)
				{
				}
			}
			if(connectionState == 2 || error != null)
			{
				OnDisconnect(error);
			}
			sslHandshakeState = 3;
		}

		public void FireLog(string message, ServiceException error)
		{
			if(fireStatusFromMainThread && MasterThread != null && NetworkHelper.CurrentThread() != MasterThread)
			{
				deferredCalls.QueueMessage(message, error);
				ProcessEventQueue();
			}
			else if(error == null)
			{
				FireMessage(message, 0, "OK", CryptoProviderBase.emptyString);
			}
			else
			{
				FireMessage(message, error.GetErrorCode(), error.BuildMessage(), CryptoProviderBase.emptyString);
			}
		}

		public void OnDisconnect(ServiceException error)
		{
			if(MasterThread == null || NetworkHelper.CurrentThread() == MasterThread)
			{
				connectionState = ((error == null) ? 2 : 0);
				if(firewall != null)
				{
					firewall.SetConnected(connectionState == 2);
				}
				if(error != null)
				{
					FireError(error.GetErrorCode(), error.BuildMessage());
				}
				else
				{
					FireError(0, "OK");
					if(firewall != null && firewall.GetProxyType() != 0)
					{
						FireConnected();
					}
				}
			}
			else
			{
				deferredCalls.QueueFinish(error);
				ProcessEventQueue();
			}
		}

		public void OnRemoteClosed(ServiceException error)
		{
			if(MasterThread == null || NetworkHelper.CurrentThread() == MasterThread)
			{
				sslHandshakeState = 0;
				connectionState = 0;
				if(firewall != null)
				{
					firewall.SetConnected(false);
				}
				FireLog("Remote host disconnected.", error);
				if(error != null)
				{
					FireClosed(error.GetErrorCode(), error.BuildMessage());
				}
				else
				{
					FireClosed(0, "OK");
				}
				if(!reuseSslSession)
				{
					ReleaseCredentials();
				}
			}
			else
			{
				deferredCalls.QueueRelease(error);
				ProcessEventQueue();
			}
		}

		public virtual void FireError(int code, string description)
		{
			if(statePusher != null)
			{
				statePusher.PushValue(code, description);
			}
		}

		public virtual void FireMessage(string message, int code, string description, string detail)
		{
			if(statePusher != null)
			{
				statePusher.PushNamed(message, code, description);
			}
		}

		public virtual void FireData(byte[] data, bool lineComplete)
		{
			if(statePusher != null)
			{
				statePusher.Feed(data, lineComplete);
			}
		}

		public virtual void FireBinary(int code, byte[] data)
		{
		}

		public override void OnError(int code, string message)
		{
			if(statePusher != null)
			{
				statePusher.Push(code, message);
			}
		}

		public virtual void FireConnected()
		{
			if(statePusher != null)
			{
				statePusher.Flush();
			}
		}

		public virtual void FireClosed(int code, string description)
		{
			if(statePusher != null)
			{
				statePusher.Emit(code, description);
			}
		}

		static SocketControl()
		{
			httpVersion = "HTTP/1.0";
			socks5ReplyMessages = new string[] {
				CryptoProviderBase.emptyString,
				"General SOCKS server failure.",
				"Connection not allowed by ruleset.",
				"Network unreachable.",
				"Host unreachable.",
				"Connection refused.",
				"TTL expired.",
				"Command not supported.",
				"Address type not supported."
			};
			socks4ReplyMessages = new string[] {
				CryptoProviderBase.emptyString,
				"Request rejected or failed.",
				"Request rejected because SOCKS server cannot connect to identd on the client.",
				"Request rejected because the client program and identd report different user-ids."
			};
			acceptAllBytes = ArraySlicer.rU("*");
		}
	}
}
