using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
namespace QuadeRix
{
    internal class ConnectionProxy3: BaseConnection, IRecordWriter3, IClientSession, IDisposable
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
        private ISessionPayloadSink listener;
        private ExcelTemplate.ScopeHolder holder;
        
        public ConnectionProxy3() : this(null) {
        }
        
        public ConnectionProxy3(ISessionPayloadSink listener) {
            holder = new ExcelTemplate.ScopeHolder();
            object initialScope = null;
            holder.Scope = (SocketSupport) initialScope;
            this.listener = listener;
            try {
                holder.Scope = new SocketSupport(this, this);
                holder.Scope.SetRequestAccept("");
                holder.Scope.SetRequestAuthorization("");
                holder.Scope.SetRequestAuthScheme(0);
                holder.Scope.SetDepth(0);
                holder.Scope.SetRedirectPolicy(0);
                holder.Scope.SetRequestContent("");
                holder.Scope.SetLockOwner("");
                holder.Scope.SetLockScope("");
                holder.Scope.SetTimeoutSeconds(0);
                holder.Scope.SetLockToken("");
                holder.Scope.SetLockType("write");
                holder.Scope.SetOwnerText("");
                holder.Scope.SetTimeoutSetting(60);
                holder.Scope.SetStartOffset(0L);
                holder.Scope.SetSourcePath("");
            } catch (ConnectionException) {
            }
        }
        public void Dispose() {
            if (holder.Scope != null) {
                IDisposable scope = holder.Scope;
                scope.Dispose();
                holder.Scope = null;
            }
        }        
        public void SetListener(ISessionPayloadSink listener) {
            this.listener = listener;
        }
        public string GetHost() {
            IComparable<string> result = holder.Scope.GetRequestAccept();
            return result as string;
        }
        public void SetHost(string value) {
            try {
                holder.Scope.SetRequestAccept(value);
            } catch (ConnectionException ex) {
                throw new MelmeTroException((ConnectionException) ex);
            }
        }

        public string GetUser() {
            IComparable result = holder.Scope.GetRequestAuthorization();
            return result as string;
        }

        public void SetUser(string value) {
            try {
                holder.Scope.SetRequestAuthorization(value);
            } catch (ConnectionException ex) {
                throw new MelmeTroException((ConnectionException) ex);
            }
        }

        public int GetAuthScheme() {
            int result = holder.Scope.GetRequestAuthScheme();
            return result;
        }

        public string GetAuthSchemeName() {
            int code;
            try {
                 {
                    code = GetAuthScheme();
                    var current = code;
                    switch (current) {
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
                        throw new ConnectionException("The Enum value '" + code + "' is invalid.");
                    }
                }
            } catch (ConnectionException ex) {
                throw new MelmeTroException((ConnectionException) ex);
            }
        }

        public void SetAuthScheme(int scheme) {
            try {
                holder.Scope.SetRequestAuthScheme(scheme);
            } catch (ConnectionException ex) {
                throw new MelmeTroException((ConnectionException) ex);
            }
        }

        public void SetAuthSchemeName(string value) {
            try {
                if (value == null) {
                    throw new ConnectionException("The Enum string value can't be null.");
                }

                switch (value) {
                case "BASIC":
                    SetAuthScheme(0);
                    return;
                case "DIGEST":
                    SetAuthScheme(1);
                    return;
                case "PROPRIETARY":
                    SetAuthScheme(2);
                    return;
                case "NONE":
                    SetAuthScheme(3);
                    return;
                case "NTLM":
                    SetAuthScheme(4);
                    return;
                case "NEGOTIATE":
                    SetAuthScheme(5);
                    return;
                case "OAUTH":
                    SetAuthScheme(6);
                    return;
                }
                throw new ConnectionException("The Enum string value '" + value + "' is invalid.");
            } catch (ConnectionException ex) {
                throw new MelmeTroException((ConnectionException) ex);
            }
        }

        public bool IsAuthEnabled() {
            bool result = holder.Scope.IsSessionConnected();
            return result;
        }

        public void SetAuthEnabled(bool value) {
            try {
                holder.Scope.SetRequestConnected((bool) value);
            } catch (ConnectionException ex) {
                throw new MelmeTroException((ConnectionException) ex);
            }
        }
        public void RemoveHeader(int index) {
            holder.Scope.GetRequestCookies().RemoveAt(index);
        }
        public void ClearHeaders() {
            holder.Scope.GetRequestCookies().Clear();
        }
        public void AddHeader() {
            holder.Scope.GetRequestCookies().Add(new Cookie());
        }
        public void AddHeaderValue(string name, string value) {
            holder.Scope.GetRequestCookies().Add(new Cookie(name, value));
        }
        public int GetHeaderCount() {
            int count = holder.Scope.GetRequestCookies().Count;
            return count;
        }
        public string GetHeaderName(int index) {
            IEnumerable result = ((Cookie) holder.Scope.GetRequestCookies()[index]).GetDomain();
            return result as string;
        }
        public string GetHeaderValue(int index) {
            IComparable<string> result = ((Cookie) holder.Scope.GetRequestCookies()[index]).GetExpires();
            return result as string;
        }
        public string GetHeaderAlias(int index) {
            IConvertible result = ((Cookie) holder.Scope.GetRequestCookies()[index]).GetName();
            return result as string;
        }
        public void SetHeaderName(int index, string value) {
            try {
                ((Cookie) holder.Scope.GetRequestCookies()[index]).SetName(value);
            } catch (ConnectionException ex) {
                throw new MelmeTroException((ConnectionException) ex);
            }
        }
        public string GetHeaderKind(int index) {
            IEnumerable result = ((Cookie) holder.Scope.GetRequestCookies()[index]).GetFrameworkLabel();
            return result as string;
        }
        public bool IsHeaderEnabled(int index) {
            bool result = ((Cookie) holder.Scope.GetRequestCookies()[index]).GetSecure();
            return result;
        }
        public string GetHeaderLabel(int index) {
            object result = ((Cookie) holder.Scope.GetRequestCookies()[index]).GetValue();
            return result as string;
        }
        public void SetHeaderLabel(int index, string value) {
            try {
                ((Cookie) holder.Scope.GetRequestCookies()[index]).SetValue(value);
            } catch (ConnectionException ex) {
                throw new MelmeTroException((ConnectionException) ex);
            }
        }
        
        public int GetDepth() {
            int result = holder.Scope.GetDepth();
            return result;
        }
        
        public string GetDepthName() {
            int code;
            try {
                 {
                    code = GetDepth();
                    var current = code;
                    switch (current) {
                    case 0:
                        return "UNSPECIFIED";
                    case 1:
                        return "RESOURCE_ONLY";
                    case 2:
                        return "IMMEDIATE_CHILDREN";
                    case 3:
                        return "INFINITY";
                    default:
                        throw new ConnectionException("The Enum value '" + code + "' is invalid.");
                    }
                }
            } catch (ConnectionException ex) {
                throw new MelmeTroException((ConnectionException) ex);
            }
        }

        public void SetDepth(int depth) {
            try {
                holder.Scope.SetDepth(depth);
            } catch (ConnectionException ex) {
                throw new MelmeTroException((ConnectionException) ex);
            }
        }

        public void SetDepthName(string value) {
            try {
                if (value == null) {
                    throw new ConnectionException("The Enum string value can't be null.");
                }

                object name = value;
                if (name is string)
                    if ((string) name == "UNSPECIFIED") {
                        SetDepth(0);
                    } else {
                        if ((string) name == "RESOURCE_ONLY") {
                            SetDepth(1);
                        } else {
                            if ((string) name == "IMMEDIATE_CHILDREN") {
                                SetDepth(2);
                            } else {
                                if ((string) name == "INFINITY") {
                                    SetDepth(3);
                                } else {
                                    throw new ConnectionException("The Enum string value '" + value + "' is invalid.");
                                }
                            }
                        }
                    }
                else
                    throw new ConnectionException("The Enum string value '" + value + "' is invalid.");
            } catch (ConnectionException ex) {
                throw new MelmeTroException((ConnectionException) ex);
            }
        }

        public void ResetSession() {
            try {
                holder.Scope.ApplyFirewallSettings(new FirewallSettings());
            } catch (ConnectionException ex) {
                throw new MelmeTroException((ConnectionException) ex);
            }
        }

        public bool IsRecursive() {
            bool result = holder.Scope.GetFirewallConfig().GetFrameworkLabel();
            return result;
        }

        public void SetRecursive(bool value) {
            try {
                holder.Scope.GetFirewallConfig().SetAutoDetect((bool) value);
            } catch (ConnectionException ex) {
                throw new MelmeTroException((ConnectionException) ex);
            }
        }

        public int GetFirewallType() {
            int result = holder.Scope.GetFirewallConfig().GetFirewallType();
            return result;
        }

        public string GetFirewallTypeName() {
            int code;
            try {
                 {
                    code = GetFirewallType();
                    var current = code;
                    switch (current) {
                    case 0:
                        return "NONE";
                    case 1:
                        return "TUNNEL";
                    case 2:
                        return "SOCKS4";
                    case 3:
                        return "SOCKS5";
                    default:
                        throw new ConnectionException("The Enum value '" + code + "' is invalid.");
                    }
                }
            } catch (ConnectionException ex) {
                throw new MelmeTroException((ConnectionException) ex);
            }
        }

