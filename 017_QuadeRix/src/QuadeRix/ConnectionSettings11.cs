using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing.Design;
using System.IO;
using System.Management;
using System.Web;
using System.Data;
using System.Windows.Forms.Design;
using System.Windows.Forms;
using MelmeTro;


namespace QuadeRix {
	internal class ConnectionSettings11: SettingsBase, IRecordReader2, IClientSession, IDisposable {
		
		public const int AuthBasic = 0;
		public const int AuthDigest = 1;
		public const int AuthProprietary = 2;
		public const int AuthNone = 3;
		public const int AuthNtlm = 4;
		public const int AuthNegotiate = 5;
		public const int AuthOAuth = 6;
		
		public const int PrimaryMode = 0;
		public const int SecondaryMode = 1;
		public const int TertiaryMode = 2;
		
		public ConnectionSettings11(): this(null){}
		
		private PathAndCryptoSupport session = null;
		private IUpdateWriter listener = null;
		
		public ConnectionSettings11(IUpdateWriter writer) {
			listener = writer;
			try {
				session = new PathAndCryptoSupport(this, this);
				session.SetRequestAccept("");
				session.SetRequestAuthorization("");
				session.SetRequestAuthScheme(0);
				session.SetRedirectPolicy(0);
				((TransferConnection)session).SetTargetFilePath("");
				session.SetRequestPassword("");
				session.SetTimeout(60);
				session.SetStartOffset(0);
				session.SetTargetUrl("");
				session.SetRequestUser("");
				
			} catch (ConnectionException) {
				
			}
		}
		
		public void Dispose() {
			if (session != null) {
				session.Dispose();
				session = null;
			}
		}
		
		public void SetListener(IUpdateWriter writer) {
			listener = writer;
		}
		
		public string GetHost() {
			object result = session.GetRequestAccept();
			return (string)result;
		}
		
		public void SetHost(string value) {
			try {
				session.SetRequestAccept((string)value);
			} catch (ConnectionException ex) {
				throw new MelmeTroException(ex);
			}
		}
		
		public string GetUser() {
			object result = session.GetRequestAuthorization();
			return (string)result;
		}
		
		public void SetUser(string value) {
			try {
				session.SetRequestAuthorization((string)value);
			} catch (ConnectionException ex) {
				throw new MelmeTroException(ex);
			}
		}
		
		public int GetAuthScheme() {
			int result = session.GetRequestAuthScheme();
			return result;
		}
		
		public string GetAuthSchemeName() {
			object result;
			try {
				int value = GetAuthScheme();
				switch (value) {
					case 0:
						result = "BASIC";
						break;
					case 1:
						result = "DIGEST";
						break;
					case 2:
						result = "PROPRIETARY";
						break;
					case 3:
						result = "NONE";
						break;
					case 4:
						result = "NTLM";
						break;
					case 5:
						result = "NEGOTIATE";
						break;
					case 6:
						result = "OAUTH";
						break;
					default:
						throw new ConnectionException("The Enum value '" + value + "' is invalid.");
				}
			} catch (ConnectionException ex) {
				throw new MelmeTroException(ex);
			}
			return (string)result;
		}
		
		public void SetAuthScheme(int value) {
			try {
				session.SetRequestAuthScheme((int)value);
			} catch (ConnectionException ex) {
				throw new MelmeTroException(ex);
			}
		}
		
		public void SetAuthSchemeByName(string value) {
			try {
				if (value == null) {
					throw new ConnectionException("The Enum string value can't be null.");
				}
				object name = EnumParser.TrimText<string>(value, 965, 972);
				if ((object)name is string) {
					if (LookupTables.LookupTable316 == null) {
						LookupTables.LookupTable316 = new Dictionary<string, int>(7) {
							{"BASIC", 0},
							{"DIGEST", 1},
							{"PROPRIETARY", 2},
							{"NONE", 3},
							{"NTLM", 4},
							{"NEGOTIATE", 5},
							{"OAUTH", 6},
						};
					}
					int index;
					if (LookupTables.LookupTable316.TryGetValue((string)name, out index)) {
						switch (index)
						{
							case 0:
								this.SetAuthScheme(0);
								return;
							case 1:
								this.SetAuthScheme(1);
								return;
							case 2:
								this.SetAuthScheme(2);
								return;
							case 3:
								this.SetAuthScheme(3);
								return;
							case 4:
								this.SetAuthScheme(4);
								return;
							case 5:
								this.SetAuthScheme(5);
								return;
							case 6:
								this.SetAuthScheme(6);
								return;
						}
					}
				}
				throw new ConnectionException("The Enum string value '" + value + "' is invalid.");
			} catch (ConnectionException ex) {
				throw new MelmeTroException(ex);
			}
		}
		
		public bool IsEnabled() {
			bool result = session.IsSessionConnected();
			return result;
		}
		
		public void SetEnabled(bool value) {
			try {
				session.SetRequestConnected((bool)value);
			} catch (ConnectionException ex) {
				throw new MelmeTroException(ex);
			}
		}
		
		public string GetDomain() {
			object result = session.Uo();
			return (string)result;
		}
		
		public void SetDomain(string value) {
			try {
				session.Qd((string)value);
			} catch (ConnectionException ex) {
				throw new MelmeTroException(ex);
			}
		}
		
		public void RemoveHeaderAt(int index) {
			((ArrayList)session.GetRequestCookies()).RemoveAt((int)index);
		}
		
		public void ClearHeaders() {
			((ArrayList)session.GetRequestCookies()).Clear();
		}
		
		public void AddEmptyHeader() {
			((ArrayList)session.GetRequestCookies()).Add((object)new Cookie());
		}
		
		public void AddHeader(string name, string value) {
			((ArrayList)session.GetRequestCookies()).Add((object)new Cookie(name, value));
		}
		
		public int GetHeaderCount() {
			int result = ((ArrayList)session.GetRequestCookies()).Count;
			return result;
		}
		
		public string GetHeaderName(int index) {
			object result = (string)((Cookie)((ArrayList)session.GetRequestCookies())[index]).GetDomain();
			return (string)result;
		}
		
		public string GetHeaderValue(int index) {
			object result = (string)((Cookie)((ArrayList)session.GetRequestCookies())[index]).GetExpires();
			return (string)result;
		}
		
		public string GetHeaderText(int index) {
			object result = (string)((Cookie)((ArrayList)session.GetRequestCookies())[index]).GetName();
			return (string)result;
		}
		
		public void SetHeaderText(int index, string value) {
			try {
				((Cookie)((ArrayList)session.GetRequestCookies())[index]).SetName((string)value);
			} catch (ConnectionException ex) {
				throw new MelmeTroException(ex);
			}
		}
		
		public string GetHeaderKey(int index) {
			object result = (string)((Cookie)((ArrayList)session.GetRequestCookies())[index]).GetFrameworkLabel();
			return (string)result;
		}
		
		public bool IsHeaderFlagged(int index) {
			bool result = ((Cookie)((ArrayList)session.GetRequestCookies())[index]).GetSecure();
			return result;
		}
		
		public string GetHeaderLabel(int index) {
			object result = (string)((Cookie)((ArrayList)session.GetRequestCookies())[index]).GetValue();
			return (string)result;
		}
		
		public void SetHeaderLabel(int index, string value) {
			try {
				((Cookie)((ArrayList)session.GetRequestCookies())[index]).SetValue((string)value);
			} catch (ConnectionException ex) {
				throw new MelmeTroException(ex);
			}
		}
		
		public void RemoveFileAt(int index) {
			((ArrayList)session.GetFileVars()).RemoveAt((int)index);
		}
		
		public void ClearFiles() {
			((ArrayList)session.GetFileVars()).Clear();
		}
		
		public void AddEmptyFile() {
			((ArrayList)session.GetFileVars()).Add((object)new FormDataPart());
		}
		
		public void AddFile(string name, string path) {
			((ArrayList)session.GetFileVars()).Add((object)new FormDataPart(name, path));
		}
		
		public void AddFileStream(string name, Stream stream) {
			((ArrayList)session.GetFileVars()).Add((object)new FormDataPart(name, (StreamWrapper)stream));
		}
		
		public void AddFileBytes(string name, byte[] data) {
			((ArrayList)session.GetFileVars()).Add((object)new FormDataPart(name, data != null ? (byte[])data.Clone() : null));
		}
		
