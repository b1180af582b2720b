using System;

namespace QuadeRix {
  internal class MailClientWrapper : IMailMessages, IMetadataWriter, IClientSession, System.IDisposable {
    public const int AuthUserPassword = 0;
    public const int AuthCramMd5 = 1;
    public const int AuthNtlm = 2;
    public const int AuthSaslPlain = 4;
    public const int AuthSaslDigestMd5 = 5;
    public const int AuthKerberos = 6;
    public const int AuthXOAuth2 = 7;
    public const int ProxyNone = 0;
    public const int ProxyTunnel = 1;
    public const int ProxySocks4 = 2;
    public const int ProxySocks5 = 3;

    private PgpVerifyProcessorBase client = null;
    private IPageWriter listener = null;

    //Methods
    public MailClientWrapper() : this((IPageWriter)null) {
    }

    public MailClientWrapper(IPageWriter pageWriter) {
      listener = pageWriter;
      try {
        client = new PgpVerifyProcessorBase(this, this);
        client.SetPhase(0);
        client.SetEnabled(false);
        ((TransferConnection)client).SetTargetFilePath("");
        client.SetFolderName("Inbox");
        client.SetSubjectLine("");
        client.SetMimeType("");
        client.SetHtml(false);
        client.SetDisplayName("");
        client.SetVersion("");
        client.GetRecipient(0);
        client.SetTimeout(60);
        client.SetFolderPath("");
      } catch(ConnectionException) {
      }
    }

    public void Dispose() {
      if(client != null) {
        client.Dispose();
        client = null;
      }
    }

    public void SetListener(IPageWriter pageWriter) {
      listener = pageWriter;
    }

    public int GetAuthMechanism() {
      int spcReturnValue = client.GetAttachments();
      return spcReturnValue;
    }

    public string GetAuthMechanismName() {
      try {
        int _auth = GetAuthMechanism();
        switch(_auth) {
          case AuthUserPassword:
            return "USER_PASSWORD";
          case AuthCramMd5:
            return "CRAMMD5";
          case AuthNtlm:
            return "NTLM";
          case AuthSaslPlain:
            return "SASLPLAIN";
          case AuthSaslDigestMd5:
            return "SASLDIGEST_MD5";
          case AuthKerberos:
            return "KERBEROS";
          case AuthXOAuth2:
            return "XOAUTH2";
          default:
            throw new ConnectionException("The Enum value '" + _auth + "' is invalid.");
        }
      } catch(ConnectionException ex) {
        throw new MelmeTroException(ex);
      }
    }

    public void SetAuthMechanism(int m) {
      try {
        client.SetPhase(m);
      } catch(ConnectionException pe) {
        throw new MelmeTroException(pe);
      }
    }

    public void SetAuthMechanismName(string value) {
      try {
        if(value == null) {
          throw new ConnectionException("The Enum string value can't be null.");
        }
        switch(value) {
          case "USER_PASSWORD":
            SetAuthMechanism(AuthUserPassword);
            break;
          case "CRAMMD5":
            SetAuthMechanism(AuthCramMd5);
            break;
          case "NTLM":
            SetAuthMechanism(AuthNtlm);
            break;
          case "SASLPLAIN":
            SetAuthMechanism(AuthSaslPlain);
            break;
          case "SASLDIGEST_MD5":
            SetAuthMechanism(AuthSaslDigestMd5);
            break;
          case "KERBEROS":
            SetAuthMechanism(AuthKerberos);
            break;
          case "XOAUTH2":
            SetAuthMechanism(AuthXOAuth2);
            break;
          default:
            throw new ConnectionException("The Enum string value '" + value + "' is invalid.");
        }
      } catch(ConnectionException ex) {
        throw new MelmeTroException(ex);
      }
    }

    public bool IsEnabled() {
      bool spcReturnValue = client.GetAutoDecodeParts();
      return spcReturnValue;
    }

    public void SetEnabled(bool al) {
      try {
        client.SetEnabled(al);
      } catch(ConnectionException dm) {
        throw new MelmeTroException(dm);
      }
    }

    public void SetServerName(string value) {
      try {
        client.SetServerName(value);
      } catch(ConnectionException pe) {
        throw new MelmeTroException(pe);
      }
    }

    public bool IsAuthenticated() {
      bool spcReturnValue = client.IsAuthenticated();
      return spcReturnValue;
    }

    public void SetTraceEnabled(bool value) {
      try {
        client.SetTraceEnabled(value);
      } catch(ConnectionException pe) {
        throw new MelmeTroException(pe);
      }
    }

    public long GetMaxMessageSize() {
      long spcReturnValue = client.GetMaxMessageSize();
      return spcReturnValue;
    }

    public void SetMaxMessageSize(long lt) {
      try {
        client.SetMaxMessageSize(lt);
      } catch(ConnectionException pe) {
        throw new MelmeTroException(pe);
      }
    }

    public void ResetMessages() {
      try {
        client.SetFirewall(new FirewallSettings());
      } catch(ConnectionException pe) {
        throw new MelmeTroException(pe);
      }
    }

    public bool IsProxyEnabled() {
      bool spcReturnValue = client.GetFirewall().GetFrameworkLabel();
      return spcReturnValue;
    }

    public void SetProxyEnabled(bool fwUseTls) {
      try {
        client.GetFirewall().SetAutoDetect(fwUseTls);
      } catch(ConnectionException pe) {
        throw new MelmeTroException(pe);
      }
    }

    public int GetProxyType() {
      int spcReturnValue = client.GetFirewall().GetFirewallType();
      return spcReturnValue;
    }

    public string GetProxyTypeName() {
      try {
        int _fw = GetProxyType();
        switch(_fw) {
          case ProxyNone:
            return "NONE";
          case ProxyTunnel:
            return "TUNNEL";
          case ProxySocks4:
            return "SOCKS4";
          case ProxySocks5:
            return "SOCKS5";
          default:
            throw new ConnectionException("The Enum value '" + _fw + "' is invalid.");
        }
      } catch(ConnectionException pe) {
        throw new MelmeTroException(pe);
      }
    }

    public void SetProxyType(int firewallType) {
      try {
        client.GetFirewall().SetFirewallType(firewallType);
      } catch(ConnectionException pe) {
        throw new MelmeTroException(pe);
      }
    }

    public void SetProxyTypeName(string value) {
      try {
        if(value == null) {
          throw new ConnectionException("The Enum string value can't be null.");
        }
        switch(value) {
          case "NONE":
            SetProxyType(ProxyNone);
            break;
          case "TUNNEL":
            SetProxyType(ProxyTunnel);
            break;
          case "SOCKS4":
            SetProxyType(ProxySocks4);
            break;
          case "SOCKS5":
            SetProxyType(ProxySocks5);
            break;
          default:
            throw new ConnectionException("The Enum string value '" + value + "' is invalid.");
        }
      } catch(ConnectionException pe) {
        throw new MelmeTroException(pe);
      }
    }

    public string GetProxyHost() {
      string spcReturnValue = (string)client.GetFirewall().GetHost();
      return spcReturnValue;
    }

    public void SetProxyHost(string fwHost) {
      try {
        client.GetFirewall().SetHost(fwHost);
      } catch(ConnectionException pe) {
        throw new MelmeTroException(pe);
      }
    }

    public string GetProxyUser() {
      string spcReturnValue = (string)client.GetFirewall().GetPassword();
      return spcReturnValue;
    }

    public void SetProxyUser(string fwUser) {
      try {
        client.GetFirewall().SetPassword(fwUser);
      } catch(ConnectionException pe) {
        throw new MelmeTroException(pe);
      }
    }

    public int GetProxyPort() {
      int spcReturnValue = client.GetFirewall().GetPort();
      return spcReturnValue;
    }

    public void SetProxyPort(int fwPort) {
      try {
        client.GetFirewall().SetPort(fwPort);
      } catch(ConnectionException pe) {
        throw new MelmeTroException(pe);
      }
    }

    public string GetProxyPassword() {
      string spcReturnValue = (string)client.GetFirewall().GetUser();
      return spcReturnValue;
    }

    public void SetProxyPassword(string fwPassword) {
      try {
        client.GetFirewall().SetUser(fwPassword);
      } catch(ConnectionException pe) {
        throw new MelmeTroException(pe);
      }
    }

    public bool IsAborted() {
      bool spcReturnValue = client.IsIdle();
      return spcReturnValue;
    }

    public string GetFolderName() {
      string spcReturnValue = (string)(object)client.GetResponseText();
      return spcReturnValue;
    }

