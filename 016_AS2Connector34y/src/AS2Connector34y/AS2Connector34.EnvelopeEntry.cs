/*
 * Parses header parameter text such as `a=1; b="x;y"` into a SegmentArrayList of HeaderParameter
 * items and answers case-insensitive lookups on that list. ParseParameters makes three passes: a
 * character scan that splits name=value pairs, a merge pass that joins numbered segments such as
 * `title*0`, `title*1` into one item, and a decode pass that percent-decodes values marked as
 * extended. Each item keeps its name in info.Host, the value's charset in info.Domain, a second
 * quoted field in info.Realm, and info.IsEnabled as the "decode me" flag.
 */
using System;

namespace AS2Connector34y
{
internal sealed class HeaderParameter
{
  private string value;

  private DsaPublicKeySpec.ConfigEntry info;

  /// <summary>
  /// Trims spaces and tabs from both ends of chars[start, end), then optionally drops one leading
  /// and one trailing double quote, each checked on its own; for example `  "abc" ` gives abc and
  /// `"abc` gives abc.
  /// </summary>
  private static string TrimRange(char[] chars, int start, int end, bool trimSpaces, bool trimQuotes)
  {
    string result = default;
    if (trimSpaces)
    {
      while (start < chars.Length && !(chars[start] != ' ' && chars[start] != '\t'))
        start += 1;
      while (end > start && !(chars[end - 1] != ' ' && chars[end - 1] != '\t'))
        end -= 1;
    }

    if (trimQuotes)
    {
      if (start < end && chars[start] == '"')
        start += 1;
      if (start < end && chars[end - 1] == '"')
        end -= 1;
    }

    result = new string(chars, start, end - start);
    return result;
  }

  public static SegmentArrayList ParseList(string text)
  {
    SegmentArrayList list = ParseParameters(text, ';');
    return list;
  }

  /// <summary>
  /// Turns the text into Latin bytes, replaces each %XX with the byte it encodes, and decodes the
  /// collected bytes with the given charset, so `a%20b` in a single-byte charset becomes "a b".
  /// </summary>
  private static string PercentDecode(string text, string charset, string language)
  {
    string result;
    byte[] bytes;
    ByteBuffer buffer;
    int i = default;
    byte num;
    bytes = CertificateCodec.EncodeLatin(text);
    buffer = new ByteBuffer();
    buffer.SetEncoding(charset);
    for (i = 0; i < bytes.Length;)
    {
      num = bytes[i++];
      if (num == '%' && i + 1 < bytes.Length)
      {
        num = MultiFormatCodec.HexDecodeByte(bytes, i);
        // Skips the two hex digits; a '%' near the end of the text is kept as it is.
        i += 2;
      }

      buffer.AppendInt32((int)num);
    }

    result = buffer.DecodeText();
    return result;
  }

