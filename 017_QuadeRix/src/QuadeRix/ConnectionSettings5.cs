using System;
using System.IO;

namespace QuadeRix
{
    internal class ConnectionSettings5 : IRemoteQuery, ConnectionBase7, IBulkWriter, IClientSession, IDisposable
    {
        internal static void h<T0, T1>(T0 collection, T1 property, int key1, int key2) where T0 : System.Configuration.ConfigurationPropertyCollection where T1 : class { collection.Add(property as System.Configuration.ConfigurationProperty); }
        public const int AuthUserPassword = 0;
        public const int AuthCramMd5 = 1;
        public const int AuthNtlm = 2;
        public const int AuthApop = 3;
        public const int AuthSaslPlain = 4;
        public const int AuthSaslDigestMd5 = 5;
        public const int AuthKerberos = 6;

        public const int ProxyNone = 0;
        public const int ProxyTunnel = 1;
        public const int ProxySocks4 = 2;
        public const int ProxySocks5 = 3;

        public ConnectionSettings5() : this((IRecordStreamSink)null)
        {
        }

        PgpDecryptProcessor m_t = null;
        IRecordStreamSink m_d = null;
        public ConnectionSettings5(IRecordStreamSink d)
        {
            m_d = d;

            try
            {

                m_t = new PgpDecryptProcessor(this, this);

                m_t.SetPhase(AuthUserPassword);
                m_t.SetKeepAlive(false);
                m_t.SetServerName("");
                m_t.SetLocalState(0);
                m_t.SetPrimaryState(1);
                m_t.SetSecondaryText("");
                m_t.SetSslStartMode(3);
                m_t.SetTimeout(60);
                m_t.WriteString("");
            }
            catch (ConnectionException)
            {
            }
        }

        public void Dispose()
        {
            if (m_t != null)
            {
                m_t.Dispose();
                m_t = null;
            }
        }

        public void SetEventListener(IRecordStreamSink d)
        {
            m_d = d;
        }

        public int GetConnectionState()
        {
            int t_ = ((TransferConnection)m_t).GetAttachments();
            return t_;
        }

        public
        string GetAuthMethod()
        {
            string t_;
            try
            {
                int t = GetConnectionState();
                switch (t)
                {
                    case AuthUserPassword:
                        t_ = "USER_PASSWORD";
                        break;
                    case AuthCramMd5:
                        t_ = "CRAMMD5";
                        break;
                    case AuthNtlm:
                        t_ = "NTLM";
                        break;
                    case AuthApop:
                        t_ = "APOP";
                        break;
                    case AuthSaslPlain:
                        t_ = "SASLPLAIN";
                        break;
                    case AuthSaslDigestMd5:
                        t_ = "SASLDIGEST_MD5";
                        break;
                    case AuthKerberos:
                        t_ = "KERBEROS";
                        break;
                    default:
                        throw new ConnectionException("The Enum value '" + t + "' is invalid.");
                }
            }
            catch (ConnectionException e)
            {

                throw new ResultCodeException(e);
            }

            return t_;
        }

        public void SetAuthMethod(int t)
        {
            try
            {
                m_t.SetPhase(t);
            }
            catch (ConnectionException d)
            {
                throw new ResultCodeException(d);
            }

        }

        public
        void SetAuthMethodByName(string t)
        {

            try
            {
                if (t == null)
                {
                    throw new ConnectionException("The Enum string value can't be null.");
                }
                string d = EnumParser.TrimText<string>(t, 838, 847) as string;
                switch (d)
                {
                    case "USER_PASSWORD":
                        SetAuthMethod(AuthUserPassword);
                        return;
                    case "CRAMMD5":
                        SetAuthMethod(AuthCramMd5);
                        return;
                    case "NTLM":
                        SetAuthMethod(AuthNtlm);
                        return;
                    case "APOP":
                        SetAuthMethod(AuthApop);
                        return;
                    case "SASLPLAIN":
                        SetAuthMethod(AuthSaslPlain);
                        return;
                    case "SASLDIGEST_MD5":
                        SetAuthMethod(AuthSaslDigestMd5);
                        return;
                    case "KERBEROS":
                        SetAuthMethod(AuthKerberos);
                        return;
                }
                throw new ConnectionException("The Enum string value '" + t + "' is invalid.");
            }
            catch (ConnectionException e)
            {

                throw new ResultCodeException(e);
            }
        }

        public void SetHostName(string t)
        {
            try
            {
                m_t.SetHostName(t);
            }
            catch (ConnectionException d)
            {
                throw new ResultCodeException(d);
            }
        }

        public bool GetIsSecure()
        {
            bool t_ = m_t.IsSecure();
            return t_;
        }

        public void SetIsSecure(bool t)
        {
            try
            {
                m_t.SetSecure(t);
            }
            catch (ConnectionException d)
            {
                throw new ResultCodeException(d);
            }
        }

        public void ResetPassword()
        {
            try
            {
                m_t.SetFirewall(new FirewallSettings());
            }
            catch (ConnectionException e)
            {
                throw new ResultCodeException(e);
            }
        }

        public bool GetAllowCompression()
        {
            bool t_ = m_t.GetFirewall().GetFrameworkLabel();
            return t_;
        }

        public void SetAllowCompression(bool t)
        {
            try
            {
                m_t.GetFirewall().SetAutoDetect(t);
            }
            catch (ConnectionException d)
            {
                throw new ResultCodeException(d);
            }
        }

        public int GetProxyType()
        {
            int t_ = m_t.GetFirewall().GetFirewallType();
            return t_;
        }

        public
        string GetProxyTypeName()
        {
            string t_;
            try
            {
                int t = GetProxyType();
                switch (t)
                {
                    case ProxyNone:
                        t_ = "NONE";
                        break;
                    case ProxyTunnel:
                        t_ = "TUNNEL";
                        break;
                    case ProxySocks4:
                        t_ = "SOCKS4";
                        break;
                    case ProxySocks5:
                        t_ = "SOCKS5";
                        break;
                    default:
                        throw new ConnectionException("The Enum value '" + t + "' is invalid.");
                }
            }
            catch (ConnectionException e)
            {

                throw new ResultCodeException(e);
            }

            return t_;
        }

        public void SetProxyType(int t)
        {
            try
            {
                m_t.GetFirewall().SetFirewallType(t);
            }
            catch (ConnectionException d)
            {

                throw new ResultCodeException(d);
            }

        }

        public
        void SetProxyTypeByName(string t)
        {

            try
            {
                if (t == null)
                {

                    throw new ConnectionException("The Enum string value can't be null.");
                }

                string d = EnumParser.TrimText<string>(t, 651, 642) as string;
                switch (d)
                {
                    case "NONE":
                        SetProxyType(ProxyNone);
                        return;
                    case "TUNNEL":
                        SetProxyType(ProxyTunnel);
                        return;
                    case "SOCKS4":
                        SetProxyType(ProxySocks4);
                        return;
                    case "SOCKS5":
                        SetProxyType(ProxySocks5);
                        return;
                }
                throw new ConnectionException("The Enum string value '" + t + "' is invalid.");
            }
            catch (ConnectionException e)
            {

                throw new ResultCodeException(e);
            }
        }

        public string GetProxyHost()
        {
            object t_ = m_t.GetFirewall().GetHost();
            return t_ as string;
        }

        public void SetProxyHost(string t)
        {
            try
            {
                m_t.GetFirewall().SetHost(t);
            }
            catch (ConnectionException d)
            {
                throw new ResultCodeException(d);
            }
        }

        public string GetProxyUser()
        {
            object t_ = m_t.GetFirewall().GetPassword();
            return t_ as string;
        }

        public void SetProxyUser(string t)
        {
            try
            {
                m_t.GetFirewall().SetPassword(t);
            }
            catch (ConnectionException d)
            {
                throw new ResultCodeException(d);
            }
        }

        public int GetProxyPort()
        {
            int t_ = m_t.GetFirewall().GetPort();
            return t_;
        }

        public void SetProxyPort(int t)
        {
            try
            {
                m_t.GetFirewall().SetPort(t);
            }
            catch (ConnectionException d)
            {
                throw new ResultCodeException(d);
            }
        }

        public string GetProxyPassword()
        {
            object t_ = m_t.GetFirewall().GetUser();
            return t_ as string;
        }

        public void SetProxyPassword(string t)
        {
            try
            {
                m_t.GetFirewall().SetUser(t);
            }
            catch (ConnectionException d)
            {

                throw new ResultCodeException(d);
            }
        }

        public bool GetUseProxyAuth()
        {
            bool t_ = ((Pop3Session)m_t).ThrowPendingErrors();
            return t_;
        }

        public bool GetIsConnected()
        {
            bool t_ = m_t.GetAllowBody();
            return t_;
        }

        public void SetKeepAlive(bool t)
        {
            try
            {
                m_t.SetKeepAlive(t);
            }
            catch (ConnectionException d)
            {
                throw new ResultCodeException(d);
            }
        }

