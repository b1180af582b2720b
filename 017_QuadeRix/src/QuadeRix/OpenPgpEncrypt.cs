using System;
using System.Collections;
using System.Security.Cryptography;
using System.IO;
using MelmeTro;
using System.Security.Cryptography.X509Certificates;
using nsoftware.Sys.Internal.Public;

namespace QuadeRix
{
	internal class PgpStreamProcessorBase : MimeMessageWriter
	{
		internal PgpProcessor Host;
		internal bool ClearSignature;
		internal IRemoteWriter Callbacks;
		public PgpStreamProcessorBase(System.Object owner, System.Object context) : base(owner, context)
		{
		}

		// The component's SSL client, accepted and received server certificates, under the names
		// HtmlMailer (GetClientCert ...) and ConnectionProxy (GetSslAcceptCertificate ...) call.
		public CertificateRecord GetClientCert() { return GetSslCertificate(); }
		public void SetClientCert(CertificateRecord certificate) { SetSslCertificate(certificate); }
		public CertificateRecord GetAcceptServerCert() { return GetTrustedCertificate(); }
		public void SetAcceptServerCert(CertificateRecord certificate) { SetTrustedCertificate(certificate); }
		public CertificateRecord GetServerCert() { return GetServerCertificate(); }
		public CertificateRecord GetSslAcceptCertificate() { return GetTrustedCertificate(); }
		public void SetSslAcceptCertificate(CertificateRecord certificate) { SetTrustedCertificate(certificate); }
		public CertificateRecord GetSslServerCertificate() { return GetServerCertificate(); }
		// The same certificates under the names PortConnection calls (GetKeyRecord ...), in the same order.
		public CertificateRecord GetKeyRecord() { return GetTrustedCertificate(); }
		public void SetCertificate(CertificateRecord certificate) { SetTrustedCertificate(certificate); }
		public CertificateRecord GetCertStoreRecord() { return GetSslCertificate(); }
		public void SetKeyStoreRecord(CertificateRecord certificate) { SetSslCertificate(certificate); }
		public CertificateRecord GetPfxRecord() { return GetServerCertificate(); }
		// The connected state and SSL start mode under the names HtmlMailer (first) and PortConnection call.
		public bool IsConnectedState() { return IsConnected(); }
		public bool IsSecureMode() { return IsConnected(); }
		public void SetSecureMode(bool connect) { SetConnectedState(connect); }
		public int GetStartMode() { return GetSslStartMode(); }
		public int GetSslMode() { return GetSslStartMode(); }
	}
	internal class PgpProcessorBase : SmtpSession
	{
		internal PgpProcessor Host;
		internal bool ClearSignature;
		internal TextBuffer2 Message;
		private string messageText = "";
		private ArrayList attachments = new ArrayList();
		/// <summary>The MIME headers of the message being sent, added to the other headers.</summary>
		private string mimeHeaders = "";
		public PgpProcessorBase(System.Object owner, System.Object context) : base(owner, context)
		{
		}

		// The mailer's message text and attached files under the names MailSessionClient,
		// ConnectSession and the PGP signer call them; when sent, the text and the files go out
		// as one multipart/mixed message.
		public new string GetRecipients() { return messageText; }
		public new void SendCommand(string value) { messageText = value != null ? value : ""; }
		public new ArrayList SendSaml() { return attachments; }
		public new int SendSend() { return attachments.Count; }
		public Attachment GetAttachment(int index) { return (Attachment)attachments[index]; }
		protected internal virtual bool IsMultipartEnabled() { return true; }
		public bool GetUseSsl() { return IsSessionConnected(); }
		public void SetUseSsl(bool value) { ToggleConnection(value); }
		public bool dJ() { return IsIdle(); }
		public void Abort2() { Abort(); }

		public override string GetMessageText()
		{
			string headers = base.GetMessageText();
			if (mimeHeaders.Length == 0)
			{
				return headers;
			}
			if (headers.Length > 0 && !headers.EndsWith("\r\n"))
			{
				headers += "\r\n";
			}
			return headers + mimeHeaders;
		}

