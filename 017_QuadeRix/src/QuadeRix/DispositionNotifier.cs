using System;

using MelmeTro;
using MelmeTro.BeldeVio;

namespace QuadeRix
{
	internal sealed class DispositionNotifier : As2Receiver, IBulkWriter, IRowWriter2, IClientSession
	{
		internal struct ResultHolder {
			internal ClientOptions Payload;
		}
		private PgpHashProcessorBase TransportSocket;

		public DispositionNotifier(object owner, object syncRoot) : base(owner, syncRoot)
		{
			InitializeProtocol();
			SetOwner(owner);
		}

		public string userName;
		public string recipientAddress;
		public string senderAddress;
		public string popServer;
		public string smtpServer;
		public string smtpUser;
		public string smtpPassword;
		public int popPort;
		public int smtpPort;
		private bool detachedSignature;

		internal struct EngineHolder {
			internal RemoteClient W;
			internal FileStreamProcessorBase G;
		}
		private EngineHolder session;

		public override void SetOwner(object value)
		{
			if (value is RemoteClient) session.W = (RemoteClient)value;

			base.SetOwner(value);
		}
		
		public override void Prepare()
		{
			TransportSocket.GetSyncObject();
			requestStream = new ByteArrayStream(TransportSocket.GetBodyBytes());
			SetRequestHeaders(TransportSocket.GetHeaderList());
			recipientAddress = TransportSocket.GetFromText();
			senderAddress = TransportSocket.GetToText();
		}
		
		private void LogResponses()
		{
			logger.WriteText(".log", "---BEGIN RESPONSE---\r\n");
			logger.WriteText(".log", "From: " + senderAddress + SessionBase.NewLine);
			logger.WriteText(".log", "To: " + recipientAddress + SessionBase.NewLine);
			logger.WriteText(".log", "Subject: Message Disposition Notification for " + GetMessageId() + SessionBase.NewLine);
			logger.WriteText(".log", "<Note: this is not the complete list of SMTP headers.>");
			logger.WriteText(".log", "\r\n\r\n");
			logger.WriteBytes(".log", receipt.GetBytes());
			logger.WriteText(".log", "\r\n---END RESPONSE---\r\n");
		}
		
		private void PrepSocket()
		{
			if (smtpServer != "")
			{
				session.G.SetHeaderTextChecked(smtpServer);
			}
			else
			{
				session.G.SetHeaderTextChecked(userName);
			}
			session.G.SetTimeout5(smtpPort);
			if (smtpUser != "")
			{
				session.G.SetAuthUser(smtpUser);
			}
			if (smtpPassword != "")
			{
				session.G.SetPassword(smtpPassword);
			}
			session.G.SetLocalHost(GetRemoteName());
		}
		
		public override void SendResponse()
		{
			System.Exception exception = null;
			try
			{
				if (GetEncryptionType())
				{
					PrepSocket();
					session.G.Quit();
				}
			}
			catch (ConnectionException ex)
			{
				exception = ex;
			}

			if (inSituResult != null)
				FinishInSitu(exception as ConnectionException);
			
			if (exception as ConnectionException != null)
				throw (ConnectionException)exception;
		}
		
		public void SetResponseText(string addr)
		{
			if (GetEncryptionType())
				session.G.SetLocalFilePath(addr);
		}

		public void Configure(string addr)
		{
			PrepSocket();
			session.G.SendQueuedFiles(addr);
		}
		
		public bool GetEncryptionType()
		{
			if (!logger.IsPathSet() && logDirectory != "")
			{
				logger = new LogFile();
				logger.OpenLogFile(this);
			}
			if (base.dispositionNotificationTo == "")
			{
				logger.WriteText(".log", "No response was requested. Finished!");
				return false;
			}
			try
			{
				session.G.SetFrom(senderAddress);
				session.G.SetToAddress(recipientAddress);
				session.G.SetSubject("Message Disposition Notification for " + GetMessageId());
				session.G.SetMessageId("*");
				session.G.SetOtherHeaders(receipt.GetContent());
				session.G.SetBodyBytes(receipt.GetBytes());
				if (logger.IsPathSet())
					LogResponses();
				
				return true;
			}
			catch (ConnectionException exception)
			{
				System.Exception ex = exception;
				
				if (logger.IsPathSet())
				{
					logger.WriteText(".log", "\r\n\r\nFAILURE: " + ((ConnectionException)ex).Describe());
					logger.WriteText(".err", "FAILURE: " + ((ConnectionException)ex).Describe());
				}
				throw (ConnectionException)ex;
			}
		}

		protected internal override string GetToAddress()
		{
			return recipientAddress;
		}

		protected internal override string GetFromAddress()
		{
			return senderAddress;
		}

		public void OnResult(int wParam, string lParam)
		{
			if (session.W != null)
				session.W.OnStatusChanged(wParam, lParam);
		}

		public void WriteRecord(string szSource, int wParam, string lParam)
		{
			if (session.W != null)
				session.W.OnLogMessage(szSource, wParam, lParam);
		}

