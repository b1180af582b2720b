using System;
using System.Collections;
using System.Collections.Generic;
using MelmeTro.PortOps;

namespace QuadeRix {
	internal class ConnectionSettings6 : SessionBase3, IDocumentWriter2, IClientSession, IDisposable {
		public const int StateIdle = 0;
		public const int StateConnecting = 1;
		public const int StateConnected = 2;
		public const int StateClosing = 3;
		public const int StateFailed = 4;
		public const int StateReconnecting = 5;
		public const int StateAborted = 6;
		public const int LevelNone = 0;
		public const int LevelBasic = 1;
		public const int LevelFull = 2;

		MelmeTroSessionState _module;
		ChannelBase.ContextHolder _eventInfo;

		public ConnectionSettings6() : this(null){
		}

		public ConnectionSettings6(ISessionChannelSink sink) {
			_eventInfo = new ChannelBase.ContextHolder();
			_module = null;
			ISessionChannelSink cb_args = null;
			_eventInfo.context = cb_args;
			ISessionChannelSink given_sink = sink;
			_eventInfo.context = given_sink;
			try {
				_module = new MelmeTroSessionState(this, this);
				_module.SetStringValue("");
				_module.SetNameValue("");
				_module.SetAuthType(0);
				_module.SetCaching(true);
				_module.SetSslMode(0);
				((TransferConnection) _module).SetTargetFilePath("");
				_module.SetRequestBody("");
				_module.SetTimeout(60);
				_module.SetTimeoutLong(0L);
				_module.SetRetryValue("");
				_module.SetRetryName("");
				_module.SetFlag(true);
				_module.SetStateValue("");
				_module.Store("");
			} catch (ConnectionException) {
			}
		}

		public new void Dispose() {
			if (_module != null) {
				_module.Dispose();
				_module = null;
			}
		}

		public void SetChannelSink(ISessionChannelSink sink) {
			ISessionChannelSink cb_args = sink;
			_eventInfo.context = cb_args;
		}

		public new string GetStringValue() {
			string result_string = ((string)_module.GetStringValue());
			return result_string;
		}

		public new void SetStringValue(string s) {
			try {
				_module.SetStringValue(s);
			} catch (ConnectionException e) {
				ConnectionException cause = e;
				MelmeTroException wrapped = new MelmeTroException(cause);
				throw wrapped;
			}
		}

		public new string GetNameValue() {
			string s = _module.GetNameValue();
			return s;
		}

		public new void SetNameValue(string value) {
			try {
				_module.SetNameValue(value);
			} catch (ConnectionException e) {
				ConnectionException cause = e;
				MelmeTroException wrapped = new MelmeTroException(cause);
				throw wrapped;
			}
		}

		public int GetTypeIndex() {
			int i = _module.GetAuthType();
			return i;
		}

		public string GetAuthTypeName() {
			try {
				int s = GetTypeIndex();
				switch (s) {
				case 0:
					return "BASIC";
				case 1:
					return "DIGEST";
				case 2:
					return "PROPRIETARY";
				case 3:
					return "NONE";
				case 4:
					return "NTLM";
				case 5:
					return "NEGOTIATE";
				case 6:
					return "OAUTH";
				default:
					throw new ConnectionException("The Enum value '" + s + "' is invalid.");
				}
			} catch (ConnectionException e) {
				throw new MelmeTroException(e);
			}
		}

		public void SetAuthType(int authType) {
			try {
				_module.SetAuthType(authType);
			} catch (ConnectionException e) {
				throw new MelmeTroException(e);
			}
		}

		public void SetAuthTypeByName(string name) {
			try {
				if (name == null) {
					throw new ConnectionException("The Enum string value can't be null.");
				}
				object s = EnumParser.TrimText(name, 195, 202);
				if ((string) s != null) {
					if (LookupTables.LookupTable277 == null) {
						Dictionary<string, int> dictionary = new Dictionary<string, int>(7);
						dictionary.Add("BASIC", 0);
						dictionary.Add("DIGEST", 1);
						dictionary.Add("PROPRIETARY", 2);
						dictionary.Add("NONE", 3);
						dictionary.Add("NTLM", 4);
						dictionary.Add("NEGOTIATE", 5);
						dictionary.Add("OAUTH", 6);
						LookupTables.LookupTable277 = dictionary;
					}
					int i;
					if (LookupTables.LookupTable277.TryGetValue((string) s, out i)) {
						switch (i) {
						case 0:
							SetAuthType(0);
							return;
						case 1:
							SetAuthType(1);
							return;
						case 2:
							SetAuthType(2);
							return;
						case 3:
							SetAuthType(3);
							return;
						case 4:
							SetAuthType(4);
							return;
						case 5:
							SetAuthType(5);
							return;
						case 6:
							SetAuthType(6);
							return;
						}
					}
				}
				throw new ConnectionException("The Enum string value '" + name + "' is invalid.");
			} catch (ConnectionException e) {
				throw new MelmeTroException(e);
			}
		}

		public bool GetFlagValue() {
			bool b = _module.IsActive();
			return b;
		}

		public void SetFlagValue(bool n) {
			try {
				_module.SetCaching(n);
			} catch (ConnectionException e) {
				ConnectionException cause = e;
				MelmeTroException wrapped = new MelmeTroException(cause);
				throw wrapped;
			}
		}

		public bool GetBoolValue() {
			bool result_bool = _module.GetBoolValue();
			return result_bool;
		}

		public void SetBoolValue(bool breuse) {
			try {
				_module.SetBoolValue(breuse);
			} catch (ConnectionException e) {
				throw new MelmeTroException(e);
			}
		}

		public string GetSecondaryName() {
			string result = _module.GetSecondaryName();
			return result;
		}

		public void SetSecondaryName(string name) {
			try {
				_module.SetSecondaryName(name);
			} catch (ConnectionException e) {
				throw new MelmeTroException(e);
			}
		}

		public void RemoveListEntry(int index) {
			((ArrayList)_module.GetListEntries()).RemoveAt(index);
		}

		public void ClearListEntries() {
			((ArrayList)_module.GetListEntries()).Clear();
		}

		public void AddEmptyListEntry() {
			((ArrayList)_module.GetListEntries()).Add(new Cookie());
		}

		public void AddListEntry(string name, string value) {
			((ArrayList)_module.GetListEntries()).Add(new Cookie(name, value));
		}

		public int GetListCount() {
			int i = ((ArrayList)_module.GetListEntries()).Count;
			return i;
		}

		public string GetListKey(int index) {
			string result = ((Cookie)((ArrayList)_module.GetListEntries())[index]).GetDomain();
			return result;
		}

		public string GetListValue(int index) {
			string result = ((Cookie)((ArrayList)_module.GetListEntries())[index]).GetExpires();
			return result;
		}

		public string GetListLabel(int index) {
			string result = ((Cookie)((ArrayList)_module.GetListEntries())[index]).GetName();
			return result;
		}

		public void SetListKey(int index, string value) {
			try {
				((Cookie)((ArrayList)_module.GetListEntries())[index]).SetName(value);
			} catch (ConnectionException ex) {
				ConnectionException cause = ex;
				MelmeTroException wrapped = new MelmeTroException(cause);
				throw wrapped;
			}
		}

		public string GetListExtra(int index) {
			string result = ((Cookie)((ArrayList)_module.GetListEntries())[index]).GetFrameworkLabel();
			return result;
		}

		public bool GetListFlag(int index) {
			bool result = ((Cookie)((ArrayList)_module.GetListEntries())[index]).GetSecure();
			return result;
		}

		public string GetListAlias(int index) {
			string result = ((Cookie)((ArrayList)_module.GetListEntries())[index]).GetValue();
			return result;
		}

		public void SetListValue(int index, string value) {
			try {
				((Cookie)((ArrayList)_module.GetListEntries())[index]).SetValue(value);
			} catch (ConnectionException ex) {
				ConnectionException cause = ex;
				MelmeTroException wrapped = new MelmeTroException(cause);
				throw wrapped;
			}
		}

		public void ClearDefaults() {
			try {
				_module.SetFirewall(new FirewallSettings());
			} catch (ConnectionException e) {
				throw new MelmeTroException(e);
			}
		}

		public bool GetSecureFlag() {
			bool result = _module.GetFirewall().GetFrameworkLabel();
			return result;
		}

		public void SetSecureFlag(bool value) {
			try {
				_module.GetFirewall().SetAutoDetect(value);
			} catch (ConnectionException ex) {
				throw new MelmeTroException(ex);
			}
		}

		public int GetProxyType() {
			int result = _module.GetFirewall().GetFirewallType();
			return result;
		}

		public string GetProxyTypeName() {
			try {
				int proxyType = GetProxyType();
				switch (proxyType) {
				case 0:
					return "NONE";
				case 1:
					return "TUNNEL";
				case 2:
					return "SOCKS4";
				case 3:
					return "SOCKS5";
				default:
					throw new ConnectionException("The Enum value '" + proxyType + "' is invalid.");
				}
			} catch (ConnectionException ex) {
				throw new MelmeTroException(ex);
			}
		}

