using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using MelmeTro.PortOps;

namespace QuadeRix
{
internal class ConnectionSettings4 : IRemoteTransfer, ConnectionBase8, IRowWriter2, IClientSession, System.IDisposable
{
  public const int AuthUserPassword = 0;

  public const int AuthCramMd5 = 1;

  public const int AuthNtlm = 2;

  public const int AuthSaslPlain = 4;

  public const int AuthKerberos = 6;

  public const int AuthXOAuth2 = 7;

  public const int ProxyNone = 0;

  public const int ProxyTunnel = 1;

  public const int ProxySocks4 = 2;

  public const int ProxySocks5 = 3;

  public const int PriorityUnspecified = 0;

  public const int PriorityHigh = 1;

  public const int PriorityNormal = 2;

  public const int PriorityLow = 3;

  public const int UrgencyUnspecified = 0;

  public const int UrgencyNormal = 1;

  public const int UrgencyUrgent = 2;

  public const int UrgencyNonUrgent = 3;

  public const int SensitivityUnspecified = 0;

  public const int SensitivityPersonal = 1;

  public const int SensitivityPrivate = 2;

  public const int SensitivityCompanyConfidential = 3;

  public ConnectionSettings4() : this((IQueueMessageSink)null)
  {
  }

  private PgpClearSignProcessor processor = null;

  private IQueueMessageSink listener = null;

  public ConnectionSettings4(IQueueMessageSink sink)
  {
    listener = sink;
    try
    {
      processor = new PgpClearSignProcessor(this, this);
      processor.SetPhase(0);
      processor.SetBccAddress("");
      processor.SetCcAddress("");
      processor.SetPassphrase("zip");
      processor.SetReturnReceipt("");
      processor.SendCommand("AES128");
      processor.SetFrom("");
      processor.SetImportance(0);
      processor.SetHeaderTextChecked("");
      processor.SetBodyText("");
      processor.SetPriority(0);
      processor.SetDispositionTo("");
      processor.SetReplyTo("");
      processor.SetReturnPath("");
      processor.SetToAddress("");
      processor.SetSensitivity(0);
      processor.SetCulture("SHA1");
      ((ProxyClient)processor).GetRecipient(3);
      processor.SetSubject("");
      processor.SetTimeout(60);
    }
    catch (ConnectionException)
    {
    }
  }

  public void Dispose()
  {
    bool isEmpty = processor == null;
    if (isEmpty == false)
    {
      processor.Dispose();
      processor = null;
    }
  }

  public void SetListener(IQueueMessageSink sink)
  {
    listener = sink;
  }

  public bool IsEnabled()
  {
    bool result = processor.GetUseEhlo();
    return result;
  }

  public void SetEnabled(bool value)
  {
    try
    {
      processor.SetUseEhlo(value);
    }
    catch (ConnectionException ex)
    {
      object error = ex;
      throw new ResultCodeException(error as ConnectionException);
    }
  }

  public int GetAuthMethod()
  {
    int result = processor.GetAttachments();
    return result;
  }

  public string GetAuthMethodName()
  {
    string name;
    try
    {
      int method = this.GetAuthMethod();
      switch (method)
      {
        case 0:
          name = "USER_PASSWORD";
          break;
        case 1:
          name = "CRAMMD5";
          break;
        case 2:
          name = "NTLM";
          break;
        case 4:
          name = "SASLPLAIN";
          break;
        case 6:
          name = "KERBEROS";
          break;
        case 7:
          name = "XOAUTH2";
          break;
        default:
          throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>((object)"The Enum value '", (object)method, (object)"' is invalid.", 656, 752));
      }
    }
    catch (ConnectionException ex)
    {
      object error = ex;
      throw new ResultCodeException(error as ConnectionException);
    }
    return name;
  }

  public void SetAuthMethod(int value)
  {
    try
    {
      processor.SetPhase(value);
    }
    catch (ConnectionException ex)
    {
      object error = ex;
      throw new ResultCodeException(error as ConnectionException);
    }
  }

  public void SetAuthMethodName(string value)
  {
    try
    {
      if (value == null)
      {
        throw new ConnectionException("The Enum string value can't be null.");
      }
      string key = (string)(object)EnumParser.TrimText<string>(value, 254, 247);
      if (key != null)
      {
        if (LookupTables.LookupTable189 == null)
        {
          Dictionary<string, int> table = new Dictionary<string, int>(6)
          {
            {"USER_PASSWORD", 0},
            {"CRAMMD5", 1},
            {"NTLM", 2},
            {"SASLPLAIN", 3},
            {"KERBEROS", 4},
            {"XOAUTH2", 5}
          };
          LookupTables.LookupTable189 = table;
        }
        int index;
        if (LookupTables.LookupTable189.TryGetValue(key, out index))
        {
          switch (index)
          {
            case 0:
              this.SetAuthMethod(0);
              return;
            case 1:
              this.SetAuthMethod(1);
              return;
            case 2:
              this.SetAuthMethod(2);
              return;
            case 3:
              this.SetAuthMethod(4);
              return;
            case 4:
              this.SetAuthMethod(6);
              return;
            case 5:
              this.SetAuthMethod(7);
              return;
          }
        }
      }
      throw new ConnectionException("The Enum string value '" + value + "' is invalid.");
    }
    catch (ConnectionException ex)
    {
      object error = ex;
      throw new ResultCodeException((ConnectionException)error);
    }
  }

  public string GetCompression()
  {
    System.ICloneable value = processor.GetBccAddress();
    return (string)(object)value;
  }

  public void SetServerAddress(string value)
  {
    try
    {
      processor.SetBccAddress(value);
    }
    catch (ConnectionException ex)
    {
      object error = ex;
      throw new ResultCodeException(error as ConnectionException);
    }
  }

  public string GetHostName()
  {
    System.IComparable value = processor.GetCcAddress();
    return (string)(object)value;
  }

  public void SetUserName(string value)
  {
    try
    {
      processor.SetCcAddress(value);
    }
    catch (ConnectionException ex)
    {
      object error = ex;
      throw new ResultCodeException(error as ConnectionException);
    }
  }

  public void SetPassword(string value)
  {
    try
    {
      processor.SetHostName(value);
    }
    catch (ConnectionException ex)
    {
      object error = ex;
      throw new ResultCodeException(error as ConnectionException);
    }
  }

  public string GetPassword()
  {
    System.IComparable<string> value = processor.ListenLoop();
    return (object)value as string;
  }

  public void SetCompressionMethod(string value)
  {
    try
    {
      processor.SetPassphrase(value);
    }
    catch (ConnectionException ex)
    {
      object error = ex;
      throw new ResultCodeException(error as ConnectionException);
    }
  }

  public bool GetUseSsl()
  {
    bool result = processor.IsSessionConnected();
    return result;
  }

  public void SetUseSsl(bool value)
  {
    try
    {
      processor.ToggleConnection(value);
    }
    catch (ConnectionException ex)
    {
      object error = ex;
      throw new ResultCodeException(error as ConnectionException);
    }
  }

  public string GetCertificateFile()
  {
    System.Collections.IEnumerable value = processor.GetReturnReceipt();
    return (string)(object)value;
  }

  public void SetCertificateFile(string value)
  {
    try
    {
      processor.SetReturnReceipt(value);
    }
    catch (ConnectionException ex)
    {
      object error = ex;
      throw new ResultCodeException(error as ConnectionException);
    }
  }

  public string GetServerName()
  {
    System.ICloneable value = processor.GetResponseText();
    return (object)value as string;
  }

  public void SetEncryptionAlgorithm(string value)
  {
    try
    {
      processor.SendCommand(value);
    }
    catch (ConnectionException ex)
    {
      object error = ex;
      throw new ResultCodeException(error as ConnectionException);
    }
  }

  public void ClearOptions()
  {
    try
    {
      processor.ChangeFirewall(new FirewallSettings());
    }
    catch (ConnectionException ex)
    {
      object error = ex;
      throw new ResultCodeException(error as ConnectionException);
    }
  }

  public bool IsKeepAlive()
  {
    bool result = processor.GetFirewallConfig().GetFrameworkLabel();
    return result;
  }

  public void SetKeepAlive(bool value)
  {
    try
    {
      processor.GetFirewallConfig().SetAutoDetect(value);
    }
    catch (ConnectionException ex)
    {
      object error = ex;
      throw new ResultCodeException(error as ConnectionException);
    }
  }

  public int GetRetryCount()
  {
    int result = processor.GetFirewallConfig().GetFirewallType();
    return result;
  }