		public int GetFileCount() {
			int result = ((ArrayList)session.GetFileVars()).Count;
			return result;
		}
		
		public string GetFileName(int index) {
			object result = (string)((FormDataPart)((ArrayList)session.GetFileVars())[index]).GetContentType();
			return (string)result;
		}
		
		public void SetFileName(int index, string value) {
			try {
				((FormDataPart)((ArrayList)session.GetFileVars())[index]).SetContentType((string)value);
			} catch (ConnectionException ex) {
				throw new MelmeTroException(ex);
			}
		}
		
		public string GetFileDataText(int index) {
			object result = (string)((FormDataPart)((ArrayList)session.GetFileVars())[index]).GetFieldName();
			return (string)result;
		}
		
		public void SetFileDataText(int index, string value) {
			try {
				((FormDataPart)((ArrayList)session.GetFileVars())[index]).SetContentId((string)value);
			} catch (ConnectionException ex) {
				throw new MelmeTroException(ex);
			}
		}
		
		public void SetFileBytes(int index, byte[] data) {
			try {
				((FormDataPart)((ArrayList)session.GetFileVars())[index]).SetBytes(data != null ? (byte[])data.Clone() : null);
			} catch (ConnectionException ex) {
				throw new MelmeTroException(ex);
			}
		}
		
		public void SetFileBytesRange(int index, byte[] data, int offset, int length) {
			try {
				((FormDataPart)((ArrayList)session.GetFileVars())[index]).SetBytes((byte[])EncodingHelper.SliceBytes((byte[])data, (int)offset, (int)length));
			} catch (ConnectionException ex) {
				throw new MelmeTroException(ex);
			}
		}
		
		public void SetFileBase64(int index, string value) {
			try {
				((FormDataPart)((ArrayList)session.GetFileVars())[index]).SetBytes((byte[])EncodingHelper.EncodeDefault((string)value));
			} catch (ConnectionException ex) {
				throw new MelmeTroException(ex);
			}
		}
		
		public Stream GetFileStream(int index) {
			object result = (Stream)((FormDataPart)((ArrayList)session.GetFileVars())[index]).GetFile();
			return (Stream)result;
		}
		
		public void SetFileStream(int index, Stream stream) {
			try {
				((FormDataPart)((ArrayList)session.GetFileVars())[index]).SetFile((StreamWrapper)stream);
			} catch (ConnectionException ex) {
				throw new MelmeTroException(ex);
			}
		}
		
		public string GetFileContentType(int index) {
			object result = (string)((FormDataPart)((ArrayList)session.GetFileVars())[index]).GetFrameworkLabel();
			return (string)result;
		}
		
		public void SetFileContentType(int index, string value) {
			try {
				((FormDataPart)((ArrayList)session.GetFileVars())[index]).SetName((string)value);
			} catch (ConnectionException ex) {
				throw new MelmeTroException(ex);
			}
		}
		
		public void ResetRequestState() {
			try {
				session.ApplyFirewallSettings(new FirewallSettings());
			} catch (ConnectionException ex) {
				throw new MelmeTroException(ex);
			}
		}
		
		public bool IsProxyEnabled() {
			bool result = session.GetFirewallConfig().GetFrameworkLabel();
			return result;
		}
		
		public void SetProxyEnabled(bool value) {
			try {
				session.GetFirewallConfig().SetAutoDetect((bool)value);
			} catch (ConnectionException ex) {
				throw new MelmeTroException(ex);
			}
		}
		
		public int GetProxyType() {
			int result = session.GetFirewallConfig().GetFirewallType();
			return result;
		}
		
		public string GetProxyTypeName() {
			object result;
			try {
				int value = GetProxyType();
				switch (value) {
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
						throw new ConnectionException("The Enum value '" + value + "' is invalid.");
				}
			} catch (ConnectionException ex) {
				throw new MelmeTroException(ex);
			}
			return (string)result;
		}
		
		public void SetProxyType(int value) {
			try {
				session.GetFirewallConfig().SetFirewallType((int)value);
			} catch (ConnectionException ex) {
				throw new MelmeTroException(ex);
			}
		}
		
		public void SetProxyTypeByName(string value) {
			try {
				if (value == null) {
					throw new ConnectionException("The Enum string value can't be null.");
				}
				object name = EnumParser.TrimText<string>(value, 780, 773);
				if ((string)name != null) {
					if ((string)(object)name == "NONE") {
						SetProxyType(0);
					}
					else if ((string)(object)name == "TUNNEL") {
						SetProxyType(1);
					}
					else if ((string)(object)name == "SOCKS4") {
						SetProxyType(2);
					}
					else if ((string)(object)name == "SOCKS5") {
						SetProxyType(3);
					}
					else
						throw new ConnectionException("The Enum string value '" + value + "' is invalid.");
				}
				else
					throw new ConnectionException("The Enum string value '" + value + "' is invalid.");
			} catch (ConnectionException ex) {
				throw new MelmeTroException(ex);
			}
		}
		
		public string GetProxyHost() {
			object result = session.GetFirewallConfig().GetHost();
			return (string)result;
		}
		
		public void SetProxyHost(string value) {
			try {
				session.GetFirewallConfig().SetHost((string)value);
			} catch (ConnectionException ex) {
				throw new MelmeTroException(ex);
			}
		}
		
		public string GetProxyUser() {
			object result = session.GetFirewallConfig().GetPassword();
			return (string)result;
		}
		
		public void SetProxyUser(string value) {
			try {
				session.GetFirewallConfig().SetPassword((string)value);
			} catch (ConnectionException ex) {
				throw new MelmeTroException(ex);
			}
		}
		
		public int GetProxyPort() {
			int result = session.GetFirewallConfig().GetPort();
			return result;
		}
		
		public void SetProxyPort(int value) {
			try {
				session.GetFirewallConfig().SetPort((int)value);
			} catch (ConnectionException ex) {
				throw new MelmeTroException(ex);
			}
		}
		
		public string GetProxyPassword() {
			object result = session.GetFirewallConfig().GetUser();
			return (string)result;
		}
		
		public void SetProxyPassword(string value) {
			try {
				session.GetFirewallConfig().SetUser((string)value);
			} catch (ConnectionException ex) {
				throw new MelmeTroException(ex);
			}
		}
		
		public int GetRedirectPolicy() {
			int result = session.GetRedirectPolicy();
			return result;
		}
		
		public string GetRedirectPolicyName() {
			object result;
			try {
				int value = GetRedirectPolicy();
				switch (value) {
					case 0:
						result = "NEVER";
						break;
					case 1:
						result = "ALWAYS";
						break;
					case 2:
						result = "SAME_SCHEME";
						break;
					default:
						throw new ConnectionException("The Enum value '" + value + "' is invalid.");
				}
			} catch (ConnectionException ex) {
				throw new MelmeTroException(ex);
			}
			return (string)result;
		}
		
		public void SetRedirectPolicy(int value) {
			try {
				session.SetRedirectPolicy((int)value);
			} catch (ConnectionException ex) {
				throw new MelmeTroException(ex);
			}
		}
		
		public void SetRedirectPolicyByName(string value) {
			try {
				if (value == null) {
					throw new ConnectionException("The Enum string value can't be null.");
				}
				object name = EnumParser.TrimText<string>(value, 757, 764);
				if ((string)name != null) {
					if ((string)(object)name == "NEVER") {
						SetRedirectPolicy(0);
					}
					else if ((string)(object)name == "ALWAYS") {
						SetRedirectPolicy(1);
					}
					else if ((string)(object)name == "SAME_SCHEME") {
						SetRedirectPolicy(2);
					}
					else
						throw new ConnectionException("The Enum string value '" + value + "' is invalid.");
				}
				else
					throw new ConnectionException("The Enum string value '" + value + "' is invalid.");
			} catch (ConnectionException ex) {
				throw new MelmeTroException(ex);
			}
		}
		
		public void RemoveCookieAt(int index) {
			((ArrayList)session.GetFormVars()).RemoveAt((int)index);
		}
		
		public void ClearCookies() {
			((ArrayList)session.GetFormVars()).Clear();
		}
		
		public void AddEmptyCookie() {
			((ArrayList)session.GetFormVars()).Add((object)new FormField());
		}
		
		public void AddCookie(string name, string value) {
			((ArrayList)session.GetFormVars()).Add((object)new FormField(name, value));
		}
		
		public int GetCookieCount() {
			int result = ((ArrayList)session.GetFormVars()).Count;
			return result;
		}
		
