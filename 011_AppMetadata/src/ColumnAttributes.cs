using System;

using MelmeTro;

namespace App.Metadata {
  /// <summary>
  /// Exposes the columns set by an update query as attributes.
  /// </summary>
  public class ColumnAttributes : RSBBasicItem {
    /// <summary>
    /// A reference to the calling query.
    /// </summary>
    private CacheDefinition query           = null;
    /// <summary>
    /// The parameters of the query.
    /// </summary>
    private ItemList<NamedValue> columns    = null;
    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="q"></param>
    /// <param name="columns"></param>
    public ColumnAttributes(CacheDefinition q, ItemList<NamedValue> columns) {
      this.query = q;
      this.columns = columns;
    }
    /// <summary>
    /// Interface implementation.
    /// </summary>
    /// <returns></returns>
    public string GetName() {
      string _name = RequestContext.UpdateKey;
      return _name;
    }
    /// <summary>
    /// Interface implementation.
    /// </summary>
    /// <returns></returns>
    public string[] ListAttrs() {
      // A query with neither a FROM nor a query text has no columns to list.
      if (query.GetFrom() == null && query.Query() == null) {
        return new string[0];
      }
      ItemList<string> _list = new ItemList<string>();
      using (ItemEnumerator<ColumnAssignment> _e = query.Statement.Columns.CreateEnumerator()) {
        while (_e.MoveNext()) {
          ColumnAssignment _item = _e.Current;
          _list.Add(_item.Name);
          // A column assigned a literal null is listed twice: once by its name and once as "null:"
          // plus its name.
          if (_item.Value == ColumnValueSpec.Null) {
            _list.Add("null:" + _item.Name);
          }
        }
      }
      return _list.ToArray(typeof(string));
    }
    /// <summary>
    /// Interface implementation.
    /// </summary>
    /// <param name="name"></param>
    /// <param name="value"></param>
    /// <returns></returns>
    public string SetAttr(string name, string value) {
      return null;
    }
    /// <summary>
    /// Interface implementation.
    /// </summary>
    /// <param name="name"></param>
    /// <returns></returns>
    public string GetAttr(string name) {
      // Names are matched without regard to case, and the first matching column wins.
      if ((query.GetFrom() == null && query.Query() == null) || name == null || name.Length == 0) {
        return null;
      }
      using (ItemEnumerator<ColumnAssignment> _e = query.Statement.Columns.CreateEnumerator()) {
        while (_e.MoveNext()) {
          ColumnAssignment _item = _e.Current;
          if (_item.Name.ToLower().Equals(name.ToLower())) {
            // A parameter value is looked up among the query's parameters by its text. A missing
            // parameter, or one with a null value, falls through to the next match or to null.
            if (_item.Value.IsParameter()) {
              NamedValue col = DataTypeHelper.FindNamedItem(columns, _item.Value.Text);
              if (col != null && col.Value != null) {
                return col.Value.ToString();
              }
            } else {
              return _item.Value.Text;
            }
          }
        }
      }
      return null;
    }
  }
}
