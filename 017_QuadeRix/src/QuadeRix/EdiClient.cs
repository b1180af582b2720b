using System;
using System.Collections;
using System.ComponentModel;
using System.Data;

using System.Reflection.Emit;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Web;
using System.Windows.Forms;
using System.Xml.Serialization;
using System.Xml.Schema;

using System.Drawing.Design;
using System.Management;

using MelmeTro;



#pragma warning disable 1591

namespace QuadeRix
{
	internal class EdiClient : ComponentBase, IClientSession, IDisposable
	{
	// Private fields.
		private IRouteEventSink eventsClassListener;
		private TimeValueFunction.TimeState m_Instance;

		public EdiClient() : this(null)
		{
		}

		public EdiClient(IRouteEventSink aCallback)
		{
			m_Instance = new TimeValueFunction.TimeState();
			m_Instance.Clock = (GisbSender)null;
			eventsClassListener = null;
			eventsClassListener = aCallback;
			try
			{
				m_Instance.Clock = new GisbSender(this, this);
				m_Instance.Clock.SetDataFrom("");
				m_Instance.Clock.SetDataTo("");
				m_Instance.Clock.SetEncryptionEnabled(false);
				m_Instance.Clock.SetVersion("1.6");
				m_Instance.Clock.SetResponseFileName("");
				m_Instance.Clock.SetSigningKey("");
				m_Instance.Clock.SetReceiptSecuritySelection("signed-receipt-protocol=optional, pgp-signature; signed-receipt-micalg=optional, sha1, md5");
				m_Instance.Clock.SetReceiptTo("");
				m_Instance.Clock.SetReceiptReportType("gisb-acknowledgement-receipt");
				m_Instance.Clock.SetSignatureEnabled(false);
				m_Instance.Clock.SetReceiptText("");
				m_Instance.Clock.SetTimeout(60);
				m_Instance.Clock.SetSubject("");
				m_Instance.Clock.SetAgentName("EDI Integrator Component - www.vendor.example");
			}
			catch (ConnectionException)
			{
			}
		}

		public void Dispose()
		{
			if (m_Instance.Clock != null)
			{
				m_Instance.Clock.Dispose();
				m_Instance.Clock = (GisbSender)null;
			}
		}

		public void SetEventSink(IRouteEventSink aCallback)
		{
			eventsClassListener = aCallback;
		}

		public void RemoveHeader(int aChargeIdx)
		{
			BusException.RemoveItemAt<ArrayList>(m_Instance.Clock.GetCookies(), aChargeIdx, '͛', '̝');
		}

		public void ClearHeaders()
		{
			ListClearer.ClearList<ArrayList>(m_Instance.Clock.GetCookies(), ' ', 's');
		}

		public void AddEmptyHeader()
		{
			SessionHandler.CollectState<ArrayList, object>(m_Instance.Clock.GetCookies(), new Cookie(), 400, 501);
		}

		public void AddHeader(string aCAAmount, string aCACode)
		{
			SessionHandler.CollectState<ArrayList, object>(m_Instance.Clock.GetCookies(), new Cookie(aCAAmount, aCACode), 935, 962);
		}

		public int GetHeaderCount()
		{
			int ret = 0;
			ret = Pop3Connection.CountItems<ArrayList>(m_Instance.Clock.GetCookies(), 44, '`');
			return ret;
		}

		public string GetHeaderName(int aChargeIdx)
		{
			string ret = null;
			ret = (string)((Cookie)ListItemGetter.GetItem<ArrayList>(m_Instance.Clock.GetCookies(), aChargeIdx, 'ƃ', 434)).GetDomain();
			return ret;
		}

		public string GetHeaderValue(int aChargeIdx)
		{
			string ret = null;
			ret = (((Cookie)ListItemGetter.GetItem<ArrayList>(m_Instance.Clock.GetCookies(), aChargeIdx, 'ü', 205)).GetExpires()) as string;
			return ret;
		}

		public string GetHeaderRawValue(int aChargeIdx)
		{
			string ret = null;
			ret = ((Cookie)ListItemGetter.GetItem<ArrayList>(m_Instance.Clock.GetCookies(), aChargeIdx, 'Ī', 283)).GetName() as string;
			return ret;
		}