		public string GetCookieName(int index) {
			object result = (string)((FormField)((ArrayList)session.GetFormVars())[index]).GetFrameworkLabel();
			return (string)result;
		}
		
		public void SetCookieName(int index, string value) {
			try {
				((FormField)((ArrayList)session.GetFormVars())[index]).SetName((string)value);
			} catch (ConnectionException ex) {
				throw new MelmeTroException(ex);
			}
		}
		
		public string GetCookieValue(int index) {
			object result = (string)((FormField)((ArrayList)session.GetFormVars())[index]).GetDispositionType();
			return (string)result;
		}
		
		public void SetCookieValue(int index, string value) {
			try {
				((FormField)((ArrayList)session.GetFormVars())[index]).SetBoundary((string)value);
			} catch (ConnectionException ex) {
				throw new MelmeTroException(ex);
			}
		}
		
		public string GetSessionName() {
			object result = session.GetFrom();
			return (string)result;
		}
		
		public void SetBaseUrl(string value) {
			try {
				session.SetFrom((string)value);
			} catch (ConnectionException ex) {
				throw new MelmeTroException(ex);
			}
		}
		
		public bool IsRetryEnabled() {
			bool result = session.IsRequestIdle();
			return result;
		}
		
		public string GetOptionalText() {
			object result = ((TransferConnection)session).GetTargetFilePath();
			return (string)result;
		}
		
		public void SetOptionalText(string value) {
			try {
				((TransferConnection)session).SetTargetFilePath((string)value);
			} catch (ConnectionException ex) {
				throw new MelmeTroException(ex);
			}
		}
		
		public string GetUrl() {
			object result = session.GetRangeHeader();
			return (string)result;
		}
		
		public void SetUrl(string value) {
			try {
				session.SetRangeHeader((string)value);
			} catch (ConnectionException ex) {
				throw new MelmeTroException(ex);
			}
		}
		
		public string GetAgent() {
			object result = session.GetExtraHeaders();
			return (string)result;
		}
		
		public void SetAgent(string value) {
			try {
				session.SetExtraHeaders((string)value);
			} catch (ConnectionException ex) {
				throw new MelmeTroException(ex);
			}
		}
		
		public int GetRequestHeaderCount() {
			int result = ((ArrayList)session.GetParameters()).Count;
			return result;
		}
		
		public string GetRequestHeaderName(int index) {
			object result = (string)((TextAccumulator2)((ArrayList)session.GetParameters())[index]).GetFrameworkLabel();
			return (string)result;
		}
		
		public void SetRequestHeaderName(int index, string value) {
			try {
				((TextAccumulator2)((ArrayList)session.GetParameters())[index]).SetText((string)value);
			} catch (ConnectionException ex) {
				throw new MelmeTroException(ex);
			}
		}
		
		public string GetRequestHeaderValue(int index) {
			object result = (string)((TextAccumulator2)((ArrayList)session.GetParameters())[index]).GetBuffer();
			return (string)result;
		}
		
		public void SetRequestHeaderValue(int index, string value) {
			try {
				((TextAccumulator2)((ArrayList)session.GetParameters())[index]).SetBuffer((string)value);
			} catch (ConnectionException ex) {
				throw new MelmeTroException(ex);
			}
		}
		
		public string GetRequestBody() {
			object result = session.GetRequestPassword();
			return (string)result;
		}
		
		public void SetRequestBody(string value) {
			try {
				session.SetRequestPassword((string)value);
			} catch (ConnectionException ex) {
				throw new MelmeTroException(ex);
			}
		}
		
		public void AddDefaultEndpoint() {
			try {
				session.SetRequestProxy(new ProxySettings2());
			} catch (ConnectionException ex) {
				throw new MelmeTroException(ex);
			}
		}
		
		public void AddEndpoint(string host, int port) {
			try {
				session.SetRequestProxy(new ProxySettings2((string)host, port));
			} catch (ConnectionException ex) {
				throw new MelmeTroException(ex);
			}
		}
		
		public void AddEndpointWithCredentials(string host, int port, string user, string password) {
			try {
				session.SetRequestProxy(new ProxySettings2((string)host, port, (string)user, (string)password));
			} catch (ConnectionException ex) {
				throw new MelmeTroException(ex);
			}
		}
		
		public int GetEndpointKind() {
			int result = session.GetRequestProxy().GetFrameworkLabel();
			return result;
		}
		
		public string GetEndpointKindName() {
			object result;
			try {
				int value = GetEndpointKind();
				switch (value) {
					case 0:
						result = "BASIC";
						break;
					case 1:
						result = "DIGEST";
						break;
					case 2:
						result = "PROPRIETARY";
						break;
					case 3:
						result = "NONE";
						break;
					case 4:
						result = "NTLM";
						break;
					case 5:
						result = "NEGOTIATE";
						break;
					default:
						throw new ConnectionException("The Enum value '" + value + "' is invalid.");
				}
			} catch (ConnectionException ex) {
				throw new MelmeTroException(ex);
			}
			return (string)result;
		}
		
		public void SetEndpointKind(int value) {
			try {
				session.GetRequestProxy().SetStatus((int)value);
			} catch (ConnectionException ex) {
				throw new MelmeTroException(ex);
			}
		}
		
		public void SetEndpointKindByName(string value) {
			try {
				if (value == null) {
					throw new ConnectionException("The Enum string value can't be null.");
				}
				object name = EnumParser.TrimText<string>(value, 201, 192);
				if ((object)name is string) {
					if (LookupTables.LookupTable317 == null) {
						LookupTables.LookupTable317 = new Dictionary<string, int>(6) {
							{"BASIC", 0},
							{"DIGEST", 1},
							{"PROPRIETARY", 2},
							{"NONE", 3},
							{"NTLM", 4},
							{"NEGOTIATE", 5},
						};
					}
					int index;
					if (LookupTables.LookupTable317.TryGetValue((string)name, out index)) {
						switch (index)
						{
							case 0:
								this.SetEndpointKind(0);
								return;
							case 1:
								this.SetEndpointKind(1);
								return;
							case 2:
								this.SetEndpointKind(2);
								return;
							case 3:
								this.SetEndpointKind(3);
								return;
							case 4:
								this.SetEndpointKind(4);
								return;
							case 5:
								this.SetEndpointKind(5);
								return;
						}
					}
				}
				throw new ConnectionException("The Enum string value '" + value + "' is invalid.");
			} catch (ConnectionException ex) {
				throw new MelmeTroException(ex);
			}
		}
		
		public bool IsEndpointFlagged() {
			bool result = session.GetRequestProxy().IsEnabled();
			return result;
		}
		
		public void SetEndpointFlag(bool value) {
			try {
				session.GetRequestProxy().SetEnabled((bool)value);
			} catch (ConnectionException ex) {
				throw new MelmeTroException(ex);
			}
		}
		
		public string GetEndpointName() {
			object result = session.GetRequestProxy().GetPassword();
			return (string)result;
		}
		
		public void SetEndpointName(string value) {
			try {
				session.GetRequestProxy().SetPassword((string)value);
			} catch (ConnectionException ex) {
				throw new MelmeTroException(ex);
			}
		}
		
		public int GetEndpointPort() {
			int result = session.GetRequestProxy().GetPort();
			return result;
		}
		
		public void SetEndpointPort(int value) {
			try {
				session.GetRequestProxy().SetPort((int)value);
			} catch (ConnectionException ex) {
				throw new MelmeTroException(ex);
			}
		}
		
		public string GetEndpointHost() {
			object result = session.GetRequestProxy().GetServerUrl();
			return (string)result;
		}
		
		public void SetEndpointHost(string value) {
			try {
				session.GetRequestProxy().SetServerUrl((string)value);
			} catch (ConnectionException ex) {
				throw new MelmeTroException(ex);
			}
		}
		
		public int GetEndpointMode() {
			int result = session.GetRequestProxy().GetMode();
			return result;
		}
		
		public string GetEndpointModeName() {
			object result;
			try {
				int value = GetEndpointMode();
				switch (value) {
					case 0:
						result = "AUTOMATIC";
						break;
					case 1:
						result = "ALWAYS";
						break;
					case 2:
						result = "NEVER";
						break;
					case 3:
						result = "TUNNEL";
						break;
					default:
						throw new ConnectionException("The Enum value '" + value + "' is invalid.");
				}
			} catch (ConnectionException ex) {
				throw new MelmeTroException(ex);
			}
			return (string)result;
		}
		