		/// <summary>Builds the message from its text and attachments, then sends it.</summary>
		public override void Quit()
		{
			if (attachments.Count == 0)
			{
				mimeHeaders = "";
				SetBodyText(messageText);
			}
			else
			{
				string[][] mixed = new string[attachments.Count + 1][];
				mixed[0] = MimeMessageWriter.TextPart("text/plain", messageText);
				for (int index = 0; index < attachments.Count; index++)
				{
					mixed[index + 1] = MimeMessageWriter.AttachmentPart(GetAttachment(index));
				}
				string[] part = MimeMessageWriter.Multipart("mixed", mixed);
				mimeHeaders = "MIME-Version: 1.0\r\n" + part[0];
				SetBodyBytes(System.Text.Encoding.ASCII.GetBytes(part[1]));
			}
			try
			{
				base.Quit();
			}
			finally
			{
				mimeHeaders = "";
			}
		}
	}
	internal sealed class PgpSigningProcessor : PgpProcessorBase, ProcessEventSink
	{
		private bool processAttachments;
		private PolicyInformation.ValueHolder callbackHolder;
		public PgpSigningProcessor(System.Object owner, System.Object context) : base(owner, context)
		{
			callbackHolder = new PolicyInformation.ValueHolder();
			Message = new TextBuffer2();
			callbackHolder.Value = null;
			Host = new PgpProcessor(this, context);
			if (owner is IRemoteReader)
			{
				callbackHolder.Value = (IRemoteReader)owner;
			}
			processAttachments = false;
			ClearSignature = true;
			Message.Reset();
		}
		public System.String GetAttachments()
		{
			System.Object value = Host.GetDefaultAlgorithm();
			return (System.String)value;
		}
		public void GetConfigValue(System.String value)
		{
			Host.v(value);
		}
		public System.String GetSigningCertificate2()
		{
			System.Object value = Host.GetDefaultCompression();
			return value as System.String;
		}
		public void SetOutputPath(System.String value)
		{
			Host.E(value);
		}
		public System.String GetSigningCertificate()
		{
			System.Object value = Host.GetPassphraseHash();
			return value as System.String;
		}
		public void SetUserId(System.String value)
		{
			Host.c(value);
		}
		public ElementList HasValidHeader()
		{
			System.Object value = Host.GetSignatureAlgorithm();
			return (ElementList)value;
		}
		public ElementList GetFileSize()
		{
			System.Object value = Host.GetRecipientList();
			return (ElementList)value;
		}
		public void IsDeliveryMode()
		{
			Execute(1);
		}
		public void GetDefaultHost()
		{
			Execute(0);
		}
		public void MarkComplete()
		{
			Execute(2);
		}
		protected internal override System.String ApplyConfigProperty(OptionSet option)
		{
			System.Object result;
			if (option.Is("processAttachments"))
			{
				if (option.IsValueRequest())
				{
					result = MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", (object)processAttachments, 22, 27);
					return result as System.String;
				}
				processAttachments = option.AsBool();
			}
			else
			{
				if (option.Is("Comment"))
				{
					if (option.IsValueRequest())
					{
						result = PathAndCryptoSupport.JoinPaths<System.String, System.String>("", Message.GetText(), 233, 206);
						return result as System.String;
					}
					Message.Set(option.AsString());
				}
				else
				{
					if (option.Is("ClearSignature"))
					{
						if (option.IsValueRequest())
						{
							result = MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", (object)ClearSignature, 1010, 1023);
							return result as System.String;
						}
						ClearSignature = option.AsBool();
					}
					else
					{
						if (option.Is("CompressionLevel") || option.Is("") || option.Is("LogLevel") || option.Is("VersionHeader") || option.Is("AutoSelectDSASignatureHashAlgorithm"))
						{
							result = Host.wg(option);
							return result as System.String;
						}
						result = base.ApplyConfigProperty(option);
						return result as System.String;
					}
				}
			}
			result = System.String.Empty;
			return (System.String)result;
		}
		protected internal override System.Boolean IsMultipartEnabled()
		{
			System.Boolean result = default(System.Boolean);
			result = false;
			return result;
		}
		private void ProcessMessage(int mode)
		{
			TextBuffer2 buffer = new TextBuffer2();
			buffer.P(timeoutWaiter.EncodeString(GetRecipients()));
			Host.wu((StreamWrapper)null);
			Host.I((System.String)null);
			Host.F(buffer.ToArray());
			PgpMessageTools.ApplyOutputMode(Host, mode, ClearSignature, buffer);
			SendCommand(buffer.GetText());
		}
		private void ProcessAttachments(int mode)
		{
			ProcessMessage(mode);
			Host.j(false);
			if (mode == 1)
			{
				Host.w(true);
			}
			else
			{
				Host.w(false);
			}
			int count = SendSend();
			bool fromStream = false;
			long available = 0L;
			int i;
			for (i = 0; i < count; i = i + 1)
			{
				if (EncodeStream.GetStringLength<System.String>(GetAttachment(i).IsDirty2(), 161, 150) > 0)
				{
					fromStream = false;
					Host.I(GetAttachment(i).IsDirty2());
					Host.wu((StreamWrapper)null);
				}
				else
				{
					fromStream = true;
					try
					{
						available = GetAttachment(i).GetAttachmentInfo().GetAvailable();
					}
					catch (System.IO.IOException managedException)
					{
						throw new ConnectionException(managedException);
					}
					Host.b("CloseInputStreamAfterProcess=false");
					Host.wu(GetAttachment(i).GetAttachmentInfo());
					Host.I((System.String)null);
				}
				Host.F(SessionBase.emptyBytes);
				Host.AddSignedElementId((System.String)null);
				if (mode == 1 || mode == 2)
				{
					if (mode == 1)
					{
						Host.SetModeSignStart();
					}
					else
					{
						Host.SetModeCompress();
					}
					System.String fileName = GetAttachment(i).GetFileName();
					GetAttachment(i).SetAttachmentInfo(new ByteArrayStream(Host.GetInputMessageBytes()));
					GetAttachment(i).SetFileName(PathAndCryptoSupport.JoinPaths<System.String, System.String>(fileName, ".pgp", 559, 520));
					if (TextHelper2.Matches<System.String, System.String>(GetAttachment(i).GetFrameworkLabel(), fileName, 500, 451))
					{
						GetAttachment(i).SetName(PathAndCryptoSupport.JoinPaths<System.String, System.String>(fileName, ".pgp", 609, 582));
					}
				}
				else
				{
					if (mode == 0)
					{
						Host.D(true);
						Host.SetModeEncrypt();
						SessionHandler.CollectState<System.Collections.ArrayList, System.Object>(SendSaml(), new Attachment(PathAndCryptoSupport.JoinPaths<System.String, System.String>(GetAttachment(i).GetFileName(), ".sig", 808, 783), new ByteArrayStream(Host.GetInputMessageBytes())), 181, 208);
						if (fromStream)
						{
							try
							{
								GetAttachment(i).GetAttachmentInfo().SeekTo(-available);
							}
							catch (System.IO.IOException managedException)
							{
								throw new ConnectionException(managedException);
							}
						}
					}
				}
			}
		}
		private void Execute(int mode)
		{
			Host.j(true);
			PgpMessageTools.SetHeaders(Host, Message.GetText(), ((SessionBase)this).GetSigningCertificate());
			if (processAttachments)
			{
				ProcessAttachments(mode);
			}
			else
			{
				ProcessMessage(mode);
			}
		}
		// The processor's events, under the names PgpProcessor raises them by.
		void ProcessEventSink.O(int code, string message) { OnResult(code, message); }
		void ProcessEventSink.ui(string userId, string keyId, string[] passphrase) { OnProgress(userId, keyId, passphrase); }
		void ProcessEventSink.K(long total, int percent, int direction, bool[] cancel) { OnBytesProcessed(total, percent, direction, cancel); }
		void ProcessEventSink.QN(string keyId, string algorithm) { OnFileStart(keyId, algorithm); }
		void ProcessEventSink.uu(string keyId, string hashAlgorithm, string publicKeyAlgorithm) { OnFileEnd(keyId, hashAlgorithm, publicKeyAlgorithm); }
		void ProcessEventSink.Yg(string message) { OnMessage5(message); }
		void ProcessEventSink.Ql(string keyId, int status) { OnError(keyId, status); }
		public void OnProgress(System.String name, System.String value, System.String[] values)
		{
			if (callbackHolder.Value != null)
			{
				callbackHolder.Value.OnMessageReceived(name, value, values);
			}
		}
		public void OnMessage5(System.String message)
		{
			if (callbackHolder.Value != null)
			{
				callbackHolder.Value.OnAuthenticated(message);
			}
		}
		public void OnBytesProcessed(System.Int64 bytesProcessed, System.Int32 percentDone, System.Int32 total, System.Boolean[] cancel)
		{
			if (callbackHolder.Value != null)
			{
				callbackHolder.Value.OnTimeout(bytesProcessed, percentDone);
			}
		}
		public void OnFileStart(System.String name, System.String value)
		{
		}
		public void OnFileEnd(System.String name, System.String first, System.String second)
		{
		}
		public void OnError(System.String message, System.Int32 code)
		{
		}
	}
	internal sealed class PgpEncryptionProcessor : PgpStreamProcessorBase, ProcessEventSink
	{
		private MelmeTro.api.requests_rsd.ConfigHolder config;
		public PgpEncryptionProcessor(System.Object owner, System.Object context) : base(owner, context)
		{
			MelmeTro.api.requests_rsd.ConfigHolder _tmp858 = new MelmeTro.api.requests_rsd.ConfigHolder();
			config = _tmp858;
			TextBuffer2 _tmp859 = new TextBuffer2();
			config.Options = _tmp859;
			Callbacks = null;
			PgpProcessor _tmp860 = new PgpProcessor(this, context);
			Host = _tmp860;
			if (owner is IRemoteWriter)
			{
				Callbacks = (IRemoteWriter)owner;
			}
			ClearSignature = false;
			bool _tmp862 = true;
			config.IsEnabled = _tmp862;
			config.Options.Reset();
		}
		public System.String CloseStreams()
		{
			System.Object _tmp853 = Host.GetDefaultAlgorithm();
			return _tmp853 as System.String;
		}
		public void SetPassphrase(System.String value)
		{
			Host.v(value);
		}
		// The ASCII armor setting of the PGP engine, under the names ConnectionProxy calls.
		public bool GetAsciiArmor() { return Host.GetTimeoutValue(); }
		public void SetAsciiArmor(bool value) { Host.SetAsciiArmor(value); }
		public System.String GetDefaultHost()
		{
			System.Object _tmp854 = Host.GetDefaultCompression();
			return (System.String)_tmp854;
		}
		public void SetTargetFilePath(System.String value)
		{
			Host.E(value);
		}
		public System.String HasValidHeader()
		{
			System.Object _tmp855 = Host.GetPassphraseHash();
			return _tmp855 as System.String;
		}
		public void EnsureParentDirectory(System.String value)
		{
			Host.c(value);
		}
		public ElementList GetOutputStream()
		{
			System.Object _tmp856 = Host.GetSignatureAlgorithm();
			return _tmp856 as ElementList;
		}
		public ElementList TryReadLine()
		{
			System.Object _tmp857 = Host.GetRecipientList();
			return (ElementList)_tmp857;
		}
		public void GetAttachments()
		{
			Execute(1);
		}
		public void GetSigningCertificate()
		{
			Execute(0);
		}
		public void GetResponseText()
		{
			Execute(2);
		}
		protected internal override System.String ApplyConfigProperty(OptionSet option)
		{
			System.Object result;
			if (option.Is("processAttachments"))
			{
				if (option.IsValueRequest())
				{
					result = MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", (object)ClearSignature, 617, 612);
					return result as System.String;
				}
				ClearSignature = option.AsBool();
			}
			else
			{
				if (option.Is("Comment"))
				{
					if (option.IsValueRequest())
					{
						result = PathAndCryptoSupport.JoinPaths<System.String, System.String>("", config.Options.GetText(), 50, 21);
						return result as System.String;
					}
					config.Options.Set(option.AsString());
				}
				else
				{
					if (option.Is("ClearSignature"))
					{
						if (option.IsValueRequest())
						{
							result = MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", (object)config.IsEnabled, 164, 169);
							return result as System.String;
						}
						config.IsEnabled = option.AsBool();
					}
					else
					{
						if (option.Is("CompressionLevel") || option.Is("EncryptionAlgorithm") || option.Is("LogLevel") || option.Is("VersionHeader") || option.Is("AutoSelectDSASignatureHashAlgorithm"))
						{
							result = Host.wg(option);
							return result as System.String;
						}
						result = base.ApplyConfigProperty(option);
						return result as System.String;
					}
				}
			}
			result = System.String.Empty;
			return (System.String)result;
		}
		protected internal override System.Boolean IsTempFileEnabled()
		{
			System.Boolean result = default(System.Boolean);
			result = false;
			return result;
		}
		private void ProcessMessage(int mode)
		{
			TextBuffer2 buffer = new TextBuffer2();
			buffer.P(timeoutWaiter.EncodeString(GetRecipientList()));
			Host.wu((StreamWrapper)null);
			Host.I((System.String)null);
			Host.F(buffer.ToArray());
			PgpMessageTools.ApplyOutputMode(Host, mode, config.IsEnabled, buffer);
			SetToAddress(buffer.GetText());
		}
		private void ProcessAttachments(int mode)
		{
			ProcessMessage(mode);
			if (mode == 1)
			{
				Host.w(true);
				Host.j(true);
			}
			else
			{
				Host.j(false);
				Host.w(false);
			}
			int count = GetHeaders();
			bool fromStream = false;
			long available = 0L;
			int i;
			for (i = 0; i < count; i = i + 1)
			{
				if (EncodeStream.GetStringLength<System.String>(GetAttachment(i).IsDirty2(), 736, 727) > 0)
				{
					fromStream = false;
					Host.I(GetAttachment(i).IsDirty2());
					Host.wu((StreamWrapper)null);
				}
				else
				{
					fromStream = true;
					try
					{
						available = GetAttachment(i).GetAttachmentInfo().GetAvailable();
					}
					catch (System.IO.IOException managedException)
					{
						throw new ConnectionException(managedException);
					}
					Host.b("CloseInputStreamAfterProcess=false");
					Host.wu(GetAttachment(i).GetAttachmentInfo());
					Host.I((System.String)null);
				}
				Host.F(SessionBase.emptyBytes);
				Host.AddSignedElementId((System.String)null);
				if (mode == 1 || mode == 2)
				{
					if (mode == 1)
					{
						Host.SetModeSignStart();
					}
					else
					{
						Host.SetModeCompress();
					}
					GetAttachment(i).SetAttachmentInfo(new ByteArrayStream(Host.GetInputMessageBytes()));
					GetAttachment(i).SetFileName(PathAndCryptoSupport.JoinPaths<System.String, System.String>(GetAttachment(i).GetFileName(), ".pgp", 346, 381));
				}
				else
				{
					if (mode == 0)
					{
						Host.D(true);
						Host.SetModeEncrypt();
						SessionHandler.CollectState<System.Collections.ArrayList, System.Object>(GetRecipients(), new Attachment(PathAndCryptoSupport.JoinPaths<System.String, System.String>(GetAttachment(i).GetFileName(), ".sig", 538, 573), new ByteArrayStream(Host.GetInputMessageBytes())), 79, 42);
						if (fromStream)
						{
							try
							{
								GetAttachment(i).GetAttachmentInfo().SeekTo(-available);
							}
							catch (System.IO.IOException managedException)
							{
								throw new ConnectionException(managedException);
							}
						}
					}
				}
			}
		}
		private void Execute(int mode)
		{
			Host.j(true);
			PgpMessageTools.SetHeaders(Host, config.Options.GetText(), ((SessionBase)this).GetSigningCertificate());
			if (ClearSignature)
			{
				ProcessAttachments(mode);
			}
			else
			{
				ProcessMessage(mode);
			}
		}
		// The processor's events, under the names PgpProcessor raises them by.
		void ProcessEventSink.O(int code, string message) { OnResult(code, message); }
		void ProcessEventSink.ui(string userId, string keyId, string[] passphrase) { OnProgress(userId, keyId, passphrase); }
		void ProcessEventSink.K(long total, int percent, int direction, bool[] cancel) { OnBytesProcessed(total, percent, direction, cancel); }
		void ProcessEventSink.QN(string keyId, string algorithm) { OnFileStart(keyId, algorithm); }
		void ProcessEventSink.uu(string keyId, string hashAlgorithm, string publicKeyAlgorithm) { OnFileEnd(keyId, hashAlgorithm, publicKeyAlgorithm); }
		void ProcessEventSink.Yg(string message) { OnMessage6(message); }
		void ProcessEventSink.Ql(string keyId, int status) { OnError(keyId, status); }
		public void OnProgress(System.String name, System.String value, System.String[] values)
		{
			if (Callbacks != null)
			{
				Callbacks.ForwardListEvent(name, value, values);
			}
		}
		public void OnMessage6(System.String message)
		{
			if (Callbacks != null)
			{
				Callbacks.ForwardText(message);
			}
		}
		public void OnBytesProcessed(System.Int64 bytesProcessed, System.Int32 percentDone, System.Int32 total, System.Boolean[] cancel)
		{
			if (Callbacks != null)
			{
				Callbacks.ForwardProgressEvent(bytesProcessed, percentDone);
			}
		}
		public void OnFileStart(System.String name, System.String value)
		{
		}
		public void OnFileEnd(System.String name, System.String first, System.String second)
		{
		}
		public void OnError(System.String message, System.Int32 code)
		{
		}