		protected internal override string ApplyConfigProperty(OptionSet attrlist)
		{
			if (attrlist.Is("AcceptAnyServerCert") || attrlist.Is("AcceptAnySSLServerCert"))
			{
				if (attrlist.IsValueRequest())
				{
					return TransportSocket.Hd().ToString();
				}
				TransportSocket.UD(attrlist.AsBool());
				session.G.SetAcceptAnyServerCert(attrlist.AsBool());
				return "";
			}
			else if (attrlist.Is("SMTPPort"))
			{
				if (attrlist.IsValueRequest())
				{
					return smtpPort.ToString();
				}
				smtpPort = attrlist.AsInt();
				return "";
			}
			else if (attrlist.Is("POPPort"))
			{
				if (attrlist.IsValueRequest())
				{
					return popPort.ToString();
				}
				popPort = attrlist.AsInt();
				return "";
			}
			else if (attrlist.Is("SMTPServer"))
			{
				if (attrlist.IsValueRequest())
				{
					return "" + smtpServer;
				}
				smtpServer = attrlist.AsRawText();
				return "";
			}
			else if (attrlist.Is("POPServer"))
			{
				if (attrlist.IsValueRequest())
				{
					return "" + popServer;
				}
				popServer = attrlist.AsRawText();
				return "";
			}
			else if (attrlist.Is("SMTPUser"))
			{
				if (attrlist.IsValueRequest())
				{
					return "" + smtpUser;
				}
				smtpUser = attrlist.AsRawText();
				return "";
			}
			else if (attrlist.Is("SMTPPassword"))
			{
				if (attrlist.IsValueRequest())
				{
					return "" + smtpPassword;
				}
				smtpPassword = attrlist.AsRawText();
				return "";
			}
			else if (attrlist.Is("SMTPAuthMechanism"))
			{
				if (attrlist.IsValueRequest())
				{
					return session.G.GetAttachments().ToString();
				}
				session.G.SetPhase(attrlist.AsInt());
				return "";
			}
			else if (attrlist.Is("SecAuthMechanism"))
			{
				if (attrlist.IsValueRequest())
				{
					return session.G.GetStartMode().ToString();
				}
				((ProxyClient)session.G).GetRecipient(attrlist.AsInt());
				return "";
			}
			else if (attrlist.Is("DetachedSignature"))
			{
				if (attrlist.IsValueRequest())
				{
					return detachedSignature.ToString();
				}
				detachedSignature = attrlist.AsBool();
				return "";
			}
			else if (attrlist.Is("SMTPUseIPv6"))
			{
				if (attrlist.IsValueRequest())
				{
					return session.G.GetDefaultHost().ToString();
				}
				session.G.SetConnected(attrlist.AsBool());
				return "";
			}
			else if (attrlist.Is("POPUseIPv6"))
			{
				if (attrlist.IsValueRequest())
				{
					return TransportSocket.GetDefaultHost().ToString();
				}
				TransportSocket.SetConnected(attrlist.AsBool());
				return "";
			}
			else
				return base.ApplyConfigProperty(attrlist);
		}

		public override void SetRemoteName(string value)
		{
			TransportSocket.SetLocalHost(value);
		}

		public override string GetRemoteName()
		{
			return TransportSocket.GetLocalHost();
		}

		public void SetSubject(string value)
		{
			recipientAddress = value;
		}

		public string GetRecipient()
		{
			return recipientAddress;
		}

		public void SetSender(string value)
		{
			senderAddress = value;
		}

		public string GetAttachments()
		{
			return senderAddress;
		}

		public string GetTimeoutValue()
		{
			return TransportSocket.GetReplyTo();
		}

		public int GetCount()
		{
			return TransportSocket.GetMessageCount();
		}

		public string GetSignatureAlgorithm()
		{
			return TransportSocket.GetDateText();
		}

		public string HasValidHeader()
		{
			return TransportSocket.GetFromText();
		}

		public string GetBody()
		{
			return TransportSocket.GetCcList();
		}

		public void SetTimeout4(int value)
		{
			TransportSocket.@do(value);
			if (TransportSocket.IsSessionConnected())
			{
				TransportSocket.TryReadLine();
			}
		}

		public int ThrowPendingErrors()
		{
			return TransportSocket.GetMessageNumber();
		}

		public string GenerateKeyParameters()
		{
			return TransportSocket.GetMessageId();
		}

		public int GetTimestamp()
		{
			return TransportSocket.GetLineCount();
		}

		public string GetCharacterSet()
		{
			return TransportSocket.GetSubjectText();
		}

		public string GetFileName()
		{
			return TransportSocket.GetBodyText();
		}

		public string GetAddress()
		{
			return TransportSocket.GetToText();
		}

		public string GetHashAlgorithm()
		{
			return TransportSocket.GetSubject();
		}

		public void SetHeader(string value)
		{
			TransportSocket.WriteString(value);
		}