		public void SetProxyType(int proxyType) {
			try {
				_module.GetFirewall().SetFirewallType(proxyType);
			} catch (ConnectionException ex) {
				throw new MelmeTroException(ex);
			}
		}

		public void SetProxyTypeByName(string name) {
			try {
				if (name == null) {
					throw new ConnectionException("The Enum string value can't be null.");
				}
				object trimmed = EnumParser.TrimText(name, 884, 893);
				if (trimmed is string) {
					if (SendFileOpBase.AreEqual((string) trimmed, "NONE", 'ʇ', 'ʺ')) {
						this.SetProxyType(0);
					} else {
						if (SendFileOpBase.AreEqual((string) trimmed, "TUNNEL", 'Ø', 'å')) {
							this.SetProxyType(1);
						} else {
							if (SendFileOpBase.AreEqual((string) trimmed, "SOCKS4", 'e', 'X')) {
								this.SetProxyType(2);
							} else {
								if (SendFileOpBase.AreEqual((string) trimmed, "SOCKS5", 'ɭ', 'ɐ')) {
									this.SetProxyType(3);
								} else {
									throw new ConnectionException("The Enum string value '" + name + "' is invalid.");
								}
							}
						}
					}
				} else {
					throw new ConnectionException("The Enum string value '" + name + "' is invalid.");
				}
			} catch (ConnectionException ex) {
				throw new MelmeTroException(ex);
			}
		}

		public string GetProxyServer() {
			string result = _module.GetFirewall().GetHost();
			return result;
		}

		public void SetProxyServer(string value) {
			try {
				_module.GetFirewall().SetHost(value);
			} catch (ConnectionException ex) {
				throw new MelmeTroException(ex);
			}
		}

		public string GetProxyUser() {
			string result = _module.GetFirewall().GetPassword();
			return result;
		}

		public void SetProxyUser(string value) {
			try {
				_module.GetFirewall().SetPassword(value);
			} catch (ConnectionException ex) {
				throw new MelmeTroException(ex);
			}
		}

		public int GetProxyPort() {
			int result = _module.GetFirewall().GetPort();
			return result;
		}

		public void SetProxyPort(int value) {
			try {
				_module.GetFirewall().SetPort(value);
			} catch (ConnectionException ex) {
				throw new MelmeTroException(ex);
			}
		}

		public string GetProxyPassword() {
			string result = _module.GetFirewall().GetUser();
			return result;
		}

		public void SetProxyPassword(string value) {
			try {
				_module.GetFirewall().SetUser(value);
			} catch (ConnectionException ex) {
				throw new MelmeTroException(ex);
			}
		}

		public int GetSslMode() {
			int result = _module.GetSslMode();
			return result;
		}

		public string GetSslModeName() {
			try {
				int s = GetSslMode();
				switch (s) {
				case 0:
					return "NEVER";
				case 1:
					return "ALWAYS";
				case 2:
					return "SAME_SCHEME";
				default:
					throw new ConnectionException("The Enum value '" + s + "' is invalid.");
				}
			} catch (ConnectionException e) {
				throw new MelmeTroException(e);
			}
		}

		public void SetSslMode(int value) {
			try {
				_module.SetSslMode(value);
			} catch (ConnectionException e) {
				throw new MelmeTroException(e);
			}
		}

		public void SetSslModeByName(string name) {
			try {
				if (name == null) {
					throw new ConnectionException("The Enum string value can't be null.");
				}
				object s = EnumParser.TrimText(name, 413, 404);
				if ((string) s != null) {
					if (SendFileOpBase.AreEqual((string) s, "NEVER", 'Ǜ', 'Ǧ')) {
						SetSslMode(0);
					} else {
						if (SendFileOpBase.AreEqual((string) s, "ALWAYS", '\u008F', '²')) {
							SetSslMode(1);
						} else {
							if (SendFileOpBase.AreEqual((string) s, "SAME_SCHEME", ':', '\u0007')) {
								SetSslMode(2);
							} else {
								throw new ConnectionException("The Enum string value '" + name + "' is invalid.");
							}
						}
					}
				} else {
					throw new ConnectionException("The Enum string value '" + name + "' is invalid.");
				}
			} catch (ConnectionException e) {
				throw new MelmeTroException(e);
			}
		}

		public string GetSslCertificate() {
			string s = _module.GetFrom();
			return s;
		}

		public void SetSslCertificate(string value) {
			try {
				_module.SetFrom(value);
			} catch (ConnectionException e) {
				ConnectionException cause = e;
				MelmeTroException wrapped = new MelmeTroException(cause);
				throw wrapped;
			}
		}

		public string GetSslKeyPath() {
			string path = _module.GetSslKeyPath();
			return path;
		}

		public void SetSslKeyPath(string p) {
			try {
				_module.SetSslKeyPath(p);
			} catch (ConnectionException e) {
				throw new MelmeTroException(e);
			}
		}

		public bool GetSslValidate() {
			bool b = _module.GetSslValidate();
			return b;
		}

		public string GetSslServerName() {
			string s = _module.GetSslServerName();
			return s;
		}

		public void SetSslServerName(string value) {
			try {
				_module.SetSslServerName(value);
			} catch (ConnectionException e) {
				throw new MelmeTroException(e);
			}
		}

		public string GetLocalAddress() {
			string result_string = ((string)((TransferConnection) _module).GetTargetFilePath());
			return result_string;
		}

		public void SetLocalAddress(string value) {
			try {
				((TransferConnection) _module).SetTargetFilePath(value);
			} catch (ConnectionException e) {
				ConnectionException cause = e;
				MelmeTroException wrapped = new MelmeTroException(cause);
				throw wrapped;
			}
		}

		public string GetUserAgent() {
			string result = _module.GetUserAgent();
			return result;
		}

		public void SetUserAgent(string value) {
			try {
				_module.SetUserAgent(value);
			} catch (ConnectionException e) {
				ConnectionException cause = e;
				MelmeTroException wrapped = new MelmeTroException(cause);
				throw wrapped;
			}
		}

		public int GetHeaderCount() {
			int count = ((ArrayList) _module.GetItems()).Count;
			return count;
		}

		public string GetHeaderName(int index) {
			string result = ((XmlAttribute) ((ArrayList)_module.GetItems())[index]).GetName();
			return result;
		}

		public void SetHeaderName(int index, string value) {
			try {
				((XmlAttribute) ((ArrayList)_module.GetItems())[index]).SetName(value);
			} catch (ConnectionException ex) {
				ConnectionException cause = ex;
				MelmeTroException wrapped = new MelmeTroException(cause);
				throw wrapped;
			}
		}

		public string GetHeaderValue(int index) {
			string result = ((XmlAttribute) ((ArrayList)_module.GetItems())[index]).GetValue();
			return result;
		}

		public void SetHeaderValue(int index, string value) {
			try {
				((XmlAttribute) ((ArrayList)_module.GetItems())[index]).SetValue(value);
			} catch (ConnectionException ex) {
				ConnectionException cause = ex;
				MelmeTroException wrapped = new MelmeTroException(cause);
				throw wrapped;
			}
		}

		public string GetCustomData() {
			string result = _module.GetCustomData();
			return result;
		}

		public void SetCustomData(string value) {
			try {
				_module.SetCustomData(value);
			} catch (ConnectionException e) {
				throw new MelmeTroException(e);
			}
		}

		public int GetCookieCount() {
			int count = ((ArrayList) _module.GetCookieList()).Count;
			return count;
		}

		public string GetCookieName(int index) {
			string result = ((TextAccumulator2) ((ArrayList)_module.GetCookieList())[index]).GetFrameworkLabel();
			return result;
		}

		public void SetCookieName(int index, string value) {
			try {
				((TextAccumulator2) ((ArrayList)_module.GetCookieList())[index]).SetText(value);
			} catch (ConnectionException ex) {
				ConnectionException cause = ex;
				MelmeTroException wrapped = new MelmeTroException(cause);
				throw wrapped;
			}
		}

		public string GetCookieValue(int index) {
			string result = ((TextAccumulator2) ((ArrayList)_module.GetCookieList())[index]).GetBuffer();
			return result;
		}

		public void SetCookieValue(int index, string value) {
			try {
				((TextAccumulator2) ((ArrayList)_module.GetCookieList())[index]).SetBuffer(value);
			} catch (ConnectionException ex) {
				ConnectionException cause = ex;
				MelmeTroException wrapped = new MelmeTroException(cause);
				throw wrapped;
			}
		}

		public string GetRequestBody() {
			string result = _module.GetRequestBody();
			return result;
		}

		public void SetRequestBody(string value) {
			try {
				_module.SetRequestBody(value);
			} catch (ConnectionException e) {
				ConnectionException cause = e;
				MelmeTroException wrapped = new MelmeTroException(cause);
				throw wrapped;
			}
		}

		public byte[] GetRawBody() {
			object i = _module.GetRawBody();
			return (byte[]) i;
		}

		public void SetRawBody(byte[] body) {
			try {
				_module.SetRawBody(body);
			} catch (ConnectionException e) {
				ConnectionException cause = e;
				MelmeTroException wrapped = new MelmeTroException(cause);
				throw wrapped;
			}
		}