        public void AddListItemAt(int t)
        {
            m_t.GetOutputStream().RemoveAt(t);
        }

        public void ClearList()
        {
            m_t.GetOutputStream().Clear();
        }

        public void AddListString(string t)
        {
            m_t.GetOutputStream().Add(new PgpKey(t));
        }

        public void AddListBytes(byte[] t_)
        {
            m_t.GetOutputStream().Add((object)new PgpKey(t_ != null ? (byte[])t_.Clone() : null));
        }

        public void AddListPair(string t, string t_)
        {
            m_t.GetOutputStream().Add(new PgpKey(t, t_));
        }

        public
        void AddListQuad(string t, string t_, string u, string w)
        {
            m_t.GetOutputStream().Add(new PgpKey(t, t_, u, w));
        }

        public void AddListBytesString(byte[] t_, string t)
        {
            m_t.GetOutputStream().Add((object)new PgpKey(t_ != null ? (byte[])t_.Clone() : null, t));
        }

        public int GetListCount()
        {
            int t_ = m_t.GetOutputStream().Count;
            return t_;
        }

        public string GetItemText(int t)
        {
            object t_ = ((PgpKey)m_t.GetOutputStream()[t]).ExportPublicText();
            return t_ as string;
        }

        public byte[] GetItemBytes(int t)
        {
            object t_ = ((PgpKey)m_t.GetOutputStream()[t]).GetSignatureBytes();
            return t_ as byte[];
        }

        public string GetItemDecodedText(int t)
        {
            try
            {
                object t_ = CodecHelper.GetString(((PgpKey)m_t.GetOutputStream()[t]).GetSignatureBytes(),
                  ((SessionBase)m_t).GetSigningCertificate());
                return t_ as string;
            }
            catch (ConnectionException d)
            {
                throw new ResultCodeException(d);
            }
        }

        public void SetItemBytes(int t, byte[] t_)
        {
            try
            {
                ((PgpKey)m_t.GetOutputStream()[t]).ImportAllBytes(t_ != null ? (byte[])t_.Clone() : null);
            }
            catch (ConnectionException d)
            {

                throw new ResultCodeException(d);
            }
        }

        public void SetItemBytesRange(int t, byte[] t_, int u, int w)
        {
            try
            {
                ((PgpKey)m_t.GetOutputStream()[t]).ImportAllBytes(EncodingHelper.SliceBytes(t_, u, w));
            }
            catch (ConnectionException d)
            {

                throw new ResultCodeException(d);
            }
        }

        public void SetItemText(int t, string t_)
        {
            try
            {
                ((PgpKey)m_t.GetOutputStream()[t]).ImportAllBytes(EncodingHelper.EncodeDefault(t_));
            }
            catch (ConnectionException d)
            {
                throw new ResultCodeException(d);
            }
        }

        public
        string GetItemEnumerable(int t)
        {
            object t_ = ((PgpKey)m_t.GetOutputStream()[t]).GetSecretKeyText();
            return t_ as string;
        }

        public
        string GetItemClone(int t)
        {
            object t_ = ((PgpKey)m_t.GetOutputStream()[t]).GetKeyIdText();
            return t_ as string;
        }

        public
        string GetItemName(int t)
        {
            object t_ = ((PgpKey)m_t.GetOutputStream()[t]).GetHashText();
            return t_ as string;
        }

        public
        string GetItemChars(int t)
        {
            object t_ = ((PgpKey)m_t.GetOutputStream()[t]).GetOwnerText();
            return t_ as string;
        }

        public
        string GetItemEquatable(int t)
        {
            object t_ = ((PgpKey)m_t.GetOutputStream()[t]).GetKeyIdentity();
            return t_ as string;
        }

        public void SetItemValue(int t, string t_)
        {
            try
            {
                ((PgpKey)m_t.GetOutputStream()[t]).SetKeyIdentity(t_);
            }
            catch (ConnectionException d)
            {

                throw new ResultCodeException(d);
            }
        }

        public
        string GetItemComparable(int t)
        {
            object t_ = ((PgpKey)m_t.GetOutputStream()[t]).GetUserIdListing();
            return t_ as string;
        }

        public
        string GetItemComparableText(int t)
        {
            object t_ = ((PgpKey)m_t.GetOutputStream()[t]).GetName();
            return t_ as string;
        }

        public int GetItemInt(int t)
        {
            int t_ = ((PgpKey)m_t.GetOutputStream()[t]).GetFrameworkLabel();
            return t_;
        }

        public bool GetItemBool(int t)
        {
            bool t_ = ((PgpKey)m_t.GetOutputStream()[t]).HasValidSignature();
            return t_;
        }

        public
        string GetItemObjectText(int t)
        {
            object t_ = ((PgpKey)m_t.GetOutputStream()[t]).GetSignatureListing();
            return t_ as string;
        }

        public bool GetItemFlag(int t)
        {
            bool t_ = ((PgpKey)m_t.GetOutputStream()[t]).HasSecretKey();
            return t_;
        }

        public
        string GetItemCharText(int t)
        {
            object t_ = ((PgpKey)m_t.GetOutputStream()[t]).GetTrustText();
            return t_ as string;
        }

        public int GetItemCount(int t)
        {
            int t_ = ((PgpKey)m_t.GetOutputStream()[t]).GetTrustLevel();
            return t_;
        }

        public
        string GetItemEnumText(int t)
        {
            object t_ = ((PgpKey)m_t.GetOutputStream()[t]).GetFingerprintHex();
            return t_ as string;
        }

        public void SetItemName(int t, string t_)
        {
            try
            {
                ((PgpKey)m_t.GetOutputStream()[t]).ImportUserId(t_);
            }
            catch (ConnectionException d)
            {
                throw new ResultCodeException(d);
            }
        }

        public
        string GetConnectionInfoText()
        {
            object t = ((TransferConnection)m_t).GetResponseText();
            return t as string;
        }

        public
        string GetConvertibleText()
        {
            object t = m_t.GetConnectionText();
            return t as string;
        }

        public
        void SetConnectionText(string t)
        {
            try
            {
                m_t.SetConnectionText(t);
            }
            catch (ConnectionException d)
            {
                throw new ResultCodeException(d);
            }
        }

        public
        int GetConnectionCode()
        {
            int t = m_t.GetServerStatus();
            return t;
        }

        public void SetConnectionCode(int t)
        {
            try
            {
                m_t.SetServerStatus(t);
            }
            catch (ConnectionException d)
            {
                throw new ResultCodeException(d);
            }
        }

        public
        string GetConvertibleValue()
        {
            object t = m_t.GetServerName();
            return t as string;
        }

        public void SetLocalText(string t)
        {
            try
            {
                m_t.SetServerName(t);
            }
            catch (ConnectionException d)
            {
                throw new ResultCodeException(d);
            }
        }

        public
        int GetLocalState()
        {
            int t = m_t.GetTopLines();
            return t;
        }

        public void SetLocalState(int t)
        {
            try
            {
                m_t.SetLocalState(t);
            }
            catch (ConnectionException d)
            {
                throw new ResultCodeException(d);
            }
        }

        public
        byte[] GetRawBytes()
        {
            object t = m_t.GetBodyBytes();
            return t as byte[];
        }

        public
        string GetRawEnumerable()
        {
            object t = m_t.GetReplyTo();
            return t as string;
        }

        public
        int GetRawNumber()
        {
            int t = m_t.GetMessageCount();
            return t;
        }

        public
        string GetRawEquatableText()
        {
            object t = m_t.GetDateText();
            return t as string;
        }

        public
        string GetRawText()
        {
            object t = m_t.GetFromText();
            return t as string;
        }

        public int GetBufferCount()
        {
            return m_t.GetHeaderList().Count;
        }

        public string GetBufferEnumText(int t)
        {
            object t_ = ((TextAccumulator2)m_t.GetHeaderList()[t]).GetFrameworkLabel();
            return t_ as string;
        }

        public void SetBufferText(int t, string t_)
        {
            try
            {
                ((TextAccumulator2)m_t.GetHeaderList()[t]).SetText(t_);
            }
            catch (ConnectionException d)
            {
                throw new ResultCodeException(d);
            }
        }

        public string GetBufferComparableText(int t)
        {
            object t_ = ((TextAccumulator2)m_t.GetHeaderList()[t]).GetBuffer();
            return t_ as string;
        }

        public void SetBufferValue(int t, string t_)
        {
            try
            {
                ((TextAccumulator2)m_t.GetHeaderList()[t]).SetBuffer(t_);
            }
            catch (ConnectionException d)
            {
                throw new ResultCodeException(d);
            }
        }

        public
        string GetPrimaryText()
        {
            object t = m_t.GetCcList();
            return t as string;
        }

        public
        int GetPrimaryNumber()
        {
            int t = m_t.GetMessageNumber();
            return t;
        }