		public void SetEndpointMode(int value) {
			try {
				session.GetRequestProxy().SetMode((int)value);
			} catch (ConnectionException ex) {
				throw new MelmeTroException(ex);
			}
		}
		
		public void SetEndpointModeByName(string value) {
			try {
				if (value == null) {
					throw new ConnectionException("The Enum string value can't be null.");
				}
				object name = EnumParser.TrimText<string>(value, 805, 812);
				if ((object)name is string) {
					if ((string)(object)name == "AUTOMATIC") {
						SetEndpointMode(0);
					}
					else if ((string)(object)name == "ALWAYS") {
						SetEndpointMode(1);
					}
					else if ((string)(object)name == "NEVER") {
						SetEndpointMode(2);
					}
					else if ((string)(object)name == "TUNNEL") {
						SetEndpointMode(3);
					}
					else
						throw new ConnectionException("The Enum string value '" + value + "' is invalid.");
				}
				else
					throw new ConnectionException("The Enum string value '" + value + "' is invalid.");
			} catch (ConnectionException ex) {
				throw new MelmeTroException(ex);
			}
		}
		
		public string GetEndpointTag() {
			object result = session.GetRequestProxy().GetUserName();
			return (string)result;
		}
		
		public void SetEndpointTag(string value) {
			try {
				session.GetRequestProxy().SetUserName((string)value);
			} catch (ConnectionException ex) {
				throw new MelmeTroException(ex);
			}
		}
		
		public string GetEndpointData() {
			object result = session.GetRequestReferer();
			return (string)result;
		}
		
		public void SetEndpointData(string value) {
			try {
				session.SetRequestReferer((string)value);
			} catch (ConnectionException ex) {
				throw new MelmeTroException(ex);
			}
		}
		
		public void AddEmptyCertificate() {
			try {
				session.SetTrustedServerCertificate(new CertificateRecord());
			} catch (ConnectionException ex) {
				throw new MelmeTroException(ex);
			}
		}
		
		public void AddCertificateFile(string path) {
			try {
				session.SetTrustedServerCertificate(new CertificateRecord((string)path));
			} catch (ConnectionException ex) {
				throw new MelmeTroException(ex);
			}
		}
		
		public void AddCertificateBytes(byte[] data) {
			try {
				session.SetTrustedServerCertificate(new CertificateRecord(data != null ? (byte[])data.Clone() : null));
			} catch (ConnectionException ex) {
				throw new MelmeTroException(ex);
			}
		}
		
		public void AddCertificate(int storeType, string store, string password, string subject) {
			try {
				session.SetTrustedServerCertificate(new CertificateRecord((int)storeType, (string)store, (string)password, (string)subject));
			} catch (ConnectionException ex) {
				throw new MelmeTroException(ex);
			}
		}
		
		public void AddCertificateWithBytes(int storeType, string store, string password, byte[] data) {
			try {
				session.SetTrustedServerCertificate(new CertificateRecord((int)storeType, (string)store, (string)password, data != null ? (byte[])data.Clone() : null));
			} catch (ConnectionException ex) {
				throw new MelmeTroException(ex);
			}
		}
		
		public void AddCertificateFromBytes(int storeType, byte[] store, string password, string subject) {
			try {
				session.SetTrustedServerCertificate(new CertificateRecord((int)storeType, store != null ? (byte[])store.Clone() : null, (string)password, (string)subject));
			} catch (ConnectionException ex) {
				throw new MelmeTroException(ex);
			}
		}
		
		public void AddCertificateBytePair(int storeType, byte[] store, string password, byte[] data) {
			try {
				session.SetTrustedServerCertificate(new CertificateRecord((int)storeType, store != null ? (byte[])store.Clone() : null, (string)password, data != null ? (byte[])data.Clone() : null));
			} catch (ConnectionException ex) {
				throw new MelmeTroException(ex);
			}
		}
		
		public string GetCertificateSubject() {
			object result = session.GetTrustedServerCertificate().GetValidFromText();
			return (string)result;
		}
		
		public byte[] GetCertificateData() {
			object result = (byte[])session.GetTrustedServerCertificate().GetExportData();
			return (byte[])result;
		}
		
		public void SetCertificateData(byte[] data) {
			try {
				session.GetTrustedServerCertificate().LoadFromData(data != null ? (byte[])data.Clone() : null);
			} catch (ConnectionException ex) {
				throw new MelmeTroException(ex);
			}
		}
		
		public void SetCertificateDataRange(byte[] data, int offset, int length) {
			try {
				session.GetTrustedServerCertificate().LoadFromData((byte[])EncodingHelper.SliceBytes((byte[])data, (int)offset, (int)length));
			} catch (ConnectionException ex) {
				throw new MelmeTroException(ex);
			}
		}
		
		public void SetCertificateDataText(string value) {
			try {
				session.GetTrustedServerCertificate().LoadFromData((byte[])EncodingHelper.EncodeDefault((string)value));
			} catch (ConnectionException ex) {
				throw new MelmeTroException(ex);
			}
		}
		
		public string GetCertificatePassword() {
			object result = session.GetTrustedServerCertificate().GetValidToText();
			return (string)result;
		}
		
		public string GetCertificateAlias() {
			object result = session.GetTrustedServerCertificate().GetEnhancedKeyUsage();
			return (string)result;
		}
		
		public void SetCertificatePassword(string value) {
			try {
				session.GetTrustedServerCertificate().SetEnhancedKeyUsage((string)value);
			} catch (ConnectionException ex) {
				throw new MelmeTroException(ex);
			}
		}
		
		public string GetCertificateUser() {
			object result = session.GetTrustedServerCertificate().GetSshPublicKey();
			return (string)result;
		}
		
		public string GetCertificateDomain() {
			object result = session.GetTrustedServerCertificate().GetSerialNumber();
			return (string)result;
		}
		
		public string GetCertificateThumbprint() {
			object result = session.GetTrustedServerCertificate().GetTextData();
			return (string)result;
		}
		
		public bool IsCertificateValid() {
			bool result = session.GetTrustedServerCertificate().HasPrivateKey();
			return result;
		}
		
		public string GetCertificateIssuer() {
			object result = session.GetTrustedServerCertificate().GetKeyContainer();
			return (string)result;
		}
		
		public string GetCertificateSerial() {
			object result = session.GetTrustedServerCertificate().GetCharData();
			return (string)result;
		}
		
		public string GetCertificateFriendlyName() {
			object result = session.GetTrustedServerCertificate().GetKeyAlgorithmName();
			return (string)result;
		}
		
		public void SetCertificateFriendlyName(string value) {
			try {
				session.GetTrustedServerCertificate().SetKeyAlgorithm((string)value);
			} catch (ConnectionException ex) {
				throw new MelmeTroException(ex);
			}
		}
		
		public int GetCertificateVersion() {
			int result = session.GetTrustedServerCertificate().GetVersion();
			return result;
		}
		
		public string GetCertificateKeyName() {
			object result = session.GetTrustedServerCertificate().GetFriendlyName();
			return (string)result;
		}
		
		public string GetCertificateExpiry() {
			object result = session.GetTrustedServerCertificate().GetSubjectSummary();
			return (string)result;
		}
		
		public byte[] GetCertificateRawData() {
			object result = (byte[])session.GetTrustedServerCertificate().GetStoreBytes();
			return (byte[])result;
		}
		
		public void SetCertificateRawData(byte[] data) {
			try {
				session.GetTrustedServerCertificate().SetStoreData(data != null ? (byte[])data.Clone() : null);
			} catch (ConnectionException ex) {
				throw new MelmeTroException(ex);
			}
		}
		
		public void SetCertificateRawDataRange(byte[] data, int offset, int length) {
			try {
				session.GetTrustedServerCertificate().SetStoreData((byte[])EncodingHelper.SliceBytes((byte[])data, (int)offset, (int)length));
			} catch (ConnectionException ex) {
				throw new MelmeTroException(ex);
			}
		}
		
		public void SetCertificateRawText(string value) {
			try {
				session.GetTrustedServerCertificate().SetStoreData((byte[])EncodingHelper.EncodeDefault((string)value));
			} catch (ConnectionException ex) {
				throw new MelmeTroException(ex);
			}
		}
		