		public void SetRawBodyRange(byte[] body, int offset, int length) {
			try {
				_module.SetRawBody(EncodingHelper.SliceBytes(body, offset, length));
			} catch (ConnectionException ex) {
				ConnectionException cause = ex;
				MelmeTroException wrapped = new MelmeTroException(cause);
				throw wrapped;
			}
		}

		public void SetTextBody(string body) {
			try {
				_module.SetRawBody(EncodingHelper.EncodeDefault(body));
			} catch (ConnectionException ex) {
				ConnectionException cause = ex;
				MelmeTroException wrapped = new MelmeTroException(cause);
				throw wrapped;
			}
		}

		public void ClearCertificates() {
			try {
				_module.SetProxySettings(new ProxySettings2());
			} catch (ConnectionException e) {
				throw new MelmeTroException(e);
			}
		}

		public void AddCertificate(string szServer, int szPort) {
			try {
				_module.SetProxySettings(new ProxySettings2(szServer, szPort));
			} catch (ConnectionException ex) {
				ConnectionException cause = ex;
				MelmeTroException wrapped = new MelmeTroException(cause);
				throw wrapped;
			}
		}

		public void AddCertificateDetailed(string szServer, int szPort, string szUsername, string szPassword) {
			try {
				_module.SetProxySettings(new ProxySettings2(szServer, szPort, szUsername, szPassword));
			} catch (ConnectionException ex) {
				ConnectionException cause = ex;
				MelmeTroException wrapped = new MelmeTroException(cause);
				throw wrapped;
			}
		}

		public int GetKeyStoreType() {
			int result = _module.GetProxySettings().GetFrameworkLabel();
			return result;
		}

		public string GetKeyStoreTypeName() {
			try {
				int s = GetKeyStoreType();
				switch (s) {
				case 0:
					return "BASIC";
				case 1:
					return "DIGEST";
				case 2:
					return "PROPRIETARY";
				case 3:
					return "NONE";
				case 4:
					return "NTLM";
				case 5:
					return "NEGOTIATE";
				default:
					throw new ConnectionException("The Enum value '" + s + "' is invalid.");
				}
			} catch (ConnectionException e) {
				throw new MelmeTroException(e);
			}
		}

		public void SetKeyStoreType(int value) {
			try {
				_module.GetProxySettings().SetStatus(value);
			} catch (ConnectionException ex) {
				ConnectionException cause = ex;
				MelmeTroException wrapped = new MelmeTroException(cause);
				throw wrapped;
			}
		}

		public void SetKeyStoreTypeByName(string name) {
			try {
				if (name == null) {
					throw new ConnectionException("The Enum string value can't be null.");
				}
				object trimmed = EnumParser.TrimText(name, 917, 924);
				if (trimmed is string) {
					if (LookupTables.LookupTable278 == null) {
						Dictionary<string, int> dictionary = new Dictionary<string, int>(6);
						dictionary.Add("BASIC", 0);
						dictionary.Add("DIGEST", 1);
						dictionary.Add("PROPRIETARY", 2);
						dictionary.Add("NONE", 3);
						dictionary.Add("NTLM", 4);
						dictionary.Add("NEGOTIATE", 5);
						LookupTables.LookupTable278 = dictionary;
					}
					int i;
					if (LookupTables.LookupTable278.TryGetValue((string) trimmed, out i)) {
						switch (i) {
						case 0:
							SetKeyStoreType(0);
							return;
						case 1:
							SetKeyStoreType(1);
							return;
						case 2:
							SetKeyStoreType(2);
							return;
						case 3:
							SetKeyStoreType(3);
							return;
						case 4:
							SetKeyStoreType(4);
							return;
						case 5:
							SetKeyStoreType(5);
							return;
						}
					}
				}
				throw new ConnectionException("The Enum string value '" + name + "' is invalid.");
			} catch (ConnectionException ex) {
				throw new MelmeTroException(ex);
			}
		}

		public bool GetKeyStoreFlag() {
			bool result = _module.GetProxySettings().IsEnabled();
			return result;
		}

		public void SetKeyStoreFlag(bool value) {
			try {
				_module.GetProxySettings().SetEnabled(value);
			} catch (ConnectionException ex) {
				ConnectionException cause = ex;
				MelmeTroException wrapped = new MelmeTroException(cause);
				throw wrapped;
			}
		}

		public string GetKeyStorePath() {
			string result = _module.GetProxySettings().GetPassword();
			return result;
		}

		public void SetKeyStorePath(string value) {
			try {
				_module.GetProxySettings().SetPassword(value);
			} catch (ConnectionException e) {
				ConnectionException cause = e;
				MelmeTroException wrapped = new MelmeTroException(cause);
				throw wrapped;
			}
		}

		public int GetKeyStoreSlot() {
			int result = _module.GetProxySettings().GetPort();
			return result;
		}

		public void SetKeyStoreSlot(int value) {
			try {
				_module.GetProxySettings().SetPort(value);
			} catch (ConnectionException ex) {
				ConnectionException cause = ex;
				MelmeTroException wrapped = new MelmeTroException(cause);
				throw wrapped;
			}
		}

		public string GetKeyStoreAlias() {
			string result = _module.GetProxySettings().GetServerUrl();
			return result;
		}

		public void SetKeyStoreAlias(string value) {
			try {
				_module.GetProxySettings().SetServerUrl(value);
			} catch (ConnectionException e) {
				ConnectionException cause = e;
				MelmeTroException wrapped = new MelmeTroException(cause);
				throw wrapped;
			}
		}

		public int GetAuthScheme() {
			int result = _module.GetProxySettings().GetMode();
			return result;
		}

		public string GetAuthSchemeName() {
			try {
				int s = GetAuthScheme();
				switch (s) {
				case 0:
					return "AUTOMATIC";
				case 1:
					return "ALWAYS";
				case 2:
					return "NEVER";
				case 3:
					return "TUNNEL";
				default:
					throw new ConnectionException("The Enum value '" + s + "' is invalid.");
				}
			} catch (ConnectionException e) {
				throw new MelmeTroException(e);
			}
		}

		public void SetAuthScheme(int value) {
			try {
				_module.GetProxySettings().SetMode(value);
			} catch (ConnectionException ex) {
				ConnectionException cause = ex;
				MelmeTroException wrapped = new MelmeTroException(cause);
				throw wrapped;
			}
		}

		public void SetAuthSchemeByName(string name) {
			try {
				if (name == null) {
					throw new ConnectionException("The Enum string value can't be null.");
				}
				object trimmed = EnumParser.TrimText(name, 525, 516);
				if (trimmed is string) {
					if (SendFileOpBase.AreEqual((string) trimmed, "AUTOMATIC", '\u0004', '9')) {
						SetAuthScheme(0);
					} else {
						if (SendFileOpBase.AreEqual((string) trimmed, "ALWAYS", 'ą', 'ĸ')) {
							SetAuthScheme(1);
						} else {
							if (SendFileOpBase.AreEqual((string) trimmed, "NEVER", 'σ', 'Ͼ')) {
								SetAuthScheme(2);
							} else {
								if (SendFileOpBase.AreEqual((string) trimmed, "TUNNEL", 'ä', 'Ù')) {
									SetAuthScheme(3);
								} else {
									throw new ConnectionException("The Enum string value '" + name + "' is invalid.");
								}
							}
						}
					}
				} else {
					throw new ConnectionException("The Enum string value '" + name + "' is invalid.");
				}
			} catch (ConnectionException ex) {
				throw new MelmeTroException(ex);
			}
		}

		public string GetAuthUser() {
			string result = _module.GetProxySettings().GetUserName();
			return result;
		}

		public void SetAuthUser(string value) {
			try {
				_module.GetProxySettings().SetUserName(value);
			} catch (ConnectionException e) {
				throw new MelmeTroException(e);
			}
		}

		public string GetAuthDomain() {
			string result = _module.GetAuthDomain();
			return result;
		}

		public void SetAuthDomain(string value) {
			try {
				_module.SetAuthDomain(value);
			} catch (ConnectionException e) {
				ConnectionException cause = e;
				MelmeTroException wrapped = new MelmeTroException(cause);
				throw wrapped;
			}
		}

		public void ClearKeyData() {
			try {
				_module.SetPrimaryCertificate(new CertificateRecord());
			} catch (ConnectionException e) {
				throw new MelmeTroException(e);
			}
		}

		public void SetKeyData(string altPfxPwd) {
			try {
				_module.SetPrimaryCertificate(new CertificateRecord(altPfxPwd));
			} catch (ConnectionException e) {
				ConnectionException cause = e;
				MelmeTroException wrapped = new MelmeTroException(cause);
				throw wrapped;
			}
		}

		public void SetKeyBytes(byte[] altPfxPwd) {
			try {
				_module.SetPrimaryCertificate(new CertificateRecord(altPfxPwd != null ? (byte[]) ((System.Array) altPfxPwd).Clone() : null));
			} catch (ConnectionException ex) {
				ConnectionException cause = ex;
				MelmeTroException wrapped = new MelmeTroException(cause);
				throw wrapped;
			}
		}