  public string GetProxyTypeName()
  {
    string name;
    try
    {
      int type = this.GetRetryCount();
      switch (type)
      {
        case 0:
          name = "NONE";
          break;
        case 1:
          name = "TUNNEL";
          break;
        case 2:
          name = "SOCKS4";
          break;
        case 3:
          name = "SOCKS5";
          break;
        default:
          throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>((object)"The Enum value '", (object)type, (object)"' is invalid.", 31, 127));
      }
    }
    catch (ConnectionException ex)
    {
      object error = ex;
      throw new ResultCodeException(error as ConnectionException);
    }
    return name;
  }

  public void SetProxyType(int value)
  {
    try
    {
      processor.GetFirewallConfig().SetFirewallType(value);
    }
    catch (ConnectionException ex)
    {
      object error = ex;
      throw new ResultCodeException(error as ConnectionException);
    }
  }

  public void SetProxyTypeName(string value)
  {
    try
    {
      if (value == null)
      {
        throw new ConnectionException("The Enum string value can't be null.");
      }
      string key = (string)(object)EnumParser.TrimText<string>(value, 680, 673);
      if (key != null)
      {
        if (SendFileOpBase.AreEqual<string, string>(key, "NONE", '˖', '˫'))
        {
          this.SetProxyType(0);
          return;
        }
        if (SendFileOpBase.AreEqual<string, string>(key, "TUNNEL", 'ŵ', 'ň'))
        {
          this.SetProxyType(1);
          return;
        }
        if (SendFileOpBase.AreEqual<string, string>(key, "SOCKS4", 'ɴ', 'ɉ'))
        {
          this.SetProxyType(2);
          return;
        }
        if (SendFileOpBase.AreEqual<string, string>(key, "SOCKS5", 'Ć', 'Ļ'))
        {
          this.SetProxyType(3);
          return;
        }
      }
      throw new ConnectionException("The Enum string value '" + value + "' is invalid.");
    }
    catch (ConnectionException ex)
    {
      object error = ex;
      throw new ResultCodeException(error as ConnectionException);
    }
  }

  public string GetProxyHost()
  {
    System.Collections.Generic.IEnumerable<char> value = processor.GetFirewallConfig().GetHost();
    return (string)(object)value;
  }

  public void SetProxyHost(string value)
  {
    try
    {
      processor.GetFirewallConfig().SetHost(value);
    }
    catch (ConnectionException ex)
    {
      object error = ex;
      throw new ResultCodeException(error as ConnectionException);
    }
  }

  public string GetProxyUser()
  {
    System.IComparable value = processor.GetFirewallConfig().GetPassword();
    return (string)(object)value;
  }

  public void SetProxyUser(string value)
  {
    try
    {
      processor.GetFirewallConfig().SetPassword(value);
    }
    catch (ConnectionException ex)
    {
      object error = ex;
      throw new ResultCodeException(error as ConnectionException);
    }
  }

  public int GetProxyPort()
  {
    int result = processor.GetFirewallConfig().GetPort();
    return result;
  }

  public void SetProxyPort(int value)
  {
    try
    {
      processor.GetFirewallConfig().SetPort(value);
    }
    catch (ConnectionException ex)
    {
      object error = ex;
      throw new ResultCodeException(error as ConnectionException);
    }
  }

  public string GetProxyPassword()
  {
    System.ICloneable value = processor.GetFirewallConfig().GetUser();
    return (object)value as string;
  }

  public void SetProxyPassword(string value)
  {
    try
    {
      processor.GetFirewallConfig().SetUser(value);
    }
    catch (ConnectionException ex)
    {
      object error = ex;
      throw new ResultCodeException(error as ConnectionException);
    }
  }

  public string GetProxyDomain()
  {
    System.IComparable value = processor.GetFrom();
    return (string)(object)value;
  }

  public void SetProxyDomain(string value)
  {
    try
    {
      processor.SetFrom(value);
    }
    catch (ConnectionException ex)
    {
      object error = ex;
      throw new ResultCodeException(error as ConnectionException);
    }
  }

  public bool IsCacheEnabled()
  {
    bool result = processor.IsIdle();
    return result;
  }

  public int GetPriority()
  {
    int result = processor.GetImportance();
    return result;
  }

  public string GetPriorityName()
  {
    string name;
    try
    {
      int priority = this.GetPriority();
      switch (priority)
      {
        case 0:
          name = "UNSPECIFIED";
          break;
        case 1:
          name = "HIGH";
          break;
        case 2:
          name = "NORMAL";
          break;
        case 3:
          name = "LOW";
          break;
        default:
          throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>((object)"The Enum value '", (object)priority, (object)"' is invalid.", 941, 973));
      }
    }
    catch (ConnectionException ex)
    {
      object error = ex;
      throw new ResultCodeException((ConnectionException)error);
    }
    return name;
  }

  public void SetPriority(int value)
  {
    try
    {
      processor.SetImportance(value);
    }
    catch (ConnectionException ex)
    {
      object error = ex;
      throw new ResultCodeException(error as ConnectionException);
    }
  }

  public void SetPriorityName(string value)
  {
    try
    {
      if (value == null)
      {
        throw new ConnectionException("The Enum string value can't be null.");
      }
      string key = (string)(object)EnumParser.TrimText<string>(value, 232, 225);
      if (key != null)
      {
        if (SendFileOpBase.AreEqual<string, string>(key, "UNSPECIFIED", 'K', 'v'))
        {
          this.SetPriority(0);
          return;
        }
        if (SendFileOpBase.AreEqual<string, string>(key, "HIGH", '·', 'κ'))
        {
          this.SetPriority(1);
          return;
        }
        if (SendFileOpBase.AreEqual<string, string>(key, "NORMAL", 'Ω', 'Δ'))
        {
          this.SetPriority(2);
          return;
        }
        if (SendFileOpBase.AreEqual<string, string>(key, "LOW", 'Ě', 'ħ'))
        {
          this.SetPriority(3);
          return;
        }
      }
      throw new ConnectionException("The Enum string value '" + value + "' is invalid.");
    }
    catch (ConnectionException ex)
    {
      object error = ex;
      throw new ResultCodeException(error as ConnectionException);
    }
  }

  public void RemoveAttachment(int index)
  {
    BusException.RemoveItemAt<ArrayList>(processor.GetDefaultHost(), index, '˱', 'ʷ');
  }

  public void ClearAttachments()
  {
    ListClearer.ClearList<ArrayList>(processor.GetDefaultHost(), 'Ǐ', 'Ɯ');
  }

  public void AddAttachmentFile(string fileName)
  {
    SessionHandler.AddToList<ArrayList, object>(processor.GetDefaultHost(), new PgpKey(fileName), 754, 663);
  }

  public void AddAttachmentBytes(byte[] data)
  {
    processor.GetDefaultHost().Add(new PgpKey(data != null ? (byte[])SinkBase.CloneObject<Array>(data, 991, 'ϒ') : null));
  }

  public void AddAttachmentNamed(string fileName, string name)
  {
    SessionHandler.AddToList<ArrayList, object>(processor.GetDefaultHost(), new PgpKey(fileName, name), 670, 763);
  }

  public void AddAttachmentWithHeaders(string first, string second, string third, string fourth)
  {
    SessionHandler.AddToList<ArrayList, object>(processor.GetDefaultHost(), new PgpKey(first, second, third, fourth), 405, 496);
  }

  public void AddAttachmentBytesNamed(byte[] data, string name)
  {
    processor.GetDefaultHost().Add(new PgpKey(data != null ? (byte[])SinkBase.CloneObject<Array>(data, 819, '̾') : null, name));
  }

  public int GetAttachmentCount()
  {
    int result = Pop3Connection.CountItems<ArrayList>(processor.GetDefaultHost(), 473, 'ƕ');
    return result;
  }

  public string GetAttachmentName(int index)
  {
    object value = ((PgpKey)ListItemGetter.x<ArrayList>(processor.GetDefaultHost(), index, 'S', 98)).ExportPublicText();
    return value as string;
  }

  public byte[] GetAttachmentBytes(int index)
  {
    System.Array value = ((PgpKey)ListItemGetter.x<ArrayList>(processor.GetDefaultHost(), index, 'Ɲ', 428)).GetSignatureBytes();
    return (byte[])(object)value;
  }

  public string GetAttachmentText(int index)
  {
    System.Collections.Generic.IEnumerable<char> value;
    try
    {
      value = CodecHelper.GetString(((PgpKey)ListItemGetter.x<ArrayList>(processor.GetDefaultHost(), index, 'ƭ', 412)).GetSignatureBytes(), processor.GetSigningCertificate());
    }
    catch (ConnectionException ex)
    {
      object error = ex;
      throw new ResultCodeException((ConnectionException)error);
    }
    return (string)(object)value;
  }

  public void SetAttachmentBytes(int index, byte[] data)
  {
    try
    {
      ((PgpKey)ListItemGetter.x<ArrayList>(processor.GetDefaultHost(), index, '5', 4)).ImportAllBytes(data != null ? (byte[])SinkBase.CloneObject<Array>(data, 344, 'ŕ') : null);
    }
    catch (ConnectionException ex)
    {
      object error = ex;
      throw new ResultCodeException(error as ConnectionException);
    }
  }

  public void SetAttachmentRange(int index, byte[] data, int offset, int length)
  {
    try
    {
      ((PgpKey)ListItemGetter.x<ArrayList>(processor.GetDefaultHost(), index, '͆', 887)).ImportAllBytes(EncodingHelper.SliceBytes(data, offset, length));
    }
    catch (ConnectionException ex)
    {
      object error = ex;
      throw new ResultCodeException(error as ConnectionException);
    }
  }

  public void SetAttachmentText(int index, string text)
  {
    try
    {
      ((PgpKey)ListItemGetter.x<ArrayList>(processor.GetDefaultHost(), index, 'ƹ', 392)).ImportAllBytes(EncodingHelper.EncodeDefault(text));
    }
    catch (ConnectionException ex)
    {
      object error = ex;
      throw new ResultCodeException(error as ConnectionException);
    }
  }

  public string GetAttachmentFileName(int index)
  {
    System.ICloneable value = ((PgpKey)ListItemGetter.x<ArrayList>(processor.GetDefaultHost(), index, 'ˏ', 766)).GetSecretKeyText();
    return (string)(object)value;
  }

  public string GetAttachmentContentType(int index)
  {
    System.IEquatable<string> value = ((PgpKey)ListItemGetter.x<ArrayList>(processor.GetDefaultHost(), index, '˺', 715)).GetKeyIdText();
    return (string)(object)value;
  }

  public string GetAttachmentContentId(int index)
  {
    System.IConvertible value = ((PgpKey)ListItemGetter.x<ArrayList>(processor.GetDefaultHost(), index, 'ŭ', 348)).GetHashText();
    return (object)value as string;
  }

  public string GetAttachmentDescription(int index)
  {
    System.IConvertible value = ((PgpKey)ListItemGetter.x<ArrayList>(processor.GetDefaultHost(), index, 'Ǳ', 448)).GetOwnerText();
    return (string)(object)value;
  }

  public string GetAttachmentEncoding(int index)
  {
    System.Collections.Generic.IEnumerable<char> value = ((PgpKey)ListItemGetter.x<ArrayList>(processor.GetDefaultHost(), index, 'Î', 255)).GetKeyIdentity();
    return (object)value as string;
  }

  public void SetAttachmentDescription(int index, string text)
  {
    try
    {
      ((PgpKey)ListItemGetter.x<ArrayList>(processor.GetDefaultHost(), index, '/', 30)).SetKeyIdentity(text);
    }
    catch (ConnectionException ex)
    {
      object error = ex;
      throw new ResultCodeException(error as ConnectionException);
    }
  }

  public string GetAttachmentMimeType(int index)
  {
    System.IComparable value = ((PgpKey)ListItemGetter.x<ArrayList>(processor.GetDefaultHost(), index, 'Č', 317)).GetUserIdListing();
    return (object)value as string;
  }

  public string GetAttachmentCharset(int index)
  {
    object value = ((PgpKey)ListItemGetter.x<ArrayList>(processor.GetDefaultHost(), index, '̧', 790)).GetName();
    return (string)value;
  }

  public int GetAttachmentSize(int index)
  {
    int result = ((PgpKey)ListItemGetter.x<ArrayList>(processor.GetDefaultHost(), index, 'Ɂ', 624)).GetFrameworkLabel();
    return result;
  }

  public bool IsAttachmentInline(int index)
  {
    bool result = ((PgpKey)ListItemGetter.x<ArrayList>(processor.GetDefaultHost(), index, 'ǂ', 499)).HasValidSignature();
    return result;
  }

  public string GetAttachmentLocation(int index)
  {
    System.ICloneable value = ((PgpKey)ListItemGetter.x<ArrayList>(processor.GetDefaultHost(), index, 'İ', 257)).GetSignatureListing();
    return (object)value as string;
  }

  public bool IsAttachmentHidden(int index)
  {
    bool result = ((PgpKey)ListItemGetter.x<ArrayList>(processor.GetDefaultHost(), index, 'Ϻ', 971)).HasSecretKey();
    return result;
  }

  public string GetAttachmentTitle(int index)
  {
    System.IComparable value = ((PgpKey)ListItemGetter.x<ArrayList>(processor.GetDefaultHost(), index, '˽', 716)).GetTrustText();
    return (string)(object)value;
  }

  public int GetAttachmentIndex(int index)
  {
    int result = ((PgpKey)ListItemGetter.x<ArrayList>(processor.GetDefaultHost(), index, 'Ά', 951)).GetTrustLevel();
    return result;
  }

  public string GetAttachmentLanguage(int index)
  {
    System.IConvertible value = ((PgpKey)ListItemGetter.x<ArrayList>(processor.GetDefaultHost(), index, '>', 15)).GetFingerprintHex();
    return (object)value as string;
  }

  public void SetAttachmentLabel(int index, string text)
  {
    try
    {
      ((PgpKey)ListItemGetter.x<ArrayList>(processor.GetDefaultHost(), index, 'p', 65)).ImportUserId(text);
    }
    catch (ConnectionException ex)
    {
      object error = ex;
      throw new ResultCodeException(error as ConnectionException);
    }
  }

  public string GetMessageBodyText()
  {
    System.IConvertible value = ((TransferConnection)processor).GetResponseText();
    return (string)(object)value;
  }

  public string GetMessageFormat()
  {
    System.Collections.IEnumerable value = processor.GetLocalHost();
    return (string)(object)value;
  }

  public void SetMessageSubject(string value)
  {
    try
    {
      processor.SetLocalHost(value);
    }
    catch (ConnectionException ex)
    {
      object error = ex;
      throw new ResultCodeException(error as ConnectionException);
    }
  }

  public int GetMessageId()
  {
    int result = processor.GetConnectionState();
    return result;
  }

  public void SetRecipientType(int value)
  {
    try
    {
      processor.SetTimeout5(value);
    }
    catch (ConnectionException ex)
    {
      object error = ex;
      throw new ResultCodeException(error as ConnectionException);
    }
  }

  public string GetRecipientAddress()
  {
    System.IEquatable<string> value = processor.GetHostName();
    return (object)value as string;
  }

  public void SetReplyTo(string value)
  {
    try
    {
      processor.SetHeaderTextChecked(value);
    }
    catch (ConnectionException ex)
    {
      object error = ex;
      throw new ResultCodeException(error as ConnectionException);
    }
  }

  public byte[] GetRecipientData()
  {
    object value = processor.GetBodyBytes();
    return (byte[])value;
  }

  public void SetRecipientData(byte[] data)
  {
    try
    {
      processor.SetBodyBytes(data);
    }
    catch (ConnectionException ex)
    {
      object error = ex;
      throw new ResultCodeException(error as ConnectionException);
    }
  }

  public void SetRecipientDataRange(byte[] data, int offset, int length)
  {
    try
    {
      processor.SetBodyBytes(EncodingHelper.SliceBytes(data, offset, length));
    }
    catch (ConnectionException ex)
    {
      object error = ex;
      throw new ResultCodeException(error as ConnectionException);
    }
  }

  public void SetRecipientText(string text)
  {
    try
    {
      processor.SetBodyBytes(EncodingHelper.EncodeDefault(text));
    }
    catch (ConnectionException ex)
    {
      object error = ex;
      throw new ResultCodeException(error as ConnectionException);
    }
  }

  public string GetRecipientName()
  {
    System.IEquatable<string> value = processor.GetDate();
    return (string)(object)value;
  }

  public void SetRecipientName(string value)
  {
    try
    {
      processor.SetDate(value);
    }
    catch (ConnectionException ex)
    {
      object error = ex;
      throw new ResultCodeException(error as ConnectionException);
    }
  }

  public int GetHeaderCount()
  {
    int result = Pop3Connection.CountItems<ArrayList>(processor.GetRecipients(), 97, '-');
    return result;
  }

  public string GetHeaderName(int index)
  {
    System.IEquatable<string> value = ((TextAccumulator2)ListItemGetter.x<ArrayList>(processor.GetRecipients(), index, 'ζ', 903)).GetFrameworkLabel();
    return (object)value as string;
  }

  public void SetHeaderName(int index, string text)
  {
    try
    {
      ((TextAccumulator2)ListItemGetter.x<ArrayList>(processor.GetRecipients(), index, 'ʅ', 692)).SetText(text);
    }
    catch (ConnectionException ex)
    {
      object error = ex;
      throw new ResultCodeException(error as ConnectionException);
    }
  }

  public string GetHeaderValue(int index)
  {
    System.IEquatable<string> value = ((TextAccumulator2)ListItemGetter.x<ArrayList>(processor.GetRecipients(), index, '̷', 774)).GetBuffer();
    return (string)(object)value;
  }

  public void SetHeaderValue(int index, string text)
  {
    try
    {
      ((TextAccumulator2)ListItemGetter.x<ArrayList>(processor.GetRecipients(), index, 'W', 102)).SetBuffer(text);
    }
    catch (ConnectionException ex)
    {
      object error = ex;
      throw new ResultCodeException(error as ConnectionException);
    }
  }

  public string GetHeaderRaw()
  {
    System.Collections.Generic.IEnumerable<char> value = processor.GetHeaders();
    return (object)value as string;
  }

  public string GetHeaderCharset()
  {
    System.IComparable value = processor.GetMessageId();
    return (object)value as string;
  }

  public void SetHeaderRaw(string value)
  {
    try
    {
      processor.SetMessageId(value);
    }
    catch (ConnectionException ex)
    {
      object error = ex;
      throw new ResultCodeException(error as ConnectionException);
    }
  }

  public void RemoveLabel(int index)
  {
    BusException.RemoveItemAt<ArrayList>(processor.GetRecipientList(), index, 'ţ', 'ĥ');
  }

  public void ClearLabels()
  {
    ListClearer.ClearList<ArrayList>(processor.GetRecipientList(), 'Ã', '\u0090');
  }

  public void AddLabel()
  {
    SessionHandler.AddToList<ArrayList, object>(processor.GetRecipientList(), new DisplayText(), 76, 41);
  }

  public void AddLabelNamed(string name)
  {
    SessionHandler.AddToList<ArrayList, object>(processor.GetRecipientList(), new DisplayText(name), 452, 417);
  }

  public void AddLabelWithValue(string name, int count)
  {
    SessionHandler.AddToList<ArrayList, object>(processor.GetRecipientList(), new DisplayText(name, count), 861, 824);
  }

  public int GetLabelCount()
  {
    int result = Pop3Connection.CountItems<ArrayList>(processor.GetRecipientList(), 798, '͒');
    return result;
  }

  public string GetLabelName(int index)
  {
    System.Collections.Generic.IEnumerable<char> value = ((DisplayText)ListItemGetter.x<ArrayList>(processor.GetRecipientList(), index, 'Ǝ', 447)).GetFragment();
    return (string)(object)value;
  }

  public void SetLabelName(int index, string text)
  {
    try
    {
      ((DisplayText)ListItemGetter.x<ArrayList>(processor.GetRecipientList(), index, 'ʂ', 691)).SetFragment(text);
    }
    catch (ConnectionException ex)
    {
      object error = ex;
      throw new ResultCodeException(error as ConnectionException);
    }
  }

  public string GetLabelValue(int index)
  {
    System.IComparable value = ((DisplayText)ListItemGetter.x<ArrayList>(processor.GetRecipientList(), index, 'ó', 194)).GetValue();
    return (object)value as string;
  }

  public void SetLabelValue(int index, string text)
  {
    try
    {
      ((DisplayText)ListItemGetter.x<ArrayList>(processor.GetRecipientList(), index, 'ʶ', 647)).SetValue(text);
    }
    catch (ConnectionException ex)
    {
      object error = ex;
      throw new ResultCodeException(error as ConnectionException);
    }
  }

  public string GetLabelType(int index)
  {
    object value = ((DisplayText)ListItemGetter.x<ArrayList>(processor.GetRecipientList(), index, 'ϯ', 990)).GetSeparator();
    return value as string;
  }

  public void SetLabelType(int index, string text)
  {
    try
    {
      ((DisplayText)ListItemGetter.x<ArrayList>(processor.GetRecipientList(), index, '̂', 819)).SetSeparator(text);
    }
    catch (ConnectionException ex)
    {
      object error = ex;
      throw new ResultCodeException(error as ConnectionException);
    }
  }

  public int GetLabelIndex(int index)
  {
    int result = ((DisplayText)ListItemGetter.x<ArrayList>(processor.GetRecipientList(), index, '\u0381', 944)).GetCount();
    return result;
  }

  public void SetLabelIndex(int index, int count)
  {
    try
    {
      ((DisplayText)ListItemGetter.x<ArrayList>(processor.GetRecipientList(), index, 'Þ', 239)).SetCount(count);
    }
    catch (ConnectionException ex)
    {
      object error = ex;
      throw new ResultCodeException(error as ConnectionException);
    }
  }

  public string GetBodyText()
  {
    object value = processor.GetBodyText();
    return (string)value;
  }

  public void SetBodyText(string value)
  {
    try
    {
      processor.SetBodyText(value);
    }
    catch (ConnectionException ex)
    {
      object error = ex;
      throw new ResultCodeException(error as ConnectionException);
    }
  }

  public string GetBodyHtml()
  {
    object value = processor.GetMessageText();
    return value as string;
  }

  public void SetBodyHtml(string value)
  {
    try
    {
      processor.SetOtherHeaders(value);
    }
    catch (ConnectionException ex)
    {
      object error = ex;
      throw new ResultCodeException(error as ConnectionException);
    }
  }

  public string GetBodyAlternative()
  {
    System.Collections.Generic.IEnumerable<char> value = processor.GetPassword();
    return (object)value as string;
  }

  public void SetBodyAlternative(string value)
  {
    try
    {
      processor.SetPassword(value);
    }
    catch (ConnectionException ex)
    {
      object error = ex;
      throw new ResultCodeException(error as ConnectionException);
    }
  }

  public int GetImportance()
  {
    int result = processor.GetPriority();
    return result;
  }

  public string GetImportanceName()
  {
    string name;
    try
    {
      int importance = this.GetImportance();
      switch (importance)
      {
        case 0:
          name = "UNSPECIFIED";
          break;
        case 1:
          name = "NORMAL";
          break;
        case 2:
          name = "URGENT";
          break;
        case 3:
          name = "NON_URGENT";
          break;
        default:
          throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>((object)"The Enum value '", (object)importance, (object)"' is invalid.", 487, 391));
      }
    }
    catch (ConnectionException ex)
    {
      object error = ex;
      throw new ResultCodeException(error as ConnectionException);
    }
    return name;
  }

  public void SetImportance(int value)
  {
    try
    {
      processor.SetPriority(value);
    }
    catch (ConnectionException ex)
    {
      object error = ex;
      throw new ResultCodeException(error as ConnectionException);
    }
  }

  public void SetImportanceName(string value)
  {
    try
    {
      if (value == null)
      {
        throw new ConnectionException("The Enum string value can't be null.");
      }
      string key = (string)(object)EnumParser.TrimText<string>(value, 768, 777);
      if (key != null)
      {
        if (SendFileOpBase.AreEqual<string, string>(key, "UNSPECIFIED", 'ǵ', 'ǈ'))
        {
          SetImportance(0);
          return;
        }
        if (SendFileOpBase.AreEqual<string, string>(key, "NORMAL", '˸', '˅'))
        {
          SetImportance(1);
          return;
        }
        if (SendFileOpBase.AreEqual<string, string>(key, "URGENT", 'Å', 'ø'))
        {
          SetImportance(2);
          return;
        }
        if (SendFileOpBase.AreEqual<string, string>(key, "NON_URGENT", 'Ɩ', 'ƫ'))
        {
          SetImportance(3);
          return;
        }
      }
      throw new ConnectionException("The Enum string value '" + value + "' is invalid.");
    }
    catch (ConnectionException ex)
    {
      object error = ex;
      throw new ResultCodeException(error as ConnectionException);
    }
  }

  public string GetReturnPath()
  {
    System.IComparable value = processor.GetDispositionTo();
    return (string)(object)value;
  }

  public void SetReturnPath(string value)
  {
    try
    {
      processor.SetDispositionTo(value);
    }
    catch (ConnectionException ex)
    {
      object error = ex;
      throw new ResultCodeException(error as ConnectionException);
    }
  }

  public void RemoveInline(int index)
  {
    BusException.RemoveItemAt<ArrayList>(processor.CloseStreams(), index, 'Ȳ', 'ɴ');
  }

  public void ClearInlines()
  {
    ListClearer.ClearList<ArrayList>(processor.CloseStreams(), 'â', '±');
  }

  public void AddInlineFile(string fileName)
  {
    SessionHandler.AddToList<ArrayList, object>(processor.CloseStreams(), new PgpKey(fileName), 541, 632);
  }

  public void AddInlineBytes(byte[] data)
  {
    processor.CloseStreams().Add(new PgpKey(data != null ? (byte[])SinkBase.CloneObject<Array>(data, 366, 'ţ') : null));
  }

  public void AddInlineNamed(string fileName, string name)
  {
    SessionHandler.AddToList<ArrayList, object>(processor.CloseStreams(), new PgpKey(fileName, name), 411, 510);
  }

  public void AddInlineWithHeaders(string first, string second, string third, string fourth)
  {
    SessionHandler.AddToList<ArrayList, object>(processor.CloseStreams(), new PgpKey(first, second, third, fourth), 53, 80);
  }

  public void AddInlineBytesNamed(byte[] data, string name)
  {
    processor.CloseStreams().Add(new PgpKey(data != null ? (byte[])SinkBase.CloneObject<Array>(data, 595, 'ɞ') : null, name));
  }

  public int GetInlineCount()
  {
    int result = Pop3Connection.CountItems<ArrayList>(processor.CloseStreams(), 21, 'Y');
    return result;
  }

  public string GetInlineName(int index)
  {
    object value = ((PgpKey)ListItemGetter.x<ArrayList>(processor.CloseStreams(), index, 'Ĭ', 285)).ExportPublicText();
    return value as string;
  }

  public byte[] GetInlineBytes(int index)
  {
    System.Array value = ((PgpKey)ListItemGetter.x<ArrayList>(processor.CloseStreams(), index, 'Ō', 381)).GetSignatureBytes();
    return (byte[])(object)value;
  }

  public string GetInlineText(int index)
  {
    System.IConvertible value;
    try
    {
      value = CodecHelper.GetString(((PgpKey)ListItemGetter.x<ArrayList>(processor.CloseStreams(), index, '~', 79)).GetSignatureBytes(), processor.GetSigningCertificate());
    }
    catch (ConnectionException ex)
    {
      object error = ex;
      throw new ResultCodeException(error as ConnectionException);
    }
    return (string)(object)value;
  }

  public void SetInlineBytes(int index, byte[] data)
  {
    try
    {
      ((PgpKey)ListItemGetter.x<ArrayList>(processor.CloseStreams(), index, '˓', 738)).ImportAllBytes(data != null ? (byte[])SinkBase.CloneObject<Array>(data, 15, '\u0002') : null);
    }
    catch (ConnectionException ex)
    {
      object error = ex;
      throw new ResultCodeException((ConnectionException)error);
    }
  }

  public void SetInlineRange(int index, byte[] data, int offset, int length)
  {
    try
    {
      ((PgpKey)ListItemGetter.x<ArrayList>(processor.CloseStreams(), index, 'Ţ', 339)).ImportAllBytes(EncodingHelper.SliceBytes(data, offset, length));
    }
    catch (ConnectionException ex)
    {
      object error = ex;
      throw new ResultCodeException(error as ConnectionException);
    }
  }

  public void SetInlineText(int index, string text)
  {
    try
    {
      ((PgpKey)ListItemGetter.x<ArrayList>(processor.CloseStreams(), index, 'Ʃ', 408)).ImportAllBytes(EncodingHelper.EncodeDefault(text));
    }
    catch (ConnectionException ex)
    {
      object error = ex;
      throw new ResultCodeException(error as ConnectionException);
    }
  }

  public string GetInlineFileName(int index)
  {
    System.Collections.Generic.IEnumerable<char> value = ((PgpKey)ListItemGetter.x<ArrayList>(processor.CloseStreams(), index, 'ɪ', 603)).GetSecretKeyText();
    return (object)value as string;
  }

  public string GetInlineContentType(int index)
  {
    System.ICloneable value = ((PgpKey)ListItemGetter.x<ArrayList>(processor.CloseStreams(), index, 'Ġ', 273)).GetKeyIdText();
    return (object)value as string;
  }

  public string GetInlineContentId(int index)
  {
    System.IComparable value = ((PgpKey)ListItemGetter.x<ArrayList>(processor.CloseStreams(), index, '-', 28)).GetHashText();
    return (string)(object)value;
  }

  public string GetInlineDescription(int index)
  {
    object value = ((PgpKey)ListItemGetter.x<ArrayList>(processor.CloseStreams(), index, 'ű', 320)).GetOwnerText();
    return value as string;
  }

  public string GetInlineEncoding(int index)
  {
    System.IConvertible value = ((PgpKey)ListItemGetter.x<ArrayList>(processor.CloseStreams(), index, 'Đ', 289)).GetKeyIdentity();
    return (string)(object)value;
  }

  public void SetInlineDescription(int index, string text)
  {
    try
    {
      ((PgpKey)ListItemGetter.x<ArrayList>(processor.CloseStreams(), index, 'ͽ', 844)).SetKeyIdentity(text);
    }
    catch (ConnectionException ex)
    {
      object error = ex;
      throw new ResultCodeException(error as ConnectionException);
    }
  }

  public string GetInlineMimeType(int index)
  {
    object value = ((PgpKey)ListItemGetter.x<ArrayList>(processor.CloseStreams(), index, '¤', 149)).GetUserIdListing();
    return value as string;
  }

  public string GetInlineCharset(int index)
  {
    System.Collections.Generic.IEnumerable<char> value = ((PgpKey)ListItemGetter.x<ArrayList>(processor.CloseStreams(), index, 'ō', 380)).GetName();
    return (string)(object)value;
  }

  public int GetInlineSize(int index)
  {
    int result = ((PgpKey)ListItemGetter.x<ArrayList>(processor.CloseStreams(), index, '̋', 826)).GetFrameworkLabel();
    return result;
  }

  public bool IsInlineHidden(int index)
  {
    bool result = ((PgpKey)ListItemGetter.x<ArrayList>(processor.CloseStreams(), index, 'ŀ', 369)).HasValidSignature();
    return result;
  }

  public string GetInlineLocation(int index)
  {
    object value = ((PgpKey)ListItemGetter.x<ArrayList>(processor.CloseStreams(), index, '÷', 198)).GetSignatureListing();
    return value as string;
  }

  public bool IsInlineVisible(int index)
  {
    bool result = ((PgpKey)ListItemGetter.x<ArrayList>(processor.CloseStreams(), index, 'ͻ', 842)).HasSecretKey();
    return result;
  }

  public string GetInlineTitle(int index)
  {
    object value = ((PgpKey)ListItemGetter.x<ArrayList>(processor.CloseStreams(), index, 'ʧ', 662)).GetTrustText();
    return value as string;
  }

  public int GetInlineIndex(int index)
  {
    int result = ((PgpKey)ListItemGetter.x<ArrayList>(processor.CloseStreams(), index, 'ɗ', 614)).GetTrustLevel();
    return result;
  }

  public string GetInlineLanguage(int index)
  {
    System.ICloneable value = ((PgpKey)ListItemGetter.x<ArrayList>(processor.CloseStreams(), index, 'ŧ', 342)).GetFingerprintHex();
    return (object)value as string;
  }

  public void SetInlineLanguage(int index, string text)
  {
    try
    {
      ((PgpKey)ListItemGetter.x<ArrayList>(processor.CloseStreams(), index, 'ʘ', 681)).ImportUserId(text);
    }
    catch (ConnectionException ex)
    {
      object error = ex;
      throw new ResultCodeException(error as ConnectionException);
    }
  }

  public string GetSubject()
  {
    System.IEquatable<string> value = processor.GetReplyTo();
    return (string)(object)value;
  }

  public void SetSubject(string value)
  {
    try
    {
      processor.SetReplyTo(value);
    }
    catch (ConnectionException ex)
    {
      object error = ex;
      throw new ResultCodeException(error as ConnectionException);
    }
  }

  public string GetSentDate()
  {
    object value = processor.GetReturnPath();
    return value as string;
  }

  public void SetSender(string value)
  {
    try
    {
      processor.SetReturnPath(value);
    }
    catch (ConnectionException ex)
    {
      object error = ex;
      throw new ResultCodeException(error as ConnectionException);
    }
  }

  public string GetCcList()
  {
    System.Collections.IEnumerable value = processor.GetToAddress();
    return (string)(object)value;
  }

  public void SetCcList(string value)
  {
    try
    {
      processor.SetToAddress(value);
    }
    catch (ConnectionException ex)
    {
      object error = ex;
      throw new ResultCodeException(error as ConnectionException);
    }
  }

  public int GetSensitivity()
  {
    int result = processor.GetSensitivity();
    return result;
  }

  public string GetSensitivityName()
  {
    string name;
    try
    {
      int sensitivity = this.GetSensitivity();
      switch (sensitivity)
      {
        case 0:
          name = "UNSPECIFIED";
          break;
        case 1:
          name = "PERSONAL";
          break;
        case 2:
          name = "PRIVATE";
          break;
        case 3:
          name = "COMPANY_CONFIDENTIAL";
          break;
        default:
          throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>((object)"The Enum value '", (object)sensitivity, (object)"' is invalid.", 240, 144));
      }
    }
    catch (ConnectionException ex)
    {
      object error = ex;
      throw new ResultCodeException(error as ConnectionException);
    }
    return name;
  }

  public void SetSensitivity(int value)
  {
    try
    {
      processor.SetSensitivity(value);
    }
    catch (ConnectionException ex)
    {
      object error = ex;
      throw new ResultCodeException(error as ConnectionException);
    }
  }

  public void SetSensitivityName(string value)
  {
    try
    {
      if (value == null)
      {
        throw new ConnectionException("The Enum string value can't be null.");
      }
      string key = (string)(object)EnumParser.TrimText<string>(value, 389, 396);
      if (key != null)
      {
        if (SendFileOpBase.AreEqual<string, string>(key, "UNSPECIFIED", 'Ʊ', 'ƌ'))
        {
          SetSensitivity(0);
          return;
        }
        if (SendFileOpBase.AreEqual<string, string>(key, "PERSONAL", 'ǟ', 'Ǣ'))
        {
          SetSensitivity(1);
          return;
        }
        if (SendFileOpBase.AreEqual<string, string>(key, "PRIVATE", 'I', 't'))
        {
          SetSensitivity(2);
          return;
        }
        if (SendFileOpBase.AreEqual<string, string>(key, "COMPANY_CONFIDENTIAL", 'Ɏ', 'ɳ'))
        {
          SetSensitivity(3);
          return;
        }
      }
      throw new ConnectionException("The Enum string value '" + value + "' is invalid.");
    }
    catch (ConnectionException ex)
    {
      object error = ex;
      throw new ResultCodeException(error as ConnectionException);
    }
  }

  public string GetLogFile()
  {
    System.IComparable value = processor.GetState();
    return (string)(object)value;
  }

  public void SetLogFile(string value)
  {
    try
    {
      processor.SetCulture(value);
    }
    catch (ConnectionException ex)
    {
      object error = ex;
      throw new ResultCodeException(error as ConnectionException);
    }
  }

  public void AddEmptyRecipient()
  {
    try
    {
      processor.SetTrustedServerCertificate(new CertificateRecord());
    }
    catch (ConnectionException ex)
    {
      object error = ex;
      throw new ResultCodeException(error as ConnectionException);
    }
  }

  public void AddRecipient(string subject)
  {
    try
    {
      processor.SetTrustedServerCertificate(new CertificateRecord(subject));
    }
    catch (ConnectionException ex)
    {
      object error = ex;
      throw new ResultCodeException(error as ConnectionException);
    }
  }

  public void AddRecipientFromBytes(byte[] data)
  {
    try
    {
      processor.SetTrustedServerCertificate(new CertificateRecord(data != null ? (byte[])SinkBase.CloneObject<Array>(data, 733, 'ː') : null));
    }
    catch (ConnectionException ex)
    {
      object error = ex;
      throw new ResultCodeException(error as ConnectionException);
    }
  }

  public void AddRecipientWithDetails(int storeType, string store, string password, string subject)
  {
    try
    {
      processor.SetTrustedServerCertificate(new CertificateRecord(storeType, store, password, subject));
    }
    catch (ConnectionException ex)
    {
      object error = ex;
      throw new ResultCodeException(error as ConnectionException);
    }
  }

  public void AddRecipientWithBytes(int storeType, string store, string password, byte[] data)
  {
    try
    {
      processor.SetTrustedServerCertificate(new CertificateRecord(storeType, store, password, data != null ? (byte[])SinkBase.CloneObject<Array>(data, 41, '$') : null));
    }
    catch (ConnectionException ex)
    {
      object error = ex;
      throw new ResultCodeException(error as ConnectionException);
    }
  }

  public void AddRecipientBytesFirst(int storeType, byte[] store, string password, string subject)
  {
    try
    {
      processor.SetTrustedServerCertificate(new CertificateRecord(storeType, store != null ? (byte[])SinkBase.CloneObject<Array>(store, 807, '̪') : null, password, subject));
    }
    catch (ConnectionException ex)
    {
      object error = ex;
      throw new ResultCodeException(error as ConnectionException);
    }
  }

  public void AddRecipientBytes(int storeType, byte[] store, string password, byte[] data)
  {
    try
    {
      processor.SetTrustedServerCertificate(new CertificateRecord(storeType, store != null ? (byte[])SinkBase.CloneObject<Array>(store, 203, 'Æ') : null, password, data != null ? (byte[])SinkBase.CloneObject<Array>(data, 376, 'ŵ') : null));
    }
    catch (ConnectionException ex)
    {
      object error = ex;
      throw new ResultCodeException((ConnectionException)error);
    }
  }

  public string GetSignerName()
  {
    System.IConvertible value = processor.GetTrustedServerCertificate().GetValidFromText();
    return (string)(object)value;
  }

  public byte[] GetSignerData()
  {
    object value = processor.GetTrustedServerCertificate().GetExportData();
    return (byte[])value;
  }

  public void SetSignerData(byte[] data)
  {
    try
    {
      processor.GetTrustedServerCertificate().LoadFromData(data != null ? (byte[])SinkBase.CloneObject<Array>(data, 342, 'ś') : null);
    }
    catch (ConnectionException ex)
    {
      object error = ex;
      throw new ResultCodeException(error as ConnectionException);
    }
  }

  public void SetSignerDataRange(byte[] data, int offset, int length)
  {
    try
    {
      processor.GetTrustedServerCertificate().LoadFromData(EncodingHelper.SliceBytes(data, offset, length));
    }
    catch (ConnectionException ex)
    {
      object error = ex;
      throw new ResultCodeException(error as ConnectionException);
    }
  }

  public void SetSignerText(string text)
  {
    try
    {
      processor.GetTrustedServerCertificate().LoadFromData(EncodingHelper.EncodeDefault(text));
    }
    catch (ConnectionException ex)
    {
      object error = ex;
      throw new ResultCodeException(error as ConnectionException);
    }
  }

  public string GetSignerEmail()
  {
    System.IConvertible value = processor.GetTrustedServerCertificate().GetValidToText();
    return (object)value as string;
  }

  public string GetSignerPhone()
  {
    System.IConvertible value = processor.GetTrustedServerCertificate().GetEnhancedKeyUsage();
    return (object)value as string;
  }

  public void SetSignerEmail(string value)
  {
    try
    {
      processor.GetTrustedServerCertificate().SetEnhancedKeyUsage(value);
    }
    catch (ConnectionException ex)
    {
      object error = ex;
      throw new ResultCodeException(error as ConnectionException);
    }
  }

  public string GetSignerAddress()
  {
    System.Collections.IEnumerable value = processor.GetTrustedServerCertificate().GetSshPublicKey();
    return (object)value as string;
  }

  public string GetSignerCompany()
  {
    System.IComparable<string> value = processor.GetTrustedServerCertificate().GetSerialNumber();
    return (string)(object)value;
  }

  public string GetSignerTitle()
  {
    System.Collections.Generic.IEnumerable<char> value = processor.GetTrustedServerCertificate().GetTextData();
    return (object)value as string;
  }

  public bool IsSignerValid()
  {
    bool result = processor.GetTrustedServerCertificate().HasPrivateKey();
    return result;
  }

  public string GetSignerCertificate()
  {
    System.ICloneable value = processor.GetTrustedServerCertificate().GetKeyContainer();
    return (object)value as string;
  }

  public string GetSignerKey()
  {
    object value = processor.GetTrustedServerCertificate().GetCharData();
    return value as string;
  }

  public string GetSignerPassword()
  {
    object value = processor.GetTrustedServerCertificate().GetKeyAlgorithmName();
    return (string)value;
  }

  public void SetSignerPassword(string value)
  {
    try
    {
      processor.GetTrustedServerCertificate().SetKeyAlgorithm(value);
    }
    catch (ConnectionException ex)
    {
      object error = ex;
      throw new ResultCodeException(error as ConnectionException);
    }
  }

  public int GetSignerKeyType()
  {
    int result = processor.GetTrustedServerCertificate().GetVersion();
    return result;
  }

  public string GetSignerKeyId()
  {
    object value = processor.GetTrustedServerCertificate().GetFriendlyName();
    return (string)value;
  }

  public string GetSignerDigest()
  {
    object value = processor.GetTrustedServerCertificate().GetSubjectSummary();
    return value as string;
  }

  public byte[] GetSignerBytes()
  {
    object value = processor.GetTrustedServerCertificate().GetStoreBytes();
    return (byte[])value;
  }

  public void SetSignerBytes(byte[] data)
  {
    try
    {
      processor.GetTrustedServerCertificate().SetStoreData(data != null ? (byte[])SinkBase.CloneObject<Array>(data, 935, 'Ϊ') : null);
    }
    catch (ConnectionException ex)
    {
      object error = ex;
      throw new ResultCodeException(error as ConnectionException);
    }
  }

  public void SetSignerBytesRange(byte[] data, int offset, int length)
  {
    try
    {
      processor.GetTrustedServerCertificate().SetStoreData(EncodingHelper.SliceBytes(data, offset, length));
    }
    catch (ConnectionException ex)
    {
      object error = ex;
      throw new ResultCodeException(error as ConnectionException);
    }
  }

  public void SetSignerKeyText(string text)
  {
    try
    {
      processor.GetTrustedServerCertificate().SetStoreData(EncodingHelper.EncodeDefault(text));
    }
    catch (ConnectionException ex)
    {
      object error = ex;
      throw new ResultCodeException(error as ConnectionException);
    }
  }

  public string GetSignerSerial()
  {
    System.IConvertible value = processor.GetTrustedServerCertificate().GetDotNetLabelText();
    return (object)value as string;
  }

  public void SetSignerSerial(string value)
  {
    try
    {
      processor.GetTrustedServerCertificate().SetStorePath(value);
    }
    catch (ConnectionException ex)
    {
      object error = ex;
      throw new ResultCodeException(error as ConnectionException);
    }
  }

  public int GetSignerStoreType()
  {
    int result = processor.GetTrustedServerCertificate().GetStoreType();
    return result;
  }

  public string GetSignerStoreTypeName()
  {
    string name;
    try
    {
      int storeType = this.GetSignerStoreType();
      switch (storeType)
      {
        case 0:
          name = "USER";
          break;
        case 1:
          name = "MACHINE";
          break;
        case 2:
          name = "PFXFILE";
          break;
        case 3:
          name = "PFXBLOB";
          break;
        case 4:
          name = "JKSFILE";
          break;
        case 5:
          name = "JKSBLOB";
          break;
        case 6:
          name = "PEMKEY_FILE";
          break;
        case 7:
          name = "PEMKEY_BLOB";
          break;
        case 8:
          name = "PUBLIC_KEY_FILE";
          break;
        case 9:
          name = "PUBLIC_KEY_BLOB";
          break;
        case 10:
          name = "SSHPUBLIC_KEY_BLOB";
          break;
        case 11:
          name = "P7BFILE";
          break;
        case 12:
          name = "P7BBLOB";
          break;
        case 13:
          name = "SSHPUBLIC_KEY_FILE";
          break;
        case 14:
          name = "PPKFILE";
          break;
        case 15:
          name = "PPKBLOB";
          break;
        case 16:
          name = "XMLFILE";
          break;
        case 17:
          name = "XMLBLOB";
          break;
        default:
          throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>((object)"The Enum value '", (object)storeType, (object)"' is invalid.", 567, 599));
      }
    }
    catch (ConnectionException ex)
    {
      object error = ex;
      throw new ResultCodeException((ConnectionException)error);
    }
    return name;
  }

  public void SetSignerStoreType(int value)
  {
    try
    {
      processor.GetTrustedServerCertificate().SetStoreType(value);
    }
    catch (ConnectionException ex)
    {
      object error = ex;
      throw new ResultCodeException(error as ConnectionException);
    }
  }

  public void SetSignerStoreTypeName(string value)
  {
    try
    {
      if (value == null)
      {
        throw new ConnectionException("The Enum string value can't be null.");
      }
      string key = (string)(object)EnumParser.TrimText<string>(value, 277, 284);
      if (key != null)
      {
        if (LookupTables.LookupTable190 == null)
        {
          Dictionary<string, int> table = new Dictionary<string, int>(18)
          {
            {"USER", 0},
            {"MACHINE", 1},
            {"PFXFILE", 2},
            {"PFXBLOB", 3},
            {"JKSFILE", 4},
            {"JKSBLOB", 5},
            {"PEMKEY_FILE", 6},
            {"PEMKEY_BLOB", 7},
            {"PUBLIC_KEY_FILE", 8},
            {"PUBLIC_KEY_BLOB", 9},
            {"SSHPUBLIC_KEY_BLOB", 10},
            {"P7BFILE", 11},
            {"P7BBLOB", 12},
            {"SSHPUBLIC_KEY_FILE", 13},
            {"PPKFILE", 14},
            {"PPKBLOB", 15},
            {"XMLFILE", 16},
            {"XMLBLOB", 17}
          };
          LookupTables.LookupTable190 = table;
        }
        int index;
        if (LookupTables.LookupTable190.TryGetValue(key, out index))
        {
          switch (index)
          {
            case 0:
              this.SetSignerStoreType(0);
              return;
            case 1:
              this.SetSignerStoreType(1);
              return;
            case 2:
              this.SetSignerStoreType(2);
              return;
            case 3:
              this.SetSignerStoreType(3);
              return;
            case 4:
              this.SetSignerStoreType(4);
              return;
            case 5:
              this.SetSignerStoreType(5);
              return;
            case 6:
              this.SetSignerStoreType(6);
              return;
            case 7:
              this.SetSignerStoreType(7);
              return;
            case 8:
              this.SetSignerStoreType(8);
              return;
            case 9:
              this.SetSignerStoreType(9);
              return;
            case 10:
              this.SetSignerStoreType(10);
              return;
            case 11:
              this.SetSignerStoreType(11);
              return;
            case 12:
              this.SetSignerStoreType(12);
              return;
            case 13:
              this.SetSignerStoreType(13);
              return;
            case 14:
              this.SetSignerStoreType(14);
              return;
            case 15:
              this.SetSignerStoreType(15);
              return;
            case 16:
              this.SetSignerStoreType(16);
              return;
            case 17:
              this.SetSignerStoreType(17);
              return;
          }
        }
      }
      throw new ConnectionException("The Enum string value '" + value + "' is invalid.");
    }
    catch (ConnectionException ex)
    {
      object error = ex;
      throw new ResultCodeException(error as ConnectionException);
    }
  }

  public string GetSignerAlias()
  {
    System.IConvertible value = processor.GetTrustedServerCertificate().GetSubjectName();
    return (string)(object)value;
  }

  public void SetSignerAlias(string value)
  {
    try
    {
      processor.GetTrustedServerCertificate().LoadBySubject(value);
    }
    catch (ConnectionException ex)
    {
      object error = ex;
      throw new ResultCodeException(error as ConnectionException);
    }
  }

  public string GetSignerHash()
  {
    System.IComparable value = processor.GetTrustedServerCertificate().GetSubjectAltNameText();
    return (string)(object)value;
  }

  public string GetSignerFormat()
  {
    System.ICloneable value = processor.GetTrustedServerCertificate().GetThumbprintText();
    return (object)value as string;
  }

  public string GetSignerAlgorithm()
  {
    System.IEquatable<string> value = processor.GetTrustedServerCertificate().GetIssuerText();
    return (object)value as string;
  }

  public string GetSignerIssuer()
  {
    System.IConvertible value = processor.GetTrustedServerCertificate().GetKeyUsageText();
    return (string)(object)value;
  }

  public void SetSignerIssuer(string value)
  {
    try
    {
      processor.GetTrustedServerCertificate().SetKeyUsageText(value);
    }
    catch (ConnectionException ex)
    {
      object error = ex;
      throw new ResultCodeException(error as ConnectionException);
    }
  }

  public int GetSignerKeyLength()
  {
    int result = processor.GetTrustedServerCertificate().GetKeyUsageFlags();
    return result;
  }

  public void SetSignerKeyLength(int value)
  {
    try
    {
      processor.GetTrustedServerCertificate().SetKeyUsageFlags(value);
    }
    catch (ConnectionException ex)
    {
      object error = ex;
      throw new ResultCodeException(error as ConnectionException);
    }
  }

  public string GetSignerSubject()
  {
    System.Collections.IEnumerable value = processor.GetTrustedServerCertificate().GetPrivateKeyName();
    return (string)(object)value;
  }

  public void AddEmptyClientCertificate()
  {
    try
    {
      processor.SetSslClientCertificate(new CertificateRecord());
    }
    catch (ConnectionException ex)
    {
      object error = ex;
      throw new ResultCodeException(error as ConnectionException);
    }
  }

  public void AddClientCertificate(string subject)
  {
    try
    {
      processor.SetSslClientCertificate(new CertificateRecord(subject));
    }
    catch (ConnectionException ex)
    {
      object error = ex;
      throw new ResultCodeException(error as ConnectionException);
    }
  }

  public void AddClientCertificateBytes(byte[] data)
  {
    try
    {
      processor.SetSslClientCertificate(new CertificateRecord(data != null ? (byte[])SinkBase.CloneObject<Array>(data, 543, 'Ȓ') : null));
    }
    catch (ConnectionException ex)
    {
      object error = ex;
      throw new ResultCodeException(error as ConnectionException);
    }
  }

  public void AddClientCertificateWithDetails(int storeType, string store, string password, string subject)
  {
    try
    {
      processor.SetSslClientCertificate(new CertificateRecord(storeType, store, password, subject));
    }
    catch (ConnectionException ex)
    {
      object error = ex;
      throw new ResultCodeException(error as ConnectionException);
    }
  }

  public void AddClientCertificateWithBytes(int storeType, string store, string password, byte[] data)
  {
    try
    {
      processor.SetSslClientCertificate(new CertificateRecord(storeType, store, password, data != null ? (byte[])SinkBase.CloneObject<Array>(data, 820, '̹') : null));
    }
    catch (ConnectionException ex)
    {
      object error = ex;
      throw new ResultCodeException((ConnectionException)error);
    }
  }

  public void AddClientCertificateBytesFirst(int storeType, byte[] store, string password, string subject)
  {
    try
    {
      processor.SetSslClientCertificate(new CertificateRecord(storeType, store != null ? (byte[])SinkBase.CloneObject<Array>(store, 892, 'ͱ') : null, password, subject));
    }
    catch (ConnectionException ex)
    {
      object error = ex;
      throw new ResultCodeException(error as ConnectionException);
    }
  }

  public void AddClientCertificateBytes2(int storeType, byte[] store, string password, byte[] data)
  {
    try
    {
      processor.SetSslClientCertificate(new CertificateRecord(storeType, store != null ? (byte[])SinkBase.CloneObject<Array>(store, 488, 'ǥ') : null, password, data != null ? (byte[])SinkBase.CloneObject<Array>(data, 411, 'Ɩ') : null));
    }
    catch (ConnectionException ex)
    {
      object error = ex;
      throw new ResultCodeException((ConnectionException)error);
    }
  }

  public string GetClientCertificateName()
  {
    System.IComparable value = processor.GetSslClientCertificate().GetValidFromText();
    return (object)value as string;
  }

  public byte[] GetClientCertificateData()
  {
    object value = processor.GetSslClientCertificate().GetExportData();
    return (byte[])value;
  }

  public void SetClientCertificateData(byte[] data)
  {
    try
    {
      processor.GetSslClientCertificate().LoadFromData(data != null ? (byte[])SinkBase.CloneObject<Array>(data, 340, 'ř') : null);
    }
    catch (ConnectionException ex)
    {
      object error = ex;
      throw new ResultCodeException(error as ConnectionException);
    }
  }

  public void SetClientCertificateDataRange(byte[] data, int offset, int length)
  {
    try
    {
      processor.GetSslClientCertificate().LoadFromData(EncodingHelper.SliceBytes(data, offset, length));
    }
    catch (ConnectionException ex)
    {
      object error = ex;
      throw new ResultCodeException(error as ConnectionException);
    }
  }

  public void SetClientCertificateText(string text)
  {
    try
    {
      processor.GetSslClientCertificate().LoadFromData(EncodingHelper.EncodeDefault(text));
    }
    catch (ConnectionException ex)
    {
      object error = ex;
      throw new ResultCodeException(error as ConnectionException);
    }
  }

  public string GetClientCertificateEmail()
  {
    object value = processor.GetSslClientCertificate().GetValidToText();
    return value as string;
  }

  public string GetClientCertificatePhone()
  {
    System.IEquatable<string> value = processor.GetSslClientCertificate().GetEnhancedKeyUsage();
    return (string)(object)value;
  }

  public void SetClientCertificateEmail(string value)
  {
    try
    {
      processor.GetSslClientCertificate().SetEnhancedKeyUsage(value);
    }
    catch (ConnectionException ex)
    {
      object error = ex;
      throw new ResultCodeException(error as ConnectionException);
    }
  }

  public string GetClientCertificateAddress()
  {
    System.IConvertible value = processor.GetSslClientCertificate().GetSshPublicKey();
    return (string)(object)value;
  }

  public string GetClientCertificateCompany()
  {
    System.IEquatable<string> value = processor.GetSslClientCertificate().GetSerialNumber();
    return (object)value as string;
  }

  public string GetClientCertificateTitle()
  {
    System.Collections.IEnumerable value = processor.GetSslClientCertificate().GetTextData();
    return (string)(object)value;
  }

  public bool IsClientCertificateValid()
  {
    bool result = processor.GetSslClientCertificate().HasPrivateKey();
    return result;
  }

  public string GetClientCertificateKey()
  {
    System.IComparable value = processor.GetSslClientCertificate().GetKeyContainer();
    return (object)value as string;
  }

  public string GetClientCertificatePassword()
  {
    System.IComparable value = processor.GetSslClientCertificate().GetCharData();
    return (object)value as string;
  }

  public string GetClientCertificateStore()
  {
    System.IEquatable<string> value = processor.GetSslClientCertificate().GetKeyAlgorithmName();
    return (object)value as string;
  }

  public void SetClientCertificatePassword(string value)
  {
    try
    {
      processor.GetSslClientCertificate().SetKeyAlgorithm(value);
    }
    catch (ConnectionException ex)
    {
      object error = ex;
      throw new ResultCodeException(error as ConnectionException);
    }
  }

  public int GetClientCertificateKeyType()
  {
    int result = processor.GetSslClientCertificate().GetVersion();
    return result;
  }

  public string GetClientCertificateKeyId()
  {
    object value = processor.GetSslClientCertificate().GetFriendlyName();
    return value as string;
  }

  public string GetClientCertificateDigest()
  {
    System.IComparable value = processor.GetSslClientCertificate().GetSubjectSummary();
    return (object)value as string;
  }

  public byte[] GetClientCertificateBytes()
  {
    System.Array value = processor.GetSslClientCertificate().GetStoreBytes();
    return (object)value as byte[];
  }

  public void SetClientCertificateBytes(byte[] data)
  {
    try
    {
      processor.GetSslClientCertificate().SetStoreData(data != null ? (byte[])SinkBase.CloneObject<Array>(data, 999, 'Ϫ') : null);
    }
    catch (ConnectionException ex)
    {
      object error = ex;
      throw new ResultCodeException(error as ConnectionException);
    }
  }

  public void SetClientCertificateBytesRange(byte[] data, int offset, int length)
  {
    try
    {
      processor.GetSslClientCertificate().SetStoreData(EncodingHelper.SliceBytes(data, offset, length));
    }
    catch (ConnectionException ex)
    {
      object error = ex;
      throw new ResultCodeException(error as ConnectionException);
    }
  }

  public void SetClientCertificateKeyText(string text)
  {
    try
    {
      processor.GetSslClientCertificate().SetStoreData(EncodingHelper.EncodeDefault(text));
    }
    catch (ConnectionException ex)
    {
      object error = ex;
      throw new ResultCodeException(error as ConnectionException);
    }
  }

  public string GetClientCertificateSerial()
  {
    object value = processor.GetSslClientCertificate().GetDotNetLabelText();
    return (string)value;
  }

  public void SetClientCertificateSerial(string value)
  {
    try
    {
      processor.GetSslClientCertificate().SetStorePath(value);
    }
    catch (ConnectionException ex)
    {
      object error = ex;
      throw new ResultCodeException(error as ConnectionException);
    }
  }

  public int GetClientCertificateStoreType()
  {
    int result = processor.GetSslClientCertificate().GetStoreType();
    return result;
  }

  public string GetClientCertificateStoreTypeName()
  {
    string name;
    try
    {
      int storeType = this.GetClientCertificateStoreType();
      switch (storeType)
      {
        case 0:
          name = "USER";
          break;
        case 1:
          name = "MACHINE";
          break;
        case 2:
          name = "PFXFILE";
          break;
        case 3:
          name = "PFXBLOB";
          break;
        case 4:
          name = "JKSFILE";
          break;
        case 5:
          name = "JKSBLOB";
          break;
        case 6:
          name = "PEMKEY_FILE";
          break;
        case 7:
          name = "PEMKEY_BLOB";
          break;
        case 8:
          name = "PUBLIC_KEY_FILE";
          break;
        case 9:
          name = "PUBLIC_KEY_BLOB";
          break;
        case 10:
          name = "SSHPUBLIC_KEY_BLOB";
          break;
        case 11:
          name = "P7BFILE";
          break;
        case 12:
          name = "P7BBLOB";
          break;
        case 13:
          name = "SSHPUBLIC_KEY_FILE";
          break;
        case 14:
          name = "PPKFILE";
          break;
        case 15:
          name = "PPKBLOB";
          break;
        case 16:
          name = "XMLFILE";
          break;
        case 17:
          name = "XMLBLOB";
          break;
        default:
          throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>((object)"The Enum value '", (object)storeType, (object)"' is invalid.", 557, 589));
      }
    }
    catch (ConnectionException ex)
    {
      object error = ex;
      throw new ResultCodeException(error as ConnectionException);
    }
    return name;
  }

  public void SetClientCertificateStoreType(int value)
  {
    try
    {
      processor.GetSslClientCertificate().SetStoreType(value);
    }
    catch (ConnectionException ex)
    {
      object error = ex;
      throw new ResultCodeException(error as ConnectionException);
    }
  }

  public void SetClientCertificateStoreTypeName(string value)
  {
    try
    {
      if (value == null)
      {
        throw new ConnectionException("The Enum string value can't be null.");
      }
      string key = (string)(object)EnumParser.TrimText<string>(value, 454, 463);
      if (key != null)
      {
        if (LookupTables.LookupTable191 == null)
        {
          Dictionary<string, int> table = new Dictionary<string, int>(18)
          {
            {"USER", 0},
            {"MACHINE", 1},
            {"PFXFILE", 2},
            {"PFXBLOB", 3},
            {"JKSFILE", 4},
            {"JKSBLOB", 5},
            {"PEMKEY_FILE", 6},
            {"PEMKEY_BLOB", 7},
            {"PUBLIC_KEY_FILE", 8},
            {"PUBLIC_KEY_BLOB", 9},
            {"SSHPUBLIC_KEY_BLOB", 10},
            {"P7BFILE", 11},
            {"P7BBLOB", 12},
            {"SSHPUBLIC_KEY_FILE", 13},
            {"PPKFILE", 14},
            {"PPKBLOB", 15},
            {"XMLFILE", 16},
            {"XMLBLOB", 17}
          };
          LookupTables.LookupTable191 = table;
        }
        int index;
        if (LookupTables.LookupTable191.TryGetValue(key, out index))
        {
          switch (index)
          {
            case 0:
              this.SetClientCertificateStoreType(0);
              return;
            case 1:
              this.SetClientCertificateStoreType(1);
              return;
            case 2:
              this.SetClientCertificateStoreType(2);
              return;
            case 3:
              this.SetClientCertificateStoreType(3);
              return;
            case 4:
              this.SetClientCertificateStoreType(4);
              return;
            case 5:
              this.SetClientCertificateStoreType(5);
              return;
            case 6:
              this.SetClientCertificateStoreType(6);
              return;
            case 7:
              this.SetClientCertificateStoreType(7);
              return;
            case 8:
              this.SetClientCertificateStoreType(8);
              return;
            case 9:
              this.SetClientCertificateStoreType(9);
              return;
            case 10:
              this.SetClientCertificateStoreType(10);
              return;
            case 11:
              this.SetClientCertificateStoreType(11);
              return;
            case 12:
              this.SetClientCertificateStoreType(12);
              return;
            case 13:
              this.SetClientCertificateStoreType(13);
              return;
            case 14:
              this.SetClientCertificateStoreType(14);
              return;
            case 15:
              this.SetClientCertificateStoreType(15);
              return;
            case 16:
              this.SetClientCertificateStoreType(16);
              return;
            case 17:
              this.SetClientCertificateStoreType(17);
              return;
          }
        }
      }
      throw new ConnectionException("The Enum string value '" + value + "' is invalid.");
    }
    catch (ConnectionException ex)
    {
      object error = ex;
      throw new ResultCodeException((ConnectionException)error);
    }
  }

  public string GetClientCertificateAlias()
  {
    System.IComparable value = processor.GetSslClientCertificate().GetSubjectName();
    return (string)(object)value;
  }

  public void SetClientCertificateAlias(string value)
  {
    try
    {
      processor.GetSslClientCertificate().LoadBySubject(value);
    }
    catch (ConnectionException ex)
    {
      object error = ex;
      throw new ResultCodeException(error as ConnectionException);
    }
  }

  public string GetClientCertificateHash()
  {
    System.IComparable value = processor.GetSslClientCertificate().GetSubjectAltNameText();
    return (object)value as string;
  }

  public string GetClientCertificateFormat()
  {
    System.IComparable<string> value = processor.GetSslClientCertificate().GetThumbprintText();
    return (string)(object)value;
  }

  public string GetClientCertificateAlgorithm()
  {
    object value = processor.GetSslClientCertificate().GetIssuerText();
    return value as string;
  }

  public string GetClientCertificateIssuer()
  {
    object value = processor.GetSslClientCertificate().GetKeyUsageText();
    return value as string;
  }

  public void SetClientCertificateIssuer(string value)
  {
    try
    {
      processor.GetSslClientCertificate().SetKeyUsageText(value);
    }
    catch (ConnectionException ex)
    {
      object error = ex;
      throw new ResultCodeException(error as ConnectionException);
    }
  }

  public int GetClientCertificateKeyLength()
  {
    int result = processor.GetSslClientCertificate().GetKeyUsageFlags();
    return result;
  }

  public void SetClientCertificateKeyLength(int value)
  {
    try
    {
      processor.GetSslClientCertificate().SetKeyUsageFlags(value);
    }
    catch (ConnectionException ex)
    {
      object error = ex;
      throw new ResultCodeException(error as ConnectionException);
    }
  }

  public string GetClientCertificateSubject()
  {
    System.Collections.IEnumerable value = processor.GetSslClientCertificate().GetPrivateKeyName();
    return (object)value as string;
  }

  public string GetServerCertificateName()
  {
    System.ICloneable value = processor.GetPeerCertificate().GetValidFromText();
    return (string)(object)value;
  }

  public byte[] GetServerCertificateData()
  {
    object value = processor.GetPeerCertificate().GetExportData();
    return value as byte[];
  }

  public void SetServerCertificateData(byte[] data)
  {
    try
    {
      processor.GetPeerCertificate().LoadFromData(data != null ? (byte[])SinkBase.CloneObject<Array>(data, 785, '̜') : null);
    }
    catch (ConnectionException ex)
    {
      object error = ex;
      throw new ResultCodeException(error as ConnectionException);
    }
  }

  public void SetServerCertificateDataRange(byte[] data, int offset, int length)
  {
    try
    {
      processor.GetPeerCertificate().LoadFromData(EncodingHelper.SliceBytes(data, offset, length));
    }
    catch (ConnectionException ex)
    {
      object error = ex;
      throw new ResultCodeException(error as ConnectionException);
    }
  }

  public void SetServerCertificateText(string text)
  {
    try
    {
      processor.GetPeerCertificate().LoadFromData(EncodingHelper.EncodeDefault(text));
    }
    catch (ConnectionException ex)
    {
      object error = ex;
      throw new ResultCodeException(error as ConnectionException);
    }
  }

  public string GetServerCertificatePhone()
  {
    System.IComparable value = processor.GetPeerCertificate().GetValidToText();
    return (string)(object)value;
  }

  public string GetServerCertificateEmail()
  {
    System.Collections.IEnumerable value = processor.GetPeerCertificate().GetEnhancedKeyUsage();
    return (object)value as string;
  }

  public void SetServerCertificateEmail(string value)
  {
    try
    {
      processor.GetPeerCertificate().SetEnhancedKeyUsage(value);
    }
    catch (ConnectionException ex)
    {
      object error = ex;
      throw new ResultCodeException(error as ConnectionException);
    }
  }

  public string GetServerCertificateAddress()
  {
    object value = processor.GetPeerCertificate().GetSshPublicKey();
    return (string)value;
  }

  public string GetServerCertificateCompany()
  {
    System.Collections.IEnumerable value = processor.GetPeerCertificate().GetSerialNumber();
    return (string)(object)value;
  }

  public string GetServerCertificateTitle()
  {
    System.IComparable value = processor.GetPeerCertificate().GetTextData();
    return (string)(object)value;
  }

  public bool IsServerCertificateValid()
  {
    bool result = processor.GetPeerCertificate().HasPrivateKey();
    return result;
  }

  public string GetServerCertificateKey()
  {
    System.IComparable<string> value = processor.GetPeerCertificate().GetKeyContainer();
    return (object)value as string;
  }

  public string GetServerCertificatePassword()
  {
    System.IEquatable<string> value = processor.GetPeerCertificate().GetCharData();
    return (object)value as string;
  }

  public string GetServerCertificateStore()
  {
    object value = processor.GetPeerCertificate().GetKeyAlgorithmName();
    return value as string;
  }

  public void SetServerCertificatePassword(string value)
  {
    try
    {
      processor.GetPeerCertificate().SetKeyAlgorithm(value);
    }
    catch (ConnectionException ex)
    {
      object error = ex;
      throw new ResultCodeException(error as ConnectionException);
    }
  }

  public int GetServerCertificateKeyType()
  {
    int result = processor.GetPeerCertificate().GetVersion();
    return result;
  }

  public string GetServerCertificateKeyId()
  {
    System.Collections.Generic.IEnumerable<char> value = processor.GetPeerCertificate().GetFriendlyName();
    return (object)value as string;
  }

  public string GetServerCertificateDigest()
  {
    System.IComparable<string> value = processor.GetPeerCertificate().GetSubjectSummary();
    return (object)value as string;
  }

  public byte[] GetServerCertificateBytes()
  {
    object value = processor.GetPeerCertificate().GetStoreBytes();
    return (byte[])value;
  }

  public void SetServerCertificateBytes(byte[] data)
  {
    try
    {
      processor.GetPeerCertificate().SetStoreData(data != null ? (byte[])SinkBase.CloneObject<Array>(data, 46, '#') : null);
    }
    catch (ConnectionException ex)
    {
      object error = ex;
      throw new ResultCodeException(error as ConnectionException);
    }
  }

  public void SetServerCertificateBytesRange(byte[] data, int offset, int length)
  {
    try
    {
      processor.GetPeerCertificate().SetStoreData(EncodingHelper.SliceBytes(data, offset, length));
    }
    catch (ConnectionException ex)
    {
      object error = ex;
      throw new ResultCodeException(error as ConnectionException);
    }
  }

  public void SetServerCertificateKeyText(string text)
  {
    try
    {
      processor.GetPeerCertificate().SetStoreData(EncodingHelper.EncodeDefault(text));
    }
    catch (ConnectionException ex)
    {
      object error = ex;
      throw new ResultCodeException(error as ConnectionException);
    }
  }

  public string GetServerCertificateSerial()
  {
    System.IComparable value = processor.GetPeerCertificate().GetDotNetLabelText();
    return (string)(object)value;
  }

  public void SetServerCertificateSerial(string value)
  {
    try
    {
      processor.GetPeerCertificate().SetStorePath(value);
    }
    catch (ConnectionException ex)
    {
      object error = ex;
      throw new ResultCodeException(error as ConnectionException);
    }
  }

  public int GetServerCertificateStoreType()
  {
    int result = processor.GetPeerCertificate().GetStoreType();
    return result;
  }

  public string GetServerCertificateStoreTypeName()
  {
    string name;
    try
    {
      int storeType = this.GetServerCertificateStoreType();
      switch (storeType)
      {
        case 0:
          name = "USER";
          break;
        case 1:
          name = "MACHINE";
          break;
        case 2:
          name = "PFXFILE";
          break;
        case 3:
          name = "PFXBLOB";
          break;
        case 4:
          name = "JKSFILE";
          break;
        case 5:
          name = "JKSBLOB";
          break;
        case 6:
          name = "PEMKEY_FILE";
          break;
        case 7:
          name = "PEMKEY_BLOB";
          break;
        case 8:
          name = "PUBLIC_KEY_FILE";
          break;
        case 9:
          name = "PUBLIC_KEY_BLOB";
          break;
        case 10:
          name = "SSHPUBLIC_KEY_BLOB";
          break;
        case 11:
          name = "P7BFILE";
          break;
        case 12:
          name = "P7BBLOB";
          break;
        case 13:
          name = "SSHPUBLIC_KEY_FILE";
          break;
        case 14:
          name = "PPKFILE";
          break;
        case 15:
          name = "PPKBLOB";
          break;
        case 16:
          name = "XMLFILE";
          break;
        case 17:
          name = "XMLBLOB";
          break;
        default:
          throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>((object)"The Enum value '", (object)storeType, (object)"' is invalid.", 163, 195));
      }
    }
    catch (ConnectionException ex)
    {
      object error = ex;
      throw new ResultCodeException((ConnectionException)error);
    }
    return name;
  }

  public void SetServerCertificateStoreType(int value)
  {
    try
    {
      processor.GetPeerCertificate().SetStoreType(value);
    }
    catch (ConnectionException ex)
    {
      object error = ex;
      throw new ResultCodeException(error as ConnectionException);
    }
  }

  public void SetServerCertificateStoreTypeName(string value)
  {
    try
    {
      if (value == null)
      {
        throw new ConnectionException("The Enum string value can't be null.");
      }
      string key = (string)(object)EnumParser.TrimText<string>(value, 179, 186);
      if (key != null)
      {
        if (LookupTables.LookupTable192 == null)
        {
          Dictionary<string, int> table = new Dictionary<string, int>(18)
          {
            {"USER", 0},
            {"MACHINE", 1},
            {"PFXFILE", 2},
            {"PFXBLOB", 3},
            {"JKSFILE", 4},
            {"JKSBLOB", 5},
            {"PEMKEY_FILE", 6},
            {"PEMKEY_BLOB", 7},
            {"PUBLIC_KEY_FILE", 8},
            {"PUBLIC_KEY_BLOB", 9},
            {"SSHPUBLIC_KEY_BLOB", 10},
            {"P7BFILE", 11},
            {"P7BBLOB", 12},
            {"SSHPUBLIC_KEY_FILE", 13},
            {"PPKFILE", 14},
            {"PPKBLOB", 15},
            {"XMLFILE", 16},
            {"XMLBLOB", 17}
          };
          LookupTables.LookupTable192 = table;
        }
        int index;
        if (LookupTables.LookupTable192.TryGetValue(key, out index))
        {
          switch (index)
          {
            case 0:
              this.SetServerCertificateStoreType(0);
              return;
            case 1:
              this.SetServerCertificateStoreType(1);
              return;
            case 2:
              this.SetServerCertificateStoreType(2);
              return;
            case 3:
              this.SetServerCertificateStoreType(3);
              return;
            case 4:
              this.SetServerCertificateStoreType(4);
              return;
            case 5:
              this.SetServerCertificateStoreType(5);
              return;
            case 6:
              this.SetServerCertificateStoreType(6);
              return;
            case 7:
              this.SetServerCertificateStoreType(7);
              return;
            case 8:
              this.SetServerCertificateStoreType(8);
              return;
            case 9:
              this.SetServerCertificateStoreType(9);
              return;
            case 10:
              this.SetServerCertificateStoreType(10);
              return;
            case 11:
              this.SetServerCertificateStoreType(11);
              return;
            case 12:
              this.SetServerCertificateStoreType(12);
              return;
            case 13:
              this.SetServerCertificateStoreType(13);
              return;
            case 14:
              this.SetServerCertificateStoreType(14);
              return;
            case 15:
              this.SetServerCertificateStoreType(15);
              return;
            case 16:
              this.SetServerCertificateStoreType(16);
              return;
            case 17:
              this.SetServerCertificateStoreType(17);
              return;
          }
        }
      }
      throw new ConnectionException("The Enum string value '" + value + "' is invalid.");
    }
    catch (ConnectionException ex)
    {
      object error = ex;
      throw new ResultCodeException(error as ConnectionException);
    }
  }

  public string GetServerCertificateAlias()
  {
    System.ICloneable value = processor.GetPeerCertificate().GetSubjectName();
    return (string)(object)value;
  }

  public void SetServerCertificateAlias(string value)
  {
    try
    {
      processor.GetPeerCertificate().LoadBySubject(value);
    }
    catch (ConnectionException ex)
    {
      object error = ex;
      throw new ResultCodeException(error as ConnectionException);
    }
  }

  public string GetServerCertificateHash()
  {
    object value = processor.GetPeerCertificate().GetSubjectAltNameText();
    return value as string;
  }

  public string GetServerCertificateFormat()
  {
    System.Collections.IEnumerable value = processor.GetPeerCertificate().GetThumbprintText();
    return (object)value as string;
  }

  public string GetServerCertificateAlgorithm()
  {
    System.IComparable value = processor.GetPeerCertificate().GetIssuerText();
    return (object)value as string;
  }

  public string GetServerCertificateIssuer()
  {
    System.ICloneable value = processor.GetPeerCertificate().GetKeyUsageText();
    return (string)(object)value;
  }

  public void SetServerCertificateIssuer(string value)
  {
    try
    {
      processor.GetPeerCertificate().SetKeyUsageText(value);
    }
    catch (ConnectionException ex)
    {
      object error = ex;
      throw new ResultCodeException(error as ConnectionException);
    }
  }

  public int GetServerCertificateKeyLength()
  {
    int result = processor.GetPeerCertificate().GetKeyUsageFlags();
    return result;
  }

  public void SetServerCertificateKeyLength(int value)
  {
    try
    {
      processor.GetPeerCertificate().SetKeyUsageFlags(value);
    }
    catch (ConnectionException ex)
    {
      object error = ex;
      throw new ResultCodeException(error as ConnectionException);
    }
  }

  public string GetServerCertificateSubject()
  {
    System.ICloneable value = processor.GetPeerCertificate().GetPrivateKeyName();
    return (string)(object)value;
  }

  public int GetLogLevel()
  {
    int result = processor.GetStartMode();
    return result;
  }

  public string GetLogLevelName()
  {
    string name;
    try
    {
      int level = this.GetLogLevel();
      switch (level)
      {
        case 0:
          name = "AUTOMATIC";
          break;
        case 1:
          name = "IMPLICIT";
          break;
        case 2:
          name = "EXPLICIT";
          break;
        case 3:
          name = "NONE";
          break;
        default:
          throw new ConnectionException(Asn1BitString.JoinValues<object, object, object>((object)"The Enum value '", (object)level, (object)"' is invalid.", 446, 478));
      }
    }
    catch (ConnectionException ex)
    {
      object error = ex;
      throw new ResultCodeException((ConnectionException)error);
    }
    return name;
  }

  public void SetLogLevel(int value)
  {
    try
    {
      ((ProxyClient)processor).GetRecipient(value);
    }
    catch (ConnectionException ex)
    {
      object error = ex;
      throw new ResultCodeException(error as ConnectionException);
    }
  }

  public void SetLogLevelName(string value)
  {
    try
    {
      if (value == null)
      {
        throw new ConnectionException("The Enum string value can't be null.");
      }
      string key = (string)(object)EnumParser.TrimText<string>(value, 972, 965);
      if (key != null)
      {
        if (SendFileOpBase.AreEqual<string, string>(key, "AUTOMATIC", 'ʎ', 'ʳ'))
        {
          SetLogLevel(0);
          return;
        }
        if (SendFileOpBase.AreEqual<string, string>(key, "IMPLICIT", 'γ', 'Ύ'))
        {
          SetLogLevel(1);
          return;
        }
        if (SendFileOpBase.AreEqual<string, string>(key, "EXPLICIT", 'Ż', 'ņ'))
        {
          SetLogLevel(2);
          return;
        }
        if (SendFileOpBase.AreEqual<string, string>(key, "NONE", 'ʿ', 'ʂ'))
        {
          SetLogLevel(3);
          return;
        }
      }
      throw new ConnectionException("The Enum string value '" + value + "' is invalid.");
    }
    catch (ConnectionException ex)
    {
      object error = ex;
      throw new ResultCodeException((ConnectionException)error);
    }
  }

  public string GetTimeZone()
  {
    System.ICloneable value = processor.GetSubject();
    return (object)value as string;
  }

  public void SetTimeZone(string value)
  {
    try
    {
      processor.SetSubject(value);
    }
    catch (ConnectionException ex)
    {
      object error = ex;
      throw new ResultCodeException(error as ConnectionException);
    }
  }

  public int GetTimeout()
  {
    int result = processor.GetTimeoutSeconds();
    return result;
  }

  public void SetTimeout(int value)
  {
    try
    {
      processor.SetTimeout(value);
    }
    catch (ConnectionException ex)
    {
      object error = ex;
      throw new ResultCodeException(error as ConnectionException);
    }
  }

  public string GetLocale()
  {
    object value = processor.GetAuthUser();
    return value as string;
  }

  public void SetLocale(string value)
  {
    try
    {
      processor.SetAuthUser(value);
    }
    catch (ConnectionException ex)
    {
      object error = ex;
      throw new ResultCodeException(error as ConnectionException);
    }
  }

  public string GetOption(string name)
  {
    object value;
    try
    {
      value = processor.GetConfigValue(name);
    }
    catch (ConnectionException ex)
    {
      object error = ex;
      throw new ResultCodeException(error as ConnectionException);
    }
    return (string)value;
  }

  public void StartSession()
  {
    try
    {
      processor.Connect();
    }
    catch (ConnectionException ex)
    {
      object error = ex;
      throw new ResultCodeException(error as ConnectionException);
    }
  }

  public void EndSession()
  {
    try
    {
      processor.Disconnect();
    }
    catch (ConnectionException ex)
    {
      object error = ex;
      throw new ResultCodeException(error as ConnectionException);
    }
  }

  public void ResetSession()
  {
    try
    {
      processor.WaitShort();
    }
    catch (ConnectionException ex)
    {
      object error = ex;
      throw new ResultCodeException(error as ConnectionException);
    }
  }

  public void OpenConnection()
  {
    try
    {
      processor.Sign();
    }
    catch (ConnectionException ex)
    {
      object error = ex;
      throw new ResultCodeException((ConnectionException)error);
    }
  }

  public void SetConnectionName(string value)
  {
    try
    {
      processor.AddSignedElementId(value);
    }
    catch (ConnectionException ex)
    {
      object error = ex;
      throw new ResultCodeException(error as ConnectionException);
    }
  }

  public void CloseConnection()
  {
    try
    {
      processor.Abort();
    }
    catch (ConnectionException ex)
    {
      object error = ex;
      throw new ResultCodeException((ConnectionException)error);
    }
  }

  public void SetConnectionString(string value)
  {
    try
    {
      processor.SendQueuedFiles(value);
    }
    catch (ConnectionException ex)
    {
      object error = ex;
      throw new ResultCodeException((ConnectionException)error);
    }
  }

  public string GetConnectionValue(string name)
  {
    System.IComparable<string> value;
    try
    {
      value = processor.SetLocalFilePath(name);
    }
    catch (ConnectionException ex)
    {
      object error = ex;
      throw new ResultCodeException(error as ConnectionException);
    }
    return (string)(object)value;
  }

  public void FlushConnection()
  {
    try
    {
      processor.ResetSession();
    }
    catch (ConnectionException ex)
    {
      object error = ex;
      throw new ResultCodeException(error as ConnectionException);
    }
  }

  public void RetryConnection()
  {
    try
    {
      processor.Quit();
    }
    catch (ConnectionException ex)
    {
      object error = ex;
      throw new ResultCodeException(error as ConnectionException);
    }
  }

  public void ReadConnection()
  {
    try
    {
      processor.SendSaml();
    }
    catch (ConnectionException ex)
    {
      object error = ex;
      throw new ResultCodeException(error as ConnectionException);
    }
  }

  public void WriteConnection()
  {
    try
    {
      processor.SendSend();
    }
    catch (ConnectionException ex)
    {
      object error = ex;
      throw new ResultCodeException(error as ConnectionException);
    }
  }

  public void ListenConnection()
  {
    try
    {
      processor.SendSoml();
    }
    catch (ConnectionException ex)
    {
      object error = ex;
      throw new ResultCodeException(error as ConnectionException);
    }
  }

  public void UseStream(Stream stream)
  {
    try
    {
      processor.SetBodyStream((StreamWrapper)stream);
    }
    catch (ConnectionException ex)
    {
      object error = ex;
      throw new ResultCodeException(error as ConnectionException);
    }
  }

  public void CompleteSession()
  {
    try
    {
      processor.TryReadLine();
    }
    catch (ConnectionException ex)
    {
      object error = ex;
      throw new ResultCodeException((ConnectionException)error);
    }
  }

  public void MarkConnection()
  {
    try
    {
      processor.GetSyncObject();
    }
    catch (ConnectionException ex)
    {
      object error = ex;
      throw new ResultCodeException(error as ConnectionException);
    }
  }

  public void SetConnectionTarget(string value)
  {
    try
    {
      processor.AddVerifyRecipient(value);
    }
    catch (ConnectionException ex)
    {
      object error = ex;
      throw new ResultCodeException(error as ConnectionException);
    }
  }

  public virtual void WriteRecord(string name, int code, string text)
  {
    bool noListener = listener == null;
    if (noListener == false)
    {
      listener.OnTaggedMessage(name, code, text);
    }
  }

  public virtual void ClearRow(int count)
  {
    bool noListener = listener == null;
    if (noListener == false)
    {
      listener.OnCountChanged(count);
    }
  }

  public virtual void OnResult(int code, string text)
  {
    bool noListener = listener == null;
    if (noListener == false)
    {
      listener.OnCodedText(code, text);
    }
  }

  public virtual void FlushRows(string text)
  {
    bool noListener = listener == null;
    if (noListener == false)
    {
      listener.OnTextReceived(text);
    }
  }

  public virtual void ForwardMultipart(string name, string value, string[] items)
  {
    bool noListener = listener == null;
    if (noListener == false)
    {
      listener.OnNamedList(name, value, items);
    }
  }

  public virtual void SetColumn(int code, string text)
  {
    bool noListener = listener == null;
    if (noListener == false)
    {
      listener.OnCodedError(code, text);
    }
  }

  public virtual void ForwardBytes(long total, int percent)
  {
    bool noListener = listener == null;
    if (noListener == false)
    {
      listener.OnLargeValue(total, percent);
    }
  }

  public virtual void ForwardDataChunk(byte[] data, string first, string second, string third, bool[] flags)
  {
    bool noListener = listener == null;
    if (noListener == false)
    {
      listener.OnBinaryBlock(data, first, second, third, flags);
    }
  }

  public virtual void ForwardStatusText(string text)
  {
    bool noListener = listener == null;
    if (noListener == false)
    {
      listener.OnLabelChanged(text);
    }
  }

  public virtual void RemoveColumn(int index)
  {
    bool noListener = listener == null;
    if (noListener == false)
    {
      listener.OnIndexChanged(index);
    }
  }

  public virtual void ForwardDetail(string text)
  {
    bool noListener = listener == null;
    if (noListener == false)
    {
      listener.OnKeyChanged(text);
    }
  }

  public virtual void WriteRange(int direction, long position, int percent)
  {
    bool noListener = listener == null;
    if (noListener == false)
    {
      listener.OnRangeUpdate(direction, position, percent);
    }
  }

    void IClientSession.J(byte[] certificate, string subject, string issuer, string status, bool[] accept)
    {
        ForwardDataChunk(certificate, subject, issuer, status, accept);
    }

    void IClientSession.uN(string message)
    {
        ForwardStatusText(message);
    }

    internal static bool WaitOnLock<T0>(T0 target, int timeout, int key1, int key2) where T0 : class
    {
        return System.Threading.Monitor.Wait(target, timeout);
    }
}
}
