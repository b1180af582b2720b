namespace QuadeRix
{
	internal class ProtocolSession : IRemoteReader, IMailClient, IRowCounter, IClientSession, System.IDisposable
	{
		public const int AuthUserPassword = 0;
		public const int AuthCramMd5 = 1;
		public const int AuthNtlm = 2;
		public const int AuthSaslPlain = 4;
		public const int AuthKerberos = 6;
		public const int AuthXOAuth2 = 7;
		public const int ProxyNone = 0;
		public const int ProxyTunnel = 1;
		public const int ProxySocks4 = 2;
		public const int ProxySocks5 = 3;
		public const int PriorityUnspecified = 0;
		public const int PriorityHigh = 1;
		public const int PriorityNormal = 2;
		public const int PriorityLow = 3;
		public const int ImportanceUnspecified = 0;
		public const int ImportanceNormal = 1;
		public const int ImportanceUrgent = 2;
		public const int ImportanceNonUrgent = 3;
		public const int SslAutomatic = 0;
		public const int SslImplicit = 1;
		public const int SslExplicit = 2;
		public const int SslNone = 3;

		private PgpSigningProcessor processor = null;

		private IRecordFilter listener = null;

		public ProtocolSession() : this((IRecordFilter) null)
		{
		}

		public ProtocolSession(IRecordFilter events)
		{
			listener = events;
			try
			{
				processor = new PgpSigningProcessor(this, this);
				processor.SetPhase(0);
				processor.SetBccAddress("");
				processor.SetCcAddress("");
				processor.GetConfigValue("zip");
				processor.SetReturnReceipt("");
				processor.SetOutputPath("AES128");
				processor.SetFrom("");
				processor.SetImportance(0);
				processor.SetHeaderTextChecked("");
				processor.SendCommand("");
				processor.SetPriority(0);
				processor.SetDispositionTo("");
				processor.SetReplyTo("");
				processor.SetToAddress("");
				processor.SetSensitivity(0);
				processor.SetUserId("SHA1");
				((ProxyClient) processor).GetRecipient(3);
				processor.SetSubject("");
				processor.SetTimeout(60);
			}
			catch (ConnectionException)
			{
			}
		}

		public void Dispose()
		{
			bool disposed = processor == null;
			if (!disposed)
			{
				processor.Dispose();
				processor = null;
			}
		}

		public void SetEvents(IRecordFilter events)
		{
			listener = events;
		}

		public void RemoveAttachment(int index)
		{
			BusException.RemoveItemAt<System.Collections.ArrayList>(processor.SendSaml(), index, 'O', '\t');
		}

		public void ClearAttachments()
		{
			ListClearer.ClearList<System.Collections.ArrayList>(processor.SendSaml(), 'ψ', 'Λ');
		}

		public void AddAttachment()
		{
			SessionHandler.CollectState<System.Collections.ArrayList, object>(processor.SendSaml(), new Attachment(), 658, 759);
		}

		public void AddAttachment(string fileName)
		{
			SessionHandler.CollectState<System.Collections.ArrayList, object>(processor.SendSaml(), new Attachment(fileName), 8, 109);
		}

		public void AddAttachment(string fileName, string name)
		{
			SessionHandler.CollectState<System.Collections.ArrayList, object>(processor.SendSaml(), new Attachment(fileName, name), 1023, 922);
		}

		public void AddAttachment(string name, System.IO.Stream stream)
		{
			SessionHandler.CollectState<System.Collections.ArrayList, object>(processor.SendSaml(), new Attachment(name, (StreamWrapper) stream), 168, 205);
		}

		public void AddAttachment(string name, System.IO.Stream stream, string contentType)
		{
			SessionHandler.CollectState<System.Collections.ArrayList, object>(processor.SendSaml(), new Attachment(name, (StreamWrapper) stream, contentType), 868, 769);
		}

		public int GetAttachmentCount()
		{
			int count = Pop3Connection.CountItems<System.Collections.ArrayList>(processor.SendSaml(), 134, 'Ê');
			return count;
		}

		public string GetAttachmentContentId(int index)
		{
			object value = ((Attachment) ListItemGetter.x<System.Collections.ArrayList>(processor.SendSaml(), index, 'Ϸ', 966)).IsDirty2();
			return (string) value;
		}

		public void SetAttachmentContentId(int index, string value)
		{
			try
			{
				((Attachment) ListItemGetter.x<System.Collections.ArrayList>(processor.SendSaml(), index, '»', 138)).SetContentId(value);
			}
			catch (ConnectionException ex)
			{
				throw new ResultCodeException(ex);
			}
		}

		public System.IO.Stream GetAttachmentStream(int index)
		{
			System.MarshalByRefObject value = (System.IO.Stream) ((Attachment) ListItemGetter.x<System.Collections.ArrayList>(processor.SendSaml(), index, 'Ȝ', 557)).GetAttachmentInfo();
			return (System.IO.Stream) value;
		}

		public void SetAttachmentStream(int index, System.IO.Stream stream)
		{
			try
			{
				((Attachment) ListItemGetter.x<System.Collections.ArrayList>(processor.SendSaml(), index, 'Ͷ', 839)).SetAttachmentInfo((StreamWrapper) stream);
			}
			catch (ConnectionException ex)
			{
				throw new ResultCodeException(ex);
			}
		}

		public string GetAttachmentName(int index)
		{
			object value = ((Attachment) ListItemGetter.x<System.Collections.ArrayList>(processor.SendSaml(), index, '\u008D', 188)).GetFrameworkLabel();
			return value as string;
		}

		public void SetAttachmentName(int index, string value)
		{
			try
			{
				((Attachment) ListItemGetter.x<System.Collections.ArrayList>(processor.SendSaml(), index, 'ǘ', 489)).SetName(value);
			}
			catch (ConnectionException ex)
			{
				throw new ResultCodeException(ex);
			}
		}

		public int GetAuthMechanismValue()
		{
			int value = ((TransferConnection) processor).GetAttachments();
			return value;
		}

		public string GetAuthMechanism()
		{
			int value;
			string result;
			try
			{
				value = GetAuthMechanismValue();
				switch (value)
				{
					case 0:
						result = "USER_PASSWORD";
						break;
					case 1:
						result = "CRAMMD5";
						break;
					case 2:
						result = "NTLM";
						break;
					case 4:
						result = "SASLPLAIN";
						break;
					case 6:
						result = "KERBEROS";
						break;
					case 7:
						result = "XOAUTH2";
						break;
					default:
						throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", value, "' is invalid.", 384, 480));
				}
			}
			catch (ConnectionException ex)
			{
				throw new ResultCodeException(ex);
			}
			return result;
		}

		public void SetAuthMechanismValue(int value)
		{
			try
			{
				processor.SetPhase(value);
			}
			catch (ConnectionException ex)
			{
				throw new ResultCodeException(ex);
			}
		}

		public void SetAuthMechanism(string value)
		{
			try
			{
				bool notNull = !(value == null);
				if (!notNull)
				{
					throw new ConnectionException("The Enum string value can't be null.");
				}
				System.IComparable trimmed = EnumParser.TrimText<string>(value, 950, 959);
				if ((string) trimmed != null)
				{
					if (LookupTables.LookupTable173 == null)
					{
						System.Collections.Generic.Dictionary<string, int> table = new System.Collections.Generic.Dictionary<string, int>(6);
						table.Add("USER_PASSWORD", 0);
						table.Add("CRAMMD5", 1);
						table.Add("NTLM", 2);
						table.Add("SASLPLAIN", 3);
						table.Add("KERBEROS", 4);
						table.Add("XOAUTH2", 5);
						LookupTables.LookupTable173 = table;
					}
					int index;
					if (LookupTables.LookupTable173.TryGetValue((object) trimmed as string, out index))
					{
						switch (index)
						{
							case 0:
								SetAuthMechanismValue(0);
								return;
							case 1:
								SetAuthMechanismValue(1);
								return;
							case 2:
								SetAuthMechanismValue(2);
								return;
							case 3:
								SetAuthMechanismValue(4);
								return;
							case 4:
								SetAuthMechanismValue(6);
								return;
							case 5:
								SetAuthMechanismValue(7);
								return;
						}
					}
				}
				throw new ConnectionException(TransferPump.ReplaceText<string, string, string>("The Enum string value '", value, "' is invalid.", 'ʼ', 'ʷ'));
			}
			catch (ConnectionException ex)
			{
				throw new ResultCodeException(ex);
			}
		}

		public string GetBcc()
		{
			object value = processor.GetBccAddress();
			return value as string;
		}

		public void SetBcc(string value)
		{
			try
			{
				processor.SetBccAddress(value);
			}
			catch (ConnectionException ex)
			{
				throw new ResultCodeException(ex);
			}
		}

		public string GetCc()
		{
			object value = processor.GetCcAddress();
			return value as string;
		}

		public void SetCc(string value)
		{
			try
			{
				processor.SetCcAddress(value);
			}
			catch (ConnectionException ex)
			{
				throw new ResultCodeException(ex);
			}
		}

		public void SetCommand(string value)
		{
			try
			{
				processor.SetHostName(value);
			}
			catch (ConnectionException ex)
			{
				throw new ResultCodeException(ex);
			}
		}

		public string GetCompressionMethod()
		{
			object value = processor.GetAttachments();
			return value as string;
		}

		public void SetCompressionMethod(string value)
		{
			try
			{
				processor.GetConfigValue(value);
			}
			catch (ConnectionException ex)
			{
				throw new ResultCodeException(ex);
			}
		}

		public bool IsConnected()
		{
			bool value = processor.IsSessionConnected();
			return value;
		}

		public void SetConnected(bool value)
		{
			try
			{
				processor.ToggleConnection(value);
			}
			catch (ConnectionException ex)
			{
				throw new ResultCodeException(ex);
			}
		}

		public string GetDeliveryNotificationTo()
		{
			System.Collections.Generic.IEnumerable<char> value = processor.GetReturnReceipt();
			return (object) value as string;
		}

		public void SetDeliveryNotificationTo(string value)
		{
			try
			{
				processor.SetReturnReceipt(value);
			}
			catch (ConnectionException ex)
			{
				throw new ResultCodeException(ex);
			}
		}

		public string GetEncryptingAlgorithm()
		{
			System.IComparable<string> value = processor.GetSigningCertificate2();
			return (string) value;
		}

		public void SetEncryptingAlgorithm(string value)
		{
			try
			{
				processor.SetOutputPath(value);
			}
			catch (ConnectionException ex)
			{
				throw new ResultCodeException(ex);
			}
		}

		public void ResetFirewall()
		{
			try
			{
				processor.ChangeFirewall(new FirewallSettings());
			}
			catch (ConnectionException ex)
			{
				throw new ResultCodeException(ex);
			}
		}

		public bool GetFirewallAutoDetect()
		{
			bool value = processor.GetFirewallConfig().GetFrameworkLabel();
			return value;
		}

		public void SetFirewallAutoDetect(bool value)
		{
			try
			{
				processor.GetFirewallConfig().SetAutoDetect(value);
			}
			catch (ConnectionException ex)
			{
				throw new ResultCodeException(ex);
			}
		}

		public int GetProxyTypeValue()
		{
			int value = processor.GetFirewallConfig().GetFirewallType();
			return value;
		}

		public string GetProxyType()
		{
			int value;
			string result;
			try
			{
				value = GetProxyTypeValue();
				switch (value)
				{
					case 0:
						result = "NONE";
						break;
					case 1:
						result = "TUNNEL";
						break;
					case 2:
						result = "SOCKS4";
						break;
					case 3:
						result = "SOCKS5";
						break;
					default:
						throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", value, "' is invalid.", 367, 271));
				}
			}
			catch (ConnectionException ex)
			{
				throw new ResultCodeException(ex);
			}
			return result;
		}

		public void SetProxyTypeValue(int value)
		{
			try
			{
				processor.GetFirewallConfig().SetFirewallType(value);
			}
			catch (ConnectionException ex)
			{
				throw new ResultCodeException(ex);
			}
		}

		public void SetProxyType(string value)
		{
			try
			{
				bool notNull = !(value == null);
				if (!notNull)
				{
					throw new ConnectionException("The Enum string value can't be null.");
				}
				System.Collections.IEnumerable trimmed = EnumParser.TrimText<string>(value, 363, 354);
				if ((object) trimmed is string)
				{
					if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>((object) trimmed as string, "NONE", '̠', '̝'))
					{
						SetProxyTypeValue(0);
						return;
					}
					if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>((string) trimmed, "TUNNEL", '̃', '̾'))
					{
						SetProxyTypeValue(1);
						return;
					}
					if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>((object) trimmed as string, "SOCKS4", 'z', 'G'))
					{
						SetProxyTypeValue(2);
						return;
					}
					if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>((object) trimmed as string, "SOCKS5", 'ŝ', 'Š'))
					{
						SetProxyTypeValue(3);
						return;
					}
				}
				throw new ConnectionException(string.Concat("The Enum string value '", value, "' is invalid."));
			}
			catch (ConnectionException ex)
			{
				throw new ResultCodeException(ex);
			}
		}

		public string GetFirewallHost()
		{
			System.IEquatable<string> value = processor.GetFirewallConfig().GetHost();
			return (string) value;
		}

		public void SetFirewallHost(string value)
		{
			try
			{
				processor.GetFirewallConfig().SetHost(value);
			}
			catch (ConnectionException ex)
			{
				throw new ResultCodeException(ex);
			}
		}

		public string GetFirewallPassword()
		{
			System.ICloneable value = processor.GetFirewallConfig().GetPassword();
			return (string) value;
		}

		public void SetFirewallPassword(string value)
		{
			try
			{
				processor.GetFirewallConfig().SetPassword(value);
			}
			catch (ConnectionException ex)
			{
				throw new ResultCodeException(ex);
			}
		}

		public int GetFirewallPort()
		{
			int value = processor.GetFirewallConfig().GetPort();
			return value;
		}

		public void SetFirewallPort(int value)
		{
			try
			{
				processor.GetFirewallConfig().SetPort(value);
			}
			catch (ConnectionException ex)
			{
				throw new ResultCodeException(ex);
			}
		}

		public string GetFirewallUser()
		{
			System.IComparable value = processor.GetFirewallConfig().GetUser();
			return value as string;
		}

		public void SetFirewallUser(string value)
		{
			try
			{
				processor.GetFirewallConfig().SetUser(value);
			}
			catch (ConnectionException ex)
			{
				throw new ResultCodeException(ex);
			}
		}

		public string GetFrom()
		{
			System.IEquatable<string> value = processor.GetFrom();
			return value as string;
		}

		public void SetFrom(string value)
		{
			try
			{
				processor.SetFrom(value);
			}
			catch (ConnectionException ex)
			{
				throw new ResultCodeException(ex);
			}
		}

		public bool IsIdle()
		{
			bool value = processor.dJ();
			return value;
		}

		public int GetPriorityValue()
		{
			int value = processor.GetImportance();
			return value;
		}

		public string GetPriority()
		{
			int value;
			string result;
			try
			{
				value = GetPriorityValue();
				switch (value)
				{
					case 0:
						result = "UNSPECIFIED";
						break;
					case 1:
						result = "HIGH";
						break;
					case 2:
						result = "NORMAL";
						break;
					case 3:
						result = "LOW";
						break;
					default:
						throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", value, "' is invalid.", 897, 993));
				}
			}
			catch (ConnectionException ex)
			{
				throw new ResultCodeException(ex);
			}
			return result;
		}

		public void SetPriorityValue(int value)
		{
			try
			{
				processor.SetImportance(value);
			}
			catch (ConnectionException ex)
			{
				throw new ResultCodeException(ex);
			}
		}

		public void SetPriority(string value)
		{
			try
			{
				bool notNull = !(value == null);
				if (!notNull)
				{
					throw new ConnectionException("The Enum string value can't be null.");
				}
				System.Collections.IEnumerable trimmed = EnumParser.TrimText<string>(value, 945, 952);
				if ((string) trimmed != null)
				{
					if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>((object) trimmed as string, "UNSPECIFIED", 'Ǖ', 'Ǩ'))
					{
						SetPriorityValue(0);
						return;
					}
					if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>((object) trimmed as string, "HIGH", 'Ǔ', 'Ǯ'))
					{
						SetPriorityValue(1);
						return;
					}
					if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>((object) trimmed as string, "NORMAL", 'ú', 'Ç'))
					{
						SetPriorityValue(2);
						return;
					}
					if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>((string) trimmed, "LOW", 'ë', 'Ö'))
					{
						SetPriorityValue(3);
						return;
					}
				}
				throw new ConnectionException(string.Concat("The Enum string value '", value, "' is invalid."));
			}
			catch (ConnectionException ex)
			{
				throw new ResultCodeException(ex);
			}
		}

		public void RemoveKey(int index)
		{
			BusException.RemoveItemAt<System.Collections.ArrayList>(processor.HasValidHeader(), index, 'ȓ', 'ɕ');
		}

		public void ClearKeys()
		{
			ListClearer.ClearList<System.Collections.ArrayList>(processor.HasValidHeader(), 'Ǩ', 'ƻ');
		}

		public void AddKey(string userId)
		{
			SessionHandler.CollectState<System.Collections.ArrayList, object>(processor.HasValidHeader(), new PgpKey(userId), 289, 324);
		}

		public void AddKey(byte[] data)
		{
			processor.HasValidHeader().Add(new PgpKey(data != null ? (byte[]) SinkBase.CloneObject<System.Array>(data, 937, 'Τ') : null));
		}

		public void AddKey(string keyring, string userId)
		{
			SessionHandler.CollectState<System.Collections.ArrayList, object>(processor.HasValidHeader(), new PgpKey(keyring, userId), 161, 196);
		}

		public void AddKey(string first, string second, string third, string fourth)
		{
			SessionHandler.CollectState<System.Collections.ArrayList, object>(processor.HasValidHeader(), new PgpKey(first, second, third, fourth), 200, 173);
		}

		public void AddKey(byte[] data, string userId)
		{
			processor.HasValidHeader().Add(new PgpKey(data != null ? (byte[]) SinkBase.CloneObject<System.Array>(data, 361, 'Ť') : null, userId));
		}

		public int GetKeyCount()
		{
			int count = Pop3Connection.CountItems<System.Collections.ArrayList>(processor.HasValidHeader(), 724, 'ʘ');
			return count;
		}

		public string GetKeyPublicText(int index)
		{
			System.Collections.Generic.IEnumerable<char> value = ((PgpKey) ListItemGetter.x<System.Collections.ArrayList>(processor.HasValidHeader(), index, '7', 6)).ExportPublicText();
			return (string) value;
		}

		public byte[] GetKeySignatureBytes(int index)
		{
			System.Array value = ((PgpKey) ListItemGetter.x<System.Collections.ArrayList>(processor.HasValidHeader(), index, 'ȣ', 530)).GetSignatureBytes();
			return (byte[]) value;
		}

		public string GetKeySignatureText(int index)
		{
			System.ICloneable value;
			try
			{
				value = CodecHelper.GetString(((PgpKey) ListItemGetter.x<System.Collections.ArrayList>(processor.HasValidHeader(), index, '̨', 793)).GetSignatureBytes(), ((SessionBase) processor).GetSigningCertificate());
			}
			catch (ConnectionException ex)
			{
				throw new ResultCodeException(ex);
			}
			return (string) value;
		}

		public void ImportKeyBytes(int index, byte[] data)
		{
			try
			{
				((PgpKey) ListItemGetter.x<System.Collections.ArrayList>(processor.HasValidHeader(), index, '\u008B', 186)).ImportAllBytes(data != null ? (byte[]) SinkBase.CloneObject<System.Array>(data, 205, 'À') : null);
			}
			catch (ConnectionException ex)
			{
				throw new ResultCodeException(ex);
			}
		}

		public void ImportKeyBytes(int index, byte[] data, int offset, int length)
		{
			try
			{
				((PgpKey) ListItemGetter.x<System.Collections.ArrayList>(processor.HasValidHeader(), index, 'ƞ', 431)).ImportAllBytes(EncodingHelper.SliceBytes(data, offset, length));
			}
			catch (ConnectionException ex)
			{
				throw new ResultCodeException(ex);
			}
		}

		public void ImportKeyText(int index, string text)
		{
			try
			{
				((PgpKey) ListItemGetter.x<System.Collections.ArrayList>(processor.HasValidHeader(), index, 'O', 126)).ImportAllBytes(EncodingHelper.EncodeDefault(text));
			}
			catch (ConnectionException ex)
			{
				throw new ResultCodeException(ex);
			}
		}

		public string GetKeySecretKeyText(int index)
		{
			System.ICloneable value = ((PgpKey) ListItemGetter.x<System.Collections.ArrayList>(processor.HasValidHeader(), index, '̰', 769)).GetSecretKeyText();
			return (string) value;
		}

		public string GetKeyIdText(int index)
		{
			System.Collections.Generic.IEnumerable<char> value = ((PgpKey) ListItemGetter.x<System.Collections.ArrayList>(processor.HasValidHeader(), index, 'Ù', 232)).GetKeyIdText();
			return (object) value as string;
		}

		public string GetKeyHashText(int index)
		{
			System.IEquatable<string> value = ((PgpKey) ListItemGetter.x<System.Collections.ArrayList>(processor.HasValidHeader(), index, 'Ĳ', 259)).GetHashText();
			return (object) value as string;
		}

		public string GetKeyOwnerText(int index)
		{
			System.IComparable value = ((PgpKey) ListItemGetter.x<System.Collections.ArrayList>(processor.HasValidHeader(), index, 'Ɩ', 423)).GetOwnerText();
			return (string) value;
		}

		public string GetKeyIdentity(int index)
		{
			System.ICloneable value = ((PgpKey) ListItemGetter.x<System.Collections.ArrayList>(processor.HasValidHeader(), index, 'R', 99)).GetKeyIdentity();
			return (string) value;
		}

		public void SetKeyIdentity(int index, string value)
		{
			try
			{
				((PgpKey) ListItemGetter.x<System.Collections.ArrayList>(processor.HasValidHeader(), index, 'ɻ', 586)).SetKeyIdentity(value);
			}
			catch (ConnectionException ex)
			{
				throw new ResultCodeException(ex);
			}
		}

		public string GetKeyUserIdListing(int index)
		{
			System.IConvertible value = ((PgpKey) ListItemGetter.x<System.Collections.ArrayList>(processor.HasValidHeader(), index, 'O', 126)).GetUserIdListing();
			return (string) value;
		}

		public string GetKeyName(int index)
		{
			System.IComparable<string> value = ((PgpKey) ListItemGetter.x<System.Collections.ArrayList>(processor.HasValidHeader(), index, 'ʃ', 690)).GetName();
			return (object) value as string;
		}

		public int GetKeyLabel(int index)
		{
			int value = ((PgpKey) ListItemGetter.x<System.Collections.ArrayList>(processor.HasValidHeader(), index, 'Δ', 933)).GetFrameworkLabel();
			return value;
		}

		public bool KeyHasValidSignature(int index)
		{
			bool value = ((PgpKey) ListItemGetter.x<System.Collections.ArrayList>(processor.HasValidHeader(), index, 'Í', 252)).HasValidSignature();
			return value;
		}

		public string GetKeySignatureListing(int index)
		{
			System.Collections.Generic.IEnumerable<char> value = ((PgpKey) ListItemGetter.x<System.Collections.ArrayList>(processor.HasValidHeader(), index, '̶', 775)).GetSignatureListing();
			return (object) value as string;
		}

		public bool KeyHasSecretKey(int index)
		{
			bool value = ((PgpKey) ListItemGetter.x<System.Collections.ArrayList>(processor.HasValidHeader(), index, 'ς', 1011)).HasSecretKey();
			return value;
		}

		public string GetKeyTrustText(int index)
		{
			System.IComparable value = ((PgpKey) ListItemGetter.x<System.Collections.ArrayList>(processor.HasValidHeader(), index, 'Ⱥ', 523)).GetTrustText();
			return (string) value;
		}

		public int GetKeyTrustLevel(int index)
		{
			int value = ((PgpKey) ListItemGetter.x<System.Collections.ArrayList>(processor.HasValidHeader(), index, '̐', 801)).GetTrustLevel();
			return value;
		}

		public string GetKeyFingerprint(int index)
		{
			System.ICloneable value = ((PgpKey) ListItemGetter.x<System.Collections.ArrayList>(processor.HasValidHeader(), index, 'P', 97)).GetFingerprintHex();
			return (object) value as string;
		}

		public void ImportKeyUserId(int index, string userId)
		{
			try
			{
				((PgpKey) ListItemGetter.x<System.Collections.ArrayList>(processor.HasValidHeader(), index, 'Ȗ', 551)).ImportUserId(userId);
			}
			catch (ConnectionException ex)
			{
				throw new ResultCodeException(ex);
			}
		}

		public string GetLastReply()
		{
			System.Collections.IEnumerable value = processor.GetResponseText();
			return (string) value;
		}

		public string GetLocalHost()
		{
			System.IConvertible value = processor.GetLocalHost();
			return (object) value as string;
		}

		public void SetLocalHost(string value)
		{
			try
			{
				processor.SetLocalHost(value);
			}
			catch (ConnectionException ex)
			{
				throw new ResultCodeException(ex);
			}
		}

		public int GetMailPort()
		{
			int value = processor.GetConnectionState();
			return value;
		}

		public void SetMailPort(int value)
		{
			try
			{
				processor.SetTimeout5(value);
			}
			catch (ConnectionException ex)
			{
				throw new ResultCodeException(ex);
			}
		}

		public string GetMailServer()
		{
			System.ICloneable value = processor.GetHostName();
			return (string) value;
		}

		public void SetMailServer(string value)
		{
			try
			{
				processor.SetHeaderTextChecked(value);
			}
			catch (ConnectionException ex)
			{
				throw new ResultCodeException(ex);
			}
		}

		public string GetMessageDate()
		{
			System.IComparable<string> value = processor.GetDate();
			return (object) value as string;
		}

		public void SetMessageDate(string value)
		{
			try
			{
				processor.SetDate(value);
			}
			catch (ConnectionException ex)
			{
				throw new ResultCodeException(ex);
			}
		}

		public string GetMessageId()
		{
			System.IComparable value = processor.GetMessageId();
			return (string) value;
		}

		public void SetMessageId(string value)
		{
			try
			{
				processor.SetMessageId(value);
			}
			catch (ConnectionException ex)
			{
				throw new ResultCodeException(ex);
			}
		}

		public void RemoveMessageRecipient(int index)
		{
			BusException.RemoveItemAt<System.Collections.ArrayList>(processor.GetRecipientList(), index, '˼', 'ʺ');
		}

		public void ClearMessageRecipients()
		{
			ListClearer.ClearList<System.Collections.ArrayList>(processor.GetRecipientList(), 'ˏ', 'ʜ');
		}

		public void AddMessageRecipient()
		{
			SessionHandler.CollectState<System.Collections.ArrayList, object>(processor.GetRecipientList(), new DisplayText(), 944, 981);
		}

		public void AddMessageRecipient(string address)
		{
			SessionHandler.CollectState<System.Collections.ArrayList, object>(processor.GetRecipientList(), new DisplayText(address), 418, 455);
		}

		public void AddMessageRecipient(string address, int type)
		{
			SessionHandler.CollectState<System.Collections.ArrayList, object>(processor.GetRecipientList(), new DisplayText(address, type), 767, 666);
		}

		public int GetMessageRecipientCount()
		{
			int count = Pop3Connection.CountItems<System.Collections.ArrayList>(processor.GetRecipientList(), 251, '·');
			return count;
		}

		public string GetMessageRecipientAddress(int index)
		{
			System.IConvertible value = ((DisplayText) ListItemGetter.x<System.Collections.ArrayList>(processor.GetRecipientList(), index, 'ύ', 1020)).GetFragment();
			return (string) value;
		}

		public void SetMessageRecipientAddress(int index, string value)
		{
			try
			{
				((DisplayText) ListItemGetter.x<System.Collections.ArrayList>(processor.GetRecipientList(), index, 'ϫ', 986)).SetFragment(value);
			}
			catch (ConnectionException ex)
			{
				throw new ResultCodeException(ex);
			}
		}

		public string GetMessageRecipientName(int index)
		{
			System.IConvertible value = ((DisplayText) ListItemGetter.x<System.Collections.ArrayList>(processor.GetRecipientList(), index, 'Đ', 289)).GetValue();
			return (object) value as string;
		}

		public void SetMessageRecipientName(int index, string value)
		{
			try
			{
				((DisplayText) ListItemGetter.x<System.Collections.ArrayList>(processor.GetRecipientList(), index, '\u0016', 39)).SetValue(value);
			}
			catch (ConnectionException ex)
			{
				throw new ResultCodeException(ex);
			}
		}

		public string GetMessageRecipientOptions(int index)
		{
			System.IComparable value = ((DisplayText) ListItemGetter.x<System.Collections.ArrayList>(processor.GetRecipientList(), index, 'ë', 218)).GetSeparator();
			return (string) value;
		}

		public void SetMessageRecipientOptions(int index, string value)
		{
			try
			{
				((DisplayText) ListItemGetter.x<System.Collections.ArrayList>(processor.GetRecipientList(), index, 'ʄ', 693)).SetSeparator(value);
			}
			catch (ConnectionException ex)
			{
				throw new ResultCodeException(ex);
			}
		}

		public int GetMessageRecipientType(int index)
		{
			int value = ((DisplayText) ListItemGetter.x<System.Collections.ArrayList>(processor.GetRecipientList(), index, '͋', 890)).GetCount();
			return value;
		}

		public void SetMessageRecipientType(int index, int value)
		{
			try
			{
				((DisplayText) ListItemGetter.x<System.Collections.ArrayList>(processor.GetRecipientList(), index, 'ȹ', 520)).SetCount(value);
			}
			catch (ConnectionException ex)
			{
				throw new ResultCodeException(ex);
			}
		}

		public string GetMessageText()
		{
			System.IEquatable<string> value = processor.GetRecipients();
			return (string) value;
		}

		public void SetMessageText(string value)
		{
			try
			{
				processor.SendCommand(value);
			}
			catch (ConnectionException ex)
			{
				throw new ResultCodeException(ex);
			}
		}

		public string GetOtherHeaders()
		{
			object value = processor.GetMessageText();
			return value as string;
		}

		public void SetOtherHeaders(string value)
		{
			try
			{
				processor.SetOtherHeaders(value);
			}
			catch (ConnectionException ex)
			{
				throw new ResultCodeException(ex);
			}
		}

		public string GetPassword()
		{
			System.IComparable value = processor.GetPassword();
			return (object) value as string;
		}

		public void SetPassword(string value)
		{
			try
			{
				processor.SetPassword(value);
			}
			catch (ConnectionException ex)
			{
				throw new ResultCodeException(ex);
			}
		}

		public int GetImportanceValue()
		{
			int value = processor.GetPriority();
			return value;
		}

		public string GetImportance()
		{
			int value;
			string result;
			try
			{
				value = GetImportanceValue();
				switch (value)
				{
					case 0:
						result = "UNSPECIFIED";
						break;
					case 1:
						result = "NORMAL";
						break;
					case 2:
						result = "URGENT";
						break;
					case 3:
						result = "NON_URGENT";
						break;
					default:
						throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", value, "' is invalid.", 657, 753));
				}
			}
			catch (ConnectionException ex)
			{
				throw new ResultCodeException(ex);
			}
			return result;
		}

		public void SetImportanceValue(int value)
		{
			try
			{
				processor.SetPriority(value);
			}
			catch (ConnectionException ex)
			{
				throw new ResultCodeException(ex);
			}
		}

		public void SetImportance(string value)
		{
			try
			{
				bool notNull = !(value == null);
				if (!notNull)
				{
					throw new ConnectionException("The Enum string value can't be null.");
				}
				System.IComparable trimmed = EnumParser.TrimText<string>(value, 632, 625);
				if ((string) trimmed != null)
				{
					if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>((string) trimmed, "UNSPECIFIED", 'ʕ', 'ʨ'))
					{
						SetImportanceValue(0);
						return;
					}
					if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>((string) trimmed, "NORMAL", 'ĭ', 'Đ'))
					{
						SetImportanceValue(1);
						return;
					}
					if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>((string) trimmed, "URGENT", 'm', 'P'))
					{
						SetImportanceValue(2);
						return;
					}
					if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>((object) trimmed as string, "NON_URGENT", 'ˣ', '˞'))
					{
						SetImportanceValue(3);
						return;
					}
				}
				throw new ConnectionException(string.Concat("The Enum string value '", value, "' is invalid."));
			}
			catch (ConnectionException ex)
			{
				throw new ResultCodeException(ex);
			}
		}

		public string GetReadReceiptTo()
		{
			object value = processor.GetDispositionTo();
			return (string) value;
		}

		public void SetReadReceiptTo(string value)
		{
			try
			{
				processor.SetDispositionTo(value);
			}
			catch (ConnectionException ex)
			{
				throw new ResultCodeException(ex);
			}
		}

		public void RemoveRecipientKey(int index)
		{
			BusException.RemoveItemAt<System.Collections.ArrayList>(processor.GetFileSize(), index, 'ó', 'µ');
		}

		public void ClearRecipientKeys()
		{
			ListClearer.ClearList<System.Collections.ArrayList>(processor.GetFileSize(), '\u000B', 'X');
		}

		public void AddRecipientKey(string userId)
		{
			SessionHandler.CollectState<System.Collections.ArrayList, object>(processor.GetFileSize(), new PgpKey(userId), 117, 16);
		}

		public void AddRecipientKey(byte[] data)
		{
			processor.GetFileSize().Add(new PgpKey(data != null ? (byte[]) SinkBase.CloneObject<System.Array>(data, 602, 'ɗ') : null));
		}

		public void AddRecipientKey(string keyring, string userId)
		{
			SessionHandler.CollectState<System.Collections.ArrayList, object>(processor.GetFileSize(), new PgpKey(keyring, userId), 517, 608);
		}

		public void AddRecipientKey(string first, string second, string third, string fourth)
		{
			SessionHandler.CollectState<System.Collections.ArrayList, object>(processor.GetFileSize(), new PgpKey(first, second, third, fourth), 824, 861);
		}

		public void AddRecipientKey(byte[] data, string userId)
		{
			processor.GetFileSize().Add(new PgpKey(data != null ? (byte[]) SinkBase.CloneObject<System.Array>(data, 397, 'ƀ') : null, userId));
		}

		public int GetRecipientKeyCount()
		{
			int count = Pop3Connection.CountItems<System.Collections.ArrayList>(processor.GetFileSize(), 731, 'ʗ');
			return count;
		}

		public string GetRecipientKeyPublicText(int index)
		{
			object value = ((PgpKey) ListItemGetter.x<System.Collections.ArrayList>(processor.GetFileSize(), index, 'ū', 346)).ExportPublicText();
			return (string) value;
		}

		public byte[] GetRecipientKeySignatureBytes(int index)
		{
			System.Array value = ((PgpKey) ListItemGetter.x<System.Collections.ArrayList>(processor.GetFileSize(), index, 'Ć', 311)).GetSignatureBytes();
			return (byte[]) value;
		}

		public string GetRecipientKeySignatureText(int index)
		{
			System.ICloneable value;
			try
			{
				value = CodecHelper.GetString(((PgpKey) ListItemGetter.x<System.Collections.ArrayList>(processor.GetFileSize(), index, '̮', 799)).GetSignatureBytes(), ((SessionBase) processor).GetSigningCertificate());
			}
			catch (ConnectionException ex)
			{
				throw new ResultCodeException(ex);
			}
			return (string) value;
		}

		public void ImportRecipientKeyBytes(int index, byte[] data)
		{
			try
			{
				((PgpKey) ListItemGetter.x<System.Collections.ArrayList>(processor.GetFileSize(), index, 'σ', 1010)).ImportAllBytes(data != null ? (byte[]) SinkBase.CloneObject<System.Array>(data, 999, 'Ϫ') : null);
			}
			catch (ConnectionException ex)
			{
				throw new ResultCodeException(ex);
			}
		}

		public void ImportRecipientKeyBytes(int index, byte[] data, int offset, int length)
		{
			try
			{
				((PgpKey) ListItemGetter.x<System.Collections.ArrayList>(processor.GetFileSize(), index, '\r', 60)).ImportAllBytes(EncodingHelper.SliceBytes(data, offset, length));
			}
			catch (ConnectionException ex)
			{
				throw new ResultCodeException(ex);
			}
		}

		public void ImportRecipientKeyText(int index, string text)
		{
			try
			{
				((PgpKey) ListItemGetter.x<System.Collections.ArrayList>(processor.GetFileSize(), index, 'm', 92)).ImportAllBytes(EncodingHelper.EncodeDefault(text));
			}
			catch (ConnectionException ex)
			{
				throw new ResultCodeException(ex);
			}
		}

		public string GetRecipientKeySecretKeyText(int index)
		{
			System.Collections.IEnumerable value = ((PgpKey) ListItemGetter.x<System.Collections.ArrayList>(processor.GetFileSize(), index, 'ǯ', 478)).GetSecretKeyText();
			return (string) value;
		}

		public string GetRecipientKeyIdText(int index)
		{
			System.IComparable<string> value = ((PgpKey) ListItemGetter.x<System.Collections.ArrayList>(processor.GetFileSize(), index, 'Ĝ', 301)).GetKeyIdText();
			return (object) value as string;
		}

		public string GetRecipientKeyHashText(int index)
		{
			System.IEquatable<string> value = ((PgpKey) ListItemGetter.x<System.Collections.ArrayList>(processor.GetFileSize(), index, 'ϼ', 973)).GetHashText();
			return (object) value as string;
		}

		public string GetRecipientKeyOwnerText(int index)
		{
			System.ICloneable value = ((PgpKey) ListItemGetter.x<System.Collections.ArrayList>(processor.GetFileSize(), index, 'ŏ', 382)).GetOwnerText();
			return (string) value;
		}

		public string GetRecipientKeyIdentity(int index)
		{
			System.IComparable value = ((PgpKey) ListItemGetter.x<System.Collections.ArrayList>(processor.GetFileSize(), index, 'ȵ', 516)).GetKeyIdentity();
			return (object) value as string;
		}

		public void SetRecipientKeyIdentity(int index, string value)
		{
			try
			{
				((PgpKey) ListItemGetter.x<System.Collections.ArrayList>(processor.GetFileSize(), index, 'Č', 317)).SetKeyIdentity(value);
			}
			catch (ConnectionException ex)
			{
				throw new ResultCodeException(ex);
			}
		}

		public string GetRecipientKeyUserIdListing(int index)
		{
			System.Collections.Generic.IEnumerable<char> value = ((PgpKey) ListItemGetter.x<System.Collections.ArrayList>(processor.GetFileSize(), index, 'Ň', 374)).GetUserIdListing();
			return (string) value;
		}

		public string GetRecipientKeyName(int index)
		{
			System.IConvertible value = ((PgpKey) ListItemGetter.x<System.Collections.ArrayList>(processor.GetFileSize(), index, '\u0085', 180)).GetName();
			return (string) value;
		}

		public int GetRecipientKeyLabel(int index)
		{
			int value = ((PgpKey) ListItemGetter.x<System.Collections.ArrayList>(processor.GetFileSize(), index, ';', 10)).GetFrameworkLabel();
			return value;
		}

		public bool RecipientKeyHasValidSignature(int index)
		{
			bool value = ((PgpKey) ListItemGetter.x<System.Collections.ArrayList>(processor.GetFileSize(), index, 'Ɛ', 417)).HasValidSignature();
			return value;
		}

		public string GetRecipientKeySignatureListing(int index)
		{
			System.ICloneable value = ((PgpKey) ListItemGetter.x<System.Collections.ArrayList>(processor.GetFileSize(), index, 'ǋ', 506)).GetSignatureListing();
			return (object) value as string;
		}

		public bool RecipientKeyHasSecretKey(int index)
		{
			bool value = ((PgpKey) ListItemGetter.x<System.Collections.ArrayList>(processor.GetFileSize(), index, '̷', 774)).HasSecretKey();
			return value;
		}

		public string GetRecipientKeyTrustText(int index)
		{
			System.IEquatable<string> value = ((PgpKey) ListItemGetter.x<System.Collections.ArrayList>(processor.GetFileSize(), index, 'Ś', 363)).GetTrustText();
			return (object) value as string;
		}

		public int GetRecipientKeyTrustLevel(int index)
		{
			int value = ((PgpKey) ListItemGetter.x<System.Collections.ArrayList>(processor.GetFileSize(), index, 'Ȼ', 522)).GetTrustLevel();
			return value;
		}

		public string GetRecipientKeyFingerprint(int index)
		{
			System.Collections.Generic.IEnumerable<char> value = ((PgpKey) ListItemGetter.x<System.Collections.ArrayList>(processor.GetFileSize(), index, 'Å', 244)).GetFingerprintHex();
			return (object) value as string;
		}

		public void ImportRecipientKeyUserId(int index, string userId)
		{
			try
			{
				((PgpKey) ListItemGetter.x<System.Collections.ArrayList>(processor.GetFileSize(), index, 'ę', 296)).ImportUserId(userId);
			}
			catch (ConnectionException ex)
			{
				throw new ResultCodeException(ex);
			}
		}

		public string GetReplyTo()
		{
			object value = processor.GetReplyTo();
			return (string) value;
		}

		public void SetReplyTo(string value)
		{
			try
			{
				processor.SetReplyTo(value);
			}
			catch (ConnectionException ex)
			{
				throw new ResultCodeException(ex);
			}
		}

		public string GetSendTo()
		{
			object value = processor.GetToAddress();
			return (string) value;
		}

		public void SetSendTo(string value)
		{
			try
			{
				processor.SetToAddress(value);
			}
			catch (ConnectionException ex)
			{
				throw new ResultCodeException(ex);
			}
		}

		public int GetSensitivityValue()
		{
			int value = processor.GetSensitivity();
			return value;
		}

		public string GetSensitivity()
		{
			int value;
			string result;
			try
			{
				value = GetSensitivityValue();
				switch (value)
				{
					case 0:
						result = "UNSPECIFIED";
						break;
					case 1:
						result = "PERSONAL";
						break;
					case 2:
						result = "PRIVATE";
						break;
					case 3:
						result = "COMPANY_CONFIDENTIAL";
						break;
					default:
						throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", value, "' is invalid.", 298, 330));
				}
			}
			catch (ConnectionException ex)
			{
				throw new ResultCodeException(ex);
			}
			return result;
		}

		public void SetSensitivityValue(int value)
		{
			try
			{
				processor.SetSensitivity(value);
			}
			catch (ConnectionException ex)
			{
				throw new ResultCodeException(ex);
			}
		}

		public void SetSensitivity(string value)
		{
			try
			{
				bool notNull = !(value == null);
				if (!notNull)
				{
					throw new ConnectionException("The Enum string value can't be null.");
				}
				System.ICloneable trimmed = EnumParser.TrimText<string>(value, 713, 704);
				if ((string) trimmed != null)
				{
					if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>((object) trimmed as string, "UNSPECIFIED", 'Ō', 'ű'))
					{
						SetSensitivityValue(0);
						return;
					}
					if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>((object) trimmed as string, "PERSONAL", 'Ŝ', 'š'))
					{
						SetSensitivityValue(1);
						return;
					}
					if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>((object) trimmed as string, "PRIVATE", 'ɟ', 'ɢ'))
					{
						SetSensitivityValue(2);
						return;
					}
					if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>((string) trimmed, "COMPANY_CONFIDENTIAL", 'Ț', 'ȧ'))
					{
						SetSensitivityValue(3);
						return;
					}
				}
				throw new ConnectionException(string.Concat("The Enum string value '", value, "' is invalid."));
			}
			catch (ConnectionException ex)
			{
				throw new ResultCodeException(ex);
			}
		}

		public string GetSigningAlgorithm()
		{
			System.IComparable value = processor.GetSigningCertificate();
			return (string) value;
		}

		public void SetSigningAlgorithm(string value)
		{
			try
			{
				processor.SetUserId(value);
			}
			catch (ConnectionException ex)
			{
				throw new ResultCodeException(ex);
			}
		}

		public void ResetAcceptedServerCert()
		{
			try
			{
				processor.SetTrustedServerCertificate(new CertificateRecord());
			}
			catch (ConnectionException ex)
			{
				throw new ResultCodeException(ex);
			}
		}

		public void SetAcceptedServerCert(string encoded)
		{
			try
			{
				processor.SetTrustedServerCertificate(new CertificateRecord(encoded));
			}
			catch (ConnectionException ex)
			{
				throw new ResultCodeException(ex);
			}
		}

		public void SetAcceptedServerCert(byte[] encoded)
		{
			try
			{
				processor.SetTrustedServerCertificate(new CertificateRecord(encoded != null ? (byte[]) SinkBase.CloneObject<System.Array>(encoded, 341, 'Ř') : null));
			}
			catch (ConnectionException ex)
			{
				throw new ResultCodeException(ex);
			}
		}

		public void SetAcceptedServerCert(int storeType, string store, string storePassword, string subject)
		{
			try
			{
				processor.SetTrustedServerCertificate(new CertificateRecord(storeType, store, storePassword, subject));
			}
			catch (ConnectionException ex)
			{
				throw new ResultCodeException(ex);
			}
		}

		public void SetAcceptedServerCert(int storeType, string store, string storePassword, byte[] encoded)
		{
			try
			{
				processor.SetTrustedServerCertificate(new CertificateRecord(storeType, store, storePassword, encoded != null ? (byte[]) SinkBase.CloneObject<System.Array>(encoded, 925, 'ΐ') : null));
			}
			catch (ConnectionException ex)
			{
				throw new ResultCodeException(ex);
			}
		}

		public void SetAcceptedServerCert(int storeType, byte[] store, string storePassword, string subject)
		{
			try
			{
				processor.SetTrustedServerCertificate(new CertificateRecord(storeType, store != null ? (byte[]) SinkBase.CloneObject<System.Array>(store, 966, 'ϋ') : null, storePassword, subject));
			}
			catch (ConnectionException ex)
			{
				throw new ResultCodeException(ex);
			}
		}

		public void SetAcceptedServerCert(int storeType, byte[] store, string storePassword, byte[] encoded)
		{
			try
			{
				processor.SetTrustedServerCertificate(new CertificateRecord(storeType, store != null ? (byte[]) SinkBase.CloneObject<System.Array>(store, 878, 'ͣ') : null, storePassword, encoded != null ? (byte[]) SinkBase.CloneObject<System.Array>(encoded, 241, 'ü') : null));
			}
			catch (ConnectionException ex)
			{
				throw new ResultCodeException(ex);
			}
		}

		public string GetAcceptedServerCertValidFrom()
		{
			System.Collections.IEnumerable value = processor.GetTrustedServerCertificate().GetValidFromText();
			return (string) value;
		}

		public byte[] GetAcceptedServerCertData()
		{
			System.Array value = processor.GetTrustedServerCertificate().GetExportData();
			return (byte[]) value;
		}

		public void SetAcceptedServerCertData(byte[] data)
		{
			try
			{
				processor.GetTrustedServerCertificate().LoadFromData(data != null ? (byte[]) SinkBase.CloneObject<System.Array>(data, 640, 'ʍ') : null);
			}
			catch (ConnectionException ex)
			{
				throw new ResultCodeException(ex);
			}
		}

		public void SetAcceptedServerCertData(byte[] data, int offset, int length)
		{
			try
			{
				processor.GetTrustedServerCertificate().LoadFromData(EncodingHelper.SliceBytes(data, offset, length));
			}
			catch (ConnectionException ex)
			{
				throw new ResultCodeException(ex);
			}
		}

		public void SetAcceptedServerCertDataText(string text)
		{
			try
			{
				processor.GetTrustedServerCertificate().LoadFromData(EncodingHelper.EncodeDefault(text));
			}
			catch (ConnectionException ex)
			{
				throw new ResultCodeException(ex);
			}
		}

		public string GetAcceptedServerCertValidTo()
		{
			object value = processor.GetTrustedServerCertificate().GetValidToText();
			return (string) value;
		}

		public string GetAcceptedServerCertEnhancedKeyUsage()
		{
			System.Collections.Generic.IEnumerable<char> value = processor.GetTrustedServerCertificate().GetEnhancedKeyUsage();
			return (string) value;
		}

		public void SetAcceptedServerCertEnhancedKeyUsage(string value)
		{
			try
			{
				processor.GetTrustedServerCertificate().SetEnhancedKeyUsage(value);
			}
			catch (ConnectionException ex)
			{
				throw new ResultCodeException(ex);
			}
		}

		public string GetAcceptedServerCertSshPublicKey()
		{
			System.Collections.IEnumerable value = processor.GetTrustedServerCertificate().GetSshPublicKey();
			return (object) value as string;
		}

		public string GetAcceptedServerCertSerialNumber()
		{
			System.IEquatable<string> value = processor.GetTrustedServerCertificate().GetSerialNumber();
			return (object) value as string;
		}

		public string GetAcceptedServerCertTextData()
		{
			System.Collections.Generic.IEnumerable<char> value = processor.GetTrustedServerCertificate().GetTextData();
			return (string) value;
		}

		public bool AcceptedServerCertHasPrivateKey()
		{
			bool value = processor.GetTrustedServerCertificate().HasPrivateKey();
			return value;
		}

		public string GetAcceptedServerCertKeyContainer()
		{
			object value = processor.GetTrustedServerCertificate().GetKeyContainer();
			return (string) value;
		}

		public string GetAcceptedServerCertCharData()
		{
			System.IConvertible value = processor.GetTrustedServerCertificate().GetCharData();
			return (string) value;
		}

		public string GetAcceptedServerCertKeyAlgorithm()
		{
			object value = processor.GetTrustedServerCertificate().GetKeyAlgorithmName();
			return value as string;
		}

		public void SetAcceptedServerCertKeyAlgorithm(string value)
		{
			try
			{
				processor.GetTrustedServerCertificate().SetKeyAlgorithm(value);
			}
			catch (ConnectionException ex)
			{
				throw new ResultCodeException(ex);
			}
		}

		public int GetAcceptedServerCertVersion()
		{
			int value = processor.GetTrustedServerCertificate().GetVersion();
			return value;
		}

		public string GetAcceptedServerCertFriendlyName()
		{
			System.IEquatable<string> value = processor.GetTrustedServerCertificate().GetFriendlyName();
			return (object) value as string;
		}

		public string GetAcceptedServerCertSubjectSummary()
		{
			System.Collections.Generic.IEnumerable<char> value = processor.GetTrustedServerCertificate().GetSubjectSummary();
			return (object) value as string;
		}

		public byte[] GetAcceptedServerCertStore()
		{
			object value = processor.GetTrustedServerCertificate().GetStoreBytes();
			return (byte[]) value;
		}

		public void SetAcceptedServerCertStore(byte[] store)
		{
			try
			{
				processor.GetTrustedServerCertificate().SetStoreData(store != null ? (byte[]) SinkBase.CloneObject<System.Array>(store, 10, '\u0007') : null);
			}
			catch (ConnectionException ex)
			{
				throw new ResultCodeException(ex);
			}
		}

		public void SetAcceptedServerCertStore(byte[] store, int offset, int length)
		{
			try
			{
				processor.GetTrustedServerCertificate().SetStoreData(EncodingHelper.SliceBytes(store, offset, length));
			}
			catch (ConnectionException ex)
			{
				throw new ResultCodeException(ex);
			}
		}

		public void SetAcceptedServerCertStoreText(string store)
		{
			try
			{
				processor.GetTrustedServerCertificate().SetStoreData(EncodingHelper.EncodeDefault(store));
			}
			catch (ConnectionException ex)
			{
				throw new ResultCodeException(ex);
			}
		}

		public string GetAcceptedServerCertStorePath()
		{
			System.ICloneable value = processor.GetTrustedServerCertificate().GetDotNetLabelText();
			return (object) value as string;
		}

		public void SetAcceptedServerCertStorePath(string value)
		{
			try
			{
				processor.GetTrustedServerCertificate().SetStorePath(value);
			}
			catch (ConnectionException ex)
			{
				throw new ResultCodeException(ex);
			}
		}

		public int GetKeyStoreTypeValue()
		{
			int value = processor.GetTrustedServerCertificate().GetStoreType();
			return value;
		}

		public string GetKeyStoreType()
		{
			int value;
			string result;
			try
			{
				value = GetKeyStoreTypeValue();
				switch (value)
				{
					case 0:
						result = "USER";
						break;
					case 1:
						result = "MACHINE";
						break;
					case 2:
						result = "PFXFILE";
						break;
					case 3:
						result = "PFXBLOB";
						break;
					case 4:
						result = "JKSFILE";
						break;
					case 5:
						result = "JKSBLOB";
						break;
					case 6:
						result = "PEMKEY_FILE";
						break;
					case 7:
						result = "PEMKEY_BLOB";
						break;
					case 8:
						result = "PUBLIC_KEY_FILE";
						break;
					case 9:
						result = "PUBLIC_KEY_BLOB";
						break;
					case 10:
						result = "SSHPUBLIC_KEY_BLOB";
						break;
					case 11:
						result = "P7BFILE";
						break;
					case 12:
						result = "P7BBLOB";
						break;
					case 13:
						result = "SSHPUBLIC_KEY_FILE";
						break;
					case 14:
						result = "PPKFILE";
						break;
					case 15:
						result = "PPKBLOB";
						break;
					case 16:
						result = "XMLFILE";
						break;
					case 17:
						result = "XMLBLOB";
						break;
					default:
						throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", value, "' is invalid.", 231, 135));
				}
			}
			catch (ConnectionException ex)
			{
				throw new ResultCodeException(ex);
			}
			return result;
		}

		public void SetKeyStoreTypeValue(int value)
		{
			try
			{
				processor.GetTrustedServerCertificate().SetStoreType(value);
			}
			catch (ConnectionException ex)
			{
				throw new ResultCodeException(ex);
			}
		}

		public void SetKeyStoreType(string value)
		{
			try
			{
				bool notNull = !(value == null);
				if (!notNull)
				{
					throw new ConnectionException("The Enum string value can't be null.");
				}
				System.IComparable<string> trimmed = EnumParser.TrimText<string>(value, 302, 295);
				if ((string) trimmed != null)
				{
					if (LookupTables.LookupTable174 == null)
					{
						System.Collections.Generic.Dictionary<string, int> table = new System.Collections.Generic.Dictionary<string, int>(18);
						table.Add("USER", 0);
						table.Add("MACHINE", 1);
						table.Add("PFXFILE", 2);
						table.Add("PFXBLOB", 3);
						table.Add("JKSFILE", 4);
						table.Add("JKSBLOB", 5);
						table.Add("PEMKEY_FILE", 6);
						table.Add("PEMKEY_BLOB", 7);
						table.Add("PUBLIC_KEY_FILE", 8);
						table.Add("PUBLIC_KEY_BLOB", 9);
						table.Add("SSHPUBLIC_KEY_BLOB", 10);
						table.Add("P7BFILE", 11);
						table.Add("P7BBLOB", 12);
						table.Add("SSHPUBLIC_KEY_FILE", 13);
						table.Add("PPKFILE", 14);
						table.Add("PPKBLOB", 15);
						table.Add("XMLFILE", 16);
						table.Add("XMLBLOB", 17);
						LookupTables.LookupTable174 = table;
					}
					int index;
					if (LookupTables.LookupTable174.TryGetValue((string) trimmed, out index))
					{
						if (index >= 0 && index <= 17)
						{
							SetKeyStoreTypeValue(index);
							return;
						}
					}
				}
				throw new ConnectionException(TransferPump.ReplaceText<string, string, string>("The Enum string value '", value, "' is invalid.", 'ʝ', 'ʖ'));
			}
			catch (ConnectionException ex)
			{
				throw new ResultCodeException(ex);
			}
		}

		public string GetAcceptedServerCertSubject()
		{
			System.IComparable value = processor.GetTrustedServerCertificate().GetSubjectName();
			return (string) value;
		}

		public void SetAcceptedServerCertSubject(string value)
		{
			try
			{
				processor.GetTrustedServerCertificate().LoadBySubject(value);
			}
			catch (ConnectionException ex)
			{
				throw new ResultCodeException(ex);
			}
		}

		public string GetAcceptedServerCertSubjectAltNames()
		{
			System.IComparable value = processor.GetTrustedServerCertificate().GetSubjectAltNameText();
			return (object) value as string;
		}

		public string GetAcceptedServerCertThumbprint()
		{
			object value = processor.GetTrustedServerCertificate().GetThumbprintText();
			return value as string;
		}

		public string GetAcceptedServerCertIssuer()
		{
			System.ICloneable value = processor.GetTrustedServerCertificate().GetIssuerText();
			return (string) value;
		}

		public string GetAcceptedServerCertKeyUsage()
		{
			System.IComparable<string> value = processor.GetTrustedServerCertificate().GetKeyUsageText();
			return (object) value as string;
		}

		public void SetAcceptedServerCertKeyUsage(string value)
		{
			try
			{
				processor.GetTrustedServerCertificate().SetKeyUsageText(value);
			}
			catch (ConnectionException ex)
			{
				throw new ResultCodeException(ex);
			}
		}

		public int GetAcceptedServerCertKeyUsageFlags()
		{
			int value = processor.GetTrustedServerCertificate().GetKeyUsageFlags();
			return value;
		}

		public void SetAcceptedServerCertKeyUsageFlags(int value)
		{
			try
			{
				processor.GetTrustedServerCertificate().SetKeyUsageFlags(value);
			}
			catch (ConnectionException ex)
			{
				throw new ResultCodeException(ex);
			}
		}

		public string GetAcceptedServerCertPrivateKeyName()
		{
			System.Collections.Generic.IEnumerable<char> value = processor.GetTrustedServerCertificate().GetPrivateKeyName();
			return (string) value;
		}

		public void ResetSslCert()
		{
			try
			{
				processor.SetSslClientCertificate(new CertificateRecord());
			}
			catch (ConnectionException ex)
			{
				throw new ResultCodeException(ex);
			}
		}

		public void SetSslCert(string encoded)
		{
			try
			{
				processor.SetSslClientCertificate(new CertificateRecord(encoded));
			}
			catch (ConnectionException ex)
			{
				throw new ResultCodeException(ex);
			}
		}

		public void SetSslCert(byte[] encoded)
		{
			try
			{
				processor.SetSslClientCertificate(new CertificateRecord(encoded != null ? (byte[]) SinkBase.CloneObject<System.Array>(encoded, 830, '̳') : null));
			}
			catch (ConnectionException ex)
			{
				throw new ResultCodeException(ex);
			}
		}

		public void SetSslCert(int storeType, string store, string storePassword, string subject)
		{
			try
			{
				processor.SetSslClientCertificate(new CertificateRecord(storeType, store, storePassword, subject));
			}
			catch (ConnectionException ex)
			{
				throw new ResultCodeException(ex);
			}
		}

		public void SetSslCert(int storeType, string store, string storePassword, byte[] encoded)
		{
			try
			{
				processor.SetSslClientCertificate(new CertificateRecord(storeType, store, storePassword, encoded != null ? (byte[]) SinkBase.CloneObject<System.Array>(encoded, 460, 'ǁ') : null));
			}
			catch (ConnectionException ex)
			{
				throw new ResultCodeException(ex);
			}
		}

		public void SetSslCert(int storeType, byte[] store, string storePassword, string subject)
		{
			try
			{
				processor.SetSslClientCertificate(new CertificateRecord(storeType, store != null ? (byte[]) SinkBase.CloneObject<System.Array>(store, 162, '¯') : null, storePassword, subject));
			}
			catch (ConnectionException ex)
			{
				throw new ResultCodeException(ex);
			}
		}

		public void SetSslCert(int storeType, byte[] store, string storePassword, byte[] encoded)
		{
			try
			{
				processor.SetSslClientCertificate(new CertificateRecord(storeType, store != null ? (byte[]) SinkBase.CloneObject<System.Array>(store, 340, 'ř') : null, storePassword, encoded != null ? (byte[]) SinkBase.CloneObject<System.Array>(encoded, 684, 'ʡ') : null));
			}
			catch (ConnectionException ex)
			{
				throw new ResultCodeException(ex);
			}
		}

		public string GetSslCertValidFrom()
		{
			System.ICloneable value = processor.GetSslClientCertificate().GetValidFromText();
			return (object) value as string;
		}

		public byte[] GetSslCertData()
		{
			object value = processor.GetSslClientCertificate().GetExportData();
			return value as byte[];
		}

		public void SetSslCertData(byte[] data)
		{
			try
			{
				processor.GetSslClientCertificate().LoadFromData(data != null ? (byte[]) SinkBase.CloneObject<System.Array>(data, 961, 'ό') : null);
			}
			catch (ConnectionException ex)
			{
				throw new ResultCodeException(ex);
			}
		}

		public void SetSslCertData(byte[] data, int offset, int length)
		{
			try
			{
				processor.GetSslClientCertificate().LoadFromData(EncodingHelper.SliceBytes(data, offset, length));
			}
			catch (ConnectionException ex)
			{
				throw new ResultCodeException(ex);
			}
		}

		public void SetSslCertDataText(string text)
		{
			try
			{
				processor.GetSslClientCertificate().LoadFromData(EncodingHelper.EncodeDefault(text));
			}
			catch (ConnectionException ex)
			{
				throw new ResultCodeException(ex);
			}
		}

		public string GetSslCertValidTo()
		{
			System.Collections.IEnumerable value = processor.GetSslClientCertificate().GetValidToText();
			return (string) value;
		}

		public string GetSslCertEnhancedKeyUsage()
		{
			System.IEquatable<string> value = processor.GetSslClientCertificate().GetEnhancedKeyUsage();
			return (object) value as string;
		}

		public void SetSslCertEnhancedKeyUsage(string value)
		{
			try
			{
				processor.GetSslClientCertificate().SetEnhancedKeyUsage(value);
			}
			catch (ConnectionException ex)
			{
				throw new ResultCodeException(ex);
			}
		}

		public string GetSslCertSshPublicKey()
		{
			System.IComparable value = processor.GetSslClientCertificate().GetSshPublicKey();
			return (string) value;
		}

		public string GetSslCertSerialNumber()
		{
			System.Collections.IEnumerable value = processor.GetSslClientCertificate().GetSerialNumber();
			return (string) value;
		}

		public string GetSslCertTextData()
		{
			System.IConvertible value = processor.GetSslClientCertificate().GetTextData();
			return (object) value as string;
		}

		public bool SslCertHasPrivateKey()
		{
			bool value = processor.GetSslClientCertificate().HasPrivateKey();
			return value;
		}

		public string GetSslCertKeyContainer()
		{
			System.Collections.IEnumerable value = processor.GetSslClientCertificate().GetKeyContainer();
			return (object) value as string;
		}

		public string GetSslCertCharData()
		{
			System.IComparable value = processor.GetSslClientCertificate().GetCharData();
			return (string) value;
		}

		public string GetSslCertKeyAlgorithm()
		{
			System.ICloneable value = processor.GetSslClientCertificate().GetKeyAlgorithmName();
			return (object) value as string;
		}

		public void SetSslCertKeyAlgorithm(string value)
		{
			try
			{
				processor.GetSslClientCertificate().SetKeyAlgorithm(value);
			}
			catch (ConnectionException ex)
			{
				throw new ResultCodeException(ex);
			}
		}

		public int GetSslCertVersion()
		{
			int value = processor.GetSslClientCertificate().GetVersion();
			return value;
		}

		public string GetSslCertFriendlyName()
		{
			System.IEquatable<string> value = processor.GetSslClientCertificate().GetFriendlyName();
			return (string) value;
		}

		public string GetSslCertSubjectSummary()
		{
			System.IConvertible value = processor.GetSslClientCertificate().GetSubjectSummary();
			return (object) value as string;
		}

		public byte[] GetSslCertStore()
		{
			object value = processor.GetSslClientCertificate().GetStoreBytes();
			return value as byte[];
		}

		public void SetSslCertStore(byte[] store)
		{
			try
			{
				processor.GetSslClientCertificate().SetStoreData(store != null ? (byte[]) SinkBase.CloneObject<System.Array>(store, 539, 'Ȗ') : null);
			}
			catch (ConnectionException ex)
			{
				throw new ResultCodeException(ex);
			}
		}

		public void SetSslCertStore(byte[] store, int offset, int length)
		{
			try
			{
				processor.GetSslClientCertificate().SetStoreData(EncodingHelper.SliceBytes(store, offset, length));
			}
			catch (ConnectionException ex)
			{
				throw new ResultCodeException(ex);
			}
		}

		public void SetSslCertStoreText(string store)
		{
			try
			{
				processor.GetSslClientCertificate().SetStoreData(EncodingHelper.EncodeDefault(store));
			}
			catch (ConnectionException ex)
			{
				throw new ResultCodeException(ex);
			}
		}

		public string GetSslCertStorePath()
		{
			System.Collections.IEnumerable value = processor.GetSslClientCertificate().GetDotNetLabelText();
			return (string) value;
		}

		public void SetSslCertStorePath(string value)
		{
			try
			{
				processor.GetSslClientCertificate().SetStorePath(value);
			}
			catch (ConnectionException ex)
			{
				throw new ResultCodeException(ex);
			}
		}

		public int GetSslCertStoreTypeValue()
		{
			int value = processor.GetSslClientCertificate().GetStoreType();
			return value;
		}

		public string GetSslCertStoreType()
		{
			int value;
			string result;
			try
			{
				value = GetSslCertStoreTypeValue();
				switch (value)
				{
					case 0:
						result = "USER";
						break;
					case 1:
						result = "MACHINE";
						break;
					case 2:
						result = "PFXFILE";
						break;
					case 3:
						result = "PFXBLOB";
						break;
					case 4:
						result = "JKSFILE";
						break;
					case 5:
						result = "JKSBLOB";
						break;
					case 6:
						result = "PEMKEY_FILE";
						break;
					case 7:
						result = "PEMKEY_BLOB";
						break;
					case 8:
						result = "PUBLIC_KEY_FILE";
						break;
					case 9:
						result = "PUBLIC_KEY_BLOB";
						break;
					case 10:
						result = "SSHPUBLIC_KEY_BLOB";
						break;
					case 11:
						result = "P7BFILE";
						break;
					case 12:
						result = "P7BBLOB";
						break;
					case 13:
						result = "SSHPUBLIC_KEY_FILE";
						break;
					case 14:
						result = "PPKFILE";
						break;
					case 15:
						result = "PPKBLOB";
						break;
					case 16:
						result = "XMLFILE";
						break;
					case 17:
						result = "XMLBLOB";
						break;
					default:
						throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", value, "' is invalid.", 466, 434));
				}
			}
			catch (ConnectionException ex)
			{
				throw new ResultCodeException(ex);
			}
			return result;
		}

		public void SetSslCertStoreTypeValue(int value)
		{
			try
			{
				processor.GetSslClientCertificate().SetStoreType(value);
			}
			catch (ConnectionException ex)
			{
				throw new ResultCodeException(ex);
			}
		}

		public void SetSslCertStoreType(string value)
		{
			try
			{
				bool notNull = !(value == null);
				if (!notNull)
				{
					throw new ConnectionException("The Enum string value can't be null.");
				}
				System.Collections.IEnumerable trimmed = EnumParser.TrimText<string>(value, 871, 878);
				if ((string) trimmed != null)
				{
					if (LookupTables.LookupTable175 == null)
					{
						System.Collections.Generic.Dictionary<string, int> table = new System.Collections.Generic.Dictionary<string, int>(18);
						table.Add("USER", 0);
						table.Add("MACHINE", 1);
						table.Add("PFXFILE", 2);
						table.Add("PFXBLOB", 3);
						table.Add("JKSFILE", 4);
						table.Add("JKSBLOB", 5);
						table.Add("PEMKEY_FILE", 6);
						table.Add("PEMKEY_BLOB", 7);
						table.Add("PUBLIC_KEY_FILE", 8);
						table.Add("PUBLIC_KEY_BLOB", 9);
						table.Add("SSHPUBLIC_KEY_BLOB", 10);
						table.Add("P7BFILE", 11);
						table.Add("P7BBLOB", 12);
						table.Add("SSHPUBLIC_KEY_FILE", 13);
						table.Add("PPKFILE", 14);
						table.Add("PPKBLOB", 15);
						table.Add("XMLFILE", 16);
						table.Add("XMLBLOB", 17);
						LookupTables.LookupTable175 = table;
					}
					int index;
					if (LookupTables.LookupTable175.TryGetValue((object) trimmed as string, out index))
					{
						if (index >= 0 && index <= 17)
						{
							SetSslCertStoreTypeValue(index);
							return;
						}
					}
				}
				throw new ConnectionException(TransferPump.ReplaceText<string, string, string>("The Enum string value '", value, "' is invalid.", 'ϒ', 'ϙ'));
			}
			catch (ConnectionException ex)
			{
				throw new ResultCodeException(ex);
			}
		}

		public string GetSslCertSubject()
		{
			object value = processor.GetSslClientCertificate().GetSubjectName();
			return value as string;
		}

		public void SetSslCertSubject(string value)
		{
			try
			{
				processor.GetSslClientCertificate().LoadBySubject(value);
			}
			catch (ConnectionException ex)
			{
				throw new ResultCodeException(ex);
			}
		}

		public string GetSslCertSubjectAltNames()
		{
			System.IComparable<string> value = processor.GetSslClientCertificate().GetSubjectAltNameText();
			return (string) value;
		}

		public string GetSslCertThumbprint()
		{
			System.IEquatable<string> value = processor.GetSslClientCertificate().GetThumbprintText();
			return (object) value as string;
		}

		public string GetSslCertIssuer()
		{
			System.IEquatable<string> value = processor.GetSslClientCertificate().GetIssuerText();
			return (string) value;
		}

		public string GetSslCertKeyUsage()
		{
			object value = processor.GetSslClientCertificate().GetKeyUsageText();
			return value as string;
		}

		public void SetSslCertKeyUsage(string value)
		{
			try
			{
				processor.GetSslClientCertificate().SetKeyUsageText(value);
			}
			catch (ConnectionException ex)
			{
				throw new ResultCodeException(ex);
			}
		}

		public int GetSslCertKeyUsageFlags()
		{
			int value = processor.GetSslClientCertificate().GetKeyUsageFlags();
			return value;
		}

		public void SetSslCertKeyUsageFlags(int value)
		{
			try
			{
				processor.GetSslClientCertificate().SetKeyUsageFlags(value);
			}
			catch (ConnectionException ex)
			{
				throw new ResultCodeException(ex);
			}
		}

		public string GetSslCertPrivateKeyName()
		{
			System.Collections.Generic.IEnumerable<char> value = processor.GetSslClientCertificate().GetPrivateKeyName();
			return (string) value;
		}

		public string GetServerCertValidFrom()
		{
			System.IConvertible value = processor.GetPeerCertificate().GetValidFromText();
			return (string) value;
		}

		public byte[] GetServerCertData()
		{
			System.Array value = processor.GetPeerCertificate().GetExportData();
			return value as byte[];
		}

		public void SetServerCertData(byte[] data)
		{
			try
			{
				processor.GetPeerCertificate().LoadFromData(data != null ? (byte[]) SinkBase.CloneObject<System.Array>(data, 57, '4') : null);
			}
			catch (ConnectionException ex)
			{
				throw new ResultCodeException(ex);
			}
		}

		public void SetServerCertData(byte[] data, int offset, int length)
		{
			try
			{
				processor.GetPeerCertificate().LoadFromData(EncodingHelper.SliceBytes(data, offset, length));
			}
			catch (ConnectionException ex)
			{
				throw new ResultCodeException(ex);
			}
		}

		public void SetServerCertDataText(string text)
		{
			try
			{
				processor.GetPeerCertificate().LoadFromData(EncodingHelper.EncodeDefault(text));
			}
			catch (ConnectionException ex)
			{
				throw new ResultCodeException(ex);
			}
		}

		public string GetServerCertValidTo()
		{
			System.IComparable<string> value = processor.GetPeerCertificate().GetValidToText();
			return (object) value as string;
		}

		public string GetServerCertEnhancedKeyUsage()
		{
			object value = processor.GetPeerCertificate().GetEnhancedKeyUsage();
			return (string) value;
		}

		public void SetServerCertEnhancedKeyUsage(string value)
		{
			try
			{
				processor.GetPeerCertificate().SetEnhancedKeyUsage(value);
			}
			catch (ConnectionException ex)
			{
				throw new ResultCodeException(ex);
			}
		}

		public string GetServerCertSshPublicKey()
		{
			System.Collections.IEnumerable value = processor.GetPeerCertificate().GetSshPublicKey();
			return (string) value;
		}

		public string GetServerCertSerialNumber()
		{
			System.IComparable value = processor.GetPeerCertificate().GetSerialNumber();
			return (object) value as string;
		}

		public string GetServerCertTextData()
		{
			System.ICloneable value = processor.GetPeerCertificate().GetTextData();
			return (string) value;
		}

		public bool ServerCertHasPrivateKey()
		{
			bool value = processor.GetPeerCertificate().HasPrivateKey();
			return value;
		}

		public string GetServerCertKeyContainer()
		{
			object value = processor.GetPeerCertificate().GetKeyContainer();
			return (string) value;
		}

		public string GetServerCertCharData()
		{
			System.Collections.Generic.IEnumerable<char> value = processor.GetPeerCertificate().GetCharData();
			return (string) value;
		}

		public string GetServerCertKeyAlgorithm()
		{
			System.IEquatable<string> value = processor.GetPeerCertificate().GetKeyAlgorithmName();
			return (string) value;
		}

		public void SetServerCertKeyAlgorithm(string value)
		{
			try
			{
				processor.GetPeerCertificate().SetKeyAlgorithm(value);
			}
			catch (ConnectionException ex)
			{
				throw new ResultCodeException(ex);
			}
		}

		public int GetServerCertVersion()
		{
			int value = processor.GetPeerCertificate().GetVersion();
			return value;
		}

		public string GetServerCertFriendlyName()
		{
			System.IComparable<string> value = processor.GetPeerCertificate().GetFriendlyName();
			return (object) value as string;
		}

		public string GetServerCertSubjectSummary()
		{
			object value = processor.GetPeerCertificate().GetSubjectSummary();
			return (string) value;
		}

		public byte[] GetServerCertStore()
		{
			object value = processor.GetPeerCertificate().GetStoreBytes();
			return (byte[]) value;
		}

		public void SetServerCertStore(byte[] store)
		{
			try
			{
				processor.GetPeerCertificate().SetStoreData(store != null ? (byte[]) SinkBase.CloneObject<System.Array>(store, 202, 'Ç') : null);
			}
			catch (ConnectionException ex)
			{
				throw new ResultCodeException(ex);
			}
		}

		public void SetServerCertStore(byte[] store, int offset, int length)
		{
			try
			{
				processor.GetPeerCertificate().SetStoreData(EncodingHelper.SliceBytes(store, offset, length));
			}
			catch (ConnectionException ex)
			{
				throw new ResultCodeException(ex);
			}
		}

		public void SetServerCertStoreText(string store)
		{
			try
			{
				processor.GetPeerCertificate().SetStoreData(EncodingHelper.EncodeDefault(store));
			}
			catch (ConnectionException ex)
			{
				throw new ResultCodeException(ex);
			}
		}

		public string GetServerCertStorePath()
		{
			System.ICloneable value = processor.GetPeerCertificate().GetDotNetLabelText();
			return (object) value as string;
		}

		public void SetServerCertStorePath(string value)
		{
			try
			{
				processor.GetPeerCertificate().SetStorePath(value);
			}
			catch (ConnectionException ex)
			{
				throw new ResultCodeException(ex);
			}
		}

		public int GetServerCertStoreTypeValue()
		{
			int value = processor.GetPeerCertificate().GetStoreType();
			return value;
		}

		public string GetServerCertStoreType()
		{
			int value;
			string result;
			try
			{
				value = GetServerCertStoreTypeValue();
				switch (value)
				{
					case 0:
						result = "USER";
						break;
					case 1:
						result = "MACHINE";
						break;
					case 2:
						result = "PFXFILE";
						break;
					case 3:
						result = "PFXBLOB";
						break;
					case 4:
						result = "JKSFILE";
						break;
					case 5:
						result = "JKSBLOB";
						break;
					case 6:
						result = "PEMKEY_FILE";
						break;
					case 7:
						result = "PEMKEY_BLOB";
						break;
					case 8:
						result = "PUBLIC_KEY_FILE";
						break;
					case 9:
						result = "PUBLIC_KEY_BLOB";
						break;
					case 10:
						result = "SSHPUBLIC_KEY_BLOB";
						break;
					case 11:
						result = "P7BFILE";
						break;
					case 12:
						result = "P7BBLOB";
						break;
					case 13:
						result = "SSHPUBLIC_KEY_FILE";
						break;
					case 14:
						result = "PPKFILE";
						break;
					case 15:
						result = "PPKBLOB";
						break;
					case 16:
						result = "XMLFILE";
						break;
					case 17:
						result = "XMLBLOB";
						break;
					default:
						throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", value, "' is invalid.", 58, 90));
				}
			}
			catch (ConnectionException ex)
			{
				throw new ResultCodeException(ex);
			}
			return result;
		}

		public void SetServerCertStoreTypeValue(int value)
		{
			try
			{
				processor.GetPeerCertificate().SetStoreType(value);
			}
			catch (ConnectionException ex)
			{
				throw new ResultCodeException(ex);
			}
		}

		public void SetServerCertStoreType(string value)
		{
			try
			{
				bool notNull = !(value == null);
				if (!notNull)
				{
					throw new ConnectionException("The Enum string value can't be null.");
				}
				System.IConvertible trimmed = EnumParser.TrimText<string>(value, 8, 1);
				if ((string) trimmed != null)
				{
					if (LookupTables.LookupTable176 == null)
					{
						System.Collections.Generic.Dictionary<string, int> table = new System.Collections.Generic.Dictionary<string, int>(18);
						table.Add("USER", 0);
						table.Add("MACHINE", 1);
						table.Add("PFXFILE", 2);
						table.Add("PFXBLOB", 3);
						table.Add("JKSFILE", 4);
						table.Add("JKSBLOB", 5);
						table.Add("PEMKEY_FILE", 6);
						table.Add("PEMKEY_BLOB", 7);
						table.Add("PUBLIC_KEY_FILE", 8);
						table.Add("PUBLIC_KEY_BLOB", 9);
						table.Add("SSHPUBLIC_KEY_BLOB", 10);
						table.Add("P7BFILE", 11);
						table.Add("P7BBLOB", 12);
						table.Add("SSHPUBLIC_KEY_FILE", 13);
						table.Add("PPKFILE", 14);
						table.Add("PPKBLOB", 15);
						table.Add("XMLFILE", 16);
						table.Add("XMLBLOB", 17);
						LookupTables.LookupTable176 = table;
					}
					int index;
					if (LookupTables.LookupTable176.TryGetValue((object) trimmed as string, out index))
					{
						if (index >= 0 && index <= 17)
						{
							SetServerCertStoreTypeValue(index);
							return;
						}
					}
				}
				throw new ConnectionException(TransferPump.ReplaceText<string, string, string>("The Enum string value '", value, "' is invalid.", '2', '9'));
			}
			catch (ConnectionException ex)
			{
				throw new ResultCodeException(ex);
			}
		}

		public string GetServerCertSubject()
		{
			System.Collections.Generic.IEnumerable<char> value = processor.GetPeerCertificate().GetSubjectName();
			return (object) value as string;
		}

		public void SetServerCertSubject(string value)
		{
			try
			{
				processor.GetPeerCertificate().LoadBySubject(value);
			}
			catch (ConnectionException ex)
			{
				throw new ResultCodeException(ex);
			}
		}

		public string GetServerCertSubjectAltNames()
		{
			object value = processor.GetPeerCertificate().GetSubjectAltNameText();
			return (string) value;
		}

		public string GetServerCertThumbprint()
		{
			object value = processor.GetPeerCertificate().GetThumbprintText();
			return value as string;
		}

		public string GetServerCertIssuer()
		{
			System.IComparable value = processor.GetPeerCertificate().GetIssuerText();
			return (string) value;
		}

		public string GetServerCertKeyUsage()
		{
			object value = processor.GetPeerCertificate().GetKeyUsageText();
			return (string) value;
		}

		public void SetServerCertKeyUsage(string value)
		{
			try
			{
				processor.GetPeerCertificate().SetKeyUsageText(value);
			}
			catch (ConnectionException ex)
			{
				throw new ResultCodeException(ex);
			}
		}

		public int GetServerCertKeyUsageFlags()
		{
			int value = processor.GetPeerCertificate().GetKeyUsageFlags();
			return value;
		}

		public void SetServerCertKeyUsageFlags(int value)
		{
			try
			{
				processor.GetPeerCertificate().SetKeyUsageFlags(value);
			}
			catch (ConnectionException ex)
			{
				throw new ResultCodeException(ex);
			}
		}

		public string GetServerCertPrivateKeyName()
		{
			System.IConvertible value = processor.GetPeerCertificate().GetPrivateKeyName();
			return (object) value as string;
		}

		public int GetIntegrityModeValue()
		{
			int value = processor.GetStartMode();
			return value;
		}

		public string GetIntegrityMode()
		{
			int value;
			string result;
			try
			{
				value = GetIntegrityModeValue();
				switch (value)
				{
					case 0:
						result = "AUTOMATIC";
						break;
					case 1:
						result = "IMPLICIT";
						break;
					case 2:
						result = "EXPLICIT";
						break;
					case 3:
						result = "NONE";
						break;
					default:
						throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", value, "' is invalid.", 159, 255));
				}
			}
			catch (ConnectionException ex)
			{
				throw new ResultCodeException(ex);
			}
			return result;
		}

		public void SetIntegrityModeValue(int value)
		{
			try
			{
				((ProxyClient) processor).GetRecipient(value);
			}
			catch (ConnectionException ex)
			{
				throw new ResultCodeException(ex);
			}
		}

		public void SetIntegrityMode(string value)
		{
			try
			{
				bool notNull = !(value == null);
				if (!notNull)
				{
					throw new ConnectionException("The Enum string value can't be null.");
				}
				System.Collections.IEnumerable trimmed = EnumParser.TrimText<string>(value, 172, 165);
				if ((object) trimmed is string)
				{
					if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>((object) trimmed as string, "AUTOMATIC", 'ϑ', 'Ϭ'))
					{
						SetIntegrityModeValue(0);
						return;
					}
					if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>((object) trimmed as string, "IMPLICIT", 'ȹ', 'Ȅ'))
					{
						SetIntegrityModeValue(1);
						return;
					}
					if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>((string) trimmed, "EXPLICIT", 'ľ', 'ă'))
					{
						SetIntegrityModeValue(2);
						return;
					}
					if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>((object) trimmed as string, "NONE", 'ɋ', 'ɶ'))
					{
						SetIntegrityModeValue(3);
						return;
					}
				}
				throw new ConnectionException(string.Concat("The Enum string value '", value, "' is invalid."));
			}
			catch (ConnectionException ex)
			{
				throw new ResultCodeException(ex);
			}
		}

		public string GetSubject()
		{
			System.IConvertible value = processor.GetSubject();
			return (string) value;
		}

		public void SetSubject(string value)
		{
			try
			{
				processor.SetSubject(value);
			}
			catch (ConnectionException ex)
			{
				throw new ResultCodeException(ex);
			}
		}

		public int GetTimeout()
		{
			int value = processor.GetTimeoutSeconds();
			return value;
		}

		public void SetTimeout(int value)
		{
			try
			{
				processor.SetTimeout(value);
			}
			catch (ConnectionException ex)
			{
				throw new ResultCodeException(ex);
			}
		}

		public string GetUser()
		{
			System.ICloneable value = processor.GetAuthUser();
			return (string) value;
		}

		public void SetUser(string value)
		{
			try
			{
				processor.SetAuthUser(value);
			}
			catch (ConnectionException ex)
			{
				throw new ResultCodeException(ex);
			}
		}

		public void WriteString(string text)
		{
			try
			{
				processor.WriteString(text);
			}
			catch (ConnectionException ex)
			{
				throw new ResultCodeException(ex);
			}
		}

		public string Config(string configurationString)
		{
			System.Collections.Generic.IEnumerable<char> result;
			try
			{
				result = ((SessionBase) processor).GetConfigValue(configurationString);
			}
			catch (ConnectionException ex)
			{
				throw new ResultCodeException(ex);
			}
			return (object) result as string;
		}

		public void Connect()
		{
			try
			{
				((SmtpSession) processor).Connect();
			}
			catch (ConnectionException ex)
			{
				throw new ResultCodeException(ex);
			}
		}

		public void Disconnect()
		{
			try
			{
				((SmtpSession) processor).Disconnect();
			}
			catch (ConnectionException ex)
			{
				throw new ResultCodeException(ex);
			}
		}

		public void DoEvents()
		{
			try
			{
				processor.WaitShort();
			}
			catch (ConnectionException ex)
			{
				throw new ResultCodeException(ex);
			}
		}

		public void CheckDeliveryMode()
		{
			try
			{
				processor.IsDeliveryMode();
			}
			catch (ConnectionException ex)
			{
				throw new ResultCodeException(ex);
			}
		}

		public void Interrupt()
		{
			try
			{
				processor.Abort2();
			}
			catch (ConnectionException ex)
			{
				throw new ResultCodeException(ex);
			}
		}

		public void ProcessQueue(string queueDirectory)
		{
			try
			{
				processor.SendQueuedFiles(queueDirectory);
			}
			catch (ConnectionException ex)
			{
				throw new ResultCodeException(ex);
			}
		}

		public string QueueMessage(string queueDirectory)
		{
			System.IComparable result;
			try
			{
				result = processor.SetLocalFilePath(queueDirectory);
			}
			catch (ConnectionException ex)
			{
				throw new ResultCodeException(ex);
			}
			return (string) result;
		}

		public void Reset()
		{
			try
			{
				((SmtpSession) processor).ResetSession();
			}
			catch (ConnectionException ex)
			{
				throw new ResultCodeException(ex);
			}
		}

		public void ResetHeaders()
		{
			try
			{
				processor.Quit();
			}
			catch (ConnectionException ex)
			{
				throw new ResultCodeException(ex);
			}
		}

		public void SetMessageStream(System.IO.Stream stream)
		{
			try
			{
				processor.SetBodyStream((StreamWrapper) stream);
			}
			catch (ConnectionException ex)
			{
				throw new ResultCodeException(ex);
			}
		}

		public void Send()
		{
			try
			{
				processor.GetDefaultHost();
			}
			catch (ConnectionException ex)
			{
				throw new ResultCodeException(ex);
			}
		}

		public void Complete()
		{
			try
			{
				processor.MarkComplete();
			}
			catch (ConnectionException ex)
			{
				throw new ResultCodeException(ex);
			}
		}

		public virtual void OnMessage(string text, int code, string detail)
		{
			bool noListener = listener == null;
			if (!noListener)
			{
				listener.OnFileStart(text, code, detail);
			}
		}

		public virtual void OnCode(int code)
		{
			bool noListener = listener == null;
			if (!noListener)
			{
				listener.OnFileEnd(code);
			}
		}

		public virtual void OnPair(int code, string text)
		{
			bool noListener = listener == null;
			if (!noListener)
			{
				listener.OnFileError(code, text);
			}
		}

		public virtual void OnMessageReceived(string first, string second, string[] values)
		{
			bool noListener = listener == null;
			if (!noListener)
			{
				listener.OnFileMatch(first, second, values);
			}
		}

		public virtual void OnValue(int code, string text)
		{
			bool noListener = listener == null;
			if (!noListener)
			{
				listener.OnFileProgress(code, text);
			}
		}

		public virtual void OnTimeout(long count, int code)
		{
			bool noListener = listener == null;
			if (!noListener)
			{
				listener.OnBytesWritten(count, code);
			}
		}

		public virtual void OnDataReceived(byte[] data, string first, string second, string third, bool[] flags)
		{
			bool noListener = listener == null;
			if (!noListener)
			{
				listener.OnDataBlock(data, first, second, third, flags);
			}
		}

		public virtual void OnDisconnected(string text)
		{
			bool noListener = listener == null;
			if (!noListener)
			{
				listener.OnWarning(text);
			}
		}

		public virtual void OnCount(int count)
		{
			bool noListener = listener == null;
			if (!noListener)
			{
				listener.OnEntryCount(count);
			}
		}

		public virtual void OnAuthenticated(string text)
		{
			bool noListener = listener == null;
			if (!noListener)
			{
				listener.OnMessage(text);
			}
		}

		public virtual void OnTransfer(int direction, long bytes, int percent)
		{
			bool noListener = listener == null;
			if (!noListener)
			{
				listener.OnSizeReport(direction, bytes, percent);
			}
		}

		void IClientSession.J(byte[] certificate, string subject, string issuer, string status, bool[] accept)
		{
			OnDataReceived(certificate, subject, issuer, status, accept);
		}

		void IClientSession.uN(string message)
		{
			OnDisconnected(message);
		}
	}
}