		public void SetKeyDetails(int first, string privKeyPath, string privKeyPassword, string encAltPassword) {
			try {
				_module.SetPrimaryCertificate(new CertificateRecord(first, privKeyPath, privKeyPassword, encAltPassword));
			} catch (ConnectionException ex) {
				ConnectionException cause = ex;
				MelmeTroException wrapped = new MelmeTroException(cause);
				throw wrapped;
			}
		}

		public void SetKeyDetailsBytes(int first, string privKeyPath, string privKeyPassword, byte[] encAltPassword) {
			try {
				_module.SetPrimaryCertificate(new CertificateRecord(first, privKeyPath, privKeyPassword, encAltPassword != null ? (byte[]) ((System.Array) encAltPassword).Clone() : null));
			} catch (ConnectionException ex) {
				ConnectionException cause = ex;
				MelmeTroException wrapped = new MelmeTroException(cause);
				throw wrapped;
			}
		}

		public void SetKeyBytesDetails(int first, byte[] privKey, string privKeyPassword, string encAltPassword) {
			try {
				_module.SetPrimaryCertificate(new CertificateRecord(first, privKey != null ? (byte[]) ((System.Array) privKey).Clone() : null, privKeyPassword, encAltPassword));
			} catch (ConnectionException ex) {
				ConnectionException cause = ex;
				MelmeTroException wrapped = new MelmeTroException(cause);
				throw wrapped;
			}
		}

		public void SetKeyBytePair(int first, byte[] privKey, string privKeyPassword, byte[] encAltPassword) {
			try {
				_module.SetPrimaryCertificate(new CertificateRecord(first, privKey != null ? (byte[]) ((System.Array) privKey).Clone() : null, privKeyPassword, encAltPassword != null ? (byte[]) ((System.Array) encAltPassword).Clone() : null));
			} catch (ConnectionException ex) {
				ConnectionException cause = ex;
				MelmeTroException wrapped = new MelmeTroException(cause);
				throw wrapped;
			}
		}

		public string GetPublicKeyName() {
			string result = _module.GetPrimaryCertificate().GetValidFromText();
			return result;
		}

		public byte[] GetPublicKeyBytes() {
			object i = _module.GetPrimaryCertificate().GetExportData();
			return i as byte[];
		}

		public void SetPublicKeyBytes(byte[] numbytes) {
			try {
				_module.GetPrimaryCertificate().LoadFromData(numbytes != null ? (byte[]) ((System.Array) numbytes).Clone() : null);
			} catch (ConnectionException ex) {
				ConnectionException cause = ex;
				MelmeTroException wrapped = new MelmeTroException(cause);
				throw wrapped;
			}
		}

		public void SetPublicKeyRange(byte[] numbytes, int start, int howmany) {
			try {
				_module.GetPrimaryCertificate().LoadFromData(EncodingHelper.SliceBytes(numbytes, start, howmany));
			} catch (ConnectionException ex) {
				ConnectionException cause = ex;
				MelmeTroException wrapped = new MelmeTroException(cause);
				throw wrapped;
			}
		}

		public void SetPublicKeyText(string numbytes) {
			try {
				_module.GetPrimaryCertificate().LoadFromData(EncodingHelper.EncodeDefault(numbytes));
			} catch (ConnectionException ex) {
				ConnectionException cause = ex;
				MelmeTroException wrapped = new MelmeTroException(cause);
				throw wrapped;
			}
		}

		public string GetPublicKeyFingerprint() {
			string result = _module.GetPrimaryCertificate().GetValidToText();
			return result;
		}

		public string GetPublicKeyAlgorithm() {
			string result = _module.GetPrimaryCertificate().GetEnhancedKeyUsage();
			return result;
		}

		public void SetPublicKeyPath(string certPath) {
			try {
				_module.GetPrimaryCertificate().SetEnhancedKeyUsage(certPath);
			} catch (ConnectionException e) {
				throw new MelmeTroException(e);
			}
		}

		public string GetPrivateKeyName() {
			string result = _module.GetPrimaryCertificate().GetSshPublicKey();
			return result;
		}

		public string GetPrivateKeyAlias() {
			string result = _module.GetPrimaryCertificate().GetSerialNumber();
			return result;
		}

		public string GetPrivateKeyPath() {
			string result = _module.GetPrimaryCertificate().GetTextData();
			return result;
		}

		public bool GetPrivateKeyFlag() {
			bool result = _module.GetPrimaryCertificate().HasPrivateKey();
			return result;
		}

		public string GetPrivateKeyFormat() {
			string result = _module.GetPrimaryCertificate().GetKeyContainer();
			return result;
		}

		public string GetPrivateKeyPassword() {
			string s = _module.GetPrimaryCertificate().GetCharData();
			return s;
		}

		public string GetPrivateKeyBlob() {
			string result = _module.GetPrimaryCertificate().GetKeyAlgorithmName();
			return result;
		}

		public void SetPrivateKeyBlob(string certPath) {
			try {
				_module.GetPrimaryCertificate().SetKeyAlgorithm(certPath);
			} catch (ConnectionException e) {
				ConnectionException cause = e;
				MelmeTroException wrapped = new MelmeTroException(cause);
				throw wrapped;
			}
		}

		public int GetPrivateKeyLength() {
			int result = _module.GetPrimaryCertificate().GetVersion();
			return result;
		}

		public string GetPrivateKeyComment() {
			string s = _module.GetPrimaryCertificate().GetFriendlyName();
			return s;
		}

		public string GetPrivateKeyHash() {
			string s = _module.GetPrimaryCertificate().GetSubjectSummary();
			return s;
		}

		public byte[] GetPrivateKeyBytes() {
			object i = _module.GetPrimaryCertificate().GetStoreBytes();
			return i as byte[];
		}

		public void SetPrivateKeyBytes(byte[] data) {
			try {
				_module.GetPrimaryCertificate().SetStoreData(data != null ? (byte[]) ((System.Array) data).Clone() : null);
			} catch (ConnectionException ex) {
				ConnectionException cause = ex;
				MelmeTroException wrapped = new MelmeTroException(cause);
				throw wrapped;
			}
		}

		public void SetPrivateKeyRange(byte[] data, int offset, int length) {
			try {
				_module.GetPrimaryCertificate().SetStoreData(EncodingHelper.SliceBytes(data, offset, length));
			} catch (ConnectionException ex) {
				ConnectionException cause = ex;
				MelmeTroException wrapped = new MelmeTroException(cause);
				throw wrapped;
			}
		}

		public void SetPrivateKeyText(string data) {
			try {
				_module.GetPrimaryCertificate().SetStoreData(EncodingHelper.EncodeDefault(data));
			} catch (ConnectionException ex) {
				ConnectionException cause = ex;
				MelmeTroException wrapped = new MelmeTroException(cause);
				throw wrapped;
			}
		}

		public string GetPrivateKeyPassphrase() {
			string result = _module.GetPrimaryCertificate().GetDotNetLabelText();
			return result;
		}

		public void SetPrivateKeyPassphrase(string keyPath) {
			try {
				_module.GetPrimaryCertificate().SetStorePath(keyPath);
			} catch (ConnectionException e) {
				throw new MelmeTroException(e);
			}
		}

		public int GetKeyFormat() {
			int result = _module.GetPrimaryCertificate().GetStoreType();
			return result;
		}

		public string GetKeyFormatName() {
			try {
				int s = GetKeyFormat();
				switch (s) {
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
					throw new ConnectionException("The Enum value '" + s + "' is invalid.");
				}
			} catch (ConnectionException e) {
				throw new MelmeTroException(e);
			}
		}

		public void SetKeyFormat(int format) {
			try {
				_module.GetPrimaryCertificate().SetStoreType(format);
			} catch (ConnectionException e) {
				ConnectionException cause = e;
				MelmeTroException wrapped = new MelmeTroException(cause);
				throw wrapped;
			}
		}

		public void SetKeyFormatByName(string name) {
			try {
				if (name == null) {
					throw new ConnectionException("The Enum string value can't be null.");
				}
				object s = EnumParser.TrimText(name, 619, 610);
				if (s is string) {
					if (LookupTables.LookupTable279 == null) {
						Dictionary<string, int> dictionary = new Dictionary<string, int>(18);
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
						LookupTables.LookupTable279 = dictionary;
					}
					int i;
					if (LookupTables.LookupTable279.TryGetValue((string) s, out i)) {
						switch (i) {
						case 0:
							SetKeyFormat(0);
							break;
						case 1:
							SetKeyFormat(1);
							break;
						case 2:
							SetKeyFormat(2);
							break;
						case 3:
							SetKeyFormat(3);
							break;
						case 4:
							SetKeyFormat(4);
							break;
						case 5:
							SetKeyFormat(5);
							break;
						case 6:
							SetKeyFormat(6);
							break;
						case 7:
							SetKeyFormat(7);
							break;
						case 8:
							SetKeyFormat(8);
							break;
						case 9:
							SetKeyFormat(9);
							break;
						case 10:
							SetKeyFormat(10);
							break;
						case 11:
							SetKeyFormat(11);
							break;
						case 12:
							SetKeyFormat(12);
							break;
						case 13:
							SetKeyFormat(13);
							break;
						case 14:
							SetKeyFormat(14);
							break;
						case 15:
							SetKeyFormat(15);
							break;
						case 16:
							SetKeyFormat(16);
							break;
						case 17:
							SetKeyFormat(17);
							break;
						default:
							throw new ConnectionException("The Enum string value '" + name + "' is invalid.");
						}
					} else {
						throw new ConnectionException("The Enum string value '" + name + "' is invalid.");
					}
				} else {
					throw new ConnectionException("The Enum string value '" + name + "' is invalid.");
				}
			} catch (ConnectionException e) {
				throw new MelmeTroException(e);
			}
		}

