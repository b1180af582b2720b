namespace SmtpOpsu
{
	using System;
	using System.IO;
	using System.Net.Sockets;

	// The socket and protocol engine under MessageSession: owns the SmtpTcpConnection, connects and
	// disconnects, sends, hands received lines to ProcessInput while receiving is on, and calls the
	// virtuals that the sessions override.
	internal class ErrorHandler : ExpectSession
	{
		private SmtpTcpConnection connection;
		private string remoteHost;
		private int remotePort;
		private MemoryStream pendingInput;
		private bool receiving;
		private bool opened;
		private bool connectDone;
		private int sslStartMode;
		private int bufferSize;
		private int readBufferSize;
		private FirewallSettings firewall;
		private object servicePrincipal;
		private object authCredentials;
		private object authContext;
		protected internal byte[] lineTerminator;
		protected internal int SessionStatus;
		protected internal int SendStatus;
		protected internal int connectionState;
		protected internal bool extendedMode;
		protected internal bool authenticated;

		internal ErrorHandler(object owner, Socket socket, object config) : base(config)
		{
			this.remoteHost = "";
			this.pendingInput = new MemoryStream();
			this.lineTerminator = new byte[] { 13, 10 };
			this.connection = new SmtpTcpConnection(this, socket, owner);
			this.opened = socket != null && socket.Connected;
		}

		// The host to connect to (the mail server).
		internal void SetReturnPath(string host)
		{
			this.remoteHost = host != null ? host : "";
		}

		public void SetRemotePort(int port)
		{
			this.remotePort = port;
		}

		public int GetPort()
		{
			return this.remotePort;
		}

		// How TLS starts: 0 automatic (implicit unless port 25 or 587, where STARTTLS is used),
		// 1 implicit, 2 STARTTLS, 3 none.
		public void SetLogLevel(int mode)
		{
			this.sslStartMode = mode;
		}

		public int GetSslMode()
		{
			return this.sslStartMode;
		}

		public void SetTimeout(int seconds)
		{
			this.SetRetries(seconds);
		}

		public FirewallSettings GetFirewall()
		{
			return this.firewall;
		}

		public void SetFirewall(FirewallSettings settings)
		{
			this.firewall = settings;
		}

		public bool IsAuthenticated()
		{
			return this.authenticated;
		}

		public void SetBufferSize(int size)
		{
			this.bufferSize = size;
		}

		public int GetBufferSize()
		{
			return this.bufferSize;
		}

		public int GetReadBufferSize()
		{
			return this.readBufferSize;
		}

		internal byte[] GetLineTerminator()
		{
			return this.lineTerminator;
		}

		// The session's own data stream is closed after a transfer.
		internal virtual bool ShouldCloseStream()
		{
			return true;
		}

		internal new bool IsConnected()
		{
			return this.opened;
		}

		internal bool IsActive()
		{
			return this.opened;
		}

		internal int QuerySessionStatus()
		{
			return this.opened ? 0 : 1;
		}

		internal int GetProtocolState()
		{
			return this.connectionState;
		}

		// Connects (true) or disconnects (false); wait blocks until the change is done.
		internal void CloseConnection(bool connect, bool wait)
		{
			if (!connect)
			{
				this.Close(false);
				return;
			}
			if (this.opened)
			{
				return;
			}
			this.SetError(null);
			this.PendingError = null;
			this.pendingInput.SetLength(0);
			this.connectDone = false;
			this.StartTicks = SystemUtil.GetUnixTimeMillis();
			this.connection.SetRemoteHost(this.remoteHost);
			this.connection.SetRemotePort(this.remotePort);
			this.connection.Connect();
			if (wait)
			{
				while (!this.connectDone)
				{
					this.ComputeAndWait();
				}
				if (!this.opened)
				{
					throw this.PendingError != null ? this.PendingError : new SmtpException(700, "Connection failed.");
				}
			}
		}

		public void Close(bool wait)
		{
			lock (this.SyncObject)
			{
				this.receiving = false;
				this.connection.Close(true, true);
				this.opened = false;
			}
		}

		internal void SetReceiving(bool value)
		{
			lock (this.SyncObject)
			{
				this.receiving = value;
				if (value)
				{
					this.DeliverInput();
				}
			}
		}

		internal void SendRaw(byte[] data, int offset, int count, int mode)
		{
			this.SendData(data, offset, count, mode);
		}

		internal void SendData(byte[] data, int offset, int count, int mode)
		{
			if (!this.opened)
			{
				throw new SmtpException(1117, "Action impossible while not connected.");
			}
			this.StartTicks = SystemUtil.GetUnixTimeMillis();
			this.SendStatus = 0;
			this.connection.SendBytes(data, offset, count, mode, true);
		}

		internal void CompleteSend()
		{
			this.StartTicks = 0;
		}

		// TLS with the mail server, over the open connection.
		protected internal void StartSsl()
		{
			this.connection.StartTls(this.remoteHost);
		}

		// The domain the user signs in to.
		internal string GetDomain()
		{
			return Environment.UserDomainName;
		}

		internal object GetServicePrincipal()
		{
			return this.servicePrincipal;
		}

		// One step of an NTLM or Kerberos exchange through the system security provider: the
		// server's base64 challenge in, the next base64 token out ("" when there is none).
		internal string BuildAuthToken(string mechanism, string user, string password, string domain, string challenge)
		{
			byte[] input = CertificateCodec.IsEmptyText(challenge) ? null : CertificateCodec.FromBase64String(challenge.Trim());
			byte[] token = SspiAuth.GetAuthToken(mechanism, this.remoteHost, user, domain, password, input, false, ref this.authCredentials, ref this.authContext, null, false, 0, new TextBuilder());
			return token == null ? "" : CertificateCodec.EncodeBase64Text(token);
		}

		// The last GSSAPI step: unwraps the server's security layer offer and answers with
		// "no security layer" (1, 0, 0, 0) followed by the user name, wrapped.
		internal string ProcessChallenge(string challenge, string user)
		{
			bool encrypted = false;
			SspiAuth.UnwrapMessage(this.authContext, CertificateCodec.FromBase64String(challenge.Trim()), 0, ref encrypted);
			byte[] name = CertificateCodec.EncodeDefault(user);
			byte[] reply = new byte[4 + name.Length];
			reply[0] = 1;
			Array.Copy(name, 0, reply, 4, name.Length);
			return CertificateCodec.EncodeBase64Text(SspiAuth.WrapMessage(this.authContext, false, reply, 0));
		}

		// Called by the connection with what it received.
		internal void OnDataIn(byte[] data)
		{
			this.pendingInput.Write(data, 0, data.Length);
			this.DeliverInput();
		}

		// Hands each complete line to ProcessInput while receiving is on.
		private void DeliverInput()
		{
			while (this.receiving)
			{
				byte[] buffered = this.pendingInput.ToArray();
				int index = IndexOf(buffered, this.lineTerminator);
				if (index < 0)
				{
					return;
				}
				byte[] line = new byte[index];
				Array.Copy(buffered, 0, line, 0, index);
				int rest = index + this.lineTerminator.Length;
				this.pendingInput.SetLength(0);
				this.pendingInput.Write(buffered, rest, buffered.Length - rest);
				this.ProcessInput(line, true);
				this.OnLine(0, CertificateCodec.DecodeAsciiRange(line, 0, line.Length));
			}
		}

		private static int IndexOf(byte[] data, byte[] pattern)
		{
			for (int i = 0; i + pattern.Length <= data.Length; i++)
			{
				int j = 0;
				while (j < pattern.Length && data[i + j] == pattern[j])
				{
					j++;
				}
				if (j == pattern.Length)
				{
					return i;
				}
			}
			return -1;
		}

		internal void OnConnectionOpened()
		{
			this.opened = true;
			this.connectDone = true;
			this.UpdateState();
			this.OnConnected(0, "");
		}

		internal void OnConnectionFailed(SmtpException error)
		{
			this.opened = false;
			this.connectDone = true;
			this.PendingError = error;
			this.OnConnected(error.GetErrorCode(), error.Message);
		}

		internal void OnConnectionClosed(SmtpException error)
		{
			this.opened = false;
			this.UpdateState();
			this.OnDisconnected(error != null ? error.GetErrorCode() : 0, error != null ? error.Message : "");
		}

		internal virtual void UpdateState()
		{
		}

		public virtual void ProcessInput(byte[] data, bool lineComplete)
		{
		}

		public virtual void OnChunkReceived(int count, byte[] data)
		{
		}

		public virtual void OnLine(int code, string text)
		{
		}

		public virtual void OnConnected(int statusCode, string description)
		{
		}

		public virtual void OnDisconnected(int statusCode, string description)
		{
		}

		public virtual void OnTrace(string eventName, int statusCode, string description, string extra)
		{
		}

		public virtual void Reset()
		{
		}

		public virtual void SetEventSink(object handler)
		{
		}

		public virtual void Dispose(bool disposing)
		{
			this.Close(false);
		}

		protected internal override string ApplyConfig(ConfigSource setting)
		{
			return this.ApplySetting(setting);
		}

		protected internal virtual string ApplySetting(ConfigSource setting)
		{
			// The socket settings are the connection's; the others go to the session below.
			if (setting.NameEquals("UseIPv6"))
			{
				if (setting.IsBare())
				{
					return "" + this.connection.GetUseIPv6();
				}
				this.connection.SetUseIPv6(setting.AsBool());
				return "";
			}
			return base.ApplyConfig(setting);
		}
	}
}
