/*
 * Wraps a regular-expression pattern with options built from an integer flag set, and offers
 * matching, cursor-based replacement and a file timestamp lookup. The constructor fills the shared
 * state that Matches and Prepare both pass to their helper calls. ApplyPattern chains
 * construction, Prepare and the cursor's Expand.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using MelmeTro.SftpconnectorOps;

namespace SFTPConnector10U
{
  internal sealed class ParseDate
  {
    private CertStore.RegexState state;

    public ParseDate(string pattern)
      : this(pattern, 0)
    {
    }

    public ParseDate(string pattern, int flags)
    {
      this.state.W = RegexOptions.None;
      this.state.D = "";
      this.state.W = RegexOptions.None;
      // Bit 1 takes precedence over bit 2, so flags 3 gives Singleline without Multiline, while
      // flags 5 gives Singleline plus IgnoreCase.
      if ((flags & 1) == 1)
        this.state.W = this.state.W | RegexOptions.Singleline;
      else if ((flags & 2) == 2)
        this.state.W = this.state.W | RegexOptions.Multiline;
      if ((flags & 4) == 4)
        this.state.W = this.state.W | RegexOptions.IgnoreCase;
      // CultureInvariant is added for every flag value, so flags 0 yields only this option.
      this.state.W = this.state.W | RegexOptions.CultureInvariant;
      this.state.D = pattern;
    }

    public bool Matches(string input)
    {
      return ProtocolException.IsPatternMatch<string, string>(input, this.state.D, this.state.W, '\u0317', 835);
    }

    public MatchCursor Prepare(string input)
    {
      return new MatchCursor(input, SftpUpload.MatchPattern<string, string>(input, this.state.D, this.state.W, 413, '\u019C'));
    }

    public static string ApplyPattern(string input, string pattern, string replacement)
    {
      ParseDate parser = new ParseDate(pattern, 0);
      MatchCursor cursor = parser.Prepare(input);
      string str;
      // With no match, the input is returned unchanged; otherwise the replacement is expanded
      // against the current match.
      if (!cursor.HasCurrent())
        str = input;
      else
        str = cursor.Expand(replacement);
      return str;
    }

    internal static DateTime GetFileTimestamp<T0>(T0 path, int first, int second) where T0 : class
    {
      DateTime dateTime = default(DateTime);
      int[] lookup = CertificateEntry.lookupTable;
      byte[] scratch = Packet.Scratch;
      byte[] cached = AttributeValueSet.CachedBytes;
      int counter = 0;
      // The starting step comes from a shared table byte, so which branches run depends on that
      // table's contents.
      int step = scratch[0] - 152;
      while (true)
      {
        switch (step)
        {
          case 0:
          case 6:
          case 9:
            step = 5;
            break;
          case 1:
          case 2:
            dateTime = default(DateTime);
            step = 8;
            break;
          case 3:
          case 4:
            counter = 0;
            step = scratch[0] - 152;
            break;
          case 5:
            // The file's last write time is read only when (first ^ second) - 6 equals the
            // counter; for example, first 3 and second 5 give 0, which matches a counter of 0.
            step = ((first ^ second) - 6 ^ counter) == 0 ? 11 : 1;
            break;
          case 7:
            return dateTime;
          case 8:
            ++counter;
            step = cached[320] - 181;
            break;
          case 11:
            // The generic path is cast through object to string, so a non-string argument throws
            // an InvalidCastException.
            dateTime = File.GetLastWriteTime((string) (object) path);
            step = 8;
            break;
          default:
            step = lookup[328] - 52869;
            break;
        }
      }
    }

    internal sealed class TransformState
    {
      internal int Start;
      internal int Length;
      internal string Text;
      internal int Index;
      internal HmacBase Source;
      internal ICryptoTransform Transform;

      internal TransformState()
      {
      }
    }
  }
}