		public string GetCertificateSource() {
			object result = session.GetTrustedServerCertificate().GetDotNetLabelText();
			return (string)result;
		}
		
		public void SetCertificateSource(string value) {
			try {
				session.GetTrustedServerCertificate().SetStorePath((string)value);
			} catch (ConnectionException ex) {
				throw new MelmeTroException(ex);
			}
		}
		
		public int GetCertificateStoreKind() {
			int result = session.GetTrustedServerCertificate().GetStoreType();
			return result;
		}
		
		public string GetCertificateStoreKindName() {
			object result;
			try {
				int value = this.GetCertificateStoreKind();
				switch (value) {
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
						throw new ConnectionException("The Enum value '" + value + "' is invalid.");
				}
			} catch (ConnectionException ex) {
				throw new MelmeTroException(ex);
			}
			return (string)result;
		}
		
		public void SetCertificateStoreKind(int value) {
			try {
				session.GetTrustedServerCertificate().SetStoreType((int)value);
			} catch (ConnectionException ex) {
				throw new MelmeTroException(ex);
			}
		}
		
		public void SetCertificateStoreKindByName(string value) {
			try {
				if (value == null) {
					throw new ConnectionException("The Enum string value can't be null.");
				}
				object name = EnumParser.TrimText<string>(value, 607, 598);
				if ((string)name != null) {
					if (LookupTables.LookupTable318 == null) {
						LookupTables.LookupTable318 = new Dictionary<string, int>(18) {
							{"USER", 0},
							{"MACHINE", 1},
							{"PFXFILE", 2},
							{"PFXBLOB", 3},
							{"JKSFILE", 4},
							{"JKSBLOB", 5},
							{"PEMKEY_FILE", 6},
							{"PEMKEY_BLOB", 7},
							{"PUBLIC_KEY_FILE", 8},
							{"PUBLIC_KEY_BLOB", 9},
							{"SSHPUBLIC_KEY_BLOB", 10},
							{"P7BFILE", 11},
							{"P7BBLOB", 12},
							{"SSHPUBLIC_KEY_FILE", 13},
							{"PPKFILE", 14},
							{"PPKBLOB", 15},
							{"XMLFILE", 16},
							{"XMLBLOB", 17},
						};
					}
					int index;
					if (LookupTables.LookupTable318.TryGetValue((string)name, out index)) {
						switch (index)
						{
							case 0:
								SetCertificateStoreKind(0);
								return;
							case 1:
								SetCertificateStoreKind(1);
								return;
							case 2:
								SetCertificateStoreKind(2);
								return;
							case 3:
								SetCertificateStoreKind(3);
								return;
							case 4:
								SetCertificateStoreKind(4);
								return;
							case 5:
								SetCertificateStoreKind(5);
								return;
							case 6:
								SetCertificateStoreKind(6);
								return;
							case 7:
								SetCertificateStoreKind(7);
								return;
							case 8:
								SetCertificateStoreKind(8);
								return;
							case 9:
								SetCertificateStoreKind(9);
								return;
							case 10:
								SetCertificateStoreKind(10);
								return;
							case 11:
								SetCertificateStoreKind(11);
								return;
							case 12:
								SetCertificateStoreKind(12);
								return;
							case 13:
								SetCertificateStoreKind(13);
								return;
							case 14:
								SetCertificateStoreKind(14);
								return;
							case 15:
								SetCertificateStoreKind(15);
								return;
							case 16:
								SetCertificateStoreKind(16);
								return;
							case 17:
								SetCertificateStoreKind(17);
								return;
						}
					}
				}
				throw new ConnectionException("The Enum string value '" + value + "' is invalid.");
			} catch (ConnectionException ex) {
				throw new MelmeTroException(ex);
			}
		}
		
		public string GetCertificateLocation() {
			object result = session.GetTrustedServerCertificate().GetSubjectName();
			return (string)result;
		}
		
		public void SetCertificateLocation(string value) {
			try {
				session.GetTrustedServerCertificate().LoadBySubject((string)value);
			} catch (ConnectionException ex) {
				throw new MelmeTroException(ex);
			}
		}
		
		public string GetCertificateAuthority() {
			object result = session.GetTrustedServerCertificate().GetSubjectAltNameText();
			return (string)result;
		}
		
		public string GetCertificateIdentity() {
			object result = session.GetTrustedServerCertificate().GetThumbprintText();
			return (string)result;
		}
		
		public string GetCertificateKeyId() {
			object result = session.GetTrustedServerCertificate().GetIssuerText();
			return (string)result;
		}
		
		public string GetCertificateOwner() {
			object result = session.GetTrustedServerCertificate().GetKeyUsageText();
			return (string)result;
		}
		
		public void SetCertificateOwner(string value) {
			try {
				session.GetTrustedServerCertificate().SetKeyUsageText((string)value);
			} catch (ConnectionException ex) {
				throw new MelmeTroException(ex);
			}
		}
		
		public int GetCertificateMaxLength() {
			int result = session.GetTrustedServerCertificate().GetKeyUsageFlags();
			return result;
		}
		
		public void SetCertificateMaxLength(int value) {
			try {
				session.GetTrustedServerCertificate().SetKeyUsageFlags((int)value);
			} catch (ConnectionException ex) {
				throw new MelmeTroException(ex);
			}
		}
		
		public string GetCertificateFormat() {
			object result = session.GetTrustedServerCertificate().GetPrivateKeyName();
			return (string)result;
		}
		
		public void AddEmptyKeyStore() {
			try {
				session.SetSslClientCertificate(new CertificateRecord());
			} catch (ConnectionException ex) {
				throw new MelmeTroException(ex);
			}
		}
		
		public void AddKeyStoreFile(string path) {
			try {
				session.SetSslClientCertificate(new CertificateRecord((string)path));
			} catch (ConnectionException ex) {
				throw new MelmeTroException(ex);
			}
		}
		
		public void AddKeyStoreBytes(byte[] data) {
			try {
				session.SetSslClientCertificate(new CertificateRecord(data != null ? (byte[])data.Clone() : null));
			} catch (ConnectionException ex) {
				throw new MelmeTroException(ex);
			}
		}
		
		public void AddKeyStore(int storeType, string store, string password, string subject) {
			try {
				session.SetSslClientCertificate(new CertificateRecord((int)storeType, (string)store, (string)password, (string)subject));
			} catch (ConnectionException ex) {
				throw new MelmeTroException(ex);
			}
		}
		
		public void AddKeyStoreWithBytes(int storeType, string store, string password, byte[] data) {
			try {
				session.SetSslClientCertificate(new CertificateRecord((int)storeType, (string)store, (string)password, data != null ? (byte[])data.Clone() : null));
			} catch (ConnectionException ex) {
				throw new MelmeTroException(ex);
			}
		}
		
		public void AddKeyStoreFromBytes(int storeType, byte[] store, string password, string subject) {
			try {
				session.SetSslClientCertificate(new CertificateRecord((int)storeType, store != null ? (byte[])store.Clone() : null, (string)password, (string)subject));
			} catch (ConnectionException ex) {
				throw new MelmeTroException(ex);
			}
		}
		
		public void AddKeyStoreBytePair(int storeType, byte[] store, string password, byte[] data) {
			try {
				session.SetSslClientCertificate(new CertificateRecord((int)storeType, store != null ? (byte[])store.Clone() : null, (string)password, data != null ? (byte[])data.Clone() : null));
			} catch (ConnectionException ex) {
				throw new MelmeTroException(ex);
			}
		}
		
		public string GetSecondaryCertificateSubject() {
			object result = session.GetSslClientCertificate().GetValidFromText();
			return (string)result;
		}
		
		public byte[] GetSecondaryCertificateData() {
			object result = (byte[])session.GetSslClientCertificate().GetExportData();
			return (byte[])result;
		}
		
		public void SetSecondaryCertificateData(byte[] data) {
			try {
				session.GetSslClientCertificate().LoadFromData(data != null ? (byte[])data.Clone() : null);
			} catch (ConnectionException ex) {
				throw new MelmeTroException(ex);
			}
		}
		
		public void SetSecondaryCertificateDataRange(byte[] data, int offset, int length) {
			try {
				session.GetSslClientCertificate().LoadFromData((byte[])EncodingHelper.SliceBytes((byte[])data, (int)offset, (int)length));
			} catch (ConnectionException ex) {
				throw new MelmeTroException(ex);
			}
		}
		
