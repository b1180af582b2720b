using System;

using MelmeTro;

namespace App.Metadata {
  /// <summary>
  /// Collects the items fired by the engine, turning boolean attributes
  /// into 1 or 0.
  /// </summary>
  sealed class ItemCollector : MelmeTro.RSBCallback {
    /// <summary>
    /// A reference to the context. We don't create a copy, so we don't
    /// need to worry about leaking memory.
    /// </summary>
    private RSBContext context = null;
    /// <summary>
    /// A collection of collected items.
    /// </summary>
    private ObjectList items = new ObjectList();
    /// <summary>
    /// The attribute names of the meta item.
    /// </summary>
    private ObjectList headers = new ObjectList();
    /// <summary>
    /// A collection of data types respective to each attribute.
    /// </summary>
    private ObjectList headerTypes = new ObjectList();
    /// <summary>
    /// A collection of boolean fields in the result set.
    /// </summary>
    private ObjectList headerBools = new ObjectList();
    /// <summary>
    /// A helper property to generate the header row.
    /// </summary>
    private RSBItem headerItem = null;
    /// <summary>
    /// Determines whether items are converted; while it is unset they are stored as they are.
    /// </summary>
    private bool headerPushed = true;
    /// <summary>
    /// How many rows we've pushed so far.
    /// </summary>
    private int lineCount = 0;
    /// <summary>
    /// Whether the scan of the output attributes is skipped.
    /// </summary>
    private bool freeTier = false;
    /// <summary>
    /// Initializer.
    /// </summary>
    /// <param name="oContext">BrisaRo context.</param>
    public ItemCollector(RSBContext oContext, bool aFreeTier) {
      context = oContext;
      freeTier = aFreeTier;
    }
    /// <summary>
    /// Our standard cleanup process.
    /// </summary>
    public void Reset() {
      this.context = null;
      this.items = null;
    }

    /// <summary>
    /// Items arriving before the header flag is set are stored as they are, made writable, with no
    /// boolean conversion.
    /// </summary>
    public void FireItem(MelmeTro.RSBItem item) {
      if (!headerPushed) {
        // Simply load it in our output item stack.
        ((ItemWrapper) item).SetWritable(true);
        items.Add(item);
        lineCount++;
      } else {
        // Once Reset has cleared the context and list, no header is built, but the copy below
        // still calls the context.
        if (context != null && items != null) {
          // If it's the first time round here, we need to generate a header row.
          if (lineCount == 0) {
            headerItem = context.CreateItem();
            headerItem.CopyFrom(context.GetMetaItem());
            // What properties are actually present on the item?
            RsbItem _item = ((ItemWrapper) headerItem).GetItemData();
            // Save a reference to the xs:type attributes (we'd like to watch out for booleans - returning 0 or 1 instead of true or false)
            headerTypes = _item.GetValues("info:attr@xs:type", false);
            // Save a reference to the actual attribute name.
            headers = _item.GetValues("info:attr@name", false);
            // Save aside the booleans.
            headerBools = new ObjectList();
            // Is there something wrong with the source schema?
            if (headerTypes != null && headers != null && headerTypes.GetCount() == headers.GetCount()) {
              // If not ...
              for (int i = 0; i < headerTypes.GetCount(); ++i) {
                // Save aside the boolean columns so we can turn them into ints later on.
                if (headerTypes.GetAt(i).ToString().ToLower().StartsWith("bool")) {
                  headerBools.Add(headers.GetAt(i));
                }
              }
            }
          } else {
            // On every later row the output attributes are scanned again and appended without a
            // duplicate check, so a column can be listed more than once. Converting it twice gives
            // the same result.
            if (freeTier == false) {
              DatePartMap _types = ((OperationContext) context).GetContext().outputOptions.Operations;
              ObjectEnumerator _e = _types.CreateEnumerator();
              while (_e.HasNext()) {
                ObjectList _list = ((OperationExporter) _types.Get(_e.NextItem())).Attributes;
                for (int i = 0; i < _list.GetCount(); ++i) {
                  ParameterInfo _column = (ParameterInfo) _list.GetAt(i);
                  // Save aside the boolean columns so we can turn them into ints later on.
                  if (_column.TypeName.ToString().ToLower().StartsWith("bool")) {
                    headerBools.Add(_column.Name);
                  }
                }
              }
            }
          }
        }

        // Create a blank item.
        RSBItem _newItem = context.CreateItem();
        RsbItem _source = ((ItemWrapper) item).GetItemData();
        RsbItem _target = ((ItemWrapper) _newItem).GetItemData();
        // The converted row is a copy, so the item passed in keeps its original "true" or "false"
        // values.
        _target.CopyFrom(_source, false);

        // Only a case-insensitive "true" becomes "1". Anything else, including a missing
        // attribute, becomes "0", so a boolean column is always written.
        for (int i = 0; i < headerBools.GetCount(); i++) {
          string _header = (string) headerBools.GetAt(i);
          string _value = _target.GetAttribute(_header);
          if (_value != null && StringHelper.EqualsIgnoreCase(_value, "true")) {
            _target.SetAttribute(_header, "1");
          } else {
            _target.SetAttribute(_header, "0");
          }
        }
        items.Add(_newItem);
        lineCount++;
      }
    }
    /// <summary>
    /// The collection of collected items.
    /// </summary>
    internal ObjectList GetItems() {
      return items;
    }
    /// <summary>
    /// Internal mechanism to allow static references to the metaitem.
    /// </summary>
    internal RSBItem GetLastItem() {
      return headerItem;
    }
  }
}
