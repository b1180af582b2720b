#pragma warning disable 1591

using System;

namespace QuadeRix
{
    internal class XmppAgent2 : XmppBase, IBatchSink, IClientSession, IDisposable
    {
        #region Public Constants
        public const int ProxyNone = 0;
        public const int ProxyTunnel = 1;
        public const int ProxySocks4 = 2;
        public const int ProxySocks5 = 3;
        public const int ProxyHttp = 4;
        public const int PresenceNormal = 0;
        public const int PresenceChat = 1;
        public const int PresenceGroupChat = 2;
        public const int PresenceHeadline = 3;
        public const int PresenceError = 4;
        public const int StatusOffline = 0;
        public const int StatusChat = 1;
        public const int StatusAway = 2;
        public const int StatusDnd = 3;
        #endregion

        private MessageVerifier m_impl;
        private Asn1Time.Frame ctlDesignContainer;

        public XmppAgent2() : this(null) {
        }

        public XmppAgent2(ISchemaWriter container) {
            m_impl = null;
            ctlDesignContainer.Data = container;
            try {
                m_impl = new MessageVerifier(this, this);
                m_impl.SetAuthDomain("");
                m_impl.SetAuthMethods("*");
                m_impl.SetPort(5222);
                m_impl.SetServer("");
                m_impl.SetLocalDirectory("");
                m_impl.SetLocalFile("");
                m_impl.SetMessageOtherData("");
                m_impl.SetPassword("");
                m_impl.SetResource("IP*Works! XMPP Agent");
                m_impl.SetServerDomain("");
                m_impl.GetRecipient(0);
                m_impl.SetTimeout(60);
                m_impl.SetUser("");
                m_impl.EnsureParentDirectory("");
            }
            catch( ConnectionException ) {
            }
        }

        public void Dispose() {
            if( m_impl != null ) {
                m_impl.Dispose();
                m_impl = null;
            }
        }

        public void SetEventListener(ISchemaWriter a) {
            ctlDesignContainer.Data = a;
        }

        #region Wrappable Properties

        public string GetVersion() {
          return (string)(m_impl.GetSignatureAlgorithm());
        }

        public void SetHost(string a) {
          try {
            m_impl.SetAuthDomain(a);
          }
          catch( ConnectionException ex ) {
            throw new MelmeTroException(ex);
          }
        }

        public string GetHost() {
          return ((System.Object)m_impl.GetAuthMethods()) as string;
        }

        public void SetUser(string a) {
          try {
            m_impl.SetAuthMethods(a);
          }
          catch( ConnectionException ex ) {
            throw new MelmeTroException(ex);
          }
        }

        public int GetPort() {
          return ((System.Collections.ArrayList)m_impl.GetBuddies()).Count;
        }

        public string GetOptionString(int i) {
          return ((System.Object)(((System.Collections.ArrayList)m_impl.GetBuddies())[i] as Presence).GetName()) as string;
        }

        public void SetOptionString(int i, string e) {
          try {
            (((System.Collections.ArrayList)m_impl.GetBuddies())[i] as Presence).SetName(e);
          }
          catch( ConnectionException ex ) {
            throw new MelmeTroException(ex);
          }
        }

        public string GetOptionBytes(int i) {
          return (string)((((System.Collections.ArrayList)m_impl.GetBuddies())[i] as Presence).GetFullJid());
        }

        public string GetOptionName(int i) {
          return (string)((((System.Collections.ArrayList)m_impl.GetBuddies())[i] as Presence).GetLookupText());
        }

        public void SetRosterGroup(int i, string e) {
          try {
            (((System.Collections.ArrayList)m_impl.GetBuddies())[i] as Presence).SetGroup(e);
          }
          catch( ConnectionException ex ) {
            throw new MelmeTroException(ex);
          }
        }

        public string GetOptionChars(int i) {
          return (string)((((System.Collections.ArrayList)m_impl.GetBuddies())[i] as Presence).GetSubscription());
        }

        public int GetOptionInt(int i) {
          return (((System.Collections.ArrayList)m_impl.GetBuddies())[i] as Presence).GetFrameworkLabel();
        }

        public bool IsConnected() {
          return m_impl.IsSessionConnected();
        }

        public void SetActive(bool e) {
          try {
            m_impl.SetPresenceEnabled(e);
          }
          catch( ConnectionException ex ) {
            throw new MelmeTroException(ex);
          }
        }

        public void Reset() {
          try {
            m_impl.ChangeFirewall(new FirewallSettings());
          }
          catch( ConnectionException ex ) {
            throw new MelmeTroException(ex);
          }
        }

        public bool GetUseSsl() {
          return m_impl.GetFirewallConfig().GetFrameworkLabel();
        }

        public void SetUseSsl(bool e) {
          try {
            m_impl.GetFirewallConfig().SetAutoDetect(e);
          }
          catch( ConnectionException ex ) {
            throw new MelmeTroException(ex);
          }
        }

        public int GetProxyType() {
          return m_impl.GetFirewallConfig().GetFirewallType();
        }

        public string GetProxyTypeName() {
          try {
            int e = this.GetProxyType();
            switch( e ) {
              case 0:
                return "NONE";
              case 1:
                return "TUNNEL";
              case 2:
                return "SOCKS4";
              case 3:
                return "SOCKS5";
              default:
                throw new ConnectionException("The Enum value '" + e.ToString() +
                              "' is invalid.");
            }
          }
          catch( ConnectionException ex ) {
            throw new MelmeTroException(ex);
          }
        }

        public void SetProxyType(int e) {
          try {
            m_impl.GetFirewallConfig().SetFirewallType(e);
          }
          catch( ConnectionException ex ) {
            throw new MelmeTroException(ex);
          }
        }

        public void SetProxyTypeName(string a) {
          try {
            if( a == null ) {
              throw new ConnectionException("The Enum string value can't be null.");
            }

            object t = EnumParser.TrimText<string>(a, 502, 511);

            if( t is string ) {
              if( "NONE" == t as string ) {
                this.SetProxyType(XmppAgent2.ProxyNone);
                return;
              }
              else if( "TUNNEL" == t as string ) {
                this.SetProxyType(XmppAgent2.ProxyTunnel);
                return;
              }
              else if( "SOCKS4" == t as string ) {
                this.SetProxyType(XmppAgent2.ProxySocks4);
                return;
              }
              else if( "SOCKS5" == t as string ) {
                this.SetProxyType(XmppAgent2.ProxySocks5);
                return;
              }
            }

            throw new ConnectionException("The Enum string value '" + a +
                          "' is invalid.");
          }
          catch( ConnectionException ex ) {
            throw new MelmeTroException(ex);
          }
        }

        public string GetProxyHost() {
          return ((System.Object)m_impl.GetFirewallConfig().GetHost()) as string;
        }

        public void SetProxyHost(string a) {
          try {
            m_impl.GetFirewallConfig().SetHost(a);
          }
          catch( ConnectionException ex ) {
            throw new MelmeTroException(ex);
          }
        }

        public string GetProxyUser() {
          return ((System.Object)m_impl.GetFirewallConfig().GetPassword()) as string;
        }

        public void SetProxyUser(string a) {
          try {
            m_impl.GetFirewallConfig().SetPassword(a);
          }
          catch( ConnectionException ex ) {
            throw new MelmeTroException(ex);
          }
        }

        public int GetProxyPort() {
          return m_impl.GetFirewallConfig().GetPort();
        }

        public void SetProxyPort(int e) {
          try {
            m_impl.GetFirewallConfig().SetPort(e);
          }
          catch( ConnectionException ex ) {
            throw new MelmeTroException(ex);
          }
        }

        public string GetProxyPassword() {
          return ((System.Object)m_impl.GetFirewallConfig().GetUser()) as string;
        }