		public string GetKeyFingerprint() {
			string result = _module.GetPrimaryCertificate().GetSubjectName();
			return result;
		}

		public void SetKeyFingerprint(string subject) {
			try {
				_module.GetPrimaryCertificate().LoadBySubject(subject);
			} catch (ConnectionException e) {
				throw new MelmeTroException(e);
			}
		}

		public string GetKeySource() {
			string result = _module.GetPrimaryCertificate().GetSubjectAltNameText();
			return result;
		}

		public string GetKeyComment() {
			string s = _module.GetPrimaryCertificate().GetThumbprintText();
			return s;
		}

		public string GetKeyLabel() {
			string result_string = ((string)_module.GetPrimaryCertificate().GetIssuerText());
			return result_string;
		}

		public string GetKeyHash() {
			string result = _module.GetPrimaryCertificate().GetKeyUsageText();
			return result;
		}

		public void SetKeyHash(string usage) {
			try {
				_module.GetPrimaryCertificate().SetKeyUsageText(usage);
			} catch (ConnectionException e) {
				throw new MelmeTroException(e);
			}
		}

		public int GetKeyLength() {
			int result = _module.GetPrimaryCertificate().GetKeyUsageFlags();
			return result;
		}

		public void SetKeyLength(int flags) {
			try {
				_module.GetPrimaryCertificate().SetKeyUsageFlags(flags);
			} catch (ConnectionException e) {
				throw new MelmeTroException(e);
			}
		}

		public string GetKeyAlgorithm() {
			string result = _module.GetPrimaryCertificate().GetPrivateKeyName();
			return result;
		}

		public void ClearSecondaryKeyData() {
			try {
				_module.SetSecondaryCertificate(new CertificateRecord());
			} catch (ConnectionException e) {
				throw new MelmeTroException(e);
			}
		}

		public void SetSecondaryKeyData(string altPfxPwd) {
			try {
				_module.SetSecondaryCertificate(new CertificateRecord(altPfxPwd));
			} catch (ConnectionException e) {
				ConnectionException cause = e;
				MelmeTroException wrapped = new MelmeTroException(cause);
				throw wrapped;
			}
		}

		public void SetSecondaryKeyBytes(byte[] altPfxPwd) {
			try {
				_module.SetSecondaryCertificate(new CertificateRecord(altPfxPwd != null ? (byte[]) ((System.Array) altPfxPwd).Clone() : null));
			} catch (ConnectionException ex) {
				ConnectionException cause = ex;
				MelmeTroException wrapped = new MelmeTroException(cause);
				throw wrapped;
			}
		}

		public void SetSecondaryKeyDetails(int first, string privKeyPath, string privKeyPassword, string encAltPassword) {
			try {
				_module.SetSecondaryCertificate(new CertificateRecord(first, privKeyPath, privKeyPassword, encAltPassword));
			} catch (ConnectionException ex) {
				ConnectionException cause = ex;
				MelmeTroException wrapped = new MelmeTroException(cause);
				throw wrapped;
			}
		}

		public void SetSecondaryKeyDetailsBytes(int first, string privKeyPath, string privKeyPassword, byte[] encAltPassword) {
			try {
				_module.SetSecondaryCertificate(new CertificateRecord(first, privKeyPath, privKeyPassword, encAltPassword != null ? (byte[]) ((System.Array) encAltPassword).Clone() : null));
			} catch (ConnectionException ex) {
				ConnectionException cause = ex;
				MelmeTroException wrapped = new MelmeTroException(cause);
				throw wrapped;
			}
		}

		public void SetSecondaryKeyBytesDetails(int first, byte[] privKey, string privKeyPassword, string encAltPassword) {
			try {
				_module.SetSecondaryCertificate(new CertificateRecord(first, privKey != null ? (byte[]) ((System.Array) privKey).Clone() : null, privKeyPassword, encAltPassword));
			} catch (ConnectionException ex) {
				ConnectionException cause = ex;
				MelmeTroException wrapped = new MelmeTroException(cause);
				throw wrapped;
			}
		}

		public void SetSecondaryKeyBytePair(int first, byte[] privKey, string privKeyPassword, byte[] encAltPassword) {
			try {
				_module.SetSecondaryCertificate(new CertificateRecord(first, privKey != null ? (byte[]) ((System.Array) privKey).Clone() : null, privKeyPassword, encAltPassword != null ? (byte[]) ((System.Array) encAltPassword).Clone() : null));
			} catch (ConnectionException ex) {
				ConnectionException cause = ex;
				MelmeTroException wrapped = new MelmeTroException(cause);
				throw wrapped;
			}
		}

		public string GetSecondaryKeyName() {
			string result = _module.GetSecondaryCertificate().GetValidFromText();
			return result;
		}

		public byte[] GetSecondaryKeyBytes() {
			object i = _module.GetSecondaryCertificate().GetExportData();
			return (byte[]) i;
		}

		public void SetSecondaryKeyBytesValue(byte[] numbytes) {
			try {
				_module.GetSecondaryCertificate().LoadFromData(numbytes != null ? (byte[]) ((System.Array) numbytes).Clone() : null);
			} catch (ConnectionException ex) {
				ConnectionException cause = ex;
				MelmeTroException wrapped = new MelmeTroException(cause);
				throw wrapped;
			}
		}

		public void SetSecondaryKeyRange(byte[] numbytes, int start, int howmany) {
			try {
				_module.GetSecondaryCertificate().LoadFromData(EncodingHelper.SliceBytes(numbytes, start, howmany));
			} catch (ConnectionException ex) {
				ConnectionException cause = ex;
				MelmeTroException wrapped = new MelmeTroException(cause);
				throw wrapped;
			}
		}

		public void SetSecondaryKeyText(string numbytes) {
			try {
				_module.GetSecondaryCertificate().LoadFromData(EncodingHelper.EncodeDefault(numbytes));
			} catch (ConnectionException ex) {
				ConnectionException cause = ex;
				MelmeTroException wrapped = new MelmeTroException(cause);
				throw wrapped;
			}
		}

		public string GetSecondaryKeyFingerprint() {
			string result = _module.GetSecondaryCertificate().GetValidToText();
			return result;
		}

		public string GetSecondaryKeyAlgorithm() {
			string result = _module.GetSecondaryCertificate().GetEnhancedKeyUsage();
			return result;
		}

		public void SetSecondaryKeyPath(string certPath) {
			try {
				_module.GetSecondaryCertificate().SetEnhancedKeyUsage(certPath);
			} catch (ConnectionException e) {
				ConnectionException cause = e;
				MelmeTroException wrapped = new MelmeTroException(cause);
				throw wrapped;
			}
		}

		public string GetSecondaryKeyComment() {
			string result = _module.GetSecondaryCertificate().GetSshPublicKey();
			return result;
		}

		public string GetSecondaryKeyAlias() {
			string result = _module.GetSecondaryCertificate().GetSerialNumber();
			return result;
		}

		public string GetSecondaryKeyLocation() {
			string result = _module.GetSecondaryCertificate().GetTextData();
			return result;
		}

		public bool GetSecondaryKeyFlag() {
			bool result = _module.GetSecondaryCertificate().HasPrivateKey();
			return result;
		}

		public string GetSecondaryKeyFormat() {
			string result = _module.GetSecondaryCertificate().GetKeyContainer();
			return result;
		}

		public string GetSecondaryKeyPassword() {
			string s = _module.GetSecondaryCertificate().GetCharData();
			return s;
		}

		public string GetSecondaryKeyBlob() {
			string s = _module.GetSecondaryCertificate().GetKeyAlgorithmName();
			return s;
		}

		public void SetSecondaryKeyBlob(string certPath) {
			try {
				_module.GetSecondaryCertificate().SetKeyAlgorithm(certPath);
			} catch (ConnectionException e) {
				ConnectionException cause = e;
				MelmeTroException wrapped = new MelmeTroException(cause);
				throw wrapped;
			}
		}

		public int GetSecondaryKeyLength() {
			int result = _module.GetSecondaryCertificate().GetVersion();
			return result;
		}

		public string GetSecondaryKeyHeader() {
			string result = _module.GetSecondaryCertificate().GetFriendlyName();
			return result;
		}

		public string GetSecondaryKeyHash() {
			string s = _module.GetSecondaryCertificate().GetSubjectSummary();
			return s;
		}

		public byte[] GetSecondaryKeyRaw() {
			object i = _module.GetSecondaryCertificate().GetStoreBytes();
			return (byte[]) i;
		}

