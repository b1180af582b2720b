using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

namespace QuadeRix
{
    /// <summary>The HTTP client component (authentication schemes, redirects) that RssHttpClient and HttpConnector drive; it stood under the name SolviTiaion4, which the XML document in SolviTiaion4.cs also bears.</summary>
    internal class HttpClientComponent : IConnectionOptions, IFileWriteSink, IClientSession, IDisposable
    {
        public const int AuthBasic = 0;
        public const int AuthDigest = 1;
        public const int AuthProprietary = 2;
        public const int AuthNone = 3;
        public const int AuthNtlm = 4;
        public const int AuthNegotiate = 5;
        public const int AuthOauth = 6;
        public const int RedirectNever = 0;
        public const int RedirectAlways = 1;
        public const int RedirectSameScheme = 2;
        private SshClient2.ClientState state = new SshClient2.ClientState();

        public HttpClientComponent()
            : this(null)
        {
        }

        public HttpClientComponent(IMessageWriter handler)
        {
            state.engine = null;
            state.writer = handler;
            try
            {
                state.engine = new ISoapClientEngine(this, this);
                state.engine.SetRequestAccept("");
                state.engine.SetSslEnabled(false);
                state.engine.SetRequestAuthorization("");
                state.engine.SetRequestAuthScheme(0);
                state.engine.SetRedirectPolicy(0);
                ((TransferConnection)state.engine).SetTargetFilePath("");
                state.engine.SetRequestPassword("");
                state.engine.y("");
                state.engine.SetTimeoutSetting(60);
                state.engine.SetStartOffset(0L);
                state.engine.SetTargetUrl("");
                state.engine.SetRequestUser("");
            }
            catch (ConnectionException)
            {
            }
        }

        public void Dispose()
        {
            if (state.engine != null)
            {
                state.engine.Dispose();
                state.engine = null;
            }
        }

        public void SetEventHandler(IMessageWriter handler)
        {
            state.writer = handler;
        }

        public string GetUser()
        {
            return state.engine.GetRequestAccept();
        }