    public string GetCharsetName() {
      string spcReturnValue = (string)(object)((TransferConnection)client).GetTargetFilePath();
      return spcReturnValue;
    }

    public void SetCharsetName(string lh) {
      try {
        ((TransferConnection)client).SetTargetFilePath(lh);
      } catch(ConnectionException pe) {
        throw new MelmeTroException(pe);
      }
    }

    public string GetMessageId() {
      string spcReturnValue = (string)(object)client.GetLocalHost();
      return spcReturnValue;
    }

    public void SetMessageId(string value) {
      try {
        client.SetLocalHost(value);
      } catch(ConnectionException pe) {
        throw new MelmeTroException(pe);
      }
    }

    public string GetReplyTo() {
      string spcReturnValue = (string)(object)client.GetReplyTo();
      return spcReturnValue;
    }

    public void SetFolderName(string value) {
      try {
        client.SetFolderName(value);
      } catch(ConnectionException pe) {
        throw new MelmeTroException(pe);
      }
    }

    public string GetFromAddress() {
      string spcReturnValue = (string)(object)client.GetFromAddress();
      return spcReturnValue;
    }

    public int GetRecipientCount() {
      int spcReturnValue = client.GetMailboxList().Count;
      return spcReturnValue;
    }

    public string GetRecipientName(int attIndex) {
      string spcReturnValue = (string)(object)((KeyedValue)client.GetMailboxList()[attIndex]).GetThirdValue();
      return spcReturnValue;
    }

    public string GetRecipientAddress(int attIndex) {
      string spcReturnValue = (string)(object)((KeyedValue)client.GetMailboxList()[attIndex]).GetFirstValue();
      return spcReturnValue;
    }

    public string GetRecipientTag(int attIndex) {
      string spcReturnValue = (string)(object)((KeyedValue)client.GetMailboxList()[attIndex]).GetSecondValue();
      return spcReturnValue;
    }

    public int GetLineCount() {
      int spcReturnValue = client.GetLineCount();
      return spcReturnValue;
    }

    public void SetLineLimit(int value) {
      try {
        client.SetLineLimit(value);
      } catch(ConnectionException pe) {
        throw new MelmeTroException(pe);
      }
    }

    public string GetBody() {
      string spcReturnValue = (string)(object)client.GetBody();
      return spcReturnValue;
    }

    public void SetSubjectLine(string value) {
      try {
        client.SetSubjectLine(value);
      } catch(ConnectionException pe) {
        throw new MelmeTroException(pe);
      }
    }

    public byte[] GetData() {
      object spcReturnValue = client.GetData();
      return (byte[])spcReturnValue;
    }

    public void SetData(byte[] value) {
      try {
        client.SetData(value);
      } catch(ConnectionException pe) {
        throw new MelmeTroException(pe);
      }
    }

    public void SetDataRange(byte[] value, int offset, int length) {
      try {
        client.SetData(EncodingHelper.SliceBytes(value, offset, length));
      } catch(ConnectionException pe) {
        throw new MelmeTroException(pe);
      }
    }

    public void SetDataText(string value) {
      try {
        client.SetData(EncodingHelper.EncodeDefault(value));
      } catch(ConnectionException pe) {
        throw new MelmeTroException(pe);
      }
    }

    public string GetAuthor() {
      string spcReturnValue = (string)(object)client.GetAuthor();
      return spcReturnValue;
    }

    public string GetCategory() {
      string spcReturnValue = (string)(object)client.GetCategory();
      return spcReturnValue;
    }

    public int GetPriority() {
      int spcReturnValue = client.GetPriority();
      return spcReturnValue;
    }

    public string GetTitle() {
      string spcReturnValue = (string)(object)client.GetTitle();
      return spcReturnValue;
    }

    public string GetDescription() {
      string spcReturnValue = (string)(object)client.GetDescription();
      return spcReturnValue;
    }

    public string GetKeywords() {
      string spcReturnValue = (string)(object)client.GetKeywords();
      return spcReturnValue;
    }

    public void SetKeywords(string value) {
      try {
        client.SetKeywords(value);
      } catch(ConnectionException pe) {
        throw new MelmeTroException(pe);
      }
    }

    public string GetComments() {
      object spcReturnValue = client.GetComments();
      return (string)spcReturnValue;
    }

    public void RemoveRecipientAt(int index) {
      client.GetAddresses().RemoveAt(index);
    }

    public void ClearRecipients() {
      client.GetAddresses().Clear();
    }

    public void AddRecipient() {
      client.GetAddresses().Add(new TextAccumulator2());
    }

    public void AddRecipientPair(string contentType, string content) {
      client.GetAddresses().Add(new TextAccumulator2(contentType, content));
    }

    public int GetAddressCount() {
      int spcReturnValue = client.GetAddresses().Count;
      return spcReturnValue;
    }

    public string GetAddressName(int attIndex) {
      string spcReturnValue = (string)(object)((TextAccumulator2)client.GetAddresses()[attIndex]).GetFrameworkLabel();
      return spcReturnValue;
    }

    public void SetAddressName(int attIndex, string value) {
      try {
        ((TextAccumulator2)client.GetAddresses()[attIndex]).SetText(value);
      } catch(ConnectionException pe) {
        throw new MelmeTroException(pe);
      }
    }

    public string GetAddressValue(int attIndex) {
      string spcReturnValue = (string)(object)((TextAccumulator2)client.GetAddresses()[attIndex]).GetBuffer();
      return spcReturnValue;
    }

    public void SetAddressValue(int attIndex, string value) {
      try {
        ((TextAccumulator2)client.GetAddresses()[attIndex]).SetBuffer(value);
      } catch(ConnectionException pe) {
        throw new MelmeTroException(pe);
      }
    }

    public string GetHostName() {
      string spcReturnValue = (string)(object)client.GetHostName();
      return spcReturnValue;
    }

    public void SetHostName(string value) {
      try {
        client.SetHostName(value);
      } catch(ConnectionException pe) {
        throw new MelmeTroException(pe);
      }
    }

    public string GetSender() {
      string spcReturnValue = (string)(object)client.GetSender();
      return spcReturnValue;
    }

    public int GetHeaderCount() {
      int spcReturnValue = client.GetHeaders().Count;
      return spcReturnValue;
    }

    public string GetHeaderName(int ccIndex) {
      string spcReturnValue = (string)(object)((RecordEntry)client.GetHeaders()[ccIndex]).GetOwner();
      return spcReturnValue;
    }

    public string GetHeaderValue(int ccIndex) {
      string spcReturnValue = (string)(object)((RecordEntry)client.GetHeaders()[ccIndex]).GetLabel();
      return spcReturnValue;
    }

    public string GetHeaderRaw(int ccIndex) {
      string spcReturnValue = (string)(object)((RecordEntry)client.GetHeaders()[ccIndex]).GetKind();
      return spcReturnValue;
    }

    public string GetHeaderEncoded(int ccIndex) {
      string spcReturnValue = (string)(object)((RecordEntry)client.GetHeaders()[ccIndex]).GetName();
      return spcReturnValue;
    }

    public long GetHeaderSize(int ccIndex) {
      long spcReturnValue = ((RecordEntry)client.GetHeaders()[ccIndex]).GetSize();
      return spcReturnValue;
    }

    public string GetHeaderType(int ccIndex) {
      string spcReturnValue = (string)(object)((RecordEntry)client.GetHeaders()[ccIndex]).GetPath();
      return spcReturnValue;
    }

    public string GetSenderName() {
      string spcReturnValue = (string)(object)client.GetSenderName();
      return spcReturnValue;
    }

    public string GetSenderAddress() {
      string spcReturnValue = (string)(object)client.GetSenderAddress();
      return spcReturnValue;
    }

    public int GetPartCount() {
      int spcReturnValue = client.GetParts().Count;
      return spcReturnValue;
    }

    public string GetPartName(int fromIndex) {
      string spcReturnValue = (string)(object)((DataRecord)client.GetParts()[fromIndex]).GetQuery();
      return spcReturnValue;
    }

    public string GetPartValue(int fromIndex) {
      string spcReturnValue = (string)(object)((DataRecord)client.GetParts()[fromIndex]).GetHost();
      return spcReturnValue;
    }

    public string GetPartRaw(int fromIndex) {
      string spcReturnValue = (string)(object)((DataRecord)client.GetParts()[fromIndex]).GetPath();
      return spcReturnValue;
    }

    public string GetPartEncoding(int fromIndex) {
      string spcReturnValue = (string)(object)((DataRecord)client.GetParts()[fromIndex]).GetUrl();
      return spcReturnValue;
    }

