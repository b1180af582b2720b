namespace QuadeRix
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.IO;

	/// <summary>
	/// Wraps one SshSession2 held in session.A and forwards settings, certificate loading and file
	/// operations to it. Every setter and action converts a ConnectionException into a
	/// BusConnectException. Getters pass exceptions through unchanged.
	/// </summary>
	internal class SftpConnection : IParameterSink, IBaseSink, IDisposable
	{
		/// <summary>
		/// The Auth* codes 0 to 6 match GetAuthMethodName, SetAuthMethodName and
		/// LookupTables.LookupTable205. Change all four together.
		/// </summary>
		public const int AuthNone = 0;
		
		public const int AuthMultiFactor = 1;
		
		public const int AuthPassword = 2;
		
		public const int AuthPublicKey = 3;
		
		public const int AuthKeyboardInteractive = 4;
		
		public const int AuthGssapiWithMic = 5;
		
		public const int AuthCustom = 6;
		
		/// <summary>
		/// Holds the session (A) and the event listener (x). Every member except Dispose and
		/// SetHandler dereferences A, so they can only be used before Dispose.
		/// </summary>
		private MonthNameProvider.SessionOptions session;
		
		public SftpConnection()
			: this((IStreamTransferLog)null)
		{
		}
		
		
		public SftpConnection(IStreamTransferLog listener)
		{
			session = new MonthNameProvider.SessionOptions();
			
			SshClientSession none = null;
			session.A = (object)none as SshSession2;
			
			object noListener = null;
			session.x = noListener as IStreamTransferLog;
			
			object target = listener;
			// This second assignment is the one that counts, so x ends up as the supplied listener
			// or null.
			session.x = target as IStreamTransferLog;
			
			try
			{
				SftpConnection self = this;
				
				// The wrapper is passed twice, as both sinks (IParameterSink and IBaseSink), so
				// the session reports back to this object.
				SshClientSession client = new SshSession2(this, this);
				
				self.session.A = (SshSession2)(object)client;
				
				session.A.SetLocalFile("");
				
				session.A.SetLocalPort(0);
				
				session.A.SetOverwrite(false);
				
				session.A.StringToString("");
				
				session.A.SetRemotePath("");
				
				// Sets the default auth mode to 2, which is the same value as AuthPassword.
				session.A.SetAuthMode(2);
				
				((SshTransport)session.A).SetCompressionList("none,zlib");
				
				((SshTransport)session.A).SetCulture("aes256-ctr,aes192-ctr,aes128-ctr,aes256-cbc,aes192-cbc,aes128-cbc,3des-ctr,3des-cbc,blowfish-cbc,arcfour256,arcfour128,arcfour,cast128-cbc,aes256-gcm@openssh.com,aes128-gcm@openssh.com");
				
				session.A.b("");
				
				session.A.SetResponseText("");
				
				((SshTransport)session.A).SetIntSetting(22);
				
				session.A.SetCulture("");
				
				// The remaining calls set the defaults. If one of them throws a
				// ConnectionException, the catch below discards it and the object is still built.
				// Only the defaults applied before the failure take effect.
				session.A.SetStartByte(0L);
				
				session.A.SetTimeout(60);
			}
			catch (ConnectionException)
			{
			}
		}
		
		
		public void Dispose()
		{
			// After the first call A is null, so calling Dispose again is a no-op.
			bool noClient = session.A == null;
			
			if (noClient != true)
			{
				session.A.Dispose();
				
				SftpConnection self = this;
				
				object empty = null;
				
				// Clearing A lets a second Dispose find nothing to release. Other members would
				// then throw NullReferenceException.
				self.session.A = empty as SshSession2;
			}
		}
		
		
		/// <summary>
		/// Replaces the listener for all later events. Passing null turns event forwarding off.
		/// </summary>
		public void SetHandler(IStreamTransferLog value)
		{
			SftpConnection self = this;
			
			object target = value;
			
			self.session.x = (IStreamTransferLog)target;
		}
		
		
		public bool IsConnected()
		{
			bool retval_ = session.A.IsSessionConnected();
			return retval_;
		}
		
		
		public void SetBooleanOption(bool value)
		{
			try
			{
				session.A.OpenConnection(value);
			}
			catch (ConnectionException exception1)
			{
				object exception = exception1;
				// This is the pattern used by every setter and action. Only ConnectionException is
				// wrapped. Other exception types reach the caller unchanged.
				throw new BusConnectException((ConnectionException)exception);
			}
		}
		
		
		/// <summary>
		/// This is the number of entries in the session's attachment list. It gives the valid index
		/// range 0 to count-1 for the Get*Item methods below.
		/// </summary>
		public int GetItemCount()
		{
			int retval_ = Pop3Connection.CountItems<System.Collections.ArrayList>(session.A.GetAttachments(), 926, 'ϒ');
			
			return retval_;
		}
		
		
		/// <summary>
		/// index selects an entry of the same attachment list that GetItemCount counts. Each entry
		/// is cast to TransferRecord.
		/// </summary>
		public string GetStringItem(int index)
		{
			System.IConvertible retval_ = ((TransferRecord)ListItemGetter.x<System.Collections.ArrayList>(session.A.GetAttachments(), index, 'ɷ', 582)).GetLabel();
			return (string)(object)retval_;
		}
		
		
		public string GetStringValue(int index)
		{
			System.IEquatable<string> retval_ = ((TransferRecord)ListItemGetter.x<System.Collections.ArrayList>(session.A.GetAttachments(), index, 'ϔ', 997)).GetOsMajorVersion();
			// The "as" conversion gives null when the value is not a string, where a direct cast
			// would throw.
			return (object)retval_ as string;
		}
		
		
		public long GetLongItem(int index)
		{
			long retval_ = ((TransferRecord)ListItemGetter.x<System.Collections.ArrayList>(session.A.GetAttachments(), index, 'ý', 204)).GetSize();
			return retval_;
		}
		
		
		public string GetTextItem(int index)
		{
			System.IConvertible retval_ = ((TransferRecord)ListItemGetter.x<System.Collections.ArrayList>(session.A.GetAttachments(), index, '¶', 135)).GetNote();
			return (object)retval_ as string;
		}
		
		
		public bool GetBoolItem(int index)
		{
			bool retval_ = ((TransferRecord)ListItemGetter.x<System.Collections.ArrayList>(session.A.GetAttachments(), index, 'Ƅ', 437)).GetIsActive();
			return retval_;
		}
		
		
		public long GetLongField()
		{
			long retval_ = session.A.GetFileAttributes().GetAccessed();
			return retval_;
		}
		
		
		public void SetLongField(long value)
		{
			try
			{
				session.A.GetFileAttributes().SetAccessed(value);
			}
			catch (ConnectionException exception1)
			{
				object exception = exception1;
				throw new BusConnectException((ConnectionException)exception);
			}
		}
		
		
		public int GetIntField()
		{
			int retval_ = session.A.GetFileAttributes().GetAccessNanos();
			return retval_;
		}
		
		
		public void SetIntField(int value)
		{
			try
			{
				session.A.GetFileAttributes().SetAccessNanos(value);
			}
			catch (ConnectionException exception1)
			{
				object exception = exception1;
				throw new BusConnectException((ConnectionException)exception);
			}
		}
		
		
		public string GetEnumerableText()
		{
			System.Collections.IEnumerable retval_ = session.A.GetFileAttributes().GetAcl();
			return (object)retval_ as string;
		}
		
		
		public void SetTextField(string value)
		{
			try
			{
				session.A.GetFileAttributes().SetAcl(value);
			}
			catch (ConnectionException exception1)
			{
				object exception = exception1;
				throw new BusConnectException(exception as ConnectionException);
			}
		}
		
		
		public long GetLongProperty()
		{
			long retval_ = session.A.GetFileAttributes().GetAllocationSize();
			return retval_;
		}
		
		
		public int GetIntProperty()
		{
			int retval_ = session.A.GetFileAttributes().GetAttributeBits();
			return retval_;
		}
		
		
		public int GetStatusCode()
		{
			int retval_ = session.A.GetFileAttributes().GetAttributeBitsValid();
			return retval_;
		}
		
		
		public long GetLongStatus()
		{
			long retval_ = session.A.GetFileAttributes().GetCreated();
			return retval_;
		}
		
		
		public void SetLongStatus(long value)
		{
			try
			{
				session.A.GetFileAttributes().SetCreated(value);
			}
			catch (ConnectionException exception1)
			{
				object exception = exception1;
				throw new BusConnectException(exception as ConnectionException);
			}
		}
		
		
		public int GetModeValue()
		{
			int retval_ = session.A.GetFileAttributes().GetCreatedNanos();
			return retval_;
		}
		
		
		public void SetModeValue(int value)
		{
			try
			{
				session.A.GetFileAttributes().SetCreatedNanos(value);
			}
			catch (ConnectionException exception1)
			{
				object exception = exception1;
				throw new BusConnectException((ConnectionException)exception);
			}
		}
		
		
		public int GetFileTypeCode()
		{
			int retval_ = session.A.GetFileAttributes().GetFileType();
			return retval_;
		}
		
		
		/// <summary>
		/// Converts the numeric file type code (1 to 9) to its name. There is no name for 0. Any
		/// other code throws, and the error is wrapped as BusConnectException.
		/// </summary>
		public string GetFileTypeName()
		{
			int code;
			System.IEquatable<string> name;
			try
			{
				code = GetFileTypeCode();
				switch (code)
				{
					case 1: name = "REGULAR";
					break;
					
					case 2: name = "DIRECTORY";
					break;
					
					case 3: name = "SYM_LINK";
					break;
					
					case 4: name = "SPECIAL";
					break;
					
					case 5: name = "UNKNOWN";
					break;
					
					case 6: name = "SOCKET";
					break;
					
					case 7: name = "CHAR_DEVICE";
					break;
					
					case 8: name = "BLOCK_DEVICE";
					break;
					
					case 9: name = "FIFO";
					break;
					
					default:
					// This is thrown inside the try, so callers only ever see it as a
					// BusConnectException.
					throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", (object)code, "' is invalid.", 223, 191));
				}
			}
			catch (ConnectionException exception1)
			{
				object exception = exception1;
				throw new BusConnectException(exception as ConnectionException);
			}
			
			return (string)(object)name;
		}
		
		
		public int GetFlagValue()
		{
			int retval_ = session.A.GetFileAttributes().GetFlags();
			return retval_;
		}
		
		
		public void SetFlagValue(int value)
		{
			try
			{
				session.A.GetFileAttributes().SetFlags(value);
			}
			catch (ConnectionException exception1)
			{
				object exception = exception1;
				throw new BusConnectException(exception as ConnectionException);
			}
		}
		
		
		public string GetCharText()
		{
			System.Collections.Generic.IEnumerable<char> retval_ = session.A.GetFileAttributes().GetGroup();
			return (object)retval_ as string;
		}
		
		
		public void SetCharText(string value)
		{
			try
			{
				session.A.GetFileAttributes().SetGroup(value);
			}
			catch (ConnectionException exception1)
			{
				object exception = exception1;
				throw new BusConnectException(exception as ConnectionException);
			}
		}
		
		
		public bool IsReadyFlag()
		{
			bool retval_ = session.A.GetFileAttributes().IsDirectory();
			return retval_;
		}
		
		
		public int GetOptionCode()
		{
			int retval_ = session.A.GetFileAttributes().GetLinkCount();
			return retval_;
		}
		
		
		public string GetPathText()
		{
			System.IEquatable<string> retval_ = session.A.GetFileAttributes().GetMimeType();
			return (string)(object)retval_;
		}
		
		
		public void SetPathText(string value)
		{
			try
			{
				session.A.GetFileAttributes().SetMimeType(value);
			}
			catch (ConnectionException exception1)
			{
				object exception = exception1;
				throw new BusConnectException((ConnectionException)exception);
			}
		}
		
		
		public long GetTimestamp()
		{
			long retval_ = session.A.GetFileAttributes().GetModified();
			return retval_;
		}
		
		
		public void SetTimestamp(long value)
		{
			try
			{
				session.A.GetFileAttributes().SetModified(value);
			}
			catch (ConnectionException exception1)
			{
				object exception = exception1;
				throw new BusConnectException((ConnectionException)exception);
			}
		}
		
		
		public int GetPortNumber()
		{
			int retval_ = session.A.GetFileAttributes().GetModifiedNanos();
			return retval_;
		}
		
		
		public void SetPortNumber(int value)
		{
			try
			{
				session.A.GetFileAttributes().SetModifiedNanos(value);
			}
			catch (ConnectionException exception1)
			{
				object exception = exception1;
				throw new BusConnectException((ConnectionException)exception);
			}
		}
		
		
		public string GetHostText()
		{
			System.Collections.IEnumerable retval_ = session.A.GetFileAttributes().GetOwner();
			return (object)retval_ as string;
		}
		
		
		public void SetHostText(string value)
		{
			try
			{
				session.A.GetFileAttributes().SetOwner(value);
			}
			catch (ConnectionException exception1)
			{
				object exception = exception1;
				throw new BusConnectException(exception as ConnectionException);
			}
		}
		
		
		public int GetWindowSize()
		{
			int retval_ = session.A.GetFileAttributes().GetPermissions();
			return retval_;
		}
		
		
		public void SetWindowSize(int value)
		{
			try
			{
				session.A.GetFileAttributes().SetPermissions(value);
			}
			catch (ConnectionException exception1)
			{
				object exception = exception1;
				throw new BusConnectException(exception as ConnectionException);
			}
		}
		
		
		public long GetMaxPacket()
		{
			long retval_ = session.A.GetFileAttributes().GetSize();
			return retval_;
		}
		
		
		public int GetRetryCount()
		{
			int retval_ = session.A.GetFileAttributes().GetTextHint();
			return retval_;
		}
		
		
		public string GetBannerText()
		{
			object retval_ = session.A.GetFileAttributes().GetUntranslatedName();
			return retval_ as string;
		}
		
		
		public bool IsLoggedIn()
		{
			bool retval_ = session.A.FileExists();
			return retval_;
		}
		
		
		public void CancelOperation()
		{
			try
			{
				// Each call passes a new FirewallSettings instance.
				session.A.ChangeFirewall(new FirewallSettings());
			}
			catch (ConnectionException exception1)
			{
				object exception = exception1;
				throw new BusConnectException(exception as ConnectionException);
			}
		}
		
		
		public bool GetCompressionFlag()
		{
			bool retval_ = session.A.GetFirewallConfig().GetFrameworkLabel();
			return retval_;
		}
		
		
		public void SetCompressionFlag(bool value)
		{
			try
			{
				session.A.GetFirewallConfig().SetAutoDetect(value);
			}
			catch (ConnectionException exception1)
			{
				object exception = exception1;
				throw new BusConnectException(exception as ConnectionException);
			}
		}
		
		
		/// <summary>
		/// Valid codes are 0 to 3, matching the names in GetProxyTypeName and SetProxyTypeName.
		/// </summary>
		public int GetProxyTypeCode()
		{
			int retval_ = session.A.GetFirewallConfig().GetFirewallType();
			return retval_;
		}
		
		
		public string GetProxyTypeName()
		{
			int code;
			System.IConvertible name;
			try
			{
				code = GetProxyTypeCode();
				switch (code)
				{
					case 0: name = "NONE";
					break;
					
					case 1: name = "TUNNEL";
					break;
					
					case 2: name = "SOCKS4";
					break;
					
					case 3: name = "SOCKS5";
					break;
					
					default:
					throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", (object)code, "' is invalid.", 248, 152));
				}
			}
			catch (ConnectionException exception1)
			{
				object exception = exception1;
				throw new BusConnectException(exception as ConnectionException);
			}
			
			return (string)(object)name;
		}
		
		
		public void SetProxyTypeCode(int value)
		{
			try
			{
				session.A.GetFirewallConfig().SetFirewallType(value);
			}
			catch (ConnectionException exception1)
			{
				object exception = exception1;
				throw new BusConnectException(exception as ConnectionException);
			}
		}
		
		
		/// <summary>
		/// Accepts NONE, TUNNEL, SOCKS4 or SOCKS5 after trimming and maps them to codes 0 to 3. A
		/// null, untrimmable or unknown value throws, and the error is wrapped as
		/// BusConnectException.
		/// </summary>
		public void SetProxyTypeName(string value)
		{
			object error;
			try
			{
				bool hasValue = !(value == null);
				if (hasValue != true)
				{
					// A null value is rejected before trimming so that TrimText never receives
					// null.
					throw new ConnectionException("The Enum string value can't be null.");
				}
				
				string trimmed = (string)(object)EnumParser.TrimText<string>(value, 236, 229);
				if (trimmed != null)
				{
					if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(trimmed, "NONE", 'ɭ', 'ɐ'))
					{
						this.SetProxyTypeCode(0);
					}
					else if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(trimmed, "TUNNEL", 'Ĺ', 'Ą'))
					{
						this.SetProxyTypeCode(1);
					}
					else if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(trimmed, "SOCKS4", 'L', 'q'))
					{
						this.SetProxyTypeCode(2);
					}
					else if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(trimmed, "SOCKS5", 'œ', 'Ů'))
					{
						this.SetProxyTypeCode(3);
					}
					else
					{
						// The message quotes the caller's untrimmed value.
						throw new ConnectionException("The Enum string value '" + value + "' is invalid.");
					}
					
				}
				else
				{
					throw new ConnectionException("The Enum string value '" + value + "' is invalid.");
				}
				
			}
			catch (ConnectionException exception1)
			{
				error = exception1;
				throw new BusConnectException((ConnectionException)error);
			}
			
		}
		
		
		public string GetProxyHost()
		{
			System.IConvertible retval_ = session.A.GetFirewallConfig().GetHost();
			return (string)(object)retval_;
		}
		
		
		public void SetProxyHost(string value)
		{
			try
			{
				session.A.GetFirewallConfig().SetHost(value);
			}
			catch (ConnectionException exception1)
			{
				object exception = exception1;
				throw new BusConnectException((ConnectionException)exception);
			}
		}
		
		
		/// <summary>
		/// This getter reads GetFirewallConfig().GetPassword, and SetProxyUser writes SetPassword. The proxy
		/// password accessors use GetUser and SetUser.
		/// </summary>
		public string GetProxyUser()
		{
			System.Collections.IEnumerable retval_ = session.A.GetFirewallConfig().GetPassword();
			return (string)(object)retval_;
		}
		
		
		public void SetProxyUser(string value)
		{
			try
			{
				session.A.GetFirewallConfig().SetPassword(value);
			}
			catch (ConnectionException exception1)
			{
				object exception = exception1;
				throw new BusConnectException(exception as ConnectionException);
			}
		}
		
		
		public int GetProxyPort()
		{
			int retval_ = session.A.GetFirewallConfig().GetPort();
			return retval_;
		}
		
		
		public void SetProxyPort(int value)
		{
			try
			{
				session.A.GetFirewallConfig().SetPort(value);
			}
			catch (ConnectionException exception1)
			{
				object exception = exception1;
				throw new BusConnectException((ConnectionException)exception);
			}
		}
		
		
		public string GetProxyPassword()
		{
			System.IConvertible retval_ = session.A.GetFirewallConfig().GetUser();
			return (object)retval_ as string;
		}
		
		
		public void SetProxyPassword(string value)
		{
			try
			{
				session.A.GetFirewallConfig().SetUser(value);
			}
			catch (ConnectionException exception1)
			{
				object exception = exception1;
				throw new BusConnectException((ConnectionException)exception);
			}
		}
		
		
		public bool IsAgentEnabled()
		{
			bool retval_ = session.A.IsIdle();
			return retval_;
		}
		
		
		public string GetAgentText()
		{
			System.Collections.IEnumerable retval_ = session.A.GetChannels();
			return (string)(object)retval_;
		}
		
		
		public void SetAgentText(string value)
		{
			try
			{
				session.A.SetLocalFile(value);
			}
			catch (ConnectionException exception1)
			{
				object exception = exception1;
				throw new BusConnectException((ConnectionException)exception);
			}
		}
		
		
		public string GetKeyText()
		{
			System.IEquatable<string> retval_ = session.A.GetLocalHost();
			return (object)retval_ as string;
		}
		
		
		public void SetKeyText(string value)
		{
			try
			{
				session.A.SetLocalHost(value);
			}
			catch (ConnectionException exception1)
			{
				object exception = exception1;
				throw new BusConnectException((ConnectionException)exception);
			}
		}
		
		
		public int GetKeyCount()
		{
			int retval_ = session.A.GetLocalPort();
			return retval_;
		}
		
		
		public void SetKeyCount(int value)
		{
			try
			{
				session.A.SetLocalPort(value);
			}
			catch (ConnectionException exception1)
			{
				object exception = exception1;
				throw new BusConnectException(exception as ConnectionException);
			}
		}
		
		
		public bool IsKeyEnabled()
		{
			bool retval_ = session.A.GetOverwrite();
			return retval_;
		}
		
		
		public void SetKeyEnabled(bool value)
		{
			try
			{
				session.A.SetOverwrite(value);
			}
			catch (ConnectionException exception1)
			{
				object exception = exception1;
				throw new BusConnectException((ConnectionException)exception);
			}
		}
		
		
		public string GetKeyName()
		{
			object retval_ = session.A.GetRemoteFile();
			return retval_ as string;
		}
		
		
		public void SetKeyName(string value)
		{
			try
			{
				session.A.StringToString(value);
			}
			catch (ConnectionException exception1)
			{
				object exception = exception1;
				throw new BusConnectException((ConnectionException)exception);
			}
		}
		
		
		public string GetKeyData()
		{
			System.Collections.Generic.IEnumerable<char> retval_ = session.A.GetRemotePath();
			return (object)retval_ as string;
		}
		
		
		public void SetKeyData(string value)
		{
			try
			{
				session.A.SetRemotePath(value);
			}
			catch (ConnectionException exception1)
			{
				object exception = exception1;
				throw new BusConnectException((ConnectionException)exception);
			}
		}
		
		
		/// <summary>
		/// Replaces the certificate set through SetHostKey2 with an empty CertificateRecord.
		/// </summary>
		public void ResetAuth()
		{
			try
			{
				session.A.SetHostKey2(new CertificateRecord());
			}
			catch (ConnectionException exception1)
			{
				object exception = exception1;
				throw new BusConnectException((ConnectionException)exception);
			}
		}
		
		
		public void SetAuthText(string value)
		{
			try
			{
				session.A.SetHostKey2(new CertificateRecord(value));
			}
			catch (ConnectionException exception1)
			{
				object exception = exception1;
				throw new BusConnectException(exception as ConnectionException);
			}
		}
		
		
		public void SetAuthBytes(byte[] value)
		{
			try
			{
				// A null array is passed on as null. Otherwise the array goes through
				// SinkBase.CloneObject before the session receives it.
				session.A.SetHostKey2(new CertificateRecord(value != null ? (byte[])SinkBase.CloneObject<System.Array>(value, 763, '˶') : null));
			}
			catch (ConnectionException exception1)
			{
				object exception = exception1;
				throw new BusConnectException(exception as ConnectionException);
			}
		}
		
		
		/// <summary>
		/// storeType is one of the store codes 0 to 17 listed in GetKeyFormatName. The meaning of
		/// store and subject depends on that type.
		/// </summary>
		public void AddCredential(int storeType, string store, string password, string subject)
		{
			try
			{
				session.A.SetHostKey2(new CertificateRecord(storeType, store, password, subject));
			}
			catch (ConnectionException exception1)
			{
				object exception = exception1;
				throw new BusConnectException((ConnectionException)exception);
			}
		}
		
		
		public void AddCredentialBytes(int storeType, string store, string password, byte[] subject)
		{
			try
			{
				session.A.SetHostKey2(new CertificateRecord(storeType, store, password, subject != null ? (byte[])SinkBase.CloneObject<System.Array>(subject, 178, '¿') : null));
			}
			catch (ConnectionException exception1)
			{
				object exception = exception1;
				throw new BusConnectException((ConnectionException)exception);
			}
		}
		
		
		public void AddKeyCredential(int storeType, byte[] store, string password, string subject)
		{
			try
			{
				session.A.SetHostKey2(new CertificateRecord(storeType, store != null ? (byte[])SinkBase.CloneObject<System.Array>(store, 971, 'φ') : null, password, subject));
			}
			catch (ConnectionException exception1)
			{
				object exception = exception1;
				throw new BusConnectException(exception as ConnectionException);
			}
		}
		
		
		public void AddKeyPairCredential(int storeType, byte[] store, string password, byte[] subject)
		{
			try
			{
				session.A.SetHostKey2(new CertificateRecord(storeType, store != null ? (byte[])SinkBase.CloneObject<System.Array>(store, 418, 'Ư') : null, password, subject != null ? (byte[])SinkBase.CloneObject<System.Array>(subject, 170, '§') : null));
			}
			catch (ConnectionException exception1)
			{
				object exception = exception1;
				throw new BusConnectException(exception as ConnectionException);
			}
		}
		
		
		public string GetSigningKeyText()
		{
			System.IEquatable<string> retval_ = session.A.GetSigningCertificate().GetValidFromText();
			return (string)(object)retval_;
		}
		
		
		public byte[] GetSigningKeyBytes()
		{
			System.Array retval_ = session.A.GetSigningCertificate().GetExportData();
			return (object)retval_ as byte[];
		}
		
		
		public void SetSigningKeyBytes(byte[] value)
		{
			try
			{
				session.A.GetSigningCertificate().LoadFromData(value != null ? (byte[])SinkBase.CloneObject<System.Array>(value, 14, '\u0003') : null);
			}
			catch (ConnectionException exception1)
			{
				object exception = exception1;
				throw new BusConnectException((ConnectionException)exception);
			}
		}
		
		
		/// <summary>
		/// Only the size bytes starting at index are loaded, for example index 4 and size 10 load
		/// bytes 4 to 13.
		/// </summary>
		public void WriteBuffer(byte[] value, int index, int size)
		{
			try
			{
				session.A.GetSigningCertificate().LoadFromData(EncodingHelper.SliceBytes(value, index, size));
			}
			catch (ConnectionException exception1)
			{
				object exception = exception1;
				throw new BusConnectException((ConnectionException)exception);
			}
			
		}
		
		
		public void WriteText(string value)
		{
			try
			{
				// The text is turned into bytes by EncodingHelper.EncodeDefault before loading.
				session.A.GetSigningCertificate().LoadFromData(EncodingHelper.EncodeDefault(value));
			}
			catch (ConnectionException exception1)
			{
				object exception = exception1;
				throw new BusConnectException(exception as ConnectionException);
			}
		}
		
		
		public string GetRemoteName()
		{
			object retval_ = session.A.GetSigningCertificate().GetValidToText();
			return (string)retval_;
		}
		
		
		public string GetRemoteNameText()
		{
			System.Collections.IEnumerable retval_ = session.A.GetSigningCertificate().GetEnhancedKeyUsage();
			return (object)retval_ as string;
		}
		
		
		public void SetRemoteName(string value)
		{
			try
			{
				session.A.GetSigningCertificate().SetEnhancedKeyUsage(value);
			}
			catch (ConnectionException exception1)
			{
				object exception = exception1;
				throw new BusConnectException(exception as ConnectionException);
			}
		}
		
		
		public string GetRemoteMode()
		{
			object retval_ = session.A.GetSigningCertificate().GetSshPublicKey();
			return retval_ as string;
		}
		
		
		public string GetRemoteFingerprint()
		{
			System.IEquatable<string> retval_ = session.A.GetSigningCertificate().GetSerialNumber();
			return (string)(object)retval_;
		}
		
		
		public string GetRemoteChars()
		{
			System.Collections.Generic.IEnumerable<char> retval_ = session.A.GetSigningCertificate().GetTextData();
			return (string)(object)retval_;
		}
		
		
		public bool IsRemoteFlag()
		{
			bool retval_ = session.A.GetSigningCertificate().HasPrivateKey();
			return retval_;
		}
		
		
		public string GetRemoteOwner()
		{
			object retval_ = session.A.GetSigningCertificate().GetKeyContainer();
			return (string)retval_;
		}
		
		
		public string GetRemoteGroup()
		{
			object retval_ = session.A.GetSigningCertificate().GetCharData();
			return (string)retval_;
		}
		
		
		public string GetRemoteLink()
		{
			object retval_ = session.A.GetSigningCertificate().GetKeyAlgorithmName();
			return retval_ as string;
		}
		
		
		public void SetRemoteLink(string value)
		{
			try
			{
				session.A.GetSigningCertificate().SetKeyAlgorithm(value);
			}
			catch (ConnectionException exception1)
			{
				object exception = exception1;
				throw new BusConnectException(exception as ConnectionException);
			}
		}
		
		
		public int GetRemoteSize()
		{
			int retval_ = session.A.GetSigningCertificate().GetVersion();
			return retval_;
		}
		
		
		public string GetRemoteTime()
		{
			object retval_ = session.A.GetSigningCertificate().GetFriendlyName();
			return (string)retval_;
		}
		
		
		public string GetRemoteAttr()
		{
			System.IEquatable<string> retval_ = session.A.GetSigningCertificate().GetSubjectSummary();
			return (object)retval_ as string;
		}
		
		
		public byte[] GetRemoteBytes()
		{
			System.Array retval_ = session.A.GetSigningCertificate().GetStoreBytes();
			return (object)retval_ as byte[];
		}
		
		
		public void SetRemoteBytes(byte[] value)
		{
			try
			{
				session.A.GetSigningCertificate().SetStoreData(value != null ? (byte[])SinkBase.CloneObject<System.Array>(value, 5, '\u0008') : null);
			}
			catch (ConnectionException exception1)
			{
				object exception = exception1;
				throw new BusConnectException(exception as ConnectionException);
			}
		}
		
		
		public void WriteRemoteBuffer(byte[] value, int index, int size)
		{
			try
			{
				session.A.GetSigningCertificate().SetStoreData(EncodingHelper.SliceBytes(value, index, size));
			}
			catch (ConnectionException exception1)
			{
				object exception = exception1;
				throw new BusConnectException((ConnectionException)exception);
			}
		}
		
		
		public void WriteRemoteText(string value)
		{
			try
			{
				session.A.GetSigningCertificate().SetStoreData(EncodingHelper.EncodeDefault(value));
			}
			catch (ConnectionException exception1)
			{
				object exception = exception1;
				throw new BusConnectException((ConnectionException)exception);
			}
		}
		
		
		public string GetRemoteKind()
		{
			System.IConvertible retval_ = session.A.GetSigningCertificate().GetDotNetLabelText();
			return (object)retval_ as string;
		}
		
		
		public void SetRemoteKind(string value)
		{
			try
			{
				session.A.GetSigningCertificate().SetStorePath(value);
			}
			catch (ConnectionException exception1)
			{
				object exception = exception1;
				throw new BusConnectException((ConnectionException)exception);
			}
		}
		
		
		public int GetKeyFormatCode()
		{
			int retval_ = session.A.GetSigningCertificate().GetStoreType();
			return retval_;
		}
		
		
		/// <summary>
		/// Converts the store type code 0 to 17 to its name. Any other code throws, and the error
		/// is wrapped as BusConnectException.
		/// </summary>
		public string GetKeyFormatName()
		{
			int code;
			System.IConvertible name;
			try
			{
				code = GetKeyFormatCode();
				switch (code)
				{
					case 0: name = "USER";
					break;
					
					case 1: name = "MACHINE";
					break;
					
					case 2: name = "PFXFILE";
					break;
					
					case 3: name = "PFXBLOB";
					break;
					
					case 4: name = "JKSFILE";
					break;
					
					case 5: name = "JKSBLOB";
					break;
					
					case 6: name = "PEMKEY_FILE";
					break;
					
					case 7: name = "PEMKEY_BLOB";
					break;
					
					case 8: name = "PUBLIC_KEY_FILE";
					break;
					
					case 9: name = "PUBLIC_KEY_BLOB";
					break;
					
					case 10: name = "SSHPUBLIC_KEY_BLOB";
					break;
					
					case 11: name = "P7BFILE";
					break;
					
					case 12: name = "P7BBLOB";
					break;
					
					case 13: name = "SSHPUBLIC_KEY_FILE";
					break;
					
					case 14: name = "PPKFILE";
					break;
					
					case 15: name = "PPKBLOB";
					break;
					
					case 16: name = "XMLFILE";
					break;
					
					case 17: name = "XMLBLOB";
					break;
					
					default:
					throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", (object)code, "' is invalid.", 90, 58));
				}
			}
			catch (ConnectionException exception1)
			{
				object exception = exception1;
				throw new BusConnectException((ConnectionException)exception);
			}
			return (string)(object)name;
		}
		
		
		public void SetKeyFormatCode(int value)
		{
			try
			{
				session.A.GetSigningCertificate().SetStoreType(value);
			}
			catch (ConnectionException exception1)
			{
				object exception = exception1;
				throw new BusConnectException(exception as ConnectionException);
			}
		}
		
		
		public void SetKeyFormatName(string value)
		{
			object error;
			try
			{
				bool hasValue = !(value == null);
				if (hasValue != true)
				{
					throw new ConnectionException("The Enum string value can't be null.");
				}
				
				string trimmed = (string)(object)EnumParser.TrimText<string>(value, 968, 961);
				if (trimmed != null)
				{
					// The table is built on first use and kept in a shared static, so later calls
					// reuse it. Lookup uses the Dictionary default string comparer, which is
					// ordinal and case-sensitive.
					if (LookupTables.LookupTable204 == null)
					{
						System.Collections.Generic.Dictionary<string, int> dictionary = new System.Collections.Generic.Dictionary<string, int>(18);
						dictionary.Add("USER", 0);
						dictionary.Add("MACHINE", 1);
						dictionary.Add("PFXFILE", 2);
						dictionary.Add("PFXBLOB", 3);
						dictionary.Add("JKSFILE", 4);
						dictionary.Add("JKSBLOB", 5);
						dictionary.Add("PEMKEY_FILE", 6);
						dictionary.Add("PEMKEY_BLOB", 7);
						dictionary.Add("PUBLIC_KEY_FILE", 8);
						dictionary.Add("PUBLIC_KEY_BLOB", 9);
						dictionary.Add("SSHPUBLIC_KEY_BLOB", 10);
						dictionary.Add("P7BFILE", 11);
						dictionary.Add("P7BBLOB", 12);
						dictionary.Add("SSHPUBLIC_KEY_FILE", 13);
						dictionary.Add("PPKFILE", 14);
						dictionary.Add("PPKBLOB", 15);
						dictionary.Add("XMLFILE", 16);
						dictionary.Add("XMLBLOB", 17);
						LookupTables.LookupTable204 = dictionary;
					}
					
					int num;

					if (LookupTables.LookupTable204.TryGetValue(trimmed, out num))
					{
						// Each table value needs a matching case here. A value without a case
						// falls through to the "invalid" throw below.
						switch (num)
						{
							case 0:
							this.SetKeyFormatCode(0);
							return;
							
							case 1:
							this.SetKeyFormatCode(1);
							return;
							
							case 2:
							this.SetKeyFormatCode(2);
							return;
							
							case 3:
							this.SetKeyFormatCode(3);
							return;
							
							case 4:
							this.SetKeyFormatCode(4);
							return;
							
							case 5:
							this.SetKeyFormatCode(5);
							return;
							
							case 6:
							this.SetKeyFormatCode(6);
							return;
							
							case 7:
							this.SetKeyFormatCode(7);
							return;
							
							case 8:
							this.SetKeyFormatCode(8);
							return;
							
							case 9:
							this.SetKeyFormatCode(9);
							return;
							
							case 10:
							this.SetKeyFormatCode(10);
							return;
							
							case 11:
							this.SetKeyFormatCode(11);
							return;
							
							case 12:
							this.SetKeyFormatCode(12);
							return;
							
							case 13:
							this.SetKeyFormatCode(13);
							return;
							
							case 14:
							this.SetKeyFormatCode(14);
							return;
							
							case 15:
							this.SetKeyFormatCode(15);
							return;
							
							case 16:
							this.SetKeyFormatCode(16);
							return;
							
							case 17:
							this.SetKeyFormatCode(17);
							return;
						}
					}
					
				}
				
				// This line is reached when the trimmed value is null or not in the table.
				throw new ConnectionException(TransferPump.FormatMessage<string, string, string>("The Enum string value '", value, "' is invalid.", 'ǒ', 'Ǚ'));
				
			}
			catch (ConnectionException exception1)
			{
				error = exception1;
				throw new BusConnectException((ConnectionException)error);
			}
			
		}
		
		
		public string GetPassphrase()
		{
			object retval_ = session.A.GetSigningCertificate().GetSubjectName();
			return (string)retval_;
		}
		
		
		public void SetPassphrase(string value)
		{
			try
			{
				session.A.GetSigningCertificate().LoadBySubject(value);
			}
			catch (ConnectionException exception1)
			{
				object exception = exception1;
				throw new BusConnectException((ConnectionException)exception);
			}
		}
		
		
		public string GetHostKey()
		{
			System.IComparable<string> retval_ = session.A.GetSigningCertificate().GetSubjectAltNameText();
			return (string)(object)retval_;
		}
		
		
		public string GetHostKeyText()
		{
			System.IEquatable<string> retval_ = session.A.GetSigningCertificate().GetThumbprintText();
			return (object)retval_ as string;
		}
		
		
		public string GetHostKeyName()
		{
			System.IConvertible retval_ = session.A.GetSigningCertificate().GetIssuerText();
			return (string)(object)retval_;
		}
		
		
		public string GetHostKeyAlgo()
		{
			object retval_ = session.A.GetSigningCertificate().GetKeyUsageText();
			return (string)retval_;
		}
		
		
		public void SetHostKeyText(string value)
		{
			try
			{
				session.A.GetSigningCertificate().SetKeyUsageText(value);
			}
			catch (ConnectionException exception1)
			{
				object exception = exception1;
				throw new BusConnectException(exception as ConnectionException);
			}
		}
		
		
		public int GetHostKeyIndex()
		{
			int retval_ = session.A.GetSigningCertificate().GetKeyUsageFlags();
			return retval_;
		}
		
		
		public void SetHostKeyIndex(int value)
		{
			try
			{
				session.A.GetSigningCertificate().SetKeyUsageFlags(value);
			}
			catch (ConnectionException exception1)
			{
				object exception = exception1;
				throw new BusConnectException(exception as ConnectionException);
			}
		}
		
		
		public string GetSubsystemText()
		{
			System.Collections.Generic.IEnumerable<char> retval_ = session.A.GetSigningCertificate().GetPrivateKeyName();
			return (string)(object)retval_;
		}
		
		
		public int GetAuthMethodCode()
		{
			int retval_ = session.A.GetHostKey();
			return retval_;
		}
		
		
		/// <summary>
		/// Converts auth codes 0 to 6 to names that match the Auth* constants. Other codes throw,
		/// and the error is wrapped as BusConnectException.
		/// </summary>
		public string GetAuthMethodName()
		{
			int code;
			System.IEquatable<string> name;
			try
			{
				code = GetAuthMethodCode();
				switch (code)
				{
					case 0: name = "NONE";
					break;
					
					case 1: name = "MULTI_FACTOR";
					break;
					
					case 2: name = "PASSWORD";
					break;
					
					case 3: name = "PUBLIC_KEY";
					break;
					
					case 4: name = "KEYBOARD_INTERACTIVE";
					break;
					
					case 5: name = "GSSAPIWITH_MIC";
					break;
					
					case 6: name = "CUSTOM";
					break;
					
					default:
					throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", (object)code, "' is invalid.", 719, 687));
				}
			}
			catch (ConnectionException exception1)
			{
				object exception = exception1;
				throw new BusConnectException(exception as ConnectionException);
			}
			return (string)(object)name;
		}
		
		
		public void SetAuthMethodCode(int value)
		{
			try
			{
				session.A.SetAuthMode(value);
			}
			catch (ConnectionException exception1)
			{
				object exception = exception1;
				throw new BusConnectException((ConnectionException)exception);
			}
		}
		
		
		public void SetAuthMethodName(string value)
		{
			object error;
			try
			{
				bool hasValue = !(value == null);
				if (hasValue != true)
				{
					throw new ConnectionException("The Enum string value can't be null.");
				}
				
				object trimmed = EnumParser.TrimText<string>(value, 956, 949);
				// The type test also rejects a null result from TrimText, which would otherwise
				// fail in TryGetValue.
				if (trimmed is string)
				{
					if (LookupTables.LookupTable205 == null)
					{
						System.Collections.Generic.Dictionary<string, int> dictionary = new System.Collections.Generic.Dictionary<string, int>(7);
						dictionary.Add("NONE", 0);
						dictionary.Add("MULTI_FACTOR", 1);
						dictionary.Add("PASSWORD", 2);
						dictionary.Add("PUBLIC_KEY", 3);
						dictionary.Add("KEYBOARD_INTERACTIVE", 4);
						dictionary.Add("GSSAPIWITH_MIC", 5);
						dictionary.Add("CUSTOM", 6);
						LookupTables.LookupTable205 = dictionary;
					}
					
					int num;

					if (LookupTables.LookupTable205.TryGetValue(trimmed as string, out num))
					{
						switch (num)
						{
							case 0:
							this.SetAuthMethodCode(0);
							return;
							
							case 1:
							this.SetAuthMethodCode(1);
							return;
							
							case 2:
							this.SetAuthMethodCode(2);
							return;
							
							case 3:
							this.SetAuthMethodCode(3);
							return;
							
							case 4:
							this.SetAuthMethodCode(4);
							return;
							
							case 5:
							this.SetAuthMethodCode(5);
							return;
							
							case 6:
							this.SetAuthMethodCode(6);
							return;
						}
					}
					
				}
				
				throw new ConnectionException(TransferPump.FormatMessage<string, string, string>("The Enum string value '", value, "' is invalid.", 'ï', 'ä'));
				
			}
			catch (ConnectionException exception1)
			{
				error = exception1;
				throw new BusConnectException(error as ConnectionException);
			}
			
		}
		
		
		/// <summary>
		/// This uses SetHostKey, not SetHostKey2. The Channel* credential setters work on the host
		/// key record, the other family works on the signing certificate.
		/// </summary>
		public void ResetChannel()
		{
			try
			{
				session.A.SetHostKey(new CertificateRecord());
			}
			catch (ConnectionException exception1)
			{
				object exception = exception1;
				throw new BusConnectException(exception as ConnectionException);
			}
		}
		
		
		public void SetChannelText(string value)
		{
			try
			{
				session.A.SetHostKey(new CertificateRecord(value));
			}
			catch (ConnectionException exception1)
			{
				object exception = exception1;
				throw new BusConnectException((ConnectionException)exception);
			}
		}
		
		
		public void SetChannelBytes(byte[] value)
		{
			try
			{
				session.A.SetHostKey(new CertificateRecord(value != null ? (byte[])SinkBase.CloneObject<System.Array>(value, 1009, 'ϼ') : null));
			}
			catch (ConnectionException exception1)
			{
				object exception = exception1;
				throw new BusConnectException((ConnectionException)exception);
			}
		}
		
		
		public void AddChannelCredential(int storeType, string store, string password, string subject)
		{
			try
			{
				session.A.SetHostKey(new CertificateRecord(storeType, store, password, subject));
			}
			catch (ConnectionException exception1)
			{
				object exception = exception1;
				throw new BusConnectException(exception as ConnectionException);
			}
		}
		
		
		public void AddChannelBytes(int storeType, string store, string password, byte[] subject)
		{
			try
			{
				session.A.SetHostKey(new CertificateRecord(storeType, store, password, subject != null ? (byte[])SinkBase.CloneObject<System.Array>(subject, 959, 'β') : null));
			}
			catch (ConnectionException exception1)
			{
				object exception = exception1;
				throw new BusConnectException((ConnectionException)exception);
			}
		}
		
		
		public void AddChannelKey(int storeType, byte[] store, string password, string subject)
		{
			try
			{
				session.A.SetHostKey(new CertificateRecord(storeType, store != null ? (byte[])SinkBase.CloneObject<System.Array>(store, 760, '˵') : null, password, subject));
			}
			catch (ConnectionException exception1)
			{
				object exception = exception1;
				throw new BusConnectException((ConnectionException)exception);
			}
		}
		
		
		public void AddChannelKeyPair(int storeType, byte[] store, string password, byte[] subject)
		{
			try
			{
				session.A.SetHostKey(new CertificateRecord(storeType, store != null ? (byte[])SinkBase.CloneObject<System.Array>(store, 846, '̓') : null, password, subject != null ? (byte[])SinkBase.CloneObject<System.Array>(subject, 651, 'ʆ') : null));
			}
			catch (ConnectionException exception1)
			{
				object exception = exception1;
				throw new BusConnectException(exception as ConnectionException);
			}
		}
		
		
		public string GetChannelText()
		{
			// Every Channel* certificate accessor reads through the GetHostKey record of
			// SshTransport.
			object retval_ = ((SshTransport)session.A).GetHostKey().GetValidFromText();
			return (string)retval_;
		}
		
		
		public byte[] GetChannelBytes()
		{
			object retval_ = ((SshTransport)session.A).GetHostKey().GetExportData();
			return (byte[])retval_;
		}
		
		
		public void SetChannelPayload(byte[] value)
		{
			try
			{
				((SshTransport)session.A).GetHostKey().LoadFromData(value != null ? (byte[])SinkBase.CloneObject<System.Array>(value, 910, '\u0383') : null);
			}
			catch (ConnectionException exception1)
			{
				object exception = exception1;
				throw new BusConnectException((ConnectionException)exception);
			}
		}
		
		
		public void WriteChannelBuffer(byte[] value, int index, int size)
		{
			try
			{
				((SshTransport)session.A).GetHostKey().LoadFromData(EncodingHelper.SliceBytes(value, index, size));
			}
			catch (ConnectionException exception1)
			{
				object exception = exception1;
				throw new BusConnectException(exception as ConnectionException);
			}
		}
		
		
		public void WriteChannelText(string value)
		{
			try
			{
				((SshTransport)session.A).GetHostKey().LoadFromData(EncodingHelper.EncodeDefault(value));
			}
			catch (ConnectionException exception1)
			{
				object exception = exception1;
				throw new BusConnectException((ConnectionException)exception);
			}
		}
		
		
		public string GetChannelName()
		{
			object retval_ = ((SshTransport)session.A).GetHostKey().GetValidToText();
			return retval_ as string;
		}
		
		
		public string GetChannelChars()
		{
			System.Collections.Generic.IEnumerable<char> retval_ = ((SshTransport)session.A).GetHostKey().GetEnhancedKeyUsage();
			return (string)(object)retval_;
		}
		
		
		public void SetChannelName(string value)
		{
			try
			{
				((SshTransport)session.A).GetHostKey().SetEnhancedKeyUsage(value);
			}
			catch (ConnectionException exception1)
			{
				object exception = exception1;
				throw new BusConnectException((ConnectionException)exception);
			}
		}
		
		
		public string GetChannelMode()
		{
			object retval_ = ((SshTransport)session.A).GetHostKey().GetSshPublicKey();
			return retval_ as string;
		}
		
		
		public string GetChannelFingerprint()
		{
			System.IComparable retval_ = ((SshTransport)session.A).GetHostKey().GetSerialNumber();
			return (object)retval_ as string;
		}
		
		
		public string GetChannelFlagText()
		{
			System.IConvertible retval_ = ((SshTransport)session.A).GetHostKey().GetTextData();
			return (object)retval_ as string;
		}
		
		
		public bool IsChannelFlag()
		{
			bool retval_ = ((SshTransport)session.A).GetHostKey().HasPrivateKey();
			return retval_;
		}
		
		
		public string GetChannelOwner()
		{
			object retval_ = ((SshTransport)session.A).GetHostKey().GetKeyContainer();
			return retval_ as string;
		}
		
		
		public string GetChannelGroup()
		{
			System.IComparable<string> retval_ = ((SshTransport)session.A).GetHostKey().GetCharData();
			return (string)(object)retval_;
		}
		
		
		public string GetChannelLink()
		{
			System.IComparable<string> retval_ = ((SshTransport)session.A).GetHostKey().GetKeyAlgorithmName();
			return (string)(object)retval_;
		}
		
		
		public void SetChannelLink(string value)
		{
			try
			{
				((SshTransport)session.A).GetHostKey().SetKeyAlgorithm(value);
			}
			catch (ConnectionException exception1)
			{
				object exception = exception1;
				throw new BusConnectException((ConnectionException)exception);
			}
		}
		
		
		public int GetChannelSize()
		{
			int retval_ = ((SshTransport)session.A).GetHostKey().GetVersion();
			return retval_;
		}
		
		
		public string GetChannelTime()
		{
			System.IComparable retval_ = ((SshTransport)session.A).GetHostKey().GetFriendlyName();
			return (string)(object)retval_;
		}
		
		
		public string GetChannelAttr()
		{
			object retval_ = ((SshTransport)session.A).GetHostKey().GetSubjectSummary();
			return (string)retval_;
		}
		
		
		public byte[] GetChannelByteData()
		{
			System.Array retval_ = ((SshTransport)session.A).GetHostKey().GetStoreBytes();
			return (byte[])(object)retval_;
		}
		
		
		public void SetChannelByteData(byte[] value)
		{
			try
			{
				((SshTransport)session.A).GetHostKey().SetStoreData(value != null ? (byte[])SinkBase.CloneObject<System.Array>(value, 435, 'ƾ') : null);
			}
			catch (ConnectionException exception1)
			{
				object exception = exception1;
				throw new BusConnectException((ConnectionException)exception);
			}
		}
		
		
		public void WriteChannelBytes(byte[] value, int index, int size)
		{
			try
			{
				((SshTransport)session.A).GetHostKey().SetStoreData(EncodingHelper.SliceBytes(value, index, size));
			}
			catch (ConnectionException exception1)
			{
				object exception = exception1;
				throw new BusConnectException((ConnectionException)exception);
			}
		}
		
		
		public void WriteChannelTextData(string value)
		{
			try
			{
				((SshTransport)session.A).GetHostKey().SetStoreData(EncodingHelper.EncodeDefault(value));
			}
			catch (ConnectionException exception1)
			{
				object exception = exception1;
				throw new BusConnectException(exception as ConnectionException);
			}
		}
		
		
		public string GetChannelKind()
		{
			System.IComparable<string> retval_ = ((SshTransport)session.A).GetHostKey().GetDotNetLabelText();
			return (object)retval_ as string;
		}
		
		
		public void SetChannelKind(string value)
		{
			try
			{
				((SshTransport)session.A).GetHostKey().SetStorePath(value);
			}
			catch (ConnectionException exception1)
			{
				object exception = exception1;
				throw new BusConnectException((ConnectionException)exception);
			}
		}
		
		
		public int GetChannelKindCode()
		{
			int retval_ = ((SshTransport)session.A).GetHostKey().GetStoreType();
			return retval_;
		}
		
		
		/// <summary>
		/// This mirrors GetKeyFormatName but reads the host key store type. Both name lists must
		/// stay in the same order.
		/// </summary>
		public string GetChannelKindName()
		{
			int code;
			System.IEquatable<string> name;
			try
			{
				code = GetChannelKindCode();
				switch (code)
				{
					case 0: name = "USER";
					break;
					
					case 1: name = "MACHINE";
					break;
					
					case 2: name = "PFXFILE";
					break;
					
					case 3: name = "PFXBLOB";
					break;
					
					case 4: name = "JKSFILE";
					break;
					
					case 5: name = "JKSBLOB";
					break;
					
					case 6: name = "PEMKEY_FILE";
					break;
					
					case 7: name = "PEMKEY_BLOB";
					break;
					
					case 8: name = "PUBLIC_KEY_FILE";
					break;
					
					case 9: name = "PUBLIC_KEY_BLOB";
					break;
					
					case 10: name = "SSHPUBLIC_KEY_BLOB";
					break;
					
					case 11: name = "P7BFILE";
					break;
					
					case 12: name = "P7BBLOB";
					break;
					
					case 13: name = "SSHPUBLIC_KEY_FILE";
					break;
					
					case 14: name = "PPKFILE";
					break;
					
					case 15: name = "PPKBLOB";
					break;
					
					case 16: name = "XMLFILE";
					break;
					
					case 17: name = "XMLBLOB";
					break;
					
					default:
					throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", (object)code, "' is invalid.", 797, 893));
				}
			}
			catch (ConnectionException exception1)
			{
				object exception = exception1;
				throw new BusConnectException((ConnectionException)exception);
			}
			return (string)(object)name;
		}
		
		
		public void SetChannelKindCode(int value)
		{
			try
			{
				((SshTransport)session.A).GetHostKey().SetStoreType(value);
			}
			catch (ConnectionException exception1)
			{
				object exception = exception1;
				throw new BusConnectException(exception as ConnectionException);
			}
		}
		
		
		public void SetChannelKindName(string value)
		{
			object error;
			try
			{
				bool hasValue = !(value == null);
				if (hasValue != true)
				{
					throw new ConnectionException("The Enum string value can't be null.");
				}
				
				string trimmed = (string)(object)EnumParser.TrimText<string>(value, 830, 823);
				if (trimmed != null)
				{
					// This table is separate from LookupTable204 but holds the same names and
					// codes. Keep the two tables identical.
					if (LookupTables.LookupTable206 == null)
					{
						System.Collections.Generic.Dictionary<string, int> dictionary = new System.Collections.Generic.Dictionary<string, int>(18);
						dictionary.Add("USER", 0);
						dictionary.Add("MACHINE", 1);
						dictionary.Add("PFXFILE", 2);
						dictionary.Add("PFXBLOB", 3);
						dictionary.Add("JKSFILE", 4);
						dictionary.Add("JKSBLOB", 5);
						dictionary.Add("PEMKEY_FILE", 6);
						dictionary.Add("PEMKEY_BLOB", 7);
						dictionary.Add("PUBLIC_KEY_FILE", 8);
						dictionary.Add("PUBLIC_KEY_BLOB", 9);
						dictionary.Add("SSHPUBLIC_KEY_BLOB", 10);
						dictionary.Add("P7BFILE", 11);
						dictionary.Add("P7BBLOB", 12);
						dictionary.Add("SSHPUBLIC_KEY_FILE", 13);
						dictionary.Add("PPKFILE", 14);
						dictionary.Add("PPKBLOB", 15);
						dictionary.Add("XMLFILE", 16);
						dictionary.Add("XMLBLOB", 17);
						LookupTables.LookupTable206 = dictionary;
					}
					
					int num;

					if (LookupTables.LookupTable206.TryGetValue(trimmed, out num))
					{
						switch (num)
						{
							case 0:
							this.SetChannelKindCode(0);
							return;
							
							case 1:
							this.SetChannelKindCode(1);
							return;
							
							case 2:
							this.SetChannelKindCode(2);
							return;
							
							case 3:
							this.SetChannelKindCode(3);
							return;
							
							case 4:
							this.SetChannelKindCode(4);
							return;
							
							case 5:
							this.SetChannelKindCode(5);
							return;
							
							case 6:
							this.SetChannelKindCode(6);
							return;
							
							case 7:
							this.SetChannelKindCode(7);
							return;
							
							case 8:
							this.SetChannelKindCode(8);
							return;
							
							case 9:
							this.SetChannelKindCode(9);
							return;
							
							case 10:
							this.SetChannelKindCode(10);
							return;
							
							case 11:
							this.SetChannelKindCode(11);
							return;
							
							case 12:
							this.SetChannelKindCode(12);
							return;
							
							case 13:
							this.SetChannelKindCode(13);
							return;
							
							case 14:
							this.SetChannelKindCode(14);
							return;
							
							case 15:
							this.SetChannelKindCode(15);
							return;
							
							case 16:
							this.SetChannelKindCode(16);
							return;
							
							case 17:
							this.SetChannelKindCode(17);
							return;
						}
					}
					
				}
				throw new ConnectionException(TransferPump.FormatMessage<string, string, string>("The Enum string value '", value, "' is invalid.", 'Ǳ', 'Ǻ'));
			}
			catch (ConnectionException exception1)
			{
				error = exception1;
				throw new BusConnectException((ConnectionException)error);
			}
			
		}
		
		
		public string GetChannelDescription()
		{
			System.Collections.Generic.IEnumerable<char> retval_ = ((SshTransport)session.A).GetHostKey().GetSubjectName();
			return (string)(object)retval_;
		}
		
		
		public void SetChannelDescription(string value)
		{
			try
			{
				((SshTransport)session.A).GetHostKey().LoadBySubject(value);
			}
			catch (ConnectionException exception1)
			{
				object exception = exception1;
				throw new BusConnectException(exception as ConnectionException);
			}
		}
		
		
		public string GetChannelOwnerName()
		{
			object retval_ = ((SshTransport)session.A).GetHostKey().GetSubjectAltNameText();
			return (string)retval_;
		}
		
		
		public string GetChannelSpecial()
		{
			System.Collections.Generic.IEnumerable<char> retval_ = ((SshTransport)session.A).GetHostKey().GetThumbprintText();
			return (object)retval_ as string;
		}
		
		
		public string GetChannelLabel()
		{
			object retval_ = ((SshTransport)session.A).GetHostKey().GetIssuerText();
			return (string)retval_;
		}
		
		
		public string GetChannelTag()
		{
			System.Collections.Generic.IEnumerable<char> retval_ = ((SshTransport)session.A).GetHostKey().GetKeyUsageText();
			return (string)(object)retval_;
		}
		
		
		public void SetChannelTag(string value)
		{
			try
			{
				((SshTransport)session.A).GetHostKey().SetKeyUsageText(value);
			}
			catch (ConnectionException exception1)
			{
				object exception = exception1;
				throw new BusConnectException((ConnectionException)exception);
			}
		}
		
		
		public int GetChannelCount()
		{
			int retval_ = ((SshTransport)session.A).GetHostKey().GetKeyUsageFlags();
			return retval_;
		}
		
		
		public void SetChannelCount(int value)
		{
			try
			{
				((SshTransport)session.A).GetHostKey().SetKeyUsageFlags(value);
			}
			catch (ConnectionException exception1)
			{
				object exception = exception1;
				throw new BusConnectException(exception as ConnectionException);
			}
		}
		
		
		public string GetChannelToken()
		{
			System.IConvertible retval_ = ((SshTransport)session.A).GetHostKey().GetPrivateKeyName();
			return (object)retval_ as string;
		}
		
		
		public string GetChannelSession()
		{
			System.Collections.IEnumerable retval_ = ((SshTransport)session.A).GetEncryptionType();
			return (string)(object)retval_;
		}
		
		
		/// <summary>
		/// This writes the list that the constructor seeds with "none,zlib".
		/// </summary>
		public void SetChannelSession(string value)
		{
			try
			{
				((SshTransport)session.A).SetCompressionList(value);
			}
			catch (ConnectionException exception1)
			{
				object exception = exception1;
				throw new BusConnectException((ConnectionException)exception);
			}
		}
		
		
		public string GetChannelId()
		{
			object retval_ = session.A.GetClientEncryption();
			return retval_ as string;
		}
		
		
		/// <summary>
		/// This writes the list that the constructor seeds with the cipher names.
		/// </summary>
		public void SetChannelId(string value)
		{
			try
			{
				((SshTransport)session.A).SetCulture(value);
			}
			catch (ConnectionException exception1)
			{
				object exception = exception1;
				throw new BusConnectException((ConnectionException)exception);
			}
		}
		
		
		public string GetChannelRef()
		{
			System.IEquatable<string> retval_ = ((SshTransport)session.A).GetRemoteHost();
			return (string)(object)retval_;
		}
		
		
		public void SetChannelRef(string value)
		{
			try
			{
				session.A.b(value);
			}
			catch (ConnectionException exception1)
			{
				object exception = exception1;
				throw new BusConnectException(exception as ConnectionException);
			}
		}
		
		
		public string GetChannelUri()
		{
			System.IEquatable<string> retval_ = session.A.GetRemoteVersion();
			return (object)retval_ as string;
		}
		
		
		public void SetChannelUri(string value)
		{
			try
			{
				session.A.SetResponseText(value);
			}
			catch (ConnectionException exception1)
			{
				object exception = exception1;
				throw new BusConnectException((ConnectionException)exception);
			}
		}
		
		
		public int GetChannelVersion()
		{
			int retval_ = ((SshTransport)session.A).ReadIntSetting();
			return retval_;
		}
		
		
		public void SetChannelVersion(int value)
		{
			try
			{
				((SshTransport)session.A).SetIntSetting(value);
			}
			catch (ConnectionException exception1)
			{
				object exception = exception1;
				throw new BusConnectException((ConnectionException)exception);
			}
		}
		
		
		public string GetChannelHost()
		{
			System.IComparable retval_ = session.A.GenerateKeyParameters();
			return (string)(object)retval_;
		}
		
		
		public void SetChannelHost(string value)
		{
			try
			{
				session.A.SetCulture(value);
			}
			catch (ConnectionException exception1)
			{
				object exception = exception1;
				throw new BusConnectException((ConnectionException)exception);
			}
		}
		
		
		public long GetChannelTimeout()
		{
			long retval_ = session.A.GetStartByte();
			return retval_;
		}
		
		
		/// <summary>
		/// The constructor's default for this value is 0.
		/// </summary>
		public void SetChannelTimeout(long value)
		{
			try
			{
				session.A.SetStartByte(value);
			}
			catch (ConnectionException exception1)
			{
				object exception = exception1;
				throw new BusConnectException(exception as ConnectionException);
			}
		}
		
		
		public int GetChannelPriority()
		{
			int retval_ = session.A.GetTimeoutSeconds();
			return retval_;
		}
		
		
		/// <summary>
		/// The constructor's default for this value is 60.
		/// </summary>
		public void SetChannelPriority(int value)
		{
			try
			{
				session.A.SetTimeout(value);
			}
			catch (ConnectionException exception1)
			{
				object exception = exception1;
				throw new BusConnectException(exception as ConnectionException);
			}
		}
		
		
		public void ResetChannelState()
		{
			try
			{
				session.A.fK();
			}
			catch (ConnectionException exception1)
			{
				object exception = exception1;
				throw new BusConnectException((ConnectionException)exception);
			}
		}
		
		
		public string QueryChannel(string value)
		{
			object error;
			System.IComparable<string> retval_;
			try
			{
				retval_ = ((SessionBase)session.A).GetConfigValue(value);
			}
			catch (ConnectionException exception1)
			{
				error = exception1;
				throw new BusConnectException(error as ConnectionException);
			}
			return (object)retval_ as string;
		}
		
		
		public byte[] ReadChannelFile(string value)
		{
			object error;
			System.Array retval_;
			try
			{
				retval_ = session.A.FromHex(value);
			}
			catch (ConnectionException exception1)
			{
				error = exception1;
				throw new BusConnectException((ConnectionException)error);
			}
			return (byte[])(object)retval_;
		}
		
		
		public void SetChannelFile(string value)
		{
			try
			{
				session.A.DeleteFile(value);
			}
			catch (ConnectionException exception1)
			{
				object exception = exception1;
				throw new BusConnectException((ConnectionException)exception);
			}
		}
		
		
		public void ConnectChannel()
		{
			try
			{
				session.A.WaitShort();
			}
			catch (ConnectionException exception1)
			{
				object exception = exception1;
				throw new BusConnectException(exception as ConnectionException);
			}
		}
		
		
		public void OpenChannel()
		{
			try
			{
				session.A.fj();
			}
			catch (ConnectionException exception1)
			{
				object exception = exception1;
				throw new BusConnectException(exception as ConnectionException);
			}
		}
		
		
		public string ReadChannelText(byte[] value)
		{
			object error;
			System.ICloneable retval_;
			try
			{
				retval_ = session.A.ToHex(value);
			}
			catch (ConnectionException exception1)
			{
				error = exception1;
				throw new BusConnectException(error as ConnectionException);
			}
			return (object)retval_ as string;
		}
		
		
		public string ComputeChannelHash(byte[] data, string format)
		{
			object error;
			System.IComparable<string> retval_;
			try
			{
				retval_ = session.A.EncodeString(data, format);
			}
			catch (ConnectionException exception1)
			{
				error = exception1;
				throw new BusConnectException((ConnectionException)error);
			}
			return (string)(object)retval_;
		}
		
		
		public byte[] ComputeChannelSignature(byte[] data, string format)
		{
			object error;
			object retval_;
			try
			{
				retval_ = session.A.DecodeBytes(data, format);
			}
			catch (ConnectionException exception1)
			{
				error = exception1;
				throw new BusConnectException((ConnectionException)error);
			}
			return (byte[])retval_;
		}
		
		
		public void ResetSession()
		{
			try
			{
				session.A.Abort();
			}
			catch (ConnectionException exception1)
			{
				object exception = exception1;
				throw new BusConnectException((ConnectionException)exception);
			}
		}
		
		
		public void FlushChannel()
		{
			try
			{
				session.A.fh();
			}
			catch (ConnectionException exception1)
			{
				object exception = exception1;
				throw new BusConnectException(exception as ConnectionException);
			}
		}
		
		
		public void SetSessionText(string value)
		{
			try
			{
				session.A.xY(value);
			}
			catch (ConnectionException exception1)
			{
				object exception = exception1;
				throw new BusConnectException((ConnectionException)exception);
			}
		}
		
		
		public void SetSessionPair(string source, string destination)
		{
			try
			{
				session.A.AddToQueue(source, destination);
			}
			catch (ConnectionException exception1)
			{
				object exception = exception1;
				throw new BusConnectException(exception as ConnectionException);
			}
		}
		
		
		public void SetSessionName(string value)
		{
			try
			{
				session.A.RemoveDirectory(value);
			}
			catch (ConnectionException exception1)
			{
				object exception = exception1;
				throw new BusConnectException((ConnectionException)exception);
			}
		}
		
		
		public void SetSessionPath(string value)
		{
			try
			{
				session.A.RenameFile(value);
			}
			catch (ConnectionException exception1)
			{
				object exception = exception1;
				throw new BusConnectException(exception as ConnectionException);
			}
		}
		
		
		public void ReleaseChannel()
		{
			try
			{
				session.A.ClearQueue();
			}
			catch (ConnectionException exception1)
			{
				object exception = exception1;
				throw new BusConnectException(exception as ConnectionException);
			}
		}
		
		
		public void WriteSessionStream(Stream value)
		{
			try
			{
				// The Stream is cast to StreamWrapper. A failing cast throws InvalidCastException,
				// which is not wrapped as BusConnectException.
				session.A.SetUploadStream((StreamWrapper)value);
			}
			catch (ConnectionException exception1)
			{
				object exception = exception1;
				throw new BusConnectException(exception as ConnectionException);
			}
		}
		
		
		public byte[] ComputeSessionBytes(byte[] data, string password, string format)
		{
			object error;
			System.Array retval_;
			try
			{
				retval_ = session.A.AppendPayloadField(data, password, format);
			}
			catch (ConnectionException exception1)
			{
				error = exception1;
				throw new BusConnectException(error as ConnectionException);
			}
			
			return (object)retval_ as byte[];
		}
		
		
		public void ReadSessionStream(Stream value)
		{
			try
			{
				// This takes the same StreamWrapper cast as WriteSessionStream, with the same
				// unwrapped cast failure.
				session.A.SetDownloadStream((StreamWrapper)value);
			}
			catch (ConnectionException exception1)
			{
				object exception = exception1;
				throw new BusConnectException(exception as ConnectionException);
			}
		}
		
		
		public void CloseSession()
		{
			try
			{
				session.A.GetState();
			}
			catch (ConnectionException exception1)
			{
				object exception = exception1;
				throw new BusConnectException(exception as ConnectionException);
			}
		}
		
		
		public void SetSessionEntry(string value, int mode)
		{
			try
			{
				session.A.Connect(value, mode);
			}
			catch (ConnectionException exception1)
			{
				object exception = exception1;
				throw new BusConnectException((ConnectionException)exception);
			}
		}
		
		
		public void ClearSession()
		{
			try
			{
				session.A.UpdateFileAttributes();
			}
			catch (ConnectionException exception1)
			{
				object exception = exception1;
				throw new BusConnectException(exception as ConnectionException);
			}
		}
		
		
		public void ShutdownSession()
		{
			try
			{
				session.A.fy();
			}
			catch (ConnectionException exception1)
			{
				object exception = exception1;
				throw new BusConnectException(exception as ConnectionException);
			}
		}
		
		
		/// <summary>
		/// Each forwarder is virtual and does nothing without a listener. This one forwards to the
		/// listener's OnError, and the pairings between these handlers and listener methods are
		/// fixed here.
		/// </summary>
		public virtual void OnStatusChanged(int code, string description)
		{
			bool noListener = session.x == null;
			if (noListener != true)
			{
				session.x.OnError(code, description);
			}
		}
		
		
		public virtual void OnMessageReceived(string message, int code, string userName)
		{
			bool noListener = session.x == null;
			if (noListener != true)
			{
				session.x.OnAttribute(message, code, userName);
			}
		}
		
		
		public virtual void OnTransferProgress(string message, string status, bool completeLine, long percentDone, string userName)
		{
			bool noListener = session.x == null;
			if (noListener != true)
			{
				session.x.OnFileInfo(message, status, completeLine, percentDone, userName);
			}
		}
		
		
		/// <summary>
		/// This forwards to the listener's OnStatus, not OnError.
		/// </summary>
		public virtual void OnErrorRaised(int code, string description)
		{
			bool noListener = session.x == null;
			if (noListener != true)
			{
				session.x.OnStatus(code, description);
			}
		}
		
		
		public virtual void OnDataReceived(int code, string eventName, string description)
		{
			bool noListener = session.x == null;
			if (noListener != true)
			{
				session.x.OnMessage(code, eventName, description);
			}
		}
		
		
		public virtual void OnAuthPrompt(int code, string eventName, string expression, string args)
		{
			bool noListener = session.x == null;
			if (noListener != true)
			{
				session.x.OnRecordUpdate(code, eventName, expression, args);
			}
		}
		
		
		public virtual void RaiseChannelList(string[] methods)
		{
			bool noListener = session.x == null;
			if (noListener != true)
			{
				session.x.OnNameList(methods);
			}
		}
		
		
		public virtual void RaiseAuthRequest(string destination, string source, string mask, string[] data, bool secure)
		{
			bool noListener = session.x == null;
			if (noListener != true)
			{
				session.x.OnQueryResult(destination, source, mask, data, secure);
			}
		}
		
		
		/// <summary>
		/// retReady is passed through as the same array, so the listener can set entries that the
		/// caller then reads.
		/// </summary>
		public virtual void RaiseSignatureRequest(byte[] info, string eventName, string errors, bool[] retReady)
		{
			bool noListener = session.x == null;
			if (noListener != true)
			{
				session.x.OnBinaryData(info, eventName, errors, retReady);
			}
		}
		
		
		public virtual void RaiseWarning(string errors)
		{
			bool noListener = session.x == null;
			if (noListener != true)
			{
				session.x.OnClose(errors);
			}
		}
		
		
		public virtual void OnCodeReceived(int code, string description, string lastReply)
		{
			bool noListener = session.x == null;
			if (noListener != true)
			{
				session.x.OnWarning(code, description, lastReply);
			}
		}
		
		
		/// <summary>
		/// retReady is passed through unchanged, so any values the listener writes into it are
		/// visible to the caller.
		/// </summary>
		public virtual void OnPacketReceived(int connectionId, string direction, string message, long dataLength, int bufferLength, byte[] data, bool[] retReady)
		{
			bool noListener = session.x == null;
			if (noListener != true)
			{
				session.x.OnBlockTransfer(connectionId, direction, message, dataLength, bufferLength, data, retReady);
			}
		}
    }
}
