using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;

namespace QuadeRix
{
	
	
	internal class ConnectionFacade6 : IRecordWriter3, IDisposable
	{
		public const int AuthBasic = 0;
		public const int AuthDigest = 1;
		public const int AuthProprietary = 2;
		public const int AuthNone = 3;
		public const int AuthNtlm = 4;
		public const int AuthNegotiate = 5;
		public const int AuthOAuth = 6;
		public const int DepthUnspecified = 0;
		public const int DepthResourceOnly = 1;
		public const int DepthImmediateChildren = 2;
		public const int DepthInfinity = 3;
		public const int RedirectNever = 0;
		public const int RedirectAlways = 1;
		public const int RedirectSameScheme = 2;
		
		
		
		
		public ConnectionFacade6() : this(default(IListWriter))
		{
		}
		
		private DavConnection connection = default(DavConnection);
		
		private IListWriter listener = default(IListWriter);

		public ConnectionFacade6(IListWriter a)
		{
			this.listener = a;
			try
			{
				this.connection = new DavConnection(this, this);
				this.connection.SetRequestAccept("");
				this.connection.SetRequestAuthorization("");
				this.connection.SetRequestAuthScheme(0);
				this.connection.SetDepth(0);
				this.connection.SetRedirectPolicy(0);
				this.connection.SetRequestContent("");
				this.connection.SetLockOwner("");
				this.connection.SetLockScope("");
				this.connection.SetTimeoutSeconds(0);
				this.connection.SetLockToken("");
				this.connection.SetLockType("write");
				this.connection.SetOwnerText("");
				this.connection.SetTimeoutSetting(60);
				this.connection.SetStartOffset(0L);
				this.connection.SetSourcePath("");
			}
			catch (ConnectionException)
			{
			}
		}

		public void Dispose()
		{
			bool flag = this.connection != null;
			if (flag)
			{
				this.connection.Dispose();
				this.connection = null;
			}
		}

		public void SetListener(IListWriter a)
		{
			this.listener = a;
		}

		public string GetHost()
		{
			return (string)this.connection.GetRequestAccept();
		}

		public void SetHost(string a)
		{
			try
			{
				this.connection.SetRequestAccept(a);
			}
			catch (ConnectionException ex)
			{
				object obj = ex;
				throw new ErrorCodeException((ConnectionException)obj);
			}
		}

		public string GetPort()
		{
			return (string)this.connection.GetRequestAuthorization();
		}

		public void SetUserName(string a)
		{
			try
			{
				this.connection.SetRequestAuthorization(a);
			}
			catch (ConnectionException ex)
			{
				Exception ex2 = ex;
				throw new ErrorCodeException((ConnectionException)ex2);
			}
		}

		public int GetAuthMethodCode()
		{
			int result = this.connection.GetRequestAuthScheme();
			return result;
		}

		public string GetAuthMethod()
		{
			string result;
			try
			{
				int num = this.GetAuthMethodCode();
				int num2 = num;
				if (num2 <= 3)
				{
					switch (num2)
					{
					case 0:
						result = "BASIC";
						return result;
					case 1:
						result = "DIGEST";
						return result;
					case 2:
						result = "PROPRIETARY";
						return result;
					case 3:
						result = "NONE";
						return result;
					}
				}
				else
				{
					switch (num2)
					{
					case 4:
						result = "NTLM";
						return result;
					case 5:
						result = "NEGOTIATE";
						return result;
					case 6:
						result = "OAUTH";
						return result;
					}
				}
				throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", num, "' is invalid.", 242, 146));
			}
			catch (ConnectionException ex)
			{
				ConnectionException ex2 = ex;
				throw new ErrorCodeException((ConnectionException)ex2);
			}
		}

		public void SetAuthMethod(int a)
		{
			try
			{
				this.connection.SetRequestAuthScheme(a);
			}
			catch (ConnectionException ex)
			{
				object obj = ex;
				throw new ErrorCodeException((ConnectionException)obj);
			}
		}

		public void SetAuthMethodByName(string a)
		{
			try
			{
				bool flag = a == null;
				if (flag)
				{
					throw new ConnectionException("The Enum string value can't be null.");
				}
				object obj = EnumParser.TrimText<string>(a, 981, 988);
				string text = obj as string;
				object obj2 = text;
				if (obj2 != null)
				{
					bool flag2 = LookupTables.LookupTable348 == null;
					if (flag2)
					{
						Dictionary<string, int> dictionary = new Dictionary<string, int>(7);
						dictionary.Add("BASIC", 0);
						dictionary.Add("DIGEST", 1);
						dictionary.Add("PROPRIETARY", 2);
						dictionary.Add("NONE", 3);
						dictionary.Add("NTLM", 4);
						dictionary.Add("NEGOTIATE", 5);
						dictionary.Add("OAUTH", 6);
						LookupTables.LookupTable348 = dictionary;
					}
					int num;
					if (LookupTables.LookupTable348.TryGetValue(text, out num))
					{
						switch (num)
						{
						case 0:
							SetAuthMethod(0);
							break;
						case 1:
							SetAuthMethod(1);
							break;
						case 2:
							SetAuthMethod(2);
							break;
						case 3:
							SetAuthMethod(3);
							break;
						case 4:
							SetAuthMethod(4);
							break;
						case 5:
							SetAuthMethod(5);
							break;
						case 6:
							SetAuthMethod(6);
							break;
						}
						return;
					}
				}
				throw new ConnectionException(TransferPump.ReplaceText<string, string, string>("The Enum string value '", a, "' is invalid.", 'á', 'ê'));
			}
			catch (ConnectionException ex)
			{
				ConnectionException ex2 = ex;
				throw new ErrorCodeException((ConnectionException)ex2);
			}
		}

		public bool IsSecure()
		{
			bool result = this.connection.IsSessionConnected();
			return result;
		}

		public void SetSecure(bool a)
		{
			try
			{
				this.connection.SetRequestConnected(a);
			}
			catch (ConnectionException ex)
			{
				Exception ex2 = ex;
				throw new ErrorCodeException((ConnectionException)ex2);
			}
		}