  /// <summary>
  /// In state 0 the scanner collects a name up to '='; in state 1 it collects a value up to the
  /// separator, ignoring separators between double quotes.
  /// </summary>
  public static SegmentArrayList ParseParameters(string text, char separator)
  {
    SegmentArrayList list = new SegmentArrayList();
    int state = 0, i = 0, k = 0;
    string n = "", v = "";
    bool q = false;
    char[] s = new char[0];
    if (text != null && text.Length > 0)
      s = text.ToCharArray();
    k = i = 0;
    while (k < s.Length)
    {
      char c = s[k];
      switch (state)
      {
        case 0:
          {
            // Text that reaches a ';' without an '=' is dropped, so a bare token yields no item.
            if (c == ';')
            {
              i = k + 1;
            }
            else if (c == '=')
            {
              n = TrimRange(s, i, k, true, false);
              i = k + 1;
              state = 1;
            }

            break;
          }

        case 1:
          {
            // The quotes stay in the slice; only the outer pair is removed later by TrimRange.
            if (c == '"')
            {
              q = !q;
            }
            else if ((c == separator) & !q)
            {
              v = TrimRange(s, i, k, true, true);
              list.AddItem(new HeaderParameter(n, v));
              i = k + 1;
              state = 0;
            }

            break;
          }
      }

      k += 1;
    }

    // The last value has no trailing separator, so it is flushed here; a trailing name with no '='
    // produces nothing.
    if (state == 1)
    {
      v = TrimRange(s, i, k, true, true);
      list.AddItem(new HeaderParameter(n, v));
    }

    string prefix = "", suffix = "", u = "";
    HeaderParameter previous = null;
    int index = 0;
    while (index < list.CountItems())
    {
      HeaderParameter item = (HeaderParameter)list.GetAt(index);
      n = item.GetName();
      v = item.GetValue();
      // Example: `title*0*=utf-8''a%20` then `title*1*=b`: the first item becomes "title" with
      // prefix "title*", charset utf-8 and value a%20. The second matches the prefix, so its value
      // is appended, giving a%20b, and it is removed.
      int segmentPos = n.IndexOf("*0", StringComparison.Ordinal);
      if (segmentPos > 0)
      {
        prefix = CertificateCodec.SliceString(n, 0, segmentPos + 1);
        previous = item;
        item.SetName(CertificateCodec.SliceString(n, 0, segmentPos));
      }

      if (n.EndsWith("*", StringComparison.Ordinal))
      {
        if (segmentPos < 0)
          item.SetName(CertificateCodec.SliceString(n, 0, n.Length - 1));
        int firstQuote = v.IndexOf('\'');
        int secondQuote = v.IndexOf('\'', firstQuote + 1);
        // A charset is taken only when it is non-empty (firstQuote > 0) and a second quote
        // follows.
        if (firstQuote > 0 & secondQuote > firstQuote)
        {
          suffix = CertificateCodec.SliceString(v, 0, firstQuote);
          u = CertificateCodec.SliceString(v, firstQuote + 1, secondQuote);
          v = CertificateCodec.SkipChars(v, secondQuote + 1);
          item.info.Domain = suffix;
          item.info.Realm = u;
        }

        item.info.IsEnabled = true;
        item.SetValue(v);
      }

      if (previous != null & segmentPos < 0)
      {
        if (n.StartsWith(prefix, StringComparison.Ordinal))
        {
          previous.SetValue(previous.GetValue() + v);
          list.DeleteAt(index);
        }
        else
        {
          previous = null;
          prefix = "";
        }

        // Cancels the increment below, so this index is examined again: after a delete it holds
        // the next item; otherwise it holds the same item, now with no pending segment run.
        index -= 1;
      }

      index += 1;
    }

    // Decoding runs after merging, so the joined segments are decoded together with the charset
    // taken from the first segment.
    index = 0;
    while (index < list.CountItems())
    {
      HeaderParameter item = (HeaderParameter)list.GetAt(index);
      if (item.info.IsEnabled)
      {
        item.DecodeValue();
      }

      index += 1;
    }

    return list;
  }

  public static bool ContainsName(SegmentArrayList list, string name)
  {
    int i = 0;
    while (i < list.CountItems())
    {
      HeaderParameter item = (HeaderParameter)list.GetAt(i);
      if (item.MatchesName(name))
      {
        return true;
      }

      i += 1;
    }

    return false;
  }

  /// <summary>
  /// Returns the value of the first matching item, or "" when none matches, so a missing name and
  /// an empty value look the same.
  /// </summary>
  public static string FindValue(SegmentArrayList list, string name)
  {
    int i = 0;
    while (i < list.CountItems())
    {
      HeaderParameter item = (HeaderParameter)list.GetAt(i);
      if (item.MatchesName(name))
      {
        return item.GetValue();
      }

      i += 1;
    }

    return "";
  }

  /// <summary>
  /// IsEnabled starts false, so DecodeValue leaves the value untouched unless the merge pass marks
  /// the item.
  /// </summary>
  public HeaderParameter(string name, string value)
      : base()
  {
    this.info.Host = "";
    this.value = "";
    this.info.IsEnabled = false;
    this.info.Host = name;
    this.value = value;
  }

  public void SetName(string name)
  {
    this.info.Host = name;
  }

  public string GetName()
  {
    string result = default;
    result = this.info.Host;
    return result;
  }

  public void SetValue(string text)
  {
    this.value = text;
  }

  public string GetValue()
  {
    string result = default;
    result = this.value;
    return result;
  }

  public bool MatchesName(string name)
  {
    bool result = default;
    result = CertificateCodec.EqualsIgnoreCase(name, this.info.Host);
    return result;
  }

  public override string ToString()
  {
    return this.info.Host + "=\"" + this.value + "\"";
  }

  private void DecodeValue()
  {
    if (this.info.IsEnabled)
      this.value = PercentDecode(this.value, this.info.Domain, this.info.Realm);
  }

  internal sealed class UIntPair
  {
    internal uint First;

    internal uint Second;
  }

  internal sealed class HolderWrapper
  {
    internal ObjectHashtable Table;
  }

  internal struct BufferState
  {
    internal byte[] Bytes;

    internal ulong Offset;
  }
}
}
