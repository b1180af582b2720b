namespace QuadeRix
{
    #region Using directives.
    using MelmeTro;
    using System;
    #endregion

    #region Connection
    internal class ConnectionFacade : ComponentBase, IFieldWriter3, IClientSession, System.IDisposable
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

        public const int FormatText = 0;
        public const int FormatXml = 1;
        public const int FormatFullXml = 2;

        #region Instance fields

        TraceWriterBase session;
        Attribute.TargetHolder listenerHolder;

        #endregion

        //---------------------------------------------------------------------
        public ConnectionFacade()
            : this(null)
        {
        }

        //---------------------------------------------------------------------
        public ConnectionFacade(ISessionErrorSink listener) : base()
        {
            listenerHolder = new Attribute.TargetHolder();
            session = null;
            listenerHolder.Target = null;
            listenerHolder.Target = listener;
            try
            {
                session = new TraceWriterBase(this, this);
                session.SetUserName("");
                session.y("");
                session.SetToken("");
                session.SetAuthSchemeCode(0);
                session.SetRedirectCode(0);
                ((TransferConnection)session).SetTargetFilePath("");
                session.q("");
                session.E("");
                session.SetRequestBody("");
                session.SetStorePath(@"http://schemas.xmlsoap.org/soap/encoding/");
                session.SetTimeout(60);
                session.SetTlsCacheSize(0);
                session.SetTlsCipher("");
                session.SetTlsCipherText("");
                session.SetSessionId("");
            }
            catch (ConnectionException)
            {
            }
        }

        //---------------------------------------------------------------------

        public void Dispose()
        {
            bool isDisposed = session == null;
            if (!isDisposed)
            {
                session.Dispose();
                session = null;
            }
        }

        #region Property accessors

        //---------------------------------------------------------------------
        public void SetCallbackHandler(ISessionErrorSink value)
        {
            listenerHolder.Target = value;
        }

        //---------------------------------------------------------------------
        public string GetUserName()
        {
            string userName = session.GetUserName();
            return userName;
        }
        //---------------------------------------------------------------------
        public void SetUserName(string value)
        {
            try
            {
                session.SetUserName(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        //---------------------------------------------------------------------
        public string GetPassword()
        {
            string password = session.L();
            return password;
        }
        //---------------------------------------------------------------------
        public void SetPassword(string value)
        {
            try
            {
                session.y(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        //---------------------------------------------------------------------
        public string GetToken()
        {
            string token = session.GetToken();
            return token;
        }
        //---------------------------------------------------------------------
        public void SetToken(string value)
        {
            try
            {
                session.SetToken(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        //---------------------------------------------------------------------
        public int GetAuthSchemeCode()
        {
            int schemeCode = session.GetAuthSchemeCode();
            return schemeCode;
        }
        //---------------------------------------------------------------------
        public string GetAuthSchemeName()
        {
            int schemeCode;
            string schemeName;
            try
            {
                schemeCode = GetAuthSchemeCode();
                switch (schemeCode)
                {
                case AuthBasic:
                    schemeName = "BASIC";
                    break;
                case AuthDigest:
                    schemeName = "DIGEST";
                    break;
                case AuthProprietary:
                    schemeName = "PROPRIETARY";
                    break;
                case AuthNone:
                    schemeName = "NONE";
                    break;
                case AuthNtlm:
                    schemeName = "NTLM";
                    break;
                case AuthNegotiate:
                    schemeName = "NEGOTIATE";
                    break;
                case AuthOAuth:
                    schemeName = "OAUTH";
                    break;
                default:
                    throw new ConnectionException("The Enum value '"
                        + schemeCode + "' is invalid.");
                }
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
            return schemeName;
        }
        //---------------------------------------------------------------------
        public void SetAuthSchemeCode(int value)
        {
            try
            {
                session.SetAuthSchemeCode(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }
        //---------------------------------------------------------------------
        public void SetAuthSchemeName(string value)
        {
            try
            {
                if (value == null)
                {
                    throw new ConnectionException("The Enum string value can't be null.");
                }
                string text = EnumParser.TrimText<string>(value, 161, 168);
                if (text != null)
                {
                    if (LookupTables.LookupTable298 == null)
                    {
                        System.Collections.Generic.Dictionary<string,
                            int> schemeCodes =
                            new System.Collections.Generic.Dictionary<string,
                            int>(7);
                        schemeCodes.Add(
                            @"BASIC", 0);
                        schemeCodes.Add(
                            "DIGEST", 1);
                        schemeCodes.Add(
                            "PROPRIETARY", 2);
                        schemeCodes.Add(
                            "NONE", 3);
                        schemeCodes.Add("NTLM",
                            4);
                        schemeCodes.Add(
                            "NEGOTIATE", 5);
                        schemeCodes.Add(@"OAUTH",
                            6);
                        LookupTables.LookupTable298 = schemeCodes;
                    }
                    int schemeCode;
                    if (LookupTables.LookupTable298.TryGetValue(text, out schemeCode))
                    {
                        switch (schemeCode)
                        {
                        case 0:
                            SetAuthSchemeCode(0);
                            break;
                        case 1:
                            SetAuthSchemeCode(1);
                            break;
                        case 2:
                            SetAuthSchemeCode(2);
                            break;
                        case 3:
                            SetAuthSchemeCode(3);
                            break;
                        case 4:
                            SetAuthSchemeCode(4);
                            break;
                        case 5:
                            SetAuthSchemeCode(5);
                            break;
                        case 6:
                            SetAuthSchemeCode(6);
                            break;
                        }
                        return;
                    }
                }
                throw new ConnectionException("The Enum string value '" + value
                    + "' is invalid.");
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }
        //---------------------------------------------------------------------
        public bool IsAuthRequired()
        {
            bool authRequired = session.IsAuthRequired();
            return authRequired;
        }
        //---------------------------------------------------------------------
        public void SetAuthRequired(bool value)
        {
            try
            {
                session.SetAuthRequired(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        //---------------------------------------------------------------------
        public string GetDomain()
        {
            string domain = session.GetDomain();
            return domain;
        }
        //---------------------------------------------------------------------
        public void SetDomain(string value)
        {
            try
            {
                session.SetDomain(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        //---------------------------------------------------------------------
        public void RemoveParameterAt(int value)
        {
            BusException.RemoveItemAt<System.Collections.ArrayList>(session.GetParameterList(), value, 'ƺ', 'Ǽ');
        }

        //---------------------------------------------------------------------
        public void ClearParameters()
        {
            ListClearer.ClearList<System.Collections.ArrayList>(session.GetParameterList(), 'E', '\u0016');
        }

        //---------------------------------------------------------------------
        public void AddEmptyParameter()
        {
            SessionHandler.AddToList<System.Collections.ArrayList, object>(session.GetParameterList(), new Cookie(), 659, 758);
        }

        //---------------------------------------------------------------------
        public void AddParameter(string name, string value)
        {
            SessionHandler.AddToList<System.Collections.ArrayList, object>(session.GetParameterList(),
                new Cookie(name, value), 267, 366);
        }

        //---------------------------------------------------------------------
        public int GetParameterCount()
        {
            int count = Pop3Connection.CountItems<System.Collections.ArrayList>(session.GetParameterList(), 650, 'ˆ');
            return count;
        }
        //---------------------------------------------------------------------
        public string GetParameterName(int index)
        {
            string parameterName = ((Cookie)ListItemGetter.GetItem<System.Collections.ArrayList>(session.GetParameterList(), index, 'ɝ',
                620)).GetDomain();
            return parameterName;
        }
        //---------------------------------------------------------------------
        public string GetParameterValue(int index)
        {
            string parameterValue = ((Cookie)ListItemGetter.GetItem<System.Collections.ArrayList>(session.GetParameterList(), index, 'Ȉ',
                569)).GetExpires();
            return parameterValue;
        }
        //---------------------------------------------------------------------
        public string GetParameterText(int index)
        {
            string parameterText = ((Cookie)ListItemGetter.GetItem<System.Collections.ArrayList>(session.GetParameterList(), index, 'ς',
                1011)).GetName();
            return parameterText;
        }
        //---------------------------------------------------------------------
        public void SetParameterValue(int index, string value)
        {
            try
            {
                ((Cookie)ListItemGetter.GetItem<System.Collections.ArrayList>(session.GetParameterList(), index, 'ɞ', 623)).SetName(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }
        //---------------------------------------------------------------------
        public string GetParameterFormat(int index)
        {
            string parameterFormat = ((Cookie)ListItemGetter.GetItem<System.Collections.ArrayList>(session.GetParameterList(), index, '\u0019',
                40)).GetFrameworkLabel();
            return parameterFormat;
        }
        //---------------------------------------------------------------------
        public bool IsParameterEncoded(int index)
        {
            bool encoded = ((Cookie)ListItemGetter.GetItem<System.Collections.ArrayList>(session.GetParameterList(), index, '-',
                28)).GetSecure();
            return encoded;
        }
        //---------------------------------------------------------------------
        public string GetParameterNote(int index)
        {
            string parameterNote = ((Cookie)ListItemGetter.GetItem<System.Collections.ArrayList>(session.GetParameterList(), index, 'Κ',
                939)).GetValue();
            return parameterNote;
        }
        //---------------------------------------------------------------------
        public void SetParameterNote(int index, string value)
        {
            try
            {
                ((Cookie)ListItemGetter.GetItem<System.Collections.ArrayList>(session.GetParameterList(), index, '\u008A', 187)).SetValue(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        //---------------------------------------------------------------------
        public string GetServerName()
        {
            string serverName = session.GetServerName();
            return serverName;
        }
        //---------------------------------------------------------------------
        public string GetClientCertPath()
        {
            string clientCertPath = session.GetClientCertPath();
            return clientCertPath;
        }
        //---------------------------------------------------------------------
        public string GetSslCertName()
        {
            string sslCertName = session.GetSslCertName();
            return sslCertName;
        }

        //---------------------------------------------------------------------
        public void ResetSession()
        {
            try
            {
                session.SetFirewall(new FirewallSettings());
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }
        //---------------------------------------------------------------------
        public bool IsProxyEnabled()
        {
            bool proxyEnabled = session.GetFirewall().GetFrameworkLabel();
            return proxyEnabled;
        }
        //---------------------------------------------------------------------
        public void SetProxyEnabled(bool value)
        {
            try
            {
                session.GetFirewall().SetAutoDetect(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }
        //---------------------------------------------------------------------
        public int GetProxyTypeCode()
        {
            int proxyTypeCode = session.GetFirewall().GetFirewallType();
            return proxyTypeCode;
        }
        //---------------------------------------------------------------------
        public string GetProxyTypeName()
        {
            int proxyTypeCode;
            string proxyTypeName;
            try
            {
                proxyTypeCode = GetProxyTypeCode();
                switch (proxyTypeCode)
                {
                case 0:
                    proxyTypeName = "NONE";
                    break;
                case 1:
                    proxyTypeName = "TUNNEL";
                    break;
                case 2:
                    proxyTypeName = "SOCKS4";
                    break;
                case 3:
                    proxyTypeName = "SOCKS5";
                    break;
                default:
                    throw new ConnectionException("The Enum value '"
                        + proxyTypeCode + "' is invalid.");
                }
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
            return proxyTypeName;
        }
        //---------------------------------------------------------------------
        public void SetProxyTypeCode(int value)
        {
            try
            {
                session.GetFirewall().SetFirewallType(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }
        //---------------------------------------------------------------------
        public void SetProxyTypeName(string value)
        {
            try
            {
                if (value == null)
                {
                    throw new ConnectionException("The Enum string value can't be null.");
                }
                string text = EnumParser.TrimText<string>(value, 372, 381);
                if (text != null)
                {
                    if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(text, "NONE", '˘', '˥'))
                    {
                        SetProxyTypeCode(0);
                        return;
                    }
                    if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(text, "TUNNEL", 'Ȓ', 'ȯ'))
                    {
                        SetProxyTypeCode(1);
                        return;
                    }
                    if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(text, "SOCKS4", 'ʲ', 'ʏ'))
                    {
                        SetProxyTypeCode(2);
                        return;
                    }
                    if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(text, "SOCKS5", 'Þ', 'ã'))
                    {
                        SetProxyTypeCode(3);
                        return;
                    }
                }
                throw new ConnectionException("The Enum string value '" + value + "' is invalid.");
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }
        //---------------------------------------------------------------------
        public string GetProxyServer()
        {
            string proxyServer = session.GetFirewall().GetHost();
            return proxyServer;
        }
        //---------------------------------------------------------------------
        public void SetProxyServer(string value)
        {
            try
            {
                session.GetFirewall().SetHost(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }
        //---------------------------------------------------------------------
        public string GetProxyUserName()
        {
            string proxyUserName = session.GetFirewall().GetPassword();
            return proxyUserName;
        }
        //---------------------------------------------------------------------
        public void SetProxyUserName(string value)
        {
            try
            {
                session.GetFirewall().SetPassword(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }
        //---------------------------------------------------------------------
        public int GetProxyPort()
        {
            int proxyPort = session.GetFirewall().GetPort();
            return proxyPort;
        }
        //---------------------------------------------------------------------
        public void SetProxyPort(int value)
        {
            try
            {
                session.GetFirewall().SetPort(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }
        //---------------------------------------------------------------------
        public string GetProxyPassword()
        {
            string proxyPassword = session.GetFirewall().GetUser();
            return proxyPassword;
        }
        //---------------------------------------------------------------------
        public void SetProxyPassword(string value)
        {
            try
            {
                session.GetFirewall().SetUser(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }
        //---------------------------------------------------------------------
        public int GetRedirectCode()
        {
            int redirectCode = session.GetRedirectCode();
            return redirectCode;
        }
        //---------------------------------------------------------------------
        public string GetRedirectName()
        {
            int redirectCode;
            string redirectName;
            try
            {
                redirectCode = GetRedirectCode();
                switch (redirectCode)
                {
                case RedirectNever:
                    redirectName = "NEVER";
                    break;
                case RedirectAlways:
                    redirectName = "ALWAYS";
                    break;
                case RedirectSameScheme:
                    redirectName = "SAME_SCHEME";
                    break;
                default:
                    throw new ConnectionException("The Enum value '"
                        + redirectCode + "' is invalid.");
                }
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
            return redirectName;
        }
        //---------------------------------------------------------------------
        public void SetRedirectCode(int value)
        {
            try
            {
                session.SetRedirectCode(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }
        //---------------------------------------------------------------------
        public void SetRedirectName(string value)
        {
            try
            {
                if (value == null)
                {
                    throw new ConnectionException("The Enum string value can't be null.");
                }
                string text = EnumParser.TrimText<string>(value, 198, 207);
                if (text != null)
                {
                    if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(text, "NEVER", '\u033F', '\u0302'))
                    {
                        SetRedirectCode(0);
                        return;
                    }
                    if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(text, "ALWAYS", 'ͻ', '\u0346'))
                    {
                        SetRedirectCode(1);
                        return;
                    }
                    if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(text, "SAME_SCHEME", 'Ò', 'ï'))
                    {
                        SetRedirectCode(2);
                        return;
                    }
                }
                throw new ConnectionException("The Enum string value '" + value + "' is invalid.");
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }
        //---------------------------------------------------------------------
        public bool IsSslEnabled()
        {
            bool sslEnabled = session.IsSslEnabled();
            return sslEnabled;
        }
        //---------------------------------------------------------------------
        public string GetSslCertPassword()
        {
            string sslCertPassword = session.GetSslCertPassword();
            return sslCertPassword;
        }
        //---------------------------------------------------------------------
        public void SetSslCertPassword(string value)
        {
            try
            {
                session.SetSslCertPassword(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }
        //---------------------------------------------------------------------
        public string GetSslCertSubject()
        {
            string sslCertSubject = ((TransferConnection)session).GetTargetFilePath();
            return sslCertSubject;
        }
        //---------------------------------------------------------------------
        public void SetSslCertSubject(string value)
        {
            try
            {
                ((TransferConnection)session).SetTargetFilePath(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }
        //---------------------------------------------------------------------
        public string GetSslCertStore()
        {
            string sslCertStore = session.GetSslCertStore();
            return sslCertStore;
        }
        //---------------------------------------------------------------------
        public void SetSslCertStore(string value)
        {
            try
            {
                session.SetSslCertStore(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }
        //---------------------------------------------------------------------
        public string GetSslCertFile()
        {
            string sslCertFile = session.GetSslCertFile();
            return sslCertFile;
        }
        //---------------------------------------------------------------------
        public void SetSslCertFile(string value)
        {
            try
            {
                session.q(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }
        //---------------------------------------------------------------------
        public string GetSslServerName()
        {
            string sslServerName = session.c();
            return sslServerName;
        }
        //---------------------------------------------------------------------
        public void SetSslServerName(string value)
        {
            try
            {
                session.E(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        //---------------------------------------------------------------------
        public void RemoveHeaderAt(int value)
        {
            BusException.RemoveItemAt<System.Collections.ArrayList>(session.GetHeaderList(), value, 'Æ', '\u0080');
        }

        //---------------------------------------------------------------------
        public void ClearHeaders()
        {
            ListClearer.ClearList<System.Collections.ArrayList>(session.GetHeaderList(), 'ˠ', 'ʳ');
        }

        //---------------------------------------------------------------------
        public void AddEmptyHeader()
        {
            SessionHandler.AddToList<System.Collections.ArrayList, object>(session.GetHeaderList(),
                new XmlAttribute(), 117, 16);
        }

        //---------------------------------------------------------------------
        public void AddHeader(string name, string value)
        {
            SessionHandler.AddToList<System.Collections.ArrayList, object>(session.GetHeaderList(),
                new XmlAttribute(name, value), 829, 856);
        }

        //---------------------------------------------------------------------
        public int GetHeaderCount()
        {
            int count = Pop3Connection.CountItems<System.Collections.ArrayList>(session.GetHeaderList(), 783, '\u0313');
            return count;
        }
        //---------------------------------------------------------------------
        public string GetHeaderName(int index)
        {
            string headerName = ((XmlAttribute)ListItemGetter.GetItem<System.Collections.ArrayList>(session.GetHeaderList(), index,
                'Ŕ', 357)).GetName();
            return headerName;
        }
        //---------------------------------------------------------------------
        public void SetHeaderName(int index, string value)
        {
            try
            {
                ((XmlAttribute)ListItemGetter.GetItem<System.Collections.ArrayList>(session.GetHeaderList(), index, '˸', 713)).SetName(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }
        //---------------------------------------------------------------------
        public string GetHeaderValue(int index)
        {
            string headerValue =
                ((XmlAttribute)ListItemGetter.GetItem<System.Collections.ArrayList>(session.GetHeaderList(), index,
                'ș', 552)).GetValue();
            return headerValue;
        }
        //---------------------------------------------------------------------
        public void SetHeaderValue(int index, string value)
        {
            try
            {
                ((XmlAttribute)ListItemGetter.GetItem<System.Collections.ArrayList>(session.GetHeaderList(), index, '1', 0)).SetValue(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }
        //---------------------------------------------------------------------
        public string GetCookies()
        {
            string cookies = session.GetCookies();
            return cookies;
        }
        //---------------------------------------------------------------------
        public void SetCookies(string value)
        {
            try
            {
                session.SetCookies(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        //---------------------------------------------------------------------
        public void RemoveFormFieldAt(int value)
        {
            BusException.RemoveItemAt<System.Collections.ArrayList>(session.GetFormFieldList(), value, '®', 'è');
        }

        //---------------------------------------------------------------------
        public void ClearFormFields()
        {
            ListClearer.ClearList<System.Collections.ArrayList>(session.GetFormFieldList(), 'Ĉ', 'ś');
        }

        //---------------------------------------------------------------------
        public void AddEmptyFormField()
        {
            SessionHandler.AddToList<System.Collections.ArrayList, object>(session.GetFormFieldList(),
                new SmsMessage(), 642, 743);
        }

        //---------------------------------------------------------------------
        public void AddFormField(string name, string value)
        {
            SessionHandler.AddToList<System.Collections.ArrayList, object>(session.GetFormFieldList(),
                new SmsMessage(name, value), 716, 681);
        }

        //---------------------------------------------------------------------
        public int GetFormFieldCount()
        {
            int count = Pop3Connection.CountItems<System.Collections.ArrayList>(session.GetFormFieldList(), 77, '\u0001');
            return count;
        }
        //---------------------------------------------------------------------
        public string GetFormFieldName(int index)
        {
            string fieldName = ((SmsMessage)ListItemGetter.GetItem<System.Collections.ArrayList>(session.GetFormFieldList(), index,
            'ɾ', 591)).GetOsMajorVersion();
            return fieldName;
        }
        //---------------------------------------------------------------------
        public void SetFormFieldName(int index, string value)
        {
            try
            {
                ((SmsMessage)ListItemGetter.GetItem<System.Collections.ArrayList>(session.GetFormFieldList(), index, 'Ģ', 275)).SetTag(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }
        //---------------------------------------------------------------------
        public string GetFormFieldValue(int index)
        {
            string fieldValue = ((SmsMessage)ListItemGetter.GetItem<System.Collections.ArrayList>(session.GetFormFieldList(), index,
                'ě', 298)).GetLookupText();
            return fieldValue;
        }
        //---------------------------------------------------------------------
        public void SetFormFieldValue(int index, string value)
        {
            try
            {
                ((SmsMessage)ListItemGetter.GetItem<System.Collections.ArrayList>(session.GetFormFieldList(), index, 'ƻ', 394)).SetName(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }
        //---------------------------------------------------------------------
        public string GetFormFieldType(int index)
        {
            string fieldType = ((SmsMessage)ListItemGetter.GetItem<System.Collections.ArrayList>(session.GetFormFieldList(), index,
            '\u0002', 51)).GetDotNetLabelText();
            return fieldType;
        }
        //---------------------------------------------------------------------
        public void SetFormFieldType(int index, string value)
        {
            try
            {
                ((SmsMessage)ListItemGetter.GetItem<System.Collections.ArrayList>(session.GetFormFieldList(), index, 'Ȧ', 535)).AppendText(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        //---------------------------------------------------------------------
        public int GetFileCount()
        {
            int count = Pop3Connection.CountItems<System.Collections.ArrayList>(session.GetFileList(), 60, 'p');
            return count;
        }
        //---------------------------------------------------------------------
        public string GetFileName(int index)
        {
            string fileName = ((TextAccumulator2)ListItemGetter.GetItem<System.Collections.ArrayList>(session.GetFileList(), index,
                '´', 133)).GetFrameworkLabel();
            return fileName;
        }
        //---------------------------------------------------------------------
        public void SetFileName(int index, string value)
        {
            try
            {
                ((TextAccumulator2)ListItemGetter.GetItem<System.Collections.ArrayList>(session.GetFileList(), index, '\u0309', 824)).SetText(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }
        //---------------------------------------------------------------------
        public string GetFilePath(int index)
        {
            string filePath = ((TextAccumulator2)ListItemGetter.GetItem<System.Collections.ArrayList>(session.GetFileList(), index,
                '\u0080', 177)).GetBuffer();
            return filePath;
        }
        //---------------------------------------------------------------------
        public void SetFilePath(int index, string value)
        {
            try
            {
                ((TextAccumulator2)ListItemGetter.GetItem<System.Collections.ArrayList>(session.GetFileList(), index, 'ȫ', 538)).SetBuffer(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        //---------------------------------------------------------------------
        public string GetRequestBody()
        {
            string requestBody = session.GetRequestBody();
            return requestBody;
        }
        //---------------------------------------------------------------------
        public void SetRequestBody(string value)
        {
            try
            {
                session.SetRequestBody(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }
        //---------------------------------------------------------------------
        public string GetRequestText()
        {
            string requestText = session.GetRequestText();
            return requestText;
        }
        //---------------------------------------------------------------------
        public void SetRequestText(string value)
        {
            try
            {
                session.SetRequestText(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        //---------------------------------------------------------------------
        public void ResetParts()
        {
            try
            {
                session.SetProxy(new ProxySettings2());
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        //---------------------------------------------------------------------
        public void AddPart(string host, int port)
        {
            try
            {
                session.SetProxy(new ProxySettings2(host, port));
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        //---------------------------------------------------------------------
        public void AddDetailedPart(string host, int port, string user, string password)
        {
            try
            {
                session.SetProxy(new ProxySettings2(host, port, user, password));
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        //---------------------------------------------------------------------
        public int GetAuthModeCode()
        {
            int authModeCode = session.GetProxy().GetFrameworkLabel();
            return authModeCode;
        }
        //---------------------------------------------------------------------
        public string GetAuthModeName()
        {
            int authModeCode;
            string authModeName;
            try
            {
                authModeCode = GetAuthModeCode();
                switch (authModeCode)
                {
                case AuthBasic:
                    authModeName = "BASIC";
                    break;
                case AuthDigest:
                    authModeName = "DIGEST";
                    break;
                case AuthProprietary:
                    authModeName = "PROPRIETARY";
                    break;
                case AuthNone:
                    authModeName = "NONE";
                    break;
                case AuthNtlm:
                    authModeName = "NTLM";
                    break;
                case AuthNegotiate:
                    authModeName = "NEGOTIATE";
                    break;
                default:
                    throw new ConnectionException("The Enum value '"
                        + authModeCode + "' is invalid.");
                }
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
            return authModeName;
        }
        //---------------------------------------------------------------------
        public void SetAuthModeCode(int value)
        {
            try
            {
                session.GetProxy().SetStatus(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }
        //---------------------------------------------------------------------
        public void SetAuthModeName(string value)
        {
            try
            {
                if (value == null)
                {
                    throw new ConnectionException("The Enum string value can't be null.");
                }
                string text = EnumParser.TrimText<string>(value, 739, 746);
                if (text != null)
                {
                    if (LookupTables.LookupTable299 == null)
                    {
                        System.Collections.Generic.Dictionary<string,
                            int> authModeCodes =
                            new System.Collections.Generic.Dictionary<string,
                            int>(6);
                        authModeCodes.Add(
                            "BASIC", 0);
                        authModeCodes.Add(
                            "DIGEST", 1);
                        authModeCodes.Add(
                            "PROPRIETARY", 2);
                        authModeCodes.Add(
                            "NONE", 3);
                        authModeCodes.Add(
                            "NTLM", 4);
                        authModeCodes.Add(
                            "NEGOTIATE", 5);
                        LookupTables.LookupTable299 = authModeCodes;
                    }
                    int authModeCode;
                    if (LookupTables.LookupTable299.TryGetValue(text, out authModeCode))
                    {
                        switch (authModeCode)
                        {
                        case 0:
                            SetAuthModeCode(0);
                            break;
                        case 1:
                            SetAuthModeCode(1);
                            break;
                        case 2:
                            SetAuthModeCode(2);
                            break;
                        case 3:
                            SetAuthModeCode(3);
                            break;
                        case 4:
                            SetAuthModeCode(4);
                            break;
                        case 5:
                            SetAuthModeCode(5);
                            break;
                        }
                        return;
                    }
                }
                throw new ConnectionException("The Enum string value '" + value + "' is invalid.");
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }
        //---------------------------------------------------------------------
        public bool IsAuthPreemptive()
        {
            bool preemptive = session.GetProxy().IsEnabled();
            return preemptive;
        }
        //---------------------------------------------------------------------
        public void SetAuthPreemptive(bool value)
        {
            try
            {
                session.GetProxy().SetEnabled(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }
        //---------------------------------------------------------------------
        public string GetAuthRealm()
        {
            string authRealm = session.GetProxy().GetPassword();
            return authRealm;
        }
        //---------------------------------------------------------------------
        public void SetAuthRealm(string value)
        {
            try
            {
                session.GetProxy().SetPassword(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }
        //---------------------------------------------------------------------
        public int GetAuthTimeout()
        {
            int authTimeout = session.GetProxy().GetPort();
            return authTimeout;
        }
        //---------------------------------------------------------------------
        public void SetAuthTimeout(int value)
        {
            try
            {
                session.GetProxy().SetPort(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }
        //---------------------------------------------------------------------
        public string GetAuthHeader()
        {
            string authHeader = session.GetProxy().GetServerUrl();
            return authHeader;
        }
        //---------------------------------------------------------------------
        public void SetAuthHeader(string value)
        {
            try
            {
                session.GetProxy().SetServerUrl(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }
        //---------------------------------------------------------------------
        public int GetAuthPolicyCode()
        {
            int authPolicyCode = session.GetProxy().GetMode();
            return authPolicyCode;
        }
        //---------------------------------------------------------------------
        public string GetAuthPolicyName()
        {
            int authPolicyCode;
            string authPolicyName;
            try
            {
                authPolicyCode = GetAuthPolicyCode();
                switch (authPolicyCode)
                {
                case 0:
                    authPolicyName = "AUTOMATIC";
                    break;
                case 1:
                    authPolicyName = "ALWAYS";
                    break;
                case 2:
                    authPolicyName = "NEVER";
                    break;
                case 3:
                    authPolicyName = "TUNNEL";
                    break;
                default:
                    throw new ConnectionException("The Enum value '"
                        + authPolicyCode + "' is invalid.");
                }
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
            return authPolicyName;
        }
        //---------------------------------------------------------------------
        public void SetAuthPolicyCode(int value)
        {
            try
            {
                session.GetProxy().SetMode(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }
        //---------------------------------------------------------------------
        public void SetAuthPolicyName(string value)
        {
            try
            {
                if (value == null)
                {
                    throw new ConnectionException("The Enum string value can't be null.");
                }
                string text = EnumParser.TrimText<string>(value, 14, 7);
                if (text != null)
                {
                    if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(text, "AUTOMATIC", '\u030E', '\u0333'))
                    {
                        SetAuthPolicyCode(0);
                        return;
                    }
                    if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(text, "ALWAYS", 'ˇ', '˺'))
                    {
                        SetAuthPolicyCode(1);
                        return;
                    }
                    if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(text, "NEVER", 'ò', 'Ï'))
                    {
                        SetAuthPolicyCode(2);
                        return;
                    }
                    if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(text, "TUNNEL", 'ƙ', 'Ƥ'))
                    {
                        SetAuthPolicyCode(3);
                        return;
                    }
                }
                throw new ConnectionException("The Enum string value '" + value + "' is invalid.");
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }
        //---------------------------------------------------------------------
        public string GetAuthKeyFile()
        {
            string authKeyFile = session.GetProxy().GetUserName();
            return authKeyFile;
        }
        //---------------------------------------------------------------------
        public void SetAuthKeyFile(string value)
        {
            try
            {
                session.GetProxy().SetUserName(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }
        //---------------------------------------------------------------------
        public string GetClientCertFile2()
        {
            string clientCertFile = session.GetClientCertFile();
            return clientCertFile;
        }
        //---------------------------------------------------------------------
        public void SetClientCertFile(string value)
        {
            try
            {
                session.SetClientCertFile(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        //---------------------------------------------------------------------
        public string GetTempFolder()
        {
            string tempFolder = session.GetTempFolder();
            return tempFolder;
        }
        //---------------------------------------------------------------------
        public string GetStorePath()
        {
            string storePath = session.GetStorePath();
            return storePath;
        }
        //---------------------------------------------------------------------
        public void SetStorePath(string value)
        {
            try
            {
                session.SetStorePath(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }
        //---------------------------------------------------------------------
        public string GetStoreName()
        {
            string storeName = session.GetStoreName();
            return storeName;
        }
        //---------------------------------------------------------------------
        public void SetStoreName(string value)
        {
            try
            {
                session.SetStoreName(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }
        //---------------------------------------------------------------------
        public string GetStoreLocation()
        {
            string storeLocation = session.GetStoreLocation();
            return storeLocation;
        }
        //---------------------------------------------------------------------
        public void SetStoreLocation(string value)
        {
            try
            {
                session.SetStoreLocation(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        //---------------------------------------------------------------------
        public void ResetData()
        {
            try
            {
                session.SetDataCertificate(new CertificateRecord());
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        //---------------------------------------------------------------------
        public void SetDataText(string filename)
        {
            try
            {
                session.SetDataCertificate(new CertificateRecord(filename));
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        //---------------------------------------------------------------------
        public void SetDataBytes(byte[] blobValue)
        {
            try
            {
                session.SetDataCertificate(new CertificateRecord(blobValue != null ? (byte[])SinkBase.CloneObject<System.Array>(blobValue, 139, '\u0086') : null));
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        //---------------------------------------------------------------------
        public void SetDataFields(int certType, string certFile, string certSubject,
            string certStore)
        {
            try
            {
                session.SetDataCertificate(new CertificateRecord(certType, certFile, certSubject, certStore));
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        //---------------------------------------------------------------------
        public void SetDataFieldsBytes(int certType, string certFile, string certSubject,
            byte[] certEncoded)
        {
            try
            {
                session.SetDataCertificate(new CertificateRecord(certType, certFile, certSubject,
                    certEncoded != null ? (byte[])SinkBase.CloneObject<System.Array>(certEncoded, 982, 'ϛ') : null));
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        //---------------------------------------------------------------------
        public void SetDataBytesFields(int certType, byte[] certData, string certPassword,
            string certStore)
        {
            try
            {
                session.SetDataCertificate(new CertificateRecord(certType,
                    certData != null ? (byte[])SinkBase.CloneObject<System.Array>(certData, 487, 'Ǫ') : null, certPassword,
                    certStore));
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        //---------------------------------------------------------------------
        public void SetAllDataBytes(int certType, byte[] certData, string certPassword,
            byte[] certEncoded)
        {
            try
            {
                session.SetDataCertificate(new CertificateRecord(certType,
                    certData != null ? (byte[])SinkBase.CloneObject<System.Array>(certData, 715, 'ˆ') : null, certPassword,
                    certEncoded != null ? (byte[])SinkBase.CloneObject<System.Array>(certEncoded, 179, '¾') : null));
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        //---------------------------------------------------------------------
        public string GetDataText()
        {
            string dataText
                = session.GetDataCertificate().GetValidFromText();
            return dataText;
        }
        //---------------------------------------------------------------------
        public byte[] GetDataBytes()
        {
            byte[] dataBytes = session.GetDataCertificate().GetExportData();
            return dataBytes;
        }
        //---------------------------------------------------------------------
        public void SetContentBytes(byte[] value)
        {
            try
            {
                session.GetDataCertificate().LoadFromData(value != null ? (byte[])SinkBase.CloneObject<System.Array>(value, 266, 'ć') : null);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        //---------------------------------------------------------------------
        public void AppendContentBytes(byte[] bytes, int offset, int length)
        {
            try
            {
                session.GetDataCertificate().LoadFromData(EncodingHelper.SliceBytes(bytes, offset, length));
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        //---------------------------------------------------------------------
        public void SetContentText(string value)
        {
            try
            {
                session.GetDataCertificate().LoadFromData(EncodingHelper.EncodeDefault(value));
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        //---------------------------------------------------------------------
        public string GetContentType()
        {
            string contentType = session.GetDataCertificate().GetValidToText();
            return contentType;
        }
        //---------------------------------------------------------------------
        public string GetContentName()
        {
            string contentName = session.GetDataCertificate().GetEnhancedKeyUsage();
            return contentName;
        }
        //---------------------------------------------------------------------
        public void SetContentNameValue(string value)
        {
            try
            {
                session.GetDataCertificate().SetEnhancedKeyUsage(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }
        //---------------------------------------------------------------------
        public string GetContentFile()
        {
            string contentFile = session.GetDataCertificate().GetSshPublicKey();
            return contentFile;
        }
        //---------------------------------------------------------------------
        public string GetContentLength()
        {
            string contentLength = session.GetDataCertificate().GetSerialNumber();
            return contentLength;
        }
        //---------------------------------------------------------------------
        public string GetContentHeader()
        {
            string contentHeader = session.GetDataCertificate().GetTextData();
            return contentHeader;
        }
        //---------------------------------------------------------------------
        public bool IsContentChunked()
        {
            bool chunked = session.GetDataCertificate().HasPrivateKey();
            return chunked;
        }
        //---------------------------------------------------------------------
        public string GetContentCharset()
        {
            string contentCharset = session.GetDataCertificate().GetKeyContainer();
            return contentCharset;
        }
        //---------------------------------------------------------------------
        public string GetContentEncoding()
        {
            string contentEncoding = session.GetDataCertificate().GetCharData();
            return contentEncoding;
        }
        //---------------------------------------------------------------------
        public string GetContentDigest()
        {
            string contentDigest = session.GetDataCertificate().GetKeyAlgorithmName();
            return contentDigest;
        }
        //---------------------------------------------------------------------
        public void SetContentEncoding(string value)
        {
            try
            {
                session.GetDataCertificate().SetKeyAlgorithm(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }
        //---------------------------------------------------------------------
        public int GetContentCount()
        {
            int contentCount = session.GetDataCertificate().GetVersion();
            return contentCount;
        }
        //---------------------------------------------------------------------
        public string GetContentUrl()
        {
            string contentUrl = session.GetDataCertificate().GetFriendlyName();
            return contentUrl;
        }
        //---------------------------------------------------------------------
        public string GetContentHash()
        {
            string contentHash = session.GetDataCertificate().GetSubjectSummary();
            return contentHash;
        }
        //---------------------------------------------------------------------
        public byte[] GetContentBytesRaw()
        {
            byte[] contentBytes = session.GetDataCertificate().GetStoreBytes();
            return contentBytes;
        }
        //---------------------------------------------------------------------
        public void SetContentBytesRaw(byte[] value)
        {
            try
            {
                session.GetDataCertificate().SetStoreData(value != null ? (byte[])SinkBase.CloneObject<System.Array>(value, 288, 'ĭ') : null);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }
        //---------------------------------------------------------------------
        public void AppendContentBytesRaw(byte[] bytes, int offset, int length)
        {
            try
            {
                session.GetDataCertificate().SetStoreData(EncodingHelper.SliceBytes(bytes, offset, length));
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }
        //---------------------------------------------------------------------
        public void SetContentTextRaw(string value)
        {
            try
            {
                session.GetDataCertificate().SetStoreData(EncodingHelper.EncodeDefault(value));
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }
        //---------------------------------------------------------------------
        public string GetContentTextRaw()
        {
            string contentText
                = session.GetDataCertificate().GetDotNetLabelText();
            return contentText;
        }
        //---------------------------------------------------------------------
        public void SetContentLabel(string value)
        {
            try
            {
                session.GetDataCertificate().SetStorePath(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }
        //---------------------------------------------------------------------
        public int GetContentIndex()
        {
            int contentIndex = session.GetDataCertificate().GetStoreType();
            return contentIndex;
        }
        //---------------------------------------------------------------------
        public string GetKeyStoreTypeName()
        {
            int storeTypeCode;
            string storeTypeName;
            try
            {
                storeTypeCode = GetContentIndex();
                switch (storeTypeCode)
                {
                case 0:
                    storeTypeName = "USER";
                    break;
                case 1:
                    storeTypeName =
                        "MACHINE";
                    break;
                case 2:
                    storeTypeName = "PFXFILE";
                    break;
                case 3:
                    storeTypeName = "PFXBLOB";
                    break;
                case 4:
                    storeTypeName = "JKSFILE";
                    break;
                case 5:
                    storeTypeName = "JKSBLOB";
                    break;
                case 6:
                    storeTypeName =
                        "PEMKEY_FILE";
                    break;
                case 7:
                    storeTypeName = "PEMKEY_BLOB";
                    break;
                case 8:
                    storeTypeName =
                        "PUBLIC_KEY_FILE";
                    break;
                case 9:
                    storeTypeName =
                        "PUBLIC_KEY_BLOB";
                    break;
                case 10:
                    storeTypeName =
                        "SSHPUBLIC_KEY_BLOB";
                    break;
                case 11:
                    storeTypeName = "P7BFILE";
                    break;
                case 12:
                    storeTypeName = "P7BBLOB";
                    break;
                case 13:
                    storeTypeName =
                        "SSHPUBLIC_KEY_FILE";
                    break;
                case 14:
                    storeTypeName = "PPKFILE";
                    break;
                case 15:
                    storeTypeName = "PPKBLOB";
                    break;
                case 16:
                    storeTypeName = "XMLFILE";
                    break;
                case 17:
                    storeTypeName = "XMLBLOB";
                    break;
                default:
                    throw new ConnectionException("The Enum value '"
                        + storeTypeCode + "' is invalid.");
                }
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
            return storeTypeName;
        }
        //---------------------------------------------------------------------
        public void SetKeyStoreTypeCode(int value)
        {
            try
            {
                session.GetDataCertificate().SetStoreType(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }
        //---------------------------------------------------------------------
        public void SetKeyStoreTypeName(string value)
        {
            try
            {
                if (value == null)
                {
                    throw new ConnectionException("The Enum string value can't be null.");
                }
                string text = EnumParser.TrimText<string>(value, 865, 872);
                if (text != null)
                {
                    if (LookupTables.LookupTable300 == null)
                    {
                        System.Collections.Generic.Dictionary<string,
                            int> storeTypeCodes =
                            new System.Collections.Generic.Dictionary<string,
                            int>(18);
                        storeTypeCodes.Add(
                            "USER", 0);
                        storeTypeCodes.Add(
                            "MACHINE", 1);
                        storeTypeCodes.Add(
                            "PFXFILE", 2);
                        storeTypeCodes.Add(
                            "PFXBLOB", 3);
                        storeTypeCodes.Add(
                            "JKSFILE", 4);
                        storeTypeCodes.Add(
                            "JKSBLOB", 5);
                        storeTypeCodes.Add(
                            "PEMKEY_FILE", 6);
                        storeTypeCodes.Add(
                            "PEMKEY_BLOB", 7);
                        storeTypeCodes.Add(
                            "PUBLIC_KEY_FILE", 8);
                        storeTypeCodes.Add(
                            "PUBLIC_KEY_BLOB", 9);
                        storeTypeCodes.Add(
                            "SSHPUBLIC_KEY_BLOB", 10);
                        storeTypeCodes.Add(
                            "P7BFILE", 11);
                        storeTypeCodes.Add(
                            "P7BBLOB", 12);
                        storeTypeCodes.Add(
                            "SSHPUBLIC_KEY_FILE", 13);
                        storeTypeCodes.Add(
                            "PPKFILE", 14);
                        storeTypeCodes.Add(
                            "PPKBLOB", 15);
                        storeTypeCodes.Add(
                            "XMLFILE", 16);
                        storeTypeCodes.Add(
                            "XMLBLOB", 17);
                        LookupTables.LookupTable300 = storeTypeCodes;
                    }
                    int storeTypeCode;
                    if (LookupTables.LookupTable300.TryGetValue(text, out storeTypeCode))
                    {
                        switch (storeTypeCode)
                        {
                        case 0:
                            SetKeyStoreTypeCode(0);
                            break;
                        case 1:
                            SetKeyStoreTypeCode(1);
                            break;
                        case 2:
                            SetKeyStoreTypeCode(2);
                            break;
                        case 3:
                            SetKeyStoreTypeCode(3);
                            break;
                        case 4:
                            SetKeyStoreTypeCode(4);
                            break;
                        case 5:
                            SetKeyStoreTypeCode(5);
                            break;
                        case 6:
                            SetKeyStoreTypeCode(6);
                            break;
                        case 7:
                            SetKeyStoreTypeCode(7);
                            break;
                        case 8:
                            SetKeyStoreTypeCode(8);
                            break;
                        case 9:
                            SetKeyStoreTypeCode(9);
                            break;
                        case 10:
                            SetKeyStoreTypeCode(10);
                            break;
                        case 11:
                            SetKeyStoreTypeCode(11);
                            break;
                        case 12:
                            SetKeyStoreTypeCode(12);
                            break;
                        case 13:
                            SetKeyStoreTypeCode(13);
                            break;
                        case 14:
                            SetKeyStoreTypeCode(14);
                            break;
                        case 15:
                            SetKeyStoreTypeCode(15);
                            break;
                        case 16:
                            SetKeyStoreTypeCode(16);
                            break;
                        case 17:
                            SetKeyStoreTypeCode(17);
                            break;
                        }
                        return;
                    }
                }
                throw new ConnectionException("The Enum string value '" + value + "' is invalid.");
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }
        //---------------------------------------------------------------------
        public string GetKeyStorePath()
        {
            string keyStorePath = session.GetDataCertificate().GetSubjectName();
            return keyStorePath;
        }
        //---------------------------------------------------------------------
        public void SetKeyStorePathValue(string value)
        {
            try
            {
                session.GetDataCertificate().LoadBySubject(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }
        //---------------------------------------------------------------------
        public string GetKeyStorePassword()
        {
            string keyStorePassword = session.GetDataCertificate().GetSubjectAltNameText();
            return keyStorePassword;
        }
        //---------------------------------------------------------------------
        public string GetKeyStoreAlias()
        {
            string keyStoreAlias = session.GetDataCertificate().GetThumbprintText();
            return keyStoreAlias;
        }
        //---------------------------------------------------------------------
        public string GetKeyStoreSubject()
        {
            string keyStoreSubject = session.GetDataCertificate().GetIssuerText();
            return keyStoreSubject;
        }
        //---------------------------------------------------------------------
        public string GetKeyStoreIssuer()
        {
            string keyStoreIssuer = session.GetDataCertificate().GetKeyUsageText();
            return keyStoreIssuer;
        }
        //---------------------------------------------------------------------
        public void SetKeyStoreIssuer(string value)
        {
            try
            {
                session.GetDataCertificate().SetKeyUsageText(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }
        //---------------------------------------------------------------------
        public int GetKeyStoreCount()
        {
            int keyStoreCount = session.GetDataCertificate().GetKeyUsageFlags();
            return keyStoreCount;
        }
        //---------------------------------------------------------------------
        public void SetKeyStoreIndex(int value)
        {
            try
            {
                session.GetDataCertificate().SetKeyUsageFlags(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }
        //---------------------------------------------------------------------
        public string GetKeyStoreThumbprint()
        {
            string keyStoreThumbprint = session.GetDataCertificate().GetPrivateKeyName();
            return keyStoreThumbprint;
        }
        //---------------------------------------------------------------------
        public void ResetRequestBody()
        {
            try
            {
                session.SetClientCertificate(new CertificateRecord());
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        //---------------------------------------------------------------------
        public void SetRequestBodyText(string filename)
        {
            try
            {
                session.SetClientCertificate(new CertificateRecord(filename));
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        //---------------------------------------------------------------------
        public void SetRequestBodyBytes(byte[] blobValue)
        {
            try
            {
                session.SetClientCertificate(new CertificateRecord(blobValue != null ? (byte[])SinkBase.CloneObject<System.Array>(blobValue, 705, 'ˌ') : null));
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        //---------------------------------------------------------------------
        public void SetRequestBodyFields(int certType, string certFile, string certSubject,
            string certStore)
        {
            try
            {
                session.SetClientCertificate(new CertificateRecord(certType, certFile, certSubject, certStore));
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        //---------------------------------------------------------------------
        public void SetRequestBodyFieldsBytes(int certType, string certFile, string certSubject,
            byte[] certEncoded)
        {
            try
            {
                session.SetClientCertificate(new CertificateRecord(certType, certFile, certSubject,
                    certEncoded != null ? (byte[])SinkBase.CloneObject<System.Array>(certEncoded, 762, '˷') : null));
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        //---------------------------------------------------------------------
        public void SetRequestBodyBytesFields(int certType, byte[] certData, string certPassword,
            string certStore)
        {
            try
            {
                session.SetClientCertificate(new CertificateRecord(certType,
                    certData != null ? (byte[])SinkBase.CloneObject<System.Array>(certData, 25, '\u0014') : null, certPassword,
                    certStore));
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        //---------------------------------------------------------------------
        public void SetRequestBodyAllBytes(int certType, byte[] certData, string certPassword,
            byte[] certEncoded)
        {
            try
            {
                session.SetClientCertificate(new CertificateRecord(certType,
                    certData != null ? (byte[])SinkBase.CloneObject<System.Array>(certData, 481, 'Ǭ') : null, certPassword,
                    certEncoded != null ? (byte[])SinkBase.CloneObject<System.Array>(certEncoded, 16, '\u001D') : null));
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        //---------------------------------------------------------------------
        public string GetClientCertText()
        {
            string certText
                = session.GetClientCertificate().GetValidFromText();
            return certText;
        }
        //---------------------------------------------------------------------
        public byte[] GetClientCertBytes()
        {
            byte[] certBytes = session.GetClientCertificate().GetExportData();
            return certBytes;
        }
        //---------------------------------------------------------------------
        public void SetClientCertBytes(byte[] value)
        {
            try
            {
                session.GetClientCertificate().LoadFromData(value != null ? (byte[])SinkBase.CloneObject<System.Array>(value, 960, 'ύ') : null);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        //---------------------------------------------------------------------
        public void AppendClientCertBytes(byte[] bytes, int offset, int length)
        {
            try
            {
                session.GetClientCertificate().LoadFromData(EncodingHelper.SliceBytes(bytes, offset, length));
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        //---------------------------------------------------------------------
        public void SetClientCertTextValue(string value)
        {
            try
            {
                session.GetClientCertificate().LoadFromData(EncodingHelper.EncodeDefault(value));
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        //---------------------------------------------------------------------
        public string GetClientCertType()
        {
            string certType = session.GetClientCertificate().GetValidToText();
            return certType;
        }
        //---------------------------------------------------------------------
        public string GetClientCertName()
        {
            string certName = session.GetClientCertificate().GetEnhancedKeyUsage();
            return certName;
        }
        //---------------------------------------------------------------------
        public void SetClientCertNameValue(string value)
        {
            try
            {
                session.GetClientCertificate().SetEnhancedKeyUsage(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }
        //---------------------------------------------------------------------
        public string GetClientCertFile()
        {
            string certFile = session.GetClientCertificate().GetSshPublicKey();
            return certFile;
        }
        //---------------------------------------------------------------------
        public string GetClientCertLength()
        {
            string certLength = session.GetClientCertificate().GetSerialNumber();
            return certLength;
        }
        //---------------------------------------------------------------------
        public string GetClientCertHeader()
        {
            string certHeader = session.GetClientCertificate().GetTextData();
            return certHeader;
        }
        //---------------------------------------------------------------------
        public bool IsClientCertChunked()
        {
            bool chunked = session.GetClientCertificate().HasPrivateKey();
            return chunked;
        }
        //---------------------------------------------------------------------
        public string GetClientCertCharset()
        {
            string certCharset = session.GetClientCertificate().GetKeyContainer();
            return certCharset;
        }
        //---------------------------------------------------------------------
        public string GetClientCertEncoding()
        {
            string certEncoding = session.GetClientCertificate().GetCharData();
            return certEncoding;
        }
        //---------------------------------------------------------------------
        public string GetClientCertDigest()
        {
            string certDigest
                = session.GetClientCertificate().GetKeyAlgorithmName();
            return certDigest;
        }
        //---------------------------------------------------------------------
        public void SetClientCertEncoding(string value)
        {
            try
            {
                session.GetClientCertificate().SetKeyAlgorithm(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }
        //---------------------------------------------------------------------
        public int GetClientCertCount()
        {
            int certCount = session.GetClientCertificate().GetVersion();
            return certCount;
        }
        //---------------------------------------------------------------------
        public string GetClientCertUrl()
        {
            string certUrl = session.GetClientCertificate().GetFriendlyName();
            return certUrl;
        }
        //---------------------------------------------------------------------
        public string GetClientCertHash()
        {
            string certHash = session.GetClientCertificate().GetSubjectSummary();
            return certHash;
        }
        //---------------------------------------------------------------------
        public byte[] GetClientCertBytesRaw()
        {
            byte[] certBytes = session.GetClientCertificate().GetStoreBytes();
            return certBytes;
        }
        //---------------------------------------------------------------------
        public void SetClientCertBytesRaw(byte[] value)
        {
            try
            {
                session.GetClientCertificate().SetStoreData(value != null ? (byte[])SinkBase.CloneObject<System.Array>(value, 902, '\u038B') : null);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        //---------------------------------------------------------------------
        public void AppendClientCertBytesRaw(byte[] bytes, int offset, int length)
        {
            try
            {
                session.GetClientCertificate().SetStoreData(EncodingHelper.SliceBytes(bytes, offset, length));
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        //---------------------------------------------------------------------
        public void SetClientCertTextRaw(string value)
        {
            try
            {
                session.GetClientCertificate().SetStoreData(EncodingHelper.EncodeDefault(value));
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        //---------------------------------------------------------------------
        public string GetClientCertTextRaw()
        {
            string certText
                = session.GetClientCertificate().GetDotNetLabelText();
            return certText;
        }
        //---------------------------------------------------------------------
        public void SetClientCertLabel(string value)
        {
            try
            {
                session.GetClientCertificate().SetStorePath(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }
        //---------------------------------------------------------------------
        public int GetClientCertIndex()
        {
            int certIndex = session.GetClientCertificate().GetStoreType();
            return certIndex;
        }
        //---------------------------------------------------------------------
        public string GetClientCertTypeName()
        {
            int certTypeCode;
            string certTypeName;
            try
            {
                certTypeCode = GetClientCertIndex();
                switch (certTypeCode)
                {
                case 0:
                    certTypeName = "USER";
                    break;
                case 1:
                    certTypeName =
                        "MACHINE";
                    break;
                case 2:
                    certTypeName = "PFXFILE";
                    break;
                case 3:
                    certTypeName = "PFXBLOB";
                    break;
                case 4:
                    certTypeName = "JKSFILE";
                    break;
                case 5:
                    certTypeName = "JKSBLOB";
                    break;
                case 6:
                    certTypeName =
                        "PEMKEY_FILE";
                    break;
                case 7:
                    certTypeName =
                        "PEMKEY_BLOB";
                    break;
                case 8:
                    certTypeName =
                        "PUBLIC_KEY_FILE";
                    break;
                case 9:
                    certTypeName =
                        "PUBLIC_KEY_BLOB";
                    break;
                case 10:
                    certTypeName =
                        "SSHPUBLIC_KEY_BLOB";
                    break;
                case 11:
                    certTypeName = "P7BFILE";
                    break;
                case 12:
                    certTypeName = "P7BBLOB";
                    break;
                case 13:
                    certTypeName =
                        "SSHPUBLIC_KEY_FILE";
                    break;
                case 14:
                    certTypeName =
                        "PPKFILE";
                    break;
                case 15:
                    certTypeName = "PPKBLOB";
                    break;
                case 16:
                    certTypeName = "XMLFILE";
                    break;
                case 17:
                    certTypeName = "XMLBLOB";
                    break;
                default:
                    throw new ConnectionException("The Enum value '"
                        + certTypeCode + "' is invalid.");
                }
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
            return certTypeName;
        }
        //---------------------------------------------------------------------
        public void SetClientCertTypeCode(int value)
        {
            try
            {
                session.GetClientCertificate().SetStoreType(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }
        //---------------------------------------------------------------------
        public void SetClientCertTypeName(string value)
        {
            try
            {
                if (value == null)
                {
                    throw new ConnectionException("The Enum string value can't be null.");
                }
                string text = EnumParser.TrimText<string>(value, 758, 767);
                if (text != null)
                {
                    if (LookupTables.LookupTable301 == null)
                    {
                        System.Collections.Generic.Dictionary<string,
                            int> certTypeCodes =
                            new System.Collections.Generic.Dictionary<string,
                            int>(18);
                        certTypeCodes.Add(
                            "USER", 0);
                        certTypeCodes.Add(
                            "MACHINE", 1);
                        certTypeCodes.Add(
                            "PFXFILE", 2);
                        certTypeCodes.Add(
                            "PFXBLOB", 3);
                        certTypeCodes.Add(
                            "JKSFILE", 4);
                        certTypeCodes.Add(
                            "JKSBLOB", 5);
                        certTypeCodes.Add(
                            "PEMKEY_FILE", 6);
                        certTypeCodes.Add(
                            "PEMKEY_BLOB", 7);
                        certTypeCodes.Add(
                            "PUBLIC_KEY_FILE", 8);
                        certTypeCodes.Add(
                            "PUBLIC_KEY_BLOB", 9);
                        certTypeCodes.Add(
                            "SSHPUBLIC_KEY_BLOB", 10);
                        certTypeCodes.Add(
                            "P7BFILE", 11);
                        certTypeCodes.Add(
                            "P7BBLOB", 12);
                        certTypeCodes.Add(
                            "SSHPUBLIC_KEY_FILE", 13);
                        certTypeCodes.Add(
                            "PPKFILE", 14);
                        certTypeCodes.Add(
                            "PPKBLOB", 15);
                        certTypeCodes.Add(
                            "XMLFILE", 16);
                        certTypeCodes.Add(
                            "XMLBLOB", 17);
                        LookupTables.LookupTable301 = certTypeCodes;
                    }
                    int certTypeCode;
                    if (LookupTables.LookupTable301.TryGetValue(text, out certTypeCode))
                    {
                        switch (certTypeCode)
                        {
                        case 0:
                            SetClientCertTypeCode(0);
                            break;
                        case 1:
                            SetClientCertTypeCode(1);
                            break;
                        case 2:
                            SetClientCertTypeCode(2);
                            break;
                        case 3:
                            SetClientCertTypeCode(3);
                            break;
                        case 4:
                            SetClientCertTypeCode(4);
                            break;
                        case 5:
                            SetClientCertTypeCode(5);
                            break;
                        case 6:
                            SetClientCertTypeCode(6);
                            break;
                        case 7:
                            SetClientCertTypeCode(7);
                            break;
                        case 8:
                            SetClientCertTypeCode(8);
                            break;
                        case 9:
                            SetClientCertTypeCode(9);
                            break;
                        case 10:
                            SetClientCertTypeCode(10);
                            break;
                        case 11:
                            SetClientCertTypeCode(11);
                            break;
                        case 12:
                            SetClientCertTypeCode(12);
                            break;
                        case 13:
                            SetClientCertTypeCode(13);
                            break;
                        case 14:
                            SetClientCertTypeCode(14);
                            break;
                        case 15:
                            SetClientCertTypeCode(15);
                            break;
                        case 16:
                            SetClientCertTypeCode(16);
                            break;
                        case 17:
                            SetClientCertTypeCode(17);
                            break;
                        }
                        return;
                    }
                }
                throw new ConnectionException("The Enum string value '" + value + "' is invalid.");
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }
        //---------------------------------------------------------------------
        public string GetClientCertStorePath()
        {
            string storePath = session.GetClientCertificate().GetSubjectName();
            return storePath;
        }
        //---------------------------------------------------------------------
        public void SetClientCertStorePath(string value)
        {
            try
            {
                session.GetClientCertificate().LoadBySubject(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }
        //---------------------------------------------------------------------
        public string GetClientCertPassword()
        {
            string certPassword = session.GetClientCertificate().GetSubjectAltNameText();
            return certPassword;
        }
        //---------------------------------------------------------------------
        public string GetClientCertAlias()
        {
            string certAlias = session.GetClientCertificate().GetThumbprintText();
            return certAlias;
        }
        //---------------------------------------------------------------------
        public string GetClientCertSubject()
        {
            string certSubject = session.GetClientCertificate().GetIssuerText();
            return certSubject;
        }
        //---------------------------------------------------------------------
        public string GetClientCertIssuer()
        {
            string certIssuer = session.GetClientCertificate().GetKeyUsageText();
            return certIssuer;
        }
        //---------------------------------------------------------------------
        public void SetClientCertIssuer(string value)
        {
            try
            {
                session.GetClientCertificate().SetKeyUsageText(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }
        //---------------------------------------------------------------------
        public int GetClientCertKeyCount()
        {
            int keyCount = session.GetClientCertificate().GetKeyUsageFlags();
            return keyCount;
        }
        //---------------------------------------------------------------------
        public void SetClientCertKeyIndex(int value)
        {
            try
            {
                session.GetClientCertificate().SetKeyUsageFlags(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }
        //---------------------------------------------------------------------
        public string GetClientCertThumbprint()
        {
            string certThumbprint = session.GetClientCertificate().GetPrivateKeyName();
            return certThumbprint;
        }
        //---------------------------------------------------------------------
        public string GetServerCertText()
        {
            string certText = session.GetServerCertificate().GetValidFromText();
            return certText;
        }
        //---------------------------------------------------------------------
        public byte[] GetServerCertBytes()
        {
            byte[] certBytes = session.GetServerCertificate().GetExportData();
            return certBytes;
        }
        //---------------------------------------------------------------------
        public void SetServerCertBytes(byte[] value)
        {
            try
            {
                session.GetServerCertificate().LoadFromData(value != null ? (byte[])SinkBase.CloneObject<System.Array>(value, 178, '¿') : null);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        //---------------------------------------------------------------------
        public void AppendServerCertBytes(byte[] bytes, int offset, int length)
        {
            try
            {
                session.GetServerCertificate().LoadFromData(EncodingHelper.SliceBytes(bytes, offset, length));
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }

        //---------------------------------------------------------------------
        public void SetServerCertTextValue(string value)
        {
            try
            {
                session.GetServerCertificate().LoadFromData(EncodingHelper.EncodeDefault(value));
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }
        //---------------------------------------------------------------------
        public string GetServerCertType()
        {
            string certType = session.GetServerCertificate().GetValidToText();
            return certType;
        }
        //---------------------------------------------------------------------
        public string GetServerCertName()
        {
            string certName = session.GetServerCertificate().GetEnhancedKeyUsage();
            return certName;
        }
        //---------------------------------------------------------------------
        public void SetServerCertNameValue(string value)
        {
            try
            {
                session.GetServerCertificate().SetEnhancedKeyUsage(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }
        //---------------------------------------------------------------------
        public string GetServerCertFile()
        {
            string certFile = session.GetServerCertificate().GetSshPublicKey();
            return certFile;
        }
        //---------------------------------------------------------------------
        public string GetServerCertLength()
        {
            string certLength = session.GetServerCertificate().GetSerialNumber();
            return certLength;
        }
        //---------------------------------------------------------------------
        public string GetServerCertHeader()
        {
            string certHeader = session.GetServerCertificate().GetTextData();
            return certHeader;
        }
        //---------------------------------------------------------------------
        public bool IsServerCertChunked()
        {
            bool chunked = session.GetServerCertificate().HasPrivateKey();
            return chunked;
        }
        //---------------------------------------------------------------------
        public string GetServerCertCharset()
        {
            string certCharset = session.GetServerCertificate().GetKeyContainer();
            return certCharset;
        }
        //---------------------------------------------------------------------
        public string GetServerCertEncoding()
        {
            string certEncoding = session.GetServerCertificate().GetCharData();
            return certEncoding;
        }
        //---------------------------------------------------------------------
        public string GetServerCertDigest()
        {
            string certDigest = session.GetServerCertificate().GetKeyAlgorithmName();
            return certDigest;
        }
        //---------------------------------------------------------------------
        public void SetServerCertEncoding(string value)
        {
            try
            {
                session.GetServerCertificate().SetKeyAlgorithm(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }
        //---------------------------------------------------------------------
        public int GetServerCertCount()
        {
            int certCount = session.GetServerCertificate().GetVersion();
            return certCount;
        }
        //---------------------------------------------------------------------
        public string GetServerCertUrl()
        {
            string certUrl = session.GetServerCertificate().GetFriendlyName();
            return certUrl;
        }
        //---------------------------------------------------------------------
        public string GetServerCertHash()
        {
            string certHash = session.GetServerCertificate().GetSubjectSummary();
            return certHash;
        }
        //---------------------------------------------------------------------
        public byte[] GetServerCertBytesRaw()
        {
            byte[] certBytes = session.GetServerCertificate().GetStoreBytes();
            return certBytes;
        }
        //---------------------------------------------------------------------
        public void SetServerCertBytesRaw(byte[] value)
        {
            try
            {
                session.GetServerCertificate().SetStoreData(value != null ? (byte[])SinkBase.CloneObject<System.Array>(value, 971, 'φ') : null);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }
        //---------------------------------------------------------------------
        public void AppendServerCertBytesRaw(byte[] bytes, int offset, int length)
        {
            try
            {
                session.GetServerCertificate().SetStoreData(EncodingHelper.SliceBytes(bytes, offset, length));
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }
        //---------------------------------------------------------------------
        public void SetServerCertTextRaw(string value)
        {
            try
            {
                session.GetServerCertificate().SetStoreData(EncodingHelper.EncodeDefault(value));
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }
        //---------------------------------------------------------------------
        public string GetServerCertTextRaw()
        {
            string certText
                = session.GetServerCertificate().GetDotNetLabelText();
            return certText;
        }
        //---------------------------------------------------------------------
        public void SetServerCertLabel(string value)
        {
            try
            {
                session.GetServerCertificate().SetStorePath(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }
        //---------------------------------------------------------------------
        public int GetServerCertIndex()
        {
            int certIndex = session.GetServerCertificate().GetStoreType();
            return certIndex;
        }
        //---------------------------------------------------------------------
        public string GetServerCertTypeName()
        {
            int certTypeCode;
            string certTypeName;
            try
            {
                certTypeCode = GetServerCertIndex();
                switch (certTypeCode)
                {
                case 0:
                    certTypeName = "USER";
                    break;
                case 1:
                    certTypeName =
                        "MACHINE";
                    break;
                case 2:
                    certTypeName = "PFXFILE";
                    break;
                case 3:
                    certTypeName = "PFXBLOB";
                    break;
                case 4:
                    certTypeName = "JKSFILE";
                    break;
                case 5:
                    certTypeName = "JKSBLOB";
                    break;
                case 6:
                    certTypeName =
                        "PEMKEY_FILE";
                    break;
                case 7:
                    certTypeName =
                        "PEMKEY_BLOB";
                    break;
                case 8:
                    certTypeName =
                        "PUBLIC_KEY_FILE";
                    break;
                case 9:
                    certTypeName =
                        "PUBLIC_KEY_BLOB";
                    break;
                case 10:
                    certTypeName =
                        "SSHPUBLIC_KEY_BLOB";
                    break;
                case 11:
                    certTypeName = "P7BFILE";
                    break;
                case 12:
                    certTypeName = "P7BBLOB";
                    break;
                case 13:
                    certTypeName =
                        "SSHPUBLIC_KEY_FILE";
                    break;
                case 14:
                    certTypeName = "PPKFILE";
                    break;
                case 15:
                    certTypeName = "PPKBLOB";
                    break;
                case 16:
                    certTypeName = "XMLFILE";
                    break;
                case 17:
                    certTypeName = "XMLBLOB";
                    break;
                default:
                    throw new ConnectionException("The Enum value '"
                        + certTypeCode + "' is invalid.");
                }
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
            return certTypeName;
        }
        //---------------------------------------------------------------------
        public void SetServerCertTypeCode(int value)
        {
            try
            {
                session.GetServerCertificate().SetStoreType(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }
        //---------------------------------------------------------------------
        public void SetServerCertTypeName(string value)
        {
            try
            {
                if (value == null)
                {
                    throw new ConnectionException("The Enum string value can't be null.");
                }
                string text = EnumParser.TrimText<string>(value, 1020, 1013);
                if (text != null)
                {
                    if (LookupTables.LookupTable302 == null)
                    {
                        System.Collections.Generic.Dictionary<string,
                            int> certTypeCodes =
                            new System.Collections.Generic.Dictionary<string,
                            int>(18);
                        certTypeCodes.Add(
                            "USER", 0);
                        certTypeCodes.Add(
                            "MACHINE", 1);
                        certTypeCodes.Add(
                            "PFXFILE", 2);
                        certTypeCodes.Add(
                            "PFXBLOB", 3);
                        certTypeCodes.Add(
                            "JKSFILE", 4);
                        certTypeCodes.Add(
                            "JKSBLOB", 5);
                        certTypeCodes.Add(
                            "PEMKEY_FILE", 6);
                        certTypeCodes.Add(
                            "PEMKEY_BLOB", 7);
                        certTypeCodes.Add(
                            "PUBLIC_KEY_FILE", 8);
                        certTypeCodes.Add(
                            "PUBLIC_KEY_BLOB", 9);
                        certTypeCodes.Add(
                            "SSHPUBLIC_KEY_BLOB", 10);
                        certTypeCodes.Add(
                            "P7BFILE", 11);
                        certTypeCodes.Add(
                            "P7BBLOB", 12);
                        certTypeCodes.Add(
                            "SSHPUBLIC_KEY_FILE", 13);
                        certTypeCodes.Add(
                            "PPKFILE", 14);
                        certTypeCodes.Add(
                            "PPKBLOB", 15);
                        certTypeCodes.Add(
                            "XMLFILE", 16);
                        certTypeCodes.Add(
                            "XMLBLOB", 17);
                        LookupTables.LookupTable302 = certTypeCodes;
                    }
                    int certTypeCode;
                    if (LookupTables.LookupTable302.TryGetValue(text, out certTypeCode))
                    {
                        switch (certTypeCode)
                        {
                        case 0:
                            SetServerCertTypeCode(0);
                            break;
                        case 1:
                            SetServerCertTypeCode(1);
                            break;
                        case 2:
                            SetServerCertTypeCode(2);
                            break;
                        case 3:
                            SetServerCertTypeCode(3);
                            break;
                        case 4:
                            SetServerCertTypeCode(4);
                            break;
                        case 5:
                            SetServerCertTypeCode(5);
                            break;
                        case 6:
                            SetServerCertTypeCode(6);
                            break;
                        case 7:
                            SetServerCertTypeCode(7);
                            break;
                        case 8:
                            SetServerCertTypeCode(8);
                            break;
                        case 9:
                            SetServerCertTypeCode(9);
                            break;
                        case 10:
                            SetServerCertTypeCode(10);
                            break;
                        case 11:
                            SetServerCertTypeCode(11);
                            break;
                        case 12:
                            SetServerCertTypeCode(12);
                            break;
                        case 13:
                            SetServerCertTypeCode(13);
                            break;
                        case 14:
                            SetServerCertTypeCode(14);
                            break;
                        case 15:
                            SetServerCertTypeCode(15);
                            break;
                        case 16:
                            SetServerCertTypeCode(16);
                            break;
                        case 17:
                            SetServerCertTypeCode(17);
                            break;
                        }
                        return;
                    }
                }
                throw new ConnectionException("The Enum string value '" + value + "' is invalid.");
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }
        //---------------------------------------------------------------------
        public string GetServerCertStorePath()
        {
            string storePath
                = session.GetServerCertificate().GetSubjectName();
            return storePath;
        }
        //---------------------------------------------------------------------
        public void SetServerCertStorePath(string value)
        {
            try
            {
                session.GetServerCertificate().LoadBySubject(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }
        //---------------------------------------------------------------------
        public string GetServerCertPassword()
        {
            string certPassword = session.GetServerCertificate().GetSubjectAltNameText();
            return certPassword;
        }
        //---------------------------------------------------------------------
        public string GetServerCertAlias()
        {
            string certAlias = session.GetServerCertificate().GetThumbprintText();
            return certAlias;
        }
        //---------------------------------------------------------------------
        public string GetServerCertSubject()
        {
            string certSubject
                = session.GetServerCertificate().GetIssuerText();
            return certSubject;
        }
        //---------------------------------------------------------------------
        public string GetServerCertIssuer()
        {
            string certIssuer = session.GetServerCertificate().GetKeyUsageText();
            return certIssuer;
        }
        //---------------------------------------------------------------------
        public void SetServerCertIssuer(string value)
        {
            try
            {
                session.GetServerCertificate().SetKeyUsageText(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }
        //---------------------------------------------------------------------
        public int GetServerCertKeyCount()
        {
            int keyCount = session.GetServerCertificate().GetKeyUsageFlags();
            return keyCount;
        }
        //---------------------------------------------------------------------
        public void SetServerCertKeyIndex(int value)
        {
            try
            {
                session.GetServerCertificate().SetKeyUsageFlags(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }
        //---------------------------------------------------------------------
        public string GetServerCertThumbprint()
        {
            string certThumbprint = session.GetServerCertificate().GetPrivateKeyName();
            return certThumbprint;
        }
        //---------------------------------------------------------------------
        public string GetTlsFingerprint()
        {
            string fingerprint = session.GetTlsFingerprint();
            return fingerprint;
        }
        //---------------------------------------------------------------------
        public int GetTlsMode()
        {
            int tlsMode = session.GetTimeoutSeconds();
            return tlsMode;
        }
        //---------------------------------------------------------------------
        public void SetTlsMode(int value)
        {
            try
            {
                session.SetTimeout(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }
        //---------------------------------------------------------------------
        public byte[] GetTlsKeyBytes()
        {
            byte[] keyBytes = session.GetTlsKeyBytes();
            return keyBytes;
        }
        //---------------------------------------------------------------------
        public long GetTlsCacheSize()
        {
            long cacheSize = session.GetTlsCacheSize();
            return cacheSize;
        }
        //---------------------------------------------------------------------
        public void SetTlsCacheSize(long value)
        {
            try
            {
                session.SetTlsCacheSize(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }
        //---------------------------------------------------------------------
        public string GetTlsSessionId()
        {
            string tlsSessionId = session.GetTlsSessionId();
            return tlsSessionId;
        }
        //---------------------------------------------------------------------
        public string GetTlsCipher()
        {
            string tlsCipher = session.GetTlsCipher();
            return tlsCipher;
        }
        //---------------------------------------------------------------------
        public void SetTlsCipher(string value)
        {
            try
            {
                session.SetTlsCipher(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }
        //---------------------------------------------------------------------
        public string GetTlsCipherText()
        {
            string tlsCipherText
                = session.GetTlsCipherText();
            return tlsCipherText;
        }
        //---------------------------------------------------------------------
        public void SetTlsCipherText(string value)
        {
            try
            {
                session.SetTlsCipherText(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }
        //---------------------------------------------------------------------
        public int GetOutputFormatCode()
        {
            int formatCode = session.GetOutputFormatCode();
            return formatCode;
        }
        //---------------------------------------------------------------------
        public string GetOutputFormatName()
        {
            int formatCode;
            string formatName;
            try
            {
                formatCode = GetOutputFormatCode();
                switch (formatCode)
                {
                case FormatText:
                    formatName = "TEXT";
                    break;
                case FormatXml:
                    formatName = "XML";
                    break;
                case FormatFullXml:
                    formatName = "FULL_XML";
                    break;
                default:
                    throw new ConnectionException("The Enum value '"
                        + formatCode + "' is invalid.");
                }
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
            return formatName;
        }
        //---------------------------------------------------------------------
        public void SetOutputFormatCode(int value)
        {
            try
            {
                session.SetOutputFormatCode(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }
        //---------------------------------------------------------------------
        public void SetOutputFormatName(string value)
        {
            try
            {
                if (value == null)
                {
                    throw new ConnectionException("The Enum string value can't be null.");
                }
                string text = EnumParser.TrimText<string>(value, 611, 618);
                if (text != null)
                {
                    if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(text, "TEXT", 'ɦ', 'ɛ'))
                    {
                        SetOutputFormatCode(0);
                        return;
                    }
                    if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(text, "XML", 'ϭ', 'ϐ'))
                    {
                        SetOutputFormatCode(1);
                        return;
                    }
                    if (MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(text, "FULL_XML", '\u0017', '*'))
                    {
                        SetOutputFormatCode(2);
                        return;
                    }
                }
                throw new ConnectionException("The Enum string value '" + value + "' is invalid.");
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }
        //---------------------------------------------------------------------
        public int GetResponseCount()
        {
            int count = Pop3Connection.CountItems<System.Collections.ArrayList>(session.GetResponseList(), 437, 'ǹ');
            return count;
        }
        //---------------------------------------------------------------------
        public string GetResponseKey(int index)
        {
            string responseKey = ((PropertyEntry)ListItemGetter.GetItem<System.Collections.ArrayList>(session.GetResponseList(), index,
                'ɠ', 593)).GetKey();
            return responseKey;
        }
        //---------------------------------------------------------------------
        public string GetResponseValue(int index)
        {
            string responseValue = ((PropertyEntry)ListItemGetter.GetItem<System.Collections.ArrayList>(session.GetResponseList(), index,
                'Ƴ', 386)).GetValue();
            return responseValue;
        }
        //---------------------------------------------------------------------
        public string GetResponseType(int index)
        {
            string responseType = ((PropertyEntry)ListItemGetter.GetItem<System.Collections.ArrayList>(session.GetResponseList(), index,
            'ħ', 278)).GetPrefix();
            return responseType;
        }
        //---------------------------------------------------------------------
        public string GetResponseLength(int index)
        {
            string responseLength = ((PropertyEntry)ListItemGetter.GetItem<System.Collections.ArrayList>(session.GetResponseList(), index,
            'ς', 1011)).GetContent();
            return responseLength;
        }
        //---------------------------------------------------------------------
        public int GetRetryCount()
        {
            int retryCount = session.GetRetryCount();
            return retryCount;
        }
        //---------------------------------------------------------------------
        public string GetPrefix()
        {
            string prefix = session.GetPrefix();
            return prefix;
        }
        //---------------------------------------------------------------------
        public string GetLocalPath()
        {
            string localPath = session.GetLocalPath();
            return localPath;
        }
        //---------------------------------------------------------------------
        public string GetTempName()
        {
            string tempName = session.GetTempName();
            return tempName;
        }
        //---------------------------------------------------------------------
        public string GetSessionId()
        {
            string sessionId = session.GetSessionId();
            return sessionId;
        }
        //---------------------------------------------------------------------
        public void SetSessionId(string value)
        {
            try
            {
                session.SetSessionId(value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }
        //---------------------------------------------------------------------
        public string GetEncoding()
        {
            string encoding
                = session.GetEncoding();
            return encoding;
        }
        //---------------------------------------------------------------------
        public string GetResponseMessage()
        {
            string responseMessage = session.GetResponseMessage();
            return responseMessage;
        }
        //---------------------------------------------------------------------
        public void SetNamedValue(string name, string value)
        {
            try
            {
                session.SetNamedValue(name, value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }
        //---------------------------------------------------------------------
        public void SetNamedPair(string name, string value)
        {
            try
            {
                session.SetNamedPair(name, value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }
        //---------------------------------------------------------------------
        public void SetNamedEntry(string name, string value)
        {
            try
            {
                session.SetNamedEntry(name, value);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }
        //---------------------------------------------------------------------
        public string GetNamedValue(string name)
        {
            string namedValue;
            try
            {
                namedValue
                    = session.GetNamedValue(name);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
            return namedValue;
        }
        //---------------------------------------------------------------------
        public void ClearNamedValues()
        {
            try
            {
                session.HasPendingWrite();
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }
        //---------------------------------------------------------------------
        public string GetNamedEntry(string name)
        {
            string namedEntry;
            try
            {
                namedEntry
                    = session.GetConfigValue(name);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
            return namedEntry;
        }
        //---------------------------------------------------------------------
        public void ResetOptions()
        {
            try
            {
                session.WaitShort();
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }
        //---------------------------------------------------------------------
        public void ClearOptions()
        {
            try
            {
                session.GetTimeoutValue();
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }
        //---------------------------------------------------------------------
        public bool HasOption(string name)
        {
            bool hasOption;
            try
            {
                hasOption
                    = session.D(name);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
            return hasOption;
        }
        //---------------------------------------------------------------------
        public void ClearCookieJar()
        {
            try
            {
                session.GetSigningCertificate();
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }
        //---------------------------------------------------------------------
        public void ResetFlags()
        {
            try
            {
                session.GetSignatureAlgorithm();
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }
        //---------------------------------------------------------------------
        public void ClearHeaderCache()
        {
            try
            {
                session.GetSigningCertificate2();
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }
        //---------------------------------------------------------------------
        public void ClearAll()
        {
            try
            {
                session.GetOutputStream();
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
        }
        //---------------------------------------------------------------------
        public string GetOptionValue(string name)
        {
            string optionValue;
            try
            {
                optionValue
                    = session.GetOptionValue(name);
            }
            catch (ConnectionException ex)
            {
                throw new MelmeTroException(ex);
            }
            return optionValue;
        }
        #endregion
        //---------------------------------------------------------------------
        #region Event handlers
        //---------------------------------------------------------------------
        public virtual void RelayPair(int keyId, string name)
        {
            bool noListener = listenerHolder.Target == null;
            if (!noListener)
            {
                listenerHolder.Target.OnStatus(keyId, name);
            }
            return;
        }


        //---------------------------------------------------------------------
        public virtual void RelayTriple(string label, int dataLength,
            string dataSource)
        {
            bool noListener = listenerHolder.Target == null;
            if (!noListener)
            {
                listenerHolder.Target.OnNotification(label, dataLength, dataSource);
            }
            return;
        }


        //---------------------------------------------------------------------
        public virtual void RelayIdValue(int keyId, string fileName)
        {
            bool noListener = listenerHolder.Target == null;
            if (!noListener)
            {
                listenerHolder.Target.OnError(keyId, fileName);
            }
            return;
        }


        //---------------------------------------------------------------------
        public virtual void RelayIndex(int bytesTransferred)
        {
            bool noListener = listenerHolder.Target == null;
            if (!noListener)
            {
                listenerHolder.Target.OnCode(bytesTransferred);
            }
            return;
        }


        //---------------------------------------------------------------------
        public virtual void RelayIndexedValue(int certType, string certName)
        {
            bool noListener = listenerHolder.Target == null;
            if (!noListener)
            {
                listenerHolder.Target.OnWarning(certType, certName);
            }
            return;
        }


        //---------------------------------------------------------------------
        public virtual void RelayStringPair(string httpServerCertName,
            string httpServerCertChain)
        {
            bool noListener = listenerHolder.Target == null;
            if (!noListener)
            {
                listenerHolder.Target.OnPair(httpServerCertName, httpServerCertChain);
            }
            return;
        }


        //---------------------------------------------------------------------
        public virtual void RelayFlagArray(string certEncoded, bool[] done)
        {
            bool noListener = listenerHolder.Target == null;
            if (!noListener)
            {
                listenerHolder.Target.OnFlags(certEncoded, done);
            }
            return;
        }


        //---------------------------------------------------------------------
        public virtual void RelayFullRequest(string fileName, string contentType,
            string transferredData, string title, string description,
            bool done)
        {
            bool noListener = listenerHolder.Target == null;
            if (!noListener)
            {
                listenerHolder.Target.OnRecord(fileName, contentType, transferredData, title,
                    description, done);
            }
            return;
        }


        //---------------------------------------------------------------------
        public virtual void ForwardSetBytesFlags(byte[] data, string fileName,
            string transferredData, string contentType, bool[] done)
        {
            bool noListener = listenerHolder.Target == null;
            if (!noListener)
            {
                listenerHolder.Target.OnBinaryData(data, fileName, transferredData, contentType,
                    done);
            }
            return;
        }


        //---------------------------------------------------------------------
        public virtual void ForwardSetText(string eventText)
        {
            bool noListener = listenerHolder.Target == null;
            if (!noListener)
            {
                listenerHolder.Target.OnMessage(eventText);
            }
            return;
        }


        //---------------------------------------------------------------------
        public virtual void RelayCount(int expect)
        {
            bool noListener = listenerHolder.Target == null;
            if (!noListener)
            {
                listenerHolder.Target.OnCount(expect);
            }
            return;
        }


        //---------------------------------------------------------------------
        public virtual void RelayOrderedTriple(string auxMessage, int totalBytes,
            string dataSource)
        {
            bool noListener = listenerHolder.Target == null;
            if (!noListener)
            {
                listenerHolder.Target.OnEntry(auxMessage, totalBytes, dataSource);
            }
            return;
        }


        //---------------------------------------------------------------------
        public virtual void RelayLongValue(int bytesTransferred, long totalBytes,
            int period)
        {
            bool noListener = listenerHolder.Target == null;
            if (!noListener)
            {
                listenerHolder.Target.OnProgress(bytesTransferred, totalBytes, period);
            }
            return;
        }

        #endregion

        void IClientSession.J(byte[] certificate, string subject, string issuer, string status, bool[] accept)
        {
            ForwardSetBytesFlags(certificate, subject, issuer, status, accept);
        }

        void IClientSession.uN(string message)
        {
            ForwardSetText(message);
        }
    }
    #endregion
}