		internal static string[] GetAllKeys<T0>(T0 collection, int key1, int key2) where T0 : System.Collections.Specialized.NameValueCollection
		{
			return collection.AllKeys;
		}
	}
	internal class PgpVerifyProcessorBase : ImapClient
	{
		internal PgpProcessor Host;
		internal MimeMessage Verifier;
		internal bool ClearSignature;
		internal TextBuffer2 Message;
		internal IRemoteSession Callbacks;
		public PgpVerifyProcessorBase(System.Object owner, System.Object context) : base(owner, context)
		{
		}

		// The component's SSL accepted, client and received server certificates, under the names
		// MailClientWrapper calls.
		public CertificateRecord GetKeyStore() { return GetTrustedCertificate(); }
		public void SetKeyStore(CertificateRecord certificate) { SetTrustedCertificate(certificate); }
		public CertificateRecord GetPrivateKeyStore() { return GetSslCertificate(); }
		public void SetPrivateKeyStore(CertificateRecord certificate) { SetSslCertificate(certificate); }
		public CertificateRecord GetSigningKeyStore() { return GetServerCertificate(); }

		// The IMAP settings, lists and actions under the names MailClientWrapper calls them
		// (MailClient calls ImapClient's own, and StartIdle); in the same order as ImapClient.
		public void SetEnabled(bool value) { SetAutoDecodeParts(value); }
		public void SetServerName(string command) { SendCustomCommand(command); }
		public bool IsAuthenticated() { return IsSessionConnected(); }
		public void SetTraceEnabled(bool value) { ToggleConnection(value); }
		public long GetMaxMessageSize() { return GetEndByte(); }
		public void SetMaxMessageSize(long value) { SetEndByte(value); }
		public string GetReplyTo() { return GetMailbox(); }
		public void SetFolderName(string value) { SetMailbox(value); }
		public string GetFromAddress() { return GetMailboxFlags(); }
		public int GetLineCount() { return GetMailPort(); }
		public void SetLineLimit(int value) { SetMailPort(value); }
		public string GetBody() { return GetMailServer(); }
		public void SetSubjectLine(string value) { SetMailServer(value); }
		public byte[] GetData() { return GetMessageBytes(); }
		public void SetData(byte[] value) { SetMessageBytes(value); }
		public string GetAuthor() { return GetMessageContentEncoding(); }
		public string GetCategory() { return GetMessageContentType(); }
		public int GetPriority() { return GetMessageCount(); }
		public string GetTitle() { return GetMessageDate(); }
		public string GetDescription() { return GetMessageInternalDate(); }
		public string GetKeywords() { return GetMessageFlags(); }
		public void SetKeywords(string value) { SetMessageFlags(value); }
		public string GetComments() { return GetMessageFrom(); }
		public ElementList GetAddresses() { return GetMessageHeaders(); }
		public string GetHostName() { return GetMessageHeadersString(); }
		public void SetHostName(string value) { SetMessageHeadersString(value); }
		public string GetSender() { return GetMessageId(); }
		public ElementList GetHeaders() { return GetMessageInfoList(); }
		public string GetSenderName() { return GetMessageInReplyTo(); }
		public string GetSenderAddress() { return GetMessageUid(); }
		public ElementList GetParts() { return GetMessagePartList(); }
		public ElementList GetBodies() { return GetRecipients(); }
		public string GetCharset() { return GetMessageReplyTo(); }
		public string GetEncoding() { return GetMessageSender(); }
		public string GetContentType() { return GetMessageSet(); }
		public void SetMimeType(string value) { SetMessageSet(value); }
		public long GetLargeSize() { return GetMessageSize(); }
		public string GetCompanyName() { return GetMessageSubject(); }
		public string GetLocation() { return GetMessageText(); }
		public void SetLocation(string value) { SetMessageText(value); }
		public bool IsHtml() { return GetOverwrite(); }
		public void SetHtml(bool value) { SetOverwrite(value); }
		public string GetDisplayName() { return GetPassword(); }
		public void SetDisplayName(string value) { SetPassword(value); }
		public bool IsSigned() { return IsPeekMode(); }
		public int GetFlags() { return GetRecentMessageCount(); }
		public string GetVersion() { return GetSortCriteria(); }
		public void SetVersion(string value) { SetSortCriteria(value); }
		public int GetSecurityMode() { return GetStartMode(); }
		public long GetSequenceNumber() { return GetStartByte(); }
		public void SetSequenceNumber(long value) { SetStartByte(value); }
		public int GetRetryCount() { return GetTimeoutSeconds(); }
		public bool IsPipelined() { return GetUidMode(); }
		public void SetPipelined(bool value) { SetUidMode(value); }
		public string GetServerGreeting() { return GetUidValidity(); }
		public string GetCapabilities() { return GetUser(); }
		public void SetFolderPath(string value) { SetUser(value); }
		public void Idle() { WaitShort(); }
		public void DeleteFolder(string partId) { FetchPartHeaders(partId); }
		public void Append() { FetchMessageText(); }
		public void GetStatus() { ListMailboxes(); }
		public void GetNamespace() { ListSubscribedMailboxes(); }
		public string GetFolderInfo(string date) { return FormatLocalDate(date); }
		public void GetCapability() { MoveToMailbox(); }
		public void StartTls() { Noop(); }
		public void Login(string newName) { RenameMailbox(newName); }
		public void Unselect() { SetFlags(); }
		public void Authenticate(string criteria) { Search(criteria); }
		public void GetServerId() { Select(); }
		public void UploadStream(StreamWrapper value) { SetMessageStream(value); }
		// IDLE starts as an action of its own; any action sent while it runs ends it (DONE).
		public void EnableExtension() { DoAction(ActionIdle); }
		public void StartIdle() { DoAction(ActionIdle); }
		public void MoveMessage() { DoAction(ActionNoop); }
		public void GetRecentMessages() { Subscribe(); }
		internal sealed class ProcessorContext
		{
			internal Ec2Client Context;
			internal ProcessorContext()
			{
			}
		}
	}
	internal sealed class PgpVerifyProcessor : PgpVerifyProcessorBase, ProcessEventSink
	{
		public PgpVerifyProcessor(System.Object owner, System.Object context) : base(owner, context)
		{
			TextBuffer2 _tmp915 = new TextBuffer2();
			Message = _tmp915;
			Callbacks = null;
			PgpProcessor _tmp916 = new PgpProcessor(this, context);
			Host = _tmp916;
			if (owner is IRemoteSession)
			{
				Callbacks = (IRemoteSession)owner;
			}
			MimeMessage _tmp917 = new MimeMessage(owner, context);
			Verifier = _tmp917;
			ClearSignature = true;
			Message.Reset();
		}
		public System.String GetState()
		{
			System.Object _tmp910 = Host.GetPassphraseHash();
			return (System.String)_tmp910;
		}
		public void SetUserId(System.String value)
		{
			Host.c(value);
		}
		public ElementList GetAttachments()
		{
			System.Object _tmp911 = Host.GetSignatureAlgorithm();
			return (ElementList)_tmp911;
		}
		public ElementList MarkComplete()
		{
			System.Object _tmp912 = Host.GetRecipientList();
			return _tmp912 as ElementList;
		}
		public ElementList HasValidHeader()
		{
			System.Object _tmp913 = Host.GetKeyList();
			return (ElementList)_tmp913;
		}
		public void GetLocalFilePath()
		{
			ProcessMessage();
		}
		public void GetDefaultHost()
		{
			ProcessMessage();
		}
		public void GetTimeoutValue()
		{
			ProcessMessage();
		}
		protected internal override System.String ApplyConfigProperty(OptionSet option)
		{
			System.Object result;
			if (option.Is("processAttachments"))
			{
				if (option.IsValueRequest())
				{
					result = MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", (object)ClearSignature, 609, 620);
					return result as System.String;
				}
				ClearSignature = option.AsBool();
			}
			else
			{
				if (option.Is("Comment"))
				{
					if (option.IsValueRequest())
					{
						result = PathAndCryptoSupport.JoinPaths<System.String, System.String>("", Message.GetText(), 956, 923);
						return result as System.String;
					}
				}
				else
				{
					if (option.Is("LogLevel") || option.Is("RequireValidSignature") || option.Is("VersionHeader") || option.Is(""))
					{
						result = Host.wg(option);
						return (System.String)result;
					}
					result = base.ApplyConfigProperty(option);
					return (System.String)result;
				}
			}
			result = System.String.Empty;
			return (System.String)result;
		}
		[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto)]
		internal struct CryptoHandleState
		{
			internal System.Boolean IsValid;
			internal System.Int32 Offset;
			internal System.Int32 Length;
			internal System.String Name;
			internal ByteBuffer6 Input;
			internal ByteBuffer6 Output;
			internal nsoftware.Sys.Internal.Public.SecHandle Handle;
			internal System.Object Payload;
			internal EntryCache Source;
			internal System.Boolean IsOpen;
		}
		private void ProcessMessage()
		{
			System.Object obj = new TextBuffer2();
			Verifier.SetHeaders(GetMessageHeaders());
			Verifier.SetBody(GetMessageBytes());
			Verifier.GetHashAlgorithm();
			if (PgpMessageTools.ContainsSignature(Verifier))
			{
				PgpMessageTools.WriteEncodedMessage(Verifier, Host, ClearSignature, timeoutWaiter.GetValue(), Message, (obj as TextBuffer2));
				SetMessageBytes((obj as TextBuffer2).ToArray(), false);
			}
			else
			{
				throw new ConnectionException(136, "The required message of OpenPGP could not be found.");
			}
		}
		// The processor's events, under the names PgpProcessor raises them by.
		void ProcessEventSink.O(int code, string message) { OnResult(code, message); }
		void ProcessEventSink.ui(string userId, string keyId, string[] passphrase) { OnProgress(userId, keyId, passphrase); }
		void ProcessEventSink.K(long total, int percent, int direction, bool[] cancel) { OnBytesProcessed(total, percent, direction, cancel); }
		void ProcessEventSink.QN(string keyId, string algorithm) { OnFileStart(keyId, algorithm); }
		void ProcessEventSink.uu(string keyId, string hashAlgorithm, string publicKeyAlgorithm) { OnFileEnd(keyId, hashAlgorithm, publicKeyAlgorithm); }
		void ProcessEventSink.Yg(string message) { OnMessage2(message); }
		void ProcessEventSink.Ql(string keyId, int status) { OnError(keyId, status); }
		public void OnProgress(System.String name, System.String value, System.String[] values)
		{
			if (Callbacks != null)
			{
				Callbacks.OnAttachmentAdded(name, value, values);
			}
		}
		public void OnMessage2(System.String message)
		{
			if (Callbacks != null)
			{
				Callbacks.OnFolderCreated(message);
			}
		}
		public void OnBytesProcessed(System.Int64 bytesProcessed, System.Int32 percentDone, System.Int32 total, System.Boolean[] cancel)
		{
			if (Callbacks != null)
			{
				Callbacks.OnSizeChanged(bytesProcessed, percentDone);
			}
		}
		public void OnFileStart(System.String name, System.String value)
		{
			if (Callbacks != null)
			{
				Callbacks.OnDateChanged(name, value);
			}
		}
		public void OnFileEnd(System.String name, System.String first, System.String second)
		{
			if (Callbacks != null)
			{
				Callbacks.OnRecipientChanged(name, first, second);
			}
		}
		public void OnError(System.String message, System.Int32 code)
		{
			if (Callbacks != null)
			{
				Callbacks.OnQuotaChanged(message, code);
			}
		}
	}
	internal class PgpHashProcessorBase : Pop3Session
	{
		/// <summary>The hash size in bits; the last two arguments are not used.</summary>
		internal static int GetHashSize<T0>(T0 hash, int check1, int check2) where T0 : System.Security.Cryptography.HashAlgorithm
		{
			return hash.HashSize;
		}

		internal bool ClearSignature;
		internal TextBuffer2 Message;
		public PgpHashProcessorBase(System.Object owner, System.Object context) : base(owner, context)
		{
		}

		// The component's SSL accepted, client and received server certificates, under the names
		// ConnectionSettings5 calls.
		public CertificateRecord GetKeyCertificate() { return GetTrustedCertificate(); }
		public void SetKeyCertificate(CertificateRecord certificate) { SetTrustedCertificate(certificate); }
		public CertificateRecord GetStoreCertificate() { return GetSslCertificate(); }
		public void SetStoreCertificate(CertificateRecord certificate) { SetSslCertificate(certificate); }
		public CertificateRecord GetStoreFileCertificate() { return GetServerCertificate(); }

		// The POP3 settings and actions under the names ConnectionSettings5 (first), ConnectionFacade3
		// and DispositionNotifier (second) call them; the wrappers take them in one order.
		public void SetHostName(string command) { SendCustomCommand(command); }
		public void dv(string command) { SendCustomCommand(command); }
		public bool IsSecure() { return IsSessionConnected(); }
		public void SetSecure(bool value) { ToggleConnection(value); }
		public void SetKeepAlive(bool value) { SetAllowBody(value); }
		public void dn(bool value) { SetAllowBody(value); }
		public string GetConnectionText() { return GetTargetFilePath(); }
		public string X() { return GetTargetFilePath(); }
		public void SetConnectionText(string value) { SetTargetFilePath(value); }
		public void SetServerStatus(int value) { SetServerPort(value); }
		public void P(int value) { SetServerPort(value); }
		public void SetLocalState(int value) { SetTopLines(value); }
		public void db(int value) { SetTopLines(value); }
		public void SetPrimaryState(int value) { SetMessageNumber(value); }
		public void @do(int value) { SetMessageNumber(value); }
		public void SetSecondaryText(string value) { SetPassword(value); }
		public void z(string value) { SetPassword(value); }
		public bool Hd() { return GetAcceptAnyServerCert(); }
		public void UD(bool value) { SetAcceptAnyServerCert(value); }
		public void SetSslStartMode(int value) { GetRecipient(value); }
		public int GetTimeout() { return GetTimeoutSeconds(); }
		public void Start() { WaitShort(); }
		public void LoadStream(StreamWrapper value) { SetMessageStream(value); }
		public void b(StreamWrapper value) { SetMessageStream(value); }
		// The same under the names Pop3Connection calls (its certificate blocks: accepted, then client).
		public void SetUser(string command) { SendCustomCommand(command); }
		public bool IsAuthenticated() { return IsSessionConnected(); }
		public void SetVerifySsl(bool value) { ToggleConnection(value); }
		public CertificateRecord GetClientCertificate() { return GetTrustedCertificate(); }
		public void SetClientCertificate(CertificateRecord certificate) { SetTrustedCertificate(certificate); }
		public void SetServerCertificate(CertificateRecord certificate) { SetSslCertificate(certificate); }
		public void Interrupt() { GetResponseText(); }

		/// <summary>The text of <paramref name="length"/> characters at <paramref name="offset"/>; the last two arguments are not used.</summary>
		internal static string ExtractText<T0>(T0 builder, int offset, int length, int check1, char check2) where T0 : class
		{
			return (builder as System.Text.StringBuilder).ToString(offset, length);
		}
		internal static string g<T0, T1>(T0 request, T1 name, int key1, int key2) where T0 : class where T1 : class
		{
			return (request as System.Web.HttpRequest)[name as string];
		}
	}
	internal sealed class PgpDecryptProcessor : PgpHashProcessorBase, ProcessEventSink
	{
		private PgpProcessor processor;
		private MimeMessage mimeMessage;
		private ConnectionSettings10.Holder callbackHolder;
		public PgpDecryptProcessor(System.Object owner, System.Object context) : base(owner, context)
		{
			ConnectionSettings10.Holder _tmp885 = new ConnectionSettings10.Holder();
			callbackHolder = _tmp885;
			TextBuffer2 _tmp886 = new TextBuffer2();
			Message = _tmp886;
			callbackHolder.context = null;
			PgpProcessor _tmp887 = new PgpProcessor(this, context);
			processor = _tmp887;
			if (owner is IRemoteQuery)
			{
				callbackHolder.context = (IRemoteQuery)owner;
			}
			MimeMessage _tmp888 = new MimeMessage(owner, context);
			mimeMessage = _tmp888;
			ClearSignature = true;
			Message.Reset();
		}
		public System.String GetAttachments()
		{
			System.Object _tmp881 = processor.GetPassphraseHash();
			return _tmp881 as System.String;
		}
		public void SetUserId(System.String value)
		{
			processor.c(value);
		}
		public ElementList GetOutputStream()
		{
			System.Object _tmp882 = processor.GetSignatureAlgorithm();
			return _tmp882 as ElementList;
		}
		public ElementList HasValidHeader()
		{
			System.Object _tmp883 = processor.GetRecipientList();
			return (ElementList)_tmp883;
		}
		public ElementList RetrieveMessage()
		{
			System.Object _tmp884 = processor.GetKeyList();
			return _tmp884 as ElementList;
		}
		public void GetDefaultHost()
		{
			ProcessMessage();
		}
		public void ThrowPendingErrors()
		{
			ProcessMessage();
		}
		public void MarkComplete()
		{
			ProcessMessage();
		}
		protected internal override System.String ApplyConfigProperty(OptionSet option)
		{
			System.Object result;
			if (option.Is("processAttachments"))
			{
				if (option.IsValueRequest())
				{
					result = MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", (object)ClearSignature, 494, 483);
					return (System.String)result;
				}
				ClearSignature = option.AsBool();
			}
			else
			{
				if (option.Is("Comment"))
				{
					if (option.IsValueRequest())
					{
						result = PathAndCryptoSupport.JoinPaths<System.String, System.String>("", Message.GetText(), 894, 857);
						return (System.String)result;
					}
				}
				else
				{
					if (option.Is("LogLevel") || option.Is("RequireValidSignature") || option.Is("VersionHeader") || option.Is(""))
					{
						result = processor.wg(option);
						return (System.String)result;
					}
					result = base.ApplyConfigProperty(option);
					return (System.String)result;
				}
			}
			result = System.String.Empty;
			return (System.String)result;
		}
		private void ProcessMessage()
		{
			System.Object obj = new TextBuffer2();
			mimeMessage.SetHeaders(GetHeaderList());
			mimeMessage.SetBody(GetBodyBytes());
			mimeMessage.GetHashAlgorithm();
			if (PgpMessageTools.ContainsSignature(mimeMessage))
			{
				PgpMessageTools.WriteEncodedMessage(mimeMessage, processor, ClearSignature, timeoutWaiter.GetValue(), Message, (obj as TextBuffer2));
				AppendBody((obj as TextBuffer2).ToArray());
			}
			else
			{
				throw new ConnectionException(136, "The required message of OpenPGP could not be found.");
			}
		}
		// The processor's events, under the names PgpProcessor raises them by.
		void ProcessEventSink.O(int code, string message) { OnResult(code, message); }
		void ProcessEventSink.ui(string userId, string keyId, string[] passphrase) { OnProgress(userId, keyId, passphrase); }
		void ProcessEventSink.K(long total, int percent, int direction, bool[] cancel) { OnBytesProcessed(total, percent, direction, cancel); }
		void ProcessEventSink.QN(string keyId, string algorithm) { OnFileStart(keyId, algorithm); }
		void ProcessEventSink.uu(string keyId, string hashAlgorithm, string publicKeyAlgorithm) { OnFileEnd(keyId, hashAlgorithm, publicKeyAlgorithm); }
		void ProcessEventSink.Yg(string message) { OnMessage4(message); }
		void ProcessEventSink.Ql(string keyId, int status) { OnError(keyId, status); }
		public void OnProgress(System.String name, System.String value, System.String[] values)
		{
			if (callbackHolder.context != null)
			{
				callbackHolder.context.OnList(name, value, values);
			}
		}
		public void OnMessage4(System.String message)
		{
			if (callbackHolder.context != null)
			{
				callbackHolder.context.OnPath(message);
			}
		}
		public void OnBytesProcessed(System.Int64 bytesProcessed, System.Int32 percentDone, System.Int32 total, System.Boolean[] cancel)
		{
			if (callbackHolder.context != null)
			{
				callbackHolder.context.OnBytes(bytesProcessed, percentDone);
			}
		}
		public void OnFileStart(System.String name, System.String value)
		{
			if (callbackHolder.context != null)
			{
				callbackHolder.context.OnInfo(name, value);
			}
		}
		public void OnFileEnd(System.String name, System.String first, System.String second)
		{
			if (callbackHolder.context != null)
			{
				callbackHolder.context.OnData(name, first, second);
			}
		}
		public void OnError(System.String message, System.Int32 code)
		{
			if (callbackHolder.context != null)
			{
				callbackHolder.context.OnLine(message, code);
			}
		}
	}
	internal class FileStreamProcessorBase : SmtpSession
	{
		internal TextBuffer2 Message;
		internal IRemoteTransfer Callbacks;
		public FileStreamProcessorBase(System.Object owner, System.Object context) : base(owner, context)
		{
		}

		// The component's SSL client, accepted and received server certificates.
		public CertificateRecord GetSslCert() { return GetSslCertificate(); }
		public void SetSslCert(CertificateRecord certificate) { SetSslCertificate(certificate); }
		public CertificateRecord GetSslAcceptServerCert() { return GetTrustedCertificate(); }
		public void SetSslAcceptServerCert(CertificateRecord certificate) { SetTrustedCertificate(certificate); }
		public CertificateRecord GetSslServerCert() { return GetServerCertificate(); }
		// The connected state under the names ConnectionWrapper5 calls.
		public bool GetConnectedFlag() { return IsConnected(); }
		public void SetConnectedFlag(bool value) { SetConnectedState(value); }

		internal static void SetStreamLength<T0>(T0 stream, long length, int key1, int key2) where T0 : System.IO.Stream
		{
			stream.SetLength(length);
		}
	}
	internal sealed class PgpClearSignProcessor : FileStreamProcessorBase, ProcessEventSink
	{
		private ProgressInputSource.ClearSignState signer;
		public PgpClearSignProcessor(System.Object owner, System.Object context) : base(owner, context)
		{
			ProgressInputSource.ClearSignState _tmp914 = new ProgressInputSource.ClearSignState();
			signer = _tmp914;
			TextBuffer2 _tmp918 = new TextBuffer2();
			Message = _tmp918;
			IRemoteTransfer _tmp919 = null;
			Callbacks = _tmp919;
			PgpKeyBase _tmp920 = new PgpProcessor(this, context);
			signer.Processor = (PgpProcessor)_tmp920;
			if (owner is IRemoteTransfer)
			{
				Callbacks = (IRemoteTransfer)owner;
			}
			signer.Processor.j(true);
			bool _tmp922 = true;
			signer.ClearSignature = _tmp922;
			Message.Reset();
		}
		public System.String ListenLoop()
		{
			System.Object _tmp906 = signer.Processor.GetDefaultAlgorithm();
			return (System.String)_tmp906;
		}
		public void SetPassphrase(System.String value)
		{
			signer.Processor.v(value);
		}
		public System.String GetResponseText()
		{
			System.Object _tmp907 = signer.Processor.GetDefaultCompression();
			return (System.String)_tmp907;
		}
		public void SendCommand(System.String value)
		{
			signer.Processor.E(value);
		}
		public System.String GetState()
		{
			System.Object _tmp908 = signer.Processor.GetPassphraseHash();
			return _tmp908 as System.String;
		}
		public void SetCulture(System.String value)
		{
			signer.Processor.c(value);
		}
		public ElementList GetDefaultHost()
		{
			System.Object _tmp909 = signer.Processor.GetSignatureAlgorithm();
			return (ElementList)_tmp909;
		}
		public ElementList CloseStreams()
		{
			System.Object _tmp910 = signer.Processor.GetRecipientList();
			return (ElementList)_tmp910;
		}
		public void Sign()
		{
			Execute(1);
		}
		public void TryReadLine()
		{
			Execute(0);
		}
		public void GetSyncObject()
		{
			Execute(2);
		}
		protected internal override System.String ApplyConfigProperty(OptionSet option)
		{
			System.Object result;
			if (option.Is("Comment"))
			{
				if (option.IsValueRequest())
				{
					result = PathAndCryptoSupport.JoinPaths<System.String, System.String>("", Message.GetText(), 136, 175);
					return result as System.String;
				}
				Message.Set(option.AsString());
			}
			else
			{
				if (option.Is("ClearSignature"))
				{
					if (option.IsValueRequest())
					{
						result = MelmeTro.BeldeVio.Profile.ToStringOf<object, object>("", (object)signer.ClearSignature, 946, 959);
						return result as System.String;
					}
					PgpClearSignProcessor _tmp911 = this;
					System.Boolean _tmp912 = option.AsBool();
					_tmp911.signer.ClearSignature = _tmp912;
				}
				else
				{
					if (option.Is("CompressionLevel") || option.Is("EncryptionAlgorithm") || option.Is("LogLevel") || option.Is("VersionHeader") || option.Is("AutoSelectDSASignatureHashAlgorithm"))
					{
						result = signer.Processor.wg(option);
						return result as System.String;
					}
					result = base.ApplyConfigProperty(option);
					return result as System.String;
				}
			}
			result = System.String.Empty;
			return (System.String)result;
		}
		private void Execute(int mode)
		{
			System.Object obj = new TextBuffer2();
			System.Object obj2 = null;
			signer.Processor.j(true);
			PgpMessageTools.SetHeaders(signer.Processor, Message.GetText(), ((SessionBase)this).GetSigningCertificate());
			signer.Processor.wu((StreamWrapper)null);
			obj2 = GetBodyBytes();
			signer.Processor.I((System.String)null);
			signer.Processor.F(obj2 as System.Byte[]);
			PgpMessageTools.ApplyOutputMode(signer.Processor, mode, signer.ClearSignature, (obj as TextBuffer2));
			SetBodyBytes((obj as TextBuffer2).ToArray());
		}
		// The processor's events, under the names PgpProcessor raises them by.
		void ProcessEventSink.O(int code, string message) { OnResult(code, message); }
		void ProcessEventSink.ui(string userId, string keyId, string[] passphrase) { OnProgress(userId, keyId, passphrase); }
		void ProcessEventSink.K(long total, int percent, int direction, bool[] cancel) { OnBytesProcessed(total, percent, direction, cancel); }
		void ProcessEventSink.QN(string keyId, string algorithm) { OnFileStart(keyId, algorithm); }
		void ProcessEventSink.uu(string keyId, string hashAlgorithm, string publicKeyAlgorithm) { OnFileEnd(keyId, hashAlgorithm, publicKeyAlgorithm); }
		void ProcessEventSink.Yg(string message) { OnMessage3(message); }
		void ProcessEventSink.Ql(string keyId, int status) { OnError(keyId, status); }
		public void OnProgress(System.String name, System.String value, System.String[] values)
		{
			if (Callbacks != null)
			{
				Callbacks.ForwardMultipart(name, value, values);
			}
		}
		public void OnMessage3(System.String message)
		{
			if (Callbacks != null)
			{
				Callbacks.ForwardDetail(message);
			}
		}
		public void OnBytesProcessed(System.Int64 bytesProcessed, System.Int32 percentDone, System.Int32 total, System.Boolean[] cancel)
		{
			if (Callbacks != null)
			{
				Callbacks.ForwardBytes(bytesProcessed, percentDone);
			}
		}
		public void OnFileStart(System.String name, System.String value)
		{
		}
		public void OnFileEnd(System.String name, System.String first, System.String second)
		{
		}
		public void OnError(System.String message, System.Int32 code)
		{
		}
		internal sealed class OutputState
		{
			internal EventDispatcher Stream;
			internal OutputState()
			{
			}
		}

		internal static byte[] GetEncodedBytes<T0, T1>(T1 encoding, T0 text, int key1, int key2) where T0 : class where T1 : System.Text.Encoding
		{
			return encoding.GetBytes((string)(object)text);
		}
	}
}
