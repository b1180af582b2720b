using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using MelmeTro.PortOps;

#pragma warning disable 1591

namespace QuadeRix
{
    internal class HttpConnectionFacade : ComponentBase, IRowWriter3, IClientSession, IDisposable
    {
        public const int AuthBasic = 0;

        public const int AuthDigest = 1;

        public const int AuthProprietary = 2;

        public const int AuthNone = 3;

        public const int AuthNtlm = 4;

        public const int AuthNegotiate = 5;

        public const int AuthOAuth = 6;

        public const int RedirectNever = 0;

        public const int RedirectAlways = 1;

        public const int RedirectSameScheme = 2;

        public const int BodyUrlEncoding = 0;

        public const int BodyMultipartFormData = 1;

        public const int BodyQueryString = 2;

        private CharHolder connection;

        private Des3Codec.Des3Holder listenerHolder;

        public HttpConnectionFacade() :
                this((ISessionRetrySink)null)
        {
        }

        public HttpConnectionFacade(ISessionRetrySink listener)
        {
            this.listenerHolder = new Des3Codec.Des3Holder();
            this.connection = null;
            this.listenerHolder.Cipher = listener;

            try {
                this.connection = new CharHolder(this, this);
                this.connection.SetStringValue("");
                this.connection.SetCharValue("");
                this.connection.SetAuthType(0);
                this.connection.SetBodyEncoding(0);
                this.connection.SetRedirectMode(0);
                ((TransferConnection)this.connection).SetTargetFilePath("");
                this.connection.SetRequestBody("");
                this.connection.SetTimeout(60);
                this.connection.SetMaxResponseSize(0L);
                this.connection.SetResponseEncoding("");
                this.connection.SetResponseContentType("");
            }
            catch (ConnectionException) {
            }
        }

        public void Dispose()
        {
            if (this.connection != null) {
                this.connection.Dispose();
                this.connection = null;
            }
        }

        public void SetListener(ISessionRetrySink listener)
        {
            this.listenerHolder.Cipher = listener;
        }

        public string GetStringValue()
        {
            return this.connection.GetStringValue();
        }