		public void SetHeaderValue(int aChargeIdx, string value)
		{
			try
			{
				((Cookie)ListItemGetter.GetItem<ArrayList>(m_Instance.Clock.GetCookies(), aChargeIdx, 'i', 88)).SetName(value);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public string GetHeaderType(int aChargeIdx)
		{
			string ret = null;
			ret = (((Cookie)ListItemGetter.GetItem<ArrayList>(m_Instance.Clock.GetCookies(), aChargeIdx, '͆', 887)).GetFrameworkLabel()) as string;
			return ret;
		}

		public bool IsHeaderRequired(int aChargeIdx)
		{
			bool ret = false;
			ret = ((Cookie)ListItemGetter.GetItem<ArrayList>(m_Instance.Clock.GetCookies(), aChargeIdx, ' ', 17)).GetSecure();
			return ret;
		}

		public string GetHeaderDescription(int aChargeIdx)
		{
			string ret = null;
			ret = (((Cookie)ListItemGetter.GetItem<ArrayList>(m_Instance.Clock.GetCookies(), aChargeIdx, 'Y', 104)).GetValue()) as string;
			return ret;
		}

		public void SetHeaderDescription(int aChargeIdx, string value)
		{
			try
			{
				((Cookie)ListItemGetter.GetItem<ArrayList>(m_Instance.Clock.GetCookies(), aChargeIdx, '}', 76)).SetValue(value);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public void RemovePart(int aChargeIdx)
		{
			BusException.RemoveItemAt<ArrayList>(m_Instance.Clock.GetHeaderList(), aChargeIdx, 'ˋ', 'ʍ');
		}

		public void ClearParts()
		{
			ListClearer.ClearList<ArrayList>(m_Instance.Clock.GetHeaderList(), 'ƒ', 'ǁ');
		}

		public void AddEmptyPart()
		{
			SessionHandler.CollectState<ArrayList, object>(m_Instance.Clock.GetHeaderList(), new DataValue(), 899, 998);
		}

		public void AddPart(string aCAAmount, string aCACode)
		{
			SessionHandler.CollectState<ArrayList, object>(m_Instance.Clock.GetHeaderList(), new DataValue(aCAAmount, aCACode), 294, 323);
		}

		public int GetPartCount()
		{
			int ret = 0;
			ret = Pop3Connection.CountItems<ArrayList>(m_Instance.Clock.GetHeaderList(), 1005, 'Ρ');
			return ret;
		}

		public string GetPartName(int aChargeIdx)
		{
			string ret = null;
			ret = (((DataValue)ListItemGetter.GetItem<ArrayList>(m_Instance.Clock.GetHeaderList(), aChargeIdx, 'ş', 366)).GetLookupText()) as string;
			return ret;
		}

		public void SetPartName(int aChargeIdx, string value)
		{
			try
			{
				((DataValue)ListItemGetter.GetItem<ArrayList>(m_Instance.Clock.GetHeaderList(), aChargeIdx, 'ș', 552)).SetValue(value);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public string GetPartValue(int aChargeIdx)
		{
			string ret = null;
			ret = (((DataValue)ListItemGetter.GetItem<ArrayList>(m_Instance.Clock.GetHeaderList(), aChargeIdx, '\u0094', 165)).GetDotNetLabelText()) as string;
			return ret;
		}

		public void SetPartValue(int aChargeIdx, string value)
		{
			try
			{
				((DataValue)ListItemGetter.GetItem<ArrayList>(m_Instance.Clock.GetHeaderList(), aChargeIdx, 'Ĭ', 285)).SetStoredValue(value);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public string GetIdentity()
		{
			string ret = null;
			ret = (m_Instance.Clock.GetDataFrom()) as string;
			return ret;
		}

		public void SetIdentity(string newValue)
		{
			try
			{
				m_Instance.Clock.SetDataFrom(newValue);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public string GetCharset()
		{
			string ret = null;
			ret = (m_Instance.Clock.GetDataTo()) as string;
			return ret;
		}

		public void SetHost(string newValue)
		{
			try
			{
				m_Instance.Clock.SetDataTo(newValue);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public bool IsSecure()
		{
			bool ret = false;
			ret = m_Instance.Clock.IsEncryptionEnabled();
			return ret;
		}

		public void SetSecure(bool newValue)
		{
			try
			{
				m_Instance.Clock.SetEncryptionEnabled(newValue);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public void ResetSession()
		{
			try
			{
				m_Instance.Clock.SetFirewall(new FirewallSettings());
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public bool GetProxyEnabled()
		{
			bool ret = false;
			ret = m_Instance.Clock.GetFirewall().GetFrameworkLabel();
			return ret;
		}

		public void SetProxyEnabled(bool newValue)
		{
			try
			{
				m_Instance.Clock.GetFirewall().SetAutoDetect(newValue);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public int GetProxyType()
		{
			int ret = 0;
			ret = m_Instance.Clock.GetFirewall().GetFirewallType();
			return ret;
		}

		public string GetProxyTypeName()
		{
			string ret = null;
			try
			{
				int code = GetProxyType();
				switch (code)
				{
				case 0:
					{
						ret = "NONE";
						break;
					}
				case 1:
					{
						ret = "TUNNEL";
						break;
					}
				case 2:
					{
						ret = "SOCKS4";
						break;
					}
				case 3:
					{
						ret = "SOCKS5";
						break;
					}
				default:
					{
						throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", code, "' is invalid.", 455, 423));
					}
				}
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
			return ret;
		}

		public void SetProxyType(int newValue)
		{
			try
			{
				m_Instance.Clock.GetFirewall().SetFirewallType(newValue);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public void SetProxyTypeName(string newValue)
		{
			try
			{
				if (newValue == null)
				{
					throw new ConnectionException("The Enum string value can't be null.");
				}

				string enumValue = EnumParser.TrimText<string>(newValue, 636, 629);

				if (enumValue == "NONE")
				{
					this.SetProxyType(0);
					return;
				}

				if (enumValue == "TUNNEL")
				{
					this.SetProxyType(1);
					return;
				}

				if (enumValue == "SOCKS4")
				{
					this.SetProxyType(2);
					return;
				}

				if (enumValue == "SOCKS5")
				{
					this.SetProxyType(3);
					return;
				}

				throw new ConnectionException("The Enum string value '" + newValue + "' is invalid.");
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public string GetProxyServer()
		{
			string ret = null;
			ret = (m_Instance.Clock.GetFirewall().GetHost()) as string;
			return ret;
		}

		public void SetProxyServer(string newValue)
		{
			try
			{
				m_Instance.Clock.GetFirewall().SetHost(newValue);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public string GetProxyUser()
		{
			string ret = null;
			ret = (m_Instance.Clock.GetFirewall().GetPassword()) as string;
			return ret;
		}

		public void SetProxyUser(string newValue)
		{
			try
			{
				m_Instance.Clock.GetFirewall().SetPassword(newValue);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public int GetProxyPort()
		{
			int ret = 0;
			ret = m_Instance.Clock.GetFirewall().GetPort();
			return ret;
		}

		public void SetProxyPort(int newValue)
		{
			try
			{
				m_Instance.Clock.GetFirewall().SetPort(newValue);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public string GetProxyPassword()
		{
			string ret = null;
			ret = (m_Instance.Clock.GetFirewall().GetUser()) as string;
			return ret;
		}

		public void SetProxyPassword(string newValue)
		{
			try
			{
				m_Instance.Clock.GetFirewall().SetUser(newValue);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public void AddEmptyBody()
		{
			try
			{
				m_Instance.Clock.SetDocument(new EdiSession());
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public void AddBinaryBody(byte[] aRequestBody, string aSendFile)
		{
			try
			{
				m_Instance.Clock.SetDocument(new EdiSession(aRequestBody != null ? (byte[]) SinkBase.CloneObject<Array>(aRequestBody, 473, 'ǔ') : null, aSendFile));
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public void AddTextBody(string aRequestBody, string aSendFile)
		{
			try
			{
				m_Instance.Clock.SetDocument(new EdiSession(aRequestBody, aSendFile));
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public byte[] GetBodyBytes()
		{
			byte[] ret = null;
			ret = (m_Instance.Clock.GetDocument().GetData()) as byte[];
			return ret;
		}

		public void SetBodyBytes(byte[] newValue)
		{
			try
			{
				m_Instance.Clock.GetDocument().SetData(newValue != null ? (byte[]) SinkBase.CloneObject<Array>(newValue, 537, 'Ȕ') : null);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public void SetBodySegment(byte[] newBytes, int idx, int cnt)
		{
			try
			{
				m_Instance.Clock.GetDocument().SetData(EncodingHelper.SliceBytes(newBytes, idx, cnt));
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public void SetBodyText(string newValue)
		{
			try
			{
				m_Instance.Clock.GetDocument().SetData(EncodingHelper.EncodeDefault(newValue));
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public string GetBodyFileName()
		{
			string ret = null;
			ret = (m_Instance.Clock.GetDocument().GetFrameworkLabel()) as string;
			return ret;
		}

		public void SetBodyFileName(string newValue)
		{
			try
			{
				m_Instance.Clock.GetDocument().ParseMimeType(newValue);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public string GetBodyCharset()
		{
			string ret = null;
			ret = (m_Instance.Clock.GetDocument().GetDotNetLabelText()) as string;
			return ret;
		}

		public void SetBodyCharset(string newValue)
		{
			try
			{
				m_Instance.Clock.GetDocument().SetName(newValue);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public Stream GetBodyStream()
		{
			Stream ret = null;
			ret = (Stream)(m_Instance.Clock.GetDocument().GetDocument());
			return ret;
		}

		public void SetBodyStream(Stream newValue)
		{
			try
			{
				m_Instance.Clock.GetDocument().SetDocument((StreamWrapper)newValue);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public string GetBodyMimeType()
		{
			string ret = null;
			ret = (m_Instance.Clock.GetDocument().GetLookupText()) as string;
			return ret;
		}

		public void SetBodyMimeType(string newValue)
		{
			try
			{
				m_Instance.Clock.GetDocument().SetFileName(newValue);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public Stream GetBodyFileStream()
		{
			Stream ret = null;
			ret = (Stream)(m_Instance.Clock.GetDocument().GetOsMajorVersion());
			return ret;
		}

		public void SetBodyFileStream(Stream newValue)
		{
			try
			{
				m_Instance.Clock.GetDocument().SetAttachment((StreamWrapper)newValue);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public string GetProtocolVersion()
		{
			string ret = null;
			ret = (m_Instance.Clock.GetVersion()) as string;
			return ret;
		}

		public void SetProtocolVersion(string newValue)
		{
			try
			{
				m_Instance.Clock.SetVersion(newValue);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public string GetDomain()
		{
			string ret = null;
			ret = (m_Instance.Clock.GetLocalHost()) as string;
			return ret;
		}

		public void SetDomain(string newValue)
		{
			try
			{
				m_Instance.Clock.SetLocalHost(newValue);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public string GetUsername()
		{
			string ret = null;
			ret = (m_Instance.Clock.GetResponseFileName()) as string;
			return ret;
		}

		public void SetUsername(string newValue)
		{
			try
			{
				m_Instance.Clock.SetResponseFileName(newValue);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public string GetPassword()
		{
			string ret = null;
			ret = (m_Instance.Clock.GetLogText()) as string;
			return ret;
		}

		public string GetHost()
		{
			string ret = null;
			ret = (m_Instance.Clock.GetPayload()) as string;
			return ret;
		}

		public void SetPassword(string newValue)
		{
			try
			{
				m_Instance.Clock.SetSigningKey(newValue);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public void AddEmptyRoutingEntry()
		{
			try
			{
				m_Instance.Clock.SetProxy(new ProxySettings2());
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public void AddRoutingEntry(string aServer, int aPort)
		{
			try
			{
				m_Instance.Clock.SetProxy(new ProxySettings2(aServer, aPort));
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public void AddRoutingEntryDetailed(string aServer, int aPort, string aUser, string aPassword)
		{
			try
			{
				m_Instance.Clock.SetProxy(new ProxySettings2(aServer, aPort, aUser, aPassword));
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public int GetAuthSchemeCode()
		{
			int ret = 0;
			ret = m_Instance.Clock.GetProxy().GetFrameworkLabel();
			return ret;
		}

		public string GetAuthScheme()
		{
			string ret = null;
			try
			{
				int code = GetAuthSchemeCode();
				switch (code)
				{
				case 0:
					{
						ret = "BASIC";
						break;
					}
				case 1:
					{
						ret = "DIGEST";
						break;
					}
				case 2:
					{
						ret = "PROPRIETARY";
						break;
					}
				case 3:
					{
						ret = "NONE";
						break;
					}
				case 4:
					{
						ret = "NTLM";
						break;
					}
				case 5:
					{
						ret = "NEGOTIATE";
						break;
					}
				default:
					{
						throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", code, "' is invalid.", 960, 928));
					}
				}
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
			return ret;
		}

		public void SetAuthSchemeCode(int newValue)
		{
			try
			{
				m_Instance.Clock.GetProxy().SetStatus(newValue);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public void SetAuthScheme(string newValue)
		{
			try
			{
				if (newValue == null)
				{
					throw new ConnectionException("The Enum string value can't be null.");
				}

				string enumValue = EnumParser.TrimText<string>(newValue, 665, 656);

				if (enumValue == "BASIC")
				{
					this.SetAuthSchemeCode(0);
					return;
				}

				if (enumValue == "DIGEST")
				{
					this.SetAuthSchemeCode(1);
					return;
				}

				if (enumValue == "PROPRIETARY")
				{
					this.SetAuthSchemeCode(2);
					return;
				}

				if (enumValue == "NONE")
				{
					this.SetAuthSchemeCode(3);
					return;
				}

				if (enumValue == "NTLM")
				{
					this.SetAuthSchemeCode(4);
					return;
				}

				if (enumValue == "NEGOTIATE")
				{
					this.SetAuthSchemeCode(5);
					return;
				}

				throw new ConnectionException("The Enum string value '" + newValue + "' is invalid.");
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public bool GetAuthenticate()
		{
			bool ret = false;
			ret = m_Instance.Clock.GetProxy().IsEnabled();
			return ret;
		}

		public void SetAuthenticate(bool newValue)
		{
			try
			{
				m_Instance.Clock.GetProxy().SetEnabled(newValue);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public string GetAuthRealm()
		{
			string ret = null;
			ret = (m_Instance.Clock.GetProxy().GetPassword()) as string;
			return ret;
		}

		public void SetAuthRealm(string newValue)
		{
			try
			{
				m_Instance.Clock.GetProxy().SetPassword(newValue);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public int GetAuthRetryCount()
		{
			int ret = 0;
			ret = m_Instance.Clock.GetProxy().GetPort();
			return ret;
		}

		public void SetAuthRetryCount(int newValue)
		{
			try
			{
				m_Instance.Clock.GetProxy().SetPort(newValue);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public string GetAuthUsername()
		{
			string ret = null;
			ret = (m_Instance.Clock.GetProxy().GetServerUrl()) as string;
			return ret;
		}

		public void SetAuthUsername(string newValue)
		{
			try
			{
				m_Instance.Clock.GetProxy().SetServerUrl(newValue);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public int GetAuthModeCode()
		{
			int ret = 0;
			ret = m_Instance.Clock.GetProxy().GetMode();
			return ret;
		}

		public string GetAuthMode()
		{
			string ret = null;
			try
			{
				int code = GetAuthModeCode();
				switch (code)
				{
				case 0:
					{
						ret = "AUTOMATIC";
						break;
					}
				case 1:
					{
						ret = "ALWAYS";
						break;
					}
				case 2:
					{
						ret = "NEVER";
						break;
					}
				case 3:
					{
						ret = "TUNNEL";
						break;
					}
				default:
					{
						throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", code, "' is invalid.", 493, 397));
					}
				}
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
			return ret;
		}

		public void SetAuthModeCode(int newValue)
		{
			try
			{
				m_Instance.Clock.GetProxy().SetMode(newValue);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public void SetAuthMode(string newValue)
		{
			try
			{
				if (newValue == null)
				{
					throw new ConnectionException("The Enum string value can't be null.");
				}

				string enumValue = EnumParser.TrimText<string>(newValue, 600, 593);

				if (enumValue == "AUTOMATIC")
				{
					this.SetAuthModeCode(0);
					return;
				}

				if (enumValue == "ALWAYS")
				{
					this.SetAuthModeCode(1);
					return;
				}

				if (enumValue == "NEVER")
				{
					this.SetAuthModeCode(2);
					return;
				}

				if (enumValue == "TUNNEL")
				{
					this.SetAuthModeCode(3);
					return;
				}

				throw new ConnectionException("The Enum string value '" + newValue + "' is invalid.");
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public string GetAuthPassword()
		{
			string ret = null;
			ret = (m_Instance.Clock.GetProxy().GetUserName()) as string;
			return ret;
		}

		public void SetAuthPassword(string newValue)
		{
			try
			{
				m_Instance.Clock.GetProxy().SetUserName(newValue);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public string GetLabel()
		{
			string ret = null;
			ret = (m_Instance.Clock.GetReceiptSecuritySelection()) as string;
			return ret;
		}

		public void SetReceiptOptions(string newValue)
		{
			try
			{
				m_Instance.Clock.SetReceiptSecuritySelection(newValue);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public string GetReceiptOptions()
		{
			string ret = null;
			ret = (m_Instance.Clock.GetSignatureContentType()) as string;
			return ret;
		}

		public string GetReceiptType()
		{
			string ret = null;
			ret = (m_Instance.Clock.GetReceiptTo()) as string;
			return ret;
		}

		public void SetLabel(string newValue)
		{
			try
			{
				m_Instance.Clock.SetReceiptTo(newValue);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public string GetReceiptAlgorithm()
		{
			string ret = null;
			ret = (m_Instance.Clock.GetReceiptReportType()) as string;
			return ret;
		}

		public void SetReceiptType(string newValue)
		{
			try
			{
				m_Instance.Clock.SetReceiptReportType(newValue);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public string GetMessageId()
		{
			string ret = null;
			ret = (m_Instance.Clock.GetReceiptPayload()) as string;
			return ret;
		}

		public string GetSignatureAlgorithm()
		{
			string ret = null;
			ret = (m_Instance.Clock.GetRequestStatus()) as string;
			return ret;
		}

		public byte[] GetSignatureBytes()
		{
			byte[] ret = null;
			ret = (m_Instance.Clock.GetReceiptBytes()) as byte[];
			return ret;
		}

		public bool GetCompressed()
		{
			bool ret = false;
			ret = m_Instance.Clock.GetSignatureEnabled();
			return ret;
		}

		public void SetCompressed(bool newValue)
		{
			try
			{
				m_Instance.Clock.SetSignatureEnabled(newValue);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public void AddEmptyAttachment()
		{
			try
			{
				m_Instance.Clock.SetSigningCert(new CertificateRecord());
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public void AddAttachment(string aFileName)
		{
			try
			{
				m_Instance.Clock.SetSigningCert(new CertificateRecord(aFileName));
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public void AddAttachmentBytes(byte[] aContents)
		{
			try
			{
				m_Instance.Clock.SetSigningCert(new CertificateRecord(aContents != null ? (byte[]) SinkBase.CloneObject<Array>(aContents, 59, '6') : null));
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public void AddAttachmentDetailed(int aOperation, string aFileName, string aBatchName, string aDescription)
		{
			try
			{
				m_Instance.Clock.SetSigningCert(new CertificateRecord(aOperation, aFileName, aBatchName, aDescription));
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public void AddAttachmentWithData(int aOperation, string aFileName, string aBatchName, byte[] aBatchContents)
		{
			try
			{
				m_Instance.Clock.SetSigningCert(new CertificateRecord(aOperation, aFileName, aBatchName, aBatchContents != null ? (byte[]) SinkBase.CloneObject<Array>(aBatchContents, 293, 'Ĩ') : null));
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public void AddAttachmentWithBytes(int aOperation, byte[] aFileContents, string aBatchName, string aDescription)
		{
			try
			{
				m_Instance.Clock.SetSigningCert(new CertificateRecord(aOperation, aFileContents != null ? (byte[]) SinkBase.CloneObject<Array>(aFileContents, 875, 'ͦ') : null, aBatchName, aDescription));
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public void AddAttachmentFull(int aOperation, byte[] aFileContents, string aBatchName, byte[] aBatchContents)
		{
			try
			{
				m_Instance.Clock.SetSigningCert(new CertificateRecord(aOperation, aFileContents != null ? (byte[]) SinkBase.CloneObject<Array>(aFileContents, 301, 'Ġ') : null, aBatchName, aBatchContents != null ? (byte[]) SinkBase.CloneObject<Array>(aBatchContents, 454, 'ǋ') : null));
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public string GetSigningCertSubject()
		{
			string ret = null;
			ret = m_Instance.Clock.GetSigningCert().GetValidFromText() as string;
			return ret;
		}

		public byte[] GetSigningCertBytes()
		{
			byte[] ret = null;
			ret = (m_Instance.Clock.GetSigningCert().GetExportData()) as byte[];
			return ret;
		}

		public void SetSigningCertBytes(byte[] newValue)
		{
			try
			{
				m_Instance.Clock.GetSigningCert().LoadFromData(newValue != null ? (byte[]) SinkBase.CloneObject<Array>(newValue, 27, '\u0016') : null);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public void SetSigningCertSegment(byte[] newBytes, int idx, int cnt)
		{
			try
			{
				m_Instance.Clock.GetSigningCert().LoadFromData(EncodingHelper.SliceBytes(newBytes, idx, cnt));
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public void SetSigningCertBytesText(string newValue)
		{
			try
			{
				m_Instance.Clock.GetSigningCert().LoadFromData(EncodingHelper.EncodeDefault(newValue));
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public string GetSigningCertThumbprint()
		{
			string ret = null;
			ret = (m_Instance.Clock.GetSigningCert().GetValidToText()) as string;
			return ret;
		}

		public string GetSigningCertIssuer()
		{
			string ret = null;
			ret = m_Instance.Clock.GetSigningCert().GetEnhancedKeyUsage() as string;
			return ret;
		}

		public void SetSigningCertIssuer(string newValue)
		{
			try
			{
				m_Instance.Clock.GetSigningCert().SetEnhancedKeyUsage(newValue);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public string GetSigningCertOwner()
		{
			string ret = null;
			ret = (m_Instance.Clock.GetSigningCert().GetSshPublicKey()) as string;
			return ret;
		}

		public string GetSigningCertStore()
		{
			string ret = null;
			ret = (m_Instance.Clock.GetSigningCert().GetSerialNumber()) as string;
			return ret;
		}

		public string GetSigningCertPath()
		{
			string ret = null;
			ret = (m_Instance.Clock.GetSigningCert().GetTextData()) as string;
			return ret;
		}

		public bool IsSigningCertLoaded()
		{
			bool ret = false;
			ret = m_Instance.Clock.GetSigningCert().HasPrivateKey();
			return ret;
		}

		public string GetSigningCertContainer()
		{
			string ret = null;
			ret = (m_Instance.Clock.GetSigningCert().GetKeyContainer()) as string;
			return ret;
		}

		public string GetSigningCertStoreName()
		{
			string ret = null;
			ret = (m_Instance.Clock.GetSigningCert().GetCharData()) as string;
			return ret;
		}

		public string GetSigningCertData()
		{
			string ret = null;
			ret = (m_Instance.Clock.GetSigningCert().GetKeyAlgorithmName()) as string;
			return ret;
		}

		public void SetSigningCertPath(string newValue)
		{
			try
			{
				m_Instance.Clock.GetSigningCert().SetKeyAlgorithm(newValue);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public int GetSigningCertKeyCount()
		{
			int ret = 0;
			ret = m_Instance.Clock.GetSigningCert().GetVersion();
			return ret;
		}

		public string GetSigningCertHash()
		{
			string ret = null;
			ret = (m_Instance.Clock.GetSigningCert().GetFriendlyName()) as string;
			return ret;
		}

		public string GetSigningCertSerial()
		{
			string ret = null;
			ret = (m_Instance.Clock.GetSigningCert().GetSubjectSummary()) as string;
			return ret;
		}

		public byte[] GetSigningCertRawBytes()
		{
			byte[] ret = null;
			ret = (m_Instance.Clock.GetSigningCert().GetStoreBytes()) as byte[];
			return ret;
		}

		public void SetSigningCertRawBytes(byte[] newValue)
		{
			try
			{
				m_Instance.Clock.GetSigningCert().SetStoreData(newValue != null ? (byte[]) SinkBase.CloneObject<Array>(newValue, 387, 'Ǝ') : null);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public void SetSigningCertRawSegment(byte[] newBytes, int idx, int cnt)
		{
			try
			{
				m_Instance.Clock.GetSigningCert().SetStoreData(EncodingHelper.SliceBytes(newBytes, idx, cnt));
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public void SetSigningCertText(string newValue)
		{
			try
			{
				m_Instance.Clock.GetSigningCert().SetStoreData(EncodingHelper.EncodeDefault(newValue));
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public string GetSigningCertCommonName()
		{
			string ret = null;
			ret = (m_Instance.Clock.GetSigningCert().GetDotNetLabelText()) as string;
			return ret;
		}

		public void SetSigningCertOwner(string newValue)
		{
			try
			{
				m_Instance.Clock.GetSigningCert().SetStorePath(newValue);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public int GetSigningCertStoreCode()
		{
			int ret = 0;
			ret = m_Instance.Clock.GetSigningCert().GetStoreType();
			return ret;
		}

		public string GetSigningCertStoreType()
		{
			string ret = null;
			try
			{
				int code = GetSigningCertStoreCode();
				switch (code)
				{
				case 0:
					{
						ret = "USER";
						break;
					}
				case 1:
					{
						ret = "MACHINE";
						break;
					}
				case 2:
					{
						ret = "PFXFILE";
						break;
					}
				case 3:
					{
						ret = "PFXBLOB";
						break;
					}
				case 4:
					{
						ret = "JKSFILE";
						break;
					}
				case 5:
					{
						ret = "JKSBLOB";
						break;
					}
				case 6:
					{
						ret = "PEMKEY_FILE";
						break;
					}
				case 7:
					{
						ret = "PEMKEY_BLOB";
						break;
					}
				case 8:
					{
						ret = "PUBLIC_KEY_FILE";
						break;
					}
				case 9:
					{
						ret = "PUBLIC_KEY_BLOB";
						break;
					}
				case 10:
					{
						ret = "SSHPUBLIC_KEY_BLOB";
						break;
					}
				case 11:
					{
						ret = "P7BFILE";
						break;
					}
				case 12:
					{
						ret = "P7BBLOB";
						break;
					}
				case 13:
					{
						ret = "SSHPUBLIC_KEY_FILE";
						break;
					}
				case 14:
					{
						ret = "PPKFILE";
						break;
					}
				case 15:
					{
						ret = "PPKBLOB";
						break;
					}
				case 16:
					{
						ret = "XMLFILE";
						break;
					}
				case 17:
					{
						ret = "XMLBLOB";
						break;
					}
				default:
					{
						throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", code, "' is invalid.", 221, 189));
					}
				}
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
			return ret;
		}

		public void SetSigningCertStoreCode(int newValue)
		{
			try
			{
				m_Instance.Clock.GetSigningCert().SetStoreType(newValue);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public void SetSigningCertStoreType(string newValue)
		{
			try
			{
				if (newValue == null)
				{
					throw new ConnectionException("The Enum string value can't be null.");
				}

				string enumValue = EnumParser.TrimText<string>(newValue, 631, 638);

				if (enumValue == "USER")
				{
					this.SetSigningCertStoreCode(0);
					return;
				}

				if (enumValue == "MACHINE")
				{
					this.SetSigningCertStoreCode(1);
					return;
				}

				if (enumValue == "PFXFILE")
				{
					this.SetSigningCertStoreCode(2);
					return;
				}

				if (enumValue == "PFXBLOB")
				{
					this.SetSigningCertStoreCode(3);
					return;
				}

				if (enumValue == "JKSFILE")
				{
					this.SetSigningCertStoreCode(4);
					return;
				}

				if (enumValue == "JKSBLOB")
				{
					this.SetSigningCertStoreCode(5);
					return;
				}

				if (enumValue == "PEMKEY_FILE")
				{
					this.SetSigningCertStoreCode(6);
					return;
				}

				if (enumValue == "PEMKEY_BLOB")
				{
					this.SetSigningCertStoreCode(7);
					return;
				}

				if (enumValue == "PUBLIC_KEY_FILE")
				{
					this.SetSigningCertStoreCode(8);
					return;
				}

				if (enumValue == "PUBLIC_KEY_BLOB")
				{
					this.SetSigningCertStoreCode(9);
					return;
				}

				if (enumValue == "SSHPUBLIC_KEY_BLOB")
				{
					this.SetSigningCertStoreCode(10);
					return;
				}

				if (enumValue == "P7BFILE")
				{
					this.SetSigningCertStoreCode(11);
					return;
				}

				if (enumValue == "P7BBLOB")
				{
					this.SetSigningCertStoreCode(12);
					return;
				}

				if (enumValue == "SSHPUBLIC_KEY_FILE")
				{
					this.SetSigningCertStoreCode(13);
					return;
				}

				if (enumValue == "PPKFILE")
				{
					this.SetSigningCertStoreCode(14);
					return;
				}

				if (enumValue == "PPKBLOB")
				{
					this.SetSigningCertStoreCode(15);
					return;
				}

				if (enumValue == "XMLFILE")
				{
					this.SetSigningCertStoreCode(16);
					return;
				}

				if (enumValue == "XMLBLOB")
				{
					this.SetSigningCertStoreCode(17);
					return;
				}

				throw new ConnectionException("The Enum string value '" + newValue + "' is invalid.");
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public string GetSigningCertFile()
		{
			string ret = null;
			ret = (m_Instance.Clock.GetSigningCert().GetSubjectName()) as string;
			return ret;
		}

		public void SetSigningCertFile(string newValue)
		{
			try
			{
				m_Instance.Clock.GetSigningCert().LoadBySubject(newValue);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public string GetSigningCertFileName()
		{
			string ret = null;
			ret = (m_Instance.Clock.GetSigningCert().GetSubjectAltNameText()) as string;
			return ret;
		}

		public string GetSigningCertDigest()
		{
			string ret = null;
			ret = (m_Instance.Clock.GetSigningCert().GetThumbprintText()) as string;
			return ret;
		}

		public string GetSigningCertSubjectName()
		{
			string ret = null;
			ret = (m_Instance.Clock.GetSigningCert().GetIssuerText()) as string;
			return ret;
		}

		public string GetSigningCertHashAlgorithm()
		{
			string ret = null;
			ret = (m_Instance.Clock.GetSigningCert().GetKeyUsageText()) as string;
			return ret;
		}

		public void SetSigningCertHashAlgorithm(string newValue)
		{
			try
			{
				m_Instance.Clock.GetSigningCert().SetKeyUsageText(newValue);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public int GetSigningCertKeySize()
		{
			int ret = 0;
			ret = m_Instance.Clock.GetSigningCert().GetKeyUsageFlags();
			return ret;
		}

		public void SetSigningCertKeySize(int newValue)
		{
			try
			{
				m_Instance.Clock.GetSigningCert().SetKeyUsageFlags(newValue);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public string GetSigningCertPrivateKey()
		{
			string ret = null;
			ret = (m_Instance.Clock.GetSigningCert().GetPrivateKeyName()) as string;
			return ret;
		}

		public void AddEmptyCertificate()
		{
			try
			{
				m_Instance.Clock.SetEncryptionCert(new CertificateRecord());
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public void AddCertificate(string aFileName)
		{
			try
			{
				m_Instance.Clock.SetEncryptionCert(new CertificateRecord(aFileName));
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public void AddCertificateBytes(byte[] aContents)
		{
			try
			{
				m_Instance.Clock.SetEncryptionCert(new CertificateRecord(aContents != null ? (byte[]) SinkBase.CloneObject<Array>(aContents, 533, 'Ș') : null));
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public void AddCertificateDetailed(int aOperation, string aFileName, string aBatchName, string aDescription)
		{
			try
			{
				m_Instance.Clock.SetEncryptionCert(new CertificateRecord(aOperation, aFileName, aBatchName, aDescription));
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public void AddCertificateWithData(int aOperation, string aFileName, string aBatchName, byte[] aBatchContents)
		{
			try
			{
				m_Instance.Clock.SetEncryptionCert(new CertificateRecord(aOperation, aFileName, aBatchName, aBatchContents != null ? (byte[]) SinkBase.CloneObject<Array>(aBatchContents, 638, 'ɳ') : null));
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public void AddCertificateWithBytes(int aOperation, byte[] aFileContents, string aBatchName, string aDescription)
		{
			try
			{
				m_Instance.Clock.SetEncryptionCert(new CertificateRecord(aOperation, aFileContents != null ? (byte[]) SinkBase.CloneObject<Array>(aFileContents, 321, 'Ō') : null, aBatchName, aDescription));
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public void AddCertificateFull(int aOperation, byte[] aFileContents, string aBatchName, byte[] aBatchContents)
		{
			try
			{
				m_Instance.Clock.SetEncryptionCert(new CertificateRecord(aOperation, aFileContents != null ? (byte[]) SinkBase.CloneObject<Array>(aFileContents, 164, '©') : null, aBatchName, aBatchContents != null ? (byte[]) SinkBase.CloneObject<Array>(aBatchContents, 657, 'ʜ') : null));
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public string GetEncryptionCertSubject()
		{
			string ret = null;
			ret = m_Instance.Clock.GetEncryptionCert().GetValidFromText() as string;
			return ret;
		}

		public byte[] GetEncryptionCertBytes()
		{
			byte[] ret = null;
			ret = (m_Instance.Clock.GetEncryptionCert().GetExportData()) as byte[];
			return ret;
		}

		public void SetEncryptionCertBytes(byte[] newValue)
		{
			try
			{
				m_Instance.Clock.GetEncryptionCert().LoadFromData(newValue != null ? (byte[]) SinkBase.CloneObject<Array>(newValue, 489, 'Ǥ') : null);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public void SetEncryptionCertSegment(byte[] newBytes, int idx, int cnt)
		{
			try
			{
				m_Instance.Clock.GetEncryptionCert().LoadFromData(EncodingHelper.SliceBytes(newBytes, idx, cnt));
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public void SetEncryptionCertText(string newValue)
		{
			try
			{
				m_Instance.Clock.GetEncryptionCert().LoadFromData(EncodingHelper.EncodeDefault(newValue));
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public string GetEncryptionCertThumbprint()
		{
			string ret = null;
			ret = m_Instance.Clock.GetEncryptionCert().GetValidToText() as string;
			return ret;
		}

		public string GetEncryptionCertIssuer()
		{
			string ret = null;
			ret = (m_Instance.Clock.GetEncryptionCert().GetEnhancedKeyUsage()) as string;
			return ret;
		}

		public void SetEncryptionCertIssuer(string newValue)
		{
			try
			{
				m_Instance.Clock.GetEncryptionCert().SetEnhancedKeyUsage(newValue);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public string GetEncryptionCertOwner()
		{
			string ret = null;
			ret = (m_Instance.Clock.GetEncryptionCert().GetSshPublicKey()) as string;
			return ret;
		}

		public string GetEncryptionCertStore()
		{
			string ret = null;
			ret = (m_Instance.Clock.GetEncryptionCert().GetSerialNumber()) as string;
			return ret;
		}

		public string GetEncryptionCertPath()
		{
			string ret = null;
			ret = (m_Instance.Clock.GetEncryptionCert().GetTextData()) as string;
			return ret;
		}

		public bool IsEncryptionCertLoaded()
		{
			bool ret = false;
			ret = m_Instance.Clock.GetEncryptionCert().HasPrivateKey();
			return ret;
		}

		public string GetEncryptionCertContainer()
		{
			string ret = null;
			ret = m_Instance.Clock.GetEncryptionCert().GetKeyContainer() as string;
			return ret;
		}

		public string GetEncryptionCertStoreName()
		{
			string ret = null;
			ret = m_Instance.Clock.GetEncryptionCert().GetCharData() as string;
			return ret;
		}

		public string GetEncryptionCertData()
		{
			string ret = null;
			ret = (m_Instance.Clock.GetEncryptionCert().GetKeyAlgorithmName()) as string;
			return ret;
		}

		public void SetEncryptionCertPath(string newValue)
		{
			try
			{
				m_Instance.Clock.GetEncryptionCert().SetKeyAlgorithm(newValue);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public int GetEncryptionCertKeyCount()
		{
			int ret = 0;
			ret = m_Instance.Clock.GetEncryptionCert().GetVersion();
			return ret;
		}

		public string GetEncryptionCertHash()
		{
			string ret = null;
			ret = (m_Instance.Clock.GetEncryptionCert().GetFriendlyName()) as string;
			return ret;
		}

		public string GetEncryptionCertSerial()
		{
			string ret = null;
			ret = (m_Instance.Clock.GetEncryptionCert().GetSubjectSummary()) as string;
			return ret;
		}

		public byte[] GetEncryptionCertRawBytes()
		{
			byte[] ret = null;
			ret = (m_Instance.Clock.GetEncryptionCert().GetStoreBytes()) as byte[];
			return ret;
		}

		public void SetEncryptionCertRawBytes(byte[] newValue)
		{
			try
			{
				m_Instance.Clock.GetEncryptionCert().SetStoreData(newValue != null ? (byte[]) SinkBase.CloneObject<Array>(newValue, 497, 'Ǽ') : null);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public void SetEncryptionCertRawSegment(byte[] newBytes, int idx, int cnt)
		{
			try
			{
				m_Instance.Clock.GetEncryptionCert().SetStoreData(EncodingHelper.SliceBytes(newBytes, idx, cnt));
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public void SetEncryptionCertRawText(string newValue)
		{
			try
			{
				m_Instance.Clock.GetEncryptionCert().SetStoreData(EncodingHelper.EncodeDefault(newValue));
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public string GetEncryptionCertOwnerName()
		{
			string ret = null;
			ret = (m_Instance.Clock.GetEncryptionCert().GetDotNetLabelText()) as string;
			return ret;
		}

		public void SetEncryptionCertOwner(string newValue)
		{
			try
			{
				m_Instance.Clock.GetEncryptionCert().SetStorePath(newValue);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public int GetEncryptionCertStoreCode()
		{
			int ret = 0;
			ret = m_Instance.Clock.GetEncryptionCert().GetStoreType();
			return ret;
		}

		public string GetEncryptionCertStoreType()
		{
			string ret = null;
			try
			{
				int code = GetEncryptionCertStoreCode();
				switch (code)
				{
				case 0:
					{
						ret = "USER";
						break;
					}
				case 1:
					{
						ret = "MACHINE";
						break;
					}
				case 2:
					{
						ret = "PFXFILE";
						break;
					}
				case 3:
					{
						ret = "PFXBLOB";
						break;
					}
				case 4:
					{
						ret = "JKSFILE";
						break;
					}
				case 5:
					{
						ret = "JKSBLOB";
						break;
					}
				case 6:
					{
						ret = "PEMKEY_FILE";
						break;
					}
				case 7:
					{
						ret = "PEMKEY_BLOB";
						break;
					}
				case 8:
					{
						ret = "PUBLIC_KEY_FILE";
						break;
					}
				case 9:
					{
						ret = "PUBLIC_KEY_BLOB";
						break;
					}
				case 10:
					{
						ret = "SSHPUBLIC_KEY_BLOB";
						break;
					}
				case 11:
					{
						ret = "P7BFILE";
						break;
					}
				case 12:
					{
						ret = "P7BBLOB";
						break;
					}
				case 13:
					{
						ret = "SSHPUBLIC_KEY_FILE";
						break;
					}
				case 14:
					{
						ret = "PPKFILE";
						break;
					}
				case 15:
					{
						ret = "PPKBLOB";
						break;
					}
				case 16:
					{
						ret = "XMLFILE";
						break;
					}
				case 17:
					{
						ret = "XMLBLOB";
						break;
					}
				default:
					{
						throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", code, "' is invalid.", 684, 716));
					}
				}
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
			return ret;
		}

		public void SetEncryptionCertStoreCode(int newValue)
		{
			try
			{
				m_Instance.Clock.GetEncryptionCert().SetStoreType(newValue);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public void SetEncryptionCertStoreType(string newValue)
		{
			try
			{
				if (newValue == null)
				{
					throw new ConnectionException("The Enum string value can't be null.");
				}

				string enumValue = EnumParser.TrimText<string>(newValue, 787, 794);

				if (enumValue == "USER")
				{
					this.SetEncryptionCertStoreCode(0);
					return;
				}

				if (enumValue == "MACHINE")
				{
					this.SetEncryptionCertStoreCode(1);
					return;
				}

				if (enumValue == "PFXFILE")
				{
					this.SetEncryptionCertStoreCode(2);
					return;
				}

				if (enumValue == "PFXBLOB")
				{
					this.SetEncryptionCertStoreCode(3);
					return;
				}

				if (enumValue == "JKSFILE")
				{
					this.SetEncryptionCertStoreCode(4);
					return;
				}

				if (enumValue == "JKSBLOB")
				{
					this.SetEncryptionCertStoreCode(5);
					return;
				}

				if (enumValue == "PEMKEY_FILE")
				{
					this.SetEncryptionCertStoreCode(6);
					return;
				}

				if (enumValue == "PEMKEY_BLOB")
				{
					this.SetEncryptionCertStoreCode(7);
					return;
				}

				if (enumValue == "PUBLIC_KEY_FILE")
				{
					this.SetEncryptionCertStoreCode(8);
					return;
				}

				if (enumValue == "PUBLIC_KEY_BLOB")
				{
					this.SetEncryptionCertStoreCode(9);
					return;
				}

				if (enumValue == "SSHPUBLIC_KEY_BLOB")
				{
					this.SetEncryptionCertStoreCode(10);
					return;
				}

				if (enumValue == "P7BFILE")
				{
					this.SetEncryptionCertStoreCode(11);
					return;
				}

				if (enumValue == "P7BBLOB")
				{
					this.SetEncryptionCertStoreCode(12);
					return;
				}

				if (enumValue == "SSHPUBLIC_KEY_FILE")
				{
					this.SetEncryptionCertStoreCode(13);
					return;
				}

				if (enumValue == "PPKFILE")
				{
					this.SetEncryptionCertStoreCode(14);
					return;
				}

				if (enumValue == "PPKBLOB")
				{
					this.SetEncryptionCertStoreCode(15);
					return;
				}

				if (enumValue == "XMLFILE")
				{
					this.SetEncryptionCertStoreCode(16);
					return;
				}

				if (enumValue == "XMLBLOB")
				{
					this.SetEncryptionCertStoreCode(17);
					return;
				}

				throw new ConnectionException("The Enum string value '" + newValue + "' is invalid.");
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public string GetEncryptionCertFile()
		{
			string ret = null;
			ret = (m_Instance.Clock.GetEncryptionCert().GetSubjectName()) as string;
			return ret;
		}

		public void SetEncryptionCertFile(string newValue)
		{
			try
			{
				m_Instance.Clock.GetEncryptionCert().LoadBySubject(newValue);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public string GetEncryptionCertFileName()
		{
			string ret = null;
			ret = (m_Instance.Clock.GetEncryptionCert().GetSubjectAltNameText()) as string;
			return ret;
		}

		public string GetEncryptionCertDigest()
		{
			string ret = null;
			ret = (m_Instance.Clock.GetEncryptionCert().GetThumbprintText()) as string;
			return ret;
		}

		public string GetEncryptionCertSubjectName()
		{
			string ret = null;
			ret = (m_Instance.Clock.GetEncryptionCert().GetIssuerText()) as string;
			return ret;
		}

		public string GetEncryptionCertHashAlgorithm()
		{
			string ret = null;
			ret = (m_Instance.Clock.GetEncryptionCert().GetKeyUsageText()) as string;
			return ret;
		}

		public void SetEncryptionCertHashAlgorithm(string newValue)
		{
			try
			{
				m_Instance.Clock.GetEncryptionCert().SetKeyUsageText(newValue);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public int GetEncryptionCertKeySize()
		{
			int ret = 0;
			ret = m_Instance.Clock.GetEncryptionCert().GetKeyUsageFlags();
			return ret;
		}

		public void SetEncryptionCertKeySize(int newValue)
		{
			try
			{
				m_Instance.Clock.GetEncryptionCert().SetKeyUsageFlags(newValue);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public string GetEncryptionCertPrivateKey()
		{
			string ret = null;
			ret = (m_Instance.Clock.GetEncryptionCert().GetPrivateKeyName()) as string;
			return ret;
		}

		public string GetVerifyCertSubject()
		{
			string ret = null;
			ret = m_Instance.Clock.GetVerifyCert().GetValidFromText() as string;
			return ret;
		}

		public byte[] GetVerifyCertBytes()
		{
			byte[] ret = null;
			ret = (m_Instance.Clock.GetVerifyCert().GetExportData()) as byte[];
			return ret;
		}

		public void SetVerifyCertBytes(byte[] newValue)
		{
			try
			{
				m_Instance.Clock.GetVerifyCert().LoadFromData(newValue != null ? (byte[]) SinkBase.CloneObject<Array>(newValue, 452, 'ǉ') : null);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public void SetVerifyCertSegment(byte[] newBytes, int idx, int cnt)
		{
			try
			{
				m_Instance.Clock.GetVerifyCert().LoadFromData(EncodingHelper.SliceBytes(newBytes, idx, cnt));
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public void SetVerifyCertText(string newValue)
		{
			try
			{
				m_Instance.Clock.GetVerifyCert().LoadFromData(EncodingHelper.EncodeDefault(newValue));
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public string GetVerifyCertThumbprint()
		{
			string ret = null;
			ret = (m_Instance.Clock.GetVerifyCert().GetValidToText()) as string;
			return ret;
		}

		public string GetVerifyCertIssuer()
		{
			string ret = null;
			ret = (m_Instance.Clock.GetVerifyCert().GetEnhancedKeyUsage()) as string;
			return ret;
		}

		public void SetVerifyCertIssuer(string newValue)
		{
			try
			{
				m_Instance.Clock.GetVerifyCert().SetEnhancedKeyUsage(newValue);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public string GetVerifyCertOwner()
		{
			string ret = null;
			ret = (m_Instance.Clock.GetVerifyCert().GetSshPublicKey()) as string;
			return ret;
		}

		public string GetVerifyCertStore()
		{
			string ret = null;
			ret = m_Instance.Clock.GetVerifyCert().GetSerialNumber() as string;
			return ret;
		}

		public string GetVerifyCertPath()
		{
			string ret = null;
			ret = (m_Instance.Clock.GetVerifyCert().GetTextData()) as string;
			return ret;
		}

		public bool IsVerifyCertLoaded()
		{
			bool ret = false;
			ret = m_Instance.Clock.GetVerifyCert().HasPrivateKey();
			return ret;
		}

		public string GetVerifyCertContainer()
		{
			string ret = null;
			ret = (m_Instance.Clock.GetVerifyCert().GetKeyContainer()) as string;
			return ret;
		}

		public string GetVerifyCertStoreName()
		{
			string ret = null;
			ret = (m_Instance.Clock.GetVerifyCert().GetCharData()) as string;
			return ret;
		}

		public string GetVerifyCertData()
		{
			string ret = null;
			ret = (m_Instance.Clock.GetVerifyCert().GetKeyAlgorithmName()) as string;
			return ret;
		}

		public void SetVerifyCertPath(string newValue)
		{
			try
			{
				m_Instance.Clock.GetVerifyCert().SetKeyAlgorithm(newValue);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public int GetVerifyCertKeyCount()
		{
			int ret = 0;
			ret = m_Instance.Clock.GetVerifyCert().GetVersion();
			return ret;
		}

		public string GetVerifyCertHash()
		{
			string ret = null;
			ret = (m_Instance.Clock.GetVerifyCert().GetFriendlyName()) as string;
			return ret;
		}

		public string GetVerifyCertSerial()
		{
			string ret = null;
			ret = (m_Instance.Clock.GetVerifyCert().GetSubjectSummary()) as string;
			return ret;
		}

		public byte[] GetVerifyCertRawBytes()
		{
			byte[] ret = null;
			ret = (m_Instance.Clock.GetVerifyCert().GetStoreBytes()) as byte[];
			return ret;
		}

		public void SetVerifyCertRawBytes(byte[] newValue)
		{
			try
			{
				m_Instance.Clock.GetVerifyCert().SetStoreData(newValue != null ? (byte[]) SinkBase.CloneObject<Array>(newValue, 209, 'Ü') : null);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public void SetVerifyCertRawSegment(byte[] newBytes, int idx, int cnt)
		{
			try
			{
				m_Instance.Clock.GetVerifyCert().SetStoreData(EncodingHelper.SliceBytes(newBytes, idx, cnt));
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public void SetVerifyCertRawText(string newValue)
		{
			try
			{
				m_Instance.Clock.GetVerifyCert().SetStoreData(EncodingHelper.EncodeDefault(newValue));
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public string GetVerifyCertOwnerName()
		{
			string ret = null;
			ret = m_Instance.Clock.GetVerifyCert().GetDotNetLabelText() as string;
			return ret;
		}

		public void SetVerifyCertOwner(string newValue)
		{
			try
			{
				m_Instance.Clock.GetVerifyCert().SetStorePath(newValue);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public int GetVerifyCertStoreCode()
		{
			int ret = 0;
			ret = m_Instance.Clock.GetVerifyCert().GetStoreType();
			return ret;
		}

		public string GetVerifyCertStoreType()
		{
			string ret = null;
			try
			{
				int code = GetVerifyCertStoreCode();
				switch (code)
				{
				case 0:
					{
						ret = "USER";
						break;
					}
				case 1:
					{
						ret = "MACHINE";
						break;
					}
				case 2:
					{
						ret = "PFXFILE";
						break;
					}
				case 3:
					{
						ret = "PFXBLOB";
						break;
					}
				case 4:
					{
						ret = "JKSFILE";
						break;
					}
				case 5:
					{
						ret = "JKSBLOB";
						break;
					}
				case 6:
					{
						ret = "PEMKEY_FILE";
						break;
					}
				case 7:
					{
						ret = "PEMKEY_BLOB";
						break;
					}
				case 8:
					{
						ret = "PUBLIC_KEY_FILE";
						break;
					}
				case 9:
					{
						ret = "PUBLIC_KEY_BLOB";
						break;
					}
				case 10:
					{
						ret = "SSHPUBLIC_KEY_BLOB";
						break;
					}
				case 11:
					{
						ret = "P7BFILE";
						break;
					}
				case 12:
					{
						ret = "P7BBLOB";
						break;
					}
				case 13:
					{
						ret = "SSHPUBLIC_KEY_FILE";
						break;
					}
				case 14:
					{
						ret = "PPKFILE";
						break;
					}
				case 15:
					{
						ret = "PPKBLOB";
						break;
					}
				case 16:
					{
						ret = "XMLFILE";
						break;
					}
				case 17:
					{
						ret = "XMLBLOB";
						break;
					}
				default:
					{
						throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", code, "' is invalid.", 844, 812));
					}
				}
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
			return ret;
		}

		public void SetVerifyCertStoreCode(int newValue)
		{
			try
			{
				m_Instance.Clock.GetVerifyCert().SetStoreType(newValue);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public void SetVerifyCertStoreType(string newValue)
		{
			try
			{
				if (newValue == null)
				{
					throw new ConnectionException("The Enum string value can't be null.");
				}

				string enumValue = EnumParser.TrimText<string>(newValue, 856, 849);

				if (enumValue == "USER")
				{
					this.SetVerifyCertStoreCode(0);
					return;
				}

				if (enumValue == "MACHINE")
				{
					this.SetVerifyCertStoreCode(1);
					return;
				}

				if (enumValue == "PFXFILE")
				{
					this.SetVerifyCertStoreCode(2);
					return;
				}

				if (enumValue == "PFXBLOB")
				{
					this.SetVerifyCertStoreCode(3);
					return;
				}

				if (enumValue == "JKSFILE")
				{
					this.SetVerifyCertStoreCode(4);
					return;
				}

				if (enumValue == "JKSBLOB")
				{
					this.SetVerifyCertStoreCode(5);
					return;
				}

				if (enumValue == "PEMKEY_FILE")
				{
					this.SetVerifyCertStoreCode(6);
					return;
				}

				if (enumValue == "PEMKEY_BLOB")
				{
					this.SetVerifyCertStoreCode(7);
					return;
				}

				if (enumValue == "PUBLIC_KEY_FILE")
				{
					this.SetVerifyCertStoreCode(8);
					return;
				}

				if (enumValue == "PUBLIC_KEY_BLOB")
				{
					this.SetVerifyCertStoreCode(9);
					return;
				}

				if (enumValue == "SSHPUBLIC_KEY_BLOB")
				{
					this.SetVerifyCertStoreCode(10);
					return;
				}

				if (enumValue == "P7BFILE")
				{
					this.SetVerifyCertStoreCode(11);
					return;
				}

				if (enumValue == "P7BBLOB")
				{
					this.SetVerifyCertStoreCode(12);
					return;
				}

				if (enumValue == "SSHPUBLIC_KEY_FILE")
				{
					this.SetVerifyCertStoreCode(13);
					return;
				}

				if (enumValue == "PPKFILE")
				{
					this.SetVerifyCertStoreCode(14);
					return;
				}

				if (enumValue == "PPKBLOB")
				{
					this.SetVerifyCertStoreCode(15);
					return;
				}

				if (enumValue == "XMLFILE")
				{
					this.SetVerifyCertStoreCode(16);
					return;
				}

				if (enumValue == "XMLBLOB")
				{
					this.SetVerifyCertStoreCode(17);
					return;
				}

				throw new ConnectionException("The Enum string value '" + newValue + "' is invalid.");
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public string GetVerifyCertFile()
		{
			string ret = null;
			ret = (m_Instance.Clock.GetVerifyCert().GetSubjectName()) as string;
			return ret;
		}

		public void SetVerifyCertFile(string newValue)
		{
			try
			{
				m_Instance.Clock.GetVerifyCert().LoadBySubject(newValue);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public string GetVerifyCertFileName()
		{
			string ret = null;
			ret = (m_Instance.Clock.GetVerifyCert().GetSubjectAltNameText()) as string;
			return ret;
		}

		public string GetVerifyCertDigest()
		{
			string ret = null;
			ret = (m_Instance.Clock.GetVerifyCert().GetThumbprintText()) as string;
			return ret;
		}

		public string GetVerifyCertSubjectName()
		{
			string ret = null;
			ret = (m_Instance.Clock.GetVerifyCert().GetIssuerText()) as string;
			return ret;
		}

		public string GetVerifyCertHashAlgorithm()
		{
			string ret = null;
			ret = (m_Instance.Clock.GetVerifyCert().GetKeyUsageText()) as string;
			return ret;
		}

		public void SetVerifyCertHashAlgorithm(string newValue)
		{
			try
			{
				m_Instance.Clock.GetVerifyCert().SetKeyUsageText(newValue);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public int GetVerifyCertKeySize()
		{
			int ret = 0;
			ret = m_Instance.Clock.GetVerifyCert().GetKeyUsageFlags();
			return ret;
		}

		public void SetVerifyCertKeySize(int newValue)
		{
			try
			{
				m_Instance.Clock.GetVerifyCert().SetKeyUsageFlags(newValue);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public string GetVerifyCertPrivateKey()
		{
			string ret = null;
			ret = (m_Instance.Clock.GetVerifyCert().GetPrivateKeyName()) as string;
			return ret;
		}

		public string GetCharsetName()
		{
			string ret = null;
			ret = (m_Instance.Clock.GetReceiptText()) as string;
			return ret;
		}

		public void SetFooter(string newValue)
		{
			try
			{
				m_Instance.Clock.SetReceiptText(newValue);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public int GetTimeout()
		{
			int ret = 0;
			ret = m_Instance.Clock.GetTimeoutSeconds();
			return ret;
		}

		public void SetTimeout(int newValue)
		{
			try
			{
				m_Instance.Clock.SetTimeout(newValue);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public string GetFooter()
		{
			string ret = null;
			ret = m_Instance.Clock.GetTransactionId() as string;
			return ret;
		}

		public string GetSubject()
		{
			string ret = null;
			ret = (m_Instance.Clock.GetSubject()) as string;
			return ret;
		}

		public void SetSubject(string newValue)
		{
			try
			{
				m_Instance.Clock.SetSubject(newValue);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public string GetAgentName()
		{
			string ret = null;
			ret = (m_Instance.Clock.GetAgentName()) as string;
			return ret;
		}

		public void SetAgentName(string newValue)
		{
			try
			{
				m_Instance.Clock.SetAgentName(newValue);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public string ExecuteCommand(string aDestinationFilter)
		{
			string ret = null;
			try
			{
				ret = ((SessionBase)(m_Instance.Clock)).GetConfigValue(aDestinationFilter) as string;
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
			return ret;
		}

		public void Connect()
		{
			try
			{
				m_Instance.Clock.WaitShort();
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public void Disconnect()
		{
			try
			{
				m_Instance.Clock.ExecuteTransmission();
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public void Close()
		{
			try
			{
				m_Instance.Clock.ResetState();
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public void SendRequest(string aInBuffer, string aOutBuffer)
		{
			try
			{
				m_Instance.Clock.AddHeaderField(aInBuffer, aOutBuffer);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public void SendStream(Stream aInStream)
		{
			try
			{
				m_Instance.Clock.PostStream((StreamWrapper)aInStream);
			}
			catch (ConnectionException ex)
			{
				throw new MelmeTroErrorException(ex);
			}
		}

		public virtual void OnTraceEvent(int maxLen, string message)
		{
			if (eventsClassListener != null)
			{
				eventsClassListener.OnItemChanged(maxLen, message);
			}
		}

		public virtual void OnHeaderEvent(int STX, string ETX)
		{
			if (eventsClassListener != null)
			{
				eventsClassListener.OnItemAdded(STX, ETX);
			}
		}

		public virtual void OnReceiptEvent(int status)
		{
			if (eventsClassListener != null)
			{
				eventsClassListener.OnItemRemoved(status);
			}
		}

		public virtual void OnDataEvent(int status, string description)
		{
			if (eventsClassListener != null)
			{
				eventsClassListener.OnItemUpdated(status, description);
			}
		}

		public virtual void OnStatusEvent(string alarm, string description)
		{
			if (eventsClassListener != null)
			{
				eventsClassListener.OnNameChanged(alarm, description);
			}
		}

		public virtual void OnMessageEvent(string version, string sender, string receiver, string application, string code, bool remoteIdMatch)
		{
			if (eventsClassListener != null)
			{
				eventsClassListener.OnRecordReceived(version, sender, receiver, application, code, remoteIdMatch);
			}
		}

		public virtual void OnBodyEvent(byte[] fileContents, string fileName, string EDIMessageData, string sender, bool[] skipFileOperation_)
		{
			if (eventsClassListener != null)
			{
				eventsClassListener.OnFileReceived(fileContents, fileName, EDIMessageData, sender, skipFileOperation_);
			}
		}

		public virtual void OnCommandEvent(string fileName)
		{
			if (eventsClassListener != null)
			{
				eventsClassListener.OnMessage(fileName);
			}
		}

		public virtual void OnErrorEvent(int eventId)
		{
			if (eventsClassListener != null)
			{
				eventsClassListener.OnStatus(eventId);
			}
		}

		public virtual void OnChunkEvent(int direction, long bytesCompleted, int bytesTotal, byte[] bytes)
		{
			if (eventsClassListener != null)
			{
				eventsClassListener.OnDataReceived(direction, bytesCompleted, bytesTotal, bytes);
			}
		}

    	internal override void Of(int code, string description) { OnTraceEvent(code, description); }
    	internal override void OV(int code, string description) { OnHeaderEvent(code, description); }
    	internal override void OZ(int code, string description) { OnDataEvent(code, description); }
    	internal override void Yi(string name, string value) { OnStatusEvent(name, value); }
    	internal override void uJ(int direction, long bytesTransferred, int percentDone, byte[] text) { OnChunkEvent(direction, bytesTransferred, percentDone, text); }

    	void IClientSession.J(byte[] certificate, string subject, string issuer, string status, bool[] accept)
    	{
    		OnBodyEvent(certificate, subject, issuer, status, accept);
    	}

    	void IClientSession.uN(string message)
    	{
    		OnCommandEvent(message);
    	}
    }
}
#pragma warning restore 1591