        public void SetPrimaryState(int t)
        {
            try
            {
                m_t.SetPrimaryState(t);
            }
            catch (ConnectionException d)
            {
                throw new ResultCodeException(d);
            }
        }

        public int GetAuxCount()
        {
            return m_t.GetRecipients().Count;
        }

        public string GetAuxText(int t)
        {
            object t_ = ((DisplayText)m_t.GetRecipients()[t]).GetFragment();
            return t_ as string;
        }

        public void SetAuxText(int t, string t_)
        {
            try
            {
                ((DisplayText)m_t.GetRecipients()[t]).SetFragment(t_);
            }
            catch (ConnectionException d)
            {
                throw new ResultCodeException(d);
            }
        }

        public string GetAuxEnumText(int t)
        {
            object t_ = ((DisplayText)m_t.GetRecipients()[t]).GetValue();
            return t_ as string;
        }

        public void SetAuxValue(int t, string t_)
        {
            try
            {
                ((DisplayText)m_t.GetRecipients()[t]).SetValue(t_);
            }
            catch (ConnectionException d)
            {
                throw new ResultCodeException(d);
            }
        }

        public string GetAuxName(int t)
        {
            object t_ = ((DisplayText)m_t.GetRecipients()[t]).GetSeparator();
            return t_ as string;
        }

        public void SetAuxName(int t, string t_)
        {
            try
            {
                ((DisplayText)m_t.GetRecipients()[t]).SetSeparator(t_);
            }
            catch (ConnectionException d)
            {
                throw new ResultCodeException(d);
            }
        }

        public int GetAuxNumber(int t)
        {
            int t_ = ((DisplayText)m_t.GetRecipients()[t]).GetCount();
            return t_;
        }

        public void SetAuxNumber(int t, int t_)
        {
            try
            {
                ((DisplayText)m_t.GetRecipients()[t]).SetCount(t_);
            }
            catch (ConnectionException d)
            {
                throw new ResultCodeException(d);
            }
        }

        public
        string GetSecondaryText()
        {
            object t = m_t.GetMessageId();
            return t as string;
        }

        public
        int GetSecondaryNumber()
        {
            int t = m_t.GetLineCount();
            return t;
        }

        public
        string GetSecondaryComparable()
        {
            object t = m_t.GetSubjectText();
            return t as string;
        }

        public
        string GetSecondaryObject()
        {
            object t = m_t.GetBodyText();
            return t as string;
        }

        public
        string GetSecondaryClone()
        {
            object t = m_t.GetToText();
            return t as string;
        }

        public
        string GetSecondaryComparableText()
        {
            object t = m_t.GetSubject();
            return t as string;
        }

        public
        string GetSecondaryConvertible()
        {
            object t = m_t.GetPassword();
            return t as string;
        }

        public
        void SetSecondaryText(string t)
        {
            try
            {
                m_t.SetSecondaryText(t);
            }
            catch (ConnectionException d)
            {
                throw new ResultCodeException(d);
            }
        }

        public void AddSecondaryItemAt(int t)
        {
            m_t.RetrieveMessage().RemoveAt(t);
        }

        public void ClearSecondaryList()
        {
            m_t.RetrieveMessage().Clear();
        }

        public void AddSecondaryString(string t)
        {
            m_t.RetrieveMessage().Add(new PgpKey(t));
        }

        public void AddSecondaryBytes(byte[] t_)
        {
            m_t.RetrieveMessage().Add((object)new PgpKey(t_ != null ? (byte[])t_.Clone() : null));
        }

        public void AddSecondaryPair(string t, string t_)
        {
            m_t.RetrieveMessage().Add(new PgpKey(t, t_));
        }

        public
        void AddSecondaryQuad(string t, string t_, string u, string w)
        {
            m_t.RetrieveMessage().Add(new PgpKey(t, t_, u, w));
        }

        public void AddSecondaryBytesString(byte[] t_, string t)
        {
            m_t.RetrieveMessage().Add((object)new PgpKey(t_ != null ? (byte[])t_.Clone() : null, t));
        }

        public int GetSecondaryCount()
        {
            int t_ = m_t.RetrieveMessage().Count;
            return t_;
        }

        public string GetSecondaryItemText(int t)
        {
            object t_ = ((PgpKey)m_t.RetrieveMessage()[t]).ExportPublicText();
            return t_ as string;
        }

        public byte[] GetSecondaryItemBytes(int t)
        {
            object t_ = ((PgpKey)m_t.RetrieveMessage()[t]).GetSignatureBytes();
            return t_ as byte[];
        }

        public string GetSecondaryItemDecoded(int t)
        {
            try
            {
                object t_ = CodecHelper.GetString(((PgpKey)m_t.RetrieveMessage()[t]).GetSignatureBytes(),
                  ((SessionBase)m_t).GetSigningCertificate());
                return t_ as string;
            }
            catch (ConnectionException d)
            {
                throw new ResultCodeException(d);
            }
        }

        public void SetSecondaryItemBytes(int t, byte[] t_)
        {
            try
            {
                ((PgpKey)m_t.RetrieveMessage()[t]).ImportAllBytes(t_ != null ? (byte[])t_.Clone() : null);
            }
            catch (ConnectionException d)
            {

                throw new ResultCodeException(d);
            }
        }

        public void SetSecondaryItemRange(int t, byte[] t_, int u, int w)
        {
            try
            {
                ((PgpKey)m_t.RetrieveMessage()[t]).ImportAllBytes(EncodingHelper.SliceBytes(t_, u, w));
            }
            catch (ConnectionException d)
            {

                throw new ResultCodeException(d);
            }
        }

        public void SetSecondaryItemText(int t, string t_)
        {
            try
            {
                ((PgpKey)m_t.RetrieveMessage()[t]).ImportAllBytes(EncodingHelper.EncodeDefault(t_));
            }
            catch (ConnectionException d)
            {
                throw new ResultCodeException(d);
            }
        }

        public
        string GetSecondaryItemComparable(int t)
        {
            object t_ = ((PgpKey)m_t.RetrieveMessage()[t]).GetSecretKeyText();
            return t_ as string;
        }

        public
        string GetSecondaryItemClone(int t)
        {
            object t_ = ((PgpKey)m_t.RetrieveMessage()[t]).GetKeyIdText();
            return t_ as string;
        }

        public
        string GetSecondaryItemName(int t)
        {
            object t_ = ((PgpKey)m_t.RetrieveMessage()[t]).GetHashText();
            return t_ as string;
        }

        public
        string GetSecondaryItemChars(int t)
        {
            object t_ = ((PgpKey)m_t.RetrieveMessage()[t]).GetOwnerText();
            return t_ as string;
        }

        public
        string GetSecondaryItemObject(int t)
        {
            object t_ = ((PgpKey)m_t.RetrieveMessage()[t]).GetKeyIdentity();
            return t_ as string;
        }

        public void SetSecondaryItemValue(int t, string t_)
        {
            try
            {
                ((PgpKey)m_t.RetrieveMessage()[t]).SetKeyIdentity(t_);
            }
            catch (ConnectionException d)
            {

                throw new ResultCodeException(d);
            }
        }

        public
        string GetSecondaryItemRaw(int t)
        {
            object t_ = ((PgpKey)m_t.RetrieveMessage()[t]).GetUserIdListing();
            return t_ as string;
        }

        public
        string GetSecondaryItemComparableText(int t)
        {
            object t_ = ((PgpKey)m_t.RetrieveMessage()[t]).GetName();
            return t_ as string;
        }

        public int GetSecondaryItemInt(int t)
        {
            int t_ = ((PgpKey)m_t.RetrieveMessage()[t]).GetFrameworkLabel();
            return t_;
        }

        public bool GetSecondaryItemBool(int t)
        {
            bool t_ = ((PgpKey)m_t.RetrieveMessage()[t]).HasValidSignature();
            return t_;
        }

        public
        string GetSecondaryItemCharText(int t)
        {
            object t_ = ((PgpKey)m_t.RetrieveMessage()[t]).GetSignatureListing();
            return t_ as string;
        }

        public bool GetSecondaryItemFlag(int t)
        {
            bool t_ = ((PgpKey)m_t.RetrieveMessage()[t]).HasSecretKey();
            return t_;
        }

        public
        string GetSecondaryItemEquatable(int t)
        {
            object t_ = ((PgpKey)m_t.RetrieveMessage()[t]).GetTrustText();
            return t_ as string;
        }

        public int GetSecondaryItemCount(int t)
        {
            int t_ = ((PgpKey)m_t.RetrieveMessage()[t]).GetTrustLevel();
            return t_;
        }

        public
        string GetSecondaryItemClonable(int t)
        {
            object t_ = ((PgpKey)m_t.RetrieveMessage()[t]).GetFingerprintHex();
            return t_ as string;
        }