		public void SetSecondaryCertificateDataText(string value) {
			try {
				session.GetSslClientCertificate().LoadFromData((byte[])EncodingHelper.EncodeDefault((string)value));
			} catch (ConnectionException ex) {
				throw new MelmeTroException(ex);
			}
		}
		
		public string GetSecondaryCertificatePassword() {
			object result = session.GetSslClientCertificate().GetValidToText();
			return (string)result;
		}
		
		public string GetSecondaryCertificateAlias() {
			object result = session.GetSslClientCertificate().GetEnhancedKeyUsage();
			return (string)result;
		}
		
		public void SetSecondaryCertificatePassword(string value) {
			try {
				session.GetSslClientCertificate().SetEnhancedKeyUsage((string)value);
			} catch (ConnectionException ex) {
				throw new MelmeTroException(ex);
			}
		}
		
		public string GetSecondaryCertificateUser() {
			object result = session.GetSslClientCertificate().GetSshPublicKey();
			return (string)result;
		}
		
		public string GetSecondaryCertificateDomain() {
			object result = session.GetSslClientCertificate().GetSerialNumber();
			return (string)result;
		}
		
		public string GetSecondaryCertificateThumbprint() {
			object result = session.GetSslClientCertificate().GetTextData();
			return (string)result;
		}
		
		public bool IsSecondaryCertificateValid() {
			bool result = session.GetSslClientCertificate().HasPrivateKey();
			return result;
		}
		
		public string GetSecondaryCertificateIssuer() {
			object result = session.GetSslClientCertificate().GetKeyContainer();
			return (string)result;
		}
		
		public string GetSecondaryCertificateSerial() {
			object result = session.GetSslClientCertificate().GetCharData();
			return (string)result;
		}
		
		public string GetSecondaryCertificateFriendlyName() {
			object result = session.GetSslClientCertificate().GetKeyAlgorithmName();
			return (string)result;
		}
		
		public void SetSecondaryCertificateFriendlyName(string value) {
			try {
				session.GetSslClientCertificate().SetKeyAlgorithm((string)value);
			} catch (ConnectionException ex) {
				throw new MelmeTroException(ex);
			}
		}
		
		public int GetSecondaryCertificateVersion() {
			int result = session.GetSslClientCertificate().GetVersion();
			return result;
		}
		
		public string GetSecondaryCertificateKeyName() {
			object result = session.GetSslClientCertificate().GetFriendlyName();
			return (string)result;
		}
		
		public string GetSecondaryCertificateExpiry() {
			object result = session.GetSslClientCertificate().GetSubjectSummary();
			return (string)result;
		}
		
		public byte[] GetSecondaryCertificateRawData() {
			object result = (byte[])session.GetSslClientCertificate().GetStoreBytes();
			return (byte[])result;
		}
		
		public void SetSecondaryCertificateRawData(byte[] data) {
			try {
				session.GetSslClientCertificate().SetStoreData(data != null ? (byte[])data.Clone() : null);
			} catch (ConnectionException ex) {
				throw new MelmeTroException(ex);
			}
		}
		
		public void SetSecondaryCertificateRawDataRange(byte[] data, int offset, int length) {
			try {
				session.GetSslClientCertificate().SetStoreData((byte[])EncodingHelper.SliceBytes((byte[])data, (int)offset, (int)length));
			} catch (ConnectionException ex) {
				throw new MelmeTroException(ex);
			}
		}
		
		public void SetSecondaryCertificateRawText(string value) {
			try {
				session.GetSslClientCertificate().SetStoreData((byte[])EncodingHelper.EncodeDefault((string)value));
			} catch (ConnectionException ex) {
				throw new MelmeTroException(ex);
			}
		}
		
		public string GetSecondaryCertificateSource() {
			object result = session.GetSslClientCertificate().GetDotNetLabelText();
			return (string)result;
		}
		
		public void SetSecondaryCertificateSource(string value) {
			try {
				session.GetSslClientCertificate().SetStorePath((string)value);
			} catch (ConnectionException ex) {
				throw new MelmeTroException(ex);
			}
		}
		
		public int GetSecondaryCertificateStoreKind() {
			int result = session.GetSslClientCertificate().GetStoreType();
			return result;
		}
		
		public string GetSecondaryCertificateStoreKindName() {
			object result;
			try {
				int value = this.GetSecondaryCertificateStoreKind();
				switch (value) {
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
						throw new ConnectionException("The Enum value '" + value + "' is invalid.");
				}
			} catch (ConnectionException ex) {
				throw new MelmeTroException(ex);
			}
			return (string)result;
		}
		
		public void SetSecondaryCertificateStoreKind(int value) {
			try {
				session.GetSslClientCertificate().SetStoreType((int)value);
			} catch (ConnectionException ex) {
				throw new MelmeTroException(ex);
			}
		}
		
		public void SetSecondaryCertificateStoreKindByName(string value) {
			try {
				if (value == null) {
					throw new ConnectionException("The Enum string value can't be null.");
				}
				object name = EnumParser.TrimText<string>(value, 559, 550);
				if ((string)name != null) {
					if (LookupTables.LookupTable319 == null) {
						LookupTables.LookupTable319 = new Dictionary<string, int>(18) {
							{"USER", 0},
							{"MACHINE", 1},
							{"PFXFILE", 2},
							{"PFXBLOB", 3},
							{"JKSFILE", 4},
							{"JKSBLOB", 5},
							{"PEMKEY_FILE", 6},
							{"PEMKEY_BLOB", 7},
							{"PUBLIC_KEY_FILE", 8},
							{"PUBLIC_KEY_BLOB", 9},
							{"SSHPUBLIC_KEY_BLOB", 10},
							{"P7BFILE", 11},
							{"P7BBLOB", 12},
							{"SSHPUBLIC_KEY_FILE", 13},
							{"PPKFILE", 14},
							{"PPKBLOB", 15},
							{"XMLFILE", 16},
							{"XMLBLOB", 17},
						};
					}
					int index;
					if (LookupTables.LookupTable319.TryGetValue((string)name, out index)) {
						switch (index)
						{
							case 0:
								SetSecondaryCertificateStoreKind(0);
								return;
							case 1:
								SetSecondaryCertificateStoreKind(1);
								return;
							case 2:
								SetSecondaryCertificateStoreKind(2);
								return;
							case 3:
								SetSecondaryCertificateStoreKind(3);
								return;
							case 4:
								SetSecondaryCertificateStoreKind(4);
								return;
							case 5:
								SetSecondaryCertificateStoreKind(5);
								return;
							case 6:
								SetSecondaryCertificateStoreKind(6);
								return;
							case 7:
								SetSecondaryCertificateStoreKind(7);
								return;
							case 8:
								SetSecondaryCertificateStoreKind(8);
								return;
							case 9:
								SetSecondaryCertificateStoreKind(9);
								return;
							case 10:
								SetSecondaryCertificateStoreKind(10);
								return;
							case 11:
								SetSecondaryCertificateStoreKind(11);
								return;
							case 12:
								SetSecondaryCertificateStoreKind(12);
								return;
							case 13:
								SetSecondaryCertificateStoreKind(13);
								return;
							case 14:
								SetSecondaryCertificateStoreKind(14);
								return;
							case 15:
								SetSecondaryCertificateStoreKind(15);
								return;
							case 16:
								SetSecondaryCertificateStoreKind(16);
								return;
							case 17:
								SetSecondaryCertificateStoreKind(17);
								return;
						}
					}
				}
				throw new ConnectionException("The Enum string value '" + value + "' is invalid.");
			} catch (ConnectionException ex) {
				throw new MelmeTroException(ex);
			}
		}
		
		public string GetSecondaryCertificateLocation() {
			object result = session.GetSslClientCertificate().GetSubjectName();
			return (string)result;
		}
		
		public void SetSecondaryCertificateLocation(string value) {
			try {
				session.GetSslClientCertificate().LoadBySubject((string)value);
			} catch (ConnectionException ex) {
				throw new MelmeTroException(ex);
			}
		}
		
		public string GetSecondaryCertificateAuthority() {
			object result = session.GetSslClientCertificate().GetSubjectAltNameText();
			return (string)result;
		}
		
		public string GetSecondaryCertificateIdentity() {
			object result = session.GetSslClientCertificate().GetThumbprintText();
			return (string)result;
		}
		
		public string GetSecondaryCertificateKeyId() {
			object result = session.GetSslClientCertificate().GetIssuerText();
			return (string)result;
		}
		
