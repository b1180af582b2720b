using System;
using System.Collections;
using System.Collections.Generic;

namespace QuadeRix
{
    internal class ScpSendReceiveConnection : IResultWriter, IClientSession, System.IDisposable
    {
        private RequestAdapter adapter = null;
        private MelmeTro.help.mft.pg_scpsendreceive_rst.RecordHolder listenerHolder = new MelmeTro.help.mft.pg_scpsendreceive_rst.RecordHolder();
        // constants
        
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
        
        public const int ProxyAutomatic = 0;
        
        public const int ProxyAlways = 1;
        
        public const int ProxyNever = 2;
        
        public const int ProxyTunnel = 3;

        public ScpSendReceiveConnection() : 
                this(null)
        {
        }
        
        public ScpSendReceiveConnection(ISessionLogSink sink)
        {
            this.listenerHolder.Target = sink;
            try
            {
                this.adapter = new RequestAdapter(this, this);
                this.adapter.SetRequestAccept("");
                this.adapter.SetRequestAuthorization("");
                this.adapter.SetRequestAuthScheme(0);
                this.adapter.SetRedirectPolicy(0);
                ((TransferConnection)this.adapter).SetTargetFilePath("");
                this.adapter.SetRequestPassword("");
                this.adapter.SetVersion(3);
                this.adapter.SetTimeout(60);
                this.adapter.SetStartOffset(0L);
                this.adapter.SetRequestUser("");
            }
            catch (ConnectionException )
            {
            }
        }
        
        public void Dispose()
        {
            if ((this.adapter != null))
            {
                this.adapter.Dispose();
                this.adapter = null;
            }
        }
        
        public void SetOwner(ISessionLogSink sink)
        {
            this.listenerHolder.Target = sink;
        }
        
        public string GetHostName()
        {
            System.IComparable<string> value = this.adapter.GetRequestAccept();
            return ((string)(value));
        }
        
        public void SetHostName(string value)
        {
            try
            {
                this.adapter.SetRequestAccept(value);
            }
            catch (ConnectionException ex)
            {
                ConnectionException error = ex;
                throw new MelmeTroException(error);
            }
        }
        
        public string GetUserName()
        {
            System.IComparable value = this.adapter.GetRequestAuthorization();
            return ((string)(value));
        }
        
        public void SetUserName(string value)
        {
            try
            {
                this.adapter.SetRequestAuthorization(value);
            }
            catch (ConnectionException ex)
            {
                ConnectionException error = ex;
                throw new MelmeTroException(error);
            }
        }
        
        public int GetAuthType()
        {
            int value = this.adapter.GetRequestAuthScheme();
            return value;
        }
        
        public string GetAuthTypeName()
        {
            try
            {
                int value = this.GetAuthType();

                switch (value)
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
                        throw new ConnectionException("The Enum value \'" + value + "\' is invalid.");
                }
            }
            catch (ConnectionException ex)
            {
                ConnectionException error = ex;
                throw new MelmeTroException(error);
            }
        }
        
        public void SetAuthType(int value)
        {
            try
            {
                this.adapter.SetRequestAuthScheme(value);
            }
            catch (ConnectionException ex)
            {
                ConnectionException error = ex;
                throw new MelmeTroException(error);
            }
        }
        
        public void SetAuthTypeName(string value)
        {
            try
            {
                if ((value == null))
                {
                    throw new ConnectionException("The Enum string value can\'t be null.");
                }
                
                object parsed = EnumParser.TrimText<string>(value, 229, 236);
                if ((parsed is string))
                {
                    if ((LookupTables.LookupTable282 == null))
                    {
                        Dictionary<string, int> dictionary = new Dictionary<string, int>(7);
                        dictionary.Add("BASIC", 0);
                        dictionary.Add("DIGEST", 1);
                        dictionary.Add("PROPRIETARY", 2);
                        dictionary.Add("NONE", 3);
                        dictionary.Add("NTLM", 4);
                        dictionary.Add("NEGOTIATE", 5);
                        dictionary.Add("OAUTH", 6);
                        LookupTables.LookupTable282 = dictionary;
                    }

                    int code;
                    if ((LookupTables.LookupTable282.TryGetValue((string)parsed, out code) == true))
                    {
                        switch (code)
                        {
                            case 0:
                                this.SetAuthType(0);
                                return;
                            case 1:
                                this.SetAuthType(1);
                                return;
                            case 2:
                                this.SetAuthType(2);
                                return;
                            case 3:
                                this.SetAuthType(3);
                                return;
                            case 4:
                                this.SetAuthType(4);
                                return;
                            case 5:
                                this.SetAuthType(5);
                                return;
                            case 6:
                                this.SetAuthType(6);
                                return;
                        }
                    }
                }
                throw new ConnectionException(("The Enum string value \'" 
                                + (value + "\' is invalid.")));
            }
            catch (ConnectionException ex)
            {
                ConnectionException error = ex;
                throw new MelmeTroException(error);
            }
        }
        
        public void SetDefaultCredential()
        {
            try
            {
                this.adapter.SetChannel(new RssChannel());
            }
            catch (ConnectionException ex)
            {
                ConnectionException error = ex;
                throw new MelmeTroException(error);
            }
        }
        
        public void SetCredential(string first, string second)
        {
            try
            {
                this.adapter.SetChannel(new RssChannel(first, second));
            }
            catch (ConnectionException ex)
            {
                ConnectionException error = ex;
                throw new MelmeTroException(error);
            }
        }
        
        public string GetPassword()
        {
            System.IComparable<string> value = this.adapter.GetChannel().GetCategory();
            return ((string)(value));
        }
        
        public void SetPassword(string value)
        {
            try
            {
                this.adapter.GetChannel().SetCategory(value);
            }
            catch (ConnectionException ex)
            {
                ConnectionException error = ex;
                throw new MelmeTroException(error);
            }
        }
        
        public string GetKeyFile()
        {
            System.ICloneable value = this.adapter.GetChannel().GetCategoryDomain();
            return ((string)(value));
        }
        
        public void SetKeyFile(string value)
        {
            try
            {
                this.adapter.GetChannel().SetCategoryDomain(value);
            }
            catch (ConnectionException ex)
            {
                ConnectionException error = ex;
                throw new MelmeTroException(error);
            }
        }
        
        public string GetKeyPassphrase()
        {
            object value = this.adapter.GetChannel().IsEmpty();
            return ((string)(value));
        }
        
        public void SetKeyPassphrase(string value)
        {
            try
            {
                this.adapter.GetChannel().SetCopyright(value);
            }
            catch (ConnectionException ex)
            {
                ConnectionException error = ex;
                throw new MelmeTroException(error);
            }
        }
        
        public string GetCertificate()
        {
            System.IEquatable<string> value = this.adapter.GetChannel().GetDescription();
            return ((string)(value));
        }
        
        public void SetCertificate(string value)
        {
            try
            {
                this.adapter.GetChannel().SetDescription(value);
            }
            catch (ConnectionException ex)
            {
                ConnectionException error = ex;
                throw new MelmeTroException(error);
            }
        }
        
        public string GetCertificateThumbprint()
        {
            System.ICloneable value = this.adapter.GetChannel().GetIndent();
            return ((string)(value));
        }
        
        public void SetCertificateThumbprint(string value)
        {
            try
            {
                this.adapter.GetChannel().SetDocs(value);
            }
            catch (ConnectionException ex)
            {
                ConnectionException error = ex;
                throw new MelmeTroException(error);
            }
        }
        
        public string GetPrivateKey()
        {
            object value = this.adapter.GetChannel().GetName();
            return ((string)(value));
        }
        
        public void SetPrivateKey(string value)
        {
            try
            {
                this.adapter.GetChannel().SetGenerator(value);
            }
            catch (ConnectionException ex)
            {
                ConnectionException error = ex;
                throw new MelmeTroException(error);
            }
        }
        
        public string GetPublicKey()
        {
            System.IComparable value = this.adapter.GetChannel().GetImageDescription();
            return ((string)(value));
        }
        
        public void SetPublicKey(string value)
        {
            try
            {
                this.adapter.GetChannel().SetImageDescription(value);
            }
            catch (ConnectionException ex)
            {
                ConnectionException error = ex;
                throw new MelmeTroException(error);
            }
        }
        
        public string GetHostKey()
        {
            System.ICloneable value = this.adapter.GetChannel().GetValue();
            return ((string)(value));
        }
        
        public void SetHostKey(string value)
        {
            try
            {
                this.adapter.GetChannel().SetImageHeight(value);
            }
            catch (ConnectionException ex)
            {
                ConnectionException error = ex;
                throw new MelmeTroException(error);
            }
        }
        
        public string GetProxyHost()
        {
            System.Collections.Generic.IEnumerable<char> value = this.adapter.GetChannel().GetImageLink();
            return ((string)(value));
        }
        
        public void SetProxyHost(string value)
        {
            try
            {
                this.adapter.GetChannel().SetImageLink(value);
            }
            catch (ConnectionException ex)
            {
                ConnectionException error = ex;
                throw new MelmeTroException(error);
            }
        }
        
        public string GetProxyUser()
        {
            System.IEquatable<string> value = this.adapter.GetChannel().GetImageTitle();
            return ((string)(value));
        }
        
        public void SetProxyUser(string value)
        {
            try
            {
                this.adapter.GetChannel().SetImageTitle(value);
            }
            catch (ConnectionException ex)
            {
                ConnectionException error = ex;
                throw new MelmeTroException(error);
            }
        }
        
        public string GetProxyPassword()
        {
            System.IEquatable<string> value = this.adapter.GetChannel().GetImageUrl();
            return ((string)(value));
        }
        
        public void SetProxyPassword(string value)
        {
            try
            {
                this.adapter.GetChannel().GetPathValue(value);
            }
            catch (ConnectionException ex)
            {
                ConnectionException error = ex;
                throw new MelmeTroException(error);
            }
        }
        
        public string GetProxyDomain()
        {
            System.ICloneable value = this.adapter.GetChannel().GetImageWidth();
            return ((string)(value));
        }
        
        public void SetProxyDomain(string value)
        {
            try
            {
                this.adapter.GetChannel().SetImageWidth(value);
            }
            catch (ConnectionException ex)
            {
                ConnectionException error = ex;
                throw new MelmeTroException(error);
            }
        }
        
        public string GetProxyRealm()
        {
            System.IConvertible value = this.adapter.GetChannel().GetLanguage();
            return ((string)(value));
        }
        
        public void SetProxyRealm(string value)
        {
            try
            {
                this.adapter.GetChannel().SetLanguage(value);
            }
            catch (ConnectionException ex)
            {
                ConnectionException error = ex;
                throw new MelmeTroException(error);
            }
        }
        
        public string GetSslProvider()
        {
            object value = this.adapter.GetChannel().GetLastBuildDate();
            return ((string)(value));
        }
        
        public void SetSslProvider(string value)
        {
            try
            {
                this.adapter.GetChannel().SetLastBuildDate(value);
            }
            catch (ConnectionException ex)
            {
                ConnectionException error = ex;
                throw new MelmeTroException(error);
            }
        }
        
        public string GetCipherList()
        {
            System.IComparable<string> value = this.adapter.GetChannel().GetLink();
            return ((string)(value));
        }
        
        public void SetCipherList(string value)
        {
            try
            {
                this.adapter.GetChannel().SetLink(value);
            }
            catch (ConnectionException ex)
            {
                ConnectionException error = ex;
                throw new MelmeTroException(error);
            }
        }
        
        public string GetSshAlgorithms()
        {
            object value = this.adapter.GetChannel().GetManagingEditor();
            return ((string)(value));
        }
        
        public void SetSshAlgorithms(string value)
        {
            try
            {
                this.adapter.GetChannel().SetManagingEditor(value);
            }
            catch (ConnectionException ex)
            {
                ConnectionException error = ex;
                throw new MelmeTroException(error);
            }
        }
        
        public string GetKexAlgorithms()
        {
            System.IConvertible value = this.adapter.GetChannel().GetPubDate();
            return ((string)(value));
        }
        
