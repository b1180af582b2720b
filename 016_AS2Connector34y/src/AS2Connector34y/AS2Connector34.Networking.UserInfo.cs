/*
 * Stores a name/value pair whose name is matched case-insensitively and whose value is read
 * through GetCharsetName and can grow through AppendValue.
 */
namespace AS2Connector34y
{
internal sealed class NameValue : EdiNodeBase
{
  public NameValue() : this("", "")
  {
  }

  private string name;

  private string value;

  public NameValue(string name, string value)
      : base()
  {
    this.name = name;
    this.value = value;
  }

  public string GetName()
  {
    string result = default;
    result = this.name;
    return result;
  }

  public void SetValue(string text)
  {
    this.value = text;
  }

  public string GetCharsetName()
  {
    string result = default;
    result = this.value;
    return result;
  }

  /// <summary>
  /// Joins with one space only when a value already exists: "a" plus "b" gives "a b", while "" plus
  /// "b" gives "b".
  /// </summary>
  public void AppendValue(string text)
  {
    if (this.value.Length > 0)
      this.value = this.value + " ";
    this.value += text;
  }

  public bool MatchesName(string text)
  {
    bool result = default;
    result = CertificateCodec.EqualsIgnoreCase(text, this.name);
    return result;
  }
}
}
