/*
 * Pairs a schema node (Context) with a value text and a breadcrumb text, for writing one field of
 * an EDI segment. Bind and SetNode set the node and copy its name into the breadcrumb; Write
 * passes node and value to EdiParserBase.WriteField unless both are empty; Clone copies node,
 * value and breadcrumb into a new cursor.
 */
namespace QuadeRix
{
  using System.Collections;
  using System.Collections.Generic;
  using System.Windows.Forms;
  using MelmeTro;
  using System.Timers;

  internal sealed class ValueCursor : EdiNodeBase
  {
    #region Private Fields

    /// <summary>
    /// Holds the node name set by Bind or SetNode, or the text given to AppendText; returned by
    /// GetSerializedText.
    /// </summary>
    private TextBuffer2 breadCrumbTrail;
    private BusMessageBase.ConnectionHolder state;
    #endregion // Fields

    public ValueCursor()
    {
      state = new BusMessageBase.ConnectionHolder();

      state.d = new TextBuffer2();

      breadCrumbTrail = new TextBuffer2();

      Context = null;
    }

    #region Public Member Functions
    public void Attach(SchemaFacet currentSeg)
    {
      Bind(currentSeg, "");
    }

    /// <summary>
    /// A null node resets the breadcrumb here, whereas SetNode with null leaves it unchanged.
    /// </summary>
    public void Bind(SchemaFacet currentSeg, string value)
    {
      this.Context = currentSeg;
      this.state.d.Set(value);
      if (Context != null)
      {
        breadCrumbTrail.Set(((ElementBase)Context).GetName());
      }
      else
      {
        breadCrumbTrail.Reset();
      }
    }

    public string GetSerializedText()
    {
      IEnumerable ret = breadCrumbTrail.GetText();
      return ret as string;
    }

    public void AppendText(string item)
    {
      breadCrumbTrail.Set(item);
    }

    public string GetValue()
    {
      IEnumerable<char> ret = state.d.GetText();
      return (string)ret;
    }

    public void SetValue(string value)
    {
      state.d.Set(value);
    }

    /// <summary>
    /// Returns the first character of the value, or '\0' when the value is empty.
    /// </summary>
    public char GetFirstChar()
    {
      char rc;
      if (state.d.GetLength() > 0)
      {
        rc = state.d.CharAt(0);
      }
      else
      {
        rc = '\0';
      }

      return (rc);
    }

    public int GetLength()
    {
      // Parses the value as an integer through EdiHelpers.ToInt; it is not the character count
      // that GetFirstChar and GetLookupText check.
      int rc = EdiHelpers.ToInt(state.d.GetText());
      return (rc);
    }

    public SchemaFacet GetNode()
    {
      object ret = Context;
      return ret as SchemaFacet;
    }

    public void SetNode(SchemaFacet value)
    {
      Context = value;

      if (Context != null)
      {
        breadCrumbTrail.Set(((ElementBase)Context).GetName());
      }
    }

    public bool IsEmpty()
    {
      // A cursor with no node counts as empty, as does one whose node reports itself empty.
      bool rc = ((Context == null) || Context.IsEmpty());
      return (rc);
    }

    public bool GetLookupText()
    {
      // True when the value text has no characters.
      bool rc = (state.d.GetLength() <= 0);
      return (rc);
    }

    public string GetContent()
    {
      // Turns the node's base index, 0 when there is no node, into a segment name through
      // EdiHelpers.CodeToSegmentName.
      object x = EdiHelpers.CodeToSegmentName(GetChildCount());
      return (x as string);
    }

    public int GetChildCount()
    {
      int rc;

      if (Context == null)
      {
        rc = 0;
      }
      else
      {
        rc = Context.GetBaseIndex();
      }

      return (rc);
    }

    public void Write(EdiDelimiters warnAcc, TextBuffer2 vecList)
    {
      // Writing is skipped only when both the node and the value are empty; a value without a node
      // is still passed to WriteField.
      if (!(IsEmpty() && GetLookupText()))
      {
        EdiParserBase.WriteField(Context, state.d.GetText(), warnAcc, vecList);
      }
    }

    public override object Clone()
    {
      // The copy shares the same node object but gets its own value and breadcrumb buffers, each
      // passed this cursor's buffer through bo.
      EdiNodeBase s = new ValueCursor();
      ((EdiNodeBase)(ValueCursor)(object)s).Context = Context;
      ((ValueCursor)(object)s).state.d.bo(state.d);
      (s as ValueCursor).breadCrumbTrail.bo(breadCrumbTrail);

      EdiNodeBase ret = (ValueCursor)(object)s;
      return ret;
    }
    #endregion

    internal static void SetTabIndex<T0>(T0 control, int tabIndex, short key1, int key2) where T0 : Control
    {
      control.TabIndex = tabIndex;
    }

    internal sealed class DecodeState
    {
      internal int index;
      internal DecodeTable table;
      internal int flags;
      internal char[] chars;
      internal int[] values;
      internal int[][] tables;
      internal int position;
      internal int count;
      internal int mode;
      internal long total;

      internal DecodeState()
      {
      }
    }
  }
}