		public void RemoveParameterAt(int a)
		{
			BusException.RemoveItemAt<System.Collections.ArrayList>(this.connection.GetRequestCookies(), a, 'Ȑ', 'ɖ');
		}

		public void ClearParameters()
		{
			ListClearer.ClearList<System.Collections.ArrayList>(this.connection.GetRequestCookies(), 'ȗ', 'Ʉ');
		}

		
		
		public void AddParameter()
		{
			SessionHandler.CollectState<System.Collections.ArrayList, object>(this.connection.GetRequestCookies(),  new Cookie(), 136, 237);
		}

		
		
		public void AddParameterValue(string a, string f)
		{
			SessionHandler.CollectState<System.Collections.ArrayList, object>(this.connection.GetRequestCookies(),  new Cookie(a, f), 925, 1016);
		}

		public int GetParameterCount()
		{
			int result = Pop3Connection.CountItems<System.Collections.ArrayList>(this.connection.GetRequestCookies(), 240, '¼');
			return result;
		}

		public string GetParameterName(int a)
		{
			object obj = ((Cookie)ListItemGetter.x<System.Collections.ArrayList>(this.connection.GetRequestCookies(), a, 'È', 249)).GetDomain();
			return obj as string;
		}

		public string GetParameterKind(int a)
		{
			return (string)((Cookie)ListItemGetter.x<System.Collections.ArrayList>(this.connection.GetRequestCookies(), a, 'ͯ', 862)).GetExpires();
		}

		public string GetParameterLabel(int a)
		{
			return (string)((Cookie)ListItemGetter.x<System.Collections.ArrayList>(this.connection.GetRequestCookies(), a, 'Ń', 370)).GetName();
		}

		public void SetParameterLabel(int a, string f)
		{
			try
			{
				((Cookie)ListItemGetter.x<System.Collections.ArrayList>(this.connection.GetRequestCookies(), a, '\u00A0', 145)).SetName(f);
			}
			catch (ConnectionException ex)
			{
				Exception ex2 = ex;
				throw new ErrorCodeException(ex2 as ConnectionException);
			}
		}

		public string GetParameterTag(int a)
		{
			object obj = ((Cookie)ListItemGetter.x<System.Collections.ArrayList>(this.connection.GetRequestCookies(), a, 'å', 212)).GetFrameworkLabel();
			return obj as string;
		}

		public bool IsParameterEnabled(int a)
		{
			bool result = ((Cookie)ListItemGetter.x<System.Collections.ArrayList>(this.connection.GetRequestCookies(), a, 'ȓ', 546)).GetSecure();
			return result;
		}

		public string GetParameterDescription(int a)
		{
			return (string)((Cookie)ListItemGetter.x<System.Collections.ArrayList>(this.connection.GetRequestCookies(), a, 'ȣ', 530)).GetValue();
		}

		public void SetParameterDescription(int a, string f)
		{
			try
			{
				((Cookie)ListItemGetter.x<System.Collections.ArrayList>(this.connection.GetRequestCookies(), a, 'ʚ', 683)).SetValue(f);
			}
			catch (ConnectionException ex)
			{
				Exception ex2 = ex;
				throw new ErrorCodeException((ConnectionException)ex2);
			}
		}

		public int GetDepthCode()
		{
			int result = this.connection.GetDepth();
			return result;
		}

		public string GetDepth()
		{
			string result;
			try
			{
				int num = this.GetDepthCode();
				int num2 = num;
				if (num2 != 0)
				{
					if (num2 != 1)
					{
						if (num2 != 2)
						{
							if (num2 != 3)
							{
								throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", num, "' is invalid.", 850, 818));
							}
							result = "INFINITY";
						}
						else
						{
							result = "IMMEDIATE_CHILDREN";
						}
					}
					else
					{
						result = "RESOURCE_ONLY";
					}
				}
				else
				{
					result = "UNSPECIFIED";
				}
			}
			catch (ConnectionException ex)
			{
				object obj = ex;
				throw new ErrorCodeException((ConnectionException)obj);
			}
			return result;
		}

		public void SetDepth(int a)
		{
			try
			{
				this.connection.SetDepth(a);
			}
			catch (ConnectionException ex)
			{
				Exception ex2 = ex;
				throw new ErrorCodeException(ex2 as ConnectionException);
			}
		}