        public void SetUser(string user)
        {
            try
            {
                state.engine.SetRequestAccept(user);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        public bool IsReady()
        {
            return state.engine.GetSslEnabled();
        }

        public void SetSslEnabled(bool enabled)
        {
            try
            {
                state.engine.SetSslEnabled(enabled);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        public string GetPassword()
        {
            return ((TransferConnection)state.engine).GetLocalFilePath();
        }

        public void SetPassword(string password)
        {
            try
            {
                state.engine.D(password);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        public string GetSessionToken()
        {
            return state.engine.GetRequestAuthorization();
        }

        public void SetAccount(string account)
        {
            try
            {
                state.engine.SetRequestAuthorization(account);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        public int GetAuthScheme()
        {
            return state.engine.GetRequestAuthScheme();
        }

        public string GetAuthSchemeName()
        {
            try
            {
                int scheme = GetAuthScheme();
                switch (scheme)
                {
                case AuthBasic:
                    return "BASIC";
                case AuthDigest:
                    return "DIGEST";
                case AuthProprietary:
                    return "PROPRIETARY";
                case AuthNone:
                    return "NONE";
                case AuthNtlm:
                    return "NTLM";
                case AuthNegotiate:
                    return "NEGOTIATE";
                case AuthOauth:
                    return "OAUTH";
                default:
                    throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", scheme, "' is invalid.", 203, 171));
                }
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        public void SetAuthScheme(int scheme)
        {
            try
            {
                state.engine.SetRequestAuthScheme(scheme);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        public void SetAuthSchemeName(string name)
        {
            try
            {
                if (name == null)
                {
                    throw new ConnectionException("The Enum string value can't be null.");
                }
                string key = EnumParser.TrimText<string>(name, 311, 318);
                if (key != null)
                {
                    if (LookupTables.LookupTable239 == null)
                    {
                        LookupTables.LookupTable239 = new Dictionary<string, int>(7)
                        {
                            { "BASIC", 0 },
                            { "DIGEST", 1 },
                            { "PROPRIETARY", 2 },
                            { "NONE", 3 },
                            { "NTLM", 4 },
                            { "NEGOTIATE", 5 },
                            { "OAUTH", 6 },
                        };
                    }
                    int scheme;
                    if (LookupTables.LookupTable239.TryGetValue(key, out scheme))
                    {
                        SetAuthScheme(scheme);
                        return;
                    }
                }
                throw new ConnectionException(TransferPump.ReplaceText<string, string, string>("The Enum string value '", name, "' is invalid.", '\u03B1', '\u03BA'));
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        public bool IsEnabled()
        {
            return state.engine.IsSessionConnected();
        }

        public void SetLogEnabled(bool enabled)
        {
            try
            {
                state.engine.SetRequestConnected(enabled);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        public string GetRealm()
        {
            return state.engine.Uo();
        }

        public void SetRealm(string realm)
        {
            try
            {
                state.engine.Qd(realm);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        public void RemoveEntry(int index)
        {
            BusException.RemoveItemAt<ArrayList>(state.engine.GetRequestCookies(), index, '\u0270', '\u0236');
        }

        public void ClearEntries()
        {
            ListClearer.ClearList<ArrayList>(state.engine.GetRequestCookies(), '\u02C5', '\u0296');
        }

        public void AddEmptyEntry()
        {
            SessionHandler.CollectState<ArrayList, object>(state.engine.GetRequestCookies(), new Cookie(), 523, 622);
        }

        public void AddEntry(string name, string value)
        {
            SessionHandler.CollectState<ArrayList, object>(state.engine.GetRequestCookies(), new Cookie(name, value), 436, 465);
        }

        public int GetEntryCount()
        {
            return Pop3Connection.CountItems<ArrayList>(state.engine.GetRequestCookies(), 192, '\u008C');
        }

        public string GetEntryText(int index)
        {
            return ((Cookie)ListItemGetter.x<ArrayList>(state.engine.GetRequestCookies(), index, '\u035A', 875)).GetDomain();
        }

        public string GetEntryName(int index)
        {
            return ((Cookie)ListItemGetter.x<ArrayList>(state.engine.GetRequestCookies(), index, '\u014C', 381)).GetExpires();
        }

        public string GetEntryData(int index)
        {
            return ((Cookie)ListItemGetter.x<ArrayList>(state.engine.GetRequestCookies(), index, '\u001F', 46)).GetName();
        }

        public void SetEntryData(int index, string value)
        {
            try
            {
                ((Cookie)ListItemGetter.x<ArrayList>(state.engine.GetRequestCookies(), index, '\u0271', 576)).SetName(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        public string GetEntryKind(int index)
        {
            return ((Cookie)ListItemGetter.x<ArrayList>(state.engine.GetRequestCookies(), index, '\u01B8', 393)).GetFrameworkLabel();
        }

        public bool IsEntryEnabled(int index)
        {
            return ((Cookie)ListItemGetter.x<ArrayList>(state.engine.GetRequestCookies(), index, '\u03CA', 1019)).GetSecure();
        }

        public string GetEntryLabel(int index)
        {
            return ((Cookie)ListItemGetter.x<ArrayList>(state.engine.GetRequestCookies(), index, '\u02F8', 713)).GetValue();
        }

        public void SetEntryLabel(int index, string value)
        {
            try
            {
                ((Cookie)ListItemGetter.x<ArrayList>(state.engine.GetRequestCookies(), index, '\u0391', 928)).SetValue(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        public void ResetHeaders()
        {
            try
            {
                state.engine.ApplyFirewallSettings(new FirewallSettings());
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        public bool IsCacheEnabled()
        {
            return state.engine.GetFirewallConfig().GetFrameworkLabel();
        }

        public void SetCacheEnabled(bool enabled)
        {
            try
            {
                state.engine.GetFirewallConfig().SetAutoDetect(enabled);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        public int GetProxyType()
        {
            return state.engine.GetFirewallConfig().GetFirewallType();
        }

        public string GetProxyTypeName()
        {
            try
            {
                int type = GetProxyType();
                switch (type)
                {
                case 0:
                    return "NONE";
                case 1:
                    return "TUNNEL";
                case 2:
                    return "SOCKS4";
                case 3:
                    return "SOCKS5";
                default:
                    throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", type, "' is invalid.", 640, 736));
                }
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        public void SetProxyType(int type)
        {
            try
            {
                state.engine.GetFirewallConfig().SetFirewallType(type);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        public void SetProxyTypeName(string name)
        {
            try
            {
                if (name == null)
                {
                    throw new ConnectionException("The Enum string value can't be null.");
                }
                string key = EnumParser.TrimText<string>(name, 416, 425);
                if (key != null)
                {
                    if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(key, "NONE", '\u03CD', '\u03F0'))
                    {
                        SetProxyType(0);
                        return;
                    }
                    if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(key, "TUNNEL", '\u032C', '\u0311'))
                    {
                        SetProxyType(1);
                        return;
                    }
                    if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(key, "SOCKS4", '\u0241', '\u027C'))
                    {
                        SetProxyType(2);
                        return;
                    }
                    if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(key, "SOCKS5", '\u035E', '\u0363'))
                    {
                        SetProxyType(3);
                        return;
                    }
                }
                throw new ConnectionException(string.Concat("The Enum string value '", name, "' is invalid."));
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        public string GetProxyHost()
        {
            return state.engine.GetFirewallConfig().GetHost();
        }

        public void SetProxyHost(string host)
        {
            try
            {
                state.engine.GetFirewallConfig().SetHost(host);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        public string GetProxyUser()
        {
            return state.engine.GetFirewallConfig().GetPassword();
        }

        public void SetProxyUser(string user)
        {
            try
            {
                state.engine.GetFirewallConfig().SetPassword(user);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        public int GetProxyPort()
        {
            return state.engine.GetFirewallConfig().GetPort();
        }

        public void SetProxyPort(int port)
        {
            try
            {
                state.engine.GetFirewallConfig().SetPort(port);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        public string GetProxyPassword()
        {
            return state.engine.GetFirewallConfig().GetUser();
        }

        public void SetProxyPassword(string password)
        {
            try
            {
                state.engine.GetFirewallConfig().SetUser(password);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        public int GetRedirectPolicy()
        {
            return state.engine.GetRedirectPolicy();
        }

        public string GetRedirectPolicyName()
        {
            try
            {
                int policy = GetRedirectPolicy();
                switch (policy)
                {
                case RedirectNever:
                    return "NEVER";
                case RedirectAlways:
                    return "ALWAYS";
                case RedirectSameScheme:
                    return "SAME_SCHEME";
                default:
                    throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", policy, "' is invalid.", 959, 991));
                }
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        public void SetRedirectPolicy(int policy)
        {
            try
            {
                state.engine.SetRedirectPolicy(policy);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        public void SetRedirectPolicyName(string name)
        {
            try
            {
                if (name == null)
                {
                    throw new ConnectionException("The Enum string value can't be null.");
                }
                string key = EnumParser.TrimText<string>(name, 150, 159);
                if (key != null)
                {
                    if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(key, "NEVER", '\u0312', '\u032F'))
                    {
                        SetRedirectPolicy(RedirectNever);
                        return;
                    }
                    if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(key, "ALWAYS", '\u00F7', '\u00CA'))
                    {
                        SetRedirectPolicy(RedirectAlways);
                        return;
                    }
                    if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(key, "SAME_SCHEME", '\u02EC', '\u02D1'))
                    {
                        SetRedirectPolicy(RedirectSameScheme);
                        return;
                    }
                }
                throw new ConnectionException(string.Concat("The Enum string value '", name, "' is invalid."));
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        public string GetCookie()
        {
            return state.engine.GetFrom();
        }

        public void SetCookie(string cookie)
        {
            try
            {
                state.engine.SetFrom(cookie);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        public string GetContentType()
        {
            return state.engine.GetHttpMethod();
        }

        public void SetContentType(string contentType)
        {
            try
            {
                state.engine.SetHttpVerb(contentType);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        public bool IsSecure()
        {
            return state.engine.IsRequestIdle();
        }

        public string GetLocale()
        {
            return state.engine.GetRequestIfModifiedSince();
        }

        public void SetLocale(string locale)
        {
            try
            {
                state.engine.SetRequestIfModifiedSince(locale);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        public string GetCharset()
        {
            return ((TransferConnection)state.engine).GetTargetFilePath();
        }

        public void SetCharset(string charset)
        {
            try
            {
                ((TransferConnection)state.engine).SetTargetFilePath(charset);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        public string GetBody()
        {
            return state.engine.GetRangeHeader();
        }

        public void SetBody(string body)
        {
            try
            {
                state.engine.SetRangeHeader(body);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        public string GetHeader()
        {
            return state.engine.GetExtraHeaders();
        }

        public void SetHeader(string header)
        {
            try
            {
                state.engine.SetExtraHeaders(header);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        public int GetFieldCount()
        {
            return Pop3Connection.CountItems<ArrayList>(state.engine.GetParameters(), 19, '_');
        }

        public string GetFieldName(int index)
        {
            return ((TextAccumulator2)ListItemGetter.x<ArrayList>(state.engine.GetParameters(), index, '\u0394', 933)).GetFrameworkLabel();
        }

        public void SetFieldName(int index, string name)
        {
            try
            {
                ((TextAccumulator2)ListItemGetter.x<ArrayList>(state.engine.GetParameters(), index, '2', 3)).SetText(name);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        public string GetFieldValue(int index)
        {
            return ((TextAccumulator2)ListItemGetter.x<ArrayList>(state.engine.GetParameters(), index, 'A', 112)).GetBuffer();
        }

        public void SetFieldValue(int index, string value)
        {
            try
            {
                ((TextAccumulator2)ListItemGetter.x<ArrayList>(state.engine.GetParameters(), index, '\u039C', 941)).SetBuffer(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        public string GetTarget()
        {
            return state.engine.GetRequestPassword();
        }

        public void SetTarget(string target)
        {
            try
            {
                state.engine.SetRequestPassword(target);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        public byte[] GetPayload()
        {
            return state.engine.GetRequestPostData();
        }

        public void SetPayload(byte[] payload)
        {
            try
            {
                state.engine.SetRequestPostData(payload);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        public void SetPayloadRange(byte[] data, int offset, int length)
        {
            try
            {
                state.engine.SetRequestPostData(EncodingHelper.SliceBytes(data, offset, length));
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        public void SetPayloadText(string text)
        {
            try
            {
                state.engine.SetRequestPostData(EncodingHelper.EncodeDefault(text));
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        public string GetFormData()
        {
            return state.engine.GetPragma();
        }

        public void SetFormData(string formData)
        {
            try
            {
                state.engine.SetPragma(formData);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        public void ClearQueryParams()
        {
            try
            {
                state.engine.SetRequestProxy(new ProxySettings2());
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        public void AddQueryParam(string name, int value)
        {
            try
            {
                state.engine.SetRequestProxy(new ProxySettings2(name, value));
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        public void AddQueryParamFull(string name, int value, string user, string password)
        {
            try
            {
                state.engine.SetRequestProxy(new ProxySettings2(name, value, user, password));
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        public int GetTimeout()
        {
            return state.engine.GetRequestProxy().GetFrameworkLabel();
        }

        public string GetTimeoutName()
        {
            try
            {
                int timeout = GetTimeout();
                switch (timeout)
                {
                case AuthBasic:
                    return "BASIC";
                case AuthDigest:
                    return "DIGEST";
                case AuthProprietary:
                    return "PROPRIETARY";
                case AuthNone:
                    return "NONE";
                case AuthNtlm:
                    return "NTLM";
                case AuthNegotiate:
                    return "NEGOTIATE";
                default:
                    throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", timeout, "' is invalid.", 864, 768));
                }
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        public void SetTimeout(int timeout)
        {
            try
            {
                state.engine.GetRequestProxy().SetStatus(timeout);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        public void SetTimeoutName(string name)
        {
            try
            {
                if (name == null)
                {
                    throw new ConnectionException("The Enum string value can't be null.");
                }
                string key = EnumParser.TrimText<string>(name, 941, 932);
                if (key != null)
                {
                    if (LookupTables.LookupTable240 == null)
                    {
                        LookupTables.LookupTable240 = new Dictionary<string, int>(6)
                        {
                            { "BASIC", 0 },
                            { "DIGEST", 1 },
                            { "PROPRIETARY", 2 },
                            { "NONE", 3 },
                            { "NTLM", 4 },
                            { "NEGOTIATE", 5 },
                        };
                    }
                    int timeout;
                    if (LookupTables.LookupTable240.TryGetValue(key, out timeout))
                    {
                        this.SetTimeout(timeout);
                        return;
                    }
                }
                throw new ConnectionException(TransferPump.ReplaceText<string, string, string>("The Enum string value '", name, "' is invalid.", '\u00C7', '\u00CC'));
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        public bool IsVerified()
        {
            return state.engine.GetRequestProxy().IsEnabled();
        }

        public void SetVerified(bool verified)
        {
            try
            {
                state.engine.GetRequestProxy().SetEnabled(verified);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        public string GetVersion()
        {
            return state.engine.GetRequestProxy().GetPassword();
        }

        public void SetVersion(string version)
        {
            try
            {
                state.engine.GetRequestProxy().SetPassword(version);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        public int GetMaxRetries()
        {
            return state.engine.GetRequestProxy().GetPort();
        }

        public void SetMaxRetries(int retries)
        {
            try
            {
                state.engine.GetRequestProxy().SetPort(retries);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        public string GetStatus()
        {
            return state.engine.GetRequestProxy().GetServerUrl();
        }

        public void SetStatus(string status)
        {
            try
            {
                state.engine.GetRequestProxy().SetServerUrl(status);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        public int GetMode()
        {
            return state.engine.GetRequestProxy().GetMode();
        }

        public string GetModeName()
        {
            try
            {
                int mode = GetMode();
                switch (mode)
                {
                case 0:
                    return "AUTOMATIC";
                case 1:
                    return "ALWAYS";
                case 2:
                    return "NEVER";
                case 3:
                    return "TUNNEL";
                default:
                    throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", mode, "' is invalid.", 994, 898));
                }
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        public void SetMode(int mode)
        {
            try
            {
                state.engine.GetRequestProxy().SetMode(mode);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        public void SetModeName(string name)
        {
            try
            {
                if (name == null)
                {
                    throw new ConnectionException("The Enum string value can't be null.");
                }
                string key = EnumParser.TrimText<string>(name, 583, 590);
                if (key != null)
                {
                    if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(key, "AUTOMATIC", '\u0362', '\u035F'))
                    {
                        SetMode(0);
                        return;
                    }
                    if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(key, "ALWAYS", '\u0113', '\u012E'))
                    {
                        SetMode(1);
                        return;
                    }
                    if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(key, "NEVER", '\u0356', '\u036B'))
                    {
                        SetMode(2);
                        return;
                    }
                    if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(key, "TUNNEL", '\u0135', '\u0108'))
                    {
                        SetMode(3);
                        return;
                    }
                }
                throw new ConnectionException(string.Concat("The Enum string value '", name, "' is invalid."));
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        public string GetKeyStore()
        {
            return state.engine.GetRequestProxy().GetUserName();
        }

        public void SetKeyStore(string keyStore)
        {
            try
            {
                state.engine.GetRequestProxy().SetUserName(keyStore);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        public string GetStoreName()
        {
            return state.engine.U();
        }

        public void SetStoreName(string storeName)
        {
            try
            {
                state.engine.y(storeName);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        public string GetStorePassword()
        {
            return state.engine.GetRequestReferer();
        }

        public void SetStorePassword(string password)
        {
            try
            {
                state.engine.SetRequestReferer(password);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        public void ClearKeyEntry()
        {
            try
            {
                state.engine.SetTrustedServerCertificate(new CertificateRecord());
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        public void AddKeyEntry(string subject)
        {
            try
            {
                state.engine.SetTrustedServerCertificate(new CertificateRecord(subject));
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        public void SetKeyBytes(byte[] data)
        {
            try
            {
                state.engine.SetTrustedServerCertificate(new CertificateRecord(data != null ? (byte[])SinkBase.CloneObject<Array>(data, 401, '\u019C') : null));
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        public void AddKeyEntryDetails(int storeType, string store, string password, string subject)
        {
            try
            {
                state.engine.SetTrustedServerCertificate(new CertificateRecord(storeType, store, password, subject));
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        public void AddKeyBlob(int storeType, string store, string password, byte[] encoded)
        {
            try
            {
                state.engine.SetTrustedServerCertificate(new CertificateRecord(storeType, store, password, encoded != null ? (byte[])SinkBase.CloneObject<Array>(encoded, 105, 'd') : null));
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        public void AddKeyFileDetails(int storeType, byte[] store, string password, string subject)
        {
            try
            {
                state.engine.SetTrustedServerCertificate(new CertificateRecord(storeType, store != null ? (byte[])SinkBase.CloneObject<Array>(store, 372, '\u0179') : null, password, subject));
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        public void AddKeyPair(int storeType, byte[] store, string password, byte[] encoded)
        {
            try
            {
                state.engine.SetTrustedServerCertificate(new CertificateRecord(storeType, store != null ? (byte[])SinkBase.CloneObject<Array>(store, 648, '\u0285') : null, password, encoded != null ? (byte[])SinkBase.CloneObject<Array>(encoded, 887, '\u037A') : null));
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        public string GetCertSubject()
        {
            return state.engine.GetTrustedServerCertificate().GetValidFromText();
        }

        public byte[] GetCertData()
        {
            return state.engine.GetTrustedServerCertificate().GetExportData();
        }

        public void SetCertData(byte[] data)
        {
            try
            {
                state.engine.GetTrustedServerCertificate().LoadFromData(data != null ? (byte[])SinkBase.CloneObject<Array>(data, 369, '\u017C') : null);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        public void SetCertDataRange(byte[] data, int offset, int length)
        {
            try
            {
                state.engine.GetTrustedServerCertificate().LoadFromData(EncodingHelper.SliceBytes(data, offset, length));
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        public void SetCertText(string text)
        {
            try
            {
                state.engine.GetTrustedServerCertificate().LoadFromData(EncodingHelper.EncodeDefault(text));
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        public string GetCertIssuer()
        {
            return state.engine.GetTrustedServerCertificate().GetValidToText();
        }

        public string GetCertThumbprint()
        {
            return state.engine.GetTrustedServerCertificate().GetEnhancedKeyUsage();
        }

        public void SetCertThumbprint(string value)
        {
            try
            {
                state.engine.GetTrustedServerCertificate().SetEnhancedKeyUsage(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        public string GetCertSerial()
        {
            return state.engine.GetTrustedServerCertificate().GetSshPublicKey();
        }

        public string GetCertName()
        {
            return state.engine.GetTrustedServerCertificate().GetSerialNumber();
        }

        public string GetCertPath()
        {
            return state.engine.GetTrustedServerCertificate().GetTextData();
        }

        public bool IsCertValid()
        {
            return state.engine.GetTrustedServerCertificate().HasPrivateKey();
        }

        public string GetCertKey()
        {
            return state.engine.GetTrustedServerCertificate().GetKeyContainer();
        }

        public string GetCertPassword()
        {
            return state.engine.GetTrustedServerCertificate().GetCharData();
        }

        public string GetCertAlias()
        {
            return state.engine.GetTrustedServerCertificate().GetKeyAlgorithmName();
        }

        public void SetCertAlias(string value)
        {
            try
            {
                state.engine.GetTrustedServerCertificate().SetKeyAlgorithm(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        public int GetCertVersion()
        {
            return state.engine.GetTrustedServerCertificate().GetVersion();
        }

        public string GetCertFingerprint()
        {
            return state.engine.GetTrustedServerCertificate().GetFriendlyName();
        }

        public string GetCertExpiry()
        {
            return state.engine.GetTrustedServerCertificate().GetSubjectSummary();
        }

        public byte[] GetCertBytes()
        {
            return state.engine.GetTrustedServerCertificate().GetStoreBytes();
        }

        public void SetCertBytes(byte[] data)
        {
            try
            {
                state.engine.GetTrustedServerCertificate().SetStoreData(data != null ? (byte[])SinkBase.CloneObject<Array>(data, 742, '\u02EB') : null);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        public void SetCertBytesRange(byte[] data, int offset, int length)
        {
            try
            {
                state.engine.GetTrustedServerCertificate().SetStoreData(EncodingHelper.SliceBytes(data, offset, length));
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        public void SetCertHex(string text)
        {
            try
            {
                state.engine.GetTrustedServerCertificate().SetStoreData(EncodingHelper.EncodeDefault(text));
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        public string GetCertBase()
        {
            return state.engine.GetTrustedServerCertificate().GetDotNetLabelText();
        }

        public void SetCertBase(string value)
        {
            try
            {
                state.engine.GetTrustedServerCertificate().SetStorePath(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        public int GetKeyType()
        {
            return state.engine.GetTrustedServerCertificate().GetStoreType();
        }

        public string GetKeyTypeName()
        {
            try
            {
                int type = GetKeyType();
                switch (type)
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
                    throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", type, "' is invalid.", 243, 147));
                }
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        public void SetKeyType(int type)
        {
            try
            {
                state.engine.GetTrustedServerCertificate().SetStoreType(type);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        public void SetKeyTypeName(string name)
        {
            try
            {
                if (name == null)
                {
                    throw new ConnectionException("The Enum string value can't be null.");
                }
                string key = EnumParser.TrimText<string>(name, 830, 823);
                if (key != null)
                {
                    if (LookupTables.LookupTable241 == null)
                    {
                        LookupTables.LookupTable241 = new Dictionary<string, int>(18)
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
                            { "XMLBLOB", 17 },
                        };
                    }
                    int type;
                    if (LookupTables.LookupTable241.TryGetValue(key, out type))
                    {
                        SetKeyType(type);
                        return;
                    }
                }
                throw new ConnectionException(TransferPump.ReplaceText<string, string, string>("The Enum string value '", name, "' is invalid.", '\u0129', '\u0122'));
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        public string GetKeyAlias()
        {
            return state.engine.GetTrustedServerCertificate().GetSubjectName();
        }

        public void SetKeyAlias(string subject)
        {
            try
            {
                state.engine.GetTrustedServerCertificate().LoadBySubject(subject);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        public string GetKeyPassword()
        {
            return state.engine.GetTrustedServerCertificate().GetSubjectAltNameText();
        }

        public string GetKeyHash()
        {
            return state.engine.GetTrustedServerCertificate().GetThumbprintText();
        }

        public string GetKeyHost()
        {
            return state.engine.GetTrustedServerCertificate().GetIssuerText();
        }

        public string GetKeyUser()
        {
            return state.engine.GetTrustedServerCertificate().GetKeyUsageText();
        }

        public void SetKeyUser(string value)
        {
            try
            {
                state.engine.GetTrustedServerCertificate().SetKeyUsageText(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        public int GetKeyCount()
        {
            return state.engine.GetTrustedServerCertificate().GetKeyUsageFlags();
        }

        public void SetKeyCount(int value)
        {
            try
            {
                state.engine.GetTrustedServerCertificate().SetKeyUsageFlags(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        public string GetKeyFile()
        {
            return state.engine.GetTrustedServerCertificate().GetPrivateKeyName();
        }

        public void ClearKeyFile()
        {
            try
            {
                state.engine.SetSslClientCertificate(new CertificateRecord());
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        public void SetKeyFile(string subject)
        {
            try
            {
                state.engine.SetSslClientCertificate(new CertificateRecord(subject));
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        public void SetKeyFileBytes(byte[] data)
        {
            try
            {
                state.engine.SetSslClientCertificate(new CertificateRecord(data != null ? (byte[])SinkBase.CloneObject<Array>(data, 698, '\u02B7') : null));
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        public void AddKeyFile(int storeType, string store, string password, string subject)
        {
            try
            {
                state.engine.SetSslClientCertificate(new CertificateRecord(storeType, store, password, subject));
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        public void AddKeyFileBytes(int storeType, string store, string password, byte[] encoded)
        {
            try
            {
                state.engine.SetSslClientCertificate(new CertificateRecord(storeType, store, password, encoded != null ? (byte[])SinkBase.CloneObject<Array>(encoded, 375, '\u017A') : null));
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        public void AddKeyFileDataPath(int storeType, byte[] store, string password, string subject)
        {
            try
            {
                state.engine.SetSslClientCertificate(new CertificateRecord(storeType, store != null ? (byte[])SinkBase.CloneObject<Array>(store, 724, '\u02D9') : null, password, subject));
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        public void AddKeyPairBytes(int storeType, byte[] store, string password, byte[] encoded)
        {
            try
            {
                state.engine.SetSslClientCertificate(new CertificateRecord(storeType, store != null ? (byte[])SinkBase.CloneObject<Array>(store, 422, '\u01AB') : null, password, encoded != null ? (byte[])SinkBase.CloneObject<Array>(encoded, 360, '\u0165') : null));
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        public string GetSignature()
        {
            return state.engine.GetSslClientCertificate().GetValidFromText();
        }

        public byte[] GetSignatureBytes()
        {
            return state.engine.GetSslClientCertificate().GetExportData();
        }

        public void SetSignatureBytes(byte[] data)
        {
            try
            {
                state.engine.GetSslClientCertificate().LoadFromData(data != null ? (byte[])SinkBase.CloneObject<Array>(data, 382, '\u0173') : null);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        public void SetSignatureRange(byte[] data, int offset, int length)
        {
            try
            {
                state.engine.GetSslClientCertificate().LoadFromData(EncodingHelper.SliceBytes(data, offset, length));
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        public void SetSignatureText(string text)
        {
            try
            {
                state.engine.GetSslClientCertificate().LoadFromData(EncodingHelper.EncodeDefault(text));
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        public string GetSignatureHash()
        {
            return state.engine.GetSslClientCertificate().GetValidToText();
        }

        public string GetSignatureName()
        {
            return state.engine.GetSslClientCertificate().GetEnhancedKeyUsage();
        }

        public void SetSignatureAlias(string value)
        {
            try
            {
                state.engine.GetSslClientCertificate().SetEnhancedKeyUsage(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        public string GetSignatureKey()
        {
            return state.engine.GetSslClientCertificate().GetSshPublicKey();
        }

        public string GetSignatureType()
        {
            return state.engine.GetSslClientCertificate().GetSerialNumber();
        }

        public string GetSignatureData()
        {
            return state.engine.GetSslClientCertificate().GetTextData();
        }

        public bool IsSignatureValid()
        {
            return state.engine.GetSslClientCertificate().HasPrivateKey();
        }

        public string GetSignatureOwner()
        {
            return state.engine.GetSslClientCertificate().GetKeyContainer();
        }

        public string GetSignatureIssuer()
        {
            return state.engine.GetSslClientCertificate().GetCharData();
        }

        public string GetSignatureSubject()
        {
            return state.engine.GetSslClientCertificate().GetKeyAlgorithmName();
        }

        public void SetSignatureSubject(string value)
        {
            try
            {
                state.engine.GetSslClientCertificate().SetKeyAlgorithm(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        public int GetSignatureVersion()
        {
            return state.engine.GetSslClientCertificate().GetVersion();
        }

        public string GetSignatureAlgo()
        {
            return state.engine.GetSslClientCertificate().GetFriendlyName();
        }

        public string GetSignatureCert()
        {
            return state.engine.GetSslClientCertificate().GetSubjectSummary();
        }

        public byte[] GetSignatureRaw()
        {
            return state.engine.GetSslClientCertificate().GetStoreBytes();
        }

        public void SetSignatureRaw(byte[] data)
        {
            try
            {
                state.engine.GetSslClientCertificate().SetStoreData(data != null ? (byte[])SinkBase.CloneObject<Array>(data, 785, '\u031C') : null);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        public void SetSignatureRawRange(byte[] data, int offset, int length)
        {
            try
            {
                state.engine.GetSslClientCertificate().SetStoreData(EncodingHelper.SliceBytes(data, offset, length));
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        public void SetSignatureRawText(string text)
        {
            try
            {
                state.engine.GetSslClientCertificate().SetStoreData(EncodingHelper.EncodeDefault(text));
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        public string GetSignatureDigest()
        {
            return state.engine.GetSslClientCertificate().GetDotNetLabelText();
        }

        public void SetSignatureDigest(string value)
        {
            try
            {
                state.engine.GetSslClientCertificate().SetStorePath(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        public int GetSignatureKind()
        {
            return state.engine.GetSslClientCertificate().GetStoreType();
        }

        public string GetSignatureKindName()
        {
            try
            {
                int kind = GetSignatureKind();
                switch (kind)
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
                    throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", kind, "' is invalid.", 775, 871));
                }
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        public void SetSignatureKind(int kind)
        {
            try
            {
                state.engine.GetSslClientCertificate().SetStoreType(kind);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        public void SetSignatureKindName(string name)
        {
            try
            {
                if (name == null)
                {
                    throw new ConnectionException("The Enum string value can't be null.");
                }
                string key = EnumParser.TrimText<string>(name, 450, 459);
                if (key != null)
                {
                    if (LookupTables.LookupTable242 == null)
                    {
                        LookupTables.LookupTable242 = new Dictionary<string, int>(18)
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
                            { "XMLBLOB", 17 },
                        };
                    }
                    int kind;
                    if (LookupTables.LookupTable242.TryGetValue(key, out kind))
                    {
                        SetSignatureKind(kind);
                        return;
                    }
                }
                throw new ConnectionException(TransferPump.ReplaceText<string, string, string>("The Enum string value '", name, "' is invalid.", '\u033A', '\u0331'));
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        public string GetSignatureFormat()
        {
            return state.engine.GetSslClientCertificate().GetSubjectName();
        }

        public void SetSignatureFormat(string subject)
        {
            try
            {
                state.engine.GetSslClientCertificate().LoadBySubject(subject);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        public string GetSignatureTag()
        {
            return state.engine.GetSslClientCertificate().GetSubjectAltNameText();
        }

        public string GetSignatureScope()
        {
            return state.engine.GetSslClientCertificate().GetThumbprintText();
        }

        public string GetSignatureId()
        {
            return state.engine.GetSslClientCertificate().GetIssuerText();
        }

        public string GetSignatureSerial()
        {
            return state.engine.GetSslClientCertificate().GetKeyUsageText();
        }

        public void SetSignatureSerial(string value)
        {
            try
            {
                state.engine.GetSslClientCertificate().SetKeyUsageText(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        public int GetSignatureLength()
        {
            return state.engine.GetSslClientCertificate().GetKeyUsageFlags();
        }

        public void SetSignatureLength(int value)
        {
            try
            {
                state.engine.GetSslClientCertificate().SetKeyUsageFlags(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        public string GetSignatureNonce()
        {
            return state.engine.GetSslClientCertificate().GetPrivateKeyName();
        }

        public string GetSignatureSalt()
        {
            return state.engine.GetPeerCertificate().GetValidFromText();
        }

        public byte[] GetSignatureSaltBytes()
        {
            return state.engine.GetPeerCertificate().GetExportData();
        }

        public void SetSignatureSaltBytes(byte[] data)
        {
            try
            {
                state.engine.GetPeerCertificate().LoadFromData(data != null ? (byte[])SinkBase.CloneObject<Array>(data, 417, '\u01AC') : null);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        public void SetSignatureSaltRange(byte[] data, int offset, int length)
        {
            try
            {
                state.engine.GetPeerCertificate().LoadFromData(EncodingHelper.SliceBytes(data, offset, length));
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        public void SetSignatureSaltText(string text)
        {
            try
            {
                state.engine.GetPeerCertificate().LoadFromData(EncodingHelper.EncodeDefault(text));
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        public string GetSignatureIv()
        {
            return state.engine.GetPeerCertificate().GetValidToText();
        }

        public string GetSignatureTimestamp()
        {
            return state.engine.GetPeerCertificate().GetEnhancedKeyUsage();
        }

        public void SetSignatureTimestamp(string value)
        {
            try
            {
                state.engine.GetPeerCertificate().SetEnhancedKeyUsage(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        public string GetSignatureNonceText()
        {
            return state.engine.GetPeerCertificate().GetSshPublicKey();
        }

        public string GetSignatureFlags()
        {
            return state.engine.GetPeerCertificate().GetSerialNumber();
        }

        public string GetSignatureMode()
        {
            return state.engine.GetPeerCertificate().GetTextData();
        }

        public bool IsSignatureSigned()
        {
            return state.engine.GetPeerCertificate().HasPrivateKey();
        }

        public string GetSignatureAlgorithm()
        {
            return state.engine.GetPeerCertificate().GetKeyContainer();
        }

        public string GetSignatureHashAlgo()
        {
            return state.engine.GetPeerCertificate().GetCharData();
        }

        public string GetSignatureEncoding()
        {
            return state.engine.GetPeerCertificate().GetKeyAlgorithmName();
        }

        public void SetSignatureEncoding(string value)
        {
            try
            {
                state.engine.GetPeerCertificate().SetKeyAlgorithm(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        public int GetSignatureRounds()
        {
            return state.engine.GetPeerCertificate().GetVersion();
        }

        public string GetSignatureSecret()
        {
            return state.engine.GetPeerCertificate().GetFriendlyName();
        }

        public string GetSignatureSeed()
        {
            return state.engine.GetPeerCertificate().GetSubjectSummary();
        }

        public byte[] GetSignatureSeedBytes()
        {
            return state.engine.GetPeerCertificate().GetStoreBytes();
        }

        public void SetSignatureSeedBytes(byte[] data)
        {
            try
            {
                state.engine.GetPeerCertificate().SetStoreData(data != null ? (byte[])SinkBase.CloneObject<Array>(data, 300, '\u0121') : null);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        public void SetSignatureSeedRange(byte[] data, int offset, int length)
        {
            try
            {
                state.engine.GetPeerCertificate().SetStoreData(EncodingHelper.SliceBytes(data, offset, length));
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        public void SetSignatureSeedText(string text)
        {
            try
            {
                state.engine.GetPeerCertificate().SetStoreData(EncodingHelper.EncodeDefault(text));
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        public string GetSignaturePrefix()
        {
            return state.engine.GetPeerCertificate().GetDotNetLabelText();
        }

        public void SetSignaturePrefix(string value)
        {
            try
            {
                state.engine.GetPeerCertificate().SetStorePath(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        public int GetSignatureSuffix()
        {
            return state.engine.GetPeerCertificate().GetStoreType();
        }

        public string GetSignatureContainer()
        {
            try
            {
                int container = this.GetSignatureSuffix();
                switch (container)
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
                    throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", container, "' is invalid.", 807, 839));
                }
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        public void SetSignatureContainer(int container)
        {
            try
            {
                state.engine.GetPeerCertificate().SetStoreType(container);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        public void SetSignatureContainerName(string name)
        {
            try
            {
                if (name == null)
                {
                    throw new ConnectionException("The Enum string value can't be null.");
                }
                string key = EnumParser.TrimText<string>(name, 259, 266);
                if (key != null)
                {
                    if (LookupTables.LookupTable243 == null)
                    {
                        LookupTables.LookupTable243 = new Dictionary<string, int>(18)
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
                            { "XMLBLOB", 17 },
                        };
                    }
                    int container;
                    if (LookupTables.LookupTable243.TryGetValue(key, out container))
                    {
                        this.SetSignatureContainer(container);
                        return;
                    }
                }
                throw new ConnectionException(TransferPump.ReplaceText<string, string, string>("The Enum string value '", name, "' is invalid.", '\u0083', '\u0088'));
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        public string GetSignatureLabel()
        {
            return state.engine.GetPeerCertificate().GetSubjectName();
        }

        public void SetSignatureLabel(string subject)
        {
            try
            {
                state.engine.GetPeerCertificate().LoadBySubject(subject);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        public string GetSignatureTitle()
        {
            return state.engine.GetPeerCertificate().GetSubjectAltNameText();
        }

        public string GetSignatureOwnerId()
        {
            return state.engine.GetPeerCertificate().GetThumbprintText();
        }

        public string GetSignatureSignerId()
        {
            return state.engine.GetPeerCertificate().GetIssuerText();
        }

        public string GetSignatureCaption()
        {
            return state.engine.GetPeerCertificate().GetKeyUsageText();
        }

        public void SetSignatureCaption(string value)
        {
            try
            {
                state.engine.GetPeerCertificate().SetKeyUsageText(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        public int GetSignatureWeight()
        {
            return state.engine.GetPeerCertificate().GetKeyUsageFlags();
        }

        public void SetSignatureWeight(int value)
        {
            try
            {
                state.engine.GetPeerCertificate().SetKeyUsageFlags(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        public string GetSignatureNote()
        {
            return state.engine.GetPeerCertificate().GetPrivateKeyName();
        }

        public string GetSignatureComment()
        {
            return state.engine.GetStatusLine();
        }

        public int GetResponseCode()
        {
            return state.engine.GetTimeoutSetting();
        }

        public void SetResponseCode(int code)
        {
            try
            {
                state.engine.SetTimeoutSetting(code);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        public byte[] GetResponseBody()
        {
            return state.engine.GetReceivedBytes();
        }

        public long GetContentLength()
        {
            return state.engine.GetStartOffset();
        }

        public void SetContentLength(long length)
        {
            try
            {
                state.engine.SetStartOffset(length);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        public string GetContentEncoding()
        {
            return state.engine.GetResponseHeaderText();
        }

        public string GetUserAgent()
        {
            return state.engine.GetTargetUrl();
        }

        public void SetUserAgent(string userAgent)
        {
            try
            {
                state.engine.SetTargetUrl(userAgent);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        public string GetReferer()
        {
            return state.engine.Ua();
        }

        public void SetReferer(string referer)
        {
            try
            {
                state.engine.yz(referer);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        public int GetAttempts()
        {
            return state.engine.GetRequestBufferSize();
        }

        public void SetAttempts(int attempts)
        {
            try
            {
                state.engine.SetRequestBufferSize(attempts);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        public string GetAccept()
        {
            return state.engine.GetLocalAddress();
        }

        public void SetAccept(string accept)
        {
            try
            {
                state.engine.SetLocalAddress(accept);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        public string GetAcceptEncoding()
        {
            return state.engine.GetPeerAddress();
        }

        public void SetAcceptEncoding(string encoding)
        {
            try
            {
                state.engine.SetRemoteAddress(encoding);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        public string GetAcceptLanguage()
        {
            return state.engine.GetRequestUser();
        }

        public void SetAcceptLanguage(string language)
        {
            try
            {
                state.engine.SetRequestUser(language);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        public void SetHeaderPair(string name, string value)
        {
            try
            {
                state.engine.h(name, value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        public string LookupHeader(string name)
        {
            string value;
            try
            {
                value = state.engine.b(name);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
            return value;
        }

        public void RemoveHeader(string name)
        {
            try
            {
                state.engine.DoDelete(name);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        public void ResetSession()
        {
            try
            {
                state.engine.ProcessEvents();
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        public void SetSessionKey(string key)
        {
            try
            {
                state.engine.DoGet(key);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        public void SetSessionToken(string token)
        {
            try
            {
                state.engine.DoHead(token);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        public void ClearCookies()
        {
            try
            {
                state.engine.Interrupt();
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        public void SetSessionName(string name)
        {
            try
            {
                state.engine.DoPost(name);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        public void SetSessionValue(string value)
        {
            try
            {
                state.engine.DoPut(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        public void Flush()
        {
            try
            {
                state.engine.ResetRequest();
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        public void SetInputStream(Stream stream)
        {
            try
            {
                state.engine.SetUploadStream((StreamWrapper)stream);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        public void SetOutputStream(Stream stream)
        {
            try
            {
                state.engine.SetDownloadStream((StreamWrapper)stream);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        public virtual void OnMessage(int code, string text)
        {
            if (state.writer != null)
            {
                state.writer.SendCode(code, text);
            }
        }

        public virtual void WriteRecord(string name, int index, string value)
        {
            if (state.writer != null)
            {
                state.writer.SendFrame(name, index, value);
            }
        }

        public virtual void OnData(int code, string text)
        {
            if (state.writer != null)
            {
                state.writer.SendStatus(code, text);
            }
        }

        public virtual void ClearRow(int row)
        {
            if (state.writer != null)
            {
                state.writer.Acknowledge(row);
            }
        }

        public virtual void OnResult(int code, string text)
        {
            if (state.writer != null)
            {
                state.writer.SendNotice(code, text);
            }
        }

        public virtual void WriteText(string name, string value)
        {
            if (state.writer != null)
            {
                state.writer.SendPair(name, value);
            }
        }

        public virtual void OnFlags(string text, bool[] flags)
        {
            if (state.writer != null)
            {
                state.writer.SendFlags(text, flags);
            }
        }

        public virtual void OnDetails(string first, string second, string third, string fourth, string fifth, bool flag)
        {
            if (state.writer != null)
            {
                state.writer.SendRecord(first, second, third, fourth, fifth, flag);
            }
        }

        public virtual void NotifyPayload(byte[] data, string first, string second, string third, bool[] flags)
        {
            if (state.writer != null)
            {
                state.writer.SendBinary(data, first, second, third, flags);
            }
        }

        public virtual void NotifyAbort(string text)
        {
            if (state.writer != null)
            {
                state.writer.SendCommand(text);
            }
        }

        public virtual void RemoveColumn(int column)
        {
            if (state.writer != null)
            {
                state.writer.Reset(column);
            }
        }

        public virtual void OnFile(string name, int index, string value)
        {
            if (state.writer != null)
            {
                state.writer.SendEvent(name, index, value);
            }
        }

        public virtual void WriteBlock(int direction, long position, int length, byte[] data)
        {
            if (state.writer != null)
            {
                state.writer.SendBlock(direction, position, length, data);
            }
        }

        void IClientSession.J(byte[] certificate, string subject, string issuer, string status, bool[] accept)
        {
            NotifyPayload(certificate, subject, issuer, status, accept);
        }

        void IClientSession.uN(string message)
        {
            NotifyAbort(message);
        }
    }
}
