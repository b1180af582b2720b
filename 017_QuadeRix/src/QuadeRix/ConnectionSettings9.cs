using System;

namespace QuadeRix
{
	internal class ConnectionSettings9 : IRowWriter3, System.IDisposable
	{
		public const int AuthSchemeBasic = 0;

		public const int AuthSchemeDigest = 1;

		public const int AuthSchemeProprietary = 2;

		public const int AuthSchemeNone = 3;

		public const int AuthSchemeNtlm = 4;

		public const int AuthSchemeNegotiate = 5;

		public const int AuthSchemeOAuth = 6;

		public const int FormatUrlEncoding = 0;

		public const int FormatMultipartFormData = 1;

		public const int FormatQueryString = 2;

		public const int RedirectNever = 0;

		public const int RedirectAlways = 1;

		public const int RedirectSameScheme = 2;

		private UrlEncodedFormRequest request;

		private ScriptEvent.EventOptions eventOptions = new ScriptEvent.EventOptions();

		public ConnectionSettings9()
			: this(null)
		{
		}

		public ConnectionSettings9(IParamWriter sink)
		{
			request = null;
			eventOptions.writer = sink;
			try
			{
				request = new UrlEncodedFormRequest(this, this);
				request.SetRequestAccept("");
				request.SetRequestAuthorization("");
				request.SetRequestAuthScheme(0);
				request.SetEncoding(0);
				request.SetRedirectPolicy(0);
				((TransferConnection)request).SetTargetFilePath("");
				request.SetRequestPassword("");
				request.SetTimeout(60);
				request.SetStartOffset(0L);
				request.SetTargetUrl("");
				request.SetRequestUser("");
			}
			catch (ConnectionException)
			{
			}
		}

		public void Dispose()
		{
			if (request != null)
			{
				request.Dispose();
				request = null;
			}
		}

		public void SetEventSink(IParamWriter sink)
		{
			eventOptions.writer = sink;
		}

		public string GetUser()
		{
			object result = request.GetRequestAccept();
			return result as string;
		}

		public void SetUser(string user)
		{
			try
			{
				request.SetRequestAccept(user);
			}
			catch (ConnectionException ex)
			{
				ConnectionException error = ex;
				throw new ErrorCodeException(error);
			}
		}

		public string GetPassword()
		{
			object result = request.GetRequestAuthorization();
			return (string)result;
		}

		public void SetPassword(string password)
		{
			try
			{
				request.SetRequestAuthorization(password);
			}
			catch (ConnectionException ex)
			{
				ConnectionException error = ex;
				throw new ErrorCodeException(error);
			}
		}

		public int GetAuthSchemeValue()
		{
			int result = request.GetRequestAuthScheme();
			return result;
		}

		public string GetAuthScheme()
		{
			try
			{
				int num = GetAuthSchemeValue();
				switch (num)
				{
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
					throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", (object)num, "' is invalid.", 137, 233));
				}
			}
			catch (ConnectionException ex)
			{
				ConnectionException error = ex;
				throw new ErrorCodeException(error);
			}
		}

		public void SetAuthSchemeValue(int value)
		{
			try
			{
				request.SetRequestAuthScheme(value);
			}
			catch (ConnectionException ex)
			{
				ConnectionException error = ex;
				throw new ErrorCodeException(error);
			}
		}

		public void SetAuthScheme(string value)
		{
			try
			{
				if (value == null)
				{
					throw new ConnectionException("The Enum string value can't be null.");
				}
				object obj = EnumParser.TrimText<string>(value, 344, 337);
				switch ((string)obj)
				{
				case "BASIC":
					SetAuthSchemeValue(0);
					return;
				case "DIGEST":
					SetAuthSchemeValue(1);
					return;
				case "PROPRIETARY":
					SetAuthSchemeValue(2);
					return;
				case "NONE":
					SetAuthSchemeValue(3);
					return;
				case "NTLM":
					SetAuthSchemeValue(4);
					return;
				case "NEGOTIATE":
					SetAuthSchemeValue(5);
					return;
				case "OAUTH":
					SetAuthSchemeValue(6);
					return;
				}
				throw new ConnectionException(TransferPump.ReplaceText<string, string, string>("The Enum string value '", value, "' is invalid.", 'ð', 'û'));
			}
			catch (ConnectionException ex)
			{
				ConnectionException error = ex;
				throw new ErrorCodeException(error);
			}
		}