        public void SetProxyPassword(string a) {
          try {
            m_impl.GetFirewallConfig().SetUser(a);
          }
          catch( ConnectionException ex ) {
            throw new MelmeTroException(ex);
          }
        }

        public int GetLocalPort() {
          return m_impl.GetPort();
        }

        public void SetLocalPort(int e) {
          try {
            m_impl.SetPort(e);
          }
          catch( ConnectionException ex ) {
            throw new MelmeTroException(ex);
          }
        }

        public string GetLocalHost() {
          return ((System.Object)m_impl.GetServer()) as string;
        }

        public void SetLocalHost(string a) {
          try {
            m_impl.SetServer(a);
          }
          catch( ConnectionException ex ) {
            throw new MelmeTroException(ex);
          }
        }

        public string GetSslCertStore() {
          return (string )((System.Object)m_impl.GetLocalDirectory());
        }

        public void SetSslCertStore(string a) {
          try {
            m_impl.SetLocalDirectory(a);
          }
          catch( ConnectionException ex ) {
            throw new MelmeTroException(ex);
          }
        }

        public string GetSslCertSubject() {
          return ((System.Object)m_impl.GetLocalFile()) as string;
        }

        public void SetSslCertSubject(string a) {
          try {
            m_impl.SetLocalFile(a);
          }
          catch( ConnectionException ex ) {
            throw new MelmeTroException(ex);
          }
        }

        public string GetSslCertStorePassword() {
          return (string )((System.Object)m_impl.GetLocalHost());
        }

        public void SetSslCertStorePassword(string a) {
          try {
            m_impl.SetLocalHost(a);
          }
          catch( ConnectionException ex ) {
            throw new MelmeTroException(ex);
          }
        }

        public string GetSslCertStoreType() {
          return ((System.Object)m_impl.GetMessageHtml()) as string;
        }

        public void SetSslCertStoreType(string a) {
          try {
            m_impl.SetMessageHtml(a);
          }
          catch( ConnectionException ex ) {
            throw new MelmeTroException(ex);
          }
        }

        public string GetSslCertThumbprint() {
          return (string )((System.Object)m_impl.GetMessageOtherData());
        }

        public void SetSslCertThumbprint(string a) {
          try {
            m_impl.SetMessageOtherData(a);
          }
          catch( ConnectionException ex ) {
            throw new MelmeTroException(ex);
          }
        }

        public string GetSslCertPath() {
          return ((System.Object)m_impl.GetSubject()) as string;
        }

        public void SetSslCertPath(string a) {
          try {
            m_impl.SetSubject(a);
          }
          catch( ConnectionException ex ) {
            throw new MelmeTroException(ex);
          }
        }

        public string GetSslCertIssuer() {
          return (string )((System.Object)m_impl.GetMessageText());
        }

        public void SetSslCertIssuer(string a) {
          try {
            m_impl.SetMessageText(a);
          }
          catch( ConnectionException ex ) {
            throw new MelmeTroException(ex);
          }
        }

        public string GetSslServerHost() {
          return ((System.Object)m_impl.GetThread()) as string;
        }

        public void SetSslServerHost(string a) {
          try {
            m_impl.SetThread(a);
          }
          catch( ConnectionException ex ) {
            throw new MelmeTroException(ex);
          }
        }

        public int GetPresenceType() {
          return m_impl.GetMessageType();
        }

        public string GetPresenceTypeName() {
          try {
            int e = this.GetPresenceType();
            switch( e ) {
              case 0:
                return "NORMAL";
              case 1:
                return "CHAT";
              case 2:
                return "GROUP_CHAT";
              case 3:
                return "HEADLINE";
              case 4:
                return "ERROR";
              default:
                throw new ConnectionException("The Enum value '" + e.ToString() +
                              "' is invalid.");
            }
          }
          catch( ConnectionException ex ) {
            throw new MelmeTroException(ex);
          }
        }

        public void SetPresenceType(int e) {
          try {
            m_impl.SetMessageType(e);
          }
          catch( ConnectionException ex ) {
            throw new MelmeTroException(ex);
          }
        }

        public void SetPresenceTypeName(string a) {
          try {
            if( a == null) {
              throw new ConnectionException("The Enum string value can't be null.");
            }

            object t = EnumParser.TrimText<string>(a, 60, 53);

            if( t is string ) {
              if( "NORMAL" == t as string ) {
                this.SetPresenceType(XmppAgent2.PresenceNormal);
                return;
              }
              else if( "CHAT" == t as string ) {
                this.SetPresenceType(XmppAgent2.PresenceChat);
                return;
              }
              else if( "GROUP_CHAT" == t as string ) {
                this.SetPresenceType(XmppAgent2.PresenceGroupChat);
                return;
              }
              else if( "HEADLINE" == t as string ) {
                this.SetPresenceType(XmppAgent2.PresenceHeadline);
                return;
              }
              else if( "ERROR" == t as string ) {
                this.SetPresenceType(XmppAgent2.PresenceError);
                return;
              }
            }

            throw new ConnectionException("The Enum string value '" + a +
                          "' is invalid.");
          }
          catch( ConnectionException ex ) {
            throw new MelmeTroException(ex);
          }
        }

        public string GetStatusMessage() {
          return (string)((System.Object)m_impl.GetSigningCertificate());
        }

        public void SetStatusMessage(string a) {
          try {
            m_impl.SetPassword(a);
          }
          catch( ConnectionException ex ) {
            throw new MelmeTroException(ex);
          }
        }

        public int GetStatus() {
          return m_impl.GetFileSize();
        }

        public string GetStatusName() {
          try {
            int e = this.GetStatus();
            switch( e ) {
              case 0:
                return "OFFLINE";
              case 1:
                return "CHAT";
              case 2:
                return "AWAY";
              case 3:
                return "XA";
              case 4:
                return "DND";
              default:
                throw new ConnectionException("The Enum value '" + e.ToString() +
                              "' is invalid.");
            }
          }
          catch( ConnectionException ex ) {
            throw new MelmeTroException(ex);
          }
        }

        public void SetStatus(int e) {
          try {
            m_impl.SetPresenceStatus(e);
          }
          catch( ConnectionException ex ) {
            throw new MelmeTroException(ex);
          }
        }

        public void SetStatusName(string a) {
          try {
            if( a == null) {
              throw new ConnectionException("The Enum string value can't be null.");
            }

            object t = EnumParser.TrimText<string>(a, 360, 353);

            if( t is string ) {
              if( "OFFLINE" == t as string ) {
                this.SetStatus(XmppAgent2.StatusOffline);
                return;
              }
              else if( "CHAT" == t as string ) {
                this.SetStatus(XmppAgent2.StatusChat);
                return;
              }
              else if( "AWAY" == t as string ) {
                this.SetStatus(XmppAgent2.StatusAway);
                return;
              }
              else if( "XA" == t as string ) {
                this.SetStatus(3);
                return;
              }
              else if( "DND" == t as string ) {
                this.SetStatus(4);
                return;
              }
            }

            throw new ConnectionException("The Enum string value '" + a +
                          "' is invalid.");
          }
          catch( ConnectionException ex ) {
            throw new MelmeTroException(ex);
          }
        }

        public string GetResource() {
          return ((System.Object)m_impl.GetResponseText()) as string;
        }

        public void SetResource(string a) {
          try {
            m_impl.SetResource(a);
          }
          catch( ConnectionException ex ) {
            throw new MelmeTroException(ex);
          }
        }

        public string GetServerName() {
          return ((System.Object)m_impl.ListenLoop()) as string;
        }

        public void SetServerName(string a) {
          try {
            m_impl.SetServerDomain(a);
          }
          catch( ConnectionException ex ) {
            throw new MelmeTroException(ex);
          }
        }