        public void SetKexAlgorithms(string value)
        {
            try
            {
                this.adapter.GetChannel().SetPubDate(value);
            }
            catch (ConnectionException ex)
            {
                ConnectionException error = ex;
                throw new MelmeTroException(error);
            }
        }
        
        public string GetCompression()
        {
            System.ICloneable value = this.adapter.GetChannel().GetSkipDays();
            return ((string)(value));
        }
        
        public void SetCompression(string value)
        {
            try
            {
                this.adapter.GetChannel().SetSkipDays(value);
            }
            catch (ConnectionException ex)
            {
                ConnectionException error = ex;
                throw new MelmeTroException(error);
            }
        }
        
        public string GetKeepAliveTag()
        {
            System.ICloneable value = this.adapter.GetChannel().GetSkipHours();
            return ((string)(value));
        }
        
        public void SetKeepAliveTag(string value)
        {
            try
            {
                this.adapter.GetChannel().SetSkipHours(value);
            }
            catch (ConnectionException ex)
            {
                ConnectionException error = ex;
                throw new MelmeTroException(error);
            }
        }
        
        public string GetLocalDirectory()
        {
            System.Collections.IEnumerable value = this.adapter.GetChannel().GetTitle();
            return ((string)(value));
        }
        
        public void SetLocalDirectory(string value)
        {
            try
            {
                this.adapter.GetChannel().SetTitle(value);
            }
            catch (ConnectionException ex)
            {
                ConnectionException error = ex;
                throw new MelmeTroException(error);
            }
        }
        
        public string GetRemoteDirectory()
        {
            object value = this.adapter.GetChannel().GetTtl();
            return ((string)(value));
        }
        
        public void SetRemoteDirectory(string value)
        {
            try
            {
                this.adapter.GetChannel().SetTtl(value);
            }
            catch (ConnectionException ex)
            {
                ConnectionException error = ex;
                throw new MelmeTroException(error);
            }
        }
        
        public string GetTransferMode()
        {
            System.Collections.Generic.IEnumerable<char> value = this.adapter.GetChannel().GetWebMaster();
            return ((string)(value));
        }
        
        public void SetTransferMode(string value)
        {
            try
            {
                this.adapter.GetChannel().SetWebMaster(value);
            }
            catch (ConnectionException ex)
            {
                ConnectionException error = ex;
                throw new MelmeTroException(error);
            }
        }
        
        public bool GetRequireTls()
        {
            bool value = this.adapter.IsSessionConnected();
            return value;
        }
        
        public void SetRequireTls(bool value)
        {
            try
            {
                this.adapter.SetRequestConnected(value);
            }
            catch (ConnectionException ex)
            {
                ConnectionException error = ex;
                throw new MelmeTroException(error);
            }
        }
        
        public void RemoveEntry(int index)
        {
            BusException.RemoveItemAt<ArrayList>(this.adapter.GetRequestCookies(), index, 'Ŵ', 'Ĳ');
        }
        
        public void ClearEntries()
        {
            ListClearer.ClearList<ArrayList>(this.adapter.GetRequestCookies(), '\u00AD', 'þ');
        }
        
        public void AddDefaultEntry()
        {
            SessionHandler.CollectState<ArrayList, object>(this.adapter.GetRequestCookies(), new Cookie(), 684, 713);
        }
        
        public void AddEntry(string name, string value)
        {
            SessionHandler.CollectState<ArrayList, object>(this.adapter.GetRequestCookies(), new Cookie(name, value), 146, 247);
        }
        
        public int GetEntryCount()
        {
            int value = Pop3Connection.CountItems<ArrayList>(this.adapter.GetRequestCookies(), 142, 'Â');
            return value;
        }
        
        public string GetEntryName(int index)
        {
            System.Collections.IEnumerable value = ((Cookie)(ListItemGetter.x<ArrayList>(this.adapter.GetRequestCookies(), index, 'ä', 213))).GetDomain();
            return ((string)(value));
        }
        
        public string GetEntryValue(int index)
        {
            System.Collections.Generic.IEnumerable<char> value = ((Cookie)(ListItemGetter.x<ArrayList>(this.adapter.GetRequestCookies(), index, 'ȥ', 532))).GetExpires();
            return ((string)(value));
        }
        
        public string GetEntryDescription(int index)
        {
            System.Collections.Generic.IEnumerable<char> value = ((Cookie)(ListItemGetter.x<ArrayList>(this.adapter.GetRequestCookies(), index, 'Ĺ', 264))).GetName();
            return ((string)(value));
        }
        
        public void SetEntryValue(int index, string value)
        {
            try
            {
                ((Cookie)(ListItemGetter.x<ArrayList>(this.adapter.GetRequestCookies(), index, 'ȯ', 542))).SetName(value);
            }
            catch (ConnectionException ex)
            {
                ConnectionException error = ex;
                throw new MelmeTroException(error);
            }
        }
        
        public string GetEntryKind(int index)
        {
            object value = ((Cookie)(ListItemGetter.x<ArrayList>(this.adapter.GetRequestCookies(), index, '\u0346', 887))).GetFrameworkLabel();
            return ((string)(value));
        }
        
        public bool IsEntryEnabled(int index)
        {
            bool value = ((Cookie)(ListItemGetter.x<ArrayList>(this.adapter.GetRequestCookies(), index, 'Ű', 321))).GetSecure();
            return value;
        }
        
        public string GetEntryTag(int index)
        {
            System.IConvertible value = ((Cookie)(ListItemGetter.x<ArrayList>(this.adapter.GetRequestCookies(), index, 'þ', 207))).GetValue();
            return ((string)(value));
        }
        
        public void SetEntryTag(int index, string value)
        {
            try
            {
                ((Cookie)(ListItemGetter.x<ArrayList>(this.adapter.GetRequestCookies(), index, 'Ϛ', 1003))).SetValue(value);
            }
            catch (ConnectionException ex)
            {
                ConnectionException error = ex;
                throw new MelmeTroException(error);
            }
        }
        
        public void ResetRequest()
        {
            try
            {
                this.adapter.ApplyFirewallSettings(new FirewallSettings());
            }
            catch (ConnectionException ex)
            {
                ConnectionException error = ex;
                throw new MelmeTroException(error);
            }
        }
        
        public bool IsTraceEnabled()
        {
            bool value = this.adapter.GetFirewallConfig().GetFrameworkLabel();
            return value;
        }
        
        public void SetTraceEnabled(bool value)
        {
            try
            {
                this.adapter.GetFirewallConfig().SetAutoDetect(value);
            }
            catch (ConnectionException ex)
            {
                ConnectionException error = ex;
                throw new MelmeTroException(error);
            }
        }
        
        public int GetTraceLevel()
        {
            int value = this.adapter.GetFirewallConfig().GetFirewallType();
            return value;
        }
        