        public void SetSecondaryItemName(int t, string t_)
        {
            try
            {
                ((PgpKey)m_t.RetrieveMessage()[t]).ImportUserId(t_);
            }
            catch (ConnectionException d)
            {
                throw new ResultCodeException(d);
            }
        }

        public void AddKeyDefault()
        {
            try
            {
                m_t.SetKeyCertificate(new CertificateRecord());
            }
            catch (ConnectionException e)
            {
                throw new ResultCodeException(e);
            }
        }

        public void AddKeyText(string t)
        {
            try
            {
                m_t.SetKeyCertificate(new CertificateRecord(t));
            }
            catch (ConnectionException d)
            {
                throw new ResultCodeException(d);
            }
        }

        public void AddKeyBytes(byte[] t)
        {
            try
            {
                m_t.SetKeyCertificate(new CertificateRecord(t != null ? (byte[])t.Clone() : null));
            }
            catch (ConnectionException d)
            {
                throw new ResultCodeException(d);
            }
        }

        public void AddKeyTriple(int t, string d, string t_, string u)
        {
            try
            {
                m_t.SetKeyCertificate(new CertificateRecord(t, d, t_, u));
            }
            catch (ConnectionException e)
            {
                throw new ResultCodeException(e);
            }
        }

        public void AddKeyWithBytes(int t, string d, string t_, byte[] u)
        {
            try
            {
                m_t.SetKeyCertificate(new CertificateRecord(t, d, t_, u != null ? (byte[])u.Clone() : null));
            }
            catch (ConnectionException e)
            {
                throw new ResultCodeException(e);
            }
        }

        public void AddKeyWithBytesFirst(int t, byte[] d, string t_, string u)
        {
            try
            {
                m_t.SetKeyCertificate(new CertificateRecord(t, d != null ? (byte[])d.Clone() : null, t_, u));
            }
            catch (ConnectionException e)
            {
                throw new ResultCodeException(e);
            }
        }

        public void AddKeyWithBothBytes(int t, byte[] d, string t_, byte[] u)
        {
            try
            {
                m_t.SetKeyCertificate(new CertificateRecord(t, d != null ? (byte[])d.Clone() : null, t_, u != null ? (byte[])u.Clone() : null));
            }
            catch (ConnectionException e)
            {
                throw new ResultCodeException(e);
            }
        }

        public
        string GetKeyName()
        {
            object t = m_t.GetKeyCertificate().GetValidFromText();
            return t as string;
        }

        public
        byte[] GetKeyBytes()
        {
            object t = m_t.GetKeyCertificate().GetExportData();
            return t as byte[];
        }

        public
        void SetKeyBytes(byte[] t)
        {
            try
            {
                m_t.GetKeyCertificate().LoadFromData(t != null ? (byte[])t.Clone() : null);
            }
            catch (ConnectionException d)
            {
                throw new ResultCodeException(d);
            }
        }

        public
        void SetKeyBytesRange(byte[] t, int d, int t_)
        {
            try
            {
                m_t.GetKeyCertificate().LoadFromData(EncodingHelper.SliceBytes(t, d, t_));
            }
            catch (ConnectionException e)
            {
                throw new ResultCodeException(e);
            }
        }

        public
        void SetKeyText(string t)
        {
            try
            {
                m_t.GetKeyCertificate().LoadFromData(EncodingHelper.EncodeDefault(t));
            }
            catch (ConnectionException d)
            {
                throw new ResultCodeException(d);
            }
        }

        public
        string GetKeyChars()
        {
            object t = m_t.GetKeyCertificate().GetValidToText();
            return t as string;
        }

        public
        string GetKeyValue()
        {
            object t = m_t.GetKeyCertificate().GetEnhancedKeyUsage();
            return t as string;
        }

        public
        void SetKeyValueText(string t)
        {
            try
            {
                m_t.GetKeyCertificate().SetEnhancedKeyUsage(t);
            }
            catch (ConnectionException d)
            {
                throw new ResultCodeException(d);
            }
        }

        public
        string GetKeyEnumerable()
        {
            object t = m_t.GetKeyCertificate().GetSshPublicKey();
            return t as string;
        }

        public
        string GetKeyObject()
        {
            object t = m_t.GetKeyCertificate().GetSerialNumber();
            return t as string;
        }

        public
        string GetKeyConvertible()
        {
            object t = m_t.GetKeyCertificate().GetTextData();
            return t as string;
        }

        public bool GetKeyFlag()
        {
            bool t = m_t.GetKeyCertificate().HasPrivateKey();
            return t;
        }

        public
        string GetKeyEquatable()
        {
            object t = m_t.GetKeyCertificate().GetKeyContainer();
            return t as string;
        }

        public
        string GetKeyEquatableText()
        {
            object t = m_t.GetKeyCertificate().GetCharData();
            return t as string;
        }

        public
        string GetKeyConvertibleText()
        {
            object t = m_t.GetKeyCertificate().GetKeyAlgorithmName();
            return t as string;
        }

        public
        void SetKeyEquatableText(string t)
        {
            try
            {
                m_t.GetKeyCertificate().SetKeyAlgorithm(t);
            }
            catch (ConnectionException d)
            {
                throw new ResultCodeException(d);
            }
        }

        public
        int GetKeyCount()
        {
            int t = m_t.GetKeyCertificate().GetVersion();
            return t;
        }

        public
        string GetKeyComparable()
        {
            object t = m_t.GetKeyCertificate().GetFriendlyName();
            return t as string;
        }

        public
        string GetKeyComparableName()
        {
            object t = m_t.GetKeyCertificate().GetSubjectSummary();
            return t as string;
        }

        public
        byte[] GetKeyArray()
        {
            object t = m_t.GetKeyCertificate().GetStoreBytes();
            return t as byte[];
        }

        public
        void SetKeyArray(byte[] t)
        {
            try
            {
                m_t.GetKeyCertificate().SetStoreData(t != null ? (byte[])t.Clone() : null);
            }
            catch (ConnectionException d)
            {
                throw new ResultCodeException(d);
            }
        }

        public
        void SetKeyArrayRange(byte[] t, int d, int t_)
        {
            try
            {
                m_t.GetKeyCertificate().SetStoreData(EncodingHelper.SliceBytes(t, d, t_));
            }
            catch (ConnectionException e)
            {
                throw new ResultCodeException(e);
            }
        }

        public
        void SetKeyArrayText(string t)
        {
            try
            {
                m_t.GetKeyCertificate().SetStoreData(EncodingHelper.EncodeDefault(t));
            }
            catch (ConnectionException d)
            {
                throw new ResultCodeException(d);
            }
        }

        public
        string GetKeyComparableValue()
        {
            object t = m_t.GetKeyCertificate().GetDotNetLabelText();
            return t as string;
        }

        public
        void SetKeyFormatted(string t)
        {
            try
            {
                m_t.GetKeyCertificate().SetStorePath(t);
            }
            catch (ConnectionException d)
            {
                throw new ResultCodeException(d);
            }
        }

        public
        int GetKeyStoreType()
        {
            int t = m_t.GetKeyCertificate().GetStoreType();
            return t;
        }

        public
        string GetKeyStoreTypeName()
        {
            string t_;
            try
            {
                int t = GetKeyStoreType();

                switch (t)
                {
                    case 0:
                        t_ = "USER";
                        break;
                    case 1:
                        t_ = "MACHINE";
                        break;
                    case 2:
                        t_ = "PFXFILE";
                        break;
                    case 3:
                        t_ = "PFXBLOB";
                        break;
                    case 4:
                        t_ = "JKSFILE";
                        break;
                    case 5:
                        t_ = "JKSBLOB";
                        break;
                    case 6:
                        t_ = "PEMKEY_FILE";
                        break;
                    case 7:
                        t_ = "PEMKEY_BLOB";
                        break;
                    case 8:
                        t_ = "PUBLIC_KEY_FILE";
                        break;
                    case 9:
                        t_ = "PUBLIC_KEY_BLOB";
                        break;
                    case 10:
                        t_ = "SSHPUBLIC_KEY_BLOB";
                        break;
                    case 11:
                        t_ = "P7BFILE";
                        break;
                    case 12:
                        t_ = "P7BBLOB";
                        break;
                    case 13:
                        t_ = "SSHPUBLIC_KEY_FILE";
                        break;
                    case 14:
                        t_ = "PPKFILE";
                        break;
                    case 15:
                        t_ = "PPKBLOB";
                        break;
                    case 16:
                        t_ = "XMLFILE";
                        break;
                    case 17:
                        t_ = "XMLBLOB";
                        break;
                    default:
                        throw new ConnectionException("The Enum value '" + t + "' is invalid.");
                }
            }
            catch (ConnectionException e)
            {
                throw new ResultCodeException(e);
            }

            return t_;
        }

        public
        void SetKeyStoreType(int t)
        {
            try
            {
                m_t.GetKeyCertificate().SetStoreType(t);
            }
            catch (ConnectionException d)
            {
                throw new ResultCodeException(d);
            }
        }

