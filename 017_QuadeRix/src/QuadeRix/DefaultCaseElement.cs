/*
 * Represents an rsb:default node, which may only sit inside rsb:select. The constructor checks the
 * parent, WriteTo runs each child node's visitor against the script context, and Compile writes an
 * rsb:default line followed by each child's compiled form. In both cases, children whose
 * pendingValue holds no visitor are skipped. BracketEscaper rewrites single brackets as escaped
 * ones and collapses doubled brackets.
 */
using System;
using System.Collections;
using System.Data.Common;
using MelmeTro;

namespace QuadeRix
{
  internal sealed class DefaultCaseElement : ISyntaxVisitor
  {
    private NodeState state;
    /// <summary>The rsb:default node this element was built from.</summary>
    private struct NodeState
    {
      internal XPathNode Reader;
    }

    /// <summary>
    /// Throws RsbScriptException when the parent's name does not match rsb:select, so a default
    /// placed anywhere else fails as soon as the element is built.
    /// </summary>
    public DefaultCaseElement(XPathNode a)
    {
      state.Reader = a;
      KeywordParser.CreateKeyword(state.Reader.GetParent());
      if (!TextHelper2.Matches<string, string>(state.Reader.GetParent().GetName(), "rsb:select", 856, 879))
      {
        throw new RsbScriptException("rsb:default", TransferPump.ReplaceText<string, string, string>("rsb:default cannot be a child of ", state.Reader.GetParent().GetName(), ".", 'Ϟ', 'ϕ'), state.Reader);
      }
    }

    public void WriteTo(ScriptContext a)
    {
      // Calls Finish and sets the level to this node's position before any child runs.
      a.Finish();
      a.SetLevel(state.Reader.Position);
      ArrayList b = state.Reader.CollectNodes();
      ListCursor g = (ListCursor)(b as UntypedList).GetIterator();
      while (g.HasNext())
      {
        XPathNode c = (XPathNode)g.Next();
        ISyntaxVisitor d = (ISyntaxVisitor)c.pendingValue;
        if (d != null)
        {
          d.WriteTo(a);
        }
      }
    }

    public void Compile(CodeWriter a)
    {
      a.WriteLine("rsb:default").NewLine();
      ArrayList b = state.Reader.CollectNodes();
      ListCursor g = (ListCursor)(b as UntypedList).GetIterator();
      while (g.HasNext())
      {
        XPathNode c = (XPathNode)g.Next();
        ISyntaxVisitor d = (ISyntaxVisitor)c.pendingValue;
        if (d != null)
        {
          d.Compile(a);
        }
      }
    }

    internal static string GetComputerName(char a, char b)
    {
      // Returns the local machine name; the two arguments are not read.
      return Environment.MachineName;
    }
  }

  internal sealed class BracketEscaper
  {
    /// <summary>
    /// Walks the text in overlapping pairs of previous and current character. A lone [ or ] becomes
    /// \[ or \]. A doubled [[ or ]] is consumed as one pair and emits a single bracket at the outer
    /// level, or both brackets when nested, with c tracking the depth. For example, "a[[b]]c" gives
    /// "a[b]c", and "x[y" gives "x\[y".
    /// </summary>
    internal static string EscapeBrackets(string a)
    {
      int b = 0;
      int c = 0;
      string d = "";
      b = 1;
      while (b < a.Length)
      {
        char f = DotStuffedReader.CharAt<string>(a, b - 1, 'K', 91);
        char dj = DotStuffedReader.CharAt<string>(a, b, 'ǅ', 469);
        if (f == '[')
        {
          if (dj == '[')
          {
            d = MelmeTro.BeldeVio.Profile.ToStringOf<object, object>(d, '[', 366, 355);
            ++b;
            if (c++ != 0)
              d = MelmeTro.BeldeVio.Profile.ToStringOf<object, object>(d, '[', 235, 230);
          }
          else
          {
            d = MelmeTro.BeldeVio.Profile.ToStringOf<object, object>(d, '\\', 992, 1005);
            d = MelmeTro.BeldeVio.Profile.ToStringOf<object, object>(d, '[', 708, 713);
          }
        }
        else if (f == ']')
        {
          if (dj == ']')
          {
            d = MelmeTro.BeldeVio.Profile.ToStringOf<object, object>(d, ']', 263, 266);
            ++b;
            if (c-- != 1)
              d = MelmeTro.BeldeVio.Profile.ToStringOf<object, object>(d, ']', 800, 813);
          }
          else
          {
            d = MelmeTro.BeldeVio.Profile.ToStringOf<object, object>(d, '\\', 624, 637);
            d = MelmeTro.BeldeVio.Profile.ToStringOf<object, object>(d, ']', 630, 635);
          }
        }
        else
        {
          d = MelmeTro.BeldeVio.Profile.ToStringOf<object, object>(d, f, 313, 308);
        }
        ++b;
      }
      // When the last pair did not consume the final character, b stops at a.Length and that
      // character is appended unchanged. As a result, a one-character text is returned as it is
      // and an empty text gives "".
      if (b == a.Length)
        d = string.Concat(d, a[a.Length - 1]);
      return d;
    }

    internal sealed class EscapeContext
    {
      internal string Name;
      internal ElementList InputSegment;
      internal ElementList OutputSegment;
      internal string Prefix;
      internal IntList HeaderCell;
      internal IntList FooterCell;
      internal IntList BodyCell;
      internal TextBuffer2 LeftMarker;
      internal TextBuffer2 RightMarker;
      internal bool Enabled;
    }
  }
}