		public bool GetUseCookies()
		{
			bool result = request.IsSessionConnected();
			return result;
		}

		public void SetUseCookies(bool value)
		{
			try
			{
				request.SetRequestConnected(value);
			}
			catch (ConnectionException ex)
			{
				ConnectionException error = ex;
				throw new ErrorCodeException(error);
			}
		}

		public string GetDomain()
		{
			object result = request.Uo();
			return (string)result;
		}

		public void SetDomain(string domain)
		{
			try
			{
				request.Qd(domain);
			}
			catch (ConnectionException ex)
			{
				ConnectionException error = ex;
				throw new ErrorCodeException(error);
			}
		}

		public void AddOption(int index)
		{
			BusException.RemoveItemAt<System.Collections.ArrayList>(request.GetRequestCookies(), index, 'Ñ', '\u0097');
		}

		public void ClearOptions()
		{
			ListClearer.ClearList<System.Collections.ArrayList>(request.GetRequestCookies(), '\u001E', 'M');
		}

		public void AddEmptyOption()
		{
			SessionHandler.CollectState<System.Collections.ArrayList, object>(request.GetRequestCookies(), new Cookie(), 69, 32);
		}

		public void AddOptionPair(string name, string value)
		{
			SessionHandler.CollectState<System.Collections.ArrayList, object>(request.GetRequestCookies(), new Cookie(name, value), 832, 805);
		}

		public int GetOptionCount()
		{
			int result = Pop3Connection.CountItems<System.Collections.ArrayList>(request.GetRequestCookies(), 863, '̓');
			return result;
		}

		public string GetOptionName(int index)
		{
			System.Collections.Generic.IEnumerable<char> enumerable = ((Cookie)ListItemGetter.x<System.Collections.ArrayList>(request.GetRequestCookies(), index, '+', 26)).GetDomain();
			return (string)enumerable;
		}

		public string GetOptionValue(int index)
		{
			object result = ((Cookie)ListItemGetter.x<System.Collections.ArrayList>(request.GetRequestCookies(), index, '˵', 708)).GetExpires();
			return result as string;
		}

		public string GetOptionKey(int index)
		{
			object result = ((Cookie)ListItemGetter.x<System.Collections.ArrayList>(request.GetRequestCookies(), index, 'ϻ', 970)).GetName();
			return (string)result;
		}

		public void SetOptionKey(int index, string value)
		{
			try
			{
				((Cookie)ListItemGetter.x<System.Collections.ArrayList>(request.GetRequestCookies(), index, 'Ƴ', 386)).SetName(value);
			}
			catch (ConnectionException ex)
			{
				ConnectionException error = ex;
				throw new ErrorCodeException(error);
			}
		}

		public string GetOptionLabel(int index)
		{
			object result = ((Cookie)ListItemGetter.x<System.Collections.ArrayList>(request.GetRequestCookies(), index, 'φ', 1015)).GetFrameworkLabel();
			return result as string;
		}

		public bool GetOptionFlag(int index)
		{
			bool result = ((Cookie)ListItemGetter.x<System.Collections.ArrayList>(request.GetRequestCookies(), index, 'ü', 205)).GetSecure();
			return result;
		}

		public string GetOptionText(int index)
		{
			object result = ((Cookie)ListItemGetter.x<System.Collections.ArrayList>(request.GetRequestCookies(), index, 'ś', 362)).GetValue();
			return result as string;
		}

		public void SetOptionText(int index, string value)
		{
			try
			{
				((Cookie)ListItemGetter.x<System.Collections.ArrayList>(request.GetRequestCookies(), index, 'Ϙ', 1001)).SetValue(value);
			}
			catch (ConnectionException ex)
			{
				ConnectionException error = ex;
				throw new ErrorCodeException(error);
			}
		}