		public void SetSecondaryKeyRaw(byte[] data) {
			try {
				_module.GetSecondaryCertificate().SetStoreData(data != null ? (byte[]) ((System.Array) data).Clone() : null);
			} catch (ConnectionException ex) {
				ConnectionException cause = ex;
				MelmeTroException wrapped = new MelmeTroException(cause);
				throw wrapped;
			}
		}

		public void SetSecondaryKeyRawRange(byte[] data, int offset, int length) {
			try {
				_module.GetSecondaryCertificate().SetStoreData(EncodingHelper.SliceBytes(data, offset, length));
			} catch (ConnectionException ex) {
				ConnectionException cause = ex;
				MelmeTroException wrapped = new MelmeTroException(cause);
				throw wrapped;
			}
		}

		public void SetSecondaryKeyRawText(string data) {
			try {
				_module.GetSecondaryCertificate().SetStoreData(EncodingHelper.EncodeDefault(data));
			} catch (ConnectionException ex) {
				ConnectionException cause = ex;
				MelmeTroException wrapped = new MelmeTroException(cause);
				throw wrapped;
			}
		}

		public string GetSecondaryKeyDigest() {
			string result = _module.GetSecondaryCertificate().GetDotNetLabelText();
			return result;
		}

		public void SetSecondaryKeyDigest(string keyPath) {
			try {
				_module.GetSecondaryCertificate().SetStorePath(keyPath);
			} catch (ConnectionException e) {
				ConnectionException cause = e;
				MelmeTroException wrapped = new MelmeTroException(cause);
				throw wrapped;
			}
		}

		public int GetSecondaryKeyType() {
			int result = _module.GetSecondaryCertificate().GetStoreType();
			return result;
		}

		public string GetSecondaryKeyTypeName() {
			try {
				int s = GetSecondaryKeyType();
				switch (s) {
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
					throw new ConnectionException("The Enum value '" + s + "' is invalid.");
				}
			} catch (ConnectionException e) {
				throw new MelmeTroException(e);
			}
		}

		public void SetSecondaryKeyType(int format) {
			try {
				_module.GetSecondaryCertificate().SetStoreType(format);
			} catch (ConnectionException e) {
				throw new MelmeTroException(e);
			}
		}

		public void SetSecondaryKeyTypeByName(string name) {
			try {
				if (name == null) {
					throw new ConnectionException("The Enum string value can't be null.");
				}
				object s = EnumParser.TrimText(name, 364, 357);
				if ((string) s != null) {
					if (LookupTables.LookupTable280 == null) {
						Dictionary<string, int> dictionary = new Dictionary<string, int>(18);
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
						LookupTables.LookupTable280 = dictionary;
					}
					int i;
					if (LookupTables.LookupTable280.TryGetValue((string) s, out i)) {
						switch (i) {
						case 0:
							SetSecondaryKeyType(0);
							break;
						case 1:
							SetSecondaryKeyType(1);
							break;
						case 2:
							SetSecondaryKeyType(2);
							break;
						case 3:
							SetSecondaryKeyType(3);
							break;
						case 4:
							SetSecondaryKeyType(4);
							break;
						case 5:
							SetSecondaryKeyType(5);
							break;
						case 6:
							SetSecondaryKeyType(6);
							break;
						case 7:
							SetSecondaryKeyType(7);
							break;
						case 8:
							SetSecondaryKeyType(8);
							break;
						case 9:
							SetSecondaryKeyType(9);
							break;
						case 10:
							SetSecondaryKeyType(10);
							break;
						case 11:
							SetSecondaryKeyType(11);
							break;
						case 12:
							SetSecondaryKeyType(12);
							break;
						case 13:
							SetSecondaryKeyType(13);
							break;
						case 14:
							SetSecondaryKeyType(14);
							break;
						case 15:
							SetSecondaryKeyType(15);
							break;
						case 16:
							SetSecondaryKeyType(16);
							break;
						case 17:
							SetSecondaryKeyType(17);
							break;
						default:
							throw new ConnectionException("The Enum string value '" + name + "' is invalid.");
						}
					} else {
						throw new ConnectionException("The Enum string value '" + name + "' is invalid.");
					}
				} else {
					throw new ConnectionException("The Enum string value '" + name + "' is invalid.");
				}
			} catch (ConnectionException e) {
				throw new MelmeTroException(e);
			}
		}

		public string GetSecondaryKeyCode() {
			string result = _module.GetSecondaryCertificate().GetSubjectName();
			return result;
		}

		public void SetSecondaryKeyCode(string subject) {
			try {
				_module.GetSecondaryCertificate().LoadBySubject(subject);
			} catch (ConnectionException e) {
				ConnectionException cause = e;
				MelmeTroException wrapped = new MelmeTroException(cause);
				throw wrapped;
			}
		}

		public string GetSecondaryKeyTag() {
			string result = _module.GetSecondaryCertificate().GetSubjectAltNameText();
			return result;
		}

		public string GetSecondaryKeyName2() {
			string s = _module.GetSecondaryCertificate().GetThumbprintText();
			return s;
		}

		public string GetSecondaryKeyHandle() {
			string s = _module.GetSecondaryCertificate().GetIssuerText();
			return s;
		}

		public string GetSecondaryKeyUser() {
			string s = _module.GetSecondaryCertificate().GetKeyUsageText();
			return s;
		}

		public void SetSecondaryKeyUser(string usage) {
			try {
				_module.GetSecondaryCertificate().SetKeyUsageText(usage);
			} catch (ConnectionException e) {
				throw new MelmeTroException(e);
			}
		}

		public int GetSecondaryKeyCount() {
			int result = _module.GetSecondaryCertificate().GetKeyUsageFlags();
			return result;
		}

		public void SetSecondaryKeyCount(int flags) {
			try {
				_module.GetSecondaryCertificate().SetKeyUsageFlags(flags);
			} catch (ConnectionException e) {
				ConnectionException cause = e;
				MelmeTroException wrapped = new MelmeTroException(cause);
				throw wrapped;
			}
		}

		public string GetSecondaryKeyOwner() {
			string result = _module.GetSecondaryCertificate().GetPrivateKeyName();
			return result;
		}

		public string GetTertiaryKeyName() {
			string result = _module.GetTertiaryCertificate().GetValidFromText();
			return result;
		}

		public byte[] GetTertiaryKeyBytes() {
			object i = _module.GetTertiaryCertificate().GetExportData();
			return (byte[]) i;
		}

		public void SetTertiaryKeyBytes(byte[] numbytes) {
			try {
				_module.GetTertiaryCertificate().LoadFromData(numbytes != null ? (byte[]) ((System.Array) numbytes).Clone() : null);
			} catch (ConnectionException ex) {
				ConnectionException cause = ex;
				MelmeTroException wrapped = new MelmeTroException(cause);
				throw wrapped;
			}
		}

		public void SetTertiaryKeyRange(byte[] numbytes, int start, int howmany) {
			try {
				_module.GetTertiaryCertificate().LoadFromData(EncodingHelper.SliceBytes(numbytes, start, howmany));
			} catch (ConnectionException ex) {
				ConnectionException cause = ex;
				MelmeTroException wrapped = new MelmeTroException(cause);
				throw wrapped;
			}
		}

		public void SetTertiaryKeyText(string numbytes) {
			try {
				_module.GetTertiaryCertificate().LoadFromData(EncodingHelper.EncodeDefault(numbytes));
			} catch (ConnectionException ex) {
				ConnectionException cause = ex;
				MelmeTroException wrapped = new MelmeTroException(cause);
				throw wrapped;
			}
		}

		public string GetTertiaryKeyFingerprint() {
			string result = _module.GetTertiaryCertificate().GetValidToText();
			return result;
		}

		public string GetTertiaryKeyAlgorithm() {
			string result = _module.GetTertiaryCertificate().GetEnhancedKeyUsage();
			return result;
		}

		public void SetTertiaryKeyPath(string certPath) {
			try {
				_module.GetTertiaryCertificate().SetEnhancedKeyUsage(certPath);
			} catch (ConnectionException e) {
				throw new MelmeTroException(e);
			}
		}

		public string GetTertiaryKeyComment() {
			string key = _module.GetTertiaryCertificate().GetSshPublicKey();
			return key;
		}

		public string GetTertiaryKeyAlias() {
			string result = _module.GetTertiaryCertificate().GetSerialNumber();
			return result;
		}

		public string GetTertiaryKeyLocation() {
			string result = _module.GetTertiaryCertificate().GetTextData();
			return result;
		}

		public bool GetTertiaryKeyFlag() {
			bool result = _module.GetTertiaryCertificate().HasPrivateKey();
			return result;
		}

		public string GetTertiaryKeyFormat() {
			string result = _module.GetTertiaryCertificate().GetKeyContainer();
			return result;
		}

		public string GetTertiaryKeyPassword() {
			object i = _module.GetTertiaryCertificate().GetCharData();
			return (string) i;
		}

		public string GetTertiaryKeyBlob() {
			string result = _module.GetTertiaryCertificate().GetKeyAlgorithmName();
			return result;
		}

		public void SetTertiaryKeyBlob(string certPath) {
			try {
				_module.GetTertiaryCertificate().SetKeyAlgorithm(certPath);
			} catch (ConnectionException e) {
				ConnectionException cause = e;
				MelmeTroException wrapped = new MelmeTroException(cause);
				throw wrapped;
			}
		}

