/*
 * Runs the stored procedure named by the "procedure" input with the context's parameters and
 * writes its results through QueryHelper.WriteListOutput. Connections are handled as for
 * statements: a connection created for a trap key is closed afterwards, while one from
 * OpenConnection is left open.
 */
using System;

using MelmeTro;

namespace App.Metadata {
  /// <summary>
  /// Internal executesp helpers.
  /// </summary>
  class StoredProcedureExecutor {
    /// <summary>
    /// Runs the stored procedure named by the "procedure" input.
    /// </summary>
    /// <param name="__parser"></param>
    /// <param name="__context"></param>
    /// <param name="aTrapKey"></param>
    public static void ExecuteStoredProcedure(AdoOperationBase __parser, RSBContext __context, string aTrapKey) {
      CacheConnection _aTable = null;
      bool _unregistered = false;
      Exception _exception = null;
      try {
        if (aTrapKey == null || aTrapKey.Length == 0) {
          _aTable = QueryHelper.OpenConnection(__context);
        } else {
          _aTable = QueryHelper.CreateConnection(aTrapKey, __context);
          __parser.SetConnection(_aTable);
          _aTable.Open();
          _unregistered = true;
        }
        string _callSchema = __context.GetInput("procedure");
        ItemList<NamedValue> _params = QueryHelper.GetParameters(__context);
        ResultSource _statement = QueryHelper.ExecuteQuery(_aTable, _callSchema, _params, 4);
        QueryHelper.WriteListOutput(_statement, __context);
      } catch (Exception e) {
        // The main failure wins; any cleanup error raised in the finally block is then discarded.
        throw new RSBException("executesp", e.Message);
      } finally {
        // Cleanup
        try {
          if (_unregistered && _aTable != null) {
            _aTable.CloseConnection();
          }
        } catch (Exception e) {
          _exception = e;
        }
      }
      // Reached only after success, so a close failure is still reported as an "executesp" error.
      if (_exception != null) {
        throw new RSBException("executesp", _exception.Message);
      }
    }
  }
}