        public
        void SetKeyStoreTypeByName(string t)
        {
            try
            {
                if (t == null)
                {

                    throw new ConnectionException("The Enum string value can't be null.");
                }
                string d = EnumParser.TrimText<string>(t, 940, 933) as string;
                switch (d)
                {
                    case "USER":
                        SetKeyStoreType(0);
                        return;
                    case "MACHINE":
                        SetKeyStoreType(1);
                        return;
                    case "PFXFILE":
                        SetKeyStoreType(2);
                        return;
                    case "PFXBLOB":
                        SetKeyStoreType(3);
                        return;
                    case "JKSFILE":
                        SetKeyStoreType(4);
                        return;
                    case "JKSBLOB":
                        SetKeyStoreType(5);
                        return;
                    case "PEMKEY_FILE":
                        SetKeyStoreType(6);
                        return;
                    case "PEMKEY_BLOB":
                        SetKeyStoreType(7);
                        return;
                    case "PUBLIC_KEY_FILE":
                        SetKeyStoreType(8);
                        return;
                    case "PUBLIC_KEY_BLOB":
                        SetKeyStoreType(9);
                        return;
                    case "SSHPUBLIC_KEY_BLOB":
                        SetKeyStoreType(10);
                        return;
                    case "P7BFILE":
                        SetKeyStoreType(11);
                        return;
                    case "P7BBLOB":
                        SetKeyStoreType(12);
                        return;
                    case "SSHPUBLIC_KEY_FILE":
                        SetKeyStoreType(13);
                        return;
                    case "PPKFILE":
                        SetKeyStoreType(14);
                        return;
                    case "PPKBLOB":
                        SetKeyStoreType(15);
                        return;
                    case "XMLFILE":
                        SetKeyStoreType(16);
                        return;
                    case "XMLBLOB":
                        SetKeyStoreType(17);
                        return;
                }
                throw new ConnectionException("The Enum string value '" + t + "' is invalid.");
            }
            catch (ConnectionException e)
            {
                throw new ResultCodeException(e);
            }

        }

        public
        string GetKeyConvertibleValue()
        {
            object t = m_t.GetKeyCertificate().GetSubjectName();
            return t as string;
        }

        public
        void SetKeyStoreName(string t)
        {
            try
            {
                m_t.GetKeyCertificate().LoadBySubject(t);
            }
            catch (ConnectionException d)
            {
                throw new ResultCodeException(d);
            }
        }

        public
        string GetKeyStoreObject()
        {
            object t = m_t.GetKeyCertificate().GetSubjectAltNameText();
            return t as string;
        }

        public
        string GetKeyStoreValue()
        {
            object t = m_t.GetKeyCertificate().GetThumbprintText();
            return t as string;
        }

        public
        string GetKeyStoreComparable()
        {
            object t = m_t.GetKeyCertificate().GetIssuerText();
            return t as string;
        }

        public
        string GetKeyStoreConvertible()
        {
            object t = m_t.GetKeyCertificate().GetKeyUsageText();
            return t as string;
        }

        public
        void SetKeyStoreFile(string t)
        {
            try
            {
                m_t.GetKeyCertificate().SetKeyUsageText(t);
            }
            catch (ConnectionException d)
            {
                throw new ResultCodeException(d);
            }
        }

        public
        int GetKeyStoreNumber()
        {
            int t = m_t.GetKeyCertificate().GetKeyUsageFlags();
            return t;
        }

        public
        void SetKeyStoreNumber(int t)
        {
            try
            {
                m_t.GetKeyCertificate().SetKeyUsageFlags(t);
            }
            catch (ConnectionException d)
            {
                throw new ResultCodeException(d);
            }
        }

        public
        string GetKeyStoreText()
        {
            object t = m_t.GetKeyCertificate().GetPrivateKeyName();
            return t as string;
        }

        public void AddDefaultKeyStore()
        {
            try
            {
                m_t.SetStoreCertificate(new CertificateRecord());
            }
            catch (ConnectionException e)
            {
                throw new ResultCodeException(e);
            }
        }

        public void AddKeyStoreText(string t)
        {
            try
            {
                m_t.SetStoreCertificate(new CertificateRecord(t));
            }
            catch (ConnectionException d)
            {
                throw new ResultCodeException(d);
            }
        }

        public void AddKeyStoreBytes(byte[] t)
        {
            try
            {
                m_t.SetStoreCertificate(new CertificateRecord(t != null ? (byte[])t.Clone() : null));
            }
            catch (ConnectionException d)
            {
                throw new ResultCodeException(d);
            }
        }

        public void AddKeyStoreTriple(int t, string d, string t_, string u)
        {
            try
            {
                m_t.SetStoreCertificate(new CertificateRecord(t, d, t_, u));
            }
            catch (ConnectionException e)
            {
                throw new ResultCodeException(e);
            }
        }

        public void AddKeyStoreWithBytes(int t, string d, string t_, byte[] u)
        {
            try
            {
                m_t.SetStoreCertificate(new CertificateRecord(t, d, t_, u != null ? (byte[])u.Clone() : null));
            }
            catch (ConnectionException e)
            {
                throw new ResultCodeException(e);
            }
        }

        public void AddKeyStoreWithBytesFirst(int t, byte[] d, string t_, string u)
        {
            try
            {
                m_t.SetStoreCertificate(new CertificateRecord(t, d != null ? (byte[])d.Clone() : null, t_, u));
            }
            catch (ConnectionException e)
            {
                throw new ResultCodeException(e);
            }
        }

        public void AddKeyStoreWithBothBytes(int t, byte[] d, string t_, byte[] u)
        {
            try
            {
                m_t.SetStoreCertificate(new CertificateRecord(t, d != null ? (byte[])d.Clone() : null, t_, u != null ? (byte[])u.Clone() : null));
            }
            catch (ConnectionException e)
            {
                throw new ResultCodeException(e);
            }
        }

        public
        string GetStoreName()
        {
            object t = m_t.GetStoreCertificate().GetValidFromText();
            return t as string;
        }

        public
        byte[] GetStoreBytes()
        {
            object t = m_t.GetStoreCertificate().GetExportData();
            return t as byte[];
        }

        public
        void SetStoreBytes(byte[] t)
        {
            try
            {
                m_t.GetStoreCertificate().LoadFromData(t != null ? (byte[])t.Clone() : null);
            }
            catch (ConnectionException d)
            {
                throw new ResultCodeException(d);
            }
        }

        public
        void SetStoreBytesRange(byte[] t, int d, int t_)
        {
            try
            {
                m_t.GetStoreCertificate().LoadFromData(EncodingHelper.SliceBytes(t, d, t_));
            }
            catch (ConnectionException e)
            {
                throw new ResultCodeException(e);
            }
        }

        public
        void SetStoreText(string t)
        {
            try
            {
                m_t.GetStoreCertificate().LoadFromData(EncodingHelper.EncodeDefault(t));
            }
            catch (ConnectionException d)
            {
                throw new ResultCodeException(d);
            }
        }

        public
        string GetStoreChars()
        {
            object t = m_t.GetStoreCertificate().GetValidToText();
            return t as string;
        }

        public
        string GetStoreValue()
        {
            object t = m_t.GetStoreCertificate().GetEnhancedKeyUsage();
            return t as string;
        }

        public
        void SetStoreValueText(string t)
        {
            try
            {
                m_t.GetStoreCertificate().SetEnhancedKeyUsage(t);
            }
            catch (ConnectionException d)
            {
                throw new ResultCodeException(d);
            }
        }

        public
        string GetStoreEnumerable()
        {
            object t = m_t.GetStoreCertificate().GetSshPublicKey();
            return t as string;
        }

        public
        string GetStoreEquatable()
        {
            object t = m_t.GetStoreCertificate().GetSerialNumber();
            return t as string;
        }

        public
        string GetStoreClonable()
        {
            object t = m_t.GetStoreCertificate().GetTextData();
            return t as string;
        }

        public bool GetStoreFlag()
        {
            bool t = m_t.GetStoreCertificate().HasPrivateKey();
            return t;
        }

        public
        string GetStoreEquatableValue()
        {
            object t = m_t.GetStoreCertificate().GetKeyContainer();
            return t as string;
        }

        public
        string GetStoreConvertibleValue()
        {
            object t = m_t.GetStoreCertificate().GetCharData();
            return t as string;
        }

        public
        string GetStoreCharsValue()
        {
            object t = m_t.GetStoreCertificate().GetKeyAlgorithmName();
            return t as string;
        }

        public
        void SetStoreEquatableText(string t)
        {
            try
            {
                m_t.GetStoreCertificate().SetKeyAlgorithm(t);
            }
            catch (ConnectionException d)
            {
                throw new ResultCodeException(d);
            }
        }

        public
        int GetStoreCount()
        {
            int t = m_t.GetStoreCertificate().GetVersion();
            return t;
        }