    public string GetPartType(int fromIndex) {
      string spcReturnValue = (string)(object)((DataRecord)client.GetParts()[fromIndex]).GetFrameworkLabel();
      return spcReturnValue;
    }

    public string GetPartSubtype(int fromIndex) {
      string spcReturnValue = (string)(object)((DataRecord)client.GetParts()[fromIndex]).GetSubject();
      return spcReturnValue;
    }

    public string GetPartId(int fromIndex) {
      string spcReturnValue = (string)(object)((DataRecord)client.GetParts()[fromIndex]).GetLookupText();
      return spcReturnValue;
    }

    public string GetPartText(int fromIndex) {
      string spcReturnValue = (string)(object)((DataRecord)client.GetParts()[fromIndex]).GetPassword();
      return spcReturnValue;
    }

    public long GetPartSize(int fromIndex) {
      long spcReturnValue = ((DataRecord)client.GetParts()[fromIndex]).GetPort();
      return spcReturnValue;
    }

    public int GetBodyCount() {
      int spcReturnValue = client.GetBodies().Count;
      return spcReturnValue;
    }

    public string GetBodyText(int headerIndex) {
      string spcReturnValue = (string)(object)((DisplayText)client.GetBodies()[headerIndex]).GetFragment();
      return spcReturnValue;
    }

    public void SetBodyText(int headerIndex, string value) {
      try {
        ((DisplayText)client.GetBodies()[headerIndex]).SetFragment(value);
      } catch(ConnectionException pe) {
        throw new MelmeTroException(pe);
      }
    }

    public string GetBodyRaw(int headerIndex) {
      string spcReturnValue = (string)(object)((DisplayText)client.GetBodies()[headerIndex]).GetValue();
      return spcReturnValue;
    }

    public void SetBodyRaw(int headerIndex, string value) {
      try {
        ((DisplayText)client.GetBodies()[headerIndex]).SetValue(value);
      } catch(ConnectionException pe) {
        throw new MelmeTroException(pe);
      }
    }

    public string GetBodyEncoding(int headerIndex) {
      string spcReturnValue = (string)(object)((DisplayText)client.GetBodies()[headerIndex]).GetSeparator();
      return spcReturnValue;
    }

    public void SetBodyEncoding(int headerIndex, string value) {
      try {
        ((DisplayText)client.GetBodies()[headerIndex]).SetSeparator(value);
      } catch(ConnectionException pe) {
        throw new MelmeTroException(pe);
      }
    }

    public int GetBodyLength(int headerIndex) {
      int spcReturnValue = ((DisplayText)client.GetBodies()[headerIndex]).GetCount();
      return spcReturnValue;
    }

    public void SetBodyLength(int headerIndex, int value) {
      try {
        ((DisplayText)client.GetBodies()[headerIndex]).SetCount(value);
      } catch(ConnectionException pe) {
        throw new MelmeTroException(pe);
      }
    }

    public string GetCharset() {
      string spcReturnValue = (string)(object)client.GetCharset();
      return spcReturnValue;
    }

    public string GetEncoding() {
      string spcReturnValue = (string)(object)client.GetEncoding();
      return spcReturnValue;
    }

    public string GetContentType() {
      string spcReturnValue = (string)(object)client.GetContentType();
      return spcReturnValue;
    }

    public void SetMimeType(string value) {
      try {
        client.SetMimeType(value);
      } catch(ConnectionException pe) {
        throw new MelmeTroException(pe);
      }
    }

    public long GetLargeSize() {
      long spcReturnValue = client.GetLargeSize();
      return spcReturnValue;
    }

    public string GetCompanyName() {
      string spcReturnValue = (string)(object)client.GetCompanyName();
      return spcReturnValue;
    }

    public string GetLocation() {
      string spcReturnValue = (string)(object)client.GetLocation();
      return spcReturnValue;
    }

    public void SetLocation(string value) {
      try {
        client.SetLocation(value);
      } catch(ConnectionException pe) {
        throw new MelmeTroException(pe);
      }
    }

    public bool IsHtml() {
      bool spcReturnValue = client.IsHtml();
      return spcReturnValue;
    }

    public void SetHtml(bool value) {
      try {
        client.SetHtml(value);
      } catch(ConnectionException pe) {
        throw new MelmeTroException(pe);
      }
    }

    public string GetDisplayName() {
      string spcReturnValue = (string)(object)client.GetDisplayName();
      return spcReturnValue;
    }

    public void SetDisplayName(string value) {
      try {
        client.SetDisplayName(value);
      } catch(ConnectionException pe) {
        throw new MelmeTroException(pe);
      }
    }

    public bool IsSigned() {
      bool spcReturnValue = client.IsSigned();
      return spcReturnValue;
    }

    public void SetSigned(bool value) {
      try {
        client.SetPlainText(value);
      } catch(ConnectionException pe) {
        throw new MelmeTroException(pe);
      }
    }

    public int GetFlags() {
      int spcReturnValue = client.GetFlags();
      return spcReturnValue;
    }

    public string GetVersion() {
      string spcReturnValue = (string)(object)client.GetVersion();
      return spcReturnValue;
    }

    public void SetVersion(string value) {
      try {
        client.SetVersion(value);
      } catch(ConnectionException pe) {
        throw new MelmeTroException(pe);
      }
    }

    public void ClearKeyStore() {
      try {
        client.SetKeyStore(new CertificateRecord());
      } catch(ConnectionException pe) {
        throw new MelmeTroException(pe);
      }
    }

    public void SetKeyStoreFile(string value) {
      try {
        client.SetKeyStore(new CertificateRecord(value));
      } catch(ConnectionException pe) {
        throw new MelmeTroException(pe);
      }
    }

    public void SetKeyStoreBlob(byte[] value) {
      try {
        client.SetKeyStore(new CertificateRecord(value != null ? (byte[])value.Clone() : null));
      } catch(ConnectionException pe) {
        throw new MelmeTroException(pe);
      }
    }

    public void SetKeyStoreFileSettings(int storeType, string store, string password, string subject) {
      try {
        client.SetKeyStore(new CertificateRecord(storeType, store, password, subject));
      } catch(ConnectionException pe) {
        throw new MelmeTroException(pe);
      }
    }

    public void SetKeyStoreBlobSettings(int storeType, string store, string password, byte[] encoded) {
      try {
        client.SetKeyStore(new CertificateRecord(storeType, store, password, encoded != null ? (byte[])encoded.Clone() : null));
      } catch(ConnectionException pe) {
        throw new MelmeTroException(pe);
      }
    }

    public void SetKeyStoreBlobWithFile(int storeType, byte[] store, string password, string subject) {
      try {
        client.SetKeyStore(new CertificateRecord(storeType, store != null ? (byte[])store.Clone() : null, password, subject));
      } catch(ConnectionException pe) {
        throw new MelmeTroException(pe);
      }
    }

    public void SetKeyStoreBlobPair(int storeType, byte[] store, string password, byte[] encoded) {
      try {
        client.SetKeyStore(new CertificateRecord(storeType, store != null ? (byte[])store.Clone() : null, password, encoded != null ? (byte[])encoded.Clone() : null));
      } catch(ConnectionException pe) {
        throw new MelmeTroException(pe);
      }
    }

    public string GetCertificateSubject() {
      string spcReturnValue = (string)(object)client.GetKeyStore().GetValidFromText();
      return spcReturnValue;
    }

    public byte[] GetCertificateData() {
      object spcReturnValue = client.GetKeyStore().GetExportData();
      return (byte[])spcReturnValue;
    }

    public void SetCertificateData(byte[] value) {
      try {
        client.GetKeyStore().LoadFromData(value != null ? (byte[])value.Clone() : null);
      } catch(ConnectionException pe) {
        throw new MelmeTroException(pe);
      }
    }

    public void SetCertificateDataRange(byte[] value, int offset, int length) {
      try {
        client.GetKeyStore().LoadFromData(EncodingHelper.SliceBytes(value, offset, length));
      } catch(ConnectionException pe) {
        throw new MelmeTroException(pe);
      }
    }

    public void SetCertificateText(string value) {
      try {
        client.GetKeyStore().LoadFromData(EncodingHelper.EncodeDefault(value));
      } catch(ConnectionException pe) {
        throw new MelmeTroException(pe);
      }
    }

    public string GetCertificateIssuer() {
      string spcReturnValue = (string)(object)client.GetKeyStore().GetValidToText();
      return spcReturnValue;
    }

    public string GetCertificateSerial() {
      string spcReturnValue = (string)(object)client.GetKeyStore().GetEnhancedKeyUsage();
      return spcReturnValue;
    }

