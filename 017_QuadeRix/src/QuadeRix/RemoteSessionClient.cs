using System;
using System.Collections;
using System.IO;
using MelmeTro.PortOps;
namespace QuadeRix
{
	public class RemoteSessionClient : IConnectionBase2, IClientSession, IDisposable
	{
		public const int FormatPlainText = 0;
		public const int FormatXml = 1;
		public const int FormatAuto = 2;
		public const int ModeDefault = 0;
		public const int ModeAlternate = 1;
		private KeyRingIo.ProxyState state;
		public RemoteSessionClient() : this((IPublicMetricsEvents)null)
		{
		}
		public RemoteSessionClient(IPublicMetricsEvents events)
		{
			this.state = new KeyRingIo.ProxyState();
			this.state.Component = null;
			this.state.Events = events;
			try
			{
				this.state.Component = new IdocSchemaGenerator(this, this);
				this.state.Component.SetImportFormat(0);
				this.state.Component.AppendBytes(new byte[0]);
				this.state.Component.SetFieldTypeName("");
				this.state.Component.SetTimeout(60);
			}
			catch (ConnectionException)
			{
			}
		}
		public void Dispose()
		{
			if (this.state.Component != null)
			{
				this.state.Component.Dispose();
				this.state.Component = null;
			}
		}
		public void SetEvents(IPublicMetricsEvents events)
		{
			this.state.Events = events;
		}
		public bool IsConnected()
		{
			return this.state.Component.IsConnected();
		}
		public void Connect()
		{
			try
			{
				this.state.Component.SetControlRecord(new SettingsBag());
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}
		public string GetSessionName()
		{
			return ((IdocConnector)this.state.Component).GetAttachments().GetTitle();
		}
		public void SetSessionName(string value)
		{
			try
			{
				((IdocConnector)this.state.Component).GetAttachments().SetTitle(value);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}
		public string GetUserName()
		{
			return ((IdocConnector)this.state.Component).GetAttachments().GetFrameworkLabel();
		}
		public void SetUserName(string value)
		{
			try
			{
				((IdocConnector)this.state.Component).GetAttachments().SetHost(value);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}
		public string GetPassword()
		{
			return ((IdocConnector)this.state.Component).GetAttachments().GetBody();
		}
		public void SetPassword(string value)
		{
			try
			{
				((IdocConnector)this.state.Component).GetAttachments().SetBody(value);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}
		public string GetServerHost()
		{
			return ((IdocConnector)this.state.Component).GetAttachments().GetLookupText();
		}
		public void SetServerHost(string value)
		{
			try
			{
				((IdocConnector)this.state.Component).GetAttachments().SetRegion(value);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}
		public string GetDatabaseName()
		{
			return ((IdocConnector)this.state.Component).GetAttachments().GetTag();
		}
		public void SetDatabaseName(string value)
		{
			try
			{
				((IdocConnector)this.state.Component).GetAttachments().SetTag(value);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}
		public string GetDomain()
		{
			return ((IdocConnector)this.state.Component).GetAttachments().GetVersion();
		}
		public void SetDomain(string value)
		{
			try
			{
				((IdocConnector)this.state.Component).GetAttachments().SetVersion(value);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}
		public string GetCertificateName()
		{
			return ((IdocConnector)this.state.Component).GetAttachments().GetName();
		}
		public void SetCertificateName(string value)
		{
			try
			{
				((IdocConnector)this.state.Component).GetAttachments().SetName(value);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}
		public string GetProxyHost()
		{
			return ((IdocConnector)this.state.Component).GetAttachments().GetPath();
		}
		public void SetProxyHost(string value)
		{
			try
			{
				((IdocConnector)this.state.Component).GetAttachments().SetPath(value);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}
		public string GetProxyUser()
		{
			return ((IdocConnector)this.state.Component).GetAttachments().GetSource();
		}
		public void SetProxyUser(string value)
		{
			try
			{
				((IdocConnector)this.state.Component).GetAttachments().SetSource(value);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}
		public string GetProxyPassword()
		{
			return ((IdocConnector)this.state.Component).GetAttachments().GetKind();
		}
		public void SetProxyPassword(string value)
		{
			try
			{
				((IdocConnector)this.state.Component).GetAttachments().SetKind(value);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}
		public string GetUrl()
		{
			return ((IdocConnector)this.state.Component).GetAttachments().GetUrl();
		}
		public void SetUrl(string value)
		{
			try
			{
				((IdocConnector)this.state.Component).GetAttachments().SetUrl(value);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}
		public string GetData()
		{
			return ((IdocConnector)this.state.Component).GetAttachments().GetData();
		}
		public void SetData(string value)
		{
			try
			{
				((IdocConnector)this.state.Component).GetAttachments().SetData(value);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}
		public string GetLabel()
		{
			return ((IdocConnector)this.state.Component).GetAttachments().GetLabel();
		}
		public void SetLabel(string value)
		{
			try
			{
				((IdocConnector)this.state.Component).GetAttachments().SetLabel(value);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}
		public string GetOutputMode()
		{
			return ((IdocConnector)this.state.Component).GetAttachments().GetUser();
		}
		public void SetOutputMode(string value)
		{
			try
			{
				((IdocConnector)this.state.Component).GetAttachments().SetUser(value);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}
		public string GetReceiverLogicalAddress()
		{
			return ((IdocConnector)this.state.Component).GetAttachments().GetGroup();
		}
		public void SetReceiverLogicalAddress(string value)
		{
			try
			{
				((IdocConnector)this.state.Component).GetAttachments().SetGroup(value);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}
		public string GetReceiverPartnerFunction()
		{
			return ((IdocConnector)this.state.Component).GetAttachments().GetPort();
		}
		public void SetReceiverPartnerFunction(string value)
		{
			try
			{
				((IdocConnector)this.state.Component).GetAttachments().SetPort(value);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}
		public string GetReceiverPort()
		{
			return ((IdocConnector)this.state.Component).GetAttachments().GetToken();
		}
		public void SetReceiverPort(string value)
		{
			try
			{
				((IdocConnector)this.state.Component).GetAttachments().SetToken(value);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}
		public string GetReceiverPartnerNumber()
		{
			return ((IdocConnector)this.state.Component).GetAttachments().GetOwner();
		}
		public void SetReceiverPartnerNumber(string value)
		{
			try
			{
				((IdocConnector)this.state.Component).GetAttachments().SetOwner(value);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}
		public string GetReceiverPartnerType()
		{
			return ((IdocConnector)this.state.Component).GetAttachments().GetFile();
		}
		public void SetReceiverPartnerType(string value)
		{
			try
			{
				((IdocConnector)this.state.Component).GetAttachments().SetFile(value);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}
		public string GetReceiverAddress()
		{
			return ((IdocConnector)this.state.Component).GetAttachments().GetMode();
		}
		public void SetReceiverAddress(string value)
		{
			try
			{
				((IdocConnector)this.state.Component).GetAttachments().SetMode(value);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}
		public string GetWire()
		{
			return ((IdocConnector)this.state.Component).GetAttachments().GetWire();
		}
		public void SetWire(string value)
		{
			try
			{
				((IdocConnector)this.state.Component).GetAttachments().SetWire(value);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}
		public string GetKey()
		{
			return ((IdocConnector)this.state.Component).GetAttachments().GetKey();
		}
		public void SetKey(string value)
		{
			try
			{
				((IdocConnector)this.state.Component).GetAttachments().SetKey(value);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}
		public string GetNote()
		{
			return ((IdocConnector)this.state.Component).GetAttachments().GetNote();
		}
		public void SetNote(string value)
		{
			try
			{
				((IdocConnector)this.state.Component).GetAttachments().SetNote(value);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}
		public string GetSerial()
		{
			return ((IdocConnector)this.state.Component).GetAttachments().GetUnit();
		}
		public void SetSerial(string value)
		{
			try
			{
				((IdocConnector)this.state.Component).GetAttachments().SetUnit(value);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}
		public string GetSenderLogicalAddress()
		{
			return ((IdocConnector)this.state.Component).GetAttachments().GetFormat();
		}
		public void SetSenderLogicalAddress(string value)
		{
			try
			{
				((IdocConnector)this.state.Component).GetAttachments().SetFormat(value);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}
		public string GetSenderPartnerFunction()
		{
			return ((IdocConnector)this.state.Component).GetAttachments().GetValue();
		}
		public void SetSenderPartnerFunction(string value)
		{
			try
			{
				((IdocConnector)this.state.Component).GetAttachments().SetValue(value);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}
		public string GetSenderPort()
		{
			return ((IdocConnector)this.state.Component).GetAttachments().GetExtra();
		}
		public void SetSenderPort(string value)
		{
			try
			{
				((IdocConnector)this.state.Component).GetAttachments().SetExtra(value);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}
		public string GetSenderPartnerNumber()
		{
			return ((IdocConnector)this.state.Component).GetAttachments().GetAlias();
		}
		public void SetSenderPartnerNumber(string value)
		{
			try
			{
				((IdocConnector)this.state.Component).GetAttachments().SetAlias(value);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}
		public string GetSenderPartnerType()
		{
			return ((IdocConnector)this.state.Component).GetAttachments().GetScope();
		}
		public void SetSenderPartnerType(string value)
		{
			try
			{
				((IdocConnector)this.state.Component).GetAttachments().SetScope(value);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}
		public string GetSenderAddress()
		{
			return ((IdocConnector)this.state.Component).GetAttachments().GetMark();
		}
		public void SetSenderAddress(string value)
		{
			try
			{
				((IdocConnector)this.state.Component).GetAttachments().SetMark(value);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}
		public string GetFlag()
		{
			return ((IdocConnector)this.state.Component).GetAttachments().GetFlag();
		}
		public void SetFlag(string value)
		{
			try
			{
				((IdocConnector)this.state.Component).GetAttachments().SetFlag(value);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}
		public string GetRange()
		{
			return ((IdocConnector)this.state.Component).GetAttachments().GetRange();
		}
		public void SetRange(string value)
		{
			try
			{
				((IdocConnector)this.state.Component).GetAttachments().SetRange(value);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}
		public string GetLimit()
		{
			return ((IdocConnector)this.state.Component).GetAttachments().GetLimit();
		}
		public void SetLimit(string value)
		{
			try
			{
				((IdocConnector)this.state.Component).GetAttachments().SetLimit(value);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}
		public string GetLink()
		{
			return ((IdocConnector)this.state.Component).GetAttachments().GetLink();
		}
		public void SetLink(string value)
		{
			try
			{
				((IdocConnector)this.state.Component).GetAttachments().SetLink(value);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}
		public string GetSpan()
		{
			return ((IdocConnector)this.state.Component).GetAttachments().GetSpan();
		}
		public void SetSpan(string value)
		{
			try
			{
				((IdocConnector)this.state.Component).GetAttachments().SetSpan(value);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}
		public string GetTest()
		{
			return ((IdocConnector)this.state.Component).GetAttachments().GetCursor();
		}
		public void SetTest(string value)
		{
			try
			{
				((IdocConnector)this.state.Component).GetAttachments().SetCursor(value);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}
		public long GetTimeout()
		{
			return this.state.Component.GetCurrentSegment();
		}
		public string GetCatalogName()
		{
			return this.state.Component.ExecuteTransactional();
		}
		public void Reset()
		{
			try
			{
				this.state.Component.SetStatusRecord(new ICloseRequest());
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}
		public string GetStatusCode()
		{
			return this.state.Component.GetSyncObject().GetCode();
		}
		public string GetStatusText()
		{
			return this.state.Component.GetSyncObject().GetText();
		}
		public string GetStatusDate()
		{
			return this.state.Component.GetSyncObject().GetDate();
		}
		public string GetStatusTime()
		{
			return this.state.Component.GetSyncObject().GetTime();
		}
		public int GetLogLevel()
		{
			return this.state.Component.GetTimeoutValue();
		}
		public string GetLogLevelName()
		{
			try
			{
				int value = this.GetLogLevel();
				switch (value)
				{
				case 0:
					return "PLAIN_TEXT";
				case 1:
					return "XML";
				case 2:
					return "AUTO";
				default:
					throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", value, "' is invalid.", 463, 431));
				}
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}
		public void SetLogLevel(int value)
		{
			try
			{
				this.state.Component.SetImportFormat(value);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}
		public void SetLogLevelByName(string value)
		{
			try
			{
				if (value == null)
				{
					throw new ConnectionException("The Enum string value can't be null.");
				}
				string text = EnumParser.TrimText<string>(value, 196, 205);
				if (text != null)
				{
					if (SendFileOpBase.AreEqual<string, string>(text, "PLAIN_TEXT", '̛', '̦'))
					{
						this.SetLogLevel(0);
						return;
					}
					if (SendFileOpBase.AreEqual<string, string>(text, "XML", 'ʽ', 'ʀ'))
					{
						this.SetLogLevel(1);
						return;
					}
					if (SendFileOpBase.AreEqual<string, string>(text, "AUTO", 'ͺ', '͇'))
					{
						this.SetLogLevel(2);
						return;
					}
				}
				throw new ConnectionException(string.Concat("The Enum string value '", value, "' is invalid."));
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}
		public byte[] GetCertificateBytes()
		{
			return this.state.Component.GetAttachments();
		}
		public void SetCertificateBytes(byte[] value)
		{
			try
			{
				this.state.Component.AppendBytes(value);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}
		public void SetCertificateBytes(byte[] value, int offset, int length)
		{
			try
			{
				this.state.Component.AppendBytes(EncodingHelper.SliceBytes(value, offset, length));
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}
		public void SetInputText(string value)
		{
			try
			{
				this.state.Component.AppendBytes(EncodingHelper.EncodeDefault(value));
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}
		public string GetCertificateData()
		{
			return this.state.Component.GetCurrentTable();
		}
		public void SetCertificateData(string value)
		{
			try
			{
				this.state.Component.SetFieldTypeName(value);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}
		public int GetConnectionTimeout()
		{
			return this.state.Component.GetCurrentType();
		}
		public int GetServerType()
		{
			return this.state.Component.GetCurrentSize();
		}
		public string GetAttribute1()
		{
			return ((RfcConnection)this.state.Component).GetSystemAttributes().GetDestination();
		}
		public string GetAttribute2()
		{
			return ((RfcConnection)this.state.Component).GetSystemAttributes().GetOwnHost();
		}
		public string GetAttribute3()
		{
			return ((RfcConnection)this.state.Component).GetSystemAttributes().GetPartnerHost();
		}
		public string GetAttribute4()
		{
			return ((RfcConnection)this.state.Component).GetSystemAttributes().GetSystemNumber();
		}
		public string GetAttribute5()
		{
			return ((RfcConnection)this.state.Component).GetSystemAttributes().GetSystemId();
		}
		public string GetAttribute6()
		{
			return ((RfcConnection)this.state.Component).GetSystemAttributes().GetClient();
		}
		public string GetAttribute7()
		{
			return ((RfcConnection)this.state.Component).GetSystemAttributes().GetUser();
		}
		public string GetAttribute8()
		{
			return ((RfcConnection)this.state.Component).GetSystemAttributes().GetLanguage();
		}
		public int GetServerKind()
		{
			return ((RfcConnection)this.state.Component).GetSystemAttributes().GetPartnerType();
		}
		public string GetServerTypeName()
		{
			try
			{
				int value = this.GetServerKind();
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
					throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", value, "' is invalid.", 280, 376));
				}
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}
		public string GetAttribute9()
		{
			return ((RfcConnection)this.state.Component).GetSystemAttributes().GetIsoLanguage();
		}
		public int GetAttributeNumber1()
		{
			return ((RfcConnection)this.state.Component).GetSystemAttributes().GetCodepage();
		}
		public string GetAttribute10()
		{
			return ((RfcConnection)this.state.Component).GetSystemAttributes().GetPartnerCodepage();
		}
		public string GetAttribute11()
		{
			return ((RfcConnection)this.state.Component).GetSystemAttributes().GetRelease();
		}
		public int GetPartnerServerKind()
		{
			return ((RfcConnection)this.state.Component).GetSystemAttributes().GetRfcType();
		}
		public string GetServerKindName()
		{
			try
			{
				int value = this.GetPartnerServerKind();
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
					throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", value, "' is invalid.", 1013, 917));
				}
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}
		public string GetAttribute12()
		{
			return ((RfcConnection)this.state.Component).GetSystemAttributes().GetPartnerRelease();
		}
		public int GetStateCode()
		{
			return ((RfcConnection)this.state.Component).GetSystemAttributes().GetPasswordState();
		}
		public string GetStateName()
		{
			try
			{
				int value = this.GetStateCode();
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
					throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", value, "' is invalid.", 386, 482));
				}
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}
		public string GetAttribute13()
		{
			return ((RfcConnection)this.state.Component).GetSystemAttributes().GetKernelRelease();
		}
		public int GetClientType()
		{
			return ((RfcConnection)this.state.Component).GetSystemAttributes().GetRfcRole();
		}
		public string GetClientTypeName()
		{
			try
			{
				int value = this.GetClientType();
				switch (value)
				{
				case 0:
					return "UNKNOWN";
				case 1:
					return "CLIENT";
				case 2:
					return "SERVER";
				default:
					throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", value, "' is invalid.", 1022, 926));
				}
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}
		public string GetAttribute14()
		{
			return ((RfcConnection)this.state.Component).GetSystemAttributes().GetConversationId();
		}
		public int GetAttributeNumber2()
		{
			return ((RfcConnection)this.state.Component).GetSystemAttributes().GetTraceLevel();
		}
		public bool GetAttributeFlag()
		{
			return ((RfcConnection)this.state.Component).GetSystemAttributes().GetTrace();
		}
		public string GetFeatureFlags()
		{
			return ((RfcConnection)this.state.Component).GetSystemAttributes().GetProgramName();
		}
		public void Open()
		{
			try
			{
				this.state.Component.SetSettings(new ConnectionSettings2());
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}
		public void Open(string first, string second, string third, string fourth)
		{
			try
			{
				this.state.Component.SetSettings(new ConnectionSettings2(first, second, third, fourth));
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}
		public string GetSchemaName()
		{
			return ((RfcConnection)this.state.Component).LoadLibraryPath().GetClient();
		}
		public void SetClient(string value)
		{
			try
			{
				((RfcConnection)this.state.Component).LoadLibraryPath().SetClient(value);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}
		public int GetProtocol()
		{
			return ((RfcConnection)this.state.Component).LoadLibraryPath().GetConnectionType();
		}
		public string GetProtocolName()
		{
			try
			{
				int value = this.GetProtocol();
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
					throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", value, "' is invalid.", 604, 572));
				}
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}
		public void SetProtocol(int value)
		{
			try
			{
				((RfcConnection)this.state.Component).LoadLibraryPath().SetConnectionType(value);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}
		public void SetProtocolByName(string value)
		{
			try
			{
				if (value == null)
				{
					throw new ConnectionException("The Enum string value can't be null.");
				}
				string text = EnumParser.TrimText<string>(value, 980, 989);
				if (text != null)
				{
					if (SendFileOpBase.AreEqual<string, string>(text, "NET_WEAVER", '\u0098', '¥'))
					{
						this.SetProtocol(0);
						return;
					}
					if (SendFileOpBase.AreEqual<string, string>(text, "CLASSIC", 'Ĺ', 'Ą'))
					{
						this.SetProtocol(1);
						return;
					}
					if (SendFileOpBase.AreEqual<string, string>(text, "CLASSIC_UNICODE", 'ź', 'Ň'))
					{
						this.SetProtocol(2);
						return;
					}
					if (SendFileOpBase.AreEqual<string, string>(text, "SOAP", 'ϻ', 'φ'))
					{
						this.SetProtocol(3);
						return;
					}
					if (SendFileOpBase.AreEqual<string, string>(text, "JAVA_CONNECTOR", 'Ư', 'ƒ'))
					{
						this.SetProtocol(4);
						return;
					}
				}
				throw new ConnectionException(string.Concat("The Enum string value '", value, "' is invalid."));
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}
		public string GetDestination()
		{
			return ((RfcConnection)this.state.Component).LoadLibraryPath().GetDestination();
		}
		public void SetDestination(string value)
		{
			try
			{
				((RfcConnection)this.state.Component).LoadLibraryPath().SetDestination(value);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}
		public string GetGatewayHost()
		{
			return ((RfcConnection)this.state.Component).LoadLibraryPath().GetFrameworkLabel();
		}
		public void SetGatewayHost(string value)
		{
			try
			{
				((RfcConnection)this.state.Component).LoadLibraryPath().SetGatewayHost(value);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}
		public string GetGatewayService()
		{
			return ((RfcConnection)this.state.Component).LoadLibraryPath().GetGatewayService();
		}
		public void SetGatewayService(string value)
		{
			try
			{
				((RfcConnection)this.state.Component).LoadLibraryPath().SetGatewayService(value);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}
		public string GetHost()
		{
			return ((RfcConnection)this.state.Component).LoadLibraryPath().GetLookupText();
		}
		public void SetHost(string value)
		{
			try
			{
				((RfcConnection)this.state.Component).LoadLibraryPath().SetAppServerHost(value);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}
		public string GetLanguage()
		{
			return ((RfcConnection)this.state.Component).LoadLibraryPath().GetLanguage();
		}
		public void SetLanguage(string value)
		{
			try
			{
				((RfcConnection)this.state.Component).LoadLibraryPath().SetLanguage(value);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}
		public string GetSapPassword()
		{
			return ((RfcConnection)this.state.Component).LoadLibraryPath().GetPassword();
		}
		public void SetSapPassword(string value)
		{
			try
			{
				((RfcConnection)this.state.Component).LoadLibraryPath().SetPassword(value);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}
		public string GetSoapUrl()
		{
			return ((RfcConnection)this.state.Component).LoadLibraryPath().GetAuxiliaryText();
		}
		public void SetSoapUrl(string value)
		{
			try
			{
				((RfcConnection)this.state.Component).LoadLibraryPath().SetAuxiliaryText(value);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}
		public int GetSystemNumber()
		{
			return ((RfcConnection)this.state.Component).LoadLibraryPath().GetSystemNumber();
		}
		public void SetSystemNumber(int value)
		{
			try
			{
				((RfcConnection)this.state.Component).LoadLibraryPath().SetSystemNumber(value);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}
		public string GetUser()
		{
			return ((RfcConnection)this.state.Component).LoadLibraryPath().GetUser();
		}
		public void SetUser(string value)
		{
			try
			{
				((RfcConnection)this.state.Component).LoadLibraryPath().SetUser(value);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}
		public int GetRecordCount()
		{
			return this.state.Component.GetTimeout();
		}
		public int GetFieldCount()
		{
			return ((IdocConnector)this.state.Component).ExecuteUnsupportedSoap();
		}
		public string GetCurrentName()
		{
			return ((IdocConnector)this.state.Component).GetCurrentName();
		}
		public int GetParameterCount()
		{
			return Pop3Connection.CountItems<ArrayList>(((IdocConnector)this.state.Component).GetTimeoutValue(), 288, 'Ŭ');
		}
		public string GetFieldValue(int index)
		{
			return ((IFieldAccessor)ListItemGetter.GetItem<ArrayList>(((IdocConnector)this.state.Component).GetTimeoutValue(), index, 'Ȁ', 561)).GetValue();
		}
		public void SetFieldValue(int index, string value)
		{
			try
			{
				((IFieldAccessor)ListItemGetter.GetItem<ArrayList>(((IdocConnector)this.state.Component).GetTimeoutValue(), index, 'Ɩ', 423)).SetValue(value);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}
		public string GetFieldName(int index)
		{
			return ((IFieldAccessor)ListItemGetter.GetItem<ArrayList>(((IdocConnector)this.state.Component).GetTimeoutValue(), index, 'τ', 1013)).GetName();
		}
		public void SetFieldName(int index, string value)
		{
			try
			{
				((IFieldAccessor)ListItemGetter.GetItem<ArrayList>(((IdocConnector)this.state.Component).GetTimeoutValue(), index, 'Ŷ', 327)).SetName(value);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}
		public int GetFieldLength(int index)
		{
			return ((IFieldAccessor)ListItemGetter.GetItem<ArrayList>(((IdocConnector)this.state.Component).GetTimeoutValue(), index, 'ʽ', 652)).GetLength();
		}
		public void SetFieldLength(int index, int value)
		{
			try
			{
				((IFieldAccessor)ListItemGetter.GetItem<ArrayList>(((IdocConnector)this.state.Component).GetTimeoutValue(), index, 'ɑ', 608)).SetLength(value);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}
		public string GetFieldTypeName(int index)
		{
			return ((IFieldAccessor)ListItemGetter.GetItem<ArrayList>(((IdocConnector)this.state.Component).GetTimeoutValue(), index, 'σ', 1010)).GetTypeName();
		}
		public void SetFieldTypeName(int index, string value)
		{
			try
			{
				((IFieldAccessor)ListItemGetter.GetItem<ArrayList>(((IdocConnector)this.state.Component).GetTimeoutValue(), index, 'ˁ', 752)).SetTypeName(value);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}
		public int GetFieldOffset(int index)
		{
			return ((IFieldAccessor)ListItemGetter.GetItem<ArrayList>(((IdocConnector)this.state.Component).GetTimeoutValue(), index, 'ʧ', 662)).GetOffset();
		}
		public void SetFieldOffset(int index, int value)
		{
			try
			{
				((IFieldAccessor)ListItemGetter.GetItem<ArrayList>(((IdocConnector)this.state.Component).GetTimeoutValue(), index, 'ǩ', 472)).SetOffset(value);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}
		public string GetFieldDescription(int index)
		{
			return ((IFieldAccessor)ListItemGetter.GetItem<ArrayList>(((IdocConnector)this.state.Component).GetTimeoutValue(), index, '̪', 795)).GetDescription();
		}
		public void SetFieldDescription(int index, string value)
		{
			try
			{
				((IFieldAccessor)ListItemGetter.GetItem<ArrayList>(((IdocConnector)this.state.Component).GetTimeoutValue(), index, 'ʰ', 641)).SetDescription(value);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}
		public int GetTotalRows()
		{
			return this.state.Component.GetTableCount();
		}
		public int GetAffectedRows()
		{
			return this.state.Component.GetCurrentIndex();
		}
		public void SetCurrentFieldLength(int value)
		{
			try
			{
				this.state.Component.SetFieldLength(value);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}
		public string GetCurrentText()
		{
			return this.state.Component.GetCurrentText();
		}
		public string GetCurrentPath()
		{
			return this.state.Component.GetCurrentPath();
		}
		public int GetLastError()
		{
			return this.state.Component.GetCurrentLength();
		}
		public void BeginTransaction()
		{
			try
			{
				this.state.Component.SetFunction(new CertificateRecord());
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}
		public void SetFunction(string subject)
		{
			try
			{
				this.state.Component.SetFunction(new CertificateRecord(subject));
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}
		public void SetFunction(byte[] data)
		{
			try
			{
				this.state.Component.SetFunction(new CertificateRecord(data != null ? (byte[])SinkBase.CloneObject<Array>(data, 1003, 'Ϧ') : null));
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}
		public void SetFunction(int storeType, string store, string password, string subject)
		{
			try
			{
				this.state.Component.SetFunction(new CertificateRecord(storeType, store, password, subject));
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}
		public void SetFunction(int storeType, string store, string password, byte[] data)
		{
			try
			{
				this.state.Component.SetFunction(new CertificateRecord(storeType, store, password, data != null ? (byte[])SinkBase.CloneObject<Array>(data, 712, '˅') : null));
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}
		public void SetFunction(int storeType, byte[] store, string password, string subject)
		{
			try
			{
				this.state.Component.SetFunction(new CertificateRecord(storeType, store != null ? (byte[])SinkBase.CloneObject<Array>(store, 938, 'Χ') : null, password, subject));
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}
		public void SetFunction(int storeType, byte[] store, string password, byte[] data)
		{
			try
			{
				this.state.Component.SetFunction(new CertificateRecord(storeType, store != null ? (byte[])SinkBase.CloneObject<Array>(store, 99, 'n') : null, password, data != null ? (byte[])SinkBase.CloneObject<Array>(data, 360, 'ť') : null));
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}
		public string GetEncryptionCertValidFrom()
		{
			return ((RfcConnection2)this.state.Component).GetEncryptionType().GetValidFromText();
		}
		public byte[] GetEncryptionCertExportData()
		{
			return ((RfcConnection2)this.state.Component).GetEncryptionType().GetExportData();
		}
		public void LoadEncryptionCert(byte[] value)
		{
			try
			{
				((RfcConnection2)this.state.Component).GetEncryptionType().LoadFromData(value != null ? (byte[])SinkBase.CloneObject<Array>(value, 486, 'ǫ') : null);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}
		public void LoadEncryptionCert(byte[] value, int offset, int length)
		{
			try
			{
				((RfcConnection2)this.state.Component).GetEncryptionType().LoadFromData(EncodingHelper.SliceBytes(value, offset, length));
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}
		public void LoadEncryptionCert(string value)
		{
			try
			{
				((RfcConnection2)this.state.Component).GetEncryptionType().LoadFromData(EncodingHelper.EncodeDefault(value));
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}
		public string GetEncryptionCertValidTo()
		{
			return ((RfcConnection2)this.state.Component).GetEncryptionType().GetValidToText();
		}
		public string GetEncryptionCertEnhancedKeyUsage()
		{
			return ((RfcConnection2)this.state.Component).GetEncryptionType().GetEnhancedKeyUsage();
		}
		public void SetEncryptionCertEnhancedKeyUsage(string value)
		{
			try
			{
				((RfcConnection2)this.state.Component).GetEncryptionType().SetEnhancedKeyUsage(value);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}
		public string GetEncryptionCertSshPublicKey()
		{
			return ((RfcConnection2)this.state.Component).GetEncryptionType().GetSshPublicKey();
		}
		public string GetEncryptionCertSerialNumber()
		{
			return ((RfcConnection2)this.state.Component).GetEncryptionType().GetSerialNumber();
		}
		public string GetEncryptionCertTextData()
		{
			return ((RfcConnection2)this.state.Component).GetEncryptionType().GetTextData();
		}
		public bool EncryptionCertHasPrivateKey()
		{
			return ((RfcConnection2)this.state.Component).GetEncryptionType().HasPrivateKey();
		}
		public string GetEncryptionCertKeyContainer()
		{
			return ((RfcConnection2)this.state.Component).GetEncryptionType().GetKeyContainer();
		}
		public string GetEncryptionCertCharData()
		{
			return ((RfcConnection2)this.state.Component).GetEncryptionType().GetCharData();
		}
		public string GetEncryptionCertKeyAlgorithm()
		{
			return ((RfcConnection2)this.state.Component).GetEncryptionType().GetKeyAlgorithmName();
		}
		public void SetEncryptionCertKeyAlgorithm(string value)
		{
			try
			{
				((RfcConnection2)this.state.Component).GetEncryptionType().SetKeyAlgorithm(value);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}
		public int GetEncryptionCertVersion()
		{
			return ((RfcConnection2)this.state.Component).GetEncryptionType().GetVersion();
		}
		public string GetEncryptionCertFriendlyName()
		{
			return ((RfcConnection2)this.state.Component).GetEncryptionType().GetFriendlyName();
		}
		public string GetEncryptionCertSubjectSummary()
		{
			return ((RfcConnection2)this.state.Component).GetEncryptionType().GetSubjectSummary();
		}
		public byte[] GetEncryptionCertStoreBytes()
		{
			return ((RfcConnection2)this.state.Component).GetEncryptionType().GetStoreBytes();
		}
		public void SetEncryptionCertStoreData(byte[] value)
		{
			try
			{
				((RfcConnection2)this.state.Component).GetEncryptionType().SetStoreData(value != null ? (byte[])SinkBase.CloneObject<Array>(value, 34, '/') : null);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}
		public void SetEncryptionCertStoreData(byte[] value, int offset, int length)
		{
			try
			{
				((RfcConnection2)this.state.Component).GetEncryptionType().SetStoreData(EncodingHelper.SliceBytes(value, offset, length));
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}
		public void SetEncryptionCertStoreData(string value)
		{
			try
			{
				((RfcConnection2)this.state.Component).GetEncryptionType().SetStoreData(EncodingHelper.EncodeDefault(value));
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}
		public string GetEncryptionCertStorePath()
		{
			return ((RfcConnection2)this.state.Component).GetEncryptionType().GetDotNetLabelText();
		}
		public void SetEncryptionCertStorePath(string value)
		{
			try
			{
				((RfcConnection2)this.state.Component).GetEncryptionType().SetStorePath(value);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}
		public int GetEncryptionCertStoreType()
		{
			return ((RfcConnection2)this.state.Component).GetEncryptionType().GetStoreType();
		}
		public string GetEncryptionCertStoreTypeName()
		{
			try
			{
				int value = this.GetEncryptionCertStoreType();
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
					throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", value, "' is invalid.", 203, 171));
				}
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}
		public void SetEncryptionCertStoreType(int value)
		{
			try
			{
				((RfcConnection2)this.state.Component).GetEncryptionType().SetStoreType(value);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}
		public void SetEncryptionCertStoreTypeByName(string value)
		{
			try
			{
				if (value == null)
				{
					throw new ConnectionException("The Enum string value can't be null.");
				}
				string text = EnumParser.TrimText<string>(value, 311, 318);
				if (text != null)
				{
					switch (text)
					{
					case "USER":
						this.SetEncryptionCertStoreType(0);
						return;
					case "MACHINE":
						this.SetEncryptionCertStoreType(1);
						return;
					case "PFXFILE":
						this.SetEncryptionCertStoreType(2);
						return;
					case "PFXBLOB":
						this.SetEncryptionCertStoreType(3);
						return;
					case "JKSFILE":
						this.SetEncryptionCertStoreType(4);
						return;
					case "JKSBLOB":
						this.SetEncryptionCertStoreType(5);
						return;
					case "PEMKEY_FILE":
						this.SetEncryptionCertStoreType(6);
						return;
					case "PEMKEY_BLOB":
						this.SetEncryptionCertStoreType(7);
						return;
					case "PUBLIC_KEY_FILE":
						this.SetEncryptionCertStoreType(8);
						return;
					case "PUBLIC_KEY_BLOB":
						this.SetEncryptionCertStoreType(9);
						return;
					case "SSHPUBLIC_KEY_BLOB":
						this.SetEncryptionCertStoreType(10);
						return;
					case "P7BFILE":
						this.SetEncryptionCertStoreType(11);
						return;
					case "P7BBLOB":
						this.SetEncryptionCertStoreType(12);
						return;
					case "SSHPUBLIC_KEY_FILE":
						this.SetEncryptionCertStoreType(13);
						return;
					case "PPKFILE":
						this.SetEncryptionCertStoreType(14);
						return;
					case "PPKBLOB":
						this.SetEncryptionCertStoreType(15);
						return;
					case "XMLFILE":
						this.SetEncryptionCertStoreType(16);
						return;
					case "XMLBLOB":
						this.SetEncryptionCertStoreType(17);
						return;
					}
				}
				throw new ConnectionException(TransferPump.ReplaceText<string, string, string>("The Enum string value '", value, "' is invalid.", 'α', 'κ'));
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}
		public string GetEncryptionCertSubject()
		{
			return ((RfcConnection2)this.state.Component).GetEncryptionType().GetSubjectName();
		}
		public void SetEncryptionCertSubject(string value)
		{
			try
			{
				((RfcConnection2)this.state.Component).GetEncryptionType().LoadBySubject(value);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}
		public string GetEncryptionCertSubjectAltNames()
		{
			return ((RfcConnection2)this.state.Component).GetEncryptionType().GetSubjectAltNameText();
		}
		public string GetEncryptionCertThumbprint()
		{
			return ((RfcConnection2)this.state.Component).GetEncryptionType().GetThumbprintText();
		}
		public string GetEncryptionCertIssuer()
		{
			return ((RfcConnection2)this.state.Component).GetEncryptionType().GetIssuerText();
		}
		public string GetEncryptionCertKeyUsage()
		{
			return ((RfcConnection2)this.state.Component).GetEncryptionType().GetKeyUsageText();
		}
		public void SetEncryptionCertKeyUsage(string value)
		{
			try
			{
				((RfcConnection2)this.state.Component).GetEncryptionType().SetKeyUsageText(value);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}
		public int GetEncryptionCertKeyUsageFlags()
		{
			return ((RfcConnection2)this.state.Component).GetEncryptionType().GetKeyUsageFlags();
		}
		public void SetEncryptionCertKeyUsageFlags(int value)
		{
			try
			{
				((RfcConnection2)this.state.Component).GetEncryptionType().SetKeyUsageFlags(value);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}
		public string GetEncryptionCertPrivateKeyName()
		{
			return ((RfcConnection2)this.state.Component).GetEncryptionType().GetPrivateKeyName();
		}
		public void Commit()
		{
			try
			{
				this.state.Component.SetCurrentFunction(new CertificateRecord());
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}
		public void SetCurrentFunction(string subject)
		{
			try
			{
				this.state.Component.SetCurrentFunction(new CertificateRecord(subject));
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}
		public void SetCurrentFunction(byte[] data)
		{
			try
			{
				this.state.Component.SetCurrentFunction(new CertificateRecord(data != null ? (byte[])SinkBase.CloneObject<Array>(data, 566, 'Ȼ') : null));
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}
		public void SetCurrentFunction(int storeType, string store, string password, string subject)
		{
			try
			{
				this.state.Component.SetCurrentFunction(new CertificateRecord(storeType, store, password, subject));
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}
		public void SetCurrentFunction(int storeType, string store, string password, byte[] data)
		{
			try
			{
				this.state.Component.SetCurrentFunction(new CertificateRecord(storeType, store, password, data != null ? (byte[])SinkBase.CloneObject<Array>(data, 662, 'ʛ') : null));
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}
		public void SetCurrentFunction(int storeType, byte[] store, string password, string subject)
		{
			try
			{
				this.state.Component.SetCurrentFunction(new CertificateRecord(storeType, store != null ? (byte[])SinkBase.CloneObject<Array>(store, 523, 'Ȇ') : null, password, subject));
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}
		public void SetCurrentFunction(int storeType, byte[] store, string password, byte[] data)
		{
			try
			{
				this.state.Component.SetCurrentFunction(new CertificateRecord(storeType, store != null ? (byte[])SinkBase.CloneObject<Array>(store, 436, 'ƹ') : null, password, data != null ? (byte[])SinkBase.CloneObject<Array>(data, 192, 'Í') : null));
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}
		public string GetAttachmentCertValidFrom()
		{
			return ((RfcConnection2)this.state.Component).GetAttachments().GetValidFromText();
		}
		public byte[] GetAttachmentCertExportData()
		{
			return ((RfcConnection2)this.state.Component).GetAttachments().GetExportData();
		}
		public void LoadAttachmentCert(byte[] value)
		{
			try
			{
				((RfcConnection2)this.state.Component).GetAttachments().LoadFromData(value != null ? (byte[])SinkBase.CloneObject<Array>(value, 858, '͗') : null);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}
		public void LoadAttachmentCert(byte[] value, int offset, int length)
		{
			try
			{
				((RfcConnection2)this.state.Component).GetAttachments().LoadFromData(EncodingHelper.SliceBytes(value, offset, length));
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}
		public void LoadAttachmentCert(string value)
		{
			try
			{
				((RfcConnection2)this.state.Component).GetAttachments().LoadFromData(EncodingHelper.EncodeDefault(value));
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}
		public string GetAttachmentCertValidTo()
		{
			return ((RfcConnection2)this.state.Component).GetAttachments().GetValidToText();
		}
		public string GetAttachmentCertEnhancedKeyUsage()
		{
			return ((RfcConnection2)this.state.Component).GetAttachments().GetEnhancedKeyUsage();
		}
		public void SetAttachmentCertEnhancedKeyUsage(string value)
		{
			try
			{
				((RfcConnection2)this.state.Component).GetAttachments().SetEnhancedKeyUsage(value);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}
		public string GetAttachmentCertSshPublicKey()
		{
			return ((RfcConnection2)this.state.Component).GetAttachments().GetSshPublicKey();
		}
		public string GetAttachmentCertSerialNumber()
		{
			return ((RfcConnection2)this.state.Component).GetAttachments().GetSerialNumber();
		}
		public string GetAttachmentCertTextData()
		{
			return ((RfcConnection2)this.state.Component).GetAttachments().GetTextData();
		}
		public bool AttachmentCertHasPrivateKey()
		{
			return ((RfcConnection2)this.state.Component).GetAttachments().HasPrivateKey();
		}
		public string GetAttachmentCertKeyContainer()
		{
			return ((RfcConnection2)this.state.Component).GetAttachments().GetKeyContainer();
		}
		public string GetAttachmentCertCharData()
		{
			return ((RfcConnection2)this.state.Component).GetAttachments().GetCharData();
		}
		public string GetAttachmentCertKeyAlgorithm()
		{
			return ((RfcConnection2)this.state.Component).GetAttachments().GetKeyAlgorithmName();
		}
		public void SetAttachmentCertKeyAlgorithm(string value)
		{
			try
			{
				((RfcConnection2)this.state.Component).GetAttachments().SetKeyAlgorithm(value);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}
		public int GetAttachmentCertVersion()
		{
			return ((RfcConnection2)this.state.Component).GetAttachments().GetVersion();
		}
		public string GetAttachmentCertFriendlyName()
		{
			return ((RfcConnection2)this.state.Component).GetAttachments().GetFriendlyName();
		}
		public string GetAttachmentCertSubjectSummary()
		{
			return ((RfcConnection2)this.state.Component).GetAttachments().GetSubjectSummary();
		}
		public byte[] GetAttachmentCertStoreBytes()
		{
			return ((RfcConnection2)this.state.Component).GetAttachments().GetStoreBytes();
		}
		public void SetAttachmentCertStoreData(byte[] value)
		{
			try
			{
				((RfcConnection2)this.state.Component).GetAttachments().SetStoreData(value != null ? (byte[])SinkBase.CloneObject<Array>(value, 332, 'Ł') : null);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}
		public void SetAttachmentCertStoreData(byte[] value, int offset, int length)
		{
			try
			{
				((RfcConnection2)this.state.Component).GetAttachments().SetStoreData(EncodingHelper.SliceBytes(value, offset, length));
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}
		public void SetAttachmentCertStoreData(string value)
		{
			try
			{
				((RfcConnection2)this.state.Component).GetAttachments().SetStoreData(EncodingHelper.EncodeDefault(value));
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}
		public string GetAttachmentCertStorePath()
		{
			return ((RfcConnection2)this.state.Component).GetAttachments().GetDotNetLabelText();
		}
		public void SetAttachmentCertStorePath(string value)
		{
			try
			{
				((RfcConnection2)this.state.Component).GetAttachments().SetStorePath(value);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}
		public int GetAttachmentCertStoreType()
		{
			return ((RfcConnection2)this.state.Component).GetAttachments().GetStoreType();
		}
		public string GetAttachmentCertStoreTypeName()
		{
			try
			{
				int value = this.GetAttachmentCertStoreType();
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
					throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", value, "' is invalid.", 31, 127));
				}
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}
		public void SetAttachmentCertStoreType(int value)
		{
			try
			{
				((RfcConnection2)this.state.Component).GetAttachments().SetStoreType(value);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}
		public void SetAttachmentCertStoreTypeByName(string value)
		{
			try
			{
				if (value == null)
				{
					throw new ConnectionException("The Enum string value can't be null.");
				}
				string text = EnumParser.TrimText<string>(value, 632, 625);
				if (text != null)
				{
					switch (text)
					{
					case "USER":
						this.SetAttachmentCertStoreType(0);
						return;
					case "MACHINE":
						this.SetAttachmentCertStoreType(1);
						return;
					case "PFXFILE":
						this.SetAttachmentCertStoreType(2);
						return;
					case "PFXBLOB":
						this.SetAttachmentCertStoreType(3);
						return;
					case "JKSFILE":
						this.SetAttachmentCertStoreType(4);
						return;
					case "JKSBLOB":
						this.SetAttachmentCertStoreType(5);
						return;
					case "PEMKEY_FILE":
						this.SetAttachmentCertStoreType(6);
						return;
					case "PEMKEY_BLOB":
						this.SetAttachmentCertStoreType(7);
						return;
					case "PUBLIC_KEY_FILE":
						this.SetAttachmentCertStoreType(8);
						return;
					case "PUBLIC_KEY_BLOB":
						this.SetAttachmentCertStoreType(9);
						return;
					case "SSHPUBLIC_KEY_BLOB":
						this.SetAttachmentCertStoreType(10);
						return;
					case "P7BFILE":
						this.SetAttachmentCertStoreType(11);
						return;
					case "P7BBLOB":
						this.SetAttachmentCertStoreType(12);
						return;
					case "SSHPUBLIC_KEY_FILE":
						this.SetAttachmentCertStoreType(13);
						return;
					case "PPKFILE":
						this.SetAttachmentCertStoreType(14);
						return;
					case "PPKBLOB":
						this.SetAttachmentCertStoreType(15);
						return;
					case "XMLFILE":
						this.SetAttachmentCertStoreType(16);
						return;
					case "XMLBLOB":
						this.SetAttachmentCertStoreType(17);
						return;
					}
				}
				throw new ConnectionException(TransferPump.ReplaceText<string, string, string>("The Enum string value '", value, "' is invalid.", 'Ƹ', 'Ƴ'));
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}
		public string GetAttachmentCertSubject()
		{
			return ((RfcConnection2)this.state.Component).GetAttachments().GetSubjectName();
		}
		public void SetAttachmentCertSubject(string value)
		{
			try
			{
				((RfcConnection2)this.state.Component).GetAttachments().LoadBySubject(value);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}
		public string GetAttachmentCertSubjectAltNames()
		{
			return ((RfcConnection2)this.state.Component).GetAttachments().GetSubjectAltNameText();
		}
		public string GetAttachmentCertThumbprint()
		{
			return ((RfcConnection2)this.state.Component).GetAttachments().GetThumbprintText();
		}
		public string GetAttachmentCertIssuer()
		{
			return ((RfcConnection2)this.state.Component).GetAttachments().GetIssuerText();
		}
		public string GetAttachmentCertKeyUsage()
		{
			return ((RfcConnection2)this.state.Component).GetAttachments().GetKeyUsageText();
		}
		public void SetAttachmentCertKeyUsage(string value)
		{
			try
			{
				((RfcConnection2)this.state.Component).GetAttachments().SetKeyUsageText(value);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}
		public int GetAttachmentCertKeyUsageFlags()
		{
			return ((RfcConnection2)this.state.Component).GetAttachments().GetKeyUsageFlags();
		}
		public void SetAttachmentCertKeyUsageFlags(int value)
		{
			try
			{
				((RfcConnection2)this.state.Component).GetAttachments().SetKeyUsageFlags(value);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}
		public string GetAttachmentCertPrivateKeyName()
		{
			return ((RfcConnection2)this.state.Component).GetAttachments().GetPrivateKeyName();
		}
		public string GetSigningCertValidFrom()
		{
			return ((RfcConnection2)this.state.Component).GetSigningCertificate().GetValidFromText();
		}
		public byte[] GetSigningCertExportData()
		{
			return ((RfcConnection2)this.state.Component).GetSigningCertificate().GetExportData();
		}
		public void LoadSigningCert(byte[] value)
		{
			try
			{
				((RfcConnection2)this.state.Component).GetSigningCertificate().LoadFromData(value != null ? (byte[])SinkBase.CloneObject<Array>(value, 970, 'χ') : null);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}
		public void LoadSigningCert(byte[] value, int offset, int length)
		{
			try
			{
				((RfcConnection2)this.state.Component).GetSigningCertificate().LoadFromData(EncodingHelper.SliceBytes(value, offset, length));
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}
		public void LoadSigningCert(string value)
		{
			try
			{
				((RfcConnection2)this.state.Component).GetSigningCertificate().LoadFromData(EncodingHelper.EncodeDefault(value));
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}
		public string GetSigningCertValidTo()
		{
			return ((RfcConnection2)this.state.Component).GetSigningCertificate().GetValidToText();
		}
		public string GetSigningCertEnhancedKeyUsage()
		{
			return ((RfcConnection2)this.state.Component).GetSigningCertificate().GetEnhancedKeyUsage();
		}
		public void SetSigningCertEnhancedKeyUsage(string value)
		{
			try
			{
				((RfcConnection2)this.state.Component).GetSigningCertificate().SetEnhancedKeyUsage(value);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}
		public string GetSigningCertSshPublicKey()
		{
			return ((RfcConnection2)this.state.Component).GetSigningCertificate().GetSshPublicKey();
		}
		public string GetSigningCertSerialNumber()
		{
			return ((RfcConnection2)this.state.Component).GetSigningCertificate().GetSerialNumber();
		}
		public string GetSigningCertTextData()
		{
			return ((RfcConnection2)this.state.Component).GetSigningCertificate().GetTextData();
		}
		public bool SigningCertHasPrivateKey()
		{
			return ((RfcConnection2)this.state.Component).GetSigningCertificate().HasPrivateKey();
		}
		public string GetSigningCertKeyContainer()
		{
			return ((RfcConnection2)this.state.Component).GetSigningCertificate().GetKeyContainer();
		}
		public string GetSigningCertCharData()
		{
			return ((RfcConnection2)this.state.Component).GetSigningCertificate().GetCharData();
		}
		public string GetSigningCertKeyAlgorithm()
		{
			return ((RfcConnection2)this.state.Component).GetSigningCertificate().GetKeyAlgorithmName();
		}
		public void SetSigningCertKeyAlgorithm(string value)
		{
			try
			{
				((RfcConnection2)this.state.Component).GetSigningCertificate().SetKeyAlgorithm(value);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}
		public int GetSigningCertVersion()
		{
			return ((RfcConnection2)this.state.Component).GetSigningCertificate().GetVersion();
		}
		public string GetSigningCertFriendlyName()
		{
			return ((RfcConnection2)this.state.Component).GetSigningCertificate().GetFriendlyName();
		}
		public string GetSigningCertSubjectSummary()
		{
			return ((RfcConnection2)this.state.Component).GetSigningCertificate().GetSubjectSummary();
		}
		public byte[] GetSigningCertStoreBytes()
		{
			return ((RfcConnection2)this.state.Component).GetSigningCertificate().GetStoreBytes();
		}
		public void SetSigningCertStoreData(byte[] value)
		{
			try
			{
				((RfcConnection2)this.state.Component).GetSigningCertificate().SetStoreData(value != null ? (byte[])SinkBase.CloneObject<Array>(value, 760, '˵') : null);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}
		public void SetSigningCertStoreData(byte[] value, int offset, int length)
		{
			try
			{
				((RfcConnection2)this.state.Component).GetSigningCertificate().SetStoreData(EncodingHelper.SliceBytes(value, offset, length));
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}
		public void SetSigningCertStoreData(string value)
		{
			try
			{
				((RfcConnection2)this.state.Component).GetSigningCertificate().SetStoreData(EncodingHelper.EncodeDefault(value));
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}
		public string GetSigningCertStorePath()
		{
			return ((RfcConnection2)this.state.Component).GetSigningCertificate().GetDotNetLabelText();
		}
		public void SetSigningCertStorePath(string value)
		{
			try
			{
				((RfcConnection2)this.state.Component).GetSigningCertificate().SetStorePath(value);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}
		public int GetSigningCertStoreType()
		{
			return ((RfcConnection2)this.state.Component).GetSigningCertificate().GetStoreType();
		}
		public string GetStoreTypeName()
		{
			try
			{
				int value = this.GetSigningCertStoreType();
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
					throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", value, "' is invalid.", 913, 1009));
				}
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}
		public void SetStoreType(int value)
		{
			try
			{
				((RfcConnection2)this.state.Component).GetSigningCertificate().SetStoreType(value);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}
		public void SetSigningCertStoreTypeByName(string value)
		{
			try
			{
				if (value == null)
				{
					throw new ConnectionException("The Enum string value can't be null.");
				}
				string text = EnumParser.TrimText<string>(value, 649, 640);
				if (text != null)
				{
					switch (text)
					{
					case "USER":
						this.SetStoreType(0);
						return;
					case "MACHINE":
						this.SetStoreType(1);
						return;
					case "PFXFILE":
						this.SetStoreType(2);
						return;
					case "PFXBLOB":
						this.SetStoreType(3);
						return;
					case "JKSFILE":
						this.SetStoreType(4);
						return;
					case "JKSBLOB":
						this.SetStoreType(5);
						return;
					case "PEMKEY_FILE":
						this.SetStoreType(6);
						return;
					case "PEMKEY_BLOB":
						this.SetStoreType(7);
						return;
					case "PUBLIC_KEY_FILE":
						this.SetStoreType(8);
						return;
					case "PUBLIC_KEY_BLOB":
						this.SetStoreType(9);
						return;
					case "SSHPUBLIC_KEY_BLOB":
						this.SetStoreType(10);
						return;
					case "P7BFILE":
						this.SetStoreType(11);
						return;
					case "P7BBLOB":
						this.SetStoreType(12);
						return;
					case "SSHPUBLIC_KEY_FILE":
						this.SetStoreType(13);
						return;
					case "PPKFILE":
						this.SetStoreType(14);
						return;
					case "PPKBLOB":
						this.SetStoreType(15);
						return;
					case "XMLFILE":
						this.SetStoreType(16);
						return;
					case "XMLBLOB":
						this.SetStoreType(17);
						return;
					}
				}
				throw new ConnectionException(TransferPump.ReplaceText<string, string, string>("The Enum string value '", value, "' is invalid.", 'Ʃ', 'Ƣ'));
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}
		public string GetSigningCertSubject()
		{
			return ((RfcConnection2)this.state.Component).GetSigningCertificate().GetSubjectName();
		}
		public void SetSigningCertSubject(string value)
		{
			try
			{
				((RfcConnection2)this.state.Component).GetSigningCertificate().LoadBySubject(value);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}
		public string GetSigningCertSubjectAltNames()
		{
			return ((RfcConnection2)this.state.Component).GetSigningCertificate().GetSubjectAltNameText();
		}
		public string GetSigningCertThumbprint()
		{
			return ((RfcConnection2)this.state.Component).GetSigningCertificate().GetThumbprintText();
		}
		public string GetSigningCertIssuer()
		{
			return ((RfcConnection2)this.state.Component).GetSigningCertificate().GetIssuerText();
		}
		public string GetSigningCertKeyUsage()
		{
			return ((RfcConnection2)this.state.Component).GetSigningCertificate().GetKeyUsageText();
		}
		public void SetSigningCertKeyUsage(string value)
		{
			try
			{
				((RfcConnection2)this.state.Component).GetSigningCertificate().SetKeyUsageText(value);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}
		public int GetSigningCertKeyUsageFlags()
		{
			return ((RfcConnection2)this.state.Component).GetSigningCertificate().GetKeyUsageFlags();
		}
		public void SetSigningCertKeyUsageFlags(int value)
		{
			try
			{
				((RfcConnection2)this.state.Component).GetSigningCertificate().SetKeyUsageFlags(value);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}
		public string GetSigningCertPrivateKeyName()
		{
			return ((RfcConnection2)this.state.Component).GetSigningCertificate().GetPrivateKeyName();
		}
		public int GetPortCount()
		{
			return ((RfcConnection2)this.state.Component).GetCurrentTable();
		}
		public void SetExecutionMode(int value)
		{
			try
			{
				this.state.Component.SetTimeout(value);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}
		public int GetExecutionMode()
		{
			return this.state.Component.GetSigningCertificate2();
		}
		public string GetExecutionModeName()
		{
			try
			{
				int value = this.GetExecutionMode();
				switch (value)
				{
				case 0:
					return "ASYNC";
				case 1:
					return "SYNC";
				default:
					throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", value, "' is invalid.", 1008, 912));
				}
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}
		public void SetExecutionModeValue(int value)
		{
			try
			{
				this.state.Component.SetFieldPosition(value);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}
		public void SetExecutionModeByName(string value)
		{
			try
			{
				if (value == null)
				{
					throw new ConnectionException("The Enum string value can't be null.");
				}
				string text = EnumParser.TrimText<string>(value, 792, 785);
				if (text != null)
				{
					if (SendFileOpBase.AreEqual<string, string>(text, "ASYNC", 'Ɂ', 'ɼ'))
					{
						this.SetExecutionModeValue(0);
						return;
					}
					if (SendFileOpBase.AreEqual<string, string>(text, "SYNC", '͞', 'ͣ'))
					{
						this.SetExecutionModeValue(1);
						return;
					}
				}
				throw new ConnectionException(TransferPump.ReplaceText<string, string, string>("The Enum string value '", value, "' is invalid.", 'ο', 'δ'));
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}
		public int GetResultCode()
		{
			return this.state.Component.GetExportParams();
		}
		public int GetItemCount()
		{
			return Pop3Connection.CountItems<ArrayList>(this.state.Component.ExecuteUnsupportedSoap(), 159, 'Ó');
		}
		public string GetItemValue(int index)
		{
			return ((IFieldAccessor)ListItemGetter.GetItem<ArrayList>(this.state.Component.ExecuteUnsupportedSoap(), index, '̯', 798)).GetValue();
		}
		public void SetItemValue(int index, string value)
		{
			try
			{
				((IFieldAccessor)ListItemGetter.GetItem<ArrayList>(this.state.Component.ExecuteUnsupportedSoap(), index, 'Ê', 251)).SetValue(value);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}
		public string GetItemName(int index)
		{
			return ((IFieldAccessor)ListItemGetter.GetItem<ArrayList>(this.state.Component.ExecuteUnsupportedSoap(), index, 'ˑ', 736)).GetName();
		}
		public void SetItemName(int index, string value)
		{
			try
			{
				((IFieldAccessor)ListItemGetter.GetItem<ArrayList>(this.state.Component.ExecuteUnsupportedSoap(), index, '\u0013', 34)).SetName(value);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}
		public int GetItemLength(int index)
		{
			return ((IFieldAccessor)ListItemGetter.GetItem<ArrayList>(this.state.Component.ExecuteUnsupportedSoap(), index, 'Δ', 933)).GetLength();
		}
		public void SetItemLength(int index, int value)
		{
			try
			{
				((IFieldAccessor)ListItemGetter.GetItem<ArrayList>(this.state.Component.ExecuteUnsupportedSoap(), index, '2', 3)).SetLength(value);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}
		public string GetItemTypeName(int index)
		{
			return ((IFieldAccessor)ListItemGetter.GetItem<ArrayList>(this.state.Component.ExecuteUnsupportedSoap(), index, 'A', 112)).GetTypeName();
		}
		public void SetItemTypeName(int index, string value)
		{
			try
			{
				((IFieldAccessor)ListItemGetter.GetItem<ArrayList>(this.state.Component.ExecuteUnsupportedSoap(), index, 'Μ', 941)).SetTypeName(value);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}
		public int GetItemOffset(int index)
		{
			return ((IFieldAccessor)ListItemGetter.GetItem<ArrayList>(this.state.Component.ExecuteUnsupportedSoap(), index, '͠', 849)).GetOffset();
		}
		public void SetItemOffset(int index, int value)
		{
			try
			{
				((IFieldAccessor)ListItemGetter.GetItem<ArrayList>(this.state.Component.ExecuteUnsupportedSoap(), index, 'Τ', 917)).SetOffset(value);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}
		public string GetItemDescription(int index)
		{
			return ((IFieldAccessor)ListItemGetter.GetItem<ArrayList>(this.state.Component.ExecuteUnsupportedSoap(), index, 'Ç', 246)).GetDescription();
		}
		public void SetItemDescription(int index, string value)
		{
			try
			{
				((IFieldAccessor)ListItemGetter.GetItem<ArrayList>(this.state.Component.ExecuteUnsupportedSoap(), index, 'Ϣ', 979)).SetDescription(value);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}
		public string GetName()
		{
			return this.state.Component.GetCurrentName();
		}
		public void ValidateXPath(string value)
		{
			try
			{
				this.state.Component.ValidateXPath(value);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}
		public string GetNodeName()
		{
			return this.state.Component.GetNodeName();
		}
		public void RollbackTo(string value)
		{
			try
			{
				this.state.Component.AbortCall(value);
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
				this.state.Component.Disconnect();
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}
		public string Config(string name)
		{
			try
			{
				return this.state.Component.GetConfigValue(name);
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
				this.state.Component.WaitShort();
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}
		public void SetCommand(string value)
		{
			try
			{
				this.state.Component.SetFieldName(value);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}
		public void Cancel()
		{
			try
			{
				this.state.Component.GetImportParams();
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
				this.state.Component.FetchAttributes();
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}
		public void Release()
		{
			try
			{
				this.state.Component.ReadIdocStatus();
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}
		public void SetPair(string first, string second)
		{
			try
			{
				this.state.Component.ImportIdocSchema(first, second);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}
		public void RemoveItem(string value)
		{
			try
			{
				this.state.Component.LoadSchema(value);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}
		public void RemoveByKey(string value)
		{
			try
			{
				this.state.Component.ProcessLine(value);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}
		public void Clear()
		{
			try
			{
				this.state.Component.Abort();
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}
		public void Logon()
		{
			try
			{
				this.state.Component.Connect();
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
				this.state.Component.GenerateKeyParameters();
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
				this.state.Component.Reset();
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}
		public void Dispose2()
		{
			try
			{
				this.state.Component.Execute();
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}
		public void LoadStream(Stream stream)
		{
			try
			{
				this.state.Component.SetStream((StreamWrapper)stream);
			}
			catch (ConnectionException ex)
			{
				throw new ErrorCodeException2(ex);
			}
		}
		public virtual void OnReceivedText(string text)
		{
			if (this.state.Events != null)
			{
				this.state.Events.OnNotice(text);
			}
		}
		public virtual void OnReceivedMessage(string text)
		{
			if (this.state.Events != null)
			{
				this.state.Events.OnInfo(text);
			}
		}
		public virtual void OnReceivedIndexed(int code, string text)
		{
			if (this.state.Events != null)
			{
				this.state.Events.OnCode(code, text);
			}
		}
		public virtual void OnReceivedPair(string first, string second)
		{
			if (this.state.Events != null)
			{
				this.state.Events.OnPair(first, second);
			}
		}
		public virtual void OnReceivedBatch(byte[] data, string first, string second, string third, bool[] flags)
		{
			if (this.state.Events != null)
			{
				this.state.Events.OnBlob(data, first, second, third, flags);
			}
		}
		public virtual void OnReceivedNotice(string text)
		{
			if (this.state.Events != null)
			{
				this.state.Events.OnCancel(text);
			}
		}
		public virtual void OnReceivedEvent(string first, string second)
		{
			if (this.state.Events != null)
			{
				this.state.Events.OnEvent(first, second);
			}
		}
		public virtual void OnReceivedStatus(string text)
		{
			if (this.state.Events != null)
			{
				this.state.Events.OnEnd(text);
			}
		}

		// IConnectionBase2 reaches the events above in its own order: header, segment end,
		// error, field, certificate, TLS status, segment start, log.
		void IConnectionBase2.WriteHeader(string text) { OnReceivedText(text); }
		void IConnectionBase2.EndElement(string name) { OnReceivedMessage(name); }
		void IConnectionBase2.OnResult(int code, string description) { OnReceivedIndexed(code, description); }
		void IConnectionBase2.AddElement(string name, string value) { OnReceivedPair(name, value); }
		void IConnectionBase2.SendBuffer(byte[] data, string first, string second, string third, bool[] flags) { OnReceivedBatch(data, first, second, third, flags); }
		void IConnectionBase2.SetName(string text) { OnReceivedNotice(text); }
		void IConnectionBase2.BeginElement(string name, string value) { OnReceivedEvent(name, value); }
		void IConnectionBase2.WriteLog(string text) { OnReceivedStatus(text); }
		void IClientSession.J(byte[] certificate, string subject, string issuer, string status, bool[] accept)
		{
			OnReceivedBatch(certificate, subject, issuer, status, accept);
		}

		void IClientSession.uN(string message)
		{
			OnReceivedNotice(message);
		}
	}
}
