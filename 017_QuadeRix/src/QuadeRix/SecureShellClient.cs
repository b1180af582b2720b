namespace QuadeRix
{
	using System;
	using System.Collections.Generic;
	using System.IO;

	public class SecureShellClient : IDocumentSink, IBaseSink, IDisposable
	{
		public const int AuthNone = 0;

		public const int AuthMultiFactor = 1;

		public const int AuthPassword = 2;

		public const int AuthPublicKey = 3;

		public const int AuthKeyboardInteractive = 4;

		public const int AuthGssapiWithMic = 5;

		public const int AuthCustom = 6;

		private ScpFileTransfer transfer;

		private MelmeTro.XmlOps.Open.HandleHolder sinkHolder;

		public SecureShellClient() : this(null)
		{
		}

		public SecureShellClient(IPublicChunkSink listener)
		{
			this.transfer = null;
			this.sinkHolder.Handle = (IPublicChunkSink)null;
			this.sinkHolder.Handle = listener as IPublicChunkSink;
			try
			{
				this.transfer = new ScpFileTransfer(this, this);
				this.transfer.ParseIntValue2("0600");
				this.transfer.GetConfigValue("");
				this.transfer.SetLocalPort(0);
				this.transfer.SetReady(false);
				this.transfer.SetRemoteFile("");
				this.transfer.AddSignedElementId("");
				this.transfer.SetAuthMode(2);
				this.transfer.SetCompressionList("none,zlib");
				((SshTransport)this.transfer).SetCulture("aes256-ctr,aes192-ctr,aes128-ctr,aes256-cbc,aes192-cbc,aes128-cbc,3des-ctr,3des-cbc,blowfish-cbc,arcfour256,arcfour128,arcfour,cast128-cbc,aes256-gcm@openssh.com,aes128-gcm@openssh.com");
				((SshTransport)this.transfer).GetConfigValue("");
				this.transfer.SetResponseText("");
				((SshTransport)this.transfer).SetIntSetting(22);
				this.transfer.SetCulture("");
				this.transfer.SetTimeout(60);
			}
			catch (ConnectionException)
			{
			}
		}

		public void Dispose()
		{
			if (this.transfer != null)
			{
				this.transfer.Dispose();
				this.transfer = null;
			}
		}

		public void SetListener(IPublicChunkSink listener)
		{
			this.sinkHolder.Handle = listener as IPublicChunkSink;
		}

		public bool IsOpen()
		{
			bool functionReturnValue = this.transfer.IsSessionConnected();
			return functionReturnValue;
		}

		public void SetStrictMode(bool value)
		{
			try
			{
				this.transfer.OpenConnection(value);
			}
			catch (ConnectionException exception)
			{
				ConnectionException exception1 = exception;
				throw new BusConnectException(exception1);
			}
		}

		public string GetBanner()
		{
			object value = this.transfer.GetSigningCertificate2();
			return (string)value;
		}

		public void SetLocale(string value)
		{
			try
			{
				this.transfer.ParseIntValue2(value);
			}
			catch (ConnectionException exception)
			{
				ConnectionException exception1 = exception;
				throw new BusConnectException(exception1);
			}
		}

		public void SendDefaultRequest()
		{
			try
			{
				this.transfer.ChangeFirewall(new FirewallSettings());
			}
			catch (ConnectionException exception)
			{
				ConnectionException exception1 = exception;
				throw new BusConnectException(exception1);
			}
		}

		public bool IsCompressionEnabled()
		{
			bool value = this.transfer.GetFirewallConfig().GetFrameworkLabel();
			return value;
		}

		public void SetCompressionEnabled(bool value)
		{
			try
			{
				this.transfer.GetFirewallConfig().SetAutoDetect(value);
			}
			catch (ConnectionException exception)
			{
				ConnectionException exception1 = exception;
				throw new BusConnectException(exception1);
			}
		}

		public int GetProxyMode()
		{
			int value = this.transfer.GetFirewallConfig().GetFirewallType();
			return value;
		}

		public string GetProxyModeName()
		{
			int mode;
			string str;
			try
			{
				mode = this.GetProxyMode();
				switch (mode)
				{
					case 0:
						str = "NONE";
						break;
					case 1:
						str = "TUNNEL";
						break;
					case 2:
						str = "SOCKS4";
						break;
					case 3:
						str = "SOCKS5";
						break;
					default:
						throw new ConnectionException(string.Concat(new object[] { "The Enum value '", mode, "' is invalid." }));
				}
			}
			catch (ConnectionException exception)
			{
				ConnectionException exception1 = exception;
				throw new BusConnectException(exception1);
			}
			return str;
		}

		public void SetProxyMode(int value)
		{
			try
			{
				this.transfer.GetFirewallConfig().SetFirewallType(value);
			}
			catch (ConnectionException exception)
			{
				ConnectionException exception1 = exception;
				throw new BusConnectException(exception1);
			}
		}

		public void SetProxyModeByName(string value)
		{
			try
			{
				if (value == null)
				{
					throw new ConnectionException("The Enum string value can't be null.");
				}
				object obj = EnumParser.TrimText<string>(value, 309, 316);
				if (obj is string)
				{
					if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>((string)obj, "NONE", 'ǈ', 'ǵ'))
					{
						this.SetProxyMode(0);
						return;
					}
					if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(obj as string, "TUNNEL", '̑', '̬'))
					{
						this.SetProxyMode(1);
						return;
					}
					if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>((string)obj, "SOCKS4", 'ȩ', 'Ȕ'))
					{
						this.SetProxyMode(2);
						return;
					}
					if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>((string)obj, "SOCKS5", 'ˏ', '˲'))
					{
						this.SetProxyMode(3);
						return;
					}
				}
				throw new ConnectionException("The Enum string value '" + value + "' is invalid.");
			}
			catch (ConnectionException exception)
			{
				ConnectionException exception1 = exception;
				throw new BusConnectException(exception1);
			}
		}

		public string GetProxyHost()
		{
			object value = this.transfer.GetFirewallConfig().GetHost();
			return value as string;
		}

		public void SetProxyHost(string value)
		{
			try
			{
				this.transfer.GetFirewallConfig().SetHost(value);
			}
			catch (ConnectionException exception)
			{
				ConnectionException exception1 = exception;
				throw new BusConnectException(exception1);
			}
		}

		public string GetProxyUserName()
		{
			object value = this.transfer.GetFirewallConfig().GetPassword();
			return value as string;
		}

		public void SetProxyUserName(string value)
		{
			try
			{
				this.transfer.GetFirewallConfig().SetPassword(value);
			}
			catch (ConnectionException exception)
			{
				ConnectionException exception1 = exception;
				throw new BusConnectException(exception1);
			}
		}

		public int GetProxyPort()
		{
			int value = this.transfer.GetFirewallConfig().GetPort();
			return value;
		}

		public void SetProxyPort(int value)
		{
			try
			{
				this.transfer.GetFirewallConfig().SetPort(value);
			}
			catch (ConnectionException exception)
			{
				ConnectionException exception1 = exception;
				throw new BusConnectException(exception1);
			}
		}

		public string GetProxyPassword()
		{
			object value = this.transfer.GetFirewallConfig().GetUser();
			return value as string;
		}

		public void SetProxyPassword(string value)
		{
			try
			{
				this.transfer.GetFirewallConfig().SetUser(value);
			}
			catch (ConnectionException exception)
			{
				ConnectionException exception1 = exception;
				throw new BusConnectException(exception1);
			}
		}

		public string GetLogin()
		{
			object value = this.transfer.GenerateKeyParameters();
			return value as string;
		}

		public void SetLogin(string value)
		{
			try
			{
				this.transfer.GetConfigValue(value);
			}
			catch (ConnectionException exception)
			{
				ConnectionException exception1 = exception;
				throw new BusConnectException(exception1);
			}
		}

		public string GetHostName()
		{
			object value = this.transfer.GetLocalHost();
			return (string)value;
		}

		public void SetHostName(string value)
		{
			try
			{
				this.transfer.SetLocalHost(value);
			}
			catch (ConnectionException exception)
			{
				ConnectionException exception1 = exception;
				throw new BusConnectException(exception1);
			}
		}

		public int GetRetryCount()
		{
			int value = this.transfer.GetLocalPort();
			return value;
		}

		public void SetRetryCount(int value)
		{
			try
			{
				this.transfer.SetLocalPort(value);
			}
			catch (ConnectionException exception)
			{
				ConnectionException exception1 = exception;
				throw new BusConnectException(exception1);
			}
		}

		public bool IsKeepAliveEnabled()
		{
			bool value = this.transfer.GetDefaultHost();
			return value;
		}

		public void SetKeepAliveEnabled(bool value)
		{
			try
			{
				this.transfer.SetReady(value);
			}
			catch (ConnectionException exception)
			{
				ConnectionException exception1 = exception;
				throw new BusConnectException(exception1);
			}
		}

		public string GetSessionTag()
		{
			object value = this.transfer.GetHostKey();
			return (string)value;
		}

		public void SetSessionTag(string value)
		{
			try
			{
				this.transfer.SetRemoteFile(value);
			}
			catch (ConnectionException exception)
			{
				ConnectionException exception1 = exception;
				throw new BusConnectException(exception1);
			}
		}

		public string GetLocaleName()
		{
			object value = this.transfer.GetRemoteVersion();
			return (string)value;
		}

		public void SetLocaleName(string value)
		{
			try
			{
				this.transfer.AddSignedElementId(value);
			}
			catch (ConnectionException exception)
			{
				ConnectionException exception1 = exception;
				throw new BusConnectException(exception1);
			}
		}

		public void SendEmptyMessage()
		{
			try
			{
				this.transfer.SetHostKey2(new CertificateRecord());
			}
			catch (ConnectionException exception)
			{
				ConnectionException exception1 = exception;
				throw new BusConnectException(exception1);
			}
		}

		public void SendMessage(string value)
		{
			try
			{
				this.transfer.SetHostKey2(new CertificateRecord(value));
			}
			catch (ConnectionException exception)
			{
				ConnectionException exception1 = exception;
				throw new BusConnectException(exception1);
			}
		}

		public void SendMessageBytes(byte[] value)
		{
			try
			{
				this.transfer.SetHostKey2(new CertificateRecord((value != null) ? (byte[])value.Clone() : null));
			}
			catch (ConnectionException exception)
			{
				ConnectionException exception1 = exception;
				throw new BusConnectException(exception1);
			}
		}

		public void SendHeaderMessage(int storeType, string store, string password, string subject)
		{
			try
			{
				this.transfer.SetHostKey2(new CertificateRecord(storeType, store, password, subject));
			}
			catch (ConnectionException exception)
			{
				ConnectionException exception1 = exception;
				throw new BusConnectException(exception1);
			}
		}

		public void SendHeaderMessageBytes(int storeType, string store, string password, byte[] subject)
		{
			try
			{
				this.transfer.SetHostKey2(new CertificateRecord(storeType, store, password, (subject != null) ? (byte[])subject.Clone() : null));
			}
			catch (ConnectionException exception)
			{
				ConnectionException exception1 = exception;
				throw new BusConnectException(exception1);
			}
		}

		public void SendFormattedMessage(int storeType, byte[] store, string password, string subject)
		{
			try
			{
				this.transfer.SetHostKey2(new CertificateRecord(storeType, (store != null) ? (byte[])store.Clone() : null, password, subject));
			}
			catch (ConnectionException exception)
			{
				ConnectionException exception1 = exception;
				throw new BusConnectException(exception1);
			}
		}

		public void SendFormattedMessageBytes(int storeType, byte[] store, string password, byte[] subject)
		{
			try
			{
				this.transfer.SetHostKey2(new CertificateRecord(storeType, (store != null) ? (byte[])store.Clone() : null, password, (subject != null) ? (byte[])subject.Clone() : null));
			}
			catch (ConnectionException exception)
			{
				ConnectionException exception1 = exception;
				throw new BusConnectException(exception1);
			}
		}

		public string GetDataText()
		{
			object value = ((SshClientSession)this.transfer).GetSigningCertificate().GetValidFromText();
			return (string)value;
		}

		public byte[] GetDataBytes()
		{
			object value = ((SshClientSession)this.transfer).GetSigningCertificate().GetExportData();
			return (byte[])value;
		}

		public void SetDataBytes(byte[] value)
		{
			try
			{
				((SshClientSession)this.transfer).GetSigningCertificate().LoadFromData((value != null) ? (byte[])value.Clone() : null);
			}
			catch (ConnectionException exception)
			{
				ConnectionException exception1 = exception;
				throw new BusConnectException(exception1);
			}
		}

		public void SetDataSegment(byte[] data, int offset, int length)
		{
			try
			{
				((SshClientSession)this.transfer).GetSigningCertificate().LoadFromData(EncodingHelper.SliceBytes(data, offset, length));
			}
			catch (ConnectionException exception)
			{
				ConnectionException exception1 = exception;
				throw new BusConnectException(exception1);
			}
		}

		public void SetDataText(string value)
		{
			try
			{
				((SshClientSession)this.transfer).GetSigningCertificate().LoadFromData(EncodingHelper.EncodeDefault(value));
			}
			catch (ConnectionException exception)
			{
				ConnectionException exception1 = exception;
				throw new BusConnectException(exception1);
			}
		}

		public string GetDataAsString()
		{
			object value = ((SshClientSession)this.transfer).GetSigningCertificate().GetValidToText();
			return value as string;
		}

		public string GetDataAlias()
		{
			object value = ((SshClientSession)this.transfer).GetSigningCertificate().GetEnhancedKeyUsage();
			return (string)value;
		}

		public void AppendDataText(string value)
		{
			try
			{
				((SshClientSession)this.transfer).GetSigningCertificate().SetEnhancedKeyUsage(value);
			}
			catch (ConnectionException exception)
			{
				ConnectionException exception1 = exception;
				throw new BusConnectException(exception1);
			}
		}

		public string GetDataLabel()
		{
			object value = ((SshClientSession)this.transfer).GetSigningCertificate().GetSshPublicKey();
			return (string)value;
		}

		public string GetDataName()
		{
			object value = ((SshClientSession)this.transfer).GetSigningCertificate().GetSerialNumber();
			return value as string;
		}

		public string GetDataEnumerable()
		{
			object value = ((SshClientSession)this.transfer).GetSigningCertificate().GetTextData();
			return (string)value;
		}

		public bool IsDataReady()
		{
			bool value = ((SshClientSession)this.transfer).GetSigningCertificate().HasPrivateKey();
			return value;
		}

		public string GetDataComparable()
		{
			object value = ((SshClientSession)this.transfer).GetSigningCertificate().GetKeyContainer();
			return (string)value;
		}

		public string GetDataCharSequence()
		{
			object value = ((SshClientSession)this.transfer).GetSigningCertificate().GetCharData();
			return value as string;
		}

		public string GetDataObject()
		{
			object value = ((SshClientSession)this.transfer).GetSigningCertificate().GetKeyAlgorithmName();
			return value as string;
		}

		public void RemoveDataText(string value)
		{
			try
			{
				((SshClientSession)this.transfer).GetSigningCertificate().SetKeyAlgorithm(value);
			}
			catch (ConnectionException exception)
			{
				ConnectionException exception1 = exception;
				throw new BusConnectException(exception1);
			}
		}

		public int GetDataCount()
		{
			int value = ((SshClientSession)this.transfer).GetSigningCertificate().GetVersion();
			return value;
		}

		public string GetDataComparableText()
		{
			object value = ((SshClientSession)this.transfer).GetSigningCertificate().GetFriendlyName();
			return (string)value;
		}

		public string GetDataValue()
		{
			object value = ((SshClientSession)this.transfer).GetSigningCertificate().GetSubjectSummary();
			return (string)value;
		}

		public byte[] GetDataArray()
		{
			object value = ((SshClientSession)this.transfer).GetSigningCertificate().GetStoreBytes();
			return value as byte[];
		}

		public void WriteDataBytes(byte[] value)
		{
			try
			{
				((SshClientSession)this.transfer).GetSigningCertificate().SetStoreData((value != null) ? (byte[])value.Clone() : null);
			}
			catch (ConnectionException exception)
			{
				ConnectionException exception1 = exception;
				throw new BusConnectException(exception1);
			}
		}

		public void WriteDataSegment(byte[] data, int offset, int length)
		{
			try
			{
				((SshClientSession)this.transfer).GetSigningCertificate().SetStoreData(EncodingHelper.SliceBytes(data, offset, length));
			}
			catch (ConnectionException exception)
			{
				ConnectionException exception1 = exception;
				throw new BusConnectException(exception1);
			}
		}

		public void WriteDataText(string value)
		{
			try
			{
				((SshClientSession)this.transfer).GetSigningCertificate().SetStoreData(EncodingHelper.EncodeDefault(value));
			}
			catch (ConnectionException exception)
			{
				ConnectionException exception1 = exception;
				throw new BusConnectException(exception1);
			}
		}

		public string GetDataTag()
		{
			object value = ((SshClientSession)this.transfer).GetSigningCertificate().GetDotNetLabelText();
			return (string)value;
		}

		public void SetDataTag(string value)
		{
			try
			{
				((SshClientSession)this.transfer).GetSigningCertificate().SetStorePath(value);
			}
			catch (ConnectionException exception)
			{
				ConnectionException exception1 = exception;
				throw new BusConnectException(exception1);
			}
		}

		public int GetDataKind()
		{
			int value = ((SshClientSession)this.transfer).GetSigningCertificate().GetStoreType();
			return value;
		}

		public string GetDataKindName()
		{
			int kind;
			string str;
			try
			{
				kind = this.GetDataKind();
				switch (kind)
				{
					case 0:
						str = "USER";
						break;
					case 1:
						str = "MACHINE";
						break;
					case 2:
						str = "PFXFILE";
						break;
					case 3:
						str = "PFXBLOB";
						break;
					case 4:
						str = "JKSFILE";
						break;
					case 5:
						str = "JKSBLOB";
						break;
					case 6:
						str = "PEMKEY_FILE";
						break;
					case 7:
						str = "PEMKEY_BLOB";
						break;
					case 8:
						str = "PUBLIC_KEY_FILE";
						break;
					case 9:
						str = "PUBLIC_KEY_BLOB";
						break;
					case 10:
						str = "SSHPUBLIC_KEY_BLOB";
						break;
					case 11:
						str = "P7BFILE";
						break;
					case 12:
						str = "P7BBLOB";
						break;
					case 13:
						str = "SSHPUBLIC_KEY_FILE";
						break;
					case 14:
						str = "PPKFILE";
						break;
					case 15:
						str = "PPKBLOB";
						break;
					case 16:
						str = "XMLFILE";
						break;
					case 17:
						str = "XMLBLOB";
						break;
					default:
						throw new ConnectionException(string.Concat(new object[] { "The Enum value '", kind, "' is invalid." }));
				}
			}
			catch (ConnectionException exception)
			{
				ConnectionException exception1 = exception;
				throw new BusConnectException(exception1);
			}
			return str;
		}

		public void SetDataKind(int value)
		{
			try
			{
				((SshClientSession)this.transfer).GetSigningCertificate().SetStoreType(value);
			}
			catch (ConnectionException exception)
			{
				ConnectionException exception1 = exception;
				throw new BusConnectException(exception1);
			}
		}

		public void SetDataKindByName(string value)
		{
			try
			{
				if (value == null)
				{
					throw new ConnectionException("The Enum string value can't be null.");
				}
				object obj = EnumParser.TrimText<string>(value, 241, 248);
				if (obj is string)
				{
					if (LookupTables.LookupTable198 == null)
					{
						Dictionary<string, int> kinds = new Dictionary<string, int>(18)
						{
							{ "USER", 0 },
							{ "MACHINE", 1 },
							{ "PFXFILE", 2 },
							{ "PFXBLOB", 3 },
							{ "JKSFILE", 4 },
							{ "JKSBLOB", 5 },
							{ "PEMKEY_FILE", 6 },
							{ "PEMKEY_BLOB", 7 },
							{ "PUBLIC_KEY_FILE", 8 },
							{ "PUBLIC_KEY_BLOB", 9 },
							{ "SSHPUBLIC_KEY_BLOB", 10 },
							{ "P7BFILE", 11 },
							{ "P7BBLOB", 12 },
							{ "SSHPUBLIC_KEY_FILE", 13 },
							{ "PPKFILE", 14 },
							{ "PPKBLOB", 15 },
							{ "XMLFILE", 16 },
							{ "XMLBLOB", 17 }
						};
						LookupTables.LookupTable198 = kinds;
					}
					int num = 0;
					if (LookupTables.LookupTable198.TryGetValue((string)obj, out num))
					{
						switch (num)
						{
							case 0:
							{
								this.SetDataKind(0);
								return;
							}
							case 1:
							{
								this.SetDataKind(1);
								return;
							}
							case 2:
							{
								this.SetDataKind(2);
								return;
							}
							case 3:
							{
								this.SetDataKind(3);
								return;
							}
							case 4:
							{
								this.SetDataKind(4);
								return;
							}
							case 5:
							{
								this.SetDataKind(5);
								return;
							}
							case 6:
							{
								this.SetDataKind(6);
								return;
							}
							case 7:
							{
								this.SetDataKind(7);
								return;
							}
							case 8:
							{
								this.SetDataKind(8);
								return;
							}
							case 9:
							{
								this.SetDataKind(9);
								return;
							}
							case 10:
							{
								this.SetDataKind(10);
								return;
							}
							case 11:
							{
								this.SetDataKind(11);
								return;
							}
							case 12:
							{
								this.SetDataKind(12);
								return;
							}
							case 13:
							{
								this.SetDataKind(13);
								return;
							}
							case 14:
							{
								this.SetDataKind(14);
								return;
							}
							case 15:
							{
								this.SetDataKind(15);
								return;
							}
							case 16:
							{
								this.SetDataKind(16);
								return;
							}
							case 17:
							{
								this.SetDataKind(17);
								return;
							}
						}
					}
				}
				throw new ConnectionException("The Enum string value '" + value + "' is invalid.");
			}
			catch (ConnectionException exception)
			{
				ConnectionException exception1 = exception;
				throw new BusConnectException(exception1);
			}
		}

		public string GetDataLabelText()
		{
			object value = ((SshClientSession)this.transfer).GetSigningCertificate().GetSubjectName();
			return value as string;
		}

		public void SetDataLabel(string value)
		{
			try
			{
				((SshClientSession)this.transfer).GetSigningCertificate().LoadBySubject(value);
			}
			catch (ConnectionException exception)
			{
				ConnectionException exception1 = exception;
				throw new BusConnectException(exception1);
			}
		}

		public string GetDataKey()
		{
			object value = ((SshClientSession)this.transfer).GetSigningCertificate().GetSubjectAltNameText();
			return (string)value;
		}

		public string GetDataHint()
		{
			object value = ((SshClientSession)this.transfer).GetSigningCertificate().GetThumbprintText();
			return (string)value;
		}

		public string GetDataKeyName()
		{
			object value = ((SshClientSession)this.transfer).GetSigningCertificate().GetIssuerText();
			return (string)value;
		}

		public string GetDataDescription()
		{
			object value = ((SshClientSession)this.transfer).GetSigningCertificate().GetKeyUsageText();
			return (string)value;
		}

		public void SetDataDescription(string value)
		{
			try
			{
				((SshClientSession)this.transfer).GetSigningCertificate().SetKeyUsageText(value);
			}
			catch (ConnectionException exception)
			{
				ConnectionException exception1 = exception;
				throw new BusConnectException(exception1);
			}
		}

		public int GetDataIndex()
		{
			int value = ((SshClientSession)this.transfer).GetSigningCertificate().GetKeyUsageFlags();
			return value;
		}

		public void SetDataIndex(int value)
		{
			try
			{
				((SshClientSession)this.transfer).GetSigningCertificate().SetKeyUsageFlags(value);
			}
			catch (ConnectionException exception)
			{
				ConnectionException exception1 = exception;
				throw new BusConnectException(exception1);
			}
		}

		public string GetDataMarker()
		{
			object value = ((SshClientSession)this.transfer).GetSigningCertificate().GetPrivateKeyName();
			return (string)value;
		}

		public int GetAuthMethod()
		{
			int functionReturnValue = ((SshClientSession)this.transfer).GetHostKey();
			return functionReturnValue;
		}

		public string GetAuthMethodName()
		{
			int method;
			string str;
			try
			{
				method = this.GetAuthMethod();
				switch (method)
				{
					case 0:
						str = "NONE";
						break;
					case 1:
						str = "MULTI_FACTOR";
						break;
					case 2:
						str = "PASSWORD";
						break;
					case 3:
						str = "PUBLIC_KEY";
						break;
					case 4:
						str = "KEYBOARD_INTERACTIVE";
						break;
					case 5:
						str = "GSSAPIWITH_MIC";
						break;
					case 6:
						str = "CUSTOM";
						break;
					default:
						throw new ConnectionException(string.Concat(new object[] { "The Enum value '", method, "' is invalid." }));
				}
			}
			catch (ConnectionException exception)
			{
				ConnectionException exception1 = exception;
				throw new BusConnectException(exception1);
			}
			return str;
		}

		public void SetAuthMethod(int value)
		{
			try
			{
				this.transfer.SetAuthMode(value);
			}
			catch (ConnectionException exception)
			{
				ConnectionException exception1 = exception;
				throw new BusConnectException(exception1);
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
				object obj = EnumParser.TrimText<string>(value, 744, 737);
				if (obj is string)
				{
					if (LookupTables.LookupTable199 == null)
					{
						Dictionary<string, int> methods = new Dictionary<string, int>(7)
						{
							{ "NONE", 0 },
							{ "MULTI_FACTOR", 1 },
							{ "PASSWORD", 2 },
							{ "PUBLIC_KEY", 3 },
							{ "KEYBOARD_INTERACTIVE", 4 },
							{ "GSSAPIWITH_MIC", 5 },
							{ "CUSTOM", 6 }
						};
						LookupTables.LookupTable199 = methods;
					}
					int num = 0;
					if (LookupTables.LookupTable199.TryGetValue((string)obj, out num))
					{
						switch (num)
						{
							case 0:
							{
								this.SetAuthMethod(0);
								return;
							}
							case 1:
							{
								this.SetAuthMethod(1);
								return;
							}
							case 2:
							{
								this.SetAuthMethod(2);
								return;
							}
							case 3:
							{
								this.SetAuthMethod(3);
								return;
							}
							case 4:
							{
								this.SetAuthMethod(4);
								return;
							}
							case 5:
							{
								this.SetAuthMethod(5);
								return;
							}
							case 6:
							{
								this.SetAuthMethod(6);
								return;
							}
						}
					}
				}
				throw new ConnectionException("The Enum string value '" + value + "' is invalid.");
			}
			catch (ConnectionException exception)
			{
				ConnectionException exception1 = exception;
				throw new BusConnectException(exception1);
			}
		}

		public void SendAuthDefault()
		{
			try
			{
				this.transfer.SetHostKey(new CertificateRecord());
			}
			catch (ConnectionException exception)
			{
				ConnectionException exception1 = exception;
				throw new BusConnectException(exception1);
			}
		}

		public void SendAuthMessage(string value)
		{
			try
			{
				this.transfer.SetHostKey(new CertificateRecord(value));
			}
			catch (ConnectionException exception)
			{
				ConnectionException exception1 = exception;
				throw new BusConnectException(exception1);
			}
		}

		public void SendAuthBytes(byte[] value)
		{
			try
			{
				this.transfer.SetHostKey(new CertificateRecord((value != null) ? (byte[])value.Clone() : null));
			}
			catch (ConnectionException exception)
			{
				ConnectionException exception1 = exception;
				throw new BusConnectException(exception1);
			}
		}

		public void SendAuthHeader(int storeType, string store, string password, string subject)
		{
			try
			{
				this.transfer.SetHostKey(new CertificateRecord(storeType, store, password, subject));
			}
			catch (ConnectionException exception)
			{
				ConnectionException exception1 = exception;
				throw new BusConnectException(exception1);
			}
		}

		public void SendAuthHeaderBytes(int storeType, string store, string password, byte[] subject)
		{
			try
			{
				this.transfer.SetHostKey(new CertificateRecord(storeType, store, password, (subject != null) ? (byte[])subject.Clone() : null));
			}
			catch (ConnectionException exception)
			{
				ConnectionException exception1 = exception;
				throw new BusConnectException(exception1);
			}
		}

		public void SendAuthFormatted(int storeType, byte[] store, string password, string subject)
		{
			try
			{
				this.transfer.SetHostKey(new CertificateRecord(storeType, (store != null) ? (byte[])store.Clone() : null, password, subject));
			}
			catch (ConnectionException exception)
			{
				ConnectionException exception1 = exception;
				throw new BusConnectException(exception1);
			}
		}

		public void SendAuthFormattedBytes(int storeType, byte[] store, string password, byte[] subject)
		{
			try
			{
				this.transfer.SetHostKey(new CertificateRecord(storeType, (store != null) ? (byte[])store.Clone() : null, password, (subject != null) ? (byte[])subject.Clone() : null));
			}
			catch (ConnectionException exception)
			{
				ConnectionException exception1 = exception;
				throw new BusConnectException(exception1);
			}
		}

		public string GetAuthKeyName()
		{
			object value = ((SshTransport)this.transfer).GetHostKey().GetValidFromText();
			return value as string;
		}

		public byte[] GetAuthKey()
		{
			object value = ((SshTransport)this.transfer).GetHostKey().GetExportData();
			return value as byte[];
		}

		public void SetAuthKey(byte[] value)
		{
			try
			{
				((SshTransport)this.transfer).GetHostKey().LoadFromData((value != null) ? (byte[])value.Clone() : null);
			}
			catch (ConnectionException exception)
			{
				ConnectionException exception1 = exception;
				throw new BusConnectException(exception1);
			}
		}

		public void SetAuthKeySegment(byte[] data, int offset, int length)
		{
			try
			{
				((SshTransport)this.transfer).GetHostKey().LoadFromData(EncodingHelper.SliceBytes(data, offset, length));
			}
			catch (ConnectionException exception)
			{
				ConnectionException exception1 = exception;
				throw new BusConnectException(exception1);
			}
		}

		public void SetAuthKeyText(string value)
		{
			try
			{
				((SshTransport)this.transfer).GetHostKey().LoadFromData(EncodingHelper.EncodeDefault(value));
			}
			catch (ConnectionException exception)
			{
				ConnectionException exception1 = exception;
				throw new BusConnectException(exception1);
			}
		}

		public string GetAuthKeyText()
		{
			object value = ((SshTransport)this.transfer).GetHostKey().GetValidToText();
			return (string)value;
		}

		public string GetAuthKeyLabel()
		{
			object value = ((SshTransport)this.transfer).GetHostKey().GetEnhancedKeyUsage();
			return (string)value;
		}

		public void SetAuthKeyLabel(string value)
		{
			try
			{
				((SshTransport)this.transfer).GetHostKey().SetEnhancedKeyUsage(value);
			}
			catch (ConnectionException exception)
			{
				ConnectionException exception1 = exception;
				throw new BusConnectException(exception1);
			}
		}

		public string GetAuthKeyHint()
		{
			object value = ((SshTransport)this.transfer).GetHostKey().GetSshPublicKey();
			return value as string;
		}

		public string GetAuthKeyTag()
		{
			object value = ((SshTransport)this.transfer).GetHostKey().GetSerialNumber();
			return (string)value;
		}

		public string GetAuthKeyDescription()
		{
			object value = ((SshTransport)this.transfer).GetHostKey().GetTextData();
			return value as string;
		}

		public bool IsAuthKeyReady()
		{
			bool value = ((SshTransport)this.transfer).GetHostKey().HasPrivateKey();
			return value;
		}

		public string GetAuthKeyValue()
		{
			object value = ((SshTransport)this.transfer).GetHostKey().GetKeyContainer();
			return (string)value;
		}

		public string GetAuthKeyAlias()
		{
			object value = ((SshTransport)this.transfer).GetHostKey().GetCharData();
			return (string)value;
		}

		public string GetAuthKeyMarker()
		{
			object value = ((SshTransport)this.transfer).GetHostKey().GetKeyAlgorithmName();
			return value as string;
		}

		public void RemoveAuthKeyText(string value)
		{
			try
			{
				((SshTransport)this.transfer).GetHostKey().SetKeyAlgorithm(value);
			}
			catch (ConnectionException exception)
			{
				ConnectionException exception1 = exception;
				throw new BusConnectException(exception1);
			}
		}

		public int GetAuthKeyCount()
		{
			int value = ((SshTransport)this.transfer).GetHostKey().GetVersion();
			return value;
		}

		public string GetAuthKeyIndex()
		{
			object value = ((SshTransport)this.transfer).GetHostKey().GetFriendlyName();
			return (string)value;
		}

		public string GetAuthKeyDetail()
		{
			object value = ((SshTransport)this.transfer).GetHostKey().GetSubjectSummary();
			return (string)value;
		}

		public byte[] GetAuthKeyBytes()
		{
			object value = ((SshTransport)this.transfer).GetHostKey().GetStoreBytes();
			return (byte[])value;
		}

		public void WriteAuthKeyBytes(byte[] value)
		{
			try
			{
				((SshTransport)this.transfer).GetHostKey().SetStoreData((value != null) ? (byte[])value.Clone() : null);
			}
			catch (ConnectionException exception)
			{
				ConnectionException exception1 = exception;
				throw new BusConnectException(exception1);
			}
		}

		public void WriteAuthKeySegment(byte[] data, int offset, int length)
		{
			try
			{
				((SshTransport)this.transfer).GetHostKey().SetStoreData(EncodingHelper.SliceBytes(data, offset, length));
			}
			catch (ConnectionException exception)
			{
				ConnectionException exception1 = exception;
				throw new BusConnectException(exception1);
			}
		}

		public void WriteAuthKeyText(string value)
		{
			try
			{
				((SshTransport)this.transfer).GetHostKey().SetStoreData(EncodingHelper.EncodeDefault(value));
			}
			catch (ConnectionException exception)
			{
				ConnectionException exception1 = exception;
				throw new BusConnectException(exception1);
			}
		}

		public string GetAuthKeyTitle()
		{
			object value = ((SshTransport)this.transfer).GetHostKey().GetDotNetLabelText();
			return value as string;
		}

		public void SetAuthKeyTitle(string value)
		{
			try
			{
				((SshTransport)this.transfer).GetHostKey().SetStorePath(value);
			}
			catch (ConnectionException exception)
			{
				ConnectionException exception1 = exception;
				throw new BusConnectException(exception1);
			}
		}

		public int GetAuthKeyKind()
		{
			int value = ((SshTransport)this.transfer).GetHostKey().GetStoreType();
			return value;
		}

		public string GetAuthKeyKindName()
		{
			int kind;
			string str;
			try
			{
				kind = this.GetAuthKeyKind();
				switch (kind)
				{
					case 0:
						str = "USER";
						break;
					case 1:
						str = "MACHINE";
						break;
					case 2:
						str = "PFXFILE";
						break;
					case 3:
						str = "PFXBLOB";
						break;
					case 4:
						str = "JKSFILE";
						break;
					case 5:
						str = "JKSBLOB";
						break;
					case 6:
						str = "PEMKEY_FILE";
						break;
					case 7:
						str = "PEMKEY_BLOB";
						break;
					case 8:
						str = "PUBLIC_KEY_FILE";
						break;
					case 9:
						str = "PUBLIC_KEY_BLOB";
						break;
					case 10:
						str = "SSHPUBLIC_KEY_BLOB";
						break;
					case 11:
						str = "P7BFILE";
						break;
					case 12:
						str = "P7BBLOB";
						break;
					case 13:
						str = "SSHPUBLIC_KEY_FILE";
						break;
					case 14:
						str = "PPKFILE";
						break;
					case 15:
						str = "PPKBLOB";
						break;
					case 16:
						str = "XMLFILE";
						break;
					case 17:
						str = "XMLBLOB";
						break;
					default:
						throw new ConnectionException(string.Concat(new object[] { "The Enum value '", kind, "' is invalid." }));
				}
			}
			catch (ConnectionException exception)
			{
				ConnectionException exception1 = exception;
				throw new BusConnectException(exception1);
			}
			return str;
		}

		public void SetAuthKeyKind(int value)
		{
			try
			{
				((SshTransport)this.transfer).GetHostKey().SetStoreType(value);
			}
			catch (ConnectionException exception)
			{
				ConnectionException exception1 = exception;
				throw new BusConnectException(exception1);
			}
		}

		public void SetAuthKeyKindByName(string value)
		{
			try
			{
				if (value == null)
				{
					throw new ConnectionException("The Enum string value can't be null.");
				}
				object obj = EnumParser.TrimText<string>(value, 794, 787);
				if (obj is string)
				{
					if (LookupTables.LookupTable200 == null)
					{
						Dictionary<string, int> kinds = new Dictionary<string, int>(18)
						{
							{ "USER", 0 },
							{ "MACHINE", 1 },
							{ "PFXFILE", 2 },
							{ "PFXBLOB", 3 },
							{ "JKSFILE", 4 },
							{ "JKSBLOB", 5 },
							{ "PEMKEY_FILE", 6 },
							{ "PEMKEY_BLOB", 7 },
							{ "PUBLIC_KEY_FILE", 8 },
							{ "PUBLIC_KEY_BLOB", 9 },
							{ "SSHPUBLIC_KEY_BLOB", 10 },
							{ "P7BFILE", 11 },
							{ "P7BBLOB", 12 },
							{ "SSHPUBLIC_KEY_FILE", 13 },
							{ "PPKFILE", 14 },
							{ "PPKBLOB", 15 },
							{ "XMLFILE", 16 },
							{ "XMLBLOB", 17 }
						};
						LookupTables.LookupTable200 = kinds;
					}
					int num = 0;
					if (LookupTables.LookupTable200.TryGetValue((string)obj, out num))
					{
						switch (num)
						{
							case 0:
							{
								this.SetAuthKeyKind(0);
								return;
							}
							case 1:
							{
								this.SetAuthKeyKind(1);
								return;
							}
							case 2:
							{
								this.SetAuthKeyKind(2);
								return;
							}
							case 3:
							{
								this.SetAuthKeyKind(3);
								return;
							}
							case 4:
							{
								this.SetAuthKeyKind(4);
								return;
							}
							case 5:
							{
								this.SetAuthKeyKind(5);
								return;
							}
							case 6:
							{
								this.SetAuthKeyKind(6);
								return;
							}
							case 7:
							{
								this.SetAuthKeyKind(7);
								return;
							}
							case 8:
							{
								this.SetAuthKeyKind(8);
								return;
							}
							case 9:
							{
								this.SetAuthKeyKind(9);
								return;
							}
							case 10:
							{
								this.SetAuthKeyKind(10);
								return;
							}
							case 11:
							{
								this.SetAuthKeyKind(11);
								return;
							}
							case 12:
							{
								this.SetAuthKeyKind(12);
								return;
							}
							case 13:
							{
								this.SetAuthKeyKind(13);
								return;
							}
							case 14:
							{
								this.SetAuthKeyKind(14);
								return;
							}
							case 15:
							{
								this.SetAuthKeyKind(15);
								return;
							}
							case 16:
							{
								this.SetAuthKeyKind(16);
								return;
							}
							case 17:
							{
								this.SetAuthKeyKind(17);
								return;
							}
						}
					}
				}
				throw new ConnectionException("The Enum string value '" + value + "' is invalid.");
			}
			catch (ConnectionException exception)
			{
				ConnectionException exception1 = exception;
				throw new BusConnectException(exception1);
			}
		}

		public string GetAuthKeyNote()
		{
			object value = ((SshTransport)this.transfer).GetHostKey().GetSubjectName();
			return (string)value;
		}

		public void SetAuthKeyNote(string value)
		{
			try
			{
				((SshTransport)this.transfer).GetHostKey().LoadBySubject(value);
			}
			catch (ConnectionException exception)
			{
				ConnectionException exception1 = exception;
				throw new BusConnectException(exception1);
			}
		}

		public string GetAuthKeyLocation()
		{
			object value = ((SshTransport)this.transfer).GetHostKey().GetSubjectAltNameText();
			return (string)value;
		}

		public string GetAuthKeyOwner()
		{
			object value = ((SshTransport)this.transfer).GetHostKey().GetThumbprintText();
			return (string)value;
		}

		public string GetAuthKeySource()
		{
			object value = ((SshTransport)this.transfer).GetHostKey().GetIssuerText();
			return (string)value;
		}

		public string GetAuthKeyFormat()
		{
			object value = ((SshTransport)this.transfer).GetHostKey().GetKeyUsageText();
			return value as string;
		}

		public void SetAuthKeyFormat(string value)
		{
			try
			{
				((SshTransport)this.transfer).GetHostKey().SetKeyUsageText(value);
			}
			catch (ConnectionException exception)
			{
				ConnectionException exception1 = exception;
				throw new BusConnectException(exception1);
			}
		}

		public int GetAuthKeyOrder()
		{
			int value = ((SshTransport)this.transfer).GetHostKey().GetKeyUsageFlags();
			return value;
		}

		public void SetAuthKeyOrder(int value)
		{
			try
			{
				((SshTransport)this.transfer).GetHostKey().SetKeyUsageFlags(value);
			}
			catch (ConnectionException exception)
			{
				ConnectionException exception1 = exception;
				throw new BusConnectException(exception1);
			}
		}

		public string GetAuthKeyScope()
		{
			object value = ((SshTransport)this.transfer).GetHostKey().GetPrivateKeyName();
			return (string)value;
		}

		public string GetHostKey()
		{
			object value = this.transfer.GetEncryptionType();
			return value as string;
		}

		public void SetHostKey(string value)
		{
			try
			{
				this.transfer.SetCompressionList(value);
			}
			catch (ConnectionException exception)
			{
				ConnectionException exception1 = exception;
				throw new BusConnectException(exception1);
			}
		}

		public string GetHostKeyAlgorithm()
		{
			object value = this.transfer.GetClientEncryption();
			return (string)value;
		}

		public void SetHostKeyAlgorithm(string value)
		{
			try
			{
				((SshTransport)this.transfer).SetCulture(value);
			}
			catch (ConnectionException exception)
			{
				ConnectionException exception1 = exception;
				throw new BusConnectException(exception1);
			}
		}

		public string GetHostKeyData()
		{
			object value = ((SshTransport)this.transfer).GetSigningCertificate();
			return (string)value;
		}

		public void SetHostKeyData(string value)
		{
			try
			{
				((SshTransport)this.transfer).GetConfigValue(value);
			}
			catch (ConnectionException exception)
			{
				ConnectionException exception1 = exception;
				throw new BusConnectException(exception1);
			}
		}

		public string GetTerminalName()
		{
			object value = ((SshClientSession)this.transfer).GetRemoteVersion();
			return (string)value;
		}

		public void SetTerminalName(string value)
		{
			try
			{
				this.transfer.SetResponseText(value);
			}
			catch (ConnectionException exception)
			{
				ConnectionException exception1 = exception;
				throw new BusConnectException(exception1);
			}
		}

		public int GetTerminalWidth()
		{
			int value = this.transfer.ReadIntSetting();
			return value;
		}

		public void SetTerminalWidth(int value)
		{
			try
			{
				((SshTransport)this.transfer).SetIntSetting(value);
			}
			catch (ConnectionException exception)
			{
				ConnectionException exception1 = exception;
				throw new BusConnectException(exception1);
			}
		}

		public string GetTerminalType()
		{
			object value = ((SshClientSession)this.transfer).GenerateKeyParameters();
			return (string)value;
		}

		public void SetTerminalType(string value)
		{
			try
			{
				this.transfer.SetCulture(value);
			}
			catch (ConnectionException exception)
			{
				ConnectionException exception1 = exception;
				throw new BusConnectException(exception1);
			}
		}

		public int GetTerminalHeight()
		{
			int value = this.transfer.GetTimeoutSeconds();
			return value;
		}

		public void SetTerminalHeight(int value)
		{
			try
			{
				this.transfer.SetTimeout(value);
			}
			catch (ConnectionException exception)
			{
				ConnectionException exception1 = exception;
				throw new BusConnectException(exception1);
			}
		}

		public string ReadTerminalText(string name)
		{
			string functionReturnValue;
			try
			{
				functionReturnValue = ((SessionBase)this.transfer).GetConfigValue(name) as string;
			}
			catch (ConnectionException exception)
			{
				ConnectionException exception1 = exception;
				throw new BusConnectException(exception1);
			}
			return functionReturnValue;
		}

		public byte[] ReadTerminalBytes(string text)
		{
			byte[] functionReturnValue;
			try
			{
				functionReturnValue = this.transfer.FromHex(text) as byte[];
			}
			catch (ConnectionException exception)
			{
				ConnectionException exception1 = exception;
				throw new BusConnectException(exception1);
			}
			return functionReturnValue;
		}

		public void ConnectDefault()
		{
			try
			{
				this.transfer.WaitShort();
			}
			catch (ConnectionException exception)
			{
				ConnectionException exception1 = exception;
				throw new BusConnectException(exception1);
			}
		}

		public void Disconnect()
		{
			try
			{
				this.transfer.GetResponseText();
			}
			catch (ConnectionException exception)
			{
				ConnectionException exception1 = exception;
				throw new BusConnectException(exception1);
			}
		}

		public string ReadBytesAsText(byte[] data)
		{
			string functionReturnValue;
			try
			{
				functionReturnValue = this.transfer.ToHex(data) as string;
			}
			catch (ConnectionException exception)
			{
				ConnectionException exception1 = exception;
				throw new BusConnectException(exception1);
			}
			return functionReturnValue;
		}

		public string ReadBytesWithKey(byte[] data, string key)
		{
			string functionReturnValue;
			try
			{
				functionReturnValue = (string)this.transfer.EncodeString(data, key);
			}
			catch (ConnectionException exception)
			{
				ConnectionException exception1 = exception;
				throw new BusConnectException(exception1);
			}
			return functionReturnValue;
		}

		public byte[] TransformBytes(byte[] data, string key)
		{
			byte[] functionReturnValue;
			try
			{
				functionReturnValue = this.transfer.DecodeBytes(data, key) as byte[];
			}
			catch (ConnectionException exception)
			{
				ConnectionException exception1 = exception;
				throw new BusConnectException(exception1);
			}
			return functionReturnValue;
		}

		public void Flush()
		{
			try
			{
				this.transfer.Abort();
			}
			catch (ConnectionException exception)
			{
				ConnectionException exception1 = exception;
				throw new BusConnectException(exception1);
			}
		}

		public void WriteStream(Stream stream)
		{
			try
			{
				this.transfer.SetDownloadStream((StreamWrapper)stream);
			}
			catch (ConnectionException exception)
			{
				ConnectionException exception1 = exception;
				throw new BusConnectException(exception1);
			}
		}

		public byte[] ProcessBytes(byte[] data, string first, string second)
		{
			byte[] functionReturnValue;
			try
			{
				functionReturnValue = this.transfer.AppendPayloadField(data, first, second) as byte[];
			}
			catch (ConnectionException exception)
			{
				ConnectionException exception1 = exception;
				throw new BusConnectException(exception1);
			}
			return functionReturnValue;
		}

		public void ReadStream(Stream stream)
		{
			try
			{
				this.transfer.SetUploadStream((StreamWrapper)stream);
			}
			catch (ConnectionException exception)
			{
				ConnectionException exception1 = exception;
				throw new BusConnectException(exception1);
			}
		}

		public void ResetChannel()
		{
			try
			{
				((SshClientSession)this.transfer).GetState();
			}
			catch (ConnectionException exception)
			{
				ConnectionException exception1 = exception;
				throw new BusConnectException(exception1);
			}
		}

		public void SendLine(string text, int count)
		{
			try
			{
				this.transfer.Connect(text, count);
			}
			catch (ConnectionException exception)
			{
				ConnectionException exception1 = exception;
				throw new BusConnectException(exception1);
			}
		}

		public void Reconnect()
		{
			try
			{
				this.transfer.GetChannels();
			}
			catch (ConnectionException exception)
			{
				ConnectionException exception1 = exception;
				throw new BusConnectException(exception1);
			}
		}

		public virtual void RaiseStatusChanged(int code, string message)
		{
			if (this.sinkHolder.Handle != null)
			{
				this.sinkHolder.Handle.OnStatusChanged(code, message);
			}
		}

		public virtual void RaiseAuthPrompt(string text, int code, string detail)
		{
			if (this.sinkHolder.Handle != null)
			{
				this.sinkHolder.Handle.OnMessageReceived(text, code, detail);
			}
		}

		public virtual void RaiseDataReceived(int code, string message)
		{
			if (this.sinkHolder.Handle != null)
			{
				this.sinkHolder.Handle.OnErrorReported(code, message);
			}
		}

		public virtual void RaiseHostKeyReceived(int code, string first, string second, string third)
		{
			if (this.sinkHolder.Handle != null)
			{
				this.sinkHolder.Handle.OnRecordUpdated(code, first, second, third);
			}
		}

		public virtual void RaiseServerBanner(int code, string first, string second, string third, string fourth)
		{
			if (this.sinkHolder.Handle != null)
			{
				this.sinkHolder.Handle.OnRecordInserted(code, first, second, third, fourth);
			}
		}

		public virtual void RaiseChannelList(string[] items)
		{
			if (this.sinkHolder.Handle != null)
			{
				this.sinkHolder.Handle.OnListReceived(items);
			}
		}

		public virtual void RaiseAuthRequest(string first, string second, string third, string[] items, bool flag)
		{
			if (this.sinkHolder.Handle != null)
			{
				this.sinkHolder.Handle.OnSearchResult(first, second, third, items, flag);
			}
		}

		public virtual void RaiseSignatureRequest(byte[] data, string first, string second, bool[] accept)
		{
			if (this.sinkHolder.Handle != null)
			{
				this.sinkHolder.Handle.OnBinaryReceived(data, first, second, accept);
			}
		}

		public virtual void RaiseWarning(string message)
		{
			if (this.sinkHolder.Handle != null)
			{
				this.sinkHolder.Handle.OnWarning(message);
			}
		}

		public virtual void RaiseOptionsChanged(int code, string first, string second, string third, string[] items)
		{
			if (this.sinkHolder.Handle != null)
			{
				this.sinkHolder.Handle.OnBatchResult(code, first, second, third, items);
			}
		}

		public virtual void RaiseTransferProgress(int code, string first, string second, string third, long bytes, int percent, byte[] data)
		{
			if (this.sinkHolder.Handle != null)
			{
				this.sinkHolder.Handle.OnFileChunk(code, first, second, third, bytes, percent, data);
			}
		}
	}
}