        public
        string GetStoreEquatableName()
        {
            object t = m_t.GetStoreCertificate().GetFriendlyName();
            return t as string;
        }

        public
        string GetStoreComparableValue()
        {
            object t = m_t.GetStoreCertificate().GetSubjectSummary();
            return t as string;
        }

        public
        byte[] GetStoreObjectBytes()
        {
            object t = m_t.GetStoreCertificate().GetStoreBytes();
            return t as byte[];
        }

        public
        void SetStoreObjectBytes(byte[] t)
        {
            try
            {
                m_t.GetStoreCertificate().SetStoreData(t != null ? (byte[])t.Clone() : null);
            }
            catch (ConnectionException d)
            {
                throw new ResultCodeException(d);
            }
        }

        public
        void SetStoreObjectRange(byte[] t, int d, int t_)
        {
            try
            {
                m_t.GetStoreCertificate().SetStoreData(EncodingHelper.SliceBytes(t, d, t_));
            }
            catch (ConnectionException e)
            {
                throw new ResultCodeException(e);
            }
        }

        public
        void SetStoreObjectText(string t)
        {
            try
            {
                m_t.GetStoreCertificate().SetStoreData(EncodingHelper.EncodeDefault(t));
            }
            catch (ConnectionException d)
            {
                throw new ResultCodeException(d);
            }
        }

        public
        string GetStoreObjectName()
        {
            object t = m_t.GetStoreCertificate().GetDotNetLabelText();
            return t as string;
        }

        public
        void SetStoreFormatted(string t)
        {
            try
            {
                m_t.GetStoreCertificate().SetStorePath(t);
            }
            catch (ConnectionException d)
            {
                throw new ResultCodeException(d);
            }
        }

        public
        int GetStoreType()
        {
            int t = m_t.GetStoreCertificate().GetStoreType();
            return t;
        }

        public
        string GetStoreTypeName()
        {
            string t_;
            try
            {
                int t = GetStoreType();

                switch (t)
                {
                    case 0:
                        t_ = "USER";
                        break;
                    case 1:
                        t_ = "MACHINE";
                        break;
                    case 2:
                        t_ = "PFXFILE";
                        break;
                    case 3:
                        t_ = "PFXBLOB";
                        break;
                    case 4:
                        t_ = "JKSFILE";
                        break;
                    case 5:
                        t_ = "JKSBLOB";
                        break;
                    case 6:
                        t_ = "PEMKEY_FILE";
                        break;
                    case 7:
                        t_ = "PEMKEY_BLOB";
                        break;
                    case 8:
                        t_ = "PUBLIC_KEY_FILE";
                        break;
                    case 9:
                        t_ = "PUBLIC_KEY_BLOB";
                        break;
                    case 10:
                        t_ = "SSHPUBLIC_KEY_BLOB";
                        break;
                    case 11:
                        t_ = "P7BFILE";
                        break;
                    case 12:
                        t_ = "P7BBLOB";
                        break;
                    case 13:
                        t_ = "SSHPUBLIC_KEY_FILE";
                        break;
                    case 14:
                        t_ = "PPKFILE";
                        break;
                    case 15:
                        t_ = "PPKBLOB";
                        break;
                    case 16:
                        t_ = "XMLFILE";
                        break;
                    case 17:
                        t_ = "XMLBLOB";
                        break;
                    default:
                        throw new ConnectionException("The Enum value '" + t + "' is invalid.");
                }
            }
            catch (ConnectionException e)
            {
                throw new ResultCodeException(e);
            }

            return t_;
        }

        public
        void SetStoreType(int t)
        {
            try
            {
                m_t.GetStoreCertificate().SetStoreType(t);
            }
            catch (ConnectionException d)
            {
                throw new ResultCodeException(d);
            }
        }

        public
        void SetStoreTypeByName(string t)
        {
            try
            {
                if (t == null)
                {

                    throw new ConnectionException("The Enum string value can't be null.");
                }
                string d = EnumParser.TrimText<string>(t, 394, 387) as string;
                switch (d)
                {
                    case "USER":
                        SetStoreType(0);
                        return;
                    case "MACHINE":
                        SetStoreType(1);
                        return;
                    case "PFXFILE":
                        SetStoreType(2);
                        return;
                    case "PFXBLOB":
                        SetStoreType(3);
                        return;
                    case "JKSFILE":
                        SetStoreType(4);
                        return;
                    case "JKSBLOB":
                        SetStoreType(5);
                        return;
                    case "PEMKEY_FILE":
                        SetStoreType(6);
                        return;
                    case "PEMKEY_BLOB":
                        SetStoreType(7);
                        return;
                    case "PUBLIC_KEY_FILE":
                        SetStoreType(8);
                        return;
                    case "PUBLIC_KEY_BLOB":
                        SetStoreType(9);
                        return;
                    case "SSHPUBLIC_KEY_BLOB":
                        SetStoreType(10);
                        return;
                    case "P7BFILE":
                        SetStoreType(11);
                        return;
                    case "P7BBLOB":
                        SetStoreType(12);
                        return;
                    case "SSHPUBLIC_KEY_FILE":
                        SetStoreType(13);
                        return;
                    case "PPKFILE":
                        SetStoreType(14);
                        return;
                    case "PPKBLOB":
                        SetStoreType(15);
                        return;
                    case "XMLFILE":
                        SetStoreType(16);
                        return;
                    case "XMLBLOB":
                        SetStoreType(17);
                        return;
                }
                throw new ConnectionException("The Enum string value '" + t + "' is invalid.");
            }
            catch (ConnectionException e)
            {
                throw new ResultCodeException(e);
            }

        }

        public
        string GetStoreConvertibleText()
        {
            object t = m_t.GetStoreCertificate().GetSubjectName();
            return t as string;
        }

        public
        void SetStoreFile(string t)
        {
            try
            {
                m_t.GetStoreCertificate().LoadBySubject(t);
            }
            catch (ConnectionException d)
            {
                throw new ResultCodeException(d);
            }
        }

        public
        string GetStoreFileObject()
        {
            object t = m_t.GetStoreCertificate().GetSubjectAltNameText();
            return t as string;
        }

        public
        string GetStoreFileClone()
        {
            object t = m_t.GetStoreCertificate().GetThumbprintText();
            return t as string;
        }

        public
        string GetStoreFileChars()
        {
            object t = m_t.GetStoreCertificate().GetIssuerText();
            return t as string;
        }

        public
        string GetStoreFileComparable()
        {
            object t = m_t.GetStoreCertificate().GetKeyUsageText();
            return t as string;
        }

        public
        void SetStoreFileText(string t)
        {
            try
            {
                m_t.GetStoreCertificate().SetKeyUsageText(t);
            }
            catch (ConnectionException d)
            {
                throw new ResultCodeException(d);
            }
        }

        public
        int GetStoreFileNumber()
        {
            int t = m_t.GetStoreCertificate().GetKeyUsageFlags();
            return t;
        }

        public
        void SetStoreFileNumber(int t)
        {
            try
            {
                m_t.GetStoreCertificate().SetKeyUsageFlags(t);
            }
            catch (ConnectionException d)
            {
                throw new ResultCodeException(d);
            }
        }

        public
        string GetStoreFileEquatable()
        {
            object t = m_t.GetStoreCertificate().GetPrivateKeyName();
            return t as string;
        }

        public
        string GetStoreFileComparableName()
        {
            object t = m_t.GetStoreFileCertificate().GetValidFromText();
            return t as string;
        }

        public
        byte[] GetStoreFileBytes()
        {
            object t = m_t.GetStoreFileCertificate().GetExportData();
            return t as byte[];
        }

        public
        void SetStoreFileBytes(byte[] t)
        {
            try
            {
                m_t.GetStoreFileCertificate().LoadFromData(t != null ? (byte[])t.Clone() : null);
            }
            catch (ConnectionException d)
            {
                throw new ResultCodeException(d);
            }
        }

        public
        void SetStoreFileRange(byte[] t, int d, int t_)
        {
            try
            {
                m_t.GetStoreFileCertificate().LoadFromData(EncodingHelper.SliceBytes(t, d, t_));
            }
            catch (ConnectionException e)
            {
                throw new ResultCodeException(e);
            }
        }

        public
        void SetStoreFileValue(string t)
        {
            try
            {
                m_t.GetStoreFileCertificate().LoadFromData(EncodingHelper.EncodeDefault(t));
            }
            catch (ConnectionException d)
            {
                throw new ResultCodeException(d);
            }
        }

        public
        string GetStoreFileChars2()
        {
            object t = m_t.GetStoreFileCertificate().GetValidToText();
            return t as string;
        }

        public
        string GetStoreFileEquatable2()
        {
            object t = m_t.GetStoreFileCertificate().GetEnhancedKeyUsage();
            return t as string;
        }

        public
        void SetStoreFileFormatted(string t)
        {
            try
            {
                m_t.GetStoreFileCertificate().SetEnhancedKeyUsage(t);
            }
            catch (ConnectionException d)
            {
                throw new ResultCodeException(d);
            }
        }

