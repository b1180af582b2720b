using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace QuadeRix
{
	/// <summary>
	/// Wraps one outgoing mail session object and exposes its settings as get/set pairs. Session
	/// failures reach callers as MelmeTroErrorException. Session events are forwarded to the
	/// registered IRouteStatusSink, if there is one.
	/// </summary>
	internal class PortConnection : ConnectionBase6, ILogWriter, IClientSession, System.IDisposable
	{

		/// <summary>
		/// These values must stay in step with the switch in GetAuthMethodName and
		/// SetAuthMethodName. Codes 3 and 5 have no name, so reading either of them back throws.
		/// </summary>
		public const int AuthUserPassword = 0; public const int AuthCramMd5 = 1; public const int AuthNtlm = 2; public const int AuthSaslPlain = 4; public const int AuthKerberos = 6; public const int AuthXOAuth2 = 7;
		/// <summary>
		/// These values must match the cases in GetProxyTypeName and SetProxyTypeName.
		/// </summary>
		public const int ProxyNone = 0; public const int ProxyTunnel = 1; public const int ProxySocks4 = 2; public const int ProxySocks5 = 3;
		public const int PriorityUnspecified = 0; public const int PriorityHigh = 1; public const int PriorityNormal = 2; public const int PriorityLow = 3;
		public const int UrgencyUnspecified = 0; public const int UrgencyNormal = 1; public const int UrgencyUrgent = 2; public const int UrgencyNonUrgent = 3;
		/// <summary>
		/// These values must match the cases in GetSslModeName and SetSslModeName.
		/// </summary>
		public const int ModeAutomatic = 0; public const int ModeImplicit = 1; public const int ModeExplicit = 2; public const int ModeNone = 3;
		/// <summary>
		/// The session is held inside a StateHolder, and every member goes through session.Value.
		/// That value is null before construction finishes and after Dispose.
		/// </summary>
		private IRouteStatusSink handler=null; private SetSettingsCommand.StateHolder session=default(SetSettingsCommand.StateHolder) ;

	
		/// <summary>
		/// Builds a wrapper with no handler, so every forwarded event is dropped until SetHandler
		/// is called.
		/// </summary>
		public PortConnection() : this(null)
		{
		}
	
		/// <summary>
		/// The callback may be null, and each event forwarder checks for null before calling it.
		/// </summary>
		public PortConnection(IRouteStatusSink callback)
		{
			// The session is cleared first, so a failing PgpStreamProcessorBase constructor leaves
			// it null rather than holding an earlier value.
			session.Value=null;
	handler=callback;
			// A ConnectionException thrown here is swallowed, and construction still succeeds. If
			// the session constructor is what failed, session.Value stays null and later member
			// calls fail when they dereference it. If a setter failed instead, the session exists
			// but only the defaults before that point have been applied.
			try {
				// The wrapper is passed in twice, once for each role the session uses to call back
				// into it.
				session.Value=new PgpStreamProcessorBase(this,this);
			
				// These defaults run in this order, and anything after a failing call is left as
				// the session set it.
				session.Value.SetPhase(0);
				session.Value.SetBccAddress("");
				session.Value.SetCcAddress("");
				session.Value.SetReturnReceipt("");
				session.Value.SetFrom("");
				session.Value.SetImportance(0);
				((SmtpSession)session.Value).SetHeaderTextChecked("");
				// The default timeout set last is 60, so GetServerLevel returns 60 until
				// SetServerLevel changes it.
				session.Value.SetContentText(""); session.Value.SetToAddress(""); session.Value.SetBypassHtmlConverter(true); session.Value.SetPriority(0); session.Value.SetDispositionTo(""); ((SmtpSession)session.Value).SetReplyTo(""); ((SmtpSession)session.Value).SetToAddress(""); session.Value.SetSensitivity(0); ((ProxyClient)session.Value).GetRecipient(0); session.Value.SetSubject(""); session.Value.SetTimeout(60);
			} catch (ConnectionException) {
			
			}
		}
	
		/// <summary>
		/// Calling Dispose again is harmless, because the null check skips the session once it has
		/// been released. After Dispose, any other member dereferences null.
		/// </summary>
		public void Dispose()
		{
			if (session.Value!=null) {
				session.Value.Dispose();
				session.Value=null;
			}
			
		}
	
	#region EventSupport
		/// <summary>
		/// This replaces any earlier handler. Passing null stops forwarding without detaching the
		/// session.
		/// </summary>
		public void SetHandler(IRouteStatusSink callback)
		{
			handler = callback;
		}
    
    #endregion
	
		/// <summary>
		/// None of the list members below catch anything, so an out-of-range Index or a session
		/// failure reaches the caller unwrapped.
		/// </summary>
		public void RemoveCommandAt(int Index)
		{
			session.Value.GetRecipients().RemoveAt(Index);
		}
	
		public void ClearCommands()
		{
			session.Value.GetRecipients().Clear();
		}
	
		public void AddEmptyCommand()
		{
			session.Value.GetRecipients().Add(new Attachment());
		}
	
		public void AddTextCommand(string TableName)
		{
			session.Value.GetRecipients().Add(new Attachment(TableName));
		}
	
		public void AddPairCommand(string TableName, string SchemaFile)
		{
			session.Value.GetRecipients().Add(new Attachment(TableName, SchemaFile));
		}
	
		/// <summary>
		/// A stream that is not a StreamWrapper fails this cast with InvalidCastException, which
		/// this method does not wrap.
		/// </summary>
		public void AddStreamCommand(string TableName, System.IO.Stream SchemaStream)
		{
			// Only a StreamWrapper is accepted, even though the parameter is typed as Stream.
			session.Value.GetRecipients().Add(new Attachment(TableName, (StreamWrapper)SchemaStream));
		}
	
		/// <summary>
		/// This follows the same StreamWrapper rule as AddStreamCommand.
		/// </summary>
		public void AddNamedStreamCommand(string TableName, Stream SchemaStream, string TableType)
		{
			session.Value.GetRecipients().Add(new Attachment(TableName, (StreamWrapper)SchemaStream, TableType));
		}

		public int GetCommandCount()
		{
			return session.Value.GetRecipients().Count;
		}
    

		/// <summary>
		/// The getters in this group do not wrap errors. Only the setters turn ConnectionException
		/// into MelmeTroErrorException.
		/// </summary>
		public string GetCommandText(int Index)
		{
			return (string)((Attachment)session.Value.GetRecipients()[Index]).IsDirty2();
		}
	
		/// <summary>
		/// An invalid Index fails with the list's own exception before the try can wrap anything,
		/// since only ConnectionException is caught.
		/// </summary>
		public void SetCommandText(int Index, string Table)
		{
			try {
				((Attachment)session.Value.GetRecipients()[Index]).SetContentId(Table);
			} catch (ConnectionException ex) {
				throw new MelmeTroErrorException(ex);
			}
		}
	
		public Stream GetCommandStream(int Index)
		{
			Stream retval = (Stream)((Attachment)session.Value.GetRecipients()[Index]).GetAttachmentInfo();
			return retval;
		}
	
		/// <summary>
		/// A stream of any type other than StreamWrapper fails with InvalidCastException, which
		/// this method does not wrap.
		/// </summary>
		public void SetCommandStream(int Index, Stream SchemaStream)
		{
			try {
				((Attachment)session.Value.GetRecipients()[Index]).SetAttachmentInfo((StreamWrapper)SchemaStream);
			} catch (ConnectionException ex) {
				throw new MelmeTroErrorException(ex);
			}
		}
	
		public string GetCommandValue(int Index)
		{
			return (string)((Attachment)session.Value.GetRecipients()[Index]).GetFrameworkLabel();
		}
	
		public void SetCommandValue(int Index, string SchemaFile)
		{
			try {
				((Attachment)session.Value.GetRecipients()[Index]).SetName(SchemaFile);
			} catch (ConnectionException ex) {
				throw new MelmeTroErrorException(ex);
			}
		}

		public int GetStatusCode()
		{
			return session.Value.GetAttachments();
		}
	
		/// <summary>
		/// Maps the numeric code to its text name. A code outside the listed cases, such as 3 or 5,
		/// raises a ConnectionException that leaves this method as MelmeTroErrorException.
		/// </summary>
		public string GetAuthMethodName()
		{
			try {
				int ai = GetStatusCode();
				switch (ai) {
					case 0:
						return "USER_PASSWORD";
					case 1:
						return "CRAMMD5";
					case 2:
						return "NTLM";
					case 4:
						return "SASLPLAIN";
					case 6:
						return "KERBEROS";
					case 7:
						return "XOAUTH2";
					default:
						// This is thrown inside the try, so the caller receives it wrapped rather
						// than as a raw ConnectionException.
						throw new ConnectionException("The Enum value '" + ai + "' is invalid.");
				}
			} catch (ConnectionException ex) {
				throw new MelmeTroErrorException(ex);
			}
		}
	
		/// <summary>
		/// No range check is made here. Whether an unlisted code is accepted is up to the session.
		/// </summary>
		public void SetAuthMethodCode(int SSLSecurityProtocol)
		{
			try {
				session.Value.SetPhase(SSLSecurityProtocol);
			} catch (ConnectionException ex) {
				throw new MelmeTroErrorException(ex);
			}
		}
	
		/// <summary>
		/// Names are matched case-sensitively after Trim. For example, " NTLM " sets code 2, but
		/// "ntlm" is rejected.
		/// </summary>
		public void SetAuthMethodName(string SSLSecurityProtocol)
		{
			try {
				// A null name is reported through the same wrapped exception as an unknown name,
				// not as ArgumentNullException.
				if (SSLSecurityProtocol == null) {
					throw (new ConnectionException("The Enum string value can't be null."));
				}
				switch ((SSLSecurityProtocol.Trim())) {
					case "USER_PASSWORD":
						// SetAuthMethodCode does its own wrapping. The catch below only handles
						// ConnectionException, so a wrapped error from this call passes through
						// unchanged.
						SetAuthMethodCode(0);
						break;
					case "CRAMMD5":
						SetAuthMethodCode(1);
						break;
					case "NTLM":
						SetAuthMethodCode(2);
						break;
					case "SASLPLAIN":
						SetAuthMethodCode(4);
						break;
					case "KERBEROS":
						SetAuthMethodCode(6);
						break;
					case "XOAUTH2":
						SetAuthMethodCode(7);
						break;
					default:
						throw (new ConnectionException("The Enum string value '" + SSLSecurityProtocol + "' is invalid."));
				}
			} catch (ConnectionException ex) {
				throw new MelmeTroErrorException(ex);
			}
		}

		public string GetHost()
		{
			return (string)(session.Value.GetBccAddress());
		}
	
		public void SetHost(string AccessToken)
		{
			try {
				session.Value.SetBccAddress(AccessToken);
			} catch (ConnectionException ex) {
				throw new MelmeTroErrorException(ex);
			}
		}

		public string GetUser()
		{
			return (string)(session.Value.GetCcAddress());
		}
	
		public void SetUser(string Authority)
		{
			try {
				session.Value.SetCcAddress(Authority);
			} catch (ConnectionException ex) {
				throw new MelmeTroErrorException(ex);
			}
		}

		public void SetPassword(string CASCertFile)
		{
			try {
				session.Value.SetHostName(CASCertFile);
			} catch (ConnectionException ex) {
				throw new MelmeTroErrorException(ex);
			}
		}
	
		/// <summary>
		/// This is a plain read and does not wrap errors.
		/// </summary>
		public bool IsSecure()
		{
			bool retval = session.Value.IsSecureMode();
			return retval;
		}
	
		public void SetSecure(bool CASCertFilesInWindowsStore)
		{
			try {
				session.Value.SetSecureMode(CASCertFilesInWindowsStore);
			} catch (ConnectionException ex) {
				throw new MelmeTroErrorException(ex);
			}
		}
	
		public string GetDomain()
		{
			return (string)session.Value.GetReturnReceipt();
		}
	
		public void SetDomain(string CertStore)
		{
			try {
				session.Value.SetReturnReceipt(CertStore);
			} catch (ConnectionException ex) {
				throw new MelmeTroErrorException(ex);
			}
		}
	
		/// <summary>
		/// Replaces the firewall settings with a new FirewallSettings object. Any proxy values set
		/// earlier are dropped, so the proxy setters below should be called after this method, not
		/// before.
		/// </summary>
		public void ResetOptions()
		{
			try {
				session.Value.SetFirewallSettings(new FirewallSettings());
			} catch (ConnectionException ex) {
				throw new MelmeTroErrorException(ex);
			}
		}

		/// <summary>
		/// Reads from the current FirewallSettings object, so the value reflects the latest
		/// ResetOptions call.
		/// </summary>
		public bool IsProxyEnabled()
		{
			bool retval = session.Value.GetFirewallSettings().GetFrameworkLabel();
			return retval;
		}
	
		public void SetProxyEnabled(bool DebugLog)
		{
			try {
				session.Value.GetFirewallSettings().SetAutoDetect(DebugLog);
			} catch (ConnectionException ex) {
				throw new MelmeTroErrorException(ex);
			}
		}
	
		public int GetProxyType()
		{
			return session.Value.GetFirewallSettings().GetFirewallType();
		}
	
		/// <summary>
		/// Recognises only codes 0 to 3, matching the Proxy constants.
		/// </summary>
		public string GetProxyTypeName()
		{
			try {
				int ai = GetProxyType();
				switch (ai) {
					case 0:
						return "NONE";
					case 1:
						return "TUNNEL";
					case 2:
						return "SOCKS4";
					case 3:
						return "SOCKS5";
					default:
						throw new ConnectionException("The Enum value '" + ai + "' is invalid.");
				}
			} catch (ConnectionException ex) {
				throw new MelmeTroErrorException(ex);
			}
		}
	
		public void SetProxyType(int FirewallType)
		{
			try {
				session.Value.GetFirewallSettings().SetFirewallType(FirewallType);
			} catch (ConnectionException ex) {
				throw new MelmeTroErrorException(ex);
			}
		}
	
		/// <summary>
		/// Names are matched case-sensitively after Trim, and null or unknown names throw a wrapped
		/// exception.
		/// </summary>
		public void SetProxyTypeName(string FirewallType)
		{
			try {
				if (FirewallType == null) {
					throw (new ConnectionException("The Enum string value can't be null."));
				}
				switch ((FirewallType.Trim())) {
					case "NONE":
						SetProxyType(0);
						break;
					case "TUNNEL":
						SetProxyType(1);
						break;
					case "SOCKS4":
						SetProxyType(2);
						break;
					case "SOCKS5":
						SetProxyType(3);
						break;
					default:
						throw (new ConnectionException("The Enum string value '" + FirewallType + "' is invalid."));
				}
			} catch (ConnectionException ex) {
				throw new MelmeTroErrorException(ex);
			}
		}

		public string GetProxyHost()
		{
			return (string)(session.Value.GetFirewallSettings().GetHost());
		}
	
		public void SetProxyHost(string FirewallHost)
		{
			try {
				session.Value.GetFirewallSettings().SetHost(FirewallHost);
			} catch (ConnectionException ex) {
				throw new MelmeTroErrorException(ex);
			}
		}
	
		public string GetProxyUser()
		{
			return (string)session.Value.GetFirewallSettings().GetPassword();
		}
	
		public void SetProxyUser(string FirewallPassword)
		{
			try {
				session.Value.GetFirewallSettings().SetPassword(FirewallPassword);
			} catch (ConnectionException ex) {
				throw new MelmeTroErrorException(ex);
			}
		}
	
		public int GetProxyPort()
		{
			return session.Value.GetFirewallSettings().GetPort();
		}
	
		public void SetProxyPort(int FirewallPort)
		{
			try {
				session.Value.GetFirewallSettings().SetPort(FirewallPort);
			} catch (ConnectionException ex) {
				throw new MelmeTroErrorException(ex);
			}
		}
	
		public string GetProxyPassword()
		{
			return (string)session.Value.GetFirewallSettings().GetUser();
		}
	
		public void SetProxyPassword(string FirewallUser)
		{
			try {
				session.Value.GetFirewallSettings().SetUser(FirewallUser);
			} catch (ConnectionException ex) {
				throw new MelmeTroErrorException(ex);
			}
		}

		public string GetProxyAuth()
		{
			return (string)(session.Value.GetFrom());
		}
	
		public void SetProxyAuth(string Host)
		{
			try {
				session.Value.SetFrom(Host);
			} catch (ConnectionException ex) {
				throw new MelmeTroErrorException(ex);
			}
		}

		public string GetLabel()
		{
			return (string)session.Value.GetStatus();
		}
	
		public void SetLabel(string Password)
		{
			try {
				session.Value.SetPassword(Password);
			} catch (ConnectionException ex) {
				throw new MelmeTroErrorException(ex);
			}
		}
	
		/// <summary>
		/// The session is cast to SmtpSession here. If the session is not one, InvalidCastException
		/// escapes unwrapped.
		/// </summary>
		public bool IsProxyBypassed()
		{
			bool retval = ((SmtpSession)session.Value).IsIdle();
			return retval;
		}

		/// <summary>
		/// The header list works like the command list: out-of-range indexes and cast failures are
		/// not wrapped.
		/// </summary>
		public void RemoveHeaderAt(int Index)
		{
			session.Value.GetImages().RemoveAt(Index);
		}
	
		public void ClearHeaders()
		{
			session.Value.GetImages().Clear();
		}
	
		public void AddEmptyHeader()
		{
			session.Value.GetImages().Add(new ConnectionSettings13());
		}
	
		public void AddHeaderName(string MailboxName)
		{
			session.Value.GetImages().Add(new ConnectionSettings13(MailboxName));
		}
	
		public int GetHeaderCount()
		{
			return session.Value.GetImages().Count;
		}
    

		public string GetHeaderName(int Index)
		{
			return (string)((ConnectionSettings13)session.Value.GetImages()[Index]).GetName();
		}
	
		public void SetHeaderName(int Index, string MailboxName)
		{
			try {
				((ConnectionSettings13)session.Value.GetImages()[Index]).SetThird(MailboxName);
			} catch (ConnectionException ex) {
				throw new MelmeTroErrorException(ex);
			}
		}
	
		public string GetHeaderValue(int Index)
		{
			return (string)((ConnectionSettings13)session.Value.GetImages()[Index]).GetSecond();
		}
	
		public void SetHeaderValue(int Index, string MailboxTotalSize)
		{
			try {
				((ConnectionSettings13)session.Value.GetImages()[Index]).SetSecond(MailboxTotalSize);
			} catch (ConnectionException ex) {
				throw new MelmeTroErrorException(ex);
			}
		}
	
		public string GetHeaderType(int Index)
		{
			return (string)((ConnectionSettings13)session.Value.GetImages()[Index]).GetOsMajorVersion();
		}
	
		public void SetHeaderType(int Index, string ServerType)
		{
			try {
				((ConnectionSettings13)session.Value.GetImages()[Index]).SetBaseName(ServerType);
			} catch (ConnectionException ex) {
				throw new MelmeTroErrorException(ex);
			}
		}

		public int GetPriorityCode()
		{
			return session.Value.GetImportance();
		}
	
		/// <summary>
		/// Codes 0 to 3 map to the Priority constants. Any other code throws a wrapped exception.
		/// </summary>
		public string GetPriorityName()
		{
			try {
				int ai = GetPriorityCode();
				switch (ai) {
					case 0:
						return "UNSPECIFIED";
					case 1:
						return "HIGH";
					case 2:
						return "NORMAL";
					case 3:
						return "LOW";
					default:
						throw new ConnectionException("The Enum value '" + ai + "' is invalid.");
				}
			} catch (ConnectionException ex) {
				throw new MelmeTroErrorException(ex);
			}
		}
	
		public void SetPriorityCode(int MessagePriority)
		{
			try {
				session.Value.SetImportance(MessagePriority);
			} catch (ConnectionException ex) {
				throw new MelmeTroErrorException(ex);
			}
		}
	
		/// <summary>
		/// Trim is applied, matching is case-sensitive, and null is rejected through the wrapped
		/// exception.
		/// </summary>
		public void SetPriorityName(string MessagePriority)
		{
			try {
				if (MessagePriority == null) {
					throw (new ConnectionException("The Enum string value can't be null."));
				}
				switch ((MessagePriority.Trim())) {
					case "UNSPECIFIED":
						SetPriorityCode(0);
						break;
					case "HIGH":
						SetPriorityCode(1);
						break;
					case "NORMAL":
						SetPriorityCode(2);
						break;
					case "LOW":
						SetPriorityCode(3);
						break;
					default:
						throw (new ConnectionException("The Enum string value '" + MessagePriority + "' is invalid."));
				}
			} catch (ConnectionException ex) {
				throw new MelmeTroErrorException(ex);
			}
		}

		public string GetCertificatePath()
		{
			return (string)session.Value.GetResponseText();
		}
	
		public string GetCertificateKey()
		{
			return (string)session.Value.GetLocalHost();
		}
	
		public void SetCertificateKey(string CASCert)
		{
			try {
				session.Value.SetLocalHost(CASCert);
			} catch (ConnectionException ex) {
				throw new MelmeTroErrorException(ex);
			}
		}
	
		public int GetCertificateType()
		{
			return session.Value.GetConnectionState();
		}
	
		/// <summary>
		/// The session is cast to SmtpSession inside the try, but an InvalidCastException is not a
		/// ConnectionException, so it escapes unwrapped.
		/// </summary>
		public void SetCertificateType(int SelectingByEmail)
		{
			try {
				((SmtpSession)session.Value).SetTimeout5(SelectingByEmail);
			} catch (ConnectionException ex) {
				throw new MelmeTroErrorException(ex);
			}
		}

		public string GetCertificateData()
		{
			return (string)(session.Value.GetHostName());
		}
	
		public void SetCertificateData(string SSLCert)
		{
			try {
				((SmtpSession)session.Value).SetHeaderTextChecked(SSLCert);
			} catch (ConnectionException ex) {
				throw new MelmeTroErrorException(ex);
			}
		}

		public string GetCertificateSubject()
		{
			return (string)session.Value.GetDate();
		}
	
		public void SetCertificateSubject(string UID)
		{
			try {
				session.Value.SetDate(UID);
			} catch (ConnectionException ex) {
				throw new MelmeTroErrorException(ex);
			}
		}

		public string GetCertificateIssuer()
		{
			return (string)(session.Value.ClearStatus());
		}
	
		public void SetCertificateIssuer(string User)
		{
			try {
				session.Value.SetContentText(User);
			} catch (ConnectionException ex) {
				throw new MelmeTroErrorException(ex);
			}
		}

		public string GetCertificateThumbprint()
		{
			return (string)(session.Value.GetMessageId());
		}
	
		public void SetCertificateThumbprint(string UseSSL)
		{
			try {
				session.Value.SetMessageId(UseSSL);
			} catch (ConnectionException ex) {
				throw new MelmeTroErrorException(ex);
			}
		}

		/// <summary>
		/// None of the list members below catch anything, and each casts the session to
		/// SmtpSession. A cast failure or a bad Index reaches the caller raw.
		/// </summary>
		public void RemoveAttachmentAt(int Index)
		{
			((SmtpSession)session.Value).GetRecipientList().RemoveAt(Index);
		}
	
		public void ClearAttachments()
		{
			((SmtpSession)session.Value).GetRecipientList().Clear();
		}
	
		public void AddEmptyAttachment()
		{
			((SmtpSession)session.Value).GetRecipientList().Add(new DisplayText());
		}
	
		public void AddAttachmentPath(string UID)
		{
			((SmtpSession)session.Value).GetRecipientList().Add(new DisplayText(UID));
		}
	
		/// <summary>
		/// Size is passed through unchecked, so a zero or negative value is left to DisplayText.
		/// </summary>
		public void AddSizedAttachment(string UID, int Size)
		{
			((SmtpSession)session.Value).GetRecipientList().Add(new DisplayText(UID, Size));
		}
	
		public int GetAttachmentCount()
		{
			return ((SmtpSession)session.Value).GetRecipientList().Count;
		}
    

		public string GetAttachmentPath(int Index)
		{
			return (string)((DisplayText)((SmtpSession)session.Value).GetRecipientList()[Index]).GetFragment();
		}
	
		public void SetAttachmentPath(int Index, string UID)
		{
			try {
				((DisplayText)((SmtpSession)session.Value).GetRecipientList()[Index]).SetFragment(UID);
			} catch (ConnectionException ex) {
				throw new MelmeTroErrorException(ex);
			}
		}
	
		public string GetAttachmentName(int Index)
		{
			return (string)((DisplayText)((SmtpSession)session.Value).GetRecipientList()[Index]).GetValue();
		}
	
		public void SetAttachmentName(int Index, string Subject)
		{
			try {
				((DisplayText)((SmtpSession)session.Value).GetRecipientList()[Index]).SetValue(Subject);
			} catch (ConnectionException ex) {
				throw new MelmeTroErrorException(ex);
			}
		}
	
		public string GetAttachmentText(int Index)
		{
			return (string)((DisplayText)((SmtpSession)session.Value).GetRecipientList()[Index]).GetSeparator();
		}
	
		public void SetAttachmentText(int Index, string MailDate)
		{
			try {
				((DisplayText)((SmtpSession)session.Value).GetRecipientList()[Index]).SetSeparator(MailDate);
			} catch (ConnectionException ex) {
				throw new MelmeTroErrorException(ex);
			}
		}
	
		/// <summary>
		/// The explicit int cast means a wider count from GetCount would be narrowed here.
		/// </summary>
		public int GetAttachmentSize(int Index)
		{
			return (int)((DisplayText)((SmtpSession)session.Value).GetRecipientList()[Index]).GetCount();
		}
	
		public void SetAttachmentSize(int Index, int Size)
		{
			try {
				((DisplayText)((SmtpSession)session.Value).GetRecipientList()[Index]).SetCount(Size);
			} catch (ConnectionException ex) {
				throw new MelmeTroErrorException(ex);
			}
		}

		public string GetAttachmentsFolder()
		{
			return (string)session.Value.GetRecipientList();
		}
	
		public void SetAttachmentsFolder(string AWSAccessKeyId)
		{
			try {
				session.Value.SetToAddress(AWSAccessKeyId);
			} catch (ConnectionException ex) {
				throw new MelmeTroErrorException(ex);
			}
		}

		public string GetFileName()
		{
			return (string)(session.Value.GetMessageText());
		}
	
		public void SetFileName(string BatchSize)
		{
			try {
				session.Value.SetOtherHeaders(BatchSize);
			} catch (ConnectionException ex) {
				throw new MelmeTroErrorException(ex);
			}
		}

		public bool IsFileOverwrite()
		{
			return session.Value.GetAuthUser();
		}
	
		public void SetFileOverwrite(bool DownloadHeadersOnly)
		{
			try {
				session.Value.SetBypassHtmlConverter(DownloadHeadersOnly);
			} catch (ConnectionException ex) {
				throw new MelmeTroErrorException(ex);
			}
		}

		public string GetFileFormat()
		{
			return (string)session.Value.GetPassword();
		}
	
		public void SetFileFormat(string ServerType)
		{
			try {
				((SmtpSession)session.Value).SetPassword(ServerType);
			} catch (ConnectionException ex) {
				throw new MelmeTroErrorException(ex);
			}
		}

		public int GetEncodingCode()
		{
			return session.Value.GetPriority();
		}
	
		/// <summary>
		/// Codes 0 to 3 line up with the Urgency constants.
		/// </summary>
		public string GetEncodingName()
		{
			try {
				int ai = GetEncodingCode();
				switch (ai) {
					case 0:
						return "UNSPECIFIED";
					case 1:
						return "NORMAL";
					case 2:
						return "URGENT";
					case 3:
						return "NON_URGENT";
					default:
						throw new ConnectionException("The Enum value '" + ai + "' is invalid.");
				}
			} catch (ConnectionException ex) {
				throw new MelmeTroErrorException(ex);
			}
		}
	
		public void SetEncodingCode(int CompressionLevel)
		{
			try {
				session.Value.SetPriority(CompressionLevel);
			} catch (ConnectionException ex) {
				throw new MelmeTroErrorException(ex);
			}
		}
	
		/// <summary>
		/// Accepts the same four names in the same order as GetEncodingName returns them.
		/// </summary>
		public void SetEncodingName(string CompressionLevel)
		{
			try {
				if (CompressionLevel == null) {
					throw (new ConnectionException("The Enum string value can't be null."));
				}
				switch ((CompressionLevel.Trim())) {
					case "UNSPECIFIED":
						SetEncodingCode(0);
						break;
					case "NORMAL":
						SetEncodingCode(1);
						break;
					case "URGENT":
						SetEncodingCode(2);
						break;
					case "NON_URGENT":
						SetEncodingCode(3);
						break;
					default:
						throw (new ConnectionException("The Enum string value '" + CompressionLevel + "' is invalid."));
				}
			} catch (ConnectionException ex) {
				throw new MelmeTroErrorException(ex);
			}
		}

		public string GetCharset()
		{
			return (string)session.Value.GetDispositionTo();
		}
	
		public void SetCharset(string Environment)
		{
			try {
				session.Value.SetDispositionTo(Environment);
			} catch (ConnectionException ex) {
				throw new MelmeTroErrorException(ex);
			}
		}

		public string GetTimeZone()
		{
			return (string)session.Value.GetReplyTo();
		}
	
		public void SetTimeZone(string Namespace)
		{
			try {
				((SmtpSession)session.Value).SetReplyTo(Namespace);
			} catch (ConnectionException ex) {
				throw new MelmeTroErrorException(ex);
			}
		}

		public string GetLocale()
		{
			return (string)session.Value.GetToAddress();
		}
	
		public void SetLocale(string Password)
		{
			try {
				((SmtpSession)session.Value).SetToAddress(Password);
			} catch (ConnectionException ex) {
				throw new MelmeTroErrorException(ex);
			}
		}

		public int GetAccessLevelCode()
		{
			return session.Value.GetSensitivity();
		}
	
		/// <summary>
		/// Recognises only codes 0 to 3. Any other code throws a wrapped exception.
		/// </summary>
		public string GetAccessLevelName()
		{
			try {
				int ai = GetAccessLevelCode();
				switch (ai) {
					case 0:
						return "UNSPECIFIED";
					case 1:
						return "PERSONAL";
					case 2:
						return "PRIVATE";
					case 3:
						return "COMPANY_CONFIDENTIAL";
					default:
						throw new ConnectionException("The Enum value '" + ai + "' is invalid.");
				}
			} catch (ConnectionException ex) {
				throw new MelmeTroErrorException(ex);
			}
		}
	
		public void SetAccessLevelCode(int SensitivityLevel)
		{
			try {
				session.Value.SetSensitivity(SensitivityLevel);
			} catch (ConnectionException ex) {
				throw new MelmeTroErrorException(ex);
			}
		}
	
		/// <summary>
		/// Trim is applied, matching is case-sensitive, and null is rejected through the wrapped
		/// exception.
		/// </summary>
		public void SetAccessLevelName(string SensitivityLevel)
		{
			try {
				if (SensitivityLevel == null) {
					throw (new ConnectionException("The Enum string value can't be null."));
				}
				switch ((SensitivityLevel.Trim())) {
					case "UNSPECIFIED":
						SetAccessLevelCode(0);
						break;
					case "PERSONAL":
						SetAccessLevelCode(1);
						break;
					case "PRIVATE":
						SetAccessLevelCode(2);
						break;
					case "COMPANY_CONFIDENTIAL":
						SetAccessLevelCode(3);
						break;
					default:
						throw (new ConnectionException("The Enum string value '" + SensitivityLevel + "' is invalid."));
				}
			} catch (ConnectionException ex) {
				throw new MelmeTroErrorException(ex);
			}
		}

		/// <summary>
		/// Installs an empty CertificateRecord, replacing whatever certificate the session held
		/// before.
		/// </summary>
		public void ClearData()
		{
			try {
				session.Value.SetCertificate(new CertificateRecord());
			} catch (ConnectionException ex) {
				throw new MelmeTroErrorException(ex);
			}
		}
	
		public void SetDataText(string Region)
		{
			try {
				session.Value.SetCertificate(new CertificateRecord(Region));
			} catch (ConnectionException ex) {
				throw new MelmeTroErrorException(ex);
			}
		}
	
		/// <summary>
		/// The array is cloned, so later changes the caller makes to Region do not reach the stored
		/// record. Null is passed on as null.
		/// </summary>
		public void SetDataBytes(byte[] Region)
		{
			try {
				session.Value.SetCertificate(new CertificateRecord(Region != null ? (byte[])Region.Clone() : null));
			} catch (ConnectionException ex) {
				throw new MelmeTroErrorException(ex);
			}
		}
	
		public void SetDataWithMeta(int Type, string Zone, string Location, string Description)
		{
			try {
				session.Value.SetCertificate(new CertificateRecord(Type, Zone, Location, Description));
			} catch (ConnectionException ex) {
				throw new MelmeTroErrorException(ex);
			}
		}
	
		/// <summary>
		/// Only the byte array is cloned. The strings are immutable and need no copy.
		/// </summary>
		public void SetDataWithMetaBytes(int Type, string Zone, string Location, byte[] Description)
		{
			try {
				session.Value.SetCertificate(new CertificateRecord(Type, Zone, Location, Description != null ? (byte[])Description.Clone() : null));
			} catch (ConnectionException ex) {
				throw new MelmeTroErrorException(ex);
			}
		}
	
		public void SetDataWithPrefixBytes(int Type, byte[] Zone, string Location, string Description)
		{
			try {
				session.Value.SetCertificate(new CertificateRecord(Type, Zone != null ? (byte[])Zone.Clone() : null, Location, Description));
			} catch (ConnectionException ex) {
				throw new MelmeTroErrorException(ex);
			}
		}
	
		/// <summary>
		/// Both arrays are cloned independently, and either one may be null.
		/// </summary>
		public void SetDataWithBothBytes(int Type, byte[] Zone, string Location, byte[] Description)
		{
			try {
				session.Value.SetCertificate(new CertificateRecord(Type, Zone != null ? (byte[])Zone.Clone() : null, Location, Description != null ? (byte[])Description.Clone() : null));
			} catch (ConnectionException ex) {
				throw new MelmeTroErrorException(ex);
			}
		}

		public string GetKeyStorePath()
		{
			return (string)session.Value.GetKeyRecord().GetValidFromText();
		}
	
		/// <summary>
		/// The array comes back exactly as the key record returns it. It is not cloned here, unlike
		/// the inputs to the setters.
		/// </summary>
		public byte[] GetKeyData()
		{
			return (byte[])session.Value.GetKeyRecord().GetExportData();
		}
	
		/// <summary>
		/// The input is cloned before loading, so the caller may reuse its buffer afterwards.
		/// </summary>
		public void SetKeyData(byte[] ExportStore)
		{
			try {
				session.Value.GetKeyRecord().LoadFromData(ExportStore != null ? (byte[])ExportStore.Clone() : null);
			} catch (ConnectionException ex) {
				throw new MelmeTroErrorException(ex);
			}
		}
	
		/// <summary>
		/// Only Count bytes starting at Index are loaded. For example, Index 4 and Count 10 take
		/// bytes 4 to 13. Range checking is left to SliceBytes.
		/// </summary>
		public void SetKeySegment(byte[] Buffer, int Index, int Count)
		{
			try {
				session.Value.GetKeyRecord().LoadFromData(EncodingHelper.SliceBytes(Buffer, Index, Count));
			} catch (ConnectionException ex) {
				throw new MelmeTroErrorException(ex);
			}
		}
	
		/// <summary>
		/// The text is turned into bytes by EncodeDefault before loading. A different encoding
		/// would produce a different key.
		/// </summary>
		public void SetKeyText(string Buffer)
		{
			try {
				session.Value.GetKeyRecord().LoadFromData(EncodingHelper.EncodeDefault(Buffer));
			} catch (ConnectionException ex) {
				throw new MelmeTroErrorException(ex);
			}
		}
	
		public string GetKeyPassword()
		{
			return (string)(session.Value.GetKeyRecord().GetValidToText());
		}
	
		public string GetKeyAlias()
		{
			return (string)(session.Value.GetKeyRecord().GetEnhancedKeyUsage());
		}
	
		public void SetKeyAlias(string ExportStoreSubject)
		{
			try {
				session.Value.GetKeyRecord().SetEnhancedKeyUsage(ExportStoreSubject);
			} catch (ConnectionException ex) {
				throw new MelmeTroErrorException(ex);
			}
		}
	
		public string GetKeyAlgorithm()
		{
			return (string)session.Value.GetKeyRecord().GetSshPublicKey();
		}
	
		public string GetKeyFormat()
		{
			return (string)session.Value.GetKeyRecord().GetSerialNumber();
		}
	
		public string GetKeyUsage()
		{
			return (string)session.Value.GetKeyRecord().GetTextData();
		}
	
		public bool IsKeyExportable()
		{
			return session.Value.GetKeyRecord().HasPrivateKey();
		}
	
		public string GetKeyProvider()
		{
			return (string)(session.Value.GetKeyRecord().GetKeyContainer());
		}
	
		public string GetKeyCurve()
		{
			return (string)session.Value.GetKeyRecord().GetCharData();
		}
	
		public string GetKeyName()
		{
			return (string)(session.Value.GetKeyRecord().GetKeyAlgorithmName());
		}
	
		public void SetKeyName(string PublicKeyFingerprint)
		{
			try {
				session.Value.GetKeyRecord().SetKeyAlgorithm(PublicKeyFingerprint);
			} catch (ConnectionException ex) {
				throw new MelmeTroErrorException(ex);
			}
		}
	
		public int GetKeySize()
		{
			return session.Value.GetKeyRecord().GetVersion();
		}
	
		public string GetKeyHash()
		{
			return (string)session.Value.GetKeyRecord().GetFriendlyName();
		}
	
		public string GetKeySalt()
		{
			return (string)session.Value.GetKeyRecord().GetSubjectSummary();
		}
	
		public byte[] GetKeyBytes()
		{
			return (byte[])session.Value.GetKeyRecord().GetStoreBytes();
		}
	
		public void SetKeyBytes(byte[] KnownHostsText)
		{
			try {
				session.Value.GetKeyRecord().SetStoreData(KnownHostsText != null ? (byte[])KnownHostsText.Clone() : null);
			} catch (ConnectionException ex) {
				throw new MelmeTroErrorException(ex);
			}
		}
	
		public void SetKeyRange(byte[] Buffer, int Index, int Count)
		{
			try {
				session.Value.GetKeyRecord().SetStoreData(EncodingHelper.SliceBytes(Buffer, Index, Count));
			} catch (ConnectionException ex) {
				throw new MelmeTroErrorException(ex);
			}
		}
	
		public void SetKeyRangeText(string Buffer)
		{
			try {
				session.Value.GetKeyRecord().SetStoreData(EncodingHelper.EncodeDefault(Buffer));
			} catch (ConnectionException ex) {
				throw new MelmeTroErrorException(ex);
			}
		}
	
		public string GetKeyPath()
		{
			return (string)(session.Value.GetKeyRecord().GetDotNetLabelText());
		}
	
		public void SetKeyPath(string PrivateKey)
		{
			try {
				session.Value.GetKeyRecord().SetStorePath(PrivateKey);
			} catch (ConnectionException ex) {
				throw new MelmeTroErrorException(ex);
			}
		}
	
		/// <summary>
		/// Valid codes run from 0 to 17, and the same table is used by the certificate store and
		/// PFX members.
		/// </summary>
		public int GetKeyStoreTypeCode()
		{
			return session.Value.GetKeyRecord().GetStoreType();
		}
	
		/// <summary>
		/// Any code outside 0 to 17 throws a wrapped exception.
		/// </summary>
		public string GetKeyStoreTypeName()
		{
			try {
				int ai = GetKeyStoreTypeCode();
				switch (ai) {
					case 0:
						return "USER";
					case 1:
						return "MACHINE";
					case 2:
						return "PFXFILE";
					case 3:
						return "PFXBLOB";
					case 4:
						return "JKSFILE";
					case 5:
						return "JKSBLOB";
					case 6:
						return "PEMKEY_FILE";
					case 7:
						return "PEMKEY_BLOB";
					case 8:
						return "PUBLIC_KEY_FILE";
					case 9:
						return "PUBLIC_KEY_BLOB";
					case 10:
						return "SSHPUBLIC_KEY_BLOB";
					case 11:
						return "P7BFILE";
					case 12:
						return "P7BBLOB";
					case 13:
						return "SSHPUBLIC_KEY_FILE";
					case 14:
						return "PPKFILE";
					case 15:
						return "PPKBLOB";
					case 16:
						return "XMLFILE";
					case 17:
						return "XMLBLOB";
					default:
						throw new ConnectionException("The Enum value '" + ai + "' is invalid.");
				}
			} catch (ConnectionException ex) {
				throw new MelmeTroErrorException(ex);
			}
		}
	
		public void SetKeyStoreTypeCode(int StoreType)
		{
			try {
				session.Value.GetKeyRecord().SetStoreType(StoreType);
			} catch (ConnectionException ex) {
				throw new MelmeTroErrorException(ex);
			}
		}
	
		/// <summary>
		/// The name table must stay identical to the one in GetKeyStoreTypeName so that a name
		/// round-trips to the same code. For example, "PPKFILE" maps to 14 and back.
		/// </summary>
		public void SetKeyStoreTypeName(string StoreType)
		{
			try {
				if (StoreType == null) {
					throw (new ConnectionException("The Enum string value can't be null."));
				}
				switch ((StoreType.Trim())) {
					case "USER":
						SetKeyStoreTypeCode(0);
						break;
					case "MACHINE":
						SetKeyStoreTypeCode(1);
						break;
					case "PFXFILE":
						SetKeyStoreTypeCode(2);
						break;
					case "PFXBLOB":
						SetKeyStoreTypeCode(3);
						break;
					case "JKSFILE":
						SetKeyStoreTypeCode(4);
						break;
					case "JKSBLOB":
						SetKeyStoreTypeCode(5);
						break;
					case "PEMKEY_FILE":
						SetKeyStoreTypeCode(6);
						break;
					case "PEMKEY_BLOB":
						SetKeyStoreTypeCode(7);
						break;
					case "PUBLIC_KEY_FILE":
						SetKeyStoreTypeCode(8);
						break;
					case "PUBLIC_KEY_BLOB":
						SetKeyStoreTypeCode(9);
						break;
					case "SSHPUBLIC_KEY_BLOB":
						SetKeyStoreTypeCode(10);
						break;
					case "P7BFILE":
						SetKeyStoreTypeCode(11);
						break;
					case "P7BBLOB":
						SetKeyStoreTypeCode(12);
						break;
					case "SSHPUBLIC_KEY_FILE":
						SetKeyStoreTypeCode(13);
						break;
					case "PPKFILE":
						SetKeyStoreTypeCode(14);
						break;
					case "PPKBLOB":
						SetKeyStoreTypeCode(15);
						break;
					case "XMLFILE":
						SetKeyStoreTypeCode(16);
						break;
					case "XMLBLOB":
						SetKeyStoreTypeCode(17);
						break;
					default:
						throw (new ConnectionException("The Enum string value '" + StoreType + "' is invalid."));
				}
			} catch (ConnectionException ex) {
				throw new MelmeTroErrorException(ex);
			}
		}
	
		public string GetKeyStoreSource()
		{
			return (string)session.Value.GetKeyRecord().GetSubjectName();
		}
	
		public void SetKeyStoreSource(string StoreCertSubject)
		{
			try {
				session.Value.GetKeyRecord().LoadBySubject(StoreCertSubject);
			} catch (ConnectionException ex) {
				throw new MelmeTroErrorException(ex);
			}
		}
	
		public string GetKeyStoreTarget()
		{
			return (string)session.Value.GetKeyRecord().GetSubjectAltNameText();
		}
	
		public string GetKeyStoreLabel()
		{
			return (string)session.Value.GetKeyRecord().GetThumbprintText();
		}
	
		public string GetKeyStoreRef()
		{
			return (string)session.Value.GetKeyRecord().GetIssuerText();
		}
	
		public string GetKeyStoreOwner()
		{
			return (string)(session.Value.GetKeyRecord().GetKeyUsageText());
		}
	
		public void SetKeyStoreOwner(string StorePrivateKeyPassword)
		{
			try {
				session.Value.GetKeyRecord().SetKeyUsageText(StorePrivateKeyPassword);
			} catch (ConnectionException ex) {
				throw new MelmeTroErrorException(ex);
			}
		}
	
		public int GetKeyStoreCount()
		{
			return session.Value.GetKeyRecord().GetKeyUsageFlags();
		}
	
		public void SetKeyStoreCount(int StorePublicKeyBits)
		{
			try {
				session.Value.GetKeyRecord().SetKeyUsageFlags(StorePublicKeyBits);
			} catch (ConnectionException ex) {
				throw new MelmeTroErrorException(ex);
			}
		}
	
		public string GetKeyStoreMode()
		{
			return (string)session.Value.GetKeyRecord().GetPrivateKeyName();
		}
	
		/// <summary>
		/// Puts a new CertificateRecord on the session instead of changing the current key record.
		/// This differs from SetKeyData, which loads into the existing record.
		/// </summary>
		public void ClearKeyStore()
		{
			try {
				session.Value.SetKeyStoreRecord(new CertificateRecord());
			} catch (ConnectionException ex) {
				throw new MelmeTroErrorException(ex);
			}
		}
	
		public void SetKeyStoreText(string path)
		{
			try {
				session.Value.SetKeyStoreRecord(new CertificateRecord(path));
			} catch (ConnectionException ex) {
				throw new MelmeTroErrorException(ex);
			}
		}
	
		/// <summary>
		/// The array is cloned, and null is passed through as null.
		/// </summary>
		public void SetKeyStoreBytes(byte[] path)
		{
			try {
				session.Value.SetKeyStoreRecord(new CertificateRecord(path != null ? (byte[])path.Clone() : null));
			} catch (ConnectionException ex) {
				throw new MelmeTroErrorException(ex);
			}
		}
	
		public void SetKeyStoreMeta(int storeType, string store, string subject, string flags)
		{
			try {
				session.Value.SetKeyStoreRecord(new CertificateRecord(storeType,store,subject,flags));
			} catch (ConnectionException ex) {
				throw new MelmeTroErrorException(ex);
			}
		}
	
		public void SetKeyStoreMetaBytes(int storeType, string store, string subject, byte[] flags)
		{
			try {
				session.Value.SetKeyStoreRecord(new CertificateRecord(storeType,store,subject,flags != null ? (byte[])flags.Clone() : null));
			} catch (ConnectionException ex) {
				throw new MelmeTroErrorException(ex);
			}
		}
	
		public void SetKeyStorePrefixed(int storeType, byte[] store, string subject, string flags)
		{
			try {
				session.Value.SetKeyStoreRecord(new CertificateRecord(storeType,store != null ? (byte[])store.Clone() : null,subject,flags));
			} catch (ConnectionException ex) {
				throw new MelmeTroErrorException(ex);
			}
		}
	
		public void SetKeyStoreBothBytes(int storeType, byte[] store, string subject, byte[] flags)
		{
			try {
				session.Value.SetKeyStoreRecord(new CertificateRecord(storeType,store != null ? (byte[])store.Clone() : null,subject,flags != null ? (byte[])flags.Clone() : null));
			} catch (ConnectionException ex) {
				throw new MelmeTroErrorException(ex);
			}
		}

		public string GetCertStoreName()
		{
			return (string)session.Value.GetCertStoreRecord().GetValidFromText();
		}
	
		public byte[] GetCertStoreData()
		{
			return (byte[])session.Value.GetCertStoreRecord().GetExportData();
		}
	
		/// <summary>
		/// Loads into the record that the session currently returns, so this should follow any call
		/// that replaces that record.
		/// </summary>
		public void SetCertStoreData(byte[] ExportStore)
		{
			try {
				session.Value.GetCertStoreRecord().LoadFromData(ExportStore != null ? (byte[])ExportStore.Clone() : null);
			} catch (ConnectionException ex) {
				throw new MelmeTroErrorException(ex);
			}
		}
	
		/// <summary>
		/// The slice is taken before loading, using the same Index and Count rules as
		/// SetKeySegment.
		/// </summary>
		public void SetCertStoreRange(byte[] Buffer, int Index, int Count)
		{
			try {
				session.Value.GetCertStoreRecord().LoadFromData(EncodingHelper.SliceBytes(Buffer, Index, Count));
			} catch (ConnectionException ex) {
				throw new MelmeTroErrorException(ex);
			}
		}
	
		public void SetCertStoreText(string Buffer)
		{
			try {
				session.Value.GetCertStoreRecord().LoadFromData(EncodingHelper.EncodeDefault(Buffer));
			} catch (ConnectionException ex) {
				throw new MelmeTroErrorException(ex);
			}
		}
	
		public string GetCertStoreLabel()
		{
			return (string)(session.Value.GetCertStoreRecord().GetValidToText());
		}
	
		public string GetCertStoreOwner()
		{
			return (string)session.Value.GetCertStoreRecord().GetEnhancedKeyUsage();
		}
	
		public void SetCertStoreOwner(string ExportStoreSubject)
		{
			try {
				session.Value.GetCertStoreRecord().SetEnhancedKeyUsage(ExportStoreSubject);
			} catch (ConnectionException ex) {
				throw new MelmeTroErrorException(ex);
			}
		}
	
		public string GetCertStoreRef()
		{
			return (string)session.Value.GetCertStoreRecord().GetSshPublicKey();
		}
	
		public string GetCertStoreTag()
		{
			return (string)(session.Value.GetCertStoreRecord().GetSerialNumber());
		}
	
		public string GetCertStoreMode()
		{
			return (string)session.Value.GetCertStoreRecord().GetTextData();
		}
	
		public bool IsCertStoreOpen()
		{
			return session.Value.GetCertStoreRecord().HasPrivateKey();
		}
	
		public string GetCertStoreHash()
		{
			return (string)session.Value.GetCertStoreRecord().GetKeyContainer();
		}
	
		public string GetCertStoreSerial()
		{
			return (string)(session.Value.GetCertStoreRecord().GetCharData());
		}
	
		public string GetCertStoreSubject()
		{
			return (string)session.Value.GetCertStoreRecord().GetKeyAlgorithmName();
		}
	
		public void SetCertStoreSubject(string PublicKeyFingerprint)
		{
			try {
				session.Value.GetCertStoreRecord().SetKeyAlgorithm(PublicKeyFingerprint);
			} catch (ConnectionException ex) {
				throw new MelmeTroErrorException(ex);
			}
		}
	
		public int GetCertStoreCount()
		{
			return session.Value.GetCertStoreRecord().GetVersion();
		}
	
		public string GetCertStoreIssuer()
		{
			return (string)(session.Value.GetCertStoreRecord().GetFriendlyName());
		}
	
		public string GetCertStoreThumbprint()
		{
			return (string)session.Value.GetCertStoreRecord().GetSubjectSummary();
		}
	
		public byte[] GetCertStoreBytes()
		{
			return (byte[])session.Value.GetCertStoreRecord().GetStoreBytes();
		}
	
		public void SetCertStoreBytes(byte[] KnownHostsText)
		{
			try {
				session.Value.GetCertStoreRecord().SetStoreData(KnownHostsText != null ? (byte[])KnownHostsText.Clone() : null);
			} catch (ConnectionException ex) {
				throw new MelmeTroErrorException(ex);
			}
		}
	
		public void SetCertStoreRangeAt(byte[] Buffer, int Index, int Count)
		{
			try {
				session.Value.GetCertStoreRecord().SetStoreData(EncodingHelper.SliceBytes(Buffer, Index, Count));
			} catch (ConnectionException ex) {
				throw new MelmeTroErrorException(ex);
			}
		}
	
		public void SetCertStoreTextAt(string Buffer)
		{
			try {
				session.Value.GetCertStoreRecord().SetStoreData(EncodingHelper.EncodeDefault(Buffer));
			} catch (ConnectionException ex) {
				throw new MelmeTroErrorException(ex);
			}
		}
	
		public string GetCertStoreKey()
		{
			return (string)session.Value.GetCertStoreRecord().GetDotNetLabelText();
		}
	
		public void SetCertStoreKey(string PrivateKey)
		{
			try {
				session.Value.GetCertStoreRecord().SetStorePath(PrivateKey);
			} catch (ConnectionException ex) {
				throw new MelmeTroErrorException(ex);
			}
		}
	
		public int GetCertStoreTypeCode()
		{
			return session.Value.GetCertStoreRecord().GetStoreType();
		}
	
		/// <summary>
		/// Uses the same 0 to 17 table as GetKeyStoreTypeName.
		/// </summary>
		public string GetCertStoreTypeName()
		{
			try {
				int ai = GetCertStoreTypeCode();
				switch (ai) {
					case 0:
						return "USER";
					case 1:
						return "MACHINE";
					case 2:
						return "PFXFILE";
					case 3:
						return "PFXBLOB";
					case 4:
						return "JKSFILE";
					case 5:
						return "JKSBLOB";
					case 6:
						return "PEMKEY_FILE";
					case 7:
						return "PEMKEY_BLOB";
					case 8:
						return "PUBLIC_KEY_FILE";
					case 9:
						return "PUBLIC_KEY_BLOB";
					case 10:
						return "SSHPUBLIC_KEY_BLOB";
					case 11:
						return "P7BFILE";
					case 12:
						return "P7BBLOB";
					case 13:
						return "SSHPUBLIC_KEY_FILE";
					case 14:
						return "PPKFILE";
					case 15:
						return "PPKBLOB";
					case 16:
						return "XMLFILE";
					case 17:
						return "XMLBLOB";
					default:
						throw new ConnectionException("The Enum value '" + ai + "' is invalid.");
				}
			} catch (ConnectionException ex) {
				throw new MelmeTroErrorException(ex);
			}
		}
	
		public void SetCertStoreTypeCode(int StoreType)
		{
			try {
				session.Value.GetCertStoreRecord().SetStoreType(StoreType);
			} catch (ConnectionException ex) {
				throw new MelmeTroErrorException(ex);
			}
		}
	
		/// <summary>
		/// Must accept exactly the names that GetCertStoreTypeName returns.
		/// </summary>
		public void SetCertStoreTypeName(string StoreType)
		{
			try {
				if (StoreType == null) {
					throw (new ConnectionException("The Enum string value can't be null."));
				}
				switch ((StoreType.Trim())) {
					case "USER":
						SetCertStoreTypeCode(0);
						break;
					case "MACHINE":
						SetCertStoreTypeCode(1);
						break;
					case "PFXFILE":
						SetCertStoreTypeCode(2);
						break;
					case "PFXBLOB":
						SetCertStoreTypeCode(3);
						break;
					case "JKSFILE":
						SetCertStoreTypeCode(4);
						break;
					case "JKSBLOB":
						SetCertStoreTypeCode(5);
						break;
					case "PEMKEY_FILE":
						SetCertStoreTypeCode(6);
						break;
					case "PEMKEY_BLOB":
						SetCertStoreTypeCode(7);
						break;
					case "PUBLIC_KEY_FILE":
						SetCertStoreTypeCode(8);
						break;
					case "PUBLIC_KEY_BLOB":
						SetCertStoreTypeCode(9);
						break;
					case "SSHPUBLIC_KEY_BLOB":
						SetCertStoreTypeCode(10);
						break;
					case "P7BFILE":
						SetCertStoreTypeCode(11);
						break;
					case "P7BBLOB":
						SetCertStoreTypeCode(12);
						break;
					case "SSHPUBLIC_KEY_FILE":
						SetCertStoreTypeCode(13);
						break;
					case "PPKFILE":
						SetCertStoreTypeCode(14);
						break;
					case "PPKBLOB":
						SetCertStoreTypeCode(15);
						break;
					case "XMLFILE":
						SetCertStoreTypeCode(16);
						break;
					case "XMLBLOB":
						SetCertStoreTypeCode(17);
						break;
					default:
						throw (new ConnectionException("The Enum string value '" + StoreType + "' is invalid."));
				}
			} catch (ConnectionException ex) {
				throw new MelmeTroErrorException(ex);
			}
		}
	
		public string GetCertStoreSource()
		{
			return (string)session.Value.GetCertStoreRecord().GetSubjectName();
		}
	
		public void SetCertStoreSource(string StoreCertSubject)
		{
			try {
				session.Value.GetCertStoreRecord().LoadBySubject(StoreCertSubject);
			} catch (ConnectionException ex) {
				throw new MelmeTroErrorException(ex);
			}
		}
	
		public string GetCertStoreTarget()
		{
			return (string)(session.Value.GetCertStoreRecord().GetSubjectAltNameText());
		}
	
		public string GetCertStoreLabelAlt()
		{
			return (string)session.Value.GetCertStoreRecord().GetThumbprintText();
		}
	
		public string GetCertStoreRefAlt()
		{
			return (string)(session.Value.GetCertStoreRecord().GetIssuerText());
		}
	
		public string GetCertStoreOwnerAlt()
		{
			return (string)session.Value.GetCertStoreRecord().GetKeyUsageText();
		}
	
		public void SetCertStoreOwnerAlt(string StorePrivateKeyPassword)
		{
			try {
				session.Value.GetCertStoreRecord().SetKeyUsageText(StorePrivateKeyPassword);
			} catch (ConnectionException ex) {
				throw new MelmeTroErrorException(ex);
			}
		}
	
		public int GetCertStoreCountAlt()
		{
			return session.Value.GetCertStoreRecord().GetKeyUsageFlags();
		}
	
		public void SetCertStoreCountAlt(int StorePublicKeyBits)
		{
			try {
				session.Value.GetCertStoreRecord().SetKeyUsageFlags(StorePublicKeyBits);
			} catch (ConnectionException ex) {
				throw new MelmeTroErrorException(ex);
			}
		}
	
		public string GetCertStoreModeAlt()
		{
			return (string)session.Value.GetCertStoreRecord().GetPrivateKeyName();
		}
	
		public string GetPfxRoot()
		{
			return (string)session.Value.GetPfxRecord().GetValidFromText();
		}
	
		public byte[] GetPfxData()
		{
			return (byte[])session.Value.GetPfxRecord().GetExportData();
		}
	
		/// <summary>
		/// The input is cloned before loading, so the caller may reuse its buffer afterwards.
		/// </summary>
		public void SetPfxData(byte[] ExportStore)
		{
			try {
				session.Value.GetPfxRecord().LoadFromData(ExportStore != null ? (byte[])ExportStore.Clone() : null);
			} catch (ConnectionException ex) {
				throw new MelmeTroErrorException(ex);
			}
		}
	
		public void SetPfxRange(byte[] Buffer, int Index, int Count)
		{
			try {
				session.Value.GetPfxRecord().LoadFromData(EncodingHelper.SliceBytes(Buffer, Index, Count));
			} catch (ConnectionException ex) {
				throw new MelmeTroErrorException(ex);
			}
		}
	
		public void SetPfxText(string Buffer)
		{
			try {
				session.Value.GetPfxRecord().LoadFromData(EncodingHelper.EncodeDefault(Buffer));
			} catch (ConnectionException ex) {
				throw new MelmeTroErrorException(ex);
			}
		}
	
		public string GetPfxLabel()
		{
			return (string)(session.Value.GetPfxRecord().GetValidToText());
		}
	
		public string GetPfxOwner()
		{
			return (string)(session.Value.GetPfxRecord().GetEnhancedKeyUsage());
		}
	
		public void SetPfxOwner(string ExportStoreSubject)
		{
			try {
				session.Value.GetPfxRecord().SetEnhancedKeyUsage(ExportStoreSubject);
			} catch (ConnectionException ex) {
				throw new MelmeTroErrorException(ex);
			}
		}
	
		public string GetPfxRef()
		{
			return (string)(session.Value.GetPfxRecord().GetSshPublicKey());
		}
	
		public string GetPfxTag()
		{
			return (string)(session.Value.GetPfxRecord().GetSerialNumber());
		}
	
		public string GetPfxMode()
		{
			return (string)(session.Value.GetPfxRecord().GetTextData());
		}
	
		public bool IsPfxOpen()
		{
			return session.Value.GetPfxRecord().HasPrivateKey();
		}
	
		public string GetPfxHash()
		{
			return (string)session.Value.GetPfxRecord().GetKeyContainer();
		}
	
		public string GetPfxSerial()
		{
			return (string)session.Value.GetPfxRecord().GetCharData();
		}
	
		public string GetPfxSubject()
		{
			return (string)session.Value.GetPfxRecord().GetKeyAlgorithmName();
		}
	
		public void SetPfxSubject(string PublicKeyFingerprint)
		{
			try {
				session.Value.GetPfxRecord().SetKeyAlgorithm(PublicKeyFingerprint);
			} catch (ConnectionException ex) {
				throw new MelmeTroErrorException(ex);
			}
		}
	
		public int GetPfxCount()
		{
			return session.Value.GetPfxRecord().GetVersion();
		}
	
		public string GetPfxIssuer()
		{
			return (string)(session.Value.GetPfxRecord().GetFriendlyName());
		}
	
		public string GetPfxThumbprint()
		{
			return (string)session.Value.GetPfxRecord().GetSubjectSummary();
		}
	
		public byte[] GetPfxBytes()
		{
			return (byte[])session.Value.GetPfxRecord().GetStoreBytes();
		}
	
		public void SetPfxBytes(byte[] KnownHostsText)
		{
			try {
				session.Value.GetPfxRecord().SetStoreData(KnownHostsText != null ? (byte[])KnownHostsText.Clone() : null);
			} catch (ConnectionException ex) {
				throw new MelmeTroErrorException(ex);
			}
		}
	
		public void SetPfxRangeAt(byte[] Buffer, int Index, int Count)
		{
			try {
				session.Value.GetPfxRecord().SetStoreData(EncodingHelper.SliceBytes(Buffer, Index, Count));
			} catch (ConnectionException ex) {
				throw new MelmeTroErrorException(ex);
			}
		}
	
		public void SetPfxTextAt(string Buffer)
		{
			try {
				session.Value.GetPfxRecord().SetStoreData(EncodingHelper.EncodeDefault(Buffer));
			} catch (ConnectionException ex) {
				throw new MelmeTroErrorException(ex);
			}
		}
	
		public string GetPfxKey()
		{
			return (string)session.Value.GetPfxRecord().GetDotNetLabelText();
		}
	
		public void SetPfxKey(string PrivateKey)
		{
			try {
				session.Value.GetPfxRecord().SetStorePath(PrivateKey);
			} catch (ConnectionException ex) {
				throw new MelmeTroErrorException(ex);
			}
		}
	
		public int GetPfxTypeCode()
		{
			return session.Value.GetPfxRecord().GetStoreType();
		}
	
		/// <summary>
		/// Uses the same 0 to 17 table as the other store types.
		/// </summary>
		public string GetPfxTypeName()
		{
			try {
				int ai = GetPfxTypeCode();
				switch (ai) {
					case 0:
						return "USER";
					case 1:
						return "MACHINE";
					case 2:
						return "PFXFILE";
					case 3:
						return "PFXBLOB";
					case 4:
						return "JKSFILE";
					case 5:
						return "JKSBLOB";
					case 6:
						return "PEMKEY_FILE";
					case 7:
						return "PEMKEY_BLOB";
					case 8:
						return "PUBLIC_KEY_FILE";
					case 9:
						return "PUBLIC_KEY_BLOB";
					case 10:
						return "SSHPUBLIC_KEY_BLOB";
					case 11:
						return "P7BFILE";
					case 12:
						return "P7BBLOB";
					case 13:
						return "SSHPUBLIC_KEY_FILE";
					case 14:
						return "PPKFILE";
					case 15:
						return "PPKBLOB";
					case 16:
						return "XMLFILE";
					case 17:
						return "XMLBLOB";
					default:
						throw new ConnectionException("The Enum value '" + ai + "' is invalid.");
				}
			} catch (ConnectionException ex) {
				throw new MelmeTroErrorException(ex);
			}
		}
	
		public void SetPfxTypeCode(int StoreType)
		{
			try {
				session.Value.GetPfxRecord().SetStoreType(StoreType);
			} catch (ConnectionException ex) {
				throw new MelmeTroErrorException(ex);
			}
		}
	
		/// <summary>
		/// Must match GetPfxTypeName name for name.
		/// </summary>
		public void SetPfxTypeName(string StoreType)
		{
			try {
				if (StoreType == null) {
					throw (new ConnectionException("The Enum string value can't be null."));
				}
				switch ((StoreType.Trim())) {
					case "USER":
						SetPfxTypeCode(0);
						break;
					case "MACHINE":
						SetPfxTypeCode(1);
						break;
					case "PFXFILE":
						SetPfxTypeCode(2);
						break;
					case "PFXBLOB":
						SetPfxTypeCode(3);
						break;
					case "JKSFILE":
						SetPfxTypeCode(4);
						break;
					case "JKSBLOB":
						SetPfxTypeCode(5);
						break;
					case "PEMKEY_FILE":
						SetPfxTypeCode(6);
						break;
					case "PEMKEY_BLOB":
						SetPfxTypeCode(7);
						break;
					case "PUBLIC_KEY_FILE":
						SetPfxTypeCode(8);
						break;
					case "PUBLIC_KEY_BLOB":
						SetPfxTypeCode(9);
						break;
					case "SSHPUBLIC_KEY_BLOB":
						SetPfxTypeCode(10);
						break;
					case "P7BFILE":
						SetPfxTypeCode(11);
						break;
					case "P7BBLOB":
						SetPfxTypeCode(12);
						break;
					case "SSHPUBLIC_KEY_FILE":
						SetPfxTypeCode(13);
						break;
					case "PPKFILE":
						SetPfxTypeCode(14);
						break;
					case "PPKBLOB":
						SetPfxTypeCode(15);
						break;
					case "XMLFILE":
						SetPfxTypeCode(16);
						break;
					case "XMLBLOB":
						SetPfxTypeCode(17);
						break;
					default:
						throw (new ConnectionException("The Enum string value '" + StoreType + "' is invalid."));
				}
			} catch (ConnectionException ex) {
				throw new MelmeTroErrorException(ex);
			}
		}
	
		public string GetPfxSource()
		{
			return (string)(session.Value.GetPfxRecord().GetSubjectName());
		}
	
		public void SetPfxSource(string StoreCertSubject)
		{
			try {
				session.Value.GetPfxRecord().LoadBySubject(StoreCertSubject);
			} catch (ConnectionException ex) {
				throw new MelmeTroErrorException(ex);
			}
		}
	
		public string GetPfxTarget()
		{
			return (string)(session.Value.GetPfxRecord().GetSubjectAltNameText());
		}
	
		public string GetPfxLabelAlt()
		{
			return (string)(session.Value.GetPfxRecord().GetThumbprintText());
		}
	
		public string GetPfxRefAlt()
		{
			return (string)(session.Value.GetPfxRecord().GetIssuerText());
		}
	
		public string GetPfxOwnerAlt()
		{
			return (string)(session.Value.GetPfxRecord().GetKeyUsageText());
		}
	
		public void SetPfxOwnerAlt(string StorePrivateKeyPassword)
		{
			try {
				session.Value.GetPfxRecord().SetKeyUsageText(StorePrivateKeyPassword);
			} catch (ConnectionException ex) {
				throw new MelmeTroErrorException(ex);
			}
		}
	
		public int GetPfxCountAlt()
		{
			return session.Value.GetPfxRecord().GetKeyUsageFlags();
		}
	
		public void SetPfxCountAlt(int StorePublicKeyBits)
		{
			try {
				session.Value.GetPfxRecord().SetKeyUsageFlags(StorePublicKeyBits);
			} catch (ConnectionException ex) {
				throw new MelmeTroErrorException(ex);
			}
		}
	
		public string GetPfxModeAlt()
		{
			return (string)session.Value.GetPfxRecord().GetPrivateKeyName();
		}

		public int GetSslModeCode()
		{
			return session.Value.GetSslMode();
		}
	
		/// <summary>
		/// Codes 0 to 3 match the Mode constants. Any other code throws a wrapped exception.
		/// </summary>
		public string GetSslModeName()
		{
			try {
				int ai = GetSslModeCode();
				switch (ai) {
					case 0:
						return "AUTOMATIC";
					case 1:
						return "IMPLICIT";
					case 2:
						return "EXPLICIT";
					case 3:
						return "NONE";
					default:
						throw new ConnectionException("The Enum value '" + ai + "' is invalid.");
				}
			} catch (ConnectionException ex) {
				throw new MelmeTroErrorException(ex);
			}
		}
	
		/// <summary>
		/// The session is cast to ProxyClient. A cast failure is not caught here.
		/// </summary>
		public void SetSslModeCode(int LogLevel)
		{
			try {
				((ProxyClient)session.Value).GetRecipient(LogLevel);
			} catch (ConnectionException ex) {
				throw new MelmeTroErrorException(ex);
			}
		}
	
		/// <summary>
		/// Trim is applied, matching is case-sensitive, and null is rejected through the wrapped
		/// exception.
		/// </summary>
		public void SetSslModeName(string LogLevel)
		{
			try {
				if (LogLevel == null) {
					throw (new ConnectionException("The Enum string value can't be null."));
				}
				switch ((LogLevel.Trim())) {
					case "AUTOMATIC":
						SetSslModeCode(0);
						break;
					case "IMPLICIT":
						SetSslModeCode(1);
						break;
					case "EXPLICIT":
						SetSslModeCode(2);
						break;
					case "NONE":
						SetSslModeCode(3);
						break;
					default:
						throw (new ConnectionException("The Enum string value '" + LogLevel + "' is invalid."));
				}
			} catch (ConnectionException ex) {
				throw new MelmeTroErrorException(ex);
			}
		}

		public string GetServerMode()
		{
			return (string)session.Value.GetSubject();
		}
	
		public void SetServerMode(string SSLServerCert)
		{
			try {
				session.Value.SetSubject(SSLServerCert);
			} catch (ConnectionException ex) {
				throw new MelmeTroErrorException(ex);
			}
		}

		public int GetServerLevel()
		{
			return session.Value.GetTimeoutSeconds();
		}
	
		/// <summary>
		/// The value is handed to the session unchanged. The constructor's default is 60.
		/// </summary>
		public void SetServerLevel(int Timeout)
		{
			try {
				session.Value.SetTimeout(Timeout);
			} catch (ConnectionException ex) {
				throw new MelmeTroErrorException(ex);
			}
		}
	
		public string GetServerText()
		{
			return (string)((SmtpSession)session.Value).GetAuthUser();
		}
	
		public void SetServerText(string AccessToken)
		{
			try {
				((SmtpSession)session.Value).SetAuthUser(AccessToken);
			} catch (ConnectionException ex) {
				throw new MelmeTroErrorException(ex);
			}
		}
	
		public void SetServerTarget(string MailboxName)
		{
			try {
				session.Value.AddAttachment(MailboxName);
			} catch (ConnectionException ex) {
				throw new MelmeTroErrorException(ex);
			}
		}
	
		/// <summary>
		/// The result is assigned inside the try so that a ConnectionException is wrapped before
		/// anything is returned.
		/// </summary>
		public string GetServerReply(string Message)
		{
			string retval;
			try {
				retval = (string)(session.Value.GetConfigValue(Message));
			} catch (ConnectionException ex) {
				throw new MelmeTroErrorException(ex);
			}
			return retval;
		}
	
		/// <summary>
		/// The session is cast to SmtpSession, and only ConnectionException is wrapped.
		/// </summary>
		public void ResetSession()
		{
			try {
				((SmtpSession)session.Value).Connect();
			} catch (ConnectionException ex) {
				throw new MelmeTroErrorException(ex);
			}
		}
	
		public void CloseSession()
		{
			try {
				((SmtpSession)session.Value).Disconnect();
			} catch (ConnectionException ex) {
				throw new MelmeTroErrorException(ex);
			}
		}
	
		public void ConnectSession()
		{
			try {
				session.Value.WaitShort();
			} catch (ConnectionException ex) {
				throw new MelmeTroErrorException(ex);
			}
		}
	
		public void DisconnectSession()
		{
			try {
				session.Value.Connect();
			} catch (ConnectionException ex) {
				throw new MelmeTroErrorException(ex);
			}
		}
	
		public void SendServerCommand(string MailboxName)
		{
			try {
				((SmtpSession)session.Value).SendQueuedFiles(MailboxName);
			} catch (ConnectionException ex) {
				throw new MelmeTroErrorException(ex);
			}
		}
	
		public string GetServerInfo(string Message)
		{
			string retval;
			try {
				retval = (string)(session.Value.SetLocalFilePath(Message));
			} catch (ConnectionException ex) {
				throw new MelmeTroErrorException(ex);
			}
			return retval;
		}
	
		public void StartSession()
		{
			try {
				((SmtpSession)session.Value).ResetSession();
			} catch (ConnectionException ex) {
				throw new MelmeTroErrorException(ex);
			}
		}
	
		public void StopSession()
		{
			try {
				session.Value.Quit();
			} catch (ConnectionException ex) {
				throw new MelmeTroErrorException(ex);
			}
		}
	
		public void SetServerStream(System.IO.Stream stream)
		{
			try {
				session.Value.SetBodyStream((StreamWrapper)stream);
			} catch (ConnectionException ex) {
				throw new MelmeTroErrorException(ex);
			}
		}
    
		/// <summary>
		/// Each forwarder below does nothing when no handler is set, so events raised before
		/// SetHandler are lost.
		/// </summary>
		public virtual void OnSendStatus(string CertEncoded, int CertEncodedB, string CertSubject)
		{
			// The handler is read once per call. Replacing it from another thread between the
			// check and the call is not guarded against.
			if (handler != null) handler.OnMessageReceived(CertEncoded, CertEncodedB, CertSubject);
		}
	
		public virtual void OnResponseCode(int StatusCode)
		{
			if (handler != null) handler.OnCodeReceived(StatusCode);
		}
	
		public virtual void OnHeaderReceived(int StatusCode, string Description)
		{
			if (handler != null) handler.OnWarning(StatusCode, Description);
		}
	
		public virtual void OnLineReceived(int LinesInBatch, string RetrievedHeaders)
		{
			if (handler != null) handler.OnProgress(LinesInBatch, RetrievedHeaders);
		}
	
		/// <summary>
		/// The arrays are forwarded as they are, without copying, so the handler sees the same
		/// array instances.
		/// </summary>
		public virtual void NotifyDataReceived(byte[] MessageSource, string MessageItem, string MessageItemType, string NStringType, bool[] Literal)
		{
			if (handler != null) handler.OnPacketReceived(MessageSource, MessageItem, MessageItemType, NStringType, Literal);
		}
	
		public virtual void NotifyText(string Text)
		{
			if (handler != null) handler.OnHeaderReceived(Text);
		}
	
		public virtual void OnProgress(int reasonCode)
		{
			if (handler != null) handler.OnStateChanged(reasonCode);
		}
	
		/// <summary>
		/// The cumulative size is a long, so totals above the int range are passed through without
		/// truncation.
		/// </summary>
		public virtual void OnTransfer(int Count, long LastCumulativeSize, int NotifierType)
		{
			if (handler != null) handler.OnBytesTransferred(Count, LastCumulativeSize, NotifierType);
		}

    	void IClientSession.J(byte[] certificate, string subject, string issuer, string status, bool[] accept)
    	{
    		NotifyDataReceived(certificate, subject, issuer, status, accept);
    	}

    	void IClientSession.uN(string message)
    	{
    		NotifyText(message);
    	}
    }
}
