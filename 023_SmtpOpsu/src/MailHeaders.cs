/*
 * Splits and joins mail header text. ParseHeaders cuts the source at CRLF and glues continuation
 * lines, which start with space or tab, onto the line before. It then splits each logical line at
 * the first colon outside double quotes into a name/value HostEndpoint. FormatHeaders writes such
 * a list back as "Name: value" lines. UnfoldHeader removes the CRLF from folded lines.
 * GetHeaderName and GetHeaderValue split a single raw line.
 */
using System;
using System.Collections;
using System.Net;

namespace SmtpOpsu
{
  internal sealed class MailHeaders
  {
    private string text = "";
    private RsaPublicKey.HeaderContainer headers;

    private static bool IsWhitespace(char fg)
    {
      bool fh = fg == ' ' || fg == '\t';
      return fh;
    }

    internal MailHeaders()
    {
      this.headers = new RsaPublicKey.HeaderContainer();
      this.text = new string((char[])"".ToCharArray());
      object object2 = new ExtendedArrayList();
      this.headers.Headers = object2 as ExtendedArrayList;
    }

    /// <summary>
    /// Returns "" for null, empty or continuation lines, which begin with whitespace. Otherwise it
    /// returns the text before the first ':', or the whole line if there is no colon. For example,
    /// "Subject: Hi" gives "Subject".
    /// </summary>
    internal static string GetHeaderName(string b)
    {
      if (b == null || LimitedStream.GetStringLength<string>(b, 818, 827) == 0 || MailHeaders.IsWhitespace(BufferFrame.ReadCharAt<string>(b, 0, 953, 927)))
        return "";
      int num = Rc4Unsupported.IndexOfChar<string>(b, ':', 20, 'v');
      if (num == -1)
        num = LimitedStream.GetStringLength<string>(b, 45, 36);
      return (string) CertificateCodec.SubstringRange(b, 0, num);
    }

    /// <summary>
    /// A continuation line is returned whole. Otherwise ": " is preferred and two characters are
    /// skipped. If that is missing, a bare ':' skips one character, so "To:a" gives "a" and "To: a"
    /// gives "a". A line with no colon at all gives "".
    /// </summary>
    internal static string GetHeaderValue(string B)
    {
      if (B == null || LimitedStream.GetStringLength<string>(B, 958, 951) == 0 || MailHeaders.IsWhitespace(BufferFrame.ReadCharAt<string>(B, 0, 772, 802)))
        return (string) CertificateCodec.SubstringFrom(B, 0);

      int num = XOAuth2Mechanism.IndexOfText<string, string>(B, ": ", 'ͬ', 849);
      if (num == -1)
      {
        num = Rc4Unsupported.IndexOfChar<string>(B, ':', 582, 'Ȥ');
        return num == -1 ? "" : (string) CertificateCodec.SubstringFrom(B, num + 1);
      }

      return (string) CertificateCodec.SubstringFrom(B, num + 2);
    }

    public static void ParseHeaders(ExtendedArrayList a, string b)
    {
      MailHeaders.ParseHeaders(a, b, (string[])null);
    }