        public void ClearCustomData() {
          try {
            m_impl.SetTrustedServerCertificate(new CertificateRecord());
          }
          catch( ConnectionException ex ) {
            throw new MelmeTroException(ex);
          }
        }

        public void SetCustomDataText(string a) {
          try{m_impl.SetTrustedServerCertificate(new CertificateRecord(a));
          }catch(ConnectionException ex){throw new MelmeTroException(ex);}
        }

        public void SetCustomDataBytes(byte[] a) {
          try{m_impl.SetTrustedServerCertificate(new CertificateRecord(a == null?null:((((byte[]) a).Clone() as byte[]))));
          }catch(ConnectionException ex){throw new MelmeTroException(ex);}
        }

        public void SendMessage(int e, string a, string t, string u) {
          try {
            m_impl.SetTrustedServerCertificate(new CertificateRecord(e, a, t, u));
          }
          catch( ConnectionException ex ) {
            throw new MelmeTroException(ex);
          }
        }

        public void SendMessageBytes(int e, string a, string t, byte[] u) {
          try{m_impl.SetTrustedServerCertificate(new CertificateRecord(e, a, t, u == null?null:((((byte[]) u).Clone() as byte[]))));
          }catch(ConnectionException ex){throw new MelmeTroException(ex);}
        }

        public void SendFileBytes(int e, byte[] a, string t, string u) {
          try {
            m_impl.SetTrustedServerCertificate(new CertificateRecord(e, (a == null ? null: ((((byte[]) a).Clone() as byte[]))), t, u));
          }
          catch( ConnectionException ex ) {
            throw new MelmeTroException(ex);
          }
        }

        public void SendRawBytes(int e, byte[] a, string t, byte[] u) {
          try{m_impl.SetTrustedServerCertificate(new CertificateRecord(e, a == null?null:((((byte[]) a).Clone() as byte[])), t, u == null?null:((((byte[]) u).Clone() as byte[]))));
          }catch(ConnectionException ex){throw new MelmeTroException(ex);}
        }

        public string GetCertificateSubject() {
          return ((System.Object)m_impl.GetTrustedServerCertificate().GetValidFromText()) as string;
        }

        public byte[] GetCertificateData() {
          return (byte[])((System.Object)m_impl.GetTrustedServerCertificate().GetExportData());
        }

        public void SetCertificateData(byte[] a) {
          try{m_impl.GetTrustedServerCertificate().LoadFromData(a == null?null:((((byte[]) a).Clone() as byte[])));
          }catch(ConnectionException ex){throw new MelmeTroException(ex);}
        }

        public void SetCertificateBuffer(byte[] a, int i, int n) {
          try {
            m_impl.GetTrustedServerCertificate().LoadFromData(EncodingHelper.SliceBytes(a, i, n));
          }
          catch( ConnectionException ex ) {
            throw new MelmeTroException(ex);
          }
        }

        public void SetCertificateText(string a) {
          try {
            m_impl.GetTrustedServerCertificate().LoadFromData(EncodingHelper.EncodeDefault(a));
          }
          catch( ConnectionException ex ) {
            throw new MelmeTroException(ex);
          }
        }

        public string GetCertificateStore() {
          return ((System.Object)m_impl.GetTrustedServerCertificate().GetValidToText()) as string;
        }

        public string GetCertificatePath() {
          return (string )((System.Object)m_impl.GetTrustedServerCertificate().GetEnhancedKeyUsage());
        }

        public void SetCertificatePath(string a) {
          try {
            m_impl.GetTrustedServerCertificate().SetEnhancedKeyUsage(a);
          }
          catch( ConnectionException ex ) {
            throw new MelmeTroException(ex);
          }
        }

        public string GetCertificatePassword() {
          return ((System.Object)m_impl.GetTrustedServerCertificate().GetSshPublicKey()) as string;
        }

        public string GetCertificateAlias() {
          return (string )((System.Object)m_impl.GetTrustedServerCertificate().GetSerialNumber());
        }

        public string GetCertificateIssuer() {
          return (string )((System.Object)m_impl.GetTrustedServerCertificate().GetTextData());
        }

        public bool IsCertificateValid() {
          return m_impl.GetTrustedServerCertificate().HasPrivateKey();
        }

        public string GetCertificateThumbprint() {
          return ((System.Object)m_impl.GetTrustedServerCertificate().GetKeyContainer()) as string;
        }

        public string GetCertificateKey() {
          return ((System.Object)m_impl.GetTrustedServerCertificate().GetCharData()) as string;
        }

        public string GetCertificateSerial() {
          return (string )((System.Object)m_impl.GetTrustedServerCertificate().GetKeyAlgorithmName());
        }

        public void SetCertificateSerial(string a) {
          try {
            m_impl.GetTrustedServerCertificate().SetKeyAlgorithm(a);
          }
          catch( ConnectionException ex ) {
            throw new MelmeTroException(ex);
          }
        }

        public int GetCertificateKeyType() {
          return m_impl.GetTrustedServerCertificate().GetVersion();
        }

        public string GetCertificateUsage() {
          return ((System.Object)m_impl.GetTrustedServerCertificate().GetFriendlyName()) as string;
        }

        public string GetCertificateFriendlyName() {
          return (string )((System.Object)m_impl.GetTrustedServerCertificate().GetSubjectSummary());
        }

        public byte[] GetCertificateRaw() {
          return (((System.Object)m_impl.GetTrustedServerCertificate().GetStoreBytes()) as byte[]);
        }

        public void SetCertificateRaw(byte[] a) {
          try{m_impl.GetTrustedServerCertificate().SetStoreData(a == null?null:((((byte[]) a).Clone() as byte[])));
          }catch(ConnectionException ex){throw new MelmeTroException(ex);}
        }

        public void SetCertificateRawRange(byte[] a, int i, int n) {
          try {
            m_impl.GetTrustedServerCertificate().SetStoreData(EncodingHelper.SliceBytes(a, i, n));
          }
          catch( ConnectionException ex ) {
            throw new MelmeTroException(ex);
          }
        }

        public void SetCertificateFile(string a) {
          try {
            m_impl.GetTrustedServerCertificate().SetStoreData(EncodingHelper.EncodeDefault(a));
          }
          catch( ConnectionException ex ) {
            throw new MelmeTroException(ex);
          }
        }

        public string GetCertificateFile() {
          return ((System.Object)m_impl.GetTrustedServerCertificate().GetDotNetLabelText()) as string;
        }

        public void SetCertificateFormat(string a) {
          try {
            m_impl.GetTrustedServerCertificate().SetStorePath(a);
          }
          catch( ConnectionException ex ) {
            throw new MelmeTroException(ex);
          }
        }

        public int GetCertificateFormat() {
          return m_impl.GetTrustedServerCertificate().GetStoreType();
        }

        public string GetCertificateFormatName() {
          try {
            int e = this.GetCertificateFormat();
            switch( e ) {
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
                throw new ConnectionException("The Enum value '" + e.ToString() +
                              "' is invalid.");
            }
          }
          catch( ConnectionException ex ) {
            throw new MelmeTroException(ex);
          }
        }

        public void SetCertificateFormatType(int e) {
          try {
            m_impl.GetTrustedServerCertificate().SetStoreType(e);
          }
          catch( ConnectionException ex ) {
            throw new MelmeTroException(ex);
          }
        }