		public int GetTertiaryKeyLength() {
			int result = _module.GetTertiaryCertificate().GetVersion();
			return result;
		}

		public string GetTertiaryKeyHeader() {
			string result = _module.GetTertiaryCertificate().GetFriendlyName();
			return result;
		}

		public string GetTertiaryKeyHash() {
			object i = _module.GetTertiaryCertificate().GetSubjectSummary();
			return i as string;
		}

		public byte[] GetTertiaryKeyRaw() {
			object i = _module.GetTertiaryCertificate().GetStoreBytes();
			return i as byte[];
		}

		public void SetTertiaryKeyRaw(byte[] data) {
			try {
				_module.GetTertiaryCertificate().SetStoreData(data != null ? (byte[]) ((System.Array) data).Clone() : null);
			} catch (ConnectionException ex) {
				ConnectionException cause = ex;
				MelmeTroException wrapped = new MelmeTroException(cause);
				throw wrapped;
			}
		}

		public void SetTertiaryKeyRawRange(byte[] data, int offset, int length) {
			try {
				_module.GetTertiaryCertificate().SetStoreData(EncodingHelper.SliceBytes(data, offset, length));
			} catch (ConnectionException ex) {
				ConnectionException cause = ex;
				MelmeTroException wrapped = new MelmeTroException(cause);
				throw wrapped;
			}
		}

		public void SetTertiaryKeyRawText(string data) {
			try {
				_module.GetTertiaryCertificate().SetStoreData(EncodingHelper.EncodeDefault(data));
			} catch (ConnectionException ex) {
				ConnectionException cause = ex;
				MelmeTroException wrapped = new MelmeTroException(cause);
				throw wrapped;
			}
		}

		public string GetTertiaryKeyDigest() {
			string result = _module.GetTertiaryCertificate().GetDotNetLabelText();
			return result;
		}

		public void SetTertiaryKeyDigest(string keyPath) {
			try {
				_module.GetTertiaryCertificate().SetStorePath(keyPath);
			} catch (ConnectionException e) {
				ConnectionException cause = e;
				MelmeTroException wrapped = new MelmeTroException(cause);
				throw wrapped;
			}
		}

		public int GetTertiaryKeyType() {
			int result = _module.GetTertiaryCertificate().GetStoreType();
			return result;
		}

		public string GetTertiaryKeyTypeName() {
			try {
				int s = GetTertiaryKeyType();
				switch (s) {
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
					throw new ConnectionException("The Enum value '" + s + "' is invalid.");
				}
			} catch (ConnectionException e) {
				throw new MelmeTroException(e);
			}
		}

		public void SetTertiaryKeyType(int format) {
			try {
				_module.GetTertiaryCertificate().SetStoreType(format);
			} catch (ConnectionException e) {
				ConnectionException cause = e;
				MelmeTroException wrapped = new MelmeTroException(cause);
				throw wrapped;
			}
		}

		public void SetTertiaryKeyTypeByName(string name) {
			try {
				if (name == null) {
					throw new ConnectionException("The Enum string value can't be null.");
				}
				object s = EnumParser.TrimText(name, 561, 568);
				if (s is string) {
					if (LookupTables.LookupTable281 == null) {
						Dictionary<string, int> dictionary = new Dictionary<string, int>(18);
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
						LookupTables.LookupTable281 = dictionary;
					}
					int i;
					if (LookupTables.LookupTable281.TryGetValue((string) s, out i)) {
						switch (i) {
						case 0:
							SetTertiaryKeyType(0);
							break;
						case 1:
							SetTertiaryKeyType(1);
							break;
						case 2:
							SetTertiaryKeyType(2);
							break;
						case 3:
							SetTertiaryKeyType(3);
							break;
						case 4:
							SetTertiaryKeyType(4);
							break;
						case 5:
							SetTertiaryKeyType(5);
							break;
						case 6:
							SetTertiaryKeyType(6);
							break;
						case 7:
							SetTertiaryKeyType(7);
							break;
						case 8:
							SetTertiaryKeyType(8);
							break;
						case 9:
							SetTertiaryKeyType(9);
							break;
						case 10:
							SetTertiaryKeyType(10);
							break;
						case 11:
							SetTertiaryKeyType(11);
							break;
						case 12:
							SetTertiaryKeyType(12);
							break;
						case 13:
							SetTertiaryKeyType(13);
							break;
						case 14:
							SetTertiaryKeyType(14);
							break;
						case 15:
							SetTertiaryKeyType(15);
							break;
						case 16:
							SetTertiaryKeyType(16);
							break;
						case 17:
							SetTertiaryKeyType(17);
							break;
						default:
							throw new ConnectionException("The Enum string value '" + name + "' is invalid.");
						}
					} else {
						throw new ConnectionException("The Enum string value '" + name + "' is invalid.");
					}
				} else {
					throw new ConnectionException("The Enum string value '" + name + "' is invalid.");
				}
			} catch (ConnectionException e) {
				throw new MelmeTroException(e);
			}
		}

		public string GetTertiaryKeyCode() {
			string result = _module.GetTertiaryCertificate().GetSubjectName();
			return result;
		}

		public void SetTertiaryKeyCode(string subject) {
			try {
				_module.GetTertiaryCertificate().LoadBySubject(subject);
			} catch (ConnectionException e) {
				throw new MelmeTroException(e);
			}
		}

		public string GetTertiaryKeyTag() {
			string text = _module.GetTertiaryCertificate().GetSubjectAltNameText();
			return text;
		}

		public string GetTertiaryKeyName2() {
			string s = _module.GetTertiaryCertificate().GetThumbprintText();
			return s;
		}

		public string GetTertiaryKeyHandle() {
			object i = _module.GetTertiaryCertificate().GetIssuerText();
			return (string) i;
		}

		public string GetTertiaryKeyUser() {
			object i = _module.GetTertiaryCertificate().GetKeyUsageText();
			return (string) i;
		}

		public void SetTertiaryKeyUser(string usage) {
			try {
				_module.GetTertiaryCertificate().SetKeyUsageText(usage);
			} catch (ConnectionException e) {
				ConnectionException cause = e;
				MelmeTroException wrapped = new MelmeTroException(cause);
				throw wrapped;
			}
		}

		public int GetTertiaryKeyCount() {
			int result = _module.GetTertiaryCertificate().GetKeyUsageFlags();
			return result;
		}

		public void SetTertiaryKeyCount(int flags) {
			try {
				_module.GetTertiaryCertificate().SetKeyUsageFlags(flags);
			} catch (ConnectionException e) {
				ConnectionException cause = e;
				MelmeTroException wrapped = new MelmeTroException(cause);
				throw wrapped;
			}
		}

		public string GetTertiaryKeyOwner() {
			string result = _module.GetTertiaryCertificate().GetPrivateKeyName();
			return result;
		}

		public string GetTimeoutText() {
			string result = _module.GetTimeoutText();
			return result;
		}

		public int GetTimeout() {
			int result = _module.GetTimeoutSeconds();
			return result;
		}

		public void SetTimeout(int seconds) {
			try {
				_module.SetTimeout(seconds);
			} catch (ConnectionException e) {
				ConnectionException cause = e;
				MelmeTroException wrapped = new MelmeTroException(cause);
				throw wrapped;
			}
		}

		public byte[] GetTimeoutBytes() {
			object i = _module.GetTimeoutBytes();
			return (byte[]) i;
		}

		public long GetTimeoutLong() {
			long result_long = _module.GetTimeoutLong();
			return result_long;
		}

		public void SetTimeoutLong(long value) {
			try {
				_module.SetTimeoutLong(value);
			} catch (ConnectionException e) {
				ConnectionException cause = e;
				MelmeTroException wrapped = new MelmeTroException(cause);
				throw wrapped;
			}
		}

		public string GetRetryText() {
			object i = _module.GetRetryText();
			return i as string;
		}

		public string GetRetryValue() {
			object i = _module.GetRetryValue();
			return i as string;
		}

		public void SetRetryValue(string value) {
			try {
				_module.SetRetryValue(value);
			} catch (ConnectionException e) {
				ConnectionException cause = e;
				MelmeTroException wrapped = new MelmeTroException(cause);
				throw wrapped;
			}
		}

		public string GetRetryName() {
			string result = _module.GetRetryName();
			return result;
		}

		public void SetRetryName(string value) {
			try {
				_module.SetRetryName(value);
			} catch (ConnectionException e) {
				ConnectionException cause = e;
				MelmeTroException wrapped = new MelmeTroException(cause);
				throw wrapped;
			}
		}

		public bool GetVerboseFlag() {
			bool result = _module.HasPendingData();
			return result;
		}

		public void SetVerboseFlag(bool twostep) {
			try {
				_module.SetFlag(twostep);
			} catch (ConnectionException e) {
				ConnectionException cause = e;
				MelmeTroException wrapped = new MelmeTroException(cause);
				throw wrapped;
			}
		}

		public int GetHistoryCount() {
			int count = ((ArrayList) _module.GetAttachments()).Count;
			return count;
		}

