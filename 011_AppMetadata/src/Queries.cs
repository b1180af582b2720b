using System;

using MelmeTro;

namespace App.Metadata {
  /// <summary>
  /// An item describing a query, whose attributes are resolved by the
  /// condition validator.
  /// </summary>
  public class ResultItem : RSBBasicItem {
    /// <summary>
    /// A reference to the calling query.
    /// </summary>
    private CacheDefinition query           = null;
    /// <summary>
    /// The parameters of the query.
    /// </summary>
    private ItemList<NamedValue> columns    = null;
    /// <summary>
    /// A reference to the calling connection.
    /// </summary>
    private CacheConnection table           = null;
    /// <summary>
    /// The validator that resolves the attributes.
    /// </summary>
    private ConditionValidatorBase validator = null;
    /// <summary>
    /// The input row set.
    /// </summary>
    public ItemMap<string, ItemList<RSBItem>> rowIndex   = new ItemMap<string, ItemList<RSBItem>>();
    /// <summary>
    /// The output row set.
    /// </summary>
    public ItemMap<string, ItemList<RSBItem>> cachedRows = new ItemMap<string, ItemList<RSBItem>>();
    /// <summary>
    /// An identifier of this query.
    /// </summary>
    public string   uniqueId                = UniqueIdGenerator.Generate();
    internal ResultItem(CacheDefinition q, ItemList<NamedValue> columns, CacheConnection aTable) {
      this.columns          = columns;
      this.query            = q;
      this.table            = aTable;
      validator             = ExecutorPool.GetExecutor().GetValidator();
    }
    /// <summary>
    /// Internal meta wrapper.
    /// </summary>
    /// <returns></returns>
    public CacheDefinition GetQuery() {
      return query;
    }
    /// <summary>
    /// Interface implementation.
    /// </summary>
    /// <param name="name"></param>
    /// <returns></returns>
    public string GetAttr(string name) {
      CacheDefinition _query = query;
      string _value = "";
      // The hash code answers without touching the validator.
      if (name.Equals("_hashcode")) {
        return uniqueId;
      }
      // A select is rewritten as SELECT * over the same table and where clause, so the validator
      // sees every column.
      if (query != null && query.GetSelect() != null) {
        SelectStatement _select = new SelectStatement();
        _select.Where = query.GetSelect().Where;
        _select.TableName = query.GetSelect().TableName;
        _select.Columns.Add(new ColumnAssignment("*"));
        _query = CacheDefinition.FromSelect(_select);
      }
      // A cached query's SQL takes precedence over the rewritten select. If it fails to parse, the
      // previous query is kept.
      if (query != null && query.GetCachedQuery() != null) {
        try {
          _query = CacheDefinition.Parse(query.GetCachedQuery().Sql);
        } catch (Exception) {}
      }
      if (validator != null) {
        _value = validator.GetAttr(name, new RsbItemCatalog(_query, rowIndex, cachedRows, columns, table));
      }
      return _value;
    }
    /// <summary>
    /// Interface implementation.
    /// </summary>
    /// <returns></returns>
    public string[] ListAttrs() {
      // Unlike GetAttr, this does not check the validator for null.
      ItemList<string> _list = validator.ListAttrs();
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
    /// <returns></returns>
    public string GetName() {
      string _name = RequestContext.QueryKey;
      return _name;
    }
  }
  /// <summary>
  /// Helper class for identifier generation.
  /// </summary>
  class UniqueIdGenerator {
    /// <summary>
    /// Generates an identifier for us to tell different queries apart.
    /// </summary>
    /// <returns></returns>
    public static string Generate() {
      // The full new GUID, as 32 hex digits.
      String _hash = Guid.NewGuid().ToString("N");
      return _hash;
    }
  }
}
