using System;
using System.Windows.Forms;
using MelmeTro;
using MelmeTro.includes;

namespace QuadeRix
{
  internal sealed class NamespaceDeclaration
  {
    internal static char[] Characters;

    internal string Prefix = null;

    internal string Declaration = null;

    internal string Uri = null;

    public NamespaceDeclaration()
    {
    }

    public NamespaceDeclaration(string declaration)
    {
      this.ParseDeclaration(declaration);
    }

    /// <summary>
    /// Returns null, with all fields cleared, when prefix or uri is null or empty. Example: ("a",
    /// "u") gives xmlns:a="u".
    /// </summary>
    public string BuildDeclaration(string prefix, string uri)
    {
      this.ClearValues();
      bool flag = prefix != null && uri != null && !TextHelper2.Matches<string, string>(prefix, "", 205, 250) && !TextHelper2.Matches<string, string>(uri, "", 98, 85);
      if (!flag)
      {
        return null;
      }
      this.Prefix = prefix;
      this.Uri = uri;
      string[] parts = new string[5];
      parts[0] = "xmlns:";
      parts[1] = prefix;
      parts[2] = "=\"";
      parts[3] = uri;
      parts[4] = "\"";
      this.Declaration = MelmeTro.ScpportOps.DownloadFile.JoinStrings(parts, 5, 58);
      return this.Declaration;
    }

    private void ClearValues()
    {
      this.Prefix = null;
      this.Uri = null;
      this.Declaration = null;
    }

    public void ParseDeclaration(string text)
    {
      this.ClearValues();
      bool flag = text != null && !TextHelper2.Matches<string, string>(text, "", 846, 889);
      if (!flag)
      {
        return;
      }
      int length = EncodeStream.GetStringLength<string>(text, 251, 204);
      // Only text starting with "xmlns:" and longer than six characters is parsed. Otherwise all
      // fields stay null.
      flag = length > 6 && TextHelper2.Matches<string, string>(TextCodec.Substring(text, 0, 6), "xmlns:", 126, 73);
      if (!flag)
      {
        return;
      }
      bool inPrefix = true;
      for (int pos = 6; pos < length; pos++)
      {
        char ch = DotStuffedReader.CharAt<string>(text, pos, '\u0001', 17);
        if (ch == '=')
        {
          if (pos + 1 < length && DotStuffedReader.CharAt<string>(text, pos + 1, 'ˁ', 721) == '"')
          {
            // Skips the opening quote and shortens the scan by one, so a closing quote in the last
            // position is left out of Uri. Example: xmlns:Ab="u" gives prefix "ab" and uri "u".
            pos++;
            length--;
          }
          inPrefix = false;
        }
        else if (inPrefix)
        {
          if (this.Prefix == null)
          {
            this.Prefix = "";
          }
          // The prefix is lowercased, and only ASCII letters and digits are kept. Any other
          // character ends the scan.
          if (ch >= 'A' && ch <= 'Z')
          {
            this.Prefix = MelmeTro.BeldeVio.Profile.ToStringOf<object, object>(this.Prefix, (char)(ch + 32), 858, 855);
          }
          else if ((ch >= 'a' && ch <= 'z') || (ch >= '0' && ch <= '9'))
          {
            this.Prefix = MelmeTro.BeldeVio.Profile.ToStringOf<object, object>(this.Prefix, ch, 813, 800);
          }
          else
          {
            break;
          }
        }
        else
        {
          if (this.Uri == null)
          {
            this.Uri = "";
          }
          this.Uri = MelmeTro.BeldeVio.Profile.ToStringOf<object, object>(this.Uri, ch, 383, 370);
        }
      }
      // If the scan stopped before '=' or found no URI characters, everything is cleared rather
      // than left half-filled.
      if (this.Prefix != null && this.Uri != null)
      {
        string[] parts = new string[5];
        parts[0] = "xmlns:";
        parts[1] = this.Prefix;
        parts[2] = "=\"";
        parts[3] = this.Uri;
        parts[4] = "\"";
        this.Declaration = string.Concat(parts);
      }
      else
      {
        this.ClearValues();
      }
    }
  }
}