        public void SetCertificateFormatName(string a) {
          try {
            if( a == null ) {
              throw new ConnectionException("The Enum string value can't be null.");
            }

            object t = EnumParser.TrimText<string>(a, 421, 428);

            if( t != null ) {
              if( LookupTables.LookupTable321 == null ) {
                System.Collections.Generic.Dictionary<string, int> table = new System.Collections.Generic.Dictionary<string, int>(
                  18);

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
                LookupTables.LookupTable321 = table;
              }

              int enumInt = 0;
              if( LookupTables.LookupTable321.TryGetValue(t as string, out enumInt) ) {
                switch( enumInt ) {
                  case 0:
                    this.SetCertificateFormatType(0);
                    break;
                  case 1:
                    this.SetCertificateFormatType(1);
                    break;
                  case 2:
                    this.SetCertificateFormatType(2);
                    break;
                  case 3:
                    this.SetCertificateFormatType(3);
                    break;
                  case 4:
                    this.SetCertificateFormatType(4);
                    break;
                  case 5:
                    this.SetCertificateFormatType(5);
                    break;
                  case 6:
                    this.SetCertificateFormatType(6);
                    break;
                  case 7:
                    this.SetCertificateFormatType(7);
                    break;
                  case 8:
                    this.SetCertificateFormatType(8);
                    break;
                  case 9:
                    this.SetCertificateFormatType(9);
                    break;
                  case 10:
                    this.SetCertificateFormatType(10);
                    break;
                  case 11:
                    this.SetCertificateFormatType(11);
                    break;
                  case 12:
                    this.SetCertificateFormatType(12);
                    break;
                  case 13:
                    this.SetCertificateFormatType(13);
                    break;
                  case 14:
                    this.SetCertificateFormatType(14);
                    break;
                  case 15:
                    this.SetCertificateFormatType(15);
                    break;
                  case 16:
                    this.SetCertificateFormatType(16);
                    break;
                  case 17:
                    this.SetCertificateFormatType(17);
                    break;
                }

                return;
              }
            }

            throw new ConnectionException("The Enum string value '" + a + "' is invalid.");

          }
          catch( ConnectionException ex ) {
            throw new MelmeTroException(ex);
          }
        }

        public string GetCertificateStoreName() {
          return ((System.Object)m_impl.GetTrustedServerCertificate().GetSubjectName()) as string;
        }

        public void SetCertificateStoreName(string a) {
          try {
            m_impl.GetTrustedServerCertificate().LoadBySubject(a);
          }
          catch( ConnectionException ex ) {
            throw new MelmeTroException(ex);
          }
        }

        public string GetCertificateOwner() {
          return ((System.Object)m_impl.GetTrustedServerCertificate().GetSubjectAltNameText()) as string;
        }

        public string GetCertificateIssuerName() {
          return ((System.Object)m_impl.GetTrustedServerCertificate().GetThumbprintText()) as string;
        }

        public string GetCertificateSubjectName() {
          return ((System.Object)m_impl.GetTrustedServerCertificate().GetIssuerText()) as string;
        }

        public string GetCertificateExtensions() {
          return ((System.Object)m_impl.GetTrustedServerCertificate().GetKeyUsageText()) as string;
        }

        public void SetCertificateExtensions(string a) {
          try {
            m_impl.GetTrustedServerCertificate().SetKeyUsageText(a);
          }
          catch( ConnectionException ex ) {
            throw new MelmeTroException(ex);
          }
        }

        public int GetCertificateVersion() {
          return m_impl.GetTrustedServerCertificate().GetKeyUsageFlags();
        }

        public void SetCertificateVersion(int e) {
          try {
            m_impl.GetTrustedServerCertificate().SetKeyUsageFlags(e);
          }
          catch( ConnectionException ex ) {
            throw new MelmeTroException(ex);
          }
        }

        public string GetCertificateHash() {
          return ((System.Object)m_impl.GetTrustedServerCertificate().GetPrivateKeyName()) as string;
        }

        public void ClearCertificate() {
          try {
            m_impl.SetSslClientCertificate(new CertificateRecord());
          }
          catch( ConnectionException ex ) {
            throw new MelmeTroException(ex);
          }
        }

        public void SetCertificateData(string a) {
          try{m_impl.SetSslClientCertificate(new CertificateRecord(a));
          }catch(ConnectionException ex){throw new MelmeTroException(ex);}
        }

        public void SetCertificateBytes(byte[] a) {
          try{m_impl.SetSslClientCertificate(new CertificateRecord(a == null?null:((((byte[]) a).Clone() as byte[]))));
          }catch(ConnectionException ex){throw new MelmeTroException(ex);}
        }

        public void SendCertificateMessage(int e, string a, string t, string u) {
          try {
            m_impl.SetSslClientCertificate(new CertificateRecord(e, a, t, u));
          }
          catch( ConnectionException ex ) {
            throw new MelmeTroException(ex);
          }
        }

        public void SendCertificateBytes(int e, string a, string t, byte[] u) {
          try{m_impl.SetSslClientCertificate(new CertificateRecord(e, a, t, u == null?null:((((byte[]) u).Clone() as byte[]))));
          }catch(ConnectionException ex){throw new MelmeTroException(ex);}
        }

        public void SendCertificateFile(int e, byte[] a, string t, string u) {
          try {
            m_impl.SetSslClientCertificate(new CertificateRecord(e, (a == null ? null: ((((byte[]) a).Clone() as byte[]))), t, u));
          }
          catch( ConnectionException ex ) {
            throw new MelmeTroException(ex);
          }
        }

        public void SendCertificateRaw(int e, byte[] a, string t, byte[] u) {
          try{m_impl.SetSslClientCertificate(new CertificateRecord(e, a == null?null:((((byte[]) a).Clone() as byte[])), t, u == null?null:((((byte[]) u).Clone() as byte[]))));
          }catch(ConnectionException ex){throw new MelmeTroException(ex);}
        }

        public string GetPrivateKeyName() {
          return ((System.Object)m_impl.GetSslClientCertificate().GetValidFromText()) as string;
        }

        public byte[] GetPrivateKeyData() {
          return (byte[])((System.Object)m_impl.GetSslClientCertificate().GetExportData());
        }

        public void SetPrivateKeyData(byte[] a) {
          try{m_impl.GetSslClientCertificate().LoadFromData(a == null?null:((((byte[]) a).Clone() as byte[])));
          }catch(ConnectionException ex){throw new MelmeTroException(ex);}
        }

        public void SetPrivateKeyRange(byte[] a, int i, int n) {
          try {
            m_impl.GetSslClientCertificate().LoadFromData(EncodingHelper.SliceBytes(a, i, n));
          }
          catch( ConnectionException ex ) {
            throw new MelmeTroException(ex);
          }
        }

        public void SetPrivateKeyText(string a) {
          try {
            m_impl.GetSslClientCertificate().LoadFromData(EncodingHelper.EncodeDefault(a));
          }
          catch( ConnectionException ex ) {
            throw new MelmeTroException(ex);
          }
        }

        public string GetPrivateKeyPath() {
          return ((System.Object)m_impl.GetSslClientCertificate().GetValidToText()) as string;
        }

        public string GetPrivateKeyPassword() {
          return ((System.Object)m_impl.GetSslClientCertificate().GetEnhancedKeyUsage()) as string;
        }

        public void SetPrivateKeyPassword(string a) {
          try {
            m_impl.GetSslClientCertificate().SetEnhancedKeyUsage(a);
          }
          catch( ConnectionException ex ) {
            throw new MelmeTroException(ex);
          }
        }

        public string GetPrivateKeyFormat() {
          return ((System.Object)m_impl.GetSslClientCertificate().GetSshPublicKey()) as string;
        }

        public string GetPrivateKeyAlias() {
          return ((System.Object)m_impl.GetSslClientCertificate().GetSerialNumber()) as string;
        }

        public string GetPrivateKeyType() {
          return ((System.Object)m_impl.GetSslClientCertificate().GetTextData()) as string;
        }

        public bool IsPrivateKeyPresent() {
          return m_impl.GetSslClientCertificate().HasPrivateKey();
        }

        public string GetPrivateKeyOwner() {
          return ((System.Object)m_impl.GetSslClientCertificate().GetKeyContainer()) as string;
        }