    public void SetCertificateSerial(string value) {
      try {
        client.GetKeyStore().SetEnhancedKeyUsage(value);
      } catch(ConnectionException pe) {
        throw new MelmeTroException(pe);
      }
    }

    public string GetCertificateThumbprint() {
      string spcReturnValue = (string)(object)client.GetKeyStore().GetSshPublicKey();
      return spcReturnValue;
    }

    public string GetCertificateKeyName() {
      string spcReturnValue = (string)(object)client.GetKeyStore().GetSerialNumber();
      return spcReturnValue;
    }

    public string GetCertificateAlias() {
      string spcReturnValue = (string)(object)client.GetKeyStore().GetTextData();
      return spcReturnValue;
    }

    public bool IsCertificateValid() {
      bool spcReturnValue = client.GetKeyStore().HasPrivateKey();
      return spcReturnValue;
    }

    public string GetCertificateExpiry() {
      string spcReturnValue = (string)(object)client.GetKeyStore().GetKeyContainer();
      return spcReturnValue;
    }

    public string GetCertificateFriendlyName() {
      string spcReturnValue = (string)(object)client.GetKeyStore().GetCharData();
      return spcReturnValue;
    }

    public string GetCertificatePolicy() {
      string spcReturnValue = (string)(object)client.GetKeyStore().GetKeyAlgorithmName();
      return spcReturnValue;
    }

    public void SetCertificatePolicy(string value) {
      try {
        client.GetKeyStore().SetKeyAlgorithm(value);
      } catch(ConnectionException pe) {
        throw new MelmeTroException(pe);
      }
    }

    public int GetCertificateFormat() {
      int spcReturnValue = client.GetKeyStore().GetVersion();
      return spcReturnValue;
    }

    public string GetCertificateVersion() {
      string spcReturnValue = (string)(object)client.GetKeyStore().GetFriendlyName();
      return spcReturnValue;
    }

    public string GetCertificateSource() {
      string spcReturnValue = (string)(object)client.GetKeyStore().GetSubjectSummary();
      return spcReturnValue;
    }

    public byte[] GetCertificateBlob() {
      object spcReturnValue = client.GetKeyStore().GetStoreBytes();
      return (byte[])spcReturnValue;
    }

    public void SetCertificateBlob(byte[] value) {
      try {
        client.GetKeyStore().SetStoreData(value != null ? (byte[])value.Clone() : null);
      } catch(ConnectionException pe) {
        throw new MelmeTroException(pe);
      }
    }

    public void SetCertificateBlobRange(byte[] value, int offset, int length) {
      try {
        client.GetKeyStore().SetStoreData(EncodingHelper.SliceBytes(value, offset, length));
      } catch(ConnectionException pe) {
        throw new MelmeTroException(pe);
      }
    }

    public void SetCertificateBlobText(string value) {
      try {
        client.GetKeyStore().SetStoreData(EncodingHelper.EncodeDefault(value));
      } catch(ConnectionException pe) {
        throw new MelmeTroException(pe);
      }
    }

    public string GetCertificateOwner() {
      string spcReturnValue = (string)(object)client.GetKeyStore().GetDotNetLabelText();
      return spcReturnValue;
    }

    public void SetCertificateOwner(string value) {
      try {
        client.GetKeyStore().SetStorePath(value);
      } catch(ConnectionException pe) {
        throw new MelmeTroException(pe);
      }
    }

    public int GetKeyStoreType() {
      int spcReturnValue = client.GetKeyStore().GetStoreType();
      return spcReturnValue;
    }

    public string GetKeyStoreTypeName() {
      try {
        int _storeType = GetKeyStoreType();
        switch(_storeType) {
          case 0: return "USER";
          case 1: return "MACHINE";
          case 2: return "PFXFILE";
          case 3: return "PFXBLOB";
          case 4: return "JKSFILE";
          case 5: return "JKSBLOB";
          case 6: return "PEMKEY_FILE";
          case 7: return "PEMKEY_BLOB";
          case 8: return "PUBLIC_KEY_FILE";
          case 9: return "PUBLIC_KEY_BLOB";
          case 10: return "SSHPUBLIC_KEY_BLOB";
          case 11: return "P7BFILE";
          case 12: return "P7BBLOB";
          case 13: return "SSHPUBLIC_KEY_FILE";
          case 14: return "PPKFILE";
          case 15: return "PPKBLOB";
          case 16: return "XMLFILE";
          case 17: return "XMLBLOB";
          default:
            throw new ConnectionException("The Enum value '" + _storeType + "' is invalid.");
        }
      } catch(ConnectionException pe) {
        throw new MelmeTroException(pe);
      }
    }

    public void SetKeyStoreType(int value) {
      try {
        client.GetKeyStore().SetStoreType(value);
      } catch(ConnectionException pe) {
        throw new MelmeTroException(pe);
      }
    }

    public void SetKeyStoreTypeName(string value) {
      try {
        if(value == null) {
          throw new ConnectionException("The Enum string value can't be null.");
        }
        switch(value) {
          case "USER": SetKeyStoreType(0); break;
          case "MACHINE": SetKeyStoreType(1); break;
          case "PFXFILE": SetKeyStoreType(2); break;
          case "PFXBLOB": SetKeyStoreType(3); break;
          case "JKSFILE": SetKeyStoreType(4); break;
          case "JKSBLOB": SetKeyStoreType(5); break;
          case "PEMKEY_FILE": SetKeyStoreType(6); break;
          case "PEMKEY_BLOB": SetKeyStoreType(7); break;
          case "PUBLIC_KEY_FILE": SetKeyStoreType(8); break;
          case "PUBLIC_KEY_BLOB": SetKeyStoreType(9); break;
          case "SSHPUBLIC_KEY_BLOB": SetKeyStoreType(10); break;
          case "P7BFILE": SetKeyStoreType(11); break;
          case "P7BBLOB": SetKeyStoreType(12); break;
          case "SSHPUBLIC_KEY_FILE": SetKeyStoreType(13); break;
          case "PPKFILE": SetKeyStoreType(14); break;
          case "PPKBLOB": SetKeyStoreType(15); break;
          case "XMLFILE": SetKeyStoreType(16); break;
          case "XMLBLOB": SetKeyStoreType(17); break;
          default:
            throw new ConnectionException("The Enum string value '" + value + "' is invalid.");
        }
      } catch(ConnectionException pe) {
        throw new MelmeTroException(pe);
      }
    }

    public string GetKeyStorePath() {
      string spcReturnValue = (string)(object)client.GetKeyStore().GetSubjectName();
      return spcReturnValue;
    }

    public void SetKeyStorePath(string value) {
      try {
        client.GetKeyStore().LoadBySubject(value);
      } catch(ConnectionException pe) {
        throw new MelmeTroException(pe);
      }
    }

    public string GetKeyStorePassword() {
      string spcReturnValue = (string)(object)client.GetKeyStore().GetSubjectAltNameText();
      return spcReturnValue;
    }

    public string GetKeyStoreAlias() {
      string spcReturnValue = (string)(object)client.GetKeyStore().GetThumbprintText();
      return spcReturnValue;
    }

    public string GetKeyStoreProvider() {
      string spcReturnValue = (string)(object)client.GetKeyStore().GetIssuerText();
      return spcReturnValue;
    }

    public string GetKeyStoreLabel() {
      string spcReturnValue = (string)(object)client.GetKeyStore().GetKeyUsageText();
      return spcReturnValue;
    }

    public void SetKeyStoreLabel(string value) {
      try {
        client.GetKeyStore().SetKeyUsageText(value);
      } catch(ConnectionException pe) {
        throw new MelmeTroException(pe);
      }
    }

    public int GetKeyStoreFlags() {
      int spcReturnValue = client.GetKeyStore().GetKeyUsageFlags();
      return spcReturnValue;
    }

    public void SetKeyStoreFlags(int value) {
      try {
        client.GetKeyStore().SetKeyUsageFlags(value);
      } catch(ConnectionException pe) {
        throw new MelmeTroException(pe);
      }
    }

    public string GetKeyStoreScope() {
      string spcReturnValue = (string)(object)client.GetKeyStore().GetPrivateKeyName();
      return spcReturnValue;
    }

    public void ClearPrivateKeyStore() {
      try {
        client.SetPrivateKeyStore(new CertificateRecord());
      } catch(ConnectionException pe) {
        throw new MelmeTroException(pe);
      }
    }