        public
        string GetStoreFileEquatable3()
        {
            object t = m_t.GetStoreFileCertificate().GetSshPublicKey();
            return t as string;
        }

        public
        string GetStoreFileEquatable4()
        {
            object t = m_t.GetStoreFileCertificate().GetSerialNumber();
            return t as string;
        }

        public
        string GetStoreFileValue()
        {
            object t = m_t.GetStoreFileCertificate().GetTextData();
            return t as string;
        }

        public bool GetStoreFileFlag()
        {
            bool t = m_t.GetStoreFileCertificate().HasPrivateKey();
            return t;
        }

        public
        string GetStoreFileEnumerable()
        {
            object t = m_t.GetStoreFileCertificate().GetKeyContainer();
            return t as string;
        }

        public
        string GetStoreFileCharsValue()
        {
            object t = m_t.GetStoreFileCertificate().GetCharData();
            return t as string;
        }

        public
        string GetStoreFileConvertible()
        {
            object t = m_t.GetStoreFileCertificate().GetKeyAlgorithmName();
            return t as string;
        }

        public
        void SetStoreFileEquatableText(string t)
        {
            try
            {
                m_t.GetStoreFileCertificate().SetKeyAlgorithm(t);
            }
            catch (ConnectionException d)
            {
                throw new ResultCodeException(d);
            }
        }

        public
        int GetStoreFileCount()
        {
            int t = m_t.GetStoreFileCertificate().GetVersion();
            return t;
        }

        public
        string GetStoreFileEnumerableName()
        {
            object t = m_t.GetStoreFileCertificate().GetFriendlyName();
            return t as string;
        }

        public
        string GetStoreFileComparableText()
        {
            object t = m_t.GetStoreFileCertificate().GetSubjectSummary();
            return t as string;
        }

        public
        byte[] GetStoreFileObjectBytes()
        {
            object t = m_t.GetStoreFileCertificate().GetStoreBytes();
            return t as byte[];
        }

        public
        void SetStoreFileObjectBytes(byte[] t)
        {
            try
            {
                m_t.GetStoreFileCertificate().SetStoreData(t != null ? (byte[])t.Clone() : null);
            }
            catch (ConnectionException d)
            {
                throw new ResultCodeException(d);
            }
        }

        public
        void SetStoreFileObjectRange(byte[] t, int d, int t_)
        {
            try
            {
                m_t.GetStoreFileCertificate().SetStoreData(EncodingHelper.SliceBytes(t, d, t_));
            }
            catch (ConnectionException e)
            {
                throw new ResultCodeException(e);
            }
        }

        public
        void SetStoreFileObjectText(string t)
        {
            try
            {
                m_t.GetStoreFileCertificate().SetStoreData(EncodingHelper.EncodeDefault(t));
            }
            catch (ConnectionException d)
            {
                throw new ResultCodeException(d);
            }
        }

        public
        string GetStoreFileEnumerableText()
        {
            object t = m_t.GetStoreFileCertificate().GetDotNetLabelText();
            return t as string;
        }

        public
        void SetStoreFileWrite(string t)
        {
            try
            {
                m_t.GetStoreFileCertificate().SetStorePath(t);
            }
            catch (ConnectionException d)
            {
                throw new ResultCodeException(d);
            }
        }

        public
        int GetStoreFileType()
        {
            int t = m_t.GetStoreFileCertificate().GetStoreType();
            return t;
        }

        public
        string GetStoreFileTypeName()
        {
            string t_;
            try
            {
                int t = GetStoreFileType();

                switch (t)
                {
                    case 0:
                        t_ = "USER";
                        break;
                    case 1:
                        t_ = "MACHINE";
                        break;
                    case 2:
                        t_ = "PFXFILE";
                        break;
                    case 3:
                        t_ = "PFXBLOB";
                        break;
                    case 4:
                        t_ = "JKSFILE";
                        break;
                    case 5:
                        t_ = "JKSBLOB";
                        break;
                    case 6:
                        t_ = "PEMKEY_FILE";
                        break;
                    case 7:
                        t_ = "PEMKEY_BLOB";
                        break;
                    case 8:
                        t_ = "PUBLIC_KEY_FILE";
                        break;
                    case 9:
                        t_ = "PUBLIC_KEY_BLOB";
                        break;
                    case 10:
                        t_ = "SSHPUBLIC_KEY_BLOB";
                        break;
                    case 11:
                        t_ = "P7BFILE";
                        break;
                    case 12:
                        t_ = "P7BBLOB";
                        break;
                    case 13:
                        t_ = "SSHPUBLIC_KEY_FILE";
                        break;
                    case 14:
                        t_ = "PPKFILE";
                        break;
                    case 15:
                        t_ = "PPKBLOB";
                        break;
                    case 16:
                        t_ = "XMLFILE";
                        break;
                    case 17:
                        t_ = "XMLBLOB";
                        break;
                    default:
                        throw new ConnectionException("The Enum value '" + t + "' is invalid.");
                }
            }
            catch (ConnectionException e)
            {
                throw new ResultCodeException(e);
            }

            return t_;
        }

        public
        void SetStoreFileTypeNumber(int t)
        {
            try
            {
                m_t.GetStoreFileCertificate().SetStoreType(t);
            }
            catch (ConnectionException d)
            {
                throw new ResultCodeException(d);
            }
        }

        public
        void SetStoreFileTypeByName(string t)
        {
            try
            {
                if (t == null)
                {

                    throw new ConnectionException("The Enum string value can't be null.");
                }
                string d = EnumParser.TrimText<string>(t, 41, 32) as string;
                switch (d)
                {
                    case "USER":
                        SetStoreFileTypeNumber(0);
                        return;
                    case "MACHINE":
                        SetStoreFileTypeNumber(1);
                        return;
                    case "PFXFILE":
                        SetStoreFileTypeNumber(2);
                        return;
                    case "PFXBLOB":
                        SetStoreFileTypeNumber(3);
                        return;
                    case "JKSFILE":
                        SetStoreFileTypeNumber(4);
                        return;
                    case "JKSBLOB":
                        SetStoreFileTypeNumber(5);
                        return;
                    case "PEMKEY_FILE":
                        SetStoreFileTypeNumber(6);
                        return;
                    case "PEMKEY_BLOB":
                        SetStoreFileTypeNumber(7);
                        return;
                    case "PUBLIC_KEY_FILE":
                        SetStoreFileTypeNumber(8);
                        return;
                    case "PUBLIC_KEY_BLOB":
                        SetStoreFileTypeNumber(9);
                        return;
                    case "SSHPUBLIC_KEY_BLOB":
                        SetStoreFileTypeNumber(10);
                        return;
                    case "P7BFILE":
                        SetStoreFileTypeNumber(11);
                        return;
                    case "P7BBLOB":
                        SetStoreFileTypeNumber(12);
                        return;
                    case "SSHPUBLIC_KEY_FILE":
                        SetStoreFileTypeNumber(13);
                        return;
                    case "PPKFILE":
                        SetStoreFileTypeNumber(14);
                        return;
                    case "PPKBLOB":
                        SetStoreFileTypeNumber(15);
                        return;
                    case "XMLFILE":
                        SetStoreFileTypeNumber(16);
                        return;
                    case "XMLBLOB":
                        SetStoreFileTypeNumber(17);
                        return;
                }
                throw new ConnectionException("The Enum string value '" + t + "' is invalid.");
            }
            catch (ConnectionException e)
            {
                throw new ResultCodeException(e);
            }

        }

        public
        string GetStoreFileCharsText()
        {
            object t = m_t.GetStoreFileCertificate().GetSubjectName();
            return t as string;
        }

        public
        void SetStoreFileSave(string t)
        {
            try
            {
                m_t.GetStoreFileCertificate().LoadBySubject(t);
            }
            catch (ConnectionException d)
            {
                throw new ResultCodeException(d);
            }
        }

        public
        string GetStoreFileCloneText()
        {
            object t = m_t.GetStoreFileCertificate().GetSubjectAltNameText();
            return t as string;
        }

        public
        string GetStoreFileComparableValue()
        {
            object t = m_t.GetStoreFileCertificate().GetThumbprintText();
            return t as string;
        }

        public
        string GetStoreFileEquatableValue()
        {
            object t = m_t.GetStoreFileCertificate().GetIssuerText();
            return t as string;
        }

        public
        string GetStoreFileCharsValue2()
        {
            object t = m_t.GetStoreFileCertificate().GetKeyUsageText();
            return t as string;
        }

        public
        void SetStoreFileKey(string t)
        {
            try
            {
                m_t.GetStoreFileCertificate().SetKeyUsageText(t);
            }
            catch (ConnectionException d)
            {
                throw new ResultCodeException(d);
            }
        }