        public string GetPrivateKeyUsage() {
          return ((System.Object)m_impl.GetSslClientCertificate().GetCharData()) as string;
        }

        public string GetPrivateKeyHash() {
          return (string )((System.Object)m_impl.GetSslClientCertificate().GetKeyAlgorithmName());
        }

        public void SetPrivateKeyHash(string a) {
          try {
            m_impl.GetSslClientCertificate().SetKeyAlgorithm(a);
          }
          catch( ConnectionException ex ) {
            throw new MelmeTroException(ex);
          }
        }

        public int GetPrivateKeySize() {
          return m_impl.GetSslClientCertificate().GetVersion();
        }

        public string GetPrivateKeyFile() {
          return ((System.Object)m_impl.GetSslClientCertificate().GetFriendlyName()) as string;
        }

        public string GetPrivateKeyStore() {
          return (string )((System.Object)m_impl.GetSslClientCertificate().GetSubjectSummary());
        }

        public byte[] GetPrivateKeyBytes() {
          return (byte[])((System.Object)m_impl.GetSslClientCertificate().GetStoreBytes());
        }

        public void SetPrivateKeyBytes(byte[] a) {
          try{m_impl.GetSslClientCertificate().SetStoreData(a == null?null:((((byte[]) a).Clone() as byte[])));
          }catch(ConnectionException ex){throw new MelmeTroException(ex);}
        }

        public void SetPrivateKeyBuffer(byte[] a, int i, int n) {
          try {
            m_impl.GetSslClientCertificate().SetStoreData(EncodingHelper.SliceBytes(a, i, n));
          }
          catch( ConnectionException ex ) {
            throw new MelmeTroException(ex);
          }
        }

        public void SetPrivateKeyFile(string a) {
          try {
            m_impl.GetSslClientCertificate().SetStoreData(EncodingHelper.EncodeDefault(a));
          }
          catch( ConnectionException ex ) {
            throw new MelmeTroException(ex);
          }
        }

        public string GetPrivateKeyFormatName() {
          return (string )((System.Object)m_impl.GetSslClientCertificate().GetDotNetLabelText());
        }

        public void SetPrivateKeyFormatName(string a) {
          try {
            m_impl.GetSslClientCertificate().SetStorePath(a);
          }
          catch( ConnectionException ex ) {
            throw new MelmeTroException(ex);
          }
        }

        public int GetPrivateKeyFormat2() {
          return m_impl.GetSslClientCertificate().GetStoreType();
        }

        public string GetPrivateKeyFormatText() {
          try {
            int e = this.GetPrivateKeyFormat2();
            switch( e ) {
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
                throw new ConnectionException("The Enum value '" + e.ToString() +
                              "' is invalid.");
            }
          }
          catch( ConnectionException ex ) {
            throw new MelmeTroException(ex);
          }
        }

        public void SetPrivateKeyFormat(int e) {
          try {
            m_impl.GetSslClientCertificate().SetStoreType(e);
          }
          catch( ConnectionException ex ) {
            throw new MelmeTroException(ex);
          }
        }

        public void SetPrivateKeyFormatType(string a) {
          try {
            if( a == null ) {
              throw new ConnectionException("The Enum string value can't be null.");
            }

            object t = EnumParser.TrimText<string>(a, 800, 809);

            if( t != null ) {
              if( LookupTables.LookupTable322 == null ) {
                System.Collections.Generic.Dictionary<string, int> table = new System.Collections.Generic.Dictionary<string, int>(
                  18);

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
                LookupTables.LookupTable322 = table;
              }

              int enumInt = 0;
              if( LookupTables.LookupTable322.TryGetValue(t as string, out enumInt) ) {
                switch( enumInt ) {
                  case 0:
                    this.SetPrivateKeyFormat(0);
                    break;
                  case 1:
                    this.SetPrivateKeyFormat(1);
                    break;
                  case 2:
                    this.SetPrivateKeyFormat(2);
                    break;
                  case 3:
                    this.SetPrivateKeyFormat(3);
                    break;
                  case 4:
                    this.SetPrivateKeyFormat(4);
                    break;
                  case 5:
                    this.SetPrivateKeyFormat(5);
                    break;
                  case 6:
                    this.SetPrivateKeyFormat(6);
                    break;
                  case 7:
                    this.SetPrivateKeyFormat(7);
                    break;
                  case 8:
                    this.SetPrivateKeyFormat(8);
                    break;
                  case 9:
                    this.SetPrivateKeyFormat(9);
                    break;
                  case 10:
                    this.SetPrivateKeyFormat(10);
                    break;
                  case 11:
                    this.SetPrivateKeyFormat(11);
                    break;
                  case 12:
                    this.SetPrivateKeyFormat(12);
                    break;
                  case 13:
                    this.SetPrivateKeyFormat(13);
                    break;
                  case 14:
                    this.SetPrivateKeyFormat(14);
                    break;
                  case 15:
                    this.SetPrivateKeyFormat(15);
                    break;
                  case 16:
                    this.SetPrivateKeyFormat(16);
                    break;
                  case 17:
                    this.SetPrivateKeyFormat(17);
                    break;
                }

                return;
              }
            }

            throw new ConnectionException("The Enum string value '" + a + "' is invalid.");

          }
          catch( ConnectionException ex ) {
            throw new MelmeTroException(ex);
          }
        }

        public string GetPrivateKeyStoreName() {
          return (string )((System.Object)m_impl.GetSslClientCertificate().GetSubjectName());
        }

        public void SetPrivateKeyStoreName(string a) {
          try {
            m_impl.GetSslClientCertificate().LoadBySubject(a);
          }
          catch( ConnectionException ex ) {
            throw new MelmeTroException(ex);
          }
        }

        public string GetPrivateKeyOwnerName() {
          return ((System.Object)m_impl.GetSslClientCertificate().GetSubjectAltNameText()) as string;
        }

        public string GetPrivateKeyIssuer() {
          return ((System.Object)m_impl.GetSslClientCertificate().GetThumbprintText()) as string;
        }

        public string GetPrivateKeySubject() {
          return ((System.Object)m_impl.GetSslClientCertificate().GetIssuerText()) as string;
        }

        public string GetPrivateKeyExtensions() {
          return ((System.Object)m_impl.GetSslClientCertificate().GetKeyUsageText()) as string;
        }

        public void SetPrivateKeyExtensions(string a) {
          try {
            m_impl.GetSslClientCertificate().SetKeyUsageText(a);
          }
          catch( ConnectionException ex ) {
            throw new MelmeTroException(ex);
          }
        }

        public int GetPrivateKeyVersion() {
          return m_impl.GetSslClientCertificate().GetKeyUsageFlags();
        }

        public void SetPrivateKeyVersion(int e) {
          try {
            m_impl.GetSslClientCertificate().SetKeyUsageFlags(e);
          }
          catch( ConnectionException ex ) {
            throw new MelmeTroException(ex);
          }
        }

        public string GetPrivateKeyHashName() {
          return ((System.Object)m_impl.GetSslClientCertificate().GetPrivateKeyName()) as string;
        }

        public string GetPublicKeyName() {
          return ((System.Object)m_impl.GetPeerCertificate().GetValidFromText()) as string;
        }

        public byte[] GetPublicKeyData() {
          return (byte[])((System.Object)m_impl.GetPeerCertificate().GetExportData());
        }

        public void SetPublicKeyData(byte[] a) {
          try{m_impl.GetPeerCertificate().LoadFromData(a == null?null:((((byte[]) a).Clone() as byte[])));
          }catch(ConnectionException ex){throw new MelmeTroException(ex);}
        }