		public string GetDelimiter()
		{
			return TransportSocket.GetUserName();
		}

		public void WriteString(string value)
		{
			TransportSocket.z(value);
		}

		public string GetDefaultName()
		{
			return TransportSocket.GetPassword();
		}

		public void ApplyTransport()
		{
			if (popServer != "")
			{
				TransportSocket.SetServerName(popServer);
			}
			else
			{
				TransportSocket.SetServerName(userName);
			}
			TransportSocket.P(popPort);
			TransportSocket.GetSignatureAlgorithm();
			int count = TransportSocket.GetMessageCount();
			if (count > 0)
			{
				TransportSocket.@do(count);
				TransportSocket.TryReadLine();
			}
		}

		public override void InitializeProtocol()
		{
			base.InitializeProtocol();
			userName = "";
			recipientAddress = "";
			senderAddress = "";
			popServer = "";
			smtpServer = "";
			smtpUser = "";
			smtpPassword = "";
			popPort = 110;
			smtpPort = 25;
			TransportSocket = new PgpHashProcessorBase(this, syncObject);
			session.G = new FileStreamProcessorBase(this, syncObject);
			try
			{
				TransportSocket.GetRecipient(3);
				((ProxyClient)session.G).GetRecipient(3);
			}
			catch (ConnectionException)
			{
			}
			as2FromHeaderName = "";
			as2ToHeaderName = "";
			as2VersionHeaderName = "";
			closeStreamAfterProcessing = true;
		}

		public void Reset()
		{
			TransportSocket.MarkComplete();
		}

		public bool IsActive()
		{
			return TransportSocket.IsSessionConnected();
		}

		public void SetCloseStream(bool value)
		{
			TransportSocket.ToggleConnection(value);
		}

		public void Close2()
		{
			TransportSocket.GetSigningCertificate();
		}

		public string GetUserName()
		{
			return userName;
		}

		public void AddSignedElementId(string value)
		{
			userName = value;
		}

		public override void SetMasterThread(bool value)
		{
			base.SetMasterThread(value);
			if (TransportSocket != null)
				TransportSocket.SetMasterThread(value);
			if (session.G != null)
				session.G.SetMasterThread(value);
		}

		public void WriteText(string szSource, string lParam)
		{
			if (session.W != null)
				session.W.OnHeaderReceived(szSource, lParam);
		}

		public void OnIdleTick(int wParam, int lParam)
		{
		}

		public void OnPollTick(int wParam, string lParam)
		{
		}

		public void WriteIndex(int wParam, string lParam, int index)
		{
		}

		public void FlushRows(string value)
		{
		}

		public void SetColumn(int wParam, string lParam)
		{
			if (session.W != null)
				session.W.OnProgress(wParam, lParam);
		}

		public void OnCompleted()
		{
			if (session.W != null)
				session.W.OnConnected();
		}

		public void WriteRange(int wParam, long position, int length)
		{
			if (session.W != null)
				session.W.OnBytesTransferred(position);
		}

		public void WriteBlockFlagged(int wParam, long position, int length, byte[] data, bool flag)
		{
			if (session.W != null)
				session.W.OnBytesTransferred(position);
		}

		public void OnFinished()
		{
			if (session.W != null)
				session.W.OnDisconnected();
		}

		public void NotifyMessage(string message)
		{
			if (session.W != null)
				session.W.OnMessageReceived(message);
		}

		public void NotifyAttachments(byte[] data, string charSet, string mimeType, string fileName, bool[] bHeaderFlags)
		{
			if (session.W != null)
				session.W.OnDataReceived(data, charSet, mimeType, fileName, bHeaderFlags);
		}

		public void SetCertificate(FirewallSettings body)
		{
			if (TransportSocket != null)
				TransportSocket.ChangeFirewall(body);
			if (session.G != null)
				session.G.ChangeFirewall(body);
		}

		public FirewallSettings GetCertificate()
		{
			FirewallSettings body = null;

			if (TransportSocket != null)
				body = TransportSocket.GetFirewallConfig();
			else if (session.G != null)
				body = session.G.GetFirewallConfig();

			return body;
		}

		public void SetCredential(CertificateRecord value)
		{
			TransportSocket.SetTrustedServerCertificate(value);
			session.G.SetTrustedServerCertificate(value);
		}

		public CertificateRecord GetSecureStream()
		{
			return TransportSocket.GetTrustedServerCertificate();
		}

		public CertificateRecord GetSecureSocket()
		{
			return TransportSocket.GetPeerCertificate();
		}

		public int GetRetryLimit()
		{
			return TransportSocket.GetStartMode();
		}

		public void SetRetryLimit(int value)
		{
			TransportSocket.GetRecipient(value);
			((ProxyClient)session.G).GetRecipient(value);
		}

		protected internal override OutputSettings CreateResult()
		{
			return FindInSituResult(GetRecipient(), GetAttachments());
		}
	}
}