    public void SetPrivateKeyStoreFile(string value) {
      try {
        client.SetPrivateKeyStore(new CertificateRecord(value));
      } catch(ConnectionException pe) {
        throw new MelmeTroException(pe);
      }
    }

    public void SetPrivateKeyStoreBlob(byte[] value) {
      try {
        client.SetPrivateKeyStore(new CertificateRecord(value != null ? (byte[])value.Clone() : null));
      } catch(ConnectionException pe) {
        throw new MelmeTroException(pe);
      }
    }

    public void SetPrivateKeyStoreFileSettings(int storeType, string store, string password, string subject) {
      try {
        client.SetPrivateKeyStore(new CertificateRecord(storeType, store, password, subject));
      } catch(ConnectionException pe) {
        throw new MelmeTroException(pe);
      }
    }

    public void SetPrivateKeyStoreBlobSettings(int storeType, string store, string password, byte[] encoded) {
      try {
        client.SetPrivateKeyStore(new CertificateRecord(storeType, store, password, encoded != null ? (byte[])encoded.Clone() : null));
      } catch(ConnectionException pe) {
        throw new MelmeTroException(pe);
      }
    }

    public void SetPrivateKeyStoreMixed(int storeType, byte[] store, string password, string subject) {
      try {
        client.SetPrivateKeyStore(new CertificateRecord(storeType, store != null ? (byte[])store.Clone() : null, password, subject));
      } catch(ConnectionException pe) {
        throw new MelmeTroException(pe);
      }
    }

    public void SetPrivateKeyStoreBlobPair(int storeType, byte[] store, string password, byte[] encoded) {
      try {
        client.SetPrivateKeyStore(new CertificateRecord(storeType, store != null ? (byte[])store.Clone() : null, password, encoded != null ? (byte[])encoded.Clone() : null));
      } catch(ConnectionException pe) {
        throw new MelmeTroException(pe);
      }
    }

    public string GetPrivateKeyName() {
      string spcReturnValue = (string)(object)client.GetPrivateKeyStore().GetValidFromText();
      return spcReturnValue;
    }

    public byte[] GetPrivateKeyData() {
      object spcReturnValue = client.GetPrivateKeyStore().GetExportData();
      return (byte[])spcReturnValue;
    }

    public void SetPrivateKeyData(byte[] value) {
      try {
        client.GetPrivateKeyStore().LoadFromData(value != null ? (byte[])value.Clone() : null);
      } catch(ConnectionException pe) {
        throw new MelmeTroException(pe);
      }
    }

    public void SetPrivateKeyDataRange(byte[] value, int offset, int length) {
      try {
        client.GetPrivateKeyStore().LoadFromData(EncodingHelper.SliceBytes(value, offset, length));
      } catch(ConnectionException pe) {
        throw new MelmeTroException(pe);
      }
    }

    public void SetPrivateKeyText(string value) {
      try {
        client.GetPrivateKeyStore().LoadFromData(EncodingHelper.EncodeDefault(value));
      } catch(ConnectionException pe) {
        throw new MelmeTroException(pe);
      }
    }

    public string GetPrivateKeyPassword() {
      string spcReturnValue = (string)(object)client.GetPrivateKeyStore().GetValidToText();
      return spcReturnValue;
    }

    public string GetPrivateKeyAlias() {
      string spcReturnValue = (string)(object)client.GetPrivateKeyStore().GetEnhancedKeyUsage();
      return spcReturnValue;
    }

    public void SetPrivateKeyAlias(string value) {
      try {
        client.GetPrivateKeyStore().SetEnhancedKeyUsage(value);
      } catch(ConnectionException pe) {
        throw new MelmeTroException(pe);
      }
    }

    public string GetPrivateKeyProvider() {
      string spcReturnValue = (string)(object)client.GetPrivateKeyStore().GetSshPublicKey();
      return spcReturnValue;
    }

    public string GetPrivateKeyLabel() {
      string spcReturnValue = (string)(object)client.GetPrivateKeyStore().GetSerialNumber();
      return spcReturnValue;
    }

    public string GetPrivateKeyUsage() {
      string spcReturnValue = (string)(object)client.GetPrivateKeyStore().GetTextData();
      return spcReturnValue;
    }

    public bool IsPrivateKeyExportable() {
      bool spcReturnValue = client.GetPrivateKeyStore().HasPrivateKey();
      return spcReturnValue;
    }

    public string GetPrivateKeyFormat() {
      string spcReturnValue = (string)(object)client.GetPrivateKeyStore().GetKeyContainer();
      return spcReturnValue;
    }

    public string GetPrivateKeyVersion() {
      string spcReturnValue = (string)(object)client.GetPrivateKeyStore().GetCharData();
      return spcReturnValue;
    }

    public string GetPrivateKeySource() {
      string spcReturnValue = (string)(object)client.GetPrivateKeyStore().GetKeyAlgorithmName();
      return spcReturnValue;
    }

    public void SetPrivateKeySource(string value) {
      try {
        client.GetPrivateKeyStore().SetKeyAlgorithm(value);
      } catch(ConnectionException pe) {
        throw new MelmeTroException(pe);
      }
    }

    public int GetPrivateKeyLength() {
      int spcReturnValue = client.GetPrivateKeyStore().GetVersion();
      return spcReturnValue;
    }

    public string GetPrivateKeyIssuer() {
      string spcReturnValue = (string)(object)client.GetPrivateKeyStore().GetFriendlyName();
      return spcReturnValue;
    }

    public string GetPrivateKeyOwner() {
      string spcReturnValue = (string)(object)client.GetPrivateKeyStore().GetSubjectSummary();
      return spcReturnValue;
    }

    public byte[] GetPrivateKeyBlob() {
      object spcReturnValue = client.GetPrivateKeyStore().GetStoreBytes();
      return (byte[])spcReturnValue;
    }

    public void SetPrivateKeyBlob(byte[] value) {
      try {
        client.GetPrivateKeyStore().SetStoreData(value != null ? (byte[])value.Clone() : null);
      } catch(ConnectionException pe) {
        throw new MelmeTroException(pe);
      }
    }

    public void SetPrivateKeyBlobRange(byte[] value, int offset, int length) {
      try {
        client.GetPrivateKeyStore().SetStoreData(EncodingHelper.SliceBytes(value, offset, length));
      } catch(ConnectionException pe) {
        throw new MelmeTroException(pe);
      }
    }

    public void SetPrivateKeyBlobText(string value) {
      try {
        client.GetPrivateKeyStore().SetStoreData(EncodingHelper.EncodeDefault(value));
      } catch(ConnectionException pe) {
        throw new MelmeTroException(pe);
      }
    }

    public string GetPrivateKeyPolicy() {
      string spcReturnValue = (string)(object)client.GetPrivateKeyStore().GetDotNetLabelText();
      return spcReturnValue;
    }

    public void SetPrivateKeyPolicy(string value) {
      try {
        client.GetPrivateKeyStore().SetStorePath(value);
      } catch(ConnectionException pe) {
        throw new MelmeTroException(pe);
      }
    }

    public int GetPrivateKeyStoreType() {
      int spcReturnValue = client.GetPrivateKeyStore().GetStoreType();
      return spcReturnValue;
    }

    public string GetPrivateKeyStoreTypeName() {
      try {
        int _storeType = GetPrivateKeyStoreType();
        switch(_storeType) {
          case 0: return "USER";
          case 1: return "MACHINE";
          case 2: return "PFXFILE";
          case 3: return "PFXBLOB";
          case 4: return "JKSFILE";
          case 5: return "JKSBLOB";
          case 6: return "PEMKEY_FILE";
          case 7: return "PEMKEY_BLOB";
          case 8: return "PUBLIC_KEY_FILE";
          case 9: return "PUBLIC_KEY_BLOB";
          case 10: return "SSHPUBLIC_KEY_BLOB";
          case 11: return "P7BFILE";
          case 12: return "P7BBLOB";
          case 13: return "SSHPUBLIC_KEY_FILE";
          case 14: return "PPKFILE";
          case 15: return "PPKBLOB";
          case 16: return "XMLFILE";
          case 17: return "XMLBLOB";
          default:
            throw new ConnectionException("The Enum value '" + _storeType + "' is invalid.");
        }
      } catch(ConnectionException pe) {
        throw new MelmeTroException(pe);
      }
    }

    public void SetPrivateKeyStoreType(int value) {
      try {
        client.GetPrivateKeyStore().SetStoreType(value);
      } catch(ConnectionException pe) {
        throw new MelmeTroException(pe);
      }
    }