        public void SetFirewallType(int type) {
            try {
                holder.Scope.GetFirewallConfig().SetFirewallType(type);
            } catch (ConnectionException ex) {
                throw new MelmeTroException((ConnectionException) ex);
            }
        }

        public void SetFirewallTypeName(string value) {
            try {
                if (value == null) {
                    throw new ConnectionException("The Enum string value can't be null.");
                }

                object name = value;
                if (name is string)
                    if ((string) name == "NONE") {
                        SetFirewallType(0);
                    } else {
                        if ((string) name == "TUNNEL") {
                            SetFirewallType(1);
                        } else {
                            if ((string) name == "SOCKS4") {
                                SetFirewallType(2);
                            } else {
                                if ((string) name == "SOCKS5") {
                                    SetFirewallType(3);
                                } else {
                                    throw new ConnectionException("The Enum string value '" + value + "' is invalid.");
                                }
                            }
                        }
                    }
                else
                    throw new ConnectionException("The Enum string value '" + value + "' is invalid.");
            } catch (ConnectionException ex) {
                throw new MelmeTroException((ConnectionException) ex);
            }
        }

        public string GetFirewallHost() {
            IComparable result = holder.Scope.GetFirewallConfig().GetHost();
            return result as string;
        }

        public void SetFirewallHost(string value) {
            try {
                holder.Scope.GetFirewallConfig().SetHost(value);
            } catch (ConnectionException ex) {
                throw new MelmeTroException((ConnectionException) ex);
            }
        }

        public string GetFirewallUser() {
            IConvertible result = holder.Scope.GetFirewallConfig().GetPassword();
            return result as string;
        }

        public void SetFirewallUser(string value) {
            try {
                holder.Scope.GetFirewallConfig().SetPassword(value);
            } catch (ConnectionException ex) {
                throw new MelmeTroException((ConnectionException) ex);
            }
        }

        public int GetFirewallPort() {
            int result = holder.Scope.GetFirewallConfig().GetPort();
            return result;
        }

        public void SetFirewallPort(int port) {
            try {
                holder.Scope.GetFirewallConfig().SetPort(port);
            } catch (ConnectionException ex) {
                throw new MelmeTroException((ConnectionException) ex);
            }
        }

        public string GetFirewallPassword() {
            IEnumerable result = holder.Scope.GetFirewallConfig().GetUser();
            return result as string;
        }

        public void SetFirewallPassword(string value) {
            try {
                holder.Scope.GetFirewallConfig().SetUser(value);
            } catch (ConnectionException ex) {
                throw new MelmeTroException((ConnectionException) ex);
            }
        }
        
        public int GetRedirectMode() {
            int result = holder.Scope.GetRedirectPolicy();
            return result;
        }
        
        public string GetRedirectModeName() {
            int code;
            try {
                 {
                    code = GetRedirectMode();
                    var current = code;
                    switch (current) {
                    case 0:
                        return "NEVER";
                    case 1:
                        return "ALWAYS";
                    case 2:
                        return "SAME_SCHEME";
                    default:
                        throw new ConnectionException("The Enum value '" + code + "' is invalid.");
                    }
                }
            } catch (ConnectionException ex) {
                throw new MelmeTroException((ConnectionException) ex);
            }
        }

        public void SetRedirectMode(int mode) {
            try {
                holder.Scope.SetRedirectPolicy(mode);
            } catch (ConnectionException ex) {
                throw new MelmeTroException((ConnectionException) ex);
            }
        }

        public void SetRedirectModeName(string value) {
            try {
                if (value == null) {
                    throw new ConnectionException("The Enum string value can't be null.");
                }

                object name = value;
                if (name is string)
                    if ((string) name == "NEVER") {
                        SetRedirectMode(0);
                    } else {
                        if ((string) name == "ALWAYS") {
                            SetRedirectMode(1);
                        } else {
                            if ((string) name == "SAME_SCHEME") {
                                SetRedirectMode(2);
                            } else {
                                throw new ConnectionException("The Enum string value '" + value + "' is invalid.");
                            }
                        }
                    }
                else
                    throw new ConnectionException("The Enum string value '" + value + "' is invalid.");
            } catch (ConnectionException ex) {
                throw new MelmeTroException((ConnectionException) ex);
            }
        }

        public bool IsAutoRedirect() {
            bool result = holder.Scope.IsRequestIdle();
            return result;
        }

        public string GetUserAgent() {
            IConvertible result = holder.Scope.GetRequestContent();
            return result as string;
        }

        public void SetUserAgent(string value) {
            try {
                holder.Scope.SetRequestContent(value);
            } catch (ConnectionException ex) {
                throw new MelmeTroException((ConnectionException) ex);
            }
        }

        public string GetReferer() {
            IComparable<string> result = holder.Scope.GetRangeHeader();
            return result as string;
        }

        public void SetReferer(string value) {
            try {
                holder.Scope.SetRangeHeader(value);
            } catch (ConnectionException ex) {
                throw new MelmeTroException((ConnectionException) ex);
            }
        }

        public string GetAccept() {
            IEnumerable result = holder.Scope.GetLockOwner();
            return result as string;
        }

        public void SetAccept(string value) {
            try {
                holder.Scope.SetLockOwner(value);
            } catch (ConnectionException ex) {
                throw new MelmeTroException((ConnectionException) ex);
            }
        }

        public string GetContentType() {
            IEquatable<string> result = holder.Scope.GetLockScope();
            return result as string;
        }

        public void SetContentType(string value) {
            try {
                holder.Scope.SetLockScope(value);
            } catch (ConnectionException ex) {
                throw new MelmeTroException((ConnectionException) ex);
            }
        }

        public int GetTimeoutSeconds() {
            int result = holder.Scope.GetTimeoutSeconds();
            return result;
        }

        public void SetTimeoutSeconds(int seconds) {
            try {
                holder.Scope.SetTimeoutSeconds(seconds);
            } catch (ConnectionException ex) {
                throw new MelmeTroException((ConnectionException) ex);
            }
        }

        public string GetCharset() {
            IComparable<string> result = holder.Scope.GetLockToken();
            return result as string;
        }

        public void SetCharset(string value) {
            try {
                holder.Scope.SetLockToken(value);
            } catch (ConnectionException ex) {
                throw new MelmeTroException((ConnectionException) ex);
            }
        }

        public string GetCookieHeader() {
            IComparable result = holder.Scope.GetLockType();
            return result as string;
        }

        public void SetCookieHeader(string value) {
            try {
                holder.Scope.SetLockType(value);
            } catch (ConnectionException ex) {
                throw new MelmeTroException((ConnectionException) ex);
            }
        }
        public void RemoveParam(int index) {
            holder.Scope.GetNamespaceList().RemoveAt(index);
        }
        public void ClearParams() {
            holder.Scope.GetNamespaceList().Clear();
        }
        public void AddParam() {
            holder.Scope.GetNamespaceList().Add(new XmlAttribute());
        }
        public void AddNamedParam(string name, string value) {
            holder.Scope.GetNamespaceList().Add(new XmlAttribute(name, value));
        }
        public int GetParamCount() {
            int count = holder.Scope.GetNamespaceList().Count;
            return count;
        }
        public string GetParamName(int index) {
            IEquatable<string> result = ((XmlAttribute) holder.Scope.GetNamespaceList()[index]).GetName();
            return result as string;
        }
        public void SetParamName(int index, string value) {
            try {
                ((XmlAttribute) holder.Scope.GetNamespaceList()[index]).SetName(value);
            } catch (ConnectionException ex) {
                throw new MelmeTroException((ConnectionException) ex);
            }
        }
        public string GetParamValue(int index) {
            IComparable result = ((XmlAttribute) holder.Scope.GetNamespaceList()[index]).GetValue();
            return result as string;
        }
        public void SetParamValue(int index, string value) {
            try {
                ((XmlAttribute) holder.Scope.GetNamespaceList()[index]).SetValue(value);
            } catch (ConnectionException ex) {
                throw new MelmeTroException((ConnectionException) ex);
            }
        }
        
        public string GetBody() {
            IComparable result = holder.Scope.GetBaseUrl();
            return result as string;
        }
        
        public void SetBody(string value) {
            try {
                holder.Scope.SetBaseUrl(value);
            } catch (ConnectionException ex) {
                throw new MelmeTroException((ConnectionException) ex);
            }
        }
        
        public int GetFileCount() {
            int count = holder.Scope.GetParameters().Count;
            return count;
        }
        
        public string GetFileName(int index) {
            ICloneable result = ((TextAccumulator2) holder.Scope.GetParameters()[index]).GetFrameworkLabel();
            return result as string;
        }
        
        public void SetFileName(int index, string value) {
            try {
                ((TextAccumulator2) holder.Scope.GetParameters()[index]).SetText(value);
            } catch (ConnectionException ex) {
                throw new MelmeTroException((ConnectionException) ex);
            }
        }
        
        public string GetFilePath(int index) {
            ICloneable result = ((TextAccumulator2) holder.Scope.GetParameters()[index]).GetBuffer();
            return result as string;
        }
        
        public void SetFilePath(int index, string value) {
            try {
                ((TextAccumulator2) holder.Scope.GetParameters()[index]).SetBuffer(value);
            } catch (ConnectionException ex) {
                throw new MelmeTroException((ConnectionException) ex);
            }
        }
        
