namespace App.Metadata {
  /// <summary>
  /// Describes an item together with its key, value and source.
  /// </summary>
  sealed class ItemDescriptor {
    /// <summary>
    /// Key, Value, Source and Item are public fields set by callers; the constructor leaves them
    /// all null.
    /// </summary>
    public string Key;
    public string Value;
    public DatePartMap Source;
    public ResultItem Item;
    public ItemDescriptor() {
    }
  }
}