		public void SetDepthByName(string a)
		{
			try
			{
				bool flag = a == null;
				if (flag)
				{
					throw new ConnectionException("The Enum string value can't be null.");
				}
				IConvertible convertible = EnumParser.TrimText<string>(a, 148, 157);
				if ((string)convertible != null)
				{
					if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>((string)convertible, "UNSPECIFIED", 'Ȍ', 'ȱ'))
					{
						this.SetDepth(0);
						return;
					}
					if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>((string)convertible, "RESOURCE_ONLY", 'Ȳ', 'ȏ'))
					{
						this.SetDepth(1);
						return;
					}
					if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(convertible as string, "IMMEDIATE_CHILDREN", 'Ʉ', 'ɹ'))
					{
						this.SetDepth(2);
						return;
					}
					if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(convertible as string, "INFINITY", 'Γ', 'ή'))
					{
						this.SetDepth(3);
						return;
					}
				}
				throw new ConnectionException("The Enum string value '" + a + "' is invalid.");
			}
			catch (ConnectionException ex)
			{
				ConnectionException ex2 = ex;
				throw new ErrorCodeException((ConnectionException)ex2);
			}
		}

		public void ApplySessionOptions()
		{
			try
			{
				this.connection.ApplyFirewallSettings(new FirewallSettings());
			}
			catch (ConnectionException ex)
			{
				object obj = ex;
				throw new ErrorCodeException(obj as ConnectionException);
			}
		}

		public bool IsProxyEnabled()
		{
			bool result = this.connection.GetFirewallConfig().GetFrameworkLabel();
			return result;
		}

		public void SetProxyEnabled(bool a)
		{
			try
			{
				this.connection.GetFirewallConfig().SetAutoDetect(a);
			}
			catch (ConnectionException ex)
			{
				Exception ex2 = ex;
				throw new ErrorCodeException((ConnectionException)ex2);
			}
		}

		public int GetProxyType()
		{
			int result = this.connection.GetFirewallConfig().GetFirewallType();
			return result;
		}

		public string GetProxyTypeName()
		{
			string result;
			try
			{
				int num = this.GetProxyType();
				int num2 = num;
				if (num2 != 0)
				{
					if (num2 != 1)
					{
						if (num2 != 2)
						{
							if (num2 != 3)
							{
								throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", num, "' is invalid.", 534, 630));
							}
							result = "SOCKS5";
						}
						else
						{
							result = "SOCKS4";
						}
					}
					else
					{
						result = "TUNNEL";
					}
				}
				else
				{
					result = "NONE";
				}
			}
			catch (ConnectionException ex)
			{
				object obj = ex;
				throw new ErrorCodeException((ConnectionException)obj);
			}
			return result;
		}

		public void SetProxyType(int a)
		{
			try
			{
				this.connection.GetFirewallConfig().SetFirewallType(a);
			}
			catch (ConnectionException ex)
			{
				Exception ex2 = ex;
				throw new ErrorCodeException((ConnectionException)ex2);
			}
		}

		public void SetProxyTypeName(string a)
		{
			try
			{
				bool flag = a == null;
				if (flag)
				{
					throw new ConnectionException("The Enum string value can't be null.");
				}
				IEquatable<string> equatable = EnumParser.TrimText<string>(a, 950, 959);
				string text = equatable as string;
				if (text != null)
				{
					if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(text, "NONE", 'ȹ', 'Ȅ'))
					{
						this.SetProxyType(0);
						return;
					}
					if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>((string)equatable, "TUNNEL", 'Ş', 'ţ'))
					{
						this.SetProxyType(1);
						return;
					}
					if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>((string)equatable, "SOCKS4", 'ɞ', 'ɣ'))
					{
						this.SetProxyType(2);
						return;
					}
					if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>((string)equatable, "SOCKS5", 'ś', 'Ŧ'))
					{
						this.SetProxyType(3);
						return;
					}
				}
				throw new ConnectionException("The Enum string value '" + a + "' is invalid.");
			}
			catch (ConnectionException ex)
			{
				ConnectionException ex2 = ex;
				throw new ErrorCodeException(ex2 as ConnectionException);
			}
		}

		public string GetProxyHost()
		{
			object obj = this.connection.GetFirewallConfig().GetHost();
			return obj as string;
		}

		public void SetProxyHost(string a)
		{
			try
			{
				this.connection.GetFirewallConfig().SetHost(a);
			}
			catch (ConnectionException ex)
			{
				Exception ex2 = ex;
				throw new ErrorCodeException((ConnectionException)ex2);
			}
		}

		public string GetProxyUser()
		{
			object obj = this.connection.GetFirewallConfig().GetPassword();
			return obj as string;
		}

		public void SetProxyUser(string a)
		{
			try
			{
				this.connection.GetFirewallConfig().SetPassword(a);
			}
			catch (ConnectionException ex)
			{
				Exception ex2 = ex;
				throw new ErrorCodeException((ConnectionException)ex2);
			}
		}

		public int GetProxyPort()
		{
			int result = this.connection.GetFirewallConfig().GetPort();
			return result;
		}

		public void SetProxyPort(int a)
		{
			try
			{
				this.connection.GetFirewallConfig().SetPort(a);
			}
			catch (ConnectionException ex)
			{
				Exception ex2 = ex;
				throw new ErrorCodeException(ex2 as ConnectionException);
			}
		}

		public string GetProxyPassword()
		{
			object obj = this.connection.GetFirewallConfig().GetUser();
			return obj as string;
		}

		public void SetProxyPassword(string a)
		{
			try
			{
				this.connection.GetFirewallConfig().SetUser(a);
			}
			catch (ConnectionException ex)
			{
				Exception ex2 = ex;
				throw new ErrorCodeException(ex2 as ConnectionException);
			}
		}

		public int GetRedirectCode()
		{
			int result = this.connection.GetRedirectPolicy();
			return result;
		}

		public string GetRedirectPolicy()
		{
			string result;
			try
			{
				int num = this.GetRedirectCode();
				int num2 = num;
				if (num2 != 0)
				{
					if (num2 != 1)
					{
						if (num2 != 2)
						{
							throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", num, "' is invalid.", 842, 810));
						}
						result = "SAME_SCHEME";
					}
					else
					{
						result = "ALWAYS";
					}
				}
				else
				{
					result = "NEVER";
				}
			}
			catch (ConnectionException ex)
			{
				Exception ex2 = ex;
				throw new ErrorCodeException(ex2 as ConnectionException);
			}
			return result;
		}

		public void SetRedirectCode(int a)
		{
			try
			{
				this.connection.SetRedirectPolicy(a);
			}
			catch (ConnectionException ex)
			{
				object obj = ex;
				throw new ErrorCodeException((ConnectionException)obj);
			}
		}

		public void SetRedirectPolicy(string a)
		{
			try
			{
				bool flag = a == null;
				if (flag)
				{
					throw new ConnectionException("The Enum string value can't be null.");
				}
				IEnumerable<char> enumerable = EnumParser.TrimText<string>(a, 208, 217);
				string text = enumerable as string;
				if (text != null)
				{
					if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>((string)enumerable, "NEVER", 'á', 'Ü'))
					{
						this.SetRedirectCode(0);
						return;
					}
					if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(text, "ALWAYS", '˹', '˄'))
					{
						this.SetRedirectCode(1);
						return;
					}
					if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(text, "SAME_SCHEME", 'ˎ', '˳'))
					{
						this.SetRedirectCode(2);
						return;
					}
				}
				throw new ConnectionException("The Enum string value '" + a + "' is invalid.");
			}
			catch (ConnectionException ex)
			{
				ConnectionException ex2 = ex;
				throw new ErrorCodeException(ex2 as ConnectionException);
			}
		}

		public bool IsKeepAlive()
		{
			bool result = this.connection.IsRequestIdle();
			return result;
		}

		public string GetUserAgent()
		{
			object obj = this.connection.GetRequestContent();
			return (string)obj;
		}

		public void SetUserAgent(string a)
		{
			try
			{
				this.connection.SetRequestContent(a);
			}
			catch (ConnectionException ex)
			{
				object obj = ex;
				throw new ErrorCodeException(obj as ConnectionException);
			}
		}

		public string GetAccept()
		{
			object obj = this.connection.GetRangeHeader();
			return obj as string;
		}

		public void SetAccept(string a)
		{
			try
			{
				this.connection.SetRangeHeader(a);
			}
			catch (ConnectionException ex)
			{
				object obj = ex;
				throw new ErrorCodeException(obj as ConnectionException);
			}
		}

		public string GetReferer()
		{
			object obj = this.connection.GetLockOwner();
			return obj as string;
		}

		public void SetReferer(string a)
		{
			try
			{
				this.connection.SetLockOwner(a);
			}
			catch (ConnectionException ex)
			{
				object obj = ex;
				throw new ErrorCodeException(obj as ConnectionException);
			}
		}

		public string GetOrigin()
		{
			object obj = this.connection.GetLockScope();
			return obj as string;
		}

		public void SetOrigin(string a)
		{
			try
			{
				this.connection.SetLockScope(a);
			}
			catch (ConnectionException ex)
			{
				Exception ex2 = ex;
				throw new ErrorCodeException(ex2 as ConnectionException);
			}
		}

		public int GetRequestCount()
		{
			int result = this.connection.GetTimeoutSeconds();
			return result;
		}

		public void SetRequestCount(int a)
		{
			try
			{
				this.connection.SetTimeoutSeconds(a);
			}
			catch (ConnectionException ex)
			{
				object obj = ex;
				throw new ErrorCodeException((ConnectionException)obj);
			}
		}

		public string GetLanguage()
		{
			return (string)this.connection.GetLockToken();
		}

		public void SetLanguage(string a)
		{
			try
			{
				this.connection.SetLockToken(a);
			}
			catch (ConnectionException ex)
			{
				object obj = ex;
				throw new ErrorCodeException(obj as ConnectionException);
			}
		}

		public string GetCharset()
		{
			object obj = this.connection.GetLockType();
			return obj as string;
		}

		public void SetCharset(string a)
		{
			try
			{
				this.connection.SetLockType(a);
			}
			catch (ConnectionException ex)
			{
				object obj = ex;
				throw new ErrorCodeException((ConnectionException)obj);
			}
		}

		public void RemoveRuleAt(int a)
		{
			BusException.RemoveItemAt<System.Collections.ArrayList>(this.connection.GetNamespaceList(), a, '\0', 'F');
		}

		public void ClearRules()
		{
			ListClearer.ClearList<System.Collections.ArrayList>(this.connection.GetNamespaceList(), 'ʛ', 'ˈ');
		}

		
		
		public void AddRule()
		{
			SessionHandler.CollectState<System.Collections.ArrayList, object>(this.connection.GetNamespaceList(),  new XmlAttribute(), 275, 374);
		}

		
		
		public void AddRuleValue(string a, string f)
		{
			SessionHandler.CollectState<System.Collections.ArrayList, object>(this.connection.GetNamespaceList(),  new XmlAttribute(a, f), 463, 426);
		}

		public int GetRuleCount()
		{
			int result = Pop3Connection.CountItems<System.Collections.ArrayList>(this.connection.GetNamespaceList(), 313, 'ŵ');
			return result;
		}

		public string GetRuleName(int a)
		{
			object obj = ((XmlAttribute)ListItemGetter.x<System.Collections.ArrayList>(this.connection.GetNamespaceList(), a, '˶', 711)).GetName();
			return obj as string;
		}

		public void SetRuleName(int a, string f)
		{
			try
			{
				((XmlAttribute)ListItemGetter.x<System.Collections.ArrayList>(this.connection.GetNamespaceList(), a, 'ώ', 1023)).SetName(f);
			}
			catch (ConnectionException ex)
			{
				Exception ex2 = ex;
				throw new ErrorCodeException((ConnectionException)ex2);
			}
		}

		public string GetRuleKind(int a)
		{
			return (string)((XmlAttribute)ListItemGetter.x<System.Collections.ArrayList>(this.connection.GetNamespaceList(), a, '\u0016', 39)).GetValue();
		}

		public void SetRuleKind(int a, string f)
		{
			try
			{
				((XmlAttribute)ListItemGetter.x<System.Collections.ArrayList>(this.connection.GetNamespaceList(), a, '*', 27)).SetValue(f);
			}
			catch (ConnectionException ex)
			{
				Exception ex2 = ex;
				throw new ErrorCodeException((ConnectionException)ex2);
			}
		}

		public string GetBaseUrl()
		{
			object obj = this.connection.GetBaseUrl();
			return obj as string;
		}

		public void SetBaseUrl(string a)
		{
			try
			{
				this.connection.SetBaseUrl(a);
			}
			catch (ConnectionException ex)
			{
				object obj = ex;
				throw new ErrorCodeException((ConnectionException)obj);
			}
		}

		public int GetRouteCount()
		{
			int result = Pop3Connection.CountItems<System.Collections.ArrayList>(this.connection.GetParameters(), 292, 'Ũ');
			return result;
		}

		public string GetRouteName(int a)
		{
			object obj = ((TextAccumulator2)ListItemGetter.x<System.Collections.ArrayList>(this.connection.GetParameters(), a, 'ʤ', 661)).GetFrameworkLabel();
			return obj as string;
		}

		public void SetRouteName(int a, string f)
		{
			try
			{
				((TextAccumulator2)ListItemGetter.x<System.Collections.ArrayList>(this.connection.GetParameters(), a, 'ƃ', 434)).SetText(f);
			}
			catch (ConnectionException ex)
			{
				object obj = ex;
				throw new ErrorCodeException(obj as ConnectionException);
			}
		}

		public string GetRouteKind(int a)
		{
			return (string)((TextAccumulator2)ListItemGetter.x<System.Collections.ArrayList>(this.connection.GetParameters(), a, '-', 28)).GetBuffer();
		}

		public void SetRouteKind(int a, string f)
		{
			try
			{
				((TextAccumulator2)ListItemGetter.x<System.Collections.ArrayList>(this.connection.GetParameters(), a, 'ƺ', 395)).SetBuffer(f);
			}
			catch (ConnectionException ex)
			{
				Exception ex2 = ex;
				throw new ErrorCodeException((ConnectionException)ex2);
			}
		}

		public string GetDefaultPath()
		{
			object obj = this.connection.GetOwnerText();
			return obj as string;
		}

		public void SetContentType(string a)
		{
			try
			{
				this.connection.SetOwnerText(a);
			}
			catch (ConnectionException ex)
			{
				Exception ex2 = ex;
				throw new ErrorCodeException((ConnectionException)ex2);
			}
		}

		public void RemoveContextAt(int a)
		{
			BusException.RemoveItemAt<System.Collections.ArrayList>(this.connection.GetProperties(), a, 'Ĉ', 'Ŏ');
		}

		public void ClearContexts()
		{
			ListClearer.ClearList<System.Collections.ArrayList>(this.connection.GetProperties(), '3', '`');
		}

		
		
		public void AddContext()
		{
			SessionHandler.CollectState<System.Collections.ArrayList, object>(this.connection.GetProperties(),  new DavProperty(), 547, 582);
		}

		
		
		public void AddContextValue(string a)
		{
			SessionHandler.CollectState<System.Collections.ArrayList, object>(this.connection.GetProperties(),  new DavProperty(a), 736, 645);
		}

		public int GetContextCount()
		{
			int result = Pop3Connection.CountItems<System.Collections.ArrayList>(this.connection.GetProperties(), 976, 'Μ');
			return result;
		}

		public string GetContextName(int a)
		{
			object obj = ((DavProperty)ListItemGetter.x<System.Collections.ArrayList>(this.connection.GetProperties(), a, 'n', 95)).GetDetail();
			return obj as string;
		}

		public void SetContextName(int a, string f)
		{
			try
			{
				((DavProperty)ListItemGetter.x<System.Collections.ArrayList>(this.connection.GetProperties(), a, '\r', 60)).SetValue(f);
			}
			catch (ConnectionException ex)
			{
				Exception ex2 = ex;
				throw new ErrorCodeException(ex2 as ConnectionException);
			}
		}

		public string GetContextKind(int a)
		{
			object obj = ((DavProperty)ListItemGetter.x<System.Collections.ArrayList>(this.connection.GetProperties(), a, 'ϐ', 993)).GetName();
			return obj as string;
		}

		public void SetContextKind(int a, string f)
		{
			try
			{
				((DavProperty)ListItemGetter.x<System.Collections.ArrayList>(this.connection.GetProperties(), a, 'ń', 373)).SetName(f);
			}
			catch (ConnectionException ex)
			{
				object obj = ex;
				throw new ErrorCodeException((ConnectionException)obj);
			}
		}

		public string GetContextLabel(int a)
		{
			object obj = ((DavProperty)ListItemGetter.x<System.Collections.ArrayList>(this.connection.GetProperties(), a, 'ǆ', 503)).GetNamespace();
			return obj as string;
		}

		public void SetContextLabel(int a, string f)
		{
			try
			{
				((DavProperty)ListItemGetter.x<System.Collections.ArrayList>(this.connection.GetProperties(), a, 'ġ', 272)).SetNamespace(f);
			}
			catch (ConnectionException ex)
			{
				object obj = ex;
				throw new ErrorCodeException(obj as ConnectionException);
			}
		}

		public int GetContextTag(int a)
		{
			int result = ((DavProperty)ListItemGetter.x<System.Collections.ArrayList>(this.connection.GetProperties(), a, 'Q', 96)).GetDepth();
			return result;
		}

		public void SetContextTag(int a, int f)
		{
			try
			{
				((DavProperty)ListItemGetter.x<System.Collections.ArrayList>(this.connection.GetProperties(), a, 'á', 208)).SetDepth(f);
			}
			catch (ConnectionException ex)
			{
				Exception ex2 = ex;
				throw new ErrorCodeException((ConnectionException)ex2);
			}
		}

		public string GetContextDescription(int a)
		{
			return (string)((DavProperty)ListItemGetter.x<System.Collections.ArrayList>(this.connection.GetProperties(), a, 'ȥ', 532)).GetCategory();
		}

		public string GetContextFlag(int a)
		{
			object obj = ((DavProperty)ListItemGetter.x<System.Collections.ArrayList>(this.connection.GetProperties(), a, 'ȶ', 519)).GetOsMajorVersion();
			return obj as string;
		}

		public void SetContextFlag(int a, string f)
		{
			try
			{
				((DavProperty)ListItemGetter.x<System.Collections.ArrayList>(this.connection.GetProperties(), a, 'ƥ', 404)).SetDetail(f);
			}
			catch (ConnectionException ex)
			{
				Exception ex2 = ex;
				throw new ErrorCodeException((ConnectionException)ex2);
			}
		}

		public void ConnectWithDefaults()
		{
			try
			{
				this.connection.SetRequestProxy(new ProxySettings2());
			}
			catch (ConnectionException ex)
			{
				Exception ex2 = ex;
				throw new ErrorCodeException((ConnectionException)ex2);
			}
		}

		public void ConnectTo(string a, int f)
		{
			try
			{
				this.connection.SetRequestProxy(new ProxySettings2(a, f));
			}
			catch (ConnectionException ex)
			{
				object obj = ex;
				throw new ErrorCodeException(obj as ConnectionException);
			}
		}

		public void ConnectWith(string a, int f, string h, string i)
		{
			try
			{
				this.connection.SetRequestProxy(new ProxySettings2(a, f, h, i));
			}
			catch (ConnectionException ex)
			{
				Exception ex2 = ex;
				throw new ErrorCodeException(ex2 as ConnectionException);
			}
		}

		public int GetCredentialAuthCode()
		{
			int result = this.connection.GetRequestProxy().GetFrameworkLabel();
			return result;
		}

		public string GetCredentialAuthMethod()
		{
			string result;
			try
			{
				int num = this.GetCredentialAuthCode();
				int num2 = num;
				if (num2 <= 3)
				{
					switch (num2)
					{
					case 0:
						result = "BASIC";
						return result;
					case 1:
						result = "DIGEST";
						return result;
					case 2:
						result = "PROPRIETARY";
						return result;
					case 3:
						result = "NONE";
						return result;
					}
				}
				else
				{
					switch (num2)
					{
					case 4:
						result = "NTLM";
						return result;
					case 5:
						result = "NEGOTIATE";
						return result;
					}
				}
				throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", num, "' is invalid.", 1007, 911));
			}
			catch (ConnectionException ex)
			{
				object obj = ex;
				throw new ErrorCodeException((ConnectionException)obj);
			}
		}

		public void SetCredentialAuthCode(int a)
		{
			try
			{
				this.connection.GetRequestProxy().SetStatus(a);
			}
			catch (ConnectionException ex)
			{
				object obj = ex;
				throw new ErrorCodeException((ConnectionException)obj);
			}
		}

		public void SetCredentialAuthMethod(string a)
		{
			try
			{
				bool flag = a == null;
				if (flag)
				{
					throw new ConnectionException("The Enum string value can't be null.");
				}
				IEnumerable<char> enumerable = EnumParser.TrimText<string>(a, 667, 658);
				string text = enumerable as string;
				if (text != null)
				{
					bool flag2 = LookupTables.LookupTable349 == null;
					if (flag2)
					{
						Dictionary<string, int> dictionary = new Dictionary<string, int>(6);
						dictionary.Add("BASIC", 0);
						dictionary.Add("DIGEST", 1);
						dictionary.Add("PROPRIETARY", 2);
						dictionary.Add("NONE", 3);
						dictionary.Add("NTLM", 4);
						dictionary.Add("NEGOTIATE", 5);
						LookupTables.LookupTable349 = dictionary;
					}
					int num;
					if (LookupTables.LookupTable349.TryGetValue((string)enumerable, out num))
					{
						switch (num)
						{
						case 0:
							this.SetCredentialAuthCode(0);
							break;
						case 1:
							this.SetCredentialAuthCode(1);
							break;
						case 2:
							this.SetCredentialAuthCode(2);
							break;
						case 3:
							this.SetCredentialAuthCode(3);
							break;
						case 4:
							this.SetCredentialAuthCode(4);
							break;
						case 5:
							this.SetCredentialAuthCode(5);
							break;
						}
						return;
					}
				}
				throw new ConnectionException(TransferPump.ReplaceText<string, string, string>("The Enum string value '", a, "' is invalid.", 'ɾ', 'ɵ'));
			}
			catch (ConnectionException ex)
			{
				ConnectionException ex2 = ex;
				throw new ErrorCodeException(ex2 as ConnectionException);
			}
		}

		public bool IsCredentialEnabled()
		{
			bool result = this.connection.GetRequestProxy().IsEnabled();
			return result;
		}

		public void SetCredentialEnabled(bool a)
		{
			try
			{
				this.connection.GetRequestProxy().SetEnabled(a);
			}
			catch (ConnectionException ex)
			{
				Exception ex2 = ex;
				throw new ErrorCodeException((ConnectionException)ex2);
			}
		}

		public string GetCredentialRealm()
		{
			object obj = this.connection.GetRequestProxy().GetPassword();
			return obj as string;
		}

		public void SetCredentialRealm(string a)
		{
			try
			{
				this.connection.GetRequestProxy().SetPassword(a);
			}
			catch (ConnectionException ex)
			{
				object obj = ex;
				throw new ErrorCodeException((ConnectionException)obj);
			}
		}

		public int GetCredentialPort()
		{
			int result = this.connection.GetRequestProxy().GetPort();
			return result;
		}

		public void SetCredentialPort(int a)
		{
			try
			{
				this.connection.GetRequestProxy().SetPort(a);
			}
			catch (ConnectionException ex)
			{
				object obj = ex;
				throw new ErrorCodeException((ConnectionException)obj);
			}
		}

		public string GetCredentialUser()
		{
			object obj = this.connection.GetRequestProxy().GetServerUrl();
			return obj as string;
		}

		public void SetCredentialUser(string a)
		{
			try
			{
				this.connection.GetRequestProxy().SetServerUrl(a);
			}
			catch (ConnectionException ex)
			{
				Exception ex2 = ex;
				throw new ErrorCodeException(ex2 as ConnectionException);
			}
		}

		public string GetCredentialPassword()
		{
			return (string)this.connection.GetRequestProxy().GetUserName();
		}

		public void SetCredentialPassword(string a)
		{
			try
			{
				this.connection.GetRequestProxy().SetUserName(a);
			}
			catch (ConnectionException ex)
			{
				Exception ex2 = ex;
				throw new ErrorCodeException((ConnectionException)ex2);
			}
		}

		public string GetCertificatePath()
		{
			object obj = this.connection.GetRequestReferer();
			return obj as string;
		}

		public void SetCertificatePath(string a)
		{
			try
			{
				this.connection.SetRequestReferer(a);
			}
			catch (ConnectionException ex)
			{
				object obj = ex;
				throw new ErrorCodeException((ConnectionException)obj);
			}
		}

		public int GetHeaderCount()
		{
			int result = Pop3Connection.CountItems<System.Collections.ArrayList>(this.connection.GetResources(), 429, 'ǡ');
			return result;
		}

		public string GetHeaderName(int a)
		{
			return (string)((HostEntry)ListItemGetter.x<System.Collections.ArrayList>(this.connection.GetResources(), a, '\u009F', 174)).GetUser();
		}

		public string GetHeaderValue(int a)
		{
			object obj = ((HostEntry)ListItemGetter.x<System.Collections.ArrayList>(this.connection.GetResources(), a, '͊', 891)).GetDotNetLabelText();
			return obj as string;
		}

		public string GetHeaderKind(int a)
		{
			object obj = ((HostEntry)ListItemGetter.x<System.Collections.ArrayList>(this.connection.GetResources(), a, 'Đ', 289)).GetDomain();
			return obj as string;
		}

		public string GetHeaderLabel(int a)
		{
			return (string)((HostEntry)ListItemGetter.x<System.Collections.ArrayList>(this.connection.GetResources(), a, 'Ê', 251)).GetRealm();
		}

		public string GetHeaderTag(int a)
		{
			return (string)((HostEntry)ListItemGetter.x<System.Collections.ArrayList>(this.connection.GetResources(), a, 'ș', 552)).GetToken();
		}

		public string GetHeaderDescription(int a)
		{
			return (string)((HostEntry)ListItemGetter.x<System.Collections.ArrayList>(this.connection.GetResources(), a, 'Ʀ', 407)).GetScheme();
		}

		public string GetServerBanner()
		{
			return (string)this.connection.GetStatusLine();
		}

		public int GetRetryCount()
		{
			int result = this.connection.GetTimeoutSetting();
			return result;
		}

		public void SetTimeoutSeconds(int a)
		{
			try
			{
				this.connection.SetTimeoutSetting(a);
			}
			catch (ConnectionException ex)
			{
				Exception ex2 = ex;
				throw new ErrorCodeException((ConnectionException)ex2);
			}
		}

		public byte[] GetPayload()
		{
			object obj = this.connection.GetReceivedBytes();
			return obj as byte[];
		}

		public long GetSizeLimit()
		{
			long result = this.connection.GetStartOffset();
			return result;
		}

		public void SetSizeLimit(long a)
		{
			try
			{
				this.connection.SetStartOffset(a);
			}
			catch (ConnectionException ex)
			{
				object obj = ex;
				throw new ErrorCodeException(obj as ConnectionException);
			}
		}

		public string GetEncoding()
		{
			object obj = this.connection.GetResponseHeaderText();
			return obj as string;
		}

		public string GetSessionData()
		{
			object obj = this.connection.GetSourcePath();
			return obj as string;
		}

		public void SetSessionData(string a)
		{
			try
			{
				this.connection.SetSourcePath(a);
			}
			catch (ConnectionException ex)
			{
				Exception ex2 = ex;
				throw new ErrorCodeException((ConnectionException)ex2);
			}
		}

		public void AddFileHeader(string a, string f)
		{
			try
			{
				this.connection.h(a, f);
			}
			catch (ConnectionException ex)
			{
				Exception ex2 = ex;
				throw new ErrorCodeException(ex2 as ConnectionException);
			}
		}

		public void AddRequestHeader(string a, string f)
		{
			try
			{
				this.connection.AddNamespaceEntry(a, f);
			}
			catch (ConnectionException ex)
			{
				Exception ex2 = ex;
				throw new ErrorCodeException(ex2 as ConnectionException);
			}
		}

		public string ReadFileText(string a)
		{
			string result;
			try
			{
				result = (string)this.connection.b(a);
			}
			catch (ConnectionException ex)
			{
				ConnectionException ex2 = ex;
				throw new ErrorCodeException((ConnectionException)ex2);
			}
			return result;
		}

		public void AddCookie(string a, string f)
		{
			try
			{
				this.connection.CopyResource(a, f);
			}
			catch (ConnectionException ex)
			{
				Exception ex2 = ex;
				throw new ErrorCodeException((ConnectionException)ex2);
			}
		}

		public void RemoveFile(string a)
		{
			try
			{
				this.connection.DeleteResource(a);
			}
			catch (ConnectionException ex)
			{
				Exception ex2 = ex;
				throw new ErrorCodeException(ex2 as ConnectionException);
			}
		}

		public void Reconnect()
		{
			try
			{
				this.connection.ProcessEvents();
			}
			catch (ConnectionException ex)
			{
				object obj = ex;
				throw new ErrorCodeException((ConnectionException)obj);
			}
		}

		public void DeleteRemoteFile(string a)
		{
			try
			{
				this.connection.ListAllProperties(a);
			}
			catch (ConnectionException ex)
			{
				Exception ex2 = ex;
				throw new ErrorCodeException(ex2 as ConnectionException);
			}
		}

		public void MoveFile(string a)
		{
			try
			{
				this.connection.ListPropertyNames(a);
			}
			catch (ConnectionException ex)
			{
				Exception ex2 = ex;
				throw new ErrorCodeException(ex2 as ConnectionException);
			}
		}

		public string GetFileInfo(string a)
		{
			string result;
			try
			{
				result = (string)this.connection.GetPropertyValue(a);
			}
			catch (ConnectionException ex)
			{
				ConnectionException ex2 = ex;
				throw new ErrorCodeException(ex2 as ConnectionException);
			}
			return result;
		}

		public void CreateDirectory(string a)
		{
			try
			{
				this.connection.PutResource(a);
			}
			catch (ConnectionException ex)
			{
				Exception ex2 = ex;
				throw new ErrorCodeException((ConnectionException)ex2);
			}
		}

		public void Disconnect()
		{
			try
			{
				this.connection.Interrupt();
			}
			catch (ConnectionException ex)
			{
				Exception ex2 = ex;
				throw new ErrorCodeException(ex2 as ConnectionException);
			}
		}

		public void RenameFile(string a)
		{
			try
			{
				this.connection.ListResources(a);
			}
			catch (ConnectionException ex)
			{
				Exception ex2 = ex;
				throw new ErrorCodeException((ConnectionException)ex2);
			}
		}

		public void DeleteDirectory(string a)
		{
			try
			{
				this.connection.Lock(a);
			}
			catch (ConnectionException ex)
			{
				Exception ex2 = ex;
				throw new ErrorCodeException((ConnectionException)ex2);
			}
		}

		public void ListDirectory(string a)
		{
			try
			{
				this.connection.MakeCollection(a);
			}
			catch (ConnectionException ex)
			{
				object obj = ex;
				throw new ErrorCodeException((ConnectionException)obj);
			}
		}

		public void MoveRemoteFile(string a, string f)
		{
			try
			{
				this.connection.MoveResource(a, f);
			}
			catch (ConnectionException ex)
			{
				Exception ex2 = ex;
				throw new ErrorCodeException((ConnectionException)ex2);
			}
		}

		public void SetWorkingDirectory(string a)
		{
			try
			{
				this.connection.PatchProperties(a);
			}
			catch (ConnectionException ex)
			{
				object obj = ex;
				throw new ErrorCodeException(obj as ConnectionException);
			}
		}

		public void UploadBytes(string a, byte[] f)
		{
			try
			{
				this.connection.UploadContent(a, f);
			}
			catch (ConnectionException ex)
			{
				object obj = ex;
				throw new ErrorCodeException((ConnectionException)obj);
			}
		}

		public void CheckFileExists(string a)
		{
			try
			{
				this.connection.FetchContent(a);
			}
			catch (ConnectionException ex)
			{
				Exception ex2 = ex;
				throw new ErrorCodeException(ex2 as ConnectionException);
			}
		}

		public void ClearSession()
		{
			try
			{
				this.connection.Initialize();
			}
			catch (ConnectionException ex)
			{
				object obj = ex;
				throw new ErrorCodeException((ConnectionException)obj);
			}
		}

		public void UploadStream(Stream a)
		{
			try
			{
				this.connection.AssignResource((StreamWrapper)a);
			}
			catch (ConnectionException ex)
			{
				Exception ex2 = ex;
				throw new ErrorCodeException((ConnectionException)ex2);
			}
		}

		public void DownloadFile(string a, string f)
		{
			try
			{
				this.connection.SetProperty(a, f);
			}
			catch (ConnectionException ex)
			{
				Exception ex2 = ex;
				throw new ErrorCodeException(ex2 as ConnectionException);
			}
		}

		public void DownloadStream(Stream a)
		{
			try
			{
				this.connection.AssignStream((StreamWrapper)a);
			}
			catch (ConnectionException ex)
			{
				object obj = ex;
				throw new ErrorCodeException((ConnectionException)obj);
			}
		}

		public void OpenFile(string a)
		{
			try
			{
				this.connection.Unlock(a);
			}
			catch (ConnectionException ex)
			{
				Exception ex2 = ex;
				throw new ErrorCodeException((ConnectionException)ex2);
			}
		}

		public virtual void OnStatusChanged(int a, string f)
		{
			bool flag = this.listener != null;
			if (flag)
			{
				this.listener.OnInfo(a, f);
			}
		}

		
		
		public virtual void OnErrorRaised(string a, int f, string h)
		{
			bool flag = this.listener != null;
			if (flag)
			{
				this.listener.OnAuthRequest(a, f, h);
			}
		}

		
		
		public virtual void OnTransferProgress(string a, string f, string h, string i, string m, string r)
		{
			bool flag = this.listener != null;
			if (flag)
			{
				this.listener.OnHeaders(a, f, h, i, m, r);
			}
		}

		
		
		public virtual void OnDataReceived(int a, string f)
		{
			bool flag = this.listener != null;
			if (flag)
			{
				this.listener.OnProgress(a, f);
			}
		}

		
		
		public virtual void OnTimeout(int a)
		{
			bool flag = this.listener != null;
			if (flag)
			{
				this.listener.OnCode(a);
			}
		}

		
		
		public virtual void OnHeaderReceived(int a, string f)
		{
			bool flag = this.listener != null;
			if (flag)
			{
				this.listener.OnNotice(a, f);
			}
		}

		
		
		public virtual void OnCookieReceived(string a, string f)
		{
			bool flag = this.listener != null;
			if (flag)
			{
				this.listener.OnPair(a, f);
			}
		}

		
		
		public virtual void OnFlagsChanged(string a, bool[] f)
		{
			bool flag = this.listener != null;
			if (flag)
			{
				this.listener.OnFlags(a, f);
			}
		}

		
		
		public virtual void OnMessage(string a, string f)
		{
			bool flag = this.listener != null;
			if (flag)
			{
				this.listener.OnValue(a, f);
			}
		}

		
		
		public virtual void OnAuthenticationRequired(string a, string f, string h, string i, string m, bool r)
		{
			bool flag = this.listener != null;
			if (flag)
			{
				this.listener.OnSecureHeaders(a, f, h, i, m, r);
			}
		}

		
		
		public virtual void OnRetry(int a)
		{
			bool flag = this.listener != null;
			if (flag)
			{
				this.listener.OnIndex(a);
			}
		}

		
		
		public virtual void OnConnectionLost(string a, int f, string h)
		{
			bool flag = this.listener != null;
			if (flag)
			{
				this.listener.OnAddress(a, f, h);
			}
		}

		
		
		public virtual void OnChunkReceived(int a, long f, int h, byte[] i)
		{
			bool flag = this.listener != null;
			if (flag)
			{
				this.listener.OnChunk(a, f, h, i);
			}
		}

		internal sealed class TransformState
		{
			internal TextBuffer2 InputState;

			internal ICryptoTransform Transform;

			internal ByteBuffer ReadStage;

			internal ByteBuffer WriteStage;

			internal int Position;

			internal int Length;

			internal int Offset;

			internal TextBuffer2 OutputState;

			internal int Count;

			internal IOffsetReader Result;

			internal bool IsFinal;

			internal int Flags;

			internal TextBuffer2 PendingState;

			internal bool IsClosed;
		}
	}
}