    public void SetPrivateKeyStoreTypeName(string value) {
      try {
        if(value == null) {
          throw new ConnectionException("The Enum string value can't be null.");
        }
        switch(value) {
          case "USER": SetPrivateKeyStoreType(0); break;
          case "MACHINE": SetPrivateKeyStoreType(1); break;
          case "PFXFILE": SetPrivateKeyStoreType(2); break;
          case "PFXBLOB": SetPrivateKeyStoreType(3); break;
          case "JKSFILE": SetPrivateKeyStoreType(4); break;
          case "JKSBLOB": SetPrivateKeyStoreType(5); break;
          case "PEMKEY_FILE": SetPrivateKeyStoreType(6); break;
          case "PEMKEY_BLOB": SetPrivateKeyStoreType(7); break;
          case "PUBLIC_KEY_FILE": SetPrivateKeyStoreType(8); break;
          case "PUBLIC_KEY_BLOB": SetPrivateKeyStoreType(9); break;
          case "SSHPUBLIC_KEY_BLOB": SetPrivateKeyStoreType(10); break;
          case "P7BFILE": SetPrivateKeyStoreType(11); break;
          case "P7BBLOB": SetPrivateKeyStoreType(12); break;
          case "SSHPUBLIC_KEY_FILE": SetPrivateKeyStoreType(13); break;
          case "PPKFILE": SetPrivateKeyStoreType(14); break;
          case "PPKBLOB": SetPrivateKeyStoreType(15); break;
          case "XMLFILE": SetPrivateKeyStoreType(16); break;
          case "XMLBLOB": SetPrivateKeyStoreType(17); break;
          default:
            throw new ConnectionException("The Enum string value '" + value + "' is invalid.");
        }
      } catch(ConnectionException pe) {
        throw new MelmeTroException(pe);
      }
    }

    public string GetPrivateKeyStorePath() {
      string spcReturnValue = (string)(object)client.GetPrivateKeyStore().GetSubjectName();
      return spcReturnValue;
    }

    public void SetPrivateKeyStorePath(string value) {
      try {
        client.GetPrivateKeyStore().LoadBySubject(value);
      } catch(ConnectionException pe) {
        throw new MelmeTroException(pe);
      }
    }

    public string GetPrivateKeyStoreAlias() {
      string spcReturnValue = (string)(object)client.GetPrivateKeyStore().GetSubjectAltNameText();
      return spcReturnValue;
    }

    public string GetPrivateKeyStoreSecret() {
      string spcReturnValue = (string)(object)client.GetPrivateKeyStore().GetThumbprintText();
      return spcReturnValue;
    }

    public string GetPrivateKeyStoreProvider() {
      string spcReturnValue = (string)(object)client.GetPrivateKeyStore().GetIssuerText();
      return spcReturnValue;
    }

    public string GetPrivateKeyStoreLabel() {
      string spcReturnValue = (string)(object)client.GetPrivateKeyStore().GetKeyUsageText();
      return spcReturnValue;
    }

    public void SetPrivateKeyStoreLabel(string value) {
      try {
        client.GetPrivateKeyStore().SetKeyUsageText(value);
      } catch(ConnectionException pe) {
        throw new MelmeTroException(pe);
      }
    }

    public int GetPrivateKeyStoreFlags() {
      int spcReturnValue = client.GetPrivateKeyStore().GetKeyUsageFlags();
      return spcReturnValue;
    }

    public void SetPrivateKeyStoreFlags(int value) {
      try {
        client.GetPrivateKeyStore().SetKeyUsageFlags(value);
      } catch(ConnectionException pe) {
        throw new MelmeTroException(pe);
      }
    }

    public string GetPrivateKeyStoreScope() {
      string spcReturnValue = (string)(object)client.GetPrivateKeyStore().GetPrivateKeyName();
      return spcReturnValue;
    }

    public string GetSigningKeyName() {
      string spcReturnValue = (string)(object)client.GetSigningKeyStore().GetValidFromText();
      return spcReturnValue;
    }

    public byte[] GetSigningKeyData() {
      object spcReturnValue = client.GetSigningKeyStore().GetExportData();
      return (byte[])spcReturnValue;
    }

    public void SetSigningKeyData(byte[] value) {
      try {
        client.GetSigningKeyStore().LoadFromData(value != null ? (byte[])value.Clone() : null);
      } catch(ConnectionException pe) {
        throw new MelmeTroException(pe);
      }
    }

    public void SetSigningKeyDataRange(byte[] value, int offset, int length) {
      try {
        client.GetSigningKeyStore().LoadFromData(EncodingHelper.SliceBytes(value, offset, length));
      } catch(ConnectionException pe) {
        throw new MelmeTroException(pe);
      }
    }

    public void SetSigningKeyText(string value) {
      try {
        client.GetSigningKeyStore().LoadFromData(EncodingHelper.EncodeDefault(value));
      } catch(ConnectionException pe) {
        throw new MelmeTroException(pe);
      }
    }

    public string GetSigningKeyPassword() {
      string spcReturnValue = (string)(object)client.GetSigningKeyStore().GetValidToText();
      return spcReturnValue;
    }

    public string GetSigningKeyAlias() {
      string spcReturnValue = (string)(object)client.GetSigningKeyStore().GetEnhancedKeyUsage();
      return spcReturnValue;
    }

    public void SetSigningKeyAlias(string value) {
      try {
        client.GetSigningKeyStore().SetEnhancedKeyUsage(value);
      } catch(ConnectionException pe) {
        throw new MelmeTroException(pe);
      }
    }

    public string GetSigningKeyProvider() {
      string spcReturnValue = (string)(object)client.GetSigningKeyStore().GetSshPublicKey();
      return spcReturnValue;
    }

    public string GetSigningKeyLabel() {
      string spcReturnValue = (string)(object)client.GetSigningKeyStore().GetSerialNumber();
      return spcReturnValue;
    }

    public string GetSigningKeyFlags() {
      string spcReturnValue = (string)(object)client.GetSigningKeyStore().GetTextData();
      return spcReturnValue;
    }

    public bool IsSigningKeyExportable() {
      bool spcReturnValue = client.GetSigningKeyStore().HasPrivateKey();
      return spcReturnValue;
    }

    public string GetSigningKeyFormat() {
      string spcReturnValue = (string)(object)client.GetSigningKeyStore().GetKeyContainer();
      return spcReturnValue;
    }

    public string GetSigningKeyVersion() {
      string spcReturnValue = (string)(object)client.GetSigningKeyStore().GetCharData();
      return spcReturnValue;
    }

    public string GetSigningKeySource() {
      string spcReturnValue = (string)(object)client.GetSigningKeyStore().GetKeyAlgorithmName();
      return spcReturnValue;
    }

    public void SetSigningKeySource(string value) {
      try {
        client.GetSigningKeyStore().SetKeyAlgorithm(value);
      } catch(ConnectionException pe) {
        throw new MelmeTroException(pe);
      }
    }

    public int GetSigningKeyLength() {
      int spcReturnValue = client.GetSigningKeyStore().GetVersion();
      return spcReturnValue;
    }

    public string GetSigningKeyIssuer() {
      string spcReturnValue = (string)(object)client.GetSigningKeyStore().GetFriendlyName();
      return spcReturnValue;
    }

    public string GetSigningKeyOwner() {
      string spcReturnValue = (string)(object)client.GetSigningKeyStore().GetSubjectSummary();
      return spcReturnValue;
    }

    public byte[] GetSigningKeyBlob() {
      object spcReturnValue = client.GetSigningKeyStore().GetStoreBytes();
      return (byte[])spcReturnValue;
    }

    public void SetSigningKeyBlob(byte[] value) {
      try {
        client.GetSigningKeyStore().SetStoreData(value != null ? (byte[])value.Clone() : null);
      } catch(ConnectionException pe) {
        throw new MelmeTroException(pe);
      }
    }

    public void SetSigningKeyBlobRange(byte[] value, int offset, int length) {
      try {
        client.GetSigningKeyStore().SetStoreData(EncodingHelper.SliceBytes(value, offset, length));
      } catch(ConnectionException pe) {
        throw new MelmeTroException(pe);
      }
    }

    public void SetSigningKeyBlobText(string value) {
      try {
        client.GetSigningKeyStore().SetStoreData(EncodingHelper.EncodeDefault(value));
      } catch(ConnectionException pe) {
        throw new MelmeTroException(pe);
      }
    }

    public string GetSigningKeyPolicy() {
      string spcReturnValue = (string)(object)client.GetSigningKeyStore().GetDotNetLabelText();
      return spcReturnValue;
    }