    /// <summary>
    /// When errors is given, its first slot receives a message for each line without a colon. That
    /// line is then dropped, so a later bad line overwrites the message.
    /// </summary>
    public static void ParseHeaders(ExtendedArrayList list, string source, string[] errors)
    {
      Rc5Cipher.ClearList<ArrayList>(list, 806, 'Ϳ');
      if (source == null || LimitedStream.GetStringLength<string>(source, 158, 151) == 0)
        return;
      int index1 = 0;
      while (index1 < source.Length)
      {
        string s = "";
        // Collects one logical line. The CRLF before a line that starts with space or tab is kept
        // inside s, and the loop continues. Any other CRLF ends the logical line.
        while (index1 < LimitedStream.GetStringLength<string>(source, 718, 711))
        {
          int lineEnd = RandomKeyEncryptor.IndexOfText<string, string>(source, "\r\n", index1, 742, 652);
          if (lineEnd == -1)
          {
            int start = index1;
            index1 = LimitedStream.GetStringLength<string>(source, 376, 369);
            s = ContentTypeInfo.ConcatStrings<string, string>(s, CertificateCodec.SubstringFrom(source, start), 281, 291);
            break;
          }
          s = ContentTypeInfo.ConcatStrings<string, string>(s, CertificateCodec.SubstringRange(source, index1, lineEnd), 515, 569);
          index1 = lineEnd + 2;
          if (index1 == LimitedStream.GetStringLength<string>(source, 468, 477) || !MailHeaders.IsWhitespace(BufferFrame.ReadCharAt<string>(source, index1, 953, 927)))
            break;
          s = ContentTypeInfo.ConcatStrings<string, string>(s, "\r\n", 660, 686);
        }

        // An empty physical line, such as the blank line after the headers, produces no entry.
        if (LimitedStream.GetStringLength<string>(s, 204, 197) == 0)
          continue;

        int index2 = 0;
        bool flag = false;
        // Colons inside double quotes are skipped, so a quoted name containing ':' is not split
        // there.
        while (index2 < LimitedStream.GetStringLength<string>(s, 832, 841))
        {
          char c = BufferFrame.ReadCharAt<string>(s, index2, 617, 591);
          if (c == '"')
            flag = !flag;
          if (c == ':' && !flag)
            break;
          ++index2;
        }

        if (index2 >= LimitedStream.GetStringLength<string>(s, 825, 816))
        {
          if (errors != null)
            errors[0] = SecurityContext.JoinStrings<string, string, string>("Invalid header line '", s, "'.", 639, 'ȫ');
        }
        else
        {
          string name = TextNormalizer.H<string>(CertificateCodec.SubstringRange(s, 0, index2++), 832, 796) as string;
          while (index2 < LimitedStream.GetStringLength<string>(s, 651, 642) && MailHeaders.IsWhitespace(s[index2]))
            ++index2;
          // Whitespace after the colon is skipped, and the rest is trimmed at both ends.
          string value = CertificateCodec.SubstringFrom(s, index2).Trim();

          // An empty name adds the value to the previous entry when one exists.
          if (name.Length == 0 && list.Count > 0)
            ((HostEndpoint) list.GetLast()).AppendValue(value);
          else
            list.AddItem(new HostEndpoint(name, value));
        }
      }
    }

    /// <summary>
    /// Each entry becomes name + ":" + " " + value + CRLF, so {To, a} gives "To: a\r\n". An entry
    /// with an empty name gives " value\r\n", which is the form of a folded continuation line.
    /// </summary>
    public static string FormatHeaders(ExtendedArrayList a)
    {
      string result = "";
      int index = 0;

      while (index < a.GetSize())
      {
        HostEndpoint entry = (HostEndpoint) a.GetAt(index);

        if (LimitedStream.GetStringLength<string>(entry.GetName3(), 200, 193) > 0)
          result = SecurityContext.JoinStrings<string, string, string>(result, entry.GetName3(), ":", 497, 'ƥ');
        result = CipherUtilities.ConcatToString<string, string, string, string>(result, " ", entry.GetValue(), "\r\n", 'Ğ', 'ţ');

        ++index;
      }
      return result;
    }

    /// <summary>
    /// Linear scan that stops at the first entry whose MatchesName accepts b.
    /// </summary>
    public static bool ContainsHeader(ExtendedArrayList a, string b)
    {
      int index = 0;
      while (index < a.GetSize())
      {
        if (((HostEndpoint) a.GetAt(index)).MatchesName(b))
          return true;

        ++index;
      }
      return false;
    }

    /// <summary>
    /// A CRLF followed by space or tab is dropped, and the whitespace stays, so "A\r\n B" becomes
    /// "A B". A CRLF before any other character is kept. A CRLF at the very end of the string is
    /// dropped.
    /// </summary>
    public static string UnfoldHeader(string b)
    {
      string result = "";
      int index = 0;

      while (index < b.Length)
      {
        int num = RandomKeyEncryptor.IndexOfText<string, string>(b, "\r\n", index, 108, 6);
        if (num < 0)
        {
          result = ContentTypeInfo.ConcatStrings<string, string>(result, CertificateCodec.SubstringFrom(b, index), 524, 566);
          index = LimitedStream.GetStringLength<string>(b, 50, 59);
        }
        else
        {
          result = ContentTypeInfo.ConcatStrings<string, string>(result, CertificateCodec.SubstringRange(b, index, num), 335, 373);
          index = num + 2;

          if (index < LimitedStream.GetStringLength<string>(b, 69, 76) && !MailHeaders.IsWhitespace(BufferFrame.ReadCharAt<string>(b, index, 746, 716)))
            result = result + "\r\n";
        }
      }
      return result;
    }

    internal static IPAddress GetAddress<T>(T endpoint, int key1, int key2) where T : IPEndPoint
    {
      return endpoint.Address;
    }

    internal sealed class UriHolder
    {
      internal System.Uri Uri;

      internal UriHolder()
      {
      }
    }

    internal sealed class ParseState
    {
      internal int startIndex;
      internal int endIndex;
      internal char[] chars;
      internal string text;
    }
  }
}