		public int GetSessionModeValue()
		{
			int result = request.GetEncoding();
			return result;
		}

		public string GetSessionMode()
		{
			try
			{
				int num = GetSessionModeValue();
				System.Collections.IEnumerable enumerable = default(System.Collections.IEnumerable);
				switch (num)
				{
				case 0:
					enumerable = "URLENCODING";
					break;
				case 1:
					enumerable = "MULTIPART_FORM_DATA";
					break;
				case 2:
					enumerable = "QUERY_STRING";
					break;
				default:
					throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", (object)num, "' is invalid.", 160, 192));
				}
				return (string)enumerable;
			}
			catch (ConnectionException ex)
			{
				ConnectionException error = ex;
				throw new ErrorCodeException(error);
			}
		}

		public void SetSessionModeValue(int value)
		{
			try
			{
				request.SetEncoding(value);
			}
			catch (ConnectionException ex)
			{
				ConnectionException error = ex;
				throw new ErrorCodeException(error);
			}
		}

		public void SetSessionMode(string value)
		{
			try
			{
				if (value == null)
				{
					throw new ConnectionException("The Enum string value can't be null.");
				}
				object obj = EnumParser.TrimText<string>(value, 359, 366);
				if (obj is string)
				{
					if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(obj as string, "URLENCODING", 'ƽ', 'ƀ'))
					{
						SetSessionModeValue(0);
						return;
					}
					if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(obj as string, "MULTIPART_FORM_DATA", '˼', 'ˁ'))
					{
						SetSessionModeValue(1);
						return;
					}
					if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>((string)obj, "QUERY_STRING", 'ϼ', 'ρ'))
					{
						SetSessionModeValue(2);
						return;
					}
				}
				throw new ConnectionException("The Enum string value '" + value + "' is invalid.");
			}
			catch (ConnectionException ex)
			{
				ConnectionException error = ex;
				throw new ErrorCodeException(error);
			}
		}

		public void ResetCookies()
		{
			try
			{
				request.ApplyFirewallSettings(new FirewallSettings());
			}
			catch (ConnectionException ex)
			{
				ConnectionException error = ex;
				throw new ErrorCodeException(error);
			}
		}

		public bool GetProxyEnabled()
		{
			bool result = request.GetFirewallConfig().GetFrameworkLabel();
			return result;
		}

		public void SetProxyEnabled(bool value)
		{
			try
			{
				request.GetFirewallConfig().SetAutoDetect(value);
			}
			catch (ConnectionException ex)
			{
				ConnectionException error = ex;
				throw new ErrorCodeException(error);
			}
		}

		public int GetProxyTypeValue()
		{
			int result = request.GetFirewallConfig().GetFirewallType();
			return result;
		}

		public string GetProxyType()
		{
			try
			{
				int num = GetProxyTypeValue();
				System.Collections.Generic.IEnumerable<char> enumerable = default(System.Collections.Generic.IEnumerable<char>);
				switch (num)
				{
				case 0:
					enumerable = "NONE";
					break;
				case 1:
					enumerable = "TUNNEL";
					break;
				case 2:
					enumerable = "SOCKS4";
					break;
				case 3:
					enumerable = "SOCKS5";
					break;
				default:
					throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", (object)num, "' is invalid.", 535, 631));
				}
				return (string)enumerable;
			}
			catch (ConnectionException ex)
			{
				ConnectionException error = ex;
				throw new ErrorCodeException(error);
			}
		}

		public void SetProxyTypeValue(int value)
		{
			try
			{
				request.GetFirewallConfig().SetFirewallType(value);
			}
			catch (ConnectionException ex)
			{
				ConnectionException error = ex;
				throw new ErrorCodeException(error);
			}
		}

		public void SetProxyType(string value)
		{
			try
			{
				if (value == null)
				{
					throw new ConnectionException("The Enum string value can't be null.");
				}
				object obj = EnumParser.TrimText<string>(value, 315, 306);
				if (obj is string)
				{
					if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(obj as string, "NONE", 'ʬ', 'ʑ'))
					{
						SetProxyTypeValue(0);
						return;
					}
					if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>((string)obj, "TUNNEL", '͗', 'ͪ'))
					{
						SetProxyTypeValue(1);
						return;
					}
					if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(obj as string, "SOCKS4", 'Ť', 'ř'))
					{
						SetProxyTypeValue(2);
						return;
					}
					if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>((string)obj, "SOCKS5", '̏', '̲'))
					{
						SetProxyTypeValue(3);
						return;
					}
				}
				throw new ConnectionException("The Enum string value '" + value + "' is invalid.");
			}
			catch (ConnectionException ex)
			{
				ConnectionException error = ex;
				throw new ErrorCodeException(error);
			}
		}

		public string GetProxyAddress()
		{
			object result = request.GetFirewallConfig().GetHost();
			return result as string;
		}

		public void SetProxyAddress(string value)
		{
			try
			{
				request.GetFirewallConfig().SetHost(value);
			}
			catch (ConnectionException ex)
			{
				ConnectionException error = ex;
				throw new ErrorCodeException(error);
			}
		}

		public string GetProxyHost()
		{
			object result = request.GetFirewallConfig().GetPassword();
			return (string)result;
		}

		public void SetProxyHost(string value)
		{
			try
			{
				request.GetFirewallConfig().SetPassword(value);
			}
			catch (ConnectionException ex)
			{
				ConnectionException error = ex;
				throw new ErrorCodeException(error);
			}
		}

		public int GetProxyPort()
		{
			int result = request.GetFirewallConfig().GetPort();
			return result;
		}

		public void SetProxyPort(int value)
		{
			try
			{
				request.GetFirewallConfig().SetPort(value);
			}
			catch (ConnectionException ex)
			{
				ConnectionException error = ex;
				throw new ErrorCodeException(error);
			}
		}

		public string GetProxyServer()
		{
			object result = request.GetFirewallConfig().GetUser();
			return (string)result;
		}

		public void SetProxyServer(string value)
		{
			try
			{
				request.GetFirewallConfig().SetUser(value);
			}
			catch (ConnectionException ex)
			{
				ConnectionException error = ex;
				throw new ErrorCodeException(error);
			}
		}

		public int GetRedirectPolicyValue()
		{
			int result = request.GetRedirectPolicy();
			return result;
		}

		public string GetRedirectPolicy()
		{
			try
			{
				int num = GetRedirectPolicyValue();
				object enumerable = default(object);
				switch (num)
				{
				case 0:
					enumerable = "NEVER";
					break;
				case 1:
					enumerable = "ALWAYS";
					break;
				case 2:
					enumerable = "SAME_SCHEME";
					break;
				default:
					throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", (object)num, "' is invalid.", 805, 837));
				}
				return (string)enumerable;
			}
			catch (ConnectionException ex)
			{
				ConnectionException error = ex;
				throw new ErrorCodeException(error);
			}
		}

		public void SetRedirectPolicyValue(int value)
		{
			try
			{
				request.SetRedirectPolicy(value);
			}
			catch (ConnectionException ex)
			{
				ConnectionException error = ex;
				throw new ErrorCodeException(error);
			}
		}

		public void SetRedirectPolicy(string value)
		{
			try
			{
				if (value == null)
				{
					throw new ConnectionException("The Enum string value can't be null.");
				}
				object obj = EnumParser.TrimText<string>(value, 871, 878);
				if (obj is string)
				{
					if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(obj as string, "NEVER", '\t', '4'))
					{
						SetRedirectPolicyValue(0);
						return;
					}
					if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>((string)obj, "ALWAYS", 'ˀ', '˽'))
					{
						SetRedirectPolicyValue(1);
						return;
					}
					if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>((string)obj, "SAME_SCHEME", ',', '\u0011'))
					{
						SetRedirectPolicyValue(2);
						return;
					}
				}
				throw new ConnectionException("The Enum string value '" + value + "' is invalid.");
			}
			catch (ConnectionException ex)
			{
				ConnectionException error = ex;
				throw new ErrorCodeException(error);
			}
		}

		public void AddHeaderEntry(int index)
		{
			BusException.RemoveItemAt<System.Collections.ArrayList>(request.GetFormVars(), index, '\u0089', 'Ï');
		}

		public void ClearHeaders()
		{
			ListClearer.ClearList<System.Collections.ArrayList>(request.GetFormVars(), 'ú', '©');
		}

		public void AddEmptyHeader()
		{
			SessionHandler.CollectState<System.Collections.ArrayList, object>(request.GetFormVars(), new FormField(), 582, 547);
		}

		public void AddHeader(string name, string value)
		{
			SessionHandler.CollectState<System.Collections.ArrayList, object>(request.GetFormVars(), new FormField(name, value), 328, 301);
		}

		public int GetHeaderCount()
		{
			int result = Pop3Connection.CountItems<System.Collections.ArrayList>(request.GetFormVars(), 56, 't');
			return result;
		}

		public string GetHeaderName(int index)
		{
			object result = ((FormField)ListItemGetter.x<System.Collections.ArrayList>(request.GetFormVars(), index, 'º', 139)).GetFrameworkLabel();
			return (string)result;
		}

		public void SetHeaderName(int index, string value)
		{
			try
			{
				((FormField)ListItemGetter.x<System.Collections.ArrayList>(request.GetFormVars(), index, 'Ƿ', 454)).SetName(value);
			}
			catch (ConnectionException ex)
			{
				ConnectionException error = ex;
				throw new ErrorCodeException(error);
			}
		}

		public string GetHeaderValue(int index)
		{
			object result = ((FormField)ListItemGetter.x<System.Collections.ArrayList>(request.GetFormVars(), index, '͜', 877)).GetDispositionType();
			return (string)result;
		}

		public void SetHeaderValue(int index, string value)
		{
			try
			{
				((FormField)ListItemGetter.x<System.Collections.ArrayList>(request.GetFormVars(), index, '͔', 869)).SetBoundary(value);
			}
			catch (ConnectionException ex)
			{
				ConnectionException error = ex;
				throw new ErrorCodeException(error);
			}
		}

		public string GetCookieString()
		{
			object result = request.GetFrom();
			return (string)result;
		}

		public void SetCookieString(string value)
		{
			try
			{
				request.SetFrom(value);
			}
			catch (ConnectionException ex)
			{
				ConnectionException error = ex;
				throw new ErrorCodeException(error);
			}
		}

		public bool GetCookieEnabled()
		{
			bool result = request.IsRequestIdle();
			return result;
		}

		public string GetCookieValue()
		{
			object result = ((TransferConnection)request).GetTargetFilePath();
			return result as string;
		}

		public void SetCookieValue(string value)
		{
			try
			{
				((TransferConnection)request).SetTargetFilePath(value);
			}
			catch (ConnectionException ex)
			{
				ConnectionException error = ex;
				throw new ErrorCodeException(error);
			}
		}

		public string GetCacheFolder()
		{
			object result = request.GetLocalHost();
			return (string)result;
		}

		public void SetCacheFolder(string value)
		{
			try
			{
				request.SetLocalHost(value);
			}
			catch (ConnectionException ex)
			{
				ConnectionException error = ex;
				throw new ErrorCodeException(error);
			}
		}

		public string GetCacheName()
		{
			object result = request.GetExtraHeaders();
			return (string)result;
		}

		public void SetCacheName(string value)
		{
			try
			{
				request.SetExtraHeaders(value);
			}
			catch (ConnectionException ex)
			{
				ConnectionException error = ex;
				throw new ErrorCodeException(error);
			}
		}

		public int GetFormFieldCount()
		{
			int result = Pop3Connection.CountItems<System.Collections.ArrayList>(request.GetParameters(), 178, 'þ');
			return result;
		}

		public string GetFormFieldName(int index)
		{
			object result = ((TextAccumulator2)ListItemGetter.x<System.Collections.ArrayList>(request.GetParameters(), index, 'Ͷ', 839)).GetFrameworkLabel();
			return result as string;
		}

		public void SetFormFieldName(int index, string value)
		{
			try
			{
				((TextAccumulator2)ListItemGetter.x<System.Collections.ArrayList>(request.GetParameters(), index, 'ǡ', 464)).SetText(value);
			}
			catch (ConnectionException ex)
			{
				ConnectionException error = ex;
				throw new ErrorCodeException(error);
			}
		}

		public string GetFormFieldValue(int index)
		{
			object result = ((TextAccumulator2)ListItemGetter.x<System.Collections.ArrayList>(request.GetParameters(), index, '̗', 806)).GetBuffer();
			return (string)result;
		}

		public void SetFormFieldValue(int index, string value)
		{
			try
			{
				((TextAccumulator2)ListItemGetter.x<System.Collections.ArrayList>(request.GetParameters(), index, 'ɺ', 587)).SetBuffer(value);
			}
			catch (ConnectionException ex)
			{
				ConnectionException error = ex;
				throw new ErrorCodeException(error);
			}
		}

		public string GetLocale()
		{
			object result = request.GetRequestPassword();
			return (string)result;
		}

		public void SetLocale(string value)
		{
			try
			{
				request.SetRequestPassword(value);
			}
			catch (ConnectionException ex)
			{
				ConnectionException error = ex;
				throw new ErrorCodeException(error);
			}
		}

		public void AddEmptyParameter()
		{
			try
			{
				request.SetRequestProxy(new ProxySettings2());
			}
			catch (ConnectionException ex)
			{
				ConnectionException error = ex;
				throw new ErrorCodeException(error);
			}
		}

		public void AddParameter(string name, int port)
		{
			try
			{
				request.SetRequestProxy(new ProxySettings2(name, port));
			}
			catch (ConnectionException ex)
			{
				ConnectionException error = ex;
				throw new ErrorCodeException(error);
			}
		}

		public void AddFullParameter(string name, int port, string user, string password)
		{
			try
			{
				request.SetRequestProxy(new ProxySettings2(name, port, user, password));
			}
			catch (ConnectionException ex)
			{
				ConnectionException error = ex;
				throw new ErrorCodeException(error);
			}
		}

		public int GetFirewallTypeValue()
		{
			int result = request.GetRequestProxy().GetFrameworkLabel();
			return result;
		}

		public string GetFirewallType()
		{
			try
			{
				int num = GetFirewallTypeValue();
				object enumerable = default(object);
				switch (num)
				{
				case 0:
					enumerable = "BASIC";
					break;
				case 1:
					enumerable = "DIGEST";
					break;
				case 2:
					enumerable = "PROPRIETARY";
					break;
				case 3:
					enumerable = "NONE";
					break;
				case 4:
					enumerable = "NTLM";
					break;
				case 5:
					enumerable = "NEGOTIATE";
					break;
				default:
					throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", (object)num, "' is invalid.", 161, 193));
				}
				return (string)enumerable;
			}
			catch (ConnectionException ex)
			{
				ConnectionException error = ex;
				throw new ErrorCodeException(error);
			}
		}

		public void SetFirewallTypeValue(int value)
		{
			try
			{
				request.GetRequestProxy().SetStatus(value);
			}
			catch (ConnectionException ex)
			{
				ConnectionException error = ex;
				throw new ErrorCodeException(error);
			}
		}

		public void SetFirewallType(string value)
		{
			try
			{
				if (value == null)
				{
					throw new ConnectionException("The Enum string value can't be null.");
				}
				object obj = EnumParser.TrimText<string>(value, 14, 7);
				switch (obj as string)
				{
				case "BASIC":
					SetFirewallTypeValue(0);
					return;
				case "DIGEST":
					SetFirewallTypeValue(1);
					return;
				case "PROPRIETARY":
					SetFirewallTypeValue(2);
					return;
				case "NONE":
					SetFirewallTypeValue(3);
					return;
				case "NTLM":
					SetFirewallTypeValue(4);
					return;
				case "NEGOTIATE":
					SetFirewallTypeValue(5);
					return;
				}
				throw new ConnectionException(TransferPump.ReplaceText<string, string, string>("The Enum string value '", value, "' is invalid.", '˛', 'ː'));
			}
			catch (ConnectionException ex)
			{
				ConnectionException error = ex;
				throw new ErrorCodeException(error);
			}
		}

		public bool GetFirewallEnabled()
		{
			bool result = request.GetRequestProxy().IsEnabled();
			return result;
		}

		public void SetFirewallEnabled(bool value)
		{
			try
			{
				request.GetRequestProxy().SetEnabled(value);
			}
			catch (ConnectionException ex)
			{
				ConnectionException error = ex;
				throw new ErrorCodeException(error);
			}
		}

		public string GetFirewallHost()
		{
			object result = request.GetRequestProxy().GetPassword();
			return result as string;
		}

		public void SetFirewallHost(string value)
		{
			try
			{
				request.GetRequestProxy().SetPassword(value);
			}
			catch (ConnectionException ex)
			{
				ConnectionException error = ex;
				throw new ErrorCodeException(error);
			}
		}

		public int GetFirewallPort()
		{
			int result = request.GetRequestProxy().GetPort();
			return result;
		}

		public void SetFirewallPort(int value)
		{
			try
			{
				request.GetRequestProxy().SetPort(value);
			}
			catch (ConnectionException ex)
			{
				ConnectionException error = ex;
				throw new ErrorCodeException(error);
			}
		}

		public string GetFirewallUser()
		{
			object result = request.GetRequestProxy().GetServerUrl();
			return (string)result;
		}

		public void SetFirewallUser(string value)
		{
			try
			{
				request.GetRequestProxy().SetServerUrl(value);
			}
			catch (ConnectionException ex)
			{
				ConnectionException error = ex;
				throw new ErrorCodeException(error);
			}
		}

		public string GetFirewallPassword()
		{
			object result = request.GetRequestProxy().GetUserName();
			return result as string;
		}

		public void SetFirewallPassword(string value)
		{
			try
			{
				request.GetRequestProxy().SetUserName(value);
			}
			catch (ConnectionException ex)
			{
				ConnectionException error = ex;
				throw new ErrorCodeException(error);
			}
		}

		public string GetUserAgent()
		{
			object result = request.GetRequestReferer();
			return result as string;
		}

		public void SetUserAgent(string value)
		{
			try
			{
				request.SetRequestReferer(value);
			}
			catch (ConnectionException ex)
			{
				ConnectionException error = ex;
				throw new ErrorCodeException(error);
			}
		}

		public string GetReferer()
		{
			object result = request.GetStatusLine();
			return (string)result;
		}

		public int GetRetryCount()
		{
			int result = request.GetTimeoutSeconds();
			return result;
		}

		public void SetTimeout(int value)
		{
			try
			{
				request.SetTimeout(value);
			}
			catch (ConnectionException ex)
			{
				ConnectionException error = ex;
				throw new ErrorCodeException(error);
			}
		}

		public byte[] GetCertificateBytes()
		{
			object result = request.GetReceivedBytes();
			return result as byte[];
		}

		public long GetMaxSize()
		{
			long result = request.GetStartOffset();
			return result;
		}

		public void SetMaxSize(long value)
		{
			try
			{
				request.SetStartOffset(value);
			}
			catch (ConnectionException ex)
			{
				ConnectionException error = ex;
				throw new ErrorCodeException(error);
			}
		}

		public string GetAccept()
		{
			object result = request.GetResponseHeaderText();
			return result as string;
		}

		public string GetAcceptLanguage()
		{
			object result = request.GetTargetUrl();
			return (string)result;
		}

		public void SetAccept(string value)
		{
			try
			{
				request.SetTargetUrl(value);
			}
			catch (ConnectionException ex)
			{
				ConnectionException error = ex;
				throw new ErrorCodeException(error);
			}
		}

		public string GetContentType()
		{
			object result = request.GetRequestUser();
			return (string)result;
		}

		public void SetContentType(string value)
		{
			try
			{
				request.SetRequestUser(value);
			}
			catch (ConnectionException ex)
			{
				ConnectionException error = ex;
				throw new ErrorCodeException(error);
			}
		}

		public void SetHeader(string name, string value)
		{
			try
			{
				request.h(name, value);
			}
			catch (ConnectionException ex)
			{
				ConnectionException error = ex;
				throw new ErrorCodeException(error);
			}
		}

		public void SetCookie(string name, string value)
		{
			try
			{
				request.AddFormVar(name, value);
			}
			catch (ConnectionException ex)
			{
				ConnectionException error = ex;
				throw new ErrorCodeException(error);
			}
		}

		public string GetCookie(string name)
		{
			object result;
			try
			{
				result = request.GetConfigValue(name);
			}
			catch (ConnectionException ex)
			{
				ConnectionException error = ex;
				throw new ErrorCodeException(error);
			}
			return (string)result;
		}

		public void Connect()
		{
			try
			{
				request.WaitShort();
			}
			catch (ConnectionException ex)
			{
				ConnectionException error = ex;
				throw new ErrorCodeException(error);
			}
		}

		public void Disconnect()
		{
			try
			{
				request.Finish();
			}
			catch (ConnectionException ex)
			{
				ConnectionException error = ex;
				throw new ErrorCodeException(error);
			}
		}

		public void Reset()
		{
			try
			{
				request.SendUrlEncoded();
			}
			catch (ConnectionException ex)
			{
				ConnectionException error = ex;
				throw new ErrorCodeException(error);
			}
		}

		public void Commit()
		{
			try
			{
				request.SendMultipart();
			}
			catch (ConnectionException ex)
			{
				ConnectionException error = ex;
				throw new ErrorCodeException(error);
			}
		}

		public void Open(string url)
		{
			try
			{
				request.SendToUrl(url);
			}
			catch (ConnectionException ex)
			{
				ConnectionException error = ex;
				throw new ErrorCodeException(error);
			}
		}

		public virtual void NotifyStatusChanged(int code, string text)
		{
			if (eventOptions.writer != null)
			{
				eventOptions.writer.OnChannelMessage(code, text);
			}
		}

		public virtual void NotifyRequestAdded(string name, int index, string value)
		{
			if (eventOptions.writer != null)
			{
				eventOptions.writer.OnRecordUpdate(name, index, value);
			}
		}

		public virtual void NotifyErrorReported(int code, string text)
		{
			if (eventOptions.writer != null)
			{
				eventOptions.writer.OnStatusText(code, text);
			}
		}

		public virtual void NotifyCancelled(int code)
		{
			if (eventOptions.writer != null)
			{
				eventOptions.writer.OnCodeReceived(code);
			}
		}

		public virtual void NotifyWarning(int code, string text)
		{
			if (eventOptions.writer != null)
			{
				eventOptions.writer.OnErrorReport(code, text);
			}
		}

		public virtual void NotifyProgressText(string name, string text)
		{
			if (eventOptions.writer != null)
			{
				eventOptions.writer.OnNameChanged(name, text);
			}
		}

		public virtual void NotifyFlagsChanged(string name, bool[] flags)
		{
			if (eventOptions.writer != null)
			{
				eventOptions.writer.OnFlagsChanged(name, flags);
			}
		}

		public virtual void NotifyRecordUpdated(string name, string value, string source, string target, string extra, bool flag)
		{
			if (eventOptions.writer != null)
			{
				eventOptions.writer.OnRequestDetails(name, value, source, target, extra, flag);
			}
		}

		public virtual void NotifyClosed(int code)
		{
			if (eventOptions.writer != null)
			{
				eventOptions.writer.OnStatusCode(code);
			}
		}

		public virtual void NotifyMessageReceived(string name, int index, string value)
		{
			if (eventOptions.writer != null)
			{
				eventOptions.writer.OnEntryAdded(name, index, value);
			}
		}

		public virtual void NotifyDataReceived(int code, long offset, int length, byte[] data)
		{
			if (eventOptions.writer != null)
			{
				eventOptions.writer.OnPayloadReceived(code, offset, length, data);
			}
		}
	}
}