		public string GetSecondaryCertificateOwner() {
			object result = session.GetSslClientCertificate().GetKeyUsageText();
			return (string)result;
		}
		
		public void SetSecondaryCertificateOwner(string value) {
			try {
				session.GetSslClientCertificate().SetKeyUsageText((string)value);
			} catch (ConnectionException ex) {
				throw new MelmeTroException(ex);
			}
		}
		
		public int GetSecondaryCertificateMaxLength() {
			int result = session.GetSslClientCertificate().GetKeyUsageFlags();
			return result;
		}
		
		public void SetSecondaryCertificateMaxLength(int value) {
			try {
				session.GetSslClientCertificate().SetKeyUsageFlags((int)value);
			} catch (ConnectionException ex) {
				throw new MelmeTroException(ex);
			}
		}
		
		public string GetSecondaryCertificateFormat() {
			object result = session.GetSslClientCertificate().GetPrivateKeyName();
			return (string)result;
		}
		
		public string GetTertiaryCertificateSubject() {
			object result = session.GetPeerCertificate().GetValidFromText();
			return (string)result;
		}
		
		public byte[] GetTertiaryCertificateData() {
			object result = (byte[])session.GetPeerCertificate().GetExportData();
			return (byte[])result;
		}
		
		public void SetTertiaryCertificateData(byte[] data) {
			try {
				session.GetPeerCertificate().LoadFromData(data != null ? (byte[])data.Clone() : null);
			} catch (ConnectionException ex) {
				throw new MelmeTroException(ex);
			}
		}
		
		public void SetTertiaryCertificateDataRange(byte[] data, int offset, int length) {
			try {
				session.GetPeerCertificate().LoadFromData((byte[])EncodingHelper.SliceBytes((byte[])data, (int)offset, (int)length));
			} catch (ConnectionException ex) {
				throw new MelmeTroException(ex);
			}
		}
		
		public void SetTertiaryCertificateDataText(string value) {
			try {
				session.GetPeerCertificate().LoadFromData((byte[])EncodingHelper.EncodeDefault((string)value));
			} catch (ConnectionException ex) {
				throw new MelmeTroException(ex);
			}
		}
		
		public string GetTertiaryCertificatePassword() {
			object result = session.GetPeerCertificate().GetValidToText();
			return (string)result;
		}
		
		public string GetTertiaryCertificateAlias() {
			object result = session.GetPeerCertificate().GetEnhancedKeyUsage();
			return (string)result;
		}
		
		public void SetTertiaryCertificatePassword(string value) {
			try {
				session.GetPeerCertificate().SetEnhancedKeyUsage((string)value);
			} catch (ConnectionException ex) {
				throw new MelmeTroException(ex);
			}
		}
		
		public string GetTertiaryCertificateUser() {
			object result = session.GetPeerCertificate().GetSshPublicKey();
			return (string)result;
		}
		
		public string GetTertiaryCertificateDomain() {
			object result = session.GetPeerCertificate().GetSerialNumber();
			return (string)result;
		}
		
		public string GetTertiaryCertificateThumbprint() {
			object result = session.GetPeerCertificate().GetTextData();
			return (string)result;
		}
		
		public bool IsTertiaryCertificateValid() {
			bool result = session.GetPeerCertificate().HasPrivateKey();
			return result;
		}
		
		public string GetTertiaryCertificateIssuer() {
			object result = session.GetPeerCertificate().GetKeyContainer();
			return (string)result;
		}
		
		public string GetTertiaryCertificateSerial() {
			object result = session.GetPeerCertificate().GetCharData();
			return (string)result;
		}
		
		public string GetTertiaryCertificateFriendlyName() {
			object result = session.GetPeerCertificate().GetKeyAlgorithmName();
			return (string)result;
		}
		
		public void SetTertiaryCertificateFriendlyName(string value) {
			try {
				session.GetPeerCertificate().SetKeyAlgorithm((string)value);
			} catch (ConnectionException ex) {
				throw new MelmeTroException(ex);
			}
		}
		
		public int GetTertiaryCertificateVersion() {
			int result = session.GetPeerCertificate().GetVersion();
			return result;
		}
		
		public string GetTertiaryCertificateKeyName() {
			object result = session.GetPeerCertificate().GetFriendlyName();
			return (string)result;
		}
		
		public string GetTertiaryCertificateExpiry() {
			object result = session.GetPeerCertificate().GetSubjectSummary();
			return (string)result;
		}
		
		public byte[] GetTertiaryCertificateRawData() {
			object result = (byte[])session.GetPeerCertificate().GetStoreBytes();
			return (byte[])result;
		}
		
		public void SetTertiaryCertificateRawData(byte[] data) {
			try {
				session.GetPeerCertificate().SetStoreData(data != null ? (byte[])data.Clone() : null);
			} catch (ConnectionException ex) {
				throw new MelmeTroException(ex);
			}
		}
		
		public void SetTertiaryCertificateRawDataRange(byte[] data, int offset, int length) {
			try {
				session.GetPeerCertificate().SetStoreData((byte[])EncodingHelper.SliceBytes((byte[])data, (int)offset, (int)length));
			} catch (ConnectionException ex) {
				throw new MelmeTroException(ex);
			}
		}
		
		public void SetTertiaryCertificateRawText(string value) {
			try {
				session.GetPeerCertificate().SetStoreData((byte[])EncodingHelper.EncodeDefault((string)value));
			} catch (ConnectionException ex) {
				throw new MelmeTroException(ex);
			}
		}
		
		public string GetTertiaryCertificateSource() {
			object result = session.GetPeerCertificate().GetDotNetLabelText();
			return (string)result;
		}
		
		public void SetTertiaryCertificateSource(string value) {
			try {
				session.GetPeerCertificate().SetStorePath((string)value);
			} catch (ConnectionException ex) {
				throw new MelmeTroException(ex);
			}
		}
		
		public int GetTertiaryCertificateStoreKind() {
			int result = session.GetPeerCertificate().GetStoreType();
			return result;
		}
		
		public string GetTertiaryCertificateStoreKindName() {
			object result;
			try {
				int value = GetTertiaryCertificateStoreKind();
				switch (value) {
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
						throw new ConnectionException("The Enum value '" + value + "' is invalid.");
				}
			} catch (ConnectionException ex) {
				throw new MelmeTroException(ex);
			}
			return (string)result;
		}
		
		public void SetTertiaryCertificateStoreKind(int value) {
			try {
				session.GetPeerCertificate().SetStoreType((int)value);
			} catch (ConnectionException ex) {
				throw new MelmeTroException(ex);
			}
		}
		
		public void SetTertiaryCertificateStoreKindByName(string value) {
			try {
				if (value == null) {
					throw new ConnectionException("The Enum string value can't be null.");
				}
				object name = EnumParser.TrimText<string>(value, 861, 852);
				if ((string)name != null) {
					if (LookupTables.LookupTable320 == null) {
						LookupTables.LookupTable320 = new Dictionary<string, int>(18) {
							{"USER", 0},
							{"MACHINE", 1},
							{"PFXFILE", 2},
							{"PFXBLOB", 3},
							{"JKSFILE", 4},
							{"JKSBLOB", 5},
							{"PEMKEY_FILE", 6},
							{"PEMKEY_BLOB", 7},
							{"PUBLIC_KEY_FILE", 8},
							{"PUBLIC_KEY_BLOB", 9},
							{"SSHPUBLIC_KEY_BLOB", 10},
							{"P7BFILE", 11},
							{"P7BBLOB", 12},
							{"SSHPUBLIC_KEY_FILE", 13},
							{"PPKFILE", 14},
							{"PPKBLOB", 15},
							{"XMLFILE", 16},
							{"XMLBLOB", 17},
						};
					}
					int index;
					if (LookupTables.LookupTable320.TryGetValue((string)name, out index)) {
						switch (index)
						{
							case 0:
								this.SetTertiaryCertificateStoreKind(0);
								return;
							case 1:
								this.SetTertiaryCertificateStoreKind(1);
								return;
							case 2:
								this.SetTertiaryCertificateStoreKind(2);
								return;
							case 3:
								this.SetTertiaryCertificateStoreKind(3);
								return;
							case 4:
								this.SetTertiaryCertificateStoreKind(4);
								return;
							case 5:
								this.SetTertiaryCertificateStoreKind(5);
								return;
							case 6:
								this.SetTertiaryCertificateStoreKind(6);
								return;
							case 7:
								this.SetTertiaryCertificateStoreKind(7);
								return;
							case 8:
								this.SetTertiaryCertificateStoreKind(8);
								return;
							case 9:
								this.SetTertiaryCertificateStoreKind(9);
								return;
							case 10:
								this.SetTertiaryCertificateStoreKind(10);
								return;
							case 11:
								this.SetTertiaryCertificateStoreKind(11);
								return;
							case 12:
								this.SetTertiaryCertificateStoreKind(12);
								return;
							case 13:
								this.SetTertiaryCertificateStoreKind(13);
								return;
							case 14:
								this.SetTertiaryCertificateStoreKind(14);
								return;
							case 15:
								this.SetTertiaryCertificateStoreKind(15);
								return;
							case 16:
								this.SetTertiaryCertificateStoreKind(16);
								return;
							case 17:
								this.SetTertiaryCertificateStoreKind(17);
								return;
						}
					}
				}
				throw new ConnectionException("The Enum string value '" + value + "' is invalid.");
			} catch (ConnectionException ex) {
				throw new MelmeTroException(ex);
			}
		}
		