    public void SetSigningKeyPolicy(string value) {
      try {
        client.GetSigningKeyStore().SetStorePath(value);
      } catch(ConnectionException pe) {
        throw new MelmeTroException(pe);
      }
    }

    public int GetSigningKeyStoreType() {
      int spcReturnValue = client.GetSigningKeyStore().GetStoreType();
      return spcReturnValue;
    }

    public string GetSigningKeyStoreTypeName() {
      try {
        int _storeType = GetSigningKeyStoreType();
        switch(_storeType) {
          case 0: return "USER";
          case 1: return "MACHINE";
          case 2: return "PFXFILE";
          case 3: return "PFXBLOB";
          case 4: return "JKSFILE";
          case 5: return "JKSBLOB";
          case 6: return "PEMKEY_FILE";
          case 7: return "PEMKEY_BLOB";
          case 8: return "PUBLIC_KEY_FILE";
          case 9: return "PUBLIC_KEY_BLOB";
          case 10: return "SSHPUBLIC_KEY_BLOB";
          case 11: return "P7BFILE";
          case 12: return "P7BBLOB";
          case 13: return "SSHPUBLIC_KEY_FILE";
          case 14: return "PPKFILE";
          case 15: return "PPKBLOB";
          case 16: return "XMLFILE";
          case 17: return "XMLBLOB";
          default:
            throw new ConnectionException("The Enum value '" + _storeType + "' is invalid.");
        }
      } catch(ConnectionException pe) {
        throw new MelmeTroException(pe);
      }
    }

    public void SetSigningKeyStoreType(int value) {
      try {
        client.GetSigningKeyStore().SetStoreType(value);
      } catch(ConnectionException pe) {
        throw new MelmeTroException(pe);
      }
    }

    public void SetSigningKeyStoreTypeName(string value) {
      try {
        if(value == null) {
          throw new ConnectionException("The Enum string value can't be null.");
        }
        switch(value) {
          case "USER": SetSigningKeyStoreType(0); break;
          case "MACHINE": SetSigningKeyStoreType(1); break;
          case "PFXFILE": SetSigningKeyStoreType(2); break;
          case "PFXBLOB": SetSigningKeyStoreType(3); break;
          case "JKSFILE": SetSigningKeyStoreType(4); break;
          case "JKSBLOB": SetSigningKeyStoreType(5); break;
          case "PEMKEY_FILE": SetSigningKeyStoreType(6); break;
          case "PEMKEY_BLOB": SetSigningKeyStoreType(7); break;
          case "PUBLIC_KEY_FILE": SetSigningKeyStoreType(8); break;
          case "PUBLIC_KEY_BLOB": SetSigningKeyStoreType(9); break;
          case "SSHPUBLIC_KEY_BLOB": SetSigningKeyStoreType(10); break;
          case "P7BFILE": SetSigningKeyStoreType(11); break;
          case "P7BBLOB": SetSigningKeyStoreType(12); break;
          case "SSHPUBLIC_KEY_FILE": SetSigningKeyStoreType(13); break;
          case "PPKFILE": SetSigningKeyStoreType(14); break;
          case "PPKBLOB": SetSigningKeyStoreType(15); break;
          case "XMLFILE": SetSigningKeyStoreType(16); break;
          case "XMLBLOB": SetSigningKeyStoreType(17); break;
          default:
            throw new ConnectionException("The Enum string value '" + value + "' is invalid.");
        }
      } catch(ConnectionException pe) {
        throw new MelmeTroException(pe);
      }
    }

    public string GetSigningKeyStorePath() {
      string spcReturnValue = (string)(object)client.GetSigningKeyStore().GetSubjectName();
      return spcReturnValue;
    }

    public void SetSigningKeyStorePath(string value) {
      try {
        client.GetSigningKeyStore().LoadBySubject(value);
      } catch(ConnectionException pe) {
        throw new MelmeTroException(pe);
      }
    }

    public string GetSigningKeyStoreAlias() {
      string spcReturnValue = (string)(object)client.GetSigningKeyStore().GetSubjectAltNameText();
      return spcReturnValue;
    }

    public string GetSigningKeyStoreSecret() {
      string spcReturnValue = (string)(object)client.GetSigningKeyStore().GetThumbprintText();
      return spcReturnValue;
    }

    public string GetSigningKeyStoreProvider() {
      string spcReturnValue = (string)(object)client.GetSigningKeyStore().GetIssuerText();
      return spcReturnValue;
    }

    public string GetSigningKeyStoreLabel() {
      string spcReturnValue = (string)(object)client.GetSigningKeyStore().GetKeyUsageText();
      return spcReturnValue;
    }

    public void SetSigningKeyStoreLabel(string value) {
      try {
        client.GetSigningKeyStore().SetKeyUsageText(value);
      } catch(ConnectionException pe) {
        throw new MelmeTroException(pe);
      }
    }

    public int GetSigningKeyStoreFlags() {
      int spcReturnValue = client.GetSigningKeyStore().GetKeyUsageFlags();
      return spcReturnValue;
    }

    public void SetSigningKeyStoreFlags(int value) {
      try {
        client.GetSigningKeyStore().SetKeyUsageFlags(value);
      } catch(ConnectionException pe) {
        throw new MelmeTroException(pe);
      }
    }

    public string GetSigningKeyStoreScope() {
      string spcReturnValue = (string)(object)client.GetSigningKeyStore().GetPrivateKeyName();
      return spcReturnValue;
    }

    public int GetSecurityMode() {
      int spcReturnValue = client.GetSecurityMode();
      return spcReturnValue;
    }

    public string GetSecurityModeName() {
      try {
        int _mode = GetSecurityMode();
        switch(_mode) {
          case 0:
            return "AUTOMATIC";
          case 1:
            return "IMPLICIT";
          case 2:
            return "EXPLICIT";
          case 3:
            return "NONE";
          default:
            throw new ConnectionException("The Enum value '" + _mode + "' is invalid.");
        }
      } catch(ConnectionException pe) {
        throw new MelmeTroException(pe);
      }
    }

    public void SetSecurityMode(int value) {
      try {
        client.GetRecipient(value);
      } catch(ConnectionException pe) {
        throw new MelmeTroException(pe);
      }
    }

    public void SetSecurityModeName(string value) {
      try {
        if(value == null) {
          throw new ConnectionException("The Enum string value can't be null.");
        }
        switch(value) {
          case "AUTOMATIC":
            SetSecurityMode(0);
            break;
          case "IMPLICIT":
            SetSecurityMode(1);
            break;
          case "EXPLICIT":
            SetSecurityMode(2);
            break;
          case "NONE":
            SetSecurityMode(3);
            break;
          default:
            throw new ConnectionException("The Enum string value '" + value + "' is invalid.");
        }
      } catch(ConnectionException pe) {
        throw new MelmeTroException(pe);
      }
    }

    public long GetSequenceNumber() {
      long spcReturnValue = client.GetSequenceNumber();
      return spcReturnValue;
    }

    public void SetSequenceNumber(long value) {
      try {
        client.SetSequenceNumber(value);
      } catch(ConnectionException pe) {
        throw new MelmeTroException(pe);
      }
    }

    public int GetRetryCount() {
      int spcReturnValue = client.GetRetryCount();
      return spcReturnValue;
    }

    public void SetTimeoutSeconds(int value) {
      try {
        client.SetTimeout(value);
      } catch(ConnectionException pe) {
        throw new MelmeTroException(pe);
      }
    }

    public bool IsPipelined() {
      bool spcReturnValue = client.IsPipelined();
      return spcReturnValue;
    }

    public void SetPipelined(bool value) {
      try {
        client.SetPipelined(value);
      } catch(ConnectionException pe) {
        throw new MelmeTroException(pe);
      }
    }

    public string GetServerGreeting() {
      string spcReturnValue = (string)(object)client.GetServerGreeting();
      return spcReturnValue;
    }

    public string GetCapabilities() {
      string spcReturnValue = (string)(object)client.GetCapabilities();
      return spcReturnValue;
    }

    public void SetFolderPath(string value) {
      try {
        client.SetFolderPath(value);
      } catch(ConnectionException pe) {
        throw new MelmeTroException(pe);
      }
    }

    public void SetMailbox(string value) {
      try {
        client.AddMessageFlags(value);
      } catch(ConnectionException pe) {
        throw new MelmeTroException(pe);
      }
    }

    public void Connect() {
      try {
        client.GetLocalFilePath();
      } catch(ConnectionException pe) {
        throw new MelmeTroException(pe);
      }
    }

    public void Disconnect() {
      try {
        client.Check();
      } catch(ConnectionException pe) {
        throw new MelmeTroException(pe);
      }
    }