        public void SetPublicKeyRange(byte[] a, int i, int n) {
          try {
            m_impl.GetPeerCertificate().LoadFromData(EncodingHelper.SliceBytes(a, i, n));
          }
          catch( ConnectionException ex ) {
            throw new MelmeTroException(ex);
          }
        }

        public void SetPublicKeyText(string a) {
          try {
            m_impl.GetPeerCertificate().LoadFromData(EncodingHelper.EncodeDefault(a));
          }
          catch( ConnectionException ex ) {
            throw new MelmeTroException(ex);
          }
        }

        public string GetPublicKeyPath() {
          return (string )((System.Object)m_impl.GetPeerCertificate().GetValidToText());
        }

        public string GetPublicKeyFormat() {
          return ((System.Object)m_impl.GetPeerCertificate().GetEnhancedKeyUsage()) as string;
        }

        public void SetPublicKeyPath(string a) {
          try {
            m_impl.GetPeerCertificate().SetEnhancedKeyUsage(a);
          }
          catch( ConnectionException ex ) {
            throw new MelmeTroException(ex);
          }
        }

        public string GetPublicKeyAlias() {
          return ((System.Object)m_impl.GetPeerCertificate().GetSshPublicKey()) as string;
        }

        public string GetPublicKeyType() {
          return ((System.Object)m_impl.GetPeerCertificate().GetSerialNumber()) as string;
        }

        public string GetPublicKeyUsage() {
          return ((System.Object)m_impl.GetPeerCertificate().GetTextData()) as string;
        }

        public bool IsPublicKeyPresent() {
          return m_impl.GetPeerCertificate().HasPrivateKey();
        }

        public string GetPublicKeyOwner() {
          return ((System.Object)m_impl.GetPeerCertificate().GetKeyContainer()) as string;
        }

        public string GetPublicKeyHash() {
          return ((System.Object)m_impl.GetPeerCertificate().GetCharData()) as string;
        }

        public string GetPublicKeySize() {
          return ((System.Object)m_impl.GetPeerCertificate().GetKeyAlgorithmName()) as string;
        }

        public void SetPublicKeyHash(string a) {
          try {
            m_impl.GetPeerCertificate().SetKeyAlgorithm(a);
          }
          catch( ConnectionException ex ) {
            throw new MelmeTroException(ex);
          }
        }

        public int GetPublicKeyVersion() {
          return m_impl.GetPeerCertificate().GetVersion();
        }

        public string GetPublicKeyStore() {
          return ((System.Object)m_impl.GetPeerCertificate().GetFriendlyName()) as string;
        }

        public string GetPublicKeyIssuer() {
          return (string )((System.Object)m_impl.GetPeerCertificate().GetSubjectSummary());
        }

        public byte[] GetPublicKeyBytes() {
          return (((System.Object)m_impl.GetPeerCertificate().GetStoreBytes()) as byte[]);
        }

        public void SetPublicKeyBytes(byte[] a) {
          try{m_impl.GetPeerCertificate().SetStoreData(a == null?null:((((byte[]) a).Clone() as byte[])));
          }catch(ConnectionException ex){throw new MelmeTroException(ex);}
        }

        public void SetPublicKeyBuffer(byte[] a, int i, int n) {
          try {
            m_impl.GetPeerCertificate().SetStoreData(EncodingHelper.SliceBytes(a, i, n));
          }
          catch( ConnectionException ex ) {
            throw new MelmeTroException(ex);
          }
        }

        public void SetPublicKeyFile(string a) {
          try {
            m_impl.GetPeerCertificate().SetStoreData(EncodingHelper.EncodeDefault(a));
          }
          catch( ConnectionException ex ) {
            throw new MelmeTroException(ex);
          }
        }

        public string GetPublicKeyFile() {
          return ((System.Object)m_impl.GetPeerCertificate().GetDotNetLabelText()) as string;
        }

        public void SetPublicKeyFormat(string a) {
          try {
            m_impl.GetPeerCertificate().SetStorePath(a);
          }
          catch( ConnectionException ex ) {
            throw new MelmeTroException(ex);
          }
        }

        public int GetPublicKeyFormatType() {
          return m_impl.GetPeerCertificate().GetStoreType();
        }

        public string GetPublicKeyFormatName() {
          try {
            int e = this.GetPublicKeyFormatType();
            switch( e ) {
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
                throw new ConnectionException("The Enum value '" + e.ToString() +
                              "' is invalid.");
            }
          }
          catch( ConnectionException ex ) {
            throw new MelmeTroException(ex);
          }
        }

        public void SetPublicKeyFormatType(int e) {
          try {
            m_impl.GetPeerCertificate().SetStoreType(e);
          }
          catch( ConnectionException ex ) {
            throw new MelmeTroException(ex);
          }
        }

        public void SetPublicKeyFormatName(string a) {
          try {
            if( a == null ) {
              throw new ConnectionException("The Enum string value can't be null.");
            }

            object t = EnumParser.TrimText<string>(a, 1020, 1013);

            if( t != null ) {
              if( LookupTables.LookupTable323 == null ) {
                System.Collections.Generic.Dictionary<string, int> table = new System.Collections.Generic.Dictionary<string, int>(
                  18);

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
                LookupTables.LookupTable323 = table;
              }

              int enumInt = 0;
              if( LookupTables.LookupTable323.TryGetValue(t as string, out enumInt) ) {
                switch( enumInt ) {
                  case 0:
                    this.SetPublicKeyFormatType(0);
                    break;
                  case 1:
                    this.SetPublicKeyFormatType(1);
                    break;
                  case 2:
                    this.SetPublicKeyFormatType(2);
                    break;
                  case 3:
                    this.SetPublicKeyFormatType(3);
                    break;
                  case 4:
                    this.SetPublicKeyFormatType(4);
                    break;
                  case 5:
                    this.SetPublicKeyFormatType(5);
                    break;
                  case 6:
                    this.SetPublicKeyFormatType(6);
                    break;
                  case 7:
                    this.SetPublicKeyFormatType(7);
                    break;
                  case 8:
                    this.SetPublicKeyFormatType(8);
                    break;
                  case 9:
                    this.SetPublicKeyFormatType(9);
                    break;
                  case 10:
                    this.SetPublicKeyFormatType(10);
                    break;
                  case 11:
                    this.SetPublicKeyFormatType(11);
                    break;
                  case 12:
                    this.SetPublicKeyFormatType(12);
                    break;
                  case 13:
                    this.SetPublicKeyFormatType(13);
                    break;
                  case 14:
                    this.SetPublicKeyFormatType(14);
                    break;
                  case 15:
                    this.SetPublicKeyFormatType(15);
                    break;
                  case 16:
                    this.SetPublicKeyFormatType(16);
                    break;
                  case 17:
                    this.SetPublicKeyFormatType(17);
                    break;
                }

                return;
              }
            }

            throw new ConnectionException("The Enum string value '" + a + "' is invalid.");

          }
          catch( ConnectionException ex ) {
            throw new MelmeTroException(ex);
          }
        }

        public string GetPublicKeyOwnerName() {
          return (string )((System.Object)m_impl.GetPeerCertificate().GetSubjectName());
        }

        public void SetPublicKeyOwnerName(string a) {
          try {
            m_impl.GetPeerCertificate().LoadBySubject(a);
          }
          catch( ConnectionException ex ) {
            throw new MelmeTroException(ex);
          }
        }

        public string GetPublicKeyIssuerName() {
          return ((System.Object)m_impl.GetPeerCertificate().GetSubjectAltNameText()) as string;
        }

        public string GetPublicKeySubjectName() {
          return ((System.Object)m_impl.GetPeerCertificate().GetThumbprintText()) as string;
        }

        public string GetPublicKeyUsageName() {
          return (string )((System.Object)m_impl.GetPeerCertificate().GetIssuerText());
        }