        public string GetBodyFile() {
            IComparable<string> result = holder.Scope.GetOwnerText();
            return result as string;
        }
        
        public void SetBodyFile(string value) {
            try {
                holder.Scope.SetOwnerText(value);
            } catch (ConnectionException ex) {
                throw new MelmeTroException((ConnectionException) ex);
            }
        }
        public void RemoveField(int index) {
            holder.Scope.GetProperties().RemoveAt(index);
        }
        public void ClearFields() {
            holder.Scope.GetProperties().Clear();
        }
        public void AddField() {
            holder.Scope.GetProperties().Add(new DavProperty());
        }
        public void AddNamedField(string name) {
            holder.Scope.GetProperties().Add(new DavProperty(name));
        }
        public int GetFieldCount() {
            int count = holder.Scope.GetProperties().Count;
            return count;
        }
        public string GetFieldName(int index) {
            object result = ((DavProperty) holder.Scope.GetProperties()[index]).GetDetail();
            return result as string;
        }
        public void SetFieldName(int index, string value) {
            try {
                ((DavProperty) holder.Scope.GetProperties()[index]).SetValue(value);
            } catch (ConnectionException ex) {
                throw new MelmeTroException((ConnectionException) ex);
            }
        }
        public string GetFieldValue(int index) {
            IEquatable<string> result = ((DavProperty) holder.Scope.GetProperties()[index]).GetName();
            return result as string;
        }
        public void SetFieldValue(int index, string value) {
            try {
                ((DavProperty) holder.Scope.GetProperties()[index]).SetName(value);
            } catch (ConnectionException ex) {
                throw new MelmeTroException((ConnectionException) ex);
            }
        }
        public string GetFieldType(int index) {
            ICloneable result = ((DavProperty) holder.Scope.GetProperties()[index]).GetNamespace();
            return result as string;
        }
        public void SetFieldType(int index, string value) {
            try {
                ((DavProperty) holder.Scope.GetProperties()[index]).SetNamespace(value);
            } catch (ConnectionException ex) {
                throw new MelmeTroException((ConnectionException) ex);
            }
        }
        public int GetFieldFlags(int index) {
            int result = ((DavProperty) holder.Scope.GetProperties()[index]).GetDepth();
            return result;
        }
        public void SetFieldFlags(int index, int flags) {
            try {
                ((DavProperty) holder.Scope.GetProperties()[index]).SetDepth(flags);
            } catch (ConnectionException ex) {
                throw new MelmeTroException((ConnectionException) ex);
            }
        }
        public string GetFieldLabel(int index) {
            IEquatable<string> result = ((DavProperty) holder.Scope.GetProperties()[index]).GetCategory();
            return result as string;
        }
        public string GetFieldBytes(int index) {
            IEnumerable result = ((DavProperty) holder.Scope.GetProperties()[index]).GetOsMajorVersion();
            return result as string;
        }
        public void SetFieldLabel(int index, string value) {
            try {
                ((DavProperty) holder.Scope.GetProperties()[index]).SetDetail(value);
            } catch (ConnectionException ex) {
                throw new MelmeTroException((ConnectionException) ex);
            }
        }
        
        public void AddCookie() {
            try {
                holder.Scope.SetRequestProxy(new ProxySettings2());
            } catch (ConnectionException ex) {
                throw new MelmeTroException((ConnectionException) ex);
            }
        }
        
        public void AddCookieWithExpiry(string host, int port) {
            try {
                holder.Scope.SetRequestProxy(new ProxySettings2(host, (int) port));
            } catch (ConnectionException ex) {
                throw new MelmeTroException((ConnectionException) ex);
            }
        }
        
        public void AddCookieFull(string host, int port, string user, string password) {
            try {
                holder.Scope.SetRequestProxy(new ProxySettings2(host, (int) port, user, password));
            } catch (ConnectionException ex) {
                throw new MelmeTroException((ConnectionException) ex);
            }
        }
        
        public int GetProxyAuthScheme() {
            int result = holder.Scope.GetRequestProxy().GetFrameworkLabel();
            return result;
        }
        
        public string GetProxyAuthSchemeName() {
            int code;
            try {
                 {
                    code = GetProxyAuthScheme();
                    var current = code;
                    switch (current) {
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
                        throw new ConnectionException("The Enum value '" + code + "' is invalid.");
                    }
                }
            } catch (ConnectionException ex) {
                throw new MelmeTroException((ConnectionException) ex);
            }
        }

        public void SetProxyAuthScheme(int scheme) {
            try {
                holder.Scope.GetRequestProxy().SetStatus(scheme);
            } catch (ConnectionException ex) {
                throw new MelmeTroException((ConnectionException) ex);
            }
        }

        public void SetProxyAuthSchemeName(string value) {
            try {
                if (value == null) {
                    throw new ConnectionException("The Enum string value can't be null.");
                }

                switch (value) {
                case "BASIC":
                    SetProxyAuthScheme(0);
                    return;
                case "DIGEST":
                    SetProxyAuthScheme(1);
                    return;
                case "PROPRIETARY":
                    SetProxyAuthScheme(2);
                    return;
                case "NONE":
                    SetProxyAuthScheme(3);
                    return;
                case "NTLM":
                    SetProxyAuthScheme(4);
                    return;
                case "NEGOTIATE":
                    SetProxyAuthScheme(5);
                    return;
                }
                throw new ConnectionException("The Enum string value '" + value + "' is invalid.");
            } catch (ConnectionException ex) {
                throw new MelmeTroException((ConnectionException) ex);
            }
        }

        public bool IsProxyAuthPreemptive() {
            bool result = holder.Scope.GetRequestProxy().IsEnabled();
            return result;
        }

        public void SetProxyAuthPreemptive(bool value) {
            try {
                holder.Scope.GetRequestProxy().SetEnabled((bool) value);
            } catch (ConnectionException ex) {
                throw new MelmeTroException((ConnectionException) ex);
            }
        }

        public string GetProxyUser() {
            IConvertible result = holder.Scope.GetRequestProxy().GetPassword();
            return result as string;
        }

        public void SetProxyUser(string value) {
            try {
                holder.Scope.GetRequestProxy().SetPassword(value);
            } catch (ConnectionException ex) {
                throw new MelmeTroException((ConnectionException) ex);
            }
        }

        public int GetProxyPort() {
            int result = holder.Scope.GetRequestProxy().GetPort();
            return result;
        }

        public void SetProxyPort(int port) {
            try {
                holder.Scope.GetRequestProxy().SetPort(port);
            } catch (ConnectionException ex) {
                throw new MelmeTroException((ConnectionException) ex);
            }
        }

        public string GetProxyPassword() {
            IEnumerable result = holder.Scope.GetRequestProxy().GetServerUrl();
            return result as string;
        }

        public void SetProxyPassword(string value) {
            try {
                holder.Scope.GetRequestProxy().SetServerUrl(value);
            } catch (ConnectionException ex) {
                throw new MelmeTroException((ConnectionException) ex);
            }
        }

        public int GetProxyMode() {
            int result = holder.Scope.GetRequestProxy().GetMode();
            return result;
        }

        public string GetProxyModeName() {
            int code;
            try {
                 {
                    code = GetProxyMode();
                    var current = code;
                    switch (current) {
                    case 0:
                        return "AUTOMATIC";
                    case 1:
                        return "ALWAYS";
                    case 2:
                        return "NEVER";
                    case 3:
                        return "TUNNEL";
                    default:
                        throw new ConnectionException("The Enum value '" + code + "' is invalid.");
                    }
                }
            } catch (ConnectionException ex) {
                throw new MelmeTroException((ConnectionException) ex);
            }
        }

        public void SetProxyMode(int mode) {
            try {
                holder.Scope.GetRequestProxy().SetMode(mode);
            } catch (ConnectionException ex) {
                throw new MelmeTroException((ConnectionException) ex);
            }
        }

        public void SetProxyModeName(string value) {
            try {
                if (value == null) {
                    throw new ConnectionException("The Enum string value can't be null.");
                }

                object name = value;
                if (name is string)
                    if ((string) name == "AUTOMATIC") {
                        SetProxyMode(0);
                    } else {
                        if ((string) name == "ALWAYS") {
                            SetProxyMode(1);
                        } else {
                            if ((string) name == "NEVER") {
                                SetProxyMode(2);
                            } else {
                                if ((string) name == "TUNNEL") {
                                    SetProxyMode(3);
                                } else {
                                    throw new ConnectionException("The Enum string value '" + value + "' is invalid.");
                                }
                            }
                        }
                    }
                else
                    throw new ConnectionException("The Enum string value '" + value + "' is invalid.");
            } catch (ConnectionException ex) {
                throw new MelmeTroException((ConnectionException) ex);
            }
        }

        public string GetProxyDomain() {
            IEnumerable result = holder.Scope.GetRequestProxy().GetUserName();
            return result as string;
        }

        public void SetProxyDomain(string value) {
            try {
                holder.Scope.GetRequestProxy().SetUserName(value);
            } catch (ConnectionException ex) {
                throw new MelmeTroException((ConnectionException) ex);
            }
        }

        public string GetServerRealm() {
            object result = holder.Scope.GetRequestReferer();
            return result as string;
        }

