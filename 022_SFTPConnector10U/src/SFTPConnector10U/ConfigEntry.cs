/*
 * Turns one "name=value" text into a key, an optional bracketed namespace taken out of the key,
 * and a value, then offers typed reads of that value. All parsing happens in the constructor, and
 * the getters only return the stored fields. Text without '=' becomes a flag with an empty value.
 * A value that starts with a quote loses its quotes and, when unescape is requested, its backslash
 * escapes.
 */
using System;
using System.Text;


namespace SFTPConnector10U
{
  /// <summary>
  /// Store values and support methods for a name=value attribute entry
  /// </summary>
  internal sealed class ConfigEntry
  {
    private string rawName = string.Empty;
    private string rawValue = string.Empty;
    private string namespaceName = string.Empty;
    private bool isFlag = false;

    public ConfigEntry(string text) : this(text, false) { }
    public ConfigEntry(string text, bool unescape)
    {
      isFlag = false;
      this.rawName = string.Empty;
      this.rawValue = string.Empty;

      if (string.IsNullOrEmpty(text)) { return; }

      // Only the first '=' splits the text, so "a=b=c" gives key "a" and value "b=c".
      int eq = text.IndexOf("=");
      if (eq == -1)
      {
        // this attribute is just the attr name, and is allowed.
        isFlag = true;
        this.rawName = text.Trim();
      }
      else
      {
        this.rawName = text.Substring(0, eq).Trim();
        // When '=' is the last character, the value stays empty.
        if (eq < text.Length - 1) { this.rawValue = text.Substring(eq + 1).Trim(); }

        if (this.rawValue.StartsWith("\""))
        {  // Deal with " at the start of the value. Remove it, and the closing " if there is one.
          // The length check keeps a lone quote from counting as both the opening and the closing
          // quote, so the value becomes empty through Substring(1).
          if (this.rawValue.Length > 1 && '"' == this.rawValue[this.rawValue.Length - 1])
            this.rawValue = rawValue.Substring(1, this.rawValue.Length - 2);
          else
            this.rawValue = this.rawValue.Substring(1);

          // Unescaping runs only for quoted values: \r, \n and \t become control characters, any
          // other escaped character is kept as is (so \\ gives \ and \" gives "), and a trailing
          // lone backslash stays.
          if (unescape)
          {
            System.Text.StringBuilder val = new System.Text.StringBuilder();
            for (int k = 0; k < this.rawValue.Length; k++)
            {
              if ('\\' == this.rawValue[k] && k + 1 < this.rawValue.Length)
              {
                k++;
                if ('r' == rawValue[k])
                  val.Append('\r');
                else if ('n' == this.rawValue[k])
                  val.Append('\n');
                else if ('t' == this.rawValue[k])
                  val.Append('\t');
                else
                  val.Append(this.rawValue[k]);
              }
              else
                val.Append(this.rawValue[k]);
            }// val should have backslashes removed. 
            this.rawValue = val.ToString();
          } // end if for backslashes
        }
      }

      // "host[prod]x" gives namespace "prod" and key "hostx"; without a closing ']', everything
      // after '[' becomes the namespace and is dropped from the key.
      int ind = rawName.IndexOf("[");
      if (-1 != ind)
      {  // We have to capture the namespace
        int end = rawName.IndexOf("]", ind);
        if (end < 0) { end = rawName.Length; }
        if (end != ind) { namespaceName = rawName.Substring(ind + 1, end - (ind + 1)); }
        rawName = rawName.Substring(0, ind) + (end == rawName.Length ? "" : rawName.Substring(end + 1));
      }
    }

    public bool IsFlag()
    {
      return isFlag;
    }

    public bool MatchesKey(string key)
    {
      return PemCodec.EqualsIgnoreCase(rawName, key);
    }

    public string GetKey()
    {
      return rawName;
    }

    public string GetValue()
    {
      return rawValue;
    }

    /// <summary>
    /// Returns the same stored value as GetValue.
    /// </summary>
    public string GetText()
    {
      return rawValue;
    }

    /// <summary>
    /// The text is trimmed and lowercased first, so " Yes " reads as true; any other word throws
    /// error 202.
    /// </summary>
    public bool AsBoolean()
    {
      object val = this.rawValue.Trim().ToLower();

      if (val.Equals("1") || val.Equals("yes") || val.Equals("true"))
        return true;

      if (val.Equals("0") || val.Equals("no") || val.Equals("false"))
        return false;

      throw new SftpException2(202, "Error parsing boolean value \"" + this.rawName + "\": [" + this.rawValue + "]");
    }

    public int AsInt()
    {
      object val = this.rawValue.Trim().ToLower();
      try
      {
        // Lowercasing lets "0X" count as a hex prefix, and the rest goes to PemCodec with the
        // result cast to int. Other text uses int.Parse, and any failure is rethrown as error 202
        // with the raw value.
        return val.ToString().StartsWith("0x") ? (int)PemCodec.ParseHexLong(((string)val).Substring(2)) : int.Parse(val.ToString());
      }// end try
      catch (Exception e)
      {
        throw new SftpException2(202, "Error parsing integer value \"" + this.rawName + "\": [" + this.rawValue + "]");
      }
    }

    public long AsLong()
    {
      object val = this.rawValue.Trim().ToLower();
      try
      {
        // Works like AsInt, but uses the strict hex helper and needs no narrowing cast.
        return ((string)val).StartsWith("0x") ? PemCodec.ParseHexLongStrict(((string)val).Substring(2)) : long.Parse((string)val);
      }// end try
      catch (Exception e)
      {
        throw new SftpException2(202, "Error parsing long value \"" + this.rawName + "\": [" + this.rawValue + "]");
      }
    }
  }
}// end namespace