        public
        int GetStoreFileKeyCount()
        {
            int t = m_t.GetStoreFileCertificate().GetKeyUsageFlags();
            return t;
        }

        public
        void SetStoreFileKeyNumber(int t)
        {
            try
            {
                m_t.GetStoreFileCertificate().SetKeyUsageFlags(t);
            }
            catch (ConnectionException d)
            {
                throw new ResultCodeException(d);
            }
        }

        public
        string GetStoreFileKeyComparable()
        {
            object t = m_t.GetStoreFileCertificate().GetPrivateKeyName();
            return t as string;
        }

        public int GetHashAlgorithm()
        {
            int t = m_t.GetSslStartMode();
            return t;
        }

        public
        string GetHashAlgorithmName()
        {
            string t_;
            try
            {
                int t = GetHashAlgorithm();
                switch (t)
                {
                    case 0:
                        t_ = "AUTOMATIC";
                        break;
                    case 1:
                        t_ = "IMPLICIT";
                        break;
                    case 2:
                        t_ = "EXPLICIT";
                        break;
                    case 3:
                        t_ = "NONE";
                        break;
                    default:
                        throw new ConnectionException("The Enum value '" + t + "' is invalid.");
                }
            }
            catch (ConnectionException e)
            {
                throw new ResultCodeException(e);
            }

            return t_;
        }

        public void SetHashAlgorithm(int t)
        {
            try
            {
                m_t.SetSslStartMode(t);
            }
            catch (ConnectionException d)
            {
                throw new ResultCodeException(d);
            }
        }

        public
        void SetHashAlgorithmByName(string t)
        {
            try
            {
                if (t == null)
                {
                    throw new ConnectionException("The Enum string value can't be null.");
                }

                string d = EnumParser.TrimText<string>(t, 644, 653) as string;
                switch (d)
                {
                    case "AUTOMATIC":
                        SetHashAlgorithm(0);
                        return;
                    case "IMPLICIT":
                        SetHashAlgorithm(1);
                        return;
                    case "EXPLICIT":
                        SetHashAlgorithm(2);
                        return;
                    case "NONE":
                        SetHashAlgorithm(3);
                        return;
                }
                throw new ConnectionException("The Enum string value '" + t + "' is invalid.");
            }
            catch (ConnectionException e)
            {
                throw new ResultCodeException(e);
            }
        }

        public int GetTimeout()
        {
            int t = m_t.GetTimeout();
            return t;
        }

        public void SetTimeout(int t)
        {
            try
            {
                m_t.SetTimeout(t);
            }
            catch (ConnectionException d)
            {
                throw new ResultCodeException(d);
            }
        }

        public
        long GetMaxSize()
        {
            long t = m_t.GetMessageSizeAsync();
            return t;
        }

        public
        string GetLabel()
        {
            object t = m_t.GetUserName();
            return t as string;
        }

        public void SetLabel(string t)
        {
            try
            {
                m_t.WriteString(t);
            }
            catch (ConnectionException d)
            {
                throw new ResultCodeException(d);
            }
        }

        public
        string GetValueFor(string t)
        {
            object t_;
            try
            {
                t_ = m_t.GetConfigValue(t);
            }
            catch (ConnectionException d)
            {
                throw new ResultCodeException(d);
            }

            return t_ as string;
        }

        public
        void Initialize()
        {
            try
            {
                m_t.GetSignatureAlgorithm();
            }
            catch (ConnectionException d)
            {
                throw new ResultCodeException(d);
            }
        }

        public
        void Open()
        {
            try
            {
                m_t.GetDefaultHost();
            }
            catch (ConnectionException d)
            {
                throw new ResultCodeException(d);
            }
        }

        public
        void Close()
        {
            try
            {
                m_t.MarkComplete();
            }
            catch (ConnectionException d)
            {
                throw new ResultCodeException(d);
            }
        }

        public
        void Flush()
        {
            try
            {
                m_t.GetSigningCertificate();
            }
            catch (ConnectionException d)
            {
                throw new ResultCodeException(d);
            }
        }

        public
        void Reset()
        {
            try
            {
                ((Pop3Session)m_t).MarkComplete();
            }
            catch (ConnectionException d)
            {
                throw new ResultCodeException(d);
            }
        }

        public
        void Start()
        {
            try
            {
                m_t.Start();
            }
            catch (ConnectionException d)
            {
                throw new ResultCodeException(d);
            }
        }

        public
        void Stop()
        {
            try
            {
                m_t.Abort();
            }
            catch (ConnectionException d)
            {
                throw new ResultCodeException(d);
            }
        }

        public
        void Pause()
        {
            try
            {
                ((Pop3Session)m_t).RetrieveMessage();
            }
            catch (ConnectionException d)
            {
                throw new ResultCodeException(d);
            }
        }

        public
        void Commit()
        {
            try
            {
                m_t.GetLocalFilePath();
            }
            catch (ConnectionException d)
            {
                throw new ResultCodeException(d);
            }
        }

        public
        string GetNamedValue(string t)
        {
            object t_;
            try
            {
                t_ = m_t.FormatPassword(t);
            }
            catch (ConnectionException d)
            {
                throw new ResultCodeException(d);
            }

            return t_ as string;
        }

        public
        void Rollback()
        {
            try
            {
                m_t.GetResponseText();
            }
            catch (ConnectionException d)
            {
                throw new ResultCodeException(d);
            }
        }

        public
        void Resume()
        {
            try
            {
                ((Pop3Session)m_t).GetSyncObject();
            }
            catch (ConnectionException d)
            {
                throw new ResultCodeException(d);
            }
        }

        public
        void Finish()
        {
            try
            {
                m_t.TryReadLine();
            }
            catch (ConnectionException d)
            {
                throw new ResultCodeException(d);
            }
        }

        public
        void LoadFromStream(Stream t)
        {
            try
            {
                m_t.LoadStream((StreamWrapper)t);
            }
            catch (ConnectionException d)
            {
                throw new ResultCodeException(d);
            }
        }

        public
        void Release()
        {
            try
            {
                m_t.ThrowPendingErrors();
            }
            catch (ConnectionException d)
            {
                throw new ResultCodeException(d);
            }
        }

        public
        virtual void WriteRecord(string t, int d, string t_)
        {
            if (m_d != null)
            {
                m_d.OnStatusMessage(t, d, t_);
            }
        }

        public
        virtual void ClearRow(int t)
        {
            if (m_d != null)
            {
                m_d.OnErrorCode(t);
            }
        }

        public
        virtual void OnResult(int t, string d)
        {
            if (m_d != null)
            {
                m_d.OnFieldValue(t, d);
            }
        }

        public
        virtual void WriteText(string t, string d)
        {
            if (m_d != null)
            {
                m_d.OnTextValue(t, d);
            }
        }

        public
        virtual void OnList(string t, string d, string[] t_)
        {
            if (m_d != null)
            {
                m_d.OnListValues(t, d, t_);
            }
        }

        public
        virtual void WriteIndex(int t, string d, int t_)
        {
            if (m_d != null)
            {
                m_d.OnIndexedValue(t, d, t_);
            }
        }

        public
        virtual void SetColumn(int t, string d)
        {
            if (m_d != null)
            {
                m_d.OnRowValue(t, d);
            }
        }

        public
        virtual void OnBytes(long t, int d)
        {
            if (m_d != null)
            {
                m_d.OnLargeCount(t, d);
            }
        }

        public
        virtual void OnInfo(string t, string d)
        {
            if (m_d != null)
            {
                m_d.OnKeyValue(t, d);
            }
        }

        public
        virtual void OnData(string t, string d, string t_)
        {
            if (m_d != null)
            {
                m_d.OnRecordFields(t, d, t_);
            }
        }

        public
        virtual void OnSignature(byte[] t, string d, string t_, string u, bool[] w)
        {
            if (m_d != null)
            {
                m_d.OnBinaryPayload(t, d, t_, u, w);
            }
        }

        public
        virtual void OnName(string t)
        {
            if (m_d != null)
            {
                m_d.OnTextMessage(t);
            }
        }

        public
        virtual void RemoveColumn(int t)
        {
            if (m_d != null)
            {
                m_d.OnCountReceived(t);
            }
        }

        public
        virtual void OnPath(string t)
        {
            if (m_d != null)
            {
                m_d.OnWarning(t);
            }
        }

        public
        virtual void WriteBlockFlagged(int t, long d, int t_, byte[] u, bool w)
        {
            if (m_d != null)
            {
                m_d.OnBlockReceived(t, d, t_, u, w);
            }
        }

        public
        virtual void OnLine(string t, int d)
        {
            if (m_d != null)
            {
                m_d.OnNamedNumber(t, d);
            }
        }

        void IClientSession.J(byte[] certificate, string subject, string issuer, string status, bool[] accept)
        {
            OnSignature(certificate, subject, issuer, status, accept);
        }

        void IClientSession.uN(string message)
        {
            OnName(message);
        }
    }
}