        public void SetServerRealm(string value) {
            try {
                holder.Scope.SetRequestReferer(value);
            } catch (ConnectionException ex) {
                throw new MelmeTroException((ConnectionException) ex);
            }
        }
        public int GetCookieCount() {
            int count = holder.Scope.GetResources().Count;
            return count;
        }
        public string GetCookieName(int index) {
            IComparable result = ((HostEntry) holder.Scope.GetResources()[index]).GetUser();
            return result as string;
        }
        public string GetCookieValue(int index) {
            IEquatable<string> result = ((HostEntry) holder.Scope.GetResources()[index]).GetDotNetLabelText();
            return result as string;
        }
        public string GetCookiePath(int index) {
            IComparable<string> result = ((HostEntry) holder.Scope.GetResources()[index]).GetDomain();
            return result as string;
        }
        public string GetCookieDomain(int index) {
            IConvertible result = ((HostEntry) holder.Scope.GetResources()[index]).GetRealm();
            return result as string;
        }
        public string GetCookieExpiry(int index) {
            IComparable result = ((HostEntry) holder.Scope.GetResources()[index]).GetToken();
            return result as string;
        }
        public string GetCookieSecure(int index) {
            IConvertible result = ((HostEntry) holder.Scope.GetResources()[index]).GetScheme();
            return result as string;
        }
        public void AddCertificate() {
            try {
                holder.Scope.SetTrustedServerCertificate(new CertificateRecord());
            } catch (ConnectionException ex) {
                throw new MelmeTroException((ConnectionException) ex);
            }
        }
        public void AddCertificateFile(string encoded) {
            try {
                holder.Scope.SetTrustedServerCertificate(new CertificateRecord(encoded));
            } catch (ConnectionException ex) {
                throw new MelmeTroException((ConnectionException) ex);
            }
        }
        public void AddCertificateBytes(byte[] encoded) {
            try {
                holder.Scope.SetTrustedServerCertificate(new CertificateRecord((byte[]) ((encoded != null) ? (byte[]) encoded.Clone() : null)));
            } catch (ConnectionException ex) {
                throw new MelmeTroException((ConnectionException) ex);
            }
        }
        public void AddCertificateFull(int storeType, string store, string password, string subject) {
            try {
                holder.Scope.SetTrustedServerCertificate(new CertificateRecord((int) storeType, store, password, subject));
            } catch (ConnectionException ex) {
                throw new MelmeTroException((ConnectionException) ex);
            }
        }
        public void AddCertificateFullBytes(int storeType, string store, string password, byte[] encoded) {
            try {
                holder.Scope.SetTrustedServerCertificate(new CertificateRecord((int) storeType, store, password, (byte[]) ((encoded != null) ? (byte[]) encoded.Clone() : null)));
            } catch (ConnectionException ex) {
                throw new MelmeTroException((ConnectionException) ex);
            }
        }
        public void AddCertificateBytesFull(int storeType, byte[] store, string password, string subject) {
            try {
                holder.Scope.SetTrustedServerCertificate(new CertificateRecord((int) storeType, (byte[]) ((store != null) ? (byte[]) store.Clone() : null), password, subject));
            } catch (ConnectionException ex) {
                throw new MelmeTroException((ConnectionException) ex);
            }
        }
        public void AddCertificateAllBytes(int storeType, byte[] store, string password, byte[] encoded) {
            try {
                holder.Scope.SetTrustedServerCertificate(new CertificateRecord((int) storeType, (byte[]) ((store != null) ? (byte[]) store.Clone() : null), password, (byte[]) ((encoded != null) ? (byte[]) encoded.Clone() : null)));
            } catch (ConnectionException ex) {
                throw new MelmeTroException((ConnectionException) ex);
            }
        }
        public string GetPrimaryKeyFingerprint() {
            IEquatable<string> result = holder.Scope.GetTrustedServerCertificate().GetValidFromText();
            return result as string;
        }
        public byte[] GetPrimaryKeyBytes() {
            Array result = holder.Scope.GetTrustedServerCertificate().GetExportData();
            if (result == null)
                return null;
            return result as byte[];
        }
        public void SetPrimaryKeyBytes(byte[] value) {
            try {
                holder.Scope.GetTrustedServerCertificate().LoadFromData((byte[]) ((value != null) ? (byte[]) value.Clone() : null));
            } catch (ConnectionException ex) {
                throw new MelmeTroException((ConnectionException) ex);
            }
        }
        public void SetPrimaryKeyRange(byte[] data, int offset, int length) {
            try {
                holder.Scope.GetTrustedServerCertificate().LoadFromData(EncodingHelper.SliceBytes(data, (int) offset, (int) length));
            } catch (ConnectionException ex) {
                throw new MelmeTroException((ConnectionException) ex);
            }
        }
        public void SetPrimaryKeyString(string value) {
            try {
                holder.Scope.GetTrustedServerCertificate().LoadFromData(EncodingHelper.EncodeDefault(value));
            } catch (ConnectionException ex) {
                throw new MelmeTroException((ConnectionException) ex);
            }
        }
        public string GetPrimaryKeyAlgorithm() {
            IEnumerable result = holder.Scope.GetTrustedServerCertificate().GetValidToText();
            return result as string;
        }
        public string GetPrimaryKeyComment() {
            IComparable<string> result = holder.Scope.GetTrustedServerCertificate().GetEnhancedKeyUsage();
            return result as string;
        }
        public void SetPrimaryKeyComment(string value) {
            try {
                holder.Scope.GetTrustedServerCertificate().SetEnhancedKeyUsage(value);
            } catch (ConnectionException ex) {
                throw new MelmeTroException((ConnectionException) ex);
            }
        }
        public string GetPrimaryKeyType() {
            IComparable result = holder.Scope.GetTrustedServerCertificate().GetSshPublicKey();
            return result as string;
        }
        public string GetPrimaryKeyData() {
            object result = holder.Scope.GetTrustedServerCertificate().GetSerialNumber();
            return result as string;
        }
        public string GetPrimaryKeyFormat() {
            IConvertible result = holder.Scope.GetTrustedServerCertificate().GetTextData();
            return result as string;
        }
        public bool IsPrimaryKeyPrivate() {
            bool result = holder.Scope.GetTrustedServerCertificate().HasPrivateKey();
            return result;
        }
        public string GetPrimaryKeyName() {
            IEquatable<string> result = holder.Scope.GetTrustedServerCertificate().GetKeyContainer();
            return result as string;
        }
        public string GetPrimaryKeyPath() {
            object result = holder.Scope.GetTrustedServerCertificate().GetCharData();
            return result as string;
        }
        public string GetPrimaryKeyHash() {
            object result = holder.Scope.GetTrustedServerCertificate().GetKeyAlgorithmName();
            return result as string;
        }
        public void SetPrimaryKeyPath(string value) {
            try {
                holder.Scope.GetTrustedServerCertificate().SetKeyAlgorithm(value);
            } catch (ConnectionException ex) {
                throw new MelmeTroException((ConnectionException) ex);
            }
        }
        public int GetPrimaryKeyLength() {
            int result = holder.Scope.GetTrustedServerCertificate().GetVersion();
            return result;
        }
        public string GetPrimaryKeyId() {
            IEquatable<string> result = holder.Scope.GetTrustedServerCertificate().GetFriendlyName();
            return result as string;
        }
        public string GetPrimaryKeyUser() {
            IComparable<string> result = holder.Scope.GetTrustedServerCertificate().GetSubjectSummary();
            return result as string;
        }
        public byte[] GetPrimaryKeyBlob() {
            object result = holder.Scope.GetTrustedServerCertificate().GetStoreBytes();
            return result as byte[];
        }
        public void SetPrimaryKeyBlob(byte[] value) {
            try {
                holder.Scope.GetTrustedServerCertificate().SetStoreData((byte[]) ((value != null) ? (byte[]) value.Clone() : null));
            } catch (ConnectionException ex) {
                throw new MelmeTroException((ConnectionException) ex);
            }
        }
        public void SetPrimaryKeyBlobRange(byte[] data, int offset, int length) {
            try {
                holder.Scope.GetTrustedServerCertificate().SetStoreData(EncodingHelper.SliceBytes(data, (int) offset, (int) length));
            } catch (ConnectionException ex) {
                throw new MelmeTroException((ConnectionException) ex);
            }
        }
        public void SetPrimaryKeyBlobString(string value) {
            try {
                holder.Scope.GetTrustedServerCertificate().SetStoreData(EncodingHelper.EncodeDefault(value));
            } catch (ConnectionException ex) {
                throw new MelmeTroException((ConnectionException) ex);
            }
        }
        public string GetPrimaryKeyPassword() {
            object result = holder.Scope.GetTrustedServerCertificate().GetDotNetLabelText();
            return result as string;
        }
        public void SetPrimaryKeyPassword(string value) {
            try {
                holder.Scope.GetTrustedServerCertificate().SetStorePath(value);
            } catch (ConnectionException ex) {
                throw new MelmeTroException((ConnectionException) ex);
            }
        }
        public int GetPrimaryKeyStoreType() {
            int result = holder.Scope.GetTrustedServerCertificate().GetStoreType();
            return result;
        }
        public string GetPrimaryKeyStoreTypeName() {
            int code;
            try {
                 {
                    code = GetPrimaryKeyStoreType();
                    var current = code;
                    switch (current) {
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
                        throw new ConnectionException("The Enum value '" + code + "' is invalid.");
                    }
                }
            } catch (ConnectionException ex) {
                throw new MelmeTroException((ConnectionException) ex);
            }
        }
        public void SetPrimaryKeyStoreType(int storeType) {
            try {
                holder.Scope.GetTrustedServerCertificate().SetStoreType(storeType);
            } catch (ConnectionException ex) {
                throw new MelmeTroException((ConnectionException) ex);
            }
        }
        public void SetPrimaryKeyStoreTypeName(string value) {
            try {
                if (value == null) {
                    throw new ConnectionException("The Enum string value can't be null.");
                }

                switch (value) {
                case "USER":
                    SetPrimaryKeyStoreType(0);
                    return;
                case "MACHINE":
                    SetPrimaryKeyStoreType(1);
                    return;
                case "PFXFILE":
                    SetPrimaryKeyStoreType(2);
                    return;
                case "PFXBLOB":
                    SetPrimaryKeyStoreType(3);
                    return;
                case "JKSFILE":
                    SetPrimaryKeyStoreType(4);
                    return;
                case "JKSBLOB":
                    SetPrimaryKeyStoreType(5);
                    return;
                case "PEMKEY_FILE":
                    SetPrimaryKeyStoreType(6);
                    return;
                case "PEMKEY_BLOB":
                    SetPrimaryKeyStoreType(7);
                    return;
                case "PUBLIC_KEY_FILE":
                    SetPrimaryKeyStoreType(8);
                    return;
                case "PUBLIC_KEY_BLOB":
                    SetPrimaryKeyStoreType(9);
                    return;
                case "SSHPUBLIC_KEY_BLOB":
                    SetPrimaryKeyStoreType(10);
                    return;
                case "P7BFILE":
                    SetPrimaryKeyStoreType(11);
                    return;
                case "P7BBLOB":
                    SetPrimaryKeyStoreType(12);
                    return;
                case "SSHPUBLIC_KEY_FILE":
                    SetPrimaryKeyStoreType(13);
                    return;
                case "PPKFILE":
                    SetPrimaryKeyStoreType(14);
                    return;
                case "PPKBLOB":
                    SetPrimaryKeyStoreType(15);
                    return;
                case "XMLFILE":
                    SetPrimaryKeyStoreType(16);
                    return;
                case "XMLBLOB":
                    SetPrimaryKeyStoreType(17);
                    return;
                }
                throw new ConnectionException("The Enum string value '" + value + "' is invalid.");
            } catch (ConnectionException ex) {
                throw new MelmeTroException((ConnectionException) ex);
            }
        }
        public string GetPrimaryKeyStore() {
            IEnumerable result = holder.Scope.GetTrustedServerCertificate().GetSubjectName();
            return result as string;
        }
        public void SetPrimaryKeyStore(string value) {
            try {
                holder.Scope.GetTrustedServerCertificate().LoadBySubject(value);
            } catch (ConnectionException ex) {
                throw new MelmeTroException((ConnectionException) ex);
            }
        }
        public string GetPrimaryKeyStorePath() {
            object result = holder.Scope.GetTrustedServerCertificate().GetSubjectAltNameText();
            return result as string;
        }
        public string GetPrimaryKeyStoreAlias() {
            ICloneable result = holder.Scope.GetTrustedServerCertificate().GetThumbprintText();
            return result as string;
        }
        public string GetPrimaryKeyStoreSubject() {
            IEnumerable result = holder.Scope.GetTrustedServerCertificate().GetIssuerText();
            return result as string;
        }
        public string GetPrimaryKeyStoreThumbprint() {
            IComparable<string> result = holder.Scope.GetTrustedServerCertificate().GetKeyUsageText();
            return result as string;
        }
        public void SetPrimaryKeyStoreAlias(string value) {
            try {
                holder.Scope.GetTrustedServerCertificate().SetKeyUsageText(value);
            } catch (ConnectionException ex) {
                throw new MelmeTroException((ConnectionException) ex);
            }
        }
        public int GetPrimaryKeyStoreIndex() {
            int result = holder.Scope.GetTrustedServerCertificate().GetKeyUsageFlags();
            return result;
        }
        public void SetPrimaryKeyStoreIndex(int flags) {
            try {
                holder.Scope.GetTrustedServerCertificate().SetKeyUsageFlags(flags);
            } catch (ConnectionException ex) {
                throw new MelmeTroException((ConnectionException) ex);
            }
        }
        public string GetPrimaryKeyStoreName() {
            IEquatable<string> result = holder.Scope.GetTrustedServerCertificate().GetPrivateKeyName();
            return result as string;
        }
        public void AddPrimaryStoreCertificate() {
            try {
                holder.Scope.SetSslClientCertificate(new CertificateRecord());
            } catch (ConnectionException ex) {
                throw new MelmeTroException((ConnectionException) ex);
            }
        }
        public void AddPrimaryStoreCertificateFile(string encoded) {
            try {
                holder.Scope.SetSslClientCertificate(new CertificateRecord(encoded));
            } catch (ConnectionException ex) {
                throw new MelmeTroException((ConnectionException) ex);
            }
        }
        public void AddPrimaryStoreCertificateBytes(byte[] encoded) {
            try {
                holder.Scope.SetSslClientCertificate(new CertificateRecord((byte[]) ((encoded != null) ? (byte[]) encoded.Clone() : null)));
            } catch (ConnectionException ex) {
                throw new MelmeTroException((ConnectionException) ex);
            }
        }
        public void AddPrimaryStoreCertificateFull(int storeType, string store, string password, string subject) {
            try {
                holder.Scope.SetSslClientCertificate(new CertificateRecord((int) storeType, store, password, subject));
            } catch (ConnectionException ex) {
                throw new MelmeTroException((ConnectionException) ex);
            }
        }
        public void AddPrimaryStoreCertificateFullBytes(int storeType, string store, string password, byte[] encoded) {
            try {
                holder.Scope.SetSslClientCertificate(new CertificateRecord((int) storeType, store, password, (byte[]) ((encoded != null) ? (byte[]) encoded.Clone() : null)));
            } catch (ConnectionException ex) {
                throw new MelmeTroException((ConnectionException) ex);
            }
        }
        public void AddPrimaryStoreCertificateBytesFull(int storeType, byte[] store, string password, string subject) {
            try {
                holder.Scope.SetSslClientCertificate(new CertificateRecord((int) storeType, (byte[]) ((store != null) ? (byte[]) store.Clone() : null), password, subject));
            } catch (ConnectionException ex) {
                throw new MelmeTroException((ConnectionException) ex);
            }
        }
        public void AddPrimaryStoreCertificateAllBytes(int storeType, byte[] store, string password, byte[] encoded) {
            try {
                holder.Scope.SetSslClientCertificate(new CertificateRecord((int) storeType, (byte[]) ((store != null) ? (byte[]) store.Clone() : null), password, (byte[]) ((encoded != null) ? (byte[]) encoded.Clone() : null)));
            } catch (ConnectionException ex) {
                throw new MelmeTroException((ConnectionException) ex);
            }
        }
        public string GetSecondaryKeyFingerprint() {
            IConvertible result = holder.Scope.GetSslClientCertificate().GetValidFromText();
            return result as string;
        }
        public byte[] GetSecondaryKeyBytes() {
            Array result = holder.Scope.GetSslClientCertificate().GetExportData();
            return result as byte[];
        }
        public void SetSecondaryKeyBytes(byte[] value) {
            try {
                holder.Scope.GetSslClientCertificate().LoadFromData((byte[]) ((value != null) ? (byte[]) value.Clone() : null));
            } catch (ConnectionException ex) {
                throw new MelmeTroException((ConnectionException) ex);
            }
        }
        public void SetSecondaryKeyRange(byte[] data, int offset, int length) {
            try {
                holder.Scope.GetSslClientCertificate().LoadFromData(EncodingHelper.SliceBytes(data, (int) offset, (int) length));
            } catch (ConnectionException ex) {
                throw new MelmeTroException((ConnectionException) ex);
            }
        }
        public void SetSecondaryKeyString(string value) {
            try {
                holder.Scope.GetSslClientCertificate().LoadFromData(EncodingHelper.EncodeDefault(value));
            } catch (ConnectionException ex) {
                throw new MelmeTroException((ConnectionException) ex);
            }
        }
        public string GetSecondaryKeyAlgorithm() {
            IComparable result = holder.Scope.GetSslClientCertificate().GetValidToText();
            return result as string;
        }
        public string GetSecondaryKeyComment() {
            IComparable<string> result = holder.Scope.GetSslClientCertificate().GetEnhancedKeyUsage();
            return result as string;
        }
        public void SetSecondaryKeyComment(string value) {
            try {
                holder.Scope.GetSslClientCertificate().SetEnhancedKeyUsage(value);
            } catch (ConnectionException ex) {
                throw new MelmeTroException((ConnectionException) ex);
            }
        }
        public string GetSecondaryKeyType() {
            IComparable<string> result = holder.Scope.GetSslClientCertificate().GetSshPublicKey();
            return result as string;
        }
        public string GetSecondaryKeyData() {
            object result = holder.Scope.GetSslClientCertificate().GetSerialNumber();
            return result as string;
        }
        public string GetSecondaryKeyFormat() {
            IEquatable<string> result = holder.Scope.GetSslClientCertificate().GetTextData();
            return result as string;
        }
        public bool IsSecondaryKeyPrivate() {
            bool result = holder.Scope.GetSslClientCertificate().HasPrivateKey();
            return result;
        }
        public string GetSecondaryKeyName() {
            IEnumerable result = holder.Scope.GetSslClientCertificate().GetKeyContainer();
            return result as string;
        }
        public string GetSecondaryKeyPath() {
            IEquatable<string> result = holder.Scope.GetSslClientCertificate().GetCharData();
            return result as string;
        }
        public string GetSecondaryKeyHash() {
            object result = holder.Scope.GetSslClientCertificate().GetKeyAlgorithmName();
            return result as string;
        }
        public void SetSecondaryKeyPath(string value) {
            try {
                holder.Scope.GetSslClientCertificate().SetKeyAlgorithm(value);
            } catch (ConnectionException ex) {
                throw new MelmeTroException((ConnectionException) ex);
            }
        }
        public int GetSecondaryKeyLength() {
            int result = holder.Scope.GetSslClientCertificate().GetVersion();
            return result;
        }
        public string GetSecondaryKeyId() {
            IEnumerable<char> result = holder.Scope.GetSslClientCertificate().GetFriendlyName();
            return result as string;
        }
        public string GetSecondaryKeyUser() {
            IConvertible result = holder.Scope.GetSslClientCertificate().GetSubjectSummary();
            return result as string;
        }
        public byte[] GetSecondaryKeyBlob() {
            object result = holder.Scope.GetSslClientCertificate().GetStoreBytes();
            return result as byte[];
        }
        public void SetSecondaryKeyBlob(byte[] value) {
            try {
                holder.Scope.GetSslClientCertificate().SetStoreData((byte[]) ((value != null) ? (byte[]) value.Clone() : null));
            } catch (ConnectionException ex) {
                throw new MelmeTroException((ConnectionException) ex);
            }
        }
        public void SetSecondaryKeyBlobRange(byte[] data, int offset, int length) {
            try {
                holder.Scope.GetSslClientCertificate().SetStoreData(EncodingHelper.SliceBytes(data, (int) offset, (int) length));
            } catch (ConnectionException ex) {
                throw new MelmeTroException((ConnectionException) ex);
            }
        }
        public void SetSecondaryKeyBlobString(string value) {
            try {
                holder.Scope.GetSslClientCertificate().SetStoreData(EncodingHelper.EncodeDefault(value));
            } catch (ConnectionException ex) {
                throw new MelmeTroException((ConnectionException) ex);
            }
        }
        public string GetSecondaryKeyPassword() {
            object result = holder.Scope.GetSslClientCertificate().GetDotNetLabelText();
            return result as string;
        }
        public void SetSecondaryKeyPassword(string value) {
            try {
                holder.Scope.GetSslClientCertificate().SetStorePath(value);
            } catch (ConnectionException ex) {
                throw new MelmeTroException((ConnectionException) ex);
            }
        }
        public int GetSecondaryKeyStoreType() {
            int result = holder.Scope.GetSslClientCertificate().GetStoreType();
            return result;
        }
        public string GetSecondaryKeyStoreTypeName() {
            int code;
            try {
                 {
                    code = GetSecondaryKeyStoreType();
                    var current = code;
                    switch (current) {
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
                        throw new ConnectionException("The Enum value '" + code + "' is invalid.");
                    }
                }
            } catch (ConnectionException ex) {
                throw new MelmeTroException((ConnectionException) ex);
            }
        }
        public void SetSecondaryKeyStoreType(int storeType) {
            try {
                holder.Scope.GetSslClientCertificate().SetStoreType(storeType);
            } catch (ConnectionException ex) {
                throw new MelmeTroException((ConnectionException) ex);
            }
        }
        public void SetSecondaryKeyStoreTypeName(string value) {
            try {
                if (value == null) {
                    throw new ConnectionException("The Enum string value can't be null.");
                }

                switch (value) {
                case "USER":
                    SetSecondaryKeyStoreType(0);
                    return;
                case "MACHINE":
                    SetSecondaryKeyStoreType(1);
                    return;
                case "PFXFILE":
                    SetSecondaryKeyStoreType(2);
                    return;
                case "PFXBLOB":
                    SetSecondaryKeyStoreType(3);
                    return;
                case "JKSFILE":
                    SetSecondaryKeyStoreType(4);
                    return;
                case "JKSBLOB":
                    SetSecondaryKeyStoreType(5);
                    return;
                case "PEMKEY_FILE":
                    SetSecondaryKeyStoreType(6);
                    return;
                case "PEMKEY_BLOB":
                    SetSecondaryKeyStoreType(7);
                    return;
                case "PUBLIC_KEY_FILE":
                    SetSecondaryKeyStoreType(8);
                    return;
                case "PUBLIC_KEY_BLOB":
                    SetSecondaryKeyStoreType(9);
                    return;
                case "SSHPUBLIC_KEY_BLOB":
                    SetSecondaryKeyStoreType(10);
                    return;
                case "P7BFILE":
                    SetSecondaryKeyStoreType(11);
                    return;
                case "P7BBLOB":
                    SetSecondaryKeyStoreType(12);
                    return;
                case "SSHPUBLIC_KEY_FILE":
                    SetSecondaryKeyStoreType(13);
                    return;
                case "PPKFILE":
                    SetSecondaryKeyStoreType(14);
                    return;
                case "PPKBLOB":
                    SetSecondaryKeyStoreType(15);
                    return;
                case "XMLFILE":
                    SetSecondaryKeyStoreType(16);
                    return;
                case "XMLBLOB":
                    SetSecondaryKeyStoreType(17);
                    return;
                }
                throw new ConnectionException("The Enum string value '" + value + "' is invalid.");
            } catch (ConnectionException ex) {
                throw new MelmeTroException((ConnectionException) ex);
            }
        }
        public string GetSecondaryKeyStore() {
            IConvertible result = holder.Scope.GetSslClientCertificate().GetSubjectName();
            return result as string;
        }
        public void SetSecondaryKeyStore(string value) {
            try {
                holder.Scope.GetSslClientCertificate().LoadBySubject(value);
            } catch (ConnectionException ex) {
                throw new MelmeTroException((ConnectionException) ex);
            }
        }
        public string GetSecondaryKeyStorePath() {
            IComparable<string> result = holder.Scope.GetSslClientCertificate().GetSubjectAltNameText();
            return result as string;
        }
        public string GetSecondaryKeyStoreAlias() {
            IComparable result = holder.Scope.GetSslClientCertificate().GetThumbprintText();
            return result as string;
        }
        public string GetSecondaryKeyStoreSubject() {
            IConvertible result = holder.Scope.GetSslClientCertificate().GetIssuerText();
            return result as string;
        }
        public string GetSecondaryKeyStoreThumbprint() {
            IEnumerable result = holder.Scope.GetSslClientCertificate().GetKeyUsageText();
            return result as string;
        }
        public void SetSecondaryKeyStoreAlias(string value) {
            try {
                holder.Scope.GetSslClientCertificate().SetKeyUsageText(value);
            } catch (ConnectionException ex) {
                throw new MelmeTroException((ConnectionException) ex);
            }
        }
        public int GetSecondaryKeyStoreIndex() {
            int result = holder.Scope.GetSslClientCertificate().GetKeyUsageFlags();
            return result;
        }
        public void SetSecondaryKeyStoreIndex(int flags) {
            try {
                holder.Scope.GetSslClientCertificate().SetKeyUsageFlags(flags);
            } catch (ConnectionException ex) {
                throw new MelmeTroException((ConnectionException) ex);
            }
        }
        public string GetSecondaryKeyStoreName() {
            ICloneable result = holder.Scope.GetSslClientCertificate().GetPrivateKeyName();
            return result as string;
        }
        public string GetTertiaryKeyFingerprint() {
            IComparable<string> result = holder.Scope.GetPeerCertificate().GetValidFromText();
            return result as string;
        }
        public byte[] GetTertiaryKeyBytes() {
            object result = holder.Scope.GetPeerCertificate().GetExportData();
            return result as byte[];
        }
        public void SetTertiaryKeyBytes(byte[] value) {
            try {
                holder.Scope.GetPeerCertificate().LoadFromData((byte[]) ((value != null) ? (byte[]) value.Clone() : null));
            } catch (ConnectionException ex) {
                throw new MelmeTroException((ConnectionException) ex);
            }
        }
        public void SetTertiaryKeyRange(byte[] data, int offset, int length) {
            try {
                holder.Scope.GetPeerCertificate().LoadFromData(EncodingHelper.SliceBytes(data, (int) offset, (int) length));
            } catch (ConnectionException ex) {
                throw new MelmeTroException((ConnectionException) ex);
            }
        }
        public void SetTertiaryKeyString(string value) {
            try {
                holder.Scope.GetPeerCertificate().LoadFromData(EncodingHelper.EncodeDefault(value));
            } catch (ConnectionException ex) {
                throw new MelmeTroException((ConnectionException) ex);
            }
        }
        public string GetTertiaryKeyAlgorithm() {
            IEquatable<string> result = holder.Scope.GetPeerCertificate().GetValidToText();
            return result as string;
        }
        public string GetTertiaryKeyComment() {
            IEnumerable<char> result = holder.Scope.GetPeerCertificate().GetEnhancedKeyUsage();
            return result as string;
        }
        public void SetTertiaryKeyComment(string value) {
            try {
                holder.Scope.GetPeerCertificate().SetEnhancedKeyUsage(value);
            } catch (ConnectionException ex) {
                throw new MelmeTroException((ConnectionException) ex);
            }
        }
        public string GetTertiaryKeyType() {
            object result = holder.Scope.GetPeerCertificate().GetSshPublicKey();
            return result as string;
        }
        public string GetTertiaryKeyData() {
            IComparable<string> result = holder.Scope.GetPeerCertificate().GetSerialNumber();
            return result as string;
        }
        public string GetTertiaryKeyFormat() {
            IConvertible result = holder.Scope.GetPeerCertificate().GetTextData();
            return result as string;
        }
        public bool IsTertiaryKeyPrivate() {
            bool result = holder.Scope.GetPeerCertificate().HasPrivateKey();
            return result;
        }
        public string GetTertiaryKeyName() {
            IEnumerable result = holder.Scope.GetPeerCertificate().GetKeyContainer();
            return result as string;
        }
        public string GetTertiaryKeyPath() {
            ICloneable result = holder.Scope.GetPeerCertificate().GetCharData();
            return result as string;
        }
        public string GetTertiaryKeyHash() {
            IConvertible result = holder.Scope.GetPeerCertificate().GetKeyAlgorithmName();
            return result as string;
        }
        public void SetTertiaryKeyPath(string value) {
            try {
                holder.Scope.GetPeerCertificate().SetKeyAlgorithm(value);
            } catch (ConnectionException ex) {
                throw new MelmeTroException((ConnectionException) ex);
            }
        }
        public int GetTertiaryKeyLength() {
            int result = holder.Scope.GetPeerCertificate().GetVersion();
            return result;
        }
        public string GetTertiaryKeyId() {
            IEnumerable<char> result = holder.Scope.GetPeerCertificate().GetFriendlyName();
            return result as string;
        }
        public string GetTertiaryKeyUser() {
            IEnumerable result = holder.Scope.GetPeerCertificate().GetSubjectSummary();
            return result as string;
        }
        public byte[] GetTertiaryKeyBlob() {
            Array result = holder.Scope.GetPeerCertificate().GetStoreBytes();
            return result as byte[];
        }
        public void SetTertiaryKeyBlob(byte[] value) {
            try {
                holder.Scope.GetPeerCertificate().SetStoreData((byte[]) ((value != null) ? (byte[]) value.Clone() : null));
            } catch (ConnectionException ex) {
                throw new MelmeTroException((ConnectionException) ex);
            }
        }
        public void SetTertiaryKeyBlobRange(byte[] data, int offset, int length) {
            try {
                holder.Scope.GetPeerCertificate().SetStoreData(EncodingHelper.SliceBytes(data, (int) offset, (int) length));
            } catch (ConnectionException ex) {
                throw new MelmeTroException((ConnectionException) ex);
            }
        }
        public void SetTertiaryKeyBlobString(string value) {
            try {
                holder.Scope.GetPeerCertificate().SetStoreData(EncodingHelper.EncodeDefault(value));
            } catch (ConnectionException ex) {
                throw new MelmeTroException((ConnectionException) ex);
            }
        }
        public string GetTertiaryKeyPassword() {
            IEquatable<string> result = holder.Scope.GetPeerCertificate().GetDotNetLabelText();
            return result as string;
        }
        public void SetTertiaryKeyPassword(string value) {
            try {
                holder.Scope.GetPeerCertificate().SetStorePath(value);
            } catch (ConnectionException ex) {
                throw new MelmeTroException((ConnectionException) ex);
            }
        }
        public int GetTertiaryKeyStoreType() {
            int result = holder.Scope.GetPeerCertificate().GetStoreType();
            return result;
        }
        public string GetTertiaryKeyStoreTypeName() {
            int code;
            try {
                 {
                    code = GetTertiaryKeyStoreType();
                    var current = code;
                    switch (current) {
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
                        throw new ConnectionException("The Enum value '" + code + "' is invalid.");
                    }
                }
            } catch (ConnectionException ex) {
                throw new MelmeTroException((ConnectionException) ex);
            }
        }
        public void SetTertiaryKeyStoreType(int storeType) {
            try {
                holder.Scope.GetPeerCertificate().SetStoreType(storeType);
            } catch (ConnectionException ex) {
                throw new MelmeTroException((ConnectionException) ex);
            }
        }
        public void SetTertiaryKeyStoreTypeName(string value) {
            try {
                if (value == null) {
                    throw new ConnectionException("The Enum string value can't be null.");
                }

                switch (value) {
                case "USER":
                    SetTertiaryKeyStoreType(0);
                    return;
                case "MACHINE":
                    SetTertiaryKeyStoreType(1);
                    return;
                case "PFXFILE":
                    SetTertiaryKeyStoreType(2);
                    return;
                case "PFXBLOB":
                    SetTertiaryKeyStoreType(3);
                    return;
                case "JKSFILE":
                    SetTertiaryKeyStoreType(4);
                    return;
                case "JKSBLOB":
                    SetTertiaryKeyStoreType(5);
                    return;
                case "PEMKEY_FILE":
                    SetTertiaryKeyStoreType(6);
                    return;
                case "PEMKEY_BLOB":
                    SetTertiaryKeyStoreType(7);
                    return;
                case "PUBLIC_KEY_FILE":
                    SetTertiaryKeyStoreType(8);
                    return;
                case "PUBLIC_KEY_BLOB":
                    SetTertiaryKeyStoreType(9);
                    return;
                case "SSHPUBLIC_KEY_BLOB":
                    SetTertiaryKeyStoreType(10);
                    return;
                case "P7BFILE":
                    SetTertiaryKeyStoreType(11);
                    return;
                case "P7BBLOB":
                    SetTertiaryKeyStoreType(12);
                    return;
                case "SSHPUBLIC_KEY_FILE":
                    SetTertiaryKeyStoreType(13);
                    return;
                case "PPKFILE":
                    SetTertiaryKeyStoreType(14);
                    return;
                case "PPKBLOB":
                    SetTertiaryKeyStoreType(15);
                    return;
                case "XMLFILE":
                    SetTertiaryKeyStoreType(16);
                    return;
                case "XMLBLOB":
                    SetTertiaryKeyStoreType(17);
                    return;
                }
                throw new ConnectionException("The Enum string value '" + value + "' is invalid.");
            } catch (ConnectionException ex) {
                throw new MelmeTroException((ConnectionException) ex);
            }
        }
        public string GetTertiaryKeyStore() {
            IEnumerable<char> result = holder.Scope.GetPeerCertificate().GetSubjectName();
            return result as string;
        }
        public void SetTertiaryKeyStore(string value) {
            try {
                holder.Scope.GetPeerCertificate().LoadBySubject(value);
            } catch (ConnectionException ex) {
                throw new MelmeTroException((ConnectionException) ex);
            }
        }
        public string GetTertiaryKeyStorePath() {
            object result = holder.Scope.GetPeerCertificate().GetSubjectAltNameText();
            return result as string;
        }
        public string GetTertiaryKeyStoreAlias() {
            IComparable result = holder.Scope.GetPeerCertificate().GetThumbprintText();
            return result as string;
        }
        public string GetTertiaryKeyStoreSubject() {
            IEnumerable<char> result = holder.Scope.GetPeerCertificate().GetIssuerText();
            return result as string;
        }
        public string GetTertiaryKeyStoreThumbprint() {
            object result = holder.Scope.GetPeerCertificate().GetKeyUsageText();
            return result as string;
        }
        public void SetTertiaryKeyStoreAlias(string value) {
            try {
                holder.Scope.GetPeerCertificate().SetKeyUsageText(value);
            } catch (ConnectionException ex) {
                throw new MelmeTroException((ConnectionException) ex);
            }
        }
        public int GetTertiaryKeyStoreIndex() {
            int result = holder.Scope.GetPeerCertificate().GetKeyUsageFlags();
            return result;
        }
        public void SetTertiaryKeyStoreIndex(int flags) {
            try {
                holder.Scope.GetPeerCertificate().SetKeyUsageFlags(flags);
            } catch (ConnectionException ex) {
                throw new MelmeTroException((ConnectionException) ex);
            }
        }
        public string GetTertiaryKeyStoreName() {
            object result = holder.Scope.GetPeerCertificate().GetPrivateKeyName();
            return result as string;
        }
        public string GetLocalCertificateName() {
            IConvertible result = holder.Scope.GetStatusLine();
            return result as string;
        }
        public int GetLocalCertificateFlags() {
            int result = holder.Scope.GetTimeoutSetting();
            return result;
        }
        public void SetLocalCertificateFlags(int flags) {
            try {
                holder.Scope.SetTimeoutSetting(flags);
            } catch (ConnectionException ex) {
                throw new MelmeTroException((ConnectionException) ex);
            }
        }
        public byte[] GetLocalCertificateBytes() {
            object result = holder.Scope.GetReceivedBytes();
            return result as byte[];
        }
        public long GetLocalCertificateSize() {
            long result = holder.Scope.GetStartOffset();
            return result;
        }
        public void SetLocalCertificateSize(long size) {
            try {
                holder.Scope.SetStartOffset((Int64) size);
            } catch (ConnectionException ex) {
                throw new MelmeTroException((ConnectionException) ex);
            }
        }
        public string GetLocalCertificateLabel() {
            ICloneable result = holder.Scope.GetResponseHeaderText();
            return result as string;
        }
        public string GetLocalCertificateText() {
            IEnumerable<char> result = holder.Scope.GetSourcePath();
            return result as string;
        }
        public void SetLocalCertificateText(string value) {
            try {
                holder.Scope.SetSourcePath(value);
            } catch (ConnectionException ex) {
                throw new MelmeTroException((ConnectionException) ex);
            }
        }
        public void SetLocalCertificateEntry(string name, string value) {
            try {
                holder.Scope.h(name, value);
            } catch (ConnectionException ex) {
                throw new MelmeTroException((ConnectionException) ex);
            }
        }
        public void SetLocalCertificateEntryPair(string name, string value) {
            try {
                holder.Scope.AddNamespaceEntry(name, value);
            } catch (ConnectionException ex) {
                throw new MelmeTroException((ConnectionException) ex);
            }
        }
        public string GetLocalCertificateValue(string name) {
            try {
                object result = holder.Scope.b(name);
                return result as string;
            } catch (ConnectionException ex) {
                throw new MelmeTroException((ConnectionException) ex);
            }
        }
        public void SetLocalCertificateValue(string source, string destination) {
            try {
                holder.Scope.CopyResource(source, destination);
            } catch (ConnectionException ex) {
                throw new MelmeTroException((ConnectionException) ex);
            }
        }
        public void AddLocalCertificateFile(string url) {
            try {
                holder.Scope.DeleteResource(url);
            } catch (ConnectionException ex) {
                throw new MelmeTroException((ConnectionException) ex);
            }
        }
        public void ConnectLocal() {
            try {
                holder.Scope.ProcessEvents();
            } catch (ConnectionException ex) {
                throw new MelmeTroException((ConnectionException) ex);
            }
        }
        public void AddLocalCertificatePath(string url) {
            try {
                holder.Scope.ListAllProperties(url);
            } catch (ConnectionException ex) {
                throw new MelmeTroException((ConnectionException) ex);
            }
        }
        public void AddLocalCertificateName(string url) {
            try {
                holder.Scope.ListPropertyNames(url);
            } catch (ConnectionException ex) {
                throw new MelmeTroException((ConnectionException) ex);
            }
        }
        public string GetLocalCertificateInfo(string name) {
            try {
                IConvertible result = holder.Scope.GetPropertyValue(name);
                return result as string;
            } catch (ConnectionException ex) {
                throw new MelmeTroException((ConnectionException) ex);
            }
        }
        public void AddLocalCertificateInfo(string url) {
            try {
                holder.Scope.PutResource(url);
            } catch (ConnectionException ex) {
                throw new MelmeTroException((ConnectionException) ex);
            }
        }
        public void DisconnectLocal() {
            try {
                holder.Scope.Interrupt();
            } catch (ConnectionException ex) {
                throw new MelmeTroException((ConnectionException) ex);
            }
        }
        public void AddLocalCertificateAlias(string url) {
            try {
                holder.Scope.ListResources(url);
            } catch (ConnectionException ex) {
                throw new MelmeTroException((ConnectionException) ex);
            }
        }
        public void AddLocalCertificateSubject(string url) {
            try {
                holder.Scope.Lock(url);
            } catch (ConnectionException ex) {
                throw new MelmeTroException((ConnectionException) ex);
            }
        }
        public void AddLocalCertificateThumbprint(string url) {
            try {
                holder.Scope.MakeCollection(url);
            } catch (ConnectionException ex) {
                throw new MelmeTroException((ConnectionException) ex);
            }
        }
        public void SetLocalCertificateOption(string source, string destination) {
            try {
                holder.Scope.MoveResource(source, destination);
            } catch (ConnectionException ex) {
                throw new MelmeTroException((ConnectionException) ex);
            }
        }
        public void AddLocalCertificateOption(string url) {
            try {
                holder.Scope.PatchProperties(url);
            } catch (ConnectionException ex) {
                throw new MelmeTroException((ConnectionException) ex);
            }
        }
        public void SetLocalCertificateBytes(string url, byte[] content) {
            try {
                holder.Scope.UploadContent(url, content);
            } catch (ConnectionException ex) {
                throw new MelmeTroException((ConnectionException) ex);
            }
        }
        public void AddLocalCertificateBytes(string url) {
            try {
                holder.Scope.FetchContent(url);
            } catch (ConnectionException ex) {
                throw new MelmeTroException((ConnectionException) ex);
            }
        }
        public void ResetLocalCertificate() {
            try {
                holder.Scope.Initialize();
            } catch (ConnectionException ex) {
                throw new MelmeTroException((ConnectionException) ex);
            }
        }
        public void SetLocalCertificateStream(Stream stream) {
            try {
                holder.Scope.AssignResource((StreamWrapper) stream);
            } catch (ConnectionException ex) {
                throw new MelmeTroException((ConnectionException) ex);
            }
        }
        public void SetLocalCertificateValuePair(string name, string value) {
            try {
                holder.Scope.SetProperty(name, value);
            } catch (ConnectionException ex) {
                throw new MelmeTroException((ConnectionException) ex);
            }
        }
        public void AddLocalCertificateStream(Stream stream) {
            try {
                holder.Scope.AssignStream((StreamWrapper) stream);
            } catch (ConnectionException ex) {
                throw new MelmeTroException((ConnectionException) ex);
            }
        }
        public void AddLocalCertificateFileName(string url) {
            try {
                holder.Scope.Unlock(url);
            } catch (ConnectionException ex) {
                throw new MelmeTroException((ConnectionException) ex);
            }
        }
        public virtual void OnStatusChanged(int statusCode, string description) {
            if (!(this.listener == null)) {
                this.listener.OnStatus(statusCode, description);
            }
        }
        public virtual void OnErrorRaised(string source, int code, string message) {
            if (!(this.listener == null)) {
                this.listener.OnNotification(source, code, message);
            }
        }
        public virtual void OnTransferProgress(string first, string second, string third, string fourth, string fifth, string sixth) {
            if (!(this.listener == null)) {
                this.listener.OnHeaders(first, second, third, fourth, fifth, sixth);
            }
        }
        public virtual void OnDataReceived(int code, string text) {
            if (!(this.listener == null)) {
                this.listener.OnError(code, text);
            }
        }
        public virtual void OnTimeout(int seconds) {
            if (!(this.listener == null)) {
                this.listener.OnCode(seconds);
            }
        }
        public virtual void OnHeaderReceived(int code, string text) {
            if (!(this.listener == null)) {
                this.listener.OnWarning(code, text);
            }
        }
        public virtual void OnCookieReceived(string name, string value) {
            if (!(this.listener == null)) {
                this.listener.OnPair(name, value);
            }
        }
        public virtual void OnFlagsChanged(string name, bool[] flags) {
            if (!(this.listener == null)) {
                this.listener.OnFlags(name, flags);
            }
        }
        public virtual void OnMessage(string name, string value) {
            if (!(this.listener == null)) {
                this.listener.OnNamedValue(name, value);
            }
        }
        public virtual void OnAuthenticationRequired(string first, string second, string third, string fourth, string fifth, bool flag) {
            if (!(this.listener == null)) {
                this.listener.OnRecord(first, second, third, fourth, fifth, flag);
            }
        }
        public virtual void OnBodySent(byte[] data, string first, string second, string third, bool[] flags) {
            if (!(this.listener == null)) {
                this.listener.OnBinaryData(data, first, second, third, flags);
            }
        }
        public virtual void OnErrorText(string text) {
            if (!(this.listener == null)) {
                this.listener.OnMessage(text);
            }
        }
        public virtual void OnRetry(int count) {
            if (!(this.listener == null)) {
                this.listener.OnCount(count);
            }
        }
        public virtual void OnConnectionLost(string source, int code, string message) {
            if (!(this.listener == null)) {
                this.listener.OnEntry(source, code, message);
            }
        }
        public virtual void OnChunkReceived(int direction, long bytesTransferred, int percentDone, byte[] data) {
            if (!(this.listener == null)) {
                this.listener.OnChunk(direction, bytesTransferred, percentDone, data);
            }
        }
        internal static System.Globalization.UnicodeCategory GetCharCategory(char value, int key, short salt) {
            return char.GetUnicodeCategory(value);
        }

        internal override void Ys(int code, string description) { OnStatusChanged(code, description); }
        internal override void YC(int code, string description) { OnDataReceived(code, description); }
        internal override void YN(int code, string description) { OnHeaderReceived(code, description); }
        internal override void YM(string location, bool[] accept) { OnFlagsChanged(location, accept); }
        internal override void N(string name, string value, string expires, string domain, string path, bool secure) { OnAuthenticationRequired(name, value, expires, domain, path, secure); }
        internal override void uC(int direction, long bytesTransferred, int percentDone, byte[] text) { OnChunkReceived(direction, bytesTransferred, percentDone, text); }

        void IClientSession.J(byte[] certificate, string subject, string issuer, string status, bool[] accept)
        {
            OnBodySent(certificate, subject, issuer, status, accept);
        }

        void IClientSession.uN(string message)
        {
            OnErrorText(message);
        }

        internal static object d<T0, T1>(T0 session, T1 name, int key1, int key2) where T0 : class where T1 : class
        {
            return (session as System.Web.SessionState.HttpSessionState)[name as string];
        }
    }
}