		public string GetTertiaryCertificateLocation() {
			object result = session.GetPeerCertificate().GetSubjectName();
			return (string)result;
		}
		
		public void SetTertiaryCertificateLocation(string value) {
			try {
				session.GetPeerCertificate().LoadBySubject((string)value);
			} catch (ConnectionException ex) {
				throw new MelmeTroException(ex);
			}
		}
		
		public string GetTertiaryCertificateAuthority() {
			object result = session.GetPeerCertificate().GetSubjectAltNameText();
			return (string)result;
		}
		
		public string GetTertiaryCertificateIdentity() {
			object result = session.GetPeerCertificate().GetThumbprintText();
			return (string)result;
		}
		
		public string GetTertiaryCertificateKeyId() {
			object result = session.GetPeerCertificate().GetIssuerText();
			return (string)result;
		}
		
		public string GetTertiaryCertificateOwner() {
			object result = session.GetPeerCertificate().GetKeyUsageText();
			return (string)result;
		}
		
		public void SetTertiaryCertificateOwner(string value) {
			try {
				session.GetPeerCertificate().SetKeyUsageText((string)value);
			} catch (ConnectionException ex) {
				throw new MelmeTroException(ex);
			}
		}
		
		public int GetTertiaryCertificateMaxLength() {
			int result = session.GetPeerCertificate().GetKeyUsageFlags();
			return result;
		}
		
		public void SetTertiaryCertificateMaxLength(int value) {
			try {
				session.GetPeerCertificate().SetKeyUsageFlags((int)value);
			} catch (ConnectionException ex) {
				throw new MelmeTroException(ex);
			}
		}
		
		public string GetTertiaryCertificateFormat() {
			object result = session.GetPeerCertificate().GetPrivateKeyName();
			return (string)result;
		}
		
		public string GetRawValue() {
			object result = session.GetStatusLine();
			return (string)result;
		}
		
		public int GetRawCount() {
			int result = session.GetTimeoutSeconds();
			return result;
		}
		
		public void SetRawCount(int value) {
			try {
				session.SetTimeout((int)value);
			} catch (ConnectionException ex) {
				throw new MelmeTroException(ex);
			}
		}
		
		public byte[] GetRawData() {
			object result = (byte[])session.GetReceivedBytes();
			return (byte[])result;
		}
		
		public long GetRawLong() {
			long result = session.GetStartOffset();
			return result;
		}
		
		public void SetRawLong(long value) {
			try {
				session.SetStartOffset((long)value);
			} catch (ConnectionException ex) {
				throw new MelmeTroException(ex);
			}
		}
		
		public string GetRawName() {
			object result = session.GetResponseHeaderText();
			return (string)result;
		}
		
		public string GetRawText() {
			object result = session.GetTargetUrl();
			return (string)result;
		}
		
		public void SetRawText(string value) {
			try {
				session.SetTargetUrl((string)value);
			} catch (ConnectionException ex) {
				throw new MelmeTroException(ex);
			}
		}
		
		public string GetRawTag() {
			object result = session.GetRequestUser();
			return (string)result;
		}
		
		public void SetRawTag(string value) {
			try {
				session.SetRequestUser((string)value);
			} catch (ConnectionException ex) {
				throw new MelmeTroException(ex);
			}
		}
		
		public void SetRawPair(string name, string value) {
			try {
				session.h((string)name, (string)value);
			} catch (ConnectionException ex) {
				throw new MelmeTroException(ex);
			}
		}
		
		public void SetRawKeyValue(string name, string value) {
			try {
				session.AddFileVar((string)name, (string)value);
			} catch (ConnectionException ex) {
				throw new MelmeTroException(ex);
			}
		}
		
		public void SetRawNamedValue(string name, string value) {
			try {
				session.AddFormVar((string)name, (string)value);
			} catch (ConnectionException ex) {
				throw new MelmeTroException(ex);
			}
		}
		
		public string ResolveRawValue(string name) {
			object result;
			try {
				result = (string)session.GetConfigValue((string)name);
			} catch (ConnectionException ex) {
				throw new MelmeTroException(ex);
			}
			return (string)result;
		}
		
		public void InitializeRaw() {
			try {
				session.WaitShort();
			} catch (ConnectionException ex) {
				throw new MelmeTroException(ex);
			}
		}
		
		public void ResetRaw() {
			try {
				session.Finish();
			} catch (ConnectionException ex) {
				throw new MelmeTroException(ex);
			}
		}
		
		public void ApplyRaw() {
			try {
				session.Reset();
			} catch (ConnectionException ex) {
				throw new MelmeTroException(ex);
			}
		}
		
		public void CommitRaw() {
			try {
				session.SendMultipart();
			} catch (ConnectionException ex) {
				throw new MelmeTroException(ex);
			}
		}
		
		public void SetRawSource(string url) {
			try {
				session.SendToUrl((string)url);
			} catch (ConnectionException ex) {
				throw new MelmeTroException(ex);
			}
		}
		
		public virtual void OnProgress(int code, string text) {
			if (listener != null) {
				listener.OnMessage(code, text);
			}
		}
		
		public virtual void OnMessage(string name, int code, string text) {
			if (listener != null) {
				listener.OnRecord(name, code, text);
			}
		}
		
		public virtual void OnWarning(int code, string text) {
			if (listener != null) {
				listener.OnStatus(code, text);
			}
		}
		
		public virtual void OnClosed(int code) {
			if (listener != null) {
				listener.OnCode(code);
			}
		}
		
		public virtual void OnSessionOpened(int code, string text) {
			if (listener != null) {
				listener.OnError(code, text);
			}
		}
		
		public virtual void OnNotice(string name, string text) {
			if (listener != null) {
				listener.OnPair(name, text);
			}
		}
		
		public virtual void OnFlagsReceived(string text, bool[] flags) {
			if (listener != null) {
				listener.OnFlags(text, flags);
			}
		}
		
		public virtual void OnComplete(string first, string second, string third, string fourth, string fifth, bool flag) {
			if (listener != null) {
				listener.OnDetails(first, second, third, fourth, fifth, flag);
			}
		}
		
		public virtual void OnPayloadPrepared(byte[] data, string first, string second, string third, bool[] flags) {
			if (listener != null) {
				listener.OnPayload(data, first, second, third, flags);
			}
		}
		
		public virtual void OnNameChanged(string text) {
			if (listener != null) {
				listener.OnText(text);
			}
		}
		
		public virtual void OnAbort(int code) {
			if (listener != null) {
				listener.OnCount(code);
			}
		}
		
		public virtual void OnFileReceived(string name, int code, string text) {
			if (listener != null) {
				listener.OnEntry(name, code, text);
			}
		}
		
		public virtual void OnDataBlock(int code, long position, int length, byte[] data) {
			if (listener != null) {
				listener.OnChunk(code, position, length, data);
			}
		}
		
		public virtual void OnError(int code) {
			if (listener != null) {
				listener.OnEnd(code);
			}
		}

		void IClientSession.J(byte[] certificate, string subject, string issuer, string status, bool[] accept)
		{
			OnPayloadPrepared(certificate, subject, issuer, status, accept);
		}

		void IClientSession.uN(string message)
		{
			OnNameChanged(message);
		}
	}
}
