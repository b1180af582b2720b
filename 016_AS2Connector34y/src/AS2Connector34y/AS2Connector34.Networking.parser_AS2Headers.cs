/*
 * Builds a cookie from header parameter text and stores its name, value, domain, path, secure and
 * httpOnly flag in a SocketTransport.SocketParams, with expires in a separate field. Equality
 * follows cookie identity: a string matches the name alone, while another Cookie must match name,
 * domain and path.
 */
using System;

namespace AS2Connector34y
{
internal sealed class Cookie : EdiNodeBase
{
  private string expires;

  private SocketTransport.SocketParams fields;

  /// <summary>
  /// The first parsed pair gives the cookie name and value; expires, domain and path are looked up
  /// case-insensitively and are "" when absent. Secure comes from any parameter named secure, and
  /// httpOnly is always false here. Returns null when nothing parses, for example for null or empty
  /// text.
  /// </summary>
  public static Cookie Parse(string text)
  {
    SegmentArrayList list = HeaderParameter.ParseList(text);
    return list.CountItems() > 0 ? new Cookie(((HeaderParameter)list.GetAt(0)).GetName(), ((HeaderParameter)list.GetAt(0)).GetValue(), HeaderParameter.FindValue(list, "expires"), HeaderParameter.FindValue(list, "domain"), HeaderParameter.FindValue(list, "path"), HeaderParameter.ContainsName(list, "secure"), false) : null;
  }

  /// <summary>
  /// A default cookie has empty strings and httpOnly set to true.
  /// </summary>
  public Cookie()
              : this("", "", "", "", "", false, true)
  {
  }

  public Cookie(string name, string value, string expires, string domain, string path, bool secure, bool httpOnly)
      : base()
  {
    this.fields.Value = name;
    this.fields.Label = value;
    this.expires = expires;
    this.fields.Alias = domain;
    this.fields.Path = path;
    this.fields.IsCached = secure;
    this.fields.IsEnabled = httpOnly;
  }

  public string GetName()
  {
    string result = default;
    result = this.fields.Value;
    return result;
  }

  public string GetValue()
  {
    string result = default;
    result = this.fields.Label;
    return result;
  }

  public string GetExpires()
  {
    string result = default;
    result = this.expires;
    return result;
  }

  public string GetDomain()
  {
    string result = default;
    result = this.fields.Alias;
    return result;
  }

  public string GetPath()
  {
    string result = default;
    result = this.fields.Path;
    return result;
  }

  /// <summary>
  /// Returns the secure flag.
  /// </summary>
  public bool GetCharsetName()
  {
    bool result = default;
    result = this.fields.IsCached;
    return result;
  }

  public bool IsHttpOnly()
  {
    bool result = default;
    result = this.fields.IsEnabled;
    return result;
  }

  public override bool Equals(object other)
  {
    Cookie cookie;
    if (other is string)
    {
      return object.Equals(this.fields.Value, other);
    }
    else if (other is Cookie)
    {
      cookie = (Cookie)other;
      // Uses ordinal, case-sensitive comparison of the strings.
      return string.Equals(this.fields.Value, cookie.fields.Value) && string.Equals(this.fields.Alias, cookie.fields.Alias) && string.Equals(this.fields.Path, cookie.fields.Path);
    }
    else
    {
      return base.Equals(other);
    }
  }

  public override int GetHashCode()
  {
    int result = default;
    // The hash comes from the cookie name, which every form of Equals compares.
    result = this.fields.Value == null ? 0 : this.fields.Value.GetHashCode();
    return result;
  }

  public override string ToString()
  {
    string result = default;
    result = this.fields.Value + "=" + this.fields.Label;
    return result;
  }

  /// <summary>
  /// MemberwiseClone copies the fields shallowly into a new Cookie.
  /// </summary>
  public override object Clone()
  {
    object result = default;
    result = MemberwiseClone();
    return result;
  }

  /// <summary>
  /// Returns the port of the given IPEndPoint.
  /// </summary>
  internal static int GetEndPointPort<T0>(T0 endPoint, char key1, short key2)
      where T0 : System.Net.IPEndPoint
  {
    return endPoint.Port;
  }

  internal sealed class ExpiryHolder
  {
    internal DateTime Timestamp;
  }
}
}
