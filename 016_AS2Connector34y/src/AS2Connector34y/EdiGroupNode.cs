using System.Collections;

namespace AS2Connector34y  
{
  /// <summary>Group definition node.</summary>
  internal sealed class EdiGroupNode : EdiNodeBase
  {
    public EdiGroupNode()
    {
      context.Context = new HeaderEntry();
      N = new HeaderEntry();
      items = new SegmentArrayList();
    }

    public string GetKey() 
    {
      string value = context.Context.b();
      return value;
    }

    public void SetKey(string value) 
    {
      context.Context.L(value);
    }

    public string GetLabel() 
    {
      string value = N.b();
      return value;
    }

    public void SetLabel(string value) 
    {
      N.L(value);
    }

    /// <summary>Gets the item by index.</summary>
    /// <returns>The item.</returns>
    public Nj GetItemAt(int position)
    {
      // No range check is made here, unlike the element node getters.
      object item = (Nj) items.Get(position);
      return item as Nj;
    }

    /// <summary>Gets the item count.</summary>
    /// <returns>Item count.</returns>
    public int GetCount() 
    {
      int count = items.CountItems();
      return count;
    }

    /// <summary>Sets the items.</summary>
    /// <param name="list">Items to set.</param>
    public void SetItems(SegmentArrayList list) 
    {
      // The list is kept as given, not copied, so later changes by the caller show through this
      // node.
      items = list;
    }

    /// <summary>Sets the lookup table.</summary>
    /// <param name="lookup">Table to set.</param>
    public void SetLookup(Hashtable lookup) 
    {
      context.Attributes = lookup;
    }

    /// <summary>Gets the entry stored under the given key.</summary>
    /// <returns>The entry, or null if there is none.</returns>
    public Nr LookupByKey(string key)
    {
      // Returns null for an unknown key; calling it before SetLookup relies on the lookup table
      // being set.
      Nr entry = (Nr) context.Attributes[key];
      return entry;
    }
    #region Members
    private SegmentArrayList items;
    #endregion

    private RandomAccessFile.FileContext context;
  }
}
