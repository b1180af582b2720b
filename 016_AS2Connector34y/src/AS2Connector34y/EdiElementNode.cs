using System.Collections;

namespace AS2Connector34y  
{
  /// <summary>Element definition node with child nodes and items.</summary>
  internal sealed class EdiElementNode : EdiNodeBase
  {
    #region Members

    private HeaderEntry nameText;

    private HeaderEntry text;

    private int index;

    private int depth;

    private int level;

    private SegmentArrayList items;

    private MelmeTro.As2connectorOps.LocalSettings.SettingsState state;
    #endregion

    #region Constructors

    /// <summary>Constructs a new <see cref="EdiElementNode" />.</summary>
    public EdiElementNode()
    {
      state = new MelmeTro.As2connectorOps.LocalSettings.SettingsState();
      state.Left = new HeaderEntry();
      nameText = new HeaderEntry();
      text = new HeaderEntry();
      state.Right = new HeaderEntry();
      items = new SegmentArrayList();
      g = new SegmentArrayList();
      // Index, depth, sequence and level all start at 1.
      index = 1;
      depth = 1;
      base.p = false;
      state.Step = 1;
      level = 1;
    }

    #endregion

    #region Public Methods

    public string GetTagName() 
    {
      string value = state.Right.b();
      return value;
    }

    public void SetTagName(string value) 
    {
      state.Right.L(value);
    }

    public string GetValue() 
    {
      string value = state.Left.b();
      return value;
    }

    public void SetValue(string value) 
    {
      state.Left.L(value);
    }

    public string GetCharsetName() 
    {
      string value = nameText.b();
      return value;
    }

    public void SetName(string value) 
    {
      nameText.L(value);
    }

    public string GetText() 
    {
      string value = text.b();
      return value;
    }

    public void SetText(string value) 
    {
      text.L(value);
    }

    public bool IsEnabled() 
    {
      bool value = base.p;
      return value;
    }

    /// <summary>Sets the enabled flag from a boolean text value.</summary>
    /// <param name="value">"1", "yes" or "true" to enable; "0", "no" or "false" to disable.</param>
    /// <exception cref="ConnectorException2">If the value is not a recognized boolean value.</exception>
    public void ParseBooleanValue(string value) 
    {
      // Input is normalised before matching, so case and padding variants of the listed words are
      // recognised; anything else throws 202.
      HeaderEntry buffer = new HeaderEntry();
      buffer.L(value);
      buffer.O();
      buffer.V();
      if (buffer.b("1") || buffer.b("yes") || buffer.b("true")) {
        base.p = true;
      } else if (buffer.b("0") || buffer.b("no") || buffer.b("false")) {
        base.p = false;
      } else {
        throw new ConnectorException2(202, "Error parsing boolean value.");
      }
    }

    public int GetDnName() 
    {
      int value = state.Step;
      return value;
    }

    public void SetSequenceNumber(int value) 
    {
      state.Step = value;
    }

    public int GetIndex() 
    {
      int value = index;
      return value;
    }

    public void SetIndex(int value) 
    {
      index = value;
    }

    public int GetDepth() 
    {
      int value = depth;
      return value;
    }

    public void SetDepth(int value) 
    {
      depth = value;
    }

    public int GetLevel() 
    {
      int value = level;
      return value;
    }

    public void SetLevel(int value) 
    {
      level = value;
    }

    /// <summary>Determines whether any child nodes have been added.</summary>
    /// <returns><b>True</b> if there are child nodes; otherwise <b>false</b>.</returns>
    public bool HasChildren() 
    {
      bool value = g.CountItems() > 0;
      return value;
    }

    /// <summary>Gets the number of child nodes.</summary>
    /// <returns>Number of child nodes.</returns>
    public int GetChildCount() 
    {
      int count = g.CountItems();
      return count;
    }

    /// <summary>Gets the child node at the given index.</summary>
    /// <param name="position">Zero-based index of the child.</param>
    /// <returns>The child node, or null if the index is out of range.</returns>
    public EdiElementNode GetChild(int position)
    {
      EdiElementNode child;
      // Out-of-range positions return null instead of throwing.
      if (position < 0 || position >= g.CountItems()) {
        child = null;
      } else {
        child = (EdiElementNode) g.Get(position);
      }
      return child;
    }

    /// <summary>Adds the given child node.</summary>
    /// <param name="child">Child node to add.</param>
    public void AddChild(EdiElementNode child) 
    {
      nsoftware.Sys.Internal.Public.AdapterInfo.w<object, ArrayList>(g, child, 517, 630);
      // Adding a child clears the tag name.
      state.Right.A();
    }

    /// <summary>Adds the given item.</summary>
    /// <param name="item">Item to add.</param>
    public void AddItem(Na item) 
    {
      nsoftware.Sys.Internal.Public.AdapterInfo.w<object, ArrayList>(items, item, 272, 355);
    }

    /// <summary>Gets the number of items.</summary>
    /// <returns>Number of items.</returns>
    public int GetItemCount() 
    {
      int count = items.CountItems();
      return count;
    }

    /// <summary>Gets the item at the given index.</summary>
    /// <param name="position">Zero-based index of the item.</param>
    /// <returns>The item, or null if the index is out of range.</returns>
    public Na GetItem(int position) 
    {
      Na item;
      // Out-of-range positions return null instead of throwing.
      if (position < 0 || position >= items.CountItems()) {
        item = null;
      } else {
        item = (Na) items.Get(position);
      }
      return item;
    }
    #endregion
  }
}