    public void Reconnect() {
      try {
        client.GetSigningCertificate();
      } catch(ConnectionException pe) {
        throw new MelmeTroException(pe);
      }
    }

    public string GetResponseLine(string command) {
      object ret;
      try {
        ret = client.GetConfigValue(command);
      } catch(ConnectionException pe) {
        throw new MelmeTroException(pe);
      }
      return (string)ret;
    }

    public void Noop() {
      try {
        client.MarkComplete();
      } catch(ConnectionException pe) {
        throw new MelmeTroException(pe);
      }
    }

    public void Quit() {
      try {
        client.GetSyncObject();
      } catch(ConnectionException pe) {
        throw new MelmeTroException(pe);
      }
    }

    public void Select() {
      try {
        client.GetEncryptionType();
      } catch(ConnectionException pe) {
        throw new MelmeTroException(pe);
      }
    }

    public void Examine() {
      try {
        client.ListenLoop();
      } catch(ConnectionException pe) {
        throw new MelmeTroException(pe);
      }
    }

    public void Expunge() {
      try {
        client.GetTargetFilePath();
      } catch(ConnectionException pe) {
        throw new MelmeTroException(pe);
      }
    }

    public void Search(string criteria) {
      try {
        client.ParseIntValue2(criteria);
      } catch(ConnectionException pe) {
        throw new MelmeTroException(pe);
      }
    }

    public void Fetch() {
      try {
        client.GenerateKeyParameters();
      } catch(ConnectionException pe) {
        throw new MelmeTroException(pe);
      }
    }

    public void Idle() {
      try {
        client.Idle();
      } catch(ConnectionException pe) {
        throw new MelmeTroException(pe);
      }
    }

    public void Close() {
      try {
        client.HasValidHeader();
      } catch(ConnectionException pe) {
        throw new MelmeTroException(pe);
      }
    }

    public void Subscribe() {
      try {
        client.Expunge();
      } catch(ConnectionException pe) {
        throw new MelmeTroException(pe);
      }
    }

    public void Unsubscribe() {
      try {
        client.FetchMessageHeaders();
      } catch(ConnectionException pe) {
        throw new MelmeTroException(pe);
      }
    }

    public void Check() {
      try {
        client.FetchMessageInfo();
      } catch(ConnectionException pe) {
        throw new MelmeTroException(pe);
      }
    }

    public void Rename(string newName) {
      try {
        client.StringToString(newName);
      } catch(ConnectionException pe) {
        throw new MelmeTroException(pe);
      }
    }

    public void DeleteFolder(string folder) {
      try {
        client.DeleteFolder(folder);
      } catch(ConnectionException pe) {
        throw new MelmeTroException(pe);
      }
    }

    public void Append() {
      try {
        client.Append();
      } catch(ConnectionException pe) {
        throw new MelmeTroException(pe);
      }
    }

    public void StoreFlags() {
      try {
        client.ThrowPendingErrors();
      } catch(ConnectionException pe) {
        throw new MelmeTroException(pe);
      }
    }

    public void ListSubscribed() {
      try {
        client.Abort();
      } catch(ConnectionException pe) {
        throw new MelmeTroException(pe);
      }
    }

    public void GetStatus() {
      try {
        client.GetStatus();
      } catch(ConnectionException pe) {
        throw new MelmeTroException(pe);
      }
    }

    public void GetNamespace() {
      try {
        client.GetNamespace();
      } catch(ConnectionException pe) {
        throw new MelmeTroException(pe);
      }
    }

    public string GetFolderInfo(string folder) {
      object ret;
      try {
        ret = client.GetFolderInfo(folder);
      } catch(ConnectionException pe) {
        throw new MelmeTroException(pe);
      }
      return (string)ret;
    }

    public void GetCapability() {
      try {
        client.GetCapability();
      } catch(ConnectionException pe) {
        throw new MelmeTroException(pe);
      }
    }

    public void StartTls() {
      try {
        client.StartTls();
      } catch(ConnectionException pe) {
        throw new MelmeTroException(pe);
      }
    }

    public void Login(string value) {
      try {
        client.Login(value);
      } catch(ConnectionException pe) {
        throw new MelmeTroException(pe);
      }
    }

    public void Unselect() {
      try {
        client.Unselect();
      } catch(ConnectionException pe) {
        throw new MelmeTroException(pe);
      }
    }

    public void Authenticate(string value) {
      try {
        client.Authenticate(value);
      } catch(ConnectionException pe) {
        throw new MelmeTroException(pe);
      }
    }

    public void GetServerId() {
      try {
        client.GetServerId();
      } catch(ConnectionException pe) {
        throw new MelmeTroException(pe);
      }
    }

    public void SendCommand(string command, string argument) {
      try {
        client.DecodeString(command, argument);
      } catch(ConnectionException pe) {
        throw new MelmeTroException(pe);
      }
    }

    public void UploadStream(System.IO.Stream localStream) {
      try {
        client.UploadStream((StreamWrapper)localStream);
      } catch(ConnectionException pe) {
        throw new MelmeTroException(pe);
      }
    }

    public void EnableExtension() {
      try {
        client.EnableExtension();
      } catch(ConnectionException pe) {
        throw new MelmeTroException(pe);
      }
    }

    public void MoveMessage() {
      try {
        client.MoveMessage();
      } catch(ConnectionException pe) {
        throw new MelmeTroException(pe);
      }
    }

    public void GetRecentMessages() {
      try {
        client.GetRecentMessages();
      } catch(ConnectionException pe) {
        throw new MelmeTroException(pe);
      }
    }

    public virtual void OnMessageEvent(string arg0, int arg1, string arg2) {
      if(listener != null) {
        listener.OnMessage(arg0, arg1, arg2);
      }
    }

    public virtual void OnCountChanged(int arg0) {
      if(listener != null) {
        listener.OnProgress(arg0);
      }
    }

    public virtual void OnItemChanged(int arg0, string arg1) {
      if(listener != null) {
        listener.OnWarning(arg0, arg1);
      }
    }

    public virtual void OnTextChanged(string arg0, string arg1) {
      if(listener != null) {
        listener.OnColumnInfo(arg0, arg1);
      }
    }

    public virtual void OnMailboxEvent(string arg0, string arg1, string arg2) {
      if(listener != null) {
        listener.OnRowInserted(arg0, arg1, arg2);
      }
    }

    public virtual void OnDeliveryEvent(string arg0, string arg1, string arg2) {
      if(listener != null) {
        listener.OnRowUpdated(arg0, arg1, arg2);
      }
    }

    public virtual void OnFetchEvent(string arg0, string arg1, string arg2, string arg3, string arg4, long arg5) {
      if(listener != null) {
        listener.OnFileTransfer(arg0, arg1, arg2, arg3, arg4, arg5);
      }
    }

    public virtual void OnHeaderEvent(string arg0, long arg1, string arg2, string arg3, string arg4, string arg5, string arg6, string arg7, string arg8) {
      if(listener != null) {
        listener.OnTableChanged(arg0, arg1, arg2, arg3, arg4, arg5, arg6, arg7, arg8);
      }
    }

    public virtual void OnItemNamed(int arg0, string arg1) {
      if(listener != null) {
        listener.OnSessionState(arg0, arg1);
      }
    }

    public virtual void OnDataReceived(byte[] arg0, string arg1, string arg2, string arg3, bool[] arg4) {
      if(listener != null) {
        listener.OnBlockReceived(arg0, arg1, arg2, arg3, arg4);
      }
    }

    public virtual void OnWarning(string arg0) {
      if(listener != null) {
        listener.OnDisconnect(arg0);
      }
    }

    public virtual void OnIndexChanged(int arg0) {
      if(listener != null) {
        listener.OnRetryAttempt(arg0);
      }
    }

    public virtual void OnProgress(int arg0, long arg1, int arg2, string arg3) {
      if(listener != null) {
        listener.OnTransferStatus(arg0, arg1, arg2, arg3);
      }
    }

    internal sealed class HandlerSet {
      internal ByteBuffer OnRequest;
      internal TextBuffer2 OnResponse;
      internal ElementList OnError;
      internal ElementList OnProgress;
      internal ElementList OnComplete;
      internal IExtendedWriter OnState;

      internal HandlerSet() {
      }
    }

      void IClientSession.J(byte[] certificate, string subject, string issuer, string status, bool[] accept)
      {
          OnDataReceived(certificate, subject, issuer, status, accept);
      }

      void IClientSession.uN(string message)
      {
          OnWarning(message);
      }
  }
}
