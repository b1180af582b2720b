namespace QuadeRix
{
	public class SshClient : IQueueWriter, IBaseSink, System.IDisposable
	{
		public const int StateIdle = 0;
		public const int StateConnecting = 1;
		public const int StateConnected = 2;
		public const int StateDisconnecting = 3;
		public const int StateDisconnected = 4;
		public const int StateFaulted = 5;
		public const int StateAborted = 6;
		/// <summary>
		/// Key holds the channel that every member delegates to, and Value holds the optional
		/// listener. The constructor sets both, Dispose clears Key, and SetEventSink replaces
		/// Value.
		/// </summary>
		private SessionAdapter.SessionEntry session;

		public SshClient() : this((IPublicStreamSink)null)
		{
		}

		public SshClient(IPublicStreamSink eventListener)
		{
			// Key and Value are cleared before the listener is stored. If the SshCommandChannel
			// constructor below throws ConnectionException, Key stays null.
			this.session.Key = null;
			this.session.Value = null;
			this.session.Value = eventListener;
			// A ConnectionException from any step ends the sequence silently. The remaining
			// defaults are skipped and the constructor still returns, with Key null if
			// SshCommandChannel's own construction failed.
			try
			{
				// The client itself is passed as both constructor arguments.
				this.session.Key = new SshCommandChannel(this, this);
				// The defaults set from here on are the values that public pairs later read or
				// replace. SetLocalPort(0) is what SetKeepAliveInterval writes and
				// GetKeepAliveInterval reads through GetLocalPort. The compression list none,zlib
				// is what GetTag reads through GetCompressionAlgorithms and SetTag replaces.
				this.session.Key.SetLocalPort(0);
				// 2 is the code that SetKeyboardAuthByName assigns for PASSWORD, and
				// SetKeyboardAuthMode writes through this same SetAuthMode.
				this.session.Key.SetAuthMode(2);
				((SshTransport)this.session.Key).SetCompressionList("none,zlib");
				((SshTransport)this.session.Key).SetCulture("aes256-ctr,aes192-ctr,aes128-ctr,aes256-cbc,aes192-cbc,aes128-cbc,3des-ctr,3des-cbc,blowfish-cbc,arcfour256,arcfour128,arcfour,cast128-cbc,aes256-gcm@openssh.com,aes128-gcm@openssh.com");
				// This is the same GetConfigValue call that SetComment makes with its argument,
				// here with an empty string; the result is discarded.
				this.session.Key.GetConfigValue("");
				// The response text starts empty; SetSubsystem changes it through the same call.
				this.session.Key.SetResponseText("");
				((SshTransport)this.session.Key).SetIntSetting(22);
				// This uncast SetCulture call is the route SetTitle uses. The cipher list above
				// went through the SshTransport cast, which is the route SetNote uses. The static
				// type at each call fixes which member runs.
				this.session.Key.SetCulture("");
				// This is the same SetTimeout that the public SetTimeout calls; GetTimeout reads
				// the value through GetTimeoutSeconds.
				this.session.Key.SetTimeout(60);
			}
			catch (ConnectionException)
			{
			}
		}

		/// <summary>
		/// Disposes the channel and nulls Key, so a second Dispose does nothing. Afterwards the
		/// other members dereference a null Key and throw NullReferenceException, which their
		/// ConnectionException handlers do not catch.
		/// </summary>
		public void Dispose()
		{
			if (this.session.Key != null)
			{
				this.session.Key.Dispose();
				this.session.Key = null;
			}
		}

		/// <summary>
		/// The listener can be replaced at any time. The forwarding methods read session.Value on
		/// every event, so later events go to the new listener, and null stops forwarding.
		/// </summary>
		public void SetEventSink(IPublicStreamSink eventListener)
		{
			this.session.Value = eventListener;
		}

		public string GetBanner()
		{
			// The as-cast turns a non-string result from GetCommand into null instead of throwing.
			// Like the other plain getters there is no try, so a ConnectionException is not
			// wrapped.
			string result = this.session.Key.GetCommand() as string;
			return result;
		}

		public void SetHost(string value)
		{
			try
			{
				// The host string goes to Run. The catch turns ConnectionException into a
				// BusConnectException built from the original, the pattern the setters and actions
				// below repeat.
				this.session.Key.Run(value);
			}
			catch (ConnectionException e)
			{
				throw new BusConnectException(e);
			}
		}

		/// <summary>
		/// There is no try here: a ConnectionException from IsSessionConnected reaches the caller
		/// unwrapped.
		/// </summary>
		public bool IsConnected()
		{
			bool result = this.session.Key.IsSessionConnected();
			return result;
		}

		public void SetKeepAlive(bool value)
		{
			try
			{
				this.session.Key.ToggleConnection(value);
			}
			catch (ConnectionException e)
			{
				throw new BusConnectException(e);
			}
		}

		public string GetOutput()
		{
			// Unlike GetBanner's as-cast, this direct cast throws InvalidCastException when
			// GetRemoteVersion returns a non-string; a null result still passes through.
			string result = (string)this.session.Key.GetRemoteVersion();
			return result;
		}

		public int GetStatus()
		{
			// Returns the integer from GetChannels with no mapping.
			int result = this.session.Key.GetChannels();
			return result;
		}

		public void StartSession()
		{
			try
			{
				// A newly constructed FirewallSettings is handed to ChangeFirewall. The values set
				// through SetLevel, SetProxyUser and the other firewall setters are not passed
				// explicitly here.
				this.session.Key.ChangeFirewall(new FirewallSettings());
			}
			catch (ConnectionException e)
			{
				throw new BusConnectException(e);
			}
		}

		public bool IsFeatureEnabled()
		{
			// Reads GetFrameworkLabel on the firewall config object. SetFeatureEnabled writes
			// SetAutoDetect instead, so the two methods do not share an accessor name.
			bool result = this.session.Key.GetFirewallConfig().GetFrameworkLabel();
			return result;
		}

		public void SetFeatureEnabled(bool value)
		{
			try
			{
				this.session.Key.GetFirewallConfig().SetAutoDetect(value);
			}
			catch (ConnectionException e)
			{
				throw new BusConnectException(e);
			}
		}

		public int GetLevel()
		{
			// This is the raw firewall type integer. GetProxyType maps it to a name, and SetLevel
			// writes it through SetFirewallType.
			int result = this.session.Key.GetFirewallConfig().GetFirewallType();
			return result;
		}

		public string GetProxyType()
		{
			try
			{
				int value = this.GetLevel();
				// Worked example: a stored type of 3 returns SOCKS5. A stored 4 reaches the
				// default branch, whose ConnectionException is caught by this method's own catch
				// and rethrown as BusConnectException.
				switch (value)
				{
					case 0:
						return "NONE";
					case 1:
						return "TUNNEL";
					case 2:
						return "SOCKS4";
					case 3:
						return "SOCKS5";
					default:
						throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", (object)value, "' is invalid.", 312, 344));
				}
			}
			catch (ConnectionException e)
			{
				throw new BusConnectException(e);
			}
		}

		public void SetLevel(int value)
		{
			try
			{
				// No range check happens here. If a value outside 0 to 3 is stored and read back,
				// GetProxyType throws.
				this.session.Key.GetFirewallConfig().SetFirewallType(value);
			}
			catch (ConnectionException e)
			{
				throw new BusConnectException(e);
			}
		}

		public void SetProxyType(string value)
		{
			try
			{
				// A null name is rejected before TrimText runs. The throw lands in this method's
				// own catch, so callers see BusConnectException.
				if (value == null)
				{
					throw new ConnectionException("The Enum string value can't be null.");
				}
				// The as-cast yields null if TrimText returns a non-string, and a null name skips
				// every comparison and reaches the invalid-value throw.
				string name = EnumParser.TrimText<string>(value, 301, 292) as string;
				if (name != null)
				{
					// The names are tested in order through AreEqual against the four names
					// GetProxyType returns. Each match calls SetLevel with the code GetProxyType
					// maps to that name, for example TUNNEL to 1.
					if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(name, "NONE", 'ί', 'Β'))
					{
						this.SetLevel(0);
						return;
					}
					if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(name, "TUNNEL", 'Ε', 'Ψ'))
					{
						this.SetLevel(1);
						return;
					}
					if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(name, "SOCKS4", 'ʖ', 'ʫ'))
					{
						this.SetLevel(2);
						return;
					}
					if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(name, "SOCKS5", 'Ħ', 'ě'))
					{
						this.SetLevel(3);
						return;
					}
				}
				// The message carries the caller's untrimmed value, not the trimmed name.
				throw new ConnectionException(string.Concat("The Enum string value '", value, "' is invalid."));
			}
			catch (ConnectionException e)
			{
				throw new BusConnectException(e);
			}
		}

		/// <summary>
		/// The proxy getters and setters pair up the same accessor on the GetFirewallConfig() object. For example,
		/// GetProxyUser reads GetHost and SetProxyUser writes SetHost, so a round trip through the
		/// same pair is consistent.
		/// </summary>
		public string GetProxyUser()
		{
			string result = (string)this.session.Key.GetFirewallConfig().GetHost();
			return result;
		}

		public void SetProxyUser(string value)
		{
			try
			{
				this.session.Key.GetFirewallConfig().SetHost(value);
			}
			catch (ConnectionException e)
			{
				throw new BusConnectException(e);
			}
		}

		public string GetProxyPassword()
		{
			string result = (string)this.session.Key.GetFirewallConfig().GetPassword();
			return result;
		}

		public void SetProxyPassword(string value)
		{
			try
			{
				this.session.Key.GetFirewallConfig().SetPassword(value);
			}
			catch (ConnectionException e)
			{
				throw new BusConnectException(e);
			}
		}

		public int GetProxyPort()
		{
			int result = this.session.Key.GetFirewallConfig().GetPort();
			return result;
		}

		public void SetProxyPort(int value)
		{
			try
			{
				this.session.Key.GetFirewallConfig().SetPort(value);
			}
			catch (ConnectionException e)
			{
				throw new BusConnectException(e);
			}
		}

		public string GetProxyHost()
		{
			// Reads GetUser on the firewall config, and SetProxyHost writes SetUser, mirroring how
			// the user pair goes through GetHost and SetHost.
			string result = this.session.Key.GetFirewallConfig().GetUser() as string;
			return result;
		}

		public void SetProxyHost(string value)
		{
			try
			{
				this.session.Key.GetFirewallConfig().SetUser(value);
			}
			catch (ConnectionException e)
			{
				throw new BusConnectException(e);
			}
		}

		public string GetKeyFile()
		{
			// The key file value is stored through SetLocalHost and read through GetLocalHost on
			// the channel itself, not on the firewall or certificate objects.
			string result = this.session.Key.GetLocalHost() as string;
			return result;
		}

		public void SetKeyFile(string value)
		{
			try
			{
				this.session.Key.SetLocalHost(value);
			}
			catch (ConnectionException e)
			{
				throw new BusConnectException(e);
			}
		}

		public int GetKeepAliveInterval()
		{
			// Shares GetLocalPort and SetLocalPort with the constructor, which sets the value to
			// 0.
			int result = this.session.Key.GetLocalPort();
			return result;
		}

		public void SetKeepAliveInterval(int value)
		{
			try
			{
				this.session.Key.SetLocalPort(value);
			}
			catch (ConnectionException e)
			{
				throw new BusConnectException(e);
			}
		}

		/// <summary>
		/// The seven Send* methods wrap their arguments in a new CertificateRecord and hand it to
		/// SetHostKey2 through the SshClientSession cast. The SendAuth* family further down builds
		/// the same record shapes but calls SetHostKey on the uncast channel.
		/// </summary>
		public void SendDefault()
		{
			try
			{
				((SshClientSession)this.session.Key).SetHostKey2(new CertificateRecord());
			}
			catch (ConnectionException e)
			{
				throw new BusConnectException(e);
			}
		}

		/// <summary>
		/// The static type of text selects the string overload of CertificateRecord, so a null text
		/// still selects it.
		/// </summary>
		public void SendText(string text)
		{
			try
			{
				((SshClientSession)this.session.Key).SetHostKey2(new CertificateRecord(text));
			}
			catch (ConnectionException e)
			{
				throw new BusConnectException(e);
			}
		}

		/// <summary>
		/// A non-null array goes through SinkBase.CloneObject and is cast back to byte[]. A null
		/// skips that call and reaches CertificateRecord as null. Most byte[] setters below follow
		/// the same rule.
		/// </summary>
		public void SendBytes(byte[] data)
		{
			try
			{
				((SshClientSession)this.session.Key).SetHostKey2(new CertificateRecord(data != null ? (byte[])SinkBase.CloneObject<System.Array>(data, 877, '\u0360') : null));
			}
			catch (ConnectionException e)
			{
				throw new BusConnectException(e);
			}
		}

		/// <summary>
		/// storeType is passed through as given, with no range check here.
		/// </summary>
		public void SendCredentials(int storeType, string store, string password, string subject)
		{
			try
			{
				((SshClientSession)this.session.Key).SetHostKey2(new CertificateRecord(storeType, store, password, subject));
			}
			catch (ConnectionException e)
			{
				throw new BusConnectException(e);
			}
		}

		/// <summary>
		/// The four-argument overloads differ only in whether store and subject are strings or byte
		/// arrays. Each array argument is routed through CloneObject on its own, so one may be null
		/// while the other is not.
		/// </summary>
		public void SendKeyCredentials(int storeType, string store, string password, byte[] subject)
		{
			try
			{
				((SshClientSession)this.session.Key).SetHostKey2(new CertificateRecord(storeType, store, password, subject != null ? (byte[])SinkBase.CloneObject<System.Array>(subject, 940, 'Ρ') : null));
			}
			catch (ConnectionException e)
			{
				throw new BusConnectException(e);
			}
		}

		public void SendPublicKeyCredentials(int storeType, byte[] store, string password, string subject)
		{
			try
			{
				((SshClientSession)this.session.Key).SetHostKey2(new CertificateRecord(storeType, store != null ? (byte[])SinkBase.CloneObject<System.Array>(store, 672, 'ʭ') : null, password, subject));
			}
			catch (ConnectionException e)
			{
				throw new BusConnectException(e);
			}
		}

		public void SendSignedCredentials(int storeType, byte[] store, string password, byte[] subject)
		{
			try
			{
				((SshClientSession)this.session.Key).SetHostKey2(new CertificateRecord(storeType, store != null ? (byte[])SinkBase.CloneObject<System.Array>(store, 534, 'ț') : null, password, subject != null ? (byte[])SinkBase.CloneObject<System.Array>(subject, 755, '˾') : null));
			}
			catch (ConnectionException e)
			{
				throw new BusConnectException(e);
			}
		}

		/// <summary>
		/// The accessors from here to GetAuthPassword read or write members of the object that
		/// GetSigningCertificate() returns, called again on every access. The accessors from
		/// GetSftpVersion onward call the same member names on the object from the SshTransport
		/// GetHostKey() instead.
		/// </summary>
		public string GetHostKeyName()
		{
			string result = this.session.Key.GetSigningCertificate().GetValidFromText() as string;
			return result;
		}

		public byte[] GetHostKey()
		{
			// The as-cast returns null for a non-array result, and no CloneObject call is made on
			// the way out, unlike the setters on the way in.
			byte[] result = this.session.Key.GetSigningCertificate().GetExportData() as byte[];
			return result;
		}

		public void SetHostKey(byte[] value)
		{
			try
			{
				// SetHostKeySegment and SetHostKeyText feed the same LoadFromData, from a slice or
				// from EncodingHelper.EncodeDefault.
				this.session.Key.GetSigningCertificate().LoadFromData(value != null ? (byte[])SinkBase.CloneObject<System.Array>(value, 589, 'ɀ') : null);
			}
			catch (ConnectionException e)
			{
				throw new BusConnectException(e);
			}
		}

		public void SetHostKeySegment(byte[] buffer, int offset, int length)
		{
			try
			{
				// buffer, offset and length go to EncodingHelper.SliceBytes with no check here;
				// only a ConnectionException from the chain is wrapped.
				this.session.Key.GetSigningCertificate().LoadFromData(EncodingHelper.SliceBytes(buffer, offset, length));
			}
			catch (ConnectionException e)
			{
				throw new BusConnectException(e);
			}
		}

		public void SetHostKeyText(string value)
		{
			try
			{
				// EncodingHelper.EncodeDefault turns the text into bytes before LoadFromData, so
				// this method and SetHostKey end in the same call.
				this.session.Key.GetSigningCertificate().LoadFromData(EncodingHelper.EncodeDefault(value));
			}
			catch (ConnectionException e)
			{
				throw new BusConnectException(e);
			}
		}

		public string GetServerVersion()
		{
			string result = this.session.Key.GetSigningCertificate().GetValidToText() as string;
			return result;
		}

		public string GetClientVersion()
		{
			string result = (string)this.session.Key.GetSigningCertificate().GetEnhancedKeyUsage();
			return result;
		}

		public void SetClientVersion(string value)
		{
			try
			{
				this.session.Key.GetSigningCertificate().SetEnhancedKeyUsage(value);
			}
			catch (ConnectionException e)
			{
				throw new BusConnectException(e);
			}
		}

		public string GetCipherName()
		{
			string result = (string)this.session.Key.GetSigningCertificate().GetSshPublicKey();
			return result;
		}

		public string GetMacName()
		{
			string result = this.session.Key.GetSigningCertificate().GetSerialNumber() as string;
			return result;
		}

		public string GetKexName()
		{
			string result = (string)this.session.Key.GetSigningCertificate().GetTextData();
			return result;
		}

		public bool IsCompressionEnabled()
		{
			bool result = this.session.Key.GetSigningCertificate().HasPrivateKey();
			return result;
		}

		public string GetCompressionName()
		{
			string result = this.session.Key.GetSigningCertificate().GetKeyContainer() as string;
			return result;
		}

		public string GetHostKeyAlgorithm()
		{
			string result = (string)this.session.Key.GetSigningCertificate().GetCharData();
			return result;
		}

		/// <summary>
		/// GetSignatureName reads GetKeyAlgorithmName, and SetSignatureName writes through
		/// SetKeyAlgorithm. The neighbouring getters from GetCipherName to GetChannelType have no
		/// setters.
		/// </summary>
		public string GetSignatureName()
		{
			string result = (string)this.session.Key.GetSigningCertificate().GetKeyAlgorithmName();
			return result;
		}

		public void SetSignatureName(string value)
		{
			try
			{
				this.session.Key.GetSigningCertificate().SetKeyAlgorithm(value);
			}
			catch (ConnectionException e)
			{
				throw new BusConnectException(e);
			}
		}

		public int GetWindowSize()
		{
			int result = this.session.Key.GetSigningCertificate().GetVersion();
			return result;
		}

		public string GetMaxPacketSize()
		{
			string result = (string)this.session.Key.GetSigningCertificate().GetFriendlyName();
			return result;
		}

		public string GetChannelType()
		{
			string result = (string)this.session.Key.GetSigningCertificate().GetSubjectSummary();
			return result;
		}

		public byte[] GetPayload()
		{
			// This is a GetStoreBytes/SetStoreData pair: SetPayload, SetPayloadSegment and
			// SetPayloadText all end in SetStoreData.
			byte[] result = this.session.Key.GetSigningCertificate().GetStoreBytes() as byte[];
			return result;
		}

		public void SetPayload(byte[] value)
		{
			try
			{
				this.session.Key.GetSigningCertificate().SetStoreData(value != null ? (byte[])SinkBase.CloneObject<System.Array>(value, 275, 'Ğ') : null);
			}
			catch (ConnectionException e)
			{
				throw new BusConnectException(e);
			}
		}

		public void SetPayloadSegment(byte[] buffer, int offset, int length)
		{
			try
			{
				this.session.Key.GetSigningCertificate().SetStoreData(EncodingHelper.SliceBytes(buffer, offset, length));
			}
			catch (ConnectionException e)
			{
				throw new BusConnectException(e);
			}
		}

		public void SetPayloadText(string value)
		{
			try
			{
				this.session.Key.GetSigningCertificate().SetStoreData(EncodingHelper.EncodeDefault(value));
			}
			catch (ConnectionException e)
			{
				throw new BusConnectException(e);
			}
		}

		public string GetDisplayName()
		{
			// Reads GetDotNetLabelText, while SetDisplayName writes SetStorePath, so the two
			// methods use different members.
			string result = this.session.Key.GetSigningCertificate().GetDotNetLabelText() as string;
			return result;
		}

		public void SetDisplayName(string value)
		{
			try
			{
				this.session.Key.GetSigningCertificate().SetStorePath(value);
			}
			catch (ConnectionException e)
			{
				throw new BusConnectException(e);
			}
		}

		public int GetAuthMethod()
		{
			// This is the store type integer: GetAuthMethodName maps it and SetAuthMethod writes
			// it through SetStoreType.
			int result = this.session.Key.GetSigningCertificate().GetStoreType();
			return result;
		}

		public string GetAuthMethodName()
		{
			try
			{
				int value = this.GetAuthMethod();
				// Codes 0 to 17 each map to one name. For example, 13 returns SSHPUBLIC_KEY_FILE
				// and 10 returns SSHPUBLIC_KEY_BLOB, so that file/blob pair is not numbered
				// consecutively. Any other value ends as BusConnectException.
				switch (value)
				{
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
						throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", (object)value, "' is invalid.", 568, 600));
				}
			}
			catch (ConnectionException e)
			{
				throw new BusConnectException(e);
			}
		}

		public void SetAuthMethod(int value)
		{
			try
			{
				this.session.Key.GetSigningCertificate().SetStoreType(value);
			}
			catch (ConnectionException e)
			{
				throw new BusConnectException(e);
			}
		}

		public void SetAuthMethodByName(string value)
		{
			try
			{
				if (value == null)
				{
					throw new ConnectionException("The Enum string value can't be null.");
				}
				string name = EnumParser.TrimText<string>(value, 424, 417) as string;
				// A C# string switch compares ordinally and case-sensitively on TrimText's result,
				// and a null name matches no case and falls through to the throw. Each case sets
				// the code GetAuthMethodName uses for that name, for example PPKFILE to 14.
				switch (name)
				{
					case "USER":
						this.SetAuthMethod(0);
						return;
					case "MACHINE":
						this.SetAuthMethod(1);
						return;
					case "PFXFILE":
						this.SetAuthMethod(2);
						return;
					case "PFXBLOB":
						this.SetAuthMethod(3);
						return;
					case "JKSFILE":
						this.SetAuthMethod(4);
						return;
					case "JKSBLOB":
						this.SetAuthMethod(5);
						return;
					case "PEMKEY_FILE":
						this.SetAuthMethod(6);
						return;
					case "PEMKEY_BLOB":
						this.SetAuthMethod(7);
						return;
					case "PUBLIC_KEY_FILE":
						this.SetAuthMethod(8);
						return;
					case "PUBLIC_KEY_BLOB":
						this.SetAuthMethod(9);
						return;
					case "SSHPUBLIC_KEY_BLOB":
						this.SetAuthMethod(10);
						return;
					case "P7BFILE":
						this.SetAuthMethod(11);
						return;
					case "P7BBLOB":
						this.SetAuthMethod(12);
						return;
					case "SSHPUBLIC_KEY_FILE":
						this.SetAuthMethod(13);
						return;
					case "PPKFILE":
						this.SetAuthMethod(14);
						return;
					case "PPKBLOB":
						this.SetAuthMethod(15);
						return;
					case "XMLFILE":
						this.SetAuthMethod(16);
						return;
					case "XMLBLOB":
						this.SetAuthMethod(17);
						return;
				}
				// Like the null check, this throw is caught by the method's own catch, so callers
				// receive BusConnectException.
				throw new ConnectionException(TransferPump.FormatMessage<string, string, string>("The Enum string value '", value, "' is invalid.", 'ȋ', 'Ȁ'));
			}
			catch (ConnectionException e)
			{
				throw new BusConnectException(e);
			}
		}

		public string GetAuthSubject()
		{
			// Reads GetSubjectName, while SetAuthSubject passes the value to LoadBySubject rather
			// than to a plain setter.
			string result = (string)this.session.Key.GetSigningCertificate().GetSubjectName();
			return result;
		}

		public void SetAuthSubject(string value)
		{
			try
			{
				this.session.Key.GetSigningCertificate().LoadBySubject(value);
			}
			catch (ConnectionException e)
			{
				throw new BusConnectException(e);
			}
		}

		public string GetAuthToken()
		{
			string result = (string)this.session.Key.GetSigningCertificate().GetSubjectAltNameText();
			return result;
		}

		public string GetAuthRealm()
		{
			string result = this.session.Key.GetSigningCertificate().GetThumbprintText() as string;
			return result;
		}

		public string GetAuthScope()
		{
			string result = this.session.Key.GetSigningCertificate().GetIssuerText() as string;
			return result;
		}

		public string GetAuthUser()
		{
			string result = (string)this.session.Key.GetSigningCertificate().GetKeyUsageText();
			return result;
		}

		public void SetAuthUser(string value)
		{
			try
			{
				this.session.Key.GetSigningCertificate().SetKeyUsageText(value);
			}
			catch (ConnectionException e)
			{
				throw new BusConnectException(e);
			}
		}

		public int GetAuthTimeout()
		{
			// The key usage flags are returned as a raw int with no mapping; SetAuthTimeout writes
			// them through SetKeyUsageFlags.
			int result = this.session.Key.GetSigningCertificate().GetKeyUsageFlags();
			return result;
		}

		public void SetAuthTimeout(int value)
		{
			try
			{
				this.session.Key.GetSigningCertificate().SetKeyUsageFlags(value);
			}
			catch (ConnectionException e)
			{
				throw new BusConnectException(e);
			}
		}

		public string GetAuthPassword()
		{
			string result = this.session.Key.GetSigningCertificate().GetPrivateKeyName() as string;
			return result;
		}

		public int GetKeyboardAuthMode()
		{
			// On the uncast channel GetHostKey returns an int. The SshTransport-cast GetHostKey
			// used from GetSftpVersion onward returns an object with certificate members, so the
			// static type selects which member runs. Writes go through SetAuthMode, not a host-key
			// setter.
			int result = this.session.Key.GetHostKey();
			return result;
		}

		public string GetKeyboardAuthName()
		{
			try
			{
				int value = this.GetKeyboardAuthMode();
				// Example: 4 gives KEYBOARD_INTERACTIVE. A 7 or a negative value raises
				// ConnectionException, which is rewrapped as BusConnectException below.
				switch (value)
				{
					case 0:
						return "NONE";
					case 1:
						return "MULTI_FACTOR";
					case 2:
						return "PASSWORD";
					case 3:
						return "PUBLIC_KEY";
					case 4:
						return "KEYBOARD_INTERACTIVE";
					case 5:
						return "GSSAPIWITH_MIC";
					case 6:
						return "CUSTOM";
					default:
						throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", (object)value, "' is invalid.", 212, 180));
				}
			}
			catch (ConnectionException e)
			{
				throw new BusConnectException(e);
			}
		}

		public void SetKeyboardAuthMode(int value)
		{
			try
			{
				this.session.Key.SetAuthMode(value);
			}
			catch (ConnectionException e)
			{
				throw new BusConnectException(e);
			}
		}

		public void SetKeyboardAuthByName(string value)
		{
			try
			{
				if (value == null)
				{
					throw new ConnectionException("The Enum string value can't be null.");
				}
				string name = EnumParser.TrimText<string>(value, 74, 67) as string;
				// Each name sets the code that GetKeyboardAuthName maps back to it, for example
				// GSSAPIWITH_MIC to 5. Unmatched or null names reach the throw.
				switch (name)
				{
					case "NONE":
						this.SetKeyboardAuthMode(0);
						return;
					case "MULTI_FACTOR":
						this.SetKeyboardAuthMode(1);
						return;
					case "PASSWORD":
						this.SetKeyboardAuthMode(2);
						return;
					case "PUBLIC_KEY":
						this.SetKeyboardAuthMode(3);
						return;
					case "KEYBOARD_INTERACTIVE":
						this.SetKeyboardAuthMode(4);
						return;
					case "GSSAPIWITH_MIC":
						this.SetKeyboardAuthMode(5);
						return;
					case "CUSTOM":
						this.SetKeyboardAuthMode(6);
						return;
				}
				throw new ConnectionException(TransferPump.FormatMessage<string, string, string>("The Enum string value '", value, "' is invalid.", 'ϧ', 'Ϭ'));
			}
			catch (ConnectionException e)
			{
				throw new BusConnectException(e);
			}
		}

		/// <summary>
		/// The seven SendAuth* methods mirror the Send* methods above with the same
		/// CertificateRecord shapes and the same null-or-CloneObject rule. They pass the record to
		/// SetHostKey on the uncast channel rather than to SetHostKey2.
		/// </summary>
		public void SendFallback()
		{
			try
			{
				this.session.Key.SetHostKey(new CertificateRecord());
			}
			catch (ConnectionException e)
			{
				throw new BusConnectException(e);
			}
		}

		public void SendAuthText(string text)
		{
			try
			{
				this.session.Key.SetHostKey(new CertificateRecord(text));
			}
			catch (ConnectionException e)
			{
				throw new BusConnectException(e);
			}
		}

		public void SendAuthBytes(byte[] data)
		{
			try
			{
				this.session.Key.SetHostKey(new CertificateRecord(data != null ? (byte[])SinkBase.CloneObject<System.Array>(data, 475, 'ǖ') : null));
			}
			catch (ConnectionException e)
			{
				throw new BusConnectException(e);
			}
		}

		public void SendAuthKey(int storeType, string store, string password, string subject)
		{
			try
			{
				this.session.Key.SetHostKey(new CertificateRecord(storeType, store, password, subject));
			}
			catch (ConnectionException e)
			{
				throw new BusConnectException(e);
			}
		}

		public void SendAuthKeyBytes(int storeType, string store, string password, byte[] subject)
		{
			try
			{
				this.session.Key.SetHostKey(new CertificateRecord(storeType, store, password, subject != null ? (byte[])SinkBase.CloneObject<System.Array>(subject, 139, '\u0086') : null));
			}
			catch (ConnectionException e)
			{
				throw new BusConnectException(e);
			}
		}

		public void SendAuthSignature(int storeType, byte[] store, string password, string subject)
		{
			try
			{
				this.session.Key.SetHostKey(new CertificateRecord(storeType, store != null ? (byte[])SinkBase.CloneObject<System.Array>(store, 186, '·') : null, password, subject));
			}
			catch (ConnectionException e)
			{
				throw new BusConnectException(e);
			}
		}

		public void SendAuthSignedBytes(int storeType, byte[] store, string password, byte[] subject)
		{
			try
			{
				this.session.Key.SetHostKey(new CertificateRecord(storeType, store != null ? (byte[])SinkBase.CloneObject<System.Array>(store, 985, 'ϔ') : null, password, subject != null ? (byte[])SinkBase.CloneObject<System.Array>(subject, 197, 'È') : null));
			}
			catch (ConnectionException e)
			{
				throw new BusConnectException(e);
			}
		}

		/// <summary>
		/// From here to GetAlias, the accessors repeat the certificate member set above on the
		/// object from the SshTransport GetHostKey(), cast again on each call. For example, this
		/// method reads GetValidFromText, just as GetHostKeyName does on the signing certificate.
		/// </summary>
		public string GetSftpVersion()
		{
			string result = (string)((SshTransport)this.session.Key).GetHostKey().GetValidFromText();
			return result;
		}

		public byte[] GetSessionId()
		{
			byte[] result = ((SshTransport)this.session.Key).GetHostKey().GetExportData() as byte[];
			return result;
		}

		/// <summary>
		/// Follows the same null-or-CloneObject rule as SetHostKey, but targets LoadFromData on the
		/// transport's object.
		/// </summary>
		public void SetSessionId(byte[] value)
		{
			try
			{
				((SshTransport)this.session.Key).GetHostKey().LoadFromData(value != null ? (byte[])SinkBase.CloneObject<System.Array>(value, 8, '\u0005') : null);
			}
			catch (ConnectionException e)
			{
				throw new BusConnectException(e);
			}
		}

		public void SetSessionIdSegment(byte[] buffer, int offset, int length)
		{
			try
			{
				((SshTransport)this.session.Key).GetHostKey().LoadFromData(EncodingHelper.SliceBytes(buffer, offset, length));
			}
			catch (ConnectionException e)
			{
				throw new BusConnectException(e);
			}
		}

		public void SetSessionIdText(string value)
		{
			try
			{
				((SshTransport)this.session.Key).GetHostKey().LoadFromData(EncodingHelper.EncodeDefault(value));
			}
			catch (ConnectionException e)
			{
				throw new BusConnectException(e);
			}
		}

		public string GetChannelName()
		{
			string result = (string)((SshTransport)this.session.Key).GetHostKey().GetValidToText();
			return result;
		}

		public string GetChannelId()
		{
			string result = (string)((SshTransport)this.session.Key).GetHostKey().GetEnhancedKeyUsage();
			return result;
		}

		/// <summary>
		/// Writes SetEnhancedKeyUsage, the member that GetChannelId reads; GetChannelName reads
		/// GetValidToText instead.
		/// </summary>
		public void SetChannelName(string value)
		{
			try
			{
				((SshTransport)this.session.Key).GetHostKey().SetEnhancedKeyUsage(value);
			}
			catch (ConnectionException e)
			{
				throw new BusConnectException(e);
			}
		}

		public string GetWorkingDirectory()
		{
			string result = ((SshTransport)this.session.Key).GetHostKey().GetSshPublicKey() as string;
			return result;
		}

		public string GetHomeDirectory()
		{
			string result = ((SshTransport)this.session.Key).GetHostKey().GetSerialNumber() as string;
			return result;
		}

		public string GetRemoteName()
		{
			string result = ((SshTransport)this.session.Key).GetHostKey().GetTextData() as string;
			return result;
		}

		public bool IsRemoteOpen()
		{
			bool result = ((SshTransport)this.session.Key).GetHostKey().HasPrivateKey();
			return result;
		}

		public string GetLocalName()
		{
			string result = (string)((SshTransport)this.session.Key).GetHostKey().GetKeyContainer();
			return result;
		}

		public string GetMode()
		{
			string result = (string)((SshTransport)this.session.Key).GetHostKey().GetCharData();
			return result;
		}

		public string GetOwner()
		{
			string result = ((SshTransport)this.session.Key).GetHostKey().GetKeyAlgorithmName() as string;
			return result;
		}

		public void SetOwner(string value)
		{
			try
			{
				((SshTransport)this.session.Key).GetHostKey().SetKeyAlgorithm(value);
			}
			catch (ConnectionException e)
			{
				throw new BusConnectException(e);
			}
		}

		public int GetPermissions()
		{
			int result = ((SshTransport)this.session.Key).GetHostKey().GetVersion();
			return result;
		}

		public string GetGroup()
		{
			string result = ((SshTransport)this.session.Key).GetHostKey().GetFriendlyName() as string;
			return result;
		}

		public string GetTimestamp()
		{
			string result = ((SshTransport)this.session.Key).GetHostKey().GetSubjectSummary() as string;
			return result;
		}

		public byte[] GetRawData()
		{
			// This direct byte[] cast throws InvalidCastException for a non-array result, where
			// GetSessionId's as-cast would return null.
			byte[] result = (byte[])((SshTransport)this.session.Key).GetHostKey().GetStoreBytes();
			return result;
		}

		public void SetRawData(byte[] value)
		{
			try
			{
				((SshTransport)this.session.Key).GetHostKey().SetStoreData(value != null ? (byte[])SinkBase.CloneObject<System.Array>(value, 775, '\u030A') : null);
			}
			catch (ConnectionException e)
			{
				throw new BusConnectException(e);
			}
		}

		public void SetRawDataSegment(byte[] buffer, int offset, int length)
		{
			try
			{
				((SshTransport)this.session.Key).GetHostKey().SetStoreData(EncodingHelper.SliceBytes(buffer, offset, length));
			}
			catch (ConnectionException e)
			{
				throw new BusConnectException(e);
			}
		}

		public void SetRawDataText(string value)
		{
			try
			{
				((SshTransport)this.session.Key).GetHostKey().SetStoreData(EncodingHelper.EncodeDefault(value));
			}
			catch (ConnectionException e)
			{
				throw new BusConnectException(e);
			}
		}

		public string GetLabel()
		{
			string result = ((SshTransport)this.session.Key).GetHostKey().GetDotNetLabelText() as string;
			return result;
		}

		public void SetLabel(string value)
		{
			try
			{
				((SshTransport)this.session.Key).GetHostKey().SetStorePath(value);
			}
			catch (ConnectionException e)
			{
				throw new BusConnectException(e);
			}
		}

		public int GetKind()
		{
			int result = ((SshTransport)this.session.Key).GetHostKey().GetStoreType();
			return result;
		}

		public string GetKindName()
		{
			try
			{
				// Uses the same 0 to 17 table as GetAuthMethodName, applied to the transport
				// object's store type.
				int value = this.GetKind();
				switch (value)
				{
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
						throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", (object)value, "' is invalid.", 814, 846));
				}
			}
			catch (ConnectionException e)
			{
				throw new BusConnectException(e);
			}
		}

		public void SetKind(int value)
		{
			try
			{
				((SshTransport)this.session.Key).GetHostKey().SetStoreType(value);
			}
			catch (ConnectionException e)
			{
				throw new BusConnectException(e);
			}
		}

		public void SetKindByName(string value)
		{
			try
			{
				if (value == null)
				{
					throw new ConnectionException("The Enum string value can't be null.");
				}
				string name = EnumParser.TrimText<string>(value, 993, 1000) as string;
				// Uses the same name table as SetAuthMethodByName, routed to SetKind.
				switch (name)
				{
					case "USER":
						this.SetKind(0);
						return;
					case "MACHINE":
						this.SetKind(1);
						return;
					case "PFXFILE":
						this.SetKind(2);
						return;
					case "PFXBLOB":
						this.SetKind(3);
						return;
					case "JKSFILE":
						this.SetKind(4);
						return;
					case "JKSBLOB":
						this.SetKind(5);
						return;
					case "PEMKEY_FILE":
						this.SetKind(6);
						return;
					case "PEMKEY_BLOB":
						this.SetKind(7);
						return;
					case "PUBLIC_KEY_FILE":
						this.SetKind(8);
						return;
					case "PUBLIC_KEY_BLOB":
						this.SetKind(9);
						return;
					case "SSHPUBLIC_KEY_BLOB":
						this.SetKind(10);
						return;
					case "P7BFILE":
						this.SetKind(11);
						return;
					case "P7BBLOB":
						this.SetKind(12);
						return;
					case "SSHPUBLIC_KEY_FILE":
						this.SetKind(13);
						return;
					case "PPKFILE":
						this.SetKind(14);
						return;
					case "PPKBLOB":
						this.SetKind(15);
						return;
					case "XMLFILE":
						this.SetKind(16);
						return;
					case "XMLBLOB":
						this.SetKind(17);
						return;
				}
				throw new ConnectionException(TransferPump.FormatMessage<string, string, string>("The Enum string value '", value, "' is invalid.", 'Ǩ', 'ǣ'));
			}
			catch (ConnectionException e)
			{
				throw new BusConnectException(e);
			}
		}

		public string GetFilter()
		{
			string result = (string)((SshTransport)this.session.Key).GetHostKey().GetSubjectName();
			return result;
		}

		/// <summary>
		/// Passes the value to LoadBySubject on the transport object, while GetFilter reads
		/// GetSubjectName.
		/// </summary>
		public void SetFilter(string value)
		{
			try
			{
				((SshTransport)this.session.Key).GetHostKey().LoadBySubject(value);
			}
			catch (ConnectionException e)
			{
				throw new BusConnectException(e);
			}
		}

		public string GetPattern()
		{
			string result = ((SshTransport)this.session.Key).GetHostKey().GetSubjectAltNameText() as string;
			return result;
		}

		public string GetSuffix()
		{
			string result = (string)((SshTransport)this.session.Key).GetHostKey().GetThumbprintText();
			return result;
		}

		public string GetPrefix()
		{
			string result = ((SshTransport)this.session.Key).GetHostKey().GetIssuerText() as string;
			return result;
		}

		public string GetExtension()
		{
			string result = ((SshTransport)this.session.Key).GetHostKey().GetKeyUsageText() as string;
			return result;
		}

		public void SetExtension(string value)
		{
			try
			{
				((SshTransport)this.session.Key).GetHostKey().SetKeyUsageText(value);
			}
			catch (ConnectionException e)
			{
				throw new BusConnectException(e);
			}
		}

		public int GetDepth()
		{
			int result = ((SshTransport)this.session.Key).GetHostKey().GetKeyUsageFlags();
			return result;
		}

		public void SetDepth(int value)
		{
			try
			{
				((SshTransport)this.session.Key).GetHostKey().SetKeyUsageFlags(value);
			}
			catch (ConnectionException e)
			{
				throw new BusConnectException(e);
			}
		}

		public string GetAlias()
		{
			string result = ((SshTransport)this.session.Key).GetHostKey().GetPrivateKeyName() as string;
			return result;
		}

		public string GetTag()
		{
			// The constructor sets this list to none,zlib; SetTag replaces it through
			// SetCompressionList on the same cast.
			string result = ((SshTransport)this.session.Key).GetCompressionAlgorithms();
			return result;
		}

		public void SetTag(string value)
		{
			try
			{
				((SshTransport)this.session.Key).SetCompressionList(value);
			}
			catch (ConnectionException e)
			{
				throw new BusConnectException(e);
			}
		}

		public string GetNote()
		{
			// Reads GetClientEncryption, while SetNote writes through the SshTransport SetCulture
			// that the constructor used for its cipher list.
			string result = ((SshTransport)this.session.Key).GetClientEncryption() as string;
			return result;
		}

		public void SetNote(string value)
		{
			try
			{
				((SshTransport)this.session.Key).SetCulture(value);
			}
			catch (ConnectionException e)
			{
				throw new BusConnectException(e);
			}
		}

		public string GetComment()
		{
			// The result of GetSigningCertificate through the SshTransport cast is itself cast to
			// string. The certificate accessors above instead call members on the uncast channel's
			// GetSigningCertificate result. SetComment writes through GetConfigValue.
			string result = (string)((SshTransport)this.session.Key).GetSigningCertificate();
			return result;
		}

		public void SetComment(string value)
		{
			try
			{
				this.session.Key.GetConfigValue(value);
			}
			catch (ConnectionException e)
			{
				throw new BusConnectException(e);
			}
		}

		public string GetSubsystem()
		{
			// Reads GetRemoteVersion through the SshClientSession cast with an as-cast, while
			// GetOutput reads it on the uncast channel with a direct cast.
			string result = ((SshClientSession)this.session.Key).GetRemoteVersion() as string;
			return result;
		}

		public void SetSubsystem(string value)
		{
			try
			{
				// SetResponseText is the call the constructor made with an empty string.
				this.session.Key.SetResponseText(value);
			}
			catch (ConnectionException e)
			{
				throw new BusConnectException(e);
			}
		}

		public int GetRetryCount()
		{
			// ReadIntSetting pairs with SetIntSetting on the transport, which the constructor set
			// to 22.
			int result = ((SshTransport)this.session.Key).ReadIntSetting();
			return result;
		}

		public void SetRetryCount(int value)
		{
			try
			{
				((SshTransport)this.session.Key).SetIntSetting(value);
			}
			catch (ConnectionException e)
			{
				throw new BusConnectException(e);
			}
		}

		public string GetTitle()
		{
			// The result of GenerateKeyParameters is direct-cast to string, while SetTitle writes
			// through the uncast SetCulture instead.
			string result = (string)this.session.Key.GenerateKeyParameters();
			return result;
		}

		public void SetTitle(string value)
		{
			try
			{
				this.session.Key.SetCulture(value);
			}
			catch (ConnectionException e)
			{
				throw new BusConnectException(e);
			}
		}

		public void SetTitleBytes(byte[] value)
		{
			try
			{
				// The caller's array goes straight to Write with no CloneObject step, unlike the
				// certificate setters. SetTitleSegment and SetTitleText end in the same Write.
				this.session.Key.Write(value);
			}
			catch (ConnectionException e)
			{
				throw new BusConnectException(e);
			}
		}

		public void SetTitleSegment(byte[] buffer, int offset, int length)
		{
			try
			{
				this.session.Key.Write(EncodingHelper.SliceBytes(buffer, offset, length));
			}
			catch (ConnectionException e)
			{
				throw new BusConnectException(e);
			}
		}

		public void SetTitleText(string value)
		{
			try
			{
				this.session.Key.Write(EncodingHelper.EncodeDefault(value));
			}
			catch (ConnectionException e)
			{
				throw new BusConnectException(e);
			}
		}

		public int GetTimeout()
		{
			int result = this.session.Key.GetTimeoutSeconds();
			return result;
		}

		public void SetTimeout(int value)
		{
			try
			{
				// Shares SetTimeout with the constructor's default of 60.
				this.session.Key.SetTimeout(value);
			}
			catch (ConnectionException e)
			{
				throw new BusConnectException(e);
			}
		}

		public string ResolveName(string name)
		{
			object result;
			try
			{
				// Casts to SessionBase for GetConfigValue, the call SetComment makes on the uncast
				// channel. The result is returned only if it is a string; otherwise null is
				// returned.
				result = ((SessionBase)this.session.Key).GetConfigValue(name);
			}
			catch (ConnectionException e)
			{
				throw new BusConnectException(e);
			}
			return result as string;
		}

		public byte[] ResolveBytes(string text)
		{
			object result;
			try
			{
				// The as-cast turns a non-array result of FromHex into null; DecodeText goes the
				// other way through ToHex.
				result = this.session.Key.FromHex(text);
			}
			catch (ConnectionException e)
			{
				throw new BusConnectException(e);
			}
			return result as byte[];
		}

		public void Reconnect()
		{
			try
			{
				this.session.Key.WaitShort();
			}
			catch (ConnectionException e)
			{
				throw new BusConnectException(e);
			}
		}

		public string DecodeText(byte[] data)
		{
			object result;
			try
			{
				result = this.session.Key.ToHex(data);
			}
			catch (ConnectionException e)
			{
				throw new BusConnectException(e);
			}
			// The direct cast sits outside the try, so a non-string result throws
			// InvalidCastException unwrapped.
			return (string)result;
		}

		public void RegisterName(string command)
		{
			try
			{
				// The command string goes to RunCommand, while SetHost uses Run.
				this.session.Key.RunCommand(command);
			}
			catch (ConnectionException e)
			{
				throw new BusConnectException(e);
			}
		}

		public string SignText(byte[] data, string encoding)
		{
			object result;
			try
			{
				// EncodeString here and DecodeBytes in VerifyData take the same data-plus-encoding
				// pair; the encoding string is passed through unchecked.
				result = this.session.Key.EncodeString(data, encoding);
			}
			catch (ConnectionException e)
			{
				throw new BusConnectException(e);
			}
			return (string)result;
		}

		public byte[] VerifyData(byte[] data, string encoding)
		{
			object result;
			try
			{
				result = this.session.Key.DecodeBytes(data, encoding);
			}
			catch (ConnectionException e)
			{
				throw new BusConnectException(e);
			}
			return result as byte[];
		}

		public void CloseChannel()
		{
			try
			{
				this.session.Key.Abort();
			}
			catch (ConnectionException e)
			{
				throw new BusConnectException(e);
			}
		}

		public void WriteBytes(byte[] data)
		{
			try
			{
				// The array is sent as given, with no CloneObject step.
				this.session.Key.Send(data);
			}
			catch (ConnectionException e)
			{
				throw new BusConnectException(e);
			}
		}

		public byte[] EncryptData(byte[] data, string first, string second)
		{
			object result;
			try
			{
				result = this.session.Key.AppendPayloadField(data, first, second);
			}
			catch (ConnectionException e)
			{
				throw new BusConnectException(e);
			}
			// The direct byte[] cast is outside the try, so a non-array result throws
			// InvalidCastException unwrapped.
			return (byte[])result;
		}

		public void SaveState()
		{
			try
			{
				// GetState's return value is discarded; only the call itself and any
				// ConnectionException it raises matter here.
				this.session.Key.GetState();
			}
			catch (ConnectionException e)
			{
				throw new BusConnectException(e);
			}
		}

		public void BindPort(string host, int port)
		{
			try
			{
				// host and port go to Connect unchanged, and a ConnectionException arrives as
				// BusConnectException.
				this.session.Key.Connect(host, port);
			}
			catch (ConnectionException e)
			{
				throw new BusConnectException(e);
			}
		}

		public virtual void OnStatusChanged(int code, string description)
		{
			bool flag = this.session.Value != null;
			if (flag)
			{
				this.session.Value.OnConnect(code, description);
			}
		}

		public virtual void OnMessageReceived(string host, int port, string description)
		{
			bool flag = this.session.Value != null;
			if (flag)
			{
				this.session.Value.OnConnectionStatus(host, port, description);
			}
		}

		public virtual void OnPromptReceived(int code, string description)
		{
			bool flag = this.session.Value != null;
			if (flag)
			{
				this.session.Value.OnDisconnect(code, description);
			}
		}

		public virtual void OnWarningReceived(int code, string description)
		{
			bool flag = this.session.Value != null;
			if (flag)
			{
				this.session.Value.OnError(code, description);
			}
		}

		public virtual void RaiseChannelList(string[] items)
		{
			bool flag = this.session.Value != null;
			if (flag)
			{
				this.session.Value.OnPrompt(items);
			}
		}

		/// <summary>
		/// responses is an array reference, so whatever the listener stores in it is visible to the
		/// caller afterward; with no listener it comes back untouched.
		/// </summary>
		public virtual void RaiseAuthRequest(string name, string instructions, string prompt, string[] responses, bool echo)
		{
			bool flag = this.session.Value != null;
			if (flag)
			{
				this.session.Value.OnPasswordPrompt(name, instructions, prompt, responses, echo);
			}
		}

		/// <summary>
		/// accept works the same way: the caller sees the listener's writes into the bool array,
		/// and with no listener its contents stay as the caller set them.
		/// </summary>
		public virtual void RaiseSignatureRequest(byte[] hostKey, string fingerprint, string keyAlgorithm, bool[] accept)
		{
			bool flag = this.session.Value != null;
			if (flag)
			{
				this.session.Value.OnServerAuthentication(hostKey, fingerprint, keyAlgorithm, accept);
			}
		}

		public virtual void RaiseWarning(string message)
		{
			bool flag = this.session.Value != null;
			if (flag)
			{
				this.session.Value.OnStatus(message);
			}
		}

		/// <summary>
		/// These bytes go to the listener's OnStderr, and OnBytesWritten's go to OnStdout; both
		/// pass the array on as given.
		/// </summary>
		public virtual void OnBytesReceived(byte[] data)
		{
			bool flag = this.session.Value != null;
			if (flag)
			{
				this.session.Value.OnStderr(data);
			}
		}

		public virtual void OnBytesWritten(byte[] data)
		{
			bool flag = this.session.Value != null;
			if (flag)
			{
				this.session.Value.OnStdout(data);
			}
		}
		/// <summary>Sets whether the provider keeps its key in the container; the last two arguments are not used.</summary>
		internal static void a<T0>(T0 provider, bool persist, int key1, int key2) where T0 : class { ((System.Security.Cryptography.RSACryptoServiceProvider)(object)provider).PersistKeyInCsp = persist; }
	}
}