        public string GetPublicKeyHashName() {
          return ((System.Object)m_impl.GetPeerCertificate().GetKeyUsageText()) as string;
        }

        public void SetPublicKeyExtensions(string a) {
          try {
            m_impl.GetPeerCertificate().SetKeyUsageText(a);
          }
          catch( ConnectionException ex ) {
            throw new MelmeTroException(ex);
          }
        }

        public int GetPublicKeyVersionNumber() {
          return m_impl.GetPeerCertificate().GetKeyUsageFlags();
        }

        public void SetPublicKeyVersionNumber(int e) {
          try {
            m_impl.GetPeerCertificate().SetKeyUsageFlags(e);
          }
          catch( ConnectionException ex ) {
            throw new MelmeTroException(ex);
          }
        }

        public string GetPublicKeyStoreName() {
          return (string )((System.Object)m_impl.GetPeerCertificate().GetPrivateKeyName());
        }

        public int GetHostCount() {
          return m_impl.GetStartMode();
        }

        public string GetTlsModeName() {
          try {
            int e = this.GetHostCount();
            switch( e ) {
              case 0:
                return "AUTOMATIC";
              case 1:
                return "IMPLICIT";
              case 2:
                return "EXPLICIT";
              case 3:
                return "NONE";
              default:
                throw new ConnectionException("The Enum value '" + e.ToString() +
                              "' is invalid.");
            }
          }
          catch( ConnectionException ex ) {
            throw new MelmeTroException(ex);
          }
        }

        public void SetTlsMode(int e) {
          try {
            m_impl.GetRecipient(e);
          }
          catch( ConnectionException ex ) {
            throw new MelmeTroException(ex);
          }
        }

        public void SetTlsModeName(string a) {
          try {
            if( a == null ) {
              throw new ConnectionException("The Enum string value can't be null.");
            }

            object t = EnumParser.TrimText<string>(a, 1020, 1013);

            if( t is string ) {
              if( "AUTOMATIC" == t as string ) {
                this.SetTlsMode(0);
                return;
              }
              else if( "IMPLICIT" == t as string ) {
                this.SetTlsMode(1);
                return;
              }
              else if( "EXPLICIT" == t as string ) {
                this.SetTlsMode(2);
                return;
              }
              else if( "NONE" == t as string ) {
                this.SetTlsMode(3);
                return;
              }
            }

            throw new ConnectionException("The Enum string value '" + a +
                          "' is invalid.");
          }
          catch( ConnectionException ex ) {
            throw new MelmeTroException(ex);
          }
        }

        public string GetDataFormat() {
          return (string)((System.Object)m_impl.GetStatusText());
        }

        public void SetDataFormat(string a) {
          try {
            m_impl.SetStatusText(a);
          }
          catch( ConnectionException ex ) {
            throw new MelmeTroException(ex);
          }
        }

        public int GetTimeout() {
          return m_impl.GetTimeoutSeconds();
        }

        public void SetTimeout(int e) {
          try {
            m_impl.SetTimeout(e);
          }
          catch( ConnectionException ex ) {
            throw new MelmeTroException(ex);
          }
        }

        public string GetIdentity() {
          return ((System.Object)m_impl.IsDeliveryMode()) as string;
        }

        public void SetIdentity(string a) {
          try {
            m_impl.SetUser(a);
          }
          catch( ConnectionException ex ) {
            throw new MelmeTroException(ex);
          }
        }

        public string GetDisplayName() {
          return ((System.Object)m_impl.TryReadLine()) as string;
        }

        public void SetDisplayName(string a) {
          try {
            m_impl.EnsureParentDirectory(a);
          }
          catch( ConnectionException ex ) {
            throw new MelmeTroException(ex);
          }
        }
        #endregion

        #region Exposed Methods

        public void AddItem(object value) {
          XmppItemStore.u<System.Collections.Hashtable, object>((System.Collections.Hashtable)m_impl.GetOutputStream(), value, 'Ƞ', 'ȭ');
        }

        public void ClearItems() {
          ((System.Collections.Hashtable)m_impl.GetOutputStream()).Clear();
        }

        public void RemoveItem(object key) {
          ScriptSettings.StoreSetting<object, object, System.Collections.Hashtable>((System.Collections.Hashtable)m_impl.GetOutputStream(), key,
            new Attribute(), 'ƌ', 428);
        }

        public void AddItemWithValues(object key, string name, string value) {
          ScriptSettings.StoreSetting<object, object, System.Collections.Hashtable>((System.Collections.Hashtable)m_impl.GetOutputStream(), key,
            new Attribute(name, value), 'ǈ', 488);
        }

        public object [] GetItems() {
          object[] keys = new object[((System.Collections.Hashtable)m_impl.GetOutputStream()).Keys.Count];
          ((System.Collections.Hashtable)m_impl.GetOutputStream()).Keys.CopyTo(keys, 0);
          return keys;
        }

        public string GetItemText(object key) {
          return (((System.Object)(((Attribute)(((System.Collections.Hashtable)m_impl.GetOutputStream())[key])))
            .GetName())) as string;
        }

        public void SetItemText(object key, string value) {
          try {
            (((Attribute)(((System.Collections.Hashtable)m_impl.GetOutputStream())[key]))).SetName(value);
          }
          catch( ConnectionException ex ) {
            throw new MelmeTroException(ex);
          }
        }

        public string GetItemName(object key) {
          return (string)((System.Object)(((Attribute)(((System.Collections.Hashtable)m_impl.GetOutputStream())[key])))
            .GetValue());
        }

        public void SetItemName(object key, string value) {
          try {
            (((Attribute)(((System.Collections.Hashtable)m_impl.GetOutputStream())[key]))).SetValue(value);
          }
          catch( ConnectionException ex ) {
            throw new MelmeTroException(ex);
          }
        }

        public void ConnectTo(string connectionString, string parameter,
          string value) {
          try {
            m_impl.AddRosterItem(connectionString, parameter, value);
          }
          catch( ConnectionException ex ) {
            throw new MelmeTroException(ex);
          }
        }

        public void SetServer(string connectionString) {
          try {
            m_impl.ha(connectionString);
          }
          catch( ConnectionException ex ) {
            throw new MelmeTroException(ex);
          }
        }

        public void SetServerHost(string sender) {
          try {
            m_impl.SubmitRegistration(sender);
          }
          catch( ConnectionException ex ) {
            throw new MelmeTroException(ex);
          }
        }

        public void SetServerPort(int param, string value) {
          try {
            m_impl.SetPresence(param, value);
          }
          catch( ConnectionException ex ) {
            throw new MelmeTroException(ex);
          }
        }

        public string GetServerHost(string connectionString) {
          try {
            return ((System.Object)(m_impl.GetConfigValue(connectionString))) as string;
          }
          catch( ConnectionException ex ) {
            throw new MelmeTroException(ex);
          }
        }

        public void SetServerCredentials(string optionalHeader, string headerValue) {
          try {
            m_impl.ConnectAs(optionalHeader, headerValue);
          }
          catch( ConnectionException ex ) {
            throw new MelmeTroException(ex);
          }
        }
        #endregion

        #region Exposed Events Methods

        public void Connect() {
          try {
            m_impl.Logout();
          }
          catch( ConnectionException ex ) {
            throw new MelmeTroException(ex);
          }
        }

        public void Disconnect() {
          try {
            m_impl.WaitShort();
          }
          catch( ConnectionException ex ) {
            throw new MelmeTroException(ex);
          }
        }

        public void Authenticate() {
          try {
            m_impl.Abort();
          }
          catch( ConnectionException ex ) {
            throw new MelmeTroException(ex);
          }
        }

        public void SendPresence(string userName) {
          try {
            m_impl.ProbePresence(userName);
          }
          catch( ConnectionException ex ) {
            throw new MelmeTroException(ex);
          }
        }

