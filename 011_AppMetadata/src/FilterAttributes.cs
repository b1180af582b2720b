using System;

using MelmeTro;

namespace App.Metadata {
  /// <summary>
  /// Exposes the values compared in the where clause as attributes.
  /// </summary>
  public class FilterAttributes : RSBBasicItem {
    /// <summary>
    /// A reference to the calling query.
    /// </summary>
    private CacheDefinition query = null;
    /// <summary>
    /// The parameters of the query.
    /// </summary>
    private ItemList<NamedValue> columns = null;
    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="query"></param>
    /// <param name="columns"></param>
    public FilterAttributes(CacheDefinition query, ItemList<NamedValue> columns) {
      this.query = query;
      this.columns = columns;
    }
    /// <summary>
    /// Interface implementation.
    /// </summary>
    /// <returns></returns>
    public string GetName() {
      string _name = RequestContext.WhereKey;
      return _name;
    }
    /// <summary>
    /// Interface implementation.
    /// </summary>
    /// <returns></returns>
    public string[] ListAttrs() {
      if (query.Statement == null || query.Statement.Where == null) {
        return new string[0];
      }
      ItemList<string> v = new ItemList<string>();
      this.CollectNames(query.Statement.Where, v);
      return v.ToArray(typeof(string));
    }
    /// <summary>
    /// Internal method for folding a condition and its parts into a list of
    /// unique names.
    /// </summary>
    /// <param name="t"></param>
    /// <param name="v"></param>
    private void CollectNames(Condition t, ItemList<string> v) {
      // Only comparisons add names, using the left-hand text in lowercase. Compound conditions
      // recurse into both sides, and any other condition kind adds nothing.
      if (t is ComparisonCondition) {
        string _name = ((ComparisonCondition) t).Left.Text.ToLower();
        if (!v.Contains(_name)) {
          v.Add(_name);
        }
      } else if (t is CompoundCondition) {
        Condition _left = ((CompoundCondition) t).Left;
        Condition _right = ((CompoundCondition) t).Right;
        this.CollectNames(_left, v);
        this.CollectNames(_right, v);
      }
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
      if (query.Statement == null || query.Statement.Where == null) {
        return null;
      }
      ItemList<string> _columns = new ItemList<string>();
      string _name = name;
      int _index = 1;
      int _split = 0;
      // A name such as "price#2" asks for the second value compared against price. Text after '#'
      // that is not a number makes Int32.Parse throw.
      if ((_split = name.IndexOf('#')) > -1) {
        _name = name.Substring(0, _split);
        _index = Int32.Parse(name.Substring(_split + 1));
      }
      // Indexes below 1 are clamped to 1, so "#0" and "#-3" both return the first value.
      if (_index <= 1) {
        _index = 1;
      }
      this.FindValues(query.Statement.Where, columns, _name, _columns);
      if (_columns.Size() <= 0) {
        return null;
      }
      // With exactly one value, any index returns it. Only with two or more values does an index
      // past the end throw.
      if (_columns.Size() > 1) {
        if (_index > _columns.Size()) {
          throw new RSBException("_where", "Index out of range. The index must be between 1 and " + _columns.Size() + ".");
        } else {
          return _columns.GetItem(_index - 1);
        }
      } else {
        return _columns.GetItem(0);
      }
    }
    /// <summary>
    /// Internal working helper for GetAttr.
    /// </summary>
    /// <param name="t"></param>
    /// <param name="columns"></param>
    /// <param name="name"></param>
    /// <param name="out__"></param>
    private void FindValues(Condition t, ItemList<NamedValue> columns, string name, ItemList<string> out__) {
      if (t is ComparisonCondition) {
        ComparisonCondition tt = (ComparisonCondition) t;
        string _name = tt.Left.Text.ToLower();
        if (StringHelper.EqualsIgnoreCase(name, _name)) {
          if (tt.Right.IsParameter()) {
            NamedValue col = DataTypeHelper.FindNamedItem(columns, tt.Right.Text);
            if (col != null) {
              // A parameter found with a null value yields an empty string. A parameter that is
              // not found adds nothing.
              out__.Add((col.Value == null) ? "" : Utility.ToInvariantString(col.Value));
            }
          } else {
            out__.Add(tt.Right.Text);
          }
        }
      } else if (t is CompoundCondition) {
        this.FindValues(((CompoundCondition) t).Left, columns, name, out__);
        this.FindValues(((CompoundCondition) t).Right, columns, name, out__);
      }
    }
  }
}