		public string GetHistoryText(int v) {
			string result = ((PropertyEntry) ((ArrayList)_module.GetAttachments())[v]).GetKey();
			return result;
		}

		public string GetHistoryName(int v) {
			string result = ((PropertyEntry) ((ArrayList)_module.GetAttachments())[v]).GetValue();
			return result;
		}

		public string GetHistoryValue(int v) {
			string result = ((PropertyEntry) ((ArrayList)_module.GetAttachments())[v]).GetPrefix();
			return result;
		}

		public string GetHistoryLabel(int v) {
			string result = ((PropertyEntry) ((ArrayList)_module.GetAttachments())[v]).GetContent();
			return result;
		}

		public int GetFilterCount() {
			int count = ((ArrayList) _module.GetEntries()).Count;
			return count;
		}

		public string GetFilterName(int v) {
			string result = ((XmlNode) ((ArrayList)_module.GetEntries())[v]).GetPrefix();
			return result;
		}

		public string GetFilterValue(int v) {
			string result = ((XmlNode) ((ArrayList)_module.GetEntries())[v]).GetNamespace();
			return result;
		}

		public string GetFilterPath(int v) {
			string result = ((XmlNode) ((ArrayList)_module.GetEntries())[v]).GetLookupText();
			return result;
		}

		public string GetFilterLabel(int v) {
			string result = ((XmlNode) ((ArrayList)_module.GetEntries())[v]).GetTextContent();
			return result;
		}

		public string GetDefaultText() {
			string result = _module.GetName();
			return result;
		}

		public string GetDefaultName() {
			string result = _module.GetStateValue();
			return result;
		}

		public void SetDefaultName(string s) {
			try {
				_module.SetStateValue(s);
			} catch (ConnectionException e) {
				throw new MelmeTroException(e);
			}
		}

		public string GetDefaultValue() {
			string result = _module.GetDescription();
			return result;
		}

		public string GetDefaultLabel() {
			string result = _module.GetLink();
			return result;
		}

		public string GetDefaultAlias() {
			string s = _module.GetDate();
			return s;
		}

		public void SetDefaultAlias(string s) {
			try {
				_module.Store(s);
			} catch (ConnectionException e) {
				throw new MelmeTroException(e);
			}
		}

		public string GetDefaultPath() {
			string result = _module.GetTitle();
			return result;
		}

		public string GetDefaultHeader() {
			string result = _module.GetContent();
			return result;
		}

		public string GetDefaultTag() {
			string s = _module.GetRawText();
			return s;
		}

		public void SetDefaultPair(string key, string val) {
			try {
				_module.SetDefaultPair(key, val);
			} catch (ConnectionException e) {
				ConnectionException cause = e;
				MelmeTroException wrapped = new MelmeTroException(cause);
				throw wrapped;
			}
		}

		public string GetNamedEntry(string id) {
			try {
				return (string) _module.ReadValue(id);
			} catch (ConnectionException ex) {
				throw new MelmeTroException(ex);
			}
		}

		public string GetNamedValue(string id) {
			try {
				return (string) _module.GetConfigValue(id);
			} catch (ConnectionException ex) {
				throw new MelmeTroException(ex);
			}
		}

		public void SetNamedEntry(string id) {
			try {
				_module.DoDelete(id);
			} catch (ConnectionException e) {
				throw new MelmeTroException(e);
			}
		}

		public void ResetConnection() {
			try {
				_module.WaitShort();
			} catch (ConnectionException e) {
				throw new MelmeTroException(e);
			}
		}

		public void SetConnectionTarget(string id) {
			try {
				_module.DoGet(id);
			} catch (ConnectionException e) {
				throw new MelmeTroException(e);
			}
		}

		public bool TryConnectTarget(string id) {
			try {
				return _module.ContainsKey(id);
			} catch (ConnectionException ex) {
				throw new MelmeTroException(ex);
			}
		}

		public void ClearState() {
			try {
				_module.Abort();
			} catch (ConnectionException e) {
				throw new MelmeTroException(e);
			}
		}

		public void SetStateName(string id) {
			try {
				_module.DoPost(id);
			} catch (ConnectionException e) {
				throw new MelmeTroException(e);
			}
		}

		public void SetStateValue(string id) {
			try {
				_module.DoPut(id);
			} catch (ConnectionException e) {
				ConnectionException cause = e;
				MelmeTroException wrapped = new MelmeTroException(cause);
				throw wrapped;
			}
		}

		public void ClearStateValues() {
			try {
				_module.Initialize();
			} catch (ConnectionException e) {
				throw new MelmeTroException(e);
			}
		}

		public virtual void NotifyRawData(byte[] altPfxPwd) {
			if (_eventInfo.context != null) {
				_eventInfo.context.ReceiveBytes(altPfxPwd);
			}
		}

		public virtual void NotifyText(string certPath) {
			if (_eventInfo.context != null) {
				_eventInfo.context.ReceiveText(certPath);
			}
		}

		public virtual void NotifyIndexedText(int first, string privKeyPath) {
			if (_eventInfo.context != null) {
				_eventInfo.context.ReceiveIndexedText(first, privKeyPath);
			}
		}

		public virtual void NotifyTripleData(string privKeyPath, int first, string privKeyPassword) {
			if (_eventInfo.context != null) {
				_eventInfo.context.ReceiveTextIndexedText(privKeyPath, first, privKeyPassword);
			}
		}

		public virtual void NotifyIndexedPair(int first, string privKeyPassword) {
			if (_eventInfo.context != null) {
				_eventInfo.context.ReceiveNumberedText(first, privKeyPassword);
			}
		}

		public virtual void NotifyQuadData(string privKeyPath, string privKeyPassword, string encAltPassword, bool retry) {
			if (_eventInfo.context != null) {
				_eventInfo.context.ReceiveFlaggedTriple(privKeyPath, privKeyPassword, encAltPassword, retry);
			}
		}

		public virtual void NotifyNameChange(string privKeyPath) {
			if (_eventInfo.context != null) {
				_eventInfo.context.ReceiveName(privKeyPath);
			}
		}

		public virtual void NotifyIndexedValue(int first, string privKeyPassword) {
			if (_eventInfo.context != null) {
				_eventInfo.context.ReceiveNamedIndex(first, privKeyPassword);
			}
		}

		public virtual void NotifyArrayData(string subject, string[] certList) {
			if (_eventInfo.context != null) {
				_eventInfo.context.ReceiveNameList(subject, certList);
			}
		}

		public virtual void NotifyPairData(string subject, string st) {
			if (_eventInfo.context != null) {
				_eventInfo.context.ReceiveNamePair(subject, st);
			}
		}

		public virtual void NotifyRemoval(string subject) {
			if (_eventInfo.context != null) {
				_eventInfo.context.ReceiveLabel(subject);
			}
		}

		public virtual void NotifyLabelChange(string certPath) {
			if (_eventInfo.context != null) {
				_eventInfo.context.ReceiveTitle(certPath);
			}
		}

		public virtual void NotifyMessage(string subject) {
			if (_eventInfo.context != null) {
				_eventInfo.context.ReceiveCaption(subject);
			}
		}

		public virtual void NotifyFlagArray(string subject, bool[] encodeList) {
			if (_eventInfo.context != null) {
				_eventInfo.context.ReceiveFlagList(subject, encodeList);
			}
		}

		public virtual void NotifyDetailedChange(string subject, string host, string address, string port, string name, bool enrolled) {
			if (_eventInfo.context != null) {
				_eventInfo.context.ReceiveRecord(subject, host, address, port, name, enrolled);
			}
		}

		public virtual void NotifyPair(string subject, string detail) {
			if (_eventInfo.context != null) {
				_eventInfo.context.ReceivePair(subject, detail);
			}
		}

		public virtual void NotifyBinaryDetails(byte[] privKey, string privKeyPassword, string encAltPassword, string certFormat, bool[] encodeList) {
			if (_eventInfo.context != null) {
				_eventInfo.context.ReceiveBlob(privKey, privKeyPassword, encAltPassword, certFormat, encodeList);
			}
		}

		public virtual void NotifyResult(string certPath) {
			if (_eventInfo.context != null) {
				_eventInfo.context.ReceiveValue(certPath);
			}
		}

		public virtual void NotifyCompletion(string privKeyPath, string privKeyPassword, string encAltPassword, bool retry) {
			if (_eventInfo.context != null) {
				_eventInfo.context.ReceiveFlaggedEntry(privKeyPath, privKeyPassword, encAltPassword, retry);
			}
		}

		public virtual void NotifyStatus(string subject, string origin) {
			if (_eventInfo.context != null) {
				_eventInfo.context.ReceiveKeyValue(subject, origin);
			}
		}

		public virtual void NotifyProgress(string address, int port, string credentials) {
			if (_eventInfo.context != null) {
				_eventInfo.context.ReceiveEntry(address, port, credentials);
			}
		}

		void IClientSession.J(byte[] certificate, string subject, string issuer, string status, bool[] accept)
		{
			NotifyBinaryDetails(certificate, subject, issuer, status, accept);
		}

		void IClientSession.uN(string message)
		{
			NotifyResult(message);
		}
	}
}
