namespace QuadeRix
{
	using System;
	using System.IO;

	internal class MelmeTroClient2 : IClientBase, IClientSession, IDisposable
	{
		public const int Out = 0;
		public const int In = 1;
		public const int UNKNOWN = 0;
		public const int R2SERVER = 1;
		public const int R3SERVER = 2;
		public const int ASYNC = 0;
		public const int SYNC = 1;
		private MySqlProvider.TableEntry handles;

		public MelmeTroClient2() : this((IMetricsSink)null)
		{
		}

		public MelmeTroClient2(IMetricsSink sink)
		{
			handles.PrimaryKey = null;
			handles.SecondaryKey = sink;
			try
			{
				handles.PrimaryKey = new IdocConnector(this, this);
				handles.PrimaryKey.SetFormat(0);
				handles.PrimaryKey.SetTextBuffer("");
				handles.PrimaryKey.SetTimeout(60);
			}
			catch (ConnectionException)
			{
			}
		}

		public void Dispose()
		{
			if (handles.PrimaryKey != null)
			{
				handles.PrimaryKey.Dispose();
				handles.PrimaryKey = null;
			}
		}

		public void SetEventSink(IMetricsSink sink)
		{
			handles.SecondaryKey = sink;
		}

		public bool GetAppend()
		{
			return handles.PrimaryKey.GetAppend();
		}

