/*
 * Holds firewall connection settings (host, port, type, user, password, auto-detect) and a derived
 * authorization string, stored partly in the fields of a TrustMessage.NameParts. Setters for
 * connection settings throw error 211 while the connected flag is set, and SetConnected is the
 * only method that changes that flag. SetUser and SetPassword both rebuild the authorization from
 * "user:password" through MultiFormatCodec, replacing any value given to SetAuthorization.
 */
using System.Security.Cryptography.X509Certificates;

namespace AS2Connector34y
{
internal sealed class FirewallSettings : EdiNodeBase
{
  private bool connected;

  private string password;

  private int port;

  private int firewallType;

  private bool autoDetect;

  private string pendingValue;

  private TrustMessage.NameParts parts;

  public FirewallSettings()
      : base()
  {
    this.parts = new TrustMessage.NameParts();
    this.connected = false;
    this.parts.commonName = "";
    this.parts.organization = "";
    this.password = "";
    this.port = 0;
    this.firewallType = 0;
    this.parts.locality = "";
    this.autoDetect = false;
    this.pendingValue = "";
    this.parts.country = "";
  }

  public string GetAuthorization()
  {
    string result = default;
    result = this.parts.commonName;
    return result;
  }

  public string GetHost()
  {
    string result = default;
    result = this.parts.organization;
    return result;
  }

  public string GetPassword()
  {
    string result = default;
    result = this.password;
    return result;
  }

  public int GetPort()
  {
    int result = default;
    result = this.port;
    return result;
  }

  public int GetFirewallType()
  {
    int result = default;
    result = this.firewallType;
    return result;
  }

  public string GetUser()
  {
    string result = default;
    result = this.parts.locality;
    return result;
  }

  public bool IsConnected()
  {
    bool result = default;
    result = this.connected;
    return result;
  }

  public bool GetAutoDetect()
  {
    bool result = default;
    result = this.autoDetect;
    return result;
  }

  public string GetOsMajorVersion()
  {
    string result = default;
    result = this.pendingValue;
    return result;
  }

  public string GetScope()
  {
    string result = default;
    result = this.parts.country;
    return result;
  }

  public void SetAuthorization(string value)
  {
    // Connected
    if (this.connected)
      throw new ConnectorException2(211, "Cannot change Firewall Authorization while connected.");
    // Overwritten by the next SetUser or SetPassword call.
    this.parts.commonName = value == null ? "" : value;
  }

  public void SetHost(string value)
  {
    // Connected
    if (this.connected)
      throw new ConnectorException2(211, "Cannot change Firewall Host while connected.");
    this.parts.organization = (string)(value == null ? "" : value);
  }

  public void SetPassword(string value)
  {
    // Connected
    if (this.connected)
      throw new ConnectorException2(211, "Cannot change Firewall Password while connected.");
    // Like SetUser, null is stored as an empty string before UpdateAuthorization reads its Length.
    this.password = value == null ? "" : value;
    this.UpdateAuthorization();
  }

  public void SetPort(int value)
  {
    // Connected
    if (this.connected)
      throw new ConnectorException2(211, "Cannot change Firewall Port while connected.");
    this.port = value;
  }

  public void SetFirewallType(int value)
  {
    // Connected
    if (this.connected)
      throw new ConnectorException2(211, "Cannot change Firewall Type while connected.");
    // A default port is chosen only while none is set: on a fresh instance, type 1 gives 80 and
    // any other type gives 1080; a port set earlier, such as 3128, is kept.
    this.firewallType = value;
    if (this.port == 0)
      this.port = value == 1 ? 80 : 1080;
  }

  public void SetUser(string value)
  {
    // Connected
    if (this.connected)
      throw new ConnectorException2(211, "Cannot change Firewall User while connected.");
    this.parts.locality = value == null ? "" : value;
    this.UpdateAuthorization();
  }

  public void SetAutoDetect(bool value)
  {
    // Connected
    if (this.connected)
      throw new ConnectorException2(211, "Cannot change Firewall AutoDetect while connected.");
    this.autoDetect = value;
  }

  /// <summary>
  /// Unlike the connection setters, this one and SetScope are accepted while connected.
  /// </summary>
  public void SetPendingValue(string value)
  {
    this.pendingValue = value;
  }

  public void SetScope(string value)
  {
    this.parts.country = value;
  }

  /// <summary>
  /// Clears the authorization when both user and password are empty. Otherwise it encodes
  /// "user:password" with format 1 and mode 2; for example, user "a" with no password encodes "a:".
  /// A ConnectorException2 from the codec is ignored, and whatever output the codec holds is still
  /// stored.
  /// </summary>
  private void UpdateAuthorization()
  {
    MultiFormatCodec codec;
    if (this.parts.locality.Length == 0 && this.password.Length == 0)
    {
      this.parts.commonName = "";
    }
    else
    {
      codec = new MultiFormatCodec(null, new object());
      {
        var withBlock = codec;
        withBlock.format = 1;
        withBlock.SetPayload(CertificateCodec.EncodeDefault(this.parts.locality + ":" + this.password));
        try
        {
          withBlock.RunMode(2);
        }
        catch (ConnectorException2)
        {
        }
        this.parts.commonName = CertificateCodec.DecodeLatin(withBlock.GetException());
      }
    }
  }

  public void SetConnected(bool value)
  {
    this.connected = value;
  }

  /// <summary>
  /// Returns the PublicKey of the given X509Certificate2.
  /// </summary>
  internal static PublicKey GetPublicKey<T0>(T0 certificate, short key1, int key2)
        where T0 : X509Certificate2
  {
    return certificate.PublicKey;
  }
}
}