        public void SetStringValue(string value)
        {
            try {
                this.connection.SetStringValue(value);
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }

        public string GetCharValue()
        {
            return this.connection.GetCharValue();
        }

        public void SetCharValue(string value)
        {
            try {
                this.connection.SetCharValue(value);
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }

        public int GetAuthType()
        {
            return this.connection.GetAuthType();
        }

        public string GetAuthTypeName()
        {
            try {
                int value = this.GetAuthType();
                switch (value) {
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
                        throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", value, "' is invalid.", 2, 98));
                }
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }

        public void SetAuthType(int value)
        {
            try {
                this.connection.SetAuthType(value);
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }

        public void SetAuthTypeName(string value)
        {
            try {
                if (value == null) {
                    throw new ConnectionException("The Enum string value can't be null.");
                }
                string trimmed = EnumParser.TrimText<string>(value, 559, 550);
                if (trimmed != null) {
                    if (LookupTables.LookupTable311 == null) {
                        Dictionary<string, int> table = new Dictionary<string, int>(7);
                        table.Add("BASIC", 0);
                        table.Add("DIGEST", 1);
                        table.Add("PROPRIETARY", 2);
                        table.Add("NONE", 3);
                        table.Add("NTLM", 4);
                        table.Add("NEGOTIATE", 5);
                        table.Add("OAUTH", 6);
                        LookupTables.LookupTable311 = table;
                    }
                    int index;
                    if (LookupTables.LookupTable311.TryGetValue(trimmed, out index)) {
                        this.SetAuthType(index);
                        return;
                    }
                }
                throw new ConnectionException(TransferPump.ReplaceText<string, string, string>("The Enum string value '", value, "' is invalid.", '<', '7'));
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }

        public bool GetFlag()
        {
            return this.connection.GetFlag();
        }

        public void SetFlag(bool value)
        {
            try {
                this.connection.SetFlag(value);
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }

        public string GetOptionalText()
        {
            return this.connection.GetOptionalText();
        }

        public void SetOptionalText(string value)
        {
            try {
                this.connection.SetOptionalText(value);
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }

        public void RemoveHeaderAt(int index)
        {
            BusException.RemoveItemAt<ArrayList>(this.connection.GetHeaders(), index, '\u00F2', '\u00B4');
        }

        public void ClearHeaders()
        {
            ListClearer.ClearList<ArrayList>(this.connection.GetHeaders(), '\u035A', '\u0309');
        }

        public void AddEmptyHeader()
        {
            SessionHandler.CollectState<ArrayList, object>(this.connection.GetHeaders(), new Cookie(), 128, 229);
        }

        public void AddHeader(string name, string value)
        {
            SessionHandler.CollectState<ArrayList, object>(this.connection.GetHeaders(), new Cookie(name, value), 555, 590);
        }

        public int GetHeaderCount()
        {
            return Pop3Connection.CountItems<ArrayList>(this.connection.GetHeaders(), 481, '\u01AD');
        }

        public string GetHeaderName(int index)
        {
            return ((Cookie)ListItemGetter.GetItem<ArrayList>(this.connection.GetHeaders(), index, '\u02EA', 731)).GetDomain();
        }

        public string GetHeaderValue(int index)
        {
            return ((Cookie)ListItemGetter.GetItem<ArrayList>(this.connection.GetHeaders(), index, '\u009C', 173)).GetExpires();
        }

        public string GetHeaderRawValue(int index)
        {
            return ((Cookie)ListItemGetter.GetItem<ArrayList>(this.connection.GetHeaders(), index, '\u0249', 632)).GetName();
        }

        public void SetHeaderName(int index, string value)
        {
            try {
                ((Cookie)ListItemGetter.GetItem<ArrayList>(this.connection.GetHeaders(), index, '\u0007', 54)).SetName(value);
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }

        public string GetHeaderKeyText(int index)
        {
            return ((Cookie)ListItemGetter.GetItem<ArrayList>(this.connection.GetHeaders(), index, '\u0333', 770)).GetFrameworkLabel();
        }

        public bool IsHeaderEnabled(int index)
        {
            return ((Cookie)ListItemGetter.GetItem<ArrayList>(this.connection.GetHeaders(), index, '\u02FA', 715)).GetSecure();
        }

        public string GetHeaderTag(int index)
        {
            return ((Cookie)ListItemGetter.GetItem<ArrayList>(this.connection.GetHeaders(), index, '\u00CF', 254)).GetValue();
        }

        public void SetHeaderTag(int index, string value)
        {
            try {
                ((Cookie)ListItemGetter.GetItem<ArrayList>(this.connection.GetHeaders(), index, '\u01A4', 405)).SetValue(value);
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }

        public int GetBodyEncoding()
        {
            return this.connection.GetBodyEncoding();
        }

        public string GetBodyEncodingName()
        {
            try {
                int value = this.GetBodyEncoding();
                switch (value) {
                    case 0:
                        return "URLENCODING";
                    case 1:
                        return "MULTIPART_FORM_DATA";
                    case 2:
                        return "QUERY_STRING";
                    default:
                        throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", value, "' is invalid.", 139, 235));
                }
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }

        public void SetBodyEncoding(int value)
        {
            try {
                this.connection.SetBodyEncoding(value);
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }

        public void SetBodyEncodingName(string value)
        {
            try {
                if (value == null) {
                    throw new ConnectionException("The Enum string value can't be null.");
                }
                string trimmed = EnumParser.TrimText<string>(value, 991, 982);
                if (trimmed != null) {
                    if (SendFileOpBase.AreEqual<string, string>(trimmed, "URLENCODING", '\u01DA', '\u01E7')) {
                        this.SetBodyEncoding(0);
                        return;
                    }
                    if (SendFileOpBase.AreEqual<string, string>(trimmed, "MULTIPART_FORM_DATA", '\u02F6', '\u02CB')) {
                        this.SetBodyEncoding(1);
                        return;
                    }
                    if (SendFileOpBase.AreEqual<string, string>(trimmed, "QUERY_STRING", '\u008E', '\u00B3')) {
                        this.SetBodyEncoding(2);
                        return;
                    }
                }
                throw new ConnectionException(string.Concat("The Enum string value '", value, "' is invalid."));
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }

        public void AddEmptyCookieJar()
        {
            try {
                this.connection.SetFirewall(new FirewallSettings());
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }

        public bool IsProxyEnabled()
        {
            return this.connection.GetFirewall().GetFrameworkLabel();
        }

        public void SetProxyEnabled(bool value)
        {
            try {
                this.connection.GetFirewall().SetAutoDetect(value);
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }

        public int GetProxyType()
        {
            return this.connection.GetFirewall().GetFirewallType();
        }

        public string GetProxyTypeName()
        {
            try {
                int value = this.GetProxyType();
                switch (value) {
                    case 0:
                        return "NONE";
                    case 1:
                        return "TUNNEL";
                    case 2:
                        return "SOCKS4";
                    case 3:
                        return "SOCKS5";
                    default:
                        throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", value, "' is invalid.", 266, 362));
                }
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }

        public void SetProxyType(int value)
        {
            try {
                this.connection.GetFirewall().SetFirewallType(value);
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }

        public void SetProxyTypeName(string value)
        {
            try {
                if (value == null) {
                    throw new ConnectionException("The Enum string value can't be null.");
                }
                string trimmed = EnumParser.TrimText<string>(value, 297, 288);
                if (trimmed != null) {
                    if (SendFileOpBase.AreEqual<string, string>(trimmed, "NONE", '\u022E', '\u0213')) {
                        this.SetProxyType(0);
                        return;
                    }
                    if (SendFileOpBase.AreEqual<string, string>(trimmed, "TUNNEL", '\u0355', '\u0368')) {
                        this.SetProxyType(1);
                        return;
                    }
                    if (SendFileOpBase.AreEqual<string, string>(trimmed, "SOCKS4", '\u039F', '\u03A2')) {
                        this.SetProxyType(2);
                        return;
                    }
                    if (SendFileOpBase.AreEqual<string, string>(trimmed, "SOCKS5", '\u02FC', '\u02C1')) {
                        this.SetProxyType(3);
                        return;
                    }
                }
                throw new ConnectionException(string.Concat("The Enum string value '", value, "' is invalid."));
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }

        public string GetProxyHost()
        {
            return this.connection.GetFirewall().GetHost();
        }

        public void SetProxyHost(string value)
        {
            try {
                this.connection.GetFirewall().SetHost(value);
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }

        public string GetProxyUser()
        {
            return this.connection.GetFirewall().GetPassword();
        }

        public void SetProxyUser(string value)
        {
            try {
                this.connection.GetFirewall().SetPassword(value);
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }

        public int GetProxyPort()
        {
            return this.connection.GetFirewall().GetPort();
        }

        public void SetProxyPort(int value)
        {
            try {
                this.connection.GetFirewall().SetPort(value);
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }

        public string GetProxyPassword()
        {
            return this.connection.GetFirewall().GetUser();
        }

        public void SetProxyPassword(string value)
        {
            try {
                this.connection.GetFirewall().SetUser(value);
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }

        public int GetRedirectMode()
        {
            return this.connection.GetRedirectMode();
        }

        public string GetRedirectModeName()
        {
            try {
                int value = this.GetRedirectMode();
                switch (value) {
                    case 0:
                        return "NEVER";
                    case 1:
                        return "ALWAYS";
                    case 2:
                        return "SAME_SCHEME";
                    default:
                        throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", value, "' is invalid.", 762, 666));
                }
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }

        public void SetRedirectMode(int value)
        {
            try {
                this.connection.SetRedirectMode(value);
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }

        public void SetRedirectModeName(string value)
        {
            try {
                if (value == null) {
                    throw new ConnectionException("The Enum string value can't be null.");
                }
                string trimmed = EnumParser.TrimText<string>(value, 16, 25);
                if (trimmed != null) {
                    if (SendFileOpBase.AreEqual<string, string>(trimmed, "NEVER", '\u01DC', '\u01E1')) {
                        this.SetRedirectMode(0);
                        return;
                    }
                    if (SendFileOpBase.AreEqual<string, string>(trimmed, "ALWAYS", '-', '\u0010')) {
                        this.SetRedirectMode(1);
                        return;
                    }
                    if (SendFileOpBase.AreEqual<string, string>(trimmed, "SAME_SCHEME", '\u03FD', '\u03C0')) {
                        this.SetRedirectMode(2);
                        return;
                    }
                }
                throw new ConnectionException(string.Concat("The Enum string value '", value, "' is invalid."));
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }

        public void RemoveCookieAt(int index)
        {
            BusException.RemoveItemAt<ArrayList>(this.connection.GetCookies(), index, '\u03C0', '\u0386');
        }

        public void ClearCookies()
        {
            ListClearer.ClearList<ArrayList>(this.connection.GetCookies(), '\u0347', '\u0314');
        }

        public void AddEmptyCookie()
        {
            SessionHandler.CollectState<ArrayList, object>(this.connection.GetCookies(), new FormField(), 767, 666);
        }

        public void AddCookie(string name, string value)
        {
            SessionHandler.CollectState<ArrayList, object>(this.connection.GetCookies(), new FormField(name, value), 288, 325);
        }

        public int GetCookieCount()
        {
            return Pop3Connection.CountItems<ArrayList>(this.connection.GetCookies(), 178, '\u00FE');
        }

        public string GetCookieName(int index)
        {
            return ((FormField)ListItemGetter.GetItem<ArrayList>(this.connection.GetCookies(), index, '\u03CB', 1018)).GetFrameworkLabel();
        }

        public void SetCookieName(int index, string value)
        {
            try {
                ((FormField)ListItemGetter.GetItem<ArrayList>(this.connection.GetCookies(), index, '\u03AA', 923)).SetName(value);
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }

        public string GetCookieValue(int index)
        {
            return ((FormField)ListItemGetter.GetItem<ArrayList>(this.connection.GetCookies(), index, '\u03F5', 964)).GetDispositionType();
        }

        public void SetCookieValue(int index, string value)
        {
            try {
                ((FormField)ListItemGetter.GetItem<ArrayList>(this.connection.GetCookies(), index, '\u0111', 288)).SetBoundary(value);
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }

        public string GetAuthUserName()
        {
            return this.connection.GetAuthUserName();
        }

        public void SetAuthUserName(string value)
        {
            try {
                this.connection.SetAuthUserName(value);
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }

        public bool IsAuthenticationEnabled()
        {
            return this.connection.IsAuthenticationEnabled();
        }

        public string GetAuthPassword()
        {
            return ((TransferConnection)this.connection).GetTargetFilePath();
        }

        public void SetAuthPassword(string value)
        {
            try {
                ((TransferConnection)this.connection).SetTargetFilePath(value);
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }

        public string GetAuthDomain()
        {
            return this.connection.GetAuthDomain();
        }

        public void SetAuthDomain(string value)
        {
            try {
                this.connection.SetAuthDomain(value);
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }

        public string GetAuthToken()
        {
            return this.connection.GetAuthToken();
        }

        public void SetAuthToken(string value)
        {
            try {
                this.connection.SetAuthToken(value);
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }

        public int GetFormFieldCount()
        {
            return Pop3Connection.CountItems<ArrayList>(this.connection.GetFormFields(), 301, '\u0161');
        }

        public string GetFormFieldName(int index)
        {
            return ((TextAccumulator2)ListItemGetter.GetItem<ArrayList>(this.connection.GetFormFields(), index, '\u026A', 603)).GetFrameworkLabel();
        }

        public void SetFormFieldName(int index, string value)
        {
            try {
                ((TextAccumulator2)ListItemGetter.GetItem<ArrayList>(this.connection.GetFormFields(), index, '\u025B', 618)).SetText(value);
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }

        public string GetFormFieldValue(int index)
        {
            return ((TextAccumulator2)ListItemGetter.GetItem<ArrayList>(this.connection.GetFormFields(), index, '\u03D0', 993)).GetBuffer();
        }

        public void SetFormFieldValue(int index, string value)
        {
            try {
                ((TextAccumulator2)ListItemGetter.GetItem<ArrayList>(this.connection.GetFormFields(), index, '*', 27)).SetBuffer(value);
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }

        public string GetRequestBody()
        {
            return this.connection.GetRequestBody();
        }

        public void SetRequestBody(string value)
        {
            try {
                this.connection.SetRequestBody(value);
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }

        public void AddEmptyPostItem()
        {
            try {
                this.connection.SetAuthentication(new ProxySettings2());
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }

        public void AddPostItem(string name, int port)
        {
            try {
                this.connection.SetAuthentication(new ProxySettings2(name, port));
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }

        public void AddPostItemDetailed(string name, int port, string user, string password)
        {
            try {
                this.connection.SetAuthentication(new ProxySettings2(name, port, user, password));
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }

        public int GetAuthenticationScheme()
        {
            return this.connection.GetAuthentication().GetFrameworkLabel();
        }

        public string GetAuthenticationSchemeName()
        {
            try {
                int value = this.GetAuthenticationScheme();
                switch (value) {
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
                        throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", value, "' is invalid.", 437, 469));
                }
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }

        public void SetAuthenticationScheme(int value)
        {
            try {
                this.connection.GetAuthentication().SetStatus(value);
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }

        public void SetAuthenticationSchemeName(string value)
        {
            try {
                if (value == null) {
                    throw new ConnectionException("The Enum string value can't be null.");
                }
                string trimmed = EnumParser.TrimText<string>(value, 617, 608);
                if (trimmed != null) {
                    if (LookupTables.LookupTable312 == null) {
                        Dictionary<string, int> table = new Dictionary<string, int>(6);
                        table.Add("BASIC", 0);
                        table.Add("DIGEST", 1);
                        table.Add("PROPRIETARY", 2);
                        table.Add("NONE", 3);
                        table.Add("NTLM", 4);
                        table.Add("NEGOTIATE", 5);
                        LookupTables.LookupTable312 = table;
                    }
                    int index;
                    if (LookupTables.LookupTable312.TryGetValue(trimmed, out index)) {
                        this.SetAuthenticationScheme(index);
                        return;
                    }
                }
                throw new ConnectionException(TransferPump.ReplaceText<string, string, string>("The Enum string value '", value, "' is invalid.", '\u01B3', '\u01B8'));
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }

        public bool IsAuthenticationForced()
        {
            return this.connection.GetAuthentication().IsEnabled();
        }

        public void SetAuthenticationForced(bool value)
        {
            try {
                this.connection.GetAuthentication().SetEnabled(value);
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }

        public string GetAuthenticationDomainText()
        {
            return this.connection.GetAuthentication().GetPassword();
        }

        public void SetAuthenticationDomainText(string value)
        {
            try {
                this.connection.GetAuthentication().SetPassword(value);
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }

        public int GetAuthenticationPort()
        {
            return this.connection.GetAuthentication().GetPort();
        }

        public void SetAuthenticationPort(int value)
        {
            try {
                this.connection.GetAuthentication().SetPort(value);
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }

        public string GetAuthenticationUser()
        {
            return this.connection.GetAuthentication().GetServerUrl();
        }

        public void SetAuthenticationUser(string value)
        {
            try {
                this.connection.GetAuthentication().SetServerUrl(value);
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }

        public int GetAuthenticationMode()
        {
            return this.connection.GetAuthentication().GetMode();
        }

        public string GetAuthenticationModeName()
        {
            try {
                int value = this.GetAuthenticationMode();
                switch (value) {
                    case 0:
                        return "AUTOMATIC";
                    case 1:
                        return "ALWAYS";
                    case 2:
                        return "NEVER";
                    case 3:
                        return "TUNNEL";
                    default:
                        throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", value, "' is invalid.", 295, 327));
                }
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }

        public void SetAuthenticationMode(int value)
        {
            try {
                this.connection.GetAuthentication().SetMode(value);
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }

        public void SetAuthenticationModeName(string value)
        {
            try {
                if (value == null) {
                    throw new ConnectionException("The Enum string value can't be null.");
                }
                string trimmed = EnumParser.TrimText<string>(value, 971, 962);
                if (trimmed != null) {
                    if (SendFileOpBase.AreEqual<string, string>(trimmed, "AUTOMATIC", '\u0295', '\u02A8')) {
                        this.SetAuthenticationMode(0);
                        return;
                    }
                    if (SendFileOpBase.AreEqual<string, string>(trimmed, "ALWAYS", '\u0306', '\u033B')) {
                        this.SetAuthenticationMode(1);
                        return;
                    }
                    if (SendFileOpBase.AreEqual<string, string>(trimmed, "NEVER", '\u0272', '\u024F')) {
                        this.SetAuthenticationMode(2);
                        return;
                    }
                    if (SendFileOpBase.AreEqual<string, string>(trimmed, "TUNNEL", '\u0135', '\u0108')) {
                        this.SetAuthenticationMode(3);
                        return;
                    }
                }
                throw new ConnectionException(string.Concat("The Enum string value '", value, "' is invalid."));
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }

        public string GetAuthenticationPassword()
        {
            return this.connection.GetAuthentication().GetUserName();
        }

        public void SetAuthenticationPassword(string value)
        {
            try {
                this.connection.GetAuthentication().SetUserName(value);
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }

        public string GetBodyText()
        {
            return this.connection.GetBodyText();
        }

        public void SetBodyText(string value)
        {
            try {
                this.connection.SetBodyText(value);
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }

        public void ClearBodyContent()
        {
            try {
                this.connection.SetBodyContent(new CertificateRecord());
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }

        public void SetBodyContentText(string value)
        {
            try {
                this.connection.SetBodyContent(new CertificateRecord(value));
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }

        public void SetBodyContentBytes(byte[] value)
        {
            try {
                this.connection.SetBodyContent(new CertificateRecord(value != null ? (byte[])SinkBase.CloneObject<Array>(value, 760, '\u02F5') : null));
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }

        public void SetBodyPart(int typeId, string fieldName, string fileName, string mimeType)
        {
            try {
                this.connection.SetBodyContent(new CertificateRecord(typeId, fieldName, fileName, mimeType));
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }

        public void SetBodyPartWithBytes(int typeId, string fieldName, string fileName, byte[] data)
        {
            try {
                this.connection.SetBodyContent(new CertificateRecord(typeId, fieldName, fileName, data != null ? (byte[])SinkBase.CloneObject<Array>(data, 261, '\u0108') : null));
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }

        public void SetBodyPartData(int typeId, byte[] name, string fileName, string mimeType)
        {
            try {
                this.connection.SetBodyContent(new CertificateRecord(typeId, name != null ? (byte[])SinkBase.CloneObject<Array>(name, 553, '\u0224') : null, fileName, mimeType));
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }

        public void SetBodyPartDataAll(int typeId, byte[] name, string mimeType, byte[] data)
        {
            try {
                this.connection.SetBodyContent(new CertificateRecord(typeId, name != null ? (byte[])SinkBase.CloneObject<Array>(name, 331, '\u0146') : null, mimeType, data != null ? (byte[])SinkBase.CloneObject<Array>(data, 871, '\u036A') : null));
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }

        public string GetClientCertificateStoreName()
        {
            return this.connection.GetClientCertificate().GetValidFromText();
        }

        public byte[] GetClientCertificateData()
        {
            return this.connection.GetClientCertificate().GetExportData();
        }

        public void SetClientCertificateData(byte[] value)
        {
            try {
                this.connection.GetClientCertificate().LoadFromData(value != null ? (byte[])SinkBase.CloneObject<Array>(value, 446, '\u01B3') : null);
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }

        public void SetClientCertificateDataRange(byte[] value, int offset, int length)
        {
            try {
                this.connection.GetClientCertificate().LoadFromData(EncodingHelper.SliceBytes(value, offset, length));
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }

        public void SetClientCertificateDataFromString(string value)
        {
            try {
                this.connection.GetClientCertificate().LoadFromData(EncodingHelper.EncodeDefault(value));
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }

        public string GetClientCertificateFile()
        {
            return this.connection.GetClientCertificate().GetValidToText();
        }

        public string GetClientCertificateAlias()
        {
            return this.connection.GetClientCertificate().GetEnhancedKeyUsage();
        }

        public void SetClientCertificateAlias(string value)
        {
            try {
                this.connection.GetClientCertificate().SetEnhancedKeyUsage(value);
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }

        public string GetClientCertificateStorePath()
        {
            return this.connection.GetClientCertificate().GetSshPublicKey();
        }

        public string GetClientCertificatePassword()
        {
            return this.connection.GetClientCertificate().GetSerialNumber();
        }

        public string GetClientCertificateSubject()
        {
            return this.connection.GetClientCertificate().GetTextData();
        }

        public bool IsClientCertificateLoaded()
        {
            return this.connection.GetClientCertificate().HasPrivateKey();
        }

        public string GetClientCertificateIssuer()
        {
            return this.connection.GetClientCertificate().GetKeyContainer();
        }

        public string GetClientCertificateThumbprint()
        {
            return this.connection.GetClientCertificate().GetCharData();
        }

        public string GetClientCertificateKeyName()
        {
            return this.connection.GetClientCertificate().GetKeyAlgorithmName();
        }

        public void SetClientCertificateKeyName(string value)
        {
            try {
                this.connection.GetClientCertificate().SetKeyAlgorithm(value);
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }

        public int GetClientCertificateFormat()
        {
            return this.connection.GetClientCertificate().GetVersion();
        }

        public string GetClientCertificatePrivateKeyPath()
        {
            return this.connection.GetClientCertificate().GetFriendlyName();
        }

        public string GetClientCertificateFormatName()
        {
            return this.connection.GetClientCertificate().GetSubjectSummary();
        }

        public byte[] GetClientCertificateBytes()
        {
            return this.connection.GetClientCertificate().GetStoreBytes();
        }

        public void SetClientCertificateBytes(byte[] value)
        {
            try {
                this.connection.GetClientCertificate().SetStoreData(value != null ? (byte[])SinkBase.CloneObject<Array>(value, 816, '\u033D') : null);
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }

        public void SetClientCertificateBytesRange(byte[] value, int offset, int length)
        {
            try {
                this.connection.GetClientCertificate().SetStoreData(EncodingHelper.SliceBytes(value, offset, length));
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }

        public void SetClientCertificateBytesFromString(string value)
        {
            try {
                this.connection.GetClientCertificate().SetStoreData(EncodingHelper.EncodeDefault(value));
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }

        public string GetClientCertificateSecret()
        {
            return this.connection.GetClientCertificate().GetDotNetLabelText();
        }

        public void SetClientCertificateSecret(string value)
        {
            try {
                this.connection.GetClientCertificate().SetStorePath(value);
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }

        public int GetClientCertificateStoreType()
        {
            return this.connection.GetClientCertificate().GetStoreType();
        }

        public string GetClientCertificateStoreTypeName()
        {
            try {
                int value = this.GetClientCertificateStoreType();
                switch (value) {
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
                        throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", value, "' is invalid.", 455, 423));
                }
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }

        public void SetClientCertificateStoreType(int value)
        {
            try {
                this.connection.GetClientCertificate().SetStoreType(value);
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }

        public void SetClientCertificateStoreTypeName(string value)
        {
            try {
                if (value == null) {
                    throw new ConnectionException("The Enum string value can't be null.");
                }
                string trimmed = EnumParser.TrimText<string>(value, 257, 264);
                if (trimmed != null) {
                    if (LookupTables.LookupTable313 == null) {
                        Dictionary<string, int> table = new Dictionary<string, int>(18);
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
                        LookupTables.LookupTable313 = table;
                    }
                    int index;
                    if (LookupTables.LookupTable313.TryGetValue(trimmed, out index)) {
                        this.SetClientCertificateStoreType(index);
                        return;
                    }
                }
                throw new ConnectionException(TransferPump.ReplaceText<string, string, string>("The Enum string value '", value, "' is invalid.", '\u008B', '\u0080'));
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }

        public string GetClientCertificateOwner()
        {
            return this.connection.GetClientCertificate().GetSubjectName();
        }

        public void SetClientCertificateOwner(string value)
        {
            try {
                this.connection.GetClientCertificate().LoadBySubject(value);
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }

        public string GetClientCertificateDescription()
        {
            return this.connection.GetClientCertificate().GetSubjectAltNameText();
        }

        public string GetClientCertificateIdentifier()
        {
            return this.connection.GetClientCertificate().GetThumbprintText();
        }

        public string GetClientCertificateHash()
        {
            return this.connection.GetClientCertificate().GetIssuerText();
        }

        public string GetClientCertificateSerial()
        {
            return this.connection.GetClientCertificate().GetKeyUsageText();
        }

        public void SetClientCertificateSerial(string value)
        {
            try {
                this.connection.GetClientCertificate().SetKeyUsageText(value);
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }

        public int GetClientCertificateUsage()
        {
            return this.connection.GetClientCertificate().GetKeyUsageFlags();
        }

        public void SetClientCertificateUsage(int value)
        {
            try {
                this.connection.GetClientCertificate().SetKeyUsageFlags(value);
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }

        public string GetClientCertificateAuthority()
        {
            return this.connection.GetClientCertificate().GetPrivateKeyName();
        }

        public void ClearClientCertificateBody()
        {
            try {
                this.connection.SetClientCertificateBody(new CertificateRecord());
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }

        public void SetClientCertificateBodyText(string value)
        {
            try {
                this.connection.SetClientCertificateBody(new CertificateRecord(value));
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }

        public void SetClientCertificateBodyBytes(byte[] value)
        {
            try {
                this.connection.SetClientCertificateBody(new CertificateRecord(value != null ? (byte[])SinkBase.CloneObject<Array>(value, 648, '\u0285') : null));
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }

        public void SetClientCertificateBodyPart(int typeId, string fieldName, string fileName, string mimeType)
        {
            try {
                this.connection.SetClientCertificateBody(new CertificateRecord(typeId, fieldName, fileName, mimeType));
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }

        public void SetClientCertificateBodyPartWithBytes(int typeId, string fieldName, string fileName, byte[] data)
        {
            try {
                this.connection.SetClientCertificateBody(new CertificateRecord(typeId, fieldName, fileName, data != null ? (byte[])SinkBase.CloneObject<Array>(data, 129, '\u008C') : null));
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }

        public void SetClientCertificateBodyPartData(int typeId, byte[] name, string fileName, string mimeType)
        {
            try {
                this.connection.SetClientCertificateBody(new CertificateRecord(typeId, name != null ? (byte[])SinkBase.CloneObject<Array>(name, 30, '\u0013') : null, fileName, mimeType));
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }

        public void SetClientCertificateBodyPartDataAll(int typeId, byte[] name, string mimeType, byte[] data)
        {
            try {
                this.connection.SetClientCertificateBody(new CertificateRecord(typeId, name != null ? (byte[])SinkBase.CloneObject<Array>(name, 1018, '\u03F7') : null, mimeType, data != null ? (byte[])SinkBase.CloneObject<Array>(data, 943, '\u03A2') : null));
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }

        public string GetServerCertificateStoreName()
        {
            return this.connection.GetServerCertificate().GetValidFromText();
        }

        public byte[] GetServerCertificateData()
        {
            return this.connection.GetServerCertificate().GetExportData();
        }

        public void SetServerCertificateData(byte[] value)
        {
            try {
                this.connection.GetServerCertificate().LoadFromData(value != null ? (byte[])SinkBase.CloneObject<Array>(value, 242, '\u00FF') : null);
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }

        public void SetServerCertificateDataRange(byte[] value, int offset, int length)
        {
            try {
                this.connection.GetServerCertificate().LoadFromData(EncodingHelper.SliceBytes(value, offset, length));
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }

        public void SetServerCertificateDataFromString(string value)
        {
            try {
                this.connection.GetServerCertificate().LoadFromData(EncodingHelper.EncodeDefault(value));
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }

        public string GetServerCertificateFile()
        {
            return this.connection.GetServerCertificate().GetValidToText();
        }

        public string GetServerCertificateAlias()
        {
            return this.connection.GetServerCertificate().GetEnhancedKeyUsage();
        }

        public void SetServerCertificateAlias(string value)
        {
            try {
                this.connection.GetServerCertificate().SetEnhancedKeyUsage(value);
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }

        public string GetServerCertificateStorePath()
        {
            return this.connection.GetServerCertificate().GetSshPublicKey();
        }

        public string GetServerCertificatePassword()
        {
            return this.connection.GetServerCertificate().GetSerialNumber();
        }

        public string GetServerCertificateSubject()
        {
            return this.connection.GetServerCertificate().GetTextData();
        }

        public bool IsServerCertificateLoaded()
        {
            return this.connection.GetServerCertificate().HasPrivateKey();
        }

        public string GetServerCertificateIssuer()
        {
            return this.connection.GetServerCertificate().GetKeyContainer();
        }

        public string GetServerCertificateThumbprint()
        {
            return this.connection.GetServerCertificate().GetCharData();
        }

        public string GetServerCertificateKeyName()
        {
            return this.connection.GetServerCertificate().GetKeyAlgorithmName();
        }

        public void SetServerCertificateKeyName(string value)
        {
            try {
                this.connection.GetServerCertificate().SetKeyAlgorithm(value);
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }

        public int GetServerCertificateFormat()
        {
            return this.connection.GetServerCertificate().GetVersion();
        }

        public string GetServerCertificatePrivateKeyPath()
        {
            return this.connection.GetServerCertificate().GetFriendlyName();
        }

        public string GetServerCertificateFormatName()
        {
            return this.connection.GetServerCertificate().GetSubjectSummary();
        }

        public byte[] GetServerCertificateBytes()
        {
            return this.connection.GetServerCertificate().GetStoreBytes();
        }

        public void SetServerCertificateBytes(byte[] value)
        {
            try {
                this.connection.GetServerCertificate().SetStoreData(value != null ? (byte[])SinkBase.CloneObject<Array>(value, 191, '\u00B2') : null);
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }

        public void SetServerCertificateBytesRange(byte[] value, int offset, int length)
        {
            try {
                this.connection.GetServerCertificate().SetStoreData(EncodingHelper.SliceBytes(value, offset, length));
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }

        public void SetServerCertificateBytesFromString(string value)
        {
            try {
                this.connection.GetServerCertificate().SetStoreData(EncodingHelper.EncodeDefault(value));
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }

        public string GetServerCertificateSecret()
        {
            return this.connection.GetServerCertificate().GetDotNetLabelText();
        }

        public void SetServerCertificateSecret(string value)
        {
            try {
                this.connection.GetServerCertificate().SetStorePath(value);
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }

        public int GetServerCertificateStoreType()
        {
            return this.connection.GetServerCertificate().GetStoreType();
        }

        public string GetServerCertificateStoreTypeName()
        {
            try {
                int value = this.GetServerCertificateStoreType();
                switch (value) {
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
                        throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", value, "' is invalid.", 44, 76));
                }
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }

        public void SetServerCertificateStoreType(int value)
        {
            try {
                this.connection.GetServerCertificate().SetStoreType(value);
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }

        public void SetServerCertificateStoreTypeName(string value)
        {
            try {
                if (value == null) {
                    throw new ConnectionException("The Enum string value can't be null.");
                }
                string trimmed = EnumParser.TrimText<string>(value, 507, 498);
                if (trimmed != null) {
                    if (LookupTables.LookupTable314 == null) {
                        Dictionary<string, int> table = new Dictionary<string, int>(18);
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
                        LookupTables.LookupTable314 = table;
                    }
                    int index;
                    if (LookupTables.LookupTable314.TryGetValue(trimmed, out index)) {
                        this.SetServerCertificateStoreType(index);
                        return;
                    }
                }
                throw new ConnectionException(TransferPump.ReplaceText<string, string, string>("The Enum string value '", value, "' is invalid.", '\u01BA', '\u01B1'));
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }

        public string GetServerCertificateOwner()
        {
            return this.connection.GetServerCertificate().GetSubjectName();
        }

        public void SetServerCertificateOwner(string value)
        {
            try {
                this.connection.GetServerCertificate().LoadBySubject(value);
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }

        public string GetServerCertificateDescription()
        {
            return this.connection.GetServerCertificate().GetSubjectAltNameText();
        }

        public string GetServerCertificateIdentifier()
        {
            return this.connection.GetServerCertificate().GetThumbprintText();
        }

        public string GetServerCertificateHash()
        {
            return this.connection.GetServerCertificate().GetIssuerText();
        }

        public string GetServerCertificateSerial()
        {
            return this.connection.GetServerCertificate().GetKeyUsageText();
        }

        public void SetServerCertificateSerial(string value)
        {
            try {
                this.connection.GetServerCertificate().SetKeyUsageText(value);
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }

        public int GetServerCertificateUsage()
        {
            return this.connection.GetServerCertificate().GetKeyUsageFlags();
        }

        public void SetServerCertificateUsage(int value)
        {
            try {
                this.connection.GetServerCertificate().SetKeyUsageFlags(value);
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }

        public string GetServerCertificateAuthority()
        {
            return this.connection.GetServerCertificate().GetPrivateKeyName();
        }

        public string GetSigningCertificateStoreName()
        {
            return this.connection.GetSigningCertificate().GetValidFromText();
        }

        public byte[] GetSigningCertificateData()
        {
            return this.connection.GetSigningCertificate().GetExportData();
        }

        public void SetSigningCertificateData(byte[] value)
        {
            try {
                this.connection.GetSigningCertificate().LoadFromData(value != null ? (byte[])SinkBase.CloneObject<Array>(value, 901, '\u0388') : null);
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }

        public void SetSigningCertificateDataRange(byte[] value, int offset, int length)
        {
            try {
                this.connection.GetSigningCertificate().LoadFromData(EncodingHelper.SliceBytes(value, offset, length));
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }

        public void SetSigningCertificateDataFromString(string value)
        {
            try {
                this.connection.GetSigningCertificate().LoadFromData(EncodingHelper.EncodeDefault(value));
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }

        public string GetSigningCertificateFile()
        {
            return this.connection.GetSigningCertificate().GetValidToText();
        }

        public string GetSigningCertificateAlias()
        {
            return this.connection.GetSigningCertificate().GetEnhancedKeyUsage();
        }

        public void SetSigningCertificateAlias(string value)
        {
            try {
                this.connection.GetSigningCertificate().SetEnhancedKeyUsage(value);
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }

        public string GetSigningCertificateStorePath()
        {
            return this.connection.GetSigningCertificate().GetSshPublicKey();
        }

        public string GetSigningCertificatePassword()
        {
            return this.connection.GetSigningCertificate().GetSerialNumber();
        }

        public string GetSigningCertificateSubject()
        {
            return this.connection.GetSigningCertificate().GetTextData();
        }

        public bool IsSigningCertificateLoaded()
        {
            return this.connection.GetSigningCertificate().HasPrivateKey();
        }

        public string GetSigningCertificateIssuer()
        {
            return this.connection.GetSigningCertificate().GetKeyContainer();
        }

        public string GetSigningCertificateThumbprint()
        {
            return this.connection.GetSigningCertificate().GetCharData();
        }

        public string GetSigningCertificateKeyName()
        {
            return this.connection.GetSigningCertificate().GetKeyAlgorithmName();
        }

        public void SetSigningCertificateKeyName(string value)
        {
            try {
                this.connection.GetSigningCertificate().SetKeyAlgorithm(value);
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }

        public int GetSigningCertificateFormat()
        {
            return this.connection.GetSigningCertificate().GetVersion();
        }

        public string GetSigningCertificatePrivateKeyPath()
        {
            return this.connection.GetSigningCertificate().GetFriendlyName();
        }

        public string GetSigningCertificateFormatName()
        {
            return this.connection.GetSigningCertificate().GetSubjectSummary();
        }

        public byte[] GetSigningCertificateBytes()
        {
            return this.connection.GetSigningCertificate().GetStoreBytes();
        }

        public void SetSigningCertificateBytes(byte[] value)
        {
            try {
                this.connection.GetSigningCertificate().SetStoreData(value != null ? (byte[])SinkBase.CloneObject<Array>(value, 671, '\u0292') : null);
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }

        public void SetSigningCertificateBytesRange(byte[] value, int offset, int length)
        {
            try {
                this.connection.GetSigningCertificate().SetStoreData(EncodingHelper.SliceBytes(value, offset, length));
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }

        public void SetSigningCertificateBytesFromString(string value)
        {
            try {
                this.connection.GetSigningCertificate().SetStoreData(EncodingHelper.EncodeDefault(value));
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }

        public string GetSigningCertificateSecret()
        {
            return this.connection.GetSigningCertificate().GetDotNetLabelText();
        }

        public void SetSigningCertificateSecret(string value)
        {
            try {
                this.connection.GetSigningCertificate().SetStorePath(value);
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }

        public int GetSigningCertificateStoreType()
        {
            return this.connection.GetSigningCertificate().GetStoreType();
        }

        public string GetSigningCertificateStoreTypeName()
        {
            try {
                int value = this.GetSigningCertificateStoreType();
                switch (value) {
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
                        throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>("The Enum value '", value, "' is invalid.", 709, 677));
                }
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }

        public void SetSigningCertificateStoreType(int value)
        {
            try {
                this.connection.GetSigningCertificate().SetStoreType(value);
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }

        public void SetSigningCertificateStoreTypeName(string value)
        {
            try {
                if (value == null) {
                    throw new ConnectionException("The Enum string value can't be null.");
                }
                string trimmed = EnumParser.TrimText<string>(value, 587, 578);
                if (trimmed != null) {
                    if (LookupTables.LookupTable315 == null) {
                        Dictionary<string, int> table = new Dictionary<string, int>(18);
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
                        LookupTables.LookupTable315 = table;
                    }
                    int index;
                    if (LookupTables.LookupTable315.TryGetValue(trimmed, out index)) {
                        this.SetSigningCertificateStoreType(index);
                        return;
                    }
                }
                throw new ConnectionException(TransferPump.ReplaceText<string, string, string>("The Enum string value '", value, "' is invalid.", '\u033E', '\u0335'));
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }

        public string GetSigningCertificateOwner()
        {
            return this.connection.GetSigningCertificate().GetSubjectName();
        }

        public void SetSigningCertificateOwner(string value)
        {
            try {
                this.connection.GetSigningCertificate().LoadBySubject(value);
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }

        public string GetSigningCertificateDescription()
        {
            return this.connection.GetSigningCertificate().GetSubjectAltNameText();
        }

        public string GetSigningCertificateIdentifier()
        {
            return this.connection.GetSigningCertificate().GetThumbprintText();
        }

        public string GetSigningCertificateHash()
        {
            return this.connection.GetSigningCertificate().GetIssuerText();
        }

        public string GetSigningCertificateSerial()
        {
            return this.connection.GetSigningCertificate().GetKeyUsageText();
        }

        public void SetSigningCertificateSerial(string value)
        {
            try {
                this.connection.GetSigningCertificate().SetKeyUsageText(value);
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }

        public int GetSigningCertificateUsage()
        {
            return this.connection.GetSigningCertificate().GetKeyUsageFlags();
        }

        public void SetSigningCertificateUsage(int value)
        {
            try {
                this.connection.GetSigningCertificate().SetKeyUsageFlags(value);
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }

        public string GetSigningCertificateAuthority()
        {
            return this.connection.GetSigningCertificate().GetPrivateKeyName();
        }

        public string GetTimeoutSetting()
        {
            return this.connection.GetTimeoutSetting();
        }

        public int GetRetryCount()
        {
            return this.connection.GetRetryCount();
        }

        public void SetTimeoutSetting(int value)
        {
            try {
                this.connection.SetTimeout(value);
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }

        public byte[] GetResponseData()
        {
            return this.connection.GetResponseData();
        }

        public long GetMaxResponseSize()
        {
            return this.connection.GetMaxResponseSize();
        }

        public void SetMaxResponseSize(long value)
        {
            try {
                this.connection.SetMaxResponseSize(value);
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }

        public string GetResponseEncoding()
        {
            return this.connection.GetResponseEncoding();
        }

        public string GetResponseHeaders()
        {
            return this.connection.GetResponseHeaders();
        }

        public void SetResponseEncoding(string value)
        {
            try {
                this.connection.SetResponseEncoding(value);
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }

        public string GetResponseContentType()
        {
            return this.connection.GetResponseContentType();
        }

        public void SetResponseContentType(string value)
        {
            try {
                this.connection.SetResponseContentType(value);
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }

        public void SetRequestPair(string name, string value)
        {
            try {
                this.connection.SetRequestPair(name, value);
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }

        public void SetRequestValue(string name, string value)
        {
            try {
                this.connection.SetRequestValue(name, value);
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }

        public string GetRequestOption(string name)
        {
            try {
                return this.connection.GetRequestOption(name);
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }

        public void ExecuteRequest()
        {
            try {
                this.connection.ExecuteRequest();
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }

        public void ExecuteRequestAsync()
        {
            try {
                this.connection.ExecuteRequestAsync();
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }

        public void ResetRequest()
        {
            try {
                this.connection.ResetRequest();
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }

        public void CancelRequest()
        {
            try {
                this.connection.CancelRequest();
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }

        public void SetRequestTarget(string target)
        {
            try {
                this.connection.SetRequestTarget(target);
            }
            catch (ConnectionException e) {
                throw new MelmeTroException(e);
            }
        }

        public virtual void NotifyStatusChanged(int code, string text)
        {
            if (this.listenerHolder.Cipher != null) {
                this.listenerHolder.Cipher.OnStatusMessage(code, text);
            }
        }

        public virtual void NotifyRequestAdded(string name, int code, string text)
        {
            if (this.listenerHolder.Cipher != null) {
                this.listenerHolder.Cipher.OnNamedValue(name, code, text);
            }
        }

        public virtual void NotifyErrorReported(int code, string text)
        {
            if (this.listenerHolder.Cipher != null) {
                this.listenerHolder.Cipher.OnCodeMessage(code, text);
            }
        }

        public virtual void NotifyCancelled(int code)
        {
            if (this.listenerHolder.Cipher != null) {
                this.listenerHolder.Cipher.OnCodeReceived(code);
            }
        }

        public virtual void NotifyWarning(int level, string message)
        {
            if (this.listenerHolder.Cipher != null) {
                this.listenerHolder.Cipher.OnProgressMessage(level, message);
            }
        }

        public virtual void NotifyProgressText(string first, string second)
        {
            if (this.listenerHolder.Cipher != null) {
                this.listenerHolder.Cipher.OnPairReceived(first, second);
            }
        }

        public virtual void NotifyFlagsChanged(string name, bool[] accept)
        {
            if (this.listenerHolder.Cipher != null) {
                this.listenerHolder.Cipher.OnFlagsReceived(name, accept);
            }
        }

        public virtual void NotifyRecordUpdated(string value, string name, string contentType, string disposition, string fileName, bool isBinary)
        {
            if (this.listenerHolder.Cipher != null) {
                this.listenerHolder.Cipher.OnRecordReceived(value, name, contentType, disposition, fileName, isBinary);
            }
        }

        public virtual void OnPayloadChanged(byte[] value, string name, string contentType, string disposition, bool[] accept)
        {
            if (this.listenerHolder.Cipher != null) {
                this.listenerHolder.Cipher.OnBlockReceived(value, name, contentType, disposition, accept);
            }
        }

        public virtual void OnTargetChanged(string text)
        {
            if (this.listenerHolder.Cipher != null) {
                this.listenerHolder.Cipher.OnTextReceived(text);
            }
        }

        public virtual void NotifyClosed(int count)
        {
            if (this.listenerHolder.Cipher != null) {
                this.listenerHolder.Cipher.OnCountReceived(count);
            }
        }

        public virtual void NotifyMessageReceived(string name, int code, string text)
        {
            if (this.listenerHolder.Cipher != null) {
                this.listenerHolder.Cipher.OnNamedCountReceived(name, code, text);
            }
        }

        public virtual void NotifyDataReceived(int statusCode, long contentLength, int kind, byte[] body)
        {
            if (this.listenerHolder.Cipher != null) {
                this.listenerHolder.Cipher.OnChunkReceived(statusCode, contentLength, kind, body);
            }
        }

        internal static int PerformSocketControl<T0>(T0 socket, int ioControlCode, byte[] inBuffer, byte[] outBuffer, char first, char second) where T0 : System.Net.Sockets.Socket
        {
            return socket.IOControl(ioControlCode, inBuffer, outBuffer);
        }

        [StructLayout(LayoutKind.Auto)]
        internal struct PendingValue
        {
            internal string Value;
        }

        void IClientSession.J(byte[] certificate, string subject, string issuer, string status, bool[] accept)
        {
            OnPayloadChanged(certificate, subject, issuer, status, accept);
        }

        void IClientSession.uN(string message)
        {
            OnTargetChanged(message);
        }
    }
}

#pragma warning restore 1591
