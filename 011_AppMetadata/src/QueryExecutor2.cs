/*
 * Runs one SQL statement and pushes a single output item holding the affected-row count in "rows",
 * plus the attributes of the connection's first current item. With no trap key, the connection
 * comes from QueryHelper.OpenConnection and is left open. Otherwise a new connection is created,
 * attached to the parser, opened, and closed in the finally block. Errors are rethrown as
 * RSBException tagged "executestatement".
 */
using System;

using MelmeTro;
using App.Metadata;

namespace App.Metadata {
  /// <summary>
  /// Internal executestatement helpers.
  /// </summary>
  class QueryExecutor2 {
    /// <summary>
    /// Wrapper.
    /// </summary>
    /// <param name="__parser"></param>
    /// <param name="__context"></param>
    /// <param name="aTrapKey"></param>
    public static void ExecuteQuery(AdoOperationBase __parser, RSBContext __context, string aTrapKey) {
      // Reads the SQL from the "query" input and the parameters from the context, then delegates.
      QueryExecutor2.ExecuteStatement(__parser, __context, aTrapKey, __context.GetInput("query"), QueryHelper.GetParameters(__context));
    }
    /// <summary>
    /// Runs a statement and pushes the number of affected rows.
    /// </summary>
    /// <param name="__parser"></param>
    /// <param name="__context"></param>
    /// <param name="aTrapKey"></param>
    public static void ExecuteStatement(AdoOperationBase __parser, RSBContext __context, string aTrapKey, string aQuery, ItemList<NamedValue> aParameters) {
      CacheConnection _aTable = null;
      ResultSource _aStatement = null;
      bool _unregistered = false;
      Exception _exception = null;
      int _count = 0;
      ItemList<RSBItem> _rows;
      RSBItem _row;
      try {
        if (aTrapKey == null || aTrapKey.Length == 0) {
          _aTable = QueryHelper.OpenConnection(__context);
        } else {
          _aTable = QueryHelper.CreateConnection(aTrapKey, __context);
          __parser.SetConnection(_aTable);
          _aTable.Open();
          _unregistered = true;
        }
        _aStatement = QueryHelper.ExecuteQuery(_aTable, aQuery, aParameters, 1);
        _count = 0;
        // The row count comes only from a ListResultSource; any other result leaves "rows" at 0.
        if (_aStatement is ListResultSource) {
          _count = ((ListResultSource) _aStatement).GetCount();
        }
        _rows = _aTable.GetCurrentItems();
        _row = __context.GetOutputItem();
        _row.SetAttr("rows", _count + "");
        if (_rows != null && _rows.Size() > 0) {
          QueryHelper.CopyAttributes(_rows.GetItem(0), _row);
        }
        __context.PushItem();
      }
      catch (Exception e) {
        // Only the message of the original exception is kept.
        throw new RSBException("executestatement", e.Message);
      } finally {
        // Release the statement.
        try {
          if (_aStatement != null) {
            _aStatement.Reset();
          }
        }
        catch (Exception e) {
          // A later cleanup failure overwrites this one, so only the last cleanup error is
          // reported.
          _exception = e;
        }
        // Close the connection if it was opened here.
        try {
          if (_unregistered && _aTable != null) {
            _aTable.CloseConnection();
          }
        }
        catch (Exception e) {
          _exception = e;
        }
      }
      // This is reached only when the main block succeeded; if it threw, that exception propagates
      // and cleanup errors are dropped.
      if (_exception != null) {
        throw new RSBException("executestatement", _exception.Message);
      }
    }
  }
}