        public void SendBroadcast(string presence) {
          try {
            m_impl.RequestRegistrationForm(presence);
          }
          catch( ConnectionException ex ) {
            throw new MelmeTroException(ex);
          }
        }

        public void SendNotice(string help) {
          try {
            m_impl.RegisterAccount(help);
          }
          catch( ConnectionException ex ) {
            throw new MelmeTroException(ex);
          }
        }

        public void SendTo(string expires, string to, string from) {
          try {
            m_impl.RemoveRosterItem(expires, to, from);
          }
          catch( ConnectionException ex ) {
            throw new MelmeTroException(ex);
          }
        }

        public void Subscribe() {
          try {
            m_impl.RetrieveRoster();
          }
          catch( ConnectionException ex ) {
            throw new MelmeTroException(ex);
          }
        }

        public void Unsubscribe(string blockList) {
          try {
            m_impl.SendCommand(blockList);
          }
          catch( ConnectionException ex ) {
            throw new MelmeTroException(ex);
          }
        }

        public void AddContact(string help) {
          try {
            m_impl.SendFile(help);
          }
          catch( ConnectionException ex ) {
            throw new MelmeTroException(ex);
          }
        }
        #endregion

        #region Event wrapper methods

        public string GetContactInfo(string source) {
          try {
            return ((System.Object)(m_impl.SendMessage(source))) as string;
          }
          catch( ConnectionException ex ) {
            throw new MelmeTroException(ex);
          }
        }

        public void SendStream(System.IO.Stream source) {
          try {
            m_impl.SendStream((StreamWrapper)source);
          }
          catch( ConnectionException ex ) {
            throw new MelmeTroException(ex);
          }
        }

        public void SendStreamTo(System.IO.Stream rawRequest, string userName) {
          try {
            m_impl.SetSendStream((StreamWrapper)rawRequest, userName);
          }
          catch( ConnectionException ex ) {
            throw new MelmeTroException(ex);
          }
        }

        public void SendTextTo(string server, string fingerprint) {
          try {
            m_impl.SetUserInfoField(server, fingerprint);
          }
          catch( ConnectionException ex ) {
            throw new MelmeTroException(ex);
          }
        }

        public void RemoveContact(string fileName) {
          try {
            m_impl.Subscribe(fileName);
          }
          catch( ConnectionException ex ) {
            throw new MelmeTroException(ex);
          }
        }

        public void RequestRoster() {
          try {
            m_impl.UnregisterAccount();
          }
          catch( ConnectionException ex ) {
            throw new MelmeTroException(ex);
          }
        }

        public void SetRosterItem(string help) {
          try {
            m_impl.Unsubscribe(help);
          }
          catch( ConnectionException ex ) {
            throw new MelmeTroException(ex);
          }
        }

        #endregion

        #region Event methods

        public virtual void OnCode( int statusCode ) {
            if( ctlDesignContainer.Data != null )
                ctlDesignContainer.Data.OnStatusChanged( statusCode );
        }

        public virtual void OnCodeText( int statusCode,
                                string description ) {
            if( ctlDesignContainer.Data != null )
                ctlDesignContainer.Data.OnRowFetched( statusCode,
                 description );
        }

        public virtual void OnTextCodeText( string userName,
                                int statusCode,
                                string message ) {
            if( ctlDesignContainer.Data != null )
                ctlDesignContainer.Data.OnQueryError( userName,
                 statusCode,
                 message );
        }

        public virtual void OnCodeData( int statusCode,
                                string description ) {
            if( ctlDesignContainer.Data != null )
                ctlDesignContainer.Data.OnResultCounted( statusCode,
                 description );
        }

        public virtual void OnCodeDataFlag( int statusCode,
                                string description,
                                string userName,
                                bool available ) {
            if( ctlDesignContainer.Data != null )
                ctlDesignContainer.Data.OnFieldUpdated( statusCode,
                 description,
                 userName,
                 available );
        }

        public virtual void OnCodeInfo( int statusCode,
                                string description ) {
            if( ctlDesignContainer.Data != null )
                ctlDesignContainer.Data.OnWarningRaised( statusCode,
                 description );
        }

        public virtual void OnMessageBase( string userName,
                                string resource,
                                string owner,
                                string entity,
                                bool[] capabilities ) {
            if( ctlDesignContainer.Data != null )
                ctlDesignContainer.Data.OnBatchDownloaded( userName,
                 resource,
                 owner,
                 entity,
                 capabilities );
        }

        public virtual void OnMessageFull( string userName,
                               string errString,
                               string from,
                               string basejid,
                               int errorType,
                               string errorCondition,
                               string fromResource,
                               string type,
                               string body,
                               string subject ) {
            if( ctlDesignContainer.Data != null )
                ctlDesignContainer.Data.OnRecordWritten( userName,
                 errString,
                 from,
                 basejid,
                 errorType,
                 errorCondition,
                 fromResource,
                 type,
                 body,
                 subject );
        }

        public virtual void OnCodeDetail( int statusCode,
                                string description ) {
            if( ctlDesignContainer.Data != null )
                ctlDesignContainer.Data.OnProgressReported( statusCode,
                 description );
        }

        public virtual void OnPresenceDetail( string username,
                                string resource,
                                string owner,
                                int dataRole,
                                string data ) {
            if( ctlDesignContainer.Data != null )
                ctlDesignContainer.Data.OnSchemaLoaded( username,
                 resource,
                 owner,
                 dataRole,
                 data );
        }

        public virtual void OnStart() {
            if( ctlDesignContainer.Data != null )
                ctlDesignContainer.Data.OnSessionClosed();
        }

        public virtual void OnData( byte[] data,
                               string userName,
                               string resource,
                               string owner,
                               bool[] capabilities ) {
            if( ctlDesignContainer.Data != null )
                ctlDesignContainer.Data.OnPayloadReceived( data,
                 userName,
                 resource,
                 owner,
                 capabilities );
        }

        public virtual void OnTextReceived( string description ) {
            if( ctlDesignContainer.Data != null )
                ctlDesignContainer.Data.OnMessageLogged( description );
        }

        public virtual void OnFullEvent( int numOfComponents,
                               string componentName,
                               string componentType,
                               string componentSubType,
                               string componentDescription,
                               string[] components,
                               string componentCategory,
                               long numOfFeatures,
                               bool[] features ) {
            if( ctlDesignContainer.Data != null )
                ctlDesignContainer.Data.OnDocumentParsed( numOfComponents,
                 componentName,
                 componentType,
                 componentSubType,
                 componentDescription,
                 components,
                 componentCategory,
                 numOfFeatures,
                 features );
        }

        public virtual void OnFlags( string component,
                                string componentType,
                                bool[] features ) {
            if( ctlDesignContainer.Data != null )
                ctlDesignContainer.Data.OnFileStored( component,
                 componentType,
                 features );
        }

        public virtual void OnEnd() {
            if( ctlDesignContainer.Data != null )
                ctlDesignContainer.Data.OnRetryScheduled();
        }

        public virtual void OnBinaryEvent( int numPieces,
                               string rosterName,
                               string userName,
                               long itemCount,
                               int dataNumber,
                               byte[] data,
                               bool[] features ) {
            if( ctlDesignContainer.Data != null )
                ctlDesignContainer.Data.OnTransferCompleted( numPieces,
                 rosterName,
                 userName,
                 itemCount,
                 dataNumber,
                 data,
                 features );
        }
        #endregion

        void IClientSession.J(byte[] certificate, string subject, string issuer, string status, bool[] accept)
        {
            OnData(certificate, subject, issuer, status, accept);
        }

        void IClientSession.uN(string message)
        {
            OnTextReceived(message);
        }
    }
}

#pragma warning restore 1591