        public string GetTraceLevelName()
        {
            try
            {
                int value = this.GetTraceLevel();

                switch (value)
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
                        throw new ConnectionException("The Enum value \'" + value + "\' is invalid.");
                }
            }
            catch (ConnectionException ex)
            {
                ConnectionException error = ex;
                throw new MelmeTroException(error);
            }
        }
        
        public void SetTraceLevel(int value)
        {
            try
            {
                this.adapter.GetFirewallConfig().SetFirewallType(value);
            }
            catch (ConnectionException ex)
            {
                ConnectionException error = ex;
                throw new MelmeTroException(error);
            }
        }
        
        public void SetTraceLevelByName(string value)
        {
            try
            {
                if ((value == null))
                {
                    throw new ConnectionException("The Enum string value can\'t be null.");
                }
                
                System.Collections.Generic.IEnumerable<char> parsed = EnumParser.TrimText<string>(value, 196, 205);
                if ((parsed is string))
                {
                    if ((MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(((string)(parsed)), "NONE", 'Ò', 'ï') == true))
                    {
                        this.SetTraceLevel(0);
                        return;
                    }
                    else
                    {
                        if ((MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(((string)(parsed)), "TUNNEL", 'Ω', 'Δ') == true))
                        {
                            this.SetTraceLevel(1);
                            return;
                        }
                        else
                        {
                            if ((MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(((string)(parsed)), "SOCKS4", '¼', '\u0081') == true))
                            {
                                this.SetTraceLevel(2);
                                return;
                            }
                            else
                            {
                                if ((MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(((string)(parsed)), "SOCKS5", 'Å', 'ø') == true))
                                {
                                    this.SetTraceLevel(3);
                                    return;
                                }
                            }
                        }
                    }
                }
                throw new ConnectionException(("The Enum string value \'" 
                                + (value + "\' is invalid.")));
            }
            catch (ConnectionException ex)
            {
                ConnectionException error = ex;
                throw new MelmeTroException(error);
            }
        }
        
        public string GetTraceFile()
        {
            System.IEquatable<string> value = this.adapter.GetFirewallConfig().GetHost();
            return ((string)(value));
        }
        
        public void SetTraceFile(string value)
        {
            try
            {
                this.adapter.GetFirewallConfig().SetHost(value);
            }
            catch (ConnectionException ex)
            {
                ConnectionException error = ex;
                throw new MelmeTroException(error);
            }
        }
        
        public string GetTraceDirectory()
        {
            System.IComparable value = this.adapter.GetFirewallConfig().GetPassword();
            return ((string)(value));
        }
        
        public void SetTraceDirectory(string value)
        {
            try
            {
                this.adapter.GetFirewallConfig().SetPassword(value);
            }
            catch (ConnectionException ex)
            {
                ConnectionException error = ex;
                throw new MelmeTroException(error);
            }
        }
        
        public int GetTraceMaxSize()
        {
            int value = this.adapter.GetFirewallConfig().GetPort();
            return value;
        }
        
        public void SetTraceMaxSize(int value)
        {
            try
            {
                this.adapter.GetFirewallConfig().SetPort(value);
            }
            catch (ConnectionException ex)
            {
                ConnectionException error = ex;
                throw new MelmeTroException(error);
            }
        }
        
        public string GetTraceFormat()
        {
            System.IEquatable<string> value = this.adapter.GetFirewallConfig().GetUser();
            return ((string)(value));
        }
        
        public void SetTraceFormat(string value)
        {
            try
            {
                this.adapter.GetFirewallConfig().SetUser(value);
            }
            catch (ConnectionException ex)
            {
                ConnectionException error = ex;
                throw new MelmeTroException(error);
            }
        }
        
        public int GetRedirectPolicy()
        {
            int value = this.adapter.GetRedirectPolicy();
            return value;
        }
        
        public string GetRedirectPolicyName()
        {
            try
            {
                int value = this.GetRedirectPolicy();

                switch (value)
                {
                    case 0:
                        return "NEVER";
                    case 1:
                        return "ALWAYS";
                    case 2:
                        return "SAME_SCHEME";
                    default:
                        throw new ConnectionException("The Enum value \'" + value + "\' is invalid.");
                }
            }
            catch (ConnectionException ex)
            {
                ConnectionException error = ex;
                throw new MelmeTroException(error);
            }
        }
        
        public void SetRedirectPolicy(int value)
        {
            try
            {
                this.adapter.SetRedirectPolicy(value);
            }
            catch (ConnectionException ex)
            {
                ConnectionException error = ex;
                throw new MelmeTroException(error);
            }
        }
        
        public void SetRedirectPolicyByName(string value)
        {
            try
            {
                if ((value == null))
                {
                    throw new ConnectionException("The Enum string value can\'t be null.");
                }
                
                object parsed = EnumParser.TrimText<string>(value, 225, 232);
                if ((parsed is string))
                {
                    if ((MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(((string)(parsed)), "NEVER", 'Ƽ', 'Ɓ') == true))
                    {
                        this.SetRedirectPolicy(0);
                        return;
                    }
                    else
                    {
                        if ((MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(((string)(parsed)), "ALWAYS", '\u0344', '\u0379') == true))
                        {
                            this.SetRedirectPolicy(1);
                            return;
                        }
                        else
                        {
                            if ((MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>((parsed as string), "SAME_SCHEME", 'ƶ', 'Ƌ') == true))
                            {
                                this.SetRedirectPolicy(2);
                                return;
                            }
                        }
                    }
                }
                throw new ConnectionException(("The Enum string value \'" 
                                + (value + "\' is invalid.")));
            }
            catch (ConnectionException ex)
            {
                ConnectionException error = ex;
                throw new MelmeTroException(error);
            }
        }
        
        public bool IsAutoRedirect()
        {
            bool value = this.adapter.IsRequestIdle();
            return value;
        }
        
        public string GetRedirectUrl()
        {
            System.IComparable<string> value = this.adapter.GetRequestIfModifiedSince();
            return ((string)(value));
        }
        
        public void SetRedirectUrl(string value)
        {
            try
            {
                this.adapter.SetRequestIfModifiedSince(value);
            }
            catch (ConnectionException ex)
            {
                ConnectionException error = ex;
                throw new MelmeTroException(error);
            }
        }
        
        public void RemoveRedirectRule(int index)
        {
            BusException.RemoveItemAt<ArrayList>(this.adapter.GetItems(), index, 'ȷ', 'ɱ');
        }
        
        public void ClearRedirectRules()
        {
            ListClearer.ClearList<ArrayList>(this.adapter.GetItems(), '?', 'l');
        }
        
        public void AddRedirectRule()
        {
            SessionHandler.CollectState<ArrayList, object>(this.adapter.GetItems(), new RssItem(), 74, 47);
        }
        
        public void AddRedirectRuleEntry(string first, string second)
        {
            SessionHandler.CollectState<ArrayList, object>(this.adapter.GetItems(), new RssItem(first, second), 89, 60);
        }
        
        public int GetRedirectRuleCount()
        {
            int value = Pop3Connection.CountItems<ArrayList>(this.adapter.GetItems(), 165, 'é');
            return value;
        }
        
        public string GetRedirectRuleSource(int index)
        {
            System.IComparable value = ((RssItem)(ListItemGetter.x<ArrayList>(this.adapter.GetItems(), index, 'ƛ', 426))).GetAuthor();
            return ((string)(value));
        }
        
        public void SetRedirectRuleSource(int index, string value)
        {
            try
            {
                ((RssItem)(ListItemGetter.x<ArrayList>(this.adapter.GetItems(), index, 'Γ', 930))).SetAuthor(value);
            }
            catch (ConnectionException ex)
            {
                ConnectionException error = ex;
                throw new MelmeTroException(error);
            }
        }
        
        public string GetRedirectRuleTarget(int index)
        {
            System.IComparable<string> value = ((RssItem)(ListItemGetter.x<ArrayList>(this.adapter.GetItems(), index, 'Ƙ', 425))).GetCategory();
            return ((string)(value));
        }
        
        public void SetRedirectRuleTarget(int index, string value)
        {
            try
            {
                ((RssItem)(ListItemGetter.x<ArrayList>(this.adapter.GetItems(), index, 'ǽ', 460))).SetCategory(value);
            }
            catch (ConnectionException ex)
            {
                ConnectionException error = ex;
                throw new MelmeTroException(error);
            }
        }
        
        public string GetRedirectRuleNote(int index)
        {
            System.ICloneable value = ((RssItem)(ListItemGetter.x<ArrayList>(this.adapter.GetItems(), index, 'ũ', 344))).GetCategoryDomain();
            return ((string)(value));
        }
        
        public void SetRedirectRuleNote(int index, string value)
        {
            try
            {
                ((RssItem)(ListItemGetter.x<ArrayList>(this.adapter.GetItems(), index, 'Š', 337))).SetCategoryDomain(value);
            }
            catch (ConnectionException ex)
            {
                ConnectionException error = ex;
                throw new MelmeTroException(error);
            }
        }
        
        public string GetRedirectRulePattern(int index)
        {
            System.IComparable value = ((RssItem)(ListItemGetter.x<ArrayList>(this.adapter.GetItems(), index, '\u034E', 895))).GetComments();
            return ((string)(value));
        }
        
        public void SetRedirectRulePattern(int index, string value)
        {
            try
            {
                ((RssItem)(ListItemGetter.x<ArrayList>(this.adapter.GetItems(), index, 'ȟ', 558))).SetComments(value);
            }
            catch (ConnectionException ex)
            {
                ConnectionException error = ex;
                throw new MelmeTroException(error);
            }
        }
        
        public string GetRedirectRuleScheme(int index)
        {
            System.IEquatable<string> value = ((RssItem)(ListItemGetter.x<ArrayList>(this.adapter.GetItems(), index, '\u02F3', 706))).GetDescription();
            return ((string)(value));
        }
        
        public void SetRedirectRuleScheme(int index, string value)
        {
            try
            {
                ((RssItem)(ListItemGetter.x<ArrayList>(this.adapter.GetItems(), index, 'Ͼ', 975))).SetDescription(value);
            }
            catch (ConnectionException ex)
            {
                ConnectionException error = ex;
                throw new MelmeTroException(error);
            }
        }
        
        public string GetRedirectRuleHost(int index)
        {
            System.IConvertible value = ((RssItem)(ListItemGetter.x<ArrayList>(this.adapter.GetItems(), index, '\u0343', 882))).GetEnclosureLength();
            return ((string)(value));
        }
        
        public void SetRedirectRuleHost(int index, string value)
        {
            try
            {
                ((RssItem)(ListItemGetter.x<ArrayList>(this.adapter.GetItems(), index, '\u0315', 804))).SetEnclosureLength(value);
            }
            catch (ConnectionException ex)
            {
                ConnectionException error = ex;
                throw new MelmeTroException(error);
            }
        }
        
        public string GetRedirectRulePort(int index)
        {
            System.IComparable<string> value = ((RssItem)(ListItemGetter.x<ArrayList>(this.adapter.GetItems(), index, 'ƭ', 412))).GetEnclosureType();
            return ((string)(value));
        }
        
        public void SetRedirectRulePort(int index, string value)
        {
            try
            {
                ((RssItem)(ListItemGetter.x<ArrayList>(this.adapter.GetItems(), index, 'ù', 200))).FindChild(value);
            }
            catch (ConnectionException ex)
            {
                ConnectionException error = ex;
                throw new MelmeTroException(error);
            }
        }
        
        public string GetRedirectRuleMethod(int index)
        {
            object value = ((RssItem)(ListItemGetter.x<ArrayList>(this.adapter.GetItems(), index, '|', 77))).GetEnclosureUrl();
            return ((string)(value));
        }
        
        public void SetRedirectRuleMethod(int index, string value)
        {
            try
            {
                ((RssItem)(ListItemGetter.x<ArrayList>(this.adapter.GetItems(), index, 'õ', 196))).SetEnclosureUrl(value);
            }
            catch (ConnectionException ex)
            {
                ConnectionException error = ex;
                throw new MelmeTroException(error);
            }
        }
        
        public string GetRedirectRuleHeader(int index)
        {
            System.ICloneable value = ((RssItem)(ListItemGetter.x<ArrayList>(this.adapter.GetItems(), index, 'ɐ', 609))).GetGuid();
            return ((string)(value));
        }
        
        public void SetRedirectRuleHeader(int index, string value)
        {
            try
            {
                ((RssItem)(ListItemGetter.x<ArrayList>(this.adapter.GetItems(), index, 'ʷ', 646))).SetGuid(value);
            }
            catch (ConnectionException ex)
            {
                ConnectionException error = ex;
                throw new MelmeTroException(error);
            }
        }
        
        public bool IsRedirectRuleEnabled(int index)
        {
            bool value = ((RssItem)(ListItemGetter.x<ArrayList>(this.adapter.GetItems(), index, 'ϕ', 996))).IsGuidPermaLink();
            return value;
        }
        
        public void SetRedirectRuleEnabled(int index, bool value)
        {
            try
            {
                ((RssItem)(ListItemGetter.x<ArrayList>(this.adapter.GetItems(), index, 'Ƹ', 393))).SetGuidIsPermaLink(value);
            }
            catch (ConnectionException ex)
            {
                ConnectionException error = ex;
                throw new MelmeTroException(error);
            }
        }
        
        public string GetRedirectRuleComment(int index)
        {
            object value = ((RssItem)(ListItemGetter.x<ArrayList>(this.adapter.GetItems(), index, 'Ö', 231))).GetRenderedXml();
            return ((string)(value));
        }
        
        public void SetRedirectRuleComment(int index, string value)
        {
            try
            {
                ((RssItem)(ListItemGetter.x<ArrayList>(this.adapter.GetItems(), index, 'ˮ', 735))).LoadXml(value);
            }
            catch (ConnectionException ex)
            {
                ConnectionException error = ex;
                throw new MelmeTroException(error);
            }
        }
        
        public string GetRedirectRuleLabel(int index)
        {
            object value = ((RssItem)(ListItemGetter.x<ArrayList>(this.adapter.GetItems(), index, '\u032F', 798))).GetLink();
            return ((string)(value));
        }
        
        public void SetRedirectRuleLabel(int index, string value)
        {
            try
            {
                ((RssItem)(ListItemGetter.x<ArrayList>(this.adapter.GetItems(), index, 'ϛ', 1002))).SetLink(value);
            }
            catch (ConnectionException ex)
            {
                ConnectionException error = ex;
                throw new MelmeTroException(error);
            }
        }
        
        public string GetRedirectRuleOwner(int index)
        {
            System.IComparable<string> value = ((RssItem)(ListItemGetter.x<ArrayList>(this.adapter.GetItems(), index, 'i', 88))).GetPubDate();
            return ((string)(value));
        }
        
        public void SetRedirectRuleOwner(int index, string value)
        {
            try
            {
                ((RssItem)(ListItemGetter.x<ArrayList>(this.adapter.GetItems(), index, '\u0008', 57))).SetPubDate(value);
            }
            catch (ConnectionException ex)
            {
                ConnectionException error = ex;
                throw new MelmeTroException(error);
            }
        }
        
        public string GetRedirectRuleGroup(int index)
        {
            System.Collections.Generic.IEnumerable<char> value = ((RssItem)(ListItemGetter.x<ArrayList>(this.adapter.GetItems(), index, 'ΰ', 897))).GetSource();
            return ((string)(value));
        }
        
        public void SetRedirectRuleGroup(int index, string value)
        {
            try
            {
                ((RssItem)(ListItemGetter.x<ArrayList>(this.adapter.GetItems(), index, 'Ƅ', 437))).SetSource(value);
            }
            catch (ConnectionException ex)
            {
                ConnectionException error = ex;
                throw new MelmeTroException(error);
            }
        }
        
        public string GetRedirectRuleKind(int index)
        {
            System.ICloneable value = ((RssItem)(ListItemGetter.x<ArrayList>(this.adapter.GetItems(), index, 'Ġ', 273))).GetSourceUrl();
            return ((string)(value));
        }
        
        public void SetRedirectRuleKind(int index, string value)
        {
            try
            {
                ((RssItem)(ListItemGetter.x<ArrayList>(this.adapter.GetItems(), index, 'ȡ', 528))).SetSourceUrl(value);
            }
            catch (ConnectionException ex)
            {
                ConnectionException error = ex;
                throw new MelmeTroException(error);
            }
        }
        
        public string GetRedirectRuleRegion(int index)
        {
            System.IComparable value = ((RssItem)(ListItemGetter.x<ArrayList>(this.adapter.GetItems(), index, '!', 16))).GetTitle();
            return ((string)(value));
        }
        
        public void SetRedirectRuleRegion(int index, string value)
        {
            try
            {
                ((RssItem)(ListItemGetter.x<ArrayList>(this.adapter.GetItems(), index, '\u0099', 168))).SetTitle(value);
            }
            catch (ConnectionException ex)
            {
                ConnectionException error = ex;
                throw new MelmeTroException(error);
            }
        }
        
        public string GetDefaultRedirectRule()
        {
            System.IComparable value = ((TransferConnection)this.adapter).GetTargetFilePath();
            return ((string)(value));
        }
        
        public void SetDefaultRedirectRule(string value)
        {
            try
            {
                ((TransferConnection)this.adapter).SetTargetFilePath(value);
            }
            catch (ConnectionException ex)
            {
                ConnectionException error = ex;
                throw new MelmeTroException(error);
            }
        }
        
        public string GetRedirectScope()
        {
            object value = this.adapter.GetLocalHost();
            return ((string)(value));
        }
        
        public void SetRedirectScope(string value)
        {
            try
            {
                this.adapter.SetLocalHost(value);
            }
            catch (ConnectionException ex)
            {
                ConnectionException error = ex;
                throw new MelmeTroException(error);
            }
        }
        
        public void RemoveRedirectScopeEntry(int index)
        {
            BusException.RemoveItemAt<ArrayList>(this.adapter.GetChannelProperties(), index, 'ƍ', 'ǋ');
        }
        
        public void ClearRedirectScope()
        {
            ListClearer.ClearList<ArrayList>(this.adapter.GetChannelProperties(), 'À', '\u0093');
        }
        
        public void AddRedirectScope()
        {
            SessionHandler.CollectState<ArrayList, object>(this.adapter.GetChannelProperties(), new XmlAttribute(), 147, 246);
        }
        
        public void AddRedirectScopeEntry(string name, string value)
        {
            SessionHandler.CollectState<ArrayList, object>(this.adapter.GetChannelProperties(), new XmlAttribute(name, value), 947, 982);
        }
        
        public int GetRedirectScopeCount()
        {
            int value = Pop3Connection.CountItems<ArrayList>(this.adapter.GetChannelProperties(), 983, 'Λ');
            return value;
        }
        
        public string GetRedirectScopeItem(int index)
        {
            object value = ((XmlAttribute)(ListItemGetter.x<ArrayList>(this.adapter.GetChannelProperties(), index, '\u0301', 816))).GetName();
            return ((string)(value));
        }
        
        public void SetRedirectScopeItem(int index, string value)
        {
            try
            {
                ((XmlAttribute)(ListItemGetter.x<ArrayList>(this.adapter.GetChannelProperties(), index, 'ɱ', 576))).SetName(value);
            }
            catch (ConnectionException ex)
            {
                ConnectionException error = ex;
                throw new MelmeTroException(error);
            }
        }
        
        public string GetRedirectScopeLabel(int index)
        {
            System.IComparable value = ((XmlAttribute)(ListItemGetter.x<ArrayList>(this.adapter.GetChannelProperties(), index, 'O', 126))).GetValue();
            return ((string)(value));
        }
        
        public void SetRedirectScopeLabel(int index, string value)
        {
            try
            {
                ((XmlAttribute)(ListItemGetter.x<ArrayList>(this.adapter.GetChannelProperties(), index, 'ž', 335))).SetValue(value);
            }
            catch (ConnectionException ex)
            {
                ConnectionException error = ex;
                throw new MelmeTroException(error);
            }
        }
        
        public string GetConnectionAlias()
        {
            System.IComparable<string> value = this.adapter.GetExtraHeaders();
            return ((string)(value));
        }
        
        public void SetConnectionAlias(string value)
        {
            try
            {
                this.adapter.SetExtraHeaders(value);
            }
            catch (ConnectionException ex)
            {
                ConnectionException error = ex;
                throw new MelmeTroException(error);
            }
        }
        
        public int GetConnectionSlotCount()
        {
            int value = Pop3Connection.CountItems<ArrayList>(this.adapter.GetParameters(), 720, 'ʜ');
            return value;
        }
        
        public string GetConnectionSlotName(int index)
        {
            System.Collections.Generic.IEnumerable<char> value = ((TextAccumulator2)(ListItemGetter.x<ArrayList>(this.adapter.GetParameters(), index, '¡', 144))).GetFrameworkLabel();
            return ((string)(value));
        }
        
        public void SetConnectionSlotName(int index, string value)
        {
            try
            {
                ((TextAccumulator2)(ListItemGetter.x<ArrayList>(this.adapter.GetParameters(), index, '\u0083', 178))).SetText(value);
            }
            catch (ConnectionException ex)
            {
                ConnectionException error = ex;
                throw new MelmeTroException(error);
            }
        }
        
        public string GetConnectionSlotValue(int index)
        {
            System.IConvertible value = ((TextAccumulator2)(ListItemGetter.x<ArrayList>(this.adapter.GetParameters(), index, 'ƴ', 389))).GetBuffer();
            return ((string)(value));
        }
        
        public void SetConnectionSlotValue(int index, string value)
        {
            try
            {
                ((TextAccumulator2)(ListItemGetter.x<ArrayList>(this.adapter.GetParameters(), index, 'ŭ', 348))).SetBuffer(value);
            }
            catch (ConnectionException ex)
            {
                ConnectionException error = ex;
                throw new MelmeTroException(error);
            }
        }
        
        public string GetLocalAddress()
        {
            System.IConvertible value = this.adapter.GetRequestPassword();
            return ((string)(value));
        }
        
        public void SetLocalAddress(string value)
        {
            try
            {
                this.adapter.SetRequestPassword(value);
            }
            catch (ConnectionException ex)
            {
                ConnectionException error = ex;
                throw new MelmeTroException(error);
            }
        }
        
        public void AddAddressRule()
        {
            try
            {
                this.adapter.SetRequestProxy(new ProxySettings2());
            }
            catch (ConnectionException ex)
            {
                ConnectionException error = ex;
                throw new MelmeTroException(error);
            }
        }
        
        public void AddAddressRuleEntry(string server, int port)
        {
            try
            {
                this.adapter.SetRequestProxy(new ProxySettings2(server, port));
            }
            catch (ConnectionException ex)
            {
                ConnectionException error = ex;
                throw new MelmeTroException(error);
            }
        }
        
        public void AddAddressRuleFull(string server, int port, string user, string password)
        {
            try
            {
                this.adapter.SetRequestProxy(new ProxySettings2(server, port, user, password));
            }
            catch (ConnectionException ex)
            {
                ConnectionException error = ex;
                throw new MelmeTroException(error);
            }
        }
        
        public int GetProxyAuthType()
        {
            int value = this.adapter.GetRequestProxy().GetFrameworkLabel();
            return value;
        }
        
        public string GetProxyAuthTypeName()
        {
            try
            {
                int value = this.GetProxyAuthType();

                switch (value)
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
                    default:
                        throw new ConnectionException("The Enum value \'" + value + "\' is invalid.");
                }
            }
            catch (ConnectionException ex)
            {
                ConnectionException error = ex;
                throw new MelmeTroException(error);
            }
        }
        
        public void SetProxyAuthType(int value)
        {
            try
            {
                this.adapter.GetRequestProxy().SetStatus(value);
            }
            catch (ConnectionException ex)
            {
                ConnectionException error = ex;
                throw new MelmeTroException(error);
            }
        }
        
        public void SetProxyAuthTypeName(string value)
        {
            try
            {
                if ((value == null))
                {
                    throw new ConnectionException("The Enum string value can\'t be null.");
                }
                
                System.Collections.IEnumerable parsed = EnumParser.TrimText<string>(value, 142, 135);
                if (parsed is string)
                {
                    if ((LookupTables.LookupTable283 == null))
                    {
                        Dictionary<string, int> dictionary = new Dictionary<string, int>(6);
                        dictionary.Add("BASIC", 0);
                        dictionary.Add("DIGEST", 1);
                        dictionary.Add("PROPRIETARY", 2);
                        dictionary.Add("NONE", 3);
                        dictionary.Add("NTLM", 4);
                        dictionary.Add("NEGOTIATE", 5);
                        LookupTables.LookupTable283 = dictionary;
                    }

                    int code;
                    if ((LookupTables.LookupTable283.TryGetValue((string)parsed, out code) == true))
                    {
                        switch (code)
                        {
                            case 0:
                                this.SetProxyAuthType(0);
                                return;
                            case 1:
                                this.SetProxyAuthType(1);
                                return;
                            case 2:
                                this.SetProxyAuthType(2);
                                return;
                            case 3:
                                this.SetProxyAuthType(3);
                                return;
                            case 4:
                                this.SetProxyAuthType(4);
                                return;
                            case 5:
                                this.SetProxyAuthType(5);
                                return;
                        }
                    }
                }
                throw new ConnectionException(("The Enum string value \'" 
                                + (value + "\' is invalid.")));
            }
            catch (ConnectionException ex)
            {
                ConnectionException error = ex;
                throw new MelmeTroException(error);
            }
        }
        
        public bool IsProxyAuthEnabled()
        {
            bool value = this.adapter.GetRequestProxy().IsEnabled();
            return value;
        }
        
        public void SetProxyAuthEnabled(bool value)
        {
            try
            {
                this.adapter.GetRequestProxy().SetEnabled(value);
            }
            catch (ConnectionException ex)
            {
                ConnectionException error = ex;
                throw new MelmeTroException(error);
            }
        }
        
        public string GetProxyAuthUser()
        {
            System.IEquatable<string> value = this.adapter.GetRequestProxy().GetPassword();
            return ((string)(value));
        }
        
        public void SetProxyAuthUser(string value)
        {
            try
            {
                this.adapter.GetRequestProxy().SetPassword(value);
            }
            catch (ConnectionException ex)
            {
                ConnectionException error = ex;
                throw new MelmeTroException(error);
            }
        }
        
        public int GetProxyPort()
        {
            int value = this.adapter.GetRequestProxy().GetPort();
            return value;
        }
        
        public void SetProxyPort(int value)
        {
            try
            {
                this.adapter.GetRequestProxy().SetPort(value);
            }
            catch (ConnectionException ex)
            {
                ConnectionException error = ex;
                throw new MelmeTroException(error);
            }
        }
        
        public string GetProxyHostName()
        {
            object value = this.adapter.GetRequestProxy().GetServerUrl();
            return ((string)(value));
        }
        
        public void SetProxyHostName(string value)
        {
            try
            {
                this.adapter.GetRequestProxy().SetServerUrl(value);
            }
            catch (ConnectionException ex)
            {
                ConnectionException error = ex;
                throw new MelmeTroException(error);
            }
        }
        
        public int GetProxyType()
        {
            int value = this.adapter.GetRequestProxy().GetMode();
            return value;
        }
        
        public string GetProxyTypeName()
        {
            try
            {
                int value = this.GetProxyType();

                switch (value)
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
                        throw new ConnectionException("The Enum value \'" + value + "\' is invalid.");
                }
            }
            catch (ConnectionException ex)
            {
                ConnectionException error = ex;
                throw new MelmeTroException(error);
            }
        }
        
        public void SetProxyType(int value)
        {
            try
            {
                this.adapter.GetRequestProxy().SetMode(value);
            }
            catch (ConnectionException ex)
            {
                ConnectionException error = ex;
                throw new MelmeTroException(error);
            }
        }
        
        public void SetProxyTypeName(string value)
        {
            try
            {
                if ((value == null))
                {
                    throw new ConnectionException("The Enum string value can\'t be null.");
                }
                
                System.Collections.IEnumerable parsed = EnumParser.TrimText<string>(value, 41, 32);
                if ((parsed is string))
                {
                    if ((MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>((parsed as string), "AUTOMATIC", 'ƈ', 'Ƶ') == true))
                    {
                        this.SetProxyType(0);
                        return;
                    }
                    else
                    {
                        if ((MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>((parsed as string), "ALWAYS", 'I', 't') == true))
                        {
                            this.SetProxyType(1);
                            return;
                        }
                        else
                        {
                            if ((MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(((string)(parsed)), "NEVER", 'ʜ', 'ʡ') == true))
                            {
                                this.SetProxyType(2);
                                return;
                            }
                            else
                            {
                                if ((MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(((string)(parsed)), "TUNNEL", 'ϲ', 'Ϗ') == true))
                                {
                                    this.SetProxyType(3);
                                    return;
                                }
                            }
                        }
                    }
                }
                throw new ConnectionException(("The Enum string value \'" 
                                + (value + "\' is invalid.")));
            }
            catch (ConnectionException ex)
            {
                ConnectionException error = ex;
                throw new MelmeTroException(error);
            }
        }
        
        public string GetProxyBypassList()
        {
            System.ICloneable value = this.adapter.GetRequestProxy().GetUserName();
            return ((string)(value));
        }
        
        public void SetProxyBypassList(string value)
        {
            try
            {
                this.adapter.GetRequestProxy().SetUserName(value);
            }
            catch (ConnectionException ex)
            {
                ConnectionException error = ex;
                throw new MelmeTroException(error);
            }
        }
        
        public string GetProxyScript()
        {
            System.IComparable value = this.adapter.GetRequestReferer();
            return ((string)(value));
        }
        
        public void SetProxyScript(string value)
        {
            try
            {
                this.adapter.SetRequestReferer(value);
            }
            catch (ConnectionException ex)
            {
                ConnectionException error = ex;
                throw new MelmeTroException(error);
            }
        }
        
        public string GetProxyScriptPath()
        {
            System.IComparable<string> value = this.adapter.GetContent();
            return ((string)(value));
        }
        
        public void SetProxyScriptPath(string value)
        {
            try
            {
                this.adapter.SetContent(value);
            }
            catch (ConnectionException ex)
            {
                ConnectionException error = ex;
                throw new MelmeTroException(error);
            }
        }
        
        public int GetSshVersion()
        {
            int value = this.adapter.GetVersion();
            return value;
        }
        
        public string GetSshVersionName()
        {
            try
            {
                int value = this.GetSshVersion();

                switch (value)
                {
                    case 0:
                        return "VERSION_UNDEFINED";
                    case 1:
                        return "VERSION_091";
                    case 2:
                        return "VERSION_092";
                    case 3:
                        return "VERSION_200";
                    default:
                        throw new ConnectionException("The Enum value \'" + value + "\' is invalid.");
                }
            }
            catch (ConnectionException ex)
            {
                ConnectionException error = ex;
                throw new MelmeTroException(error);
            }
        }
        
        public void SetSshVersion(int value)
        {
            try
            {
                this.adapter.SetVersion(value);
            }
            catch (ConnectionException ex)
            {
                ConnectionException error = ex;
                throw new MelmeTroException(error);
            }
        }
        
        public void SetSshVersionName(string value)
        {
            try
            {
                if ((value == null))
                {
                    throw new ConnectionException("The Enum string value can\'t be null.");
                }
                
                System.Collections.Generic.IEnumerable<char> parsed = EnumParser.TrimText<string>(value, 109, 100);
                if ((parsed is string))
                {
                    if ((MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(((string)(parsed)), "VERSION_UNDEFINED", 'ƀ', 'ƽ') == true))
                    {
                        this.SetSshVersion(0);
                        return;
                    }
                    else
                    {
                        if ((MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>((parsed as string), "VERSION_091", 'Ʈ', 'Ɠ') == true))
                        {
                            this.SetSshVersion(1);
                            return;
                        }
                        else
                        {
                            if ((MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(((string)(parsed)), "VERSION_092", 'ŝ', 'Š') == true))
                            {
                                this.SetSshVersion(2);
                                return;
                            }
                            else
                            {
                                if ((MelmeTro.PortOps.SendFileOpBase.AreEqual<string, string>(((string)(parsed)), "VERSION_200", 'ƒ', 'Ư') == true))
                                {
                                    this.SetSshVersion(3);
                                    return;
                                }
                            }
                        }
                    }
                }
                throw new ConnectionException(("The Enum string value \'" 
                                + (value + "\' is invalid.")));
            }
            catch (ConnectionException ex)
            {
                ConnectionException error = ex;
                throw new MelmeTroException(error);
            }
        }
        
        public void AddKeyStoreEntry()
        {
            try
            {
                this.adapter.SetTrustedServerCertificate(new CertificateRecord());
            }
            catch (ConnectionException ex)
            {
                ConnectionException error = ex;
                throw new MelmeTroException(error);
            }
        }
        
        public void AddKeyStoreEntry(string encoded)
        {
            try
            {
                this.adapter.SetTrustedServerCertificate(new CertificateRecord(encoded));
            }
            catch (ConnectionException ex)
            {
                ConnectionException error = ex;
                throw new MelmeTroException(error);
            }
        }
        
        public void AddKeyStoreEntry(byte[] encoded)
        {
            try
            {
                this.adapter.SetTrustedServerCertificate(new CertificateRecord(encoded != null ? ((byte[])(SinkBase.CloneObject<Array>(encoded, 457, 'Ǆ'))) : null));
            }
            catch (ConnectionException ex)
            {
                ConnectionException error = ex;
                throw new MelmeTroException(error);
            }
        }
        
        public void AddKeyStoreEntryWithText(int storeType, string store, string password, string subject)
        {
            try
            {
                this.adapter.SetTrustedServerCertificate(new CertificateRecord(storeType, store, password, subject));
            }
            catch (ConnectionException ex)
            {
                ConnectionException error = ex;
                throw new MelmeTroException(error);
            }
        }
        
        public void AddKeyStoreEntryWithBlob(int storeType, string store, string password, byte[] encoded)
        {
            try
            {
                this.adapter.SetTrustedServerCertificate(new CertificateRecord(storeType, store, password, encoded != null ? ((byte[])(SinkBase.CloneObject<Array>(encoded, 254, 'ó'))) : null));
            }
            catch (ConnectionException ex)
            {
                ConnectionException error = ex;
                throw new MelmeTroException(error);
            }
        }
        
        public void AddKeyStoreEntryFromBlobKey(int storeType, byte[] store, string password, string subject)
        {
            try
            {
                this.adapter.SetTrustedServerCertificate(new CertificateRecord(storeType, store != null ? ((byte[])(SinkBase.CloneObject<Array>(store, 209, 'Ü'))) : null, password, subject));
            }
            catch (ConnectionException ex)
            {
                ConnectionException error = ex;
                throw new MelmeTroException(error);
            }
        }
        
        public void AddKeyStoreEntryFromBlobs(int storeType, byte[] store, string password, byte[] encoded)
        {
            try
            {
                this.adapter.SetTrustedServerCertificate(new CertificateRecord(storeType, store != null ? ((byte[])(SinkBase.CloneObject<Array>(store, 989, 'ϐ'))) : null, password, encoded != null ? ((byte[])(SinkBase.CloneObject<Array>(encoded, 682, 'ʧ'))) : null));
            }
            catch (ConnectionException ex)
            {
                ConnectionException error = ex;
                throw new MelmeTroException(error);
            }
        }
        
        public string GetBufferText()
        {
            System.Collections.Generic.IEnumerable<char> value = this.adapter.GetTrustedServerCertificate().GetValidFromText();
            return ((string)(value));
        }
        
        public byte[] GetBufferBytes()
        {
            System.Array value = this.adapter.GetTrustedServerCertificate().GetExportData();
            return ((byte[])(value));
        }
        
        public void SetBufferBytes(byte[] value)
        {
            try
            {
                this.adapter.GetTrustedServerCertificate().LoadFromData(value != null ? ((byte[])(SinkBase.CloneObject<Array>(value, 330, 'Ň'))) : null);
            }
            catch (ConnectionException ex)
            {
                ConnectionException error = ex;
                throw new MelmeTroException(error);
            }
        }
        
        public void WriteBufferSegment(byte[] buffer, int offset, int count)
        {
            try
            {
                this.adapter.GetTrustedServerCertificate().LoadFromData(EncodingHelper.SliceBytes(buffer, offset, count));
            }
            catch (ConnectionException ex)
            {
                ConnectionException error = ex;
                throw new MelmeTroException(error);
            }
        }
        
        public void SetBufferText(string value)
        {
            try
            {
                this.adapter.GetTrustedServerCertificate().LoadFromData(EncodingHelper.EncodeDefault(value));
            }
            catch (ConnectionException ex)
            {
                ConnectionException error = ex;
                throw new MelmeTroException(error);
            }
        }
        
        public string GetBufferName()
        {
            System.Collections.IEnumerable value = this.adapter.GetTrustedServerCertificate().GetValidToText();
            return ((string)(value));
        }
        
        public string GetBufferLabel()
        {
            object value = this.adapter.GetTrustedServerCertificate().GetEnhancedKeyUsage();
            return ((string)(value));
        }
        
        public void SetBufferLabel(string value)
        {
            try
            {
                this.adapter.GetTrustedServerCertificate().SetEnhancedKeyUsage(value);
            }
            catch (ConnectionException ex)
            {
                ConnectionException error = ex;
                throw new MelmeTroException(error);
            }
        }
        
        public string GetBufferTag()
        {
            System.IEquatable<string> value = this.adapter.GetTrustedServerCertificate().GetSshPublicKey();
            return ((string)(value));
        }
        
        public string GetBufferEncoding()
        {
            System.IConvertible value = this.adapter.GetTrustedServerCertificate().GetSerialNumber();
            return ((string)(value));
        }
        
        public string GetBufferMime()
        {
            System.Collections.IEnumerable value = this.adapter.GetTrustedServerCertificate().GetTextData();
            return ((string)(value));
        }
        
        public bool IsBufferEmpty()
        {
            bool value = this.adapter.GetTrustedServerCertificate().HasPrivateKey();
            return value;
        }
        
        public string GetBufferHash()
        {
            System.Collections.IEnumerable value = this.adapter.GetTrustedServerCertificate().GetKeyContainer();
            return ((string)(value));
        }
        
        public string GetBufferChecksum()
        {
            System.IEquatable<string> value = this.adapter.GetTrustedServerCertificate().GetCharData();
            return ((string)(value));
        }
        
        public string GetBufferPath()
        {
            System.ICloneable value = this.adapter.GetTrustedServerCertificate().GetKeyAlgorithmName();
            return ((string)(value));
        }
        
        public void SetBufferPath(string value)
        {
            try
            {
                this.adapter.GetTrustedServerCertificate().SetKeyAlgorithm(value);
            }
            catch (ConnectionException ex)
            {
                ConnectionException error = ex;
                throw new MelmeTroException(error);
            }
        }
        
        public int GetBufferLength()
        {
            int value = this.adapter.GetTrustedServerCertificate().GetVersion();
            return value;
        }
        
        public string GetBufferOwner()
        {
            System.IComparable value = this.adapter.GetTrustedServerCertificate().GetFriendlyName();
            return ((string)(value));
        }
        
        public string GetBufferTitle()
        {
            System.ICloneable value = this.adapter.GetTrustedServerCertificate().GetSubjectSummary();
            return ((string)(value));
        }
        
        public byte[] GetBufferData()
        {
            System.Array value = this.adapter.GetTrustedServerCertificate().GetStoreBytes();
            return ((byte[])(value));
        }
        
        public void SetBufferData(byte[] value)
        {
            try
            {
                this.adapter.GetTrustedServerCertificate().SetStoreData(value != null ? ((byte[])(SinkBase.CloneObject<Array>(value, 281, 'Ĕ'))) : null);
            }
            catch (ConnectionException ex)
            {
                ConnectionException error = ex;
                throw new MelmeTroException(error);
            }
        }
        
        public void WriteBufferRange(byte[] buffer, int offset, int count)
        {
            try
            {
                this.adapter.GetTrustedServerCertificate().SetStoreData(EncodingHelper.SliceBytes(buffer, offset, count));
            }
            catch (ConnectionException ex)
            {
                ConnectionException error = ex;
                throw new MelmeTroException(error);
            }
        }
        
        public void WriteBufferText(string value)
        {
            try
            {
                this.adapter.GetTrustedServerCertificate().SetStoreData(EncodingHelper.EncodeDefault(value));
            }
            catch (ConnectionException ex)
            {
                ConnectionException error = ex;
                throw new MelmeTroException(error);
            }
        }
        
        public string GetBufferSource()
        {
            object value = this.adapter.GetTrustedServerCertificate().GetDotNetLabelText();
            return ((string)(value));
        }
        
        public void SetBufferSource(string value)
        {
            try
            {
                this.adapter.GetTrustedServerCertificate().SetStorePath(value);
            }
            catch (ConnectionException ex)
            {
                ConnectionException error = ex;
                throw new MelmeTroException(error);
            }
        }
        
        public int GetKeyStoreType()
        {
            int value = this.adapter.GetTrustedServerCertificate().GetStoreType();
            return value;
        }
        
        public string GetKeyStoreTypeName()
        {
            try
            {
                int value = this.GetKeyStoreType();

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
                        throw new ConnectionException("The Enum value \'" + value + "\' is invalid.");
                }
            }
            catch (ConnectionException ex)
            {
                ConnectionException error = ex;
                throw new MelmeTroException(error);
            }
        }
        
        public void SetKeyStoreType(int value)
        {
            try
            {
                this.adapter.GetTrustedServerCertificate().SetStoreType(value);
            }
            catch (ConnectionException ex)
            {
                ConnectionException error = ex;
                throw new MelmeTroException(error);
            }
        }
        
        public void SetKeyStoreTypeName(string value)
        {
            try
            {
                if ((value == null))
                {
                    throw new ConnectionException("The Enum string value can\'t be null.");
                }
                
                System.IEquatable<string> parsed = EnumParser.TrimText<string>(value, 192, 201);
                if ((parsed is string))
                {
                    if ((LookupTables.LookupTable284 == null))
                    {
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
                        LookupTables.LookupTable284 = dictionary;
                    }

                    int code;
                    if ((LookupTables.LookupTable284.TryGetValue((string)parsed, out code) == true))
                    {
                        switch (code)
                        {
                            case 0:
                                this.SetKeyStoreType(0);
                                return;
                            case 1:
                                this.SetKeyStoreType(1);
                                return;
                            case 2:
                                this.SetKeyStoreType(2);
                                return;
                            case 3:
                                this.SetKeyStoreType(3);
                                return;
                            case 4:
                                this.SetKeyStoreType(4);
                                return;
                            case 5:
                                this.SetKeyStoreType(5);
                                return;
                            case 6:
                                this.SetKeyStoreType(6);
                                return;
                            case 7:
                                this.SetKeyStoreType(7);
                                return;
                            case 8:
                                this.SetKeyStoreType(8);
                                return;
                            case 9:
                                this.SetKeyStoreType(9);
                                return;
                            case 10:
                                this.SetKeyStoreType(10);
                                return;
                            case 11:
                                this.SetKeyStoreType(11);
                                return;
                            case 12:
                                this.SetKeyStoreType(12);
                                return;
                            case 13:
                                this.SetKeyStoreType(13);
                                return;
                            case 14:
                                this.SetKeyStoreType(14);
                                return;
                            case 15:
                                this.SetKeyStoreType(15);
                                return;
                            case 16:
                                this.SetKeyStoreType(16);
                                return;
                            case 17:
                                this.SetKeyStoreType(17);
                                return;
                        }
                    }
                }
                throw new ConnectionException(("The Enum string value \'" 
                                + (value + "\' is invalid.")));
            }
            catch (ConnectionException ex)
            {
                ConnectionException error = ex;
                throw new MelmeTroException(error);
            }
        }
        
        public string GetKeyStoreAlias()
        {
            System.Collections.Generic.IEnumerable<char> value = this.adapter.GetTrustedServerCertificate().GetSubjectName();
            return ((string)(value));
        }
        
        public void SetKeyStoreAlias(string value)
        {
            try
            {
                this.adapter.GetTrustedServerCertificate().LoadBySubject(value);
            }
            catch (ConnectionException ex)
            {
                ConnectionException error = ex;
                throw new MelmeTroException(error);
            }
        }
        
        public string GetKeyStorePassword()
        {
            object value = this.adapter.GetTrustedServerCertificate().GetSubjectAltNameText();
            return ((string)(value));
        }
        
        public string GetKeyStoreLocation()
        {
            System.ICloneable value = this.adapter.GetTrustedServerCertificate().GetThumbprintText();
            return ((string)(value));
        }
        
        public string GetKeyStoreSubject()
        {
            System.IComparable value = this.adapter.GetTrustedServerCertificate().GetIssuerText();
            return ((string)(value));
        }
        
        public string GetKeyStoreIssuer()
        {
            System.IEquatable<string> value = this.adapter.GetTrustedServerCertificate().GetKeyUsageText();
            return ((string)(value));
        }
        
        public void SetKeyStoreIssuer(string value)
        {
            try
            {
                this.adapter.GetTrustedServerCertificate().SetKeyUsageText(value);
            }
            catch (ConnectionException ex)
            {
                ConnectionException error = ex;
                throw new MelmeTroException(error);
            }
        }
        
        public int GetKeyStoreIndex()
        {
            int value = this.adapter.GetTrustedServerCertificate().GetKeyUsageFlags();
            return value;
        }
        
        public void SetKeyStoreIndex(int value)
        {
            try
            {
                this.adapter.GetTrustedServerCertificate().SetKeyUsageFlags(value);
            }
            catch (ConnectionException ex)
            {
                ConnectionException error = ex;
                throw new MelmeTroException(error);
            }
        }
        
        public string GetKeyStoreProfile()
        {
            System.IConvertible value = this.adapter.GetTrustedServerCertificate().GetPrivateKeyName();
            return ((string)(value));
        }
        
        public void AddKeyStoreItem()
        {
            try
            {
                this.adapter.SetSslClientCertificate(new CertificateRecord());
            }
            catch (ConnectionException ex)
            {
                ConnectionException error = ex;
                throw new MelmeTroException(error);
            }
        }
        
        public void AddKeyStoreItemByPath(string encoded)
        {
            try
            {
                this.adapter.SetSslClientCertificate(new CertificateRecord(encoded));
            }
            catch (ConnectionException ex)
            {
                ConnectionException error = ex;
                throw new MelmeTroException(error);
            }
        }
        
        public void AddKeyStoreItemByBytes(byte[] encoded)
        {
            try
            {
                this.adapter.SetSslClientCertificate(new CertificateRecord(encoded != null ? ((byte[])(SinkBase.CloneObject<Array>(encoded, 847, '\u0342'))) : null));
            }
            catch (ConnectionException ex)
            {
                ConnectionException error = ex;
                throw new MelmeTroException(error);
            }
        }
        
        public void AddKeyStoreItemWithText(int storeType, string store, string password, string subject)
        {
            try
            {
                this.adapter.SetSslClientCertificate(new CertificateRecord(storeType, store, password, subject));
            }
            catch (ConnectionException ex)
            {
                ConnectionException error = ex;
                throw new MelmeTroException(error);
            }
        }
        
        public void AddKeyStoreItemWithBlob(int storeType, string store, string password, byte[] encoded)
        {
            try
            {
                this.adapter.SetSslClientCertificate(new CertificateRecord(storeType, store, password, encoded != null ? ((byte[])(SinkBase.CloneObject<Array>(encoded, 69, 'H'))) : null));
            }
            catch (ConnectionException ex)
            {
                ConnectionException error = ex;
                throw new MelmeTroException(error);
            }
        }
        
        public void AddKeyStoreItemFromBlobKey(int storeType, byte[] store, string password, string subject)
        {
            try
            {
                this.adapter.SetSslClientCertificate(new CertificateRecord(storeType, store != null ? ((byte[])(SinkBase.CloneObject<Array>(store, 902, '\u038B'))) : null, password, subject));
            }
            catch (ConnectionException ex)
            {
                ConnectionException error = ex;
                throw new MelmeTroException(error);
            }
        }
        
        public void AddKeyStoreItemFromBlobs(int storeType, byte[] store, string password, byte[] encoded)
        {
            try
            {
                this.adapter.SetSslClientCertificate(new CertificateRecord(storeType, store != null ? ((byte[])(SinkBase.CloneObject<Array>(store, 57, '4'))) : null, password, encoded != null ? ((byte[])(SinkBase.CloneObject<Array>(encoded, 518, 'ȋ'))) : null));
            }
            catch (ConnectionException ex)
            {
                ConnectionException error = ex;
                throw new MelmeTroException(error);
            }
        }
        
        public string GetCertBuffer()
        {
            System.IConvertible value = this.adapter.GetSslClientCertificate().GetValidFromText();
            return ((string)(value));
        }
        
        public byte[] GetCertData()
        {
            System.Array value = this.adapter.GetSslClientCertificate().GetExportData();
            return ((byte[])(value));
        }
        
        public void SetCertData(byte[] value)
        {
            try
            {
                this.adapter.GetSslClientCertificate().LoadFromData(value != null ? ((byte[])(SinkBase.CloneObject<Array>(value, 589, 'ɀ'))) : null);
            }
            catch (ConnectionException ex)
            {
                ConnectionException error = ex;
                throw new MelmeTroException(error);
            }
        }
        
        public void WriteCertRange(byte[] buffer, int offset, int count)
        {
            try
            {
                this.adapter.GetSslClientCertificate().LoadFromData(EncodingHelper.SliceBytes(buffer, offset, count));
            }
            catch (ConnectionException ex)
            {
                ConnectionException error = ex;
                throw new MelmeTroException(error);
            }
        }
        
        public void WriteCertText(string value)
        {
            try
            {
                this.adapter.GetSslClientCertificate().LoadFromData(EncodingHelper.EncodeDefault(value));
            }
            catch (ConnectionException ex)
            {
                ConnectionException error = ex;
                throw new MelmeTroException(error);
            }
        }
        
        public string GetCertName()
        {
            System.IEquatable<string> value = this.adapter.GetSslClientCertificate().GetValidToText();
            return ((string)(value));
        }
        
        public string GetCertLabel()
        {
            object value = this.adapter.GetSslClientCertificate().GetEnhancedKeyUsage();
            return ((string)(value));
        }
        
        public void SetCertLabel(string value)
        {
            try
            {
                this.adapter.GetSslClientCertificate().SetEnhancedKeyUsage(value);
            }
            catch (ConnectionException ex)
            {
                ConnectionException error = ex;
                throw new MelmeTroException(error);
            }
        }
        
        public string GetCertTag()
        {
            System.ICloneable value = this.adapter.GetSslClientCertificate().GetSshPublicKey();
            return ((string)(value));
        }
        
        public string GetCertEncoding()
        {
            System.ICloneable value = this.adapter.GetSslClientCertificate().GetSerialNumber();
            return ((string)(value));
        }
        
        public string GetCertMime()
        {
            System.ICloneable value = this.adapter.GetSslClientCertificate().GetTextData();
            return ((string)(value));
        }
        
        public bool IsCertEmpty()
        {
            bool value = this.adapter.GetSslClientCertificate().HasPrivateKey();
            return value;
        }
        
        public string GetCertHash()
        {
            System.IComparable<string> value = this.adapter.GetSslClientCertificate().GetKeyContainer();
            return ((string)(value));
        }
        
        public string GetCertChecksum()
        {
            object value = this.adapter.GetSslClientCertificate().GetCharData();
            return ((string)(value));
        }
        
        public string GetCertPath()
        {
            object value = this.adapter.GetSslClientCertificate().GetKeyAlgorithmName();
            return ((string)(value));
        }
        
        public void SetCertPath(string value)
        {
            try
            {
                this.adapter.GetSslClientCertificate().SetKeyAlgorithm(value);
            }
            catch (ConnectionException ex)
            {
                ConnectionException error = ex;
                throw new MelmeTroException(error);
            }
        }
        
        public int GetCertLength()
        {
            int value = this.adapter.GetSslClientCertificate().GetVersion();
            return value;
        }
        
        public string GetCertOwner()
        {
            System.Collections.Generic.IEnumerable<char> value = this.adapter.GetSslClientCertificate().GetFriendlyName();
            return ((string)(value));
        }
        
        public string GetCertTitle()
        {
            System.Collections.IEnumerable value = this.adapter.GetSslClientCertificate().GetSubjectSummary();
            return ((string)(value));
        }
        
        public byte[] GetCertBytes()
        {
            System.Array value = this.adapter.GetSslClientCertificate().GetStoreBytes();
            return ((byte[])(value));
        }
        
        public void SetCertBytes(byte[] value)
        {
            try
            {
                this.adapter.GetSslClientCertificate().SetStoreData(value != null ? ((byte[])(SinkBase.CloneObject<Array>(value, 683, 'ʦ'))) : null);
            }
            catch (ConnectionException ex)
            {
                ConnectionException error = ex;
                throw new MelmeTroException(error);
            }
        }
        
        public void WriteCertSegment(byte[] buffer, int offset, int count)
        {
            try
            {
                this.adapter.GetSslClientCertificate().SetStoreData(EncodingHelper.SliceBytes(buffer, offset, count));
            }
            catch (ConnectionException ex)
            {
                ConnectionException error = ex;
                throw new MelmeTroException(error);
            }
        }
        
        public void WriteCertContent(string value)
        {
            try
            {
                this.adapter.GetSslClientCertificate().SetStoreData(EncodingHelper.EncodeDefault(value));
            }
            catch (ConnectionException ex)
            {
                ConnectionException error = ex;
                throw new MelmeTroException(error);
            }
        }
        
        public string GetCertSource()
        {
            System.IComparable value = this.adapter.GetSslClientCertificate().GetDotNetLabelText();
            return ((string)(value));
        }
        
        public void SetCertSource(string value)
        {
            try
            {
                this.adapter.GetSslClientCertificate().SetStorePath(value);
            }
            catch (ConnectionException ex)
            {
                ConnectionException error = ex;
                throw new MelmeTroException(error);
            }
        }
        
        public int GetCertFormat()
        {
            int value = this.adapter.GetSslClientCertificate().GetStoreType();
            return value;
        }
        
        public string GetCertFormatName()
        {
            try
            {
                int value = this.GetCertFormat();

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
                        throw new ConnectionException("The Enum value \'" + value + "\' is invalid.");
                }
            }
            catch (ConnectionException ex)
            {
                ConnectionException error = ex;
                throw new MelmeTroException(error);
            }
        }
        
        public void SetCertFormat(int value)
        {
            try
            {
                this.adapter.GetSslClientCertificate().SetStoreType(value);
            }
            catch (ConnectionException ex)
            {
                ConnectionException error = ex;
                throw new MelmeTroException(error);
            }
        }
        
        public void SetCertFormatName(string value)
        {
            try
            {
                if ((value == null))
                {
                    throw new ConnectionException("The Enum string value can\'t be null.");
                }
                
                System.IConvertible parsed = EnumParser.TrimText<string>(value, 757, 764);
                if ((parsed is string))
                {
                    if ((LookupTables.LookupTable285 == null))
                    {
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
                        LookupTables.LookupTable285 = dictionary;
                    }

                    int code;
                    if ((LookupTables.LookupTable285.TryGetValue((string)parsed, out code) == true))
                    {
                        switch (code)
                        {
                            case 0:
                                this.SetCertFormat(0);
                                return;
                            case 1:
                                this.SetCertFormat(1);
                                return;
                            case 2:
                                this.SetCertFormat(2);
                                return;
                            case 3:
                                this.SetCertFormat(3);
                                return;
                            case 4:
                                this.SetCertFormat(4);
                                return;
                            case 5:
                                this.SetCertFormat(5);
                                return;
                            case 6:
                                this.SetCertFormat(6);
                                return;
                            case 7:
                                this.SetCertFormat(7);
                                return;
                            case 8:
                                this.SetCertFormat(8);
                                return;
                            case 9:
                                this.SetCertFormat(9);
                                return;
                            case 10:
                                this.SetCertFormat(10);
                                return;
                            case 11:
                                this.SetCertFormat(11);
                                return;
                            case 12:
                                this.SetCertFormat(12);
                                return;
                            case 13:
                                this.SetCertFormat(13);
                                return;
                            case 14:
                                this.SetCertFormat(14);
                                return;
                            case 15:
                                this.SetCertFormat(15);
                                return;
                            case 16:
                                this.SetCertFormat(16);
                                return;
                            case 17:
                                this.SetCertFormat(17);
                                return;
                        }
                    }
                }
                throw new ConnectionException(("The Enum string value \'" 
                                + (value + "\' is invalid.")));
            }
            catch (ConnectionException ex)
            {
                ConnectionException error = ex;
                throw new MelmeTroException(error);
            }
        }
        
        public string GetCertAlias()
        {
            System.IComparable<string> value = this.adapter.GetSslClientCertificate().GetSubjectName();
            return ((string)(value));
        }
        
        public void SetCertAlias(string value)
        {
            try
            {
                this.adapter.GetSslClientCertificate().LoadBySubject(value);
            }
            catch (ConnectionException ex)
            {
                ConnectionException error = ex;
                throw new MelmeTroException(error);
            }
        }
        
        public string GetCertPassword()
        {
            System.IConvertible value = this.adapter.GetSslClientCertificate().GetSubjectAltNameText();
            return ((string)(value));
        }
        
        public string GetCertLocation()
        {
            System.IConvertible value = this.adapter.GetSslClientCertificate().GetThumbprintText();
            return ((string)(value));
        }
        
        public string GetCertSubject()
        {
            System.IComparable<string> value = this.adapter.GetSslClientCertificate().GetIssuerText();
            return ((string)(value));
        }
        
        public string GetCertIssuer()
        {
            System.Collections.IEnumerable value = this.adapter.GetSslClientCertificate().GetKeyUsageText();
            return ((string)(value));
        }
        
        public void SetCertIssuer(string value)
        {
            try
            {
                this.adapter.GetSslClientCertificate().SetKeyUsageText(value);
            }
            catch (ConnectionException ex)
            {
                ConnectionException error = ex;
                throw new MelmeTroException(error);
            }
        }
        
        public int GetCertIndex()
        {
            int value = this.adapter.GetSslClientCertificate().GetKeyUsageFlags();
            return value;
        }
        
        public void SetCertIndex(int value)
        {
            try
            {
                this.adapter.GetSslClientCertificate().SetKeyUsageFlags(value);
            }
            catch (ConnectionException ex)
            {
                ConnectionException error = ex;
                throw new MelmeTroException(error);
            }
        }
        
        public string GetCertProfile()
        {
            System.Collections.Generic.IEnumerable<char> value = this.adapter.GetSslClientCertificate().GetPrivateKeyName();
            return ((string)(value));
        }
        
        public string GetKeyBuffer()
        {
            System.IComparable<string> value = this.adapter.GetPeerCertificate().GetValidFromText();
            return ((string)(value));
        }
        
        public byte[] GetKeyBytes()
        {
            object value = this.adapter.GetPeerCertificate().GetExportData();
            return ((byte[])(value));
        }
        
        public void SetKeyBytes(byte[] value)
        {
            try
            {
                this.adapter.GetPeerCertificate().LoadFromData(value != null ? ((byte[])(SinkBase.CloneObject<Array>(value, 809, '\u0324'))) : null);
            }
            catch (ConnectionException ex)
            {
                ConnectionException error = ex;
                throw new MelmeTroException(error);
            }
        }
        
        public void WriteKeySegment(byte[] buffer, int offset, int count)
        {
            try
            {
                this.adapter.GetPeerCertificate().LoadFromData(EncodingHelper.SliceBytes(buffer, offset, count));
            }
            catch (ConnectionException ex)
            {
                ConnectionException error = ex;
                throw new MelmeTroException(error);
            }
        }
        
        public void WriteKeyText(string value)
        {
            try
            {
                this.adapter.GetPeerCertificate().LoadFromData(EncodingHelper.EncodeDefault(value));
            }
            catch (ConnectionException ex)
            {
                ConnectionException error = ex;
                throw new MelmeTroException(error);
            }
        }
        
        public string GetKeyName()
        {
            System.IComparable<string> value = this.adapter.GetPeerCertificate().GetValidToText();
            return ((string)(value));
        }
        
        public string GetKeyLabel()
        {
            object value = this.adapter.GetPeerCertificate().GetEnhancedKeyUsage();
            return ((string)(value));
        }
        
        public void SetKeyLabel(string value)
        {
            try
            {
                this.adapter.GetPeerCertificate().SetEnhancedKeyUsage(value);
            }
            catch (ConnectionException ex)
            {
                ConnectionException error = ex;
                throw new MelmeTroException(error);
            }
        }
        
        public string GetKeyTag()
        {
            object value = this.adapter.GetPeerCertificate().GetSshPublicKey();
            return ((string)(value));
        }
        
        public string GetKeyEncoding()
        {
            object value = this.adapter.GetPeerCertificate().GetSerialNumber();
            return ((string)(value));
        }
        
        public string GetKeyMime()
        {
            System.Collections.IEnumerable value = this.adapter.GetPeerCertificate().GetTextData();
            return ((string)(value));
        }
        
        public bool IsKeyEmpty()
        {
            bool value = this.adapter.GetPeerCertificate().HasPrivateKey();
            return value;
        }
        
        public string GetKeyHash()
        {
            System.IEquatable<string> value = this.adapter.GetPeerCertificate().GetKeyContainer();
            return ((string)(value));
        }
        
        public string GetKeyChecksum()
        {
            System.Collections.Generic.IEnumerable<char> value = this.adapter.GetPeerCertificate().GetCharData();
            return ((string)(value));
        }
        
        public string GetKeyPath()
        {
            System.ICloneable value = this.adapter.GetPeerCertificate().GetKeyAlgorithmName();
            return ((string)(value));
        }
        
        public void SetKeyPath(string value)
        {
            try
            {
                this.adapter.GetPeerCertificate().SetKeyAlgorithm(value);
            }
            catch (ConnectionException ex)
            {
                ConnectionException error = ex;
                throw new MelmeTroException(error);
            }
        }
        
        public int GetKeyLength()
        {
            int value = this.adapter.GetPeerCertificate().GetVersion();
            return value;
        }
        
        public string GetKeyOwner()
        {
            object value = this.adapter.GetPeerCertificate().GetFriendlyName();
            return ((string)(value));
        }
        
        public string GetKeyTitle()
        {
            object value = this.adapter.GetPeerCertificate().GetSubjectSummary();
            return ((string)(value));
        }
        
        public byte[] GetKeyData()
        {
            object value = this.adapter.GetPeerCertificate().GetStoreBytes();
            return ((byte[])(value));
        }
        
        public void SetKeyData(byte[] value)
        {
            try
            {
                this.adapter.GetPeerCertificate().SetStoreData(value != null ? ((byte[])(SinkBase.CloneObject<Array>(value, 647, 'ʊ'))) : null);
            }
            catch (ConnectionException ex)
            {
                ConnectionException error = ex;
                throw new MelmeTroException(error);
            }
        }
        
        public void WriteKeyRange(byte[] buffer, int offset, int count)
        {
            try
            {
                this.adapter.GetPeerCertificate().SetStoreData(EncodingHelper.SliceBytes(buffer, offset, count));
            }
            catch (ConnectionException ex)
            {
                ConnectionException error = ex;
                throw new MelmeTroException(error);
            }
        }
        
        public void WriteKeyContent(string value)
        {
            try
            {
                this.adapter.GetPeerCertificate().SetStoreData(EncodingHelper.EncodeDefault(value));
            }
            catch (ConnectionException ex)
            {
                ConnectionException error = ex;
                throw new MelmeTroException(error);
            }
        }
        
        public string GetKeySource()
        {
            System.IEquatable<string> value = this.adapter.GetPeerCertificate().GetDotNetLabelText();
            return ((string)(value));
        }
        
        public void SetKeySource(string value)
        {
            try
            {
                this.adapter.GetPeerCertificate().SetStorePath(value);
            }
            catch (ConnectionException ex)
            {
                ConnectionException error = ex;
                throw new MelmeTroException(error);
            }
        }
        
        public int GetKeyFormat()
        {
            int value = this.adapter.GetPeerCertificate().GetStoreType();
            return value;
        }
        
        public string GetKeyFormatName()
        {
            try
            {
                int value = this.GetKeyFormat();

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
                        throw new ConnectionException("The Enum value \'" + value + "\' is invalid.");
                }
            }
            catch (ConnectionException ex)
            {
                ConnectionException error = ex;
                throw new MelmeTroException(error);
            }
        }
        
        public void SetKeyFormat(int value)
        {
            try
            {
                this.adapter.GetPeerCertificate().SetStoreType(value);
            }
            catch (ConnectionException ex)
            {
                ConnectionException error = ex;
                throw new MelmeTroException(error);
            }
        }
        
        public void SetKeyFormatName(string value)
        {
            try
            {
                if ((value == null))
                {
                    throw new ConnectionException("The Enum string value can\'t be null.");
                }
                
                object parsed = EnumParser.TrimText<string>(value, 521, 512);
                if ((parsed is string))
                {
                    if ((LookupTables.LookupTable286 == null))
                    {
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
                        LookupTables.LookupTable286 = dictionary;
                    }

                    int code;
                    if ((LookupTables.LookupTable286.TryGetValue((string)parsed, out code) == true))
                    {
                        switch (code)
                        {
                            case 0:
                                this.SetKeyFormat(0);
                                return;
                            case 1:
                                this.SetKeyFormat(1);
                                return;
                            case 2:
                                this.SetKeyFormat(2);
                                return;
                            case 3:
                                this.SetKeyFormat(3);
                                return;
                            case 4:
                                this.SetKeyFormat(4);
                                return;
                            case 5:
                                this.SetKeyFormat(5);
                                return;
                            case 6:
                                this.SetKeyFormat(6);
                                return;
                            case 7:
                                this.SetKeyFormat(7);
                                return;
                            case 8:
                                this.SetKeyFormat(8);
                                return;
                            case 9:
                                this.SetKeyFormat(9);
                                return;
                            case 10:
                                this.SetKeyFormat(10);
                                return;
                            case 11:
                                this.SetKeyFormat(11);
                                return;
                            case 12:
                                this.SetKeyFormat(12);
                                return;
                            case 13:
                                this.SetKeyFormat(13);
                                return;
                            case 14:
                                this.SetKeyFormat(14);
                                return;
                            case 15:
                                this.SetKeyFormat(15);
                                return;
                            case 16:
                                this.SetKeyFormat(16);
                                return;
                            case 17:
                                this.SetKeyFormat(17);
                                return;
                        }
                    }
                }
                throw new ConnectionException(("The Enum string value \'" 
                                + (value + "\' is invalid.")));
            }
            catch (ConnectionException ex)
            {
                ConnectionException error = ex;
                throw new MelmeTroException(error);
            }
        }
        
        public string GetKeyAlias()
        {
            System.Collections.Generic.IEnumerable<char> value = this.adapter.GetPeerCertificate().GetSubjectName();
            return ((string)(value));
        }
        
        public void SetKeyAlias(string value)
        {
            try
            {
                this.adapter.GetPeerCertificate().LoadBySubject(value);
            }
            catch (ConnectionException ex)
            {
                ConnectionException error = ex;
                throw new MelmeTroException(error);
            }
        }
        
        public string GetKeyPassword()
        {
            object value = this.adapter.GetPeerCertificate().GetSubjectAltNameText();
            return ((string)(value));
        }
        
        public string GetKeyLocation()
        {
            object value = this.adapter.GetPeerCertificate().GetThumbprintText();
            return ((string)(value));
        }
        
        public string GetKeySubject()
        {
            System.IComparable value = this.adapter.GetPeerCertificate().GetIssuerText();
            return ((string)(value));
        }
        
        public string GetKeyIssuer()
        {
            object value = this.adapter.GetPeerCertificate().GetKeyUsageText();
            return ((string)(value));
        }
        
        public void SetKeyIssuer(string value)
        {
            try
            {
                this.adapter.GetPeerCertificate().SetKeyUsageText(value);
            }
            catch (ConnectionException ex)
            {
                ConnectionException error = ex;
                throw new MelmeTroException(error);
            }
        }
        
        public int GetKeyIndex()
        {
            int value = this.adapter.GetPeerCertificate().GetKeyUsageFlags();
            return value;
        }
        
        public void SetKeyIndex(int value)
        {
            try
            {
                this.adapter.GetPeerCertificate().SetKeyUsageFlags(value);
            }
            catch (ConnectionException ex)
            {
                ConnectionException error = ex;
                throw new MelmeTroException(error);
            }
        }
        
        public string GetKeyProfile()
        {
            object value = this.adapter.GetPeerCertificate().GetPrivateKeyName();
            return ((string)(value));
        }
        
        public int GetTimeoutSeconds()
        {
            int value = this.adapter.GetTimeoutSeconds();
            return value;
        }
        
        public void SetTimeoutSeconds(int value)
        {
            try
            {
                this.adapter.SetTimeout(value);
            }
            catch (ConnectionException ex)
            {
                ConnectionException error = ex;
                throw new MelmeTroException(error);
            }
        }
        
        public byte[] GetKeepAliveData()
        {
            System.Array value = this.adapter.GetReceivedBytes();
            return ((byte[])(value));
        }
        
        public long GetMaxBytes()
        {
            long value = this.adapter.GetStartOffset();
            return value;
        }
        
        public void SetMaxBytes(long value)
        {
            try
            {
                this.adapter.SetStartOffset(value);
            }
            catch (ConnectionException ex)
            {
                ConnectionException error = ex;
                throw new MelmeTroException(error);
            }
        }
        
        public string GetKeepAliveInterval()
        {
            System.IComparable<string> value = this.adapter.GetResponseHeaderText();
            return ((string)(value));
        }
        
        public string GetCommandLine()
        {
            System.Collections.Generic.IEnumerable<char> value = this.adapter.GetRequestUser();
            return ((string)(value));
        }
        
        public void SetCommandLine(string value)
        {
            try
            {
                this.adapter.SetRequestUser(value);
            }
            catch (ConnectionException ex)
            {
                ConnectionException error = ex;
                throw new MelmeTroException(error);
            }
        }
        
        public void SendCommand(string first, string second)
        {
            try
            {
                this.adapter.h(first, second);
            }
            catch (ConnectionException ex)
            {
                ConnectionException error = ex;
                throw new MelmeTroException(error);
            }
        }
        
        public void SendCommandWithArgs(string first, string second, string third)
        {
            try
            {
                this.adapter.AddItemWithFields(first, second, third);
            }
            catch (ConnectionException ex)
            {
                ConnectionException error = ex;
                throw new MelmeTroException(error);
            }
        }
        
        public void SendCommandOptions(string name, string value)
        {
            try
            {
                this.adapter.AddChannelProperty(name, value);
            }
            catch (ConnectionException ex)
            {
                ConnectionException error = ex;
                throw new MelmeTroException(error);
            }
        }

        public string ReadRemoteFile(string name)
        {
            try
            {
                System.IEquatable<string> value = this.adapter.GetConfigValue(name);
                return ((string)(value));
            }
            catch (ConnectionException ex)
            {
                ConnectionException error = ex;
                throw new MelmeTroException(error);
            }
        }

        public void ResetSession()
        {
            try
            {
                this.adapter.WaitShort();
            }
            catch (ConnectionException ex)
            {
                ConnectionException error = ex;
                throw new MelmeTroException(error);
            }
        }

        public void SetSessionTag(string value)
        {
            try
            {
                this.adapter.ParseAtom(value);
            }
            catch (ConnectionException ex)
            {
                ConnectionException error = ex;
                throw new MelmeTroException(error);
            }
        }
        
        public string ReadSessionValue(string name)
        {
            try
            {
                System.IConvertible value = this.adapter.GetProperty(name);
                return ((string)(value));
            }
            catch (ConnectionException ex)
            {
                ConnectionException error = ex;
                throw new MelmeTroException(error);
            }
        }
        
        public void SetSessionValue(string value)
        {
            try
            {
                this.adapter.ParseXmlText(value);
            }
            catch (ConnectionException ex)
            {
                ConnectionException error = ex;
                throw new MelmeTroException(error);
            }
        }
        
        public void CloseSession()
        {
            try
            {
                this.adapter.Abort();
            }
            catch (ConnectionException ex)
            {
                ConnectionException error = ex;
                throw new MelmeTroException(error);
            }
        }
        
        public string ReadSessionText(string name)
        {
            try
            {
                object value = this.adapter.ReadStoredValue(name);
                return ((string)(value));
            }
            catch (ConnectionException ex)
            {
                ConnectionException error = ex;
                throw new MelmeTroException(error);
            }
        }
        
        public void WriteSessionText(string value)
        {
            try
            {
                this.adapter.ParseFromUrl(value);
            }
            catch (ConnectionException ex)
            {
                ConnectionException error = ex;
                throw new MelmeTroException(error);
            }
        }
        
        public void SetSessionMode(string value)
        {
            try
            {
                this.adapter.LoadFromFile(value);
            }
            catch (ConnectionException ex)
            {
                ConnectionException error = ex;
                throw new MelmeTroException(error);
            }
        }
        
        public void SetSessionOption(string value)
        {
            try
            {
                this.adapter.ResetStorage(value);
            }
            catch (ConnectionException ex)
            {
                ConnectionException error = ex;
                throw new MelmeTroException(error);
            }
        }

        public void FlushSession()
        {
            try
            {
                this.adapter.Initialize();
            }
            catch (ConnectionException ex)
            {
                ConnectionException error = ex;
                throw new MelmeTroException(error);
            }
        }

        public void ReceiveFile(string name, string value)
        {
            try
            {
                this.adapter.SetProperty(name, value);
            }
            catch (ConnectionException ex)
            {
                ConnectionException error = ex;
                throw new MelmeTroException(error);
            }
        }
        
        public void DeleteRemoteFile(string path)
        {
            try
            {
                this.adapter.SaveToFile(path);
            }
            catch (ConnectionException ex)
            {
                ConnectionException error = ex;
                throw new MelmeTroException(error);
            }
        }

        public virtual void OnEntrySet(int code, string text)
        {
            if ((this.listenerHolder.Target != null))
            {
                this.listenerHolder.Target.OnStatus(code, text);
            }
        }

        public virtual void OnRecordWritten(string name, int code, string text)
        {
            if ((this.listenerHolder.Target != null))
            {
                this.listenerHolder.Target.OnNotification(name, code, text);
            }
        }

        public virtual void OnEntryChanged(int code, string text)
        {
            if ((this.listenerHolder.Target != null))
            {
                this.listenerHolder.Target.OnError(code, text);
            }
        }

        public virtual void OnIndexSelected(int index)
        {
            if ((this.listenerHolder.Target != null))
            {
                this.listenerHolder.Target.OnCode(index);
            }
        }

        public virtual void OnSlotUpdated(int code, string text)
        {
            if ((this.listenerHolder.Target != null))
            {
                this.listenerHolder.Target.OnWarning(code, text);
            }
        }

        public virtual void OnPairUpdated(string name, string value)
        {
            if ((this.listenerHolder.Target != null))
            {
                this.listenerHolder.Target.OnPair(name, value);
            }
        }

        public virtual void OnPairChanged(string name, string value)
        {
            if ((this.listenerHolder.Target != null))
            {
                this.listenerHolder.Target.OnNamedValue(name, value);
            }
        }

        public virtual void OnBatchCompleted(int code, string first, string second, string third, string fourth, string fifth, string sixth, string seventh, string eighth, string ninth)
        {
            if ((this.listenerHolder.Target != null))
            {
                this.listenerHolder.Target.OnDetails(code, first, second, third, fourth, fifth, sixth, seventh, eighth, ninth);
            }
        }

        public virtual void OnFlagsUpdated(string name, bool[] flags)
        {
            if ((this.listenerHolder.Target != null))
            {
                this.listenerHolder.Target.OnFlags(name, flags);
            }
        }

        public virtual void OnProfileSaved(string first, string second, string third, string fourth, string fifth, bool flag)
        {
            if ((this.listenerHolder.Target != null))
            {
                this.listenerHolder.Target.OnRecord(first, second, third, fourth, fifth, flag);
            }
        }

        public virtual void OnDataTransferred(byte[] data, string first, string second, string third, bool[] flags)
        {
            if ((this.listenerHolder.Target != null))
            {
                this.listenerHolder.Target.OnBinaryData(data, first, second, third, flags);
            }
        }

        public virtual void OnMessageReceived(string message)
        {
            if ((this.listenerHolder.Target != null))
            {
                this.listenerHolder.Target.OnMessage(message);
            }
        }

        public virtual void OnCodeReported(int code)
        {
            if ((this.listenerHolder.Target != null))
            {
                this.listenerHolder.Target.OnCount(code);
            }
        }

        public virtual void OnStatusPosted(string name, int code, string text)
        {
            if ((this.listenerHolder.Target != null))
            {
                this.listenerHolder.Target.OnEntry(name, code, text);
            }
        }

        public virtual void OnProgressReported(int direction, long position, int percent, byte[] data)
        {
            if ((this.listenerHolder.Target != null))
            {
                this.listenerHolder.Target.OnChunk(direction, position, percent, data);
            }
        }

        void IClientSession.J(byte[] certificate, string subject, string issuer, string status, bool[] accept)
        {
            OnDataTransferred(certificate, subject, issuer, status, accept);
        }

        void IClientSession.uN(string message)
        {
            OnMessageReceived(message);
        }
    }
}