		public void SetTraceEnabled(bool value)
		{
			try
			{
				handles.PrimaryKey.SetAppend(value);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		public bool IsConnected()
		{
			return handles.PrimaryKey.IsConnected();
		}

		public void ResetControlRecord()
		{
			try
			{
				handles.PrimaryKey.SetControlRecord(new SettingsBag());
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		public string GetControlTitle()
		{
			return ((IdocConnector)handles.PrimaryKey).GetAttachments().GetTitle();
		}

		public void SetControlTitle(string value)
		{
			try
			{
				((IdocConnector)handles.PrimaryKey).GetAttachments().SetTitle(value);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		public string GetControlHost()
		{
			return ((IdocConnector)handles.PrimaryKey).GetAttachments().GetFrameworkLabel();
		}

		public void SetControlHost(string value)
		{
			try
			{
				((IdocConnector)handles.PrimaryKey).GetAttachments().SetHost(value);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		public string GetControlBody()
		{
			return ((IdocConnector)handles.PrimaryKey).GetAttachments().GetBody();
		}

		public void SetPropertyNoThrow(string value)
		{
			try
			{
				((IdocConnector)handles.PrimaryKey).GetAttachments().SetBody(value);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		public string GetControlRegion()
		{
			return ((IdocConnector)handles.PrimaryKey).GetAttachments().GetLookupText();
		}

		public void SetControlRegion(string value)
		{
			try
			{
				((IdocConnector)handles.PrimaryKey).GetAttachments().SetRegion(value);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		public string GetControlTag()
		{
			return ((IdocConnector)handles.PrimaryKey).GetAttachments().GetTag();
		}

		public void SetControlTag(string value)
		{
			try
			{
				((IdocConnector)handles.PrimaryKey).GetAttachments().SetTag(value);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		public string GetControlVersion()
		{
			return ((IdocConnector)handles.PrimaryKey).GetAttachments().GetVersion();
		}

		public void SetControlVersion(string value)
		{
			try
			{
				((IdocConnector)handles.PrimaryKey).GetAttachments().SetVersion(value);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		public string GetControlName()
		{
			return ((IdocConnector)handles.PrimaryKey).GetAttachments().GetName();
		}

		public void SetControlName(string value)
		{
			try
			{
				((IdocConnector)handles.PrimaryKey).GetAttachments().SetName(value);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		public string GetControlPath()
		{
			return ((IdocConnector)handles.PrimaryKey).GetAttachments().GetPath();
		}

		public void SetControlPath(string value)
		{
			try
			{
				((IdocConnector)handles.PrimaryKey).GetAttachments().SetPath(value);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		public string GetControlSource()
		{
			return ((IdocConnector)handles.PrimaryKey).GetAttachments().GetSource();
		}

		public void SetControlSource(string value)
		{
			try
			{
				((IdocConnector)handles.PrimaryKey).GetAttachments().SetSource(value);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		public string GetControlKind()
		{
			return ((IdocConnector)handles.PrimaryKey).GetAttachments().GetKind();
		}

		public void SetControlKind(string value)
		{
			try
			{
				((IdocConnector)handles.PrimaryKey).GetAttachments().SetKind(value);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		public string GetControlUrl()
		{
			return ((IdocConnector)handles.PrimaryKey).GetAttachments().GetUrl();
		}

		public void SetControlUrl(string value)
		{
			try
			{
				((IdocConnector)handles.PrimaryKey).GetAttachments().SetUrl(value);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		public string GetControlData()
		{
			return ((IdocConnector)handles.PrimaryKey).GetAttachments().GetData();
		}

		public void SetControlData(string value)
		{
			try
			{
				((IdocConnector)handles.PrimaryKey).GetAttachments().SetData(value);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		public string GetControlLabel()
		{
			return ((IdocConnector)handles.PrimaryKey).GetAttachments().GetLabel();
		}

		public void SetControlLabel(string value)
		{
			try
			{
				((IdocConnector)handles.PrimaryKey).GetAttachments().SetLabel(value);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		public string GetControlUser()
		{
			return ((IdocConnector)handles.PrimaryKey).GetAttachments().GetUser();
		}

		public void SetControlUser(string value)
		{
			try
			{
				((IdocConnector)handles.PrimaryKey).GetAttachments().SetUser(value);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		public string GetControlGroup()
		{
			return ((IdocConnector)handles.PrimaryKey).GetAttachments().GetGroup();
		}

		public void SetControlGroup(string value)
		{
			try
			{
				((IdocConnector)handles.PrimaryKey).GetAttachments().SetGroup(value);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		public string GetControlPort()
		{
			return ((IdocConnector)handles.PrimaryKey).GetAttachments().GetPort();
		}

		public void SetControlPort(string value)
		{
			try
			{
				((IdocConnector)handles.PrimaryKey).GetAttachments().SetPort(value);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		public string GetControlToken()
		{
			return ((IdocConnector)handles.PrimaryKey).GetAttachments().GetToken();
		}

		public void SetControlToken(string value)
		{
			try
			{
				((IdocConnector)handles.PrimaryKey).GetAttachments().SetToken(value);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		public string GetControlOwner()
		{
			return ((IdocConnector)handles.PrimaryKey).GetAttachments().GetOwner();
		}

		public void SetControlOwner(string value)
		{
			try
			{
				((IdocConnector)handles.PrimaryKey).GetAttachments().SetOwner(value);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		public string GetControlFile()
		{
			return ((IdocConnector)handles.PrimaryKey).GetAttachments().GetFile();
		}

		public void SetControlFile(string value)
		{
			try
			{
				((IdocConnector)handles.PrimaryKey).GetAttachments().SetFile(value);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		public string GetControlMode()
		{
			return ((IdocConnector)handles.PrimaryKey).GetAttachments().GetMode();
		}

		public void SetControlMode(string value)
		{
			try
			{
				((IdocConnector)handles.PrimaryKey).GetAttachments().SetMode(value);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		public string GetControlWire()
		{
			return ((IdocConnector)handles.PrimaryKey).GetAttachments().GetWire();
		}

		public void SetControlWire(string value)
		{
			try
			{
				((IdocConnector)handles.PrimaryKey).GetAttachments().SetWire(value);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		public string GetControlKey()
		{
			return ((IdocConnector)handles.PrimaryKey).GetAttachments().GetKey();
		}

		public void SetControlKey(string value)
		{
			try
			{
				((IdocConnector)handles.PrimaryKey).GetAttachments().SetKey(value);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		public string GetControlNote()
		{
			return ((IdocConnector)handles.PrimaryKey).GetAttachments().GetNote();
		}

		public void SetControlNote(string value)
		{
			try
			{
				((IdocConnector)handles.PrimaryKey).GetAttachments().SetNote(value);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		public string GetControlUnit()
		{
			return ((IdocConnector)handles.PrimaryKey).GetAttachments().GetUnit();
		}

		public void SetControlUnit(string value)
		{
			try
			{
				((IdocConnector)handles.PrimaryKey).GetAttachments().SetUnit(value);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		public string GetControlFormat()
		{
			return ((IdocConnector)handles.PrimaryKey).GetAttachments().GetFormat();
		}

		public void SetControlFormat(string value)
		{
			try
			{
				((IdocConnector)handles.PrimaryKey).GetAttachments().SetFormat(value);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		public string GetControlValue()
		{
			return ((IdocConnector)handles.PrimaryKey).GetAttachments().GetValue();
		}

		public void SetControlValue(string value)
		{
			try
			{
				((IdocConnector)handles.PrimaryKey).GetAttachments().SetValue(value);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		public string GetControlExtra()
		{
			return ((IdocConnector)handles.PrimaryKey).GetAttachments().GetExtra();
		}

		public void SetControlExtra(string value)
		{
			try
			{
				((IdocConnector)handles.PrimaryKey).GetAttachments().SetExtra(value);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		public string GetControlAlias()
		{
			return ((IdocConnector)handles.PrimaryKey).GetAttachments().GetAlias();
		}

		public void SetControlAlias(string value)
		{
			try
			{
				((IdocConnector)handles.PrimaryKey).GetAttachments().SetAlias(value);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		public string GetControlScope()
		{
			return ((IdocConnector)handles.PrimaryKey).GetAttachments().GetScope();
		}

		public void SetControlScope(string value)
		{
			try
			{
				((IdocConnector)handles.PrimaryKey).GetAttachments().SetScope(value);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		public string GetControlMark()
		{
			return ((IdocConnector)handles.PrimaryKey).GetAttachments().GetMark();
		}

		public void SetControlMark(string value)
		{
			try
			{
				((IdocConnector)handles.PrimaryKey).GetAttachments().SetMark(value);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		public string GetControlFlag()
		{
			return ((IdocConnector)handles.PrimaryKey).GetAttachments().GetFlag();
		}

		public void SetControlFlag(string value)
		{
			try
			{
				((IdocConnector)handles.PrimaryKey).GetAttachments().SetFlag(value);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		public string GetControlRange()
		{
			return ((IdocConnector)handles.PrimaryKey).GetAttachments().GetRange();
		}

		public void SetControlRange(string value)
		{
			try
			{
				((IdocConnector)handles.PrimaryKey).GetAttachments().SetRange(value);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		public string GetControlLimit()
		{
			return ((IdocConnector)handles.PrimaryKey).GetAttachments().GetLimit();
		}

		public void SetControlLimit(string value)
		{
			try
			{
				((IdocConnector)handles.PrimaryKey).GetAttachments().SetLimit(value);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		public string GetControlLink()
		{
			return ((IdocConnector)handles.PrimaryKey).GetAttachments().GetLink();
		}

		public void SetControlLink(string value)
		{
			try
			{
				((IdocConnector)handles.PrimaryKey).GetAttachments().SetLink(value);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		public string GetControlSpan()
		{
			return ((IdocConnector)handles.PrimaryKey).GetAttachments().GetSpan();
		}

		public void SetControlSpan(string value)
		{
			try
			{
				((IdocConnector)handles.PrimaryKey).GetAttachments().SetSpan(value);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		public string GetControlCursor()
		{
			return ((IdocConnector)handles.PrimaryKey).GetAttachments().GetCursor();
		}

		public void SetControlCursor(string value)
		{
			try
			{
				((IdocConnector)handles.PrimaryKey).GetAttachments().SetCursor(value);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		public int GetSendFileOpEnumValue()
		{
			return handles.PrimaryKey.GetFormat();
		}

		public string GetSendFileOpEnumText()
		{
			try
			{
				int value = GetSendFileOpEnumValue();
				switch (value)
				{
					case 0:
						return "PLAIN_TEXT";
					case 1:
						return "XML";
					default:
						throw new ConnectionException("The Enum value '" + value + "' is invalid.");
				}
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		public void SetSendFileOpEnumValue(int value)
		{
			try
			{
				handles.PrimaryKey.SetFormat(value);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		public void SetSendFileOpEnum(string value)
		{
			try
			{
				if (value == null)
				{
					throw new ConnectionException("The Enum string value can't be null.");
				}
				string text = EnumParser.TrimText<string>(value, 322, 331);
				switch (text)
				{
					case "PLAIN_TEXT":
						SetSendFileOpEnumValue(0);
						break;
					case "XML":
						SetSendFileOpEnumValue(1);
						break;
					default:
						throw new ConnectionException("The Enum string value '" + value + "' is invalid.");
				}
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		public void Close()
		{
			try
			{
				handles.PrimaryKey.SetStatusRecord(new ICloseRequest());
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		public string GetStatusCode()
		{
			return handles.PrimaryKey.GetSyncObject().GetCode();
		}

		public string GetStatusKind()
		{
			return handles.PrimaryKey.GetSyncObject().GetText();
		}

		public string GetStatusMessage()
		{
			return handles.PrimaryKey.GetSyncObject().GetDate();
		}

		public string GetStatusDescription()
		{
			return handles.PrimaryKey.GetSyncObject().GetTime();
		}

		public int GetCurrentType()
		{
			return handles.PrimaryKey.GetCurrentType();
		}

		public int GetCurrentSize()
		{
			return handles.PrimaryKey.GetCurrentSize();
		}

		public byte[] GetBinaryData()
		{
			return handles.PrimaryKey.GetBinaryData();
		}

		public string GetTextData()
		{
			return handles.PrimaryKey.GetTextData();
		}

		public void SetTextData(string value)
		{
			try
			{
				handles.PrimaryKey.SetTextBuffer(value);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		public bool GetOverwrite()
		{
			return handles.PrimaryKey.GetOverwrite();
		}

		public void SetOverwrite(bool value)
		{
			try
			{
				handles.PrimaryKey.SetOverwrite(value);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		public string GetAttributeDestination()
		{
			return ((RfcConnection)handles.PrimaryKey).GetSystemAttributes().GetDestination();
		}

		public string GetAttributeOwnHost()
		{
			return ((RfcConnection)handles.PrimaryKey).GetSystemAttributes().GetOwnHost();
		}

		public string GetAttributePartnerHost()
		{
			return ((RfcConnection)handles.PrimaryKey).GetSystemAttributes().GetPartnerHost();
		}

		public string GetAttributeSystemNumber()
		{
			return ((RfcConnection)handles.PrimaryKey).GetSystemAttributes().GetSystemNumber();
		}

		public string GetAttributeSystemId()
		{
			return ((RfcConnection)handles.PrimaryKey).GetSystemAttributes().GetSystemId();
		}

		public string GetAttributeClient()
		{
			return ((RfcConnection)handles.PrimaryKey).GetSystemAttributes().GetClient();
		}

		public string GetAttributeUser()
		{
			return ((RfcConnection)handles.PrimaryKey).GetSystemAttributes().GetUser();
		}

		public string GetAttributeLanguage()
		{
			return ((RfcConnection)handles.PrimaryKey).GetSystemAttributes().GetLanguage();
		}

		public int GetPortTypeEnumValue()
		{
			return ((RfcConnection)handles.PrimaryKey).GetSystemAttributes().GetPartnerType();
		}

		public string GetPortTypeEnumText()
		{
			try
			{
				int value = GetPortTypeEnumValue();
				switch (value)
				{
					case 0:
						return "UNKNOWN";
					case 1:
						return "R2SERVER";
					case 2:
						return "R3SERVER";
					case 3:
						return "EXTERNAL";
					case 4:
						return "REGISTERED_EXTERNAL";
					case 5:
						return "SHM";
					default:
						throw new ConnectionException("The Enum value '" + value + "' is invalid.");
				}
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		public string GetAttributeIsoLanguage()
		{
			return ((RfcConnection)handles.PrimaryKey).GetSystemAttributes().GetIsoLanguage();
		}

		public int GetAttributeCodepage()
		{
			return ((RfcConnection)handles.PrimaryKey).GetSystemAttributes().GetCodepage();
		}

		public string GetAttributePartnerCodepage()
		{
			return ((RfcConnection)handles.PrimaryKey).GetSystemAttributes().GetPartnerCodepage();
		}

		public string GetAttributeRelease()
		{
			return ((RfcConnection)handles.PrimaryKey).GetSystemAttributes().GetRelease();
		}

		public int GetPortStateEnumValue()
		{
			return ((RfcConnection)handles.PrimaryKey).GetSystemAttributes().GetRfcType();
		}

		public string GetPortStateEnumText()
		{
			try
			{
				int value = GetPortStateEnumValue();
				switch (value)
				{
					case 0:
						return "UNKNOWN";
					case 1:
						return "R2SERVER";
					case 2:
						return "R3SERVER";
					case 3:
						return "EXTERNAL";
					case 4:
						return "REGESTERED_EXTERNAL";
					case 5:
						return "SHM";
					default:
						throw new ConnectionException("The Enum value '" + value + "' is invalid.");
				}
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		public string GetAttributePartnerRelease()
		{
			return ((RfcConnection)handles.PrimaryKey).GetSystemAttributes().GetPartnerRelease();
		}

		public int GetMessageStateEnumValue()
		{
			return ((RfcConnection)handles.PrimaryKey).GetSystemAttributes().GetPasswordState();
		}

		public string GetMessageStateEnumText()
		{
			try
			{
				int value = GetMessageStateEnumValue();
				switch (value)
				{
					case 0:
						return "STATE_UNKNOWN";
					case 1:
						return "STATE_OK";
					case 2:
						return "STATE_EXPIRED";
					case 3:
						return "STATE_CANT_BE_CHANGED";
					default:
						throw new ConnectionException("The Enum value '" + value + "' is invalid.");
				}
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		public string GetAttributeKernelRelease()
		{
			return ((RfcConnection)handles.PrimaryKey).GetSystemAttributes().GetKernelRelease();
		}

		public int GetFileTypeEnumValue()
		{
			return ((RfcConnection)handles.PrimaryKey).GetSystemAttributes().GetRfcRole();
		}

		public string GetFileTypeEnumText()
		{
			try
			{
				int value = GetFileTypeEnumValue();
				switch (value)
				{
					case 0:
						return "UNKNOWN";
					case 1:
						return "CLIENT";
					case 2:
						return "SERVER";
					default:
						throw new ConnectionException("The Enum value '" + value + "' is invalid.");
				}
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		public string GetAttributeConversationId()
		{
			return ((RfcConnection)handles.PrimaryKey).GetSystemAttributes().GetConversationId();
		}

		public int GetAttributeTraceLevel()
		{
			return ((RfcConnection)handles.PrimaryKey).GetSystemAttributes().GetTraceLevel();
		}

		public bool GetAttributeTrace()
		{
			return ((RfcConnection)handles.PrimaryKey).GetSystemAttributes().GetTrace();
		}

		public string GetAttributeProgramName()
		{
			return ((RfcConnection)handles.PrimaryKey).GetSystemAttributes().GetProgramName();
		}

		public void ResetLogon()
		{
			try
			{
				handles.PrimaryKey.SetSettings(new ConnectionSettings2());
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		public void SetLogon(string first, string second, string third, string fourth)
		{
			try
			{
				handles.PrimaryKey.SetSettings(new ConnectionSettings2(first, second, third, fourth));
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		public string GetLogonClient()
		{
			return ((RfcConnection)handles.PrimaryKey).LoadLibraryPath().GetClient();
		}

		public void SetLogonClient(string value)
		{
			try
			{
				((RfcConnection)handles.PrimaryKey).LoadLibraryPath().SetClient(value);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		public int GetEncryptionEnumValue()
		{
			return ((RfcConnection)handles.PrimaryKey).LoadLibraryPath().GetConnectionType();
		}

		public string GetEncryptionEnumText()
		{
			try
			{
				int value = GetEncryptionEnumValue();
				switch (value)
				{
					case 0:
						return "NET_WEAVER";
					case 1:
						return "CLASSIC";
					case 2:
						return "CLASSIC_UNICODE";
					case 3:
						return "SOAP";
					case 4:
						return "JAVA_CONNECTOR";
					default:
						throw new ConnectionException("The Enum value '" + value + "' is invalid.");
				}
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		public void SetEncryptionEnumValue(int value)
		{
			try
			{
				((RfcConnection)handles.PrimaryKey).LoadLibraryPath().SetConnectionType(value);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		public void SetEncryptionEnumText(string value)
		{
			try
			{
				if (value == null)
				{
					throw new ConnectionException("The Enum string value can't be null.");
				}
				string text = EnumParser.TrimText<string>(value, 736, 745);
				switch (text)
				{
					case "NET_WEAVER":
						SetEncryptionEnumValue(0);
						break;
					case "CLASSIC":
						SetEncryptionEnumValue(1);
						break;
					case "CLASSIC_UNICODE":
						SetEncryptionEnumValue(2);
						break;
					case "SOAP":
						SetEncryptionEnumValue(3);
						break;
					case "JAVA_CONNECTOR":
						SetEncryptionEnumValue(4);
						break;
					default:
						throw new ConnectionException("The Enum string value '" + value + "' is invalid.");
				}
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		public string GetLogonDestination()
		{
			return ((RfcConnection)handles.PrimaryKey).LoadLibraryPath().GetDestination();
		}

		public void SetLogonDestination(string value)
		{
			try
			{
				((RfcConnection)handles.PrimaryKey).LoadLibraryPath().SetDestination(value);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		public string GetLogonGatewayHost()
		{
			return ((RfcConnection)handles.PrimaryKey).LoadLibraryPath().GetFrameworkLabel();
		}

		public void SetLogonGatewayHost(string value)
		{
			try
			{
				((RfcConnection)handles.PrimaryKey).LoadLibraryPath().SetGatewayHost(value);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		public string GetLogonGatewayService()
		{
			return ((RfcConnection)handles.PrimaryKey).LoadLibraryPath().GetGatewayService();
		}

		public void SetLogonGatewayService(string value)
		{
			try
			{
				((RfcConnection)handles.PrimaryKey).LoadLibraryPath().SetGatewayService(value);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		public string GetLogonAppServerHost()
		{
			return ((RfcConnection)handles.PrimaryKey).LoadLibraryPath().GetLookupText();
		}

		public void SetLogonAppServerHost(string value)
		{
			try
			{
				((RfcConnection)handles.PrimaryKey).LoadLibraryPath().SetAppServerHost(value);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		public string GetLogonLanguage()
		{
			return ((RfcConnection)handles.PrimaryKey).LoadLibraryPath().GetLanguage();
		}

		public void SetLogonLanguage(string value)
		{
			try
			{
				((RfcConnection)handles.PrimaryKey).LoadLibraryPath().SetLanguage(value);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		public string GetLogonPassword()
		{
			return ((RfcConnection)handles.PrimaryKey).LoadLibraryPath().GetPassword();
		}

		public void SetLogonPassword(string value)
		{
			try
			{
				((RfcConnection)handles.PrimaryKey).LoadLibraryPath().SetPassword(value);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		public string GetLogonAuxiliaryText()
		{
			return ((RfcConnection)handles.PrimaryKey).LoadLibraryPath().GetAuxiliaryText();
		}

		public void SetLogonAuxiliaryText(string value)
		{
			try
			{
				((RfcConnection)handles.PrimaryKey).LoadLibraryPath().SetAuxiliaryText(value);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		public int GetPortPriority()
		{
			return ((RfcConnection)handles.PrimaryKey).LoadLibraryPath().GetSystemNumber();
		}

		public void SetPortPriority(int value)
		{
			try
			{
				((RfcConnection)handles.PrimaryKey).LoadLibraryPath().SetSystemNumber(value);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		public string GetLogonUser()
		{
			return ((RfcConnection)handles.PrimaryKey).LoadLibraryPath().GetUser();
		}

		public void SetLogonUser(string value)
		{
			try
			{
				((RfcConnection)handles.PrimaryKey).LoadLibraryPath().SetUser(value);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		public int GetCount()
		{
			return handles.PrimaryKey.GetTimeout();
		}

		public int GetIndex()
		{
			return handles.PrimaryKey.ExecuteUnsupportedSoap();
		}

		public string GetListText()
		{
			return handles.PrimaryKey.GetCurrentName();
		}

		public int GetListCount()
		{
			return ((IdocConnector)handles.PrimaryKey).GetTimeoutValue().Count;
		}

		public string GetListItem(int index)
		{
			return ((IFieldAccessor)((IdocConnector)handles.PrimaryKey).GetTimeoutValue()[index]).GetName();
		}

		public void SetListItem(int index, string value)
		{
			try
			{
				((IFieldAccessor)((IdocConnector)handles.PrimaryKey).GetTimeoutValue()[index]).SetName(value);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		public string GetListItemDescription(int index)
		{
			return ((IFieldAccessor)((IdocConnector)handles.PrimaryKey).GetTimeoutValue()[index]).GetDescription();
		}

		public void SetListItemDescription(int index, string value)
		{
			try
			{
				((IFieldAccessor)((IdocConnector)handles.PrimaryKey).GetTimeoutValue()[index]).SetDescription(value);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		public int GetListItemOffset(int index)
		{
			return ((IFieldAccessor)((IdocConnector)handles.PrimaryKey).GetTimeoutValue()[index]).GetOffset();
		}

		public void SetListItemOffset(int index, int value)
		{
			try
			{
				((IFieldAccessor)((IdocConnector)handles.PrimaryKey).GetTimeoutValue()[index]).SetOffset(value);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		public string GetListItemType(int index)
		{
			return ((IFieldAccessor)((IdocConnector)handles.PrimaryKey).GetTimeoutValue()[index]).GetTypeName();
		}

		public void SetListItemType(int index, string value)
		{
			try
			{
				((IFieldAccessor)((IdocConnector)handles.PrimaryKey).GetTimeoutValue()[index]).SetTypeName(value);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		public int GetListItemLength(int index)
		{
			return ((IFieldAccessor)((IdocConnector)handles.PrimaryKey).GetTimeoutValue()[index]).GetLength();
		}

		public void SetListItemLength(int index, int value)
		{
			try
			{
				((IFieldAccessor)((IdocConnector)handles.PrimaryKey).GetTimeoutValue()[index]).SetLength(value);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		public string GetListItemValue(int index)
		{
			return ((IFieldAccessor)((IdocConnector)handles.PrimaryKey).GetTimeoutValue()[index]).GetValue();
		}

		public void SetListItemValue(int index, string value)
		{
			try
			{
				((IFieldAccessor)((IdocConnector)handles.PrimaryKey).GetTimeoutValue()[index]).SetValue(value);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		public int GetTimeout()
		{
			return handles.PrimaryKey.GetTableCount();
		}

		public int GetRetryCount()
		{
			return handles.PrimaryKey.GetCurrentIndex();
		}

		public void SetTimeout(int value)
		{
			try
			{
				handles.PrimaryKey.SetFieldLength(value);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		public string GetCurrentText()
		{
			return handles.PrimaryKey.GetCurrentText();
		}

		public string GetCurrentPath()
		{
			return handles.PrimaryKey.GetCurrentPath();
		}

		public int GetCurrentLength()
		{
			return handles.PrimaryKey.GetCurrentLength();
		}

		public void SendEmptyMessage()
		{
			try
			{
				handles.PrimaryKey.SetFunction(new CertificateRecord());
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		public void SendStringMessage(string value)
		{
			try
			{
				handles.PrimaryKey.SetFunction(new CertificateRecord(value));
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		public void SendBytesMessage(byte[] value)
		{
			try
			{
				handles.PrimaryKey.SetFunction(new CertificateRecord(value != null ? (byte[])value.Clone() : null));
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		public void SendMessageStore(int storeType, string store, string password, string subject)
		{
			try
			{
				handles.PrimaryKey.SetFunction(new CertificateRecord(storeType, store, password, subject));
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		public void SendMessageStoreData(int storeType, string store, string password, byte[] encoded)
		{
			try
			{
				handles.PrimaryKey.SetFunction(new CertificateRecord(storeType, store, password, encoded != null ? (byte[])encoded.Clone() : null));
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		public void SendMessageBlob(int storeType, byte[] store, string password, string subject)
		{
			try
			{
				handles.PrimaryKey.SetFunction(new CertificateRecord(storeType, store != null ? (byte[])store.Clone() : null, password, subject));
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		public void SendMessageBlobData(int storeType, byte[] store, string password, byte[] encoded)
		{
			try
			{
				handles.PrimaryKey.SetFunction(new CertificateRecord(storeType, store != null ? (byte[])store.Clone() : null, password, encoded != null ? (byte[])encoded.Clone() : null));
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		public string GetFileName()
		{
			return ((RfcConnection2)handles.PrimaryKey).GetEncryptionType().GetValidFromText();
		}

		public byte[] GetFileData()
		{
			return ((RfcConnection2)handles.PrimaryKey).GetEncryptionType().GetExportData();
		}

		public void SetFileData(byte[] value)
		{
			try
			{
				((RfcConnection2)handles.PrimaryKey).GetEncryptionType().LoadFromData(value != null ? (byte[])value.Clone() : null);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		public void SetFileDataRange(byte[] value, int offset, int length)
		{
			try
			{
				((RfcConnection2)handles.PrimaryKey).GetEncryptionType().LoadFromData(EncodingHelper.SliceBytes(value, offset, length));
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		public void SetFileText(string value)
		{
			try
			{
				((RfcConnection2)handles.PrimaryKey).GetEncryptionType().LoadFromData(EncodingHelper.EncodeDefault(value));
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		public string GetFileTag()
		{
			return ((RfcConnection2)handles.PrimaryKey).GetEncryptionType().GetValidToText();
		}

		public string GetFileUsage()
		{
			return ((RfcConnection2)handles.PrimaryKey).GetEncryptionType().GetEnhancedKeyUsage();
		}

		public void SetFileUsage(string value)
		{
			try
			{
				((RfcConnection2)handles.PrimaryKey).GetEncryptionType().SetEnhancedKeyUsage(value);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		public string GetFileSshKey()
		{
			return ((RfcConnection2)handles.PrimaryKey).GetEncryptionType().GetSshPublicKey();
		}

		public string GetFileSerialNumber()
		{
			return ((RfcConnection2)handles.PrimaryKey).GetEncryptionType().GetSerialNumber();
		}

		public string GetFileTextData()
		{
			return ((RfcConnection2)handles.PrimaryKey).GetEncryptionType().GetTextData();
		}

		public bool FileHasPrivateKey()
		{
			return ((RfcConnection2)handles.PrimaryKey).GetEncryptionType().HasPrivateKey();
		}

		public string GetFileKeyContainer()
		{
			return ((RfcConnection2)handles.PrimaryKey).GetEncryptionType().GetKeyContainer();
		}

		public string GetFileCharData()
		{
			return ((RfcConnection2)handles.PrimaryKey).GetEncryptionType().GetCharData();
		}

		public string GetFileKeyAlgorithm()
		{
			return ((RfcConnection2)handles.PrimaryKey).GetEncryptionType().GetKeyAlgorithmName();
		}

		public void SetFileExtension(string value)
		{
			try
			{
				((RfcConnection2)handles.PrimaryKey).GetEncryptionType().SetKeyAlgorithm(value);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		public int GetFileVersion()
		{
			return ((RfcConnection2)handles.PrimaryKey).GetEncryptionType().GetVersion();
		}

		public string GetFileFriendlyName()
		{
			return ((RfcConnection2)handles.PrimaryKey).GetEncryptionType().GetFriendlyName();
		}

		public string GetFileSubjectSummary()
		{
			return ((RfcConnection2)handles.PrimaryKey).GetEncryptionType().GetSubjectSummary();
		}

		public byte[] GetFileStoreBytes()
		{
			return ((RfcConnection2)handles.PrimaryKey).GetEncryptionType().GetStoreBytes();
		}

		public void SetFileStoreData(byte[] value)
		{
			try
			{
				((RfcConnection2)handles.PrimaryKey).GetEncryptionType().SetStoreData(value != null ? (byte[])value.Clone() : null);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		public void SetFileStoreDataRange(byte[] value, int offset, int length)
		{
			try
			{
				((RfcConnection2)handles.PrimaryKey).GetEncryptionType().SetStoreData(EncodingHelper.SliceBytes(value, offset, length));
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		public void SetFileStoreText(string value)
		{
			try
			{
				((RfcConnection2)handles.PrimaryKey).GetEncryptionType().SetStoreData(EncodingHelper.EncodeDefault(value));
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		public string GetFileLabel()
		{
			return ((RfcConnection2)handles.PrimaryKey).GetEncryptionType().GetDotNetLabelText();
		}

		public void SetFileLabel(string value)
		{
			try
			{
				((RfcConnection2)handles.PrimaryKey).GetEncryptionType().SetStorePath(value);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		public int GetCertificateStoreEnumValue()
		{
			return ((RfcConnection2)handles.PrimaryKey).GetEncryptionType().GetStoreType();
		}

		public string GetCertificateStoreEnumText()
		{
			try
			{
				int value = GetCertificateStoreEnumValue();
				switch (value)
				{
					case 0: return "USER";
					case 1: return "MACHINE";
					case 2: return "PFXFILE";
					case 3: return "PFXBLOB";
					case 4: return "JKSFILE";
					case 5: return "JKSBLOB";
					case 6: return "PEMKEY_FILE";
					case 7: return "PEMKEY_BLOB";
					case 8: return "PUBLIC_KEY_FILE";
					case 9: return "PUBLIC_KEY_BLOB";
					case 10: return "SSHPUBLIC_KEY_BLOB";
					case 11: return "P7BFILE";
					case 12: return "P7BBLOB";
					case 13: return "SSHPUBLIC_KEY_FILE";
					case 14: return "PPKFILE";
					case 15: return "PPKBLOB";
					case 16: return "XMLFILE";
					case 17: return "XMLBLOB";
					default:
						throw new ConnectionException("The Enum value '" + value + "' is invalid.");
				}
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		public void SetCertificateStoreEnumValue(int value)
		{
			try
			{
				((RfcConnection2)handles.PrimaryKey).GetEncryptionType().SetStoreType(value);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		public void SetCertificateStoreEnum(string value)
		{
			try
			{
				if (value == null)
				{
					throw new ConnectionException("The Enum string value can't be null.");
				}
				string text = EnumParser.TrimText<string>(value, 724, 733);
				switch (text)
				{
					case "USER": SetCertificateStoreEnumValue(0); break;
					case "MACHINE": SetCertificateStoreEnumValue(1); break;
					case "PFXFILE": SetCertificateStoreEnumValue(2); break;
					case "PFXBLOB": SetCertificateStoreEnumValue(3); break;
					case "JKSFILE": SetCertificateStoreEnumValue(4); break;
					case "JKSBLOB": SetCertificateStoreEnumValue(5); break;
					case "PEMKEY_FILE": SetCertificateStoreEnumValue(6); break;
					case "PEMKEY_BLOB": SetCertificateStoreEnumValue(7); break;
					case "PUBLIC_KEY_FILE": SetCertificateStoreEnumValue(8); break;
					case "PUBLIC_KEY_BLOB": SetCertificateStoreEnumValue(9); break;
					case "SSHPUBLIC_KEY_BLOB": SetCertificateStoreEnumValue(10); break;
					case "P7BFILE": SetCertificateStoreEnumValue(11); break;
					case "P7BBLOB": SetCertificateStoreEnumValue(12); break;
					case "SSHPUBLIC_KEY_FILE": SetCertificateStoreEnumValue(13); break;
					case "PPKFILE": SetCertificateStoreEnumValue(14); break;
					case "PPKBLOB": SetCertificateStoreEnumValue(15); break;
					case "XMLFILE": SetCertificateStoreEnumValue(16); break;
					case "XMLBLOB": SetCertificateStoreEnumValue(17); break;
					default:
						throw new ConnectionException("The Enum string value '" + value + "' is invalid.");
				}
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		public string GetFileSubject()
		{
			return ((RfcConnection2)handles.PrimaryKey).GetEncryptionType().GetSubjectName();
		}

		public void SetFileSubject(string value)
		{
			try
			{
				((RfcConnection2)handles.PrimaryKey).GetEncryptionType().LoadBySubject(value);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		public string GetFileSubjectAltName()
		{
			return ((RfcConnection2)handles.PrimaryKey).GetEncryptionType().GetSubjectAltNameText();
		}

		public string GetFileThumbprint()
		{
			return ((RfcConnection2)handles.PrimaryKey).GetEncryptionType().GetThumbprintText();
		}

		public string GetFileIssuer()
		{
			return ((RfcConnection2)handles.PrimaryKey).GetEncryptionType().GetIssuerText();
		}

		public string GetFileKeyUsageText()
		{
			return ((RfcConnection2)handles.PrimaryKey).GetEncryptionType().GetKeyUsageText();
		}

		public void SetFileKeyUsageText(string value)
		{
			try
			{
				((RfcConnection2)handles.PrimaryKey).GetEncryptionType().SetKeyUsageText(value);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		public int GetFileKeyUsageFlags()
		{
			return ((RfcConnection2)handles.PrimaryKey).GetEncryptionType().GetKeyUsageFlags();
		}

		public void SetFileKeyUsageFlags(int value)
		{
			try
			{
				((RfcConnection2)handles.PrimaryKey).GetEncryptionType().SetKeyUsageFlags(value);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		public string GetFilePrivateKeyName()
		{
			return ((RfcConnection2)handles.PrimaryKey).GetEncryptionType().GetPrivateKeyName();
		}

		public void SendEmptyCertificate()
		{
			try
			{
				handles.PrimaryKey.SetCurrentFunction(new CertificateRecord());
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		public void SendStringCertificate(string value)
		{
			try
			{
				handles.PrimaryKey.SetCurrentFunction(new CertificateRecord(value));
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		public void SendBytesCertificate(byte[] value)
		{
			try
			{
				handles.PrimaryKey.SetCurrentFunction(new CertificateRecord(value != null ? (byte[])value.Clone() : null));
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		public void SendCertificateStore(int storeType, string store, string password, string subject)
		{
			try
			{
				handles.PrimaryKey.SetCurrentFunction(new CertificateRecord(storeType, store, password, subject));
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		public void SendCertificateStoreData(int storeType, string store, string password, byte[] encoded)
		{
			try
			{
				handles.PrimaryKey.SetCurrentFunction(new CertificateRecord(storeType, store, password, encoded != null ? (byte[])encoded.Clone() : null));
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		public void SendCertificateBlob(int storeType, byte[] store, string password, string subject)
		{
			try
			{
				handles.PrimaryKey.SetCurrentFunction(new CertificateRecord(storeType, store != null ? (byte[])store.Clone() : null, password, subject));
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		public void SendCertificateBlobData(int storeType, byte[] store, string password, byte[] encoded)
		{
			try
			{
				handles.PrimaryKey.SetCurrentFunction(new CertificateRecord(storeType, store != null ? (byte[])store.Clone() : null, password, encoded != null ? (byte[])encoded.Clone() : null));
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		public string GetCertificateName()
		{
			return ((RfcConnection2)handles.PrimaryKey).GetAttachments().GetValidFromText();
		}

		public byte[] GetCertificateData()
		{
			return ((RfcConnection2)handles.PrimaryKey).GetAttachments().GetExportData();
		}

		public void SetCertificateData(byte[] value)
		{
			try
			{
				((RfcConnection2)handles.PrimaryKey).GetAttachments().LoadFromData(value != null ? (byte[])value.Clone() : null);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		public void SetCertificateDataRange(byte[] value, int offset, int length)
		{
			try
			{
				((RfcConnection2)handles.PrimaryKey).GetAttachments().LoadFromData(EncodingHelper.SliceBytes(value, offset, length));
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		public void SetCertificateText(string value)
		{
			try
			{
				((RfcConnection2)handles.PrimaryKey).GetAttachments().LoadFromData(EncodingHelper.EncodeDefault(value));
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		public string GetCertificateTag()
		{
			return ((RfcConnection2)handles.PrimaryKey).GetAttachments().GetValidToText();
		}

		public string GetCertificateUsage()
		{
			return ((RfcConnection2)handles.PrimaryKey).GetAttachments().GetEnhancedKeyUsage();
		}

		public void SetCertificateUsage(string value)
		{
			try
			{
				((RfcConnection2)handles.PrimaryKey).GetAttachments().SetEnhancedKeyUsage(value);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		public string GetCertificateSshKey()
		{
			return ((RfcConnection2)handles.PrimaryKey).GetAttachments().GetSshPublicKey();
		}

		public string GetCertificateSerialNumber()
		{
			return ((RfcConnection2)handles.PrimaryKey).GetAttachments().GetSerialNumber();
		}

		public string GetCertificateTextData()
		{
			return ((RfcConnection2)handles.PrimaryKey).GetAttachments().GetTextData();
		}

		public bool CertificateHasPrivateKey()
		{
			return ((RfcConnection2)handles.PrimaryKey).GetAttachments().HasPrivateKey();
		}

		public string GetCertificateKeyContainer()
		{
			return ((RfcConnection2)handles.PrimaryKey).GetAttachments().GetKeyContainer();
		}

		public string GetCertificateCharData()
		{
			return ((RfcConnection2)handles.PrimaryKey).GetAttachments().GetCharData();
		}

		public string GetCertificateKeyAlgorithm()
		{
			return ((RfcConnection2)handles.PrimaryKey).GetAttachments().GetKeyAlgorithmName();
		}

		public void SetCertificateKeyAlgorithm(string value)
		{
			try
			{
				((RfcConnection2)handles.PrimaryKey).GetAttachments().SetKeyAlgorithm(value);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		public int GetCertificateVersion()
		{
			return ((RfcConnection2)handles.PrimaryKey).GetAttachments().GetVersion();
		}

		public string GetCertificateFriendlyName()
		{
			return ((RfcConnection2)handles.PrimaryKey).GetAttachments().GetFriendlyName();
		}

		public string GetCertificateSubjectSummary()
		{
			return ((RfcConnection2)handles.PrimaryKey).GetAttachments().GetSubjectSummary();
		}

		public byte[] GetCertificateStoreBytes()
		{
			return ((RfcConnection2)handles.PrimaryKey).GetAttachments().GetStoreBytes();
		}

		public void SetCertificateStoreData(byte[] value)
		{
			try
			{
				((RfcConnection2)handles.PrimaryKey).GetAttachments().SetStoreData(value != null ? (byte[])value.Clone() : null);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		public void SetCertificateStoreDataRange(byte[] value, int offset, int length)
		{
			try
			{
				((RfcConnection2)handles.PrimaryKey).GetAttachments().SetStoreData(EncodingHelper.SliceBytes(value, offset, length));
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		public void SetCertificateStoreText(string value)
		{
			try
			{
				((RfcConnection2)handles.PrimaryKey).GetAttachments().SetStoreData(EncodingHelper.EncodeDefault(value));
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		public string GetCertificateLabel()
		{
			return ((RfcConnection2)handles.PrimaryKey).GetAttachments().GetDotNetLabelText();
		}

		public void SetCertificateLabel(string value)
		{
			try
			{
				((RfcConnection2)handles.PrimaryKey).GetAttachments().SetStorePath(value);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		public int GetCertificateStoreTypeValue()
		{
			return ((RfcConnection2)handles.PrimaryKey).GetAttachments().GetStoreType();
		}

		public string GetCertificateStoreEnumTextY()
		{
			try
			{
				int value = GetCertificateStoreTypeValue();
				switch (value)
				{
					case 0: return "USER";
					case 1: return "MACHINE";
					case 2: return "PFXFILE";
					case 3: return "PFXBLOB";
					case 4: return "JKSFILE";
					case 5: return "JKSBLOB";
					case 6: return "PEMKEY_FILE";
					case 7: return "PEMKEY_BLOB";
					case 8: return "PUBLIC_KEY_FILE";
					case 9: return "PUBLIC_KEY_BLOB";
					case 10: return "SSHPUBLIC_KEY_BLOB";
					case 11: return "P7BFILE";
					case 12: return "P7BBLOB";
					case 13: return "SSHPUBLIC_KEY_FILE";
					case 14: return "PPKFILE";
					case 15: return "PPKBLOB";
					case 16: return "XMLFILE";
					case 17: return "XMLBLOB";
					default:
						throw new ConnectionException("The Enum value '" + value + "' is invalid.");
				}
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		public void SetCertificateStoreTypeValue(int value)
		{
			try
			{
				((RfcConnection2)handles.PrimaryKey).GetAttachments().SetStoreType(value);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		public void SetCertificateStoreType(string value)
		{
			try
			{
				if (value == null)
				{
					throw new ConnectionException("The Enum string value can't be null.");
				}
				string text = EnumParser.TrimText<string>(value, 642, 651);
				switch (text)
				{
					case "USER": SetCertificateStoreTypeValue(0); break;
					case "MACHINE": SetCertificateStoreTypeValue(1); break;
					case "PFXFILE": SetCertificateStoreTypeValue(2); break;
					case "PFXBLOB": SetCertificateStoreTypeValue(3); break;
					case "JKSFILE": SetCertificateStoreTypeValue(4); break;
					case "JKSBLOB": SetCertificateStoreTypeValue(5); break;
					case "PEMKEY_FILE": SetCertificateStoreTypeValue(6); break;
					case "PEMKEY_BLOB": SetCertificateStoreTypeValue(7); break;
					case "PUBLIC_KEY_FILE": SetCertificateStoreTypeValue(8); break;
					case "PUBLIC_KEY_BLOB": SetCertificateStoreTypeValue(9); break;
					case "SSHPUBLIC_KEY_BLOB": SetCertificateStoreTypeValue(10); break;
					case "P7BFILE": SetCertificateStoreTypeValue(11); break;
					case "P7BBLOB": SetCertificateStoreTypeValue(12); break;
					case "SSHPUBLIC_KEY_FILE": SetCertificateStoreTypeValue(13); break;
					case "PPKFILE": SetCertificateStoreTypeValue(14); break;
					case "PPKBLOB": SetCertificateStoreTypeValue(15); break;
					case "XMLFILE": SetCertificateStoreTypeValue(16); break;
					case "XMLBLOB": SetCertificateStoreTypeValue(17); break;
					default:
						throw new ConnectionException("The Enum string value '" + value + "' is invalid.");
				}
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		public string GetCertificateSubject()
		{
			return ((RfcConnection2)handles.PrimaryKey).GetAttachments().GetSubjectName();
		}

		public void SetCertificateSubject(string value)
		{
			try
			{
				((RfcConnection2)handles.PrimaryKey).GetAttachments().LoadBySubject(value);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		public string GetCertificateSubjectAltName()
		{
			return ((RfcConnection2)handles.PrimaryKey).GetAttachments().GetSubjectAltNameText();
		}

		public string GetCertificateThumbprint()
		{
			return ((RfcConnection2)handles.PrimaryKey).GetAttachments().GetThumbprintText();
		}

		public string GetCertificateIssuer()
		{
			return ((RfcConnection2)handles.PrimaryKey).GetAttachments().GetIssuerText();
		}

		public string GetCertificateKeyUsageText()
		{
			return ((RfcConnection2)handles.PrimaryKey).GetAttachments().GetKeyUsageText();
		}

		public void SetCertificateKeyUsageText(string value)
		{
			try
			{
				((RfcConnection2)handles.PrimaryKey).GetAttachments().SetKeyUsageText(value);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		public int GetCertificateKeyUsageFlags()
		{
			return ((RfcConnection2)handles.PrimaryKey).GetAttachments().GetKeyUsageFlags();
		}

		public void SetCertificateKeyUsageFlags(int value)
		{
			try
			{
				((RfcConnection2)handles.PrimaryKey).GetAttachments().SetKeyUsageFlags(value);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		public string GetCertificatePrivateKeyName()
		{
			return ((RfcConnection2)handles.PrimaryKey).GetAttachments().GetPrivateKeyName();
		}

		public string GetSigningName()
		{
			return handles.PrimaryKey.GetSigningCertificate().GetValidFromText();
		}

		public byte[] GetSigningData()
		{
			return handles.PrimaryKey.GetSigningCertificate().GetExportData();
		}

		public void SetSigningData(byte[] value)
		{
			try
			{
				handles.PrimaryKey.GetSigningCertificate().LoadFromData(value != null ? (byte[])value.Clone() : null);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		public void SetSigningDataRange(byte[] value, int offset, int length)
		{
			try
			{
				handles.PrimaryKey.GetSigningCertificate().LoadFromData(EncodingHelper.SliceBytes(value, offset, length));
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		public void SetSigningText(string value)
		{
			try
			{
				handles.PrimaryKey.GetSigningCertificate().LoadFromData(EncodingHelper.EncodeDefault(value));
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		public string GetSigningTag()
		{
			return handles.PrimaryKey.GetSigningCertificate().GetValidToText();
		}

		public string GetSigningUsage()
		{
			return handles.PrimaryKey.GetSigningCertificate().GetEnhancedKeyUsage();
		}

		public void SetSigningUsage(string value)
		{
			try
			{
				handles.PrimaryKey.GetSigningCertificate().SetEnhancedKeyUsage(value);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		public string GetSigningSshKey()
		{
			return handles.PrimaryKey.GetSigningCertificate().GetSshPublicKey();
		}

		public string GetSigningSerialNumber()
		{
			return handles.PrimaryKey.GetSigningCertificate().GetSerialNumber();
		}

		public string GetSigningTextData()
		{
			return handles.PrimaryKey.GetSigningCertificate().GetTextData();
		}

		public bool SigningHasPrivateKey()
		{
			return handles.PrimaryKey.GetSigningCertificate().HasPrivateKey();
		}

		public string GetSigningKeyContainer()
		{
			return handles.PrimaryKey.GetSigningCertificate().GetKeyContainer();
		}

		public string GetSigningCharData()
		{
			return handles.PrimaryKey.GetSigningCertificate().GetCharData();
		}

		public string GetSigningKeyAlgorithm()
		{
			return handles.PrimaryKey.GetSigningCertificate().GetKeyAlgorithmName();
		}

		public void SetSigningKeyAlgorithm(string value)
		{
			try
			{
				handles.PrimaryKey.GetSigningCertificate().SetKeyAlgorithm(value);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		public int GetSigningVersion()
		{
			return handles.PrimaryKey.GetSigningCertificate().GetVersion();
		}

		public string GetSigningFriendlyName()
		{
			return handles.PrimaryKey.GetSigningCertificate().GetFriendlyName();
		}

		public string GetSigningSubjectSummary()
		{
			return handles.PrimaryKey.GetSigningCertificate().GetSubjectSummary();
		}

		public byte[] GetSigningStoreBytes()
		{
			return handles.PrimaryKey.GetSigningCertificate().GetStoreBytes();
		}

		public void SetSigningStoreData(byte[] value)
		{
			try
			{
				handles.PrimaryKey.GetSigningCertificate().SetStoreData(value != null ? (byte[])value.Clone() : null);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		public void SetSigningStoreDataRange(byte[] value, int offset, int length)
		{
			try
			{
				handles.PrimaryKey.GetSigningCertificate().SetStoreData(EncodingHelper.SliceBytes(value, offset, length));
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		public void SetSigningStoreText(string value)
		{
			try
			{
				handles.PrimaryKey.GetSigningCertificate().SetStoreData(EncodingHelper.EncodeDefault(value));
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		public string GetSigningLabel()
		{
			return handles.PrimaryKey.GetSigningCertificate().GetDotNetLabelText();
		}

		public void SetSigningLabel(string value)
		{
			try
			{
				handles.PrimaryKey.GetSigningCertificate().SetStorePath(value);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		public int GetSigningStoreTypeValue()
		{
			return handles.PrimaryKey.GetSigningCertificate().GetStoreType();
		}

		public string GetSigningStoreTypeText()
		{
			try
			{
				int value = GetSigningStoreTypeValue();
				switch (value)
				{
					case 0: return "USER";
					case 1: return "MACHINE";
					case 2: return "PFXFILE";
					case 3: return "PFXBLOB";
					case 4: return "JKSFILE";
					case 5: return "JKSBLOB";
					case 6: return "PEMKEY_FILE";
					case 7: return "PEMKEY_BLOB";
					case 8: return "PUBLIC_KEY_FILE";
					case 9: return "PUBLIC_KEY_BLOB";
					case 10: return "SSHPUBLIC_KEY_BLOB";
					case 11: return "P7BFILE";
					case 12: return "P7BBLOB";
					case 13: return "SSHPUBLIC_KEY_FILE";
					case 14: return "PPKFILE";
					case 15: return "PPKBLOB";
					case 16: return "XMLFILE";
					case 17: return "XMLBLOB";
					default:
						throw new ConnectionException("The Enum value '" + value + "' is invalid.");
				}
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		public void SetSigningStoreTypeValue(int value)
		{
			try
			{
				handles.PrimaryKey.GetSigningCertificate().SetStoreType(value);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		public void SetSigningStoreType(string value)
		{
			try
			{
				if (value == null)
				{
					throw new ConnectionException("The Enum string value can't be null.");
				}
				string text = EnumParser.TrimText<string>(value, 32, 41);
				switch (text)
				{
					case "USER": SetSigningStoreTypeValue(0); break;
					case "MACHINE": SetSigningStoreTypeValue(1); break;
					case "PFXFILE": SetSigningStoreTypeValue(2); break;
					case "PFXBLOB": SetSigningStoreTypeValue(3); break;
					case "JKSFILE": SetSigningStoreTypeValue(4); break;
					case "JKSBLOB": SetSigningStoreTypeValue(5); break;
					case "PEMKEY_FILE": SetSigningStoreTypeValue(6); break;
					case "PEMKEY_BLOB": SetSigningStoreTypeValue(7); break;
					case "PUBLIC_KEY_FILE": SetSigningStoreTypeValue(8); break;
					case "PUBLIC_KEY_BLOB": SetSigningStoreTypeValue(9); break;
					case "SSHPUBLIC_KEY_BLOB": SetSigningStoreTypeValue(10); break;
					case "P7BFILE": SetSigningStoreTypeValue(11); break;
					case "P7BBLOB": SetSigningStoreTypeValue(12); break;
					case "SSHPUBLIC_KEY_FILE": SetSigningStoreTypeValue(13); break;
					case "PPKFILE": SetSigningStoreTypeValue(14); break;
					case "PPKBLOB": SetSigningStoreTypeValue(15); break;
					case "XMLFILE": SetSigningStoreTypeValue(16); break;
					case "XMLBLOB": SetSigningStoreTypeValue(17); break;
					default:
						throw new ConnectionException("The Enum string value '" + value + "' is invalid.");
				}
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		public string GetSigningSubject()
		{
			return handles.PrimaryKey.GetSigningCertificate().GetSubjectName();
		}

		public void SetSigningSubject(string value)
		{
			try
			{
				handles.PrimaryKey.GetSigningCertificate().LoadBySubject(value);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		public string GetSigningSubjectAltName()
		{
			return handles.PrimaryKey.GetSigningCertificate().GetSubjectAltNameText();
		}

		public string GetSigningThumbprint()
		{
			return handles.PrimaryKey.GetSigningCertificate().GetThumbprintText();
		}

		public string GetSigningIssuer()
		{
			return handles.PrimaryKey.GetSigningCertificate().GetIssuerText();
		}

		public string GetSigningKeyUsageText()
		{
			return handles.PrimaryKey.GetSigningCertificate().GetKeyUsageText();
		}

		public void SetSigningKeyUsageText(string value)
		{
			try
			{
				handles.PrimaryKey.GetSigningCertificate().SetKeyUsageText(value);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		public int GetSigningKeyUsageFlags()
		{
			return handles.PrimaryKey.GetSigningCertificate().GetKeyUsageFlags();
		}

		public void SetSigningKeyUsageFlags(int value)
		{
			try
			{
				handles.PrimaryKey.GetSigningCertificate().SetKeyUsageFlags(value);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		public string GetSigningPrivateKeyName()
		{
			return handles.PrimaryKey.GetSigningCertificate().GetPrivateKeyName();
		}

		public int GetNewLineEnumValue()
		{
			return handles.PrimaryKey.GetLineEndingMode();
		}

		public string GetNewLineEnumText()
		{
			try
			{
				int value = GetNewLineEnumValue();
				switch (value)
				{
					case 0:
						return "CRLF";
					case 1:
						return "CR";
					case 2:
						return "LF";
					default:
						throw new ConnectionException("The Enum value '" + value + "' is invalid.");
				}
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		public void SetNewLineEnumValue(int value)
		{
			try
			{
				handles.PrimaryKey.SetLineEndingMode(value);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		public void SetNewLineEnum(string value)
		{
			try
			{
				if (value == null)
				{
					throw new ConnectionException("The Enum string value can't be null.");
				}
				string text = EnumParser.TrimText<string>(value, 868, 877);
				switch (text)
				{
					case "CRLF":
						SetNewLineEnumValue(0);
						break;
					case "CR":
						SetNewLineEnumValue(1);
						break;
					case "LF":
						SetNewLineEnumValue(2);
						break;
					default:
						throw new ConnectionException("The Enum string value '" + value + "' is invalid.");
				}
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		public int GetNewLineStyle()
		{
			return ((RfcConnection2)handles.PrimaryKey).GetCurrentTable();
		}

		public void SetSessionTimeout(int value)
		{
			try
			{
				handles.PrimaryKey.SetTimeout(value);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		public int GetSyncModeEnumValue()
		{
			return handles.PrimaryKey.GetSigningCertificate2();
		}

		public string GetSyncModeEnumText()
		{
			try
			{
				int value = GetSyncModeEnumValue();
				switch (value)
				{
					case 0:
						return "ASYNC";
					case 1:
						return "SYNC";
					default:
						throw new ConnectionException("The Enum value '" + value + "' is invalid.");
				}
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		public void SetSyncModeEnumValue(int value)
		{
			try
			{
				handles.PrimaryKey.SetFieldPosition(value);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		public void SetSyncModeEnum(string value)
		{
			try
			{
				if (value == null)
				{
					throw new ConnectionException("The Enum string value can't be null.");
				}
				string text = EnumParser.TrimText<string>(value, 89, 80);
				switch (text)
				{
					case "ASYNC":
						SetSyncModeEnumValue(0);
						break;
					case "SYNC":
						SetSyncModeEnumValue(1);
						break;
					default:
						throw new ConnectionException("The Enum string value '" + value + "' is invalid.");
				}
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		public void ExecuteCommand(string command)
		{
			try
			{
				handles.PrimaryKey.AbortCall(command);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		public void Reset()
		{
			try
			{
				handles.PrimaryKey.Disconnect();
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		public string GetStatusText(string name)
		{
			try
			{
				return handles.PrimaryKey.GetConfigValue(name);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		public void Flush()
		{
			try
			{
				handles.PrimaryKey.WaitShort();
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		public void Start()
		{
			try
			{
				handles.PrimaryKey.GetExportParams();
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		public void Stop()
		{
			try
			{
				handles.PrimaryKey.GetCurrentSegment();
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		public void Pause()
		{
			try
			{
				handles.PrimaryKey.FetchAttributes();
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		public void Resume()
		{
			try
			{
				handles.PrimaryKey.ReadIdocStatus();
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		public void ImportSchema(string first, string second)
		{
			try
			{
				handles.PrimaryKey.ImportIdocSchema(first, second);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		public void SetKey(string value)
		{
			try
			{
				handles.PrimaryKey.LoadSchema(value);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		public void Commit()
		{
			try
			{
				handles.PrimaryKey.Abort();
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		public void Rollback()
		{
			try
			{
				handles.PrimaryKey.Connect();
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		public void Verify()
		{
			try
			{
				handles.PrimaryKey.Reset();
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		public void Sign()
		{
			try
			{
				handles.PrimaryKey.HasValidHeader();
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		public void SetStream(Stream stream)
		{
			try
			{
				handles.PrimaryKey.SetOutputStream((StreamWrapper)stream);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		public void Disconnect()
		{
			try
			{
				handles.PrimaryKey.GetCurrentTable();
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		public void SetSource(string value)
		{
			try
			{
				handles.PrimaryKey.SetSource(value);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		public void Refresh()
		{
			try
			{
				handles.PrimaryKey.GetTimeoutValue();
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		public void SetConfig(string name, string value)
		{
			try
			{
				handles.PrimaryKey.SetConfig(name, value);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}

		public virtual void OnPropertyChanged(int code, string text)
		{
			if (handles.SecondaryKey != null)
			{
				handles.SecondaryKey.OnNotify(code, text);
			}
		}

		public virtual void OnDataReceived(byte[] data)
		{
			if (handles.SecondaryKey != null)
			{
				handles.SecondaryKey.OnData(data);
			}
		}

		public virtual void OnMessageReceived(byte[] data, string first, string second, string third, bool[] flags)
		{
			if (handles.SecondaryKey != null)
			{
				handles.SecondaryKey.OnRecord(data, first, second, third, flags);
			}
		}

		public virtual void OnStatusChanged(string text)
		{
			if (handles.SecondaryKey != null)
			{
				handles.SecondaryKey.OnWarning(text);
			}
		}

		public virtual void OnErrorReceived(string text)
		{
			if (handles.SecondaryKey != null)
			{
				handles.SecondaryKey.OnInfo(text);
			}
		}

		public virtual void OnProgressChanged(int code, string text, int value)
		{
			if (handles.SecondaryKey != null)
			{
				handles.SecondaryKey.OnProgress(code, text, value);
			}
		}

		internal sealed class ClientFlags
		{
			internal bool HeaderWritten;
			internal ChannelInfo Channel;
			internal NamespaceDeclaration Namespace;
			internal ObjectTable Namespaces;

			internal ClientFlags()
			{
			}
		}

		void IClientSession.J(byte[] certificate, string subject, string issuer, string status, bool[] accept)
		{
			OnMessageReceived(certificate, subject, issuer, status, accept);
		}

		void IClientSession.uN(string message)
		{
			OnStatusChanged(message);
		}
	}
}
